using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;

using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodexPIC {
	[TypeGuid("{4A389178-0560-4fa8-8F8A-4731EF322DEC}")]
	public class CodexPIC : IRiscBackEnd6 {
		public CodexPIC() { }

		#region Property: BackEnd (read-only)

		/// <summary>
		/// Set in Initialize. It supplies the register manager, each POU's compiled-code list, and
		/// the string and 64-bit comparison code that this class hands off.
		/// </summary>
		private IRiscFrontEnd m_frontend = null;
		private IRiscFrontEnd FrontEnd { get { return m_frontend; } }

		/// <summary>
		/// Initialize stores the adapter with an 'as' cast. An adapter that does not implement
		/// ICodeAdapter2 leaves this null, and the first Adapter call then throws.
		/// </summary>
		private ICodeAdapter2 m_adapter = null;
		private ICodeAdapter2 Adapter { get { return m_adapter; } }

		#endregion

		#region Property: Options (read-only)
		
		public IRiscOptions Options { get { return null; } }
		
		#endregion

		public void Setup(ITargetSettings targetSettings) {
		}
		
		#region Method: Initialize

		/// <summary>
		/// Created once in Initialize and reset in every prolog. It tracks which registers are in
		/// use, and the epilog reads their EverUsed flags to decide what to save.
		/// </summary>
		private IRegisterManager m_RegMan = null;
		/// <summary>
		/// Replaced by a new list in each GeneratePOUProlog. Every emitted entry ends up here in
		/// order, and the code offsets used for constant tables are measured in this list.
		/// </summary>
		private IRiscCompiledCode2 m_code = null;
		
		// register definitions
		private IRegister R_GP = null;
		/// <summary>
		/// Register 1. Reading InstancePointer marks it as used, so that the epilog saves and
		/// restores it.
		/// </summary>
		private IRegister R_IP = null;
		/// <summary>
		/// Register 7. Pushes pre-decrement it and pops post-increment it.
		/// </summary>
		private IRegister R_SP = null;
		private IRegister R_FP = null;
		private IRegister R_PC = null;
		private IRegister R_PARAM = null;
		/// <summary>
		/// Register 15. It serves as the zero operand in moves and in the ABS negation, as the
		/// write target of compares, and as the value stored for a string terminator.
		/// </summary>
		private IRegister R_ZERO = null;
		/// <summary>
		/// Register 3, the counter of the copy loops. It must be numbered 0 to 3 for MakeJumpDec
		/// and 0 to 7 for the indexed load and store.
		/// </summary>
		private IRegister R_WORK = null;

		public void Initialize(IRiscFrontEnd frontend, ICodeAdapter adapter, IScope scope) {
			m_frontend = frontend;
			m_adapter = adapter as ICodeAdapter2;
			// The register manager comes from the front end, so Initialize must run before any
			// allocation or code generation.
			m_RegMan = FrontEnd.CreateDefaultRegisterManager();
			
			// These six registers (0, 1, 7, 12, 13, 15) are created for their fixed roles. Unlike
			// the registers below, none of them is passed to AddRegister.
			R_GP = m_RegMan.CreateRegister(0, RegisterType.Special);
			R_IP = m_RegMan.CreateRegister(1, RegisterType.Special);
			R_SP = m_RegMan.CreateRegister(7, RegisterType.Special);
			R_FP = m_RegMan.CreateRegister(12, RegisterType.Special);
			R_PC = m_RegMan.CreateRegister(13, RegisterType.Special);
			R_ZERO = m_RegMan.CreateRegister(15, RegisterType.Special);
			
			// Registers 8 to 11 and 4 to 6 join the manager's list. Per IsCalleeSavedRegister, 8
			// to 11 are callee saved and 4 to 6 caller saved; CodeCall uses that split to choose
			// what to push around an external call.
			m_RegMan.AddRegister(m_RegMan.CreateRegister(8, RegisterType.Special));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(9, RegisterType.Special));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(10, RegisterType.Special));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(11, RegisterType.Special));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(4, RegisterType.Special));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(5, RegisterType.Special));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(6, RegisterType.Special));

			// add caller saved WORK regs
			R_PARAM = m_RegMan.CreateRegister(2, RegisterType.Special);
			// R_PARAM is also allocatable. CodeCall therefore checks its Usage and saves a live
			// value before loading SP into it.
			m_RegMan.AddRegister(R_PARAM);
			R_WORK = m_RegMan.CreateRegister(3, RegisterType.Special);
			m_RegMan.AddRegister(R_WORK);
			
			// Guards the register tables. With register 1 listed as callee saved the check passes;
			// editing IsCalleeSavedRegister to make it caller saved would report an internal error
			// at setup.
			Assert(IsCalleeSavedRegister(R_IP), "Invalid register usage");
		}
		#endregion

		#region Property: FunctionsToLinkAlways

		public string[] FunctionsToLinkAlways { get { return new string[0]; } }
		#endregion

		#region Property: StackDisplacement

		public int StackDisplacement { get { return 8; } }
		#endregion

		#region Property: ParameterDisplacement

		public int ParameterDisplacement { get { return 0; } }
		#endregion

		#region Property: MotorolaByteOrder

		/// <summary>
		/// False means words are not laid out in Motorola (big-endian) byte order.
		/// </summary>
		public bool MotorolaByteOrder { get { return false; } }
		#endregion

		#region Method: NeedsExternalFunctionCall

		/// <summary>
		/// Decides whether a type conversion must call a runtime routine. On true, stFunctionName
		/// holds the routine name and tcWithType the type passed alongside, or None when the name
		/// alone fixes both types. String sources are tried first, then string targets, then LREAL
		/// and REAL sources, then LREAL and REAL targets. The remaining integer pairs call out only
		/// for 32-to-64-bit signed widening and for 64-bit to TIME_OF_DAY. Example: DINT to LINT
		/// gives any32_to_int64 with DINT, while UDINT to LINT returns false and CodeConvert zeroes
		/// a high register instead.
		/// </summary>
		public bool NeedsExternalFunctionCall(IConversionExpression conv, ref string stFunctionName, ref TypeClass tcWithType) {
			TypeClass tcFrom = conv.From;
			TypeClass tcTo = conv.To;

			// Equal types return before the ref parameters are reset, so the caller's values stay
			// as they were.
			if (tcFrom == tcTo)
				return false;

			// Reset here so that every true return below leaves both outputs defined, even where a
			// branch sets only the name.
			stFunctionName = string.Empty;
			tcWithType = TypeClass.None;

			switch (tcFrom) {
				case TypeClass.String: {
						switch (tcTo) {
							case TypeClass.Real:
								stFunctionName = CGConstants.string_to_real32;
								return true;
							case TypeClass.LReal:
								stFunctionName = CGConstants.string_to_real64;
								return true;
							case TypeClass.WString:
								stFunctionName = CGConstants.string_to_wstring;
								return true;
							// All four 64-bit targets share one routine; tcWithType tells it which
							// of them to produce.
							case TypeClass.LWord:
							case TypeClass.LInt:
							case TypeClass.ULInt:
							case TypeClass.LTime:
								tcWithType = tcTo;
								stFunctionName = CGConstants.string_to_any64;
								return true;
							// Any other target, including the 32-bit integers, BOOL and the time
							// types, falls to the 32-bit routine.
							default:
								tcWithType = tcTo;
								stFunctionName = CGConstants.string_to_any32;
								return true;
						}
					}
				case TypeClass.WString: {
						switch (tcTo) {
							case TypeClass.Real:
								stFunctionName = CGConstants.wstring_to_real32;
								return true;
							case TypeClass.LReal:
								stFunctionName = CGConstants.wstring_to_real64;
								return true;
							case TypeClass.String:
								stFunctionName = CGConstants.wstring_to_string;
								return true;
							case TypeClass.LWord:
							case TypeClass.LInt:
							case TypeClass.ULInt:
							case TypeClass.LTime:
								tcWithType = tcTo;
								stFunctionName = CGConstants.wstring_to_any64;
								return true;
							default:
								tcWithType = tcTo;
								stFunctionName = CGConstants.wstring_to_any32;
								return true;
						}
					}
				// From here on the source is not a string. String targets are handled first, then
				// real sources, then real targets.
				default: {
						switch (tcTo) {
							case TypeClass.String: {
									switch (tcFrom) {
										case TypeClass.Real:
											tcWithType = tcFrom;
											stFunctionName = CGConstants.new_real32_to_string;
											return true;
										case TypeClass.LReal:
											tcWithType = tcFrom;
											stFunctionName = CGConstants.real64_to_string;
											return true;
										case TypeClass.LWord:
										case TypeClass.LInt:
										case TypeClass.ULInt:
										case TypeClass.LTime:
											tcWithType = tcFrom;
											stFunctionName = CGConstants.any64_to_string;
											return true;
										default:
											tcWithType = tcFrom;
											stFunctionName = CGConstants.any32_to_string;
											return true;
									}
								}
							case TypeClass.WString: {
									switch (tcFrom) {
										case TypeClass.Real:
											tcWithType = tcFrom;
											stFunctionName = CGConstants.new_real32_to_wstring;
											return true;
										case TypeClass.LReal:
											tcWithType = tcFrom;
											stFunctionName = CGConstants.real64_to_wstring;
											return true;
										case TypeClass.LWord:
										case TypeClass.LInt:
										case TypeClass.ULInt:
										case TypeClass.LTime:
											tcWithType = tcFrom;
											stFunctionName = CGConstants.any64_to_wstring;
											return true;
										default:
											tcWithType = tcFrom;
											stFunctionName = CGConstants.any32_to_wstring;
											return true;
									}
								}
							default: {
									switch (tcFrom) {
										case TypeClass.LReal: {
												switch (tcTo) {
													case TypeClass.Real:
														stFunctionName = CGConstants.real64_to_real32;
														return true;
													case TypeClass.LWord:
													case TypeClass.LInt:
													case TypeClass.ULInt:
													case TypeClass.LTime:
														// For real-to-64-bit conversions an LTIME target is
														// reported as LWORD; the other 64-bit types pass
														// through unchanged.
														if (tcTo == TypeClass.LTime)
															tcWithType = TypeClass.LWord;
														else
															tcWithType = tcTo;
														stFunctionName = CGConstants.real64_to_any64;
														return true;
													default:
														tcWithType = tcTo;
														stFunctionName = CGConstants.real64_to_any32;
														return true;
												}
											}
										case TypeClass.Real: {
												switch (tcTo) {
													case TypeClass.LReal:
														stFunctionName = CGConstants.real32_to_real64;
														return true;
													case TypeClass.LWord:
													case TypeClass.LInt:
													case TypeClass.ULInt:
													case TypeClass.LTime:
														if (tcTo == TypeClass.LTime)
															tcWithType = TypeClass.LWord;
														else
															tcWithType = tcTo;
														stFunctionName = CGConstants.real32_to_any64;
														return true;
													default:
														tcWithType = tcTo;
														stFunctionName = CGConstants.real32_to_any32;
														return true;
												}
											}
										default: {
												switch (tcTo) {
													case TypeClass.LReal: {
															switch (tcFrom) {
																case TypeClass.LWord:
																case TypeClass.LInt:
																case TypeClass.ULInt:
																case TypeClass.LTime:
																	if (tcFrom == TypeClass.LTime)
																		tcWithType = TypeClass.LWord;
																	else
																		tcWithType = tcFrom;
																	stFunctionName = CGConstants.any64_to_real64;
																	return true;
																default:
																	tcWithType = tcFrom;
																	stFunctionName = CGConstants.any32_to_real64;
																	return true;
															}
														}
													case TypeClass.Real: {
															switch (tcFrom) {
																case TypeClass.LWord:
																case TypeClass.LInt:
																case TypeClass.ULInt:
																case TypeClass.LTime:
																	if (tcFrom == TypeClass.LTime)
																		tcWithType = TypeClass.LWord;
																	else
																		tcWithType = tcFrom;
																	stFunctionName = CGConstants.any64_to_real32;
																	return true;
																default:
																	tcWithType = tcFrom;
																	stFunctionName = CGConstants.any32_to_real32;
																	return true;
															}
														}
													default: {
															// The 64-bit group is LWORD, LINT, ULINT and LTIME,
															// the same set the branches above treat as any64.
															bool bFrom64 = tcFrom == TypeClass.LWord || tcFrom == TypeClass.LInt || tcFrom == TypeClass.ULInt || tcFrom == TypeClass.LTime;
															bool bTo64 = tcTo == TypeClass.LWord || tcTo == TypeClass.LInt || tcTo == TypeClass.ULInt || tcTo == TypeClass.LTime;
															// A 64-bit value narrowed to TIME_OF_DAY is the only
															// 64-to-32 case sent to a routine. Other narrowing
															// returns false below and is done inline.
															if (bFrom64 && tcTo == TypeClass.TimeOfDay) {
																tcWithType = tcTo;
																stFunctionName = CGConstants.int64_to_any32;
																return true;
															}
															// No call is needed when the target is 32-bit or
															// when both sides are 64-bit; CodeConvert handles
															// those cases inline.
															if (!bTo64 || bFrom64)
																return false;
															// Unsigned 32-bit sources widen inline by zeroing a
															// high register in CodeConvert, so only signed
															// sources need any32_to_int64.
															if (!Adapter.IsSigned(tcFrom)) // the used kind (signed,unsigned)
																return false;
															tcWithType = tcFrom;
															stFunctionName = CGConstants.any32_to_int64;
															return true;
														}
												}
											}
									}
								}
						}
					}
			}
		}
		#endregion

		#region Method: NeedsExternalFunctionCall (second version)

		/// <summary>
		/// Decides per operator whether an expression needs a runtime routine, and names it.
		/// Bitwise operators, Neg and SizeOf never do, 32-bit integer DIV and MOD always do, and
		/// TimeOf and LTimeOf always map to a fixed routine. After that, any real type among the
		/// result and operand types selects a real32_ or real64_ routine. 64-bit integer types
		/// select an int64_ or uint64_ routine for the operators the inline 64-bit code does not
		/// cover.
		/// </summary>
		public bool NeedsExternalFunctionCall(IOperatorExpression op, TypeClass tcOperator, ref string stFunctionName, ref TypeClass tcWithType) {
			// Only tcWithType is cleared. On a false return, stFunctionName keeps whatever the
			// caller passed in.
			tcWithType = TypeClass.None;

			switch (op.Code) {
				case Operator.SizeOf:
				case Operator.And:
				case Operator.And2:
				case Operator.Or:
				case Operator.Or2:
				case Operator.Xor:
				case Operator.Xor2:
				case Operator.Neg:
					return false;

				// Comparisons of 64-bit integers are coded inline through CodeOperatorLType.
				// 32-bit and real operands fall through to the checks below, where only the real
				// ones name a routine.
				case Operator.Equal:
				case Operator.Equal2:
				case Operator.Unequal:
				case Operator.Unequal2:
				case Operator.Less:
				case Operator.Less2:
				case Operator.LessOrEqual:
				case Operator.LessOrEqual2:
				case Operator.GreaterThan:
				case Operator.GreaterThan2:
				case Operator.GreaterOrEqual:
				case Operator.GreaterOrEqual2: {
						TypeClass tcOperand = op.Operands[0].Type.DeRefType.Class;
						if (Adapter.IsLType(tcOperand) && !Adapter.IsReal(tcOperand))
							return false;
						break;
					}

				// Integer MOD on 32-bit types always calls a routine, chosen signed or unsigned by
				// the operator type. 64-bit and real types continue to the checks below.
				case Operator.Mod:
					if (!Adapter.IsLType(tcOperator) && !Adapter.IsReal(tcOperator)) {
						stFunctionName = CGConstants.uint32_mod;
						if (Adapter.IsSigned(tcOperator))
							stFunctionName = CGConstants.int32_mod;
						return true;
					}
					break;

				case Operator.Div:
				case Operator.Div2:
					if (!Adapter.IsLType(tcOperator) && !Adapter.IsReal(tcOperator)) {
						stFunctionName = CGConstants.uint32_div;
						if (Adapter.IsSigned(tcOperator))
							stFunctionName = CGConstants.int32_div;
						return true;
					}
					break;

				case Operator.TimeOf:
					stFunctionName = CGConstants.get_time;
					return true;

				case Operator.LTimeOf:
				case Operator.LTimeOf2:
					stFunctionName = CGConstants.get_ltime;
					return true;
			}

			int iOperands = op.Operands.Length;
			// True when the result type is BOOL, as for comparisons. In that case both operand
			// types are inspected, because the result type says nothing about the operands.
			bool bAssignment = tcOperator == TypeClass.Bool;

			// Example: Less with a BOOL result on REAL and LREAL operands sets bReal64 through the
			// second operand, so real64_lt is chosen rather than real32_lt.
			bool bReal64 = tcOperator == TypeClass.LReal
				|| op.Operands[0].Type.DeRefType.Class == TypeClass.LReal
				|| bAssignment && iOperands == 2 && (op.Operands[0].Type.DeRefType.Class == TypeClass.LReal || op.Operands[1].Type.DeRefType.Class == TypeClass.LReal);
			bool bReal = Adapter.IsReal(tcOperator) || Adapter.IsReal(op.Operands[0].Type.DeRefType.Class)
				|| bAssignment && iOperands == 2 && (Adapter.IsReal(op.Operands[0].Type.DeRefType.Class) || Adapter.IsReal(op.Operands[1].Type.DeRefType.Class));

			// Once any real type is involved, operators missing from this list return false and
			// get no routine.
			if (bReal) {
				switch (op.Code) {
					case Operator.Trunc:
						stFunctionName = bReal64 ? CGConstants.real64_trunc : CGConstants.real32_trunc;
						return true;
					case Operator.Tan:
						stFunctionName = bReal64 ? CGConstants.real64_tan : CGConstants.real32_tan;
						return true;
					case Operator.ArcTan:
						stFunctionName = bReal64 ? CGConstants.real64_atan : CGConstants.real32_atan;
						return true;
					case Operator.ArcSin:
						stFunctionName = bReal64 ? CGConstants.real64_asin : CGConstants.real32_asin;
						return true;
					case Operator.ArcCos:
						stFunctionName = bReal64 ? CGConstants.real64_acos : CGConstants.real32_acos;
						return true;
					case Operator.Ln:
						stFunctionName = bReal64 ? CGConstants.real64_ln : CGConstants.real32_ln;
						return true;
					case Operator.Log:
						stFunctionName = bReal64 ? CGConstants.real64_log : CGConstants.real32_log;
						return true;
					case Operator.Exp:
						stFunctionName = bReal64 ? CGConstants.real64_exp : CGConstants.real32_exp;
						return true;
					case Operator.ExpT:
						stFunctionName = bReal64 ? CGConstants.real64_expt : CGConstants.real32_expt;
						return true;
					case Operator.Abs:
						stFunctionName = bReal64 ? CGConstants.real64_abs : CGConstants.real32_abs;
						return true;
					case Operator.Sin:
						stFunctionName = bReal64 ? CGConstants.real64_sin : CGConstants.real32_sin;
						return true;
					case Operator.Cos:
						stFunctionName = bReal64 ? CGConstants.real64_cos : CGConstants.real32_cos;
						return true;
					case Operator.Sqrt:
						stFunctionName = bReal64 ? CGConstants.real64_sqrt : CGConstants.real32_sqrt;
						return true;
					case Operator.Sub:
					case Operator.Sub2:
						stFunctionName = bReal64 ? CGConstants.real64_sub : CGConstants.real32_sub;
						return true;
					case Operator.Add:
					case Operator.Add2:
						stFunctionName = bReal64 ? CGConstants.real64_add : CGConstants.real32_add;
						return true;
					case Operator.Mul:
					case Operator.Mul2:
						stFunctionName = bReal64 ? CGConstants.real64_mul : CGConstants.real32_mul;
						return true;
					case Operator.Div:
					case Operator.Div2:
						stFunctionName = bReal64 ? CGConstants.real64_div : CGConstants.real32_div;
						return true;
					case Operator.Equal:
					case Operator.Equal2:
						stFunctionName = bReal64 ? CGConstants.real64_eq : CGConstants.real32_eq;
						return true;
					case Operator.Unequal:
					case Operator.Unequal2:
						stFunctionName = bReal64 ? CGConstants.real64_ne : CGConstants.real32_ne;
						return true;
					case Operator.Less:
					case Operator.Less2:
						stFunctionName = bReal64 ? CGConstants.real64_lt : CGConstants.real32_lt;
						return true;
					case Operator.LessOrEqual:
					case Operator.LessOrEqual2:
						stFunctionName = bReal64 ? CGConstants.real64_le : CGConstants.real32_le;
						return true;
					case Operator.GreaterThan:
					case Operator.GreaterThan2:
						stFunctionName = bReal64 ? CGConstants.real64_gt : CGConstants.real32_gt;
						return true;
					case Operator.GreaterOrEqual:
					case Operator.GreaterOrEqual2:
						stFunctionName = bReal64 ? CGConstants.real64_ge : CGConstants.real32_ge;
						return true;
					case Operator.Minimise:
						stFunctionName = bReal64 ? CGConstants.real64_min : CGConstants.real32_min;
						return true;
					case Operator.Maximise:
						stFunctionName = bReal64 ? CGConstants.real64_max : CGConstants.real32_max;
						return true;
					case Operator.Limit:
						stFunctionName = bReal64 ? CGConstants.real64_limit : CGConstants.real32_limit;
						return true;
					default:
						return false;
				}
			}

			// Same rule as for bReal: it checks the result type, the first operand, or, for
			// BOOL-result binary operators, either operand.
			bool bLType = Adapter.IsLType(tcOperator) || Adapter.IsLType(op.Operands[0].Type.DeRefType.Class) || bAssignment && iOperands == 2 && (Adapter.IsLType(op.Operands[0].Type.DeRefType.Class) || Adapter.IsLType(op.Operands[1].Type.DeRefType.Class));
			if (bLType) {
				// Signedness comes from the result type, from either operand of a BOOL-result
				// binary operator, or from the single operand of a unary one. Example: MUL with
				// result LINT is signed and selects int64_mul; with result ULINT it selects
				// uint64_mul.
				bool bSigned = Adapter.IsSigned(tcOperator) || (bAssignment && iOperands == 2 && (Adapter.IsSigned(op.Operands[0].Type.DeRefType.Class) || Adapter.IsSigned(op.Operands[1].Type.DeRefType.Class))) || (iOperands == 1 && Adapter.IsSigned(op.Operands[0].Type.DeRefType.Class));
				switch (op.Code) {
					case Operator.Mul:
					case Operator.Mul2:
						stFunctionName = CGConstants.uint64_mul;
						if (bSigned)
							stFunctionName = CGConstants.int64_mul;
						return true;
					case Operator.Div:
					case Operator.Div2:
						stFunctionName = CGConstants.uint64_div;
						if (bSigned)
							stFunctionName = CGConstants.int64_div;
						return true;
					case Operator.Mod: // MODULO
						stFunctionName = CGConstants.uint64_mod;
						if (bSigned)
							stFunctionName = CGConstants.int64_mod;
						return true;
					case Operator.Minimise:
						stFunctionName = CGConstants.uint64_min;
						if (bSigned)
							stFunctionName = CGConstants.int64_min;
						return true;
					case Operator.Maximise:
						stFunctionName = CGConstants.uint64_max;
						if (bSigned)
							stFunctionName = CGConstants.int64_max;
						return true;
					// The absolute value of an unsigned number is the number itself, so unsigned
					// ABS takes the default branch and returns false.
					case Operator.Abs:
						if (!bSigned)
							goto default;
						stFunctionName = CGConstants.int64_abs;
						return true;
					// Right shifts differ by sign, arithmetic versus logical. Left shifts and
					// rotations are the same bit operation for both, so a single unsigned routine
					// serves them.
					case Operator.Shr:
						if (bSigned)
							stFunctionName = CGConstants.int64_shr;
						else
							stFunctionName = CGConstants.uint64_shr;
						return true;
					case Operator.Shl:
						stFunctionName = CGConstants.uint64_shl;
						return true;
					case Operator.Rol: // ROL
						stFunctionName = CGConstants.uint64_rol;
						return true;
					case Operator.Ror: // ROR
						stFunctionName = CGConstants.uint64_ror;
						return true;
					case Operator.Limit:
						stFunctionName = CGConstants.uint64_limit;
						if (bSigned)
							stFunctionName = CGConstants.int64_limit;
						return true;
					// ADD, SUB, the bitwise operators and the comparisons are absent here;
					// CodeOperatorLType codes them inline on register pairs.
					case Operator.Mod2:
					case Operator.Trunc:
					case Operator.SizeOf:
					default:
						return false;
				}
			}
			return false;
		}
		#endregion

		#region Method: DefineBreakpoint
		
		/// <summary>
		/// Set by DefineBreakpoint and attached by AppendEntry to the next instruction entry. It is
		/// cleared in each prolog, so a pending breakpoint does not carry into the next POU.
		/// </summary>
		private IBreakpoint m_bpPendingBreakpoint = null;

		/// <summary>
		/// Call expressions place the breakpoint through SetCallBreakpoint and other expressions
		/// through the adapter. Either way it stays pending until an instruction is appended.
		/// </summary>
		public void DefineBreakpoint(IExprement expr) {
			if (expr is ICallExpression2)
				m_bpPendingBreakpoint = (expr as ICallExpression2).SetCallBreakpoint(0, 0);
			else
				m_bpPendingBreakpoint = Adapter.SetBreakpoint(expr, 0, 0);
		}
		#endregion

		#region Method: AppendEntry

		/// <summary>
		/// Only instruction entries update this. Comments, string data and constant tables between
		/// two instructions therefore do not hide a breakpoint on the earlier one.
		/// </summary>
		private IxPICCompiledCodeEntry m_cceLastAppended = null;

		/// <summary>
		/// Every entry goes through here. It inserts a separating NOP when needed, moves a pending
		/// breakpoint onto the first instruction entry, then adds the entry to m_code.
		/// </summary>
		private void AppendEntry(IxPICCompiledCodeEntry cceNew) {
			bool bIsInstr = cceNew.IsInstruction();

			bool bInsertNOP = false;
			// Parsed as (breakpoint pending and new entry is an instruction) or (new entry is a
			// branch). In either case, when it follows an instruction that already carries a
			// breakpoint, a NOP is placed between them.
			if (m_cceLastAppended != null && m_cceLastAppended.Breakpoint != null) {
				if (m_bpPendingBreakpoint != null && bIsInstr != false || cceNew.IsBranch())
					bInsertNOP = true;
			}

			// The NOP goes straight to m_code, bypassing this method, so it neither takes the
			// pending breakpoint nor becomes m_cceLastAppended.
			if (bInsertNOP)
				m_code.AppendEntry(new InstructionEntry(uiNOP));

			// Non-instruction entries leave the breakpoint pending for the next instruction.
			if (m_bpPendingBreakpoint != null) {
				if (bIsInstr) { // attach the breakpoint to an instruction
					cceNew.Breakpoint = m_bpPendingBreakpoint;
					m_bpPendingBreakpoint = null;
				}
			}

			m_code.AppendEntry(cceNew);

			if (bIsInstr)
				m_cceLastAppended = cceNew;
		}
		#endregion

		#region Method: AppendComment
		
		/// <summary>
		/// Goes through AppendEntry like an instruction, but as a non-instruction it does not take
		/// a pending breakpoint.
		/// </summary>
		public void AppendComment(string stComment) {
			AppendEntry(new StringEntry(StringEntryType.Comment, ";" + stComment));
		}
		#endregion

		#region Method: AppendError

		/// <summary>
		/// The error is written into the code as a semicolon-prefixed entry only when the adapter
		/// does not accept it.
		/// </summary>
		public void AppendError(string stError) {
			// AddError bevorzugen (IErrorEntry)
			if (!Adapter.AddError(stError))
				AppendEntry(new StringEntry(StringEntryType.Error, ";" + stError));
		}
		#endregion

		#region Method: Assert

		/// <summary>
		/// Does not throw. A failed check only records an error and returns, so callers continue
		/// and usually return a fallback value right after.
		/// </summary>
		public void Assert(bool bAssert, string stError) {
			if (!bAssert)
				AppendError("Internal Error (xPIC): " + stError);
		}
		#endregion

		#region Method: AllocateRegister

		/// <summary>
		/// 64-bit types get a register pair whose PartnerReg carries the upper 32 bits, as
		/// CodeLoadConstant and CodeLoad fill it. All other types get a single register.
		/// </summary>
		public IRegister AllocateRegister(TypeClass tc) {
			if (Adapter.IsLType(tc))
				return m_RegMan.AllocateRegisterPair(false);
			return m_RegMan.AllocateRegister(RegisterType.Special);
		}
		#endregion

		#region Method: FreeRegister

		public void FreeRegister(IRegister Reg) {
			m_RegMan.FreeRegister(Reg);
		}
		#endregion

		#region Method: CheckRegisterManager

		/// <summary>
		/// Called after a POU to confirm that every allocated register was freed. A leak is
		/// reported as an internal error and yields false.
		/// </summary>
		public bool CheckRegisterManager() {
			if (!m_RegMan.CheckState()) {
				Assert(false, "Register not freed");
				return false;
			}
			return true;
		}
		#endregion

		#region Property: GP/IP/SP/FP/PC

		/// <summary>
		/// Reset in each prolog. The epilog saves and restores R_IP only when this flag was set.
		/// </summary>
		private bool m_bInstancePointerUsed = false;

		/// <summary>
		/// Reading this property has a side effect: it marks R_IP as used for the current POU.
		/// </summary>
		public IRegister InstancePointer {
			get {
				m_bInstancePointerUsed = true;
				return R_IP;
			}
		}

		public IRegister StackPointer {
			get { return R_SP; }
		}

		public IRegister FramePointer {
			get { return R_FP; }
		}
		#endregion

		#region Method: GetGlobalDataPointer

		/// <summary>
		/// This overload without a type is not supported. It reports an internal error and returns
		/// null with nOffset -1.
		/// </summary>
		public IRegister GetGlobalDataPointer(int nAddress, int iArea, out int nOffset) {
			// not supported by this backend
			Assert(false, "Function not implemented");
			nOffset = -1;
			return null;
		}

		// Returns the register (GP) which is suitable to address the data of supplied type at supplied address.
		// If possible the base register will not be modified.
		public IRegister GetGlobalDataPointer(TypeClass tc, int nAddress, int iArea, out int nOffset) {
			// nOffset collects the byte distance between the returned base and the address. The
			// address is first rounded down to a multiple of 4, because CodeLoadRelocatableAddress
			// asserts aligned addresses; for example, 0x106 becomes 0x104 with nOffset 2.
			nOffset = 0;
			Assert(nAddress >= 0, "Invalid address");
			while (nAddress % 4 != 0) {
				nAddress--;
				nOffset++;
			}
			// A negative size marks a string type. Its element size, 2 for WSTRING and 1 for
			// STRING, is the unit the offset field is scaled by.
			int nTypeSize = Adapter.GetTypeSize(tc);
			if (nTypeSize < 0) {
				if (tc == TypeClass.WString)
					nTypeSize = 2;
				else
					nTypeSize = 1; // string
			}
			int nOff = -1;
			// R_GP is reused when it already holds an address of the same area and the distance
			// fits this type's 17-bit offset field. Example: with base 0x1000 and a DINT at
			// 0x1104, the distance 0x104 scales by 4 to 0x41, which fits, so no load is emitted.
			bool bValid = m_gdiGlobalInfo.IsAreaValid(iArea);
			if (bValid) {
				nOff = nAddress - m_gdiGlobalInfo.CurrentLoadedAddress;
				if (FitsInTyped17BitOffset(nOff, nTypeSize)) {
					nOffset += nOff;
					return R_GP;
				}
			}

			// code needs a new constant load by reference
			ConstantTableEntry cte = CodeLoadRelocatableAddress((uint)nAddress, R_GP, iArea, nTypeSize, ref nOffset);
			// Records which address and area R_GP now holds, so later calls can reuse it until a
			// label or a POU call invalidates it.
			m_gdiGlobalInfo.SetCurrent((int)cte.Constant, cte.Area);

			return R_GP;
		}
		#endregion

		#region Method: GeneratePOUProlog

		/// <summary>
		/// The open constant table; loads emitted since the last flush reference entries in it. It
		/// is written into the code either by CheckConstantTable, with a jump around it, or at the
		/// end of the epilog.
		/// </summary>
		private ConstantTable m_ctCurrent = null;
		/// <summary>
		/// A placeholder appended in the prolog. The epilog fills it with one push per saved
		/// register, once the set of used registers is known.
		/// </summary>
		private MultipleInstructionEntry m_mieProlog = null;
		/// <summary>
		/// Scratch list shared by GeneratePOUEpilog and CodeCall; each clears it before use.
		/// </summary>
		ArrayList m_alRegsTemp = new ArrayList();

		/// <summary>
		/// Must be the first emitting call for a POU. It replaces m_code and resets the allocation,
		/// breakpoint, delay-slot, stack-depth and global-base state, then emits the frame setup.
		/// </summary>
		public void GeneratePOUProlog(bool bSystemEntry, int nStackSize, int iArea, ICompiledPOU cpou) {
			m_code = FrontEnd.CreateDefaultCompiledCode() as IRiscCompiledCode2;
			m_RegMan.Reset();

			m_ctCurrent = null;

			m_bInstancePointerUsed = false;
			m_cceLastAppended = null;

			m_bpPendingBreakpoint = null;

			m_regCurrentTarget = null;

			m_nCodegenStack = 0;
			m_nMaxCodegenStack = 0;

			m_gdiGlobalInfo.Invalidate();

			// Saves the caller's FP and sets FP to SP. The epilog pops FP again after freeing the
			// locals.
			CodePush(R_FP);
            CodeMove(R_SP, R_FP);

			// Locals are reserved by lowering SP. A NOP follows, matching the NOPs around
			// CodeFreeStack in the epilog.
			if (nStackSize > 0) {
				CodeAllocateStack(nStackSize);
				AppendInstruction(uiNOP, null);
			}

			// Register saves are inserted here later, after the frame setup and the local
			// allocation.
			m_mieProlog = new MultipleInstructionEntry();
			AppendEntry(m_mieProlog);
		}
		#endregion

		#region Property: GeneratePOUEpilog

		/// <summary>
		/// Completes the POU. It fills the prolog placeholder with pushes, emits the matching pops
		/// in reverse order, frees the locals, restores FP and returns; the remaining constant
		/// table is appended after the return sequence.
		/// </summary>
		public void GeneratePOUEpilog(bool bSystemExit, int nStackSize) {
			// Every register in the manager's list that was ever used in this POU is saved,
			// whether callee or caller saved.
			ArrayList alRegs = m_RegMan.GetRegisterList(RegisterType.Special);
			m_alRegsTemp.Clear();

			// query all saved regs used
			foreach (IRegister Reg in alRegs) {
				if (Reg.EverUsed)
					m_alRegsTemp.Add(Reg);
			}
			if (m_bInstancePointerUsed)
				m_alRegsTemp.Add(R_IP);

			// At system exit R_GP is saved as well. Register 0 counts as callee saved, so with the
			// current table this depends only on bSystemExit.
			if (bSystemExit && IsCalleeSavedRegister(R_GP))
				m_alRegsTemp.Add(R_GP);

			// MakePush is used directly because these words go into the prolog placeholder, not at
			// the end of the code. It still counts the 4 bytes toward the stack depth.
			foreach (IRegister Reg in m_alRegsTemp) {
				uint ui = MakePush(Reg);
				m_mieProlog.Add(new InstructionEntry(ui));
			}

			// Pops run in reverse order, so each register comes back from the slot it was pushed
			// to. Each pop subtracts the 4 bytes its push added.
			for (int i = m_alRegsTemp.Count - 1; i >= 0; i--)
				CodePop(m_alRegsTemp[i] as IRegister);

			if (nStackSize > 0) {
				AppendInstruction(uiNOP, null);
				CodeFreeStack(nStackSize);
				AppendInstruction(uiNOP, null);
			}

			CodePop(R_FP);

			// The return word is built field by field from a base word. It writes R_PC using SP as
			// index register, the counterpart of the R_PC push that CodeCall leaves on the stack.
			// A NOP follows, as after every other write to R_PC.
			uint uiJumpPC = 122880;
			SetOp(ref uiJumpPC, OPCODE.inc); // inc, D
			SetReg(ref uiJumpPC, R_PC, 21); // PC
			SetSConst(ref uiJumpPC, 2 * 4); // 8
			SetMSP(ref uiJumpPC, MSP.d_inc); // D_INC
			SetWReg(ref uiJumpPC, R_SP); // SP
			AppendInstruction(uiJumpPC, R_PC);

			AppendInstruction(uiNOP, null);

			// Placed after the return so that execution does not run into the table's data.
			if (m_ctCurrent != null) {
				AppendEntry(m_ctCurrent);
				m_ctCurrent = null;
			}

			// Every CodePush or MakePush must be matched by a CodePop or by the -4 in CodeCall;
			// otherwise an error is reported here.
			Assert(m_nCodegenStack == 0, "Stack not clear");
            // The POU's peak push depth is reported to the POU object. The adapter's current POU
            // must implement ICompiledPOU5 for this assignment to succeed.
            ICompiledPOU5 cpou = Adapter.CurrentPOU as ICompiledPOU5;
            cpou.CodeGeneratorStackSize = m_nMaxCodegenStack;
		}
		#endregion

		#region Property: GenerateCode

		/// <summary>
		/// Must follow GeneratePOUEpilog. Constant loads are patched before m_code.Generate encodes
		/// the list. Any exception becomes an internal error entry, and the list is still returned.
		/// </summary>
		public ICompiledCode GenerateCode(ICompiledPOU cpou) {
			try {
				ResolveConstantLoads();
                
                m_code.Generate(cpou);
                
            }
			catch (System.Exception e) {
				Assert(false, e.ToString());
			}
			return m_code;
		}
		#endregion
		
		#region Method: ResolveConstantLoads

		/// <summary>
		/// Makes two passes over the final list. The first gives each constant table its byte
		/// offset, the sum of CodeSize over all earlier entries. The second rewrites each constant
		/// load's 17-bit offset field so it reaches its entry; it needs the complete list, because
		/// a table may come after the loads that point into it.
		/// </summary>
		private void ResolveConstantLoads() {
			uint uiCodeOffset = 0;
			foreach (IxPICCompiledCodeEntry cce in m_code.InstructionList) {
				if (cce is ConstantTable) {
					ConstantTable ct = cce as ConstantTable;
					ct.StartAddress = uiCodeOffset;
				}
				uiCodeOffset += cce.CodeSize;
			}

			uiCodeOffset = 0;
			foreach (IxPICCompiledCodeEntry cce in m_code.InstructionList) {
				if (cce is LoadConstantInstructionEntry) {
					LoadConstantInstructionEntry lc = cce as LoadConstantInstructionEntry;

					ConstantTableEntry cte = lc.Constant;
					ConstantTable ct = cte.Table;
					// Byte distance from the load to its constant. Example: a load at offset 40, a
					// table at 100 and an entry at table offset 8 give 68.
					uint ui = ct.StartAddress + cte.TableOffset - uiCodeOffset;

					// MakeLoad scales the distance as a 4-byte access (68 becomes 17) and asserts
					// that it fits. Only its low 17 bits are copied into the existing instruction,
					// so the registers given here do not matter.
					uint uiLoad = MakeLoad(R_PC, (int)ui, R_ZERO, 4, false);
					ui = BitHelper.GetBits(uiLoad, 0, 17);

					uint uiNew = lc.uiInstruction;
					BitHelper.SetBits(ref uiNew, 0, 17, ui);
					lc.uiInstruction = uiNew;
				}

				uiCodeOffset += cce.CodeSize;
			}
		}
		#endregion

		#region Method: CodeJump

		/// <summary>
		/// Branches on a single register. The register is compared with 0, and the jump is taken
		/// when it is nonzero, or when it is zero if bJumpIfFalse is set.
		/// </summary>
		public void CodeJump(IRegister RegCond, string stLabel, bool bJumpIfFalse) {
			CONDITION_FLAG cf = CONDITION_FLAG.ne;
			if (bJumpIfFalse)
				cf = CONDITION_FLAG.e;

			uint ui = MakeCompare(RegCond, 0);
			// The size passed to the constant table check covers both this compare and the branch
			// below.
			AppendInstruction(ui, 8, null); // maximal 8 bytes
			AppendInstruction(new BranchInstruction(cf), null);
			m_code.UseLabel(stLabel);
		}

		public void CodeJump(string stLabel) {
			AppendInstruction(new BranchInstruction(CONDITION_FLAG.always), null);
			m_code.UseLabel(stLabel);
		}

		/// <summary>
		/// Compare-and-branch on two registers. 64-bit, real and string operands return false, so
		/// the caller must code the comparison another way.
		/// </summary>
		public bool CodeJump(Operator op, TypeClass tcOperands, IRegister Reg1, IRegister Reg2, string stLabel) {
			if (Adapter.IsLType(tcOperands) || Adapter.IsReal(tcOperands) || Adapter.IsString(tcOperands))
				return false;

			bool bSigned = Adapter.IsSigned(tcOperands);
			CONDITION_FLAG cf = TranslateCondition(op, bSigned);

			AppendInstruction(MakeCompare(Reg1, Reg2), 8, null);
			AppendInstruction(new BranchInstruction(cf), null);
			m_code.UseLabel(stLabel);

			return true;
		}

		/// <summary>
		/// The immediate form accepts only 0 to 31, because MakeCompare encodes the constant as a
		/// rotate amount below 32; other values return false.
		/// </summary>
		public bool CodeJump(Operator op, TypeClass tcOperands, IRegister Reg, long l, string stLabel) {
			if (Adapter.IsLType(tcOperands) || Adapter.IsReal(tcOperands) || Adapter.IsString(tcOperands))
				return false;
			if (l < 0 || l > 31) // значение n от 0 до 31
				return false; // nothing

			bool bSigned = Adapter.IsSigned(tcOperands);
			CONDITION_FLAG cf = TranslateCondition(op, bSigned);

			AppendInstruction(MakeCompare(Reg, (byte)l), 8, null);
			AppendInstruction(new BranchInstruction(cf), null);
			m_code.UseLabel(stLabel);

			return true;
		}

		/// <summary>
		/// Invalidates the cached R_GP base, because a jump to this label may arrive with R_GP
		/// holding a different address.
		/// </summary>
		public string DefineLabel(string stLabel) {
			m_gdiGlobalInfo.Invalidate();
			return m_code.DefineLabel(stLabel);
		}
		#endregion

		#region Method: CodeCall

		/// <summary>
		/// For external calls, R_PARAM is loaded with SP, and live caller-saved registers are
		/// pushed before the call and popped afterwards. Calls to POUs only drop the cached R_GP
		/// base. Both kinds push R_PC and then move the target address into R_PC.
		/// </summary>
		public void CodeCall(IRegister RegAddress, bool bExternal) {
			IRegister RegTemp = null;
			bool bRestoreParam = false;
			if (bExternal) {
				// The target address is itself in R_PARAM, which is about to receive SP. It is
				// therefore first copied to a temporary, which is freed at the end.
				if (object.ReferenceEquals(RegAddress, R_PARAM)) {
					RegTemp = AllocateRegister(TypeClass.DInt);
					CodeMove(RegAddress, RegTemp);
					CodeMove(R_SP, R_PARAM);
					RegAddress = RegTemp;
				}
				else if (R_PARAM.Usage > 0) {
					IRegister RegSaved = AllocateRegister(TypeClass.DInt);
					CodeMove(R_PARAM, RegSaved);
					CodeMove(R_SP, R_PARAM);
					CodePush(RegSaved);
					FreeRegister(RegSaved);
					bRestoreParam = true;
				}
				else
					CodeMove(R_SP, R_PARAM);


				// Pushes the registers in use that are caller saved, except R_PARAM and the
				// temporary holding the target address.
				ArrayList alRegs = m_RegMan.GetRegisterList(RegisterType.Special); // query all regs
				m_alRegsTemp.Clear();
				foreach (IRegister Reg in alRegs) {
					if (!object.ReferenceEquals(Reg, R_PARAM) // don't use a (maybe an other) ParamRegister as saved reg
						&& !object.ReferenceEquals(Reg, RegTemp)
						&& Reg.Usage > 0 // only regs in use
						&& !IsCalleeSavedRegister(Reg)) // only caller saved regs have to be saved
						m_alRegsTemp.Add(Reg);
				}

				// With the current table FP and GP both count as callee saved, so neither is added
				// here.
				if (!IsCalleeSavedRegister(R_FP))
					m_alRegsTemp.Add(R_FP);

				if (!IsCalleeSavedRegister(R_GP))
					m_alRegsTemp.Add(R_GP);

				foreach (IRegister Reg in m_alRegsTemp)
					CodePush(Reg);
			}
			else // call to POU
				m_gdiGlobalInfo.Invalidate();

			// Pushes the return point, then jumps by writing the target into R_PC; a NOP follows
			// the write.
			CodePush(R_PC);

			CodeMove(RegAddress, R_PC);
			AppendInstruction(uiNOP, null);

			// The pushed R_PC is not popped by this code, so the depth count drops by its 4 bytes
			// here to stay balanced.
			m_nCodegenStack -= 4;

			// Pops run in reverse of the pushes. The saved R_PARAM value was pushed before the
			// others, so it comes back last.
			if (bExternal) {
				for (int i = m_alRegsTemp.Count - 1; i >= 0; i--)
					CodePop(m_alRegsTemp[i] as IRegister);

				if (bRestoreParam)
					CodePop(R_PARAM);
			}

			if (RegTemp != null)
				FreeRegister(RegTemp);
		}
		#endregion

		#region Method: CodeMove

		/// <summary>
		/// Encoded as a three-register mov with R_ZERO as the second source.
		/// </summary>
		public void CodeMove(IRegister RegSource, IRegister RegDest) {
			uint uiMove = MakeRRROp(OPCODE.mov, RegDest, RegSource, R_ZERO);
			AppendInstruction(uiMove, RegDest);
		}

		/// <summary>
		/// The same word with a condition field at bit 4. CodeOperator uses it to overwrite a
		/// preset 1 with zero.
		/// </summary>
		public void CodeMove(CONDITION_FLAG cf, IRegister RegSource, IRegister RegDest) {
			uint uiMove = MakeRRROp(OPCODE.mov, RegDest, RegSource, R_ZERO);
			SetCondition(ref uiMove, cf, 4);
			AppendInstruction(uiMove, RegDest);
		}
		
		/// <summary>
		/// Small immediate move. The value goes into the 15-bit signed constant field, which any
		/// byte fits.
		/// </summary>
		private void CodeMove(byte byValue, IRegister RegDest) {
			uint uiMove = MakeRCROp(OPCODE.mov, RegDest, R_ZERO, byValue);
			AppendInstruction(uiMove, RegDest);
		}
		#endregion
		
		#region Method: CodeIncrement

		/// <summary>
		/// A byte always fits the 15-bit signed immediate, so the add is always emitted.
		/// </summary>
		public void CodeIncrement(IRegister Reg, byte byCount) {
			CodeOperatorConst(Operator.Add, TypeClass.DWord, Reg, byCount, ref Reg, false);
		}
		#endregion

		#region Method: CodeStringCopy
		/// <summary>
		/// Copies a STRING or WSTRING of uiSizeParam bytes with a counted load/store loop, then
		/// stores a zero element in the last position; a zero size emits nothing. Example: a STRING
		/// of size 81 starts the counter at 79 and writes the terminator byte at offset 80; a
		/// WSTRING of 162 writes a 2-byte zero at 160.
		/// </summary>
		public void CodeStringCopy(IRegister RegSrc, IRegister RegDest, uint uiSizeParam, TypeClass tc) {
			if (uiSizeParam == 0)
				return;

			AppendComment("stringcopy");

			TypeClass tcElement = TypeClass.None;
			switch (tc) {
				case TypeClass.String:
					tcElement = TypeClass.Byte;
					break;
				case TypeClass.WString:
					tcElement = TypeClass.Word;
					break;
				default:
					Assert(false, "Type STRING or WSTRING expected");
					return;
			}

			// The loop's back jump is a fixed -12 bytes, so no constant table may be flushed
			// inside the loop. This check is therefore made for the whole sequence before any of
			// it is emitted.
			CheckConstantTable(36);

			IRegister RegTmp = AllocateRegister(TypeClass.DWord);
			IRegister RegTemporary = null;
			bool bOldWorkRegUsed = false;

			// R_WORK is the loop counter. If it holds the source or destination address, that
			// address is first moved to a temporary. If it holds some other live value, that value
			// is pushed here, R_WORK is marked in use, and the value is popped and released after
			// the loop.
			if (object.ReferenceEquals(R_WORK, RegSrc)) {
				RegTemporary = AllocateRegister(TypeClass.DWord);
				CodeMove(R_WORK, RegTemporary);
				RegSrc = RegTemporary;
			}
			else if (object.ReferenceEquals(R_WORK, RegDest)) {
				RegTemporary = AllocateRegister(TypeClass.DWord);
				CodeMove(R_WORK, RegTemporary);
				RegDest = RegTemporary;
			}
			else if (R_WORK.Usage > 0) {
				bOldWorkRegUsed = true;
				R_WORK.Use();
				CodePush(R_WORK);
			}

			// Counter start value. The NOP that follows separates this write to R_WORK from the
			// indexed load that reads it.
			CodeLoadConstant((int)(uiSizeParam - 2), TypeClass.DWord, R_WORK);
			AppendInstruction(uiNOP, null);

			// The indexed load and store use R_WORK as the index register; MakeLoad and MakeStore
			// accept an index only when it is numbered 0 to 7.
			uint ui = MakeLoad(RegSrc, R_WORK, RegTmp, MSP.d_index);
			AppendInstruction(ui, null);

			ui = MakeStore(RegTmp, RegDest, R_WORK, MSP.d_index);
			AppendInstruction(ui, null);

			// The -12 byte distance spans three 4-byte words, so it relies on the load and the
			// store directly preceding this instruction. MakeJumpDec also requires a counter
			// numbered 0 to 3.
			ui = MakeJumpDec(-12, R_WORK);
			AppendInstruction(ui, null);

			// Terminator: R_ZERO is stored as one element at byte offset uiSizeParam minus the
			// element size.
			CodeStore(tcElement, RegDest, null, (int)uiSizeParam - Adapter.GetTypeSize(tcElement), R_ZERO, -1);

			if (bOldWorkRegUsed) {
				CodePop(R_WORK);
				R_WORK.Free();
			}

			FreeRegister(RegTmp);
			if (RegTemporary != null)
				FreeRegister(RegTemporary);

			AppendComment("stringcopy end");
		}
		#endregion

		#region Method: CodeMemcopy
		/// <summary>
		/// The same loop as CodeStringCopy, without a terminator. The counter starts at nCount - 1,
		/// and a zero count emits nothing.
		/// </summary>
		public void CodeMemcopy(IRegister RegSrc, IRegister RegDest, uint nCount) {
			if (nCount == 0)
				return;

			AppendComment("memcopy");

			CheckConstantTable(32);

			IRegister RegTmp = AllocateRegister(TypeClass.DWord);
			IRegister RegTemporary = null;
			bool bOldWorkRegUsed = false;

			if (object.ReferenceEquals(R_WORK, RegSrc)) {
				RegTemporary = AllocateRegister(TypeClass.DWord);
				CodeMove(R_WORK, RegTemporary);
				RegSrc = RegTemporary;
			}
			else if (object.ReferenceEquals(R_WORK, RegDest)) {
				RegTemporary = AllocateRegister(TypeClass.DWord);
				CodeMove(R_WORK, RegTemporary);
				RegDest = RegTemporary;
			}
			else if (R_WORK.Usage > 0) {
				bOldWorkRegUsed = true;
				R_WORK.Use();
				CodePush(R_WORK);
			}

			CodeLoadConstant((int)(nCount - 1), TypeClass.DWord, R_WORK);
			AppendInstruction(uiNOP, null);

			uint ui = MakeLoad(RegSrc, R_WORK, RegTmp, MSP.d_index);
			AppendInstruction(ui, null);

			ui = MakeStore(RegTmp, RegDest, R_WORK, MSP.d_index);
			AppendInstruction(ui, null);

			ui = MakeJumpDec(-12, R_WORK);
			AppendInstruction(ui, null);
			
			if (bOldWorkRegUsed) {
				CodePop(R_WORK);
				R_WORK.Free();
			}

			FreeRegister(RegTmp);
			if (RegTemporary != null)
				FreeRegister(RegTemporary);

			AppendComment("memcopy end");
		}
		#endregion

		#region Method: HasDirectAccess

		/// <summary>
		/// No type has direct bit access. Bit operations therefore go through registers, and
		/// CodeMemoryBitAccess only reports an error.
		/// </summary>
		public bool HasDirectAccess(TypeClass tc, Access access) {
			return false;
		}
		#endregion

		#region Method: CodeRegisterBitAccess

		/// <summary>
		/// Reads or changes one bit of a register value. Bits 32 to 63 address the partner register
		/// of a 64-bit pair and are renumbered from 0. For the write forms RegSrc is the condition
		/// value: SetIf sets and ResetIf clears only when it is nonzero, while Set sets the bit on
		/// nonzero and clears it on zero.
		/// </summary>
		public void CodeRegisterBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr) {
			Assert(nBitNr < 64 && nBitNr >= 0, "Bit number > 64");
			if (nBitNr > 31) {
				if (access == Access.Get) {
					Assert(RegSrc.PartnerReg != null, "Register not allocated");
					RegSrc = RegSrc.PartnerReg;
				}
				else {
					Assert(RegDest.PartnerReg != null, "Register not allocated");
					RegDest = RegDest.PartnerReg;
				}
				nBitNr -= 32;
			}

			switch (access) {
				case Access.Get: {
						// Shifting left by 31 - n moves bit n up to bit 31, and the logical right
						// shift by 31 then leaves 0 or 1. Example: for n = 5, shift left 26, then
						// right 31.
						CodeShiftImmediate(RegSrc, RegDest, (uint)(31 - nBitNr), true, true);
						CodeShiftImmediate(RegDest, RegDest, 31, false, true);
						return;
					}
				case Access.ResetIf:
				case Access.SetIf:
				case Access.Set: {
						string stRetLabel = Adapter.MakeUniqueLabel("__SetResetLabel__");
						// Jumps to the label when the condition register is zero.
						CodeJump(RegSrc, stRetLabel, true);

						switch (access) {
							case Access.SetIf: {
									uint ui = 1u << nBitNr;
									// The immediate form returns false when the mask does not fit
									// the 15-bit signed constant. The mask is then built in a
									// register as 1 shifted left by the bit number.
									if (!CodeOperatorConst(Operator.Or, TypeClass.DWord, RegDest, ui, ref RegDest, false)) {
										IRegister RegTmp = AllocateRegister(TypeClass.DWord);
										CodeLoadConstant(1, TypeClass.DWord, RegTmp);
										CodeShiftImmediate(RegTmp, RegTmp, (uint)nBitNr, true, true);
										CodeOperator(Operator.Or, TypeClass.DWord, RegDest, RegTmp, ref RegDest);
										FreeRegister(RegTmp);
									}
									DefineLabel(stRetLabel);
									return;
								}
							case Access.ResetIf: {
									uint ui = ~(1u << nBitNr);
									if (!CodeOperatorConst(Operator.And, TypeClass.DWord, RegDest, ui, ref RegDest, false)) {
										IRegister RegTmp = AllocateRegister(TypeClass.DWord);
										CodeLoadConstant(1, TypeClass.DWord, RegTmp);
										CodeShiftImmediate(RegTmp, RegTmp, (uint)nBitNr, true, true);

										// inv turns the single-bit mask into a mask with only that
										// bit clear.
										uint uiInv = MakeRRROp(OPCODE.inv, RegTmp, RegTmp, R_ZERO);
										AppendInstruction(uiInv, null);

										CodeOperator(Operator.And, TypeClass.DWord, RegDest, RegTmp, ref RegDest);
										FreeRegister(RegTmp);
									}
									DefineLabel(stRetLabel);
									return;
								}
							case Access.Set: {
									uint ui = 1u << nBitNr;

									if (!CodeOperatorConst(Operator.Or, TypeClass.DWord, RegDest, ui, ref RegDest, false)) {
										IRegister RegTmp = AllocateRegister(TypeClass.DWord);
										CodeLoadConstant(1, TypeClass.DWord, RegTmp);
										CodeShiftImmediate(RegTmp, RegTmp, (uint)nBitNr, true, true);
										CodeOperator(Operator.Or, TypeClass.DWord, RegDest, RegTmp, ref RegDest);
										FreeRegister(RegTmp);
									}

									// The nonzero path sets the bit and jumps over the clearing
									// code; the zero path lands at stRetLabel and clears the bit.
									string stAfterLabel = Adapter.MakeUniqueLabel("__SRBackendLabel2__");
									CodeJump(stAfterLabel);
									DefineLabel(stRetLabel);
									ui = ~(1u << nBitNr);
									if (!CodeOperatorConst(Operator.And, TypeClass.DWord, RegDest, ui, ref RegDest, false)) {
										IRegister RegTmp = AllocateRegister(TypeClass.DWord);
										CodeLoadConstant(1, TypeClass.DWord, RegTmp);
										CodeShiftImmediate(RegTmp, RegTmp, (uint)nBitNr, true, true);

										uint uiInv = MakeRRROp(OPCODE.inv, RegTmp, RegTmp, R_ZERO);
										AppendInstruction(uiInv, null);

										CodeOperator(Operator.And, TypeClass.DWord, RegDest, RegTmp, ref RegDest);
										FreeRegister(RegTmp);
									}
									DefineLabel(stAfterLabel);
									return;
								}
						}

						return;
					}
			}
		}
		#endregion

		#region Method: CodeMemoryBitAccess

		public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr) {
			Assert(false, "No direct memory access possible");
		}

		public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr, TypeClass tc) {
			Assert(false, "No direct memory access possible");
		}
		#endregion
		
		#region Method: CodeAllocateStack

		/// <summary>
		/// Lowers SP by nSize, which must be a multiple of 4. The immediate path turns the
		/// subtraction into adding -nSize, so a size that does not fit 15 signed bits reports an
		/// error instead.
		/// </summary>
		public void CodeAllocateStack(int nSize) {
			Assert(nSize % 4 == 0, "Stack not aligned");
			if (!CodeOperatorConst(Operator.Sub, TypeClass.DInt, R_SP, nSize, ref R_SP, false))
				AppendError("Stack size is to big");
		}

		/// <summary>
		/// Releases locals the same way, adding nSize to SP.
		/// </summary>
		public void CodeFreeStack(int nSize) {
			Assert(nSize % 4 == 0, "Stack not aligned");
			if (!CodeOperatorConst(Operator.Add, TypeClass.DInt, R_SP, nSize, ref R_SP, false))
				AppendError("Stack size is to big");
		}
		#endregion

		#region Method: CodeLoadConstant

		/// <summary>
		/// Loads a scalar constant: the low 32 bits go into RegDest and, for 64-bit types, the high
		/// 32 bits into RegDest.PartnerReg. The signed flag for constant table entries is set only
		/// for signed 32-bit types.
		/// </summary>
		public void CodeLoadConstant(Int64 l, TypeClass tc, IRegister RegDest) {
			Assert(Adapter.IsScalar(tc), "Unknown constant type");
			bool bSigned = Adapter.IsSigned(tc) && !Adapter.IsLType(tc);

			UInt64 ul = (UInt64)l;
			CodeLoadConstant((uint)ul, RegDest, bSigned);
			if (Adapter.IsLType(tc)) {
				CodeLoadConstant((uint)(ul >> 32), RegDest.PartnerReg, bSigned);
			}
		}
		#endregion

		#region Method: CodeLoadConstant

		private void CodeLoadConstant(uint uiConstant, IRegister RegDest, bool bSigned)	{
			// Values that fit 19 signed bits take one immediate instruction. Example: 1000 needs
			// no table, while a value like 0x12345678 does.
			if (FitsIn19BitsSigned(uiConstant)) { // mov RegDest, imm19
				uint uiImmedLoad = 0x80100000;
				SetReg(ref uiImmedLoad, RegDest, 25);
				BitHelper.SetBits(ref uiImmedLoad, 0, 19, uiConstant);
				AppendInstruction(uiImmedLoad, RegDest);
				return;
			}
			// A PC-relative load with offset 0 as a placeholder. ResolveConstantLoads writes the
			// real distance once the table positions are known.
			uint uiLoad = MakeLoad(R_PC, 0, RegDest, 4, false);
			LoadConstantInstructionEntry op = new LoadConstantInstructionEntry(uiLoad);
			AppendInstruction(op, 8, RegDest);

			// The constant table is created on demand. It stays open until CheckConstantTable or
			// the epilog writes it out.
			if (m_ctCurrent == null) {
				m_ctCurrent = new ConstantTable(m_code.CurrentOffset);
			}
			ConstantTableEntry cte = m_ctCurrent.Add(uiConstant, -1, bSigned);
			op.Constant = cte;
		}
		#endregion

		#region Method: CodeLoadRelocatableAddress

		/// <summary>
		/// Loads an aligned address of memory area iArea into RegDest through the constant table.
		/// An entry of the same area is reused when the target lies within the typed 17-bit offset
		/// of it, and nOffset is then rebased onto that entry. Example: with entry 0x2000, address
		/// 0x2010 and nOffset 0, the result is nOffset 0x10 and no new entry.
		/// </summary>
		private ConstantTableEntry CodeLoadRelocatableAddress(uint uiAddress, IRegister RegDest, int iArea, int nTypeSize, ref int nOffset) {
			Assert(uiAddress % 4 == 0, "Unaligned address found");
			Assert(iArea >= 0, "Invalid memory area");
			CheckConstantTable(12);

			if (m_ctCurrent != null) {
				List<ConstantTableEntry> lEntries = m_ctCurrent.Entries;
				foreach (ConstantTableEntry cte in lEntries) {
					if (cte.Area >= 0 && cte.Area == iArea) {
						int nOff = nOffset + (int)uiAddress - (int)cte.Constant;
						if (FitsInTyped17BitOffset(nOff, nTypeSize)) {
							nOffset = nOff;
							uint ui = MakeLoad(R_PC, 0, RegDest, 4, false);
							LoadConstantInstructionEntry op = new LoadConstantInstructionEntry(ui);
							AppendInstruction(op, 8, RegDest);
							Assert(m_ctCurrent != null, "Invalid constant reference");
							op.Constant = cte;
							return cte;
						}
					}
				}
			}

			// No entry was close enough, so a new entry holding the address and its area is added.
			uint uiLoad = MakeLoad(R_PC, 0, RegDest, 4, false);
			LoadConstantInstructionEntry op2 = new LoadConstantInstructionEntry(uiLoad);
			AppendInstruction(op2, 8, RegDest);

			if (m_ctCurrent == null) {
				m_ctCurrent = new ConstantTable(m_code.CurrentOffset);
			}
			ConstantTableEntry cte2 = m_ctCurrent.Add(uiAddress, iArea, false);
			op2.Constant = cte2;

			return cte2;
		}
		#endregion

		#region Method: CodeLoadConstant

		/// <summary>
		/// Places the string bytes inline in the code. RegDest is set to PC + 8, then an
		/// unconditional jump skips the data, which directly follows the jump. STRING is encoded
		/// with Encoding.Default; any other type is encoded as UTF-16 (Encoding.Unicode).
		/// </summary>
		public void CodeLoadConstant(string st, TypeClass tc, IRegister RegDest) {
			StringConstantEntry sce = null;
			if (tc == TypeClass.String) {
				sce = new StringConstantEntry(st, Encoding.Default);
			}
			else {
				sce = new StringConstantEntry(st, Encoding.Unicode);
			}

			// The add, the jump and the data must stay adjacent for the PC-relative distances to
			// hold. The check therefore covers all of them before anything is emitted.
			CheckConstantTable(sce.CodeSize + 12);

			CodeOperatorConst(Operator.Add, TypeClass.DWord, R_PC, 8, ref RegDest, false); // add RegDest, PC, 8
			uint uiJump = MakeJump(CONDITION_FLAG.always, (int)sce.CodeSize + 4); // jr <data>
			AppendInstruction(uiJump, null);
			AppendEntry(sce);
		}
		#endregion

		#region Method: CodeLoad

		/// <summary>
		/// Loads a scalar from RegBase + RegIndex * nScale + nOffset. RegIndex is scaled in place,
		/// so the caller's index register changes. A temporary is allocated when the offset exceeds
		/// the field or an index is present, and it is freed at the end.
		/// </summary>
		public void CodeLoad(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale) {
			Assert(Adapter.IsScalar(tc), "Unexpected structured type");
			CodeScaleRegister(RegIndex, nScale);

			IRegister RegTemporary = null;

			int nTypeSize = Adapter.GetTypeSize(tc);
			// Example for DINT: offset 262140 scales to 65535 and fits; 262144 scales to 65536 and
			// needs the temporary.
			if (!FitsInTyped17BitOffset(nOffset, nTypeSize)) { // skip to fit into range
				RegTemporary = AllocateRegister(TypeClass.DInt);
				CodeLoadConstant(nOffset, TypeClass.DInt, RegTemporary); // calc the new offset
				CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegTemporary, ref RegTemporary);
				nOffset = 0;
			}

			if (RegIndex != null) {
				if (RegTemporary != null)
					CodeOperator(Operator.Add, TypeClass.DInt, RegTemporary, RegIndex, ref RegTemporary);
				else {
					RegTemporary = AllocateRegister(TypeClass.DWord);
					CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegIndex, ref RegTemporary);
				}
			}
			if (RegTemporary != null)
				RegBase = RegTemporary;

			// Only signed 1- and 2-byte loads sign-extend; 4-byte values already fill the
			// register.
			bool bSignExtLoad = nTypeSize < 4 && Adapter.IsSigned(tc);
			bool bL = false;
			// 8-byte values load as two 4-byte words: the low word at nOffset into RegDest, and
			// the high word at nOffset + 4 into its partner.
			if (nTypeSize == 8) {
				bL = true;
				nTypeSize = 4;
			}
			// Inserts a NOP when the previous instruction wrote RegBase.
			CheckForDelaySlot(RegBase);

			uint ui = MakeLoad(RegBase, nOffset, RegDest, nTypeSize, bSignExtLoad);
			AppendInstruction(ui, RegDest);

			if (bL) { // 64 bit
				ui = MakeLoad(RegBase, nOffset + 4, RegDest.PartnerReg, nTypeSize, bSignExtLoad);
				AppendInstruction(ui, RegDest.PartnerReg);
			}

			if (RegTemporary != null)
				FreeRegister(RegTemporary);
		}
		#endregion

		#region Method: CodeStore

		/// <summary>
		/// Mirrors CodeLoad for stores, with the same in-place index scaling, offset fallback and
		/// 64-bit split. Stores need no sign extension.
		/// </summary>
		public void CodeStore(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegSrc, int nScale) {
			Assert(Adapter.IsScalar(tc), "Unexpected structured type");
			CodeScaleRegister(RegIndex, nScale);

			IRegister RegTemporary = null;

			int nTypeSize = Adapter.GetTypeSize(tc);
			if (!FitsInTyped17BitOffset(nOffset, nTypeSize)) { // skip to fit into range
				RegTemporary = AllocateRegister(TypeClass.DInt);
				CodeLoadConstant(nOffset, TypeClass.DInt, RegTemporary); // calc the new offset
				CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegTemporary, ref RegTemporary);
				nOffset = 0;
			}

			if (RegIndex != null) {
				if (RegTemporary != null)
					CodeOperator(Operator.Add, TypeClass.DInt, RegTemporary, RegIndex, ref RegTemporary);
				else {
					RegTemporary = AllocateRegister(TypeClass.DWord);
					CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegIndex, ref RegTemporary);
				}
			}
			if (RegTemporary != null)
				RegBase = RegTemporary;

			bool bL = false;
			if (nTypeSize == 8) {
				bL = true;
				nTypeSize = 4;
			}
			CheckForDelaySlot(RegBase);

			uint ui = MakeStore(RegBase, nOffset, RegSrc, nTypeSize);
			AppendInstruction(ui, null);

			if (bL) { // 64 bit
				ui = MakeStore(RegBase, nOffset + 4, RegSrc.PartnerReg, nTypeSize);
				AppendInstruction(ui, null);
			}

			if (RegTemporary != null)
				FreeRegister(RegTemporary);
		}
		#endregion

		#region Method: CodeLoadAddress

		/// <summary>
		/// Computes RegBase + RegIndex * nScale + nOffset into RegDest. With an index, the sum is
		/// written into RegIndex, so the caller's index register is overwritten.
		/// </summary>
		public void CodeLoadAddress(IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale) {
			CodeScaleRegister(RegIndex, nScale);

			if (RegIndex != null) {
				CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegIndex, ref RegIndex);
				RegBase = RegIndex;
			}
			if (nOffset == 0) {
				CodeMove(RegBase, RegDest);
				return;
			}

			// add RegDest,RegBase,nOffset
			if (!CodeOperatorConst(Operator.Add, TypeClass.DInt, RegBase, nOffset, ref RegDest, false)) {
				CodeMove(RegBase, RegDest);
				IRegister RegTemp = AllocateRegister(TypeClass.DInt);
				CodeLoadConstant(nOffset, TypeClass.DInt, RegTemp);
				CodeOperator(Operator.Add, TypeClass.DInt, RegTemp, RegDest, ref RegDest);
				FreeRegister(RegTemp);
			}
		}
		#endregion

		#region Method: CodeOperator
		/// <summary>
		/// Emits a 32-bit integer operation on registers. Real types are refused with an internal
		/// error, because NeedsExternalFunctionCall routes them to routines. 64-bit types go to
		/// CodeOperatorLType, and string comparisons and string MIN/MAX are handed to the front
		/// end.
		/// </summary>
		public void CodeOperator(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest) {
			if (Adapter.IsReal(tc)) {
				Assert(false, "Operator needs external function call");
				return;
			}

			if (Adapter.IsLType(tc)) {
				CodeOperatorLType(op, tc, Reg1, Reg2, ref RegDest);
				return;
			}

			switch (op) {
				//// binäre Operatoren ////

				case Operator.Add: // +				
				case Operator.Add2:
				case Operator.Sub:
				case Operator.Sub2:
				case Operator.Mul:
				case Operator.Mul2:
				case Operator.And:
				case Operator.And2:
				case Operator.Or:
				case Operator.Or2:
				case Operator.Xor:
				case Operator.Xor2: {
						OPCODE opcode = OPCODE.unknown;
						switch (op) {
							case Operator.Add:
							case Operator.Add2:
								opcode = OPCODE.add;
								break;
							case Operator.Sub:
							case Operator.Sub2:
								opcode = OPCODE.sub;
								break;
							case Operator.Mul:
							case Operator.Mul2:
								// Multiplication picks the signed or unsigned opcode according to
								// the operand type.
								if (Adapter.IsSigned(tc))
									opcode = OPCODE.muls;
								else
									opcode = OPCODE.mulu;
								break;
							case Operator.And:
							case Operator.And2: {
									opcode = OPCODE.and;
								}
								break;
							case Operator.Xor:
							case Operator.Xor2: {
									opcode = OPCODE.xor;
								}
								break;
							case Operator.Or:
							case Operator.Or2: {
									opcode = OPCODE.or;
								}
								break;
							default:
								Assert(false, "Unknown operator");
								break;
						}
						uint ui = MakeRRROp(opcode, RegDest, Reg1, Reg2);
						AppendInstruction(ui, RegDest);
						return;
					}
				// Neg is bitwise NOT here. BOOL and BIT flip their lowest bit; other types compute
				// nor(x, x) = ~x and are then sign- or zero-extended to their width.
				case Operator.Neg: {
						if (tc == TypeClass.Bool || tc == TypeClass.Bit) {
							CodeOperatorConst(Operator.Xor, tc, Reg1, 1, ref RegDest, false);
							return;
						}
						else {
							uint ui = MakeRRROp(OPCODE.nor, RegDest, Reg1, Reg1);
							AppendInstruction(ui, RegDest);
						}
						CodeExtendRegister(tc, RegDest);
						return;
					}
				case Operator.Equal:
				case Operator.Equal2:
				case Operator.Unequal:
				case Operator.Unequal2:
				case Operator.Less:
				case Operator.Less2:
				case Operator.LessOrEqual:
				case Operator.LessOrEqual2:
				case Operator.GreaterThan:
				case Operator.GreaterThan2:
				case Operator.GreaterOrEqual:
				case Operator.GreaterOrEqual2: {
						if (Adapter.IsString(tc)) {
							FrontEnd.CodeStringCompare(op, tc, Reg1, Reg2, ref RegDest);
							return;
						}
						// The result is set to 1, then overwritten with zero under the negated
						// condition. Example: signed Less negates to GreaterOrEqual, so RegDest
						// becomes 0 when Reg1 >= Reg2 and stays 1 otherwise.
						bool bSigned = Adapter.IsSigned(tc);
						Operator opNeg = Adapter.NegateCondition(op);
						CONDITION_FLAG cf = TranslateCondition(opNeg, bSigned);

						// This three-instruction sequence must not be split by a constant table.
						CheckConstantTable(24);
						AppendInstruction(MakeCompare(Reg1, Reg2), 16, null);
						CodeMove(1, RegDest);
						CodeMove(cf, R_ZERO, RegDest);
						return;
					}
				// Copies the value, then, when it is nonnegative, skips the following negation
				// with a fixed 8-byte jump; otherwise RegDest becomes 0 - RegDest.
				case Operator.Abs: {
						CheckConstantTable(24);
						CodeMove(Reg1, RegDest);
						AppendInstruction(MakeCompare(Reg1, 0), 16, null);
						AppendInstruction(MakeJump(CONDITION_FLAG.ges, 8), null);
						CodeOperator(Operator.Sub2, tc, R_ZERO, RegDest, ref RegDest);
						return;
					}

				case Operator.Rol: { // ROL 

						int nTypeSize = Adapter.GetTypeSize(tc);
						if (nTypeSize < 4) {
							// Narrow values are first repeated across the whole register by
							// CodeMaskRegister, so a 32-bit rotate produces the narrow rotate in
							// the low bits. The result is then re-extended to the type.
							CodeMaskRegister(Reg1, tc);
						}
						uint ui = MakeRRROp(OPCODE.rol, RegDest, Reg1, Reg2);
						AppendInstruction(ui, RegDest);

						if (Adapter.IsSigned(tc)) {
							CodeSignExtend(RegDest, RegDest, tc);
						}
						else {
							CodeZeroExtend(RegDest, RegDest, tc);
						}
						return;
					}
				// Rotating right by n equals rotating left by 32 - n. The first word has
				// MakeRCROp's layout with the sub opcode, the form CodeOperatorConst uses when the
				// constant comes first, so it computes 32 - Reg2 into Reg2. The caller's
				// shift-count register is overwritten.
				case Operator.Ror: {
						uint ui = 65536;
						SetOp(ref ui, OPCODE.sub); // sub
						SetReg(ref ui, Reg2, 21);
						SetReg(ref ui, Reg2, 17);
						BitHelper.SetBits(ref ui, 0, 15, 32);
						AppendInstruction(ui, Reg2);

						CodeOperator(Operator.Rol, tc, Reg1, Reg2, ref RegDest);
					}
					return;
				case Operator.Shl:
				case Operator.Shr:
					// Right shifts of signed types are arithmetic. After a signed left shift the
					// value is sign-extended again to the type's width.
					bool bSigned2 = Adapter.IsSigned(tc);
					OPCODE opcode2 = OPCODE.unknown;
					if (op == Operator.Shl)
						opcode2 = OPCODE.lsl;
					else if (op == Operator.Shr) {
						if (bSigned2)
							opcode2 = OPCODE.asr;
						else
							opcode2 = OPCODE.lsr;
					}
					else
						Assert(false, "Unknown operator");
					uint ui2 = MakeRRROp(opcode2, RegDest, Reg1, Reg2);
					AppendInstruction(ui2, RegDest);
					if (bSigned2 && op == Operator.Shl) {
						CodeSignExtend(RegDest, RegDest, tc);
					}
					return;
				// Adds Reg2 to the DINT stored at address Reg1. The read-modify-write takes three
				// separate instructions: load, add and store.
				case Operator.XAdd: {
						IRegister RegTemporary = AllocateRegister(TypeClass.DInt);
						CodeLoad(TypeClass.DInt, Reg1, null, 0, RegTemporary, -1);
						CodeOperator(Operator.Add, TypeClass.DInt, RegTemporary, Reg2, ref RegTemporary);
						CodeStore(TypeClass.DInt, Reg1, null, 0, RegTemporary, -1);
						FreeRegister(RegTemporary);
						return;
					}

				case Operator.Minimise:
				case Operator.Maximise: {
						if (Adapter.IsString(tc)) {
							Assert(Reg1 == RegDest, "Wrong destination register");
							FrontEnd.CodeMinMax(op, tc, Reg1, Reg2);
							return;
						}

						// Signed and unsigned types use separate min and max opcodes.
						bool bSigned = Adapter.IsSigned(tc);
						OPCODE opcode = OPCODE.unknown;
						if (op == Operator.Minimise) {
							if (bSigned)
								opcode = OPCODE.mins;
							else
								opcode = OPCODE.minu;
						}
						else if (op == Operator.Maximise) {
							if (bSigned)
								opcode = OPCODE.maxs;
							else
								opcode = OPCODE.maxu;
						}
						else
							Assert(false, "Unknown operator");
						uint ui = MakeRRROp(opcode, RegDest, Reg1, Reg2);
						AppendInstruction(ui, RegDest);
					}
					break;
				case Operator.TestAndSet:
					AppendError("TestAndSet not supported");
					return;
				default:
					Assert(false, "Operator not defined");
					break;
			}
		}

		/// <summary>
		/// 64-bit operations on register pairs, with PartnerReg holding the upper 32 bits. ADD and
		/// SUB handle the low words first, then the high words with the carry opcodes addc and
		/// subc. NOT and the bitwise operators apply the 32-bit form to each half, and comparisons
		/// go to the front end.
		/// </summary>
		private void CodeOperatorLType(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest) {
			Assert(Adapter.IsLType(tc) && !Adapter.IsReal(tc), "LOperator not defined for type");
			switch (op) {
				case Operator.Add:
				case Operator.Add2: {
						uint ui;
						ui = 0x18000; // add RegDest RegSrc1 RegSrc2
						SetReg(ref ui, RegDest, 21);
						SetReg(ref ui, Reg1, 0);
						SetReg(ref ui, Reg2, 17);
						SetOp(ref ui, OPCODE.add);
						AppendInstruction(ui, RegDest);

						ui = 0x18000; // addc RegDest RegSrc1 RegSrc2
						SetReg(ref ui, RegDest.PartnerReg, 21);
						SetReg(ref ui, Reg1.PartnerReg, 0);
						SetReg(ref ui, Reg2.PartnerReg, 17);
						SetOp(ref ui, OPCODE.addc);
						AppendInstruction(ui, RegDest.PartnerReg);
						return;
					}

				case Operator.Sub:
				case Operator.Sub2: {
						uint ui;
						ui = 0x18000; // sub RegDest RegSrc1 RegSrc2
						SetReg(ref ui, RegDest, 21);
						SetReg(ref ui, Reg1, 0);
						SetReg(ref ui, Reg2, 17);
						SetOp(ref ui, OPCODE.sub);
						AppendInstruction(ui, RegDest);

						ui = 0x18000; // subc RegDest RegSrc1 RegSrc2
						SetReg(ref ui, RegDest.PartnerReg, 21);
						SetReg(ref ui, Reg1.PartnerReg, 0);
						SetReg(ref ui, Reg2.PartnerReg, 17);
						SetOp(ref ui, OPCODE.subc);
						AppendInstruction(ui, RegDest.PartnerReg);
						return;
					}
				case Operator.Neg:
					{
						CodeOperator(op, TypeClass.DWord, Reg1, null, ref RegDest);

						IRegister reg = RegDest.PartnerReg;
						CodeOperator(op, TypeClass.DWord, Reg1.PartnerReg, null, ref reg);
						// The partner is written back in case the call replaced the destination
						// register through its ref parameter.
						RegDest.PartnerReg = reg;
						return;
					}
				case Operator.And:
				case Operator.And2:
				case Operator.Xor:
				case Operator.Xor2:
				case Operator.Or:
				case Operator.Or2: {
						CodeOperator(op, TypeClass.DWord, Reg1, Reg2, ref RegDest);

						IRegister reg = RegDest.PartnerReg;
						CodeOperator(op, TypeClass.DWord, Reg1.PartnerReg, Reg2.PartnerReg, ref reg);
						RegDest.PartnerReg = reg;
						return;
					}
				case Operator.Equal:
				case Operator.Equal2:
				case Operator.LessOrEqual:
				case Operator.LessOrEqual2:
				case Operator.Less:
				case Operator.Less2:
				case Operator.GreaterOrEqual:
				case Operator.GreaterOrEqual2:
				case Operator.GreaterThan:
				case Operator.GreaterThan2:
				case Operator.Unequal:
				case Operator.Unequal2: {
						FrontEnd.CodeLIntegerCompare(op, tc, Reg1, Reg2, ref RegDest);
						return;
					}
				default:
					Assert(false, "LOperator not defined for type");
					return;
			}
		}
		#endregion

		#region Method: CodeOperatorConst

		/// <summary>
		/// Tries to code the operation with the constant as an immediate. False means nothing was
		/// emitted and the caller must load the constant into a register. bOp1IsConst marks the
		/// constant as the first operand, which matters for SUB, shifts, rotations and ordered
		/// comparisons.
		/// </summary>
		public bool CodeOperatorConst(Operator op, TypeClass tc, IRegister Reg1, long l, ref IRegister RegDest, bool bOp1IsConst) {
			Assert(Adapter.IsScalar(tc) && !Adapter.IsReal(tc), "Invalid operand type");
			bool bLType = Adapter.IsLType(tc);
			uint uiConstant = (uint)l;
			bool bOpIsSigned = Adapter.IsSigned(tc);

			switch (op) {
				case Operator.Add:
				case Operator.Add2:
				case Operator.Sub:
				case Operator.Sub2:
				case Operator.Mul:
				case Operator.Mul2:
					if (bLType)
						return false;
					// Immediates are 15-bit signed; a constant outside that range returns false.
					if (!FitsIn15BitsSigned(uiConstant))
						return false;
					OPCODE opcode = OPCODE.unknown;
					switch (op) {
						case Operator.Add:
						case Operator.Add2:
							opcode = OPCODE.add;
							break;
						case Operator.Sub:
						case Operator.Sub2:
							// x - c is coded as x + (-c), re-checking the range of -c; for
							// example, x - 5 becomes add x, -5. With the constant first, c - x
							// uses sub.
							if (bOp1IsConst)
								opcode = OPCODE.sub;
							else {
								l = -l;
								uiConstant = (uint)l;
								if (!FitsIn15BitsSigned(uiConstant))
									return false;
								opcode = OPCODE.add;
							}
							break;
						case Operator.Mul:
						case Operator.Mul2:
							if (Adapter.IsSigned(tc))
								opcode = OPCODE.muls;
							else
								opcode = OPCODE.mulu;
							break;
						default:
							Assert(false, "Unknown operator");
							break;
					}

					uint uiConstOp = MakeRCROp(opcode, RegDest, Reg1, uiConstant);
					AppendInstruction(uiConstOp, RegDest);
					return true;
				case Operator.And:
				case Operator.And2:
				case Operator.Or:
				case Operator.Or2:
				case Operator.Xor:
				case Operator.Xor2: {
						// Bitwise immediates are used only for unsigned types. For 64-bit types
						// the upper half of the constant must fit as well.
						if (bOpIsSigned)
							return false;
						if (!FitsIn15BitsSigned(uiConstant))
							return false;
						if (bLType && !FitsIn15BitsSigned((uint)(l >> 32)))
							return false;
						OPCODE opc = OPCODE.unknown;
						switch (op) {
							case Operator.And:
							case Operator.And2:
								opc = OPCODE.and;
								break;
							case Operator.Xor:
							case Operator.Xor2:
								opc = OPCODE.xor;
								break;
							case Operator.Or:
							case Operator.Or2:
								opc = OPCODE.or;
								break;
							default:
								Assert(false, "Unknown operator");
								break;
						}

						uint uiConstOpBits = MakeRCROp(opc, RegDest, Reg1, uiConstant);
						AppendInstruction(uiConstOpBits, RegDest);
						// For a 64-bit operand the high word is combined with the upper 32 bits
						// of the constant.
						if (bLType) {
							IRegister RegDestTmp2 = RegDest.PartnerReg;
							CodeOperatorConst(op, TypeClass.DWord, Reg1.PartnerReg, l >> 32, ref RegDestTmp2, false);
						}

						return true;
					}
				case Operator.Equal:
				case Operator.Equal2:
				case Operator.Unequal:
				case Operator.Unequal2:
				case Operator.LessOrEqual:
				case Operator.LessOrEqual2:
				case Operator.Less:
				case Operator.Less2:
				case Operator.GreaterOrEqual:
				case Operator.GreaterOrEqual2:
				case Operator.GreaterThan:
				case Operator.GreaterThan2: {
						// With the constant first, only = and <> are symmetric, so ordered
						// comparisons return false. For the others the constant must be 0 to 31,
						// the range MakeCompare can encode.
						if (bOp1IsConst && op != Operator.Equal && op != Operator.Equal2 && op != Operator.Unequal && op != Operator.Unequal2)
							return false;
						if (bLType)
							return false;
						if (l < 0 || l > 31) // value n 0-31
							return false; // nothing

						Operator opNeg = Adapter.NegateCondition(op);
						CONDITION_FLAG cf = TranslateCondition(opNeg, bOpIsSigned);

						AppendInstruction(MakeCompare(Reg1, (byte)l), 12, null);
						CodeMove(1, RegDest);
						CodeMove(cf, R_ZERO, RegDest);
						return true;
					}
				case Operator.Shl:
				case Operator.Shr: {
						if (bLType || bOp1IsConst)
							return false;
						// A shift by 0 becomes a plain move.
						if (l == 0)	{
							CodeMove(Reg1, RegDest);
							return true;
						}
						// Shift amounts are taken modulo 32; for example, 33 shifts by 1.
						uint uiSkip = (uint)(l % 32);
						if (op == Operator.Shl)
							CodeShiftImmediate(Reg1, RegDest, uiSkip, true, true);
						else if (op == Operator.Shr) {
							if (bOpIsSigned)
								CodeShiftImmediate(Reg1, RegDest, uiSkip, false, false);
							else
								CodeShiftImmediate(Reg1, RegDest, uiSkip, false, true);
						}
						else
							Assert(false, "Invalid operator");

						if (bOpIsSigned && op == Operator.Shl) {
							CodeSignExtend(RegDest, RegDest, tc);
						}
						return true;
					}
				// Rotate amounts are taken modulo 32, and 0 becomes a move. As in CodeOperator,
				// narrow types are repeated across the register first and re-extended afterwards.
				case Operator.Rol:
				case Operator.Ror: {
						if (bLType || bOp1IsConst)
							return false;
						uint uiSkip = (uint)(l % 32);
						if (uiSkip == 0) {
							CodeMove(Reg1, RegDest);
						}
						else {
							int nTypeSize = Adapter.GetTypeSize(tc);
							if (nTypeSize < 4) {
								CodeMaskRegister(Reg1, tc);
							}
							if (op == Operator.Rol) {
								uint ui = MakeRotateImmediate(Reg1, RegDest, uiSkip, true);
								AppendInstruction(ui, RegDest);
							}
							else if (op == Operator.Ror) {
								uint ui = MakeRotateImmediate(Reg1, RegDest, uiSkip, false);
								AppendInstruction(ui, RegDest);
							}
							else
								Assert(false, "Invalid operator");

							if (Adapter.IsSigned(tc)) {
								CodeSignExtend(RegDest, RegDest, tc);
							}
							else {
								CodeZeroExtend(RegDest, RegDest, tc);
							}
						}
						return true;
					}
			}

			return false;
		}
		#endregion

		#region Method: CodeConvert

		/// <summary>
		/// Converts a register value in place and returns the register holding the result. Equal
		/// types, BOOL/BIT pairs and 64-bit integer pairs need no code, and real types must go
		/// through runtime routines. Implicit 32-bit conversions emit nothing; explicit ones
		/// normalize to 0/1 or re-extend to the target width.
		/// </summary>
		public IRegister CodeConvert(IRegister RegSrc, TypeClass tcFrom, TypeClass tcTo, bool bImplicit) {
			if (tcFrom == tcTo)
				return RegSrc;

			if (tcFrom == TypeClass.Bool && tcTo == TypeClass.Bit)
				return RegSrc;
			if (tcFrom == TypeClass.Bit && tcTo == TypeClass.Bool)
				return RegSrc;

			// keine zusätzliche Register für die Konvertierungen erforderlich bei 64Bit Zahlen
			if (Adapter.IsLInteger(tcFrom) && Adapter.IsLInteger(tcTo))
				return RegSrc;

			Assert(!Adapter.IsReal(tcFrom) && !Adapter.IsReal(tcTo), "Unsupported conversion type"); // Reals -> external functions calls
			Assert(Adapter.IsScalar(tcFrom) && Adapter.IsScalar(tcTo), "Unsupported conversion type");

			// Widening to 64 bits: an unsigned source gets a new, zeroed high register as its
			// partner. Signed sources are refused, matching the any32_to_int64 call that
			// NeedsExternalFunctionCall selects for them.
			if (Adapter.IsLType(tcTo)) {
				if (Adapter.IsSigned(tcFrom)) { // vorzeichenbehaftet
					Assert(false, "Conversion must be done external");
					return RegSrc;
				}
				else {
					IRegister RegHighLow = AllocateRegister(TypeClass.DWord);
					RegSrc.PartnerReg = RegHighLow;
					CodeMove(R_ZERO, RegHighLow);
					return RegSrc;
				}
			}

			// Narrowing from 64 bits: for BOOL or BIT both halves are ORed first, so a set bit in
			// either half counts. The low word is then converted as DINT or DWORD, and the high
			// register is freed.
			if (Adapter.IsLType(tcFrom)) {
				switch (tcTo) {
					case TypeClass.Bool:
					case TypeClass.Bit: {
							CodeOperator(Operator.Or, TypeClass.DWord, RegSrc, RegSrc.PartnerReg, ref RegSrc);
							break;
						}
				}

				if (Adapter.IsSigned(tcFrom))
					CodeConvert(RegSrc, TypeClass.DInt, tcTo, bImplicit);
				else
					CodeConvert(RegSrc, TypeClass.DWord, tcTo, bImplicit);

				FreeRegister(RegSrc.PartnerReg); // after garantee that it was not nessesaray to move retreive it
				RegSrc.PartnerReg = null;
				return RegSrc;
			}

			// Implicit conversions between 32-bit types keep the bits as they are.
			if (bImplicit)
				return RegSrc;

			// no type check done so long, because it is not supported anyway and it is an explicit conversion
			switch (tcTo) {
				case TypeClass.Bool:
				case TypeClass.Bit: {
						switch (tcFrom) {
							case TypeClass.Byte:
							case TypeClass.Word:
							case TypeClass.DWord:
							case TypeClass.SInt:
							case TypeClass.Int:
							case TypeClass.DInt:
							case TypeClass.USInt:
							case TypeClass.UInt:
							case TypeClass.UDInt:
							case TypeClass.Time:
							case TypeClass.Date:
							case TypeClass.DateAndTime:
							case TypeClass.TimeOfDay:
							case TypeClass.Reference:
							case TypeClass.Enum: {
									// Turns any nonzero value into 1 and zero into 0.
									bool bCoded = CodeOperatorConst(Operator.Unequal, TypeClass.DWord, RegSrc, 0, ref RegSrc, false);
									Assert(bCoded, "");
									return RegSrc;
								}
							default:
								Assert(false, "Unsupported conversion!");
								break;
						}
						break;
					}
				case TypeClass.Byte:
				case TypeClass.Word:
				case TypeClass.DWord:
				case TypeClass.SInt:
				case TypeClass.Int:
				case TypeClass.DInt:
				case TypeClass.USInt:
				case TypeClass.UInt:
				case TypeClass.UDInt:
				case TypeClass.Time:
				case TypeClass.Date:
				case TypeClass.DateAndTime:
				case TypeClass.TimeOfDay:
				case TypeClass.Reference:
				case TypeClass.Enum: {
						switch (tcFrom) {
							case TypeClass.Bool:
							case TypeClass.Bit: {
									bool bCoded = CodeOperatorConst(Operator.Unequal, TypeClass.DWord, RegSrc, 0, ref RegSrc, false);
									Assert(bCoded, "");
									return RegSrc;
								}
							case TypeClass.Byte:
							case TypeClass.Word:
							case TypeClass.DWord:
							case TypeClass.SInt:
							case TypeClass.Int:
							case TypeClass.DInt:
							case TypeClass.USInt:
							case TypeClass.UInt:
							case TypeClass.UDInt:
							case TypeClass.Time:
							case TypeClass.Date:
							case TypeClass.DateAndTime:
							case TypeClass.TimeOfDay:
							case TypeClass.Reference:
							case TypeClass.Enum: {
									// Example of widening SINT to UINT: 0xFF is sign-extended to
									// 0xFFFFFFFF, then zero-extended from 16 bits to 0x0000FFFF.
									// Example of narrowing DINT 300 (0x12C) to SINT: sign
									// extension from 8 bits keeps 0x2C, which is 44.
									int nSourceSize = Adapter.GetTypeSize(tcFrom);
									int nDestSize = Adapter.GetTypeSize(tcTo);
									bool bSourceSigned = Adapter.IsSigned(tcFrom);
									bool bDestSigned = Adapter.IsSigned(tcTo);
									if (nSourceSize < nDestSize) {
										if (bSourceSigned) {
											CodeSignExtend(RegSrc, RegSrc, tcFrom);
											if (!bDestSigned)
												CodeZeroExtend(RegSrc, RegSrc, tcTo);
										}
										else
											CodeZeroExtend(RegSrc, RegSrc, tcFrom);
									}
									else {
										if (bDestSigned)
											CodeSignExtend(RegSrc, RegSrc, tcTo);
										else
											CodeZeroExtend(RegSrc, RegSrc, tcTo);
									}
									break;
								}
							default:
								Assert(false, "Unsupported conversion!");
								break;
						}
						break;
					}
				default:
					Assert(false, "Unsupported conversion");
					break;
			}

			return RegSrc;
		}
		#endregion

		#region Method: JumpTable

		/// <summary>
		/// 64-bit selectors get no jump table; null is returned.
		/// </summary>
		public IRiscJumpTable CreateJumpTable(TypeClass tc, long lStart, long lEnd) {
			if (Adapter.IsLType(tc))
				return null;
			return new JumpTable(tc, lStart, lEnd);
		}

		/// <summary>
		/// Emits a bounds check, then the table inline behind a jump, and finally an indexed load
		/// of the entry and a write to R_PC. Each loaded entry is added to the table's own address,
		/// so entries hold distances relative to the table.
		/// </summary>
		public void CodeJumpTable(IRegister RegSwitch, IRiscJumpTable jtParam) {
			JumpTable jt = jtParam as JumpTable;
			TypeClass tc = jt.TypeClass;
			if (Adapter.IsLType(tc)) {
				Assert(false, "Invalid jump table"); // see CreateJumpTable
				return;
			}
			string stLabel = m_adapter.MakeUniqueLabel("END_JT");
			IRegister RegOffset = RegSwitch;

			// Rebases the selector to start at 0, with an immediate when possible, otherwise
			// through a loaded constant.
			if (jt.Start != 0) {
				RegOffset = AllocateRegister(tc);
				if (!CodeOperatorConst(Operator.Sub, tc, RegSwitch, jt.Start, ref RegOffset, false)) {
					CodeLoadConstant(jt.Start, tc, RegOffset);
					CodeOperator(Operator.Sub, tc, RegSwitch, RegOffset, ref RegOffset);
				}
			}

			IRegister RegDisp = AllocateRegister(TypeClass.DWord);
			CodeLoadConstant(jt.Length - 1, TypeClass.DWord, RegDisp);
			// The unsigned comparison also catches values below Start, since their negative offset
			// becomes a large unsigned number. Example: with Start 10, length 5 and selector 8,
			// the offset 0xFFFFFFFE is greater than 4, so the code jumps to END_JT.
			CodeJump(Operator.GreaterThan, TypeClass.DWord, RegOffset, RegDisp, stLabel);

			CheckConstantTable(jt.CodeSize + 16);

			// RegDisp is reused here: after the bounds check it receives PC + 8, the address of
			// the table that follows the jump. The check size above keeps these entries adjacent.
			CodeOperatorConst(Operator.Add, TypeClass.DWord, R_PC, 8, ref RegDisp, false); // add RegDisp, PC, 8
			
			AppendInstruction(MakeJump(CONDITION_FLAG.always, (int)jt.CodeSize + 4), null);
			AppendEntry(jt); // jump table
			jt.UseLabels(m_code);

			// The offset times 4 selects the 4-byte entry, and that entry's value plus RegDisp is
			// the jump target.
			IRegister RegAddress = AllocateRegister(TypeClass.DWord);
			CodeShiftImmediate(RegOffset, RegAddress, 2, true, true);
			CodeOperator(Operator.Add, TypeClass.DWord, RegDisp, RegAddress, ref RegAddress);
			CodeLoad(TypeClass.DWord, RegAddress, null, 0, RegAddress, -1);
			CodeOperator(Operator.Add, TypeClass.DInt, RegDisp, RegAddress, ref RegAddress);
			CodeMove(RegAddress, R_PC);
			AppendInstruction(uiNOP, null); // delay slot for jump

			DefineLabel(stLabel);
			if (object.ReferenceEquals(RegOffset, RegSwitch) == false)
				FreeRegister(RegOffset);
			FreeRegister(RegAddress);
			FreeRegister(RegDisp);
		}
		#endregion

		#region Method: TranslateCondition

		/// <summary>
		/// Maps a comparison operator to a branch condition, choosing the signed or unsigned
		/// variant for ordered comparisons. An unknown operator reports an error and yields
		/// 'always'.
		/// </summary>
		private CONDITION_FLAG TranslateCondition(Operator op, bool bSigned) {
			CONDITION_FLAG cf = CONDITION_FLAG.always;
			switch (op) {
				case Operator.Equal:
				case Operator.Equal2:
					cf = CONDITION_FLAG.e;
					break;
				case Operator.Unequal:
				case Operator.Unequal2:
					cf = CONDITION_FLAG.ne;
					break;
				case Operator.GreaterThan:
				case Operator.GreaterThan2:
					if (bSigned)
						cf = CONDITION_FLAG.gs;
					else
						cf = CONDITION_FLAG.gu;
					break;
				case Operator.GreaterOrEqual:
				case Operator.GreaterOrEqual2:
					if (bSigned)
						cf = CONDITION_FLAG.ges;
					else
						cf = CONDITION_FLAG.geu;
					break;
				case Operator.Less:
				case Operator.Less2:
					if (bSigned)
						cf = CONDITION_FLAG.ls;
					else
						cf = CONDITION_FLAG.lu;
					break;
				case Operator.LessOrEqual:
				case Operator.LessOrEqual2:
					if (bSigned)
						cf = CONDITION_FLAG.les;
					else
						cf = CONDITION_FLAG.leu;
					break;
				default:
					Assert(false, "Unknown operator");
					break;
			}
			return cf;
		}
		#endregion

		#region Method: CodeScaleRegister

		/// <summary>
		/// Multiplies the index register by 2, 4 or 8 with a left shift of 1, 2 or 3, modifying it
		/// in place. Scales of 1 or less leave it unchanged.
		/// </summary>
		private void CodeScaleRegister(IRegister RegIndex, int nScale) {
			if (nScale > 1) {
				Assert(RegIndex != null, "No index register");
				int nSkip = 0;
				switch (nScale) {
					case 2:
						nSkip = 1;
						break;
					case 4:
						nSkip = 2;
						break;
					case 8:
						nSkip = 3;
						break;
					default:
						Assert(false, "Unknown scale");
						break;
				}

				CodeShiftImmediate(RegIndex, RegIndex, (uint)nSkip, true, true);
			}
		}
		#endregion

		#region Method: CodeSignExtend

		/// <summary>
		/// Sign-extends a type's low bytes by shifting them to the top and back arithmetically; for
		/// example, INT (2 bytes) shifts left and right by 16. Types of 4 bytes or more need
		/// nothing.
		/// </summary>
		public void CodeSignExtend(IRegister RegSrc, IRegister RegDest, TypeClass tc) {
			int nShift = 32 - Adapter.GetTypeSize(tc) * 8;
			if (nShift <= 0)
				return;
			CodeShiftImmediate(RegSrc, RegDest, (uint)nShift, true, true);
			CodeShiftImmediate(RegDest, RegDest, (uint)nShift, false, false);
		}
		#endregion

		#region Method: CodeZeroExtend

		/// <summary>
		/// Same as CodeSignExtend but with a logical right shift, so the upper bits become zero;
		/// for example, BYTE shifts by 24.
		/// </summary>
		private void CodeZeroExtend(IRegister RegSrc, IRegister RegDest, TypeClass tc) {
			int nShift = 32 - Adapter.GetTypeSize(tc) * 8;
			if (nShift <= 0)
				return;
			CodeShiftImmediate(RegSrc, RegDest, (uint)nShift, true, true);
			CodeShiftImmediate(RegDest, RegDest, (uint)nShift, false, true);
		}
		#endregion

		#region Method: CodeShiftImmediate

		/// <summary>
		/// The short constant field holds only 0 to 15, so shifts of 16 to 31 use the _h opcode
		/// with the amount minus 16. Example: a left shift by 20 becomes lsl_h with 4.
		/// </summary>
		private void CodeShiftImmediate(IRegister RegSource, IRegister RegDest, uint uiShift, bool bLeft, bool bLogical) {
			Assert(uiShift < 32, "Invalid shift");
			uint uiShiftOp = 0x18000;
			SetReg(ref uiShiftOp, RegSource, 0);
			SetReg(ref uiShiftOp, RegDest, 21);
			if (bLeft) {
				if (uiShift < 16)
					SetOp(ref uiShiftOp, OPCODE.lsl_l);
				else {
					SetOp(ref uiShiftOp, OPCODE.lsl_h);
					uiShift -= 16;
				}
			}
			else if (bLogical) {
				if (uiShift < 16) {
					SetOp(ref uiShiftOp, OPCODE.lsr_l);
				}
				else {
					SetOp(ref uiShiftOp, OPCODE.lsr_h);
					uiShift -= 16;
				}
			}
			else {
				if (uiShift < 16)
					SetOp(ref uiShiftOp, OPCODE.asr_l);
				else {
					SetOp(ref uiShiftOp, OPCODE.asr_h);
					uiShift -= 16;
				}
			}
			SetSConst(ref uiShiftOp, uiShift);
			AppendInstruction(uiShiftOp, RegDest);
		}
		#endregion

		#region Method: MakeRotateImmediate

		/// <summary>
		/// Builds a rotate-left word. Right rotation by n is encoded as left rotation by 32 - n,
		/// and amounts of 16 or more use rol_h with the amount minus 16. Example: rotating right by
		/// 3 becomes rotating left by 29, encoded as rol_h with 13.
		/// </summary>
		private uint MakeRotateImmediate(IRegister RegSource, IRegister RegDest, uint uiRotate, bool bLeft) {
			Assert(uiRotate < 32, "Invalid rotate");
			uint uiRotOp = 0x18000;
			SetReg(ref uiRotOp, RegSource, 0);
			SetReg(ref uiRotOp, RegDest, 21);

			if (!bLeft)
				uiRotate = 32 - uiRotate % 32;

			if (uiRotate < 16) {
				SetOp(ref uiRotOp, OPCODE.rol_l);
			}
			else {
				SetOp(ref uiRotOp, OPCODE.rol_h);
				uiRotate -= 16;
			}
			SetSConst(ref uiRotOp, uiRotate);

			return uiRotOp;
		}
		#endregion

		#region Method: CodeMaskRegister

		/// <summary>
		/// Repeats an 8- or 16-bit value across all 32 bits, so a 32-bit rotate yields the narrow
		/// rotate in the low bits. Example: BYTE 0xAB is zero-extended, ORed with itself shifted by
		/// 8 to give 0xABAB, and the WORD step then gives 0xABABABAB. The register is changed in
		/// place.
		/// </summary>
		private void CodeMaskRegister(IRegister Reg, TypeClass tc) {
			int nTypeSize = Adapter.GetTypeSize(tc) * 8;
			if (nTypeSize == 32)
				return;

			Assert(nTypeSize == 8 || nTypeSize == 16, "Unexpected type");

			CodeZeroExtend(Reg, Reg, tc);

			IRegister RegMask = AllocateRegister(TypeClass.DInt);
			CodeMove(Reg, RegMask);
			CodeShiftImmediate(RegMask, RegMask, (uint)nTypeSize, true, true);
			CodeOperator(Operator.Or, TypeClass.DWord, Reg, RegMask, ref Reg);
			FreeRegister(RegMask);

			if (nTypeSize == 8)
				CodeMaskRegister(Reg, TypeClass.Word);
		}
		#endregion

		#region Method: Push/Pop

		/// <summary>
		/// Push depth in bytes within the current POU, and its peak; the epilog reports the peak to
		/// the POU.
		/// </summary>
		private int m_nCodegenStack = 0;
		private int m_nMaxCodegenStack = 0;

		/// <summary>
		/// Counts 4 bytes, then builds a store with SP pre-decremented. The epilog calls it
		/// directly for the prolog placeholder.
		/// </summary>
		private uint MakePush(IRegister Reg) {
			m_nCodegenStack += 4;
			if (m_nCodegenStack > m_nMaxCodegenStack)
				m_nMaxCodegenStack = m_nCodegenStack;
			return MakeStore(Reg, R_ZERO, R_SP, MSP.d_predec);
		}

		/// <summary>
		/// Inserts a NOP first when the previous instruction wrote SP.
		/// </summary>
		private void CodePush(IRegister Reg) {
			CheckForDelaySlot(R_SP);
			AppendInstruction(MakePush(Reg), null);
		}

		// length of input stack functions must don't change, because it will modify the code relocations
		private void CodePop(IRegister Reg) {
			// The pop loads through SP with post-increment and subtracts the 4 bytes counted by
			// the matching push.
			CheckForDelaySlot(R_SP);
			AppendInstruction(MakeLoad(R_ZERO, R_SP, Reg, MSP.d_postinc), Reg);
			m_nCodegenStack -= 4;
		}
		#endregion

		#region Method: MakeStore

		/// <summary>
		/// The register written by the most recently appended instruction, or null.
		/// CheckForDelaySlot inserts a NOP when the next memory access uses it as base register.
		/// </summary>
		private IRegister m_regCurrentTarget = null;

		/// <summary>
		/// Encodes a store with a 17-bit offset field, scaled by the access size, and a 2-bit size
		/// code (2 for word, 1 for halfword, 0 for byte). Example: a 4-byte store at offset 12 puts
		/// 3 in the field.
		/// </summary>
		private uint MakeStore(IRegister RegBase, int nOffset, IRegister RegSource, int nTypeSize) {
			uint ui = 0xA0000000;

			SetReg(ref ui, RegBase, 21); // this is the base register
			SetReg(ref ui, RegSource, 25); // this is data source register
			Assert(FitsInTyped17BitOffset(nOffset, nTypeSize), "Invalid offset");
			uint uiMask = 0;
			if (nTypeSize == 4) {
				nOffset >>= 2;
				uiMask = 2;
			}
			else if (nTypeSize == 2) {
				nOffset >>= 1;
				uiMask = 1;
			}
			else if (nTypeSize == 1) {
				uiMask = 0;
			}
			else {
				Assert(false, "Invalid type size");
			}
			BitHelper.SetBits(ref ui, 18, 2, uiMask);
			BitHelper.SetBits(ref ui, 0, 17, (uint)nOffset);
			return ui;
		}

		/// <summary>
		/// Indexed load. The index register goes into a 3-bit field, so only registers 0 to 7 are
		/// accepted; others yield an error and word 0.
		/// </summary>
		private uint MakeLoad(IRegister RegBase, IRegister RegIndex, IRegister RegDest, MSP msp) {
			// check for allowed register
			if (!IsWorkRegister(RegIndex)) {
				Assert(false, "Workregister expected");
				return 0;
			}
			uint ui = 0x80180000;
			SetReg(ref ui, RegDest, 25);
			SetReg(ref ui, RegBase, 21);
			SetMSP(ref ui, msp);
			SetWReg(ref ui, RegIndex);
			return ui;
		}

		private uint MakeLoad(IRegister RegBase, int nOffset, IRegister RegDest, int nTypeSize, bool bSignExt) {
			uint ui = 0x80000000;

			SetReg(ref ui, RegBase, 21); // base register
			SetReg(ref ui, RegDest, 25); // destination register

			Assert(FitsInTyped17BitOffset(nOffset, nTypeSize), "Invalid offset");
			uint uiMask = 0;
			if (nTypeSize == 4) {
				nOffset >>= 2;
				uiMask = 2;
			}
			else if (nTypeSize == 2) {
				nOffset >>= 1;
				uiMask = 1;
			}
			else if (nTypeSize == 1) {
				uiMask = 0;
			}
			else
				Assert(false, "Invalid type size");
			BitHelper.SetBits(ref ui, 18, 2, uiMask);
			BitHelper.SetBits(ref ui, 0, 17, (uint)nOffset);
			// Bit 17 requests sign extension, and is set only for 1- and 2-byte loads.
			if (bSignExt && nTypeSize < 4)
				BitHelper.SetBit(ref ui, 17, true);
			return ui;
		}

		private uint MakeStore(IRegister RegSrc, IRegister RegBase, IRegister RegIndex, MSP msp) {
			// check for allowed register
			if (!IsWorkRegister(RegIndex)) {
				Assert(false, "Workregister expected");
				return 0;
			}
			uint ui = 0xA0180000;
			SetReg(ref ui, RegSrc, 25);
			SetReg(ref ui, RegBase, 21);
			SetMSP(ref ui, msp);
			SetWReg(ref ui, RegIndex);
			return ui;
		}

		//	Compare: rol R0, Reg1, Reg2
		private uint MakeCompare(IRegister Reg1, IRegister Reg2) {
			// Writes its result to R_ZERO, so no allocated register changes.
			return MakeRRROp(OPCODE.rol, R_ZERO, Reg1, Reg2);
		}

		//	Compare: rol R0, Reg, byConstant
		private uint MakeCompare(IRegister Reg, byte byConstant) {
			// Constants above 31 yield an internal error and word 0.
			if (byConstant > 31) {
				Assert(false, "Invalid short constant");
				return 0;
			}
			return MakeRotateImmediate(Reg, R_ZERO, byConstant, true);
		}

		// add RegDest RegSrc1 RegSrc2
		private uint MakeRRROp(OPCODE op, IRegister RegDest, IRegister RegSrc1, IRegister RegSrc2) {
			// Field positions shared by all three-register words: opcode at bit 25, destination at
			// 21, second source at 17 and first source at 0.
			uint ui = 0x18000;
			SetOp(ref ui, op);
			SetReg(ref ui, RegDest, 21);
			SetReg(ref ui, RegSrc1, 0);
			SetReg(ref ui, RegSrc2, 17);
			return ui;
		}

		/// <summary>
		/// The distance is given in bytes but stored in words: it is shifted right by 2 into a
		/// 24-bit signed field at bit 5, with the condition at bit 0. Example: 8 bytes is stored as
		/// 2. An out-of-range distance reports an error, but the word is still returned.
		/// </summary>
		public uint MakeJump(CONDITION_FLAG cf, int nDistance) {
			nDistance >>= 2;
			if (!BitHelper.FitsInSigned(nDistance, 24))
				AppendError("Jump distance too long");

			uint ui = 0xC0000000;
			SetCondition(ref ui, cf, 0);
			BitHelper.SetBits(ref ui, 5, 24, (uint)nDistance); // how far to jump
			return ui;
		}

		/// <summary>
		/// Decrement-and-jump on a counter register numbered 0 to 3, which is held in a 2-bit
		/// field. Example: -12 bytes is stored as -3.
		/// </summary>
		private uint MakeJumpDec(int nDistance, IRegister Reg) {
            if (Reg.Num > 3)
            {
				Assert(false, "Workregister 0 - 3 expected");
				return 0;
			}
			nDistance >>= 2;
            if (!BitHelper.FitsInSigned(nDistance, 24))
            {
				AppendError("Jump distance too long");
			}
			uint ui = 0xE0000000;
            BitHelper.SetBits(ref ui, 0, 2, Reg.Num);
			BitHelper.SetBits(ref ui, 5, 24, (uint)nDistance);
			return ui;
		}
		#endregion

		#region Method: BL16

		// add RegDest RegSrc 15BitSigned
		private uint MakeRCROp(OPCODE op, IRegister RegDest, IRegister RegSrc, uint uiConstant) {
			Assert(FitsIn15BitsSigned(uiConstant), "Invalid constant");

			// The constant sits in bits 0 to 14, the source at 17 and the destination at 21.
			uint ui = 1 << 16;
			SetOp(ref ui, op);
			SetReg(ref ui, RegDest, 21);
			SetReg(ref ui, RegSrc, 17);
			BitHelper.SetBits(ref ui, 0, 15, uiConstant);
			return ui;
		}
		#endregion

		#region Method: IsWorkRegister

		private bool IsWorkRegister(IRegister Reg) {
			// check for allowed register
			if (Reg.Num >= 0 && Reg.Num <= 7)
				return true;
			return false;
		}
		#endregion

		#region Method: SetOp

		private void SetOp(ref uint uiInstruction, OPCODE op) {
			BitHelper.SetBits(ref uiInstruction, 25, 7, (uint)op);
		}
		#endregion

		#region Method: SetCondition

		private void SetCondition(ref uint uiInstruction, CONDITION_FLAG cf, int nBitPos) {
			BitHelper.SetBits(ref uiInstruction, nBitPos, 5, (uint)cf);
		}
		#endregion

		#region Method: SetReg

		/// <summary>
		/// Register numbers occupy 4 bits, so only numbers 0 to 15 can be encoded.
		/// </summary>
		private void SetReg(ref uint uiInstruction, IRegister reg, int nBitPos) {
			BitHelper.SetBits(ref uiInstruction, nBitPos, 4, reg.Num);
		}
		#endregion

		#region Method: SetImmediate

		/// <summary>
		/// A 4-bit short constant at bit 17; values of 16 and up are reported as errors.
		/// </summary>
		private void SetSConst(ref uint uiInstrution, uint uiSConst) {
			Assert((uiSConst < 16), "Invalid short constant");
			BitHelper.SetBits(ref uiInstrution, 17, 4, uiSConst);
		}
		#endregion

		#region Method: SetMSP

		private void SetMSP(ref uint uiInstruction, MSP msp) {
			BitHelper.SetBits(ref uiInstruction, 9, 4, (uint)msp);
		}
		#endregion

		#region Method: SetWReg

		/// <summary>
		/// A 3-bit index field, so only registers 0 to 7 can be encoded.
		/// </summary>
		private void SetWReg(ref uint uiInstruction, IRegister reg) {
			Assert((reg.Num <= 7), "Invalid register");
			BitHelper.SetBits(ref uiInstruction, 0, 3, reg.Num); // index for addressing
		}
		#endregion

		#region Method: FitsInTyped17BitOffset

		/// <summary>
		/// Checks an offset against the signed 17-bit field after scaling it by the access size.
		/// 8-byte values also need offset + 4 to fit, for the high word. Example: a 4-byte offset
		/// of 262140 scales to 65535 and fits; 262144 does not.
		/// </summary>
		private bool FitsInTyped17BitOffset(int nOffset, int nTypeSize) {
			if (nTypeSize == 4 || nTypeSize == 8) {
				Assert(nOffset % 4 == 0, "Invalid offset");
				if (nTypeSize == 8)
					nOffset += 4;
				nOffset >>= 2;
			}
			else if (nTypeSize == 2) {
				Assert(nOffset % 2 == 0, "Invlaid offset");
				nOffset >>= 1;
			}
			else if (nTypeSize != 1)
				Assert(false, "Invalid type size");
			return BitHelper.FitsInSigned(nOffset, 17);
		}
		#endregion

		#region Method: Fits..Bits..

		private bool FitsIn15BitsSigned(uint uiConstant) {
			return BitHelper.FitsInSigned(uiConstant, 15);
		}

		private bool FitsIn19BitsSigned(uint uiConstant) {
			return BitHelper.FitsInSigned(uiConstant, 19);
		}
		#endregion
		
		#region Method: CheckConstantTable

		// make sure that there is a constant table and no constant will fall from it
		private void CheckConstantTable(uint uiSizeRequired) {
			// Flushes the open table when its start address is at or below the current offset plus
			// the space the caller needs plus 8 bytes. A jump over the table is emitted, the table
			// appended and the label defined behind it. Loads already emitted keep their entry
			// references, which are resolved later.
			if (m_ctCurrent != null && m_ctCurrent.StartAddress <= m_code.CurrentOffset + uiSizeRequired + 2 * 4) {
				// The flush itself appends instructions, which call back into this method; the
				// flag stops that recursion.
				if (m_bInCheckConstantTable) // recursion because string constant load in CodeGenerator
					return; // table constant is written in CodeEnd
				m_bInCheckConstantTable = true;
				try {
					string stSkipConstantTableLabel = Adapter.MakeUniqueLabel("ConstantTable");
					CodeJump(stSkipConstantTableLabel);
					AppendEntry(m_ctCurrent);
					DefineLabel(stSkipConstantTableLabel);
					m_ctCurrent = null;
				}
				finally {
					m_bInCheckConstantTable = false;
				}
			}
		}
		bool m_bInCheckConstantTable = false;
		#endregion

		/// <summary>
		/// Inserts a NOP when the register about to be used as base was written by the previous
		/// instruction, then clears the tracking in either case.
		/// </summary>
		void CheckForDelaySlot(IRegister regIndirect) {
			if (m_regCurrentTarget != null && object.ReferenceEquals(m_regCurrentTarget, regIndirect)) { // register is target
				AppendInstruction(uiNOP, null);
			}
			m_regCurrentTarget = null;
		}

		#region Method: AppendInstruction
		
		/// <summary>
		/// One shared NOP word, used for delay slots, breakpoint separation and padding.
		/// </summary>
		static readonly uint uiNOP = 0xC0000010;

		/// <summary>
		/// All overloads record the register the instruction writes, run the constant table check
		/// with the space needed, then append the entry through AppendEntry.
		/// </summary>
		private void AppendInstruction(BranchInstruction bi, IRegister RegTarget) {
			m_regCurrentTarget = RegTarget;
			CheckConstantTable(4);
			AppendEntry(bi);
		}
				private void AppendInstruction(InstructionEntry ie, uint uiSizeRequired, IRegister RegTarget) {
			m_regCurrentTarget = RegTarget;
			CheckConstantTable(uiSizeRequired);
			AppendEntry(ie);
		}

		private InstructionEntry AppendInstruction(uint uiInstruction, IRegister RegTarget) {
			m_regCurrentTarget = RegTarget;
			CheckConstantTable(4);
			InstructionEntry ie = new InstructionEntry(uiInstruction);
			AppendEntry(ie);
			return ie;
		}

		private InstructionEntry AppendInstruction(uint uiInstruction, uint uiSizeNeeded, IRegister RegTarget) {
			m_regCurrentTarget = RegTarget;
			CheckConstantTable(uiSizeNeeded);
			InstructionEntry ie = new InstructionEntry(uiInstruction);
			AppendEntry(ie);
			return ie;
		}
		#endregion

		#region Method: IsCalleeSavedRegister

		/// <summary>
		/// Registers 2 to 6 are caller saved and must be pushed around external calls; all others
		/// count as callee saved.
		/// </summary>
		private bool IsCalleeSavedRegister(IRegister Reg) {
			switch (Reg.Num) {
				case 2: return false;
				case 3: return false;
				case 4: return false;
				case 5: return false;
				case 6: return false;
				default: return true;
			}
		}
		#endregion

		#region Method: CodeLoadConstant(byte[] bytes)
		/// <summary>
		/// Uses the same inline layout as CodeLoadConstant(string), with the encoded bytes supplied
		/// by the caller; tc is not used.
		/// </summary>
		public void CodeLoadStringByteArray(string st, byte[] bytes, TypeClass tc, IRegister RegDest) {
			StringConstantEntry sce = new StringConstantEntry(st, bytes);

			CheckConstantTable(sce.CodeSize + 12);

			CodeOperatorConst(Operator.Add, TypeClass.DWord, R_PC, 8, ref RegDest, false); // add RegDest, PC, 8
			uint uiJump = MakeJump(CONDITION_FLAG.always, (int)sce.CodeSize + 4); // jr <data>
			AppendInstruction(uiJump, null);
			AppendEntry(sce);
		}
		#endregion

		#region Property: StringConstantAlignment

		public int StringConstantAlignment {
			get { return 4; }
		}
		#endregion
		
		#region Method: GetProperty

		/// <summary>
		/// Only HasConstantTable is reported as supported.
		/// </summary>
		public bool GetProperty(CodegeneratorProperties cgpProperty) {
			if (cgpProperty == CodegeneratorProperties.HasConstantTable)
				return true;
			return false;
		}
		#endregion

		#region Method: GenerateExternalFunctionCall

		/// <summary>
		/// External calls are not generated here; the method reports an error and returns null.
		/// </summary>
		public IRegister GenerateExternalFunctionCall(ICallExpression call, ISignature signToCall, IExpression expCallTarget) {
			Assert(false, "Not implemented");
			return null;
		}
		#endregion

		#region Method: CodeExtendRegister

		/// <summary>
		/// Extends a narrow value to 32 bits according to its type's signedness.
		/// </summary>
		public void CodeExtendRegister(TypeClass tc, IRegister Reg) {
			if (Adapter.IsSigned(tc))
				CodeSignExtend(Reg, Reg, tc);
			else
				CodeZeroExtend(Reg, Reg, tc);
		}
		#endregion

		/// <summary>
		/// Tracks the area and address currently held in R_GP. It is invalidated in the prolog, at
		/// labels and at POU calls, and updated by GetGlobalDataPointer.
		/// </summary>
		GlobalDataInfo m_gdiGlobalInfo = new GlobalDataInfo();
	}
}
