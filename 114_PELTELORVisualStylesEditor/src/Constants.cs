namespace PELTELOR.VisualStylesEditor
{
	/// <summary>
	/// A new toolbar group starts only when the ordinal gap exceeds OrdinalBorderDifference. A gap
	/// of exactly 20000 does not.
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// This is the ordinal difference of two menu items to begin a new group (with a separator).
		/// </summary>
		internal const int OrdinalBorderDifference = 20000;

		/// <summary>The file extension for the visual styles file format.</summary>
		internal const string StylesExtension = "visustyle.xml";
	}
}
