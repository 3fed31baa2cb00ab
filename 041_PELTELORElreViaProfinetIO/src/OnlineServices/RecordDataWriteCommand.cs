/*
 * Adds the data to write to the record addressing, serializes the request and keeps the raw reply
 * bytes.
 */
using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	class RecordDataWriteCommand : RecordDataCommand
	{		
		Byte[] _WriteData;
		public byte[] bytes;
		internal ushort error = 0x0000;

		public Byte[] WriteData
		{
			get { return this._WriteData; }
			set { this._WriteData = value; }
		}

		public void Write(IDataNodeWriter writer, ProfinetOnlineService etcService)
		{
			writer.Write(API);
			// The data length is written after API and before slot, so WriteData must be set
			// before Write is called.
			writer.Write(WriteData.Length);
			writer.Write(Slot);
			writer.Write(Subslot);
			writer.Write(Index);
			writer.Write(WriteData);
		}

		public bool Read(IServiceTagReader reader, ProfinetOnlineService etcService)
		{
			// The reply is stored unparsed in bytes.
			bytes = reader.ReadBytes();
			return true;
		}
	}
}
