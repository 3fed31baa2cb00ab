namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
	/// <summary>
	/// Outcome telling you whether an object is missing from the cache, is there and
	/// up to date, or needs to be refreshed.
	/// </summary>
	internal enum UpToDateResult
	{
		/// <summary>
		/// Numbering starts at 1, so a default zero value matches no member.
		/// </summary>
		NotFound = 1,
		UpToDate = 2,
		UpdateRequired = 3
	}
}
