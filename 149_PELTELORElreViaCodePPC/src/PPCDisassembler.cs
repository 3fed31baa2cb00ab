/*
 * Turns one 32-bit PowerPC instruction word into assembler text appended to a caller-supplied
 * StringBuilder, and returns false when the word is not recognized. DisassembleInstruction first
 * cuts out every field it may need. It uses ExtractBitsPPC for fields given in PowerPC bit order
 * (bit 0 most significant) and plain shift pairs for the wider immediates and extended opcodes,
 * then switches on the six-bit primary opcode. Opcodes 4, 19, 31, 59 and 63 dispatch a second time
 * on an extended opcode; 31 and 63 run two switches in a row and report an illegal instruction
 * only when neither matched. The class holds no state, so calls are independent, but the
 * StringBuilder is only appended to, never cleared, and error text is appended even when false is
 * returned. The instruction address matters only for relative branch targets.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodePPC
{
    /// <summary>
    /// Abstract base class for a disassembler of PowerPC assembler instructions.
    /// </summary>
    /// <remarks>
    /// This class does not depend on any application specific, tool specific, or operation system specific technologies.<br/>
    /// It is mainly based on the PowerPC assembler instruction groups an as defined in the manual PowerPC Microprocessor 
    /// Family: The Programming Environments for 32-Bit Microprocessors, Rev. 1.<br/>Fourth Edition, 9/2000
    /// </remarks>
    public abstract class PPCDisassembler
    {
        #region Esxtracting Bits
        /// <summary>
        /// Reads a field given in PowerPC bit numbering, where bit 0 is the most significant, by
        /// turning it into the position 32 - (start + length) passed to BitHelper.GetBits: bits 0-5
        /// become position 26 with length 6, and bit 31 becomes position 0. The result is cast to
        /// byte, so a field longer than eight bits would lose its upper bits; every call in this
        /// file asks for at most eight.
        /// </summary>
        private static byte ExtractBitsPPC(uint uiInstruction, int nBitNrStart, int nBitLength)
        {
            // Further examples: bit 30 alone gives position 32 - 31 = 1 with length 1, and bits
            // 12-19 give position 12 with length 8.
            return (byte)BitHelper.GetBits(uiInstruction, (32 - (nBitNrStart + nBitLength)), nBitLength);
        }
        /// <summary>
        /// Maps a condition-register bit index 0 to 3 onto LT, GT, EQ and SO. Any other value
        /// matches no case and leaves st as the caller set it, which is why st is passed by ref
        /// rather than returned. The caller passes a three-bit field, so values 4 to 7 leave the
        /// string empty.
        /// </summary>
        private static void GetCondition(byte by, ref string st)
        {
            switch (by)
            {
                case 0x00:
                    st = "LT";
                    break;
                case 0x01:
                    st = "GT";
                    break;
                case 0x02:
                    st = "EQ";
                    break;
                case 0x03:
                    st = "SO";
                    break;
            }
        }
        #endregion

        #region Disassembling
        /// <summary>
        /// Decodes a 32 bit PowerPC instruction and generates the assembler (mnemonique) form. 
        /// </summary>
        /// <param name="uiInstruction">The 32 bit PowerPC instruction</param>
        /// <param name="uiInstructionAddress">The instruction's address.</param>
        /// <param name="sb">A stringbuilder for the disassembled instruction.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        /// <remarks>
        /// This version decodes
        /// <list type="bullet">
        /// <item><description>Branch Processor (Group 6.7.2),</description></item>
        /// <item><description>Fixed Point Processor (Group 6.7.3) and</description></item>
        /// <item><description>Floating Point Processor (Group 6.7.4) instructions.</description></item>
        /// </list> 
        /// </remarks>
        public static bool DisassembleInstruction(uint uiInstruction, uint uiInstructionAddress, StringBuilder sb)
        {
            // Extract fields.
            byte by__primary_opcode     = ExtractBitsPPC(uiInstruction, 0, 6);  // 6.2 Definition of Fields and Field Codes
            // Bits 6-10: the first register operand (target or source) in most formats, and the BO
            // or TO number in branch and trap forms.
            byte by__secondary_opcode1  = ExtractBitsPPC(uiInstruction, 6, 5);
            // Bits 16-20, usually the rB or frB register. Do not confuse it with
            // us__secondary_opcode2 below, which is the ten-bit extended opcode at bits 21-30 and
            // is what the switches in opcodes 19, 31 and 63 test.
            byte by__secondary_opcode2  = ExtractBitsPPC(uiInstruction, 16, 5);
            // Bits 21-25: frC in the floating multiply-add forms and the mask start in the rotate
            // forms.
            byte by__secondary_opcode3  = ExtractBitsPPC(uiInstruction, 21, 5);
            // Bits 26-30: the mask end in the rotate forms and the five-bit extended opcode that
            // selects the case in opcodes 59 and 63.
            byte by__secondary_opcode4  = ExtractBitsPPC(uiInstruction, 26, 5);
            // Bits 6-8 and 11-13: three-bit condition-register field numbers, 0 to 7, printed by
            // mcrf, cmp, fcmpu and similar forms.
            byte by__cr_field1          = ExtractBitsPPC(uiInstruction, 6, 3);
            byte by__cr_field2          = ExtractBitsPPC(uiInstruction, 11, 3);
            string st__cr_field1 = string.Empty;
            GetCondition(by__cr_field1, ref st__cr_field1);
            // Bits 11-15: printed as the second register (rA or frA) in most forms, and as the BI
            // condition bit in conditional branches.
            byte by__crm = ExtractBitsPPC(uiInstruction, 11, 5);
            // Shifting the uint left and then right by 16 clears the upper half and keeps the low
            // 16 bits, the immediate or displacement; for 0x3860FFFF this gives 0xFFFF.
            ushort us__uimm = (ushort)((uiInstruction << 16) >> 16);
            // Keeps bits 16-29, the 14-bit branch displacement without AA and LK. After the left
            // shift the low half sits on top, and the right shift by 18 also drops those two low
            // bits; a low half of 0xFFF8 yields 0x3FFE.
            ushort us__uimm14 = (ushort)((uiInstruction << 16) >> 18);
            // Ten-bit extended opcode at bits 21-30. The left shift drops everything above bit 21,
            // and the right shift by 22 also discards bit 31, so record and non-record forms share
            // one value. For 0x7C6802A6 the low eleven bits are 0x2A6 and the result is 339.
            ushort us__secondary_opcode2 = (ushort)((uiInstruction << 21) >> 22);
            // Same window but keeping bit 31, which gives the eleven-bit value the opcode 4 switch
            // needs, e.g. 0x217 for evor.
            ushort us__secondary_opcode3 = (ushort)((uiInstruction << 21) >> 21);
            // Reinterprets the 16-bit immediate as signed: 0xFFFF becomes -1 and 0x8000 becomes
            // -32768, while 0x7FFF stays 32767.
            short s__simm = (short)us__uimm;
            // Bit 30 (AA) and bit 31 (LK). Outside the branches, bit 31 is the record bit, which
            // is why later cases reuse bLK to decide on a trailing dot.
            bool bAA = (ExtractBitsPPC(uiInstruction, 30, 1) == 1);
            bool bLK = (ExtractBitsPPC(uiInstruction, 31, 1) == 1);
            string stConditionSuffix = string.Empty;
            // The suffix is built with 'l' before 'a', so a word with both bits set prints as bla
            // or bcla; only the branch cases print this suffix.
            if (bLK) stConditionSuffix += 'l';          //Link bit for branching (bit 31 of instruction)
            if (bAA) stConditionSuffix += 'a';          //Address bit for for branching (bit 30 of instruction)

            // Each section appends its text and breaks to the final return true. A section that
            // cannot name the word appends an error text and returns false directly, except the
            // opcode 19 default, which breaks.
            switch (by__primary_opcode)
            {
                //*********************************************************************
                // Vector Unit Instructions (6.11.1 Vector Unit Instructions Grouped 
                // by Functions (Grouped by Functions)
                //*********************************************************************

                case 0x04:  //B4.1 Vector Unit Instructions by Opcode Numeric Order (by primary opcode)

                    // Condition-register operand for the vector compare and test forms, built from
                    // the three-bit field at bits 6-8; field 5 gives cr5. It is built before the
                    // inner switch even when the chosen case does not use it.
                    string cr = "cr" + by__cr_field1.ToString();

                    // Keyed on the eleven-bit value at bits 21-31. The mnemonics in the cases
                    // follow the values: 0x280-0x29E carry the evfs prefix, 0x2C0-0x2DE efs,
                    // 0x2E0-0x2FE efd, and 0x300-0x321 are the load and store forms. A value
                    // outside the listed cases is reported as not disassembled.
                    switch (us__secondary_opcode3)
                    {
                        case 0x217: //evor
                            // Three-operand arithmetic forms print the register numbers at bits
                            // 6-10, 11-15 and 16-20 in that order, with an upper-case R prefix
                            // unlike the r used by the other opcodes.
                            sb.AppendFormat("evor\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x284: //evfsabs
                            // One-source forms such as the absolute-value and negate cases take
                            // their source from bits 11-15.
                            sb.AppendFormat("evfsabs\tR{0:D}, R{1:D}", by__secondary_opcode1, by__crm);
                            break;
                        case 0x2e4: //efdabs
                            sb.AppendFormat("efdabs\tR{0:D}, R{1:D}", by__secondary_opcode1, by__crm);
                            break;
                        case 0x2c4: //efsabs
                            sb.AppendFormat("efsabs\tR{0:D}, R{1:D}", by__secondary_opcode1, by__crm);
                            break;
                        case 0x280: //evfsadd
                            sb.AppendFormat("evfsadd\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2e0: //efdadd
                            sb.AppendFormat("efdadd\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2c0: //efsadd
                            sb.AppendFormat("efsadd\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x293: //evfscfsf
                            // Conversion forms take their source from bits 16-20 instead and leave
                            // bits 11-15 unprinted.
                            sb.AppendFormat("evfscfsf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2f3: //efdcfsf
                            sb.AppendFormat("efdcfsf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2d3: //efscfsf
                            sb.AppendFormat("efscfsf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2ef: //efdcfs
                            sb.AppendFormat("efdcfs\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x291: //evfscfsi
                            sb.AppendFormat("evfscfsi\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2f1: //efdcfsi
                            sb.AppendFormat("efdcfsi\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2d1: //efscfsi
                            sb.AppendFormat("efscfsi\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x292: //evfscfuf
                            sb.AppendFormat("evfscfuf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2f2: //efdcfuf
                            sb.AppendFormat("efdcfuf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2d2: //efscfuf
                            sb.AppendFormat("efscfuf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x290: //evfscfui
                            sb.AppendFormat("evfscfui\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2f0: //efdcfui
                            sb.AppendFormat("efdcfui\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2d0: //efscfui
                            sb.AppendFormat("efscfui\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x28e: //evfscmpeq
                            // Compare and test forms name the target condition field as crN rather
                            // than a register, followed by the registers at bits 11-15 and 16-20.
                            sb.AppendFormat("evfscmpeq\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2ee: //efdcmpeq
                            sb.AppendFormat("efdcmpeq\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2ce: //efscmpeq
                            sb.AppendFormat("efscmpeq\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x28c: //evfscmpgt
                            sb.AppendFormat("evfscmpgt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2ec: //efdcmpgt
                            sb.AppendFormat("efdcmpgt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2cc: //efscmpgt
                            sb.AppendFormat("efscmpgt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x28d: //evfscmplt
                            sb.AppendFormat("evfscmplt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2ed: //efdcmplt
                            sb.AppendFormat("efdcmplt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2cd: //efscmplt
                            sb.AppendFormat("efscmplt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x297: //evfsctsf
                            sb.AppendFormat("evfsctsf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2f7: //efdctsf
                            sb.AppendFormat("efdctsf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2d7: //efsctsf
                            sb.AppendFormat("efsctsf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x295: //evfsctsi
                            sb.AppendFormat("evfsctsi\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2f5: //efdctsi
                            sb.AppendFormat("efdctsi\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2d5: //efsctsi
                            sb.AppendFormat("efsctsi\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x29a: //evfsctsiz
                            sb.AppendFormat("evfsctsiz\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2fa: //efdctsiz
                            sb.AppendFormat("efdctsiz\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2da: //efsctsiz
                            sb.AppendFormat("efsctsiz\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x296: //evfsctuf
                            sb.AppendFormat("evfsctuf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2f6: //efdctuf
                            sb.AppendFormat("efdctuf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2d6: //efsctuf
                            sb.AppendFormat("efsctuf\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x294: //evfsctui
                            sb.AppendFormat("evfsctui\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2f4: //efdctui
                            sb.AppendFormat("efdctui\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2d4: //efsctui
                            sb.AppendFormat("efsctui\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x298: //evfsctuiz
                            sb.AppendFormat("evfsctuiz\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2f8: //efdctuiz
                            sb.AppendFormat("efdctuiz\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x2d8: //efsctuiz
                            sb.AppendFormat("efsctuiz\tR{0:D}, R{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 0x289: //evfsdiv
                            sb.AppendFormat("evfsdiv\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2e9: //efddiv
                            sb.AppendFormat("efddiv\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2c9: //efsdiv
                            sb.AppendFormat("efsdiv\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x288: //evfsmul
                            sb.AppendFormat("evfsmul\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2e8: //efdmul
                            sb.AppendFormat("efdmul\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2c8: //efsmul
                            sb.AppendFormat("efsmul\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x285: //evfsnabs
                            sb.AppendFormat("evfsnabs\tR{0:D}, R{1:D}", by__secondary_opcode1, by__crm);
                            break;
                        case 0x2e5: //efnabs
                            sb.AppendFormat("efnabs\tR{0:D}, R{1:D}", by__secondary_opcode1, by__crm);
                            break;
                        case 0x2c5: //efsnabs
                            sb.AppendFormat("efsnabs\tR{0:D}, R{1:D}", by__secondary_opcode1, by__crm);
                            break;
                        case 0x286: //evfsneg
                            sb.AppendFormat("evfsneg\tR{0:D}, R{1:D}", by__secondary_opcode1, by__crm);
                            break;
                        case 0x2e6: //efdneg
                            sb.AppendFormat("efdneg\tR{0:D}, R{1:D}", by__secondary_opcode1, by__crm);
                            break;
                        case 0x2c6: //efsnet
                            sb.AppendFormat("efsnet\tR{0:D}, R{1:D}", by__secondary_opcode1, by__crm);
                            break;
                        case 0x281: //evfssub
                            sb.AppendFormat("evfssub\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2e1: //efdsub
                            sb.AppendFormat("efdsub\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2c1: //efssub
                            sb.AppendFormat("efssub\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x29e: //evfststeq
                            sb.AppendFormat("evfststeq\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2fe: //efdtsteq
                            sb.AppendFormat("efdtsteq\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2de: //efststeq
                            sb.AppendFormat("efststeq\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x29c: //evfststgt
                            sb.AppendFormat("evfststgt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2fc: //efdtstgt
                            sb.AppendFormat("efdtstgt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2dc: //efststgt
                            sb.AppendFormat("efststgt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x29d: //evfststlt
                            sb.AppendFormat("evfststlt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2fd: //efdtstlt
                            sb.AppendFormat("efdtstlt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x2dd: //efststlt
                            sb.AppendFormat("efststlt\t{0}, R{1:D}, R{2:D}", cr, by__crm, by__secondary_opcode2);
                            break;
                        case 0x301: //evldd - SPE APU Vector Load/SaveInstructions
                            // The displacement is the five-bit field at bits 16-20 multiplied by
                            // eight through the left shift by 3, so a field of 3 prints as 0x18.
                            // The base register printed in parentheses comes from bits 11-15.
                            sb.AppendFormat("evldd\tR{0:D}, 0x{1:X}(R{2:D})", by__secondary_opcode1, (by__secondary_opcode2 << 3), by__crm);
                            break;
                        case 0x300: //evlddx
                            // Indexed form: the same three register fields as the arithmetic
                            // cases, with no scaling.
                            sb.AppendFormat("evlddx\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 0x321: //evstdd
                            // Store counterpart of evldd with the same scaled displacement.
                            sb.AppendFormat("evstdd\tR{0:D}, 0x{1:X}(R{2:D})", by__secondary_opcode1, (by__secondary_opcode2 << 3), by__crm);
                            break;
                        case 0x320: //evstddx
                            sb.AppendFormat("evstddx\tR{0:D}, R{1:D}, R{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        default:
                            // The message stays in the StringBuilder even though false is
                            // returned.
                            sb.AppendFormat("ERROR: vector unit instruction not disassembled ???");
                            return false;
                    }
                    break;

                //*********************************************************************
                // Branch Processor Instructions (6.7.2)
                //*********************************************************************

                case 18:    //b,bl,ba,bla (6.7.2.1)
                    // Sign-extends the 24-bit LI field and multiplies it by four in one
                    // expression. Shifting right by 2 drops AA and LK, shifting left by 8 pushes
                    // the opcode out of the uint, and the arithmetic right shift by 6 on the int
                    // copies LI's top bit back down, leaving the two low bits zero. For
                    // 0x4BFFFFF0, 0x12FFFFFC becomes 0xFFFFFC00, read as -1024, and -1024 >> 6 is
                    // -16.
                    Int64 il__li = ((int)((uiInstruction >> 2) << 8)) >> 6;    // Sing Extend and premultipliy by 4
                    uint  ui__branchTarget;
                    if (!bAA)
                    {
                        // Relative target: the 64-bit sum is cast back to uint, so it wraps below
                        // zero or past 32 bits. An offset of -16 at address 0x1000 gives 0xFF0.
                        ui__branchTarget = (uint)((long)uiInstructionAddress + il__li);
                    }
                    else
                    {
                        // Absolute target: the offset alone, so a negative offset wraps to the top
                        // of the address range; -16 prints as 0xFFFFFFF0.
                        ui__branchTarget = (uint)il__li;
                    }
                    // The suffix from AA and LK turns b into bl, ba or bla, and the target is
                    // printed in hexadecimal.
                    sb.AppendFormat("b{0}\t0x{1:X}", stConditionSuffix, ui__branchTarget);
                    break;

                case 17:    //sc
                    // No operand fields are printed for this opcode.
                    sb.Append("sc");
                    break;

                case 16:    //bc, bcl, bca, bcla (6.7.2.2)
                    // Shifting the 14-bit BD left by 2 restores a 16-bit byte offset whose top bit
                    // is BD's sign bit, and the cast to short sign-extends it. So 0x3FFE becomes
                    // 0xFFF8, which is -8, while 0x0004 becomes 16.
                    short si__bd = (short)(us__uimm14 << 2);        // Sing Extend and premultipliy by 4
                    uint ui__branch_target_address;
                    if (!bAA)
                    {
                        // Relative and absolute targets follow the same rules as the unconditional
                        // branch, wrapping through the casts.
                        ui__branch_target_address = (uint)((long)uiInstructionAddress + si__bd);
                    }
                    else
                    {
                        ui__branch_target_address = (uint)si__bd;
                    }
                    // Prints the BO field (bits 6-10) and the BI field (bits 11-15) as hexadecimal
                    // numbers before the target address.
                    sb.AppendFormat("bc{0}\t0x{1:X}, 0x{2:X}, 0x{3:X}", stConditionSuffix, by__secondary_opcode1, by__crm, ui__branch_target_address);
                    break;

                case 19:    //branch to link register
                    // Keyed on the ten-bit extended opcode at bits 21-30. Bit 31 is left out, so
                    // the linking and non-linking forms reach the same case and differ only in the
                    // suffix.
                    switch (us__secondary_opcode2)
                    {
                        case 528:   // bcctr, bcctrl (6.7.2.4)
                            // Here bit 30 is the lowest bit of the extended opcode, and both 528
                            // and 16 are even. So any word reaching these two cases has AA clear,
                            // and the suffix is empty or l.
                            sb.AppendFormat("bcctr{0}\t{1:D}, {2:D}", stConditionSuffix, by__secondary_opcode1, by__crm);
                            break;
                        case 16:    // bclr, bclrl (6.7.2.3)
                            // Same layout as bcctr: BO from bits 6-10 and BI from bits 11-15 as
                            // plain decimals; no target address is computed for these two forms.
                            sb.AppendFormat("bclr{0}\t{1:D}, {2:D}", stConditionSuffix, by__secondary_opcode1, by__crm);
                            break;
                        case 0:     // mcrf (6.7.2.8)
                            // Prints the two three-bit condition fields at bits 6-8 and 11-13.
                            sb.AppendFormat("mcrf\t{0:D}, {1:D}", by__cr_field1, by__cr_field2);
                            break;
                        case 33:    // crnor (6.7.2.7)
                            // Condition-bit operations print the three-bit fields at bits 6-8 and
                            // 11-13, followed by the five-bit field at bits 16-20, as decimals
                            // without prefixes.
                            sb.AppendFormat("crnor\t{0:D}, {1:D}, {2:D}", by__cr_field1, by__cr_field2, by__secondary_opcode2);
                            break;
                        case 129:   // crandc (6.7.2.7)
                            sb.AppendFormat("crandc\t{0:D}, {1:D}, {2:D}", by__cr_field1, by__cr_field2, by__secondary_opcode2);
                            break;
                        case 150:   // isync (6.7.2.8)
                            // isync, like rfi below, has no printed operands.
                            sb.Append("isync");
                            break;
                        case 193:   // crxor (6.7.2.7)
                            sb.AppendFormat("crxor\t{0:D}, {1:D}, {2:D}", by__cr_field1, by__cr_field2, by__secondary_opcode2);
                            break;
                        case 225:   // crnand (6.7.2.7)
                            sb.AppendFormat("crnand\t{0:D}, {1:D}, {2:D}", by__cr_field1, by__cr_field2, by__secondary_opcode2);
                            break;
                        case 257:   // crand (6.7.2.7)
                            sb.AppendFormat("crand\t{0:D}, {1:D}, {2:D}", by__cr_field1, by__cr_field2, by__secondary_opcode2);
                            break;
                        case 289:   // creqv (6.7.2.7)
                            sb.AppendFormat("creqv\t{0:D}, {1:D}, {2:D}", by__cr_field1, by__cr_field2, by__secondary_opcode2);
                            break;
                        case 417:   // crorc (6.7.2.7)
                            sb.AppendFormat("crorc\t{0:D}, {1:D}, {2:D}", by__cr_field1, by__cr_field2, by__secondary_opcode2);
                            break;
                        case 449:   // cror (6.7.2.7)
                            sb.AppendFormat("cror\t{0:D}, {1:D}, {2:D}", by__cr_field1, by__cr_field2, by__secondary_opcode2);
                            break;
                        case 50:    // rfi (6.7.2.8)
                            sb.Append("rfi");
                            break;
                        default:
                            // Unlike the other defaults, this one breaks rather than returning
                            // false, so the method goes on to return true with this text in the
                            // builder.
                            sb.Append("Illegal Instruction");
                            break;
                    }
                    break;

                //*********************************************************************
                // Fixed Point Processor Load/Store & Floating Point Unit Instructions (6.7.3.3/4)
                //*********************************************************************

                case 20:    // rlwimi (6.7.3.4)
                    // For the rotate forms bit 31 is the record bit, so a set bLK adds the
                    // trailing dot. Operands print as the register at bits 11-15, the register at
                    // bits 6-10, then the shift at 16-20 and the mask start and end at 21-25 and
                    // 26-30.
                    if (bLK)
                    {
                        sb.AppendFormat("rlwimi.\tr{0:D}, r{1:D}, {2:D}, {3:D}, {4:D}", by__crm, by__secondary_opcode1, 
                            by__secondary_opcode2, by__secondary_opcode3, by__secondary_opcode4);
                    }
                    else
                    {
                        sb.AppendFormat("rlwimi\tr{0:D}, r{1:D}, {2:D}, {3:D}, {4:D}", by__crm, by__secondary_opcode1,
                            by__secondary_opcode2, by__secondary_opcode3, by__secondary_opcode4);
                    }
                    break;

                case 21:    // rlwinm (6.7.3.4)
                    // Same rule as rlwimi: a set bit 31 appends the dot, and the same five fields
                    // are printed in the same order.
                    if (bLK)
                    {
                        sb.AppendFormat("rlwinm.\tr{0:D}, r{1:D}, {2:D}, {3:D}, {4:D}", by__crm, by__secondary_opcode1,
                            by__secondary_opcode2, by__secondary_opcode3, by__secondary_opcode4);
                    }
                    else
                    {
                        sb.AppendFormat("rlwinm\tr{0:D}, r{1:D}, {2:D}, {3:D}, {4:D}", by__crm, by__secondary_opcode1,
                            by__secondary_opcode2, by__secondary_opcode3, by__secondary_opcode4);
                    }
                    break;

                case 23:    // rlwnm (6.7.3.4)
                    if (bLK)
                    {
                        sb.AppendFormat("rlwnm.\tr{0:D}, r{1:D}, {2:D}, {3:D}, {4:D}", by__crm, by__secondary_opcode1,
                            by__secondary_opcode2, by__secondary_opcode3, by__secondary_opcode4);
                    }
                    else
                    {
                        sb.AppendFormat("rlwnm\tr{0:D}, r{1:D}, {2:D}, {3:D}, {4:D}", by__crm, by__secondary_opcode1,
                            by__secondary_opcode2, by__secondary_opcode3, by__secondary_opcode4);
                    }
                    break;

                case 24:    // nop, ori (6.7.3.4)
                    // Only the all-zero operand word, 0x60000000, prints as nop. Any nonzero
                    // register or immediate, such as 0x60000001, falls through and prints as ori
                    // r0, r0, 0x1.
                    if (by__crm == 0 && by__secondary_opcode1 == 0 && us__uimm == 0)
                    {
                        sb.Append("nop");
                    }
                    else
                    {
                        // The logical immediate forms put the destination at bits 11-15, which is
                        // why by__crm is printed first.
                        sb.AppendFormat("ori\tr{0:D}, r{1:D}, 0x{2:X}", by__crm, by__secondary_opcode1, us__uimm);
                    }
                    break;

                case 25:    // oris (6.7.3.4)
                    // The logical immediate forms print the 16-bit immediate unsigned in
                    // hexadecimal and ignore bit 31, since the immediate occupies it.
                    sb.AppendFormat("oris\tr{0:D}, r{1:D}, 0x{2:X}", by__crm, by__secondary_opcode1, us__uimm);
                    break;

                case 26:    // xori (6.7.3.4)
                    sb.AppendFormat("xori\tr{0:D}, r{1:D}, 0x{2:X}", by__crm, by__secondary_opcode1, us__uimm);
                    break;

                case 27:    // xoris (6.7.3.4)
                    sb.AppendFormat("xoris\tr{0:D}, r{1:D}, 0x{2:X}", by__crm, by__secondary_opcode1, us__uimm);
                    break;

                case 28:    // andi. (6.7.3.4)
                    // andi. and andis. always carry the dot in their mnemonic, whatever the value
                    // of bit 31.
                    sb.AppendFormat("andi.\tr{0:D}, r{1:D}, 0x{2:X}", by__crm, by__secondary_opcode1, us__uimm);
                    break;

                case 29:    // andis. (6.7.3.4)
                    sb.AppendFormat("andis.\tr{0:D}, r{1:D}, 0x{2:X}", by__crm, by__secondary_opcode1, us__uimm);
                    break;

                case 31:

                    //*********************************************************************
                    // OEA: Integer Instructions (6.7.3.3.2)
                    //*********************************************************************

                    ushort us__secondary_opcode4 = (ushort)((uiInstruction << 22) >> 23);
                    // us__secondary_opcode4 just above holds bits 22-30, a nine-bit extended
                    // opcode that leaves out the OE bit at 21, so add and addo land on the same
                    // case. Bit 31 supplies the record dot here.
                    bool pelviTix = bLK;
                    string stRC = string.Empty;
                    if (pelviTix) stRC = ".";
                    // The OE bit at 21 adds an o before any dot. For 0x7C632214 the nine-bit value
                    // is 266 and the text is add r3, r3, r4; setting bit 21 (0x7C632614) still
                    // yields 266 but prints addo.
                    bool bOE = (ExtractBitsPPC(uiInstruction, 21, 1) == 1);
                    string stOE = string.Empty;
                    if (bOE) stOE = "o";

                    // Records that the first switch found no match. The second switch's default
                    // checks it, so a word is called illegal only when both switches fail.
                    bool bIllegalInstruction = false;
                    switch (us__secondary_opcode4)
                    {
                        case 266:   // add[o], add[o]. (6.7.3.3.2)
                            // Arithmetic forms print the destination at bits 6-10, then the
                            // sources at 11-15 and 16-20, with the o placed before the dot, as in
                            // addo.
                            sb.AppendFormat("add{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 10:    // addc[o], addc[o]. (6.7.3.3.3)
                            sb.AppendFormat("addc{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 138:   // adde[o], adde[o]. (6.7.3.3.3)
                            sb.AppendFormat("adde{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 234:   // addme[o], addme[o]. (6.7.3.3.3)
                            sb.AppendFormat("addme{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 202:   // addze[o], addze[o]. (6.7.3.3.3)
                            sb.AppendFormat("addze{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 75:    // mulhw, mulhw. (6.7.3.3.4)
                            // mulhw and mulhwu take only the dot; bit 21 is not read as OE for
                            // them.
                            sb.AppendFormat("mulhw{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 11:    // mulhwu, mulhwu. (6.7.3.3.4)
                            sb.AppendFormat("mulhwu{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 235:   // mullw[o], mullw[o]. (6.7.3.3.4)
                            sb.AppendFormat("mullw{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 104:   // neg[o], neg[o]. (6.7.3.3.5)
                            sb.AppendFormat("neg{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 40:    // subf[o], subf[o]. (6.7.3.3.2)
                            sb.AppendFormat("subf{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 8:     // subfc[o], subfc[o]. (6.7.3.3.3)
                            sb.AppendFormat("subfc{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 136:   // subfe[o], subfe[o]. (6.7.3.3.3)
                            sb.AppendFormat("subfe{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 232:   // subfme[o], subfme[o]. (6.7.3.3.3)
                            sb.AppendFormat("subfme{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 200:   // subfze[o], subfze[o]. (6.7.3.3.3)
                            sb.AppendFormat("subfze{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 459:   // divwu[o], divwu[o]. (6.7.3.3.4)
                            sb.AppendFormat("divwu{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 491:   // divw[o], divw[o]. (6.7.3.3.4)
                            sb.AppendFormat("divw{0}{1}\tr{2:D}, r{3:D}, r{4:D}", stOE, stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        default: 
                            // No error is written yet, because the same word may still match the
                            // ten-bit switch below.
                            bIllegalInstruction = true;
                            break;
                    }

                    // Bit 31 again, printed as the second cmp operand; by__fm takes bits 12-19,
                    // the eight-bit field mask printed by mtcrf.
                    byte by__bflag = ExtractBitsPPC(uiInstruction, 31, 1);
                    byte by__fm = ExtractBitsPPC(uiInstruction, 12, 8);
                    // Reuses the variable for the ten-bit field at bits 11-20 that mfspr, mftb and
                    // mtspr print. This must stay after the first switch, which needed the
                    // nine-bit value the variable held before. For 0x7C6802A6 the low 21 bits,
                    // 0x0802A6, shifted right by 11 give 256.
                    us__secondary_opcode4 = (ushort)((uiInstruction << 11) >> 22);

                    //*********************************************************************
                    // OEA: Integer Instructions (6.7.3.3.2)
                    //      Floating-Point Instructions (6.7.4.3.2)
                    //*********************************************************************

                    switch (us__secondary_opcode2)
                    {                                
                        // The ten-bit extended opcode at bits 21-30 selects the case, and this
                        // switch runs whether or not the first one matched. No case value here
                        // equals a value of the first switch after dropping bit 21, and none of
                        // the first switch's values, with or without bit 21, appears here, so at
                        // most one mnemonic is appended for a given word. cmp prints the condition
                        // field at bits 6-8, bit 31, then the registers at bits 11-15 and 16-20.
                        case 0:     // cmp (6.7.3.3.1)
                            sb.AppendFormat("cmp \t{0:D}, {1:D}, r{2:D}, r{3:D}", by__cr_field1, by__bflag, by__crm, by__secondary_opcode2);
                            break;

                        case 32:    // cmpl (6.7.3.3.1)
                            sb.AppendFormat("cmpl\t{0:D}, {1:D}, r{2:D}, r{3:D}", by__cr_field1, by__bflag, by__crm, by__secondary_opcode2);
                            break;

                        case 4:     // tw (6.7.3.3.1)
                            // tw prints the trap-condition field at bits 6-10 as a plain number
                            // ahead of the two registers.
                            sb.AppendFormat("tw  \t{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 19:    // mfcr (6.7.3.3.17)
                            // mfcr and mfmsr print only the target register at bits 6-10.
                            sb.AppendFormat("mfcr\tr{0:D}", by__secondary_opcode1);
                            break;

                        case 20:    // lwarx (6.7.3.3.8)
                            // Indexed integer loads and stores print the data register at bits
                            // 6-10, then the two address registers at 11-15 and 16-20.
                            sb.AppendFormat("lwarx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 23:   //lwzx (6.7.3.3.1)
                            sb.AppendFormat("lwzx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 24:    // slw (6.7.3.3.7)
                            // Logical and shift forms print the register at bits 11-15 first, then
                            // bits 6-10 and 16-20, and take the dot from bit 31.
                            sb.AppendFormat("slw{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 26:    // cntlzw (6.7.3.3.5)
                            sb.AppendFormat("ctlzw{0}\tr{1:D}, r{2:D}", stRC, by__crm, by__secondary_opcode1);
                            break;

                        case 28:    // and (6.7.3.3.6)
                            sb.AppendFormat("and{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 54:    // dcbst (6.7.3.3.8)
                            // Cache-block forms print the registers at bits 11-15 and 16-20; bits
                            // 6-10 are not shown.
                            sb.AppendFormat("dcbst\tr{0:D}, r{1:D}", by__crm, by__secondary_opcode2);
                            break;

                        case 55:    // lwzux (6.7.3.3.1)
                            sb.AppendFormat("lwzux\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 60:    // andc (6.7.3.3.6)
                            sb.AppendFormat("andc{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 83:    // mfmsr (6.7.3.3.17)
                            sb.AppendFormat("mfmsr\tr{0:D}", by__secondary_opcode1);
                            break;

                        case 86:    // dcbf (6.7.3.3.8)
                            sb.AppendFormat("dcbf\tr{0:D}, r{1:D}", by__crm, by__secondary_opcode2);
                            break;

                        case 87:    //lbzx (6.7.3.3.1)
                            sb.AppendFormat("lbzx\tr{0:D}, r{1:D}, {2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 119:    //lbzux (6.7.3.3.1)
                            sb.AppendFormat("lbzux\tr{0:D}, r{1:D}, {2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 124:    // nor (6.7.3.3.6)
                            sb.AppendFormat("nor{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 144:    // mtcrf (6.7.3.3.17)
                            // The field mask comes from by__fm, bits 12-19, printed as a decimal
                            // 0-255 and followed by the source register.
                            sb.AppendFormat("mtcrf\t{0:D}, r{1:D}", by__fm, by__secondary_opcode1);
                            break;

                        case 146:    // mtmsr (6.7.3.3.17)
                            // mtmsr prints the source field at bits 6-10 as a plain number without
                            // a register prefix.
                            sb.AppendFormat("mtmsr\t{0:D}", by__secondary_opcode1);
                            break;

                        case 150:   // stwcx. (6.7.3.3.8)
                            // stwcx. always prints with the dot, whatever the value of bit 31.
                            sb.AppendFormat("stwcx.\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 151:   // stwx (6.7.3.3.1)
                            sb.AppendFormat("stwx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 183:    //stwux (6.7.3.3.1)
                            sb.AppendFormat("stwux\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 210:  // mtsr (6.7.3.3.17)
                            // mtsr prints the whole five-bit field at bits 11-15 as the segment
                            // number.
                            sb.AppendFormat("mtsr\t{0:D}, r{1:D}", by__crm, by__secondary_opcode1);
                            break;

                        case 215:   // stbx (6.7.3.3.1)
                            sb.AppendFormat("stbx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 242:   // mtsrin (6.7.3.3.17)
                            sb.AppendFormat("mtsrin\tr{0:D}, r{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 246:   // dcbtst (6.7.3.3.8)
                            sb.AppendFormat("dcbtst\tr{0:D}, r{1:D}", by__crm, by__secondary_opcode2);
                            break;

                        case 247:   // stbux (6.7.3.3.1)
                            sb.AppendFormat("stbux\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 278:   // dcbt (6.7.3.3.8)
                            sb.AppendFormat("dcbt\tr{0:D}, r{1:D}", by__crm, by__secondary_opcode2);
                            break;

                        case 279:   // lhzx (6.7.3.3.1)
                            sb.AppendFormat("lhzx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 284:   // eqv (6.7.3.3.6)
                            sb.AppendFormat("eqv{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 306:   // tlbie (6.7.3.3.14)
                            // tlbie prints only the field at bits 16-20, as a plain number.
                            sb.AppendFormat("tlbie\t{0:D}", by__secondary_opcode2);
                            break;

                        case 310:   // eciwx (6.7.3.3.8)
                            sb.AppendFormat("eciwx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 311:   // lhzux (6.7.3.3.1)
                            sb.AppendFormat("lhzux\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 316:   // xor (6.7.3.3.6)
                            sb.AppendFormat("xor{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 339:   // mfspr (6.7.3.3.16)
                            // Same field as the reassigned us__secondary_opcode4, printed as the
                            // raw ten-bit number in the order it sits in the word; 0x7C6802A6
                            // prints as mfspr r3, 256.
                            ushort us__spr = (ushort)((uiInstruction << 11) >> 22);
                            sb.AppendFormat("mfspr\tr{0:D}, {1:D}", by__secondary_opcode1, us__spr);
                            break;

                        case 343:   // lhax (6.7.3.3.11)
                            sb.AppendFormat("lhax\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 370:  // tlbia (6.7.3.3.14)
                            sb.Append("tlbia");
                            break;

                        case 371:   // mftb (6.7.3.3.16)
                            // mftb prints the same raw ten-bit field at bits 11-20, computed after
                            // the first switch.
                            sb.AppendFormat("mftb\tr{0:D}, {1:D}", by__secondary_opcode1, us__secondary_opcode4);
                            break;

                        case 375:   // lhaux (6.7.3.3.11)
                            sb.AppendFormat("lhaux\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 407:   // sthx (6.7.3.3.11)
                            sb.AppendFormat("sthx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 412:   // orc (6.7.3.3.6)
                            sb.AppendFormat("orc{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 438:   // ecowx (6.7.3.3.8)
                            sb.AppendFormat("ecowx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 439:   // sthux (6.7.3.3.11)
                            sb.AppendFormat("sthux\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 444:   // or (6.7.3.3.6)
                            // or uses the logical layout, with the register at bits 11-15 printed
                            // first.
                            sb.AppendFormat("or{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 467:   // mtspr (6.7.3.3.16)
                            // mtspr prints the raw ten-bit field first and the source register at
                            // bits 6-10 second, the reverse of mfspr.
                            sb.AppendFormat("mtspr\t{0:D}, r{1:D}", us__secondary_opcode4, by__secondary_opcode1);
                            break;

                        case 470:   // dcbi (6.7.3.3.8)
                            sb.AppendFormat("dcbi\tr{0:D}, r{1:D}", by__crm, by__secondary_opcode2);
                            break;

                        case 476:   // nand (6.7.3.3.6)
                            sb.AppendFormat("nand{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 512:   // mcrxr (6.7.3.3.18)
                            // mcrxr prints only the condition field at bits 6-8.
                            sb.AppendFormat("mcrxr\t{0:D}", by__cr_field1);
                            break;

                        case 533:   // lswx (6.7.3.3.13)
                            sb.AppendFormat("lswx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 534:   // lwbrx (6.7.3.3.1)
                            sb.AppendFormat("lwbrx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 535:   // lfsx (6.7.4.4.1)
                            // Floating load and store indexed forms print the first operand with
                            // an fr prefix and the address registers with r.
                            sb.AppendFormat("lfsx\tfr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 536:   // srw (6.7.3.3.7)
                            sb.AppendFormat("srw{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 566:   //tlbsync
                            sb.Append("tlbsync");
                            break;

                        case 567:   //lfsux
                            sb.AppendFormat("lfsux\tfr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 595:   // mfsr (6.7.3.3.17)
                            sb.AppendFormat("mfsr\tr{0:D}, {1:D}", by__secondary_opcode1, by__crm);
                            break;

                        case 597:   // lswi (6.7.3.3.13)
                            // The byte count at bits 16-20 prints as a plain number, the same way
                            // stswi prints it.
                            sb.AppendFormat("lswi\tr{0:D}, r{1:D}, {2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 598:   // sync (6.7.3.3.14)
                            sb.Append("sync");
                            break;

                        case 599:   // lfdx (6.7.4.4.1)
                            sb.AppendFormat("lfdx\tfr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 631:   // lfdux (6.7.4.4.1)
                            sb.AppendFormat("lfdux\tfr{0:D}, r{1:D}, {2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 659:   // mfsrin (6.7.3.3.17)
                            sb.AppendFormat("mfsrin\tr{0:D}, r{1:D}", by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 661:   // stswx (6.7.3.3.13)
                            sb.AppendFormat("stswx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 662:   // stwbrx (6.7.3.3.1)
                            sb.AppendFormat("stwbrx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 663:   // stfsx (6.7.4.4.1)
                            sb.AppendFormat("stfsx\tfr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 695:   // stfsux (6.7.4.4.1)
                            sb.AppendFormat("stfsux\tfr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 725:   // stswi (6.7.3.3.13)
                            sb.AppendFormat("stswi\tr{0:D}, r{1:D}, {2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 727:   // stfdx (6.7.4.4.1)
                            sb.AppendFormat("stfdx\tfr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 758:   // dcba (6.7.3.3.8)
                            sb.AppendFormat("dcba\tr{0:D}, r{1:D}", by__crm, by__secondary_opcode2);
                            break;

                        case 759:   // stfdux (6.7.4.4.1)
                            sb.AppendFormat("stfdux\tfr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 790:   // lhbrx (6.7.3.3.11)
                            sb.AppendFormat("lhbrx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 792:   // sraw (6.7.3.3.7)
                            sb.AppendFormat("sraw{0}\tr{1:D}, r{2:D}, r{3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            break;

                        case 824:   // srawi (6.7.3.3.7)
                            sb.AppendFormat("srawi{0}\tr{1:D}, r{2:D}, {3:D}", stRC, by__crm, by__secondary_opcode1, by__secondary_opcode2);
                            // srawi prints the shift amount at bits 16-20 as a plain number where
                            // sraw prints a register.
                            break;

                        case 854:   // eieio (6.7.3.3.9)
                            sb.Append("eieio");
                            break;

                        case 918:   // sthbrx (6.7.3.3.11)
                            sb.AppendFormat("sthbrx\tr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 922:   // extsh (6.7.3.3.5)
                            sb.AppendFormat("extsh{0}\tr{1:D}, r{2:D}", stRC, by__crm, by__secondary_opcode1);
                            break;

                        case 954:   // extsb (6.7.3.3.5)
                            sb.AppendFormat("extsb{0}\tr{1:D}, r{2:D}", stRC, by__crm, by__secondary_opcode1);
                            break;

                        case 982:   // icbi (6.7.3.3.8)
                            sb.AppendFormat("icbi\tr{0:D}, r{1:D}", by__crm, by__secondary_opcode2);
                            break;

                        case 983:   // stfiwx (6.7.4.4.2)
                            sb.AppendFormat("stfiwx\tfr{0:D}, r{1:D}, r{2:D}", by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;

                        case 1014:  // dcbz (6.7.3.3.8)
                            sb.AppendFormat("dcbz\tr{0:D}, r{1:D}", by__crm, by__secondary_opcode2);
                            break;

                        default:
                            // Reached when no case here matches. A word already named by the first
                            // switch breaks, and the method returns true; otherwise the error text
                            // is appended and false is returned.
                            if (bIllegalInstruction)
                            {
                                sb.Append("Illegal Instruction");
                                return false;
                            }
                            break;
                    }
                    break;

                //*********************************************************************
                // OEA: Integer Instructions (6.7.3.3.2)
                //*********************************************************************

                case 3:     // twi
                    // Immediate forms print the signed 16-bit value in decimal after a #, so a low
                    // half of 0xFFF0 prints as #-16. twi prints its condition field at bits 6-10
                    // in hexadecimal.
                    sb.AppendFormat("twi \t0x{0:X}, R{1:D}, #{2:D}", by__secondary_opcode1, by__crm, s__simm);
                    break;

                case 7:     // mulli (6.7.3.3.4)
                    // mulli and subfic print the signed immediate, so a low half of 0xFFFF shows
                    // as #-1.
                    sb.AppendFormat("mulli\tr{0:D}, r{1:D}, #{2:D}", by__secondary_opcode1, by__crm, s__simm);
                    break;

                case 8:     // subfic (6.7.3.3.3)
                    sb.AppendFormat("subfic\tr{0:D}, r{1:D}, #{2:D}", by__secondary_opcode1, by__crm, s__simm);
                    break;

                case 10:    // cmpli (6.7.3.3.1)
                    // cmpli prints the immediate unsigned, so 0xFFFF shows as #65535 where cmpi
                    // shows #-1. The first operand is the whole five-bit field at bits 6-10, not
                    // only the three-bit condition field.
                    sb.AppendFormat("cmpli\t{0:D}, r{1:D}, #{2:D}", by__secondary_opcode1, by__crm, us__uimm);
                    break;

                case 11:    // cmpi (6.7.3.3.1)
                    sb.AppendFormat("cmpi\t{0:D}, r{1:D}, #{2:D}", by__secondary_opcode1, by__crm, s__simm);
                    break;

                case 12:    // addic (6.7.3.3.3)
                    sb.AppendFormat("addic\tr{0:D}, r{1:D}, #{2:D}", by__secondary_opcode1, by__crm, s__simm);
                    break;

                case 13:    // addic. (6.7.3.3.3)
                    // addic. gets its dot from its opcode, not from bit 31.
                    sb.AppendFormat("addic.\tr{0:D}, r{1:D}, #{2:D}", by__secondary_opcode1, by__crm, s__simm);
                    break;

                case 14:    // addi (6.7.3.3.2)
                    sb.AppendFormat("addi\tr{0:D}, r{1:D}, #{2:D}", by__secondary_opcode1, by__crm, s__simm);
                    break;

                case 15:    // addis (6.7.3.3.2)
                    // addis prints the immediate as it is stored in the word, signed and
                    // unshifted.
                    sb.AppendFormat("addis\tr{0:D}, r{1:D}, #{2:D}", by__secondary_opcode1, by__crm, s__simm);
                    break;

                case 32:    // lwz (6.7.3.3.1)
                    // D-form loads and stores print a signed decimal displacement before the base
                    // register in parentheses; 0x8061FFF8 prints as lwz r3, -8(r1).
                    sb.AppendFormat("lwz \tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 33:    // lwzu (6.7.3.3.1)
                    // Update forms use the same layout as the plain ones; the cast to short turns
                    // 0xFFFC into -4.
                    sb.AppendFormat("lwzu\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 34:    // lbz (6.7.3.3.1)
                    sb.AppendFormat("lbz \tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 35:    // lbzu (6.7.3.3.1)
                    sb.AppendFormat("lbzu\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 36:    // stw (6.7.3.3.1)
                    sb.AppendFormat("stw \tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 37:    // stwu (6.7.3.3.1)
                    sb.AppendFormat("stwu\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 38:    // stb (6.7.3.3.1)
                    sb.AppendFormat("stb \tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 39:    // stbu (6.7.3.3.1)
                    sb.AppendFormat("stbu\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 40:    // lhz (6.7.3.3.1)
                    sb.AppendFormat("lhz \tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 41:    // lhzu (6.7.3.3.1)
                    sb.AppendFormat("lhzu\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 42:    // lha (6.7.3.3.10)
                    sb.AppendFormat("lha\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 43:    // lhau (6.7.3.3.10)
                    sb.AppendFormat("lhau\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 44:    // sth (6.7.3.3.10)
                    sb.AppendFormat("sth\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 45:    // sthu (6.7.3.3.11)
                    sb.AppendFormat("sthu\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 46:    // lmw (6.7.3.3.12)
                    // lmw and stmw use the same D-form layout as the single loads and stores.
                    sb.AppendFormat("lmw\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 47:    // stmw (6.7.3.3.12)
                    sb.AppendFormat("stmw\tr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                //*********************************************************************
                // FEA: Floating-Point Instructions (6.7.4.3.1)
                //*********************************************************************

                case 48:    // lfs (6.7.4.4.1)
                    // Floating-point D-form loads and stores differ only in the fr prefix on the
                    // register at bits 6-10; the base is still an integer register.
                    sb.AppendFormat("lfs\tfr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 49:    // lfsu (6.7.4.4.1)
                    sb.AppendFormat("lfsu\tfr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 50:    // lfd (6.7.4.4.1)
                    sb.AppendFormat("lfd \tfr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 51:    // lfdu (6.7.4.4.1)
                    sb.AppendFormat("lfdu\tfr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 52:    // stfs (6.7.4.4.1)
                    sb.AppendFormat("stfs\tfr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 53:    // stfsu (6.7.4.4.1)
                    sb.AppendFormat("stfsu\tfr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 54:    // stfd (6.7.4.4.1)
                    sb.AppendFormat("stfd\tfr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 55:    // stfdu (6.7.4.4.1)
                    sb.AppendFormat("stfdu\tfr{0:D}, {1:D}(r{2:D})", by__secondary_opcode1, (short)us__uimm, by__crm);
                    break;

                case 59:
                    // stRC was declared in the opcode 31 section, and C# switch sections share one
                    // scope, so its initializer never runs on this path; it must be assigned here
                    // before use. Bit 31 decides the dot.
                    stRC = string.Empty;
                    if (bLK) stRC = ".";
                    // Single-precision arithmetic is keyed on the five-bit extended opcode at bits
                    // 26-30.
                    switch (by__secondary_opcode4)
                    {
                        case 18:    // fdivs[.] (6.7.4.5.1)
                            sb.AppendFormat("fdivs{0}\tfr{1:D}, fr{2:D}, fr{3:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 20:    // fsubs[.] (6.7.4.5.1)
                            sb.AppendFormat("fsubs{0}\tfr{1:D}, fr{2:D}, fr{3:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 21:    // fadds[.] (6.7.4.5.1)
                            sb.AppendFormat("fadds{0}\tfr{1:D}, fr{2:D}, fr{3:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 22:    // fsqrts[.] (6.7.4.5.2)
                            // One-source forms print the target at bits 6-10 and the source at
                            // bits 16-20.
                            sb.AppendFormat("fsqrts{0}\tfr{1:D}, fr{2:D}", stRC, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 24:    // fres[.] (6.7.4.5.2)
                            sb.AppendFormat("fres{0}\tfr{1:D}, fr{2:D}", stRC, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 25:    // fmuls[.] (6.7.4.5.3)
                            // The multiplies take their second source from bits 21-25, not from
                            // 16-20.
                            sb.AppendFormat("fmuls{0}\tfr{1:D}, fr{2:D}, fr{3:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode3);
                            break;
                        case 28:    // fmsubs[.] (6.7.4.5.4)
                            // The multiply-add forms print four registers in the order bits 6-10,
                            // 11-15, 21-25, 16-20.
                            sb.AppendFormat("fmsubs{0}\tfr{1:D}, fr{2:D}, fr{3:D}, fr{4:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode3, by__secondary_opcode2);
                            break;
                        case 29:    // fmadds[.] (6.7.4.5.4)
                            sb.AppendFormat("fmadds{0}\tfr{1:D}, fr{2:D}, fr{3:D}, fr{4:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode3, by__secondary_opcode2);
                            break;
                        case 30:    // fnmsubs[.] (6.7.4.5.4)
                            sb.AppendFormat("fnmsubs{0}\tfr{1:D}, fr{2:D}, fr{3:D}, fr{4:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode3, by__secondary_opcode2);
                            break;
                        case 31:    // fnmadds[.] (6.7.4.5.4)
                            sb.AppendFormat("fnmadds{0}\tfr{1:D}, fr{2:D}, fr{3:D}, fr{4:D}", stRC, by__secondary_opcode1, by__crm, by__secondary_opcode3, by__secondary_opcode2);
                            break;
                        default:
                            // Unlike opcode 63, this opcode has no second switch, so an unmatched
                            // five-bit value is final and returns false.
                            sb.Append("Illegal Instruction");
                            return false;
                    }
                    break;

                case 63:    // FPU instructions
                    // Record dot from bit 31, kept in its own variable for this section.
                    string stCR = string.Empty;
                    if (bLK) stCR = ".";
                    // Set when the five-bit switch finds nothing. The ten-bit switch's default
                    // checks it, so only a word matching neither switch is illegal.
                    bool bIllegalFpuInstruction = false;
                    // A-form arithmetic comes first, keyed on bits 26-30 exactly as for opcode 59,
                    // with the same operand orders.
                    switch (by__secondary_opcode4)
                    {
                        case 18:    // fdiv[.] (6.7.4.5.1)
                            sb.AppendFormat("fdiv{0}\tfr{1:D}, fr{2:D}, fr{3:D}", stCR, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 20:    // fsub[.] (6.7.4.5.1)
                            sb.AppendFormat("fsub{0}\tfr{1:D}, fr{2:D}, fr{3:D}", stCR, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 21:    // fadd[.] (6.7.4.5.1)
                            sb.AppendFormat("fadd{0}\tfr{1:D}, fr{2:D}, fr{3:D}", stCR, by__secondary_opcode1, by__crm, by__secondary_opcode2);
                            break;
                        case 22:    // fsqrt[.] (6.7.4.5.2)
                            // fsqrt prints the target at bits 6-10 and the source at bits 16-20;
                            // the field at 11-15 is not shown.
                            sb.AppendFormat("fsqrt{0}\tfr{1:D}, fr{2:D}", stCR, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 23:    // fsel[.] (6.7.4.5.3)
                            // fsel uses the multiply-add operand order: bits 6-10, 11-15, 21-25,
                            // then 16-20.
                            sb.AppendFormat("fsel{0}\tfr{1:D}, fr{2:D}, fr{3:D}, fr{4:D}", stCR, by__secondary_opcode1, by__crm, by__secondary_opcode3, by__secondary_opcode2);
                            break;
                        case 25:    // fmul[.] (6.7.4.5.3)
                            // fmul takes its second source from bits 21-25, matching fmuls.
                            sb.AppendFormat("fmul{0}\tfr{1:D}, fr{2:D}, fr{3:D}", stCR, by__secondary_opcode1, by__crm, by__secondary_opcode3);
                            break;
                        case 28:    // fmsub[.] (6.7.4.5.4)
                            sb.AppendFormat("fmsub{0}\tfr{1:D}, fr{2:D}, fr{3:D}, fr{4:D}", stCR, by__secondary_opcode1, by__crm, by__secondary_opcode3, by__secondary_opcode2);
                            break;
                        case 29:    // fmadd[.] (6.7.4.5.4)
                            sb.AppendFormat("fmadd{0}\tfr{1:D}, fr{2:D}, fr{3:D}, fr{4:D}", stCR, by__secondary_opcode1, by__crm, by__secondary_opcode3, by__secondary_opcode2);
                            break;
                        case 30:    // fnmsub[.] (6.7.4.5.4)
                            sb.AppendFormat("fnmsub{0}\tfr{1:D}, fr{2:D}, fr{3:D}, fr{4:D}", stCR, by__secondary_opcode1, by__crm, by__secondary_opcode3, by__secondary_opcode2);
                            break;
                        case 31:    // fnmadd[.] (6.7.4.5.4)
                            sb.AppendFormat("fnmadd{0}\tfr{1:D}, fr{2:D}, fr{3:D}, fr{4:D}", stCR, by__secondary_opcode1, by__crm, by__secondary_opcode3, by__secondary_opcode2);
                            break;
                        default:
                            bIllegalFpuInstruction = true;
                            break;
                    }

                    // X-form instructions are keyed on the ten-bit opcode at bits 21-30. An A-form
                    // word's ten-bit value is frC times 32 plus its five-bit code, and every case
                    // value here has low five bits of 0, 6, 7, 8, 12, 14 or 15, none of which is
                    // an A-form code. So a word matched above never matches here too: fadd with
                    // frC 0 gives 21 and falls to the default, where the flag lets it return true.
                    switch (us__secondary_opcode2)
                    {
                        // X-Form //
                        case 0:     // fcmpu (6.7.3.5.2)
                            // The compares print the condition field at bits 6-8 and the registers
                            // at bits 11-15 and 16-20, and take no dot.
                            sb.AppendFormat("fcmpu\t{0:D}, fr{1:D}, fr{2:D}", by__cr_field1, by__crm, by__secondary_opcode2);
                            break;
                        case 12:    // frsp[.] (6.7.4.6.1)
                            // Conversion and move forms print the target at bits 6-10 and the
                            // source at 16-20, and take the dot from bit 31.
                            sb.AppendFormat("frsp{0}\tfr{1:D}, fr{2:D}", stCR, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 14:    // fctiw[.] (6.7.4.6.3)
                            sb.AppendFormat("fctiw{0}\tfr{1:D}, fr{2:D}", stCR, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 15:    // fctiwz[.] (6.7.4.6.3)
                            sb.AppendFormat("fctiwz{0}\tfr{1:D}, fr{2:D}", stCR, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 32:    // fcmpo (6.7.3.5.2)
                            sb.AppendFormat("fcmpo\t{0:D}, fr{1:D}, fr{2:D}", by__cr_field1, by__crm, by__secondary_opcode2);
                            break;
                        case 38:    // mtfsb1[.] (6.7.4.7.2)
                            // mtfsb0 and mtfsb1 print the bit number at bits 6-10 with a crb
                            // prefix.
                            sb.AppendFormat("mtfsb1{0}\tcrb{1:D}", stCR, by__secondary_opcode1);
                            break;
                        case 40:    // fneg[.] (6.7.4.6.2)
                            sb.AppendFormat("fneg{0}\tfr{1:D}, fr{2:D}", stCR, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 64:    // mcrfs (6.7.4.7.1)
                            // mcrfs prints the target and source fields at bits 6-8 and 11-13.
                            sb.AppendFormat("mcrfs\t{0:D}, {1:D}", by__cr_field1, by__cr_field2);
                            break;
                        case 70:    // mtfsb0[.] (6.7.4.7.2)
                            sb.AppendFormat("mtfsb0{0}\tcrb{1:D}", stCR, by__secondary_opcode1);
                            break;
                        case 72:    // fmr[.] (6.7.4.6.2)
                            sb.AppendFormat("fmr{0}\tfr{1:D}, fr{2:D}", stCR, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 134:   // mtfsfi[.] (6.7.4.7.3)
                            // The four-bit immediate at bits 16-19 is printed after the target
                            // field from bits 6-8.
                            byte by__bit_fpscr_field_imm = ExtractBitsPPC(uiInstruction, 16, 4);
                            sb.AppendFormat("mtfsfi{0}\tcrf{1:D}, {2:D}", stCR, by__cr_field1, by__bit_fpscr_field_imm);
                            break;
                        case 136:   // fnabs[.] (6.7.4.6.2)
                            sb.AppendFormat("fnabs{0}\tfr{1:D}, fr{2:D}", stCR, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 264:   // fabs[.] (6.7.4.6.2)
                            sb.AppendFormat("fabs{0}\tfr{1:D}, fr{2:D}", stCR, by__secondary_opcode1, by__secondary_opcode2);
                            break;
                        case 583:   // mffs[.] (6.7.4.7.4)
                            // mffs prints only the target register.
                            sb.AppendFormat("mffs{0}\tfr{1:D}", stCR, by__secondary_opcode1);
                            break;
                        case 711:   // mtfsf[.] (6.7.4.7.5)
                            // The eight-bit field mask at bits 7-14 is read directly here, because
                            // none of the shared fields covers it.
                            byte by__fields = ExtractBitsPPC(uiInstruction, 7, 8);
                            sb.AppendFormat("mtfsf{0}\t{1:D}, fr{2:D}", stCR, by__fields, by__secondary_opcode2); 
                            break;

                        default:
                            if (bIllegalFpuInstruction)
                            {
                                sb.Append("Illegal Instruction");
                                return false;
                            }
                            break;
                    }
                    break;

                default:
                    // Any primary opcode without a section, for example 0, 1 or 2, ends here with
                    // false.
                    sb.Append("Illegal Instruction");
                    return false;
            }
            // Reached through every break, including the opcode 19 default and the two-switch
            // sections where one of the switches matched.
            return true;
        }
        #endregion
    }
}
