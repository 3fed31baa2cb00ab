#define DEBUG

using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.CodeMIPS
{

  
  /// <summary>
  /// All the back-end and relocation interfaces listed are implemented on one object. The compiled
  /// code, register manager, stack counters and current insertion entry are per-POU state that
  /// GeneratePOUProlog resets, so an instance works on one POU at a time.
  /// </summary>
  [PELTELOR.ElreVia.Core.Components.TypeGuid("{7661791D-5708-436a-8F06-8069CD7D8FA6}")]
  public class MIPS : IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, IRiscBackEndDirectCall, ICodeRelocater2, ICodeRelocater, IRiscBackEndExceptionInfo
	{
    /// <summary>
    /// Remembers which data areas own the two fixed global-data registers and which address the
    /// floating register currently holds. The floating value is usable only while m_bValid is set.
    /// Invalidate is called wherever control flow can merge or a call may overwrite the register,
    /// and SetCurrent is called after each reload.
    /// </summary>
    private class GlobalDataInfo
    {
      public void Invalidate()
      {
        m_bValid = false;
      }

      /// <summary>
      /// Called right after the floating register is reloaded, so later addresses in the same area
      /// can be reached relative to nAddress without another load.
      /// </summary>
      public void SetCurrent( int nAddress, int iArea )
      {
        m_iCurrentArea = iArea;
	      m_nLoadedAddress = nAddress;
		    m_bValid = true;
      }

      /// <summary>
      /// The cached address is reused only for the same area, because each reload is relocated
      /// against its own area and an offset within one area says nothing about another.
      /// </summary>
      public bool IsAreaValid( int iArea )
      {
        return m_bValid && iArea == m_iCurrentArea;
      }

      public int CurrentLoadedAddress
      {
        get
        {
          return m_nLoadedAddress;
        }
      }

      public int AreaGP1
      {
        get
        {
          return m_iAreaGP1;
        }
        set
        {
          m_iAreaGP1 = value;
        }
      }

      public int AreaGP2
      {
        get
        {
          return m_iAreaGP2;
        }
        set
        {
          m_iAreaGP2 = value;
        }
      }

      /// <summary>
      /// -1 marks a fixed register as unbound; GeneratePOUProlog only loads a fixed register whose
      /// area index is 0 or more.
      /// </summary>
      private int m_iAreaGP1 = -1;
      private int m_iAreaGP2 = -1;
      private int m_iCurrentArea = -1;
      private int m_nLoadedAddress = 0;
      private bool m_bValid = false;
    }

    /// <summary>
    /// Fixed global-data registers hold the area base plus 32768, so the signed 16-bit displacement
    /// of a load or store covers area offsets 0 to 65535. Offset 0 becomes displacement -32768 and
    /// offset 65535 becomes 32767.
    /// </summary>
    private static readonly int GP_FIX_STARTADDRESS = 32768;

		/// <summary>
		/// Fixed-role registers, bound to physical numbers in Initialize, which creates them
		/// without AddRegister. R_BP is created only on Linux and stays null elsewhere, which later
		/// code uses as the Linux test.
		/// </summary>
		private IRegister R_0;											
		private IRegister R_PARAM;										
		private IRegister R_GP1;									
		private IRegister R_GP2;									
		private IRegister R_IP; 									
		private IRegister R_GP_FLOATING;									
		private IRegister R_SP;								
		private IRegister R_FP;										
		private IRegister R_LR;									
		private IRegister R_TEMP_1;								
		private IRegister R_TEMP_2;							
    private IRegister R_BP;
    /// <summary>
    /// Bytes kept free above the stack pointer before outgoing parameters. CodeCall sets R_PARAM to
    /// SP plus this value, and CodeAllocateStack/CodeFreeStack add it. Setup raises it to 8 when
    /// the stack alignment exceeds 4.
    /// </summary>
    private int m_nMIPS_PRM_SAVEAREA = 4;


    private IRiscFrontEnd m_frontend;
    private ICodeAdapter m_adapter;
    private IScope m_scope;
    private IRiscCompiledCode2 m_code;
    private IRegisterManager m_RegMan;
    /// <summary>
    /// m_nMaxStackFrame is the deepest FP-relative depth reached by locals and CodePush.
    /// m_nStackPtrCurrent is the next free push slot below the frame pointer. m_nStackPtrCheck
    /// keeps its prolog value so the epilog can assert that every push was popped.
    /// </summary>
    private int m_nMaxStackFrame;
	  private int m_nStackPtrCurrent = -1;
    private int m_nStackPtrCheck = -1;
    private int m_nStackAlignment = 4;
    /// <summary>
    /// Placeholders appended at the very start of each POU's code and filled by the epilog: the
    /// first receives the stack-frame setup, the second the register saves, so they execute in that
    /// order. While m_mieCurrentInstruction is set, AppendInstruction writes into it instead of the
    /// main instruction stream.
    /// </summary>
    private MultipleInstructionEntry m_InstrCreateFrame;
		private MultipleInstructionEntry m_InstrPrologPush;
		private MultipleInstructionEntry m_mieCurrentInstruction;
    /// <summary>
    /// Scratch unions for splitting constants into halves or words; they are shared across calls,
    /// so each use assigns the whole value before reading its parts.
    /// </summary>
    private Int32Union ms_Int32Union = new Int32Union();
    private Int64Union ms_Int64Union = new Int64Union();
    /// <summary>
    /// Set by the InstancePointer getter. The epilog saves and restores R_IP only when the POU
    /// requested it.
    /// </summary>
    private bool m_bInstancePointerUsed;
    private GlobalDataInfo m_globaldatainfo = new GlobalDataInfo();
    /// <summary>
    /// True when breakpoints are 8 bytes; GenerateCode then runs AddBreakpointNops to flag
    /// breakpoint entries that need a padding NOP.
    /// </summary>
    private bool m_bBPWithNOP = true;


    /// <summary>
    /// The all-zero instruction word, used to fill branch and jump delay slots and to pad
    /// sequences.
    /// </summary>
    static public readonly UInt32 MIPS_NOP = 0;
    /// <summary>
    /// Stays at the enum's default unless Setup finds LINUX in the target settings with a compiler
    /// version of at least 3.5.0.10. Linux reserves R_BP, changes the call delay slot and always
    /// links the debug handler.
    /// </summary>
    private RTSOperatingSystem m_RTS_OS;

    private IRiscFrontEnd FrontEnd
    {
      get
      {
        return m_frontend;
      }
    }

    private ICodeAdapter Adapter
    {
      get
      {
        return m_adapter;
      }
    }

    private ICompilerVersionManager m_compman;

    /// <summary>
    /// Thresholds for the bVersionGreaterEqual properties. Each property compares the version
    /// chosen by the version manager against one of these.
    /// </summary>
    private static System.Version s_v3212 = new System.Version(3, 2, 1, 2);
    private static System.Version s_v32230 = new System.Version(3, 2, 2, 30);
    private static System.Version s_v33020 = new System.Version(3, 3, 0, 20);
    private static System.Version s_v34000 = new System.Version(3, 4, 0, 0);
    private static System.Version s_v34100 = new System.Version(3, 4, 1, 0);
    private static System.Version s_v34120 = new System.Version(3, 4, 1, 20);
    private static System.Version s_v34150 = new System.Version(3, 4, 1, 50);
    private static System.Version s_v34200 = new System.Version(3, 4, 2, 0);
    private static System.Version s_v34400 = new System.Version(3, 4, 4, 0);
    private static System.Version s_v35010 = new System.Version(3, 5, 0, 10);
    private static System.Version s_v35100 = new System.Version(3, 5, 1, 0);

    /// <summary>
    /// Every version property returns false while no version manager is known, so version-dependent
    /// code takes the oldest behaviour until Setup or Initialize obtains the manager.
    /// </summary>
    public bool bVersionGreaterEqualV3212
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v3212;
      }
    }

    public bool bVersionGreaterEqualV32230
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v32230;
      }
    }

    public bool bVersionGreaterEqualV33020
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v33020;
      }
    }

    public bool bVersionGreaterEqualV34000
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v34000;
      }
    }

    public bool bVersionGreaterEqualV34100
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v34100;
      }
    }

    public bool bVersionGreaterEqualV34120
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v34120;
      }
    }

    public bool bVersionGreaterEqualV34150
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v34150;
      }
    }

    public bool bVersionGreaterEqualV34200
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v34200;
      }
    }

    public bool bVersionGreaterEqualV34400
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v34400;
      }
    }

    public bool bVersionGreaterEqualV35010
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v35010;
      }
    }

    public bool bVersionGreaterEqualV35100
    {
      get
      {
        if (m_compman == null)
          return false;
        return m_compman.CompilerVersionToUse() >= s_v35100;
      }
    }


    // IRiscbackend #################################################################################

    private ISA m_ISA = ISA.MISA_I | ISA.MISA_II | ISA.MISA_III;
    public ISA ISA
    {
      get
      {
        return m_ISA;
      }
    }

    public IRiscOptions Options
    {
      get
      {
        return null;
      }
    }

    public void Setup(ITargetSettings targetSettings)
    {
      // Setup can run before Initialize, so it fetches the version manager itself; every
      // version-gated read below depends on it.
      if (m_compman == null)
        m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

      string st;
      // The operating-system comparison ignores case. Any other value, including the empty
      // default, leaves m_RTS_OS unchanged.
      if (bVersionGreaterEqualV35010)
      {
        st = targetSettings.GetStringValue(CGConstants.TRG_RTS_OPERATING_SYSTEM, "");
        if (st.ToUpperInvariant() == "LINUX")
          m_RTS_OS = RTSOperatingSystem.Linux;
      }

      // An alignment above 4 (for example 8) doubles the parameter save area to 8 bytes. It also
      // makes the epilog and stack allocation round sizes up to multiples of 8 and makes
      // StackDisplacement report 16.
      if ( bVersionGreaterEqualV34100 )
      {
        m_nStackAlignment = targetSettings.GetIntValue( "memory-layout\\stack-alignment", 4 );
        if ( m_nStackAlignment > 4 )
          m_nMIPS_PRM_SAVEAREA = 8;
      }       

      // Only a breakpoint size of exactly 8, which is also the default when the setting is
      // missing, enables NOP padding; any other size disables it. The flag on InstructionEntry is
      // static, so the latest Setup call decides it for every instance.
      int nBreakpointSize = targetSettings.GetIntValue(CGConstants.TRG_BREAKPOINT_SIZE, 8);
      switch (nBreakpointSize)
      {
        case 8:
        {
          m_bBPWithNOP = true;
          InstructionEntry.ms_bBPWithNOP = true;
          break;
        }
        default:
        {
          m_bBPWithNOP = false;
          InstructionEntry.ms_bBPWithNOP = false;
          break;
        }
      }
    }

    // Initialize part of code generator interface.
    public void Initialize( IRiscFrontEnd frontend, ICodeAdapter adapter, IScope scope )
    {
      // Initialize obtains the version manager again in case Setup was not called, because
      // register assignment below is version dependent.
      if ( m_compman == null )
        m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

      m_frontend = frontend;
      m_adapter = adapter;
      m_scope = scope;

      // Create register manage with default settings.
      m_RegMan = FrontEnd.CreateDefaultRegisterManager();
      // Registers created here without AddRegister keep fixed roles and are never handed out by
      // the allocator: 0 zero, 4 parameter pointer, 16 first global-data base, 23 instance
      // pointer, 25 floating data base, 29 stack, 30 frame, 31 link, and 15 and 24 as scratch for
      // address and branch sequences.
      this.R_0 = m_RegMan.CreateRegister(0, RegisterType.None);
      this.R_PARAM = m_RegMan.CreateRegister(4, RegisterType.None);
      this.R_GP1 = m_RegMan.CreateRegister(16, RegisterType.None);
      this.R_IP = m_RegMan.CreateRegister(23, RegisterType.None);
      this.R_GP_FLOATING = m_RegMan.CreateRegister(25, RegisterType.None);
      
      if ( bVersionGreaterEqualV34400 || ( bVersionGreaterEqualV34150 && bVersionGreaterEqualV34200 == false ) )
        this.R_GP2 = m_RegMan.CreateRegister(17, RegisterType.None);
      else
        this.R_GP2 = m_RegMan.CreateRegister(28, RegisterType.None);

      this.R_SP = m_RegMan.CreateRegister(29, RegisterType.None);
      this.R_FP = m_RegMan.CreateRegister(30, RegisterType.None);
      this.R_LR = m_RegMan.CreateRegister(31, RegisterType.None);
      this.R_TEMP_1 = m_RegMan.CreateRegister(15, RegisterType.None);
      this.R_TEMP_2 = m_RegMan.CreateRegister(24, RegisterType.None);
	    
      if ( ! bVersionGreaterEqualV34400 )
      {
        if ( ! bVersionGreaterEqualV34150 || bVersionGreaterEqualV34200 )
      	  m_RegMan.AddRegister(m_RegMan.CreateRegister(17, RegisterType.None));
      }

      // On Linux register 18 is reserved as R_BP, which the system-entry prolog loads from the
      // debug handler's data; elsewhere 18 is allocatable. The assertion ties this to register 25
      // being the floating data base, which CodeCall also writes in the Linux call delay slot.
      if ( m_RTS_OS == RTSOperatingSystem.Linux )
      {
        R_BP = m_RegMan.CreateRegister(18, RegisterType.None);
        Assert(R_GP_FLOATING.Num == 25, "Invalid register usage");
      }
      else
      {
        m_RegMan.AddRegister(m_RegMan.CreateRegister(18, RegisterType.None));
      }
      
      // Of the allocatable registers, 2, 3 and 5 to 14 are not callee-saved by
      // IsCalleeSavedRegister, so CodeCall pushes them around external calls while they are in
      // use. 17 to 22 count as callee-saved and are instead saved by the epilog when ever used.
      m_RegMan.AddRegister(m_RegMan.CreateRegister(19, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(20, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(21, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(22, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(2, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(3, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(5, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(6, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(7, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(8, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(9, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(10, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(11, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(12, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(13, RegisterType.None));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(14, RegisterType.None));

      // R_BP must be callee-saved (18 is) so external calls do not push it and the system-exit
      // epilog restores it.
      if (R_BP != null)
      {
        Assert( IsCalleeSavedRegister(R_BP), "Invalid breakpoint register");
      }
    }

    // Check if the converion needs an external function
    public bool NeedsExternalFunctionCall( IConversionExpression conv, ref string stFunctionName, ref TypeClass tcWithType )
    {
      // Returns true with a runtime helper name when a conversion cannot be done inline.
      // tcWithType names the non-string, non-real side so the caller knows which type variant the
      // helper handles. Throughout, the 64-bit group is UInt64, LTime, LDT and LWord.
      TypeClass from = conv.From;
      TypeClass to = conv.To;

      // An identity conversion returns before the out values are cleared, so the caller's values
      // stay as passed.
      if ( from == to ) 
        return false;

      stFunctionName = string.Empty;
      tcWithType = TypeClass.None;

      // String and WString sources always go external. REAL, LREAL and the other string kind have
      // dedicated helpers. A 64-bit target uses the any64 helper, and every other target uses the
      // any32 helper with the target in tcWithType.
      switch ( from ) 
      {
        case TypeClass.String:
          switch ( to ) 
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
            case TypeClass.UInt64:
            case TypeClass.LTime:
            case TypeClass.LDT:
            case TypeClass.LWord:
              tcWithType = to;
              stFunctionName = CGConstants.string_to_any64; 
              return true;
            default:
              tcWithType = to;
              stFunctionName = CGConstants.string_to_any32; 
              return true;
          }
        case TypeClass.WString:
          switch ( to ) 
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
            case TypeClass.UInt64:
            case TypeClass.LTime:
            case TypeClass.LDT:
            case TypeClass.LWord:
              tcWithType = to;
              stFunctionName = CGConstants.wstring_to_any64; 
              return true;
            default:
              tcWithType = to;
              stFunctionName = CGConstants.wstring_to_any32; 
              return true;
          }

        default:
          switch ( to )
          {
            // Any non-string source to String or WString is external. REAL and LREAL sources share
            // the real64 helper, with tcWithType telling it which one it receives.
            case TypeClass.String:
              switch ( from )
              {
                case TypeClass.Real:
                case TypeClass.LReal:
                  tcWithType = from;
                  stFunctionName = CGConstants.real64_to_string;
                  return true;
                case TypeClass.UInt64:
                case TypeClass.LTime:
                case TypeClass.LDT:
                case TypeClass.LWord:
                  tcWithType = from;
                  stFunctionName = CGConstants.any64_to_string; 
                  return true;
                default:
                  tcWithType = from;
                  stFunctionName = CGConstants.any32_to_string; 
                  return true;
              }
            case TypeClass.WString:
              switch ( from )
              {
                case TypeClass.Real:
                case TypeClass.LReal:
                  tcWithType = from;
                  stFunctionName = CGConstants.real64_to_wstring;
                  return true;
                case TypeClass.UInt64:
                case TypeClass.LTime:
                case TypeClass.LDT:
                case TypeClass.LWord:
                  tcWithType = from;
                  stFunctionName = CGConstants.any64_to_wstring; 
                  return true;
                default:
                  tcWithType = from;
                  stFunctionName = CGConstants.any32_to_wstring; 
                  return true;
              }

            default:
              switch ( from ) 
              {
                // Real sources: LReal or Real to a 64-bit integer reports LWord as UInt64 in
                // tcWithType. LReal to REAL and REAL to LREAL have their own helpers. Real to any
                // other type uses the any32 helper with the target type.
                case TypeClass.LReal:
                  switch ( to )
                  {
                    case TypeClass.UInt64: 
                    case TypeClass.LTime: 
                    case TypeClass.LDT:  
                    case TypeClass.LWord:
                      tcWithType = (to == TypeClass.LWord) ? TypeClass.UInt64 : to;
                      stFunctionName = CGConstants.real64_to_any64;
                      return true;

                    case TypeClass.Real:
                      stFunctionName = CGConstants.real64_to_real32;
                      return true;

                    default:
                      tcWithType = to;
                      stFunctionName = CGConstants.real64_to_any32;
                      return true;
                  }
                case TypeClass.Real:
                  switch ( to )
                  {
                    case TypeClass.UInt64:  
                    case TypeClass.LTime:
                    case TypeClass.LDT:  
                    case TypeClass.LWord:
                      tcWithType = (to == TypeClass.LWord) ? TypeClass.UInt64 : to;
                      stFunctionName = CGConstants.real32_to_any64;
                      return true;

                    case TypeClass.LReal:
                      stFunctionName = CGConstants.real32_to_real64;
                      return true;

                    default:
                      tcWithType = to;
                      stFunctionName = CGConstants.real32_to_any32;
                      return true;
                  }

                default:
                  switch ( to )
                  {
                    // Integer to real mirrors the real-to-integer case, again reporting LWord as
                    // UInt64 and choosing the any64 or any32 helper by source width.
                    case TypeClass.LReal:
                      switch ( from )
                      {
                        case TypeClass.UInt64: 
                        case TypeClass.LTime:
                        case TypeClass.LDT: 
                        case TypeClass.LWord:
                          tcWithType = (from == TypeClass.LWord) ? TypeClass.UInt64 : from;
                          stFunctionName = CGConstants.any64_to_real64;
                          return true;
                        default:
                          tcWithType = from;
                          stFunctionName = CGConstants.any32_to_real64;
                          return true;
                      }
                    case TypeClass.Real:
                      switch ( from )
                      {
                        case TypeClass.UInt64:
                        case TypeClass.LTime:
                        case TypeClass.LDT:
                        case TypeClass.LWord:
                          tcWithType = (from == TypeClass.LWord) ? TypeClass.UInt64 : from;
                          stFunctionName = CGConstants.any64_to_real32;
                          return true;
                        default:
                          tcWithType = from;
                          stFunctionName = CGConstants.any32_to_real32;
                          return true;
                      }
                    default:
                      // Integer to integer stays inline except in two cases. A 64-bit source
                      // converted to Int32 uses int64_to_any32. A signed non-64-bit source widened
                      // to a 64-bit type uses any32_to_int64, which matches CodeConvert asserting
                      // on signed widening. Example: SInt to LWord gives any32_to_int64 with
                      // tcWithType SInt, while UInt16 to LWord returns false.
                      switch ( from )
                      {
                        case TypeClass.UInt64:
                        case TypeClass.LTime:
                        case TypeClass.LDT:
                        case TypeClass.LWord:
                          switch ( to ) 
                          {
                            case TypeClass.Int32: 
                              tcWithType = to;
                              stFunctionName = CGConstants.int64_to_any32;
                              return true; 
                          }
                          break;
                        default:
                          switch ( to )
                          {
                            case TypeClass.UInt64: 
                            case TypeClass.LTime:
                            case TypeClass.LDT: 
                            case TypeClass.LWord:
                              if (Adapter.IsSigned(from))
                              {
                                tcWithType = from;
                                stFunctionName = CGConstants.any32_to_int64;
                                return true;
                              }
                              break;
                          }
                          break;
                      }
                      break;
                  }
                  break;
              }
              break;
          }
          break;
      }

      return false;
    }

    // Check if the operator needs an external function
    public bool NeedsExternalFunctionCall( IOperatorExpression op, TypeClass tcOperator, ref string stFunctionName, ref TypeClass tcWithType )
    {
      // TIME and LTIME reads always call helpers. Logical operators, SEL and MOVEREF never do.
      // Comparisons of 64-bit non-real operands return false here, because CodeOperator passes
      // them to the front end's 64-bit compare.
      tcWithType = TypeClass.None;

      switch ( op.Code )
      {
        case Operator.Time:
          stFunctionName = CGConstants.get_time;
          return true;
        case Operator.LTime:
          stFunctionName = CGConstants.get_ltime;
          return true;
        case Operator.SEL:
        case Operator.AND:
        case Operator.ANDW:
        case Operator.OR:
        case Operator.ORW:
        case Operator.XOR:
        case Operator.XORW:
        case Operator.NOT:
        case Operator.MOVEREF:
          return false;
        case Operator.EQ:
        case Operator.NE:
        case Operator.GE:
        case Operator.GT:
        case Operator.LE:
        case Operator.LT:
        {
          TypeClass tcTemp = ((IType)op.Operands[0].Type.DeRefType).Class;

          if ( Adapter.IsLType( tcTemp ) && !Adapter.IsReal( tcTemp ) )
            return false;
          break;
        }
      }

      int nOperands = op.Operands.Length;

      // An operation counts as real or LREAL when the operator type is, when the first operand is,
      // or, for a Bool-typed comparison with two operands, when either operand is. Example: LT
      // between an INT and an LREAL has a Bool operator type, so the second operand makes bIsLReal
      // true and real64_lt is chosen.
      bool bCompare      = tcOperator == TypeClass.Bool;
      bool bIsLReal      = tcOperator == TypeClass.LReal || ((IType)op.Operands[0].Type.DeRefType).Class == TypeClass.LReal || (bCompare && nOperands == 2 && ( ((IType)op.Operands[0].Type.DeRefType).Class == TypeClass.LReal || ((IType)op.Operands[1].Type.DeRefType).Class == TypeClass.LReal ) );
      bool bIsReal       = Adapter.IsReal (tcOperator) || Adapter.IsReal (((IType)op.Operands[0].Type.DeRefType).Class) || ( bCompare && nOperands == 2 && ( Adapter.IsReal( ((IType)op.Operands[0].Type.DeRefType).Class) || Adapter.IsReal( ((IType)op.Operands[1].Type.DeRefType).Class) ) );

      // Each real arithmetic, comparison and math operator maps to a helper whose name differs
      // only in the 32 or 64 bit prefix; real operators not listed return false.
      if ( bIsReal ) 
      {
        switch ( op.Code ) 
        {
          case Operator.Truncate:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_trunc;
            else
              stFunctionName = CGConstants.real32_trunc;
            return true;
          case Operator.Tan:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_tan;
            else
              stFunctionName = CGConstants.real32_tan;
            return true;
          case Operator.Atan:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_atan;
            else
              stFunctionName = CGConstants.real32_atan;
            return true;
          case Operator.Asin:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_asin;
            else
              stFunctionName = CGConstants.real32_asin;
            return true;
          case Operator.Acos:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_acos;
            else
              stFunctionName = CGConstants.real32_acos;
            return true;
          case Operator.Ln:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_ln;
            else
              stFunctionName = CGConstants.real32_ln;
            return true;
          case Operator.Log:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_log;
            else
              stFunctionName = CGConstants.real32_log;
            return true;
          case Operator.Exp:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_exp;
            else
              stFunctionName = CGConstants.real32_exp;
            return true;
          case Operator.T_Power:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_expt;
            else
              stFunctionName = CGConstants.real32_expt;
            return true;
          case Operator.Abs:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_abs;
            else
              stFunctionName = CGConstants.real32_abs;
            return true;
          case Operator.Sin:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_sin;
            else
              stFunctionName = CGConstants.real32_sin;
            return true;
          case Operator.Cos:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_cos;
            else
              stFunctionName = CGConstants.real32_cos;
            return true;
          case Operator.Sqrt:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_sqrt;
            else
              stFunctionName = CGConstants.real32_sqrt;
            return true;
          case Operator.MINUS:
          case Operator.T_Minus:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_sub;
            else
              stFunctionName = CGConstants.real32_sub;
            return true;
          case Operator.PLUS:
          case Operator.T_Plus:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_add;
            else
              stFunctionName = CGConstants.real32_add;
            return true;
          case Operator.ASTERISK:
          case Operator.T_Mul:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_mul;
            else
              stFunctionName = CGConstants.real32_mul;
            return true;
          case Operator.SLASH:
          case Operator.T_Div:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_div;
            else
              stFunctionName = CGConstants.real32_div;
            return true;
          case Operator.EQ:
            if ( bIsLReal )
              stFunctionName =CGConstants.real64_eq;
            else
              stFunctionName = CGConstants.real32_eq;
            return true;
          case Operator.NE:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_ne;
            else
              stFunctionName = CGConstants.real32_ne;
            return true;
          case Operator.LT:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_lt;
            else
              stFunctionName = CGConstants.real32_lt;
            return true;
          case Operator.Min:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_min;
            else
              stFunctionName = CGConstants.real32_min;
            return true;
          case Operator.Max:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_max;
            else
              stFunctionName = CGConstants.real32_max;
            return true;
          case Operator.Limit:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_limit;
            else
              stFunctionName = CGConstants.real32_limit;
            return true;
          case Operator.LE:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_le;
            else
              stFunctionName = CGConstants.real32_le;
            return true;
          case Operator.GT:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_gt;
            else
              stFunctionName = CGConstants.real32_gt;
            return true;
          case Operator.GE:
            if ( bIsLReal )
              stFunctionName = CGConstants.real64_ge;
            else
              stFunctionName = CGConstants.real32_ge;
            return true;

          default:
            return false;
        }
      }

      // For 64-bit integers, signedness comes from the operator type, from either operand of a
      // two-operand comparison, or from the single operand of a unary operator. Division, modulo,
      // add, subtract, multiply, min, max, limit and right shift choose int64 or uint64 by it.
      // Left shift and rotations always use the unsigned helper because their bit result ignores
      // sign. Abs needs a helper only when signed.
      bool bIsLTIME      =  Adapter.IsLType (tcOperator) || Adapter.IsLType (((IType)op.Operands[0].Type.DeRefType).Class) || ( bCompare && nOperands == 2 && ( Adapter.IsLType( ((IType)op.Operands[0].Type.DeRefType).Class) || Adapter.IsLType( ((IType)op.Operands[1].Type.DeRefType).Class) ) );
      if ( bIsLTIME ) 
      {
        bool bIsSigned     =  Adapter.IsSigned (tcOperator) || ( bCompare && nOperands == 2 && (  Adapter.IsSigned( ((IType)op.Operands[0].Type.DeRefType).Class) || Adapter.IsSigned( ((IType)op.Operands[1].Type.DeRefType).Class) ) ) || (nOperands == 1 && Adapter.IsSigned( ((IType)op.Operands[0].Type.DeRefType).Class) );

        switch ( op.Code ) 
        {
          case Operator.SLASH:
          case Operator.T_Div:
            stFunctionName = CGConstants.uint64_div;
            if ( bIsSigned )
              stFunctionName = CGConstants.int64_div;
            return true;
          case Operator.Mod:
            stFunctionName = CGConstants.uint64_mod;
            if ( bIsSigned )
              stFunctionName = CGConstants.int64_mod;
            return true;

          case Operator.PLUS:
          case Operator.T_Plus:
              stFunctionName = CGConstants.uint64_add;
              if ( bIsSigned )
                stFunctionName = CGConstants.int64_add;
            return true;
          case Operator.MINUS:
          case Operator.T_Minus:
              stFunctionName = CGConstants.uint64_sub;
              if ( bIsSigned )
                stFunctionName = CGConstants.int64_sub;
            return true;
          case Operator.ASTERISK:
          case Operator.T_Mul:
              stFunctionName = CGConstants.uint64_mul;
              if ( bIsSigned )
                stFunctionName = CGConstants.int64_mul; 
            return true;
          case Operator.Min:
              stFunctionName = CGConstants.uint64_min;
              if ( bIsSigned )
                stFunctionName = CGConstants.int64_min;
            return true;
          case Operator.Max:
              stFunctionName = CGConstants.uint64_max;
              if ( bIsSigned )
                stFunctionName = CGConstants.int64_max;
            return true;
          case Operator.Abs:
            if ( bIsSigned )
            {
              stFunctionName = CGConstants.int64_abs;
              return true;
            }
            return false;

          case Operator.ShiftRight:
            if ( bIsSigned )
              stFunctionName = CGConstants.int64_shr;
            else
              stFunctionName = CGConstants.uint64_shr;
            return true;
          case Operator.ShiftLeft:
            stFunctionName = CGConstants.uint64_shl;
            return true;
          case Operator.Rol:
            stFunctionName = CGConstants.uint64_rol;
            return true;
          case Operator.Ror:
            stFunctionName = CGConstants.uint64_ror;
            return true;
          case Operator.Limit:
            stFunctionName = CGConstants.uint64_limit;
            if ( bIsSigned )
              stFunctionName = CGConstants.int64_limit;
            return true;

          default:
            return false;
        }
      }


      return false;
    }

    // IRiscBackend5

    public String[] FunctionsToLinkAlways
    {
      get
      {
        // On Linux the debug handler is always linked, because the system-entry prolog looks up
        // its signature to load R_BP.
        if (m_RTS_OS == RTSOperatingSystem.Linux)
          return new String[] { "SysCpuDebugHandler" };
        else
          return new String[0];
      }
    }



    // ICodeRelocater #############################################################################

    public int StackDisplacement
    {
      get
      {
        if (m_nStackAlignment > 4)
          return 16;
        else
          return 12;
      }
    }

    public int ParameterDisplacement
    {
      get
      {
        return m_nMIPS_PRM_SAVEAREA;
      }
    }

    public bool MotorolaByteOrder
    {
      get
      {
        return false;
      }
    }

    // Emit assembler instructions #######################################################

    // Define a breakpoint
    public void DefineBreakpoint( IExprement expr )
    {
      (m_code as IRiscCompiledCode).DefineBreakpoint( expr );
    }

    /// <summary>
    /// Comments are appended as string entries prefixed with a semicolon, kept separate from
    /// instruction words.
    /// </summary>
    public void AppendComment( string stComment )
    {
      (m_code as IRiscCompiledCode).AppendEntry( new StringEntry( StringEntryType.Comment, ";" + stComment ) );
    }

    // Generate an assert with a user defnied string
    public void Assert( bool bAssert, string stError )
    {
      // Does not throw. A failed check is reported to the adapter, and only when the adapter does
      // not accept it is an error entry written into the compiled code; generation then carries
      // on.
      if ( bAssert == false )
      {
        if ( Adapter.AddError( "Internal Error (MIPS): " + stError ) == false )
			  (m_code as IRiscCompiledCode).AppendEntry( new StringEntry( StringEntryType.Error, "Internal Error (MIPS): " + stError ) );
      }
    }

    // Allocates a free register from RegisterManager
    public IRegister AllocateRegister( TypeClass tc )
    {
      // 64-bit types get a register pair. PartnerReg holds bits 32 to 63, which is the word at
      // offset plus 4 in CodeLoad and CodeStore and where CodeRegisterBitAccess finds bits 32 to
      // 63.
      if ( Adapter.IsLType(tc) )
        return m_RegMan.AllocateRegisterPair( false ); 

		  return m_RegMan.AllocateRegister( RegisterType.None ); 
    }

    // Frees a register
    public void FreeRegister( IRegister Reg )
    {
      m_RegMan.FreeRegister(Reg); 
    }

    /// <summary>
    /// Run after generation to confirm every allocated register was freed; a leak is reported
    /// through Assert and false is returned.
    /// </summary>
    public bool CheckRegisterManager()
    {
      if (m_RegMan.CheckState() == false)
      {
        this.Assert(false, "Register not freed");
        return false;
      }

      return true;
    }

    // Allocate an address for the calling of a function or program
    public IRegister InstancePointer
    {
      // Reading this property has the side effect of marking R_IP used, so the epilog saves and
      // restores register 23.
      get
      {
        m_bInstancePointerUsed = true;
        return R_IP;
      }
    }

    public IRegister StackPointer
    {
      get
      {
        return R_SP;
      }
    }

    public IRegister FramePointer
    {
      get
      {
        return R_FP;
      }
    }

    // GP_FIX optimized Codegenerator for MIPS 
    // get the global data pointer for an address of an data area;
    public IRegister GetGlobalDataPointer( int nAddress, int iArea, out int nOffset )
    {
      // Picks the cheapest base for an address in a data area. First come the fixed registers
      // whose area matches and whose offset from 32768 fits a signed 16-bit displacement. Next is
      // the floating register if it still holds an address in the same area within reach.
      // Otherwise the floating register is reloaded for exactly this address with offset 0.
      // Example: GP1's area, address 100 gives R_GP1 with -32668; address 70000 gives 37232, which
      // is too big.
      if ( iArea == m_globaldatainfo.AreaGP1 )
      {
        int nOffsetGP = nAddress - GP_FIX_STARTADDRESS;
        if ( FitsInSignedImmediate( (UInt32)nOffsetGP ) )
        {
          nOffset = nOffsetGP;
          return R_GP1;	
        }
      }

      if ( iArea == m_globaldatainfo.AreaGP2)
      {
        int nOffsetGP = nAddress - GP_FIX_STARTADDRESS;
        if ( FitsInSignedImmediate( (UInt32)nOffsetGP ) )
        {
          nOffset = nOffsetGP;
          return R_GP2;	
        }
      }


      // Example: the floating register holds 40000 in this area, so address 40100 becomes
      // displacement 100 with no new load, while 80000 needs a reload.
      if ( m_globaldatainfo.IsAreaValid( iArea ) )
      {
        int nOffsetFloating = nAddress - m_globaldatainfo.CurrentLoadedAddress;
        if ( FitsInSignedImmediate( (UInt32)nOffsetFloating ) )
        {
          nOffset = nOffsetFloating;
          return R_GP_FLOATING;
        }
      }

      // The reload is always emitted as a relocated lui/ori pair marked with iArea, and the cache
      // then records this address for later reuse.
      nOffset = 0;
      CodeLoadConstant ( (uint)nAddress, R_GP_FLOATING, true, iArea );
      m_globaldatainfo.SetCurrent( nAddress, iArea );
      
      return R_GP_FLOATING;
    }

    // Generate the prolog for a POU
    public void GeneratePOUProlog( bool bSystemEntry, int nStackSize, int iFirstArea, ICompiledPOU cpou)
    {
      // A new POU starts with no known floating address.
      m_globaldatainfo.Invalidate();

      IDataManager2 datamanager = Adapter.DataManager as IDataManager2;
      IArea[] astAreasToUse = datamanager.Areas;

      if ( bVersionGreaterEqualV34000 && Adapter is ICodeAdapter3 )
      {
        astAreasToUse = (Adapter as ICodeAdapter3).GetAreasRecursive();
        m_globaldatainfo.AreaGP1 = -1;
        m_globaldatainfo.AreaGP2 = -1;
        foreach (IArea it in astAreasToUse)
        {
          if (((int)it.Flags & 1) != 0)
          {
            if ( m_globaldatainfo.AreaGP1 == -1)
              m_globaldatainfo.AreaGP1 = it.Index;
            else if ( m_globaldatainfo.AreaGP2 == -1)
              m_globaldatainfo.AreaGP2 = it.Index;
            else
              break;
          }
        }
      }
      else if ( bVersionGreaterEqualV3212 )
      {
        m_globaldatainfo.AreaGP1 = 0;

        foreach (IArea it in astAreasToUse)
        {
          if (((int)it.Flags & 1) != 0 && it.Index == 1)
          {
            m_globaldatainfo.AreaGP2 = 1;
            break;
          }
        }
      }
      else
      {
        m_globaldatainfo.AreaGP1 = iFirstArea;
        m_globaldatainfo.AreaGP2 = -1;
        foreach (IArea it in astAreasToUse)
        {
          if (((int)it.Flags & 1) != 0 && it.Index != iFirstArea)
          {
            m_globaldatainfo.AreaGP2 = it.Index;
            break;
          }
        }
      }

      // Each POU gets fresh compiled code and a reset register manager, so the prolog has to
      // precede all other emission for the POU.
      m_code = FrontEnd.CreateDefaultCompiledCode() as IRiscCompiledCode2;
      m_RegMan.Reset();

      m_nStackPtrCurrent = 0;
      m_bInstancePointerUsed = false;

      // Both placeholders are appended empty now because the frame size and the used-register set
      // are known only in the epilog, which fills them through m_mieCurrentInstruction.
      m_InstrCreateFrame = new MultipleInstructionEntry();
      (m_code as IRiscCompiledCode).AppendEntry(m_InstrCreateFrame);

      m_InstrPrologPush = new MultipleInstructionEntry();
      (m_code as IRiscCompiledCode).AppendEntry(m_InstrPrologPush);

      // Pushes begin one word below the declared locals: with nStackSize 20, the first CodePush
      // stores at FP-24. The saved copy lets the epilog assert that pushes and pops balanced.
      m_nMaxStackFrame = nStackSize;
      m_nStackPtrCurrent = m_nMaxStackFrame + 4;
      m_nStackPtrCheck = m_nStackPtrCurrent;

      // A system entry sets up the global-data registers itself. Each is loaded with the relocated
      // value 32768 in its area, which matches the displacements GetGlobalDataPointer computes.
      if ( bSystemEntry == true)
      {
        if ( m_globaldatainfo.AreaGP1 >= 0 )
          CodeLoadConstant ( (uint)GP_FIX_STARTADDRESS, R_GP1, true, m_globaldatainfo.AreaGP1 );
        
        if ( m_globaldatainfo.AreaGP2 >= 0 )
          CodeLoadConstant ( (uint)GP_FIX_STARTADDRESS, R_GP2, true, m_globaldatainfo.AreaGP2 );

        // On Linux, every system entry except the relocation POU loads R_BP in two steps: first
        // the relocated address of the debug handler's data location, then the word stored there.
        // This happens only when exactly one matching signature is found.
        if ( R_BP != null)
        {
          if ( cpou.Name != "__RELOCATE__CODE" )
          {
            ISignature[] asign = m_scope.FindSignature( "SysCpuDebugHandler" );
            if ( asign != null && asign.Length == 1 )
            {
              CodeLoadConstant( (uint)asign[0].FPDataLocation.Offset, R_BP, true, (int)asign[0].FPDataLocation.Area );
              CodeLoad( TypeClass.DInt, R_BP, null, 0, R_BP, 0 );
            }
          }
        }
      }
    }

    // Generate the epilog for a POU
    public void GeneratePOUEpilog(bool bSystemExit, int nStackSize)
    {
      // Register saves are emitted into the second prolog placeholder, so they execute before the
      // body even though they are generated last.
      m_mieCurrentInstruction = m_InstrPrologPush;

      ArrayList astAvailRegs = m_RegMan.GetRegisterList(RegisterType.None);
      ArrayList astRegs = new ArrayList();

      foreach (IRegister it in astAvailRegs)
      {
        if ( bVersionGreaterEqualV34120 == false && bSystemExit == true && IsCalleeSavedRegister(it) == false)
          continue;

        if (it.EverUsed)
          astRegs.Add(it);
      }
      
      if (m_bInstancePointerUsed)
        astRegs.Add(R_IP);

      // A system exit also preserves the callee-saved fixed registers that the system-entry prolog
      // overwrote; IsCalleeSavedRegister decides by register number which of them qualify.
      if ( bSystemExit == true )
      {
        if (IsCalleeSavedRegister(R_GP1))
	  astRegs.Add(R_GP1);

        if (IsCalleeSavedRegister(R_GP2))
          astRegs.Add(R_GP2);

        if (IsCalleeSavedRegister(R_GP_FLOATING))
          astRegs.Add(R_GP_FLOATING);
 
        if (IsCalleeSavedRegister(R_PARAM))
	  astRegs.Add(R_PARAM);

	if ( R_BP != null)
	{
          if (IsCalleeSavedRegister(R_BP) )
	    astRegs.Add(R_BP);
	}
      }

      // Saves go to SP+0, SP+4 and so on in list order. The matching loads below use the same
      // offsets and land in the main stream at the current end of the body.
      int nStackCounter = 0;
      foreach (IRegister it in astRegs)
      {
        CodeStore(TypeClass.DInt,  R_SP, null, nStackCounter, it, -1);
        nStackCounter += 4;
      }

      m_mieCurrentInstruction = null;

      nStackCounter = 0;
      foreach (IRegister it in astRegs)
      {
        CodeLoad(TypeClass.DInt, R_SP, null, nStackCounter, it, -1);
        nStackCounter += 4;
      }

      // Frame size is the deepest push depth (at least the declared locals), plus 8 for saved LR
      // and FP, plus 4 per saved register, rounded up to a multiple of 8 when alignment exceeds 4.
      // Example: 20 bytes of locals, no pushes and two saved registers give 20+8+8 = 36, rounded
      // to 40.
      Assert(m_nStackPtrCurrent == m_nStackPtrCheck, "Stackframe");
      m_nMaxStackFrame += 8;
      m_nMaxStackFrame += astRegs.Count * 4;
      if (m_nStackAlignment > 4 && (m_nMaxStackFrame % 8) != 0)
        m_nMaxStackFrame += 4;

      // Frame creation goes into the first placeholder. SP drops by the frame size (through
      // R_TEMP_1 when the negative size exceeds 16 bits). LR is stored in the top word and the old
      // FP just below it, and FP is then pointed at that saved FP, so FP+4 holds LR and locals sit
      // at negative FP offsets.
      m_mieCurrentInstruction = m_InstrCreateFrame;
      if ( FitsInSignedImmediate( (uint)(-m_nMaxStackFrame) ) )
      {
        CodeAddImmediate( R_SP, -m_nMaxStackFrame, R_SP );
      }
      else
      {
        CodeLoadConstant( (uint)(-m_nMaxStackFrame), R_TEMP_1, false, -1 );
        CodeOperator( Operator.PLUS, TypeClass.Pointer, R_SP, R_TEMP_1, ref R_SP );
      }

      CodeStore( TypeClass.DInt, R_SP, null, m_nMaxStackFrame-4, R_LR, -1 );
      CodeStore( TypeClass.DInt, R_SP, null, m_nMaxStackFrame-8, R_FP, -1 );

      // Example: with a frame of 40, LR is at SP+36, the old FP at SP+32, and FP becomes SP+32.
      if ( FitsInSignedImmediate( (uint)(m_nMaxStackFrame - 8) ) )
      {
        this.CodeAddImmediate( R_SP, m_nMaxStackFrame - 8, R_FP );
      }
      else
      {
        CodeLoadConstant( (uint)(m_nMaxStackFrame - 8), R_TEMP_1, false, -1 );
        CodeOperator( Operator.PLUS, TypeClass.Pointer, R_SP, R_TEMP_1, ref R_FP );
      }

      m_mieCurrentInstruction = null;
      if (bVersionGreaterEqualV32230)
      {
        if( astRegs.Count < 1)
        {
          AppendInstruction( MIPS_NOP );
          AppendInstruction( MIPS_NOP );
        }
        else if ( astRegs.Count < 2 )
        {
          AppendInstruction( MIPS_NOP );
        }
      }


      // LR is reloaded before FP because both loads use FP as the base; the second load replaces
      // the base itself.
      CodeLoad( TypeClass.DInt, R_FP, null, 4, R_LR, -1 );
      CodeLoad( TypeClass.DInt, R_FP, null, 0, R_FP, -1 );

      //Restore stackpointer
      if ( ! FitsInSignedImmediate( (uint)m_nMaxStackFrame ) )
      {
        // Example: a frame of exactly 32768 bytes is created with one addiu of -32768 but restored
        // here through R_TEMP_1, because +32768 does not fit a signed 16-bit immediate.
        CodeLoadConstant( (uint)m_nMaxStackFrame, R_TEMP_1, false, -1 );
        CodeOperator( Operator.PLUS, TypeClass.Pointer, R_TEMP_1, R_SP, ref R_SP );
      }

      {
        // jr LR (funct 8). When the frame size fits, the addiu that restores SP sits in the jump's
        // delay slot, so it still runs before control leaves. Otherwise SP was restored above and
        // the slot holds a NOP.
        UInt32 uiInstruction = 0;

        Set_funct(ref uiInstruction, 8);
        Set_rs(ref uiInstruction, R_LR.Num);
        AppendInstruction(uiInstruction);

        if ( FitsInSignedImmediate( (uint)m_nMaxStackFrame ) )
          CodeAddImmediate( R_SP, m_nMaxStackFrame, R_SP);
        else
          AppendInstruction( MIPS_NOP );

        (Adapter.CurrentPOU as ICompiledPOU5).CodeGeneratorStackSize = m_nMaxStackFrame - nStackSize;
      }
    }


    // Returns the compiled code
    public ICompiledCode GenerateCode( ICompiledPOU cpou )
    {
			// Breakpoint entries are flagged before branch distances are measured, and the jump
			// pass must settle before Generate encodes the final instruction list.
			if (m_bBPWithNOP)
			{
				AddBreakpointNops();
			}
      OptimizeJumpInstructions();
      
      (m_code as IRiscCompiledCode).Generate(cpou);
      return m_code;
    }


    // Creates a label
    public void CodeJump( IRegister RegCond, string stLabel, bool bJumpIfFalse )
    {
      (m_code as IRiscCompiledCode).AppendEntry( new BranchInstruction( RegCond, bJumpIfFalse ) );
		  (m_code as IRiscCompiledCode).UseLabel( stLabel );
      // Branches are stored as placeholders and encoded later by OptimizeJumpInstructions. A jump
      // ends the straight-line stretch in which the floating data register's contents are known,
      // so the cache is dropped.
      m_globaldatainfo.Invalidate();
    }

    // Create an unconditional label
    public void  CodeJump( string stLabel )
    {
      (m_code as IRiscCompiledCode).AppendEntry( new BranchInstruction() );
	    (m_code as IRiscCompiledCode).UseLabel( stLabel );
      m_globaldatainfo.Invalidate();
    }

    // Create a compare with jump to label
    public bool CodeJump( Operator op, TypeClass tcOperands, IRegister Reg1, IRegister Reg2, string stLabel )
    {
      // Only EQ and NE on operands that are neither 64-bit nor strings become a
      // compare-and-branch. For other operators or types it returns false without emitting
      // anything.
      if(Adapter.IsLType(tcOperands) || Adapter.IsString(tcOperands) )
        return false;

      switch ( op )
      {
        case Operator.EQ:
        case Operator.NE:
          (m_code as IRiscCompiledCode).AppendEntry( new BranchInstruction( op, Adapter.IsSigned(tcOperands), Reg1, Reg2 ) );
          (m_code as IRiscCompiledCode).UseLabel( stLabel );
          m_globaldatainfo.Invalidate();
          return true;
      }

      return false;
    }

    // Create a compare with jump to label
    public bool CodeJump( Operator op, TypeClass tcOperands, IRegister Reg, long l, string stLabel )
    {
      m_globaldatainfo.Invalidate();
      return false;
    }

    public string DefineLabel( string stLabel )
    {
      // Control can reach a label from several places with different floating-register contents,
      // so the cache is cleared.
      m_globaldatainfo.Invalidate();
		  return (m_code as IRiscCompiledCode).DefineLabel( stLabel );
    }

    private void CodePush(IRegister Reg)
    {
      // Pushes store into FP-relative slots instead of adjusting SP. Example: with the counter at
      // 24, the register goes to FP-24 and the counter becomes 28; if 28 exceeds the recorded
      // maximum, the frame grows to 28.
      CodeStore(TypeClass.Pointer, R_FP, null, -m_nStackPtrCurrent, Reg, -1);
      m_nStackPtrCurrent += 4;
      if (m_nStackPtrCurrent > m_nMaxStackFrame)
        m_nMaxStackFrame = m_nStackPtrCurrent;
    }

    private void CodePop(IRegister Reg)
    {
      // Reverses CodePush: the counter drops first, so the load reads the slot the latest push
      // wrote.
      m_nStackPtrCurrent -= 4;
      CodeLoad(TypeClass.Pointer, R_FP, null, -m_nStackPtrCurrent, Reg, -1);
    }

    // Generates the code which calls a function or function block
    public void CodeCall( IRegister RegAddress, bool bExternal )
    {
      CodeCall(RegAddress, bExternal, false);
    }

    public void CodeCall( IRegister RegAddress, bool bExternal, bool bGenerateExceptionInfo)
    {
      // For an external call, in-use registers that are not callee-saved are pushed in manager
      // list order and popped afterwards in reverse. GP1, GP2 and FP are pushed only when
      // IsCalleeSavedRegister rejects their numbers.
      ArrayList astRegs = m_RegMan.GetRegisterList(RegisterType.None);

      if ( bExternal )
      {
        // Only save used registers. 
        foreach (IRegister it in astRegs )
        {
          if ( it.Usage > 0 && IsCalleeSavedRegister(it) == false)
            CodePush(it);
        }
        if (! IsCalleeSavedRegister(R_GP1) )
          CodePush(R_GP1);
        
        if (! IsCalleeSavedRegister(R_GP2) )
          CodePush(R_GP2);
        
        if (! IsCalleeSavedRegister(R_FP) )
        CodePush(R_FP);

        // With exception info, FP and the stack marker word are pushed just before the call and
        // occupy two consecutive slots.
        if ( bGenerateExceptionInfo == true )
        {
          CodePush(R_FP);
          CodeLoadConstant( CodegeneratorConstants.STACKMARKER32, TypeClass.DInt, R_TEMP_1 );
          CodePush(R_TEMP_1);
          CodeLoadConstant( 0, TypeClass.DInt, R_TEMP_1 );
        }

        // R_PARAM points past the parameter save area above the current SP.
        CodeAddImmediate(StackPointer, m_nMIPS_PRM_SAVEAREA, R_PARAM);
      }

      {
        // jalr: jumps to RegAddress and writes the return address into LR (rd 31).
        UInt32 uiInstruction = 0;
        Set_funct(ref uiInstruction, 9);
        Set_rs(ref uiInstruction, RegAddress.Num);
        Set_rd(ref uiInstruction, R_LR.Num);
        AppendInstruction(uiInstruction);
      }

      // The delay slot executes before the callee starts. On Linux it copies the target address
      // into register 25; elsewhere it is a NOP. Register 25 is not callee-saved either way, so
      // the floating data cache is dropped.
      if ( m_RTS_OS == RTSOperatingSystem.Linux )
      {
        CodeMove(RegAddress, R_GP_FLOATING);
      }
      else
      {
        AppendInstruction(MIPS_NOP);
      }
      
      m_globaldatainfo.Invalidate();

      if ( bExternal )
      {
        // Trace with counter c before the call: FP went to FP-c and the marker to FP-(c+4),
        // leaving c+8. Stepping back 4 and pushing R_IP overwrites the marker slot and returns to
        // c+8. Subtracting 8 then releases both slots, leaving c.
        if (bGenerateExceptionInfo == true)
        {
          m_nStackPtrCurrent -= 4;
          CodePush(R_IP);

          m_nStackPtrCurrent -= 8;
        }

        if ( ! IsCalleeSavedRegister(R_FP) )
          CodePop(R_FP);

        if ( ! IsCalleeSavedRegister(R_GP2) )
          CodePop(R_GP2);

        if ( ! IsCalleeSavedRegister(R_GP1) )
          CodePop(R_GP1);

       // Pops run in the reverse of the push order above, so each register returns from its own
       // slot.
       for (int nCount = astRegs.Count - 1; nCount >= 0; --nCount)
       {
         IRegister reg = astRegs[nCount] as IRegister;
         
         if ( reg.Usage > 0 && IsCalleeSavedRegister(reg) == false)
           CodePop( reg );
       }
      }
    }

    // Load a constant into a register
    public void CodeLoadConstant(long l, TypeClass tc, IRegister RegDest)
    {
      // The 64-bit value is split into words. Bool becomes 1 for any nonzero value and 0
      // otherwise. Other types load the low word, and 64-bit types also load the high word into
      // the partner register. None of these loads is relocated.
      Int64Union convert = new Int64Union();
      convert.m_long = l;

      Assert(Adapter.IsScalar(tc), "Unknown constant type");

      switch ( tc )
      {
        case TypeClass.Bool:
          {
            byte val = 0;
            if (convert.m_ulong != 0)
              val = 1;

            CodeLoadConstant( val, RegDest, false, -1);
            return;
          }
        default:
          CodeLoadConstant( convert.m_uint0, RegDest, false, -1 );
          if ( Adapter.IsLType(tc) )
            CodeLoadConstant( convert.m_uint1, RegDest.PartnerReg, false, -1 );
          break;
      }
    }


    public void CodeLoadConstant(string st, TypeClass tc, IRegister RegDest)
    {
      // String constants are placed inline in the code. LR is parked in R_TEMP_1, then bgezal with
      // rs 0 (always taken) links LR to the word after its delay slot, where the string bytes
      // begin, and branches past them. The offset counts from the delay slot: a 12-byte string
      // gives (12+4)/4 = 4, skipping the NOP and the data. LR then hands the address to RegDest
      // and is restored.
      CodeMove(R_LR, R_TEMP_1);

      StringConstantEntry sce = null;
      // String uses the system default encoding; any other type class is encoded as UTF-16 through
      // Encoding.Unicode.
      if ( tc == TypeClass.String )
      {
        sce = new StringConstantEntry( st, System.Text.Encoding.Default );
      }
      else
      {
        System.Text.Encoding enc = System.Text.Encoding.Unicode;
        sce = new StringConstantEntry( st, enc );
      }

      UInt32 uiInstruction = 0;
      Set_op( ref uiInstruction, 1 );
      Set_rt( ref uiInstruction, 17 ); //bgezal
      Set_immediate ( ref uiInstruction, (ushort)((sce.CodeSize + 4) >> 2) );

      AppendInstruction( uiInstruction );
      AppendInstruction( MIPS_NOP );

      (m_code as IRiscCompiledCode).AppendEntry( sce );

      CodeMove(R_LR, RegDest);
      CodeMove(R_TEMP_1, R_LR);
    }


    public void CodeGenerateAbsoluteCallRelocation( IRegister RegDest, int nSignatureId )
    {
      // Emits a lui/ori pair with zero immediates into RegDest and marks the lui with a call
      // relocation, leaving both halves to receive the target's address later.
      uint uiInstruction = 0;
      Set_op( ref uiInstruction, 15 );
      Set_rt( ref uiInstruction, RegDest.Num );
      Set_immediate( ref uiInstruction, 0 );
      InstructionEntry ins = AppendInstruction( uiInstruction );

      uiInstruction = 0;
      Set_op( ref uiInstruction, 13 );
      Set_rs( ref uiInstruction, RegDest.Num );
      Set_rt( ref uiInstruction, RegDest.Num );
      Set_immediate( ref uiInstruction, 0 );
      AppendInstruction( uiInstruction );

      ins.SetCallRelocation( nSignatureId );
    }


    // Load a value with register indirect adressing from memory
    public void CodeLoad( TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale )
    {
      int iShift;

      // A scale of 2, 4 or 8 becomes a left shift by 1, 2 or 3 of the index into R_TEMP_1; a scale
      // of 1 or less uses the index as is.
      if (nScale > 1)
      {
        Assert(RegIndex != null, "No index register");

        iShift = 0;
        switch (nScale)
        {
          case 2:
            iShift = 1;
            break;
          case 4:
            iShift = 2;
            break;
          case 8:
            iShift = 3;
            break;
          default:
            Assert(false, "Unknown scale");
            break;
        }

        CodeShiftImmediate(RegIndex, R_TEMP_1, iShift, true, true);
        RegIndex = R_TEMP_1;
      }

      // The fit test uses offset+4 so the second word of an 8-byte access is reachable too.
      // Example: offset 32764 fits alone, but 32764+4 does not, so the address is built in
      // R_TEMP_2.
      bool fitsInImmediate = FitsInSignedImmediate((uint)nOffset+4);

			// With an index or a large offset, the full address is formed in R_TEMP_2 and the
			// displacement becomes 0. R_TEMP_1 may already hold the scaled index, which is why a
			// second scratch register is used.
			if (RegIndex != null || fitsInImmediate == false)
			{
        if ( fitsInImmediate == false )
        {
          CodeLoadConstant( (uint)nOffset, R_TEMP_2, false, -1 );
          nOffset = 0;

          if ( RegIndex != null )
            CodeOperator( Operator.PLUS, TypeClass.Pointer, R_TEMP_2, RegIndex, ref R_TEMP_2 );

          CodeOperator( Operator.PLUS, TypeClass.Pointer, R_TEMP_2, RegBase, ref R_TEMP_2 );
        }
        else
        {
          CodeOperator( Operator.PLUS, TypeClass.Pointer, RegIndex, RegBase, ref R_TEMP_2 );
        }
				RegBase = R_TEMP_2;
			}

			int nSize = Adapter.GetTypeSize(tc);
			bool bIsSigned = Adapter.IsSigned(tc);
			uint uiOperator = 0;
			uint uiInstruction = 0;

			// Opcode by size: 1 byte lb/lbu, 2 bytes lh/lhu, chosen by signedness, and 4 or 8
			// bytes lw. Size 0 is treated as a byte.
			switch ( nSize )
			{
        case 0:
        case 1:
          if (bIsSigned)
            uiOperator = 32;
          else
            uiOperator = 36;
          break;
        case 2:
          if (bIsSigned)
            uiOperator = 33;
          else
            uiOperator = 37;
          break;
        case 4:
        case 8:
          uiOperator = 35;
          break;
        default:
          Assert(false, "Unknown type size");
					break;
      }

      Set_op( ref uiInstruction, uiOperator );
      Set_rs( ref uiInstruction, RegBase.Num );
      Set_rt( ref uiInstruction, RegDest.Num );
      Set_immediate( ref uiInstruction, (ushort)nOffset );
      AppendInstruction( uiInstruction );
      
      // An 8-byte value takes a second lw at offset+4 into the partner register, reusing the
      // already encoded base.
      if ( nSize == 8 )
      {
        Set_rt( ref uiInstruction, RegDest.PartnerReg.Num );
        Set_immediate( ref uiInstruction, (ushort)(nOffset+4) );
        AppendInstruction( uiInstruction );
      }
    }

    // Store a value with register indirect adressing from memory
    public void CodeStore( TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegSrc, int nScale )
    {
      int iShift;

      if (nScale > 1)
      {
        Assert(RegIndex != null, "No index register");

        iShift = 0;
        switch (nScale)
        {
          case 2:
            iShift = 1;
            break;
          case 4:
            iShift = 2;
            break;
          case 8:
            iShift = 3;
            break;
          default:
            Assert(false, "Unknown scale");
            break;
        }

        CodeShiftImmediate(RegIndex, R_TEMP_1, iShift, true, true);
        RegIndex = R_TEMP_1;
      }

      bool fitsInImmediate = FitsInSignedImmediate((uint)nOffset+4);

      if (RegIndex != null || fitsInImmediate == false)
      {
        if ( fitsInImmediate == false )
        {
          CodeLoadConstant( (uint)nOffset, R_TEMP_2, false, -1 );
          nOffset = 0;

          if ( RegIndex != null )
            CodeOperator( Operator.PLUS, TypeClass.Pointer, R_TEMP_2, RegIndex, ref R_TEMP_2 );

          CodeOperator( Operator.PLUS, TypeClass.Pointer, R_TEMP_2, RegBase, ref R_TEMP_2 );
        }
        else
        {
          CodeOperator( Operator.PLUS, TypeClass.Pointer, RegIndex, RegBase, ref R_TEMP_2 );
        }
        RegBase = R_TEMP_2;
      }

      int nSize = Adapter.GetTypeSize(tc);
      uint uiOperator = 0;
      uint uiInstruction = 0;

      // Stores mirror CodeLoad with sb, sh or sw and a second sw at offset+4 for 8-byte values.
      // Signedness is not needed because only the low bits are written.
      switch ( nSize )
      {
        case 0:
        case 1:
          uiOperator = 40;
          break;
        case 2:
          uiOperator = 41;
          break;
        case 4:
        case 8:
          uiOperator = 43;
          break;
        default:
          Assert(false, "Unknown type size");
          break;
	    }

      Set_op( ref uiInstruction, uiOperator );
      Set_rs( ref uiInstruction, RegBase.Num );
      Set_rt( ref uiInstruction, RegSrc.Num );
      Set_immediate( ref uiInstruction, (ushort)nOffset );
      AppendInstruction( uiInstruction );
      
      if ( nSize == 8 )
      {
        Set_rt( ref uiInstruction, RegSrc.PartnerReg.Num  );
        Set_immediate( ref uiInstruction, (ushort)(nOffset+4) );
        AppendInstruction( uiInstruction );
      }
    }

    // Load the address of a referenced variable 
    public void CodeLoadAddress( IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale )
    {
      if (nScale > 1)
      {
        Assert(RegIndex != null, "No index register");
      }

      // With an index, RegDest first receives base plus the scaled index and then serves as the
      // base for the offset step.
      if (RegIndex != null)
      {
        if (nScale > 1)
        {
          int iShift = 0;
          switch (nScale)
          {
            case 2:
              iShift = 1;
              break;
            case 4:
              iShift = 2;
              break;
            case 8:
              iShift = 3;
              break;
            default:
              Assert(false, "Unknown scale");
              break;
          }
          CodeShiftImmediate(RegIndex, R_TEMP_1, iShift, true, true);
          RegIndex = R_TEMP_1;
        }

        CodeOperator( Operator.PLUS, TypeClass.DInt, RegBase, RegIndex, ref RegDest );
        RegBase = RegDest;
      }

      // Nothing is emitted when the offset is 0 and the base already is RegDest. Otherwise addiu
      // adds the offset, or R_TEMP_1 holds it when it exceeds 16 bits. With offset 0 and a
      // different base, the addiu acts as a move.
      if (nOffset != 0 || RegBase != RegDest)
      {
        if ( ! FitsInSignedImmediate( (uint)nOffset ) )
        {
          CodeLoadConstant( (uint)nOffset, R_TEMP_1, false, -1 );
          CodeOperator( Operator.PLUS, TypeClass.Pointer, RegBase, R_TEMP_1, ref RegDest );
          return;
        }

        CodeAddImmediate( RegBase, nOffset, RegDest );
      }
    }

    // Generate an terminal operation
    public void CodeOperator( Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest )
    {
      // Handle MOVEREF
      if ( op == Operator.MOVEREF )
      {
        // MOVEREF reads coprocessor-0 register 9 with mfc0 into the low word and clears the
        // partner, giving a 64-bit result.
        UInt32 uiReadCount = 0x40004800; // mfc0 rt, $9
        Set_rt( ref uiReadCount, RegDest.Num  );
  		AppendInstruction( uiReadCount );
        
        CodeMove(R_0, RegDest.PartnerReg);
        return;
      }
      
      // Logical and comparison operators accept 64-bit types but not reals; SEL accepts anything,
      // and every other operator rejects both reals and 64-bit types.
      switch ( op )
      {
        case Operator.OR:
        case Operator.ORW:
        case Operator.XOR:
        case Operator.XORW:
        case Operator.AND:
        case Operator.ANDW:
        case Operator.NOT:
        case Operator.EQ:
        case Operator.NE:
        case Operator.LT:
        case Operator.GT:
        case Operator.GE:
        case Operator.LE:
            Assert(!Adapter.IsReal(tc), "Operator not defined for type");
            break;
        case Operator.SEL:
            break;
        default:
          Assert(!Adapter.IsReal(tc) && !Adapter.IsLType(tc), "Operator not defined for type");
					break;
      }

      // The common R-type fields rs, rt and rd are filled in advance; cases that need another
      // layout start again from zero.
      uint uiInstruction = 0;
      Set_rs( ref uiInstruction, Reg1.Num );
      
      if (Reg2 != null)
        Set_rt( ref uiInstruction, Reg2.Num );
      
      if (RegDest != null)
        Set_rd( ref uiInstruction, RegDest.Num );
      
      switch ( op )
      {
        // Increment treats the memory at Reg1 as a 32-bit counter kept in two halfwords, the high
        // half at offset 0 and the low half at offset 4. It combines them, adds Reg2, and writes
        // the low 16 bits back to offset 4 and the upper 16 bits to offset 0. Example: halves
        // 0x0001 and 0xFFFF plus 1 give 0x00020000, so offset 4 gets 0 and offset 0 gets 2.
        case Operator.Increment:
        {
          IRegister RegHigh = AllocateRegister( TypeClass.Pointer );
          IRegister RegLow = AllocateRegister( TypeClass.Pointer );
          CodeLoad( TypeClass.UInt16, Reg1, null, 0, RegHigh, -1 );
          CodeShiftImmediate( RegHigh, RegHigh, 16, true, true );
          CodeLoad( TypeClass.UInt16, Reg1, null, 4, RegLow, -1 );
          CodeOperator( Operator.OR, TypeClass.DInt, RegHigh, RegLow, ref RegHigh );
          CodeOperator( Operator.PLUS, TypeClass.Pointer, Reg2, RegHigh, ref RegHigh );
          CodeStore( TypeClass.UInt16, Reg1, null, 4, RegHigh, -1 );
          CodeShiftImmediate( RegHigh, RegHigh, 16, false, true );
          CodeStore( TypeClass.UInt16, Reg1, null, 0, RegHigh, -1 );
          FreeRegister( RegHigh );
          FreeRegister( RegLow );
          return;
        }

        case Operator.MsgCtrl:
          Assert(false, "Operator TestAndSet not implemented");
          return;


        // addu and subu (funct 33 and 35) do not trap on overflow, so results wrap around.
        case Operator.PLUS:
        case Operator.T_Plus:
          Set_funct(ref uiInstruction, 33);
          AppendInstruction(uiInstruction);
          return;

        case Operator.MINUS:
        case Operator.T_Minus:
          Set_funct(ref uiInstruction, 35);
          AppendInstruction(uiInstruction);
          return;

        // mult or multu by signedness, then mflo copies the low 32 bits of the product into
        // RegDest; the high word in HI is not used.
        case Operator.ASTERISK:
        case Operator.T_Mul:
          uiInstruction = 0;
          Set_rs( ref uiInstruction, Reg1.Num );
          Set_rt( ref uiInstruction, Reg2.Num );

          if( Adapter.IsSigned(tc) )
          	Set_funct(ref uiInstruction, 24);         
          else
	          Set_funct(ref uiInstruction, 25);         
		  
          AppendInstruction(uiInstruction);
		  
          uiInstruction = 0;
          Set_funct(ref uiInstruction, 18);
          Set_rd( ref uiInstruction, RegDest.Num );
          AppendInstruction(uiInstruction);
          return;

        case Operator.SLASH:
        case Operator.T_Div:
          uiInstruction = 0;
          Set_rs( ref uiInstruction, Reg1.Num );
          Set_rt( ref uiInstruction, Reg2.Num );
          if( Adapter.IsSigned(tc) )
	          Set_funct(ref uiInstruction, 26);
          else
	          Set_funct(ref uiInstruction, 27);
          AppendInstruction(uiInstruction);

		  if (bVersionGreaterEqualV33020)
		  {
			  uiInstruction = 0;
			  Set_op(ref uiInstruction, 5);
			  Set_rs(ref uiInstruction, R_0.Num);
			  Set_rt(ref uiInstruction, Reg2.Num);
			  Set_immediate(ref uiInstruction, 2);
			  AppendInstruction(uiInstruction);

			  AppendInstruction(MIPS_NOP);
			  AppendInstruction((7u << 16) | 13); // break 7
		  }

          uiInstruction = 0;
          Set_funct(ref uiInstruction, 18);
          Set_rd( ref uiInstruction, RegDest.Num );
          AppendInstruction(uiInstruction);

          return;

        case Operator.AND:
        case Operator.ANDW:
        case Operator.OR:
        case Operator.ORW:
        case Operator.XOR:
        case Operator.XORW:
          // For 64-bit types the same bitwise operation is repeated on the partner registers for
          // the high word.
          CodeBoolOp(Reg1, Reg2, RegDest, op );
          if ( Adapter.IsLType( tc ) )
            CodeBoolOp(Reg1.PartnerReg, Reg2.PartnerReg, RegDest.PartnerReg, op );
          return;

        case Operator.NE:
        case Operator.EQ:
          if ( Adapter.IsString(tc) )
          {
            FrontEnd.CodeStringCompare(op, tc, Reg1, Reg2, ref RegDest);
            return;	
          }

          if ( Adapter.IsLType(tc) )
          {
      FrontEnd.CodeLIntegerCompare(op, tc, Reg1, Reg2, ref RegDest);
            return;
          }

          // The XOR is zero exactly when the operands match. For EQ, sltiu RegDest, RegDest, 1
          // then yields 1 for zero; for NE, sltu RegDest, $0, RegDest yields 1 for nonzero.
          CodeOperator( Operator.XOR, tc, Reg1, Reg2, ref RegDest );

          uiInstruction = 0;
          if (op == Operator.EQ || op == Operator.Equal )
	    CodeSetOnLessThanImmediate( RegDest, 1, RegDest, false);
          else
	    CodeSetOnLessThan( R_0, RegDest, RegDest, false );

          return;

        case Operator.GE:
        case Operator.GT:
        case Operator.LE:
        case Operator.LT:
        {
          if ( Adapter.IsString(tc) )
          {
            FrontEnd.CodeStringCompare(op, tc, Reg1, Reg2, ref RegDest);
            return;	
          }

          if ( Adapter.IsLType(tc) )
          {
            FrontEnd.CodeLIntegerCompare(op, tc, Reg1, Reg2, ref RegDest);
            return;
          }

          // All four orderings reuse set-on-less-than. GT swaps the operands (a>b as b<a), GE
          // inverts a<b, and LE inverts b<a, the inversion being xori with 1. Example: LE with a=3
          // and b=5 computes 5<3 = 0, and xori turns it into 1.
          bool bInverse  = false;
          bool bChange = false;

          switch ( op )
          {
            case Operator.LT:
              bInverse = false;
              bChange = false;
              break;
            case Operator.GT:
              bInverse = false;
              bChange = true;
              break;
            case Operator.GE:
              bInverse = true;
              bChange = false;
              break;
            case Operator.LE:
              bChange  = true;
              bInverse = true;
              break;
          }

          IRegister rReg1 = Reg1;
          IRegister rReg2 = Reg2;

          if (bChange)
          {
            rReg1 = Reg2;
            rReg2 = Reg1;
          }

          if ( ! Adapter.IsSigned( tc ) )
	    CodeSetOnLessThan( rReg1, rReg2, RegDest, false );
          else
	    CodeSetOnLessThan( rReg1, rReg2, RegDest, true );

          if (bInverse )
          {
            uiInstruction = 0;
            Set_op( ref uiInstruction, 14 );  //xori
            Set_rs( ref uiInstruction, RegDest.Num );
            Set_rt( ref uiInstruction, RegDest.Num );
            Set_immediate( ref uiInstruction, 1 );
            AppendInstruction( uiInstruction );
          }

          return;
        }

        // Bool and Byte use logical negation: sltiu with 1 gives 1 only for zero. Other types use
        // nor with itself, and narrower types are masked back afterwards. Example: Word 0x00FF
        // becomes 0xFFFFFF00, then 0xFF00 after andi with 0xFFFF.
        case Operator.NOT:
          if ( tc == TypeClass.Bool || tc == TypeClass.Byte )
          {
            CodeSetOnLessThanImmediate( Reg1, 1, RegDest, false );
            return;
          }
          CodeBoolOp( Reg1, Reg1, RegDest, op );
          if ( ! Adapter.IsLType( tc )  )
            CodeZeroExtend( RegDest, tc );

          if ( Adapter.IsLType( tc ) )
            CodeBoolOp( Reg1.PartnerReg, Reg1.PartnerReg, RegDest.PartnerReg, op );
          return;

        // CodeJump with bJumpIfFalse false branches when Reg2 is nonzero, which reaches the
        // division. A zero divisor falls through, sets RegDest to 0 and jumps to the end. The
        // remainder comes from HI through mfhi (funct 16). Example: 7 MOD 0 gives 0 and 7 MOD 3
        // gives 1.
        case Operator.Mod:
        {
          uiInstruction = 0;
          string szEqualNull = Adapter.MakeUniqueLabel( "__MOD_LABEL_" );
          CodeJump( Reg2, szEqualNull, false );
          CodeMove(R_0, RegDest);
          string stEnd = Adapter.MakeUniqueLabel( "__MOD_LABEL_END" );
          CodeJump( stEnd );
          DefineLabel(szEqualNull);

          if ( Adapter.IsSigned( tc) )
          {
            Set_funct( ref uiInstruction, 26 );
            Set_rs ( ref uiInstruction, Reg1.Num );
            Set_rt ( ref uiInstruction, Reg2.Num );
          }
          else
          {
            Set_funct( ref uiInstruction, 27 );
            Set_rs ( ref uiInstruction, Reg1.Num );
            Set_rt ( ref uiInstruction, Reg2.Num );
          }
          AppendInstruction( uiInstruction );

          uiInstruction = 0;
          Set_funct( ref uiInstruction, 16 );
          Set_rd( ref uiInstruction, RegDest.Num );
          AppendInstruction( uiInstruction );

          DefineLabel(stEnd);
          return;
        }        
        
        case Operator.SEL:
          FrontEnd.CodeSel(tc, Reg1, Reg2, RegDest);
        return;

        // MIN and MAX are generated in place by the front end, so the destination must be Reg1.
        case Operator.Min:
        case Operator.Max:
          Assert( (Reg1 == RegDest), "Wrong destination register");
          FrontEnd.CodeMinMax( op, tc, Reg1, Reg2 );
          return;

        // bgez Reg1 (op 1, rt 1) with offset 2 skips the delay-slot NOP and the subtraction when
        // Reg1 is not negative; otherwise RegDest becomes 0 - Reg1.
        case Operator.Abs:
          uiInstruction = 0;
          Set_op( ref uiInstruction, 1);
          Set_rt( ref uiInstruction, 1);
          Set_rs( ref uiInstruction, Reg1.Num );
          Set_immediate( ref uiInstruction, 2 );
          AppendInstruction( uiInstruction );
          AppendInstruction( MIPS_NOP );
          CodeOperator( Operator.T_Minus, tc, R_0, Reg1, ref RegDest );
          return;

        // sllv, srlv and srav take the value in rt and the shift count in rs, hence Reg1 goes into
        // rt. Left shifts of Int and SInt are sign-extended afterwards, so bits above the type
        // width become copies of its sign bit.
        case Operator.ShiftLeft:
          uiInstruction = 0;
          Set_rt( ref uiInstruction, Reg1.Num );
          Set_rs( ref uiInstruction, Reg2.Num );
          Set_rd( ref uiInstruction, RegDest.Num );
          Set_funct( ref uiInstruction, 4 ); //sllv
          AppendInstruction( uiInstruction );

          if ( tc == TypeClass.Int || tc == TypeClass.SInt )
            CodeSignExtend( RegDest, tc );
          return;

        case Operator.ShiftRight:
          uiInstruction = 0;
          Set_rt( ref uiInstruction, Reg1.Num );
          Set_rs( ref uiInstruction, Reg2.Num );
          Set_rd( ref uiInstruction, RegDest.Num );
          if ( Adapter.IsSigned( tc ) )
            Set_funct( ref uiInstruction, 7 ); //srav
          else
            Set_funct( ref uiInstruction, 6 ); //srlv
          AppendInstruction( uiInstruction );
          return;
                
        // Rotation by a register count is a loop of one-bit rotations: while Reg2 is above 0, Reg1
        // rotates by one and Reg2 drops by one. Reg2 is therefore consumed and ends at 0 when it
        // started positive. The result is then sign- or zero-extended to the type width.
        case Operator.Rol:
        case Operator.Ror:
        {
	        Assert(Reg1 == RegDest, "Wrong destination register");
          string szROLStart = Adapter.MakeUniqueLabel( "__ROL_START" );
          string szROLEnd = Adapter.MakeUniqueLabel( "__ROL_END" );

          DefineLabel( szROLStart );
      		
          IRegister RegTemp = AllocateRegister( tc );
          CodeOperator( Operator.LE, TypeClass.Pointer, Reg2, R_0, ref RegTemp );
          CodeJump( RegTemp, szROLEnd, false );
          FreeRegister( RegTemp );

          if ( op == Operator.Rol )
            CodeRotate(Reg1, tc, true);
          else
            CodeRotate(Reg1, tc, false);

          CodeAddImmediate( Reg2, -1, Reg2 );
          CodeJump( szROLStart );
          DefineLabel( szROLEnd );

          if ( Adapter.IsSigned( tc ) )  
            CodeSignExtend( Reg1, tc );
          else
            CodeZeroExtend( Reg1, tc );

          return;
        }
        default:
          Assert( false, "Operator not defined" );
          return;
      }
    }

    // Generate an terminal operation with a constants
    public bool CodeOperatorConst(Operator op, TypeClass tc, IRegister Reg1, long l, ref IRegister RegDest, bool bOp1IsConst )
    {
      Int64Union convert = new Int64Union();
      convert.m_long = l;

      // Returns false whenever the constant form cannot be used, leaving the caller to load the
      // constant and use CodeOperator. A constant first operand is accepted only for commutative
      // operators, and reals and non-scalars are never handled here.
      if ( bOp1IsConst && Adapter.IsCommutative( op ) == false)
        {
          return false;
        }

      if (  Adapter.IsScalar( tc ) == false || Adapter.IsReal( tc ) )
      {
          return false;
      }

      bool bIsLType= Adapter.IsLType(tc);
      // For non-64-bit types, the constant must be a sign extension into 64 bits, with a high word
      // of 0 or all ones.
      if ( bIsLType == false )
        Assert( convert.m_uint1 == 0 || convert.m_uint1 == UInt32.MaxValue, "Invalid constant" );

      uint uiInstruction = 0;

      switch ( op )
      {
        case Operator.PLUS:
        case Operator.T_Plus:
          {
            if ( bIsLType)
              return false;

            // Example: x + 100 becomes addiu x, 100, while x + 40000 returns false. Subtraction
            // adds the negated constant, so x - 10 becomes addiu x, -10.
            if (FitsInSignedImmediate(convert.m_uint0))
            {
              CodeAddImmediate( Reg1, convert.m_int0, RegDest );
              return true;
            }
            return false;
          }
        case Operator.MINUS:
        case Operator.T_Minus:
          {
            if ( bIsLType)
              return false;

            if ( FitsInSignedImmediate( (uint)(convert.m_int0 * -1) ) )
            {
              CodeAddImmediate( Reg1, convert.m_int0 * -1, RegDest );
              return true;
            }
            return false;
          }

        case Operator.ShiftLeft:
        {
          if ( bIsLType)
            return false;

          // The shift amount is the low 16 bits of the constant; left shifts of Int and SInt are
          // sign-extended as in CodeOperator.
          CodeShiftImmediate( Reg1, RegDest, convert.m_short0, true, false );

          if ( tc == TypeClass.Int || tc == TypeClass.SInt )
            CodeSignExtend( RegDest, tc );

          return true;
        }

        case Operator.ShiftRight:
        {
          if ( bIsLType)
            return false;

          if ( Adapter.IsSigned(tc) )
            CodeShiftImmediate( Reg1, RegDest, convert.m_short0, false, false );
          else
            CodeShiftImmediate( Reg1, RegDest, convert.m_short0, false, true );
          return true;
        }


        case Operator.AND:
        case Operator.ANDW:
        case Operator.OR:
        case Operator.ORW:
        case Operator.XOR:
        case Operator.XORW:
        {
          // andi, ori and xori zero-extend their 16-bit immediate, so only constants from 0 to
          // 0xFFFF qualify. For 64-bit types the high word is then combined with 0, which clears
          // it for AND and keeps it for OR and XOR.
          if ( (convert.m_ulong & 0xffff) != convert.m_ulong )
            return false;

          Set_rt( ref uiInstruction, RegDest.Num );
          Set_rs( ref uiInstruction, Reg1.Num );
          Set_immediate( ref uiInstruction, convert.m_ushort0 );
          switch ( op )
          {
            case Operator.AND:
            case Operator.ANDW:
              Set_op( ref uiInstruction,  12);
              break;
            case Operator.OR:
            case Operator.ORW:
              Set_op( ref uiInstruction,  13);
              break;
            case Operator.XOR:
            case Operator.XORW:
              Set_op( ref uiInstruction,  14);
              break;
            default:
              Assert( false, "Wrong operator");
              break;
          }
          AppendInstruction( uiInstruction );

          if ( bIsLType)
          {
              ms_Int64Union.m_ulong = 0;
              IRegister RegDest2 = RegDest.PartnerReg;
              CodeOperatorConst( op, TypeClass.DInt, Reg1.PartnerReg, ms_Int64Union.m_long, ref RegDest2, bOp1IsConst );

              if ( RegDest2 != RegDest.PartnerReg )
                RegDest.PartnerReg = RegDest2;
          }

          return true;
        }	

        case Operator.NE:
        case Operator.EQ:
        {
          // EQ and NE with a constant subtract it with addiu, then test the difference for zero
          // exactly as CodeOperator does.
          if ( bIsLType)
            return false;

          if ( ! FitsInSignedImmediate ( (uint)(convert.m_uint0 * -1) ) ) 
            return false;

          CodeAddImmediate( Reg1, convert.m_int0 * -1, RegDest );
          uiInstruction = 0;

          if (op == Operator.EQ || op == Operator.Equal)
					  CodeSetOnLessThanImmediate( RegDest, 1, RegDest, false );
          else
            CodeSetOnLessThan( R_0, RegDest, RegDest, false );

          return true;
        }

        case Operator.GE:
        case Operator.GT:
        case Operator.LE:
        case Operator.LT:
        {
          if ( bIsLType)
            return false;

          // Constant orderings use slti or sltiu against c or c+1: LT is x<c, GE inverts x<c, LE
          // is x<c+1, and GT inverts x<c+1. Example: x <= 5 emits slti x, 6. The adjusted value
          // must still fit 16 bits, and sltiu sign-extends its immediate before comparing
          // unsigned.
          bool bInverse  = false;
          bool bDec = false;

          switch ( op )
          {
            case Operator.LT:
              bDec = false;
              bInverse = false;
              break;
            case Operator.GT:
              bDec = true;
              bInverse = true;
              break;
            case Operator.GE:
              bDec = false;
              bInverse = true;
              break;
            case Operator.LE:
              bDec  = true;
              bInverse = false;
              break;
          }
          int nTemp = convert.m_int0;
          if ( bDec )
            nTemp++;

          if ( !  FitsInSignedImmediate( (uint) nTemp ) )
            return false;

          if ( ! Adapter.IsSigned( tc) )
            CodeSetOnLessThanImmediate( Reg1, (ushort)nTemp, RegDest, false );
          else
            CodeSetOnLessThanImmediate( Reg1, (ushort)nTemp, RegDest, true );

          if (bInverse )
          {
            uiInstruction = 0;
            Set_op( ref uiInstruction, 14 );  //xori
            Set_rs( ref uiInstruction, RegDest.Num );
            Set_rt( ref uiInstruction, RegDest.Num );
            Set_immediate( ref uiInstruction, 1 );
            AppendInstruction( uiInstruction );
          }

          return true;
        }
        default:
          return false;
      }
    }

    // generates a NOP
    public void CodeNop()
    {
      AppendInstruction( MIPS_NOP );
    }

    // generates a conversion.
    public IRegister CodeConvert( IRegister RegSrc, TypeClass tcFrom, TypeClass tcTo, bool bImplicit )
    {
      // Conversions work in place and always return RegSrc. Identity, Bool to Byte, Byte to Bool
      // and any 64-bit to 64-bit pair need no code.
      if ( tcFrom == tcTo ) 
        return RegSrc;

      if ( tcFrom == TypeClass.Bool && tcTo == TypeClass.Byte )
        return RegSrc;

      if ( tcFrom == TypeClass.Byte && tcTo == TypeClass.Bool )
        return RegSrc;

      // lint can be signed or unsigned but IEC don't want converted LINT=>LWORD/LTIME/LDT and vice versa
      if ( Adapter.IsLType( tcFrom ) && Adapter.IsLType( tcTo ) )
        return RegSrc;

      Assert( ! ( Adapter.IsReal( tcFrom ) || Adapter.IsReal( tcTo ) ), "Unsupported conversion type" );
      Assert( ( Adapter.IsScalar( tcFrom ) && Adapter.IsScalar( tcTo ) ), "Unsupported conversion type" );
      Assert( ( Adapter.IsString( tcFrom ) == false && Adapter.IsString( tcTo ) == false ), "Unsupported conversion type" );

      // to 64bit
      if ( Adapter.IsLType(tcTo))
      {
        // Widening to 64 bits handles only unsigned sources, by attaching a new partner register
        // set to zero; signed sources belong to the external helper that NeedsExternalFunctionCall
        // names.
        if ( Adapter.IsSigned(tcFrom) == true )
        {
          Assert(false, "Conversion must be done external");
          return RegSrc;
        }

        IRegister newReg = AllocateRegister(TypeClass.DInt);
        RegSrc.PartnerReg = newReg;
        CodeMove(R_0, newReg);

        return RegSrc;
      }

      // from 64bit to 32bit or less
      if ( Adapter.IsLType(tcFrom))
      {
        // Narrowing from 64 bits to Bool or Byte first ORs the halves, so a value with only high
        // bits set still counts as nonzero. The low word is then converted like a 32-bit value,
        // and the partner is freed and detached.
        switch ( tcTo )
        {
          case TypeClass.Bool:
          case TypeClass.Byte:
            CodeOperator( Operator.OR, TypeClass.DInt, RegSrc, RegSrc.PartnerReg, ref RegSrc );
            break;
        }

        if (Adapter.IsSigned(tcFrom) == true)
          CodeConvert(RegSrc, TypeClass.Pointer, tcTo, bImplicit); //use signed version
        else
          CodeConvert(RegSrc, TypeClass.DInt, tcTo, bImplicit);

        FreeRegister( RegSrc.PartnerReg );
        RegSrc.PartnerReg = null;

        return RegSrc;
      }

      // explicit conversion (CO: SRC_SGN, TRG_SGN)

      if ( bImplicit )
        return RegSrc;

      // Only explicit conversions between non-64-bit types reach this point; implicit ones return
      // the register unchanged. Converting to Bool or Byte normalizes the value to 0 or 1 with
      // sltu $0 < x, and so does converting from them.
      switch (tcTo)
      {
        case TypeClass.Bool:
        case TypeClass.Byte:
          switch ( tcFrom )
          {
            case TypeClass.WChar:
            case TypeClass.UInt16:
            case TypeClass.DInt:
            case TypeClass.SInt:
            case TypeClass.Int:
            case TypeClass.Pointer:
            case TypeClass.Word:
            case TypeClass.BCD:
            case TypeClass.UIntBCD:
            case TypeClass.UInt32:
            case TypeClass.DWord:
            case TypeClass.StringPtr:
            case TypeClass.Int32:
            case TypeClass.UniPtr:
            case TypeClass.Date:

             CodeSetOnLessThan(R_0, RegSrc, RegSrc, false);
              return RegSrc;
            default:
              Assert(false, "Unsupported conversion!");
              break;
          }
          break;
      
        case TypeClass.WChar:
        case TypeClass.UInt16:
        case TypeClass.DInt:
        case TypeClass.SInt:
        case TypeClass.Int:
        case TypeClass.Pointer:
        case TypeClass.Word:
        case TypeClass.BCD:
        case TypeClass.UIntBCD:
        case TypeClass.UInt32:
        case TypeClass.DWord:
        case TypeClass.StringPtr:
        case TypeClass.Int32:
        case TypeClass.UniPtr:
        case TypeClass.Date:
          switch ( tcFrom )
          {
            case TypeClass.Bool:
            case TypeClass.Byte:
              CodeSetOnLessThan(R_0, RegSrc, RegSrc, false);
              return RegSrc;

            case TypeClass.WChar:
            case TypeClass.UInt16:
            case TypeClass.DInt:
            case TypeClass.SInt:
            case TypeClass.Int:
            case TypeClass.Pointer:
            case TypeClass.Word:
            case TypeClass.BCD:
            case TypeClass.UIntBCD:
            case TypeClass.UInt32:
            case TypeClass.DWord:
            case TypeClass.StringPtr:
            case TypeClass.Int32:
            case TypeClass.UniPtr:
            case TypeClass.Date:

              // Widening: a signed source is sign-extended from its width, then masked to the
              // target width if the target is unsigned; an unsigned source is zero-extended.
              // Otherwise the value is extended from the target width. Example: Int -1 to UInt16
              // has equal sizes and masks to 0xFFFF, and DInt 70000 to Int keeps the low 16 bits,
              // 4464.
              int nFromSize = Adapter.GetTypeSize(tcFrom);
              int nToSize = Adapter.GetTypeSize(tcTo);
              bool bFromSigned  = Adapter.IsSigned(tcFrom);
              bool bToSigned    = Adapter.IsSigned(tcTo);
        	
              if ( nFromSize < nToSize ) // insert zeros or one-bits
              {
                if (bFromSigned)
                {
                  CodeSignExtend(RegSrc, tcFrom);
                  if (! bToSigned)
                    CodeZeroExtend(RegSrc, tcTo);
                }
                else
                {
                  CodeZeroExtend(RegSrc, tcFrom);
                }

                return RegSrc;
              }

              if (bToSigned)
              	CodeSignExtend(RegSrc, tcTo);
              else
              CodeZeroExtend(RegSrc, tcTo);
        	
              return RegSrc;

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


     public IRiscJumpTable CreateJumpTable( TypeClass tc, long lStart, long lEnd )
     {
        // Declines 64-bit selectors, and tables whose size in words plus one does not fit a signed
        // 16-bit branch offset, because CodeJumpTable branches over the table with bgezal.
        if ( Adapter.IsLType( tc) )
          return null;

        JumpTable jt = new JumpTable(tc, lStart, lEnd);

        if ( FitsInSignedImmediate( ( (jt.CodeSize + 4) >> 2) ) == false )
          return null;

        return jt;
      }

     public void CodeJumpTable( IRegister RegSwitch, IRiscJumpTable rjt )
     {
       JumpTable jt = rjt as JumpTable;
       TypeClass tc = jt.TypeClass;

       Assert(Adapter.IsLType(tc) == false, "64 bit data types not support for a jump table");

       string szEndJT = m_adapter.MakeUniqueLabel( "END_JT" );

       // The selector is rebased so the first case is 0, with an addiu when the start value fits
       // and a loaded constant otherwise.
       IRegister RegDelta2 = RegSwitch;
       if (jt.Start != 0)
       {
        RegDelta2 = AllocateRegister( tc );
        if (!CodeOperatorConst( Operator.MINUS, tc, RegSwitch, jt.Start, ref RegDelta2, false))
        {
          CodeLoadConstant( jt.Start, tc, RegDelta2 );
          CodeOperator( Operator.MINUS, tc, RegSwitch, RegDelta2, ref RegDelta2 );
        }

       }


       // An unsigned compare against Length-1 catches both ends, because a selector below Start
       // wraps to a huge unsigned value. A result of 1 means out of range and jumps to the end
       // label. Example: Start 10, Length 5 and selector 8 give 0xFFFFFFFE, which is greater than
       // 4.
       IRegister RegDelta3 = AllocateRegister( tc );
       if(! CodeOperatorConst( Operator.GT, TypeClass.UInt32, RegDelta2, jt.Length - 1, ref RegDelta3, false ) )
         Assert(false, "Jumptable too big");

       CodeJump( RegDelta3, szEndJT, false );

			 // The table address is found like an inline string: LR is parked in RegDelta3, bgezal
			 // over the table links LR to the table's first byte, and the address then moves to
			 // RegDelta1 before LR is restored.
			 CodeMove(R_LR, RegDelta3);

       UInt32 uiInstruction = 0;

       Set_op(ref uiInstruction, 1);
       Set_rt(ref uiInstruction, 17);
       Set_immediate(ref uiInstruction, (ushort)((jt.CodeSize + 4) >> 2));

       Assert( FitsInSignedImmediate( ((jt.CodeSize + 4) >> 2 ) ), "Jumptable too big");

      AppendInstruction(uiInstruction);
      AppendInstruction(MIPS_NOP);

       (m_code as IRiscCompiledCode).AppendEntry( jt );

       jt.UseLabels(m_code);

       IRegister RegDelta1 = AllocateRegister( tc );
			 CodeMove(R_LR, RegDelta1);
       CodeMove(RegDelta3, R_LR);

       // Loads entry index*4 and adds it to the table start, so entries hold offsets relative to
       // the table; jr then jumps there with a NOP in its delay slot.
       CodeLoad( TypeClass.Pointer, RegDelta1, RegDelta2, 0, RegDelta3, 4 );
       CodeOperator( Operator.PLUS, TypeClass.Pointer, RegDelta1, RegDelta3, ref RegDelta1 );

       uiInstruction = 0;
       Set_rs(ref uiInstruction, RegDelta1.Num);
       Set_funct(ref uiInstruction, 8);

       AppendInstruction(uiInstruction);
       AppendInstruction(MIPS_NOP);

       DefineLabel( szEndJT );

       if ( RegDelta2 != RegSwitch )
         FreeRegister( RegDelta2 );

       FreeRegister( RegDelta1 );
       FreeRegister( RegDelta3 );

     }


    // Move a value from one register to another 
    public void CodeMove(IRegister RegSource, IRegister RegDest)
    {
      if (RegSource == RegDest)
        return;

      // A move is encoded as or RegDest, RegSource, $0. A 64-bit source also moves its partner,
      // which the destination must have.
      this.CodeBoolOp( RegSource, R_0, RegDest, Operator.OR );
      
      if ( RegSource.PartnerReg != null )
      {
        Assert( RegDest.PartnerReg != null, "Incompatible register type" );
        CodeMove( RegSource.PartnerReg, RegDest.PartnerReg );
      }
    }

    // Increments a register.
    public void  CodeIncrement( IRegister Reg, byte byCount )
    {
      // Only for 32-bit registers; byCount is at most 255, so it always fits the addiu immediate.
      Assert(Reg.PartnerReg == null, "Operator not defined for 64 bit");
      CodeAddImmediate( Reg, byCount, Reg );
    }

    // Copy data from one area to another
    public void CodeMemcopy( IRegister RegSrc, IRegister RegDest, UInt32 count)
    {
      FrontEnd.CodeMemcopy(RegSrc, RegDest, count);
    }

    public void CodeStringCopy( IRegister RegSrc, IRegister RegDest, UInt32 uiSize, TypeClass tc )
    {
      FrontEnd.CodeStringCopy(RegSrc, RegDest, uiSize, tc);
    }


    // Returns if a direct register bit access is possible
    public bool HasDirectAccess(TypeClass tc, Access access)
    {
      return false;
    }

    // Generate a direct register bit access
    public void CodeRegisterBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr)
    {
      Assert(nBitNr < 64 && nBitNr >= 0, "Bit number > 64" );
      // Bits 32 to 63 live in the partner register and are renumbered from 0. Example: bit 35 uses
      // the partner's bit 3.
      if ( nBitNr > 31 )
      {
        if ( access == Access.Read )
        {
          Assert(RegSrc.PartnerReg != null, "Register not allocated" );
          RegSrc = RegSrc.PartnerReg;
        }
        else
        {
          Assert(RegDest.PartnerReg != null, "Register not allocated" );
          RegDest = RegDest.PartnerReg;
        }
        nBitNr -= 32;
      }

      switch (access)
      {
        // Read isolates the bit by shifting it up to bit 31 and then logically down to bit 0.
        // Example: bit 3 shifts left by 28, then right by 31, leaving 0 or 1.
        case Access.Read:
          CodeShiftImmediate(RegSrc, RegDest, 31-nBitNr, true, true);
          CodeShiftImmediate(RegDest, RegDest, 31, false, true);
          break;

        case Access.Reset:
        case Access.Set:
        case Access.SetReset:
        {
          IRegister Reg = AllocateRegister(TypeClass.DInt);
          string szExit = Adapter.MakeUniqueLabel( "__SetResetLabel__" );

          // Set and Reset act only when RegSrc is true, because the jump skips them when it is
          // false. SetReset sets the bit for true and clears it for false. Example: bit 4 uses
          // mask 0x10 for setting and 0xFFFFFFEF for clearing.
          CodeJump( RegSrc, szExit, true );

          switch (access)
          {
            case Access.Set:
              ms_Int64Union.m_ulong = 0;
              ms_Int64Union.m_uint0 = (uint)(1 << nBitNr);
              CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DInt, Reg);
              CodeBoolOp(RegDest, Reg, RegDest, Operator.OR);
              DefineLabel( szExit );
              break;

            case Access.Reset:
              ms_Int64Union.m_ulong = 0;
              ms_Int64Union.m_uint0 = (uint)~(1 << nBitNr);
              CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DInt, Reg);
              CodeBoolOp(RegDest, Reg, RegDest, Operator.AND );
              DefineLabel( szExit );
              break;

            case Access.SetReset:
            {
              ms_Int64Union.m_ulong = 0;
              ms_Int64Union.m_uint0 = (uint)(1 << nBitNr);
              CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DInt, Reg);
              CodeBoolOp(RegDest, Reg, RegDest, Operator.OR);

              string szExit2 = Adapter.MakeUniqueLabel( "__SRBackendLabel2__" );
              CodeJump( szExit2 );

              DefineLabel( szExit );
              ms_Int64Union.m_ulong = 0;
              ms_Int64Union.m_uint0 = (uint)~(1 << nBitNr);
              CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DInt, Reg);
              CodeBoolOp(RegDest, Reg, RegDest, Operator.AND );

              DefineLabel( szExit2 );
              break;
            }
          }

          FreeRegister(Reg);
          break;
        }
      }
    }

    public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr)
    {
      Debug.Assert( false, "Use of obsolete function CodeMemoryBitAccess" );
    }

    // Generate a indirect register bit access
    public void  CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr, TypeClass tc)
    {
      Assert(false, "No direct memory access possible" );
    }

    // Allocate Stack for Firmware-Call
    public void CodeAllocateStack( Int32 nStackToCreate )
    {
  		Assert( (nStackToCreate % 4)==0, "Stack not aligned" );

		  // The size includes the parameter save area and is rounded up to 8 when alignment
		  // exceeds 4. Example: 12 bytes plus an 8-byte save area is 20, rounded to 24.
		  // CodeFreeStack computes the same size, so a matching pair leaves SP where it was.
		  UInt32 nStackSize = (UInt32)(nStackToCreate + m_nMIPS_PRM_SAVEAREA);
		  if (m_nStackAlignment > 4 && (nStackSize % 8) != 0)
			 nStackSize += 4;

      if ( FitsInSignedImmediate( nStackSize ) )
      {
        CodeAddImmediate( R_SP, -(int)nStackSize, R_SP );
      }
      else
      {
        CodeLoadConstant( (uint)(-(int)nStackSize), R_TEMP_1, false, -1 );
        CodeOperator( Operator.PLUS, TypeClass.Pointer, R_SP, R_TEMP_1, ref R_SP );
      }
    }

    // Free Stack for Firmware-Call
    public void CodeFreeStack( Int32 nStackToClear )
    {
	    Assert( (nStackToClear % 4)==0, "Stack not aligned" );

		  UInt32 nStackSize = (UInt32)(nStackToClear + m_nMIPS_PRM_SAVEAREA);
		  if (m_nStackAlignment > 4 && (nStackSize % 8) != 0)
			 nStackSize += 4;

      if ( FitsInSignedImmediate( nStackSize ) )
      {
        CodeAddImmediate( R_SP, (int)nStackSize, R_SP );
      }
      else
      {
        CodeLoadConstant( nStackSize, R_TEMP_1, false, -1 );
        CodeOperator( Operator.PLUS, TypeClass.Pointer, R_SP, R_TEMP_1, ref R_SP );
      }
    }

    // private interface ####################################################################
    private bool FitsInSignedImmediate( UInt32 uiValue)
    {
      // True when the top 17 bits are all zero or all one, which is the range -32768 to 32767 of a
      // sign-extended 16-bit immediate. Example: 0x7FFF and 0xFFFF8000 fit, while 0x8000 does not.
      UInt32 uiBits = uiValue & 0xFFFF8000;
      if ( uiBits == 0xFFFF8000 || uiBits == 0  )
        return true;
      return false;
    }

    private void CodeSetOnLessThan( IRegister Reg1, IRegister Reg2, IRegister RegDest, bool bSigned )
    {
      // slt or sltu sets RegDest to 1 when Reg1 < Reg2 and to 0 otherwise.
      UInt32 uiInstruction = 0;
	    Set_rt( ref uiInstruction, Reg2.Num );
	    Set_rs( ref uiInstruction, Reg1.Num );
	    Set_rd( ref uiInstruction, RegDest.Num );
      if ( bSigned )
        Set_funct( ref uiInstruction, 42 ); //slt - set on less than
      else
		    Set_funct( ref uiInstruction, 43 ); //sltu
		    AppendInstruction( uiInstruction );
    }

    private void CodeSetOnLessThanImmediate( IRegister Reg, UInt16 usImmediate, IRegister RegDest, bool bSigned )
    {
      UInt32 uiInstruction = 0;
      Set_rt( ref uiInstruction, RegDest.Num );
      Set_rs( ref uiInstruction, Reg.Num );
      Set_immediate( ref uiInstruction, usImmediate );
      if ( bSigned )
        Set_op( ref uiInstruction, 10); // op 0001010
      else
        Set_op( ref uiInstruction, 11); // sltiu op 0001011
		  AppendInstruction( uiInstruction );
    }

	  private void CodeShiftImmediate( IRegister RegSource, IRegister RegDest, int nShift, bool bLeft, bool bLogical )
    {
		  // The amount goes into the 5-bit sa field; left shifts ignore bLogical.
		  UInt32 uiInstruction = 0;
		  Set_rt( ref uiInstruction, RegSource.Num );
		  Set_sa( ref uiInstruction, (UInt32)nShift );
		  Set_rd( ref uiInstruction, RegDest.Num );

		  if ( bLeft )
	      Set_funct( ref uiInstruction, 0); //sll
      else
      {
        if (bLogical == true)
        	Set_funct( ref uiInstruction, 2 ); //srl
        else
		      Set_funct( ref uiInstruction, 3 ); //sra
      }

      AppendInstruction( uiInstruction );
    }

    private void CodeSignExtend( IRegister Reg, TypeClass tc)
    {
      // Shifts the value up until its top bit reaches bit 31, then arithmetic-shifts it back.
      // Example: a 2-byte Int shifts by 16, so 0x0000FFFF becomes 0xFFFFFFFF. Types of 4 bytes or
      // more need nothing.
      int nTempShift = 32 - (Adapter.GetTypeSize(tc) * 8);
      if (nTempShift <= 0)
          return;

      CodeShiftImmediate( Reg, Reg, nTempShift, true, true);
      CodeShiftImmediate( Reg, Reg, nTempShift, false, false);
    }

    private void CodeZeroExtend( IRegister Reg, TypeClass tc)
    {
      // Masks with andi: 0xFF for 1-byte types and 0xFFFF for 2-byte ones. 4-byte types return
      // unchanged, and wider ones fail the assertion.
      int nTempShift = Adapter.GetTypeSize(tc) * 8;
      if ( nTempShift == 32 )
          return;

      if ( nTempShift >= 32 )
        Assert(false, "Invalid type for zero extension");

      ushort usMask = 255;

      if ( nTempShift > 8 )
        usMask = 65535;

      UInt32 uiInstruction = 0;
      Set_op( ref uiInstruction, 12 ); //andi
		  Set_rt( ref uiInstruction, Reg.Num );
  		Set_rs( ref uiInstruction, Reg.Num ); 
		  Set_immediate( ref uiInstruction, (UInt16)usMask );

		  AppendInstruction( uiInstruction );
    }

	  private void CodeRotate( IRegister Reg, TypeClass tc, bool bLeft )
    {
      // One-bit rotation within the type width. The bit that leaves the value (top bit for left,
      // bit 0 for right) is isolated, moved to the opposite end and ORed into the shifted value.
      // Example: Byte 0x81 rotated left gives mask 0x80, carried bit 1, shifted 0x102 and OR
      // 0x103; the caller's zero extension leaves 0x03.
      IRegister RegTemp = AllocateRegister( TypeClass.DInt );

      int nTypeSize = Adapter.GetTypeSize( tc ) * 8;
		  Assert(nTypeSize == 8 || nTypeSize == 16 || nTypeSize == 32, "Invalid type");

		  UInt32 nVal = 1;
		  if (bLeft)
			  nVal <<= nTypeSize - 1; 

      ms_Int64Union.m_ulong = 0;
      ms_Int64Union.m_uint0 = nVal;

      CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DInt, RegTemp);

      CodeOperator( Operator.AND, TypeClass.DInt, RegTemp, Reg, ref RegTemp );

		  if (bLeft)
		  {	
			  CodeShiftImmediate( RegTemp, RegTemp, nTypeSize-1, false, true );
			  CodeShiftImmediate( Reg, Reg, 1, true, true );
		  }
		  else //rotate right
		  {
			  CodeShiftImmediate( RegTemp, RegTemp, nTypeSize-1, true, true );
			  CodeShiftImmediate( Reg, Reg, 1, false, true );
		  }

      CodeOperator( Operator.OR, TypeClass.DInt, Reg, RegTemp, ref Reg );

      FreeRegister( RegTemp );
    }

  	private void CodeLoadConstant( UInt32 ui, IRegister RegDest, bool bRelocate, int iArea )
    {
		  UInt32 uiInstruction = 0;
		  
		  // Unrelocated constants use the shortest form: 0 as a move from register 0, values from
		  // -32768 to 32767 as addiu from register 0, and others as lui with the high half plus
		  // ori with the low half, dropping the ori when the low half is 0. Example: 0x12340000 is
		  // only lui, while 0x12345678 is lui 0x1234 and ori 0x5678.
		  if ( !bRelocate ) 
		  {
			  if ( ui == 0 )
			  {
			    CodeMove(R_0, RegDest);
			    return;
			  }
			  
			  if ( FitsInSignedImmediate(ui) )
			  {
			    CodeAddImmediate(R_0, (int)ui, RegDest);
			    return;
			  }
		  }
		  
		  ms_Int32Union.m_uint = ui;
		  Set_op( ref uiInstruction, 15 );
		  Set_rt( ref uiInstruction, RegDest.Num );
		  Set_immediate( ref uiInstruction, ms_Int32Union.m_ushort1 );
		  InstructionEntry ins = AppendInstruction( uiInstruction );

      // Relocated constants always get both lui and ori, so DoRelocation finds two adjacent words
      // whose immediates it can patch; the relocation is attached to the lui.
      if ( ms_Int32Union.m_ushort0 !=  0 || bRelocate == true)
      {
        uiInstruction = 0;
        Set_op( ref uiInstruction, 13 );
        Set_rs( ref uiInstruction, RegDest.Num );
        Set_rt( ref uiInstruction, RegDest.Num );
        Set_immediate( ref uiInstruction, ms_Int32Union.m_ushort0 );
        AppendInstruction( uiInstruction );
      }

      if (bRelocate)
        ins.SetVariableRelocation(iArea);
    }


    private void CodeClearRegister(IRegister Reg)
    {
      CodeMove(R_0, Reg);
    }

    private UInt32 CodeAddImmediate(IRegister RegSource, int nImmediate, IRegister RegDest)
    {
      // addiu (op 9) sign-extends its immediate, hence the range check.
      Assert(FitsInSignedImmediate( (uint)nImmediate ), "Immediate value too big" );
      UInt32 uiInstruction = 0;
      Set_op( ref uiInstruction, 9 );
      Set_rs( ref uiInstruction, RegSource.Num );
      Set_rt( ref uiInstruction, RegDest.Num );
      Set_immediate( ref uiInstruction, (ushort)nImmediate );

		  this.AppendInstruction( uiInstruction );
      return uiInstruction;
    }

    private void CodeBoolOp( IRegister Reg1, IRegister Reg2, IRegister RegDest, Operator op )
    {
      // R-type and, or, xor or nor (funct 36 to 39); NOT relies on nor with both sources equal.
      UInt32 uiInstruction = 0;
      Set_rs( ref uiInstruction, Reg1.Num );
      Set_rt( ref uiInstruction, Reg2.Num );
      Set_rd( ref uiInstruction, RegDest.Num );
      switch ( op )
      {
        case Operator.AND:
        case Operator.ANDW:
          Set_funct( ref uiInstruction, 36 );
          break;
        case Operator.OR:
        case Operator.ORW:
          Set_funct( ref uiInstruction, 37 );
          break;
        case Operator.XOR:
        case Operator.XORW:
          Set_funct( ref uiInstruction, 38 );
          break;
        case Operator.NOT:
          Set_funct( ref uiInstruction, 39 );
          break;
        default:
          Assert( false, "Unknown operator" );
          break;
      }

      AppendInstruction( uiInstruction );
    }

    private bool IsCalleeSavedRegister(IRegister Reg)
    {
      // Registers 16 to 23, 28 and 30 are treated as preserved by callees. CodeCall pushes other
      // in-use registers around external calls, and the system-exit epilog uses this test to pick
      // fixed registers to save.
      if(   ((Reg.Num >= 16 && Reg.Num <= 23 ) 
          || (Reg.Num == 28 
		  || Reg.Num == 30))
          )
        return true;

      return false;
    }

    private InstructionEntry AppendInstruction( UInt32 uiInstruction )
    {
      // While m_mieCurrentInstruction is set, the word goes into that group; this happens when the
      // epilog fills the prolog placeholders or CodeBranch expands a branch. Otherwise it is
      // appended to the main instruction list. The returned entry lets callers attach relocations.
      InstructionEntry InstrEntry = new InstructionEntry( uiInstruction );
      if (m_mieCurrentInstruction != null)
      {
        m_mieCurrentInstruction.Add(InstrEntry);
      }
      else
      {
		    (m_code as IRiscCompiledCode).AppendEntry( InstrEntry );
      }
      return InstrEntry;
    }

    private InstructionEntry AppendInstruction( UInt32 uiInstruction, out int iIndex )
    {
      InstructionEntry InstrEntry = new InstructionEntry( uiInstruction );
      if (m_mieCurrentInstruction != null)
      {
        iIndex = m_mieCurrentInstruction.Add( InstrEntry );
      }
      else
      {
        iIndex = (m_code as IRiscCompiledCode).AppendEntry( InstrEntry );
      }
      return InstrEntry;
    }
	  /// <summary>
	  /// Field setters for the MIPS encodings: op in bits 26-31, rs 21-25, rt 16-20, rd 11-15, sa
	  /// 6-10, funct 0-5, immediate 0-15 and jump target 0-25.
	  /// </summary>
	  private void Set_op( ref UInt32 uiInstruction, UInt32 uiValue )
    {
      BitHelper.SetBits( ref uiInstruction, 26, 6, uiValue );
	  }

    private void Set_rs( ref UInt32 uiInstruction, UInt32 uiValue )
    {
      BitHelper.SetBits( ref uiInstruction, 21, 5, uiValue );
    }

    private void Set_rt( ref UInt32 uiInstruction, UInt32 uiValue )
    {
      BitHelper.SetBits( ref uiInstruction, 16, 5, uiValue );
    }

    private void Set_immediate( ref UInt32 uiInstruction, UInt16 usValue )
    {
      BitHelper.SetBits( ref uiInstruction, 0, 16, usValue );
    }

    private void Set_target( ref UInt32 uiInstruction, UInt32 uiValue )
    {
      BitHelper.SetBits( ref uiInstruction, 0, 26, uiValue );
    }

    private void Set_rd( ref UInt32 uiInstruction, UInt32 uiValue )
    {
      BitHelper.SetBits( ref uiInstruction, 11, 5, uiValue );
	  }
	  private void Set_sa( ref UInt32 uiInstruction, UInt32 uiValue )
    {
	    BitHelper.SetBits( ref uiInstruction, 6, 5, uiValue );
    }

    private void Set_funct( ref UInt32 uiInstruction, UInt32 uiValue )
    {
      BitHelper.SetBits( ref uiInstruction, 0, 6, uiValue );
    }

    private void AddBreakpointNops()
    {
      // For each entry carrying a breakpoint, the scan moves forward past non-instruction entries
      // to the next real instruction. If that instruction is a branch or has its own breakpoint,
      // the breakpoint entry is flagged to need a NOP.
      IList<IRiscCompiledCodeEntry> insArray = m_code.InstructionList;
      for (int i = 0; i < insArray.Count; i++)
      {
        IMIPSCompiledCodeEntry bpinstruct = insArray[i] as IMIPSCompiledCodeEntry;
        if (bpinstruct.Breakpoint != null)
        {
          for (int j = i + 1; j < insArray.Count - 1; j++)
          {
	          IMIPSCompiledCodeEntry nextinstruct = insArray[j] as IMIPSCompiledCodeEntry;

            if (nextinstruct.IsInstruction())
            {
              if (nextinstruct.IsBranch() || nextinstruct.Breakpoint != null)
              {
                bpinstruct.NeedsNop = true;
              }
              break;
            }
          }
        }
      }
    }

    private void OptimizeJumpInstructions()
    {
      // Each label usage is measured to its label in instructions and encoded short when the
      // distance fits 16 bits, long otherwise. Growing a branch to the 10-word long form shifts
      // the code after it, so the whole pass repeats until no branch newly becomes long.
      // Jump-table usages are skipped.
      IList<IRiscCompiledCodeEntry> entries = m_code.InstructionList;
      IDictionary<string, IRiscLabel> labels = m_code.LabelTable;
      ICollection<IRiscLabel> labelvalues = labels.Values;
      bool bReiterate;
    
      do 
      {
        bReiterate = false;
        foreach(IRiscLabel label in labelvalues)
        {
          int[] usages = label.Usages;
          int index = label.InstructionIndex;
          for (int i = 0; i < usages.Length; ++i) 
	      {
	        BranchInstruction brinstr = entries[usages[i]] as BranchInstruction;
	        if ( brinstr == null )
	        {
	          JumpTable jump = entries[usages[i]] as JumpTable;
            Assert( jump != null, "Invalid branch instruction");
            continue;
	        }

	        //distance has to be calculated in instructions not bytes
	        int distance = (m_code as IRiscCompiledCode).GetDistance(index, usages[i])/4 + 1;
	        brinstr.Distance = distance;

	        BranchInstruction.DistanceTypeEnum oldtype = brinstr.DistanceType;
	        if ( FitsInSignedImmediate( (UInt32)distance ) )
	        {
	          brinstr.DistanceType = BranchInstruction.DistanceTypeEnum.Short;
	        }
	        else
	        {
	          brinstr.DistanceType = BranchInstruction.DistanceTypeEnum.Long;
            
	        }
	        // Every usage is re-encoded on every pass, so short branches pick up new distances
	        // even when only other branches changed size.
	        CodeBranch( brinstr );
	        if ( (oldtype != BranchInstruction.DistanceTypeEnum.Long) 
	             && (brinstr.DistanceType == BranchInstruction.DistanceTypeEnum.Long) )
	        {
	          bReiterate = true;
	        }
	      }
        }

      } while ( bReiterate );
    }

    private void CodeBranch( BranchInstruction bi )
    {
      // The branch gets a fresh instruction group in place of its previous expansion; the group is
      // filled through m_mieCurrentInstruction and released at the end.
      MultipleInstructionEntry mie = new MultipleInstructionEntry();
      bi.SetInstructions(mie);

      m_mieCurrentInstruction = mie;

      int iLongInstr;
      switch(bi.Type)
      {
        case BranchInstruction.BranchTypeEnum.Unconditional:
	  switch(bi.DistanceType)
	  {
	    case BranchInstruction.DistanceTypeEnum.Short:
	      // A short unconditional branch is beq $0, $0 (op 4 with both registers 0), which is
	      // always taken.
	      CodeShortBranch(Operator.Nop, bi.Signed, /*don't care*/R_0, /*don't care*/R_0, bi.Distance);
	      break;
	    case BranchInstruction.DistanceTypeEnum.Long:
	      CodeLongBranch(Operator.Nop, bi.Signed, /*don't care*/R_0, /*don't care*/R_0, bi.Distance);
	      break;
	    default:
    	      Assert(false, "Branch distance unknown" );
	      break;
	  }
	  break;
        case BranchInstruction.BranchTypeEnum.ConditionRegister:
	  switch(bi.DistanceType)
	  {
	    case BranchInstruction.DistanceTypeEnum.Short:
	      if (bi.JumpIfFalse == true)
	      {
		        CodeShortBranch(Operator.EQ, bi.Signed, bi.RegCondition, R_0, bi.Distance);
	      }
	      else
	      {
		        CodeShortBranch(Operator.NE, bi.Signed, bi.RegCondition, R_0, bi.Distance);
	      }
	      break;
	    case BranchInstruction.DistanceTypeEnum.Long:
	      // A long conditional branch tests the opposite condition and, when that holds, skips 11
	      // words past its delay slot, over the 10-word long jump. Example: jump-if-false becomes
	      // bne cond, $0, 11.
	      if (bi.JumpIfFalse == true)
	      {
		        CodeShortBranch(Operator.NE, bi.Signed, bi.RegCondition, R_0, 11);
	      }
	      else
	      {
		        CodeShortBranch(Operator.EQ, bi.Signed, bi.RegCondition, R_0, 11);
	      }
	      iLongInstr = CodeLongBranch(Operator.Nop, bi.Signed, /*don't care*/R_0, /*don't care*/R_0, bi.Distance);
        Assert(iLongInstr == 10, "Invalid branch");
	      break;
	    default:
	      Assert(false, "Branch distance unknown" );
	      break;
	  }
	  break;
        case BranchInstruction.BranchTypeEnum.Comparison:
	  switch(bi.DistanceType)
	  {
	    case BranchInstruction.DistanceTypeEnum.Short:
	      CodeShortBranch(bi.Condition, bi.Signed, bi.Reg1, bi.Reg2, bi.Distance);
	      break;
	    case BranchInstruction.DistanceTypeEnum.Long:
	      CodeLongBranch(bi.Condition, bi.Signed, bi.Reg1, bi.Reg2, bi.Distance);
	      break;
	    default:
	      Assert(false, "Branch distance unknown" );
	      break;
	  }	  
	  break;
        default:
	  Assert(false, "Unknown branch instruction type" );
	  break;
      }

      m_mieCurrentInstruction = null;
    }

    private int CodeShortBranch(Operator op, bool bSigned, IRegister Reg1, IRegister Reg2, int nDistance)
    {
      Assert(FitsInSignedImmediate((uint)nDistance), "Invalid branch distance");
      
      // Emits beq or bne (op 4 or 5) with a NOP delay slot and returns 2, the number of words
      // used.
      UInt32 uiInstruction = 0;
      Set_immediate(ref uiInstruction, (UInt16)nDistance);
      switch ( op )
      {
        case Operator.Nop:
          Set_op(ref uiInstruction, 4);
          break;
        case Operator.EQ:
          Set_op(ref uiInstruction, 4);
          Set_rs(ref uiInstruction, Reg1.Num);
          Set_rt(ref uiInstruction, Reg2.Num);
          break;
        case Operator.NE:
          Set_op(ref uiInstruction, 5);
          Set_rs(ref uiInstruction, Reg1.Num);
          Set_rt(ref uiInstruction, Reg2.Num);
          break;
        default:
	  Assert(false, "Invalid comparison operator");
          break;
      }
      AppendInstruction(uiInstruction);
      AppendInstruction(MIPS_NOP);
      return 2;
    }

    private int CodeLongBranch(Operator op, bool bSigned, IRegister Reg1, IRegister Reg2, int nDistance)
    {
      Assert(!FitsInSignedImmediate((uint)nDistance), "Invalid branch distance");

      UInt32 uiInstruction = 0;
      switch(op)
      {
        case Operator.Nop:
	  // Reaches any 32-bit distance in 10 words. LR is saved to R_TEMP_1, a bgezal with offset 0
	  // captures the current address in LR, and that address is copied to R_TEMP_2 before LR is
	  // restored. lui/ori load distance*4+24 into R_TEMP_1, addu adds the captured address, and jr
	  // jumps with a NOP in the delay slot. The conditional forms rely on the returned 10.
	  CodeMove(R_LR, R_TEMP_1);

          Set_op(ref uiInstruction, 1);
          Set_rt(ref uiInstruction, 17);
          AppendInstruction(uiInstruction);

	  AppendInstruction(MIPS_NOP);

	  CodeMove(R_LR, R_TEMP_2);
	  CodeMove(R_TEMP_1, R_LR);

	  nDistance = nDistance * 4 + 24;
	  UInt16 usHi = BitHelper.HiWord((UInt32)nDistance);
	  UInt16 usLo = BitHelper.LoWord((UInt32)nDistance);

	  uiInstruction = 0;
          Set_op(ref uiInstruction, 15);
          Set_rt(ref uiInstruction, R_TEMP_1.Num);
          Set_immediate(ref uiInstruction, usHi);
	  AppendInstruction(uiInstruction);

	  uiInstruction = 0;
          Set_op(ref uiInstruction, 13);
          Set_rs(ref uiInstruction, R_TEMP_1.Num);
          Set_rt(ref uiInstruction, R_TEMP_1.Num);
          Set_immediate(ref uiInstruction, usLo);
	  AppendInstruction(uiInstruction);

	  uiInstruction = 0;
          Set_rs(ref uiInstruction, R_TEMP_2.Num);
	  Set_rt(ref uiInstruction, R_TEMP_1.Num);
	  Set_rd(ref uiInstruction, R_TEMP_1.Num);
          Set_funct(ref uiInstruction, 33);
          AppendInstruction(uiInstruction);

	  uiInstruction = 0;
          Set_rs(ref uiInstruction, R_TEMP_1.Num);
          Set_funct(ref uiInstruction, 8);
          AppendInstruction(uiInstruction);
          AppendInstruction(MIPS_NOP);
          return 10;

        case Operator.LT:
        case Operator.LE:
        case Operator.EQ:
        case Operator.NE:
        case Operator.GT:
        case Operator.GE:
          // Comparisons negate the condition and jump over the long sequence with a short branch
          // of 11, returning 12 words in total.
          int iLenSmallBranch = CodeShortBranch(Adapter.NegateCondition(op), bSigned, Reg1, Reg2, 11);
	  int iLenNop = CodeLongBranch(Operator.Nop, bSigned, Reg1, Reg2, nDistance);
          Assert(iLenNop == 10, "Invalid branch");
	  return iLenNop + iLenSmallBranch;
        default:
          Assert(false, "Invalid comparison operator");
          return 0;
      }
    }

    #region IRiscBackEnd Members

    #region ICodeRelocater implementation
    public void DoRelocation(System.IO.Stream bytestream, int uiCodeOffset,  int uiDataBaseAddress)
    {
      // Patches a lui/ori pair at uiCodeOffset: the two 16-bit immediates are joined into one
      // 32-bit value, the base address is added, and the halves are written back. Because ori
      // zero-extends, no carry correction between the halves is needed. Example: immediates 0x0000
      // and 0x8000 with base 0x10000 give 0x18000, written back as 0x0001 and 0x8000. The stream
      // position is restored afterwards.
      long savedposition = bytestream.Position;

      byte[] bytebuffer = new byte[4];
      Int32Union instr1 = Int32Union.Empty();
      Int32Union instr2 = Int32Union.Empty();
      Int32Union resolve = Int32Union.Empty();

      bytestream.Position = uiCodeOffset;
      bytestream.Read(bytebuffer, 0, 4);
      instr1.SetBytes(bytebuffer);
      
      bytestream.Position = uiCodeOffset + 4;
      bytestream.Read(bytebuffer, 0, 4);
      instr2.SetBytes(bytebuffer);

      resolve.m_ushort1 = instr1.m_ushort0;
      resolve.m_ushort0 = instr2.m_ushort0;
      
      resolve.m_uint += (uint)uiDataBaseAddress;
      
      instr1.m_ushort0 = resolve.m_ushort1;
      instr2.m_ushort0 = resolve.m_ushort0;

      bytestream.Position = uiCodeOffset;
      instr1.ToArray(0, bytebuffer);
      bytestream.Write(bytebuffer, 0, 4);
      
      bytestream.Position = uiCodeOffset + 4;
      instr2.ToArray(0, bytebuffer);
      bytestream.Write(bytebuffer, 0, 4);
      
      bytestream.Position = savedposition;
    }

    public void DoRelocation(System.IO.Stream bytestream, IRelocation reloc, int uiDataBaseAddress)
    {
      DoRelocation(bytestream, reloc.Offset, uiDataBaseAddress);
    }
    #endregion

    public void CodeLoadStringByteArray(string st, byte[] bytes, TypeClass tc, IRegister RegDest)
    {
      // Uses the same inline-data pattern as CodeLoadConstant for strings, but the bytes arrive
      // already encoded.
      CodeMove(R_LR, R_TEMP_1);

      StringConstantEntry sce = new StringConstantEntry( st, bytes );
      UInt32 uiInstruction = 0;
      Set_op( ref uiInstruction, 1 );
      Set_rt( ref uiInstruction, 17 ); //bgezal
      Set_immediate ( ref uiInstruction, (ushort)((sce.CodeSize + 4) >> 2) );

      AppendInstruction( uiInstruction );
      AppendInstruction( MIPS_NOP );

      (m_code as IRiscCompiledCode).AppendEntry( sce );

      CodeMove(R_LR, RegDest);
      CodeMove(R_TEMP_1, R_LR);
    }

    public bool GetProperty(CodegeneratorProperties cgpProperty)
    {
      if ( bVersionGreaterEqualV35100 && cgpProperty == CodegeneratorProperties.DataCodeUseGP )
        return true;

      if( cgpProperty == CodegeneratorProperties.UseSpecificAddressingSchemeForBaseRegister )
        return true;

		  return false;
    }

    public IRegister GetGlobalDataPointer(TypeClass tc, int nAddress, int iArea, out int nOffset)
    {
      // The type class does not affect the choice of base register.
      return GetGlobalDataPointer(nAddress, iArea, out nOffset);
    }

    public int StringConstantAlignment
    {
      get { return 4; }
    }

    public IRegister GenerateExternalFunctionCall(ICallExpression call, ISignature signToCall, IExpression expCallTarget)
    {
      this.Assert(false, "Not implemented");
      return null;
    }

    public void CodeExtendRegister(TypeClass tc, IRegister Reg)
    {
      // Extends by the type's signedness; 4-byte types are left unchanged by both helpers.
      if (Adapter.IsSigned(tc))
        CodeSignExtend(Reg, tc);
      else
        CodeZeroExtend(Reg, tc);
    }

  #endregion
  }
}
