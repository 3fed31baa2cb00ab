// Part of the stand-in for the platform: the arguments of the device manager's events before a device
// changes (DeviceUpdating: the identification it is about to get); a handler may cancel with an exception.
using System;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceObject
{
    public delegate void DeviceCancelEventHandler(object sender, DeviceCancelEventArgs e);

    public class DeviceCancelEventArgs : EventArgs
    {
        public DeviceCancelEventArgs(int nProjectHandle, Guid objectGuid, IDeviceIdentification deviceIdentification)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
            DeviceIdentification = deviceIdentification;
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }

        /// <summary>The identification that the device is about to get.</summary>
        public IDeviceIdentification DeviceIdentification { get; private set; }

        /// <summary>The reason of the first handler that cancelled, or null.</summary>
        public Exception CancelReason { get; private set; }

        public void Cancel(Exception reason)
        {
            if (CancelReason == null)
                CancelReason = reason;
        }
    }
}
