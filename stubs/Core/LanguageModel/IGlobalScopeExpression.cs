// Part of the stand-in for the platform: the language model's IGlobalScopeExpression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IGlobalScopeExpression : IExpression
    {
        /// <summary>The expression after the global scope operator.</summary>
        IExpression Base { get; }
    }
}
