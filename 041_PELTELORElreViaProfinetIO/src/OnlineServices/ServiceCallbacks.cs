using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	/// <summary>Writes a command's request into the send-data tag of the PROFINET service.</summary>
	public delegate void PNIOWriterCallback(IDataNodeWriter writer, ProfinetOnlineService etcService);

	/// <summary>Reads a command's reply from the receive-data tag; true when the reply was taken.</summary>
	public delegate bool PNIOReaderCallback(IServiceTagReader reader, ProfinetOnlineService etcService);
}
