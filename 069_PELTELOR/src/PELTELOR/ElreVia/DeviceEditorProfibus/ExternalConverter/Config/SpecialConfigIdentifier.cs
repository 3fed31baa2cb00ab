namespace PELTELOR.ElreVia.DeviceEditorProfibus.ExternalConverter.Config
{
	/// <summary>
	/// An identifier byte of the special identifier format (bits 5-4 are 00): bits 7-6 tell which
	/// length octets follow (00 none, 01 one for the inputs, 10 one for the outputs, 11 the output's
	/// and then the input's), bits 3-0 the number of manufacturer specific bytes after them.
	/// </summary>
	internal class SpecialConfigIdentifier
	{
		private readonly byte _identifier;

		internal SpecialConfigIdentifier(byte identifier)
		{
			_identifier = identifier;
		}

		internal bool HasInputs
		{
			get { return (_identifier & 0x40) != 0; }
		}

		internal bool HasOutputs
		{
			get { return (_identifier & 0x80) != 0; }
		}

		internal int ManufacturerSpecificDataLength
		{
			get { return _identifier & 0x0F; }
		}
	}
}
