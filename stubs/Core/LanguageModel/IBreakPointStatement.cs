// Part of the stand-in for the platform: the language model's IBreakPointStatement.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IBreakPointStatement : IStatement
    {
    }
}
