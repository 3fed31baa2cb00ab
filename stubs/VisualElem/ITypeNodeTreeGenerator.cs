// Part of the stand-in for the platform: the interface ITypeNodeTreeGenerator of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITypeNodeTreeGenerator
    {
        ITypeNodeTree Generate(PELTELOR.ElreVia.Core.LanguageModel.ISignature sign);
    }
}
