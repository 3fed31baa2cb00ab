namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	/// <summary>
	/// The fieldbus of a CIP device.
	/// </summary>
	public enum CIPDeviceType
	{
		CIP_TYPE_UNDEFINED,
		DEVICENET,
		ETHERNETIP
	}
}
