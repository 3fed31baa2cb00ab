// Part of the stand-in for the platform: an embedded object (declaration or body) that gives its
// owner's language model the declaration and the implementation it holds.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILanguageModelSnippetProvider
    {
        /// <summary>The declaration text, null where the object has none.</summary>
        string GetDeclarationSnippet();

        /// <summary>The implementation text, null where the object has none.</summary>
        string GetImplementationSnippet();
    }
}
