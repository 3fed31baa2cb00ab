// Part of the stand-in for the platform: the online features that a device supports, and the
// properties that a target reports at login.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum OnlineFeatureEnum
    {
        ConnectDevice,
        CoreApplicationHandling,
        OnlineChange,
        BootApplication,
        BootApplicationWithOnlineCreate,
        SourceDownload,
        Breakpoints,
        ConditionalBreakpoints,
        WriteVariables,
        ForceVariables,
        CycleIndependentMonitoring,
        FileTransfer,
        /// <summary>The names that part 061 (breakpoints) asks for.</summary>
        BreakpointCreate,
        BreakpointCondition,
        RuntimeDebuggingSupport,
        ProceedToLine
    }

    [Flags]
    public enum TargetProperties : uint
    {
        None = 0,
        ExtendedDataSupport = 1,
        ValuesOnDemand = 2,
        /// <summary>The device can end a task halted at a breakpoint (no single cycle before a reset).</summary>
        SoftKill = 4,
        /// <summary>The device monitors through monitoring_2 byte code (the trace editor, part 143, asks).</summary>
        TP_MONITORING_2_BYTE_CODE = 8
    }
}
