/*
 * Turns a text document into a syntax-coloured print job. The constructor fills a style table from
 * the configured colours and fonts, scans the whole text line by line into chunks tagged with a
 * style index and line number, and then picks either the lines covered by a given position and
 * length or every line. PrintPage then hands each page to the resulting SynPrint. If the start of
 * the given position cannot be found, no SynPrint is built and PrintPage prints nothing.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using System;
	using System.Collections;
	using System.Drawing;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core.Printing;
	using PELTELOR.ElreVia.TextDocument;
	using Token = PELTELOR.ElreVia.Controls.Controls.Token;

	using System.IO;
	using System.Diagnostics;

	internal class TextPrintPainter: IPrintPainter
	{
		#region CONSTANTS

		/// <summary>
		/// Component id passed to ComponentManager to create the line scanner used in the
		/// constructor.
		/// </summary>
		private static readonly Guid GUID_LINESCANNER = new Guid("{8E3106BE-2809-4180-9C92-A751D0AB7914}");

		#endregion

		#region FIELDS

		/// <summary>
		/// Stays null when the selection's start line cannot be found; PrintPage checks for that.
		/// </summary>
		private SynPrint _synPrint;

		#endregion

		/// <summary>
		/// An nPosition of -1 or an nLength of 0 prints the whole document; otherwise nPosition is
		/// a packed value that PositionHelper.SplitPosition splits into a line id and an offset.
		/// </summary>
		public TextPrintPainter(ITextDocument textDocument, long nPosition, int nLength)
		{
			// The style table is indexed by AbstractTokenMarker values cast to int, and each
			// chunk's marker later picks its style from it, so every marker used in the switch
			// below needs an entry here.
			Properties properties = new Properties();

			properties.SyntaxStyles[(int)AbstractTokenMarker.BOOLEAN] = new SyntaxStyle(properties, OptionsHelper.BooleanForegroundColor, OptionsHelper.BooleanBackgroundColor, OptionsHelper.BooleanFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.DATE] = new SyntaxStyle(properties, OptionsHelper.DateForegroundColor, OptionsHelper.DateBackgroundColor, OptionsHelper.DateFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.DATE_AND_TIME] = new SyntaxStyle(properties, OptionsHelper.DateAndTimeForegroundColor, OptionsHelper.DateAndTimeBackgroundColor, OptionsHelper.DateAndTimeFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.DURATION] = new SyntaxStyle(properties, OptionsHelper.DurationForegroundColor, OptionsHelper.DurationBackgroundColor, OptionsHelper.DurationFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.TIME_OF_DAY] = new SyntaxStyle(properties, OptionsHelper.TimeOfDayForegroundColor, OptionsHelper.TimeOfDayBackgroundColor, OptionsHelper.TimeOfDayFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.DOUBLE_BYTE_STRING] = new SyntaxStyle(properties, OptionsHelper.DoubleByteStringForegroundColor, OptionsHelper.DoubleByteStringBackgroundColor, OptionsHelper.DoubleByteStringFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.SINGLE_BYTE_STRING] = new SyntaxStyle(properties, OptionsHelper.SingleByteStringForegroundColor, OptionsHelper.SingleByteStringBackgroundColor, OptionsHelper.SingleByteStringFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.INTEGER] = new SyntaxStyle(properties, OptionsHelper.IntegerForegroundColor, OptionsHelper.IntegerBackgroundColor, OptionsHelper.IntegerFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.REAL] = new SyntaxStyle(properties, OptionsHelper.RealForegroundColor, OptionsHelper.RealBackgroundColor, OptionsHelper.RealFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.COMMENT] = new SyntaxStyle(properties, OptionsHelper.CommentForegroundColor, OptionsHelper.CommentBackgroundColor, OptionsHelper.CommentFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.DOC_COMMENT] = new SyntaxStyle(properties, OptionsHelper.DocCommentForegroundColor, OptionsHelper.DocCommentBackgroundColor, OptionsHelper.DocCommentFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.PRAGMA] = new SyntaxStyle(properties, OptionsHelper.PragmaForegroundColor, OptionsHelper.PragmaBackgroundColor, OptionsHelper.PragmaFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.DIRECT_VARIABLE] = new SyntaxStyle(properties, OptionsHelper.DirectVariableForegroundColor, OptionsHelper.DirectVariableBackgroundColor, OptionsHelper.DirectVariableFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.IDENTIFIER] = new SyntaxStyle(properties, OptionsHelper.IdentifierForegroundColor, OptionsHelper.IdentifierBackgroundColor, OptionsHelper.IdentifierFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.OPERATOR] = new SyntaxStyle(properties, OptionsHelper.OperatorForegroundColor, OptionsHelper.OperatorBackgroundColor, OptionsHelper.OperatorFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.KEYWORD] = new SyntaxStyle(properties, OptionsHelper.KeywordForegroundColor, OptionsHelper.KeywordBackgroundColor, OptionsHelper.KeywordFontStyle);
			properties.SyntaxStyles[(int)AbstractTokenMarker.ERROR] = new SyntaxStyle(properties, OptionsHelper.ErrorForegroundColor, OptionsHelper.ErrorBackgroundColor, OptionsHelper.ErrorFontStyle);

			// Collects the chunks for all lines in document order; each chunk carries the index of
			// the line it came from.
			ArrayList alChunks = new ArrayList();

			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(textDocument.Text, true, true, true, true);
			Debug.Assert(scanner != null);

			// ReadLine drops the line terminators, which is why an explicit "\r\n" chunk is
			// appended after each line's tokens.
			StringReader strReader = new StringReader(textDocument.Text);

			ILineScanner lineScanner = (ILineScanner)ComponentManager.Singleton.CreateInstance(GUID_LINESCANNER);
			Debug.Assert(lineScanner != null);
			
			// Starts as null for the first line; each ScanLine result is passed into the next
			// call, so scanning state carries across line boundaries.
			ILineScannerContext lineScannerContext = null;

			string str;
			int nLine = 0;
			while ((str = strReader.ReadLine()) != null)
			{
				ILineScannerToken[] aLineScannerTokens;

				// The returned tokens give LineOffset and Length relative to str, the current
				// line, which is why each chunk's text is cut from str.
				lineScannerContext = lineScanner.ScanLine(scanner, str, lineScannerContext, true, out aLineScannerTokens);
				Debug.Assert(aLineScannerTokens != null);

				foreach(ILineScannerToken token in aLineScannerTokens)
				{
					// Several token types share one style here: VARIABLE prints as
					// DIRECT_VARIABLE, LTIME as DURATION, and NEW_LINE and WHITESPACE as
					// whitespace.
					switch(token.Type)
					{
						case TokenType.BOOLEAN:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.BOOLEAN, nLine));
							break;

						case TokenType.COMMENT:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.COMMENT, nLine));
							break;

						case TokenType.DOC_COMMENT:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.DOC_COMMENT, nLine));
							break;

						case TokenType.PRAGMA:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.PRAGMA, nLine));
							break;

						case TokenType.DATE:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.DATE, nLine));
							break;

						case TokenType.DATE_AND_TIME:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.DATE_AND_TIME, nLine));
							break;

						case TokenType.DIRECT_VARIABLE:
						case TokenType.VARIABLE:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.DIRECT_VARIABLE, nLine));
							break;

						case TokenType.DOUBLE_BYTE_STRING:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.DOUBLE_BYTE_STRING, nLine));
							break;

						case TokenType.DURATION:
						case TokenType.LTIME:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.DURATION, nLine));
							break;

						// The default label shares this branch, so any token type without its own
						// case prints in the identifier style.
						default:
						case TokenType.IDENTIFIER:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.IDENTIFIER, nLine));
							break;

						case TokenType.INTEGER:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.INTEGER, nLine));
							break;

						case TokenType.KEYWORD:
						{
							// Keyword tokens are split by their first character: text such as
							// "AND" starts with a letter and gets the keyword style, while ":="
							// starts with ':' and gets the operator style.
							if (char.IsLetter(str.Substring(token.LineOffset, token.Length),0))
							{
								alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.KEYWORD, nLine));
							}
							else
							{
								alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.OPERATOR, nLine));
							}
						}break;

						case TokenType.REAL:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.REAL, nLine));
							break;

						case TokenType.SINGLE_BYTE_STRING:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.SINGLE_BYTE_STRING, nLine));
							break;

						case TokenType.TIME_OF_DAY:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.TIME_OF_DAY, nLine));
							break;

						case TokenType.NEW_LINE:
						case TokenType.WHITESPACE:
							// Whitespace is tagged with Token.WHITESPACE from the controls
							// namespace, not with an AbstractTokenMarker value.
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), Token.WHITESPACE, nLine));
							break;

						case TokenType.ERROR:
							alChunks.Add(new SynPrintChunk(str.Substring(token.LineOffset, token.Length), AbstractTokenMarker.ERROR, nLine));
							break;
					}
				}

				// Restores the line break that ReadLine removed, tagged with the same line index
				// as the line's tokens.
				alChunks.Add(new SynPrintChunk("\r\n", Token.WHITESPACE, nLine));

				nLine++;
			}

			// Copies the ArrayList into a typed array because SynPrint takes a SynPrintChunk
			// array.
			SynPrintChunk[] aChunks = new SynPrintChunk[alChunks.Count];
			alChunks.CopyTo(aChunks);

			if (nPosition != -1 && nLength != 0)
			{
				long lPositionId;
				short nOffset;

				PositionHelper.SplitPosition(nPosition, out lPositionId, out nOffset);

				// A negative result means the line id is no longer in the document, so the
				// constructor leaves _synPrint null and stops.
				int nBeginLine = textDocument.FindLineById(lPositionId);
				if (nBeginLine < 0)
				{
					_synPrint = null;
					return;
				}

				// Converts the start to an absolute character offset. For example, a line starting
				// at 120 with nOffset 5 gives 125, and an nLength of 30 then gives an nEndOffset
				// of 155.
				int nBeginOffset = textDocument.GetLineStartOffset(nBeginLine) + nOffset;

				int nEndOffset = nBeginOffset + nLength;
				// Any line index past the last line is capped at LineCount - 1, so the range never
				// goes beyond the document.
				int nEndLine = Math.Min(textDocument.FindLineByOffset(nEndOffset), textDocument.LineCount - 1);

				// Min and Max keep the first printed line no greater than the last, whatever order
				// the two lookups give. The chunks still cover the whole text, and only this line
				// range limits what is printed.
				_synPrint = new SynPrint(aChunks, properties, Math.Min(nBeginLine, nEndLine), Math.Max(nBeginLine, nEndLine));
			}
			else
			{
				// No selection, so the range runs from the first line to the last.
				_synPrint = new SynPrint(aChunks, properties, 0, textDocument.LineCount - 1);
			}
		}

		/// <summary>
		/// Passes the page to SynPrint and returns its result. With no SynPrint it reports a
		/// consumed height of 0 and returns false.
		/// </summary>
		public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
		{
			if (_synPrint != null)
				return _synPrint.PrintPage(g, pageRect, out nConsumedHeight);

			nConsumedHeight = 0;
			return false;
		}
	}
}
