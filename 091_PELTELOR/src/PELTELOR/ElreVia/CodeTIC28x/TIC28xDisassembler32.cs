/*
 * Turns one 32-bit instruction word into a line of assembly text for a listing.
 * DisassembleInstruction asks Disassemble for the instruction text, puts the address, an optional
 * breakpoint mark and the raw word in front of it, and appends the line to the caller's
 * StringBuilder. Disassemble writes the word into the shared static s_union and reads it back as
 * 16-bit halves and bytes. It then switches on byte3 and narrows the choice by nibbles, single
 * bits and exact values of the other fields. Floating-point families decode only when the code
 * generator's FPU flag is set, and every unmatched pattern falls to the done label, which yields
 * "???".
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Utilities ;

namespace PELTELOR.ElreVia.CodeTIC28x
{
	/// <summary>
	///
	/// Summary description for TIC28xDisassembler.
	///
	/// </summary>
    public class TIC28xDisassembler32
	{
		// Get the instruction at the memory location addr and put it in the string sb.
		// return value is true if the instruction refers to data, false if it is unknown
		// or not initialized
		//
		public static bool DisassembleInstruction (uint uiInstruction, uint uiInstructionAddress, bool bBreakpoint, 
			                                       StringBuilder sb, CodeTI codeGen) 
		{ 
			// The FPU flag of codeGen gates opcode families 0xB5, 0xBD, 0xBF, 0xE0, 0xE2, 0xE3,
			// 0xE6, 0xE7 and 0xE8. With the flag false those words come back as "???", so the same
			// word can list differently depending on the code generator passed in.
			string strInstruction = Disassemble (uiInstruction, uiInstructionAddress, codeGen.FPU); 
			// Two spaces keep the columns of unmarked lines aligned with lines marked "BP".
			string bpLabel = "  ";
			if (bBreakpoint) 
				bpLabel = "BP";
			// Appends rather than replaces, so anything the caller already put in sb stays in
			// front. X8 pads both numbers to eight hex digits: address 0x3F8000 with no breakpoint
			// and word 0x1234ABCD give "003F8000    1234ABCD:  " followed by the text.
			sb.AppendFormat ("{0:X8} {1} {2:X8}:  {3}", uiInstructionAddress, bpLabel, uiInstruction, strInstruction);

			// unknown instruction returns false
			if (strInstruction.IndexOf ('?') >= 0)
				return false;

			// Any '?' anywhere in the text, not only the full "???" from the done label, sends the
			// call to false above; every other text counts as decoded.
			return true;
		}

		
		// Disassemble instruction
		//
		private static string Disassemble (uint uiInstruction, uint uiInstructionAddress, bool bFPUEnabled) 
		{
			// Writing the word into the shared union first is what makes the eight reads below
			// describe this instruction. Reading before the write would return the previous call's
			// word.
			s_union.m_uint	= uiInstruction; 
			ushort lw		= s_union.m_ushort0;
			ushort hw		= s_union.m_ushort1;
			// The short forms read the same halves as signed values, so 0xFFFB is 65531 through lw
			// but -5 through shortLW. Branch offsets and the signed immediates below use the short
			// forms.
			short shortLW	= s_union.m_short0;
			short shortHW	= s_union.m_short1;
			byte byte0		= s_union.m_byte0;
			byte byte1		= s_union.m_byte1;
			byte byte2		= s_union.m_byte2;
			byte byte3		= s_union.m_byte3;

			// some common items
			//
			byte byte0hi	= (byte) (byte0 >> 4);
			byte byte1lo	= (byte)(byte1 & 0xF);
			byte byte1hi	= (byte)(byte1 >> 4);
			byte byte2lo	= (byte)(byte2 & 0xF);
			byte byte2hi	= (byte)(byte2 >> 4);

			// Scratch locals shared by many cases. Each case assigns the ones it uses before
			// reading them, and no value carries from one case to another.
			int logicAddress;
			byte reg1;
			byte reg2;
			byte shiftCount;
			int targetAddress;
			uint value;
			uint selector;
			byte ar;
			byte arRegister;
			byte idxRegister;
			uint addr;
			byte loadSelector;
			string opcode1, opcode2;
			string condSuffix;
			string cond;
			string fpuReg1;
			string fpuReg2;
			string fpuReg3;
			string fpuReg4;
			string fpuReg5;
			string fpuReg6;
			string fpuRegCode;
			string fpuRegDest;
			uint fpuValue;
			string fpuReg;
			switch (byte3)
			{
				case 0x00:
					// BANZ needs byte2hi zero and bit 3 of hw set. Any other word with byte3 zero
					// goes to the 22-bit load forms in the else branch.
					if (byte2hi == 0 && BitHelper.GetBit (hw, 3) == 1)
					{
						// The target is the instruction address plus twice the signed shortHW:
						// address 0x1000 with shortHW -4 gives 0x1000 - 8 = 0xFF8, printed as
						// 00000FF8.
						logicAddress = (int)uiInstructionAddress + (shortHW*2);
						return String.Format ("{0,-10}#0x{1:X4}, {2}  (0x{3:X8})", "BANZ", lw, Common.GetAuxReg (hw, 0, true), logicAddress);
					}
					else
					{
						value = BitHelper.GetBits (uiInstruction, 0, 22);
						// Two-bit selector from hw: 1, 2 and 3 pick LB, LC and FFC, each with the
						// 22-bit value in hex, and 0 matches nothing and ends at done.
						selector = BitHelper.GetBits ((uint)hw, 6, 2); 
						switch (selector)
						{
							case 0x01:
								return String.Format ("{0,-10}#0x{1:X8}", "LB", value); 
							case 0x02:
								return String.Format ("{0,-10}#0x{1:X8}", "LC", value); 
							case 0x03:
								return String.Format ("{0,-10}{1}#0x{2:X8}", "FFC", "XAR7", value); 
							default:
								goto done;
						}
					}

				// Immediate forms with a memory operand taken from byte2. ADD, MPYA, AND and CMP
				// print the signed shortLW, while MAC, OR, XOR, MOV, LOOPZ, LOOPNZ and MPY print
				// the unsigned lw. A low half of 0xFFFB therefore shows as -5 in the first group
				// and as 65531 in the second.
				case 0x08: 
					return String.Format ("{0,-10}{1},#{2}", "ADD", Common.Loc (byte2, true), shortLW);
				case 0x14: 
					return String.Format ("{0,-10}{1},{2},#{3}", "MAC", "P", Common.Loc (byte2, true), lw);
				case 0x15: 
					return String.Format ("{0,-10}{1},{2},#{3}", "MPYA", "P", Common.Loc (byte2, true), shortLW);
				case 0x18: 
					return String.Format ("{0,-10}{1},#{2}", "AND", Common.Loc (byte2, true), shortLW);
				case 0x1A: 
					return String.Format ("{0,-10}{1},#{2}", "OR", Common.Loc (byte2, true), lw);
				case 0x1B: 
					return String.Format ("{0,-10}{1},#{2}", "CMP", Common.Loc (byte2, true), shortLW);
				case 0x1C: 
					return String.Format ("{0,-10}{1},#{2}", "XOR", Common.Loc (byte2, true), lw);
				case 0x28: 
					return String.Format ("{0,-10}{1},#{2}", "MOV", Common.Loc (byte2, true), lw);
				case 0x2C: 
					return String.Format ("{0,-10}{1},#{2}", "LOOPZ", Common.Loc (byte2, true), lw);
				case 0x2E: 
					return String.Format ("{0,-10}{1},#{2}", "LOOPNZ", Common.Loc (byte2, true), lw);
				case 0x34: 
					return String.Format ("{0,-10}{1},{2},#{3}", "MPY", "ACC", Common.Loc (byte2, true), lw);
				case 0x3E:
					// byte2hi picks the operation. For 0 to 2 the shift byte1lo is printed only
					// when it is non-zero: byte1lo 0 gives "AND ACC,#lw" and byte1lo 4 gives "AND
					// ACC,#lw << #4".
					switch (byte2hi)
					{
						case 0x0:
							if (byte1lo>0)
								return String.Format ("{0,-10}{1},#{2} << #{3}", "AND", "ACC", lw, byte1lo);
							else
								return String.Format ("{0,-10}{1},#{2}", "AND", "ACC", lw);
						case 0x1:
							if (byte1lo>0)
								return String.Format ("{0,-10}{1},#{2} << #{3}", "OR", "ACC", lw, byte1lo);
							else
								return String.Format ("{0,-10}{1},#{2}", "OR", "ACC", lw);
						case 0x2:
							if (byte1lo>0)
								return String.Format ("{0,-10}{1},#{2} << #{3}", "XOR", "ACC", lw, byte1lo);
							else
								return String.Format ("{0,-10}{1},#{2}", "XOR", "ACC", lw);
						case 0x3:
							// In the XBANZ, XCALL and XB forms, the low three bits of byte2 give
							// the ARP number printed after the address. Bit 3 of byte2 picks the
							// address-register mode text in cases 3 and 4. In cases 5 to 7 it must
							// hold one fixed value, or the word is rejected.
							reg1 = (byte)BitHelper.GetBits ((uint)byte2, 0, 3);
							if (BitHelper.GetBit (byte2, 3)==1)
								return String.Format ("{0,-10}0x{1:X4},*++,ARP{2}", "XBANZ", lw, reg1); 
							else
								return String.Format ("{0,-10}0x{1:X4},*,ARP{2}", "XBANZ", lw, reg1);
						case 0x4:
							reg2 = (byte)BitHelper.GetBits ((uint)byte2, 0, 3);
							if (BitHelper.GetBit (byte2, 3)==1)
								return String.Format ("{0,-10}0x{1:X4},*0++,ARP{2}", "XBANZ", lw, reg2); 
							else
								return String.Format ("{0,-10}0x{1:X4},*--,ARP{2}", "XBANZ", lw, reg2);
						case 0x5:
							if (BitHelper.GetBit (byte2, 3)!=0)
								goto done;
							ar = (byte)BitHelper.GetBits ((uint)byte2, 0, 3);
							return String.Format ("{0,-10}0x{1:X4},*0--,ARP{2}", "XBANZ", lw, ar); 
						case 0x6:
							if (BitHelper.GetBit (byte2, 3)!=1)
								goto done;
							ar = (byte)BitHelper.GetBits ((uint)byte2, 0, 3);
							return String.Format ("{0,-10}0x{1:X4},*,ARP{2}", "XCALL", lw, ar);
						case 0x7:
							if (BitHelper.GetBit (byte2, 3)!=0)
								goto done;
							ar = (byte)BitHelper.GetBits ((uint)byte2, 0, 3);
							return String.Format ("{0,-10}0x{1:X4},*,ARP{2}", "XB", lw, ar);
					}
					// byte2hi values 8 to 15 have no form in this family.
					goto done;
				case 0x56:
					// Two-level decode, first on byte2hi and then on byte2lo. Most forms demand
					// that byte1, or its high nibble where byte1lo carries a shift or condition,
					// be zero. A word with stray bits there is reported as unknown rather than
					// decoded loosely.
					switch (byte2hi)
					{
						case 0x0:
							switch (byte2lo)
							{
								case 0x0:
									if(byte1hi != 0)
										goto done;
									// The printed shift is byte1lo plus one, so the field's range
									// 0..15 covers shifts 1..16; byte1lo 3 prints "<< #4".
									return String.Format ("{0,-10}ACC,{1} << #{2}", "SUB", Common.Loc (byte0, true), byte1lo+1);
								case 0x1:
									if(byte1 != 0)
										goto done;
									return String.Format ("{0,-10}{1},ACC", "ADDL", Common.Loc (byte0, false));
								case 0x2:
									if(byte1!=0)
										goto done;
									return String.Format ("{0,-10}OVC,{1}", "MOV", Common.Loc (byte0, true));
								case 0x3:
									if(byte1hi != 0)
										goto done;
									return String.Format ("{0,-10}ACC,{1} << #{2}", "MOV", Common.Loc (byte0, true), byte1lo+1);
								case 0x4:
									if(byte1hi != 0)
										goto done;
									return String.Format ("{0,-10}ACC,{1} << #{2}", "ADD", Common.Loc (byte0, true), byte1lo+1);
								case 0x5:
									if(byte1 != 0)
										goto done;
									return String.Format ("{0,-10}P,XT,{1}", "IMPYL", Common.Loc (byte0 , false));
								case 0x6:
									if(byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,{1} << T", "MOV", Common.Loc (byte0, true));
								case 0x7:
									// Only two exact byte1 values are accepted: one gives the
									// post-incremented *XAR7++ operand and the other plain *XAR7.
									// Any other byte1 ends at done. DMAC, IMACL and QMACL below
									// check the same pair.
									if(byte1 == (0x84 + 0x03))
										return String.Format ("{0,-10}P,{1},*XAR7++", "MAC", Common.Loc (byte0, true));
									else if(byte1 == (0xC4 + 0x03))
										return String.Format ("{0,-10}P,{1},*XAR7", "MAC", Common.Loc (byte0, true));
									goto done;
								case 0x8:
									return String.Format ("{0,-10}ACC,#{1} << #16", "AND", lw);
								case 0x9:
									if(byte1hi != 0)
										goto done;
									return String.Format ("{0,-10}{1},#{2}", "TCLR", Common.Loc (byte0, true), byte1lo);
								case 0xa:
								{
									// The XBANZ forms at byte2lo 0xA, 0xB, 0xC, 0xE and 0xF print
									// lw in hex with a fixed address-register mode and make no
									// further check.
									return String.Format ("{0,-10}0x{1:X4},*++", "XBANZ", lw); 
								}
								case 0xb:
								{
									return String.Format ("{0,-10}0x{1:X4},*--", "XBANZ", lw); 
								}
								case 0xc:
								{
									return String.Format ("{0,-10}0x{1:X4},*", "XBANZ", lw); 
								}
								case 0xd:
									if(byte1hi != 0)
										goto done;
									return String.Format ("{0,-10}{1},#{2}", "TSET", Common.Loc (byte0, true), byte1lo);
								case 0xe:
								{
									return String.Format ("{0,-10}0x{1:X4},*0++", "XBANZ", lw); 
								}
								case 0xf:
								{
									return String.Format ("{0,-10}0x{1:X4},*0--", "XBANZ", lw); 
								}
							}
							goto done;
						case 0x1:
							switch (byte2lo)
							{
								case 0x1:
									return String.Format ("{0,-10}{1}", "SQRS", Common.Loc (byte0, true));
								case 0x3:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,{1}", "ZALR", Common.Loc (byte0, true));
								case 0x5:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}{1}", "SQRA", Common.Loc (byte0, true));
								case 0x7:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,{1}", "SUBCUL", Common.Loc (byte0, false));
							}
							goto done;
						case 0x2:
							switch (byte2lo)
							{
								case 0x1:
									return String.Format ("{0,-10}TL,{1}", "MOVX", Common.Loc (byte0, true));
								case 0x3:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,{1} << T", "ADD", Common.Loc (byte0, true));
								case 0x5:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}{1},T", "TBIT", Common.Loc (byte0, true));
								case 0x7:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,{1} << T", "SUB", Common.Loc (byte0, true));
								case 0x8:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}{1},OVC", "MOVU", Common.Loc (byte0, true));
								case 0x9:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}{1},OVC", "MOV", Common.Loc (byte0, true));
								case 0xA:
									if (byte1hi!=0)
										goto done;
									// Common.Cond turns a four-bit field into the condition text.
									// Here byte1lo supplies that field, so byte1hi must be zero.
									return String.Format ("{0,-10}{1},AL,{2}", "MOV", Common.Loc (byte0, true), Common.Cond (byte1lo));
								case 0xB:
									if (byte1hi!=0)
										goto done;
									return String.Format ("{0,-10}{1},AH,{2}", "MOV", Common.Loc (byte0, true), Common.Cond (byte1lo));
								case 0xF:
									// MOVH allows only byte1 values 0 to 7, because the high
									// nibble and bit 3 must be clear. The low three bits become
									// the shift count, so byte1 5 prints "ACC << 5".
									if (byte1hi!=0 || BitHelper.GetBit (byte1, 3)!=0)
										goto done;
									shiftCount = (byte)(byte1 & 7);
									return String.Format ("{0,-10}{1}, ACC << {2}", "MOVH", Common.Loc (byte0, true), shiftCount);
							}
							goto done;
						case 0x3:
							switch (byte2lo)
							{
								case 0x6:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}{1},*AL", "XPREAD", Common.Loc (byte0, true));
								case 0xC:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}{1},*(pma)", "XPREAD", Common.Loc (byte0, true));
								case 0xD:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}*AL,{1}", "XPWRITE", Common.Loc (byte0, true));
							}
							goto done;
						case 0x4:
							switch (byte2lo)
							{
								case 0x0:
									return String.Format ("{0,-10}ACC,{1}", "ADDCL", Common.Loc (byte0, false));
								case 0x1:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}{1},ACC", "SUBL", Common.Loc (byte0, false));
								case 0x2:
									if(byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,XT,{1}", "QMPYXUL", Common.Loc (byte0, false));
								case 0x3:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,XT,{1}", "IMPYSL", Common.Loc (byte0, false));
								case 0x4:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,XT,{1}", "IMPYL", Common.Loc (byte0, false));
								case 0x5:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,XT,{1}", "QMPYSL", Common.Loc (byte0, false));
								case 0x6:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,XT,{1}", "QMPYAL", Common.Loc (byte0, false));
								case 0x7:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,XT,{1}", "QMPYUL", Common.Loc (byte0, false));
								case 0x8:
									if (byte1hi !=0 )
										goto done;
									return String.Format ("{0,-10}{1},ACC,{2}", "MOVL", Common.Loc (byte0, false), Common.Cond(byte1lo));
								case 0x9:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}{1},ACC", "SUBRL", Common.Loc (byte0, false));
								case 0xA:
									return String.Format ("{0,-10}ACC,#{1} << #16", "OR", lw);
								case 0xB:
									if(byte1 == (0x84 + 0x03))
										return String.Format ("{0,-10}ACC:P,{1},*XAR7++", "DMAC", Common.Loc (byte0, false));
									else if(byte1 == (0xC4 + 0x03))
										return String.Format ("{0,-10}ACC:P,{1},*XAR7", "DMAC", Common.Loc (byte0, false));
									goto done;
								case 0xC:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,XT,{1}", "IMPYAL", Common.Loc (byte0, false));
								case 0xD:
									if(byte1 == (0x84 + 0x03))
										return String.Format ("{0,-10}P,{1},*XAR7++", "IMACL", Common.Loc (byte0, false));
									else if(byte1 == (0xC4 + 0x03))
										return String.Format ("{0,-10}P,{1},*XAR7", "IMACL", Common.Loc (byte0, false));
									goto done;
								case 0xE:
									return String.Format ("{0,-10}ACC,#{1} << #16", "XOR", lw);
								case 0xF:
									if(byte1 == (0x84 + 0x03))
										return String.Format ("{0,-10}P,{1},*XAR7++", "QMACL", Common.Loc (byte0, false));
									else if(byte1 == (0xC4 + 0x03))
										return String.Format ("{0,-10}P,{1},*XAR7", "QMACL", Common.Loc (byte0, false));
									goto done;
							}
							goto done;
						case 0x5:
							switch (byte2lo)
							{
								case 0x0:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,{1}", "MINL", Common.Loc (byte0, false));
								case 0x1:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,{1}", "MAXCUL", Common.Loc (byte0, false));
								case 0x3:
									return String.Format ("{0,-10}ACC,{1}", "ADDUL", Common.Loc (byte0, false));
								case 0x4:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,{1}", "SUBBL", Common.Loc (byte0, false));
								case 0x5:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,{1}", "SUBUL", Common.Loc (byte0, false));
								case 0x7:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,{1}", "ADDUL", Common.Loc (byte0, false));
								case 0x9:
									return String.Format ("{0,-10}P,{1}", "MINCUL", Common.Loc (byte0, false));
								case 0xD:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,{1}", "SUBUL", Common.Loc (byte0, false));
							}
							goto done;
						case 0x6:
							switch (byte2lo)
							{
								case 0x1:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,{1}", "MAXL", Common.Loc (byte0, false));
								case 0x2:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}OVC,{1}", "MOVU", Common.Loc (byte0, true));
								case 0x3:
									if(byte1!=0)
										goto done;
									return String.Format ("{0,-10}ACC,XT,{1}", "QMPYL", Common.Loc (byte0, false));
								case 0x5:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,XT,{1}", "IMPYXUL", Common.Loc (byte0, false));
								case 0x7:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}P,XT,{1}", "QMPYL", Common.Loc (byte0, false));
							}
							goto done;
						case 0x7:
							switch (byte2lo)
							{
								case 0x2:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}AL,{1}", "MAX", Common.Loc (byte0, true));
								case 0x3:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}AH,{1}", "MAX", Common.Loc (byte0, true));
								case 0x4:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}AL,{1}", "MIN", Common.Loc (byte0, true));
								case 0x5:
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}AH,{1}", "MIN", Common.Loc (byte0, true));
							}
							goto done;
						case 0xB:
							// MOVB takes its immediate from the whole of byte1, printed in
							// decimal, and its condition from byte2lo.
							return String.Format ("{0,-10}{1},#{2},{3}", "MOVB", Common.Loc (byte0, true), byte1, Common.Cond(byte2lo));
						case 0xC:
							// BF uses lw as a signed word offset: address 0x3F8000 with lw 0xFFFE
							// adds -2 * 2 = -4, giving 0x3F7FFC.
							logicAddress = (int)uiInstructionAddress + ((short)lw*2);
							return String.Format ("{0,-10}0x{1:X4},{2}  ({3:X8})", "BF", lw, Common.Cond(byte2lo), logicAddress);
						case 0xD:
							// XB and XCALL take the absolute program address 0x3F:pma as target.
							logicAddress = 0x3F0000 | lw;
							return String.Format ("{0,-10}0x{1:X4},{2}  ({3:X8})", "XB", lw, Common.Cond(byte2lo), logicAddress);
						case 0xE:
							// The same absolute target rule as XB above applies, so lw 0x1234
							// gives 0x3F1234.
							logicAddress = 0x3F0000 | lw;
							return String.Format ("{0,-10}0x{1:X4},{2}  ({3:X8})", "XCALL", lw, Common.Cond(byte2lo), logicAddress);
					}
					goto done;
				case 0x76:
					switch (byte2)
					{
						case 0x1F:
							return String.Format ("{0,-10}DP,#{1}", "MOVW", lw);
						case 0x23:
							return String.Format ("{0,-10}IER,#{1}", "OR", lw);
						case 0x26:
							return String.Format ("{0,-10}IER,#{1}", "AND", lw);
						case 0x27:
							return String.Format ("{0,-10}IFR,#{1}", "OR", lw);
						case 0x2F:
							return String.Format ("{0,-10}IFR,#{1}", "AND", lw);
						case 0x3F:
							return String.Format ("{0,-10},#{1}", "IACK", lw);
						default:
							loadSelector = (byte)BitHelper.GetBits ((uint)byte2, 6, 2);
							// The mask keeps the low 22 bits, so 0x76C12345 & 0x3FFFFF = 0x012345,
							// which prints as 00012345.
							addr = uiInstruction & 0x3FFFFF;
							switch (loadSelector)
							{
								case 0x1:
									return String.Format ("{0,-10},#0x{1:X8}", "LCR", addr);
								case 0x2:
									return String.Format ("{0,-10}XAR6,#0x{1:X8}", "MOVL", addr);
								case 0x3:
									return String.Format ("{0,-10}XAR7,#0x{1:X8}", "MOVL", addr);
								default:
									goto done;
							}
					}
				case 0x84:
					return String.Format ("{0,-10}P,{1},*({2:X4})", "XMAC", Common.Loc (byte2, true), lw);
				case 0x8C:
					return String.Format ("{0,-10}P,{1},#{2})", "MPY", Common.Loc (byte2, true), lw);
				case 0x8D:
					addr = uiInstruction & 0x3FFFFF;
					loadSelector = (byte)BitHelper.GetBits ((uint)byte2, 6, 2);
					// The selector prints as the register number and the 22-bit value prints in
					// decimal: selector 2 with addr 0x100 gives "MOVL XAR2,#256".
					return String.Format ("{0,-10}XAR{1},#{2}", "MOVL", loadSelector, addr);
				case 0x8F:
					addr = uiInstruction & 0x3FFFFF;
					loadSelector = (byte)BitHelper.GetBits ((uint)byte2, 6, 2);
					// Selectors 0 and 1 load XAR4 or XAR5. Selectors 2 and 3 share the BAR decode
					// and differ only in EQ versus NEQ.
					switch (loadSelector)
					{
						case 0x0:
							return String.Format ("{0,-10}XAR4,#{1}", "MOVL", addr);
						case 0x1:
							return String.Format ("{0,-10}XAR5,#{1}", "MOVL", addr);
						case 0x2:
						case 0x3:
							// The BAR target is the address plus twice the signed shortLW. The
							// register numbers come from byte2: byte2 0x9A gives selector 2 from
							// bits 6..7, AR3 from bits 3..5 and AR2 from bits 0..2, so it prints
							// "AR3,AR2,EQ".
							targetAddress = (int)uiInstructionAddress + (shortLW*2);
							arRegister = (byte)BitHelper.GetBits ((uint)byte2, 3, 3);
							idxRegister = (byte)BitHelper.GetBits ((uint)byte2, 0, 3);
							if (loadSelector == 0x2)
								return String.Format ("{0,-10}#{1},AR{2},AR{3},EQ  (0x{4:X8})", "BAR", shortLW, arRegister, idxRegister, targetAddress);
							else
								return String.Format ("{0,-10}#{1},AR{2},AR{3},NEQ  (0x{4:X8})", "BAR", shortLW, arRegister, idxRegister, targetAddress);
						default:
							goto done;
					}
				case 0xA4:
					return String.Format ("{0,-10}P,{1},*(#{2})", "XMACD", Common.Loc (byte2, true), lw);
				// UOUT appears under both 0xB0 and 0xBC with the same text, and IN under 0xB4. The
				// port address lw prints in decimal inside *(#...).
				case 0xB0:
					return String.Format ("{0,-10}*(#{1}),{2}", "UOUT", lw, Common.Loc (byte2, true));
				case 0xB4:
					return String.Format ("{0,-10}{1},*(#{2})", "IN", Common.Loc (byte2, true), lw);
				case 0xB5:
					if (bFPUEnabled)
					{
						// Bit 7 of byte2 selects between the immediate form, which prints lw, and
						// the memory-operand form, which is accepted only when byte1 equals 9. In
						// both forms byte2 itself is printed as the first operand.
						if (BitHelper.GetBit (byte2, 7) == 0)
						{
							if (byte1 != 9)
								goto done;
							return String.Format ("{0,-10}{1}, {2}", "RPTB", byte2, Common.Loc (byte0, true));
						}
						return String.Format ("{0,-10}{1}, #{2}", "RPTB", byte2, lw);
					}
					goto done;
				case 0xBC:
					return String.Format ("{0,-10}*(#{1}),{2}", "UOUT", lw, Common.Loc (byte2, true));
				case 0xBD:
					if (bFPUEnabled)
						return String.Format ("{0,-10}{1},{2}", "MOV32", Common.GetFPURegisterMap (lw), Common.Loc (byte2, false));
					goto done;
				case 0xBF:
					if (bFPUEnabled)
						return String.Format ("{0,-10}{1},{2}", "MOV32", Common.Loc (byte2, false), Common.GetFPURegisterMap (lw));
					goto done;
				case 0xCC:
					return String.Format ("{0,-10}AL,{1},#{2}", "AND", Common.Loc (byte2, true), lw);
				case 0xCD:
					return String.Format ("{0,-10}AH,{1},#{2}", "AND", Common.Loc (byte2, true), lw);
				case 0xE0:
					if (bFPUEnabled)
					{
						// Four three-bit register fields at bits 8, 11, 14 and 17 feed a parallel
						// pair. byte2hi picks MPYF32, ADDF32 or SUBF32 for the first half, and the
						// second half always stores fpuReg1 to the location from byte0. The two
						// halves are joined with " || ".
						fpuReg1 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 8, 3)));
						fpuReg2 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 11, 3)));
						fpuReg3 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 14, 3)));
						fpuRegCode = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 17, 3)));

						switch (byte2hi)
						{
							case 0x0:
								opcode1 = string.Format ("{0,-10}{1},{2},{3}", "MPYF32", fpuReg2, fpuReg3, fpuRegCode);
								opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32", Common.Loc (byte0, false), fpuReg1);
								return opcode1 + " || " + opcode2;
							case 0x1:
								opcode1 = string.Format ("{0,-10}{1},{2},{3}", "ADDF32", fpuReg2, fpuReg3, fpuRegCode);
								opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32", Common.Loc (byte0, false), fpuReg1);
								return opcode1 + " || " + opcode2;
							case 0x2:
								opcode1 = string.Format ("{0,-10}{1},{2},{3}", "SUBF32", fpuReg2, fpuReg3, fpuRegCode);
								opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32", Common.Loc (byte0, false), fpuReg1);
								return opcode1 + " || " + opcode2;
							default:
								goto done;
						}
					}
					goto done;
				case 0xE2:
					if (bFPUEnabled)
					{
						switch(byte2hi)
						{
							case 0x0:
								// byte2hi selects the move or conversion form. Wherever byte1 is
								// passed to GetFPUReg, the checks before it limit byte1 to 0..7,
								// and other byte1 values go to done.
								if (byte2lo==0)		// MOV32     mem32,STF 
								{
									if (byte1!=0)
										goto done;
									return String.Format ("{0,-10}{1},STF", "MOV32", Common.Loc (byte0, false)); 
								}
								else if (byte2lo==3)	// MOV32     mem32,R0H
								{
									if (byte1 > 7)
										goto done;
									return String.Format ("{0,-10}{1},{2}", "MOV32", Common.Loc (byte0, false), Common.GetFPUReg (byte1));
								}
								else
									goto done;

							case 0x1:
								if ((byte2lo != 3)||(byte1hi != 0)||(BitHelper.GetBit (byte1lo, 3)!=0))
									goto done;
								return String.Format ("{0,-10}{1},{2}", "MOV16",Common.Loc (byte0,true), Common.GetFPUReg (byte1));

							case 0x2:
								if ((byte2lo != 3)||(byte1hi != 0)||(BitHelper.GetBit (byte1lo, 3)!=0))
									goto done;
								return String.Format ("{0,-10}{1},{2}", "MOVD32",Common.Loc (byte0, false), Common.GetFPUReg (byte1));

							case 0x5:
								if ((byte2lo != 0)||(byte1hi >>2 != 0)) 
									goto done;
								// MACF32 takes its two register numbers from byte0 bits 3..5 and
								// 0..2, and its memory operand from byte0 too. byte0 0x1A gives
								// registers 3 and 2. byte1 may be anything from 0 to 0x3F.
								return String.Format ("{0,-10}{1},{2},{3},*XAR7++", "MACF32",  Common.GetFPUReg((byte)(byte0>>3 & 7)), Common.GetFPUReg((byte)(byte0 & 7)), Common.Loc(byte0, false)); 

							case 0x8:
								if ((byte2lo==8)&&(byte1hi==0)&&(BitHelper.GetBit (byte1lo, 3) == 0))
									return String.Format ("{0,-10}{1},{2}", "I32TOF32", Common.GetFPUReg(byte1), Common.Loc(byte0, false)); 
								else if ((byte2lo==0)&&(byte1hi==0)&&(byte1lo==0))
									return String.Format ("{0,-10}{1},{2}", "MOV32", "STF", Common.Loc(byte0, false));
								else if ((byte2lo==4)&&(byte1hi==0)&&(BitHelper.GetBit (byte1, 3) == 0))
									return String.Format ("{0,-10}{1},{2}", "UI32TOF32", Common.GetFPUReg(byte1), Common.Loc(byte0, false)); 
								else 
									goto done;

							case 0xA:
								if (byte1 >7)
									goto done;
								// byte2lo 0xF means no condition, so the suffix stays empty. Any
								// other value appends ",cond", giving "MOV32 reg,loc" versus
								// "MOV32 reg,loc,cond".
								condSuffix = string.Empty;
								if (byte2lo!=0xF)
									condSuffix = "," + Common.Cond(byte2lo);
								return String.Format ("{0,-10}{1},{2}{3}", "MOV32", Common.GetFPUReg(byte1), Common.Loc(byte0, false), condSuffix); 

							case 0xC:
								if ((byte2lo != 0x4)||(byte1hi != 0)||(BitHelper.GetBit (byte1lo, 3)!=0))
									goto done;
								return String.Format ("{0,-10}{1},{2}", "UI16TOF32", Common.GetFPUReg(byte1), Common.Loc(byte0, true));
						}
						goto done;
					}
					goto done;
				case 0xE3:
					if (bFPUEnabled)
					{
						// Register fields for the parallel forms come from byte1 bits 3..5, from
						// word bits 14..16 and from byte3. The move target comes from byte1 bits
						// 0..2, and the second half always loads that target from the location in
						// byte0.
						fpuReg1		= Common.GetFPUReg ((byte)(BitHelper.GetBits ((uint)byte1, 3, 3)));
						fpuReg2		= Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction >> 14, 0, 3)));
						fpuReg3		= Common.GetFPUReg ((byte)(BitHelper.GetBits ((uint)byte3, 1, 3)));
						fpuRegCode	= Common.GetFPUReg ((byte)(BitHelper.GetBits ((uint)byte1, 0, 3)));

						switch (byte2hi)
						{
							case 0x0:
								opcode1 = string.Format ("{0,-10}{1},{2},{3}", "MPYF32", fpuReg1, fpuReg2, fpuReg3);
								opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32", fpuRegCode, Common.Loc(byte0, false) );
								return opcode1 + " || " + opcode2;
							case 0x1:
								opcode1 = string.Format ("{0,-10}{1},{2},{3}", "ADDF32", fpuReg1, fpuReg2, fpuReg3);
								opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32", fpuRegCode, Common.Loc(byte0, false) );
								return opcode1 + " || " + opcode2;
							case 0x2:
								opcode1 = string.Format ("{0,-10}{1},{2},{3}", "SUBF32", fpuReg1, fpuReg2, fpuReg3);
								opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32",  fpuRegCode, Common.Loc(byte0, false) );
								return opcode1 + " || " + opcode2;
							case 0x3:
								// The two MACF32 forms, cases 3 and 0xC, differ only in the fixed
								// register pair printed first.
								opcode1 = string.Format ("{0,-10}{1},{2},{3},{4}", "MACF32", "R3H,R2H", fpuReg1, fpuReg2, fpuReg3);
								opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32", fpuRegCode, Common.Loc(byte0, false) );
								return opcode1 + " || " + opcode2;
							case 0xC:
								opcode1 = string.Format ("{0,-10}{1},{2},{3},{4}", "MACF32", "R7H,R6H", fpuReg1, fpuReg2, fpuReg3);
								opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32", fpuRegCode, Common.Loc(byte0, false) );
								return opcode1 + " || " + opcode2;
						}
						goto done;
					}
					goto done;
				case 0xE6:
					if (bFPUEnabled)
					{
						// Two register fields come from byte0: bits 0..2 give fpuReg1 and bits
						// 3..5 give fpuReg2, so byte0 0x0A gives indices 2 and 1.
						fpuReg1 = Common.GetFPUReg ((byte)(BitHelper.GetBits ((uint)byte0, 0, 3)));
						fpuReg2 = Common.GetFPUReg ((byte)(BitHelper.GetBits ((uint)byte0, 3, 3)));

						switch (byte2hi)
						{
							// Each of SETFLG and SAVE spans four byte2hi values, so it decodes for
							// any of them. Both print the two 11-bit fields of the word in
							// decimal.
							case 0x0:
							case 0x1:
							case 0x2:
							case 0x3:
								return String.Format ("{0,-10}#{1},#{2}", "SETFLG", BitHelper.GetBits (uiInstruction, 11, 11), BitHelper.GetBits (uiInstruction, 0, 11));

							case 0x4:
							case 0x5:
							case 0x6:
							case 0x7:
								return String.Format ("{0,-10}#{1},#{2}", "SAVE", BitHelper.GetBits (uiInstruction, 11, 11), BitHelper.GetBits (uiInstruction, 0, 11));

							case 0x8:
							{
								// Conversions need byte1lo zero and byte0 below 0x40, meaning its
								// top two bits are clear. The 8-bit field starting at bit 12 then
								// names the conversion, and unlisted values go to done.
								if (byte1lo != 0 || byte0hi >> 2 != 0)
									goto done;
								switch (BitHelper.GetBits (uiInstruction, 12, 8))
								{
							        case 0xC0 : 
										return String.Format ("{0,-10}{1},{2}", "F32TOI16", fpuReg1, fpuReg2); 
							        case 0xC8 : 
										return String.Format ("{0,-10}{1},{2}", "F32TOI16R", fpuReg1, fpuReg2); 
							        case 0x80 : 
										return String.Format ("{0,-10}{1},{2}", "F32TOI32", fpuReg1, fpuReg2); 
							        case 0xE0 : 
										return String.Format ("{0,-10}{1},{2}", "F32TOUI16", fpuReg1, fpuReg2); 
							        case 0xE8 : 
										return String.Format ("{0,-10}{1},{2}", "F32TOUI16R", fpuReg1, fpuReg2); 
							        case 0xA0 : 
										return String.Format ("{0,-10}{1},{2}", "F32TOUI32", fpuReg1, fpuReg2); 
							        case 0xD0 : 
										return String.Format ("{0,-10}{1},{2}", "I16TOF32", fpuReg1, fpuReg2); 
							        case 0x90 : 
										return String.Format ("{0,-10}{1},{2}", "I32TOF32", fpuReg1, fpuReg2); 
							        case 0xF0 : 
										return String.Format ("{0,-10}{1},{2}", "UI16TOF32", fpuReg1, fpuReg2); 
							        case 0xB0 : 
										return String.Format ("{0,-10}{1},{2}", "UI32TOF32", fpuReg1, fpuReg2); 
									default:
										goto done;
								}
							}

							case 0x9:
								// With byte1 zero and byte0 below 0x40, byte2lo picks a
								// one-operand FPU op. Otherwise the word may still be a parallel
								// MAXF32 or MINF32 with MOV32, which needs byte1hi zero and takes
								// its move registers from bits 6..8 and 9..11.
								if (byte1hi == 0 && byte1lo == 0 && byte0hi >> 2 == 0)
								{
									switch (byte2lo)
									{
										case 0x5:	// ABSF32
											return String.Format ("{0,-10}{1},{2}", "ABSF32", fpuReg1, fpuReg2); 

										case 0x4:	// CMPF32
											return String.Format ("{0,-10}{1},{2}", "CMPF32", fpuReg1, fpuReg2); 

										case 0x3:	// EINVF32
											return String.Format ("{0,-10}{1},{2}", "EINVF32", fpuReg1, fpuReg2); 

										case 0x2:	// EISQRTF32
											return String.Format ("{0,-10}{1},{2}", "EISQRTF32", fpuReg1, fpuReg2); 

										case 0x6:	// MAXF32
											return String.Format ("{0,-10}{1},{2}", "MAXF32", fpuReg1, fpuReg2); 

										case 0x7:	// MINF32
											return String.Format ("{0,-10}{1},{2}", "MINF32", fpuReg1, fpuReg2); 

										default:
											goto done;
									}
								}

								if (byte1hi != 0)
									goto done;
								fpuReg3 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 6, 3)));
								fpuReg4 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 9, 3)));
								if (byte2lo==0xC)
								{
									opcode1 = string.Format ("{0,-10}{1},{2}", "MAXF32", fpuReg1, fpuReg2);
									opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32", fpuReg3, fpuReg4); 
									return opcode1 + " || " + opcode2;
								}
								else if (byte2lo == 0xD)
								{
									opcode1 = string.Format ("{0,-10}{1},{2}", "MINF32", fpuReg1, fpuReg2);
									opcode2 = string.Format ("{0,-10}{1},{2}", "MOV32", fpuReg3, fpuReg4); 
									return opcode1 + " || " + opcode2;
								}
								goto done;

							case 0xA:
								// NEGF32 and SWAPF append the condition from byte2lo without a
								// check, so all sixteen values decode.
								return String.Format ("{0,-10}{1},{2},{3}", "NEGF32", fpuReg1, fpuReg2, Common.Cond (byte2lo));

							case 0xC:
								// byte2lo 8 is I16TOF32 from a 16-bit location. Every other
								// byte2lo is a register-to-register MOV32 with an optional
								// condition.
								if (byte2lo==8)
								{
									fpuReg = Common.GetFPUReg (byte1);
									return String.Format ("{0,-10}{1},{2}", "I16TOF32", fpuReg, Common.Loc(byte0, true));
								}
								else
								{
									condSuffix = string.Empty;
									if (byte2lo!=0xF)
										condSuffix = "," + Common.Cond (byte2lo);
									return String.Format ("{0,-10}{1},{2}{3}", "MOV32", fpuReg1, fpuReg2, condSuffix);// without condition CND = 0xf
								}

							case 0xE:
								return String.Format ("{0,-10}{1},{2},{3}", "SWAPF", fpuReg1, fpuReg2, Common.Cond (byte2lo));

							case 0xF:
								return String.Format ("{0,-10}{1},{2}", "FRACF32", fpuReg1, fpuReg2);
						}
						goto done;
					}
					goto done;
				case 0xE7:
					if (bFPUEnabled)
					{
						// Three register fields at bits 0..2, 3..5 and 6..8. Cases 0 to 2 require
						// byte2lo zero and byte1 at most 1, because bits 1..7 of byte1 must be
						// clear.
						fpuReg1 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 0, 3)));
						fpuReg2 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 3, 3)));
						fpuReg3 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 6, 3)));

						switch (byte2hi)
						{
							case 0x0:
								if (byte2lo != 0x0  || BitHelper.GetBits ((uint)byte1, 1, 7) != 0)
									goto done;
								return String.Format ("{0,-10}{1},{2},{3}", "MPYF32", fpuReg1, fpuReg2, fpuReg3);

							case 0x1:
								if (byte2lo != 0x0  || BitHelper.GetBits ((uint)byte1, 1, 7) != 0)
									goto done;
								return String.Format ("{0,-10}{1},{2},{3}", "ADDF32", fpuReg1, fpuReg2, fpuReg3);

							case 0x2:
								if (byte2lo != 0x0  || BitHelper.GetBits ((uint)byte1, 1, 7) != 0)
									goto done;
								return String.Format ("{0,-10}{1},{2},{3}", "SUBF32", fpuReg1, fpuReg2, fpuReg3);

							case 0x4:
								if (BitHelper.GetBits (uiInstruction, 18, 2) != 0)
									goto done;
								return String.Format ("{0,-10}{1},{2},{3}", "?????" , fpuReg1, fpuReg2, fpuReg3);

							case 0x5:
								if (BitHelper.GetBits (uiInstruction, 18, 2) != 0)
									goto done;
								// The parallel MPYF32 || SUBF32 uses six three-bit register fields
								// from bit 0 up to bit 17, and bits 18..19 must be clear.
								fpuReg4 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 9, 3)));
								fpuReg5 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 12, 3)));
								fpuReg6 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 15, 3)));
								opcode1 = string.Format ("{0,-10}{1},{2},{3}", "MPYF32", fpuReg1, fpuReg2, fpuReg3);
								opcode2 = string.Format ("{0,-10}{1},{2},{3}", "SUBF32", fpuReg4, fpuReg5, fpuReg6);
								return opcode1 + " || " + opcode2; 
						}
						goto done;
					}
					goto done;
				case 0xE8:
					if (bFPUEnabled)
					{
						// Bit 19 picks MOVIZ when 0 or MOVXI when 1. Both print the 16-bit field
						// starting at bit 3 as four hex digits, so 0x1234 prints "#0x1234".
						fpuRegDest  = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 0, 3)));
						if (BitHelper.GetBit (uiInstruction, 19)==0)
						{
							value = BitHelper.GetBits (uiInstruction, 3, 16);
							return String.Format ("{0,-10}{1},#0x{2:X4}", "MOVIZ", fpuRegDest, value); 
						}
						else if (BitHelper.GetBit (uiInstruction, 19)==1)
						{
							value = BitHelper.GetBits (uiInstruction, 3, 16);
							return String.Format ("{0,-10}{1},#0x{2:X4}", "MOVXI", fpuRegDest, value); 
						}
						else
						{
							switch (byte2hi)
							{
								case 0x1:
									if (BitHelper.GetBit (uiInstruction, 19)!=0)
										goto done;
									fpuValue = BitHelper.GetBits (uiInstruction, 3, 16);
									return String.Format ("{0,-10}{1},#0x{2:X4}", "CMPF32", fpuRegDest, fpuValue); 
								case 0x2:
									if (BitHelper.GetBit (uiInstruction, 19)!=0)
										goto done;
									fpuValue = BitHelper.GetBits (uiInstruction, 3, 16);
									return String.Format ("{0,-10}{1},#0x{2:X4}", "MAXF32", fpuRegDest, fpuValue); 
								case 0x3:
									if (BitHelper.GetBit (uiInstruction, 19)!=0)
										goto done;
									fpuValue = BitHelper.GetBits (uiInstruction, 3, 16);
									return String.Format ("{0,-10}{1},#0x{2:X4}", "MINF32", fpuRegDest, fpuValue); 
							}

							if (byte2hi >>2 == 0x1)
							{
								fpuReg2 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 3, 3)));
								fpuValue = BitHelper.GetBits (uiInstruction, 6, 16);
								return String.Format ("{0,-10}{1},{2},#0x{3:X4}", "MPYF32", fpuRegDest, fpuReg2, fpuValue); 
							}
							else if (byte2hi >>2 == 0x2)
							{
								fpuReg2 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 3, 3)));
								fpuValue = BitHelper.GetBits (uiInstruction, 6, 16);
								return String.Format ("{0,-10}{1},{2},#0x{3:X4}", "ADDF32", fpuRegDest, fpuReg2, fpuValue); 
							}
							else if (byte2hi >>2 == 0x3)
							{
								fpuReg2 = Common.GetFPUReg ((byte)(BitHelper.GetBits (uiInstruction, 3, 3)));
								fpuValue = BitHelper.GetBits (uiInstruction, 6, 16);
								return String.Format ("{0,-10}{1},#0x{2:X4},{3}", "SUBF32", fpuRegDest, fpuValue, fpuReg2); 
							}
						}
						goto done;
					}
					goto done;

				case 0xF4:
					// MOV between the location from byte2 and a data address printed as "*(0:lw)"
					// in decimal. 0xF4 prints the address first and 0xF5 prints the location
					// first.
					return String.Format ("{0,-10}*(0:{1}),{2}", "MOV", lw, Common.Loc(byte2, true));
				case 0xF5:
					return String.Format ("{0,-10}{1},*(0:{2})", "MOV", Common.Loc(byte2, true), lw);
					
				case 0xFF:
					// byte2hi 0..2 give SUB, ADD and MOV of lw into ACC, with the shift byte2lo
					// printed only when non-zero. byte2hi 0xE is a conditional branch with its
					// condition from byte2lo.
					switch (byte2hi)
					{
						case 0x0:
							if (byte2lo > 0)
								return String.Format ("{0,-10}ACC,#{1}<<#{2}", "SUB", lw, byte2lo);
							else
								return String.Format ("{0,-10}ACC,#{1}", "SUB", lw);
						case 0x1:
							if (byte2lo > 0)
								return String.Format ("{0,-10}ACC,#{1}<<#{2}", "ADD", lw, byte2lo);
							else
								return String.Format ("{0,-10}ACC,#{1}", "ADD", lw);
						case 0x2:
							if (byte2lo > 0)
								return String.Format ("{0,-10}ACC,#{1}<<#{2}", "MOV", lw, byte2lo);
							else
								return String.Format ("{0,-10}ACC,#{1}", "MOV", lw);
						case 0xE:
							// Address 0x3F8010 with shortLW 8 gives 0x3F8010 + 16 = 0x3F8020, and
							// shortLW -1 gives 0x3F800E.
							logicAddress = (int)uiInstructionAddress + (shortLW*2);
							cond = Common.Cond (byte2lo);
							return String.Format ("{0,-10}{1},{2}  (0x{3:X8})", "B", shortLW, cond, logicAddress);
						default:
							goto done;
					}
					
				// These three opcodes are listed only to end at done, exactly as the default case
				// does.
				case 0xE1:
				case 0xE4:
				case 0xE5:
					goto done;

				default:
					goto done;
			}

			// This is the single exit for every rejected or unlisted pattern. The '?' in "???" is
			// what DisassembleInstruction tests in order to return false.
			done:return "???";
		}

		/// <summary>
		/// One instance serves every call of Disassemble. Each call overwrites it at its start, and
		/// nothing else in this class reads it.
		/// </summary>
		private static Int32Union s_union = new Int32Union();
	}
}
