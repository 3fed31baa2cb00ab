using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave
{
    internal partial class ConfigManager
    {
        /// <summary>
        /// A child connector is used when its device sits under a device that has a parent
        /// connector of the same interface, i.e. the device is plugged in by this connector.
        /// </summary>
        internal static bool CheckChildConnectorUsed(IConnector con)
        {
            IDeviceObject device = con.GetDeviceObject();
            IMetaObject mo = device != null ? device.MetaObject : null;
            if (mo == null || mo.ParentObjectGuid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(mo.ProjectHandle, mo.ParentObjectGuid))
                return false;
            IDeviceObject parent = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, mo.ParentObjectGuid).Object as IDeviceObject;
            if (parent == null)
                return false;
            foreach (IConnector parentCon in parent.Connectors)
            {
                if (parentCon.ConnectorRole == ConnectorRole.Parent && parentCon.Interface == con.Interface)
                    return true;
            }
            return false;
        }
    }
}
