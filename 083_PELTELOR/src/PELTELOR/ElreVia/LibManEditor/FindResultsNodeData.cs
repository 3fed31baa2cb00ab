namespace PELTELOR.ElreVia.LibManEditor
{
	using System.Drawing;

	/// <summary>
	/// Display data of the match column of the find results: the same icon, text, detail text,
	/// tool tip and font style as the library browser's first column, so its renderer draws it.
	/// </summary>
	internal class FindResultsNodeData : LibraryBrowserPrimaryNodeData
	{
		internal FindResultsNodeData(Icon icon, string text, string detailText, string toolTipText, FontStyle fontStyle)
			: base(icon, text, detailText, toolTipText, fontStyle)
		{
		}
	}
}
