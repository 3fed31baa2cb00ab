// Part of the stand-in for the platform: the breakpoint positions of compiled code: where a statement's code starts and which code offsets follow it.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IBreakpoint
    {
        /// <summary>The offset of the position in the POU's code.</summary>
        int Offset { get; set; }
        /// <summary>Adds a code offset that can run next (the following code, a jump's target).</summary>
        void AddAssemblySuccessor(int nOffset);
        int[] AssemblySuccessors { get; }
    }

    public interface IBreakpointList
    {
        /// <summary>The breakpoint position at the code offset, null where there is none.</summary>
        IBreakpoint GetByCodePosition(int nOffset);
    }

    public interface IBreakpointList2 : IBreakpointList
    {
        /// <summary>The first breakpoint position of the POU, null where it has none.</summary>
        IBreakpoint First { get; }

        int Count { get; }

        IBreakpoint this[int nIndex] { get; }
    }
}
