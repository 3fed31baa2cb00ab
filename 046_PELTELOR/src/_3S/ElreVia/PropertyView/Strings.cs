using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PropertyView
{
	////////////////////////////////////////////////////////////////////////////
	// class Strings

	internal abstract class Strings
	{
		public static string GetString(string id)
			{ return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), id); }
		/// <summary>
		/// Icons are looked up as embedded resources: the id is appended to the
		/// "PELTELOR.ElreVia.PropertyView.Resources." prefix.
		/// </summary>
		public static System.Drawing.Icon GetIcon(string id)
			{ return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Strings),
				"PELTELOR.ElreVia.PropertyView.Resources." + id); }
	}
}
