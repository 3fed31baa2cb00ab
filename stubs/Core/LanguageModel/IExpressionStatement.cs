// Part of the stand-in for the platform: an expression used as a statement (an assignment, a call).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExpressionStatement : IStatement
    {
        IExpression Expr { get; }
    }
}
