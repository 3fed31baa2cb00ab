// Part of the stand-in for the platform: a resource object of a device (implemented by part 030).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IResourceObject : IObject
    {
    }
}
