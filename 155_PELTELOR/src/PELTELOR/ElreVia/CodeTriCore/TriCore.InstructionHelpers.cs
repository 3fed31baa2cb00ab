/*
 * Builds TriCore machine instructions as 32-bit words and passes each finished word to
 * AppendInstruction. Small helpers check whether a constant fits an immediate field of a given
 * width, write fields into the word, and tell data registers from address registers and register
 * pairs. When bVersionGreaterEqualV3520 is set, the Code* methods first swap any non-data operand
 * or destination for a data register through the Change* helpers. They encode the instruction on
 * those registers, then call a CleanUp* helper with MOVE_TO_ORGDEST so the result reaches the
 * caller's destination. Without that flag, a non-data operand is reported through Adapter.AddError
 * and nothing is emitted. Operator switch defaults undo the swap with NO_MOVE.
 */
using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.CodeTriCore;

namespace PELTELOR.ElreVia.CodeTriCore
{
	/// <summary>
	/// The back-end class based on IEC memory - established and to be addressed by relative
	/// offsets. This class contains all core methods that use TriCore specific knowledge.
	/// </summary>
	public partial class TriCore :
		IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, ICodeRelocater
	{
		#region setting instruction operands
		/// <summary>
		/// Sets a 24 bit displacement, also known as disp24.
		/// The user shall have checked if the displacement is allowed.
		/// </summary>
		/// <param name="uiInstruction">Already generated parts of the instruction; although
		/// directly manipulated, that's allright, this is meant to be a return value.</param>
		public void Set_disp24 (ref uint uiInstruction, int nDisp24 )
		{
			// The range check is signed and 24 bits wide, so the value must lie in
			// -8388608..8388607. For example, 0x123456 gives 0x3456 for the low 16 bits and 0x12
			// for the upper 8 bits.
			if (FitsInImmediate(nDisp24, 24, true)) {
				uint uiLow = BitHelper.GetBits((uint)nDisp24, 0, 16);
				uint uiHigh = BitHelper.GetBits((uint)nDisp24, 16, 8);
				// The two parts go into separate fields: the low 16 bits at position 16 and the
				// upper 8 bits at position 8, so the displacement is split across the word.
				BitHelper.SetBits(ref uiInstruction, 16, 16, uiLow);
				BitHelper.SetBits(ref uiInstruction, 8, 8, uiHigh);
			} else {
				// When the value is out of range, the word is left unchanged and only an error is
				// recorded. The caller gets no return value telling it the encoding failed.
				Adapter.AddError(UserErrorMessages.LoadString("Disp24TooSmall"));
			}
		}

		/// <summary>
		/// Sets the 16 bit immediate, also known as const16.
		/// </summary>
		private bool Set_immediate16 (ref uint uiInstruction, int nImmediate, bool bSigned )
		{
			// The check runs before any bits are written, so on false the word is left untouched.
			// The caller can then fall back to another encoding or report an error.
			if (FitsInImmediate(nImmediate, 16, bSigned)) {
				// A negative value cast to uint has all upper bits set. The 16-bit field keeps
				// only the low half, so -1 is stored as 0xFFFF.
				BitHelper.SetBits(ref uiInstruction, 12, 16, (uint)nImmediate);
				return true;
			} else
				return false;
		}
		/// <summary>
		/// Sets the 9 bit immediate, also known as const9.
		/// </summary>
		private bool Set_immediate9 (ref uint uiInstruction, int nImmediate, bool bSigned )
		{
			// With bSigned the accepted range is -256..255; without it, 0..511. The field sits at
			// the same position 12 as the 16-bit immediate.
			if (FitsInImmediate(nImmediate, 9, bSigned)) {
				BitHelper.SetBits(ref uiInstruction, 12, 9, (uint)nImmediate);
				return true;
			} else
				return false;
		}

		/// <summary>
		/// Whether an immediate value fits into 10 or 16 bit depending on the type class.
		/// </summary>
		private bool FitsInImmediateTyped(int nOffset, int nTypeSize)
		{
			// Byte and halfword accesses allow a 10-bit signed offset (-512..511); word and
			// doubleword accesses allow 16 bits (-32768..32767). Any other size asserts and
			// reports false.
			switch (nTypeSize) {
				case 1:
				case 2:
					return FitsInImmediate(nOffset, 10, true);
				case 4:
				case 8:
					return FitsInImmediate(nOffset, 16, true);
				default:
					Assert(false, "type size is not supported (FitsInImmediateTyped)");
					return false;
			}
		}

		/// <summary>
		/// returns if a value fits into the immediate
		/// </summary>
		/// <param name="nImmediate">the value to be checked</param>
		/// <param name="nSize">The size to fit the value into.
		/// Actually valid are: 4, 9, 10, 15, 16, 24</param>
		/// <param name="bSigned">	whether the value is to be interpreted signed 
		/// true: value 0x7000 in 15 bit must be calculated to 0xFFFFF000
		/// false: value 0x7000 in 15 bit shall not be changed, and the sign bit must not be set</param>
		public bool FitsInImmediate(int nImmediate, int nSize, bool bSigned)
		{
			// The int is reinterpreted as uint so negative values carry all upper bits set. In the
			// unsigned branch this makes every negative input fail the upper-bound comparisons.
			uint uiImm = (uint)nImmediate;
			uint uiLen = (uint)nSize;
			uint uiBaseMask;
			uint uiMaskResult;

			// For signed sizes, the mask covers the sign bit of the field and every bit above it.
			// A value fits only when all of these bits are equal, meaning all ones or all zeros,
			// so sign extension would restore it.
			if (bSigned) {
				switch (uiLen) {
					case 9:
						uiBaseMask = 0xFFFFFF00;
						break;
					case 10:
						uiBaseMask = 0xFFFFFE00;
						break;
					case 15:
						uiBaseMask = 0xFFFFC000;
						break;
					case 16:
						uiBaseMask = 0xFFFF8000;
						break;
					case 24:
						uiBaseMask = 0xFF800000;
						break;
					default:
						Assert(false, "type size is not supported for signed immediate values (FitsInImmediate)");
						return false;
				}
				// Example for 16 bits: -5 is 0xFFFFFFFB and masks to 0xFFFF8000, which equals the
				// mask, so it fits. 0x7FFF masks to 0, so it fits. 0x8000 masks to 0x8000, which
				// is neither, so it does not fit.
				uiMaskResult = uiImm & uiBaseMask;
				if ((uiMaskResult == uiBaseMask) || (uiMaskResult == 0)) {
					return true;
				} else
					return false;
			} else {
				// Unsigned limits are 2^n - 1 for each supported width. Signed checks have no
				// 4-bit case, and unsigned checks have no other width outside this list.
				switch (uiLen) {
					case 4:
						if (uiImm <= 15)
							return true;
						return false;
					case 9:
						if (uiImm <= 511)
							return true;
						return false;
					case 10:
						if (uiImm <= 1023)
							return true;
						return false;
					case 15:
						if (uiImm <= 32767)
							return true;
						return false;
					case 16:
						if (uiImm <= 65535)
							return true;
						return false;
					case 24:
						if (uiImm <= 16777215)
							return true;
						return false;
				}
			}
			// This point is reached only by an unsigned size missing from the switch above. The
			// signed default has already returned.
			Assert(false, "type size is not supported for unsigned immediate values  (FitsInImmediate)");
			return false;
		}
		#endregion

		#region register methods
		private bool IsAddressRegister(IRegister reg)
		{
			if (reg == null) {
				Assert(false, "a null register will be checked (IsAddressRegister)");
				return false;
			}
			// A null register asserts and reports false rather than throwing. The same holds for
			// the two checks below.
			return (reg.Type == RegisterType.Adr);
		}
		private bool IsDataRegister(IRegister reg)
		{
			if (reg == null) {
				Assert(false, "a null register will be checked (IsDataRegister)");
				return false;
			}
			return (reg.Type == RegisterType.Data);
		}

		private bool IsDoubleRegister(IRegister reg)
		{
			if (reg == null) {
				Assert(false, "a null register will be checked (IsDoubleRegister)");
				return false;
			}
			// A register counts as the base of a 64-bit pair only when it has a partner and an
			// even number. An odd register with a partner is rejected.
			return ((reg.PartnerReg != null) && (reg.Num % 2 == 0));
		}
		#endregion

		#region methods that generate dedicated arithmetical code
		/// <summary>
		/// RegDest receives the quotient when bDiv is true and the remainder otherwise. tc selects
		/// the divide variant and the number of follow-up words.
		/// </summary>
		private void CodeDivRegister(IRegister RegOpA, IRegister RegOpB, IRegister RegDest, TypeClass tc, bool bDiv)
		{
			// iRegOpA holds the destination and iRegOpA2 the first operand. The conversion call
			// below may replace all three with data registers.
			IRegister iRegOpA = RegDest;
			IRegister iRegOpB = RegOpB;
			IRegister iRegOpA2 = RegOpA;
			IRegister iRegOpB2;

			if (bVersionGreaterEqualV3520) {
				ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref iRegOpA2, ref iRegOpB, ref iRegOpA);
			} else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest)) {
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", Adapter.GetOperatorText(Operator.Div)));
				return;
			}

			// When the version flag is set, the divisor test goes in before any divide word, so it
			// sees the divisor register that the divide will use.
			if (bVersionGreaterEqualV33140) {
				CodeGenerateTrapForDivByZero(iRegOpB, TRICORE_SWTRAP_DIVIDEBYZERO);
			}

			// The LInt register receives the divide result. Its PartnerReg is read below as the
			// remainder, so it must be allocated as a pair.
			iRegOpB2 = AllocateRegister(TypeClass.LInt);

			//prepare dividend
			uint uiDiv1 = 0;
			// A single template word is built once with the divisor in rb and the result register
			// in both rd and rc. Its copies below differ only in the sub-opcode field at bit 20.
			Set_op1(ref uiDiv1, (uint)Tricore_OP1.ABS);
			Set_rb (ref uiDiv1, iRegOpB);
			Set_rd (ref uiDiv1, iRegOpB2);
			Set_rc (ref uiDiv1, iRegOpB2);

			uint uiDiv2 = uiDiv1;
			uint uiRem1 = uiDiv1;
			BitHelper.SetBits(ref uiDiv1, 20, 4, (uint)Tricore_SUB_OP1_ABS.CLZ);
			BitHelper.SetBits(ref uiDiv2, 20, 4, (uint)Tricore_SUB_OP1_ABS.CLO);
			BitHelper.SetBits(ref uiRem1, 20, 4, (uint)Tricore_SUB_OP1_ABS.CLS);

			uint uiInstr = 0;
			Set_op1(ref uiInstr, (uint)Tricore_OP1.RR2);
			SetOperandsInInstruction(iRegOpA2, iRegOpB, iRegOpB2, ref uiInstr);

			// The word count follows the type size. A 4-byte signed divide emits the main word,
			// four uiDiv1 words and one uiRem1 word (six in all). The unsigned form emits the main
			// word and four uiDiv2 words. Sizes 2 and 1 use two and one repeats.
			switch (Adapter.GetTypeSize(tc)) {
				case 4:
					if (Adapter.IsSigned(tc)) {
						Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.DIV);
						AppendInstruction(uiInstr);
						AppendInstruction(uiDiv1);
						AppendInstruction(uiDiv1);
						AppendInstruction(uiDiv1);
						AppendInstruction(uiDiv1);
						AppendInstruction(uiRem1);
					} else {
						Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.DIV_U);
						AppendInstruction(uiInstr);
						AppendInstruction(uiDiv2);
						AppendInstruction(uiDiv2);
						AppendInstruction(uiDiv2);
						AppendInstruction(uiDiv2);
					}
					break;
				case 2:
					if (Adapter.IsSigned(tc)) {
						Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.DIV_H);
						AppendInstruction(uiInstr);
						AppendInstruction(uiDiv1);
						AppendInstruction(uiDiv1);
						AppendInstruction(uiRem1);
					} else {
						Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.DIV_H_U);
						AppendInstruction(uiInstr);
						AppendInstruction(uiDiv2);
						AppendInstruction(uiDiv2);
					}
					break;
				case 1:
					if (Adapter.IsSigned(tc)) {
						Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.DVSTEP);
						AppendInstruction(uiInstr);
						AppendInstruction(uiDiv1);
						AppendInstruction(uiRem1);
					} else {
						Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.DVSTEP_U);
						AppendInstruction(uiInstr);
						AppendInstruction(uiDiv2);
					}
					break;
				// No word has been appended yet on this path, so undoing the conversion and
				// freeing the temporary leave no partial code.
				default:
					Assert(false, "type size is not supported (CodeDivRegister)");
					CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, iRegOpA2, iRegOpB, iRegOpA, NO_MOVE);
					FreeRegister(iRegOpB2);
					return;
			}

			// The quotient is read from the low register of the pair and the remainder from its
			// partner.
			if (bDiv) {
				CodeMoveRegister(iRegOpB2, iRegOpA, false);
			} else {
				//well, for remain we take higher register as it holds the remainder
				CodeMoveRegister(iRegOpB2.PartnerReg, iRegOpA, false);
			}
			// The result is copied back to the original destination before the temporary pair is
			// freed, so the freed register is no longer read.
			CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, iRegOpA2, iRegOpB, iRegOpA, MOVE_TO_ORGDEST);
			FreeRegister(iRegOpB2);
		}

		/// <param name="RegOp">must be a data register (contains the divisor)</param>
		private void CodeGenerateTrapForDivByZero(IRegister RegOp, uint uiTrapTin)
		{
			// The divisor field is written with Set_rb, which expects a data register. The assert
			// documents that precondition, but encoding continues even if it fails.
			Assert(IsDataRegister(RegOp), "operand must be data register (CodeGenerateTrapForDivByZero)");

			// Three words are emitted in order: the SBR-format test on the divisor, the SYS word
			// carrying the trap number, and a NOP.
			uint uiAnd = 0;
			Set_op1(ref uiAnd, (uint)Tricore_OP1.SBR);
			Set_rb (ref uiAnd, RegOp);
			BitHelper.SetBits(ref uiAnd,  8, 4, (uint)Tricore_SUB_OP2_RR.AND);

			AppendInstruction(uiAnd);

			//trap if equal zero!!
			uint uiTrap = 0;
			// The trap number passed by the caller fills a 9-bit field at bit 12. The TRAPV
			// sub-opcode takes the 7 bits starting at bit 21.
			Set_op1(ref uiTrap, (uint)Tricore_OP1.SYS);
			BitHelper.SetBits(ref uiTrap, 12, 9, uiTrapTin);
			BitHelper.SetBits(ref uiTrap, 21, 7, (uint)Tricore_SYS_SUB_OP.TRAPV);
			
			AppendInstruction(uiTrap);

			AppendInstruction(TRICORE_NOP);
		}

		/// <summary>
		/// bLogical only matters for Operator.Or, where it chooses between the SH and SHA
		/// sub-opcodes. All other operators ignore it.
		/// </summary>
		private void CodeBoolOpRegister(Operator op, IRegister RegOpA, IRegister RegOpB, IRegister RegDest, bool bLogical)
		{
			IRegister iRegOpA = RegDest;
			IRegister iRegOpA2 = RegOpA;
			IRegister iRegOpB = RegOpB;

			//This must be done because it is the only way to make logical OR
			//or bitwise AND, OR, XOR
			if (bVersionGreaterEqualV3520) {
				ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref iRegOpA2, ref iRegOpB, ref iRegOpA);
			} else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest)) {
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", Adapter.GetOperatorText(op)));
				return;
			}

			// Operands are written before the sub-opcode. The switch then only has to fill the op2
			// field.
			uint uiInstr = 0;
			Set_op1(ref uiInstr, (uint)Tricore_OP1.MAX_RESULT_ODD);
			SetOperandsInInstruction(iRegOpA2, iRegOpB, iRegOpA, ref uiInstr);

			switch (op) {
				case Operator.Or_bool:
				case Operator.Or_bit:
					Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_MAX_WITH_RESULT.OR);	// or
					break;
				case Operator.Xor_bool:
				case Operator.Xor_bit:
					Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_MAX_WITH_RESULT.XOR);	// xor
					break;
				case Operator.And_bool:
				case Operator.And_bit:
					Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_MAX_WITH_RESULT.AND); // and
					break;
				case Operator.Or:
					if (bLogical) {
						Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_MAX_WITH_RESULT.SH);	// sh
					} else {
						Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_MAX_WITH_RESULT.SHA);	// sha
					}
					break;
				// Any operator without a case leaves the word unappended and releases the
				// converted registers without copying anything back.
				default:
					Assert(false, "operator is not supported (CodeBoolOpRegister)");
					CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, iRegOpA2, iRegOpB, iRegOpA, NO_MOVE);
					return;
			}
			
			AppendInstruction(uiInstr);
			CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, iRegOpA2, iRegOpB, iRegOpA, MOVE_TO_ORGDEST);
		}

		/// <summary>
		/// The comparison is encoded according to the kind of both operands, either data-data or
		/// address-address. Only the destination is forced into a data register here.
		/// </summary>
		private void CodeSetOnConditionRegister(Operator op, IRegister RegOpA, IRegister RegOpB, IRegister RegDest, bool bSigned)
		{
			IRegister iRegDest = RegDest;
			IRegister iRegOpA;
			IRegister iRegOpB;
			IRegister iRegTmp;

			// A non-data destination is replaced by a fresh DInt register. That register is copied
			// back and released at the end through CleanUpDRegOperand.
			if (!IsDataRegister(RegDest)) {
				if (bVersionGreaterEqualV3520) {
					iRegDest = AllocateRegister(TypeClass.DInt);
				} else {
					Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowedInDest",
						Adapter.GetOperatorText(op)));
					return;
				}
			}

			// iRegTmp records any operand copy made below, so every exit path after this point can
			// free it.
			iRegOpA = RegOpA;
			iRegOpB = RegOpB;
			iRegTmp = null;

			//must be copied if it is not the same type!! would not be correctly evaluated!
			if (bVersionGreaterEqualV3300) {
				// When one operand is an address register and the other a data register, the
				// address operand is copied into a DWord register so both sides are of the same
				// kind. Without the version flag, a mixed pair reaches the error branch further
				// down.
				if (IsAddressRegister(RegOpA) && IsDataRegister(RegOpB)) {
					iRegOpA = AllocateRegister(TypeClass.DWord);
					//this must NOT call FitsInMove()!
					CodeMove(RegOpA, iRegOpA);
					iRegTmp = iRegOpA;
				} else if (IsDataRegister(RegOpA) && IsAddressRegister(RegOpB)) {
					iRegOpB = AllocateRegister(TypeClass.DWord);
					//this must NOT call FitsInMove()!
					CodeMove(RegOpB, iRegOpB);
					iRegTmp = iRegOpB;
				}
			}

			// Registers are placed before the format is chosen. Each branch below only sets op1
			// and op2.
			uint uiJeq = 0;
			SetOperandsInInstruction(iRegOpA, iRegOpB, iRegDest, ref uiJeq);
			// The signed flag selects between the signed and unsigned (_U) sub-opcodes only in the
			// data-register form. The address form has a single variant per operator.
			if (IsDataRegister(iRegOpA) && IsDataRegister(iRegOpB)) {
				//rr-1 format
				Set_op1(ref uiJeq, (uint)Tricore_OP1.RR1);
				switch (op) {
					case Operator.Load_greaterOrEqual:
						if (bSigned) {
							Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR1.JGE);
						} else {
							Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR1.JGE_U);
						}
						break;
					case Operator.Load_lessOrEqual:
						if (bSigned) {
							Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR1.JLT);
						} else {
							Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR1.JLT_U);
						}
						break;
					case Operator.Eq:
					case Operator.Load_equal:
						Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR1.JEQ);
						break;
					case Operator.Ne:
					case Operator.Load_notEqual:
						Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR1.JNE);
						break;

					default:
						Assert(false, "operator is not supported on data registers (CodeSetOnConditionRegister)");
						if (iRegTmp != null) {
							FreeRegister(iRegTmp);
						}
						if (iRegDest != RegDest) {
							FreeRegister(iRegDest);
						}
						return;
				}
			} else if (IsAddressRegister(iRegOpA) && IsAddressRegister(iRegOpB)) {
				//rr-0 format
				Set_op1(ref uiJeq, (uint)Tricore_OP1.RR);
				switch (op) {
					case Operator.Load_greaterOrEqual:
						Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR.JGE_A);
						break;
					case Operator.Load_lessOrEqual:
						Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR.JLT_A);
						break;
					case Operator.Eq:
					case Operator.Load_equal:
						Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR.JEQ_A);
						break;
					case Operator.Ne:
					case Operator.Load_notEqual:
						Set_op2(ref uiJeq, (uint)Tricore_SUB_OP2_RR.JNE_A);
						break;

					default:
						Assert(false, "operator is not supported on address registers (CodeSetOnConditionRegister)");
						if (iRegTmp != null) {
							FreeRegister(iRegTmp);
						}
						if (iRegDest != RegDest) {
							FreeRegister(iRegDest);
						}
						return;
				}
			} else {
				// Mixed operand kinds cannot be encoded. The error path releases whatever this
				// method allocated, first the operand copy and then the replacement destination.
				Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
				if (iRegTmp != null) {
					FreeRegister(iRegTmp);
				}
				if (iRegDest != RegDest) {
					FreeRegister(iRegDest);
				}
				return;
			}

			// Cleanup runs after the word is appended, so the result is copied into RegDest before
			// the temporary operand is freed.
			AppendInstruction(uiJeq);
			CleanUpDRegOperand(RegDest, iRegDest, MOVE_TO_ORGDEST);
			if (iRegTmp != null) {
				FreeRegister(iRegTmp);
			}
		}

		/// <summary>
		/// generates code for SetOnConditionImmediate
		/// </summary>
		/// <param name="RegDest">does NOT work with SeqPointerNotAllowed. this is checked in Code_SetOnConditionImmediate()!</param>
		/// <returns>false if an error occured</returns>
		private bool CodeSetOnConditionImmediate(Operator op, IRegister RegOpA, int nImmediate, ref IRegister RegDest, bool bSigned)
		{
			uint uiInstr = 0;

			// The immediate is checked before any register is converted. An out-of-range constant
			// therefore returns false with nothing allocated and no error recorded.
			if (!Set_immediate9(ref uiInstr, nImmediate, bSigned)) {
				return false;
			}

			// Unlike the register form, this conversion runs without a version check, so address
			// operands are always routed through data registers here.
			IRegister iRegDest = RegDest;
			IRegister iRegOpA = RegOpA;

			//This must be done because it is the only way to make
			//SeqNotEqual and SeqGreaterOrEqual
			Change1stOperandAndDestToDRegs(RegOpA, RegDest, ref iRegOpA, ref iRegDest);

			// The RC format has no second register, so null is passed for operand B.
			Set_op1(ref uiInstr, (uint)Tricore_OP1.RC);
			SetOperandsInInstruction(iRegOpA, null, iRegDest, ref uiInstr);

			switch (op) {
				case Operator.Eq:
				case Operator.Load_equal:
					Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.EQ); // eq
					break;
				case Operator.Load_notEqual:
				case Operator.Ne:
					Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.NE); // ne
					break;
				case Operator.Load_greaterOrEqual:
					if (bSigned) {
						Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.GE); // ge
					} else {
						Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.GE_U); // ge.u
					}
					break;
				case Operator.Load_lessOrEqual:
					if (bSigned) {
						Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.LT); // lt
					} else {
						Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.LT_U); // lt.u
					}
					break;

				default:
					Assert(false, "operator is not supported (CodeSetOnConditionImmediate)");
					CleanUp1stDRegOperandAndDest(RegOpA, RegDest, iRegOpA, iRegDest, NO_MOVE);
					return false;
			}
			
			AppendInstruction(uiInstr);
			// RegDest is passed on by reference, so the caller sees whatever register this cleanup
			// leaves in it.
			CleanUp1stDRegOperandAndChangeToNewDest(RegOpA, ref RegDest, iRegOpA, iRegDest);
			return true;
		}

		/// <summary>
		/// generates code for BoolOpImmediate
		/// </summary>
		/// <returns>false if an error occured</returns>
		private bool CodeBoolOpImmediate(Operator op, IRegister RegOpA, int nImmediate, IRegister RegDest, bool bLogical)
		{
			uint uiInstr = 0;

			IRegister iRegDest = RegDest;
			IRegister iRegOpA = RegOpA;

			// On older versions, any address register is rejected before the immediate is
			// examined.
			if (bVersionGreaterEqualV3520) {
				Change1stOperandAndDestToDRegs(RegOpA, RegDest, ref iRegOpA, ref iRegDest);
			} else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegDest)) {
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", Adapter.GetOperatorText(op)));
				return false;
			}

			Set_op1(ref uiInstr, (uint)Tricore_OP1.RC1);
			SetOperandsInInstruction(iRegOpA, null, iRegDest, ref uiInstr);
			
			// Not_bit is encoded as EQZ with a zero constant, so nImmediate is ignored for it.
			if (op == Operator.Not_bit) {
				//workaround; zero is used as immediate
				Set_immediate9(ref uiInstr, 0, false);
			} else if (op == Operator.Or) {
				// Or uses a signed 9-bit constant (-256..255). The remaining operators take an
				// unsigned one (0..511), so 300 is accepted for And_bit but rejected for Or.
				if (!Set_immediate9(ref uiInstr, nImmediate, true)) {
					CleanUp1stDRegOperandAndDest(RegOpA, RegDest, iRegOpA, iRegDest, NO_MOVE);
					return false;
				}
			} else {
				if (!Set_immediate9(ref uiInstr, nImmediate, false)) {
					CleanUp1stDRegOperandAndDest(RegOpA, RegDest, iRegOpA, iRegDest, NO_MOVE);
					return false;
				}
			}

			// Only the operators listed here can be encoded. Anything else asserts, releases the
			// converted registers without a copy-back, and returns false.
			switch (op) {
				case Operator.Or_bool:
				case Operator.Or_bit:
					Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.OR); // or
					break;
				case Operator.Xor_bool:
				case Operator.Xor_bit:
					Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.XOR); // xor
					break;
				case Operator.Not_bit:
					Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.EQZ); // eqz
					break;
				case Operator.And_bool:
				case Operator.And_bit:
					Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.AND); // and
					break;
				case Operator.Or:
					if (bLogical) {
						Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.SH); // sh
					} else {
						Set_op2_wc9(ref uiInstr, (uint)Tricore_SUB_RC_OP2.SHA); // sha
					}
					break;

				default:
					Assert(false, "operator is not supported (CodeBoolOpImmediate)");
					CleanUp1stDRegOperandAndDest(RegOpA, RegDest, iRegOpA, iRegDest, NO_MOVE);
					return false;
			}

			AppendInstruction(uiInstr);
			CleanUp1stDRegOperandAndDest(RegOpA, RegDest, iRegOpA, iRegDest, MOVE_TO_ORGDEST);
			return true;
		}
		#endregion

		#region methods that generate bit code
		/// <summary>
		/// extraxs a bit sequence from a register; insert a length of the type class
		/// if neccessary for signed/unsigned mode
		/// </summary>
		/// <param name="tc">type class that determines the lenght of extracted data</param>
		private void CodeExtractType(IRegister RegDest, TypeClass tc, bool bSigned)
		{
			// The type size in bytes is turned into a bit width: 1 gives 8 and 2 gives 16. A
			// 4-byte type gives 32, which the callee treats as nothing to do, and 8 gives 64,
			// which fails its range check.
			uint uiExLength = (uint)(Adapter.GetTypeSize(tc) * 8);
			// The value is extracted in place, with the same register as source and destination,
			// starting at bit 0.
			CodeExtractBitsImmediate(RegDest, 0, uiExLength, RegDest, bSigned);
		}
		/// <summary>
		/// Extraxs a bit sequence from a register; insert a length of the type class
		/// if neccessary for signed/unsigned mode
		/// </summary>
		private void CodeExtractBitsImmediate(IRegister RegSrc, uint uiPos, uint uiWidth,
		                                      IRegister RegDest, bool bSigned)
		{
			//nothing to do
			if (uiWidth == 32)
				return;

			// The width of 32 returns before any conversion, since the full register is already
			// the result and the 5-bit width field could not hold 32.
			IRegister iRegDest = RegDest;
			IRegister iRegSrc = RegSrc;
			if (bVersionGreaterEqualV3520) {
				Change1stOperandAndDestToDRegs(RegSrc, RegDest, ref iRegSrc, ref iRegDest);
			} else if (!IsDataRegister(RegSrc) || !IsDataRegister(RegDest)) {
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "ExtractBits"));
				return;
			}

			// The field must lie inside the 32-bit register. Position 8 with width 8 is accepted,
			// while position 28 with width 8 (sum 36) is rejected.
			if ((uiPos < 0) || (uiWidth <= 0) || (uiPos + uiWidth > 32) || (uiPos >= 32)) {
				Adapter.AddError(UserErrorMessages.LoadString("ParamOutOfRangeInBitOp", "ExtractBits"));
				return;
			}

			uint uiInstr = 0;
			Set_op1(ref uiInstr, (uint)Tricore_OP1.RR_RCRR_BO);
			SetOperandsInInstruction(iRegSrc, null, iRegDest, ref uiInstr);
			// Width and position each take a 5-bit field, at bits 16 and 23. The check above keeps
			// both below 32.
			BitHelper.SetBits(ref uiInstr, 16, 5, uiWidth);
			BitHelper.SetBits(ref uiInstr, 23, 5, uiPos);

			// bSigned chooses between EXTR, which sign-extends the extracted field, and EXTR_U,
			// which zero-extends it.
			if (bSigned) {
				BitHelper.SetBits(ref uiInstr, 21, 2, (uint)Tricore_SUB_OP2_RR_RCRR_BO.EXTR);
			} else {
				BitHelper.SetBits(ref uiInstr, 21, 2, (uint)Tricore_SUB_OP2_RR_RCRR_BO.EXTR_U);
			}
			AppendInstruction(uiInstr);
			CleanUp1stDRegOperandAndDest(RegSrc, RegDest, iRegSrc, iRegDest, MOVE_TO_ORGDEST);
		}
		#endregion

		#region methods that generate miscellaneous code
		private void CodeInsertBitsImmediate(IRegister RegOpA, IRegister RegOpB, uint uiPos, uint uiWidth, IRegister RegDest)
		{
			IRegister iRegDest = RegDest;
			IRegister iRegOpA = RegOpA;
			IRegister iRegOpB = RegOpB;

			// Three registers are involved: RegOpA is the base value, RegOpB supplies the bits
			// inserted at uiPos, and RegDest receives the combined word.
			if (bVersionGreaterEqualV3520) {
				ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref iRegOpA, ref iRegOpB, ref iRegDest);
			} else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest)) {
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "InsertBits"));
				return;
			}

			// The same bounds as for extraction apply: width 1..31 and uiPos + uiWidth at most 32.
			if ((uiPos < 0) || (uiWidth <= 0) || (uiPos+uiWidth > 32) || (uiPos >= 32)) {
				Adapter.AddError(UserErrorMessages.LoadString("ParamOutOfRangeInBitOp", "InsertBits"));
				return;
			}

			uint uiInstr = 0;
			Set_op1(ref uiInstr, (uint)Tricore_OP1.RR_RCRR_BO);
			//Hint: Values differ from TriCore documentation because we replace Rb with width and pos.
			SetOperandsInInstruction(iRegOpA, iRegOpB, iRegDest, ref uiInstr);
			// Width and position are written into the field positions used by
			// CodeExtractBitsImmediate.
			BitHelper.SetBits(ref uiInstr, 16, 5, uiWidth);
			BitHelper.SetBits(ref uiInstr, 23, 5, uiPos);

			AppendInstruction(uiInstr);
			CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, iRegOpA, iRegOpB, iRegDest, MOVE_TO_ORGDEST);
		}

		/// <summary>
		/// Returns the appended instruction entry, or null when the destination is rejected or the
		/// constant does not fit 16 bits. The signed range is -32768..32767 and the unsigned range
		/// 0..65535.
		/// </summary>
		private InstructionEntry CodeMoveImmediate(int nImmediate, IRegister DRegDest, bool bSigned)
		{
			if (!IsDataRegister(DRegDest)) {
				// With the newer version flag, an address destination only triggers an assert and
				// the move is still encoded into it.
				if (bVersionGreaterEqualV3520) {
					Assert(false, "a constant will be moved to an address register (CodeMoveImmediate)");
				} else {
					Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowedInMoveConst"));
					return null;
				}
			}

			uint uiInstr = 0;
			Set_rc (ref uiInstr, DRegDest);
			// The 16-bit field is checked before op1 is chosen. A failure returns null without
			// recording an error, leaving the report to the caller.
			if (!Set_immediate16(ref uiInstr, nImmediate, bSigned)) {
                return null;
			}
			
			// The signed flag selects the op1 variant, so the same 16-bit field is read as signed
			// or unsigned.
			if (bSigned) {
				Set_op1(ref uiInstr, (uint)Tricore_OP1.RLC);
			} else {
				Set_op1(ref uiInstr, (uint)Tricore_OP1.RLC_WU_WL);
			}

			return AppendInstruction(uiInstr);
		}

		private InstructionEntry CodeMoveHighToAddress(int nImmediate, IRegister ARegDest)
		{
			// The destination field is filled by Set_rc regardless of the assert result.
			Assert(IsAddressRegister(ARegDest), "destination must be an address register (CodeMoveHighToAddress)");

			uint uiInstr = 0;
			Set_op1(ref uiInstr, (uint)Tricore_OP1.SYS_RLC);
			Set_rc(ref uiInstr, ARegDest);
			// The constant is always checked as signed, so 0x7FFF fits, 0x8000 fails and returns
			// null, and -1 fits.
			if (!Set_immediate16(ref uiInstr, nImmediate, true)) {
                return null;
			}

			return AppendInstruction(uiInstr);
		}

		/// <summary>
		/// RegOpA minus RegOpB goes into RegDest, with the same conversion and copy-back pattern as
		/// the other register operations.
		/// </summary>
		private void CodeSubRegister(IRegister RegOpA, IRegister RegOpB, IRegister RegDest)
		{
			uint uiInstr = 0;

			IRegister iRegDest = RegDest;
			IRegister iRegOpA = RegOpA;
			IRegister iRegOpB = RegOpB;

			if (bVersionGreaterEqualV3520) {
				ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref iRegOpA, ref iRegOpB, ref iRegDest);
			} else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest)) {
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", Adapter.GetOperatorText(Operator.Total_sub)));
				return;
			}

			Set_op1(ref uiInstr, (uint)Tricore_OP1.RR1);
			Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.SUB);	// sub
			SetOperandsInInstruction(iRegOpA, iRegOpB, iRegDest, ref uiInstr);

			AppendInstruction(uiInstr);
			CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, iRegOpA, iRegOpB, iRegDest, MOVE_TO_ORGDEST);
		}

		private void CodeMoveRegister(IRegister RegSrc, IRegister RegDest, bool bDoubleMove)
		{
			// Moving a register onto itself emits nothing, even when bDoubleMove is set.
			if (RegSrc == RegDest) {
				return;
			}
			uint uiInstr = 0;
			// Each of the four combinations of source and destination kind selects its own op1 and
			// op2 pair. The register fields are set the same way for all of them.
			if (IsDataRegister(RegSrc)) {
				if (IsDataRegister(RegDest)) {
					Set_op1(ref uiInstr, (uint)Tricore_OP1.RR1);
					Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.MOV);
				} else {
					Set_op1(ref uiInstr, (uint)Tricore_OP1.RR);
					Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR1.MOV_A);
				}
			} else {
				if (IsAddressRegister(RegDest)) {
					//RR0 format
					Set_op1(ref uiInstr, (uint)Tricore_OP1.RR);
					Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.MOV_AA);
				} else {
					Set_op1(ref uiInstr, (uint)Tricore_OP1.RR);
					Set_op2(ref uiInstr, (uint)Tricore_SUB_OP2_RR.MOV_D);
				}
			}
			// The source always goes into rb and the destination into rc, whatever the format.
			Set_rb(ref uiInstr, RegSrc);
			Set_rc(ref uiInstr, RegDest);
			AppendInstruction(uiInstr);
			
			// For a 64-bit move, the partner registers are moved by the same method once the low
			// word has been emitted.
			if ((RegSrc.PartnerReg != null) && bDoubleMove) {
				// When the destination has no partner, an error is recorded, but the recursive
				// call below still runs.
				if (RegDest.PartnerReg == null) {
					Adapter.AddError(UserErrorMessages.LoadString("64BitIntNeededInDest"));
				}
				CodeMoveRegister(RegSrc.PartnerReg, RegDest.PartnerReg, bDoubleMove);
			}
		}
		#endregion
	}
}
