// Part of the stand-in for the platform: the language model's IHasAttributeExpression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IHasAttributeExpression : IExpression
    {
    }
}
