/*
 * Contract for a file format backend, identified by an integer tag, that appends, counts, writes
 * and reads log entries of a project file through memory streams.
 */
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Logging
{
	public interface IFileFormatBackend
	{
		int FileFormatTag { get; }

		void AppendEntries(ILogEntry[] entries, int nProjectHandle, string stFileName, out System.IO.MemoryStream ms);

		int ReadEntriesCount(int nProjectHandlestring, string stFileName);

		void WriteContent(ILogEntry[] entries, System.IO.MemoryStream stWritableStream);

		ILogEntry[] ReadContent(int nProjectHandle, string stFileName, out System.IO.MemoryStream stream);
	}
}
