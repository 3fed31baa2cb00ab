using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public partial class CANNotification
    {
        /// <summary>The engine (a system instance).</summary>
        static IEngine Engine
        {
            get { return SystemInstances.Engine; }
        }

        /// <summary>
        /// Before a remote device is updated to another description: keeps the functions it
        /// supports and its SDO list, which OnDeviceUpdated compares with the updated device.
        /// </summary>
        void OnDeviceUpdating(object sender, DeviceCancelEventArgs e)
        {
            if (GetCANOpenDeviceType(e.ProjectHandle, e.ObjectGuid) != CANopenDeviceType.CANOPEN_REMOTEDEVICE)
            {
                return;
            }
            IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid).Object;
            _SupportedFunctionsBeforeUpdate = CANHelper.GetSupportedFunctions(device);
            _lOldSDOList = new List<SDO>(new SDOHelper(device, true, false, true, new EDSFileHelper(device.MetaObject)).SDOList);
        }
    }
}
