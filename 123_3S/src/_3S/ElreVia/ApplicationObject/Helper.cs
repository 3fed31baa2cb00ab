using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ApplicationObject
{
	/// <summary>
	/// Texts of the Strings resources for the network-variable messages.
	/// </summary>
	internal static class Helper
	{
		/// <summary>
		/// Without args the text is returned as it stands, else it is formatted with them.
		/// </summary>
		public static string I18N(string st, params object[] args)
		{
			string stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), st);
			if (args == null || args.Length == 0)
				return stText;
			return string.Format(stText, args);
		}
	}
}
