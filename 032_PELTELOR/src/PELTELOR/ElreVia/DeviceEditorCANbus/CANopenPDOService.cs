/*
 * Plain data holder for a PDO request; the service type defaults to 3 and the data buffer holds
 * eight bytes.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	public class CANopenPDOService
    {
        public byte byServiceType = 3;
        public byte byNodeId;
        public ushort uiPdoId;
        public CANopenPDOCommands pdoCommand;
        public byte[] byData = new byte[8];
    }
}
