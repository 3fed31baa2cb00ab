// Part of the stand-in for the platform: a jump to a label (JMP, or JMPC with a condition).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IJumpStatement : IStatement
    {
        string Label { get; }
        /// <summary>The condition of the jump, null where it always jumps.</summary>
        IExpression Condition { get; }
    }
}
