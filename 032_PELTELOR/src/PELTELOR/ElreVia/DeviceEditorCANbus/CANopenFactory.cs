/*
 * Registers as an FDT service factory for CANopen. GetMatch accepts a device when any of its
 * connectors has the CAN or CANopen manager module type. GetSupportedProtocol and GetBusCategory
 * report a fixed bus category GUID, name and communication type. CreateFdtService wraps the given
 * device in a new CANopenFDTService.
 */
using System;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    [TypeGuid("{50BCE0DA-D285-4c28-A8C4-A2AD1087589F}")]
    public class CANopenFactory : IFdtServiceFactory
    {
        private  Guid _busCategory = new Guid("5ACF9421-8950-4d76-845D-0DBA019A4944");
        private  string _busCategoryName = "CANopen";
        private  string _communicationType = "required";


        public bool GetMatch(IDeviceObject device)
        {
            bool bEnable = false;
            if (device != null)
            {
                // The loop does not stop at the first match, but the result is the same: true if
                // any connector qualifies, and false for a null device or one with no connectors.
                foreach (IConnector conn in device.Connectors)
                {
                    if (conn.ModuleType == CANConstants.CAN_TYPE || conn.ModuleType == CANConstants.CANOPEN_MANAGER)
                    {
                        bEnable = true;
                    }
                }
            }
            return bEnable;
        }

        public Guid GetBusCategory
        {
	        get
            {
                return _busCategory;
            }
        }

	    public void GetSupportedProtocol(out Guid busCategory, out string busCategoryName, out string communicationType)
	    {
            busCategory = _busCategory;
            busCategoryName = _busCategoryName;
            communicationType = _communicationType;
	    }

        public IFdtComService CreateFdtService(IDeviceObject device)
        {
            return new CANopenFDTService(device);
        }
    }
}
