using System;
using PELTELOR.ElreVia.ProfinetIO.Scan;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	/// <summary>
	/// The head of a record read reply: the header of a record write reply (RecordDataWriteResponse) and
	/// then the length of the record's data (4 bytes) and 2 spare bytes; the data follows.
	/// </summary>
	internal class RecordDataReadResponseHeader
	{
		internal uint Status;
		internal uint Pnio;
		internal ushort Slot;
		internal ushort SubSlot;
		internal ushort Index;
		internal uint DataLength;

		internal static RecordDataReadResponseHeader Read(ByteData byteData)
		{
			RecordDataWriteResponse header = RecordDataWriteResponse.Read(byteData);
			RecordDataReadResponseHeader response = new RecordDataReadResponseHeader();
			response.Status = header.Status;
			response.Pnio = header.Pnio;
			response.Slot = header.Slot;
			response.SubSlot = header.SubSlot;
			response.Index = header.Index;
			response.DataLength = byteData.ReadUInt32();
			byteData.ReadUInt16();
			return response;
		}
	}
}
