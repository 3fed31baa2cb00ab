// Part of the stand-in for the platform: reading the logger of a device (its entries with severity and
// time stamp).
using System;
using System.Collections;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum LogSeverity
    {
        Undefined,
        Information,
        Warning,
        Error,
        Fatal,
        Debug,
        Exception,
        Notification,
        DebugInfo
    }

    /// <summary>How the time stamp of a logger entry is given.</summary>
    public enum TimeFormat
    {
        DeviceTimeSeconds,
        DeviceTimeMs,
        DeviceTimeTicks,
        PlcDependentTime,
        TargetTimeOffset,
        MicroSeconds,
        MilliSeconds,
        NanoSeconds,
        Absolute = PlcDependentTime, // seconds since 1970, as 130 shows a date and time
        AbsoluteMsec = DeviceTimeMs // milliseconds since 1970
    }

    public interface ILoggerEntries {
        uint CmpID { get; set; }

        uint EntryHandle { get; set; }

        UInt32 ErrorID { get; set; }

        LogSeverity GetSeverity();

        string Info { get; set; }

        UInt32 InfoID { get; set; }

        TimeFormat TimeFormat { get; }

        DateTime TimeStamp { get; }

        UInt32 TimestampTick { get; }
    }

    public interface ILoggerServiceHandler {
        IAsyncResult BeginGetComponentName(AsyncCallback callback, object state, uint[] nCmpIDs);

        IAsyncResult BeginGetLoggerEntries(AsyncCallback callback, object state, uint unHandle, DateTime timeStamp, string loggerName);

        IAsyncResult BeginGetLoggerNames(AsyncCallback callback, object state);

        Hashtable EndGetComponentName(IAsyncResult result);

        ILoggerEntries[] EndGetLoggerEntries(IAsyncResult result);

        string[] EndGetLoggerNames(IAsyncResult result);
    }

    public interface ILoggerServiceHandler2 : ILoggerServiceHandler {
        IAsyncResult BeginGetLoggerEntries(AsyncCallback callback, object state, uint unHandle, DateTime timeStamp, string loggerName);

        /// <summary>The entries after the time stamp in the device's ticks.</summary>
        IAsyncResult BeginGetLoggerEntries(AsyncCallback callback, object state, uint uiHandle, uint uiTimeStamp, string loggerName);
    }
}
