namespace PELTELOR.ElreVia.DeviceEditorIOLink.Installer
{
	/// <summary>
	/// The CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) that an IODD's Stamp carries over the
	/// file's bytes.
	/// </summary>
	public static class CRC32
	{
		private static readonly uint[] table = createTable();

		private static uint[] createTable()
		{
			uint[] t = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				t[n] = c;
			}
			return t;
		}

		public static uint calculateChecksum(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
				crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFF;
		}
	}
}
