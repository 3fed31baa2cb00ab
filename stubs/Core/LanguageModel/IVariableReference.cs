// Part of the stand-in for the platform: the language model's IVariableReference.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IVariableReference : IExprement
    {
    }
}
