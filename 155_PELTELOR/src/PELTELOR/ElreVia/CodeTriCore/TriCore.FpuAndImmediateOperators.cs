/*
 * Generates TriCore code for floating-point operators and for integer operators whose second
 * operand is a constant. FpuCodeOperator builds ADD.F, SUB.F, MUL.F and DIV.F opcodes through the
 * Set_* field helpers and AppendInstruction. It builds comparisons, their negations, Min and Max
 * from set-on-condition results, jumps and labels. Abs is passed to FpuCodeOperatorOneIparam,
 * which calls back into FpuCodeOperator for a multiply by -1. CodeOperatorConst picks an immediate
 * instruction or a shift, and calls itself for shifts and for the partner register of 64-bit
 * values. A false result means the constant form was not emitted.
 */
using System;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.CodeTriCore
{
	public partial class TriCore : IRiscBackEnd6
	{
		#region Code Helpers
		/// <summary>
		/// Emits one REAL binary operation from RegOpA and RegOpB into RegDest and returns false
		/// for operators it does not handle. A register that is not a data register only records an
		/// error, and the instruction is still emitted.
		/// </summary>
		private bool FpuCodeOperator(Operator op , TypeClass tc, IRegister RegOpA, IRegister RegOpB, ref IRegister RegDest)
		{
			Assert( FPU && Adapter.IsReal(tc), "operator is either not supported by the FPU or not of type 'REAL' (FpuCodeOperator)");

			if(op == Operator.Abs)
				return FpuCodeOperatorOneIparam(op, tc, RegOpA, ref RegDest);

			if(!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
				Adapter.AddError( UserErrorMessages.LoadString("NoPointersAllowedInFPU") );

			// The common operand setup fills the register fields first, and each case below then
			// adds its op1/op2 fields and may overwrite individual register fields.
			uint uiOPCODE = 65536;  SetOperandsInInstruction(RegOpA, RegOpB, RegDest, ref uiOPCODE);

			switch(op)
			{
				case Operator.Add:
				case Operator.AddChangeOp1:
					Set_op1(ref uiOPCODE, 107);
					Set_op2_short(ref uiOPCODE, 2);
					// The rd field is rewritten with RegOpB after the common setup.
					Set_rd(ref uiOPCODE, RegOpB);
					AppendInstruction(uiOPCODE); // ADD.F
					break;
				case Operator.Sub:
				case Operator.SubChangeOp1:
					Set_op1(ref uiOPCODE, 107);
					Set_op2_short(ref uiOPCODE, 3);
					// The operands are re-placed as ra = RegOpB and rd = RegOpA. This order
					// decides which value is subtracted, because subtraction is not commutative.
					Set_ra(ref uiOPCODE, RegOpB);  Set_rd(ref uiOPCODE, RegOpA);
					AppendInstruction(uiOPCODE); // SUB.F
					break;
				case Operator.Mul:
				case Operator.MulChangeOp1:
					Set_op1(ref uiOPCODE, 75);
					Set_op2(ref uiOPCODE, 4);
					AppendInstruction(uiOPCODE); // MUL.F
					break;
				case Operator.Div:
				case Operator.DivChangeOp1:
					// The divide-by-zero trap check on the divisor is emitted ahead of DIV.F, and
					// only when the version flag is set.
					if(bVersionGreaterEqualV33140) CodeGenerateTrapForDivByZero(RegOpB, TRICORE_SWTRAP_FPU_DIVIDEBYZERO);
					Set_op1(ref uiOPCODE, 75);
					Set_op2(ref uiOPCODE, 5);
					AppendInstruction(uiOPCODE); // DIV.F
					break;
				case Operator.Equal:
				case Operator.Greater:
				case Operator.Less:
				case Operator.CmpEqual:
				case Operator.CmpGreater:
				case Operator.CmpLess:
					return FpuCodeSetOnConditionRegister(op, RegOpA, RegOpB, ref RegDest);

				case Operator.NotEqual:
				case Operator.CmpNotEqual:
					// A negated comparison is built from its positive form. RegDest holds the 0/1
					// result, and testing it with "less than 1" flips it: 0 becomes 1 and 1
					// becomes 0. GreaterEqual and LessEqual below reuse this on Less and Greater.
					if(FpuCodeSetOnConditionRegister( Operator.Equal, RegOpA, RegOpB, ref RegDest ))
						return CodeSetOnConditionImmediate( Operator.Less, RegDest, 1, ref RegDest, true );
					else
						return false;
				case Operator.GreaterEqual:
				case Operator.CmpGreaterEqual:
					if(FpuCodeSetOnConditionRegister( Operator.Less, RegOpA, RegOpB, ref RegDest ))
						return CodeSetOnConditionImmediate( Operator.Less, RegDest, 1, ref RegDest, true );
					else
						return false;
				case Operator.LessEqual:
				case Operator.CmpLessEqual:
					if(FpuCodeSetOnConditionRegister( Operator.Greater, RegOpA, RegOpB, ref RegDest ))
						return CodeSetOnConditionImmediate( Operator.Less, RegDest, 1, ref RegDest, true );
					else
						return false;
				case Operator.Max:
					{
						// Both labels come from MakeUniqueLabel, so several Max expansions in one
						// function do not clash.
						String sLabelReady = Adapter.MakeUniqueLabel("__MAX_LABEL_READY");
						String sLabelFirstTaken = Adapter.MakeUniqueLabel("__MAX_LABEL_TAKE_FIRST");

						IRegister RegTmp = AllocateRegister( TypeClass.BOOL );
						// The comparison is made before any move, so writing RegDest cannot spoil
						// an operand that shares its register.
						FpuCodeSetOnConditionRegister( Operator.Greater, RegOpA, RegOpB, ref RegTmp );

						// In the fall-through path RegOpB is copied and the branch to
						// sLabelFirstTaken copies RegOpA. When RegOpA already is RegDest, only the
						// RegOpB copy is needed, so a single branch skips it.
						if( RegOpA != RegDest ){
							CodeJump( RegTmp, sLabelFirstTaken, false );
								if(RegOpB != RegDest){
									CodeMove( RegOpB, RegDest );
								}
							CodeJump( sLabelReady );
							DefineLabel(sLabelFirstTaken);
								CodeMove( RegOpA, RegDest );
						}else{
							CodeJump( RegTmp, sLabelReady, false );
								if(RegOpB != RegDest){
									CodeMove( RegOpB, RegDest );
								}
						}
						DefineLabel(sLabelReady);

						// The temporary flag register is released once the labels are placed.
						FreeRegister( RegTmp );
					}
					break;
				case Operator.Min:
					{
						String sLabelReady = Adapter.MakeUniqueLabel("__MIN_LABEL_READY");
						String sLabelFirstTaken = Adapter.MakeUniqueLabel("__MIN_LABEL_TAKE_FIRST");

						IRegister RegTmp = AllocateRegister( TypeClass.BOOL );
						// Same layout as Max, with Less instead of Greater, so the branch to
						// sLabelFirstTaken copies RegOpA.
						FpuCodeSetOnConditionRegister( Operator.Less, RegOpA, RegOpB, ref RegTmp );

						if( RegOpA != RegDest ){
							CodeJump( RegTmp, sLabelFirstTaken, false );
								if(RegOpB != RegDest){
									CodeMove( RegOpB, RegDest );
								}
							CodeJump( sLabelReady );
							DefineLabel(sLabelFirstTaken);
								CodeMove( RegOpA, RegDest );
						}else{
							CodeJump( RegTmp, sLabelReady, false );
								if(RegOpB != RegDest){
									CodeMove( RegOpB, RegDest );
								}
						}
						DefineLabel(sLabelReady);

						FreeRegister( RegTmp );
					}
					break;
				default:
					return false;
			}
			return true;
		} // FpuCodeOperator()

		/// <summary>
		/// Emits a one-operand REAL operation. Abs is the only operator handled, and any other
		/// returns false.
		/// </summary>
		private bool FpuCodeOperatorOneIparam(Operator op , TypeClass tc, IRegister RegOpA, ref IRegister RegDest)
		{
			Assert( FPU && Adapter.IsReal(tc), "operator is either not supported by the FPU or not of type 'REAL' (CodeOperatorFPU)");

			if(!IsDataRegister(RegOpA) || !IsDataRegister(RegDest))
				Adapter.AddError( UserErrorMessages.LoadString("NoPointersAllowedInFPU") );

			switch(op)
			{
				case Operator.Abs:
				{
					String sLabelReady = Adapter.MakeUniqueLabel("__ABS_LABEL_READY");

					IRegister RegTmp = AllocateRegister( TypeClass.BOOL );
					// RegTmp first holds the constant 0 for the sign test, and then receives the
					// Less result itself.
					FpuCodeMoveImmediate( 0, RegTmp, false);
					FpuCodeSetOnConditionRegister( Operator.Less, RegOpA, RegTmp, ref RegTmp );


					if( RegOpA == RegDest ){
						CodeJump( RegTmp, sLabelReady, true );
							// RegTmp is reloaded with -1 after the branch has already read the
							// flag, so one temporary serves as flag and factor. The recursive Mul
							// call does not loop back here, because only Abs is passed on.
							FpuCodeMoveImmediate( -1, RegTmp, true);
								FpuCodeOperator( Operator.Mul, tc, RegOpA , RegTmp, ref RegDest);

					}else{
						// When RegDest differs from RegOpA, a non-negative input still has to be
						// copied, so a second label is needed for that path.
						String sLabelTakeAbs = Adapter.MakeUniqueLabel("__ABS_LABEL_POSITIV");

						CodeJump( RegTmp, sLabelTakeAbs, true );
							FpuCodeMoveImmediate( -1, RegTmp, true);
							FpuCodeOperator( Operator.Mul, tc, RegOpA , RegTmp, ref RegDest);
						CodeJump( sLabelReady );
						DefineLabel(sLabelTakeAbs);
							CodeMove( RegOpA, RegDest );
					}

					DefineLabel(sLabelReady);
					FreeRegister( RegTmp );
				}
				break;
				default:
					return false;
			}
			return true;
		} // FpuCodeOperatorOneIparam()

		/// <summary>
		/// Tries to emit an integer operation with a constant operand. It returns false whenever
		/// the type, the size of the constant or the operator rules out an immediate form.
		/// </summary>
		public bool CodeOperatorConst(Operator op , TypeClass tc, IRegister RegOpA, long lImmediate, ref IRegister RegDest, bool bOp1IsConst)
		{
			Int64Union ImmediateUnion = new Int64Union(); ImmediateUnion.m_long = lImmediate;

			// Only the 32-bit part m_int0 is used as the instruction immediate.
			int iImmediate32 = ImmediateUnion.m_int0;

			if(bOp1IsConst  && !Adapter.IsCommutative(op))
				return false; // x / 5 otherwise -> immediate one parameter operators should not be calculated as 5 / x

			if(!Adapter.IsScalar(tc) || Adapter.IsReal(tc))
				return false;

			bool bIsLongImmediate = Adapter.IsLType (tc);

			// A non-long type accepts the constant only when m_uint1 is 0 or 0xffffffff, so -5
			// passes. An error is recorded otherwise, but processing continues.
			if( !bIsLongImmediate && ImmediateUnion.m_uint1!=0 && ImmediateUnion.m_uint1!=0xffffffff )
				Adapter.AddError( UserErrorMessages.LoadString("OpConstant2Big") );

			long lImmediateCpy;

			UInt32 uiOPCODE = 0;
			switch(op)
			{
				case Operator.Add:
				case Operator.AddChangeOp1:
				{
					if( bIsLongImmediate )
						return false;

					return CodeAddImmediate(RegOpA, iImmediate32, RegDest);
				}
				case Operator.Sub:
				case Operator.SubChangeOp1:
				{
					if( bIsLongImmediate )
						return false;

					// Subtraction reuses the add-immediate helper with the negated constant, so x
					// - 7 is emitted as x + (-7).
					return CodeAddImmediate(RegOpA, iImmediate32 * -1, RegDest);
				}
				case Operator.Shl:
				{
					if( bIsLongImmediate )
						return false;

					return CodeBoolOpImmediate(op, RegOpA, iImmediate32, RegDest, true);
				}
				case Operator.Shr:
				{
					if( bIsLongImmediate )
						return false;

					// A right shift is emitted as a left shift by the negated count. Signedness of
					// tc only changes the last argument.
					if(Adapter.IsSigned(tc))
						return CodeBoolOpImmediate(Operator.Shl, RegOpA, iImmediate32 * -1, RegDest, false);
					else
						return CodeBoolOpImmediate(Operator.Shl, RegOpA, iImmediate32 * -1, RegDest, true);
				}
				case Operator.Div:
				case Operator.DivChangeOp1:
				{
					if(lImmediate == 0) 
					{
						// a division by zero is detected:
					    Adapter.AddError(UserErrorMessages.LoadString("DivisionByZero"));
						// A zero divisor only records an error and returns true, so no division
						// code is emitted.
						return true;
					}

					if( bIsLongImmediate || lImmediate <0 )
						return false;

					if(bVersionGreaterEqualV3530)
					{
						if(lImmediate==1)
						{
							if(RegOpA != RegDest)
								CodeMove(RegOpA, RegDest);
							return true;
						}
					}

					lImmediateCpy = 0;
					// Signed types are excluded because an arithmetic right shift rounds negative
					// values down, while division rounds them toward zero. The count placed in
					// lImmediateCpy becomes the shift amount.
					if( !Adapter.IsSigned(tc) && IsResolvableByShift( lImmediate, ref lImmediateCpy ) )
					{
						IRegister RegDestCpy = RegDest;
						IRegister RegOpACpy = RegOpA;
						bool bResult = false;

						// Working copies in data registers are used for the shift, and the cleanup
						// calls afterwards release them and settle the real destination.
						Change1stOperandAndDestToDRegs( RegOpA, RegDest, ref RegOpACpy, ref RegDestCpy ); // data register needed

						bResult = CodeOperatorConst(Operator.Shr, tc, RegOpACpy, lImmediateCpy, ref RegDestCpy, bOp1IsConst);

						if(bResult)
						{
							CleanUp1stDRegOperandAndChangeToNewDest( RegOpA, ref RegDest, RegOpACpy, RegDestCpy);
						}else
						{
							CleanUp1stDRegOperandAndDest( RegOpA, RegDest, RegOpACpy, RegDestCpy, NO_MOVE);
						}

						return bResult;
					}

					return false; // generate DIV instruction - only available in D-Register
				}
				case Operator.Mul:
				case Operator.MulChangeOp1:
				{
					if( bIsLongImmediate )
						return false;

					if(bVersionGreaterEqualV3530)
					{
						if(lImmediate==0)
						{
							// Multiplying by 0 loads 0 into RegDest without reading RegOpA.
							CodeMoveImmediate(0, RegDest, false);
							return true;
						}
						if(lImmediate==1)
						{
							if(RegOpA != RegDest)
								CodeMove(RegOpA, RegDest);
							return true;
						}

						lImmediateCpy = 0;
						if( IsResolvableByShift( lImmediate, ref lImmediateCpy ) )
							return CodeOperatorConst(Operator.Shl, tc, RegOpA, lImmediateCpy, ref RegDest, bOp1IsConst);
					}

					IRegister RegTmp_cpy = RegDest;
					IRegister RegOpA_cpy = RegOpA;

					if( bVersionGreaterEqualV3520 ){
						Change1stOperandAndDestToDRegs( RegOpA, RegDest, ref RegOpA_cpy, ref RegTmp_cpy ); // MUL only works with data regs
					}else if(!IsDataRegister(RegOpA) || !IsDataRegister(RegDest))
                    {
						Adapter.AddError( UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op) ) );
						return false;
					}

					uiOPCODE = 0;
					// Set_immediate9 succeeds only when the signed constant fits the 9-bit field.
					// If it does not fit, the copies are released without a move and false is
					// returned.
					if( Set_immediate9( ref uiOPCODE, (Int32)iImmediate32, true ) )
					{
						Set_op1( ref uiOPCODE,	83);
						SetOperandsInInstruction( RegOpA_cpy, null, RegTmp_cpy, ref uiOPCODE );
						Set_op2_wc9( ref uiOPCODE, 1 );
						AppendInstruction(uiOPCODE); // MUL D[c], D[a], const9

						CleanUp1stDRegOperandAndDest( RegOpA, RegDest, RegOpA_cpy, RegTmp_cpy, MOVE_TO_ORGDEST );
						return true;
					}

					CleanUp1stDRegOperandAndDest( RegOpA, RegDest, RegOpA_cpy, RegTmp_cpy, NO_MOVE);
					return false;
				}
				case Operator.And:
				case Operator.Or:
				case Operator.Xor:
				case Operator.BoolAnd:
				case Operator.BoolOr:
				case Operator.BoolXor:
				{
					// Only constants whose m_int1 is zero are accepted, so a 64-bit -1 is rejected
					// here.
					if( ImmediateUnion.m_int1 != 0 )
						return false;

					if( ! CodeBoolOpImmediate(op, RegOpA, iImmediate32, RegDest, true))
						return false;

					if(bIsLongImmediate)
					{
						// high word: operate with 0 on the partner register
						ms_Int64Union.m_ulong = 0;
						IRegister RegDestCpy = RegDest.PartnerReg;
						// For long types the partner registers are combined with a zero constant
						// through a DWORD recursion. The shared ms_Int64Union is overwritten for
						// this, and the assert checks that the recursion kept the partner as
						// destination.
						CodeOperatorConst( op, TypeClass.DWORD, RegOpA.PartnerReg, ms_Int64Union.m_long, ref RegDestCpy, bOp1IsConst);
						Assert( RegDestCpy == RegDest.PartnerReg, "register mismatch after call (CodeOperatorConst)");
					}
					return true;
				}
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.CmpEqual:
				case Operator.CmpNotEqual:
				{
					if( bIsLongImmediate )
						return false;

					return CodeSetOnConditionImmediate(op, RegOpA, iImmediate32, ref RegDest, true);
				}
				case Operator.GreaterEqual:
				case Operator.Greater:
				case Operator.LessEqual:
				case Operator.Less:
				case Operator.CmpLess:
				case Operator.CmpGreater:
				case Operator.CmpLessEqual:
				case Operator.CmpGreaterEqual:
				{
					if( bIsLongImmediate )
						return false;

					// Every ordering is rewritten as Less or GreaterEqual. For example, x > 9
					// becomes x >= 10, and x <= 9 becomes x < 10. Less keeps both defaults.
					bool bEquAdd1 = false;
					bool bDoDGE = true;

					switch(op)
					{
						case Operator.Greater:
						case Operator.CmpGreater:
							bEquAdd1 = true;	    
							bDoDGE = false;
						break;
						case Operator.GreaterEqual:
						case Operator.CmpGreaterEqual:
							bDoDGE = false;
						break;
						case Operator.LessEqual:
						case Operator.CmpLessEqual:
							bEquAdd1 = true;
							bDoDGE = true;
						break;
					}

					int iImmediate32Copy;
					iImmediate32Copy = iImmediate32; if(bEquAdd1) iImmediate32Copy++;
						
					if(bDoDGE)
					{
						// The last argument selects an unsigned or a signed comparison according
						// to tc.
						if(!Adapter.IsSigned(tc))
							return CodeSetOnConditionImmediate(Operator.Less, RegOpA, iImmediate32Copy, ref RegDest, false);
						else
							return CodeSetOnConditionImmediate(Operator.Less, RegOpA, iImmediate32Copy, ref RegDest, true);
					}

					if(!Adapter.IsSigned(tc))
						return CodeSetOnConditionImmediate(Operator.GreaterEqual, RegOpA, iImmediate32Copy, ref RegDest, false);
					else
						return CodeSetOnConditionImmediate(Operator.GreaterEqual, RegOpA, iImmediate32Copy, ref RegDest, true);
				}
			}
			// Operators not listed above have no constant form and return false.
			return false;
		} // CodeOperatorConst()
		#endregion
	} // class
} // PELTELOR.ElreVia.CodeTriCore
