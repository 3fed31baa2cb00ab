// Part of the stand-in for the platform: a FOR loop.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IForStatement : IStatement
    {
        /// <summary>The assignment of the start value to the counter.</summary>
        IExpression CounterStart { get; }
        IExpression UpperBound { get; }
        IExpression By { get; }
        /// <summary>The test whether the loop goes on.</summary>
        IExpression Condition { get; }
        /// <summary>The increment of the counter.</summary>
        IExpression Counter { get; }
        IStatement Controlled { get; }
    }
}
