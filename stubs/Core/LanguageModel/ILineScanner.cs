// Part of the stand-in for the platform: scans IEC text line by line (editors, printing, snippets);
// the context carries a token that runs on into the next line (a comment, a string).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILineScannerToken
    {
        TokenType Type { get; }

        /// <summary>The token's offset within its line.</summary>
        int LineOffset { get; }

        int Length { get; }
    }

    public interface ILineScannerContext
    {
        /// <summary>The type of the token still open at the end of the line, None where there is none.</summary>
        TokenType IncompleteTokenType { get; }
    }

    public interface ILineScanner
    {
        /// <summary>Scans one line with the scanner, going on from the previous line's context (null for
        /// the first line); gives the line's tokens and the context for the next line.</summary>
        ILineScannerContext ScanLine(IScanner scanner, string stLine, ILineScannerContext context, bool bGetTokens, out ILineScannerToken[] tokens);
    }
}
