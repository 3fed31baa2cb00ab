/*
 * Emits x86 code for operator expressions on 64-bit integers, and for 32-bit integer operators
 * with a constant operand. A 64-bit value lives in the pair ECX:EAX, where EAX holds the low half
 * and ECX the high half. When both operands are computed, the second value is pushed as ECX then
 * EAX, which leaves its low half at [ESP] and its high half at [ESP+4], and the other value is
 * then generated into the registers. Low halves are combined first, then high halves with carry or
 * borrow. Comparisons leave 0 or 1 in EAX, and the 8 pushed bytes are cleared afterwards.
 */
namespace PELTELOR.ElreVia.Code386
{
	#region Using directives
	using System;

    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Utilities;
	#endregion Using directives

	public partial class Code386 : ICodegenerator4
	{
		#region internal specialized functions ICodeemiiter IL-Operators

		/// <summary>
		/// Builds the result in ECX:EAX from the operand type, which is read as tcOp. The Add and
		/// Sub signedness comes from tcOperator instead. It returns true only when an unsigned ABS
		/// has simply generated its operand; every other path returns false.
		/// </summary>
		private bool Generate64BitIntOp(IOperatorExpression op, int[] anNestingDepths, TypeClass tcOperator)
		{
			TypeClass tcOp = op.Operands[0].Type.Class;
			// When this flag is set, the type class is taken from the dereferenced operand type.
			if (bVersionGreaterEqualV35000)
				tcOp = op.Operands[0].Type.DeRefType.Class;
			switch (op.Code)
			{
				case Operator.ABS:
					if (!Adapter.IsSigned(tcOp))
					{
						AdapterGenerate(op.Operands[0]);
						return true;		// unsigned operand: the result is the operand itself
					}
				break;

				case Operator.NOT:
					AdapterGenerate(op.Operands[0]);
					// NOT works on each 32-bit half on its own, so inverting EAX and ECX inverts
					// the whole 64-bit value.
					m_cpu.CodeIntOp(op.Code, TypeClass.DWORD, Register.EAX, Register.EAX);
					m_cpu.CodeIntOp(op.Code, TypeClass.DWORD, Register.ECX, Register.ECX);
				break;

				case Operator.Sub:
				{	// second operand on the stack, first operand in the registers
					// Subtraction does not commute, so operand 1 always goes to the stack and
					// operand 0 to the registers, whatever their nesting depths.
					AdapterGenerate(op.Operands[1]);
					// 64 bit push
					m_cpu.CodePush(Register.ECX);
					m_cpu.CodePush(Register.EAX);
					AdapterGenerate(op.Operands[0]);
					// subtract the low parts, then the high parts with borrow
					TypeClass tc = TypeClass.DWORD;
					if (Adapter.IsSigned(tcOperator)) tc = TypeClass.DINT;
					m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, Register.ESP, 0, OperatorFlags.None);
					// The borrow from the low subtraction feeds the high one. For example,
					// 0x1_00000000 - 1 gives a low result of 0xFFFFFFFF with a borrow, and a high
					// result of 1 - 0 - 1 = 0.
					m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, Register.ESP, 4, OperatorFlags.SubtractWithBorrow);
					// clean the stack from the second operand
					m_cpu.CodeClearStack(8, true);
				}
				break;

