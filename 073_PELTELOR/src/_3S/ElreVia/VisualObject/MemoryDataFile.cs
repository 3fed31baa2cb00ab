/*
 * Keeps a named data file in memory: one constructor wraps a byte array in a chunked memory
 * stream, the other takes an existing stream, and both properties return what was stored.
 */
namespace PELTELOR.ElreVia.VisualObject {
	using System;
	using System.IO;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.ApplicationObject;
	using System.Diagnostics;
	using PELTELOR.ElreVia.Utilities;

	/// <summary>
	/// In memory representation of a data file. 
	/// </summary>
	internal class MemoryDataFile {
		private Stream _stream;
		private string _stFileName = String.Empty;

		public MemoryDataFile(string stFileName, byte[] data) {
			_stFileName = stFileName;
			// Null or empty data leaves the stream null, so readers of Stream must handle a file
			// with no content.
			if (data != null && data.Length > 0) {
				_stream = new ChunkedMemoryStream(data);
			}
		}

		public MemoryDataFile(string stFileName, Stream stream) {
			Debug.Assert(stFileName != null, "stFileName != null");
			Debug.Assert(stream != null, "stream != null");
			_stFileName = stFileName;
			_stream = stream;
		}

		public string FileName {
			get {
				return _stFileName;
			}
		}

		public Stream Stream {
			get {
				return _stream;
			}
		}
	}
}
