// Part of the stand-in for the platform: a statement of a POU's parse tree.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IStatement : IExprement
    {
        bool GetFlag(StatementFlag flag);
    }

    /// <summary>What the compiler marks on a statement.</summary>
    [System.Flags]
    public enum StatementFlag
    {
        None = 0,
        /// <summary>A single step can stop at the statement.</summary>
        Step = 1
    }
}
