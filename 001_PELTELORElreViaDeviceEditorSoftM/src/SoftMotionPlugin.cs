/*
 * Factory for connector editors. Child connectors whose module type is one of twelve SoftMotion
 * module types get a SoftMotionEditor for that type, and anything else is declined. GetMatch and
 * Create test the same set of types, so a connector that scores a match always gets an editor. The
 * enum lists three connection states for a device.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor; 

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    // A factory, because an additional instance could be created for slots.
    [TypeGuid("{B58CDD58-C0B7-4530-BC80-F16A7E7E73B6}")]  
    public class DeviceSMEditorFactory : IConnectorEditorFactory
    {
        #region IConnectorEditorFactory Members

        public int GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            // Scores 100 for a matching child connector and -1 for any other role or module type.
            int iModuleType = connector.ModuleType;

            // Connectors with any role other than Child never match, whatever their module type.
            if (connector.ConnectorRole == ConnectorRole.Child)    // Only SM Drives or Encoders
            {
                if (iModuleType == SMConstants.SM_DRIVE_GENERAL ||
                    iModuleType == SMConstants.SM_DRIVE_POSCONTROL ||
                    iModuleType == SMConstants.SM_DRIVE_CAN ||
                    iModuleType == SMConstants.SM_DRIVE_ETHERCAT ||
                    iModuleType == SMConstants.SM_DRIVE_SPECIFIC ||
                    iModuleType == SMConstants.SM_ENCODER ||
                    iModuleType == SMConstants.SM_ENCODER_FIX ||
                    iModuleType == SMConstants.SM_ENCODER_CAN ||
                    iModuleType == SMConstants.SM_ENCODER_ETHERCAT ||
                    iModuleType == SMConstants.SML_DRIVE_CAN ||
                    iModuleType == SMConstants.SML_DRIVE_ETHERCAT || 
                    iModuleType == SMConstants.SM_DRIVE_LOGIC)
                    return 100;
            }

            return -1;
        }

        /// <summary>
        /// Only the module type is passed on to the editor. Null is returned for any connector that
        /// GetMatch scores -1.
        /// </summary>
        public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
            int iModuleType = connector.ModuleType;
            IConnectorEditor ce = null;

            if (connector.ConnectorRole == ConnectorRole.Child)
            {
                if (iModuleType == SMConstants.SM_DRIVE_GENERAL ||
                    iModuleType == SMConstants.SM_DRIVE_CAN ||
                    iModuleType == SMConstants.SM_DRIVE_ETHERCAT ||
                    iModuleType == SMConstants.SM_DRIVE_POSCONTROL ||
                    iModuleType == SMConstants.SM_DRIVE_SPECIFIC ||
                    iModuleType == SMConstants.SM_ENCODER ||
                    iModuleType == SMConstants.SM_ENCODER_FIX ||
                    iModuleType == SMConstants.SM_ENCODER_CAN ||
                    iModuleType == SMConstants.SM_ENCODER_ETHERCAT ||
                    iModuleType == SMConstants.SML_DRIVE_CAN ||
                    iModuleType == SMConstants.SML_DRIVE_ETHERCAT ||
                    iModuleType == SMConstants.SM_DRIVE_LOGIC)
                    ce = new SoftMotionEditor(iModuleType);
            }
            return ce;
        }

        #endregion
    }

    public enum DeviceConnectionState
    {
        UNKNOWN = 0,        // Device connection state is unknown or could not be determined
        CONNECTED = 1,      // Device is connected to ElreVia
        NOT_CONNECTED = 2,  // Device is not connected to ElreVia
    }
}
