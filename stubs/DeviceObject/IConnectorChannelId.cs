// Part of the stand-in for the platform: a device object whose connectors carry channel ids (the
// Sercos III module editor asks a slave device for it before reading its connectors' FSP types).
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IConnectorChannelId
    {
    }
}
