using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Specifies whether one <see cref="MatchType"/>/<see cref="FullTextSearchMatchType"/>
	/// is better or worse than another.
	/// </summary>
	internal enum QualityComparison
	{
		/// <summary>Only applicable when the kind of search is different.</summary>
		Different,
		/// <summary>The first one is better than the second.</summary>
		Better,
		/// <summary>The first one is worse than the second.</summary>
		Worse,
		/// <summary>They're equally good or bad.</summary>
		Equal
	}
}
