using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// The "SFC editor" page of the options (layout sizes, shown properties, online step time, font),
	/// shown by OptionControl.
	/// </summary>
	[TypeGuid("{9E77DBB0-3936-4CD3-839A-B8BEE7BA47DC}")]
	public class OptionEditor : IOptionEditor
	{
		public OptionRoot OptionRoot
		{
			get { return OptionRoot.Tools; }
		}

		public string Name
		{
			get { return Strings.GetString("OptionEditor_Name"); }
		}

		public string Description
		{
			get { return Strings.GetString("OptionEditor_Description"); }
		}

		public Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertStepSmall.ico"); }
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public Control CreateControl()
		{
			return new OptionControl();
		}

		public bool Save(Control control, ref string stMessage, ref Control failedControl)
		{
			return ((OptionControl)control).Save(ref stMessage, ref failedControl);
		}
	}
}
