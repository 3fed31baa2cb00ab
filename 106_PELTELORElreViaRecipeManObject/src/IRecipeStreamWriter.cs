namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// This interface defines methods for writing recipe files
    /// </summary>
    public interface IRecipeStreamWriter
    {
        /// <summary>
        /// called before writing to inform the writer which stream to write
        /// to
        /// </summary>
        /// <param name="strDestination">The destination steam to write to</param>
        /// <param name="iTimeoutMs">The timeout in milliseconds</param>
        void Initalize(System.IO.Stream strDestination, int iTimeoutMs);

        /// <summary>
        /// called after writing to inform the writer that no further data
        /// has to be written
        /// </summary>
        void Finish();

        /// <summary>
        /// Writes a recipe variable
        /// </summary>
        /// <param name="var">The recipevariable to write the values for</param>
        /// <param name="recipe">The recipe to use the value from</param>
        /// <param name="nVarIndex">The index of the variable in the recipedefinitionobject to be written</param>
        void WriteRecipeVariable(IRecipeVariable var, IRecipe2 recipe, int nVarIndex);
    }
}
