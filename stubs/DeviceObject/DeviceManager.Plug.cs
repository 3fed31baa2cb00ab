// Part of the stand-in for the platform: the device manager's plug events and the device above a
// connector (the parent object of the connector's device), as the PROFIBUS DP configuration (part 069)
// uses them. The stand-in's Plug Device command does not raise the plug events.
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceManager
    {
        public event DeviceEventHandler DevicePlugged;

        public event DeviceCancelEventHandler DevicePlugging;

        public IDeviceManagerInfo CreateInfo(IObject obj)
        {
            IDeviceObject device = obj as IDeviceObject;
            if (device != null)
                return CreateInfo(device);
            return CreateInfo(obj.MetaObject.ProjectHandle, obj.MetaObject.ObjectGuid);
        }

        public IDeviceManagerInfo GetParent(IConnector connector)
        {
            IDeviceObject device = connector == null ? null : connector.GetDeviceObject();
            IMetaObject mo = device == null ? null : device.MetaObject;
            if (mo == null)
                return null;
            return CreateInfo(mo.ProjectHandle, mo.ParentObjectGuid);
        }
    }
}
