// Part of the stand-in for the platform: ChunkedMemoryStream, the platform's memory stream for
// large data (here a MemoryStream that can grow and be read back).
using System.IO;

namespace PELTELOR.ElreVia.Utilities
{
    public class ChunkedMemoryStream : MemoryStream
    {
        public ChunkedMemoryStream()
        {
        }

        /// <summary>An empty stream with room for nCapacity bytes (it grows beyond).</summary>
        public ChunkedMemoryStream(int nCapacity)
            : base(nCapacity)
        {
        }

        /// <summary>A stream holding a copy of the data, positioned at its start (writable, growable).</summary>
        public ChunkedMemoryStream(byte[] data)
        {
            if (data != null)
            {
                Write(data, 0, data.Length);
                Position = 0;
            }
        }

        /// <summary>A stream over the buffer itself (writes go into it; it doesn't grow).</summary>
        public ChunkedMemoryStream(byte[] buffer, bool bWritable)
            : base(buffer, bWritable)
        {
        }

        /// <summary>A stream holding a copy of nCount bytes of the data from nIndex, positioned at its start.</summary>
        public ChunkedMemoryStream(byte[] data, int nIndex, int nCount)
        {
            Write(data, nIndex, nCount);
            Position = 0;
        }
    }
}
