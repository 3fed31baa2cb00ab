// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: a device type that a DTM of the catalogue
// handles, the protocols it needs or supports, its identifications, icons and FDT XML.
using System;
using System.Collections.Generic;

namespace OEMFDTContainer.Runtime.DTMCatalogData
{
    public class DeviceTypeInfo
    {
        public DeviceTypeInfo(string stDtmProgId, string stName, DTMType type, ProtocolInfo[] requiredProtocols, ProtocolInfo[] supportedProtocols)
        {
            DTMProgID = stDtmProgId;
            Name = stName;
            DTMType = type;
            RequiredProtocols = requiredProtocols;
            SupportedProtocols = supportedProtocols;
            Type = new DTMTypeInfo(type.ToString());
            ID = string.Empty;
            FDTXml = string.Empty;
            DeviceIcon = string.Empty;
            DeviceBitmaps = new Dictionary<DTMDeviceState, string>();
            foreach (DTMDeviceState state in Enum.GetValues(typeof(DTMDeviceState)))
                DeviceBitmaps[state] = string.Empty;
        }

        /// <summary>The ProgID of the DTM that handles the device type.</summary>
        public string DTMProgID { get; private set; }

        public string Name { get; private set; }

        public DTMType DTMType { get; private set; }

        public ProtocolInfo[] RequiredProtocols { get; private set; }

        public ProtocolInfo[] SupportedProtocols { get; private set; }

        /// <summary>The kind of DTM as the FDT XML names it ("device", "communication", ...).</summary>
        public DTMTypeInfo Type { get; private set; }

        /// <summary>The id of the device type within its DTM.</summary>
        public string ID { get; set; }

        /// <summary>The device type's part of the DTM's FDT XML (its deviceTypeInformation), empty where it has none.</summary>
        public string FDTXml { get; set; }

        /// <summary>The path of the device's icon, empty where there is none.</summary>
        public string DeviceIcon { get; set; }

        /// <summary>The paths of the device's images by device state (empty where there is none).</summary>
        public Dictionary<DTMDeviceState, string> DeviceBitmaps { get; private set; }

        /// <summary>The identifications of the devices of the type the DTM names (null where it names none).</summary>
        public DeviceIdentificationInfo[] CatalogDeviceIdentifications { get; set; }
    }

    public class DTMTypeInfo
    {
        public DTMTypeInfo(string stType)
        {
            Type = stType;
        }

        public string Type { get; private set; }
    }

    /// <summary>A device identification of the DTM catalogue: its FDT XML and revisions.</summary>
    public class DeviceIdentificationInfo
    {
        public DeviceIdentificationInfo(string stFdtXml, string stSoftwareRevision, string stHardwareRevision)
        {
            FDTXML = stFdtXml;
            SoftwareRevision = new SemanticInfo(stSoftwareRevision);
            HardwareRevision = new SemanticInfo(stHardwareRevision);
        }

        public string FDTXML { get; private set; }

        public SemanticInfo SoftwareRevision { get; private set; }

        public SemanticInfo HardwareRevision { get; private set; }
    }

    public class SemanticInfo
    {
        public SemanticInfo(string stValue)
        {
            Value = stValue;
        }

        public string Value { get; private set; }
    }

    public class ProtocolInfo
    {
        public ProtocolInfo(string stProtocolId, string stName)
        {
            ProtocolID = stProtocolId;
            Name = stName;
        }

        public string ProtocolID { get; private set; }

        public string Name { get; private set; }
    }
}
