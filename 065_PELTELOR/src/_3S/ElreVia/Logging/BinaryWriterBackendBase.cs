using System;
using System.Diagnostics;
using System.IO;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Logging
{
	/// <summary>
	/// Provides common implementation for backends, that write a file with custom specific format, 
	/// e.g. this can be a binary stream.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Files that are written or copied by means of this class's <see cref="IObjectManager"/>, 
	/// will have the specified <see cref="FileFormatTag"/> upfront.
	/// </para>
	/// <para>
	/// The backend is meant to be kept quite simply. Currently it only stores the versionand the number of entries 
	/// followed by all the entries.
	/// </para>
	/// </remarks>
	abstract class BinaryWriterBackendBase: IFileFormatBackend
	{
		#region abstract members
		protected abstract int FileFormatVersion { get; } 
		protected abstract void AppendEntries(ILogEntry[] entries, MemoryStream ms);
		#endregion
		#region IFileFormatBackend Members
		public abstract int FileFormatTag { get; }

		public abstract ILogEntry[] ReadContent(int nProjectHandle, string stFileName, out MemoryStream stream);

		/// <summary>
		/// Loads the existing file, rewrites its 12-byte header in place with the new total, then
		/// appends after the old entries. Example: 998 stored entries plus 2 new ones give a header
		/// count of 1000.
		/// </summary>
		public void AppendEntries(ILogEntry[] entries, int nProjectHandle, string stFileName, out MemoryStream ms)
		{
			int iCount = ReadNumberOfEntries(nProjectHandle, stFileName, out ms);

			WriteVersionAndLength(iCount + entries.Length, ms);
			// WriteVersionAndLength leaves the position at 12. Without this jump the new entries
			// would overwrite the stored ones.
			ms.Position = ms.Length;
			AppendEntries(entries, ms);
		}

		public int ReadEntriesCount(int nProjectHandle, string stFileName)
		{
			return ReadNumberOfEntries(nProjectHandle, stFileName);
		}

		public void WriteContent(ILogEntry[] entries, MemoryStream stWritableStream)
		{
			Debug.Assert(stWritableStream != null);
			WriteVersionAndLength(entries.Length, stWritableStream);
			AppendEntries(entries, stWritableStream);
		}
		#endregion

		/// <summary>
		/// The out stream holds the whole existing file, or is empty when there is none, so callers
		/// can append to it directly.
		/// </summary>
		protected int ReadNumberOfEntries(int nProjectHandle, string stFileName, out MemoryStream ms)
		{
			if (Core.SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(nProjectHandle, stFileName))
			{
				ms = new MemoryStream(100000);
				Core.SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(nProjectHandle, stFileName, ms);
				return ReadNumberOfEntries(ms);
			}

			ms = new MemoryStream();
			return 0;
		}

		protected int ReadNumberOfEntries(int nProjectHandle, string stFileName)
		{
			MemoryStream tempStream;
			return ReadNumberOfEntries(nProjectHandle, stFileName, out tempStream);
		}

		/// <summary>
		/// Tag, version and count are four-byte ints. After a full header read the position is 12,
		/// where the entries start, and the readers rely on that. A shorter stream or a version
		/// other than 0 counts as zero entries, and a foreign tag throws.
		/// </summary>
		protected int ReadNumberOfEntries(MemoryStream ms)
		{
			if (ms.Length >= 12)		// minimal file: tag, version and number of entries (p.e. empty file)
			{
				ms.Position = 0;
				BinaryReader reader = new BinaryReader(ms);

				int iFileIdent = reader.ReadInt32();
				if (iFileIdent != FileFormatTag)
					throw new InvalidOperationException(String.Format("Invalid File formattag: {0}", iFileIdent));

				int iFileFormatVersion = reader.ReadInt32();
				if (iFileFormatVersion == 0)
				{
					return reader.ReadInt32();
				}
			}

			return 0;
		}

		private void WriteVersionAndLength(ILogEntry[] content, MemoryStream ms)
		{
			WriteVersionAndLength(content.Length, ms);
		}
	
		private void WriteVersionAndLength(int iEntries, MemoryStream ms)
		{
			ms.Position = 0;
			// The writer is not disposed, because that would close ms, which the caller still
			// uses.
			BinaryWriter writer = new BinaryWriter(ms);
			writer.Write(FileFormatTag);
			writer.Write(FileFormatVersion);
			writer.Write(iEntries);
		}
	}
}
