// Part of the stand-in for the platform: the language model's IHasValueExpression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IHasValueExpression : IExpression
    {
    }
}
