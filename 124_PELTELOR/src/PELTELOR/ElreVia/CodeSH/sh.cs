/*
 * Generates SH machine code for one POU at a time on behalf of a RISC front end. Setup reads the
 * target settings and Initialize builds the register pool. Each POU then runs GeneratePOUProlog,
 * the Code* calls for its body and GeneratePOUEpilog, after which GenerateCode hands over the
 * finished m_code. Entries are appended while m_uiCurrentOffset tracks the byte position, so a
 * pending pool of PC-relative constants can be written out before it falls out of reach. The
 * NeedsExternalFunctionCall overloads decide which conversions and operators go to runtime helpers
 * instead, based on CPU, FPU, precision mode and compiler version. The epilog finishes with
 * OptimizeCode, which fixes branches, alignment and constant offsets on the complete list.
 */
namespace PELTELOR.ElreVia.CodeSH
{
	using System;
	using System.Text;
	using System.Collections;
	using System.Collections.Generic;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.TargetSettings;
	
	/// <summary>
	/// All per-POU generation state lives in instance fields: the current offset, the pending
	/// constant table, the register manager and the code generator stack depth. One instance
	/// therefore generates one POU at a time, and GeneratePOUProlog must start each POU before any
	/// other Code* call.
	/// </summary>
	[TypeGuid( "{210570D9-61E1-4054-970E-41D1A1FC86F2}" )]
	public class SH :	IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, IRiscBackEndDirectCall, IRiscBackEndMisalignedAccess, IRiscBackEndExceptionInfo
	{
		#region fields

		/// <summary>
		/// Appended after every jsr, bsr and jmp this class emits, so the instruction that follows
		/// each of them is a no-op.
		/// </summary>
		public const ushort	OC_SH_NOP			= 0x0009;
		public const ushort	OC_SH_RTS			= 0x000B;
	
		/// <summary>
		/// General register r0. It is public because many methods use it as scratch, and it is
		/// overwritten by indexed loads and stores, immediate logic, bit access, float constants
		/// and inline string addresses. Initialize never adds it to the register manager's pool, so
		/// it is never allocated to hold a value across calls.
		/// </summary>
		public IRegister				R_0;

		private IRegister				R_IP;
		/// <summary>
		/// r4, kept out of the pool. CodeCall copies the stack pointer into it before an external
		/// call.
		/// </summary>
		private IRegister				R_PARAM;
		/// <summary>
		/// r12, the global data pointer returned by GetGlobalDataPointer. m_globaldatainfo records
		/// which address and area it currently holds.
		/// </summary>
		private IRegister				R_GP;
		/// <summary>
		/// r10 when a runtime global data area is configured (m_nRTSGlobalDatapointerArea &gt;= 0),
		/// otherwise null and r10 is allocatable. It holds a base that is added to unrelocated
		/// offsets for that area.
		/// </summary>
		private IRegister				R_GP_RTS;
		/// <summary>
		/// r13. System-entry prologs load it with the pointer read from SysCpuDebugHandler's data
		/// location.
		/// </summary>
		private IRegister				R_BP;
		/// <summary>
		/// r14. It is set to the stack pointer after the prolog has pushed PR and the old frame
		/// pointer.
		/// </summary>
		private IRegister				R_FP;
		/// <summary>
		/// r15. Every CodePush decrements it by 4 bytes per word and every CodePop increments it by
		/// the same amount.
		/// </summary>
		private IRegister				R_SP;

		/// <summary>
		/// Collaborators supplied by Initialize, which must run before any code generation uses
		/// them.
		/// </summary>
		private IRiscFrontEnd			m_frontend;
		private ICodeAdapter			m_adapter;
		private IScope					m_scope;
		private IRegisterManager		m_RegMan;
		/// <summary>
		/// Code container for the current POU. GeneratePOUProlog replaces it and GenerateCode
		/// returns this same object, so the result must be fetched before the next prolog starts.
		/// </summary>
		private IRiscCompiledCode2		m_code;

		/// <summary>
		/// Byte offset of the next appended entry within the current POU, the reference point for
		/// every constant-table reach check. It is reset to 0 in the prolog and the epilog, and
		/// advanced by the Append methods and by written-out tables.
		/// </summary>
		private uint					m_uiCurrentOffset;
		/// <summary>
		/// Pool of PC-relative constants not yet placed in the code, or null when nothing is
		/// pending. AppendConstantTable writes it into the code and clears it.
		/// </summary>
		private ConstantTable			m_ConstantTable;
		/// <summary>
		/// Placeholder entry appended in the prolog. The epilog fills it with pushes of the
		/// registers the body ended up using.
		/// </summary>
		private MultipleInstructionEntry	m_InstrPouProlog;

		/// <summary>
		/// CPU variant chosen in Setup; SH-3 until then.
		/// </summary>
		private SH_CPU					m_cpu = SH_CPU.SH_3;
		/// <summary>
		/// Remembers the address and area loaded into R_GP so consecutive global accesses can reuse
		/// it. It is invalidated at the prolog, labels, jumps and calls, where control may arrive
		/// with other contents.
		/// </summary>
		private GlobalDataInfo			m_globaldatainfo = new GlobalDataInfo();
		/// <summary>
		/// Set when the body reads InstancePointer; it makes the epilog save and restore R_IP.
		/// </summary>
		private bool					m_bInstancePointerUsed;
		/// <summary>
		/// True when breakpoints are 4 bytes and carry a NOP, which AlignCodeAndOptimizeBreakpoints
		/// may drop.
		/// </summary>
		private bool					m_bBPWithNOP = true;
		/// <summary>
		/// Whether the target has an FPU; Setup reads it from the target settings, defaulting to
		/// true.
		/// </summary>
		private bool					m_bFPU = true;
		private bool					m_bSetPrecisionMode;
		/// <summary>
		/// Single-precision mode. REAL values stay single in one FPU register, and CodeOperator
		/// rejects LREAL operations.
		/// </summary>
		private bool					m_bReal32Mode = false;
		/// <summary>
		/// When true, bit accesses treat GBR as already 0 and add the variable address into r0
		/// instead of loading GBR.
		/// </summary>
		private bool					m_bGBRAlwaysZero = false;
		/// <summary>
		/// Makes bit accesses save and restore GBR instead of leaving it changed. Setup reads it
		/// only when GBR is not always zero.
		/// </summary>
		private bool					m_bRestoreGBR = false;
		/// <summary>
		/// Data area whose addresses are formed as R_GP_RTS plus an offset instead of a relocated
		/// constant; -1 means there is no such area.
		/// </summary>
		private int						m_nRTSGlobalDatapointerArea = -1;
		/// <summary>
		/// Bytes pushed by CodePush and not yet popped by CodePop, plus the deepest value reached.
		/// The epilog asserts the first is 0 and stores the second in the POU.
		/// </summary>
		private int						m_nCodegenStack;
		private int						m_nMaxCodegenStack;
		
		/// <summary>
		/// Options object exposed through Options; Setup fills its MotorolaByteOrder flag.
		/// </summary>
		private SHOptions				m_Options = new SHOptions();	
		
		/// <summary>
		/// Compiler version thresholds tested by the bVersionGreaterEqual properties to select code
		/// generation variants.
		/// </summary>
		private static System.Version s_v33010 = new System.Version("3.3.0.10");	
		private static System.Version s_v33020 = new System.Version("3.3.0.20");
		private static System.Version s_v33200 = new System.Version("3.3.2.0");
		private static System.Version s_v34010 = new System.Version("3.4.0.10");
		private static System.Version s_v34120 = new System.Version("3.4.1.20");
		private static System.Version s_v34570 = new System.Version("3.4.5.70");
		private static System.Version s_v35000 = new System.Version("3.5.0.0");
		private static System.Version s_v35340 = new System.Version("3.5.3.40");
		private static System.Version s_v35370 = new System.Version("3.5.3.70");
		private static System.Version s_v35400 = new System.Version("3.5.4.0");
  		/// <summary>
  		/// Source of the compiler version; while it is null every version gate reports false.
  		/// </summary>
  		private ICompilerVersionManager m_compman;

		#endregion

		#region accessors
		private IRiscFrontEnd FrontEnd
		{
			get
			{
				return m_frontend;
			}
		}

		public ICodeAdapter Adapter
		{
			get
			{
				return m_adapter;
			}
		}
		public SH_CPU CPU
		{
			get
			{
				return m_cpu;
			}
		}


		#endregion