				case Operator.Add:
				case Operator.AND:
				case Operator.ANDN:
				case Operator.OR:
				case Operator.ORN:
				case Operator.XOR:
				case Operator.XORN:
				case Operator.EQ:
				case Operator.NE:
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				{
					bool bSwapped = false, bIsLiteral = false;
					Int64Union unLiteral = new Int64Union();
					// A literal operand is never pushed: the other operand goes to the registers
					// and the literal's halves become immediates, so no stack cleanup is needed on
					// this path.
					if (op.Operands[0].IsLiteral)
					{
						AdapterGenerate(op.Operands[1]);
						unLiteral.m_ulong = GetLiteral(op.Operands[0].Literal(m_scope));
						// bSwapped records that the registers hold operand 1 rather than operand
						// 0, so that ordered comparisons can be mirrored.
						bSwapped = true;
						bIsLiteral = true;
					}
					else if (op.Operands[1].IsLiteral)
					{
						unLiteral.m_ulong = GetLiteral(op.Operands[1].Literal(m_scope));
						AdapterGenerate(op.Operands[0]);
						bIsLiteral = true;
					}
					else if (anNestingDepths[0] > anNestingDepths[1])
					{	// generate the deeper operand first
						// The more deeply nested operand is generated first and parked on the
						// stack. This reverses the roles, so operand 1 ends up in the registers.
						AdapterGenerate(op.Operands[0]);
						// 64 bit push
						m_cpu.CodePush(Register.ECX);
						m_cpu.CodePush(Register.EAX);
						AdapterGenerate(op.Operands[1]);
						bSwapped = true;
					}
					else
					{
						AdapterGenerate(op.Operands[1]);
						// 64 bit push
						m_cpu.CodePush(Register.ECX);
						m_cpu.CodePush(Register.EAX);
						AdapterGenerate(op.Operands[0]);
					}

					switch (op.Code)
					{
						case Operator.Add:
						{	// add the low parts, then the high parts with carry
							TypeClass tc = TypeClass.DWORD;
							if (Adapter.IsSigned(tcOperator)) tc = TypeClass.DINT;
							if (bIsLiteral)
							{
								m_cpu.CodeConstOp(op.Code, tc, Register.EAX, unLiteral.m_int0, OperatorFlags.None);
								// m_int0 is combined with the low register EAX and m_int1 with the
								// high register ECX, and the carry from the low addition flows
								// into the high one.
								m_cpu.CodeConstOp(op.Code, tc, Register.ECX, unLiteral.m_int1, OperatorFlags.AddWithCarry);
							}
							else
							{
								m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, Register.ESP, 0, OperatorFlags.None);
								m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, Register.ESP, 4, OperatorFlags.AddWithCarry);
							}
						}
						break;

						case Operator.AND:
						case Operator.ANDN:
						case Operator.OR:
						case Operator.ORN:
						case Operator.XOR:
						case Operator.XORN:
							// bitwise operators work on both parts independently
							if (bIsLiteral)
							{
								m_cpu.CodeConstOp(op.Code, TypeClass.DWORD, Register.EAX, unLiteral.m_int0, OperatorFlags.None);
								m_cpu.CodeConstOp(op.Code, TypeClass.DWORD, Register.ECX, unLiteral.m_int1, OperatorFlags.None);
							}
							else
							{
								m_cpu.CodeRegMemOp(op.Code, TypeClass.DWORD, Register.EAX, Register.ESP, 0, OperatorFlags.None);
								m_cpu.CodeRegMemOp(op.Code, TypeClass.DWORD, Register.ECX, Register.ESP, 4, OperatorFlags.None);
							}
						break;

						case Operator.EQ:
						case Operator.NE:
						{
							SetOptimizeJump(op, false);
							Condition cond = Condition.EQ;
							// Equality is tested per half: EAX gets the low-half result and ECX
							// the high-half result.
							if (op.Code == Operator.NE || op.Code == Operator.NEEx)
								cond = Condition.NE;
							// compare the low parts
							if (bIsLiteral)
								m_cpu.CodeConstOp(op.Code, TypeClass.DWORD, Register.EAX, unLiteral.m_int0, OperatorFlags.None);
							else
								m_cpu.CodeRegMemOp(op.Code, TypeClass.DWORD, Register.EAX, Register.ESP, 0, OperatorFlags.None);
							m_cpu.CodeSetcc(cond, Register.EAX);
							// compare the high parts
							if (bIsLiteral)
								m_cpu.CodeConstOp(op.Code, TypeClass.DWORD, Register.ECX, unLiteral.m_int1, OperatorFlags.None);
							else
								m_cpu.CodeRegMemOp(op.Code, TypeClass.DWORD, Register.ECX, Register.ESP, 4, OperatorFlags.None);
							// For EQ both flags must be 1, so they are ANDed. For NE either flag
							// may be 1, so they are ORed. For example, values differing only in
							// the high half give low = 1 and high = 0, so EQ yields 0.
							m_cpu.CodeSetcc(cond, Register.ECX);
							// combine the results of both parts
							if (op.Code == Operator.EQ || op.Code == Operator.EQEx)
								m_cpu.CodeIntOp(Operator.AND, TypeClass.DWORD, Register.EAX, Register.ECX);
							else
								m_cpu.CodeIntOp(Operator.OR, TypeClass.DWORD, Register.EAX, Register.ECX);
						}
						break;

