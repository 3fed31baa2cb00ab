/*
 * Looks up resources through the engine's resource manager, keyed by this type. Icon IDs are
 * prefixed with the assembly's Resources namespace.
 */
#pragma warning disable 1591
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Core.Objects;
using static PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.TransitionObject
{
	abstract class Strings
	{
        public static string GetString(string id)
		{
            return Engine.ResourceManager.GetString(typeof(Strings), id);
		}

		public static System.Drawing.Icon GetIcon(string id)
		{
			return Engine.ResourceManager.GetIcon(typeof(Strings), "PELTELOR.ElreVia.TransitionObject.Resources."+id);
		}
    }
}
