/*
 * Plain data holder for an SDO transfer on an object index and subindex. It has fields for
 * splitting the data into packets by offset and size. The service type defaults to 2, and byData
 * starts as null.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	public class CANopenSDOService
    {
        public byte byServiceType = 2;
        public byte byNodeId;
        public ushort uiSdoTransmitId;
        public ushort uiSdoReceiveId;
        public CANopenSDOCommands sdoCommand;
        public ushort uiIndex;
        public byte bySubIndex;
        public ushort uiCompleteDataSize;
        public ushort uiPacketOffset;
        public byte byPacketSize;
        public byte[] byData;
    }
}
