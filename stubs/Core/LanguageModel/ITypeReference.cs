// Part of the stand-in for the platform: the language model's ITypeReference.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ITypeReference : IExprement
    {
    }
}
