// Part of the stand-in for the platform: the language model's IDefineReference.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IDefineReference : IExprement
    {
    }
}
