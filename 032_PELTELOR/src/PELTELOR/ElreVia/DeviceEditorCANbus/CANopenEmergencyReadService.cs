/*
 * Plain data holder for a CANopen emergency read: node, error code, error register and five
 * manufacturer-specific bytes.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	public class CANopenEmergencyReadService
    {
        public byte byServiceType = 1;
        public byte byNodeId;
        public ushort uiEmergencyErrorCode;
        public byte byErrorRegister;
        public byte[] abyManufacturerSpecificErrorCode = new byte[5];
	}
}
