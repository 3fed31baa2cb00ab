// Part of the stand-in for the platform: what a target allows for the tasks of an application
// (TaskConfig; read from the device description's "taskconfiguration" settings by part 146).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.TaskConfig
{
    public interface ITargetTaskInfo
    {
        bool SupportMicroseconds { get; }

        bool SupportFreewheeling { get; }

        bool SupportInterval { get; }

        bool SupportExternal { get; }

        bool SupportEvent { get; }

        bool SupportStatus { get; }

        bool SupportExtendedWatchdog { get; }

        /// <summary>The longest watchdog time in microseconds.</summary>
        uint WatchDogTimeMax { get; }

        int MaxWatchDogSensitivity { get; }

        int MaxNumOfTasks { get; }

        int MaxEventTasks { get; }

        int MaxStatusTasks { get; }

        int MaxIntervalTasks { get; }

        int MaxExternalEvents { get; }

        int MaxFreeTasks { get; }

        int DefaultTaskPriority { get; }

        int MinTaskPriority { get; }

        int MaxTaskPriority { get; }

        /// <summary>The interval of a new cyclic task (e.g. "t#20ms").</summary>
        string CycleTimeDefault { get; }

        /// <summary>Whether external event tasks have a cycle time too.</summary>
        bool bExternalEventCycleTime { get; }

        /// <summary>The shortest interval in microseconds.</summary>
        uint CycleTimeMin { get; }

        /// <summary>The longest interval in microseconds.</summary>
        uint CycleTimeMax { get; }

        /// <summary>The divisor that an interval must be a multiple of (0: any).</summary>
        uint CycleTimeModulo { get; }

        /// <summary>The system tick (an IEC time) that intervals must be multiples of; empty: none.</summary>
        string SystemTick { get; }

        IExternalEventInfo[] ExternalEvents { get; }
    }

    public interface ITargetTaskInfo2 : ITargetTaskInfo
    {
    }

    public interface ITargetTaskInfo3 : ITargetTaskInfo2
    {
        /// <summary>The defaults of a task that the target describes for a use (e.g. "dataserver"); null: none.</summary>
        IApplicationDefinedTask GetApplicationDefinedTask(string stTaskKey);

        IParamList CustomParameters { get; }

        IParamList IntervalParameters { get; }

        IParamList EventParameters { get; }

        IParamList FreewheelingParameters { get; }

        IParamList GetExternalEventParameters(string stEvent);

        IExternalEventInfo GetExternalEvent(string stEvent);
    }

    public interface ITargetTaskInfo4 : ITargetTaskInfo3
    {
    }

    /// <summary>Any setting of the target's task configuration, by its key below "taskconfiguration".</summary>
    public interface ITargetTaskInfo5 : ITargetTaskInfo4
    {
        bool GetBoolValue(string stKey, bool bDefault);

        int GetIntValue(string stKey, int nDefault);

        string GetStringValue(string stKey, string stDefault);
    }

    public interface ITargetTaskInfo6 : ITargetTaskInfo5
    {
        /// <summary>The system events of the runtime.</summary>
        ICollection<ISysEvent> SystemEventList { get; }

        /// <summary>The libraries that the system events need.</summary>
        ICollection<string> SystemEventLibraries { get; }
    }

    public interface ITargetTaskInfo7 : ITargetTaskInfo6
    {
        /// <summary>The target's texts on priorities, by "priority-<value>"; null where it has none.</summary>
        System.Collections.Generic.Dictionary<string, string> PriorityInfo { get; }
    }

    public interface IExternalEventInfo
    {
        string Name { get; }

        string Description { get; }

        int ID { get; }

        IParamList Parameters { get; }
    }

    public interface IApplicationDefinedTask
    {
        int DefaultTaskPriority { get; }

        /// <summary>Null where the target gives none.</summary>
        string CycleTimeDefault { get; }
    }

    /// <summary>The target's task settings of the first version, no longer given (GetTargetTaskInfo answers null).</summary>
    [Obsolete("Use ITargetTaskInfo instead.")]
    public class TargetTaskInfo
    {
    }

    /// <summary>Keys of the target's task configuration settings (below "taskconfiguration").</summary>
    public static class TaskConfigConstants
    {
        public const string TCC_DEFAULTWATCHDOGSENSITIVITY = "defaultwatchdogsensitivity";
        public const string TCC_WATCHDOGENABLED = "watchdogenabled";
        public const string TCC_DEFAULTWATCHDOGTIME = "defaultwatchdogtime";
    }
}
