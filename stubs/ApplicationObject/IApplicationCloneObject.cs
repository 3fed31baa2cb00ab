// Part of the stand-in for the platform: a clone of an application object, which the resource editor
// edits.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface IApplicationCloneObject : IObject
    {
    }
}
