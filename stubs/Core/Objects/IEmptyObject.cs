// Part of the stand-in for the platform: the object stored in place of an object whose type is not
// loaded (part 027's EmptyObject).
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IEmptyObject : IObject
    {
        Guid OriginalObjectTypeGuid { get; }
        Guid[] OriginalEmbeddedObjectTypeGuids { get; }
    }
}
