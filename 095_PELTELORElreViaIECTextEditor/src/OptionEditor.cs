using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// Optionsdefinition für TextEditor.
	/// </summary>
    [TypeGuid("{211EC2BB-7F59-40d1-929D-69586118E71B}")]
	public class OptionEditor : IOptionEditor
	{
		#region IOptionEditor Member

		/// <summary>
		/// In welchem Bereich erscheint der Eintrag im linken Optiontreeview?
		/// </summary>
		public OptionRoot OptionRoot
		{
			get { return OptionRoot.Text; }
		}

		/// <summary>
		/// Icon in groß.
		/// </summary>
		public Icon LargeIcon
		{
			// The large icon reuses the small one, so both sizes come from the same resource.
			get { return this.SmallIcon; }
		}

		/// <summary>
		/// Beschreibungstext.
		/// </summary>
		public string Description
		{
			get 
            {
                // Resolved on every access rather than cached, so the text follows the resource
                // manager's current lookup.
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OptionEditor_Description");
            }
		}

		/// <summary>
		/// Name in OptionTreeview.
		/// </summary>
        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OptionEditor_Name");
            }
        }

		/// <summary>
		/// Erzeugung des Options-Control und rechten Treeviews.
		/// </summary>
		public Control CreateControl()
		{
			// Each call returns a new panel; Save expects to receive this same instance back.
			OptionControl OptionControl = new OptionControl();
			return OptionControl;
		}

		/// <summary>
		/// Icon in klein.
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.IECTextEditor.Resources.TextEditor.ico");
			}
		}

		/// <summary>
		/// Übernimmt die Werte des Options-Control in die Option-Objekte.
		/// </summary>
		public bool Save(Control control, ref string stMessage, ref Control failedControl)
		{
            // The cast assumes the control came from CreateControl; any other control type throws
            // InvalidCastException.
            OptionControl oc = (OptionControl)control;

            return oc.Save( ref stMessage, ref failedControl );
		}
		#endregion

	}
}
