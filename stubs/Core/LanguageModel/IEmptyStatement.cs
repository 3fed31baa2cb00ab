// Part of the stand-in for the platform: the language model's IEmptyStatement.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IEmptyStatement : IStatement
    {
    }
}
