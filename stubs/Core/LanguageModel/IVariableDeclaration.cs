// Part of the stand-in for the platform: the language model's declaration of a variable, as far as
// the IEC code converter's contracts (part 074) name it.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IVariableDeclaration
    {
    }
}
