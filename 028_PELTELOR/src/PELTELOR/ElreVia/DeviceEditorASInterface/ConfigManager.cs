using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorASInterface
{
	/// <summary>
	/// The AS-i slaves of a master in the project: reads their AS-i data, adds scanned slaves as slave devices
	/// below the master and writes a scanned slave's data into its device.
	/// </summary>
	internal static class ConfigManager
	{
		private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");

		/// <summary>The id of the generic AS-i slave, whose profile codes are set from the scan.</summary>
		private const string DEFAULT_SLAVE_ID = "0000 0131";

		internal static string GetDefaultDeviceID(IDeviceObject rootDevice)
		{
			return DEFAULT_SLAVE_ID;
		}

		/// <summary>The AS-i data of the slave devices directly below the master device.</summary>
		internal static List<SlaveConfig> LoadExistingSlaves(IDeviceObject rootDevice)
		{
			List<SlaveConfig> slaves = new List<SlaveConfig>();
			IMetaObject master = rootDevice.MetaObject;
			master = SystemInstances.ObjectMgr.GetObjectToRead(master.ProjectHandle, master.ObjectGuid);
			foreach (Guid guid in master.SubObjectGuids)
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(master.ProjectHandle, guid);
				if (!typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
				{
					continue;
				}
				IDeviceObject device = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(master.ProjectHandle, guid).Object;
				IConnector connector = GetSlaveConnector(device.Connectors);
				if (connector != null)
				{
					SlaveConfig slave = new SlaveConfig();
					slave.LoadAsiData(connector);
					slave.ObjectGuid = guid;
					slaves.Add(slave);
				}
			}
			return slaves;
		}

		/// <summary>
		/// Adds the slaves below the master: a slave at an address a slave device of the master already has
		/// is written into that device, another one becomes a new device (the description whose slave profile
		/// is equal, else the generic slave). False where no description was found for a slave.
		/// </summary>
		internal static bool AddDevices(int nProjectHandle, Guid masterGuid, List<SlaveConfig> slaves)
		{
			IDeviceObject master = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, masterGuid).Object;
			Dictionary<byte, SlaveConfig> existing = new Dictionary<byte, SlaveConfig>();
			foreach (SlaveConfig slave in LoadExistingSlaves(master))
			{
				existing[slave.Address] = slave;
			}

			foreach (SlaveConfig slave in slaves)
			{
				Guid device;
				if (existing.ContainsKey(slave.Address))
				{
					device = existing[slave.Address].ObjectGuid;
				}
				else
				{
					IDeviceDescription description = FindDescription(master, slave);
					if (description == null)
					{
						return false;
					}
					device = AddDevice(nProjectHandle, masterGuid, description.DeviceIdentification, Strings.DefaultASiSlaveName + "_" + ASiAddressParser.Format(slave.Address));
				}
				UpdateSlave(nProjectHandle, device, slave);
			}
			return true;
		}

		/// <summary>Writes the slave's AS-i data into the slave connector of the device.</summary>
		internal static void UpdateSlave(int nProjectHandle, Guid deviceGuid, SlaveConfig config)
		{
			IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, deviceGuid);
			bool bDone = false;
			try
			{
				IConnector connector = GetSlaveConnector(((IDeviceObject)mo.Object).Connectors);
				if (connector != null)
				{
					config.SaveAsiData(connector);
					config.ObjectGuid = deviceGuid;
				}
				bDone = true;
			}
			finally
			{
				SystemInstances.ObjectMgr.SetObject(mo, bDone, null);
			}
		}

		private static IConnector GetSlaveConnector(System.Collections.IEnumerable connectors)
		{
			foreach (IConnector connector in connectors)
			{
				if (connector.ModuleType == ASiModuleType.SLAVE && connector.ConnectorRole == ConnectorRole.Child)
				{
					return connector;
				}
			}
			return null;
		}

		private static IDeviceDescription FindDescription(IDeviceObject master, SlaveConfig slave)
		{
			IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
			IDeviceDescription generic = null;
			foreach (IDeviceDescription description in repository.GetAllDevices())
			{
				if (description.DeviceIdentification.Type != ASiModuleType.SLAVE)
				{
					continue;
				}
				if (description.DeviceIdentification.Id == GetDefaultDeviceID(master))
				{
					generic = description;
					continue;
				}
				IConnector connector = GetSlaveConnector(description.Connectors);
				if (connector != null)
				{
					SlaveConfig profile = new SlaveConfig();
					profile.LoadAsiData(connector);
					if (profile.IsProfileEqual(slave))
					{
						return description;
					}
				}
			}
			return generic;
		}

		private static Guid AddDevice(int nProjectHandle, Guid parentGuid, IDeviceIdentification identification, string stName)
		{
			((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
				nProjectHandle.ToString(CultureInfo.InvariantCulture), parentGuid.ToString(), "-1",
				identification.Type.ToString(CultureInfo.InvariantCulture), identification.Id, identification.Version, stName);
			Guid[] children = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, parentGuid).SubObjectGuids;
			return SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle, stName).First(guid => children.Contains(guid));
		}
	}
}
