namespace PELTELOR.ElreVia.ProfinetIO.Data
{
	/// <summary>The module types of the PROFINET IO devices that the scan knows.</summary>
	internal static class DeviceExplorerModelInfo
	{
		internal const int PNIOControllerType = ModuleTypeIds.PNIOMaster;
		internal const int PNIODeviceType = ModuleTypeIds.PNIOSlave;
		internal const int PNIOType = ModuleTypeIds.PNIOModule;
	}

	/// <summary>The ids of a station's scan parameters.</summary>
	internal static class SlaveModelInfo
	{
		internal enum ParamId
		{
			VendorId = 1,
			DeviceId = 2,
			Revision = 3,
			TypeOfStation = 4,
			StationName = 10,
			Mac = 11,
			IP = 12,
			SubnetMask = 13,
			IdentNr = 14,
			ItemRef = 17
		}
	}

	/// <summary>The value types of scan parameters (the type classes the scan dialog passes on).</summary>
	internal enum SSDevice
	{
		SS_VT_ULONG = 12,
		SS_VT_LPSTR = 16,
		SS_VT_DSTR = 16
	}
}
