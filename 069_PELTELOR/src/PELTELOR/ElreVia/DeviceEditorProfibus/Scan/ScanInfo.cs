/*
 * Holds one scanned PROFIBUS station as DeviceScanner.Scan fills it; ioConfig is set only when
 * providesIOConfig is true.
 */
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    /// <summary>
    /// Class containing PROFIBUS device parameters.
    /// </summary>
    internal class ScanInfo
    {
        public byte stationAddress;
        public uint identNr;
        public byte masterAddress;
        public bool isMaster;
        
        public bool providesIOConfig;
        public byte[] ioConfig;
        public ScanInfo()
        {
        }
    }
}
