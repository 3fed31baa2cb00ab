namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
	/// <summary>
	/// The type bits (5..4) of an IO-Link event qualifier. The names are the keys of their texts in
	/// Resources.Strings.
	/// </summary>
	public enum EventTypes
	{
		reserved = 0x00,
		Message = 0x10,
		Warning = 0x20,
		Error = 0x30,
	}

	/// <summary>
	/// The mode bits (7..6) of an IO-Link event qualifier. The names are the keys of their texts in
	/// Resources.Strings.
	/// </summary>
	public enum EventModes
	{
		Reserved = 0x00,
		Single = 0x40,
		Disappears = 0x80,
		Appears = 0xC0,
	}
}
