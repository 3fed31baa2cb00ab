/*
 * Emits TriCore machine code for one binary or unary operator whose operands and result are
 * already in registers. CodeOperator is the single entry point: real types go to the FPU helper,
 * and all other types are handled by building a 32-bit instruction word with the Set_* field
 * setters or by delegating to helper emitters and FrontEnd routines. Registers come in address and
 * data kinds, and most branches check the kinds given. When the kinds do not match, they either
 * copy operands into temporary registers of the right kind or report an error. The
 * bVersionGreaterEqual* flags decide which of these two happens. Any temporary allocated here is
 * freed before returning, and RegDest may be replaced through the ref parameter, so callers must
 * use the register handed back.
 */
using System.Resources;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeTriCore
{
	#region Backend for the TriCore Platform

	public partial class TriCore : IRiscBackEnd6
	{
		#region Code of Operators

		/// <summary>
		/// Encodes op for type class tc, reading RegOpA and RegOpB (RegOpB may be null for unary
		/// operators) and writing RegDest. On a mismatch or an unsupported type it calls
		/// Adapter.AddError, frees any register held in orgDest and returns without emitting the
		/// operator. On some paths RegDest is reassigned to a freshly allocated register, and the
		/// caller then owns that register instead of the one passed in.
		/// </summary>
		public void CodeOperator(Operator op, TypeClass tc, IRegister RegOpA, IRegister RegOpB, ref IRegister RegDest)
		{
			// base code
			uint InstructionWord;

			// Sel is excluded because it only picks one of two values, so it is handled by the
			// integer path below even for real types. Every other real-typed operator needs the
			// FPU, and if FPU is off, or FpuCodeOperator returns false, the same error message is
			// reported.
			if ((op != Operator.Sel) && Adapter.IsReal(tc))
			{
				// floating point operation
				if (FPU)
				{
					if (!FpuCodeOperator(op, tc, RegOpA, RegOpB, ref RegDest))
						Adapter.AddError(UserErrorMessages.LoadString("OperationNeedsFPU", Adapter.GetOperatorText(op)));
				}
				else
					Adapter.AddError(UserErrorMessages.LoadString("OperationNeedsFPU", Adapter.GetOperatorText(op)));
				return;
			}

			// The operand and destination fields are filled in once here, and the switch cases add
			// opcode fields or overwrite individual register fields on top of them.
			InstructionWord = 0;
			Set_ra(ref InstructionWord, RegOpA);
			if (RegOpB != null)
				Set_rb(ref InstructionWord, RegOpB);
			// Caution: modification of reg dest is necessary (after setting register in word), 
			//			otherwise the target IRegister would be modified for all other target operations!!
			IRegister orgDest = null;
			if (RegDest != null)
			{
				// A pointer-typed result must end in an address register, but comparisons still
				// produce data results. With bVersionGreaterEqualV3211 set, a new PXX register
				// becomes RegDest, and the caller's register is kept in orgDest and freed at the
				// end of the method. Without that flag, whichever operand is already an address
				// register is reused as the destination.
				if (TypeNeedsAddressRegister(tc) && !IsAddressRegister(RegDest) && !IsComparison(op))
				{
					// from V3.2.11 op cannot operate on two data regs, generic code provides data regs for ptr operators
					if (bVersionGreaterEqualV3211)
					{
						orgDest = RegDest;
						RegDest = AllocateRegister(TypeClass.PXX);
					}
					else if (IsAddressRegister(RegOpA))
						RegDest = RegOpA;
					else if (IsAddressRegister(RegOpB))
						RegDest = RegOpB;
				}

				Set_rc(ref InstructionWord, RegDest);
			}

			// Each case either finishes the instruction word and appends it, or emits through
			// helpers. Cases that bail out early must free orgDest themselves, because they skip
			// the shared release after the switch.
			switch (op)
			{
				//--------------------------------------------------------
				//---	add two registers
				case Operator.Addition:
				case Operator.InPlaceAddition:
					{
						// r_AddDest is only set when the result kind differs from RegDest's kind.
						// The sum is then computed into it and copied across after the
						// instruction, so RegDest itself never has to change kind.
						IRegister r_AddDest = null;
						if (IsAddressRegister(RegOpA) && IsAddressRegister(RegOpB))
						{
							if (!IsAddressRegister(RegDest))
							{
								if (bVersionGreaterEqualV3520)
								{
									r_AddDest = AllocateRegister(TypeClass.PXX);
									Set_rc(ref InstructionWord, r_AddDest);
								}
								else
								{
									Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
									if (orgDest != null)
										FreeRegister(orgDest);
									return;
								}
							}
							// Both operands are address registers here, so the address-add opcode
							// fields are written. The mixed branches below use a different op2
							// value, and the data-data branch uses a different op1.
							Set_op1(ref InstructionWord, 1);
							Set_op2(ref InstructionWord, 1);
						}
						else if (IsDataRegister(RegOpA) && IsDataRegister(RegOpB))
						{
							if (!IsDataRegister(RegDest))
							{
								if (bVersionGreaterEqualV3520)
								{
									r_AddDest = AllocateRegister(TypeClass.DXX);
									Set_rc(ref InstructionWord, r_AddDest);
								}
								else
								{
									Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
									if (orgDest != null)
										FreeRegister(orgDest);
									return;
								}
							}
							Set_op1(ref InstructionWord, 11);
							Set_op2(ref InstructionWord, 0);
						}
						else if (IsDataRegister(RegOpA) && IsAddressRegister(RegOpB))
						{
							// nShift stays 0, so the two-bit field at bit 16 written below is
							// always cleared in this branch.
							uint nShift = 0;
							if (!IsAddressRegister(RegDest))
							{
								if (bVersionGreaterEqualV3520)
								{
									r_AddDest = AllocateRegister(TypeClass.PXX);
									Set_rc(ref InstructionWord, r_AddDest);
								}
								else
								{
									Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
									if (orgDest != null)
										FreeRegister(orgDest);
									return;
								}
							}
							Set_op1(ref InstructionWord, 1);
							Set_op2(ref InstructionWord, 96);
							BitHelper.SetBits(ref InstructionWord, 16, 2, nShift);
						}
						else if (IsAddressRegister(RegOpA) && IsDataRegister(RegOpB))
						{
							uint nShift = 0;
							if (!IsAddressRegister(RegDest))
							{
								if (bVersionGreaterEqualV3520)
								{
									r_AddDest = AllocateRegister(TypeClass.PXX);
									Set_rc(ref InstructionWord, r_AddDest);
								}
								else
								{
									Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
									if (orgDest != null)
										FreeRegister(orgDest);
									return;
								}
							}
							// The data operand always goes into the ra field and the address
							// operand into rb. The address-plus-data order is therefore swapped
							// here so that it uses the same encoding as the data-plus-address
							// branch above.
							Set_ra(ref InstructionWord, RegOpB);
							Set_rb(ref InstructionWord, RegOpA);
							Set_op1(ref InstructionWord, 1);
							Set_op2(ref InstructionWord, 96);
							BitHelper.SetBits(ref InstructionWord, 16, 2, nShift);
						}
						// After the instruction, a temporary result is moved into RegDest with
						// CodeMove and then released.
						AppendInstruction(InstructionWord);
						if (r_AddDest != null)
						{
							CodeMove(r_AddDest, RegDest);
							FreeRegister(r_AddDest);
						}
					}
					break;

				//--------------------------------------------------------
				//---	subtracts two registers
				case Operator.Subtraction:
				case Operator.InPlaceSubtraction:
					// r_From holds an operand copied into a register of the other kind, and is
					// only freed at the end. r_To receives the difference when RegDest has the
					// wrong kind and is then copied into RegDest.
					IRegister r_From = null;
					IRegister r_To = null;
					bool bMoveResult = false;
					if (IsAddressRegister(RegOpA) && IsAddressRegister(RegOpB))
					{
						// When the difference of two pointers already goes to an address register,
						// it is still emitted into that register. With bVersionGreaterEqualV3400
						// set, the result is afterwards copied into an LTYPE register that
						// replaces RegDest.
						if (IsAddressRegister(RegDest))
						{
							if (bVersionGreaterEqualV3400)
								// subtract from ptr from 3.4.00
								bMoveResult = true;
						}
						else if (bVersionGreaterEqualV3520)
						{
							r_To = AllocateRegister(TypeClass.PXX);
							Set_rc(ref InstructionWord, r_To);
						}
						else
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						Set_op1(ref InstructionWord, 1);
						Set_op2(ref InstructionWord, 2);
					}
					else if (IsDataRegister(RegOpA) && IsDataRegister(RegOpB))
					{
						if (!IsDataRegister(RegDest))
						{
							if (bVersionGreaterEqualV3520)
							{
								r_To = AllocateRegister(TypeClass.DXX);
								Set_rc(ref InstructionWord, r_To);
							}
							else
							{
								Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
								if (orgDest != null)
									FreeRegister(orgDest);
								return;
							}
						}
						Set_op1(ref InstructionWord, 11);
						Set_op2(ref InstructionWord, 8);
					}
					else if (IsAddressRegister(RegOpA) && IsDataRegister(RegOpB))
					{
						// Address minus data into an address destination: operand B is copied into
						// a PXX temporary so that both operands are addresses. With a data
						// destination, operand A is instead copied into a DXX temporary, so both
						// operands are data registers.
						if (IsAddressRegister(RegDest))
						{
							r_From = AllocateRegister(TypeClass.PXX);
							CodeMove(RegOpB, r_From);
							Set_rb(ref InstructionWord, r_From);
							Set_op1(ref InstructionWord, 1);
							Set_op2(ref InstructionWord, 2);
						}
						else if (bVersionGreaterEqualV3520)
						{
							r_From = AllocateRegister(TypeClass.DXX);
							CodeMove(RegOpA, r_From);
							Set_ra(ref InstructionWord, r_From);
							Set_op1(ref InstructionWord, 11);
							Set_op2(ref InstructionWord, 8);
						}
						else
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
					}
					else if (IsDataRegister(RegOpA) && IsAddressRegister(RegOpB))
					{
						// Data minus address: operand A is copied into an address register when
						// the destination is an address, and otherwise operand B is copied into a
						// data register. Either way, the instruction always sees two operands of
						// the same kind.
						if (bVersionGreaterEqualV3520)
						{
							if (IsAddressRegister(RegDest))
							{
								r_From = AllocateRegister(TypeClass.PXX);
								CodeMove(RegOpA, r_From);
								Set_ra(ref InstructionWord, r_From);
								Set_op1(ref InstructionWord, 1);
								Set_op2(ref InstructionWord, 2);
							}
							else
							{
								r_From = AllocateRegister(TypeClass.DXX);
								CodeMove(RegOpB, r_From);
								Set_rb(ref InstructionWord, r_From);
								Set_op1(ref InstructionWord, 11);
								Set_op2(ref InstructionWord, 8);
							}
						}
						else
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
					}
					AppendInstruction(InstructionWord);
					// Any earlier orgDest is freed first because orgDest is about to be reused. It
					// then holds the address-register result, which the final release after the
					// switch frees once it has been copied into the new LTYPE RegDest.
					if (bMoveResult)
					{
						if (orgDest != null)
							FreeRegister(orgDest);
						orgDest = RegDest;
						RegDest = AllocateRegister(TypeClass.LTYPE);
						CodeMove(orgDest, RegDest);
					}
					if (r_To != null)
					{
						CodeMove(r_To, RegDest);
						FreeRegister(r_To);
					}
					if (r_From != null)
						FreeRegister(r_From);
					break;

				case Operator.Multiplication:
				case Operator.InPlaceMultiplication:
					{
						// The r_Mul* variables start as the caller's registers.
						// ChangeAllOperandsToDRegs may replace them with data registers, and
						// CleanUpAllDRegOperands later reconciles those replacements with the
						// originals.
						IRegister r_MulA = RegOpA;
						IRegister r_MulB = RegOpB;
						IRegister r_MulDest = RegDest;
						IRegister r_MulDouble = null;
						if (bVersionGreaterEqualV3520)
						{
							ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref r_MulA, ref r_MulB, ref r_MulDest);
							SetOperandsInInstruction(r_MulA, r_MulB, r_MulDest, ref InstructionWord);
						}
						else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						Set_op1(ref InstructionWord, 0x73);
						// For signed types, the 12-bit field at bit 16 selects the variant by
						// whether the destination is a double register. Unsigned types always use
						// one variant that writes a double register, so a LINT temporary is
						// supplied when the destination is not one.
						if (Adapter.IsSigned(tc))
						{
							if (IsDoubleRegister(r_MulDest))
								BitHelper.SetBits(ref InstructionWord, 16, 12, 0x6A);
							else
								BitHelper.SetBits(ref InstructionWord, 16, 12, 0x0A);
						}
						else
						{
							if (!IsDoubleRegister(r_MulDest))
							{
								r_MulDouble = AllocateRegister(TypeClass.LINT);
								Set_rc(ref InstructionWord, r_MulDouble);
							}
							BitHelper.SetBits(ref InstructionWord, 16, 12, 0x68);
						}
						AppendInstruction(InstructionWord);
						// When the LINT temporary was used, its value has already been copied into
						// RegDest by CodeMoveRegister. Cleanup therefore runs with NO_MOVE so that
						// the substituted destination is not copied again.
						if (r_MulDouble != null)
						{
							CodeMoveRegister(r_MulDouble, RegDest, false);
							FreeRegister(r_MulDouble);
							CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, r_MulA, r_MulB, r_MulDest, NO_MOVE);
						}
						else
							CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, r_MulA, r_MulB, r_MulDest, MOVE_TO_ORGDEST);
					}
					break;

				case Operator.Division:
				case Operator.InPlaceDivision:
					CodeDivRegister(RegOpA, RegOpB, RegDest, tc, true);
					break;
				case Operator.Not:
				case Operator.And:
				case Operator.Or:
				case Operator.XOr:
				case Operator.In:
				case Operator.NotIn:
					CodeBoolOpRegister(op, RegOpA, RegOpB, RegDest, true);
					// LType values span a register and its PartnerReg, so the same bit operation
					// is emitted a second time on the partner halves. RegOpB is guarded because
					// unary Not has no second operand.
					if (Adapter.IsLType(tc))
						// CH: do not load pointer, use partner register
						CodeBoolOpRegister(op, RegOpA.PartnerReg, (RegOpB != null) ? RegOpB.PartnerReg : null, RegDest.PartnerReg, true);
					break;
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.Same:
				case Operator.NotSame:
					// Compare results are data values, so an address destination is replaced by a
					// new LTYPE register. The original RegDest is freed, and RegDest is handed
					// back as the new register.
					IRegister r_Eq = RegDest;
					bool bDestWasAddress = false;
					if (IsAddressRegister(RegDest))
					{
						r_Eq = AllocateRegister(TypeClass.LTYPE);
						bDestWasAddress = true;
					}
					if (Adapter.IsString(tc))
						FrontEnd.CodeStringCompare(op, tc, RegOpA, RegOpB, ref r_Eq);
					else if (Adapter.IsLType(tc))
						FrontEnd.CodeLIntegerCompare(op, tc, RegOpA, RegOpB, ref r_Eq);
					else
						CodeSetOnConditionRegister(op, RegOpA, RegOpB, r_Eq, false);
					if (bDestWasAddress)
						FreeRegister(RegDest);
					if (RegDest != r_Eq)
						RegDest = r_Eq;
					break;
				case Operator.NotLess:
				case Operator.Greater:
				case Operator.NotGreater:
				case Operator.Less:
				case Operator.Smaller:
				case Operator.Larger:
				case Operator.NotLarger:
				case Operator.NotSmaller:
					IRegister r_Swap = RegDest;
					bool bDestWasAddressE = false;
					if (IsAddressRegister(RegDest))
					{
						r_Swap = AllocateRegister(TypeClass.LTYPE);					// Cast to LTYPE required, because there is no instruction "jeq.a" and all compare instructions return values in data registers
						bDestWasAddressE = true;
					}

					if (Adapter.IsString(tc))
						FrontEnd.CodeStringCompare(op, tc, RegOpA, RegOpB, ref r_Swap);
					else if (Adapter.IsLType(tc))
						FrontEnd.CodeLIntegerCompare(op, tc, RegOpA, RegOpB, ref r_Swap);
					else
					{
						// Only Less and NotLess are emitted, and the other orderings are mapped
						// onto them. Greater and Larger swap the operands (a > b is b < a), and
						// NotGreater and NotLarger swap and use NotLess (a <= b is b >= a).
						// NotLess and NotSmaller keep the order and use NotLess. Less and Smaller
						// keep the defaults, which produce Less in the original order.
						bool bReverseOps = false;
						bool bNegateResult = true;

						// convert instruction to micro code set
						switch (op)
						{
							case Operator.Greater:
							case Operator.Larger:
								bReverseOps = true;
								break;
							case Operator.NotLess:
							case Operator.NotSmaller:
								bNegateResult = false;
								break;
							case Operator.NotGreater:
							case Operator.NotLarger:
								bReverseOps = true;
								bNegateResult = false;
								break;
						}

						IRegister RegNewOpA, RegNewOpB;

						if (bReverseOps)
						{
							RegNewOpA = RegOpB;
							RegNewOpB = RegOpA;
						}
						else
						{
							RegNewOpA = RegOpA;
							RegNewOpB = RegOpB;
						}

						// Only the last argument passed to CodeSetOnConditionRegister depends on
						// signedness: true for signed types and false for unsigned ones.
						if (bNegateResult)
						{
							if (Adapter.IsSigned(tc))
								CodeSetOnConditionRegister(Operator.Less, RegNewOpA, RegNewOpB, r_Swap, true);
							else
								CodeSetOnConditionRegister(Operator.Less, RegNewOpA, RegNewOpB, r_Swap, false);
						}
						else
						{
							if (Adapter.IsSigned(tc))
								CodeSetOnConditionRegister(Operator.NotLess, RegNewOpA, RegNewOpB, r_Swap, true);
							else
								CodeSetOnConditionRegister(Operator.NotLess, RegNewOpA, RegNewOpB, r_Swap, false);
						}
					}

					if (bDestWasAddressE)
						FreeRegister(RegDest);
					if (RegDest != r_Swap)
						RegDest = r_Swap;
					break;

				// For a BOOL or BOOL8 operand the result is RegOpA < 1, so 0 gives 1 and 1 gives
				// 0. For example, RegOpA = 1 gives RegDest = 0.
				case Operator.LoadFalse:
					// BOOL must be 0 or 1, so we only inspect the LSB
					if (tc == TypeClass.BOOL || tc == TypeClass.BOOL8)
						CodeSetOnConditionImmediate(Operator.Less, RegOpA, 1, ref RegDest, false);
					else
					{
						// Other types pass LoadFalse with immediate 0 to CodeBoolOpImmediate. For
						// types narrower than 32 bits, the result is then trimmed to the type
						// width without sign extension. For example, a 2-byte type gives 16 < 32,
						// so CodeExtractType runs.
						CodeBoolOpImmediate(op, RegOpA, 0x0, RegDest, true);
						if ((Adapter.GetTypeSize(tc) * 8) < 32)
							CodeExtractType(RegDest, tc, false);
					}
					break;
				case Operator.Modulo:
					{
						// RegA, RegC and orgRegDest are the working copies of the dividend,
						// divisor and destination. Depending on the flags, they may become
						// data-register substitutes, which the cleanup at the end of this case
						// resolves.
						IRegister orgRegDest = RegDest;
						IRegister RegC = RegOpB;
						IRegister RegA = RegOpA;
						if (bVersionGreaterEqualV3520)
						{
							ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref RegA, ref RegC, ref orgRegDest);
						}
						else if (bVersionGreaterEqualV33010)
						{
							// With bVersionGreaterEqualV33010 set, the divisor must already be a
							// data register and a data dividend may not target an address
							// register. Only the dividend and destination are converted to data
							// registers.
							if (!IsDataRegister(RegOpB))			// divisor must be a data reg from 33010
							{
								Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInMod2ndParam"));
								if (orgDest != null)
									FreeRegister(orgDest);
								return;
							}
							if (IsDataRegister(RegOpA) && IsAddressRegister(RegDest))
							{
								Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
								if (orgDest != null)
									FreeRegister(orgDest);
								return;
							}
							Change1stOperandAndDestToDRegs(RegOpA, RegDest, ref RegA, ref orgRegDest);
						}
						else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						// avoid exception in divz if divisor is 0
						string ifNotNull = Adapter.MakeUniqueLabel("__MOD_LABEL_NOT_NULL");
						// Two unique labels are needed because a zero divisor skips the division
						// entirely. In that case the result is 0: for example, x mod 0 stores 0
						// into orgRegDest and jumps to readyLabel.
						string readyLabel = Adapter.MakeUniqueLabel("__MOD_LABEL_READY");
						// if not 0, proceed as normal
						CodeJump(RegC, ifNotNull, false);

						// else assign 0 and jump over all
						CodeMoveImmediate(0, orgRegDest, false); // won't use CodeMove as this might generate another jump ... and we cannot free a register, too
						CodeJump(readyLabel);
						// not 0 -> go on
						DefineLabel(ifNotNull);
						// This uses the same CodeDivRegister helper as Division, but passes false
						// as its last argument instead of true.
						CodeDivRegister(RegA, RegC, orgRegDest, tc, false);
						DefineLabel(readyLabel);
						CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, RegA, RegC, orgRegDest, MOVE_TO_ORGDEST);
					}
					break;

				case Operator.Byte2WordCast:
					IRegister r_Dest = RegDest;
					IRegister r_Scalar = RegOpA;
					if (bVersionGreaterEqualV3520)
					{
						if (IsDataRegister(RegOpA))
						{
							r_Scalar = AllocateRegister(TypeClass.PXX);
							CodeMove(RegOpA, r_Scalar);
							Set_ra(ref InstructionWord, r_Scalar);
						}
					}
					else if (!IsAddressRegister(RegOpA))
					{
						Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
						if (orgDest != null)
							FreeRegister(orgDest);
						return;
					}
					// The word is rebuilt from zero here, so only the fields set in the following
					// lines end up in the appended instruction.
					InstructionWord = 0;
					Set_op1(ref InstructionWord, 0x49);
					Set_op2_wo10(ref InstructionWord, 0x20);
					Set_rb(ref InstructionWord, r_Scalar);
					// An address destination is replaced by a new BOOL register that receives the
					// result. The old RegDest is then freed, and the new register is returned to
					// the caller.
					if (IsAddressRegister(RegDest))
						r_Dest = AllocateRegister(TypeClass.BOOL);
					Set_ra(ref InstructionWord, r_Dest);
					AppendInstruction(InstructionWord);
					if (RegDest != r_Dest)
					{
						FreeRegister(RegDest);
						RegDest = r_Dest;
					}
					if (RegOpA != r_Scalar)
						FreeRegister(r_Scalar);
					break;

				//--------------------------------------------------------
				//--- add a register to the value held in two 16 bit fields at the pointer
				case Operator.AddLow:
					{
						// Reads two 32-bit words at offsets 0 and 4 through the pointer and takes
						// 16 bits starting at bit 12 from each. It joins them as high << 16 | low,
						// adds RegOpB, and writes both halves back. For example, low = 0xFFFF and
						// high = 0x0001 give 0x1FFFF; adding 1 gives 0x20000, so low becomes
						// 0x0000 and high becomes 0x0002.
						IRegister r_LowPart = AllocateRegister(TypeClass.LTYPE);
						IRegister r_HighPart = AllocateRegister(TypeClass.LTYPE);
						IRegister r_LowWord = AllocateRegister(TypeClass.LTYPE);
						IRegister r_HighWord = AllocateRegister(TypeClass.LTYPE);
						IRegister r_Ptr = RegOpA;
						IRegister r_Value = RegOpB;
						if (!IsAddressRegister(RegOpA))
						{
							r_Ptr = AllocateRegister(TypeClass.PXX);
							CodeMove(RegOpA, r_Ptr);
						}
						// When bVersionGreaterEqualV3500 is set, an address-register value is
						// first copied into a data register before it is added. The same condition
						// governs freeing r_Value at the end of this case.
						if (bVersionGreaterEqualV3500 && IsAddressRegister(RegOpB))
						{
							r_Value = AllocateRegister(TypeClass.DXX);
							CodeMove(RegOpB, r_Value);
						}
						CodeLoad(TypeClass.LTYPE, r_Ptr, null, 0, r_LowWord, -1);
						CodeLoad(TypeClass.LTYPE, r_Ptr, null, 4, r_HighWord, -1);
						CodeExtractBitsImmediate(r_LowWord, 12, 16, r_LowPart, false);
						CodeExtractBitsImmediate(r_HighWord, 12, 16, r_HighPart, false);
						CodeBoolOpImmediate(Operator.Shl, r_HighPart, 16, r_HighPart, true);
						CodeOperator(Operator.Or, TypeClass.DXX, r_HighPart, r_LowPart, ref r_HighPart);
						CodeOperator(Operator.Addition, TypeClass.LTYPE, r_Value, r_HighPart, ref r_HighPart);
						CodeInsertBitsImmediate(r_LowWord, r_HighPart, 12, 16, r_LowWord);
						// A Shl by -16 moves the upper half down, so the carry into the high field
						// is stored as well.
						CodeBoolOpImmediate(Operator.Shl, r_HighPart, -16, r_HighPart, true);
						CodeInsertBitsImmediate(r_HighWord, r_HighPart, 12, 16, r_HighWord);
						// The high word is stored before the low word, but both come from values
						// already computed, so the order does not change the stored results.
						CodeStore(TypeClass.LTYPE, r_Ptr, null, 4, r_HighWord, -1);
						CodeStore(TypeClass.LTYPE, r_Ptr, null, 0, r_LowWord, -1);
						FreeRegister(r_LowPart);
						FreeRegister(r_HighPart);
						FreeRegister(r_LowWord);
						FreeRegister(r_HighWord);
						if (!IsAddressRegister(RegOpA))
							FreeRegister(r_Ptr);
						if (bVersionGreaterEqualV3500 && IsAddressRegister(RegOpB))
							FreeRegister(r_Value);
					}
					break;

				case Operator.Shl:
					CodeBoolOpRegister(op, RegOpA, RegOpB, RegDest, true);
					break;

				case Operator.Shr:
					{
						// shift right is a shift left by the negated count
						IRegister r_NegCount = AllocateRegister(TypeClass.LTYPE);
						// The count is multiplied by -1 because a left shift by a negative count
						// moves bits to the right. The last argument to CodeBoolOpRegister is
						// false for signed types and true for unsigned ones.
						ms_Int64Union.m_long = -1L;
						CodeOperatorConst(Operator.Multiplication, TypeClass.LTYPE, RegOpB, ms_Int64Union.m_long, ref r_NegCount, false);
						if (Adapter.IsSigned(tc))
							CodeBoolOpRegister(Operator.Shl, RegOpA, r_NegCount, RegDest, false);
						else
							CodeBoolOpRegister(Operator.Shl, RegOpA, r_NegCount, RegDest, true);
						FreeRegister(r_NegCount);
					}
					break;

				case Operator.Min:
					{
						// MIN works in place, so the result overwrites RegOpA. String and LType
						// values go to FrontEnd.CodeMinMax, which receives only the two operands.
						Assert(RegOpA == RegDest, "destination must be the first operand in operator 'MIN' (CodeOperator)");
						if (Adapter.IsString(tc) || Adapter.IsLType(tc))
						{
							FrontEnd.CodeMinMax(op, tc, RegOpA, RegOpB);
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						IRegister r_MinDest = RegDest;
						IRegister r_MinA = RegOpA;
						IRegister r_MinB = RegOpB;
						if (bVersionGreaterEqualV3520)
						{
							ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref r_MinA, ref r_MinB, ref r_MinDest);
							SetOperandsInInstruction(r_MinA, r_MinB, r_MinDest, ref InstructionWord);
						}
						else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						Set_op1(ref InstructionWord, 11);
						// Only 1, 2 and 4 byte types have an encoding here. Any other size reports
						// an error and releases the substituted registers without copying anything
						// back.
						switch (Adapter.GetTypeSize(tc))
						{
							case 1:
							case 2:
							case 4:
								if (Adapter.IsSigned(tc))
									Set_op2(ref InstructionWord, 24);
								else
									Set_op2(ref InstructionWord, 25);
								break;
							default:
								Adapter.AddError(UserErrorMessages.LoadString("TypeSizeMismatchInOp", Adapter.GetOperatorText(op)));
								CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, r_MinA, r_MinB, r_MinDest, NO_MOVE);
								if (orgDest != null)
									FreeRegister(orgDest);
								return;
						}
						AppendInstruction(InstructionWord);
						CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, r_MinA, r_MinB, r_MinDest, MOVE_TO_ORGDEST);
					}
					break;

				case Operator.Max:
					{
						Assert(RegOpA == RegDest, "destination must be the first operand in operator 'MAX' (CodeOperator)");
						if (Adapter.IsString(tc) || Adapter.IsLType(tc))
						{
							FrontEnd.CodeMinMax(op, tc, RegOpA, RegOpB);
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						IRegister r_MaxDest = RegDest;
						IRegister r_MaxA = RegOpA;
						IRegister r_MaxB = RegOpB;
						if (bVersionGreaterEqualV3520)
						{
							ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref r_MaxA, ref r_MaxB, ref r_MaxDest);
							SetOperandsInInstruction(r_MaxA, r_MaxB, r_MaxDest, ref InstructionWord);
						}
						else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						Set_op1(ref InstructionWord, 11);
						switch (Adapter.GetTypeSize(tc))
						{
							case 1:
							case 2:
							case 4:
								if (Adapter.IsSigned(tc))
									Set_op2(ref InstructionWord, 26);
								else
									Set_op2(ref InstructionWord, 27);
								break;
							default:
								Adapter.AddError(UserErrorMessages.LoadString("TypeSizeMismatchInOp", Adapter.GetOperatorText(op)));
								CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, r_MaxA, r_MaxB, r_MaxDest, NO_MOVE);
								if (orgDest != null)
									FreeRegister(orgDest);
								return;
						}
						AppendInstruction(InstructionWord);
						CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, r_MaxA, r_MaxB, r_MaxDest, MOVE_TO_ORGDEST);
					}
					break;

				case Operator.Abs:
					{
						IRegister r_AbsDest = RegDest;
						IRegister r_AbsOp = RegOpA;
						if (bVersionGreaterEqualV3520)
						{
							Change1stOperandAndDestToDRegs(RegOpA, RegDest, ref r_AbsOp, ref r_AbsDest);
							SetOperandsInInstruction(r_AbsOp, null, r_AbsDest, ref InstructionWord);
						}
						else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegDest))
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						// ABS has one operand, which is written into the rb field. All three
						// accepted sizes use the same op2 value.
						Set_op1(ref InstructionWord, 11);
						Set_rb(ref InstructionWord, r_AbsOp);
						switch (Adapter.GetTypeSize(tc))
						{
							case 1:
							case 2:
							case 4:
								Set_op2(ref InstructionWord, 28);
								break;
							default:
								Adapter.AddError(UserErrorMessages.LoadString("TypeSizeMismatchInOp", Adapter.GetOperatorText(op)));
								CleanUp1stDRegOperandAndDest(RegOpA, RegDest, r_AbsOp, r_AbsDest, NO_MOVE);
								if (orgDest != null)
									FreeRegister(orgDest);
								return;
						}
						AppendInstruction(InstructionWord);
						CleanUp1stDRegOperandAndDest(RegOpA, RegDest, r_AbsOp, r_AbsDest, MOVE_TO_ORGDEST);
					}
					break;

				case Operator.Rol:
				case Operator.Ror:
					{
						// The rotate works in place, and here only the register numbers of the
						// destination and first operand are compared.
						Assert(RegOpA.Num == RegDest.Num, "destination must be the first operand in operator 'ROL/ROR'  (CodeOperator)");
						IRegister r_RotDest = RegDest;
						IRegister r_RotCount = RegOpB;
						IRegister r_RotValue = RegOpA;
						if (bVersionGreaterEqualV3520)
						{
							ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref r_RotValue, ref r_RotCount, ref r_RotDest);
							SetOperandsInInstruction(r_RotValue, r_RotCount, r_RotDest, ref InstructionWord);
						}
						else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						IRegister r_ShiftCount = r_RotCount;
						// Ror is emitted as a left rotate by width minus count. For example, a
						// 16-bit value rotated right by 3 becomes a left rotate by 13.
						if (op == Operator.Ror)
						{
							r_ShiftCount = AllocateRegister(TypeClass.LTYPE);
							CodeMoveImmediate(Adapter.GetTypeSize(tc) * 8, r_ShiftCount, false);
							CodeSubRegister(r_ShiftCount, r_RotCount, r_ShiftCount);
						}
						IRegister r_Shifted = null;
						// For types narrower than 32 bits, a copy of the value shifted into the
						// top of the word goes into rb, the value itself into ra, and the count
						// into rd. For a byte, the shift is 32 - 8 = 24. Afterwards
						// CodeExtractType trims the destination to the type width, with sign
						// extension for signed types.
						if (Adapter.GetTypeSize(tc) * 8 < 32)
						{
							r_Shifted = AllocateRegister(TypeClass.LTYPE);
							CodeBoolOpImmediate(Operator.Shl, r_RotValue, 32 - Adapter.GetTypeSize(tc) * 8, r_Shifted, true);
							Set_rb(ref InstructionWord, r_Shifted);
						}
						else
							Set_rb(ref InstructionWord, r_RotValue);
						Set_rd(ref InstructionWord, r_ShiftCount);
						Set_ra(ref InstructionWord, r_RotValue);
						Set_op1(ref InstructionWord, 23);
						BitHelper.SetBits(ref InstructionWord, 21, 3, 4);
						AppendInstruction(InstructionWord);
						if (Adapter.GetTypeSize(tc) * 8 < 32)
						{
							CodeExtractType(r_RotDest, tc, Adapter.IsSigned(tc));
							FreeRegister(r_Shifted);
						}
						if (op == Operator.Ror)
							FreeRegister(r_ShiftCount);
						CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, r_RotValue, r_RotCount, r_RotDest, MOVE_TO_ORGDEST);
					}
					break;

				case Operator.Sel:
					{
						// String and LType values are selected by FrontEnd.CodeSel. All other
						// types use the single instruction below, where RegOpA is the condition
						// and RegOpB is the value.
						if (Adapter.IsString(tc) || Adapter.IsLType(tc))
						{
							FrontEnd.CodeSel(tc, RegOpA, RegOpB, RegDest);
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						IRegister r_SelDest = RegDest;
						IRegister r_SelValue = RegOpB;
						IRegister r_SelCond = RegOpA;
						if (bVersionGreaterEqualV3520)
						{
							ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, ref r_SelCond, ref r_SelValue, ref r_SelDest);
						}
						else if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
						{
							Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
							if (orgDest != null)
								FreeRegister(orgDest);
							return;
						}
						Set_op1(ref InstructionWord, 43);
						Set_op2_short(ref InstructionWord, 5);
						// The destination is written into both the rb and rc fields, so its
						// previous content is one of the inputs as well as the output.
						Set_ra(ref InstructionWord, r_SelValue);
						Set_rb(ref InstructionWord, r_SelDest);
						Set_rd(ref InstructionWord, r_SelCond);
						Set_rc(ref InstructionWord, r_SelDest);
						AppendInstruction(InstructionWord);
						CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, r_SelCond, r_SelValue, r_SelDest, MOVE_TO_ORGDEST);
					}
					break;

				default:
					// The error is reported, but the method does not return here, so the orgDest
					// release after the switch still runs.
					Adapter.AddError(UserErrorMessages.LoadString("OpNotSupported", Adapter.GetOperatorText(op)));
					break;
			}
			// This releases the caller's original destination when it was replaced by a PXX
			// register at the start. Every early return above repeats this step for the same
			// reason.
			if (orgDest != null)
				FreeRegister(orgDest);
		}

		#endregion
	}

	#endregion
}
