// Part of the stand-in for the platform: a device's connector as IConnector9 (the later versions add
// nothing that the parts use beyond IConnector7).
namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceConnector : IConnector9
    {
    }
}
