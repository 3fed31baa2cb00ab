/*
 * Picks and builds the DP connector editor for a connector. GetMatch reports 100 for a DP master
 * in the master role, for a DP slave in the slave role without a dtmProgID attribute, or for a DP
 * module slave in the slave role. It returns -1 otherwise, including when either argument is null.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	[TypeGuidAttribute("{944A663A-F2C9-403b-A360-72C0514A8F2D}")]
	public class DeviceProfiBusDPEditorFactory : IConnectorEditorFactory
	{
		public int GetMatch(IDeviceObject deviceObject, IConnector connector)
		{
			if ( deviceObject != null && connector != null )
			{
				if (connector.ConnectorRole == ConnectorRole.Master && connector.ModuleType == ModuleTypeIds.DpMaster)
					return 100;
                if (connector.ConnectorRole == ConnectorRole.Slave)
				{
					if (connector.ModuleType == ModuleTypeIds.DpSlave && deviceObject.Attributes["dtmProgID"] == null)
						return 100;
					if (connector.ModuleType == ModuleTypeIds.DpModuleSlave)
						return 100;
				}
			}

			return -1;
		}

		public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
		{			
            // Create tests role and module type only, without the dtmProgID check, and returns
            // null for any other connector.
            if (connector.ConnectorRole == ConnectorRole.Master && connector.ModuleType == ModuleTypeIds.DpMaster)
                return new DPMasterConnectorEditor(deviceObject, connector, paramFilter);
            if (connector.ConnectorRole == ConnectorRole.Slave && connector.ModuleType == ModuleTypeIds.DpSlave)
                return new DPSlaveConnectorEditor(deviceObject, connector, paramFilter);
            if (connector.ConnectorRole == ConnectorRole.Slave && connector.ModuleType == ModuleTypeIds.DpModuleSlave)
                return new DPModuleConnectorEditor(deviceObject, connector, paramFilter);
			return null;
		}

	}
}
