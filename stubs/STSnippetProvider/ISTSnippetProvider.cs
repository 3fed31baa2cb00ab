// Part of the stand-in for the platform: makes the compiler's snippet of an ST text (part 103
// STSnippetProvider implements it).
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.STSnippetProvider
{
    public interface ISTSnippetProvider
    {
        /// <summary>The text with a position pragma of its line id before each statement line.</summary>
        string GetLanguageModelSnippet(ITextDocument textDocument, IScanner scanner);
    }
}
