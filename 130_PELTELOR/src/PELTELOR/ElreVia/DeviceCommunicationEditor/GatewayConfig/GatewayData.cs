/*
 * Reads and writes a gateway's configuration for component manager entries, router instances with
 * their subnets, and the serial, TCP, UDP and shared-memory block drivers. The config methods
 * create a new ConfigComponent over the single ConfigHandler built in the constructor, address
 * entries by key name and instance index, and call Load, LoadInt, Save, Delete or CheckExists on
 * the resulting ConfigItem. Load methods turn the stored strings into driver objects and record
 * values they find as online config settings on those objects. Update methods write object fields
 * back and delete entries whose values are empty or unset, so those entries read back as missing.
 * Connect, Disconnect and IsConnected forward to the online device passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Online;
using System.Net;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    /// <summary>
    /// Provides high level access to gateway driver components.
    /// </summary>
    internal class GatewayData
    {
        /// <summary>
        /// The device whose connection Connect, Disconnect and IsConnected forward to; the same
        /// device is handed to the ConfigHandler, so configuration access and connection state
        /// refer to one gateway.
        /// </summary>
        private IOnlineDevice5 _onlineDevice;
        /// <summary>
        /// Shared by every ConfigComponent this class creates, so all reads, writes and deletes go
        /// through one handler built over the same online device.
        /// </summary>
        private ConfigHandler _configHandler;

        public GatewayData(IOnlineDevice5 onlineDevice)
        {
            _onlineDevice = onlineDevice;
            _configHandler = new ConfigHandler(onlineDevice);
        }

        #region Component Manager

        /// <summary>
        /// Load the components that are registered in the component manager cache file
        /// </summary>
        /// <returns>List of components</returns>
        internal List<string> LoadComponents()
        {
            ConfigComponent compMgrCmp = new ConfigComponent(_configHandler, "ComponentManager");
            // The Component item holds one sub-entry per instance number; UpdateComponent and
            // DeleteComponent address those same entries by indexing this item with an instance
            // number.
            ConfigItem componentList = compMgrCmp["Component"];
            
            return componentList.LoadIndexList(1);
        }

        /// <summary>
        /// Updates/Creates a driver component in the registry
        /// </summary>
        /// <param name="instanceNr">Integer value.</param>
        internal void UpdateComponent(int instanceNr, string componetName)
        {
            ConfigComponent compMgrCmp = new ConfigComponent(_configHandler, "ComponentManager");
            // Indexing the Component item by instanceNr selects one entry, and Save writes the
            // component name into it, which per the summary either creates or overwrites that
            // entry.
            ConfigItem comp = compMgrCmp["Component"][instanceNr];

            comp.Save(componetName);
        }

        /// <summary>
        /// Delete a driver component in the registry
        /// </summary>
        /// <param name="instanceNr"></param>
        internal void DeleteComponent(int instanceNr)
        {
            ConfigComponent compMgrCmp = new ConfigComponent(_configHandler, "ComponentManager");
            ConfigItem comp = compMgrCmp["Component"][instanceNr];

            comp.Delete();
        }
        #endregion

        #region Router

        /// <summary>
        /// Loads the configuration of the cmpRouter
        /// </summary>
        /// <returns>Router configuration data</returns>
        internal CmpRouter LoadRouter()
        {
            // The result starts as a fresh CmpRouter; each value found at the gateway is copied
            // onto it and, in most cases, also recorded as an online config setting, so the
            // settings reflect only values that were actually read.
            CmpRouter config = new CmpRouter();
            ConfigComponent cmpRouter = new ConfigComponent(_configHandler, "CmpRouter");

            // load number of routers 
            string strNumRouters = cmpRouter["NumRouters"].Load();
            int numRouters;
            // A missing or empty NumRouters entry sets the count to 1 without recording a setting.
            // A present value that is not an integer leaves NumRouters at the CmpRouter default
            // and records nothing. Example: a stored "3" gives NumRouters 3 and a setting "3".
            if (!string.IsNullOrEmpty(strNumRouters))
            {
                numRouters = 0;
                if (Int32.TryParse(strNumRouters, out numRouters))
                {
                    config.NumRouters = numRouters;
                    config.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.ROUTER, "NumRouters", config.NumRouters.ToString());
                }
            }
            else
            {
                config.NumRouters = 1;
            }

            // load max number of routers
            string strMaxRouters = cmpRouter["MaxRouters"].Load();
            // MaxRouters is kept as the raw string and assigned even when Load returned null, but
            // a setting is recorded only when the string is non-empty.
            if (!string.IsNullOrEmpty(strMaxRouters))
            {
                config.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.ROUTER, "MaxRouters", strMaxRouters);
            }

            config.MaxRouters = strMaxRouters;

            // load EnableParallelRouting
            string strEnableParallelRouting = cmpRouter["EnableParallelRouting"].Load();

            // Only the integers 0 and 1 map to false and true. Any other number, or text that does
            // not parse, leaves EnableParallelRouting at the CmpRouter default and records no
            // setting. Example: "1" gives true and a setting of Strings.TRUE.
            if (strEnableParallelRouting != null)
            {
                int iEnableParallelRouting = 0;
                if (Int32.TryParse(strEnableParallelRouting, out iEnableParallelRouting))
                {
                    if (iEnableParallelRouting == 0)
                    {
                        config.EnableParallelRouting = false;
                        config.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.ROUTER, "EnableParallelRouting", Strings.FALSE);
                    }
                    if (iEnableParallelRouting == 1)
                    {
                        config.EnableParallelRouting = true;
                        config.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.ROUTER, "EnableParallelRouting", Strings.TRUE);
                    }
                }
            }

            return config;
        }

        /// <summary>
        /// Updates a CmpRouter configuration
        /// </summary>
        /// <param name="config">Configuration data</param>
        internal void UpdateRouter(CmpRouter config)
        {
            ConfigComponent cmpRouter = new ConfigComponent(_configHandler, "CmpRouter");

            // NumRouters is saved as an int and MaxRouters as the string that LoadRouter kept, so
            // a MaxRouters that loaded as null is passed back to Save as null.
            cmpRouter["NumRouters"].Save(config.NumRouters);
            cmpRouter["MaxRouters"].Save(config.MaxRouters);

            ConfigItem parallelRouting = cmpRouter["EnableParallelRouting"];
            // The flag is stored as the integer 1 or 0, the same form that LoadRouter parses back
            // into a boolean.
            if (config.EnableParallelRouting == true)
            {
                parallelRouting.Save(1);
            }
            else
            {
                parallelRouting.Save(0);
            }
        }

        /// <summary>
        /// Loads the router instances
        /// </summary>
        /// <param name="numRouters">Number of routers to be instanced.</param>
        internal List<CmpRouterInstance> LoadRouterInstances(int numRouters)
        {
            List<CmpRouterInstance> instanceList = new List<CmpRouterInstance>();

            // Instance numbers run from 0 to numRouters-1, so a numRouters of zero or less returns
            // an empty list. Each instance is read separately through LoadRouterInstance, which
            // creates its own ConfigComponent.
            for (int instanceNr = 0; instanceNr < numRouters; instanceNr++)
            {
                CmpRouterInstance instance = LoadRouterInstance(instanceNr);
                instanceList.Add(instance);
            }

            return instanceList;
        }

        /// <summary>
        /// Loads the configuration of a router instance
        /// </summary>
        /// <param name="instanceNr">Instance number.</param>
        /// <returns>Router instance</returns>
        private CmpRouterInstance LoadRouterInstance(int instanceNr)
        {
            ConfigComponent cmpRouter = new ConfigComponent(_configHandler, "CmpRouter");
            CmpRouterInstance instance = new CmpRouterInstance();
            // Indexing the component itself by instanceNr selects the per-router subtree holding
            // Name, MainNet, NumSubnets, InactivityTimeout, AddressUpdateInterval and the SubNet
            // list. UpdateRouterInstance and DeleteRouterInstance address the same subtree.
            ConfigItem router = cmpRouter[instanceNr];

            instance.InstanceNr = instanceNr;

            instance.Name = router["Name"].Load();
            // Name and MainNet are recorded as settings only when present. NumSubnets,
            // InactivityTimeout and AddressUpdateInterval below are recorded whatever Load or
            // LoadInt returned.
            if (instance.Name != null)
            {
                instance.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.ROUTER_INSTANCE, "Name", instance.Name);
            }

            string strMainNet = router["MainNet"].Load();
            if (strMainNet != null)
            {
                instance.MainNet = new BlockDriverReference(strMainNet);
                instance.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.ROUTER_INSTANCE, "MainNet", strMainNet);

                // add the standard ethernet driver entry for an ethernet main net
                if (strMainNet == "ether x" || strMainNet == "ether localhost")
                {
                    UdpDrv udpLocal = new UdpDrv();
                    udpLocal.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.UDP, "Name", "Standard Ethernet Interface");
                    instance.MainNet.Driver = udpLocal;
                }
            }            

            // The stored NumSubnets decides how many SubNet entries the loop below reads. A value
            // of zero or less reads none.
            instance.NumSubnets = router["NumSubnets"].LoadInt();            
            instance.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.ROUTER_INSTANCE, "NumSubnets", instance.NumSubnets.ToString());

            // InactivityTimeout and AddressUpdateInterval stay strings and are copied unchanged,
            // null included, into both the field and the setting.
            instance.InactivityTimeout = router["InactivityTimeout"].Load();
            instance.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.ROUTER_INSTANCE, "InactivityTimeout", instance.InactivityTimeout);

            instance.AddressUpdateInterval = router["AddressUpdateInterval"].Load();
            instance.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.ROUTER_INSTANCE, "AddressUpdateInterval", instance.AddressUpdateInterval);


            // Each SubNet[i].Interface string becomes a BlockDriverReference, added in index order
            // so SubnetInterfaces[i] matches SubNet entry i. Example: NumSubnets 2 reads SubNet[0]
            // and SubNet[1]. The loaded string is passed to BlockDriverReference whether or not it
            // is null, and no settings are recorded for subnets.
            for (int i = 0; i < instance.NumSubnets; i++)
            {
                ConfigItem subnet = router["SubNet"][i]["Interface"];
                BlockDriverReference subnetInterface = new BlockDriverReference(subnet.Load());
                instance.SubnetInterfaces.Add(subnetInterface);
            }          

            return instance;
        }

        #endregion

        #region ComPort

        /// <summary>
        /// Loads the com port instances
        /// </summary>
        internal List<ComPortDrv> LoadSimpleComPorts()
        {
            List<ComPortDrv> portList = new List<ComPortDrv>();


            // New-style ports sit under Com[0], Com[1] and so on. The scan stops at the first
            // index whose Port entry loads as null, so ports stored after a gap in the numbering
            // are not read. Example: Port present at Com[0] and Com[1] but not at Com[2] yields
            // two ports.
            ConfigComponent cmpCom = new ConfigComponent(_configHandler, "CmpBlkDrvCom");
            ConfigItem comList = cmpCom["Com"];
            int instanceNr = 0;

            for (; comList[instanceNr]["Port"].Load() != null; instanceNr++)
            {
                ComPortDrv port = LoadComPort(instanceNr);
                portList.Add(port);
            }

            // load a legacy com port driver configuration from registry when no new-style com port driver configurations found
            if (instanceNr == 0)
            {
                ComPortDrv port = LoadLegacyComPort(instanceNr);
                if (port != null)
                {
                    portList.Add(port);
                }
            }

            return portList;
        }

        /// <summary>
        /// Loads a com port instance
        /// </summary>
        /// <param name="instanceNr">Instance number.</param>
        /// <returns>The com port configuration</returns>
        private ComPortDrv LoadComPort(int instanceNr)
        {
            ConfigComponent cmpCom = new ConfigComponent(_configHandler, "CmpBlkDrvCom");
            ConfigItem comList = cmpCom["Com"];
           
            ComPortDrv port = new ComPortDrv();
            // Name, Baudrate and Port are recorded as settings whatever was loaded. LocalAddress
            // is recorded only when non-empty.
            port.Name = comList[instanceNr]["Name"].Load();
            port.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.SERIAL_PORT, "Name", port.Name);
            port.InstanceNr = instanceNr;

            port.Baudrate = comList[instanceNr]["Baudrate"].LoadInt();
            port.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.SERIAL_PORT, "Baudrate", port.Baudrate.ToString());

            port.ComPort = comList[instanceNr]["Port"].LoadInt();
            port.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.SERIAL_PORT, "Port", port.ComPort.ToString());

            port.LocalAddress = comList[instanceNr]["LocalAddress"].Load();
            if (port.LocalAddress != null && port.LocalAddress != String.Empty)
            {
                port.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.SERIAL_PORT, "LocalAddress", port.LocalAddress);
            }

            // Auto addressing maps 0 to Unchecked and 1 to Checked. Any other value, or a missing
            // entry, leaves EnableAutoAddressing at the ComPortDrv default and records no setting.
            string strEnableAutoAddressing = comList[instanceNr]["EnableAutoAddressing"].Load();
            if (strEnableAutoAddressing != null)
            {
                int enable;
                if (Int32.TryParse(strEnableAutoAddressing, out enable))
                {
                    
                    if (enable == 0)
                    {
                        port.EnableAutoAddressing = System.Windows.Forms.CheckState.Unchecked;
                        port.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.SERIAL_PORT, "EnableAutoAddressing", Strings.FALSE);
                    }

                    if (enable == 1)
                    {
                        port.EnableAutoAddressing = System.Windows.Forms.CheckState.Checked;
                        port.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.SERIAL_PORT, "EnableAutoAddressing", Strings.TRUE);
                    }
                }
            }  

            return port;
        }

        /// <summary>
        /// Loads a legacy COM port configuration
        /// </summary>
        /// <param name="instanceNr">Instance number.</param>
        /// <returns>COM port configuration or null</returns>
        private ComPortDrv LoadLegacyComPort(int instanceNr)
        {
            ConfigComponent cmpCom = new ConfigComponent(_configHandler, "CmpBlkDrvCom");
            
            // A ComPort entry directly under the component marks the legacy single-port layout.
            // Without it, null is returned and LoadSimpleComPorts adds nothing.
            bool legacyData = cmpCom["ComPort"].CheckExists();
            if (legacyData == true)
            {
                ComPortDrv port = new ComPortDrv();
                port.InstanceNr = -1; // negative number marks legacy data

                // Unlike LoadComPort, this path fills only the fields and records no online config
                // settings.
                port.Baudrate = cmpCom["Baudrate"].LoadInt();
                port.ComPort = cmpCom["ComPort"].LoadInt();
                port.LocalAddress = cmpCom["LocalAddress"].Load();
                port.Name = cmpCom["Name"].Load();

                string legacyEnableAutoAddr = cmpCom["EnableAutoAddressing"].Load();
                int legacyEnableAutoAddrInt;
                // Uses the same 0/1 mapping as LoadComPort. Other values, or a missing or
                // non-numeric entry, leave the ComPortDrv default.
                if (legacyEnableAutoAddr != null && Int32.TryParse(legacyEnableAutoAddr, out legacyEnableAutoAddrInt))
                {
                    if (legacyEnableAutoAddrInt == 1)
                    {
                        port.EnableAutoAddressing = System.Windows.Forms.CheckState.Checked;
                    }
                    else if (legacyEnableAutoAddrInt == 0)
                    {
                        port.EnableAutoAddressing = System.Windows.Forms.CheckState.Unchecked;
                    }
                }
                return port;
            }
            return null;
        }

        #endregion

        #region Gateway & online access

        /// <summary>
        /// connects with the gateway
        /// </summary>
        internal void Connect()
        {
            // Connection state belongs to the online device; these members only forward to it and
            // keep no state of their own.
            _onlineDevice.Connect();
        }

        /// <summary>
        /// Checks whether the communication object is connected with the gateway.
        /// </summary>
        internal bool IsConnected
        {
            get
            {
                return _onlineDevice.IsConnected;
            }
        }

        /// <summary>
        /// disconnects from the gateway
        /// </summary>
        internal void Disconnect()
        {
            _onlineDevice.Disconnect();
        }

        #endregion


        #region Save-Methods


        /// <summary>
        /// Updates the number of routers at the gateway
        /// </summary>
        /// <param name="numRouters">The number of routers.</param>
        internal void UpdateRouterCounter(int numRouters)
        {
            ConfigComponent cmpRouter = new ConfigComponent(_configHandler, "CmpRouter");
            // Writes only the count, which LoadRouter reads back as NumRouters and which
            // LoadRouterInstances uses to decide how many instances to read. The instances
            // themselves are written with UpdateRouterInstance.
            cmpRouter["NumRouters"].Save(numRouters);
        }


        /// <summary>
        /// Updates/Creates the complete configuration of a router instance at the gateway
        /// </summary>
        /// <param name="instanceNr">Number of the instance.</param>
        /// <param name="instance">Router instance data.</param>
        internal void UpdateRouterInstance(int instanceNr, CmpRouterInstance instance)
        {
            ConfigComponent cmpRouter = new ConfigComponent(_configHandler, "CmpRouter");
            ConfigItem router = cmpRouter[instanceNr];

            // Only the five scalar values are written here. Subnet interfaces are written with
            // AddSubnetToRouter and their count with UpdateSubnetCounter.
            router["Name"].Save(instance.Name);

            string mainNet = null;
            // When no main net is set, null is passed to Save as the name rather than the entry
            // being skipped.
            if (instance.MainNet != null)
            {
                mainNet = instance.MainNet.Name;
            }
            router["MainNet"].Save(mainNet);

            router["NumSubnets"].Save(instance.NumSubnets);

            router["InactivityTimeout"].Save(instance.InactivityTimeout);

            router["AddressUpdateInterval"].Save(instance.AddressUpdateInterval);
        }

        /// <summary>
        /// Delete the configuration of a router instance at the gateway
        /// </summary>
        /// <param name="instanceNr">The instance nr.</param>
        internal void DeleteRouterInstance(int instanceNr)
        {
            ConfigComponent cmpRouter = new ConfigComponent(_configHandler, "CmpRouter");
            ConfigItem router = cmpRouter[instanceNr];

            // These are the same five entries UpdateRouterInstance writes. SubNet entries under
            // the instance are removed separately through RemoveSubnetFromRouter.
            router["Name"].Delete();
            router["MainNet"].Delete();
            router["NumSubnets"].Delete();
            router["InactivityTimeout"].Delete();           
            router["AddressUpdateInterval"].Delete();
        }

        /// <summary>
        /// Adds the subnet to a router instance at the gateway
        /// </summary>
        /// <param name="routerInstNr">The router instance number.</param>
        /// <param name="subnetNr">Number of the subnet to save.</param>
        /// <param name="subnetName">Name of the subnet to save.</param>
        internal void AddSubnetToRouter(int routerInstNr, int subnetNr, string subnetName)
        {
            ConfigComponent cmpRouter = new ConfigComponent(_configHandler, "CmpRouter");
            ConfigItem router = cmpRouter[routerInstNr];

            // This is the same CmpRouter[routerInstNr].SubNet[subnetNr].Interface path that
            // LoadRouterInstance reads. An entry is read back only when subnetNr is below the
            // instance's NumSubnets, which UpdateSubnetCounter sets.
            ConfigItem subnet = router["SubNet"][subnetNr]["Interface"];            
            subnet.Save(subnetName);
        }

        /// <summary>
        /// Remove a subnet from a router instance at the gateway
        /// </summary>
        /// <param name="routerInstNr">The router instance number.</param>
        /// <param name="subnetNr">Number of the subnet to save.</param>
        internal void RemoveSubnetFromRouter(int routerInstNr, int subnetNr)
        {
            ConfigComponent cmpRouter = new ConfigComponent(_configHandler, "CmpRouter");
            ConfigItem router = cmpRouter[routerInstNr];

            ConfigItem subnet = router["SubNet"][subnetNr]["Interface"];
            // Removes only the Interface entry at this index; the stored NumSubnets is left
            // unchanged and is set through UpdateSubnetCounter.
            subnet.Delete();
        }

        /// <summary>
        /// Updates the number of subnets of a router instance at the gateway
        /// </summary>
        /// <param name="routerInstNr">The router instance number.</param>
        /// <param name="numSubnets">The number of subnets.</param>
        internal void UpdateSubnetCounter(int routerInstNr, int numSubnets)
        {
            ConfigComponent cmpRouter = new ConfigComponent(_configHandler, "CmpRouter");
            // This count bounds the SubNet loop in LoadRouterInstance. Example: a value of 1 means
            // only SubNet[0] is read back, even if SubNet[1] is stored.
            cmpRouter[routerInstNr]["NumSubnets"].Save(numSubnets);
        }


        /// <summary>
        /// Update a com port driver instance at the gateway
        /// </summary>
        /// <param name="instanceNr">The instance number of the com port driver.</param>
        /// <param name="comPort">Configuration of the com port driver.</param>
        internal void UpdateComPortInstance(int instanceNr, ComPortDrv comPort)
        {
            int instance = instanceNr;
            ConfigComponent cmpCom = new ConfigComponent(_configHandler, "CmpBlkDrvCom");
            ConfigItem comList = cmpCom["Com"];

            // Writes into the indexed Com[instanceNr] layout that LoadComPort reads. Baudrate,
            // Port and Name are saved on every call.
            comList[instance]["Baudrate"].Save(comPort.Baudrate);
            comList[instance]["Port"].Save(comPort.ComPort);

            // An empty LocalAddress deletes the entry, matching LoadComPort, which treats an empty
            // value as not set.
            if (comPort.LocalAddress != String.Empty)
            {
                comList[instance]["LocalAddress"].Save(comPort.LocalAddress);
            }
            else
            {
                comList[instance]["LocalAddress"].Delete();
            }

            comList[instance]["Name"].Save(comPort.Name);

            ConfigItem enableAutoAddressing = comList[instance]["EnableAutoAddressing"];
            // Checked and Unchecked are stored as 1 and 0, the form LoadComPort parses. Any other
            // CheckState, such as Indeterminate, deletes the entry, which LoadComPort reads back
            // as the ComPortDrv default.
            if (comPort.EnableAutoAddressing == System.Windows.Forms.CheckState.Checked)
            {
                enableAutoAddressing.Save(1);
            }
            else if (comPort.EnableAutoAddressing == System.Windows.Forms.CheckState.Unchecked)
            {
                enableAutoAddressing.Save(0);
            }
            else
            {
                enableAutoAddressing.Delete();            
            }
        }

        /// <summary>
        /// Deletes a com port driver instance at the gateway
        /// </summary>
        /// <param name="comPortInstNr">The instance number of the com port driver.</param>
        internal void DeleteComPortInstance(int comPortInstNr)
        {
            int instance = comPortInstNr;
            ConfigComponent cmpCom = new ConfigComponent(_configHandler, "CmpBlkDrvCom");
            ConfigItem comList = cmpCom["Com"];

            // Removes the five entries UpdateComPortInstance writes. LoadSimpleComPorts stops at
            // the first index without a Port entry, so deleting an instance below the highest
            // index also leaves the higher ones unread on the next load.
            comList[instance]["Baudrate"].Delete();
            comList[instance]["Port"].Delete();
            comList[instance]["EnableAutoAddressing"].Delete();
            comList[instance]["LocalAddress"].Delete();
            comList[instance]["Name"].Delete();            
        }

        /// <summary>
        /// Deletes a legacy com port driver instance from the gateway
        /// </summary>
        internal void DeleteLegacyComPortInstance()
        {
            ConfigComponent cmpCom = new ConfigComponent(_configHandler, "CmpBlkDrvCom");

            // Targets the unindexed entries LoadLegacyComPort reads. ComPort is the entry whose
            // presence LoadLegacyComPort checks before building the legacy port.
            cmpCom["Baudrate"].Delete();
            cmpCom["ComPort"].Delete();
            cmpCom["EnableAutoAddressing"].Delete();
            cmpCom["LocalAddress"].Delete();
            cmpCom["Name"].Delete();
        }

        /// <summary>
        /// Updates/Creates a TCP driver instance at the gateway
        /// </summary>
        /// <param name="instanceNr">Number of the TCP driver instance to be created</param>
        /// <param name="tcpDriver">TCP driver object containing its configuration data</param>
        internal void UpdateTcpDriverInstance(int instanceNr, TcpDrv tcpDriver)
        {
            // TCP settings are kept as one set directly under CmpBlkDrvTcp, not in an indexed
            // list, which is also how LoadTcpDrivers and LoadTcpDriver read them.
            ConfigComponent cmpTcp = new ConfigComponent(_configHandler, "CmpBlkDrvTcp");

            IPAddress zero, tmpIP;
            byte[] tmpArray = new byte[4];
            zero = new System.Net.IPAddress(tmpArray);

            if (tcpDriver.Name != String.Empty)
            {
                cmpTcp["Name"].Save(tcpDriver.Name);
            }
            else
            {
                cmpTcp["Name"].Delete();
            }

            // A ListenPort of zero or less deletes the entry. LoadTcpDrivers returns no TCP driver
            // at all when ListenPort is missing.
            if (tcpDriver.ListenPort > 0)
            {
                cmpTcp["ListenPort"].Save(tcpDriver.ListenPort);
            }
            else
            {
                cmpTcp["ListenPort"].Delete();
            }

            tmpIP = createIpAddress(tcpDriver.IpAddress);
            if (tmpIP != null && zero.Equals(tmpIP) == false)
            {
                cmpTcp["ipaddress"].Save(tmpIP.ToString());
            }
            else
            {
                cmpTcp["ipaddress"].Delete();
            }

            // An empty or null timeout deletes the entry. LoadTcpDriver then leaves
            // InactivityTimeout at the TcpDrv default.
            if (string.IsNullOrEmpty(tcpDriver.InactivityTimeout) == false)
            {
                cmpTcp["InactivityTimeout"].Save(tcpDriver.InactivityTimeout);
            }
            else
            {
                cmpTcp["InactivityTimeout"].Delete();
            }
        }

        /// <summary>
        /// Updates/Creates a UDP driver instance at the gateway
        /// </summary>
        /// <param name="instanceNr">Number of the UDP driver instance to be created</param>
        /// <param name="udpDriver">UDP driver object containing its configuration data</param>
        internal void UpdateUdpDriverInstance(int instanceNr, UdpDrv udpDriver)
        {
            ConfigComponent cmpUdp = new ConfigComponent(_configHandler, "CmpBlkDrvUdp");
            // UDP drivers use indexed itf[instanceNr] entries with lower-case key names, except
            // PPPRemoteAddress, matching what LoadUdpDriver reads.
            ConfigItem udpList = cmpUdp["itf"][instanceNr];

            IPAddress zero, tmpIP, tmpMask, tmpRemote;
            byte[] tmpArray = new byte[4];
            zero = new System.Net.IPAddress(tmpArray);

            if (udpDriver.Name != String.Empty)
            {
                udpList["name"].Save(udpDriver.Name);
            }
            else
            {
                udpList["name"].Delete();
            }

            // A PortIndex of -1 or less deletes the entry, so 0 is a valid stored index.
            // LoadUdpDriver applies the same greater-than -1 test.
            if (udpDriver.PortIndex > -1)
            {
                udpList["portindex"].Save(udpDriver.PortIndex);
            }
            else
            {
                udpList["portindex"].Delete();
            }

            tmpIP = createIpAddress(udpDriver.IpAddress);
            if (tmpIP != null && zero.Equals(tmpIP) == false)
            {
                udpList["ipaddress"].Save(tmpIP.ToString());
            }
            else
            {
                udpList["ipaddress"].Delete();
            }

            tmpMask = createIpAddress(udpDriver.NetworkMask);
            if (tmpMask != null && zero.Equals(tmpMask) == false)
            {
                udpList["networkmask"].Save(tmpMask.ToString());
            }
            else
            {
                udpList["networkmask"].Delete();
            }

            tmpRemote = createIpAddress(udpDriver.PppRemoteAddress);
            if (tmpRemote != null && zero.Equals(tmpRemote) == false)
            {
                udpList["PPPRemoteAddress"].Save(tmpRemote.ToString());

            }
            else
            {
                udpList["PPPRemoteAddress"].Delete();
            }
        }

        /// <summary>
        /// Wraps the array as an IPAddress only when it has exactly four bytes, an IPv4 address. A
        /// null array or any other length returns null, which every caller here treats like an
        /// unset address and answers by deleting the entry.
        /// </summary>
        private IPAddress createIpAddress(byte[] ipBytes)
        {
            if (ipBytes != null && ipBytes.Length == 4)
            {
                return new System.Net.IPAddress(ipBytes);
            }
            return null;
        }

        /// <summary>
        /// Deletes a driver instance, changes are written to gateway
        /// </summary>
        /// <param name="instanceNr"></param>
        internal void DeleteUdpDriverInstance(int instanceNr)
        {
            ConfigComponent cmpUdp = new ConfigComponent(_configHandler, "CmpBlkDrvUdp");
            ConfigItem udpList = cmpUdp["itf"][instanceNr];

            udpList["name"].Delete();
            udpList["portindex"].Delete();
            udpList["ipaddress"].Delete();
            udpList["networkmask"].Delete();
            udpList["PPPRemoteAddress"].Delete();
        }

        /// <summary>
        /// Loads the udp driver configurations
        /// </summary>
        internal List<UdpDrv> LoadUdpDrivers()
        {
            List<UdpDrv> udpList = new List<UdpDrv>();
           
            ConfigComponent cmpUdp = new ConfigComponent(_configHandler, "CmpBlkDrvUdp");
            ConfigItem list = cmpUdp["itf"];
        
            for (int instanceNr = 0; list[instanceNr]["ipaddress"].Load() != null; instanceNr++)
            {
                UdpDrv driver = LoadUdpDriver(instanceNr);
                udpList.Add(driver);
            }

            return udpList;
        }

        /// <summary>
        /// Loads the tcp driver configurations
        /// </summary>
        internal List<TcpDrv> LoadTcpDrivers()
        {
            List<TcpDrv> tcpList = new List<TcpDrv>();
            ConfigComponent cmpTcp = new ConfigComponent(_configHandler, "CmpBlkDrvTcp");

            // At most one TCP driver is returned, and only when a ListenPort entry exists; the
            // other TCP entries are not checked here.
            if (cmpTcp["ListenPort"].Load() != null)
            {
                TcpDrv driver = LoadTcpDriver();
                tcpList.Add(driver);
            }

            return tcpList;
        }

        /// <summary>
        /// Loads the tcp driver configuration
        /// </summary>
        /// <returns>TCP driver configuration</returns>
        private TcpDrv LoadTcpDriver()
        {
            ConfigComponent cmpTcp = new ConfigComponent(_configHandler, "CmpBlkDrvTcp");
            IPAddress tempAddress = null;
            TcpDrv driver = new TcpDrv();

            driver.Name = cmpTcp["Name"].Load();
            // An empty or missing name falls back to "BlkDrvTcp" without recording a setting, so
            // the settings show only names stored at the gateway.
            if (String.IsNullOrEmpty(driver.Name) == false)
            {
                driver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.TCP, "Name", driver.Name);
            }
            else
            {
                driver.Name = "BlkDrvTcp";
            }

            driver.ListenPort = cmpTcp["ListenPort"].LoadInt();
            // The ListenPort value from LoadInt is recorded as a setting only when it is above -1.
            if (driver.ListenPort > -1)
            {
                driver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.TCP, "ListenPort", driver.ListenPort.ToString());
            }

            string strIpAddress = cmpTcp["ipaddress"].Load();
            if (strIpAddress != null && IPAddress.TryParse(strIpAddress, out tempAddress) == true)
            {
                driver.IpAddress = tempAddress.GetAddressBytes();
                driver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.TCP, "ipaddress", strIpAddress);
            }
            else
            {
                driver.IpAddress = new byte[4];
            }            

            string strInactivityTimeout = cmpTcp["InactivityTimeout"].Load();
            // The timeout is assigned only when non-empty; otherwise it keeps the TcpDrv default
            // and no setting is recorded.
            if (String.IsNullOrEmpty(strInactivityTimeout) == false)
            {
                driver.InactivityTimeout = strInactivityTimeout;
                driver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.TCP, "InactivityTimeout", driver.InactivityTimeout);
            }

            return driver;
        }

        /// <summary>
        /// Deletes a tcp driver instance, changes are written to the gateway
        /// </summary>
        internal void DeleteTcpDriverInstance(int instanceNr)
        {
            ConfigComponent cmpTcp = new ConfigComponent(_configHandler, "CmpBlkDrvTcp");

            // Removes the same four unindexed entries UpdateTcpDriverInstance writes, including
            // the ListenPort entry that LoadTcpDrivers checks before loading a driver.
            cmpTcp["Name"].Delete();
            cmpTcp["ListenPort"].Delete();
            cmpTcp["ipaddress"].Delete();
            cmpTcp["InactivityTimeout"].Delete();
        }

        /// <summary>
        /// Loads the udp driver configuration
        /// </summary>
        /// <param name="instanceNr">Number of the UDP driver to use</param>
        /// <returns>Udp driver configuration</returns>
        private UdpDrv LoadUdpDriver(int instanceNr)
        {
            ConfigComponent cmpUdp = new ConfigComponent(_configHandler, "CmpBlkDrvUdp");
            ConfigItem item = cmpUdp["itf"][instanceNr];
            IPAddress tempAddress = null;
            UdpDrv driver = new UdpDrv();

            // Unlike LoadTcpDriver, an empty or missing name gets no default value here; it is
            // kept as loaded and only non-empty names are recorded.
            driver.Name = item["name"].Load();
            if (string.IsNullOrEmpty(driver.Name) == false)
            {
                driver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.UDP, "Name", driver.Name);
            }

            driver.PortIndex = item["portindex"].LoadInt();
            if (driver.PortIndex > -1)
            {
                driver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.UDP, "portindex", driver.PortIndex.ToString());
            }

            string strIpAddress = item["ipaddress"].Load();
            // Each address that is missing or fails to parse becomes four zero bytes, so
            // IpAddress, NetworkMask and PppRemoteAddress are never null after loading.
            // tempAddress is reused for all three parses, and each successful TryParse sets it
            // before it is read.
            if (strIpAddress != null && IPAddress.TryParse(strIpAddress, out tempAddress) == true)
            {                
                driver.IpAddress = tempAddress.GetAddressBytes();
                driver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.UDP, "ipaddress", strIpAddress);
            }
            else
            {
                driver.IpAddress = new byte[4];
            }

            string strNetworkMask = item["networkmask"].Load();
            if (strNetworkMask != null && IPAddress.TryParse(strNetworkMask, out tempAddress) == true)
            {                
                driver.NetworkMask = tempAddress.GetAddressBytes();                
                driver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.UDP, "networkmask", strNetworkMask);
            }
            else
            {
                driver.NetworkMask = new byte[4];
            }

            string strPppRemoteAddress = item["PPPRemoteAddress"].Load();
            if (strPppRemoteAddress != null && IPAddress.TryParse(strPppRemoteAddress, out tempAddress) == true)
            {                
                driver.PppRemoteAddress = tempAddress.GetAddressBytes();                
                driver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.UDP, "PPPRemoteAddress", strPppRemoteAddress);
            }
            else
            {
                driver.PppRemoteAddress = new byte[4];
            }

            return driver;
        }
        #endregion



        #region Shared Memory Driver

        /// <summary>
        /// Loads the shared memory driver configurations
        /// </summary>
        internal List<ShmDrv> LoadShmDrivers()
        {
            List<ShmDrv> shmDrivers = new List<ShmDrv>();

            ConfigComponent cmpShm = new ConfigComponent(_configHandler, "CmpBlkDrvShm");
            

            int instanceNr = 0;
            string baseName = null;
            // Shared-memory instances are indexed directly on the component. The scan ends at the
            // first index whose BaseName loads as null. An empty BaseName still counts as an
            // instance but records no Name setting.
            while ((baseName = cmpShm[instanceNr]["BaseName"].Load()) != null)
            {
                ShmDrv shmDriver = new ShmDrv();

                shmDriver.Name = baseName;
                if (String.IsNullOrEmpty(baseName) == false)
                {
                    shmDriver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.SHARED_MEMORY, "Name", shmDriver.Name);
                }

                // ForcedAddress starts as the empty string and is replaced only when the stored
                // text parses as an unsigned 32-bit integer. The original text is kept, not the
                // parsed number. Example: "4096" is kept, while "-1" or "abc" leaves it empty.
                shmDriver.ForcedAddress = String.Empty;
                string strForcedAddress = cmpShm[instanceNr]["ForcedAddress"].Load();
                uint iForcedAddress;
                if (strForcedAddress != null && UInt32.TryParse(strForcedAddress, out iForcedAddress))
                {
                    shmDriver.ForcedAddress = strForcedAddress;
                    shmDriver.AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType.SHARED_MEMORY, "ForcedAddress", shmDriver.ForcedAddress);
                }

                shmDrivers.Add(shmDriver);

                instanceNr++;
            }

            return shmDrivers;
        }

        /// <summary>
        /// Updates/Creates a SHM driver instance at the gateway
        /// </summary>
        /// <param name="instanceNr">Number of the SHM driver instance to be created</param>
        /// <param name="shmDriver">SHM driver object containing its configuration data</param>
        internal void UpdateShmDriverInstance(int instanceNr, ShmDrv shmDriver)
        {
            ConfigComponent cmpShm = new ConfigComponent(_configHandler, "CmpBlkDrvShm");
            ConfigItem shm = cmpShm[instanceNr];
         
            // An empty or null name deletes BaseName. LoadShmDrivers then stops scanning at this
            // index, so higher instances are not read either.
            if (String.IsNullOrEmpty(shmDriver.Name))
            {
                shm["BaseName"].Delete();
            }
            else
            {
                shm["BaseName"].Save(shmDriver.Name);
            }
            
            ConfigItem forcedAddress = shm["ForcedAddress"];
            // An empty or null ForcedAddress deletes the entry, which LoadShmDrivers reads back as
            // the empty string.
            if (String.IsNullOrEmpty(shmDriver.ForcedAddress))
            {
                forcedAddress.Delete();
            }
            else
            {
                forcedAddress.Save(shmDriver.ForcedAddress);
            }
        }

        /// <summary>
        /// Deletes a driver instance, changes are written to gateway
        /// </summary>
        /// <param name="instanceNr"></param>
        internal void DeleteShmDriverInstance(int instanceNr)
        {
            ConfigComponent cmpShm = new ConfigComponent(_configHandler, "CmpBlkDrvShm");
            ConfigItem shm = cmpShm[instanceNr];

            // Removes both entries UpdateShmDriverInstance writes. With BaseName gone,
            // LoadShmDrivers ends its scan at this index.
            shm["BaseName"].Delete();
            shm["ForcedAddress"].Delete();
        }

        #endregion
    }
}
