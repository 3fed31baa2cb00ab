/*
 * Offers the AdditionalDtmParameter control for remote-device connectors. GetMatch returns a
 * priority of 200 for REMOTE_DEVICE connectors and -1 for any other connector. It also returns -1
 * when the device attribute ignoreDtmProcessChannels reads "true" in any letter case.
 * GetAdditionalControl then builds the control for the given connector and editor frame.
 */
using System;
using PELTELOR.ElreVia.FdtIntegration;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    [TypeGuid("{33FF6657-F0D3-4fc9-AEEF-6942F02D1090}")]
    public class CanOpenAdditionalDtmControlFactory : IFdtAdditionalControlFactory
    {
        public int GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            if (connector.ModuleType == CANConstants.REMOTE_DEVICE)
            {
                // A missing attribute comes back as null and counts as not set, so the connector
                // still gets priority 200.
                string strVal = deviceObject.Attributes["ignoreDtmProcessChannels"];
                if (strVal != null && strVal.ToUpperInvariant() == "TRUE")
                    return -1;
                return 200;
            }
            return -1;
        }

        public IFdtAdditionalControl GetAdditionalControl(IConnector connector, IConnectorEditorFrame connEditorFrame)
        {
            return new PELTELOR.ElreVia.DeviceEditorCANbus.Controls.AdditionalDtmParameter(connector, connEditorFrame);
        }
    }
}
