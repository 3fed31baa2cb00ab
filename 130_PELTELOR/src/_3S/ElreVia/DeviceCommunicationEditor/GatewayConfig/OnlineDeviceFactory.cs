using System;
using System.Net.NetworkInformation;
using System.Net;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    class OnlineDeviceFactory
    {
        /// <summary>
        /// create an online device to determine wether the gateway is there or not
        /// </summary>
        /// <param name="gwNode"></param>
        /// <returns></returns>
        [Obsolete("Use GatewayController.GetOnlineGateway() instead!")]
        public static IOnlineDevice5 GetGatewayOnlineDevice(GatewayNetworkNode gwNode)
        {
            try
            {
                //local udp port
                ushort port = 11743;

                IDeviceAddress addr = gwNode.Gateway.Driver.CreateDeviceAddress();

                //the known ip of the target device (can't be null)
                IPAddress ipGateway = null;
                // For "localhost" or an unparsable parameter, ipGateway stays null and every
                // adapter address becomes eligible below.
                try
                {
                    string deviceIp = gwNode.Gateway.DriverParameters[0] as string;

                    if (deviceIp != "localhost")
                        ipGateway = IPAddress.Parse(deviceIp);
                }
                catch{}

                //create parameters
                byte[] byIpMask = new byte[4]; //if all available
                string stTargetId = "0001";

                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        //if to connect to loopback
                        if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback &&
                            object.Equals(ipGateway, IPAddress.Loopback))
                        {
                            addr.SetAddress(stTargetId.ToUpperInvariant());
                            return (IOnlineDevice5) SystemInstances.OnlineMgr.CreateOnlineDevice(gwNode.Gateway.Name, addr);
                        }

                        //search all unicast addresses (ip adds)
                        UnicastIPAddressInformationCollection ipAdds = adapter.GetIPProperties().UnicastAddresses;
                        if (ipAdds.Count > 0)
                        {
                            //search for ipv4 adds with known ips
                            foreach (UnicastIPAddressInformation ipAddInfo in ipAdds)
                            {
                                // A known gateway IP limits the scan to the adapter address equal
                                // to it.
                                if ((ipGateway == null) || (ipGateway.Equals(ipAddInfo.Address)))
                                {
                                    //data for serach packet
                                    byIpMask = ipAddInfo.IPv4Mask.GetAddressBytes();

                                    //search only for devices with correct ip adds
                                    if ((byIpMask[0] != 0) || (byIpMask[1] != 0) ||  (byIpMask[2] != 0) || (byIpMask[3] != 0))
                                    {
                                        //search for gateway
                                        CommunicationPage commPage = CommPageHelper.GetComPage(); 

                                        // While another scan runs, this address is skipped and the
                                        // next one tried.
                                        if(commPage != null && gwNode != null && !commPage.IsScanInProgress(null))
                                        {
                                            //create parameters for search telegram
                                            gwNode.ResolverInfo = new NodeResolverInfo(ipAddInfo.Address, //ip
                                                                                       port, //local port
                                                                                       BlockDriverType.TCP, //driver type
                                                                                       BlockDriverFlags.NONE, //flags
                                                                                       string.Empty,
                                                                                       null, //reserved
                                                                                       false); //bIsSerial

                                            //synchronous search
                                            addr = commPage.ScanForGatewayByIpAddressSyncronously(null);

                                            // The address found by the scan replaces the one
                                            // created above.
                                            return (IOnlineDevice5) SystemInstances.OnlineMgr.CreateOnlineDevice(gwNode.Gateway.Name, addr);
                                        }
                                    }
                                }
                            }// END foreach
                        }
                    }
                }//END foreach
            }
            catch{}

            return null;
        }

        /// <summary>
        /// convert ip byte array to uint
        /// </summary>
        /// <param name="byIP">the ip address</param>
        /// <returns>uint version of the ip add</returns>
        private static uint ConvertIPtoUINT(byte[] byIP)
        {
            // Byte 0 is the most significant, e.g. {192,168,1,10} gives 0xC0A8010A = 3232235786.
            // The array needs at least four bytes.
            uint nIP = 0;
            for (int i = 0; i < 4; i++)
            {
                nIP = (uint)(nIP + ((ulong)byIP[3 - i] << (i * 8)));
            }
            return nIP;
        }
    }
}
