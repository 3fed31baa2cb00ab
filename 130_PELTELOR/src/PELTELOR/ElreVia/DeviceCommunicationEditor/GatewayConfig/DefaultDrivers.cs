using System;
using PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    public class DefaultDrivers
    {
        static private String s_etherX = "ether x";
        static private String s_sharedMemory = "BlkDrvShm";

        static public String EtherX { get { return s_etherX; } }
        static public String SharedMemory { get { return s_sharedMemory; } }

        /// <summary>
        /// Created once by the static constructor and shared by every user. The setter replaces it
        /// for all of them.
        /// </summary>
        static private UdpDrv s_etherXDriver = null;	// will be used to create an empty Gateway

        static internal UdpDrv EtherXDriver 			// will be used to create an empty Gateway
        {
            get { return s_etherXDriver; }
            set { s_etherXDriver = value; }
        }

        /// <summary>
        /// Runs before any member is first used, so EtherXDriver is set before anyone reads it.
        /// </summary>
        static DefaultDrivers()
        {
            s_etherXDriver = new UdpDrv();
            s_etherXDriver.Name = s_etherX;
        }
    }
}
