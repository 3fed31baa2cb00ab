// Part of the stand-in for the platform: a stream that passes everything to another stream but leaves
// it open when it is closed or disposed itself (so that a writer can be disposed over a buffer that is
// read afterwards).
using System;
using System.IO;

namespace PELTELOR.ElreVia.Utilities
{
    public class NonDisposingStreamWrapper : Stream
    {
        private readonly Stream _stream;

        public NonDisposingStreamWrapper(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            _stream = stream;
        }

        public override bool CanRead { get { return _stream.CanRead; } }
        public override bool CanSeek { get { return _stream.CanSeek; } }
        public override bool CanWrite { get { return _stream.CanWrite; } }
        public override long Length { get { return _stream.Length; } }

        public override long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        public override void Flush() { _stream.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return _stream.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return _stream.Seek(offset, origin); }
        public override void SetLength(long value) { _stream.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { _stream.Write(buffer, offset, count); }

        /// <summary>Flushes the wrapped stream and leaves it open.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _stream.CanWrite)
                _stream.Flush();
            base.Dispose(disposing);
        }
    }
}
