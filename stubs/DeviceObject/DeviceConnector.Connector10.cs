// Part of the stand-in for the platform: a device's connector as IConnector10.
namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceConnector : IConnector10
    {
    }
}
