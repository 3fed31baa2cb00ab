/*
 * Turns 32-bit instruction words into assembler text. DisassembleInstruction is the only public
 * entry: it formats one listing line and reports whether decoding succeeded. Disassemble sends
 * words with bits 31 and 30 set to the jump decoder, bit 31 alone to the load/store decoder, and
 * the rest through four opcode tests on the 7-bit field at bit 25. Shared helpers pull register
 * names, sign-extended constants, conditions and size, sign and update suffixes out of fixed bit
 * fields. Every decoder puts "???" or a '?' into its text for encodings it does not accept, and
 * that marker is how failure reaches the caller.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using System.Text;

namespace PELTELOR.ElreVia.CodexPIC
{
	public abstract class xPICDisassembler
	{
		/// <summary>
		/// Appends address, a "BP" marker or two spaces, the raw word and the text, hex fields
		/// eight digits wide: address 0x100 and word 0x12345678 start "00000100    12345678:  ".
		/// Returns false whenever the text holds a '?', which covers any undecodable field,
		/// including a bracketed "[???]" condition or a '?' size letter.
		/// </summary>
		public static bool DisassembleInstruction(uint uiInstruction, uint uiInstructionAddress, bool bBreakpoint, StringBuilder sb)
		{
			string disassembledInstruction = Disassemble(uiInstruction, uiInstructionAddress);
			string stBreakPoint = "  ";
			if (bBreakpoint) stBreakPoint = "BP";
			sb.AppendFormat("{0:X8} {1} {2:X8}:  {3}\r\n", uiInstructionAddress, stBreakPoint, uiInstruction, disassembledInstruction);
			if (disassembledInstruction.IndexOf('?') >= 0) return false;

			return true;
		}
		private static string Disassemble(uint uiInstruction, uint uiInstructionAddress)
		{
			// Bit 31 set selects the two non-ALU classes; bit 30 then picks jumps (11) or loads
			// and stores (10).
			bool boct30 = BitHelper.GetBit(uiInstruction, 31) == 1;
			if (boct30)
			{
				bool boct29 = BitHelper.GetBit(uiInstruction, 30) == 1;
				if (boct29)
				{
					return DisassembleJumpsAndSpecial(uiInstruction, uiInstructionAddress);
				}
				else
				{
					return DisassembleLoadStore(uiInstruction, uiInstructionAddress);
				}
			}

			string stOpCode = "???";

			// With bit 31 clear the opcode is 0x00–0x3F. The four opcode sets below are disjoint,
			// so their order changes no result; shift/rotate and inc/dec take a 4-bit constant as
			// second source, the ALU group a register.
			if (IsStandardAluCommand(uiInstruction, out stOpCode))
			{
				return DisassembleStdCommands(uiInstruction, stOpCode, false);
			}
			else if (IsShiftRotateCommand(uiInstruction, out stOpCode))
			{
				return DisassembleStdCommands(uiInstruction, stOpCode, true);
			}
			else if (IsMultiplicationCommand(uiInstruction, out stOpCode))
			{
				return DisassembleMultiplicationCommands(uiInstruction, stOpCode);
			}
			else if (IsIncrementDecrementCommand(uiInstruction, out stOpCode))
			{
				return DisassembleStdCommands(uiInstruction, stOpCode, true);
			}
			else
			{
				return "???";
			}
		}
		/// <summary>
		/// Accepts 32 opcodes, the plain lsl, lsr, asr and rol among them; the name is left-aligned
		/// and padded to nine characters so operands start in one column.
		/// </summary>
		private static bool IsStandardAluCommand(uint uiInstruction, out string stOpCode)
		{
			stOpCode = "???";
			OPCODE eOpCode = (OPCODE)(byte)BitHelper.GetBits(uiInstruction, 25, 7);
			switch (eOpCode)
			{
				case OPCODE.add:
				case OPCODE.nor:
				case OPCODE.bs:
				case OPCODE.inv:
				case OPCODE.nimp:
				case OPCODE.addus:
				case OPCODE.xor:
				case OPCODE.nand:
				case OPCODE.and:
				case OPCODE.xnor:
				case OPCODE.addss:
				case OPCODE.imp:
				case OPCODE.mov:
				case OPCODE.bbe:
				case OPCODE.or:
				case OPCODE.addc:
				case OPCODE.sub:
				case OPCODE.subus:
				case OPCODE.subss:
				case OPCODE.subc:
				case OPCODE.lsl:
				case OPCODE.lsr:
				case OPCODE.asr:
				case OPCODE.rol:
				case OPCODE.maxu:
				case OPCODE.maxs:
				case OPCODE.minu:
				case OPCODE.mins:
				case OPCODE.clz:
				case OPCODE.clo:
				case OPCODE.mean:
				case OPCODE.clmsb:
					stOpCode = string.Format("{0,-9}", eOpCode.ToString());
					return true;

				default:
					return false;
			}
		}
		private static bool IsShiftRotateCommand(uint uiInstruction, out string stOpCode)
		{
			stOpCode = "???";
			OPCODE eOpCode = (OPCODE)(byte)BitHelper.GetBits(uiInstruction, 25, 7);
			switch (eOpCode)
			{
				case OPCODE.lsl_h:
				case OPCODE.lsr_h:
				case OPCODE.asr_h:
				case OPCODE.rol_h:
				case OPCODE.lsl_l:
				case OPCODE.lsr_l:
				case OPCODE.asr_l:
				case OPCODE.rol_l:
					// rol_h and rol_l whose destination field at bit 21 holds 15 (printed z0) are
					// named cmp; DisassembleStdCommands still prints that z0 destination.
					if ((eOpCode == OPCODE.rol_h || eOpCode == OPCODE.rol_l) && BitHelper.GetBits(uiInstruction, 21, 4) == 15)
					{
						stOpCode = string.Format("{0,-9}", "cmp");
						return true;
					}
					stOpCode = string.Format("{0,-9}", eOpCode.ToString());
					return true;

				default:
					return false;
			}
		}
		private static bool IsIncrementDecrementCommand(uint uiInstruction, out string stOpCode)
		{
			stOpCode = "???";
			OPCODE eOpCode = (OPCODE)(byte)BitHelper.GetBits(uiInstruction, 25, 7);
			switch (eOpCode)
			{
				case OPCODE.inc:
				case OPCODE.dec:
					stOpCode = string.Format("{0,-9}", eOpCode.ToString());
					return true;

				default:
					return false;
			}
		}
		/// <summary>
		/// Destination at bit 21; second source at bit 17, a register or, when bSmallConstant, an
		/// unsigned 4-bit constant 0–15. The 2-bit mode at bit 15 then picks a PC-relative,
		/// absolute, immediate or conditional register/memory operand.
		/// </summary>
		private static string DisassembleStdCommands(uint uiInstruction, string stOpCode, bool bSmallConstant)
		{
			OPCODE eOpCode = (OPCODE)(byte)BitHelper.GetBits(uiInstruction, 25, 7);
			string stDestReg = FormatReg(uiInstruction, 21);
			string stSrcReg2 = "???";
			if (!bSmallConstant)
				stSrcReg2 = FormatReg(uiInstruction, 17);

			else
			{
				byte byConstant1 = (byte)BitHelper.GetBits(uiInstruction, 17, 4);
				stSrcReg2 = string.Format("#{0}", byConstant1);
			}

			byte by30 = (byte)BitHelper.GetBits(uiInstruction, 15, 2);
			switch (by30)
			{
				case 0:
					// Mode 0: low 15 bits sign-extended and scaled by 4, so field 0x7FFF gives -4
					// and 0x0003 gives 12.
					int iSignedOffsetPcRel = GetSignedConstant(uiInstruction, 15) << 2;

					return string.Format("{0}{1}, [pc + #{2}], {3}", stOpCode, stDestReg, iSignedOffsetPcRel, stSrcReg2);

				case 1:
					// Mode 1: low 15 bits unsigned, scaled by 4 and shown in hex, so 0x0010 prints
					// as #h40.
					uint uiOffsetAbs = BitHelper.GetBits(uiInstruction, 0, 15) << 2;

					return string.Format("{0}{1}, [#h{2:X}], {3}", stOpCode, stDestReg, uiOffsetAbs, stSrcReg2);

				case 2:
					// Mode 2: a signed 15-bit immediate. mov drops the second source; rol with a
					// register source and destination z0 prints as cmp of that source against the
					// immediate.
					int iSignedConstant = GetSignedConstant(uiInstruction, 15);
					if (eOpCode == OPCODE.mov)
					{
						return string.Format("{0}{1}, #{2}", stOpCode, stDestReg, iSignedConstant);
					}
					if (eOpCode == OPCODE.rol && !bSmallConstant && stDestReg == "z0")
						return string.Format("{0,-9}{1}, #{2}", "cmp", stSrcReg2, iSignedConstant);
	
					return string.Format("{0}{1}, #{2}, {3}", stOpCode, stDestReg, iSignedConstant, stSrcReg2);

				case 3:
					// Mode 3 is conditional, the condition from bits 4–8 in brackets, or nothing
					// for always. Bit 14 clear means a third register in bits 0–3, accepted only
					// while the 5-bit shift amount at bit 9 is zero; a nonzero amount ends in
					// "???".
					string stCondition = GetCondition(uiInstruction, false);

					if (BitHelper.GetBit(uiInstruction, 14) == 0)
					{
						uint uiShamt = (uint)BitHelper.GetBits(uiInstruction, 9, 5);
						if (uiShamt == 0)
						{
							string stSrcReg3 = FormatReg(uiInstruction, 0);
							if (eOpCode == OPCODE.mov)
								return string.Format("{0}{1}{2}, {3}", stCondition, stOpCode, stDestReg, stSrcReg3);

							else if (eOpCode == OPCODE.rol && !bSmallConstant && stDestReg == "z0")
								return string.Format("{0}{1,-9}{2}, {3}", stCondition, "cmp", stSrcReg3, stSrcReg2);

							return string.Format("{0}{1}{2}, {3}, {4}", stCondition, stOpCode, stDestReg, stSrcReg3, stSrcReg2);
						}
					}
					else
					{
						string stMas;
						string stSign;
						string stPreinc;
						// Bit 14 set means a memory operand: bits 9–12 give size, sign and pointer
						// update, bits 0–2 the pointer register, bit 13 chooses [pc + rN] or [rN],
						// and bit 3 must be clear.
						GetMasSignPreinc(uiInstruction, out stMas, out stSign, out stPreinc);

						string stWRegister = GetWReg(uiInstruction, stPreinc);
						if (BitHelper.GetBit(uiInstruction, 13) == 0)
						{
							if (BitHelper.GetBit(uiInstruction, 3) == 0)
								return string.Format("{0}{1}{2}, {3}[pc + {4}]{5}, {6}", stCondition, stOpCode, stDestReg, stSign, stWRegister, stMas, stSrcReg2);
						}
						else
						{
							if (BitHelper.GetBit(uiInstruction, 3) == 0)
								return string.Format("{0}{1}{2}, {3}[{4}]{5}, {6}", stCondition, stOpCode, stDestReg, stSign, stWRegister, stMas, stSrcReg2);
						}
					}
					break;
			}

			return "???";
		}
		private static bool IsMultiplicationCommand(uint uiInstruction, out string stOpCode)
		{
			stOpCode = "???";
			OPCODE eOpCode = (OPCODE)(byte)BitHelper.GetBits(uiInstruction, 25, 7);
			switch (eOpCode)
			{
				case OPCODE.mulu:
				case OPCODE.muls:
					stOpCode = string.Format("{0,-9}", eOpCode.ToString());
					return true;

				default:
					return false;
			}
		}
		/// <summary>
		/// Multiply uses its own layout: high register at bit 17, bit 16 must be set, and the 4-bit
		/// field at bit 21 prints u10 for 15, u32 for 13, otherwise a register name. Bit 15 works
		/// like modes 2 and 3 above: clear gives a signed 15-bit immediate, set a conditional
		/// register in bits 0–3 with bits 9–14 all zero.
		/// </summary>
		private static string DisassembleMultiplicationCommands(uint uiInstruction, string stOpCode)
		{
			string stRegHigh = FormatReg(uiInstruction, 17);
			if (BitHelper.GetBit(uiInstruction, 16) != 1)
				return "???";

			byte byDataSize = (byte)BitHelper.GetBits(uiInstruction, 21, 4);
			string stDataSize = "???";
			if (byDataSize == 15)
				stDataSize = "u10";
			else if (byDataSize == 13)
				stDataSize = "u32";
			else
				stDataSize = FormatReg(uiInstruction, 21);

			if (BitHelper.GetBit(uiInstruction, 15) == 0)
			{
				int iSignedConstant = GetSignedConstant(uiInstruction, 15);
				return string.Format("{0}{1}, #{2}, {3}", stOpCode, stDataSize, iSignedConstant, stRegHigh);

			}
			if (BitHelper.GetBits(uiInstruction, 9, 6) == 0)
			{
				string stCondition = GetCondition(uiInstruction, false);
				string stSrcReg = FormatReg(uiInstruction, 0);
				return string.Format("{0}{1}{2}, {3}, {4} ", stCondition, stOpCode, stDataSize, stSrcReg, stRegHigh);
			}

			return "???";
		}
		/// <summary>
		/// The field at bit 25 is the loaded or stored register, the field at bit 21 the base. Bit
		/// 29 chooses load (0) or store (1), bit 20 the offset form (0) or the immediate and
		/// indexed forms (1).
		/// </summary>
		private static string DisassembleLoadStore(uint uiInstruction, uint uiInstructionAddress)
		{
			if (BitHelper.GetBits(uiInstruction, 30, 2) != 2)
				return "???";

			string stDestReg = FormatReg(uiInstruction, 25);
			string stSrcReg1 = FormatReg(uiInstruction, 21);

			if (BitHelper.GetBit(uiInstruction, 29) == 0)
			{
				if (BitHelper.GetBit(uiInstruction, 20) == 0)
				{
					char cMas = GetMas(uiInstruction);
					string stSignextension = GetSignextension(uiInstruction);
					// A signed 17-bit offset scaled by access size: d times 4, w times 2, b
					// unchanged. Size code 3 yields '?', which fails the line.
					int iOffset = GetSignedConstant(uiInstruction, 17);
					if (cMas == 'd')
						iOffset <<= 2;

					else if (cMas == 'w')
						iOffset <<= 1;

					string stTarget = string.Empty;
					// For base 13 (pc) the target is instruction address plus scaled offset:
					// address 0x100, offset field 0x1FFFF and size d give -4 and print
					// (0x000000FC).
					int iAbsoluteTargetAddress = (int)uiInstructionAddress + iOffset;
					uint uibase = BitHelper.GetBits(uiInstruction, 21, 4);
					if (uibase == 13)
						stTarget = string.Format("(0x{0:X8})", iAbsoluteTargetAddress);

					return string.Format("{0,-9}{1}, {2}[{3} + #{4}]{5}    {6}", "load", stDestReg, stSignextension, stSrcReg1, iOffset, cMas, stTarget);

				}
				else
				{
					// Bit 19 clear with base field 0 loads a signed 19-bit immediate; bit 19 set
					// with bits 13–16 and bit 3 clear is a conditional indexed load with a swap
					// suffix from bits 17–18.
					if (BitHelper.GetBit(uiInstruction, 19) == 0 && BitHelper.GetBits(uiInstruction, 21, 4) == 0)
					{
						int iSignedOffset = GetSignedConstant(uiInstruction, 19);
						return string.Format("{0,-9}{1}, #{2}", "load", stDestReg, iSignedOffset);

					}
					else if (BitHelper.GetBit(uiInstruction, 19) == 1 && BitHelper.GetBits(uiInstruction, 13, 4) == 0 && BitHelper.GetBit(uiInstruction, 3) == 0)
					{
						string stSwap = GetSwap(uiInstruction);
						string stCondition = GetCondition(uiInstruction, false);

						string stMas;
						string stSign;
						string stPreinc;
						GetMasSignPreinc(uiInstruction, out stMas, out stSign, out stPreinc);
						string stWRegister = GetWReg(uiInstruction, stPreinc);
						uint uibase = BitHelper.GetBits(uiInstruction, 21, 4);
						// Base 15 (z0) prints only the pointer register, with no base.
						if (uibase == 15)
						{

							return string.Format("{0}{1,-9}{2}, {3}[{4}]{5}{6}", stCondition, "load", stDestReg, stSign, stWRegister, stMas, stSwap);

						}
						return string.Format("{0}{1,-9}{2}, {3}[{4} + {5}]{6}{7}", stCondition, "load", stDestReg, stSign, stSrcReg1, stWRegister, stMas, stSwap);
					}
				}
			}
			else
			{
				if (BitHelper.GetBit(uiInstruction, 20) == 0)
				{

					// The store offset form needs bit 17 clear; size and signed 17-bit offset are
					// read as in the load form.
					if (BitHelper.GetBit(uiInstruction, 17) == 0)
					{
						char cMas = GetMas(uiInstruction);
						int iOffset = GetSignedConstant(uiInstruction, 17);
						if (cMas == 'd')
							iOffset <<= 2;

						else if (cMas == 'w')
							iOffset <<= 1;

						return string.Format("{0,-9}[{1} + #{2}]{3}, {4}", "store", stSrcReg1, iOffset, cMas, stDestReg);
					}

				}
				else
				{
					// The indexed store passes the same field checks as the indexed load, and base
					// 15 again leaves out the base register.
					if (BitHelper.GetBit(uiInstruction, 19) == 1 && BitHelper.GetBits(uiInstruction, 13, 4) == 0 && BitHelper.GetBit(uiInstruction, 3) == 0)
					{
						string stSwap = GetSwap(uiInstruction);
						string stCondition = GetCondition(uiInstruction, false);

						string stMas;
						string stSign;
						string stPreinc;
						GetMasSignPreinc(uiInstruction, out stMas, out stSign, out stPreinc);
						string stWRegister = GetWReg(uiInstruction, stPreinc);
						uint ubase = BitHelper.GetBits(uiInstruction, 21, 4);
						if (ubase == 15)
						{
							return string.Format("{0}{1,-9}[{2}]{3}, {4}", stCondition, "store", stWRegister, stSwap, stDestReg);
						}

						return string.Format("{0}{1,-9}[{2} + {3}]{4}, {5}", stCondition, "store", stSrcReg1, stWRegister, stSwap, stDestReg);
					}
				}
			}

			return "???";
		}
		private static string DisassembleJumpsAndSpecial(uint uiInstruction, uint uiInstructionAddress)
		{
			// Disassemble only calls this with bits 31 and 30 set, so the 3-bit id at bit 29 is 6
			// or 7.
			byte byId = (byte)BitHelper.GetBits(uiInstruction, 29, 3);

			switch (byId)
			{
				case 6:	// jumps                                
					// Condition 16, the code named never, is used here for special instructions:
					// bits 5–24 must be zero and bits 25–28 pick nop through relreti (0–5);
					// anything else is "???".
					if (BitHelper.GetBits(uiInstruction, 0, 5) == 16)
					{
						if (BitHelper.GetBits(uiInstruction, 5, 20) == 0)
						{
							uint uiSlt = BitHelper.GetBits(uiInstruction, 25, 4);
							switch (uiSlt)
							{
								case 0x0:
									return string.Format("{0,-9}", "nop");
								case 0x1:
									return string.Format("{0,-9}", "break");
								case 0x2:
									return string.Format("{0,-9}", "retf");
								case 0x3:
									return string.Format("{0,-9}", "reti");
								case 0x4:
									return string.Format("{0,-9}", "reli");
								case 0x5:
									return string.Format("{0,-9}", "relreti");

								default:
									break;
							}
						}
						return "???";
					}
					string stCondition2 = GetCondition(uiInstruction, true);
					// The offset is the 24-bit field at bit 5, sign-extended after the shift by 5
					// and scaled by 4: address 0x1000 with field 0xFFFFFF gives -4 and target
					// 0x00000FFC, the uint addition wrapping for negative offsets.
					int iSignedOffsetPcRel = GetSignedConstant(uiInstruction >> 5, 24) << 2;
					uint uiTargetAddress = uiInstructionAddress + (uint)iSignedOffsetPcRel;

					return string.Format("{0,-9}{1}, #{2}   (0x{3:X8})", "jmp", stCondition2, iSignedOffsetPcRel, uiTargetAddress);

				case 7:	// decrease and jump                               
					// Bits 2–4 must be zero and bits 0–1 choose r0nz to r3nz. The offset and
					// target reuse locals declared in case 6, valid because switch sections share
					// one scope; renaming or moving them there breaks this case.
					if (BitHelper.GetBits(uiInstruction, 2, 3) == 0)
					{
						iSignedOffsetPcRel = GetSignedConstant(uiInstruction >> 5, 24) << 2;
						uiTargetAddress = uiInstructionAddress + (uint)iSignedOffsetPcRel;

						string stSourceReg = "???";
						uint uiReg = BitHelper.GetBits(uiInstruction, 0, 2);
						if (uiReg == 0)
							stSourceReg = "r0nz";

						else if (uiReg == 1)
							stSourceReg = "r1nz";

						else if (uiReg == 2)
							stSourceReg = "r2nz";

						else if (uiReg == 3)
							stSourceReg = "r3nz";

						return string.Format("{0,-9}{1}, #{2}   ({3:X8})", "jmpdec", stSourceReg, iSignedOffsetPcRel, uiTargetAddress);
					}
					break;
			}

			return "???";
		}
		/// <summary>
		/// Sign-extends the low byBitCount bits by shifting them to the top and back with an
		/// arithmetic right shift: for 15 bits, 0x7FFF goes left 17 to 0xFFFE0000 and back to -1,
		/// while 0x3FFF stays 16383. Callers pass 15, 17, 19 and 24.
		/// </summary>
		private static int GetSignedConstant(uint uiInstruction, byte byBitCount)
		{
			int iSignedConstant = (int)BitHelper.GetBits(uiInstruction, 0, byBitCount);

			byte byShiftCount = (byte)(32 - byBitCount);
			iSignedConstant <<= byShiftCount;
			iSignedConstant >>= byShiftCount;

			return iSignedConstant;
		}
		private static string GetSwap(uint uiInstruction)
		{
			// Bits 17–18: 0 no suffix, 1 bs, 2 ws, 3 "???".
			uint uiSwap = BitHelper.GetBits(uiInstruction, 17, 2);
			if (uiSwap == 0)
				return "";

			else if (uiSwap == 1)
				return "bs";

			else if (uiSwap == 2)
				return "ws";

			return "???";
		}
		private static string GetWReg(uint uiInstruction, string stPreinc)
		{
			// Reads bits 0–2 only, so r0–r7; a post-increment prints after the name, a
			// pre-decrement before it.
			uint uiWReg = BitHelper.GetBits(uiInstruction, 0, 3);
			if (stPreinc == string.Empty)
				return string.Format("r{0}", uiWReg);

			else if (stPreinc == "++")
				return string.Format("r{0}++", uiWReg);

			else if (stPreinc == "--")
				return string.Format("--r{0}", uiWReg);

			return "???";
		}
		private static char GetMas(uint uiInstruction)
		{
			// Bits 18–19: b, w, d, or '?' for 3.
			uint uiSize = BitHelper.GetBits(uiInstruction, 18, 2);
			if (uiSize == 0)
				return 'b';

			else if (uiSize == 1)
				return 'w';

			else if (uiSize == 2)
				return 'd';

			return '?';
		}
		private static string GetSignextension(uint uiInstruction)
		{
			if (BitHelper.GetBit(uiInstruction, 17) == 0)
				return "";

			return "s";
		}
		private static void GetMasSignPreinc(uint uiInstruction, out string stMas, out string stSign, out string stPreinc)
		{
			stMas = "???";
			stSign = "???";
			stPreinc = "???";

			// The 4-bit field at bit 9 falls in three groups of five: 0–4 no update, 5–9 ++, 10–14
			// --; within each group the order is no suffix, signed w, w, signed b, b. Code 15
			// decodes like 14, so all 16 codes replace the "???" defaults.
			byte by = (byte)BitHelper.GetBits(uiInstruction, 9, 4);
			switch (by)
			{
				case 0:
					stMas = "";
					stSign = "";
					stPreinc = "";
					break;

				case 1:
					stMas = "w";
					stSign = "s";
					stPreinc = "";
					break;

				case 2:
					stMas = "w";
					stSign = "";
					stPreinc = "";
					break;

				case 3:
					stMas = "b";
					stSign = "s";
					stPreinc = "";
					break;

				case 4:
					stMas = "b";
					stSign = "";
					stPreinc = "";
					break;

				case 5:
					stMas = "";
					stSign = "";
					stPreinc = "++";
					break;

				case 6:
					stMas = "w";
					stSign = "s";
					stPreinc = "++";
					break;

				case 7:
					stMas = "w";
					stSign = "";
					stPreinc = "++";
					break;

				case 8:
					stMas = "b";
					stSign = "s";
					stPreinc = "++";
					break;

				case 9:
					stMas = "b";
					stSign = "";
					stPreinc = "++";
					break;

				case 10:
					stMas = "";
					stSign = "";
					stPreinc = "--";
					break;

				case 11:
					stMas = "w";
					stSign = "s";
					stPreinc = "--";
					break;

				case 12:
					stMas = "w";
					stSign = "";
					stPreinc = "--";
					break;

				case 13:
					stMas = "b";
					stSign = "s";
					stPreinc = "--";
					break;

				case 14:
				case 15:
					stMas = "b";
					stSign = "";
					stPreinc = "--";
					break;
			}
		}
		/// <summary>
		/// Jumps read bits 0–4 and get a bare name, always included; other instructions read bits
		/// 4–8, get the name in brackets, and always becomes an empty string. The two reserved
		/// codes keep "???", which marks the line as failed.
		/// </summary>
		private static string GetCondition(uint uiInstruction, bool bJump)
		{
			byte by = 4;
			if (bJump)
				by = 0;

			string stCondition = "???";
			CONDITION_FLAG cf = (CONDITION_FLAG)(byte)BitHelper.GetBits(uiInstruction, by, 5);
			switch (cf)
			{
				case CONDITION_FLAG.always:
					if (bJump)
						stCondition = cf.ToString();

					else
						return "";

					break;

				case CONDITION_FLAG.z:
				case CONDITION_FLAG.c:
				case CONDITION_FLAG.s:
				case CONDITION_FLAG.v:
				case CONDITION_FLAG.e:
				case CONDITION_FLAG.gu:
				case CONDITION_FLAG.gs:
				case CONDITION_FLAG.geu:
				case CONDITION_FLAG.ges:
				case CONDITION_FLAG.r0z:
				case CONDITION_FLAG.r1z:
				case CONDITION_FLAG.r2z:
				case CONDITION_FLAG.r3z:
				case CONDITION_FLAG.r0123z:
				case CONDITION_FLAG.never:
				case CONDITION_FLAG.nz:
				case CONDITION_FLAG.nc:
				case CONDITION_FLAG.ns:
				case CONDITION_FLAG.nv:
				case CONDITION_FLAG.ne:
				case CONDITION_FLAG.leu:
				case CONDITION_FLAG.les:
				case CONDITION_FLAG.lu:
				case CONDITION_FLAG.ls:
				case CONDITION_FLAG.r0nz:
				case CONDITION_FLAG.r1nz:
				case CONDITION_FLAG.r2nz:
				case CONDITION_FLAG.r3nz:
				case CONDITION_FLAG.r0123nz:
					stCondition = cf.ToString();
					break;

				case CONDITION_FLAG.reserved1:
				case CONDITION_FLAG.reserved2:

					break;
			}

			if (!bJump)
				return "[" + stCondition + "]";

			return stCondition;
		}
		/// <summary>
		/// Maps a 4-bit field: 0–7 r0–r7, 8–12 u0–u4, 13 pc, 14 st, 15 z0, so 10 gives u2. A
		/// position above 27 returns "???" without reading.
		/// </summary>
		private static string FormatReg(uint uiInstruction, byte byPos)
		{
			if (byPos > 27)
				return "???";

			uint uiReg = BitHelper.GetBits(uiInstruction, byPos, 4);
			if (uiReg <= 7)
				return string.Format("r{0}", uiReg);

			else if (uiReg <= 12)
				return string.Format("u{0}", uiReg - 8);

			else if (uiReg == 13)
				return "pc";

			else if (uiReg == 14)
				return "st";

			else if (uiReg == 15)
				return "z0";

			return "???";
		}
	}
}
