/*
 * Plain data holder for subscribing to one node's emergency messages. It holds a service type
 * (default 1), a node id and the emergency CAN identifier.
 */
using PELTELOR.ElreVia.Utilities;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using PELTELOR.ElreVia.FdtCommunicationManager;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	public class CANopenEmergencySubscribeService
    {
        public byte byServiceType = 1;
        public byte byNodeId;
        public ushort uiEmcyCANId;
	}
}
