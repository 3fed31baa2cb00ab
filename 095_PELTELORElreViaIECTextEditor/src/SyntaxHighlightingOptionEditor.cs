using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// Optionsdefinition für SyntaxHighlighting.
	/// </summary>
    [TypeGuid("{F4497D23-DEBC-4349-AD5E-472447304611}")]
	public class SyntaxHighlightingOptionEditor : IOptionEditor
	{
		#region IOptionEditor Member

		/// <summary>
		/// In welchem Bereich erscheint der Eintrag im linken Optiontreeview?
		/// </summary>
		public OptionRoot OptionRoot
		{
			// Same root as the general editor page, so both pages share one area of the options
			// tree.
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
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SyntaxHighlightingOptionEditor_Description");
            }
		}

		/// <summary>
		/// Name in OptionTreeview.
		/// </summary>
        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SyntaxHighlightingOptionEditor_Name");
            }
        }

		/// <summary>
		/// Erzeugung des Options-Control und rechten Treeviews.
		/// </summary>
		public Control CreateControl()
		{
			// Each call returns a new panel.
			SyntaxHighlightingOptionControl OptionControl = new SyntaxHighlightingOptionControl();
			return OptionControl;
		}

		/// <summary>
		/// Icon in klein.
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.IECTextEditor.Resources.SyntaxHighlighting.ico");
			}
		}

		/// <summary>
		/// Übernimmt die Werte des Options-Control in die Option-Objekte.
		/// </summary>
		public bool Save(Control control, ref string stMessage, ref Control failedControl)
		{
			// Always reports success without reading the control; stMessage and failedControl are
			// left as passed in.
			return true; 
		}
		#endregion

	}
}
