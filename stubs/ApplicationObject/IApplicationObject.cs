// Part of the stand-in for the platform: IApplicationObject, the project object of an application
// (its class ApplicationObject is in part 123).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface IApplicationObject : IObject
    {
    }
}
