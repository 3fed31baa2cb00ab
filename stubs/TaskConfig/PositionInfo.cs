// Part of the stand-in for the platform: the positions within a task (TaskConfig) that the task
// configuration's messages point at and the task editor selects; one value under each name used.
namespace PELTELOR.ElreVia.TaskConfig
{
    public enum PositionInfo : short
    {
        NONE = 0,
        Structbegin = 1,
        Name = 2,
        TASK_NAME = Name,
        Priority = 3,
        TASK_PRIORITY = Priority,
        PosPriority = Priority,
        KindOf = 4,
        KindOfTask = KindOf,
        PosType = KindOf,
        Interval = 5,
        TASK_INTERVAL = Interval,
        PosIntervaltime = Interval,
        PosInterval = 6,
        Event = 7,
        TASK_EVENT = Event,
        PosTaskEvent = Event,
        External = 8,
        ExternalEvent = External,
        TASK_EXTERNAL_EVENT = External,
        PosExternalEvent = External,
        Enable = 9,
        Time = 10,
        WatchdogTime = Time,
        TASK_WATCHDOG_TIME = Time,
        PosExtEventCyleTime = Time,
        PosExtEventCyleTimeUnit = 11,
        Sensitivity = 12,
        WatchdogSensitivity = Sensitivity,
        TASK_WATCHDOG_SENSITIVITY = Sensitivity,
        PosExtendedWatchdogSensitivity = Sensitivity
    }
}
