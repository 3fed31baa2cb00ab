// Part of the stand-in for the platform: the language model's IBaseExpression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IBaseExpression : IExpression
    {
    }
}
