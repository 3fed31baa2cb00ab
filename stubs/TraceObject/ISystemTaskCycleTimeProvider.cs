// Part of the stand-in for the platform: the plug-ins that know the cycle time of a device's system task
// (asked by the trace editors, parts 143 and 064, for the tasks that no task configuration holds).
using System;

namespace PELTELOR.ElreVia.TraceObject
{
    public interface ISystemTaskCycleTimeProvider
    {
        /// <summary>The cycle time of the device's system task in µs; null where the provider doesn't know the task.</summary>
        ulong? GetCycleTimeMicros(int nProjectHandle, Guid gdDevice, string stTaskName);
    }
}
