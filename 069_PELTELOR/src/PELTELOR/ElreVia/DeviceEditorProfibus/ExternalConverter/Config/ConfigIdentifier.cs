namespace PELTELOR.ElreVia.DeviceEditorProfibus.ExternalConverter.Config
{
	/// <summary>
	/// One identifier byte of a DP slave's configuration (Chk_Cfg), read in the general identifier
	/// format: bit 7 consistency, bit 6 word structure, bits 5-4 the direction (00 = special
	/// identifier format, 01 input, 10 output, 11 input and output), bits 3-0 the data length - 1.
	/// </summary>
	internal class ConfigIdentifier
	{
		private readonly byte _identifier;

		internal ConfigIdentifier(byte identifier)
		{
			_identifier = identifier;
		}

		/// <summary>Bits 5-4 are 00: the byte is a special identifier (or an empty slot).</summary>
		internal bool IsSpecialIdentifierFormat
		{
			get { return (_identifier & 0x30) == 0; }
		}

		internal bool HasInputs
		{
			get { return (_identifier & 0x10) != 0; }
		}

		internal bool HasOutputs
		{
			get { return (_identifier & 0x20) != 0; }
		}

		internal bool WordStructureUsed
		{
			get { return (_identifier & 0x40) != 0; }
		}

		internal bool Consistency
		{
			get { return (_identifier & 0x80) != 0; }
		}

		/// <summary>The number of bytes or words, 1 to 16.</summary>
		internal int DataLength
		{
			get { return (_identifier & 0x0F) + 1; }
		}
	}
}
