// Part of the stand-in for the platform: the language model's IDefineStatement.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IDefineStatement : IStatement
    {
    }
}
