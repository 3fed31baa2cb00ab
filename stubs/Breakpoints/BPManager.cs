// Part of the stand-in for the platform: the breakpoint manager until part 061 Breakpoints joins
// (then this file goes). The editors' margins ask it for breakpoints and the current statement:
// it keeps the breakpoints set through it and knows no code positions (nothing is compiled).
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.Breakpoints
{
    [TypeGuid("{B1D5E0A2-5C47-4E0B-9A7F-0D61BA5C2E11}")]
    [SystemInterface("PELTELOR.ElreVia.Breakpoints.IBPManager")]
    public class BPManagerStandIn : IBPManager3
    {
        private readonly List<IBP> _breakpoints = new List<IBP>();

        private class BP : IBP
        {
            public Guid ApplicationGuid { get; set; }
            public int ProjectHandle { get; set; }
            public Guid ObjectGuid { get; set; }
            public long Position { get; set; }
            public string InstancePath { get; set; }
            public int Length { get { return 0; } }
            public bool IsEnabled { get { return true; } }
        }

        public IBP[] GetBreakpoints(Guid applicationGuid)
        {
            return _breakpoints.Where(bp => bp.ApplicationGuid == applicationGuid).ToArray();
        }

        public IBP[] GetBreakpoints(Guid applicationGuid, int nProjectHandle, Guid objectGuid, string stInstancePath)
        {
            return _breakpoints.Where(bp => bp.ApplicationGuid == applicationGuid && bp.ProjectHandle == nProjectHandle && bp.ObjectGuid == objectGuid
                && (string.IsNullOrEmpty(bp.InstancePath) || stInstancePath == null || string.Equals(bp.InstancePath, stInstancePath, StringComparison.OrdinalIgnoreCase))).ToArray();
        }

        public IBP CreateBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount)
        {
            return new BP { ApplicationGuid = applicationGuid, ProjectHandle = nProjectHandle, ObjectGuid = objectGuid, Position = nPosition, InstancePath = stInstancePath };
        }

        public void SetBreakpoint(IBP bp)
        {
            if (bp == null)
                throw new ArgumentNullException("bp");
            if (_breakpoints.Contains(bp))
                return;
            _breakpoints.Add(bp);
            if (BreakpointSet != null)
                BreakpointSet(this, new BPEventArgs(bp));
        }

        public void ClearBreakpoint(IBP bp)
        {
            if (_breakpoints.Remove(bp) && BreakpointCleared != null)
                BreakpointCleared(this, new BPEventArgs(bp));
        }

        public bool GetBreakpointPositions(int nProjectHandle, Guid objectGuid, out long[] positions, out int[] lengths)
        {
            positions = null;
            lengths = null;
            return false;
        }

        public bool GetBreakpointPositions(Guid guidApplication, int nProjectHandle, Guid objectGuid, out long[] positions, out int[] lengths)
        {
            return GetBreakpointPositions(nProjectHandle, objectGuid, out positions, out lengths);
        }

        public IBPHelper CreateBreakpointHelper()
        {
            return null;
        }

        public bool GetImplicitReturnPosition(int nProjectHandle, Guid objectGuid, out long nPosition, out int nLength)
        {
            nPosition = -1;
            nLength = 0;
            return false;
        }

        public bool GetCurrentStatement(Guid applicationGuid, out int nProjectHandle, out Guid objectGuid, out long nPosition, out int nLength, out string stInstancePath, out string stTask, out int nCurrentHitCount)
        {
            nProjectHandle = -1;
            objectGuid = Guid.Empty;
            nPosition = -1;
            nLength = 0;
            stInstancePath = null;
            stTask = null;
            nCurrentHitCount = 0;
            return false;
        }

        public event BPEventHandler BreakpointSet;

        public event BPEventHandler BreakpointCleared;

        public event BPEventHandler BreakpointChanged;

        public event EventHandler CurrentStatementChanged;
    }
}
