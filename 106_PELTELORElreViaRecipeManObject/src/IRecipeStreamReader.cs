using System.Collections.Generic;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// This interface defines methods for reading recipe files
    /// </summary>
    public interface IRecipeStreamReader
    {
        /// <summary>
        /// called before reading to inform the reader which stream to read
        /// from
        /// </summary>
        /// <param name="strSource"></param>
        void Initialize(System.IO.Stream strSource);

        /// <summary>
        /// gets a value indicating whether the entries will be read in the order
        /// as they appear in the stream, or in a changed order
        /// </summary>
        bool OrderIsRelevant { get; }

        /// <summary>
        /// reads all entries from the stream into a collection
        /// </summary>
        /// <returns>a collection of RecipeLoadedEntry, one entry for each recipe
        /// in the stream</returns>
        ICollection<RecipeLoadedEntry> ReadEntries();
    }
}
