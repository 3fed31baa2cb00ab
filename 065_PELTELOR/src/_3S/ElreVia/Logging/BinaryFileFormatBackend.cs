using System;
using System.Text;
using System.IO;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Logging
{
	/// <summary>
	/// File format backend using a compact binary file format.
	/// </summary>
	/// <remarks>
	/// The written file will have the control <see cref="FileFormatTag"/> = 2, 
	/// followed by a <see cref="FileFormatVersion"/> = 0. Then the number of written <see cref="Entry"/> is stored.
	/// <see cref="GlobalLogEntry"/> is stored with the following piece:
	/// <list type="bullet">
	///		<item>Severity: Int64</item>
	///		<item>TimeStamp: Int64</item>
	///		<item>Text: string (Encoding.UTF8)</item>
	/// </list>
	/// If the entry is an <see cref="ObjectLogEntry"/>, the following is added:
	/// <list type="bullet">
	///		<item>ObjectGuid: Guid</item>
	///		<item>ObjectName: string</item>
	/// </list>
	/// If it also is an <see cref="ObjectPositionLogEntry"/>, the position data follows:
	/// <list type="bullet">
	///		<item>Position: Int64</item>
	///		<item>Offset: Int16</item>
	///		<item>Length: Int16</item>
	///	</list>
	///	Some entries have an associated user with it. In this case, the user is appended to the entry, wherever it is:
	///	<list type="bullet">
	///		<item>UserName: string</item>
	///		<item>UserGuid: Guid</item></list>
	/// <para>The written <see cref="Type"/> is:
	/// <list type="bullet">
	///		<item><see cref="GlobalLogEntry"/>: 1</item>
	///		<item><see cref="ObjectUserLogEntry"/>: 4</item>
	///		<item><see cref="ObjectUserPositionLogEntry"/>: 5</item>
	///		<item><see cref="ObjectLogEntry"/>: 2</item>
	///		<item><see cref="ObjectPositionLogEntry"/>: 3</item>
	/// </list>
	/// The remnant values of the <see cref="Type"/> enumeration will default with <see cref="GlobalLogEntry"/> while reading.
	/// </para>
	/// </remarks>
	class BinaryFileFormatBackend: BinaryWriterBackendBase, IFileFormatBackend
	{
		#region IFileFormatBackend Members

		public override int FileFormatTag
		{
			get { return 2; }
		}
		protected override int FileFormatVersion
		{
			get { return 0; }
		}

		/// <summary>
		/// Reads the header, then exactly the counted entries. A missing file or a zero count
		/// yields an empty array, and a missing file also yields an empty stream.
		/// </summary>
		public override ILogEntry[] ReadContent(int nProjectHandle, string stFileName, out MemoryStream stream)
		{
			if (Core.SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(nProjectHandle, stFileName))
			{
				stream = new MemoryStream(100000);
				Core.SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(nProjectHandle, stFileName, stream);
				
				stream.Position = 0;
				int iEntryCount = ReadNumberOfEntries(stream);
				if (iEntryCount > 0)
				{
					// Without an encoding, BinaryReader uses UTF-8, which matches the writer in
					// AppendEntries. Strings are length-prefixed on both sides.
					BinaryReader br = new BinaryReader(stream);
					ILogEntry[] readEntries = new ILogEntry[iEntryCount];
					for (int i = 0; i < iEntryCount; i++)
					{
						readEntries[i] = ReadLogEntry(br);
					}

					return readEntries;
				}
			}
			else
			{
				stream = new MemoryStream();
			}
			return new ILogEntry[0];
		}

		protected override void AppendEntries(ILogEntry[] entries, MemoryStream ms)
		{
			// The writer is not disposed, because disposing it would close ms, which the caller
			// still needs.
			BinaryWriter writer = new BinaryWriter(ms, Encoding.UTF8);
			foreach (ILogEntry entry in entries)
			{
				WriteEntry(entry, writer);
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// A four-byte type code precedes each entry. These codes must stay in step with the cases
		/// in ReadLogEntry.
		/// </summary>
		private void WriteEntry(ILogEntry entry, BinaryWriter writer)
		{
			if (entry is GlobalLogEntry)
			{
				writer.Write(1);
				WriteLogEntryBase((GlobalLogEntry)entry, writer);
			}
			else if (entry is ObjectUserLogEntry)
			{
				writer.Write(4);
				WriteObjectUserLogEntry((ObjectUserLogEntry) entry, writer);
			}
			else if (entry is ObjectUserPositionLogEntry)
			{
				writer.Write(5);
				WriteObjectUserPositionLogEntry((ObjectUserPositionLogEntry) entry, writer);
			}
			else if (entry is ObjectPositionLogEntry)
			{
				writer.Write(3);
				WriteObjectPositionLogEntry((ObjectPositionLogEntry)entry, writer);
			}
			else if (entry is ObjectLogEntry)
			{
				writer.Write(2);
				WriteObjectLogEntry((ObjectLogEntry) entry, writer);
			}
		}

		/// <summary>
		/// The name comes first, then the 16 GUID bytes. ReadUserInformationLogEntryData reads them
		/// in the same order.
		/// </summary>
		private void WriteUserInformation(IUserInformation info, BinaryWriter writer)
		{
			writer.Write(info.UserName);
			writer.Write(info.UserId.ToByteArray());
		}

		private void WriteObjectUserPositionLogEntry(ObjectUserPositionLogEntry entry, BinaryWriter writer)
		{
			WriteObjectPositionLogEntry(entry, writer);
			WriteUserInformation(entry, writer);
		}

		private void WriteObjectUserLogEntry(ObjectUserLogEntry entry, BinaryWriter writer)
		{
			WriteObjectLogEntry(entry, writer);
			WriteUserInformation(entry, writer);
		}

		/// <summary>
		/// Text must not be null, because BinaryWriter.Write(string) throws on null. The same holds
		/// for ObjectName and UserName.
		/// </summary>
		private void WriteLogEntryBase(LogEntryBase entry, BinaryWriter writer)
		{
			// we have to write an aligned 64 bit here, because we will read it as such in the reading code,
			// and if we do not make this assertion, the LogSeverity will be read incorrectly on the receiving side
			// NOTE: Big-endian == problem!
			writer.Write((long)(uint)entry.Severity);
			// Only the ticks are stored, so DateTime.Kind is lost and reads back as Unspecified.
			writer.Write(entry.TimeStamp.Ticks);
			writer.Write(entry.Text);
		}

		private void WriteObjectLogEntry(ObjectLogEntry entry, BinaryWriter writer)
		{
			WriteLogEntryBase(entry, writer);
			// ToByteArray gives 16 bytes, which ReadBytes(16) reads back.
			writer.Write(entry.ObjectGuid.ToByteArray());
			writer.Write(entry.ObjectName);
		}

		/// <summary>
		/// The position fields follow the object fields. The reader takes them as Int64, Int16 and
		/// Int16, so PositionOffset and Length must be written with those widths.
		/// </summary>
		private void WriteObjectPositionLogEntry(ObjectPositionLogEntry entry, BinaryWriter writer)
		{
			WriteObjectLogEntry(entry, writer);
			writer.Write(entry.Position);
			writer.Write(entry.PositionOffset);
			writer.Write(entry.Length);
		}

		/// <summary>
		/// Each case must read fields in exactly the order WriteEntry produced them, since the next
		/// entry starts right after.
		/// </summary>
		private ILogEntry ReadLogEntry(BinaryReader reader)
		{
			int iEntryType = reader.ReadInt32();
			// These defaults are what an unrecognized type code yields.
			LogSeverity eSeverity = LogSeverity.Message;
			DateTime dtTimeStamp = new DateTime();
			string stText = "unknown type";
			Guid gdObjectId = Guid.Empty;
			string stObjectName = string.Empty;
			switch (iEntryType)
			{
				case 1:
					ReadGlobalLogEntryData(reader, out eSeverity, out dtTimeStamp, out stText);
					return new GlobalLogEntry(dtTimeStamp, stText, eSeverity);
				case 2:
					ReadGlobalLogEntryData(reader, out eSeverity, out dtTimeStamp, out stText);
					ReadObjectLogEntryData(reader, out gdObjectId, out stObjectName);
					return new ObjectLogEntry(dtTimeStamp, stText, eSeverity, gdObjectId, stObjectName);
				case 3:
					ReadGlobalLogEntryData(reader, out eSeverity, out dtTimeStamp, out stText);
					ReadObjectLogEntryData(reader, out gdObjectId, out stObjectName);
					long lPosition;
					short sOffset;
					short sLength;
					ReadObjectPositionLogEntryData(reader, out lPosition, out sOffset, out sLength);
					return new ObjectPositionLogEntry(dtTimeStamp, stText, eSeverity, stObjectName, gdObjectId, 
						lPosition, sOffset, sLength);
				case 4:
					ReadGlobalLogEntryData(reader, out eSeverity, out dtTimeStamp, out stText);
					ReadObjectLogEntryData(reader, out gdObjectId, out stObjectName);
					Guid userId;
					string stUserName;
					ReadUserInformationLogEntryData(reader, out userId, out stUserName);
					return new ObjectUserLogEntry(dtTimeStamp, stText, eSeverity, gdObjectId, stObjectName, userId, stUserName);
				case 5:
					ReadGlobalLogEntryData(reader, out eSeverity, out dtTimeStamp, out stText);
					ReadObjectLogEntryData(reader, out gdObjectId, out stObjectName);
					ReadObjectPositionLogEntryData(reader, out lPosition, out sOffset, out sLength);
					ReadUserInformationLogEntryData(reader, out userId, out stUserName);
					return new ObjectUserPositionLogEntry(dtTimeStamp, stText, eSeverity, gdObjectId, stObjectName,
						lPosition, sOffset, sLength, userId, stUserName);
			}

			return new GlobalLogEntry(dtTimeStamp, stText, eSeverity);
		}

		private void ReadGlobalLogEntryData(BinaryReader reader, out LogSeverity sev, out DateTime timestamp, out string stText)
		{
			sev = (LogSeverity)(uint)reader.ReadInt64();	// reading an (unsigned) does messy things here
															// we would read the higher unused bits of the align uint
			timestamp = new DateTime(reader.ReadInt64());
			stText = reader.ReadString();
		}

		private void ReadObjectLogEntryData(BinaryReader reader, out Guid gdObject, out string stObjName)
		{
			gdObject =  new Guid(reader.ReadBytes(16));
			stObjName = reader.ReadString();
		}
		private void ReadObjectPositionLogEntryData(BinaryReader reader, out long lPosition, out short sOffset, out short sLength)
		{
			lPosition = reader.ReadInt64();
			sOffset = reader.ReadInt16();
			sLength = reader.ReadInt16();
		}

		private void ReadUserInformationLogEntryData(BinaryReader reader, out Guid gdUserId, out string stUserName)
		{
			stUserName = reader.ReadString();
			gdUserId = new Guid(reader.ReadBytes(16));
		}
		#endregion
	}
}
