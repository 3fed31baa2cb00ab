using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// The Page Setup page of the user options: the print option control, which keeps paper,
	/// margins, header, footer, title page and document settings through OptionsHelper. The Page
	/// Setup command opens the workspace editor at this page.
	/// </summary>
	[TypeGuid("{0C30F12B-D458-4d81-9934-FF6943CC8F14}")]
	public class PageSetupOptionEditor : IOptionEditor
	{
		public OptionRoot OptionRoot
		{
			get { return OptionRoot.User; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PageSetupEditorName"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PageSetupEditorDescription"); }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.PrintEngine.Resources.PageSetupSmall.ico"); }
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public Control CreateControl()
		{
			return new PrintOptionControl();
		}

		public bool Save(Control control, ref string stMessage, ref Control failedControl)
		{
			return ((PrintOptionControl)control).Save(ref stMessage, ref failedControl);
		}
	}
}
