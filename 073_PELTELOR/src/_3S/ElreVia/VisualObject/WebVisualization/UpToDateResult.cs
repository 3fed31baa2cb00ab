namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
    /// <summary>
    /// Defines possible result of the up to date test.
    /// </summary>
    internal enum UpToDateResult : int
    {
        /// <summary>
        /// The file already exists and is up to date.
        /// </summary>
        UpToDate,

        /// <summary>
        /// The file is not found.
        /// </summary>
        NotFound,

        /// <summary>
        /// The file already exists but needs an update.
        /// </summary>
        UpdateRequired,
    }
}
