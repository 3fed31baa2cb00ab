// Part of the stand-in for the platform: the language model's IPragmaAssertion.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPragmaAssertion : IStatement
    {
    }
}
