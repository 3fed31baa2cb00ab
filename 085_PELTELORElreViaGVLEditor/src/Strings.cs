namespace PELTELOR.ElreVia.GVLEditor {
	/// <summary>
	/// Anchor type for the string resources of this plugin.
	/// </summary>
	internal class Strings
	{
		/// <summary>
		/// Serves as the type key for the GetString lookups in GVLEditorFactory.
		/// </summary>
		public Strings() {}
	}
}
