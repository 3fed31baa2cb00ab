/*
 * Turns one 32-bit ARM instruction word into a line of assembler text, appends it to the caller's
 * StringBuilder, and returns whether that text contains no '?' placeholder. DisassembleInstruction
 * reads the condition nibble once and turns it into a suffix. It then switches on bits 25..27 to
 * pick a group, and some groups test further bits before choosing a decoder. Each decoder writes
 * the full mnemonic and operands into a string passed by reference and uses "???"-style
 * placeholders for fields it cannot name; the entry point later finds these by searching for '?'.
 * Coprocessor numbers 10 and 11 go to separate FPU decoders, and the instruction address reaches
 * only the decoders that print branch or PC-relative targets.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeARM
{
    /// <summary>
    /// Holds only static members and no fields, so no call depends on an earlier one and calls may
    /// come in any order.
    /// </summary>
    public abstract class ARMDisassembler
    {
        /// <summary>
        /// The result is built in a local string and appended to sb whether or not decoding
        /// succeeds, so a false return still leaves placeholder text in the builder. sb must be
        /// non-null, or Append throws NullReferenceException. uiInstructionAddress is passed only
        /// to the immediate load/store, branch and coprocessor load/store decoders, which add it to
        /// offsets to print absolute targets; for the other groups any value gives the same text.
        /// </summary>
        public static bool DisassembleInstruction(uint uiInstruction, uint uiInstructionAddress, StringBuilder sb)
        {
            // The condition is the top nibble; shifting a uint right by 28 leaves a value from 0
            // to 15, and ConditionString has a case for each.
            byte byCondition = (byte)(uiInstruction >> 28);
            // Shifting left by 4 drops the condition nibble, and the right shift by 29 then keeps
            // only bits 27..25, a group number from 0 to 7. For 0xE0810002 the nibble is 0xE and
            // bits 27..25 are 000, so the word goes to case 0x00.
            uint uiBuffer = uiInstruction << 4;
            byte byOpcode = (byte)(uiBuffer >> 29);
            string strInstruction = string.Empty;
            string strCondition = string.Empty;

            // The condition is looked up once and passed by reference to every decoder, and each
            // decoder places it itself: after the mnemonic in most groups, before the B in SWP,
            // and after the S or D precision letter in FPU data processing.
            ConditionString(byCondition, ref strCondition);

            switch (byOpcode)
            {
                // Data processing immediate shift
                // Miscellaneous
                // Multiply 
                // Extra Load/Stores
                // Load/Store Halfword, Signed Byte
                case 0x00:
                    // In group 0 a clear bit 4 means the second operand is a register shifted by a
                    // constant, and that form needs no further tests.
                    byte byBit4 = (byte)BitHelper.GetBits(uiInstruction, 4, 1);

                    if (byBit4 == 0)
                    {
                        DataProcessingImmediateShift(uiInstruction, ref strInstruction, ref strCondition);
                    }
                    else
                    {
                        // Here byBit4 holds bit 7 and byBit7 holds bit 4. The register-shift form
                        // needs bit 7 clear and bit 4 set, so a word with both bits set goes on to
                        // the multiply and load/store tests.
                        byBit4 = (byte)BitHelper.GetBits(uiInstruction, 7, 1);
                        byte byBit7 = (byte)BitHelper.GetBits(uiInstruction, 4, 1);
                        if (byBit4 == 0 && byBit7 == 1)
                        {
                            DataProcessingRegisterShift(uiInstruction, ref strInstruction, ref strCondition);
                        }
                        else
                        {
                            // Bits 4..7 equal to 1001 mark the multiply and swap encodings; each
                            // match below ends the case with break.
                            byBit4 = (byte)BitHelper.GetBits(uiInstruction, 4, 4);
                            if (byBit4 == 0x09)
                            {
                                // Bits 22..24 all zero select MUL or MLA, and Multiply then reads
                                // bit 21 to choose between them.
                                byBit4 = (byte)BitHelper.GetBits(uiInstruction, 22, 3);
                                if (byBit4 == 0)
                                {
                                    Multiply(uiInstruction, ref strInstruction, ref strCondition);
                                    break;
                                }
                                else
                                {
                                    // Bits 23..24 equal to 01 select the four long multiplies,
                                    // which MultiplyLong tells apart using bits 21..22.
                                    byBit4 = (byte)BitHelper.GetBits(uiInstruction, 23, 2);
                                    if (byBit4 == 0x01)
                                    {
                                        MultiplyLong(uiInstruction, ref strInstruction, ref strCondition);
                                        break;
                                    }
                                    else
                                    {
                                        // SWP needs bits 23..24 equal to 10 and bits 20..21 equal
                                        // to 00; SwapByte reads bit 22 to choose the byte form.
                                        byte iByte6 = (byte)BitHelper.GetBits(uiInstruction, 20, 2);
                                        if (byBit4 == 0x02 && iByte6 == 0)
                                        {
                                            SwapByte(uiInstruction, ref strInstruction, ref strCondition);
                                            break;
                                        }
                                    }
                                }
                            }

                            // If bits 4..7 were 1001 but no multiply or swap matched, there is no
                            // break, so control continues into the same status-register, BX and
                            // halfword tests used for the other words in this branch.
                            byBit4 = (byte)BitHelper.GetBits(uiInstruction, 23, 2);
                            byte iByte7 = (byte)BitHelper.GetBits(uiInstruction, 20, 2);
                            ushort byShortBit9_12 = (ushort)BitHelper.GetBits(uiInstruction, 0, 12);
                            // The MRS test needs bits 23..24 = 10, bits 20..21 = 00 and the whole
                            // low 12-bit field zero.
                            if (byBit4 == 0x02 && iByte7 == 0 && byShortBit9_12 == 0)
                            {
                                MoveFromStatusRegister(uiInstruction, ref strInstruction, ref strCondition);
                            }
                            else
                            {
                                byte byBit24 = (byte)BitHelper.GetBits(uiInstruction, 4, 1);
                                // The register form of MSR is tested with bits 23..24 = 10, bits
                                // 20..21 = 10 and bit 4 clear.
                                if (byBit4 == 0x02 && iByte7 == 0x02 && byBit24 == 0)
                                {
                                    MoveRegisterToStatusRegister(uiInstruction, ref strInstruction, ref strCondition);
                                }
                                else
                                {
                                    byBit4 = (byte)BitHelper.GetBits(uiInstruction, 20, 5);
                                    iByte7 = (byte)BitHelper.GetBits(uiInstruction, 4, 4);
                                    // BX is recognised when bits 20..24 equal 0x12 (binary 10010)
                                    // and bits 4..7 equal 0001.
                                    if (byBit4 == 0x12 && iByte7 == 0x01)
                                    {
                                        BranchInstructionSet(uiInstruction, ref strInstruction, ref strCondition);
                                    }
                                    else
                                    {
                                        byBit4 = (byte)BitHelper.GetBits(uiInstruction, 22, 1);
                                        iByte7 = (byte)BitHelper.GetBits(uiInstruction, 7, 1);
                                        byBit24 = (byte)BitHelper.GetBits(uiInstruction, 4, 1);

                                        // With bits 7 and 4 both set, the word is a halfword or
                                        // signed-byte transfer. Bit 22 set means the offset is an
                                        // immediate split across two nibbles; bit 22 clear means
                                        // the offset is a register.
                                        if (iByte7 == 1 && byBit24 == 1)
                                        {
                                            if (byBit4 == 1)
                                            {
                                                LSHalfwordByteImm(uiInstruction, ref strInstruction, ref strCondition);
                                            }
                                            else
                                            {
                                                LSHalfwordByteReg(uiInstruction, ref strInstruction, ref strCondition);
                                            }
                                        }
                                        else
                                        {
                                            // Any word not matched here becomes a bare "???" with
                                            // no operands, so the method returns false.
                                            strInstruction = "???";
                                        }
                                    }
                                }
                            }
                        }
                    }

                    break;
                // Data processing immediate 

                case 0x01:
                    // Group 1 holds the immediate-operand instructions. Bits 23..24 = 10 together
                    // with bits 20..21 = 10 is the immediate MSR encoding; every other word is
                    // decoded as data processing with a rotated immediate.
                    byte iBits23_24 = (byte)BitHelper.GetBits(uiInstruction, 23, 2);
                    byte iBits20_21 = (byte)BitHelper.GetBits(uiInstruction, 20, 2);
                    if (iBits23_24 == 0x02 && iBits20_21 == 0x02)
                    {
                        MoveImmediateToStatusRegister(uiInstruction, ref strInstruction, ref strCondition);
                    }
                    else
                    {
                        DataProcessingImmediate(uiInstruction, ref strInstruction, ref strCondition);
                    }
                    break;

                // Load/store immediate offset
                case 0x02:
                    // Immediate load/store receives the address because a load relative to R15
                    // prints its computed target.
                    LSImmediateOffset(uiInstruction, uiInstructionAddress, ref strInstruction, ref strCondition);
                    break;

                // Load/store register offset
                // Media instructions
                // Undefined

                case 0x03:
                    // In group 3, only words with bit 4 clear are decoded, as register-offset
                    // loads and stores; a set bit 4 yields "???".
                    byte byBit4Lsw = (byte)BitHelper.GetBits(uiInstruction, 4, 1);
                    if (byBit4Lsw == 0)
                    {
                        LSRegisterOffset(uiInstruction, ref strInstruction, ref strCondition);
                    }
                    else
                    {
                        strInstruction = "???";
                    }

                    break;

                // Load/store multiple
                case 0x04:
                    // All of group 4 is load/store multiple, so no further bits are tested before
                    // decoding.
                    LSMultiple(uiInstruction, ref strInstruction, ref strCondition);
                    break;

                // Branch and Branch with link
                case 0x05:
                    // Branches receive the address so that the printed operand is an absolute
                    // target, not the raw offset.
                    BranchAndBranchWithLink(uiInstruction, ref strInstruction, ref strCondition, uiInstructionAddress);
                    break;

                // Coprocessor load and store
                // Undefined 
                case 0x06:
                    // Coprocessor loads and stores receive the address for the FPU decoder, which
                    // prints the target of R15-relative transfers.
                    CoprocessorLoadAndStore(uiInstruction, uiInstructionAddress, ref strInstruction, ref strCondition);
                    break;
            
                // Coprocessor data processing 
                // Coprocessor register transfer 
                // Software interrrupt 
                case 0x07:
                    // Bit 24 set in group 7 means SWI. With bit 24 clear, bit 4 separates CDP (bit
                    // 4 clear) from MCR/MRC (bit 4 set).
                    byte byBit24Lsw = (byte)BitHelper.GetBits(uiInstruction, 24, 1);

                    if (byBit24Lsw == 0)
                    {
                        byte byBit4Cop = (byte)BitHelper.GetBits(uiInstruction, 4, 1);

                        if (byBit4Cop == 0)
                        {
                            CoprocessorDataProcessing(uiInstruction, ref strInstruction, ref strCondition);
                        }
                        else
                        {
                            CoprocessorRegisterTransfer(uiInstruction, ref strInstruction, ref strCondition);
                        }
                    }
                    else
                    {
                        SoftwareInterrupt(uiInstruction, ref strInstruction, ref strCondition);
                    }

                    break;
                default:
                    strInstruction += "???";
                    break;
            }

            // The text is appended before the success check, so the caller sees placeholders such
            // as "???" next to any operand text a decoder still produced.
            sb.Append(strInstruction);

            // Success depends only on the absence of '?'. Any placeholder from a lookup or
            // decoder, including "??", "Fr??" and "Sr??", makes the result false.
            if (strInstruction.IndexOf('?') < 0)
                return true;
            else
                return false;
        }

        #region Lookup Functions

        /// <summary>
        /// Maps the condition nibble to its ARM suffix and returns it through st, not as a return
        /// value.
        /// </summary>
        private static void ConditionString(byte byCondition, ref string st)
        {
            switch (byCondition)
            {
                case 0x0000: st = "EQ"; break;
                case 0x0001: st = "NE"; break;
                // Codes 2 and 3 each have two accepted names, and both are printed joined by a
                // slash, so a branch shows as "BCS/HS".
                case 0x0002: st = "CS/HS"; break;
                case 0x0003: st = "CC/LO"; break;
                case 0x0004: st = "MI"; break;
                case 0x0005: st = "PL"; break;
                case 0x0006: st = "VS"; break;
                case 0x0007: st = "VC"; break;
                case 0x0008: st = "HI"; break;
                case 0x0009: st = "LS"; break;
                case 0x000A: st = "GE"; break;
                case 0x000B: st = "LT"; break;
                case 0x000C: st = "GT"; break;
                case 0x000D: st = "LE"; break;
                // Code 0xE (always) gives an empty suffix, so unconditional instructions print no
                // condition text, and decoders that test stCondition.Length add nothing.
                case 0x000E: st = ""; break;
                case 0x000F: st = "NV"; break;
                default: st = "???"; break;
            }
        }

        /// <summary>
        /// Maps the data-processing opcode field (bits 21..24) to its mnemonic. All three
        /// data-processing decoders share this table, so one change here affects every form.
        /// </summary>
        private static void GetOpcodeString(byte byOpcode, ref string st)
        {
            switch (byOpcode)
            {
                case 0x00: st = "AND"; break;
                case 0x01: st = "EOR"; break;
                case 0x02: st = "SUB"; break;
                case 0x03: st = "RSB"; break;
                case 0x04: st = "ADD"; break;
                case 0x05: st = "ADC"; break;
                case 0x06: st = "SBC"; break;
                case 0x07: st = "RSC"; break;
                case 0x08: st = "TST"; break;
                case 0x09: st = "TEQ"; break;
                case 0x0A: st = "CMP"; break;
                case 0x0B: st = "CMN"; break;
                case 0x0C: st = "ORR"; break;
                case 0x0D: st = "MOV"; break;
                case 0x0E: st = "BIC"; break;
                case 0x0F: st = "MVN"; break;
                default: st = "???"; break;
            }
        }

        /// <summary>
        /// MOV (0xD) and MVN (0xF) take no first operand register, so the decoders print only Rd
        /// and the second operand for them.
        /// </summary>
        private static bool OpcodeUsesOnlyDRegister(byte byOpcode)
        {
            return ((byOpcode == 0x0D) || (byOpcode == 0x0F));
        }

        /// <summary>
        /// TST, TEQ, CMP and CMN write no destination, so they print as Rn followed by the second operand.
        /// </summary>
        private static bool OpcodeUsesOnlyNRegister(byte byOpcode)
        {
            return ((byOpcode >= 0x08) && (byOpcode <= 0x0B));
        }

        /// <summary>
        /// Maps the two-bit shift type field (bits 5..6) to its name; callers pass only two-bit
        /// values.
        /// </summary>
        private static void GetShiftString(byte byShift, ref string st)
        {
            switch (byShift)
            {
                case 0x00: st = "LSL"; break;
                case 0x01: st = "LSR"; break;
                case 0x02: st = "ASR"; break;
                case 0x03: st = "ROR"; break;
                default: st = "???"; break;
            }
        }

        #endregion


        #region Disassemble Instruction Groups


        /// <summary>
        /// Decodes data processing whose second operand is a register shifted by a constant. It
        /// reads the opcode, Rn, Rd, Rm, shift amount, S bit and shift type, builds the mnemonic as
        /// opcode, then condition, then S, and picks one of three operand shapes using
        /// OpcodeUsesOnlyDRegister and OpcodeUsesOnlyNRegister. For 0xE0810002 the opcode is 4, Rn
        /// 1, Rd 0, Rm 2 and the amount 0, which gives "ADD\tR0, R1, R2"; 0xE1A00000 has opcode 0xD
        /// and prints "MOV\tR0, R0".
        /// </summary>
        private static void DataProcessingImmediateShift(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byOpcode = (byte)BitHelper.GetBits(uiInstruction, 21, 4);
            byte bySourceReg = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte byDestReg = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            byte byRegister = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            byte byShiftAmount = (byte)BitHelper.GetBits(uiInstruction, 7, 5);
            byte byUpdateCondition = (byte)BitHelper.GetBits(uiInstruction, 20, 1);
            byte byShiftType = (byte)BitHelper.GetBits(uiInstruction, 5, 2);

            string strOpcode = string.Empty;
            GetOpcodeString(byOpcode, ref strOpcode);
            bool bUsesOnlyDReg = OpcodeUsesOnlyDRegister(byOpcode);
            bool bUsesOnlyNReg = OpcodeUsesOnlyNRegister(byOpcode);
            st = strOpcode;
            if (stCondition.Length > 0)
                st += stCondition;
            
            // S follows the condition, so a flag-setting conditional add prints as "ADDEQS".
            if (byUpdateCondition == 0x01)
                st += 'S';

            string strRest = string.Empty;
            string strShiftType = string.Empty;

            GetShiftString(byShiftType, ref strShiftType);

            // A zero amount prints no shift at all, whatever the type field holds. A nonzero
            // amount is appended with its type, so amount 5 with type 0 gives "ADD\tR0, R1, R2,
            // LSL #5".
            if (byShiftAmount > 0)
            {
                if (bUsesOnlyDReg)
                {
                    strRest = string.Format("\tR{0:D}, R{1:D}, {2} #{3:D}", byDestReg, byRegister, strShiftType, byShiftAmount);
                }
                else if (bUsesOnlyNReg)
                {
                    // Compare-type opcodes print Rn where other opcodes print Rd, as in "CMP\tR1,
                    // R2, LSL #5".
                    strRest = string.Format("\tR{0:D}, R{1:D}, {2} #{3:D}", bySourceReg, byRegister, strShiftType, byShiftAmount);
                }
                else
                {
                    strRest = string.Format("\tR{0:D}, R{1:D}, R{2:D}, {3} #{4:D}", byDestReg, bySourceReg, byRegister, strShiftType, byShiftAmount);
                }
            }
            else
            {
                if (bUsesOnlyDReg)
                {
                    strRest = string.Format("\tR{0:D}, R{1:D}", byDestReg, byRegister);
                }
                else if (bUsesOnlyNReg)
                {
                    strRest = string.Format("\tR{0:D}, R{1:D}", bySourceReg, byRegister);
                }
                else
                {
                    strRest = string.Format("\tR{0:D}, R{1:D}, R{2:D}", byDestReg, bySourceReg, byRegister);
                }
            }

            st += strRest;
        }

        /// <summary>
        /// Decodes data processing whose second operand Rm is shifted by the amount held in another
        /// register (bits 8..11). The mnemonic is built exactly as in the immediate-shift form. The
        /// shift is always printed because this form has no zero-amount test. Rd 0, Rn 1, Rm 2,
        /// type LSL and Rs 3 print "ADD\tR0, R1, R2, LSL R3".
        /// </summary>
        private static void DataProcessingRegisterShift(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byOpcode = (byte)BitHelper.GetBits(uiInstruction, 21, 4);
            byte bySourceReg = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte byDestReg = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            byte byRegShift = (byte)BitHelper.GetBits(uiInstruction, 8, 4);
            byte byRegister = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            byte byUpdateCondition = (byte)BitHelper.GetBits(uiInstruction, 20, 1);
            byte byShiftType = (byte)BitHelper.GetBits(uiInstruction, 5, 2);

            string strOpcode = string.Empty;
            GetOpcodeString(byOpcode, ref strOpcode);
            bool bUsesOnlyDReg = OpcodeUsesOnlyDRegister(byOpcode);
            bool bUsesOnlyNReg = OpcodeUsesOnlyNRegister(byOpcode);
            st = strOpcode;
            if (stCondition.Length > 0)
                st += stCondition;

            if (byUpdateCondition == 0x01)
                st += 'S';

            string strRest = string.Empty;
            string strShiftType = string.Empty;

            GetShiftString(byShiftType, ref strShiftType);

            if (bUsesOnlyDReg)
            {
                strRest = string.Format("\tR{0:D}, R{1:D}, {2} R{3:D}", byDestReg, byRegister, strShiftType, byRegShift);
            }
            else if (bUsesOnlyNReg)
            {
                strRest = string.Format("\tR{0:D}, R{1:D}, {2} R{3:D}", bySourceReg, byRegister, strShiftType, byRegShift);
            }
            else
            {
                strRest = string.Format("\tR{0:D}, R{1:D}, R{2:D}, {3} R{4:D}", byDestReg, bySourceReg, byRegister, strShiftType, byRegShift);
            }

            st += strRest;
        }

        /// <summary>
        /// Decodes MUL and MLA. Rd is bits 16..19, Rm bits 0..3, Rs bits 8..11 and, for MLA only,
        /// the accumulator Rn bits 12..15. For 0xE0010392 bit 21 is clear, Rd is 1, Rs 3 and Rm 2,
        /// which gives "MUL\tR1, R2, R3".
        /// </summary>
        private static void Multiply(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit12_15 = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            byte byBit16_19 = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte iByte2 = (byte)BitHelper.GetBits(uiInstruction, 8, 4);
            byte byBit0_3 = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            byte byBit20 = (byte)BitHelper.GetBits(uiInstruction, 20, 1);
            byte byBit21 = (byte)BitHelper.GetBits(uiInstruction, 21, 1);

            if (byBit21 == 1)
                st = "MLA";
            else
                st = "MUL";

            if (stCondition.Length > 0)
                st += stCondition;

            if (byBit20 == 1)
                st += 'S';

            string byInstr;
            if (byBit21 == 1)
            {
                // MLA adds the accumulator as a fourth operand, so bits 12..15 holding 4 give
                // "MLA\tR1, R2, R3, R4".
                byInstr = string.Format("\tR{0:D}, R{1:D}, R{2:D}, R{3:D}", byBit16_19, byBit0_3, iByte2, byBit12_15);
            }
            else
            {
                byInstr = string.Format("\tR{0:D}, R{1:D}, R{2:D}", byBit16_19, byBit0_3, iByte2);
            }
            st += byInstr;
        }

        /// <summary>
        /// Decodes the 64-bit multiplies. It prints the low destination (bits 12..15) before the
        /// high one (bits 16..19), then Rm and Rs; the S bit goes after the condition, as in
        /// Multiply.
        /// </summary>
        private static void MultiplyLong(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit16_19 = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte byBit12_15 = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            byte iByte2 = (byte)BitHelper.GetBits(uiInstruction, 8, 4);
            byte byBit0_3 = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            byte byBit20 = (byte)BitHelper.GetBits(uiInstruction, 20, 1);
            byte byBit21_22 = (byte)BitHelper.GetBits(uiInstruction, 21, 2);

            string byInstr;
            // Bits 21..22 are read as one value with bit 21 as the low bit. Bit 21 adds accumulate
            // and bit 22 makes the multiply signed, so 1 is UMLAL, 2 is SMULL and 3 is SMLAL.
            switch (byBit21_22)
            {
                case 0: st = "UMULL"; break;
                case 1: st = "UMLAL"; break;
                case 2: st = "SMULL"; break;
                case 3: st = "SMLAL"; break;
                default: st = "???"; break;
            }

            if (stCondition.Length > 0)
                st += stCondition;

            if (byBit20 == 1)
                st += 'S';

            byInstr = string.Empty;
            byInstr = string.Format("\tR{0:D}, R{1:D}, R{2:D}, R{3:D}", byBit12_15, byBit16_19, byBit0_3, iByte2);

            st += byInstr;
        }

        /// <summary>
        /// Decodes SWP and SWPB, with the condition placed before the B. A byte swap on EQ with Rd
        /// 0 (bits 12..15), Rm 1 (bits 0..3) and base 2 (bits 16..19) prints "SWPEQB\tR0, R1,
        /// [R2]".
        /// </summary>
        private static void SwapByte(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit16_19 = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte byBit12_15 = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            byte byBit0_3 = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            byte byBit22 = (byte)BitHelper.GetBits(uiInstruction, 22, 1);

            if (byBit22 == 1)
                st = string.Format("SWP{0}B\tR{1:D}, R{2:D}, [R{3:D}]", stCondition, byBit12_15, byBit0_3, byBit16_19);
            else
                st = string.Format("SWP{0}\tR{1:D}, R{2:D}, [R{3:D}]", stCondition, byBit12_15, byBit0_3, byBit16_19);
        }
        
        /// <summary>
        /// Decodes MRS using only Rd (bits 12..15) and bit 22, which selects SPSR instead of CPSR.
        /// </summary>
        private static void MoveFromStatusRegister(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit12_15 = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            byte byBit22 = (byte)BitHelper.GetBits(uiInstruction, 22, 1);

            if (byBit22 == 1)
                st = string.Format("MRS{0}\tR{1:D}, SPSR", stCondition, byBit12_15);
            else
                st = string.Format("MRS{0}\tR{1:D}, CPSR", stCondition, byBit12_15);
        }

        /// <summary>
        /// Decodes MSR from a register. Bit 22 picks SPSR or CPSR, and the field nibble (bits
        /// 16..19) must be exactly 0, 1, 2 or 4 to print a field suffix. Any other value, such as
        /// one that combines several fields, replaces the whole text with "???", dropping the
        /// condition and the register, so the caller returns false.
        /// </summary>
        private static void MoveRegisterToStatusRegister(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit22 = (byte)BitHelper.GetBits(uiInstruction, 22, 1);
            byte byBit0_3 = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            byte byBit16_19 = (byte)BitHelper.GetBits(uiInstruction, 16, 4);

            if (byBit22 == 1)
                switch (byBit16_19)
                {
                    case 0: st = string.Format("MSR{0}\t SPSR_c, R{1:D}", stCondition, byBit0_3); break;
                    case 1: st = string.Format("MSR{0}\t SPSR_x, R{1:D}", stCondition, byBit0_3); break;
                    case 2: st = string.Format("MSR{0}\t SPSR_s, R{1:D}", stCondition, byBit0_3); break;
                    case 0x4: st = string.Format("MSR{0}\t SPSR_f, R{1:D}", stCondition, byBit0_3); break;
                    default: st = "???"; break;
                }
            else
                switch (byBit16_19)
                {
                    case 0: st = string.Format("MSR{0}\t CSPR_c, R{1:D}", stCondition, byBit0_3); break;
                    case 1: st = string.Format("MSR{0}\t CPSR_x, R{1:D}", stCondition, byBit0_3); break;
                    case 2: st = string.Format("MSR{0}\t CPSR_s, R{1:D}", stCondition, byBit0_3); break;
                    case 0x4: st = string.Format("MSR{0}\t CPSR_f, R{1:D}", stCondition, byBit0_3); break;
                    default: st = string.Format("???"); break;
                }
        }

        /// <summary>
        /// Decodes BX with the target register taken from bits 0..3; a space follows the tab, so
        /// the output looks like "BX\t R14".
        /// </summary>
        private static void BranchInstructionSet(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit0_3 = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            st = string.Format("BX{0}\t R{1:D}", stCondition, byBit0_3);
        }

        /// <summary>
        /// Decodes halfword and signed-byte transfers with an immediate offset. Bit 20 picks load
        /// or store, bits 5..6 the data size, bit 23 the offset sign, and bits 24 and 21 the
        /// indexing form. The offset is printed in decimal, not hex.
        /// </summary>
        private static void LSHalfwordByteImm(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit16_19 = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte byBit12_15 = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            byte iByte2 = (byte)BitHelper.GetBits(uiInstruction, 8, 4);
            byte byBit0_3 = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            // The 8-bit offset is split across two nibbles: the high nibble comes from bits 8..11
            // and the low nibble from bits 0..3. High 0x1 and low 0x4 give 0x14, printed as
            // "#+20".
            byte byOffset = (byte)((iByte2 << 4) | byBit0_3);
            bool bBit24 = BitHelper.GetBits(uiInstruction, 24, 1) == 1;
            bool bBit23 = BitHelper.GetBits(uiInstruction, 23, 1) == 1;
            bool bBit21 = BitHelper.GetBits(uiInstruction, 21, 1) == 1;
            bool bBit20 = BitHelper.GetBits(uiInstruction, 20, 1) == 1;
            byte byBit5_6 = (byte)BitHelper.GetBits(uiInstruction, 5, 2);

            // Loads accept sizes 01 (H), 10 (SB) and 11 (SH); stores accept only 01 (H). For any
            // other size the mnemonic becomes "???" but the operands are still appended, so the
            // line shows both and the caller returns false.
            if (bBit20)
            {
                switch (byBit5_6)
                {
                    case 0x01: st = string.Format("LDR{0}H", stCondition); break;
                    case 0x02: st = string.Format("LDR{0}SB", stCondition); break;
                    case 0x03: st = string.Format("LDR{0}SH", stCondition); break;
                    default: st = "???"; break;
                }
            }
            else
            {
                if (byBit5_6 == 1)
                    st = string.Format("STR{0}H", stCondition);
                else
                    st = "???";
            }

            string strOffsetSign = string.Empty;
            if (bBit23)
                strOffsetSign = "+";
            else
                strOffsetSign = "-";

            string strRest = string.Empty;
            // Bit 24 set means the offset is applied before the access. With bit 21 also set the
            // base is written back and "!" is printed, as in "LDRH\tR0, [R1, #+20]!".
            if (bBit24 && (bBit21 == true))
            {
                strRest = string.Format("\tR{0:D}, [R{1:D}, #{2}{3:D}]!", byBit12_15, byBit16_19, strOffsetSign, byOffset);
            }
            else if (bBit24 && (bBit21 == false))
            {
                strRest = string.Format("\tR{0:D}, [R{1:D}, #{2}{3:D}]", byBit12_15, byBit16_19, strOffsetSign, byOffset);
            }
            else
            {
                // Bit 24 clear is the post-indexed form, in which the offset follows the bracketed
                // base.
                strRest = string.Format("\tR{0:D}, [R{1:D}], #{2}{3:D}]", byBit12_15, byBit16_19, strOffsetSign, byOffset);
            }

            st += strRest;
        }

        /// <summary>
        /// Decodes the same halfword and signed-byte transfers as LSHalfwordByteImm, but the offset
        /// is a register Rm (bits 0..3) printed after the sign. The mnemonic and indexing rules are
        /// the same as in the immediate form.
        /// </summary>
        private static void LSHalfwordByteReg(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit16_19 = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte byBit12_15 = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            byte byBit0_3 = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            bool bBit24 = BitHelper.GetBits(uiInstruction, 24, 1) == 1;
            bool bBit23 = BitHelper.GetBits(uiInstruction, 23, 1) == 1;
            bool bBit21 = BitHelper.GetBits(uiInstruction, 21, 1) == 1;
            bool bBit20 = BitHelper.GetBits(uiInstruction, 20, 1) == 1;
            byte byBit5_6 = (byte)BitHelper.GetBits(uiInstruction, 5, 2);

            if (bBit20)
            {
                switch (byBit5_6)
                {
                    case 0x01: st = string.Format("LDR{0}H", stCondition); break;
                    case 0x02: st = string.Format("LDR{0}SB", stCondition); break;
                    case 0x03: st = string.Format("LDR{0}SH", stCondition); break;
                    default: st = "???"; break;
                }
            }
            else
            {
                if (byBit5_6 == 1)
                    st = string.Format("STR{0}H", stCondition);
                else
                    st = "???";
            }

            string strOffsetSign = string.Empty;
            if (bBit23)
                strOffsetSign = "+";
            else
                strOffsetSign = "-";

            string strRest = string.Empty;
            if (bBit24 && (bBit21 == true))
            {
                strRest = string.Format("\tR{0:D}, [R{1:D}, #{2}R{3:D}]!", byBit12_15, byBit16_19, strOffsetSign, byBit0_3);
            }
            else if (bBit24 && (bBit21 == false))
            {
                strRest = string.Format("\tR{0:D}, [R{1:D}, #{2}R{3:D}]", byBit12_15, byBit16_19, strOffsetSign, byBit0_3);
            }
            else
            {
                strRest = string.Format("\tR{0:D}, [R{1:D}], #{2}R{3:D}]", byBit12_15, byBit16_19, strOffsetSign, byBit0_3);
            }

            st += strRest;
        }

        /// <summary>
        /// Decodes MSR with an immediate. Bit 22 picks SPSR or CPSR, and the operand is the 8-bit
        /// immediate rotated right as in data processing, printed as eight hex digits.
        /// </summary>
        private static void MoveImmediateToStatusRegister(uint uiInstruction, ref string st, ref string stCondition)
        {
            
            byte byBit22 = (byte)BitHelper.GetBits(uiInstruction, 22, 1);
            // The 4-bit rotate field counts in steps of two, which gives a right rotation of 0 to
            // 30 bits.
            byte byShiftAmount = (byte)(BitHelper.GetBits(uiInstruction, 8, 4) * 2);
            // Shifting left and then right by 24 clears everything above bit 7, leaving the 8-bit
            // immediate.
            uint uiBuffer = uiInstruction << 24;
            byte byUnshiftedImmediate = (byte)(uiBuffer >> 24);
            uint uiImmediate = byUnshiftedImmediate;
            // Same rotate as in DataProcessingImmediate: right by twice the 4-bit field. A zero
            // field leaves the immediate unchanged because the 32-bit left shift is masked to 0.
            uiImmediate = (uiImmediate >> byShiftAmount) | (uiImmediate << (32 - byShiftAmount));

            // Only the _f suffix is printed for either register, because bits 16..19 are not read
            // here.
            if (byBit22 == 1)
                st = string.Format("MSR{0}\t SPSR_f, #0x{1:X8}", stCondition, uiImmediate);
            else
                st = string.Format("MSR{0}\t CPSR_f, #0x{1:X8}", stCondition, uiImmediate);
        }

        /// <summary>
        /// Decodes data processing whose second operand is a rotated 8-bit immediate. The mnemonic
        /// is built as opcode, then condition, then S, and the same three operand shapes as in the
        /// register forms are used.
        /// </summary>
        private static void DataProcessingImmediate(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byOpcode = (byte)BitHelper.GetBits(uiInstruction, 21, 4);
            byte bySourceReg = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte byDestinationReg = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            // The rotate field is doubled, as in the immediate MSR, giving 0 to 30 bits.
            byte byShiftAmount = (byte)(BitHelper.GetBits(uiInstruction, 8, 4) * 2);
            uint uiBuffer = uiInstruction << 24;
            byte byUnshiftedImmediate = (byte)(uiBuffer >> 24);
            uint uiImmediate = byUnshiftedImmediate;
            // This is a right rotation. With rotate field 0xF (30 bits) and immediate 0x01, the
            // right shift leaves 0 and the left shift by 2 leaves 4, so the value is 0x00000004.
            // Field 4 with 0xFF gives 0xFF000000.
            uiImmediate = (uiImmediate >> byShiftAmount) | (uiImmediate << (32 - byShiftAmount));
            byte byUpdateCondition = (byte)BitHelper.GetBits(uiInstruction, 20, 1);

            string strOpcode = string.Empty;
            GetOpcodeString(byOpcode, ref strOpcode);
            bool bUsesOnlyDReg = OpcodeUsesOnlyDRegister(byOpcode);
            bool bUsesOnlyNReg = OpcodeUsesOnlyNRegister(byOpcode);
            
            st = strOpcode;

            if (stCondition.Length > 0)
                st += stCondition;

            if (byUpdateCondition == 0x01)
                st += 'S';

            string strRest = string.Empty;
            // MOV and MVN print Rd and the immediate, compares print Rn and the immediate, and
            // every other opcode prints Rd, Rn and the immediate; for example "MOV\tR0,
            // #0x00000004".
            if (bUsesOnlyDReg)
            {
                strRest = string.Format("\tR{0:D}, #0x{1:X8}", byDestinationReg, uiImmediate);
            }
            else if (bUsesOnlyNReg)
            {
                strRest = string.Format("\tR{0:D}, #0x{1:X8}", bySourceReg, uiImmediate);
            }
            else
            {
                strRest = string.Format("\tR{0:D}, R{1:D}, #0x{2:X8}", byDestinationReg, bySourceReg, uiImmediate);
            }

            st += strRest;
        }

        /// <summary>
        /// Decodes word and unsigned-byte loads and stores whose offset is a register, optionally
        /// shifted by a constant. The suffixes come from bit 20 (LDR/STR), bit 22 (B) and the P/W
        /// bits, and the offset register is printed with its sign taken from bit 23.
        /// </summary>
        private static void LSRegisterOffset(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit16_19 = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte byBit12_15 = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
            byte byBit0_3 = (byte)BitHelper.GetBits(uiInstruction, 0, 4);
            bool bBit24 = BitHelper.GetBits(uiInstruction, 24, 1) == 1;
            bool bBit23 = BitHelper.GetBits(uiInstruction, 23, 1) == 1;
            bool bBit22 = BitHelper.GetBits(uiInstruction, 22, 1) == 1;
            bool bBit21 = BitHelper.GetBits(uiInstruction, 21, 1) == 1;
            bool bBit20 = BitHelper.GetBits(uiInstruction, 20, 1) == 1;
            byte byBit5_6 = (byte)BitHelper.GetBits(uiInstruction, 5, 2);
            byte byBit7_11 = (byte)BitHelper.GetBits(uiInstruction, 7, 5);

            string strByteWord = string.Empty;
            // Bit 22 selects a byte transfer and adds B after the condition.
            if (bBit22)
            {
                strByteWord = "B";
            }
            string strTranslation = string.Empty;

            // With bit 24 clear and bit 21 set the suffix becomes T, which replaces any B set just
            // above.
            if (!bBit24)
            {
                if(bBit21 == true)
                { 
                    strByteWord = "T";
                }
            }

            string strOpType = string.Empty;
            if (bBit20)
            {
                strOpType = "LDR";
            }
            else
            {
                strOpType = "STR";
            }

            string strOffsetSign = string.Empty;
            if (bBit23)
                strOffsetSign = "+";
            else
                strOffsetSign = "-";

            string strShiftType = string.Empty;
            GetShiftString(byBit5_6, ref strShiftType);
            // ROR with a zero amount is renamed RRX in strShiftType.
            if (byBit5_6 == 0x3 && byBit7_11 == 0)
                strShiftType = "RRX";


            // A zero shift amount prints only the signed offset register, as in "LDR\tR0, [R1,
            // +R2]". Otherwise the shift follows inside the brackets.
            if (byBit7_11 == 0)
            {
                if (bBit24 && bBit21 == true)
                {
                    st = String.Format("{0}{1}{2}{3}\tR{4:D}, [R{5:D}, {6}R{7:D}]!", strOpType, stCondition, strByteWord, strTranslation, byBit12_15, byBit16_19, strOffsetSign, byBit0_3);
                }
                else if (bBit24 && bBit21 == false)
                {
                    st = String.Format("{0}{1}{2}{3}\tR{4:D}, [R{5:D}, {6}R{7:D}]", strOpType, stCondition, strByteWord, strTranslation, byBit12_15, byBit16_19, strOffsetSign, byBit0_3);
                }
                else
                {
                    st = String.Format("{0}{1}{2}{3}\tR{4:D}, [R{5:D}], {6}R{7:D}", strOpType, stCondition, strByteWord, strTranslation, byBit12_15, byBit16_19, strOffsetSign, byBit0_3);
                }
            }
            else
            {
                if (bBit24 && bBit21 == true)
                {
                    // The shift amount is printed as four hex digits, so LSL by 2 shows as "LSL
                    // #0x0002".
                    st = String.Format("{0}{1}{2}{3}\tR{4:D}, [R{5:D}, {6}R{7:D}, {8} #0x{9:X4}]!", strOpType, stCondition, strByteWord, strTranslation, byBit12_15, byBit16_19, strOffsetSign, byBit0_3, strShiftType, byBit7_11);
                }
                else if (bBit24 && bBit21 == false)
                {
                    st = String.Format("{0}{1}{2}{3}\tR{4:D}, [R{5:D}, {6}R{7:D}, {8} #0x{9:X4}]", strOpType, stCondition, strByteWord, strTranslation, byBit12_15, byBit16_19, strOffsetSign, byBit0_3, strShiftType, byBit7_11);
                }
                else
                {
                    st = String.Format("{0}{1}{2}{3}\tR{4:D}, [R{5:D}], {6}R{7:D}, {8} #0x{9:X4}", strOpType, stCondition, strByteWord, strTranslation, byBit12_15, byBit16_19, strOffsetSign, byBit0_3, strShiftType, byBit7_11);
                }
            }
        }

        /// <summary>
        /// Decodes word and unsigned-byte loads and stores with a 12-bit immediate offset. The
        /// suffix rules are the same as in LSRegisterOffset, and the offset is printed as four hex
        /// digits with its sign. A pre-indexed load from R15 without write-back also prints its
        /// target address.
        /// </summary>
        private static void LSImmediateOffset(uint uiInstruction, uint uiInstructionAddress, ref string st, ref string stCondition)
        {
            byte byBit16_19 = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            byte byBit12_15 = (byte)BitHelper.GetBits(uiInstruction, 12, 4);

            // Shifting left and then right by 20 keeps bits 0..11, an offset from 0 to 4095.
            uint uiBuffer = uiInstruction << 20;
            uiBuffer = uiBuffer >> 20;

            bool bBit24 = BitHelper.GetBits(uiInstruction, 24, 1) == 1;
            bool bBit23 = BitHelper.GetBits(uiInstruction, 23, 1) == 1;
            bool bBit22 = BitHelper.GetBits(uiInstruction, 22, 1) == 1;
            bool bBit21 = BitHelper.GetBits(uiInstruction, 21, 1) == 1;
            bool bBit20 = BitHelper.GetBits(uiInstruction, 20, 1) == 1;

            string strByteWord = string.Empty;
            if (bBit22)
            {
                strByteWord = "B";
            }
            string strTranslation = string.Empty;

            if (!bBit24)
            {
                if (bBit21 == true)
                {
                    strByteWord = "T";
                }
            }

            string strOpType = string.Empty;
            if (bBit20)
            {
                strOpType = "LDR";
            }
            else
            {
                strOpType = "STR";
            }

            string strOffsetSign = string.Empty;
            if (bBit23)
                strOffsetSign = "+";
            else
                strOffsetSign = "-";

            string pcAddressString;
            
            if (bBit24)
            {
                if (bBit21 == true)
                {
                    st = String.Format("{0}{1}{2}{3}\tR{4:D}, [R{5:D}, #{6}0x{7:X4}]!", strOpType, stCondition, strByteWord, strTranslation, byBit12_15, byBit16_19, strOffsetSign, uiBuffer);
                }
                else
                {
                    pcAddressString = string.Empty;

                    // Only loads with base register 15 get a target. It is computed as the
                    // instruction address plus the offset plus 8, because R15 reads eight bytes
                    // ahead in ARM state.
                    if (bBit20 && (byBit16_19 == 15))
                    {
                        // For 0xE59F1004 at address 0x1000, Rd is 1 and the offset is 4, so the
                        // line is "LDR\tR1, [R15, #+0x0004]  (@0x0000100C)".
                        pcAddressString = string.Format("(@0x{0:X8})", uiInstructionAddress + uiBuffer + 8);
                    }

                    // For any other base the two trailing spaces are still printed, followed by an
                    // empty target string.
                    st = String.Format("{0}{1}{2}{3}\tR{4:D}, [R{5:D}, #{6}0x{7:X4}]  {8}", strOpType, stCondition, strByteWord, strTranslation, byBit12_15, byBit16_19, strOffsetSign, uiBuffer, pcAddressString);
                }
            }
            else
            {
                // Bit 24 clear is the post-indexed form, in which the signed offset follows the
                // bracketed base.
                st = String.Format("{0}{1}{2}{3}\tR{4:D}, [R{5:D}], #{6}0x{7:X4}", strOpType, stCondition, strByteWord, strTranslation, byBit12_15, byBit16_19, strOffsetSign, uiBuffer);
            }
        }

        /// <summary>
        /// Decodes LDM and STM. It reads the base (bits 16..19), the 16-bit register mask (low
        /// half), the addressing mode (bits 23..24), "!" for write-back (bit 21) and "^" for bit
        /// 22. The mask is printed both as four hex digits and as an expanded register list.
        /// </summary>
        private static void LSMultiple(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byBit16_19 = (byte)BitHelper.GetBits(uiInstruction, 16, 4);
            bool bBit21 = BitHelper.GetBits(uiInstruction, 21, 1) == 1;
            bool bBit20 = BitHelper.GetBits(uiInstruction, 20, 1) == 1;

            // Shifting left and then right by 16 keeps bits 0..15, one bit for each register from
            // R0 to R15.
            uint uiBuffer = uiInstruction << 16;
            uiBuffer = uiBuffer >> 16;
            UInt16 iRegisterList = (UInt16)uiBuffer;

            string strAccessDirection = string.Empty;
            // Bits 23..24 are read with bit 23 as the low bit, so the value is P*2+U: 0 is DA, 1
            // is IA and 2 is DB. Value 3 prints "??", which makes DisassembleInstruction return
            // false.
            byte byBit23_24 = (byte)BitHelper.GetBits(uiInstruction, 23, 2);

            switch (byBit23_24)
            {
                case 0: strAccessDirection = "DA"; break;
                case 1: strAccessDirection = "IA"; break;
                case 2: strAccessDirection = "DB"; break;
                default: strAccessDirection = "??"; break;
            }

            string strUpdateS1 = string.Empty;
            if(bBit21)
            {
                strUpdateS1 = "!";
            }
            string strUpdateS2 = string.Empty;
            // Bit 22 (S) adds "^" after the register mask.
            if(BitHelper.GetBits(uiInstruction, 22, 1) == 1)
            {
                strUpdateS2 = "^";
            }
            string strRest = "{";

            bool bFirstPrint = true;

            // Registers are listed in ascending order, separated by commas without spaces; an
            // empty mask prints "{}".
            for (int i = 0; i < 16; i++)
            {
                if (BitHelper.GetBit(iRegisterList, i) == 1)
                {
                    if (bFirstPrint)
                    {
                        strRest += string.Format("R{0}", i);
                        bFirstPrint = false;
                    }
                    else
                    {
                        strRest += string.Format(",R{0}", i);
                    }
                }
            }

            strRest += "}";

            // For 0xE8BD4003 the base is 13, write-back and IA apply, and the mask is 0x4003,
            // which gives "LDMIA\tR13!, 0x4003 {R0,R1,R14}".
            if (bBit20)
            {
                st = string.Format("LDM{0}{1}\tR{2:D}{3}, 0x{4:X4}{5} {6}", stCondition, strAccessDirection, byBit16_19, strUpdateS1, iRegisterList, strUpdateS2, strRest);
            }
            else
            {
                st = string.Format("STM{0}{1}\tR{2:D}{3}, 0x{4:X4}{5} {6}", stCondition, strAccessDirection, byBit16_19, strUpdateS1, iRegisterList, strUpdateS2, strRest);
            }
        }

        /// <summary>
        /// Decodes B and BL by turning the signed 24-bit word offset into an absolute target; bit
        /// 24 selects the link form.
        /// </summary>
        private static void BranchAndBranchWithLink(uint uiInstruction, ref string st, ref string stCondition, uint uiInstructionAddress)
        {
            // Shifting left by 8 moves the offset's sign bit to bit 31. The arithmetic right shift
            // by 6 on the int then sign-extends it and leaves the value multiplied by 4. Offset
            // field 0xFFFFFE becomes 0xFFFFFE00, which as an int is -512, and -512 >> 6 is -8.
            uint uiOffset = uiInstruction << 8;
            int iOffset = (int)uiOffset;
            iOffset = iOffset >> 6; // Tricky: this is the sign extended shift right of 2
            bool bBit24 = BitHelper.GetBits(uiInstruction, 24, 1) == 1;
            // The target is the address plus the byte offset plus 8. A uint plus an int is
            // evaluated as long and then cast back to uint. With offset -8 the target equals the
            // instruction's own address, so a branch to itself at 0x1000 prints "B\t0x1000".
            uiOffset = (uint)(uiInstructionAddress + iOffset + 8);

            if (bBit24)
            {
                // The format 0x{1:X4} sets a minimum of four hex digits; larger addresses print
                // all of their digits.
                st = String.Format("BL{0}\t0x{1:X4}", stCondition, uiOffset);
            }
            else
            {
                st = String.Format("B{0}\t0x{1:X4}", stCondition, uiOffset);
            }
        }

        /// <summary>
        /// Decodes CDP. Coprocessor 10 goes to the FPU decoder as single precision and 11 as double
        /// precision; any other coprocessor is printed in the generic form.
        /// </summary>
        private static void CoprocessorDataProcessing(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byCPNum = (byte)(BitHelper.GetBits(uiInstruction, 8, 4));

            // Handle FPU data processing instructions
            if ((byCPNum == 10) || (byCPNum == 11))
            {
                FPUDataProcessing(uiInstruction, ref st, stCondition, (byCPNum == 10));
            }
            else
            {
                byte bBits16_19 = (byte)(BitHelper.GetBits(uiInstruction, 16, 4));
                byte bBits12_15 = (byte)(BitHelper.GetBits(uiInstruction, 12, 4));
                byte bBits0_3 = (byte)(BitHelper.GetBits(uiInstruction, 0, 4));
                byte bBits20_23 = (byte)(BitHelper.GetBits(uiInstruction, 20, 4));
                byte bBits5_7 = (byte)(BitHelper.GetBits(uiInstruction, 5, 3));

                // Operands print as the coprocessor number, opcode1 (bits 20..23), CRd (12..15),
                // CRn (16..19), CRm (0..3) and opcode2 (bits 5..7), with both opcodes as four hex
                // digits.
                st = String.Format("CDP{0}\tp{1:D}, 0x{2:X4}, CR{3:D}, CR{4:D}, CR{5:D}, 0x{6:X4}", stCondition, byCPNum, bBits20_23, bBits12_15, bBits16_19, bBits0_3, bBits5_7);
            }
            
        }

        /// <summary>
        /// Determines the register number for type specified in the instruction.
        /// </summary>
        /// <param name="uiInstruction">ARM instruction code</param>
        /// <param name="FReg">Register type (destination Fd, first operand Fn, second operand Fm).</param>
        /// <param name="bSinglePrecision">true: single precision, false: double precision.</param>
        /// <returns>The FPU register number (-1 in case of an error).</returns>
        private static int GetFPURegister(FPURegister FReg, uint uiInstruction, bool bSinglePrecision)
        {
            // Both start at -1, but each of the three listed register kinds sets them, and any
            // other FPURegister value returns -1 directly.
            int iRegHigh = -1; // 4 register bits
            int iRegLow = -1;  // Extra low bit

            // Get high (4 bits) and low (1 bit) register bits
            switch (FReg)
            {
                // Fd uses bits 12..15 with bit 22 as its extra bit, Fn uses bits 16..19 with bit
                // 7, and Fm uses bits 0..3 with bit 5.
                case FPURegister.Fd:
                    iRegHigh = (int)(BitHelper.GetBits(uiInstruction, 12, 4));
                    iRegLow = (int)(BitHelper.GetBit(uiInstruction, 22));
                    break;
                case FPURegister.Fn:
                    iRegHigh = (int)(BitHelper.GetBits(uiInstruction, 16, 4));
                    iRegLow = (int)(BitHelper.GetBit(uiInstruction, 7));
                    break;
                case FPURegister.Fm:
                    iRegHigh = (int)(BitHelper.GetBits(uiInstruction, 0, 4));
                    iRegLow = (int)(BitHelper.GetBit(uiInstruction, 5));
                    break;
                default:
                    return -1; // Unexpected register type
            }

            // Return register number depending on precision
            if (bSinglePrecision)
            {
                // Single-precision numbers place the 4-bit field above the extra bit: field 3 with
                // extra bit 1 gives 3 << 1 | 1 = 7, which prints as S7.
                return iRegHigh << 1 | iRegLow;
            }
            else
            {
                // Check whether the low bit has a defined value
                if (iRegLow != 0)
                    return -1;

                // Double precision uses the 4-bit field alone; a set extra bit has already
                // returned -1, which FormatFPURegister prints as "Fr??".
                return iRegHigh;
            }
        }

        /// <summary>
        /// Formats a FPU register number.
        /// </summary>
        /// <param name="nRegNum">Register number.</param>
        /// <param name="bSinglePrecision">true: single precision; false: double precision</param>
        /// <param name="bVectorOperation">true: vector addressing notation; false: standard numbering.</param>
        /// <returns>The formatted register string.</returns>
        private static string FormatFPURegister(int nRegNum, bool bSinglePrecision, bool bVectorOperation)
        {
            // A negative number from GetFPURegister prints "Fr??", and its '?' makes
            // DisassembleInstruction return false.
            if (nRegNum < 0)
            {
                return "Fr??";
            }

            char cTyp = 'S';
            if (bSinglePrecision == false)
            {
                cTyp = 'D';
            }

            // Vector notation puts the number in brackets, as in "S[8]"; plain notation gives "S8"
            // or "D2".
            if (bVectorOperation)
            {
                return string.Format("{0}[{1:D}]", cTyp, nRegNum);
            }
            else
            {
                return string.Format("{0}{1:D}", cTyp, nRegNum);
            }
        }

        /// <summary>
        /// Disassembles an FPU data processing instruction to its assembler string representation.
        /// </summary>
        /// <param name="uiInstruction">32bit ARM CP10/11 instruction</param>
        /// <param name="st">Returned string assembly instruction.</param>
        /// <param name="stCondition">Condition string as extension of the assembly instruction.</param>
        /// <param name="bSinglePrecision">true: single precision; false: double precision</param>
        private static void FPUDataProcessing(uint uiInstruction, ref string st, string stCondition, bool bSinglePrecision)
        {
            // Every output starts as "???", so any return taken before a format call leaves a
            // failure marker in st.
            st = "???";
            string stInstr = "???";
            string stRegD = "??";
            string stRegN = "??";
            string stRegM = "??";

            // Get register numbers
            int nRegD = GetFPURegister(FPURegister.Fd, uiInstruction, bSinglePrecision);
            // All three register numbers are computed before the operation is known, and the ones
            // an operation does not use are ignored. In double precision, any of them is -1 when
            // its extra bit is set.
            int nRegN = GetFPURegister(FPURegister.Fn, uiInstruction, bSinglePrecision);
            int nRegM = GetFPURegister(FPURegister.Fm, uiInstruction, bSinglePrecision);

            // The precision letter goes between the mnemonic and the condition, as in "FADDS" or
            // "FADDDEQ".
            char cTyp = 'S';
            if (bSinglePrecision == false)
            {
                cTyp = 'D';
            }

            // The operation index packs bits 23, 21, 20 and 6 into one value, with bit 23 highest.
            // Bits 21 and 20 set with 23 and 6 clear give 0b0110 = 6, which is FADD.
            uint uiOperInd = BitHelper.GetBit(uiInstruction, 23) << 3;
            uiOperInd |= BitHelper.GetBit(uiInstruction, 21) << 2;
            uiOperInd |= BitHelper.GetBit(uiInstruction, 20) << 1;
            uiOperInd |= BitHelper.GetBit(uiInstruction, 6);

            // Index values 0 to 8 continue to the three-operand formatting after this switch, 0xF
            // selects the extended operations, and 9 to 14 reach the default.
            switch (uiOperInd)
            {
                // Basic floating point operations
                case 0x0000: // FMAC
                    stInstr = "FMAC";
                    break;

                case 0x0001: // FNMAC
                    stInstr = "FNMAC";
                    break;

                case 0x0002: // FMSC
                    stInstr = "FMSC";
                    break;

                case 0x0003: // FNMSC
                    stInstr = "FNMSC";
                    break;

                case 0x0004: // FMUL - Fn * Fm
                    stInstr = "FMUL";
                    break;

                case 0x0005: // FNMUL - -Fn * Fm
                    stInstr = "FNMUL";
                    break;

                case 0x0006: // FADD - Fn + Fm
                    stInstr = "FADD";
                    break;

                case 0x0007: // FSUB - Fn - Fm
                    stInstr = "FSUB";
                    break;

                case 0x0008: // FDIV - Fn / Fm
                    stInstr = "FDIV";
                    break;

                // Remaining instructions based on opcode1 value
                case 0x000F:

                    // Get opcode2
                    uint uiOpCode2 = (uint)BitHelper.GetBits(uiInstruction, 16, 4);
                    // Bit 7 selects the second member of each pair in the extended group: FABS
                    // over FCPY, FSQRT over FNEG, FCMPE over FCMP, and the signed or
                    // round-toward-zero conversions. It must also be set for FCVT.
                    bool bSqrtInstr = (BitHelper.GetBit(uiInstruction, 7) == 1);

                    // The extended operation is chosen by the Fn field (bits 16..19); a value with
                    // no case leaves "???" and reaches the return after this switch.
                    switch (uiOpCode2)
                    {
                        // Unary operations (0 <= opcode2 <= 1)
                        case 0x0000:
                        case 0x0001:
                        {
                            // FCPY/FABS
                            if (uiOpCode2 == 0)
                            {
                                if (bSqrtInstr == false)
                                {
                                    stInstr = "FCPY";
                                }
                                else
                                {
                                    stInstr = "FABS";
                                }
                            }
                            else // FNEG/FSQRT
                            {
                                if (bSqrtInstr == false)
                                {
                                    stInstr = "FNEG";
                                }
                                else
                                {
                                    stInstr = "FSQRT";
                                }
                            }

                            // Check for vector mode
                            int nUnaryVecSize = 8;
                            // A destination numbered 8 or higher (single) or 4 or higher (double)
                            // is shown in vector notation; a lower number makes the operation
                            // scalar.
                            if (bSinglePrecision == false)
                                nUnaryVecSize = 4;

                            // Single operation
                            if (nRegD < nUnaryVecSize)
                            {
                                // In the scalar case both operands use plain notation, as in
                                // "FABSS\tS0, S1".
                                stRegD = FormatFPURegister(nRegD, bSinglePrecision, false);
                                stRegM = FormatFPURegister(nRegM, bSinglePrecision, false);
                            }
                            else
                            {
                                // With a vector destination, the source stays plain if its number
                                // is below the same limit; otherwise it is also shown as a vector.
                                stRegD = FormatFPURegister(nRegD, bSinglePrecision, true);

                                // Destination vector and source scalar
                                if (nRegM < nUnaryVecSize)
                                {
                                    stRegM = FormatFPURegister(nRegM, bSinglePrecision, false);
                                }
                                else // Vector to vector
                                {
                                    stRegM = FormatFPURegister(nRegM, bSinglePrecision, true);
                                }
                            }

                            st = String.Format("{0}{1}{2}\t{3}, {4}", stInstr, cTyp, stCondition, stRegD, stRegM);
                            break;
                        }

                        // FCMP, FCMPE - floating point compare (opcode2 == 4)
                        case 0x0004:
                        {
                            // Compares always use plain notation for Fd and Fm, whatever the
                            // register numbers are.
                            stRegD = FormatFPURegister(nRegD, bSinglePrecision, false);
                            stRegM = FormatFPURegister(nRegM, bSinglePrecision, false);

                            if (bSqrtInstr == false)
                            {
                                stInstr = "FCMP";
                            }
                            else
                            {
                                stInstr = "FCMPE";
                            }

                            st = String.Format("{0}{1}{2}\t{3}, {4}", stInstr, cTyp, stCondition, stRegD, stRegM);
                            break;
                        }

                        // FCMPZ, FCMPEZ - Like FCMP, FCMPE, but with zero as second input operand (opcode2 == 5)
                        case 0x0005:
                        {
                            // The zero forms print only Fd, because their second input is zero.
                            stRegD = FormatFPURegister(nRegD, bSinglePrecision, false);

                            if (bSqrtInstr == false)
                            {
                                stInstr = "FCMPZ";
                            }
                            else
                            {
                                stInstr = "FCMPEZ";
                            }

                            st = String.Format("{0}{1}{2}\t{3}", stInstr, cTyp, stCondition, stRegD);
                            break;
                        }

                        // FCVT - Convert floating point to single/double precision (opcode2 == 7, C bit == 1)
                        case 0x0007:
                        {
                            // FCVT is decoded only when bit 7 is set; with bit 7 clear the method
                            // returns and leaves "???".
                            if (bSqrtInstr == false)
                                return;

                            // The conversion prints its destination in the other precision. From
                            // coprocessor 10 (single) it is FCVTDS with a D destination and an S
                            // source; from 11 it is FCVTSD, the reverse.
                            if (bSinglePrecision)
                            {
                                stRegD = FormatFPURegister(nRegD, false, false);
                                stRegM = FormatFPURegister(nRegM, true, false);
                                stInstr = "FCVTDS";
                            }
                            else
                            {
                                stRegD = FormatFPURegister(nRegD, true, false);
                                stRegM = FormatFPURegister(nRegM, false, false);
                                stInstr = "FCVTSD";
                            }

                            st = String.Format("{0}{1}\t{2}, {3}", stInstr, stCondition, stRegD, stRegM);
                            break;
                        }

                        // FUITO - Convert unsigned integer to floating point (opcode2 == 8, C bit == 0)
                        // FSITO - Convert signed integer to floating point (opcode2 == 8, C bit == 1)
                        case 0x0008:
                        {
                            // The integer source is always shown as an S register, and only the
                            // destination follows the precision; for example FSITOD prints a D
                            // destination with an S source.
                            if (bSqrtInstr == false)
                            {
                                if (bSinglePrecision)
                                {
                                    stRegD = FormatFPURegister(nRegD, true, false);
                                    stRegM = FormatFPURegister(nRegM, true, false);
                                    stInstr = "FUITOS";
                                }
                                else
                                {
                                    stRegD = FormatFPURegister(nRegD, false, false);
                                    stRegM = FormatFPURegister(nRegM, true, false);
                                    stInstr = "FUITOD";
                                }
                            }
                            else
                            {
                                if (bSinglePrecision)
                                {
                                    stRegD = FormatFPURegister(nRegD, true, false);
                                    stRegM = FormatFPURegister(nRegM, true, false);
                                    stInstr = "FSITOS";
                                }
                                else
                                {
                                    stRegD = FormatFPURegister(nRegD, false, false);
                                    stRegM = FormatFPURegister(nRegM, true, false);
                                    stInstr = "FSITOD";
                                }
                            }

                            st = String.Format("{0}{1}\t{2}, {3}", stInstr, stCondition, stRegD, stRegM);
                            break;
                        }

                        // FTOUI - Convert floating point to unsigned integer (opcode2 == 12, C bit == 0)
                        // FTOUIZ - With round towards zero (C bit == 1)
                        case 0x000C:
                        {
                            // To unsigned integer
                            if (bSqrtInstr == false)
                            {
                                // For conversions to integer, the destination is always printed as
                                // an S register numbered twice nRegD, and the source follows the
                                // precision.
                                if (bSinglePrecision)
                                {
                                    stRegD = FormatFPURegister(nRegD * 2, true, false);
                                    stRegM = FormatFPURegister(nRegM, true, false);
                                    stInstr = "FTOUIS";
                                }
                                else
                                {
                                    stRegD = FormatFPURegister(nRegD * 2, true, false);
                                    stRegM = FormatFPURegister(nRegM, false, false);
                                    stInstr = "FTOUID";
                                }
                            }
                            else
                            {
                                if (bSinglePrecision)
                                {
                                    stRegD = FormatFPURegister(nRegD * 2, true, false);
                                    stRegM = FormatFPURegister(nRegM, true, false);
                                    stInstr = "FTOUIZS";
                                }
                                else
                                {
                                    stRegD = FormatFPURegister(nRegD * 2, true, false);
                                    stRegM = FormatFPURegister(nRegM, false, false);
                                    stInstr = "FTOUIZD";
                                }
                            }

                            st = String.Format("{0}{1}\t{2}, {3}", stInstr, stCondition, stRegD, stRegM);
                            break;
                        }

                        // FTOSI - Convert floating point to signed integer (opcode2 == 13, C bit == 0)
                        // FTOSIZ - With round towards zero (C bit == 1)
                        case 0x000D:
                        {
                            // To signed integer
                            if (bSqrtInstr == false)
                            {
                                // Same layout as the unsigned conversions, using the FTOSI
                                // mnemonics.
                                if (bSinglePrecision)
                                {
                                    stRegD = FormatFPURegister(nRegD * 2, true, false);
                                    stRegM = FormatFPURegister(nRegM, true, false);
                                    stInstr = "FTOSIS";
                                }
                                else
                                {
                                    stRegD = FormatFPURegister(nRegD * 2, true, false);
                                    stRegM = FormatFPURegister(nRegM, false, false);
                                    stInstr = "FTOSID";
                                }
                            }
                            else
                            {
                                if (bSinglePrecision)
                                {
                                    stRegD = FormatFPURegister(nRegD * 2, true, false);
                                    stRegM = FormatFPURegister(nRegM, true, false);
                                    stInstr = "FTOSIZS";
                                }
                                else
                                {
                                    stRegD = FormatFPURegister(nRegD * 2, true, false);
                                    stRegM = FormatFPURegister(nRegM, false, false);
                                    stInstr = "FTOSIZD";
                                }
                            }

                            st = String.Format("{0}{1}\t{2}, {3}", stInstr, stCondition, stRegD, stRegM);
                            break;
                        }

                    } // End of switch (uiOpCode2)

                    // Every extended operation ends here, so none of them reaches the
                    // three-operand formatting below.
                    return;

                default:
                    // Index values 9 to 14 have no mnemonic and leave "???".
                    return;
            }

            // Check for vector mode
            int nVecSize = 8;
            // Uses the same vector limit as the unary operations, based on Fd. When Fd is a
            // vector, Fn is shown as a vector too, while Fm is chosen by its own number.
            if (bSinglePrecision == false)
                nVecSize = 4;

            // Single operation
            if (nRegD < nVecSize)
            {
                // Scalar example: index 6 with Fd 0, Fn 1 and Fm 2 from coprocessor 10 prints
                // "FADDS\tS0, S1, S2".
                stRegD = FormatFPURegister(nRegD, bSinglePrecision, false);
                stRegN = FormatFPURegister(nRegN, bSinglePrecision, false);
                stRegM = FormatFPURegister(nRegM, bSinglePrecision, false);
            }
            else
            {
                stRegD = FormatFPURegister(nRegD, bSinglePrecision, true);
                stRegN = FormatFPURegister(nRegN, bSinglePrecision, true);

                // Destination vector and source scalar
                if (nRegM < nVecSize)
                {
                    stRegM = FormatFPURegister(nRegM, bSinglePrecision, false);
                }
                else // Vector to vector
                {
                    stRegM = FormatFPURegister(nRegM, bSinglePrecision, true);
                }
            }

            st = String.Format("{0}{1}{2}\t{3}, {4}, {5}", stInstr, cTyp, stCondition, stRegD, stRegN, stRegM);
        }

        /// <summary>
        /// Decodes MCR and MRC, with bit 20 set meaning MRC. Coprocessors 10 and 11 go to the FPU
        /// register-transfer decoder, using the same precision rule as CDP.
        /// </summary>
        private static void CoprocessorRegisterTransfer(uint uiInstruction, ref string st, ref string stCondition)
        {
            byte byCPNum = (byte)(BitHelper.GetBits(uiInstruction, 8, 4));

            // Handle FPU register transfer instructions
            if((byCPNum == 10) || (byCPNum == 11))
            {
                FPURegisterTransfer(uiInstruction, ref st, stCondition, (byCPNum == 10));
            }
            else
            {
                byte byOpcode1 = (byte)(BitHelper.GetBits(uiInstruction, 21, 3));
                byte byOpcode2 = (byte)(BitHelper.GetBits(uiInstruction, 5, 3));
                byte bySourceRegister = (byte)(BitHelper.GetBits(uiInstruction, 16, 4));
                byte byDestinationRegister = (byte)(BitHelper.GetBits(uiInstruction, 12, 4));
                byte byMaskingBit = (byte)(BitHelper.GetBits(uiInstruction, 0, 4));
                bool bBit20 = BitHelper.GetBits(uiInstruction, 20, 1) == 1;

                if (!bBit20)
                {
                    // Operands print as the coprocessor number, opcode1 (bits 21..23) in hex, the
                    // core register (bits 12..15), CRn (bits 16..19), CRm (bits 0..3) and opcode2
                    // (bits 5..7). For example: "MCR\tp15, 0x0000, R0, CR1, CR0, 0x0000".
                    st = String.Format("MCR{0}\tp{1:D}, 0x{2:X4}, R{3:D}, CR{4:D}, CR{5:D}, 0x{6:X4}",stCondition,byCPNum,byOpcode1,byDestinationRegister,bySourceRegister,byMaskingBit,byOpcode2);
                }
                else
                {
                    st = String.Format("MRC{0}\tp{1:D}, 0x{2:X4}, R{3:D}, CR{4:D}, CR{5:D}, 0x{6:X4}", stCondition, byCPNum, byOpcode1, byDestinationRegister, bySourceRegister, byMaskingBit, byOpcode2);
                }
            }
        }

        /// <summary>
        /// Decodes transfers between a core register and an FPU data or system register, choosing
        /// the mnemonic from the opcode (bits 21..23) and the direction bit 20. st stays "???" for
        /// opcodes other than 0, 1 and 7, for opcode 1 in single precision, and for opcode 7 in
        /// double precision.
        /// </summary>
        private static void FPURegisterTransfer(uint uiInstruction, ref string st, string stCondition, bool bSinglePrecision)
        {
            st = "???";

            // Get op-code
            int nOpCode = (int)BitHelper.GetBits(uiInstruction, 21, 3);
            // Bit 20 set moves data from the FPU to the core register, so the core register is
            // printed first.
            bool bBit20 = BitHelper.GetBit(uiInstruction, 20) == 1;

            // Get float (floating point) register
            int nRegF = GetFPURegister(FPURegister.Fn, uiInstruction, bSinglePrecision);
            // The FPU register comes from the Fn field plus bit 7; in double precision a set bit 7
            // yields "Fr??".
            string stFReg = FormatFPURegister(nRegF, bSinglePrecision, false);

            // Get core register name
            int nRegCore = (int)BitHelper.GetBits(uiInstruction, 12, 4);
            string stCore = string.Format("R{0:D}", nRegCore);
            
            switch(nOpCode)
            {
                case 0:
                {
                    // Opcode 0 transfers a single register (FMRS/FMSR) or, in double precision,
                    // the low word of a double register (FMRDL/FMDLR).
                    if(bSinglePrecision)
                    {
                        // FMRS - Move to core from single precision
                        if(bBit20)
                        {
                            st = string.Format("FMRS{0}\t{1}, {2}", stCondition, stCore, stFReg);
                        }
                        else // FMSR - Move to single precision from core
                        {
                            st = string.Format("FMSR{0}\t{1}, {2}", stCondition, stFReg, stCore);
                        }
                    }
                    else
                    {
                        // FMRDL - Move low part from double precision
                        if (bBit20)
                        {
                            st = string.Format("FMRDL{0}\t{1}, {2}", stCondition, stCore, stFReg);
                        }
                        else // FMDLR - Move low part to double precision
                        {
                            st = string.Format("FMDLR{0}\t{1}, {2}", stCondition, stFReg, stCore);
                        }
                    }

                    break;
                }

                case 1:
                {
                    // Opcode 1 handles only the high word of a double register; from coprocessor
                    // 10 it stays "???".
                    if (bSinglePrecision == false)
                    {
                        // FMRDH - Move high part from double precision
                        if (bBit20)
                        {
                            st = string.Format("FMRDH{0}\t{1}, {2}", stCondition, stCore, stFReg);
                        }
                        else // FMDHR - Move high part to double precision
                        {
                            st = string.Format("FMDHR{0}\t{1}, {2}", stCondition, stFReg, stCore);
                        }
                    }

                    break;
                }

                case 7:
                {
                    // Opcode 7 addresses the FPU system registers and is decoded only for
                    // coprocessor 10.
                    if(bSinglePrecision)
                    {
                        bool bBit7 = BitHelper.GetBit(uiInstruction, 7) == 1;

                        // Check for reserved bit 7
                        if (bBit7 == true)
                            return;

                        // Get system register number
                        int nSysReg = (int)BitHelper.GetBits(uiInstruction, 16, 4);
                        // The system register number comes from bits 16..19. Numbers 0, 1 and 8
                        // have names; any other number prints "Sr??", which makes the caller
                        // return false.
                        string stSys = "Sr??";
                        if (nSysReg == 0)
                        {
                            stSys = "FPSID";
                        }
                        else if (nSysReg == 1)
                        {
                            stSys = "FPSCR";
                        }
                        else if (nSysReg == 8)
                        {
                            stSys = "FPEXC";
                        }

                        if (bBit20)
                        {
                            // A read into R15 prints FMSTAT with no operands.
                            if (nRegCore == 15)
                            {
                                st = string.Format("FMSTAT{0}", stCondition);
                            }
                            else
                            {
                                st = string.Format("FMRX{0}\t{1}, {2}", stCondition, stCore, stSys);
                            }
                        }
                        else
                        {
                            // The write direction prints the system register before the core
                            // register.
                            st = string.Format("FMRX{0}\t{1}, {2}", stCondition, stSys, stCore);
                        }
                    }
                    
                    break;
                }
            } // End of switch(nOpCode)
        }

        /// <summary>
        /// Decodes LDC and STC with an 8-bit word offset, sending coprocessors 10 and 11 to
        /// FPULoadAndStore. Bit 20 selects load, bit 23 the offset sign, and bits 24 and 21 the
        /// addressing form.
        /// </summary>
        private static void CoprocessorLoadAndStore(uint uiInstruction, uint uiInstructionAddress, ref string st, ref string stCondition)
        {
            byte byCPNum = (byte)(BitHelper.GetBits(uiInstruction, 8, 4));

            // Handle FPU load and store instructions
            if ((byCPNum == 10) || (byCPNum == 11))
            {
                FPULoadAndStore(uiInstruction, uiInstructionAddress, ref st, stCondition, (byCPNum == 10));
            }
            else
            {
                byte byRegBase = (byte)(BitHelper.GetBits(uiInstruction, 16, 4));
                byte byCRd = (byte)(BitHelper.GetBits(uiInstruction, 12, 4));
                byte byBits = BitHelper.LoByte(BitHelper.LoWord(uiInstruction));
                // The offset counts words, so the byte offset is four times byBits, at most 1020;
                // byBits 0x10 prints as "#+0x0040".
                ushort uiBuffer = (ushort)(4 * byBits);
                bool bBit20 = BitHelper.GetBits(uiInstruction, 20, 1) == 1;
                bool bBit21 = BitHelper.GetBits(uiInstruction, 21, 1) == 1;
                bool bBit23 = BitHelper.GetBits(uiInstruction, 23, 1) == 1;
                bool bBit24 = BitHelper.GetBits(uiInstruction, 24, 1) == 1;

                if (bBit20)
                {
                    st = string.Format("LDC{0}\tp{1:D}, CR{2:D}", stCondition, byCPNum, byCRd);
                }
                else
                {
                    st = string.Format("STC{0}\tp{1:D}, CR{2:D}", stCondition, byCPNum, byCRd);
                }

                string strSign = "-";

                if (bBit23)
                {
                    strSign = "+";
                }

                string strRest = String.Empty;

                // Pre-indexed with write-back, pre-indexed, and post-indexed are tested in that
                // order. The remaining case, with bits 24 and 21 both clear, is printed only when
                // bit 23 is set.
                if (bBit24 && bBit21 == true)
                {
                    strRest = string.Format(", [R{0:D}, #{1}0x{2:X4}]!", byRegBase, strSign, uiBuffer);
                }
                else
                    if (bBit24 && bBit21 == false)
                {
                    strRest = string.Format(", [R{0:D}, #{1}0x{2:X4}]", byRegBase, strSign, uiBuffer);
                }
                else
                        if (!bBit24 && bBit21 == true)
                {
                    strRest = string.Format(", [R{0:D}], #{1}0x{2:X4}", byRegBase, strSign, uiBuffer);
                }
                else
                            if (bBit23)
                {
                    // In that case the byte is printed raw in angle brackets and is not multiplied
                    // by four.
                    strRest = string.Format(", [R{0:D}], <0x{1:X2}>", byRegBase, byBits);
                }
                else
                {
                    // Bits 24, 21 and 23 all clear append "???" after the register text, so the
                    // caller returns false.
                    strRest = "???";
                }

                st += strRest;
            }
        }

        /// <summary>
        /// Decodes FPU single and multiple loads and stores. The addressing mode combines bits 24,
        /// 23 and 21: values 2, 3 and 5 are multiple transfers, 4 and 6 are single transfers with a
        /// negative or positive offset, and any other value leaves "???".
        /// </summary>
        private static void FPULoadAndStore(uint uiInstruction, uint uiInstructionAddress, ref string st, string stCondition, bool bSinglePrecision)
        {
            st = "???";

            // The mode equals P*4 + U*2 + W, so bits 24 and 21 set with bit 23 clear give 5,
            // decrement-before with write-back.
            uint uiAddrMode = BitHelper.GetBit(uiInstruction, 24) << 2;
            uiAddrMode |= BitHelper.GetBit(uiInstruction, 23) << 1;
            uiAddrMode |= BitHelper.GetBit(uiInstruction, 21);

            int nRegD = GetFPURegister(FPURegister.Fd, uiInstruction, bSinglePrecision);
            // An invalid destination, such as a set extra bit in double precision, returns at once
            // with "???".
            if (nRegD < 0)
                return;

            // Get Instruction string (LDR, STR)
            bool bBit20 = BitHelper.GetBit(uiInstruction, 20) == 1;
            // LD or ST is later joined with M or the precision letter to form the mnemonic.
            string stLoadStore = "ST";
            if (bBit20)
                stLoadStore = "LD";

            // Get base core register
            int nRegBase = (int)(BitHelper.GetBits(uiInstruction, 16, 4));
            string stRegBase = string.Format("R{0:D}", nRegBase);

            // Get addressed bytes
            int nAddBytes = (int)(BitHelper.GetBits(uiInstruction, 0, 8));

            switch (uiAddrMode)
            {
                // Multiple load/store
                case 2: // IA Increment After
                // For multiple transfers the low byte is a count, accepted only from 1 to 33; any
                // count outside that range leaves "???".
                case 3: // IA ! Increment After, with Write-Back
                case 5: // DB ! Decrement Before, with Write-Back
                {
                    // Check range for address offset
                    if ((nAddBytes <= 0) || (nAddBytes > 33))
                        return;

                    // Odd offset selects the extended format
                    bool bEvenRegisterOffset = ((nAddBytes & 1) == 1);

                    // The letter after MIA or MDB is S for coprocessor 10; for 11 it is X or D,
                    // depending on bEvenRegisterOffset.
                    char cTyp = '?';
                    string stList = "??";

                    // Multiples of 4 bytes: single
                    if (bSinglePrecision == true)
                    {
                        cTyp = 'S';

                        if (nAddBytes > 1)
                        {
                            // Single precision lists one register per count, so Fd 2 with count 5
                            // prints "{S2-S6}" and count 1 prints "{S2}".
                            string stInterval = string.Format("S{0:D}-S{1:D}", nRegD, nRegD + nAddBytes - 1);
                            stList = "{" + stInterval + "}";
                        }
                        else
                        {
                            stList = string.Format("{{S{0:D}}}", nRegD);
                        }
                    }
                    else // Multiples of 8 bytes: double floats or FPA extended format
                    {
                        // For Fd 0, count 4 prints "{D0-D1}" with D, count 5 also prints "{D0-D1}"
                        // with X, and counts 1, 2 and 3 print "{D0}".
                        if (bEvenRegisterOffset)
                        {
                            cTyp = 'X';

                            if (nAddBytes > 3)
                            {
                                stList = string.Format("{{D{0:D}-D{1:D}}}", nRegD, ((nAddBytes - 1) / 2) - 1);
                            }
                            else
                            {
                                stList = string.Format("{{D{0:D}}}", nRegD);
                            }
                        }
                        else
                        {
                            cTyp = 'D';

                            if (nAddBytes > 2)
                            {
                                stList = string.Format("{{D{0:D}-D{1:D}}}", nRegD, (nAddBytes / 2) - 1);
                            }
                            else
                            {
                                stList = string.Format("{{D{0:D}}}", nRegD);
                            }
                        }

                    } // End of else for if (bSinglePrecision == true)
                
                    // FLDMIAX, FSTMIAX, FLDMIAD, FSTMIAD - Multiple load store, increment after
                    if (uiAddrMode == 2)
                    {
                        // Mode 2 prints lines such as "FLDMIAS\tR0, {S2-S6}"; mode 3 adds "!"
                        // after the base, and mode 5 uses MDB with "!".
                        st = String.Format("F{0}MIA{1}{2}\t{3}, {4}", stLoadStore, cTyp, stCondition, stRegBase, stList);
                    }
                    // FLDMIAX, FSTMIAX, FLDMIAD, FSTMIAD! - Multiple load, increment after, with write-back
                    else
                    if (uiAddrMode == 3)
                    {
                        st = String.Format("F{0}MIA{1}{2}\t{3}!, {4}", stLoadStore, cTyp, stCondition, stRegBase, stList);
                    }
                    // FLDMDBX, FSTMDBX, FLDMDXD, FSTMDXD! - Multiple load store, decrement before, with write-back
                    else if (uiAddrMode == 5)
                    {
                        st = String.Format("F{0}MDB{1}{2}\t{3}!, {4}", stLoadStore, cTyp, stCondition, stRegBase, stList);
                    }

                    break;
                } // End of case 0x02, 0x03, 0x05:

                // FLDS, FLDD, FLDX, FSTS, FSTD, FSTX - Single data transfer
                case 4: // Negative offset
                case 6: // Positive offset
                {
                    // Save for later
                    string stFReg = FormatFPURegister(nRegD, bSinglePrecision, false);

                    // Single transfers put S or D directly after LD/ST, as in "FLDS" or "FSTD".
                    char cTyp = 'S';
                    if (bSinglePrecision == false)
                        cTyp = 'D';

                    // 32/64bit access
                    nAddBytes *= 4;

                    // PC relative access shows the target address
                    string stPCAddr = string.Empty;
                    // The word count has already been turned into bytes (field 3 becomes 12). With
                    // base R15, the target shown is the instruction address plus these bytes plus
                    // 8.
                    if (nRegBase == 0x0F)
                    {
                        stPCAddr = string.Format("(@0x{0:X8})", uiInstructionAddress + nAddBytes + 8);
                    }

                    // Write Load/Store negative offset access
                    if (uiAddrMode == 4)
                    {
                        // Mode 4 prints a minus before the byte offset and mode 6 a plus, as in
                        // "FLDS\tS0, [R1,#-12]", followed by two spaces and any PC target.
                        st = String.Format("F{0}{1}{2}\t{3}, [{4},#-{5:D}]  {6}", stLoadStore, cTyp, stCondition, stFReg, stRegBase, nAddBytes, stPCAddr);
                    }
                    else
                    // Write Load/Store positive offset access
                    if (uiAddrMode == 6)
                    {
                        st = String.Format("F{0}{1}{2}\t{3}, [{4},#+{5:D}]  {6}", stLoadStore, cTyp, stCondition, stFReg, stRegBase, nAddBytes, stPCAddr);
                    }

                    break;
                } // End of case 0x04, 0x06 (FLDS, FLDD, FLDX, FSTS, FSTD, FSTX - Single data transfer; negative and positive offset)
            } // End of switch (uiAddrMode)
        }

        /// <summary>
        /// Decodes SWI, whose comment field is the low 24 bits printed as eight hex digits;
        /// 0xEF000011 prints "SWI\t0x00000011".
        /// </summary>
        private static void SoftwareInterrupt(uint uiInstruction, ref string st, ref string stCondition)
        {
            // Shifting left and then right by 8 clears the condition and group bits, leaving only
            // the 24-bit field.
            uint uiBuffer = uiInstruction << 8;
            uiBuffer = uiBuffer >> 8;

            st = String.Format("SWI{0}\t0x{1:X8}", stCondition, uiBuffer);
        }

        #endregion
    }
}
