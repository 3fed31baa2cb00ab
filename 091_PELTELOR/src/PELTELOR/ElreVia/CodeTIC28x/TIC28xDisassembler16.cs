/*
 * Turns one 16-bit instruction word into a line of listing text. The public method lays out the
 * address, an optional breakpoint marker and the raw word in hex, then appends the mnemonic text
 * built by the private decoder. The decoder splits the word into its high and low bytes and their
 * four nibbles, then tries two switches in turn. The first switch keys on the top nibble, for
 * encodings whose other high-byte bits carry an operand. The second keys on the whole high byte. A
 * case whose sub-conditions fail breaks out so the next stage can try, and a word that nothing
 * claims becomes "???", which the public method reports as a failed decode.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;



namespace PELTELOR.ElreVia.CodeTIC28x
{
    /// <summary>
    /// Has no fields. Both methods are static and work only from their arguments and the shared
    /// Common and BitHelper helpers.
    /// </summary>
    public class TIC28xDisassembler16
    {
        /// <summary>
        /// Appends one listing line for the word at uiInstructionAddress to sb and returns whether
        /// the word decoded. The line is the address as eight hex digits, a space, "BP" or two
        /// spaces, a space, the word as four hex digits, a colon, six spaces, then the mnemonic
        /// text. Example: address 0x3F8000, no breakpoint and word 0x9A05 give "003F8000    9A05:
        /// MOVB      AL,#5". No newline is added, so the caller must separate lines. codeGen must
        /// not be null, because its FPU flag is read before anything else.
        /// </summary>
        public static bool DisassembleInstruction(UInt16 usInstruction, 
            UInt32 uiInstructionAddress, bool bBreakpoint, StringBuilder sb, CodeTI codeGen)
        {
            // FPU-only encodings (high byte 0xAD, 0xE5 and the RB forms under 0xFF) decode only
            // when codeGen.FPU is true. With the flag off they come back as "???" and the call
            // returns false.
            string strDisassemble = Disassemble(usInstruction, uiInstructionAddress, codeGen.FPU);

            // Two spaces match the width of "BP", so the hex word and mnemonic stay in the same
            // columns whether or not a breakpoint is set.
            String strBreakpoint = "  ";
            if (bBreakpoint)
            {
                strBreakpoint = "BP";
            }

            // The line is appended before the success check, so an undecodable word still leaves a
            // line ending in "???" in the builder.
            sb.AppendFormat("{0:X8} {1} {2:X4}:      {3}", uiInstructionAddress, strBreakpoint, usInstruction, strDisassemble);

            // Any '?' anywhere in the text counts as failure. The decoder's own fallback "???" is
            // the usual source, but a '?' in operand text returned by the Common helpers would
            // give the same false result.
            if (strDisassemble.IndexOf("?") >= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decodes one word into mnemonic text, mostly padding the mnemonic to ten columns with
        /// {0,-10} before the operands. uiInstructionAddress is used only to compute branch
        /// targets, and bFPUEnabled only gates FPU encodings. Order matters: the top-nibble switch
        /// runs first and can claim a high byte before the whole-byte switch sees it. A new
        /// encoding added to the second switch is therefore reached only if the first switch breaks
        /// for that byte. Returns "???" when neither switch returns.
        /// </summary>
        static string Disassemble(UInt16 usInstruction, UInt32 uiInstructionAddress, bool bFPUEnabled)
        {
            // Branch target in bytes. It is an int, so a backward offset can go below the
            // instruction address before it is formatted.
            int iAddress;
            byte byteTemp;
            UInt16 uiTemp;
            // Example for word 0x9A05: byteLSB is 0x05 and byteMSB is 0x9A; the low-byte nibbles
            // are 5 and 0 and the high-byte nibbles are 0xA and 9. Top nibble 9 has no case in the
            // first switch, so control reaches the second switch, where case 0x9A returns "MOVB
            // AL,#5".
            byte byteLSB = (byte)(usInstruction & 0x00ff);
            byte byteMSB = (byte)((usInstruction & 0xff00) >> 8);
            // The low-byte nibbles are used by several cases as a sub-opcode (high nibble) and a
            // shift count, register index or condition (low nibble).
            byte byteOpcodeLSBLSB = (byte)(byteLSB & 0x0f);
            byte byteOpcodeLSBMSB = (byte)((byteLSB >> 4) & 0x0f);
            // The high-byte nibbles serve two roles. The top one selects the first switch. The low
            // one is the bit number for TBIT and the condition code for SB.
            byte byteOpcodeMSBLSB = (byte)(byteMSB & 0x0f);
            byte byteOpcodeMSBMSB = (byte)((byteMSB >> 4) & 0x0f);

            //opcode MSB
            switch (byteOpcodeMSBMSB)
	        {
                // Every high byte 0x40-0x4F is TBIT: the low byte is the memory operand and the
                // high byte's low nibble is the bit number, so 0x4305 tests bit 3. This case
                // always returns, so no 0x4X byte ever reaches the second switch.
                case 0x4:
                    return String.Format("{0,-10}{1},#{2}", "TBIT", Common.Loc(byteLSB, true), byteOpcodeMSBLSB);

                // Only 0x58-0x5D (bit 3 set, register field 0..5) decode here as MOVZ ARn. Bytes
                // 0x50-0x57, and 0x5E/0x5F whose field is 6 or 7, break out and are handled by the
                // whole-byte cases 0x50-0x57, 0x5E and 0x5F further down.
                case 0x5:
                    byteTemp = (byte)BitHelper.GetBits(byteMSB, 0, 3);
                    if (BitHelper.GetBit(byteMSB, 3) == 1 && byteTemp <= 5)
                    {
                        return String.Format("{0,-10}AR{1},{2}", "MOVZ", byteTemp, Common.Loc(byteLSB, true));
                    }
                    break;

                case 0x6:
                    // The offset is the signed low byte doubled and added to the instruction
                    // address. Example: address 0x1000 with low byte 0xFE gives (sbyte)-2, so the
                    // target is 0x1000 - 4 = 0x0FFC, printed as 0x00000FFC. Every 0x6X byte
                    // returns here, with the condition text taken from the high byte's low nibble
                    // through Common.Cond.
                    iAddress = (int)uiInstructionAddress + (sbyte)byteLSB * 2;
                    return String.Format("{0,-10}{1},{2}  (0x{3:X8})", "SB", (sbyte)byteLSB, Common.Cond(byteOpcodeMSBLSB), iAddress);

                // 0x78-0x7F store ARn to memory, with n taken from the high byte's low three bits.
                // 0x70-0x77 break out and reach the XOR, ADD and SUB cases, the 0x76 table and NOP
                // in the second switch.
                case 0x7:
                    if (BitHelper.GetBit(byteMSB, 3) == 1)
                    {
                        byteTemp = (byte)BitHelper.GetBits(byteMSB, 0, 3);
                        return String.Format("{0,-10}{1},AR{2}", "MOV", Common.Loc(byteLSB, true), byteTemp);
                    }
                    break;
                // Only 0xB8-0xBB match, where bits 2..3 of the high byte equal 2. The immediate is
                // the word's low ten bits (0..0x3FF), so the high byte's two low bits belong to
                // it: 0xB920 gives 0x120. Other 0xBX bytes (0xB2, 0xB3, 0xB6, 0xB7, 0xBE) continue
                // to the second switch.
                case 0xb:
                    if (BitHelper.GetBits(byteMSB, 2, 2) == 0x2)
                    {
                        uiTemp = (UInt16)BitHelper.GetBits(usInstruction, 0, 10);
                        return String.Format("{0,-10}DP,#0x{1:X8}", "MOVZ", uiTemp);
                    }
                    break;

                // With bit 3 set (0xD8-0xDF), a seven-bit constant is added to or subtracted from
                // XARn, and bit 7 of the low byte selects subtract; 0xD985 gives "SUBB XAR1,#5".
                // With bit 3 clear, only 0xD0-0xD5 decode here as MOVB XARn with the unsigned low
                // byte. 0xD6 and 0xD7 break out and appear later as MOVB AR6/AR7.
                case 0xd:
                    byteTemp = (byte)BitHelper.GetBits(byteMSB, 0, 3);
                    if (BitHelper.GetBit(byteMSB, 3) == 1)
                    {
                        // Masking the word with 0x7F keeps the same seven bits as the low byte
                        // without bit 7, so the constant runs 0..127.
                        byte byteShort = (byte)(usInstruction & 0x7f);
                        if (BitHelper.GetBit(byteLSB, 7) == 1)
                        {
                            return String.Format("{0,-10}XAR{1},#{2}", "SUBB", byteTemp, byteShort);
                        }
                        else
                        {
                            return String.Format("{0,-10}XAR{1},#{2}", "ADDB", byteTemp, byteShort);
                        }
                
                    }
                    else if (byteTemp <= 5)
                    {
                        // The immediate is the full unsigned low byte, 0..255, printed in decimal.
                        return String.Format("{0,-10}XAR{1},#{2}", "MOVB", byteTemp, byteLSB);
                    }

                    break;

                // Only 0xF8-0xFB match, using the same ten-bit immediate as the 0xB8 group but
                // printed with four hex digits. Other 0xFX bytes, including 0xF6, 0xF7, 0xFE and
                // 0xFF, continue to the second switch.
                case 0xf:
                    if (BitHelper.GetBits(byteMSB, 2, 2) == 0x2)
                    {
                        uiTemp = (UInt16)BitHelper.GetBits(usInstruction, 0, 10);
                        return String.Format("{0,-10}DP,#0x{1:X4}", "MOV", uiTemp);
                    }
                    break;
                default:
                    break;
            }

            //opcode LSB
            switch (byteMSB)
            {
                // High byte 0x00 packs several forms into the low byte. 0x01-0x07 are fixed stack
                // and return forms, 0x10-0x1F are INTR with the low nibble as the interrupt
                // number, and 0x20-0x3F are TRAP. The word 0x0000, low bytes 0x08-0x0F and any low
                // byte from 0x40 up match nothing and end as "???".
                case 0x00:
                    switch (byteOpcodeLSBMSB)
                    {
                        case 0x0:
                            switch (byteOpcodeLSBLSB)
                            {
                                case 0x1:
                                    return "ABORTI";

                                case 0x2:
                                    return String.Format("{0,-10}IFR", "POP");

                                case 0x3:
                                    return String.Format("{0,-10}AR1H:AR0H", "POP");

                                case 0x4:
                                    return String.Format("{0,-10}RPC", "PUSH");

                                case 0x5:
                                    return String.Format("{0,-10}AR1H:AR0H", "PUSH");

                                case 0x6:
                                    return "LRETR";

                                case 0x7:
                                    return String.Format("{0,-10}RPC", "POP");

                                default:
                                    break;
                            }
                            break;

                        case 0x1:
                            // The interrupt number is the low nibble, 0..15, so 0x0013 prints
                            // "INTR      INT3".
                            return String.Format("{0,-10}INT{1}", "INTR", byteOpcodeLSBLSB);

                        default:
                            break;
                    }

                    // A value of 1 in the low byte's top three bits means 0x20-0x3F. The trap
                    // number is the low five bits printed as two hex digits, so 0x0025 prints
                    // "TRAP      0x05".
                    if (BitHelper.GetBits(byteLSB, 5, 3) == 1)
                    {
                        byte byteTrap = (byte)BitHelper.GetBits(byteLSB, 0, 5);
                        return String.Format("{0,-10}0x{1:X2}", "TRAP", byteTrap);
                    }
                    break;

                case 0x01:
                    // From here on, most memory operands are whatever Common.Loc produces from the
                    // low byte. Most cases pass true as the second argument, while the ADDL, SUBL
                    // and CMPL forms and most MOVL forms call it with the low byte alone.
                    return String.Format("{0,-10}ACC,{1}", "SUBU", Common.Loc(byteLSB, true));

                case 0x02:
                    // The immediate is the unsigned low byte in decimal, so 0x02C8 prints "MOVB
                    // ACC,#200".
                    return String.Format("{0,-10}ACC,#{1}", "MOVB", byteLSB);

                case 0x03:
                    return String.Format("{0,-10}ACC,{1}", "SUBL", Common.Loc(byteLSB));

                case 0x04:
                    // The "<<#16" is literal text in the format string and is not computed from
                    // the word.
                    return String.Format("{0,-10}ACC,{1}<<#16", "SUB", Common.Loc(byteLSB, true));

                case 0x05:
                    return String.Format("{0,-10}ACC,{1}<<#16", "ADD", Common.Loc(byteLSB, true));

                case 0x06:
                    // Low byte 0xBE is shown as POP ACC instead of a MOVL with a memory operand.
                    // The same value gets the same treatment in the XAR load and store cases
                    // further down, and several of those also map 0xBD to PUSH.
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}ACC", "POP");
                    }
                    else 
                    return String.Format("{0,-10}ACC,{1}", "MOVL", Common.Loc(byteLSB));

                case 0x07:
                    return String.Format("{0,-10}ACC,{1}", "ADDL", Common.Loc(byteLSB));

                case 0x09:
                    return String.Format("{0,-10}ACC,#{1}", "ADDB", byteLSB);

                case 0x0a:
                    return String.Format("{0,-10}{1}", "INC", Common.Loc(byteLSB, true));

                case 0x0b:
                    return String.Format("{0,-10}{1}", "DEC", Common.Loc(byteLSB, true));

                case 0x0c:
                    return String.Format("{0,-10}ACC,{1}", "ADDCU", Common.Loc(byteLSB, true));

                case 0x0d:
                    return String.Format("{0,-10}ACC,{1}", "ADDU", Common.Loc(byteLSB, true));

                case 0x0e:
                    return String.Format("{0,-10}ACC,{1}", "MOVU", Common.Loc(byteLSB, true));

                case 0x0f:
                    return String.Format("{0,-10}ACC,{1}", "CMPL", Common.Loc(byteLSB));

                // Low byte 172 (0xAC) selects the register form ACC,P<<PM, and any other value is
                // MOVA with a memory operand. Cases 0x11 and 0x16 split on the same value.
                case 0x10:
                    if (byteLSB == 172)
                    {
                        return String.Format("{0,-10}ACC,P<<PM", "ADDL");
                    }
                    else
                    {
                        return String.Format("{0,-10}T,{1}", "MOVA", Common.Loc(byteLSB, true));
                    }

                case 0x11:
                    if (byteLSB == 172)
                    {
                        return String.Format("{0,-10}ACC,P<<PM", "SUBL");
                    }
                    else
                    {
                        return String.Format("{0,-10}T,{1}", "MOVS", Common.Loc(byteLSB, true));
                    }

                case 0x13:
                    return String.Format("{0,-10}P,T,{1}", "MPYS", Common.Loc(byteLSB, true));

                case 0x16:
                    if (byteLSB == 172)
                    {
                        return String.Format("{0,-10}ACC,P<<PM","MOVL");
                    }
                    else
                    {
                        return String.Format("{0,-10}T,{1}","MOVP", Common.Loc(byteLSB, true));
                    }
                    

                case 0x17:
                    return String.Format("{0,-10}P,T,{1}", "MPYA", Common.Loc(byteLSB, true));

                case 0x19:
                    return String.Format("{0,-10}ACC,#{1}", "SUBB", byteLSB);

                case 0x1d:
                    return String.Format("{0,-10}ACC,{1}", "SBBU", Common.Loc(byteLSB, true));

                case 0x1e:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}ACC", "POP");
                    }
                    else if (byteLSB == 0xbd)
                    {
                        return String.Format("{0,-10}ACC", "PUSH");
                    }
                    else
                    {
                        return String.Format("{0,-10}{1},ACC", "MOVL", Common.Loc(byteLSB));
                    }

                case 0x20:
                    return String.Format("{0,-10}{1},IER", "MOV", Common.Loc(byteLSB, true));

                case 0x21:
                    return String.Format("{0,-10}{1},T", "MOV", Common.Loc(byteLSB, true));

                case 0x22:
                    return String.Format("{0,-10}{1}", "PUSH", Common.Loc(byteLSB, true));

                case 0x23:
                    return String.Format("{0,-10}IER,{1}", "MOV", Common.Loc(byteLSB, true));

                case 0x24:
                    // The program-memory side is always written as *XAR7 text. Only the data
                    // operand comes from the low byte.
                    return String.Format("{0,-10}{1},*XAR7", "PREAD", Common.Loc(byteLSB, true));

                case 0x25:
                    return String.Format("{0,-10}ACC,{1}<<#16", "MOV", Common.Loc(byteLSB, true));

                case 0x26:
                    return String.Format("{0,-10}*XAR7,{1}", "PWRITE", Common.Loc(byteLSB, true));

                case 0x27:
                    return String.Format("{0,-10}PL,{1}", "MOVL", Common.Loc(byteLSB, true));

                case 0x29:
                    // The low byte is read as a flag mask. Each single-bit value from 0x01 to 0x80
                    // names one flag, and any other mask is printed as a decimal immediate, so
                    // 0x2903 prints "CLRC      #3". SETC under 0x3B follows the same pattern.
                    switch (byteLSB)
                    {
                        case 0x01:
                            return String.Format("{0,-10}SXM", "CLRC");

                        case 0x02:
                            return String.Format("{0,-10}OVM", "CLRC");

                        case 0x04:
                            return String.Format("{0,-10}TC", "CLRC");

                        case 0x08:
                            return String.Format("{0,-10}C", "CLRC");

                        case 0x10:
                            return String.Format("{0,-10}INTM", "CLRC");

                        case 0x20:
                            return String.Format("{0,-10}DBGM", "CLRC");

                        case 0x40:
                            return String.Format("{0,-10}PAGE0", "CLRC");

                        case 0x80:
                            if (byteLSB == 0x80)
                            {
                                return String.Format("{0,-10}VMAP", "CLRC");
                            }
                            else
                            {
                                return String.Format("{0,-10}#{1}", "CLRC", byteLSB);
                            }

                        default:
                            return String.Format("{0,-10}#{1}", "CLRC", byteLSB);
                    }
                    break;

                case 0x2a:
                    return String.Format("{0,-10}{1}", "POP", Common.Loc(byteLSB, true));

                case 0x2b:
                    return String.Format("{0,-10}{1},#0", "MOV", Common.Loc(byteLSB, true));

                case 0x2d:
                    return String.Format("{0,-10}T,{1}", "MOV", Common.Loc(byteLSB, true));

                case 0x2f:
                    return String.Format("{0,-10}PH,{1}", "MOV", Common.Loc(byteLSB, true));

                case 0x30:
                    return String.Format("{0,-10}ACC,T,{1}", "MPYXU", Common.Loc(byteLSB, true));

                case 0x31:
                    // MPYB and the other byte-immediate multiplies print the low byte unsigned,
                    // 0..255.
                    return String.Format("{0,-10}P,T,#{1}", "MPYB", byteLSB);

                case 0x32:
                    return String.Format("{0,-10}P,T,{1}", "MPYXU", Common.Loc(byteLSB, true));

                case 0x33:
                    return String.Format("{0,-10}P,T,{1}", "MPY", Common.Loc(byteLSB, true));

                case 0x35:
                    return String.Format("{0,-10}ACC,T,#{1}", "MPYB", byteLSB);

                case 0x36:
                    return String.Format("{0,-10}ACC,T,{1}", "MPYU", Common.Loc(byteLSB, true));

                case 0x37:
                    return String.Format("{0,-10}P,T,{1}", "MPYU", Common.Loc(byteLSB, true));

                case 0x38:
                    return String.Format("{0,-10}AL.MSB,{1}", "MOVB", Common.Loc(byteLSB, true));

                case 0x39:
                    return String.Format("{0,-10}AH.MSB,{1}", "MOVB", Common.Loc(byteLSB, true));

                case 0x3a:
                    {
                        // Low bytes 0xBE and 0xBD turn the XAR0 store into POP or PUSH. Every
                        // other low byte is a MOVL of XAR0 to the Common.Loc operand.
                        switch (byteLSB)
                        {
                            case 0xbe:
                                return String.Format("{0,-10}XAR0", "POP");

                            case 0xbd:
                                return String.Format("{0,-10}XAR0", "PUSH");

                            default:
                                return String.Format("{0,-10}{1},XAR0", "MOVL", Common.Loc(byteLSB));

                        }
                    }

                case 0x3b:
                    {
                        switch (byteLSB)
                        {
                            case 0x01:
                                return String.Format("{0,-10}SXM", "SETC");

                            case 0x02:
                                return String.Format("{0,-10}OVM", "SETC");
                            
                            case 0x04:
                                return String.Format("{0,-10}TC", "SETC");

                            case 0x08:
                                return String.Format("{0,-10}C", "SETC");

                            case 0x10:
                                return String.Format("{0,-10}INTM", "SETC");

                            case 0x20:
                                return String.Format("{0,-10}DBGM", "SETC");

                            case 0x40:
                                return String.Format("{0,-10}PAGE0", "SETC");

                            case 0x80:
                                return String.Format("{0,-10}VMAP", "SETC");

                            default:
                                return String.Format("{0,-10}#{1}", "SETC", byteLSB);
                        }
                    }

                case 0x3c:
                    return String.Format("{0,-10}{1},AL.LSB", "MOVB", Common.Loc(byteLSB, true));

                case 0x3d:
                    return String.Format("{0,-10}{1},AH.LSB", "MOVB", Common.Loc(byteLSB, true));

                // Only two low-byte ranges decode. 0x58-0x5F give MOV XARn,PC and 0x60-0x67 give
                // LCR *XARn, with n from the low three bits. Other low bytes break out of both
                // switches and end as "???".
                case 0x3e:
                    {
                        switch (byteOpcodeLSBMSB)
                        {
                            case 0x5:
                                if (BitHelper.GetBit(byteLSB, 3) == 1)
                                {
                                    byte bytePointer = (byte)BitHelper.GetBits(byteLSB, 0, 3);
                                    return String.Format("{0,-10}XAR{1},PC", "MOV", bytePointer);
                                }
                                break;

                            case 0x6:
                                if (BitHelper.GetBit(byteLSB, 3) == 0)
                                {
                                    byte byteCallPointer = (byte)BitHelper.GetBits(byteLSB, 0, 3);
                                    return String.Format("{0,-10}*XAR{1}", "LCR", byteCallPointer);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    break;

                case 0x3f:
                    return String.Format("{0,-10}{1},P", "MOV", Common.Loc(byteLSB, true));

    	        case 0x50:
                    return String.Format("{0,-10}AL,#{1}", "ORB", byteLSB);

                case 0x51:
                    return String.Format("{0,-10}AH,#{1}", "ORB", byteLSB);

                case 0x52:
                    return String.Format("{0,-10}AL,#{1}", "CMPB", byteLSB);

                case 0x53:
                    return String.Format("{0,-10}AH,#{1}", "CMPB", byteLSB);

                case 0x54:
                    return String.Format("{0,-10}AL,{1}", "CMP", Common.Loc(byteLSB, true));

                case 0x55:
                    return String.Format("{0,-10}AH,{1}", "CMP", Common.Loc(byteLSB, true));

                // The low-byte high nibble is checked first. Nibbles 8, 9 and A are 64-bit shifts
                // by the low nibble plus one (1..16), so 0x568F is "ASR64     ACC:P,#16". Nibble F
                // is XRET for 0xFF and the conditional XRETC otherwise, and 0x33 is ZAPA. Whatever
                // breaks out of that switch is then looked up by the exact low byte in the table
                // after it.
                case 0x56:
                    {
                        switch (byteOpcodeLSBMSB)
	                    {
                            case 0x3:
                                {
                                    if (byteOpcodeLSBLSB == 0x3)
                                    {
                                        // Formatting with {0,-10} and no operand still pads ZAPA
                                        // with six trailing spaces, unlike mnemonics returned as
                                        // plain literals such as "XRET".
                                        return String.Format("{0,-10}", "ZAPA");
                                    }

                                } break;

                            case 0x8:
                                return String.Format("{0,-10}ACC:P,#{1}", "ASR64", byteOpcodeLSBLSB + 1);

                            case 0x9:
                                return String.Format("{0,-10}ACC:P,#{1}", "LSR64", byteOpcodeLSBLSB + 1);

                            case 0xa:
                                return String.Format("{0,-10}ACC:P,#{1}", "LSL64", byteOpcodeLSBLSB + 1);

                            case 0xf:
                                {
                                    if (byteLSB == 0xff)
                                    {
                                        return "XRET";
                                    }
                                    else
                                    {
                                        // The condition comes from the low nibble through
                                        // Common.Cond, the same helper the SB branches use.
                                        return String.Format("{0,-10}{1}", "XRETC", Common.Cond(byteOpcodeLSBLSB));
                                    }
                                }
                            default:
                                break;
                        }
                        // Reached when the nibble switch above breaks out. The exact low byte then
                        // selects a register-only form, and values missing from the table fall
                        // through to "???".
                        switch (byteLSB)
	                    {
                            case 0x10:
                                return String.Format("{0,-10}ACC,T", "ASRL");
                            
                            case 0x14:
                                return String.Format("{0,-10}*AL", "XB");
                            
                            case 0x16:
                                return String.Format("{0,-10}AMODE", "CLRC");
                            
                            case 0x18:
                                // CMPR takes its mode digit from the low byte as fixed text, so
                                // four separate low bytes map to modes 0 through 3.
                                return String.Format("{0,-10}2", "CMPR");
                            
                            case 0x19:
                                return String.Format("{0,-10}1", "CMPR");
                            
                            case 0x1a:
                                return String.Format("{0,-10}M0M1MAP", "SETC");
                            
                            case 0x1b:
                                return String.Format("{0,-10}XF", "CLRC");
                            
                            case 0x1c:
                                return String.Format("{0,-10}3", "CMPR");
                            
                            case 0x1d:
                                return String.Format("{0,-10}0", "CMPR");
                            
                            case 0x1e:
                                return "LPADDR";
                            
                            case 0x1f:
                                return String.Format("{0,-10}OBJMODE", "SETC");
                            
                            case 0x20:
                                return String.Format("{0,-10}ACC,*--", "NORM");
                            
                            case 0x22:
                                return String.Format("{0,-10}ACC,T", "LSRL");
                            
                            case 0x24:
                                return String.Format("{0,-10}ACC,*", "NORM");
                            
                            case 0x26:
                                return String.Format("{0,-10}XF", "SETC");
                            
                            case 0x2c:
                                return String.Format("{0,-10}ACC:P,T", "ASR64");
                            
                            case 0x30:
                                return String.Format("{0,-10}ACC,*0--", "NORM");
                            
                            case 0x33:
                                return String.Format("{0,-10}ACC", "NEGTC");
                            
                            case 0x34:
                                return String.Format("{0,-10}*AL", "XCALL");
                            
                            case 0x35:
                                return String.Format("{0,-10}ACC", "CSB");
                            
                            case 0x36:
                                return String.Format("{0,-10}OBJMODE", "CLRC");
                            
                            case 0x38:
                                return String.Format("{0,-10}PM,AL", "MOV");
                            
                            case 0x39:
                                return String.Format("{0,-10}PM,AH", "MOV");
                            
                            case 0x3b:
                                return String.Format("{0,-10}ACC,T", "LSLL");
                            
                            case 0x3e:
                                return String.Format("{0,-10}ACC:p", "SAT64");
                            
                            case 0x3f:
                                return String.Format("{0,-10}M0M1MAP", "CLRC");
                            
                            case 0x52:
                                return String.Format("{0,-10}ACC:P,T", "LSL64");
                            
                            case 0x56:
                                return String.Format("{0,-10}TL,#0", "MOV");

                            case 0x58:
                                return String.Format("{0,-10}ACC:P", "NEG64");

                            case 0x5a:
                                return String.Format("{0,-10}ACC,*++", "NORM");

                            case 0x5b:
                                return String.Format("{0,-10}ACC:P,T", "LSR64");

                            case 0x5c:
                                return String.Format("{0,-10}OVC", "CLRC");
                            
                            case 0x5e:
                                return String.Format("{0,-10}ACC:P", "CMP64");
                             
                            case 0x5f:
                                return String.Format("{0,-10}ACC", "ABSTC");

                            case 0x70:
                                return String.Format("{0,-10}AL", "FLIP");

                            case 0x71:
                                return String.Format("{0,-10}AH", "FLIP");

                            case 0x77:
                                return String.Format("{0,-10}ACC,*0++", "NORM");

                            default:
                                break;
                        }
	                    
	                }
                    break;

                case 0x57:
                    return String.Format("{0,-10}{1},P", "MOVH", Common.Loc(byteLSB, true));

                // Reached only because the 0x5 top-nibble case breaks when the register field is 6
                // or 7. 0x5F below is reached the same way.
                case 0x5e:
                    return String.Format("{0,-10}AR6,{1}", "MOV", Common.Loc(byteLSB, true));

                case 0x5f:
                    return String.Format("{0,-10}AR7,{1}", "MOV", Common.Loc(byteLSB, true));

                case 0x70:
                    return String.Format("{0,-10}AL,{1}", "XOR", Common.Loc(byteLSB, true));

                case 0x71:
                    return String.Format("{0,-10}AH,{1}", "XOR", Common.Loc(byteLSB, true));

                case 0x72:
                    return String.Format("{0,-10}{1},AL", "ADD", Common.Loc(byteLSB, true));

                case 0x73:
                    return String.Format("{0,-10}{1},AH", "ADD", Common.Loc(byteLSB, true));

                case 0x74:
                    return String.Format("{0,-10}{1},AL", "SUB", Common.Loc(byteLSB, true));

                case 0x75:
                    return String.Format("{0,-10}{1},AH", "SUB", Common.Loc(byteLSB, true));

                // A table of one-word forms keyed by the exact low byte: POP and PUSH of status
                // and auxiliary register pairs, returns, interrupt forms and control operations.
                // Unlisted low bytes, such as 0x1E, 0x1F, 0x23 or anything above 0x25, end as
                // "???".
                case 0x76:
                    switch (byteLSB)
                    {
                        case 0x00:
                            return String.Format("{0,-10}ST1", "POP");

                        case 0x01:
                            return String.Format("{0,-10}DP:ST1", "POP");

                        case 0x02:
                            return "IRET";

                        case 0x03:
                            return String.Format("{0,-10}DP", "POP");

                        case 0x04:
                            return String.Format("{0,-10}*XAR7", "LC");

                        case 0x05:
                            return String.Format("{0,-10}AR3:AR2", "POP");

                        case 0x06:
                            return String.Format("{0,-10}AR5:AR4", "POP");

                        case 0x07:
                            return String.Format("{0,-10}AR1:AR0", "POP");

                        case 0x08:
                            return String.Format("{0,-10}ST1", "PUSH");

                        case 0x09:
                            return String.Format("{0,-10}DP:ST1", "PUSH");

                        case 0x0a:
                            return String.Format("{0,-10}IFR", "PUSH");

                        case 0x0b:
                            return String.Format("{0,-10}DP", "PUSH");

                        case 0x0c:
                            return String.Format("{0,-10}AR5:AR4", "PUSH");

                        case 0x0d:
                            return String.Format("{0,-10}AR1:AR0", "PUSH");

                        case 0x0e:
                            return String.Format("{0,-10}DBGIER", "PUSH");

                        case 0x0f:
                            return String.Format("{0,-10}AR3:AR2", "PUSH");

                        case 0x10:
                            return "LRETE";

                        case 0x11:
                            return String.Format("{0,-10}P", "POP");

                        case 0x12:
                            return String.Format("{0,-10}DBGIER", "POP");

                        case 0x13:
                            return String.Format("{0,-10}ST0", "POP");

                        case 0x14:
                            return "LRET";
                        
                        case 0x15:
                            return String.Format("{0,-10}T:ST0", "POP");
                        
                        case 0x16:
                            return String.Format("{0,-10}NMI", "INTR");
                        
                        case 0x17:
                            return "NASP";
                        
                        case 0x18:
                            return String.Format("{0,-10}ST0", "PUSH");
                        
                        case 0x19:
                            return String.Format("{0,-10}T:ST0", "PUSH");
                        
                        case 0x1a:
                            return "EDIS";
                        
                        case 0x1b:
                            return "ASP";
                        
                        case 0x1c:
                            return String.Format("{0,-10}EMUINT", "INTR");
                        
                        case 0x1d:
                            return String.Format("{0,-10}P", "PUSH");

                        case 0x20:
                            return String.Format("{0,-10}*XAR7", "LB");

                        case 0x21:
                            return "IDLE";

                        case 0x22:
                            return "EALLOW";
                        
                        case 0x24:
                            return "ESTOP1";
                        
                        case 0x25:
                            return "ESTOP0";

                        default:
                            break;
                    }
                    break;

                case 0x77:
                    // NOP is built without the ten-column padding. A zero low byte gives "NOP "
                    // with a trailing space, and any other value is appended in decimal, so 0x7705
                    // gives "NOP 5".
                    string strNop = String.Empty;
                    if (byteLSB != 0)
                    {
                        strNop = String.Format("{0}", byteLSB);
                    }

                    return "NOP " + strNop;

                case 0x80:
                    return String.Format("{0,-10}AR7,{1}", "MOVZ", Common.Loc(byteLSB, true)); 

                case 0x81:
                    return String.Format("{0,-10}ACC,{1}", "ADD", Common.Loc(byteLSB, true));

                // Low byte 0xBE gives POP XAR3, and any other low byte loads XAR3 from the
                // Common.Loc operand. The loads under 0x83, 0x86, 0x8A, 0x8B, 0x8E, 0xC4 and 0xC5
                // follow the same rule for their registers.
                case 0x82:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR3", "POP");
                    }
                    else
                    {
                        return String.Format("{0,-10}XAR3,{1}", "MOVL", Common.Loc(byteLSB));
                    }

                case 0x83:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR5", "POP");
                    }
                    else
                    {
                        return String.Format("{0,-10}XAR5,{1}", "MOVL", Common.Loc(byteLSB));
                    }

                case 0x85:
                    return String.Format("{0,-10}ACC,{1}", "MOV", Common.Loc(byteLSB, true));

                case 0x86:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR2", "POP");
                    }
                    else
                    {
                        return String.Format("{0,-10}XAR2,{1}", "MOVL", Common.Loc(byteLSB));
                    }
                    
                case 0x87:
                    return String.Format("{0,-10}XT,{1}", "MOVL", Common.Loc(byteLSB));

                case 0x88:
                    return String.Format("{0,-10}AR6,{1}", "MOVZ", Common.Loc(byteLSB, true));

                case 0x89:
                    return String.Format("{0,-10}ACC,{1}", "AND", Common.Loc(byteLSB, true));

                case 0x8a:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR4", "POP");
                    }
                    else
                    {
                        return String.Format("{0,-10}XAR4,{1}", "MOVL", Common.Loc(byteLSB));
                    }

                case 0x8b:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR1", "POP");
                    }
                    else
                    {
                        return String.Format("{0,-10}XAR1,{1}", "MOVL", Common.Loc(byteLSB));
                    }

                case 0x8e:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR0", "POP");
                    }
                    else
                    {
                        return String.Format("{0,-10}XAR0,{1}", "MOVL", Common.Loc(byteLSB));
                    }

                case 0x90:
                    return String.Format("{0,-10}AL,#{1}", "ANDB", byteLSB);

                case 0x91:
                    return String.Format("{0,-10}AH,#{1}", "ANDB", byteLSB);

                case 0x92:
                    return String.Format("{0,-10}AL,{1}", "MOV", Common.Loc(byteLSB, true));

                case 0x93:
                    return String.Format("{0,-10}AH,{1}", "MOV", Common.Loc(byteLSB, true));

                case 0x94:
                    return String.Format("{0,-10}AL,{1}", "ADD", Common.Loc(byteLSB, true));

                case 0x95:
                    return String.Format("{0,-10}AH,{1}", "ADD", Common.Loc(byteLSB, true));

                case 0x96:
                    return String.Format("{0,-10}{1},AL", "MOV", Common.Loc(byteLSB, true));

                case 0x97:
                    return String.Format("{0,-10}{1},AH", "MOV", Common.Loc(byteLSB, true));

                case 0x98:
                    return String.Format("{0,-10}{1},AL", "OR", Common.Loc(byteLSB, true));

                case 0x99:
                    return String.Format("{0,-10}{1},AH", "OR", Common.Loc(byteLSB, true));

                case 0x9a:
                    return String.Format("{0,-10}AL,#{1}", "MOVB", byteLSB);

                case 0x9b:
                    return String.Format("{0,-10}AH,#{1}", "MOVB", byteLSB);

                // Unlike the other byte immediates, ADDB to AL and AH casts the low byte to sbyte,
                // so 0x9CFF prints "ADDB      AL,#-1" and not #255.
                case 0x9c:
                    return String.Format("{0,-10}AL,#{1}", "ADDB", (sbyte)byteLSB);

                case 0x9d:
	                return String.Format("{0,-10}AH,#{1}", "ADDB", (sbyte)byteLSB);

                case 0x9e:
                    return String.Format("{0,-10}AL,{1}", "SUB", Common.Loc(byteLSB, true));

                case 0x9f:
                    return String.Format("{0,-10}AH,{1}", "SUB", Common.Loc(byteLSB, true));

                // In the store forms, low bytes 0xBE and 0xBD become POP and PUSH, and any other
                // low byte stores XAR5 to memory. 0xA2, 0xA8, 0xAA, 0xB2, 0xC2 and 0xC3 repeat
                // this pattern for their registers.
                case 0xa0:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR5", "POP");
                    }
                    else if (byteLSB == 0xbd)
                    {
                        return String.Format("{0,-10}XAR5", "PUSH");
                    }
                    else
                    {
                        return String.Format("{0,-10}{1},XAR5", "MOVL", Common.Loc(byteLSB));
                    }

                case 0xa2:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR3", "POP");
                    }
                    else if (byteLSB == 0xbd)
                    {
                        return String.Format("{0,-10}XAR3", "PUSH");
			        }
                    else
                    {
                        return String.Format("{0,-10}{1},XAR3", "MOVL", Common.Loc(byteLSB));
                    }

                case 0xa3:
                    return String.Format("{0,-10}P,{1}", "MOVL", Common.Loc(byteLSB));

                case 0xa5:
                    return String.Format("{0,-10}{1}", "DMOV", Common.Loc(byteLSB, true));

                case 0xa6:
                    return String.Format("{0,-10}XT,{1}", "MOVDL", Common.Loc(byteLSB, true));

                case 0xa7:
                    return String.Format("{0,-10}T,{1}", "MOVAD", Common.Loc(byteLSB, true));

                case 0xa8:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR4", "POP");
                    }
                    else if (byteLSB == 0xbd)
                    {
                        return String.Format("{0,-10}XAR4", "PUSH");
                    }
                    else
                    {
                        return String.Format("{0,-10}{1},XAR4", "MOVL", Common.Loc(byteLSB));
                    }

                case 0xa9:
                    return String.Format("{0,-10}{1},P", "MOVL", Common.Loc(byteLSB));

                case 0xaa:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR2", "POP");
                    }
                    else if (byteLSB == 0xbd)
                    {
                        return String.Format("{0,-10}XAR2", "PUSH");
                    }
                    else
                    {
                        return String.Format("{0,-10}{1},XAR2", "MOVL", Common.Loc(byteLSB));
                    }

                // Only 0xBD is singled out here, as PUSH XT. Every other low byte is printed as a
                // MOVL store of XT.
                case 0xab:
                    if (byteLSB == 0xbd)
                    {
                        return String.Format("{0,-10}XT", "PUSH");
                    }
                    else
                    {
                        return String.Format("{0,-10}{1},XT", "MOVL", Common.Loc(byteLSB));
                    }

                // Decodes only when the FPU flag is set, printing the low byte as two hex digits.
                // With the flag off, the case breaks and the word ends as "???".
                case 0xad:
                    if (bFPUEnabled)
                    {
                        return String.Format("{0,-10}#0x{1:X2}", "MOVST0", byteLSB);
                    }
                    break;

                case 0xae:
                    return String.Format("{0,-10}ACC,{1}", "SUB", Common.Loc(byteLSB, true));

                case 0xaf:
                    return String.Format("{0,-10}ACC,{1}", "OR", Common.Loc(byteLSB, true));

                case 0xb2:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR1", "POP");
                    }
                    else if (byteLSB == 0xbd)
                    {
                        return String.Format("{0,-10}XAR1", "PUSH");
                    }
                    else
                    {
                        return String.Format("{0,-10}{1},XAR1", "MOVL", Common.Loc(byteLSB));
                    }

                case 0xb3:
                    return String.Format("{0,-10}{1},ACC<<1", "MOVH", Common.Loc(byteLSB, true));

                // 0xB6 and 0xBE reach this switch because their bits 2..3 are not 2, so the 0xB
                // top-nibble case lets them through. Both print an unsigned decimal immediate.
                case 0xb6:
                    return String.Format("{0,-10}XAR7,#{1}", "MOVB", byteLSB);

                case 0xb7:
                    return String.Format("{0,-10}ACC,{1}", "XOR", Common.Loc(byteLSB, true));

                case 0xbe:
                    return String.Format("{0,-10}XAR6,#{1}", "MOVB", byteLSB);

                case 0xc0:
                    return String.Format("{0,-10}{1},AL", "AND", Common.Loc(byteLSB, true));

                case 0xc1:
                    return String.Format("{0,-10}{1},AH", "AND", Common.Loc(byteLSB, true));

                case 0xc2:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR6", "POP");
                    }
                    else if (byteLSB == 0xbd)
                    {
                        return String.Format("{0,-10}XAR6", "PUSH");
                    }

                    return String.Format("{0,-10}{1},XAR6", "MOVL", Common.Loc(byteLSB));

                case 0xc3:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR7", "POP");
                    }
                    else if (byteLSB == 0xbd)
                    {
                        return String.Format("{0,-10}XAR7", "PUSH");
                    }

                    return String.Format("{0,-10}{1},XAR7", "MOVL", Common.Loc(byteLSB));

                case 0xc4:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR6", "POP");
                    }

                    return String.Format("{0,-10}XAR6,{1}", "MOVL", Common.Loc(byteLSB));

                case 0xc5:
                    if (byteLSB == 0xbe)
                    {
                        return String.Format("{0,-10}XAR7", "POP");
                    }

                    return String.Format("{0,-10}XAR7,{1}", "MOVL", Common.Loc(byteLSB));

                case 0xc6:
                    return String.Format("{0,-10}AL.LSB,{1}", "MOVB", Common.Loc(byteLSB, true));

                case 0xc7:
                    return String.Format("{0,-10}AH.LSB,{1}", "MOVB", Common.Loc(byteLSB, true));

                case 0xc8:
                    return String.Format("{0,-10}{1},AL.MSB", "MOVB", Common.Loc(byteLSB, true));

                case 0xc9:
                    return String.Format("{0,-10}{1},AH.MSB", "MOVB", Common.Loc(byteLSB, true));

                case 0xca:
                    return String.Format("{0,-10}AL,{1}", "OR", Common.Loc(byteLSB, true));

                case 0xcb:
                    return String.Format("{0,-10}AH,{1}", "OR", Common.Loc(byteLSB, true));

                case 0xce:
                    return String.Format("{0,-10}AL,{1}", "AND", Common.Loc(byteLSB, true));

                case 0xcf:
                    return String.Format("{0,-10}AH,{1}", "AND", Common.Loc(byteLSB, true));

                // Reached because the 0xD top-nibble case skips register fields 6 and 7 when bit 3
                // is clear. The register is named AR6/AR7 here, where fields 0..5 print as XARn.
                case 0xd6:
                    return String.Format("{0,-10}AR6,#{1}", "MOVB", byteLSB);

                case 0xd7:
                    return String.Format("{0,-10}AR7,#{1}", "MOVB", byteLSB);

                // An FPU-only group keyed by the low byte's high nibble: 6 with low nibble 2 or 3,
                // 8, and 9 or A with bit 3 of the low byte clear. In the last two, the register
                // index passed to Common.GetFPUReg is the low nibble, which is then 0..7. Any
                // other low byte, or any 0xE5 word with the FPU flag off, ends as "???".
                case 0xe5:
                    if (bFPUEnabled)
                    {
                        switch (byteOpcodeLSBMSB)
                        {
                            case 0x6:
                                if (byteOpcodeLSBLSB == 0x2)
                                {
                                    return String.Format("{0,-10}", "RESTORE");
                                }
                                else if (byteOpcodeLSBLSB == 0x3)
                                {
                                    return String.Format("{0,-10}", "ZEROA");
                                }
                                break;

                            case 0x08:
                                {
                                    byte byteCond = (byte)(byteLSB >> 4);
                                    string strCond = Common.Cond(byteCond);
                                    return String.Format("{0,-10}{1}", "TESTTF", strCond);
                                }

                            case 0x09:
                                if (BitHelper.GetBit(byteLSB, 3) == 0)
                                {
                                    // ZERO and the CMPF32 compare with 0.0 take only the register
                                    // from the word. The constant in CMPF32 is literal text.
                                    return String.Format("{0,-10}{1}", "ZERO", Common.GetFPUReg(byteOpcodeLSBLSB));
                                }
                                break;
                            case 0x0a:
                                if (BitHelper.GetBit(byteLSB, 3) == 0)
                                {
                                    return String.Format("{0,-10}{1},#0.0", "CMPF32", Common.GetFPUReg(byteOpcodeLSBLSB));
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                
                    break;

                case 0xea:
                    return String.Format("{0,-10}{1},AL", "SUBR", Common.Loc(byteLSB, true));

                case 0xeb:
                    return String.Format("{0,-10}{1},AH", "SUBR", Common.Loc(byteLSB, true));

                // Uses the same target arithmetic as SB, with the condition fixed by the high
                // byte: 0xEC EQ, 0xED NEQ, 0xEE TC, 0xEF NTC. Example: word 0xEC10 at address
                // 0x2000 has offset 16, so the target is 0x2000 + 32 = 0x2020.
                case 0xec:
                    iAddress = (int)uiInstructionAddress + (sbyte)byteLSB * 2;
                    return String.Format("{0,-10}#{1},EQ  (0x{2:X8})", "SBF", (sbyte)byteLSB, iAddress);

                case 0xed:
                    iAddress = (int)uiInstructionAddress + (sbyte)byteLSB * 2;
                    return String.Format("{0,-10}#{1},NEQ  (0x{2:X8})", "SBF", (sbyte)byteLSB, iAddress);

                case 0xee:
                    iAddress = (int)uiInstructionAddress + (sbyte)byteLSB * 2;
                    return String.Format("{0,-10}#{1},TC  (0x{2:X8})", "SBF", (sbyte)byteLSB, iAddress);

                case 0xef:
                    iAddress = (int)uiInstructionAddress + (sbyte)byteLSB * 2;
                    return String.Format("{0,-10}#{1},NTC  (0x{2:X8})", "SBF", (sbyte)byteLSB, iAddress);

                case 0xf0:
                    return String.Format("{0,-10}AL,#{1}", "XORB", byteLSB);

                case 0xf1:
                    return String.Format("{0,-10}AH,#{1}", "XORB", byteLSB);

                case 0xf2:
                    return String.Format("{0,-10}{1},AL", "XOR", Common.Loc(byteLSB, true));

                case 0xf3:
                    return String.Format("{0,-10}{1},AH", "XOR", Common.Loc(byteLSB, true));

                // Here RPT shows the unsigned low byte as a decimal count. 0xF7 instead passes the
                // same byte to Common.Loc as a memory operand.
                case 0xf6:
                    return String.Format("{0,-10}#{1}", "RPT", byteLSB);

                case 0xf7:
                    return String.Format("{0,-10}{1}", "RPT", Common.Loc(byteLSB, true));

                // ADRK and SBRK print the unsigned low byte in decimal, 0..255.
                case 0xfc:
                    return String.Format("{0,-10}#{1}", "ADRK", byteLSB);

                case 0xfd:
                    return String.Format("{0,-10}#{1}", "SBRK", byteLSB);

                // The low seven bits are the magnitude and bit 7 selects subtract, so 0xFE85 is
                // "SUBB      SP,#5" and 0xFE05 is "ADDB      SP,#5".
                case 0xfe:
                    byteTemp = (byte)BitHelper.GetBits(byteLSB, 0, 7);
                    if (BitHelper.GetBit(byteLSB, 7) == 1)
                    {
                        return String.Format("{0,-10}SP,#{1}", "SUBB", byteTemp);
                    }
                    else 
                    {
                        return String.Format("{0,-10}SP,#{1}", "ADDB", byteTemp);
                    }

                // First keyed by the low byte's high nibble. Nibbles 3, 4 and 8-D are shifts by
                // the low nibble plus one. Nibble 7 is always NORM, with post-increment when bit 3
                // is set and post-decrement otherwise. Nibble 6 with low nibble 0 is SXTB, and
                // nibble F with the FPU flag on is PUSH or POP RB. Low bytes that break out go on
                // to the exact-byte table below.
                case 0xff:
                    switch (byteOpcodeLSBMSB)
                    {
                        case 0x3:
                            // The count is the low nibble plus one, so 0xFF30 shifts by 1, 0xFF3F
                            // by 16, and a count of 0 is never printed.
                            return String.Format("{0,-10}ACC,#{1}", "LSL", byteOpcodeLSBLSB + 1);

                        case 0x4:
                            return String.Format("{0,-10}ACC,#{1}", "SFR", byteOpcodeLSBLSB + 1);
					    
                        case 0x6:
                            if (byteOpcodeLSBLSB == 0)
                            {
                                return String.Format("{0,-10}AL", "SXTB");
                            }
                            break;
                        
                        case 0x7:
                            // byteTemp is the XAR register number 0..7 from the low three bits.
                            // For 0xFF7A it is 2 with bit 3 set, giving "NORM      ACC,XAR2++".
                            byteTemp = (byte)BitHelper.GetBits(byteLSB, 0, 3);
                            if (BitHelper.GetBit(byteLSB, 3) == 1)
                            {
                                return String.Format("{0,-10}ACC,XAR{1}++", "NORM", byteTemp);
                            }
                            else
                            {
                                return String.Format("{0,-10}ACC,XAR{1}--", "NORM", byteTemp);
                            }

                        case 0x8:
                            return String.Format("{0,-10}AL,#{1}", "LSL", byteOpcodeLSBLSB + 1);

                        case 0x9:
                            return String.Format("{0,-10}AH,#{1}", "LSL", byteOpcodeLSBLSB + 1);

                        case 0xa:
                            return String.Format("{0,-10}AL,#{1}", "ASR", byteOpcodeLSBLSB + 1);

                        case 0xb:
                            return String.Format("{0,-10}AH,#{1}", "ASR", byteOpcodeLSBLSB + 1);

                        case 0xc:
                            return String.Format("{0,-10}AL,#{1}", "LSR", byteOpcodeLSBLSB + 1);

                        case 0xd:
                            return String.Format("{0,-10}AH,#{1}", "LSR", byteOpcodeLSBLSB + 1);

                        case 0x0f:
                            if (bFPUEnabled)
                            {
                                if (byteOpcodeLSBLSB == 0x1)
                                {
                                    // Only 0xFFF1 (POP) and 0xFFF0 (PUSH) decode. Other 0xFFFX
                                    // words, and these two with the FPU flag off, fall to the byte
                                    // table, which has no entry for them.
                                    return String.Format("{0,-10}RB", "POP");
                                }
                                else if (byteOpcodeLSBLSB == 0x0)
                                {
                                    return String.Format("{0,-10}RB", "PUSH");
                                }
                            }
                            break;


                        default:
                            break;
                    }

                    // Reached for 0xFF50-0xFF6F other than 0xFF60, and for any other low byte that
                    // broke out above. The listed values are single-operand accumulator forms and
                    // the SPM settings from +1 down to -6. Unlisted values end as "???".
                    switch (byteLSB)
                    {
                        case 0x50:
                            return String.Format("{0,-10}ACC,T", "LSL");
                            
                        case 0x51:
                            return String.Format("{0,-10}ACC,T", "SFR");

                        case 0x52:
                            return String.Format("{0,-10}ACC", "ROR");

                        case 0x53:
                            return String.Format("{0,-10}ACC", "ROL");

                        case 0x54:
                            return String.Format("{0,-10}ACC", "NEG");

                        case 0x55:
                            return String.Format("{0,-10}ACC", "NOT");

                        case 0x56:
                            return String.Format("{0,-10}ACC", "ABX");

                        case 0x57:
                            return String.Format("{0,-10}ACC", "SAT");

                        case 0x58:
                            return String.Format("{0,-10}ACC", "TEST");

                        case 0x59:
                            return String.Format("{0,-10}ACC,P<<PM", "CMPL");

                        case 0x5a:
                            return String.Format("{0,-10}P,ACC", "MOVL");

                        case 0x5c:
                            return String.Format("{0,-10}AL", "NEG");

                        case 0x5d:
                            return String.Format("{0,-10}AH", "NEG");

                        case 0x5e:
                            return String.Format("{0,-10}AL", "NOT");

                        case 0x5f:
                            return String.Format("{0,-10}AH", "NOT");

                        case 0x62:
                            return String.Format("{0,-10}AL,T", "LSR");

                        case 0x63:
                            return String.Format("{0,-10}AH,T", "LSR");

                        case 0x64:
                            return String.Format("{0,-10}AL,T", "ASR");

                        case 0x65:
                            return String.Format("{0,-10}AH,T", "ASR");

                        case 0x66:
                            return String.Format("{0,-10}AL,T", "LSL");

                        case 0x67:
                            return String.Format("{0,-10}AH,T", "LSL");

                        case 0x68:
                            // Low bytes 0x68 through 0x6F map in order to SPM +1, 0, -1, -2, -3,
                            // -4, -5 and -6, each a fixed text string.
                            return String.Format("{0,-10}+1", "SPM");

                        case 0x69:
                            return String.Format("{0,-10}0", "SPM");

                        case 0x6A:
                            return String.Format("{0,-10}-1", "SPM");

                        case 0x6B:
                            return String.Format("{0,-10}-2", "SPM");

                        case 0x6C:
                            return String.Format("{0,-10}-3", "SPM");

                        case 0x6D:
                            return String.Format("{0,-10}-4", "SPM");

                        case 0x6E:
                            return String.Format("{0,-10}-5", "SPM");

                        case 0x6F:
                            return String.Format("{0,-10}-6", "SPM");
				                

                        default:
                            break;
                    }


                    break;

                default:
                    break;
            }

            // The fallback for any word no case returned for. DisassembleInstruction finds the '?'
            // in it and returns false.
            return "???";
        }
    }
}
