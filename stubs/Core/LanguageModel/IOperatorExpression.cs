// Part of the stand-in for the platform: an operator and its operands.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IOperatorExpression : IExpression
    {
        Operator Code { get; }
        IExpression[] Operands { get; }
    }
}
