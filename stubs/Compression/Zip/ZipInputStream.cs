// Part of the stand-in for the platform: the zip library's reading stream (GetNextEntry, then Read
// the entry's data), here over System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace PELTELOR.ElreVia.Compression.Zip
{
    public class ZipInputStream : Stream
    {
        private ZipArchive _archive;
        private int _nNextEntry;
        private Stream _entryStream;

        public ZipInputStream(Stream baseStream)
        {
            _archive = new ZipArchive(baseStream, ZipArchiveMode.Read, true);
        }

        /// <summary>Moves to the next entry; null after the last one.</summary>
        public ZipEntry GetNextEntry()
        {
            if (_entryStream != null)
                _entryStream.Dispose();
            _entryStream = null;
            if (_archive == null || _nNextEntry >= _archive.Entries.Count)
                return null;
            ZipArchiveEntry archiveEntry = _archive.Entries[_nNextEntry++];
            _entryStream = archiveEntry.Open();
            return new ZipEntry(archiveEntry);
        }

        /// <summary>Reads the current entry's data; 0 at its end or before the first entry.</summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return _entryStream == null ? 0 : _entryStream.Read(buffer, offset, count);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_entryStream != null)
                    _entryStream.Dispose();
                _entryStream = null;
                if (_archive != null)
                    _archive.Dispose();
                _archive = null;
            }
            base.Dispose(disposing);
        }
    }
}
