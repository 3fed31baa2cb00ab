namespace PELTELOR.ElreVia.CodeTIC28x
{
	/// <summary>
	/// A CPU register as the register addressing mode of a loc16/loc32 operand names it, so
	/// (byte)loc is the operand byte, e.g. @XAR4 is 0xA4, @ACC 0xA9, @SP 0xAD. The low four bits
	/// of the auxiliary registers are their numbers (Register.Number). DP has no addressing mode;
	/// its value only has to differ from the others.
	/// </summary>
	public enum RegisterLoc : byte
	{
		XAR0 = 0xA0,
		XAR1 = 0xA1,
		XAR2 = 0xA2,
		XAR3 = 0xA3,
		XAR4 = 0xA4,
		XAR5 = 0xA5,
		XAR6 = 0xA6,
		XAR7 = 0xA7,
		ACC = 0xA9,
		P = 0xAB,
		XT = 0xAC,
		SP = 0xAD,
		DP = 0xAF
	}

	/// <summary>
	/// A 16-bit half of a register as a loc16 operand: @PL, @PH and @TH.
	/// </summary>
	public enum SpecialLoc : byte
	{
		PH = 0xAA,
		P = 0xAB,
		XT = 0xAC
	}
}
