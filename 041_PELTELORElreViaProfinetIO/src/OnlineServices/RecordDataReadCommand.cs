using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	/// <summary>
	/// A record read (read implicit): the record's address and the identification of the device whose
	/// record it is; the reply (read response header and record data) is kept raw in bytes.
	/// </summary>
	class RecordDataReadCommand : RecordDataCommand
	{
		public byte[] bytes;
		internal ushort error = 0x0000;

		public UInt16 DeviceID { get; set; }

		public UInt16 VendorID { get; set; }

		public UInt16 InstanceID { get; set; }

		/// <summary>The wire order is API, slot, subslot, index, vendor ID, device ID, instance ID.</summary>
		public void Write(IDataNodeWriter writer, ProfinetOnlineService etcService)
		{
			writer.Write(API);
			writer.Write(Slot);
			writer.Write(Subslot);
			writer.Write(Index);
			writer.Write(VendorID);
			writer.Write(DeviceID);
			writer.Write(InstanceID);
		}

		public bool Read(IServiceTagReader reader, ProfinetOnlineService etcService)
		{
			bytes = reader.ReadBytes();
			return true;
		}
	}
}
