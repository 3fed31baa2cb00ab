using System;
using System.IO;

namespace PELTELOR.ElreVia.Logging
{
	/// <summary>
	/// Stores the number of <see cref="ILogEntry"/> and the first timestamp for a <see cref="ILogEntry"/> container.
	/// The instance can be stored with a <see cref="BinaryWriter"/> using <see cref="Save"/> and loaded with 
	/// <see cref="Load"/>.
	/// </summary>
	class LogIndexFileEntry
	{
		private int _iEntriesCount;
		private DateTime _dtFirstEntry;

		/// <summary>
		/// The record is immutable, so the content class replaces records instead of changing them.
		/// </summary>
		public LogIndexFileEntry(int iEntriesCount, DateTime dtFirstEntry)
		{
			_iEntriesCount = iEntriesCount;
			_dtFirstEntry = dtFirstEntry;
		}

		public int EntriesCount
		{
			get { return _iEntriesCount; }
		}

		public DateTime FirstEntryTimeStamp
		{
			get { return _dtFirstEntry; }
		}

		/// <summary>
		/// Appends the contents of the instance tothe given stream; the instance can be loaded using
		/// <see cref="Load"/>.
		/// </summary>
		/// <param name="bw"></param>
		public void Save(BinaryWriter bw)
		{
			// Record layout is version 0, entry count and first-entry ticks, 16 bytes in all.
			bw.Write(0);
			bw.Write(_iEntriesCount);
			bw.Write(_dtFirstEntry.Ticks);
		}
		public static LogIndexFileEntry Load(BinaryReader br)
		{
			// A record of another version loads as zero entries with a default timestamp.
			int iVersion = br.ReadInt32();
			if (iVersion != 0)
			{
				return new LogIndexFileEntry(0, new DateTime());
			}

			int iNumOfEntries = br.ReadInt32();
			long lTicks = br.ReadInt64();
			return new LogIndexFileEntry(iNumOfEntries, new DateTime(lTicks));
		}
	}
}
