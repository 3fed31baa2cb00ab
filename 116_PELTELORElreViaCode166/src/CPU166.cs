/*
 * Turns operations requested by a code adapter into 16- and 32-bit instruction words for a
 * segmented 16-bit controller, collecting them in a CompiledCode buffer one program unit at a
 * time. GeneratePOUProlog must run first: on first use it sets up the registers, and on every call
 * it creates the buffer and leaves an empty prolog slot. The body is then emitted through the
 * public Code* methods, and GeneratePOUEpilog fills that slot, once register usage is known, and
 * appends the epilog; GenerateCode then finishes the buffer. Memory data is reached either through
 * a configured DPP page register or through a segment-override prefix kept in one instruction
 * group with the accesses it covers. Values wider than 16 bits live in a register plus its
 * PartnerReg holding the high word, and m_nCurrentSystemStack counts system-stack bytes so the
 * epilog can check that pushes and pops balance.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Code166
{
	//Code generator for C166 controllers
	public class CPU166
	{
		#region general registers
		/// <summary>
		/// Numbers of special registers as they appear in one-byte register fields. SFRADR turns
		/// such a number n into the word address 0xFE00 + 2n, so MDL (7) maps to 0xFE0E and MDH (6)
		/// to 0xFE0C, the two addresses that the multiply and divide code reads.
		/// </summary>
		public const byte DPP0	= 0x00;
		public const byte DPP1	= 0x01;
		public const byte DPP2	= 0x02;
		public const byte DPP3	= 0x03;
		public const byte CSP	= 0x04;
		//gap: reserved
		public const byte MDH	= 0x06;
		public const byte MDL	= 0x07;
		//gap: reserved
		public const byte SP	= 0x09;
		//gap: reserved
		public const byte MDC	= 0x87;
		public const byte PSW	= 0x88;
		//gap: reserved
		public const byte ZEROS = 0x8E;
		//gap: reserved
		#endregion

		#region compiler version
        private static System.Version V3400 = new System.Version(3, 4, 0, 0);
        /// <summary>
        /// Version thresholds compared with the value the compiler version manager reports; every
        /// comparison below is greater-or-equal.
        /// </summary>
        private static System.Version s_v34120 = new System.Version(3, 4, 1, 20);
        private static System.Version s_v34410 = new System.Version(3, 4, 4, 10);
        private static System.Version s_v35100 = new System.Version(3, 5, 1, 0);
        /// <summary>
        /// Despite the GT in its name, the test is greater-or-equal against 3.4.0.0. It is the only
        /// member that fills m_compan, looking it up through the component manager singleton and
        /// caching it; if the cast with as fails, the field stays null and the lookup is repeated
        /// on the next read.
        /// </summary>
        public bool CompilerVersionGT34000
        {
            get
            {
                if (m_compan == null)
                    m_compan = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
                return (System.Version)m_compan.CompilerVersionToUse() >= V3400;
            }
        }
        public bool bVersionGreaterEqualV34120
        {
            get
            {
                if (m_compan == null)
                    return false;
                return (System.Version)m_compan.CompilerVersionToUse() >= s_v34120;
            }
        }
        public bool bVersionGreaterEqualV34410
        {
            get
            {
                if (m_compan == null)
                    return false;
                return (System.Version)m_compan.CompilerVersionToUse() >= s_v34410;
            }
        }
        public bool bVersionGreaterEqualV35100
        {
            get
            {
                if (m_compan == null)
                    return false;
                return (System.Version)m_compan.CompilerVersionToUse() >= s_v35100;
            }
        }
        #endregion

		#region data members
		/// <summary>
		/// Null when the adapter passed to the constructor does not implement ICodeAdapter2, since
		/// it is cast with as.
		/// </summary>
		private ICodeAdapter2 m_codeadapter;

		/// <summary>
		/// Output buffer for the current unit. Each GeneratePOUProlog replaces it, so every Code*
		/// call between a prolog and GenerateCode lands in the same buffer.
		/// </summary>
		private CompiledCode m_code;
		/// <summary>
		/// Pool of allocatable general registers plus the single temporary register; built once in
		/// InitRegisterManager.
		/// </summary>
		private RegisterManager m_RegMan;
		private DPPRegisterManager m_DPPRegMan;

		/// <summary>
		/// Fixed-role registers, set up according to the compiler setting in InitRegisterManager.
		/// R_IP is null while a unit that is not a function block is generated, because its
		/// registers are lent to the pool then.
		/// </summary>
		private Register R_SP;
		private Register R_FP;
		private Register R_PARAM1;
		private Register R_PARAM2;
		private Register R_IP;
		/// <summary>
		/// DPP register that maps instance data when a dpp-instance setting is given. It is null
		/// otherwise; in that case R_IP carries a PartnerReg and instance accesses use segment
		/// overrides.
		/// </summary>
		private DPPRegister R_DPP_IP;
		/// <summary>
		/// Number of the DPP register that maps stack addresses. CodeLoadRelativeAddress and
		/// CodeCall read its content to build 32-bit pointers. It is overwritten from the
		/// dpp-stackpointer setting.
		/// </summary>
		private byte R_DPP_SP_NUM = 2; // default is DPP2
		
		/// <summary>
		/// Empty container appended at the start of the unit by GeneratePOUProlog. CodePOUProlog
		/// fills it at the end, when it is known which registers the body used.
		/// </summary>
		private MultipleInstruction m_InstrProlog;
		/// <summary>
		/// While set, AppendInstruction, AppendComment and Assert add to this container instead of
		/// to m_code. CodePOUProlog sets it to the prolog container and resets it to null when
		/// done.
		/// </summary>
		private MultipleInstruction m_miCurrent;

		private bool m_bInFB;
		/// <summary>
		/// Bytes currently pushed on the system stack by generated code: +2 per PUSH or SCXT, +4
		/// per CALLS over string data, -2 per POP. GeneratePOUEpilog asserts that it is back at
		/// zero.
		/// </summary>
		private int m_nCurrentSystemStack;
		
		private Compiler m_Compiler;
		/// <summary>
		/// Makes InitRegisterManager run on the first prolog only; target settings and areas are
		/// read there.
		/// </summary>
		private bool m_bInitDone;
		private ITargetSettings m_ts;

        private ICompilerVersionManager m_compan = null;

		#endregion

		#region construction

		/// <summary>
		/// Only stores the adapter and settings; registers are set up later, on the first prolog.
		/// The compiler name is matched ignoring case, and a value that matches none of the four
		/// names leaves m_Compiler at the default value of its enum.
		/// </summary>
		public CPU166(ICodeAdapter codeadapter, ITargetSettings ts)
		{
			m_codeadapter = codeadapter as ICodeAdapter2;
			m_ts = ts;
			
			string strCompiler = ts.GetStringValue("codegenerator\\compiler", "Keil");
			if (strCompiler.Equals("Keil", StringComparison.OrdinalIgnoreCase))
				m_Compiler = Compiler.Keil;
			else if (strCompiler.Equals("Tasking VX", StringComparison.OrdinalIgnoreCase))
				m_Compiler = Compiler.TaskingVX;
			else if (strCompiler.Equals("BSO", StringComparison.OrdinalIgnoreCase))
				m_Compiler = Compiler.BSO;
			else if (strCompiler.Equals("GNU", StringComparison.OrdinalIgnoreCase))
				m_Compiler = Compiler.GNU;
		}

		/// <summary>
		/// Reads the DPP settings and assigns register roles for the chosen compiler, then
		/// registers every configured DPP with the DPP manager. Called from the first
		/// GeneratePOUProlog, and FindArea reads the adapter's area list while it runs.
		/// </summary>
		private void InitRegisterManager()
		{
			R_DPP_SP_NUM = (byte)m_ts.GetIntValue("codegenerator\\dpp-stackpointer", 2);

			//no or wrong setting means do not use DPP instancepointer
			int nDppInstance = m_ts.GetIntValue("codegenerator\\dpp-instance", -1);
			// -1 means there is no instance DPP. Any other value outside 0..3 is reported through
			// Assert, which does not stop execution, and is then treated as -1.
			if (nDppInstance != -1)
			{
				if (nDppInstance < 0 || nDppInstance > 3)
				{
					Assert(false, "Invalid instance DPP");
					nDppInstance = -1;
				}
			}

			m_RegMan = new RegisterManager(this);
			switch (m_Compiler)
			{
				case Compiler.Keil:
					// With an instance DPP, R_IP is the single 16-bit register 0xff, which
					// addresses through that DPP, and 0xfe joins the pool. Without one, R_IP is
					// the pair 0xfe/0xff holding a full 32-bit pointer.
					if (nDppInstance >= 0)
					{
						m_RegMan.AddRegister(0xfe, this, true);
						R_IP = new Register(0xff, this, true);
						// Area -1 and page offset 0xFFFF are replaced in the dppN loop below when
						// a dppN setting with the same number is present.
						R_DPP_IP = new DPPRegister((byte)nDppInstance, -1, 0xFFFF, true);
					}
					else
					{
						R_IP = new Register(0xfe, this, true);
						R_IP.PartnerReg = new Register(0xff, this, true);
						R_DPP_IP = null;
					}
					// In this layout 0xf0 is the stack pointer, 0xf1 the temporary register,
					// 0xf8/0xf9 the parameter registers (also added to the pool) and 0xfd the
					// frame pointer. 0xf2-0xf7 and 0xfa-0xfc are freely allocatable.
					R_SP = new Register(0xf0, this, false);	
					m_RegMan.TemporaryRegister = new Register(0xf1, this, false);
					m_RegMan.AddRegister(0xf2, this, false);
					m_RegMan.AddRegister(0xf3, this, false);
					m_RegMan.AddRegister(0xf4, this, false);
					m_RegMan.AddRegister(0xf5, this, false);
					m_RegMan.AddRegister(0xf6, this, false);
					m_RegMan.AddRegister(0xf7, this, false);
					m_RegMan.AddRegister(0xfa, this, false);
					m_RegMan.AddRegister(0xfb, this, false);
					m_RegMan.AddRegister(0xfc, this, false);
					R_PARAM1 = new Register(0xf8, this, false, true);
					R_PARAM2 = new Register(0xf9, this, false, true);
					m_RegMan.AddRegister(R_PARAM1);
					m_RegMan.AddRegister(R_PARAM2);
					R_FP = new Register(0xfd, this, true);	
					break;

				// The second layout puts 0xf0, 0xf1, 0xf6 and 0xf7 in the pool with the third
				// constructor argument true. It passes parameters in 0xf2/0xf3 and uses 0xf4 as
				// temporary, 0xf8 as frame pointer and 0xff as stack pointer. The instance pointer
				// is 0xf9, paired with 0xfa unless an instance DPP is configured, in which case
				// 0xfa joins the pool.
				case Compiler.TaskingVX:
					m_RegMan.AddRegister(0xf0, this, true);
					m_RegMan.AddRegister(0xf1, this, true);
					m_RegMan.AddRegister(0xf6, this, true);
					m_RegMan.AddRegister(0xf7, this, true);

					if (nDppInstance >= 0)
					{
						R_IP = new Register(0xf9, this, true);
						m_RegMan.AddRegister(0xfa, this, true);
						R_DPP_IP = new DPPRegister((byte)nDppInstance, -1, 0xFFFF, true);
					}
					else
					{
						R_IP = new Register(0xf9, this, true);
						R_IP.PartnerReg = new Register(0xfa, this, true);
						R_DPP_IP = null;
					}
					m_RegMan.AddRegister(0xf5, this, false);
					m_RegMan.AddRegister(0xfb, this, false);
					m_RegMan.AddRegister(0xfc, this, false);
					m_RegMan.AddRegister(0xfd, this, false);
					m_RegMan.AddRegister(0xfe, this, false);
					R_PARAM1 = new Register(0xf2, this, false, true);
					R_PARAM2 = new Register(0xf3, this, false, true);
					m_RegMan.AddRegister(R_PARAM1);
					m_RegMan.AddRegister(R_PARAM2);
					m_RegMan.TemporaryRegister = new Register(0xf4, this, false);
					R_FP = new Register(0xf8, this, true);
					R_SP = new Register(0xff, this, true);
					break;
			}
			Assert(!m_RegMan.TemporaryRegister.CalleeSaved, "Temporary register must not be callee saved");

			// Registers each configured DPP (dpp0..dpp3 settings; -1 or a missing setting means
			// unused) with the DPP manager, whose FindRegister is consulted on every global
			// access. Example: dpp1 = 0x8000 passes FindArea when some area covers 0x8000..0xBFFF.
			// An offset that FindArea rejects is reported but still registered, with area -1.
			m_DPPRegMan = new DPPRegisterManager(this);
			for (int nDPPNum = 0; nDPPNum < 4; nDPPNum++)
			{
				string stDPP = String.Format("dpp{0}",nDPPNum);
				int nPageOffset = m_ts.GetIntValue("codegenerator\\"+stDPP, -1);
				if (nPageOffset >= 0)
				{
					int nIndex = FindArea(nPageOffset);
					Assert(nIndex >= 0, "Invalid "+stDPP+"-Offset");
					// The instance DPP reuses the R_DPP_IP object created above, so it receives
					// the area and page offset of its dppN setting. If there is no such setting,
					// it keeps the values given at creation and is not added to the manager.
					if (nDPPNum == nDppInstance)
					{
						R_DPP_IP.Area = nIndex;
						R_DPP_IP.PageOffset = (uint)nPageOffset;
						m_DPPRegMan.AddRegister(R_DPP_IP);
					}
					else
						m_DPPRegMan.AddRegister(new DPPRegister((byte)nDPPNum, (int)nIndex, (uint)nPageOffset, false));
				}
			}
		}

		#endregion

		#region properties

		public Compiler compiler
		{
			get { return m_Compiler; }
		}
		public Register StackPointer
		{
			get { return R_SP; }
		}
		public Register FramePointer
		{
			get { return R_FP; }
		}
		public Register InstancePointer
		{
			get { return R_IP; }
		}
		/// <summary>
		/// Added to every frame size in GeneratePOUEpilog.
		/// </summary>
		public int StackDisplacement
		{
			get { return 2; }
	    }
		public int ParameterDisplacement
		{
			get { return 0; }
		}

		#endregion

		#region code generation

		/// <summary>
		/// Starts a new unit: resets the system-stack count and opens a fresh buffer. It then
		/// decides whether the unit is a function block (signature type BuildMetaClassEx). Only a
		/// function block keeps the instance pointer outside the pool, so other units can allocate
		/// its registers. The prolog container is appended empty and is filled later by
		/// GeneratePOUEpilog.
		/// </summary>
		public void GeneratePOUProlog(bool bSystem, ISignature signature)
		{
			m_nCurrentSystemStack = 0;
			m_code = new CompiledCode(this, Adapter);

			if (!m_bInitDone)
			{
				InitRegisterManager();
				m_bInitDone = true;
			}			
			
			if (signature != null && signature.POUType == Operator.BuildMetaClassEx)
			{
				m_bInFB = true;
				// R_IP is null after a unit that was not a function block; RemoveInstancePointer
				// takes it back out of the pool.
				if (R_IP == null) // InstancePointer has been removed from list
					R_IP = m_RegMan.RemoveInstancePointer();
			}
			else
			{
				m_bInFB = false;
				if (R_IP != null) // InstancePointer must be added to list
					m_RegMan.AddInstancePointer(R_IP);
				// After lending the instance pointer to the pool, R_IP becomes null, so
				// InstancePointer is null for the rest of this unit.
				R_IP = null;
			}
			
			m_RegMan.Reset();

			AppendComment("Prolog");
			m_InstrProlog = new MultipleInstruction();
			m_code.AppendEntry(m_InstrProlog);	
		}

		/// <summary>
		/// Called after the body. The frame grows by StackDisplacement; for example, 6 bytes of
		/// locals become an 8-byte frame. The prolog is then generated into its reserved slot, now
		/// that the EverUsed flags of the body's registers are known, and the epilog is appended.
		/// The final assert checks that the system stack is balanced.
		/// </summary>
		public void GeneratePOUEpilog(bool bSystem, int nStackSize, ISignature signature)
		{
			//reserve one word on stack for frame pointer backup
            nStackSize += StackDisplacement;

			CodePOUProlog(bSystem, nStackSize, signature);
			AppendComment("Epilog");
			CodePOUEpilog(bSystem, nStackSize);

			Assert(m_nCurrentSystemStack == 0, "System stack not clear");
		}

		/// <summary>
		/// Fills the prolog container. It saves the frame pointer, copies the stack pointer into
		/// it, lowers the stack pointer by the frame size, and stores the word read from the fixed
		/// address in the MOV_RM operand through the frame pointer with pre-decrement. Then the DPP
		/// state and the used registers are saved, and a function block loads its instance pointer
		/// from the frame at the offset the adapter reports.
		/// </summary>
		private void CodePOUProlog(bool bSystem, int nStackSize, ISignature signature)
		{
			m_miCurrent = m_InstrProlog;

			Assert(!m_RegMan.TemporaryRegister.CalleeSaved, "Invalid register usage");
			
			// PUSH and POP act on the system stack counted by m_nCurrentSystemStack. StackPointer
			// is a general register whose frame is changed by arithmetic, so the two stacks move
			// independently.
			CodePush(FramePointer.Num);
			
			CodeMove(StackPointer, FramePointer);
			CodeAllocateStack(nStackSize);
			
			Register reg = UseTempReg();
			AppendInstruction(OC.MOV_RM, reg, (ushort)0xFE12);
			AppendInstruction(OC.MOV_PREDEC, MKBYTE(reg.Num, FramePointer.Num));
			FreeTempReg();

			m_DPPRegMan.CodePOUProlog(m_bInFB, bSystem);
			
			foreach (Register Reg in m_RegMan.RegList)
			{
				if (bVersionGreaterEqualV34120 || !bSystem || Reg.CalleeSaved) // workaround only for systems
					if (Reg.EverUsed)
						CodePush(Reg.Num);
			}
            
			// The instance pointer, and its partner if it has one, is saved before it is
			// overwritten with the instance address.
			if (m_bInFB)
			{
				CodePush(InstancePointer.Num);
				if (InstancePointer.PartnerReg != null)
					CodePush(InstancePointer.PartnerReg.Num);
				
				int nInstanceOffset = Adapter.GetInstancePtrOffset(signature);
				
				// With an instance DPP, the 32-bit instance pointer is read from the frame into
				// R_IP and the temporary register. CodeCastToFarPointer turns it into a page
				// number in the temporary, which is written into the instance DPP after the DPP's
				// old value is saved. Bits 14 and 15 of R_IP are set to the DPP number; for DPP 1,
				// bit 14 is set and bit 15 cleared. The partner link is then removed so R_IP stays
				// a 16-bit register. Without an instance DPP, CodeLoadRelative loads the full
				// pointer into the R_IP pair.
				if (R_DPP_IP != null)
				{
					Assert(InstancePointer.PartnerReg == null, "Invalid instance pointer");
                    AppendComment("Initialise instance DPP");
					
                    //load instance pointer from frame
                    InstancePointer.PartnerReg = UseTempReg();
                    AppendInstruction(OC.MOV_RINDOFF, MKBYTE(InstancePointer.Num, FramePointer.Num), (ushort)nInstanceOffset);
                    AppendInstruction(OC.MOV_RINDOFF, MKBYTE(InstancePointer.PartnerReg.Num, FramePointer.Num), (ushort)(nInstanceOffset + 2));
                    
                    CodeCastToFarPointer(InstancePointer);
					//backup of ip dpp reg
					CodePush(R_DPP_IP);
					AppendInstruction(OC.MOV_MR, InstancePointer.PartnerReg, SFRADR(R_DPP_IP.Num));
					CodeBit(InstancePointer, 14, (R_DPP_IP.Num&1) == 1);
					CodeBit(InstancePointer, 15, (R_DPP_IP.Num&2) == 2);
                    InstancePointer.PartnerReg = null;
					FreeTempReg();
				}
				else
					CodeLoadRelative(TypeClass.POINTER, FramePointer, null, nInstanceOffset, InstancePointer, -1);
			}
			// Later appends go to the main buffer again.
			m_miCurrent = null;
		}

		/// <summary>
		/// Undoes CodePOUProlog in reverse order: instance DPP and instance pointer, used registers
		/// from the end of the list, DPP manager state, frame pointer. Then the frame is released
		/// and RETS returns. The pop tests match the push tests, so the system-stack count returns
		/// to zero.
		/// </summary>
		private void CodePOUEpilog(bool bSystem, int nStackSize)
		{
			if (m_bInFB)
			{
				if (R_DPP_IP != null)
					CodePop(R_DPP_IP);
				if (InstancePointer.PartnerReg != null)
					CodePop(InstancePointer.PartnerReg.Num);
				CodePop(InstancePointer.Num);
			}
			for (int i = m_RegMan.RegList.Count-1; i >= 0; i--)
			{
				Register Reg = m_RegMan.RegList[i] as Register;
				if (bVersionGreaterEqualV34120 || !bSystem || Reg.CalleeSaved)
					if (Reg.EverUsed)
						CodePop(Reg.Num);
			}
			m_DPPRegMan.CodePOUEpilog(m_bInFB, bSystem);

			CodePop(FramePointer.Num);

			CodeClearStack(nStackSize);
			AppendInstruction(OC.RETS, (byte)0);
		}

		/// <summary>
		/// Lets the buffer finish with the compiled unit and returns it. It requires a prior
		/// GeneratePOUProlog, since m_code is created there.
		/// </summary>
		public CompiledCode GenerateCode(ICompiledPOU cpou)
		{
			m_code.Generate(cpou);
			return m_code;
		}

		#region load/store/move

		/// <summary>
		/// Splits the value into 16-bit halves. The low half goes into RegDest and, for types that
		/// need two registers, bits 16-31 go into the partner; higher bits are dropped. Example:
		/// 0x00012345 as DWORD loads 0x2345 with the 16-bit immediate form and 0x0001 with the
		/// 4-bit form.
		/// </summary>
		public void CodeLoadConstant(ulong ul, TypeClass tc, Register RegDest)
		{
			Int64Union i = Int64Union.Empty();
			i.m_ulong = ul;

			Assert(Adapter.IsScalar(tc), "Unknown constant type");

			CodeLoadConstant(i.m_ushort0, tc, RegDest);
			if (Use2Reg(tc))
				CodeLoadConstant(i.m_ushort1, tc, RegDest.PartnerReg);
		}

		/// <summary>
		/// Values 0..15 fit the one-word 4-bit immediate form; larger ones use the two-word 16-bit
		/// form. tc is not consulted.
		/// </summary>
		private void CodeLoadConstant(ushort us, TypeClass tc, Register RegDest)
		{
			if (FitsInData4(us))
				AppendInstruction(OC.MOV_RD4, RegDest, (byte)us);
			else
				AppendInstruction(OC.MOV_RI, RegDest, us);
		}

		/// <summary>
		/// Places the string bytes inline in the code. A relocatable CALLS gets the size of the
		/// data entry as its operand, so the call lands past the data. The return address it leaves
		/// on the system stack points at the data and is popped into RegDest and its partner,
		/// giving a 32-bit pointer to the string. The +4 balances the two pops, and the group keeps
		/// the call, the data and the pops together.
		/// </summary>
		public void CodeLoadConstant(string st, byte[] bytes, TypeClass tc, Register RegDest)
		{
			StartGroupInstruction();

			StringConstantEntry sce = new StringConstantEntry(st, bytes, tc);

			AppendRelocationInstruction(OC.CALLS, 0, (ushort)sce.CodeSize);
			m_nCurrentSystemStack += 4;
			
			m_code.AppendEntry(sce);
			
			CodePop(RegDest.Num);
			CodePop(RegDest.PartnerReg.Num);

			EndGroupInstruction();
		}

		/// <summary>
		/// Same inline technique. STRING text is encoded with Encoding.Default and every other type
		/// with Encoding.Unicode, at two bytes per character.
		/// </summary>
		public void CodeLoadConstant(string st, TypeClass tc, Register RegDest)
		{
			StartGroupInstruction();

			StringConstantEntry sce = null;

			if (tc == TypeClass.STRING)
				sce = new StringConstantEntry(st, Encoding.Default);
			else
				sce = new StringConstantEntry(st, Encoding.Unicode);

			AppendRelocationInstruction(OC.CALLS, 0, (ushort)sce.CodeSize);
			m_nCurrentSystemStack += 4;

			m_code.AppendEntry(sce);

			CodePop(RegDest.Num);
			CodePop(RegDest.PartnerReg.Num);

			EndGroupInstruction();
		}

		/// <summary>
		/// Loads area start plus nAddress as a 32-bit constant. The index is added with
		/// TypeClass.INT, so only the low word changes and no carry reaches the partner. Example:
		/// area start 0x40000, address 0x10 and scaled index 6 give 0x00040016.
		/// </summary>
		public void CodeLoadGlobalAddress(int iArea, int nAddress, Register RegDest,
											Register RegIndex, int nScale)
		{
			CodeScaleIndexRegister(RegIndex, nScale);

			Assert(nAddress >= 0, "Invalid address");
			uint ui = (uint)(nAddress + GetAreaStartAddress(iArea));

			CodeLoadConstant(ui, TypeClass.DWORD, RegDest);
			if (RegIndex != null)
				CodeOperator(Operator.Add, TypeClass.INT, RegDest, RegIndex);
		}

		/// <summary>
		/// Reads a global into RegDest. If a DPP covers the address, its 16-bit offset is used
		/// directly. Otherwise an EXTS prefix carries the high word as segment and the low word
		/// becomes the offset; for example, 0x00041234 gives segment 0x0004 and offset 0x1234. The
		/// EXTS range is 1, or 2 for 4-byte types, and the group keeps the prefix next to the
		/// accesses.
		/// </summary>
		public void CodeLoadGlobal(int iArea, int nAddress, TypeClass tc, Register RegDest,
									Register RegIndex, int nScale)
		{
			Assert(nAddress >= 0, "Invalid address");
			uint ui = (uint)(nAddress + GetAreaStartAddress(iArea));
			CodeScaleIndexRegister(RegIndex, nScale);

			int size = Adapter.GetTypeSize(tc);
			bool bSigned = Adapter.IsSigned(tc);

			//check for DPP register for area
			ushort usDPPPageOffset = 0;
			bool bGroupedInstruction = false;
			DPPRegister dppFound = m_DPPRegMan.FindRegister(iArea, ui, m_bInFB);
			if (dppFound != null)
				usDPPPageOffset = dppFound.GetOffset(ui);
			else
			{
				ushort usBaseOffset = HIWORD(ui);
				usDPPPageOffset = LOWORD(ui);

				byte EXTRMode = 1;
				if (size > 2)
					EXTRMode = 2;

				//it is probably a local var, so we need to use a segment override
				bGroupedInstruction = true;
				StartGroupInstruction();
				
				//setup the segment override
				AppendInstruction(OC.EXTS_SEG, EXTS_IRANGE(EXTRMode), usBaseOffset);
			}

			// Size 0 is handled like a byte. Byte loads need a register with byte halves;
			// otherwise the temporary register receives the byte and is copied into RegDest. With
			// an index, the byte is loaded into the low half and then extended within the same
			// register by MOVBZ/MOVBS.
			switch (size)
			{
				case 1:
				case 0:
				{
					Register RegByte = RegDest;
					if (!RegDest.HasByteAccess())
						RegByte = UseTempReg();
					if (RegIndex == null)
					{
						if (!bSigned)
							AppendInstruction(OC.MOVBZ_RM, RegByte.Num, usDPPPageOffset);
						else
							AppendInstruction(OC.MOVBS_RM, RegByte.Num, usDPPPageOffset);
					}
					else
					{
						AppendInstruction(OC.MOVB_RINDOFF, MKBYTE(RegByte.NumLO, RegIndex.Num), usDPPPageOffset);
						if (!bSigned)
							AppendInstruction(OC.MOVBZ_RR, RegByte.NumLO, RegByte.Num);
						else
							AppendInstruction(OC.MOVBS_RR, RegByte.NumLO, RegByte.Num);
					}
					if (!RegDest.HasByteAccess())
					{
						CodeMove(RegByte, RegDest);
						FreeTempReg();
					}
					break;
				}
				case 2:
					if (RegIndex == null)
						AppendInstruction(OC.MOV_RM, RegDest, usDPPPageOffset);
					else
						AppendInstruction(OC.MOV_RINDOFF, RegDest, RegIndex, usDPPPageOffset);
					break;
				// Two word reads at the offset and at offset+2 fill the low and high words. Under
				// a segment override, the EXTS range of 2 already spans both reads; otherwise an
				// atomic sequence of 2 holds them together.
				case 4:
					//to avoid singlecycle-instruction-interrupts we must make this atomic
					if (!bGroupedInstruction)
						StartAtomicSequence(2);
					if (RegIndex == null)
					{
						AppendInstruction(OC.MOV_RM, RegDest, usDPPPageOffset);
						AppendInstruction(OC.MOV_RM, RegDest.PartnerReg, (ushort)(usDPPPageOffset + 2));
					}
					else
					{
						AppendInstruction(OC.MOV_RINDOFF, RegDest, RegIndex, usDPPPageOffset);
						AppendInstruction(OC.MOV_RINDOFF, RegDest.PartnerReg, RegIndex, (ushort)(usDPPPageOffset + 2));
					}
					if (!bGroupedInstruction)
						EndAtomicSequence();
					break;
				default:
					Assert(false, "Invalid type size");
					break;
			}

			if (bGroupedInstruction)
				EndGroupInstruction();
		}
		
		/// <summary>
		/// Writes RegSrc to a global, choosing a DPP offset or a segment override as CodeLoadGlobal
		/// does. Here the EXTS prefix is emitted inside each size case, after any copy into the
		/// temporary register, so the counted range starts at the store rather than at the move.
		/// </summary>
		public void CodeStoreGlobal(int iArea, int nAddress, TypeClass tc, Register RegSrc,
									Register RegIndex, int nScale)
		{
			CodeScaleIndexRegister(RegIndex, nScale);

			Assert((nAddress >= 0), "Invalid address");
			uint ui = (uint)(nAddress + GetAreaStartAddress(iArea));

			int size = Adapter.GetTypeSize(tc);
			bool bSigned = Adapter.IsSigned(tc);

			bool bGroupedInstruction = false;
			//default to avoid compiler warnings
			ushort usBankSelect = 0;
			ushort usDPPPageOffset = 0;

			//check for DPP register for area
			DPPRegister dppFound = m_DPPRegMan.FindRegister(iArea, ui, m_bInFB);
			if (dppFound != null)
				usDPPPageOffset = dppFound.GetOffset(ui);
			else
			{
				usBankSelect = HIWORD(ui);
				usDPPPageOffset = LOWORD(ui);

				//we need to use segment override
				bGroupedInstruction = true;
				StartGroupInstruction();
			}

			switch (size)
			{
				case 1:
				case 0:
				{
					Register RegByteToMove = RegSrc;
					if (!RegSrc.HasByteAccess())
					{
						Register temp = UseTempReg();
						CodeMove(RegSrc, temp);
						RegByteToMove = temp;
					}
					
					//setup the bank selection
					if (bGroupedInstruction)
						AppendInstruction(OC.EXTS_SEG, EXTS_IRANGE(1), usBankSelect);
					
					if (RegIndex == null)
						AppendInstruction(OC.MOVB_MR, RegByteToMove.NumLO, usDPPPageOffset);
					else
						AppendInstruction(OC.MOVB_INDOFFR, MKBYTE(RegByteToMove.NumLO, RegIndex.Num), usDPPPageOffset);

					if (!RegSrc.HasByteAccess())
						FreeTempReg();
					break;
				}
				case 2:
					//setup the bank selection
					if (bGroupedInstruction)
						AppendInstruction(OC.EXTS_SEG, EXTS_IRANGE(1), usBankSelect);
					if (RegIndex == null)
						AppendInstruction(OC.MOV_MR, RegSrc, usDPPPageOffset);
					else
						AppendInstruction(OC.MOV_INDOFFR, RegSrc, RegIndex, usDPPPageOffset);
					break;
				case 4:
					if (bGroupedInstruction)
					{
						//setup the bank selection
						AppendInstruction(OC.EXTS_SEG, EXTS_IRANGE(2), usBankSelect);
					}
					else
						StartAtomicSequence(2);
					if (RegIndex == null)
					{
						AppendInstruction(OC.MOV_MR, RegSrc, usDPPPageOffset);
						AppendInstruction(OC.MOV_MR, RegSrc.PartnerReg, (ushort)(usDPPPageOffset + 2));
					}
					else
					{
						AppendInstruction(OC.MOV_INDOFFR, RegSrc, RegIndex, usDPPPageOffset);
						AppendInstruction(OC.MOV_INDOFFR, RegSrc.PartnerReg, RegIndex, (ushort)(usDPPPageOffset + 2));
					}
					if (!bGroupedInstruction)
						EndAtomicSequence();
					break;
				default:
					Assert(false, "Invalid type size");
					break;
			}

			if (bGroupedInstruction)
				EndGroupInstruction();

		}

		/// <summary>
		/// Computes a 32-bit address of a stack, frame or instance slot. The offset must lie in
		/// -8192..8191 (FitsInPage). An instance pointer without a DPP is already a 32-bit pair, so
		/// the offset and index are added to its low word. Other bases are 16-bit DPP offsets:
		/// after the additions, the partner is loaded from the DPP that maps them (the instance DPP
		/// or the stack DPP), and CodeCastToHugePointer forms the 32-bit pointer.
		/// </summary>
		public void CodeLoadRelativeAddress(Register RegBase, Register RegIndex, int nOffset, Register RegDest, int nScale)
		{
			Assert(RegBase == StackPointer || RegBase == FramePointer || RegBase == InstancePointer, "Invalid base register");
			Assert(FitsInPage((uint)nOffset), "Offset out of range");

			CodeScaleIndexRegister(RegIndex, nScale);

			if (RegBase == InstancePointer && R_DPP_IP == null)
			{
				Assert(InstancePointer.PartnerReg != null, "Wrong register type");
				//no far pointer, only base address
				CodeMove(RegBase, RegDest);
				if (nOffset != 0)
					CodeOperatorConst(Operator.Add, TypeClass.INT, RegDest, (uint)nOffset, false);
				if (RegIndex != null)
					CodeOperator(Operator.Add, TypeClass.INT, RegDest, RegIndex);
			}
			else
			{
				CodeMove(RegBase, RegDest);
				if (nOffset != 0)
					CodeOperatorConst(Operator.Add, TypeClass.INT, RegDest, (uint)nOffset, false);
				if (RegIndex != null)
					CodeOperator(Operator.Add, TypeClass.INT, RegDest, RegIndex);
				if (RegBase == InstancePointer)
					AppendInstruction(OC.MOV_RM, RegDest.PartnerReg, SFRADR(R_DPP_IP.Num));
				else
					AppendInstruction(OC.MOV_RM, RegDest.PartnerReg, SFRADR(R_DPP_SP_NUM));
				CodeCastToHugePointer(RegDest, RegDest.PartnerReg);
			}
		}

		/// <summary>
		/// A segment override is chosen only for an instance-pointer pair. With an index, the base
		/// is added into RegIndex, which keeps that sum afterwards. RegIndex also borrows the
		/// base's partner for the duration of CodeLoad, so the EXTS can use it; its own partner is
		/// restored afterwards.
		/// </summary>
		public void CodeLoadRelative(TypeClass tc, Register RegBase, Register RegIndex, int nOffset, Register RegDest, int nScale)
		{
			Assert(RegBase == StackPointer || RegBase == FramePointer || RegBase == InstancePointer, "Invalid base register");

			bool bSegmentOverride = (RegBase == InstancePointer && R_DPP_IP == null);
			
			CodeScaleIndexRegister(RegIndex, nScale);

			//<base> + <index> * <scale> = <addr>
			if (RegIndex != null)
			{
				CodeOperator(Operator.Add, TypeClass.INT, RegIndex, RegBase);
				Register temp = RegIndex.PartnerReg;
				RegIndex.PartnerReg = RegBase.PartnerReg;
				CodeLoad(tc, RegIndex, nOffset, RegDest, bSegmentOverride);
				RegIndex.PartnerReg = temp;
			}
			else
				CodeLoad(tc, RegBase, nOffset, RegDest, bSegmentOverride);
		}

		/// <summary>
		/// Store counterpart of CodeLoadRelative, with the same changes to RegIndex.
		/// </summary>
		public void CodeStoreRelative(TypeClass tc, Register RegBase, Register RegIndex,
											int nOffset, Register RegSrc, int nScale)
		{
			Assert(RegBase == StackPointer || RegBase == FramePointer || RegBase == InstancePointer, "Invalid base register");

			bool bSegmentOverride = (RegBase == InstancePointer && R_DPP_IP == null);

			CodeScaleIndexRegister(RegIndex, nScale);

			//<hugepointer> + (<index> * <scale> + <offset>)
			if (RegIndex != null)
			{
				CodeOperator(Operator.Add, TypeClass.INT, RegIndex, RegBase);
				Register temp = RegIndex.PartnerReg;
				RegIndex.PartnerReg = RegBase.PartnerReg;
				CodeStore(tc, RegIndex, nOffset, RegSrc, bSegmentOverride);
				RegIndex.PartnerReg = temp;
			}
			else
				CodeStore(tc, RegBase, nOffset, RegSrc, bSegmentOverride);
		}

		/// <summary>
		/// RegBase must be a 32-bit pointer pair. The copy in RegDest gets the offset and index
		/// added to its low word only.
		/// </summary>
		public void CodeLoadDerefAddress(Register RegBase, Register RegIndex, int nOffset, Register RegDest, int nScale)
		{
			Assert(FitsInPage((uint)nOffset), "Offset out of range");
			CodeScaleIndexRegister(RegIndex, nScale);
			Assert(RegBase.PartnerReg != null, "Wrong register type");

			CodeMove(RegBase, RegDest);
			if (nOffset != 0)
				CodeOperatorConst(Operator.Add, TypeClass.INT, RegDest, (uint)nOffset, false);
			if (RegIndex != null)
				CodeOperator(Operator.Add, TypeClass.INT, RegDest, RegIndex);
		}
		
		/// <summary>
		/// RegBase is changed: the scaled index is added to its low word before the load. The load
		/// always uses a segment override from RegBase.PartnerReg.
		/// </summary>
		public void CodeLoadDeref(TypeClass tc, Register RegBase, Register RegIndex,
									int nOffset, Register RegDest, int nScale)
		{
			CodeScaleIndexRegister(RegIndex, nScale);

			if (RegIndex != null)
				CodeOperator(Operator.Add, TypeClass.INT, RegBase, RegIndex);

			CodeLoad(tc, RegBase, nOffset, RegDest, true);
		}
		
		public void CodeStoreDeref(TypeClass tc, Register RegBase, Register RegIndex,
									int nOffset, Register RegSrc, int nScale)
		{
			CodeScaleIndexRegister(RegIndex, nScale);

			if (RegIndex != null)
				CodeOperator(Operator.Add, TypeClass.INT, RegBase, RegIndex);

			CodeStore(tc, RegBase, nOffset, RegSrc, true);
		}

		/// <summary>
		/// Applies op with an immediate operand. It returns false when it emits nothing, and the
		/// caller must then use a register operand; examples are Sub with the constant as first
		/// operand, or 32-bit shifts. Constants 0..7 use the one-word 3-bit form and others the
		/// two-word form with their low and high halves. With the 3-bit form the high-word operand
		/// is 0, which equals the high half of such a small constant.
		/// </summary>
		public bool CodeOperatorConst(Operator op, TypeClass tc, Register Reg, ulong ul, bool bOp1IsConst)
		{
			Assert(!Adapter.IsReal(tc), "Unexpected REAL type");
			
			Int64Union i = Int64Union.Empty();
			i.m_ulong = ul;

			bool bHiWord = Use2Reg(tc);
			bool bDataValid3 = FitsInData3(ul);
			bool bDataValid4 = FitsInData4(ul);

			switch (op)
			{
				case Operator.Add:
					if (bDataValid3)
					{
						AppendInstruction(OC.ADD_RD3, Reg.Num, i.m_byte0);
						if (bHiWord)
							AppendInstruction(OC.ADDC_RD3, Reg.PartnerReg.Num, (byte)0x00);
					}
					else
					{
						AppendInstruction(OC.ADD_RI, Reg, i.m_ushort0);
						if (bHiWord)
							AppendInstruction(OC.ADDC_RI, Reg.PartnerReg, i.m_ushort1);
					}
					return true;

				case Operator.Sub:
				case Operator.Minus:
					if (bOp1IsConst) return false;
					
					if (bDataValid3)
					{
						AppendInstruction(OC.SUB_RD3, Reg.Num, i.m_byte0);
						if (bHiWord)
							AppendInstruction(OC.SUBC_RD3, Reg.PartnerReg.Num, (byte)0x00);
					}
				    else
				    {
					    AppendInstruction(OC.SUB_RI, Reg, i.m_ushort0);
					    if (bHiWord)
							AppendInstruction(OC.SUBC_RI, Reg.PartnerReg, i.m_ushort1);
					}
					return true;
				
				case Operator.Xor:
				case Operator.XorSymbol:
					if (bDataValid3)
					{
						AppendInstruction(OC.XOR_RD3, Reg.Num, i.m_byte0);
						if (bHiWord)
							AppendInstruction(OC.XOR_RD3, Reg.PartnerReg.Num, (byte)0x00);
					}
					else
					{
						AppendInstruction(OC.XOR_RI, Reg, i.m_ushort0);
						if (bHiWord)
							AppendInstruction(OC.XOR_RI, Reg.PartnerReg, i.m_ushort1);
					}
					return true;

				case Operator.And:
				case Operator.BoolxAndxBool:
					if (bDataValid3)
					{
						AppendInstruction(OC.AND_RD3, Reg.Num, i.m_byte0);
						if (bHiWord)
							AppendInstruction(OC.AND_RD3, Reg.PartnerReg.Num, (byte)0x00);
					}
					else
					{
						AppendInstruction(OC.AND_RI, Reg, i.m_ushort0);
						if (bHiWord)
							AppendInstruction(OC.AND_RI, Reg.PartnerReg, i.m_ushort1);
					}
					return true;

				case Operator.Or:
				case Operator.BoolxOrxBool:
					if (bDataValid3)
					{
						AppendInstruction(OC.OR_RD3, Reg.Num, i.m_byte0);
						if (bHiWord)
							AppendInstruction(OC.OR_RD3, Reg.PartnerReg.Num, (byte)0x00);
					}
					else
					{
						AppendInstruction(OC.OR_RI, Reg, i.m_ushort0);
						if (bHiWord)
							AppendInstruction(OC.OR_RI, Reg.PartnerReg, i.m_ushort1);
					}
					return true;

				// Comparisons subtract the constant, overwriting Reg, and then set Reg to 1 when
				// the condition holds and to 0 otherwise. JMPR cc 2 skips the two one-word
				// instructions MOV 0 and JMPR UC 1 and lands on MOV 1; if it is not taken, MOV 0
				// runs and JMPR UC 1 skips MOV 1. With bOp1IsConst, 5 < x is tested as x - 5 with
				// GreaterThan.
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.GreaterEqual:
				case Operator.GreaterThan:
				case Operator.LessEqual:
				case Operator.LessThan:
				case Operator.StringLessThan:
				case Operator.StringGreaterThan:
				case Operator.StringLessEqual:
				case Operator.StringGreaterEqual:
				case Operator.StringEqual:
				case Operator.StringNotEqual:
					CC cc;

					if (bDataValid3)
					{
						AppendInstruction(OC.SUB_RD3, Reg.Num, i.m_byte0);
						if (bHiWord)
							AppendInstruction(OC.SUBC_RD3, Reg.PartnerReg.Num, (byte)0x00);
					}
					else
					{
						AppendInstruction(OC.SUB_RI, Reg, i.m_ushort0);
						if (bHiWord)
							AppendInstruction(OC.SUBC_RI, Reg.PartnerReg, i.m_ushort1);
					}

					cc = GetCondition(op, tc, bOp1IsConst);

					StartGroupInstruction();
					AppendInstruction(JMPR(cc, 2));
					AppendInstruction(OC.MOV_RD4, Reg, (byte)0);
					AppendInstruction(JMPR(CC.UC, 1));
					AppendInstruction(OC.MOV_RD4, Reg, (byte)1);
					EndGroupInstruction();

					return true;

				// Only 16-bit values with counts 0..15 get an immediate shift; signed types shift
				// arithmetically.
				case Operator.ShiftRight:
					if (bOp1IsConst || bHiWord) return false;
					
					if (bDataValid4) 
					{
						byte byShift = (byte)((uint)i.m_byte0 & 0x0f);
						
						if (Adapter.IsSigned(tc))
							AppendInstruction(OC.ASHR_RI, byShift, Reg.Num);
						else
							AppendInstruction(OC.SHR_RI, byShift, Reg.Num);
						return true;
					}
					return false;
				
				case Operator.ShiftLeft:
					if (bOp1IsConst || bHiWord) return false;

					if (bDataValid4) 
					{
						byte byShift = (byte)((uint)i.m_byte0 & 0x0f);
						
						AppendInstruction(OC.SHL_RI, byShift, Reg.Num);

						if (Adapter.IsSigned(tc))
							CodeSignExtend(Reg, tc);
						else if (!bVersionGreaterEqualV35100)
							CodeZeroExtend(Reg, tc);
						
						return true;
					}
					return false;
				
				// Byte rotations use a 16-bit shift and fold the bits that left the low byte back
				// in with ORB low, high; counts are masked to 0..7. Example: 0x81 rotated left by
				// 1 gives 0x0102 after SHL, then a low byte of 0x03 after ORB, and 0x0003 after
				// zero extension. Word rotations use ROL/ROR with counts 0..15.
				case Operator.RotateLeft:
				case Operator.RotateRight:
					if (bOp1IsConst || bHiWord || !bDataValid4) return false;

					if (Adapter.GetTypeSize(tc) == 1)
					{
						Register temp = Reg;
						if (!Reg.HasByteAccess())
						{
							temp = UseTempReg();
							CodeMove(Reg, temp);
						}
						if (op == Operator.RotateLeft)
							AppendInstruction(OC.SHL_RI, (byte)(i.m_byte0 & 0x07), temp.Num);
						else
							AppendInstruction(OC.ROR_RI, (byte)(i.m_byte0 & 0x07), temp.Num);
						AppendInstruction(OC.ORB_RR, temp.NumLO, temp.NumHI);
						if (!Reg.HasByteAccess())
						{
							CodeMove(temp, Reg);
							FreeTempReg();
						}
				
						if (Adapter.IsSigned(tc))
							CodeSignExtend(Reg, tc);
						else
							CodeZeroExtend(Reg, tc);
					}
			        else
					{
						if (op == Operator.RotateLeft)
							AppendInstruction(OC.ROL_RI, (byte)(i.m_byte0 & 0x0f), Reg.Num);
						else
							AppendInstruction(OC.ROR_RI, (byte)(i.m_byte0 & 0x0f), Reg.Num);
					}
					return true;
			}

			return false;
		}

		/// <summary>
		/// Combines Reg with a word or word pair in memory. With a DPP, the access uses the DPP
		/// offset and is made atomic for 32-bit types. Without one, an EXTS prefix with range 1 or
		/// 2 is grouped with the accesses. At most one of bAtomic and bGroupedInstruction is set,
		/// so only one closing call runs. Comparisons leave 0 or 1 in Reg, as in CodeOperatorConst.
		/// </summary>
		public void CodeRegMemOperator(Operator op, TypeClass tc, Register Reg,
											int iArea, int nAddress, bool bOperandsChanged)
		{
			Assert(!Adapter.IsString(tc), "Unexpected type STRING");
			Assert(Adapter.GetTypeSize(tc) > 1, "Unexpected type BYTE");
			Assert(nAddress >= 0, "Invalid address");
			uint ui = (uint)(nAddress + GetAreaStartAddress(iArea));

			bool bHiWord = Use2Reg(tc);

			//check for DPP register for area
			ushort usDPPPageOffset = 0;
			bool bAtomic = false;
			bool bGroupedInstruction = false;
			DPPRegister dppFound = m_DPPRegMan.FindRegister(iArea, ui, m_bInFB);
			if (dppFound != null)
			{
				usDPPPageOffset = dppFound.GetOffset(ui);
				//to avoid singlecycle-instruction-interrupts we must make this atomic
				if (bHiWord)
				{
					StartAtomicSequence(2);
					bAtomic = true;
				}
			}
			else
			{
				ushort usBaseOffset = HIWORD(ui);
				usDPPPageOffset = LOWORD(ui);

				byte EXTRMode = 1;
				
				if (bHiWord)
					EXTRMode = 2;

				//it is probably a local var, so we need to use a segment override
				bGroupedInstruction = true;
				StartGroupInstruction();
				
				//setup the segment override
				AppendInstruction(OC.EXTS_SEG, EXTS_IRANGE(EXTRMode), usBaseOffset);
			}

			switch (op)
			{
				case Operator.Add:
					AppendInstruction(OC.ADD_RM, Reg, usDPPPageOffset);
					if (bHiWord)
						AppendInstruction(OC.ADDC_RM, Reg.PartnerReg, (ushort)(usDPPPageOffset + 2));
					break;
				
				case Operator.Sub:
				case Operator.Minus:
					// Subtraction depends on operand order, so swapped operands are reported here.
					Assert(!bOperandsChanged, "Operands changed");
					AppendInstruction(OC.SUB_RM, Reg, usDPPPageOffset);
					if (bHiWord)
						AppendInstruction(OC.SUBC_RM, Reg.PartnerReg, (ushort)(usDPPPageOffset + 2));
					break;

				case Operator.Xor:
				case Operator.XorSymbol:
					AppendInstruction(OC.XOR_RM, Reg, usDPPPageOffset);
					if (bHiWord)
						AppendInstruction(OC.XOR_RM, Reg.PartnerReg, (ushort)(usDPPPageOffset + 2));
					break;
				
				case Operator.And:
				case Operator.BoolxAndxBool:
					AppendInstruction(OC.AND_RM, Reg, usDPPPageOffset);
					if (bHiWord)
						AppendInstruction(OC.AND_RM, Reg.PartnerReg, (ushort)(usDPPPageOffset + 2));
					break;
				
				case Operator.Or:
				case Operator.BoolxOrxBool:
					AppendInstruction(OC.OR_RM, Reg, usDPPPageOffset);
					if (bHiWord)
						AppendInstruction(OC.OR_RM, Reg.PartnerReg, (ushort)(usDPPPageOffset + 2));
					break;

				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.GreaterEqual:
				case Operator.GreaterThan:
				case Operator.LessEqual:
				case Operator.LessThan:
				case Operator.StringLessThan:
				case Operator.StringGreaterThan:
				case Operator.StringLessEqual:
				case Operator.StringGreaterEqual:
				case Operator.StringEqual:
				case Operator.StringNotEqual:
					AppendInstruction(OC.SUB_RM, Reg, usDPPPageOffset);
					if (bHiWord)
						AppendInstruction(OC.SUBC_RM, Reg.PartnerReg, (ushort)(usDPPPageOffset + 2));
					
					CC cc = GetCondition(op, tc, bOperandsChanged);
					AppendInstruction(JMPR(cc, 2));
					AppendInstruction(OC.MOV_RD4, Reg, (byte)0x00);
					AppendInstruction(JMPR(CC.UC, 1));
					AppendInstruction(OC.MOV_RD4, Reg, (byte)1);

					break;

				case Operator.Mul:
				case Operator.Div:
				case Operator.Mod:
				case Operator.UnaryNot:
					break;
			}

			if (bGroupedInstruction)
				EndGroupInstruction();
			
			if (bAtomic)
				EndAtomicSequence();
		}

		/// <summary>
		/// Register-register operations; Reg0 receives the result. For 32-bit types the low words
		/// are combined first and the high words second, with the carry-using form (ADDC, SUBC)
		/// where the operation needs it.
		/// </summary>
		public void CodeOperator(Operator op, TypeClass tc, Register Reg0, Register Reg1)
		{
			Assert(!Adapter.IsReal(tc), "Unexpected REAL type");
			
			bool bHiWord = Use2Reg(tc);

			switch (op)
			{
				case Operator.Add:
					AppendInstruction(OC.ADD_RR, Reg0, Reg1);
					if (bHiWord)
						AppendInstruction(OC.ADDC_RR, Reg0.PartnerReg, Reg1.PartnerReg);
					return;
				
				case Operator.Sub:
				case Operator.Minus:
					AppendInstruction(OC.SUB_RR, Reg0, Reg1);
					if (bHiWord)
						AppendInstruction(OC.SUBC_RR, Reg0.PartnerReg, Reg1.PartnerReg);
					return;

				case Operator.Xor:
				case Operator.XorSymbol:
					AppendInstruction(OC.XOR_RR, Reg0, Reg1);
					if (bHiWord)
						AppendInstruction(OC.XOR_RR, Reg0.PartnerReg, Reg1.PartnerReg);
					return;

				case Operator.And:
				case Operator.BoolxAndxBool:
					AppendInstruction(OC.AND_RR, Reg0, Reg1);
					if (bHiWord)
						AppendInstruction(OC.AND_RR, Reg0.PartnerReg, Reg1.PartnerReg);
					return;
				
				case Operator.Or:
				case Operator.BoolxOrxBool:
					AppendInstruction(OC.OR_RR, Reg0, Reg1);
					if (bHiWord)
						AppendInstruction(OC.OR_RR, Reg0.PartnerReg, Reg1.PartnerReg);
					return;

				// For BOOL/BIT, XOR with 1 flips bit 0 and the AND keeps only that bit. For other
				// types, CPL inverts all bits, and byte types are then zero-extended so only the
				// byte's bits stay set.
				case Operator.UnaryNot:
					//complement all bits
					if (tc == TypeClass.BOOL || tc == TypeClass.BIT)
					{
						AppendInstruction(OC.XOR_RD3, Reg0.Num, (byte)1);
						CodeOperatorConst(Operator.And, tc, Reg0, 1, false);
					}
					else
					{
						AppendInstruction(OC.CPL, Reg0.Num, (byte)0);
						if (bHiWord)
							AppendInstruction(OC.CPL, Reg0.PartnerReg.Num, (byte)0);
						else
							CodeZeroExtend(Reg0, tc);
					}
					return;

				// 16-bit: the product's low word is read back through SFRADR(7). 32-bit: only the
				// low 32 bits of the product are formed, with high = low(a.hi*b.lo) +
				// low(a.lo*b.hi) + high(a.lo*b.lo) and low = low(a.lo*b.lo). Low halves are read
				// through SFRADR(7) and high halves through SFRADR(6). Example: 0x00010002 * 3
				// gives high 3 + 0 + 0 and low 6, that is 0x00030006.
				case Operator.Mul:
				case Operator.Times:
					if (!bHiWord)
					{
						if (Adapter.IsSigned(tc))
							AppendInstruction(OC.MUL, Reg0, Reg1);
						else
							AppendInstruction(OC.MULU, Reg0, Reg1);
						AppendInstruction(OC.MOV_RM, Reg0, SFRADR(7));
						return;
					}
					AppendInstruction(OC.MULU, Reg0.PartnerReg, Reg1);
					AppendInstruction(OC.MOV_RM, Reg0.PartnerReg, SFRADR(7));
					AppendInstruction(OC.MULU, Reg0, Reg1.PartnerReg);
					AppendInstruction(OC.ADD_RM, Reg0.PartnerReg, SFRADR(7));
					AppendInstruction(OC.MULU, Reg0, Reg1);
					AppendInstruction(OC.MOV_RM, Reg0, SFRADR(7));
					AppendInstruction(OC.ADD_RM, Reg0.PartnerReg, SFRADR(6));
					return;

				// For Mod, a prefix tests the flags left by the preceding instruction. When they
				// do not satisfy NE, Reg0 becomes 0 and JMPR UC 7 skips the 7 words that follow: a
				// two-word MOV_MR, a one-word DIV and two two-word MOV_RM. The dividend is written
				// through SFRADR(7), divided by Reg1, and read back through SFRADR(7). For Mod,
				// register number 7 is first loaded from SFRADR(6), so Reg0 receives that value
				// instead.
				case Operator.Div:
				case Operator.Mod:
					if (!bHiWord)
					{
						if (op == Operator.Mod)
						{
							StartGroupInstruction();
							AppendInstruction(JMPR(CC.NE, 2));
							AppendInstruction(OC.MOV_RD4, Reg0, (byte)0);
							AppendInstruction(JMPR(CC.UC, 7));
							EndGroupInstruction();
						}
						AppendInstruction(OC.MOV_MR, Reg0, SFRADR(7));
						if (Adapter.IsSigned(tc))
							AppendInstruction(OC.DIV, Reg1.Num, Reg1.Num);
						else
							AppendInstruction(OC.DIVU, Reg1.Num, Reg1.Num);
						if (op == Operator.Mod)
							AppendInstruction(OC.MOV_RM, (byte)7, SFRADR(6));
						AppendInstruction(OC.MOV_RM, Reg0, SFRADR(7));
						return;
					}
					else
					{
						Assert(false, "Needs external function call");
						return;
					}

				// Keeps the smaller (Min) or larger (Max) of Reg0 and Reg1 in Reg0 by jumping past
				// a copy of Reg1. For strings, both pointer pairs are saved because
				// CodeStringCompare advances them. The 0/1 result is copied into a separate BOOL
				// register and the pointers are restored. The jump is taken when Reg0 > Reg1 is
				// false for Min, or true for Max.
				case Operator.Min:
				case Operator.Max:
				{
					Assert(!(tc == TypeClass.REAL), "Min/Max with REAL needs external function call");

					string label = Adapter.MakeUniqueLabel("__MINMAXLABEL");

					if (Adapter.IsString(tc))
					{
						CodePush(Reg0.Num);
						CodePush(Reg0.PartnerReg.Num);
						CodePush(Reg1.Num);
						CodePush(Reg1.PartnerReg.Num);

						CodeOperator(Operator.GreaterThan, tc, Reg0, Reg1);

						Register resultreg = AllocateRegister(TypeClass.BOOL);

						// The partner link is cleared briefly so CodeMove copies only the low word
						// into the single-register result.
						Register temp = Reg0.PartnerReg;
						Reg0.PartnerReg = null;
						CodeMove(Reg0, resultreg);						
						Reg0.PartnerReg = temp;

						CodePop(Reg1.PartnerReg.Num);
						CodePop(Reg1.Num);
						CodePop(Reg0.PartnerReg.Num);
						CodePop(Reg0.Num);
						
						CodeJump(resultreg, label, op == Operator.Min);

						CodeMove(Reg1, Reg0);
						FreeRegister(resultreg);

						DefineLabel(label);
						return;
					}

					// GetCondition maps the string operators to the same conditions as LessThan
					// and GreaterThan. bPreserveReg1 keeps Reg0 intact during 32-bit compares.
					Operator jumpOp = op == Operator.Min ? Operator.StringLessThan : Operator.StringGreaterThan;

					CodeJump(jumpOp, tc, Reg0, Reg1, label, true);
					CodeMove(Reg1, Reg0);
					DefineLabel(label);

					return;
				}
				
				// The negation is skipped when the flags on entry satisfy NN. For 32-bit values,
				// the low word is negated, its carry is folded into the high word by ADDC with 0,
				// and the high word is negated; JMPR NN 3 skips those three one-word instructions.
				case Operator.Neg:
					StartGroupInstruction();
					if (!bHiWord)
					{
						AppendInstruction(JMPR(CC.NN, 1));
						AppendInstruction(OC.NEG, Reg0.Num, (byte)0);
					}
					else
					{
						AppendInstruction(JMPR(CC.NN, 3));
                        AppendInstruction(OC.NEG, Reg0.Num, (byte)0);
                        AppendInstruction(OC.ADDC_RD3, Reg0.PartnerReg.Num, (byte)0);
						AppendInstruction(OC.NEG, Reg0.PartnerReg.Num, (byte)0);
					}
					EndGroupInstruction();
					return;

				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.GreaterEqual:
				case Operator.GreaterThan:
				case Operator.LessEqual:
				case Operator.LessThan:
				case Operator.StringLessThan:
				case Operator.StringGreaterThan:
				case Operator.StringLessEqual:
				case Operator.StringGreaterEqual:
				case Operator.StringEqual:
				case Operator.StringNotEqual:
                    // Numeric comparisons subtract into Reg0, overwriting it, and then set Reg0 to
                    // 0 or 1 as in CodeOperatorConst; Reg1 is not changed.
                    if (Adapter.IsString(tc))
                    {
                        CodeStringCompare(op, tc, Reg0, Reg1);
                        return;
                    }

                    AppendInstruction(OC.SUB_RR, Reg0, Reg1);
                    if (Use2Reg(tc))
                        AppendInstruction(OC.SUBC_RR, Reg0.PartnerReg, Reg1.PartnerReg);

                    CC cc = GetCondition(op, tc, false);

                    StartGroupInstruction();
					AppendInstruction(JMPR(cc, 2));
					AppendInstruction(OC.MOV_RD4, Reg0, (byte)0);
					AppendInstruction(JMPR(CC.UC, 1));
					AppendInstruction(OC.MOV_RD4, Reg0, (byte)1);
					EndGroupInstruction();
					return;

				case Operator.ShiftLeft:
					if (!bHiWord)
					{
						AppendInstruction(OC.SHL_RR, Reg0.Num, Reg1.Num);
						if (Adapter.IsSigned(tc))
							CodeSignExtend(Reg0, tc);
						else if (!bVersionGreaterEqualV35100)
							CodeZeroExtend(Reg0, tc);
						return;
					}
					else
					{
						Assert(false, "Needs external function call");
						return;
					}

				case Operator.ShiftRight:
					if (!bHiWord)
					{
						if (Adapter.IsSigned(tc))
							AppendInstruction(OC.ASHR_RR, Reg0.Num, Reg1.Num);
						else
							AppendInstruction(OC.SHR_RR, Reg0.Num, Reg1.Num);
					}
					else
					{
						Assert(false, "Needs external function call");
						return;
					}
					return;
				
				// For byte rotation, the count is masked to 0..7 in Reg1 itself, and the bits
				// shifted out of the low byte are ORed back, as in CodeOperatorConst.
				case Operator.RotateLeft:
				case Operator.RotateRight:
					if (!bHiWord)
					{
						if (Adapter.GetTypeSize(tc) == 1)
						{
							AppendInstruction(OC.AND_RD3, Reg1.Num, (byte)7);

							Register temp = Reg0;
							if (!Reg0.HasByteAccess())
							{
								temp = UseTempReg();
								CodeMove(Reg0, temp);
							}

							//do it for high and low byte, in case we have a REF of that type and do a REF=
							if (op == Operator.RotateLeft)
								AppendInstruction(OC.SHL_RR, temp.Num, Reg1.Num);
							else
								AppendInstruction(OC.ROR_RR, temp.Num, Reg1.Num);
							AppendInstruction(OC.ORB_RR, temp.NumLO, temp.NumHI);
							
							if (!Reg0.HasByteAccess())
							{
								CodeMove(temp, Reg0);
								FreeTempReg();
							}
					
							if (Adapter.IsSigned(tc))
								CodeSignExtend(Reg0, tc);
							else
								CodeZeroExtend(Reg0, tc);
						}
						else
						{
							//16-bit
							if (op == Operator.RotateLeft)
								AppendInstruction(OC.ROL_RR, Reg0.Num, Reg1.Num);
							else
								AppendInstruction(OC.ROR_RR, Reg0.Num, Reg1.Num);
						}
						return;
					}
					else
					{
						Assert(false, "Needs external function call");
						return;
					}
			}

			// Reached by operators that have no case above; they are reported and no code is
			// emitted.
			Assert(false, "Invalid operator");
		}
		
        /// <summary>
        /// Emits a grouped read-modify-write on the word addressed by the Reg pointer pair. One is
        /// cleared by XOR with itself and receives the word read through EXTS, with the segment in
        /// Reg.PartnerReg. The raw word sets bit 0 of One, using the encoding CodeBit uses for
        /// BSET, and BMOV moves a bit between One and the register numbered 0x88 (PSW above). The
        /// register named Zero, which holds 1, is then written back through the pointer. Reg is
        /// freed and the caller's reference is replaced by One.
        /// </summary>
        public void CodeTestAndSet(TypeClass tc, ref Register Reg)
		{
			StartGroupInstruction();
			
			Register One = AllocateRegister(tc);
			CodeOperator(Operator.Xor, tc, One, One);
			
			Register Zero = AllocateRegister(TypeClass.WORD);
			AppendInstruction(OC.MOV_RD4, Zero, (byte)1);
			
			AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(4, Reg.PartnerReg.Num));
            AppendInstruction(OC.MOV_RIND, MKBYTE(One.Num, Reg.Num));

            ushort us = MKBYTE(0x00, 0x0f);
            us |= (ushort)(One.Num << 8);
			AppendInstruction(us);
			
			AppendInstruction(OC.BMOV, (byte)0x88, MKWORD(One.Num, MKBYTE(0x00, 0x00)));
			AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, Reg.PartnerReg.Num));
            AppendInstruction(OC.MOV_INDR, MKBYTE(Zero.Num, Reg.Num));

            FreeRegister(Zero);
			FreeRegister(Reg);
			Reg = One;
			
			EndGroupInstruction();
		}	
		
		/// <summary>
		/// Converts RegSrc in place and returns it; a widening conversion also attaches a newly
		/// allocated partner. Identical types, BOOL/BIT pairs and 32-bit-to-32-bit conversions need
		/// no code. Implicit conversions between types of 16 bits or fewer need none either,
		/// because such values are held in full registers.
		/// </summary>
		public Register CodeConvert(Register RegSrc, TypeClass tcFrom, TypeClass tcTo, bool bImplicit)
		{
			//same type does not need to have a conversion
			if (tcFrom == tcTo)
				return RegSrc;
            if (tcFrom == TypeClass.BOOL && tcTo == TypeClass.BIT)
                return RegSrc;
            if (tcFrom == TypeClass.BIT && tcTo == TypeClass.BOOL)
                return RegSrc;

			if (Use2Reg(tcFrom) && Use2Reg(tcTo))
				return RegSrc;

			Assert(!Adapter.IsReal(tcFrom) && !Adapter.IsReal(tcTo), "Unsupported conversion type");
			Assert(Adapter.IsScalar(tcFrom) && Adapter.IsScalar(tcTo), "Unsupported conversion type");
			Assert(!Adapter.IsString(tcFrom) && !Adapter.IsString(tcTo), "Unsupported conversion type");
            
			// Widening to 32 bits. For unsigned sources the high word is 0. For signed sources, JB
			// tests bit 15 and, if it is set, jumps to OR 0xFFFF; otherwise MOV 0 runs and JMPR UC
			// 2 skips the two-word OR. Example: INT -5 (0xFFFB) becomes 0xFFFFFFFB.
			if (Use2Reg(tcTo))
			{
                Register reg = AllocateRegister(TypeClass.WORD);
                RegSrc.PartnerReg = reg;

				//first handle the signed vars and then unsigned vars
				if (Adapter.IsSigned(tcFrom))
				{
					//signed
					StartGroupInstruction();
					AppendInstruction(OC.JB, RegSrc, MKWORD(2, MKBYTE(15, 0)));
					AppendInstruction(OC.MOV_RD4, reg, (byte)0x00);
					AppendInstruction(JMPR(CC.UC, 2));
					AppendInstruction(OC.OR_RI, reg, (ushort)0xffff);
					EndGroupInstruction();
					return RegSrc;
				}

                AppendInstruction(OC.MOV_RD4, reg, (byte)0x00);
                return RegSrc;
			}

			// Narrowing from 32 bits. For BOOL/BIT, the high word is first ORed into the low word
			// so the non-zero test sees all 32 bits. The low word is then converted as INT or
			// WORD, and the partner is freed.
			if (Use2Reg(tcFrom))
			{
				switch (tcTo)
				{
					case TypeClass.BOOL:
					case TypeClass.BIT:
						//just do a logical compare with zero for test only
						CodeOperator(Operator.Or, TypeClass.WORD, RegSrc, RegSrc.PartnerReg);
						break;
				}

				if (Adapter.IsSigned(tcFrom))
					CodeConvert(RegSrc, TypeClass.INT, tcTo, bImplicit);
				else
					CodeConvert(RegSrc, TypeClass.WORD, tcTo, bImplicit);
				FreeRegister(RegSrc.PartnerReg);
				RegSrc.PartnerReg = null;
				return RegSrc;
			}
			
			//not need to do more conversions because we work on whole registers
			if (bImplicit)
				return RegSrc;

			//for explicit conversions we need to do more work
			switch (tcTo)
			{
				case TypeClass.BIT:
				case TypeClass.BOOL:
					switch (tcFrom)
					{
						case TypeClass.BYTE:
						case TypeClass.WORD:
						case TypeClass.SINT:
						case TypeClass.INT:
						case TypeClass.USINT:
						case TypeClass.UINT:
                        case TypeClass.ENUM:
							//to BOOL test for non zero
							StartGroupInstruction();
							if (bVersionGreaterEqualV34410)
								AppendInstruction(OC.CMP_RD3, RegSrc.Num, (byte)0x00);
							AppendInstruction(JMPR(CC.EQ, 1));
							AppendInstruction(OC.MOV_RD4, RegSrc, (byte)1);
							EndGroupInstruction();
							return RegSrc;
						
						default:
							Assert(false, "Unsupported conversion!");
							break;
					}
					break;

				case TypeClass.BYTE:
				case TypeClass.WORD:
				case TypeClass.SINT:
				case TypeClass.INT:
				case TypeClass.USINT:
				case TypeClass.UINT:
                case TypeClass.ENUM:
					switch (tcFrom)
					{
						case TypeClass.BOOL:
                        case TypeClass.BIT:
							AppendInstruction(OC.AND_RD3, RegSrc.Num, (byte)1);
							return RegSrc;
						
						case TypeClass.BYTE:
						case TypeClass.WORD:
						case TypeClass.SINT:
						case TypeClass.INT:
						case TypeClass.USINT:
						case TypeClass.UINT:
                        case TypeClass.ENUM:
						{
							int sizeFrom = Adapter.GetTypeSize(tcFrom);
							int sizeTo = Adapter.GetTypeSize(tcTo);
							bool bSignedFrom = Adapter.IsSigned(tcFrom);
							bool bSignedTo = Adapter.IsSigned(tcTo);

							// Widening: a signed source is sign-extended from its own size and
							// then cleared to the target size if the target is unsigned; an
							// unsigned source is zero-extended. Otherwise the value is extended
							// from the target size. Only size-1 types change bits. Examples: SINT
							// -1 to UINT gives 0xFFFF, and INT 0x1234 to USINT gives 0x0034.
							if (sizeFrom < sizeTo)
							{
								//first sign extend from source, then clear to dest when target not signed
								if (bSignedFrom)
								{
									CodeSignExtend(RegSrc, tcFrom);
									if (!bSignedTo)
										CodeZeroExtend(RegSrc, tcTo);
								}
								else
									CodeZeroExtend(RegSrc, tcFrom);
							}
							else
							{
								if (bSignedTo)
									CodeSignExtend(RegSrc, tcTo);
								else
									CodeZeroExtend(RegSrc, tcTo);
							}
							break;
						}
						default:
							Assert(false, "Unsupported conversion!");
							break;
					}
					break;

				default:
					Assert(false, "Unsupported conversion");
					break;
			}
			
			return RegSrc;
		}

		/// <summary>
		/// Calls a unit either directly, with the target relocated by nSignatureId, or through the
		/// 32-bit address in RegAddress. Before an external call, the caller saves the in-use
		/// parameter registers, every in-use register that is not callee saved (except the address
		/// pair), the DPP state, and the frame and instance pointers if they are not callee saved.
		/// Everything saved is restored in reverse order after the call.
		/// </summary>
		public void CodeCall(ICallExpression call, Register RegAddress, bool bExternal,
								int nSignatureId)
		{	
			if (nSignatureId >= 0)
				Assert(RegAddress == null, "Invalid call");
            
			if (bExternal)
			{
				Assert(nSignatureId == -1, "Invalid call");

				if (RegAddress == R_PARAM1 || RegAddress.PartnerReg == R_PARAM1 ||
					RegAddress == R_PARAM2 || RegAddress.PartnerReg == R_PARAM2 )
				{
					Assert(false, "Invalid register usage");
					return;
				}

				foreach (Register Reg in m_RegMan.RegList)
				{
					if (Reg == R_PARAM1 || Reg == R_PARAM2)
					{
						if (Reg.Usage > 0)
							CodePush(Reg.Num);
						continue;
					}
					if (!Reg.CalleeSaved &&
						Reg != RegAddress && Reg != RegAddress.PartnerReg &&
						Reg.Usage > 0)
						CodePush(Reg.Num);
				}
				
				m_DPPRegMan.Store();
				
				if (!FramePointer.CalleeSaved)
					CodePush(FramePointer.Num);
				
				//we only allow a call to an instance within FUB
				if (m_bInFB)
				{
					if (!InstancePointer.CalleeSaved)
						CodePush(InstancePointer.Num);
					if (InstancePointer.PartnerReg != null && !InstancePointer.PartnerReg.CalleeSaved)
						CodePush(InstancePointer.PartnerReg.Num);
				}
                
				// The callee receives the current stack position as a 32-bit pointer.
				// CodeCastToHugePointer combines StackPointer's offset with the page held in the
				// stack DPP.
				CodeMove(StackPointer, R_PARAM1);
				AppendInstruction(OC.MOV_RM, R_PARAM2, SFRADR(R_DPP_SP_NUM));
				CodeCastToHugePointer(R_PARAM1, R_PARAM2);
			}

			// Indirect call: the value read through SFRADR(4) (CSP above) is pushed, and CALLR 1
			// calls past the following JMPR. The address pair is then pushed and RETS jumps to it.
			// When the callee returns, control comes back to JMPR UC 3, which skips the three
			// one-word instructions (two pushes and RETS). System-stack count: +2 for the push, +2
			// for CALLR, +2 and +2 for the two pushes, and -8 after the return, so it is
			// unchanged.
			if (RegAddress != null)
			{
				Register RegTemp = UseTempReg();
				AppendInstruction(OC.MOV_RM, RegTemp, SFRADR(4));
				CodePush(RegTemp.Num);
				FreeTempReg();

				StartGroupInstruction();
				AppendInstruction(OC.CALLR, (byte)1);
				m_nCurrentSystemStack += 2;
				DefineBreakpoint(call);
				AppendInstruction(JMPR(CC.UC, 3));
				CodePush(RegAddress.PartnerReg.Num);
				CodePush(RegAddress.Num);
				AppendInstruction(OC.RETS, (byte)0);
				m_nCurrentSystemStack -= 8;
				EndGroupInstruction();
			}
			else
			{
				DefineBreakpoint(call);
				// Direct call: the target of 0 is filled in later through SignatureIdReloc.
				Instruction32 instr = AppendInstruction(OC.CALLS, (byte)0, (ushort)0);
				instr.SignatureIdReloc = nSignatureId;
			}
				
			if (bExternal)
			{
				//we only allow a call to an instance within FUB
				if (m_bInFB)
				{
					if (InstancePointer.PartnerReg != null && !InstancePointer.PartnerReg.CalleeSaved)
						CodePop(InstancePointer.PartnerReg.Num);
					if (!InstancePointer.CalleeSaved)
						CodePop(InstancePointer.Num);
				}

				if (!FramePointer.CalleeSaved)
					CodePop(FramePointer.Num);
				
				m_DPPRegMan.Restore();
                
				for (int i=m_RegMan.RegList.Count-1; i>=0; i--)
				{
					Register Reg = m_RegMan.RegList[i] as Register;
					if (Reg == R_PARAM1 || Reg == R_PARAM2)
					{
						if (Reg.Usage > 0)
							CodePop(Reg.Num);
						continue;
					}
                    if (!Reg.CalleeSaved && 
						Reg!= RegAddress && Reg != RegAddress.PartnerReg &&
						Reg.Usage > 0)
						CodePop(Reg.Num);
				}
				
			}
		}

		/// <summary>
		/// Appends an unconditional branch; its target label is recorded with UseLabel and resolved
		/// by the buffer.
		/// </summary>
		public void CodeJump(string stLabel)
		{
			BranchInstruction bi = new BranchInstruction(CC.UC);
			m_code.AppendEntry(bi);
			m_code.UseLabel(stLabel);
		}
		
		/// <summary>
		/// Compares a BOOL with 1 and branches on EQ, or on NE when bJumpIfFalse is set.
		/// </summary>
		public void CodeJump(Register Reg, string stLabel, bool bJumpIfFalse)
		{
			Assert(Reg.PartnerReg == null, "Bool value expected");

			AppendInstruction(OC.CMP_RD3, Reg.Num, (byte)1);
			CC cc = CC.EQ;
			if (bJumpIfFalse)
				cc = CC.NE;
			BranchInstruction bi = new BranchInstruction(cc);
			m_code.AppendEntry(bi);
			m_code.UseLabel(stLabel);
		}

		/// <summary>
		/// Compares two registers and branches. 16-bit values use CMP. 32-bit values are subtracted
		/// with SUB/SUBC, in a temporary pair when Reg1 must be preserved, so the flags reflect the
		/// 32-bit difference.
		/// </summary>
		public void CodeJump(Operator op, TypeClass tcOperands, Register Reg1, Register Reg2,
								string stLabel, bool bPreserveReg1)
		{
			Assert(!Adapter.IsString(tcOperands), "Unexpected type STRING");

			bool bHiWord = Use2Reg(tcOperands);

			if (!bHiWord)
				AppendInstruction(OC.CMP_RR, Reg1, Reg2);
			else
			{
				if (bPreserveReg1)
				{
                    Register Temp = UseTempReg();
					Register TempHi = AllocateRegister(TypeClass.WORD);
					Temp.PartnerReg = TempHi;

					CodeMove(Reg1, Temp);
					AppendInstruction(OC.SUB_RR, Temp, Reg2);
					AppendInstruction(OC.SUBC_RR, Temp.PartnerReg, Reg2.PartnerReg);

                    Temp.PartnerReg = null;
                    FreeTempReg();
					FreeRegister(TempHi);
				}
				else
				{
					AppendInstruction(OC.SUB_RR, Reg1, Reg2);
					AppendInstruction(OC.SUBC_RR, Reg1.PartnerReg, Reg2.PartnerReg);
				}
			}
			CC cc = GetCondition(op, tcOperands, false);
			BranchInstruction bi = new BranchInstruction(cc);
			m_code.AppendEntry(bi);
			m_code.UseLabel(stLabel);
		}

		/// <summary>
		/// Compares Reg with a memory value, addressed through a DPP offset or an EXTS prefix
		/// grouped with the access as in CodeLoadGlobal. It then branches on the condition, which
		/// bOperandsChanged mirrors for swapped operands. The branch is appended after the group is
		/// closed.
		/// </summary>
		public void CodeJump(Operator op, TypeClass tc, Register Reg,
								int iArea, int nAddress, string stLabel,
								bool bOperandsChanged, bool bPreserveReg)
		{
			Assert(!Adapter.IsString(tc), "Unexpected type STRING");

			Assert((nAddress >= 0), "Invalid address");
			uint ui = (uint)(nAddress + GetAreaStartAddress(iArea));

			bool bHiWord = Use2Reg(tc);

			//check for DPP register for area
			ushort usBankSelect = 0;
			ushort usDPPPageOffset = 0;
			DPPRegister dppFound = m_DPPRegMan.FindRegister(iArea, ui, m_bInFB);
			bool bGroupedInstruction = false;
			if (dppFound != null)
				usDPPPageOffset = dppFound.GetOffset(ui);
			else
			{
				usBankSelect = HIWORD(ui);
				usDPPPageOffset = LOWORD(ui);
				//it is probably a local var, so we need to use a segment override
				bGroupedInstruction = true;
				StartGroupInstruction();
			}

			if (!bHiWord)
			{
				//setup the segment override
				if (bGroupedInstruction)
					AppendInstruction(OC.EXTS_SEG, EXTS_IRANGE(1), usBankSelect);
				AppendInstruction(OC.CMP_RM, Reg, usDPPPageOffset);
			}
			else
			{
				Register RegTemp, RegTempHi;

				if (bPreserveReg)
				{
					RegTemp = UseTempReg();
					RegTempHi = AllocateRegister(TypeClass.WORD);
					RegTemp.PartnerReg = RegTempHi;
					CodeMove(Reg, RegTemp);
					//setup the segment override
					if (bGroupedInstruction)
						AppendInstruction(OC.EXTS_SEG, EXTS_IRANGE(2), usBankSelect);
						
					AppendInstruction(OC.SUB_RM, RegTemp, usDPPPageOffset);
					AppendInstruction(OC.SUBC_RM, RegTemp.PartnerReg, (ushort)(usDPPPageOffset+2));

					RegTemp.PartnerReg = null;
					FreeTempReg();
					FreeRegister(RegTempHi);
				}
				else
				{
					if (bGroupedInstruction)
						AppendInstruction(OC.EXTS_SEG, EXTS_IRANGE(2), usBankSelect);
					AppendInstruction(OC.SUB_RM, Reg, usDPPPageOffset);
					AppendInstruction(OC.SUBC_RM, Reg.PartnerReg, (ushort)(usDPPPageOffset+2));
				}
			}
				
			if (bGroupedInstruction)
				EndGroupInstruction();

			CC cc = GetCondition(op, tc, bOperandsChanged);
			BranchInstruction bi = new BranchInstruction(cc);
			m_code.AppendEntry(bi);
			m_code.UseLabel(stLabel);
		}
		
		/// <summary>
		/// Compares Reg with a constant: 0..7 use the 3-bit form, larger values the 16-bit
		/// immediate. 32-bit values go through SUB/SUBC with the constant's halves, on a copy if
		/// bPreserveReg is set.
		/// </summary>
		public void CodeJump(Operator op, TypeClass tc, Register Reg,
								long l, string stLabel,
								bool bOperandsChanged, bool bPreserveReg)
		{	
			Assert(!Adapter.IsString(tc), "Unexpected type STRING");

			Int64Union i = Int64Union.Empty();
			i.m_ulong = (ulong)l;

			bool bHiWord = Use2Reg(tc);
			bool bDataValid3 = FitsInData3(i.m_ulong);

			if (!bHiWord)
			{
				if (bDataValid3)
					AppendInstruction(OC.CMP_RD3, Reg.Num, i.m_byte0);
                else
					AppendInstruction(OC.CMP_RI, Reg, i.m_ushort0);
			}
			else
			{
				if (bPreserveReg)
				{
					Register RegTemp = UseTempReg();
					Register RegTempHi = AllocateRegister(TypeClass.WORD);
					RegTemp.PartnerReg = RegTempHi;
					CodeMove(Reg, RegTemp);
					if (bDataValid3)
					{
						AppendInstruction(OC.SUB_RD3, RegTemp.Num, i.m_byte0);
						AppendInstruction(OC.SUBC_RD3, RegTemp.PartnerReg.Num, (byte)0x00);
					}
					else
					{
						AppendInstruction(OC.SUB_RI, RegTemp, i.m_ushort0);
						AppendInstruction(OC.SUBC_RI, RegTemp.PartnerReg, i.m_ushort1);
					}
					RegTemp.PartnerReg = null;
					FreeTempReg();
					FreeRegister(RegTempHi);
				}
				else
				{
					if (bDataValid3)
					{
						AppendInstruction(OC.SUB_RD3, Reg.Num, i.m_byte0);
						AppendInstruction(OC.SUBC_RD3, Reg.PartnerReg.Num, (byte)0x00);
					}
					else
					{
						AppendInstruction(OC.SUB_RI, Reg, i.m_ushort0);
						AppendInstruction(OC.SUBC_RI, Reg.PartnerReg, i.m_ushort1);
					}
				}
			}
			CC cc = GetCondition(op, tc, bOperandsChanged);
			BranchInstruction bi = new BranchInstruction(cc);
			m_code.AppendEntry(bi);
			m_code.UseLabel(stLabel);
		}

		public JumpTable CreateJumpTable(TypeClass tc, long lStart, long lEnd)
		{
			return new JumpTable(tc, lStart, lEnd);
		}
		
		/// <summary>
		/// Switch by table. The value is rebased to jt.Start in a new register, leaving RegSwitch
		/// intact, and values above jt.Length - 1 branch to the end label. A call placed just
		/// before the table leaves the table's address on the system stack; it is popped into
		/// RegTemp, the index times 4 (ShiftLeft by 2) is added, and JMPI jumps through the result.
		/// Example: Start 10 and value 12 give index 2 and byte offset 8. A JumpSize up to 127 uses
		/// CALLR; larger ones use a relocatable CALLA.
		/// </summary>
		public void CodeJumpTable(Register RegSwitch, JumpTable jt)
		{
			StartGroupInstruction();

			TypeClass tc = jt.TypeClass;
			bool bHiWord = Use2Reg(tc);

			string stEnd = Adapter.MakeUniqueLabel("END_JT");

			Register RegDist = RegSwitch;
			if (jt.Start != 0)
			{
				RegDist = AllocateRegister(tc);
				CodeMove(RegSwitch, RegDist);
				CodeOperatorConst(Operator.Sub, tc, RegDist, (ulong)jt.Start, false);
			}
			
			CodeJump(Operator.GreaterThan, tc, RegDist, jt.Length - 1, stEnd, false, true);

            Register RegTemp = AllocateRegister(TypeClass.WORD);

            if (jt.JumpSize <= 127)
                AppendInstruction(OC.CALLR, (byte)jt.JumpSize);
            else
            {
                uint call = CALLA(CC.UC, jt.CodeSize);
                AppendRelocationInstruction(call);
            }
			m_nCurrentSystemStack += 2; // We only push and pop an unsigned integer
			m_code.AppendEntry(jt);
			jt.UseLabels(m_code);
			
			CodePop(RegTemp.Num);
			
            CodeOperatorConst(Operator.ShiftLeft, TypeClass.INT, RegDist, 2, false);					
			CodeOperator(Operator.Add, TypeClass.INT, RegTemp, RegDist);
			AppendInstruction(OC.JMPI, MKBYTE(0, RegTemp.Num));

			DefineLabel(stEnd);
			
            if (RegDist != RegSwitch)
				FreeRegister(RegDist);
            FreeRegister(RegTemp);

			EndGroupInstruction();
		}

		#endregion
		
		#region internal load/store
        /// <summary>
        /// Loads from RegBase + nOffset; the offset must be in -8192..8191. With bSegmentOverride,
        /// RegBase.PartnerReg supplies the segment through EXTS, and the group keeps the prefix
        /// with the accesses. Byte values pass through the temporary register's low byte and are
        /// then extended into RegDest. An offset of 0 uses the indirect form without a
        /// displacement.
        /// </summary>
        private void CodeLoad(TypeClass tc, Register RegBase, int nOffset, Register RegDest, bool bSegmentOverride)
        {
            Assert(FitsInPage((uint)nOffset), "Offset too big");
            if (bSegmentOverride)
                Assert(RegBase.PartnerReg != null, "Invalid base register");

			int size = Adapter.GetTypeSize(tc);
			bool bSigned = Adapter.IsSigned(tc);

			if (bSegmentOverride)
				StartGroupInstruction();

            switch (size)
            {
                case 1:
                case 0:
                {
                    Register temp = UseTempReg();
					if (bSegmentOverride)
						AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, RegBase.PartnerReg.Num));

                    if (nOffset == 0)
                        AppendInstruction(OC.MOVB_RIND, MKBYTE(temp.NumLO, RegBase.Num));
                    else
                        AppendInstruction(OC.MOVB_RINDOFF, MKBYTE(temp.NumLO, RegBase.Num), (ushort)nOffset);
                    if (!bSigned)
                        AppendInstruction(OC.MOVBZ_RR, RegDest, temp.NumLO);
                    else
                        AppendInstruction(OC.MOVBS_RR, RegDest, temp.NumLO);
                    FreeTempReg();
                    break;
                }
 
                case 2:
                    if (bSegmentOverride)
						AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, RegBase.PartnerReg.Num));

                    if (nOffset == 0)
                        AppendInstruction(OC.MOV_RIND, MKBYTE(RegDest.Num, RegBase.Num));
					else
						AppendInstruction(OC.MOV_RINDOFF, MKBYTE(RegDest.Num, RegBase.Num), (ushort)nOffset);

                    break;

                // For 4-byte loads, the EXTS range of 2 covers both moves. Without an override, an
                // atomic sequence is used unless the base is the stack or frame pointer.
                case 4:
					if (bSegmentOverride)
						AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(2, RegBase.PartnerReg.Num));
					else
					{
                        //to avoid singlecycle-instruction-interrupts we must make this atomic
						if (RegBase != StackPointer && RegBase != FramePointer)
							StartAtomicSequence(2);
					}
					
                    if (nOffset == 0)
                        AppendInstruction(OC.MOV_RIND, MKBYTE(RegDest.Num, RegBase.Num));
					else
						AppendInstruction(OC.MOV_RINDOFF, MKBYTE(RegDest.Num, RegBase.Num), (ushort)nOffset);
					AppendInstruction(OC.MOV_RINDOFF, MKBYTE(RegDest.PartnerReg.Num, RegBase.Num), (ushort)(nOffset+2));
                    
					if (!bSegmentOverride)
                        if (RegBase != StackPointer && RegBase != FramePointer)
                            EndAtomicSequence();
					break;

                default:
                    Assert(false, "Invalid type size");
                    break;
            }
			
			if (bSegmentOverride)
				EndGroupInstruction();
        }

        /// <summary>
        /// Store counterpart of CodeLoad. A byte source without byte halves is first copied into
        /// the temporary register, before the EXTS, so the one-instruction range falls on the
        /// store.
        /// </summary>
        private void CodeStore(TypeClass tc, Register RegBase, int nOffset, Register RegSrc, bool bSegmentOverride)
        {
            Assert(FitsInPage((uint)nOffset), "Offset too big");
            if (bSegmentOverride)
                Assert(RegBase.PartnerReg != null, "Invalid base register");

			int size = Adapter.GetTypeSize(tc);
			bool bSigned = Adapter.IsSigned(tc);
            
			if (bSegmentOverride)
				StartGroupInstruction();

            switch (size)
            {
                case 1:
                case 0:
				{
                    Register RegByteToMove = RegSrc;
                    if (!RegSrc.HasByteAccess())
                    {
                        Register temp = UseTempReg();
                        CodeMove(RegSrc, temp);
                        RegByteToMove = temp;
                    }
                    
                    if (bSegmentOverride)
						AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, RegBase.PartnerReg.Num));
					
					if (nOffset == 0)
						AppendInstruction(OC.MOVB_INDR, MKBYTE(RegByteToMove.NumLO, RegBase.Num));
					else
						AppendInstruction(OC.MOVB_INDOFFR, MKBYTE(RegByteToMove.NumLO, RegBase.Num), (ushort)nOffset);

					if (!RegSrc.HasByteAccess())
						FreeTempReg();
					break;
				}

                case 2:
					if (bSegmentOverride)
						AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, RegBase.PartnerReg.Num));
					
					if (nOffset == 0)
						AppendInstruction(OC.MOV_INDR, MKBYTE(RegSrc.Num, RegBase.Num));
					else
						AppendInstruction(OC.MOV_INDOFFR, MKBYTE(RegSrc.Num, RegBase.Num), (ushort)nOffset);
                    break;

                case 4:
					if (bSegmentOverride)
						AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(2, RegBase.PartnerReg.Num));
					else
					{
                        //to avoid singlecycle-instruction-interrupts we must make this atomic
						if (RegBase != StackPointer && RegBase != FramePointer)
							StartAtomicSequence(2);
					}
					
                    if (nOffset == 0)
                        AppendInstruction(OC.MOV_INDR, MKBYTE(RegSrc.Num, RegBase.Num));
					else
						AppendInstruction(OC.MOV_INDOFFR, MKBYTE(RegSrc.Num, RegBase.Num), (ushort)nOffset);
					AppendInstruction(OC.MOV_INDOFFR, MKBYTE(RegSrc.PartnerReg.Num, RegBase.Num), (ushort)(nOffset+2));
                    
					if (!bSegmentOverride)
                        if (RegBase != StackPointer && RegBase != FramePointer)
                            EndAtomicSequence();
					break;
				
                default:
                    Assert(false, "Invalid type size");
                    break;
            }

			if (bSegmentOverride)
				EndGroupInstruction();
		}
		#endregion

		/// <summary>
		/// Reads or changes bit nBitNr (0..31) of a value. Bits 16..31 map to bit nBitNr-16 of the
		/// high word; for example, bit 20 is bit 4 of the partner. For Get, the low register is
		/// then freed and RegSrc (passed by ref) becomes the high register; for Get of a low bit,
		/// the unused partner is freed instead. Get shifts the bit down and masks it to 0/1, and
		/// Set uses one BMOV between RegSrc and RegDest. SetIf and Reset skip the BSET/BCLR when
		/// RegSrc is not 1.
		/// </summary>
		public void CodeBitAccess(ref Register RegSrc, Register RegDest,
									Access access, int nBitNr)
		{
			Assert((nBitNr < 32) && (nBitNr >= 0), "Bit number >= 32");
			if (access == Access.Get)
				Assert(RegSrc == RegDest, "Unexpected register pair");

			if (nBitNr > 15)
			{
				if (access == Access.Get)
				{
					Assert(RegSrc.PartnerReg != null, "Register not allocated");
					Register hi = RegSrc.PartnerReg;
					RegSrc.PartnerReg = null;
					FreeRegister(RegSrc);
					RegSrc = hi;
				}
				else
				{
					Assert(RegDest.PartnerReg != null, "Register not allocated");
					RegDest = RegDest.PartnerReg;
				}
				nBitNr -= 16;
			}
			else if (access == Access.Get && RegSrc.PartnerReg != null)
			{
				FreeRegister(RegSrc.PartnerReg);
				RegSrc.PartnerReg = null;
			}

			switch (access)
			{
				case Access.Get:
					if (nBitNr != 0)
						CodeOperatorConst(Operator.ShiftRight, TypeClass.WORD, RegSrc, (ulong)nBitNr, false);
					CodeOperatorConst(Operator.And, TypeClass.WORD, RegSrc, 1, false);

					break;

				case Access.Set:
					AppendInstruction(OC.BMOV, RegSrc, MKWORD(RegDest.Num, MKBYTE(0, (byte)nBitNr)));
					break;
				
				case Access.SetIf:
				case Access.Reset:
					string label = Adapter.MakeUniqueLabel("__SetResetLabel__");
					CodeJump(RegSrc, label, true);
					
					switch (access)
					{
						case Access.SetIf:
							CodeBit(RegDest, nBitNr, true);
							DefineLabel(label);
							break;

						case Access.Reset:
							CodeBit(RegDest, nBitNr, false);
							DefineLabel(label);
							break;
					}
					break;
			}
		}
		
		/// <summary>
		/// Raw 16-bit bit-set/clear word. The low byte holds the bit number in its high nibble and
		/// 15 (set) or 14 (clear) in its low nibble; the high byte holds the register number.
		/// Example: setting bit 3 of register 0xf2 gives 0xF23F.
		/// </summary>
		private void CodeBit(Register Reg, int nBitNr, bool bSet)
		{
			if (bSet)
			{
				ushort usSet = MKBYTE((byte)nBitNr, 15);
				usSet |= (ushort)(Reg.Num << 8);
				AppendInstruction(usSet);		//this is the BSET command
			}
            else
			{
				ushort usClear = MKBYTE((byte)nBitNr, 14);
				usClear |= (ushort)(Reg.Num << 8);
				AppendInstruction(usClear);		//this is the BCLR command
			}
		}
		
		public string DefineLabel(string stLabel)
		{
			return m_code.DefineLabel(stLabel);
		}

		/// <summary>
		/// Copies uiSize bytes from RegSrc to RegDest one byte at a time, each access with its own
		/// one-instruction EXTS from the pointer's partner. The loop stops when RegSrc's low word
		/// reaches start + size, and RegSrc is then moved back by size. RegDest ends up advanced
		/// unless bSaveRegDest is set. For STRING and WSTRING the size excludes the terminating 0
		/// byte or word, which is written afterwards; a STRING of size 11 copies 10 bytes and then
		/// writes a 0 byte after them.
		/// </summary>
		public void CodeMemcopy(Register RegSrc, Register RegDest, uint uiSize, TypeClass tc, bool bSaveRegDest)
		{
			AppendComment("Memcpy");

            StartGroupInstruction();

			// Strings have a 0 byte at the end!
			if (tc == TypeClass.STRING)
				uiSize--;
			
			// WSTRING have a 0 WORD at the end!
			if (tc == TypeClass.WSTRING)
				uiSize-=2;
			
            if (bSaveRegDest)
                CodePush(RegDest.Num);

			Register cReg = UseTempReg();
			Register tempLength = AllocateRegister(TypeClass.WORD);
			AppendInstruction(OC.MOV_RR, tempLength, RegSrc);
			CodeOperatorConst(Operator.Add, TypeClass.WORD, tempLength, uiSize, false);
			
			string startLabel = Adapter.MakeUniqueLabel("__MEMCPY_START");
			DefineLabel(startLabel);
			
                AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, RegSrc.PartnerReg.Num));
                AppendInstruction(OC.MOVB_POSTINC, cReg.NumLO, RegSrc.Num);
                AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, RegDest.PartnerReg.Num));
                AppendInstruction(OC.MOVB_INDR, cReg.NumLO, RegDest.Num);

			CodeOperatorConst(Operator.Add, TypeClass.WORD, RegDest, 1, false);
			
			CodeJump(Operator.NotEqual, TypeClass.WORD, RegSrc, tempLength, startLabel, true);

			CodeOperatorConst(Operator.Sub, TypeClass.WORD, RegSrc, uiSize, false);

			//write the terminating zero byte or word
			if (tc == TypeClass.STRING || tc == TypeClass.WSTRING)
			{
				CodeLoadConstant((ushort)0, TypeClass.WORD, cReg);

				AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, RegDest.PartnerReg.Num));
				if (tc == TypeClass.STRING)
					AppendInstruction(OC.MOVB_INDR, cReg.NumLO, RegDest.Num);
				else
					AppendInstruction(OC.MOV_INDR, cReg.Num, RegDest.Num);
			}
            FreeTempReg();

            if (bSaveRegDest)
                CodePop(RegDest.Num);

			FreeRegister(tempLength);

            EndGroupInstruction();

			AppendComment("End of Memcpy");
		}

        /// <summary>
        /// Compares two strings character by character and writes 1 into Reg1 when op holds, 0
        /// otherwise. Each round reads one character through each pointer with post-increment and
        /// EXTS. Unequal characters jump 3 ahead to JMPR cc, which uses the flags of that
        /// comparison. Equal characters are compared with 0; at a common terminator JMPR EQ 1 also
        /// reaches JMPR cc, now reporting equality. For equal non-zero characters, the JMPR UC
        /// between them runs. Both pointers are left advanced.
        /// </summary>
        public void CodeStringCompare(Operator op, TypeClass tc, Register Reg1, Register Reg2)
        {
            StartGroupInstruction();

            TypeClass tcDest = TypeClass.BYTE;
            if (tc == TypeClass.WSTRING)
                tcDest = TypeClass.WORD;

            Register regTempReg = null;
            if (tc == TypeClass.WSTRING)
                regTempReg = AllocateRegister(TypeClass.WORD);

            CC cc = GetCondition(op, tcDest, false);

            AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, Reg1.PartnerReg.Num));
            Register temp = UseTempReg();
            if (tc == TypeClass.STRING)
                AppendInstruction(OC.MOVB_POSTINC, temp.NumLO, Reg1.Num);
            else
                AppendInstruction(OC.MOV_POSTINC, temp, Reg1);

            AppendInstruction(OC.EXTS_REG, EXTS_IRANGE(1, Reg2.PartnerReg.Num));
            if (tc == TypeClass.STRING)
                AppendInstruction(OC.MOVB_POSTINC, temp.NumHI, Reg2.Num);
            else
                AppendInstruction(OC.MOV_POSTINC, regTempReg, Reg2);

            if (tc == TypeClass.STRING)
                AppendInstruction(OC.CMPB_RR, temp.NumLO, temp.NumHI);
            else
                AppendInstruction(OC.CMP_RR, temp, regTempReg);

            AppendInstruction(JMPR(CC.NE, 3));

            if (tc == TypeClass.STRING)
                AppendInstruction(OC.CMPB_RD3, temp.NumLO, (byte)0x00);
            else
                AppendInstruction(OC.CMP_RD3, temp.Num, (byte)0x00);

            FreeTempReg();

            AppendInstruction(JMPR(CC.EQ, 1));
            AppendInstruction(JMPR(CC.UC, 247));
            AppendInstruction(JMPR(cc, 2));
            AppendInstruction(OC.MOV_RD4, Reg1, (byte)0x00);
            AppendInstruction(JMPR(CC.UC, 1));
            AppendInstruction(OC.MOV_RD4, Reg1, (byte)1);

            if (tc == TypeClass.WSTRING)
                FreeRegister(regTempReg);

            EndGroupInstruction();
        }

		/// <summary>
		/// Copies a register or a register pair, with the destination first in the encoding.
		/// Copying a pair into a single register is reported through Assert.
		/// </summary>
		public void CodeMove(Register RegSrc, Register RegDest)
		{
            AppendInstruction(OC.MOV_RR, RegDest, RegSrc);
            if (RegSrc.PartnerReg != null)
            {
                Assert(RegDest.PartnerReg != null, "Incompatible register");
                AppendInstruction(OC.MOV_RR, RegDest.PartnerReg, RegSrc.PartnerReg);
            }
		}
		
        /// <summary>
        /// Every push and pop changes m_nCurrentSystemStack by 2, so GeneratePOUEpilog can check
        /// the balance.
        /// </summary>
        private void CodePush(DPPRegister Reg)
        {
			m_nCurrentSystemStack += 2;
			AppendInstruction(OC.PUSH, Reg.Num);
		}

        public void CodePush(byte byRegister)
        {
			m_nCurrentSystemStack += 2;
			AppendInstruction(OC.PUSH, byRegister);
		}
        
		private void CodePop(DPPRegister Reg)
		{
			m_nCurrentSystemStack -= 2;
			AppendInstruction(OC.POP, Reg.Num);
		}

        public void CodePop(byte byRegister)
        {
			m_nCurrentSystemStack -= 2;
			AppendInstruction(OC.POP, byRegister);
		}
		
        public void CodeSwitch(byte byRegister, ushort usValue)
        {
            //in fact it is a push, do not decrement, will be popped when num bytes
            m_nCurrentSystemStack += 2;
            AppendInstruction(OC.SCXT_RI, byRegister, (ushort) usValue);
		}

		/// <summary>
		/// Only size-1 types change. A register with byte halves uses MOVBS from its low byte;
		/// other registers shift left by 8 and then arithmetically right by 8, e.g. 0x0080 → 0x8000
		/// → 0xFF80.
		/// </summary>
		public void CodeSignExtend(Register Reg, TypeClass tc)
		{
			if (Adapter.GetTypeSize(tc) == 1)
			{
				if (Reg.HasByteAccess())
					AppendInstruction(OC.MOVBS_RR, Reg.NumLO, Reg.Num);
				else
				{
					AppendInstruction(OC.SHL_RI, (byte)8, Reg.Num);
					AppendInstruction(OC.ASHR_RI, (byte)8, Reg.Num);
				}
			}
		}

		/// <summary>
		/// Same steps as sign extension but with a logical right shift: 0x1280 → 0x8000 → 0x0080.
		/// </summary>
		public void CodeZeroExtend(Register Reg, TypeClass tc)
		{
			if (Adapter.GetTypeSize(tc) == 1)
			{
				if (Reg.HasByteAccess())
					AppendInstruction(OC.MOVBZ_RR, Reg.NumLO, Reg.Num);
				else
				{
					//same as sign extend
					AppendInstruction(OC.SHL_RI, (byte)8, Reg.Num);
					AppendInstruction(OC.SHR_RI, (byte)8, Reg.Num);
				}
			}
		}

		public void CodeExtendRegister(TypeClass tc, Register Reg)
		{
			if (Adapter.IsSigned(tc))
				CodeSignExtend(Reg, tc);
			else
				CodeZeroExtend(Reg, tc);
		}

		/// <summary>
		/// The stack grows downwards: a frame of n bytes lowers StackPointer by n, and
		/// CodeClearStack raises it again. A size of 0 emits nothing.
		/// </summary>
		public void CodeAllocateStack(int nStackSize)
		{
			if (nStackSize == 0)
				return;
			
			CodeOperatorConst(Operator.Sub, TypeClass.INT, StackPointer, (ulong)nStackSize, false);
		}
		
		public void CodeClearStack(int nStackSize)
		{
			if (nStackSize == 0)
				return;

			CodeOperatorConst(Operator.Add, TypeClass.INT, StackPointer, (ulong)nStackSize, false);
		}

		/// <summary>
		/// Turns a 32-bit pointer pair into a page number in the partner. The high word is shifted
		/// left by two, and the two BMOVs combine it with bits 14 and 15 of the low word. Example
		/// of the shift: high word 0x0041 becomes 0x0104 before the two bits are added.
		/// </summary>
		private void CodeCastToFarPointer(Register Reg)
		{
			Assert(Reg.PartnerReg != null, "32 bit register expected");
			CodeOperatorConst(Operator.ShiftLeft, TypeClass.WORD, Reg.PartnerReg, 2, false);
			AppendInstruction(OC.BMOV, Reg, MKWORD(Reg.PartnerReg.Num, MKBYTE(14, 0)));
			AppendInstruction(OC.BMOV, Reg, MKWORD(Reg.PartnerReg.Num, MKBYTE(15, 0x01)));
		}
		
		/// <summary>
		/// Reverse of CodeCastToFarPointer. The two BMOVs move bits between the page value in
		/// RegDPP and bits 14 and 15 of RegOffset. The page value shifted right by two then becomes
		/// the high word; for example, 0x0105 becomes 0x0041.
		/// </summary>
		private void CodeCastToHugePointer(Register RegOffset, Register RegDPP)
		{
			AppendInstruction(OC.BMOV, RegDPP, MKWORD(RegOffset.Num, MKBYTE(0,14)));
			AppendInstruction(OC.BMOV, RegDPP, MKWORD(RegOffset.Num, MKBYTE(1,15)));
			CodeOperatorConst(Operator.ShiftRight, TypeClass.WORD, RegDPP, 2, false);
		}

		/// <summary>
		/// A scale of 2, 4 or 8 shifts the index left by 1, 2 or 3, and a scale of 0 or 1 leaves it
		/// unchanged. Any other scale is reported and then shifts by 0.
		/// </summary>
		private void CodeScaleIndexRegister(Register RegIndex, int nScale)
		{
			if (nScale > 1)
			{
				Assert(RegIndex != null, "No index register");
	
				byte nShift = 0;
				switch (nScale)
				{
					case 2: nShift = 1; break;
					case 4: nShift = 2; break;
					case 8: nShift = 3; break;
					default:
						Assert(false, "Unknown scale");
						break;
				}
				CodeOperatorConst(Operator.ShiftLeft, TypeClass.WORD, RegIndex, nShift, false);
			}
		}
		#endregion

		#region breakpoint
		public void DefineBreakpoint(IExprement expr)
		{
			m_code.DefineBreakpoint(expr);
		}
		#endregion
		
		#region atomic sequence

		/// <summary>
		/// These bracket a run of instructions that the buffer treats as one group. They are used
		/// around EXTS prefixes with the instructions they count, and around relative jumps with
		/// the instructions they skip.
		/// </summary>
		private void StartGroupInstruction()
		{
			m_code.StartGroupInstruction();
		}

		private void EndGroupInstruction()
		{
			m_code.EndGroupInstruction();
		}

	    /// <summary>
	    /// The ATOMIC range field holds the instruction count minus one, so a count of 2 is encoded
	    /// as 1 in the high nibble. EndAtomicSequence closes the group opened here.
	    /// </summary>
	    private void StartAtomicSequence(byte byInstructionCount)
		{
			//combine the whole atomic sequence into one group instruction
			StartGroupInstruction();
			AppendInstruction(OC.ATOMIC, EXTS_IRANGE(byInstructionCount));
		}

		private void EndAtomicSequence()
		{
			EndGroupInstruction();
		}
		#endregion

		#region instruction generation

			#region low level
		/// <summary>
		/// Instructions go into the prolog container while m_miCurrent is set and into the buffer
		/// otherwise. The encodings put the opcode in the low byte and the operand byte next; in
		/// 32-bit words, any 16-bit data fills the upper half.
		/// </summary>
		public void AppendInstruction(uint uiInstruction)
		{
			Instruction32 instr32 = new Instruction32(uiInstruction);
			AppendInstruction(instr32);
		}

		private void AppendInstruction(Instruction16 instr16)
		{
			if (m_miCurrent != null)
				m_miCurrent.AddInstruction(instr16);
			else
				m_code.AppendEntry(instr16);
		}

		private void AppendInstruction(Instruction32 instr32)
		{
			if (m_miCurrent != null)
				m_miCurrent.AddInstruction(instr32);
			else
				m_code.AppendEntry(instr32);
		}

		public void AppendInstruction(ushort usInstruction)
		{
			Instruction16 instr16 = new Instruction16(usInstruction);
			AppendInstruction(instr16);
		}

		/// <summary>
		/// One-word form: the opcode in the low byte and the operand byte above it.
		/// </summary>
		public void AppendInstruction(OC oc, byte by)
		{
			ushort us = (ushort)((by<<8) | (byte)oc);
			Instruction16 instr16 = new Instruction16(us);
			AppendInstruction(instr16);
		}
		
		/// <summary>
		/// Relocation variants create the instruction with the second constructor argument true,
		/// marking it for later relocation.
		/// </summary>
		public void AppendRelocationInstruction(uint uiInstruction)
		{
			Instruction32 instr32 = new Instruction32(uiInstruction, true);
			AppendInstruction(instr32);
		}
		
		public void AppendRelocationInstruction(OC oc, byte byData, ushort usData)
		{
			uint ui = (byte)oc;
			ui |= (uint)byData<<8;
			ui |= (uint)usData<<16;
			Instruction32 instr32 = new Instruction32(ui, true);
			AppendInstruction(instr32);
		}
		
		/// <summary>
		/// Returns the instruction so the caller can attach relocation data, as CodeCall does with
		/// SignatureIdReloc. Example: data byte 0x12 and word 0x3456 give 0x345612xx, where xx is
		/// the opcode.
		/// </summary>
		public Instruction32 AppendInstruction(OC oc, byte byData, ushort usData)
		{
			uint ui = (byte)oc;
			ui |= (uint)byData<<8;
			ui |= (uint)usData<<16;
			Instruction32 instr32 = new Instruction32(ui);
			AppendInstruction(instr32);
			return instr32;
		}

		public void AppendInstruction(OC oc, byte byHiNibble, byte byLoNibble)
		{
            ushort us = (ushort)((byte)oc | MKBYTE(byHiNibble,byLoNibble)<<8);
			Instruction16 instr16 = new Instruction16(us);
			AppendInstruction(instr16);
		}
		
		/// <summary>
		/// MKBYTE keeps only the low nibble of Reg.Num, with the 4-bit data in the high nibble:
		/// register 0xf2 with data 5 gives the operand byte 0x52.
		/// </summary>
		private void AppendInstruction(OC oc, Register Reg, byte byData4)
		{
            ushort us = (ushort)((byte)oc | MKBYTE(byData4,Reg.Num)<<8);
			Instruction16 instr16 = new Instruction16(us);
			AppendInstruction(instr16);
		}

		/// <summary>
		/// The full register number goes into the operand byte and the 16-bit data into the upper
		/// half.
		/// </summary>
		public void AppendInstruction(OC oc, Register Reg, ushort usData)
		{
			uint ui = (byte)oc;
			ui |= (uint)Reg.Num<<8;
			ui |= (uint)usData<<16;
			Instruction32 instr32 = new Instruction32(ui);
			AppendInstruction(instr32);
		}

		public void AppendInstruction(OC oc, Register Reg1, Register Reg2)
		{
			ushort us = (ushort)((byte)oc | MKBYTE(Reg1.Num, Reg2.Num)<<8);
			Instruction16 instr16 = new Instruction16(us);
			AppendInstruction(instr16);
		}

		public void AppendInstruction(OC oc, Register Reg1, Register Reg2, ushort usData)
		{
			uint ui = (byte)oc | ((uint)MKBYTE(Reg1.Num, Reg2.Num)<<8);
			ui |= (uint)usData<<16;
			Instruction32 instr32 = new Instruction32(ui);
			AppendInstruction(instr32);
		}

		/// <summary>
		/// Comments follow m_miCurrent just as instructions do, so prolog comments land inside the
		/// prolog.
		/// </summary>
		public void AppendComment(string stComment)
		{
			if (m_miCurrent != null)
				m_miCurrent.AddInstruction(new CommentEntry(stComment));
			else
				m_code.AppendEntry(new CommentEntry(stComment));
		}
			#endregion
			
			#region hilevel helpers
		
		/// <summary>
		/// EXTS operand byte: the range minus one (1..4 becomes 0..3) in the high nibble and the
		/// register's low nibble in the low nibble. Example: range 2 with register 0xf5 gives 0x15.
		/// </summary>
		private byte EXTS_IRANGE(byte byRange, byte byReg)
		{
			return MKBYTE((byte)((byRange-1) & 3), byReg);
		}

		/// <summary>
		/// Range-only form with a low nibble of 0, used for EXTS with an immediate segment and for
		/// ATOMIC.
		/// </summary>
		private byte EXTS_IRANGE(byte by)
		{
			return MKBYTE((byte)((by-1) & 3), 0);
		}

		#endregion
		
			#region static helpers
		/// <summary>
		/// Bits of byHiNibble above the fourth are lost in the byte cast, and byLoNibble is masked
		/// to four bits.
		/// </summary>
		private byte MKBYTE(byte byHiNibble, byte byLoNibble)
		{
			byLoNibble &= 0xf;
			return (byte)((byte)(byHiNibble<<4)|byLoNibble);
		}

		/// <summary>
		/// by1 becomes the low byte and by2 the high byte: MKWORD(0x34, 0x12) = 0x1234.
		/// </summary>
		private ushort MKWORD(byte by1, byte by2)
		{
			return (ushort)((by2<<8)|by1);
		}

        /// <summary>
        /// Relative-jump word: MKBYTE(cc, 13) in the low byte and the distance in the high byte.
        /// Callers count the distance in instruction words, so JMPR cc 2 skips two one-word
        /// instructions.
        /// </summary>
        public ushort JMPR(CC cc, byte byDistance)
		{
			byte by = MKBYTE((byte)cc, 13);
			return (ushort)(by | byDistance<<8);
		}
		
		/// <summary>
		/// Absolute jump and call: the opcode byte, the condition in the high nibble of the next
		/// byte, and the 16-bit target in the upper half. A target above 0xffff is reported and
		/// then truncated.
		/// </summary>
		public uint JMPA(CC cc, uint uiAbsoluteAddress)
		{
			Assert(uiAbsoluteAddress <= 0xffff, "Invalid absolute address");
			ushort us = (ushort)uiAbsoluteAddress;
			uint ui = 0xEA; //jump absolute
			ui |= (uint)MKBYTE((byte)cc, 0)<<8;
			ui |= (uint)us<<16;
			return ui;
		}

		public uint CALLA(CC cc, uint uiAbsoluteAddress)
		{
			Assert(uiAbsoluteAddress <= 0xffff, "Invalid absolute address");
			ushort us = (ushort)uiAbsoluteAddress;
			uint ui = 0xCA; //call absolute
			ui |= (uint)MKBYTE((byte)cc, 0)<<8;
			ui |= (uint)us<<16;
			return ui;
		}

		/// <summary>
		/// Segment jump: the segment number (0..0xff) goes in byte 1 and the offset in the upper
		/// half.
		/// </summary>
		public uint JMPS(uint uiSegmentNumber, uint uiSegmentOffset)
		{
			Assert(uiSegmentOffset <= 0xffff, "Invalid segment offset");
			Assert(uiSegmentNumber <= 0xff, "Invalid segment number");
			ushort us = (ushort)uiSegmentOffset;
			byte by = (byte)uiSegmentNumber;
			uint ui = 0xfa;
			ui |= (uint)by<<8;
			ui |= (uint)us<<16;
			return ui;
		}

		/// <summary>
		/// Word address of register n is 0xFE00 + 2n; for example, DPP2 (2) maps to 0xFE04.
		/// </summary>
		private ushort SFRADR(byte byRegNum)
		{
			return (ushort)(0xFE00 + 2*byRegNum);
		}

		/// <summary>
		/// For 0x00041234, HIWORD gives 0x0004 and LOWORD gives 0x1234.
		/// </summary>
		private ushort HIWORD(uint ui)
		{
			return (ushort)((ui&0xffff0000)>>16);
		}

		private ushort LOWORD(uint ui)
		{
			return (ushort)(ui & 0xffff);
		}
		
		#endregion
		#endregion

		#region general helpers

		/// <summary>
		/// Tells whether a type occupies a register pair: every non-scalar type does, and so does
		/// every scalar larger than 2 bytes. 64-bit types are reported.
		/// </summary>
		public bool Use2Reg(TypeClass tc)
		{
			Assert(!Adapter.IsLType(tc), "64 bit data types not supported");

			if (!Adapter.IsScalar(tc))
				return true;

			//tc is scalar
			int size = Adapter.GetTypeSize(tc);
			if (size > 2)
				return true;

			return false;
		}

		/// <summary>
		/// Pair types come from AllocateRegisterPair. Single registers request byte halves only for
		/// 1-byte types.
		/// </summary>
		public Register AllocateRegister(TypeClass tc)
		{
			if (Use2Reg(tc))
				return m_RegMan.AllocateRegisterPair(false);
			
			bool bByteAccess = Adapter.GetTypeSize(tc) == 1;
			return m_RegMan.AllocateRegister(bByteAccess, false);
		}

		/// <summary>
		/// Excluding the parameter registers is supported only for pair types.
		/// </summary>
		public Register AllocateRegister(TypeClass tc, bool bExcludeParamRegs)
		{
			if (!bExcludeParamRegs)
				return AllocateRegister(tc);
			
			Assert(Use2Reg(tc), "Invalid register usage");
			return m_RegMan.AllocateRegisterPair(true);
		}

		public void FreeRegister(Register Reg)
		{
			m_RegMan.FreeRegister(Reg);
		}

		/// <summary>
		/// There is one temporary register and its use cannot nest: a second UseTempReg before
		/// FreeTempReg is reported. Code that holds it must not call another method that also takes
		/// it before freeing it.
		/// </summary>
		private Register UseTempReg()
		{
			Assert(m_RegMan.TemporaryRegister.Usage == 0, "Temporary register in use");
			m_RegMan.TemporaryRegister.Use();
			return m_RegMan.TemporaryRegister;
		}

		private void FreeTempReg()
		{
			m_RegMan.TemporaryRegister.Free();
			Assert(m_RegMan.TemporaryRegister.Usage == 0, "Temporary register in use");
		}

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
		/// True for values whose bits 13..31 are all 0 or all 1, that is -8192..8191: 0x1FFF
		/// passes, 0x2000 does not, and -4 (0xFFFFFFFC) passes.
		/// </summary>
		public bool FitsInPage(uint ui)
		{
			uint tmp = ui & 0xFFFFE000;
			if (tmp == 0xFFFFE000 || tmp == 0)
				return true;
			return false;
		} 

		public int GetAreaStartAddress(int nAreaIndex)
		{
			IArea[] Areas = null;
			
			if (Adapter is ICodeAdapter3 && CompilerVersionGT34000)
				Areas = (Adapter as ICodeAdapter3).GetAreasRecursive();
			else
			{
				IDataManager2 dataman = Adapter.DataManager as IDataManager2;
				Areas = dataman.Areas;
			}
			
			foreach (IArea area in Areas)
				if (area.Index == nAreaIndex)
					return (int)area.StartAddress;

			Assert(false, "Area not defined");
			return 0;
		}
		
		/// <summary>
		/// Maps a DPP page offset to the index of the area that fully contains the 16 KB page
		/// starting there, or returns -1. Offsets must be multiples of 0x4000 and at most 0xFFBFFF,
		/// so 0xFFC000 is rejected. Example: 0x8000 matches an area starting at 0x8000 with size
		/// 0x4000, since 0x8000 + 0x4000 ≤ 0xC000.
		/// </summary>
		private int FindArea(int nPageOffset)
		{
			//are at least 16kbyte aligned
			if (nPageOffset % 0x4000 != 0)
				return -1;
			if (nPageOffset > 0xFFBFFF)
				return -1;

			IArea[] Areas = null;
			
			if (Adapter is ICodeAdapter3 && CompilerVersionGT34000)
				Areas = (Adapter as ICodeAdapter3).GetAreasRecursive();
			else
			{
				IDataManager2 dataman = Adapter.DataManager as IDataManager2;
				Areas = dataman.Areas;
			}
			
			foreach (IArea area in Areas)
			{
				//get the lowest offset
				int nStartOffset = (int)area.StartAddress;
				//get the highest offset
				int nEndOffset = nStartOffset + area.Size;
				if (nPageOffset >= nStartOffset && nPageOffset+0x4000 <= nEndOffset)
					return area.Index;
			}
			return -1;
		}
			
		/// <summary>
		/// Values 0..15 fit the 4-bit immediate field.
		/// </summary>
		public bool FitsInData4(ulong ul)
		{
			if (ul < 0x10)
				return true;
			return false;
		}
		
		/// <summary>
		/// Values 0..7 fit the 3-bit immediate field.
		/// </summary>
		public bool FitsInData3(ulong ul)
		{
			if (ul < 0x8)
				return true;
			return false;
		}

		/// <summary>
		/// True when bits 15..63 are all equal, meaning the value is a sign-extended 16-bit number
		/// in -32768..32767.
		/// </summary>
		public bool FitsInData16(ulong ul)
		{
			ulong u = ul & 0xFFFFFFFFFFFF8000;
			if (u == 0xFFFFFFFFFFFF8000 || u == 0)
				return true;
			return false;
		}

		/// <summary>
		/// Maps a comparison operator to a branch condition. With bInvert, used for swapped
		/// operands, ordering operators are mirrored (a &lt; b becomes b &gt; a) while equality
		/// tests stay the same. Signed types select the signed conditions and all others the
		/// unsigned ones. Unknown operators are reported and yield EQ.
		/// </summary>
		public CC GetCondition(Operator op, TypeClass tc, bool bInvert)
		{
			CC cc = CC.EQ;
			
			if (bInvert)
			{
				switch (op)
				{
					case Operator.GreaterThan:
					case Operator.StringGreaterThan:
						op = Operator.LessThan;
						break;
				
					case Operator.LessThan:
					case Operator.StringLessThan:
						op = Operator.GreaterThan;
						break;
			
					case Operator.GreaterEqual:
					case Operator.StringGreaterEqual:
						op = Operator.LessEqual;
						break;
			
					case Operator.LessEqual:
					case Operator.StringLessEqual:
						op = Operator.GreaterEqual;
						break;
				}
			}

			bool bSigned = Adapter.IsSigned(tc);

			switch (op)
			{
				case Operator.Equal:
				case Operator.StringEqual:
					cc = CC.EQ;
					break;

				case Operator.NotEqual:
				case Operator.StringNotEqual:
					cc = CC.NE;
					break;

				case Operator.LessThan:
				case Operator.StringLessThan:
					if (bSigned)
						cc = CC.SLT;
					else
						cc = CC.ULT;
					break;

				case Operator.LessEqual:
				case Operator.StringLessEqual:
					if (bSigned)
						cc = CC.SLE;
					else
						cc = CC.ULE;
					break;

				case Operator.GreaterThan:
				case Operator.StringGreaterThan:
					if (bSigned)
						cc = CC.SGT;
					else
						cc = CC.UGT;
					break;

				case Operator.GreaterEqual:
				case Operator.StringGreaterEqual:
					if (bSigned)
						cc = CC.SGE;
					else
						cc = CC.UGE;
					break;
				
				default:
					Assert(false, "Invalid condition");
					break;
			}

			return cc;
		}

		public ICodeAdapter2 Adapter
		{
			get { return m_codeadapter; }
		}

		/// <summary>
		/// Does not throw. The message goes to the adapter, and if AddError returns false an
		/// ErrorEntry is placed in the output, inside the prolog while it is being built. Execution
		/// continues, so the code after a failed check still runs.
		/// </summary>
		public void Assert(bool bAssert, string stMessage)
		{
			if (!bAssert)
			{
				if (!Adapter.AddError("Internal Error (Code166): " + stMessage))
				{
					if (m_miCurrent != null)
						m_miCurrent.AddInstruction(new ErrorEntry("Internal Error (Code166): " + stMessage));
					else
						m_code.AppendEntry(new ErrorEntry("Internal Error (Code166): " + stMessage));
				}
			}
		}
		#endregion
	}
}
