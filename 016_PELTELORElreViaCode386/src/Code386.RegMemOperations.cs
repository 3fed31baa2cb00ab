/*
 * Emits x86 code for operator expressions where one operand is used directly from its memory
 * location. The other operand is generated into a register first, so it is not necessary to load
 * both operands. GenerateSSE2RegMemOp covers real types in XMM registers and always takes the last
 * operand as the memory one. GenerateRegMemOp covers integers, 64-bit integers split across EAX
 * (low) and ECX (high), and FPU reals, and uses whichever operand has a non-relative location.
 * Both return false without emitting any code when an expression does not fit. Comparisons either
 * set a byte in EAX or pass the condition on through GetOptimizeJump/SetCondition.
 */
using System;
using System.Resources;
using System.Xml.Serialization;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Code386
{
    public partial class Code386 : ICodegenerator4, IDisassembler2
    {
        /// <summary>
        /// Handles SQRT, arithmetic, MIN/MAX and comparisons for real operands in XMM registers. An
        /// explicit tcOperator wins; otherwise the dereferenced type class of the first operand is
        /// used. It returns false when there are neither one nor two operands, when the last
        /// operand is a literal, or when that operand has no non-relative location. In each of
        /// those cases no register is allocated and no code is emitted.
        /// </summary>
        private bool GenerateSSE2RegMemOp(IOperatorExpression op, TypeClass tcOperator)
        {
            DebugAssert(m_bSSE2, "Unsupported real operation");
            TypeClass tc = tcOperator;
            if (tc == TypeClass.DEFAULTCLASS)
                tc = op.Operands[0].Type.DeRefType.Class;
            DebugAssert(Adapter.IsReal(tc), "Invalid real operation");
            IExpression operandMemory = null;
            //Memory operand in last position
            if (op.Operands.Length == 1)
                operandMemory = op.Operands[0];
            else if (op.Operands.Length == 2)
                operandMemory = op.Operands[1];
            else
                return false;
            if (operandMemory.IsLiteral)
                return false;
            // A null location means the operand cannot be addressed directly. A relative location
            // is rejected as well, so only absolute Area/Offset pairs reach CodeRMemOp.
            IDataLocation location = operandMemory.DataLocation(Scope);
            if (location == null || location.IsRelativ)
                return false;

            switch (op.Code)
            {
                case Operator.SQRT:
                    {
                        DebugAssert(op.Operands.Length == 1, "Only 1 operand expected");
                        // SQRT has no register operand to reuse, so a fresh XMM register is
                        // allocated to receive the result computed from memory.
                        XMMRegister reg = m_SSE2Unit.AllocateRegister();
                        m_SSE2Unit.CodeRMemOp(op.Code, tc, reg, location.Area, location.Offset);
                        // The result stays in the XMM register recorded on the top of the stack,
                        // and that register is not freed here.
                        TopOfStack.XMMRegister = reg;
                        return true;
                    }
                case Operator.MAX:
                case Operator.MIN:
                case Operator.ADD:
                case Operator.MUL:
                case Operator.SUB:
                case Operator.DIV:
                case Operator.ADDFRAC:
                case Operator.MULFRAC:
                case Operator.SUBFRAC:
                case Operator.DIVFRAC:
                    {
                        DebugAssert(op.Operands.Length == 2, "2 operands expected");
                        // The first operand is evaluated into an XMM register. That register is
                        // then combined in place with the memory operand and becomes the result.
                        XMMRegister reg = AdapterGenerate(op.Operands[0]);
                        m_SSE2Unit.CodeRMemOp(op.Code, tc, reg, location.Area, location.Offset);
                        TopOfStack.XMMRegister = reg;
                        return true;
                    }
                case Operator.EQUAL:
                case Operator.NOTEQUAL:
                case Operator.GREATER:
                case Operator.LESS:
                case Operator.GREATEREQUAL:
                case Operator.LESSEQUAL:
                case Operator.IFGREATER:
                case Operator.IFLESS:
                case Operator.IFGREATEREQUAL:
                case Operator.IFLESSEQUAL:
                case Operator.IFEQUAL:
                case Operator.IFNOTEQUAL:
                    {
                        DebugAssert(op.Operands.Length == 2, "2 operands expected");
                        XMMRegister reg = AdapterGenerate(op.Operands[0]);
                        m_SSE2Unit.CodeRMemOp(op.Code, tc, reg, location.Area, location.Offset);
                        // Real comparisons are translated with the unsigned condition set. The FPU
                        // path in GenerateRegMemOp does the same, since IsReal clears the signed
                        // flag there.
                        Condition condition = m_cpu.TranslateCondition(op.Code, false);
                        // When a jump optimisation is pending for this operator, the condition is
                        // handed to it and no byte is set. Otherwise SETcc puts the 0/1 result
                        // into EAX.
                        bool generated = GetOptimizeJump(op);
                        if (!generated)
                            m_cpu.CodeSetcc(condition, Register.EAX);
                        else
                            SetCondition(op, condition);
                        // The compare result lives in the flags or in EAX, so the XMM register
                        // holding the left operand is released.
                        m_SSE2Unit.FreeRegister(reg);
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Handles two-operand expressions where neither operand is a literal and at least one
        /// operand has a non-relative data location. It rejects types smaller than 4 bytes, and
        /// rejects reals when m_bFPU is off. FPU reals pass Register.NONE, integers work in EAX,
        /// and 64-bit integers work in EAX and ECX.
        /// </summary>
        private bool GenerateRegMemOp(IOperatorExpression op, TypeClass tcOperator)
        {
            if (op.Operands.Length != 2)
                return false;

            TypeClass tc = tcOperator;
            if (tc == TypeClass.DEFAULTCLASS)
            {
                // When the version flag is set, the class of the dereferenced type replaces the
                // class taken from the plain operand type.
                tc = ((IType)op.Operands[0].Type).Class;
                if (bVersionGreaterEqualV35000)
                    tc = op.Operands[0].Type.DeRefType.Class;
            }
            if (op.Operands[0].IsLiteral || op.Operands[1].IsLiteral)
                return false;

            //No optimization for 16 bit operations
            if (Adapter.GetTypeSize(tc) < 4)
                return false;
            //Especially no optimization for FPU operand
            if (Adapter.IsReal(tc) && !m_bFPU)
                return false;
            // 64-bit integers sit in ECX:EAX, the low half paired with memory at Offset and the
            // high half with Offset+4.
            bool l_i64 = Adapter.IsLInteger(tc);

            //Check if first or second operand is memory and remember the memory operand
            // Note: Right operand needs to be none relative (Left could be global)
            IExpression operandMemory = null;
            // The right operand is preferred as the memory side. When it qualifies, the left
            // operand is generated into a register and the location stays that of the right
            // operand. swapped then remains false.
            bool swapped = false;
            IDataLocation location = op.Operands[1].DataLocation(Scope);
            if (location != null && !location.IsRelativ)
                operandMemory = op.Operands[0];
            if (operandMemory == null)
            {
                // The fallback uses the left operand's location and generates the right operand
                // instead. Operators that are not commutative must then reverse their sense.
                // Examples are the Reverse flag for FPU SUB/DIV and the inverted comparisons
                // further down.
                location = op.Operands[0].DataLocation(Scope);
                if (location != null && !location.IsRelativ)
                {
                    operandMemory = op.Operands[1];
                    swapped = true;
                }
            }
            if (operandMemory == null)
                return false;

            switch (op.Code)
            {
                case Operator.MUL:
                case Operator.MULFRAC:
                    {
                        // The FPU form passes Register.NONE instead of a general register. The
                        // Reverse flag records that the memory operand was originally on the left.
                        if (m_cpu.IsRealWithFPU(tc))
                        {
                            AdapterGenerate(operandMemory);
                            OperatorFlags flags = OperatorFlags.None;
                            if (swapped)
                                flags = OperatorFlags.Reverse;
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.NONE, location.Area, location.Offset, flags);
                        }
                        else
                        {
                            //No optimization for right operand of MUL
                            if (swapped)
                                return false;

                            // Integer MUL is only reached when not swapped, so the left operand
                            // goes to EAX (or EAX/ECX for 64 bits) and the right operand's memory
                            // is the multiplier.
                            AdapterGenerate(operandMemory);
                            if (l_i64)
                            {
                                //Calculate higher part
                                tc = TypeClass.DINT;
                                if (!Adapter.IsSigned(tc))
                                    tc = TypeClass.UDINT;
                                // The low half is paired with the memory at Offset and the high
                                // half with Offset+4. The second call carries
                                // OperatorFlags.SubtractWithBorrow.
                                m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, location.Area, location.Offset);
                                m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, location.Area, location.Offset + 4, OperatorFlags.SubtractWithBorrow);
                            }
                            else
                            {
                                m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, location.Area, location.Offset);
                            }
                        }
                        return true;
                    }
                case Operator.SUB:
                case Operator.SUBFRAC:
                    {
                        // SUB is done from memory only for FPU reals. Integer subtraction returns
                        // false before anything is generated.
                        if (m_cpu.IsRealWithFPU(tc))
                        {
                            AdapterGenerate(operandMemory);
                            OperatorFlags flags = OperatorFlags.None;
                            if (swapped)
                                flags = OperatorFlags.Reverse;
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.NONE, location.Area, location.Offset, flags);
                            return true;
                        }
                        return false;
                    }
                case Operator.DIV:
                case Operator.DIVFRAC:
                    {
                        // DIV follows the same rule as SUB: only FPU reals are handled, with
                        // Reverse set when the dividend came from memory.
                        if (m_cpu.IsRealWithFPU(tc))
                        {
                            OperatorFlags flags = OperatorFlags.None;
                            if (swapped)
                                flags = OperatorFlags.Reverse;
                            AdapterGenerate(operandMemory);
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.NONE, location.Area, location.Offset, flags);
                            return true;
                        }
                        return false;
                    }

                //Handle commutative operators
                case Operator.ADD:
                case Operator.AND:
                case Operator.XOR:
                case Operator.OR:
                case Operator.ANDN:
                case Operator.ORN:
                case Operator.XORN:
                case Operator.ADDFRAC:
                    {
                        // These operators give the same result in either operand order, so swapped
                        // needs no handling here.
                        AdapterGenerate(operandMemory);
                        if (l_i64)
                        {
                            //Calculate higher part
                            tc = TypeClass.DINT;
                            if (!Adapter.IsSigned(tc))
                                tc = TypeClass.UDINT;
                            // Only ADD links the halves: the high half uses AddWithCarry so the
                            // carry out of the low-half addition reaches ECX. Bitwise operators
                            // treat both halves independently.
                            if (op.Code == Operator.ADD || op.Code == Operator.ADDFRAC)
                            {
                                m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, location.Area, location.Offset);
                                m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, location.Area, location.Offset + 4, OperatorFlags.AddWithCarry);
                            }
                            else
                            {
                                m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, location.Area, location.Offset);
                                m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, location.Area, location.Offset + 4);
                            }
                        }
                        else
                        {
                            // Non-64-bit operands combine into EAX, or with Register.NONE when the
                            // type is an FPU real.
                            Register reg = Register.EAX;
                            if (m_cpu.IsRealWithFPU(tc))
                                reg = Register.NONE;
                            m_cpu.CodeRegMemOp(op.Code, tc, reg, location.Area, location.Offset);
                        }
                        return true;
                    }
                case Operator.EQUAL:
                case Operator.NOTEQUAL:
                //Handle commutative operators
                case Operator.IFEQUAL:
                case Operator.IFNOTEQUAL:
                    {
                        AdapterGenerate(operandMemory);
                        if (l_i64)
                        {
                            // The 64-bit equality test always produces a value in EAX, so the jump
                            // optimisation is switched off for this operator.
                            SetOptimizeJump(op, false);
                            //Compare whole long an not only part as generell rule to avoid problems with optimized jumps
                            tc = TypeClass.DWORD;
                            Condition condition = Condition.EQ;
                            if (op.Code == Operator.NOTEQUAL || op.Code == Operator.IFNOTEQUAL)
                                condition = Condition.NE;
                            // SETcc into EAX overwrites the low half, so the low compare must come
                            // before it; ECX is compared afterwards.
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, location.Area, location.Offset);
                            m_cpu.CodeSetcc(condition, Register.EAX);
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, location.Area, location.Offset + 4);
                            m_cpu.CodeSetcc(condition, Register.ECX);
                            // Each half leaves 1 or 0 in its register. With the low halves equal
                            // and the high halves different, EQUAL gives 1 AND 0 = 0, and NOTEQUAL
                            // gives (0 OR 1) = 1.
                            if (op.Code == Operator.EQUAL || op.Code == Operator.IFEQUAL)
                                m_cpu.CodeIntOp(Operator.AND, tc, Register.EAX, Register.ECX);
                            else
                                m_cpu.CodeIntOp(Operator.OR, tc, Register.EAX, Register.ECX);
                        }
                        else
                        {
                            //Handle all kind of compare
                            Register reg = Register.EAX;
                            if (m_cpu.IsRealWithFPU(tc))
                                reg = Register.NONE;
                            m_cpu.CodeRegMemOp(op.Code, tc, reg, location.Area, location.Offset);
                            // Signed conditions are chosen only for signed non-real types. Reals
                            // and unsigned integers use the unsigned condition set.
                            Condition condition = m_cpu.TranslateCondition(op.Code, (Adapter.IsSigned(tc) && !Adapter.IsReal(tc)));
                            bool generated = GetOptimizeJump(op);
                            if (!generated)
                                m_cpu.CodeSetcc(condition, Register.EAX);
                            else
                                SetCondition(op, condition);
                        }
                        return true;
                    }
                //Handle all kind of compare
                case Operator.GREATER:
                case Operator.LESS:
                case Operator.GREATEREQUAL:
                case Operator.LESSEQUAL:
                //Handle all kind of compare
                case Operator.IFGREATER:
                case Operator.IFLESS:
                case Operator.IFGREATEREQUAL:
                case Operator.IFLESSEQUAL:
                    {
                        AdapterGenerate(operandMemory);
                        //Since left and right operands switched and there is no IFGREATER, ... inverse these operations
                        Operator cmp = op.Code;
                        // After a swap the register holds the right operand and memory holds the
                        // left, so the relation is mirrored. For example, a > b becomes b < a, so
                        // GREATER or IFGREATER becomes LESS. Unswapped, cmp keeps op.Code,
                        // including IF forms.
                        if (swapped)
                        {
                            switch (op.Code)
                            {
                                case Operator.GREATER:
                                case Operator.IFGREATER:
                                    cmp = Operator.LESS;
                                    break;
                                case Operator.LESS:
                                case Operator.IFLESS:
                                    cmp = Operator.GREATER;
                                    break;
                                case Operator.LESSEQUAL:
                                case Operator.IFLESSEQUAL:
                                    cmp = Operator.GREATEREQUAL;
                                    break;
                                case Operator.GREATEREQUAL:
                                case Operator.IFGREATEREQUAL:
                                    cmp = Operator.LESSEQUAL;
                                    break;
                            }
                        }
                        // GetOptimizeJump is still asked with the original op, while the condition
                        // is built from the possibly mirrored cmp.
                        if (!l_i64)
                        {
                            //Handle all kind of compare
                            Register reg = Register.EAX;
                            if (m_cpu.IsRealWithFPU(tc))
                                reg = Register.NONE;
                            m_cpu.CodeRegMemOp(cmp, tc, reg, location.Area, location.Offset);
                            Condition condition = m_cpu.TranslateCondition(cmp, (Adapter.IsSigned(tc) && !Adapter.IsReal(tc)));
                            bool generated = GetOptimizeJump(op);
                            if (!generated)
                                m_cpu.CodeSetcc(condition, Register.EAX);
                            else
                                SetCondition(op, condition);
                        }
                        else
                        {
                            //For 64Bit compare higher part first only if there is a difference skip lower part compare and jump directly to the end of compare code
                            SetOptimizeJump(op, false);
                            // The high halves are compared with the signed or unsigned condition
                            // of the type. The low halves always compare unsigned because they
                            // carry no sign bit. For example, -1 against -2 has equal high halves,
                            // and the low halves 0xFFFFFFFF > 0xFFFFFFFE, so the result is
                            // greater.
                            bool signedComp = Adapter.IsSigned(tc);
                            TypeClass tcMax = TypeClass.DWORD;
                            if (signedComp)
                                tcMax = TypeClass.DINT;
                            Condition condition = m_cpu.TranslateCondition(cmp, signedComp);       //Compare of higher part is signed or unsigned
                            Condition conditionLow = m_cpu.TranslateCondition(cmp, false);       //Compare of lower part is allways unsigend
                            string label = Adapter.MakeUniqueLabel("__LCompareRMEnd__");
                            m_cpu.CodeRegMemOp(cmp, tcMax, Register.ECX, location.Area, location.Offset + 4);               //Higher part signed/unsigned
                            // When the high halves differ, the jump to the label is taken and ECX
                            // keeps the high-half result. For 0x1_00000000 > 0x0_FFFFFFFF, the
                            // high halves give 1 > 0, which is true. The low halves (0 vs
                            // 0xFFFFFFFF) would have said less, so they are skipped.
                            m_cpu.CodeSetcc(condition, Register.ECX);
                            //Check if higher part is equal
                            GenerateJump(Condition.NE, label, false);
                            // This point is reached only with equal high halves. The low
                            // comparison then decides, and it overwrites ECX with the unsigned
                            // result.
                            m_cpu.CodeRegMemOp(cmp, TypeClass.DWORD, Register.EAX, location.Area, location.Offset);         //Lower part UNSIGNED
                            m_cpu.CodeSetcc(conditionLow, Register.ECX);
                            m_cpu.DefineLabel(label);
                            // Both paths meet here with the 0/1 result in ECX, which is moved to
                            // EAX where the other comparison paths leave their result.
                            m_cpu.CodeMove(Register.EAX, Register.ECX);
                        }
                        return true;
                    }
            }
            return false;
        }
    }
}
