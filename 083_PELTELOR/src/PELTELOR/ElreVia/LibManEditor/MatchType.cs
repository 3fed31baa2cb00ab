using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Gives a rough idea of the degree to which a search term matches another
	/// string.
	/// </summary>
	/// <seealso cref="FullTextSearchMatchType"/>
	internal enum MatchType
	{
		/// <summary>The term was found in a comment in the code.</summary>
		Comment,
		/// <summary>The term was found in the code but doesn't match the identifier as
		/// a whole.</summary>
		Partial,
		/// <summary>The term was found in the code and matches an identifier.</summary>
		Exact,
		/// <summary>No match (the row telling that nothing was found).</summary>
		None
	}
}
