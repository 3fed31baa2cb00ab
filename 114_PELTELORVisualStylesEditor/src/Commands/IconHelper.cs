using System.Drawing;
using System.Diagnostics;

using PELTELOR.VisualStylesEditor.Properties;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides support for icons in VisualStylesEditor
    /// </summary>
    /// <remarks>
    /// VisualStylesEditor expects resources as embeddeed resources inside the assembly and provides full
    /// resource path inside the assembly.
    /// </remarks>
    public static class IconHelper
    {
        /// <summary>
        /// Provides the icon with the stLocalName local to the subfolder resources.
        /// </summary>
        /// <param name="stLocalName">Provides the name of the icon file.</param>
        /// <returns></returns>
        public static Icon GetIcon(string stLocalName)
        {
            // Only debug builds check this.
            Debug.Assert (stLocalName != null, "stLocalName != null");
            
            // The local name is appended to the embedded resource namespace, e.g. "EditUndo.ico"
            // becomes "PELTELOR.VisualStylesEditor.Resources.EditUndo.ico".
            return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(Resources), "PELTELOR.VisualStylesEditor.Resources."
                + stLocalName);
        }
    }
}
