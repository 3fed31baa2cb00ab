using System.Resources;
using System.Text;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    /// <summary>
    /// contains the plug-in strings
    /// </summary>
    internal abstract class Strings
    {
        /// <summary>
        /// Loads the plug-in string resource
        /// </summary>
        /// <param name="id">ID of string in resource</param>
        /// <returns>identified string</returns>
        public static string GetString(string id)
        {
            // Lookup goes through the host engine's resource manager, scoped by the Strings type.
            return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), id);
        }
    }
}
