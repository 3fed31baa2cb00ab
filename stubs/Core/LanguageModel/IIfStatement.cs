// Part of the stand-in for the platform: an IF statement and its ELSIF branches.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IIfStatement : IStatement
    {
        IExpression Condition { get; }
        IStatement IfThen { get; }
        IElseIf[] ElseIf { get; }
        IStatement IfElse { get; }
    }

    public interface IElseIf
    {
        IExpression Condition { get; }
        IStatement Controlled { get; }
    }
}
