/*
 * Drives Cortex-M3 code generation for one program unit at a time, turning front-end requests into
 * 16- or 32-bit instructions held in m_code. Setup reads target settings into m_Options and
 * _FPUType, and Initialize builds the register pool from them. Per unit, GeneratePOUProlog starts
 * a fresh m_code and resets state, the front end emits jumps, labels and loads, GeneratePOUEpilog
 * fills the register-save placeholders and closes the frame, and GenerateCode runs the relocation
 * passes and produces the output. Across these calls the class tracks the base address held in
 * R_GP, a running stack depth and a pending constant table.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Utilities;
using System.Collections;

namespace PELTELOR.ElreVia.CodeCortexM3
{
    [TypeGuid("{66F31C7B-3DF3-4493-9C8C-546FC2F5FBF6}")] 
    public partial class CodeCortexM3 : IRiscBackEnd6, IRiscBackEndDirectCall, ICodeRelocater2, IRiscBackEndExceptionInfo
    {
        
        #region INITIALIZING

        #region Properties

        /// <summary>
        /// Front end passed to Initialize, used to create the register manager and each unit's code
        /// object.
        /// </summary>
        private IRiscFrontEnd FrontEnd
        {
            get { return m_frontend; }
        }
        public ICodeAdapter Adapter
        {
            get { return m_adapter; }
        }

        /// <summary>
        /// Each version flag below is false while no compiler version manager is set, which holds
        /// until Initialize has run. Otherwise it compares the version chosen for compilation
        /// against a fixed threshold.
        /// </summary>
        public bool bVersionGreaterEqualV34120
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v34120;
            }
        }
        public bool bVersionGreaterEqualV34200
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v34200;
            } 
        }
        public bool bVersionGreaterEqualV34570
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v34570;
            }
        }
        public bool bVersionGreaterEqualV35000
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v35000;
            }
        }
        public bool bVersionGreaterEqualV35100
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v35100;
            }
        }
        public bool bVersionGreaterEqualV35120
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v35120;
            }
        }
        public bool bVersionGreaterEqualV35200
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v35200;
            }
        }
        public bool bVersionGreaterEqualV35400
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v35400;
            }
        }



        #endregion

        /// <summary>
        /// A null settings object leaves every option unchanged. The version-gated branches here
        /// only take effect once Initialize has set m_compman; before that they are skipped.
        /// </summary>
        public void Setup(PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings targetSettings)
        {
            if (targetSettings == null)
                return;

            m_Options.MotorolaByteOrder = targetSettings.GetBoolValue(CGConstants.TRG_MOTOROLABYTEORDER,
                                                                      false);
            // When the FPU setting is false, _FPUType is not touched and keeps its current value.
            if (targetSettings.GetBoolValue(CGConstants.TRG_FPU, false))
            {
                _FPUType = FPUType.Double;
            }

            // Single precision can only replace Double, so an FPU must already be enabled for the
            // precision setting to matter.
            if (_FPUType == FPUType.Double && bVersionGreaterEqualV35400)
            {
                string floatPoint = targetSettings.GetStringValue("codegenerator\\floating-point-precision", "");
                if (!string.IsNullOrEmpty(floatPoint) && floatPoint == "single")
                    _FPUType = FPUType.Single;
            }

            // Defaults to 4 bytes. GeneratePOUEpilog pads the saved-register list to an even count
            // when this is above 4.
            m_nStackAlignment = targetSettings.GetIntValue("memory-layout\\stack-alignment", 4);

            if (bVersionGreaterEqualV35200)
            {
                string stReservedRegisters = targetSettings.GetStringValue(CGConstants.TRG_RESERVED_REGISTERS, "");

                if (stReservedRegisters != string.Empty)
                {
                    // The string holds register numbers separated by commas, for example "8,10"
                    // gives { 8, 10 }. An entry that fails to parse raises no error; its slot
                    // keeps the array's default value.
                    String[] stRegisters = stReservedRegisters.Split(new char[] { ',' });
                    uint[] registers = new uint[stRegisters.Length];

                    for (int i = 0; i < stRegisters.Length; ++i)
                    {
                        try
                        {
                            registers[i] = uint.Parse(stRegisters[i]);
                        }
                        catch { }
                    }
                    m_Options.ReservedRegisters = registers;
                }
            }
        }

        /// <summary>
        /// Reads _FPUType and m_Options.ReservedRegisters as Setup left them, so the FPU bank and
        /// the reserved-register filter depend on what Setup stored before this call.
        /// </summary>
        public void Initialize(IRiscFrontEnd frontend,
                                        ICodeAdapter adapter,
                                        IScope scope)
        {
            // Looked up on every call; the version flags read it and return false while it is
            // null.
            m_compman = (ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager);

            m_frontend = frontend;
            m_adapter = adapter;
            m_scope = scope;

            m_RegMan = FrontEnd.CreateDefaultRegisterManager();

            m_16Bit = new Code16Bit(this);

            // The registers from here to R_PC get fixed roles and are not added to the allocation
            // pool at this point. R_PRM is added last, below.
            R_PRM = m_RegMan.CreateRegister(0,
                                              RegisterType.Standard);

            R_GP = m_RegMan.CreateRegister(6,
                                              RegisterType.Standard);

            R_FP = m_RegMan.CreateRegister(7,
                                              RegisterType.Standard);

            R_IP = m_RegMan.CreateRegister(9,
                                              RegisterType.Standard);

            R_BP = m_RegMan.CreateRegister(11,
                                              RegisterType.Standard);
            
            R_SP = m_RegMan.CreateRegister(13,
                                              RegisterType.Standard);

            R_LR = m_RegMan.CreateRegister(14,
                                              RegisterType.Standard);

            R_PC = m_RegMan.CreateRegister(15,
                                              RegisterType.Standard);
            
            // General Registers
            m_RegMan.AddRegister(m_RegMan.CreateRegister(4,
                                                         RegisterType.Standard));

            m_RegMan.AddRegister(m_RegMan.CreateRegister(5,
                                                         RegisterType.Standard));

            m_RegMan.AddRegister(m_RegMan.CreateRegister(1,
                                                         RegisterType.Standard));
            
            m_RegMan.AddRegister(m_RegMan.CreateRegister(2,
                                                          RegisterType.Standard));

            m_RegMan.AddRegister(m_RegMan.CreateRegister(3,
                                                          RegisterType.Standard));

            m_RegMan.AddRegister(m_RegMan.CreateRegister(8,
                                                          RegisterType.Standard));
            
            m_RegMan.AddRegister(m_RegMan.CreateRegister(10,
                                                          RegisterType.Standard));

            R_TEMP = m_RegMan.CreateRegister(12,
                                              RegisterType.Standard);
            
            m_RegMan.AddRegister(R_TEMP);

            m_RegMan.AddRegister(R_PRM);

            ArrayList regList = m_RegMan.GetRegisterList(RegisterType.Standard);

            // Walks backwards so that Remove does not shift entries that have not been visited
            // yet.
            for (int i = regList.Count - 1; i >= 0; i--)
            {
                IRegister reg = regList[i] as IRegister;

                if (m_Options.IsReservedRegister(reg.Num))
                {
                    regList.Remove(reg);
                }
            }

            // FPU Registers
            if (_FPUType != FPUType.None)
            {
                // Registers 16 to 31 are added before 0 to 15. The epilog's FPU range scan handles
                // a used set that spans both halves.
                for (uint r = 16; r < 32; r++)
                {
                    IRegister fpuReg = m_RegMan.CreateRegister(r, RegisterType.FPU);

                    m_RegMan.AddRegister(fpuReg);
                }

                for (uint r = 0; r < 16; r++)
                {
                    IRegister fpuReg = m_RegMan.CreateRegister(r, RegisterType.FPU);

                    m_RegMan.AddRegister(fpuReg);
                }
            }
        }

        public IRiscOptions Options
        {
            get { return m_Options; }
        }

        /// <summary>
        /// From the version threshold upward, the debug handler that the prolog loads for system
        /// entries is always linked.
        /// </summary>
        public string[] FunctionsToLinkAlways
        {
            get
            {
                if (bVersionGreaterEqualV35000)
                    return new string[1]{ "SysCpuDebugHandler" };
                else
                    return new string[0];
            }
        }

        public int StackDisplacement
        {
            // The same 8 bytes that the prolog records for its push of R_FP and R_LR.
            get { return 8; }
        }

        public int ParameterDisplacement
        {
            get { return 0; }
        }

        public bool MotorolaByteOrder
        {
            get { return m_Options.MotorolaByteOrder; }
        }

        #endregion

        #region MEMBERS: IRiscBackEnd

        public void DefineBreakpoint(IExprement expr)
        {
            m_code.DefineBreakpoint(expr);
        }

        public void AppendComment(string stComment)
        {
            m_code.AppendEntry(new StringEntry(StringEntryType.Comment, ";" + stComment));
        }

        /// <summary>
        /// The error goes to the adapter first. Only when AddError returns false is it written into
        /// the generated code as an error entry.
        /// </summary>
        public void Assert(bool bAssert, string stError)
        {
            if (!bAssert)
            {
                if (!Adapter.AddError("Internal Error (CortexM3): " + stError))
                {
                    m_code.AppendEntry(new StringEntry(StringEntryType.Error, "Internal Error (Cortex-M3): " + stError));
                }
            }
        }

        /// <summary>
        /// REAL with an FPU gets one FPU register and LREAL with an FPU gets an FPU pair. Other
        /// L-types get two standard registers linked through PartnerReg, and everything else gets
        /// one standard register.
        /// </summary>
        public IRegister AllocateRegister(TypeClass tc)
        {
            if (tc == TypeClass.REAL && bFPU(tc))
            {
                return m_RegMan.AllocateRegister(RegisterType.FPU);
            }
            else if (tc == TypeClass.LREAL && bFPU(tc))
            {
                return m_RegMan.AllocateRegisterPair(RegisterType.FPU, true);
            }
            else if (Adapter.IsLType(tc))
            {
                IRegister Reg1 = m_RegMan.AllocateRegister(RegisterType.Standard);
                IRegister Reg2 = m_RegMan.AllocateRegister(RegisterType.Standard);

                // The returned register carries its partner. If R4 and R5 are allocated, Motorola
                // order returns R5 with R4 as partner; otherwise R4 is returned with R5 as
                // partner.
                if (MotorolaByteOrder)
                {
                    if (Reg1.Num > Reg2.Num)
                    {
                        Reg1.PartnerReg = Reg2;
                        return Reg1;
                    }
                    else
                    {
                        Reg2.PartnerReg = Reg1;
                        return Reg2;
                    }
                }
                else
                {
                    if (Reg1.Num > Reg2.Num)
                    {
                        Reg2.PartnerReg = Reg1;
                        return Reg2;
                    }
                    else
                    {
                        Reg1.PartnerReg = Reg2;
                        return Reg1;
                    }

                }
            }
            else
            {
                return m_RegMan.AllocateRegister(RegisterType.Standard);
            }
        }

        public void FreeRegister(IRegister Reg)
        {
            m_RegMan.FreeRegister(Reg);
        }

        /// <summary>
        /// Called to check that every allocated register was freed. A failing check reports an
        /// internal error and returns false.
        /// </summary>
        public bool CheckRegisterManager()
        {
            if (!m_RegMan.CheckState())
            {
                Assert(false, "Register not freed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reading this property marks R_IP as used, and GeneratePOUEpilog then adds it to the
        /// saved registers. Code that only needs the register without saving it should still go
        /// through here.
        /// </summary>
        public IRegister InstancePointer
        {
            get
            {
                m_bInstancePointerUsed = true;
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

        /// <summary>
        /// This overload never provides a base register; it returns null with offset -1.
        /// </summary>
        public IRegister GetGlobalDataPointer(int nAddress, int iArea, out int nOffset)
        {
            nOffset = -1;
            return null;
        }

        public static bool FitsInGlobalOffset(int nOffset)
        {
            if (FitsInOffset12U(nOffset) || FitsInOffset8(nOffset))
                return true;

            return false;
        }

        /// <summary>
        /// Reuses R_GP when the current area is valid and the address lies within reach of the base
        /// loaded earlier. Otherwise it loads a new base and records it, so later requests near
        /// that address need no reload.
        /// </summary>
        public IRegister GetGlobalDataPointer(TypeClass tc, int nAddress, int iArea, out int nOffset)
        {
            int nStart;
            if (m_globaldatainfo.IsAreaValid(iArea))
            {
                // Distance from the base currently in R_GP; FPU reals need it 4-aligned and within
                // PC-offset reach, while other types use FitsInGlobalOffset.
                nStart = nAddress - m_globaldatainfo.CurrentLoadedAddress;

                if (Adapter.IsReal(tc) && bFPU(tc))
                {
                    Assert(nAddress % 4 == 0, "Unaligned address");
                    if (nStart % 4 == 0 && FitsInPCOffset(nStart, true))
                    {
                        nOffset = nStart;
                        return R_GP;
                    }
                }
                else if (FitsInGlobalOffset(nStart))
                {
                    nOffset = nStart;
                    return R_GP;
                }
            }

            nOffset = 0;
            // nOffset starts as the gap between the requested address and its 4-aligned form. It
            // is passed by ref, so CodeLoadAddressConstant may adjust it before it is returned.
            int nNewStartAddress = (int)Align((uint)nAddress, 4);
            nOffset = nAddress - nNewStartAddress;
            ConstantTableEntry entry = CodeLoadAddressConstant((uint)nNewStartAddress, R_GP, iArea, -1, ref nOffset);
            // Stores the constant actually loaded as the new base for this area, which lets the
            // next call take the fast path above.
            m_globaldatainfo.SetCurrent((int)entry.Constant, iArea);
            return R_GP;
        }

        /// <summary>
        /// Starts a new unit and replaces m_code, so every emission call must come after this and
        /// before GeneratePOUEpilog. All per-unit state is cleared here: the constant tables, R_GP
        /// tracking, register use, the instance-pointer flag, the stack counters and the
        /// direct-call flag.
        /// </summary>
        public void GeneratePOUProlog(bool bSystemEntry, int nStackSize, int iArea, ICompiledPOU cpou)
        {
            _constantTableOld = null;
            _constantTableNew = null;

            m_code = FrontEnd.CreateDefaultCompiledCode() as IRiscCompiledCode2;

            m_globaldatainfo.Invalidate();
            m_RegMan.Reset();
            m_bInstancePointerUsed = false;
            m_nCodegenStack = 0;
            m_nMaxCodegenStack = 0;
            _bDoDirectCall = false;

            // R_LR is incremented by 1 before it is saved.
            CodeOperatorConst(Operator.Addition,
                              TypeClass.DWORD,
                              R_LR,
                              1,
                              ref R_LR,
                              false);

            Code16Bit Coder = m_16Bit;

            // Each push and pop tries the 16-bit encoder first and falls back to a 32-bit
            // instruction only when it declines.
            if (!Coder.CodePush(R_FP, R_LR))
            {
                AppendInstruction(MakePush(R_FP, R_LR));
            }

            // Every push and pop is matched by a RecordCodegenStack call. The epilog asserts that
            // the balance returns to zero.
            RecordCodegenStack(8);

            CodeMove(R_SP, R_FP);

            if (nStackSize > 0)
            {
                // R_TEMP serves as scratch for the stack adjustment, and GeneratePOUEpilog frees
                // the same size with it.
                CodeAllocateStack(nStackSize, R_TEMP);
            }

            // Placeholder whose index is kept; GeneratePOUEpilog overwrites it with the push of
            // the registers the body used, which is only known then.
            m_nPrologPushInstruction = AppendInstruction(new Instruction32(NOP));
            
            if (_FPUType != FPUType.None)
            {
                // A second placeholder for saving FPU registers, present only when an FPU is
                // configured.
                m_nPrologFPUPushInstruction = AppendInstruction(new Instruction32(NOP));
            }

            // Skipped for the unit named __RELOCATE__CODE. Otherwise, when exactly one
            // SysCpuDebugHandler signature exists, the address of its data location is loaded into
            // R_BP and then the DWORD stored there replaces it.
            if (bSystemEntry && cpou.Name != "__RELOCATE__CODE")
            {
                ISignature[] debugger = m_scope.FindSignature("SysCpuDebugHandler");

                if (debugger != null && debugger.Length == 1)
                {
                    int nOffset = 0;
                    CodeLoadAddressConstant((uint)debugger[0].FPDataLocation.Offset,
                        R_BP,
                        debugger[0].FPDataLocation.Area,
                        -1,
                        ref nOffset);

                    CodeLoad(TypeClass.DWORD,
                        R_BP,
                        null,
                        0,
                        R_BP,
                        0);
                }
            }
        }

        /// <summary>
        /// Must follow the body's code and the matching GeneratePOUProlog, whose placeholder
        /// indices it patches.
        /// </summary>
        public void GeneratePOUEpilog(bool bSystemExit, int nStackSize)
        {
            uint nRegistersCount = 0;
            if (_FPUType != FPUType.None)
            {
                ArrayList regList = m_RegMan.GetRegisterList(RegisterType.FPU);

                // uint.MaxValue marks that no used FPU register has been seen. nStart takes the
                // first used register in list order and nEnd the last.
                uint nStart = uint.MaxValue;
                uint nEnd = uint.MaxValue;

                foreach (IRegister reg in regList)
                {
                    // Below the version threshold, system-exit units save only callee-saved
                    // registers.
                    if (!bVersionGreaterEqualV34120 && bSystemExit && !IsCalleeSavedRegister(reg))
                        continue;

                    if (!reg.EverUsed)
                        continue;

                    if (nStart == uint.MaxValue)
                    {
                        nStart = reg.Num;
                    }

                    nEnd = reg.Num;
                }

                if (nStart != uint.MaxValue)
                {
                    uint nRegistersInList = nEnd - nStart + 1;

                    // A start above the end means the used registers cross from the 16–31 half
                    // into 0–15. For example, a list yielding 20 and then 3 saves all 32 registers
                    // from 0; a list yielding 17 and then 19 saves 17..19, a count of 3.
                    if (nStart > nEnd)
                    {
                        nStart = 0;
                        nEnd = 31;
                        nRegistersInList = 32;
                    }

                    // The push goes into the prolog's FPU placeholder and the matching pop is
                    // appended here, before the standard registers are restored.
                    m_code.InstructionList[m_nPrologFPUPushInstruction] = new Instruction32(GetPushPopFPURegs(true, R_SP, nStart, nRegistersInList));
                    AppendInstruction(GetPushPopFPURegs(false, R_SP, nStart, nRegistersInList));

                    nRegistersCount += nRegistersInList;
                }
            }

            ArrayList l = m_RegMan.GetRegisterList(RegisterType.Standard);

            _regList.Clear();

            foreach (IRegister reg in l)
            {
                if (!bVersionGreaterEqualV34120 && bSystemExit && !IsCalleeSavedRegister(reg))
                    continue;

                if (!reg.EverUsed)
                    continue;

                _regList.Add(reg);
            }

            // Set when InstancePointer was read during the unit.
            if (m_bInstancePointerUsed)
            {
                _regList.Add(R_IP);
            }

            // System exits also save R_GP, R_PRM and R_BP when they are callee-saved, since they
            // are never counted as used from the pool.
            if (bSystemExit)
            {
                if (IsCalleeSavedRegister(R_GP))
                {
                    _regList.Add(R_GP);
                }

                if (IsCalleeSavedRegister(R_PRM))
                {
                    _regList.Add(R_PRM);
                }

                if (IsCalleeSavedRegister(R_BP))
                {
                    _regList.Add(R_BP);
                }
            }

            nRegistersCount += (uint)_regList.Count;

            // Keeps the total of saved registers even when the stack alignment is above 4. For
            // example, three standard registers and no FPU registers get R_FP added, making four.
            if (m_nStackAlignment > 4 && (nRegistersCount % 2) != 0)
            {
                _regList.Add(R_FP);
            }

            if (_regList.Count > 0)
            {
                RecordCodegenStack(_regList.Count * 4);
                
                #region NEW CODE
                UInt16 c16;
                if (m_16Bit.MakePush(out c16, _regList.ToArray()))
                {
                    // The push replaces the standard-register placeholder in the prolog, in 16-bit
                    // form when the encoder accepts the list.
                    m_code.InstructionList[m_nPrologPushInstruction] = new Instruction16(c16);
                }
                else
                {
                    m_code.InstructionList[m_nPrologPushInstruction] = new Instruction32(MakePush(_regList.ToArray()));
                }

                #endregion

                
                #region NEW CODE
                // The pop is appended in reverse order to the prolog: standard registers, then
                // stack release, then R_FP with R_PC.
                if (!m_16Bit.CodePop(_regList.ToArray()))
                {
                    AppendInstruction(MakePop(_regList.ToArray()));
                }
                
                #endregion


                RecordCodegenStack(-(_regList.Count * 4));
            }

            if (nStackSize > 0)
            {
                CodeFreeStack(nStackSize, R_TEMP);
            }

            Code16Bit Coder = m_16Bit;

            // Popping the saved R_LR value into R_PC returns from the unit.
            if (!Coder.CodePop(R_FP, R_PC))
            {
                AppendInstruction(MakePop(R_FP, R_PC));
            }
           
            RecordCodegenStack(-8);

            // The pending constant table goes after the final pop into R_PC, so it is emitted
            // without a branch around it and starts at the current offset.
            if (_constantTableNew != null)
            {
                _constantTableNew.WithBranch = false;
                _constantTableNew.StartAddress = ((IRiscCompiledCode)m_code).CurrentOffset;
                ((IRiscCompiledCode)m_code).AppendEntry(_constantTableNew);
            }

            ICompiledPOU5 cpou = Adapter.CurrentPOU as ICompiledPOU5;

            // The deepest stack reached while generating code is handed to the current unit.
            cpou.CodeGeneratorStackSize = m_nMaxCodegenStack;

            Assert(m_nCodegenStack == 0, "Stack not clear");

            _constantTableNew = null;
            _constantTableOld = null;

            m_RegMan.Reset();
            m_bInstancePointerUsed = false;
        }

        /// <summary>
        /// Runs after the epilog and rewrites m_code in four passes, in this order: jumps,
        /// constant-table offsets, then optimizing and resolving relocation loads. After that,
        /// Generate is called.
        /// </summary>
        public ICompiledCode GenerateCode(ICompiledPOU cpou)
        {
            #region RELOCATION
            OptimizeJumpInstructions();

            CorrectConstatTableOffsets();

            OptimizeRelocationLoads();
            ResolveRelocationLoads();
            #endregion

            ((IRiscCompiledCode)m_code).Generate(cpou);
            
            return m_code;
        }

        public void CodeJump(IRegister RegCond, string stLabel, bool bJumpIfFalse)
        {
            CodeJump(RegCond, stLabel, bJumpIfFalse, true);
        }

        /// <summary>
        /// Compares RegCond with zero and branches when it is non-zero; with bJumpIfFalse it
        /// branches when it is zero instead.
        /// </summary>
        public void CodeJump(IRegister RegCond, string stLabel, bool bJumpIfFalse, bool bInvalidateGlobalPointer)
        {
            // Once control can leave here, the base held in R_GP is no longer tracked, so the next
            // global access reloads it.
            if (bInvalidateGlobalPointer)
            {
                m_globaldatainfo.Invalidate();
            }

			if (!m_16Bit.CodeCompareImmediate(RegCond, 0))
			{
				// When the 16-bit encoder declines, a 32-bit encoding is built from this base
				// value with the register and immediate fields filled in.
				uint c32 = 0xF1B00F00;
				SetRegN(ref c32, RegCond);
				SetImm12(ref c32, 0);
				AppendInstruction(c32);
			}

			Condition cond = Condition.NE;
            if (bJumpIfFalse)
            {
                cond = Condition.EQ;
            }

            // The branch is emitted with displacement 0. UseLabel records the label, and the
            // target is resolved when the code is generated.
            BranchInstruction32 inst = new BranchInstruction32(MakeBranchInstruction(cond, 0, false), cond);
            AppendInstruction(inst);
            ((IRiscCompiledCode)m_code).UseLabel(stLabel);
        }

        public void CodeJump(string stLabel)
        {
            m_globaldatainfo.Invalidate();

            BranchInstruction32 inst = new BranchInstruction32(MakeBranchInstruction(Condition.AL, 0, false), Condition.AL);
            AppendInstruction(inst);
            ((IRiscCompiledCode)m_code).UseLabel(stLabel);
        }

        /// <summary>
        /// Returns false without emitting anything for L-types that are not real, for strings, and
        /// for reals without an FPU; the caller must then produce the comparison another way.
        /// </summary>
        public bool CodeJump(Operator op,
                             TypeClass tcOperands,
                             IRegister Reg1,
                             IRegister Reg2,
                             string stLabel)
        {
            if ((Adapter.IsLType(tcOperands) && !Adapter.IsReal(tcOperands)) || Adapter.IsString(tcOperands))
            {
                return false;
            }

            if (Adapter.IsReal(tcOperands) && !bFPU(tcOperands))
                return false; // Cannot perform FPU calculations without FPU support

            m_globaldatainfo.Invalidate();

            if (Adapter.IsReal(tcOperands))
            {
                // Real operands are compared through an FPU subtraction with no destination
                // register.
                CodeFPUOperator(Operator.Subtraction, tcOperands, Reg1, Reg2, null);
            }
            else if (!m_16Bit.CodeCompareRegister(Reg1, Reg2))
            {
                uint c32 = 0xEBB00F00;
                SetRegN(ref c32, Reg1);
                SetRegM(ref c32, Reg2);
                AppendInstruction(c32);
            }

            // The branch condition depends on the operator and on whether the operands are signed.
            Condition cond = TranslateCondition(op, Adapter.IsSigned(tcOperands));

            BranchInstruction32 inst = new BranchInstruction32(
                MakeBranchInstruction(cond, 0, false),
                    cond);
            AppendInstruction(inst);
            ((IRiscCompiledCode)m_code).UseLabel(stLabel);
            return true;
        }

        public bool CodeJump(Operator op,
                             TypeClass tcOperands,
                             IRegister Reg,
                             long l,
                             string stLabel)
        {
            return CodeJump(op, tcOperands, Reg, l, stLabel, true);
        }

        /// <summary>
        /// Has the same refusals as the register form. Integer constants are only accepted when
        /// FitsInImmediate8U allows them.
        /// </summary>
        public bool CodeJump(Operator op,
                            TypeClass tcOperands,
                            IRegister Reg,
                            long l,
                            string stLabel,
                            bool bInvalidateGlobalPointer)
        {
            if ((Adapter.IsLType(tcOperands) && !Adapter.IsReal(tcOperands)) || Adapter.IsString(tcOperands))
            {
                return false;
            }

            if (Adapter.IsReal(tcOperands) && !bFPU(tcOperands))
                return false; // Cannot perform FPU calculations without FPU support
            
            if (bInvalidateGlobalPointer)
            {
                m_globaldatainfo.Invalidate();
            }

            if (Adapter.IsReal(tcOperands))
            {
                // The bit pattern of l travels through Int64Union so that real constants can reach
                // the FPU code unchanged.
                Int64Union v = new Int64Union();
                v.m_long = l;

                if (!CodeFPUOperatorConst(op,
                                     tcOperands,
                                     Reg,
                                     v,
                                     null,
                                     false))
                {
                    // This failure comes after the global pointer may already have been
                    // invalidated, but before any branch is emitted.
                    return false;
                }
            }
            else
            {
                if (!FitsInImmediate8U(l))
                    return false;

                // Only the low 8 bits are encoded, and the range check above has already passed.
                uint nValue = (uint)(l & 0xff);

				if (!m_16Bit.CodeCompareImmediate(Reg, (byte)l))
				{
					uint c32 = 0xF1B00F00;
					SetRegN(ref c32, Reg);
					SetImm12(ref c32, nValue);
					AppendInstruction(c32);
				}
            }

			Condition cond = TranslateCondition(op, Adapter.IsSigned(tcOperands));

            BranchInstruction32 inst = new BranchInstruction32(MakeBranchInstruction(cond, 0, false), cond);
            AppendInstruction(inst);
            ((IRiscCompiledCode)m_code).UseLabel(stLabel);
            return true;
        }

        public string DefineLabel(string stLabel)
        {
            return DefineLabel(stLabel, true);
        }

        /// <summary>
        /// A label can be reached from jumps, so the base tracked for R_GP is dropped by default.
        /// </summary>
        public string DefineLabel(string stLabel, bool bInvalidateGlobalPointer)
        {
            if (bInvalidateGlobalPointer)
            {
                m_globaldatainfo.Invalidate();
            }

            return (m_code as IRiscCompiledCode).DefineLabel(stLabel);
        }

        /// <summary>
        /// Uses false for the third argument of the three-argument CodeCall.
        /// </summary>
        public void CodeCall(IRegister RegAddressParam, bool bExternal)
        {
            CodeCall(RegAddressParam, bExternal, false);
        }

        #endregion

        #region MEMBERS: m_RegMan
        /// <summary>
        /// Fixed-role registers created in Initialize: R_PRM is 0, R_GP 6, R_FP 7, R_IP 9, R_BP 11,
        /// R_TEMP 12, R_SP 13, R_LR 14 and R_PC 15.
        /// </summary>
        IRegister R_GP;
        IRegister R_IP;
        IRegister R_FP;
        IRegister R_BP;
        IRegister R_SP;
        IRegister R_LR;
        IRegister R_PC;
        IRegister R_PRM;
        IRegister R_TEMP;
        #endregion

        #region MEMBERS: m_Frontend

        IRiscFrontEnd m_frontend;
        ICodeAdapter m_adapter;
        IScope m_scope;
        /// <summary>
        /// Replaced by GeneratePOUProlog for each unit and returned by GenerateCode.
        /// </summary>
        IRiscCompiledCode2 m_code;
        IRegisterManager m_RegMan;
        /// <summary>
        /// Set by Setup. Any value other than None adds the FPU register bank and the FPU save and
        /// restore.
        /// </summary>
        FPUType _FPUType;
        ICompilerVersionManager m_compman;
        #endregion

        #region MEMBERS: Options
        bool m_bInstancePointerUsed;
        /// <summary>
        /// Both tables are cleared at the start and end of each unit. The new table, when present,
        /// is appended by the epilog.
        /// </summary>
        ConstantTable _constantTableOld;
        ConstantTable _constantTableNew;
        /// <summary>
        /// Encoder for 16-bit forms. Its Code and Make methods report false when they cannot encode
        /// a request, and the caller then falls back to 32 bits.
        /// </summary>
        public Code16Bit m_16Bit;
        #endregion

        #region HELPER METHODS
        /// <summary>
        /// Running byte balance of pushes and pops within a unit; m_nMaxCodegenStack keeps the
        /// deepest value reached.
        /// </summary>
        int m_nCodegenStack;
        int m_nMaxCodegenStack;
        #endregion

        #region DIRECT CALL

        /// <summary>
        /// Cleared by GeneratePOUProlog at the start of each unit.
        /// </summary>
        bool _bDoDirectCall = false;

        #endregion
    }
}
