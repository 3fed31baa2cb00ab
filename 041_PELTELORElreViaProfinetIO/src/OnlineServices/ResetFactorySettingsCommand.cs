/*
 * Sends a MAC address with a reset to factory settings request and reads back two values: the
 * error code first, then the PNIO status.
 */
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ProfinetIO.OnlineServices;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	class ResetFactorySettingsCommand
	{
		byte[] _Mac;
		internal uint errorCode;
		internal uint pnioStatus;

		public byte[] Mac
		{
			get { return this._Mac; }
			set { this._Mac = value; }
		}


		public void Write(IDataNodeWriter writer, ProfinetOnlineService pnService)
		{
			writer.Write(Mac);
		}

		public bool Read(IServiceTagReader reader, ProfinetOnlineService pnService)
		{
			errorCode = reader.ReadUInt();
			pnioStatus = reader.ReadUInt();
			return true;
		}
	}
}
