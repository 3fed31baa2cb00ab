/*
 * Turns one 32-bit Thumb-2 instruction word, with its first halfword in bits 16-31, into one line
 * of assembler text. The two public members are DisassembleInstruction and GetConditionString.
 * DisassembleInstruction tests fixed bit fields from the top down and hands the word to one
 * decoder per encoding group: data processing with immediate or register operands, single, dual,
 * exclusive and multiple loads and stores, branches and miscellaneous control, or the coprocessor
 * and floating-point forms. Each decoder returns a finished string, most of them padding the
 * mnemonic to eight columns, and flags forms it does not render with question marks. The entry
 * method then renames R13, R14 and R15 in the text, appends it to the caller's StringBuilder and
 * reports success only when no question mark is left; no state is kept between calls, and branch
 * and literal targets come from the instruction address passed in.
 */
using System;
using System.Linq;
using System.Text;



using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeCortexM3
{
	/// <summary>
	/// Declared abstract with only static members, so it is used through the class name rather than
	/// through instances.
	/// </summary>
	public abstract class Disassembler32
	{
		/// <summary>
		/// Always appends the decoded text to sb, even when decoding fails, so a caller still finds
		/// the text of a failed decode in the builder; the return value is true only when that text
		/// holds no '?'. A word whose bits 29-31 are not 111 skips every branch and yields "???".
		/// </summary>
		public static bool DisassembleInstruction(uint uiInstruction, uint uiInstructionAddress, StringBuilder sb)
		{
			string sOpCode = "???";


			// 111x xxxx - 32-bit instructions
			uint uiOp1 = GetBits(uiInstruction, 29, 3);
			// Bits 29-31 equal to 7 mark a 32-bit Thumb-2 word; anything else, such as a 16-bit
			// encoding, leaves sOpCode at "???" and the call returns false.
			if (uiOp1 == 7) 
			{
				// 11x-xxx x- Coprocessor or floating-point instructions
				uint uiOp2x = GetBits(uiInstruction, 26, 2);
				// Bits 26-27 both set select the coprocessor and floating-point space, tested
				// first so the later tests only see words outside it.
				if (uiOp2x == 3)
					sOpCode = Coprocessor(uiInstruction, uiInstructionAddress);

				else
				{
					// 10x-xxx 0 Data processing (immediate)
					uint uiOp1x = GetBits(uiInstruction, 27, 2);
					bool isBit15One = (GetBit(uiInstruction, 15) == 1);

					// Bits 27-28 equal to 2 with bit 15 clear is data processing with an
					// immediate; the same bits 27-28 with bit 15 set are kept for the branch group
					// further down.
					if (uiOp1x == 2 && !isBit15One)
						sOpCode = DataProcessingImmediate(uiInstruction);

					else
					{
						// 101 - Data processing (register)
						uint uiOp1xx = GetBits(uiInstruction, 25, 3);
						// Bits 25-27 equal to 5 select register data processing; this is reached
						// only after the immediate test failed.
						if (uiOp1xx == 5)
							sOpCode = DataProcessingNoImmediate(uiInstruction);
						else
						{
							// Load, store, branches and control instructions
							uint uiOp2xxxx = GetBits(uiInstruction, 25, 4);
							// When bits 25-28 equal 4, bit 22 separates the dual, exclusive and
							// table-branch group (set) from load or store multiple (clear).
							bool isBit22One = GetBit(uiInstruction, 22) == 1;

							// Load or store single
							if (uiOp2xxxx == 12)
								sOpCode = LoadStoreSingle(uiInstruction, uiInstructionAddress);

							// Load or store, dual, exclusive, table branch
							else if (uiOp2xxxx == 4 && isBit22One != false)
								sOpCode = LoadStoreDouble(uiInstruction);

							// Load or store multiple
							else if (uiOp2xxxx == 4 && !isBit22One)
								sOpCode = LoadStoreMultiple(uiInstruction);

							// Branches and miscellaneous control
							else if (uiOp1x == 2)
							{
								// Words that reach here have bits 27-28 equal to 2 and bit 15 set,
								// the pattern held back from the immediate test above.
								if (isBit15One)
									sOpCode = BranchesAndMisc(uiInstruction, uiInstructionAddress);
							}
						}
					}
				}
			}

			// rename special registers
			sOpCode = sOpCode.Replace("R13", "SP");
			// These are plain text replacements over the whole decoded string, so decoders print
			// every register as R0-R15 and rely on this step; for example "LDR     R0, [R15,
			// #+0x0010]" becomes "LDR     R0, [PC, #+0x0010]".
			sOpCode = sOpCode.Replace("R14", "LR");
			sOpCode = sOpCode.Replace("R15", "PC");

			// The text is appended before the success check, so partial text such as "SSAT ???..."
			// stays in the builder when false is returned.
			sb.Append(sOpCode);

			// Any '?' counts as failure, including markers after an otherwise complete line such
			// as "DSB ???" and register placeholders such as "Fr??" and "Sr??".
			if (sOpCode.IndexOf('?') >= 0)
				return false;

			return true;
		}
		#region Data Processing

		/// <summary>
		/// Bit 25 clear selects the modified-immediate group. With bit 25 set, bits 24-25 equal to
		/// 2 pick the plain 12-bit form (bit 22 clear) or the 16-bit form (bit 22 set). Bits 24-25
		/// equal to 3 with bits 20, 26 and 5 clear go to the bit-field and saturate group, and
		/// every other pattern returns "???".
		/// </summary>
		private static string DataProcessingImmediate(uint uiInstruction)
		{
			if (GetBit(uiInstruction, 25) == 0)
				return Modified12BitImmediate(uiInstruction);

			uint uiOp2 = GetBits(uiInstruction, 24, 2);

			if (uiOp2 == 2)
			{
				if (GetBit(uiInstruction, 22) == 0)
					return Plain12BitImmediate(uiInstruction);

				return Plain16BitImmediate(uiInstruction);
			}

			if (uiOp2 == 3)
			{
				if (GetBit(uiInstruction, 20) == 0 &&
					GetBit(uiInstruction, 26) == 0 &&
					GetBit(uiInstruction, 5) == 0)

					return BitFieldOperations(uiInstruction);
			}

			return "???";
		}

		/// <summary>
		/// Opcode bits 21-24 and the S bit 20 pick the operation. Only immediates up to 0xFF are
		/// printed: GetImmmediate12 returns i:imm3:imm8, so this requires i and imm3 to be zero,
		/// and the printed value is then imm8 itself. For example, imm8 = 0x2A gives "#42", while
		/// any set bit in i or imm3 returns "???".
		/// </summary>
		private static string Modified12BitImmediate(uint uiInstruction)
		{
			uint uiOp = GetBits(uiInstruction, 21, 4);
			string sOpCode = "???";
			string sFlags = GetBit(uiInstruction, 20) == 1 ? "S" : "";

			uint uiImmediateValue = GetImmmediate12(uiInstruction, true);

			if (uiImmediateValue > 0xFF)
				return "???";

			string sRn = GetRegister(uiInstruction, 16);
			string sRd = GetRegister(uiInstruction, 8);

			uint uiRd = GetBits(uiInstruction, 8, 4);
			uint uiRn = GetBits(uiInstruction, 16, 4);
			bool bS = GetBit(uiInstruction, 20) == 1;

			// bShortString selects the two-operand text. Compare and test forms (Rd field 15 with
			// S set) print Rn and the immediate. MOV and MVN (Rn field 15) print Rd by copying it
			// into sRn. Neither short form shows the S suffix.
			bool bShortString = false;

			switch (uiOp)
			{
				case 0xA:	// 1010
					sOpCode = "ADC";
					break;
				case 0x8:	// 1000
					// With Rd = 15 and S set, the add becomes a flags-only compare printed without
					// Rd, e.g. "CMN     R2, #1".
					if (uiRd == 15 && bS != false)
					{
						sOpCode = "CMN"; // Rd == 15 && Set Flags
						bShortString = true;
					}
					else
						sOpCode = "ADD";
					break;
				case 0x0:	// 0000
					if (uiRd == 15 && bS != false)
					{
						sOpCode = "TST"; // Rd == 15 && Set Flags
						bShortString = true;
					}
					else
						sOpCode = "AND";
					break;
				case 0x1:	// 0001
					sOpCode = "BIC";
					break;
				case 0xD:	// 1101
					if (uiRd == 15 && bS != false)
					{
						sOpCode = "CMP";
						bShortString = true;
					}
					else
						sOpCode = "SUB";
					break;
				case 0x4:	// 0100
					if (uiRd == 15 && bS != false)
					{
						sOpCode = "TEQ";
						bShortString = true;
					}
					else
						sOpCode = "EOR";
					break;
				case 0x2:	// 0010
					// Rn = 15 turns ORR into MOV; sRn is overwritten with Rd so the short format
					// shows the destination, e.g. "MOV     R3, #255" for imm8 = 0xFF.
					if (uiRn == 15)
					{
						sOpCode = "MOV";
						bShortString = true;
						sRn = sRd;
					}
					else
						sOpCode = "ORR";
					break;
				case 0x3:	// 0011
					if (uiRn == 15)
					{
						sOpCode = "MVN";
						bShortString = true;
						sRn = sRd;
					}
					else
						sOpCode = "ORN";
					break;
				case 0xE:	// 1110
					sOpCode = "RSB";
					break;
				case 0xB:	// 1011
					sOpCode = "SBC";
					break;
				default:
					sOpCode = "???";
					break;
			}

			if (bShortString)
				return string.Format("{0,-8}{1}, #{2}", sOpCode, sRn, uiImmediateValue);


			return string.Format("{0,-8}{1}, {2}, #{3}", sOpCode + sFlags, sRd, sRn, uiImmediateValue);

		}

		/// <summary>
		/// Bit 23 and bits 20-21 pick the operation, and the immediate is i:imm3:imm8 unscaled. For
		/// example, i = 1, imm3 = 0, imm8 = 0x10 prints "#2064" for ADD or SUB and "#0x00000810"
		/// for ADR. ADD and SUB are matched before the Rn = 15 tests. The remaining codes with Rn =
		/// 15 print ADR with the raw immediate in hex, not a computed address.
		/// </summary>
		private static string Plain12BitImmediate(uint uiInstruction)
		{
			uint uiOp = GetBit(uiInstruction, 23);
			uint uiOp2 = GetBits(uiInstruction, 20, 2);

			uint uiImmediateValue = GetImmmediate12(uiInstruction, false);

			uint uiRn = GetBits(uiInstruction, 16, 4);

			string sRn = GetRegister(uiInstruction, 16);
			string sRd = GetRegister(uiInstruction, 8);

			if (uiOp == 0 && uiOp2 == 0)
				return string.Format("{0,-8}{1}, {2}, #{3}", "ADD", sRd, sRn, uiImmediateValue);

			if (uiOp == 1 && uiOp2 == 2)
				return string.Format("{0,-8}{1}, {2}, #{3}", "SUB", sRd, sRn, uiImmediateValue);

			if (uiOp == 0 && uiOp2 == 2 && uiRn == 15)
				return string.Format("{0,-8}{1}, #0x{2:X8}", "ADR", sRd, uiImmediateValue);

			if (uiOp == 1 && uiOp2 == 0 && uiRn == 15)
				return string.Format("{0,-8}{1}, #0x{2:X8}", "ADR", sRd, uiImmediateValue);

			return "???";
		}

		/// <summary>
		/// GetImmmediate16 assembles imm4:i:imm3:imm8. Bit 23 set with bits 20-21 zero is MOVT and
		/// both zero is MOV; any other code keeps "???" as the mnemonic but still formats the
		/// operands, so the caller reports failure. Example: imm4 = 1, i = 0, imm3 = 2, imm8 = 0x34
		/// gives 0x1234, printed in decimal as "#4660".
		/// </summary>
		private static string Plain16BitImmediate(uint uiInstruction)
		{
			uint uiOp = GetBit(uiInstruction, 23);
			uint uiOp2 = GetBits(uiInstruction, 20, 2);

			uint uiImmediateValue = GetImmmediate16(uiInstruction);

			string sRd = GetRegister(uiInstruction, 8);

			string sOpCode = "???";

			if (uiOp == 1 && uiOp2 == 0)
				sOpCode = "MOVT";
			else if (uiOp == 0 && uiOp2 == 0)
				sOpCode = "MOV";

			return string.Format("{0,-8}{1}, #{2}", sOpCode, sRd, uiImmediateValue);
		}

		/// <summary>
		/// Bits 21-23 select the operation. The lsb comes from GetImmmediate5 (imm3:imm2), and the
		/// low five bits hold msb for BFC and BFI, width minus one for SBFX and UBFX, or the
		/// saturation bound. The saturate cases print a "???" marker, so they make the caller
		/// return false.
		/// </summary>
		private static string BitFieldOperations(uint uiInstruction)
		{
            var op0 = GetBits(uiInstruction, 21, 3);
            var sRd = GetRegister(uiInstruction, 8);

            var iRn = GetBits(uiInstruction, 16, 4);
            var sRn = GetRegister(uiInstruction, 16);

            var iImm5 = GetImmmediate5(uiInstruction);
            var iWidth = 0U;

            switch (op0)
            {
                case 0x03: // BFC and BFI
                    uint field = GetBits(uiInstruction, 0, 5);
                    // BFC and BFI store msb, so width = msb - lsb + 1; e.g. msb = 7 and lsb = 4
                    // give width 4.
                    iWidth = field - iImm5 + 1;

					// An Rn field of 15 prints the clear form with no source register; any other
					// Rn prints the insert form with Rn as source.
					if (0xf == GetBits(iRn, 0, 4))
					{
						return string.Format(
							"{0,-8}{1}, #{2}, #{3}",
							"BFC",
							sRd,
							iImm5,
							iWidth);
					}
					else
					{
						return string.Format(
							"{0,-8}{1}, {2}, #{3}, #{4}",
							"BFI",
							sRd,
							sRn,
							iImm5,
							iWidth);
					}

                case 0x02: // Signed bit field extract
                    // SBFX and UBFX store width minus one, so a field value of 3 prints width 4.
                    iWidth = GetBits(uiInstruction, 0, 5) + 1;
                    return string.Format(
                        "{0,-8}{1}, {2}, #{3}, #{4}",
                        "SBFX",
                        sRd,
                        sRn,
                        iImm5,
                        iWidth);

                case 0x00:
                case 0x01:
                    // op0 = 1 with a zero shift amount returns "???" instead of an ASR form.
                    if (op0 == 0x1 && iImm5 == 0)
                        return "???";

                    {
                        // op0 << 1 maps op0 values 0 and 1 onto shift types 0 (LSL) and 2 (ASR)
                        // for DecodeImmShift.
                        string sShiftType = DecodeImmShift(op0 << 1, iImm5);
                        // SSAT prints its bound plus one, e.g. field 7 gives #8, while USAT below
                        // prints the field value itself.
                        var iSaturation = GetBits(uiInstruction, 0, 5) + 1;

                        return string.Format("{0,-8}{1}, #{2}, {3} {4}",
                            "SSAT ???",
                            sRd,
                            iSaturation,
                            sRn,
                            sShiftType);
                    }

                case 0x06: // Unsigned bit field extract
                    iWidth = GetBits(uiInstruction, 0, 5) + 1;
                    return string.Format(
                        "{0,-8}{1}, {2}, #{3}, #{4}",
                        "UBFX",
                        sRd,
                        sRn,
                        iImm5,
                        iWidth);

                case 0x04:
                case 0x05:
                    if (op0 == 0x5 && iImm5 == 0)
                        return "???";

                    {
                        // (op0 & 1) << 1 gives LSL for op0 = 4 and ASR for op0 = 5.
                        string sShiftType = DecodeImmShift((op0 & 0x01) << 1, iImm5);
                        var iSaturation = GetBits(uiInstruction, 0, 5);

                        return string.Format("{0,-8}{1}, #{2}, {3} {4}",
                            "USAT ???",
                            sRd,
                            iSaturation,
                            sRn,
                            sShiftType);
                    }

                default:
                    return "???";
            }
        }
		/// <summary>
		/// Bit 28 and bit 15 both clear pick the shifted-register group. Otherwise bits 23-24
		/// choose one of four groups: register shifts or extends (0), SIMD add/subtract or other
		/// three-register ops (1), 32-bit multiplies (2), or 64-bit multiplies and divides (3). Bit
		/// 7 splits groups 0 and 1.
		/// </summary>
		private static string DataProcessingNoImmediate(uint uiInstruction)
		{
			if (GetBit(uiInstruction, 28) == 0 && GetBit(uiInstruction, 15) == 0)
				return DataProcessingConstantShift(uiInstruction);


			var iOp0 = GetBits(uiInstruction, 23, 2);
			bool bBit7 = GetBit(uiInstruction, 7) == 1;

			switch (iOp0)
			{
				case 0x00:
					if (!bBit7)
						return RegisterControlledShift(uiInstruction);
					return SignOrZeroExtension(uiInstruction);

				case 0x01:
					if (!bBit7)
						return SIMDAddSubtract(uiInstruction);
					return OtherThreeRegisterDataProcessing(uiInstruction);

				case 0x02:
					return Multiply32(uiInstruction);

				case 0x03:
					return Multiply64(uiInstruction);
			}

			return "???";
		}

		/// <summary>
		/// DecodeImmShift shifts Rm by the GetImmmediate5 amount with type bits 4-5, and its text
		/// starts with a comma or is empty for LSL #0. So output reads e.g. "ADD     R0, R1, R2
		/// ,LSL #3", or ends in "R2 " with no shift.
		/// </summary>
		private static string DataProcessingConstantShift(uint uiInstruction)
		{
			// 21 - 24: opcode
			// 20: S bit (sets condition flags)

			var iOp = GetBits(uiInstruction, 21, 4);
			bool bS = GetBit(uiInstruction, 20) == 1;
			string sFlags = bS ? "S" : "";

			// The Instruction encodes two source operands, Rn and Rm, one destination register, Rd,
			// and a shift value, <shift>.Rn is the first source register.
			string sRn = GetRegister(uiInstruction, 16);
			string sRd = GetRegister(uiInstruction, 8);

			// Rm is the second source register. <shift> is applied to this value.
			string sShiftRegister = GetRegister(uiInstruction, 0);
			// <shift> is the shift to be applied to the Rm register,
			// and can be any one of:
			// • ASR #n, with n in 1..32.
			// • LSL #n, with n in 1..31.
			// • LSR #n, with n in 1..32.
			// • ROR #n, with n in 1..31.
			// • RRX.

			uint uiShiftN = GetImmmediate5(uiInstruction);
			// Type 0 is LSL, 1 LSR, 2 ASR and 3 ROR or RRX; an amount of 0 with LSR or ASR prints
			// as 32.
			uint uiType = GetBits(uiInstruction, 4, 2);

			string sShiftType = DecodeImmShift(uiType, uiShiftN);

			uint uiRd = GetBits(uiInstruction, 8, 4);
			uint uiRn = GetBits(uiInstruction, 16, 4);

			string sOpCode = "???";

			switch (iOp)
			{
				case 0x01:	// 0001
				case 0x0A:	// 1010
				case 0x0B:	// 1011
				case 0x0E:	// 1110
					if (iOp == 0x0A)
						sOpCode = "ADC";
					else if (iOp == 0x0E)
						sOpCode = "RSB";
					else if (iOp == 0x0B)
						sOpCode = "SBC";
					else if (iOp == 0x01)
						sOpCode = "BIC";

					return string.Format("{0,-8}{1}, {2}, {3} {4}",
						sOpCode + sFlags,
						sRd,
						sRn,
						sShiftRegister,
						sShiftType);

				case 0x00:	// 0000
				case 0x04:	// 0100
				case 0x08:	// 1000
				case 0x0D:	// 1101
					// bShortString is declared in this case section but shares the scope of the
					// whole switch block, so the MOV/ORN section below assigns it afresh before
					// use. Rd = 15 with S set turns AND, EOR, ADD and SUB into TST, TEQ, CMN and
					// CMP, printed without Rd and without S.
					bool bShortString = uiRd == 15 && bS;

					if (iOp == 0x08)
					{
						if (bShortString)
							sOpCode = "CMN";
						else
							sOpCode = "ADD";
					}
					else if (iOp == 0x00)
					{
						if (bShortString)
							sOpCode = "TST";
						else
							sOpCode = "AND";
					}
					else if (iOp == 0x0D)
					{
						if (bShortString)
							sOpCode = "CMP";
						else
							sOpCode = "SUB";
					}

					else if (iOp == 0x04)
					{
						if (bShortString)
							sOpCode = "TEQ";
						else
							sOpCode = "EOR";
					}

					if (bShortString)
						return string.Format("{0,-8}{1}, {2} {3}",
							sOpCode,
							sRn,
							sShiftRegister,
							sShiftType);


					return string.Format("{0,-8}{1}, {2}, {3} {4}",
						sOpCode + sFlags,
						sRd,
						sRn,
						sShiftRegister,
						sShiftType);

				case 0x02:	// 0010
				case 0x03:	// 0011
					// Rn = 15 marks the move forms: ORR hands the word to MoveAndImmediateShift,
					// and ORN becomes MVN, printed with Rd and the shifted Rm.
					bShortString = uiRn == 15;

					if (iOp == 0x02)
					{
						if (bShortString)
							return MoveAndImmediateShift(uiInstruction);

						sOpCode = "ORR";
					}
					else if (iOp == 0x03)
					{
						if (bShortString)
							sOpCode = "MVN";
						else
							sOpCode = "ORN";
					}

					if (bShortString)
						return string.Format("{0,-8}{1}, {2} {3}",
							sOpCode + sFlags,
							sRd,
							sShiftRegister,
							sShiftType);

					return string.Format("{0,-8}{1}, {2}, {3} {4}",
						sOpCode + sFlags,
						sRd,
						sRn,
						sShiftRegister,
						sShiftType);

				default:
					return "???";
			}
		}

		/// <summary>
		/// Prints ORR with Rn = 15 as its move and shift aliases. LSL #0 is a plain MOV, and every
		/// other shift is printed as the shift instruction itself with Rm as source, e.g. type 1
		/// with amount 4 gives "LSR     R0, R1, #4".
		/// </summary>
		private static string MoveAndImmediateShift(uint uiInstruction)
		{
			// <shift> is the shift to be applied to the Rm register,
			// and can be any one of:
			// • ASR #n, with n in 1..32.
			// • LSL #n, with n in 1..31.
			// • LSR #n, with n in 1..32.
			// • ROR #n, with n in 1..31.
			// • RRX.

			// flag(S(Set flags) bit, bit 20).
			string sFlags = GetBit(uiInstruction, 20) == 1 ? "S" : "";

			string sRd = GetRegister(uiInstruction, 8);
			string sRmShiftRegister = GetRegister(uiInstruction, 0);
			uint uiShiftN = GetImmmediate5(uiInstruction);
			uint uiType = GetBits(uiInstruction, 4, 2);

			switch (uiType)
			{
				case 0x00:	// LSL
					if (uiShiftN == 0)
						return string.Format("{0,-8}{1}, {2}",
							"MOV" + sFlags,
							sRd,
							sRmShiftRegister);

					return string.Format("{0,-8}{1}, {2}, #{3}",
						"LSL" + sFlags, // at least LSL 1
						sRd,
						sRmShiftRegister,
						uiShiftN);

				case 0x01:	// LSR
				case 0x02:	// ASR
					string sOpCode = "LSR";
					if (uiType == 0x02)
						sOpCode = "ASR";
					// An encoded LSR or ASR amount of 0 stands for 32, the same rule
					// DecodeImmShift applies.
					if (uiShiftN == 0)
						uiShiftN = 32;

					return string.Format("{0,-8}{1}, {2}, #{3}",
						sOpCode + sFlags,
						sRd,
						sRmShiftRegister,
						uiShiftN);

				case 0x03:	// RRX, ROR
					// ROR with amount 0 is RRX, which is printed without an amount.
					if (uiShiftN == 0)
						return string.Format("{0,-8}{1}, {2}",
							"RRX" + sFlags,
							sRd,
							sRmShiftRegister);

					return string.Format("{0,-8}{1}, {2}, #{3}",
						"ROR" + sFlags,
						sRd,
						sRmShiftRegister,
						uiShiftN);

				default:
					return "???";
			}
		}

		/// <summary>
		/// Only the form with bits 12-15 all ones and bits 4-6 zero is accepted, and bits 21-22
		/// pick the shift. The amount comes from a register, e.g. "LSL     R0, R1, R2" shifts R1 by
		/// the value in R2.
		/// </summary>
		private static string RegisterControlledShift(uint uiInstruction)
		{
			// Bit object: 12 Description : 1111
			if (GetBits(uiInstruction, 12, 4) != 15)
				return "???";

			// Bit object: 4 - 6 Description : 000
			if (GetBits(uiInstruction, 4, 3) != 0)
				return "???";

			// Bit object: 21 - 22
			// 00 LSL
			// 01 LSR
			// 10 ASR
			// 11 ROR
			uint uiBit2122 = GetBits(uiInstruction, 21, 2);

			string sRn = GetRegister(uiInstruction, 16);
			string sRd = GetRegister(uiInstruction, 8);
			string sRm = GetRegister(uiInstruction, 0);
			string sFlags = GetBit(uiInstruction, 20) == 1 ? "S" : "";

			string sOpCode = "???";
			switch (uiBit2122)
			{
				case 0:
					sOpCode = "LSL";
					break;
				case 1:
					sOpCode = "LSR";
					break;
				case 2:
					sOpCode = "ASR";
					break;
				case 3:
					sOpCode = "ROR";
					break;
				default:
					sOpCode = "???";
					break;
			}

			return string.Format("{0,-8}{1}, {2}, {3}",
				sOpCode + sFlags, sRd, sRn, sRm);
		}

		/// <summary>
		/// Bits 20-22 pick the extend, and other values keep "???". The two rotate bits 4-5 are
		/// multiplied by 8 via &lt;&lt; 3, so rotate field 2 prints ", 16" after Rm; a zero rotate
		/// prints nothing after Rm.
		/// </summary>
		private static string SignOrZeroExtension(uint uiInstruction)
		{
			// Bits 12 - 15 must be 1111, bit 6 must be 0

			uint uiOpcbits = GetBits(uiInstruction, 12, 4);
			if (uiOpcbits != 15)
				return "???";

			uint uiBit6 = GetBit(uiInstruction, 6);
			if (uiBit6 != 0)
				return "???";


			uint uiBits = GetBits(uiInstruction, 20, 3);

			uint uiRotation = GetBits(uiInstruction, 4, 2);


			string sRd = GetRegister(uiInstruction, 8);
			string sRm = GetRegister(uiInstruction, 0);

			string sRotation = string.Empty;
			if (uiRotation > 0)
				sRotation = string.Format(", {0}", uiRotation << 3);

			string sOpCode = "???";
			switch (uiBits)
			{
				case 0x04:
					sOpCode = "SXTB";
					break;
				case 0x00:
					sOpCode = "SXTH";
					break;
				case 0x05:
					sOpCode = "UXTB";
					break;
				case 0x01:
					sOpCode = "UXTH";
					break;
				default:
					sOpCode = "???";
					break;
			}

			return string.Format("{0,-8}{1}, {2} {3}", sOpCode, sRd, sRm, sRotation);

		}

		private static string SIMDAddSubtract(uint uiInstruction)
		{
			return "???";
		}

		/// <summary>
		/// Requires the Rn and Rm fields to be equal, comparing the "R&lt;n&gt;" strings, which
		/// match exactly when the fields do. op1 = 3 with op2 = 0 prints CLZ, op1 = 1 gives the
		/// reverse forms with a "???" marker, and the text shows Rd and Rm.
		/// </summary>
		private static string OtherThreeRegisterDataProcessing(uint uiInstruction)
		{
			uint uiOp1 = GetBits(uiInstruction, 20, 3);
			uint uiOp2 = GetBits(uiInstruction, 4, 3);
			string sRn = GetRegister(uiInstruction, 16);
			string sRd = GetRegister(uiInstruction, 8);
			string sRm = GetRegister(uiInstruction, 0);

			string sOpCode = "???";

			if (sRm != sRn)
				return "???";

			if (uiOp1 == 0x03)
			{
				if (uiOp2 == 0x0)
					sOpCode = "CLZ";
			}
			else if (uiOp1 == 0x01)
			{
				switch (uiOp2)
				{
					case 0x02:
						sOpCode = "RBIT ???";
						break;
					case 0x00:
						sOpCode = "REV ???";
						break;
					case 0x01:
						sOpCode = "REV16 ???";
						break;
					case 0x03:
						sOpCode = "REVSH ???";
						break;
					default:
						sOpCode = "???";
						break;
				}
			}

			return string.Format("{0,-8}{1}, {2}", sOpCode, sRd, sRm);
		}

		/// <summary>
		/// Only op1 = 0 with op2 = 0 decodes. With the Ra field at 15 the result is MUL Rd, Rn, Rm;
		/// otherwise it is MLA with Ra as fourth operand, e.g. Ra field 3 gives "MLA     R0, R1,
		/// R2, R3". Every other combination returns "???".
		/// </summary>
		private static string Multiply32(uint uiInstruction)
		{
			// bits [22:20]
			uint uiOp1 = GetBits(uiInstruction, 20, 3);

			// bits [7:4]
			uint uiOp2 = GetBits(uiInstruction, 4, 4);

			// bits [15:12]
			uint uiRa = GetBits(uiInstruction, 12, 4);

			string sRn = GetRegister(uiInstruction, 16);
			string sRd = GetRegister(uiInstruction, 8);
			string sRm = GetRegister(uiInstruction, 0);
			string sRa = GetRegister(uiInstruction, 12);

			if (uiOp1 == 0 && uiOp2 == 0 && uiRa != 15)
			{
				string sOpCode = "???";
				if (uiOp2 == 0x00)
					sOpCode = "MLA";
				else if (uiOp2 == 0x01)
					sOpCode = "MLS";

				return string.Format("{0,-8}{1}, {2}, {3}, {4}", sOpCode, sRd, sRn, sRm, sRa);
			}
			else if (uiOp1 == 0 && uiOp2 == 0 && uiRa == 15)
				return string.Format("{0,-8}{1}, {2}, {3}", "MUL", sRd, sRn, sRm);

			return "???";
		}

		/// <summary>
		/// op1 (bits 20-22) and op2 (bits 4-7) select the form. The long multiplies print the bits
		/// 12-15 register (sRa) before the bits 8-11 register (sRdHi), e.g. "UMULL   R0, R1, R2,
		/// R3" for fields 0 and 1. SDIV and UDIV need op2 = 15 and print three registers; unmatched
		/// codes still print three registers behind a "???" mnemonic.
		/// </summary>
		private static string Multiply64(uint uiInstruction)
		{
			// UMULL / UMLAL / SMULL / SMLAL / SDIV / UDIV

			// bits [22:20]
			uint uiOp1 = GetBits(uiInstruction, 20, 3);

			// bits [7:4]
			uint uiOp2 = GetBits(uiInstruction, 4, 4);

			string sRn = GetRegister(uiInstruction, 16);
			string sRd = GetRegister(uiInstruction, 8);
			string sRm = GetRegister(uiInstruction, 0);
			string sRa = GetRegister(uiInstruction, 12);
			string sRdHi = sRd;

			string sOpCode = "???";
			bool bDoubleOperands = false;

			if (uiOp1 == 0x00 && uiOp2 == 0x00)
			{
				sOpCode = "SMULL";
				bDoubleOperands = true;
			}
			else if (uiOp1 == 0x01 && uiOp2 == 0x0F)
			{
				sOpCode = "SDIV";
			}
			else if (uiOp1 == 0x02 && uiOp2 == 0x00)
			{
				sOpCode = "UMULL";
				bDoubleOperands = true;
			}
			else if (uiOp1 == 0x03 && uiOp2 == 0x0F)
			{
				sOpCode = "UDIV";
			}
			else if (uiOp1 == 0x04 && uiOp2 == 0x00)
			{
				sOpCode = "SMLAL ???";
				bDoubleOperands = true;
			}
			else if (uiOp1 == 0x06 && uiOp2 == 0x00)
			{
				sOpCode = "UMLAL ???";
				bDoubleOperands = true;
			}

			if (bDoubleOperands)
			{
				return string.Format("{0,-8}{1}, {2}, {3}, {4}", sOpCode, sRa, sRdHi, sRn, sRm);
			}
			return string.Format("{0,-8}{1}, {2}, {3}", sOpCode, sRd, sRn, sRm);
		}
		#endregion Data Processing
        #region Load/Store

        /// <summary>
        /// Decodes in this order: literal (Rn = 15), positive 12-bit offset (bit 23 set), the imm8
        /// forms chosen by bits 10, 9 and 8 when bit 11 is set, and otherwise the register-offset
        /// form. Bits 21-22 give the size (B, H or word; 3 is rejected). Bit 24 adds S for byte and
        /// halfword, e.g. bit 24 set, load, size 1 gives "LDRSH". Loads with Rt = 15 and size B or
        /// H print PLD, PLI or NOP with a "???" marker.
        /// </summary>
        private static string LoadStoreSingle(uint uiInstruction, uint uiInstructionAddress)
        {
            bool onlyPreload = GetBit(uiInstruction, 24) == 1;
            bool isLoad = GetBit(uiInstruction, 20) == 1;
            bool upDown = GetBit(uiInstruction, 23) == 1; // up if 1, down if 0

            // A store with bit 24 set is not decoded and returns the failure text.
            if (!isLoad && onlyPreload)
                return "LDR/STR ???";


            string sRn = GetRegister(uiInstruction, 16);
            uint uiRn = GetBits(uiInstruction, 16, 4);

            string sRt = GetRegister(uiInstruction, 12);
            uint uiRt = GetBits(uiInstruction, 12, 4);

            if (onlyPreload && uiRt == 15)
                return "LDR/STR ???";


            uint uiOpc = GetBits(uiInstruction, 21, 2);
            // the shorthand bit doesn't depend on the uiInstruction size
            string sShorthandBit = string.Empty;
            if (uiOpc == 0)
                sShorthandBit = "B";
            else if (uiOpc == 1)
                sShorthandBit = "H";
            else if (uiOpc == 2)
                sShorthandBit = string.Empty;
            else
                return "LDR/STR ???";

            string sBaseOpCode = "LDR";
            if (!isLoad)
                sBaseOpCode = "STR";

            string sSignedBit = "S";
            // S is added only when bit 24 is set and the size is byte or halfword.
            if (!onlyPreload || uiOpc == 2)
                sSignedBit = string.Empty;


            string sOpCode = sBaseOpCode + sSignedBit + sShorthandBit;


            // literal form
            if (uiRn == 15)
            {
                // Literal stores are rejected, so only loads print a literal address.
                if (!isLoad)
                    return "LDR/STR ???";

                string sUpOrDownSign = "+";
                if (!upDown)
                    sUpOrDownSign = "-";

                uint uiLiteralValue = GetBits(uiInstruction, 0, 12);

                if (!onlyPreload && uiOpc == 0)
                {
                    if (isLoad && uiRt == 15)
                        return string.Format("{0,-8}[PC, #{1}0x{2:X4}] ???", "PLD", sUpOrDownSign, uiLiteralValue);
                }
                if (onlyPreload && uiOpc == 0)
                {
                    if (isLoad && uiRt == 15)
                        return string.Format("{0,-8}[PC, #{1}0x{2:X4}] ???", "PLI", sUpOrDownSign, uiLiteralValue);
                }
                if (uiOpc == 1)
                {
                    if (isLoad && uiRt == 15)
                        return "NOP ???";
                }

                int iOffset = (int)uiLiteralValue;
                // as shown in ARMv7 documentation
                // base = align(PC, 4)
                // address = if add then base + imm32 else base - imm32
                if (!upDown)
                    iOffset *= -1;
                // Example: a load at 0x1000 with imm12 = 0x10 and bit 23 clear gives 0x1000 + 4 -
                // 0x10, printed as "(0x00000FF4)".
                int iAddress = (int)CodeCortexM3.Align(uiInstructionAddress, 4) + 4 + iOffset;

                return string.Format("{0,-8}{1}, [PC, #{2}0x{3:X4}] (0x{4:X8})", sOpCode, sRt, sUpOrDownSign, uiLiteralValue, iAddress);

            }

            // positive 12-bit offset
            if (upDown)
            {
                // Outside the literal case, a set bit 23 is the unsigned 12-bit offset form,
                // printed with + and four hex digits, e.g. imm12 = 0x123 gives "[R1, #+0x0123]".
                uint uiImm12 = GetBits(uiInstruction, 0, 12);
                if (!onlyPreload && uiOpc == 0)
                {
                    if (isLoad && uiRt == 15)
                        return string.Format("{0,-8}[{1}, #+0x{2:X4}] ???", "PLD", sRn, uiImm12);
                }
                if (onlyPreload && uiOpc == 0)
                {
                    if (isLoad && uiRt == 15)
                        return string.Format("{0,-8}[{1}, #+0x{2:X4}] ???", "PLI", sRn, uiImm12);
                }
                if (uiOpc == 1)
                {
                    if (isLoad && uiRt == 15)
                        return "NOP ???";
                }

                return string.Format("{0,-8}{1}, [{2}, #+0x{3:X4}]", sOpCode, sRt, sRn, uiImm12);

            }

            // Only bit 11 decides here, since a set bit 11 already makes bits 8-11 nonzero. Bits
            // 10, 9 and 8 then act as the P, U and W flags of the 8-bit offset forms.
            if (GetBits(uiInstruction, 8, 4) != 0 && GetBit(uiInstruction, 11) == 1)
            {
                bool pBitSet = GetBit(uiInstruction, 10) == 1;
                bool uBitSet = GetBit(uiInstruction, 9) == 1;
                bool wBitSet = GetBit(uiInstruction, 8) == 1;

                uint uiImm8 = GetBits(uiInstruction, 0, 8);

                // negative offset
                if (pBitSet && !uBitSet && !wBitSet)
                {
                    if (!onlyPreload && uiOpc == 0)
                    {
                        if (isLoad && uiRt == 15)
                            return string.Format("{0,-8}[{1}, #-0x{2:X4}] ???", "PLD", sRn, uiImm8);
                    }
                    if (onlyPreload && uiOpc == 0)
                    {
                        if (isLoad && uiRt == 15)
                            return string.Format("{0,-8}[{1}, #-0x{2:X4}] ???", "PLI", sRn, uiImm8);
                    }
                    if (uiOpc == 1)
                    {
                        if (isLoad && uiRt == 15)
                            return "NOP ???";
                    }

                    return string.Format("{0,-8}{1}, [{2}, #-0x{3:X4}]", sOpCode, sRt, sRn, uiImm8);
                }
                // unprivileged access
                else if (pBitSet && uBitSet && !wBitSet)
                {
                    if (uiRt == 15)
                        return "LDR/STR ???";


                    // Unprivileged access appends T after the size letter, e.g. "LDRBT".
                    return string.Format("{0,-8}{1}, [{2}, #+0x{3:X4}]", sOpCode + "T", sRt, sRn, uiImm8);
                }
                // post-indexed
                else if (!pBitSet && wBitSet)
                {
                    // Post-indexed prints the offset after the brackets, e.g. "LDR     R0, [R1],
                    // #+0x0004", and rejects Rt = 15 for byte and halfword loads.
                    if (uiOpc < 2 && isLoad && uiRt == 15)
                        return "LDR/STR ???";


                    string sOffset = "+";
                    if (!uBitSet)
                        sOffset = "-";

                    return string.Format("{0,-8}{1}, [{2}], #{3}0x{4:X4}", sOpCode, sRt, sRn, sOffset, uiImm8);
                }
                // pre-indexed
                else if (pBitSet && wBitSet)
                {
                    if (uiOpc < 2 && isLoad && uiRt == 15)
                        return "LDR/STR ???";

                    string sOffset = "+";
                    if (!uBitSet)
                        sOffset = "-";


                    // Pre-indexed keeps the offset inside the brackets and marks the base
                    // write-back with '!'.
                    return string.Format("{0,-8}{1}, [{2}, #{3}0x{4:X4}]!", sOpCode, sRt, sRn, sOffset, uiImm8);
                }
            }
            //  shifted register
            else
            {
                // Bits 4-5 hold the left shift applied to Rm, 0-3, printed even when zero, e.g.
                // "LDR     R0, [R1,R2,LSL #0]".
                uint iLsl = GetBits(uiInstruction, 4, 2);
                string sRm = GetRegister(uiInstruction, 0);

                if (!onlyPreload && uiOpc == 0)
                {
                    if (isLoad && uiRt == 15)
                        return string.Format("{0,-8}[{1}, {2},LSL #{3}]", "PLD", sRn, sRm, iLsl);
                }
                if (onlyPreload && uiOpc == 0)
                {
                    if (isLoad && uiRt == 15)
                        return string.Format("{0,-8}[{1}, {2},LSL #{3}]", "PLI", sRn, sRm, iLsl);
                }

                if (uiOpc == 1)
                {
                    if (isLoad && uiRt == 15)
                        return "NOP ???";
                }


                return string.Format("{0,-8}{1}, [{2},{3},LSL #{4}]", sOpCode, sRt, sRn, sRm, iLsl);
            }

            // Reached when bit 11 is set but bits 10 and 8 are both clear, a P/W pair that none of
            // the branches above decodes.
            return "???";
        }

     

        /// <summary>
        /// Bits 24, 23 and 21 (P, U, W) route the word. P and W clear with U set goes to
        /// LoadStoreExclusiveByte, all three clear is LDREX or STREX, and the pairs with P or W set
        /// are LDRD or STRD. Offsets are imm8 scaled by 4 via &lt;&lt; 2, e.g. imm8 = 3 prints
        /// #+0x000C for LDREX. imm8 = 0x10 prints 0x00040 for LDRD, whose format uses five hex
        /// digits.
        /// </summary>
        private static string LoadStoreDouble(uint uiInstruction)
        {
            bool bExclusiveOrPostIndexed = GetBit(uiInstruction, 24) == 1;
            bool U = GetBit(uiInstruction, 23) == 1;
            bool bOpExclusive = GetBit(uiInstruction, 21) == 1;

            if (!bExclusiveOrPostIndexed && !bOpExclusive)
                if (U)
                    return LoadStoreExclusiveByte(uiInstruction);

            bool bLoad = GetBit(uiInstruction, 20) == 1;

            uint uiRn = GetBits(uiInstruction, 16, 4);
            string sRn = GetRegister(uiInstruction, 16);

            uint uiRt = GetBits(uiInstruction, 12, 4);
            string sRt = GetRegister(uiInstruction, 12);

            uint uiRt2 = GetBits(uiInstruction, 8, 4);
            string sRt2 = GetRegister(uiInstruction, 8);
            // Bits 8-11 are Rt2 for the dual forms and the extra register of STREX; both names
            // read the same field.
            uint uiRs = uiRt2;
            string sRs = GetRegister(uiInstruction, 8);

            uint uiImm8 = GetBits(uiInstruction, 0, 8);

            if (!bExclusiveOrPostIndexed && !bOpExclusive && !U)
            {
                if (bLoad)
                {
                    if (uiRn == 15)
                        return "LDREX ???";

                    return string.Format("{0,-8}{1}, [{2}, #+0x{3:X4}]", "LDREX", sRt, sRn, uiImm8 << 2);
                }

                // STREX is rejected when Rn is 15 or when its bits 8-11 register equals Rn or Rt.
                if (uiRn == 15 || uiRs == uiRn || uiRs == uiRt)
                    return "STREX ???";

                return string.Format("{0,-8}{1}, {2}, [{3}, #+0x{4:X4}]", "STREX", sRs, sRt, sRn, uiImm8 << 2);
            }

            if (bLoad)
                if (bOpExclusive && uiRn == 15)
                    return "LDRD ???";

            if (!bLoad)
                if (bOpExclusive && (uiRt == uiRn || uiRt2 == uiRn))
                    return "STRD ???";

            string sOpCode = "LDRD";
            if (!bLoad)
                sOpCode = "STRD";

            string sSign = "+";
            if (!U)
                sSign = "-";


            // P set with W clear is the offset form without write-back, P and W both set add '!',
            // and P clear with W set puts the offset after the brackets.
            if (bExclusiveOrPostIndexed && !bOpExclusive)
                return string.Format("{0,-8}{1}, {2}, [{3}, #{4}0x{5:X5}]",
                    sOpCode,
                    sRt,
                    sRt2,
                    sRn,
                    sSign,
                    uiImm8 << 2);

            if (bExclusiveOrPostIndexed && bOpExclusive)
                return string.Format("{0,-8}{1}, {2}, [{3}, #{4}0x{5:X5}]!",
                    sOpCode,
                    sRt,
                    sRt2,
                    sRn,
                    sSign,
                    uiImm8 << 2);

            if (!bExclusiveOrPostIndexed && bOpExclusive)
                return string.Format("{0,-8}{1}, {2}, [{3}],#{4}0x{5:X5}",
                    sOpCode,
                    sRt,
                    sRt2,
                    sRn,
                    sSign,
                    uiImm8 << 2);

            return "???";
        }

        /// <summary>
        /// Bits 4-7 select the form: 4 and 5 are the byte and halfword exclusives, 0 and 1 the
        /// table branches. Exclusive loads need both bits 8-11 and bits 0-3 equal to 15. Table
        /// branches need Rt = 15, bits 8-11 zero and Rn other than 13, and print Rm as the index,
        /// shifted by one for TBH, e.g. "TBH     [R0, R1,LSL #1]".
        /// </summary>
        private static string LoadStoreExclusiveByte(uint uiInstruction)
        {
            bool bLoad = GetBit(uiInstruction, 20) == 1;

            uint uiOp2 = GetBits(uiInstruction, 4, 4);

            uint uiRn = GetBits(uiInstruction, 16, 4);
            string sRn = GetRegister(uiInstruction, 16);

            uint uiRt = GetBits(uiInstruction, 12, 4);
            string sRt = GetRegister(uiInstruction, 12);

            uint uiRd = GetBits(uiInstruction, 8, 4);

            uint uiRs = GetBits(uiInstruction, 8, 4);
            uint uiRt2 = uiRs;
            string sRt2 = GetRegister(uiInstruction, 8);

            uint uiRm = GetBits(uiInstruction, 0, 4);
            string sRm = GetRegister(uiInstruction, 0);

            if (bLoad && uiOp2 == 0x04 && uiRn != 15 && uiRt != 15 && uiRd == 15 && uiRm == 15)
                return string.Format("{0,-8}{1}, [{2}] ???", "LDREXB", sRt, sRn);

            if (bLoad && uiOp2 == 0x05 && uiRn != 15 && uiRt != 15 && uiRd == 15 && uiRm == 15)
                return string.Format("{0,-8}{1}, [{2}] ???", "LDREXH", sRt, sRn);

            if (!bLoad && uiOp2 == 0x04 && uiRn != 15 && uiRt != 15 && uiRd == 15 && uiRm != 15)
            {
                if (uiRt2 == uiRn || uiRt2 == uiRt)
                    return "STREXB ???";

                return string.Format("{0,-8}{1}, {2}, [{3}] ???", "STREXB", sRt2, sRt, sRn);
            }

            if (!bLoad && uiOp2 == 0x05 && uiRn != 15 && uiRt != 15 && uiRd == 15 && uiRm != 15)
            {
                if (uiRt2 == uiRn || uiRt2 == uiRt)
                    return "STREXH ???";

                return string.Format("{0,-8}{1}, {2}, [{3} ???]", "STREXH", sRt2, sRt, sRn);
            }

            if (bLoad && uiOp2 == 0x00 && uiRt == 15 && uiRd == 0 && uiRm != 15)
            {
                if (uiRn == 13)
                    return "TBB ???";
                return string.Format("{0,-8}[{1}, {2}]", "TBB", sRn, sRm);
            }

            if (bLoad && uiOp2 == 0x01 && uiRt == 15 && uiRd == 0 && uiRm != 15)
            {
                if (uiRn == 13)
                    return "TBH ???";
                return string.Format("{0,-8}[{1}, {2},LSL #1]", "TBH", sRn, sRm);
            }

            return "???";
        }

        /// <summary>
        /// Bit 21 adds '!' for write-back. Bit 24 set with 23 clear gives the decrement-before
        /// mnemonic and bit 24 clear with 23 set the increment-after one; any other pair leaves
        /// "???". An SP base prints PUSH for a decrement-before store and POP for an
        /// increment-after load, showing only the list.
        /// </summary>
        private static string LoadStoreMultiple(uint uiInstruction)
        {
            // A set bit 13 returns failure text before the list is built, so BuildRegisterList's
            // own bit 13 case is not reached from this caller.
            if (GetBit(uiInstruction, 13) != 0)
                return "LDM/STM ???";

            bool bLoad = GetBit(uiInstruction, 20) == 1;
            bool wBit = GetBit(uiInstruction, 14) == 1; // LR in register list
            bool bBit15 = GetBit(uiInstruction, 15) == 1;
            bool bBit23 = GetBit(uiInstruction, 23) == 1;
            bool bBit24 = GetBit(uiInstruction, 24) == 1;
            bool bBit21 = GetBit(uiInstruction, 21) == 1;

            // Bit object: 16-19 Description : Register holding the base address for the transfer
            uint uiRn = GetBits(uiInstruction, 16, 4);
            string sRn = GetRegister(uiInstruction, 16);

            uint uiTmpRegCount = 0;
            // The register count from BuildRegisterList drives the two-register minimum checked
            // below.
            string sRegisterList = BuildRegisterList(uiInstruction, out uiTmpRegCount);

            string sOpCode = "???";
            string sExclamationMark = string.Empty;


            // Loads need a base other than 15, at least two registers, and not both PC and LR in
            // the list; stores also refuse PC in the list. Both kinds of failure return the same
            // "STM? ???" text.
            if (bLoad)
            {
                if (uiRn == 15 || uiTmpRegCount < 2 || (bBit15 && wBit != false))
                    return "STM? ???";
            }
            else
            {
                if (bBit15 || uiRn == 15 || uiTmpRegCount < 2)
                    return "STM? ???";
            }

            if (bBit21)
                sExclamationMark = "!";

            if (bBit24 && !bBit23)
            {

                if (uiRn == 13 && !bLoad)
					return string.Format("{0,-8}{1}", "PUSH", sRegisterList);

                sOpCode = "LDMDB";
                if (!bLoad)
                    sOpCode = "STMDB";
            }
            else
            {
                if (!bBit24)
                    if (bBit23)
                    {
                        if (uiRn == 13)
                            if (bLoad)
								return string.Format("{0,-8}{1}", "POP", sRegisterList);

                        sOpCode = "LDMIA";
                        if (!bLoad)
                            sOpCode = "STMIA";
                    }
            }


            return string.Format("{0,-8}{1}{2}, {3}", sOpCode, sRn, sExclamationMark, sRegisterList);
        }

        /// <summary>
        /// Scans bits 0-15 from low to high, so registers come out in ascending order, joined by
        /// commas without spaces. Bits 14 and 15 are named LR and PC; e.g. bits 0, 1 and 14 give
        /// "{R0,R1,LR}" with uiCount = 3. A set bit 13 aborts with "???" and leaves uiCount at the
        /// number counted so far.
        /// </summary>
        private static string BuildRegisterList(uint uiInstruction, out uint uiCount)
        {
            uiCount = 0;
            string sRegList = "{";
            bool bFirst = true;

            for (int i = 0; i < 16; i++)
            {
                if (GetBit(uiInstruction, i) == 1)
                {
                    string sReg = string.Empty;
                    switch (i)
                    {
                        case 13:
                            return "???";
                        case 14:
                            sReg = "LR";
                            break;
                        case 15:
                            sReg = "PC";
                            break;
                        default:
                            sReg = string.Format("R{0}", i);
                            break;
                    }
                    if (bFirst == true)
                        bFirst = false;
                    else
                        sReg = sReg.Insert(0, ",");
                    sRegList += sReg;
                    uiCount++;
                }
            }
            sRegList += "}";

            return sRegList;
        }


        #endregion Load / Store
        /// <summary>
        /// Bit 12 set is the unconditional branch with a 25-bit offset, and bit 14 then makes it
        /// BL. With bits 12 and 14 clear and a condition in bits 22-25 whose top three bits are not
        /// 111, it is a conditional branch with a 21-bit offset. Otherwise bits 20-22 choose MSR,
        /// the hints, the barrier group or MRS. Offsets print in decimal and targets in hex.
        /// </summary>
        private static string BranchesAndMisc(uint uiInstruction, uint uiInstructionAddress)
        {
            bool bBit12IsSet = GetBit(uiInstruction, 12) == 1;
            bool bBit14IsSet = GetBit(uiInstruction, 14) == 1;

            // Encoding T4 Unconditional B
            if (bBit12IsSet)
            {
                uint uiJ1 = GetBit(uiInstruction, 13);
                uint uiJ2 = GetBit(uiInstruction, 11);
                uint uiS = GetBit(uiInstruction, 26);
                uint uiImm10 = GetBits(uiInstruction, 16, 10);
                uint uiImm11 = GetBits(uiInstruction, 0, 11);

                // I1 = NOT(J1 XOR S); the XOR result is swapped between 0 and 1 because ~ on a
                // uint would set all 32 bits.
                uint uiI1 = uiJ1 ^ uiS;
                // (Ones Complement invert)
                if (uiI1 == 1) uiI1 = 0; else uiI1 = 1;

                uint uiI2 = uiJ2 ^ uiS;
                if (uiI2 == 1) uiI2 = 0; else uiI2 = 1;

                // SignExtend(S:I1:I2:imm10:imm11:’0’, 32),
                uint uiValue = uiImm11 | uiImm10 << 11 | uiI2 << 21 | uiI1 << 22 | uiS << 23;
                // The shift supplies the implicit zero low bit and leaves S at bit 24; OR-ing
                // 0xFE000000 then copies S into bits 25-31.
                uiValue <<= 1;

                if (uiS == 1)
                    uiValue |= 0xFE000000;


                // Address = Address of current instruction + 4 + SignExtend(S:I1:I2:imm10:imm11:'0', 32)
                int iCalculatedAddress = (int)(uiInstructionAddress + (int)uiValue) + 4;

                // Example: S = 1, J1 = J2 = 1, imm10 = 0x3FF and imm11 = 0x7FE give I1 = I2 = 1
                // and uiValue 0xFFFFFFFC. This prints as -4, with a target equal to the
                // instruction's own address.
                string sOpCode = "B";
                if (bBit14IsSet)
                    sOpCode = "BL";

                if (uiS == 1)
                    return string.Format("{0,-8}{1} (0x{2:X8})", sOpCode, (int)uiValue, iCalculatedAddress);
                else
                    return string.Format("{0,-8}{1} (0x{2:X8})", sOpCode, (int)uiValue, iCalculatedAddress);

            }

            uint uiBit2125Value = GetBits(uiInstruction, 22, 4);

            // Encoding T3 Conditional B

            // Cond != 0b111x
            if (uiBit2125Value >> 1 != 7 && bBit12IsSet == false && bBit14IsSet == false)
            {
                // The conditional form uses J1 and J2 directly, without the XOR step, placing them
                // as S:J2:J1 above imm6:imm11.
                uint uiJ1 = GetBit(uiInstruction, 13);
                uint uiJ2 = GetBit(uiInstruction, 11);
                uint uiS = GetBit(uiInstruction, 26);
                uint uiImm11 = GetBits(uiInstruction, 0, 11);
                uint uiImm6 = GetBits(uiInstruction, 16, 6);

                // SignExtend(S:J2:J1:imm6:imm11:'0' , 32)
                uint uiValue = uiImm11 | uiImm6 << 11 | uiJ1 << 17 | uiJ2 << 18 | uiS << 19;
                // After the shift S sits at bit 20, and 0xFFE00000 fills bits 21-31. Example: S =
                // 0, J1 = J2 = 0, imm6 = 0 and imm11 = 8 give 16, so condition 1 prints "BNE
                // 16" with a target of the address plus 20.
                uiValue <<= 1;
                if (uiS == 1)
                    uiValue |= 0xFFE00000;

                // Address = Address of current instruction + 4 + SignExtend(S:J2:J1:imm6:imm11:'0', 32)
                int iCalculatedAddress = (int)(uiInstructionAddress + (int)uiValue) + 4;

                string sOpCode = GetConditionString(uiBit2125Value);
                if (uiS == 1)
                    return string.Format("{0,-8}{1} (0x{2:X8})", "B" + sOpCode, (int)uiValue, iCalculatedAddress);
                else
                    // printing value without sign.
                    return string.Format("{0,-8}{1} (0x{2:X8})", "B" + sOpCode, uiValue, iCalculatedAddress);
            }

            // 111-110 xx - 0xxxx - xxx
            uint uiBit2123 = GetBits(uiInstruction, 20, 3);
            // Only values 0, 2, 3 and 6 of bits 20-22 decode; MSR and MRS print the raw SYSm byte
            // in decimal with a "???" marker.
            if (uiBit2123 == 0) /* 000 */
            {
                string sRn = GetRegister(uiInstruction, 16);

                uint uiSysM = GetBits(uiInstruction, 0, 8);
                return string.Format("{0,-8}{1}, {2} ???", "MSR", uiSysM, sRn);
            }
            if (uiBit2123 == 2) /* 010 */
                return NoOperationHints(uiInstruction);
            if (uiBit2123 == 3) /* 011 */
                return SpecialControlOperations(uiInstruction);
            if (uiBit2123 == 6) /* 110 */
            {
                string sRd = GetRegister(uiInstruction, 8);
                uint uiSysM = GetBits(uiInstruction, 0, 8);
                return string.Format("{0,-8}{1}, {2} ???", "MRS", sRd, uiSysM);
            }


            return "???";
        }

		/// <summary>
		/// Maps the 4-bit condition field to its suffix; codes 2 and 3 return both common spellings
		/// joined by '/'. 15 or any larger value returns "???", which makes DisassembleInstruction
		/// report failure.
		/// </summary>
		public static string GetConditionString(uint uiCondition)
		{
			switch (uiCondition)
			{
				case 0:
					return "EQ";
				case 1:
					return "NE";
				case 2:
					return "CS/HS";
				case 3:
					return "CC/LO";
				case 4:
					return "MI";
				case 5:
					return "PL";
				case 6:
					return "VS";
				case 7:
					return "VC";
				case 8:
					return "HI";
				case 9:
					return "LS";
				case 10:
					return "GE";
				case 11:
					return "LT";
				case 12:
					return "GT";
				case 13:
					return "LE";
				case 14:
					return "AL";
			}

			return "???";
		}

		/// <summary>
		/// An imm8 whose top nibble is all ones is DBG with the low nibble as option, e.g. 0xF3
		/// gives "DBG     #3". Of values 0-4, only NOP is printed without a marker, and anything
		/// else returns "???".
		/// </summary>
		private static string NoOperationHints(uint uiInstruction)
		{
			// encoding T1
			uint uiImm8 = GetBits(uiInstruction, 0, 8);

			if ((uiImm8 & 0xF0) == 0xF0)
				return string.Format("{0,-8}#{1}", "DBG", uiImm8 & 0xF);

			// encoding T2
			switch (uiImm8)
			{
				case 0x00: // Nop - waiting 1 cycle
					return "NOP";
				case 0x01:
					return "YIELD ???";
				case 0x02:
					return "WFE ???";
				case 0x03:
					return "WFI ???";
				case 0x04:
					return "SEV ???";
			}

			return "???";
		}

		/// <summary>
		/// Bits 4-7 select the barrier or exclusive-clear form; every result here carries a "???"
		/// marker, so the caller returns false for the whole group.
		/// </summary>
		private static string SpecialControlOperations(uint uiInstruction)
		{
			uint uiOpType = GetBits(uiInstruction, 4, 4);

			switch (uiOpType)
			{
				case 0x002:
					return "CLREX ???";
				case 0x004:
					return "DSB ???";
				case 0x005:
					return "DMB ???";
				case 0x006:
					return "ISB ???";
			}

			return "???";
		}

        #region Coprocessor

        /// <summary>
        /// Coprocessor numbers 10 and 11 (bits 8-11) are the floating-point forms, 10 meaning
        /// single and 11 double precision. Bit 25 clear sends them to load and store; with bit 25
        /// set and bit 24 clear, bit 4 chooses register transfer over data processing. Other
        /// coprocessors decode only the bit 4 set MCR/MRC form, separated by a tab instead of
        /// padding. Anything else returns "??? Coprocessor".
        /// </summary>
        private static string Coprocessor(uint uiInstruction, uint uiInstructionAddress)
        {

            byte uCPNumber = (byte)BitHelper.GetBits(uiInstruction, 8, 4); // (bits 8-11)
            if (uCPNumber == 11 || uCPNumber == 10)
            {
                bool isSingle = (uCPNumber == 10);

                uint op1 = GetBit(uiInstruction, 25);
                if (op1 == 0)
                    return FPULoadAndStore(uiInstruction, uiInstructionAddress, isSingle);

                byte uOpcode = (byte)BitHelper.GetBits(uiInstruction, 24, 1);

                if (uOpcode == 0)
                {
                    uOpcode = (byte)BitHelper.GetBits(uiInstruction, 4, 1);
                    if (uOpcode == 0)
                        return FPUDataProcessing(uiInstruction, isSingle);
                    else
                        return FPURegisterTransfer(uiInstruction, isSingle);
                }
            }
            else
            {
                // MCR/MRC, B4 = 1
                byte uBit4OpType = (byte)BitHelper.GetBits(uiInstruction, 4, 1);
                if (uBit4OpType == 1)
                {
                    byte CRn = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
                    byte uRt = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
                    byte CRm = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
                    byte op2 = (byte)BitHelper.GetBits(uiInstruction, 5, 3);
                    byte op1 = (byte)BitHelper.GetBits(uiInstruction, 21, 3);
                    string c = "";
                    bool L = (byte)BitHelper.GetBits(uiInstruction, 20, 1) == 1;
                    if(!L) // store
                    {
                        string formatString = "MCR{0}\tp{1:D}, 0x{2:X4}, R{3:D}, CR{4:D}, CR{5:D}, 0x{6:X4}";
                        return string.Format(formatString,
                            c,
                            uCPNumber,
                            op1,
                            uRt,
                            CRn,
                            CRm,
                            op2);

                    }
                    else // load
                    {
                        string formatString = "MRC{0}\tp{1:D}, 0x{2:X4}, R{3:D}, CR{4:D}, CR{5:D}, 0x{6:X4}";
                        return string.Format(formatString,
                            c,
                            uCPNumber,
                            op1,
                            uRt,
                            CRn,
                            CRm,
                            op2);
                    }

                }
            }

            return "??? Coprocessor";
        }

		#region Coprocessor - FPU

		/// <summary>
		/// Builds a 3-bit op type from bits 24, 23 and 21, so P = 0, U = 1, W = 1 gives 3. In the
		/// multi-register types imm8 counts words; in the single-register types it is scaled by 4.
		/// Other types, and a first register that cannot be encoded in double precision, return
		/// "???".
		/// </summary>
		private static string FPULoadAndStore(uint uiInstruction, uint uiInstructionAddress, bool bSinglePrecision)
		{
			uint uiOpType = GetBit(uiInstruction, 24)<<2;
			uiOpType |= GetBit(uiInstruction, 23)<<1;
            uiOpType |= GetBit(uiInstruction, 21);
            int iVd = GetFPURegister(FPURegister.Fd, uiInstruction, bSinglePrecision);
            if (iVd < 0)
                return "???";

            bool isLoad = GetBit(uiInstruction, 20) == 1;
			string sStorLoad = "ST";
			if (isLoad)
				sStorLoad = "LD";

            int iRn = (int)BitHelper.GetBits(uiInstruction, 16, 4);
			string sRn = string.Format("R{0:D}", iRn);

			int iUImm8 = (int)BitHelper.GetBits(uiInstruction, 0, 8);

			// multiple registers: 2 = increment after, 3 = increment after with writeback, 5 = decrement before with writeback
			if(uiOpType == 2 || uiOpType == 3 || uiOpType == 5)
			{
				// register list
				if (iUImm8 <= 0 || iUImm8 > 33)
					return "???";

				// For double precision an odd imm8 selects the X form, listing (imm8 - 1) / 2
				// registers; an even imm8 lists imm8 / 2. Example: Vd = 2 with imm8 = 7 gives X
				// and {D2-D4}, and imm8 = 6 gives D and {D2-D4}.
				bool bEvenSingle = (iUImm8 & 1) == 1;
				char cType = '?';
				string sRegisterList = "??";

				if (bSinglePrecision)
				{
					cType = 'S';
					// Single precision lists imm8 consecutive S registers, e.g. Vd = 4 and imm8 =
					// 3 give {S4-S6}.
					if (iUImm8 > 1)
						sRegisterList = string.Format("{{S{0:D}-S{1:D}}}", iVd, iVd + iUImm8 - 1);
					else
						sRegisterList = string.Format("{{S{0:D}}}", iVd);
				}
				else
				{
					if (bEvenSingle)
					{
						cType = 'X';
						if (iUImm8 > 3)
							sRegisterList = string.Format("{{D{0:D}-D{1:D}}}", iVd, iVd + (iUImm8 - 1) / 2 - 1);
						else
							sRegisterList = string.Format("{{D{0:D}}}", iVd);
					}
					else
					{
						cType = 'D';
						if (iUImm8 > 2)
							sRegisterList = string.Format("{{D{0:D}-D{1:D}}}", iVd, iVd + (iUImm8 / 2) - 1);
						else
							sRegisterList = string.Format("{{D{0:D}}}", iVd);
					}
				}


				string sOpCode = "???";
				if (uiOpType == 2)
				{
					sOpCode = string.Format("F{0}MIA{1}", sStorLoad, cType);

					return string.Format("{0,-8}{1}, {2}", sOpCode, sRn, sRegisterList);
				}
				else if (uiOpType == 3)
				{
					sOpCode = string.Format("F{0}MIA{1}", sStorLoad, cType);

					return string.Format("{0,-8}{1}!, {2}", sOpCode, sRn, sRegisterList);
				}
				else if (uiOpType == 5)
				{
					sOpCode = string.Format("F{0}MDB{1}", sStorLoad, cType);

					return string.Format("{0,-8}{1}!, {2}", sOpCode, sRn, sRegisterList);
				}
			}
			// single register with offset: 4 = negative, 6 = positive
			else if (uiOpType == 4 || uiOpType == 6)
			{
                // Fd carries its S or D prefix, while Rn prints as R<n> and so becomes PC after
                // the caller's rename when it is 15.
                string sFd = FormatFPURegister(iVd, bSinglePrecision, false);

				char cType = 'S';
				if (!bSinglePrecision)
					cType = 'D';


				// The offset is stored in words, e.g. imm8 = 5 prints #+20 or #-20 in decimal.
				iUImm8 *= 4;
				string bLastString = string.Empty;

				// In the PC-relative form the address in parentheses is Align(address, 4) + 4 plus
				// or minus the scaled offset. Rn is printed as R15, which the caller renames to PC.
				if (iRn == 15)
				{
                    // PC relative
                    var calculated = (int)CodeCortexM3.Align(uiInstructionAddress, 4) + 4 + (uiOpType == 4 ? -iUImm8 : iUImm8);
                    bLastString = string.Format("(@0x{0:X8})", calculated);
				}


				string sOpCode = string.Format("F{0}{1}", sStorLoad, cType);
				if (uiOpType == 4)
					return string.Format("{0,-8}{1}, [{2},#-{3:D}]  {4}", sOpCode, sFd, sRn, iUImm8, bLastString);
				else if (uiOpType == 6)
					return string.Format("{0,-8}{1}, [{2},#+{3:D}]  {4}", sOpCode, sFd, sRn, iUImm8, bLastString);
			}

			return "???";
		}

		/// <summary>
		/// Forms a 4-bit opcode from bits 23, 21, 20 and 6; bits 21 and 20 set with 23 and 6 clear
		/// give 6, FADD, which becomes FADDS or FADDD by precision. Opcodes 0-8 are the
		/// three-register arithmetic forms, and 15 is the extension group chosen by bits 16-19 and
		/// bit 7; the rest return "???".
		/// </summary>
		private static string FPUDataProcessing(uint uiInstruction, bool bSinglePrecision)
		{
			string sOp = "???";
            string sVd = "??";
            string sVn = "??";
            string sVm = "??";
			int iVd = GetFPURegister(FPURegister.Fd, uiInstruction, bSinglePrecision);
			int iVn = GetFPURegister(FPURegister.Fn, uiInstruction, bSinglePrecision);
			int iVm = GetFPURegister(FPURegister.Fm, uiInstruction, bSinglePrecision);

			char cPrecisionType = 'S';
			if (!bSinglePrecision)
				cPrecisionType = 'D';

			uint uiOpcode = GetBit(uiInstruction, 23) << 3;
			uiOpcode |= GetBit(uiInstruction, 21) << 2;
			uiOpcode |= GetBit(uiInstruction, 20) << 1;
			uiOpcode |= GetBit(uiInstruction, 6);


			switch (uiOpcode)
			{
				case 0x00:
				case 0x01:
				case 0x02:
				case 0x03:
				case 0x04:
				case 0x05:
				case 0x06:
				case 0x07:
				case 0x08:


                    switch (uiOpcode)
                {
                case 0x00:
                    sOp = "FMAC";
                    break;
                case 0x01:
                    sOp = "FNMAC";
                    break;
                case 0x02:
                    sOp = "FMSC";
                    break;
                case 0x03:
                    sOp = "FNMSC";
                    break;
                case 0x04:
                    sOp = "FMUL";
                    break;
                case 0x05:
                    sOp = "FNMUL";
                    break;
                case 0x06:
                    sOp = "FADD";
                    break;
                case 0x07:
                    sOp = "FSUB";
                    break;
                case 0x08:
                    sOp = "FDIV";
                    break;
                }
                    
                    int AVbitsubrange = 8;
                    if (!bSinglePrecision)
                        AVbitsubrange = 4;
                    if (iVd < AVbitsubrange)
                    {
                        sVd = FormatFPURegister(iVd, bSinglePrecision, false);
                        sVn = FormatFPURegister(iVn, bSinglePrecision, false);
                        sVm = FormatFPURegister(iVm, bSinglePrecision, false);
                    }
                    else
                    {
                        sVd = FormatFPURegister(iVd, bSinglePrecision, true);
                        sVn = FormatFPURegister(iVn, bSinglePrecision, true);
                        if (iVm < AVbitsubrange)
                            sVm = FormatFPURegister(iVm, bSinglePrecision, false);
                        else
                            sVm = FormatFPURegister(iVm, bSinglePrecision, true);
                    }

                    sOp += cPrecisionType;
                    return string.Format("{0,-8}{1}, {2}, {3}", sOp, sVd, sVn, sVm);
				case 0x09:
				case 0x0B:
				case 0x0C:
				case 0x0D:
				case 0x0E:
				// C# matches case labels by value, not by order, so opcode 15 still reaches the
				// extension group below this default.
				default:

                    return "???";

					// extension operations
				case 0x0F:
                    // Bits 16-19 select the extension: 0 and 1 are unary ops with bit 7 choosing
                    // the second of each pair, and 4 and 5 are compares, 5 against zero so only Vd
                    // is printed. 7 is precision conversion, 8 integer to float, and 12 and 13
                    // float to integer.
                    uint uiDecodeOperation = GetBits(uiInstruction, 16, 4);
					bool bOperationBit7Set = GetBit(uiInstruction, 7) == 1 ? true : false;
                    switch (uiDecodeOperation)
                    {
                        case 0x00:
                        case 0x01:
                            if (uiDecodeOperation == 0)
                            {
                                if (!bOperationBit7Set)
                                    sOp = "FCPY";
                                else
                                    sOp = "FABS";
                            }
                            else
                            {
                                if (!bOperationBit7Set)
                                    sOp = "FNEG";
                                else
                                    sOp = "FSQRT";
                            }

                            int iAVBitBreak = 8;
                            if (!bSinglePrecision)
                                iAVBitBreak = 4;

                            if (iVd < iAVBitBreak)
                            {
                                sVd = FormatFPURegister(iVd, bSinglePrecision, false);
                                sVm = FormatFPURegister(iVm, bSinglePrecision, false);

                            }
                            else
                            {
                                sVd = FormatFPURegister(iVd, bSinglePrecision, true);
                                if (iVm < iAVBitBreak)
                                    sVm = FormatFPURegister(iVm, bSinglePrecision, false);
                                else
                                    sVm = FormatFPURegister(iVm, bSinglePrecision, true);

                            }

                            sOp += cPrecisionType;
                            return string.Format("{0,-8}{1}, {2}", sOp, sVd, sVm);

                        case 0x04:
                            sVd = FormatFPURegister(iVd, bSinglePrecision, false);
                            sVm = FormatFPURegister(iVm, bSinglePrecision, false);
                            if (!bOperationBit7Set)
                                sOp = "FCMP";
                            else
                                sOp = "FCMPE";

                            sOp += cPrecisionType;

                            return string.Format("{0,-8}{1}, {2}", sOp, sVd, sVm);

                        case 0x05:
                            sVd = FormatFPURegister(iVd, bSinglePrecision, false);

                            if (!bOperationBit7Set)
                                sOp = "FCMPZ";
                            else
                                sOp = "FCMPEZ";

                            sOp += cPrecisionType;

                            return string.Format("{0,-8}{1}", sOp, sVd);
                        // Conversion needs bit 7 set, and the destination is printed in the other
                        // precision, so a single-precision word gives FCVTDS with a D destination.
                        case 0x07: // FCVT
                            if (!bOperationBit7Set)
                                return "???";

                            if (bSinglePrecision)
                            {
                                sVd = FormatFPURegister(iVd, false, false);
                                sVm = FormatFPURegister(iVm, true, false);
                                sOp = "FCVTDS";
                            }
                            else
                            {
                                sVd = FormatFPURegister(iVd, true, false);
                                sVm = FormatFPURegister(iVm, false, false);
                                sOp = "FCVTSD";
                            }

                            return string.Format("{0,-8}{1}, {2}", sOp, sVd, sVm);
                        case 0x08: // integer to float
                            if (!bOperationBit7Set)
                            {
                                if (bSinglePrecision)
                                {
                                    sVd = FormatFPURegister(iVd, true, false);
                                    sVm = FormatFPURegister(iVm, true, false);
                                    sOp = "FUITOS";
                                }
                                else
                                {
                                    sVd = FormatFPURegister(iVd, false, false);
                                    // In the double form the integer source sits in a single
                                    // register, so Fm is decoded again in the single layout
                                    // (field:M).
                                    sVm = FormatFPURegister(GetFPURegister(FPURegister.Fm, uiInstruction, true), true, false);
                                    sOp = "FUITOD";
                                }

                            }
                            else
                            {
                                if (bSinglePrecision)
                                {
                                    sVd = FormatFPURegister(iVd, true, false);
                                    sVm = FormatFPURegister(iVm, true, false);
                                    sOp = "FSITOS";
                                }
                                else
                                {
                                    sVd = FormatFPURegister(iVd, false, false);
                                    sVm = FormatFPURegister(GetFPURegister(FPURegister.Fm, uiInstruction, true), true, false);
                                    sOp = "FSITOD";
                                }
                            }
                            return string.Format("{0,-8}{1}, {2}", sOp, sVd, sVm);

                        case 0x0C: // float to unsigned integer
                            if (!bOperationBit7Set)
                            {
                                if (bSinglePrecision)
                                {
                                    sVd = FormatFPURegister(iVd, true, false);
                                    sVm = FormatFPURegister(iVm, true, false);
                                    sOp = "FTOUIS";
                                }
                                else
                                {
                                    // Float-to-integer results land in a single register, so in
                                    // double precision Fd is decoded again in the single layout
                                    // while Fm stays a D register; bit 7 set picks the Z
                                    // mnemonics.
                                    sVd = FormatFPURegister(GetFPURegister(FPURegister.Fd, uiInstruction, true), true, false);
                                    sVm = FormatFPURegister(iVm, false, false);
                                    sOp = "FTOUID";
                                }

                            }
                            else
                            {
                                if (bSinglePrecision)
                                {
                                    sVd = FormatFPURegister(iVd, true, false);
                                    sVm = FormatFPURegister(iVm, true, false);
                                    sOp = "FTOUIZS";
                                }
                                else
                                {
                                    sVd = FormatFPURegister(GetFPURegister(FPURegister.Fd, uiInstruction, true), true, false);
                                    sVm = FormatFPURegister(iVm, false, false);
                                    sOp = "FTOUIZD";
                                }
                            }
                            return string.Format("{0,-8}{1}, {2}", sOp, sVd, sVm);

                        case 0x0D: // float to signed integer
                            if (!bOperationBit7Set)
                            {
                                if (bSinglePrecision)
                                {
                                    sVd = FormatFPURegister(iVd, true, false);
                                    sVm = FormatFPURegister(iVm, true, false);
                                    sOp = "FTOSIS";
                                }
                                else
                                {
                                    sVd = FormatFPURegister(GetFPURegister(FPURegister.Fd, uiInstruction, true), true, false);
                                    sVm = FormatFPURegister(iVm, false, false);
                                    sOp = "FTOSID";
                                }
                            }
                            else
                            {
                                if (bSinglePrecision)
                                {
                                    sVd = FormatFPURegister(iVd, true, false);
                                    sVm = FormatFPURegister(iVm, true, false);
                                    sOp = "FTOSIZS";
                                }
                                else
                                {
                                    sVd = FormatFPURegister(GetFPURegister(FPURegister.Fd, uiInstruction, true), true, false);
                                    sVm = FormatFPURegister(iVm, false, false);
                                    sOp = "FTOSIZD";
                                }
                            }
                            return string.Format("{0,-8}{1}, {2}", sOp, sVd, sVm);
                        default:
                            return "???";
                    }
			}
		}

        /// <summary>
        /// Opcode bits 21-23 and bit 20 select the move; with bit 20 set, Rt is printed first,
        /// otherwise the floating-point register is. Opcode 0 moves a single register or the low
        /// half of a D register, 1 the high half (double only), and 7 a system register (single
        /// coprocessor only); other opcodes return "???".
        /// </summary>
        private static string FPURegisterTransfer(uint uiInstruction, bool bSinglePrecision)
        {
            int iOpCode = (int)GetBits(uiInstruction, 21, 3);
            bool L = GetBit(uiInstruction, 20) == 1 ? true : false;
            int Fn = GetFPURegister(FPURegister.Fn, uiInstruction, bSinglePrecision);
            string sFn = FormatFPURegister(Fn, bSinglePrecision, false);
            int iRt = (int)GetBits(uiInstruction, 12, 4);
            string sRt = string.Format("R{0:D}", iRt);
            bool bCheckBit9 = false;
            int iSrValue = 0;
            string sSr = string.Empty;
            switch (iOpCode)
            {

                case 0:
                    if (bSinglePrecision)
                    {
                        if (L)
                        {
                            return string.Format("{0,-8}{1}, {2}", "FMRS", sRt, sFn);
                        }
                        else
                        {
                            return string.Format("{0,-8}{1}, {2}", "FMSR", sFn, sRt);
                        }

                    }
                    else
                    {
                        if (L)
                        {
                            return string.Format("{0,-8}{1}, {2}", "FMRDL", sRt, sFn);
                        }
                        else
                        {
                            return string.Format("{0,-8}{1}, {2}", "FMDLR", sFn, sRt);
                        }
                    }

                case 1:
                    if (bSinglePrecision)
                        return "???";
                    else
                    {
                        if (L)
                        {
                            return string.Format("{0,-8}{1}, {2}", "FMRDH", sRt, sFn);
                        }
                        else
                        {
                            return string.Format("{0,-8}{1}, {2}", "FMDHR", sFn, sRt);
                        }
                    }

                case 7:
                    if (bSinglePrecision)
                        bCheckBit9 = GetBit(uiInstruction, 7) == 1 ? true : false;
                    else
                        return "???";

                    // A set bit 7 in the system-register form returns "???".
                    if (bCheckBit9)
                        return "???";
                    else
                    {
                        // Bits 16-19 name the system register: 0, 1 and 8 have names, and others
                        // print "Sr??" and so fail in the caller. A read into Rt = 15 prints
                        // FMSTAT with no operands.
                        iSrValue = (int)GetBits(uiInstruction, 16, 4);
                        sSr = "Sr??";
                        if (iSrValue == 0) // 0b0000
                            sSr = "FPSID";
                        else if (iSrValue == 1) // 0b0001
                            sSr = "FPSCR";
                        else if (iSrValue == 8) // 0b1000
                            sSr = "FPEXC";

                        if (L)
                        {
                            if (iRt == 15)
                                return "FMSTAT";
                            else
                                return string.Format("{0,-8}{1}, {2}", "FMRX", sRt, sSr);
                        }
                        else
                        {
                            return string.Format("{0,-8}{1}, {2}", "FMXR", sSr, sRt);
                        }
                    }

                case 2:
                case 4:
                case 5:
                case 6:
                default:
                    return "???";

            }
        }

        /// <summary>
        /// Single precision joins the four field bits with the extra bit as the lowest bit, e.g.
        /// field 3 with D = 1 gives 7 (S7). Double precision returns the field only when the extra
        /// bit is 0, and -1 otherwise; callers either return "???" on -1 or let FormatFPURegister
        /// print "Fr??".
        /// </summary>
        private static int GetFPURegister(FPURegister FReg, uint uiInstruction, bool bSinglePrecision)
        {
            int iMSB = -1;
            int LSB = -1;

            switch (FReg)
            {
                case FPURegister.Fd:
                    iMSB = (int)BitHelper.GetBits(uiInstruction, 12, 4); // Vd
                    LSB = (int)BitHelper.GetBit(uiInstruction, 22); // D
                    break;
                case FPURegister.Fn:
                    iMSB = (int)BitHelper.GetBits(uiInstruction, 16, 4);
                    LSB = (int)BitHelper.GetBit(uiInstruction, 7); // N
                    break;
                case FPURegister.Fm:
                    iMSB = (int)BitHelper.GetBits(uiInstruction, 0, 4);
                    LSB = (int)BitHelper.GetBit(uiInstruction, 5); // M
                    break;
                default:
                    return -1;
            }

            if (bSinglePrecision)
                return iMSB << 1 | LSB;
            else
            {
                if (LSB != 0)
                    return -1;
                else
                    return iMSB;
            }
        }

        /// <summary>
        /// Prints S or D followed by the decimal number; a negative number becomes "Fr??", whose
        /// '?' makes the whole decode fail.
        /// </summary>
        private static string FormatFPURegister(int iRegNum, bool isSingle, bool isVector)
        {
            if (iRegNum < 0)
                return "Fr??";

            char cType = 'S';
            if (!isSingle)
                cType = 'D';

            return string.Format("{0}{1:D}", cType, iRegNum);
        }

		#endregion Coprocessor - FPU
        #endregion Coprocessor

        #region Helpers

        #region Get Helpers
        /// <summary>
        /// Puts imm3 (bits 12-14) above imm2 (bits 6-7), e.g. imm3 = 5 and imm2 = 2 give 22.
        /// </summary>
        private static uint GetImmmediate5(uint uiInstruction)
        {
            uint uiImm3 = GetBits(uiInstruction, 12, 3);
            uint uiImm2 = GetBits(uiInstruction, 6, 2);
            return uiImm3 << 2 | uiImm2;
        }

        /// <summary>
        /// Returns the raw concatenation i (bit 26) : imm3 (bits 12-14) : imm8 (bits 0-7), e.g. i =
        /// 1, imm3 = 0, imm8 = 0x10 give 0x810; this is why Modified12BitImmediate accepts only
        /// results up to 0xFF.
        /// </summary>
        private static uint GetImmmediate12(uint uiInstruction, bool bModified)
        {
            uint uiImm3 = GetBits(uiInstruction, 12, 3);
            uint uiImm8 = GetBits(uiInstruction, 0, 8);
            uint uiBit26 = GetBit(uiInstruction, 26);

            return uiBit26 << 11 | uiImm3 << 8 | uiImm8;
        }

        /// <summary>
        /// imm4 from bits 16-19 becomes the top nibble above i:imm3:imm8, giving the full 16-bit
        /// value.
        /// </summary>
        private static uint GetImmmediate16(uint uiInstruction)
        {
            uint uiImm3 = GetBits(uiInstruction, 12, 3);
            uint uiImm8 = GetBits(uiInstruction, 0, 8);
            uint uiImm4 = GetBits(uiInstruction, 16, 4);
            uint uiBit26 = GetBit(uiInstruction, 26);

            return uiImm4 << 12 | uiBit26 << 11 | uiImm3 << 8 | uiImm8;
        }

        /// <summary>
        /// Reads the 4-bit field starting at uiPosition and prints it as R0-R15; the SP, LR and PC
        /// names come later from DisassembleInstruction's text replacements. A position outside
        /// 0-31 returns "???".
        /// </summary>
        private static string GetRegister(uint uiInstruction, int uiPosition)
        {
            if (uiPosition < 0 || uiPosition > 31)
                return "???";

            uint uiRegister = GetBits(uiInstruction, uiPosition, 4);

            return string.Format("R{0}", uiRegister);
        }

        #endregion Get Helpers

        /// <summary>
        /// Returns the shift suffix with a leading comma, to be placed after Rm. LSL #0 is empty,
        /// LSR and ASR treat 0 as 32, and ROR 0 prints RRX; an imm5 above 31 or a type above 3
        /// returns "???".
        /// </summary>
        private static string DecodeImmShift(uint uiType, uint uiImm5)
        {
            if (uiImm5 > 31)
                return "???";

            switch (uiType)
            {
                case 0x00:
                    if (uiImm5 == 0)
                        return string.Empty;
                    return string.Format(",LSL #{0}", uiImm5);
                case 0x01:
                    if (uiImm5 == 0) uiImm5 = 32;
                    return string.Format(",LSR #{0}", uiImm5);
                case 0x02:
                    if (uiImm5 == 0) uiImm5 = 32;
                    return string.Format(",ASR #{0}", uiImm5);
                case 0x03:
                    if (uiImm5 == 0)
                        return ",RRX #1";
                    return string.Format(",ROR #{0}", uiImm5);
            }

            return "???";
        }

        #region Wrapped BitHelper Methods

        /// <summary>
        /// Thin wrappers over BitHelper; throughout, GetBits(x, p, n) is used for the n-bit field
        /// whose lowest bit is p, e.g. GetBits(x, 20, 3) for bits 22:20 as labelled in Multiply32.
        /// </summary>
        private static uint GetBits(uint ui, int nPosition, int nLength)
        {
            return BitHelper.GetBits(ui, nPosition, nLength);
        }

        private static uint GetBit(uint ui, int nPosition)
        {
            return BitHelper.GetBit(ui, nPosition);
        }

        #endregion Wrapped BitHelper Methods


		#endregion Helpers
		}
}
