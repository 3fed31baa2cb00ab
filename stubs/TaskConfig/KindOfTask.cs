// Part of the stand-in for the platform: the kinds of a task (TaskConfig), under each of the names that the parts use.
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TaskConfig
{
    /// <summary>Stored with the tasks (by its TypeGuid).</summary>
    [TypeGuid("{DB7032B3-7BD2-40DF-8B22-A12DB0D33756}")]
    public enum KindOfTask
    {
        UNSPEC = 0,
        Cyclic = 1,
        CYCLIC = Cyclic,
        IntervalTask = Cyclic,
        Interval = Cyclic,
        cyctask = Cyclic,
        Freewheeling = 2,
        FREEWHEELING = Freewheeling,
        FreewheelTask = Freewheeling,
        FreeWheeling = Freewheeling,
        Free = Freewheeling,
        Event = 3,
        EVENT_EDGE = Event,
        EventTask = Event,
        EventInternal = Event,
        OnEvent = Event,
        Status = 4,
        EVENT_STATUS = Status,
        StatusTask = Status,
        External = 5,
        EXTERNAL = External,
        ExternalEvent = External,
        EventExternal = External,
        OnTheFly = External
    }
}
