// Part of the stand-in for the platform: a child object that declares something in its parent's
// language model (a property declares itself in its function block or interface).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IImplicitDeclarationSnippetProvider
    {
        /// <summary>The declarations (a VAR block) that the parent's language model takes in, null for none.</summary>
        string GetImplicitDeclarationSnippet();
    }
}
