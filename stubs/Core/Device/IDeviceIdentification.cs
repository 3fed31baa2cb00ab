// Part of the stand-in for the platform: the identification of a device description (type, id,
// version) and of a module description within it.
namespace PELTELOR.ElreVia.Core.Device
{
    public interface IDeviceIdentification
    {
        int Type { get; }
        string Id { get; }
        string Version { get; }
    }

    public interface IModuleIdentification : IDeviceIdentification
    {
        string ModuleId { get; }
    }
}
