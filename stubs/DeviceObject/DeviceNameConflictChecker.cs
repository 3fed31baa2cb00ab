// Part of the stand-in for the platform: the name rule of the devices, a name conflict checker of the object
// manager. A device's name is an I/O identifier of the applications of its PLC: no two devices below one
// device at the top of the project (the PLC) have one name.
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    [TypeGuid("{1eabb97d-37ab-491b-ae40-bd09f451fa29}")]
    public class DeviceNameConflictChecker : IObjectNameConflictChecker
    {
        /// <summary>Refuses a device name that another device below the same top device has.</summary>
        public bool CheckNameConflict(int nProjectHandle, Guid parentObjectGuid, Guid namespaceGuid, IObject obj, string stName, ref string stErrorMessage)
        {
            if (namespaceGuid != DeviceObject.NAMESPACE || parentObjectGuid == Guid.Empty)
                return true;
            Guid top = Top(nProjectHandle, parentObjectGuid);
            Guid self = obj != null && obj.MetaObject != null ? obj.MetaObject.ObjectGuid : Guid.Empty;
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle, stName))
            {
                if (guid != self && typeof(DeviceObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid).ObjectType) && Top(nProjectHandle, guid) == top)
                {
                    stErrorMessage = string.Format("The name '{0}' is taken by another device of '{1}'.", stName, SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, top).Name);
                    return false;
                }
            }
            return true;
        }

        public void ChangeBaseName(Guid parentObjectGuid, Guid namespaceGuid, ref string stBaseName)
        {
        }

        /// <summary>The object at the top of the project above the object (or the object itself).</summary>
        private static Guid Top(int nProjectHandle, Guid objectGuid)
        {
            for (Guid parent = objectGuid; parent != Guid.Empty; parent = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).ParentObjectGuid)
                objectGuid = parent;
            return objectGuid;
        }
    }
}
