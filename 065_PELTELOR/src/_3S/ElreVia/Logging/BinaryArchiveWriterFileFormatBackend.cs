/*
 * Stores log entries in a project auxiliary file by means of archive reader and writer components,
 * which are created by GUID through the component manager. The inherited header logic writes and
 * checks tag 1, version 0 and the entry count. ReadContent copies the file into a memory stream,
 * reads the count from the header, then loads that many archived objects. AppendEntries serializes
 * each entry after the header.
 */
using System.Text;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Logging
{
	/// <summary>
	/// File format backend using the archivin framework.
	/// </summary>
	/// <remarks>
	/// The written file will have the control <see cref="FileFormatTag"/> = 1, 
	/// followed by a <see cref="FileFormatVersion"/> = 0. Then the number of written <see cref="Entry"/> is stored.
	/// </remarks>
	class BinaryArchiveWriterFileFormatBackend: BinaryWriterBackendBase, IFileFormatBackend
	{
		#region IFileFormatBackend Members

		public override int FileFormatTag
		{
			get { return 1; }
		}
		protected override int FileFormatVersion
		{
			get { return 0; }
		}

		public override ILogEntry[] ReadContent(int nProjectHandle, string stFileName, out MemoryStream stream)
		{
			// When the file is missing, the caller still receives an empty stream and an empty
			// array.
			if (Core.SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(nProjectHandle, stFileName))
			{
				stream = new MemoryStream(100000);
				Core.SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(nProjectHandle, stFileName, stream);
				
				stream.Position = 0;
				// This leaves the position just past the 12-byte header, where the archive reader
				// starts. A shorter file, or a version other than 0, yields 0 entries. A wrong tag
				// throws InvalidOperationException.
				int iEntryCount = ReadNumberOfEntries(stream);
				if (iEntryCount > 0)
				{
					ILogEntry[] readEntries = new ILogEntry[iEntryCount];
					IArchiveReader reader = (IArchiveReader)Core.Components.ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
					reader.Initialize(stream);
					for (int i = 0; i < iEntryCount; i++)
					{
						// Each Load returns the next archived object, and the cast fails unless
						// that object is an ILogEntry.
						readEntries[i] = (ILogEntry)reader.Load();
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

		private ILogEntry[] ReadContent(int nProjectHandle, string stFileName)
		{
			MemoryStream tempStream;
			return ReadContent(nProjectHandle, stFileName, out tempStream);
		}

		protected override void AppendEntries(ILogEntry[] entries, MemoryStream ms)
		{
			IArchiveWriter writer = (IArchiveWriter)Core.Components.ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveWriter);
			foreach (ILogEntry entry in entries)
			{
				// The writer is reinitialized on the same stream for every entry and writes at the
				// stream's current position. The caller sets that position to the end.
				writer.Initialize(ms, Encoding.Default);
				writer.Save((IArchivable)entry);
			}
		}
		#endregion
	}
}
