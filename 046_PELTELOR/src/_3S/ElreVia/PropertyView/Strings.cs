using _3S.ElreVia.Core;

namespace _3S.ElreVia.PropertyView
{
	////////////////////////////////////////////////////////////////////////////
	// class Strings

	internal abstract class Strings
	{
		public static string GetString(string id)
			{ return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), id); }
		/// <summary>
		/// Icons are looked up as embedded resources: the id is appended to the
		/// "_3S.ElreVia.PropertyView.Resources." prefix.
		/// </summary>
		public static System.Drawing.Icon GetIcon(string id)
			{ return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Strings),
				"_3S.ElreVia.PropertyView.Resources." + id); }
	}
}
