/*
 * Fetches localized strings and icons through the engine's resource manager, using this class's
 * type to pick the resources. Icon ids get the namespace plus .Resources. in front.
 */
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.SFCObject
{
	abstract class Strings
	{
		public static string GetString(string id)
		{
			return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), id);
		}

		public static Icon GetIcon(string id)
		{
            return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Strings), typeof(Strings).Namespace + ".Resources." + id);
		}
	}
}
