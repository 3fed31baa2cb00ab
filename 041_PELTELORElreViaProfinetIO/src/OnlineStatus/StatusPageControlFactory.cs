/*
 * Decides which connectors get the Profinet status page and creates it. GetMatch accepts
 * master-role connectors of slot module, module or submodule type that also pass CheckPNIO2Config.
 * GetAddtionalControl builds a StatusPageControl, registers it and ties Unregister to its Disposed
 * event.
 */
using System;

using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineStatus
{
	[TypeGuid("{1D64F419-0287-4a70-863E-62CE33DC3242}")]
	class StatusPageControlFactory : IStatusPageAdditionalControlFactory
	{
        public bool GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            return ((connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_SLOT_MODULE && connector.ConnectorRole == ConnectorRole.DeviceConnectorMaster) ||
                    (connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_MODULE && connector.ConnectorRole == ConnectorRole.DeviceConnectorMaster) ||
                    (connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_SUB_MODULE && connector.ConnectorRole == ConnectorRole.DeviceConnectorMaster))
                    && ElreVia.ProfinetIO.Config.ConfigManager.CheckPNIO2Config(connector);
        }

		public IStatusPageAdditionalControl GetAddtionalControl(IDeviceObject deviceObject, IConnector connector)
		{
            StatusPageControl statusControl = new StatusPageControl(deviceObject, connector);
            // An exception from Register is swallowed and the control is still returned; in that
            // case the Disposed hook below is never attached, so Unregister does not run.
            try
            {
                statusControl.Register(deviceObject);
                statusControl.Disposed += delegate(object sender, EventArgs e) { statusControl.Unregister(); };
            }
            catch (Exception)
            {
            }
            
			return statusControl;
		}
    }
}
