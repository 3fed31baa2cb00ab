namespace PELTELOR.ElreVia.DeviceEditorProfibus.ExternalConverter.Config
{
	/// <summary>
	/// A length octet after a special identifier: bit 7 consistency, bit 6 word structure,
	/// bits 5-0 the number of bytes or words - 1.
	/// </summary>
	internal class LengthOctet
	{
		private readonly byte _octet;

		internal LengthOctet(byte octet)
		{
			_octet = octet;
		}

		internal bool WordStructure
		{
			get { return (_octet & 0x40) != 0; }
		}

		internal bool Consistency
		{
			get { return (_octet & 0x80) != 0; }
		}

		/// <summary>The number of bytes or words, 1 to 64.</summary>
		internal uint Length
		{
			get { return (uint)(_octet & 0x3F) + 1; }
		}

		/// <summary>
		/// The DP-V1 data types that follow count their length in bytes, so only a length in bytes
		/// can carry them.
		/// </summary>
		internal bool IsValidExtendedFormat
		{
			get { return !WordStructure; }
		}
	}
}
