// Part of the stand-in for the platform: IDeviceObject, the project object of a device (a controller,
// a rack, a bus device); objects such as applications sit under it.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceObject : IObject
    {
    }
}
