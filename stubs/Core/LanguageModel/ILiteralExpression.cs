// Part of the stand-in for the platform: a literal in an expression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILiteralExpression : IExpression
    {
        ILiteralValue LiteralValue { get; }
    }
}
