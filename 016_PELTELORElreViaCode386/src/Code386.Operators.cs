/*
 * Emits 32-bit x86 code for operator expressions, conversions, literals, indexed operands and bit
 * accesses. Nearly every step runs an operand through AdapterGenerate, which leaves its value in
 * EAX (or in an SSE register recorded in TopOfStack). The code then moves or pushes that value so
 * the next operand can be evaluated. Registers borrowed with UseReg are released with FreeReg
 * before returning. Several choices depend on the bVersionGreaterEqual flags, so behaviour differs
 * by version. Index handling must be bracketed: HandleIndexPreLoad reserves EDI and
 * HandleIndexPostLoad releases it.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using Microsoft.Win32;

namespace PELTELOR.ElreVia.Code386
{
	public partial class Code386 : ICodegenerator4
	{
		#region ICodegenerator implememtation

		/// <summary>Implements ICodegenerator.Generate</summary>
		public bool Generate(IOperatorExpression op, int[] anNestingDepths, ICompiledType type)
		{
			string extCall = "";
			TypeClass extType = TypeClass.UnknownType;
			// This is only a debug check: an operator that needs an external call is expected to
			// be routed elsewhere before reaching this method, and nothing here falls back to such
			// a call.
			DebugAssert(!NeedsExternalFunctionCall(op, op.Type, ref extCall, ref extType), "Operator needs external function call");

			if (op.Code == Operator.Tick)
				return m_cpu.CodeGetLTick();

			TypeClass tcOperand0 = op.Operands[0].Type.Class;
		
			// From this version on, the operand class is taken through DeRefType, so a reference
			// operand is classified by its referenced type.
			if (bVersionGreaterEqualV35000)
				tcOperand0 = op.Operands[0].Type.DeRefType.Class;

			switch (op.Code)
			{
				case Operator.Address:
					AdapterGenerate(op.Operands[0]);
					return true;

				// Operand 0 is an address, kept in EDX. The 32-bit value at that address is loaded
				// into ECX, operand 1 is added to it, and the sum is stored back to the same
				// address.
				case Operator.Dereference:
					AdapterGenerate(op.Operands[0]);
					m_cpu.UseReg(Register.EDX);
					m_cpu.UseReg(Register.ECX);

					m_cpu.CodeMove(Register.EDX, Register.EAX);
					m_cpu.CodeLoadRelative(Register.ECX, Register.EDX, TypeClass.UDint, 0, Register.NONE, 0);

					AdapterGenerate(op.Operands[1]);
					m_cpu.CodeIntOp(Operator.Plus, tcOperand0, Register.ECX, Register.EAX);
					m_cpu.CodeStoreRelative(Register.ECX, Register.EDX, TypeClass.UDint, 0, Register.NONE, 0, false);

					m_cpu.FreeReg(Register.ECX);
					m_cpu.FreeReg(Register.EDX);
					return true;
				
				case Operator.Expression:
				{
					// Operand 0 is a selector left in EAX. Branch i is chosen when the selector
					// equals i-1, and the last branch runs when no earlier compare matches.
					// Example with four operands: selector 0 runs operand 1, selector 1 runs
					// operand 2, and any other value runs operand 3.
					AdapterGenerate(op.Operands[0]);
					string strEndExp = Operator.Expression.ToString() + "_END";
					strEndExp = Adapter.MakeUniqueLabel(strEndExp);
					string strNextExp = Operator.Expression.ToString() + "_NEXT";
					string strSubExp = "";
					TypeClass tcExp = op.Operands[1].Type.Class;
					bool bUsesSSE = UseSSE(tcExp);
					XMMRegister regDest = null;
					if(bUsesSSE)
						regDest = m_SSE2Unit.AllocateRegister();

					int nSubExpFPUEntriesStart = m_cpu.FPUEntries;

					int nParam = op.Operands.Length;
					for(int i = 1; i < nParam; i ++)
					{
						// Defines the "next" label that the previous branch's jne targets. The
						// label name was made unique in the previous iteration.
						if(i > 1)
							m_cpu.DefineLabel(strSubExp);
						if(i < nParam - 1)
						{
							strSubExp = strNextExp + i;
							strSubExp = Adapter.MakeUniqueLabel(strSubExp);
							m_cpu.CodeCompareConst(Register.EAX, i - 1);						
							GenerateJump(Condition.jne, strSubExp, false);
						}
						if(bVersionGreaterEqualV34100)
						{
							// Only one branch runs at run time, so each branch starts from the
							// same FPU entry count rather than stacking on top of the previous
							// branch's entries.
							m_cpu.FPUEntries = nSubExpFPUEntriesStart;
						}
						XMMRegister regSrc = AdapterGenerate(op.Operands[ i ]);
						if(bUsesSSE)
						{
							m_SSE2Unit.CodeMove(regSrc, regDest, tcExp);
							m_SSE2Unit.FreeRegister(regSrc);
						}
						if(i < nParam - 1)
							GenerateJump(strEndExp);
					}
					m_cpu.DefineLabel(strEndExp);
					if(!bVersionGreaterEqualV34100)
						if(m_cpu.IsRealWithFPU(type.Class))
							m_cpu.DecrementFPUEntries(nParam - 2);
					if(m_bSSE2)
						TopOfStack.XMMRegister = regDest;

				}return true;

				case Operator.Sel:
				{
					AdapterGenerate(op.Operands[0]);
					string strEndSel = Operator.Sel.ToString() + "_END";
					strEndSel = Adapter.MakeUniqueLabel(strEndSel);
					string strNextSel = Operator.Sel.ToString() + "_NEXT";
					strNextSel = Adapter.MakeUniqueLabel(strNextSel);
					TypeClass tcSel = op.Operands[1].Type.Class;
					bool bIsSSE = UseSSE(tcSel);

					// A TRUE selector jumps to operand 2; a FALSE selector falls through to operand
					// 1.
					m_cpu.CodeJump(Condition.TRUE, strNextSel, Register.EAX);

					// Saved so that the operand 2 path can restore the FPU count that operand 1
					// raised, because only one of the two paths runs.
					int nSelFPUEntriesStart = m_cpu.FPUEntries;
					XMMRegister result = AdapterGenerate(op.Operands[1]);

					GenerateJump(strEndSel);

					m_cpu.DefineLabel(strNextSel);
					if (bVersionGreaterEqualV34100)
					{
						m_cpu.FPUEntries = nSelFPUEntriesStart;
					}

					XMMRegister src = AdapterGenerate(op.Operands[2]);

					// Under SSE both paths must leave their value in the same register, so operand
					// 2's register is copied into operand 1's register, which becomes the result.
					if (bIsSSE)
						m_SSE2Unit.CodeMove(src, result, tcSel);

					m_cpu.DefineLabel(strEndSel);

					if (!bVersionGreaterEqualV34100)
						if (m_cpu.IsRealWithFPU(type.Class))
							m_cpu.DecrementFPUEntries(1);

					if (bIsSSE)
					{
						m_SSE2Unit.FreeRegister(src);
						TopOfStack.XMMRegister = result;
					}

				}return true;

				case Operator.AndThen:
				case Operator.OrElse:
					GenerateShortCircuit(op, type);
					return true;

				case Operator.TestAndSet:
					AdapterGenerate(op.Operands[0]);
					m_cpu.CodeTestAndSet();
					return true;

				case Operator.Parentheses:
					AdapterGenerate(op.Operands[0]);
					return true;
			}

			// Dispatch order matters: SSE2 real ops, register/memory ops, FPU real ops, 32-bit
			// constant ops and 64-bit two-register ops each get a chance before the generic 32-bit
			// code below. The first helper that handles the operator returns.
			if (Adapter.IsReal(tcOperand0) && bSSE2)
				return GenerateSSE2Op(op, anNestingDepths, type.Class);

			if (this.GenerateRegMemOp(op, type.Class))
				return true;

			if (Adapter.IsReal (tcOperand0))
				return GenerateFPUOp (op, anNestingDepths, type.Class);

			if (this.Generate32BitConstOp(op, type))
				return true;

			if (Use2Reg(tcOperand0))
				return Generate64BitIntOp(op, anNestingDepths, type.Class);

			switch (op.Code)
			{
				case Operator.Ini:
					DebugAssert(false, "Operator INI not defined!");
					break;
				case Operator.Time:
					DebugAssert(false, "Operator TIME needs external function call");
					break;
				case Operator.Minus:
					AdapterGenerate(op.Operands[0]);
					// Unary minus on an unsigned class emits nothing after loading the operand, so
					// the value stays unchanged.
					if (Adapter.IsSigned(tcOperand0) == false)
						break;
					m_cpu.CodeIntOp(op.Code, tcOperand0, Register.EAX, Register.EAX);
					break;

				case Operator.Equals:
				case Operator.NotEqual:
				case Operator.Lower:
				case Operator.Greater:
				case Operator.LowerEqual:
				case Operator.GreaterEqual:
				    // The operand with the greater nesting depth is generated first and parked in
				    // EDX. Either way, the first register passed to CodeIntOp holds operand 0 and
				    // the second holds operand 1, so the comparison direction is preserved.
				    if (anNestingDepths[1] > anNestingDepths[0])
				    {
				        AdapterGenerate(op.Operands[1]);
				        m_cpu.UseReg(Register.EDX);
				        m_cpu.CodeMove(Register.EDX, Register.EAX);
				        
						AdapterGenerate(op.Operands[0]);
				        m_cpu.CodeIntOp(op.Code, tcOperand0, Register.EAX, Register.EDX);
				    }
				    else
				    {
				        AdapterGenerate(op.Operands[0]);
				        m_cpu.UseReg(Register.EDX);
				        m_cpu.CodeMove(Register.EDX, Register.EAX);

				        AdapterGenerate(op.Operands[1]);
				        m_cpu.CodeIntOp(op.Code, tcOperand0, Register.EDX, Register.EAX);
				    }
				    {
				        bool useSignExtention = Adapter.IsSigned (tcOperand0);
				        Condition cc = m_cpu.TranslateCondition (op.Code, useSignExtention);
				        // Either materialises the comparison as 0/1 in EAX with setcc, or leaves
				        // the condition for a following conditional jump to use.
				        bool bOptimizeJump = this.GetOptimizeJump (op);
				        if (!bOptimizeJump)
				            m_cpu.CodeSetcc (cc, Register.EAX);
				        else
				            SetCondition (op, cc);
				    }
				    m_cpu.FreeReg(Register.EDX);
					break;

				case Operator.BitwiseNegate:
					AdapterGenerate(op.Operands[0]);
					m_cpu.CodeIntOp(op.Code, type.Class, Register.EAX, Register.EAX);
					// The NOT inverts every bit, so a BOOL or BIT result is masked to bit 0. For
					// example, 1 becomes 0xFFFFFFFE and then 0. Other classes are zero-extended to
					// the type's size so that bits above it do not leak.
					if (type.Class == TypeClass.Bool || type.Class == TypeClass.BitString)
						m_cpu.CodeConstOp(Operator.BitwiseAnd, type.Class, Register.EAX, 1, OperatorFlags.None);
					else
						m_cpu.CodeZeroExtend(Register.EAX, type.Size(Adapter.Scope));
					break;

				case Operator.Divide:
				case Operator.Modulo:
				case Operator.DivideUnsigned:
					// Both branches end with operand 0 in EAX and operand 1 in ECX. The
					// first-evaluated value is kept on the stack while the other operand is
					// generated. Ties in nesting depth evaluate operand 1 first.
					if (anNestingDepths[1] >= anNestingDepths[0])
					{
						AdapterGenerate(op.Operands[1]);
						m_cpu.CodePush(Register.EAX);

						AdapterGenerate(op.Operands[0]);
						m_cpu.UseReg(Register.ECX);
						m_cpu.CodePop(Register.ECX);
					}
					else
					{
						AdapterGenerate(op.Operands[0]);
						m_cpu.CodePush(Register.EAX);

						AdapterGenerate(op.Operands[1]);
						m_cpu.UseReg(Register.ECX);
						m_cpu.CodeMove(Register.ECX, Register.EAX);
						m_cpu.CodePop(Register.EAX);
					}
					m_cpu.CodeIntOp(op.Code, type.Class, Register.EAX, Register.ECX);
					m_cpu.FreeReg(Register.ECX);
					break;

				case Operator.Mul:
				case Operator.Add:
				case Operator.DivideReverse:
				case Operator.BitwiseAnd:
				case Operator.BitwiseOr:
				case Operator.BitwiseXor:
				case Operator.Subtract:
				case Operator.BitwiseAndNot:
				case Operator.SubtractReverse:
				case Operator.ModuloReverse:
				case Operator.MultiplyReverse:
					DebugAssert(op.Operands.Length == 2, "Only 2 operands exptected!");

                    // If operand 0 is deeper, it ends in EDX and operand 1 in EAX. For the listed
                    // order-sensitive operators the registers are exchanged, so EAX holds operand
                    // 0 and EDX holds operand 1. The else path produces that same layout directly.
                    // Operators not in the exchange list keep the swapped layout.
                    if (anNestingDepths[0] > anNestingDepths[1])
				    {
				        AdapterGenerate (op.Operands [0]);
				        m_cpu.UseReg (Register.EDX);
                        m_cpu.CodeMove(Register.EDX, Register.EAX);
						
						AdapterGenerate (op.Operands [1]);
						if (op.Code == Operator.DivideReverse || op.Code == Operator.ModuloReverse ||
							op.Code == Operator.Subtract || op.Code == Operator.SubtractReverse ||
							op.Code == Operator.BitwiseAndNot)
                        {
                            m_cpu.CodeExchange(Register.EDX, Register.EAX);
                        }
				    }
				    else
				    {
				        AdapterGenerate (op.Operands [1]);
				        m_cpu.UseReg (Register.EDX);
                        m_cpu.CodeMove(Register.EDX, Register.EAX);
						
						AdapterGenerate (op.Operands [0]);
				    }
                    {
                        m_cpu.CodeIntOp(op.Code, type.Class, Register.EAX, Register.EDX);
                    }
					m_cpu.FreeReg(Register.EDX);
					break;

				case Operator.ShiftLeft:
				case Operator.ShiftRight:
				case Operator.RotateLeft:
				case Operator.RotateRight:
					// Operand 0, the value to shift, is parked in EDX while the count is
					// generated. The count is then moved to ECX and the value restored to EAX
					// before the shift or rotate.
					AdapterGenerate(op.Operands[0]);
					// For a right rotate of an intermediate result, the value is extended to its
					// class first, so that bits left over in the upper part of EAX are not rotated
					// in.
					if (op.Code == Operator.RotateRight && IsIntermediateResult(op.Operands[0]))
						m_cpu.CodeExtendRegister(tcOperand0, Register.EAX);
					m_cpu.UseReg(Register.EDX);
					m_cpu.CodeMove(Register.EDX, Register.EAX);

					AdapterGenerate(op.Operands[1]);
					m_cpu.UseReg(Register.ECX);
					m_cpu.CodeMove(Register.ECX, Register.EAX);
					m_cpu.CodeMove(Register.EAX, Register.EDX);
					m_cpu.CodeIntOp(op.Code, tcOperand0, Register.EAX, Register.ECX);

					m_cpu.FreeReg(Register.ECX);
					m_cpu.FreeReg(Register.EDX);
					break;

				case Operator.Successor:
					// Computes (operand 0 + operand 1) * operand 2 in EAX. The add uses the result
					// class and the multiply uses operand 0's class.
					ICompiledType typeOperand0 = op.Operands[0].Type;
					AdapterGenerate(op.Operands[0]);
					m_cpu.UseReg(Register.EDX);
					m_cpu.CodeMove(Register.EDX, Register.EAX);

					AdapterGenerate(op.Operands[1]);
					m_cpu.CodeIntOp(Operator.Add, type.Class, Register.EAX, Register.EDX);
					m_cpu.CodeMove(Register.EDX, Register.EAX);

					AdapterGenerate(op.Operands[2]);
					m_cpu.CodeIntOp(Operator.Mul, typeOperand0.Class, Register.EAX, Register.EDX);
					
					m_cpu.FreeReg(Register.EDX);
					break;

				default:
					DebugAssert(false, "Code386: Unknown operator");
					return false;
			}

			return true;
		}
		
		/// <summary>Implements ICodegenerator.Generate</summary>
		public bool Generate(IConversionExpression conv)
		{
			string extCall = "";
			TypeClass extType = TypeClass.UnknownType;
			if (NeedsExternalFunctionCall(conv, ref extCall, ref extType))
				DebugAssert(false, "Conversion needs external function call");

			// The conversion's code-generation attributes are passed to the inner expression
			// before it is generated. Afterwards the inner expression's attributes are copied back
			// onto the conversion.
			SetCGAttributes (conv.Exp, GetCGAttributes (conv));

			XMMRegister result = AdapterGenerate(conv.Exp);

			// When either side is a real held in SSE, the conversion runs in SSE registers and the
			// new register becomes the top-of-stack value.
			if (this.UseSSE(conv.From) || this.UseSSE(conv.To))
			{
				XMMRegister regDest = m_SSE2Unit.CodeConvert(result, conv.From, conv.To);
				TopOfStack.XMMRegister = regDest;
			}
			else if(!conv.Implicit ||
				Adapter.IsLType(conv.From) || Adapter.IsLType(conv.To) ||
				(bVersionGreaterEqualV34400 && m_cpu.IsRealWithFPU(conv.To)))
			{
				m_cpu.CodeConvert(conv.From, conv.To);
			}
			
			SetCGAttributes(conv, GetCGAttributes(conv.Exp));

			return true;
		}

		public void GenerateLiteral(ILiteralExpression literalexp)
		{
			TypeClass tcExp = literalexp.Type.Class;
			if (bVersionGreaterEqualV34200)
			{
				tcExp = ((IType)literalexp.Type.DeRefType).Class;
			}

			// A literal starts a new value, so no SSE register may be attached to the current
			// stack entry yet.
			if (m_bSSE2)
				DebugAssert(TopOfStack.XMMRegister == null, "Register already allocated");
			if (this.UseSSE(tcExp))
			{
				XMMRegister regDest = TopOfStack.XMMRegister = m_SSE2Unit.AllocateRegister();
				m_SSE2Unit.LoadLiteral(regDest, literalexp.LiteralValue, tcExp);
			}
			else
				this.LoadLiteral(literalexp.LiteralValue, tcExp, Register.EAX);
		}

		#endregion

		public bool Use2Reg (TypeClass tc)
		{
			// LREAL needs a register pair only when there is neither an FPU nor SSE2 to hold it.
			// Otherwise only L types use two registers.
			if (tc == TypeClass.LReal)
				return ! (m_bFPU || bSSE2);
			return Adapter.IsLType (tc);
		}

		public bool UseSSE (TypeClass tc) { return (bSSE2 && Adapter.IsReal (tc)); }

		private void LoadLiteral(ILiteralValue literal, TypeClass tc, Register byRegDest)
		{
			if (Use2Reg(tc))
			{
				// A signed literal is read through SignedLong, so its sign fills the upper bits.
				// For example, -1 gives 0xFFFFFFFF in both 32-bit halves.
				System.UInt64 value = literal.UnsignedLong;
				if (literal.KindOf == KindOfLiteral.Signed)
					value = (ulong)literal.SignedLong;

				// values have to be loaded (independant from endianess of the processor) in a larger register
				// e.g. 4Byte Value to 8Byte register!  (when memory is the target this is not needed!)
				Int64Union int64Conv = new Int64Union();
				int64Conv.m_ulong = value;
				
				m_cpu.CodeLoadConstant(int64Conv.m_uint0, byRegDest);
				// The high half always goes to ECX, whatever byRegDest is.
				m_cpu.CodeLoadConstant(int64Conv.m_uint1, Register.ECX);
			}
			else if (!m_bFPU && tc == TypeClass.Real)
			{
				//soft float
				System.UInt64 value = literal.UnsignedLong;
				if (literal.KindOf == KindOfLiteral.Signed)
					value = (ulong)literal.SignedLong;

				// values have to be loaded (independant from endianess of the processor) in a larger register
				// e.g. 4Byte Value to 8Byte register!  (when memory is the target this is not needed!)
				Int64Union int64Conv = new Int64Union();
				int64Conv.m_ulong = value;
				
				// With soft float, a REAL literal fits in one 32-bit register, so only m_uint0 is
				// loaded.
				m_cpu.CodeLoadConstant(int64Conv.m_uint0, byRegDest);
			}
			else
			{
				switch (literal.KindOf)
				{
					case KindOfLiteral.Boolean:
						byte nValue = 0;
						if (literal.Bool == true)
							nValue = 1;
						m_cpu.CodeLoadConstant(nValue, byRegDest);
						break;
					case KindOfLiteral.Signed:
						m_cpu.CodeLoadConstant(literal.SignedLong, byRegDest, tc);
						break;
					case KindOfLiteral.Unsigned:
						m_cpu.CodeLoadConstant(literal.UnsignedLong, byRegDest);
						break;
					case KindOfLiteral.String:
					{
						// Newer versions with Adapter5 available take the string bytes from the
						// adapter. Otherwise STRING literals use Encoding.Default and all other
						// string classes use Encoding.Unicode.
						if (bVersionGreaterEqualV34500 && Adapter5 != null)
						{
							m_cpu.CodeLoadConstant (Adapter5.GetStringBytes (literal.String, tc, false, 1), byRegDest);
						}
						else if (tc == TypeClass.String)
							m_cpu.CodeLoadConstant(literal.String, System.Text.Encoding.Default, byRegDest);
						else
							m_cpu.CodeLoadConstant(literal.String, System.Text.Encoding.Unicode, byRegDest);
					}
						break;
					case KindOfLiteral.Float:
						m_cpu.CodeLoadConstant(literal.Float, tc, byRegDest);
						break;
					default:
						DebugAssert(false, "Unknown literal!");
						break;
				}
			}
		}

		/// <summary>
		/// handle Index loading
		/// index is an Expression like arr[ 10 ]
		/// </summary>
		private void HandleIndexPreLoad(IIndexInfo indexinfo, IAccessMode am, out Register byRegIndex, out int nScale)
		{
			// The out values default to no index register and scale 0 when there is no index
			// expression.
			byRegIndex = Register.NONE;
			nScale = 0;

			IExpression exp = null;
			if (indexinfo != null)
			{
				exp = indexinfo.IndexExpression;
				nScale = indexinfo.BaseSize;
			}

			if (exp != null)
			{
				// the exp is stored in EDI
				byRegIndex = Register.EDI;
				m_cpu.UseReg(Register.EDI);

				bool bMoveEBX = false;
				if (bVersionGreaterEqualV34300 || (bVersionGreaterEqualV33270 && (!bVersionGreaterEqualV34000)))
				{
					// For write-like access (which, depending on version, includes Set and Reset),
					// EAX already holds a value that must survive. That value is parked in EDI,
					// the index is generated into EAX, and the exchange puts the index in EDI and
					// the old value back in EAX.
					bMoveEBX = (am.GetAccessMode(AccessModeFlags.Write) ||
								am.GetAccessMode(AccessModeFlags.Set) ||
								am.GetAccessMode(AccessModeFlags.Reset));
				}
				else
					bMoveEBX = am.GetAccessMode(AccessModeFlags.Write);
				if (bMoveEBX)
				{
					m_cpu.CodeMove(byRegIndex, Register.EAX);
				}

				AdapterGenerate(exp);

				if (bMoveEBX)
				{
					m_cpu.CodeExchange(byRegIndex,Register.EAX);
				}
				else
				{
					m_cpu.CodeMove(byRegIndex, Register.EAX);
				}
			}
		}

		/// <summary>
		/// handle Index Loading after Access
		/// </summary>
		private void HandleIndexPostLoad(IIndexInfo indexinfo)
		{
			// Frees EDI under the same condition that HandleIndexPreLoad reserved it, so both must
			// be called with the same indexinfo.
			if (indexinfo != null && indexinfo.IndexExpression != null)
			{
				m_cpu.FreeReg(Register.EDI);
			}
		}

		/// <summary>
		/// evaluate BOOL Access defined by code
		/// S Set -> Read/Write Set
		/// R Reset -> Read/Write Reset
		/// </summary>
		public Access BitAccess(IAccessMode am, int nBitNr)
		{
			// A bit number of -1 means the access is not a bit access.
			if (nBitNr == -1)
				return Access.NONE;
			
			Access access = Access.NONE;
			// The first matching flag wins, so Set takes priority over Reset, Reset over Write,
			// and Write over Read.
			if (am.GetAccessMode(AccessModeFlags.Set))
				access = Access.Set;
			else if (am.GetAccessMode(AccessModeFlags.Reset))
				access = Access.Reset;
			else if (am.GetAccessMode(AccessModeFlags.Write))
				access = Access.Write;
			else if (am.GetAccessMode(AccessModeFlags.Read))
				access = Access.Read;
			else
				DebugAssert(false, "Bit access mode?");
			
			return access;
		}

		/// <summary>
		/// Code<br/>
		/// code bit access<br/>
		/// "read": in EAX is base address, nBitNr is bit number<br/>
		///       : returns boolean value in EAX<br/>
		/// "write": in EAX is the address, EDX is the boolean value<br/>
		///        : set or reset the bit depending on EDX<br/>
		/// "set"  : in EAX is address, nBitNr is the bit number, set bit depending on EDX<br/>
		/// "reset": in   "   "     "       "        "   "   "  , reset bit depending on EDX<br/>
		/// </summary>
		public void CodeBitAccess(Access access, TypeClass tc, int nBitNr)
		{
			int nSize = Adapter.GetTypeSize(tc);
			// Reduces the bit number to the operand's width. For example, a 4-byte type has 32
			// bits, so bit 35 becomes bit 3.
			if (nSize > 0)
				nBitNr = nBitNr % (nSize * 8);
			else
				DebugAssert(false, "Bitoperation on invalid size");
			
			switch (access)
			{
				case Access.Read:
				{
					m_cpu.CodeReadBit(Register.EAX, Register.EAX, (byte)nBitNr);
				}
					break;

				case Access.Write:
				case Access.Set:
				case Access.Reset:
				{
					string strSREnd = Adapter.MakeUniqueLabel("SR_END");
					if(bVersionGreaterEqualV3202)
					{
						// The jump to SR_END depends on the flags left by this NOT code on EDX.
						// Which EDX values take the jump is decided by that generated instruction.
						m_cpu.CodeByteOp(Operator.Not, TypeClass.Bool, Register.EDX, Register.EDX);
					}
					else
					{
						m_cpu.CodeIntOp(Operator.Not, TypeClass.UDint, Register.EDX, Register.EDX);				
					}                        
					
					GenerateJump (Condition.jnz, strSREnd, false);
					switch (access)
					{
						// Set writes a 1 only on the fall-through path; the jump path skips the
						// write and leaves the bit unchanged.
						case Access.Set:
						{
							m_cpu.CodeWriteBit(Register.EAX, (byte)nBitNr, true);
							m_cpu.DefineLabel(strSREnd);
						}
						break;

						// Reset writes a 0 only on the fall-through path and otherwise leaves the
						// bit unchanged.
						case Access.Reset:
						{
							m_cpu.CodeWriteBit(Register.EAX, (byte)nBitNr, false);
							m_cpu.DefineLabel(strSREnd);
						}
						break;
						
						case Access.Write:
						{
							// Write always changes the bit: the fall-through path writes 1 and
							// then skips over the jump path, which writes 0.
							m_cpu.CodeWriteBit(Register.EAX, (byte)nBitNr, true);
							
							string strEnd = Adapter.MakeUniqueLabel ("WRITE_END");
							GenerateJump (strEnd);
							m_cpu.DefineLabel (strSREnd);
							m_cpu.CodeWriteBit (Register.EAX, (byte)nBitNr, false);
							m_cpu.DefineLabel(strEnd);
						}
						break;
					}
				}
					break;
				default:
					DebugAssert(false, "Unknown bit access");
					break;
			}
		}	
	}
}
