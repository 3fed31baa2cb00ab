using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.PropertyEditor
{
	static class MultiSelectionHelper
	{
		static readonly SourceRange[] EMPTY_SOURCERANGE_ARRAY = new SourceRange[0];

		internal static IEnumerable<SourceRange> GetSelection(IEditorView editorView)
		{
			if ( editorView is ISupportsMultiSelection )
			{
				ISupportsMultiSelection sms = (ISupportsMultiSelection) editorView;
				return sms.GetSelection();
			}
			if ( editorView != null )
			{
				long lPos;
				int nLen;
				editorView.GetSelection(out lPos, out nLen);
				// A position of -1 means nothing is selected and yields an empty sequence.
				if ( lPos != -1 )
					return new SourceRange[] { new SourceRange(lPos, nLen) };
				return EMPTY_SOURCERANGE_ARRAY;
			}
			return EMPTY_SOURCERANGE_ARRAY;
		}

		internal static bool IsSelectionEmpty(IEnumerable<SourceRange> selection)
		{
			// Null counts as empty; any first element proves the selection is not empty.
			if ( selection != null )
				foreach ( SourceRange sr in selection )
					return false;
			return true;
		}

		internal static void Select(IEditorView editorView, IEnumerable<SourceRange> selection)
		{
			if ( editorView is ISupportsMultiSelection )
			{
				ISupportsMultiSelection sms = (ISupportsMultiSelection) editorView;
				sms.Select(selection);
				return;
			}
			if ( editorView != null )
			{
				long lPos = -1;
				int nLen = 0;
				if ( selection != null )
				{
					// A single-range view receives only the last range; with none it gets -1 and
					// 0, the values read back as no selection.
					foreach ( SourceRange sr in selection )
					{
						lPos = sr.Position;
						nLen = sr.Length;
					}
				}
				editorView.Select(lPos, nLen);
			}
		}
	}
}
