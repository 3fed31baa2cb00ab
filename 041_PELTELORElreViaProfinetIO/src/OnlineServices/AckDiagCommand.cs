/*
 * Holds the API, slot and subslot that address a diagnosis acknowledgement and writes them to the
 * writer in that order. Its Read accepts any reply without reading anything from it.
 */
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	class AckDiagCommand
	{
		uint _API;
		ushort _Slot;
		ushort _Subslot;

		public uint API
		{
			get { return this._API; }
			set { this._API = value; }
		}

		public ushort Slot
		{
			get { return this._Slot; }
			set { this._Slot = value; }
		}

		public ushort Subslot
		{
			get { return this._Subslot; }
			set { this._Subslot = value; }
		}

		public void Write(IDataNodeWriter writer, ProfinetOnlineService etcService)
		{
			writer.Write(API);
			writer.Write(Slot);
			writer.Write(Subslot);
		}

		public bool Read(IServiceTagReader reader, ProfinetOnlineService etcService)
		{
			return true;
		}
	}
}
