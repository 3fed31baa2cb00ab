/*
 * Enums and delegates for IO-Link parameter reads and writes, block parameter states, system
 * commands and reset results, plus the IIOLinkService interface. An IIOLinkService names its kind
 * of service, is handed an IDataNodeWriter through GetService, and exposes a callback that
 * receives a result byte and a value array.
 */
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Services
{
	public enum BlockParameterState
	{
		NoBlock, StartUpload, StartDownload, Running
	}
	
	public enum IOLinkServices
	{
		ReadCommand,
		WriteCommand,
		Reset
	}
	
	public enum ParameterServiceResult
	{
		ReadOk,
		ReadError,
		WriteOk,
		WriteError
	}
	
	public enum ResetServiceResult
	{
		Ok,
		Error
	}
	
	/// <summary>
	/// Unlike IIOLinkServiceCallback, this callback gets a typed ParameterServiceResult rather than
	/// a raw byte, and also passes the sender object.
	/// </summary>
	public delegate void ParameterServiceCallback(ParameterServiceResult result, 
	                                              object sender,
	                                              byte[] values); 
	
	public delegate void IIOLinkServiceCallback(byte result, byte[] values);
	
	public interface IIOLinkService
	{
		IOLinkServices Service{get;}
		void GetService(IDataNodeWriter dn);
		IIOLinkServiceCallback Callback{get;}
	}

	public enum ImportantIndexes
	{
		SystemCommand = 0x0002,
	}

	public enum SystemCommands
	{
		ParamUploadStart = 0x01,
		ParamUploadEnd = 0x02,
		ParamDownloadStart = 0x03,
		ParamDownloadEnd = 0x04,
		ParamDownloadStore = 0x05,
		ParamDownloadBreak = 0x06,
	}
	
	/// <summary>
	/// Only the codes 0x88 to 0x8B are named, so any other result byte has no ServiceResult member.
	/// </summary>
	public enum ServiceResult
	{
		InvalidRequest = 0x88,
		Busy = 0x89,
		NotActive = 0x8A,
		PLCNotRunning = 0x8B,
	}
}
