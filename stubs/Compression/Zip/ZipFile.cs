// Part of the stand-in for the platform: the zip library of the platform (ZipFile to read an
// archive, ZipOutputStream to write one, ZipEntry), here over System.IO.Compression.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace PELTELOR.ElreVia.Compression.Zip
{
    public class ZipEntry
    {
        public ZipEntry(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            Name = stName;
            DateTime = DateTime.Now;
        }

        public ZipEntry(ZipEntry entry) : this(entry.Name)
        {
            DateTime = entry.DateTime;
            Size = entry.Size;
        }

        internal ZipEntry(ZipArchiveEntry archiveEntry) : this(archiveEntry.FullName)
        {
            ArchiveEntry = archiveEntry;
            DateTime = archiveEntry.LastWriteTime.LocalDateTime;
            Size = archiveEntry.Length;
        }

        public string Name { get; private set; }

        /// <summary>An entry whose name ends with '/' stands for a folder.</summary>
        public bool IsDirectory
        {
            get { return Name.EndsWith("/") || Name.EndsWith("\\"); }
        }

        public DateTime DateTime { get; set; }
        public long Size { get; set; }
        internal ZipArchiveEntry ArchiveEntry { get; private set; }

        /// <summary>The CRC-32 of the entry's data as the writer computed it.</summary>
        public long Crc { get; set; }
    }

    /// <summary>Reads the entries of a zip archive held in a stream.</summary>
    public class ZipFile : IEnumerable, IDisposable
    {
        private ZipArchive _archive;
        private readonly List<ZipEntry> _entries = new List<ZipEntry>();

        private Stream _ownedStream;

        /// <summary>Reads the zip archive file at the path; Close closes the file too.</summary>
        public ZipFile(string stPath) : this(File.OpenRead(stPath))
        {
            _ownedStream = _archiveStream;
        }

        private readonly Stream _archiveStream;

        public ZipFile(Stream stream)
        {
            _archiveStream = stream;
            _archive = new ZipArchive(stream, ZipArchiveMode.Read, true);
            foreach (ZipArchiveEntry e in _archive.Entries)
                _entries.Add(new ZipEntry(e));
        }

        public IEnumerator GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        /// <summary>The entry of the name; null where the archive has none.</summary>
        public ZipEntry GetEntry(string stName)
        {
            return _entries.Find(e => e.Name == stName);
        }

        /// <summary>The entry's contents, unpacked into memory so that several may be open at once.</summary>
        public Stream GetInputStream(ZipEntry entry)
        {
            if (_archive == null)
                throw new ObjectDisposedException("ZipFile");
            ZipArchiveEntry archiveEntry = entry.ArchiveEntry ?? _archive.GetEntry(entry.Name);
            if (archiveEntry == null)
                throw new ArgumentException("No entry " + entry.Name + " in the archive.");
            MemoryStream mem = new MemoryStream();
            using (Stream s = archiveEntry.Open())
                s.CopyTo(mem);
            mem.Position = 0;
            return mem;
        }

        public void Close()
        {
            if (_archive != null)
                _archive.Dispose();
            _archive = null;
            if (_ownedStream != null)
                _ownedStream.Dispose();
            _ownedStream = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>Writes a zip archive to a stream: PutNextEntry, then Write the entry's data.</summary>
    public class ZipOutputStream : Stream
    {
        private readonly Stream _baseStream;
        private ZipArchive _archive;
        private Stream _entryStream;
        private CompressionLevel _level = CompressionLevel.Optimal;

        public ZipOutputStream(Stream baseStream)
        {
            _baseStream = baseStream;
            _archive = new ZipArchive(baseStream, ZipArchiveMode.Create, true);
        }

        /// <summary>0 stores, 1..5 packs fastest, higher levels pack smallest.</summary>
        public void SetLevel(int nLevel)
        {
            _level = nLevel <= 0 ? CompressionLevel.NoCompression : nLevel <= 5 ? CompressionLevel.Fastest : CompressionLevel.Optimal;
        }

        public void SetComment(string stComment)
        {
            Comment = stComment;
        }

        public string Comment { get; private set; }

        public void PutNextEntry(ZipEntry entry)
        {
            CloseEntry();
            // The zip library takes an entry without a name (part 102's preview pages), which
            // ZipArchive refuses: it is written as "-".
            ZipArchiveEntry archiveEntry = _archive.CreateEntry(entry.Name.Length == 0 ? "-" : entry.Name, _level);
            archiveEntry.LastWriteTime = entry.DateTime;
            _entryStream = archiveEntry.Open();
        }

        public void CloseEntry()
        {
            if (_entryStream != null)
                _entryStream.Dispose();
            _entryStream = null;
        }

        public void Finish()
        {
            CloseEntry();
            if (_archive != null)
                _archive.Dispose();
            _archive = null;
            _baseStream.Flush();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_entryStream == null)
                throw new InvalidOperationException("No entry is open.");
            _entryStream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            if (_entryStream != null)
                _entryStream.Flush();
        }

        /// <summary>Closing it closes the stream it writes to, as the zip library's stream owns it.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_archive != null)
                    Finish();
                _baseStream.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
