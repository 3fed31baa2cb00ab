// Part of the stand-in for the platform: the device that a connector of a device object belongs to
// (null for a connector of a description, which belongs to no device object).
namespace PELTELOR.ElreVia.DeviceObject
{
    public static class ConnectorExtensions
    {
        public static IDeviceObject GetDeviceObject(this IConnector connector)
        {
            DeviceConnector deviceConnector = connector as DeviceConnector;
            return deviceConnector != null ? deviceConnector.GetDeviceObject() : null;
        }
    }
}
