/*
 * Resolves project object GUIDs to IDeviceObject instances through the object manager, returning
 * null for anything that isn't a device. FindChildDevices applies that lookup to every sub-object
 * GUID of a device and keeps only the hits, and GetProfibusMaster in MDInfoProvider reuses the
 * stub-based overload.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    internal class DeviceUtil
    {
        /// <summary>
        /// Child order follows SubObjectGuids; non-device children are dropped, so an empty list
        /// means no device children, not no children.
        /// </summary>
        internal static List<IDeviceObject> FindChildDevices(IDeviceObject device)
        {
            List<IDeviceObject> list = new List<IDeviceObject>();
            foreach (System.Guid guid in device.MetaObject.SubObjectGuids)
            {
                IDeviceObject devSub = GetDevice(device.MetaObject.ProjectHandle, guid);
                if (devSub != null)
                {
                    list.Add(devSub);
                }
            }
            return list;
        }

        public static IDeviceObject GetDevice(int projectHandle, System.Guid guid)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, guid);
            return GetDevice(mos);
        }

        /// <summary>
        /// The type is checked twice, once on the stub's declared ObjectType before the object is
        /// read and once on the loaded object; failing either check returns null.
        /// </summary>
        public static IDeviceObject GetDevice(IMetaObjectStub mos)
        {
            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
            {
                IMetaObject metaDevice = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid) as IMetaObject;
                if (metaDevice != null && typeof(IDeviceObject).IsAssignableFrom(metaDevice.Object.GetType()))
                {
                    IDeviceObject obj = metaDevice.Object as IDeviceObject;
                    return obj;
                }
            }
            return null;
        }
    }
}
