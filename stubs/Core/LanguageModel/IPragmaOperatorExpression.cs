// Part of the stand-in for the platform: the language model's IPragmaOperatorExpression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPragmaOperatorExpression : IExpression
    {
    }
}
