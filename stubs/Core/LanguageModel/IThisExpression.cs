// Part of the stand-in for the platform: the language model's IThisExpression.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IThisExpression : IExpression
    {
    }
}
