/*
 * Reads and edits Profibus DP configuration that is stored in connector parameter sets in the
 * device tree. The read methods walk from a master's DP master connectors to its child slave
 * devices, and from module connectors to ModuleConfig values with summed input and output bit
 * sizes. The write methods open a project object for modification and change slave parameters:
 * watchdog time, station address and one bit in the user parameter bytes. In a finally block they
 * hand the object back, flagged as complete only when every step finished. All device lookups go
 * through the device manager that the constructor resolves.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibus.Config;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Data
{
    internal partial class ProfibusData
    {
        #region Properties

        public IDeviceManager DeviceManager { get => deviceManager; set => deviceManager = value; }
        private IDeviceManager deviceManager; 
        #endregion 
        /// <summary>
        /// Resolves the system-wide device manager by its interface's full type name, and every
        /// method here that uses DeviceManager or deviceManager depends on it.
        /// </summary>
        internal ProfibusData()
        {
            this.deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
        }

        /// <summary>
        /// Collects one SlaveConfig for each child device of each parent-role DP master connector,
        /// in connector order, and returns an empty list when there are none; loadModules is passed
        /// on to LoadSlaveConfig for each slave.
        /// </summary>
        public List<SlaveConfig> LoadSlaves(IDeviceObject master, bool loadModules)
        {
            List<SlaveConfig> list = new List<SlaveConfig>();
            IDeviceManagerInfo info = deviceManager.CreateInfo(master);
            IList<IConnector> connectors = info.FindConnectors(ModuleTypeIds.DpMaster, ConnectorRole.Parent);
            foreach (IConnector count in connectors)
            {
                foreach (IDeviceManagerInfo childInfo in deviceManager.GetChildDevices(count))
                {
                    SlaveConfig slaveConfig = LoadSlaveConfig(childInfo, loadModules);
                    list.Add(slaveConfig);
                }
            }
            return list;
        }

        internal List<ModuleDevice> LoadModules(IDeviceObject slaveDevice)
        { 
            // Converts the slave device to a device manager info and delegates to the info-based
            // overload.
            return LoadModules(DeviceManager.CreateInfo(slaveDevice));
        }


        /// <summary>
        /// Builds a ModuleConfig from one module connector's host parameters, or returns null when
        /// there is no ModuleIndex parameter, so callers can tell a connector without module data
        /// apart.
        /// </summary>
        internal static ModuleConfig LoadModuleConfig(IConnector moduleCon)
        {
            IParameterSet2 parameterSet = moduleCon.HostParameterSet as IParameterSet2;
            if (moduleCon.HostParameterSet.GetParameter(ModuleParams.ModuleIndex.Id) != null)
            {
                ModuleConfig config = new ModuleConfig();
                ParameterSetAdapter adapter = new ParameterSetAdapter(parameterSet);
                config.inputCount = (int)adapter.ReadNumber<int>(ModuleParams.NumberOfInputs.Id);
                config.outputCount = (int)adapter.ReadNumber<int>(ModuleParams.NumberOfOutputs.Id);
                config.ioConfig = (byte[])adapter.ReadArray<byte>(ModuleParams.ConfigData.Id);

                // User and F parameter bytes are taken only when both the extended parameter
                // struct and the matching member exist; otherwise those fields keep their
                // defaults.
                StructParameter extPrmData = adapter.ReadStruct(ModuleParams.ExtPrmData.Id);
                if (extPrmData.Exists)
                {
                    ArrayParameter<byte> userParameter = extPrmData.ReadArray<byte>(UsrPrmDataComponents.userParameter.Name);
                    if (userParameter.Exists)
                    {
                        config.userParam = userParameter.ArrayElements;
                    }
                    ArrayParameter<byte> fParameter = extPrmData.ReadArray<byte>(UsrPrmDataComponents.FParameter.Name);
                    if (fParameter.Exists)
                    {
                        config.fParam = fParameter.ArrayElements;
                    }
                }

                // Input parameters have consecutive ids starting at ModuleParams.Input.Id, one per
                // input, and absent ids are skipped, so only the parameters present are summed;
                // for example, inputCount 2 with bit sizes 8 and 16 gives inputSize 24.
                long inputBitSize = 0L;
                int inputIndex = 0;
                while (inputIndex < config.inputCount)
                {
                    long inputId = ModuleParams.Input.Id + ((long)inputIndex);
                    IParameter inputParameter = parameterSet.GetParameter(inputId);
                    if (inputParameter != null)
                    {
                        inputBitSize += inputParameter.GetBitSize();
                    }
                    inputIndex++;
                }
                long outputBitSize = 0L;
                for (int i = 0; i < config.outputCount; i++)
                {
                    long id = ModuleParams.Output.Id + i;
                    IParameter outputParameter = parameterSet.GetParameter(id);
                    if (outputParameter != null)
                    {
                        outputBitSize += outputParameter.GetBitSize();
                    }
                }
                // Sizes are kept in bits, not bytes, and are narrowed from long to uint.
                config.inputSize = (uint)inputBitSize;
                config.outputSize = (uint)outputBitSize;
                return config;
            }
            return null;
        }

        internal DPBusParameterSet LoadBusParameters(IConnector con)
        {
            DPBusParameterSet result = new DPBusParameterSet();
            result.Load(con);
            return result;
        }

        /// <summary>
        /// Opens the slave object for modification and applies defaults. A nonzero
        /// defaultWatchdogTime is written through SlaveConfigModel into every DP slave connector
        /// that has SlavePrmData. A nonzero stationAddress is written as a decimal string into
        /// every connector holding a StationAddress parameter. Zero for either leaves that value
        /// untouched.
        /// </summary>
        internal void InitSlave(int projectHandle, Guid guid, int stationAddress, uint defaultWatchdogTime)
        {
            IMetaObject metaObject = null;
            bool setObject = false;
            try
            {
                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(projectHandle, guid);
                IDeviceManagerInfo info = deviceManager.CreateInfo(metaObject.Object);
                if (defaultWatchdogTime > 0u)
                {
                    foreach (IConnector subConnector in info.FindConnectors(ModuleTypeIds.DpSlave, null))
                    {
                        IParameter slavePrmData = subConnector.HostParameterSet.GetParameter(SlaveParams.SlavePrmData.Id);
                        if (slavePrmData != null)
                        {
                            SlaveConfigModel model = new SlaveConfigModel();
                            model.LoadData(subConnector);
                            model.WatchdogTime = defaultWatchdogTime;
                            model.SaveData(subConnector);
                        }
                    }
                }
                if (stationAddress != 0)
                {
                    IDeviceObject deviceObject = (IDeviceObject)metaObject.Object;
                    foreach (IConnector connector in deviceObject.Connectors)
                    {
                        if (connector.HostParameterSet.Contains(SlaveParams.StationAddress.Id))
                        {
                            IParameter addressParameter = connector.HostParameterSet.GetParameter(SlaveParams.StationAddress.Id);
                            if (addressParameter != null)
                            {
                                addressParameter.Value = stationAddress.ToString();
                            }
                        }
                    }
                }
                // The object is marked initialized only after both updates have run without
                // throwing.
                DeviceInitStatus.MarkInitialized(metaObject);
                setObject = true;
            }
            finally
            {
                // Runs on an exception too, and then setObject is still false, so SetObject is
                // told that the modification did not complete.
                SystemInstances.ObjectMgr.SetObject(metaObject, setObject, null);
            }
        }

        private byte GetUnusedNodeId(IDeviceObject slavedevice)
        {
            try
            {
                IDeviceObject master = ProfibusHelper.GetMaster(slavedevice);
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Finds the default slave watchdog time for the master's baud rate. Each DP master
        /// connector's MasterPrmSet baud rate is converted to a BaudrateType. The loop stops at the
        /// first connector that has DefaultSlaveWatchdogTime, and that connector's per-baud-rate
        /// defaults fill the dictionary. Returns 0 when no baud rate was read, when it converts to
        /// Invalid, or when the dictionary has no entry for it.
        /// </summary>
        internal uint GetDefaultWatchdogTime(IDeviceObject master)
        {
            Dictionary<BaudrateType, int> dictionary = new Dictionary<BaudrateType, int>();
            // Starts as Invalid and is overwritten by each connector's converted baud rate, so the
            // last one read before the loop exits is the one looked up.
            BaudrateType invalid = BaudrateType.Invalid;
            IDeviceManagerInfo info = DeviceManager.CreateInfo(master);
            foreach (IConnector connector in info.FindConnectors(ModuleTypeIds.DpMaster, null))
            {
                IParameter parameter = connector.HostParameterSet.GetParameter(MasterParams.MasterPrmSet.Id);
                if (parameter != null)
                {
                    IDataElement element = parameter[MasterPrmComponents.baudrate.Name];
                    int baudrateValue = (int)ParameterUtil.GetNumeric(element.Value);
                    BaudrateData data = (BaudrateData)Enum.ToObject(typeof(BaudrateData), baudrateValue);
                    invalid = GsdDefaultsUtility.ConvertBaudrateData(data);
                }
                IParameter watchdogParameter = connector.HostParameterSet.GetParameter(MasterParams.DefaultSlaveWatchdogTime.Id);
                if (watchdogParameter != null)
                {
                    dictionary = GsdDefaultsUtility.GetBaudrateDefaults(watchdogParameter);
                    break;
                }
            }
            int watchdogTime = 0;
            if (invalid != BaudrateType.Invalid)
            {
                watchdogTime = 0;
                if (dictionary.TryGetValue(invalid, out watchdogTime))
                {
                    return (uint)watchdogTime;
                }
            }
            return 0;
        }

        /// <summary>
        /// Sets or clears one bit in the user parameter bytes of every used DP slave child
        /// connector, then hands the object back as complete. Connectors that are unused, or that
        /// lack SlavePrmData or userPrmData, are skipped.
        /// </summary>
        internal void UpdateSlavePrmStruct(int projectHandle, Guid slaveGuid, bool prmStructure)
        {
            IMetaObject metaObject = null;
            bool setObject = false;
            try
            {
                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(projectHandle, slaveGuid);
                IDeviceManagerInfo info = DeviceManager.CreateInfo(metaObject.Object);
                foreach (IConnector connector in info.FindConnectors(ModuleTypeIds.DpSlave, ConnectorRole.Child))
                {
                    if (!ConfigManager.CheckChildConnectorUsed(connector))
                    {
                        continue;
                    }
                    IParameterSet2 parameterSet = connector.HostParameterSet as IParameterSet2;
                    ParameterSetAdapter adapter = new ParameterSetAdapter(parameterSet);
                    StructParameter slavePrmData = adapter.ReadStruct(SlaveParams.SlavePrmData.Id);
                    if (!slavePrmData.Exists)
                    {
                        continue;
                    }
                    StructParameter userPrmData = slavePrmData.ReadStruct(SlavePrmDataComponents.userPrmData.Name);
                    if (!userPrmData.Exists)
                    {
                        continue;
                    }
                    byte[] array = (byte[])userPrmData.ReadArray<byte>(UsrPrmDataComponents.userParameter.Name);
                    // Arrays shorter than three bytes are left unchanged. OR with 8 sets bit 3 of
                    // the third byte, and AND with 247 clears only that bit: 0x01 becomes 0x09
                    // when prmStructure is true, and 0x0B becomes 0x03 when it is false.
                    if (array.Length >= 3)
                    {
                        if (prmStructure)
                        {
                            array[2] |= 8;
                        }
                        else
                        {
                            array[2] &= 247;
                        }
                        // The edited bytes are written back into the struct as an IEC array.
                        userPrmData.Write(UsrPrmDataComponents.userParameter.Name, ParamUtil.CreateIECArray(array));
                    }
                }
                setObject = true;
            }
            finally
            {
                // Also runs after an exception, with setObject false, so the object is still
                // handed back.
                SystemInstances.ObjectMgr.SetObject(metaObject, setObject, null);
            }
        }
    }
}
