// Part of the stand-in for the platform: the task usage of an I/O channel (which tasks read or write the
// channel's parameter), as the device object's GetTaskMappings hands it out.
using System;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IIOTaskUsage
    {
        /// <summary>The parameter of the channel.</summary>
        IParameter Parameter { get; }

        /// <summary>The tasks that use the channel.</summary>
        ITaskInfo[] UsedTasks { get; }
    }

    public interface ITaskInfo
    {
        Guid TaskGuid { get; }
    }
}
