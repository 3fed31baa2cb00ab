// Part of the stand-in for the platform: the language model's IBreakPointStatement.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IBreakPointStatement : IStatement
    {
        /// <summary>The combined source position of the breakpoint.</summary>
        long BPPosition { get; }
    }
}
