/*
 * Turns one 32-bit MIPS instruction word into a line of assembler text appended to a caller's
 * StringBuilder, and reports whether the word was recognised and allowed. DisassembleInstruction
 * slices the fields out of the word with BitHelper up front, then walks nested switches on the
 * major opcode and, where needed, the function, rs or rt field, to pick a mnemonic and an operand
 * layout. Each recognised case also records a set of ISA flags, which are tested against the
 * caller's allowed set once decoding ends. Text that passes is rewritten by ReplaceRegisterNames,
 * which swaps selected numeric registers for symbolic names, before the method returns true.
 */
using PELTELOR.ElreVia.Utilities;
using System.Text;

namespace PELTELOR.ElreVia.CodeMIPS
{
	/// <summary>
	/// Abstract and holding only static members, so callers use it through the type name rather
	/// than through an instance.
	/// </summary>
	public abstract class MIPSDisassembler
	{
		/// <summary>
		/// Returns true after appending the decoded text. Every false return from the switches
		/// happens before anything is appended for that word. The one exception is a recognised
		/// instruction whose flags share no bit with isaCodeGenerator: its mnemonic stays in sb,
		/// followed by "Incompatible Instruction". uiStartAddress is the address of this
		/// instruction word and is used only to turn PC-relative branch offsets into absolute
		/// targets.
		/// </summary>
		public static bool DisassembleInstruction(uint uiInstruction, uint uiStartAddress, StringBuilder sb, ISA isaCodeGenerator)
		{
			// The NOP word short-circuits, so it is emitted without the ISA compatibility test and
			// without register renaming.
			if (uiInstruction == MIPS.MIPS_NOP)
			{
				sb.Append("NOP");
				return true;
			}
			
			// Fields by bit position: opcode 26-31, rs 21-25, rt 16-20, rd 11-15, sa 6-10,
			// function 0-5. The 16-bit immediate and the 26-bit jump index overlap these fields,
			// so all of them are extracted and each case reads only the ones its format uses.
			byte opcode = (byte) (BitHelper.GetBits(uiInstruction, 26, 6));
			byte rs = (byte) (BitHelper.GetBits(uiInstruction, 21, 5));
			byte rt = (byte) (BitHelper.GetBits(uiInstruction, 16, 5));
			ushort uOffset = (ushort) (BitHelper.GetBits(uiInstruction, 0, 16));
			// The cast through short sign-extends the immediate, so 0xFFF0 becomes -16. uOffset
			// keeps 0xFFF0 for the cases that print the raw value in hex.
			int iOffset = (short) uOffset;
			uint uiAddress = BitHelper.GetBits(uiInstruction, 0, 26);
			byte rd = (byte) (BitHelper.GetBits(uiInstruction, 11, 5));
			byte sa = (byte) (BitHelper.GetBits(uiInstruction, 6, 5));
			byte function = (byte) (BitHelper.GetBits(uiInstruction, 0, 6));
			// Starts with no flags. Each case that accepts the instruction assigns ID before
			// breaking, and the compatibility test after the switch reads it.
			ISA ID = (ISA) 0;
			

			// The major opcode either names a complete instruction or selects a sub-table: 0 by
			// function, 1 by rt, 16 and 17 by rs, and 19 and 28 by function. Any opcode without a
			// case returns false.
			switch(opcode)
			{
					// SPECIAL
				case 0 :
					switch(function)
					{
							// SLL
						case 0 :
							// Constant shifts print rd, then rt, then the 5-bit sa amount in
							// decimal.
							sb.AppendFormat("SLL    \t${0:D}, ${1:D}, {2:D}", rd, rt, sa);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// MOVF, MOVT
						case 1 :
							// The condition-code number in bits 18-20 is printed only when it is
							// nonzero: cc 0 gives "MOVF $d, $s" and cc 2 gives "MOVF $d, $s, 2".
							// Bit 16 chooses between MOVT and MOVF.
							byte movCc = (byte)(BitHelper.GetBits(uiInstruction, 18, 3));
							string stMovCc = string.Empty;
							if( movCc != 0 ) {
								stMovCc = string.Format(", {0:D}", movCc);
							}
							byte movTf = (byte)(BitHelper.GetBit(uiInstruction, 16));
							if( movTf == 0 ) {
								sb.AppendFormat("MOVF   \t${0:D}, ${1:D}{2}", rd, rs, stMovCc);
							}
							else {
								sb.AppendFormat("MOVT   \t${0:D}, ${1:D}{2}", rd, rs, stMovCc);
							}
							ID = ISA.MISA_FP | ISA.MISA_32 | ISA.MISA_IV;
							break;
							// SRL
						case 2 :
							sb.AppendFormat("SRL    \t${0:D}, ${1:D}, {2:D}", rd, rt, sa);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// SRA
						case 3 :
							sb.AppendFormat("SRA    \t${0:D}, ${1:D}, {2:D}", rd, rt, sa);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// SLLV
						case 4 :
							// Variable shifts take the amount from register rs, which is listed
							// last, in place of the sa field used by the constant forms.
							sb.AppendFormat("SLLV   \t${0:D}, ${1:D}, ${2:D}", rd, rt, rs);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// SRLV
						case 6 :
							sb.AppendFormat("SRLV   \t${0:D}, ${1:D}, ${2:D}", rd, rt, rs);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// SRAV
						case 7 :
							sb.AppendFormat("SRAV   \t${0:D}, ${1:D}, ${2:D}", rd, rt, rs);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// JR
						case 8 :
							// Register jumps print only rs, the register that holds the target.
							// JALR also prints rd first.
							sb.AppendFormat("JR     \t${0:D}", rs);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// JALR
						case 9 :
							sb.AppendFormat("JALR   \t${0:D}, ${1:D}", rd, rs);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// MOVZ
						case 10:
							// Conditional moves print rd, rs and rt in that order, with rt as the
							// tested register.
							sb.AppendFormat("MOVZ   \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_32 | ISA.MISA_IV;
							break;
							// MOVN
						case 11:
							sb.AppendFormat("MOVN   \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_32 | ISA.MISA_IV;
							break;
							// SYSCALL
						case 12:
							// The 20-bit code in bits 6-25 is printed in hex. BREAK below reads
							// the same bits.
							uint code = BitHelper.GetBits(uiInstruction, 6, 20);
							sb.AppendFormat("SYSCALL\t0x{0:X}", code);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// BREAK
						case 13:
							uint breakCode = BitHelper.GetBits(uiInstruction, 6, 20);
							sb.AppendFormat("BREAK  \t0x{0:X}", breakCode);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// SYNC
						case 15:
							// SYNC prints the 5-bit field at bits 6-10 in hex.
							byte chint = (byte)(BitHelper.GetBits(uiInstruction, 6, 5));
							sb.AppendFormat("SYNC   \t0x{0:X}", chint);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

							// MFHI
						case 16:
							sb.AppendFormat("MFHI   \t${0:D}", rd);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// MTHI
						case 17:
							sb.AppendFormat("MTHI   \t${0:D}", rs);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// MFLO
						case 18:
							sb.AppendFormat("MFLO   \t${0:D}", rd);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// MTLO
						case 19:
							sb.AppendFormat("MTLO   \t${0:D}", rs);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 20:
							// The 64-bit variable shifts use the same rd, rt, rs layout as their
							// 32-bit counterparts but carry MISA_III and MISA_64 flags.
							sb.AppendFormat("DSLLV  \t${0:D}, ${1:D}, ${2:D}", rd, rt, rs);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 22:
							sb.AppendFormat("DSRLV  \t${0:D}, ${1:D}, ${2:D}", rd, rt, rs);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 23:
							sb.AppendFormat("DSRAV  \t${0:D}, ${1:D}, ${2:D}", rd, rt, rs);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 24:
							// Multiply and divide write no general register, so only the two
							// source registers rs and rt are printed.
							sb.AppendFormat("MULT   \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 25:
							sb.AppendFormat("MULTU  \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 26:
							sb.AppendFormat("DIV    \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 27:
							sb.AppendFormat("DIVU   \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 28:
							sb.AppendFormat("DMULT  \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 29:
							sb.AppendFormat("DMULTU \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 30:
							sb.AppendFormat("DDIV   \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 31:
							sb.AppendFormat("DDIVU  \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 32:
							sb.AppendFormat("ADD    \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 33:
							sb.AppendFormat("ADDU   \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 34:
							sb.AppendFormat("SUB    \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 35:
							sb.AppendFormat("SUBU   \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 36:
							sb.AppendFormat("AND    \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 37:
							sb.AppendFormat("OR     \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 38:
							sb.AppendFormat("XOR    \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 39:
							sb.AppendFormat("NOR    \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

							// SLT
						case 42:
							sb.AppendFormat("SLT    \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
							// SLTU
						case 43:
							sb.AppendFormat("SLTU   \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 44:
							sb.AppendFormat("DADD   \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 45:
							sb.AppendFormat("DADDU  \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 46:
							sb.AppendFormat("DSUB   \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 47:
							sb.AppendFormat("DSUBU  \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 48:
							// Trap-on-condition instructions carry a 10-bit code in bits 6-15,
							// printed in hex after the two compared registers.
							ushort code1 = (ushort) (BitHelper.GetBits(uiInstruction, 6, 10));;
							sb.AppendFormat("TGE    \t${0:D}, ${1:D}, 0x{2:X}", rs,rt,code1);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 49:
							ushort code2 = (ushort) (BitHelper.GetBits(uiInstruction, 6, 10));
							sb.AppendFormat("TGEU   \t${0:D}, ${1:D}, 0x{2:X}", rs,rt,code2);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 50:
							ushort code3 = (ushort) (BitHelper.GetBits(uiInstruction, 6, 10));
							sb.AppendFormat("TLT    \t${0:D}, ${1:D}, 0x{2:X}", rs,rt,code3);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 51:
							ushort code4 = (ushort) (BitHelper.GetBits(uiInstruction, 6, 10));
							sb.AppendFormat("TLTU   \t${0:D}, ${1:D}, 0x{2:X}", rs,rt,code4);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 52:
							ushort code5 = (ushort) (BitHelper.GetBits(uiInstruction, 6, 10));
							sb.AppendFormat("TEQ    \t${0:D}, ${1:D}, 0x{2:X}", rs,rt,code5);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 54:
							ushort code6 = (ushort) (BitHelper.GetBits(uiInstruction, 6, 10));
							sb.AppendFormat("TNE    \t${0:D}, ${1:D}, 0x{2:X}", rs,rt,code6);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 56:
							sb.AppendFormat("DSLL   \t${0:D}, ${1:D}, {2:D}", rd, rt, sa);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 58:
							sb.AppendFormat("DSRL   \t${0:D}, ${1:D}, {2:D}", rd, rt, sa);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 59:
							sb.AppendFormat("DSRA   \t${0:D}, ${1:D}, {2:D}", rd, rt, sa);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 60:
							// The printed amount is the raw sa field, so a doubleword shift by 36
							// appears as DSLL32 with 4. The extra 32 lives in the mnemonic only.
							sb.AppendFormat("DSLL32 \t${0:D}, ${1:D}, {2:D}", rd, rt, sa);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 62:
							sb.AppendFormat("DSRL32 \t${0:D}, ${1:D}, {2:D}", rd, rt, sa);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						case 63:
							sb.AppendFormat("DSRA32 \t${0:D}, ${1:D}, {2:D}", rd, rt, sa);
							ID = ISA.MISA_III | ISA.MISA_64;
							break;

						default :
							return false;
					}
					break;
					// REGIMM
				case 1 :
					// The target is the signed offset times 4 added to the address of the
					// following word. For example, with start 0x1000, immediate 0xFFFF gives -1,
					// then -4, then target 0x1000, and immediate 0x0010 gives 64, then target
					// 0x1044.
					int code1r = iOffset << 2;
					uint bgeaddr = (uint)(uiStartAddress + 4 + code1r);

					// Here rt selects the operation instead of naming a register, so rt is never
					// printed in these cases.
					switch((byte) (BitHelper.GetBits(uiInstruction, 16, 5)))
					{
						case 0 :
							sb.AppendFormat("BLTZ   \t${0:D}, 0x{1:X}", rs, bgeaddr );
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 1 :
							sb.AppendFormat("BGEZ   \t${0:D}, 0x{1:X}", rs, bgeaddr );
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 8 :
							// Immediate traps print the raw 16-bit immediate in hex, not the
							// sign-extended value, so -1 appears as 0xFFFF.
							sb.AppendFormat("TGEI   \t${0:D}, 0x{1:X}", rs, uOffset);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 9 :
							sb.AppendFormat("TGEIU  \t${0:D}, 0x{1:X}", rs, uOffset);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 10 :
							sb.AppendFormat("TLTI   \t${0:D}, 0x{1:X}", rs, uOffset);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 11 :
							sb.AppendFormat("TLTIU  \t${0:D}, 0x{1:X}", rs, uOffset);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 12 :
							sb.AppendFormat("TEQI   \t${0:D}, 0x{1:X}", rs, uOffset);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 14 :
							sb.AppendFormat("TNEI   \t${0:D}, 0x{1:X}", rs, uOffset);
							ID = ISA.MISA_II | ISA.MISA_32;
							break;

						case 16 :
							sb.AppendFormat("BLTZAL \t${0:D}, 0x{1:X}", rs, bgeaddr );
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						case 17 :
							sb.AppendFormat("BGEZAL \t${0:D}, 0x{1:X}", rs, bgeaddr );
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

						default :
							return false;
					}
					break;
					// J
				case 2 :
					// Prints the 26-bit index field unchanged. It is neither shifted left by 2 nor
					// combined with any bits of uiStartAddress.
					sb.AppendFormat("J      \t0x{0:X}", uiAddress );
					ID = ISA.MISA_I | ISA.MISA_32;
					break;
					// JAL
				case 3 :
					sb.AppendFormat("JAL    \t0x{0:X}", uiAddress );
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// BEQ, BNE, BLEZ, BGTZ
				case 4 :
				case 5 :
				case 6 :
				case 7 :
					// uOffset is promoted to int before the shift, and the cast to short keeps the
					// low 16 bits of the shifted value, which is then sign-extended. So 0xFFFF
					// yields -4 and 0x0003 yields 12.
					short code7r = (short) (uOffset << 2);
					// Worked example: start 0x2000 with immediate 3 gives 0x2000 + 4 + 12 =
					// 0x2010.
					uint branchAddr = (uint) (uiStartAddress + 4 + code7r);

					// The four opcodes share the target calculation above. The outer case list
					// guarantees that one of these inner cases matches, so no default is needed.
					switch(opcode)
					{
							// BEQ
						case 4 :
							ID = ISA.MISA_I | ISA.MISA_32;
							// BEQ comparing register 0 with itself always branches, so it is
							// printed as unconditional B with only the target.
							if( rs == 0 && rt == 0 ) {
								sb.AppendFormat("B      \t0x{0:X}", branchAddr);
							}
							else {
								sb.AppendFormat("BEQ    \t${0:D}, ${1:D}, 0x{2:X}", rs, rt, branchAddr);
							}
							break;

							// BNE
						case 5 :
							sb.AppendFormat("BNE    \t${0:D}, ${1:D}, 0x{2:X}", rs, rt, branchAddr);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

							// BLEZ
						case 6 :
							sb.AppendFormat("BLEZ   \t${0:D}, 0x{1:X}", rs, branchAddr);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;

							// BGTZ
						case 7 :
							sb.AppendFormat("BGTZ   \t${0:D}, 0x{1:X}", rs, branchAddr);
							ID = ISA.MISA_I | ISA.MISA_32;
							break;
					}
					break;

				case 8 :
					// Add and set-less-than immediates print rt as the destination and the
					// sign-extended immediate in decimal, so 0xFFF0 prints as -16. SLTIU below
					// prints it the same way.
					sb.AppendFormat("ADDI   \t${0:D}, ${1:D}, {2:D}", rt, rs, iOffset);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

				case 9 :
					sb.AppendFormat("ADDIU  \t${0:D}, ${1:D}, {2:D}", rt, rs, iOffset);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// SLTI
				case 10:
					sb.AppendFormat("SLTI   \t${0:D}, ${1:D}, {2:D}", rt, rs, iOffset);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;
					// SLTIU
				case 11:
					sb.AppendFormat("SLTIU  \t${0:D}, ${1:D}, {2:D}", rt, rs, iOffset);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

				case 12 :
					// Logical immediates and LUI print the unsigned 16-bit value in hex, because
					// these operations do not sign-extend it.
					sb.AppendFormat("ANDI   \t${0:D}, ${1:D}, 0x{2:X}", rt, rs, uOffset);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

				case 13 :
					sb.AppendFormat("ORI    \t${0:D}, ${1:D}, 0x{2:X}", rt, rs, uOffset);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

				case 14 :
					sb.AppendFormat("XORI   \t${0:D}, ${1:D}, 0x{2:X}", rt, rs, uOffset);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// LUI
				case 15 :
					sb.AppendFormat("LUI    \t${0:D}, 0x{1:X}", rt, uOffset);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// Coprocessor 0
				case 16 :
					// The low 3 bits are appended in hex after the operands only when they are
					// nonzero.
					byte func = (byte)(BitHelper.GetBits(uiInstruction, 0, 3));
					string stFunc = string.Empty;
					if( func != 0 ) {
						stFunc = string.Format(", {0:X}", func);
					}
					// rs 0, 1, 4 and 5 are register moves. rs 16-31, where bit 25 is set, use the
					// function field to pick a TLB or exception instruction. Any other rs value
					// returns false. Every case here sets only MISA_32 or MISA_64, so the
					// generator set must contain one of those bits.
					switch(rs)
					{
						// MFC0
						case 0 :
							sb.AppendFormat("MFC0   \t${0:D}, ${1:D}{2}", rt, rd, stFunc);
							ID = ISA.MISA_32;
							break;
						// DMFC0
						case 1 :
							sb.AppendFormat("DMFC0  \t${0:D}, ${1:D}{2}", rt, rd, stFunc);
							ID = ISA.MISA_64;
							break;
						// MTC0
						case 4 :
							sb.AppendFormat("MTC0   \t${0:D}, ${1:D}{2}", rt, rd, stFunc);
							ID = ISA.MISA_32;
							break;
						// DMTC0
						case 5 :
							sb.AppendFormat("DMTC0  \t${0:D}, ${1:D}{2}", rt, rd, stFunc);
							ID = ISA.MISA_64;
							break;
						// CO
						case 16:
						case 17:
						case 18:
						case 19:
						case 20:
						case 21:
						case 22:
						case 23:
						case 24:
						case 25:
						case 26:
						case 27:
						case 28:
						case 29:
						case 30:
						case 31:
							// Rereads bits 0-5, the same bits held in function. Only the six
							// listed values are accepted.
							switch((byte) (BitHelper.GetBits(uiInstruction, 0, 6)))
							{
								// TLBR
								case 1:
									sb.Append("TLBR");
									ID = ISA.MISA_32;
									break;
								// TLBWI
								case 2:
									sb.Append("TLBWI");
									ID = ISA.MISA_32;
									break;
								// TLBWR
								case 6:
									sb.Append("TLBWR");
									ID = ISA.MISA_32;
									break;
								// TLBP
								case 8:
									sb.Append("TLBP");
									ID = ISA.MISA_32;
									break;
								// ERET
								case 24:
									sb.Append("ERET");
									ID = ISA.MISA_32;
									break;
								// WAIT
								case 32:
									sb.Append("WAIT");
									ID = ISA.MISA_32;
									break;
								default:
									return false;
							}
							break;
						default :
							return false;
					}
					break;
					// Coprocessor 1
				case 17:
					// Declared outside the cases so that both the FP conditional-move branch and
					// the compare branch can assign it.
					byte byffset;
					switch(rs)
					{
						// MFC1
						case 0 :
							// Moves between register files print the general register rt first,
							// then the FP register number from rd with a "$f" prefix.
							sb.AppendFormat("MFC1   \t${0:D}, $f{1:D}", rt, rd);
							ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
							break;
						// DMFC1
						case 1 :
							sb.AppendFormat("DMFC1  \t${0:D}, $f{1:D}", rt, rd);
							ID = ISA.MISA_FP | ISA.MISA_III | ISA.MISA_64;
							break;
						// CFC1
						case 2 :
							sb.AppendFormat("CFC1   \t${0:D}, $f{1:D}", rt, rd);
							ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
							break;
						// MTC1
						case 4 :
							sb.AppendFormat("MTC1   \t${0:D}, $f{1:D}", rt, rd);
							ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
							break;
						// DMTC1
						case 5 :
							sb.AppendFormat("DMTC1  \t${0:D}, $f{1:D}", rt, rd);
							ID = ISA.MISA_FP | ISA.MISA_III | ISA.MISA_64;
							break;
						// CTC1
						case 6 :
							sb.AppendFormat("CTC1   \t${0:D}, $f{1:D}", rt, rd);
							ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
							break;
							// BC1
						case 8 :
							// cc takes bits 16-17, and only the values 0 and 1 are accepted, so 2
							// and 3 return false. cc2, from bits 18-20, is printed before the
							// target when it is nonzero, for example "BC1T 1, 0x…". The target is
							// computed as in the REGIMM branches.
							byte cc = (byte)(BitHelper.GetBits(uiInstruction, 16, 2));
							byte cc2 = (byte)(BitHelper.GetBits(uiInstruction, 18, 3));
							string stcc = string.Empty;
							if( cc2 != 0 ) {
								stcc = string.Format("{0:D}, ", cc2);
							}
							int code = iOffset << 2;
							uint bc1Addr = (uint) (uiStartAddress + 4 + code);
							switch(cc)
							{
									// BC1F
								case 0 :
									sb.AppendFormat("BC1F   \t{0}0x{1:X}", stcc, bc1Addr);
									ID = ISA.MISA_FP | ISA.MISA_32 | ISA.MISA_IV;
									break;
									// BC1T
								case 1 :
									sb.AppendFormat("BC1T   \t{0}0x{1:X}", stcc, bc1Addr);
									ID = ISA.MISA_FP | ISA.MISA_32 | ISA.MISA_IV;
									break;
								default :
									return false;
							}
							break;
						// rs 16 gives the ".S" suffix and rs 17 gives ".D", and the suffix is
						// inserted into each mnemonic. Operands are printed as the sa field, the
						// rd field, then the rt field. For example, sa=2, rd=4, rt=6 gives "ADD.D
						// $f2, $f4, $f6".
						case 16:
						case 17 :
							string stFunction = string.Empty;
							if( rs == 16 ) {
								stFunction = ".S";
							}
							else if( rs == 17 ) {
								stFunction = ".D";
							}
							else {
								return false;
							}

							switch((byte)(BitHelper.GetBits(uiInstruction, 0, 6)))
							{
								case 0 :
									sb.AppendFormat("ADD{0}  \t$f{1:D}, $f{2:D}, $f{3:D}", stFunction, sa, rd, rt);
									ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									break;
								case 1 :
									sb.AppendFormat("SUB{0}  \t$f{1:D}, $f{2:D}, $f{3:D}", stFunction, sa, rd, rt);
									ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									break;
								case 2 :
									sb.AppendFormat("MUL{0}  \t$f{1:D}, $f{2:D}, $f{3:D}", stFunction, sa, rd, rt);
									ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									break;
								case 3 :
									sb.AppendFormat("DIV{0}  \t$f{1:D}, $f{2:D}, $f{3:D}", stFunction, sa, rd, rt);
									ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									break;
								case 4 :
									// Single-source operations print only the sa-field and
									// rd-field registers. rt is not shown.
									sb.AppendFormat("SQRT{0} \t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_II | ISA.MISA_32;
									break;
								case 5 :
									sb.AppendFormat("ABS{0}  \t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									break;
								case 6 :
									sb.AppendFormat("MOV{0}  \t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									break;
								case 7 :
									sb.AppendFormat("NEG{0}  \t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									break;
								case 8 :
									// Longer mnemonics are followed directly by a tab, with no
									// padding spaces.
									sb.AppendFormat("ROUND.L{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_III | ISA.MISA_64;
									break;
								case 9 :
									sb.AppendFormat("TRUNC.L{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_III | ISA.MISA_64;
									break;
								case 10 :
									sb.AppendFormat("CEIL.L{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_III | ISA.MISA_64;
									break;
								case 11 :
									sb.AppendFormat("FLOOR.L{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_III | ISA.MISA_64;
									break;
								case 12 :
									sb.AppendFormat("ROUND.W{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_II | ISA.MISA_32;
									break;
								case 13 :
									sb.AppendFormat("TRUNC.W{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_II | ISA.MISA_32;
									break;
								case 14 :
									sb.AppendFormat("CEIL.W{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_II | ISA.MISA_32;
									break;
								case 15 :
									sb.AppendFormat("FLOOR.W{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_II | ISA.MISA_32;
									break;
								case 17 :
									// Bit 16 chooses MOVT over MOVF, and the number in bits 18-20
									// is appended only when it is nonzero, as in the integer
									// MOVF/MOVT case.
									byte tf = (byte)(BitHelper.GetBits(uiInstruction, 16, 1));
									byffset = (byte)(BitHelper.GetBits(uiInstruction, 18, 3));
									string stOffset = string.Empty;
									if( byffset != 0 ) {
										stOffset = string.Format(", {0:D}", byffset);
									}

									if( tf == 1 ) {
										sb.AppendFormat("MOVT{0} \t$f{1:D}, $f{2:D}{3} ", stFunction, sa, rd, stOffset);
									}
									else {
										sb.AppendFormat("MOVF{0} \t$f{1:D}, $f{2:D}{3}", stFunction, sa, rd, stOffset);
									}
									ID = ISA.MISA_FP | ISA.MISA_32 | ISA.MISA_IV;
									break;
								case 18 :
									// The condition register of MOVZ.fmt and MOVN.fmt is the
									// general register rt, hence the "$" prefix instead of "$f".
									sb.AppendFormat("MOVZ{0} \t$f{1:D}, $f{2:D}, ${3:D}", stFunction, sa, rd, rt);
									ID = ISA.MISA_FP | ISA.MISA_32 | ISA.MISA_IV;
									break;
								case 19 :
									sb.AppendFormat("MOVN{0} \t$f{1:D}, $f{2:D}, ${3:D}", stFunction, sa, rd, rt);
									ID = ISA.MISA_FP | ISA.MISA_32 | ISA.MISA_IV;
									break;
								case 21 :
									sb.AppendFormat("RECIP{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
									break;
								case 22 :
									sb.AppendFormat("RSQRT{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
									break;
								case 32 :
									// CVT.S is accepted only from double and CVT.D only from
									// single, so a conversion to the same format returns false.
									if( rs == 17 ) {
										sb.AppendFormat("CVT.S{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
										ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									}
									else {
										return false;
									}
									break;
								case 33 :
									if( rs == 16 ) {
										sb.AppendFormat("CVT.D{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
										ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									}
									else {
										return false;
									}
									break;
								case 36 :
									sb.AppendFormat("CVT.W{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									break;
								case 37 :
									sb.AppendFormat("CVT.L{0}\t$f{1:D}, $f{2:D}", stFunction, sa, rd);
									ID = ISA.MISA_FP | ISA.MISA_III | ISA.MISA_64;
									break;
								case 48 :
								case 49 :
								case 50 :
								case 51 :
								case 52 :
								case 53 :
								case 54 :
								case 55 :
								case 56 :
								case 57 :
								case 58 :
								case 59 :
								case 60 :
								case 61 :
								case 62 :
								case 63 :
									// The condition code sits in bits 8-10 for compares. A nonzero
									// value is printed as "cc, " before the operands and switches
									// the flags to the MISA_IV set. Zero keeps MISA_I. ID is
									// assigned here, before the inner switch, because the inner
									// cases do not set it.
									byffset = (byte)(BitHelper.GetBits(uiInstruction, 8, 3));
									string stOffset3 = string.Empty;
									if( byffset != 0 ) {
										ID = ISA.MISA_FP | ISA.MISA_32 | ISA.MISA_IV;
										stOffset3 = string.Format("{0:D}, ", byffset);
									}
									else {
										ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									}
									// Function values 48-63 each map to one comparison mnemonic.
									// The operands are the rd and rt fields.
									switch((byte)(BitHelper.GetBits(uiInstruction, 0, 6)))
									{
										case 48 :
											sb.AppendFormat("C.F{0}  \t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 49 :
											sb.AppendFormat("C.UN{0} \t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 50 :
											sb.AppendFormat("C.EQ{0} \t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 51 :
											sb.AppendFormat("C.UEQ{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 52 :
											sb.AppendFormat("C.OLT{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 53 :
											sb.AppendFormat("C.ULT{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 54 :
											sb.AppendFormat("C.OLE{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 55 :
											sb.AppendFormat("C.ULE{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 56 :
											sb.AppendFormat("C.SF{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 57 :
											sb.AppendFormat("C.NGLE{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 58 :
											sb.AppendFormat("C.SEQ{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 59 :
											sb.AppendFormat("C.NGL{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 60 :
											sb.AppendFormat("C.LT{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 61 :
											sb.AppendFormat("C.NGE{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 62 :
											sb.AppendFormat("C.LE{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										case 63 :
											sb.AppendFormat("C.NGT{0}\t{1}$f{2:D}, $f{3:D}", stFunction, stOffset3, rd, rt);
											break;
										default :
											return false;
									}					
									break;
								default :
									return false;
							}
							break;
						// The fixed-point source formats, ".W" for rs 20 and ".L" for rs 21,
						// accept only conversions to S or D. L sources get the 64-bit flags and W
						// sources the MISA_I flags.
						case 20 :
						case 21 :
							string stFunction2 = string.Empty;
							if( rs == 20 ) {
								stFunction2 = ".W";
							}
							else if( rs == 21 ) {
								stFunction2 = ".L";
							}
							else {
								return false;
							}

							switch((byte)(BitHelper.GetBits(uiInstruction, 0, 6)))
							{
								case 32 :
									sb.AppendFormat("CVT.S{0}\t$f{1:D}, $f{2:D}", stFunction2, sa, rd);
									if( rs == 20 ) {
										ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									}
									if( rs == 21 ) {
										ID = ISA.MISA_FP | ISA.MISA_III | ISA.MISA_64;
									}
									break;
									case 33 :
									sb.AppendFormat("CVT.D{0}\t$f{1:D}, $f{2:D}", stFunction2, sa, rd);
									if( rs == 20 ) {
										ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
									}
									if( rs == 21 ) {
										ID = ISA.MISA_FP | ISA.MISA_III | ISA.MISA_64;
									}
									break;
								default :
									return false;
							}
							break;
						default :
							return false;
					}
					break;
					// COP1X
				case 19 :
					// Bit 0 picks the ".S" or ".D" suffix for the multiply-add group. That is why
					// functions 32 and 33, and likewise each following pair, share one case and
					// differ only in this bit.
					byte fmt3 = (byte) (BitHelper.GetBit(uiInstruction, 0));
					string stfm3 = ".S";
					if( fmt3 == 1 ) {
						stfm3 = ".D";
					}

					switch((byte) (BitHelper.GetBits(uiInstruction, 0, 6)))
					{
						case 0 :
							// Indexed loads print the sa field as the FP destination, then rt as
							// the index and rs as the base in "$index($base)" form. The stores
							// below print the rd field as the FP source.
							sb.AppendFormat("LWXC1\t$f{0:D}, ${1:D}(${2:D})", sa, rt, rs);
							ID = ISA.MISA_FP | ISA.MISA_V | ISA.MISA_64;
							break;
						case 1 :
							sb.AppendFormat("LDXC1\t$f{0:D}, ${1:D}(${2:D})", sa, rt, rs);
							ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
							break;
						case 5 :
							sb.AppendFormat("LUXC1\t$f{0:D}, ${1:D}(${2:D})", sa, rt, rs);
							ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
							break;
						case 8 :
							sb.AppendFormat("SWXC1\t$f{0:D}, ${1:D}(${2:D})", rd, rt, rs);
							ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
							break;
						case 9 :
							sb.AppendFormat("SDXC1\t$f{0:D}, ${1:D}(${2:D})", rd, rt, rs);
							ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
							break;
						case 13 :
							sb.AppendFormat("SUXC1\t$f{0:D}, ${1:D}(${2:D})", rd, rt, rs);
							ID = ISA.MISA_FP | ISA.MISA_V | ISA.MISA_64;
							break;
						case 15 :
							// The rd field is printed in hex as a prefetch hint, not as a
							// register.
							sb.AppendFormat("PREFX\t0x{0:X}, ${1:D}(${2:D})", rd, rt, rs);
							ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
							break;
						case 32 :
						case 33 :
							// Four operands are printed: the sa field, rs with a "$r" prefix, the
							// rd field, and the rt field. The "$r" prefix keeps rs out of the
							// register renaming.
							sb.AppendFormat("MADD{0} \t$f{1:D}, $r{2:D}, $f{3:D}, $f{4:D}", stfm3, sa, rs, rd, rt);
							ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
							break;
						case 40 :
						case 41 :
							sb.AppendFormat("MSUB{0} \t$f{1:D}, $r{2:D}, $f{3:D}, $f{4:D}", stfm3, sa, rs, rd, rt);
							ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
							break;
						case 48 :
						case 49 :
							sb.AppendFormat("NMADD{0}\t$f{1:D}, $r{2:D}, $f{3:D}, $f{4:D}", stfm3, sa, rs, rd, rt);
							ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
							break;
						case 56 :
						case 57 :
							sb.AppendFormat("NMSUB{0}\t$f{1:D}, $r{2:D}, $f{3:D}, $f{4:D}", stfm3, sa, rs, rd, rt);
							ID = ISA.MISA_FP | ISA.MISA_IV | ISA.MISA_64;
							break;
						default :
							return false;
					}

					break;
					// DADDI
				case 24 :
					// Doubleword add immediates print the signed immediate in decimal, matching
					// ADDI and ADDIU.
					sb.AppendFormat("DADDI  \t${0:D}, ${1:D}, {2:D}", rt, rs, iOffset);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;
					// DADDIU
				case 25 :
					sb.AppendFormat("DADDIU \t${0:D}, ${1:D}, {2:D}", rt, rs, iOffset);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;
					// LDL
				case 26 :
					// Loads and stores print the offset as unsigned hex with base rs in
					// parentheses, so a displacement of -8 appears as 0xFFF8.
					sb.AppendFormat("LDL    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;
					// LDR
				case 27 :
					sb.AppendFormat("LDR    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;			

					// SPECIAL2
				case 28 :
					// The function field selects the operation. These cases set only MISA_32, or
					// MISA_64 for the doubleword bit counts.
					switch((byte) (BitHelper.GetBits(uiInstruction, 0, 6)))
					{
						// MADD
						case 0 :
							sb.AppendFormat("MADD   \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_32;
							break;
						// MADDU
						case 1 :
							sb.AppendFormat("MADDU  \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_32;
							break;
						// MUL
						case 2 :
							sb.AppendFormat("MUL    \t${0:D}, ${1:D}, ${2:D}", rd, rs, rt);
							ID = ISA.MISA_32;
							break;
						// MSUB
						case 4 :
							sb.AppendFormat("MSUB   \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_32;
							break;
						// MSUBU
						case 5 :
							sb.AppendFormat("MSUBU  \t${0:D}, ${1:D}", rs, rt);
							ID = ISA.MISA_32;
							break;
						// CLZ
						case 32:
							sb.AppendFormat("CLZ    \t${0:D}, ${1:D}", rd, rs);
							ID = ISA.MISA_32;
							break;
						// CLO
						case 33:
							sb.AppendFormat("CLO    \t${0:D}, ${1:D}", rd, rs);
							ID = ISA.MISA_32;
							break;
						// DCLZ
						case 36:
							sb.AppendFormat("DCLZ   \t${0:D}, ${1:D}", rd, rs);
							ID = ISA.MISA_64;
							break;
						// DCLO
						case 37:
							sb.AppendFormat("DCLO   \t${0:D}, ${1:D}", rd, rs);
							ID = ISA.MISA_64;
							break;
						// SDBBP
						case 63:
							// Function 63 is reported as unrecognised, exactly like the default.
							return false;
						default :
							return false;
					}
					break;
					// LB
				case 32:
					sb.AppendFormat("LB     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;
					// LH
				case 33:
					sb.AppendFormat("LH     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;
					// LWL
				case 34:
					sb.AppendFormat("LWL    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;
					// LW
				case 35:
					sb.AppendFormat("LW     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// LBU
				case 36:
					sb.AppendFormat("LBU    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;
					// LHU
				case 37:
					sb.AppendFormat("LHU    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;
					// LWR
				case 38:
					sb.AppendFormat("LWR    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;
					// LWU
				case 39:
					sb.AppendFormat("LWU    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					// LWU carries the 64-bit flags, unlike the other word loads in this group.
					ID = ISA.MISA_III | ISA.MISA_64;
					break;

					// SB
				case 40:
					sb.AppendFormat("SB     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// SH
				case 41:
					sb.AppendFormat("SH     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// SWL
				case 42:
					sb.AppendFormat("SWL    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// SW
				case 43:
					sb.AppendFormat("SW     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// SDL
				case 44:
					sb.AppendFormat("SDL    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;
					// SDR
				case 45:
					sb.AppendFormat("SDR    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;
					// SWR
				case 46:
					sb.AppendFormat("SWR    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_I | ISA.MISA_32;
					break;

					// CACHE n.i.
				case 47:
					// Opcode 47 is always reported as unrecognised, so no text is produced for it.
					return false;

					// LL
				case 48 :
					sb.AppendFormat("LL     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_II | ISA.MISA_32;
					break;

					// LWC1
				case 49 :
					// FP loads and stores print rt as an FP register with the "$f" prefix, and the
					// base as a general register.
					sb.AppendFormat("LWC1   \t$f{0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
					break;

					// PREF
				case 51 :
					// The rt field is printed in hex as a prefetch hint, not as a register.
					sb.AppendFormat("PREF   \t0x{0:X}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_32 | ISA.MISA_IV;
					break;

					// LLD
				case 52:
					sb.AppendFormat("LLD    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;

					// LDC1
				case 53:
					sb.AppendFormat("LDC1   \t$f{0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					// The doubleword FP load and store carry MISA_II flags, while the word forms
					// carry MISA_I.
					ID = ISA.MISA_FP | ISA.MISA_II | ISA.MISA_32;
					break;

					// LD
				case 55:
					sb.AppendFormat("LD     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;

					// SC
				case 56 :
					sb.AppendFormat("SC     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_II | ISA.MISA_32;
					break;

					// SWC1
				case 57 :
					sb.AppendFormat("SWC1   \t$f{0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_FP | ISA.MISA_I | ISA.MISA_32;
					break;

					// SCD
				case 60:
					sb.AppendFormat("SCD    \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;

					// SDC1
				case 61:
					sb.AppendFormat("SDC1   \t$f{0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_FP | ISA.MISA_II | ISA.MISA_32;
					break;

					// SD
				case 63:
					sb.AppendFormat("SD     \t${0:D}, 0x{1:X}(${2:D})", rt, uOffset, rs);
					ID = ISA.MISA_III | ISA.MISA_64;
					break;

				// Any major opcode without a case, for example 18, 20 or 50, is reported as
				// unrecognised.
				default :
					return false;
			}
			
			// ISA is used as bit flags, and the test passes when any single bit is shared. For
			// example, MISA_I | MISA_32 passes for a generator set that contains only MISA_32.
			if ((ID & isaCodeGenerator) == 0)
			{
				// On this path the decoded text stays in sb with the marker appended after it, and
				// renaming is skipped.
				sb.Append("Incompatible Instruction");
				return false;
			}
			
			// ToString covers the whole builder, including any text present before this call, so
			// the renaming applies to that text too. The builder is then cleared and refilled with
			// the renamed result.
			string stRenamed = ReplaceRegisterNames( sb.ToString() );
			sb.Length = 0;
			sb.Append(stRenamed);
			
			return true;
		}
		
		
		/// <summary>
		/// Runs plain substring replacements one after another. Register fields are 5 bits, so
		/// 0-31, printed in decimal without leading zeros, and FP and rs-in-"$r" operands use other
		/// prefixes. So a pattern such as "$4" cannot match part of another general register, and
		/// "$f4" is untouched. The new names contain no digit after "$", so no later step can match
		/// them again. Registers without an entry stay numeric. For example, "ADDIU $29, $29, -16"
		/// becomes "ADDIU $sp, $sp, -16".
		/// </summary>
		public static string ReplaceRegisterNames(string stInstruction)
		{
			string stRenamed = stInstruction;
			
			stRenamed = stRenamed.Replace("$0", "$zero");
			stRenamed = stRenamed.Replace("$4", "$prm");
			stRenamed = stRenamed.Replace("$16", "$gp1");
			stRenamed = stRenamed.Replace("$17", "$gp2");
			stRenamed = stRenamed.Replace("$25", "$gp");
			stRenamed = stRenamed.Replace("$23", "$ip");
			
			stRenamed = stRenamed.Replace("$29", "$sp");
			stRenamed = stRenamed.Replace("$30", "$fp");
			stRenamed = stRenamed.Replace("$31", "$ra");
			
			return stRenamed;
		}
		
	}
}
