// Part of the stand-in for the platform: the language model's IPragmaIfStatement.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPragmaIfStatement : IStatement
    {
    }
}
