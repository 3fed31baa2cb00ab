/*
 * Reads a Profibus slave's bus settings, and optionally each plugged module's IO configuration and
 * bit sizes, from the parameter sets of the device's connectors. The public LoadDevice finds the
 * device's in-use Device child connector and reads address, baud rate, length limits and the
 * modular-station flag from it. When modules are requested, it walks Module parent connectors,
 * their child devices and those devices' in-use Module child connectors, building one ModuleConfig
 * per connector.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibusSlave.Util;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;


using System.Collections.Generic;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave
{
    /// <summary>
    /// enthaelt folgende Infos:
    /// address         - node address
    /// baudrate        - baudrate
    /// maxInputLen     -
    /// maxOutputLen    -
    /// isModularStation - modular station
    /// modules         - configuration of all modules
    /// </summary>
    internal class DPDevice
    {
        internal byte address;
        internal uint baudrate;
        /// <summary>
        /// The defaults 244 and true hold only until LoadDevice overwrites them, which it does for
        /// every field except modules.
        /// </summary>
        internal ushort maxInputLen = 244;
        internal ushort maxOutputLen = 244;
        internal bool isModularStation = true;
        /// <summary>
        /// Stays null when the device is loaded without modules, and CheckDeviceData needs it
        /// loaded because it iterates the list.
        /// </summary>
        internal List<ModuleConfig> modules;
    }

    internal class ModuleConfig
    {
        internal byte[] ioConfig;
        /// <summary>
        /// Sizes in bits from GetBitSize on the module's size parameters. A size stays zero when
        /// its parameter is absent.
        /// </summary>
        internal int inputBitSize;
        internal int outputBitSize;
    }

    /// <summary>
    /// Access class for device config data
    /// </summary>
    internal class DPDeviceData
    {
        /// <summary>
        /// Parameter ids in the slave connector's host parameter set. DPSlaveDeviceConfig uses the
        /// same ids.
        /// </summary>
        private const long PARA_ADDRESS = 100;
        private const long PARA_BAUDRATE_SET = 101;
        private const long PARA_MAX_INPUT = 102;
        private const long PARA_MAX_OUTPUT = 103;
        private const long PARA_MODULAR_STATION = 106;

        private IDeviceManager deviceManager;
        
        /// <summary>
        /// device manager
        /// </summary>
        public IDeviceManager DeviceManager
        {
            get { return deviceManager; }
            set { deviceManager = value; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="deviceManager">device manager</param>
        internal DPDeviceData(IDeviceManager deviceManager) 
        {
            this.deviceManager = deviceManager;
        }
      
        /// <summary>
        /// Load device data
        /// </summary>
        /// <param name="projectHandle">project handle</param>
        /// <param name="deviceGuid">device guid</param>
        /// <param name="loadModules">whether or not load modules</param>
        /// <returns>device data</returns>
        internal DPDevice LoadDevice(int projectHandle, Guid deviceGuid, bool loadModules) 
        {
            // Builds the device info for the guid and delegates to the info-based overload.
            IDeviceManagerInfo info = deviceManager.CreateInfo(projectHandle, deviceGuid);
            return LoadDevice(info, loadModules);
        }

        /// <summary>
        /// Load device data
        /// </summary>
        /// <param name="deviceInfo">device info</param>
        /// <param name="loadModules">whether or not load modules</param>
        /// <returns>device data</returns>
        internal DPDevice LoadDevice(IDeviceManagerInfo deviceInfo, bool loadModules) 
        {          
            IConnector connectorTmp = ConfigManager.FindPBDeviceChildConnector(deviceInfo);
            // Null when the device has no in-use Device child connector, so callers must expect a
            // null result.
            if (connectorTmp != null) 
            {
                DPDevice device = LoadDevice(connectorTmp);
                if (loadModules)
                    device.modules = LoadModules(deviceInfo);
                return device;
            }
            
            return null;
        }

        /// <summary>
        /// Load all modules data
        /// </summary>
        /// <param name="deviceInfo">device info</param>
        /// <returns>list of load modules</returns>
        private List<ModuleConfig> LoadModules(IDeviceManagerInfo deviceInfo) 
        {
            List<ModuleConfig> retModules = new List<ModuleConfig>();
            // Modules are collected in the order of parent connectors, then child devices, then
            // each child's in-use Module connectors. A child with two in-use connectors therefore
            // adds two entries.
            IList<IConnector> cons = deviceInfo.FindConnectors(ModuleTypeID.Module, ConnectorRole.Parent);
            foreach (IConnector con in cons) 
            {
                IEnumerable<IDeviceManagerInfo> modules = deviceManager.GetChildDevices(con);

                foreach (IDeviceManagerInfo module in modules)
                {
                    IList<IConnector> childCons = module.FindConnectors(ModuleTypeID.Module, ConnectorRole.Child);

                    foreach (IConnector childcon in childCons)
                    {
                        if (ConfigManager.CheckChildConnectorUsed(childcon))
                        {
                            ModuleConfig aModule = LoadModule(childcon);
                            retModules.Add(aModule);
                        }
                    }
                }   
            }
            return retModules;
        }

        /// <summary>
        /// Load single module data
        /// </summary>
        /// <param name="moduleCon">module connector</param>
        /// <returns>module data</returns>
        private ModuleConfig LoadModule(IConnector moduleCon)
        {

            IParameterSet2 para = moduleCon.HostParameterSet as IParameterSet2;
            ParameterSetAdapter paraAdapter = new ParameterSetAdapter(para);
            ModuleConfig module = new ModuleConfig();
            // ioConfig is the byte array held in parameter 256. Input and output bit sizes come
            // from parameters 4096 and 8192.
            module.ioConfig = (byte[])paraAdapter.ReadArray<byte>(256L);
            IParameter inSizeParameter = para.GetParameter(4096L);
            if (inSizeParameter != null) 
            {
                module.inputBitSize = (int) inSizeParameter.GetBitSize();
            }
            IParameter outSizeParameter = para.GetParameter(8192L);
            if (outSizeParameter != null) 
            {
                module.outputBitSize = (int) outSizeParameter.GetBitSize();
            }
            return module;
        }

        /// <summary>
        /// Load device data with given connector
        /// </summary>
        /// <param name="slaveCon">device connector</param>
        /// <returns>device data</returns>
        private DPDevice LoadDevice(IConnector slaveCon) 
        {
            DPDevice device = new DPDevice();
            ParameterSetAdapter paraAdapter = new ParameterSetAdapter(slaveCon.HostParameterSet as IParameterSet2);
            device.address = (byte)paraAdapter.ReadNumber<byte>(PARA_ADDRESS);
            device.baudrate = (uint)paraAdapter.ReadNumber<uint>(PARA_BAUDRATE_SET);
            device.maxInputLen = paraAdapter.ReadNumber<ushort>(PARA_MAX_INPUT).NumericValue;
            device.maxOutputLen = paraAdapter.ReadNumber<ushort>(PARA_MAX_OUTPUT).NumericValue;
            // The presence of the modular-station parameter is checked on the raw parameter set
            // before the adapter reads it.
            IParameter modSta = slaveCon.HostParameterSet.GetParameter(PARA_MODULAR_STATION);
            if (modSta != null) 
            {
                device.isModularStation = (bool)paraAdapter.ReadBool(PARA_MODULAR_STATION);
            }
            else 
            {
                // Without that parameter the device is non-modular, which replaces the field
                // default of true.
                device.isModularStation = false;
            }
            return device;
        }

    }
}
