// Part of the stand-in for the platform: the breakpoint manager (system instance) and its breakpoints.
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.Breakpoints
{
    /// <summary>A breakpoint at a position of an object's source, for an application.</summary>
    public interface IBP
    {
        Guid ApplicationGuid { get; }

        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        long Position { get; }

        /// <summary>The instance that the breakpoint stops in, null or empty for every instance.</summary>
        string InstancePath { get; }

        /// <summary>The length of the statement at the position.</summary>
        int Length { get; }

        bool IsEnabled { get; }

        /// <summary>The tasks that the breakpoint stops in, null for every task.</summary>
        string[] Tasks { get; }

        HitCountCondition HitCountCondition { get; }

        int HitCount { get; }

        int CurrentHitCount { get; }

        bool IsHit { get; }
    }

    /// <summary>A breakpoint that may be a watchpoint, with the image of its kind.</summary>
    public interface IBP2 : IBP
    {
        bool Watchpoint { get; }

        Image BPImage { get; }
    }

    /// <summary>A breakpoint with a condition.</summary>
    public interface IBP3 : IBP2
    {
        string Condition { get; }
    }

    /// <summary>Draws a breakpoint's mark in the editors' margins.</summary>
    public interface IBPHelper
    {
        void PaintBreakpoint(IBP bp, Graphics g, Rectangle rect);
    }

    public interface IBPManager
    {
        IBP[] GetBreakpoints(Guid applicationGuid);

        IBP CreateBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount);

        /// <summary>Sets the breakpoint in the application (on the device where it is logged in).</summary>
        bool SetBreakpoint(IBP bp);

        /// <summary>All breakpoints of all applications.</summary>
        IBP[] GetBreakpoints();

        /// <summary>Enables the breakpoint (on the device where its application is logged in).</summary>
        bool EnableBreakpoint(IBP bp);

        void DisableBreakpoint(IBP bp);

        void StepInto(Guid applicationGuid);

        void StepOver(Guid applicationGuid);

        void StepOut(Guid applicationGuid);

        void RunToCursor(Guid applicationGuid);

        /// <summary>Whether the application halts where a step (or run to cursor) can go on from.</summary>
        bool CanStepInto(Guid applicationGuid);

        bool CanStepOver(Guid applicationGuid);

        bool CanStepOut(Guid applicationGuid);

        bool CanRunToCursor(Guid applicationGuid);

        void ClearBreakpoint(IBP bp);

        /// <summary>The breakpoints of the application in the object (in the instance; every instance where null).</summary>
        IBP[] GetBreakpoints(Guid applicationGuid, int nProjectHandle, Guid objectGuid, string stInstancePath);

        /// <summary>Where a breakpoint can stand in the object's code (the compiled code's statements); false where none is known.</summary>
        bool GetBreakpointPositions(int nProjectHandle, Guid objectGuid, out long[] positions, out int[] lengths);

        /// <summary>The position of the object's implicit return (its end); false where it has none.</summary>
        bool GetImplicitReturnPosition(int nProjectHandle, Guid objectGuid, out long nPosition, out int nLength);

        /// <summary>Where the application halts; false where it doesn't.</summary>
        bool GetCurrentStatement(Guid applicationGuid, out int nProjectHandle, out Guid objectGuid, out long nPosition, out int nLength, out string stInstancePath, out string stTask, out int nCurrentHitCount);

        event BPEventHandler BreakpointSet;

        event BPEventHandler BreakpointCleared;

        event BPEventHandler BreakpointChanged;

        event EventHandler CurrentStatementChanged;
    }

    public interface IBPManager2 : IBPManager
    {
        IBP2 CreateBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, bool bWatchpoint);
    }

    public interface IBPManager3 : IBPManager2
    {
        /// <summary>The breakpoint positions of the object in the application's code.</summary>
        bool GetBreakpointPositions(Guid guidApplication, int nProjectHandle, Guid objectGuid, out long[] positions, out int[] lengths);

        /// <summary>The painter of the breakpoint marks; null: the editors draw their own.</summary>
        IBPHelper CreateBreakpointHelper();

        IBP3 CreateBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, bool bWatchpoint, string stCondition);
    }

    public class BPEventArgs : EventArgs
    {
        public BPEventArgs(IBP breakpoint)
        {
            Breakpoint = breakpoint;
        }

        public IBP Breakpoint { get; private set; }
    }

    public delegate void BPEventHandler(object sender, BPEventArgs e);
}
