/*
 * Builds configuration objects for a DP slave and its modules by walking the device tree.
 * LoadSlaveConfig takes the first used child connector of the DP slave type, copies the object's
 * guid and name, and loads the communication and slave parameter data from that connector. When
 * asked, it also calls LoadModules. LoadModules goes from the slave's module master connectors to
 * their child devices, and from each of those to its own module slave connectors.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceEditorProfibus.Config;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Data
{
    internal partial class ProfibusData
    {
        /// <summary>
        /// The configuration of a DP slave: its communication and parameter data from its used DP
        /// slave connector and, where asked, its modules. Null when the object has no such connector.
        /// </summary>
        internal SlaveConfig LoadSlaveConfig(IDeviceManagerInfo info, bool loadModules)
        {
            // A null info, or an object that is not a device, gives null before any connector is
            // searched.
            if (info == null || !info.IsDevice)
                return null;
            foreach (IConnector con in info.FindConnectors(ModuleTypeIds.DpSlave, ConnectorRole.Child))
            {
                // Unused connectors are skipped. The first used one returns from inside the loop,
                // so any later connectors are never read.
                if (!ConfigManager.CheckChildConnectorUsed(con))
                    continue;
                SlaveConfig config = new SlaveConfig();
                config.guid = info.ObjectGuid;
                config.name = info.Object.MetaObject != null ? info.Object.MetaObject.Name : string.Empty;
                config.comParameters.Load(con);
                // When SlavePrmData.Load returns null, slavePrmData keeps the value the
                // SlaveConfig had after construction.
                config.slavePrmData = SlavePrmData.Load(con) ?? config.slavePrmData;
                if (loadModules)
                    config.modules = LoadModules(info);
                return config;
            }
            return null;
        }

        /// <summary>
        /// The modules plugged into the slave's DP module connectors, in slot order; a slot whose
        /// module has no module configuration is left out.
        /// </summary>
        internal List<ModuleDevice> LoadModules(IDeviceManagerInfo slaveInfo)
        {
            List<ModuleDevice> modules = new List<ModuleDevice>();
            foreach (IConnector con in slaveInfo.FindConnectors(ModuleTypeIds.DpModuleMaster, ConnectorRole.Parent))
            {
                foreach (IDeviceManagerInfo moduleInfo in deviceManager.GetChildDevices(con))
                {
                    foreach (IConnector moduleCon in moduleInfo.FindConnectors(ModuleTypeIds.DpModuleSlave, ConnectorRole.Child))
                    {
                        ModuleConfig moduleConfig = LoadModuleConfig(moduleCon);
                        if (moduleConfig == null)
                            continue;
                        ModuleDevice module = new ModuleDevice();
                        module.guid = moduleInfo.ObjectGuid;
                        module.name = moduleInfo.Object.MetaObject != null ? moduleInfo.Object.MetaObject.Name : string.Empty;
                        module.module = moduleConfig;
                        IDeviceObject moduleDevice = moduleInfo.Object as IDeviceObject;
                        IModuleIdentification moduleId = moduleDevice != null ? moduleDevice.DeviceIdentification as IModuleIdentification : null;
                        // Without a module identification, or with a null ModuleId, moduleID keeps
                        // its default.
                        if (moduleId != null && moduleId.ModuleId != null)
                            module.moduleID = moduleId.ModuleId;
                        modules.Add(module);
                        // Only the first module slave connector with a module configuration
                        // counts, so each module device appears in the list at most once.
                        break;
                    }
                }
            }
            return modules;
        }
    }
}
