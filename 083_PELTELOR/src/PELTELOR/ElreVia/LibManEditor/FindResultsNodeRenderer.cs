using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Draws the match column of the find results as the library browser draws its first column,
	/// highlighting the text that is searched for at the time of drawing.
	/// </summary>
	internal class FindResultsNodeRenderer : LibraryBrowserPrimaryNodeDataRenderer, ITreeTableViewRenderer2
	{
		private readonly Func<string> _getFindWhat;

		internal FindResultsNodeRenderer(Func<string> getFindWhat)
		{
			_getFindWhat = getFindWhat;
		}

		public new void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			HighlightText = _getFindWhat();
			base.DrawCell(node, nColumnIndex, g);
		}
	}
}
