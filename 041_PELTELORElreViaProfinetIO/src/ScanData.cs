/*
 * Loads the PROFINET master configuration and its slave list for one project and master object,
 * and writes scanned values back into the device tree. The constructor fetches both through
 * ConfigController; ExistingSlaves reloads the slave list only when it is null. SaveData converts
 * a scanner row's parameters into a SlaveIdentification, filling gaps from master defaults and
 * free addresses, and stores it on the slave's connector. The static helpers read default station
 * names, parse scanner parameters and compare addresses.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.Config;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.DeviceEditorProfibus.Config;
using PELTELOR.ElreVia.ProfinetIO.Util;

namespace PELTELOR.ElreVia.ProfinetIO
{
	/// <summary>
	/// helper object to handle slave scan data
	/// </summary>
	internal class ScanData
	{
		int projectHandle;
		Guid masterGuid;
		MasterConfig masterConfig;
		PNIOConfig _PNConfig;
		List<SlaveConfig> existingSlaves;

		internal MasterConfig MasterConfig
		{
			get { return masterConfig; }
		}

		internal PNIOConfig PNConfig
		{
			get { return _PNConfig; }
		}

		/// <summary>
		/// ladet die vorhandenen slaves
		/// </summary>
		internal List<SlaveConfig> ExistingSlaves
		{
			get
			{
				// Reloads only when the list is null; a non-null list from the constructor is
				// reused until ReloadExistingSlaves is called.
				if (existingSlaves == null)
				{
					ReloadExistingSlaves();
				}
				return existingSlaves;
			}
			
		}

		/// <summary>
		/// Vorhandene Slaves neu laden
		/// </summary>
		internal void ReloadExistingSlaves()
		{		
			// If any link in this chain is null, the previous list is kept unchanged.
			if (ConfigController.GetInstance() != null)
			{
				ConfigManager cm = ConfigController.GetInstance().ConfigManager;
				if (cm != null)
				{
					IDeviceManager dm = ConfigController.GetInstance().DeviceManager;
					if (dm != null)
					{
						IDeviceManagerInfo master = dm.CreateInfo(projectHandle, masterGuid);
						if (master != null)
						{
							existingSlaves = cm.LoadSlaves(master);
						}
					}
				}
			}
		}

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="projectHandle"></param>
		/// <param name="rootGuid"></param>
		internal ScanData(int projectHandle, Guid rootGuid)
		{
			this.projectHandle = projectHandle;
			this.masterGuid = rootGuid;
			// Without a ConfigController or DeviceManager, PNConfig and MasterConfig stay null, so
			// IsIdentNrEnabled reports false.
			if (ConfigController.GetInstance() != null)
			{
				IDeviceManager dm = ConfigController.GetInstance().DeviceManager;
				if (dm != null)
				{
					ConfigManager cm = ConfigController.GetInstance().ConfigManager;
					IDeviceManagerInfo master = dm.CreateInfo(projectHandle, rootGuid);
					
					_PNConfig = cm.LoadUpdateConfig(master); 
					masterConfig = PNConfig.masterConfig;
					existingSlaves = PNConfig.slaveDevices;
				}
			}
		}

		/// <summary>
		/// retrieve default stationname based on device description
		/// </summary>
		/// <param name="devdesc"></param>
		/// <returns></returns>
		internal static string GetDefaultStationname(IDeviceDescription devdesc)
		{
			// Returns the station name of the first connector that has slave identification data,
			// which may itself be null; returns null when the description is null or no connector
			// has such data.
			if (devdesc != null)
			{	
				foreach (IConnector con in devdesc.Connectors)
				{
					SlaveIdentification ident = SlaveData.LoadSlaveIdentification(con);
					if (ident != null)
					{
						return ident.StationName;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// returns true, if scanning via device-name or identification number is possible
		/// </summary>
		internal bool IsIdentNrEnabled
		{
			get { return (masterConfig != null && masterConfig.ScanModuleIdentNrSupported); }
		}

		/// <summary>
		/// save scan data into devicetree
		/// </summary>
		/// <param name="paramslist"></param>
		/// <param name="device">the slave device</param>
		/// <param name="rootdevice">the master device</param>
		public bool SaveData(List<DeviceScanAdditionalParameters> paramslist, IDeviceObject device, IDeviceObject rootdevice)
		{
			// nothing todo in slave without connector
			if (device == null || device.Connectors.Count == 0)
			{
				return false;
			}

			// Subnet mask and gateway start as master defaults; values parsed from the scanner
			// parameters later replace them.
			SlaveIdentification ident = new SlaveIdentification();            
			// update an existing slave in the config (to get its IPConfig)
			// there we should do a new detection and add a new slave if necessary
			ConfigManager cm = null;            
            // The config manager is only obtained when a root device is given, so a call without
            // one ends with false.
            if (rootdevice != null)
            {
            	if (ConfigController.GetInstance() != null)
            	{
            	cm = ConfigController.GetInstance().ConfigManager;                
            	Guid guid = device.MetaObject.ObjectGuid;
            	IDeviceManagerInfo masterinfo = cm.DeviceManager.CreateInfo(rootdevice);
                MasterConfig mc = cm.LoadMasterConfig(masterinfo);
                if(mc != null)
                {
            	ident.SubnetMask = mc.DefaultSlaveSubnetMask;
            	ident.DefaultGateway = mc.DefaultSlaveGateway;
                }
            	}
            }

			if (cm != null)
			{				
				// set identification data and iniz other values
				IDeviceManagerInfo deviceinfo = cm.DeviceManager.CreateInfo(device);
				// Only the first used slave child connector (type 81) receives the data; the
				// method returns right after writing it.
				IList<IConnector> connectors = deviceinfo.FindConnectors(81, ConnectorRole.Child);
				if (connectors.Count > 0)
				{
					foreach (IConnector conn in connectors)
					{
                       if (ConfigManager.CheckChildConnectorUsed(conn))
						{	// mark device as imported from scanner so the iinitialization will not set it back to the default value
							// Marked before the write so later initialization keeps the scanned
							// values instead of resetting them to defaults.
							DeviceInitStatus.MarkInitialized(device.MetaObject);
                            // initialize slaveconfig
                            InitSlaveData(ident, paramslist);
                            // check if the slave ip 
                            if (!IPTool.CheckValid(ident.IPAddress))
                            {                            	
                            	byte[] nip = null;
                            	Guid guid = device.MetaObject.ObjectGuid;   
                            	if (cm != null)
                            	{
                            		// If no unused address is found, the parsed address is written
                            		// unchanged.
                            		if (cm.TryGetUnusedIP(masterConfig, existingSlaves, guid, out nip))
                            		{
                            			ident.IPAddress = nip;
                            		}
                            	}
                            	else
                            	{                            		                            		
                            		ident.IPAddress = new byte[4];
                            	}
                            }
                            // write SlaveConfig
                            SlaveData.UpdateSlaveIdentification(conn, ident); 
                            
						    return true;
						}
				   }
				}
				// A device with no used type 81 connector but a type 82 child connector counts as
				// handled even though nothing is written.
				IList<IConnector> mast = deviceinfo.FindConnectors(82, ConnectorRole.Child);
				if (mast.Count > 0)
				{
				    return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only parameter IDs 10 to 13 are used and others are ignored; a later parameter with the
		/// same ID overwrites an earlier one. A value that fails to convert becomes an all-zero
		/// array of the expected length.
		/// </summary>
		internal static void InitSlaveData(SlaveIdentification idConfig, List<DeviceScanAdditionalParameters> paramslist)
		{
			foreach (DeviceScanAdditionalParameters par in paramslist)
			{
				// 0=AdditionalParamNamesStation, 1=AdditionalParamNamesMac, 2=AdditionalParamNamesIP, 3=AdditionalParamNamesSubnetMask
				long id = par.lParameterID;
				if (id <= 13 && id >= 10)
				{
					switch (id - 10)
					{
						case 0:
							idConfig.StationName = par.stValue;
							break;
						case 1:
							// MAC
							try
							{
								idConfig.Mac = Util.FormatUtil.ConvertMACAddressToArray(par.stValue, 6);
							}
							catch
							{
								idConfig.Mac = new byte[6];
							}
							break;
						case 2:
							try
							{
								byte[] ip = ConverterHelper.ConvertStringToArray(par.stValue, 4);
								idConfig.IPAddress = ip;
							}
							catch
							{
								idConfig.IPAddress = new byte[4];
							}
							break;
						case 3:
							try
							{
							byte[] subnet = ConverterHelper.ConvertStringToArray(par.stValue, 4);
							idConfig.SubnetMask = subnet;
							}
							catch
							{
								idConfig.SubnetMask = new byte[4];
							}
							break;
					}
				}
			}
		}

		internal bool CheckMatchIPConfig(SlaveIdentification ipConfig)
		{
			uint masterIP = IPTool.ConvertIPBytes(MasterConfig.IPAddress);
			uint masterMask = IPTool.ConvertIPBytes(MasterConfig.DefaultSlaveSubnetMask);
			uint netMaster = masterIP & masterMask;

			uint IP = IPTool.ConvertIPBytes(ipConfig.IPAddress);
			uint Mask = IPTool.ConvertIPBytes(ipConfig.SubnetMask);
			uint net = IP & Mask;

			return (IP != 0 && netMaster == net);
		}

		/// <summary>
		/// Both arrays must be non-null; arrays of different lengths are unequal, otherwise bytes
		/// are compared one by one.
		/// </summary>
		internal static bool IsEqual(byte[] bytes, byte[] otherBytes)
		{
			if (bytes.Length != otherBytes.Length)
			{
				return false;
			}

			for (int i = 0; i < bytes.Length; i++)
			{
				if (bytes[i] != otherBytes[i])
				{
					return false;
				}
			}

			return true;
		}
	}
}
