// Part of the stand-in for the platform: the object repository's read access with an object mode.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>How an object is loaded: for reading, for modifying, or as a shadow copy that is not tracked.</summary>
    public enum ObjectMode
    {
        Read,
        Modify,
        Shadow
    }

    public interface IRepository2
    {
        /// <summary>The object of the project, loaded in the mode given; bRecursive also loads its children.</summary>
        IObject GetObject(int nProjectHandle, Guid objectGuid, bool bRecursive, ObjectMode mode, object loadContext);
    }
}
