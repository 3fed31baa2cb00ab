using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// Level of a POU, stored with it (the archive names it by its TypeGuid) and passed as an
	/// int in the batch arguments ("0" from the wizard pages).
	/// </summary>
	[TypeGuid("{cebcd0cb-eb1d-4c4a-ae53-184ce3361470}")]
	public enum POULevel
	{
		None = 0,
		POU = 1
	}

	/// <summary>
	/// The predefined check function a POU implements; CF_NONE (NoSelection) for every other POU.
	/// </summary>
	[TypeGuid("{ba3d5a95-e033-4fdc-a3fc-e86862e1bf5d}")]
	public enum CheckFunctionSelection
	{
		CF_NONE = 0,
		NoSelection = CF_NONE,
		CheckBounds,
		CheckDivInt32,
		CheckDivInt64,
		CheckDivReal32,
		CheckDivReal64,
		CheckPointer,
		CheckRangeSigned,
		CheckRangeUnsigned
	}

	/// <summary>
	/// The kind last chosen in the POU wizard (stored in the options).
	/// </summary>
	[TypeGuid("{a78ca3c3-db82-4333-a333-2bf3484f4fbd}")]
	public enum ObjectType
	{
		Program,
		FunctionBlock,
		Function
	}
}
