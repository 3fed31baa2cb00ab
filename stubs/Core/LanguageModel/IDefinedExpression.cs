// Part of the stand-in for the platform: the language model's IDefinedExpression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IDefinedExpression : IExpression
    {
    }
}
