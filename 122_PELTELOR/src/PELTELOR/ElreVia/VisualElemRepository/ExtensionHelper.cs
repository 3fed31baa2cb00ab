namespace PELTELOR.ElreVia.VisualElemRepository {
	/// <summary>
	///	Helper class for extensions.
	/// </summary>
	public abstract class ExtensionHelper {

		/// <summary>
		///	Creates a complete extension name.
		/// </summary>
		/// <param name="stCompany">
		///	Company name.
		/// </param>
		/// <param name="stExtension">
		///	Extension name.
		/// </param>
		/// <param name="stVersion">
		///	Extension version.
		/// </param>
		/// <returns>
		///	Complete extension description.
		/// </returns>
		public static string GetCompleteExtensionName(string stCompany, string stExtension, string stVersion)
		{
			// For example, ("C", "Ext", "1.0") gives "Ext, 1.0 (C)". Null arguments concatenate as
			// empty text.
			return stExtension + ", " + stVersion +  " (" + stCompany + ")";
		}
	}
}
