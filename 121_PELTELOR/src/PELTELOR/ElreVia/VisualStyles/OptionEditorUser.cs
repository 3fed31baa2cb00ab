/*
 * Registers the visualization style page among the user-root option editors: it supplies the
 * page's name, description and icon, and creates a new OptionControlUser for display. Save reports
 * success without reading the control, because that control writes each change to the options as
 * it happens.
 */
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualStyles
{
	[TypeGuid("{E20B94E0-F2DB-48ba-9C18-DBF6D762119B}")]
    public class OptionEditorUser : IOptionEditor
	{
        public OptionRoot OptionRoot { get { return OptionRoot.User; } }
        public string Name { get { return Resources.Strings.VisualizationStyles; } }
        public string Description { get { return Resources.Strings.UserOptionEditorDescription; } }

        /// <summary>
        /// The icon is loaded from an embedded resource on every get, and LargeIcon returns that
        /// same small icon.
        /// </summary>
        public System.Drawing.Icon SmallIcon { get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualStyles.Resources.VisualizationStyles.ico"); } }
        public System.Drawing.Icon LargeIcon { get { return this.SmallIcon; } }
        
        public System.Windows.Forms.Control CreateControl()
        {
            return new OptionControlUser();
        }

        public bool Save(System.Windows.Forms.Control control, ref string stMessage, ref System.Windows.Forms.Control failedControl)
        {
			return true;
		}
	}
}
