// Part of the stand-in for the platform: the language model's IExitStatement.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExitStatement : IStatement
    {
    }
}
