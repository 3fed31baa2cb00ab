/*
 * Wraps a BinaryWriter so that ushort and uint values go out most significant byte first, while
 * byte and byte-array writes pass through unchanged; MDInfoProvider uses it to build each slave's
 * parameter-data blob.
 */
using System;
using System.Text;
using System.IO;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    class BigEndianBinaryWriter : IDisposable
    {
        private BinaryWriter writer;

        public BigEndianBinaryWriter(BinaryWriter writer)
        {
            this.writer = writer;
        }

        internal void Write(byte value)
        {
            writer.Write(value);
        }

        internal void Write(byte[] value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// On a little-endian host, 0x1234 gives bytes {34,12}, which are reversed to {12,34};
        /// BinaryWriter writes the reinterpreted short little-endian, so the stream receives 12 34.
        /// </summary>
        internal void Write(ushort value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            writer.Write(BitConverter.ToInt16(data, 0));
        }

        internal void Write(uint value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            writer.Write(BitConverter.ToInt32(data, 0));
        }
        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion

        internal void Flush()
        {
            writer.Flush();
        }
    }
}
