// Part of the stand-in for the platform: the generic object service (serialization help for the
// objects of one type) and its factory, implemented in part 132.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IGenericObjectService
    {
        /// <summary>The type of the objects that this service manages.</summary>
        Type ObjectType { get; }
    }

    public interface IGenericObjectServiceFactory
    {
        IGenericObjectService Create(Type type);
    }
}
