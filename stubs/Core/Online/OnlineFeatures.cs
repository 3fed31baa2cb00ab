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
        FileTransfer
    }

    [Flags]
    public enum TargetProperties : uint
    {
        None = 0,
        ExtendedDataSupport = 1,
        ValuesOnDemand = 2
    }
}
