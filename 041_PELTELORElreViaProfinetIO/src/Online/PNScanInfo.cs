using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.PNStructures.RealIdentificationData;

namespace PELTELOR.ElreVia.ProfinetIO.Online
{
	/// <summary>A station found by the scan: its identification, its ids and the description found for it.</summary>
	internal class PNScanInfo : SlaveIdentification
	{
		internal int scanIndex;
		internal int deviceType;
		internal int iVendorId;
		internal int iProductID;
		internal int iRevision;
		internal int iSlotnumber = -1;
		/// <summary>The type of station the station reports.</summary>
		internal string StationType;
		internal bool hasIdentNr;
		internal uint IdentNr;
		internal byte[] identDataBytes;
		internal RealIdentification IdentData;
		internal IDeviceDescription Devdesc;
	}
}
