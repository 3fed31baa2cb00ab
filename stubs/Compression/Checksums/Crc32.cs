// Part of the stand-in for the platform: the CRC-32 checksum (IEEE 802.3 polynomial) of the data
// given to Update.
namespace PELTELOR.ElreVia.Compression.Checksums
{
    public class Crc32
    {
        private static readonly uint[] s_table = CreateTable();

        private uint _crc;

        private static uint[] CreateTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        public long Value
        {
            get { return _crc; }
        }

        public void Reset()
        {
            _crc = 0;
        }

        /// <summary>Adds one byte (the low byte of the value).</summary>
        public void Update(int nValue)
        {
            Update(new byte[] { (byte)nValue });
        }

        public void Update(byte[] buffer)
        {
            Update(buffer, 0, buffer.Length);
        }

        public void Update(byte[] buffer, int nOffset, int nCount)
        {
            uint c = _crc ^ 0xFFFFFFFF;
            for (int i = nOffset; i < nOffset + nCount; i++)
                c = s_table[(c ^ buffer[i]) & 0xFF] ^ (c >> 8);
            _crc = c ^ 0xFFFFFFFF;
        }
    }
}
