// Part of the stand-in for the platform: the first application below a device (its I/O application where none is chosen).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceObject
    {
        /// <summary>The first application object below the device (breadth first), Guid.Empty for none.</summary>
        internal Guid FindFirstApplication()
        {
            if (_metaObject == null)
                return Guid.Empty;
            int nProjectHandle = _metaObject.ProjectHandle;
            Queue<Guid> queue = new Queue<Guid>(_metaObject.SubObjectGuids);
            while (queue.Count > 0)
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, queue.Dequeue());
                if (mos == null)
                    continue;
                if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                    return mos.ObjectGuid;
                if (!typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
                    foreach (Guid guid in mos.SubObjectGuids)
                        queue.Enqueue(guid);
            }
            return Guid.Empty;
        }
    }
}
