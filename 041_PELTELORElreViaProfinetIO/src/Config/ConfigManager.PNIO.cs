using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PNIOModuleTypeIds = PELTELOR.ElreVia.ProfinetIO.ModuleTypeIds;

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
	}
}
