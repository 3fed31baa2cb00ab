using System.Collections;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// Orders <see cref="PositionData"/> items as the editor view orders their positions in its text.
	/// </summary>
	internal class PositionDataComparer : IComparer
	{
		private IEditorView _editorView;

		public PositionDataComparer(IEditorView editorView)
		{
			_editorView = editorView;
		}

		public int Compare(object x, object y)
		{
			return _editorView.ComparePositions(((PositionData)x).Position, ((PositionData)y).Position);
		}
	}
}
