// Part of the stand-in for the platform: one device of a scan result as it is passed between the scan
// dialog and the scanner plug-ins.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceScan
{
    public class ScannerDeviceItem
    {
        public int iVendorId;
        public int iProductID;
        public int iRevision;
        public int iSlotnumber;
        public int iDeviceType;
        public string DeviceType;
        public string ConverterType;
        public List<DeviceScanAdditionalParameters> AdditionalParams = new List<DeviceScanAdditionalParameters>();
    }
}
