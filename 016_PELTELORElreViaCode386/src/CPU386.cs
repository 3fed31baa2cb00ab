/*
 * Encodes 32-bit x86 instructions and appends them to a CompiledCode instruction list. Each Code
 * method builds its bytes directly or in the shared m_ms/m_bw scratch stream, with memory operands
 * from CodeModRegRm, and passes them to Code(). Code() first emits any deferred stack allocation
 * and returns the instruction index that relocations and patches refer to. Counters that must
 * balance by EndGeneration track nested register use, parameter and frame stack bytes, temporary
 * codegen stack bytes with a high-water mark, and x87 depth. 64-bit integers sit in EAX (low) and
 * ECX (high); CompiledCode must be set before emitting, and errors go to the adapter first.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using System;
using System.IO;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Code386
{
    public class CPU386
    {
        /// <summary>
        /// Source of the feature switches (FPU, SSE2) and of the version gates that choose between
        /// alternative encodings throughout this class.
        /// </summary>
        private Code386 m_CodeGen;
        /// <summary>
        /// Receives every emitted instruction, label, constant, relocation and fallback error. It
        /// is only assigned through the CompiledCode property, so that must happen before the first
        /// emission.
        /// </summary>
        private CompiledCode m_code;
        /// <summary>
        /// Usage counters indexed by the numeric register code 0–7. Only m_nUsages is read here, as
        /// the nesting depth kept by UseReg and FreeReg.
        /// </summary>
        private RegisterDesc[] m_RegDesc;
        /// <summary>
        /// Bytes currently pushed for call parameters, or allocated for frames without the codegen
        /// flag. CodePushParameter, CodeAllocateStack and CodeClearStack adjust it, and
        /// EndGeneration expects it back at zero.
        /// </summary>
        private int m_nStack;
        /// <summary>
        /// Bytes of temporary pushes made by the generator itself (CodePush, CodePop, constant
        /// loads, jump tables), maintained through RecordCodeGenStack.
        /// </summary>
        private int m_nCodegenStack;
        /// <summary>
        /// Largest value m_nCodegenStack reached since StartGeneration; EndGeneration hands it to
        /// the compiled unit as its generator stack size.
        /// </summary>
        private int m_nMaxCodegenStack;
        /// <summary>
        /// Stack bytes requested through CodeAllocateStack but not yet emitted. Code() turns the
        /// pending amount into real instructions just before the next instruction is appended.
        /// </summary>
        private int m_nStackToAllocate;
        /// <summary>
        /// Number of values the generated code has placed on the x87 register stack, used to keep
        /// pushes and pops balanced and to report overflow.
        /// </summary>
        private int m_nFPUEntries;
        /// <summary>
        /// When set, frames of 4096 bytes or more are allocated by stepping a pointer down one
        /// 4096-byte page at a time and touching each page before ESP is moved, instead of by a
        /// single subtraction.
        /// </summary>
        private bool m_bWindowsStackAllocation;

        private ICodeAdapter m_Adapter;
        /// <summary>
        /// Scratch stream for instructions whose length depends on the addressing form. Every
        /// builder truncates it with SetLength(0) before writing and copies it out with ToArray, so
        /// its contents never outlive one instruction.
        /// </summary>
        private MemoryStream m_ms;
        private BinaryWriter m_bw;
        /// <summary>
        /// In SSE2 mode the x87 stack must stay empty, so both accessors assert that the stored
        /// count is zero; the setter checks the old value before assigning the new one.
        /// </summary>
        internal int FPUEntries {
            get {
                if (m_CodeGen.bSSE2) {
                    this.DebugAssert((m_nFPUEntries == 0), "Invalid FPU stack usage");
                }
                return m_nFPUEntries;
            }
            set {
                if (m_CodeGen.bSSE2) {
                    this.DebugAssert((m_nFPUEntries == 0), "Invalid FPU stack usage");
                }
                m_nFPUEntries = value;
            }
        }
        /// <summary>
        /// True when reals are computed on the x87 unit; it gates FPU bookkeeping and the
        /// real-valued encodings.
        /// </summary>
        private bool FPU { get { return m_CodeGen.FPU; } }

        /// <summary>
        /// Operand-size prefix placed before an instruction to turn its 32-bit operand into a
        /// 16-bit one, as used for the word moves, stores and rotates below.
        /// </summary>
        public static readonly byte WORDPREFIX = 0x66;//=102
        /// <summary>
        /// Scratch unions through which the Code overloads and ReplaceCode turn immediates into
        /// bytes. The value is written and copied out within a single call.
        /// </summary>
        private Int16Union ms_Int16Union;
        private Int32Union ms_Int32Union;
        enum Status { Undefined, Defined, Constant };
        /// <summary>
        /// Per-register bookkeeping entry; m_nUsages counts how many nested users currently hold
        /// the register.
        /// </summary>
        class RegisterDesc
        {
            public Status m_status;
            public int m_nUsages;
        }

        /// <summary>
        /// Starts with all eight registers unused and every stack counter at zero; the instruction
        /// list arrives later through the CompiledCode property.
        /// </summary>
        public CPU386(Code386 CodeGen, ICodeAdapter Adapter, bool bWindowsStackAllocation)
        {
            this.m_CodeGen = CodeGen;
            this.m_ms = new MemoryStream();
            this.m_bw = new BinaryWriter(m_ms);
            this.m_bWindowsStackAllocation = bWindowsStackAllocation;
            this.m_Adapter = Adapter;

            m_RegDesc = new RegisterDesc[8];
            for (int iReg = 0; iReg <= 7; iReg++) {
                m_RegDesc[iReg] = new RegisterDesc();
            }
            m_nStack = 0;
            m_nCodegenStack = 0;
            m_nMaxCodegenStack = 0;
            m_nFPUEntries = 0;
        }

        /// <summary>
        /// Target of all emission: Code(), labels, relocations and error fallbacks all dereference
        /// it, so it has to be assigned before generating.
        /// </summary>
        public CompiledCode CompiledCode { get { return m_code; } set { m_code = value; } }
        ////Start
        public void StartGeneration()
        {
            // Resets the stack and FPU counters for a new unit. Register usage counts and
            // m_nStackToAllocate are left untouched, so they must already be balanced, which
            // EndGeneration checks.
            m_nStack = 0;
            m_nCodegenStack = 0;
            m_nMaxCodegenStack = 0;
            m_nFPUEntries = 0;
        }

        ////End
        public void EndGeneration(ICompiledPOU5 cpou)
        {
            // Every push and pop made through this class must have been paired by now. The x87
            // stack, each register's usage count, the parameter and codegen stacks and any
            // deferred allocation must all be back at zero; a deferred allocation only flushes
            // when another instruction follows it.
            this.DebugAssert((m_nFPUEntries == 0), "FPU Stack not clear!");
            for (int iReg = 0; iReg <= 7; iReg++) {
                if (m_RegDesc[iReg].m_nUsages != 0) {
                    this.DebugAssert(false, "CPU386 Stack not clear!");
                }
            }
            this.DebugAssert((m_nStack == 0), "CPU386 Stack not clear!");
            this.DebugAssert((m_nCodegenStack == 0), "CPU386 codegenerator stack not clear!");
            this.DebugAssert((m_nStackToAllocate == 0), "CPU386 Stack not allocated!");
            // The high-water mark is passed on even when assertions fired; a null unit only skips
            // this report.
            if (cpou != null) { cpou.CodeGeneratorStackSize = m_nMaxCodegenStack; }
        }

        /// <summary>
        /// Emits a bounds-checked indirect jump through a table of 4-byte entries, for a selector
        /// in EAX or, for 64-bit selectors, in EAX (low) and ECX (high). The selector is rebased by
        /// jt.Start, checked against the entry count and used to index the table, whose address is
        /// obtained by calling over it. Selectors out of range continue at a unique END_JT label
        /// defined at the end.
        /// </summary>
        public void AppendJumpTable(CompiledCode.JumpTable jt)
        {
            string stEnd = m_Adapter.MakeUniqueLabel("END_JT");
            Register reg = Register.EAX;
            // EAX serves directly as the index only for a 32-bit table starting at 0. Otherwise
            // the rebased index is computed in ESI, so EAX keeps the original selector.
            if (jt.Start != 0 || m_Adapter.IsLType(jt.Typeclass))
            {
                if (m_Adapter.IsLType(jt.Typeclass))
                {
                    // 64-bit selector: the high dword goes to EDI and the low dword to ESI, then
                    // the 64-bit start value is subtracted with a borrow chain.
                    CodeMove(Register.EDI, Register.ECX);
                    CodeMove(Register.ESI, Register.EAX);
                    // The start is split into dwords and the low one is pushed first, so
                    // afterwards [ESP] holds the high dword (m_uint1) and [ESP+4] the low dword
                    // (m_uint0). Both pushes are counted on the codegen stack.
                    Int64Union temp = new Int64Union();
                    temp.m_long = jt.Start;
                    CodeLoadConstant(temp.m_uint0, Register.EDX);
                    CodePush(Register.EDX);
                    CodeLoadConstant(temp.m_uint1, Register.EDX);
                    CodePush(Register.EDX);

                    TypeClass opclass = TypeClass.DWORD;
                    if (m_Adapter.IsSigned(jt.Typeclass))
                    {
                        opclass = TypeClass.DINT;
                    }
                    // SUB on the low dwords sets the borrow that SBB consumes on the high dwords.
                    // The DWORD/DINT choice only feeds the size assertion of this CodeRegMemOp
                    // overload; both produce the same bytes.
                    CodeRegMemOp(Operator.SUB, opclass, Register.ESI, Register.ESP, 4, OperatorFlags.None);
                    CodeRegMemOp(Operator.SUB, opclass, Register.EDI, Register.ESP, 0, OperatorFlags.SubtractWithBorrow);
                    // Drops the two temporary dwords. ADD changes the flags, which does no harm
                    // because the next comparison sets them again.
                    CodeClearStack(8, true);

                    // After rebasing, a non-zero high dword means the selector lies outside any
                    // 32-bit index range, so control jumps straight to the end label.
                    CodeConstOp(Operator.NE, TypeClass.DWORD, Register.EDI, 0, OperatorFlags.None);
                    CodeJump(TranslateCondition(Operator.NE, false), stEnd);
                }
                else
                {
                    CodeMove(Register.ESI, Register.EAX);
                    // 32-bit selector: the rebased copy goes into ESI, e.g. Start 10 and selector
                    // 12 give index 2.
                    CodeConstOp(Operator.SUB, jt.Typeclass, Register.ESI, (int)jt.Start, OperatorFlags.None);
                }
                reg = Register.ESI;
            }
            // Unsigned comparison against the last valid index, jt.Length / 4 - 1. With a 16-byte
            // table, indices 0–3 pass and anything above 3 jumps to the end. An index below zero
            // after rebasing wraps to a large unsigned value, so the same test rejects it.
            CodeConstOp(Operator.GT, TypeClass.DWORD, reg, jt.Length / 4 - 1, OperatorFlags.None);
            CodeJump(TranslateCondition(Operator.GT, false), stEnd);
            // A call with displacement jt.Length jumps over the table bytes appended right after
            // it. As its return address, it pushes the address of the table's first byte.
            Code(0xE8, jt.Length);
            // Accounts for the return address pushed by that call, which the pop below removes
            // again.
            RecordCodeGenStack(4);
            m_code.AppendJumpTable(jt);
            jt.UseLabels(m_code);
            // EDX now holds the table's start address.
            CodePop(Register.EDX);
            // Builds add edx,[edx+index*4] in the scratch stream. Entries are offsets relative to
            // the table start, so adding the selected entry to EDX yields the target address.
            // Register field 2 is EDX, and base EDX with offset 0 needs no displacement.
            m_ms.SetLength(0);
            m_bw.Write((byte)0x03);
            CodeModRegRm(2, Register.EDX, reg, 4, (int)0, false, m_bw);
            m_bw.Flush();
            m_ms.Flush();
            this.Code(m_ms.ToArray());
            // jmp edx: FF with ModRM E2 (mod 3, extension 4, register EDX).
            byte[] exp = new byte[2];
            exp[0] = 0xFF;
            exp[1] = 0xE2;
            Code(exp);
            // Out-of-range selectors land here and carry on after the table.
            DefineLabel(stEnd);
        }

        ////AppendComment
        public int AppendComment(string stComment)
        {
            return m_code.AppendComment(stComment);
        }

        ////AddErrorText
        public void AddErrorMessage(string stError)
        {
            // Reports a user-facing error to the adapter; only when the adapter does not accept it
            // is the error stored in the compiled code.
            if (!m_Adapter.AddError(stError)) { m_code.AppendError(stError); }
        }

        ////DebugAssert
        public void DebugAssert(bool bAssert, string stMessage)
        {
            // A failed condition is reported as an internal error through the adapter. Only when
            // the adapter declines it does the compiled code's own assertion handling receive it.
            // A true condition does nothing.
            if (!bAssert && !m_Adapter.AddError("Internal Error (Code386): " + stMessage)) {
                m_code.DebugAssert(bAssert, stMessage);
            }
        }

        ////DefineBreakpoint
        public void DefineBreakpoint(IExprement expr)
        {
            m_code.DefineBreakpoint(expr, m_Adapter);
        }

        ////DefineLabel
        public string DefineLabel(string stLabel)
        {
            return m_code.DefineLabel(stLabel);
        }

        ////UseLabel
        public string UseLabel(string stLabel)
        {
            // CodeJump calls this right after appending the jump whose displacement refers to
            // stLabel.
            return m_code.UseLabel(stLabel);
        }

        ////Code
        public int Code(params byte[] by)
        {
            // Deferred stack allocations are materialized here, so the SUB (or the probing loop)
            // always lands in front of the first instruction emitted after CodeAllocateStack. The
            // pending amount is cleared before DoCodeAllocateStack runs, because that method emits
            // through Code() itself and would otherwise recurse.
            if (m_nStackToAllocate > 0) {
                int iStackToAllocate = m_nStackToAllocate;
                m_nStackToAllocate = 0;
                DoCodeAllocateStack(iStackToAllocate);
            }
            // The returned index identifies this instruction for AddRelocation, AddCallRelocation
            // and ReplaceCode.
            return m_code.AppendInstruction(by);
        }

        /// <summary>
        /// Overloads for an opcode followed by a 4-byte (int or uint) or 2-byte (ushort) immediate.
        /// Calls whose arguments are all bytes bind to the params form and emit exactly those
        /// bytes. A trailing int or uint argument, including a plain literal 0, selects one of
        /// these overloads and emits a full 32-bit value; e.g. Code(0x0F, 0x85, 0) is a 6-byte jnz
        /// with a zero displacement.
        /// </summary>
        private int Code(byte by, uint ui)
        {
            byte[] aByte = new byte[5];

            aByte[0] = by;
            // The immediate is copied in after the opcode byte, at offset 1 of the 5-byte
            // instruction.
            ms_Int32Union.m_uint = ui;
            ms_Int32Union.ToArray(1, aByte);
            return Code(aByte);
        }

        private int Code(byte by, int n)
        {
            byte[] aByte = new byte[5];

            aByte[0] = by;
            ms_Int32Union.m_int = n;
            ms_Int32Union.ToArray(1, aByte);
            return Code(aByte);
        }

        private int Code(byte by, ushort us)
        {
            byte[] aByte = new byte[3];

            aByte[0] = by;
            ms_Int16Union.m_ushort = us;
            ms_Int16Union.ToArray(1, aByte);
            return Code(aByte);
        }

        /// <summary>
        /// Two leading bytes, such as an opcode and ModRM, with the 32-bit immediate or
        /// displacement starting at offset 2.
        /// </summary>
        private int Code(byte by0, byte by1, uint ui)
        {
            byte[] aByte = new byte[6];

            aByte[0] = by0;
            aByte[1] = by1;
            ms_Int32Union.m_uint = ui;
            ms_Int32Union.ToArray(2, aByte);
            return Code(aByte);
        }

        private int Code(byte by0, byte by1, int n)
        {
            byte[] aByte = new byte[6];

            aByte[0] = by0;
            aByte[1] = by1;
            ms_Int32Union.m_int = n;
            ms_Int32Union.ToArray(2, aByte);
            return Code(aByte);
        }

        /// <summary>
        /// Three leading bytes, e.g. operand-size prefix, opcode and ModRM, with the 32-bit value
        /// at offset 3.
        /// </summary>
        private int Code(byte by0, byte by1, byte by2, uint ui)
        {
            byte[] aByte = new byte[7];

            aByte[0] = by0;
            aByte[1] = by1;
            aByte[2] = by2;
            ms_Int32Union.m_uint = ui;
            ms_Int32Union.ToArray(3, aByte);
            return Code(aByte);
        }

        private int Code(byte by0, byte by1, byte by2, int n)
        {
            byte[] aByte = new byte[7];

            aByte[0] = by0;
            aByte[1] = by1;
            aByte[2] = by2;
            ms_Int32Union.m_int = n;
            ms_Int32Union.ToArray(3, aByte);
            return Code(aByte);
        }

        /// <summary>
        /// Overwrites a previously emitted 5-byte instruction in place with an opcode and a new
        /// 32-bit operand. The constant loaders use it to fill in a call displacement once the
        /// constant's size is known.
        /// </summary>
        private void ReplaceCode(int iInstruction, byte by, int n)
        {
            byte[] aByte = new byte[5];

            aByte[0] = by;
            ms_Int32Union.m_int = n;
            ms_Int32Union.ToArray(1, aByte);
            m_code.Replace(iInstruction, aByte);
        }

        /// <summary>
        /// Records that the 4-byte field nOffsetInInstruction bytes into instruction
        /// iInstructionIndex holds an address belonging to area iArea, together with the signature
        /// id.
        /// </summary>
        private void AddCallRelocation(int iInstructionIndex, int iArea, int nOffsetInInstruction, int iSignatureId)
        {
            m_code.AddCallRelocation(iInstructionIndex, iArea, nOffsetInInstruction, iSignatureId);
        }

        /// <summary>
        /// nOffsetInInstruction is the byte position of the 32-bit address field, counted from the
        /// start of the instruction. For example, it is 1 for mov eax,[addr] (A1), and 2 for a
        /// one-byte opcode followed by ModRM.
        /// </summary>
        public void AddRelocation(int iInstructionIndex, int iArea, int nOffsetInInstruction)
        {
            m_code.AddRelocation(iInstructionIndex, iArea, nOffsetInInstruction);
        }

        /// <summary>
        /// Counted only while the x87 unit is in use. When bVersionGreaterEqualV34100 is set, an
        /// error is stored as soon as the count exceeds 7, i.e. at the eighth value pushed, asking
        /// the user to split the expression into temporary results.
        /// </summary>
        public void IncrementFPUEntries(int n)
        {
            if (FPU) {
                this.m_nFPUEntries += n;
                if (m_nFPUEntries > 7 && m_CodeGen.bVersionGreaterEqualV34100) {
                    m_code.AppendError("FPU stack full: Use temporary results");
                }
            }
        }

        /// <summary>
        /// The decrement only applies with the FPU enabled, but the non-negative check runs in
        /// every mode, so a pop without a matching push is reported.
        /// </summary>
        public void DecrementFPUEntries(int n)
        {
            if (FPU) {
                this.m_nFPUEntries -= n;
            }
            this.DebugAssert(m_nFPUEntries >= 0, "FPU Stack!");
        }

        /// <summary>
        /// neg reg: F7 with ModRM D8|reg (mod 3, extension 3), e.g. EAX gives F7 D8 and ECX gives
        /// F7 D9.
        /// </summary>
        private void CodeNegateRegister(Register byReg)
        {
            byte[] byInstruction = new byte[2];

            byInstruction[0] = 0xF7;
            byInstruction[1] = (byte)(0xD8 | (byte)byReg);
            Code(byInstruction);
        }
        ////Push & Pop

        public void CodePushParameter(Register byReg)
        {
            // push reg (50+reg), counted as parameter stack; the caller releases it with
            // CodeClearStack without the codegen flag.
            byte[] byInstruction = new byte[1];
            byInstruction[0] = (byte)(0x50 + (byte)byReg);
            Code(byInstruction);
            m_nStack += 4;
        }

        public void CodePushParameter(uint uiImmediate)
        {
            // push imm32 (68 followed by the four immediate bytes), counted as parameter stack.
            this.Code(0x68, uiImmediate);
            m_nStack += 4;
        }

        public void CodePush(uint uiImmediate)
        {
            // The same push, but counted as a temporary on the codegen stack. It is balanced by
            // CodePop or by CodeClearStack(n, true).
            this.Code(0x68, uiImmediate);
            RecordCodeGenStack(4);
        }

        public void CodePush(Register byReg)
        {
            byte[] byInstruction = new byte[1];
            byInstruction[0] = (byte)(0x50 + (byte)byReg);
            Code(byInstruction);
            RecordCodeGenStack(4);
        }

        public void CodePop(Register byReg)
        {
            byte[] byInstruction = new byte[1];
            // pop reg (58+reg), e.g. EDX gives 5A; it takes 4 bytes off the codegen stack count.
            byInstruction[0] = (byte)(0x58 + (byte)byReg);
            Code(byInstruction);
            RecordCodeGenStack(-4);
        }

        public void RecordCodeGenStack(int nSize)
        {
            // Adds to the current codegen stack depth (negative for pops) and raises the
            // high-water mark when it is exceeded; e.g. pushes of 4 and 4 followed by a pop leave
            // depth 4 and maximum 8.
            this.m_nCodegenStack += nSize;
            if (m_nCodegenStack > m_nMaxCodegenStack) {
                m_nMaxCodegenStack = m_nCodegenStack;
            }
        }

        public bool IsUsedReg(Register byReg)
        {
            // A register counts as in use while at least one UseReg call has no matching FreeReg.
            return m_RegDesc[(int)byReg].m_nUsages > 0;
        }

        public void UseReg(Register byReg)
        {
            // Claims a register; if it is already in use, its current value is pushed first so the
            // matching FreeReg can restore it. For example, UseReg(EDX) twice pushes once, and
            // FreeReg twice pops once. Claims and releases must nest in LIFO order with the other
            // pushes so each pop restores the right value.
            int iReg = (int)byReg;

            if (m_RegDesc[iReg].m_nUsages > 0) {
                CodePush(byReg);
            }
            m_RegDesc[iReg].m_nUsages++;
        }

        public void FreeReg(Register byReg)
        {
            // Releases the innermost claim; if an outer claim remains, the value saved by UseReg
            // is popped back. A count going negative is reported as an internal error.
            int iReg = (int)byReg;

            m_RegDesc[iReg].m_nUsages--;
            this.DebugAssert((m_RegDesc[iReg].m_nUsages >= 0), "Error in FreeReg()");
            if (m_RegDesc[iReg].m_nUsages > 0) {
                CodePop(byReg);
            }
        }

        public void CodeCall(Register byReg)
        {
            // call reg: FF with ModRM D0|reg (mod 3, extension 2), e.g. EAX gives FF D0.
            byte by = (byte)(0xD0 | (byte)byReg);
            byte[] byInstruction = new byte[2];
            byInstruction[0] = 0xff;
            byInstruction[1] = by;
            Code(byInstruction);
        }

        public void CodeLeave()
        {
            byte[] byInstruction = new byte[1];
            // leave (C9): restores ESP from EBP and pops EBP.
            byInstruction[0] = 0xC9;
            Code(byInstruction);
        }

        public void CodeRet()
        {
            // ret pops the return address, so 4 bytes are taken off the codegen stack count.
            byte[] byInstruction = new byte[1];
            byInstruction[0] = 0xC3;
            Code(byInstruction);
            RecordCodeGenStack(-4);
        }

        public void CodeNops(int nSize)
        {
            // Fills nSize bytes with a two-byte filler instruction while at least two bytes
            // remain, and a single 0x90 for an odd remainder. For example, 5 bytes become two
            // 2-byte fillers and one 0x90; zero or negative sizes emit nothing.
            while (nSize > 0) {
                if (nSize > 1) {
                    byte[] byInstruction = new byte[2];

                    byInstruction[0] = 0x21;
                    byInstruction[1] = 0xFF;
                    Code(byInstruction);
                    nSize -= 2;
                } else if (nSize == 1) {
                    byte[] byInstruction = new byte[1];

                    byInstruction[0] = 0x90;
                    Code(byInstruction);
                    nSize -= 1;
                }
            }
        }

        public void CodeMove(Register byRegTo, Register byRegFrom)
        {
            // mov dest, src: 8B with ModRM mod 3, reg = destination and rm = source. For example,
            // CodeMove(ECX, EDX) gives 0xC0 + (1 << 3) + 2 = 0xCA, so 8B CA.
            byte by = (byte)((byte)byRegTo << 3);

            byte[] byInstruction = new byte[2];
            byInstruction[0] = 0x8B;
            byInstruction[1] = (byte)(0xC0 + by + (byte)byRegFrom);
            Code(byInstruction);
        }

        public void CodeExchange(Register byReg1, Register byReg2)
        {
            // Nothing is emitted when both registers are the same. When either one is EAX (code
            // 0), the one-byte form xchg eax, reg (90+reg) is used; otherwise 87 with ModRM, e.g.
            // ECX and EDX give 87 CA.
            if (byReg1 != byReg2) {
                if ((byte)byReg1 == 0) {
                    byte[] byInstruction = new byte[1];
                    byInstruction[0] = (byte)(0x90 + (byte)byReg2);
                    Code(byInstruction);
                } else if ((byte)byReg2 == 0) {
                    byte[] byInstruction = new byte[1];
                    byInstruction[0] = (byte)(0x90 + (byte)byReg1);
                    Code(byInstruction);
                } else {
                    byte by = (byte)((byte)byReg1 << 3);
                    byte[] byInstruction = new byte[2];
                    byInstruction[0] = 0x87;
                    byInstruction[1] = (byte)(0xC0 + by + (byte)byReg2);
                    Code(byInstruction);
                }
            }
        }

        public void CodeLoadConstant(ulong ul, Register byRegDest)
        {
            // Zero becomes xor reg,reg. Unless bVersionGreaterEqualV35200 is set, values up to 255
            // clear the register and move the byte into its low 8 bits (B0|reg imm8), e.g. 200
            // becomes xor eax,eax; mov al,200. Otherwise, values up to uint.MaxValue use the
            // 5-byte mov reg,imm32; larger ones cannot fit one register and raise an internal
            // error.
            if (ul == 0) {
                CodeClearRegister(byRegDest);
            } else if (ul <= byte.MaxValue && !m_CodeGen.bVersionGreaterEqualV35200) {
                byte[] byInstruction = new byte[2];
                CodeClearRegister(byRegDest);
                byInstruction[0] = (byte)(0xB0 | (byte)byRegDest);
                byInstruction[1] = (byte)ul;
                Code(byInstruction);
            } else if (ul <= uint.MaxValue) {
                Code((byte)(0xB8 | (byte)byRegDest), (uint)ul);
            } else {
                this.DebugAssert(false, "Unknown constant!");
            }
        }

        public void CodeLoadConstant(long l, Register byRegDest, TypeClass tc)
        {
            // Only for types that fit a single register, as asserted via IsLType. A negative value
            // is loaded as its low 32 bits, e.g. -1 gives mov reg,0xFFFFFFFF. Zero and positive
            // values go through the unsigned overload above, which rejects anything above
            // uint.MaxValue.
            this.DebugAssert(m_Adapter.IsLType(tc) == false, "Unknown constant!");
            if (l == 0) {
                CodeClearRegister(byRegDest);
            } else {
                Int64Union i64 = new Int64Union();
                i64.m_long = l;
                if (l < 0) {
                    this.Code((byte)(0xB8 | (byte)byRegDest), i64.m_uint0);
                } else {
                    this.CodeLoadConstant(i64.m_ulong, byRegDest);
                }
            }
        }

        public void CodeLoadConstant(byte[] bytes, Register byRegDest)
        {
            // Emits a call with a zero displacement, appends the constant's bytes after it, then
            // patches the displacement to the constant's encoded length so the call skips the
            // data. The return address pushed by the call is therefore the constant's address,
            // which the pop moves into byRegDest. The push is recorded so that the pop balances
            // the codegen stack.
            int iPos = Code((byte)0xE8, 0);
            RecordCodeGenStack(4);
            int iConstant = m_code.AppendConstant(bytes);
            int n = m_code.GetCode(iConstant).Length;

            ReplaceCode(iPos, 0xE8, n);
            CodePop(byRegDest);
        }

        public void CodeLoadConstant(string st, System.Text.Encoding encoding, Register byRegDest)
        {
            // Same call-over-data technique as the byte-array overload, with the string encoded by
            // the instruction list in the given encoding.
            int iPos = Code((byte)0xE8, 0);
            RecordCodeGenStack(4);
            int iConstant = m_code.AppendConstant(st, encoding);
            int n = m_code.GetCode(iConstant).Length;
            ReplaceCode(iPos, 0xE8, n);
            CodePop(byRegDest);
        }

        public void CodeLoadConstant(double d, TypeClass tc, Register byRegDest)
        {
            // Pushes the value onto the x87 stack, so FPU mode is asserted and the depth grows by
            // one. 0 and 1 use the dedicated fldz (D9 EE) and fld1 (D9 E8) forms; other values are
            // first pushed to memory and loaded from [ESP].
            this.DebugAssert(this.FPU, "Unknown constant!");
            this.IncrementFPUEntries(1);
            if (d == 0) {
                byte[] byInstruction = new byte[2] { 0xD9, 0xEE };
                Code(byInstruction);
            } else if (d == 1) {
                byte[] byInstruction = new byte[2] { 0xD9, 0xE8 };
                Code(byInstruction);
            } else if (tc == TypeClass.LREAL || (m_CodeGen.bVersionGreaterEqualV34400 && m_CodeGen.bVersionGreaterEqualV34420 == false)) {
                Int64Union i64 = new Int64Union();
                i64.m_double = d;
                CodePush(i64.m_uint1);
                CodePush(i64.m_uint0);
                byte[] byInstruction = new byte[3]{
                                                0xDD,
                                                0x04,
                                                0x24
                                                };
                Code(byInstruction);
                CodeClearStack(8, true);
            } else {
                // Other REAL constants are rounded to a 4-byte float, pushed, loaded with fld
                // dword [esp], and the 4 bytes are released.
                Int32Union i32 = new Int32Union();
                i32.m_float = (float)d;
                CodePush(i32.m_uint);
                byte[] byInstruction = new byte[3]{
                                                    0xD9,
                                                    0x04,
                                                    0x24
                                                    };
                Code(byInstruction);
                CodeClearStack(4, true);
            }
        }

        public void CodeClearRegister(Register byReg)
        {
            // xor reg,reg: 33 with mod 3 and both fields set to the register, e.g. EAX gives 33
            // C0. It also clears the carry flag.
            byte by = (byte)((byte)byReg << 3);
            byte[] byInstruction = new byte[2];
            byInstruction[0] = 0x33;
            byInstruction[1] = (byte)((byte)0xC0 + by + (byte)byReg);
            Code(byInstruction);
        }

        public bool IsRealWithFPU(TypeClass tc)
        {
            return (m_Adapter.IsReal(tc) && this.FPU);
        }

        private void CodeClearCaryFlag()
        {
            // clc (F8).
            byte[] byInstruction = new byte[1];
            byInstruction[0] = (byte)0xF8;
            Code(byInstruction);
        }

        public void CodeReadBit(Register byRegAdr, Register byRegDest, byte byBitNr)
        {
            // Reads bit byBitNr (0–63) of the value addressed by byRegAdr into byRegDest as 0 or
            // 1. bt copies the bit into the carry flag, setb stores it in the low byte, and movzx
            // clears the rest of the register.
            this.DebugAssert(byBitNr >= 0 && byBitNr < 64, "Invalid bit access");

            CodeClearCaryFlag();
            m_ms.SetLength(0);
            m_bw.Write((byte)0x0f);
            m_bw.Write((byte)0xba);
            // bt works on a 32-bit operand here, so bits 32–63 are read from the dword at offset 4
            // with the bit number reduced by 32; e.g. bit 40 becomes bit 8 of [reg+4]. Register
            // field 4 selects bt in the 0F BA group, and the immediate bit number follows the
            // addressing bytes.
            if (byBitNr < 32) {
                CodeModRegRm(4, byRegAdr, Register.NONE, 0, 0, false, m_bw);
                m_bw.Write(byBitNr);
            } else {
                CodeModRegRm(4, byRegAdr, Register.NONE, 0, 4, false, m_bw);
                m_bw.Write((byte)(byBitNr - 32));
            }
            m_bw.Flush();
            m_ms.Flush();
            Code(m_ms.ToArray());
            // LT_UNSIGNED is the "below" condition, true exactly when the carry flag is set.
            CodeSetcc(Condition.LT_UNSIGNED, byRegDest);
            CodeZeroExtend(byRegDest, 1);
        }

        public void CodeWriteBit(Register byRegAdr, byte byBitNr, bool bSet)
        {
            // Sets the bit (bts, group field 5) or clears it (btr, field 6) at byRegAdr, using the
            // same 0/4 offset split as CodeReadBit for bits above 31.
            this.DebugAssert(byBitNr >= 0 && byBitNr < 64, "Invalid bit access");

            m_ms.SetLength(0);
            m_bw.Write((byte)0x0f);
            m_bw.Write((byte)0xba);
            if (byBitNr < 32) {
                if (bSet) {
                    CodeModRegRm(5, byRegAdr, Register.NONE, 0, 0, false, m_bw);
                } else {
                    CodeModRegRm(6, byRegAdr, Register.NONE, 0, 0, false, m_bw);
                }
                m_bw.Write(byBitNr);
            } else {
                if (bSet) {
                    CodeModRegRm(5, byRegAdr, Register.NONE, 0, 4, false, m_bw);
                } else {
                    CodeModRegRm(6, byRegAdr, Register.NONE, 0, 4, false, m_bw);
                }
                m_bw.Write((byte)(byBitNr - 32));
            }
            m_bw.Flush();
            m_ms.Flush();
            Code(m_ms.ToArray());
        }

        public void CodeStoreAbsolute(int nAddress, int iArea, TypeClass tc, Register byRegSource, Register byRegIndex, int nScale, bool bLast)
        {
            // Stores a value to an absolute address in area iArea, optionally indexed by
            // byRegIndex*nScale, and records a relocation for the 32-bit address field. iSkip
            // counts the bytes in front of that field: the opcode bytes here plus the ModRM/SIB
            // length returned by CodeModRegRm.
            m_ms.SetLength(0);
            int iSkip = -1;
            int iRealCode = -1;
            byte byRegBits = 0x00;
            // Reals are stored from the x87 top: fst (field 2) keeps the value, while fstp (field
            // 3) pops it when bLast is set, which is why only that case lowers the FPU depth.
            if (IsRealWithFPU(tc)) {
                if (tc == TypeClass.REAL) {
                    m_bw.Write((byte)0xd9);
                } else {
                    m_bw.Write((byte)0xdd);
                }
                iSkip = 1;
                if (bLast) {
                    DecrementFPUEntries(1);
                    byRegBits = 3;
                } else {
                    byRegBits = 2;
                }
            } else {
                // With EAX as source and no index, the short moffs forms A2/A3 take the address
                // directly after the opcode. The relocation offset is then 1, or 2 when the word
                // prefix comes first.
                bool bMoffs = (byte)byRegSource == 0 && byRegIndex == Register.NONE;
                byRegBits = (byte)byRegSource;
                switch (m_Adapter.GetTypeSize(tc)) {
                    case 1:
                        if (bMoffs) {
                            iRealCode = Code(0xA2, nAddress);
                            AddRelocation(iRealCode, iArea, 1);
                            return;
                        } else {
                            // General form mov [disp32 + index*scale], reg, with opcode 88 for
                            // bytes, 66 89 for words and 89 for dwords.
                            iSkip = 1;
                            m_bw.Write((byte)0x88);
                        }
                        break;
                    case 2:
                        if (bMoffs) {
                            iRealCode = Code(WORDPREFIX, 0xA3, nAddress);
                            AddRelocation(iRealCode, iArea, 2);
                            return;
                        } else {
                            iSkip = 2;
                            m_bw.Write(WORDPREFIX);
                            m_bw.Write((byte)0x89);
                        }
                        break;
                    case 4:
                        if (bMoffs) {
                            iRealCode = Code(0xA3, nAddress);
                            AddRelocation(iRealCode, iArea, 1);
                            return;
                        } else {
                            iSkip = 1;
                            m_bw.Write((byte)0x89);
                        }
                        break;
                    default:
                        this.DebugAssert(false, "Type size illegal at this position");
                        break;
                }
            }
            // Example: storing a DINT from ECX without an index emits 89 0D followed by the
            // address, so iSkip = 1 opcode byte + 1 ModRM byte = 2, the offset of the address
            // field.
            iSkip += CodeModRegRm(byRegBits, Register.NONE, byRegIndex, nScale, nAddress, true, m_bw);
            ////Codegen386
            m_bw.Flush();
            m_ms.Flush();
            iRealCode = Code(m_ms.ToArray());
            AddRelocation(iRealCode, iArea, iSkip);
        }

        public void CodeGenerateAbsoluteCallRelocation(int iArea, Register byRegDest, int nSignatureId)
        {
            // mov reg,imm32 with a zero placeholder; the call relocation tagged with nSignatureId
            // covers the 4-byte field at offset 1.
            int iInstructionIndex = Code((byte)(0xB8 | (byte)byRegDest), (uint)0);
            AddCallRelocation(iInstructionIndex, iArea, 1, nSignatureId);
        }

        public void CodeLoadAbsoluteAddress(int nAddress, int iArea, Register byRegDest, Register byRegIndex, int nScale)
        {
            int iInstructionIndex;

            // Without an index, the address is a plain immediate (mov reg,imm32, relocated at
            // offset 1). With an index, lea computes address + index*scale, and the relocation
            // sits after the opcode and the ModRM/SIB bytes.
            if (byRegIndex == Register.NONE) {
                iInstructionIndex = Code((byte)(0xB8 | (byte)byRegDest), (uint)nAddress);
                AddRelocation(iInstructionIndex, iArea, 1);
            } else {
                m_ms.SetLength(0);
                m_bw.Write((byte)0x8d);
                int nCodeLength = CodeModRegRm((byte)byRegDest, Register.NONE, byRegIndex, nScale, nAddress, true, m_bw);
                m_bw.Flush();
                m_ms.Flush();

                iInstructionIndex = Code(m_ms.ToArray());
                AddRelocation(iInstructionIndex, iArea, 1 + nCodeLength);
            }
        }

        public void CodeLoadAbsolute(int nAddress, int iArea, TypeClass tc, Register byRegDest, Register byRegIndex, int nScale)
        {
            // Counterpart of CodeStoreAbsolute for loads. Reals are pushed onto the x87 stack with
            // fld, 1- and 2-byte integers are widened into the full register with movsx (signed)
            // or movzx (unsigned), and 4-byte values use mov. For EAX without an index, the short
            // A1 form is used with the relocation at offset 1.
            m_ms.SetLength(0);
            int iSkip = -1;
            int iRealCode = -1;
            byte byRegBits = (byte)byRegDest;
            if (IsRealWithFPU(tc)) {
                IncrementFPUEntries(1);
                if (tc == TypeClass.REAL) {
                    m_bw.Write((byte)0xd9);
                } else {
                    m_bw.Write((byte)0xdd);
                }
                iSkip = 1;
                byRegBits = 0;
            } else {
                bool signed = m_Adapter.IsSigned(tc);
                switch (m_Adapter.GetTypeSize(tc)) {
                    case 1:
                        iSkip = 2;
                        if (signed) {
                            m_bw.Write((byte)0x0F);
                            m_bw.Write((byte)0xbe);
                        } else {
                            m_bw.Write((byte)0x0F);
                            m_bw.Write((byte)0xb6);
                        }
                        break;
                    case 2:
                        iSkip = 2;
                        if (signed) {
                            m_bw.Write((byte)0x0F);
                            m_bw.Write((byte)0xbf);
                        } else {
                            m_bw.Write((byte)0x0F);
                            m_bw.Write((byte)0xb7);
                        }
                        break;
                    case 4:
                        if ((byte)byRegDest == 0 && byRegIndex == Register.NONE) {
                            iRealCode = Code(0xA1, nAddress);
                            AddRelocation(iRealCode, iArea, 1);
                            return;
                        } else {
                            iSkip = 1;
                            m_bw.Write((byte)0x8b);
                        }
                        break;
                    default:
                        this.DebugAssert(false, "Type size illegal at this position");
                        break;
                }
            }
            iSkip += CodeModRegRm(byRegBits, Register.NONE, byRegIndex, nScale, nAddress, true, m_bw);
            ////Codegen386
            m_bw.Flush();
            m_ms.Flush();
            iRealCode = Code(m_ms.ToArray());
            AddRelocation(iRealCode, iArea, iSkip);
        }

        public void CodeLoadRelative(Register byRegDest, Register byRegBase, TypeClass tc, int nOffset, Register byRegIndex = Register.NONE, int nScale = 0)
        {
            // Loads from [base + index*scale + nOffset] with the same opcode choices as
            // CodeLoadAbsolute but without relocation, so CodeModRegRm may pick an 8-bit
            // displacement. Sizes other than 1, 2 or 4 return after the assertion without
            // emitting.
            this.m_ms.SetLength(0);
            byte byRegBits = (byte)byRegDest;

            if (this.IsRealWithFPU(tc)) {
                this.IncrementFPUEntries(1);
                if (tc == TypeClass.REAL) {
                    this.m_bw.Write((byte)0xD9);
                } else {
                    this.m_bw.Write((byte)0xDD);
                }
                // For fld, the ModRM register field carries opcode extension 0 rather than a
                // register.
                byRegBits = 0;
            } else {
                bool binSigned = this.m_Adapter.IsSigned(tc);

                switch (this.m_Adapter.GetTypeSize(tc)) {
                    case 1:
                        this.m_bw.Write((byte)0x0F);
                        if (binSigned) {
                            this.m_bw.Write((byte)0xbe);
                        } else {
                            this.m_bw.Write((byte)0xb6);
                        }
                        break;
                    case 2:
                        this.m_bw.Write((byte)0x0F);
                        if (binSigned) {
                            this.m_bw.Write((byte)0xbf);
                        } else {
                            this.m_bw.Write((byte)0xb7);
                        }
                        break;
                    case 4:
                        this.m_bw.Write((byte)0x8b);
                        break;
                    default:
                        DebugAssert(false, "Type size illegal at this position");
                        return;
                }
            }
            CodeModRegRm(byRegBits, byRegBase, byRegIndex, nScale, nOffset, false, m_bw);
            m_bw.Flush();
            m_ms.Flush();
            this.Code(m_ms.ToArray());
        }

        public void CodeLoadFPU(Register byRegDest, Register byRegBase, TypeClass tc, int nOffset, Register byRegIndex, int nScale)
        {
            // Pushes a REAL (D9 /0) or another real type (DD /0) from memory onto the x87 stack;
            // byRegDest plays no part in the encoding.
            m_ms.SetLength(0);
            IncrementFPUEntries(1);
            if (tc == TypeClass.REAL) {
                m_bw.Write((byte)0xD9);
            } else {
                m_bw.Write((byte)0xDD);
            }
            CodeModRegRm(0, byRegBase, byRegIndex, nScale, nOffset, false, m_bw);
            m_bw.Flush();
            m_ms.Flush();
            Code(m_ms.ToArray());
        }

        private byte ModRegRm(uint uiMode, uint uiReg, uint uiRm)
        {
            // Packs the fields as mode<<6 | reg<<3 | rm, e.g. ModRegRm(0, 4, 4) = 0x24, the SIB
            // byte for a plain [ESP]. uiRm values with high bits set are ORed into the mode field.
            uint ui = (uint)((uint)(uiMode << 6) | (uint)(uiReg << 3) | (uint)(uiRm));
            return (byte)ui;
        }

        /// <summary>
        /// Writes the ModRM byte, an optional SIB byte and the displacement for [base + index*scale
        /// + nOffset] into bwOut. It returns the number of ModRM and SIB bytes only, which callers
        /// add to their opcode length to locate the displacement for relocation. bRelocate forces a
        /// full 32-bit displacement even when it is zero or small, because a relocation covers four
        /// bytes.
        /// </summary>
        public int CodeModRegRm(byte byRegBits, Register byRegBase, Register byRegIndex, int nScale, int nOffset, bool bRelocate, BinaryWriter bwOut)
        {
            byte byModRM;

            // No registers: mod 0 with rm 5 means an absolute 32-bit address, which is always
            // written in full.
            if (byRegBase == Register.NONE && byRegIndex == Register.NONE) {
                byModRM = ModRegRm((byte)0, (byte)byRegBits, (byte)Register.EBP);
                bwOut.Write(byModRM);
                bwOut.Write(nOffset);
                return 1;
            }

            // An unscaled index with no base is used as the base, which avoids the SIB form; e.g.
            // index ECX with scale 0 becomes [ECX + disp].
            if (byRegBase == Register.NONE && byRegIndex != Register.NONE && nScale == 0) {
                byRegBase = byRegIndex;
                byRegIndex = Register.NONE;
            }

            bool bDisplacement = true;
            bool bDispShort = false;
            // The displacement can be dropped only when it is zero, not relocated, and the base is
            // not EBP. mod 0 with rm 5 would mean an absolute address, so [EBP] is encoded as [EBP
            // + 0] with an 8-bit zero.
            if (nOffset == 0 && !bRelocate && byRegBase != Register.EBP) {
                bDisplacement = false;
            }
            // Unrelocated offsets from -128 to 127 fit the sign-extended 8-bit form (mod 1);
            // others use mod 2 with 32 bits, e.g. offset 200 needs four bytes.
            if (bDisplacement && !bRelocate && nOffset >= -128 && nOffset <= 127) {
                bDispShort = true;
            }

            byte byMod = 0;
            if (bDisplacement) {
                if (bDispShort) {
                    byMod = 1;
                } else {
                    byMod = 2;
                }
            }
            byte modrm = 0;
            byte sib = 0;
            bool bUsingSb = false;

            if (byRegIndex == Register.NONE) { // address mode [reg] + disp
                ////modrm
                modrm = ModRegRm(byMod, byRegBits, (byte)byRegBase);
                // rm 4 means that a SIB byte follows, so a bare ESP base needs SIB 0x24 (no index,
                // base ESP).
                if (byRegBase == Register.ESP) {
                    sib = ModRegRm(0, 4, 4);
                    bUsingSb = true;
                }
            } else { // address mode [reg + reg*scale + disp]
                ////modrm
                if (byRegBase == Register.NONE) {
                    // No base but a scaled index: mod 0 together with SIB base code 5 selects the
                    // form without a base register.
                    byMod = 0;
                    modrm = ModRegRm(byMod, byRegBits, (byte)4);
                } else if (!bDisplacement) {
                    modrm = ModRegRm(byMod, byRegBits, (byte)4);
                } else if (bDispShort) {
                    // 0x44 and 0x84 repeat the mode bits already in byMod together with rm 4, so
                    // the OR yields mod 1 or mod 2 with a SIB byte.
                    modrm = ModRegRm(byMod, byRegBits, (byte)0x44);
                } else {
                    modrm = ModRegRm(byMod, byRegBits, (byte)(0x84));
                }
                ////SIB
                this.DebugAssert(byRegIndex != Register.ESP, "Index register = ESP");
                // Scale factors 1, 2, 4 and 8 map to SIB scale codes 0–3, with 0 treated as 1;
                // e.g. scale 4 gives code 2.
                byte byScale = 0;
                switch (nScale) {
                    case 0:
                    case 1:
                        byScale = 0;
                        break;
                    case 2:
                        byScale = 1;
                        break;
                    case 4:
                        byScale = 2;
                        break;
                    case 8:
                        byScale = 3;
                        break;
                    default:
                        this.DebugAssert(false, "Wrong scaled index!");
                        break;
                }
                bUsingSb = true;
                if (byRegBase == Register.NONE) {
                    sib = ModRegRm(byScale, (byte)byRegIndex, (byte)Register.EBP);
                } else {
                    sib = ModRegRm(byScale, (byte)byRegIndex, (byte)byRegBase);
                }
            }

            // Example: an unrelocated [ESP+8] writes ModRM 0x44, SIB 0x24 and disp8 8, and returns
            // 2.
            int iLength = 1;
            bwOut.Write(modrm);
            if (bUsingSb) {
                iLength += 1;
                bwOut.Write(sib);
            }
            if (bDisplacement) {
                if (bDispShort) {
                    bwOut.Write((sbyte)nOffset);
                } else {
                    bwOut.Write(nOffset);
                }
            }
            return iLength;
        }

        public void CodeStoreRelative(Register byRegSrc, Register byRegBase, TypeClass tc, int nOffset, Register byRegIndex, int nScale, bool bLast)
        {
            // Stores to [base + index*scale + nOffset] without relocation. Reals use fst/fstp from
            // the x87 top as in CodeStoreAbsolute; integers use mov with 88, 66 89 or 89 by size.
            this.m_ms.SetLength(0);
            byte byRegBits = (byte)byRegSrc;

            if (this.IsRealWithFPU(tc)) {
                if (tc == TypeClass.REAL) {
                    this.m_bw.Write((byte)0xD9);
                } else {
                    this.m_bw.Write((byte)0xDD);
                }
                if (bLast) {
                    DecrementFPUEntries(1);
                    byRegBits = 3;
                } else {
                    byRegBits = 2;
                }
            } else {
                switch (this.m_Adapter.GetTypeSize(tc)) {
                    case 1:
                        this.m_bw.Write((byte)0x88);
                        break;
                    case 2:
                        this.m_bw.Write((byte)0x66);
                        this.m_bw.Write((byte)0x89);
                        break;
                    case 4:
                        this.m_bw.Write((byte)0x89);
                        break;
                    default:
                        this.DebugAssert(false, "Type size illegal at this position");
                        return;
                }
            }
            CodeModRegRm(byRegBits, byRegBase, byRegIndex, nScale, nOffset, false, m_bw);
            this.m_bw.Flush();
            this.m_ms.Flush();
            this.Code(m_ms.ToArray());
        }

        public void CodeStoreFPU(Register byRegSrc, Register byRegBase, TypeClass tc, int nOffset, Register byRegIndex, int nScale, bool bLast)
        {
            // Real-only store; byRegSrc plays no part. fstp (field 3) pops the x87 top when bLast
            // is set, while fst (field 2) keeps it.
            this.m_ms.SetLength(0);
            byte byRegBits = (byte)0x00;

            //FPUCode
            if (tc == TypeClass.REAL) {
                this.m_bw.Write((byte)0xD9);
            } else {
                this.m_bw.Write((byte)0xDD);
            }
            if (bLast) {
                DecrementFPUEntries(1);
                byRegBits = 3;
            } else {
                byRegBits = 2;
            }

            CodeModRegRm(byRegBits, byRegBase, byRegIndex, nScale, nOffset, false, m_bw);
            m_bw.Flush();
            m_ms.Flush();
            this.Code(m_ms.ToArray());
        }

        public void CodeLoadRelativeAddress(Register byRegDest, Register byRegBase, int nOffset, Register byRegIndex, int nScale)
        {
            // A plain register copy suffices when there is no offset, index or scale. A call
            // passing nScale -1 therefore always gets lea, e.g. (ECX, ESP, 4, NONE, -1) gives lea
            // ecx,[esp+4].
            if (nOffset != 0 || byRegIndex != Register.NONE || nScale != 0)	// not for register eax+ZERO*nOffset+EMPTY
            {
                m_ms.SetLength(0);
                m_bw.Write((byte)0x8d);
                this.CodeModRegRm((byte)byRegDest, byRegBase, byRegIndex, nScale, nOffset, false, m_bw);
                m_bw.Flush();
                m_ms.Flush();
                this.Code(m_ms.ToArray());
            } else {
                if (byRegDest != byRegBase) {
                    // Same register and no offset: there is nothing to emit.
                    this.CodeMove(byRegDest, byRegBase);
                }
            }
        }

        ////Conditions
        public void CodeSetcc(Condition cond, Register byRegDest)
        {
            // setcc: 0F 90|cond writes 0 or 1 into the low byte of the ModRM register, so
            // Condition values must equal the x86 condition codes. In byte encodings, codes 4–7
            // address AH, CH, DH and BH, which CodeCaseLabel relies on when it passes ESI to set
            // DH.
            byte[] byInstruction = new byte[3];

            byInstruction[0] = 0x0F;
            byInstruction[1] = (byte)(0x90 | (byte)cond);
            byInstruction[2] = (byte)(0xC0 | (byte)byRegDest);
            Code(byInstruction);
        }

        public void CodeClearStack(int iSizeStackFrame, bool bCodegenStack = false)
        {
            // Releases stack with add esp,n. The codegen count is debited when bCodegenStack is
            // set, and the parameter/frame count otherwise; zero bytes emit nothing.
            if (iSizeStackFrame == 0) { return; }

            this.CodeConstOp(Operator.ADD, TypeClass.DINT, Register.ESP, (int)iSizeStackFrame, OperatorFlags.None);
            if (bCodegenStack) {
                RecordCodeGenStack(-iSizeStackFrame);
            } else {
                this.m_nStack -= iSizeStackFrame;
            }
        }

        public void CodeAllocateStack(int iSizeStackFrame, bool bCodegeStack = false)
        {
            // Counts the bytes first. With bVersionGreaterEqualV34100, emission is deferred so
            // that Code() emits the bytes before the next instruction and merges consecutive
            // requests, e.g. 8 then 16 become one sub esp,24; otherwise they are emitted at once.
            if (iSizeStackFrame == 0) { return; }
            if (bCodegeStack) {
                RecordCodeGenStack(iSizeStackFrame);
            } else {
                this.m_nStack += iSizeStackFrame;
            }
            if (m_CodeGen.bVersionGreaterEqualV34100) {
                m_nStackToAllocate += iSizeStackFrame;
            } else {
                DoCodeAllocateStack(iSizeStackFrame);
            }
        }

        private void DoCodeAllocateStack(int iSizeStackFrame)
        {
            // Emits the actual allocation: a single sub esp,n, or, for large frames with
            // m_bWindowsStackAllocation set, a loop that walks a pointer down in 4096-byte pages
            // and reads each page before ESP is set. ECX is saved on the codegen stack and
            // restored at the end, while EAX is overwritten.
            if (iSizeStackFrame == 0) { return; }
            if (iSizeStackFrame >= 4096 && m_bWindowsStackAllocation) {
                CodePush(Register.ECX);
                CodeLoadConstant(iSizeStackFrame, Register.EAX, TypeClass.DINT);
                // cmp eax,4096 sets the flags for the jb to stEnd below; the lea in between leaves
                // the flags unchanged.
                CodeCompareConst(Register.EAX, 4096); //handle small stackframe
                // With bVersionGreaterEqualV34300, ECX starts at the ESP value from before the ECX
                // push; otherwise it starts 4 bytes higher.
                if (m_CodeGen.bVersionGreaterEqualV34300)
                    CodeLoadRelativeAddress(Register.ECX, Register.ESP, 4, Register.NONE, -1); // this is the last used value from codegen stack
                else
                    CodeLoadRelativeAddress(Register.ECX, Register.ESP, 8, Register.NONE, -1);

                string stStart = m_Adapter.MakeUniqueLabel("__stackallocStart__");
                string stEnd = m_Adapter.MakeUniqueLabel("__stackallocEnd__");
                // Each loop pass lowers ECX and the remaining size by 4096 and touches [ECX] with
                // test [ecx],eax, until fewer than 4096 bytes remain. Example with 10000 bytes and
                // start S: ECX becomes S-4096 with 5904 left, then S-8192 with 1808 left, and the
                // loop ends.
                CodeJump(Condition.LT_UNSIGNED, stEnd);
                DefineLabel(stStart);
                CodeConstOp(Operator.SUB, TypeClass.DINT, Register.ECX, 4096, OperatorFlags.None);
                CodeConstOp(Operator.SUB, TypeClass.DINT, Register.EAX, 4096, OperatorFlags.None);
                byte[] exp = new byte[2];
                exp[0] = 0x85;
                exp[1] = 0x01;
                Code(exp);//trigger windows for next allocation
                CodeCompareConst(Register.EAX, 4096);
                CodeJump(Condition.GE_UNSIGNED, stStart);

                DefineLabel(stEnd);

                // ECX minus the remainder is the new stack top, S-10000 in the example; that page
                // is touched as well before ESP moves.
                CodeIntOp(Operator.SUB, TypeClass.DINT, Register.ECX, Register.EAX);

                //move back from EnhancedStackchecking
                CodeMove(Register.EAX, Register.ESP);
                exp = new byte[2];
                exp[0] = 0x85;
                exp[1] = 0x01;
                Code(exp);//trigger windows for next allocation

                // EAX keeps the old ESP, where the saved ECX lies, so after ESP jumps to the new
                // top the saved value is read back through EAX. The ECX push is then taken off the
                // codegen count without a pop instruction.
                CodeMove(Register.ESP, Register.ECX);
                CodeLoadRelative(Register.ECX, Register.EAX, TypeClass.DINT, 0, Register.NONE, -1);

                if (!m_CodeGen.bVersionGreaterEqualV34300) {
                    // failure behaviour of older versions: the variable for writing back the old stackpointer
                    // is set after the reference to the outer frame in pou program use mode.
                    CodeLoadRelative(Register.EAX, Register.EAX, TypeClass.DINT, 4, Register.NONE, -1);
                }

                RecordCodeGenStack(-4);
            } else {
                // Small frames, and large ones without the flag, need only sub esp,n.
                this.CodeConstOp(Operator.SUB, TypeClass.DINT, Register.ESP, (int)iSizeStackFrame, OperatorFlags.None);
            }
        }

        /// <summary>
        /// fwait (9B).
        /// </summary>
        private void CodeWait()
        {
            byte[] byInstruction = new byte[1];
            byInstruction[0] = 0x9B;
            Code(byInstruction);
        }

        public void CodeConvert(TypeClass tcFrom, TypeClass tcTo)
        {
            int nTypeSizeFrom;
            int nTypeSizeTo;
            bool bSignedFrom;
            bool bSignedTo;
            byte[] byInstruction = new byte[2];

            // Converts the value in EAX (EAX and ECX for 64-bit types, the x87 top for reals) from
            // tcFrom to tcTo in place. Identical types, real to real, and BOOL/ANY_BIT to each
            // other need no code.
            if (tcFrom == tcTo || (m_Adapter.IsReal(tcFrom) && m_Adapter.IsReal(tcTo)))	// no conversion
            {
                return;
            }
            if (tcFrom == TypeClass.BOOL && tcTo == TypeClass.ANY_BIT) {
                return;
            }
            if (tcFrom == TypeClass.ANY_BIT && tcTo == TypeClass.BOOL) {
                return;
            }

            switch (tcTo) {
                case TypeClass.BOOL:
                case TypeClass.ANY_BIT:
                    switch (tcFrom) {
                        case TypeClass.BYTE:
                        case TypeClass.WORD:
                        case TypeClass.DWORD:
                        case TypeClass.SINT:
                        case TypeClass.INT:
                        case TypeClass.DINT:
                        case TypeClass.USINT:
                        case TypeClass.UINT:
                        case TypeClass.UDINT:
                        case TypeClass.TIME:
                        case TypeClass.DATE:
                        case TypeClass.DT:
                        case TypeClass.TOD:
                        case TypeClass.POINTER:
                        case TypeClass.ENUM:
                            // To BOOL from any 32-bit type: test eax,eax; setne al; movzx eax,al,
                            // giving 1 for any non-zero value.
                            byInstruction[0] = 0x85;
                            byInstruction[1] = 0xC0;
                            Code(byInstruction); // test    eax, eax
                            CodeSetcc(Condition.NE, Register.EAX);
                            CodeZeroExtend(Register.EAX, 1);
                            break;
                        case TypeClass.LWORD:
                        case TypeClass.LINT:
                        case TypeClass.ULINT:
                        case TypeClass.LTIME:
                            // 64-bit to BOOL: OR the two halves, then test as DWORD; e.g. high 1
                            // and low 0 give 1, i.e. TRUE.
                            CodeIntOp(Operator.OR, TypeClass.DWORD, Register.EAX, Register.ECX);
                            CodeConvert(TypeClass.DWORD, tcTo);//for bool assignment
                            break;
                        default:
                            this.DebugAssert(false, "Unsupported conversion!");
                            return;
                    }
                    break;
                case TypeClass.BYTE:
                case TypeClass.WORD:
                case TypeClass.DWORD:
                case TypeClass.SINT:
                case TypeClass.INT:
                case TypeClass.DINT:
                case TypeClass.USINT:
                case TypeClass.UINT:
                case TypeClass.UDINT:
                case TypeClass.TIME:
                case TypeClass.DATE:
                case TypeClass.DT:
                case TypeClass.TOD:
                case TypeClass.POINTER:
                case TypeClass.ENUM:
                    switch (tcFrom) {
                        case TypeClass.BOOL:
                        case TypeClass.ANY_BIT:
                            // BOOL to an integer keeps only bit 0.
                            this.CodeConstOp(Operator.AND, TypeClass.DWORD, Register.EAX, 1, OperatorFlags.None);
                            break;
                        case TypeClass.BYTE:
                        case TypeClass.WORD:
                        case TypeClass.DWORD:
                        case TypeClass.SINT:
                        case TypeClass.INT:
                        case TypeClass.DINT:
                        case TypeClass.USINT:
                        case TypeClass.UINT:
                        case TypeClass.UDINT:
                        case TypeClass.TIME:
                        case TypeClass.DATE:
                        case TypeClass.DT:
                        case TypeClass.TOD:
                        case TypeClass.POINTER:
                        case TypeClass.ENUM:
                            nTypeSizeFrom = m_Adapter.GetTypeSize(tcFrom);
                            nTypeSizeTo = m_Adapter.GetTypeSize(tcTo);
                            bSignedFrom = m_Adapter.IsSigned(tcFrom);
                            bSignedTo = m_Adapter.IsSigned(tcTo);
                            // Widening: a signed source is sign-extended from its own width, then
                            // re-masked to the target width when the target is unsigned. For
                            // example, SINT -1 (0xFF) to UINT gives movsx → 0xFFFFFFFF, then movzx
                            // → 0x0000FFFF = 65535. An unsigned source is zero-extended from its
                            // own width.
                            if (nTypeSizeFrom < nTypeSizeTo) {								// extend bits
                                if (bSignedFrom) {											// sign extend
                                    CodeSignExtend(Register.EAX, nTypeSizeFrom);
                                    if (bSignedTo == false) {
                                        CodeZeroExtend(Register.EAX, nTypeSizeTo);			// zero extend
                                    }
                                } else {
                                    CodeZeroExtend(Register.EAX, nTypeSizeFrom);			// zero extend
                                }
                            } else {
                                // Narrowing or equal width: the result is re-extended from the
                                // target width according to the target's signedness, which
                                // truncates. For example, DINT 300 to USINT gives movzx eax,al =
                                // 44, and DINT 200 to SINT gives movsx = -56.
                                if (bSignedTo) {
                                    CodeSignExtend(Register.EAX, nTypeSizeTo);
                                } else {
                                    CodeZeroExtend(Register.EAX, nTypeSizeTo);
                                }
                            }
                            break;
                        case TypeClass.LWORD:
                        case TypeClass.LINT:
                        case TypeClass.ULINT:
                        case TypeClass.LTIME:
                            // 64-bit to 32-bit or smaller: the low dword in EAX is treated as DINT
                            // or DWORD and converted from there, so the high half in ECX is
                            // dropped.
                            if (m_Adapter.IsSigned(tcFrom)) {
                                CodeConvert(TypeClass.DINT, tcTo);
                            } else {
                                CodeConvert(TypeClass.DWORD, tcTo);
                            }
                            break;
                        default:
                            this.DebugAssert(false, "Unsupported conversion!");
                            return;
                    }
                    break;
                case TypeClass.LWORD:
                case TypeClass.LINT:
                case TypeClass.ULINT:
                case TypeClass.LTIME:
                    // Real to 64-bit integer is not encoded here; an assertion is raised instead.
                    if (m_Adapter.IsReal(tcFrom)) {
                        this.DebugAssert(false, "Conversion needs external function call");
                    }
                    // Between 64-bit types, the register pair already holds the bits.
                    if (m_Adapter.IsLType(tcFrom)) {
                        return;
                    }
                    switch (tcFrom) {
                        case TypeClass.LWORD:
                        case TypeClass.LINT:
                        case TypeClass.ULINT:
                        case TypeClass.LTIME:
                            break;
                        case TypeClass.BOOL:
                        case TypeClass.ANY_BIT:
                            // BOOL to 64-bit: bit 0 in EAX and a zero high dword in ECX.
                            this.CodeConstOp(Operator.AND, TypeClass.DWORD, Register.EAX, 1, OperatorFlags.None);
                            this.CodeConstOp(Operator.AND, TypeClass.DWORD, Register.ECX, 0, OperatorFlags.None);
                            break;
                        case TypeClass.BYTE:
                        case TypeClass.WORD:
                        case TypeClass.DWORD:
                        case TypeClass.SINT:
                        case TypeClass.INT:
                        case TypeClass.DINT:
                        case TypeClass.USINT:
                        case TypeClass.UINT:
                        case TypeClass.UDINT:
                        case TypeClass.TIME:
                        case TypeClass.DATE:
                        case TypeClass.DT:
                        case TypeClass.TOD:
                        case TypeClass.POINTER:
                        case TypeClass.ENUM:
                            // Signed 32-bit source: cdq copies EAX's sign into EDX, which becomes
                            // the high dword in ECX, e.g. -5 gives ECX = 0xFFFFFFFF. EDX is
                            // claimed around this so that an outer user's value is restored.
                            // Unsigned sources get a zero high dword.
                            if (m_Adapter.IsSigned(tcFrom)) {
                                UseReg(Register.EDX);
                                Code((byte)0x99); // cdq
                                CodeMove(Register.ECX, Register.EDX);
                                FreeReg(Register.EDX);
                            } else {
                                CodeClearRegister(Register.ECX);
                            }
                            break;
                        default:
                            this.DebugAssert(false, "Unsupported conversion!");
                            return;
                    }
                    break;
                case TypeClass.REAL:
                case TypeClass.LREAL:
                    // Integer-to-real conversion is asserted to need the FPU and
                    // bVersionGreaterEqualV34400; the value reaches the x87 stack through memory.
                    this.DebugAssert(m_CodeGen.FPU && m_CodeGen.bVersionGreaterEqualV34400, "Unsupported conversion!");
                    switch (tcFrom) {
                        case TypeClass.BOOL:
                        case TypeClass.ANY_BIT:
                        case TypeClass.BYTE:
                        case TypeClass.WORD:
                        case TypeClass.DWORD:
                        case TypeClass.SINT:
                        case TypeClass.INT:
                        case TypeClass.DINT:
                        case TypeClass.USINT:
                        case TypeClass.UINT:
                        case TypeClass.UDINT:
                        case TypeClass.TIME:
                        case TypeClass.DATE:
                        case TypeClass.DT:
                        case TypeClass.TOD:
                        case TypeClass.POINTER:
                        case TypeClass.ENUM:
                            // With bVersionGreaterEqualV35300, booleans are first masked so that
                            // only bit 0 determines the loaded number.
                            if (m_CodeGen.bVersionGreaterEqualV35300) {
                                if (tcFrom == TypeClass.BOOL || tcFrom == TypeClass.ANY_BIT) {
                                    CodeConstOp(Operator.AND, TypeClass.DWORD, Register.EAX, 1, OperatorFlags.None);
                                }
                            }
                            IncrementFPUEntries(1);
                            // Signed: push eax; fild dword [esp] (DB /0); fwait; then the 4 bytes
                            // are released.
                            if (m_Adapter.IsSigned(tcFrom)) {
                                this.CodePush(Register.EAX);
                                byte[] byInstruction2 = new byte[3]{
                                                0xDB,
                                                0x04,
                                                0x24
                                                };
                                Code(byInstruction2);
                                byte[] byInstruction3 = new byte[1]{
                                                0x9B
                                                };
                                Code(byInstruction3);
                                CodeClearStack(4, true);
                            } else {
                                // Unsigned: a zero high dword is pushed before EAX, so fild qword
                                // [esp] (DF /5) reads a non-negative 64-bit integer. For example,
                                // 0xFFFFFFFF loads as 4294967295 rather than -1; then the 8 bytes
                                // are released.
                                this.Code(0x68, (uint)0);
                                RecordCodeGenStack(4);
                                this.CodePush(Register.EAX);
                                byte[] byInstruction2 = new byte[3]{
                                                0xDF,
                                                0x2C,
                                                0x24
                                                };
                                Code(byInstruction2);
                                byte[] byInstruction3 = new byte[1]{
                                                0x9B
                                                };
                                Code(byInstruction3);
                                CodeClearStack(8, true);
                            }
                            break;
                        default:
                            this.DebugAssert(false, "Unsupported conversion!");
                            return;
                    }
                    break;
                default:
                    DebugAssert(false, "Unsupported conversion!");
                    break;
            }
        }

        public void CodeCompareConst(Register byReg, int nImmediate)
        {
            // cmp reg,imm32: the EAX-only form 3D, or 81 /7 for other registers.
            bool bEAX = byReg == Register.EAX;

            if (bEAX) {
                Code(0x3d, nImmediate);
            } else {
                Code(0x81, (byte)(0xF8 | (byte)byReg), nImmediate);
            }
        }

        /// <summary>
        /// Applies op with an immediate to byReg and returns the index of the main instruction, or
        /// -1 if nothing was emitted. Arithmetic, logic and comparisons share the 83/81 group,
        /// whose ModRM byte is 0xC0 | extension&lt;&lt;3 | reg. byRegBits thus holds C0 for add, C8
        /// for or, D0 for adc, D8 for sbb, E0 for and, E8 for sub, F0 for xor and F8 for cmp;
        /// byEAXOpcode is the EAX short form with a 32-bit immediate.
        /// </summary>
        public int CodeConstOp(Operator op, TypeClass tc, Register byReg, int nImmediate, OperatorFlags Flags)
        {
            int iRealCode = -1;
            bool bEAX = byReg == Register.EAX;
            bool bGroupOp = true;    // instruction of the 0x81/0x83 group
            byte byRegBits = 0;      // mod and reg bits of the 0x81/0x83 group
            byte byEAXOpcode = 0;    // short form with EAX as destination

            switch (op) {
                case Operator.ADD:
                case Operator.ADD_WITH_CARRY:
                    // The carry variants are chosen by the flag, not by the operator:
                    // ADD_WITH_CARRY without AddWithCarry still emits a plain add.
                    if (Flags.HasFlag(OperatorFlags.AddWithCarry)) {
                        byRegBits = 0xD0;   // adc
                        byEAXOpcode = 0x15;
                    } else {
                        byRegBits = 0xC0;   // add
                        byEAXOpcode = 0x05;
                    }
                    break;
                case Operator.SUB:
                case Operator.SUB_WITH_CARRY:
                    if (Flags.HasFlag(OperatorFlags.SubtractWithBorrow)) {
                        byRegBits = 0xD8;   // sbb
                        byEAXOpcode = 0x1D;
                    } else {
                        byRegBits = 0xE8;   // sub
                        byEAXOpcode = 0x2D;
                    }
                    break;
                case Operator.AND:
                case Operator.AND_WITH_CARRY:
                    byRegBits = 0xE0;
                    byEAXOpcode = 0x25;
                    break;
                case Operator.OR:
                case Operator.OR_WITH_CARRY:
                    byRegBits = 0xC8;
                    byEAXOpcode = 0x0D;
                    break;
                case Operator.XOR:
                case Operator.XOR_WITH_CARRY:
                // NOT shares the xor encoding, so the inversion mask comes from the caller as
                // nImmediate.
                case Operator.NOT:
                    byRegBits = 0xF0;
                    byEAXOpcode = 0x35;
                    break;
                case Operator.EQ:
                case Operator.NE:
                case Operator.GE:
                case Operator.GT:
                case Operator.LE:
                case Operator.LT:
                case Operator.CMP_LT:
                case Operator.CMP_GT:
                case Operator.CMP_LE:
                case Operator.CMP_GE:
                case Operator.CMP_EQ:
                case Operator.CMP_NE:
                    // Boolean comparisons look only at the low byte: cmp al,imm8 (3C), or 80 /7 ib
                    // for other registers.
                    if (tc == TypeClass.BOOL || tc == TypeClass.ANY_BIT) // compare only one byte
                    {
                        bGroupOp = false;
                        if (bEAX) {
                            iRealCode = Code((byte)0x3C, (byte)nImmediate);
                        } else {
                            iRealCode = Code((byte)0x80, (byte)(0xF8 | (byte)byReg), (byte)nImmediate);
                        }
                    } else {
                        byRegBits = 0xF8;   // cmp
                        byEAXOpcode = 0x3D;
                    }
                    break;
                // shl by a constant (D1 /4 for one bit, C1 /4 ib otherwise). For signed types the
                // result is sign-extended again from the type's width so the register matches the
                // narrow value; e.g. INT 0x4000 shifted by 1 becomes 0xFFFF8000.
                case Operator.SHL:
                    bGroupOp = false;
                    if (nImmediate == 1) {
                        iRealCode = Code((byte)0xD1, (byte)(0xE0 | (byte)byReg));
                    } else {
                        iRealCode = Code((byte)0xC1, (byte)(0xE0 | (byte)byReg), (byte)nImmediate);
                    }
                    if (m_Adapter.IsSigned(tc)) {
                        CodeSignExtend(byReg, m_Adapter.GetTypeSize(tc));
                    }
                    break;
                case Operator.SHR:
                {
                    // Signed types shift arithmetically (sar, /7), unsigned ones logically (shr,
                    // /5).
                    bGroupOp = false;
                    byte byModRm;
                    if (m_Adapter.IsSigned(tc)) {
                        byModRm = (byte)(0xF8 | (byte)byReg);   // sar
                    } else {
                        byModRm = (byte)(0xE8 | (byte)byReg);   // shr
                    }
                    if (nImmediate == 1) {
                        iRealCode = Code((byte)0xD1, byModRm);
                    } else {
                        iRealCode = Code((byte)0xC1, byModRm, (byte)nImmediate);
                    }
                    break;
                }
                case Operator.ROL:
                case Operator.ROR:
                {
                    bGroupOp = false;
                    // Rotates act on the type's own width, so bits wrap within that width: byte
                    // forms D0/C0 for 1-byte types, the word prefix for 2-byte types, and the
                    // plain forms otherwise. Signed results are then sign-extended.
                    int typesize = m_Adapter.GetTypeSize(tc);
                    bool bytePrefix = typesize == 2;
                    byte byModRm;
                    if (op == Operator.ROR) {
                        byModRm = (byte)(0xC8 | (byte)byReg);
                    } else {
                        byModRm = (byte)(0xC0 | (byte)byReg);
                    }
                    if (nImmediate == 1) {
                        byte intel = 0xD1;
                        if (typesize == 1) {
                            intel = 0xD0;
                        }
                        if (bytePrefix) {
                            iRealCode = Code(WORDPREFIX, intel, byModRm);
                        } else {
                            iRealCode = Code(intel, byModRm);
                        }
                    } else {
                        byte intel = 0xC1;
                        if (typesize == 1) {
                            intel = 0xC0;
                        }
                        if (bytePrefix) {
                            iRealCode = Code(WORDPREFIX, intel, byModRm, (byte)nImmediate);
                        } else {
                            iRealCode = Code(intel, byModRm, (byte)nImmediate);
                        }
                    }
                    if (m_Adapter.IsSigned(tc)) {
                        CodeSignExtend(byReg, typesize);
                    }
                    break;
                }
                default:
                    bGroupOp = false;
                    this.DebugAssert(false, "Operator not allowed");
                    break;
            }

            // Immediates from -128 to 127 use 83 with a sign-extended 8-bit immediate, e.g. add
            // esp,8 is 83 C4 08. Larger ones use the EAX short form or 81 with 32 bits, e.g. sub
            // esp,4096 is 81 EC followed by the 32-bit value.
            if (bGroupOp) {
                if (nImmediate >= -128 && nImmediate <= 127) {
                    iRealCode = Code((byte)0x83, (byte)(byRegBits | (byte)byReg), (byte)nImmediate);
                } else if (bEAX) {
                    iRealCode = Code(byEAXOpcode, nImmediate);
                } else {
                    iRealCode = Code((byte)0x81, (byte)(byRegBits | (byte)byReg), nImmediate);
                }
            }
            return iRealCode;
        }

        public void CodeFPUOp(Operator op, bool bReverse)
        {
            // Operates on the x87 top, and on the value below it for the two-operand forms, while
            // keeping the depth count in step. Popping forms lower it by 1 and fcompp by 2, while
            // unary forms leave it unchanged.
            switch (op) {
                case Operator.ABS:
                    Code((byte)0xD9, (byte)0xE1); // fabs
                    break;
                case Operator.SQRT:
                    Code((byte)0xD9, (byte)0xFA); // fsqrt
                    break;
                case Operator.SIN:
                    Code((byte)0xD9, (byte)0xFE); // fsin
                    break;
                case Operator.COS:
                    Code((byte)0xD9, (byte)0xFF); // fcos
                    break;
                case Operator.NEG:
                    Code((byte)0xD9, (byte)0xE0); // fchs
                    break;

                // fcom st(1) compares the top with the value below it, and fnstsw ax plus sahf
                // move the result into CF/ZF. The jump skips the 2-byte fxch when the wanted value
                // is already the second entry, and ffree/fincstp then discard the top. For MAX, jb
                // skips when top < st(1), leaving st(1); otherwise the exchange keeps the larger
                // old top. AX is overwritten.
                case Operator.MIN:
                case Operator.MAX:
                    DecrementFPUEntries(1);
                    Code((byte)0xD8, (byte)0xD1); // fcom    st(1)
                    Code((byte)0xDF, (byte)0xE0); // fnstsw  ax
                    Code((byte)0x9E);             // sahf
                    if (op == Operator.MAX) {
                        Code((byte)0x72, (byte)0x02); // jb      +2
                    } else {
                        Code((byte)0x73, (byte)0x02); // jae     +2
                    }
                    Code((byte)0xD9, (byte)0xC9); // fxch    st(1)
                    Code((byte)0xDD, (byte)0xC0); // ffree   st(0)
                    Code((byte)0xD9, (byte)0xF7); // fincstp
                    break;

                case Operator.SUB:
                case Operator.SUB_WITH_CARRY:
                    DecrementFPUEntries(1);
                    // Reverse selects the reversed pop form (DE E1 instead of DE E9), swapping
                    // which operand is subtracted from which; the division below uses DE F1 and DE
                    // F9 the same way.
                    if (bReverse) {
                        Code((byte)0xDE, (byte)0xE1);
                    } else {
                        Code((byte)0xDE, (byte)0xE9);
                    }
                    break;

                case Operator.ADD:
                case Operator.ADD_WITH_CARRY:
                    DecrementFPUEntries(1);
                    Code((byte)0xDE, (byte)0xC1); // faddp
                    break;

                case Operator.MUL:
                case Operator.MUL_WITH_CARRY:
                    DecrementFPUEntries(1);
                    Code((byte)0xDE, (byte)0xC9); // fmulp
                    break;

                case Operator.DIV:
                case Operator.DIV_WITH_CARRY:
                    DecrementFPUEntries(1);
                    if (bReverse) {
                        Code((byte)0xDE, (byte)0xF1);
                    } else {
                        Code((byte)0xDE, (byte)0xF9);
                    }
                    break;

                case Operator.EQ:
                case Operator.NE:
                case Operator.GE:
                case Operator.GT:
                case Operator.LE:
                case Operator.LT:
                case Operator.CMP_LT:
                case Operator.CMP_GT:
                case Operator.CMP_LE:
                case Operator.CMP_GE:
                case Operator.CMP_EQ:
                case Operator.CMP_NE:
                    // fcompp compares and pops both values; after fnstsw/sahf the outcome sits in
                    // CF and ZF, as after an unsigned integer comparison.
                    DecrementFPUEntries(2);
                    Code((byte)0xDE, (byte)0xD9); // fcompp
                    Code((byte)0xDF, (byte)0xE0); // fnstsw  ax
                    Code((byte)0x9E);             // sahf
                    break;

                default:
                    this.DebugAssert(false, "Unsupported real operation");
                    break;
            }
        }

        public void CodeByteOp(Operator op, TypeClass tc, Register byRegDest, Register byRegSource)
        {
            // Byte-register forms with mod 3, reg = destination and rm = source, where codes 0–7
            // name AL, CL, DL, BL, AH, CH, DH and BH.
            byte by = (byte)((byte)((byte)byRegDest << 3) | (byte)byRegSource);

            switch (op) {
                case Operator.AND:
                case Operator.AND_WITH_CARRY:
                    Code((byte)0x22, (byte)(0xC0 + by)); // and    al, byRegSource
                    break;

                case Operator.OR:
                case Operator.OR_WITH_CARRY:
                    Code((byte)0x0A, (byte)(0xC0 + by)); // or     al, byRegSource
                    break;

                case Operator.XOR:
                case Operator.XOR_WITH_CARRY:
                    Code((byte)0x32, (byte)(0xC0 + by)); // xor    al, byRegSource
                    break;

                case Operator.NOT:
                    Code((byte)0xF6, (byte)(0xD0 + (byte)byRegSource)); // not    byRegSource
                    break;

                default:
                    this.DebugAssert(false, "Byte operator not implemented");
                    break;
            }
        }

        public bool CodeGetLTick()
        {
            // rdtsc returns a 64-bit counter in EDX:EAX, and the high half is moved to ECX to
            // match the EAX/ECX pair used for 64-bit values. EDX is claimed around it so an outer
            // user's EDX is restored. The method always returns true.
            UseReg(Register.EDX);
            Code((byte)0x0f, (byte)0x31); // rdtsc
            CodeMove(Register.ECX, Register.EDX);
            FreeReg(Register.EDX);
            return true;
        }


        /// <summary>
        /// Register-register integer operations, all with ModRM mod 3, reg = destination and rm =
        /// source unless noted.
        /// </summary>
        public void CodeIntOp(Operator op, TypeClass tc, Register byRegDest, Register byRegSource)
        {
            byte by = (byte)((byte)((byte)byRegDest << 3) | (byte)byRegSource);
            bool signed = m_Adapter.IsSigned(tc);

            switch (op) {
                case Operator.ADD:
                case Operator.ADD_WITH_CARRY:
                    Code((byte)0x03, (byte)(0xC0 + by)); // add    byRegDest, byRegSource
                    break;

                case Operator.SUB:
                case Operator.SUB_WITH_CARRY:
                    Code((byte)0x2b, (byte)(0xC0 + by)); // sub    byRegDest, byRegSource
                    break;

                case Operator.MUL:
                case Operator.MUL_WITH_CARRY:
                    // One-operand mul/imul multiplies EAX by the source, leaving the low half in
                    // EAX and the high half in EDX.
                    DebugAssert(byRegDest == Register.EAX, "Operator only allowed on EAX");
                    if (signed) {
                        Code((byte)0xf7, (byte)(0xE8 | (byte)byRegSource)); // imul   byRegSource
                    } else {
                        Code((byte)0xf7, (byte)(0xE0 | (byte)byRegSource)); // mul    byRegSource
                    }
                    break;

                case Operator.DIV:
                case Operator.MOD:
                case Operator.DIV_WITH_CARRY:
                    DebugAssert(byRegDest == Register.EAX, "Operator only allowed on EAX");
                    // Guard for MOD by zero: if ECX is zero, EAX becomes 0 and ECX becomes 1, so
                    // the division yields remainder 0 instead of faulting. The jne +7 skips
                    // exactly the 2-byte xor and the 5-byte mov ecx,1.
                    if (op == Operator.MOD) {
                        Code((byte)0x0b, (byte)0xc9); // or    ecx, ecx
                        Code((byte)0x75, (byte)0x07); // jne   isNotNull
                        CodeClearRegister(Register.EAX);
                        Code((byte)0xB9, 1u); // mov ecx,1
                    }

                    // The dividend is extended into EDX (cdq for signed, xor edx,edx for
                    // unsigned), with EDX claimed so its outer value comes back. The quotient
                    // lands in EAX and the remainder in EDX, which MOD swaps into EAX.
                    UseReg(Register.EDX);
                    if (signed) {
                        Code((byte)0x99); // cdq
                        Code((byte)0xF7, (byte)(0xF8 + (byte)byRegSource)); // idiv   byRegSource
                    } else {
                        Code((byte)0x33, (byte)0xD2); // xor    edx, edx
                        Code((byte)0xF7, (byte)(0xF0 + (byte)byRegSource)); // div   byRegSource
                    }
                    if (op == Operator.MOD) {
                        CodeExchange(Register.EAX, Register.EDX);
                    }
                    FreeReg(Register.EDX);
                    break;

                // Compares the two registers (string contents for string types, where the
                // registers hold pointers). The destination is kept when it already qualifies;
                // otherwise the 2-byte mov copies the source. For example, in an unsigned MIN, jb
                // skips the mov when dest < source.
                case Operator.MIN:
                case Operator.MAX:
                    if (tc == TypeClass.WSTRING || tc == TypeClass.STRING) {
                        CodeStringCompare(byRegDest, byRegSource, tc);
                    } else {
                        CodeCompareRegs(byRegDest, byRegSource, tc);
                    }
                    if (signed) {
                        if (op == Operator.MIN) {
                            Code((byte)0x7c, (byte)0x02); // jl    YES
                        } else {
                            Code((byte)0x7D, (byte)0x02); // jge   YES
                        }
                    } else {
                        if (op == Operator.MIN) {
                            Code((byte)0x72, (byte)0x02); // jb    YES
                        } else {
                            Code((byte)0x73, (byte)0x02); // jae   YES
                        }
                    }
                    CodeMove(byRegDest, byRegSource);
                    break;

                case Operator.AND:
                case Operator.AND_WITH_CARRY:
                    Code((byte)0x23, (byte)(0xC0 + by)); // and    byRegDest, byRegSource
                    break;

                case Operator.OR:
                case Operator.OR_WITH_CARRY:
                    Code((byte)0x0b, (byte)(0xC0 + by)); // or     byRegDest, byRegSource
                    break;

                case Operator.XOR:
                case Operator.XOR_WITH_CARRY:
                    Code((byte)0x33, (byte)(0xC0 + by)); // xor    byRegDest, byRegSource
                    break;

                case Operator.NOT:
                    Code((byte)0xF7, (byte)(0xD0 + (byte)byRegSource)); // not    byRegSource
                    break;

                case Operator.EQ:
                case Operator.NE:
                case Operator.GE:
                case Operator.GT:
                case Operator.LE:
                case Operator.LT:
                case Operator.CMP_LT:
                case Operator.CMP_GT:
                case Operator.CMP_LE:
                case Operator.CMP_GE:
                case Operator.CMP_EQ:
                case Operator.CMP_NE:
                    if (tc == TypeClass.WSTRING || tc == TypeClass.STRING) {
                        CodeStringCompare(byRegDest, byRegSource, tc);
                    } else {
                        CodeCompareRegs(byRegDest, byRegSource, tc);
                    }
                    break;

                // Works on byRegSource: it is compared with 0, and jge skips the 2-byte neg for
                // non-negative values.
                case Operator.ABS:
                    CodeCompareConst(byRegSource, 0);
                    Code((byte)0x7D, (byte)0x02); // jge   +2
                    CodeNegateRegister(byRegSource);
                    break;

                // D3 shifts by CL: sar for signed types, shr for unsigned ones.
                case Operator.SHR:
                    if (m_Adapter.IsSigned(tc)) {
                        Code((byte)0xD3, (byte)(0xF8 | (byte)byRegDest)); // sar byRegDest, cl
                    } else {
                        Code((byte)0xD3, (byte)(0xE8 | (byte)byRegDest)); // shr byRegDest, cl
                    }
                    break;

                // shl by CL, followed by the same re-extension for signed types as in CodeConstOp.
                case Operator.SHL:
                    Code((byte)0xD3, (byte)(0xE0 | (byte)byRegDest)); // shl byRegDest, cl
                    if (m_Adapter.IsSigned(tc)) {
                        CodeSignExtend(byRegDest, m_Adapter.GetTypeSize(tc));
                    }
                    break;

                case Operator.ROL:  // rotate word
                case Operator.ROR:
                {
                    // Rotate by CL within the type's own width: D2 for bytes, the word prefix for
                    // 2-byte types and D3 otherwise.
                    DebugAssert(byRegSource == Register.ECX, "Only ECX allowed!");
                    TypeClass tmp = tc;
                    int typesize = m_Adapter.GetTypeSize(tmp);

                    bool bytePrefix = false;
                    if (typesize == 2) {
                        bytePrefix = true;
                    }
                    byte intel = 0xD3;
                    if (typesize == 1) {
                        intel = 0xD2;
                    }

                    byte byModRm;
                    if (op == Operator.ROR) {
                        byModRm = (byte)(0xC8 | (byte)byRegDest); // ror byRegDest, cl
                    } else {
                        byModRm = (byte)(0xC0 | (byte)byRegDest); // rol byRegDest, cl
                    }
                    if (bytePrefix) {
                        Code(WORDPREFIX, intel, byModRm);
                    } else {
                        Code(intel, byModRm);
                    }
                    if (m_Adapter.IsSigned(tmp)) {
                        CodeSignExtend(byRegDest, typesize);
                    }
                    break;
                }
                default:
                    this.DebugAssert(false, "Operator not defined");
                    break;
            }
        }

        /// <summary>
        /// Combines a register with a value of 32 bits or more at an absolute address in area
        /// iArea, and records a relocation for the address field. For REAL/LREAL the x87 top is the
        /// operand, and the ModRM register field carries the x87 opcode extension instead of a
        /// register: EAX 0 fadd, ECX 1 fmul, EBX 3 fcomp, ESP 4 fsub, EBP 5 fsubr, ESI 6 fdiv, EDI
        /// 7 fdivr. D8 selects a 4-byte memory operand and DC an 8-byte one.
        /// </summary>
        public void CodeRegMemOp(Operator op, TypeClass tc, Register byRegDest, int iArea, int nOffset, OperatorFlags Flags = OperatorFlags.None)
        {
            this.DebugAssert((this.m_Adapter.GetTypeSize(tc) >= 4), "Invalid operand size");

            m_ms.SetLength(0);
            // One opcode byte precedes ModRM; the ModRM length from CodeModRegRm is added to it to
            // reach the address field.
            int iSkip = 1;
            bool bForceMove = false;
            switch (op) {
                case Operator.ADD:
                case Operator.ADD_WITH_CARRY:
                    {
                        if (tc == TypeClass.REAL) {
                            m_bw.Write((byte)0xD8);
                            byRegDest = Register.EAX;
                        } else if (tc == TypeClass.LREAL) {
                            m_bw.Write((byte)0xDC);
                            byRegDest = Register.EAX;
                        } else if (Flags.HasFlag(OperatorFlags.AddWithCarry)) {
                            // adc (13) replaces add (03) when AddWithCarry is set; both have the
                            // form reg, [address].
                            m_bw.Write((byte)0x13);
                        } else {
                            m_bw.Write((byte)0x03);
                        }
                        break;
                    }
                case Operator.SUB:
                case Operator.SUB_WITH_CARRY:
                    {
                        if (tc == TypeClass.REAL) {
                            m_bw.Write((byte)0xD8);
                            if (Flags.HasFlag(OperatorFlags.Reverse)) {
                                // fsubr (field 5) under Reverse computes memory minus top; fsub
                                // (field 4) computes top minus memory.
                                byRegDest = Register.EBP;
                            } else {
                                byRegDest = Register.ESP;
                            }
                        } else if (tc == TypeClass.LREAL) {
                            m_bw.Write((byte)0xDC);
                            if (Flags.HasFlag(OperatorFlags.Reverse)) {
                                byRegDest = Register.EBP;
                            } else {
                                byRegDest = Register.ESP;
                            }
                        } else if (Flags.HasFlag(OperatorFlags.SubtractWithBorrow)) {
                            m_bw.Write((byte)0x1b);
                        } else {
                            m_bw.Write((byte)0x2b);
                        }
                        break;
                    }
                case Operator.MUL:
                case Operator.MUL_WITH_CARRY:
                    {
                        this.DebugAssert(IsRealWithFPU(tc), "Operator only supported for (L)REAL's");
                        if (tc == TypeClass.REAL) {
                            m_bw.Write((byte)0xD8);
                            // fmul uses field 1.
                            byRegDest = Register.ECX;
                        } else {
                            m_bw.Write((byte)0xDC);
                            byRegDest = Register.ECX;
                        }
                        break;
                    }
                case Operator.DIV:
                case Operator.DIV_WITH_CARRY:
                    {
                        this.DebugAssert(IsRealWithFPU(tc), "Operator only supported for (L)REAL's");
                        if (tc == TypeClass.REAL) {
                            m_bw.Write((byte)0xD8);
                            if (Flags.HasFlag(OperatorFlags.Reverse)) {
                                // fdivr (field 7) divides memory by the top, and fdiv (field 6)
                                // divides the top by memory.
                                byRegDest = Register.EDI;
                            } else {
                                byRegDest = Register.ESI;
                            }
                        } else if (tc == TypeClass.LREAL) {
                            m_bw.Write((byte)0xDC);
                            if (Flags.HasFlag(OperatorFlags.Reverse)) {
                                byRegDest = Register.EDI;
                            } else {
                                byRegDest = Register.ESI;
                            }
                        }
                        break;
                    }

                case Operator.AND:
                case Operator.AND_WITH_CARRY:
                    {
                        this.DebugAssert(m_Adapter.IsReal(tc) == false, "Operator AND not supported for (L)REAL");
                        m_bw.Write((byte)0x23);
                        break;
                    }
                case Operator.OR:
                case Operator.OR_WITH_CARRY:
                    {
                        this.DebugAssert(m_Adapter.IsReal(tc) == false, "Operator OR not supported for (L)REAL");
                        m_bw.Write((byte)0x0b);
                        break;
                    }
                case Operator.XOR:
                case Operator.XOR_WITH_CARRY:
                    {
                        this.DebugAssert(m_Adapter.IsReal(tc) == false, "Operator XOR not supported for (L)REAL");
                        m_bw.Write((byte)0x33);
                        break;
                    }

                case Operator.EQ:
                case Operator.NE:
                case Operator.GE:
                case Operator.GT:
                case Operator.LE:
                case Operator.LT:
                case Operator.CMP_LT:
                case Operator.CMP_GT:
                case Operator.CMP_LE:
                case Operator.CMP_GE:
                case Operator.CMP_EQ:
                case Operator.CMP_NE:
                    {
                        // Real comparisons use fcomp, which compares the top with memory and pops
                        // one value.
                        if (tc == TypeClass.REAL) {
                            m_bw.Write((byte)0xD8);
                            byRegDest = Register.EBX;
                            this.DecrementFPUEntries(1);
                            bForceMove = true;
                        } else if (tc == TypeClass.LREAL) {
                            m_bw.Write((byte)0xDC);
                            byRegDest = Register.EBX;
                            this.DecrementFPUEntries(1);
                            bForceMove = true;
                        } else {
                            m_bw.Write((byte)0x3b);
                        }
                        break;
                    }
                default:
                    this.DebugAssert(false, "Invalid operand");
                    break;
            }

            //Codegen386
            iSkip += CodeModRegRm((byte)byRegDest, Register.NONE, Register.NONE, -1, nOffset, true, m_bw);
            m_bw.Flush();
            m_ms.Flush();
            int iRealCode = Code(m_ms.ToArray());
            AddRelocation(iRealCode, iArea, iSkip);
            // fnstsw ax and sahf copy the x87 status into the CPU flags so ordinary conditional
            // jumps can test it; AX is overwritten.
            if (bForceMove) {
                byte[] byInstruction = new byte[2]{0xDF, 0xE0};
                Code(byInstruction);
                byInstruction = new byte[1]{0x9e};
                Code(byInstruction);
            }
        }

        /// <summary>
        /// Register-with-memory form for [base + nOffset], limited to 4-byte operands and without
        /// relocation, e.g. sub esi,[esp+4] as used by AppendJumpTable. tc only feeds the size
        /// assertion.
        /// </summary>
        public void CodeRegMemOp(Operator op, TypeClass tc, Register byRegDest, Register byRegBase, int nOffset, OperatorFlags Flags = OperatorFlags.None)
        {
            this.DebugAssert((m_Adapter.GetTypeSize(tc) == 4), "Invalid operand size");

            switch (op) {
                case Operator.ADD:
                case Operator.ADD_WITH_CARRY:
                case Operator.SUB:
                case Operator.SUB_WITH_CARRY:
                case Operator.AND:
                case Operator.AND_WITH_CARRY:
                case Operator.OR:
                case Operator.OR_WITH_CARRY:
                case Operator.XOR:
                case Operator.XOR_WITH_CARRY:
                case Operator.EQ:
                case Operator.NE:
                case Operator.GE:
                case Operator.GT:
                case Operator.LE:
                case Operator.LT:
                case Operator.CMP_LT:
                case Operator.CMP_GT:
                case Operator.CMP_LE:
                case Operator.CMP_GE:
                case Operator.CMP_EQ:
                case Operator.CMP_NE:
                    m_ms.SetLength(0);
                    switch (op) {
                        case Operator.ADD:
                        case Operator.ADD_WITH_CARRY:
                            if (Flags.HasFlag(OperatorFlags.AddWithCarry)) {
                                m_bw.Write((byte)0x13);
                            } else {
                                m_bw.Write((byte)0x03);
                            }
                            break;
                        case Operator.SUB:
                        case Operator.SUB_WITH_CARRY:
                            if (Flags.HasFlag(OperatorFlags.SubtractWithBorrow)) {
                                m_bw.Write((byte)0x1b);
                            } else {
                                m_bw.Write((byte)0x2b);
                            }
                            break;
                        case Operator.AND:
                        case Operator.AND_WITH_CARRY:
                            m_bw.Write((byte)0x23);
                            break;
                        case Operator.OR:
                        case Operator.OR_WITH_CARRY:
                            m_bw.Write((byte)0x0b);
                            break;
                        case Operator.XOR:
                        case Operator.XOR_WITH_CARRY:
                            m_bw.Write((byte)0x33);
                            break;
                        case Operator.EQ:
                        case Operator.NE:
                        case Operator.GE:
                        case Operator.GT:
                        case Operator.LE:
                        case Operator.LT:
                        case Operator.CMP_LT:
                        case Operator.CMP_GT:
                        case Operator.CMP_LE:
                        case Operator.CMP_GE:
                        case Operator.CMP_EQ:
                        case Operator.CMP_NE:
                            m_bw.Write((byte)0x3b);
                            break;
                    }

                    //Codegen386
                    CodeModRegRm((byte)byRegDest, byRegBase, Register.NONE, -1, nOffset, false, m_bw);
                    m_bw.Flush();
                    m_ms.Flush();
                    Code(m_ms.ToArray());
                    break;
                default:
                    this.DebugAssert(false, "Invalid operand");
                    break;
            }
        }

        public void CodeTestAndSet()
        {
            // MSDN:
            // LOCK BTS WORD PTR [EAX], 0x2E
            // This instruction is commonly used in any resource locking scenario. 
            // First, we execute the instruction and jump if carry is clear. Recall that when a bit is 
            // set, its previous value is placed in the carry flag. Thus, if the carry is clear, 
            // we were the ones to set the bit and we already own the resource that was protected by 
            // the bit. If the carry is set, the bit was already set when we went in, thus we didn't 
            // really change its value and we don’t own the resource, so we jump back to the top 
            // of the loop and wait for the owner to release it
            // ( LOCK: do not use cached memory locations during the execution of this instruction
            //  LOCK forces memory read and write instructions -- those that access memory -- to 
            //  occur as an undividable group - no other writes are accepted between a read/write pair 
            //  of this instruction.) 

            UseReg(Register.ESI);
            // The address arrives in EAX and is moved to ESI, claimed around the sequence, because
            // EAX receives the result.
            CodeMove(Register.ESI, Register.EAX);

            CodeClearRegister(Register.EAX);

            // lock bts word [esi],0: the operand-size prefix makes the operand 16-bit, and ModRM
            // 2E selects bts (field 5) on [ESI]. The unassigned last array byte is the immediate
            // bit number 0, and the previous state of bit 0 goes to the carry flag.
            byte[] byInstruction = new byte[6];
            byInstruction[0] = 0xf0;
            byInstruction[1] = 0x66;	// prefix dword (16bit-operanden-prefix)
            byInstruction[2] = 0x0f;
            byInstruction[3] = 0xba;
            byInstruction[4] = 0x2e;
            Code(byInstruction);

            // adc eax,0 (83 D0 with a zero last byte) turns the carry into EAX: 0 when this code
            // set the bit, 1 when it was already set.
            byInstruction = new byte[3];
            byInstruction[0] = 0x83; // adc eax, 0
            byInstruction[1] = 0xd0;
            Code(byInstruction);

            FreeReg(Register.ESI);
        }

        /// <summary>
        /// Copies uiSize bytes from [ESI] to [EDI] with string moves; the registers must be ESI and
        /// EDI, and both advance past the copied data. String types copy one terminator unit less,
        /// then write a fresh terminator at the advanced EDI.
        /// </summary>
        public void CodeMemcopy(Register byRegDest, Register byRegSource, uint uiSize, TypeClass tc)
        {
            this.DebugAssert((byRegDest == Register.EDI && byRegSource == Register.ESI), "CodeMemcopy");
            if (tc == TypeClass.STRING) {
                uiSize -= 1; // don't copy ZERO
            } else if (tc == TypeClass.WSTRING) {
                uiSize -= 2; // don't copy ZERO
            }

            // Over 7 bytes, rep movsd copies the whole dwords with the count in ECX (claimed and
            // restored), leaving a remainder of 0–3 bytes; 4–7 bytes instead take a single movsd.
            // movsw and movsb finish the tail. For example, 14 bytes give rep movsd with ECX 3
            // plus one movsw, and 6 bytes give movsd plus movsw.
            if (uiSize > 7) {
                uint uiNrMoves = uiSize / 4;
                uiSize %= 4;
                UseReg(Register.ECX);
                CodeLoadConstant(uiNrMoves, Register.ECX);
                Code((byte)0xF3, (byte)0xA5);	// rep movsd
                FreeReg(Register.ECX);
            }
            if (uiSize >= 4) {
                Code((byte)0xA5);			// movsd
                uiSize -= 4;
            }
            if (uiSize >= 2) {
                Code(WORDPREFIX, (byte)0xA5);	// movsw
                uiSize -= 2;
            }
            if (uiSize > 0) {
                Code((byte)0xA4);			// movsb
            }

            if (tc == TypeClass.STRING) {
                // A STRING of size 81 moves 80 bytes as 20 dwords; mov byte [edi],0 then
                // terminates the copy.
                Code((byte)0xC6, (byte)0x07, (byte)0x00);	// mov Byte Ptr [EDI], 00
            }
            if (tc == TypeClass.WSTRING) {
                Code(WORDPREFIX, (byte)0xC7, (byte)0x07, (byte)0x00, (byte)0x00);// mov Word Ptr [EDI], 00
            }
        }

        /// <summary>
        /// Compares two zero-terminated strings whose addresses are in byDest and bySource, leaving
        /// the result only in the flags. ZF is set when they are equal; otherwise the flags come
        /// from the first differing character comparison. Operands are brought into EDI and ESI,
        /// claimed when moved there, and EAX is preserved by push and pop; none of these steps
        /// change the flags.
        /// </summary>
        public void CodeStringCompare(Register byDest, Register bySource, TypeClass tc)
        {

            if (byDest != Register.EDI) {
                DebugAssert(!(bySource == Register.EDI), "Stringcompare register mismatch");
                UseReg(Register.EDI);
                CodeMove(Register.EDI, byDest);
            }
            if (bySource != Register.ESI) {
                DebugAssert(!(byDest == Register.ESI), "Stringcompare register mismatch");
                UseReg(Register.ESI);
                CodeMove(Register.ESI, bySource);
            }
            CodePush(Register.EAX);

            switch (tc) {
                case TypeClass.STRING:
                    // Byte loop: load [edi], compare with [esi], and leave on a difference; jnz +6
                    // skips inc edi, inc esi, or al,al and the 2-byte jnz. Otherwise both pointers
                    // advance, and the loop repeats while the character was non-zero; jnz -12
                    // returns to the load across the 12-byte loop.
                    Code((byte)0x8A, (byte)0x07);// mov     al, byte [edi]
                    Code((byte)0x3A, (byte)0x06);// cmp     al, byte [esi]
                    Code((byte)0x75, (byte)0x06);// jnz     short +n
                    CodeIncrementReg(Register.EDI);
                    CodeIncrementReg(Register.ESI);
                    Code((byte)0x0A, (byte)0xC0);// or      al, al
                    Code((byte)0x75, (byte)0xF4);// jnz     short  -n
                    break;
                case TypeClass.WSTRING:
                    // Word loop for WSTRING, with the same shape, 16-bit characters and pointers
                    // advanced by 2. +9 skips four incs, the 3-byte or ax,ax and the jnz, while
                    // -17 spans the 17-byte loop.
                    Code((byte)0x66, (byte)0x8B, (byte)0x07);// mov     ax, word [edi]
                    Code((byte)0x66, (byte)0x3B, (byte)0x06);// cmp     ax, word [esi]
                    Code((byte)0x75, (byte)0x09);       // jnz     short +n
                    CodeIncrementReg(Register.EDI);
                    CodeIncrementReg(Register.EDI);
                    CodeIncrementReg(Register.ESI);
                    CodeIncrementReg(Register.ESI);
                    Code((byte)0x66, (byte)0x0B, (byte)0xC0);// or      ax, ax
                    Code((byte)0x75, (byte)0xEF);// jnz     short  -n
                    break;
                default:
                    this.DebugAssert(false, "Stringcompare (unknown type)");
                    break;
            }

            CodePop(Register.EAX);
            // If the operands were already in ESI/EDI, those registers stay advanced to where the
            // comparison stopped.
            if (bySource != Register.ESI) {
                FreeReg(Register.ESI);
            }
            if (byDest != Register.EDI) {
                FreeReg(Register.EDI);
            }
        }

        /// <summary>
        /// Zero-extends the low 1 or 2 bytes of byReg into the whole register with movzx
        /// reg,reg8/reg16; size 4 needs nothing. For example, EAX = 0x12345680 with size 1 becomes
        /// 0x00000080.
        /// </summary>
        public void CodeZeroExtend(Register byReg, int nSize)
        {
            byte by;
            switch (nSize) {
                case 1:
                    by = (byte)(((byte)byReg << 3) | ((byte)byReg));
                    Code((byte)0x0F, (byte)0xB6, (byte)(0xC0 | by)); // movzx eax,al
                    break;
                case 2:
                    by = (byte)(((byte)byReg << 3) | ((byte)byReg));
                    Code((byte)0x0f, (byte)0xb7, (byte)(0xC0 | by)); // movzx eax,ax
                    break;
                case 4:
                    // nothing to do
                    break;
                default:
                    this.DebugAssert(false, "Code386: CodeZeroExtend"); // other cases not needed yet
                    break;
            }
        }

        /// <summary>
        /// Sign-extends with movsx in the same way, treating size 0 like 1. For example, EAX =
        /// 0x12345680 with size 1 becomes 0xFFFFFF80.
        /// </summary>
        public void CodeSignExtend(Register byReg, int nSize)
        {
            byte by;
            switch (nSize) {
                case 0:
                case 1:
                    by = (byte)(((byte)byReg << 3) | ((byte)byReg));
                    Code((byte)0x0f, (byte)0xbe, (byte)(0xC0 | by)); // movsx eax,al
                    break;
                case 2:
                    by = (byte)(((byte)byReg << 3) | ((byte)byReg));
                    Code((byte)0x0f, (byte)0xbf, (byte)(0xC0 | by)); // movsx eax,ax
                    break;
                case 4:
                    // nothing to do
                    break;
                default:
                    this.DebugAssert(false, "Code386: CodeSignExtend"); // other cases not needed yet
                    break;
            }
        }

        public void CodeExtendRegister(TypeClass tc, Register Reg)
        {
            // Chooses sign or zero extension from the type's signedness, at the type's size.
            if (m_Adapter.IsSigned(tc)) {
                this.CodeSignExtend(Reg, m_Adapter.GetTypeSize(tc));
            } else {
                this.CodeZeroExtend(Reg, m_Adapter.GetTypeSize(tc));
            }
        }

        /// <summary>
        /// inc reg, the one-byte form 40+reg.
        /// </summary>
        private void CodeIncrementReg(Register byReg)
        {
            byte[] byInstruction = new byte[1];
            byInstruction[0] = (byte)(0x40 | (byte)byReg);
            Code(byInstruction);
        }

        ////Transform op for jump to the right jump instruction
        internal Condition TranslateCondition(Operator op, bool bSigned)
        {
            // Maps a comparison operator to the condition code used by CodeJump and CodeSetcc. EQ
            // and NE ignore signedness, while ordered comparisons pick the signed (less/greater)
            // or unsigned (below/above) codes. Any other operator yields VOID and raises an
            // assertion.
            Condition condResult = Condition.VOID;
            switch (op) {
                case Operator.EQ:
                case Operator.CMP_EQ:
                    condResult = Condition.EQ;
                    break;
                case Operator.NE:
                case Operator.CMP_NE:
                    condResult = Condition.NE;
                    break;
                case Operator.LT:
                case Operator.CMP_LT:
                    if (bSigned) {
                        condResult = Condition.LT_SIGNED;
                    } else {
                        condResult = Condition.LT_UNSIGNED;
                    }
                    break;
                case Operator.LE:
                case Operator.CMP_LE:
                    if (bSigned) {
                        condResult = Condition.LE_SIGNED;
                    } else {
                        condResult = Condition.LE_UNSIGNED;
                    }
                    break;
                case Operator.GT:
                case Operator.CMP_GT:
                    if (bSigned) {
                        condResult = Condition.GT_SIGNED;
                    } else {
                        condResult = Condition.GT_UNSIGNED;
                    }
                    break;
                case Operator.GE:
                case Operator.CMP_GE:
                    if (bSigned) {
                        condResult = Condition.GE_SIGNED;
                    } else {
                        condResult = Condition.GE_UNSIGNED;
                    }
                    break;
                default:
                    this.DebugAssert(false, "Illegal bool operator");
                    break;
            }
            return condResult;
        }

        internal void CodeCompareRegs(Register byReg1, Register byReg2, TypeClass tc)
        {
            // cmp reg1,reg2: 3A compares the low bytes for BOOL/ANY_BIT, and 3B the full registers
            // otherwise; e.g. EAX with ESI gives 3B C6.
            byte by = (byte)((byte)((byte)byReg1 << 3) | (byte)byReg2);

            if (tc == TypeClass.BOOL || tc == TypeClass.ANY_BIT) {
                Code((byte)0x3A, (byte)(0xC0 + by));		// cmp    al, byRegOperand
            } else {
                Code((byte)0x3B, (byte)(0xC0 + by));		// cmp    eax, byRegOperand
            }
        }

        internal void Code8BitOp(Operator op, TypeClass tc, Register byRegDest, Register byRegSource)
        {
            // and/or on byte registers. Codes 4–7 name AH, CH, DH and BH, so EDX with ESI combines
            // DL and DH.
            byte by = (byte)((byte)((byte)byRegDest << 3) | (byte)byRegSource);

            switch (op) {
                case Operator.AND:
                case Operator.AND_WITH_CARRY:
                    Code((byte)0x22, (byte)(0xC0 | by)); // and    al, byRegSource
                    break;

                case Operator.OR:
                case Operator.OR_WITH_CARRY:
                    Code((byte)0x0A, (byte)(0xC0 | by)); // or     al, byRegSource
                    break;
                default:
                    this.DebugAssert(false, "8 bit operator not defined");
                    break;
            }
        }

        //Jumps
        internal void CodeCaseLabel(Operator op, TypeClass tc, string stLabel)
        {
            // Jumps to stLabel when the selector compares true against a case value held in
            // registers. 32-bit selectors in EAX are compared with ESI directly. 64-bit selectors
            // in ECX:EAX are compared with EDI:ESI, building a boolean in DL that CodeJump(TRUE,
            // ..., EDX) tests.
            bool bSigned = m_Adapter.IsSigned(tc);
            if (m_Adapter.IsLType(tc) == false) {
                CodeCompareRegs(Register.EAX, Register.ESI, tc);
                CodeJump(TranslateCondition(op, bSigned), stLabel);
                return;
            }
            switch (op) {
                case Operator.EQ:
                case Operator.NE:
                case Operator.CMP_EQ:
                case Operator.CMP_NE:
                    {
                        Condition condOp = Condition.EQ;
                        if (op == Operator.NE || op == Operator.CMP_NE) {
                            condOp = Condition.NE;
                        }
                        // Equality: the low halves are compared into DL and the high halves into
                        // DH (setcc with register code 6). DL then becomes DL AND DH for EQ, or DL
                        // OR DH for NE.
                        CodeIntOp(op, TypeClass.DWORD, Register.ESI, Register.EAX);//eax=esi
                        CodeSetcc(condOp, Register.EDX);
                        CodeIntOp(op, TypeClass.DWORD, Register.EDI, Register.ECX);//edi=ecx
                        CodeSetcc(condOp, Register.ESI);
                        if (condOp == Condition.EQ) {
                            Code8BitOp(Operator.AND, TypeClass.DWORD, Register.EDX, Register.ESI);
                        } else {
                            Code8BitOp(Operator.OR, TypeClass.DWORD, Register.EDX, Register.ESI);
                        }
                        break;
                    }
                case Operator.GE:
                case Operator.GT:
                case Operator.LE:
                case Operator.LT:
                case Operator.CMP_LT:
                case Operator.CMP_GT:
                case Operator.CMP_LE:
                case Operator.CMP_GE: //compare upper bound and lower bound
                    {
                        // Ordering: the high halves ECX and EDI decide unless they are equal,
                        // compared signed for signed types. setcc stores that result in DL and
                        // leaves the flags, so jne skips the low comparison when the high halves
                        // differ. Otherwise EAX and ESI are compared unsigned, and the result
                        // overwrites DL.
                        TypeClass tidlUINT = TypeClass.DWORD;
                        if (bSigned)
                            tidlUINT = TypeClass.DINT;
                        Condition opLast = TranslateCondition(op, bSigned);
                        Condition condLower = TranslateCondition(op, false);
                        string myLabelL2 = m_Adapter.MakeUniqueLabel("__LCompare2End__");
                        CodeIntOp(op, tidlUINT, Register.ECX, Register.EDI);//ecx=edi
                        CodeSetcc(opLast, Register.EDX);
                        CodeJump(Condition.NE, myLabelL2);
                        CodeIntOp(op, TypeClass.DWORD, Register.EAX, Register.ESI);//eax=esi
                        CodeSetcc(condLower, Register.EDX);
                        DefineLabel(myLabelL2);
                        break;
                    }
                default:
                    this.DebugAssert(false, "Operator not defined");
                    break;
            }
            CodeJump(Condition.TRUE, stLabel, Register.EDX);
        }

        /// <summary>
        /// Same as the register overload, but the case value is a constant. 32-bit selectors use
        /// cmp eax,imm; 64-bit ones compare EAX with m_int0 and ECX with m_int1 and combine the
        /// results in DL.
        /// </summary>
        internal void CodeCaseLabel(Operator op, TypeClass tc, Int64Union union, string stLabel)
        {
            bool bSigned = m_Adapter.IsSigned(tc);
            if (m_Adapter.IsLType(tc) == false) {
                CodeConstOp(op, tc, Register.EAX, union.m_int0, OperatorFlags.None);
                CodeJump(TranslateCondition(op, bSigned), stLabel);
                return;
            }

            switch (op) {
                case Operator.EQ:
                case Operator.NE:
                case Operator.CMP_EQ:
                case Operator.CMP_NE:
                    {
                        Condition condOp = Condition.EQ;
                        if (op == Operator.NE || op == Operator.CMP_NE) {
                            condOp = Condition.NE;
                        }
                        CodeConstOp(op, TypeClass.DWORD, Register.EAX, union.m_int0, OperatorFlags.None);
                        CodeSetcc(condOp, Register.EDX);
                        CodeConstOp(op, TypeClass.DWORD, Register.ECX, union.m_int1, OperatorFlags.None);
                        CodeSetcc(condOp, Register.ESI);
                        if (condOp == Condition.EQ) {
                            Code8BitOp(Operator.AND, TypeClass.DWORD, Register.EDX, Register.ESI);
                        } else {
                            Code8BitOp(Operator.OR, TypeClass.DWORD, Register.EDX, Register.ESI);
                        }
                        break;
                    }
                case Operator.GE:
                case Operator.GT:
                case Operator.LE:
                case Operator.LT:
                case Operator.CMP_LT:
                case Operator.CMP_GT:
                case Operator.CMP_LE:
                case Operator.CMP_GE: //compare upper bound and lower bound
                    {
                        TypeClass tidUINT = TypeClass.DWORD;
                        if (bSigned)
                            tidUINT = TypeClass.DINT;
                        Condition opLast = TranslateCondition(op, bSigned);
                        Condition condLower = TranslateCondition(op, false);
                        string myLabelL2 = m_Adapter.MakeUniqueLabel("__LCaseCompareEnd__");
                        // High dwords first: ECX is compared with m_int1, signed for signed types,
                        // and only when they are equal are the low dwords compared unsigned. For
                        // example, selector 0x1_00000000 against case value 5 with GT is decided
                        // TRUE by high 1 > 0 alone.
                        CodeConstOp(op, tidUINT, Register.ECX, union.m_int1, OperatorFlags.None);
                        CodeSetcc(opLast, Register.EDX);
                        CodeJump(Condition.NE, myLabelL2);
                        CodeConstOp(op, TypeClass.DWORD, Register.EAX, union.m_int0, OperatorFlags.None);
                        CodeSetcc(condLower, Register.EDX);
                        DefineLabel(myLabelL2);
                        break;
                    }
                default:
                    this.DebugAssert(false, "Operator not defined");
                    break;
            }
            CodeJump(Condition.TRUE, stLabel, Register.EDX);
        }

        /// <summary>
        /// Conditions other than TRUE/FALSE ignore the register, which defaults to EAX here.
        /// </summary>
        public void CodeJump(Condition condition, string stLabel)
        {
            this.CodeJump(condition, stLabel, Register.EAX);
        }

        /// <summary>
        /// Emits a jump with a zero 32-bit displacement, then records the use of stLabel. VOID is
        /// jmp rel32 (E9); TRUE/FALSE test bit 0 of RegCond's low byte and use jnz/jz rel32; the
        /// remaining conditions use 0F 80|cond rel32.
        /// </summary>
        public void CodeJump(Condition condition, string stLabel, Register RegCond)
        {
            switch (condition) {
                case Condition.VOID:
                    this.Code(0xE9, 0u);
                    break;
                case Condition.FALSE:
                case Condition.TRUE:
                    // test al,1 (A8 01) is the short form for EAX; other registers use F6 /0 with
                    // an 8-bit mask, e.g. EDX gives test dl,1.
                    if ((byte)RegCond == 0) {
                        this.Code((byte)0xA8, (byte)0x01); // test al, 1
                    } else {
                        this.Code((byte)0xF6, (byte)(0xC0 | (byte)RegCond), (byte)0x01); // test RegCond, 1
                    }
                    if (condition == Condition.TRUE) {
                        this.Code(0x0F, 0x85, 0);
                    } else {
                        this.Code(0x0F, 0x84, 0);
                    }
                    break;
                case Condition.LT_UNSIGNED:
                case Condition.GE_UNSIGNED:
                case Condition.EQ:
                case Condition.NE:
                case Condition.LE_UNSIGNED:
                case Condition.GT_UNSIGNED:
                case Condition.LT_SIGNED:
                case Condition.GE_SIGNED:
                case Condition.LE_SIGNED:
                case Condition.GT_SIGNED:
                    Code(0x0F, (byte)(0x80 | (byte)condition), 0);
                    break;
                default:
                    this.DebugAssert(false, "Unknown condition");
                    break;
            }
            UseLabel(stLabel);
        }

        ////PopFPUEntry
        public void PopFPUEntry()
        {
            // Discards the x87 top without storing it: ffree marks st(0) empty, fincstp moves the
            // stack top, and the depth count is lowered. With the FPU disabled, nothing happens.
            if (FPU) {
                Code((byte)0xDD, (byte)0xC0); // ffree   st(0)
                Code((byte)0xD9, (byte)0xF7); // fincstp
                DecrementFPUEntries(1);
            }
        }
    }
}
