// Part of the stand-in for the platform: the transition object's interface (part 051 implements it).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TransitionObject
{
    public interface ITransitionObject : IObject
    {
    }
}
