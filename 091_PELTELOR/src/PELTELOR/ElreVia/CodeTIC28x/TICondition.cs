namespace PELTELOR.ElreVia.CodeTIC28x
{
	/// <summary>
	/// The 4-bit condition codes of the C28x branches (COND field). VOID is no condition: a
	/// comparison that could not be translated.
	/// </summary>
	public enum TICondition
	{
		NEQ = 0x0,
		EQ = 0x1,
		GT_SIGNED = 0x2,
		GEQ_SIGNED = 0x3,
		LT_SIGNED = 0x4,
		LEQ_SIGNED = 0x5,
		GT_UNSIGNED = 0x6,
		GEQ_UNSIGNED = 0x7,
		LT_UNSIGNED = 0x8,
		LEQ_UNSIGNED = 0x9,
		NTC = 0xC,
		TC = 0xD,
		UNC = 0xF,
		VOID = -1
	}
}
