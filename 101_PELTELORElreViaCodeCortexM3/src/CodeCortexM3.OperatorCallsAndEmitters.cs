/*
 * Decides which operators must become calls to runtime helper functions, and emits 32-bit
 * instruction encodings for push, pop, register-offset loads and stores, and immediate-offset
 * loads. Each emitter first offers the job to m_16Bit and builds a 32-bit encoding only when that
 * call returns false. Every instruction is appended through AppendInstruction, which first lets a
 * pending constant table be placed at the current offset if the new bytes would reach its start
 * address. RecordCodegenStack keeps a running stack depth and its peak in shared fields.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeCortexM3
{
	#region Main
	public partial class CodeCortexM3 : IRiscBackEnd6
	{
		#region Code generation
		/// <summary>
		/// Returns true and sets stFunctionName when op must be done by a helper call. tcWithType
		/// is reset to VOID and not set again here. The checks run in order: fixed cases first,
		/// then any real type (REAL64 picks the 64-bit helper), then 64-bit LType integers;
		/// anything else returns false. Example: signed 32-bit Div yields int32_div, while an LType
		/// Div breaks out of the first switch and gets int64_div or uint64_div further down.
		/// </summary>
		public bool NeedsExternalFunctionCall(IOperatorExpression op, TypeClass tcOperator, ref string stFunctionName, ref TypeClass tcWithType)
		{
			TypeClass tc;
			int nOps;
			bool bBool, bLInt, bRealTypes, bFloat;
			bool bSigned;
			tcWithType = TypeClass.VOID;
			switch (op.Code)
			{
				case Operator.CalcTaskTime:
					return false;
				case Operator.EQ:
				case Operator.NE:
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				case Operator.Compare_Lt:
				case Operator.Compare_Gt:
				case Operator.Compare_Le:
				case Operator.Compare_Ge:
				case Operator.Compare_Eq:
				case Operator.Compare_Ne:
					// Comparisons take their type from the first operand. Non-real LType compares
					// return false here; other types fall through, and only real ones can reach a
					// helper later.
					tc = (op.Operands[0].Type.DeRefType as IType).Class;
					if (Adapter.IsLType(tc) && !Adapter.IsReal(tc))
						return false;
					break;
				// 32-bit integer Mod always uses a helper, with signedness taken from tcOperator;
				// LType or real Mod continues below.
				case Operator.Mod:
					if (!Adapter.IsLType(tcOperator) && !Adapter.IsReal(tcOperator))
					{
						stFunctionName = CGConstants.uint32_mod;
						if (Adapter.IsSigned(tcOperator))
							stFunctionName = CGConstants.int32_mod;
						return true;
					}
					break;
				case Operator.Div:
				case Operator.Assign_Div:
					if (!Adapter.IsLType(tcOperator) && !Adapter.IsReal(tcOperator))
					{
						stFunctionName = CGConstants.uint32_div;
						if (Adapter.IsSigned(tcOperator))
							stFunctionName = CGConstants.int32_div;
						return true;
					}
					break;
				// Time reads always become helper calls, whatever the types.
				case Operator.GetTIME:
				   stFunctionName = CGConstants.get_time;
					return true;
				case Operator.GetLTIME:
				   stFunctionName = CGConstants.get_ltime;
					return true;
			}

			nOps = op.Operands.Length;
			// bBool is true when REAL64 appears as the operator type or the first operand. When
			// the operator type is UNKNOWN and there are two operands, REAL64 in either operand
			// also counts. It selects the real64_ helpers over the real32_ ones.
			bBool = tcOperator == TypeClass.REAL64 ||
				(op.Operands[0].Type.DeRefType as IType).Class == TypeClass.REAL64 ||
				(tcOperator == TypeClass.UNKNOWN && nOps == 2 &&
				((op.Operands[0].Type.DeRefType as IType).Class == TypeClass.REAL64 ||
				(op.Operands[1].Type.DeRefType as IType).Class == TypeClass.REAL64));
			// Same rule as bBool, but for any real class.
			bRealTypes = Adapter.IsReal(tcOperator) ||
					Adapter.IsReal((op.Operands[0].Type.DeRefType as IType).Class) ||
					(tcOperator == TypeClass.UNKNOWN && nOps == 2 &&
					(Adapter.IsReal((op.Operands[0].Type.DeRefType as IType).Class) ||
					Adapter.IsReal((op.Operands[1].Type.DeRefType as IType).Class)));
			// bFloat takes bFPU's answer for REAL64 when bBool is set, otherwise its answer for
			// REAL32, and stays false for non-real types.
			bFloat = false;
			if (bRealTypes)
				bFloat = bFPU(TypeClass.REAL32);
			if (bBool)
				bFloat = bFPU(TypeClass.REAL64);
			// Once reals are involved the decision ends in this switch. Trunc, Tan, ATan, ASin,
			// ACos, Ln, Log, Exp, Expt, Sin and Cos always call helpers. Arithmetic, comparisons,
			// ABS, Sqrt, Min, Max and Limit call helpers only when bFloat is false. Any other real
			// operator returns false.
			if (bRealTypes)
			{
				switch (op.Code)
				{
					case Operator.Trunc: stFunctionName = bBool ? CGConstants.real64_trunc : CGConstants.real32_trunc; return true;
					case Operator.Tan: stFunctionName = bBool ? CGConstants.real64_tan : CGConstants.real32_tan; return true;
					case Operator.ATan: stFunctionName = bBool ? CGConstants.real64_atan : CGConstants.real32_atan; return true;
					case Operator.ASin: stFunctionName = bBool ? CGConstants.real64_asin : CGConstants.real32_asin; return true;
					case Operator.ACos: stFunctionName = bBool ? CGConstants.real64_acos : CGConstants.real32_acos; return true;
					case Operator.Ln: stFunctionName = bBool ? CGConstants.real64_ln : CGConstants.real32_ln; return true;
					case Operator.Log: stFunctionName = bBool ? CGConstants.real64_log : CGConstants.real32_log; return true;
					case Operator.Exp: stFunctionName = bBool ? CGConstants.real64_exp : CGConstants.real32_exp; return true;
					case Operator.Expt: stFunctionName = bBool ? CGConstants.real64_expt : CGConstants.real32_expt; return true;
					case Operator.ABS: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_abs : CGConstants.real32_abs; return true;
					case Operator.Sin: stFunctionName = bBool ? CGConstants.real64_sin : CGConstants.real32_sin; return true;
					case Operator.Cos: stFunctionName = bBool ? CGConstants.real64_cos : CGConstants.real32_cos; return true;
					case Operator.Sqrt: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_sqrt : CGConstants.real32_sqrt; return true;
					case Operator.Sub:
					case Operator.Assign_Sub: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_sub : CGConstants.real32_sub; return true;
					case Operator.Add:
					case Operator.Assign_Add: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_add : CGConstants.real32_add; return true;
					case Operator.Mul:
					case Operator.Assign_Mul: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_mul : CGConstants.real32_mul; return true;
					case Operator.Div:
					case Operator.Assign_Div: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_div : CGConstants.real32_div; return true;
					case Operator.EQ:
					case Operator.Compare_Eq: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_eq : CGConstants.real32_eq; return true;
					case Operator.NE:
					case Operator.Compare_Ne: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_ne : CGConstants.real32_ne; return true;
					case Operator.LT:
					case Operator.Compare_Lt: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_lt : CGConstants.real32_lt; return true;
					case Operator.LE:
					case Operator.Compare_Le: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_le : CGConstants.real32_le; return true;
					case Operator.GT:
					case Operator.Compare_Gt: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_gt : CGConstants.real32_gt; return true;
					case Operator.GE:
					case Operator.Compare_Ge: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_ge : CGConstants.real32_ge; return true;
					case Operator.Min: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_min : CGConstants.real32_min; return true;
					case Operator.Max: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_max : CGConstants.real32_max; return true;
					case Operator.Limit: if (bFloat == true) return false; stFunctionName = bBool ? CGConstants.real64_limit : CGConstants.real32_limit; return true;
				}
				return false;
			}

			// Mirrors bRealTypes, testing for LType instead of real.
			bLInt = (Adapter.IsLType(tcOperator)) ||
					(Adapter.IsLType((op.Operands[0].Type.DeRefType as IType).Class) ||
					(tcOperator == TypeClass.UNKNOWN && nOps == 2 &&
					(Adapter.IsLType((op.Operands[0].Type.DeRefType as IType).Class) ||
					Adapter.IsLType((op.Operands[1].Type.DeRefType as IType).Class))));
			if (bLInt)
			{
				// Signedness comes from tcOperator. When tcOperator is UNKNOWN with two operands,
				// either signed operand makes it signed; for unary ops the single operand decides.
				// Example: UNKNOWN operator with a signed and an unsigned LType operand selects
				// the int64_ helpers.
				bSigned = (Adapter.IsSigned(tcOperator)) ||
						(tcOperator == TypeClass.UNKNOWN && nOps == 2 &&
						(Adapter.IsSigned((op.Operands[0].Type.DeRefType as IType).Class) ||
						Adapter.IsSigned((op.Operands[1].Type.DeRefType as IType).Class))) ||
						(nOps == 1 && Adapter.IsSigned((op.Operands[0].Type.DeRefType as IType).Class));
				switch (op.Code)
				{
					case Operator.Mod:
						stFunctionName = CGConstants.uint64_mod;
						if (bSigned == true)
							stFunctionName = CGConstants.int64_mod;
						return true;
					case Operator.Min:
						stFunctionName = CGConstants.uint64_min;
						if (bSigned == true)
							stFunctionName = CGConstants.int64_min;
						return true;
					case Operator.Max:
						stFunctionName = CGConstants.uint64_max;
						if (bSigned == true)
							stFunctionName = CGConstants.int64_max;
						return true;
					// Unsigned ABS is the identity, so no helper is requested.
					case Operator.ABS:
						if (bSigned == true)
						{
							stFunctionName = CGConstants.int64_abs;
							return true;
						}
						return false;
					case Operator.SHR:
						if (bSigned == true)
							stFunctionName = CGConstants.int64_shr;
						else
							stFunctionName = CGConstants.uint64_shr;
						return true;
					// SHL, ROL and ROR use one helper each, whatever the signedness.
					case Operator.SHL: stFunctionName = CGConstants.uint64_shl; return true;
					case Operator.ROL: stFunctionName = CGConstants.uint64_rol; return true;
					case Operator.ROR: stFunctionName = CGConstants.uint64_ror; return true;
					case Operator.Limit:
						stFunctionName = CGConstants.uint64_limit;
						if (bSigned == true)
							stFunctionName = CGConstants.int64_limit;
						return true;
					case Operator.Div:
					case Operator.Assign_Div:
						break;
					default:
						return false;
				}
				// Only 64-bit Div and Assign_Div reach this point, through the break above.
				stFunctionName = CGConstants.uint64_div;
				if (bSigned == true)
					stFunctionName = CGConstants.int64_div;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A single register is encoded as one store with R_SP as base register. Two or more use
		/// the register-list form, where each register sets bit reg.Num in the low half, so R_SP
		/// and R_PC are rejected there. Example: registers with Num 4 and 5 set bits 4 and 5,
		/// giving 0xE92D0030.
		/// </summary>
		private uint MakePush(params IRegister[] regs)
		{
			uint uiPush = 0;

			Assert(regs.Length > 0, "Invalid push");
			if (regs.Length < 2)
			{
				uint uiSingle = 0xF8400D04;
				SetRegN(ref uiSingle, R_SP);
				SetRegT(ref uiSingle, regs[0]);
				return uiSingle;
			}

			foreach (IRegister reg in regs)
			{
				Assert((reg != R_SP) && (reg != R_PC), "Invalid register");
				SetBit(ref uiPush, reg.Num, true);
			}
			return 0xE92D0000 | uiPush;
		}

		/// <summary>
		/// Mirrors MakePush. The list form rejects only R_SP, so R_PC may appear in a popped list.
		/// </summary>
		private uint MakePop(params IRegister[] regs)
		{
			uint uiPop;

			Assert(regs.Length > 0, "Invalid push");
			if (regs.Length < 2)
			{
				uiPop = 0xF8500B04;
				SetRegN(ref uiPop, R_SP);
				SetRegT(ref uiPop, regs[0]);
				return uiPop;
			}

			uiPop = 0;
			foreach (IRegister reg in regs)
			{
				Assert(reg != R_SP, "Invalid register");
				SetBit(ref uiPop, reg.Num, true);
			}

			return 0xE8BD0000 | uiPop;
		}

		/// <summary>
		/// Only a single register is pushed; the 16-bit form is tried first.
		/// </summary>
		private void CodePush(IRegister Reg)
		{
			if (m_16Bit.CodePush(Reg))
				return;
			AppendInstruction(MakePush(Reg));
		}

		private void CodePop(IRegister Reg)
		{
			if (m_16Bit.CodePop(Reg))
				return;
			AppendInstruction(MakePop(Reg));
		}

		/// <summary>
		/// nStack may be negative to unwind. Only increases move the peak in m_nMaxCodegenStack.
		/// </summary>
		private void RecordCodegenStack(int nStack)
		{
			m_nCodegenStack += nStack;
			if (m_nCodegenStack > m_nMaxCodegenStack)
				m_nMaxCodegenStack = m_nCodegenStack;
		}

		/// <summary>
		/// A null _constantTableNew means no table is pending. Otherwise, if the next
		/// uiSpaceRequired bytes would reach the table's StartAddress, the table is moved to the
		/// current offset, appended to the code and kept as _constantTableOld. Example: offset
		/// 0x1FC plus 4 equals a start of 0x200, so the table is placed at 0x1FC.
		/// </summary>
		private void CheckConstantTable(uint uiSpaceRequired)
		{
			if (_constantTableNew == null)
				return;
			if (m_code.CurrentOffset + uiSpaceRequired >= _constantTableNew.StartAddress)
			{
				_constantTableNew.StartAddress = m_code.CurrentOffset;
				m_code.AppendEntry(_constantTableNew);
				_constantTableOld = _constantTableNew;
				_constantTableNew = null;
			}
		}

		/// <summary>
		/// 32-bit entries reserve 4 bytes for the constant-table check and 16-bit entries reserve
		/// 2, so the check matches the real size.
		/// </summary>
		private int AppendInstruction(Instruction32 instr)
		{
			CheckConstantTable(4);
			return m_code.AppendEntry(instr);
		}

		/// <summary>
		/// Wraps a raw encoding and returns the created Instruction32 object.
		/// </summary>
		private Instruction32 AppendInstruction(uint uiInstruction)
		{
			CheckConstantTable(4);
			Instruction32 instr = new Instruction32(uiInstruction);
			m_code.AppendEntry(instr);
			return instr;
		}

		public void AppendInstruction(Instruction16 instr)
		{
			CheckConstantTable(2);
			m_code.AppendEntry(instr);
		}

		/// <summary>
		/// Size 0 is treated like 1 and gets byte loads. Signed 1- and 2-byte types use the
		/// sign-extending variants, while 4-byte loads are plain ldr. uiShift scales RegOffset
		/// before it is added to RegBase.
		/// </summary>
		private void CodeLoadRegisterRegister(TypeClass tc, IRegister RegBase, IRegister RegOffset, IRegister RegDest, uint uiShift)
		{
			if (m_16Bit.CodeLoadRegisterRegister(tc, RegBase, RegOffset, RegDest, uiShift))
				return;

			int iSize = Adapter.GetTypeSize(tc);
			bool bSigned = Adapter.IsSigned(tc);
			uint op = 0;

			switch (iSize)
			{
				case 0:
				case 1:
					if (!bSigned)
						op = 0xF8100000;					// ldrb
					else
						op = 0xF9100000;					// ldrsb
					break;

				case 2:
					if (!bSigned)
						op = 0xF8300000;					// ldrh
					else
						op = 0xF9300000;					// ldrsh
					break;

				case 4:
					op = 0xF8500000;						// ldr
					break;

				default:
					Assert(false, "Unknown type size");
					break;
			}

			SetRegN(ref op, RegBase);
			SetRegT(ref op, RegDest);
			SetRegM(ref op, RegOffset);
			SetShift(ref op, uiShift);
			AppendInstruction(op);
		}

		/// <summary>
		/// Stores need no signed variants, because only the low bytes of RegSrc are written.
		/// </summary>
		private void CodeStoreRegisterRegister(TypeClass tc, IRegister RegBase, IRegister RegOffset, IRegister RegSrc, uint uiShift)
		{
			if (m_16Bit.CodeStoreRegisterRegister(tc, RegBase, RegOffset, RegSrc, uiShift))
				return;

			int iSize = Adapter.GetTypeSize(tc);
			uint op = 0;

			switch (iSize)
			{
				case 0:
				case 1:
					op = 0xF8000000;						// strb
					break;

				case 2:
					op = 0xF8200000;						// strh
					break;

				case 4:
					op = 0xF8400000;						// str
					break;

				default:
					Assert(false, "Unknown type size");
					break;
			}

			SetRegN(ref op, RegBase);
			SetRegT(ref op, RegSrc);
			SetRegM(ref op, RegOffset);
			SetShift(ref op, uiShift);
			AppendInstruction(op);
		}

		/// <summary>
		/// The offset form is chosen by range. Offsets that fit FitsInOffset12U use the 12-bit
		/// unsigned form. Offsets that fit FitsInOffset8 must be negative (asserted) and are
		/// encoded by their magnitude. Anything else is loaded into a temporary register and
		/// handled by the register-offset path. Example: nOffset -8 fails the unsigned test, fits 8
		/// bits, and is encoded as 8.
		/// </summary>
		private void CodeLoadImmediate(TypeClass tc, IRegister RegBase, int nOffset, IRegister RegDest)
		{
			if (m_16Bit.CodeLoadImmediate(tc, RegBase, nOffset, RegDest))
				return;

			int iSize = Adapter.GetTypeSize(tc);
			bool bSigned = Adapter.IsSigned(tc);
			uint op = 0;
			IRegister RegOffset;

			if (FitsInOffset12U(nOffset))
			{
				switch (iSize)
				{
					case 0:
					case 1:
						if (!bSigned)
							op = 0xF8900000;					// ldrb
						else
							op = 0xF9900000;					// ldrsb
						break;

					case 2:
						if (!bSigned)
							op = 0xF8B00000;					// ldrh
						else
							op = 0xF9B00000;					// ldrsh
						break;

					case 4:
						op = 0xF8D00000;						// ldr
						break;

					default:
						Assert(false, "Unknown type size");
						break;
				}
				SetRegN(ref op, RegBase);
				SetRegT(ref op, RegDest);
				SetOffset12(ref op, (uint)nOffset);
				AppendInstruction(op);
			}
			else if (FitsInOffset8(nOffset))
			{
				Assert(nOffset < 0, "Invalid Offset");
				switch (iSize)
				{
					case 0:
					case 1:
						if (!bSigned)
							op = 0xF8100C00;					// ldrb
						else
							op = 0xF9100C00;					// ldrsb
						break;

					case 2:
						if (!bSigned)
							op = 0xF8300C00;					// ldrh
						else
							op = 0xF9300C00;					// ldrsh
						break;

					case 4:
						op = 0xF8500C00;						// ldr
						break;

					default:
						Assert(false, "Unknown type size");
						break;
				}
				SetRegN(ref op, RegBase);
				SetRegT(ref op, RegDest);
				SetOffset8(ref op, (uint)System.Math.Abs(nOffset));
				AppendInstruction(op);
			}
			else
			{
				// The temporary INT32 register lives only for this one load and is freed right
				// after it.
				RegOffset = AllocateRegister(TypeClass.INT32);
				CodeLoadConstant(nOffset, TypeClass.INT32, RegOffset);
				CodeLoad(tc, RegBase, RegOffset, 0, RegDest, -1);
				FreeRegister(RegOffset);
			}
		}
		#endregion
	}
	#endregion
}
