using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// <para>
	/// Specifies how good the match for a search term is. This enum is
	/// intended for <em>full text search</em> and tries to give a rough idea
	/// not only of <em>whether</em> the searched term was found (is found
	/// by definition) but also <em>where</em>.
	/// </para>
	/// <para>
	/// The order of the enum members is  important in that later values
	/// designate better matches. Thus, if a method returns this enum and wants
	/// to indicate the <em>best</em> possible match, it can return the last
	/// value, i.e. <see cref="Exact"/> in this case.
	/// </para>
	/// </summary>
	/// <remarks>
	/// Omitting a <c>Nonexistent</c> value means a change in expected
	/// behavior from callers of the search. I.e. callers <em>have to</em>
	/// check <em>whether</em> the value is found at all and if so, effectively
	/// get the type of the match as a <em>side effect</em> but <em>without</em>
	/// checking for <c>Nonexistent</c>...
	/// </remarks>
	/// <seealso cref="MatchType"/>
	internal enum FullTextSearchMatchType
	{
		/// <summary>The term was found in a comment in the code.</summary>
		Comment,
		/// <summary>The term was found in the code but doesn't match the identifier as
		/// a whole.</summary>
		Partial,
		/// <summary>The term was found in the code and matches an identifier.</summary>
		Exact
	}
}
