// Part of the stand-in for the platform: a REPEAT loop.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IRepeatStatement : IStatement
    {
        IExpression Condition { get; }
        IStatement Controlled { get; }
    }
}
