using System;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    /// <summary>
    /// Puts a text in the quotes of a STRING ('...') or WSTRING ("...") literal (part 073 has the same
    /// helper in the visual object's namespace).
    /// </summary>
    internal class QuotingHelper
    {
        private readonly string _stQuote;

        internal QuotingHelper(bool bWstringResult)
        {
            _stQuote = bWstringResult ? "\"" : "'";
        }

        /// <summary>A text already in these quotes is not quoted twice.</summary>
        internal string QuoteLiteral(string stLiteralToQuote)
        {
            if (String.IsNullOrEmpty(stLiteralToQuote))
                return _stQuote + _stQuote;
            if (stLiteralToQuote.StartsWith(_stQuote))
                stLiteralToQuote = stLiteralToQuote.Substring(1);
            if (stLiteralToQuote.EndsWith(_stQuote))
                stLiteralToQuote = stLiteralToQuote.Substring(0, stLiteralToQuote.Length - 1);
            return _stQuote + stLiteralToQuote + _stQuote;
        }
    }
}
