// Part of the stand-in for the platform: the device manager (system instance), which tells when a device
// was updated to another description.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceManager
    {
        event DeviceEventHandler DeviceUpdated;

        /// <summary>Before a device is updated to another description.</summary>
        event DeviceCancelEventHandler DeviceUpdating;

        /// <summary>After a device was plugged into a slot.</summary>
        event DeviceEventHandler DevicePlugged;

        /// <summary>Before a device is plugged into a slot.</summary>
        event DeviceCancelEventHandler DevicePlugging;

        /// <summary>The info of the object above the connector's device.</summary>
        IDeviceManagerInfo GetParent(IConnector connector);

        /// <summary>A buffer of the primary project's devices that the predicate picks.</summary>
        IDeviceManagerBuffer CreateDeviceBuffer(System.Predicate<IDeviceManagerInfo> predicate);

        /// <summary>The info of the project's object.</summary>
        IDeviceManagerInfo CreateInfo(int nProjectHandle, System.Guid objectGuid);

        /// <summary>The info of a device object (of its meta object's project and guid).</summary>
        IDeviceManagerInfo CreateInfo(IDeviceObject device);

        /// <summary>The info of a project object (a device or not), as part 069 asks it.</summary>
        IDeviceManagerInfo CreateInfo(PELTELOR.ElreVia.Core.Objects.IObject obj);

        /// <summary>The devices plugged into the parent connector (its device's child objects that are devices).</summary>
        System.Collections.Generic.IEnumerable<IDeviceManagerInfo> GetChildDevices(IConnector connector);
    }
}
