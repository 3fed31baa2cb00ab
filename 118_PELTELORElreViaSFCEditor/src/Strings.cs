using System.Drawing;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// The texts (Strings.resx) and icons (Resources/*.ico) of the SFC editor.
	/// </summary>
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
