// Part of the stand-in for the platform: the arguments of the device manager's events about a device
// object (DeviceEventArgs2: after an update, with the identification the device had before).
using System;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceObject
{
    public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);

    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(int nProjectHandle, Guid objectGuid)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }

        /// <summary>The identification that the device object has now (null where the object is no device).</summary>
        public IDeviceIdentification DeviceIdentification
        {
            get
            {
                var metaObject = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, ObjectGuid);
                IDeviceObject device = metaObject != null ? metaObject.Object as IDeviceObject : null;
                return device != null ? device.DeviceIdentification : null;
            }
        }
    }

    public class DeviceEventArgs2 : DeviceEventArgs
    {
        public DeviceEventArgs2(int nProjectHandle, Guid objectGuid, IDeviceIdentification deviceIdentificationOld)
            : base(nProjectHandle, objectGuid)
        {
            DeviceIdentificationOld = deviceIdentificationOld;
        }

        public IDeviceIdentification DeviceIdentificationOld { get; private set; }
    }
}
