/*
 * Turns a device's sub-object GUIDs into loaded device objects. FindChildDevices passes each GUID
 * to the GUID-based GetDevice. That overload fetches the meta stub, requires an IDeviceObject type
 * and runs ETCHelper.CheckDeviceProperties with SLAVE_TYPE. It continues only if isUsedAsParent
 * stays true, then hands the stub to the stub-based GetDevice, which reads the object and returns
 * it only if it really is a device.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Ethercat.ModularDevice
{
    class DeviceUtil
    {
        internal static List<IDeviceObject> FindChildDevices(IDeviceObject device)
        {
            List<IDeviceObject> childDevices = new List<IDeviceObject>();
            IDeviceObject childDevice;
            foreach (Guid childGuid in device.MetaObject.SubObjectGuids)
            {
                childDevice = GetDevice(device.MetaObject.ProjectHandle, childGuid);
                // Children rejected by either GetDevice overload come back null and are skipped,
                // so the list can be shorter than SubObjectGuids, or empty.
                if (childDevice != null)
                {
                    childDevices.Add(childDevice);
                }
            }
            return childDevices;
        }

        public static IDeviceObject GetDevice(int projectHandle, Guid guid)
        {
            IMetaObjectStub returned = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, guid);
            if (typeof(IDeviceObject).IsAssignableFrom(returned.ObjectType))
            {
                bool isUsedAsParent = true;
                ETCHelper.CheckDeviceProperties(returned, ref isUsedAsParent, ETCConstants.SLAVE_TYPE);
                if (isUsedAsParent)
                {
                    return GetDevice(returned);
                }
            }
            return null;
        }

        public static IDeviceObject GetDevice(IMetaObjectStub mos)
        {
            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
            {
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                // The stub type check lets only device objects be read, and the loaded object is
                // checked again before the cast.
                if (metaObject != null && typeof(IDeviceObject).IsAssignableFrom(metaObject.Object.GetType()))
                {
                    return metaObject.Object as IDeviceObject;
                }
            }
            return null;
        }
    }
}
