// Part of the stand-in for the platform: the device object's connectors carry channel ids (IConnectorChannelId).
namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceObject : IConnectorChannelId
    {
    }
}
