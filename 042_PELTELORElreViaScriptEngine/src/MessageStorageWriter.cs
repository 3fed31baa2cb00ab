/*
  * @brief This file contains the writer that turns a script's standard output and standard error
  *        into script messages.
  */

using System;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// A text writer that adds each written line as a script message of one severity. Text after the
    /// last line end is added when the script run ends.
    /// </summary>
    internal class MessageStorageWriter : TextWriter
    {
        internal MessageStorageWriter(ScriptExecutor executor, Severity severity)
        {
            if (executor == null)
                throw new ArgumentNullException("executor");

            _executor = executor;
            _severity = severity;
            _executor.Executed += delegate { WritePendingLine(); };
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override void Write(char value)
        {
            lock (_line)
            {
                if (value == '\n')
                {
                    // "\r\n" ends one line.
                    if (_line.Length > 0 && _line[_line.Length - 1] == '\r')
                        _line.Length--;
                    AddLine();
                }
                else
                    _line.Append(value);
            }
        }

        /// <summary>
        /// A stream over this writer, for the hosts that write bytes (UTF-8).
        /// </summary>
        internal Stream CreateStream()
        {
            return new WriterStream(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                WritePendingLine();
            base.Dispose(disposing);
        }

        private void WritePendingLine()
        {
            lock (_line)
            {
                if (_line.Length > 0)
                    AddLine();
            }
        }

        private void AddLine()
        {
            string stLine = _line.ToString();
            _line.Length = 0;
            _executor.AddScriptMessage(_severity, stLine);
        }

        private readonly ScriptExecutor _executor;
        private readonly Severity _severity;
        private readonly StringBuilder _line = new StringBuilder();

        /// <summary>
        /// Decodes the bytes written (UTF-8, also across calls) into the writer.
        /// </summary>
        private class WriterStream : Stream
        {
            internal WriterStream(TextWriter writer)
            {
                _writer = writer;
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override void Flush()
            {
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                char[] chars = new char[_decoder.GetCharCount(buffer, offset, count)];
                int nChars = _decoder.GetChars(buffer, offset, count, chars, 0);
                _writer.Write(chars, 0, nChars);
            }

            private readonly TextWriter _writer;
            private readonly Decoder _decoder = new UTF8Encoding(false).GetDecoder();
        }
    }
}
