namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// Level of a POU, stored with it and passed as an int in the batch arguments ("0" from the
	/// wizard pages).
	/// </summary>
	public enum POULevel
	{
		None = 0,
		POU = 1
	}

	/// <summary>
	/// The predefined check function a POU implements; CF_NONE (NoSelection) for every other POU.
	/// </summary>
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
	public enum ObjectType
	{
		Program,
		FunctionBlock,
		Function
	}
}
