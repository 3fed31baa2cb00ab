using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Ethercat
{
    public static partial class ETCHelper
    {
        /// <summary>
        /// The master connector above the device: the nearest ancestor connector of master type of the
        /// device's first connector (for the master itself, its own master connector). Null where there is none.
        /// </summary>
        internal static IConnector GetConnectorMaster(Guid guidObject, int nProjectHandle)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidObject);
            IDeviceObject device = mo == null ? null : mo.Object as IDeviceObject;
            if (device == null)
                return null;
            foreach (IConnector con in device.Connectors)
            {
                if (con.ModuleType == ETCConstants.MASTER_TYPE)
                    return con;
            }
            foreach (IConnector con in device.Connectors)
            {
                IIoProvider node = (con as IIoProvider) == null ? null : (con as IIoProvider).Parent;
                while (node != null)
                {
                    if (node is IConnector && (node as IConnector).ModuleType == ETCConstants.MASTER_TYPE)
                        return node as IConnector;
                    node = node.Parent;
                }
            }
            return null;
        }

        /// <summary>
        /// Lays out the slaves below the master one after the other, in the order of the project tree
        /// (each slave before the devices below it), advancing the running bit addresses past each.
        /// </summary>
        internal static void CalcManualConfig(IMetaObject master, bool bForceRecalc, ref uint uiInBitAddress, ref uint uiOutBitAddress, ref uint uiMailboxBitAddress, bool bUseLRW, ref uint uiLastInAddress, ref uint uiLastOutAddress)
        {
            if (master == null)
                return;
            foreach (Guid guidChild in master.SubObjectGuids)
            {
                IMetaObject child = SystemInstances.ObjectMgr.GetObjectToRead(master.ProjectHandle, guidChild);
                IDeviceObject device = child == null ? null : child.Object as IDeviceObject;
                if (device == null)
                    continue;
                bool bSlave = false;
                foreach (IConnector con in device.Connectors)
                {
                    if (con.ModuleType == ETCConstants.SLAVE_TYPE && con.ConnectorRole == ConnectorRole.Child && !IsEL9010(con))
                        bSlave = true;
                }
                if (bSlave)
                    CalcSlaveData(device, bForceRecalc, ref uiInBitAddress, ref uiOutBitAddress, ref uiMailboxBitAddress, bUseLRW, ref uiLastInAddress, ref uiLastOutAddress);
                CalcManualConfig(child, bForceRecalc, ref uiInBitAddress, ref uiOutBitAddress, ref uiMailboxBitAddress, bUseLRW, ref uiLastInAddress, ref uiLastOutAddress);
            }
        }
    }
}
