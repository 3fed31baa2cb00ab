// Part of the stand-in for the platform: the language model's IHasTypeExpression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IHasTypeExpression : IExpression
    {
    }
}