						case Operator.GE:
						case Operator.GT:
						case Operator.LE:
						case Operator.LT:
						{
							SetOptimizeJump(op, false);
							Operator opCompare = op.Code;
							if (bSwapped)
							{	// operands are exchanged, so mirror the comparison
								switch (op.Code)
								{
									case Operator.GTEx: opCompare = Operator.LT; break;
									case Operator.LTEx: opCompare = Operator.GT; break;
									case Operator.GEEx: opCompare = Operator.LE; break;
									case Operator.LEEx: opCompare = Operator.GE; break;
									default: break;
								}
							}
							// The high halves carry the sign, so they are compared signed when the
							// type is signed. Once the high halves are equal, the low halves are
							// plain magnitudes, so they are always compared unsigned.
							bool bSigned = Adapter.IsSigned(tcOp);
							TypeClass tc = TypeClass.DWORD;
							if (bSigned) tc = TypeClass.DINT;
							Condition condHigh = m_cpu.TranslateCondition(opCompare, bSigned);
							Condition condLow = m_cpu.TranslateCondition(opCompare, false);
							string stLabelEnd = Adapter.MakeUniqueLabel("__LCompareEnd__");
							// compare the high parts
							if (bIsLiteral)
								m_cpu.CodeConstOp(opCompare, tc, Register.ECX, unLiteral.m_int1, OperatorFlags.None);
							else
								m_cpu.CodeRegMemOp(opCompare, tc, Register.ECX, Register.ESP, 4, OperatorFlags.None);
							m_cpu.CodeSetcc(condHigh, Register.ECX);
							// SETcc does not change the flags, so this jump still tests the
							// high-half compare. For example, 0x1_00000000 GT 0x0_FFFFFFFF is
							// decided here by 1 > 0, and the low halves are never compared.
							GenerateJump(Condition.NE, stLabelEnd, false);		// high parts differ: result is known
							// high parts are equal: compare the low parts unsigned
							if (bIsLiteral)
								m_cpu.CodeConstOp(opCompare, TypeClass.DWORD, Register.EAX, unLiteral.m_int0, OperatorFlags.None);
							else
								m_cpu.CodeRegMemOp(opCompare, TypeClass.DWORD, Register.EAX, Register.ESP, 0, OperatorFlags.None);
							m_cpu.CodeSetcc(condLow, Register.ECX);
							m_cpu.DefineLabel(stLabelEnd);
							// The result is built in ECX on both paths and then copied to EAX.
							m_cpu.CodeMove(Register.EAX, Register.ECX);
						}
						break;

