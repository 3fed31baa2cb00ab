using System;

namespace PELTELOR.ElreVia.ProfinetIO.Data
{
	/// <summary>
	/// The DCP identification of a PROFINET IO station: station name, MAC, IP address, subnet mask and
	/// default gateway (addresses as bytes, most significant first).
	/// </summary>
	internal class SlaveIdentification
	{
		internal string StationName;
		internal byte[] Mac;
		internal byte[] IPAddress;
		internal byte[] SubnetMask;
		internal byte[] DefaultGateway;

		internal SlaveIdentification Copy()
		{
			return (SlaveIdentification)MemberwiseClone();
		}
	}
}
