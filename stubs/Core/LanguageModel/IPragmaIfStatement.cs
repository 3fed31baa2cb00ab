// Part of the stand-in for the platform: the language model's IPragmaIfStatement.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPragmaIfStatement : IStatement
    {
        IExpression ConditionExpression { get; }
        IStatement IfThenStatement { get; }
        IElseIf[] ElseIfs { get; }
        IStatement IfElseStatement { get; }
    }
}
