/*
 * Plain data holder for an NMT request. Its service type has no initializer, so it stays 0 unless
 * set.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	public class CANopenNMTService
    {
        public byte byServiceType;
        public byte byNodeId;
        public CANopenNMTTypes nmtType;
	}
}
