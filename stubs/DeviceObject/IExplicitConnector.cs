// Part of the stand-in for the platform: a connector of a device that is an object of its own in the
// project tree.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IExplicitConnector : IObject
    {
    }
}
