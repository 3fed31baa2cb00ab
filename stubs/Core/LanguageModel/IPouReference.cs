// Part of the stand-in for the platform: the language model's IPouReference.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPouReference : IExprement
    {
    }
}
