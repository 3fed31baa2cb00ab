using System;

namespace PELTELOR.ElreVia.Code186
{
	/// <summary>
	/// The general registers. Values 0 to 7 are the register numbers of the ModRM and opcode
	/// encoding (AX, CX, DX, BX, SP, BP, SI, DI); the 32-bit names stand for the 16-bit registers.
	/// </summary>
	public enum Register : byte
	{
		EAX = 0x00,
		ECX = 0x01,
		EDX = 0x02,
		EBX = 0x03,
		ESP = 0x04,
		EBP = 0x05,
		ESI = 0x06,
		EDI = 0x07,
		NONE = 0xFF
	}

	/// <summary>
	/// The segment registers by their encoding: PUSH is 06h, POP 07h with the number in bits 3-4,
	/// and MOV Sreg takes it in the reg field.
	/// </summary>
	public enum SegmentRegister : byte
	{
		ES = 0x00,
		CS = 0x01,
		SS = 0x02,
		DS = 0x03
	}

	/// <summary>
	/// The base registers of a memory operand ([BX], [BP], and [SI], [DI] alone). They share the
	/// numbers of IndexRegister, which stands in for a base where there is no base.
	/// </summary>
	public enum BaseRegister : byte
	{
		EBX = 0x03,
		EBP = 0x05,
		ESI = 0x06,
		EDI = 0x07,
		NONE = 0xFF
	}

	/// <summary>The index registers of a memory operand.</summary>
	public enum IndexRegister : byte
	{
		ESI = 0x06,
		EDI = 0x07,
		NONE = 0xFF
	}

	/// <summary>
	/// The condition of a comparison or jump. The compare conditions carry the low four bits of the
	/// short conditional jump (70h + cc); VOID (a value in a register), TRUE and FALSE (bit 0 of a
	/// register) and NE_EQU_0 are no condition codes.
	/// </summary>
	public enum Condition : byte
	{
		VOID = 0x00,
		EQ = 0x04,
		NE = 0x05,
		LT_UNSIGNED = 0x02,
		LT_SIGNED = 0x0C,
		LE_UNSIGNED = 0x06,
		LE_SIGNED = 0x0E,
		GT_UNSIGNED = 0x07,
		GT_SIGNED = 0x0F,
		GE_UNSIGNED = 0x03,
		GE_SIGNED = 0x0D,
		FALSE = 0xF6,
		TRUE = 0xF7,
		NE_EQU_0 = 0xF8
	}

	/// <summary>The access to a bit of a variable.</summary>
	public enum Access : byte
	{
		Read = 0x00,
		Write = 0x01,
		Set = 0x02,
		Reset = 0x03,
		None = 0xFF
	}

	/// <summary>The kinds of entries of the compiled code.</summary>
	public enum CodeEntryType : byte
	{
		Unknown,
		Instruction,
		JumpTable,
		Constant,
		Comment,
		Error
	}

	/// <summary>Flags modifying an operator.</summary>
	[Flags]
	public enum OperatorFlags
	{
		None = 0x01,
		AddWithCarry = 0x02,
		SubtractWithBorrow = 0x04,
		/// <summary>The operands are taken in reverse order.</summary>
		Reverse = 0x08
	}
}
