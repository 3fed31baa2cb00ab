// Part of the stand-in for the platform: an action of a POU (an object of its own, below the POU in
// the project tree) with its body; the action object ActionObject (stubs/ActionObject) implements it.
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.ActionObject
{
    public interface IActionObject : IObject
    {
        IImplementationObject Implementation { get; set; }
    }

    public interface IActionObject2 : IActionObject
    {
        void SetImplementation(IImplementationObject implementation);
    }
}
