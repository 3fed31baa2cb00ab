// Part of the stand-in for the platform: a type conversion in an expression (e.g. TO_INT(x)).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICastExpression : IExpression
    {
        /// <summary>The expression that is converted.</summary>
        IExpression Base { get; }
    }
}
