// Part of the stand-in for the platform: the task usage of the device object's I/O channels. The
// stand-in keeps no task assignment of channels (it makes no task I/O image), so the list is empty.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceObject
    {
        public List<IIOTaskUsage> GetTaskMappings(Guid applicationGuid)
        {
            return new List<IIOTaskUsage>();
        }
    }
}
