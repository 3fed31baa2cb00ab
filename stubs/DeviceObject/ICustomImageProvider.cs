// Part of the stand-in for the platform: a plug-in that gives its own pictures of the PLC, gateway and
// laptop that the communication page shows for a device.
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceObject
{
    public enum CustomImageType
    {
        Plc,
        Gateway,
        Laptop
    }

    public interface ICustomImageProvider
    {
        /// <summary>An Image or an Icon for the device, null to keep the default picture.</summary>
        object GetCustomImageOrIcon(CustomImageType type, IDeviceIdentification deviceIdentification);
    }
}
