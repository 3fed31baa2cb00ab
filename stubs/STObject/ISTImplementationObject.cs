// Part of the stand-in for the platform: the ST body of a POU, kept as a text document (part 144
// STObject implements it).
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.STObject
{
    public interface ISTImplementationObject : IImplementationObject, ILanguageModelSnippetProvider, IFindReplace,
        IGenericInterfaceExtensionProvider, ISupportRefactoring
    {
        ITextDocument TextDocument { get; }
    }
}
