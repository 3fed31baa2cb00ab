// Part of the stand-in for the platform: the line scanner of IEC text (component
// {8E3106BE-2809-4180-9C92-A751D0AB7914}): scans a text line by line with the scanner's settings, and
// carries a comment or pragma that a line leaves open into the next line.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class LineScannerToken : ILineScannerToken
    {
        internal LineScannerToken(TokenType type, int nLineOffset, int nLength)
        {
            Type = type;
            LineOffset = nLineOffset;
            Length = nLength;
        }

        public TokenType Type { get; private set; }

        public int LineOffset { get; private set; }

        public int Length { get; private set; }
    }

    internal class LineScannerContext : ILineScannerContext
    {
        internal LineScannerContext(TokenType incompleteTokenType, int nCommentDepth)
        {
            IncompleteTokenType = incompleteTokenType;
            CommentDepth = nCommentDepth;
        }

        public TokenType IncompleteTokenType { get; private set; }

        /// <summary>How deep the open comment is nested.</summary>
        internal int CommentDepth { get; private set; }
    }

    [TypeGuid("{8E3106BE-2809-4180-9C92-A751D0AB7914}")]
    public class LineScanner : ILineScanner
    {
        /// <summary>The tokens are those that the scanner gives (its comments, whitespace and pragmas where it
        /// was asked for them); with bGetTokens false only the context is made and tokens is empty.</summary>
        public ILineScannerContext ScanLine(IScanner scanner, string stLine, ILineScannerContext context, bool bGetTokens, out ILineScannerToken[] tokens)
        {
            stLine = stLine ?? string.Empty;
            IecScanner lineScanner = scanner is IecScanner ? ((IecScanner)scanner).CreateLike(stLine) : new IecScanner(stLine, true, true, true);
            List<ILineScannerToken> lineTokens = new List<ILineScannerToken>();
            LineScannerContext previous = context as LineScannerContext;
            TokenType incomplete = TokenType.None;
            int nDepth = 0;

            // The rest of a comment or pragma that the previous line left open.
            if (previous != null && previous.IncompleteTokenType == TokenType.Comment)
            {
                nDepth = lineScanner.SkipBlockComment(previous.CommentDepth);
                lineTokens.Add(new LineScannerToken(TokenType.Comment, 0, lineScanner.SourceOffset));
                if (nDepth > 0)
                    incomplete = TokenType.Comment;
            }
            else if (previous != null && previous.IncompleteTokenType == TokenType.Pragma)
            {
                int nEnd = stLine.IndexOf('}');
                lineScanner.SetOffset(nEnd < 0 ? stLine.Length : nEnd + 1);
                lineTokens.Add(new LineScannerToken(TokenType.Pragma, 0, lineScanner.SourceOffset));
                if (nEnd < 0)
                    incomplete = TokenType.Pragma;
            }

            if (incomplete == TokenType.None)
            {
                IToken token;
                while (((IScannerBase)lineScanner).GetNext(out token) != TokenType.EndOfText)
                {
                    lineTokens.Add(new LineScannerToken(token.Type, token.SourceOffset, token.Length));
                    if (lineScanner.OpenCommentDepth > 0)
                    {
                        incomplete = TokenType.Comment;
                        nDepth = lineScanner.OpenCommentDepth;
                    }
                    else if (lineScanner.OpenPragma)
                        incomplete = TokenType.Pragma;
                }
                // A comment or pragma left open that the scanner doesn't give as a token still runs on.
                if (lineScanner.OpenCommentDepth > 0)
                {
                    incomplete = TokenType.Comment;
                    nDepth = lineScanner.OpenCommentDepth;
                }
                else if (lineScanner.OpenPragma)
                    incomplete = TokenType.Pragma;
            }

            tokens = bGetTokens ? lineTokens.ToArray() : new ILineScannerToken[0];
            return new LineScannerContext(incomplete, nDepth);
        }
    }
}