						default:
							DebugAssert(false, "Operator not defined");
						break;
					}
					// clean the stack from the second operand
					if (!bIsLiteral)
						m_cpu.CodeClearStack(8, true);
				}
				break;

				case Operator.MIN:
				case Operator.MAX:
				{
					// MAX keeps operand 0 when it is greater, and MIN keeps it when it is smaller,
					// using the same high-signed, low-unsigned split as the comparisons.
					bool bSigned = Adapter.IsSigned(tcOp);
					TypeClass tc = TypeClass.DWORD;
					if (bSigned) tc = TypeClass.DINT;
					Condition condHigh = Condition.VOID;
					Condition condLow = Condition.VOID;
					if (op.Code == Operator.MAX)
					{
						condHigh = m_cpu.TranslateCondition(Operator.GT, bSigned);
						condLow = m_cpu.TranslateCondition(Operator.GT, false);
					}
					else
					{
						condHigh = m_cpu.TranslateCondition(Operator.LT, bSigned);
						condLow = m_cpu.TranslateCondition(Operator.LT, false);
					}
					AdapterGenerate(op.Operands[1]);
					// 64 bit push
					m_cpu.CodePush(Register.ECX);
					m_cpu.CodePush(Register.EAX);
					AdapterGenerate(op.Operands[0]);
					string stLabelOp0 = Adapter.MakeUniqueLabel("__MinMaxOp0__");
					string stLabelOp1 = Adapter.MakeUniqueLabel("__MinMaxOp1__");
					string stLabelEnd = Adapter.MakeUniqueLabel("__MinMaxEnd__");
					// compare the high parts
					m_cpu.CodeRegMemOp(Operator.EQ, tc, Register.ECX, Register.ESP, 4, OperatorFlags.None);
					// A high half in the wanted direction selects operand 0, and any other
					// difference selects operand 1. Only equal high halves fall through to the
					// low-half test.
					GenerateJump(condHigh, stLabelOp0, false);
					GenerateJump(Condition.NE, stLabelOp1, false);
					// high parts are equal: compare the low parts unsigned
					m_cpu.CodeRegMemOp(Operator.EQ, TypeClass.DWORD, Register.EAX, Register.ESP, 0, OperatorFlags.None);
					GenerateJump(condLow, stLabelOp0, false);
					// the result is the second operand
					m_cpu.DefineLabel(stLabelOp1);
					m_cpu.CodePop(Register.EAX);
					m_cpu.CodePop(Register.ECX);
					GenerateJump(stLabelEnd);
					// the result is the first operand
					m_cpu.DefineLabel(stLabelOp0);
					// The pops above run only on the other path, so the 8 pushed bytes are
					// recorded again for this path before they are discarded, leaving operand 0 in
					// the registers.
					m_cpu.RecordCodeGenStack(8);
					m_cpu.CodeClearStack(8, true);
					m_cpu.DefineLabel(stLabelEnd);
				}
				break;

				default:
					DebugAssert(false, "Operator not defined!");
				break;
			}
			return false;
		}

		/// <summary>
		/// Returns the literal's 64-bit pattern. A signed value is reinterpreted rather than
		/// range-checked, so -1 becomes 0xFFFFFFFFFFFFFFFF. An unknown kind asserts and yields
		/// UInt64.MaxValue.
		/// </summary>
		private ulong GetLiteral(ILiteralValue literal)
		{
			switch (literal.KindOf)
			{
				case KindOfLiteral.SignedInteger:
					return (ulong) literal.SignedLong;
				case KindOfLiteral.UnsignedInteger:
					return literal.UnsignedLong;
				default:
					DebugAssert(false, "Unknown literal!");
					break;
			}
			return UInt64.MaxValue;
		}

		/// <summary>
		/// Returns false when the literal cannot be an immediate in a 32-bit instruction, and the
		/// callers then fall back to general code. Booleans become 0 or 1. Time and string literals
		/// are always refused.
		/// </summary>
		private bool GetLiteral(ILiteralValue literal, out int nImmediate)
		{
			nImmediate = 0;
			switch (literal.KindOf)
			{
				case KindOfLiteral.Boolean:
					if (literal.Bool)
						nImmediate = 1;
					return true;
				case KindOfLiteral.SignedInteger:
					if (literal.SignedLong > Int32.MaxValue ||  literal.SignedLong < Int32.MinValue)
						return false;
					nImmediate = (int) literal.SignedLong;
					return true;
				case KindOfLiteral.UnsignedInteger:
					if (literal.UnsignedLong > UInt32.MaxValue)
						return false;
					// Any unsigned value up to UInt32.MaxValue is accepted and keeps its bit
					// pattern, so 0xFFFFFFFF becomes -1.
					nImmediate = (int) literal.UnsignedLong;
					return true;
				case KindOfLiteral.TimeLiteral:
					return false;
				case KindOfLiteral.String:
					return false;
				default:
					DebugAssert(false, "Unknown literal!");
					break;
			}
			return false;
		}

		/// <summary>
		/// Generates the non-constant operand into EAX and applies the constant as an immediate. A
		/// false return means nothing was emitted for this pattern, which happens for real types,
		/// two-register types and unusable literals.
		/// </summary>
		private bool Generate32BitConstOp(IOperatorExpression op, ICompiledType type)
		{
			TypeClass tcOperator = op.Operands[0].Type.Class;
			if (bVersionGreaterEqualV35000)
				tcOperator = op.Operands[0].Type.DeRefType.Class;
			if (Adapter.IsReal(tcOperator))
				return false;
			if (Use2Reg(tcOperator))
				return false;
			int nOperand;
			switch (op.Code)
			{
				case Operator.SHL:
				case Operator.SHR:
				case Operator.ROL:
				case Operator.ROR:
				case Operator.Sub:
				{	// only the second operand may be the constant
					// These operators do not commute, so only a constant on the right can become
					// the immediate; a constant on the left falls through to false.
					if (op.Operands[1].IsLiteral)
					{
						nOperand = 0;
						if (!GetLiteral(op.Operands[1].Literal(m_scope), out nOperand))
							break;			// generate operator code instead of const op
                        AdapterGenerate(op.Operands[0]);
						if (op.Code == Operator.ROR && IsIntermediateResult(op.Operands[0]))
							m_cpu.CodeExtendRegister(tcOperator, Register.EAX);
						m_cpu.CodeConstOp(op.Code, tcOperator, Register.EAX, nOperand, OperatorFlags.None);
						return true;
					}
				}
				break;

				case Operator.Add:
				case Operator.AND:
				case Operator.ANDN:
				case Operator.OR:
				case Operator.ORN:
				case Operator.XOR:
				case Operator.XORN:
				{	// either operand may be the constant
					nOperand = 0;
					// These operators commute, so a constant on either side is folded, and operand
					// 0 is tried first.
					if (op.Operands[0].IsLiteral && GetLiteral(op.Operands[0].Literal(m_scope), out nOperand))
					{
                        AdapterGenerate(op.Operands[1]);
						m_cpu.CodeConstOp(op.Code, tcOperator, Register.EAX, nOperand, OperatorFlags.None);
						return true;
					}
					if (op.Operands[1].IsLiteral && GetLiteral(op.Operands[1].Literal(m_scope), out nOperand))
					{
                        AdapterGenerate(op.Operands[0]);
						m_cpu.CodeConstOp(op.Code, tcOperator, Register.EAX, nOperand, OperatorFlags.None);
						return true;
					}
				}
				break;

				case Operator.EQ:
				case Operator.NE:
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				{
					int nLiteral = 0;
					bool bSigned = false, bIsFirstLiteral = false;
					if (op.Operands[0].IsLiteral && GetLiteral(op.Operands[0].Literal(m_scope), out nLiteral))
					{
                        AdapterGenerate(op.Operands[1]);
						bSigned = Adapter.IsSigned(tcOperator);
						bIsFirstLiteral = true;
					}
					else if (op.Operands[1].IsLiteral && GetLiteral(op.Operands[1].Literal(m_scope), out nLiteral))
					{
                        AdapterGenerate(op.Operands[0]);
						bSigned = Adapter.IsSigned(tcOperator);
					}
					else
						return false;

					Operator op1 = op.Code;
					if (bIsFirstLiteral)
					{	// the constant is the first operand, so mirror the comparison
						switch (op.Code)
						{
							case Operator.GTEx: op1 = Operator.LT; break;
							case Operator.LTEx: op1 = Operator.GT; break;
							case Operator.GEEx: op1 = Operator.LE; break;
							case Operator.LEEx: op1 = Operator.GE; break;
							default: break;
						}
					}

					// (operator EAX, constant)
					m_cpu.CodeConstOp(op1, tcOperator, Register.EAX, nLiteral, OperatorFlags.None);

					Condition cond = m_cpu.TranslateCondition(op1, bSigned);
					// When the surrounding code will branch on the result, the condition is stored
					// for that jump instead of being turned into 0 or 1 in EAX.
					bool bOptimize = GetOptimizeJump(op);
					if (!bOptimize)
						m_cpu.CodeSetcc(cond, Register.EAX);	// 0 or 1
					else
						SetCondition(op, cond);
					return true;
				}

				default:
				break;
			}
			return false;	// default
		}
		#endregion

    }
}
