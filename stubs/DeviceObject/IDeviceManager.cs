// Part of the stand-in for the platform: the device manager (system instance), which tells when a device
// was updated to another description.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceManager
    {
        event DeviceEventHandler DeviceUpdated;
    }
}
