// Part of the stand-in for the platform: the connector interface of version 10 (it adds nothing that the
// parts use beyond IConnector9), which the stand-in device's connectors implement.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IConnector10 : IConnector9 { }
}
