/*
 * Wraps literals in double quotes when built for wide-string results and in single quotes
 * otherwise.
 */
using System;

namespace PELTELOR.ElreVia.VisualObject
{
	public class QuotingHelper
	{
		private string _stQuote;
		public QuotingHelper(bool bWstringResult)
		{
			if(bWstringResult)
				this._stQuote = "\"";
			else
				this._stQuote = "'";
		}


		public string QuoteLiteral(string stLiteralToQuote)
		{
			if (String.IsNullOrEmpty(stLiteralToQuote))
				return _stQuote + _stQuote;
            // One leading and one trailing quote are stripped first, so 'abc' stays 'abc' instead
            // of becoming ''abc''.
            stLiteralToQuote = UnquoteLiteral(stLiteralToQuote);			
			return _stQuote + stLiteralToQuote + _stQuote;
		}

		public string UnquoteLiteral(string literal)
		{
			if (string.IsNullOrEmpty(literal))
				return literal;

			if (literal.StartsWith(_stQuote))
				literal = literal.Remove(0, 1);

			if (literal.EndsWith(_stQuote))
                literal = literal.Substring(0, literal.Length - 1);

			return literal;
		}
	}
}
