// Part of the stand-in for the platform: the device manager (system instance IDeviceManager), which
// tells when a device was updated to another description; the update runs the update factories of the
// loaded parts (IUpdateDeviceParametersFactory, found by TypeGuid) for the connectors they match.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceObject
{
    [SystemInterface("PELTELOR.ElreVia.DeviceObject.IDeviceManager")]
    [TypeGuid("{bf7a0d79-9d06-450d-85e1-0cc3bbaddb26}")]
    public partial class DeviceManager : IDeviceManager
    {
        public event DeviceEventHandler DeviceUpdated;

        public event DeviceCancelEventHandler DeviceUpdating;

        /// <summary>Makes the device (taken for change) a device of the identification: the matching update
        /// factories of each connector are told before and after.</summary>
        internal static void UpdateDevice(DeviceObject device, IDeviceIdentification identification)
        {
            List<KeyValuePair<IUpdateDeviceParametersFactory, int>> updates = new List<KeyValuePair<IUpdateDeviceParametersFactory, int>>();
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IUpdateDeviceParametersFactory).FullName, null))
            {
                IUpdateDeviceParametersFactory factory = ComponentManager.Singleton.CreateInstance(guid) as IUpdateDeviceParametersFactory;
                if (factory == null)
                    continue;
                foreach (IConnector connector in device.Connectors)
                {
                    if (factory.GetMatch(device, connector))
                    {
                        factory.StartUpdateParameters(device, connector);
                        updates.Add(new KeyValuePair<IUpdateDeviceParametersFactory, int>(factory, connector.ConnectorId));
                    }
                }
            }
            device.SetIdentification(identification);
            foreach (KeyValuePair<IUpdateDeviceParametersFactory, int> update in updates)
            {
                IConnector connector = device.Connectors.Cast<IConnector>().FirstOrDefault(c => c.ConnectorId == update.Value);
                if (connector != null)
                    update.Key.EndUpdateParameters(device, connector);
            }
        }

        /// <summary>Before the device is taken for the update; a handler's cancel reason is thrown.</summary>
        internal static void RaiseDeviceUpdating(int nProjectHandle, Guid objectGuid, IDeviceIdentification identificationNew)
        {
            DeviceManager manager = SystemInstances.Get(typeof(IDeviceManager).FullName) as DeviceManager;
            DeviceCancelEventArgs e = new DeviceCancelEventArgs(nProjectHandle, objectGuid, identificationNew);
            if (manager != null && manager.DeviceUpdating != null)
                manager.DeviceUpdating(manager, e);
            if (e.CancelReason != null)
                throw e.CancelReason;
        }

        /// <summary>After the updated device was stored.</summary>
        internal static void RaiseDeviceUpdated(int nProjectHandle, Guid objectGuid, IDeviceIdentification identificationOld)
        {
            DeviceManager manager = SystemInstances.Get(typeof(IDeviceManager).FullName) as DeviceManager;
            if (manager != null && manager.DeviceUpdated != null)
                manager.DeviceUpdated(manager, new DeviceEventArgs2(nProjectHandle, objectGuid, identificationOld));
        }
    }
}
