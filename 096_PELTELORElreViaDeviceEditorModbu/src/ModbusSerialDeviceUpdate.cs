/*
 * Reworks a Modbus serial slave child connector's I/O parameters after a device update raises its
 * configuration version across 0x03050100. StartUpdateParameters records the old version, and
 * EndUpdateParameters compares it with the new one. On that crossing it queues a pending update
 * and subscribes to the device manager's DeviceUpdated event. When the event fires for the device,
 * the object is opened for modification and the per-register input and output parameters are
 * collected and removed. Array parameters are then created with the collected mappings reapplied.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave
{
    [TypeGuid("{822E7FD6-1932-4B33-8BA9-8EB4E79EAA23}")]
    class ModbusSerialDeviceUpdate : IUpdateDeviceParametersFactory
    {
        /// <summary>
        /// Filled by EndUpdateParameters and drained by OnDeviceUpdated.
        /// </summary>
        List<PendingConnectorUpdate> pendingUpdates = new List<PendingConnectorUpdate>();

        private uint configVersion = 0;

        private IDeviceManager deviceManager;

        public bool GetMatch(IDeviceObject deviceObject, IConnector con)
        {
            return (con.ModuleType == ModbusSerialSlaveEditorFactory.MODULE_TYPE && con.ConnectorRole == ConnectorRole.Child);
        }

        public void StartUpdateParameters(IDeviceObject deviceObject, IConnector con)
        {
            this.configVersion = ModbusSerialSlaveModel.GetConfigVersion(con);
        }

        public void EndUpdateParameters(IDeviceObject deviceObject, IConnector con)
        {
            PendingConnectorUpdate puv = new PendingConnectorUpdate();
            puv.objectGuid = ((IObject)deviceObject).MetaObject.ObjectGuid;
            puv.projectHandle = ((IObject)deviceObject).MetaObject.ProjectHandle;
            puv.connectorID = con.ConnectorId;
            // Work is queued only when the version goes from below 0x03050100 to at least that
            // value; updates on either side of it change nothing here.
            if ((this.configVersion < 0x03050100u)
                && (ModbusSerialSlaveModel.GetConfigVersion(con) >= 0x03050100u))
            {
                puv.updateChannelIO = true;
                pendingUpdates.Add(puv);
                // The device manager is fetched and subscribed on the first queued update only, so
                // OnDeviceUpdated is attached once per instance.
                if (deviceManager == null)
                {
                    deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
                    deviceManager.DeviceUpdated += new DeviceEventHandler(OnDeviceUpdated);
                }
            }
        }

        /// <summary>
        /// Both hooks return true for every parameter without examining it.
        /// </summary>
        public bool MergeParameter(IParameterSet paramset, IParameter oldparam, IParameter newparam)
        {
            return true;
        }

        public bool AddParameter(IParameterSet paramset, IParameter newparam)
        {
            return true;
        }


        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            PendingConnectorUpdate puv = new PendingConnectorUpdate();
            puv.projectHandle = e.ProjectHandle;
            puv.objectGuid = e.ObjectGuid;
            // Match compares only project handle and GUID, so every pending entry for the device
            // runs, whatever its connector. FindAll returns a separate list, which lets the loop
            // remove entries from pendingUpdates as it goes.
            List<PendingConnectorUpdate> updates = pendingUpdates.FindAll(puv.Match);
            foreach (PendingConnectorUpdate update in updates)
            {
                try
                {
                    PerformPendingUpdate(update);
                }
                catch (Exception)
                {
                    SystemInstances.Engine.MessageService.Error("Failed to perform update of Modbus Device !");
                }
                // Removed whether the update succeeded or threw, so a failure is reported once and
                // not retried.
                pendingUpdates.Remove(update);
            }
        }

        class PendingConnectorUpdate
        {
            internal int projectHandle;
            internal Guid objectGuid;
            internal int connectorID;
            internal bool updateChannelIO;

            internal bool Match(PendingConnectorUpdate other)
            {
                return projectHandle == other.projectHandle && objectGuid == other.objectGuid;
            }
        }

        private void PerformPendingUpdate(PendingConnectorUpdate update)
        {
            IMetaObject mo = null;
            bool bOk = false;
            try
            {
                // Only an object obtained for modification is changed. The finally block always
                // hands such an object back through SetObject, with bOk telling whether the
                // matching connector was processed.
                mo = SystemInstances.ObjectMgr.GetObjectToModify(update.projectHandle, update.objectGuid);
                if (mo != null && mo.IsToModify)
                {
                    IDeviceObject devObj = mo.Object as IDeviceObject;
                    foreach (IConnector con in devObj.Connectors)
                    {
                        if (con.ConnectorId == update.connectorID)
                        {
                            if (update.updateChannelIO)
                            {
                                UpdateChannelIO(con);
                            }
                            // Set after UpdateChannelIO returns, so an exception there leaves bOk
                            // false.
                            bOk = true;
                        }
                    }
                }
            }
            finally
            {
                if (mo != null && mo.IsToModify)
                {
                    SystemInstances.ObjectMgr.SetObject(mo, bOk, null);
                }
            }
        }

        private void UpdateChannelIO(IConnector con)
        {
            ModbusSerialSlaveModel model = new ModbusSerialSlaveModel();
            // The loaded model supplies the register counts for both the old IDs and the new array
            // sizes.
            model.LoadData(con);
            IParameterSet2 pset = (IParameterSet2)con.HostParameterSet;
            // Input

            RegisterIOMapping inIOMapping = GetRegisterMapping(con, IOParameterUtil2.inputID, model.InputAssemblySize);
            // GetRegisterMapping has already removed the old parameter at inputID, so the array
            // can take that ID. With size 3, parameters 1000 to 1002 are read and removed, then
            // 1000 is added as ARRAY[0..2] OF WORD.
            IParameter ioParamIn = IOParameterUtil2.CreateInputParameter(model.InputAssemblySize, pset);
            IOParameterUtil2.ApplyMapping(ioParamIn, pset, inIOMapping);

            // Output
            RegisterIOMapping outIOMapping = GetRegisterMapping(con, IOParameterUtil2.outputID, model.OutputAssemblySize);
            IParameter ioParamOut = IOParameterUtil2.CreateOutputParameter(model.OutputAssemblySize, pset);
            IOParameterUtil2.ApplyMapping(ioParamOut, pset, outIOMapping);
        }

        /// <summary>
        /// Reads length separate parameters numbered from start, each with 16 sub-elements, records
        /// their mappings and descriptions, and removes them. An ID that does not exist leaves null
        /// entries, which ApplyIOMapping skips.
        /// </summary>
        private RegisterIOMapping GetRegisterMapping(IConnector con, int start, int length)
        {
            RegisterIOMapping mapping = new RegisterIOMapping();
            mapping.registerCount = length;
            mapping.registerMapping = new IIoMapping[mapping.registerCount];
            mapping.bitMapping = new IIoMapping[mapping.registerCount, 16];
            mapping.registerDesc = new string[mapping.registerCount];
            mapping.bitDesc = new string[mapping.registerCount, 16];
            for (int nreg = 0; nreg < mapping.registerCount; nreg++)
            {
                IParameter reg = con.HostParameterSet.GetParameter(start + nreg);
                if (reg != null)
                {
                    mapping.registerMapping[nreg] = reg.IoMapping;
                    mapping.registerDesc[nreg] = reg.Description;
                    for (int nbit = 0; nbit < 16; nbit++)
                    {
                        mapping.bitMapping[nreg, nbit] = reg.SubElements[nbit].IoMapping;
                        mapping.bitDesc[nreg, nbit] = reg.SubElements[nbit].Description;
                    }
                    con.HostParameterSet.RemoveParameter(start + nreg);
                }
            }

            return mapping;
        }
    }
}
