// Part of the stand-in for the platform: the expression that the builder gives for text it could not parse.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IErrorExpression : IExpression
    {
    }
}
