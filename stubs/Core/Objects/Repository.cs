// Part of the stand-in for the platform: the object repository's read access with an object mode
// (PELTELOR.ElreVia.Core.Objects.IRepository2), through the object manager.
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    [SystemInterface("PELTELOR.ElreVia.Core.Objects.IRepository2")]
    public class Repository : IRepository2
    {
        /// <summary>Modify gives the object to modify; Read and Shadow the object as the object manager reads it.</summary>
        public IObject GetObject(int nProjectHandle, Guid objectGuid, bool bRecursive, ObjectMode mode, object loadContext)
        {
            IMetaObject mo = mode == ObjectMode.Modify ? SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, objectGuid)
                : SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
            return mo.Object;
        }
    }
}
