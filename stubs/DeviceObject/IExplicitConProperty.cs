// Part of the stand-in for the platform: the property of an explicit connector object (a connector made an
// object of its own under its device), which names the connector's module type.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IExplicitConProperty : IObjectProperty
    {
        int ModuleType { get; }
    }
}
