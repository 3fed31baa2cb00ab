/*
 * Holds one index record per log file, each with its entry count and first timestamp. The index is
 * stored as version 0, a reserved int, the record count, and then each record. Every change
 * rewrites the whole index into the stream the caller passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Logging
{
	class LogIndexFileContent
	{
		private List<LogIndexFileEntry> _lEntries = new List<LogIndexFileEntry>();

		public LogIndexFileContent()
		{
		}

		public static LogIndexFileContent Load(Stream strFile)
		{
			BinaryReader br = new BinaryReader(strFile);
			int iVersion = br.ReadInt32();
			if (iVersion != 0)
			{
				// Any version other than 0 gives an empty index, and nothing more is read.
				return new LogIndexFileContent();	// empty structure
			}
			else
				br.ReadInt32();

			LogIndexFileContent lic = new LogIndexFileContent();

			int iCount = br.ReadInt32();
			for (int i = 0; i < iCount; i++)
			{
				lic._lEntries.Add(LogIndexFileEntry.Load(br));
			}

			return lic;
		}

		public void AppendNewFile(int iEntriesCount, DateTime dtFirstEntry, Stream str)
		{
			LogIndexFileEntry lie = new LogIndexFileEntry(iEntriesCount, dtFirstEntry);
			_lEntries.Add(lie);
			Save(str);
		}

		public void IncreaseLastFilesEntries(int iCountToAdd, Stream str)
		{
			Debug.Assert(_lEntries.Count > 0);
			// This needs at least one record, because an empty list makes index -1 throw.
			LogIndexFileEntry last_lie = _lEntries[_lEntries.Count - 1];
			// The last record is replaced rather than changed, keeping its first timestamp. For
			// example, 700 entries plus 200 added gives 900.
			LogIndexFileEntry lie = new LogIndexFileEntry(
				iCountToAdd + last_lie.EntriesCount,
				last_lie.FirstEntryTimeStamp);
			_lEntries[_lEntries.Count-1] = lie;
			Save(str);
		}

		public int EntryCount
		{
			get { return _lEntries.Count; }
		}

		public LogIndexFileEntry this[int iIndex]
		{
			get { return _lEntries[iIndex]; }
		}
		private void Save(Stream str)
		{
			// Writing starts at the stream's current position, which is not reset here.
			BinaryWriter bw = new BinaryWriter(str);
			bw.Write(0);
			bw.Write(0);
			bw.Write(_lEntries.Count);
			for (int i = 0; i < _lEntries.Count; i++)
			{
				_lEntries[i].Save(bw);
			}
		}
	}
}
