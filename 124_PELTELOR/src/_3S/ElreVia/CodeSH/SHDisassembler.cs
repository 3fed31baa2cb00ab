/*
 * Turns SH machine code into assembler text, either one 16-bit word through DisassembleInstruction
 * or one 32-bit word through DisassembleInstruction32. Both methods are static and keep no state
 * between calls. They append to a StringBuilder the caller owns and never clear it, so a caller
 * that reuses one builder must clear it between words. Each returns true when it recognised the
 * word, and false after appending "???". The 16-bit decoder first tries whole fixed words, then
 * splits on the top nibble and, inside each group, on a lower nibble or the low byte, taking
 * registers, displacements and immediates from the remaining nibbles. There the instruction
 * address serves only to print absolute targets of PC-relative forms, and the CPU value only gates
 * two FPU conversions.
 */
using System;

using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.CodeSH
{
	/// <summary>
	/// Class for disassembly of SH opcodes, (to be) used by concrete implementation for a specific device
	/// </summary>
	public abstract class SHDisassembler
	{
		/// <summary>
		/// Whole 16-bit words used as case labels in the first switch of DisassembleInstruction,
		/// matched there before any field decoding. That early match is required: 0x0009, for
		/// example, would otherwise reach group 0, where low byte 0x09 has no case and low nibble 9
		/// lacks bit 2, so it would come out as ??? and false.
		/// </summary>
		private const UInt16 OC_SH_DIV0U = 0x0019;
		private const UInt16 OC_SH_RTS = 0x000b;
		private const UInt16 OC_SH_NOP = 0x0009;
		private const UInt16 OC_SH_CLRT = 0x0008;
		private const UInt16 OC_SH_CLRS = 0x0048;
		private const UInt16 OC_SH_CLRMAC = 0x0028;
		private const UInt16 OC_SH_RTE = 0x002b;
		private const UInt16 OC_SH_SETT = 0x0018;
		private const UInt16 OC_SH_SETS = 0x0058;
		private const UInt16 OC_SH_SLEEP = 0x001b;
		private const UInt16 OC_SH_NOT_R0 = 0xca01;


		/// <summary>
		/// Decodes a 32-bit word whose first halfword sits in bits 16-31, since the group nibble is
		/// read from bit 28. Only group 3 with bit 23 clear and three values of bits 12-19 are
		/// recognised; every other word appends ??? and returns false. Example: 0x30093005 has 3 in
		/// the top nibble, R0 in bits 24-27, bit 23 clear, bit number 0, 0x93 in bits 12-19 and
		/// displacement 0x005, giving BLD #0, @(0x5, R0).
		/// </summary>
		public static bool DisassembleInstruction32(UInt32 uiInstruction,
											UInt32 uiInstructionAddress,
											StringBuilder sb,
											SH_CPU cpu)
		{
			// Fields are read by start bit and width: the group from bit 28, the register from bit
			// 24, a one-bit extension at bit 23, a three-bit bit number from bit 20, an eight-bit
			// sub-opcode in bits 12-19 that spans both halfwords, and a twelve-bit displacement in
			// bits 0-11.
			byte bOpCode_p = (byte)Utilities.BitHelper.GetBits(uiInstruction, 28, 4);
			byte bOpCodeExt_p = (byte)Utilities.BitHelper.GetBit(uiInstruction, 23);
			byte bOpCodeExt1_p = (byte)Utilities.BitHelper.GetBits(uiInstruction, 12, 8);
			byte bRn_p = (byte)Utilities.BitHelper.GetBits(uiInstruction, 24, 4);
			UInt16 wDisp_p = (UInt16)Utilities.BitHelper.GetBits(uiInstruction, 0, 12);
			byte bBit_p = (byte)Utilities.BitHelper.GetBits(uiInstruction, 20, 3);

			switch (bOpCode_p)
			{
				case 0x3:			// 0011 xxxx xxxx xxxx xxxx xxxx
					// Bit 23 must be clear; with it set the word drops to the ??? fallback even
					// when bits 12-19 match.
					if (bOpCodeExt_p == 0)		// x0xx
					{
						switch (bOpCodeExt1_p)
						{
							case 0x90:
								// The bit number (0-7) and the register (0-15) print in decimal,
								// and the displacement prints as unpadded hex exactly as encoded,
								// without scaling.
								sb.AppendFormat("BCLR.B\t#{0}, @(0x{1:X}, R{2:D})", bBit_p, wDisp_p, bRn_p);
								return true;
							case 0x91:
								sb.AppendFormat("BSET.B\t#{0}, @(0x{1:X}, R{2:D})", bBit_p, wDisp_p, bRn_p);
								return true;
							case 0x93:
								sb.AppendFormat("BLD\t#{0}, @(0x{1:X}, R{2:D})", bBit_p, wDisp_p, bRn_p);
								return true;
						}
					}
					break;
			}

			// Reached by any group other than 3, by bit 23 set, or by a sub-opcode other than
			// 0x90, 0x91 or 0x93.
			sb.Append("???");
			return false;
		}

		/// <summary>
		/// Decodes one 16-bit word into a mnemonic and operands. On success sb gains exactly one
		/// instruction's text after whatever it already held; on failure it gains ??? and the
		/// method returns false.
		/// </summary>
		public static bool DisassembleInstruction(UInt16 wInstruction,
											UInt32 uiInstructionAddress,
											StringBuilder sb,
											SH_CPU cpu)
		{
			// Each nibble is isolated by shifting it to the top of a UInt16 and back down; the
			// cast to UInt16 drops the bits pushed past bit 15. Example: 0x4B2C gives 4, B, 2 and
			// C, so bOpCode1 (bits 8-11) is 0xB and bOpCode3 (bits 0-3) is 0xC.
			byte bOpCode0_p = (byte)(wInstruction >> 12);
			UInt16 wTemp_p = (UInt16)(wInstruction << 4);
			byte bOpCode1_p = (byte)(wTemp_p >> 12);
			wTemp_p = (UInt16)(wInstruction << 8);
			byte bOpCode2_p = (byte)(wTemp_p >> 12);
			wTemp_p = (UInt16)(wInstruction << 12);
			byte bOpCode3_p = (byte)(wTemp_p >> 12);
			// The low byte, used as a sub-opcode in groups 0 and 4 and as the eight-bit
			// displacement or immediate in groups 7, 8, 9, C, D and E.
			byte bExtOpCode_p = (byte)((bOpCode2_p << 4) | bOpCode3_p);
			// Set only inside the branch and PC-relative cases that print them.
			UInt16 wDisp_p;
			UInt32 uiAddress_p;
			UInt32 uiDisp_p;

			// Fixed words are matched first; only a word equal to none of them is split into
			// fields under default.
			switch (wInstruction)
			{
				case OC_SH_DIV0U:			// 0000 0000 0001 1001
					sb.Append("DIV0U");
					return true;

				case OC_SH_RTS:				// 0000 0000 0000 1011
					sb.Append("RTS");
					return true;

				case OC_SH_NOP:				// 0000 0000 0000 1001
					sb.Append("NOP");
					return true;

				case OC_SH_CLRT:			// 0000 0000 0000 1000
					sb.Append("CLRT");
					return true;

				case OC_SH_CLRS:			// 0000 0000 0100 1000
					sb.Append("CLRS");
					return true;

				case OC_SH_CLRMAC:			// 0000 0000 0010 1000
					sb.Append("CLRMAC");
					return true;

				case OC_SH_RTE:				// 0000 0000 0010 1011
					sb.Append("RTE");
					return true;

				case OC_SH_SETT:			// 0000 0000 0001 1000
					sb.Append("SETT");
					return true;

				case OC_SH_SETS:			// 0000 0000 0101 1000
					sb.Append("SETS");
					return true;

				case OC_SH_SLEEP:			// 0000 0000 0001 1011
					sb.Append("SLEEP");
					return true;

				default:
					// The top nibble picks the instruction group, and each of the sixteen values
					// has a case below.
					switch (bOpCode0_p)
					{
						case 0x0:			// 0000 xxxx xxxx xxxx
							// Group 0 first tries the whole low byte, for forms whose only operand
							// is the register in bits 8-11.
							switch (bExtOpCode_p)
							{
									case 0x2:		// 0x02
										sb.AppendFormat("STC\tSR, R{0:D}", bOpCode1_p);
										break;
									case 0x3:		// 0x03
										sb.AppendFormat("BSRF\tR{0:D}", bOpCode1_p);
										break;
									case 0xa:		// 0x0a
										sb.AppendFormat("STS\tMACH, R{0:D}", bOpCode1_p);
										break;
									case 0x12:		// 0x12
										sb.AppendFormat("STC\tGBR, R{0:D}", bOpCode1_p);
										break;
									case 0x1a:		// 0x1a
										sb.AppendFormat("STS\tMACL, R{0:D}", bOpCode1_p);
										break;
									case 0x22:		// 0x22
										sb.AppendFormat("STC\tVBR, R{0:D}", bOpCode1_p);
										break;
									case 0x23:		// 0x23
										sb.AppendFormat("BRAF\tR{0:D}", bOpCode1_p);
										break;
									case 0x29:		// 0x29
										sb.AppendFormat("MOVT\tR{0:D}", bOpCode1_p);
										break;
									case 0x2a:		// 0x2a
										sb.AppendFormat("STS\tPR, R{0:D}", bOpCode1_p);
										break;
									case 0x5a:		// 0x5a
										sb.AppendFormat("STS\tFPUL, R{0:D}", bOpCode1_p);
										break;
									case 0x6a:		// 0x6a
										sb.AppendFormat("STS\tFPSCR, R{0:D}", bOpCode1_p);
										break;
									// The second switch takes the low nibbles with bit 2 set, so a
									// word that neither switch decodes is unknown.
									default:
										if ((bOpCode3_p & 0x4) == 0)
										{
											sb.Append("???");
											return false;
										}
										break;
							}

							// Reached after a hit in the switch above and after its default when
							// bit 2 is set. No low byte matched above ends in 4-7 or C-F, so such
							// a word finds no case here, while every word let through by the
							// default finds one; a new case above must keep that apart or two
							// mnemonics get appended. Example: 0x0124 has low byte 0x24, unmatched
							// above, and nibble 4, so this prints MOV.B R2, @(R0, R1).
							switch (bOpCode3_p)
							{
								case 0x4:	// 0xx4
									sb.AppendFormat("MOV.B\tR{0:D}, @(R0, R{1:D})", bOpCode2_p, bOpCode1_p);
									break;
								case 0x5:	// 0xx5
									sb.AppendFormat("MOV.W\tR{0:D}, @(R0, R{1:D})", bOpCode2_p, bOpCode1_p);
									break;
								case 0x6:	// 0xx6
									sb.AppendFormat("MOV.L\tR{0:D}, @(R0, R{1:D})", bOpCode2_p, bOpCode1_p);
									break;
								case 0x7:	// 0xx7
									sb.AppendFormat("MUL.L\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xc:	// 0xxc
									sb.AppendFormat("MOV.B\t@(R0, R{0:D}), R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xd:	// 0xxd
									sb.AppendFormat("MOV.W\t@(R0, R{0:D}), R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xe:	// 0xxe
									sb.AppendFormat("MOV.L\t@(R0, R{0:D}), R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xf:	// 0xxf
									sb.AppendFormat("MAC.L\t@R{0:D}+, @R{1:D}+", bOpCode2_p, bOpCode1_p);
									break;
							}
							break;

						case 0x1:			// 0001 xxxx xxxx xxxx
							// Bits 4-7 are the source, bits 8-11 the base, and the low nibble
							// prints unscaled as the displacement. Example: 0x1123 gives MOV.L R2,
							// @(0x03, R1).
							sb.AppendFormat("MOV.L\tR{0:D}, @(0x{1:X2}, R{2:D})", bOpCode2_p, bOpCode3_p, bOpCode1_p);
							break;

						case 0x2:			// 0010 xxxx xxxx xxxx
							// The low nibble picks the operation, with the source register in bits
							// 4-7 and the destination in bits 8-11; nibble 3 has no case, so
							// 0x2123 gives ??? and false.
							switch (bOpCode3_p)
							{
								case 0x0:		// xxx0
									sb.AppendFormat("MOV.B\tR{0:D}, @R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x1:		// xxx1
									sb.AppendFormat("MOV.W\tR{0:D}, @R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x2:		// xxx2
									sb.AppendFormat("MOV.L\tR{0:D}, @R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x4:		// xxx4
									sb.AppendFormat("MOV.B\tR{0:D}, @-R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x5:		// xxx5
									sb.AppendFormat("MOV.W\tR{0:D}, @-R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x6:		// xxx6
									sb.AppendFormat("MOV.L\tR{0:D}, @-R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x7:		// xxx7
									sb.AppendFormat("DIV0S\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x8:		// xxx8
									sb.AppendFormat("TST\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x9:		// xxx9
									sb.AppendFormat("AND\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xa:		// xxxa
									sb.AppendFormat("XOR\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xb:		// xxxb
									sb.AppendFormat("OR\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xc:		// xxxc
									sb.AppendFormat("CMP/STR\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xd:		// xxxd
									sb.AppendFormat("XTRCT\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xe:		// xxxe
									sb.AppendFormat("MULU.W\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xf:		// xxxf
									sb.AppendFormat("MULS.W\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								default:
									sb.Append("???");
									return false;
							}
							break;

						case 0x3:			// 0011 xxxx xxxx xxxx
							// Same register layout as group 2; low nibbles 1 and 9 have no case
							// and give ??? and false.
							switch (bOpCode3_p)
							{
								case 0x0:		// xxx0
									sb.AppendFormat("CMP/EQ\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x2:		// xxx2
									sb.AppendFormat("CMP/HS\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x3:		// xxx3
									sb.AppendFormat("CMP/GE\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x4:		// xxx4)
									sb.AppendFormat("DIV1\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x5:		// xxx5)
									sb.AppendFormat("DMULU.L\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x6:		// xxx6
									sb.AppendFormat("CMP/HI\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x7:		// xxx7
									sb.AppendFormat("CMP/GT\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x8:		// xxx8
									sb.AppendFormat("SUB\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xa:		// xxxa
									sb.AppendFormat("SUBC\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xb:		// xxxb
									sb.AppendFormat("SUBV\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xc:		// xxxc
									sb.AppendFormat("ADD\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xd:		// xxxd
									sb.AppendFormat("DMULS.L\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xe:		// xxxe
									sb.AppendFormat("ADDC\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xf:		// xxxf
									sb.AppendFormat("ADDV\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								default:
									sb.Append("???");
									return false;
							}
							break;

						// Group 4 selects first by the whole low byte, where bits 8-11 name the
						// register; the two-register forms fall through to the nibble check.
						case 0x4:			// 0100 xxxx xxxx xxxx
							switch (bExtOpCode_p)
							{
								// Each of these cases prints the register from bits 8-11. Example:
								// 0x4108 has low byte 0x08 and gives SHLL2 R1. Low bytes 0x0C and
								// 0x0D are caught here with bits 4-7 equal to 0, which is the same
								// text the nibble fallback below would print.
								case 0x00:		// 00xx
									sb.AppendFormat("SHLL\tR{0:D}", bOpCode1_p);
									break;
								case 0x01:		// 01xx
									sb.AppendFormat("SHLR\tR{0:D}", bOpCode1_p);
									break;
								case 0x02:		// 02xx
									sb.AppendFormat("STS.L\tMACH, @-R{0:D}", bOpCode1_p);
									break;
								case 0x03:		// 03xx
									sb.AppendFormat("STC.L\tSR, @-R{0:D}", bOpCode1_p);
									break;
								case 0x04:		// 04xx
									sb.AppendFormat("ROTL\tR{0:D}", bOpCode1_p);
									break;
								case 0x05:		// 05xx
									sb.AppendFormat("ROTR\tR{0:D}", bOpCode1_p);
									break;
								case 0x06:		// 06xx
									sb.AppendFormat("LDS.L\t@R{0:D}+, MACH", bOpCode1_p);
									break;
								case 0x07:		// 07xx
									sb.AppendFormat("LDC.L\t@R{0:D}+, SR", bOpCode1_p);
									break;
								case 0x08:		// 08xx
									sb.AppendFormat("SHLL2\tR{0:D}", bOpCode1_p);
									break;
								case 0x09:		// 09xx
									sb.AppendFormat("SHLR2\tR{0:D}", bOpCode1_p);
									break;
								case 0x0a:		// 0Axx
									sb.AppendFormat("LDS\tR{0:D}, MACH", bOpCode1_p);
									break;
								case 0x0b:		// 0Bxx
									sb.AppendFormat("JSR\t@R{0:D}", bOpCode1_p);
									break;
								case 0x0c:		// 0Cxx
									sb.AppendFormat("SHAD\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x0d:		// 0Dxx
									sb.AppendFormat("SHLD\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x0e:		// 0Exx
									sb.AppendFormat("LDC\tR{0:D}, SR", bOpCode1_p);
									break;
								case 0x10:		// 10xx
									sb.AppendFormat("DT\tR{0:D}", bOpCode1_p);
									break;
								case 0x11:		// 11xx
									sb.AppendFormat("CMP/PZ\tR{0:D}", bOpCode1_p);
									break;
								case 0x12:		// 12xx
									sb.AppendFormat("STS.L\tMACL, @-R{0:D}", bOpCode1_p);
									break;
								case 0x13:		// 13xx
									sb.AppendFormat("STC.L\tGBR, @-R{0:D}", bOpCode1_p);
									break;
								case 0x15:		// 15xx
									sb.AppendFormat("CMP/PL\tR{0:D}", bOpCode1_p);
									break;
								case 0x16:		// 16xx
									sb.AppendFormat("LDS.L\t@R{0:D}+, MACL", bOpCode1_p);
									break;
								case 0x17:		// 17xx
									sb.AppendFormat("LDC.L\t@R{0:D}+, GBR", bOpCode1_p);
									break;
								case 0x18:		// 18xx
									sb.AppendFormat("SHLL8\tR{0:D}", bOpCode1_p);
									break;
								case 0x19:		// 19xx
									sb.AppendFormat("SHLR8\tR{0:D}", bOpCode1_p);
									break;
								case 0x1a:		// 1Axx
									sb.AppendFormat("LDS\tR{0:D}, MACL", bOpCode1_p);
									break;
								case 0x1b:		// 1Bxx
									sb.AppendFormat("TAS.B\t@R{0:D}", bOpCode1_p);
									break;
								case 0x1e:		// 1Exx
									sb.AppendFormat("LDC\tR{0:D}, GBR", bOpCode1_p);
									break;
								case 0x20:		// 20xx
									sb.AppendFormat("SHAL\tR{0:D}", bOpCode1_p);
									break;
								case 0x21:		// 21xx
									sb.AppendFormat("SHAR\tR{0:D}", bOpCode1_p);
									break;
								case 0x22:		// 22xx
									sb.AppendFormat("STS.L\tPR, @-R{0:D}", bOpCode1_p);
									break;
								case 0x23:		// 23xx
									sb.AppendFormat("STC.L\tVBR, @-R{0:D}", bOpCode1_p);
									break;
								case 0x24:		// 24xx
									sb.AppendFormat("ROTCL\tR{0:D}", bOpCode1_p);
									break;
								case 0x25:		// 25xx
									sb.AppendFormat("ROTCR\tR{0:D}", bOpCode1_p);
									break;
								case 0x26:		// 26xx
									sb.AppendFormat("LDS.L\t@R{0:D}+, PR", bOpCode1_p);
									break;
								case 0x27:		// 27xx
									sb.AppendFormat("LDC.L\t@R{0:D}+, VBR", bOpCode1_p);
									break;
								case 0x28:		// 28xx
									sb.AppendFormat("SHLL16\tR{0:D}", bOpCode1_p);
									break;
								case 0x29:		// 29xx
									sb.AppendFormat("SHLR16\tR{0:D}", bOpCode1_p);
									break;
								case 0x2a:		// 2Axx
									sb.AppendFormat("LDS\tR{0:D}, PR", bOpCode1_p);
									break;
								case 0x2b:		// 2Bxx
									sb.AppendFormat("JMP\t@R{0:D}", bOpCode1_p);
									break;
								case 0x2e:		// 2Exx
									sb.AppendFormat("LDC\tR{0:D}, VBR", bOpCode1_p);
									break;
								case 0x52:		// 52xx
									sb.AppendFormat("STS.L\tFPUL, @-R{0:D}", bOpCode1_p);
									break;
								case 0x5A:		// 5Axx
									sb.AppendFormat("LDS\tR{0:D}, FPUL", bOpCode1_p);
									break;
								case 0x56:		// 56xx
									sb.AppendFormat("LDS.L\t@R{0:D}+, FPUL", bOpCode1_p);
									break;
								case 0x62:		// 62xx
									sb.AppendFormat("STS.L\tFPSCR, @-R{0:D}", bOpCode1_p);
									break;
								case 0x66:		// 66xx
									sb.AppendFormat("LDS.L\t@R{0:D}+, FPSCR", bOpCode1_p);
									break;
								case 0x6A:		// 6Axx
									sb.AppendFormat("LDS\tR{0:D}, FPSCR", bOpCode1_p);
									break;
								default:
									// A low byte that matched no case above is read as a
									// two-register form by its low nibble. Example: 0x412F has
									// unmatched low byte 0x2F and nibble F, giving MAC.W @R2+,
									// @R1+.
									switch(bOpCode3_p)
									{
										case 0x0f:		// xxxF
											sb.AppendFormat("MAC.W\t@R{0:D}+, @R{1:D}+", bOpCode2_p, bOpCode1_p);
											break;
										case 0x0c:		// xxxC
											sb.AppendFormat("SHAD\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
											break;
										case 0x0d:		// xxxD
											sb.AppendFormat("SHLD\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
											break;
										default:
											sb.Append("???");
											return false;
									}
									break;
							}
							break;

						case 0x5:			// 0101 xxxx xxxx xxxx
							// The low nibble prints unscaled as the displacement, bits 4-7 are the
							// base and bits 8-11 the destination. Example: 0x5123 gives MOV.L
							// @(0x03, R2), R1.
							sb.AppendFormat("MOV.L\t@(0x{0:X2}, R{1:D}), R{2:D}", bOpCode3_p, bOpCode2_p, bOpCode1_p);
							break;

						case 0x6:			// 0110 xxxx xxxx xxxx
							// The low nibble picks the operation, the source is bits 4-7 and the
							// destination bits 8-11. Example: 0x6123 gives MOV R2, R1.
							switch (bOpCode3_p)
							{
								case 0x0:		// xxx0
									sb.AppendFormat("MOV.B\t@R{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x1:		// xxx1
									sb.AppendFormat("MOV.W\t@R{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x2:		// xxx2
									sb.AppendFormat("MOV.L\t@R{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x3:		// xxx3
									sb.AppendFormat("MOV\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x4:		// xxx4
									sb.AppendFormat("MOV.B\t@R{0:D}+, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x5:		// xxx5
									sb.AppendFormat("MOV.W\t@R{0:D}+, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x6:		// xxx6
									sb.AppendFormat("MOV.L\t@R{0:D}+, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x7:		// xxx7
									sb.AppendFormat("NOT\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x8:		// xxx8
									sb.AppendFormat("SWAP.B\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x9:		// xxx9
									sb.AppendFormat("SWAP.W\t@R{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xa:		// xxxa
									sb.AppendFormat("NEGC\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xb:		// xxxb
									sb.AppendFormat("NEG\tR{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xc:		// xxxc
									sb.AppendFormat("EXTU.B\t@R{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xd:		// xxxd
									sb.AppendFormat("EXTU.W\t@R{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xe:		// xxxe
									sb.AppendFormat("EXTS.B\t@R{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xf:		// xxxf
									sb.AppendFormat("EXTS.W\t@R{0:D}, R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								default:
									sb.Append("???");
									return false;
							}
							break;

						case 0x7:			// 0111 xxxx xxxx xxxx
							// The immediate prints as its unsigned two-digit hex byte. Example:
							// 0x71FF gives ADD #0xFF, R1.
							sb.AppendFormat("ADD\t#0x{0:X2}, R{1:D}", bExtOpCode_p, bOpCode1_p);
							break;

						case 0x8:			// 1000 xxxx xxxx xxxx
							// Bits 8-11 pick the operation. The byte and word moves take the
							// register from bits 4-7 and the displacement from the low nibble,
							// while the compare and branches use the whole low byte. Values 2, 3,
							// 6, 7, A, C and E give ??? and false.
							switch (bOpCode1_p)
							{
								case 0x0:		// xx0x
									sb.AppendFormat("MOV.B\tR0, @(0x{0:X2}, R{1:D})", bOpCode3_p, bOpCode2_p);
									break;
								case 0x1:		// xx1x
									sb.AppendFormat("MOV.W\tR0, @(0x{0:X2}, R{1:D})", bOpCode3_p, bOpCode2_p);
									break;
								case 0x4:		// xx4x
									sb.AppendFormat("MOV.B\t@(0x{0:X2}, R{1:D}), R0", bOpCode3_p, bOpCode2_p);
									break;
								case 0x5:		// xx5x
									sb.AppendFormat("MOV.W\t@(0x{0:X2}, R{1:D}), R0", bOpCode3_p, bOpCode2_p);
									break;
								case 0x8:		// xx8x
									// The immediate prints as two hex digits with no 0x prefix.
									// Example: 0x8805 gives CMP/EQ #05, R0.
									sb.AppendFormat("CMP/EQ\t#{0:X2}, R0", bExtOpCode_p);
									break;
								case 0x9:		// xx9x
									{
										// The byte is widened before doubling, so the offset
										// reaches at most 0x1FE plus 4. Example: at 0x00001000
										// with 0x10 the target is 0x00001024; BF below uses the
										// same sum.
										UInt32 uiAdr_l = (UInt32)((UInt32)uiInstructionAddress + (bExtOpCode_p * 2) + 4);
										sb.AppendFormat("BT\t0x{0:X2}  (@{1:X8})", bExtOpCode_p, uiAdr_l);
									}
									break;
								case 0xb:		// xxbx
									{
										UInt32 uiAdr_l = (UInt32)((UInt32)uiInstructionAddress + (bExtOpCode_p * 2) + 4);
										sb.AppendFormat("BF\t0x{0:X2}  (@{1:X8})", bExtOpCode_p, uiAdr_l);
									}
									break;
								case 0xd:		// xxdx
									sb.AppendFormat("BT/S\t0x{0:X2}", bExtOpCode_p);
									break;
								case 0xf:		// xxfx
									sb.AppendFormat("BF/S\t0x{0:X2}", bExtOpCode_p);
									break;
								default:
									sb.Append("???");
									return false;
							}
							break;

						case 0x9:			// 1001 xxxx xxxx xxxx
							// The target is the address plus 4 plus twice the displacement, not
							// rounded, as word loads need only 2-byte alignment. Example: at
							// 0x00001002 with 0, the target is 0x00001006.
							uiAddress_p = (UInt32)((UInt32)uiInstructionAddress+ (bExtOpCode_p * 2) + 4);
							sb.AppendFormat("MOV.W\t@(0x{0:X2}, PC), R{1:D}  (0x{2:X8})", bExtOpCode_p, bOpCode1_p, uiAddress_p);
							break;

						case 0xa:			// 1010 xxxx xxxx xxxx
							// The low 12 bits are the displacement in halfwords.
							uiDisp_p = (UInt32)(wInstruction & 0xfff);		// 1010 0000 0000 0000
							// Bit 11 is the sign. Filling bits 12-31 makes the unsigned multiply
							// and add wrap modulo 2^32 into a backward target. Example: at
							// 0x00001000 with 0xFFE, the displacement becomes 0xFFFFFFFE, doubling
							// gives 0xFFFFFFFC, and adding 0x1004 wraps to 0x00001000.
							if ((uiDisp_p & 0x800) == 0x800)
							{
								uiDisp_p |= 0xFFFFF000;
							}
							// A forward example: 0xA010 at 0x00001000 gives 0x00001000 + 0x20 + 4
							// = 0x00001024.
							uiAddress_p = (UInt32)((UInt32)uiInstructionAddress + (uiDisp_p * 2) + 4);
							// X3 is only a minimum width, so a sign-filled displacement prints all
							// eight digits, for example FFFFFFFE.
							sb.AppendFormat("BRA\t0x{0:X3} (@{1:X8})", uiDisp_p, uiAddress_p);
							break;

						case 0xb:			// 1011 xxxx xxxx xxxx
							// Shifting left then right within a UInt16 keeps the low 12 bits as an
							// unsigned value, and no target address is computed here. Example:
							// 0xB123 prints BSR 0x123.
							wDisp_p = (UInt16)(wInstruction << 4);
							wDisp_p = (UInt16)(wDisp_p >> 4);
							sb.AppendFormat("BSR\t0x{0:X3}", wDisp_p);
							break;

						case 0xc:			// 1100 xxxx xxxx xxxx
							// Bits 8-11 pick the operation and the low byte is the displacement or
							// immediate; all sixteen values have a case.
							switch (bOpCode1_p)
							{
								case 0x0:		// xx0x
									sb.AppendFormat("MOV.B\tR0, @(0x{0:X2}, GBR)", bExtOpCode_p);
									break;
								case 0x1:		// xx1x
									sb.AppendFormat("MOV.W\tR0, @(0x{0:X2}, GBR)", bExtOpCode_p);
									break;
								case 0x2:		// xx2x
									sb.AppendFormat("MOV.L\tR0, @(0x{0:X2}, GBR)", bExtOpCode_p);
									break;
								case 0x3:		// xx3x
									sb.AppendFormat("TRAPA\t#0x{0:X2}", bExtOpCode_p);
									break;
								case 0x4:		// xx4x
									sb.AppendFormat("MOV.B\t@(0x{0:X2}, GBR), R0", bExtOpCode_p);
									break;
								case 0x5:		// xx5x
									sb.AppendFormat("MOV.W\t@(0x{0:X2}, GBR), R0", bExtOpCode_p);
									break;
								case 0x6:		// xx6x
									sb.AppendFormat("MOV.L\t@(0x{0:X2}, GBR), R0", bExtOpCode_p);
									break;
								case 0x7:		// xx7x
									// The PC is rounded down to a multiple of 4. Example: at
									// 0x00001000 or 0x00001002 with 0x02, the address is 0x0000100C.
									uiAddress_p = (UInt32)(((UInt32)uiInstructionAddress & 0xfffffffc) + (bExtOpCode_p * 4) + 4);
									sb.AppendFormat("MOVA\t@(0x{0:X2}, PC), R0  (@{1:X8})", bExtOpCode_p, uiAddress_p);
									break;
								case 0x8:		// xx8x
									sb.AppendFormat("TST\t0x{0:X2}, R0", bExtOpCode_p);
									break;
								case 0x9:		// xx9x
									sb.AppendFormat("AND\t0x{0:X2}, R0", bExtOpCode_p);
									break;
								case 0xa:		// xxax
									sb.AppendFormat("XOR\t0x{0:X2}, R0", bExtOpCode_p);
									break;
								case 0xb:		// xxbx
									sb.AppendFormat("OR\t0x{0:X2}, R0", bExtOpCode_p);
									break;
								case 0xc:		// xxcx
									sb.AppendFormat("TST.B\t0x{0:X2}, @(R0, GBR)", bExtOpCode_p);
									break;
								case 0xd:		// xxdx
									sb.AppendFormat("AND.B\t0x{0:X2}, @(R0, GBR)", bExtOpCode_p);
									break;
								case 0xe:		// xxex
									sb.AppendFormat("XOR.B\t0x{0:X2}, @(R0, GBR)", bExtOpCode_p);
									break;
								case 0xf:		// xxfx
									sb.AppendFormat("OR.B\t0x{0:X2}, @(R0, GBR)", bExtOpCode_p);
									break;
								default:
									sb.Append("???");
									return false;
							}
							break;

						case 0xd:			// 1101 xxxx xxxx xxxx
							// The sum is rounded down to a multiple of 4. Because the displacement
							// times 4 plus 4 is already such a multiple, this equals rounding the
							// address first as MOVA does. Example: at 0x00001002 with 0x01 the sum
							// is 0x0000100A, masked to 0x00001008.
							uiAddress_p = (UInt32)((UInt32)uiInstructionAddress + (bExtOpCode_p * 4) + 4);
							uiAddress_p &= 0xfffffffc;
							sb.AppendFormat("MOV.L\t@(0x{0:X2}, PC), R{1:D} (@{2:X8})", bExtOpCode_p, bOpCode1_p, uiAddress_p);
							break;

						case 0xe:			// 1110 xxxx xxxx xxxx
							// The immediate prints as its unsigned two-digit hex byte, with the
							// destination from bits 8-11.
							sb.AppendFormat("MOV\t#0x{0:X2}, R{1:D}", bExtOpCode_p, bOpCode1_p);
							break;

						case 0xf:			// 1111 xxxx xxxx xxxx
							// The low nibble picks the operation. Two-register forms take FRm from
							// bits 4-7 and FRn from bits 8-11, and nibble F has no case, so it
							// gives ??? and false.
							switch (bOpCode3_p)
							{
								case 0x0:		// xxx0
									sb.AppendFormat("FADD\tFR{0:D}, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x1:		// xxx1
									sb.AppendFormat("FSUB\tFR{0:D}, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x2:		// xxx2
									sb.AppendFormat("FMUL\tFR{0:D}, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x3:		// xxx3
									sb.AppendFormat("FDIV\tFR{0:D}, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x4:		// xxx4
									sb.AppendFormat("FCMP/EQ\tFR{0:D}, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x5:		// xxx5
									sb.AppendFormat("FCMP/GT\tFR{0:D}, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x6:		// xxx6
									sb.AppendFormat("FMOV.S\t@(R0, R{0:D}), FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x7:		// xxx7
									sb.AppendFormat("FMOV.S\tFR{0:D}, @(R0, R{1:D})", bOpCode2_p, bOpCode1_p);
									break;
								case 0x8:		// xxx8
									sb.AppendFormat("FMOV.S\t@R{0:D}, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0x9:		// xxx9
									sb.AppendFormat("FMOV.S\t@R{0:D}+, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xa:		// xxxa
									sb.AppendFormat("FMOV.S\tFR{0:D}, @R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xb:		// xxxb
									sb.AppendFormat("FMOV.S\tFR{0:D}, @-R{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xc:		// xxxc
									sb.AppendFormat("FMOV.S\tFR{0:D}, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								case 0xd:		// xxxd
									// With low nibble D, bits 4-7 pick a single-operand form on
									// the register in bits 8-11; values 7 and C-F have no case.
									switch(bOpCode2_p)
									{
										case 0x0:	// xx0d
											sb.AppendFormat("FSTS\tFPUL, FR{0:D}", bOpCode1_p);
											break;
										case 0x1:	// xx1d
											sb.AppendFormat("FLDS\tFR{0:D}, FPUL", bOpCode1_p);
											break;
										case 0x2:	// xx2d
											sb.AppendFormat("FLOAT\tFPUL, FR{0:D}", bOpCode1_p);
											break;
										case 0x3:	// xx3d
											sb.AppendFormat("FTRC\tFR{0:D}, FPUL", bOpCode1_p);
											break;
										case 0x4:	// xx4d
											sb.AppendFormat("FNEG\tFR{0:D}", bOpCode1_p);
											break;
										case 0x5:	// xx5d
											sb.AppendFormat("FABS\tFR{0:D}", bOpCode1_p);
											break;
										case 0x6:	// xx6d
											sb.AppendFormat("FSQRT\tFR{0:D}", bOpCode1_p);
											break;
										case 0x8:	// xx8x
											sb.AppendFormat("FLDI0\tFR{0:D}", bOpCode1_p);
											break;
										case 0x9:	// xx9x
											sb.AppendFormat("FLDI1\tFR{0:D}", bOpCode1_p);
											break;
										case 0xa:	// xxax SH4 only
											// The comparison uses the enum's byte values, so SH_4
											// (4) and SH_2A (5) print the conversion, while SH_1
											// to SH_3 get ??? and false.
											if (cpu >= SH_CPU.SH_4)
											{
												sb.AppendFormat("FCNVSD\tFPUL, FR{0:D}", bOpCode1_p);
											}
											else
											{
												sb.Append("???");
												return false;
											}
											break;
										case 0xb:	// xxbx SH4 only
											if (cpu >= SH_CPU.SH_4)
											{
												sb.AppendFormat("FCNVDS\tFR{0:D}, FPUL", bOpCode1_p);
											}
											else
											{
												sb.Append("???");
												return false;
											}
											break;
										default:
											sb.Append("???");
											return false;
									}
									break;
								case 0xe:		// xxxe
									sb.AppendFormat("FMAC\tFR0, FR{0:D}, FR{1:D}", bOpCode2_p, bOpCode1_p);
									break;
								default:
									sb.Append("???");
									return false;
							}
							break;
						default:
							sb.Append("???");
							return false;
					}
					// Every group that decoded its word breaks to here; each failing path has
					// already appended ??? and returned false.
					return true;
			}
		}
	}
}