		/// <summary>
		/// Each version property queries CompilerVersionToUse anew and compares the result with its
		/// threshold. The cast throws InvalidCastException if the manager returns something other
		/// than System.Version.
		/// </summary>
		public bool bVersionGreaterEqualV33010
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v33010;
			}
		}
		public bool bVersionGreaterEqualV33020
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v33020;
			}
		}
		public bool bVersionGreaterEqualV33200
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v33200;
			}
		}
		public bool bVersionGreaterEqualV34010
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v34010;
			}
		}
		public bool bVersionGreaterEqualV34120
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v34120;
			}
		}
		public bool bVersionGreaterEqualV34570
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v34570;
			}
		}
		public bool bVersionGreaterEqualV35000
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v35000;
			}
		}
		public bool bVersionGreaterEqualV35340
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v35340;
			}
		}
		public bool bVersionGreaterEqualV35370
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v35370;
			}
		}
		public bool bVersionGreaterEqualV35400
		{
			get
			{
				if(m_compman == null)
					return false;
				System.Version cm = (System.Version)m_compman.CompilerVersionToUse();
				return cm >= s_v35400;
			}
		}

		private bool FPU
		{
			get
			{
				return m_bFPU;
			}
		}

		/// <summary>
		/// True when the CPU enum's underlying value is at most 3, so which variants count as
		/// 32-bit FPU depends on SH_CPU's numbering. Without an FPU it reports an internal error
		/// and returns false.
		/// </summary>
		private bool _32BitFPU
		{
			get
			{
				if( !FPU )
				{
					Assert( FPU, "No FPU" );
					return false;
				}

				return (byte)m_cpu <= 3;
			}
		}

		/// <summary>
		/// Without an FPU both this and _32BitFPU return false, so !_32BitFPU does not imply a
		/// 64-bit FPU in that case.
		/// </summary>
		private bool _64BitFPU
		{
			get
			{
				if( !FPU )
				{
					Assert( FPU, "No FPU" );
					return false;
				}

				return !_32BitFPU;
			}
		}

		#region methods

		/// <summary>
		/// LREAL combined with a 32-bit FPU.
		/// </summary>
		private bool IsLRealWith32BitFPU( TypeClass tc )
		{
			return tc == TypeClass.LReal && _32BitFPU;
		}
		/// <summary>
		/// On SH-2 and SH-2A, shifts by a register count are generated as loops by CodeSH2OP
		/// instead of single shld/shad instructions.
		/// </summary>
		private bool IsSH2()
		{
			if( m_cpu == SH_CPU.SH_2 || m_cpu == SH_CPU.SH_2A )
				return true;
			else
				return false;
		}
		#endregion

		#region IRiscBackEnd Members

		public IRiscOptions Options
		{
			get { return m_Options;}
		}
		
		/// <summary>
		/// Setup variant handling - should be called before Initialize
		/// </summary>
		/// <param name="targetSettings">The target settings object</param>
		public void Setup(ITargetSettings targetSettings)
		{
			// Fetched first because the version gate a few lines below
			// (bVersionGreaterEqualV35000) reads m_compman. Setup must also precede Initialize,
			// whose register layout depends on the version.
			m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

			// Matched case-insensitively through ToUpperInvariant; any value other than the four
			// listed, including the default, selects SH-3.
			string st = targetSettings.GetStringValue( "codegenerator\\CPU", "SH-3" );
			switch( st.ToUpperInvariant() )
			{
				case "SH-1":	m_cpu = SH_CPU.SH_1;	break;
				case "SH-2":	m_cpu = SH_CPU.SH_2;	break;
				case "SH-2A":	m_cpu = SH_CPU.SH_2A;	break;
				case "SH-4":	m_cpu = SH_CPU.SH_4;	break;
				default/*"SH-3"*/:	m_cpu = SH_CPU.SH_3;	break;
			}
			
			m_Options.MotorolaByteOrder = targetSettings.GetBoolValue( CGConstants.TRG_MOTOROLABYTEORDER, false );
			m_bFPU = targetSettings.GetBoolValue( CGConstants.TRG_FPU, true );
			// Both precision flags are reset first, so a target with another CPU or without an FPU
			// ends with neither set.
			m_bSetPrecisionMode = false;
			m_bReal32Mode = false;
			if( m_cpu == SH_CPU.SH_4 || ( m_cpu == SH_CPU.SH_2A && bVersionGreaterEqualV35000 ) )
			{
				if( m_bFPU )
				{
					m_bSetPrecisionMode = targetSettings.GetBoolValue( "codegenerator\\set-precision-mode", true );
					m_bReal32Mode = targetSettings.GetBoolValue( "codegenerator\\single-precision-mode", false );
				}
			}

			// Only a size of exactly 4 enables NOP-padded breakpoints. The three entry classes
			// keep the flag in static fields, so the choice applies to every such entry in the
			// process, not only to this instance.
			int iBreakpointSize = targetSettings.GetIntValue( CGConstants.TRG_BREAKPOINT_SIZE, 4 );
			if( iBreakpointSize == 4 )
			{
				InstructionEntry.ms_bBPWithNOP = true;
				LoadConstantInstructionEntry.ms_bBPWithNOP = true;
				BranchInstruction.ms_bBPWithNOP = true;
				m_bBPWithNOP = true;
			}
			else
			{
				InstructionEntry.ms_bBPWithNOP = false;
				LoadConstantInstructionEntry.ms_bBPWithNOP = false;
				BranchInstruction.ms_bBPWithNOP = false;
				m_bBPWithNOP = false;
			}

			// The default of -1 leaves no runtime global data area, so Initialize puts r10 into
			// the pool.
			m_nRTSGlobalDatapointerArea = targetSettings.GetIntValue( CGConstants.TRG_RTS_GLOBALDATAPOINTER_AREA, -1 );
			// CodeMemoryBitAccess tests m_bGBRAlwaysZero before m_bRestoreGBR, so this flag
			// matters only when GBR is not always zero.
			m_bGBRAlwaysZero = targetSettings.GetBoolValue( "codegenerator\\gbr-always-zero", false );
			if( !m_bGBRAlwaysZero )
				m_bRestoreGBR = targetSettings.GetBoolValue( "codegenerator\\restore-gbr", false );
		}

		/// <summary>
		/// Initialize the registermanager
		/// </summary>
		/// <param name="frontend"></param>
		/// <param name="adapter">The codeadapter</param>
		/// <param name="scope"></param>
		public void Initialize( IRiscFrontEnd frontend, ICodeAdapter adapter, IScope scope )
		{
			// Requires Setup to have run, because the register assignment below depends on the
			// compiler version and on m_nRTSGlobalDatapointerArea.
			m_frontend = frontend;
			m_adapter = adapter;
			m_scope = scope;

			// CreateRegister only makes a register object; AddRegister makes it allocatable.
			// Registers created without AddRegister are reserved for fixed roles: r0, r4, r12-r15,
			// the instance pointer, and r10 when it serves as R_GP_RTS.
			m_RegMan = FrontEnd.CreateDefaultRegisterManager();
			R_0 = m_RegMan.CreateRegister( 0, RegisterType.GeneralRegister );

 			if( bVersionGreaterEqualV33020 )
 			{
 				R_IP = m_RegMan.CreateRegister( 11, RegisterType.GeneralRegister );
 				Assert( this.IsCalleeSavedRegister( R_IP ), "Invalid instance pointer" );
 			}
 			else
 			{
 				R_IP = m_RegMan.CreateRegister( 1, RegisterType.GeneralRegister );
 			}

			R_PARAM	= m_RegMan.CreateRegister( 4, RegisterType.GeneralRegister );
			R_GP	= m_RegMan.CreateRegister( 12, RegisterType.GeneralRegister );
			R_BP	= m_RegMan.CreateRegister( 13, RegisterType.GeneralRegister );
			R_FP	= m_RegMan.CreateRegister( 14, RegisterType.GeneralRegister );
			R_SP	= m_RegMan.CreateRegister( 15, RegisterType.GeneralRegister );

			// Allocatable general registers: r8, r9, r10 unless reserved, r1 or r11 (whichever is
			// not the instance pointer), r2, r3, r5, r6 and r7.
			m_RegMan.AddRegister( m_RegMan.CreateRegister(  8, RegisterType.GeneralRegister ) );
			m_RegMan.AddRegister( m_RegMan.CreateRegister(  9, RegisterType.GeneralRegister ) );
			// R_GP_RTS is cleared on every Initialize so a previous setting does not survive.
			R_GP_RTS = null;
			if( m_nRTSGlobalDatapointerArea >= 0 )
				R_GP_RTS = m_RegMan.CreateRegister( 10, RegisterType.GeneralRegister );
			else
				m_RegMan.AddRegister( m_RegMan.CreateRegister( 10, RegisterType.GeneralRegister ) );
 			if( bVersionGreaterEqualV33020 )
 			{
 				m_RegMan.AddRegister( m_RegMan.CreateRegister( 1, RegisterType.GeneralRegister ) );
 			}
 			else
 			{
 				m_RegMan.AddRegister( m_RegMan.CreateRegister( 11, RegisterType.GeneralRegister ) );
 			}
			m_RegMan.AddRegister( m_RegMan.CreateRegister(  2, RegisterType.GeneralRegister ) );
			m_RegMan.AddRegister( m_RegMan.CreateRegister(  3, RegisterType.GeneralRegister ) );
			m_RegMan.AddRegister( m_RegMan.CreateRegister(  5, RegisterType.GeneralRegister ) );
			m_RegMan.AddRegister( m_RegMan.CreateRegister(  6, RegisterType.GeneralRegister ) );
			m_RegMan.AddRegister( m_RegMan.CreateRegister(  7, RegisterType.GeneralRegister ) );

			// All sixteen FPU registers are allocatable, with the callee-saved fr12-fr15 added
			// first.
			if( FPU )
			{
				m_RegMan.AddRegister( m_RegMan.CreateRegister( 12, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister( 13, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister( 14, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister( 15, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  0, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  1, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  2, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  3, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  4, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  5, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  6, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  7, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  8, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister(  9, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister( 10, RegisterType.FPU ) );
				m_RegMan.AddRegister( m_RegMan.CreateRegister( 11, RegisterType.FPU ) );
			}
		}

		/// <summary>
		/// Needs a splitting part for conversions (e.g. WSTRING_TO_STRING)
		/// </summary>
		/// <param name="conv"></param>
		/// <param name="stFunctionName"></param>
		/// <param name="tcWithType"></param>
		/// <returns></returns>
		public bool NeedsExternalFunctionCall( IConversionExpression conv, ref string stFunctionName, ref TypeClass tcWithType )
		{
			// Returns true when the conversion must call the runtime helper named in
			// stFunctionName. tcWithType then carries the scalar type the generic any32/any64
			// helpers work on, or None when the helper name already fixes both types.
			TypeClass tcFrom = conv.From;
			TypeClass tcTo   = conv.To ;

			// Identical types need no code. This return leaves both ref arguments as the caller
			// passed them, while every later path clears them first.
			if( tcFrom == tcTo )
				return false;

			stFunctionName = string.Empty;
			tcWithType = TypeClass.None;

			// String sources always need a helper. Targets LWORD, LINT, ULINT and LTIME use the
			// 64-bit variant; every other target uses the 32-bit variant, with the target type
			// passed in tcWithType.
			switch( tcFrom )
			{
				////////////////////
				// STRING
				////////////////////

				case TypeClass.String:
				{
					switch( tcTo )
					{
						case TypeClass.Real:
							stFunctionName = CGConstants.string_to_real32;
							return true;
						case TypeClass.LReal:
							stFunctionName = CGConstants.string_to_real64;
							return true;
						case TypeClass.WString:
							stFunctionName = CGConstants.string_to_wstring;
							return true;
						case TypeClass.LWord:
						case TypeClass.LInt:
						case TypeClass.ULInt:
						case TypeClass.LTime:
							stFunctionName = CGConstants.string_to_any64;
							tcWithType = tcTo;
							return true;
						default:
							stFunctionName = CGConstants.string_to_any32;
							tcWithType = tcTo;
							return true;
					}
				}

				////////////////////
				// WSTRING
				////////////////////

				case TypeClass.WString:
				{
					switch( tcTo )
					{
						case TypeClass.Real:
							stFunctionName = CGConstants.wstring_to_real32;
							return true;
						case TypeClass.LReal:
							stFunctionName = CGConstants.wstring_to_real64;
							return true;
						case TypeClass.String:
							stFunctionName = CGConstants.wstring_to_string;
							return true;
						case TypeClass.LWord:
						case TypeClass.LInt:
						case TypeClass.ULInt:
						case TypeClass.LTime:
							stFunctionName = CGConstants.wstring_to_any64;
							tcWithType = tcTo;
							return true;
						default:
							stFunctionName = CGConstants.wstring_to_any32;
							tcWithType = tcTo;
							return true;
					}
				}

				// Non-string sources: conversions into STRING or WSTRING always use a helper
				// chosen by the source width. Other targets are decided by the real and 64-bit
				// rules below.
				default:

					switch( tcTo )
					{
						////////////////////
						// TO STRING
						////////////////////

						case TypeClass.String:
						{
							switch( tcFrom )
							{
								case TypeClass.Real:
									tcWithType = tcFrom;
									if( bVersionGreaterEqualV35000 || ( bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000 ) )
									{
										stFunctionName = CGConstants.new_real32_to_string;
									}
									else
									{
										stFunctionName = CGConstants.real32_to_string;
									}
									return true;
								case TypeClass.LReal:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.real64_to_string;
									return true;
								case TypeClass.LWord:
								case TypeClass.LInt:
								case TypeClass.ULInt:
								case TypeClass.LTime:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any64_to_string;
									return true;
								default:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any32_to_string;
									return true;
							}
						}

						////////////////////
						// TO WSTRING
						////////////////////

						case TypeClass.WString:
						{
							switch( tcFrom )
							{
								case TypeClass.Real:
									tcWithType = tcFrom;
									if( bVersionGreaterEqualV35000 || ( bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000 ) )
									{
										stFunctionName = CGConstants.new_real32_to_wstring;
									}
									else
									{
										stFunctionName = CGConstants.real32_to_wstring;
									}
									return true;
								case TypeClass.LReal:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.real64_to_wstring;
									return true;
								case TypeClass.LWord:
								case TypeClass.LInt:
								case TypeClass.ULInt:
								case TypeClass.LTime:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any64_to_wstring;
									return true;
								default:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any32_to_wstring;
									return true;
							}
						}

						default:
						{
							switch( tcFrom )
							{
								// LREAL to a 64-bit integer class passes LTIME as LWORD to the
								// helper. For example, LREAL to LTIME yields real64_to_any64 with
								// tcWithType LWord.
								case TypeClass.LReal:
									switch( tcTo )
									{
										case TypeClass.LWord:
										case TypeClass.LInt:
										case TypeClass.ULInt:
										case TypeClass.LTime:
											if( tcTo == TypeClass.LTime )
											{
												tcWithType = TypeClass.LWord;
											}
											else
											{
												tcWithType = tcTo;
											}
											stFunctionName = CGConstants.real64_to_any64;
											return true;
										case TypeClass.Real:
											// A 64-bit FPU outside single-precision mode converts
											// between REAL and LREAL itself, so no helper is
											// requested. Without an FPU, with a 32-bit FPU, or in
											// single-precision mode, the helper is used.
											if( FPU && !_32BitFPU && !m_bReal32Mode )
											{
												// extended precision fp is handled by the compiler
												return false;
											}
											stFunctionName = CGConstants.real64_to_real32;
											return true;
										default:
											tcWithType = tcTo;
											stFunctionName = CGConstants.real64_to_any32;
											return true;
									}

								case TypeClass.Real:
									switch( tcTo )
									{
										case TypeClass.LWord:
										case TypeClass.LInt:
										case TypeClass.ULInt:
										case TypeClass.LTime:
											if( tcTo == TypeClass.LTime )
											{
												tcWithType = TypeClass.LWord;
											}
											else
											{
												tcWithType = tcTo;
											}
											stFunctionName = CGConstants.real32_to_any64;
											return true;
										case TypeClass.LReal:
											if( FPU && !_32BitFPU && !m_bReal32Mode )
											{
												// extended precision fp is handled by the compiler
												return false;
											}
											stFunctionName = CGConstants.real32_to_real64;
											return true;
										default:
											// On a 64-bit FPU in double mode, REAL values are held
											// in registers as doubles (see AllocateRegister and
											// CodeLoad). The double-to-integer helper is therefore
											// the one that matches their format.
											if( !FPU )
											{
												tcWithType = tcTo;
												stFunctionName = CGConstants.real32_to_any32;
											}
											else if( _64BitFPU && !m_bReal32Mode )
											{
												tcWithType = tcTo;
												stFunctionName = CGConstants.real64_to_any32;
											}
											else
											{
												tcWithType = tcTo;
												stFunctionName = CGConstants.real32_to_any32;
											}
											return true;
									}
					
								// Integer sources to reals: LWORD, LINT, ULINT and LTIME use the
								// any64 helpers, with LTIME passed as LWORD; all other sources use
								// the any32 helpers.
								default:

									switch( tcTo )
									{
										case TypeClass.LReal:
											if( tcFrom == TypeClass.LWord ||
												tcFrom == TypeClass.LInt ||
												tcFrom == TypeClass.ULInt ||
												tcFrom == TypeClass.LTime )
											{
												if( tcFrom == TypeClass.LTime )
												{
													tcWithType = TypeClass.LWord;
												}
												else
												{
													tcWithType = tcFrom;
												}
												stFunctionName = CGConstants.any64_to_real64;
												return true;
											}
											tcWithType = tcFrom;
											stFunctionName = CGConstants.any32_to_real64;
											return true;
										case TypeClass.Real:
											if( tcFrom == TypeClass.LWord ||
												tcFrom == TypeClass.LInt ||
												tcFrom == TypeClass.ULInt ||
												tcFrom == TypeClass.LTime )
											{
												if( tcFrom == TypeClass.LTime )
												{
													tcWithType = TypeClass.LWord;
												}
												else
												{
													tcWithType = tcFrom;
												}
												stFunctionName = CGConstants.any64_to_real32;
												return true;
											}
											tcWithType = tcFrom;
											stFunctionName = CGConstants.any32_to_real32;
											return true;
										default:
											// Integer to integer: a 64-bit source going to
											// TIME_OF_DAY needs int64_to_any32. Widening a signed
											// 32-bit source to a 64-bit class needs
											// any32_to_int64, while an unsigned source returns
											// false because CodeConvert zero-fills the high half
											// inline. Remaining pairs such as LINT to DINT return
											// false and are converted by CodeConvert.
											if( tcFrom == TypeClass.LWord ||
												tcFrom == TypeClass.LInt ||
												tcFrom == TypeClass.ULInt ||
												tcFrom == TypeClass.LTime )
											{
												if( tcTo == TypeClass.TimeOfDay )
												{
													tcWithType = tcTo;
													stFunctionName = CGConstants.int64_to_any32;
													return true;
												}
											}
											if( tcTo == TypeClass.LWord ||
												tcTo == TypeClass.LInt ||
												tcTo == TypeClass.ULInt ||
												tcTo == TypeClass.LTime )
											{
												if( tcFrom != TypeClass.LWord &&
													tcFrom != TypeClass.LInt &&
													tcFrom != TypeClass.ULInt &&
													tcFrom != TypeClass.LTime )
												{
													if( Adapter.IsSigned( tcFrom ) == false )
													{
														return false;
													}
													tcWithType = tcFrom;
													stFunctionName = CGConstants.any32_to_int64;
													return true;
												}
											}
											// unknown conversion - ignore
											return false;
									}
							}
						}
					}
			}
		}
		
		/// <summary>
		/// Decides per operator whether a runtime helper must compute it. stFunctionName is written
		/// only on paths that return true, and tcWithType is always reset to None.
		/// </summary>
		public bool NeedsExternalFunctionCall( IOperatorExpression op, TypeClass tcOperator, ref string stFunctionName, ref TypeClass tcWithType )
		{
			tcWithType = TypeClass.None;

			// TIME() and LTIME() reads are always helper calls. Select and the bitwise operators
			// never are, whatever the operand types.
			switch( op.Code )
			{
				// TIME, LTIME
				case Operator.Time:
					stFunctionName = CGConstants.get_time;
					return true;
				case Operator.LTime:
				case Operator.LTime2:
					stFunctionName = CGConstants.get_ltime;
					return true;

				case Operator.Sel:
				case Operator.Binary_And:
				case Operator.Binary_And_EQ:
				case Operator.Binary_Or:
				case Operator.Binary_Or_EQ:
				case Operator.Xor:
				case Operator.Xor_EQ:
				case Operator.Not:
					return false;
				default:
					break;
			}

			// The checks below read op.Operands[0] unconditionally, so they assume at least one
			// operand.
			int iOperands = op.Operands.Length;

			// A BOOL operator type marks a comparison, where only the operand types show whether
			// reals or 64-bit integers are involved. Only two-operand comparisons look at the
			// second operand.
			bool bFirstOperand = tcOperator == TypeClass.Bool;

			// True when LREAL is involved: in the operator type, in the first operand, or in
			// either operand of a comparison.
			bool bIsRealOperation = tcOperator == TypeClass.LReal ||
									op.Operands[0].Type.DeRefType.Class == TypeClass.LReal ||
									( bFirstOperand && iOperands == 2 &&
									( op.Operands[0].Type.DeRefType.Class == TypeClass.LReal ||
									op.Operands[1].Type.DeRefType.Class == TypeClass.LReal ) );

			// True when any REAL or LREAL is involved, using Adapter.IsReal in the same pattern.
			bool bIsRealOperation32BitFPU = Adapter.IsReal( tcOperator ) ||
											Adapter.IsReal( op.Operands[0].Type.DeRefType.Class ) ||
											( bFirstOperand && iOperands == 2 &&
											( Adapter.IsReal( op.Operands[0].Type.DeRefType.Class ) ||
											Adapter.IsReal( op.Operands[1].Type.DeRefType.Class ) ) );

			bool bUseFPU = false;
			if( FPU )
			{
				// bUseFPU marks an LREAL operation on a 32-bit FPU or in single-precision mode,
				// which the FPU cannot compute, so basic arithmetic goes to a real64 helper. For
				// example, an LREAL add on SH-4 in double mode leaves it false; the Add case then
				// breaks out and the method returns false so inline FPU code is generated.
				bUseFPU = bIsRealOperation && ( _32BitFPU || m_bReal32Mode );
			}

			// Real operations: transcendental functions and SQRT always use a helper, real64 or
			// real32 depending on LREAL involvement. Arithmetic, comparisons, MIN, MAX, LIMIT, ABS
			// and TRUNC use a helper only when there is no FPU or bUseFPU is set.
			if( bIsRealOperation32BitFPU )
			{
				switch( op.Code )
				{
					case Operator.Trunc:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_trunc;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_trunc;
							}
							else
							{
								stFunctionName = CGConstants.real32_trunc;
							}
							return true;
						}
						break;
					case Operator.Tan:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_tan;
						}
						else
						{
							stFunctionName = CGConstants.real32_tan;
						}
						return true;

					case Operator.Atan:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_atan;
						}
						else
						{
							stFunctionName = CGConstants.real32_atan;
						}
						return true;

					case Operator.Asin:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_asin;
						}
						else
						{
							stFunctionName = CGConstants.real32_asin;
						}
						return true;

					case Operator.Acos:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_acos;
						}
						else
						{
							stFunctionName = CGConstants.real32_acos;
						}
						return true;

					case Operator.Ln:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_ln;
						}
						else
						{
							stFunctionName = CGConstants.real32_ln;
						}
						return true;

					case Operator.Log:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_log;
						}
						else
						{
							stFunctionName = CGConstants.real32_log;
						}
						return true;

					case Operator.Exp:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_exp;
						}
						else
						{
							stFunctionName = CGConstants.real32_exp;
						}
						return true;

					case Operator.Expt:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_expt;
						}
						else
						{
							stFunctionName = CGConstants.real32_expt;
						}
						return true;

					case Operator.Abs:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_abs;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_abs;
							}
							else
							{
								stFunctionName = CGConstants.real32_abs;
							}
							return true;
						}
						break;
					
					case Operator.Sin:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_sin;
						}
						else
						{
							stFunctionName = CGConstants.real32_sin;
						}
						return true;

					case Operator.Cos:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_cos;
						}
						else
						{
							stFunctionName = CGConstants.real32_cos;
						}
						return true;

					case Operator.Sqrt:
						if( bIsRealOperation )
						{
							stFunctionName = CGConstants.real64_sqrt;
						}
						else
						{
							stFunctionName = CGConstants.real32_sqrt;
						}
						return true;

					case Operator.Subtract2:
					case Operator.Subtract:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_sub;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_sub;
							}
							else
							{
								stFunctionName = CGConstants.real32_sub;
							}
							return true;
						}
						break;

					case Operator.Add2:
					case Operator.Add:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_add;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_add;
							}
							else
							{
								stFunctionName = CGConstants.real32_add;
							}
							return true;
						}
						break;

					case Operator.Multiplies:
					case Operator.Multiplies2:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_mul;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_mul;
							}
							else
							{
								stFunctionName = CGConstants.real32_mul;
							}
							return true;
						}
						break;

					case Operator.Divides:
					case Operator.Divides2:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_div;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_div;
							}
							else
							{
								stFunctionName = CGConstants.real32_div;
							}
							return true;
						}
						break;

					case Operator.Equal:
					case Operator.Equal2:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_eq;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_eq;
							}
							else
							{
								stFunctionName = CGConstants.real32_eq;
							}
							return true;
						}
						break;

					case Operator.NotEqual:
					case Operator.NotEqual2:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_ne;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_ne;
							}
							else
							{
								stFunctionName = CGConstants.real32_ne;
							}
							return true;
						}
						break;

					case Operator.Less:
					case Operator.Less2:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_lt;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_lt;
							}
							else
							{
								stFunctionName = CGConstants.real32_lt;
							}
							return true;
						}
						break;

					case Operator.Min:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_min;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_min;
							}
							else
							{
								stFunctionName = CGConstants.real32_min;
							}
							return true;
						}
						break;

					case Operator.Max:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_max;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_max;
							}
							else
							{
								stFunctionName = CGConstants.real32_max;
							}
							return true;
						}
						break;

					case Operator.Limit:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_limit;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_limit;
							}
							else
							{
								stFunctionName = CGConstants.real32_limit;
							}
							return true;
						}
						break;

					case Operator.LessEqual:
					case Operator.LessEqual2:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_le;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_le;
							}
							else
							{
								stFunctionName = CGConstants.real32_le;
							}
							return true;
						}
						break;

					case Operator.Greater:
					case Operator.Greater2:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_gt;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_gt;
							}
							else
							{
								stFunctionName = CGConstants.real32_gt;
							}
							return true;
						}
						break;

					case Operator.GreaterEqual:
					case Operator.GreaterEqual2:
						if( FPU )
						{
							if( bUseFPU )
							{
								stFunctionName = CGConstants.real64_ge;
								return true;
							}
						}
						else // FPU == false
						{
							if( bIsRealOperation )
							{
								stFunctionName = CGConstants.real64_ge;
							}
							else
							{
								stFunctionName = CGConstants.real32_ge;
							}
							return true;
						}
						break;

					default:
						break;
				}
				
				// Real operations not matched above, and the FPU cases that broke out, are
				// generated inline. The 64-bit integer and division rules below never see reals.
				return false;
			} // if 32BitFPU

			// 64-bit integer operations listed below all use helpers, except ABS of an unsigned
			// value, which needs no code. Unlisted operators return false.
			bool bIsLIntegerOperation =	Adapter.IsLType( tcOperator ) ||
										Adapter.IsLType( op.Operands[0].Type.DeRefType.Class ) ||
										( bFirstOperand && iOperands == 2 &&
										( Adapter.IsLType( op.Operands[0].Type.DeRefType.Class ) ||
										Adapter.IsLType( op.Operands[1].Type.DeRefType.Class ) ) );

			// Signedness comes from the operator type, from either operand of a BOOL-typed
			// comparison, or from the single operand of a unary operator.
			bool bIsLSigned = Adapter.IsSigned( tcOperator ) ||
								( bFirstOperand && iOperands == 2 &&
								( Adapter.IsSigned( op.Operands[0].Type.DeRefType.Class ) ||
								Adapter.IsSigned( op.Operands[1].Type.DeRefType.Class ) ) ) ||
								( iOperands == 1 &&
								Adapter.IsSigned( op.Operands[0].Type.DeRefType.Class ) );

			
			if( bIsLIntegerOperation )
			{
				switch( op.Code )
				{
					case Operator.Divides:
					case Operator.Divides2:
						stFunctionName = CGConstants.uint64_div;
						if( bIsLSigned )
							stFunctionName = CGConstants.int64_div;
						return true;
					case Operator.Modulo:
						stFunctionName = CGConstants.uint64_mod;
						if( bIsLSigned )
							stFunctionName = CGConstants.int64_mod;
						return true;
					case Operator.Add2:
					case Operator.Add:
						stFunctionName = CGConstants.uint64_add;
						if( bIsLSigned )
							stFunctionName = CGConstants.int64_add;
						return true;
					case Operator.Subtract2:
					case Operator.Subtract:
						stFunctionName = CGConstants.uint64_sub;
						if( bIsLSigned )
							stFunctionName = CGConstants.int64_sub;
						return true;
					case Operator.Multiplies:
					case Operator.Multiplies2:
						stFunctionName = CGConstants.uint64_mul;
						if( bIsLSigned )
							stFunctionName = CGConstants.int64_mul;
						return true;
					case Operator.Min:
						stFunctionName = CGConstants.uint64_min;
						if( bIsLSigned )
							stFunctionName = CGConstants.int64_min;
						return true;
					case Operator.Max:
						stFunctionName = CGConstants.uint64_max;
						if( bIsLSigned )
							stFunctionName = CGConstants.int64_max;
						return true;
					case Operator.Abs:
						if( bIsLSigned )
						{
							stFunctionName = CGConstants.int64_abs;
							return true;
						}
						return false;
					// Right shift picks the arithmetic (int64_shr) or logical (uint64_shr) helper
					// by signedness. Left shift and the rotations produce the same bits either
					// way, so they use only the unsigned helpers.
					case Operator.Shiftr:
						if( bIsLSigned )
							stFunctionName = CGConstants.int64_shr;
						else
							stFunctionName = CGConstants.uint64_shr;
						return true;
					case Operator.Shiftl:
						stFunctionName = CGConstants.uint64_shl;
						return true;
					case Operator.Rotl:
						stFunctionName = CGConstants.uint64_rol;
						return true;
					case Operator.Rotr:
						stFunctionName = CGConstants.uint64_ror;
						return true;
					case Operator.Limit:
						stFunctionName = CGConstants.uint64_limit;
						if( bIsLSigned )
							stFunctionName = CGConstants.int64_limit;
						return true;
					default:
						break;
				}
				return false;
			} // if LInteger

			// 32-bit integer division and modulo are always helper calls. CodeOperator's integer
			// Divides path emits no instruction, so this routing is what produces the quotient.
			switch( op.Code )
			{
				case Operator.Modulo:
				{
					stFunctionName = CGConstants.uint32_mod;
					if( bIsLSigned )
						stFunctionName = CGConstants.int32_mod;
					return true;
				}
				case Operator.Divides:
				case Operator.Divides2:
				{
					stFunctionName = CGConstants.uint32_div;
					if( bIsLSigned )
						stFunctionName = CGConstants.int32_div;
					return true;
				}
				default:
					break;
			}

			return false;
		}
		#endregion

		#region IRiscFrontEnd Members
		/// <summary>
		/// Gets an array of names of functions which should always be linked
		/// after this function. If no call to any function is generated on
		/// a given program, this function can be ommitted by the linker.
		/// This is used to ensure that the debug handler can be called, even
		/// when no explicit call is generated.
		/// </summary>
		public string[] FunctionsToLinkAlways
		{
			get { if(bVersionGreaterEqualV35000) return new string[]{ "SysCpuDebugHandler" }; return new string[0]; }
		}

	    /// <summary>
	    /// Generate and return the code for a given POU.
	    /// </summary>
	    /// <param name="cpou">The Pou to generate code for.</param>
	    /// <returns>The generated code.</returns>
		public ICompiledCode GenerateCode( ICompiledPOU cpou )
		{
			((IRiscCompiledCode) m_code).Generate( cpou );
			// Returns the container built between GeneratePOUProlog and GeneratePOUEpilog, after
			// Generate has processed it for cpou. The next prolog replaces m_code, so this must be
			// called before that.
			return m_code;
		}

	    /// <summary>
	    /// Generates the functions prologue.
	    /// </summary>
	    /// <param name="bSystemEntry">Should be true if the function is a system entry point is true.</param>
	    /// <param name="nStackSize">Variables offset.</param>
	    /// <param name="iArea">Need not be implemented, so it has void as return.</param>
	    /// <param name="cpou">The POU to generate the proloaf for.</param>
		public void GeneratePOUProlog( bool bSystemEntry, int nStackSize, int iArea, ICompiledPOU cpou )
		{
		    //First invalidate the global data pointer.
			m_globaldatainfo.Invalidate();
			
			//Initialize the variables.
			m_uiCurrentOffset = 0;
		    // Per-POU counters restart here, so the offset, instance-pointer use and stack depth
		    // of the previous POU do not carry over.
		    m_bInstancePointerUsed = false;
			m_nCodegenStack = 0;
			m_nMaxCodegenStack = 0;
			// Each POU gets a new container.
			m_code = FrontEnd.CreateDefaultCompiledCode() as IRiscCompiledCode2;
			// Reset clears allocation state, including the EverUsed flags the epilog reads to pick
			// the registers to save.
			m_RegMan.Reset();
			
			//Create the prologue

			// sts.l pr,@-r15
			AppendInstruction( (ushort) 0x4F22 );
			
			// push frame pointer
			CodePush( R_FP, null );

		    // mov r15,r14 (mov sp to fp)
			CodeMove( R_SP, R_FP );

		    //Allocate the stack space needed
			if( nStackSize > 0 )
			{
				// Frame layout after these steps: FP points at the saved old FP, FP+4 holds the
				// saved PR, and the locals occupy the nStackSize bytes between the stack pointer
				// and FP.
				CodeAllocateStack( nStackSize );
			}

		    //If we have a const table append it to the instruction list.
			if( m_ConstantTable != null )
			{
				// A stack size beyond the immediate range loads its constant through the pool, so
				// a table may already be pending. It is written out with a branch over it before
				// the body starts.
				AppendConstantTable(true);
				m_ConstantTable = null;
			}
			
			//Create a new instruction list for the register saves, filled by the epilog.
			m_InstrPouProlog = new MultipleInstructionEntry();
			
			//Append the new instruction list.
			((IRiscCompiledCode) m_code).AppendEntry(m_InstrPouProlog);

		    //Handle the system entry.
			if( bSystemEntry && cpou.Name != "__RELOCATE__CODE" )
			{
				// System entries other than __RELOCATE__CODE load R_BP from SysCpuDebugHandler's
				// function pointer location, only when exactly one signature has that name. The
				// location's offset is relocated into its area, or added to R_GP_RTS when it lies
				// in the runtime area, and the final CodeLoad dereferences it.
				ISignature[] sigs = m_scope.FindSignature( "SysCpuDebugHandler" );
				if( sigs != null && sigs.Length == 1 )
				{
					Int64Union uConstant = new Int64Union();
					uConstant.m_int0 = sigs[0].FPDataLocation.Offset;

					if( sigs[0].FPDataLocation.Area == m_nRTSGlobalDatapointerArea )
					{
						CodeLoadConstant( uConstant, TypeClass.DWord, R_BP, false, -1 );
						CodeOperator( Operator.Add, TypeClass.DWord, R_BP, R_GP_RTS, ref R_BP );
					}
					else
					{
						CodeLoadConstant( uConstant, TypeClass.DWord, R_BP, true, (int) sigs[0].FPDataLocation.Area );
					}

					CodeLoad( TypeClass.DWord, R_BP, null, 0, R_BP, 0 );
				}
			}

		    //If we are an FPU system set the FPU.
		    if( bSystemEntry && FPU )
			{
				bool bPushPrecisionMode = false;
				if( bVersionGreaterEqualV33200 )
				{
					bPushPrecisionMode = true;
				}

				if( m_bReal32Mode )
				{
					SetPrecisionMode( false, bPushPrecisionMode );
				}
				else
				{
					SetPrecisionMode( true/*double*/, bPushPrecisionMode );
				}
			}
		}

	    /// <summary>
	    /// Generates the functions epilog.
	    /// </summary>
	    /// <param name="bSystemExit">Should be true if the function is a system exit point is true.</param>
		/// <param name="nStackSize">The size of the stack.</param>
		public void GeneratePOUEpilog( bool bSystemExit, int nStackSize )
		{
			// Registers to save are decided only now, after the body has marked which ones it
			// used. The pushes go into the prolog placeholder.
			ArrayList list = new ArrayList();
			list.AddRange( m_RegMan.GetRegisterList( RegisterType.GeneralRegister ) );
			if( FPU )
				list.AddRange( m_RegMan.GetRegisterList( RegisterType.FPU ) );

			ArrayList toSave = new ArrayList();
			foreach( IRegister reg in list )
			{
				if( bVersionGreaterEqualV34120 || !bSystemExit || IsCalleeSavedRegister( reg ) )
				{
					if( reg.EverUsed )
					{
						toSave.Add( reg );
					}
				}
			}

			if( m_bInstancePointerUsed )
			{
				toSave.Add( R_IP );
			}

			// IsCalleeSavedRegister reports r4 as caller-saved, so only R_GP and R_BP are added
			// here for system exits.
			if( bSystemExit )
			{
				if( IsCalleeSavedRegister( R_PARAM ) )
				{
					toSave.Add( R_PARAM );
				}
				if( IsCalleeSavedRegister( R_GP ) )
				{
					toSave.Add( R_GP );
				}
				if( IsCalleeSavedRegister( R_BP ) )
				{
					toSave.Add( R_BP );
				}
			}

			// CodePush with the placeholder still counts the bytes in m_nCodegenStack, and the
			// reverse-order pops below bring the count back down.
			foreach( IRegister reg in toSave )
			{
				CodePush( reg, m_InstrPouProlog );
			}

			if (bSystemExit && FPU == true)
			{
				if( bVersionGreaterEqualV33200 )
				{
					PopPrecisionMode();
				}
				else
				{
					SetPrecisionMode(false, false);
				}
			}


			// Pops run in reverse push order, so each register gets back its own saved word.
			for( int i = toSave.Count - 1; i >= 0; i-- )
			{
				CodePop( toSave[i] as IRegister );
			}

			// The epilog frees the locals, restores FP and PR, and returns. Any pending constant
			// table is then appended without a branch, since nothing falls through past the
			// return, and OptimizeCode resolves branches and constant offsets on the finished
			// list.
			if( nStackSize > 0 )
			{
				CodeFreeStack( nStackSize );
			}

			// pop frame pointer
			CodePop( R_FP );
			
			// lds.l @r15+,pr
			AppendInstruction( (ushort) 0x4F26 );

			// rts
			AppendInstruction( (ushort) 0xB, 4 );

			// nop
			AppendInstruction( (ushort) 0x9 );

		    //If we have a constant table append it to the instructionlist.
			if( m_ConstantTable != null )
			{
				//Append the constant table.
				AppendConstantTable( false );
			}

		    //Optimize the code.
			OptimizeCode();

			//Invalidate the current offset.
			m_uiCurrentOffset = 0;
			
			m_bInstancePointerUsed = false;

			// Every push in the POU must have been popped by now. The deepest push level is stored
			// in the POU as its code generator stack size.
			Assert( m_nCodegenStack == 0, "Stack not clear" );
			ICompiledPOU5 cpou = Adapter.CurrentPOU as ICompiledPOU5;
			cpou.CodeGeneratorStackSize = m_nMaxCodegenStack;
		}
		#endregion

		#region IRiscBackEnd2 Members

		/// <summary>
		/// Tries to encode the operation with an immediate and returns false without emitting
		/// anything when it cannot; the caller must then load the constant and use CodeOperator.
		/// REAL and 64-bit types always return false.
		/// </summary>
		public bool CodeOperatorConst( Operator op, TypeClass tc, IRegister Reg1, long l, ref IRegister RegDest, bool bOp1IsConst )
		{
			if( Adapter.IsReal( tc ) || Adapter.IsLType( tc ) )
			{
				return false;
			}

			// A constant first operand is accepted only for commutative operators, because the
			// immediate always becomes the second operand.
			if( bOp1IsConst && Adapter.IsCommutative( op ) == false )
			{
				return false;
			}

			switch( op )
			{
				case Operator.Add:
				case Operator.Subtract:
				case Operator.Add2:
				case Operator.Subtract2:
				{
					Int64Union intUnion = new Int64Union();
					intUnion.m_long = l;
					// Subtraction becomes addition of the negated constant, which must fit
					// -128..127. For example, x - 5 adds 0xFB, while x - (-128) would need +128
					// and returns false.
					if( op == Operator.Subtract2 || op == Operator.Subtract )
					{
						intUnion.m_long *= -1;
					}
					if( !FitsInSigned8( intUnion.m_ulong ) )
					{
						return false;
					}

					byte byImmediate = intUnion.m_byte0;
					if( Reg1 != RegDest )
					{
						CodeMove( Reg1, RegDest );
					}

					// Same add-immediate layout as the add #-1,Rm form in CodeSH2OP: the register
					// number goes in bits 8-11 and the byte in bits 0-7.
					ushort usCode = 0x7000;
					ushort us8to12 = (ushort)( RegDest.Num << 8 );
					usCode = (ushort)( usCode | us8to12 | byImmediate );
					
					AppendInstruction( usCode );
					return true;
				}

				case Operator.Binary_And:
				case Operator.Binary_And_EQ:
				case Operator.Binary_Or:
				case Operator.Binary_Or_EQ:
				case Operator.Xor:
				case Operator.Xor_EQ:
				{
					Int64Union intUnion = new Int64Union();
					intUnion.m_long = l;
					// The logic immediates are zero-filled 0..255, so negative constants also
					// return false. These forms work only on r0, so Reg1 is copied into R_0 and
					// the result copied out, overwriting r0.
					if( intUnion.m_ulong > byte.MaxValue )
					{
						return false;
					}

					byte byImmediate = intUnion.m_byte0;
					CodeMove( Reg1, R_0 );
					
					ushort usCode = 0;					
					if( op == Operator.Binary_And || op == Operator.Binary_And_EQ )
						usCode = 0xC900;					// and #imm,r0
					else if( op == Operator.Binary_Or || op == Operator.Binary_Or_EQ )
						usCode = 0xCB00;					// or #imm,r0
					else if( op == Operator.Xor || op == Operator.Xor_EQ )
						usCode = 0xCA00;					// xor #imm,r0
					usCode |= byImmediate;

					AppendInstruction( usCode );
					CodeMove( R_0, RegDest );
					return true;
				}
					
				default:
					return false;
			}
		}

		#endregion

		#region IRiscBackEnd Members

		/// <summary>
		/// Generates code for an operator expression.
		/// </summary>
		/// <param name="op">The operator.</param>
		/// <param name="tc">The <see cref="TypeClass"/> of the operator. (Always exist!)</param>
		/// <param name="Reg1">The first operand. (Always exist!)</param>
		/// <param name="Reg2">The second operand. (Could be null)</param>
		/// <param name="RegDest">The destination register. (Always exist!)</param>
		public void CodeOperator( Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest )
		{
			bool bIsRealOperation = Adapter.IsReal( tc );
			
			// LREAL arithmetic is not available in single-precision mode. The assertion reports it
			// and nothing is emitted.
			if( m_bReal32Mode && tc == TypeClass.LReal )
			{
				Assert( false, "Invalid FPU operation" );
				return;
			}
			
			switch( op )
			{
				// Reg1 holds an address. The DINT stored there is loaded into R_0, Reg2 is added,
				// and the sum is stored back, so r0 is overwritten.
				case Operator.Increment:
				{
					//Load the register.
					CodeLoad( TypeClass.DInt, Reg1, null, 0, R_0, -1 );
					
					//Add to the register.
					CodeOperator( Operator.Add, TypeClass.DInt, R_0, Reg2, ref R_0 );
					
					//Store the register.
					CodeStore( TypeClass.DInt, Reg1, null, 0, R_0, -1 );
					return;
				}

				// logical negation
				case Operator.BoolNot:
				{
					// mov #0,r0
					CodeLoadByteConstImmediate( 0, R_0.Num );
					// cmp/hi r0,Reg1
					AppendInstruction( MakeInstruction( 3, Reg1.Num, R_0.Num, 6 ) );
					// T is set when Reg1 is nonzero. The unlabelled instruction on RegDest with
					// itself, followed by a second movt, inverts the 0/1 result; the comparison
					// path uses the same pair for reversed tests. For example, Reg1 = 5 gives 0
					// and Reg1 = 0 gives 1.
					CodeMoveT( RegDest );
					AppendInstruction( MakeInstruction( 2, RegDest.Num, RegDest.Num, 8 ) );
					CodeMoveT( RegDest );
					return;
				}

				// bitwise negation
				case Operator.Not:
				{
					Assert( !bIsRealOperation, "Operator NOT not defined for (L)REAL" );
					// BOOL/BIT negation yields 1 exactly when Reg1 is 0, through the unsigned test
					// 1 > Reg1, which overwrites r0.
					if( tc == TypeClass.Bool || tc == TypeClass.Bit )
					{
						// mov #1,r0
						CodeLoadByteConstImmediate( 1, 0 );
						// cmp/hi Reg1,r0
						AppendInstruction( MakeInstruction( 3, R_0.Num, Reg1.Num, 6 ) );
						CodeMoveT( RegDest );
						return;
					}

					// not Rm,Rn
					AppendInstruction( MakeInstruction( 6, RegDest.Num, Reg1.Num, 7 ) );
					// After the bitwise not the upper bits are set, so 8- and 16-bit results are
					// zero-extended, even for SINT and INT. For example, BYTE 0x0F becomes 0xF0.
					if( tc == TypeClass.Byte || tc == TypeClass.SInt || tc == TypeClass.USInt )
					{
						// extu.b
						AppendInstruction( MakeInstruction( 6, RegDest.Num, RegDest.Num, 12 ) );
					}
					if( tc == TypeClass.Word || tc == TypeClass.Int || tc == TypeClass.UInt )
					{
						// extu.w
						AppendInstruction( MakeInstruction( 6, RegDest.Num, RegDest.Num, 13 ) );
					}
					// 64-bit types repeat the operation on the partner registers as DWORD.
					if( Adapter.IsLInteger( tc ) )
					{
						IRegister reg = RegDest.PartnerReg;
						CodeOperator( op, TypeClass.DWord, Reg1.PartnerReg, null, ref reg );
					}
					return;
				}
					
				case Operator.Add:
				case Operator.Multiplies:
				case Operator.Binary_And:
				case Operator.Binary_And_EQ:
				case Operator.Binary_Or:
				case Operator.Binary_Or_EQ:
				case Operator.Xor:
				case Operator.Xor_EQ:
				case Operator.Add2:
				case Operator.Multiplies2:
				{
					if( bIsRealOperation )
					{
						Assert( FPU, "No FPU" );
					}

					if( !bIsRealOperation )
					{
						// Integer multiply writes RegDest directly, so it needs none of the
						// two-operand handling below.
						if( op == Operator.Multiplies || op == Operator.Multiplies2 )
						{
							// mul.l Rm,Rn
							AppendInstruction( MakeInstruction( 0, Reg1.Num, Reg2.Num, 7 ) );
							// sts macl,Rn
							AppendInstruction( MakeInstruction( 0, RegDest.Num, 1, 10 ) );
							return;
						}
					}

					// The two-register instructions overwrite their first operand, so the result
					// is computed in whichever operand RegDest already is. Using Reg2 as the
					// accumulator swaps the operands, which works only because every operator in
					// this group is commutative. Otherwise Reg1 is copied into a temporary that is
					// moved to RegDest and freed afterwards.
					bool bIsTempReg = false;
					IRegister ColdIntern;
					IRegister CnewIntern;

					// does the result can be saved directly to the destination register?
					if( ( RegDest == Reg1 ) )
					{
						// calculate in Reg1, use RegDest as destination
						ColdIntern = Reg1;
						CnewIntern = Reg2;
					}
					else if( RegDest == Reg2 )
					{
						// calculate in Reg2, use RegDest as destination
						ColdIntern = Reg2;
						CnewIntern = Reg1;
					}
					else
					{
						// the result cannot be saved directly to RegDest, so we need a temporary destination register
						ColdIntern = AllocateRegister( tc );
						CodeMove( Reg1, ColdIntern );
						CnewIntern = Reg2;
						bIsTempReg = true;
					}
	
					switch( op )
					{
						case Operator.Multiplies:
						case Operator.Multiplies2:
							AppendInstruction( MakeInstruction( 0xf, ColdIntern.Num, CnewIntern.Num, 2 ) ); break;
						case Operator.Add:
						case Operator.Add2:
							if( bIsRealOperation )
								AppendInstruction( MakeInstruction( 0xf, ColdIntern.Num, CnewIntern.Num, 0 ) );
							else
								AppendInstruction( MakeInstruction( 3, ColdIntern.Num, CnewIntern.Num, 12 ) );
							break;
						case Operator.Binary_And:
						case Operator.Binary_And_EQ:
						case Operator.Binary_Or:
						case Operator.Binary_Or_EQ:
						case Operator.Xor:
						case Operator.Xor_EQ:
						{
							Assert( bIsRealOperation == false, "Operator not defined for (L)REAL" );
							ushort usCode = 0;
							if( op == Operator.Binary_And || op == Operator.Binary_And_EQ )
							{
								usCode = 0x2009;	// and Rm,Rn
							}
							else if( op == Operator.Binary_Or || op == Operator.Binary_Or_EQ )
							{
								usCode = 0x200B;	// or Rm,Rn
							}
							else if( op == Operator.Xor || op == Operator.Xor_EQ )
							{
								usCode = 0x200A;	// xor Rm,Rn
							}
							// Register fields: the accumulator goes in bits 8-11 and the other
							// operand in bits 4-7.
							ushort us8to12 = (ushort)( ColdIntern.Num << 8 );
							ushort us4to8  = (ushort)( CnewIntern.Num << 4 );
							usCode = (ushort)( usCode | us8to12 | us4to8 );
							AppendInstruction( usCode );

							// For 64-bit types the same logic operation is applied to both partner
							// halves. NeedsExternalFunctionCall sends 64-bit addition and
							// multiplication to helpers.
							if (Adapter.IsLInteger(tc))
							{
								IRegister reg;
								reg = ColdIntern.PartnerReg;
								CodeOperator(op, TypeClass.DWord, ColdIntern.PartnerReg, CnewIntern.PartnerReg, ref reg);
							}
							break;
						}
						default:
							Assert( false, "Unknown operator" );
							break;
					}
	
					if( bIsTempReg )
					{
						// move the result to the real destination register if we calculated in a different register
						CodeMove( ColdIntern, RegDest );
						FreeRegister( ColdIntern );
					}
					return;
				}

				case Operator.Abs:
				{
					// Real ABS copies the value into RegDest and applies fabs there. LREAL on a
					// 32-bit FPU is reported as an internal error.
					if( bIsRealOperation )
					{
						Assert( FPU, "No FPU" );
						if( tc == TypeClass.LReal )
						{
							Assert( !_32BitFPU, "Operator Abs not implemented for LREAL" );
						}
						CodeMove( Reg1, RegDest );
						// fabs FRn
						AppendInstruction( MakeInstruction( 15, RegDest.Num, 5, 13 ) );
						return;
					}
					// Integer ABS: T is set when Reg1 >= 0, and bt skips the neg; -7 is negated to
					// 7, while 7 is left alone. The 4-byte reservation keeps bt and neg adjacent
					// even when a pending constant table has to be written out first.
					CodeMove( Reg1, RegDest );
					CodeCmpGt0( Reg1 );
					// bt
					AppendInstruction( MakeInstruction( 8, 9, 0, 0 ), 4 );
					// neg
					AppendInstruction( MakeInstruction( 6, RegDest.Num, RegDest.Num, 11 ) );
					return;
				}
					
				case Operator.Rotl:
				case Operator.Rotr:
				case Operator.Shiftl:
				case Operator.Shiftr:
				case Operator.Subtract:
				case Operator.Divides:
				case Operator.Subtract2:
				case Operator.Divides2:
				{
					// Non-commutative group: the result is built in Reg1 when it is RegDest,
					// otherwise in a temporary copy of Reg1, and never in Reg2, because operand
					// order matters.
					if( bIsRealOperation )
					{
						Assert( FPU, "No FPU" );				
					}
					Assert( !Adapter.IsLInteger( tc ), "Operator needs external function for 64 Bit data types" );

					bool bIsTempReg = false;
					IRegister ColdIntern;
					IRegister CnewIntern;

					// does the result can be saved directly to the destination register?
					if( RegDest == Reg1 )
					{
						// calculate in Reg1, use RegDest as destination
						ColdIntern = Reg1;
						CnewIntern = Reg2;
					}
					else
					{
						// the result cannot be saved directly to RegDest, so we need a temporary destination register
						ColdIntern = AllocateRegister( tc );
						CodeMove( Reg1, ColdIntern );
						CnewIntern = Reg2;
						bIsTempReg = true;
					}
	
					switch( op )
					{
						case Operator.Subtract2:
						case Operator.Subtract:
							if( bIsRealOperation )
								AppendInstruction( MakeInstruction( 0xf, ColdIntern.Num, CnewIntern.Num, 1 ) );
							else
								AppendInstruction( MakeInstruction( 3, ColdIntern.Num, CnewIntern.Num, 8 ) );
							break;

						case Operator.Divides:
						case Operator.Divides2:
							if( bIsRealOperation )
							{
								AppendInstruction( MakeInstruction( 0xf, ColdIntern.Num, CnewIntern.Num, 3 ) );
							}
							else
							{
								// Integer division emits no instruction and leaves RegDest
								// unwritten. NeedsExternalFunctionCall sends 32-bit integer
								// division to the uint32_div/int32_div helpers.
								if( bIsTempReg )
								{
									FreeRegister( ColdIntern );
								}
								return;
							}
							break;

						case Operator.Shiftl:
							Assert( bIsRealOperation == false, "Operator not defined for (L)REAL" );
							// SH-2 variants shift one bit per loop iteration in CodeSH2OP. Other
							// CPUs shift by the register count and then sign-extend signed
							// 8/16-bit results, so the register again holds the value extended
							// from the type's width.
							if( IsSH2() )
							{
								CodeSH2OP( Operator.Shiftl, ColdIntern, CnewIntern, tc );
							}
							else
							{
								// shld Rm,Rn
								AppendInstruction( MakeInstruction( 4, ColdIntern.Num, CnewIntern.Num, 13 ) );
								if( Adapter.IsSigned( tc ) )
								{
									CodeSignExtension( ColdIntern, tc );
								}
							}
							break;

						case Operator.Shiftr:
							// Right shifts outside SH-2 negate the count into r0, because shad and
							// shld shift right for a negative count. Signed types shift
							// arithmetically and others logically; r0 is overwritten.
							Assert( bIsRealOperation == false, "Operator not defined for (L)REAL" );
							if( IsSH2() )
							{
								CodeSH2OP( Operator.Shiftr, ColdIntern, CnewIntern, tc );
							}
							else
							{
								// neg Rm,r0
								AppendInstruction( MakeInstruction( 6, R_0.Num, CnewIntern.Num, 11 ) );
								if( Adapter.IsSigned( tc ) )
								{
									// shad r0,Rn
									AppendInstruction( MakeInstruction( 4, ColdIntern.Num, R_0.Num, 12 ) );
								}
								else
								{
									// shld r0,Rn
									AppendInstruction( MakeInstruction( 4, ColdIntern.Num, R_0.Num, 13 ) );
								}
							}
							break;

						case Operator.Rotl:
						case Operator.Rotr:
						{
							// Rotation loops one bit at a time on r0 while RegCount counts down.
							// CodeMaskRegister first repeats an 8- or 16-bit value across all 32
							// bits, so rotating the full register gives the narrow rotation in the
							// low bits.
							Assert( bIsRealOperation == false, "Operator not defined for (L)REAL" );
							IRegister RegCount = null;
							if( bVersionGreaterEqualV35340 )
							{
								RegCount = AllocateRegister( TypeClass.DInt );
								CodeOperatorConst( Operator.Binary_And, TypeClass.DWord, CnewIntern, 31L, ref RegCount, false );
								CodeMove( ColdIntern, R_0 );
								CodeMaskRegister( R_0, tc );
							}
							else
							{
								CodeMove( ColdIntern, R_0 );
								CodeMaskRegister( R_0, tc );
								RegCount = AllocateRegister( TypeClass.DInt );
								CodeMove( CnewIntern, RegCount );
							}

							string labelStart = Adapter.MakeUniqueLabel( "__ROxBackendLabel__" );
							string labelEnd = Adapter.MakeUniqueLabel( "__ROxBackendLabel__" );
							DefineLabel( labelStart );
							// The loop exits when RegCount is zero (jump-if-false), and add #-1
							// decrements it after each one-bit rotation.
							CodeJump( RegCount, labelEnd, true );
							if( op == Operator.Rotl )
							{
								// rotl r0
								AppendInstruction( MakeInstruction( 4, R_0.Num, 0, 4 ) );
							}
							else
							{
								// rotr r0
								AppendInstruction( MakeInstruction( 4, R_0.Num, 0, 5 ) );
							}
							// add #-1,Rn
							AppendInstruction( MakeInstruction( 7, RegCount.Num, 15, 15 ) );
							CodeJump( labelStart );
							DefineLabel( labelEnd );

							// The rotated value is moved back and extended from the type's width,
							// which drops the repeated copies in the upper bits.
							CodeMove( R_0, ColdIntern );
							if( Adapter.IsSigned( tc ) )
							{
								CodeSignExtension( ColdIntern, tc );
							}
							else
							{
								CodeZeroExtension( ColdIntern, tc );
							}
							FreeRegister( RegCount );
							break;
						}

						default:
							Assert( false, "Unknown operator" );
							break;
					}
	
					if( bIsTempReg )
					{
						CodeMove( ColdIntern, RegDest );
						FreeRegister( ColdIntern );
					}
					return;
				}

				case Operator.Sel:
				{
					// mov #0,r0
					CodeLoadByteConstImmediate( 0, R_0.Num );
					// cmp/hi r0,Reg1
					AppendInstruction( MakeInstruction( 3, Reg1.Num, R_0.Num, 6 ) );
					// T is set when Reg1 is nonzero, and bt then skips the copy, so RegDest keeps
					// its previous contents; when Reg1 is 0, RegDest receives Reg2. A register
					// pair needs two moves, hence the larger skip displacement and the 6-byte
					// reservation instead of 4.
					if( Reg2.PartnerReg != null )
					{
						AppendInstruction( MakeInstruction( 8, 9, 0, 1 ), 6 );
					}
					else
					{
						AppendInstruction( MakeInstruction( 8, 9, 0, 0 ), 4 );
					}
					CodeMove( Reg2, RegDest );
					return;
				}

				case Operator.Min:
				case Operator.Max:
				{
					if( bIsRealOperation )
					{
						Assert( FPU, "No FPU" );
					}
					// MIN and MAX are produced by the front end in place, so Reg1 must already be
					// the destination.
					Assert( Reg1 == RegDest, "Wrong destination register" );
					FrontEnd.CodeMinMax( op, tc, Reg1, Reg2 );
					return;
				}

				case Operator.Trunc:
				{
					Assert( FPU, "No FPU" );
					// TRUNC converts the FPU value to an integer in RegDest through FPUL.
					CodeMoveToGPR( Reg1, RegDest );
					return;
				}
					
				case Operator.Equal:
				case Operator.Equal2:
				case Operator.NotEqual:
				case Operator.NotEqual2:
				case Operator.Greater:
				case Operator.Greater2:
				case Operator.GreaterEqual:
				case Operator.GreaterEqual2:
				case Operator.Less:
				case Operator.Less2:
				case Operator.LessEqual:
				case Operator.LessEqual2:
				{
					if( bIsRealOperation )
					{
						Assert( FPU, "No FPU" );
					}

					// Strings and 64-bit integers are compared by front-end routines. For the
					// rest, CodeCompareRegister sets T, movt copies it into RegDest, and the
					// result is inverted when the compare reports a reversed test.
					if( Adapter.IsString( tc ) )
					{
						FrontEnd.CodeStringCompare( op, tc, Reg1, Reg2, ref RegDest );
					}
					else if( Adapter.IsLInteger( tc ) )
					{
						FrontEnd.CodeLIntegerCompare( op, tc, Reg1, Reg2, ref RegDest );
					}
					else
					{
						bool bReversed = CodeCompareRegister( op, tc, Reg1, Reg2 );
						CodeMoveT( RegDest );
						if( bReversed )
						{
							AppendInstruction( MakeInstruction( 2, RegDest.Num, RegDest.Num, 8 ) );
							CodeMoveT( RegDest );
						}
					}
					return;
				}

				default:
					break;
			}

			// not supported operator
			Assert( false, "Unknown operator" );
		}

		/// <summary>
		/// Generates a call to a string function for copying a string.
		/// </summary>
		/// <param name="RegSrc">The register that contains the source string.</param>
		/// <param name="RegDest">The register that will contain the address of the first element of the copy.</param>
		/// <param name="uiSize">Length of the string that needs to be copied.</param>
		/// <param name="tc">The <see cref="TypeClass"/> of the string (WSTRING / STRING).</param>
		public void CodeStringCopy( IRegister RegSrc, IRegister RegDest, uint uiSize, TypeClass tc )
		{
			FrontEnd.CodeStringCopy( RegSrc, RegDest, uiSize, tc );
		}

		/// <summary>
		/// Allocated a new register based ont the type.
		/// </summary>
		public IRegister AllocateRegister( TypeClass tc )
		{
			// REAL gets an FPU pair on a 64-bit FPU in double mode, because REAL values are held
			// as doubles there, and a single FPU register otherwise. LREAL always gets an FPU pair
			// when an FPU exists. Other 64-bit types get a general pair, and everything else gets
			// one general register.
			if( FPU && tc == TypeClass.Real )
			{
				if(_64BitFPU && !m_bReal32Mode)
				{
					return m_RegMan.AllocateRegisterPair( RegisterType.FPU, true );
				}
				else
				{
					return m_RegMan.AllocateRegister( RegisterType.FPU );
				}
			}
			else if( FPU && tc == TypeClass.LReal )
			{
				return m_RegMan.AllocateRegisterPair( RegisterType.FPU, true );
			}
			else if( Adapter.IsLType( tc ) )
			{
				return m_RegMan.AllocateRegisterPair( false );
			}
			return m_RegMan.AllocateRegister(  RegisterType.GeneralRegister );
		}

		public IRegister CodeConvert( IRegister RegSrc, TypeClass tcFrom, TypeClass tcTo, bool bImplicit )
		{
			// Returns the register holding the converted value. Most paths convert in place and
			// return RegSrc, but the integer-to-real path frees RegSrc and returns a new FPU
			// register, so callers must use the result.
			if( tcFrom == tcTo )
				return RegSrc;

			if( tcFrom == TypeClass.Bool && tcTo == TypeClass.Bit )
				return RegSrc;
			if( tcFrom == TypeClass.Bit && tcTo == TypeClass.Bool )
				return RegSrc;

			// Between 64-bit types the bits are reused unchanged.
			if( Adapter.IsLType( tcFrom ) && Adapter.IsLType( tcTo ) )
				return RegSrc;

			// conversion between REAL/LREAL and integer is valid, so no assertion for !FPU
			if( FPU == false )
			{
				// Without an FPU, real conversions are expected to go through the helper
				// functions; reaching this point reports an internal error.
				if( Adapter.IsReal( tcFrom ) || Adapter.IsReal( tcTo ) )
				{
					Assert( false, "No FPU" );
					return RegSrc;
				}
			}

			Assert( Adapter.IsScalar( tcFrom ) && Adapter.IsScalar( tcTo ), "Unsupported conversion type" );
			Assert( !Adapter.IsString( tcFrom ) && !Adapter.IsString( tcTo ), "Unsupported conversion type" );
			if( FPU && _32BitFPU )
			{
				Assert( Adapter.IsReal( tcFrom ) == false && Adapter.IsReal( tcTo ) == false, "Unsupported conversion type" );
			}

			// cast integer to L integer
			if( Adapter.IsLInteger( tcTo ) )
			{
				Assert( !Adapter.IsReal( tcFrom ), "Invalid conversion from (L)Real" );
				// Signed widening to 64 bits needs the sign copied into the high half, which the
				// any32_to_int64 helper does. Unsigned sources get a new high-half register set to
				// 0 and attached as PartnerReg; for example, UDINT 5 becomes low 5, high 0.
				if( Adapter.IsSigned( tcFrom ) )
				{
					Assert( false, "Conversion must be done external" );
					return RegSrc;
				}
				
				// Higher part has to be zero
				IRegister RegFrom = AllocateRegister( TypeClass.DWord );
				RegSrc.PartnerReg = RegFrom;
				CodeLoadByteConstImmediate( 0, RegFrom.Num );
				return RegSrc;
			}
		
			// cast L integer to integer types
			if( Adapter.IsLInteger( tcFrom ) )
			{
				Assert( !Adapter.IsReal( tcTo ), "Invalid conversion to (L)Real" );

				// Conversion to BOOL/BIT first ORs the high half into the low half, so a value
				// like 0x100000000 still tests as true.
				switch( tcTo )
				{
					case TypeClass.Bool:
					case TypeClass.Bit:
						// combine both halves
						CodeOperator( Operator.Binary_Or, TypeClass.DWord, RegSrc, RegSrc.PartnerReg, ref RegSrc );
						break;
				}

				// The low half is then converted as DINT or DWORD, and the high half is freed and
				// detached.
				if( Adapter.IsSigned( tcFrom ) )
				{
					CodeConvert( RegSrc, TypeClass.DInt, tcTo, bImplicit );
				}
				else
				{
					CodeConvert( RegSrc, TypeClass.DWord, tcTo, bImplicit );
				}
				FreeRegister( RegSrc.PartnerReg );
				RegSrc.PartnerReg = null;
				return RegSrc;
			}
				
			// implicit cast (a) -> result could be ignored
			if( bImplicit )
			{
				// Implicit conversions emit no code; the value stays in its current register form.
				return RegSrc;
			}
			
			// explicit cast
			switch( tcTo )
			{
				////////////////////
				// TO BOOL
				////////////////////

				case TypeClass.Bool:
				case TypeClass.Bit:
				{
					switch( tcFrom )
					{
						// Any nonzero integer becomes 1: r0 is set to 0, T is set when RegSrc is
						// unsigned-higher than r0, and movt copies T. r0 is overwritten.
						case TypeClass.Byte:
						case TypeClass.Word:
						case TypeClass.DWord:
						case TypeClass.SInt:
						case TypeClass.Int:
						case TypeClass.DInt:
						case TypeClass.USInt:
						case TypeClass.UInt:
						case TypeClass.UDInt:
						case TypeClass.Time:
						case TypeClass.Date:
						case TypeClass.DateAndTime:
						case TypeClass.TimeOfDay:
						case TypeClass.Reference:
						case TypeClass.Enum:
							// mov #0,r0
							CodeLoadByteConstImmediate( 0, R_0.Num );
							// cmp/hi r0,Rn
							AppendInstruction( MakeInstruction( 3, RegSrc.Num, R_0.Num, 6 ) );
							// movt Rn
							CodeMoveT( RegSrc );
							return RegSrc;

						default:
							Assert( false, "Unsupported conversion!" );
							break;
					}
					break;
				}
					
				////////////////////
				// TO NUMERIC
				////////////////////

				case TypeClass.Real:
				case TypeClass.LReal:
				{
					// A 64-bit FPU keeps REAL and LREAL in the same double format, so real-to-real
					// needs no code. Integers go through FPUL into a newly allocated FPU register,
					// and the source register is freed.
					if( tcTo == TypeClass.LReal )
					{
						Assert( _64BitFPU, "Unsupported conversion!" );
					}
					Assert( !Adapter.IsLInteger( tcFrom ), "Unsupported conversion!" );
					if( _64BitFPU && Adapter.IsReal( tcFrom ) )
					{
						// no instructions necessary
						return RegSrc;
					}
					IRegister RegDest = AllocateRegister( tcTo );
					CodeMoveToFPR( RegSrc, RegDest );
					FreeRegister( RegSrc );
					return RegDest;
				}

				case TypeClass.Byte:
				case TypeClass.Word:
				case TypeClass.DWord:
				case TypeClass.SInt:
				case TypeClass.Int:
				case TypeClass.DInt:
				case TypeClass.USInt:
				case TypeClass.UInt:
				case TypeClass.UDInt:
				case TypeClass.Time:
				case TypeClass.Date:
				case TypeClass.DateAndTime:
				case TypeClass.TimeOfDay:
				case TypeClass.Reference:
				case TypeClass.Enum:
				{
					switch( tcFrom )
					{
						////////////////////
						// BOOL -> INTEGER
						////////////////////

						case TypeClass.Bool:
						// BOOL to integer turns any nonzero value into 1 in place, overwriting r0.
						case TypeClass.Bit:
							// mov #0,r0
							CodeLoadByteConstImmediate( 0, R_0.Num );
							// cmp/hi r0,Rn
							AppendInstruction( MakeInstruction( 3, RegSrc.Num, R_0.Num, 6 ) );
							// movt Rn
							CodeMoveT( RegSrc );
							return RegSrc;

						////////////////////
						// INTEGER -> INTEGER
						////////////////////

						case TypeClass.Byte:
						case TypeClass.Word:
						case TypeClass.DWord:
						case TypeClass.SInt:
						case TypeClass.Int:
						case TypeClass.DInt:
						case TypeClass.USInt:
						case TypeClass.UInt:
						case TypeClass.UDInt:
						case TypeClass.Time:
						case TypeClass.Date:
						case TypeClass.DateAndTime:
						case TypeClass.TimeOfDay:
						case TypeClass.Reference:
						case TypeClass.Enum:
						{
							int iFromSize = Adapter.GetTypeSize( tcFrom );
							int iToSize = Adapter.GetTypeSize( tcTo );
							bool bFromSigned = Adapter.IsSigned( tcFrom );
							bool bToSigned = Adapter.IsSigned( tcTo );
							
							// Widening extends from the source width, sign or zero by source
							// signedness, and signed-to-unsigned then zero-extends to the target
							// width. Narrowing or equal width extends from the target width;
							// 4-byte extensions emit nothing. For example, SINT -1 to UINT gives
							// exts.b 0xFFFFFFFF, then extu.w 65535, and DINT 300 to USINT gives
							// 44.
							if( iFromSize < iToSize )
							{
								if( bFromSigned )
								{
									CodeSignExtension( RegSrc, tcFrom );
									if( bToSigned == false )
									{
										CodeZeroExtension( RegSrc, tcTo );
									}
								}
								else
								{
									CodeZeroExtension( RegSrc, tcFrom );
								}
							}
							else // iFromSize >= iToSize
							{
								if( bToSigned )
								{
									CodeSignExtension( RegSrc, tcTo );
								}
								else
								{
									CodeZeroExtension( RegSrc, tcTo );
								}
							}
							break;
						}

						default:
							Assert( false, "Unsupported conversion!" );
							break;
					}
					break;
				}
				
				default:
					Assert( false, "Unsupported conversion" );
					break;
			}
					
			return RegSrc;
		}

		/// <summary>
		/// Creates and returns a jump table. This is done if a case statement should be
		/// generated but only jump tables are allowed for the selector.
		/// </summary>
		/// <param name="tc">The <see cref="TypeClass"/>, that must be one of the possible values of the selector range.</param>
		/// <param name="lStart">The minimum value.</param>
		/// <param name="lEnd">The maximum value.</param>
		/// <returns>A jump table implementation, or null if no feasable solution is possible.</returns>
		public IRiscJumpTable CreateJumpTable( TypeClass tc, long lStart, long lEnd )
		{
			// not (from) L Types are allowed
			if( Adapter.IsLType( tc ) )
			{
				// 64-bit selectors cannot use a table; null signals that no table is possible.
				return null;
			}

			JumpTable jt = new JumpTable( tc, lStart, lEnd );
			// Tables whose code exceeds 4094 bytes are refused. This keeps CodeSize >> 1, the bsr
			// displacement CodeJumpTable uses to jump over the table, at most 2047 in its 12-bit
			// field.
			if( jt.CodeSize > 4094 )
			{
				return null;
			}
			return jt;
		}

		/// <summary>
		/// Generates a jump table for a given type-class and range of case statements.
		/// </summary>
		/// <param name="RegSwitch">Switch value; switch expression checked range start!</param>
		/// <param name="rjt">The jumptable implementation <see cref="IRiscFrontEnd.CreateJumpTable"/>.</param>
		public void CodeJumpTable( IRegister RegSwitch, IRiscJumpTable rjt )
		{
			// Emitted sequence: normalize the index to start at 0, skip to END_JT when it is out
			// of range, obtain the table address through a bsr over the table, then add the
			// table-relative offset loaded from the entry and jump.
			JumpTable jt = rjt as JumpTable;

			TypeClass tc = jt.TypeClass;

			Assert( Adapter.IsLType( tc ) == false, "64 bit data types not support for a jump table" );

			string labelEnd = m_adapter.MakeUniqueLabel( "END_JT" );

			IRegister RegHold = RegSwitch;

			// If lowerbound is not 0 so we have to calculate new index
			if( jt.Start != 0 )
			{
				// A nonzero start is subtracted as an immediate when it fits, otherwise through a
				// loaded constant.
				RegHold = AllocateRegister( tc );
				if( !CodeOperatorConst( Operator.Subtract, tc, RegSwitch, jt.Start, ref RegHold, false ) )
				{
					// load start
					CodeLoadConstant( jt.Start, tc, RegHold );
	
					// sub relative (0 .. length-1)
					CodeOperator( Operator.Subtract, tc, RegSwitch, RegHold, ref RegHold );
				}
			}
			
			// load the length-1
			IRegister RegP0 = AllocateRegister( tc );
			// Loads Length-1 as the upper bound for an unsigned Greater test, so a selector below
			// Start wraps to a large value and also skips. For example, Start 10 with selector 7
			// gives 0xFFFFFFFD.
			CodeLoadConstant( jt.Length - 1, TypeClass.DWord, RegP0 );

			// pos > len-1 ?
			CodeJump( Operator.Greater, TypeClass.DWord, RegHold, RegP0, labelEnd );

			// sts pr,r0
			AppendInstruction( (ushort) 0x002A );

			// bsr over the table
			InstructionEntry instrJT = AppendInstruction( MakeInstruction( 11, jt.CodeSize >> 1 ), jt.CodeSize + 4 );
			// r0 holds the old PR across the bsr, which leaves in PR the address of the table
			// right after the delay-slot NOP. The alignment and the 4 extra reserved bytes keep
			// branch, NOP and table together.
			instrJT.SetAlignment( true );
			AppendInstruction( SH.OC_SH_NOP );

			// add jump table
			if( bVersionGreaterEqualV33010 )
			{
				// Only this path advances m_uiCurrentOffset by the table size, so later
				// constant-table reach checks take the table into account.
				AppendInstruction( jt );
			}
			else
			{
				((IRiscCompiledCode)m_code).AppendEntry( jt );
			}
			// use labels
			jt.UseLabels( (IRiscCompiledCode)m_code );

			// sts pr,Rn (table address)
			AppendInstruction( MakeInstruction( 0, RegP0.Num, 2, 10 ) );
			// lds r0,pr
			AppendInstruction( (ushort) 0x402A );
			// Loads the 32-bit entry at table + index*4 into RegHold and adds the table base.
			// CodeLoad scales RegHold in place, and when Start is 0 RegHold is RegSwitch itself,
			// so the switch register is overwritten; r0 is overwritten too.
			CodeLoad( TypeClass.DInt, RegP0, RegHold, 0, RegHold, 4 );
			CodeOperator( Operator.Add, TypeClass.DInt, RegP0, RegHold, ref RegP0 );
			// jmp @Rn
			AppendInstruction( MakeInstruction( 4, RegP0.Num, 2, 11 ), 4 );
			AppendInstruction( SH.OC_SH_NOP );

			DefineLabel( labelEnd );

			if( RegHold != RegSwitch )
			{
				FreeRegister( RegHold );
			}

			FreeRegister( RegP0 );
		}

		/// <summary>
		/// Generate the code to Load the address.
		/// </summary>
		/// <param name="RegBase">The register containg the start address.</param>
		/// <param name="RegIndex">An index register that should be added to the base or null.</param>
		/// <param name="nOffset">An offset that should be added to the base register or the index register.</param>
		/// <param name="RegDest">The destination register where the address is stored.</param>
		/// <param name="nScale">The type multiplier.</param>
		public void CodeLoadAddress( IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale )
		{
			// No index and no offset means a plain copy. Otherwise RegIndex is scaled in place, so
			// the caller's index register changes, then added to RegBase into RegDest, with the
			// offset added last.
			if( RegIndex == null && nOffset == 0 )
			{
				CodeMove( RegBase, RegDest );
				return;
			}

			CodeShiftIndexRegister( RegIndex, nScale );	
			if( RegIndex != null )
			{
				CodeOperator( Operator.Add, TypeClass.DInt, RegBase, RegIndex, ref RegDest );
				RegBase = RegDest;
			}

			if( nOffset != 0 || RegBase != RegDest )
			{
				// Offsets within -128..127 use add #imm on RegDest. Larger ones, such as 200, go
				// through a temporary loaded with the 32-bit constant.
				if( !FitsInSigned8( (uint)nOffset ) )
				{
					IRegister RegHold = AllocateRegister( TypeClass.DInt );
					CodeLoad32BitIntegerConstant( (uint)nOffset, RegHold.Num, false, -1 );
					CodeOperator( Operator.Add, TypeClass.DInt, RegBase, RegHold, ref RegDest );
					FreeRegister( RegHold );
				}
				else
				{
					// copy base address to destination if base address is not in destination register
					CodeMove( RegBase, RegDest );

					if( nOffset != 0 )
					{
						// add byte-value
						AppendInstruction( MakeInstruction( 7,/*add #xx,Rn*/ RegDest.Num, (byte)nOffset ) );
					}
				}
			}
		}

		/// <summary>
		/// Generate the code to Increment the givin register.
		/// </summary>
		/// <param name="Reg">The register to get incremented.</param>
		/// <param name="byCount">The amount the register should be incremented.</param>
		public void CodeIncrement( IRegister Reg, byte byCount )
		{
			// Adds byCount as the signed 8-bit immediate of add #imm,Rn, so 255 decrements by one;
			// the misaligned access code walks backwards this way.
			ushort usInstruction = 0x7000;
			usInstruction += (ushort) byCount;
			ushort us8to12 = (ushort)( Reg.Num << 8 );
			usInstruction |= us8to12;
			AppendInstruction( usInstruction );
		}

		/// <summary>
		/// Skips identical registers and moves within one register file only, then repeats for the
		/// partner registers so pairs move as a whole. Source and destination must both be pairs or
		/// both be single registers.
		/// </summary>
		public void CodeMove( IRegister RegSource, IRegister RegDest )
		{
			// make no move if source and destination are the same
			if( RegDest == RegSource ) 
				return;

			if( RegSource.Type == RegisterType.FPU )
			{
				Assert( FPU, "No FPU" );
				Assert( RegDest.Type == RegisterType.FPU, "Incompatible register type" );
				// fmov FRm,FRn
				AppendInstruction( MakeInstruction( 15, RegDest.Num, RegSource.Num, 12 ) );
			}
			else
			{
				Assert( RegDest.Type == RegisterType.GeneralRegister, "Incompatible register type" );
				// mov Rm,Rn
				AppendInstruction( MakeInstruction( 6,/*mov*/    RegDest.Num, RegSource.Num,  3 ) );
			}
			if( RegSource.PartnerReg != null )
			{
				Assert( RegDest.PartnerReg != null, "Incompatible register type" );
				this.CodeMove( RegSource.PartnerReg, RegDest.PartnerReg );
			}
		}

		/// <summary>
		/// Defines a breakpoint during the code generation.
		/// </summary>
		/// <param name="expr">The current expression in the code.</param>
		public void DefineBreakpoint( IExprement expr )
		{
			// Mark the position of the next instruction as a breakpoint position
			((IRiscCompiledCode)m_code).DefineBreakpoint( expr );
		}

		public bool HasDirectAccess( TypeClass tc, Access access )
		{
			return true;
		}

		public void CodeRegisterBitAccess( IRegister RegSrc, IRegister RegDest, Access access, int nBitNr )
		{
			Assert( false, "Direct memory access possible" );
		}

		/// <summary>
		/// Converts a bit number counted from the value's least significant bit into one whose byte
		/// part (bit / 8) is the byte offset in big-endian memory, keeping the bit within its byte.
		/// 2 bytes: bit 3 becomes 11. 4 bytes: bit 3 becomes 27 and bit 26 becomes 2. 8 bytes: each
		/// half is mapped and the halves are swapped, so bit 5 becomes 61 and bit 40 becomes 16.
		/// </summary>
		private int GetMotorolaBitNr( int nTypeSize, int nBitNr )
		{
			switch( nTypeSize )
			{
				case 2:
					return nBitNr + ( nBitNr >= 8 ? -8 : 8 );
				case 4:
					int nMove;
					if( nBitNr >= 24 )			nMove = -24;
					else if( nBitNr >= 16 )		nMove = -8;
					else if( nBitNr >= 8 )		nMove =  8;
					else						nMove = 24;
					return nBitNr + nMove;
					
				case 8:
					if( nBitNr >= 32 )
						return GetMotorolaBitNr( 4, nBitNr - 32 );
					else
						return 32 + GetMotorolaBitNr( 4, nBitNr );

				case 0:
				case 1:
					return nBitNr;

				default:
					Assert( false, "Invalid type size" );
					break;					
			}
			
			return nBitNr;
		}

		public void CodeMemoryBitAccess( IRegister RegSrc, IRegister RegDest, Access access, int nBitNr )
		{
			System.Diagnostics.Debug.Assert( false, "Use of obsolete function CodeMemoryBitAccess" );
		}

		/// <summary>
		/// Compile code to access a bit within a memory location.
		/// </summary>
		/// <param name="RegSrc">Contains the address of an operation from type 'access'.</param>
		/// <param name="RegDest">Contains the address of an operation to type 'access'.</param>
		/// <param name="access">What kind of operation should be performed.</param>
		/// <param name="nBitNr">The bit number to include.</param>
		/// <param name="tc">The type of the variable used to determine the byte number.</param>
		public void CodeMemoryBitAccess( IRegister RegSrc, IRegister RegDest, Access access, int nBitNr, TypeClass tc )
		{
			// SH-2A is handled by CodeSH2AMemoryBitAccess with 32-bit instruction words.
			if( m_cpu == SH_CPU.SH_2A )
			{
				CodeSH2AMemoryBitAccess( RegSrc, RegDest, access, nBitNr, tc );
				return;
			}

			Assert( nBitNr < 64 && nBitNr >= 0, "Bit number > 64" );
			
			if( MotorolaByteOrder )
			{
				nBitNr = GetMotorolaBitNr( Adapter.GetTypeSize( tc ), nBitNr );
			}

			bool bInitialize = false;
			IRegister RegHold = null;
			ushort usCode = 0;
			// Byte offset of the bit within the variable; the bit inside that byte is nBitNr % 8.
			// For example, bit 13 is in byte 1 with mask 0x20.
			byte byBitAccess = (byte)( nBitNr / 8 );

 			if( m_bGBRAlwaysZero )
 			{
 				// r0 = pointer to variable
 				if( access == Access.Read )
 				{
					CodeMove( RegSrc, R_0 );
 				}
 				else
 				{
					CodeMove( RegDest, R_0 );
 				}
 				if( byBitAccess > 0 )
				{
					usCode = 0x7000;
					ushort us8to12 = (ushort)( R_0.Num << 8 );
					usCode = (ushort)( usCode | us8to12 | byBitAccess );
					AppendInstruction( usCode );
				}
 			}
 			else if( bVersionGreaterEqualV33010 && m_bRestoreGBR == false )
 			{
 				// GBR = pointer to variable
 				if( access == Access.Read )
 				{
					AppendInstruction( MakeInstruction( 4,/*LDC     Rm, GBR  */    RegSrc.Num, 1,  14) );
 				}
 				else
 				{
					AppendInstruction( MakeInstruction( 4,/*LDC     Rm, GBR  */    RegDest.Num, 1,  14) );
 				}
				AppendInstruction( MakeInstruction( 14,/*MOV     #imm, R0  */    R_0.Num, byBitAccess  ) );
 			}
			else
			{
 				bInitialize = true;

				// mov #0, R0
				CodeLoadByteConstImmediate( 0, R_0.Num );

				// save GBR
				RegHold = AllocateRegister( TypeClass.DInt );
				AppendInstruction( MakeInstruction( 0,/*STC    GBR, Rn*/  RegHold.Num, 1,  2) );

				// LDC R0, GBR 
				AppendInstruction( MakeInstruction( 4,/*LDC     R0,GBR*/    R_0.Num, 1,  14) );
				
				// add byte number
				if( byBitAccess > 0 )
				{
					// ADD #(byte access), R0 
					usCode = MakeInstruction( 7,/*ADD     #imm, R0*/    R_0.Num, 0,  0 );
					usCode |= byBitAccess;
					AppendInstruction( usCode );
				}

				// ADD Rm, R0
				if( access == Access.Read )
				{
					AppendInstruction( MakeInstruction( 3,/*ADD    Rm, R0*/    R_0.Num, RegSrc.Num,  12) );
				}
				else
				{
					AppendInstruction( MakeInstruction( 3,/*ADD    Rm, R0*/    R_0.Num, RegDest.Num,  12) );
				}
			}

			byte byHold = 0;

			// Read: tst.b sets T when the masked bit is 0, so movt plus xor #1 leaves 1 in RegDest
			// exactly when the bit is set.
			switch( access )
			{
				case Access.Read:

					// TST.B #imm, @(R0, GBR)
					byHold = (byte)( 1 << ( nBitNr % 8 ) );
					usCode = MakeInstruction( 12,    12,0,0 );
					usCode |= byHold;
					AppendInstruction( usCode );

					CodeMoveT( R_0 );

					// XOR #1, R0
					AppendInstruction( MakeInstruction( 12,  10, R_0.Num, 1 ) );

					// and set register
					CodeMove( R_0, RegDest );
					break;

				case Access.Set:
				case Access.Reset:
				case Access.SetReset:
					
					// Writes are conditional on the value in RegSrc: the jump skips the write when
					// it is 0 for Set and Reset. SetReset sets the bit when RegSrc is nonzero and
					// clears it otherwise.
					IRegister RegJump = AllocateRegister( TypeClass.DWord );
					string labelJump = Adapter.MakeUniqueLabel( "__SetResetLabel__" );
					CodeJump( RegSrc, labelJump, true );

					switch( access )
					{
						case Access.Set:
							
							// OR.B #imm, @(R0, GBR)
							byHold = (byte)(1 << ( nBitNr % 8 ));
							usCode = MakeInstruction( 12,    15,0,0 );
							usCode |= byHold;
	
							AppendInstruction( usCode );
							DefineLabel( labelJump );
							break;

						case Access.Reset:

							// AND.B #imm, @(R0, GBR)
							byHold = (byte)~( 1 << ( nBitNr % 8 ));
							// Clearing uses and.b with the inverted mask; bit 5 gives 0xDF.
							usCode = MakeInstruction( 12,    13,0,0 );
							usCode |= byHold;
						
							AppendInstruction( usCode );
							DefineLabel( labelJump );
							break;

						case Access.SetReset:
						
							// OR.B #imm, @(R0, GBR)
							byHold = (byte)(1 << ( nBitNr % 8 ));
							usCode = MakeInstruction( 12,    15,0,0 );
							usCode |= byHold;
	
							AppendInstruction( usCode );

							string labelJump2 = Adapter.MakeUniqueLabel( "__SRBackendLabel2__" );

							CodeJump( labelJump2 );

							DefineLabel( labelJump );

							// AND.B #imm, @(R0, GBR)
							byHold = (byte)~(1 << ( nBitNr % 8 ));
							usCode = MakeInstruction( 12,    13,0,0 );
							usCode |= byHold;
						
							AppendInstruction( usCode );
							
							DefineLabel( labelJump2 );
							break;	
					}
					// free
					FreeRegister( RegJump );
					break;
			}

			// Only the third addressing setup saved GBR, so only it restores GBR here.
			if( bInitialize )
			{
				// restore GBR
				AppendInstruction( MakeInstruction( 4,/*LDC     Rm, GBR*/    RegHold.Num, 1,  14) );
				FreeRegister( RegHold );
			}
		}

		/// <summary>
		/// Compile code to access a bit within a memory location.
		/// </summary>
		/// <param name="RegSrc">Contains the address of an operation from type 'access'.</param>
		/// <param name="RegDest">Contains the address of an operation to type 'access'.</param>
		/// <param name="access">What kind of operation should be performed.</param>
		/// <param name="nBitNr">The bit number to include.</param>
		/// <param name="tc">The type of the variable used to determine the byte number.</param>
		public void CodeSH2AMemoryBitAccess( IRegister RegSrc, IRegister RegDest, Access access, int nBitNr, TypeClass tc )
		{
			Assert( nBitNr < 64 && nBitNr >= 0, "Bit number > 64" );
			
			if( MotorolaByteOrder )
			{
				nBitNr = GetMotorolaBitNr( Adapter.GetTypeSize( tc ), nBitNr );
			}

			// Byte offset and bit within the byte. The byte offset fills the 12-bit displacement
			// field of each 32-bit instruction word.
			byte byBitAccess = (byte)( nBitNr / 8 );
			nBitNr = nBitNr % 8;

			switch( access )
			{
				case Access.Read:
				{
					uint uiInstruction;
					// The base register goes in bits 24-27 and the bit number in bits 20-22 of the
					// fixed instruction pattern. The read leaves the bit in T, which movt copies
					// into RegDest.
					uiInstruction = (uint)0x30093000;
					BitHelper.SetBits( ref uiInstruction, 24, 4, RegSrc.Num );
					BitHelper.SetBits( ref uiInstruction, 20, 3, (uint)nBitNr );
					BitHelper.SetBits( ref uiInstruction, 0, 12, byBitAccess );
					AppendInstruction( new Instruction32Entry( uiInstruction ) );

					// get the result to the wanted destination register
					CodeMoveT( RegDest );

					break;
				}

				case Access.Set:
				case Access.Reset:
				case Access.SetReset:
				{
					string labelJump = Adapter.MakeUniqueLabel( "__SetResetLabel__" );
					// Writes are gated by RegSrc as in CodeMemoryBitAccess, with RegDest as the
					// address register.
					CodeJump( RegSrc, labelJump, true );

					switch( access )
					{
						case Access.Set:
						{
							uint uiInstruction;
							uiInstruction = (uint)0x30091000;
							BitHelper.SetBits( ref uiInstruction, 24, 4, RegDest.Num );
							BitHelper.SetBits( ref uiInstruction, 20, 3, (uint)nBitNr );
							BitHelper.SetBits( ref uiInstruction, 0, 12, byBitAccess );
							AppendInstruction( new Instruction32Entry( uiInstruction ) );

							DefineLabel( labelJump );
							break;
						}

						case Access.Reset:
						{
							uint uiInstruction;
							uiInstruction = (uint)0x30090000;
							BitHelper.SetBits( ref uiInstruction, 24, 4, RegDest.Num );
							BitHelper.SetBits( ref uiInstruction, 20, 3, (uint)nBitNr );
							BitHelper.SetBits( ref uiInstruction, 0, 12, byBitAccess );
							AppendInstruction( new Instruction32Entry( uiInstruction ) );

							DefineLabel( labelJump );
							break;
						}

						case Access.SetReset:
						{
							uint uiInstruction;
							uiInstruction = (uint)0x30091000;
							BitHelper.SetBits( ref uiInstruction, 24, 4, RegDest.Num );
							BitHelper.SetBits( ref uiInstruction, 20, 3, (uint)nBitNr );
							BitHelper.SetBits( ref uiInstruction, 0, 12, byBitAccess );
							AppendInstruction( new Instruction32Entry( uiInstruction ) );

							string labelJump2 = Adapter.MakeUniqueLabel( "__SRBackendLabel2__" );
							CodeJump( labelJump2 );

							DefineLabel( labelJump );

							uiInstruction = (uint)0x30090000;
							BitHelper.SetBits( ref uiInstruction, 24, 4, RegDest.Num );
							BitHelper.SetBits( ref uiInstruction, 20, 3, (uint)nBitNr );
							BitHelper.SetBits( ref uiInstruction, 0, 12, byBitAccess );
							AppendInstruction( new Instruction32Entry( uiInstruction ) );

							DefineLabel( labelJump2 );
							break;
						}
					}
					break;
				}
			}
		}
		/// <summary>
		/// Returns the register containing the frame pointer.
		/// </summary>
		public IRegister FramePointer
		{
			get { return R_FP; }
		}

		/// <summary>
		/// Defines a label at the current position.
		/// </summary>
		public string DefineLabel( string stLabel )
		{
			// An Explicit definition of a label never can be removed!
			m_globaldatainfo.Invalidate();
			// A label can be reached from other code paths, so the R_GP cache is dropped and the
			// next global access reloads it.
			return ((IRiscCompiledCode)m_code).DefineLabel(stLabel);
		}

		/// <summary>
		/// The defined nuber of bytes a stackpointer is decremented after a call.
		/// </summary>
		public int StackDisplacement
		{
			// Equals the 8 bytes the prolog pushes for PR and the old frame pointer.
			get { return 8; }
		}

		/// <summary>
		/// The defined nuber of bytes a parameter should be incremented when used.
		/// i.e VAR_IN_OUT parameter.
		/// </summary>
		public int ParameterDisplacement
		{
			get { return 0; }
		}

		public bool MotorolaByteOrder
		{
			get	{ return m_Options.MotorolaByteOrder; }
		}

		/// <summary>
		/// Getter for the stackpointer register.
		/// </summary>
		public IRegister StackPointer
		{
			get { return R_SP; }
		}

		/// <summary>
		/// The instance pointer register.
		/// </summary>
		public IRegister InstancePointer
		{
			get { m_bInstancePointerUsed = true; return R_IP; }
		}

		/// <summary>
		/// Frees a register.
		/// </summary>
		/// <param name="Reg">The <see cref="IRegister"/> to be freed.</param>
		public void FreeRegister( IRegister Reg )
		{
			m_RegMan.FreeRegister(Reg);
		}

		/// <summary>
		/// Checks the overall reg state.
		/// </summary>
		/// <returns><b>true</b> when no regs is allocated, <b>false</b> when something nasty in the state machine happend.</returns>
		public bool CheckRegisterManager()
		{
			// check register deallocation
			if( false == m_RegMan.CheckState() )
			{
				Assert( false, "Register not freed" );
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Generates a comment in the code.
		/// </summary>
		/// <param name="stComment">The comment text.</param>
		public void AppendComment( string stComment )
		{
			((IRiscCompiledCode)m_code).AppendEntry( new StringEntry( StringEntryType.Comment, ";" + stComment ) );
		}

		/// <summary>
		/// Assert.
		/// </summary>
		/// <param name="bAssert">The boolean to assert for.</param>
		/// <param name="stError">The error message.</param>
		public void Assert( bool bAssert, string stError )
		{
			// Reports through the adapter and, when AddError returns false, writes the message
			// into the code list. It never throws, so execution continues past a failed check, and
			// many callers return explicitly afterwards.
			if( !bAssert )
			{
				if( false == Adapter.AddError( "Internal Error (SH): " + stError ) )
				{
					((IRiscCompiledCode)m_code).AppendEntry( new StringEntry( StringEntryType.Error, "Internal Error (SH): " + stError ) );
				}
			}
		}

		#endregion

		#region IRiscBackEndCall Members

		public void CodeCall( IRegister RegAddress, bool bExternal )
		{
			CodeCall( RegAddress, bExternal, false );
		}

		/// <summary>
		/// External calls save every in-use caller-saved register (r0-r7 and fr0-fr11 with Usage
		/// &gt; 0) around the jsr. Internal calls emit only the jsr and its NOP.
		/// </summary>
		public void CodeCall( IRegister RegAddress, bool bExternal, bool bGenerateExceptionInfo )
		{
			ArrayList list = new ArrayList();
			list.AddRange( m_RegMan.GetRegisterList( RegisterType.GeneralRegister ) );
			if( FPU  )
				list.AddRange( m_RegMan.GetRegisterList( RegisterType.FPU ) );

			if( bExternal )
			{
				// mov stackpointer into parameter register
				CodeMove( StackPointer, R_PARAM );

				// R_PARAM was loaded with the stack pointer before these pushes, so the callee
				// receives the stack position as it was before the saves.
				foreach( IRegister reg in list )
				{
					if( reg.Usage > 0 && IsCalleeSavedRegister( reg ) == false )
					{
						CodePush( reg, null );
					}
				}

				if( bVersionGreaterEqualV33020 )
				{
					Assert( this.IsCalleeSavedRegister( R_IP ), "Invalid instance pointer" );
				}
 				else if( m_bInstancePointerUsed && !IsCalleeSavedRegister( R_IP ) )
 				{
 					CodePush( R_IP, null );
 				}
				if( IsCalleeSavedRegister( R_GP ) == false )
				{
					CodePush( R_GP, null );
				}
				if( R_GP_RTS != null && IsCalleeSavedRegister( R_GP_RTS ) == false )
				{
					CodePush( R_GP_RTS, null );
				}
				if( IsCalleeSavedRegister( R_FP ) == false )
				{
					CodePush( R_FP, null );
				}
				if( IsCalleeSavedRegister( R_BP ) == false )
				{
					CodePush( R_BP, null );
				}
				// External code runs with the FPSCR precision bit cleared. After the call the bit
				// is set back to double, or cleared again in single-precision mode.
				if( FPU && !m_bReal32Mode )
				{
					SetPrecisionMode( false, false );
				}
				// With exception info, the old FP is pushed, STACKMARKER32 is loaded into FP and
				// pushed, and FP is left 0 during the call. The two pops afterwards first load the
				// marker and then restore the old FP.
				if( bGenerateExceptionInfo )
				{
					CodePush( R_FP, null );
					CodeLoadConstant( (long)CodegeneratorConstants.STACKMARKER32, TypeClass.DWord, R_FP );
					CodePush( R_FP, null );
					CodeLoadConstant( 0, TypeClass.DWord, R_FP );
				}
				// r0 is pushed last and popped first.
				CodePush( R_0, null );
			}

			// Another POU could follow!
			m_globaldatainfo.Invalidate();
			
			// The 4-byte reservation keeps jsr and its NOP together ahead of any constant-table
			// write-out.
			ushort usInstruction = MakeInstruction( 4,/*JSR*/    RegAddress.Num, 0, 11 );
			AppendInstruction( usInstruction, 4 );

			// nop
			AppendInstruction( SH.OC_SH_NOP );

			if( bExternal )
			{
				CodePop( R_0 );
				if( bGenerateExceptionInfo )
				{
					CodePop( R_FP );
					CodePop( R_FP );
				}
				if( FPU )
				{
					if( m_bReal32Mode == true )
					{
						SetPrecisionMode( false, false );
					}
					else
					{
						SetPrecisionMode( true, false );
					}
				}
				if( IsCalleeSavedRegister( R_BP ) == false )
				{
					CodePop( R_BP );
				}
				if( IsCalleeSavedRegister( R_FP ) == false )
				{
					CodePop( R_FP );
				}
				if( R_GP_RTS != null && IsCalleeSavedRegister( R_GP_RTS ) == false )
				{
					CodePop( R_GP_RTS );
				}
				if( IsCalleeSavedRegister( R_GP ) == false )
				{
					CodePop( R_GP );
				}
				if( bVersionGreaterEqualV33020 )
				{
					Assert( this.IsCalleeSavedRegister( R_IP ), "Invalid instance pointer" );
				}
				else if( m_bInstancePointerUsed && !IsCalleeSavedRegister( R_IP ) )
				{
					CodePop( R_IP );
				}
				// Caller-saved registers are popped in reverse list order, mirroring the pushes.
				for( int i = list.Count - 1; i >= 0; i-- )
				{
					IRegister reg = list[i] as IRegister;
					if( reg.Usage > 0 && IsCalleeSavedRegister( reg ) == false )
					{
						CodePop( reg );
					}
				}
			}
		}
		#endregion

		#region IRiscBackEndMemcopy Members

		public void CodeMemcopy( IRegister RegSrc, IRegister RegDest, uint count )
		{
			FrontEnd.CodeMemcopy( RegSrc, RegDest, count );
		}

		#endregion

		#region Low level codegenerator members

		public void CodeNop()
		{
			AppendInstruction( SH.OC_SH_NOP );// nop
		}
		public void CodeAllocateStack( int nSize )
		{
			// Sizes up to 124 (multiples of 4 within signed 8 bits) are subtracted by adding the
			// negated byte; 16 adds 0xF0. Larger sizes load the size into R_0 and subtract it,
			// overwriting r0.
			Assert( nSize % 4 == 0, "Stack not aligned" );
			
			if( !FitsInSigned8( (uint)nSize ) )
			{
				CodeLoad32BitIntegerConstant( (uint)nSize, R_0.Num, false, -1 );
				AppendInstruction( MakeInstruction( 3,/*sub*/  R_SP.Num, R_0.Num, 8 ) );
			}
			else
			{
				int nSize8 = (int) BitHelper.GetBits( (uint) nSize, 0, 8 );
				nSize8 = - nSize8;		// adding always the compliment -> (instead of subtraction)
				AppendInstruction( MakeInstruction( 7,/*add*/  R_SP.Num, (byte) nSize8 ) );
			}
		}
		public void CodeFreeStack( int nSize )
		{
			Assert( nSize % 4 == 0, "Stack not aligned" );

			// Mirrors CodeAllocateStack: small sizes add the byte directly, larger ones go through
			// R_0.
			if( !FitsInSigned8( (uint)nSize ) )
			{
				CodeLoad32BitIntegerConstant( (uint)nSize, R_0.Num, false, -1 );
				AppendInstruction( MakeInstruction( 3,/*add*/    R_SP.Num, R_0.Num, 12 ) );
			}
			else
			{
				int nSize8 = (int) BitHelper.GetBits( (uint) nSize, 0, 8 );
				AppendInstruction( MakeInstruction( 7,/*add*/  R_SP.Num, (byte) nSize8 ) );
			}
		}
		public void CodeLoad32BitIntegerConstant( uint uiConstant, uint uiRegister, bool bRelocate, int iArea )
		{
			// Three tiers: values within -128..127 that are not relocated use mov #imm; values
			// within -32768..32767 use a 16-bit pool entry; all others, and every relocated value,
			// use a 32-bit pool entry in area iArea. For example, 100, 1000 and 0x12345 take the
			// three tiers in order.
			if( FitsInSigned8( uiConstant ) && !bRelocate )
			{
				CodeLoadByteConstImmediate( (byte) uiConstant, uiRegister );
			}
			else if( FitsInSigned16( uiConstant ) && !bRelocate )
			{
				ConstantTableEntry cte = new ConstantTableEntry( SHConstantType.SHT_INTEGER16, uiConstant, false, -1, false );
				// The PC-relative displacement is left 0 here; OptimizeCode fills it in once the
				// pool position is known.
				ushort us = MakeInstruction( 9, uiRegister, 0 );
				LoadConstantInstructionEntry lcie = new LoadConstantInstructionEntry( us, cte, true );
				AppendInstruction( lcie, cte );
			}
			else
			{
				ConstantTableEntry cte = new ConstantTableEntry( SHConstantType.SHT_INTEGER32, uiConstant, bRelocate, iArea, false );
				ushort us = MakeInstruction( 13, uiRegister, 0 );
				LoadConstantInstructionEntry lcie = new LoadConstantInstructionEntry( us, cte, true );
				AppendInstruction( lcie, cte );
			}
		}

		public void CodeLoad32BitRealConstant( uint uiConstant, uint uiRegister )
		{
			// The pool instruction leaves r0 pointing at the constant, and FMOV.S @Rm,FRn (as
			// labelled in CodeLoad) reads it through r0 into the FPU register. r0 is overwritten.
			ConstantTableEntry cte = new ConstantTableEntry( SHConstantType.SHT_INTEGER32, uiConstant, false, -1, false );
			ushort us = MakeInstruction( 12, 7, 0 );
			LoadConstantInstructionEntry lcie = new LoadConstantInstructionEntry( us, cte, true );
			AppendInstruction( lcie, cte );
			AppendInstruction( MakeInstruction( 15, uiRegister, R_0.Num, 8 ) );
		}

		public void CodeLoadConstant( long l, TypeClass tc, IRegister RegDest )
		{
			Int64Union intUnion = new Int64Union();
			intUnion.m_long = l;
			CodeLoadConstant( intUnion, tc, RegDest, false, -1 );
		}

		private void CodeLoadConstant( Int64Union union, TypeClass tc, IRegister RegDest, bool bRelocate, int iArea )
		{
			// REAL without an FPU is just its bit pattern in a general register. With an FPU it is
			// loaded as single and widened to double when REAL is held as double.
			switch( tc )
			{
				case TypeClass.Real:
					if( FPU == false )
					{
						CodeLoad32BitIntegerConstant( union.m_uint0, RegDest.Num, bRelocate, iArea );
					}
					else
					{
						CodeLoad32BitRealConstant( union.m_uint0, RegDest.Num );
						if( _64BitFPU && !m_bReal32Mode )
						{
							CodeConvertSingleToDouble( RegDest, RegDest );
						}
					}
					break;
				
				// Half order differs by register file: FPU pairs take the low word (m_uint0) in
				// PartnerReg and the high word in the main register, while general pairs,
				// including 64-bit integers, take the low word in the main register.
				case TypeClass.LReal:
					if( !FPU )
					{
						CodeLoad32BitIntegerConstant( union.m_uint0, RegDest.Num, false, -1 );
						CodeLoad32BitIntegerConstant( union.m_uint1, RegDest.PartnerReg.Num, false, -1 );
						break;
					}
					CodeLoad32BitRealConstant( union.m_uint0, RegDest.PartnerReg.Num );
					CodeLoad32BitRealConstant( union.m_uint1, RegDest.Num );
					break;
				
				case TypeClass.LWord:
				case TypeClass.LInt:
				case TypeClass.ULInt:
				case TypeClass.LTime:
					CodeLoad32BitIntegerConstant( union.m_uint0, RegDest.Num, false, -1 );
					CodeLoad32BitIntegerConstant( union.m_uint1, RegDest.PartnerReg.Num, false, -1 );
					break;
				
				default:
					CodeLoad32BitIntegerConstant( union.m_uint0, RegDest.Num, bRelocate, iArea );
					break;
			}
		}

		public void CodeLoadConstant( string st, TypeClass tc, IRegister RegDest )
		{
			// STRING bytes use Encoding.Default. WSTRING uses UTF-16, big-endian when
			// MotorolaByteOrder is set and little-endian otherwise.
			StringConstantEntry sce = null;
			if( tc == TypeClass.String )
			{
				sce = new StringConstantEntry( st, Encoding.Default );
			}
			else if( MotorolaByteOrder )
			{
				sce = new StringConstantEntry( st, Encoding.BigEndianUnicode );
			}
			else
			{
				sce = new StringConstantEntry( st, Encoding.Unicode );
			}

			if( m_ConstantTable != null )
			{
				// If the pending pool would fall out of reach once the string and its surrounding
				// instructions are emitted (10 bytes, 12 when newer versions align the bsr), the
				// pool is written out first.
				uint uiSizeNeeded = 10;

				if( bVersionGreaterEqualV35400 )
				{
					uiSizeNeeded = 10 + 2;
				}

				if( false == m_ConstantTable.CheckCodeSpace( m_uiCurrentOffset, sce.CodeSize + uiSizeNeeded ) )
				{
					AppendConstantTable( true );
				}
			}

			// The string is placed inline. PR is kept in r0, bsr jumps over the string so PR
			// receives its address, sts copies that address into RegDest, and lds restores PR; r0
			// is overwritten.
			AppendInstruction( (ushort) 0x002A );									// sts pr,r0

			if( bVersionGreaterEqualV35400 )
			{
				this.AppendAlignedInstruction( MakeInstruction( 11,/*bsr*/    sce.CodeSize >> 1 ) );
			}
			else
			{
				InstructionEntry instrCS = AppendInstruction( MakeInstruction( 11,/*bsr*/    sce.CodeSize >> 1 ) );
				instrCS.SetAlignment( true );
			}
			AppendInstruction( SH.OC_SH_NOP );
			
			AppendInstruction( sce );

			AppendInstruction( MakeInstruction( 0,/*sts pr,Rn*/    RegDest.Num, 2, 10 ) );			// addr to dest
			AppendInstruction( (ushort) 0x402A );									// lds r0,pr
		}

		public bool CodeJump( Operator op, TypeClass tcOperands, IRegister Reg, long l, string stLabel )
		{
			// No compare-with-immediate jump is generated here: it emits nothing and returns
			// false, so the caller uses the register form.
			m_globaldatainfo.Invalidate();
			return false;
		}
		/// <summary>
		/// Generate a jump.
		/// </summary>
		/// <param name="op">The operator to compare for.</param>
		/// <param name="tcOperands">The <see cref="TypeClass"/> of the operands.</param>
		/// <param name="Reg1">The first operand.</param>
		/// <param name="Reg2">The seconds operand.</param>
		/// <param name="stLabel">The label to jump to.</param>
		/// <returns>true if succeded. False otherwise.</returns>
		public bool CodeJump( Operator op, TypeClass tcOperands, IRegister Reg1, IRegister Reg2, string stLabel )
		{
			m_globaldatainfo.Invalidate();
			
			// 64-bit and string comparisons return false and are left to the caller.
			if( Adapter.IsLType( tcOperands ) || Adapter.IsString( tcOperands ) )
			{
				return false;
			}

			// The compare sets T. BranchInstruction branches on T, or on its inverse when the
			// compare was reversed, and carries a 32-bit pool entry that OptimizeCode passes to
			// AdaptCodeLoadConstant.
			bool bReversed = CodeCompareRegister( op, tcOperands, Reg1, Reg2 );

			ConstantTableEntry cte = new ConstantTableEntry( SHConstantType.SHT_INTEGER32, 0, false, -1, true );
			AppendInstruction( new BranchInstruction( cte, bReversed ), cte );
			((IRiscCompiledCode)m_code).UseLabel(stLabel);
			return true;
		}
		public void CodeJump( string stLabel )
		{
			m_globaldatainfo.Invalidate();
			
			// Unconditional jump, built the same way with its own pool entry.
			ConstantTableEntry cte = new ConstantTableEntry( SHConstantType.SHT_INTEGER32, 0, false, -1, true );
			AppendInstruction( new BranchInstruction( cte ), cte );
			((IRiscCompiledCode)m_code).UseLabel(stLabel);
		}
		public void CodeJump( IRegister RegCond, string stLabel, bool bJumpIfFalse )
		{
			m_globaldatainfo.Invalidate();
			
			// With bJumpIfFalse it jumps when RegCond is zero; the loops and conditional bit
			// writes in this class rely on that.
			ConstantTableEntry cte = new ConstantTableEntry( SHConstantType.SHT_INTEGER32, 0, false, -1, true );
			AppendInstruction( new BranchInstruction( cte, RegCond, bJumpIfFalse ), cte );
			((IRiscCompiledCode)m_code).UseLabel(stLabel);
		}

		public IRegister GetGlobalDataPointer( TypeClass tc, int nAddress, int iArea, out int nOffset, out bool bMisaligned )
		{
			bMisaligned = false;
			if( bVersionGreaterEqualV33200 )
			{
				int TypeSize = Adapter.GetTypeSize( tc );
				switch( TypeSize )
				{
					case 3:
						break;
					
					case 1:
						bMisaligned = false;
						break;
			
					case 2:
						bMisaligned = !( (nAddress % 2) == 0 );
						break;

					case 4:
					case 8:
						bMisaligned = !( (nAddress % 4) == 0 );
						break;
				}
			}

			return GetGlobalDataPointer( nAddress, iArea, out nOffset );
		}

		public IRegister GetGlobalDataPointer( TypeClass tc, int nAddress, int iArea, out int nOffset )
		{
			return GetGlobalDataPointer( nAddress, iArea, out nOffset );
		}

		/////////////////
		//
		// This one uses r12
		//
		/////////////////

		public IRegister GetGlobalDataPointer( int nAddress, int iArea, out int nOffset )
		{
			// R_GP is reused when it already points into the same area and the address is within a
			// signed 16-bit distance. For example, with 0x1000 loaded, a request for 0x1400
			// returns offset 0x400 without emitting code.
			if( m_globaldatainfo.IsAreaValid(iArea))
			{
				// reuse the currently loaded global data pointer
				int iDelta = nAddress - m_globaldatainfo.CurrentLoadedAddress;
				if( FitsInSigned16( (uint)iDelta ) )
				{
					nOffset = iDelta;
					return R_GP;
				}
			}

			// Otherwise R_GP is reloaded to point exactly at nAddress: for the runtime area as the
			// unrelocated address plus R_GP_RTS, for other areas as a constant relocated in iArea.
			nOffset = 0;
			m_globaldatainfo.SetCurrent(nAddress, iArea);
			if( iArea == m_nRTSGlobalDatapointerArea )
			{
				CodeLoad32BitIntegerConstant( (uint) nAddress, R_GP.Num, false, -1 );
				CodeOperator( Operator.Add, TypeClass.DWord, R_GP_RTS, R_GP, ref R_GP );
			}
			else
			{
				CodeLoad32BitIntegerConstant( (uint) nAddress, R_GP.Num, true, iArea );
			}
			return R_GP;
		}

		public void CodeLoad( TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale )
		{
			// RegIndex is scaled in place. Offset and index are combined into R_0 for an @(R0,Rm)
			// load, so r0 is overwritten whenever either is present. Negative offsets arrive as
			// their two's complement, which the sign tests accept.
			CodeShiftIndexRegister( RegIndex, nScale );

			bool bZeroUsed = false;
			
			if( RegIndex != null || nOffset != 0 )
			{
				bZeroUsed = true;

				if( nOffset != 0 )
				{
					CodeLoad32BitIntegerConstant( (uint)nOffset, R_0.Num, false, -1 );
					
					if( RegIndex != null )
					{
						this.CodeOperator( Operator.Add, TypeClass.DInt, RegIndex, R_0, ref R_0);
					}
				}
				else	// no nOffset
				{
					CodeMove( RegIndex, R_0 );
				}
			}

			CodeLoad( tc, RegBase, bZeroUsed, RegDest );
		}

		/// <summary>
		/// Builds the address in the same way as CodeLoad and ends in an @(R0,Rn) store when R_0 is
		/// used.
		/// </summary>
		public void CodeStore( TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegSrc, int nScale )
		{
			CodeShiftIndexRegister( RegIndex, nScale );

			bool bZeroUsed = false;
			
			if( RegIndex != null || nOffset != 0 )
			{
				bZeroUsed = true;

				if( nOffset != 0 )
				{
					CodeLoad32BitIntegerConstant( (uint)nOffset, R_0.Num, false, -1 );
					
					if( RegIndex != null )
					{
						CodeOperator( Operator.Add, TypeClass.DInt, RegIndex, R_0, ref R_0 );
					}
				}
				else	// no nOffset
				{
					CodeMove( RegIndex, R_0 );
				}
			}

			CodeStore( tc, RegBase, bZeroUsed, RegSrc );
		}

		public void CodeLoadMisaligned( TypeClass tcOrig, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDestOrig, int nScale )
		{
			// Computes the full address into R_0 as offset plus scaled index plus base, then
			// assembles the value byte by byte.
			CodeShiftIndexRegister( RegIndex, nScale );

			// R0 = RegBase + RegIndex + Offset
			/////////////////////////////////////

			bool bUsedR0 = false;

			// preparation (calculate address)
			if( nOffset != 0 )
			{
				bUsedR0 = true;
				CodeLoad32BitIntegerConstant( (uint)nOffset, R_0.Num, false, -1 );
			}
			if( RegIndex != null )
			{
				// use this combination
				if( bUsedR0 )
				{
					CodeOperator( Operator.Add, TypeClass.DInt, RegIndex, R_0, ref R_0 );
				}
				else
				{
					CodeMove( RegIndex, R_0 );
				}
				bUsedR0 = true;
			}

			if( bUsedR0 )
			{
				CodeOperator( Operator.Add, TypeClass.DInt, RegBase, R_0, ref R_0 );
			}
			else
			{
				CodeMove( RegBase, R_0 );
			}

			IRegister RegDest = RegDestOrig;
			TypeClass tc = tcOrig;
			// Reals are assembled in general registers and then moved to the FPU through the
			// stack.
			if( Adapter.IsReal( tcOrig ) && FPU )
			{
				Assert( RegDest.Type == RegisterType.FPU, "Invalid register type" );
				tc = TypeClass.DWord;
				if( tcOrig == TypeClass.LReal )
				{
					tc = TypeClass.LWord;
				}
				RegDest = AllocateRegister( tc );
			}

			// load both parts of a 64 bit type
			if( Adapter.IsLType( tc ) )
			{
				// In big-endian order the partner word lies first in memory, so the halves are
				// swapped.
				IRegister RegL = RegDest;
				IRegister RegLP = RegDest.PartnerReg;

				// change the two calls if Motorola type has to be swapped
				if ( MotorolaByteOrder )
				{
					RegL = RegDest.PartnerReg;
					RegLP = RegDest;
				}

				// first the less part of the two-part long type
				CodeLoadMisaligned32( TypeClass.DWord, R_0, RegL );

				// calculate offset to get the second part
				if ( MotorolaByteOrder )
				{
					// CodeLoadMisaligned32 moves R_0 as it reads. Little-endian, it ends 3 past
					// the start, so adding 1 reaches the second word at +4. Big-endian in this
					// first branch, it starts at +3 and walks back to +0, so 4 is added.
					if( bVersionGreaterEqualV35400 || ( bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000 ) )
					{
						CodeOperatorConst( Operator.Add, TypeClass.DInt, R_0, 4L, ref R_0, false );
					}
					else
					{
						CodeIncrement( R_0, 0xFF );
					}
				}
				else
				{
					CodeIncrement( R_0, 1 );
				}

				// at last load the second part
				CodeLoadMisaligned32( TypeClass.DWord, R_0, RegLP );
			}
			else
			{
				CodeLoadMisaligned32( tc, R_0, RegDest );
			}

			// The general words are pushed and popped into the FPU registers, and the pop order
			// swaps the halves to match the FPU pair layout, where the low word sits in
			// PartnerReg. REAL on a 64-bit FPU in double mode pops one single word directly and
			// widens it, adjusting m_nCodegenStack by hand because CodePop is bypassed.
			if( Adapter.IsReal( tcOrig ) && FPU )
			{
				if( tcOrig == TypeClass.LReal )
				{
					CodePush( RegDest.PartnerReg, null );
				}
				CodePush( RegDest, null );
				if( _64BitFPU && tcOrig == TypeClass.Real && !m_bReal32Mode )
				{
					AppendInstruction( MakeInstruction( 15,/*fmov.s  @R15+, FRn*/    RegDestOrig.Num, R_SP.Num,  9 ) );
					m_nCodegenStack -= 4;
					CodeConvertSingleToDouble( RegDestOrig, RegDestOrig );
				}
				else
				{
					CodePop( RegDestOrig );
				}
				FreeRegister( RegDest );
			}
		}

		public void CodeStoreMisaligned( TypeClass tcOrig,  IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegSrcOrig, int nScale )
		{
			CodeShiftIndexRegister( RegIndex, nScale );

			// R0 = RegBase + RegIndex + Offset
			/////////////////////////////////////

			bool bUsedR0 = false;

			// preparation (calculate address)
			if( nOffset != 0 )
			{
				bUsedR0 = true;
				CodeLoad32BitIntegerConstant( (uint)nOffset, R_0.Num, false, -1 );
			}
			if( RegIndex != null )
			{
				// use this combination
				if( bUsedR0 )
				{
					CodeOperator( Operator.Add, TypeClass.DInt, RegIndex, R_0, ref R_0 );
				}
				else
				{
					CodeMove( RegIndex, R_0 );
				}
				bUsedR0 = true;
			}

			if( bUsedR0 )
			{
				CodeOperator( Operator.Add, TypeClass.DInt, RegBase, R_0, ref R_0 );
			}
			else
			{
				CodeMove( RegBase, R_0 );
			}

			IRegister RegSrc = RegSrcOrig;
			TypeClass tc = tcOrig;
			if( Adapter.IsReal( tcOrig ) && FPU )
			{
				Assert( RegSrc.Type == RegisterType.FPU, "Invalid register type" );
				tc = TypeClass.DWord;
				if( tcOrig == TypeClass.LReal )
				{
					tc = TypeClass.LWord;
				}
				IRegister RegHold = null;
				bool bConvert = _64BitFPU && tcOrig == TypeClass.Real;
				if( bVersionGreaterEqualV35370 )
				{
					bConvert = bConvert && !m_bReal32Mode;
				}
				if( bConvert )
				{
					RegHold = AllocateRegister( TypeClass.Real );
					FreeRegister( RegHold.PartnerReg );
					RegHold.PartnerReg = null;
					CodeConvertDoubleToSingle( RegSrc, RegHold );

					// use float as source
					RegSrcOrig = RegHold;
				}

				RegSrc = AllocateRegister( tc );
				CodePush( RegSrcOrig, null );
				CodePop( RegSrc );
				// CodePop on a general pair pops only the main register, so the partner is popped
				// explicitly.
				if( tcOrig == TypeClass.LReal )
				{
					CodePop( RegSrc.PartnerReg );
				}
				if( RegHold != null )
				{
					FreeRegister( RegHold );
				}
			}

			// store both parts of a 64 bit type
			if( Adapter.IsLType( tc ) )
			{
				IRegister RegL = RegSrc;
				IRegister RegLP = RegSrc.PartnerReg;

				// change the two calls if Motorola type has to be swapped
				if ( MotorolaByteOrder )
				{
					RegL = RegSrc.PartnerReg;
					RegLP = RegSrc;
				}

				// first the less part of the two-part long type
				CodeStoreMisaligned32( TypeClass.DWord, R_0, RegL );

				// calculate offset to get the second part
				if ( MotorolaByteOrder )
				{
					// R_0 steps through the words as in CodeLoadMisaligned.
					if( bVersionGreaterEqualV35400 || ( bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000 ) )
					{
						CodeOperatorConst( Operator.Add, TypeClass.DInt, R_0, 4L, ref R_0, false );
					}
					else
					{
						CodeIncrement( R_0, 0xFF );
					}
				}
				else
				{
					CodeIncrement( R_0, 1 );
				}

				// at last store the second part
				CodeStoreMisaligned32( TypeClass.DWord, R_0, RegLP );
			}
			else
			{
				CodeStoreMisaligned32( tc, R_0, RegSrc );
			}

			if( Adapter.IsReal( tcOrig ) && FPU )
			{
				FreeRegister( RegSrc );
			}
		}

		#endregion

		#region other methods

		/// <summary>
		/// Packs four nibbles from most to least significant, each masked to 4 bits; (6, 2, 3, 3)
		/// gives 0x6233.
		/// </summary>
		public ushort MakeInstruction( uint w0to4, uint w4to8, uint w8to12, uint w12to16 )
		{
			w0to4	= (ushort)( ( w0to4 << 12)	& 0xf000 );
			w4to8	= (ushort)( ( w4to8 << 8 )	& 0x0f00 );
			w8to12	= (ushort)( ( w8to12 << 4 )	& 0x00f0 );
			w12to16	= (ushort)( ( w12to16 & 0xf ) );
			return  (ushort)( w0to4 | w4to8 | w8to12 | w12to16 );
		}
		/// <summary>
		/// Opcode and register nibbles, with an 8-bit immediate in the low byte.
		/// </summary>
		public ushort MakeInstruction( uint w0to4, uint w4to8, byte byImmediate )
		{
			w0to4	= (ushort)( ( w0to4 << 12)	& 0xf000 );
			w4to8	= (ushort)( ( w4to8 << 8 )	& 0x0f00 );
			return  (ushort)( w0to4 | w4to8 | byImmediate );
		}
		/// <summary>
		/// Opcode nibble plus a 12-bit field; larger values keep only their low 12 bits.
		/// </summary>
		public ushort MakeInstruction( uint uiOpCode, uint uiImmediate )
		{
			uint uiOpCodeBits = (ushort)( ( uiOpCode << 12 ) & 0xf000 );
			uint uiImmediateBits = uiImmediate & 0xFFF;
			return  (ushort)( uiOpCodeBits | uiImmediateBits );
		}

		/// <summary>
		/// Mid-code write-outs pass true so a branch skips the table; only the table after the
		/// epilog's return passes false.
		/// </summary>
		private void AppendConstantTable(bool bWithBranch)
		{
			m_ConstantTable.NeedsBranch = bWithBranch;
			((IRiscCompiledCode)m_code).AppendEntry( m_ConstantTable );
			m_uiCurrentOffset += m_ConstantTable.CodeSize;
			m_ConstantTable = null;
		}
		/// <summary>
		/// Pool-using entries reserve their constant in the pending table. When Add reports it out
		/// of reach, the table is written out and a new one started at the current offset. Add
		/// takes cte by reference, so the entry attached to the instruction is the one Add leaves
		/// there.
		/// </summary>
		private void AppendInstruction( ISHCompiledCodeEntry cce, ConstantTableEntry cte )
		{
			if( m_ConstantTable == null )
			{
				m_ConstantTable = new ConstantTable( m_uiCurrentOffset );
			}
			if( !m_ConstantTable.Add( ref cte, m_uiCurrentOffset, cce.CodeSize ) )
			{
				AppendConstantTable(true);
				m_ConstantTable = new ConstantTable( m_uiCurrentOffset );
				m_ConstantTable.Add( ref cte, m_uiCurrentOffset, cce.CodeSize );
				cce.SetConstantTableEntry( cte );
			}
			else
			{
				cce.SetConstantTableEntry( cte );
			}
			((IRiscCompiledCode)m_code).AppendEntry( cce );
			m_uiCurrentOffset += cce.CodeSize;
		}
		private InstructionEntry AppendInstruction( ushort usInstruction )
		{
			InstructionEntry instrEntr = new InstructionEntry( usInstruction, true );
			// Before each plain instruction the pending table is written out if even these 2 bytes
			// would put it out of reach.
			if ( m_ConstantTable != null && false == m_ConstantTable.CheckCodeSpace( m_uiCurrentOffset, 2 ) )
			{
				AppendConstantTable(true);
			}
			((IRiscCompiledCode)m_code).AppendEntry( instrEntr );
			m_uiCurrentOffset += instrEntr.CodeSize;
			return instrEntr;
		}

		private void AppendInstruction( Instruction32Entry instruction32 )
		{
			if( m_ConstantTable != null && !m_ConstantTable.CheckCodeSpace( m_uiCurrentOffset, 4 ) )
			{
				AppendConstantTable(true);
			}
			((IRiscCompiledCode)m_code).AppendEntry( instruction32 );
			m_uiCurrentOffset += instruction32.CodeSize;
		}

		/// <summary>
		/// uiSizeNeeded reserves room for a whole sequence, such as a branch and its follower, so a
		/// table write-out happens before the sequence rather than inside it.
		/// </summary>
		private InstructionEntry AppendInstruction( ushort usInstruction, uint uiSizeNeeded )
		{
			if ( m_ConstantTable != null && false == m_ConstantTable.CheckCodeSpace( m_uiCurrentOffset, uiSizeNeeded ) )
			{
				AppendConstantTable(true);
			}
			return AppendInstruction( usInstruction );
		}

		private InstructionEntry AppendAlignedInstruction( ushort usInstruction )
		{
			// Reserves 4 bytes rather than 2 for the aligned instruction before checking reach.
			if ( m_ConstantTable != null && false == m_ConstantTable.CheckCodeSpace( m_uiCurrentOffset, 4 ) )
			{
				AppendConstantTable(true);
			}
			InstructionEntry instrEntr = new InstructionEntry( usInstruction, true );
			instrEntr.SetAlignment( true );
			((IRiscCompiledCode)m_code).AppendEntry( instrEntr );
			m_uiCurrentOffset += instrEntr.CodeSize;
			return instrEntr;
		}

		/// <summary>
		/// No reach check here; callers check for the string's size plus the surrounding code
		/// beforehand.
		/// </summary>
		private void AppendInstruction( StringConstantEntry sce )
		{
			((IRiscCompiledCode)m_code).AppendEntry( sce );
			m_uiCurrentOffset += sce.CodeSize;
		}
		private void AppendInstruction( JumpTable jt )
		{
			if( m_ConstantTable != null )
			{
				// A jump table must fit before the pending pool's limit. CodeJumpTable's bsr
				// reservation has already written out any table that would not.
				Assert( m_ConstantTable.CheckCodeSpace( m_uiCurrentOffset, jt.CodeSize ), "Constant table needed" );
			}
			((IRiscCompiledCode)m_code).AppendEntry( jt );
			m_uiCurrentOffset += jt.CodeSize;
		}
		/// <summary>
		/// True for values whose upper 17 bits are all 0 or all 1, i.e. -32768..32767 as a 32-bit
		/// pattern: 0x7FFF fits, 0x8000 does not, 0xFFFF8000 does.
		/// </summary>
		private bool FitsInSigned16( uint uiValue )
		{
			uint uiHold = uiValue & 0xFFFF8000;
			if( uiHold == 0xFFFF8000 || uiHold == 0 ) return true;
			return false;
		}
		/// <summary>
		/// Same test for -128..127: 0x7F fits, 0x80 does not, 0xFFFFFF80 (-128) does.
		/// </summary>
		private bool FitsInSigned8( uint uiValue )
		{
			uint uiHold = uiValue & 0xFFFFFF80;
			if( uiHold == 0xFFFFFF80 || uiHold == 0 ) return true;
			return false;
		}
		/// <summary>
		/// 64-bit variant for constants held in Int64Union.
		/// </summary>
		private bool FitsInSigned8( ulong ulValue )
		{
			ulong ulHold = ulValue & 0xFFFFFFFFFFFFFF80;
			if( ulHold == 0xFFFFFFFFFFFFFF80 || ulHold == 0 ) return true;
			return false;
		}
		/// <summary>
		/// Calling convention as coded: r0-r7 and fr0-fr11 are saved by the caller, r8-r15 and
		/// fr12-fr15 by the callee.
		/// </summary>
		private bool IsCalleeSavedRegister( IRegister Reg )
		{
			if( Reg.Type == RegisterType.GeneralRegister )
			{
				switch( Reg.Num )
				{
					case 0:
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
					case 7:
						return false;
					default:
						return true;
				}
			}
			else
			{
				switch( Reg.Num )
				{
					case 12:
					case 13:
					case 14:
					case 15:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// mov #imm sign-extends its byte, so 0xFF loads -1; callers use it for values in
		/// -128..127.
		/// </summary>
		private void CodeLoadByteConstImmediate( byte b, uint uiRegister )
		{
			AppendInstruction( MakeInstruction( 14,/*MOV   #I,Rn*/    uiRegister, b ) );
		}

		private void CodeAddImmediate( byte b, IRegister RegDest )
		{
			AppendInstruction( MakeInstruction( 7,/*ADD   #I,Rn*/    RegDest.Num, b ) );
		}

		/// <summary>
		/// Both conversion helpers pass the value through FPUL, which they overwrite.
		/// </summary>
		private void CodeConvertSingleToDouble( IRegister RegSource, IRegister RegDest )
		{
			Assert( FPU && _64BitFPU, "64 Bit FPU expected" );
			AppendInstruction( MakeInstruction( 15,/*FLDS   FRm, FPUL*/    RegSource.Num, 1,  13 ) );
			AppendInstruction( MakeInstruction( 15,/*FCNVSD FPUL, DRn*/    RegDest.Num, 10,  13 ) );
		}

		private void CodeConvertDoubleToSingle( IRegister RegSource, IRegister RegDest )
		{
			Assert( FPU, "No FPU" );
			AppendInstruction( MakeInstruction( 15,/*FCNVDS  DRm, FPUL*/    RegSource.Num, 11,  13 ) );
			AppendInstruction( MakeInstruction( 15,/*FSTS   FPUL, FRn*/    RegDest.Num, 0,  13 ) );
		}

		/// <summary>
		/// FPU pairs push the main register first, then the partner. General registers push one
		/// word regardless of PartnerReg. With a MultipleInstructionEntry the codes go into it
		/// instead of the stream, but the stack depth is counted either way.
		/// </summary>
		private void CodePush( IRegister RegSrc, MultipleInstructionEntry mie )
		{
			// push [Rn] onto stack
			ushort usCode = 0;
			if( RegSrc.Type == RegisterType.FPU )
			{
				Assert( FPU, "No FPU" );
				usCode = MakeInstruction( 15,/*FMOV.S FRm,@-R15*/    R_SP.Num, RegSrc.Num, 11 );
				if( mie == null )
				{
					AppendInstruction( usCode );
				}
				else
				{
					mie.Add( usCode );
				}
				this.m_nCodegenStack += 4;

				if( RegSrc.PartnerReg != null )
				{
					usCode = MakeInstruction( 15,/*FMOV.S   FRm,@-R15*/    R_SP.Num, RegSrc.PartnerReg.Num, 11 );
					if( mie == null )
					{
						AppendInstruction( usCode );
					}
					else
					{
						mie.Add( usCode );
					}
					this.m_nCodegenStack += 4;
				}
			}
			else
			{
				usCode = MakeInstruction( 2,/*mov.l Rm,@-R15*/    R_SP.Num, RegSrc.Num, 6 );
				if( mie == null )
				{
					AppendInstruction( usCode );
				}
				else
				{
					mie.Add( usCode );
				}
				this.m_nCodegenStack += 4;
			}
			if( m_nCodegenStack > m_nMaxCodegenStack )
			{
				m_nMaxCodegenStack = m_nCodegenStack;
			}
		}

		/// <summary>
		/// FPU pairs pop the partner first, undoing CodePush's order. General pops take one word
		/// and ignore any partner.
		/// </summary>
		private void CodePop( IRegister RegDest )
		{
			// pop Rn off stack
			if( RegDest.Type == RegisterType.FPU )
			{
				Assert( FPU, "No FPU" );
				if( RegDest.PartnerReg != null )
				{
					AppendInstruction( MakeInstruction( 15,/*FMOV.S @R15+,FRn*/    RegDest.PartnerReg.Num, R_SP.Num,  9 ) );
					this.m_nCodegenStack -= 4;
				}
				AppendInstruction( MakeInstruction( 15,/*FMOV.S @R15+,FRn*/    RegDest.Num, R_SP.Num,  9 ) );
				this.m_nCodegenStack -= 4;
			}
			else
			{
				AppendInstruction( MakeInstruction( 6,/*mov.l @R15+,Rn*/    RegDest.Num, R_SP.Num,  6 ) );
				this.m_nCodegenStack -= 4;
			}
		}

		/// <summary>
		/// Sign-extends 1- and 2-byte types in place. 4-byte types need nothing, and other sizes
		/// report an internal error.
		/// </summary>
		private void CodeSignExtension( IRegister Reg, TypeClass tc )
		{
			// sign extension
			int iSize = Adapter.GetTypeSize( tc ) * 8;
			ushort usCode = 0;
			switch( iSize )
			{
				case 8:  usCode = MakeInstruction( 6,/*exts.b Rm,Rn*/    Reg.Num, Reg.Num, 14 ); break;
				case 16: usCode = MakeInstruction( 6,/*exts.w Rm,Rn*/    Reg.Num, Reg.Num, 15 ); break;
				case 32: return;
				default:
					Assert( false, "Invalid type" );
					break;
			}
			AppendInstruction( usCode );
		}

		/// <summary>
		/// Zero-extends 1- and 2-byte types in place; 4-byte types need nothing.
		/// </summary>
		private void CodeZeroExtension( IRegister Reg, TypeClass tc )
		{
			// zero extension
			int iSize = Adapter.GetTypeSize( tc ) * 8;
			ushort usCode = 0;
			switch( iSize )
			{
				case 8:  usCode = MakeInstruction( 6,/*extu.b Rm,Rn*/    Reg.Num, Reg.Num, 12 ); break;
				case 16: usCode = MakeInstruction( 6,/*extu.w Rm,Rn*/   Reg.Num, Reg.Num, 13 ); break;
				case 32: return;
				default:
					Assert( false, "Invalid Type" );
					break;
			}
			AppendInstruction( usCode );
		}

		/// <summary>
		/// Repeats an 8- or 16-bit value across the 32-bit register so rotations see a periodic
		/// pattern: byte 0xA5 becomes 0xA5A5 and, through the recursive WORD step, 0xA5A5A5A5.
		/// </summary>
		private void CodeMaskRegister( IRegister Reg, TypeClass tc )
		{
			int iSize = Adapter.GetTypeSize( tc ) * 8;
			if( iSize == 32 )
			{
				return;
			}
			
			Assert( iSize == 8 || iSize == 16, "Unexpected type" );

			CodeZeroExtension( Reg, tc );

			IRegister RegMask = AllocateRegister( TypeClass.DInt );
			CodeMove( Reg, RegMask );
			if( iSize == 8 )
			{
				AppendInstruction( MakeInstruction( 4,/*shll8 RegMask*/   RegMask.Num, 1, 8 ) );
			}
			else
			{
				AppendInstruction( MakeInstruction( 4,/*shll16 RegMask*/   RegMask.Num, 2, 8 ) );
			}
			CodeOperator( Operator.Binary_Or, TypeClass.DWord, Reg, RegMask, ref Reg );
			FreeRegister( RegMask );

			// recursive
			if( iSize == 8 )
			{
				CodeMaskRegister( Reg, TypeClass.Word );
			}
		}

		/// <summary>
		/// Shifts by whole bytes (0-3) using the 16- and 8-bit shifts; 3 bytes left is shll16
		/// followed by shll8.
		/// </summary>
		private void CodeShiftImmediate( IRegister Reg, int nByteCount, bool bLeft )
		{
			Assert( nByteCount >= 0 && nByteCount < 4, "Invalid constant shift" );

			if( nByteCount == 0 )
				return;

			if( nByteCount >= 2 )
			{
				// use 16 bit shift commands
				if( bLeft )
				{
					AppendInstruction( MakeInstruction( 4,/*shll16*/    Reg.Num, 2, 8 ) );
				}
				else
				{
					AppendInstruction( MakeInstruction( 4,/*shlr16*/    Reg.Num, 2, 9 ) );
				}
				nByteCount -= 2;
			}

			if( nByteCount > 0 )
			{
				// use 8 bit shift command
				if( bLeft )
				{
					AppendInstruction( MakeInstruction( 4,/*shll8*/    Reg.Num, 1, 8 ) );
				}
				else
				{
					AppendInstruction( MakeInstruction( 4,/*shlr8*/    Reg.Num, 1, 9 ) );
				}
				nByteCount--;
			}

			Assert( nByteCount == 0, "Invalid constant shift" );
		}

		/// <summary>
		/// Shift loop: Regm counts down to 0 while Regn shifts one bit per pass, so the count
		/// register is used up. Signed types shift arithmetically. Left shifts are extended again
		/// afterwards, unsigned ones only below version 3.4.0.10.
		/// </summary>
		private void CodeSH2OP( Operator op, IRegister Regn, IRegister Regm, TypeClass tc )
		{
			switch( op )
			{
				case Operator.Shiftl:
				case Operator.Shiftr:
				{
					bool bSigned = Adapter.IsSigned( tc );
					string labelStart = Adapter.MakeUniqueLabel( "__ShiftBackendLabel__" );
					string labelEnd = Adapter.MakeUniqueLabel( "__ShiftBackendLabel__" );
					DefineLabel( labelStart );
					CodeJump( Regm, labelEnd, true );
					bool bLeft = op == Operator.Shiftl;
					ushort usCode = 0;
					if( bSigned )
					{
						if( bLeft )
						{
							// shal Rn
							usCode = 0x4020;
						}
						else
						{
							// shar Rn
							usCode = 0x4021;
						}
					}
					else
					{
						if( bLeft )
						{
							// shll Rn
							usCode = 0x4000;
						}
						else
						{
							// shlr Rn
							usCode = 0x4001;
						}
					}
					ushort usHold = (ushort)( Regn.Num << 8 );
					usCode |= usHold;
					AppendInstruction( usCode );
					usCode = 0x7000 + 0xff;	// add #-1,Rm
					usHold = (ushort)( Regm.Num << 8 );
					usCode |= usHold;
					AppendInstruction( usCode );
					CodeJump( labelStart );
					DefineLabel( labelEnd );

					if( bLeft )
					{
						if( bSigned )
						{
							CodeSignExtension( Regn, tc );
						}
						else
						{
							if( !bVersionGreaterEqualV34010 )
							{
								CodeZeroExtension( Regn, tc );
							}
						}
					}

					break;
				}

				default:
					Assert( false, "Unknown operator" );
					break;
			}
		}

		/// <summary>
		/// FTRC truncates into FPUL, and sts copies the result into the general register.
		/// </summary>
		private void CodeMoveToGPR( IRegister RegSource, IRegister RegDest )
		{
			Assert( FPU, "No FPU" );
			AppendInstruction( MakeInstruction( 15,/*FTRC FRm, FPUL*/    RegSource.Num, 3,  13  ) );
			AppendInstruction( MakeInstruction( 0,/*sts FPUL,Rn*/   RegDest.Num,  5,   10 ) );
		}

		private void CodeMoveT( IRegister Reg )
		{
			// movt Rn
			AppendInstruction( MakeInstruction( 0x0,/*movt Rn*/    Reg.Num, 2, 9 ) );
		}

		/// <summary>
		/// Sets T when Reg &gt;= 0 (cmp/pz), zero included.
		/// </summary>
		private void CodeCmpGt0( IRegister Reg )
		{
			// cmp/pz Rn
			AppendInstruction( MakeInstruction( 4,/*cmp/pz Rn*/    Reg.Num, 1, 5 ) );
		}

		/// <summary>
		/// Integer to float: lds into FPUL, then FLOAT into RegDest.
		/// </summary>
		private void CodeMoveToFPR( IRegister RegSource, IRegister RegDest )
		{
			Assert( FPU, "No FPU" );
			AppendInstruction( MakeInstruction( 4,/*lds     Rm,FPUL*/    RegSource.Num, 5, 10 ) );
			AppendInstruction( MakeInstruction( 15,/*FLOAT    FPUL,FRn*/    RegDest.Num, 2, 13 ) );
		}

		/// <summary>
		/// Scales the index register in place by a power of two: 2 is one shll, 4 is shll2, 8 is
		/// shll2 then shll; 0 and 1 leave it unchanged.
		/// </summary>
		private void CodeShiftIndexRegister( IRegister reg, int nScale )
		{
			if( nScale > 1 )
			{
				Assert( reg != null, "No index register" );

				int nType = 0;
				switch( nScale )
				{
					case 2:
						nType = 1; break;
					case 4:
						nType = 2; break;
					case 8:
						nType = 3; break;
					default:
						Assert( false, "Unknown scale" );
						break;
				}

				if( nType >= 2 )
				{
					AppendInstruction( MakeInstruction( 4,/*SHLL2  Rn*/     reg.Num, 0, 8 ) );
				}
				if( nType % 2 != 0 )
				{
					AppendInstruction( MakeInstruction( 4,/*SHLL  Rn*/      reg.Num, 0, 0 ) );
				}
			}
		}

		/// <summary>
		/// Skips under the same conditions as SetPrecisionMode, so a pop happens only where the
		/// prolog pushed FPSCR; the saved word is reloaded through r0.
		/// </summary>
		private void PopPrecisionMode()
		{
			if( !FPU )
			{
				return;
			}

			if( _32BitFPU || ( m_bSetPrecisionMode == false ) )
			{
				return;
			}

			CodePop( R_0 );
			AppendInstruction( MakeInstruction( 4,/*LDS   Rm, FPSCR*/    R_0.Num, 6, 10 ) );
		}

		/// <summary>
		/// FPSCR is read into r0, optionally pushed for PopPrecisionMode, its bit 19 (PR, per the
		/// comments below) set or cleared, and written back; r0 is overwritten. For double
		/// precision, 0x00040001 becomes 0x000C0001.
		/// </summary>
		private void SetPrecisionMode( bool bDoublePrecision, bool bPushPrecisionMode )
		{
			if( !FPU )
			{
				return;
			}

			if( _32BitFPU || ( m_bSetPrecisionMode == false ) )
			{
				return;
			}

			IRegister Reg1 = AllocateRegister( TypeClass.DWord );

			// STS FPSCR,R0
			AppendInstruction( MakeInstruction( 0,/*STS   FPSCR, Rn*/    R_0.Num, 6, 10 ) );
			if( bPushPrecisionMode )
			{
				CodePush( R_0, null );
			}


			if( bDoublePrecision )
			{
				// mov #(1<<19),Ra   // PR
				CodeLoad32BitIntegerConstant( 1<<19, Reg1.Num, false, -1 );

				// OR Ra,Rb          FPSCR.PR=1 (Double Precision)
				CodeOperator( Operator.Binary_Or, TypeClass.DWord, R_0, Reg1, ref R_0 );
			}
			else
			{
				// mov #(~(1<<19)), Ra   // PR
				CodeLoad32BitIntegerConstant( unchecked((uint)(~(1<<19))), Reg1.Num, false, -1 );

				// AND Ra, Rb
				CodeOperator( Operator.Binary_And, TypeClass.DWord, R_0, Reg1, ref R_0 );
			}

			// LDS R0,FPSCR
			AppendInstruction( MakeInstruction( 4,/*LDS  Rm,FPSCR*/    R_0.Num, 6, 10 ) );

			FreeRegister( Reg1 );
		}

		/// <summary>
		/// Without an FPU, reals load as integers of the same size. Byte and word loads of unsigned
		/// types are followed by a zero extension; signed types keep the sign extension the load
		/// itself performs.
		/// </summary>
		private void CodeLoad( TypeClass tc, IRegister RegBase, bool bUseR0, IRegister RegDest )
		{
			if( !FPU )
			{
				if( tc == TypeClass.Real )
					tc = TypeClass.DWord;
				if( tc == TypeClass.LReal )
					tc = TypeClass.LWord;
			}

			bool bUnsigned = Adapter.IsSigned( tc ) == false;
			int iTypeSize = Adapter.GetTypeSize( tc );
			switch( iTypeSize )
			{
				case 0: // unknown
				case 1: // byte
				{
					if( bUseR0 )
					{
						AppendInstruction( MakeInstruction( 0,/*mov.b @(R0,Rm),Rn*/    RegDest.Num, RegBase.Num, 12 ) );
					}
					else
					{
						AppendInstruction( MakeInstruction( 6,/*mov.b @Rm,Rn*/    RegDest.Num, RegBase.Num,  0 ) );
					}
					if( bUnsigned )
					{
						AppendInstruction( MakeInstruction( 6,/*extu.b Rn,Rn*/    RegDest.Num, RegDest.Num, 12 ) );
					}
					break;
				}
					
				case 2: // word
				{
					if( bUseR0 )
					{
						AppendInstruction( MakeInstruction( 0,/*mov.w @(R0,Rm),Rn*/    RegDest.Num, RegBase.Num, 13 ) );
					}
					else
					{
						AppendInstruction( MakeInstruction( 6,/*mov.w @Rm,Rn*/    RegDest.Num, RegBase.Num,  1 ) );
					}
					if( bUnsigned )
					{
						AppendInstruction( MakeInstruction( 6,/*extu.w Rn,Rn*/    RegDest.Num, RegDest.Num, 13 ) );
					}
					break;
				}

				case 4: // double word
				{
					// A 4-byte real is loaded as single and widened in place when REAL is held as
					// double.
					if( Adapter.IsReal( tc ) )
					{
						Assert( RegDest.Type == RegisterType.FPU, "FPU register expected" );
						if( bUseR0 )
						{
							AppendInstruction( MakeInstruction( 15,/*FMOV.S @(R0,Rm),FRn*/    RegDest.Num, RegBase.Num,  6 ) );
						}
						else
						{
							AppendInstruction( MakeInstruction( 15,/*FMOV.S @Rm,FRn*/    RegDest.Num, RegBase.Num,  8 ) );
						}
						if( (_64BitFPU == true) && (m_bReal32Mode == false) )
						{
							CodeConvertSingleToDouble( RegDest, RegDest );
						}
						return;
					}

					if( bUseR0 )
					{
						AppendInstruction( MakeInstruction( 0,/*mov.l @(R0,Rm),Rn*/    RegDest.Num, RegBase.Num, 14 ) );
						return;
					}
					
					AppendInstruction( MakeInstruction( 6,/*mov.l @Rm,Rn*/    RegDest.Num, RegBase.Num,  2 ) );
					return;
				}

				case 8: // quad word
				{
					// An 8-byte real takes two single loads 4 bytes apart. Little-endian puts the
					// first word in PartnerReg, big-endian in the main register. Both forms leave
					// R_0 changed: advanced by 4 or set to 4.
					if( Adapter.IsReal( tc ) )
					{
						uint dest = RegDest.PartnerReg.Num;
						uint dest2 = RegDest.Num;
						if( MotorolaByteOrder )
						{
							dest = RegDest.Num;
							dest2 = RegDest.PartnerReg.Num;
						}

						if( bUseR0 )
						{
							AppendInstruction( MakeInstruction( 15,/*FMOV.S @(R0,Rm),FRn*/    dest, RegBase.Num,   6 ) );
							CodeAddImmediate( (byte)4, R_0 );
							AppendInstruction( MakeInstruction( 15,/*FMOV.S @(R0,Rm),FRn*/    dest2, RegBase.Num,  6 ) );
						}
						else
						{
							AppendInstruction( MakeInstruction( 15,/*FMOV.S @Rm,FRn*/    dest, RegBase.Num,  8 ) );
							CodeLoadByteConstImmediate( (byte)4, R_0.Num );
							AppendInstruction( MakeInstruction( 15,/*FMOV.S @(R0,Rm),FRn*/    dest2, RegBase.Num,  6 ) );
						}
						
						return;
					}
					
					// 64-bit integers put the first word in the main register in little-endian
					// order and in the partner in big-endian order. The @(R0,Rm) form advances R_0
					// by 4.
					uint reg = RegDest.Num;
					uint reg2 = RegDest.PartnerReg.Num;
					
					if( MotorolaByteOrder )
					{
						reg = RegDest.PartnerReg.Num;
						reg2 = RegDest.Num;
					}

					if( bUseR0 )
					{
						AppendInstruction( MakeInstruction( 0,/*mov.l @(R0,Rm),Rn*/    reg, RegBase.Num, 14 ) );
						CodeAddImmediate( (byte)4, R_0 );
						AppendInstruction( MakeInstruction( 0,/*mov.l @(R0,Rm),Rn*/    reg2, RegBase.Num, 14 ) );
					}
					else
					{
						AppendInstruction( MakeInstruction( 6,/*mov.l @Rm,Rn*/    reg, RegBase.Num,  2 ) );
						AppendInstruction( MakeInstruction( 5,/*mov.l @(4,Rm),Rn*/    reg2, RegBase.Num, 1 ) );
					}
					break;
				}

				default:
					Assert( false, "Unknown type size" );
					break;
			}
		}

		/// <summary>
		/// Mirrors the private CodeLoad; a REAL held as double is narrowed into a temporary before
		/// the single store.
		/// </summary>
		private void CodeStore( TypeClass tc, IRegister RegBase, bool bUseR0, IRegister RegSrc )
		{
			if( !FPU )
			{
				if( tc == TypeClass.Real )
					tc = TypeClass.DWord;
				if( tc == TypeClass.LReal )
					tc = TypeClass.LWord;
			}

			int iTypeSize = Adapter.GetTypeSize( tc );
			switch( iTypeSize )
			{
				case 0: // unknown
				case 1: // byte
				{
					if( bUseR0 )
					{
						AppendInstruction( MakeInstruction( 0,/*mov.b Rm,@(R0,Rn)*/    RegBase.Num, RegSrc.Num,  4 ) );
					}
					else
					{
						AppendInstruction( MakeInstruction( 2,/*mov.b Rm,@Rn*/    RegBase.Num, RegSrc.Num,  0 ) );
					}
					break;
				}

				case 2: // word
				{
					if( bUseR0 )
					{
						AppendInstruction( MakeInstruction( 0,/*mov.w Rm,@(R0,Rn)*/    RegBase.Num, RegSrc.Num, 5 ) );
					}
					else
					{
						AppendInstruction( MakeInstruction( 2,/*mov.w Rm,@Rn*/    RegBase.Num, RegSrc.Num, 1 ) );
					}
					break;
				}

				case 4: // double word
				{
					if( Adapter.IsReal( tc ) )
					{
						Assert( RegSrc.Type == RegisterType.FPU, "FPU register expected" );
						IRegister RegHold = null;

						if( _64BitFPU == true && m_bReal32Mode == false ) 
						{
							RegHold = AllocateRegister( TypeClass.Real );
							CodeConvertDoubleToSingle( RegSrc, RegHold );
							RegSrc = RegHold;
						}

						if( bUseR0 )
						{
							AppendInstruction( MakeInstruction( 15,/*FMOV.S FRm,@(R0,Rn)*/    RegBase.Num, RegSrc.Num, 7 ) );
						}
						else
						{
							AppendInstruction( MakeInstruction( 15,/*FMOV.S FRm,@Rn*/    RegBase.Num, RegSrc.Num, 10 ) );
						}

						if( RegHold != null )
						{
							FreeRegister( RegHold );
						}
						return;
					}

					if( bUseR0 )
					{
						AppendInstruction( MakeInstruction( 0,/*mov.l Rm,@(R0,Rn)*/    RegBase.Num, RegSrc.Num, 6 ) );
						return;
					}
					AppendInstruction( MakeInstruction( 2,/*mov.l Rm,@Rn*/    RegBase.Num, RegSrc.Num, 2 ) );
					return;
				}

				case 8: // quad word
				{
					// 8-byte stores follow the same half order and the same R_0 changes as the
					// matching loads.
					if( Adapter.IsReal( tc ) )
					{
						uint src = RegSrc.PartnerReg.Num;
						uint src2 = RegSrc.Num;
						if( MotorolaByteOrder )
						{
							src = RegSrc.Num;
							src2 = RegSrc.PartnerReg.Num;
						}
						if( bUseR0 )
						{
							AppendInstruction( MakeInstruction( 15,/*FMOV.S FRm,@(R0,Rn)*/    RegBase.Num, src, 7 ) );
							CodeAddImmediate( (byte)4, R_0 );
							AppendInstruction( MakeInstruction( 15,/*FMOV.S FRm,@(R0,Rn)*/    RegBase.Num, src2,  7 ) );
						}
						else
						{
							AppendInstruction( MakeInstruction( 15,/*FMOV.S FRm,@Rn*/    RegBase.Num, src,  10 ) );
							CodeLoadByteConstImmediate( (byte)4, R_0.Num );	// 4 byte
							AppendInstruction( MakeInstruction( 15,/*FMOV.S FRm,@(R0,Rn)*/    RegBase.Num, src2,  7 ) );
						}
						return;
					}

					uint reg = RegSrc.Num;
					uint reg2 = RegSrc.PartnerReg.Num;

					if( MotorolaByteOrder )
					{
						reg = RegSrc.PartnerReg.Num;
						reg2 = RegSrc.Num;
					}

					if( bUseR0 )
					{
						AppendInstruction( MakeInstruction( 0,/*mov.l Rm,@(R0,Rn)*/    RegBase.Num, reg, 6 ) );
						CodeAddImmediate( (byte)4, R_0 );
						AppendInstruction( MakeInstruction( 0,/*mov.l Rm,@(R0,Rn)*/    RegBase.Num, reg2, 6 ) );
					}
					else
					{
						AppendInstruction( MakeInstruction( 2,/*mov.l Rm,@Rn*/   RegBase.Num, reg,  2 ) );
						AppendInstruction( MakeInstruction( 1,/*mov.l Rm,@(4,Rn)*/    RegBase.Num, reg2,  1 ) );
					}
					break;
				}

				default:
					Assert( false, "Unknown type size" );
					break;
			}
		}

		/// <summary>
		/// Builds a 1- to 4-byte value from single bytes: byte i is shifted left by i bytes and
		/// ORed in. The last byte is loaded as SINT for signed types so its sign fills the upper
		/// bits; bytes 0x80, 0xFF of an INT give 0xFFFFFF80, i.e. -128. RegBase is advanced as it
		/// goes.
		/// </summary>
		private void CodeLoadMisaligned32( TypeClass tc, IRegister RegBase, IRegister RegDest )
		{
			Assert( RegBase != RegDest, "Invalid misaligned load" );
			Assert( RegDest.Type == RegisterType.GeneralRegister, "Invalid register type" );
			bool bSigned = Adapter.IsSigned( tc );
			int iTypeSize = Adapter.GetTypeSize( tc );
			Assert( iTypeSize > 0 && iTypeSize <= 4, "Invalid misaligned load" );

			// temporary register for the single bytes
			IRegister RegTemp = AllocateRegister( TypeClass.DWord );

			if( MotorolaByteOrder )
			{
				// In this branch, big-endian reads start at the highest address, where the least
				// significant byte lies, and step backwards with add #-1.
				if( bVersionGreaterEqualV35400 || ( bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000 ) )
				{
					// We need the MSB to load the Bytes in the right order 
					CodeAddImmediate( (byte)(iTypeSize - 1), RegBase );
				}
			}
			
			// load the first byte
			CodeLoad( TypeClass.Byte, RegBase, false, RegDest );

			for( int i = 1; i < iTypeSize; i++ )
			{
				if( MotorolaByteOrder )
				{
					CodeIncrement( RegBase, (byte)255 );
				}
				else
				{
					CodeIncrement( RegBase, (byte)1 );
				}
				
				TypeClass tcSingleByte = TypeClass.Byte;
				if( bSigned && i == iTypeSize - 1 )
				{
					tcSingleByte = TypeClass.SInt;
				}
				// load byte by byte
				CodeLoad( tcSingleByte, RegBase, false, RegTemp );
				// shift into position
				CodeShiftImmediate( RegTemp, i, true );
				// combine
				CodeOperator( Operator.Binary_Or, TypeClass.DWord, RegTemp, RegDest, ref RegDest);
			}

			FreeRegister( RegTemp );
		}

		/// <summary>
		/// Stores 1-4 bytes of a copy of RegSrc, least significant first, shifting the copy right
		/// by 8 after each byte. Little-endian, 0x11223344 writes 44, 33, 22, 11 at base..base+3.
		/// RegBase is advanced and RegSrc left unchanged.
		/// </summary>
		private void CodeStoreMisaligned32( TypeClass tc, IRegister RegBase, IRegister RegSrc )
		{
			Assert( RegBase != RegSrc, "Invalid misaligned store" );
			Assert( RegSrc.Type == RegisterType.GeneralRegister, "Invalid register type" );
			int iTypeSize = Adapter.GetTypeSize( tc );
			Assert( iTypeSize > 0 && iTypeSize <= 4, "Invalid misaligned load" );

			IRegister RegInterTemp = AllocateRegister( TypeClass.DWord );
			
			// copy the source register
			AppendInstruction( MakeInstruction( 6/*mov Rm,Rn*/,  RegInterTemp.Num,  RegSrc.Num,  3) );

			if( MotorolaByteOrder )
			{
				if( bVersionGreaterEqualV35400 || ( bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000 ) )
				{
					// We need the MSB to load the Bytes in the right order 
					CodeAddImmediate( (byte)(iTypeSize - 1), RegBase );
				}
			}

			// store the first byte
			CodeStore( TypeClass.Byte, RegBase, false, RegInterTemp );
			// store byte by byte
			for( int i = 1; i < iTypeSize; i++ )
			{
				CodeShiftImmediate( RegInterTemp, 1, false );
				
				if( MotorolaByteOrder )
				{
					CodeIncrement( RegBase, (byte)255 );
				}
				else
				{
					CodeIncrement( RegBase, (byte)1 );
				}
				
				CodeStore( TypeClass.Byte, RegBase, false, RegInterTemp );
			}

			FreeRegister( RegInterTemp );
		}

		/// <summary>
		/// Sets T for the comparison and returns true when the caller must invert T. Real compares
		/// use fcmp/gt with the operands swapped for LESS, and inversion for &gt;= and &lt;=;
		/// GreaterEqual computes a &lt; b and reports reversed.
		/// </summary>
		private bool CodeCompareRegister( Operator op, TypeClass tcOperands, IRegister Reg1, IRegister Reg2 )
		{
			bool bReversed = false;
			if( Adapter.IsReal( tcOperands ) )
			{
				Assert( FPU, "No FPU" );
				Assert( Reg1.Type == RegisterType.FPU && Reg2.Type == RegisterType.FPU, "FPU register expected" );
			
				switch( op )
				{
					case Operator.Greater:
					case Operator.Less:
					case Operator.Less2:
					case Operator.Greater2:
						if( op == Operator.Less || op == Operator.Less2 )
						{
							AppendInstruction( MakeInstruction( 15,/*fcmp/gt Fm,Fn*/    Reg2.Num, Reg1.Num,  5 ) );
						}
						else
						{
							AppendInstruction( MakeInstruction( 15,/*fcmp/gt Fm,Fn*/    Reg1.Num, Reg2.Num,  5 ) );
						}
						break;
					case Operator.Equal:
					case Operator.NotEqual:
					case Operator.Equal2:
					case Operator.NotEqual2:
						bReversed = ( op == Operator.NotEqual || op == Operator.NotEqual2 );
						AppendInstruction( MakeInstruction( 15,/*fcmp/eq Fm,Fn*/    Reg1.Num, Reg2.Num,  4 ) );
						break;
					case Operator.GreaterEqual:
					case Operator.LessEqual:
					case Operator.LessEqual2:
					case Operator.GreaterEqual2:
						if( op == Operator.GreaterEqual || op == Operator.GreaterEqual2 )
						{
							AppendInstruction( MakeInstruction( 15,/*fcmp/gt Fm,Fn*/    Reg2.Num, Reg1.Num,  5 ) );
						}
						else
						{
							AppendInstruction( MakeInstruction( 15,/*fcmp/gt Fm,Fn*/    Reg1.Num, Reg2.Num,  5 ) );
						}
						bReversed = true;
						break;
					default:
						Assert( false, "Invalid operator!" );
						break;
				}
				return bReversed;
			}

			// Integer compares swap operands instead of inverting: LESS becomes Reg2 > Reg1 and
			// LESS_EQUAL becomes Reg2 >= Reg1, signed or unsigned by type. Only NOT_EQUAL returns
			// true.
			uint uiOpCode = 0x8;
			bool bSigned = Adapter.IsSigned( tcOperands );
			switch( op )
			{
				case Operator.Greater:
				case Operator.Less:
				case Operator.Less2:
				case Operator.Greater2:
					uiOpCode = bSigned ? 7U : 6U;		// cmp/gt, cmp/hi
					bReversed = ( op == Operator.Less || op == Operator.Less2 );
					break;
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.Equal2:
				case Operator.NotEqual2:
					uiOpCode = 0x0U;					// cmp/eq
					bReversed = ( op == Operator.NotEqual || op == Operator.NotEqual2 );
					break;
				case Operator.GreaterEqual:
				case Operator.LessEqual:
				case Operator.LessEqual2:
				case Operator.GreaterEqual2:
					uiOpCode = bSigned ? 3U : 2U;		// cmp/ge, cmp/hs
					bReversed = ( op == Operator.LessEqual || op == Operator.LessEqual2 );
					break;
				default:
					Assert( false, "Invalid operator!" );
					break;
			}
			if( ( op == Operator.NotEqual ) ||
				( op == Operator.NotEqual2 ) ||
				( op == Operator.Equal ) ||
				( op == Operator.Equal2 ) )
			{
				AppendInstruction( MakeInstruction( 3, Reg1.Num, Reg2.Num, uiOpCode ) );
				return bReversed;
			}

			if( bReversed )
			{
				AppendInstruction( MakeInstruction( 3, Reg2.Num, Reg1.Num, uiOpCode ) );
			}
			else
			{
				AppendInstruction( MakeInstruction( 3, Reg1.Num, Reg2.Num, uiOpCode ) );
			}
			bReversed = false;
			return bReversed;
		}

		/// <summary>
		/// Post-pass over the finished list: branch encodings first, then alignment and breakpoint
		/// NOPs, then PC-relative pool offsets, which read the entry sizes after Align has run.
		/// </summary>
		private void OptimizeCode()
		{
			OptimizeJumpInstructions();

			AlignCodeAndOptimizeBreakpoints();

			uint uiActualOffset = 0;
			ConstantTable conTab = null;

			IList<IRiscCompiledCodeEntry> instructionList = m_code.InstructionList;
			// Walking backwards, the offset restarts at 0 at each constant table, so each load is
			// measured against the first table after it. The offset is the bytes between the
			// instruction and that table, plus the constant's position in the table, plus 2; with
			// 6 bytes between and the constant at 4, that gives 12.
			for( int i = instructionList.Count- 1; i >= 0; i-- )
			{
				IRiscCompiledCodeEntry unknownEntry = instructionList[i];
				ISHCompiledCodeEntry codeEntry = unknownEntry as ISHCompiledCodeEntry;
				
				switch( codeEntry.InstrType )
				{
					case InstructionType.SH_CONSTANTTABLE:
						conTab = unknownEntry as ConstantTable;
						uiActualOffset = 0;
						break;
					
					case InstructionType.SH_LOADCONSTANTINSTRUCTION:
						LoadConstantInstructionEntry lcie = unknownEntry as LoadConstantInstructionEntry;
						uint uiOffset = uiActualOffset + conTab.GetOffset( lcie.GetConstantTableEntry() ) + 2;
						lcie.Code( uiOffset, this );
						uiActualOffset += unknownEntry.CodeSize;
						break;

					case InstructionType.SH_BRANCHINSTRUCTION:
						BranchInstruction bi = unknownEntry as BranchInstruction;
						ConstantTableEntry cte = bi.GetConstantTableEntry();
						if( cte != null )
						{
							uint uiOffsetBranch = uiActualOffset + conTab.GetOffset( bi.GetConstantTableEntry() ) + 2;
							bi.AdaptCodeLoadConstant( uiOffsetBranch, this );
						}
						uiActualOffset += unknownEntry.CodeSize;
						break;
					
					default:
						uiActualOffset += unknownEntry.CodeSize;
						break;
				}
			}
		}
		
		/// <summary>
		/// Encodes each label use that is a branch with the distance reported by GetDistance. Any
		/// other use must be a jump table, otherwise an internal error is reported.
		/// </summary>
		private void OptimizeJumpInstructions()
		{
			IList<IRiscCompiledCodeEntry> instructionList = m_code.InstructionList;

			IDictionary<string, IRiscLabel> labels = m_code.LabelTable;
			ICollection<IRiscLabel> ic = labels.Values;
			foreach( IRiscLabel rl in ic )
			{
				int[] iaUsages = rl.Usages;
				int iIndex = rl.InstructionIndex;
				for( int i = 0; i < iaUsages.Length; i++ )
				{
					BranchInstruction bi = instructionList[iaUsages[i]] as BranchInstruction;
					if( bi == null )
					{
						JumpTable jt = instructionList[iaUsages[i]] as JumpTable;
						Assert( jt != null, "Invalid branch instruction" );
					}
					else
					{
						int iDistance = ((IRiscCompiledCode)m_code).GetDistance( iIndex, iaUsages[i] );
						bi.Code( iDistance, this );
					}
				}
			}
		}

		/// <summary>
		/// With NOP-padded breakpoints, a breakpoint's NOP is dropped when the next instruction
		/// entry, skipping non-instruction entries, is neither a branch nor another breakpoint.
		/// Every entry is aligned at its running offset.
		/// </summary>
		private void AlignCodeAndOptimizeBreakpoints()
		{
			uint uiActualOffset = 0;
			IList<IRiscCompiledCodeEntry> instructionList = m_code.InstructionList;
			for( int i = 0; i < instructionList.Count; i++ )
			{
				ISHCompiledCodeEntry entry = instructionList[i] as ISHCompiledCodeEntry;

				// optimize breakpoints
				if( m_bBPWithNOP && entry.Breakpoint != null )
				{
					int iIndex = i + 1;
					while( true )
					{
						// last instruction of the function
						if( iIndex == instructionList.Count - 1 )
							return;

						ISHCompiledCodeEntry copy = instructionList[iIndex] as ISHCompiledCodeEntry;
						if( copy.IsInstruction() == false && copy.InstrType != InstructionType.SH_CONSTANTTABLE )
						{
							iIndex++;
							continue;
						}
						if( copy.IsBranch() || copy.Breakpoint != null )
						{
							// can't be ignored
							break;
						}

						entry.NeedsNop = false;
						break;
					}
				}

				entry.Align( uiActualOffset );
				uiActualOffset += entry.CodeSize;
			}
		}

		/// <summary>
		/// Loads a call target's address from a relocated 32-bit pool entry tied to nSignatureId.
		/// </summary>
		public void CodeGenerateAbsoluteCallRelocation( IRegister RegDest, int nSignatureId )
		{
			// create new constant table entry
			ConstantTableEntry cte = new ConstantTableEntry( SHConstantType.SHT_INTEGER32, 0, true, -1, true, nSignatureId );
			
			// insert instruction
			ushort us = MakeInstruction( 13, RegDest.Num, 0 );
			LoadConstantInstructionEntry lcie = new LoadConstantInstructionEntry( us, cte, true );
			AppendInstruction( lcie, cte );
		}

		/// <summary>
		/// Same inline string sequence as CodeLoadConstant(string), using the bytes given by the
		/// caller.
		/// </summary>
		public void CodeLoadStringByteArray( string st, byte[] bytes, TypeClass tc, IRegister RegDest )
		{
			StringConstantEntry sce = new StringConstantEntry( st, bytes );

			if( m_ConstantTable != null )
			{
				uint uiSizeNeeded = 10;

				if( bVersionGreaterEqualV35400 )
				{
					uiSizeNeeded = 10 + 2;
				}

				if( false == m_ConstantTable.CheckCodeSpace( m_uiCurrentOffset, sce.CodeSize + uiSizeNeeded ) )
				{
					AppendConstantTable( true );
				}
			}

			AppendInstruction( (ushort) 0x002A );									// sts pr,r0

			if( bVersionGreaterEqualV35400 )
			{
				this.AppendAlignedInstruction( MakeInstruction( 11,/*bsr*/    sce.CodeSize >> 1 ) );
			}
			else
			{
				InstructionEntry instrCS = AppendInstruction( MakeInstruction( 11,/*bsr*/    sce.CodeSize >> 1 ) );
				instrCS.SetAlignment( true );
			}
			AppendInstruction( SH.OC_SH_NOP );
			
			AppendInstruction( sce );

			AppendInstruction( MakeInstruction( 0,/*sts pr,Rn*/    RegDest.Num, 2, 10 ) );			// addr to dest
			AppendInstruction( (ushort) 0x402A );									// lds r0,pr
		}

		public int StringConstantAlignment
		{
			get { return 4; }
		}

		public bool GetProperty( CodegeneratorProperties cgpProperty )
		{
			if( cgpProperty == CodegeneratorProperties.SupportsAggregatedMemcopy )
			{
				return true;
			}
			return false;
		}

		public IRegister GenerateExternalFunctionCall( ICallExpression call, ISignature signToCall, IExpression expCallTarget )
		{
			Assert( false, "Not implemented" );
			return null;
		}

		/// <summary>
		/// Extends in place according to the type's signedness; 4-byte types are left unchanged.
		/// </summary>
		public void CodeExtendRegister( TypeClass tc, IRegister Reg )
		{
			if( Adapter.IsSigned( tc ) )
			{
				CodeSignExtension( Reg, tc );
			}
			else
			{
				CodeZeroExtension( Reg, tc );
			}
		}

		#endregion
	}
}
