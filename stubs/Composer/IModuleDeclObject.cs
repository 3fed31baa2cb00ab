// Part of the stand-in for the platform: the object that holds a module declaration of the application
// composer (the library manager editor lists such objects of a library).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Composer
{
    public interface IModuleDeclObject : IObject
    {
    }
}
