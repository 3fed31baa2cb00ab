// Part of the stand-in for the platform: the language model's IIndexAccessExpression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IIndexAccessExpression : IExpression
    {
        /// <summary>The index expressions.</summary>
        IExpression[] Accesses { get; }

        /// <summary>The expression that is indexed.</summary>
        IExpression Var { get; }
    }
}
