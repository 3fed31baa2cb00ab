/*
 * Generates 16-bit x86 real-mode machine code for compiled POUs, acting as the target back end
 * that a code adapter calls while it walks each parse tree. The adapter's Generate calls come back
 * into the Generate overloads here, which emit instructions through a CPU186 emitter into a fresh
 * CompiledCode object for each POU. Values move in fixed registers: 16-bit values in AX, 32-bit
 * values and far pointers in CX:AX, and reals on the FPU stack, with DX, SI, DI, BX and ES used as
 * temporaries, index register and instance pointer. Control flow is built from unique labels and
 * conditional jumps, and per-expression attributes let a comparison hand a condition code to its
 * parent instead of producing 0 or 1. Shared state covers the loop exit and continue labels, the
 * statement-flag stack, the scratch offset and the instance-pointer flag set by the POU prolog.
 * Initialize must run before Generate, and the public jump methods near the end choose short or
 * near encodings and patch jump distances.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using CGC = PELTELOR.ElreVia.Core.LanguageModel.CGConstants;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Code186
{
    #region class Attributes
    /// <summary>
    /// Per-expression context that Code186 pushes while it generates call parameter assignments and
    /// assignment right-hand sides. Its only datum tells the store helpers whether the access
    /// belongs to a statement (true) or to an enclosing expression (false).
    /// </summary>
    class Attributes
    {
        public Attributes(bool bIsStatement)
        {
            m_bIsStatement = bIsStatement;
        }
        private bool m_bIsStatement;
        public bool IsStatement
        {
            get { return m_bIsStatement; }
            set { m_bIsStatement = value; }
        }
    }
    #endregion class Attributes

    #region class Code186

    /// <summary>
    /// class or code generator for x86 real mode
    /// </summary>
    [TypeGuid("{E87EEB26-3006-44df-8E13-D4862B7890F9}")]
    public class Code186 : ICodegenerator, ICodegenerator2, ICodegenerator3, ICodegenerator4, ICodeRelocater
    {
        private ICodeAdapter m_codeadapter;
        /// <summary>
        /// Get adapter instance to call methodes
        /// </summary>
        private ICodeAdapter Adapter
        {
            // Set once by Initialize. Every Adapter.Generate call passes a subexpression or
            // statement back to this adapter for dispatch.
            get { return m_codeadapter; }
        }
        /// <summary>
        /// Get adapter instance to call methodes
        /// </summary>
        private ICodeAdapter5 Adapter5
        {
            // Null when the adapter does not implement ICodeAdapter5. LoadLiteral then encodes
            // string literals itself with the .NET encodings.
            get { return m_codeadapter as ICodeAdapter5; }
        }

        private IScope m_scope;
        /// <summary>
        /// Get scope instance to call methodes
        /// </summary>
        private IScope Scope
        {
            // Used to resolve data locations, literal values and type sizes. It is set once by
            // Initialize.
            get { return m_scope; }
        }
        /// <summary>
        /// area reserved via IsScratch
        /// </summary>
        private int m_nScratchOffset;
        /// <summary>
        /// Size of the callee area at the top of the frame. The prolog sets it to sign.CalleeSize
        /// and Generate resets it to 0 for each POU. Scratch pads for structured call results are
        /// addressed at BP-(ScratchOffset+call.ScratchOffset).
        /// </summary>
        private int ScratchOffset
        {
            get { return m_nScratchOffset; }
            set { m_nScratchOffset = value; }
        }

        /// <summary>
        /// Code container of the POU being generated. It is replaced at the start of each Generate
        /// and shared with m_cpu, so both write into the same object.
        /// </summary>
        private CompiledCode m_code;

        /// <summary>
        /// Instruction emitter, created by Initialize. It also tracks register use, labels,
        /// breakpoints and the number of FPU stack entries, and every emitted instruction goes
        /// through it.
        /// </summary>
        private CPU186 m_cpu;

        /// <summary>
        /// Jump target for EXIT in the innermost loop. Loops save and restore it around their
        /// bodies so that nested loops see their own label, and the prolog and epilog set it to
        /// null.
        /// </summary>
        private string m_stExitLabel;
        /// <summary>
        /// Jump target for CONTINUE in the innermost loop, saved and restored like the exit label.
        /// It points at the condition test for REPEAT, at the loop start for WHILE and at the
        /// counter step for FOR.
        /// </summary>
        private string m_stContinueLabel;
        /// <summary>
        /// Set by the prolog when the POU is a function block, which means ES:BX holds the instance
        /// pointer. Reentrance-safe calls then push ES before the call and pop it afterwards.
        /// </summary>
        private bool m_bInstancePointerUsed;
        /// <summary>
        /// 24-bit mode flag read from the target settings and copied into the CPU emitter.
        /// </summary>
        private bool m_b24BitMode;
        private bool m_bInternalPointerOp;

        #region ICodegenerator Member

        public bool GetProperty(CodegeneratorProperties cgpProperty)
        {
            // Only ManagedComparison is reported as supported; every other property query answers
            // false.
            if (cgpProperty == CodegeneratorProperties.ManagedComparison)
                return true;
            return false;
        }

        public void Setup(ITargetSettings targetSettings)
        {
            // Setup may run before or after Initialize. The flag is stored here and copied into
            // the emitter now if the emitter already exists, or later by Initialize. Null settings
            // leave the previous value unchanged.
            if (targetSettings != null)
            {
                m_b24BitMode = targetSettings.GetBoolValue("codegenerator\\24 bit mode", false);
                if (m_cpu != null)
                {
                    m_cpu.b24BitMode = m_b24BitMode;
                }
            }
        }

        public void Initialize(ICodeAdapter codeadapter, IScope scope)
        {
            // Must run before any Generate call, because every emitter call goes through the m_cpu
            // created here. m_bFPU is passed with its current value.
            m_codeadapter = codeadapter;
            m_scope = scope;
            m_cpu = new CPU186(this.Adapter, this, m_bFPU);
            m_cpu.b24BitMode = m_b24BitMode;
        }

        public void StartGeneration()
        {
        }

        public void EndGeneration()
        {
        }

        public bool MotorolaByteOrder
        {
            // False: x86 stores multi-byte values with the least significant byte first, and the
            // word splits in this class (low word at offset, high word at offset+2) follow that
            // order.
            get { return false; }
        }

        /// <summary>
        /// Generates the machine code for a POU and its code elements.
        /// </summary>
        /// <param name="cpou">The POU.</param>
        /// <param name="bKeepCodeList">Flag of the codegenerator caller to allow direct displacement.</param>
        public void Generate(ICompiledPOU cpou, bool bKeepCodeList)
        {
            // Each POU starts with an empty statement stack, so IsStatement answers false at the
            // top level.
            this.m_AttributStack.Clear();

            // new CompiledCode for this POU
            m_code = new CompiledCode();
            // The POU receives the new container before any code is emitted, and the emitter is
            // pointed at the same object two lines below.
            cpou.CompiledCode = m_code;
            // FPU code is enabled for every POU, so Use2Reg treats reals as single FPU values and
            // real operators go to GenerateFPUOp.
            m_bFPU = true;
            m_cpu.CompiledCode = m_code;

            m_nScratchOffset = 0;

            // The order matters: CPU start, prolog (frame and saved registers), body through the
            // adapter, epilog (restores in reverse and returns), then CPU end. The epilog pops
            // exactly what the prolog pushed.
            m_cpu.StartGeneration();  // called for each POU
            GeneratePOUProlog(cpou);

            Adapter.Generate(cpou.ParseTree);

            GeneratePOUEpilog(cpou);
            m_cpu.EndGeneration(cpou as ICompiledPOU5);  // called for each POU

            // Every PushAttributes in the body must have been matched by a PopAttributes.
            DebugAssert(m_AttributStack.Count == 0, "Attributstack not clear!");

            // Hands the collected entries and this generator to the container to finish the POU's
            // code; bKeepCodeList is forwarded unchanged.
            m_code.Generate( this, cpou, null, bKeepCodeList);
        } // Generate

        /// <summary>
        /// push new Attributes for a expression
        /// </summary>
        /// <param name="bIsStatement">flag, this expression is a statement</param>
        private void PushAttributes(bool bIsStatement)
        {
            // Called with true around the input and output assignments of calls and with false
            // around the right side of a scalar assignment. Nested accesses see only the innermost
            // entry.
            this.m_AttributStack.Push(new Attributes(bIsStatement));
        }

        /// <summary>
        /// remove Attributes for a expression from the stack
        /// </summary>
        private void PopAttributes()
        {
            // Must pair with PushAttributes; Generate asserts that the stack is empty at the end
            // of each POU.
            this.m_AttributStack.Pop();
        }

        /// <summary>
        /// Returns the innermost entry's flag. With nothing pushed it returns false, so accesses
        /// outside any pushed context count as parts of expressions.
        /// </summary>
        private bool IsStatement()
        {
            if (this.m_AttributStack.Count == 0)
                return false;
            Attributes attr = this.m_AttributStack.Peek() as Attributes;
            return attr.IsStatement;
        }
        #endregion

        #region ICodegenerator2 Member

        /// <summary>
        /// define the next instruction to be address by the label given.
        /// </summary>
        /// <param name="stLabel"></param>
        /// <returns>defined label (maybe changed by the codegenerator).</returns>
        private string DefineLabel(string stLabel)
        {
            // Returns the name the emitter actually defined, which may differ from the request.
            // The loops keep this returned name for their backward jumps and CONTINUE targets.
            return m_cpu.DefineLabel(stLabel);
        }

        /// <summary>
        /// append a label /distance containing instruction
        /// </summary>
        /// <param name="stLabel"></param>
        /// <returns>use label (maybe changed by the codegenerator).</returns>
        private string UseLabel(string stLabel)
        {
            // Returns the possibly changed label name for the caller to use.
            return m_cpu.UseLabel(stLabel);
        }

        private void DebugAssert(bool bAssert, string stMessage)
        {
            // Every consistency check in this class goes through the emitter's assertion.
            m_cpu.DebugAssert(bAssert, stMessage);
        }

        private int AppendComment(string stComment)
        {
            // Adds a source-level comment entry to the emitted code. The returned value is ignored
            // by all callers in this class.
            return m_cpu.AppendComment(stComment);
        }
        #endregion

        #region ICodegenerator3 Member

        /// <summary>
        /// The number of bytes occupied by the return value of a function on the stack.
        /// </summary>
        public int StackDisplacement
        {
            // 6 = saved BP (2) + return offset IP (2) + return segment CS (2), the frame header of
            // a far call in real mode.
            get { return 6; } // bp + return offset CS:IP
        }

        /// <summary>
        /// The number of bytes between the start of a parameter list and the first parameter on the stack.
        /// </summary>
        public int ParameterDisplacement
        {
            // The first parameter begins right at the start of the parameter list.
            get { return 0; }
        }

        public void Generate(ISequenceStatement seq)
        {
            // A breakpoint position is recorded before each statement. After each statement the
            // FPU stack must be empty, so no real value may leak from one statement into the next.
            IStatement[] aStatements = seq.Statements;
            for (int i = 0; i < aStatements.Length; i++)
            {
                m_cpu.DefineBreakpoint(aStatements[i]);
                Adapter.Generate(aStatements[i]);
                DebugAssert(m_cpu.FPUEntries == 0, "FPU stack not clear");
            }
        }

        /// <summary>
        /// generate an expression statement
        /// </summary>
        /// <param name="expstat">expression statement</param>
        /// <returns>true - generation done </returns>
        public bool Generate(IExpressionStatement expstat)
        {
            // The expression leaves its value in AX, in CX:AX or on the FPU stack. A register
            // value can simply be abandoned, but an FPU value must be popped to keep the FPU stack
            // count at zero.
            Adapter.Generate(expstat.Expr);

            // a value left on the FPU stack by an expression statement is discarded
            if (m_cpu.FPUEntries > 0 && m_bFPU)
            {
                m_cpu.PopFPUEntry();
                DebugAssert(m_cpu.FPUEntries == 0, "FPU stack not clear");
            }

            return true;
        }

        /// <summary>
        /// generate a breakpoint statement
        /// </summary>
        /// <param name="bpstate">breakpoint statement</param>
        /// <returns>true - generation done (NOP) </returns>
        public bool Generate(IBreakPointStatement bpstate)
        {
            // Only records a breakpoint position; no instruction is emitted.
            m_cpu.DefineBreakpoint(bpstate);
            return true;
        }

        /// <summary>
        /// generate an expression of the keyword __THIS
        /// </summary>
        /// <param name="thisexp">expression</param>
        /// <param name="expInstead">expression which generation should be used instead of the thisexp expression</param>
        /// <returns>true - generation done </returns>
        public bool Generate(IThisExpression thisexp, IExpression expInstead)
        {
            // __THIS is generated entirely from the replacement expression supplied by the
            // adapter.
            Adapter.Generate(expInstead);
            return true;
        }

        /// <summary>
        /// check, if the result is like a scalar variable
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool IsLikeScalar(ICompiledType type)
        {
            // Without ICodeAdapter4 nothing counts as scalar-like, so non-scalar call results
            // always take the structured copy path in the call generators.
            if (this.Adapter is ICodeAdapter4)
            {
                ICodeAdapter4 cAdapter = this.Adapter as ICodeAdapter4;
                return cAdapter.IsLikeScalar(type);
            }
            else
                return false;
        }

        public void GenerateCallInstanceAccess(ICallInstanceExpression callinstexp)
        {
            // Keeps the instance pointer across a call. On write, the far pointer in CX:AX is
            // parked in SI:DI (DI offset, SI segment) and EDI is recorded as its location. On the
            // later read it is moved back into CX:AX, and both registers stay reserved in between.
            if (callinstexp.WriteAccess)
            {
                // The write must come first, while the recorded location is still null.
                DebugAssert(callinstexp.IntermediateValueLocation.ValueLocation == null, "CallInstanceAccess already generated");
                m_cpu.UseReg(Register.EDI);  // instance pointer low
                m_cpu.UseReg(Register.ESI);  // instance pointer high
                m_cpu.CodeMove(Register.EDI, Register.EAX);
                m_cpu.CodeMove(Register.ESI, Register.ECX);
                callinstexp.IntermediateValueLocation.ValueLocation = Register.EDI;
            }
            else
            {
                Register regInstanceAccess = (Register)callinstexp.IntermediateValueLocation.ValueLocation;
                // The read side expects the location recorded by the write.
                DebugAssert(regInstanceAccess == Register.EDI, "GenerateCallInstanceAccess");
                m_cpu.CodeMove(Register.EAX, Register.EDI);
                m_cpu.CodeMove(Register.ECX, Register.ESI);
            }
        }

        public void GenerateCall2(
            ICallExpression call,
            ISignature signToCall,
            KindOfCall calltype,
            IExpression expCallTarget,
            IAssignmentExpression expInstanceAssignment)
        {
            // Program calls and calls without an instance assignment are handled entirely by
            // GenerateCall. Everything else mirrors GenerateCall's function branch, except that
            // the instance assignment is generated after the registers are saved and the call
            // target must be a dereference.
            if (expInstanceAssignment == null || calltype == KindOfCall.ProgramCall)
            {
                GenerateCall(call, signToCall, calltype, expCallTarget);
                return;
            }

            // The call's source text is added to the code listing as a comment.
            String stComment = call.ToString();
            AppendComment(stComment);

            String stCallee = call.Callee.ToString();
            String stEndCall = null;

            // A call with a condition (a conditional ST call) is skipped when the condition is
            // false, by jumping to a unique end label that is defined at the very end of this
            // method.
            if (call.Condition != null)
            {
                // in ST make function call only if condition is true
                // generate jump depending on condition
                stEndCall = Adapter.MakeUniqueLabel(Adapter.GetOperatorText(Operator.AssignConditional));
                GenerateConditionalJump(call.Condition, stEndCall, true);
            }

            // save used scratch registers
            if (signToCall.GetFlag(SignatureFlag.ReentranceSafe))
            {
                // For reentrance-safe callees the caller saves DX and BX if they are in use, and
                // ES inside a function block, because the callee may change them. They are popped
                // in reverse order after the call.
                if (m_cpu.IsUsedReg(Register.EDX))
                    m_cpu.CodePush(Register.EDX);
                if (m_cpu.IsUsedReg(Register.EBX))
                    m_cpu.CodePush(Register.EBX);
                if (this.m_bInstancePointerUsed)
                    m_cpu.CodePush(SegmentRegister.ES);
            }

            // generate assignment to instance pointer
            Adapter.Generate(expInstanceAssignment);

            // Only method, function-block and function calls emit code here; for any other kind
            // only the register saves and restores remain.
            switch (calltype)
            {
                case KindOfCall.Method:
                case KindOfCall.FunctionBlock:
                case KindOfCall.Function:
                    {
                        // allocate stack frame
                        int nCalleeSize = signToCall.Size;

                        // The callee's address comes from the data location of the dereference.
                        // Any other target shape only fires the assertion, and no frame or call is
                        // emitted.
                        IDeRefAccessExpression deref;
                        deref = expCallTarget as IDeRefAccessExpression;
                        if (deref == null)
                        {
                            DebugAssert(false, "Unknown call target address");
                        }
                        else
                        {
                            // Reserves signToCall.Size bytes on the stack for the parameter frame
                            // before the inputs are generated, so the input assignments write into
                            // it. The frame is released by CodeClearStack after the outputs and
                            // the result have been read.
                            m_cpu.CodeAllocateStack(nCalleeSize);

                            int i;
                            // generate code for inputs
                            for (i = 0; i < call.InputAssigns.Length; ++i)
                            {
                                // Inputs are generated as statements, so their stores do not need
                                // to leave the value in a register.
                                PushAttributes(true);
                                Adapter.Generate(call.InputAssigns[i]);
                                PopAttributes();
                            }

                            // call method
                            if (signToCall.GetFlag(SignatureFlag.ReentranceSafe))
                            {
                                // save static chain
                                m_cpu.UseReg(Register.ESI);
                                // Sets SI = SP and pushes SS and then SI, which hands the callee a
                                // far pointer to the parameter frame. These 4 bytes are removed
                                // right after the call.
                                m_cpu.CodeMove(Register.ESI, Register.ESP);
                                m_cpu.CodePush(SegmentRegister.SS);
                                m_cpu.CodePush(Register.ESI);
                                m_cpu.FreeReg(Register.ESI);
                            }
                            IDataLocation dl = ((IExpression)deref).DataLocation(Scope);
                            // call relative or code segment
                            ushort ushSegment = 0;
                            // GetGlobalSegment translates the target's area and offset, and its
                            // out value is the operand handed to CodeCall.
                            m_cpu.GetGlobalSegment(dl.Offset, dl.Area, out ushSegment);
                            m_cpu.CodeCall(ushSegment);

                            if (signToCall.GetFlag(SignatureFlag.ReentranceSafe))
                            {
                                // Removes the 4-byte static-chain pointer pushed before the call.
                                m_cpu.CodeClearStack(4, true);
                            }

                            // save output values
                            for (i = 0; i < call.OutputAssigns.Length; ++i)
                            {
                                // Outputs are copied out of the frame as statements, while the
                                // frame is still allocated.
                                PushAttributes(true);
                                Adapter.Generate(call.OutputAssigns[i]);
                                PopAttributes();
                            }

                            // break up function return value
                            if (signToCall.Outputs.Length >= 1)
                            {
                                // Only the first output serves as the function result. It is read
                                // from the parameter frame before the frame is freed.
                                IVariable signoutput = signToCall.Outputs[0];
                                // A reference output keeps TypeClass.Reference; otherwise the
                                // class of its DeRefType is used.
                                TypeClass tcInput = signoutput.CompiledType.Class;
                                if (tcInput != TypeClass.Reference)
                                    tcInput = signoutput.CompiledType.DeRefType.Class;
                                TypeClass tcInputDeref = signoutput.CompiledType.DeRefType.Class;

                                // no scalar type
                                if (!Adapter.IsScalar(tcInput) && IsLikeScalar(signoutput.CompiledType))
                                {
                                    // A non-scalar type that the adapter reports as scalar-like is
                                    // read as a 4-byte DWord from the frame instead of being
                                    // copied.
                                    tcInput = TypeClass.DWord;
                                    tcInputDeref = TypeClass.DWord;
                                }

                                // resolve structured return value
                                if (!Adapter.IsScalar(tcInput))
                                {
                                    // calc address of scratch pad
                                    int iPad = m_cpu.UseReg(Register.ESI);
                                    // Structured result: it is copied from the frame into this
                                    // call's scratch pad in the caller's own frame, and the far
                                    // pointer to that pad becomes the call's value in CX:AX.
                                    m_cpu.CodeMove(Register.ESI, Register.EBP);
                                    // Destination offset BP-(ScratchOffset+call.ScratchOffset).
                                    // For example, a callee area of 8 and a call scratch offset of
                                    // 4 give SS:BP-12.
                                    m_cpu.CodeLoadAddress(Register.EAX, SegmentRegister.SS, BaseRegister.ESI, IndexRegister.NONE, -(ScratchOffset + call.ScratchOffset));
                                    m_cpu.CodeMove(Register.ECX, SegmentRegister.SS);
                                    m_cpu.CodePush(Register.ECX, Register.EAX);
                                    // The 4 bytes just pushed move the frame further from SP, so
                                    // the output's SP-relative offset grows by 4 on top of the
                                    // amount returned by UseReg.
                                    iPad += 4;
                                    m_cpu.CodeMove(Register.ESI, Register.ESP);
                                    // The source SS:(SP + output offset + iPad) goes into CX:AX.
                                    // The destination is the pointer pushed above, the same
                                    // arrangement as in the structured assignment.
                                    m_cpu.CodeLoadAddress(
                                        Register.EAX, SegmentRegister.SS,
                                        BaseRegister.ESI, IndexRegister.NONE,
                                        signoutput.DataLocation.Offset + iPad
                                        );
                                    m_cpu.CodeMove(Register.ECX, SegmentRegister.SS);
                                    int nSetSize = signoutput.CompiledType.DeRefType.Size(Scope);
                                    m_cpu.CodeMemcopy((uint)nSetSize, tcInput);
                                    // Popping restores the scratch-pad address into CX:AX as the
                                    // call's value and balances the stack again.
                                    m_cpu.CodePop(Register.EAX, Register.ECX);
                                    m_cpu.FreeReg(Register.ESI);
                                }
                                else
                                {
                                    // set value of function call
                                    m_cpu.UseReg(Register.ESI);
                                    m_cpu.CodeMove(Register.ESI, Register.ESP);
                                    // A 32-bit result is read as two words: low word into AX and
                                    // high word from offset+2 into CX.
                                    if (this.Use2Reg(tcInput))
                                    {
                                        m_cpu.CodeLoad(Register.EAX, TypeClass.Word,
                                            SegmentRegister.SS, BaseRegister.ESI,
                                            IndexRegister.NONE, signoutput.DataLocation.Offset
                                            );
                                        m_cpu.CodeLoad(Register.ECX, TypeClass.Word,
                                            SegmentRegister.SS, BaseRegister.ESI,
                                            IndexRegister.NONE, signoutput.DataLocation.Offset + 2
                                            );
                                    }
                                    else
                                    {
                                        // Other scalars are read in one load sized by the
                                        // dereferenced type class.
                                        m_cpu.CodeLoad(Register.EAX, tcInputDeref,
                                            SegmentRegister.SS, BaseRegister.ESI,
                                            IndexRegister.NONE, signoutput.DataLocation.Offset
                                            );
                                    }
                                    m_cpu.FreeReg(Register.ESI);
                                }
                            }

                            // free stack frame
                            m_cpu.CodeClearStack(nCalleeSize, false);
                            if (deref == null)
                            {
                                m_cpu.FreeReg(Register.EDI);
                            }
                        }
                    }
                    break;
            }

            // Restores in the reverse order of the saves, under the same conditions. The pops
            // therefore match the pushes only while IsUsedReg gives the same answers as before the
            // call.
            if (signToCall.GetFlag(SignatureFlag.ReentranceSafe))
            {
                if (this.m_bInstancePointerUsed)
                    m_cpu.CodePop(SegmentRegister.ES);
                if (m_cpu.IsUsedReg(Register.EBX))
                    m_cpu.CodePop(Register.EBX);
                if (m_cpu.IsUsedReg(Register.EDX))
                    m_cpu.CodePop(Register.EDX);
            }

            // conditional ST function call
            if (stEndCall != null)
            {
                // End label of a conditional call; a false condition jumps straight here.
                DefineLabel(stEndCall);
            }
        }

        public void GenerateCall(
            ICallExpression call,
            ISignature signToCall,
            KindOfCall calltype,
            IExpression expCallTarget)
        {
            // Calls without an instance assignment. Program calls generate their inputs, call the
            // program's code and generate their outputs. Method, function-block and function calls
            // also build a parameter frame, can pass a static chain, and fetch the first output as
            // the call's value. The call target must be a variable expression.
            String stComment = call.ToString();
            AppendComment(stComment);

            String stCallee = call.Callee.ToString();
            String stEndCall = null;

            // Same conditional-call skip as in GenerateCall2: a false condition jumps to the end
            // label.
            if (call.Condition != null)
            {
                // in ST make function call only if condition is true
                // generate jump depending on condition
                stEndCall = Adapter.MakeUniqueLabel(Adapter.GetOperatorText(Operator.AssignConditional));
                GenerateConditionalJump(call.Condition, stEndCall, true);
            }

            // save used scratch registers
            if (signToCall.GetFlag(SignatureFlag.ReentranceSafe))
            {
                // DX and BX are saved only when they are in use, and ES only when the prolog
                // loaded an instance pointer.
                if (m_cpu.IsUsedReg(Register.EDX))
                    m_cpu.CodePush(Register.EDX);
                if (m_cpu.IsUsedReg(Register.EBX))
                    m_cpu.CodePush(Register.EBX);
                if (this.m_bInstancePointerUsed)
                    m_cpu.CodePush(SegmentRegister.ES);
            }

            // Kinds not listed below emit nothing between the register save and the restore.
            switch (calltype)
            {
                // Program calls use no stack frame: inputs and outputs travel through their own
                // assignments before and after the call.
                case KindOfCall.ProgramCall:
                    {
                        int i;
                        // generate code for inputs
                        for (i = 0; i < call.InputAssigns.Length; ++i)
                        {
                            PushAttributes(true);
                            Adapter.Generate(call.InputAssigns[i]);
                            PopAttributes();
                        }

                        // resolve variable expression used as function call target
                        IVariableExpression ve = expCallTarget as IVariableExpression;
                        // A program call target must be a variable expression; any other target
                        // only fires the assertion.
                        if (ve == null)
                        {
                            DebugAssert(false, "Invalid program call");
                        }
                        else
                        {
                            IDataLocation dl = ((IExpression)ve).DataLocation(Scope);
                            // call relative or code segment
                            ushort ushSegment = 0;
                            // Looks up the callable's address from its area and offset; the out
                            // value is the CodeCall operand.
                            m_cpu.GetGlobalSegment(dl.Offset, dl.Area, out ushSegment);
                            m_cpu.CodeCall(ushSegment);

                            // save output values
                            for (i = 0; i < call.OutputAssigns.Length; ++i)
                            {
                                PushAttributes(true);
                                Adapter.Generate(call.OutputAssigns[i]);
                                PopAttributes();
                            }
                        }
                    }
                    break;
                case KindOfCall.Method:
                case KindOfCall.FunctionBlock:
                case KindOfCall.Function:
                    {
                        // allocate stack frame
                        int nCalleeSize = signToCall.Size;

                        // resolve variable expression used as function call target
                        IVariableExpression ve = expCallTarget as IVariableExpression;
                        // Unlike GenerateCall2, the target here is the variable expression itself.
                        if (ve == null)
                        {
                            DebugAssert(false, "Unknown call target address");
                        }
                        else
                        {
                            // The frame is sized from the signature, and the inputs below write
                            // into it.
                            m_cpu.CodeAllocateStack(nCalleeSize);

                            int i;
                            // generate code for inputs
                            for (i = 0; i < call.InputAssigns.Length; ++i)
                            {
                                PushAttributes(true);
                                Adapter.Generate(call.InputAssigns[i]);
                                PopAttributes();
                            }

                            // call method
                            if (signToCall.GetFlag(SignatureFlag.ReentranceSafe))
                            {
                                // save static chain
                                m_cpu.UseReg(Register.ESI);
                                // The static chain is SS:SP taken before the call, pushed as
                                // segment then offset, 4 bytes in total.
                                m_cpu.CodeMove(Register.ESI, Register.ESP);
                                m_cpu.CodePush(SegmentRegister.SS);
                                m_cpu.CodePush(Register.ESI);
                                m_cpu.FreeReg(Register.ESI);
                            }
                            IDataLocation dl = ((IExpression)ve).DataLocation(Scope);
                            // call relative or code segment
                            ushort ushSegment = 0;
                            m_cpu.GetGlobalSegment(dl.Offset, dl.Area, out ushSegment);
                            m_cpu.CodeCall(ushSegment);

                            if (signToCall.GetFlag(SignatureFlag.ReentranceSafe))
                            {
                                // Drops the static-chain pointer after the return, so SP points at
                                // the parameter frame again.
                                m_cpu.CodeClearStack(4, true);
                            }

                            // save output values
                            for (i = 0; i < call.OutputAssigns.Length; ++i)
                            {
                                // Output assignments read the frame while it still exists; the
                                // frame is freed only after the result has been loaded.
                                PushAttributes(true);
                                Adapter.Generate(call.OutputAssigns[i]);
                                PopAttributes();
                            }

                            // break up function return value
                            if (signToCall.Outputs.Length >= 1)
                            {
                                IVariable signoutput = signToCall.Outputs[0];
                                // The result's class decides between a copy into the scratch pad
                                // and a direct register load.
                                TypeClass tcInput = signoutput.CompiledType.Class;
                                if (tcInput != TypeClass.Reference)
                                    tcInput = signoutput.CompiledType.DeRefType.Class;
                                TypeClass tcInputDeref = signoutput.CompiledType.DeRefType.Class;

                                // no scalar type
                                if (!Adapter.IsScalar(tcInput) && IsLikeScalar(signoutput.CompiledType))
                                {
                                    // A scalar-like structured result is treated as a 4-byte value
                                    // loaded into CX:AX.
                                    tcInput = TypeClass.DWord;
                                    tcInputDeref = TypeClass.DWord;
                                }

                                // resolve structured return value
                                if (!Adapter.IsScalar(tcInput))
                                {
                                    // calc address of scratch pad
                                    int iPad = m_cpu.UseReg(Register.ESI);
                                    // BP is used as the base because the scratch pad lies in the
                                    // caller's own frame, below the callee area.
                                    m_cpu.CodeMove(Register.ESI, Register.EBP);
                                    m_cpu.CodeLoadAddress(Register.EAX, SegmentRegister.SS, BaseRegister.ESI, IndexRegister.NONE, -(ScratchOffset + call.ScratchOffset));
                                    m_cpu.CodeMove(Register.ECX, SegmentRegister.SS);
                                    m_cpu.CodePush(Register.ECX, Register.EAX);
                                    // Accounts for the 4 bytes of the destination pointer pushed
                                    // above when the result is addressed from SP.
                                    iPad += 4;
                                    m_cpu.CodeMove(Register.ESI, Register.ESP);
                                    m_cpu.CodeLoadAddress(
                                        Register.EAX, SegmentRegister.SS,
                                        BaseRegister.ESI, IndexRegister.NONE,
                                        signoutput.DataLocation.Offset + iPad
                                        );
                                    m_cpu.CodeMove(Register.ECX, SegmentRegister.SS);
                                    int nSetSize = signoutput.CompiledType.DeRefType.Size(Scope);
                                    m_cpu.CodeMemcopy((uint)nSetSize, tcInput);
                                    // CX:AX ends up holding the scratch-pad pointer, which is the
                                    // call expression's value.
                                    m_cpu.CodePop(Register.EAX, Register.ECX);
                                    m_cpu.FreeReg(Register.ESI);
                                }
                                else
                                {
                                    // set value of function call
                                    m_cpu.UseReg(Register.ESI);
                                    m_cpu.CodeMove(Register.ESI, Register.ESP);
                                    // Two-register results are split as low word at the output
                                    // offset and high word at offset+2.
                                    if (this.Use2Reg(tcInput))
                                    {
                                        m_cpu.CodeLoad(Register.EAX, TypeClass.Word,
                                            SegmentRegister.SS, BaseRegister.ESI,
                                            IndexRegister.NONE, signoutput.DataLocation.Offset
                                            );
                                        m_cpu.CodeLoad(Register.ECX, TypeClass.Word,
                                            SegmentRegister.SS, BaseRegister.ESI,
                                            IndexRegister.NONE, signoutput.DataLocation.Offset + 2
                                            );
                                    }
                                    else
                                    {
                                        m_cpu.CodeLoad(Register.EAX, tcInputDeref,
                                            SegmentRegister.SS, BaseRegister.ESI,
                                            IndexRegister.NONE, signoutput.DataLocation.Offset
                                            );
                                    }
                                    m_cpu.FreeReg(Register.ESI);
                                }
                            }

                            // free stack frame
                            m_cpu.CodeClearStack(nCalleeSize, false);
                            if (ve == null)
                            {
                                m_cpu.FreeReg(Register.EDI);
                            }
                        }
                    }
                    break;
            }

            // The same conditions as the saves, checked in reverse order.
            if (signToCall.GetFlag(SignatureFlag.ReentranceSafe))
            {
                if (this.m_bInstancePointerUsed)
                    m_cpu.CodePop(SegmentRegister.ES);
                if (m_cpu.IsUsedReg(Register.EBX))
                    m_cpu.CodePop(Register.EBX);
                if (m_cpu.IsUsedReg(Register.EDX))
                    m_cpu.CodePop(Register.EDX);
            }

            // conditional ST function call
            if (stEndCall != null)
            {
                // Target of the condition jump, after all call code.
                DefineLabel(stEndCall);
            }
        }

        /// <summary>
        /// this method analyzes the jump instruction given
        /// </summary>
        /// <param name="cce">instruction</param>
        /// <param name="nOffset">distance of jump</param>
        /// <param name="bConditional">true - conditional jump / false - uncond. jump</param>
        /// <returns></returns>
        public bool AnalyzeJumpInstruction(CompiledCodeEntry cce, out int nOffset, out bool bConditional)
        {
            // Reports whether an entry is a jump. For a jump, nOffset receives its current
            // distance and bConditional is true unless the condition is VOID. A non-jump returns
            // false with offset 0 and bConditional left true.
            nOffset = 0;
            bConditional = true;

            JumpInstruction ji = cce as JumpInstruction;
            if (ji == null)
                return false;

            Condition cond = ji.GetCondition();
            bConditional = (cond != Condition.VOID);

            nOffset = ji.Distance;
            return true;
        }

        public void OptimizeJumpInstruction(JumpInstruction ji, int nDistance)
        {
            // check for jump out of segment end
            DebugAssert((nDistance <= 32767) && (nDistance >= -32768), "Jump distance too big!");

            Condition cond = ji.GetCondition();
            // Switches to the 2-byte short form when the distance fits a signed byte, -128..127.
            // For example, 100 is shortened, while 200 or -129 keep the long form. The distance
            // byte is left 0 here and filled in by ResolveLabel.
            if ((nDistance >= -128) && (nDistance <= 127))
            {
                // optimize if distance < 128
                switch (cond)
                {
                    case Condition.VOID:
                        ji.Instr1 = new Instruction(new byte[] { 0xEB, 0 });		// JMP +nnn
                        break;

                    // TRUE and FALSE test the boolean left by the preceding code: jump if nonzero,
                    // or jump if zero. Dropping Instr2 removes the long form's second instruction.
                    case Condition.TRUE:
                        ji.Instr1 = new Instruction(new byte[] { 0x75, 0 });		// JNZ +nnn
                        ji.Instr2 = null;
                        break;
                    case Condition.FALSE:
                        ji.Instr1 = new Instruction(new byte[] { 0x74, 0 });		// JZ +nnn
                        ji.Instr2 = null;
                        break;

                    // optimized unsigned jumps
                    case Condition.LT_UNSIGNED:
                    case Condition.GE_UNSIGNED:
                    case Condition.EQ:
                    case Condition.NE:
                    case Condition.LE_UNSIGNED:
                    case Condition.GT_UNSIGNED:
                    // optimized signed jumps
                    case Condition.LT_SIGNED:
                    case Condition.GE_SIGNED:
                    case Condition.LE_SIGNED:
                    case Condition.GT_SIGNED:
                        // The short conditional opcode is 0x70 combined with the condition's
                        // numeric value, so each listed Condition must carry the matching
                        // condition code in its low bits.
                        ji.Instr1 = new Instruction(new byte[] { (byte)(0x70 | (byte)cond), 0 });
                        ji.Instr2 = null;
                        break;

                    default:
                        // Any other condition only fires the assertion and the long form is kept.
                        DebugAssert(false, "invalid condition");
                        break;
                }
            }
        }

        public void ResolveLabel(JumpInstruction ji)
        {
            // check for jump out of segment end
            int nJumpDistance = ji.Distance;
            // Negative distances are cast to ushort as two's complement. For example, -3 becomes
            // 0xFFFD and is written low byte first (FD FF) by BitConverter on a little-endian
            // host.
            DebugAssert((nJumpDistance <= 32767) && (nJumpDistance >= -32768),
                "Jump distance too big!");

            ushort usJumpDistance = (ushort)nJumpDistance;
            Condition cond = ji.GetCondition();

            // VOID is an unconditional JMP, either already shortened or still in its near form.
            if (cond == Condition.VOID)
            {
                // unconditional jmp
                byte[] instr = ji.Instr1.Code;
                // A 2-byte JMP was shortened by OptimizeJumpInstruction, so its distance goes into
                // the single byte at index 1. For example, -2 is stored as 0xFE.
                if (instr.Length == 2)
                {
                    // optimized 8bit jump already
                    DebugAssert((nJumpDistance >= -128) && (nJumpDistance <= 127), "Distance too big!");
                    instr[1] = (byte)nJumpDistance;
                }
                else
                {
                    // Near JMP: the 16-bit distance follows the opcode byte, at index 1.
                    byte[] dist = BitConverter.GetBytes(usJumpDistance);
                    dist.CopyTo(instr, 1);
                }
            }
            else
            {
                // conditional jmp
                if (ji.Instr2 == null)
                {
                    // jc <distance>
                    byte[] instr = ji.Instr1.Code;
                    instr[1] = (byte)nJumpDistance;
                }
                else
                {
                    // jc over the following jmp
                    // jmp <distance>
                    byte[] instr = ji.Instr2.Code;
                    byte[] dist = BitConverter.GetBytes(usJumpDistance);
                    dist.CopyTo(instr, 1);
                }
            }
        }

        public bool Generate(IJumpStatement gotost)
        {
            // GOTO-style jump: an unconditional jump goes straight to the label, and a conditional
            // one jumps when the condition holds (bJumpIfFalse is false).
            AppendComment(gotost.ToString());

            if (gotost.Condition == null)
            {
                GenerateJump(gotost.Label);
            }
            else
            {
                GenerateConditionalJump(gotost.Condition, gotost.Label, false);
            }
            return true;
        }

        public bool Generate(ILabelStatement label)
        {
            // The returned name is not kept, so jumps to this label use label.Text as written.
            DefineLabel(label.Text);
            return true;
        }

        private void GenerateJump(string stLabel)
        {
            // Unconditional jump to a label.
            m_cpu.CodeJump(Condition.VOID, stLabel);
        }

        private void GenerateJump(Condition cond, string stLabel, bool bJumpIfFalse)
        {
            // Emits a jump for a condition code already in the flags, negating it when
            // bJumpIfFalse is set. VOID means the value is a boolean in a register, so it becomes
            // TRUE, or FALSE when the jump is taken on false.
            if ((cond != Condition.VOID) && (bJumpIfFalse))
            {
                cond = m_cpu.NegateCondition(cond);
            }
            else if ((cond == Condition.VOID))
            {
                cond = Condition.TRUE;
                if (bJumpIfFalse)
                    cond = Condition.FALSE;
            }
            m_cpu.CodeJump(cond, stLabel);
        }

        private void GenerateConditionalJump(IExpression expr, String stLabel, bool bJumpIfFalse)
        {
            // Generates a boolean expression so that it ends in a jump to stLabel. The
            // expression's CG attributes ask for jump optimisation and carry the label and the
            // direction. The expression may emit the jumps itself and clear its label, store a
            // condition code, or leave VOID with 0/1 in AX; in the last two cases the jump is
            // emitted here.
            SetOptimizeJump(expr, true);
            SetLabel(expr, stLabel);
            SetJumpIfFalse(expr, bJumpIfFalse);

            Adapter.Generate(expr);

            String stNewLabel = GetLabel(expr);
            // A cleared label means the expression, for example a short-circuit AND/OR, has
            // already emitted all its jumps.
            if (string.IsNullOrEmpty(stNewLabel))
                return;
            // The expression may only clear the label, never replace it.
            DebugAssert(stNewLabel == stLabel, "Label redefined");

            Condition cond = GetCondition(expr);
            // For example, a comparison stored as LT with bJumpIfFalse set jumps on the negated
            // condition, and a VOID result jumps on FALSE by testing its 0/1 value.
            if ((cond != Condition.VOID) && (bJumpIfFalse))
            {
                cond = m_cpu.NegateCondition(cond);
            }
            else if ((cond == Condition.VOID))
            {
                cond = Condition.TRUE;
                if (bJumpIfFalse)
                    cond = Condition.FALSE;
            }

            m_cpu.CodeJump(cond, stLabel);
        }

        /// <summary>
        /// Generate short-circuit evaluation
        /// </summary>
        /// <param name="op"></param>
        /// <param name="type"></param>
        private void GenerateShortCircuit(IOperatorExpression op, ICompiledType type)
        {
            // Short-circuit AND and OR, where the right operand is skipped when the left one
            // already decides. The result type and both operand types must be BIT or BOOL. With
            // jump optimisation the jumps go straight to the caller's label, which is then
            // cleared. Without it, both paths meet at a local label with the last evaluated
            // operand's value as the result.
            TypeClass tcLeftSide = type.Class;
            TypeClass tcMyType = op.Operands[0].Type.DeRefType.Class;
            TypeClass tcOtherType = op.Operands[1].Type.DeRefType.Class;
            // Determine left type of short-circuit evaluation
            if ((tcLeftSide != TypeClass.Bit && tcLeftSide != TypeClass.Bool) ||
                (tcMyType != TypeClass.Bit && tcMyType != TypeClass.Bool ||
                tcOtherType != TypeClass.Bit && tcOtherType != TypeClass.Bool))
            {
                DebugAssert(false, "Invalid type for short-circuit evaluation");
            }
            else
            {
                switch (op.Code)
                {
                    #region shortcut AND
                    case Operator.ShortCircuitAND:
                        {
                            // Evaluate left hand side
                            Adapter.Generate(op.Operands[0]);

                            // Jump optimisation is known only after the left side has been
                            // generated, since GenerateConditionalJump sets the attributes
                            // beforehand.
                            bool bJumpOptimize = GetOptimizeJump(op);

                            // if result is false - jump to the false label
                            //      case1: no label known - jump to new label and evaluate right hand side
                            //      case2: label known - jump to label and do not evaluate
                            string constNewLabel = Adapter.MakeUniqueLabel("ShortCircuit");

                            if (bJumpOptimize)
                            {
                                String stLabel = GetLabel(op);
                                DebugAssert(!string.IsNullOrEmpty(stLabel), "Label not known");
                                // AND with jump-if-false: a false left side already decides the
                                // result, so jump straight to the caller's label.
                                if (GetJumpIfFalse(op))
                                {
                                    m_cpu.CodeJump(Condition.FALSE, stLabel);        // if FALSE then jump to label
                                }
                                else
                                {
                                    // AND with jump-if-true: a false left side means no jump at
                                    // all, so skip the right side and continue after the local
                                    // label.
                                    m_cpu.CodeJump(Condition.FALSE, constNewLabel);  // if FALSE then jump to newlabel
                                }
                            }
                            else
                            {
                                // Value form: a false left side is the result, so the right side
                                // is skipped. For example, a left 0 leaves 0.
                                m_cpu.CodeJump(Condition.FALSE, constNewLabel);      // if FALSE then jump to newlabel
                            }
                            // right hand side
                            Adapter.Generate(op.Operands[1]);

                            if (bJumpOptimize)
                            {
                                String stLabel = GetLabel(op);
                                // Jump-if-false: the right side now decides alone; jump on false
                                // and fall through on true.
                                if (GetJumpIfFalse(op))
                                {
                                    m_cpu.CodeJump(Condition.FALSE, stLabel);        // if FALSE then jump to label
                                }
                                else
                                {
                                    // Jump-if-true: both sides were true, so jump to the target.
                                    // The local label that follows is where a false left side
                                    // continues.
                                    m_cpu.CodeJump(Condition.TRUE, stLabel);         // else jump to label
                                    DefineLabel(constNewLabel);                      // :newlabel
                                }
                                // Clearing the label tells GenerateConditionalJump that no further
                                // jump is needed.
                                SetLabel(op, null);
                                return;
                            }

                            // finish
                            DefineLabel(constNewLabel);
                            break;
                        }
                    #endregion shortcut AND
                    #region shortcut OR
                    case Operator.ShortCircuitOR:
                        {
                            // Evaluate left hand side
                            Adapter.Generate(op.Operands[0]);

                            bool bJumpOptimize = GetOptimizeJump(op);

                            // if result is true - jump to the true label
                            //      case1: no label known - jump to new label and evaluate right hand side
                            //      case2: label known - jump to label and do not evaluate
                            string constNewLabel = Adapter.MakeUniqueLabel("ShortCircuit");

                            if (bJumpOptimize)
                            {
                                String stLabel = GetLabel(op);
                                DebugAssert(!string.IsNullOrEmpty(stLabel), "Label not known");
                                // OR with jump-if-false: a true left side means no jump, so
                                // continue after the local label.
                                if (GetJumpIfFalse(op))
                                {
                                    m_cpu.CodeJump(Condition.TRUE, constNewLabel); // if TRUE then jump to newlabel
                                }
                                else
                                {
                                    // OR with jump-if-true: a true left side already decides, so
                                    // jump to the caller's label.
                                    m_cpu.CodeJump(Condition.TRUE, stLabel);       // if TRUE then jump to label
                                }
                            }
                            else
                            {
                                // Value form: a true left side is the result, and the right side
                                // is skipped.
                                m_cpu.CodeJump(Condition.TRUE, constNewLabel);     // if TRUE then jump to newlabel
                            }
                            // right hand side
                            Adapter.Generate(op.Operands[1]);

                            if (bJumpOptimize)
                            {
                                String stLabel = GetLabel(op);
                                if (GetJumpIfFalse(op))
                                {
                                    // Jump-if-false: a false right side makes the whole OR false,
                                    // so jump. A true right side falls through to the local label,
                                    // where a true left side also continues.
                                    m_cpu.CodeJump(Condition.FALSE, stLabel);      // if FALSE then jump to label
                                    DefineLabel(constNewLabel);                    // :newlabel
                                }
                                else
                                {
                                    // Jump-if-true: after a false left side the right side alone
                                    // decides.
                                    m_cpu.CodeJump(Condition.TRUE, stLabel);       // else jump to label
                                }
                                SetLabel(op, null);
                                return;
                            }

                            // finish
                            DefineLabel(constNewLabel);
                            break;
                        }
                    #endregion shortcut OR
                    default:
                        DebugAssert(false, "Invalid operator for short-circuit evaluation");
                        break;
                }
            }
        }

        #region CG Attributes
        /// <summary>
        /// Set codegenerator attributes
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="attr"></param>
        private void SetCGAttributes(IExprement expr, Attributes186 attr)
        {
            // Stores per-expression code-generator data through ICodeAdapter2 when the adapter
            // offers it, otherwise on the expression itself. GetCGAttributes reads from the same
            // place, so the two must choose the same route.
            if (this.m_codeadapter is ICodeAdapter2)
            {
                (this.m_codeadapter as ICodeAdapter2).SetCGAttributes(expr, attr); 
            }
            else
            {   
                expr.CGAttributes = attr;
            }
        }

        /// <summary>
        /// Get codegenerator attributes
        /// </summary>
        /// <param name="expr"></param>
        /// <returns></returns>
        private Attributes186 GetCGAttributes(IExprement expr)
        {
            // Returns null when nothing has been attached yet or when the attached object is not
            // an Attributes186.
            if (this.m_codeadapter is ICodeAdapter2)
            {
                return (this.m_codeadapter as ICodeAdapter2).GetCGAttributes(expr) as Attributes186;
            }
            else
            {   
                return expr.CGAttributes as Attributes186;
            }
        }

        private void SetCondition(IExprement expr, Condition cond)
        {
            // Each setter creates the Attributes186 object on first use, so setters can run in any
            // order. The getters return a default (VOID, false or null) when nothing is attached.
            Attributes186 attr = GetCGAttributes(expr);
            if (attr == null)
            {
                attr = new Attributes186();
                SetCGAttributes(expr, attr);
            }

            // The condition code a comparison leaves in the flags instead of a 0/1 value, used
            // when jump optimisation was requested.
            attr.Cond = cond;
        }

        private Condition GetCondition(IExprement expr)
        {
            Attributes186 attr = GetCGAttributes(expr);
            if (attr == null)
                return Condition.VOID;
            return attr.Cond;
        }

        private void SetAccessMode(IExprement expr, AccessModeFlags amf)
        {
            // Overrides the access mode for the next generation of this expression.
            // GenerateBitAccess sets Write before generating a variable a second time to store it
            // back.
            Attributes186 attr = GetCGAttributes(expr);
            if (attr == null)
            {
                attr = new Attributes186();
                SetCGAttributes(expr, attr);
            }

            attr.OverwriteAM = amf;
        }

        private void SetOptimizeJump(IExprement expr, bool bSet)
        {
            Attributes186 attr = GetCGAttributes(expr);
            if (attr == null)
            {
                attr = new Attributes186();
                SetCGAttributes(expr, attr);
            }

            // Asks the expression to report a condition or emit jumps instead of producing 0/1.
            // The 32-bit comparisons reset it to false because they always produce a value.
            attr.OptimizeJump = bSet;
        }

        private bool GetOptimizeJump(IExprement expr)
        {
            Attributes186 attr = GetCGAttributes(expr);
            if (attr == null)
                return false;
            return attr.OptimizeJump;
        }

        private void SetLabel(IExprement expr, String stLabel)
        {
            Attributes186 attr = GetCGAttributes(expr);
            if (attr == null)
            {
                attr = new Attributes186();
                SetCGAttributes(expr, attr);
            }

            // Jump target for conditions and case labels. Code that has consumed the label sets it
            // to null.
            attr.Label = stLabel;
        }

        private void SetJumpIfFalse(IExprement expr, bool bJumpIfFalse)
        {
            Attributes186 attr = GetCGAttributes(expr);
            if (attr == null)
            {
                attr = new Attributes186();
                SetCGAttributes(expr, attr);
            }

            attr.JumpIfFalse = bJumpIfFalse;
        }

        private bool GetJumpIfFalse(IExprement expr)
        {
            Attributes186 attr = GetCGAttributes(expr);
            if (attr == null)
                return false;
            return attr.JumpIfFalse;
        }

        private String GetLabel(IExprement expr)
        {
            Attributes186 attr = GetCGAttributes(expr);
            if (attr == null)
                return null;
            return attr.Label;
        }
        #endregion CG Attributes

        public bool Generate(IEmptyStatement empty)
        {
            // nop
            return false;
        }

        public bool Generate(IWhileStatement whilst)
        {
            // WHILE loop: WHILE label, jump to END_WHILE when the condition is false, body, jump
            // back to WHILE, then END_WHILE. A false condition runs the body zero times. EXIT goes
            // to END_WHILE and CONTINUE back to the condition test.
            String stWHILE = Adapter.GetOperatorText(Operator.WhileDo);
            String stEND_WHILE = Adapter.GetOperatorText(Operator.EndWhile);

            // while (condition) do
            String stComment = String.Format("{0} ({1}) DO", stWHILE, whilst.Condition.ToString());
            AppendComment(stComment);

            // Keeps the name returned by DefineLabel, since the backward jump and CONTINUE must
            // use the name actually defined.
            String stWhileLabel = DefineLabel(Adapter.MakeUniqueLabel(stWHILE));

            //    (Evaluate condition)
            String stEndWhileLabel = Adapter.MakeUniqueLabel(stEND_WHILE);
            GenerateConditionalJump(whilst.Condition, stEndWhileLabel, true);

            // save & redefine global (stack) exit & continue label
            String backup = this.m_stExitLabel;
            // The previous labels are saved and restored rather than overwritten, so an enclosing
            // loop's EXIT and CONTINUE work again after this loop ends.
            this.m_stExitLabel = stEndWhileLabel;

            String backup_continue = this.m_stContinueLabel;
            this.m_stContinueLabel = stWhileLabel;

            //    (Statements to be executed while condition is true)
            Adapter.Generate(whilst.Controlled);

            // restore global (stack) exit & continue label
            this.m_stExitLabel = backup;
            this.m_stContinueLabel = backup_continue;

            //    jump to Evaluate condition
            GenerateJump(stWhileLabel);

            // end of loop
            DefineLabel(stEndWhileLabel);
            AppendComment(stEND_WHILE);

            return true;
        }

        public bool Generate(IRepeatStatement repeat)
        {
            // REPEAT loop: body first, then the condition label, then a jump back to the start
            // while the condition is false. The body therefore runs at least once. CONTINUE goes
            // to the condition test and EXIT to END_REPEAT.
            String stREPEAT = Adapter.GetOperatorText(Operator.Repeat);
            AppendComment(stREPEAT);

            // repeat
            //    (Statements to repeat)
            String stRepeatLabel = DefineLabel(Adapter.MakeUniqueLabel(stREPEAT));
            String stCondition = Adapter.MakeUniqueLabel(stREPEAT + "__COND");

            String stEND_REPEAT = Adapter.GetOperatorText(Operator.EndRepeat);
            String stEndRepeat = Adapter.MakeUniqueLabel(stEND_REPEAT);

            // save & redefine global (stack) exit & continue label
            String backup = this.m_stExitLabel;
            this.m_stExitLabel = stEndRepeat;

            String backup_continue = this.m_stContinueLabel;
            this.m_stContinueLabel = stCondition;

            Adapter.Generate(repeat.Controlled);

            // restore global (stack) exit & continue label
            this.m_stExitLabel = backup;
            this.m_stContinueLabel = backup_continue;

            // The UNTIL condition gets its own breakpoint position.
            m_cpu.DefineBreakpoint(repeat.Condition);
            // until (condition)
            String stComment = String.Format("{0} ({1})", Adapter.GetOperatorText(Operator.Until), repeat.Condition.ToString());
            AppendComment(stComment);
            // Condition label, followed by a conditional jump back to the start that is taken when
            // the condition is false (bJumpIfFalse true). A true condition falls through to
            // END_REPEAT.
            DefineLabel(stCondition);
            //    (Evaluate condition)
            GenerateConditionalJump(repeat.Condition, stRepeatLabel, true);

            // end repeat
            AppendComment(stEND_REPEAT);
            DefineLabel(stEndRepeat);
            return true;
        }

        public bool Generate(IExitStatement exit)
        {
            // EXIT is a plain jump to the innermost loop's end label. Outside a loop that label is
            // null, as set by the prolog, and the assertion fires.
            DebugAssert(this.m_stExitLabel != null, "Exit label not defined!");
            this.GenerateJump(this.m_stExitLabel);
            return true;
        }

        public bool Generate(IContinueStatement cont)
        {
            // Same as EXIT, for the innermost continue label.
            DebugAssert(this.m_stContinueLabel != null, "Continue label not defined!");
            this.GenerateJump(this.m_stContinueLabel);
            return true;
        }
        public bool Generate(ICommentStatement comment)
        {
            // The source comment is wrapped in (* *) in the listing.
            AppendComment("(*" + comment.Text + "*)");
            return true;
        }

        public bool Generate(IPragmaStatement pragma)
        {
            if (pragma.Text == "__INTERNAL_POINTEROP")
            {
                this.m_bInternalPointerOp = true;
            }
            return true;
        }

        public bool Generate(ICaseRangeExpression caserange)
        {
            // Tests the switch value in AX (CX:AX for 32-bit) against a range. Below the low bound
            // or above the high bound jumps to a local end label. Otherwise the code jumps to the
            // label that the case-label statement stored on the range, and that label is then
            // cleared. The next test continues after the local end label.
            string stLabel = Adapter.MakeUniqueLabel("ENDLABEL");
            TypeClass tc = caserange.Low.Type.Class;
            Int32Union iu;
            // Literal bound: compared as an immediate, widened to 32 bits by GetLiteral.
            if (caserange.Low.IsLiteral)
            {
                iu = Int32Union.Empty();
                iu.m_uint = this.GetLiteral(caserange.Low.Literal(m_scope));
                m_cpu.CodeCaseLabel(Operator.Less, tc, iu, stLabel);
            }
            else
            {
                // Non-literal bound: the switch value is parked in SI (and DI for two words) while
                // the bound is evaluated into AX/CX. The exchange then puts the switch value back
                // in AX/CX and the bound in SI/DI for the comparison.
                m_cpu.CodeMove(Register.ESI, Register.EAX);
                if (Use2Reg(tc))
                    m_cpu.CodeMove(Register.EDI, Register.ECX);
                Adapter.Generate(caserange.Low);
                m_cpu.CodeExchange(Register.EAX, Register.ESI);
                if (Use2Reg(tc))
                    m_cpu.CodeExchange(Register.ECX, Register.EDI);
                m_cpu.CodeCaseLabel(Operator.Less, tc, stLabel);
            }
            // The high bound is handled the same way with Greater, and its type class is read
            // separately.
            tc = caserange.High.Type.Class;
            if (caserange.High.IsLiteral)
            {
                iu = Int32Union.Empty();
                iu.m_uint = this.GetLiteral(caserange.High.Literal(m_scope));
                m_cpu.CodeCaseLabel(Operator.Greater, tc, iu, stLabel);
            }
            else
            {
                m_cpu.CodeMove(Register.ESI, Register.EAX);
                if (Use2Reg(tc))
                    m_cpu.CodeMove(Register.EDI, Register.ECX);
                Adapter.Generate(caserange.High);
                m_cpu.CodeExchange(Register.EAX, Register.ESI);
                if (Use2Reg(tc))
                    m_cpu.CodeExchange(Register.ECX, Register.EDI);
                m_cpu.CodeCaseLabel(Operator.Greater, tc, stLabel);
            }
            // Reached only when low <= value <= high. For example, value 5 with range 3..7 passes
            // both tests and jumps to the branch label.
            GenerateJump(GetLabel(caserange)); // AX >= lower && AX <= upper
            SetLabel(caserange, null);
            // Target for values outside the bounds; the next case test follows here.
            DefineLabel(stLabel);   // not in bounds
            return true;
        }

        public void GenerateJumpTable(ICaseStatement casest)
        {
            TypeClass tc = casest.Switch.Type.Class;
            // Asks the adapter to group case literals into jump tables, rating each table entry at
            // 5 bytes. Each literal in a table gets a label stored on the literal expression.
            IJumpTable[] atables = Adapter.MakeJumpTables(casest, 5);     // for a cost of 5 byte (JUMP table entry)
            for (int i = 0; i < atables.Length; ++i)
            {
                JumpTable table = new JumpTable(tc, atables[i].Start, atables[i].End);
                for (int j = 0; j < atables[i].Count; j++)
                {
                    // The table index i is appended to the unique label name.
                    string stLabel = Adapter.MakeUniqueLabel("JT") + "_" + i.ToString();
                    Int32Union iu = Int32Union.Empty();
                    iu.m_uint = this.GetLiteral(atables[i][j].Literal(m_scope));
                    // Every literal must lie within its table's Start..End range.
                    DebugAssert((iu.m_int >= table.Start) && (iu.m_int <= table.End), "Unknown jumptable entry");
                    // The stored label makes the case-label statement skip its compare for this
                    // value, and the case statement defines the label at the branch body.
                    SetLabel(atables[i][j], stLabel);
                    table.AddLabel(stLabel, iu.m_int);
                }
                m_cpu.AppendJumpTable(table);
            }
        }

        public bool Generate(ICaseLabelStatement caselabel)
        {
            // Emits the compare-and-jump tests for one CASE branch. Literals already covered by a
            // jump table (they carry a label) are skipped; other literals jump to a fresh CASE
            // label on equality. Non-literal values and ranges jump there through a register
            // compare or the range generator. If any test was emitted, the CASE label is stored on
            // the statement for Generate(ICaseStatement) to define.
            bool bHandled = false;
            string stCaseEnd = Adapter.MakeUniqueLabel("CASE");

            for (int i = 0; i < caselabel.cases.Length; i++)
            {
                string stComment = caselabel.cases[i].ToString();
                TypeClass tc = caselabel.cases[i].Type.Class;
                // Literal values are compared as immediates against the switch value still in
                // registers.
                if (caselabel.cases[i].IsLiteral)
                {
                    string label = this.GetLabel(caselabel.cases[i]);
                    if (label == null)
                    {
                        AppendComment(stComment);
                        Int32Union iu = Int32Union.Empty();
                        iu.m_uint = this.GetLiteral(caselabel.cases[i].Literal(m_scope));
                        m_cpu.CodeCaseLabel(Operator.Equal, tc, iu, stCaseEnd);
                        bHandled = true;
                    }
                }
                else
                {
                    AppendComment(stComment);
                    // The range generator and the register compare both read this label as their
                    // match target.
                    SetLabel(caselabel.cases[i], stCaseEnd);
                    ICaseRangeExpression cr = caselabel.cases[i] as ICaseRangeExpression;
                    if (cr == null)
                    {
                        // The switch value is parked in SI/DI while the case value is evaluated,
                        // then exchanged back so the switch value is in AX/CX for the equality
                        // test.
                        m_cpu.CodeMove(Register.ESI, Register.EAX);
                        if (Use2Reg(tc))
                            m_cpu.CodeMove(Register.EDI, Register.ECX);
                        Adapter.Generate(caselabel.cases[i]);
                        m_cpu.CodeExchange(Register.EAX, Register.ESI);
                        if (Use2Reg(tc))
                            m_cpu.CodeExchange(Register.ECX, Register.EDI);
                        m_cpu.CodeCaseLabel(Operator.Equal, tc, stCaseEnd);
                        // Cleared after use so that the case statement does not define the label a
                        // second time for this value; the branch label on the statement covers it.
                        SetLabel(caselabel.cases[i], null);
                    }
                    else
                    {
                        Adapter.Generate(caselabel.cases[i]);
                    }
                    bHandled = true;
                }
            }
            // A branch whose values all sit in jump tables gets no CASE label; its entry points
            // are the table labels alone.
            if (bHandled)
            {
                SetLabel(caselabel, stCaseEnd);
            }
            return true;
        }

        public bool Generate(ICaseStatement casest)
        {
            // CASE: the switch value is evaluated once into registers, jump tables are emitted,
            // then all branch tests in order, then ELSE or a jump to END_CASE, then all branch
            // bodies, each preceded by its labels. Every body except the last jumps to END_CASE;
            // the last falls through to it.
            String stCASE = Adapter.GetOperatorText(Operator.Case);
            String stOF = Adapter.GetOperatorText(Operator.Of);

            String stComment = String.Format("{0} ({1}) {2}", stCASE, casest.Switch.ToString(), stOF);
            AppendComment(stComment);

            // The end label is made unique so that nested CASE statements do not collide.
            String stENDCASE = Adapter.MakeUniqueLabel("END_CASE");

            // evaluate switch value
            Adapter.Generate(casest.Switch);

            // generate jump table if possible
            GenerateJumpTable(casest);

            // generate code for all lables of all cases
            ICase[] thecases = casest.Cases;
            foreach (ICase cs in thecases)
            {
                // Generates each branch's label statement, which emits the tests and stores labels
                // for the bodies below.
                Adapter.Generate(cs.Label);
            }

            // evaluate switch value, goto else or end case
            if (casest.Else != null)
            {
                String stELSE = Adapter.GetOperatorText(Operator.Else);
                AppendComment(stELSE);
                m_cpu.DefineBreakpoint(casest.Else);
                // The ELSE code is placed right after the tests, so it runs only when no test
                // jumped.
                Adapter.Generate(casest.Else);
                GenerateJump(stENDCASE);
            }
            else
            {
                GenerateJump(stENDCASE);
            }

            // generate code for all cases
            for (int i = 0; i < thecases.Length; ++i)
            {
                ICase cs = thecases[i];

                String casepart = GetLabel(cs.Label);
                // The branch's CASE label, present when at least one test in the branch jumped to
                // it.
                if (casepart != null)
                {
                    DefineLabel(casepart);
                }
                for (int index = 0; index < cs.Label.cases.Length; index++)
                {
                    // Also defines labels left on individual values, such as jump-table labels, at
                    // this body.
                    string label = GetLabel(cs.Label.cases[index]);
                    if (label != null)
                        DefineLabel(label);
                }
                m_cpu.DefineBreakpoint(cs.Controlled);
                Adapter.Generate(cs.Controlled);

                // The last body needs no jump because END_CASE follows it directly.
                if (i != thecases.Length - 1)
                {
                    GenerateJump(stENDCASE);
                }
            }

            // END CASE
            String stEND_CASE = Adapter.GetOperatorText(Operator.EndCase);
            AppendComment(stEND_CASE);

            DefineLabel(stENDCASE);
            return true;
        }

        public bool Generate(IForStatement forloop)
        {
            // FOR loop: counter start, FOR label, condition test jumping to END_FOR when false,
            // body, continue label, counter step from forloop.Counter, jump back to FOR, END_FOR.
            // The bound test and the increment are expressions supplied by the loop object.
            String stFOR = Adapter.GetOperatorText(Operator.ForTo);
            String stEND_FOR = Adapter.GetOperatorText(Operator.EndFor);

            // init for counter
            String stComment = String.Format("{0} {1} TO {2} BY {3} DO",
                stFOR,
                forloop.CounterStart.ToString(),
                forloop.UpperBound.ToString(),
                (forloop.By != null) ? forloop.By.ToString() : String.Empty
                );
            AppendComment(stComment);
            // evaluate FOR counter start e.g: FOR index := 5
            Adapter.Generate(forloop.CounterStart);

            // loop
            String stEnd = Adapter.MakeUniqueLabel(stEND_FOR);	                                // exit statements
            // Target of CONTINUE: the increment step, so CONTINUE still advances the counter.
            String stLabel = Adapter.MakeUniqueLabel(stFOR + "__COUNT");                        // continue statements
            String stFORLabel = DefineLabel(Adapter.MakeUniqueLabel(stFOR));                    // loop-label

            // evaluate boolean expression e.g: IF index <= 10
            m_cpu.DefineBreakpoint(forloop.UpperBound);
            // Tests the loop condition before every iteration, including the first, so a start
            // value beyond the bound runs the body zero times.
            GenerateConditionalJump(forloop.Condition, stEnd, true);

            // save & redefine global (stack) exit & continue label
            String backup = this.m_stExitLabel;
            this.m_stExitLabel = stEnd;

            String backup_continue = this.m_stContinueLabel;
            this.m_stContinueLabel = stLabel;

            // loop corpus
            Adapter.Generate(forloop.Controlled);

            // restore global (stack) exit & continue label
            this.m_stExitLabel = backup;
            this.m_stContinueLabel = backup_continue;

            // The increment follows the body and the restored labels, at the CONTINUE target.
            DefineLabel(stLabel);

            if (forloop.By != null)
            {
                m_cpu.DefineBreakpoint(forloop.By);
            }
            // evaluate by expression and assign counter := counter + by
            Adapter.Generate(forloop.Counter);

            // end loop
            GenerateJump(stFORLabel);
            DefineLabel(stEnd);
            AppendComment(stEND_FOR);
            return true;
        }

        public bool Generate(IAssignmentExpression assign)
        {
            String stAssign = assign.ToString();
            AppendComment(stAssign);

            TypeClass tc = assign.LValue.Type.Class;
            // Non-scalar assignment: the destination address of the left side is pushed, the
            // source address of the right side lands in CX:AX, and a memory copy moves the smaller
            // of the two sizes.
            if (!Adapter.IsScalar(tc))
            {
                // evaluate location of assignment and assignment size
                Adapter.Generate(assign.LValue);
                m_cpu.CodePush(Register.ECX, Register.EAX);

                Adapter.Generate(assign.RValue);

                // The copy length is the smaller of the two dereferenced sizes. For example, a
                // 10-byte right side into an 8-byte left side copies 8 bytes.
                uint copyTo = (uint)assign.RValue.Type.DeRefType.Size(Scope);
                uint copyFrom = (uint)assign.LValue.Type.DeRefType.Size(Scope);
                if (copyTo <= copyFrom) copyFrom = copyTo;

                m_cpu.CodeMemcopy(copyFrom, tc);
                // Pops the saved destination address back into CX:AX, which rebalances the stack
                // and leaves that address as the assignment's value.
                m_cpu.CodePop(Register.EAX, Register.ECX);
            }
            else
            {

                // Scalar assignment: the right side is marked as part of an expression, so nested
                // stores inside it keep their values in registers. The left side is generated
                // afterwards and performs the store.
                PushAttributes(false);
                Adapter.Generate(assign.RValue);
                PopAttributes();

                Adapter.Generate(assign.LValue);
            }
            return true;
        }
        private bool GenerateFPUOp(
            IOperatorExpression op,
            int[] anNestingDepths,
            TypeClass tcOperator
            )
        {
            // Real operations on the FPU stack. Without the FPU, or for an unsupported operator,
            // the method reports false. Of two operands, the one with the larger nesting depth is
            // evaluated first, and bInverseOperands tells CodeFPUOp when the order was reversed.
            if (!m_bFPU)
            {
                DebugAssert(false, "Unsupported real operation");
                return false;
            }

            bool bInverseOperands;
            int nOperands = op.Operands.Length;

            switch (op.Code)
            {
                // ABS and SQRT act on the single value on top of the FPU stack.
                case Operator.FPU_ABS:
                case Operator.FPU_SQRT:
                    // unary operators
                    DebugAssert(nOperands == 1, "Only 1 operand expected");
                    Adapter.Generate(op.Operands[0]);
                    m_cpu.CodeFPUOp(op.Code, false);
                    break;
                case Operator.Equal:
                case Operator.NotEqual:
                case Operator.GreaterEqual:
                case Operator.Greater:
                case Operator.LessEqual:
                case Operator.Less:
                case Operator.FPU_EQ:
                case Operator.FPU_GE:
                case Operator.FPU_GT:
                case Operator.FPU_LE:
                case Operator.FPU_LT:
                case Operator.FPU_NE:
                    // binary comparison operators
                    {
                        DebugAssert(nOperands == 2, "2 operands expected");
                        Condition condFPU = Condition.VOID;
                        // Operand 0 first leaves operand 1 on top, so each relation is mirrored;
                        // for example, a < b is read as GT_UNSIGNED. Unsigned conditions are used
                        // for the FPU comparison result.
                        if (anNestingDepths[0] > anNestingDepths[1])
                        {
                            Adapter.Generate(op.Operands[0]);
                            Adapter.Generate(op.Operands[1]);

                            switch (op.Code)
                            {
                                case Operator.Equal:
                                case Operator.FPU_EQ:
                                    condFPU = Condition.EQ;
                                    break;
                                case Operator.NotEqual:
                                case Operator.FPU_NE:
                                    condFPU = Condition.NE;
                                    break;
                                case Operator.Less:
                                case Operator.FPU_LT:
                                    condFPU = Condition.GT_UNSIGNED;
                                    break;
                                case Operator.LessEqual:
                                case Operator.FPU_LE:
                                    condFPU = Condition.GE_UNSIGNED;
                                    break;
                                case Operator.Greater:
                                case Operator.FPU_GT:
                                    condFPU = Condition.LT_UNSIGNED;
                                    break;
                                case Operator.GreaterEqual:
                                case Operator.FPU_GE:
                                    condFPU = Condition.LE_UNSIGNED;
                                    break;
                                default:
                                    DebugAssert(false, "Illegal Operator");
                                    break;
                            }
                        }
                        else
                        {
                            // Operand 1 first leaves operand 0 on top, so the operator translates
                            // directly with signed set to false.
                            Adapter.Generate(op.Operands[1]);
                            Adapter.Generate(op.Operands[0]);
                            condFPU = m_cpu.TranslateCondition(op.Code, false);
                        }

                        m_cpu.CodeFPUOp(op.Code, false);

                        // create bool value from condition flags
                        bool bOptimizeJump = this.GetOptimizeJump(op);
                        // Without jump optimisation the condition becomes 0/1 in AX; otherwise
                        // only the condition code is stored for the parent's jump.
                        if (!bOptimizeJump)
                            m_cpu.CodeSetcc(condFPU, Register.EAX);
                        else
                            this.SetCondition(op, condFPU);
                    }
                    break;
                case Operator.FPU_MIN:
                case Operator.FPU_MAX:
                case Operator.Add:
                case Operator.Sub:
                case Operator.Mul:
                case Operator.Div:
                case Operator.FPU_DIV:
                case Operator.FPU_MUL:
                case Operator.FPU_ADD:
                case Operator.FPU_SUB:
                    // binary operators
                    DebugAssert(nOperands == 2, "2 operands expected");

                    // Arithmetic on two operands: the deeper operand goes first, and the reverse
                    // flag covers non-commutative SUB and DIV.
                    bInverseOperands = false;
                    if (anNestingDepths[0] > anNestingDepths[1])
                    {
                        Adapter.Generate(op.Operands[0]);
                        Adapter.Generate(op.Operands[1]);
                    }
                    else
                    {
                        Adapter.Generate(op.Operands[1]);
                        Adapter.Generate(op.Operands[0]);
                        bInverseOperands = true;
                    }

                    m_cpu.CodeFPUOp(op.Code, bInverseOperands);
                    break;
                // LIMIT(MN, IN, MX) = MIN(MAX(MN, IN), MX). For example, LIMIT(0, 15, 10) gives
                // MAX 15 and then MIN 10.
                case Operator.FPU_LIMIT:
                    Adapter.Generate(op.Operands[0]);
                    Adapter.Generate(op.Operands[1]);
                    m_cpu.CodeFPUOp(Operator.FPU_MAX, false);
                    Adapter.Generate(op.Operands[2]);
                    m_cpu.CodeFPUOp(Operator.FPU_MIN, false);
                    break;
                default:
                    DebugAssert(false, "Unsupported real operation");
                    return false;
            }
            return true;
        }
        private bool GenerateRegMemOp(
            IOperatorExpression op,       //the Operator Expression
            TypeClass tcOperator
            )
        {
            // Tries to combine a register operand directly with an operand at an absolute data
            // address. It returns false, so the caller falls back to the register path, for
            // literals, 1-byte types, reals without FPU, when neither operand is absolute, and for
            // operators without a memory form. dl holds the area and offset of the memory operand.
            if (op.Operands.Length != 2)
                return false;
            TypeClass tc = tcOperator;
            // For BIT results, such as comparisons, the operand type decides the width.
            if (tc == TypeClass.Bit)
                tc = op.Operands[0].Type.DeRefType.Class;
            if (op.Operands[0].IsLiteral) return false;
            if (op.Operands[1].IsLiteral) return false;

            int iTypeSize = Adapter.GetTypeSize(tc);
            if (iTypeSize < 2) return false;
            if (Adapter.IsReal(tc) && !m_bFPU) return false;

            // Only non-real 4-byte types are split into two word operations; 4-byte reals go to
            // the FPU in one step.
            bool b32BitWise = ((iTypeSize == 4) && (!Adapter.IsReal(tc)));

            IExpression operandRegMem = null;
            bool bReverse = false;
            IDataLocation dl;

            // Swap operands if the RHS location is an absolute address in data memory !
            dl = op.Operands[1].DataLocation(this.Scope);
            // Right operand absolute: the left one goes into registers and the natural order is
            // kept.
            if ((dl != null) && !dl.IsRelativ)
                operandRegMem = op.Operands[0];
            if (operandRegMem == null)
            {
                dl = op.Operands[0].DataLocation(this.Scope);
                // Left operand absolute: the right one goes into registers, so the memory operand
                // is now on the left and non-commutative operations must be reversed.
                if ((dl != null) && !dl.IsRelativ)
                {
                    // need reverse SUB, DIV, CMP operations
                    operandRegMem = op.Operands[1];
                    bReverse = true;
                }
            }
            // no memory source found, codegeneration fallback
            if (operandRegMem == null)
                return false;


            switch (op.Code)
            {
                case Operator.Sub:
                case Operator.FPU_SUB:
                    // A real subtraction can reverse its operands in the FPU instruction itself.
                    if (m_cpu.IsRealWithFPU(tc))
                    {
                        Adapter.Generate(operandRegMem);
                        OperatorFlags opFL = OperatorFlags.None;
                        if (bReverse)
                            opFL = OperatorFlags.Reverse;
                        m_cpu.CodeRegMemOp(op.Code, tc, Register.NONE, (int)dl.Area, dl.Offset, opFL);
                    }
                    else
                    {
                        // Integer subtraction has no reversed memory form here, so a memory left
                        // side falls back to the caller.
                        if (bReverse)
                            return false;
                        Adapter.Generate(operandRegMem);
                        if (b32BitWise)
                        {
                            tc = TypeClass.Int;
                            if (!Adapter.IsSigned(tc))
                                tc = TypeClass.UInt;
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, (int)dl.Area, dl.Offset,
                                 OperatorFlags.None
                                 );
                            // The high word at offset+2 is subtracted with the borrow of the low
                            // word. For example, 0x00010000 - 1: the low word 0x0000-0x0001
                            // borrows, and the high word 0x0001-0-1 gives 0, so the result is
                            // 0x0000FFFF.
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, (int)dl.Area, dl.Offset + 2,
                                 OperatorFlags.SubtractWithBorrow
                                 );
                        }
                        else
                        {
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, (int)dl.Area, dl.Offset, OperatorFlags.None);
                        }
                    }
                    return true;
                case Operator.Mul:
                case Operator.FPU_MUL:
                    // Multiplication and division have a memory form only for FPU reals; integer
                    // cases fall back.
                    if (m_cpu.IsRealWithFPU(tc))
                    {
                        Adapter.Generate(operandRegMem);
                        m_cpu.CodeRegMemOp(op.Code, tc, Register.NONE, (int)dl.Area, dl.Offset, OperatorFlags.None);
                        return true;
                    }
                    return false;
                case Operator.Div:
                case Operator.FPU_DIV:
                    if (m_cpu.IsRealWithFPU(tc))
                    {
                        // reverse DIV
                        OperatorFlags opFL = OperatorFlags.None;
                        if (bReverse)
                            opFL = OperatorFlags.Reverse;

                        Adapter.Generate(operandRegMem);
                        m_cpu.CodeRegMemOp(op.Code, tc, Register.NONE, (int)dl.Area, dl.Offset, opFL);
                        return true;
                    }
                    return false;
                case Operator.Add:
                case Operator.And:
                case Operator.AndNot:
                case Operator.Or:
                case Operator.OrNot:
                case Operator.ExclusiveOr:
                case Operator.ExclusiveOrNot:
                case Operator.FPU_ADD:
                    Adapter.Generate(operandRegMem);
                    if (b32BitWise)
                    {
                        tc = TypeClass.Int;
                        if (!Adapter.IsSigned(tc))
                            tc = TypeClass.UInt;
                        m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, (int)dl.Area, dl.Offset, OperatorFlags.None);
                        // Only addition carries from the low word into the high word; the logical
                        // operations treat the two words independently.
                        if (op.Code == Operator.Add || op.Code == Operator.FPU_ADD)
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, (int)dl.Area, dl.Offset + 2, OperatorFlags.AddWithCarry);
                        else
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, (int)dl.Area, dl.Offset + 2, OperatorFlags.None);
                    }
                    else
                    {
                        Register regTarget = Register.EAX;
                        if (m_cpu.IsRealWithFPU(tc)) regTarget = Register.NONE;
                        m_cpu.CodeRegMemOp(op.Code, tc, regTarget, (int)dl.Area, dl.Offset, OperatorFlags.None);
                    }
                    return true;

                case Operator.Equal:
                case Operator.NotEqual:
                case Operator.FPU_EQ:
                case Operator.FPU_NE:
                    Adapter.Generate(operandRegMem);
                    // For 1- or 2-byte values and for reals, a single compare is enough and the
                    // result may become a condition for the parent.
                    if (!b32BitWise)
                    {
                        // 1 or 2 bytes
                        Register regTarget = Register.EAX;
                        if (m_cpu.IsRealWithFPU(tc)) regTarget = Register.NONE;
                        m_cpu.CodeRegMemOp(op.Code, tc, regTarget, (int)dl.Area, dl.Offset, OperatorFlags.None);
                        Condition cond = m_cpu.TranslateCondition(op.Code, Adapter.IsSigned(tc) && !Adapter.IsReal(tc));
                        bool bOptimizeJump = this.GetOptimizeJump(op);
                        if (!bOptimizeJump)
                            m_cpu.CodeSetcc(cond, Register.EAX);
                        else
                            this.SetCondition(op, cond);    
                    }
                    else  // 4 byte compare
                    {
                        // 4-byte equality always yields 0/1 in AX, so jump optimisation is
                        // switched off for the parent.
                        this.SetOptimizeJump(op, false);

                        tc = TypeClass.Word;
                        Condition cond = Condition.EQ;
                        // Each half gives 1 when its condition holds. AND joins the halves for
                        // equality and OR for inequality. For example, equal low words with
                        // different high words give 1 AND 0 = 0 for '=' and 0 OR 1 = 1 for '<>'.
                        if ((op.Code == Operator.NotEqual) || (op.Code == Operator.FPU_NE))
                            cond = Condition.NE;
                        // compare low
                        m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, (int)dl.Area, dl.Offset, OperatorFlags.None);
                        // set lower 8 bit to 1 if condition valid
                        m_cpu.CodeSetcc(cond, Register.EAX);
                        // compare high
                        m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, (int)dl.Area, dl.Offset + 2, OperatorFlags.None);
                        // set lower 8 bit to 1 if condition valid
                        m_cpu.CodeSetcc(cond, Register.ECX);
                        //combine low and high
                        if ((op.Code == Operator.Equal) || (op.Code == Operator.FPU_EQ))
                            m_cpu.CodeIntOp(Operator.And, tc, Register.EAX, Register.ECX, OperatorFlags.None);
                        else
                            m_cpu.CodeIntOp(Operator.Or, tc, Register.EAX, Register.ECX, OperatorFlags.None);
                    }
                    return true;
                case Operator.Less:
                case Operator.LessEqual:
                case Operator.Greater:
                case Operator.GreaterEqual:
                case Operator.FPU_GE:
                case Operator.FPU_GT:
                case Operator.FPU_LE:
                case Operator.FPU_LT:
                    Adapter.Generate(operandRegMem);
                    Operator opCode = op.Code;
                    // In the reversed case the register holds the right operand, so a > b with a
                    // in memory is emitted as b < a.
                    if (bReverse)
                    {
                        // swap relational operator
                        switch (op.Code)
                        {
                            case Operator.Greater:
                            case Operator.FPU_GT:
                                opCode = Operator.Less;
                                break;
                            case Operator.Less:
                            case Operator.FPU_LT:
                                opCode = Operator.Greater;
                                break;
                            case Operator.GreaterEqual:
                            case Operator.FPU_GE:
                                opCode = Operator.LessEqual;
                                break;
                            case Operator.LessEqual:
                            case Operator.FPU_LE:
                                opCode = Operator.GreaterEqual;
                                break;
                        }
                    }
                    if (!b32BitWise)
                    {
                        Register regTarget = Register.EAX;
                        if (m_cpu.IsRealWithFPU(tc)) regTarget = Register.NONE;
                        m_cpu.CodeRegMemOp(opCode, tc, regTarget, (int)dl.Area, dl.Offset, OperatorFlags.None);
                        Condition cond = m_cpu.TranslateCondition(opCode, Adapter.IsSigned(tc) && !Adapter.IsReal(tc));

                        bool bOptimizeJump = this.GetOptimizeJump(op);
                        if (!bOptimizeJump)
                            m_cpu.CodeSetcc(cond, Register.EAX);
                        else
                            this.SetCondition(op, cond);
                    }
                    else
                    {
                        // 4 byte relational
                        this.SetOptimizeJump(op, false);

                        // 4-byte relations always yield 0/1, computed in CX and moved to AX.
                        bool bSigned = Adapter.IsSigned(tc);
                        tc = TypeClass.Word;
                        if (bSigned)
                            tc = TypeClass.Int;

                        // The sign-aware condition is applied to the high words and the unsigned
                        // one to the low words, because only the high word carries the sign. For
                        // example, -1 < 1: the high words 0xFFFF and 0x0000 compared signed
                        // already decide the result, 1.
                        Condition condLow = m_cpu.TranslateCondition(opCode, bSigned);
                        Condition condHigh = m_cpu.TranslateCondition(opCode, false);

                        string stLabel = Adapter.MakeUniqueLabel("__LCompareRMEnd__");

                        // compare high value
                        m_cpu.CodeRegMemOp(opCode, tc, Register.ECX, (int)dl.Area, dl.Offset + 2, OperatorFlags.None);

                        m_cpu.CodeSetcc(condLow, Register.ECX);
                        // Different high words mean CX already holds the final result; only equal
                        // high words fall through to the low-word compare.
                        GenerateJump(Condition.NE, stLabel, false);

                        // compare low value (called if high equal)
                        m_cpu.CodeRegMemOp(opCode, TypeClass.Word, Register.EAX, (int)dl.Area, dl.Offset, OperatorFlags.None);
                        m_cpu.CodeSetcc(condHigh, Register.ECX);

                        // Both paths meet here; the 0/1 in CX becomes the value in AX.
                        m_cpu.DefineInternalLabel(stLabel);
                        // set return value AX
                        m_cpu.CodeMove(Register.EAX, Register.ECX);
                    }
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// generate FunctionCall for local String operations
        /// </summary>
        /// <param name="op"></param>
        /// <param name="anNestingDepths"></param>
        /// <param name="tcOperator"></param>
        /// <returns></returns>
        private bool GenerateStringOp(
            IOperatorExpression op,
            int[] anNestingDepths,
            TypeClass tcOperator
            )
        {
            // String comparison, MIN, MAX and LIMIT through CodeStringOp. Each operand evaluates
            // to a far pointer in CX:AX, and the first one is parked in SI:DI. Then ES gets the
            // first segment, DS the second segment and SI the second offset, so the strings sit at
            // ES:DI and DS:SI. ES and DS are saved around the operation. Comparisons yield 0/1 or
            // a condition code.
            TypeClass tc = op.Operands[0].Type.DeRefType.Class;
            DebugAssert(Adapter.IsString(tc), "Type STRING or WSTRING expected");

            switch (op.Code)
            {
                case Operator.FPU_MIN:
                case Operator.FPU_MAX:
                case Operator.FPU_EQ:               // comparison operators
                case Operator.FPU_GE:
                case Operator.FPU_GT:
                case Operator.FPU_LE:
                case Operator.FPU_LT:
                case Operator.FPU_NE:
                case Operator.Equal:
                case Operator.GreaterEqual:
                case Operator.Greater:
                case Operator.LessEqual:
                case Operator.Less:
                case Operator.NotEqual:
                    bool bInverseOperands = false;

                    // The deeper operand goes first; ties keep the source order here (>=).
                    if (anNestingDepths[0] >= anNestingDepths[1])
                    {
                        Adapter.Generate(op.Operands[0]);
                        m_cpu.UseReg(Register.EDI, Register.ESI);
                        m_cpu.CodeMove(Register.EDI, Register.EAX);
                        m_cpu.CodeMove(Register.ESI, Register.ECX);
                        Adapter.Generate(op.Operands[1]);
                    }
                    else
                    {
                        Adapter.Generate(op.Operands[1]);
                        m_cpu.UseReg(Register.EDI, Register.ESI);
                        m_cpu.CodeMove(Register.EDI, Register.EAX);
                        m_cpu.CodeMove(Register.ESI, Register.ECX);
                        Adapter.Generate(op.Operands[0]);
                        bInverseOperands = true;
                    }
                    // setup segment register
                    m_cpu.CodePush(SegmentRegister.ES);
                    m_cpu.CodePush(SegmentRegister.DS);
                    // The ES and DS pushes just above must be popped in reverse order right after
                    // the string operation, before any other code is generated.
                    m_cpu.CodeMove(SegmentRegister.ES, Register.ESI);
                    m_cpu.CodeMove(SegmentRegister.DS, Register.ECX);
                    m_cpu.CodeMove(Register.ESI, Register.EAX);

                    // call the string function
                    m_cpu.CodeStringOp(op.Code, tc);

                    // restore data segments
                    m_cpu.CodePop(SegmentRegister.DS);
                    m_cpu.CodePop(SegmentRegister.ES);

                    // restore registers
                    m_cpu.FreeReg(Register.EDI, Register.ESI);

                    // MIN and MAX leave the string operation's result and produce no condition.
                    if (op.Code == Operator.FPU_MIN || op.Code == Operator.FPU_MAX)
                        return true;

                    Operator opCodeAssembler = op.Code;
                    // After reversed evaluation the relation is mirrored; for example, a < b
                    // evaluated as b, a uses Greater.
                    if (bInverseOperands)
                    {
                        // operators of the inverted comparisons
                        switch (op.Code)
                        {
                            case Operator.Greater:
                            case Operator.FPU_GT:
                                opCodeAssembler = Operator.Less;
                                break;
                            case Operator.Less:
                            case Operator.FPU_LT:
                                opCodeAssembler = Operator.Greater;
                                break;
                            case Operator.GreaterEqual:
                            case Operator.FPU_GE:
                                opCodeAssembler = Operator.LessEqual;
                                break;
                            case Operator.LessEqual:
                            case Operator.FPU_LE:
                                opCodeAssembler = Operator.GreaterEqual;
                                break;
                        }
                    }

                    // String comparison results are read with unsigned conditions.
                    Condition condAssembler = m_cpu.TranslateCondition(opCodeAssembler, false);

                    // create bool value from condition flags
                    bool bOptimizeJump = this.GetOptimizeJump(op);
                    if (!bOptimizeJump)
                        m_cpu.CodeSetcc(condAssembler, Register.EAX);
                    else
                        this.SetCondition(op, condAssembler);
                    return true;

                case Operator.FPU_LIMIT:
                    {
                        // LIMIT: MAX of operands 0 and 1 first, and its result pointer moves to
                        // SI:DI. ES and DS are restored before operand 2 is evaluated, so operand
                        // 2 sees the original segments. MIN with operand 2 follows.
                        Adapter.Generate(op.Operands[0]);
                        m_cpu.UseReg(Register.EDI, Register.ESI);
                        m_cpu.CodeMove(Register.EDI, Register.EAX);
                        m_cpu.CodeMove(Register.ESI, Register.ECX);
                        Adapter.Generate(op.Operands[1]);

                        // setup segment register
                        m_cpu.CodePush(SegmentRegister.ES);
                        m_cpu.CodePush(SegmentRegister.DS);
                        m_cpu.CodeMove(SegmentRegister.ES, Register.ESI);
                        m_cpu.CodeMove(SegmentRegister.DS, Register.ECX);
                        m_cpu.CodeMove(Register.ESI, Register.EAX);

                        // call the string function (lower limit)
                        m_cpu.CodeStringOp(Operator.FPU_MAX, tc);
                        // The intermediate MAX result takes the first-operand slot for the MIN
                        // call.
                        m_cpu.CodeMove(Register.EDI, Register.EAX);
                        m_cpu.CodeMove(Register.ESI, Register.ECX);
                        m_cpu.CodePop(SegmentRegister.DS);
                        m_cpu.CodePop(SegmentRegister.ES);

                        Adapter.Generate(op.Operands[2]);

                        // setup segment register
                        m_cpu.CodePush(SegmentRegister.ES);
                        m_cpu.CodePush(SegmentRegister.DS);
                        m_cpu.CodeMove(SegmentRegister.ES, Register.ESI);
                        m_cpu.CodeMove(SegmentRegister.DS, Register.ECX);
                        m_cpu.CodeMove(Register.ESI, Register.EAX);

                        // call the string function (upper limit)
                        m_cpu.CodeStringOp(Operator.FPU_MIN, tc);

                        // restore data segments
                        m_cpu.CodePop(SegmentRegister.DS);
                        m_cpu.CodePop(SegmentRegister.ES);

                        // restore registers
                        m_cpu.FreeReg(Register.EDI, Register.ESI);
                    }
                    return true;

                default:
                    DebugAssert(false, "Operand not implemented");
                    return false;
            } // switch

        }
        private bool Generate32BitIntOp(
            IOperatorExpression op,
            int[] anNestingDepths,
            TypeClass tcOperator
            )
        {
            // Inline 32-bit integer operations on CX:AX, low word in AX. The right operand is
            // pushed while the other is computed, then popped into two free registers if
            // GetFreeRegs finds them. Otherwise it stays on the stack, is read through SI = SP,
            // and its 4 bytes are cleared afterwards. Multiplication, division, other shifts and
            // signed ABS are runtime calls chosen by NeedsExternalFunctionCall.
            switch (op.Code)
            {
                ///==========================================
                /// unary operators
                ///==========================================
                #region Unary Operators
                case Operator.FPU_ABS:
                    // Unsigned ABS is the value itself. Signed ABS maps to int32_abs, so nothing
                    // is emitted for it here.
                    if (Adapter.IsSigned(op.Operands[0].Type.DeRefType.Class))
                        break;
                    Adapter.Generate(op.Operands[0]);
                    break;
                case Operator.Not:
                    Adapter.Generate(op.Operands[0]);
                    // NOT inverts both words independently.
                    m_cpu.CodeIntOp(op.Code, TypeClass.Word, Register.EAX, Register.EAX, OperatorFlags.None);
                    m_cpu.CodeIntOp(op.Code, TypeClass.Word, Register.ECX, Register.ECX, OperatorFlags.None);
                    break;
                #endregion
                ///==========================================
                /// shift by 16 bit
                ///==========================================
                #region shift left
                case Operator.ShiftLeft:
                    {
                        // Only a literal shift by 16 is inline: the low word becomes the high word
                        // and the low word is cleared. For example, 0x00001234 becomes 0x12340000.
                        DebugAssert(op.Operands[1].IsLiteral, "Literal expected");
                        Int32Union iu = Int32Union.Empty();
                        iu.m_uint = GetLiteral(op.Operands[1].Literal(m_scope));
                        DebugAssert(iu.m_uint == 16, "Literal 16 exptected");
                        Adapter.Generate(op.Operands[0]);
                        m_cpu.CodeMove(Register.ECX, Register.EAX);
                        m_cpu.CodeClearRegister(Register.EAX);
                    }
                    break;
                #endregion
                ///==========================================
                /// minimum / maximum
                ///==========================================
                #region min max
                case Operator.FPU_MIN:
                case Operator.FPU_MAX:
                    {
                        bool bPushed = false;
                        // MAX keeps the left operand if its high word is greater (sign-aware) and
                        // takes the right one if the high words differ in the other direction;
                        // equal high words are decided on the unsigned low words. MIN does the
                        // same with less. For example, signed MAX(-1, 0): the high word -1 is not
                        // greater and differs, so 0 is taken.
                        bool bSigned = Adapter.IsSigned(op.Operands[0].Type.DeRefType.Class);
                        TypeClass tc = TypeClass.Word;
                        if (bSigned)
                            tc = TypeClass.Int;
                        Condition condHigh = Condition.VOID;
                        Condition condLow = Condition.VOID;
                        if (op.Code == Operator.FPU_MAX)
                        {
                            condHigh = m_cpu.TranslateCondition(Operator.Greater, bSigned);
                            condLow = m_cpu.TranslateCondition(Operator.Greater, false);
                        }
                        else
                        {
                            condHigh = m_cpu.TranslateCondition(Operator.Less, bSigned);
                            condLow = m_cpu.TranslateCondition(Operator.Less, false);
                        }
                        Register regRightLow = Register.NONE;
                        Register regRightHigh = Register.NONE;

                        // The right operand is evaluated first and pushed, so the left one ends in
                        // CX:AX, which is also where the kept result must be.
                        Adapter.Generate(op.Operands[1]);
                        m_cpu.CodePush(Register.ECX, Register.EAX);
                        Adapter.Generate(op.Operands[0]);
                        // If two registers are free, the right operand is popped into them;
                        // otherwise it stays on the stack.
                        if (!m_cpu.GetFreeRegs(ref regRightLow, ref regRightHigh))
                        {
                            bPushed = true;
                        }
                        else
                        {
                            m_cpu.CodePop(regRightLow, regRightHigh);
                        }

                        Adapter.MakeUniqueLabel("__MinMaxOp0__");
                        string stOp1Label = Adapter.MakeUniqueLabel("__MinMaxOp1__");
                        string stEndLabel = Adapter.MakeUniqueLabel("__MinMaxEnd__");
                        short temp = 0;

                        // compare high value
                        if (bPushed)
                        {
                            // Stack form: the right operand's low word is at SS:[SI+temp] and its
                            // high word at temp+2, where temp is the value returned by UseReg.
                            temp = m_cpu.UseReg(Register.ESI);
                            m_cpu.CodeMove(Register.ESI, Register.ESP);
                            m_cpu.CodeRegMemOp(Operator.Equal, tc, Register.ECX, SegmentRegister.SS,
                                BaseRegister.ESI, (short)(temp + 2), OperatorFlags.None);
                        }
                        else
                        {
                            m_cpu.CodeIntOp(Operator.Equal, tc, Register.ECX, regRightHigh, OperatorFlags.None);
                        }
                        // Left high word greater (or less for MIN) keeps the left value;
                        // otherwise, if the high words differ, the right value is taken.
                        GenerateJump(condHigh, stEndLabel, false);
                        GenerateJump(Condition.NE, stOp1Label, false);

                        // compare low value (high equal)
                        if (bPushed)
                        {
                            m_cpu.CodeRegMemOp(Operator.Equal, TypeClass.Word, Register.EAX, SegmentRegister.SS,
                                BaseRegister.ESI, temp, OperatorFlags.None);
                        }
                        else
                        {
                            m_cpu.CodeIntOp(Operator.Equal, TypeClass.Word, Register.EAX, regRightLow, OperatorFlags.None);
                        }
                        // With equal high words the unsigned low-word test decides.
                        GenerateJump(condLow, stEndLabel, false);

                        // take the second operand
                        m_cpu.DefineInternalLabel(stOp1Label);
                        // Loads the right operand into CX:AX from the stack or from the registers.
                        if (bPushed)
                        {
                            m_cpu.CodeLoad(Register.EAX, TypeClass.Word, SegmentRegister.SS, BaseRegister.ESI, IndexRegister.NONE, temp);
                            m_cpu.CodeLoad(Register.ECX, TypeClass.Word, SegmentRegister.SS, BaseRegister.ESI, IndexRegister.NONE, temp + 2);
                        }
                        else
                        {
                            m_cpu.CodeMove(Register.EAX, regRightLow);
                            m_cpu.CodeMove(Register.ECX, regRightHigh);
                        }
                        m_cpu.DefineInternalLabel(stEndLabel);

                        // The stack slot is released only on the stack path.
                        if (bPushed)
                        {
                            // stack cleanup
                            m_cpu.FreeReg(Register.ESI);
                            m_cpu.CodeClearStack(4, true);
                        }
                    }
                    break;
                #endregion
                ///==========================================
                /// subtraction
                ///==========================================
                #region subtraction
                case Operator.Sub:
                case Operator.FPU_SUB:
                    {
                        bool bPushed = false;

                        // The right operand goes first and is pushed, so the left one ends in
                        // CX:AX as the minuend.
                        Adapter.Generate(op.Operands[1]);
                        m_cpu.CodePush(Register.ECX, Register.EAX);
                        Adapter.Generate(op.Operands[0]);
                        Register regRightLow = Register.NONE;
                        Register regRightHigh = Register.NONE;
                        if (!m_cpu.GetFreeRegs(ref regRightLow, ref regRightHigh))
                        {
                            bPushed = true;
                        }
                        else
                        {
                            m_cpu.CodePop(regRightLow, regRightHigh);
                        }
                        TypeClass tc = TypeClass.Word;
                        if (Adapter.IsSigned(tcOperator))
                            tc = TypeClass.Int;
                        if (bPushed)
                        {
                            short temp = m_cpu.UseReg(Register.ESI);
                            m_cpu.CodeMove(Register.ESI, Register.ESP);
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, SegmentRegister.SS, BaseRegister.ESI, temp, OperatorFlags.None);
                            temp += 2;
                            // The high word subtracts with the borrow of the low word, as in
                            // 0x00010000 - 1 = 0x0000FFFF.
                            m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, SegmentRegister.SS, BaseRegister.ESI, temp, OperatorFlags.SubtractWithBorrow);
                            m_cpu.FreeReg(Register.ESI);
                            m_cpu.CodeClearStack(4, true);
                        }
                        else
                        {
                            // Register form: AX - low, then CX - high with borrow.
                            m_cpu.CodeIntOp(op.Code, tc, Register.EAX, regRightLow, OperatorFlags.None);
                            m_cpu.CodeIntOp(op.Code, tc, Register.ECX, regRightHigh, OperatorFlags.SubtractWithBorrow);
                        }
                    }
                    break;
                #endregion
                ///==========================================
                /// binary operators with literal optimization
                ///==========================================
                #region binary operators
                case Operator.Add:
                case Operator.FPU_ADD:
                case Operator.And:
                case Operator.AndNot:
                case Operator.Or:
                case Operator.OrNot:
                case Operator.ExclusiveOr:
                case Operator.ExclusiveOrNot:
                case Operator.Equal:
                case Operator.NotEqual:
                case Operator.FPU_EQ:
                case Operator.FPU_NE:
                case Operator.Less:
                case Operator.LessEqual:
                case Operator.Greater:
                case Operator.GreaterEqual:
                case Operator.FPU_LT:
                case Operator.FPU_GT:
                case Operator.FPU_LE:
                case Operator.FPU_GE:
                    {
                        bool bPushed = false;
                        bool bInverseOperands = false;
                        bool bConstant = false;
                        Int32Union literalUniversal = Int32Union.Empty();
                        Register regRightLow = Register.NONE;
                        Register regRightHigh = Register.NONE;

                        // handle (generate) operator literal value correct
                        if (op.Operands[0].IsLiteral)
                        {
                            // Literal on the left: only the right side is generated and the
                            // literal becomes an immediate; operand order counts as reversed for
                            // relations.
                            Adapter.Generate(op.Operands[1]);
                            literalUniversal.m_uint = this.GetLiteral(op.Operands[0].Literal(m_scope));
                            bInverseOperands = true;
                            bConstant = true;
                        }
                        else if (op.Operands[1].IsLiteral)
                        {
                            // Literal on the right: the left side goes into CX:AX and the literal
                            // becomes an immediate.
                            literalUniversal.m_uint = this.GetLiteral(op.Operands[1].Literal(m_scope));
                            Adapter.Generate(op.Operands[0]);
                            bConstant = true;
                        }
                        else if (anNestingDepths[0] > anNestingDepths[1])
                        {
                            // Both non-literal and the left deeper: the left side is evaluated and
                            // pushed, the right side goes into CX:AX, and the popped registers
                            // hold the left operand, hence the reversed order.
                            Adapter.Generate(op.Operands[0]);
                            if (m_bInternalPointerOp) m_cpu.CodeGenerate32BitAddress();
                            m_cpu.CodePush(Register.ECX, Register.EAX);
                            Adapter.Generate(op.Operands[1]);
                            if (m_bInternalPointerOp) m_cpu.CodeGenerate32BitAddress();

                            // get registers for direct 32Bit alu access
                            if (!m_cpu.GetFreeRegs(ref regRightLow, ref regRightHigh))
                            {
                                bPushed = true;
                            }
                            else
                            {
                                m_cpu.CodePop(regRightLow, regRightHigh);
                            }
                            bInverseOperands = true;
                        }
                        else    //regular path
                        {
                            // Regular order: the right side is pushed and ends in the free
                            // registers, and the left side stays in CX:AX.
                            Adapter.Generate(op.Operands[1]);
                            if (m_bInternalPointerOp) m_cpu.CodeGenerate32BitAddress();
                            m_cpu.CodePush(Register.ECX, Register.EAX);
                            Adapter.Generate(op.Operands[0]);
                            if (m_bInternalPointerOp) m_cpu.CodeGenerate32BitAddress();

                            // get registers for direct 32Bit alu access
                            if (!m_cpu.GetFreeRegs(ref regRightLow, ref regRightHigh))
                            {
                                bPushed = true;
                            }
                            else
                            {
                                m_cpu.CodePop(regRightLow, regRightHigh);
                            }
                        }

                        switch (op.Code)
                        {
                            case Operator.Add:
                            case Operator.FPU_ADD:
                                {
                                    TypeClass tc = TypeClass.Word;
                                    if (Adapter.IsSigned(tcOperator))
                                        tc = TypeClass.Int;

                                    if (bConstant)
                                    {
                                        // Immediate addition: the low half of the literal into AX,
                                        // the high half with carry into CX. For example,
                                        // 0x00008000 + 0x00018000: the low words 0x8000+0x8000
                                        // give 0x0000 with carry, the high words 0+1+1 give 2, so
                                        // the result is 0x00020000.
                                        m_cpu.CodeConstOp(op.Code, tc, Register.EAX, literalUniversal.m_short0, OperatorFlags.None);
                                        m_cpu.CodeConstOp(op.Code, tc, Register.ECX, literalUniversal.m_short1, OperatorFlags.AddWithCarry);
                                    }
                                    else if (bPushed)
                                    {
                                        // value is on the stack -> access stack
                                        short temp = m_cpu.UseReg(Register.ESI);
                                        m_cpu.CodeMove(Register.ESI, Register.ESP);
                                        m_cpu.CodeRegMemOp(op.Code, tc, Register.EAX, SegmentRegister.SS, BaseRegister.ESI, temp, OperatorFlags.None);
                                        temp += 2;
                                        m_cpu.CodeRegMemOp(op.Code, tc, Register.ECX, SegmentRegister.SS, BaseRegister.ESI, temp, OperatorFlags.AddWithCarry);
                                        m_cpu.FreeReg(Register.ESI);
                                        m_cpu.CodeClearStack(4, true);
                                    }
                                    else
                                    {
                                        // value is in registers
                                        m_cpu.CodeIntOp(op.Code, tc, Register.EAX, regRightLow, OperatorFlags.None);
                                        m_cpu.CodeIntOp(op.Code, tc, Register.ECX, regRightHigh, OperatorFlags.AddWithCarry);
                                    }
                                    if (m_bInternalPointerOp)
                                    {
                                        m_cpu.CodeNormalizePointer();
                                        m_bInternalPointerOp = false;
                                    }
                                }
                                break;
                            case Operator.And:
                            case Operator.AndNot:
                            case Operator.Or:
                            case Operator.OrNot:
                            case Operator.ExclusiveOr:
                            case Operator.ExclusiveOrNot:
                                // Logical operations need no carry, so each word is processed on
                                // its own.
                                if (bConstant)
                                {
                                    m_cpu.CodeConstOp(op.Code, TypeClass.Word, Register.EAX, literalUniversal.m_short0, OperatorFlags.None);
                                    m_cpu.CodeConstOp(op.Code, TypeClass.Word, Register.ECX, literalUniversal.m_short1, OperatorFlags.None);
                                }
                                else if (bPushed)
                                {
                                    short temp = m_cpu.UseReg(Register.ESI);
                                    m_cpu.CodeMove(Register.ESI, Register.ESP);
                                    m_cpu.CodeRegMemOp(op.Code, TypeClass.Word, Register.EAX, SegmentRegister.SS, BaseRegister.ESI, temp, OperatorFlags.None);
                                    temp += 2;
                                    m_cpu.CodeRegMemOp(op.Code, TypeClass.Word, Register.ECX, SegmentRegister.SS, BaseRegister.ESI, temp, OperatorFlags.None);
                                    m_cpu.FreeReg(Register.ESI);
                                    m_cpu.CodeClearStack(4, true);
                                }
                                else
                                {
                                    m_cpu.CodeIntOp(op.Code, TypeClass.Word, Register.EAX, regRightLow, OperatorFlags.None);
                                    m_cpu.CodeIntOp(op.Code, TypeClass.Word, Register.ECX, regRightHigh, OperatorFlags.None);
                                }
                                break;
                            case Operator.Equal:
                            case Operator.NotEqual:
                            case Operator.FPU_EQ:
                            case Operator.FPU_NE:
                                {
                                    // 32-bit equality always yields 0/1 in AX, so the parent
                                    // receives no condition code.
                                    this.SetOptimizeJump(op, false);

                                    short temp = 0;
                                    Condition cond = Condition.EQ;
                                    if ((op.Code == Operator.NotEqual) || (op.Code == Operator.FPU_NE))
                                        cond = Condition.NE;
                                    // With a stack operand, SI copies SP once and both words are
                                    // read relative to it.
                                    if (bPushed)
                                    {
                                        temp = m_cpu.UseReg(Register.ESI);
                                        m_cpu.CodeMove(Register.ESI, Register.ESP);
                                    }

                                    // compare low value
                                    if (bConstant)
                                    {
                                        m_cpu.CodeConstOp(op.Code, TypeClass.Word, Register.EAX, literalUniversal.m_short0, OperatorFlags.None);
                                    }
                                    else if (bPushed)
                                    {
                                        m_cpu.CodeRegMemOp(op.Code, TypeClass.Word, Register.EAX,
                                            SegmentRegister.SS, BaseRegister.ESI, temp, OperatorFlags.None);
                                    }
                                    else
                                    {
                                        m_cpu.CodeIntOp(op.Code, TypeClass.Word, Register.EAX, regRightLow, OperatorFlags.None);
                                    }
                                    // The 0/1 for the low words goes into AX and the one for the
                                    // high words into CX; they are combined below.
                                    m_cpu.CodeSetcc(cond, Register.EAX);

                                    // compare high value
                                    if (bConstant)
                                    {
                                        m_cpu.CodeConstOp(op.Code, TypeClass.Word, Register.ECX, literalUniversal.m_short1, OperatorFlags.None);
                                    }
                                    else if (bPushed)
                                    {
                                        temp += 2;
                                        m_cpu.CodeRegMemOp(op.Code, TypeClass.Word, Register.ECX,
                                            SegmentRegister.SS, BaseRegister.ESI, temp, OperatorFlags.None);
                                    }
                                    else
                                    {
                                        m_cpu.CodeIntOp(op.Code, TypeClass.Word, Register.ECX, regRightHigh, OperatorFlags.None);
                                    }
                                    m_cpu.CodeSetcc(cond, Register.ECX);

                                    // combine low and high
                                    if ((op.Code == Operator.Equal) || (op.Code == Operator.FPU_EQ))
                                        m_cpu.CodeIntOp(Operator.And, TypeClass.Word, Register.EAX, Register.ECX, OperatorFlags.None);
                                    else
                                        m_cpu.CodeIntOp(Operator.Or, TypeClass.Word, Register.EAX, Register.ECX, OperatorFlags.None);

                                    if (bPushed)
                                    {
                                        // stack cleanup
                                        m_cpu.FreeReg(Register.ESI);
                                        m_cpu.CodeClearStack(4, true);
                                    }
                                }
                                break;
                            case Operator.Less:
                            case Operator.LessEqual:
                            case Operator.Greater:
                            case Operator.GreaterEqual:
                            case Operator.FPU_LT:
                            case Operator.FPU_GT:
                            case Operator.FPU_LE:
                            case Operator.FPU_GE:
                                {
                                    // 32-bit relations always yield 0/1, so the parent receives no
                                    // condition code.
                                    this.SetOptimizeJump(op, false);

                                    short temp = 0;
                                    Operator opCode = op.Code;

                                    // swap relational operator for inverted operands
                                    if (bInverseOperands)
                                    {
                                        // With reversed operands the relation is mirrored; for
                                        // example, 5 < x is emitted as x > 5.
                                        switch (op.Code)
                                        {
                                            case Operator.Greater:
                                            case Operator.FPU_GT:
                                                opCode = Operator.Less;
                                                break;
                                            case Operator.Less:
                                            case Operator.FPU_LT:
                                                opCode = Operator.Greater;
                                                break;
                                            case Operator.GreaterEqual:
                                            case Operator.FPU_GE:
                                                opCode = Operator.LessEqual;
                                                break;
                                            case Operator.LessEqual:
                                            case Operator.FPU_LE:
                                                opCode = Operator.GreaterEqual;
                                                break;
                                        }
                                    }

                                    // Signedness comes from operand 0's type and applies only to
                                    // the high-word comparison.
                                    bool bIsSigned = Adapter.IsSigned(op.Operands[0].Type.DeRefType.Class);
                                    TypeClass tc = TypeClass.Word;
                                    if (bIsSigned)
                                        tc = TypeClass.Int;

                                    // The high words use the sign-aware condition and the low
                                    // words the unsigned one.
                                    Condition condHigh = m_cpu.TranslateCondition(opCode, bIsSigned);
                                    Condition condLowHi = m_cpu.TranslateCondition(opCode, false);

                                    string stLabel = Adapter.MakeUniqueLabel("__LCompareEnd__");

                                    // access to memory needed / operand pushed on program stack
                                    if (bPushed)
                                    {
                                        temp = m_cpu.UseReg(Register.ESI);
                                        m_cpu.CodeMove(Register.ESI, Register.ESP);
                                    }

                                    // compare high value
                                    if (bConstant)
                                    {
                                        m_cpu.CodeConstOp(opCode, tc, Register.ECX, literalUniversal.m_short1, OperatorFlags.None);
                                    }
                                    else if (bPushed)
                                    {
                                        m_cpu.CodeRegMemOp(opCode, tc, Register.ECX,
                                            SegmentRegister.SS, BaseRegister.ESI, (short)(temp + 2), OperatorFlags.None);
                                    }
                                    else
                                    {
                                        m_cpu.CodeIntOp(opCode, tc, Register.ECX, regRightHigh, OperatorFlags.None);
                                    }
                                    // Different high words mean CX already holds the result, so
                                    // the NE jump skips the low-word compare.
                                    m_cpu.CodeSetcc(condHigh, Register.ECX);

                                    // jump if not the same
                                    GenerateJump(Condition.NE, stLabel, false);

                                    // compare low value (called if high equal)
                                    if (bConstant)
                                    {
                                        m_cpu.CodeConstOp(opCode, TypeClass.Word, Register.EAX, literalUniversal.m_short0, OperatorFlags.None);
                                    }
                                    else if (bPushed)
                                    {
                                        m_cpu.CodeRegMemOp(opCode, TypeClass.Word, Register.EAX, SegmentRegister.SS,
                                            BaseRegister.ESI, temp, OperatorFlags.None);
                                    }
                                    else
                                    {
                                        m_cpu.CodeIntOp(opCode, TypeClass.Word, Register.EAX, regRightLow, OperatorFlags.None);
                                    }
                                    // Reached only with equal high words: the unsigned low-word
                                    // result replaces CX.
                                    m_cpu.CodeSetcc(condLowHi, Register.ECX);
                                    m_cpu.DefineInternalLabel(stLabel);

                                    // set return value AX
                                    m_cpu.CodeMove(Register.EAX, Register.ECX);

                                    // The stack operand is released after the result is in AX.
                                    if (bPushed)
                                    {
                                        // stack cleanup
                                        m_cpu.FreeReg(Register.ESI);
                                        m_cpu.CodeClearStack(4, true);
                                    }
                                }
                                break;
                            default:
                                DebugAssert(false, "Operator not defined");
                                break;
                        }
                    }
                    break;
                #endregion
                default:
                    DebugAssert(false, "Operator not defined!");
                    return false;
            }
            return true;
        }

        // possible return values: only unsigned types (others are checked before)
        private uint GetLiteral(ILiteralValue literal)
        {
            // Returns the low 32 bits of an integer literal as uint; for example, signed -1 gives
            // 0xFFFFFFFF. Any other literal kind fires the assertion and also yields 0xFFFFFFFF.
            switch (literal.KindOf)
            {
                case KindOfLiteral.SignedInteger:
                    return (uint)literal.SignedLong;

                case KindOfLiteral.UnsignedInteger:
                    return (uint)literal.UnsignedLong;

                default:
                    DebugAssert(false, "Unknown literal!");
                    return 0xffffffff;
            }
        }

        // possible return values: all types and the bool value at least as an int16
        private bool GetLiteral(ILiteralValue literal, out short sImmediate)
        {
            // Fits a literal into a 16-bit immediate. BOOL gives 0 or 1. Signed integers must lie
            // in -32768..32767, and unsigned ones in 0..65535, reinterpreted as short, so 40000
            // becomes -25536. Floats, strings and out-of-range values return false, and the caller
            // uses a register path.
            sImmediate = 0;
            switch (literal.KindOf)
            {
                case KindOfLiteral.Bool:
                    if (literal.Bool)
                        sImmediate = 0x1;
                    return true;

                case KindOfLiteral.SignedInteger:
                    if ((literal.SignedLong > Int16.MaxValue) || (literal.SignedLong < Int16.MinValue))
                        return false;
                    sImmediate = (short)literal.SignedLong;
                    return true;

                case KindOfLiteral.UnsignedInteger:
                    if (literal.UnsignedLong > UInt16.MaxValue)
                        return false;
                    sImmediate = (short)literal.UnsignedLong;
                    return true;

                case KindOfLiteral.Float:
                    return false;

                case KindOfLiteral.String:
                    return false;

                default:
                    DebugAssert(false, "Unknown literal!");
                    return false;
            }
        }

        private bool Generate16BitConstOp(
            IOperatorExpression op,
            ICompiledType type)
        {
            // Uses an immediate for a literal operand in integer operations on 1- or 2-byte types;
            // reals and 32-bit left types return false. Shifts, rotates and subtraction accept the
            // literal only on the right, commutative operations on either side. Comparisons accept
            // it on either side, with the relation mirrored when it is on the left.
            TypeClass tcLHS = op.Operands[0].Type.DeRefType.Class;
            if (Adapter.IsReal(tcLHS))
                return false;

            // Types that need two registers are handled by Generate32BitIntOp.
            if (Use2Reg(tcLHS)) return false;

            short wLiteralOperand;
            switch (op.Code)
            {
                case Operator.RotateLeft:
                case Operator.RotateRight:
                case Operator.ShiftLeft:
                case Operator.ShiftRight:
                case Operator.Sub:
                case Operator.FPU_SUB:
                    ///================================================
                    /// binary non commutative operations
                    ///================================================
                    if (
                        (!op.Operands[1].IsLiteral) ||
                        (!this.GetLiteral(op.Operands[1].Literal(m_scope), out wLiteralOperand))
                        )
                        break;
                    // The literal is on the right, so the left side goes into AX and the immediate
                    // is applied to it.
                    Adapter.Generate(op.Operands[0]);
                    // A right shift of an intermediate result first extends AX according to the
                    // left type, since that value was left in the register by an operation rather
                    // than loaded from a variable.
                    if (op.Code == Operator.ShiftRight && IsIntermediateResult(op.Operands[0]))
                        m_cpu.CodeExtendRegister(tcLHS, Register.EAX);

                    m_cpu.CodeConstOp(op.Code, tcLHS,
                        Register.EAX, wLiteralOperand, OperatorFlags.None);
                    return true;
                case Operator.Add:
                case Operator.And:
                case Operator.AndNot:
                case Operator.Or:
                case Operator.OrNot:
                case Operator.ExclusiveOr:
                case Operator.ExclusiveOrNot:
                case Operator.FPU_ADD:
                ///================================================
                /// binary commutative operations
                ///================================================
                    if (op.Operands[0].IsLiteral && GetLiteral(op.Operands[0].Literal(m_scope), out wLiteralOperand))
                    {
                        // A literal on the left is allowed only because the operation is
                        // commutative.
                        Adapter.Generate(op.Operands[1]);
                        m_cpu.CodeConstOp(op.Code, tcLHS,
                            Register.EAX, wLiteralOperand, OperatorFlags.None);
                        return true;
                    }

                    if (
                        (!op.Operands[1].IsLiteral) ||
                        (!GetLiteral(op.Operands[1].Literal(this.m_scope), out wLiteralOperand))
                        )
                        break;
                    Adapter.Generate(op.Operands[0]);
                    m_cpu.CodeConstOp(op.Code, tcLHS,
                        Register.EAX, wLiteralOperand, OperatorFlags.None);
                    return true;

                case Operator.Equal:
                case Operator.NotEqual:
                case Operator.LessEqual:
                case Operator.Less:
                case Operator.GreaterEqual:
                case Operator.Greater:
                case Operator.FPU_EQ:
                case Operator.FPU_GE:
                case Operator.FPU_GT:
                case Operator.FPU_LE:
                case Operator.FPU_LT:
                case Operator.FPU_NE:
                    ///================================================
                    /// binary relational operations       
                    ///================================================
                    short wLiteralLhs = 0;
                    bool bEndless = false;
                    bool bGenerated = false;
                    // Either side may be the literal; the other side is generated into AX.
                    if (op.Operands[0].IsLiteral && GetLiteral(op.Operands[0].Literal(m_scope), out wLiteralLhs))
                    {
                        Adapter.Generate(op.Operands[1]);
                        // bEndless carries the left type's signedness into TranslateCondition.
                        bEndless = Adapter.IsSigned(tcLHS);
                        bGenerated = true;
                    }
                    else if (op.Operands[1].IsLiteral && GetLiteral(op.Operands[1].Literal(m_scope), out wLiteralLhs))
                    {
                        Adapter.Generate(op.Operands[0]);
                        bEndless = Adapter.IsSigned(tcLHS);
                    }
                    else
                        return false;

                    // swap relational operator if the literal is the left operand
                    Operator opCodeConst = op.Code;
                    // A literal on the left mirrors the relation; for example, 5 < x is emitted as
                    // x > 5.
                    if (bGenerated)
                    {
                        switch (op.Code)
                        {
                            case Operator.Greater:
                            case Operator.FPU_GT:
                                opCodeConst = Operator.Less;
                                break;
                            case Operator.Less:
                            case Operator.FPU_LT:
                                opCodeConst = Operator.Greater;
                                break;
                            case Operator.GreaterEqual:
                            case Operator.FPU_GE:
                                opCodeConst = Operator.LessEqual;
                                break;
                            case Operator.LessEqual:
                            case Operator.FPU_LE:
                                opCodeConst = Operator.GreaterEqual;
                                break;
                            default:
                                break;
                        }
                    }

                    // handle optimizations for comparison
                    m_cpu.CodeConstOp(opCodeConst, tcLHS, Register.EAX, wLiteralLhs, OperatorFlags.None);
                    // The result is 0/1 in AX, or a condition code for a jump-optimised parent.
                    Condition cond = m_cpu.TranslateCondition(opCodeConst, bEndless);
                    bool bOptimizeJump = this.GetOptimizeJump(op);
                    if (!bOptimizeJump)
                        m_cpu.CodeSetcc(cond, Register.EAX);
                    else
                        this.SetCondition(op, cond);
                    return true;
            }
            return false;
        }

        public bool Generate(IOperatorExpression op,
            int[] anNestingDepths,
            ICompiledType type
            )
        {
            string stFunctionName = "";
            TypeClass tcFunctionType = TypeClass.Void;
            // Main operator dispatcher. Operators that need a runtime routine must not reach this
            // point, which this assertion checks. Special operators come first: address
            // arithmetic, ADR, short-circuit, precedence, TRUNC, MUX and SEL. The remaining
            // operators go, by left operand type, to the string, memory, FPU, immediate and 32-bit
            // paths, and finally to generic 16-bit register code.
            DebugAssert(
                !NeedsExternalFunctionCall(op, op.Type, ref stFunctionName, ref tcFunctionType),
                "Operator needs external function call"
                );

            TypeClass tcLHS = op.Operands[0].Type.DeRefType.Class;

            switch (op.Code)
            {
                #region add to address
                case Operator.AddToAddress:
                    {
                        // Operand 0 is an operator expression whose two operands are the base and
                        // the offset of a far address. The word at base+offset has operand 1's
                        // value added to it and is stored back.
                        IOperatorExpression opAddress = op.Operands[0] as IOperatorExpression;

                        // calculate the far address
                        Adapter.Generate(opAddress.Operands[0]);
                        // The base is converted to a 32-bit address, and the offset is added to it
                        // with carry.
                        m_cpu.CodeGenerate32BitAddress();
                        m_cpu.CodePush(Register.ECX, Register.EAX);
                        Register regLow = Register.EDX;
                        Register regHigh = Register.ESI;
                        m_cpu.UseReg(regLow);
                        m_cpu.UseReg(regHigh);
                        Adapter.Generate(opAddress.Operands[1]);
                        m_cpu.CodePop(regLow, regHigh);
                        m_cpu.CodeIntOp(Operator.Add, TypeClass.DInt, Register.EAX, regLow, OperatorFlags.None);
                        m_cpu.CodeIntOp(Operator.Add, TypeClass.DInt, Register.ECX, regHigh, OperatorFlags.AddWithCarry);
                        m_cpu.FreeReg(regHigh);
                        m_cpu.FreeReg(regLow);
                        // The 32-bit sum is turned back into a far pointer in CX:AX.
                        m_cpu.CodeNormalizePointer();

                        // load the value at the address
                        m_cpu.CodePush(SegmentRegister.DS);
                        // DS is switched to the target segment for the load and the store and
                        // restored at the end.
                        m_cpu.CodeMove(SegmentRegister.DS, Register.ECX);
                        m_cpu.CodeMove(Register.EBX, Register.EAX);
                        m_cpu.CodeLoad(Register.EAX, TypeClass.Word, SegmentRegister.DS, BaseRegister.EBX, IndexRegister.NONE, 0);
                        m_cpu.UseReg(Register.EDI);
                        m_cpu.CodeMove(Register.EDI, Register.EAX);
                        // BX, the target offset, is pushed so that it survives the generation of
                        // operand 1.
                        m_cpu.CodePush(Register.EBX);

                        // add the value and store it back
                        Adapter.Generate(op.Operands[1]);
                        m_cpu.CodeIntOp(Operator.Add, TypeClass.Word, Register.EDI, Register.ECX, OperatorFlags.None);
                        m_cpu.CodePop(Register.EBX);
                        m_cpu.CodeStore(Register.EDI, TypeClass.Word, SegmentRegister.DS, BaseRegister.EBX, IndexRegister.NONE, 0, false);
                        m_cpu.FreeReg(Register.EDI);
                        m_cpu.CodePop(SegmentRegister.DS);
                    }
                    return true;
                #endregion add to address

                #region ADR
                case Operator.Address:
                    // ADR: the operand itself is generated for its address.
                    Adapter.Generate(op.Operands[0]);
                    return true;
                #endregion ADR

                case Operator.ShortCircuitAND:
                case Operator.ShortCircuitOR:
                    // AND/OR short-circuit evaluation writes either a value or jumps.
                    GenerateShortCircuit(op, type);
                    return true;

                case Operator.TestAndSet:
                    DebugAssert(false, "Operator TestAndSet not implemented");
                    return true;

                #region Precedence Operators (, ...)
                case Operator.Precedence:
                    // Parentheses only group; the inner expression is generated unchanged.
                    Adapter.Generate(op.Operands[0]);
                    return true;
                #endregion Precedence Operators

                case Operator.FPU_TRUNC:
                    // TRUNC goes to the FPU path.
                    return GenerateFPUOp(op, anNestingDepths, type.Class);

                #region MUX
                case Operator.Mux:
                    {
                        // MUX(K, IN0, ..., INn): K in AX is compared with 0, 1, ... and each
                        // mismatch jumps to the next test. The last input has no test and acts as
                        // the default. For example, with four operands K=0 gives IN0, K=1 gives
                        // IN1, and any other K gives IN2.
                        Adapter.Generate(op.Operands[0]);
                        string stEndLabel = Adapter.MakeUniqueLabel(Operator.Mux.ToString() + "_END");
                        string stNextPrefix = Operator.Mux.ToString() + "_NEXT";
                        string stNextLabel = "";
                        int nOperands = op.Operands.Length;
                        for (int i = 1; i < nOperands; i++)
                        {
                            if (i > 1)
                                m_cpu.DefineLabel(stNextLabel);
                            if (i < nOperands - 1)
                            {
                                stNextLabel = Adapter.MakeUniqueLabel(stNextPrefix + i.ToString());
                                // Compares with i-1 because operand 1 is input 0.
                                m_cpu.CodeCompareConst(Register.EAX, (short)(i - 1));
                                GenerateJump(Condition.NE, stNextLabel, false);
                            }
                            Adapter.Generate(op.Operands[i]);
                            if (i < nOperands - 1)
                                GenerateJump(stEndLabel);
                        }
                        // All chosen inputs meet here with their value in the result registers.
                        m_cpu.DefineLabel(stEndLabel);

                        // Each branch's real value was counted as one FPU entry at generation
                        // time, but only one branch runs, so nOperands-2 entries are removed; for
                        // example, 2 for three inputs.
                        if (m_cpu.IsRealWithFPU(type.Class))
                            m_cpu.DecrementFPUEntries(nOperands - 2);
                    }
                    return true;
                #endregion MUX

                #region SEL
                case Operator.Sel:
                    {
                        Adapter.Generate(op.Operands[0]);
                        string stEndLabel = Adapter.MakeUniqueLabel(Operator.Sel.ToString() + "_END");
                        string stNextLabel = Adapter.MakeUniqueLabel(Operator.Sel.ToString() + "_NEXT");
                        // SEL(G, IN0, IN1): G true jumps to IN1, and G false falls through to IN0.
                        m_cpu.CodeJump(Condition.TRUE, stNextLabel, Register.EAX);
                        Adapter.Generate(op.Operands[1]);
                        GenerateJump(stEndLabel);
                        m_cpu.DefineLabel(stNextLabel);
                        Adapter.Generate(op.Operands[2]);
                        m_cpu.DefineLabel(stEndLabel);

                        // Two real values were counted on the FPU stack but only one runs, so one
                        // entry is removed.
                        if (m_cpu.IsRealWithFPU(type.Class))
                            m_cpu.DecrementFPUEntries(1);
                    }
                    return true;
                #endregion SEL

                default:
                    break;
            }

            // The order matters: strings first, then the absolute-memory form (which also handles
            // FPU reals), then FPU reals, then 16-bit immediates, then 32-bit integers. The first
            // path that succeeds ends generation; otherwise generic 1- and 2-byte code follows.
            if (Adapter.IsString(tcLHS))
                return GenerateStringOp(op, anNestingDepths, type.Class);
            if (GenerateRegMemOp(op, type.Class))
                return true;
            if (Adapter.IsReal(tcLHS))
                return GenerateFPUOp(op, anNestingDepths, type.Class);
            if (Generate16BitConstOp(op, type))
                return true;
            if (Use2Reg(tcLHS))
                return Generate32BitIntOp(op, anNestingDepths, type.Class);

            switch (op.Code)
            {
                case Operator.TIME:
                    DebugAssert(false, "Operator TIME needs external Function call");
                    break;

                case Operator.Ini:
                    DebugAssert(false, "Operator INI not defined!");
                    break;

                /// unary operators ///                  
                #region unary operators

                case Operator.Not:
                    // NOT flips all bits of AX.
                    Adapter.Generate(op.Operands[0]);
                    m_cpu.CodeIntOp(op.Code, type.Class, Register.EAX, Register.EAX, OperatorFlags.None);
                    // For BIT/BOOL, AND 1 brings the value back to 0 or 1; for example, 1 becomes
                    // 0xFFFE and then 0. Other types are zero-extended to their size.
                    if (type.Class == TypeClass.Bit || type.Class == TypeClass.Bool)
                    {
                        m_cpu.CodeConstOp(Operator.And, type.Class, Register.EAX, 0x1, OperatorFlags.None);
                    }
                    else
                    {
                        m_cpu.CodeZeroExtend(Register.EAX, type.Size(this.Scope));
                    }
                    break;

                case Operator.FPU_ABS:
                    Adapter.Generate(op.Operands[0]);
                    // Unsigned ABS needs no code.
                    if (Adapter.IsSigned(tcLHS))
                    {
                        m_cpu.CodeIntOp(op.Code, tcLHS, Register.EAX, Register.EAX, OperatorFlags.None);
                    }
                    break;
                #endregion unary operators

                #region limit
                case Operator.FPU_LIMIT:
                    // 16-bit LIMIT: MAX(MN, IN) with MN held in DX, the result moved to DX, then
                    // MIN with MX.
                    Adapter.Generate(op.Operands[0]);
                    m_cpu.UseReg(Register.EDX);
                    m_cpu.CodeMove(Register.EDX, Register.EAX);
                    Adapter.Generate(op.Operands[1]);
                    m_cpu.CodeIntOp(Operator.FPU_MAX, type.Class, Register.EAX, Register.EDX, OperatorFlags.None);
                    m_cpu.CodeMove(Register.EDX, Register.EAX);
                    Adapter.Generate(op.Operands[2]);
                    m_cpu.CodeIntOp(Operator.FPU_MIN, tcLHS, Register.EAX, Register.EDX, OperatorFlags.None);
                    m_cpu.FreeReg(Register.EDX);
                    break;
                #endregion limit

                ///==========================================
                /// binary operators
                ///==========================================
                #region binary operators
                case Operator.FPU_MIN:
                case Operator.FPU_MAX:
                case Operator.Add:
                case Operator.Sub:
                case Operator.Mul:
                case Operator.And:
                case Operator.AndNot:
                case Operator.Or:
                case Operator.OrNot:
                case Operator.ExclusiveOr:
                case Operator.ExclusiveOrNot:
                case Operator.FPU_ADD:
                case Operator.FPU_SUB:
                case Operator.FPU_MUL:
                    {
                        DebugAssert(op.Operands.Length == 2, "Only 2 operands exptected!");
                        // Deeper operand first. Both orders end with operand 0 in AX and operand 1
                        // in DX, subtraction through the exchange, so a - b is computed with AX=a
                        // and DX=b.
                        if (anNestingDepths[0] > anNestingDepths[1])
                        {
                            Adapter.Generate(op.Operands[0]);
                            m_cpu.UseReg(Register.EDX);
                            m_cpu.CodeMove(Register.EDX, Register.EAX);
                            Adapter.Generate(op.Operands[1]);
                            if (op.Code == Operator.Sub || op.Code == Operator.FPU_SUB)
                            {
                                m_cpu.CodeExchange(Register.EDX, Register.EAX);       // exchange for non-commutative
                            }
                        }
                        else
                        {
                            Adapter.Generate(op.Operands[1]);
                            m_cpu.UseReg(Register.EDX);
                            m_cpu.CodeMove(Register.EDX, Register.EAX);
                            Adapter.Generate(op.Operands[0]);
                        }

                        // AX op DX gives the result in AX, and DX is released.
                        m_cpu.CodeIntOp(op.Code, type.Class, Register.EAX, Register.EDX, OperatorFlags.None);

                        m_cpu.FreeReg(Register.EDX);
                    }
                    break;
                #endregion binary operators

                #region shift and rotate
                case Operator.RotateLeft:
                case Operator.RotateRight:
                case Operator.ShiftLeft:
                case Operator.ShiftRight:
                    // Shifts: the value is kept in DX, the count is evaluated and moved to CX, and
                    // the value returns to AX before the shift by CX.
                    Adapter.Generate(op.Operands[0]);
                    if (op.Code == Operator.ShiftRight && IsIntermediateResult(op.Operands[0]))
                        m_cpu.CodeExtendRegister(tcLHS, Register.EAX);
                    m_cpu.UseReg(Register.EDX);
                    m_cpu.CodeMove(Register.EDX, Register.EAX);
                    Adapter.Generate(op.Operands[1]);
                    m_cpu.UseReg(Register.ECX);
                    m_cpu.CodeMove(Register.ECX, Register.EAX);
                    m_cpu.CodeMove(Register.EAX, Register.EDX);
                    m_cpu.CodeIntOp(op.Code, tcLHS, Register.EAX, Register.ECX, OperatorFlags.None);
                    m_cpu.FreeReg(Register.ECX);
                    m_cpu.FreeReg(Register.EDX);
                    break;
                #endregion shift and rotate

                #region division
                case Operator.Div:
                case Operator.Mod:
                case Operator.FPU_DIV:
                    // Both orders end with the dividend in AX and the divisor in CX; on ties the
                    // right side goes first.
                    if (anNestingDepths[1] >= anNestingDepths[0])
                    {
                        Adapter.Generate(op.Operands[1]);
                        m_cpu.CodePush(Register.EAX);
                        Adapter.Generate(op.Operands[0]);
                        m_cpu.UseReg(Register.ECX);
                        m_cpu.CodePop(Register.ECX);
                    }
                    else
                    {
                        // Left first: the divisor is evaluated last and moved to CX, then the
                        // dividend is popped back into AX.
                        Adapter.Generate(op.Operands[0]);
                        m_cpu.CodePush(Register.EAX);
                        Adapter.Generate(op.Operands[1]);
                        m_cpu.UseReg(Register.ECX);
                        m_cpu.CodeMove(Register.ECX, Register.EAX);
                        m_cpu.CodePop(Register.EAX);
                    }
                    m_cpu.CodeIntOp(op.Code, type.Class, Register.EAX, Register.ECX, OperatorFlags.None);
                    m_cpu.FreeReg(Register.ECX);
                    break;
                #endregion division

                #region comparison
                case Operator.Equal:
                case Operator.NotEqual:
                case Operator.GreaterEqual:
                case Operator.Greater:
                case Operator.LessEqual:
                case Operator.Less:
                case Operator.FPU_LT:
                case Operator.FPU_GT:
                case Operator.FPU_LE:
                case Operator.FPU_GE:
                case Operator.FPU_EQ:
                case Operator.FPU_NE:
                    {
                        // Both orders compare operand 0 against operand 1: AX with DX, or DX with
                        // AX.
                        if (anNestingDepths[1] > anNestingDepths[0])
                        {
                            Adapter.Generate(op.Operands[1]);
                            m_cpu.UseReg(Register.EDX);
                            m_cpu.CodeMove(Register.EDX, Register.EAX);
                            Adapter.Generate(op.Operands[0]);
                            m_cpu.CodeIntOp(op.Code, tcLHS, Register.EAX, Register.EDX, OperatorFlags.None);
                        }
                        else
                        {
                            Adapter.Generate(op.Operands[0]);
                            m_cpu.UseReg(Register.EDX);
                            m_cpu.CodeMove(Register.EDX, Register.EAX);
                            Adapter.Generate(op.Operands[1]);
                            m_cpu.CodeIntOp(op.Code, tcLHS, Register.EDX, Register.EAX, OperatorFlags.None);
                        }
                        bool bSigned = Adapter.IsSigned(tcLHS);
                        // Signedness comes from the left operand's type.
                        Condition cond = m_cpu.TranslateCondition(op.Code, bSigned);
                        bool bOptimizeJump = this.GetOptimizeJump(op);
                        if (!bOptimizeJump)
                            m_cpu.CodeSetcc(cond, Register.EAX);
                        else
                            this.SetCondition(op, cond);
                        m_cpu.FreeReg(Register.EDX);
                    }
                    break;
                #endregion comparison

                default:
                    DebugAssert(false, "Code386: Unknown operator");
                    return false;
            }
            return true;
        } // Generate(op)
        public bool Generate(IConversionExpression conv)
        {
            String stExternalFunction = "";
            TypeClass tcWithType = TypeClass.Void;
            // Conversions that need a runtime routine must not reach this point.
            DebugAssert(
                !NeedsExternalFunctionCall(conv, ref stExternalFunction, ref tcWithType),
                "Conversion needs external function call"
                );
            // The inner expression receives this node's CG attributes, so jump requests pass
            // through the conversion.
            SetCGAttributes(conv.Exp, GetCGAttributes(conv));
            Adapter.Generate(conv.Exp);
            // Implicit conversions between single-register types emit no code; explicit ones and
            // any involving a 32-bit type go through CodeConvert.
            if (!conv.Implicit || Use2Reg(conv.From) || Use2Reg(conv.To))
                m_cpu.CodeConvert(conv.From, conv.To);
            // This node takes over whatever the inner expression stored, such as a condition code
            // or a cleared label.
            SetCGAttributes(conv, GetCGAttributes(conv.Exp));
            return true;
        }
        #endregion

        #region Direct Variable Access

        public void GenerateLiteral(ILiteralExpression literalexp)
        {
            // The literal goes into AX, or CX:AX for two-register types, sized by the dereferenced
            // type class.
            LoadLiteral(literalexp.LiteralValue, literalexp.Type.DeRefType.Class, Register.EAX);
        }

        public bool Use2Reg(TypeClass tc)
        {
            // True when a value needs the CX:AX pair: more than 2 bytes and not a real kept on the
            // FPU. For example, DINT (4 bytes) gives true, INT false, and REAL with FPU false;
            // sizes above 4 only fire the assertion.
            int si = this.Adapter.GetTypeSize(tc);

            if (si > 2)
            {
                if (m_bFPU && this.Adapter.IsReal(tc))
                    return false;

                DebugAssert(si <= 4, "64 bit data types not supported");
                return true;
            }
            return false;
        }

        /// <summary>
        /// generate a constant literal
        /// </summary>
        /// <param name="literal">constant literal</param>
        /// <param name="tc">type of the constant</param>
        /// <param name="byRegDest">the destination register of the (low word of the) value</param>
        private void LoadLiteral(ILiteralValue literal, TypeClass tc, Register byRegDest)
        {
            // Integer literals are split into 16-bit words: the low word into the target register
            // and, for two-register types, the high word into CX. For example, 0x00012345 loads
            // 0x2345 and 0x0001.
            switch (literal.KindOf)
            {
                case KindOfLiteral.Bool:
                    byte bValue = 0;
                    // BOOL is loaded as 0 or 1.
                    if (literal.Bool)
                        bValue = 0x1;					
                    m_cpu.CodeLoadConstant((ushort)bValue, byRegDest);
                    break;

                case KindOfLiteral.SignedInteger:
                    DebugAssert(!this.Adapter.IsLType(tc), "64 bit data types not supported");
                    Int64Union liSigned = Int64Union.Empty();
                    liSigned.m_long = literal.SignedLong;
                    m_cpu.CodeLoadConstant(liSigned.m_ushort0, byRegDest);
                    if (Use2Reg(tc))
                    {
                        m_cpu.CodeLoadConstant(liSigned.m_ushort1, Register.ECX);	// high word
                    }
                    break;

                case KindOfLiteral.UnsignedInteger:
                    DebugAssert(!this.Adapter.IsLType(tc), "64 bit data types not supported");
                    Int64Union liUnsigned = Int64Union.Empty();
                    liUnsigned.m_ulong = (ulong)literal.UnsignedLong;
                    m_cpu.CodeLoadConstant(liUnsigned.m_ushort0, byRegDest);
                    if (Use2Reg(tc))
                    {
                        m_cpu.CodeLoadConstant(liUnsigned.m_ushort1, Register.ECX);	// high word
                    }
                    break;

                case KindOfLiteral.Float:
                    // With the FPU, the emitter loads the float as a real of type tc. Without it,
                    // the 32-bit single-precision bit pattern goes into the register pair as two
                    // words.
                    if (this.m_bFPU)
                    {
                        m_cpu.CodeLoadConstant(literal.Float, tc, byRegDest);
                        break;
                    }
                    // simulates floats with integer-literals
                    DebugAssert(!this.Adapter.IsLType(tc), "64 bit data types not supported");
                    Int64Union liFloat = Int64Union.Empty();
                    liFloat.m_float = (float)literal.Float;
                    m_cpu.CodeLoadConstant(liFloat.m_ushort0, byRegDest);
                    m_cpu.CodeLoadConstant(liFloat.m_ushort1, Register.ECX);
                    break;

                case KindOfLiteral.String:
                    // String literals are encoded by ICodeAdapter5 when available. Otherwise
                    // STRING uses Encoding.Default and any other string type UTF-16 little-endian
                    // (Encoding.Unicode).
                    if (this.Adapter5 != null)
                    {
                        m_cpu.CodeLoadConstant(Adapter5.GetStringBytes(literal.String,tc,false,1), byRegDest); 
                    }
                    else if (tc == TypeClass.String)
                    {
                        m_cpu.CodeLoadConstant(literal.String, Encoding.Default, byRegDest);
                    }
                    else
                    {
                        m_cpu.CodeLoadConstant(literal.String, Encoding.Unicode, byRegDest);
                    }
                    break;

                default:
                    DebugAssert(false, "Unknown literal!");
                    break;
            }
        }

        /// <summary>
        /// handle index calculation
        /// calculate index, multiply index with basesize and save result to DI
        /// </summary>
        /// <param name="indexinfo">index information</param>
        /// <param name="am">data needed for calculating the data location</param>
        /// <returns>true - index calculation done, false - no index calculation</returns>
        private bool HandleIndexPreLoad(IIndexInfo indexinfo, IAccessMode am)
        {
            // Computes the scaled array index into DI and reserves DI until HandleIndexPostLoad.
            // Scaling is a left shift by log2 of the element size; for example, BaseSize 4 and
            // index 3 give 12. Only 1, 2, 4 and 8 are accepted. Without an index expression no
            // code is emitted and the result is false.
            int iBaseSize = 0;
            IExpression expIndex = null;
            if (indexinfo != null)
            {
                expIndex = indexinfo.IndexExpression;
                iBaseSize = indexinfo.BaseSize;
            }
            if (expIndex != null)
            {
                m_cpu.UseReg(Register.EDI);
                // For write, set and reset, the value to store is in AX (and possibly CX) and must
                // survive the index evaluation.
                bool bStore = am.GetAccessMode(AccessModeFlags.Write)
                           || am.GetAccessMode(AccessModeFlags.Set)
                           || am.GetAccessMode(AccessModeFlags.Reset);
                if (bStore)
                {
                    // AX is parked in DI, and CX is pushed when the index type itself needs two
                    // registers.
                    m_cpu.CodeMove(Register.EDI, Register.EAX);
                    if (Use2Reg(expIndex.Type.Class))
                    {
                        m_cpu.CodePush(Register.ECX);
                    }

                }
                Adapter.Generate(expIndex);
                if (iBaseSize > 1)
                {
                    short tmp = 0;
                    switch (iBaseSize)
                    {
                        case 2:	// shl 1
                            tmp = 1;
                            break;
                        case 4:	// shl 2
                            tmp = 2;
                            break;
                        case 8:	// shl 3
                            tmp = 3;
                            break;
                        default:
                            DebugAssert(false, "Unknown scale");
                            break;
                    }
                    // The shift is done on the word in AX, so the scaled index must fit 16 bits.
                    m_cpu.CodeConstOp(Operator.ShiftLeft, TypeClass.Word, Register.EAX, tmp, OperatorFlags.None);
                }
                if (bStore)
                {
                    if (Use2Reg(expIndex.Type.Class))
                    {
                        m_cpu.CodePop(Register.ECX);
                    }
                    // The exchange puts the value back in AX and the scaled index in DI.
                    m_cpu.CodeExchange(Register.EDI, Register.EAX);
                }
                else
                {
                    // Read: the index simply moves to DI.
                    m_cpu.CodeMove(Register.EDI, Register.EAX);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// reset Index Register
        /// </summary>
        /// <param name="indexinfo"></param>
        private void HandleIndexPostLoad(IIndexInfo indexinfo)
        {
            // Releases DI under the same test on the index expression that HandleIndexPreLoad used
            // to reserve it.
            if ((indexinfo != null) && (indexinfo.IndexExpression != null))
            {
                m_cpu.FreeReg(Register.EDI);
            }
        }

        public Access BitAccess(IAccessMode am, int nBitNr)
        {
            // Bit number -1 means no bit access. Otherwise Set wins over Reset, Reset over Write,
            // and Write over Read.
            if (nBitNr == -1)
                return Access.None;
            Access access = Access.None;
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
        /// Code bit access
        /// </summary>
        /// <param name="access">what to do on the access</param>
        /// <param name="tc">type of the source operand</param>
        /// <param name="nBitNrPrm">bit number to generate</param>
        public void CodeBitAccess(Access access, TypeClass tc, int nBitNrPrm)
        {
            // Works on the variable's value already in AX (bits 0..15) or CX (bits 16..31); for
            // example, bit 18 uses bit 2 of CX. Read leaves 0/1 in AX. Set, Reset and Write use
            // the boolean in DX and change the register copy, which the caller then stores back.
            DebugAssert(nBitNrPrm < 32 && nBitNrPrm >= 0, "Bit number > 32");

            string stLabel = "";
            short wInImmediate = (short)nBitNrPrm;
            Register byRegDestAccess = Register.EAX;
            if (wInImmediate > 15)
            {
                byRegDestAccess = Register.ECX;
                wInImmediate -= 16;
            }

            switch (access)
            {
                // Read shifts the bit down to position 0 and masks it; a bit from CX is then moved
                // to AX.
                case Access.Read:
                    // shift the bit to position 0 
                    if (wInImmediate > 0)
                        m_cpu.CodeConstOp(Operator.ShiftRight, TypeClass.Word, byRegDestAccess, wInImmediate, OperatorFlags.None);
                    // mask the bit
                    m_cpu.CodeConstOp(Operator.And, TypeClass.Word, byRegDestAccess, 1, OperatorFlags.None);
                    // result in AX
                    if (byRegDestAccess == Register.ECX)
                        m_cpu.CodeMove(Register.EAX, Register.ECX);
                    break;
                case Access.Write:
                case Access.Set:
                case Access.Reset:
                    // DX holds the value which decides if the bit is changed
                    stLabel = Adapter.MakeUniqueLabel("__SetResetLabel__");

                    // A zero DL makes Set and Reset leave the bit untouched, and makes Write clear
                    // it.
                    m_cpu.CodeByteOp(Operator.Or, TypeClass.Bit, Register.EDX, Register.EDX);
                    GenerateJump(Condition.EQ, stLabel, false);

                    switch (access)
                    {
                        case Access.Set:
                            // set the bit if the value is true
                            m_cpu.CodeConstOp(Operator.Or, TypeClass.Word, byRegDestAccess,
                                            (short)(1 << wInImmediate), OperatorFlags.None
                                );
                            DefineLabel(stLabel);
                            break;
                        case Access.Reset:
                            // reset the bit if the value is true
                            m_cpu.CodeConstOp(Operator.And, TypeClass.Word, byRegDestAccess,
                                (short)~(1 << wInImmediate), OperatorFlags.None
                                );
                            DefineLabel(stLabel);
                            break;
                        // Write: a true DX sets the bit and jumps past, and a false DX lands at
                        // stLabel and clears the bit.
                        case Access.Write:
                            // value true: set the bit
                            m_cpu.CodeConstOp(Operator.Or, TypeClass.Word, byRegDestAccess,
                                (short)(1 << wInImmediate), OperatorFlags.None
                                );

                            string stLabelTwo = Adapter.MakeUniqueLabel("__SRBackendLabel2__");
                            GenerateJump(stLabelTwo);

                            DefineLabel(stLabel);
                            // value false: reset the bit
                            m_cpu.CodeConstOp(Operator.And, TypeClass.Word, byRegDestAccess,
                                (short)~(1 << wInImmediate), OperatorFlags.None
                                );

                            DefineLabel(stLabelTwo);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        public void GenerateVarConstant(IVariableExpression varexp, ILiteralValue literal)
        {
            // Constant variables are loaded as literals of the variable's dereferenced type.
            LoadLiteral(literal, ((IExpression)varexp).Type.DeRefType.Class, Register.EAX);
        }

        public bool GenerateInstanceAccess(IDeRefAccessExpression deref, int nOffset, IIndexInfo indexinfo, 
            ICompiledType ctype, IAccessMode am)
        {
            // ES:BX points to the instance
            IndexRegister atIndex = IndexRegister.NONE;
            // Access to a member of the function block instance at ES:BX + offset, plus DI when
            // indexed; the prolog loaded ES:BX. Address, read, write and set/reset work as in the
            // other access generators, and 32-bit members move as two words at offset and
            // offset+2.
            if (HandleIndexPreLoad(indexinfo, am))
            {
                atIndex = IndexRegister.EDI;
            }

            // The address branch is tested first, so an address request never reaches the plain
            // read. The member offset goes to AX and the instance segment ES to CX.
            if (am.GetAccessMode(AccessModeFlags.Read | AccessModeFlags.ComputeAddress))
            {
                m_cpu.CodeLoadAddress(Register.EAX, SegmentRegister.DS, BaseRegister.EBX, atIndex, nOffset);
                m_cpu.CodeMove(Register.ECX, SegmentRegister.ES);
            }
            else if (am.GetAccessMode(AccessModeFlags.Read))
            {
                if (Use2Reg(ctype.Class))
                {
                    m_cpu.CodeLoad(Register.EAX, TypeClass.Word, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset);
                    m_cpu.CodeLoad(Register.ECX, TypeClass.Word, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset + 2);
                }
                else
                {
                    m_cpu.CodeLoad(Register.EAX, ctype.Class, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset);
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.Write))
            {
                if (Use2Reg(ctype.Class))
                {
                    m_cpu.CodeStore(Register.EAX, TypeClass.Word, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset, false);
                    m_cpu.CodeStore(Register.ECX, TypeClass.Word, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset + 2, false);
                }
                else
                {
                    // Single-register stores pass the statement flag; two-word stores always pass
                    // false.
                    m_cpu.CodeStore(Register.EAX, ctype.Class, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset, IsStatement());
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.Set) ||
                     am.GetAccessMode(AccessModeFlags.Reset))
            {
                string stLabel = Adapter.MakeUniqueLabel("SETRESET_END");

                // Set and Reset store only when AL is nonzero. Set stores the value itself, and
                // Reset stores 0 from DX.
                m_cpu.CodeByteOp(Operator.Or, TypeClass.Bit, Register.EAX, Register.EAX);
                GenerateJump(Condition.EQ, stLabel, false);

                if (am.GetAccessMode(AccessModeFlags.Set))
                {
                    m_cpu.CodeStore(Register.EAX, ctype.Class, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset, IsStatement());
                }
                else
                {
                    m_cpu.UseReg(Register.EDX);
                    m_cpu.CodeLoadConstant((ushort)0, Register.EDX);
                    m_cpu.CodeStore(Register.EDX, ctype.Class, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset, IsStatement());
                    m_cpu.FreeReg(Register.EDX);
                }

                m_cpu.DefineLabel(stLabel);
            }
            else
            {
                DebugAssert(false, "AccessMode not defined!");
            }

            HandleIndexPostLoad(indexinfo);
            return true;
        }

        /// <summary>
        /// access the bit value of the variable, using the access mode information AM and the bit number nBitNr
        /// </summary>
        /// <param name="varexp">variable</param>
        /// <param name="ctype">type of the variable</param>
        /// <param name="am">access mode</param>
        /// <param name="nBitNr">bit number</param>
        public void GenerateBitAccess(IExpression varexp, ICompiledType ctype, IAccessMode am, int nBitNr
            )
        {
            // Read-modify-write of one bit of a variable. The value to write is held in DX, the
            // variable is read into registers, the bit is changed by CodeBitAccess, and the
            // variable is generated again with its access mode set to Write to store the result.
            Access access = this.BitAccess(am, nBitNr);
            DebugAssert(access != Access.None, "Unknown bit access type");
            // Reads need no value to write, so DX stays free.
            if (access != Access.Read)
            {
                // keep the value to write in DX
                m_cpu.UseReg(Register.EDX);
                m_cpu.CodeMove(Register.EDX, Register.EAX); //mov dx, ax
            }
            Adapter.Generate(varexp);

            TypeClass tc = ctype.DeRefType.Class;
            // The bit number selects AX or CX inside CodeBitAccess.
            CodeBitAccess(access, tc, nBitNr);
            if (access != Access.Read)
            {
                // the modified variable value is written back

                // release the temporary register
                m_cpu.FreeReg(Register.EDX);
                // store the variable value
                this.SetAccessMode(varexp, AccessModeFlags.Write);
                // The second generation of the same variable performs the store.
                Adapter.Generate(varexp);
            }
        }
        /// <summary>
        /// generate code for pointer dereference e.g. P^
        /// </summary>
        /// <param name="deref">pointer dereference</param>
        /// <param name="nOffset">offset to pointer</param>
        /// <param name="indexinfo">index information</param>
        /// <param name="ctype">type of pointer</param>
        /// <param name="am">data needed for calculating the data location</param>
        /// <returns></returns>
        public bool Generate(IDeRefAccessExpression deref, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, IAccessMode am)
        {
            // ES:BX now points to the data
            // ES = SEL(P)
            // BX = OF(P)
            IndexRegister atIndex;
            // Access through a far pointer. The pointer from deref.Base arrives in CX:AX and
            // becomes ES:BX, with the old ES saved first. For write, set and reset the incoming
            // value is kept in DX (high word in SI), because evaluating the pointer overwrites
            // AX/CX. After a write the value returns to AX/CX as the expression result unless the
            // access belongs to a statement.
            atIndex = IndexRegister.NONE;
            if (HandleIndexPreLoad(indexinfo, am))
            {
                atIndex = IndexRegister.EDI;
            }

            // The flag is read before the base is generated, since that generation may push and
            // pop its own context.
            bool bIsStatement = IsStatement();

            if (am.GetAccessMode(AccessModeFlags.Write) ||
                am.GetAccessMode(AccessModeFlags.Set) ||
                am.GetAccessMode(AccessModeFlags.Reset))
            {
                // A real value with the FPU stays on the FPU stack, so nothing is saved in
                // registers.
                if (!m_cpu.IsRealWithFPU(ctype.Class))
                {
                    // DX holds the value to store
                    m_cpu.UseReg(Register.EDX);
                    this.m_cpu.CodeMove(Register.EDX, Register.EAX);  

                    // SI holds the high word of the value to store
                    if (am.GetAccessMode(AccessModeFlags.Write) && Use2Reg(ctype.Class))
                    {
                        m_cpu.UseReg(Register.ESI);
                        m_cpu.CodeMove(Register.ESI, Register.ECX);
                    }
                }
            }

            // CX:AX = segment:offset of the pointed-to data.
            Adapter.Generate(deref.Base);	// CX:AX = base far pointer

            m_cpu.UseReg(Register.EBX);
            m_cpu.CodeMove(Register.EBX, Register.EAX);

            // ES is saved because it may hold the function block's instance segment; each access
            // branch pops it again.
            m_cpu.CodePush(SegmentRegister.ES);
            m_cpu.CodeMove(SegmentRegister.ES, Register.ECX);

            // Address result: CX:AX = ES:(BX + index + offset).
            if (am.GetAccessMode(AccessModeFlags.Read | AccessModeFlags.ComputeAddress))
            {
                m_cpu.CodeLoadAddress(Register.EAX, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset);
                m_cpu.CodeMove(Register.ECX, SegmentRegister.ES);
                m_cpu.CodePop(SegmentRegister.ES);
                m_cpu.FreeReg(Register.EBX);
                HandleIndexPostLoad(indexinfo);
                return true;
            }
            // Reads load AX, or AX and CX from offset and offset+2.
            if (am.GetAccessMode(AccessModeFlags.Read))
            {
                if (this.Use2Reg(ctype.Class))
                {
                    m_cpu.CodeLoad(Register.EAX, TypeClass.Word, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset);
                    m_cpu.CodeLoad(Register.ECX, TypeClass.Word, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset + 2);
                }
                else
                {
                    m_cpu.CodeLoad(Register.EAX, ctype.Class, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset);
                }
                m_cpu.CodePop(SegmentRegister.ES);
                m_cpu.FreeReg(Register.EBX);
            }
            else if (am.GetAccessMode(AccessModeFlags.Write))
            {
                // Writes store from DX (and SI for the high word) because AX/CX were used by the
                // pointer.
                if (this.Use2Reg(ctype.Class))
                {
                    m_cpu.CodeStore(Register.EDX, TypeClass.Word, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset, false);
                    m_cpu.CodeStore(Register.ESI, TypeClass.Word, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset + 2,  false);
                }
                else
                {
                    m_cpu.CodeStore(Register.EDX, ctype.Class, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset, IsStatement());
                }

                m_cpu.CodePop(SegmentRegister.ES);
                m_cpu.FreeReg(Register.EBX);
                if (!m_cpu.IsRealWithFPU(ctype.Class))
                {
                    // restore the stored value as result
                    if (Use2Reg(ctype.Class))
                    {
                        // The expression result is restored from DX/SI. For statements the move is
                        // skipped, but the registers are still freed.
                        if (!bIsStatement)
                            m_cpu.CodeMove(Register.ECX, Register.ESI);
                        m_cpu.FreeReg(Register.ESI);
                    }
                    if (!bIsStatement)
                        m_cpu.CodeMove(Register.EAX, Register.EDX);
                    m_cpu.FreeReg(Register.EDX);
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.Set) ||
                     am.GetAccessMode(AccessModeFlags.Reset))
            {
                string stLabel = Adapter.MakeUniqueLabel("SETRESET_END");

                // Set and Reset decide on DL: zero skips the store, Set stores DX, and Reset
                // stores 0.
                m_cpu.CodeByteOp(Operator.Or, TypeClass.Bit, Register.EDX, Register.EDX);
                GenerateJump(Condition.EQ, stLabel, false);

                if (am.GetAccessMode(AccessModeFlags.Set))
                {
                    m_cpu.CodeStore(Register.EDX, ctype.Class, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset, IsStatement());
                }
                else
                {
                    m_cpu.CodeLoadConstant((ushort)0, Register.EAX);
                    m_cpu.CodeStore(Register.EAX, ctype.Class, SegmentRegister.ES, BaseRegister.EBX, atIndex, nOffset, IsStatement());
                }
                
                m_cpu.DefineLabel(stLabel);

                // ES and BX are released after the store, on both paths through the label.
                m_cpu.CodePop(SegmentRegister.ES);
                m_cpu.FreeReg(Register.EBX);

                if (!m_cpu.IsRealWithFPU(ctype.Class))
                {
                    if (!bIsStatement)
                    {
                        m_cpu.CodeMove(Register.EAX, Register.EDX);
                    }
                    m_cpu.FreeReg(Register.EDX);
                }
            }
            else
            {
                DebugAssert(false, "AccessMode not defined!");
            }

            HandleIndexPostLoad(indexinfo);
            return true;
        }

        /// <summary>
        /// generate variable access relative to SS (any relative access defined)
        /// </summary>
        /// <param name="varexp">variable</param>
        /// <param name="nOffset">offset</param>
        /// <param name="indexinfo">index</param>
        /// <param name="ctype">type</param>
        /// <param name="nTypeSize">type size</param>
        /// <param name="am">access mode</param>
        public void GenerateVarRelative(IVariableExpression varexp, int nOffset, 
            IIndexInfo indexinfo, ICompiledType ctype, int nTypeSize, IAccessMode am
            )
        {
            // SS:BP (or SS:SI) now points to the data
            BaseRegister atBase = BaseRegister.EBP;
            // Access to a stack variable at SS:BP+offset, or at SS:SI+offset with SI = SP when
            // RelativeData is requested. Address, read, write and set/reset are supported, and
            // 32-bit values move as two words at offset and offset+2.
            IndexRegister atIndex = IndexRegister.NONE;
            if (HandleIndexPreLoad(indexinfo, am))
            {
                atIndex = IndexRegister.EDI;
            }

            if (am.GetAccessMode(AccessModeFlags.RelativeData))
            {
                // The amount returned by UseReg is added to the offset before SI copies SP.
                nOffset += m_cpu.UseReg(Register.ESI);
                atBase = BaseRegister.ESI;
                m_cpu.CodeMove(Register.ESI, Register.ESP);
            }
            if (am.GetAccessMode(AccessModeFlags.Read))
            {
                // Address result: CX:AX = SS:(base + index + offset).
                if (am.GetAccessMode(AccessModeFlags.ComputeAddress))
                {
                    m_cpu.CodeLoadAddress(Register.EAX, SegmentRegister.SS, atBase, atIndex, nOffset);
                    m_cpu.CodeMove(Register.ECX, SegmentRegister.SS);
                }
                else if (Use2Reg(ctype.Class))
                {
                    m_cpu.CodeLoad(Register.EAX, TypeClass.Word, SegmentRegister.SS, atBase, atIndex, nOffset);
                    m_cpu.CodeLoad(Register.ECX, TypeClass.Word, SegmentRegister.SS, atBase, atIndex, nOffset + 2);
                }
                else
                {
                    m_cpu.CodeLoad(Register.EAX, ctype.Class, SegmentRegister.SS, atBase, atIndex, nOffset);
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.Write))
            {
                // Two-word stores write the low word first and then the high word at offset+2.
                if (Use2Reg(ctype.Class))
                {
                    m_cpu.CodeStore(Register.EAX, TypeClass.Word, SegmentRegister.SS, atBase, atIndex, nOffset, false);
                    m_cpu.CodeStore(Register.ECX, TypeClass.Word, SegmentRegister.SS, atBase, atIndex, nOffset + 2, false);
                }
                else
                {
                    m_cpu.CodeStore(Register.EAX, ctype.Class, SegmentRegister.SS, atBase, atIndex, nOffset, IsStatement());
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.Set) ||
                     am.GetAccessMode(AccessModeFlags.Reset))
            {
                // Set and Reset store only for a nonzero AL: Set stores AX, and Reset stores 0
                // from DX.
                string stLabel = Adapter.MakeUniqueLabel("SETRESET_END");

                m_cpu.CodeByteOp(Operator.Or, TypeClass.Bit, Register.EAX, Register.EAX);
                GenerateJump(Condition.EQ, stLabel, false);

                if (am.GetAccessMode(AccessModeFlags.Set))
                {
                    m_cpu.CodeStore(Register.EAX, ctype.Class, SegmentRegister.SS, atBase, atIndex, nOffset, IsStatement());
                }
                else
                {
                    m_cpu.UseReg(Register.EDX);
                    m_cpu.CodeLoadConstant((ushort)0, Register.EDX);
                    m_cpu.CodeStore(Register.EDX, ctype.Class, SegmentRegister.SS, atBase, atIndex, nOffset, IsStatement());
                    m_cpu.FreeReg(Register.EDX);
                }

                m_cpu.DefineLabel(stLabel);
            }
            else
            {
                DebugAssert(false, "Unknwon access mode");
            }

            // SI is freed only when it was used as the base.
            if (am.GetAccessMode(AccessModeFlags.RelativeData))
            {
                m_cpu.FreeReg(Register.ESI);
            }

            HandleIndexPostLoad(indexinfo);
        }

        /// <summary>
        /// generate variable access from absolute address
        /// </summary>
        /// <param name="addr">address expression</param>
        /// <param name="iArea">area</param>
        /// <param name="nAddress">data address</param>
        /// <param name="ctype">type</param>
        /// <param name="nTypeSize">type size</param>
        /// <param name="am">access mode</param>
        public void GenerateDirectAddress(IAddressExpression addr, int iArea, int nAddress,
                    ICompiledType ctype, int nTypeSize, IAccessMode am)
        {
            // An absolute address without a variable or an index is handled by GenerateVarAbsolut.
            GenerateVarAbsolut(null, iArea, nAddress, null, ctype, nTypeSize, am);
        }

        /// <summary>
        /// generate variable access from absolute address
        /// </summary>
        /// <param name="varexp">variable</param>
        /// <param name="iArea">area</param>
        /// <param name="nAddress">data address</param>
        /// <param name="indexinfo">index</param>
        /// <param name="ctype">type</param>
        /// <param name="nTypeSize">type size</param>
        /// <param name="am">access mode</param>
        public void GenerateVarAbsolut(IVariableExpression varexp, int iArea, int nAddress, IIndexInfo indexinfo,
                                       ICompiledType ctype, int nTypeSize, IAccessMode am
                                       )
        {
            // Access at an absolute data address. GetGlobalSegment chooses the segment register
            // and the in-segment offset for the area and address. 32-bit values look up the high
            // word again at address+2, so each word gets its own segment and offset.
            SegmentRegister atSegment;
            IndexRegister atIndex = IndexRegister.NONE;
            if (HandleIndexPreLoad(indexinfo, am))
            {
                atIndex = IndexRegister.EDI;
            }

            ushort segoff = 0;
            atSegment = m_cpu.GetGlobalSegment(nAddress, iArea, out segoff);

            if (am.GetAccessMode(AccessModeFlags.Read))
            {
                // Address result: CX:AX = segment:offset of the variable.
                if (am.GetAccessMode(AccessModeFlags.ComputeAddress))
                {
                    // CX and AX hold an absolute address
                    m_cpu.CodeLoadAddress(Register.EAX, atSegment, BaseRegister.NONE, atIndex, segoff);
                    m_cpu.CodeMove(Register.ECX, atSegment);
                }
                else if (Use2Reg(ctype.Class))
                {
                    m_cpu.CodeLoad(Register.EAX, TypeClass.Word, atSegment, BaseRegister.NONE, atIndex, segoff);
                    // The high word's segment and offset are looked up separately.
                    atSegment = m_cpu.GetGlobalSegment(nAddress + 2, iArea, out segoff);
                    m_cpu.CodeLoad(Register.ECX, TypeClass.Word, atSegment, BaseRegister.NONE, atIndex, segoff);
                }
                else
                {
                    m_cpu.CodeLoad(Register.EAX, ctype.Class, atSegment, BaseRegister.NONE, atIndex, segoff);
                }

            }
            else if (am.GetAccessMode(AccessModeFlags.Write))
            {
                if (Use2Reg(ctype.Class))
                {
                    m_cpu.CodeStore(Register.EAX, TypeClass.Word, atSegment, BaseRegister.NONE, atIndex, segoff, false);
                    // Same separate lookup for the high word of a store.
                    atSegment = m_cpu.GetGlobalSegment(nAddress + 2, iArea, out segoff);
                    m_cpu.CodeStore(Register.ECX, TypeClass.Word, atSegment, BaseRegister.NONE, atIndex, segoff, false);
                }
                else
                {
                    m_cpu.CodeStore(Register.EAX, ctype.Class, atSegment, BaseRegister.NONE, atIndex, segoff, IsStatement());
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.Set) ||
                     am.GetAccessMode(AccessModeFlags.Reset))
            {
                string stLabel = Adapter.MakeUniqueLabel("SETRESET_END");

                // Set and Reset test AL and skip the store when it is zero.
                m_cpu.CodeByteOp(Operator.Or, TypeClass.Bit, Register.EAX, Register.EAX);
                GenerateJump(Condition.EQ, stLabel, false);

                if (am.GetAccessMode(AccessModeFlags.Set))
                {
                    m_cpu.CodeStore(Register.EAX, ctype.Class, atSegment, BaseRegister.NONE, atIndex, segoff, IsStatement());
                }
                else
                {
                    m_cpu.UseReg(Register.EDX);
                    m_cpu.CodeLoadConstant((ushort)0, Register.EDX);
                    m_cpu.CodeStore(Register.EDX, ctype.Class, atSegment, BaseRegister.NONE, atIndex, segoff, IsStatement());
                    m_cpu.FreeReg(Register.EDX);
                }

                m_cpu.DefineLabel(stLabel);
            }
            else
            {
                DebugAssert(false, "AccessMode not defined!");
            }

            HandleIndexPostLoad(indexinfo);
        }
        #endregion Direct Variable Access

        /// <summary>
        /// generate code for POU entry (prolog)
        /// </summary>
        /// <param name="cpou"></param>
        private void GeneratePOUProlog(ICompiledPOU cpou)
        {
            // Frame: push BP, set BP = SP, reserve the callee area plus the scratch pads, then
            // save BX, DX, DI, SI and, for a separate parameter segment, DS and ES. For function
            // blocks, ES:BX is loaded with the instance pointer stored at BP+nPtrOffset (offset)
            // and +2 (segment), and BX stays reserved for the whole POU.
            m_stExitLabel = null; // ensure no exit label
            AppendComment(String.Format("Code for {0}", cpou.Name));

            ISignature sign = Adapter.FindSignature(cpou.SignatureId);

            // set up the stack frame
            m_cpu.UseReg(Register.EBP);
            m_cpu.CodePush(Register.EBP);
            m_cpu.CodeMove(Register.EBP, Register.ESP);
            if (sign != null)
            {
                // Reserves the callee area and the scratch pads together. Without a signature
                // nothing is reserved and the scratch offset stays 0.
                m_cpu.CodeAllocateStack(sign.CalleeSize + cpou.ScratchSize);
                // Scratch pads start below the callee area; for example, CalleeSize 8 and a call
                // scratch offset of 4 address BP-12.
                ScratchOffset = sign.CalleeSize;
            }

            // save the registers used
            m_cpu.CodePush(Register.EBX);
            // These pushes are undone in reverse order by the epilog.
            m_cpu.CodePush(Register.EDX);
            m_cpu.CodePush(Register.EDI);
            m_cpu.CodePush(Register.ESI);

            if (cpou.GetFlag(CompiledPOUFlags.SeparateParamSegment))
            {
                m_cpu.CodePush(SegmentRegister.DS);
                m_cpu.CodePush(SegmentRegister.ES);
            }
            if (sign != null && sign.POUType == Operator.FunctionBlockDeclaration)
            {
                // load the instance pointer of the FB (ES:BX)
                int nPtrOffset = Adapter.GetInstancePtrOffset(sign);
                m_cpu.UseReg(Register.EBX);
                // The segment is loaded from offset+2 and the offset from offset+0, the order in
                // which 32-bit values are laid out throughout this class.
                m_cpu.CodeLoadSegmentRegister(SegmentRegister.ES, SegmentRegister.SS,
                                              BaseRegister.EBP, nPtrOffset + 2);
                m_cpu.CodeLoad(Register.EBX, TypeClass.Word, SegmentRegister.SS,
                               BaseRegister.EBP, IndexRegister.NONE, nPtrOffset);
                // Read by the reentrance-safe call code to decide whether ES needs saving.
                m_bInstancePointerUsed = true;
            }
            else
                m_bInstancePointerUsed = false;
        }

        /// <summary>
        /// generate the code for POU exit (epilog)
        /// </summary>
        /// <param name="cpou"></param>
        private void GeneratePOUEpilog(ICompiledPOU cpou)
        {
            // Undoes the prolog in exact reverse: releases BX for function blocks, pops ES/DS, SI,
            // DI, DX and BX, frees the local area, then emits leave and return.
            m_stExitLabel = null; // ensure no exit label

            ISignature sign = Adapter.FindSignature(cpou.SignatureId);
            if (sign != null && sign.POUType == Operator.FunctionBlockDeclaration)
            {
                m_cpu.FreeReg(Register.EBX);
            }

            if (cpou.GetFlag(CompiledPOUFlags.SeparateParamSegment))
            {
                m_cpu.CodePop(SegmentRegister.ES);
                m_cpu.CodePop(SegmentRegister.DS);
            }

            // The pops mirror the pushes in the prolog.
            m_cpu.CodePop(Register.ESI);
            m_cpu.CodePop(Register.EDI);
            m_cpu.CodePop(Register.EDX);
            m_cpu.CodePop(Register.EBX);

            if (sign != null)
            {
                // Releases the same amount the prolog reserved, computed from the same signature.
                m_cpu.CodeClearStack(sign.CalleeSize + cpou.ScratchSize, false);
            }
            m_cpu.FreeReg(Register.EBP);
            m_cpu.CodeLeave();
            m_cpu.CodeRet();
            AppendComment(String.Format("End of {0}", cpou.Name));
        }
        #region ICodegenerator2: CheckCParams, Externalfunction
        /// <summary>
        /// check if external library function is needed
        /// </summary> <param name="op"></param>
        /// <param name="ctype"></param>
        /// <param name="stFunctionName"></param>
        /// <param name="tcWithType"></param>
        /// <returns></returns>
        public bool NeedsExternalFunctionCall(
             IOperatorExpression op,
             ICompiledType ctype,
             ref string stFunctionName,
             ref TypeClass tcWithType
             )
        {
            // Decides whether an operator is carried out by a runtime routine and names it. TIME
            // always is. Transcendental real functions and TRUNC always are, choosing the 64- or
            // 32-bit variant. Basic real arithmetic and comparisons are only without the FPU. For
            // 32-bit integers: signed ABS, MUL, DIV, MOD, shifts (except a literal shift left by
            // 16), rotates and LIMIT, with signed or unsigned variants.
            tcWithType = TypeClass.Void;

            if (op.Code == Operator.TIME)
            {
                stFunctionName = CGC.get_time;
                return true;
            }

            // LTIME and next-time only fire the assertion but still report a runtime call.
            if (op.Code == Operator.LTIME ||
                    op.Code == Operator.NextTime)
            {
                DebugAssert(false, "Data type LTIME not supported");
                return true;
            }


            TypeClass tcLHS = op.Operands[0].Type.DeRefType.Class;
            bool bRealOperation = Adapter.IsReal(tcLHS);
            bool bFLOPdRealOperation = (tcLHS == TypeClass.Double);
            // LREAL is only checked when the FPU is disabled.
            if (!m_bFPU)
                DebugAssert((!bFLOPdRealOperation), "Type LREAL not supported");
            DebugAssert((!Adapter.IsLInteger(tcLHS)), "64 bit data types are not supported");

            // Real operators: library functions for everything the FPU code does not emit inline.
            if (bRealOperation)
            {
                // Check real operations
                switch (op.Code)
                {
                    case Operator.FPU_TRUNC:                            // this translates from real to int
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_trunc;
                        else
                            stFunctionName = CGC.real32_trunc;
                        return true;

                    case Operator.FPU_TAN:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_tan;
                        else
                            stFunctionName = CGC.real32_tan;
                        return true;

                    case Operator.FPU_ATAN:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_atan;
                        else
                            stFunctionName = CGC.real32_atan;
                        return true;

                    case Operator.FPU_ASIN:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_asin;
                        else
                            stFunctionName = CGC.real32_asin;
                        return true;

                    case Operator.FPU_ACOS:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_acos;
                        else
                            stFunctionName = CGC.real32_acos;
                        return true;

                    case Operator.FPU_LN:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_ln;
                        else
                            stFunctionName = CGC.real32_ln;
                        return true;

                    case Operator.FPU_LOG:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_log;
                        else
                            stFunctionName = CGC.real32_log;
                        return true;

                    case Operator.FPU_EXP:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_exp;
                        else
                            stFunctionName = CGC.real32_exp;
                        return true;

                    case Operator.FPU_EXPT:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_expt;
                        else
                            stFunctionName = CGC.real32_expt;
                        return true;

                    case Operator.FPU_COS:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_cos;
                        else
                            stFunctionName = CGC.real32_cos;
                        return true;

                    case Operator.FPU_SIN:
                        if (bFLOPdRealOperation)
                            stFunctionName = CGC.real64_sin;
                        else
                            stFunctionName = CGC.real32_sin;
                        return true;

                    default:
                        {
                            // Without the FPU even basic real arithmetic and comparisons become
                            // 32-bit library calls.
                            if (!m_bFPU)
                            {
                                switch (op.Code)
                                {
                                    // To call C-library functions
                                    case Operator.FPU_ABS:
                                        stFunctionName = CGC.real32_abs;
                                        return true;

                                    case Operator.FPU_SQRT:
                                        stFunctionName = CGC.real32_sqrt;
                                        return true;

                                    case Operator.FPU_SUB:
                                    case Operator.Sub:
                                        stFunctionName = CGC.real32_sub;
                                        return true;

                                    case Operator.Add:
                                    case Operator.FPU_ADD:
                                        stFunctionName = CGC.real32_add;
                                        return true;

                                    case Operator.Mul:
                                    case Operator.FPU_MUL:
                                        stFunctionName = CGC.real32_mul;
                                        return true;

                                    case Operator.Div:
                                    case Operator.FPU_DIV:
                                        stFunctionName = CGC.real32_div;
                                        return true;

                                    case Operator.FPU_MIN:
                                        stFunctionName = CGC.real32_min;
                                        return true;

                                    case Operator.FPU_MAX:
                                        stFunctionName = CGC.real32_max;
                                        return true;

                                    case Operator.FPU_LIMIT:
                                        stFunctionName = CGC.real32_limit;
                                        return true;

                                    case Operator.FPU_EQ:
                                    case Operator.Equal:
                                        stFunctionName = CGC.real32_eq;
                                        return true;

                                    case Operator.FPU_NE:
                                    case Operator.NotEqual:
                                        stFunctionName = CGC.real32_ne;
                                        return true;

                                    case Operator.FPU_LT:
                                    case Operator.Less:
                                        stFunctionName = CGC.real32_lt;
                                        return true;

                                    case Operator.FPU_LE:
                                    case Operator.LessEqual:
                                        stFunctionName = CGC.real32_le;
                                        return true;

                                    case Operator.FPU_GT:
                                    case Operator.Greater:
                                        stFunctionName = CGC.real32_gt;
                                        return true;

                                    case Operator.FPU_GE:
                                    case Operator.GreaterEqual:
                                        stFunctionName = CGC.real32_ge;
                                        return true;
                                    default:
                                        return false;
                                }

                            }
                            else return false;
                        }
                } // switch
            }
            else if (Use2Reg(tcLHS))
            {
                // Signedness chooses between the int32_ and uint32_ routines for MUL, DIV, MOD,
                // right shift and LIMIT.
                bool bSigned = Adapter.IsSigned(tcLHS);
                switch (op.Code)
                {
                    case Operator.FPU_ABS:
                        if (!bSigned)
                            return false;
                        stFunctionName = CGC.int32_abs;
                        return true;

                    case Operator.Mul:
                    case Operator.FPU_MUL:
                        stFunctionName = CGC.uint32_mul;
                        if (bSigned)
                        {
                            stFunctionName = CGC.int32_mul;
                        }
                        return true;

                    case Operator.Div:
                    case Operator.FPU_DIV:
                        stFunctionName = CGC.uint32_div;
                        if (bSigned)
                        {
                            stFunctionName = CGC.int32_div;
                        }
                        return true;

                    case Operator.Mod:
                        stFunctionName = CGC.uint32_mod;
                        if (bSigned)
                        {
                            stFunctionName = CGC.int32_mod;
                        }
                        return true;

                    case Operator.ShiftLeft:
                        // A literal shift left by exactly 16 is emitted inline by
                        // Generate32BitIntOp; any other count calls uint32_shl.
                        if (op.Operands[1].IsLiteral)
                        {
                            // shift by 16 is generated inline
                            Int32Union iu = Int32Union.Empty();
                            iu.m_uint = GetLiteral(op.Operands[1].Literal(m_scope));
                            if (iu.m_uint == 0x10)
                                return false;
                        }

                        stFunctionName = CGC.uint32_shl;
                        return true;

                    case Operator.ShiftRight:
                        stFunctionName = CGC.uint32_shr;
                        if (bSigned)
                        {
                            stFunctionName = CGC.int32_shr;
                        }
                        return true;

                    case Operator.RotateLeft:
                        stFunctionName = CGC.uint32_rol;
                        return true;
                    case Operator.RotateRight:
                        stFunctionName = CGC.uint32_ror;
                        return true;

                    case Operator.FPU_LIMIT:
                        stFunctionName = CGC.uint32_limit;
                        if (bSigned)
                        {
                            stFunctionName = CGC.int32_limit;
                        }
                        return true;
                    default:
                        // generated inline
                        return false;

                }
            }
            return false;
        }


        /// <summary>
        /// check if conversion needs runtime function call
        /// </summary>
        /// <param name="conv"></param>
        /// <param name="stFunctionName"></param>
        /// <param name="tcWithType"></param>
        /// <returns></returns>
        public bool NeedsExternalFunctionCall(
             IConversionExpression conv,
             ref string stFunctionName,
             ref TypeClass tcWithType
             )
        {
            // Names the runtime routine for a conversion. Identical types and real-to-real with
            // the FPU need none. Conversions from or to STRING/WSTRING always call a routine, as
            // do conversions between reals and other types; tcWithType names the other side for
            // the generic routines. Conversions between integer types return false and are done by
            // CodeConvert.
            TypeClass tcFrom = conv.From;
            TypeClass tcTo = conv.To;
            if (
                (tcFrom == tcTo) ||
                (m_cpu.IsRealWithFPU(tcFrom) && m_cpu.IsRealWithFPU(tcTo))
                )
            {
                return false;
            }
            if (!m_bFPU)
                DebugAssert((tcFrom != TypeClass.Double) && (tcTo != TypeClass.Double), "Type LREAL not supported");
            DebugAssert((!Adapter.IsLInteger(tcFrom)) && (!Adapter.IsLInteger(tcTo)), "64 bit data types are not supported");

            stFunctionName = string.Empty;
            tcWithType = TypeClass.Void;
            switch (tcFrom)
            {
                // From STRING: dedicated routines for REAL, LREAL and WSTRING, and a generic one
                // for any other target named in tcWithType.
                case TypeClass.String:
                    switch (tcTo)
                    {
                        case TypeClass.Real:
                            stFunctionName = CGC.string_to_real32;
                            break;
                        case TypeClass.Double:
                            stFunctionName = CGC.string_to_real64;
                            break;
                        case TypeClass.WString:
                            stFunctionName = CGC.string_to_wstring;
                            break;
                        default:
                            tcWithType = tcTo;
                            stFunctionName = CGC.string_to_any32;
                            break;
                    }
                    return true;

                // From WSTRING: the same scheme with the wide-string routines.
                case TypeClass.WString:
                    switch (tcTo)
                    {
                        case TypeClass.Real:
                            stFunctionName = CGC.wstring_to_real32;
                            break;
                        case TypeClass.Double:
                            stFunctionName = CGC.wstring_to_real64;
                            break;
                        case TypeClass.String:
                            stFunctionName = CGC.wstring_to_string;
                            break;
                        default:
                            tcWithType = tcTo;
                            stFunctionName = CGC.wstring_to_any32;
                            break;
                    }
                    return true;

                default:
                    switch (tcTo)
                    {
                        // To STRING from any non-string type; tcWithType names the source type.
                        case TypeClass.String:
                            switch (tcFrom)
                            {
                                case TypeClass.Real:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGC.new_real32_to_string;
                                    break;
                                case TypeClass.Double:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGC.real64_to_string;
                                    break;
                                default:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGC.any32_to_string;
                                    break;
                            }
                            return true;
                        case TypeClass.WString:
                            switch (tcFrom)
                            {
                                case TypeClass.Real:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGC.new_real32_to_wstring;
                                    break;
                                case TypeClass.Double:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGC.real64_to_wstring;
                                    break;
                                default:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGC.any32_to_wstring;
                                    break;
                            }
                            return true;
                        default:
                            // Neither side is a string: real sources go through the real-to-any
                            // routines.
                            switch (tcFrom)
                            {
                                case TypeClass.Double:
                                    tcWithType = tcTo;
                                    stFunctionName = CGC.real64_to_any32;
                                    return true;
                                case TypeClass.Real:	// to any 32
                                    tcWithType = tcTo;
                                    stFunctionName = CGC.real32_to_any32;
                                    return true;
                                default:
                                    // Integer to real; integer-to-integer falls out of the switch
                                    // with false.
                                    switch (tcTo)
                                    {
                                        case TypeClass.Double:
                                            tcWithType = tcFrom;
                                            stFunctionName = CGC.any32_to_real64;
                                            return true;
                                        case TypeClass.Real:	// from any 32
                                            tcWithType = tcFrom;
                                            stFunctionName = CGC.any32_to_real32;
                                            return true;
                                    }
                                    break;
                            }
                            break;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// functions which are always linked
        /// </summary>
        public string[] FunctionsToLinkAlways
        {
            get 
            { 
                // A new array is built on each call, naming the 32-bit multiply routines.
                return new String[] {
                            CGC.int32_mul,
                            CGC.uint32_mul 
                            }; 
            }
        }
        #endregion ICodegenerator2: CheckCParams, Externalfunction

        #region ICodegenerator3 members
        /// <summary>
        /// The NextStatement() operation of the runtime is not supported by this codegenerator.
        /// </summary>
        public bool SupportSetNextStatement
        {
            // Setting the next statement at run time is not offered by this generator.
            get { return false; }
        }
        #endregion ICodegenerator3 members


        #region ICodegenerator4 members
        /// <summary>
        /// Returns true if the expession leads to a result which identifies no valid variable/literal etc. but is the
        /// result of an operation left somewhere in a register.
        /// </summary>
        /// <param name="expr">Expression to check</param>
        /// <returns>Result in result registers?</returns>
        public bool IsIntermediateResult(IExpression expr)
        {
            // Asks an ICodeAdapter6 for the property; without that interface, or when the answer
            // is not a boolean, the result is false.
            if (this.m_codeadapter is ICodeAdapter6)
            {
                object oInter = (this.m_codeadapter as ICodeAdapter6).GetExpressionProperty(ExpressionProperties.IsIntermediateResult, expr);
                if (oInter != null && oInter is Boolean)
                    return ((bool)oInter);
            }
            return false;
        }

        /// <summary>
        /// Relocation of the generated code; not supported by this codegenerator.
        /// </summary>
        public void DoRelocation(System.IO.Stream bytestream, int uiCodeOffset, int uiDataBaseAddress)
        {
            DebugAssert(false, "Relocation not implemented");
            return;
        }

        /// <summary>
        /// Should return the size of a register in bytes.
        /// </summary>
        public int RegisterSize
        {
            // Registers are 16 bits wide.
            get { return 2; }
        }

        #endregion


        #region General data
        /// <summary>
        /// Should FPU instructions be used. (Disabled is only a fallback possibility for FPU less targets.)
        /// </summary>
        private bool m_bFPU = true;

        /// <summary>
        /// Stack of Attributes. PushAttributes and PopAttributes must pair around generation, and
        /// Generate asserts that the stack is empty after each POU.
        /// </summary>
        private Stack m_AttributStack = new Stack();
        #endregion

    } // Code186

    #endregion class Code186
}
