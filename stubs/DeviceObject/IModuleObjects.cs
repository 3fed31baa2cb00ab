// Part of the stand-in for the platform: the project objects of modules (a slot for a module, a module
// instance, a reference to a module); the object manager shows them in the modules view.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IModuleSlotObject : IObject
    {
    }

    public interface IModuleInstanceObject : IObject
    {
    }

    public interface IModuleReferenceObject : IObject
    {
    }
}
