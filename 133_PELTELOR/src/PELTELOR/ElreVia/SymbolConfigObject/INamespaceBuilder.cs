namespace PELTELOR.ElreVia.SymbolConfigObject
{
    /// <summary>
    /// Source for creating the namespace tree for a symbol object.
    /// </summary>
    internal interface INamespaceBuilder
    {
        /// <summary>
        /// Gets the components of a namespace from a library id.
        /// </summary>
        /// <param name="stLibId">Required. The library id.</param>
        /// <param name="bCheckVersion">Optional. If you want to add the version part to the name.</param>
        /// <returns>The namespace as an array or null.</returns>
        string[] GetNamespaceFromLibraryIdAsArray(string stLibId, bool bCheckVersion);
    }
}
