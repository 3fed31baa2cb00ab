// Part of the stand-in for the platform: the language model's IContinueStatement.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IContinueStatement : IStatement
    {
    }
}
