// Part of the stand-in for the platform: the transition object's interface (part 051 implements it).
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.TransitionObject
{
    public interface ITransitionObject : IObject
    {
        IImplementationObject Implementation { get; }
    }

    public interface ITransitionObject2 : ITransitionObject
    {
        void SetImplementation(IImplementationObject implObj);
    }
}
