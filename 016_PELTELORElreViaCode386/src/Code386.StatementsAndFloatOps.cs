namespace PELTELOR.ElreVia.Code386
{
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Utilities;
    using System;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using System.Runtime.CompilerServices;

    public partial class Code386 : ICodegenerator4, ICodegenerator3, ICodegenerator2, ICodegenerator, IDisassembler2, IDisassembler
    {
        /// <summary>
        /// Lays the loop out as start label, body, condition label, a conditional branch back to
        /// the start, then the end label, so the body always runs once before the condition is
        /// first tested.
        /// </summary>
        public bool Generate(IRepeatStatement repeat)
        {
            string stRepeat = this.Adapter.GetOperatorText(Operator.REPEAT);
            if (this.m_bDisassemble)
            {
                this.AppendComment(stRepeat);
            }
            string stStartLabel = this.DefineLabel(this.Adapter.MakeUniqueLabel(stRepeat));
            // The condition label is the CONTINUE target, so CONTINUE inside a REPEAT goes
            // straight to the UNTIL test instead of restarting the body.
            string stCondLabel = this.Adapter.MakeUniqueLabel(stRepeat + "__COND");
            string stEndRepeat = this.Adapter.GetOperatorText(Operator.END_REPEAT);
            string stEndLabel = this.Adapter.MakeUniqueLabel(stEndRepeat);
            // The enclosing loop's labels are kept in locals and put back after the body; without
            // this an EXIT following this loop would still jump to this loop's end.
            string stOuterExitLabel = this.m_stExitLabel;
            this.m_stExitLabel = stEndLabel;
            string stOuterContinueLabel = this.m_stContinueLabel;
            this.m_stContinueLabel = stCondLabel;
            this.AdapterGenerate((IExprement)repeat.Controlled);
            this.m_stExitLabel = stOuterExitLabel;
            this.m_stContinueLabel = stOuterContinueLabel;
            // The breakpoint is attached to the UNTIL condition just before its test code, so
            // stopping there happens on every iteration's test.
            this.m_cpu.DefineBreakpoint(repeat.Condition);
            if (this.m_bDisassemble)
            {
                string stUntil = string.Format("{0} ({1})", this.Adapter.GetOperatorText(Operator.UNTIL), repeat.Condition.ToString());
                this.AppendComment(stUntil);
            }
            this.DefineLabel(stCondLabel);
            // Branches back to the start label under control of the condition; falling through
            // reaches the end label, which is also the EXIT target.
            this.GenerateConditionalJump(repeat.Condition, stStartLabel, true);
            if (this.m_bDisassemble)
            {
                this.AppendComment(stEndRepeat);
            }
            this.DefineLabel(stEndLabel);
            return true;
        }

        /// <summary>
        /// Jumps to the end label installed by the innermost enclosing loop; outside any loop the
        /// field is null and only the DebugAssert reports it.
        /// </summary>
        public bool Generate(IExitStatement exit)
        {
            this.DebugAssert(this.m_stExitLabel != null, "Exit label not defined!");
            this.GenerateJump(this.m_stExitLabel);
            return true;
        }

        /// <summary>
        /// Jumps to the label the innermost loop chose for CONTINUE: the UNTIL test for REPEAT, the
        /// counter step for FOR.
        /// </summary>
        public bool Generate(IContinueStatement cont)
        {
            this.DebugAssert(this.m_stContinueLabel != null, "Continue label not defined!");
            this.GenerateJump(this.m_stContinueLabel);
            return true;
        }

        /// <summary>
        /// Produces no machine code; the source comment only reaches the disassembly listing,
        /// wrapped in (* *).
        /// </summary>
        public bool Generate(ICommentStatement comment)
        {
            if (this.m_bDisassemble)
            {
                this.AppendComment("(*" + comment.Text + "*)");
            }
            return true;
        }

        public bool Generate(IPragmaStatement pragma)
        {
            return true;
        }

        /// <summary>
        /// Expects the switch value already in EAX, plus ECX for classes where Use2Reg holds, and
        /// the CASE label already recorded for this range by Generate(ICaseLabelStatement). Each
        /// bound skips to the local end label when the value is outside it; otherwise control jumps
        /// to the shared CASE label. Example: range 3..7 with switch value 9 passes the LT 3 test,
        /// fails GT 7 and lands on the end label, falling into the next comparison.
        /// </summary>
        public bool Generate(ICaseRangeExpression caserange)
        {
            string stEndLabel = this.Adapter.MakeUniqueLabel("ENDLABEL");
            TypeClass tClass = caserange.Low.Type.Class;
            Int64Union union = new Int64Union();
            if (caserange.Low.IsLiteral)
            {
                // A literal bound is compared as an immediate, so no register juggling is needed.
                union.m_ulong = this.GetLiteral(caserange.Low.Literal(this.m_scope));
                this.m_cpu.CodeCaseLabel(Operator.LT, tClass, union, stEndLabel);
            }
            else
            {
                // For a computed bound the switch value is parked in ESI (and EDI), the bound is
                // evaluated into EAX (and ECX), then the exchange restores the switch value to
                // EAX/ECX and leaves the bound in ESI/EDI for the register form of CodeCaseLabel.
                this.m_cpu.CodeMove(Register.ESI, Register.EAX);
                if (this.Use2Reg(tClass))
                {
                    this.m_cpu.CodeMove(Register.EDI, Register.ECX);
                }
                this.AdapterGenerate(caserange.Low);
                this.m_cpu.CodeExchange(Register.EAX, Register.ESI);
                if (this.Use2Reg(tClass))
                {
                    this.m_cpu.CodeExchange(Register.ECX, Register.EDI);
                }
                this.m_cpu.CodeCaseLabel(Operator.LT, tClass, stEndLabel);
            }
            // The class is re-read from the high bound, since both bounds carry their own type and
            // may need a different register count.
            tClass = caserange.High.Type.Class;
            if (caserange.High.IsLiteral)
            {
                union.m_ulong = this.GetLiteral(caserange.High.Literal(this.m_scope));
                this.m_cpu.CodeCaseLabel(Operator.GT, tClass, union, stEndLabel);
            }
            else
            {
                this.m_cpu.CodeMove(Register.ESI, Register.EAX);
                if (this.Use2Reg(tClass))
                {
                    this.m_cpu.CodeMove(Register.EDI, Register.ECX);
                }
                this.AdapterGenerate(caserange.High);
                this.m_cpu.CodeExchange(Register.EAX, Register.ESI);
                if (this.Use2Reg(tClass))
                {
                    this.m_cpu.CodeExchange(Register.ECX, Register.EDI);
                }
                this.m_cpu.CodeCaseLabel(Operator.GT, tClass, stEndLabel);
            }
            // The label was recorded just before this range was generated; it is cleared
            // afterwards so the body pass in Generate(ICaseStatement) doesn't define it a second
            // time through the range's own entry.
            this.GenerateJump(this.GetLabel(caserange));
            this.SetLabel(caserange, null);
            this.DefineLabel(stEndLabel);
            return true;
        }

        /// <summary>
        /// Builds the jump tables for a CASE from its literal labels and gives each entry a unique
        /// label. Recording those labels with SetLabel is what makes Generate(ICaseLabelStatement)
        /// skip a comparison for that literal and lets the body pass in Generate(ICaseStatement)
        /// define them at the right case body, so this must run before the case labels are
        /// generated.
        /// </summary>
        public void GenerateJumpTable(ICaseStatement casest)
        {
            TypeClass sClass = casest.Switch.Type.Class;
            IJumpTable[] jumpTables = this.Adapter.MakeJumpTables(casest, 5);
            for (int k = 0; k < jumpTables.Length; k++)
            {
                CompiledCode.JumpTable jTable = new CompiledCode.JumpTable(sClass, jumpTables[k].Start, jumpTables[k].End);
                for (int m = 0; m < jumpTables[k].Count; m++)
                {
                    // The table index suffix keeps the label readable per table; MakeUniqueLabel
                    // already guarantees uniqueness.
                    string stLabel = this.Adapter.MakeUniqueLabel("JT") + "_" + k.ToString();
                    Int64Union union = new Int64Union();
                    union.m_ulong = this.GetLiteral(jumpTables[k][m].Literal(this.m_scope));
                    // The literal is read back as signed to check it falls within the table's
                    // Start..End range that MakeJumpTables chose.
                    this.DebugAssert((union.m_long >= jTable.Start) && (union.m_long <= jTable.End), "Unknown jumptable entry");
                    this.SetLabel(jumpTables[k][m], stLabel);
                    jTable.AddLabel(stLabel, union.m_long);
                }
                this.m_cpu.AppendJumpTable(jTable);
            }
        }

        /// <summary>
        /// Emits, for each expression of one case label, a comparison of the switch value that
        /// branches to a single CASE label shared by the whole label. Literals that already have a
        /// jump-table label are skipped; ranges get the shared label recorded first and then emit
        /// their own bound checks. The shared label is recorded on the statement only when at least
        /// one branch targets it, so a label fully served by jump tables leaves nothing to define
        /// later.
        /// </summary>
        public bool Generate(ICaseLabelStatement caselabel)
        {
            bool bLabelUsed = false;
            string label = this.Adapter.MakeUniqueLabel("CASE");
            for (int i = 0; i < caselabel.cases.Length; i++)
            {
                // ToString is only computed for disassembly comments; otherwise the string stays
                // empty and unused.
                string stCase = string.Empty;
                if (this.m_bDisassemble)
                {
                    stCase = caselabel.cases[i].ToString();
                }
                TypeClass tClass = caselabel.cases[i].Type.Class;
                if (caselabel.cases[i].IsLiteral)
                {
                    // A non-null label here means GenerateJumpTable already placed this literal in
                    // a table, so no comparison is needed.
                    if (this.GetLabel(caselabel.cases[i]) == null)
                    {
                        if (this.m_bDisassemble)
                        {
                            this.AppendComment(stCase);
                        }
                        Int64Union union = new Int64Union();
                        union.m_ulong = this.GetLiteral(caselabel.cases[i].Literal(this.m_scope));
                        this.m_cpu.CodeCaseLabel(Operator.EQ, tClass, union, label);
                        bLabelUsed = true;
                    }
                }
                else
                {
                    if (this.m_bDisassemble)
                    {
                        this.AppendComment(stCase);
                    }
                    // SetLabel must precede AdapterGenerate for a range, because
                    // Generate(ICaseRangeExpression) reads this label to choose its jump target.
                    if (caselabel.cases[i] is ICaseRangeExpression)
                    {
                        this.SetLabel(caselabel.cases[i], label);
                    }
                    if (!(caselabel.cases[i] is ICaseRangeExpression))
                    {
                        // Same ESI/EDI save-and-exchange as for computed range bounds: the switch
                        // value ends up back in EAX/ECX with the evaluated case value in ESI/EDI
                        // for the register compare.
                        this.m_cpu.CodeMove(Register.ESI, Register.EAX);
                        if (this.Use2Reg(tClass))
                        {
                            this.m_cpu.CodeMove(Register.EDI, Register.ECX);
                        }
                        this.AdapterGenerate(caselabel.cases[i]);
                        this.m_cpu.CodeExchange(Register.EAX, Register.ESI);
                        if (this.Use2Reg(tClass))
                        {
                            this.m_cpu.CodeExchange(Register.ECX, Register.EDI);
                        }
                        this.m_cpu.CodeCaseLabel(Operator.EQ, tClass, label);
                    }
                    else
                    {
                        this.AdapterGenerate(caselabel.cases[i]);
                    }
                    bLabelUsed = true;
                }
            }
            if (bLabelUsed)
            {
                this.SetLabel(caselabel, label);
            }
            return true;
        }

        /// <summary>
        /// Order matters: evaluate the switch, build jump tables, emit all label comparisons, then
        /// the else branch or a jump to the end, and finally each body preceded by every label that
        /// can reach it. The comparisons all fall through to the else code when nothing matches.
        /// </summary>
        public bool Generate(ICaseStatement casest)
        {
            string operatorText = this.Adapter.GetOperatorText(Operator.CASE);
            string stDo = this.Adapter.GetOperatorText(Operator.DO);
            if (this.m_bDisassemble)
            {
                string stComment = string.Format("{0} ({1}) {2}", operatorText, casest.Switch.ToString(), stDo);
                this.AppendComment(stComment);
            }
            string stEndLabel = this.Adapter.MakeUniqueLabel("END_CASE");
            // The comparisons generated below assume the switch value stays in EAX (and ECX for
            // two-register classes) from here on.
            this.AdapterGenerate(casest.Switch);
            this.GenerateJumpTable(casest);
            ICase[] cases = casest.Cases;
            foreach (ICase iCase in cases)
            {
                this.AdapterGenerate(iCase.Label);
            }
            // Both branches end in a jump to the end label, so execution never falls from the
            // comparisons or the else body into the first case body.
            if (casest.Else != null)
            {
                if (this.m_bDisassemble)
                {
                    this.AppendComment(this.Adapter.GetOperatorText(Operator.CASE_ELSE));
                }
                this.m_cpu.DefineBreakpoint(casest.Else);
                this.AdapterGenerate((IExprement)casest.Else);
                this.GenerateJump(stEndLabel);
            }
            else
            {
                this.GenerateJump(stEndLabel);
            }
            int nCase = 0;
            while (nCase < cases.Length)
            {
                ICase currentCase = cases[nCase];
                // The shared CASE label from Generate(ICaseLabelStatement); null when every entry
                // of this label went to a jump table.
                string stLabel = this.GetLabel(currentCase.Label);
                if (stLabel != null)
                {
                    this.DefineLabel(stLabel);
                }
                for (int j = 0; j < currentCase.Label.cases.Length; j++)
                {
                    // Defines the per-entry labels, which are the jump-table labels; range entries
                    // were cleared after use and yield null here.
                    string stCaseLabel = this.GetLabel(currentCase.Label.cases[j]);
                    if (stCaseLabel != null)
                    {
                        this.DefineLabel(stCaseLabel);
                    }
                }
                this.m_cpu.DefineBreakpoint(currentCase.Controlled);
                this.AdapterGenerate((IExprement)currentCase.Controlled);
                // The last body is directly followed by the end label, so its jump is omitted.
                if (nCase != (cases.Length - 1))
                {
                    this.GenerateJump(stEndLabel);
                }
                nCase++;
            }
            if (this.m_bDisassemble)
            {
                this.AppendComment(this.Adapter.GetOperatorText(Operator.END_CASE));
            }
            this.DefineLabel(stEndLabel);
            return true;
        }

        /// <summary>
        /// Initialises the counter once, then loops: start label, test against the upper bound that
        /// jumps to the end label, body, a step label that also serves as CONTINUE target, the
        /// counter update, and a jump back to the start.
        /// </summary>
        public bool Generate(IForStatement forloop)
        {
            string operatorText = this.Adapter.GetOperatorText(Operator.FOR);
            string stEndFor = this.Adapter.GetOperatorText(Operator.END_FOR);
            if (this.m_bDisassemble)
            {
                string stFormat = "{0} {1} TO {2} BY {3} DO";
                // The BY part is optional; when null the comment shows an empty step.
                object[] args = new object[] { operatorText, forloop.CounterStart.ToString(), forloop.UpperBound.ToString(), (forloop.By != null) ? forloop.By.ToString() : string.Empty };
                string stComment = string.Format(stFormat, args);
                this.AppendComment(stComment);
            }
            // Any XMM register left by the initial assignment is released, since its value is not
            // needed after being stored.
            XMMRegister reg = this.AdapterGenerate(forloop.CounterStart);
            this.FreeLeftOverRegister(reg);
            string stEndLabel = this.Adapter.MakeUniqueLabel(stEndFor);
            string stCountLabel = this.Adapter.MakeUniqueLabel(operatorText + "__COUNT");
            string stStartLabel = this.DefineLabel(this.Adapter.MakeUniqueLabel(operatorText));
            // The breakpoint sits on the upper bound so stopping happens at each loop test.
            this.m_cpu.DefineBreakpoint(forloop.UpperBound);
            this.GenerateConditionalJump(forloop.Condition, stEndLabel, true);
            string stOuterExitLabel = this.m_stExitLabel;
            this.m_stExitLabel = stEndLabel;
            string stOuterContinueLabel = this.m_stContinueLabel;
            this.m_stContinueLabel = stCountLabel;
            this.AdapterGenerate((IExprement)forloop.Controlled);
            this.m_stExitLabel = stOuterExitLabel;
            this.m_stContinueLabel = stOuterContinueLabel;
            this.DefineLabel(stCountLabel);
            if (forloop.By != null)
            {
                this.m_cpu.DefineBreakpoint(forloop.By);
            }
            // The Counter expression performs the step; its leftover XMM register is released just
            // like the initialisation's.
            reg = this.AdapterGenerate(forloop.Counter);
            this.FreeLeftOverRegister(reg);
            this.GenerateJump(stStartLabel);
            this.DefineLabel(stEndLabel);
            if (this.m_bDisassemble)
            {
                this.AppendComment(stEndFor);
            }
            return true;
        }

        /// <summary>
        /// Non-scalar values are copied through memory; scalar values are generated as a value and
        /// then stored via the LValue. The XMM register produced by the RValue is put on TopOfStack
        /// so the store generated for the LValue can pick it up.
        /// </summary>
        public bool Generate(IAssignmentExpression assign)
        {
            string stComment;
            if (this.m_bDisassemble)
            {
                stComment = ((IExprement)assign).ToString();
                this.AppendComment(stComment);
            }
            TypeClass tClass = assign.LValue.Type.Class;
            XMMRegister reg = null;
            if (!this.Adapter.IsScalar(tClass))
            {
                // The source address ends up in ESI and the target address in EDI, each claimed
                // with UseReg while the other side is generated and released with FreeReg after
                // the copy.
                this.AdapterGenerate(assign.RValue);
                this.m_cpu.UseReg(Register.ESI);
                this.m_cpu.CodeMove(Register.ESI, Register.EAX);
                this.AdapterGenerate(assign.LValue);
                this.m_cpu.UseReg(Register.EDI);
                this.m_cpu.CodeMove(Register.EDI, Register.EAX);
                uint nSourceSize = (uint)assign.RValue.Type.DeRefType.Size(this.Scope);
                uint nCopySize = (uint)assign.LValue.Type.DeRefType.Size(this.Scope);
                // Copies the smaller of the two sizes. Example: a 12-byte source into an 8-byte
                // target copies 8 bytes, and a 4-byte source into an 8-byte target copies 4.
                if (nSourceSize <= nCopySize)
                {
                    nCopySize = nSourceSize;
                }
                this.m_cpu.CodeMemcopy(Register.EDI, Register.ESI, nCopySize, tClass);
                this.m_cpu.FreeReg(Register.EDI);
                this.m_cpu.FreeReg(Register.ESI);
            }
            else
            {
                // Under the version flag, whether this assignment is a statement is captured
                // before the RValue is generated and pushed as attributes around the LValue
                // generation, then popped again.
                bool isLval = false;
                if (this.bVersionGreaterEqualV34100)
                {
                    isLval = this.IsStatement();
                }
                reg = this.AdapterGenerate(assign.RValue, false);
                if (this.bVersionGreaterEqualV34100)
                {
                    this.PushAttributes(isLval);
                }
                if (this.m_bSSE2)
                {
                    this.TopOfStack.XMMRegister = reg;
                }
                this.Adapter.Generate(assign.LValue);
                if (this.bVersionGreaterEqualV34100)
                {
                    this.PopAttributes();
                }
            }
            // Runs for both branches; in the non-scalar branch reg is still null, so TopOfStack is
            // left with no XMM register.
            if (this.m_bSSE2)
            {
                this.TopOfStack.XMMRegister = reg;
            }
            return true;
        }

        /// <summary>
        /// Generates a real operation on the x87 stack; returns false without emitting anything
        /// when the FPU is unavailable or the operator is not handled.
        /// </summary>
        private bool GenerateFPUOp(IOperatorExpression op, int[] anNestingDepths, TypeClass tcOperator)
        {
            if (!this.m_bFPU)
            {
                this.DebugAssert(false, "Unsupported real operation");
                return false;
            }
            int length = op.Operands.Length;
            switch (op.Code)
            {
                case Operator.EQ:
                case Operator.NE:
                case Operator.GE:
                case Operator.GT:
                case Operator.LE:
                case Operator.LT:
                case Operator.LT_ASSIGN:
                case Operator.GT_ASSIGN:
                case Operator.LE_ASSIGN:
                case Operator.GE_ASSIGN:
                case Operator.EQ_ASSIGN:
                case Operator.NE_ASSIGN:
                {
                    this.DebugAssert(length == 2, "2 operands expected");
                    Condition uc = Condition.VOID;
                    // When operand 0 is deeper it is pushed first, so the compare sees the
                    // operands swapped and the condition is mirrored: LT becomes GT, LE becomes GE
                    // and so on, using unsigned conditions that read the flags an FPU compare
                    // leaves. Example: a < b with a deeper is emitted as the test b > a.
                    if (anNestingDepths[0] > anNestingDepths[1])
                    {
                        this.AdapterGenerate(op.Operands[0]);
                        this.AdapterGenerate(op.Operands[1]);
                        switch (op.Code)
                        {
                            case Operator.EQ:
                            case Operator.EQ_ASSIGN:
                                uc = Condition.EQ;
                                break;

                            case Operator.NE:
                            case Operator.NE_ASSIGN:
                                uc = Condition.NE;
                                break;

                            case Operator.LT:
                            case Operator.LT_ASSIGN:
                                uc = Condition.GT_UNSIGNED;
                                break;

                            case Operator.LE:
                            case Operator.LE_ASSIGN:
                                uc = Condition.GE_UNSIGNED;
                                break;

                            case Operator.GT:
                            case Operator.GT_ASSIGN:
                                uc = Condition.LT_UNSIGNED;
                                break;
                            case Operator.GE:
                            case Operator.GE_ASSIGN:
                                uc = Condition.LE_UNSIGNED;
                                break;
                            default:
                                this.DebugAssert(false, "Illegal Operator");
                                break;
                        }
                    }
                    else
                    {
                        // Operand 1 first puts operand 0 where the compare expects the left side,
                        // so TranslateCondition can use the operator as written.
                        this.AdapterGenerate(op.Operands[1]);
                        this.AdapterGenerate(op.Operands[0]);
                        uc = this.m_cpu.TranslateCondition(op.Code, false);
                    }
                    this.m_cpu.CodeFPUOp(op.Code, false);
                    // When a following conditional jump can consume the flags, only the condition
                    // is recorded; otherwise a 0/1 result is materialised in EAX with SETcc.
                    if (this.GetOptimizeJump(op))
                    {
                        this.SetCondition(op, uc);
                    }
                    else
                    {
                        this.m_cpu.CodeSetcc(uc, Register.EAX);
                    }
                    return true;
                }
                // Computes operand0 * operand1 + operand2 in fixed order, ignoring nesting depths.
                case Operator.MULADD:
                    this.AdapterGenerate(op.Operands[0]);
                    this.AdapterGenerate(op.Operands[1]);
                    this.m_cpu.CodeFPUOp(Operator.MUL, false);
                    this.AdapterGenerate(op.Operands[2]);
                    this.m_cpu.CodeFPUOp(Operator.ADD, false);
                    return true;

                case Operator.DIV:
                case Operator.MUL:
                case Operator.SUB:
                case Operator.ADD:
                case Operator.MIN:
                case Operator.MAX:
                case Operator.EXPT:
                case Operator.ATAN2:
                case Operator.HYPOT:
                case Operator.REM:
                    this.DebugAssert(length == 2, "2 operands expected");
                {
                    // bReverse tells CodeFPUOp the operands were pushed in swapped order, which
                    // changes the result for non-commutative operators such as SUB, DIV, REM, EXPT
                    // and ATAN2. Example: a - b with b deeper pushes b, then a, and sets the flag.
                    bool bReverse = false;
                    if (anNestingDepths[0] > anNestingDepths[1])
                    {
                        this.AdapterGenerate(op.Operands[0]);
                        this.AdapterGenerate(op.Operands[1]);
                    }
                    else
                    {
                        this.AdapterGenerate(op.Operands[1]);
                        this.AdapterGenerate(op.Operands[0]);
                        bReverse = true;
                    }
                    this.m_cpu.CodeFPUOp(op.Code, bReverse);
                    return true;
                }
                case Operator.NEG:
                case Operator.SQRT:
                case Operator.INC:
                case Operator.DEC:
                    this.DebugAssert(length == 1, "Only 1 operand expected");
                    this.AdapterGenerate(op.Operands[0]);
                    this.m_cpu.CodeFPUOp(op.Code, false);
                    return true;

                default:
                    this.DebugAssert(false, "Unsupported real operation");
                    return false;
            }
        }

        /// <summary>
        /// Generates a real operation with SSE2 registers, taking the value class from operand 0. A
        /// register-memory form is tried first through GenerateSSE2RegMemOp; only when it declines
        /// does the register-register code below run. Results are handed on through
        /// TopOfStack.XMMRegister.
        /// </summary>
        private bool GenerateSSE2Op(IOperatorExpression op, int[] anNestingDepths, TypeClass tcOperator)
        {
            this.DebugAssert(this.m_bSSE2, "Unsupported real operation");
            TypeClass tc = op.Operands[0].Type.DeRefType.Class;
            this.DebugAssert(this.Adapter.IsReal(tc), "Invalid real operation");
            if (this.GenerateSSE2RegMemOp(op, tcOperator))
            {
                return true;
            }
            int length = op.Operands.Length;
            switch (op.Code)
            {
                case Operator.EQ:
                case Operator.NE:
                case Operator.GE:
                case Operator.GT:
                case Operator.LE:
                case Operator.LT:
                case Operator.LT_ASSIGN:
                case Operator.GT_ASSIGN:
                case Operator.LE_ASSIGN:
                case Operator.GE_ASSIGN:
                case Operator.EQ_ASSIGN:
                case Operator.NE_ASSIGN:
                {
                    this.DebugAssert(length == 2, "2 operands expected");
                    XMMRegister result = null;
                    XMMRegister op2 = null;
                    // Unlike the FPU path, result and op2 always hold operands 0 and 1 whatever
                    // order they were generated in, so the condition is translated directly
                    // without mirroring.
                    if (anNestingDepths[0] > anNestingDepths[1])
                    {
                        result = this.AdapterGenerate(op.Operands[0]);
                        op2 = this.AdapterGenerate(op.Operands[1]);
                    }
                    else
                    {
                        op2 = this.AdapterGenerate(op.Operands[1]);
                        result = this.AdapterGenerate(op.Operands[0]);
                    }
                    this.m_SSE2Unit.CodeRROp(op.Code, tc, result, op2);
                    Condition condition = this.m_cpu.TranslateCondition(op.Code, false);
                    if (this.GetOptimizeJump(op))
                    {
                        this.SetCondition(op, condition);
                    }
                    else
                    {
                        this.m_cpu.CodeSetcc(condition, Register.EAX);
                    }
                    // Both registers are freed because a comparison's result lives in the flags or
                    // EAX, not in an XMM register.
                    this.m_SSE2Unit.FreeRegister(result);
                    this.m_SSE2Unit.FreeRegister(op2);
                    return true;
                }
                case Operator.SQRT:
                {
                    this.DebugAssert(length == 1, "Only 1 operand expected");
                    XMMRegister op3 = this.AdapterGenerate(op.Operands[0]);
                    // SQRT uses the same register as source and destination.
                    this.m_SSE2Unit.CodeRROp(op.Code, tc, op3, op3);
                    this.TopOfStack.XMMRegister = op3;
                    return true;
                }
                case Operator.DIV:
                case Operator.MUL:
                case Operator.SUB:
                case Operator.ADD:
                case Operator.MIN:
                case Operator.MAX:
                case Operator.EXPT:
                case Operator.ATAN2:
                case Operator.HYPOT:
                case Operator.REM:
                    this.DebugAssert(length == 2, "2 operands expected");
                {
                    XMMRegister op4 = null;
                    XMMRegister op5 = null;
                    if (anNestingDepths[0] > anNestingDepths[1])
                    {
                        op4 = this.AdapterGenerate(op.Operands[0]);
                        op5 = this.AdapterGenerate(op.Operands[1]);
                    }
                    else
                    {
                        op5 = this.AdapterGenerate(op.Operands[1]);
                        op4 = this.AdapterGenerate(op.Operands[0]);
                    }
                    // The left operand's register receives the result and is published on
                    // TopOfStack; the right operand's register is released.
                    this.m_SSE2Unit.CodeRROp(op.Code, tc, op4, op5);
                    this.m_SSE2Unit.FreeRegister(op5);
                    this.TopOfStack.XMMRegister = op4;
                    return true;
                }
                case Operator.MULADD:
                {
                    // The product register accumulates operand0 * operand1 and then adds operand
                    // 2; each helper register is freed right after use, so at most two XMM
                    // registers are live at once.
                    XMMRegister product = this.AdapterGenerate(op.Operands[0]);
                    XMMRegister factor = this.AdapterGenerate(op.Operands[1]);
                    this.m_SSE2Unit.CodeRROp(Operator.MUL, tc, product, factor);
                    this.m_SSE2Unit.FreeRegister(factor);
                    XMMRegister summand = this.AdapterGenerate(op.Operands[2]);
                    this.m_SSE2Unit.CodeRROp(Operator.ADD, tc, product, summand);
                    this.m_SSE2Unit.FreeRegister(summand);
                    this.TopOfStack.XMMRegister = product;
                    return true;
                }
                case Operator.NEG:
                case Operator.INC:
                case Operator.DEC:
                {
                    this.DebugAssert(length == 1, "Only 1 operand expected");
                    XMMRegister op6 = this.AdapterGenerate(op.Operands[0]);
                    // Unary operators pass null as the second register; the result replaces the
                    // operand in its own register.
                    this.m_SSE2Unit.CodeRROp(op.Code, tc, op6, null);
                    this.TopOfStack.XMMRegister = op6;
                    return true;
                }
                default:
                    this.DebugAssert(false, "Unsupported real operation");
                    return false;
            }
        }
    }
}
