/*
 * Turns one 16-bit Thumb instruction word into assembly text for a Cortex-M3 listing.
 * DisassembleInstruction reads the top three bits, then further fixed bit fields, to pick one
 * private decoder per instruction class. Each decoder pulls its register and immediate fields out
 * with GetBits, GetBit and GetRegister and returns a formatted line, or "???" where the encoding
 * is not handled. The branch and literal-pool decoders also take the instruction address so they
 * can print an absolute target. After decoding, R13, R14 and R15 are renamed SP, LR and PC, the
 * text is appended to the caller's StringBuilder, and any '?' in it makes the call report failure.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeCortexM3
{
    /// <summary>
    /// Has only static members; being abstract, it cannot be instantiated directly, so all work
    /// goes through the static DisassembleInstruction.
    /// </summary>
    public abstract class Disassembler16
    {
        /// <summary>
        /// Appends the text to sb even when decoding fails, so the caller gets partial text such as
        /// "LDMIA   R0, ???"; the result is true only when no '?' remains. uiInstructionAddress is
        /// this instruction's own address and is used only by the branch and literal-pool decoders.
        /// Example: 0x4770 is class 2, with bits 10-12 equal to 1 and bits 8-9 equal to 3, giving
        /// "BX      R14", which is then renamed to "BX      LR".
        /// </summary>
        public static bool DisassembleInstruction(ushort usInstruction, uint uiInstructionAddress, StringBuilder sb)
        {
            string st = "???";
            // The three-bit field from bit 13 picks the major class, and each value 0 to 7 has its
            // own branch below.
            uint uiOpCode = GetBits(usInstruction, 13, 3);
            if (uiOpCode == 0)
            {
                uint uiOpCode2 = GetBits(usInstruction, 11, 2);
                // In class 0, a value of 3 in bits 11-12 marks three-operand add/subtract, with
                // bit 10 telling an immediate from a register operand; values 0 to 2 are shifts by
                // immediate.
                if (uiOpCode2 == 3)
                {
                    bool bIsImmediate = GetBit(usInstruction, 10) == 1;
                    if (bIsImmediate)
                    {
                        st = AddSubstractImmediate(usInstruction);
                    }
                    else
                    {
                        st = AddSubstractRegister(usInstruction);
                    }
                }
                else
                {
                    st = ShiftByImmediateMoveRegister(usInstruction);
                }
            }
            else if (uiOpCode == 1)
            {
                st = AddSubCompMoveImmediate(usInstruction);
            }
            else if (uiOpCode == 2)
            {
                bool bDetail = GetBit(usInstruction, 12) == 1;
                if (bDetail)
                {
                    st = LoadStoreRegisterOffset(usInstruction);
                }
                else
                {
                    // Bit 12 is clear on this path, so this three-bit read in effect covers only
                    // bits 10-11 and yields 0 to 3; both 2 and 3 mean a PC-relative literal load.
                    uint uiOpCodeL3 = GetBits(usInstruction, 10, 3);                    //L3
                    if (uiOpCodeL3 == 0)
                    {
                        st = DataProcessingRegister(usInstruction);                     
                    }
                    else if (uiOpCodeL3 == 1)
                    {
                        uint uiOpCodeL5 = GetBits(usInstruction, 8, 2);                 //L5
                        // Bits 8-9 equal to 3 mark BX/BLX; 0 to 2 are ADD, CMP and MOV with high
                        // registers.
                        if (uiOpCodeL5 == 3)
                        {
                            st = BranchExchange(usInstruction);
                        }
                        else
                        {
                            st = SpecialDataProcessing(usInstruction);                     
                        }
                    }
                    else
                    {
                        st = LoadFromLiteralPool(usInstruction, uiInstructionAddress);                     
                    }
                }
            } else if (uiOpCode == 3)
            {
                st = LoadStoreImmediateOffset(usInstruction);
            }
            else if (uiOpCode == 4)
            {
                // Bit 12 separates SP-relative word loads and stores from the halfword
                // immediate-offset forms.
                bool bDetail = GetBit(usInstruction, 12) == 1;
                if (bDetail)
                {
                    st = LoadStoreStack(usInstruction);
                }
                else
                {                    
                    st = LoadStoreHalfwordImmediateOffset(usInstruction);
                }
            }
            else if (uiOpCode == 5)
            {
                // With bit 12 set the word goes to the miscellaneous group (SP adjust, extend,
                // CBZ, push/pop, IT and hints); with it clear it is ADR or ADD from SP.
                bool bDetail = GetBit(usInstruction, 12) == 1;
                if (bDetail)
                {
                    st = Miscellaneous(usInstruction);
                }
                else
                {
                    st = AddToSPOrPc(usInstruction);
                }
            }
            else if (uiOpCode == 6)
            {
                bool bDetail = GetBit(usInstruction, 12) == 1;
                if (bDetail)
                {
                    uint uiOpCodeL4 = GetBits(usInstruction, 8, 4);                 //L4
                    // Bits 8-11 are the condition field: 14 is left as "???" and 15 is the
                    // supervisor call, so only 0 to 13 reach ConditionalBranch.
                    if (uiOpCodeL4 == 14)
                    {
                        //udf
                        st = "???";
                    }
                    else if (uiOpCodeL4 == 15)
                    {
                        st = SystemCall(usInstruction);
                    }
                    else
                    {
                        st = ConditionalBranch(usInstruction,uiInstructionAddress);                     
                    }
                }
                else
                {
                    st = LoadStoreMultiple(usInstruction);                     
                }
            }
            else if (uiOpCode == 7)
            {
                uint uiOpCode2 = GetBits(usInstruction, 11, 2);
                // Only bits 11-12 equal to 0 is a 16-bit unconditional branch; the other values
                // start 32-bit encodings, which this decoder leaves as "???".
                if (uiOpCode2 == 0)
                {
                    st = UnconditionalBranch(usInstruction,uiInstructionAddress);
                }
                else
                {
                    st = "???";
                }
            }

            //If st contains R13 replace by SP
            st = st.Replace("R13", "SP");
            //If st contains R14 replace by LR
            st = st.Replace("R14", "LR");
            //If st contains R15 replace by PC
            st = st.Replace("R15", "PC");

            sb.Append(st);
            // A '?' anywhere counts as failure, including one buried inside an operand such as a
            // register list or a hint name.
            if (st.IndexOf('?') >= 0)
            {
                return false;
            }

            return true;
        }

        #region DataProcessing

        /// <summary>
        /// Decodes LSL/LSR/ASR by a five-bit immediate, with Rd at bits 0-2 and Rm at bits 3-5. LSL
        /// by 0 is printed as MOV, and LSR or ASR by 0 print a shift of 32, which is what that
        /// encoding means. Example: 0x0848 has opcode 1, imm5 1, Rm R1 and Rd R0, giving "LSR
        /// R0, R1, #1".
        /// </summary>
        private static string ShiftByImmediateMoveRegister(ushort usInstruction)
        {
            string stRdmove = GetRegister(usInstruction, 0);
            string stRmmove = GetRegister(usInstruction, 3);
            uint uiImm5 = GetBits(usInstruction, 6, 5);
            uint uiOpcode = GetBits(usInstruction, 11, 2);

            string stOpCode = "???";
            if (uiOpcode == 0)
            {
                if (uiImm5 == 0)
                {
                    return String.Format("{0,-8}{1}, {2}", "MOV", stRdmove, stRmmove);
                }
                else
                {
                    stOpCode = "LSL";
                }
            }
            else if (uiOpcode == 1)
            {
                stOpCode = "LSR";
                if (uiImm5 == 0) { uiImm5 = 32; }
            }
            else if (uiOpcode == 2)
            {
                stOpCode = "ASR";
                if (uiImm5 == 0) { uiImm5 = 32; }
            }

            // The caller sends opcode 3 to add/subtract, so stOpCode is always set here. The
            // {0,-8} format left-aligns the mnemonic in an eight-character column, as in every
            // decoder.
            return String.Format("{0,-8}{1}, {2}, #{3}", stOpCode, stRdmove, stRmmove, uiImm5);
        }

        /// <summary>
        /// Bit 9 picks ADD or SUB. The destination is bits 0-2, the first source bits 3-5 and the
        /// second source bits 6-8, all in R0-R7.
        /// </summary>
        private static string AddSubstractRegister(ushort usInstruction)
        {
            uint uiOpCode = GetBit(usInstruction, 9);
            string stRdmove = GetRegister(usInstruction, 0);
            string stRmmove = GetRegister(usInstruction, 3);
            string stRn = GetRegister(usInstruction, 6);

            string stOpCode = "???";
            if (uiOpCode == 0)
            {
                stOpCode = "ADD";

            }
            else
            {
                stOpCode = "SUB";
            }

            return String.Format("{0,-8}{1}, {2}, {3}", stOpCode, stRdmove, stRmmove, stRn);
        }

        /// <summary>
        /// Uses the register form's layout, but bits 6-8 are an unsigned immediate from 0 to 7.
        /// </summary>
        private static string AddSubstractImmediate(ushort usInstruction)
        {
            uint uiOpCode = GetBit(usInstruction, 9);
            string stRdmove = GetRegister(usInstruction, 0);
            string stRmmove = GetRegister(usInstruction, 3);
            uint uiImm3 = GetBits(usInstruction, 6, 3);

            string stOpCode = "???";
            if (uiOpCode == 0)
            {
                stOpCode = "ADD";

            }
            else
            {
                stOpCode = "SUB";
            }

            return String.Format("{0,-8}{1}, {2}, #{3}", stOpCode, stRdmove, stRmmove, uiImm3);
        }

        /// <summary>
        /// Bits 11-12 pick MOV, CMP, ADD or SUB, and every value is covered. The register comes
        /// from bits 8-10 and the unsigned immediate 0-255 is printed in decimal.
        /// </summary>
        private static string AddSubCompMoveImmediate(ushort usInstruction)
        {
            uint uiOpCode = GetBits(usInstruction, 11, 2);
            string stRdn = GetRegister(usInstruction, 8);
            uint uiImm8 = GetBits(usInstruction, 0, 8);

            string stOpCode = "???";
            if (uiOpCode == 0)
            {
                stOpCode = "MOV";

            }
            else if (uiOpCode == 1)
            {
                stOpCode = "CMP";
            }
            else if (uiOpCode == 2)
            {
                stOpCode = "ADD";
            }
            else if (uiOpCode == 3)
            {
                stOpCode = "SUB";
            }

            return String.Format("{0,-8}{1}, #{2}", stOpCode, stRdn, uiImm8);
        }

        /// <summary>
        /// Bits 6-9 pick one of sixteen two-operand operations and every value is mapped, so the
        /// result never holds "???". Both operands are R0-R7, and the first is the destination.
        /// </summary>
        private static string DataProcessingRegister(ushort usInstruction)
        {
            uint uiOpCode = GetBits(usInstruction, 6, 4);
            string stRdn = GetRegister(usInstruction, 0);
            string stRdmove = GetRegister(usInstruction, 3);

            string stOpCode = "???";
            switch (uiOpCode)
            {
                case 0: stOpCode = "AND"; break;
                case 1: stOpCode = "EOR"; break;
                case 2: stOpCode = "LSL"; break;
                case 3: stOpCode = "LSR"; break;
                case 4: stOpCode = "ASR"; break;
                case 5: stOpCode = "ADC"; break;
                case 6: stOpCode = "SBC"; break;
                case 7: stOpCode = "ROR"; break;
                case 8: stOpCode = "TST"; break;
                case 9: stOpCode = "RSB"; break;
                case 10: stOpCode = "CMP"; break;
                case 11: stOpCode = "CMN"; break;
                case 12: stOpCode = "ORR"; break;
                case 13: stOpCode = "MUL"; break;
                case 14: stOpCode = "BIC"; break;
                case 15: stOpCode = "MVN"; break;
            }
            return String.Format("{0,-8}{1}, {2}", stOpCode, stRdn, stRdmove);
        }

        /// <summary>
        /// Reads four-bit register numbers so that R8-R15 can be named: Rm is bits 3-6, and Rdn is
        /// bits 0-2 with bit 7 as its top bit. Example: 0x4685 has opcode 2, bit 7 set and low bits
        /// 5, so Rdn is 8+5=13 and Rm is 0, giving "MOV     R13, R0", which is shown as SP after
        /// renaming.
        /// </summary>
        private static string SpecialDataProcessing(ushort usInstruction)
        {
            string stOpCode = "???";
            uint uiOpCode = GetBits(usInstruction, 8, 2);
            uint uiRm = GetBits(usInstruction, 3, 4);
            string stRm = string.Format("R{0}", uiRm);
            uint uiRdn = GetBits(usInstruction, 0, 3);
            uiRdn = (GetBit(usInstruction, 7) << 3) | uiRdn;
            string stRdn = string.Format("R{0}", uiRdn);

            if (uiOpCode == 0)
            {
                stOpCode = "ADD";
            }
            else if (uiOpCode == 1)
            {
                stOpCode = "CMP";
            }
            else if (uiOpCode == 2)
            {
                stOpCode = "MOV";
            }

            return String.Format("{0,-8}{1}, {2}", stOpCode, stRdn, stRm);
        }

        #endregion

        #region Branch

        /// <summary>
        /// Bit 7 picks BLX over BX. The target register is the four-bit field at bits 3-6, so 14
        /// prints as R14 and later becomes LR.
        /// </summary>
        private static string BranchExchange(ushort usInstruction)
        {
            bool bLink = GetBit(usInstruction, 7) == 1;

            uint uiRm = GetBits(usInstruction, 3, 4);
            string stRm = string.Format("R{0}", uiRm);

            string stOpCode = "???";
            if (!bLink)
            {
                stOpCode = "BX";
            }
            else
            {
                stOpCode = "BLX";
            }

            return String.Format("{0,-8}{1}", stOpCode, stRm);
        }

        #endregion

        #region LoadStore

        /// <summary>
        /// Bits 9-11 select one of eight forms, each of them mapped. The transfer register is bits
        /// 0-2, the base is bits 3-5 and the index is bits 6-8.
        /// </summary>
        private static string LoadStoreRegisterOffset(ushort usInstruction)
        {
            uint uiOpCode = GetBits(usInstruction, 9, 3);
            string stRt = GetRegister(usInstruction, 0);
            string stRn = GetRegister(usInstruction, 3);
            string stRm = GetRegister(usInstruction, 6);

            string stOpCode = "???";
            switch (uiOpCode)
            {
                case 0: stOpCode = "STR"; break;
                case 1: stOpCode = "STRH"; break;
                case 2: stOpCode = "STRB"; break;
                case 3: stOpCode = "LDRSB"; break;
                case 4: stOpCode = "LDR"; break;
                case 5: stOpCode = "LDRH"; break;
                case 6: stOpCode = "LDRB"; break;
                case 7: stOpCode = "LDRSH"; break;
            }
            return String.Format("{0,-8}{1}, [{2}, {3}]", stOpCode, stRt, stRn, stRm);
        }

        /// <summary>
        /// Word forms scale the five-bit offset by 4 (0 to 124), while byte forms use it unscaled
        /// (0 to 31); for example, imm5 3 prints #12 for LDR but #3 for LDRB.
        /// </summary>
        private static string LoadStoreImmediateOffset(ushort usInstruction)
        {
            uint uiOpCode = GetBits(usInstruction, 11, 2);
            string stRt = GetRegister(usInstruction, 0);
            string stRn = GetRegister(usInstruction, 3);
            uint uiImm5 = GetBits(usInstruction, 6, 5);

            string stOpCode = "???";
            switch (uiOpCode)
            {
                case 0: uiImm5 = uiImm5 << 2; stOpCode = "STR"; break;
                case 1: uiImm5 = uiImm5 << 2; stOpCode = "LDR"; break;
                case 2: stOpCode = "STRB"; break;
                case 3: stOpCode = "LDRB"; break;
            }
            return String.Format("{0,-8}{1}, [{2}, #{3}]", stOpCode, stRt, stRn, uiImm5);
        }

        /// <summary>
        /// Bit 11 picks LDRH over STRH, and the offset is scaled by 2, giving 0 to 62.
        /// </summary>
        private static string LoadStoreHalfwordImmediateOffset(ushort usInstruction)
        {
            bool bIsLoad = GetBit(usInstruction, 11) == 1;
            string stRt = GetRegister(usInstruction, 0);
            string stRn = GetRegister(usInstruction, 3);
            uint uiImm5 = GetBits(usInstruction, 6, 5);
            uiImm5 = uiImm5 << 1;

            string stOpCode = "???";
            if (bIsLoad)
            {
                stOpCode = "LDRH";
            }
            else
            {
                stOpCode = "STRH";
            }

            return String.Format("{0,-8}{1}, [{2}, #{3}]", stOpCode, stRt, stRn, uiImm5);
        }

        /// <summary>
        /// The eight-bit offset is scaled by 4, giving SP-relative offsets from 0 to 1020. The
        /// register comes from bits 8-10.
        /// </summary>
        private static string LoadStoreStack(ushort usInstruction)
        {
            bool bIsLoad = GetBit(usInstruction, 11) == 1;
            string stRt = GetRegister(usInstruction, 8);
            uint uiImm8 = GetBits(usInstruction, 0, 8);
            uiImm8 = uiImm8 << 2;

            string stOpCode = "???";
            if (bIsLoad)
            {
                stOpCode = "LDR";
            }
            else
            {
                stOpCode = "STR";
            }

            return String.Format("{0,-8}{1}, [SP, #{2}]", stOpCode, stRt, uiImm8);
        }

        /// <summary>
        /// With bit 11 set this prints an ADD from SP, and with it clear it prints ADR. Both scale
        /// imm8 by 4 and print only the offset, not a resolved address.
        /// </summary>
        private static string AddToSPOrPc(ushort usInstruction)
        {
            bool bSP = GetBit(usInstruction, 11) == 1;
            uint uiImm8 = GetBits(usInstruction, 0, 8);
            uiImm8 = uiImm8 << 2;
            string stRt = GetRegister(usInstruction, 8);

            if (bSP)
            {
                return String.Format("{0,-8}{1}, [SP, #{2}]", "ADD", stRt, uiImm8);
            }
            else
            {
                return String.Format("{0,-8}{1}, #{2}", "ADR", stRt, uiImm8);
            }
        }

        /// <summary>
        /// Bit 11 picks load or store. The base is bits 8-10 and the register list is bits 0-7; an
        /// empty list is replaced by "???" so that the caller reports failure.
        /// </summary>
        private static string LoadStoreMultiple(ushort usInstruction)
        {
            bool bIsLoad = GetBit(usInstruction, 11) == 1;
            string stRn = GetRegister(usInstruction, 8);

            uint uiCount;
            string stReglist = BuildRegisterList(usInstruction, out uiCount);
            if (uiCount == 0)
            {
                stReglist = "???";
            }

            string stOpCode = "???";
            if (bIsLoad)
            {
                stOpCode = "LDMIA";
            }
            else
            {
                stOpCode = "STMIA";
            }

            return String.Format("{0,-8}{1}, {2}", stOpCode, stRn, stReglist);
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Only reached with bits 12-15 equal to 11, so every test of uiOpCode holds. The form is
        /// chosen by bits 8-11 (uiOpCode2), by bits 8, 9 and 10 taken one by one, or by the
        /// seven-bit field at bits 5-11. The tests run in order and the first match wins; anything
        /// unmatched returns "???".
        /// </summary>
        private static string Miscellaneous(ushort usInstruction)
        {
            uint uiOpCode = GetBits(usInstruction, 12, 4);
            uint uiOpCode2 = GetBits(usInstruction, 8, 4);
            uint uiOp2_7 = GetBits(usInstruction, 5, 7);
            bool bPR = GetBit(usInstruction, 10) == 1;
            bool bP = GetBit(usInstruction, 8) == 1;
            bool bR = GetBit(usInstruction, 9) == 1;

            // Bits 8-11 equal to 0 adjust SP by a seven-bit immediate scaled by 4 (0 to 508), with
            // bit 7 choosing SUB.
            if (uiOpCode == 11 && uiOpCode2 == 0)                   //AddSubtractImm7
            {
                uint uiOp = GetBit(usInstruction, 7);
                uint uiImm7 = GetBits(usInstruction, 0, 7);
                uiImm7 = uiImm7 << 2;
                string stOpCode = "???";
                if (uiOp == 0) { stOpCode = "ADD"; }
                else if (uiOp == 1) { stOpCode = "SUB"; }
                return String.Format("{0,-8}SP, SP, #{1}", stOpCode, uiImm7);
            }
            else if (uiOpCode == 11 && uiOpCode2 == 2)              //Sign/Zero Extend
            {
                uint uiOp = GetBits(usInstruction, 6, 2);
                string stRd = GetRegister(usInstruction, 0);
                string stRm = GetRegister(usInstruction, 3);
                string stOpCode = "???";
                switch (uiOp)
                {
                    case 0: stOpCode = "SXTH"; break;
                    case 1: stOpCode = "SXTB"; break;
                    case 2: stOpCode = "UXTH"; break;
                    case 3: stOpCode = "UXTB"; break;
                }
                return String.Format("{0,-8}{1}, {2}", stOpCode, stRd, stRm);
            }
            else if ((uiOpCode == 11) && (bPR == false) && (bP == true))    //CompareAndBranch
            {
                // Reached when bit 10 is clear and bit 8 is set, meaning bits 8-11 are 1, 3, 9 or
                // 11. The forward offset puts bit 9 above bits 3-7 and is doubled, giving 0 to
                // 126, and it is printed as an offset only. Example: 0xB10B gives Rn R3 and offset
                // 2, so "CBZ     R3, #2".
                bool bNonZero = GetBit(usInstruction, 11) == 1;
                string stRn = GetRegister(usInstruction, 0);
                uint uiOp2_5 = GetBits(usInstruction, 3, 5);
                uint uiImm6 = GetBit(usInstruction, 9) << 5 | uiOp2_5;
                uiImm6 = uiImm6 << 1;
                string stOpCode = "???";
                if (bNonZero) { stOpCode = "CBNZ"; }
                else { stOpCode = "CBZ"; }
                return String.Format("{0,-8}{1}, #{2}", stOpCode, stRn, uiImm6);
            }
            else if ((uiOpCode == 11) && (bPR == true) && (bR == false))   //Push/Pop
            {
                // Reached when bit 10 is set and bit 9 is clear. Bit 11 picks POP over PUSH, and
                // bit 8 adds PC to a POP or LR to a PUSH.
                bool bIsLoad = GetBit(usInstruction, 11) == 1;
                uint uiCount = 0;
                string stReglist = BuildRegisterList(usInstruction, out uiCount);
                string stR = string.Empty;
                string stOpCode = "???";
                if (bIsLoad)
                {
                    stOpCode = "POP";
                    if (bP)
                    {
                        stR = "PC";
                    }
                }
                else
                {
                    stOpCode = "PUSH";
                    if (bP)
                    {
                        stR = "LR";
                    }
                }

                if (stR != string.Empty)
                {
                    // The extra register is counted so that a comma goes in only when low
                    // registers come before it, and so that a list holding only LR or PC is still
                    // accepted. Example: 0xB510 lists R4 with bit 8 set, so ",LR" goes in before
                    // the closing brace, giving "PUSH    {R4,LR}".
                    uiCount++;

                    int idx = stReglist.IndexOf("}");
                    if (idx < 0)
                    {
                        return "???";
                    }

                    if (uiCount > 1)
                    {
                        stR = stR.Insert(0, ",");
                    }
                    stReglist = stReglist.Insert(idx, stR);
                }

                // With no low registers and bit 8 clear, the list is empty and shown as "???".
                if (uiCount < 1)
                {
                    stReglist = "???";
                }
                return String.Format("{0,-8}{1}", stOpCode, stReglist);
            }
            else if ((uiOpCode == 11) && (uiOp2_7 == 51))		            //Change Processor State
            {
                // Reached when bits 5-11 equal 51. Bits 2-3 must be zero, and only the mnemonic is
                // printed, without operands.
                uint uiOpCode3 = GetBits(usInstruction, 2, 2);
                if (uiOpCode3 != 0)
                {
                    return "???";
                }
                else
                {
                    return String.Format("{0,-8}", "CPS");
                }
            }
            else if ((uiOpCode == 11) && (uiOpCode2 == 10))         //Reverse
            {
                // Bits 6-7 pick REV, REV16 or REVSH; value 2 is reserved and returned as "???".
                uint uiOpcode3 = GetBits(usInstruction, 6, 2);
                string stRd = GetRegister(usInstruction, 0);
                string stRm = GetRegister(usInstruction, 3);
                string stOpCode = "???";
                switch (uiOpcode3)
                {
                    case 0: stOpCode = "REV"; break;
                    case 1: stOpCode = "REV16"; break;
                    case 2: return "???";//Reserved;
                    case 3: stOpCode = "REVSH"; break;
                }
                return String.Format("{0,-8}{1}, {2}", stOpCode, stRd, stRm);
            }
            else if ((uiOpCode == 11) && (uiOpCode2 == 14))         //Software Breakpoint
            {
                uint imm8 = GetBits(usInstruction, 0, 8);
                return String.Format("{0,-8}#{1}", "BKPT", imm8);
            }
            else if ((uiOpCode == 11) && (uiOpCode2 == 15))         //If-Then, Hints (NOP)
            {
                // A nonzero mask in bits 0-3 means IT, with the first condition in bits 4-7. A
                // zero mask means a hint chosen by bits 4-7 and printed after "NOP", so a plain
                // NOP shows no operand and unknown hints show "???".
                uint uiMask = GetBits(usInstruction, 0, 4);
                if (uiMask != 0)                                        //IT
                {
                    uint firstCond = GetBits(usInstruction, 4, 4);
                    string stCondition = Disassembler32.GetConditionString(firstCond);
                    // The mask is printed as one hex digit, and the condition text comes from
                    // Disassembler32.GetConditionString.
                    return String.Format("{0,-8}#0x{1:X1}, {2}", "IT", uiMask, stCondition);
                }
                else                                                    //Hints                    
                {
                    uint uiOp = GetBits(usInstruction, 4, 4);
                    string stHint = string.Empty;
                    switch (uiOp)
                    {
                        case 0: stHint = string.Empty; break;     //NOP
                        case 1: stHint = "YIELD"; break;
                        case 2: stHint = "WFE"; break;
                        case 3: stHint = "WFI"; break;
                        case 4: stHint = "SEV"; break;
                        default: stHint = "???"; break;                //Reserved
                    }
                    return String.Format("{0,-8}{1}", "NOP", stHint);
                }
            }

            return "???";
        }
        #endregion

        #region LiteralPool

        /// <summary>
        /// The literal address is the value CodeCortexM3.Align gives for the instruction address
        /// and 4, plus 4, plus imm8 scaled by 4; for example, imm8 3 adds 12 + 4 = 16 to that
        /// value. The register comes from bits 8-10, and both the offset and the resolved address
        /// are printed.
        /// </summary>
        private static string LoadFromLiteralPool(ushort usInstruction, uint uiInstructionAddress)
        {
            string stRt = GetRegister(usInstruction, 8);
            uint uiImm8 = GetBits(usInstruction, 0, 8);
            uiImm8 = uiImm8 << 2;
            int nAddress = (int)CodeCortexM3.Align(uiInstructionAddress,4) + 4 + (int)uiImm8;
            return String.Format("{0,-8}{1}, [PC, #{2}] (0x{3:X8})", "LDR", stRt, uiImm8,nAddress);
        }
        
        #endregion

        #region SystemCall

        /// <summary>
        /// Prints the eight-bit call number in decimal, without the '#' that other decoders use.
        /// </summary>
        private static string SystemCall(ushort usInstruction)
        {
            uint uiImm8 = GetBits(usInstruction, 0, 8);
            return String.Format("{0,-8}{1}", "SVC", uiImm8);
        }

        #endregion

        #region Conditional Branch

        /// <summary>
        /// The condition is bits 8-11. The offset is doubled and added to the instruction address
        /// plus 4. Example: 0xD0FE at 0x100 gives sbImm8 -2, offset -4 and target 0x100, a branch
        /// to itself.
        /// </summary>
        private static string ConditionalBranch(ushort usInstruction, uint uiInstructionAddress)
        {
            uint uiCondition = GetBits(usInstruction, 8, 4);
            string stCondition = Disassembler32.GetConditionString(uiCondition);
            string stInstruction = "B" + stCondition;

            // The cast to sbyte reads 0x80-0xFF as -128 to -1, so offsets run from -256 to +254.
            sbyte sbImm8 = (sbyte) GetBits(usInstruction, 0, 8);
            int nOffset = sbImm8 << 1;
            int nAddress = (int)uiInstructionAddress + nOffset + 4;
            return String.Format("{0,-8}{1} (0x{2:X8})", stInstruction, nOffset,nAddress);
        }
        #endregion

        #region Unconditional Branch
        /// <summary>
        /// The eleven-bit offset is sign-extended by hand from bit 10, doubled to a range of -2048
        /// to +2046, and added to the instruction address plus 4. Example: 0xE7FE has imm11 0x7FE
        /// with bit 10 set, so it becomes 0xFFFFFFFE = -2, the offset is -4, and the target equals
        /// the instruction address.
        /// </summary>
        private static string UnconditionalBranch(ushort usInstruction, uint uiInstructionAddress)
        {
            uint uiImm11 = GetBits(usInstruction, 0, 11);
            bool bIsNegetive = BitHelper.GetBit(uiImm11, 10) == 1;
            if (bIsNegetive)
            {
                //SignExtend
                uiImm11 = uiImm11 | 0xFFFFF800;
            }

            // The cast to int binds before the shift, so the sign-extended value stays negative
            // after doubling.
            int nOffset = (int)uiImm11 << 1;
            int nAddress = (int)uiInstructionAddress + nOffset + 4;
            return String.Format("{0,-8}{1} (0x{2:X8})", "B", nOffset,nAddress);
        }
        #endregion

        #region Helper
        /// <summary>
        /// Reads a three-bit register number at nPosition, so it only names R0-R7. Positions
        /// outside 0-15 return "???".
        /// </summary>
        private static string GetRegister(ushort usInstruction, int nPosition)
        {
            if (nPosition < 0 || nPosition > (sizeof(ushort) * 8 - 1))
            {
                return "???";
            }

            uint uiRegister = GetBits(usInstruction, nPosition, 3);
            return String.Format("R{0}", uiRegister);
        }
                
        
        /// <summary>
        /// Walks bits 0-7 from low to high and lists each set bit as R0-R7, separated by commas
        /// without spaces and wrapped in braces. uiCount returns how many were listed, and no set
        /// bits yields "{}" with a count of 0. Example: bits 0 and 4 set give "{R0,R4}" and a count
        /// of 2.
        /// </summary>
        private static string BuildRegisterList(ushort usInstruction, out uint uiCount)
        {
            uiCount = 0;
            string stReglist = "{";
            bool bFirstRegister = true;
            for (int i = 0; i < 8; i++)
            {
                if (GetBit(usInstruction, i) == 1)
                {
                    string stReg = String.Format("R{0}", i);
                    if (bFirstRegister)
                    {
                        bFirstRegister = false;
                    }
                    else
                    {
                        stReg = stReg.Insert(0, ",");
                    }
                    stReglist += stReg;
                    uiCount++;
                }
            }
            stReglist += "}";
            return stReglist;
        }

        /// <summary>
        /// Widens the instruction to uint and hands it to BitHelper.GetBits; every decoder here
        /// calls it as a read of nLength bits starting at nPosition.
        /// </summary>
        private static uint GetBits(ushort us, int nPosition, int nLength)
        {
            return BitHelper.GetBits((uint)us, nPosition, nLength);
        }

        /// <summary>
        /// Retrieves the given bit.
        /// </summary>
        /// <param name="us">The instruction.</param>
        /// <param name="nPosition">The bit position.</param>
        private static uint GetBit(ushort us, int nPosition)
        {
            return BitHelper.GetBit((uint)us, nPosition);
        }
        #endregion
    }	

}
