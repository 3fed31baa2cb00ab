using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.Util;
using PNIOModuleTypeIds = PELTELOR.ElreVia.ProfinetIO.ModuleTypeIds;
using ParameterSetAdapter = PELTELOR.ElreVia.DeviceEditorProfibus.Util.ParameterSetAdapter;
using StructParameter = PELTELOR.ElreVia.DeviceEditorProfibus.Util.StructParameter;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
	/// <summary>The PROFINET IO part of the configuration manager.</summary>
	partial class ConfigManager
	{
		/// <summary>
		/// The controller connector a PROFINET IO device (or module) hangs below: the parent connector of
		/// the PNIOMaster type of the nearest device above it; null where there is none.
		/// </summary>
		internal IConnector GetPNMasterConnector(IConnector childConnector)
		{
			IDeviceObject device = childConnector == null ? null : childConnector.GetDeviceObject();
			while (device != null)
			{
				IMetaObject meta = ((IObject)device).MetaObject;
				if (meta.ParentObjectGuid == Guid.Empty)
					return null;
				device = SystemInstances.ObjectMgr.GetObjectToRead(meta.ProjectHandle, meta.ParentObjectGuid).Object as IDeviceObject;
				if (device == null)
					return null;
				foreach (IConnector connector in device.Connectors)
				{
					if (connector.ConnectorRole == ConnectorRole.Parent && connector.ModuleType == PNIOModuleTypeIds.PNIOMaster)
						return connector;
				}
			}
			return null;
		}
		internal IDeviceManager DeviceManager
		{
			get { return (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName); }
		}

		private static IConnector FindConnector(IDeviceManagerInfo info, int nModuleType, ConnectorRole role)
		{
			if (info == null || !info.IsDevice)
				return null;
			IList<IConnector> connectors = info.FindConnectors(nModuleType, role);
			return connectors.Count > 0 ? connectors[0] : null;
		}

		/// <summary>
		/// The controller's configuration: its address and subnet mask (from its identification) and the
		/// addresses of its network it gives its stations (all but the network's first and last); null
		/// where the object is no PROFINET IO controller.
		/// </summary>
		internal MasterConfig LoadMasterConfig(IDeviceManagerInfo masterinfo)
		{
			IConnector connector = FindConnector(masterinfo, PNIOModuleTypeIds.PNIOMaster, ConnectorRole.Parent);
			SlaveIdentification ident = SlaveData.LoadSlaveIdentification(connector);
			if (ident == null || ident.IPAddress == null || ident.SubnetMask == null)
				return null;
			MasterConfig config = new MasterConfig();
			config.IPAddress = ident.IPAddress;
			config.DefaultSlaveSubnetMask = ident.SubnetMask;
			uint ip = IPTool.ConvertIPBytes(ident.IPAddress), mask = IPTool.ConvertIPBytes(ident.SubnetMask);
			config.FirstIPAddress = IPTool.ConvertIPNumber((ip & mask) + 1);
			config.LastIPAddress = IPTool.ConvertIPNumber((ip | ~mask) - 1);
			return config;
		}

		/// <summary>The controller's configuration with the stations below it.</summary>
		internal PNIOConfig LoadUpdateConfig(IDeviceManagerInfo master)
		{
			PNIOConfig config = new PNIOConfig();
			config.masterConfig = LoadMasterConfig(master);
			config.slaveDevices = LoadSlaves(master);
			return config;
		}

		/// <summary>The stations plugged below the controller.</summary>
		internal List<SlaveConfig> LoadSlaves(IDeviceManagerInfo master)
		{
			List<SlaveConfig> slaves = new List<SlaveConfig>();
			IConnector connector = FindConnector(master, PNIOModuleTypeIds.PNIOMaster, ConnectorRole.Parent);
			if (connector == null)
				return slaves;
			foreach (IDeviceManagerInfo info in DeviceManager.GetChildDevices(connector))
			{
				SlaveConfig slave = LoadSlaveConfig(info);
				if (slave != null)
					slaves.Add(slave);
			}
			return slaves;
		}

		/// <summary>
		/// A station: its identification, vendor and device id (of its description's id, as the scan
		/// makes it), ident number and modules; null where the object is no PROFINET IO device.
		/// </summary>
		internal SlaveConfig LoadSlaveConfig(IDeviceManagerInfo info)
		{
			IConnector connector = FindConnector(info, PNIOModuleTypeIds.PNIOSlave, ConnectorRole.Child);
			SlaveIdentification ident = SlaveData.LoadSlaveIdentification(connector);
			if (ident == null)
				return null;
			SlaveConfig slave = new SlaveConfig();
			slave.guid = info.ObjectGuid;
			slave.slaveCom = ident;
			string[] ids = ((IDeviceObject)info.Object).DeviceIdentification.Id.Split('_');
			if (ids.Length == 2)
			{
				int.TryParse(ids[0].Replace("0x", string.Empty), System.Globalization.NumberStyles.HexNumber, null, out slave.slaveParams.vendorID);
				int.TryParse(ids[1].Replace("0x", string.Empty), System.Globalization.NumberStyles.HexNumber, null, out slave.slaveParams.deviceID);
			}
			slave.module.identNr = ReadIdentNr(connector);
			foreach (IConnector child in ((IDeviceObject)info.Object).Connectors)
			{
				if (child.ConnectorRole != ConnectorRole.Parent)
					continue;
				foreach (IDeviceManagerInfo moduleInfo in DeviceManager.GetChildDevices(child))
				{
					ModuleConfig module = LoadModule(moduleInfo);
					if (module != null)
						slave.moduleDevices.Add(module);
				}
			}
			return slave;
		}

		/// <summary>A module of a station; null where the object is no PROFINET IO module.</summary>
		internal ModuleConfig LoadModule(IDeviceManagerInfo info)
		{
			IConnector connector = FindConnector(info, PNIOModuleTypeIds.PNIOModule, ConnectorRole.Child);
			if (connector == null)
				return null;
			ModuleConfig module = new ModuleConfig();
			module.guid = info.ObjectGuid;
			module.module.identNr = ReadIdentNr(connector);
			return module;
		}

		private static uint ReadIdentNr(IConnector connector)
		{
			IParameterSet2 paramSet = connector.HostParameterSet as IParameterSet2;
			StructParameter parameters = paramSet == null ? null : new ParameterSetAdapter(paramSet).ReadStruct(PELTELOR.ElreVia.ProfinetIO.Parameters.ModuleParameters.Id);
			return parameters != null && parameters.Exists ? (uint)parameters.ReadNumber<uint>("ModuleIdentNumber") : 0;
		}

		/// <summary>An address of the controller's range that neither the controller nor another station has.</summary>
		internal bool TryGetUnusedIP(MasterConfig masterConfig, List<SlaveConfig> slaves, Guid guid, out byte[] ip)
		{
			ip = null;
			if (masterConfig == null)
				return false;
			List<byte[]> used = new List<byte[]>();
			used.Add(masterConfig.IPAddress);
			if (slaves != null)
			{
				foreach (SlaveConfig slave in slaves)
				{
					if (slave.guid != guid)
						used.Add(slave.slaveCom.IPAddress);
				}
			}
			return IPTool.TryGetUnusedIP(masterConfig.FirstIPAddress, masterConfig.LastIPAddress, used, out ip);
		}

		/// <summary>Writes the identification into the station's parameters and stores the station.</summary>
		internal void InitSlaveIdentification(int nProjectHandle, Guid guid, SlaveIdentification ident)
		{
			IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guid);
			try
			{
				foreach (IConnector connector in ((IDeviceObject)meta.Object).Connectors)
				{
					if (connector.ModuleType == PNIOModuleTypeIds.PNIOSlave && connector.ConnectorRole == ConnectorRole.Child)
					{
						SlaveData.UpdateSlaveIdentification(connector, ident);
						break;
					}
				}
			}
			finally
			{
				SystemInstances.ObjectMgr.SetObject(meta, true, null);
			}
		}
	}
}
