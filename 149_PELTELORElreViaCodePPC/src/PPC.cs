/*
 * Generates the PowerPC frame code. Setup copies target settings into m_Options. Initialize builds
 * the register manager: it creates the dedicated registers and adds a pool of allocatable
 * registers. For each POU, GeneratePOUProlog resets per-POU state, chooses the global data areas
 * and appends an empty prolog entry. GeneratePOUEpilog runs after the body and fills that entry,
 * because the used registers and the final frame size are known only then. Compiler-version checks
 * choose the frame layout and the global-area rules, so Setup and Initialize must run before the
 * prolog/epilog pair.
 */
using System;
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.CodePPC
{
	/// <summary>
	/// This class implements the 'PowerPC' target
	/// </summary>
    [TypeGuid("{F21EA3A3-23D3-4d1b-B90B-A65960403063}")]
    public partial class PPC : IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd,
        ICodeRelocater, IRiscBackEndDisassembler, IRiscBackEndExceptionInfo
    {
        #region Part 1: Constants and attributes
        //	NOP
        private const int PPC_NOP = 0x60000000;

        /// <summary>
        /// Special-purpose register numbers of the link register and the count register, as used by
        /// mfspr/mtspr.
        /// </summary>
        private const int PPC_LRSPR = 8;
        private const int PPC_CTRSPR = 9;
		//
        //	BO field: branch always
        //
        private const int PPC_BCALWAYS = 20;

		//
		//	blr
		//
        private const int PPC_RET = 0x4E800020;
        #region 'Dedicated registers'
        /// <summary>
        /// r0 is a scratch register outside the allocation pool and is not callee saved. Frame code
        /// uses it to carry the link register and constants too large for an immediate.
        /// </summary>
        private IRegister R_HELP;

		/// <summary>
		/// the stack pointer
		/// </summary>
        private IRegister R_SP;

		/// <summary>
		/// the stack frame pointer
		/// </summary>
        private IRegister R_FP;

		/// <summary>
		/// a global general purpose register
		/// </summary>
		private IRegister R_GP_FLOATING;

		/// <summary>
		/// the instance pointer
		/// </summary>
        private IRegister R_IP;
        /// <summary>
        /// pointer to the global data
        /// </summary>
        private IRegister R_GP1;
        /// <summary>
        /// pointer to the global data
        /// </summary>
        private IRegister R_GP2;
        /// <summary>
        /// pointer to the constant table
        /// </summary>
        private IRegister R_CONSTANTTABLE;
        /// <summary>
        /// register use for CalleeParameter
        /// </summary>
        private IRegister R_PARAM;
        #endregion
        /// <summary>
        /// Set in Initialize. FrontEnd and Adapter only return these fields.
        /// </summary>
        private IRiscFrontEnd m_frontend = null;
        private ICodeAdapter m_adapter = null;
        private IScope m_scope;

        /// <summary>
        /// Replaced for every POU in GeneratePOUProlog.
        /// </summary>
        private IRiscCompiledCode2 m_code = null;
		/// <summary>
		/// Null while body code is generated. GeneratePOUEpilog points it at the prolog entry, or
		/// at its nested adjustment entry, while it builds frame code, and sets it back to null
		/// afterwards.
		/// </summary>
		private MultipleInstructionEntry m_CurrentInstructionEntry = null;

		/// <summary>
		/// the register manager
		/// </summary>
		private IRegisterManager m_RegMan = null;

		/// <summary>
		/// the constant table
		/// </summary>
		private ConstantTable m_constantTable = null;
		/// <summary>
		/// Starts at the requested stack size in GeneratePOUProlog. GeneratePOUEpilog then grows it
		/// by the register save area, the FPU saves and the alignment padding.
		/// </summary>
		private int m_nMaxStackFrame;

        //Codegenerator: use external for some OPs
        private bool m_bDIVExternal;
        /// <summary>
        /// Setup sets both flags from the external-linkage setting and never clears them there.
        /// </summary>
        private bool m_bFDIVExternal;

		/// <summary>
		/// the POU prolog instruction
		/// </summary>
		private MultipleInstructionEntry m_InstrPouProlog = null;


		/// <summary>
        /// compiler version manager
		/// </summary>
        private ICompilerVersionManager m_compman = null;
        #endregion

        #region Properties
        private IRiscFrontEnd FrontEnd
        {
            get { return m_frontend; }
        }

        private ICodeAdapter Adapter
        {
            get { return m_adapter; }
        }

        private bool SAPU
        {
            get { return m_Options.SingleAPU; }
        }

        private bool DAPU
        {
            get { return m_Options.DoubleAPU; }
        }

        /// <summary>
        /// True when either APU option or the vector unit is on. Setup clears all three when an FPU
        /// is configured.
        /// </summary>
        private bool AnyAPU
        {
            get { return SAPU || DAPU || m_Options.VectorUnit; }
        }

        /// <summary>
        /// Each version property returns false until Initialize has found a compiler version
        /// manager, so every newer-layout path stays off before that. Otherwise the property
        /// compares the version in use with a static threshold, inclusive.
        /// </summary>
        public bool bVersionGreaterEqualV3212
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (Version)m_compman.CompilerVersionToUse() >= s_v3212;
            }
        }

        public bool bVersionGreaterEqualV33100
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (Version)m_compman.CompilerVersionToUse() >= s_v33100;
            }
        }

        public bool bVersionGreaterEqualV34000
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (Version)m_compman.CompilerVersionToUse() >= s_v34000;
            }
        }

        public bool bVersionGreaterEqualV34120
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (Version)m_compman.CompilerVersionToUse() >= s_v34120;
            }
        }

        public bool bVersionGreaterEqualV34300
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (Version)m_compman.CompilerVersionToUse() >= s_v34300;
            }
        }

        public bool bVersionGreaterEqualV34310
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (Version)m_compman.CompilerVersionToUse() >= s_v34310;
            }
        }

        public bool bVersionGreaterEqualV34570
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (Version)m_compman.CompilerVersionToUse() >= s_v34570;
            }
        }

        public bool bVersionGreaterEqualV35000
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (Version)m_compman.CompilerVersionToUse() >= s_v35000;
            }
        }

        public bool bVersionGreaterEqualV35400
        {
            get
            {
                if (m_compman == null)
                    return false;
                return (Version)m_compman.CompilerVersionToUse() >= s_v35400;
            }
        }
        #endregion

        #region Part 2: Constructor and public methods
        /// <summary>
		/// ctor
		/// </summary>
        public PPC()
        {
        }

		/// <summary>
		/// Setup the options from the target settings
		/// </summary>
        /// <param name="targetSettings">New TargetSettings</param>
		public void Setup(ITargetSettings targetSettings)
		{
            // A null settings object leaves every option unchanged.
            if (targetSettings != null)
            {
                m_Options.MotorolaByteOrder = targetSettings.GetBoolValue(CGConstants.TRG_MOTOROLABYTEORDER, true);

				m_Options.FPU64 = targetSettings.GetBoolValue(CGConstants.TRG_FPU, false); //obsolete!
                // Read order makes these options exclusive: SingleAPU is read only when DoubleAPU
                // is off, and VectorUnit only when both are off.
                m_Options.DoubleAPU = targetSettings.GetBoolValue("codegenerator\\double-precision-floating-point-apu", false);
                if (!m_Options.DoubleAPU)
                {
                    m_Options.SingleAPU = targetSettings.GetBoolValue("codegenerator\\single-precision-floating-point-apu", false);
                    if (!m_Options.SingleAPU)
						m_Options.VectorUnit = targetSettings.GetBoolValue(CGConstants.TRG_VECTORUNIT, false);
                }
				if (!m_Options.FPU64)
					m_Options.FPU32 = targetSettings.GetBoolValue("codegenerator\\embedded-floating-point-unit", false);

                // Either FPU setting switches off all APU and vector-unit options. For example,
                // FPU32 and DoubleAPU both set leaves only FPU32 on.
                if (m_Options.FPU64 || m_Options.FPU32)
					m_Options.VectorUnit = m_Options.DoubleAPU = m_Options.SingleAPU = false;

                m_Options.MisalignedAccess = targetSettings.GetBoolValue(CGConstants.TRG_MISALIGNED_ACCESS, true);

                // A comma-separated list of register numbers; for example, "14,20" gives {14, 20}.
                // An entry that int.Parse rejects keeps the array default of 0.
                string reservedRegisters = targetSettings.GetStringValue(CGConstants.TRG_RESERVED_REGISTERS, "");
                if (reservedRegisters != String.Empty)
                {
                    string[] str = reservedRegisters.Split(',');
                    int[] reservedRegis = new int[str.Length];
                    for (int i = 0; i < str.Length; ++i)
                    {
                        try
                        {
                            reservedRegis[i] = int.Parse(str[i]);
                        }
                        catch
                        {
                        }
                    }
                    m_Options.ReservedRegisters = reservedRegis;
                }

				// Entries are trimmed and upper-cased, so " fdiv " sets m_bFDIVExternal. Other
				// keys are ignored.
				string strExternlinkage = targetSettings.GetStringValue("codegenerator\\external-linkage", "");
				if (strExternlinkage != String.Empty)
				{
					string[] strExternLinkages = strExternlinkage.Split(',');
					foreach (string strExternalLinkage in strExternLinkages)
					{
						string strKey = strExternalLinkage.Trim();
						strKey = strKey.ToUpperInvariant();
						if (strKey == "DIV")
							m_bDIVExternal = true;
						if (strKey == "FDIV")
							m_bFDIVExternal = true;

					}
				}
            }
		}

		/// <summary>
		/// Initialize
		/// </summary>
        /// <param name="firstCall">first call</param>
		public void Initialize(bool firstCall)
		{
		}

		/// <summary>
		/// Initialize the BackEnd
		/// 
		/// Note:
		///   Outsources the code to assure that all components are
		///   already created and active.
		/// </summary>
        /// <param name="frontend">RISC frontend</param>
        /// <param name="adapter">code adapter</param>
        /// <param name="scope">current scope</param>
        public void Initialize(IRiscFrontEnd frontend, ICodeAdapter adapter, IScope scope)
		{
            // This lookup comes first because every version property reads m_compman.
            m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

            m_frontend = frontend as IRiscFrontEnd;
            m_adapter = adapter as ICodeAdapter;
            m_scope = scope as IScope;

            // When an FPU is configured, FPU registers are added from the highest number down, the
            // same order as the GPR pool below.
            m_RegMan = FrontEnd.CreateDefaultRegisterManager();
            if (FPUAny && NUM_OF_FPUREGISTERS > 0)
            {
                for (int i = NUM_OF_FPUREGISTERS - 1; i >= 0; i--)
                {
                    IRegister reg = m_RegMan.CreateRegister((uint)i, RegisterType.Fpr);
                    m_RegMan.AddRegister(reg);
                }
            }
            // Dedicated registers are created but, unlike the pool below, never added to the
            // manager, so the allocator cannot hand them out.
            R_HELP = m_RegMan.CreateRegister(0, RegisterType.Gpr);
            R_SP = m_RegMan.CreateRegister(1, RegisterType.Gpr);
            R_PARAM = m_RegMan.CreateRegister(3, RegisterType.Gpr);
            // The frame pointer is r14, or r29 when r14 is reserved. In that case neither register
            // joins the pool.
            R_FP = m_RegMan.CreateRegister(m_Options.IsReservedRegister(14) ? (uint)29 : 14, RegisterType.Gpr);
            R_GP1 = m_RegMan.CreateRegister(15, RegisterType.Gpr);
            R_GP2 = m_RegMan.CreateRegister(16, RegisterType.Gpr);
            R_GP_FLOATING = m_RegMan.CreateRegister(17, RegisterType.Gpr);

            R_IP = m_RegMan.CreateRegister(30, RegisterType.Gpr);
            R_CONSTANTTABLE = m_RegMan.CreateRegister(31, RegisterType.Gpr);

			// With r14 as the frame pointer, r29 is free and joins the pool first.
			if (!m_Options.IsReservedRegister(14))
				m_RegMan.AddRegister(m_RegMan.CreateRegister(29, RegisterType.Gpr));

            // 28 ... 18 
            for (uint nIdx = 28; nIdx >= 18; nIdx--)
            {
                // Pool order is r29 (when free), then r28 down to r18, then r12 down to r4. Both
                // loops stop above zero, so the uint counters never wrap.
                m_RegMan.AddRegister(m_RegMan.CreateRegister(nIdx, RegisterType.Gpr));
            }
            // 12 ... 4 
            for (uint nIdx = 12; nIdx >= 4; nIdx--)
            {
                m_RegMan.AddRegister(m_RegMan.CreateRegister(nIdx, RegisterType.Gpr));
            }
            //0..3 are allways push

			Assert(IsCalleeSavedRegister(R_GP_FLOATING), "Register is not callee save");
			// These checks pin the layout that the prolog and epilog rely on: the global and frame
			// pointers survive calls, r30 and r31 are fixed, and r0 is scratch.
			Assert(IsCalleeSavedRegister(R_GP2), "Register is not callee save");
			Assert(IsCalleeSavedRegister(R_GP1), "Register is not callee save");
            Assert(IsCalleeSavedRegister(R_FP), "Register is not callee save");
            Assert(R_CONSTANTTABLE.Num == 31, "Pointer to constant table must be register 31");
            Assert(R_IP.Num == 30, "Instance pointer must be register 30");
            Assert(!IsCalleeSavedRegister(R_HELP), "Register is not callee save");
		}

		/// <summary>
		/// generate POU Prologue
		/// </summary>
        /// <param name="bSystemEntry">true if this is an system entry</param>
        /// <param name="nStackSize">needed stack size</param>
        public void GeneratePOUProlog(bool bSystemEntry, int nStackSize, int iFirstArea, ICompiledPOU cpou)
        {
            // On the newest path, the first two VG areas in the recursive list become GP1 and GP2.
            // A third VG area ends the scan. With fewer than two, the unused slot stays -1.
            m_globaldatainfo.Invalidate();
            IDataManager2 dm = this.Adapter.DataManager as IDataManager2;
            IArea[] areas = dm.Areas;
            if (bVersionGreaterEqualV34000 && this.Adapter is ICodeAdapter3)
            {
                areas = ((ICodeAdapter3)this.Adapter).GetAreasRecursive();
                this.m_globaldatainfo.AreaGP1 = -1;
                this.m_globaldatainfo.AreaGP2 = -1;
                foreach (IArea area in areas)
                {
                    if ((area.Flags & AreaFlags.VG) != 0)
                    {
                        if (this.m_globaldatainfo.AreaGP1 == -1)
                            this.m_globaldatainfo.AreaGP1 = area.Index;
                        else if (this.m_globaldatainfo.AreaGP2 != -1)
                            break;
                        else
                            this.m_globaldatainfo.AreaGP2 = area.Index;
                    }
                }
            }
            else if (bVersionGreaterEqualV3212)
            {
                this.m_globaldatainfo.AreaGP1 = 0; // if V >= 3212, there should be an area of index 0.
                foreach (IArea area in areas) // if still an area of index 1 is in the list, this is area gp2, otherwise this register is not used.
                {
                    if (((area.Flags & AreaFlags.VG) != 0) && (area.Index == 1))
                    {
                        this.m_globaldatainfo.AreaGP2 = 1;
                        break;
                    }
                }
            }
            else // older compilers
            {
                // GP1 is the caller's first area and GP2 the first other VG area. For example,
                // iFirstArea 2 with VG areas 2 and 5 gives GP2 = 5.
                this.m_globaldatainfo.AreaGP1 = iFirstArea;
                this.m_globaldatainfo.AreaGP2 = -1;
                foreach (IArea area in areas)
                {
                    if (((area.Flags & AreaFlags.VG) != 0) && (area.Index != iFirstArea))
                    {
                        this.m_globaldatainfo.AreaGP2 = area.Index;
                        break;
                    }
                }
            }
            m_nStackPtrCurrent = 0;

            // Per-POU state is rebuilt here, so no code, register usage or constants carry over
            // from the previous POU.
            m_code = FrontEnd.CreateDefaultCompiledCode() as IRiscCompiledCode2;
            m_RegMan.Reset();
            m_constantTable = new ConstantTable();
            m_InstrPouProlog = new MultipleInstructionEntry();
			// The prolog entry is appended first but left empty. GeneratePOUEpilog fills it once
			// the used registers and the final frame size are known.
			m_code.AppendEntry(m_InstrPouProlog);


			m_nMaxStackFrame = nStackSize;

			// This value, nStackSize + 4, is what the first check in GeneratePOUEpilog expects to
			// find again after the body.
			m_nStackPtrCurrent = m_nMaxStackFrame + 4;

            if (bSystemEntry)
            {
                // A system entry loads the start address of each selected global area into its
                // dedicated register, passing that area's index with the constant.
                if (m_globaldatainfo.AreaGP1 >= 0)
                    CodeLoadConstant((uint)PPC_VGP_STARTADDRESS, R_GP1, true, m_globaldatainfo.AreaGP1);

                if (m_globaldatainfo.AreaGP2 >= 0)
                    CodeLoadConstant((uint)PPC_VGP_STARTADDRESS, R_GP2, true, m_globaldatainfo.AreaGP2);

                // Except in the relocation POU, the SysCpuDebugHandler function pointer is read
                // through its data location and moved to the count register. This step is skipped
                // when the name matches no signature or several.
                if (cpou.Name != "__RELOCATE__CODE")
                {
                    ISignature[] signatures = m_scope.FindSignature("SysCpuDebugHandler");
                    if (signatures != null && signatures.Length == 1)
                    {
                        CodeLoadConstant((uint)signatures[0].FPDataLocation.Offset, R_PARAM, true, (int)signatures[0].FPDataLocation.Area);
                        CodeLoad(TypeClass.DWord, R_PARAM, null, 0, R_PARAM, 0); // read the functionpointer
                        CodeMoveToCountRegister(R_PARAM);
                    }
                }
            }
        }

        /// <summary>
        /// generate POU Epilogue
        /// </summary>
        /// <param name="bSystemExit">true if this is an system exit</param>
        /// <param name="nStackSize">needed stack size</param>
        public void GeneratePOUEpilog(bool bSystemExit, int nStackSize)
        {
            // The stack bookkeeping must be back at its prolog value, and the frame size must be
            // word aligned.
            Assert(m_nStackPtrCurrent == nStackSize + 4, "Stackframe");
            Assert((m_nMaxStackFrame % 4) == 0, "Stack not aligned");

            OptimizeJumpInstructions();

			// From here on, frame setup goes into the empty prolog entry at the start of the code,
			// not after the body.
			m_CurrentInstructionEntry = m_InstrPouProlog;

            // The link register goes through R_HELP. Both layouts leave the old FP at SP+0 and the
            // return address at SP+4, which the epilogue reloads through R_FP. Tracing the older
            // layout: LR goes to SP0-4, then FP to SP0-8, and SP ends at SP0-8. The newer layout
            // reaches the same result in one 8-byte step.
            CodeMoveLinkRegisterTo(R_HELP);
            if (bVersionGreaterEqualV34000)
            {
                CodeStoreWithUpdate(R_FP, R_SP, -8);
                CodeStore(TypeClass.DWord, R_SP, null, 4, R_HELP, -1);
            }
            else
            {
                CodeStoreWithUpdate(R_HELP, R_SP, -4);
                CodeStoreWithUpdate(R_FP, R_SP, -4);
            }

            // R_FP keeps the address of this saved FP/LR pair for the epilogue.
            CodeMove(R_SP, R_FP);

			// This nested entry reserves a place for the stack adjustment ahead of the register
			// saves. Its instructions are generated only after the save sizes have been added to
			// m_nMaxStackFrame.
			MultipleInstructionEntry instrEpi = new MultipleInstructionEntry();
			m_InstrPouProlog.Add(instrEpi);

			// Allocate space for the save registers (registers GP, IP ... r30 and local variables + parameters) and align to eight.
			// This must be done only once for each function so it is inserted into the prolog. 
			ArrayList regList = m_RegMan.GetRegisterList(RegisterType.Gpr);
            // Registers are saved from nStartSaveRegs upward. For a system exit on older compilers
            // the start is fixed at r15. Otherwise it starts at R_IP (r30), or at r15 for a system
            // exit on newer compilers, and is lowered to the lowest pool register ever used. For
            // example, if r25 and r28 were used, saving starts at r25.
            uint nStartSaveRegs = 0; 
            if (!bVersionGreaterEqualV34120 && bSystemExit)
                nStartSaveRegs = 15;
            else
            {
                nStartSaveRegs = R_IP.Num;
                if (bSystemExit && bVersionGreaterEqualV34310)
                    nStartSaveRegs = 15;//R_GP1
                foreach (IRegister reg in regList)
                    if (reg.EverUsed && reg.Num < nStartSaveRegs)
                        nStartSaveRegs = reg.Num;
            }
            // The save area size in bytes; a start at r25 gives (NUM_OF_GPREGISTERS - 25) * 4.
            int m_nSaveRegs = (int)((NUM_OF_GPREGISTERS - nStartSaveRegs) * 4);
            CodeStoreMultiple(nStartSaveRegs, R_SP);
			m_nMaxStackFrame += m_nSaveRegs;

            // FPU saves are placed after the GPR save area, at offset m_nSaveRegs, and their byte
            // count also grows the frame. Newer compilers then round the frame to eight bytes; for
            // example, 36 becomes 40.
            m_nMaxStackFrame += CodeStoreUsedFPURegs(bSystemExit, m_nSaveRegs, R_SP);
            if (bVersionGreaterEqualV34000 && (m_nMaxStackFrame % 8) == 4)
                m_nMaxStackFrame += 4;

            // The nested entry now receives the adjustment by the final size. It is an immediate
            // when FitsInShort accepts the value, otherwise it goes through R_HELP, which is free
            // again because the link register is already stored.
            m_CurrentInstructionEntry = instrEpi;
            if (FitsInShort(m_nMaxStackFrame))
                CodeOperatorConst(Operator.Plus, TypeClass.DInt, R_SP, m_nMaxStackFrame, ref R_SP, false);
            else
            {
                CodeLoadConstant((uint)m_nMaxStackFrame, R_HELP);
                CodeOperator(Operator.Plus, TypeClass.DInt, R_SP, R_HELP, ref R_SP);
            }
            // Back to normal appending, so the restore code follows the body at the end.
            m_CurrentInstructionEntry = null;

			// The restores mirror the saves. The return address must be read through R_FP before
			// R_FP itself is reloaded from the same pair, because that load overwrites the base
			// register.
			CodeLoadUsedFPURegs(bSystemExit, m_nSaveRegs, R_SP);
            CodeLoadMultiple(nStartSaveRegs, R_SP);
            CodeLoad(TypeClass.DWord, R_FP, null, 4, R_HELP, -1);
            CodeMoveToLinkRegister(R_HELP);
            CodeLoad(TypeClass.DWord, R_FP, null, 0, R_FP, -1);
            // The SP adjustment covers the frame plus the 8-byte FP/LR pair, with the same
            // immediate-or-R_HELP choice as in the prolog.
            if (FitsInShort(m_nMaxStackFrame + 8))
                CodeOperatorConst(Operator.Sub, TypeClass.DInt, R_SP, m_nMaxStackFrame + 8, ref R_SP, false);
            else
            {
                CodeLoadConstant((uint)(m_nMaxStackFrame + 8), R_HELP);
                CodeOperator(Operator.Sub, TypeClass.DInt, R_SP, R_HELP, ref R_SP);
            }
            int nRetOffset = this.m_code.AppendEntry(new InstructionEntry(PPC_RET)); // last instruction must be a branch
            // Append the constant table
			if (!m_constantTable.Empty)
			{
                // Newer compilers keep the table 8-aligned. For example, a blr at offset 96 ends
                // at 100, so a nop is added; a blr at 100 ends at 104 and needs none.
                if (bVersionGreaterEqualV35400) // insert nop if the constant table would not be 8-aligned
                {
                    int nRetOff = this.m_code.GetOffset(nRetOffset);
                    if ((nRetOff+4)%8 != 0)
                        CodeNop();
                }
                // The code that sets R_CONSTANTTABLE goes into the prolog after the frame setup,
                // so it runs before the body.
                m_CurrentInstructionEntry = m_InstrPouProlog;

                // The table is appended after the return. The field is then cleared, so nothing
                // more is added to this table; the next prolog creates a new one.
                int constTablePos = this.m_code.AppendEntry(m_constantTable);
                m_constantTable = null;
                int constTableOffset = this.m_code.GetOffset(constTablePos);

				// Get the constant table in register R_CONSTANTTABLE
                ISignature sig = this.Adapter.FindSignature(this.Adapter.CurrentPOU.SignatureId);
                if (sig == null)
                {
                    Assert(false, "Can't create POU prolog");
                    return;
                }
                if (sig.FPDataLocation == null)
                {
                    Assert(false, "Can't create POU prolog");
                    return;
                }
                // R_CONSTANTTABLE is loaded from the POU's function-pointer slot in its data area
                // and then dereferenced.
                CodeLoadConstant((uint)sig.FPDataLocation.Offset, R_CONSTANTTABLE, true, (int)sig.FPDataLocation.Area);
                CodeLoad(TypeClass.DWord, R_CONSTANTTABLE, null, 0, R_CONSTANTTABLE, -1);

				//
				// update the pointer to the constant table
				//
                constTableOffset += 12;
                // The table offset, raised by 12 above and by 4 here, is applied to the loaded
                // address. Large offsets take the R_HELP form, as with the frame adjustments.
                if (FitsInShort(constTableOffset + 4))
                {
                    bool bRes = CodeOperatorConst(Operator.Sub, TypeClass.DInt, R_CONSTANTTABLE,
                                                    constTableOffset + 4, ref R_CONSTANTTABLE, false);
                    Assert(bRes, "Can't initialize constant table pointer");
                }
                else
                {
                    CodeLoadConstant((uint)(constTableOffset + 4), R_HELP);
                    CodeOperator(Operator.Sub, TypeClass.DInt, R_CONSTANTTABLE, R_HELP, ref R_CONSTANTTABLE);
                }
            }
			m_CurrentInstructionEntry = null;

            // Records what the back end added to the requested stack: saved GPRs, FPU saves and
            // alignment padding. When the signature or its function-pointer location is missing,
            // the method returns before reaching this point.
            ICompiledPOU5 pou = this.Adapter.CurrentPOU as ICompiledPOU5;
            pou.CodeGeneratorStackSize = m_nMaxStackFrame - nStackSize;

        }
		#endregion
    }
}
