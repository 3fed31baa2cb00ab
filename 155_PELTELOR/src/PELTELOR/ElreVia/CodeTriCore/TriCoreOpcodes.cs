namespace PELTELOR.ElreVia.CodeTriCore
{
	/// <summary>
	/// Primary opcodes (bits 0..7) of the TriCore instruction formats the back end codes.
	/// </summary>
	internal enum Tricore_OP1 : uint
	{
		/// <summary>RR, address registers: ADD.A, EQ.A, MOV.A, MOV.AA, MOV.D, ...</summary>
		RR = 0x01,
		/// <summary>RR, data registers: ADD, SUB, MOV, EQ, LT, GE, ...</summary>
		RR1 = 0x0B,
		/// <summary>RR, logic and shifts: AND, OR, XOR, SH, SHA.</summary>
		MAX_RESULT_ODD = 0x0F,
		/// <summary>RR, division steps: DVINIT.</summary>
		RR2 = 0x4B,
		/// <summary>RRR: DVSTEP, DVSTEP.U, DVADJ.</summary>
		ABS = 0x6B,
		/// <summary>RC, data registers with const9: EQ, NE, LT, GE, ...</summary>
		RC = 0x8B,
		/// <summary>RC, logic and shifts with const9: AND, OR, XOR, NOR, SH, SHA.</summary>
		RC1 = 0x8F,
		/// <summary>RRPW: INSERT, EXTR, EXTR.U.</summary>
		RR_RCRR_BO = 0x37,
		/// <summary>RLC: MOV D[c], const16 (signed).</summary>
		RLC = 0x3B,
		/// <summary>RLC: MOV.U D[c], const16.</summary>
		RLC_WU_WL = 0xBB,
		/// <summary>RLC: MOVH.A A[c], const16.</summary>
		SYS_RLC = 0x91,
		/// <summary>RC: SYSCALL const9.</summary>
		SYS = 0xAD,
		/// <summary>SBR (16 bit): JNZ D[b], disp4.</summary>
		SBR = 0xF6
	}

	/// <summary>
	/// Secondary opcodes (op2, bits 20..27) of RR instructions; AND is the disp4 of the 16 bit
	/// JNZ that skips the division by zero trap.
	/// </summary>
	internal enum Tricore_SUB_OP2_RR : uint
	{
		MOV_AA = 0x00,
		SUB = 0x08,
		MOV = 0x1F,
		JEQ_A = 0x40,
		JNE_A = 0x41,
		JLT_A = 0x42,
		JGE_A = 0x43,
		MOV_D = 0x4C,
		DIV_U = 0x0A,
		DIV = 0x1A,
		DIV_H_U = 0x2A,
		DIV_H = 0x3A,
		DVSTEP_U = 0x4A,
		DVSTEP = 0x5A,
		/// <summary>4 halfwords: over the NOP half of the JNZ word and the SYSCALL, to the NOP behind.</summary>
		AND = 0x4
	}

	/// <summary>
	/// Secondary opcodes of the RR comparisons of data registers (op1 0x0B) and of MOV.A (op1 0x01).
	/// </summary>
	internal enum Tricore_SUB_OP2_RR1 : uint
	{
		JEQ = 0x10,
		JNE = 0x11,
		JLT = 0x12,
		JLT_U = 0x13,
		JGE = 0x14,
		JGE_U = 0x15,
		MOV_A = 0x63
	}

	/// <summary>
	/// Secondary opcodes (bits 21..27) of RC instructions: comparisons (op1 0x8B) and logic
	/// and shifts (op1 0x8F); EQZ is NOR, which with 0 gives the complement.
	/// </summary>
	internal enum Tricore_SUB_RC_OP2 : uint
	{
		SH = 0x00,
		SHA = 0x01,
		AND = 0x08,
		OR = 0x0A,
		EQZ = 0x0B,
		XOR = 0x0C,
		EQ = 0x10,
		NE = 0x11,
		LT = 0x12,
		LT_U = 0x13,
		GE = 0x14,
		GE_U = 0x15
	}

	/// <summary>
	/// Secondary opcodes of the RR logic and shifts (op1 0x0F).
	/// </summary>
	internal enum Tricore_SUB_OP2_MAX_WITH_RESULT : uint
	{
		SH = 0x00,
		SHA = 0x01,
		AND = 0x08,
		OR = 0x0A,
		XOR = 0x0C
	}

	/// <summary>
	/// Secondary opcodes (bits 20..23) of the RRR division steps (op1 0x6B).
	/// </summary>
	internal enum Tricore_SUB_OP1_ABS : uint
	{
		/// <summary>DVADJ</summary>
		CLS = 0x0D,
		/// <summary>DVSTEP.U</summary>
		CLO = 0x0E,
		/// <summary>DVSTEP</summary>
		CLZ = 0x0F
	}

	/// <summary>
	/// Secondary opcodes (bits 21..22) of the RRPW bit field instructions (op1 0x37).
	/// </summary>
	internal enum Tricore_SUB_OP2_RR_RCRR_BO : uint
	{
		EXTR = 0x2,
		EXTR_U = 0x3
	}

	/// <summary>
	/// Secondary opcodes (bits 21..27) of the RC system instructions (op1 0xAD).
	/// </summary>
	internal enum Tricore_SYS_SUB_OP : uint
	{
		/// <summary>SYSCALL</summary>
		TRAPV = 0x04
	}
}
