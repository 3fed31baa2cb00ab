using System;
using System.Collections.Generic;
using OEMFDTContainer.Runtime;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>A communication DTM of the project that a device can be connected through: its device, DTM and channels (with their protocols).</summary>
    public class CommDtmInfo
    {
        public CommDtmInfo(Guid objectGuid, string stDeviceName, string stDtmName, string stVendor, string stVersion)
        {
            ObjectGuid = objectGuid;
            DeviceName = stDeviceName;
            DtmName = stDtmName;
            Vendor = stVendor;
            Version = stVersion;
            Channels = new Dictionary<string, BusProtocolInfo[]>();
        }

        public Guid ObjectGuid { get; private set; }

        public string DeviceName { get; private set; }

        public string DtmName { get; private set; }

        public string Vendor { get; private set; }

        public string Version { get; private set; }

        public Dictionary<string, BusProtocolInfo[]> Channels { get; private set; }
    }
}
