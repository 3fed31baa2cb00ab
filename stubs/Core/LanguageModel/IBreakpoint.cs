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

        /// <summary>Where in the source the breakpoint's statement is.</summary>
        ISourcePosition Position { get; }

        /// <summary>The indexes (in the POU's breakpoint list) of the positions that can run next.</summary>
        int[] Successors { get; }

        /// <summary>The calls of the statement, where a step into stops next.</summary>
        IStepInPosition[] StepInSuccessors { get; }
    }

    /// <summary>A call in a statement: what it calls and where a step out of it stops.</summary>
    public interface IStepInPosition
    {
        KindOfCall KindOfCall { get; }

        int SignatureId { get; }

        IBreakpoint StepOutBreakpoint { get; }
    }

    public interface IBreakpointList : System.Collections.IEnumerable
    {
        /// <summary>The breakpoint position at the code offset, null where there is none.</summary>
        IBreakpoint GetByCodePosition(int nOffset);

        int Count { get; }

        IBreakpoint this[int nIndex] { get; }

        /// <summary>The breakpoint position at the source position (line and offset), null where there is none.</summary>
        IBreakpoint FindBySourcePosition(ISourcePosition position);

        /// <summary>The call whose return address is the code offset (in pos) and the position it belongs to; null where there is none.</summary>
        IBreakpoint GetByStepOutPosition(int nCodePosition, ref IStepInPosition pos);
    }

    public interface IBreakpointList2 : IBreakpointList
    {
        /// <summary>The first breakpoint position of the POU, null where it has none.</summary>
        IBreakpoint First { get; }

        int Count { get; }

        IBreakpoint this[int nIndex] { get; }
    }
}
