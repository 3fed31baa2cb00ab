// Part of the stand-in for the platform: the module instance object of the application composer
// (objects under the module view of a project).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Composer
{
    public interface IModuleInstanceObject : IObject
    {
    }
}
