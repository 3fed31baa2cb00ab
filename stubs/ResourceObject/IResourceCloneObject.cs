// Part of the stand-in for the platform: a clone of a resource object (a resource taken over from
// another device), which has its own editor.
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ResourceObject
{
    public interface IResourceCloneObject : IResourceObject
    {
    }
}
