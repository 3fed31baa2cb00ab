using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// This class provides constants that represent namespaces
    /// </summary>
    public static class NamespaceConstants
    {
        /// <summary>
        /// This represents the string that is used as namespace prefix for
        /// all objects that reside in the Recipe_Management namespace
        /// </summary>
        public const string RecipeManPrefix = "Recipe_Management.";        
    }
}
