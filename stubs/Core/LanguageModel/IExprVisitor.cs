// Part of the stand-in for the platform: a visitor of expressions.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExprVisitor
    {
    }
}
