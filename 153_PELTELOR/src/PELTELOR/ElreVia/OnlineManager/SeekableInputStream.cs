/*
 * Read-only, always-seekable wrapper for a reply stream. A seekable source is used directly; any
 * other source is copied completely into a ChunkedMemoryStream during construction and rewound.
 * Reads, seeks, position, length, flush and close go to the wrapped or buffered stream, while
 * Write and SetLength throw.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Seekable input stream
    /// Can wrap a non seekable stream, so that it can be used as reply stream
    /// </summary>
    internal class SeekableInputStream : Stream
    {
	    #region private member variables
	    private Stream _baseStream = null;
	    #endregion

        internal SeekableInputStream(Stream baseStream)
        {
            if (baseStream == null)
            {
                throw new ArgumentNullException("baseStream");
            }

            // A seekable source is kept at its current position, with no rewind.
            if (baseStream.CanSeek)
            {
                _baseStream = baseStream;
            }
            else
            {
                // create buffer stream
                _baseStream = new ChunkedMemoryStream();
                // Copies in 64 KiB (65536-byte) chunks until Read returns 0, so the constructor
                // blocks until the source ends; the source itself is not closed here.
                byte[] buffer = new byte[64 * 1024];
                int bytes_read = 0;
                while ((bytes_read = baseStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _baseStream.Write(buffer, 0, bytes_read);
                }
                // Rewinds the buffer so the first Read starts at the first copied byte.
                _baseStream.Position = 0;
            }
        }

	    #region Stream Members

	    public override bool CanRead
	    {
		    get { return _baseStream.CanRead; }
	    }

	    public override bool CanSeek
	    {
		    get { return true; }
	    }

	    public override bool CanWrite
	    {
		    get { return false; }
	    }

	    public override void Flush()
	    {
		    _baseStream.Flush();
	    }

	    public override void Close()
	    {
		    // Closes the wrapped stream as well, which for a seekable source is the caller's own
		    // stream.
		    _baseStream.Close();
	    }

	    public override long Length
	    {
		    get { return _baseStream.Length; }
	    }

	    public override long Position
	    {
		    get
		    {
			    return _baseStream.Position;
		    }
		    set
		    {
			    _baseStream.Position = value;
		    }
	    }

	    public override int Read(byte[] buffer, int offset, int count)
	    {
		    return _baseStream.Read(buffer, offset, count);
	    }

	    public override long Seek(long offset, System.IO.SeekOrigin origin)
	    {
		    return _baseStream.Seek(offset, origin);
	    }

	    public override void SetLength(long value)
	    {
		    // Length changes and writes are refused with InvalidOperationException, matching
		    // CanWrite false.
		    throw new InvalidOperationException();
	    }

	    public override void Write(byte[] buffer, int offset, int count)
	    {
		    throw new InvalidOperationException();
	    }

	    #endregion
    }
}
