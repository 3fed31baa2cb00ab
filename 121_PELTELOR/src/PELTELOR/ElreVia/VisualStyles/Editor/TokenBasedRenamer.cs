/*
 * Splits a name at each '-' into tokens stored as start and length pairs, and replaces or reads a
 * single token chosen at construction. The constructor checks the arguments, scans the string once
 * for separators and rejects a token index beyond the last token. Rename and GetValue then work on
 * the stored original string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	public class TokenBasedRenamer
	{
		private struct Token
		{
			public int startIndex;
			public int length;

			public Token(int startIndex_, int length_)
			{
				startIndex = startIndex_;
				length = length_;
			}
		}

		private string _stValue;
		private int _iTokenIndex;
		private List<Token> _tokens = new List<Token>();

		public TokenBasedRenamer(string stValue, int iTokenIndex)
		{
			if (stValue == null)
			{
				throw new ArgumentNullException("stValue");
			}
			if (iTokenIndex < 0)
			{
				throw new ArgumentOutOfRangeException("iTokenIndex", iTokenIndex, "negative values not allowed");
			}

			_stValue = stValue;
			_iTokenIndex = iTokenIndex;

			// construct token list
			int iCurrentTokenStart = 0;
			while (true)
			{
				// Each separator ends one token. For "A-B-C" the tokens are (0,1), (2,1) and
				// (4,1).
				int nexttokenstart = stValue.IndexOf(StyleControlStylesModel.TOKEN_SEPARATOR,
						iCurrentTokenStart);
				if (nexttokenstart < 0)
				{
					break;
				}

				_tokens.Add(new Token(iCurrentTokenStart, nexttokenstart - iCurrentTokenStart));
				iCurrentTokenStart = nexttokenstart + 1;
			}

			// The text after the last separator always adds one more token, so "" gives one empty
			// token and "A-" gives (0,1) and (2,0).
			_tokens.Add(new Token(iCurrentTokenStart, _stValue.Length - iCurrentTokenStart));
			if (iTokenIndex >= _tokens.Count)
			{
				throw new ArgumentOutOfRangeException("iTokenIndex", iTokenIndex, "Token Index exceeds valid range");
			}
		}

		/// <summary>
		/// Only the chosen token changes. With "A-B-C", index 1 and "X", the result is "A-X-C". The
		/// new text may contain '-', which changes the token count of the result.
		/// </summary>
		public string Rename(string st)
		{
			if (st == null)
			{
				throw new ArgumentNullException("st");
			}

			Token origToken = _tokens[_iTokenIndex];
			
			string stRenamed = _stValue.Remove(origToken.startIndex, origToken.length);
			stRenamed = stRenamed.Insert(origToken.startIndex, st);

			return stRenamed;
		}

		public string GetValue()
		{
			// With "A-B-C" and index 1, this returns "B".
			Token origToken = _tokens[_iTokenIndex];
			return _stValue.Substring(origToken.startIndex, origToken.length);
		}
	}
}
