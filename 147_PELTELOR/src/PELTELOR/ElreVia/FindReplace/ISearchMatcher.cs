namespace PELTELOR.ElreVia.FindReplace
{
	/// <summary>
	/// Finds the text to search for in a block of text (SimpleSearchMatcher, RegexSearchMatcher).
	/// </summary>
	public interface ISearchMatcher
	{
		/// <summary>
		/// Looks for the next match from nOffset on (backwards where the matcher searches up).
		/// On a match nOffset is its start, nLength its length and stReplacement the text that
		/// replaces it; returns false where there is none.
		/// </summary>
		bool NextMatch(string stBlock, ref int nOffset, out int nLength, out string stReplacement);
	}
}
