/*
 * Decides which operators the TriCore back end turns into calls to runtime helper functions
 * instead of inline code, choosing between 32-bit and 64-bit real helpers and between signed and
 * unsigned 64-bit integer helpers. The same partial class also sends breakpoints, comments and
 * error entries into the shared m_code list, hands out registers from m_RegMan according to a type
 * class, and exposes the fixed instance, stack and frame pointer registers and the stack settings.
 * The flag bVersionGreaterEqualV3211 switches operand-type checks between the dereferenced type
 * and the declared type. Assert reports errors from the register methods into that same entry
 * list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

#pragma warning disable

namespace PELTELOR.ElreVia.CodeTriCore
{
	public partial class TriCore :
		IRiscBackEnd6,
		ICodeRelocater
	{
		#region IRiscBackEnd Members

		#region Operators not supported in Hardware

		/// <summary>
		/// Returns true and sets stFunctionName only when a helper call is needed; on false,
		/// stFunctionName keeps whatever the caller passed in. tcWithType is reset to None on every
		/// path. The checks run in a fixed order: bitwise operators, then time operators, then the
		/// real branch, then the 64-bit integer branch.
		/// </summary>
		public bool NeedsExternalFunctionCall(IOperatorExpression op, TypeClass tcOperator, ref string stFunctionName, ref TypeClass tcWithType)
		{
			tcWithType = TypeClass.None;

			// And, Or and Xor, including their assign forms, return false here before any type is
			// looked at, so they are generated inline whatever the operand width.
			if(op.Code == Operator.And
				|| op.Code == Operator.AndAssign
				|| op.Code == Operator.Or
				|| op.Code == Operator.OrAssign
				|| op.Code == Operator.Xor
				|| op.Code == Operator.XorAssign)
			{
				return false;
			}

			// The time operators are mapped before any operand is read, so they need no operands.
			// Every operator that gets past this point must have at least one operand, because
			// op.Operands[0] is read unconditionally.
			if(op.Code == Operator.CurTime)
			{
				stFunctionName = CGConstants.get_time;
				return true;
			}
			else if(op.Code == Operator.CurLTime || op.Code == Operator.Ltime)
			{
				stFunctionName = CGConstants.get_ltime;
				return true;
			}

			int iNoOfOperands = op.Operands.Length;
			// A Bool operator type marks a comparison-like operator whose result type says nothing
			// about the width. In that case the two operand types decide the width.
			bool bImplicitOpType = tcOperator == TypeClass.Bool;

			bool bLReal = false;
			// In the newer mode, DeRefType is used so that a reference to an LREAL counts as
			// LREAL. In the older mode, the declared operand type is checked directly.
			if (bVersionGreaterEqualV3211)
			{
				// Example: for a < b with both operands LREAL, tcOperator is Bool and there are
				// two operands, and operand 0 is LReal, so bLReal is true and the real64 helper
				// names are chosen.
				bLReal = tcOperator == TypeClass.LReal
					|| (op.Operands[0].Type.DeRefType as IType).Class == TypeClass.LReal
					|| (bImplicitOpType
						&& iNoOfOperands == 2
						&& ((op.Operands[0].Type.DeRefType as IType).Class == TypeClass.LReal
							|| (op.Operands[1].Type.DeRefType as IType).Class == TypeClass.LReal));
			}
			else
			{
				bLReal = tcOperator == TypeClass.LReal
					|| (op.Operands[0].Type as IType).Class == TypeClass.LReal
					|| (bImplicitOpType
						&& iNoOfOperands == 2
						&& ((op.Operands[0].Type as IType).Class == TypeClass.LReal
							|| (op.Operands[1].Type as IType).Class == TypeClass.LReal));

			}

			// bReal decides which branch runs. bLReal only picks between the real64 and real32
			// names inside that branch.
			bool bReal = false;
			if (bVersionGreaterEqualV3211)
			{

				bReal = Adapter.IsReal(tcOperator)
					|| Adapter.IsReal((op.Operands[0].Type.DeRefType as IType).Class)
					|| (bImplicitOpType
						&& iNoOfOperands == 2
						&& (Adapter.IsReal((op.Operands[0].Type.DeRefType as IType).Class) || Adapter.IsReal((op.Operands[1].Type.DeRefType as IType).Class)));
			}
			else
			{
				bReal = Adapter.IsReal(tcOperator)
					|| Adapter.IsReal((op.Operands[0].Type as IType).Class)
					|| (bImplicitOpType
						&& iNoOfOperands == 2
						&& (Adapter.IsReal((op.Operands[0].Type as IType).Class) || Adapter.IsReal((op.Operands[1].Type as IType).Class)));
			}

			if (bReal)
			{
				// With an FPU, single-precision arithmetic, comparisons, Abs, Min and Max stay
				// inline. Sin, Truncate, Limit and the other listed operators still fall through
				// to helpers, and LREAL operators always use helpers, even when an FPU is present.
				if (this.FPU && bLReal == false)
				{
					switch (op.Code)
					{
						case Operator.Abs: case Operator.Max: case Operator.Min:
						case Operator.Add: case Operator.Sub: case Operator.Mul: case Operator.Div: case Operator.Less:
						case Operator.Equal: case Operator.NotEqual: case Operator.LessEqual:
						case Operator.Greater: case Operator.GreaterEqual:
						case Operator.AddAssign: case Operator.SubAssign: case Operator.MulAssign: case Operator.DivAssign:
							return false;
						default:
							break;
					}
				}
				
				switch (op.Code)
				{
					case Operator.Truncate:
						stFunctionName = bLReal ? CGConstants.real64_trunc : CGConstants.real32_trunc;
						return true;
					case Operator.Tan:
						stFunctionName = bLReal ? CGConstants.real64_tan : CGConstants.real32_tan;
						return true;
					case Operator.Atan:
						stFunctionName = bLReal ? CGConstants.real64_atan : CGConstants.real32_atan;
						return true;
					case Operator.Asin:
						stFunctionName = bLReal ? CGConstants.real64_asin : CGConstants.real32_asin;
						return true;
					case Operator.Acos:
						stFunctionName = bLReal ? CGConstants.real64_acos : CGConstants.real32_acos;
						return true;
					case Operator.Ln:
						stFunctionName = bLReal ? CGConstants.real64_ln : CGConstants.real32_ln;
						return true;
					case Operator.Log:
						stFunctionName = bLReal ? CGConstants.real64_log : CGConstants.real32_log;
						return true;
					case Operator.Exp:
						stFunctionName = bLReal ? CGConstants.real64_exp : CGConstants.real32_exp;
						return true;
					case Operator.Power:
						stFunctionName = bLReal ? CGConstants.real64_expt : CGConstants.real32_expt;
						return true;
					case Operator.Abs:
						stFunctionName = bLReal ? CGConstants.real64_abs : CGConstants.real32_abs;
						return true;
					case Operator.Sin:
						stFunctionName = bLReal ? CGConstants.real64_sin : CGConstants.real32_sin;
						return true;
					case Operator.Cos:
						stFunctionName = bLReal ? CGConstants.real64_cos : CGConstants.real32_cos;
						return true;
					case Operator.Sqrt:
						stFunctionName = bLReal ? CGConstants.real64_sqrt : CGConstants.real32_sqrt;
						return true;
					case Operator.Sub:
					case Operator.SubAssign:
						stFunctionName = bLReal ? CGConstants.real64_sub : CGConstants.real32_sub;
						return true;
					case Operator.Add:
					case Operator.AddAssign:
						stFunctionName = bLReal ? CGConstants.real64_add : CGConstants.real32_add;
						return true;
					case Operator.Mul:
					case Operator.MulAssign:
						stFunctionName = bLReal ? CGConstants.real64_mul : CGConstants.real32_mul;
						return true;
					case Operator.Div:
					case Operator.DivAssign:
						stFunctionName = bLReal ? CGConstants.real64_div : CGConstants.real32_div;
						return true;
					case Operator.Equal:
						stFunctionName = bLReal ? CGConstants.real64_eq : CGConstants.real32_eq;
						return true;
					case Operator.NotEqual:
						stFunctionName = bLReal ? CGConstants.real64_ne : CGConstants.real32_ne;
						return true;
					case Operator.Less:
						stFunctionName = bLReal ? CGConstants.real64_lt : CGConstants.real32_lt;
						return true;
					case Operator.Min:
						stFunctionName = bLReal ? CGConstants.real64_min : CGConstants.real32_min;
						return true;
					case Operator.Max:
						stFunctionName = bLReal ? CGConstants.real64_max : CGConstants.real32_max;
						return true;
					case Operator.Limit:
						stFunctionName = bLReal ? CGConstants.real64_limit : CGConstants.real32_limit;
						return true;
					case Operator.LessEqual:
						stFunctionName = bLReal ? CGConstants.real64_le : CGConstants.real32_le;
						return true;
					case Operator.Greater:
						stFunctionName = bLReal ? CGConstants.real64_gt : CGConstants.real32_gt;
						return true;
					case Operator.GreaterEqual:
						stFunctionName = bLReal ? CGConstants.real64_ge : CGConstants.real32_ge;
						return true;
					// Real operators without a helper listed here return false and are generated
					// inline.
					default:
						return false;
				}

			}
			else
			{
				// Outside the real branch, only 64-bit integer types (Adapter.IsLType) are mapped
				// to helpers. Narrower integer operators skip to the final return false.
				bool bLWord = false;
				if (bVersionGreaterEqualV3211)
				{
					bLWord = Adapter.IsLType(tcOperator)
						|| Adapter.IsLType((op.Operands[0].Type.DeRefType as IType).Class)
						|| (bImplicitOpType
							&& iNoOfOperands == 2
							&& (Adapter.IsLType((op.Operands[0].Type.DeRefType as IType).Class) || Adapter.IsLType((op.Operands[1].Type.DeRefType as IType).Class)));
				}
				else
				{
					bLWord = Adapter.IsLType(tcOperator)
						|| Adapter.IsLType((op.Operands[0].Type as IType).Class)
						|| (bImplicitOpType
							&& iNoOfOperands == 2
							&& (Adapter.IsLType((op.Operands[0].Type as IType).Class) || Adapter.IsLType((op.Operands[1].Type as IType).Class)));
				}

				if (bLWord)
				{
					// Signedness comes from the operator type. For a binary Bool operator it comes
					// from either operand, and for a unary operator from its only operand.
					// Example: LINT < ULINT has a Bool operator type and operand 0 is signed, so
					// int64_lt is chosen.
					bool bSigned = false;
					if (bVersionGreaterEqualV3211)
					{
						bSigned = Adapter.IsSigned(tcOperator)
							|| (bImplicitOpType
								&& iNoOfOperands == 2
								&& (Adapter.IsSigned((op.Operands[0].Type.DeRefType as IType).Class) || Adapter.IsSigned((op.Operands[1].Type.DeRefType as IType).Class)))
							|| (iNoOfOperands == 1
								&& Adapter.IsSigned((op.Operands[0].Type.DeRefType as IType).Class));
					}
					else
					{
						bSigned = Adapter.IsSigned(tcOperator)
							|| (bImplicitOpType
								&& iNoOfOperands == 2
								&& (Adapter.IsSigned((op.Operands[0].Type as IType).Class) || Adapter.IsSigned((op.Operands[1].Type as IType).Class)))
							|| (iNoOfOperands == 1
								&& Adapter.IsSigned((op.Operands[0].Type as IType).Class));
					}

					switch (op.Code)
					{
						// The Div, Mod, Add, Sub, Mul, Min and Max helpers each come in a signed
						// and an unsigned version, picked by bSigned.
						case Operator.Div: case Operator.DivAssign:
							stFunctionName = bSigned ? CGConstants.int64_div : CGConstants.uint64_div;
							return true;
						case Operator.Mod:
							stFunctionName = bSigned ? CGConstants.int64_mod : CGConstants.uint64_mod;
							return true;
						case Operator.Add: case Operator.AddAssign:
							stFunctionName = bSigned ? CGConstants.int64_add : CGConstants.uint64_add;
							return true;
						case Operator.Sub: case Operator.SubAssign:
							stFunctionName = bSigned ? CGConstants.int64_sub : CGConstants.uint64_sub;
							return true;
						case Operator.Mul: case Operator.MulAssign:
							stFunctionName = bSigned ? CGConstants.int64_mul : CGConstants.uint64_mul;
							return true;
						case Operator.Min:
							stFunctionName = bSigned ? CGConstants.int64_min : CGConstants.uint64_min;
							return true;
						case Operator.Max:
							stFunctionName = bSigned ? CGConstants.int64_max : CGConstants.uint64_max;
							return true;
						case Operator.Xor: case Operator.XorAssign:
							stFunctionName = CGConstants.uint64_xor;
							return true;
						case Operator.And: case Operator.AndAssign:
							stFunctionName = CGConstants.uint64_and;
							return true;
						case Operator.Or: case Operator.OrAssign:
							stFunctionName = CGConstants.uint64_or;
							return true;
						// Bitwise Not does not depend on the sign, so it always uses the unsigned
						// helper.
						case Operator.Not:
							stFunctionName = CGConstants.uint64_not;
							return true;
						case Operator.Equal:
							stFunctionName = bSigned ? CGConstants.int64_eq : CGConstants.uint64_eq;
							return true;
						case Operator.NotEqual:
							stFunctionName = bSigned ? CGConstants.int64_ne : CGConstants.uint64_ne;
							return true;
						case Operator.Less:
							stFunctionName = bSigned ? CGConstants.int64_lt : CGConstants.uint64_lt;
							return true;
						case Operator.LessEqual:
							stFunctionName = bSigned ? CGConstants.int64_le : CGConstants.uint64_le;
							return true;
						case Operator.Greater:
							stFunctionName = bSigned ? CGConstants.int64_gt : CGConstants.uint64_gt;
							return true;
						case Operator.GreaterEqual:
							stFunctionName = bSigned ? CGConstants.int64_ge : CGConstants.uint64_ge;
							return true;
						case Operator.Abs:
							// An unsigned value is already its own absolute value, so no call is
							// needed and the code is generated inline.
							if (!bSigned)
							{
								return false;
							}
							stFunctionName = CGConstants.int64_abs;
							return true;
						// Right shift uses a signed helper for signed operands and an unsigned one
						// otherwise, while left shift and the rotations use unsigned helpers
						// regardless of sign.
						case Operator.Right:
							stFunctionName = bSigned ? CGConstants.int64_shr : CGConstants.uint64_shr;
							return true;
						case Operator.Left:
							stFunctionName = CGConstants.uint64_shl;
							return true;
						case Operator.RotateLeft:
							stFunctionName = CGConstants.uint64_rol;
							return true;
						case Operator.RotateRight:
							stFunctionName = CGConstants.uint64_ror;
							return true;
						case Operator.Limit:
							stFunctionName = bSigned ? CGConstants.int64_limit : CGConstants.uint64_limit;
							return true;
						default:
							break;
					}
				}
			}


			// Reached by any 64-bit integer operator without a case above and by every non-real
			// operator on narrower types.
			return false;
		}

		#endregion

		#region Breakpoints

		public void DefineBreakpoint(IExprement expr)
		{
			// Passed straight to the intermediate code list, so the breakpoint is placed at the
			// current position in the emitted entries.
			m_code.DefineBreakpoint(expr);
		}

		#endregion

		#region Intermediate code

		public void AppendComment(string stComment)
		{
			// The stored text starts with ';' so the entry reads as an assembler comment line.
			m_code.AppendEntry(new StringEntry(StringEntryType.Comment, ";"+stComment));
		}

		#endregion

		#region Error handling

		/// <summary>
		/// Does nothing when bAssert is true. Unresolved-label errors become a user-facing message
		/// when UserErrorMessages reports a conditional or unconditional resolve error, and
		/// otherwise become internal-error text. All other errors go to Adapter.AddError first and
		/// are added to the code list only when that call returns false.
		/// </summary>
		public void Assert(bool bAssert, string stError)
		{
			string stInternalError = "Internal Error (TriCore): ";
			
			if(!bAssert)
			{
				// The error kind is recognised by matching this substring in the message text, so
				// any change to the caller's wording moves the error to the generic path.
				if (stError.Contains("Unable to resolve label"))
				{
					if (UserErrorMessages.IsConditionalResolveError())
					{
						string ss = UserErrorMessages.LoadResolveString();
						m_code.AppendEntry(new StringEntry(StringEntryType.Error, ss));
					}
					else
					{
						if (UserErrorMessages.IsUnconditionalResolveError())
						{
							string ss = UserErrorMessages.LoadResolveString();
							m_code.AppendEntry(new StringEntry(StringEntryType.Error, ss));
						}
						else
						{
							m_code.AppendEntry(new StringEntry(StringEntryType.Error, stInternalError + stError));
						}
					}
				}
				else if (!Adapter.AddError(stInternalError + stError))
				{
					m_code.AppendEntry(new StringEntry(StringEntryType.Error, stInternalError + stError));
				}
			}
		}

		#endregion

		#region Registers

		/// <summary>
		/// 64-bit types get a register pair, types that TypeNeedsAddressRegister accepts get an
		/// address register, and everything else gets a data register.
		/// </summary>
		public IRegister AllocateRegister(TypeClass tc)
		{
			if (Adapter.IsLType(tc))
			{
				return m_RegMan.AllocateRegisterPair(true);
			}
			else if (TypeNeedsAddressRegister(tc))
			{
				return m_RegMan.AllocateRegister(RegisterType.Address);
			}
			else
			{
				// A non-scalar type is reported through Assert, but a data register is still
				// returned.
				Assert(Adapter.IsScalar(tc), "a data register for a non scalar type will be allocated (AllocateRegister)");
				return m_RegMan.AllocateRegister(RegisterType.Data);
			}
		}

		public void FreeRegister(IRegister Reg)
		{
			// A null register is ignored, so callers can free a register that was never allocated
			// without checking first.
			if (!(Reg == null))
			{
				// A register whose Usage is already zero is reported, but it is still passed on to
				// the register manager.
				Assert(Reg.Usage > 0, "an unused register will get freed again (FreeRegister)");
				m_RegMan.FreeRegister(Reg);
			}
		}

		public bool CheckRegisterManager()
		{
			// When the allocation and free counts in m_RegMan disagree, an error entry is added
			// and false is returned.
			if (m_RegMan.CheckState())
				return true;
			Assert(false, "mismatch in register manager between allocating and freeing a register (CheckRegisterManager)");
			return false;
		}

		public IRegister InstancePointer
		{
			get
			{
				// Every read marks the instance pointer as used, even a read made only for
				// comparison.
				m_bInstancePointerUsed=true;
				return R_IP;
			}
		}

		public IRegister StackPointer
		{
			get { return R_SP; }
		}

		public IRegister FramePointer
		{
			get { return R_FP; }
		}

		#endregion

		#region IRiscBackEnd4 Members

		#region Locating and Functions

		public string[] FunctionsToLinkAlways
		{
			get 
			{
				// Only when bVersionGreaterEqualV3500 is set does SysCpuDebugHandler have to be
				// linked. A new array is created on every read.
				if (bVersionGreaterEqualV3500)
				{
					return new string[] { "SysCpuDebugHandler" };
				}
				else
				{
					return new string[] {};
				}
			}
		}

		#endregion

		#region Stack settings

		public int StackDisplacement
		{
			// No offset is added to stack addresses.
			get { return 0; }
		}

		public int ParameterDisplacement
		{
			// No offset is added to parameter addresses.
			get { return 0; }
		}

		public bool MotorolaByteOrder
		{
			// Byte order comes from the back-end options, not from the target type.
			get { return this.Options.MotorolaByteOrder; }
		}
		
		#endregion

		#endregion

		#endregion
	}
}
