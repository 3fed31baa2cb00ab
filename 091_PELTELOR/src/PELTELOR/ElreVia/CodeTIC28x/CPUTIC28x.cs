/*
 * Emits C28x machine instructions for one POU at a time into a CompiledCode object, choosing the
 * register, addressing mode and encoding for each operation the code generator asks for. A run
 * goes StartGeneration, GeneratePOUProlog, the body calls, GeneratePOUEpilog and EndGeneration,
 * which checks that every register was freed and that the tracked stack is back to zero. Every
 * instruction passes through the small Code and AppendInstruction helpers, which pack bytes into
 * 16- or 32-bit words. Shared state follows the instruction stream: a constant cache in each
 * Register, the position of the global data pointer in _globInfo, and word counts of stack pushes.
 * Register caches are dropped at labels, jumps and calls, and the data pointer position at labels
 * and calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeTIC28x
{
    /// <summary>
    /// Holds one Register object per managed machine register and, when the target has one, an FPU
    /// register manager. StartGeneration resets all per-POU state, so one instance can generate
    /// several POUs in turn.
    /// </summary>
    public class CPUTIC28x
    {
        /// <summary>
        /// Supplies type queries, unique labels and error reporting; most calls cast it to
        /// ICodeAdapter first.
        /// </summary>
        private ICodeAdapter2 _adapter;
		private ICodeAdapter2 Adapter
		{
			get { return _adapter; }
		}

        /// <summary>
        /// Supplies the FPU flag, the version flags and the start addresses of memory areas.
        /// </summary>
        private CodeTI _codegen;
        /// <summary>
        /// Instruction list of the POU being generated; StartGeneration replaces it and
        /// EndGeneration hands it to the compiled POU.
        /// </summary>
        private CompiledCode _code;

        /// <summary>
        /// Read only by the prolog, to look up the debug handler signature.
        /// </summary>
        private IScope _scope;
        /// <summary>
        /// When set, AppendComment inserts comment entries; the flag is also passed to
        /// CompiledCode.Generate.
        /// </summary>
        bool _bKeepCodeList;
        /// <summary>
        /// Selects DP page addressing of globals (PrepareDPRegister) or pointer addressing through
        /// XAR4 (GetGlobalDataPointer with an area). Each path asserts that the other mode is off,
        /// and relocated constants are rejected in DP mode.
        /// </summary>
        private bool _bDPRegisterAddressing;
        public static ushort s_usNOP = 0x7700;

        /// <summary>
        /// Creates one Register per machine register and adds the eleven general ones (ACC, XAR0 to
        /// XAR7, P, XT) to _regList, which StartGeneration, CheckRegister and InvalidateConstants
        /// walk. SP and DP are created but kept out of that list, so they are never reset,
        /// leak-checked or cache-cleared. Eight FPU registers, numbered 0 to 7, are registered only
        /// when the code generator reports an FPU; otherwise _fpuRegMan stays null.
        /// </summary>
        public CPUTIC28x(ICodeAdapter2 adapter, CodeTI codegen, bool bDPRegisterAddressing)
        {
            _adapter = adapter;
            _codegen = codegen;
            _bDPRegisterAddressing = bDPRegisterAddressing;

            R_ACC = new Register(this, RegisterLoc.ACC);
            _regList.Add(R_ACC);
            R_XAR0_OFFSET = new Register(this, RegisterLoc.XAR0);
            _regList.Add(R_XAR0_OFFSET);
            R_XAR1_BREAKPOINT = new Register(this, RegisterLoc.XAR1);
            _regList.Add(R_XAR1_BREAKPOINT);
            R_XAR2_FRAME = new Register(this, RegisterLoc.XAR2);
            _regList.Add(R_XAR2_FRAME);
            R_XAR3_INST = new Register(this, RegisterLoc.XAR3);
            _regList.Add(R_XAR3_INST);
            R_XAR4_GLOBAL = new Register(this, RegisterLoc.XAR4);
            _regList.Add(R_XAR4_GLOBAL);
            R_XAR5_TEMP = new Register(this, RegisterLoc.XAR5);
            _regList.Add(R_XAR5_TEMP);
            R_XAR6_DATA = new Register(this, RegisterLoc.XAR6);
            _regList.Add(R_XAR6_DATA);
            R_XAR7_TEMP = new Register(this, RegisterLoc.XAR7);
            _regList.Add(R_XAR7_TEMP);
            R_P_ACCU2 = new Register(this, RegisterLoc.P);
            _regList.Add(R_P_ACCU2);
            R_XT = new Register(this, RegisterLoc.XT);
            _regList.Add(R_XT);

            R_SP = new Register(this, RegisterLoc.SP);
            R_DP = new Register(this, RegisterLoc.DP);

            if (codegen.FPU)
            {
                _fpuRegMan = new FPURegisterManager(this);

                _fpuRegMan.AddRegister(new FPURegister(0));
                _fpuRegMan.AddRegister(new FPURegister(1));
                _fpuRegMan.AddRegister(new FPURegister(2));
                _fpuRegMan.AddRegister(new FPURegister(3));

                _fpuRegMan.AddRegister(new FPURegister(4));
                _fpuRegMan.AddRegister(new FPURegister(5));
                _fpuRegMan.AddRegister(new FPURegister(6));
                _fpuRegMan.AddRegister(new FPURegister(7));
            }
        }

        /// <summary>
        /// Starts code generation. All compiled code from earlier calls is discarded.
        /// </summary>
        public void StartGeneration(bool bKeepCodeList, IScope scope)
        {
            // Must run before any Code method, because _code is only created at the end of it. It
            // resets every listed register and the FPU manager, the data pointer position, the
            // instance pointer flag and all three stack counters, so nothing carries over from the
            // previous POU.
            _bKeepCodeList = bKeepCodeList;
            _scope = scope;
            foreach (Register reg in _regList)
            {
                reg.Reset();
            }
            if (FPU)
                _fpuRegMan.Reset();
            _globInfo.Invalidate();
            _bInstancePointerUsed = false;
            _nStack = 0;
            _nCodegenStack = 0;
            _nMaxCodegenStack = 0;

            _code = new CompiledCode(_codegen, _adapter);
        }


        /// <summary>
        /// Ends code generation. The compiled code will be transferred to the cpou-object.
        /// </summary>
        /// <param name="cpou">The object to get the compiled code.</param>
        public void EndGeneration(ICompiledPOU5 cpou)
        {
            // Both counters must be back to zero, so every push recorded in the prolog, body and
            // epilog needs a matching pop or stack clear. The peak codegen stack is counted in
            // 16-bit words and doubled into bytes: a peak of 6 words gives 12.
            Assert(_nStack == 0, "Stack corrupted");
            Assert(_nCodegenStack == 0, "Stack corrupted");
            cpou.CodeGeneratorStackSize = _nMaxCodegenStack * 2;
            // Reports any listed register whose Use was not matched by a Free; FPU registers are
            // checked separately through the manager's CheckState.
            CheckRegister();
            if (FPU)
                _fpuRegMan.CheckState();
            _code.Generate(cpou, _bKeepCodeList);
            cpou.CompiledCode = _code;
        }

        public void CheckRegister()
        {
            foreach (Register reg in _regList)
            {
                Assert(reg.Usage == 0, "Register not freed");
            }
        }

        /// <summary>
        /// Counts words, not bytes: the local space from CodeAllocateStack plus every recorded push
        /// that has not been popped.
        /// </summary>
        public int GetStackUsage()
        {
            return _nStack;
        }

        /// <summary>
        /// Generates prolog code.
        /// </summary>
        /// <param name="bSystemEntry">system code generation</param>
        /// <param name="nStackSize">local variable size in bytes</param>
        /// <param name="cpou"></param>
        public void GeneratePOUProlog(bool bSystemEntry, int nStackSize, ICompiledPOU cpou)
        {
            /* RPC */
            CodePushRPC();
            /* push stack pointer and adjust for local stack end */
            CodePush(R_XAR2_FRAME, true);
            // The RPC and the caller's XAR2 have just been pushed. XAR2 now takes the current
            // stack pointer before the locals are allocated, and GetFramePointer addresses locals
            // relative to it.
            CodeMoveSPTo(R_XAR2_FRAME);
            CodeAllocateStack(nStackSize);
            // Empty placeholder for the register saves. Which registers need saving is only known
            // once the body has set their EverUsed flags, so GeneratePOUEpilog fills this entry
            // afterwards and the pushes still run here, at entry.
            _miProlog = new MultipleInstruction();
            _code.AppendEntry(_miProlog);
            // System entries switch sign extension mode on at the start; CodeCall does the same
            // after every system call.
            if (bSystemEntry == true)
                SetSignExtensionMode(true);
            // For every system entry except the relocation routine, XAR1 is loaded from the data
            // location of the single SysCpuDebugHandler signature. Finding no such signature or
            // several is reported as an internal error.
            if (bSystemEntry == true && cpou.Name != "__RELOCATE__CODE")
            {
                ISignature[] sigBrk = _scope.FindSignature("SysCpuDebugHandler");
                if (sigBrk != null && sigBrk.Length == 1)
                {
                    if (_bDPRegisterAddressing == true)
                    {
                        // In DP mode the absolute word address is formed here from the area start
                        // plus the byte offset halved: an area start of 0x8000 and an offset of 20
                        // bytes give 0x800A. Pointer mode instead emits a relocated constant
                        // tagged with the area.
                        uint ui = (uint)_codegen.GetAreaStartAddress(sigBrk[0].FPDataLocation.Area);
                        ui += (uint)(sigBrk[0].FPDataLocation.Offset / 2);
                        CodeLoadConstant(R_XAR1_BREAKPOINT, ui);
                    }
                    else
                    {
                        CodeLoadConstant(R_XAR1_BREAKPOINT, (uint)(sigBrk[0].FPDataLocation.Offset / 2),
                            true, (int)sigBrk[0].FPDataLocation.Area);
                    }
                    // Until this point XAR1 holds the address of the handler's data location; this
                    // load replaces it with the value stored there.
                    CodeLoadAux(R_XAR1_BREAKPOINT, 0, R_XAR1_BREAKPOINT);
                }
                else
                {
                    Assert(false, "No debug handler");
                }
            }
        }

        /// <summary>
        /// Generates epilog code.
        /// </summary>
        /// <param name="bSystemExit">system code generation</param>
        /// <param name="nStackSize">local variable size in bytes</param>
        public void GeneratePOUEpilog(bool bSystemExit, int nStackSize)
        {
            // Each push below is built without being appended and is wrapped into _miProlog, so it
            // runs at entry although it is decided here. CodePush still records two words per
            // push, and the matching pops further down remove them. XAR3 is saved when it was used
            // directly or handed out through the InstancePointer property.
            if (_bInstancePointerUsed == true || R_XAR3_INST.EverUsed==true)
            {
                _miProlog.Add(new Instruction16(CodePush(R_XAR3_INST, false)));
            }
            // XAR1 is saved for system code, matching the prolog's load of the debug handler
            // pointer into it on system entry.
            if (bSystemExit == true)
            {
                _miProlog.Add(new Instruction16(CodePush(R_XAR1_BREAKPOINT, false)));
            }
            if (R_XAR5_TEMP.EverUsed == true)
            {
                _miProlog.Add(new Instruction16(CodePush(R_XAR5_TEMP, false)));
            }
            if (R_XAR6_DATA.EverUsed == true)
            {
                _miProlog.Add(new Instruction16(CodePush(R_XAR6_DATA, false)));
            }
            if (R_XAR7_TEMP.EverUsed == true)
            {
                _miProlog.Add(new Instruction16(CodePush(R_XAR7_TEMP, false)));
            }
            if (FPU)
            {
                // FPU registers used anywhere in the POU are saved too. MakePush records nothing
                // itself, so two words are recorded here for each saved register.
                for (int i = 0; i < _fpuRegMan.GetRegisterList().Count; i++)
                {
                    FPURegister fpuRegister = _fpuRegMan.GetRegisterList()[i];
                    if (fpuRegister.EverUsed == true)
                    {
                        _miProlog.Add(MakePush(fpuRegister));
                        RecordCodegenStack(2);
                    }
                }
            }

            // by the way pop in the other order
            if (FPU)
            {
                // The pops mirror the push order exactly, FPU 7 down to 0, then XAR7, XAR6, XAR5,
                // XAR1 and XAR3, so each register gets back its own saved value.
                for (int i=_fpuRegMan.GetRegisterList().Count-1; i>=0; i--)
                {
                    FPURegister fpuRegister = _fpuRegMan.GetRegisterList()[i];
                    if (fpuRegister.EverUsed == true)
                    {
                        CodePop(fpuRegister);
                    }
                }
            }
            if (R_XAR7_TEMP.EverUsed == true)
            {
                CodePop(R_XAR7_TEMP);
            }
            if (R_XAR6_DATA.EverUsed == true)
            {
                CodePop(R_XAR6_DATA);
            }
            if (R_XAR5_TEMP.EverUsed == true)
            {
                CodePop(R_XAR5_TEMP);
            }
            if (bSystemExit == true)
            {
                CodePop(R_XAR1_BREAKPOINT);
            }
            if (_bInstancePointerUsed == true || R_XAR3_INST.EverUsed==true)
            {
                CodePop(R_XAR3_INST);
            }
            // Local space is released without touching the codegen counter, matching
            // CodeAllocateStack, which only added to _nStack. XAR2 and RPC are then restored in
            // reverse order of their prolog pushes, before the closing instruction.
            CodeClearStack(nStackSize, false);
            CodePop(R_XAR2_FRAME);
            CodePopRPC();
            Code(0x00, 0x06);
        }

        /// <summary>
        /// Prepares the DP register for accessing a global variable.
        /// </summary>
        /// <param name="nFixAddress">The address of the global variable.</param>
        /// <returns>The remainder of the address.</returns>
        public byte PrepareDPRegister(int nFixAddress)
        {
            // Splits a word address into a 64-word page and a 6-bit offset, and emits a DP load
            // only when the page differs from the one recorded in _globInfo. For example, address
            // 0x1234 gives offset 0x34 and page 0x48; with no page recorded, page 0x48 is below
            // 1024, so the 16-bit form 0xB848 is emitted.
            Assert(_bDPRegisterAddressing, "Invalid global data access");
            // The address must fit in 22 bits, so the page always fits the 16-bit immediate of the
            // 32-bit form below.
            Assert(nFixAddress >= 0 && nFixAddress < (4 * 1024 * 1024 - 1), "Invalid address");

            byte byAdd = (byte)(nFixAddress & 0x3f);
            uint uiPage = (uint)((uint)nFixAddress >> 6);
            // A non-negative current area means a page is recorded; it is recovered by shifting
            // the stored address.
            if (_globInfo.CurrentArea >= 0)
            {
                uint uiCurrentPage = (uint)((uint)_globInfo.CurrentAddress >> 6);
                if (uiCurrentPage == uiPage)
                {
                    return byAdd;
                }
                else if ((uiCurrentPage >> 10) == (uiPage >> 10))
                {
                    // Within the same block of 1024 pages only the low ten page bits are loaded,
                    // using the 0xF800 form; going from page 0x48 to page 0x90 emits 0xF890.
                    Code16((ushort)(0xf800 | (uiPage & 0x3ff)));
                    _globInfo.SetCurrent(0, nFixAddress);
                    return byAdd;
                }
            }
            // With no usable page, pages below 1024 take the 16-bit form and larger ones the
            // 32-bit form carrying the full page number.
            if ((uiPage >> 10) == 0)
            {
                Code16((ushort)(0xb800 | (uiPage & 0x3ff)));
            }
            else
            {
                Code(0x76, 0x1f, (ushort)uiPage);
            }
            // Records area 0 with the full address; later calls compare only its page part.
            _globInfo.SetCurrent(0, nFixAddress);
            return byAdd;
        }

        /// <summary>
        /// Gets the global data pointer for accessing a global variable.
        /// </summary>
        /// <param name="nFixAddress">The address of the global variable.</param>
        /// <returns>The register that has to be used for addressing.</returns>
        public Register GetGlobalDataPointer(int nFixAddress)
        {
            // Loads the full address into XAR4 as a plain constant. If XAR4's constant cache
            // already holds that value, CodeLoadConstant emits nothing.
            CodeLoadConstant(R_XAR4_GLOBAL, (uint)nFixAddress);
            return R_XAR4_GLOBAL;
        }

        /// <summary>
        /// Gets the global data pointer and the correct offset for accessing a global variable.
        /// </summary>
        /// <param name="tc">The type of the variable.</param>
        /// <param name="nWordAddress">The base address of the variable (in words).</param>
        /// <param name="iArea">The memory area number.</param>
        /// <param name="usWordOffset">(Out) The word offset that has to be used
        /// with the returned register.</param>
        /// <returns>The register that has to be used for addressing.</returns>
        public Register GetGlobalDataPointer(TypeClass tc, int nWordAddress, int iArea,
            out ushort usWordOffset)
        {
            // Reuses XAR4 when it already points into the same area, either by returning a word
            // offset or by stepping it with a 7-bit increment, and reloads it with a relocated
            // constant otherwise. With XAR4 at word 100: 104 returns offset 4 with no code, 95
            // steps back by 5, 150 steps forward by 50, and 1100 returns offset 1000, which
            // CodeLocation later loads into XAR0. L types skip all of this.
            Assert(_bDPRegisterAddressing == false, "Invalid global data access");
            Assert(iArea >= 0, "Invalid memory area");
            // The steps below move XAR4 without updating its constant cache, so the cached value
            // is dropped up front; this register's position is tracked in _globInfo instead.
            R_XAR4_GLOBAL.InvalidateConstant();
            usWordOffset = 0;
            if (_globInfo.CurrentArea == iArea && IsLType(tc) == false)
            {
                int iDiff = nWordAddress - _globInfo.CurrentAddress;
                if (iDiff == 0)
                {
                    return R_XAR4_GLOBAL;
                }
                else if (iDiff < 0 && FitsIn7BitsUnsigned((uint)Math.Abs(iDiff)))
                {
                    Code((byte)(0xd8 + R_XAR4_GLOBAL.Number), (byte)(0x80 + (byte)Math.Abs(iDiff)));
                    _globInfo.SetCurrent(iArea, nWordAddress);
                    return R_XAR4_GLOBAL;
                }
                else if (iDiff > 0 && FitsIn7BitsUnsigned((uint)iDiff))
                {
                    // Offsets up to 7 fit directly into the one-byte addressing form built by
                    // CodeLocation, so no step is needed and the recorded position stays
                    // unchanged.
                    if (iDiff <= 7)
                    {
                        usWordOffset = (ushort)iDiff;
                        return R_XAR4_GLOBAL;
                    }
                    else
                    {
                        Code((byte)(0xd8 + R_XAR4_GLOBAL.Number), (byte)iDiff);
                        _globInfo.SetCurrent(iArea, nWordAddress);
                        return R_XAR4_GLOBAL;
                    }
                }
                else if (FitsIn16BitsUnsigned((uint)iDiff))
                {
                    // Forward distances up to 0xFFFF are returned as an offset. A backward
                    // distance too large for 7 bits, such as -200 (0xFFFFFF38 as uint), fails this
                    // test and falls through to a full reload.
                    usWordOffset = (ushort)iDiff;
                    return R_XAR4_GLOBAL;
                }
            }
            // A full reload is tagged with the area for relocation and becomes the new reference
            // position.
            CodeLoadConstant(R_XAR4_GLOBAL, (uint)nWordAddress, true, iArea);
            _globInfo.SetCurrent(iArea, nWordAddress);
            return R_XAR4_GLOBAL;
        }

        /// <summary>
        /// Gets the stack frame pointer and the correct offset for accessing a local variable.
        /// </summary>
        /// <param name="tc">The type of the variable.</param>
        /// <param name="nWordOffset">The offset of the variable (in words) relative to the base address.</param>
        /// <param name="usWordOffset">(Out) The word offset that has to be used
        /// with the returned register.</param>
        /// <returns>The register that has to be used for addressing.</returns>
        public Register GetFramePointer(TypeClass tc, int nWordOffset, out ushort usWordOffset)
        {
            // Non-negative offsets of non-L types are returned as an offset on XAR2. Negative
            // offsets and L types instead get XAR0 set to XAR2 plus the offset, with a returned
            // offset of zero. An offset of -3 copies XAR2 to XAR0 and steps it back with the byte
            // 0x83 (0x80 flag plus 3); an L type at 200 is too large for 7 bits and uses the
            // 32-bit add form with 200.
            usWordOffset = 0;
            R_XAR2_FRAME.InvalidateConstant();
            // The offset must fit a signed 16-bit value; a negative int cast to uint keeps its
            // sign bits, so -5 (0xFFFFFFFB) passes and 40000 does not. On failure an error is
            // added and XAR2 is still returned.
            if (FitsIn16BitsSigned((uint)nWordOffset) == false)
            {
                AddErrorMessage(CodeTI.I18N("StackSizeExceeded"));
                return R_XAR2_FRAME;
            }
            if (nWordOffset == 0)
            {
                return R_XAR2_FRAME;
            }
            if (nWordOffset < 0 || IsLType(tc))
            {
                CodeMove(R_XAR2_FRAME, R_XAR0_OFFSET);
                if (nWordOffset > 0 && FitsIn7BitsUnsigned((uint)nWordOffset))
                {
                    Code((byte)(0xd8 + R_XAR0_OFFSET.Number), (byte)nWordOffset);
                }
                else if (nWordOffset < 0 && FitsIn7BitsUnsigned((uint)Math.Abs(nWordOffset)))
                {
                    Code((byte)(0xd8 + R_XAR0_OFFSET.Number), (byte)(0x80 + (byte)Math.Abs(nWordOffset)));
                }
                else
                {
                    Code((byte)0x8, (byte)R_XAR0_OFFSET.loc, (ushort)(short)nWordOffset);
                }
                return R_XAR0_OFFSET;
            }
            else
            {
                usWordOffset = (ushort)nWordOffset;
                return R_XAR2_FRAME;
            }
        }

        /// <summary>
        /// Gets the instance pointer and the correct offset for accessing a FB variable.
        /// </summary>
        /// <param name="tc">The type of the variable.</param>
        /// <param name="nWordOffset">The offset of the variable (in words) relative to the instance pointer.</param>
        /// <param name="usWordOffset">(Out) The word offset that has to be used
        /// with the returned register.</param>
        /// <returns>The register that has to be used for addressing.</returns>
        public Register GetInstancePointer(TypeClass tc, int nWordOffset, out ushort usWordOffset)
        {
            // Follows the same scheme as GetFramePointer but is based on XAR3 and allows only
            // non-negative offsets. Non-L types get the offset returned; L types get XAR0 set to
            // XAR3 plus the offset.
            Assert(nWordOffset >= 0, "Negative instance pointer offset");
            usWordOffset = 0;
            R_XAR2_FRAME.InvalidateConstant();
            if (FitsIn16BitsSigned((uint)nWordOffset) == false)
            {
                AddErrorMessage(CodeTI.I18N("POUTooBig"));
                return R_XAR3_INST;
            }
            if (nWordOffset == 0)
            {
                return R_XAR3_INST;
            }
            if (IsLType(tc))
            {
                CodeMove(R_XAR3_INST, R_XAR0_OFFSET);
                if (FitsIn7BitsUnsigned((uint)nWordOffset))
                {
                    Code((byte)(0xd8 + R_XAR0_OFFSET.Number), (byte)nWordOffset);
                }
                else
                {
                    Code((byte)0x8, (byte)R_XAR0_OFFSET.loc, (ushort)(short)nWordOffset);
                }
                return R_XAR0_OFFSET;
            }
            else
            {
                usWordOffset = (ushort)nWordOffset;
                return R_XAR3_INST;
            }
        }

        /// <summary>
        /// SP is the only base for which CodeLocation uses its stack-relative form, with offsets up
        /// to 63.
        /// </summary>
        public Register StackPointer
        {
            get
            {
                return R_SP;
            }
        }

        /// <summary>
        /// Gets the stack pointer and the correct offset for accessing a variable that is stored on the stack.
        /// </summary>
        /// <param name="tc">The type of the variable.</param>
        /// <param name="nWordOffset">The offset of the variable (in words) relative
        /// to the last element on the stack (stackpointer - 1).</param>
        /// <param name="usWordOffset">(Out) The word offset that has to be used
        /// with the returned register.</param>
        /// <returns>The register that has to be used for addressing.</returns>
        public Register GetStackPointer(TypeClass tc, int nWordOffset, out ushort usWordOffset)
        {
            // Small negative offsets (-1 to -63) of non-L types address straight off SP: the
            // magnitude becomes the offset, which CodeLocation encodes as 0x40 plus the offset, so
            // -2 gives 0x42. Every other case copies SP into XAR0, steps it by the offset and
            // returns XAR0 with an offset of zero.
            usWordOffset = 0;
            if (FitsIn16BitsSigned((uint)nWordOffset) == false)
            {
                AddErrorMessage(CodeTI.I18N("StackSizeExceeded"));
                return R_SP;
            }
            if (nWordOffset == 0)
            {
                return R_SP;
            }
            if (nWordOffset < 0 && FitsIn6BitsUnsigned((uint)Math.Abs(nWordOffset))&& IsLType(tc)==false)
            {
                usWordOffset = (ushort)Math.Abs(nWordOffset);
                return R_SP;
            }
            else
            {
                // Uses the same first byte that CodeMoveSPTo uses for XAR0. XAR0's cache is
                // dropped afterwards because it now holds a runtime address.
                Code((byte)0x58, (byte)R_SP.loc);
                if (nWordOffset > 0 && FitsIn7BitsUnsigned((uint)nWordOffset))
                {
                    Code((byte)(0xd8 + R_XAR0_OFFSET.Number), (byte)nWordOffset);
                }
                else if (nWordOffset < 0 && FitsIn7BitsUnsigned((uint)Math.Abs(nWordOffset)))
                {
                    Code((byte)(0xd8 + R_XAR0_OFFSET.Number), (byte)(0x80 + (byte)Math.Abs(nWordOffset)));
                }
                else
                {
                    Code((byte)0x8, (byte)R_XAR0_OFFSET.loc, (ushort)(short)nWordOffset);
                }
                R_XAR0_OFFSET.InvalidateConstant();
                return R_XAR0_OFFSET;
            }
        }


        /// <summary>
        /// Generates code that loads an AUX-register.
        /// </summary>
        /// <param name="RegBase">The base address to use.</param>
        /// <param name="usWordOffset">A constant offset.</param>
        /// <param name="RegDest">The AUX-Register that has to be loaded.</param>
        public void CodeLoadAux(Register RegBase, ushort usWordOffset, Register RegDest)
        {
            // Emits one 16-bit instruction from a first byte chosen per destination register and
            // the addressing byte from CodeLocation. CodeLocation runs before the instruction is
            // appended because, for offsets above 7, it first emits a load of XAR0, which the
            // instruction then relies on.
            Assert(RegDest.loc != RegisterLoc.ACC && RegDest.loc != RegisterLoc.SP, "Invalid destination register");
            Assert(RegBase.loc != RegisterLoc.ACC && RegBase.loc != RegisterLoc.P && RegBase.loc != RegisterLoc.XT,
                "Invalid base register");

            byte by1 = 0;
            switch (RegDest.loc)
            {
                case RegisterLoc.XT: by1 = (byte)0x87; break;
                case RegisterLoc.P: by1 = (byte)0xa3; break;
                case RegisterLoc.XAR0: by1 = (byte)0x8e; break;
                case RegisterLoc.XAR1: by1 = (byte)0x8b; break;
                case RegisterLoc.XAR2: by1 = (byte)0x86; break;
                case RegisterLoc.XAR3: by1 = (byte)0x82; break;
                case RegisterLoc.XAR4: by1 = (byte)0x8a; break;
                case RegisterLoc.XAR5: by1 = (byte)0x83; break;
                case RegisterLoc.XAR6: by1 = (byte)0xc4; break;
                case RegisterLoc.XAR7: by1 = (byte)0xc5; break;
                default: Assert(false, "Invalid register"); break;
            }
            byte byLoc = CodeLocation(RegBase, usWordOffset);
            Code(by1, byLoc);
            // The register now holds a value read from memory, so its constant cache is cleared.
            RegDest.InvalidateConstant();
        }

        /// <summary>
        /// Generates code that stores an AUX-register.
        /// </summary>
        /// <param name="RegBase">The base address to use.</param>
        /// <param name="usWordOffset">A constant offset.</param>
        /// <param name="RegSource">The AUX-Register that has to be stored.</param>
        public void CodeStoreAux(Register RegBase, ushort usWordOffset, Register RegSource)
        {
            // Mirror of CodeLoadAux with the store opcodes. Each first byte matches the one
            // CodeMove uses when copying from the same register, and the source keeps its value,
            // so no cache is cleared.
            Assert(RegSource.loc != RegisterLoc.ACC && RegSource.loc != RegisterLoc.SP, "Invalid destination register");
            Assert(RegBase.loc != RegisterLoc.ACC && RegBase.loc != RegisterLoc.P && RegBase.loc != RegisterLoc.XT,
                "Invalid base register");

            byte by1 = 0;
            switch (RegSource.loc)
            {
                case RegisterLoc.XT: by1 = (byte)0xab; break;
                case RegisterLoc.P: by1 = (byte)0xa9; break;
                case RegisterLoc.XAR0: by1 = (byte)0x3a; break;
                case RegisterLoc.XAR1: by1 = (byte)0xb2; break;
                case RegisterLoc.XAR2: by1 = (byte)0xaa; break;
                case RegisterLoc.XAR3: by1 = (byte)0xa2; break;
                case RegisterLoc.XAR4: by1 = (byte)0xa8; break;
                case RegisterLoc.XAR5: by1 = (byte)0xa0; break;
                case RegisterLoc.XAR6: by1 = (byte)0xc2; break;
                case RegisterLoc.XAR7: by1 = (byte)0xc3; break;
                default: Assert(false, "Invalid register"); break;
            }
            byte byLoc = CodeLocation(RegBase, usWordOffset);
            Code(by1, byLoc);
        }

        /// <summary>
        /// Generates code that loads the ACC.
        /// </summary>
        /// <param name="tc">The type of the value.</param>
        /// <param name="RegBase">The base address to use.</param>
        /// <param name="usWordOffset">A constant offset.</param>
        public void CodeLoadAcc(TypeClass tc, Register RegBase, ushort usWordOffset)
        {
            // The encoding follows GetTypeSize: 2-byte values use different opcodes for signed and
            // unsigned types, and 4-byte values use one load. Any other size, including the 8-byte
            // L types, is reported as an internal error. BOOL counts as 2 bytes here.
            Assert(RegBase.loc != RegisterLoc.ACC && RegBase.loc != RegisterLoc.P && RegBase.loc != RegisterLoc.XT,
                "Invalid base register");
            R_ACC.InvalidateConstant();

            byte byLoc = CodeLocation(RegBase, usWordOffset);
            bool bSigned = IsSigned(tc);
            int iSize = GetTypeSize(tc);
            switch (iSize)
            {
                case 2:
                {
                    if (bSigned)
                    {
                        Code(0x85, byLoc);
                    }
                    else
                    {
                        Code(0x0e, byLoc);
                    }
                    break;
                }
                case 4:
                {
                    Code(0x06, byLoc);
                    break;
                }
                default:
                {
                    Assert(false, "Invalid type size");
                    break;
                }
            }
        }

        /// <summary>
        /// Generates code that stores the ACC.
        /// </summary>
        /// <param name="tc">The type of the value.</param>
        /// <param name="RegBase">The base address to use.</param>
        /// <param name="usWordOffset">A constant offset.</param>
        public void CodeStoreAcc(TypeClass tc, Register RegBase, ushort usWordOffset)
        {
            // Emits a 2-byte or a 4-byte store depending on GetTypeSize. ACC keeps its value, so
            // its constant cache stays valid.
            Assert(RegBase.loc != RegisterLoc.ACC && RegBase.loc != RegisterLoc.P && RegBase.loc != RegisterLoc.XT,
                "Invalid base register");
            byte byLoc = CodeLocation(RegBase, usWordOffset);

            int iSize = GetTypeSize(tc);
            switch (iSize)
            {
                case 2:
                {
                    Code(0x96, byLoc);
                    break;
                }
                case 4:
                {
                    Code(0x1e, byLoc);
                    break;
                }
                default:
                {
                    Assert(false, "Invalid type size");
                    break;
                }
            }
        }

        /// <summary>
        /// Generates code that stores the FPU
        /// </summary>
        /// <param name="tc">The type of the value.</param>
        /// <param name="RegBase">The base address to use.</param>
        /// <param name="usWordOffset">A constant offset.</param>
        /// <param name="RegSource">The FPU-Register that has to be stored.</param>
        public void CodeStoreFPU(TypeClass tc, Register RegBase, ushort usWordOffset, FPURegister RegSource)
        {
            // A 32-bit instruction with the FPU register number in the third byte and the
            // CodeLocation byte last. UseFPU fails unless an FPU is present and the type is REAL.
            // It is marked as an FPU instruction with no delay slots.
            Assert(RegBase.loc != RegisterLoc.ACC && RegBase.loc != RegisterLoc.P && RegBase.loc != RegisterLoc.XT,
                "Invalid base register");
            Assert(UseFPU(tc), "Invalid FPU type");
            byte byLoc = CodeLocation(RegBase, usWordOffset);
            Instruction32 instrU = Code(0xe2, 0x03, (byte)RegSource.Num, byLoc);
            instrU.bFPUInstruction = true;
            instrU.DelaySlots = 0;
        }

        /// <summary>
        /// Generates code that loads the FPU
        /// </summary>
        /// <param name="tc">The type of the value.</param>
        /// <param name="RegBase">The base address to use.</param>
        /// <param name="usWordOffset">A constant offset.</param>
        /// <param name="RegDest">The FPU-Register that has to be stored.</param>
        public void CodeLoadFPU(TypeClass tc, Register RegBase, ushort usWordOffset, FPURegister RegDest)
        {
            // Same layout as CodeStoreFPU with the load opcode; loading FPU register 3 puts 0x03
            // in the third byte.
            Assert(RegBase.loc != RegisterLoc.ACC && RegBase.loc != RegisterLoc.P && RegBase.loc != RegisterLoc.XT,
                "Invalid base register");
            Assert(UseFPU(tc), "Invalid FPU type");
            byte byLoc = CodeLocation(RegBase, usWordOffset);
            Instruction32 instrU = Code(0xe2, 0xaf, (byte)RegDest.Num, byLoc);
            instrU.bFPUInstruction = true;
            instrU.DelaySlots = 0;
        }

        /// <summary>
        /// Generates code that loads the address.
        /// </summary>
        /// <param name="RegBase">The base address to use.</param>
        /// <param name="usWordOffset">A constant offset.</param>
        public void CodeLoadAddress(Register RegBase, ushort usWordOffset)
        {
            // Leaves an address in ACC. A nonzero SP offset must be at most 63: SP is copied into
            // ACC, then the same instruction CodeOperatorConstAcc uses to subtract an 8-bit
            // constant applies the offset. Other bases load the offset into ACC as a constant and
            // add the base register. A zero offset only copies the base.
            Assert(RegBase.loc != RegisterLoc.ACC && RegBase.loc != RegisterLoc.P && RegBase.loc != RegisterLoc.XT,
                "Invalid base register");
            if(usWordOffset!=0)
            {
                if(RegBase == R_SP)
                {
                    Assert(FitsIn6BitsUnsigned(usWordOffset), "Invalid stack relative offset");
                    CodeMoveSPTo(R_ACC);
                    Code((byte)0x19, (byte)usWordOffset);
                }
                else
                {
                    CodeLoadConstant(R_ACC, usWordOffset);
                    CodeOperatorAcc(Operator.Add, TypeClass.Dint, RegBase);
                }
            }
            else
            {
                if (RegBase == R_SP)
                {
                    CodeMoveSPTo(R_ACC);
                }
                else
                {
                    CodeMove(RegBase, R_ACC);
                }
            }
            // On every path ACC ends with a runtime address, so the constant cached by the offset
            // load is dropped.
            R_ACC.InvalidateConstant();
        }

        /// <summary>
        /// Generate code that loads a constant WSTRING.
        /// </summary>
        /// <param name="st">The constant string value.</param>
        /// <param name="tc">The type of the value (must be WSTRING).</param>
        public void CodeLoadConstant(string st, TypeClass tc)
        {
            // Builds a UTF-16 string constant and appends it to the code stream directly after
            // this instruction sequence. ACC first receives CodeSize/2 + 4, so a CodeSize of 6
            // gives 7. The sequence records two words of codegen stack, which the final
            // CodePop(R_ACC) removes, leaving the popped value in ACC. XAR7 is reserved for the
            // whole sequence.
            Assert(tc == TypeClass.Wstring, "Type WString expected");
            R_ACC.InvalidateConstant();

            /* R_XAR7 <-- data pointer */
            R_XAR7_TEMP.Use();

            StringConstantEntry sce = null;

            sce = new StringConstantEntry(st, Encoding.Unicode);

            CodeLoadConstant(R_ACC, sce.CodeSize / 2 + 4); /* size of WSTRING */
            Code(0x3e, (byte)(0x58 + R_XAR7_TEMP.Number));
            Code(0x56, 0x01, 0x00, (byte)R_XAR7_TEMP.loc);
            Code(0x76, 0x04);
            RecordCodegenStack(2);

            _code.AppendEntry(sce);

            CodePop(R_ACC);
            R_XAR7_TEMP.Free();
        }


        /// <summary>
        /// Generates code that loads a WSTRING with character coding specified by the bytes array.
        /// </summary>
        /// <param name="st">Default string value, to be used as placeholder only.</param>
        /// <param name="bytes">Coded representation of the WSTRING.</param>
        /// <param name="tc">The type of the value (must be WSTRING).</param>
        public void CodeLoadConstant(string st, byte[] bytes, TypeClass tc)
        {
            // Emits the same sequence as the WSTRING overload above; only the entry differs,
            // taking the caller's pre-encoded bytes with st kept alongside them.
            Assert(tc == TypeClass.Wstring, "Type WString expected");
            R_ACC.InvalidateConstant();

            /* R_XAR7 <-- data pointer */
            R_XAR7_TEMP.Use();

            StringConstantEntry sce = new StringConstantEntry(st, bytes);

            CodeLoadConstant(R_ACC, sce.CodeSize / 2 + 4); /* size of WSTRING */
            Code(0x3e, (byte)(0x58 + R_XAR7_TEMP.Number));
            Code(0x56, 0x01, 0x00, (byte)R_XAR7_TEMP.loc);
            Code(0x76, 0x04);
            RecordCodegenStack(2);

            _code.AppendEntry(sce);

            CodePop(R_ACC);
            R_XAR7_TEMP.Free();
        }

        /// <summary>
        /// Generates code that loads a constant value into register.
        /// </summary>
        /// <param name="RegDest">The register to use.</param>
        /// <param name="ui">The value to load.</param>
        public void CodeLoadConstant(Register RegDest, uint ui)
        {
            // Shortcut for unrelocated values; area -1 stands for no memory area.
            CodeLoadConstant(RegDest, ui, false, -1);
        }


        /// <summary>
        /// Generates code that loads a constant value into FPU register
        /// </summary>
        /// <param name="RegDest">The register to use.</param>
        /// <param name="ui">The value to load.</param>
        public void CodeLoadFPUConstant(FPURegister RegDest, uint ui)
        {
            // Zero takes one 16-bit instruction. Any other bit pattern is split into two 32-bit
            // instructions, high half first, each half shifted left by 3 with the register number
            // added in the low three bits. Loading 0x12345678 into register 1 gives 0xE80091A1 and
            // 0xE80AB3C1. Nothing checks whether the register already holds the value.
            Instruction16 instrU;
            if(ui == 0)
            {
                instrU = Code(0xe5, (byte)(0x90 + RegDest.Num));
                instrU.bFPUInstruction = true;
                instrU.DelaySlots = 0;
            }
            else
            {
                uint uiAddress = 0xe8000000;
                uiAddress |= (ui >> 16) << 3;
                uiAddress += RegDest.Num;
                Instruction32 instrU2 = AppendInstruction(uiAddress);
                instrU2.bFPUInstruction = true;
                instrU2.DelaySlots = 0;
                uiAddress = 0xe8080000;
                uiAddress |= (ui & 0xffff) << 3;
                uiAddress += RegDest.Num;
                Instruction32 instr2 = AppendInstruction(uiAddress);
                instr2.bFPUInstruction = true;
                instr2.DelaySlots = 0;
            }
        }

        /// <summary>
        /// clears ah, al, ph and pl
        /// </summary>
        public void CodeZAPA()
        {
            // Records zero in the constant caches of both ACC and P, so a following
            // CodeLoadConstant of 0 into either one emits nothing.
            Code(0x56, 0x33);
            R_ACC.SetConstantLoaded(0, false, -1);
            R_P_ACCU2.SetConstantLoaded(0, false, -1);
        }

        /// <summary>
        /// Loads 16 bit constant to SpecialLocation.
        /// </summary>
        /// <param name="loc">The destination location.</param>
        /// <param name="us">Immediate</param>
        private void CodeLoad16BitConstant(SpecialLoc loc, ushort us)
        {
            // Zero takes the shorter 16-bit form, which has no immediate word.
            if (us == 0)
            {
                Code(0x2b, (byte)loc);
            }
            else
            {
                Code(0x28, (byte)loc, us);
            }
        }

        /// <summary>
        /// Generates code that loads a constant value into register.
        /// </summary>
        /// <param name="RegDest">The register to use.</param>
        /// <param name="ui">The value to load.</param>
        /// <param name="bRelocate">Set, if address has to be relocated.</param>
        /// <param name="iArea">The index of the memory area in the memory layout.</param>
        public void CodeLoadConstant(Register RegDest, uint ui, bool bRelocate, int iArea)
        {
            // Returns at once when the register's cache already holds the same value with the same
            // relocation and area. Otherwise the encoding depends on register and size: P takes
            // two 16-bit loads of its halves, XT goes through a push and a pop, XAR0 to XAR7 use
            // an 8-bit form up to 255 or a 22-bit form up to 0x3FFFFF, and ACC uses an 8-bit,
            // 15-bit or split form. Larger values and all relocated values fall through to the
            // generic path at the end.
            if (_bDPRegisterAddressing)
            {
                Assert(bRelocate == false, "Invalid relocated constant");
            }
            Assert(!(RegDest.loc == RegisterLoc.SP), "Invalid destination register");
            if (RegDest.IsConstantValid(ui, bRelocate, iArea))
            {
                return;
            }
            // P cannot take relocated values. The low half is written through SpecialLoc.P and the
            // high half through SpecialLoc.PH, so 0x00012345 writes 0x2345 and then 0x0001.
            if (RegDest.loc == RegisterLoc.P)
            {
                Assert(bRelocate == false, "Invalid destination register");
                CodeLoad16BitConstant(SpecialLoc.P, (ushort)ui);
                CodeLoad16BitConstant(SpecialLoc.PH, (ushort)(ui >> 16));
                RegDest.SetConstantLoaded(ui, bRelocate, iArea);
                return;
            }
            // XT has no immediate load here, so the value is pushed and popped back; the push and
            // the pop cancel each other in the stack counters. CodePop clears the cache, which is
            // why it is set again afterwards.
            if (RegDest.loc == RegisterLoc.XT)
            {
                Assert(false == bRelocate, "Invalid destination register");
                CodePushConstant(ui);
                CodePop(RegDest);
                RegDest.SetConstantLoaded(ui, bRelocate, iArea);
                return;
            }
            if (bRelocate == false)
            {
                if (RegDest.loc != RegisterLoc.ACC)
                {
                    if (FitsIn8BitsUnsigned(ui))
                    {
                        byte by = 0;
                        switch (RegDest.loc)
                        {
                            case RegisterLoc.XAR0: by = (byte)0xd0; break;
                            case RegisterLoc.XAR1: by = (byte)0xd1; break;
                            case RegisterLoc.XAR2: by = (byte)0xd2; break;
                            case RegisterLoc.XAR3: by = (byte)0xd3; break;
                            case RegisterLoc.XAR4: by = (byte)0xd4; break;
                            case RegisterLoc.XAR5: by = (byte)0xd5; break;
                            case RegisterLoc.XAR6: by = (byte)0xbe; break;
                            case RegisterLoc.XAR7: by = (byte)0xb6; break;
                            default: Assert(false, "Invalid register"); break;
                        }
                        // For example, 200 into XAR4 emits 0xD4C8.
                        Code(by, (byte)ui);
                        RegDest.SetConstantLoaded(ui, false, -1);
                        return;
                    }
                    if (FitsIn22BitsUnsigned(ui))
                    {
                        uint uiInstr = 0;
                        switch (RegDest.loc)
                        {
                            case RegisterLoc.XAR0: uiInstr = 0x8d000000; break;
                            case RegisterLoc.XAR1: uiInstr = 0x8d400000; break;
                            case RegisterLoc.XAR2: uiInstr = 0x8d800000; break;
                            case RegisterLoc.XAR3: uiInstr = 0x8dc00000; break;
                            case RegisterLoc.XAR4: uiInstr = 0x8f000000; break;
                            case RegisterLoc.XAR5: uiInstr = 0x8f400000; break;
                            case RegisterLoc.XAR6: uiInstr = 0x76800000; break;
                            case RegisterLoc.XAR7: uiInstr = 0x76c00000; break;
                            default: Assert(false, "Invalid register"); break;
                        }
                        // The value is ORed into the low 22 bits of the opcode, so 0x1234 into
                        // XAR4 gives 0x8F001234; the fit test keeps it clear of the opcode bits.
                        uiInstr |= ui;
                        AppendInstruction(uiInstr);
                        RegDest.SetConstantLoaded(ui, false, -1);
                        return;
                    }
                }
                else
                {
                    if (FitsIn8BitsUnsigned(ui))
                    {
                        Code(0x02, (byte)ui);
                        RegDest.SetConstantLoaded(ui, false, -1);
                        return;
                    }
                    else if (FitsIn15BitsUnsigned(ui))
                    {
                        // Values from 256 to 0x7FFF take a 32-bit form with the value as the low
                        // word.
                        Code(0xff, 0x20, (ushort)ui);
                        RegDest.SetConstantLoaded(ui, false, -1);
                        return;
                    }
                    else if (FitsIn8BitsUnsigned(ui >> 16))
                    {
                        // Values whose high half is at most 255 are built in two steps: the low
                        // half is written first, then the second instruction supplies the high
                        // byte. 0x00012345 writes 0x2345 and then 0x01.
                        Code(0x28, 0xa9, (ushort)ui);
                        Code(0x9b, (byte)(ui >> 16));
                        RegDest.SetConstantLoaded(ui, false, -1);
                        return;
                    }
                }
            }
            // ELSE
            ushort usHigh = BitHelper.HiWord(ui);
            // Generic path: ACC has its halves written low first, then high; an auxiliary register
            // gets the value through CodePushConstant and a pop. Relocation is attached to the
            // first instruction of either sequence: the ACC low-half write or the push of the low
            // word.
            ushort usLow = BitHelper.LoWord(ui);
            Instruction32 instr = null;
            if (RegDest.loc == RegisterLoc.ACC)
            {
                instr = Code(0x28, 0xa9, usLow);
                Code(0x28, 0xa8, usHigh);
            }
            else
            {
                instr = CodePushConstant(ui);
                CodePop(RegDest);
            }
            if (bRelocate == true)
            {
                instr.SetRelocation(iArea);
            }
            RegDest.SetConstantLoaded(ui, bRelocate, iArea);
        }

        /// <summary>
        /// Generates code that saves the RPC.
        /// </summary>
        private void CodePushRPC()
        {
            // Saving RPC takes two words of stack and is counted like any register push, so
            // EndGeneration's balance check covers it.
            RecordCodegenStack(2);
            Code(0x00, 0x04);
        }

        /// <summary>
        /// Generates code that restores the RPC.
        /// </summary>
        private void CodePopRPC()
        {
            Code(0x00, 0x07);
            RecordCodegenStack(-2);
        }

        /// <summary>
        /// Generates code that pushes a register onto the stack.
        /// </summary>
        /// <param name="reg">The register to use.</param>
        public void CodePush(Register reg)
        {
            CodePush(reg, true);
        }

        /// <summary>
        /// Generates code that pushes a register onto the stack.
        /// </summary>
        /// <param name="reg">The register to use.</param>
        /// <param name="bAppendInstruction">Determines whether the code should be added to the instruction stream.</param>
        /// <returns>The generated instruction.</returns>
        private ushort CodePush(Register reg, bool bAppendInstruction)
        {
            // Returns the 16-bit opcode so GeneratePOUEpilog can wrap it in its own Instruction16
            // for the prolog. The two words are recorded even when the instruction is not appended
            // here, because it still executes once placed.
            ushort us = 0;
            switch (reg.loc)
            {
                case RegisterLoc.ACC: us = (ushort)0x1ebd; break;
                case RegisterLoc.P: us = (ushort)0x761d; break;
                case RegisterLoc.SP: us = 0x22ad; break;
                case RegisterLoc.XT: us = 0xabbd; break;
                case RegisterLoc.DP: us = 0x760b; break;
                case RegisterLoc.XAR0: us = 0x3abd; break;
                case RegisterLoc.XAR1: us = 0xb2bd; break;
                case RegisterLoc.XAR2: us = 0xaabd; break;
                case RegisterLoc.XAR3: us = 0xa2bd; break;
                case RegisterLoc.XAR4: us = 0xa8bd; break;
                case RegisterLoc.XAR5: us = 0xa0bd; break;
                case RegisterLoc.XAR6: us = 0xc2bd; break;
                case RegisterLoc.XAR7: us = 0xc3bd; break;
                default: Assert(false, "Invalid register"); break;
            }
            if (bAppendInstruction)
            {
                AppendInstruction(us);
            }
            RecordCodegenStack(2);
            return us;
        }

        /// <summary>
        /// Generates code that pushes a FPU register onto the stack.
        /// </summary>
        /// <param name="Reg">The register to use.</param>
        private Instruction32 MakePush(FPURegister Reg)
        {
            // Builds the 32-bit push without appending it, with the register number in bits 8 to
            // 10: register 5 gives 0xE20305BD. Callers append it where needed and record the two
            // words themselves.
            uint uiOpcode = (uint)0xe2030000 | ((uint)Reg.Num << 8) | 0xbd;
            Instruction32 instrU = new Instruction32(uiOpcode);
            instrU.bFPUInstruction = true;
            instrU.DelaySlots = 0;
            return instrU;
        }

        /// <summary>
        /// Generates code that pops a FPU register from the stack.
        /// </summary>
        /// <param name="Reg">The register to use.</param>
        private void CodePop(FPURegister Reg)
        {
            // Counterpart of MakePush; it is appended directly and removes two words from the
            // counters.
            Instruction32 instrU = Code(0xe2, 0xaf, (byte)Reg.Num, (byte)0xbe);
            instrU.bFPUInstruction = true;
            instrU.DelaySlots = 0;
            RecordCodegenStack(-2);
        }

        /// <summary>
        /// Generates code that pops a register from the stack.
        /// </summary>
        /// <param name="reg">The register to use.</param>
        public void CodePop(Register reg)
        {
            // Every pop removes two words from both counters and clears the register's constant
            // cache, because the value now comes from memory.
            ushort us = 0;
            switch (reg.loc)
            {
                case RegisterLoc.ACC: us = 0x06be; break;
                case RegisterLoc.P: us = 0x7611; break;
                case RegisterLoc.SP: us = 0x2aad; break;
                case RegisterLoc.XT: us = 0x87be; break;
                case RegisterLoc.DP: us = 0x7603; break;
                case RegisterLoc.XAR0: us = 0x8ebe; break;
                case RegisterLoc.XAR1: us = 0x8bbe; break;
                case RegisterLoc.XAR2: us = 0x86be; break;
                case RegisterLoc.XAR3: us = 0x82be; break;
                case RegisterLoc.XAR4: us = 0x8abe; break;
                case RegisterLoc.XAR5: us = 0x83be; break;
                case RegisterLoc.XAR6: us = 0xc4be; break;
                case RegisterLoc.XAR7: us = 0xc5be; break;
                default: Assert(false, "Invalid register"); break;
            }
            RecordCodegenStack(-2);
            AppendInstruction(us);
            reg.InvalidateConstant();
        }

        /// <summary>
        /// Generates code that saves the ACC on the stack.
        /// </summary>
        public void CodePushAL()
        {
            // Only 16 bits are saved, so one word is recorded; pair this with CodePopAL to keep
            // the counters balanced.
            Code(0x22, 0xa9);
            RecordCodegenStack(1);
        }

        /// <summary>
        /// Generates code that restores the ACC from the stack.
        /// </summary>
        public void CodePopAL()
        {
            Code(0x2a, 0xa9);
            RecordCodegenStack(-1);
            R_ACC.InvalidateConstant();
        }

        /// <summary>
        /// Adds the same word delta to the total stack count and to the codegen count, and keeps
        /// the codegen peak. Two register pushes and one constant push from zero reach 6 words;
        /// EndGeneration turns that peak into a CodeGeneratorStackSize of 12 bytes, even after the
        /// pops bring the count back down.
        /// </summary>
        private void RecordCodegenStack(int nStack)
        {
            _nStack += nStack;
            _nCodegenStack += nStack;
            if (_nCodegenStack > _nMaxCodegenStack)
            {
                _nMaxCodegenStack = _nCodegenStack;
            }
        }

        /// <summary>
        /// Generates code that calls a POU.
        /// </summary>
        /// <param name="RegCall">The register that contains the POUs entry address.</param>
        /// <param name="bSystem">if system code generation</param>
        /// <param name="nStackSize">argument block size</param>
        public void CodeCall(Register RegCall, bool bSystem, int nStackSize)
        {
            // Drops the cached register values and the data pointer position, since nothing tracks
            // what the callee does to them.
            _globInfo.Invalidate();
            InvalidateConstants();
            if (bSystem)
            {
                // For system calls XAR4 receives SP and is then moved back by the argument block
                // in words: 12 bytes give 6 words and the immediate 0xFFFA.
                CodeMoveSPTo(R_XAR4_GLOBAL);

                // decrement stackpointer
                if (nStackSize != 0)
                {
                    nStackSize >>= 1; // in words
                    // The negated word count must fit a signed 16-bit immediate; if it does not,
                    // an error is added and no call is emitted at all.
                    if (FitsIn16BitsSigned((uint)-nStackSize) == false)
                    {
                        AddErrorMessage(CodeTI.I18N("StackSizeExceeded"));
                        return;
                    }
                    Code((byte)0x8, (byte)R_XAR4_GLOBAL.loc, (ushort)(-nStackSize));
                    R_XAR4_GLOBAL.InvalidateConstant();
                }
                // save registers
                if (RegCall != RegTemp2)
                {
                    // Around a system call, XAR5, XAR6 and XT are marked in use unless the call
                    // target is one of them, and each Use is paired with a Free after the call.
                    RegTemp2.Use();
                }
                if (RegCall != R_XAR6_DATA)
                {
                    R_XAR6_DATA.Use();
                }
                if (RegCall != R_XT)
                {
                    R_XT.Use();
                }

                if (FPU)
                {
                    // FPU registers still in use at the call site are pushed, counting two words
                    // each, and are popped again in reverse order after the call.
                    for (int i = 0; i < _fpuRegMan.GetRegisterList().Count; i++)
                    {
                        FPURegister fpuRegister = _fpuRegMan.GetRegisterList()[i];
                        if (fpuRegister.Usage > 0)
                        {
                            AppendInstruction(MakePush(fpuRegister));
                            RecordCodegenStack(2);
                        }
                    }
                }
            }
            Register regCallNow = RegCall;
            // The call instruction encodes an auxiliary register, with 0x60 plus its Number as
            // second byte, so a target held in ACC is first copied to XAR7.
            if (RegCall.loc == RegisterLoc.ACC)
            {
                RegTemp.Use();
                CodeMove(R_ACC, RegTemp);
                regCallNow = RegTemp;
            }
            Code((byte)0x3e, (byte)(0x60 + regCallNow.Number));
            if (RegCall.loc == RegisterLoc.ACC)
            {
                RegTemp.Free();
            }

            if (bSystem)
            {
                // restore registers
                if (FPU)
                {
                    for (int i=_fpuRegMan.GetRegisterList().Count-1; i>=0; i--)
                    {
                        FPURegister fpuRegister = _fpuRegMan.GetRegisterList()[i];
                        if (fpuRegister.Usage > 0)
                        {
                            CodePop(fpuRegister);
                        }
                    }
                }

                if (RegCall != R_XT)
                {
                    R_XT.Free();
                }
                if (RegCall != R_XAR6_DATA)
                {
                    R_XAR6_DATA.Free();
                }
                if (RegCall != RegTemp2)
                {
                    RegTemp2.Free();
                }
                // Sign extension mode is switched back on after every system call, as at a system
                // entry.
                SetSignExtensionMode(true);
            }
        }

        /// <summary>
        /// Generates code that moves a location to the T register.
        /// </summary>
        /// <param name="loc">The source location.</param>
        public void CodeMoveToTH(SpecialLoc loc)
        {
            // The Shl and Shr register paths in CodeOperatorAcc use this same first byte to load
            // their shift count.
            Code(0x2d, (byte)loc);
        }

        /// <summary>
        /// Generates code that moves the value of the stack pointer to a register.
        /// </summary>
        /// <param name="RegTo">The destination register.</param>
        public void CodeMoveSPTo(Register RegTo)
        {
            // ACC has its own encoding; XAR0 to XAR7 take a first byte chosen per register with
            // 0xAD as second byte. SP, P and XT are rejected as destinations.
            Assert(RegTo.loc != RegisterLoc.SP && RegTo.loc != RegisterLoc.P && RegTo.loc != RegisterLoc.XT,
                "Invalid destination register");
            RegTo.InvalidateConstant();
            if (RegTo == R_ACC)
            {
                Code(0x0e, 0xad);
                return;
            }
            byte by1 = 0;
            switch (RegTo.loc)
            {
                case RegisterLoc.XAR0: by1 = (byte)0x58; break;
                case RegisterLoc.XAR1: by1 = (byte)0x59; break;
                case RegisterLoc.XAR2: by1 = (byte)0x5a; break;
                case RegisterLoc.XAR3: by1 = (byte)0x5b; break;
                case RegisterLoc.XAR4: by1 = (byte)0x5c; break;
                case RegisterLoc.XAR5: by1 = (byte)0x5d; break;
                case RegisterLoc.XAR6: by1 = (byte)0x88; break;
                case RegisterLoc.XAR7: by1 = (byte)0x80; break;
                default: Assert(false, "Invalid register"); break;
            }
            Code(by1, 0xad);
        }


        /// <summary>
        /// Generates code that moves the value of one register to another.
        /// </summary>
        /// <param name="RegFrom">The source register.</param>
        /// <param name="RegTo">The destination register.</param>
        public void CodeMove(Register RegFrom, Register RegTo)
        {
            // The cases are tried in order: ACC as destination, then P, then XT, then ACC, P or XT
            // as source, and finally a plain auxiliary-to-auxiliary move built from the source's
            // first byte and the destination's location byte. The destination cache is cleared
            // even when source and destination are the same register, in which case nothing is
            // emitted.
            Assert(RegFrom.loc != RegisterLoc.SP && RegTo.loc != RegisterLoc.SP, "Invalid stack pointer access");
            RegTo.InvalidateConstant();
            if (RegTo == RegFrom)
            {
                return;
            }
            if (RegTo.loc == RegisterLoc.ACC)
            {
                Code(0x06, (byte)RegFrom.loc);
                return;
            }
            if (RegTo.loc == RegisterLoc.P)
            {
                if (RegFrom.loc == RegisterLoc.ACC)
                {
                    // Moving ACC into P has its own two-byte encoding; other sources use their
                    // location as the second byte.
                    Code(0xff, 0x5a);
                    return;
                }
                Code(0xa3, (byte)RegFrom.loc);
                return;
            }
            if (RegTo.loc == RegisterLoc.XT)
            {
                Code(0x87, (byte)RegFrom.loc);
                return;
            }
            if (RegFrom.loc == RegisterLoc.ACC)
            {
                Code(0x1e, (byte)RegTo.loc);
                return;
            }
            if (RegFrom.loc == RegisterLoc.P)
            {
                Code(0xa9, (byte)RegTo.loc);
                return;
            }
            if (RegFrom.loc == RegisterLoc.XT)
            {
                Code(0xab, (byte)RegTo.loc);
                return;
            }
            byte by1 = 0;
            switch (RegFrom.loc)
            {
                case RegisterLoc.XAR0: by1 = (byte)0x3a; break;
                case RegisterLoc.XAR1: by1 = (byte)0xb2; break;
                case RegisterLoc.XAR2: by1 = (byte)0xaa; break;
                case RegisterLoc.XAR3: by1 = (byte)0xa2; break;
                case RegisterLoc.XAR4: by1 = (byte)0xa8; break;
                case RegisterLoc.XAR5: by1 = (byte)0xa0; break;
                case RegisterLoc.XAR6: by1 = (byte)0xc2; break;
                case RegisterLoc.XAR7: by1 = (byte)0xc3; break;
                default: Assert(false, "Invalid register"); break;
            }
            Code(by1, (byte)RegTo.loc);
        }

        /// <summary>
        /// Generates code that moves the value of one register to another.
        /// </summary>
        /// <param name="RegSource">The source register.</param>
        /// <param name="RegDest">The destination register.</param>
        public void CodeMove(FPURegister RegSource, FPURegister RegDest)
        {
            // Both register numbers share one byte, the source in bits 3 to 5 and the destination
            // below it; moving register 2 to register 5 gives 0x15.
            byte byRegs = (byte)((RegSource.Num << 3) | RegDest.Num);
            Instruction32 instr = Code(0xe6, 0xcf, 0x00, byRegs);
            instr.bFPUInstruction = true;
            instr.DelaySlots = 0;
        }

        /// <summary>
        /// Generates code that writes zero to a memory destination.
        /// </summary>
        /// <param name="tc">The type of the value.</param>
        /// <param name="RegBase">The base address of the destination.</param>
        /// <param name="usOffset">A constant offset.</param>
        public void CodeStoreZero(TypeClass tc, Register RegBase, ushort usOffset)
        {
            // A 4-byte target is cleared by storing a zeroed XAR7; if XAR7's cache already holds
            // 0, only the store is emitted. A 2-byte target uses the same zero-store opcode as the
            // zero case of CodeLoad16BitConstant.
            Assert(RegBase.loc != RegisterLoc.ACC && RegBase.loc != RegisterLoc.P && RegBase.loc != RegisterLoc.XT,
                "Invalid base register");
            int iSize = GetTypeSize(tc);
            if (iSize == 4)
            {
                R_XAR7_TEMP.Use();
                CodeLoadConstant(R_XAR7_TEMP, 0);
                CodeStoreAux(RegBase, usOffset, R_XAR7_TEMP);
                R_XAR7_TEMP.Free();
            }
            else if (iSize == 2)
            {
                byte byLoc = CodeLocation(RegBase, usOffset);
                Code(0x2b, byLoc);
            }
        }

        /// <summary>
        /// Generates code that pushes a constant value onto the stack.
        /// </summary>
        /// <param name="uiValue">The constant value.</param>
        /// <returns>The instruction corresponding to the generated code.</returns>
        public Instruction32 CodePushConstant(uint uiValue)
        {
            // Pushes the low word first and then the high word, each as a 32-bit instruction with
            // an immediate, recording two words in all: 0x12345678 gives 0x28BD5678 and then
            // 0x28BD1234. The first instruction carries a SuccessorDisplacement of 4 and is
            // returned so CodeLoadConstant can attach relocation to it.
            ushort usHigh = BitHelper.HiWord(uiValue);
            ushort usLow = BitHelper.LoWord(uiValue);
            Instruction32 instrU = Code(0x28, 0xbd, usLow);
            instrU.SuccessorDisplacement = 4;
            Code(0x28, 0xbd, usHigh);
            RecordCodegenStack(2);
            return instrU;
        }

        /// <summary>
        /// Generates code that pushes a constant value onto the stack.
        /// </summary>
        /// <param name="ulValue">The constant value.</param>
        public void CodePushConstant(ulong ulValue, TypeClass tc)
        {
            // Pushes by type size: 2 bytes push the low 16 bits and record one word, 4 bytes use
            // the uint overload, and 8 bytes push the low dword and then the high dword. After the
            // assertion, only sizes 2, 4 and 8 emit code.
            int iSize = GetTypeSize(tc);
            Assert(iSize > 1, "Invalid byte size");
            if (iSize == 2)
            {
                Code(0x28, 0xbd, (ushort)ulValue);
                RecordCodegenStack(1);
                return;
            }
            if (iSize == 4)
            {
                CodePushConstant((uint)ulValue); return;
            }
            if (iSize == 8)
            {
                CodePushConstant((uint)ulValue);
                CodePushConstant((uint)(ulValue >> 32));
            }
        }

        /// <summary>
        /// Generates code that allocates stack space.
        /// </summary>
        /// <param name="nStackSize">The size to allocate.</param>
        public void CodeAllocateStack(int nStackSize)
        {
            // The size arrives in bytes, must be even and is halved into words. Up to 127 words
            // take the 16-bit form, so 20 bytes give 10 words and 0xFE0A; larger sizes take the
            // 32-bit form with the word count as immediate. Only _nStack grows, since locals are
            // not part of the codegen stack.
            if (nStackSize == 0)
            {
                return;
            }
            Assert(nStackSize % 2 == 0, "Stack not aligned");
            nStackSize >>= 1;

            // An oversized request is reported, but code is still emitted.
            if (FitsIn16BitsSigned((uint)nStackSize) == false)
            {
                AddErrorMessage(CodeTI.I18N("StackSizeExceeded"));
            }

            if (FitsIn7BitsUnsigned((uint)nStackSize))
            {
                Code(0xfe, (byte)(nStackSize & 0x7f));
            }
            else
            {
                Code(0x8, 0xad, (ushort)nStackSize);
            }
            _nStack += nStackSize;
        }

        /// <summary>
        /// Generates code that clears the stack.
        /// </summary>
        /// <param name="nStackSize">The stack size.</param>
        /// <param name="bCodeGenStack">Determines whether the codegen stack is modified.</param>
        public void CodeClearStack(int nStackSize, bool bCodeGenStack)
        {
            // Inverse of CodeAllocateStack: the short form sets bit 7 of the count, so 10 words
            // give 0xFE8A, and the long form carries the negated count. bCodeGenStack decides
            // whether the codegen counter shrinks as well; the epilog passes false for local
            // space, and the string Min and Max path passes true for pushed values.
            if (nStackSize == 0)
            {
                return;
            }
            Assert(nStackSize % 2 == 0, "Stack not aligned");
            nStackSize >>= 1;

            if (FitsIn16BitsSigned((uint)nStackSize) == false)
            {
                AddErrorMessage(CodeTI.I18N("StackSizeExceeded"));
            }

            if (FitsIn7BitsUnsigned((uint)nStackSize))
            {
                Code(0xfe, (byte)(nStackSize | 0x80));
            }
            else
            {
                Code(0x8, 0xad, (ushort)(-nStackSize));
            }
            _nStack -= nStackSize;
            if (bCodeGenStack) _nCodegenStack -= nStackSize;
        }

        /// <summary>
        /// Generates code that performs an operation with a constant value and the ACC.
        /// </summary>
        /// <param name="op">The operator.</param>
        /// <param name="tc">The typeclass of the operands.</param>
        /// <param name="nImmediate">The constant value.</param>
        public void CodeOperatorConstAcc(Operator op, TypeClass tc, int nImmediate)
        {
            // L types, reals and strings are rejected first. Add and Sub prefer the 8-bit unsigned
            // form and fall back to a 16-bit signed immediate: Add 5 emits 0x0905 and Add -5 emits
            // 0xFF10FFFB. And, Or and Xor take any 16-bit unsigned immediate. Every operator or
            // value with no matching encoding ends in the final assertion, after ACC's cache has
            // already been cleared.
            if (IsLType(tc) || IsReal(tc) || IsString(tc))
            {
                Assert(false, "Invlaid constant type");
            }
            bool bSuccess = false;
            switch (op)
            {
                case Operator.Add:
                case Operator.Add_Assign:
                {
                    if (FitsIn8BitsUnsigned((uint)nImmediate))
                    {
                        Code(0x09, (byte)nImmediate);
                        bSuccess = true;
                    }
                    else if (FitsIn16BitsSigned((uint)nImmediate))
                    {
                        Code(0xff, 0x10, (ushort)nImmediate);
                        bSuccess = true;
                    }
                    break;
                }
                case Operator.Sub:
                case Operator.Sub_Assign:
                {
                    if (FitsIn8BitsUnsigned((uint)nImmediate))
                    {
                        Code(0x19, (byte)nImmediate);
                        bSuccess = true;
                    }
                    else if (FitsIn16BitsSigned((uint)nImmediate))
                    {
                        Code(0xff, 0x00, (ushort)(short)nImmediate);
                        bSuccess = true;
                    }
                    break;
                }
                case Operator.And:
                case Operator.And_Assign:
                {
                    if (FitsIn16BitsUnsigned((uint)nImmediate))
                    {
                        Code(0x3e, 0x00, (ushort)nImmediate);
                        bSuccess = true;
                    }
                    break;
                }
                case Operator.Or:
                case Operator.Or_Assign:
                {
                    if (FitsIn16BitsUnsigned((uint)nImmediate))
                    {
                        Code(0x3e, 0x10, (ushort)nImmediate);
                        bSuccess = true;
                    }
                    break;
                }
                case Operator.Xor:
                case Operator.Xor_Assign:
                {
                    if (FitsIn16BitsUnsigned((uint)nImmediate))
                    {
                        Code(0x3e, 0x20, (ushort)nImmediate);
                        bSuccess = true;
                    }
                    break;
                }
                case Operator.Shl:
                {
                    // Left shifts by 1 to 16 put the count minus one in the low nibble, so a shift
                    // by 3 gives 0xFF32. Signed types are then sign-extended again from the type's
                    // width.
                    if (nImmediate > 0 && nImmediate <= 16)
                    {
                        Code(0xff, (byte)(0x30 + (byte)nImmediate - 1));
                        if (IsSigned(tc))
                            CodeSignExtend(tc);
                        bSuccess = true;
                    }
                    break;
                }
                case Operator.Shr:
                {
                    // A constant right shift is only encoded for signed types; an unsigned Shr
                    // falls through to the assertion.
                    if (IsSigned(tc)==true && nImmediate > 0 && nImmediate <= 16)
                    {
                        Code(0xff, (byte)(0x40 + (byte)nImmediate - 1));
                        bSuccess = true;
                    }
                    break;
                }
                // Mul, Div and Mod have no constant form here and fall through to the assertion.
                case Operator.Mul:
                    break;
                case Operator.Div:
                    break;
                case Operator.Mod:
                    break;
                default:
                    break;
            }
            R_ACC.InvalidateConstant();
            if (bSuccess == false)
            {
                Assert(false, "Invalid constant operator");
            }
        }

        /// <summary>
        /// Generates code that performs an operation with the AccuP and the AccuH.
        /// </summary>
        /// <param name="op">The operator.</param>
        /// <param name="tc">The type class.</param>
        public void CodeOperatorLInteger(Operator op, TypeClass tc)
        {
            // Works on the 64-bit value held in ACC and P, with the second operand on the stack.
            // Each of the two 32-bit instructions reads its operand through the 0xBE location, and
            // four words are removed from the counters. Only Add and Sub are supported.
            R_ACC.InvalidateConstant();
            R_P_ACCU2.InvalidateConstant();
            switch(op)
            {
                case Operator.Add:
                case Operator.Add_Assign:
                    Code(0x56, 0x57, 0x00, (byte)0xbe);
                    Code(0x56, 0x40, 0x00, (byte)0xbe);
                    RecordCodegenStack(-4);
                    return;
                case Operator.Sub:
                case Operator.Sub_Assign:
                    Code(0x56, 0x5d, 0x00, (byte)0xbe);
                    Code(0x56, 0x54, 0x00, (byte)0xbe);
                    RecordCodegenStack(-4);
                    return;
            }
            Assert(false, "Invalid 64 bit operator");
        }

        
        /// <summary>
        /// Generates code that performs an operation with the ACC and another operand.
        /// </summary>
        /// <param name="op">The operator.</param>
        /// <param name="tc">The type.</param>
        /// <param name="Reg">The second operand. (optional)</param>
        public void CodeOperatorAcc(Operator op, TypeClass tc, Register Reg)
        {
            // ACC is the first operand and receives the result. Reg supplies the second operand
            // for operators that take one; it is not read by Not and Abs. L types and reals are
            // rejected; CodeOperatorLInteger and CodeOperatorFPU handle them.
            if (Reg != null)
            {
                Assert(Reg.loc != RegisterLoc.ACC && Reg.loc != RegisterLoc.SP && Reg.loc != RegisterLoc.P && Reg.loc != RegisterLoc.XT,
                    "Invalid operand register");
            }
            Assert(IsLType(tc) == false && IsReal(tc) == false, "Invalid type for operator");
            R_ACC.InvalidateConstant();
            switch (op)
            {
                case Operator.Add:
                case Operator.Add_Assign:
                    Code(0x07, (byte)Reg.loc);
                    return;
                case Operator.Sub:
                case Operator.Sub_Assign:
                    Code(0x03, (byte)Reg.loc);
                    return;
                case Operator.Mul:
                case Operator.Mul_Assign:
                    // ACC is copied to XT first. Signed types use one multiply instruction;
                    // unsigned types use another, followed by a copy of P into ACC.
                    R_XT.Use();
                    CodeMove(R_ACC, R_XT);
                    if (IsSigned(tc))
                    {
                        Code((byte)0x56, (byte)0x44, (byte)0x00, (byte)Reg.loc);
                    }
                    else
                    {
                        Code((byte)0x56, (byte)0x65, (byte)0x00, (byte)Reg.loc);
                        CodeMove(R_P_ACCU2, R_ACC);
                    }
                    R_XT.Free();
                    return;
                case Operator.Eq:
                case Operator.Ne:
                case Operator.Ge:
                case Operator.Lt:
                case Operator.Le:
                case Operator.Gt:
                case Operator.Eq_Compare:
                case Operator.Ne_Compare:
                case Operator.Ge_Compare:
                case Operator.Lt_Compare:
                case Operator.Le_Compare:
                case Operator.Gt_Compare:
                    // Comparisons leave 1 or 0 in ACC: strings go through CodeStringCompare, other
                    // types through a compare with Reg and CodeLoadCondition, using the signed or
                    // unsigned condition for the type.
                    if (IsString(tc))
                    {
                        CodeStringCompare(op, tc, Reg);
                    }
                    else
                    {
                        CodeCompareAcc(Reg);
                        CodeLoadCondition(TranslateCondition(op, IsSigned(tc)));
                    }
                    return;
                case Operator.Not:
                    // BOOL negation uses the same encoding as CodeOperatorConstAcc's Xor with
                    // immediate 1. Other types use a single instruction followed by zero extension
                    // to the type's width.
                    if(tc==TypeClass.Bool)
                    {
                        Code((byte)0x3e, 0x20, 1);
                    }
                    else
                    {
                        Code((byte)0xff, (byte)0x55);
                        CodeZeroExtend(tc);
                    }
                    return;
                case Operator.And:
                case Operator.And_Assign:
                case Operator.Or:
                case Operator.Or_Assign:
                case Operator.Xor:
                case Operator.Xor_Assign:
                {
                    // 16-bit unsigned operands use a single instruction with Reg's location. Wider
                    // or signed types push Reg and apply two instructions that read the pushed
                    // value through the 0xBE location; the -2 right after the push cancels the
                    // count it recorded, because those two instructions consume the pushed value.
                    bool bKe = ((GetTypeSize(tc) > 2) || IsSigned(tc));
                    if (bKe)
                    {
                        CodePush(Reg);
                        RecordCodegenStack(-2);
                    }
                    switch (op)
                    {
                        case Operator.And:
                        case Operator.And_Assign:
                            if (bKe)
                            {
                                Code((byte)0xcf, (byte)0xbe);
                                Code((byte)0xce, (byte)0xbe);
                            }
                            else
                            {
                                Code((byte)0x89, (byte)Reg.loc);
                            }
                            return;
                        case Operator.Or:
                        case Operator.Or_Assign:
                            if (bKe)
                            {
                                Code((byte)0xcb, (byte)0xbe);
                                Code((byte)0xca, (byte)0xbe);
                            }
                            else
                            {
                                Code((byte)0xaf, (byte)Reg.loc);
                            }
                            return;
                        case Operator.Xor:
                        case Operator.Xor_Assign:
                            if (bKe)
                            {
                                Code((byte)0x71, (byte)0xbe);
                                Code((byte)0x70, (byte)0xbe);
                            }
                            else
                            {
                                Code((byte)0xb7, (byte)Reg.loc);
                            }
                            return;
                        default:
                            Assert(false, "Invalid Operator");
                            return;
                    }
                }
                case Operator.AccNot:
                {
                    // ACC is parked in XAR7 and ACC is zeroed; a test instruction is applied to
                    // XAR7, and CodeLoadCondition(TC) turns its result into 1 or 0 in ACC.
                    R_XAR7_TEMP.Use();
                    CodeMove(R_ACC, R_XAR7_TEMP);
                    CodeLoadConstant(R_ACC, 0);
                    Code((byte)0x56, (byte)0x0d, (byte)0x00, (byte)R_XAR7_TEMP.loc);
                    CodeLoadCondition(TICondition.TC);
                    R_XAR7_TEMP.Free();
                    return;
                }
                default:
                    Assert(false, "Operator not defined");
                    return;
                case Operator.Abs:
                    Code((byte)0xff, (byte)0x56);
                    return;
                case Operator.Min:
                case Operator.Max:
                {
                    // For non-string types ACC is kept when the Gt test (Max) or the Lt test (Min)
                    // holds, and is replaced by Reg otherwise, so equal operands yield Reg: Max of
                    // 5 and 5 copies Reg. 32-bit signed types use a single dedicated instruction
                    // instead.
                    string stSuccessor = ((ICodeAdapter)Adapter).MakeUniqueLabel("__MINMAXLABEL");
                    Operator opTemp = Operator.Gt;
                    if(op == Operator.Min)
                    {
                        opTemp = Operator.Lt;
                    }
                    // IEC min and max shall return the second operand if both are equal
                    if(IsString(tc))
                    {
                        // Both string pointers are pushed, ACC first and then Reg. When the
                        // comparison holds, the top entry (Reg) is popped into ACC and the other
                        // entry is discarded; otherwise the top entry is discarded first and the
                        // original ACC is popped back.
                        string stNext = ((ICodeAdapter)Adapter).MakeUniqueLabel("__MINMAXNEXTLABEL");
                        RecordCodegenStack(4);
                        CodePush(R_ACC);
                        CodePush(Reg);
                        CodeStringCompare(opTemp, tc, Reg);
                        CodeJump(stNext, false);
                        CodePop(R_ACC);
                        CodeClearStack(4, true);
                        CodeJump(stSuccessor);
                        DefineLabel(stNext);
                        CodeClearStack(4, true);
                        CodePop(R_ACC);
                        DefineLabel(stSuccessor);
                        return;
                    }
                    else if(GetTypeSize(tc)==4 && IsSigned(tc))
                    {
                        if(op==Operator.Max)
                        {
                            Code((byte)0x56, (byte)0x61, (byte)0x00, (byte)Reg.loc); // Max
                        }
                        else
                        {
                            Code((byte)0x56, (byte)0x50, (byte)0x00, (byte)Reg.loc); // Min
                        }
                        return;
                    }
                    CodeCompareAcc(Reg);
                    CodeJump(TranslateCondition(opTemp, IsSigned(tc)), stSuccessor);
                    CodeMove(Reg, R_ACC);
                    DefineLabel(stSuccessor);
                    return;
                }
                case Operator.Shl:
                    // The shift count is loaded from Reg with the same first byte as CodeMoveToTH,
                    // with XT marked in use while the shift is emitted. Signed results are then
                    // sign-extended from the type's width.
                    R_XT.Use();
                    Code(0x2d, (byte)Reg.loc);
                    Code(0x56, 0x3b);
                    if (IsSigned(tc))
                    {
                        CodeSignExtend(tc);
                    }
                    R_XT.Free();
                    return;
                case Operator.Shr:
                    R_XT.Use();
                    // Signed and unsigned right shifts use different opcodes after the count load.
                    Code(0x2d, (byte)Reg.loc);
                    if (IsSigned(tc))
                    {
                        Code(0x56, 0x10);
                    }
                    else
                    {
                        Code(0x56, 0x22);
                    }
                    R_XT.Free();
                    return;
                case Operator.Rol:
                case Operator.Ror:
                    {
                        // Narrow values are first brought to 16-bit form, and 16-bit values get
                        // one more instruction before the loop, which rotates by one step per
                        // pass. Each pass parks ACC in XAR7, loads the count from Reg, exits when
                        // it is zero, decrements Reg by one using the backward-step form, restores
                        // ACC and rotates once. A count of 3 therefore runs three passes and
                        // leaves Reg at zero. Afterwards ACC is restored and extended according to
                        // the type's signedness.
                        int iSize = GetTypeSize(tc);
                        if (iSize == 0 || iSize == 1)
                        {
                            Code(0x38, 0xa9);
                            iSize = 2;
                        }
                        if (iSize == 2)
                        {
                            Code(0x93, 0xa9);
                        }

                        //Compute Loop Counter for ACC
                        string stStart = ((ICodeAdapter)Adapter).MakeUniqueLabel("__ROTATE_START__");
                        string stEnd = ((ICodeAdapter)Adapter).MakeUniqueLabel("__ROTATE_END__");
                        R_XAR7_TEMP.Use();
                        DefineLabel(stStart);
                        CodeMove(R_ACC, R_XAR7_TEMP);
                        CodeMove(Reg, R_ACC);
                        CodeTestAcc();
                        CodeJump(TICondition.EQ, stEnd);
                        Code((byte)(0xd8 + Reg.Number), 0x81);
                        CodeMove(R_XAR7_TEMP, R_ACC);
                        if (op == Operator.Rol)
                        {
                            Code((byte)0x4f, 0xa8);
                        }
                        else
                        {
                            Code((byte)0x40, 0xa9);
                        }
                        byte by1 = 0x6d;
                        byte by2 = 0x6f;
                        Code(by1, 0x03);
                        Code(0x29, 0x08);
                        Code(by2, 0x02);
                        Code(0x3b, 0x08);
                        if (op == Operator.Rol)
                        {
                            Code(0xff, 0x53);
                        }
                        else
                        {
                            Code(0xff, 0x52);
                        }
                        CodeJump(TICondition.UNC, stStart);
                        DefineLabel(stEnd);
                        CodeMove(R_XAR7_TEMP, R_ACC);
                        if (IsSigned(tc))
                        {
                            CodeSignExtend(tc);
                        }
                        else
                        {
                            CodeZeroExtend(tc);
                        }
                        R_XAR7_TEMP.Free();
                    }
                    return;
                case Operator.Inc:
                {
                    // ACC is parked in XAR7. The words at offsets 2 and 4 from Reg are loaded into
                    // the high and low halves of ACC (the AH and AL loads named in
                    // CodeStringCompare), the parked value is added, and the sum is written back
                    // to the same two words.
                    R_XAR7_TEMP.Use();
                    CodeMove(R_ACC, R_XAR7_TEMP);
                    uint uiLoc = 0xc0;
                    BitHelper.SetBits(ref uiLoc, 3, 3, 2);
                    uiLoc += Reg.Number;
                    Code(0x92, (byte)uiLoc);
                    BitHelper.SetBits(ref uiLoc, 3, 3, 4);
                    Code(0x93, (byte)uiLoc);
                    CodeOperatorAcc(Operator.Add, TypeClass.Dint, R_XAR7_TEMP);
                    BitHelper.SetBits(ref uiLoc, 3, 3, 2);
                    Code(0x96, (byte)uiLoc);
                    BitHelper.SetBits(ref uiLoc, 3, 3, 4);
                    Code(0x97, (byte)uiLoc);
                    R_XAR7_TEMP.Free();
                    return;
                }

            }
        }
        

        /// <summary>
        /// Generates code that performs an operator with a register and another operand.
        /// </summary>
        /// <param name="op">The operator.</param>
        /// <param name="RegDest">The register to modify.</param>
        /// <param name="tc">The type class.</param>
        public void CodeOperatorAux(Operator op, Register RegDest, TypeClass tc)
        {
            // Add and Sub are emitted as 32-bit instructions with RegDest's location in the last
            // byte. Only DWORD and DINT are accepted, and any other operator is an internal error.
            // RegDest's cache is cleared because its value changes.
            Assert(RegDest.loc != RegisterLoc.ACC && RegDest.loc != RegisterLoc.P
                && RegDest.loc != RegisterLoc.XT, "Invalid destination register");

            Assert(tc == TypeClass.Dword || tc == TypeClass.Dint, "Invalid type class");
            RegDest.InvalidateConstant();

            switch (op)
            {
                case Operator.Add:
                case Operator.Add_Assign:
                {
                    Code((byte)0x56, (byte)0x01, (byte)0x00, (byte) RegDest.loc);
                    break;
                }
                case Operator.Sub:
                case Operator.Sub_Assign:
                {
                    Code((byte)0x56, (byte)0x41, (byte)0x00, (byte)RegDest.loc);
                    break;
                }
                default:
                {
                    Assert(false, "Operator not defined");
                    break;
                }
            }
        }

        /// <summary>
        /// Only REAL is handled. Register numbers are packed three bits each into the low word: Add
        /// puts Reg1 in bits 6 to 8 and Reg0 in bits 3 to 5, Sub and Mul the reverse, with the
        /// destination in bits 0 to 2, so Add with Reg0 1, Reg1 2 and destination 3 gives 0x8B.
        /// Delay slots are 1 for Add, Sub, Min and Max, and 2 for Mul. Min and Max have only two
        /// fields and write Reg0, hence the check that it equals RegDest.
        /// </summary>
        public void CodeOperatorFPU(Operator op, TypeClass tc, FPURegister Reg0, FPURegister Reg1, FPURegister RegDest)
        {
            if (tc != TypeClass.Real)
            {
                Assert(false, "Invalid FPU operation");
                return;
            }
            switch (op)
            {
                case Operator.Add:
                case Operator.Add_Assign:
                {
                    ushort us = (ushort)((Reg1.Num << 6) | (Reg0.Num << 3) | RegDest.Num);
                    Instruction32 instr32 = Code(0xe7, 0x10, us);
                    instr32.bFPUInstruction = true;
                    instr32.DelaySlots = 1;
                    break;
                }
                case Operator.Sub:
                case Operator.Sub_Assign:
                {
                    ushort us = (ushort)((Reg0.Num << 6) | (Reg1.Num << 3) | RegDest.Num);
                    Instruction32 instr32 = Code(0xe7, 0x20, us);
                    instr32.bFPUInstruction = true;
                    instr32.DelaySlots = 1;
                    break;
                }
                case Operator.Mul:
                case Operator.Mul_Assign:
                {
                    ushort us = (ushort)((Reg0.Num << 6) | (Reg1.Num << 3) | RegDest.Num);
                    Instruction32 instr32 = Code(0xe7, 0x00, us);
                    instr32.bFPUInstruction = true;
                    instr32.DelaySlots = 2;
                    break;
                }
                case Operator.Min:
                {
                    //To check result for identity/duplicated register:
                    Assert(Reg0 == RegDest, "Invalid register usage");

                    ushort us = (ushort)((Reg1.Num << 3)| Reg0.Num);
                    Instruction32 instr32 = Code(0xe6, 0x97, us);
                    instr32.bFPUInstruction = true;
                    instr32.DelaySlots = 1;
                    break;
                }
                case Operator.Max:
                {
                    Assert(Reg0==RegDest, "Invalid register usage");

                    ushort us = (ushort)((Reg1.Num<<3)| Reg0.Num);
                    Instruction32 instr32 = Code(0xe6, 0x96, us);
                    instr32.bFPUInstruction = true;
                    instr32.DelaySlots = 1;
                    break;
                }
                case Operator.Eq:
                case Operator.Ne:
                case Operator.Ge:
                case Operator.Gt:
                case Operator.Le:
                case Operator.Lt:
                case Operator.Lt_Compare:
                case Operator.Gt_Compare:
                case Operator.Le_Compare:
                case Operator.Ge_Compare:
                case Operator.Eq_Compare:
                case Operator.Ne_Compare:
                {
                    // FPU comparisons always use the signed conditions, then load 1 or 0 into ACC.
                    CodeCompareFPU(Reg0, Reg1);
                    CodeLoadCondition(TranslateCondition(op, true));
                    break;
                }
                default:
                {
                    Assert(false, "Invalid FPU operation");
                    break;
                }
            }
        }


        /// <summary>
        /// Works in two stages: a size of 0 or 1 is first extended to 16 bits, then a 16-bit value
        /// to 32 bits; 4-byte types need nothing. The size comes from the adapter directly rather
        /// than from GetTypeSize, so BOOL and BIT keep their adapter sizes here.
        /// </summary>
        private void CodeSignExtend(TypeClass tc)
        {
            R_ACC.InvalidateConstant();
            int iSize = ((ICodeAdapter)Adapter).GetTypeSize(tc);
            Assert(iSize >= 0 && iSize <= 4, "Invalid type size");
            if (iSize == 0 || iSize == 1)
            {
                iSize = 2;
                Code(0xff, 0x60);
            }
            if (iSize == 2)
            {
                Code(0x85, 0xa9);
            }
        }

        /// <summary>
        /// Same two stages as CodeSignExtend, using the zero-extending encodings: a 1-byte type
        /// emits both instructions, a 2-byte type only the second.
        /// </summary>
        public void CodeZeroExtend(TypeClass tc)
        {
            R_ACC.InvalidateConstant();
            int iSize = ((ICodeAdapter)Adapter).GetTypeSize(tc);
            Assert(iSize >= 0 && iSize <= 4, "Invalid type size");
            if (iSize == 0 || iSize == 1)
            {
                Code(0x90, 0xff);
                iSize = 2;
            }
            if (iSize == 2)
            {
                Code(0x9b, (byte)0x00);
            }
        }

        /// <summary>
        /// Picks sign or zero extension from the adapter's signedness of tc.
        /// </summary>
        public void CodeExtendAccu(TypeClass tc)
        {
            if (((ICodeAdapter)Adapter).IsSigned(tc))
            {
                CodeSignExtend(tc);
            }
            else
            {
                CodeZeroExtend(tc);
            }
        }


        /// <summary>
        /// Control can reach a label from several places, so the register caches and the data
        /// pointer position are dropped before the label is defined.
        /// </summary>
        public string DefineLabel(string stLabel)
        {
            _globInfo.Invalidate();
            InvalidateConstants();
            return _code.DefineLabel(stLabel);
        }

        /// <summary>
        /// Constant caches are cleared at every jump, but the data pointer position only when
        /// bVersionGreaterEqualV35100 is false. The branch entry is appended with the unconditional
        /// condition, and the label use is recorded right after it.
        /// </summary>
        public void CodeJump(string stLabel)
        {
            if (!_codegen.bVersionGreaterEqualV35100)
            {
                _globInfo.Invalidate();
            }
            InvalidateConstants();
            // BF jump label
            _code.AppendEntry(new BranchInstruction(TICondition.UNC));
            _code.UseLabel(stLabel);
        }

        /// <summary>
        /// Tests ACC and jumps when it is nonzero, or when it is zero if bJumpIfFalse is set.
        /// </summary>
        public void CodeJump(string stLabel, bool bJumpIfFalse)
        {
            if (!_codegen.bVersionGreaterEqualV35100)
            {
                _globInfo.Invalidate();
            }
            InvalidateConstants();

            CodeTestAcc();
            TICondition condition = TICondition.NEQ;
            if (bJumpIfFalse)
            {
                condition = TICondition.EQ;
            }
            _code.AppendEntry(new BranchInstruction(condition));
            _code.UseLabel(stLabel);
        }

        /// <summary>
        /// Emits no test of its own; the flags must already be set by the caller's compare.
        /// </summary>
        public void CodeJump(TICondition condition, string stLabel)
        {
            if (!_codegen.bVersionGreaterEqualV35100)
            {
                _globInfo.Invalidate();
            }
            InvalidateConstants();
            _code.AppendEntry(new BranchInstruction(condition));
            _code.UseLabel(stLabel);
        }

        /// <summary>
        /// Emitted before jumps and condition loads that depend on ACC being zero or not.
        /// </summary>
        public void CodeTestAcc()
        {
            Code(0xff, 0x58);
        }


        /// <summary>
        /// Converts the value in ACC, together with P for L types, to tcTo. It returns the FPU
        /// register holding a REAL result, otherwise the register passed in. Identical types,
        /// BOOL/BIT pairs and pairs of L types need no code. Integer-to-integer paths adjust ACC by
        /// sign or zero extension, conversions to BOOL test ACC against zero, and conversions to
        /// REAL allocate a new FPU register.
        /// </summary>
        public FPURegister CodeConvert(TypeClass tcFrom, TypeClass tcTo, FPURegister fpuReg)
        {
            if (FPU)
            {
                Assert(!IsReal(tcFrom) && tcTo != TypeClass.Lreal, "Unsupported conversion type");
            }
            else
            {
                Assert(!IsReal(tcFrom) && !IsReal(tcTo), "Unsupported conversion type");
            }
            Assert(IsScalar(tcFrom) && IsScalar(tcTo), "Unsupported conversion type");
            Assert(!IsString(tcFrom) && !IsString(tcTo), "Unsupported conversion type");
            if (tcFrom == tcTo)
            {
                return fpuReg;
            }
            if (tcFrom == TypeClass.Bool && tcTo == TypeClass.Bit)
            {
                return fpuReg;
            }
            if (tcFrom == TypeClass.Bit && tcTo == TypeClass.Bool)
            {
                return fpuReg;
            }
            if (IsLType(tcFrom) && IsLType(tcTo))
            {
                return fpuReg;
            }
            // Every conversion that reaches this point emits code into ACC, so its cache is
            // cleared once here.
            R_ACC.InvalidateConstant();

            switch (tcTo)
            {
                case TypeClass.Real:
                {
                    switch (tcFrom)
                    {
                        case TypeClass.Bool:
                        case TypeClass.Bit:
                        case TypeClass.Byte:
                        case TypeClass.Word:
                        case TypeClass.Dword:
                        case TypeClass.Sint:
                        case TypeClass.Int:
                        case TypeClass.Dint:
                        case TypeClass.Usint:
                        case TypeClass.Uint:
                        case TypeClass.Udint:
                        case TypeClass.Time:
                        case TypeClass.Date:
                        case TypeClass.DateAndTime:
                        case TypeClass.TimeOfDay:
                        case TypeClass.Reference:
                        case TypeClass.Enum:
                        {
                            // ACC is moved into the new FPU register through its mapped address (4
                            // delay slots) and then converted in place with the signed or unsigned
                            // opcode (2 delay slots). Both register fields carry the same number,
                            // so register 3 gives 0x1B. The caller receives the allocated register
                            // and is responsible for freeing it.
                            fpuReg = AllocateFPURegister();
                            Instruction32 instru32 = Code(0xbd, (byte)R_ACC.loc, (ushort)fpuReg.MapAddress);
                            instru32.bFPUInstruction = true;
                            instru32.DelaySlots = 4;
                            byte by2Fstreg = (byte)((fpuReg.Num << 3) + fpuReg.Num);
                            if (((ICodeAdapter)Adapter).IsSigned(tcFrom))
                            {
                                instru32 = Code(0xe6, 0x89, 0x00, by2Fstreg);
                            }
                            else
                            {
                                instru32 = Code(0xe6, 0x8b, 0x00, by2Fstreg);
                            }
                            instru32.DelaySlots = 2;
                            instru32.bFPUInstruction = true;
                            return fpuReg;
                        }
                        default:
                            Assert(false, "Unsupported conversion!");
                            return fpuReg;
                    }
                }
                case TypeClass.Bool:
                case TypeClass.Bit:
                {
                    switch (tcFrom)
                    {
                        case TypeClass.Byte:
                        case TypeClass.Word:
                        case TypeClass.Dword:
                        case TypeClass.Sint:
                        case TypeClass.Int:
                        case TypeClass.Dint:
                        case TypeClass.Usint:
                        case TypeClass.Uint:
                        case TypeClass.Udint:
                        case TypeClass.Time:
                        case TypeClass.Date:
                        case TypeClass.DateAndTime:
                        case TypeClass.TimeOfDay:
                        case TypeClass.Reference:
                        case TypeClass.Enum:
                            // Any nonzero value becomes 1 and zero stays 0.
                            CodeTestAcc();
                            CodeLoadCondition(TICondition.NEQ);
                            break;
                        case TypeClass.Real:
                            CodeConvert(TypeClass.Real, TypeClass.Dint, fpuReg);
                            CodeConvert(TypeClass.Dword, TypeClass.Bool, null);
                            return null;
                        case TypeClass.Lword:
                        case TypeClass.Lint:
                        case TypeClass.Ulint:
                        case TypeClass.Ltime:
                        {
                            // An L value is nonzero when either half is, so P is ORed into ACC
                            // through XAR5 and the 32-bit result is converted to BOOL.
                            R_XAR5_TEMP.Use();
                            CodeMove(R_P_ACCU2, R_XAR5_TEMP);
                            CodeOperatorAcc(Operator.Or, TypeClass.Dword, R_XAR5_TEMP);
                            R_XAR5_TEMP.Free();
                            CodeConvert(TypeClass.Dword, tcTo, fpuReg);
                            break;
                        }
                        default:
                        {
                            Assert(false, "Unsupported conversion!");
                            break;
                        }
                    }
                    break;
                }
                case TypeClass.Byte:
                case TypeClass.Word:
                case TypeClass.Dword:
                case TypeClass.Sint:
                case TypeClass.Int:
                case TypeClass.Dint:
                case TypeClass.Usint:
                case TypeClass.Uint:
                case TypeClass.Udint:
                case TypeClass.Time:
                case TypeClass.Date:
                case TypeClass.DateAndTime:
                case TypeClass.TimeOfDay:
                case TypeClass.Reference:
                case TypeClass.Enum:
                {
                    switch (tcFrom)
                    {
                        case TypeClass.Bool:
                        case TypeClass.Bit:
                            // BOOL and BIT sources are masked to their lowest bit.
                            CodeOperatorConstAcc(Operator.And, TypeClass.Dword, 1);
                            return fpuReg;
                        case TypeClass.Byte:
                        case TypeClass.Word:
                        case TypeClass.Dword:
                        case TypeClass.Sint:
                        case TypeClass.Int:
                        case TypeClass.Dint:
                        case TypeClass.Usint:
                        case TypeClass.Uint:
                        case TypeClass.Udint:
                        case TypeClass.Time:
                        case TypeClass.Date:
                        case TypeClass.DateAndTime:
                        case TypeClass.TimeOfDay:
                        case TypeClass.Reference:
                        case TypeClass.Enum:
                            {
                                int iSizeFrom = GetTypeSize(tcFrom);
                                int iSizeTo = GetTypeSize(tcTo);
                                bool bSignedFrom = IsSigned(tcFrom);
                                bool bSignedTo = IsSigned(tcTo);
                                // Widening extends from the source width according to the source's
                                // sign, then zero-extends to the target width if the target is
                                // unsigned. Narrowing or equal width re-extends from the target
                                // width according to the target's sign: DINT 0x18000 to INT
                                // becomes 0xFFFF8000, and UINT 0xFFFF to INT becomes 0xFFFFFFFF.
                                if (iSizeFrom < iSizeTo)
                                {
                                    if (bSignedFrom)
                                    {
                                        CodeSignExtend(tcFrom);
                                        if (!bSignedTo)
                                        {
                                            CodeZeroExtend(tcTo);
                                        }
                                    }
                                    else
                                    {
                                        CodeZeroExtend(tcFrom);
                                    }
                                }
                                else
                                {
                                    if (bSignedTo)
                                    {
                                        CodeSignExtend(tcTo);
                                    }
                                    else
                                    {
                                        CodeZeroExtend(tcTo);
                                    }
                                }
                                break;
                            }
                        case TypeClass.Lword:
                        case TypeClass.Lint:
                        case TypeClass.Ulint:
                        case TypeClass.Ltime:
                        {
                            // The lower 32 bits are taken from P, since the conversions to L types
                            // below keep the low half in P and the high half in ACC. The result is
                            // then converted as DINT or DWORD according to the source's sign.
                            CodeMove(R_P_ACCU2, R_ACC);
                            if (IsSigned(tcFrom))
                            {
                                CodeConvert(TypeClass.Dint, tcTo, fpuReg);
                            }
                            else
                            {
                                CodeConvert(TypeClass.Dword, tcTo, fpuReg);
                            }
                            break;
                        }
                        default:
                            Assert(false, "Unsupported conversion!");
                            return fpuReg;
                    }
                    break;
                }
                case TypeClass.Lword:
                case TypeClass.Lint:
                case TypeClass.Ulint:
                case TypeClass.Ltime:
                {
                    switch (tcFrom)
                    {
                        case TypeClass.Bool:
                        case TypeClass.Bit:
                            // BOOL and BIT become a 64-bit 0 or 1: the masked bit goes to P and
                            // ACC, the high half, is cleared.
                            CodeOperatorConstAcc(Operator.And, TypeClass.Dword, 1);
                            CodeMove(Accu, R_P_ACCU2);
                            CodeLoadConstant(Accu, 0);
                            return fpuReg;
                        case TypeClass.Byte:
                        case TypeClass.Word:
                        case TypeClass.Dword:
                        case TypeClass.Sint:
                        case TypeClass.Int:
                        case TypeClass.Dint:
                        case TypeClass.Usint:
                        case TypeClass.Uint:
                        case TypeClass.Udint:
                        case TypeClass.Time:
                        case TypeClass.Date:
                        case TypeClass.DateAndTime:
                        case TypeClass.TimeOfDay:
                        case TypeClass.Reference:
                        case TypeClass.Enum:
                        {
                            // The 32-bit value moves into P. Unsigned sources then clear ACC as
                            // the high half; signed sources instead emit the three sign
                            // instructions below.
                            if (IsSigned(tcFrom))
                            {
                                // We need to extend the sign into AccuP (PL and PH)
                                CodeMove(Accu, R_P_ACCU2);
                                Code(0x92, 0xa8);
                                Code(0xff, 0xbf);
                                Code(0xff, 0xaf);
                            }
                            else
                            {
                                CodeMove(Accu, R_P_ACCU2);
                                CodeLoadConstant(Accu, 0);
                            }
                            break;
                        }
                        default:
                        {
                            Assert(false, "Unsupported conversion!");
                            return fpuReg;
                        }
                    }
                    break;
                }
                default:
                    Assert(false, "Unsupported conversion!");
                    return fpuReg;
            }
            return fpuReg;
        }

        /// <summary>
        /// ACC takes an 8-bit add. An auxiliary register takes the 7-bit step form used elsewhere,
        /// so by must be at most 127; stepping register n by 1 emits 0xD8+n followed by 0x01.
        /// </summary>
        private void CodeIncrement(Register Reg, byte by)
        {
            Assert(Reg.loc != RegisterLoc.SP && Reg.loc != RegisterLoc.P && Reg.loc != RegisterLoc.XT,
                "Invalid register");
            Reg.InvalidateConstant();
            if (Reg.loc == RegisterLoc.ACC)
            {
                Code(0x09, by);
                return;
            }
            Assert(FitsIn7BitsUnsigned(by),"Invalid constant value");
            Code((byte)(0xd8 + Reg.Number), (byte)(by & 0x7f));
        }

        /// <summary>
        /// Generates code a fast memory copy routine for IEC Memcopy function.
        /// This code will not check if the source and destination memory ranges
        /// actually fit within accessible memory and does no range checking.
        /// </summary>
        /// <param name="RegSrc">Register holding the address of the memory source address.</param>
        /// <param name="RegDest">Register holding the address of the destination memory address.</param>
        /// <param name="uiSize">Memory size to move in bytes.</param>
        public void CodeMemcopy(Register RegSrc, Register RegDest, uint uiSize, TypeClass tc)
        {
            // Copies uiSize bytes one word per loop pass, counting the passes in XAR0. Each pass
            // reloads ACC with the word count, which is really emitted because DefineLabel cleared
            // the caches, compares it with XAR0 and exits on equality. 10 bytes give 5 passes. For
            // WSTRING the two terminator bytes are not copied, leaving 4 passes, and a terminating
            // zero word is stored after the loop.
            Assert(RegSrc.loc != RegisterLoc.ACC && RegSrc.loc != RegisterLoc.SP && RegSrc.loc != RegisterLoc.P
                && RegSrc.loc != RegisterLoc.XT, "Invalid source register for memcopy");
            Assert(RegDest.loc != RegisterLoc.ACC && RegDest.loc != RegisterLoc.SP && RegDest.loc != RegisterLoc.P
                && RegDest.loc != RegisterLoc.XT, "Invalid destination register for memcopy");
            Assert(uiSize != 0, "Invalid size for memcopy");
            Assert(tc != TypeClass.String, "Invalid type STRING");
            Assert(uiSize % 2 == 0, "Invalid size for memcopy");
            AppendComment("memcopy start");

            // WSTRING specific
            if (tc == TypeClass.Wstring)
            {
                uiSize -= 2;
            }
            uiSize >>= 1;
            R_XAR0_OFFSET.Use();
            CodeLoadConstant(R_XAR0_OFFSET, 0);
            string stStart = ((ICodeAdapter)Adapter).MakeUniqueLabel("__MemcopyStart__");
            string stEnd = ((ICodeAdapter)Adapter).MakeUniqueLabel("__MemcopyEnd__");
            DefineLabel(stStart);
            CodeLoadConstant(R_ACC, uiSize);
            Code(0x0f, (byte)R_XAR0_OFFSET.loc);
            CodeJump(TranslateCondition(Operator.Eq, false), stEnd);

            // If the count plus one fits 16 bits, each word is addressed as base plus XAR0 (the
            // 0x90 form CodeLocation also uses), and the source and destination registers stay
            // unchanged. Otherwise both are addressed at offset 0 and stepped by one word per
            // pass, so they end up past the copied data.
            bool bSmall = FitsIn16BitsUnsigned(uiSize + 1);

            byte by = 0;
            if (bSmall)
            {
                by = (byte)(0x90 + RegSrc.Number);
            }
            else
            {
                by = (byte)(0xc0 + RegSrc.Number);
            }
            Code(0x92, by);
            if (bSmall)
            {
                by = (byte)(0x90 + RegDest.Number);
            }
            else
            {
                by = (byte)(0xc0 + RegDest.Number);
            }
            Code(0x96, by);

            CodeIncrement(R_XAR0_OFFSET, 1);
            if (!bSmall)
            {
                CodeIncrement(RegSrc, 1);
                CodeIncrement(RegDest, 1);
            }
            CodeJump(stStart);
            DefineLabel(stEnd);
            if (tc == TypeClass.Wstring)
            {
                // add null termination
                Code(0x2b, by);
            }

            R_XAR0_OFFSET.Free();
            AppendComment("memcopy end");
        }


        /// <summary>
        /// Compares two zero-terminated 16-bit strings whose addresses are in ACC and Reg, one
        /// character per pass. ACC's address is copied to XAR5, both characters are loaded, and the
        /// loop ends at either terminator or at the first difference; the final comparison of the
        /// two characters becomes 1 or 0 in ACC using unsigned conditions. Reg is advanced along
        /// its string and loses its start address. "AB" against "AC" stops in the second pass on B
        /// and C.
        /// </summary>
        public void CodeStringCompare(Operator op, TypeClass tc, Register Reg)
        {
            Assert(Reg.loc != RegisterLoc.ACC && Reg.loc != RegisterLoc.SP && Reg.loc != RegisterLoc.P
                && Reg.loc != RegisterLoc.XT, "Invalid source register for memcopy");
            Assert(tc == TypeClass.Wstring, "Invalid string");

            AppendComment("string compare start");

            RegTemp2.Use();
            CodeMove(Accu, RegTemp2);

            string stStart = ((ICodeAdapter)Adapter).MakeUniqueLabel("__STRCMPSTART__");
            string stEnd = ((ICodeAdapter)Adapter).MakeUniqueLabel("__STRCMPEND__");

            DefineLabel(stStart);
            CodeLocation(Reg, 0);
            Code(0x93, CodeLocation(RegTemp2, 0));   // AL <= [RegTemp2]
            Code(0x92, CodeLocation(Reg, 0)); // AH <= [Reg1]
            Code(0x1b, 0xa8, (ushort)0); // CMP AH, #0
            CodeJump(TICondition.EQ, stEnd);
            Code(0x1b, 0xa9, (ushort)0); // CMP AL, #0
            CodeJump(TICondition.EQ, stEnd);
            CodeIncrement(RegTemp2, 1);
            CodeIncrement(Reg, 1);
            Code(0x55, 0xa9); // CMP AH, AL
            CodeJump(TICondition.EQ, stStart);

            DefineLabel(stEnd);
            RegTemp2.Free();
            Code(0x55, 0xa9); // CMP AH, AL
            CodeLoadCondition(TranslateCondition(op, false));
            AppendComment("string compare end");
        }


        /// <summary>
        /// Bit numbers 0 to 63 are split into a word offset and a bit within that word: bit 37
        /// reads word 2, bit 5, so the first byte becomes 0x45. ACC is zeroed first and the result
        /// is masked to one bit.
        /// </summary>
        public void CodeReadBit(Register RegAdr, int nBitNrParam)
        {
            Assert(nBitNrParam >= 0 && nBitNrParam <= 63, "Invalid bit number");
            Assert(RegAdr.loc != RegisterLoc.ACC, "Invalid register in bit access");

            ushort usOffset = (ushort)(nBitNrParam / 16);
            int iBits = nBitNrParam % 16;

            CodeLoadConstant(R_ACC, 0);
            byte byLoc = CodeLocation(RegAdr, usOffset);
            Code((byte)(0x40 | (byte)iBits), byLoc); // TBIT Bit is T
            Code((byte)0x56, (byte)0xbd, 0x01, (byte)0xa9); // AND AL, #1
            R_ACC.InvalidateConstant();
        }

        /// <summary>
        /// Uses the same split as CodeReadBit, with the bit index in the third byte of a set or a
        /// clear instruction: bit 18 writes bit 2 of word 1.
        /// </summary>
        public void CodeWriteBit(Register RegAdr, int nBitNrParam, bool bSet)
        {
            Assert(nBitNrParam >= 0 && nBitNrParam <= 63, "Invalid bit number");
            Assert(RegAdr.loc != RegisterLoc.ACC, "Invalid register in bit access");

            ushort usOffset = (ushort)(nBitNrParam / 16);
            int iBits = nBitNrParam % 16;
            byte byLoc = CodeLocation(RegAdr, usOffset);
            if (bSet)
            {
                Code((byte)0x56, (byte)0x0d, (byte)iBits, byLoc);
            }
            else
            {
                Code((byte)0x56, (byte)0x09, (byte)iBits, byLoc);
            }
        }

        /// <summary>
        /// ACC holds the flag's address on entry. It is moved to XAR6 and ACC is zeroed, then the
        /// two commented instructions leave a single-bit result in ACC.
        /// </summary>
        public void CodeTestAndSet()
        {
            R_XAR6_DATA.Use();
            CodeMove(R_ACC, R_XAR6_DATA);
            CodeLoadConstant(R_ACC, 0);
            Code(0x2b, 0x0d, 0x00, (byte)R_XAR6_DATA.loc);   // OR [R6], #1
            Code(0x56, 0xbd, 0x01, (byte)R_ACC.loc);   // AND AL, #1
            R_ACC.InvalidateConstant();
            R_XAR6_DATA.Free();
        }


        /// <summary>
        /// Compares ACC with Reg's location without changing either; the flags feed the following
        /// jump or condition load.
        /// </summary>
        public void CodeCompareAcc(Register Reg)
        {
            Assert(Reg.loc != RegisterLoc.ACC && Reg.loc != RegisterLoc.SP, "Invalid register");
            Code(0x0f, (byte)Reg.loc);    // CMP ACC, Reg
        }

        /// <summary>
        /// Packs Reg0 in bits 3 to 5 and Reg1 in bits 0 to 2, then appends a second 16-bit
        /// instruction, also marked as FPU. CodeOperatorFPU follows this with a condition load.
        /// </summary>
        public void CodeCompareFPU(FPURegister Reg0, FPURegister Reg1)
        {

            byte byRegs = (byte)((Reg0.Num << 3) + Reg1.Num);
            Instruction32 instr = Code(0xe6, 0x94, 0x00, byRegs);
            instr.bFPUInstruction = true;
            instr.DelaySlots = 0;
			Instruction16 instru = Code(0xad, 0x14);
            instru.bFPUInstruction = true;
            instru.DelaySlots = 0;

        }



        /// <summary>
        /// Compares the selector in ACC with the label value and jumps to stLabel when op holds.
        /// For 32-bit and narrower types the label value is in XAR6. For L integers the high halves
        /// are in ACC and XAR6 and the low halves in P and XAR7, and ACC is overwritten with P for
        /// the second comparison.
        /// </summary>
        public void CodeCaseLabel(Operator op, TypeClass tc, string stLabel)
        {
            Assert(IsReal(tc) == false, "Invalid type for case label");
            bool bSigned = IsSigned(tc);
            if (!IsLInteger(tc))
            {
                CodeCompareAcc(RegData);
                CodeJump(TranslateCondition(op, bSigned), stLabel);
                return;
            }
            // ELSE
            string LNextSectionStart;
            // Eq jumps to the next section on a mismatch in either half and to stLabel when both
            // halves match. Ne jumps to stLabel on the first mismatch and falls through when both
            // halves are equal.
            Operator opTemp;
            string LSwitchEnd, LCompareNext;
            switch (op)
            {
                case Operator.Eq:
                case Operator.Ne:
                case Operator.Eq_Compare:
                case Operator.Ne_Compare:
                    LNextSectionStart = ((ICodeAdapter)Adapter).MakeUniqueLabel("__LCompareEnd__");
                    opTemp = Operator.Ne;
                    string stTarget = LNextSectionStart;
                    if (op == Operator.Ne || op == Operator.Ne_Compare)
                    {
                        stTarget = stLabel;
                    }
                    CodeCompareAcc(RegData);
                    CodeJump(TranslateCondition(opTemp, bSigned), stTarget);
                    CodeMove(AccuP, Accu);
                    CodeCompareAcc(RegTemp);
                    CodeJump(TranslateCondition(opTemp, bSigned), stTarget);
                    if (stTarget == LNextSectionStart)
                    {
                        CodeJump(stLabel);
                    }
                    DefineLabel(LNextSectionStart);
                    break;
                case Operator.Le:
                case Operator.Lt:
                case Operator.Gt:
                case Operator.Ge:
                case Operator.Le_Compare:
                case Operator.Lt_Compare:
                case Operator.Gt_Compare:
                case Operator.Ge_Compare:
                    // Ordering is decided on the high halves with the type's signedness unless
                    // they are equal; only then are the low halves compared, always unsigned. For
                    // Lt with equal high halves and low halves 5 and 9, the jump is taken, since 5
                    // < 9 unsigned.
                    LSwitchEnd = ((ICodeAdapter)Adapter).MakeUniqueLabel("__LCompareEnd__");
                    LCompareNext = ((ICodeAdapter)Adapter).MakeUniqueLabel("__LCompareLow__");
                    CodeCompareAcc(RegData);
                    CodeJump(TranslateCondition(Operator.Eq, bSigned), LCompareNext);
                    CodeJump(TranslateCondition(op, bSigned), stLabel);
                    CodeJump(LSwitchEnd);
                    DefineLabel(LCompareNext);
                    CodeMove(AccuP, Accu);
                    CodeCompareAcc(RegTemp);
                    CodeJump(TranslateCondition(op, false), stLabel);
                    DefineLabel(LSwitchEnd);
                    break;

            }
        }


        /// <summary>
        /// Turns a flag condition into 1 or 0 in ACC without a label: XAR5 is set to 1, a short
        /// branch with distance 2 passes over the one-word load of 0 when the condition holds, and
        /// XAR5 is copied into ACC. The 0 load is really emitted because the cache holds 1 at that
        /// point; afterwards the cache is cleared, since the runtime value can be either.
        /// </summary>
        public void CodeLoadCondition(TICondition cond)
        {
            RegTemp2.Use();
            CodeLoadConstant(RegTemp2, 1);
            // Set ACC = 1 after this branch
            AppendInstruction(MakeShortBranch(cond, 2));
            CodeLoadConstant(RegTemp2, 0);
            RegTemp2.InvalidateConstant();
            CodeMove(RegTemp2, R_ACC);
            RegTemp2.Free();
        }


        /// <summary>
        /// true emits the set form and false the clear form.
        /// </summary>
        private void SetSignExtensionMode(bool bSet)
        {
            if (bSet)
            {
                Code(0x3b, 0x01);
            }
            else
            {
                Code(0x29, 0x01);
            }
        }


        /// <summary>
        /// Gets the byte for TI32 addressing mode.
        /// </summary>
        /// <param name="RegBase">The base address register to use.</param>
        /// <param name="usWordOffset">A constant offset.</param>
        /// <returns>The address.</returns>
        public byte CodeLocation(Register RegBase, ushort usWordOffset)
        {
            // Builds the addressing byte for the two-byte instructions. SP with an offset up to 63
            // gives 0x40 plus the offset; DP gives the bare offset up to 0x3F and only in DP mode.
            // Other registers give 0xC0 with the offset in bits 3 to 5 plus the register number
            // for offsets up to 7, so offset 5 on register n gives 0xE8+n. Larger offsets first
            // load XAR0 with the offset and return 0x90 plus the register number, so XAR0 is
            // overwritten whenever a base needs an offset above 7.
            Assert(RegBase.loc != RegisterLoc.ACC && RegBase.loc != RegisterLoc.P,
                "Invalid base register");

            if (RegBase == R_SP)
            {
                Assert(FitsIn6BitsUnsigned(usWordOffset), "Invalid stack offset");
                return (byte)(0x40 | (byte)usWordOffset);
            }
            if (RegBase == R_DP)
            {
                Assert(_bDPRegisterAddressing && usWordOffset <= 0x3f, "Invalid DP-Register usage");
                return (byte)(usWordOffset);
            }
            uint uiLoc = 0;
            if (usWordOffset <= 7)
            {
                uiLoc = 0xc0;
                BitHelper.SetBits(ref uiLoc, 3, 3, usWordOffset);
                uiLoc += RegBase.Number;
            }
            else
            {
                CodeLoadConstant(R_XAR0_OFFSET, usWordOffset);
                uiLoc = (uint)(0x90 + RegBase.Number);
            }
            return (byte)uiLoc;
        }

        /// <summary>
        /// Equality ignores signedness, while ordering picks the signed or unsigned variant. Any
        /// other operator gives VOID after an internal error.
        /// </summary>
        public TICondition TranslateCondition(Operator op, bool bSigned)
        {
            TICondition cond=TICondition.VOID;
            switch (op)
            {
                case Operator.Eq:
                case Operator.Eq_Compare:
                    cond = TICondition.EQ;
                    break;
                case Operator.Ne:
                case Operator.Ne_Compare:
                    cond = TICondition.NEQ;
                    break;
                case Operator.Lt:
                case Operator.Lt_Compare:
                    {
                        if (bSigned)
                        {
                            cond = TICondition.LT_SIGNED;
                        }
                        else
                        {
                            cond = TICondition.LT_UNSIGNED;
                        }
                        break;
                    }
                case Operator.Le:
                case Operator.Le_Compare:
                    {
                        if (bSigned)
                        {
                            cond = TICondition.LEQ_SIGNED;
                        }
                        else
                        {
                            cond = TICondition.LEQ_UNSIGNED;
                        }
                        break;
                    }
                case Operator.Gt:
                case Operator.Gt_Compare:
                    {
                        if (bSigned)
                        {
                            cond = TICondition.GT_SIGNED;
                        }
                        else
                        {
                            cond = TICondition.GT_UNSIGNED;
                        }
                        break;
                    }
                case Operator.Ge:
                case Operator.Ge_Compare:
                    {
                        if (bSigned)
                        {
                            cond = TICondition.GEQ_SIGNED;
                        }
                        else
                        {
                            cond = TICondition.GEQ_UNSIGNED;
                        }
                        break;
                    }
                default:
                {
                    Assert(false, "Illegal Operator");
                    break;
                }

            }
            return cond;
        }

        /// <summary>
        /// Reading this property marks XAR3 as used, so the epilog saves and restores it;
        /// GetInstancePointer uses the register directly without setting that flag.
        /// </summary>
        public Register InstancePointer
        {
            get
            {
                _bInstancePointerUsed = true;
                return R_XAR3_INST;
            }
        }

        public Register Accu
        {
            get
            {
                return R_ACC;
            }
        }


        /// <summary>
        /// P serves as the second 32-bit half of L values, holding the low part next to ACC.
        /// </summary>
        public Register AccuP
        {
            get
            {
                return R_P_ACCU2;
            }
        }


        /// <summary>
        /// XAR6; CodeCaseLabel expects the label value, or its high half for L integers, in this
        /// register.
        /// </summary>
        public Register RegData
        {
            get
            {
                return R_XAR6_DATA;
            }
        }


        /// <summary>
        /// XAR7; it also receives call targets held in ACC, and it holds the low half of L case
        /// labels.
        /// </summary>
        public Register RegTemp
        {
            get
            {
                return R_XAR7_TEMP;
            }
        }


        /// <summary>
        /// XAR5; CodeLoadCondition and CodeStringCompare take it internally, so no value held in it
        /// survives those calls.
        /// </summary>
        public Register RegTemp2
        {
            get
            {
                return R_XAR5_TEMP;
            }
        }


        public Register RegXT
        {
            get
            {
                return R_XT;
            }
        }

        public Register RegDP
        {
            get
            {
                return R_DP;
            }
        }

        /// <summary>
        /// Failures are reported through the adapter with an "Internal Error (C28x)" prefix. If the
        /// adapter does not accept the error, a message entry flagged false is embedded in the code
        /// instead. Assert does not stop the caller, so the code after a failed check still runs.
        /// </summary>
        public void Assert(bool bAssert, string stError)
        {
            if (bAssert == false)
            {
                if (((ICodeAdapter)Adapter).AddError("Internal Error (C28x): " + stError) == false)
                {
                    // internal error - should not occur
                    _code.AppendEntry(new MessageEntry("Internal Error (C28x): " + stError, false));
                }
            }
        }

        /// <summary>
        /// Uses the same reporting path without the internal-error prefix, for limits such as stack
        /// size or POU size.
        /// </summary>
        public void AddErrorMessage(string stError)
        {
            if (((ICodeAdapter)Adapter).AddError(stError) == false)
            {
                // internal error - should not occur
                _code.AppendEntry(new MessageEntry(stError, false));
            }
        }

        public void DefineBreakpoint(IExprement expr)
        {
            _code.DefineBreakpoint(expr);
        }

        /// <summary>
        /// Comment entries are created with the flag set to true, unlike the error entries from
        /// Assert, and only when the code list is kept.
        /// </summary>
        public void AppendComment(string stComment)
        {
            if (_bKeepCodeList)
            {
                _code.AppendEntry(new MessageEntry(stComment, true));
            }
        }

        private void AppendInstruction(Instruction32 instr)
        {
            _code.AppendEntry(instr);
        }

        /// <summary>
        /// Wraps the opcode in a new entry and returns it, so callers can set FPU flags, delay
        /// slots or relocation afterwards.
        /// </summary>
        private Instruction32 AppendInstruction(uint uiInstruction)
        {
            Instruction32 instr = new Instruction32(uiInstruction);
            _code.AppendEntry(instr);
            return instr;
        }


        private Instruction16 AppendInstruction(ushort usInstruction)
        {
            Instruction16 instr = new Instruction16(usInstruction);
            _code.AppendEntry(instr);
            return instr;
        }


        /// <summary>
        /// Packs by1 into the high byte and the register location into the low byte of one 16-bit
        /// instruction.
        /// </summary>
        private Instruction16 Code(byte by1, RegisterLoc regLoc32)
        {
            ushort us = (ushort)((by1 << 8) | (byte)regLoc32);
            return AppendInstruction(us);
        }

        /// <summary>
        /// Builds a 32-bit word with by1 and by2 in the top bytes and us as the low half: 0x28,
        /// 0xBD and 0x1234 give 0x28BD1234.
        /// </summary>
        private Instruction32 Code(byte by1, byte by2, ushort us)
        {
            uint ui = ((uint)by1 << 24) | ((uint)by2 << 16) | us;
            return AppendInstruction(ui);
        }
        /// <summary>
        /// Four bytes, most significant first.
        /// </summary>
        private Instruction32 Code(byte by1, byte by2, byte by3, byte by4)
        {
            uint ui = ((uint)by1 << 24) | ((uint)by2 << 16) | ((uint)by3 << 8) | by4;
            return AppendInstruction(ui);
        }
        private Instruction32 Code(byte by1, byte by2, byte by3, RegisterLoc loc32)
        {
            uint ui = ((uint)by1 << 24) | ((uint)by2 << 16) | ((uint)by3 << 8) | (byte)loc32;
            return AppendInstruction(ui);
        }

        /// <summary>
        /// Two bytes, most significant first: 0xFE and 0x0A give 0xFE0A.
        /// </summary>
        private Instruction16 Code(byte by1, byte by2)
        {
            ushort us = (ushort)((by1 << 8) | by2);
            return AppendInstruction(us);
        }

        /// <summary>
        /// Appends a fully formed 16-bit opcode, such as those PrepareDPRegister builds.
        /// </summary>
        private Instruction16 Code16(ushort us)
        {
            return AppendInstruction(us);
        }


        /// <summary>
        /// Puts the condition in bits 16 to 19 and the 16-bit distance in the low half of the base
        /// 0x56C00000: condition 3 with distance 10 gives 0x56C3000A.
        /// </summary>
        public static uint MakeLongBranch(TICondition condition,
            short sDistance)
        {
            uint ui = 0x56c00000;
            BitHelper.SetBits(ref ui, 16, 4, (uint)condition);
            BitHelper.SetBits(ref ui, 0, 16, (uint)sDistance);
            return ui;
        }

        /// <summary>
        /// EQ, condition value 0, TC and NTC take the 0xE000 form with nibble C, D, E or F in bits
        /// 8 to 11; every other condition takes the 0x6000 form with its own value in that nibble.
        /// The distance fills the low byte, so EQ with distance 2 gives 0xEC02.
        /// </summary>
        public static ushort MakeShortBranch(TICondition condition,
            sbyte byDistance)
        {
            uint ui = 0;
            if (condition == TICondition.EQ || (int)condition == 0 ||
                condition == TICondition.TC || condition == TICondition.NTC)
            {
                ui = 0xe000;
                byte byTemp = 0;
                if (condition == TICondition.EQ)
                {
                    byTemp = 0xC;
                }
                else if ((int)condition == 0)
                {
                    byTemp = 0xD;
                }
                else if (condition == TICondition.TC)
                {
                    byTemp = 0xE;
                }
                else if (condition == TICondition.NTC)
                {
                    byTemp = 0xF;
                }
                BitHelper.SetBits(ref ui, 8, 4, byTemp);
            }
            else
            {
                ui = 0x6000;
                BitHelper.SetBits(ref ui, 8, 4, (uint)condition);
            }
            BitHelper.SetBits(ref ui, 0, 8, (uint)byDistance);
            return (ushort)ui;
        }

        /// <summary>
        /// BOOL always counts as 2 bytes, and BIT only when bVersionGreaterEqualV35210 is set.
        /// Every other size comes from the adapter and must be greater than 1, so single-byte sizes
        /// raise an internal error here.
        /// </summary>
        public int GetTypeSize(TypeClass tc)
        {
            if (tc == TypeClass.Bool)
            {
                return 2;
            }
            if (tc == TypeClass.Bit && _codegen.bVersionGreaterEqualV35210)
            {
                return 2;
            }
            int iSize = ((ICodeAdapter)Adapter).GetTypeSize(tc);
            Assert(iSize > 1, "Invalid type size");
            return iSize;
        }


        public bool IsSigned(TypeClass tc)
        {
            return ((ICodeAdapter)Adapter).IsSigned(tc);
        }

        /// <summary>
        /// L types need ACC and P together.
        /// </summary>
        public bool Use2Reg(TypeClass tc)
        {
            return IsLType(tc);
        }

        /// <summary>
        /// Only REAL goes to FPU registers, and only when the target has an FPU; LREAL does not.
        /// </summary>
        public bool UseFPU(TypeClass tc)
        {
            return FPU && tc == TypeClass.Real;
        }

        public bool IsLType(TypeClass tc)
        {
            return ((ICodeAdapter)Adapter).IsLType(tc);
        }

        public bool IsReal(TypeClass tc)
        {
            return ((ICodeAdapter)Adapter).IsReal(tc);
        }

        public bool IsScalar(TypeClass tc)
        {
            return ((ICodeAdapter)Adapter).IsScalar(tc);
        }

        public bool IsString(TypeClass tc)
        {
            return ((ICodeAdapter)Adapter).IsString(tc);
        }

        /// <summary>
        /// L types that are not reals: the 64-bit values that travel in ACC and P.
        /// </summary>
        public bool IsLInteger(TypeClass tc)
        {
            return (((ICodeAdapter)Adapter).IsLType(tc) && !((ICodeAdapter)Adapter).IsReal(tc));
        }

        /// <summary>
        /// Only the eleven listed registers are cleared; SP and DP have no entry in _regList.
        /// </summary>
        private void InvalidateConstants()
        {
            foreach (Register reg in _regList)
            {
                reg.InvalidateConstant();
            }
        }


        /// <summary>
        /// True up to 0x3FFFFF, the range of the 22-bit immediate in CodeLoadConstant.
        /// </summary>
        private bool FitsIn22BitsUnsigned(uint ui)
        {
            return (0xFFC00000 & ui) == 0;
        }


        /// <summary>
        /// True for 0 to 127. A negative value cast to uint fails, which is why callers pass
        /// Math.Abs for backward steps.
        /// </summary>
        private bool FitsIn7BitsUnsigned(uint ui)
        {
            return (0xFFFFFF80 & ui) == 0;
        }


        /// <summary>
        /// True for 0 to 63, the range of the SP-relative and DP offsets.
        /// </summary>
        public bool FitsIn6BitsUnsigned(uint ui)
        {
            return (0xFFFFFFc0 & ui) == 0;
        }


        /// <summary>
        /// True for 0 to 255.
        /// </summary>
        private bool FitsIn8BitsUnsigned(uint ui)
        {
            return (0xFFFFFF00 & ui) == 0;
        }


        /// <summary>
        /// True when the value, read as a 32-bit two's-complement number, lies in -32768 to 32767,
        /// that is when the top 17 bits are all zero or all one: (uint)-5 = 0xFFFFFFFB passes,
        /// 0x8000 fails.
        /// </summary>
        public bool FitsIn16BitsSigned(uint ui)
        {
            uint uiSignified = (0xFFFF8000 & ui);
            if (uiSignified == 0xffff8000 || uiSignified == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for 0 to 0xFFFF; a negative number cast to uint fails.
        /// </summary>
        public bool FitsIn16BitsUnsigned(uint ui)
        {
            return (0xffff0000 & ui) == 0;
        }

        /// <summary>
        /// True for 0 to 0x7FFF.
        /// </summary>
        public bool FitsIn15BitsUnsigned(uint ui)
        {
            return (0xffff8000 & ui) == 0;
        }

        /// <summary>
        /// Read from the code generator on every access.
        /// </summary>
        private bool FPU
        {
            get
            {
                return _codegen.FPU;
            }
        }

        /// <summary>
        /// Without an FPU an internal error is raised and null is returned.
        /// </summary>
        public FPURegister AllocateFPURegister()
        {
            if (FPU)
            {
                return _fpuRegMan.AllocateRegister();
            }
            Assert(false, "No floating point unit");
            return null;
        }

        /// <summary>
        /// Returns the register to the manager; without an FPU only the internal error is raised.
        /// </summary>
        public void FreeFPURegister(FPURegister Reg)
        {
            if (FPU)
            {
                _fpuRegMan.FreeRegister(Reg);
            }
            else
            {
                Assert(false, "No floating point unit");
            }
        }
        /// <summary>
        /// The eleven general registers in constructor order; drives reset, leak checks and cache
        /// invalidation.
        /// </summary>
        private List<Register> _regList = new List<Register>();

        /* Data*/

        private GlobalDataInfo _globInfo = new GlobalDataInfo();
        // subregisters and bits
        private Register R_ACC;
        /// <summary>
        /// Scratch register for large offsets: CodeLocation, GetFramePointer, GetInstancePointer
        /// and GetStackPointer overwrite it, and CodeMemcopy uses it as loop counter.
        /// </summary>
        private Register R_XAR0_OFFSET;
        /// <summary>
        /// Receives the debug handler pointer on system entry.
        /// </summary>
        private Register R_XAR1_BREAKPOINT;
        /// <summary>
        /// Set from SP in the prolog and restored from the stack in the epilog.
        /// </summary>
        private Register R_XAR2_FRAME;
        /// <summary>
        /// Saved by the epilog only when EverUsed or _bInstancePointerUsed is set.
        /// </summary>
        private Register R_XAR3_INST;
        /// <summary>
        /// Global data pointer; its current target is tracked in _globInfo rather than in its
        /// constant cache.
        /// </summary>
        private Register R_XAR4_GLOBAL;
        /// <summary>
        /// Handed out as RegTemp2.
        /// </summary>
        private Register R_XAR5_TEMP;
        /// <summary>
        /// Handed out as RegData; CodeTestAndSet also uses it for the flag address.
        /// </summary>
        private Register R_XAR6_DATA;
        /// <summary>
        /// Handed out as RegTemp; many helpers take it briefly between Use and Free.
        /// </summary>
        private Register R_XAR7_TEMP;
        /// <summary>
        /// Kept out of _regList, so it is never reset, leak-checked or cache-cleared.
        /// </summary>
        private Register R_SP;
        /// <summary>
        /// Holds the low half of L values next to ACC.
        /// </summary>
        private Register R_P_ACCU2;
        private Register R_XT;
        private Register R_DP;
        /// <summary>
        /// Null when the code generator has no FPU.
        /// </summary>
        private FPURegisterManager _fpuRegMan;

        /// <summary>
        /// Words on the stack from locals plus recorded pushes; must be zero at EndGeneration.
        /// </summary>
        private int _nStack;
        /// <summary>
        /// Words from recorded pushes only; CodeAllocateStack leaves it unchanged.
        /// </summary>
        private int _nCodegenStack;
        /// <summary>
        /// Peak of _nCodegenStack in the current POU, reported in bytes by EndGeneration.
        /// </summary>
        private int _nMaxCodegenStack;
        /// <summary>
        /// Set by the InstancePointer getter and cleared by StartGeneration.
        /// </summary>
        private bool _bInstancePointerUsed;
        /// <summary>
        /// Placeholder entry created in the prolog and filled with register saves by the epilog.
        /// </summary>
        private MultipleInstruction _miProlog;
    }
}
