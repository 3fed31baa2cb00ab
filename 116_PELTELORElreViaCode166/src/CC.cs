namespace PELTELOR.ElreVia.Code166
{
	/// <summary>
	/// The C166 condition codes, as the 4-bit field of JMPR (the opcode's high nibble), JMPA, CALLA
	/// and JMPI encode them; ZERO/EQ and the other pairs are two names of one condition.
	/// </summary>
	public enum CC : byte
	{
		UC = 0x0,
		NET = 0x1,
		EQ = 0x2, Z = EQ,
		NE = 0x3, NZ = NE,
		V = 0x4,
		NV = 0x5,
		N = 0x6,
		NN = 0x7,
		ULT = 0x8, C = ULT,
		UGE = 0x9, NC = UGE,
		SGT = 0xA,
		SLE = 0xB,
		SLT = 0xC,
		SGE = 0xD,
		UGT = 0xE,
		ULE = 0xF
	}
}
