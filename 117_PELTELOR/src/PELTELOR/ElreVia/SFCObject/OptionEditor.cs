/*
 * Plugs the SFC options page into the options dialog against the local-machine option root. It
 * takes its name, description and icon from string resources, builds an OptionControl on demand,
 * and hands saving back to that same control.
 */
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SFCObject
{
	[TypeGuid("{1E48959A-7867-4ec7-AF80-DB53715C1D2B}")]	
	public class OptionEditor : IOptionEditor
	{
		public OptionRoot OptionRoot
		{
			get { return OptionRoot.LocalMachine; }
		}

        public Icon LargeIcon
        {
            get 
            {
                return SmallIcon; 
            }
        }

        public string Description
        {
            get
            {
                return Strings.GetString("OptionEditor.Description");
            }
        }

        public string Name
        {
            get
            {
                return Strings.GetString("OptionEditor.Name");
            }
        }

		public Control CreateControl()
		{
			return new OptionControl();
		}

        public Icon SmallIcon
		{
            get
            {
                return Strings.GetIcon("SFCSmall.ico"); 
            }
		}
		
		/// <summary>
		/// The cast means only a control made by CreateControl may be passed; any other control
		/// type throws InvalidCastException. Both ref arguments go straight through to
		/// OptionControl.Save, which decides the result.
		/// </summary>
		public bool Save(Control control, ref string stMessage, ref Control failedControl)
		{
			return ((OptionControl)control).Save(ref stMessage, ref failedControl);
		}
	}
}
