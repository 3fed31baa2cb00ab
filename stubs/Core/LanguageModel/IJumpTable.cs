// Part of the stand-in for the platform: a range of case values that the compiler proposes for a jump table.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IJumpTable
    {
        long Start { get; }
        long End { get; }
        /// <summary>The number of case values in the table.</summary>
        int Count { get; }
        /// <summary>The case value expressions of the table.</summary>
        IExpression this[int i] { get; }
    }
}
