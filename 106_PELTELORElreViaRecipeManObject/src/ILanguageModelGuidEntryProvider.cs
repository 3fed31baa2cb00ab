using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// This interface offers names of special entries in the Environment.xml
    /// for the recipemanager.
    /// </summary>
    public interface ILanguageModelGuidEntryProvider
    {
        /// <summary>
        /// This represents names of entries that will not be
        /// removed in the plc recipe IL generation if they should
        /// be unused
        /// </summary>
        /// <seealso cref="ILibraryIdentifiers"/>
        string[] EntryNames { get; }
    }
}
