// Part of the stand-in for the platform: an expression of a text with its type, as the precompile context
// (PreCompileContext.ExpressionInfo.cs) gives it.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExpressionInfo
    {
        IExpression Expression { get; }

        /// <summary>The type of what the expression names, null where no declaration gives one.</summary>
        IType Type { get; }
    }
}
