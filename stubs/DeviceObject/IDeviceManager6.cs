// Part of the stand-in for the platform: the device manager's event before the address of a device's
// communication settings changes.
using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    public class DeviceAddressChangingEventArgs : EventArgs
    {
        public DeviceAddressChangingEventArgs(Guid objectGuid, IDeviceAddress deviceAddress)
        {
            ObjectGuid = objectGuid;
            DeviceAddress = deviceAddress;
        }

        /// <summary>The device object whose address changes.</summary>
        public Guid ObjectGuid { get; private set; }

        /// <summary>The new address.</summary>
        public IDeviceAddress DeviceAddress { get; private set; }
    }

    public delegate void DeviceAddressChangingEventHandler(object sender, DeviceAddressChangingEventArgs e);

    public interface IDeviceManager6 : IDeviceManager
    {
        event DeviceAddressChangingEventHandler DeviceAddressChanging;
    }
}
