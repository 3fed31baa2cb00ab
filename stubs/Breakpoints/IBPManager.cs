// Part of the stand-in for the platform: the breakpoint manager (system instance) and its breakpoints.
using System;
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
    }

    public interface IBPManager
    {
        IBP[] GetBreakpoints(Guid applicationGuid);

        IBP CreateBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount);

        /// <summary>Sets the breakpoint in the application (on the device where it is logged in).</summary>
        void SetBreakpoint(IBP bp);

        void ClearBreakpoint(IBP bp);
    }
}
