namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
	/// <summary>
	/// The system interface of the IO-Link plug service (IOLinkDevicePlugService): created once at
	/// start, it keeps the port number and process data of IO-Link devices plugged into a master.
	/// </summary>
	public interface I_IOLinkDevicePlugService
	{
	}
}
