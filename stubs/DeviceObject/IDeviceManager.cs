// Part of the stand-in for the platform: the device manager (system instance), which tells when a device
// was updated to another description.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceManager
    {
        event DeviceEventHandler DeviceUpdated;

        /// <summary>A buffer of the primary project's devices that the predicate picks.</summary>
        IDeviceManagerBuffer CreateDeviceBuffer(System.Predicate<IDeviceManagerInfo> predicate);

        /// <summary>The info of the project's object.</summary>
        IDeviceManagerInfo CreateInfo(int nProjectHandle, System.Guid objectGuid);
    }
}
