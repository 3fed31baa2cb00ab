// Part of the stand-in for the platform: reading the logger of a device (its entries with severity and
// time stamp).
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum LogSeverity
    {
        Undefined,
        Information,
        Warning,
        Error,
        Fatal,
        Debug
    }

    /// <summary>How the time stamp of a logger entry is given.</summary>
    public enum TimeFormat
    {
        DeviceTimeSeconds,
        DeviceTimeMs,
        DeviceTimeTicks,
        PlcDependentTime,
        TargetTimeOffset
    }

    public interface ILoggerEntries { }

    public interface ILoggerServiceHandler { }

    public interface ILoggerServiceHandler2 : ILoggerServiceHandler { }
}
