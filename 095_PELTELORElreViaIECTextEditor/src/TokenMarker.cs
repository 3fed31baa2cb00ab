using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// Splits the lines of an IEC text editor into tokens; while the editor monitors inline, an
	/// identifier gets the watch box of its value.
	/// </summary>
	internal class TokenMarker : AbstractTokenMarker
	{
		private readonly IECTextEditor _textEditor;

		public TokenMarker(IECTextEditor textEditor)
		{
			_textEditor = textEditor;
		}

		protected override IInlineTextBox GetInlineTextBox(int nLine, int nOffset, int nLength)
		{
			InlineMonitoring inlineMonitoring = _textEditor.InlineMonitoring;
			if (inlineMonitoring == null)
				return null;
			ITextDocument textDocument = _textEditor.GetTextDocument(false);
			return textDocument == null ? null : inlineMonitoring.GetWatchBox(textDocument, nLine, nOffset, nLength);
		}
	}
}
