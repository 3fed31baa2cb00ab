// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: an entry of the DTM catalogue (one
// installed DTM: ProgID, name, vendor, version and the device types it handles).
namespace OEMFDTContainer.Runtime.DTMCatalogData
{
    public class DTMInfo
    {
        public DTMInfo(string stProgId, string stName, VendorInfo vendor, string stVersion, string stFdtVersion, DeviceTypeInfo[] deviceTypes)
        {
            ProgID = stProgId;
            Name = stName;
            Vendor = vendor;
            Version = stVersion;
            FDTVersion = stFdtVersion;
            DeviceTypes = deviceTypes;
            FDTXml = string.Empty;
        }

        /// <summary>The DTM's FDT XML (its DtmInfo), empty where the catalogue holds none.</summary>
        public string FDTXml { get; set; }

        public string ProgID { get; private set; }

        public string Name { get; private set; }

        public VendorInfo Vendor { get; private set; }

        public string Version { get; private set; }

        public string FDTVersion { get; private set; }

        public DeviceTypeInfo[] DeviceTypes { get; private set; }
    }

    public class VendorInfo
    {
        public VendorInfo(string stName)
        {
            Name = stName;
        }

        public string Name { get; private set; }
    }
}
