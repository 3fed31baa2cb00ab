using System;

namespace PELTELOR.ElreVia.FindReplace
{
	#region SimpleSearchMatcher

	/// <summary>
	/// Implements an <see cref="ISearchMatcher"/> for "simple" text
	/// replacements, that is neither wild cards nor regular expressions.
	/// </summary>
	internal class SimpleSearchMatcher : ISearchMatcher
	{
		private string _stFindWhat;
		private string _stReplaceWith;
		private bool _bMatchCase;
		private bool _bMatchWholeWord;
		private bool _bSearchUp;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public SimpleSearchMatcher(string stFindWhat, string stReplaceWith, bool bMatchCase, bool bMatchWholeWord, bool bSearchUp)
		{
			if (stFindWhat == null)
				throw new ArgumentNullException("stFindWhat");
			if (stReplaceWith == null)
				throw new ArgumentNullException("stReplaceWith");
			_stFindWhat		= stFindWhat;
			_stReplaceWith	= stReplaceWith;
			_bMatchCase		= bMatchCase;
			_bMatchWholeWord= bMatchWholeWord;
			_bSearchUp		= bSearchUp;
		}

		/// <see cref="ISearchMatcher.NextMatch"/>
		public bool NextMatch(string stBlock, ref int nOffset, out int nLength, out string stReplacement)
		{
			if (stBlock == null)
				throw new ArgumentNullException("stBlock");

			// Match case selects culture-sensitive comparison; otherwise case is ignored under the
			// current culture, not ordinal rules.
			StringComparison stringComparison = _bMatchCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;

			// An offset outside the block, including one equal to its length, ends the search with
			// no match, so an empty block never matches.
			retry:
			if (nOffset < 0 || nOffset >= stBlock.Length)
            {
				nOffset = -1;
			}
            else if (_bSearchUp)
            {
				// LastIndexOf only finds a match that ends at or before nOffset, so a block that
				// is exactly the search text is handled here.
				if (String.Equals(stBlock, _stFindWhat, stringComparison))
                {
					// We're lucky
					nOffset = 0;
				}
                else
                {
					nOffset = stBlock.LastIndexOf(_stFindWhat, nOffset, stringComparison);
				}
			}
            else
            {
				nOffset = stBlock.IndexOf(_stFindWhat, nOffset, stringComparison);
			}
			// The out values are set even when nothing was found.
			nLength			= _stFindWhat.Length;
			stReplacement	= _stReplaceWith;

			// check for whole word
			if (nOffset >= 0)
            {
				if (_bMatchWholeWord)
                {
					// Check characters around match
					char chPre = nOffset > 0 ? stBlock[nOffset-1] : ' ';
					// Text outside the block counts as a delimiter, so a match at either edge can
					// still be a whole word.
					char chPost = nOffset + _stFindWhat.Length < stBlock.Length ? stBlock[nOffset + _stFindWhat.Length] : ' ';
					if (!IsWordDelimiter(chPre) || !IsWordDelimiter(chPost))
                    {
						// Do it again
						if (_bSearchUp)
                        {
							// Step one character past the rejected match and search again.
							// Stepping below 0 or to the block length ends in a miss through the
							// range check above.
							nOffset = nOffset - 1;
						}
                        else
                        {
							nOffset = nOffset + 1;
						}
						// Each rejected candidate restarts the search from the new offset.
						goto retry;
					}
				}
				return true;
			}
			return false;
		}

		// Returns true if the given character represents a word delimiter, i.e.
		// space or something else but a letter, a digit or an underscore
		private bool IsWordDelimiter(char c)
		{
			// The underscore counts as part of a word, so "a_b" is never matched inside as "a".
			return !Char.IsLetterOrDigit(c) && c != '_';
		}

	}	// SimpleSearchMatcher

	#endregion SimpleSearchMatcher


	#region RegexSearchMatcher

	/// <summary>
	/// Implements an <see cref="ISearchMatcher"/> using .NET C# regular expressions.
	/// </summary>
	internal class RegexSearchMatcher : ISearchMatcher
	{
		private string _stFindWhat;
		private string _stReplaceWith;
		private bool _bMatchCase;
		private bool _bMatchWholeWord;
		private System.Text.RegularExpressions.Regex _regex;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public RegexSearchMatcher(string stFindWhat, string stReplaceWith, bool bMatchCase, bool bMatchWholeWord)
		{
			if (stFindWhat == null)
				throw new ArgumentNullException("stFindWhat");
			if (stReplaceWith == null)
				throw new ArgumentNullException("stReplaceWith");
			_stFindWhat		= stFindWhat;
			_stReplaceWith	= stReplaceWith;
			_bMatchCase		= bMatchCase;
			_bMatchWholeWord	= bMatchWholeWord;

			// Whole word is enforced by wrapping the pattern in word boundaries, not by checking
			// the neighbours as the simple matcher does.
			if (_bMatchWholeWord)
				stFindWhat = @"\b" + stFindWhat + @"\b";
			// Singleline lets '.' match line breaks too. An invalid pattern makes the Regex
			// constructor throw here.
			if (_bMatchCase)
				_regex = new System.Text.RegularExpressions.Regex(stFindWhat, System.Text.RegularExpressions.RegexOptions.Singleline);
			else
				_regex = new System.Text.RegularExpressions.Regex(stFindWhat, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
		}

		/// <see cref="ISearchMatcher.NextMatch"/>
		public bool NextMatch(string stBlock, ref int nOffset, out int nLength, out string stReplacement)
		{
			if (stBlock == null)
				throw new ArgumentNullException("stBlock");

			System.Text.RegularExpressions.Match match;
			// The search always runs forward from nOffset; this matcher has no search-up mode.
			match = _regex.Match(stBlock, nOffset);
			if (match != null && match.Success)
			{
				nOffset			= match.Index;
				nLength			= match.Length;
				// The replacement is expanded from this match, so anchors and boundaries see
				// the block's context.
				stReplacement	= match.Result(_stReplaceWith);
				// A zero-length match, such as one from "^", is reported with length 1, so a
				// successful match never has length 0.
				if (nLength == 0)
					nLength = 1;
				return true;
			}
			nLength			= 0;
			stReplacement	= String.Empty;
			return false;
		}
	}	// RegexSearchMatcher

	#endregion RegexSearchMatcher

} // namespace PELTELOR.ElreVia.FindReplace
