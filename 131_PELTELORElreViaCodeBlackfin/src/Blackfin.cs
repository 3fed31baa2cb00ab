namespace PELTELOR.ElreVia.CodeBlackfin
{
  using System;
  using System.Collections;
  using System.Diagnostics;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.LanguageModel;
  using PELTELOR.ElreVia.Core.TargetSettings;
  using PELTELOR.ElreVia.Utilities;
  using System.IO;
  using System.Text;
  //-------------------------------------------------------------------------
  #region CCompilerService Class

  /// <summary>
  /// The <code>Blackfin</code> CCompilerService implements the backend of a compiler. It is responsible for generating <code>ICompiledCode</code> and accepting calls from the Compiler's instance of <code>RiscFrontEnd</code>. Basically the <code>RiscFrontEnd</code> does all the Top Down work, like scope handling and the like, the <code>Blackfin</code> does the necessary Bottom Up work, i.e. the real code generation. The main part of this component are the methods CodeXxx, which generate the real code for the backend. The component is registered by its <code>TypeGuid</code>.
  /// </summary>
  [TypeGuid("{7F1E9CCC-40DA-460b-8FD1-71D896ED3B54}")]
  public class Blackfin : IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, ICodeRelocater
  {
    #region class data

    static public readonly uint BLACKFIN_NOP = 0x00000000;
    static public readonly uint BLACKFIN_RET = 0x00000010;
    static public readonly uint BLACKFIN_UNLINK = 0xE8010000;

    static private readonly int BLACKFIN_PARAMETER_SAVEAREA = 4;

    static private Version s_v3200 = new Version(3, 2, 0, 0);
    static private Version s_v3211 = new Version(3, 2, 1, 1);
    static private Version s_v3400 = new Version(3, 4, 0, 0);
    static private Version s_v34120 = new Version(3, 4, 1, 20);
    static private Version s_v3520 = new Version(3, 5, 2, 0);
    static private Version s_v35000 = new Version(3, 5, 0, 0); // 3.5.0.0 compilerversion: first version with #15137 (TLIBINT017216) -> simulation debugger support
    static private Version s_v35030 = new Version(3, 5, 0, 30); // 3.5.0.30 compilerversion: first version with #15343 (TLIBINT018010) -> start address for the stringconstant
    static private Version s_v3530 = new Version(3, 5, 3, 0);

    #endregion

    #region Registers

    private IRegister R_PARAM;
    private IRegister R_SP;
    private IRegister R_FP;
    private IRegister R_RA;
    private IRegister R_GP;
    private IRegister R_IP;
    private IRegister R_BP;
    private IRegister R_A0;
    private IRegister R_A1;

    #endregion

    #region Members, that are valid during a CodeGen session

    private IRiscFrontEnd m_frontend;
    private IScope m_scope;
    private ICodeAdapter m_adapter;
    private IRiscCompiledCode m_code;

    private IRegisterManager m_RegMan;
    private ICompilerVersionManager m_compman;

    private bool m_bInstancePointerUsed;
    private int m_nCodegenStack;
    private int m_nMaxCodegenStack;

    private MultipleInstructionEntry m_PrologPush;

    private Options m_Options = new Options();

    private GlobalDataInfo m_globaldatainfo = new GlobalDataInfo();

    #endregion

    #region Unions for type punning

    private Int32Union ms_Int32Union = new Int32Union();
    private Int64Union ms_Int64Union = new Int64Union();

    #endregion

    #region IRiscBackEnd3 Interface

    /// <summary>
    /// Access to the <code>RiscFrontEnd</code>, which was the caller of the <code>Blackfin</code>.
    /// </summary>
    private IRiscFrontEnd FrontEnd
    {
      get { return m_frontend; }
    }

    /// <summary>
    /// Access to the instance of the <code>ICodeAdapter</code>.
    /// </summary>
    public ICodeAdapter Adapter
    {
      get { return m_adapter; }
    }

    /// <summary>
    /// Access to the instance of the component, that is derived from compile settings page.
    /// </summary>
    public IRiscOptions Options
    {
      get { return m_Options; }
    }

    /// <summary>
    /// Passes the IECTargetSettings, so that the BackEnd is able to setup itself correctly for the target it is working on.
    /// </summary>
    /// <param name="targetSettings">The target settings</param>
    public void Setup(ITargetSettings targetSettings)
    {
    }
    #endregion

    #region IRiscBackEnd2 Interface

    /// <summary>
    /// Does the initialization for the code generator,which is always a prerequisite for generating code. GenerateProlog, Generate, GenerateEpilog always need to be called in this order, while GeneratePOUprolog can be called ounce at an undefined time before code generation.
    /// </summary>
    public void Initialize(IRiscFrontEnd frontend, ICodeAdapter adapter, IScope scope)
    {
      m_adapter = adapter;
      m_frontend = frontend;
      m_scope = scope;

      m_RegMan = FrontEnd.CreateDefaultRegisterManager();
      m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

      R_PARAM = m_RegMan.CreateRegister(0, RegisterType.Data);
      R_BP = m_RegMan.CreateRegister(11, RegisterType.Address);
      R_IP = m_RegMan.CreateRegister(12, RegisterType.Address);
      R_GP = m_RegMan.CreateRegister(13, RegisterType.Address);
      R_SP = m_RegMan.CreateRegister(14, RegisterType.Address);
      R_FP = m_RegMan.CreateRegister(15, RegisterType.Address);
      R_RA = m_RegMan.CreateRegister(39, RegisterType.Address);

      R_A0 = m_RegMan.CreateRegister(33, RegisterType.Data);
      R_A1 = m_RegMan.CreateRegister(35, RegisterType.Data);

      m_RegMan.AddRegister(m_RegMan.CreateRegister(7, RegisterType.Data));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(6, RegisterType.Data));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(5, RegisterType.Data));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(4, RegisterType.Data));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(3, RegisterType.Data));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(2, RegisterType.Data));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(1, RegisterType.Data));

      m_RegMan.AddRegister(m_RegMan.CreateRegister(10, RegisterType.Address));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(9, RegisterType.Address));
      m_RegMan.AddRegister(m_RegMan.CreateRegister(8, RegisterType.Address));
    }
    #endregion

    #region Version Properties
    public bool bVersionGreaterEqualV3200
    {
      get
      {
        if (m_compman == null)
          return (false);

        return (Version)m_compman.CompilerVersionToUse() >= s_v3200;
      }
    }
    public bool bVersionGreaterEqualV3211
    {
      get
      {
        if (m_compman == null)
          return (false);

        return (Version)m_compman.CompilerVersionToUse() >= s_v3211;
      }
    }
    public bool bVersionGreaterEqualV3400
    {
      get
      {
        if (m_compman == null)
          return (false);

        return (Version)m_compman.CompilerVersionToUse() >= s_v3400;
      }
    }
    public bool bVersionGreaterEqualV34120
    {
      get
      {
        if (m_compman == null)
          return (false);

        return (Version)m_compman.CompilerVersionToUse() >= s_v34120;
      }
    }
    public bool bVersionGreaterEqualV35000
    {
      get
      {
        if (m_compman == null)
          return (false);

        return (Version)m_compman.CompilerVersionToUse() >= s_v35000;
      }
    }
    public bool bVersionGreaterEqualV35030
    {
      get
      {
        if (m_compman == null)
          return (false);

        return (Version)m_compman.CompilerVersionToUse() >= s_v35030;
      }
    }
    public bool bVersionGreaterEqualV3520
    {
      get
      {
        if (m_compman == null)
          return (false);

        return (Version)m_compman.CompilerVersionToUse() >= s_v3520;
      }
    }
    public bool bVersionGreaterEqualV3530
    {
      get
      {
        if (m_compman == null)
          return (false);

        return (Version)m_compman.CompilerVersionToUse() >= s_v3530;
      }
    }
    #endregion Version Properties

    #region External Function Calls (IRiscBackEnd5)

    /// <summary>
    /// This function simply answers if the conversion needs an external function call.
    /// <para>
    /// Conversions from or to strings, from or to reals and between 32 bit and 64 bit integer types are done externally.
    /// </para>
    /// </summary>
    /// <param name="conv">The conversion expression that shall be checked.</param>
    /// <param name="stFunctionName">The to be defined string of the function to call.</param>
    /// <param name="tcWithType">The to be defined typeclass that shall be passed as param.</param>
    /// <returns>True if a function call is needed, false otherwise.</returns>
    public bool NeedsExternalFunctionCall(IConversionExpression conv, ref string stFunctionName, ref TypeClass tcWithType)
    {
      TypeClass tcFrom = conv.From;
      TypeClass tcTo = conv.To;

      if (tcFrom == tcTo)
        return (false);

      stFunctionName = string.Empty;

      // needs a special type
      // !!! pay attention that tcWithType is defined in all cases, where its value shall be used from the caller !!!
      tcWithType = TypeClass.None;

      switch (tcFrom)
      {
        case TypeClass.String:
          switch (tcTo)
          {
            case TypeClass.Real:
              stFunctionName = CGConstants.string_to_real32;
              return (true);
            case TypeClass.LReal:
              stFunctionName = CGConstants.string_to_real64;
              return (true);
            case TypeClass.WString:
              stFunctionName = CGConstants.string_to_wstring;
              return (true);
            case TypeClass.LWord:
            case TypeClass.LInt:
            case TypeClass.ULInt:
            case TypeClass.LTime:
              tcWithType = tcTo;
              stFunctionName = CGConstants.string_to_any64;
              return (true);
            default:
              tcWithType = tcTo;
              stFunctionName = CGConstants.string_to_any32;
              return (true);
          }

        case TypeClass.WString:
          switch (tcTo)
          {
            case TypeClass.Real:
              stFunctionName = CGConstants.wstring_to_real32;
              return (true);
            case TypeClass.LReal:
              stFunctionName = CGConstants.wstring_to_real64;
              return (true);
            case TypeClass.String:
              stFunctionName = CGConstants.wstring_to_string;
              return (true);
            case TypeClass.LWord:
            case TypeClass.LInt:
            case TypeClass.ULInt:
            case TypeClass.LTime:
              tcWithType = tcTo;
              stFunctionName = CGConstants.wstring_to_any64;
              return (true);
            default:
              tcWithType = tcTo;
              stFunctionName = CGConstants.wstring_to_any32;
              return (true);
          }

        default:
          switch (tcTo)
          {
            case TypeClass.String:
              switch (tcFrom)
              {
                case TypeClass.Real:
                case TypeClass.LReal:
                  tcWithType = tcFrom;
                  stFunctionName = CGConstants.real64_to_string;
                  return (true);

                case TypeClass.LWord:
                case TypeClass.LInt:
                case TypeClass.ULInt:
                case TypeClass.LTime:
                  tcWithType = tcFrom;
                  stFunctionName = CGConstants.any64_to_string;
                  return (true);

                default:
                  tcWithType = tcFrom;
                  stFunctionName = CGConstants.any32_to_string;
                  return (true);
              }

            case TypeClass.WString:
              switch (tcFrom)
              {
                case TypeClass.Real:
                case TypeClass.LReal:
                  tcWithType = tcFrom;
                  stFunctionName = CGConstants.real64_to_wstring;
                  return (true);

                case TypeClass.LWord:
                case TypeClass.LInt:
                case TypeClass.ULInt:
                case TypeClass.LTime:
                  tcWithType = tcFrom;
                  stFunctionName = CGConstants.any64_to_wstring;
                  return (true);

                default:
                  tcWithType = tcFrom;
                  stFunctionName = CGConstants.any32_to_wstring;
                  return (true);
              }

            default:
              switch (tcFrom)
              {
                case TypeClass.LReal:
                  switch (tcTo)
                  {
                    case TypeClass.LWord:
                    case TypeClass.LInt:
                    case TypeClass.ULInt:
                    case TypeClass.LTime:
                      if (tcTo == TypeClass.LTime)
                        tcWithType = TypeClass.LWord;
                      else
                        tcWithType = tcTo;

                      stFunctionName = CGConstants.real64_to_any64;
                      return (true);

                    case TypeClass.Real:
                      stFunctionName = CGConstants.real64_to_real32;
                      return (true);

                    default:
                      tcWithType = tcTo;
                      stFunctionName = CGConstants.real64_to_any32;
                      return (true);
                  }

                case TypeClass.Real:
                  switch (tcTo)
                  {
                    case TypeClass.LWord:
                    case TypeClass.LInt:
                    case TypeClass.ULInt:
                    case TypeClass.LTime:
                      if (tcTo == TypeClass.LTime)
                        tcWithType = TypeClass.LWord;
                      else
                        tcWithType = tcTo;

                      stFunctionName = CGConstants.real32_to_any64;
                      return (true);

                    case TypeClass.LReal:
                      stFunctionName = CGConstants.real32_to_real64;
                      return (true);

                    default:
                      tcWithType = tcTo;
                      stFunctionName = CGConstants.real32_to_any32;
                      return (true);
                  }

                default:
                  switch (tcTo)
                  {
                    case TypeClass.LReal:
                      switch (tcFrom)
                      {
                        case TypeClass.LWord:
                        case TypeClass.LInt:
                        case TypeClass.ULInt:
                        case TypeClass.LTime:
                          if (tcFrom == TypeClass.LTime)
                            tcWithType = TypeClass.LWord;
                          else
                            tcWithType = tcFrom;

                          stFunctionName = CGConstants.any64_to_real64;
                          return (true);

                        default:
                          tcWithType = tcFrom;
                          stFunctionName = CGConstants.any32_to_real64;
                          return (true);
                      }

                    case TypeClass.Real:
                      switch (tcFrom)
                      {
                        case TypeClass.LWord:
                        case TypeClass.LInt:
                        case TypeClass.ULInt:
                        case TypeClass.LTime:
                          if (tcFrom == TypeClass.LTime)
                            tcWithType = TypeClass.LWord;
                          else
                            tcWithType = tcFrom;

                          stFunctionName = CGConstants.any64_to_real32;
                          return (true);

                        default:
                          tcWithType = tcFrom;
                          stFunctionName = CGConstants.any32_to_real32;
                          return (true);
                      }

                    default:
                      switch (tcFrom)
                      {
                        case TypeClass.LWord:
                        case TypeClass.LInt:
                        case TypeClass.ULInt:
                        case TypeClass.LTime:
                          if (tcTo == TypeClass.TimeOfDay)
                          {
                            tcWithType = tcTo;
                            stFunctionName = CGConstants.int64_to_any32;
                            return (true);
                          }

                          return (false);

                        default:
                          switch (tcTo)
                          {
                            case TypeClass.LWord:
                            case TypeClass.LInt:
                            case TypeClass.ULInt:
                            case TypeClass.LTime:
                              if (!Adapter.IsSigned(tcFrom))
                                return (false);

                              tcWithType = tcFrom;
                              stFunctionName = CGConstants.any32_to_int64;
                              return (true);

                            default:
                              return (false);
                          }
                      }
                  }
              }
          }
      }
    }

    /// <summary>
    /// Returns the type class of an operand, depending on the compiler version with or without dereferencing its type.
    /// </summary>
    /// <param name="operand">The operand expression.</param>
    /// <returns>The type class of the operand.</returns>
    private TypeClass GetOperandTypeClass(IExpression operand)
    {
      if (bVersionGreaterEqualV3211)
        return ((IType)operand.Type.DeRefType).Class;

      return ((IType)operand.Type).Class;
    }

    /// <summary>
    /// This function simply answers if the Operator needs an external function call.
    /// <para>
    /// Real and long real operations, 64 bit integer operations and 32 bit divisions and modulo are done externally.
    /// </para>
    /// </summary>
    /// <param name="op">The operator expression that shall be checked.</param>
    /// <param name="tcOperator">The type class that was calculated for the operator.</param>
    /// <param name="stFunctionName">The to be defined function name that shall be called.</param>
    /// <param name="tcWithType">The to be defined typeclass that shall be passed as param.</param>
    /// <returns>True if a function call is needed, false otherwise.</returns>
    public bool NeedsExternalFunctionCall(IOperatorExpression op, TypeClass tcOperator, ref string stFunctionName, ref TypeClass tcWithType)
    {
      // needs a special type
      // !!! pay attention that tcWithType is defined in all cases, where its value shall be used from the caller !!!
      tcWithType = TypeClass.None;

      switch (op.Code)
      {
        case Operator.SEL:
          return (false);

        case Operator.TIME:
          stFunctionName = CGConstants.get_time;
          return (true);

        case Operator.L_TIME:
          stFunctionName = CGConstants.get_ltime;
          return (true);

        case Operator.AND:
        case Operator.OR:
        case Operator.XOR:
        case Operator.NOT:
          return (false);

        case Operator.eq:
        case Operator.noteq:
        case Operator.gt_equal:
        case Operator.gt:
        case Operator.lt_equal:
        case Operator.lt:
          {
            // 64 bit integer comparisons are done by the front end
            TypeClass tcOperand = GetOperandTypeClass(op.Operands[0]);
            if (Adapter.IsLType(tcOperand) && !Adapter.IsReal(tcOperand))
              return (false);
          }
          break;
      }

      int paramCount = op.Operands.Length;
      bool bIsBinary = tcOperator == TypeClass.Bool;

      bool bIsLReal;
      bool bIsReal;
      bool bIsLType;
      bool bIsSigned;

      // LREAL
      bIsLReal = tcOperator == TypeClass.LReal || GetOperandTypeClass(op.Operands[0]) == TypeClass.LReal;
      bIsLReal = bIsLReal || (bIsBinary && paramCount == 2 && (GetOperandTypeClass(op.Operands[0]) == TypeClass.LReal || GetOperandTypeClass(op.Operands[1]) == TypeClass.LReal));
      // REAL or LREAL
      bIsReal = Adapter.IsReal(tcOperator) || Adapter.IsReal(GetOperandTypeClass(op.Operands[0]));
      bIsReal = bIsReal || (bIsBinary && paramCount == 2 && (Adapter.IsReal(GetOperandTypeClass(op.Operands[0])) || Adapter.IsReal(GetOperandTypeClass(op.Operands[1]))));

      if (bIsReal)
      {
        switch (op.Code)
        {
          case Operator.truncate:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_trunc;
            else
              stFunctionName = CGConstants.real32_trunc;

            return (true);

          case Operator.tan:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_tan;
            else
              stFunctionName = CGConstants.real32_tan;

            return (true);

          case Operator.atan:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_atan;
            else
              stFunctionName = CGConstants.real32_atan;

            return (true);

          case Operator.arcsin:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_asin;
            else
              stFunctionName = CGConstants.real32_asin;

            return (true);

          case Operator.arccos:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_acos;
            else
              stFunctionName = CGConstants.real32_acos;

            return (true);

          case Operator.ln:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_ln;
            else
              stFunctionName = CGConstants.real32_ln;

            return (true);

          case Operator.log:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_log;
            else
              stFunctionName = CGConstants.real32_log;

            return (true);

          case Operator.exp:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_exp;
            else
              stFunctionName = CGConstants.real32_exp;

            return (true);

          case Operator.expt:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_expt;
            else
              stFunctionName = CGConstants.real32_expt;

            return (true);

          case Operator.abs:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_abs;
            else
              stFunctionName = CGConstants.real32_abs;

            return (true);

          case Operator.sin:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_sin;
            else
              stFunctionName = CGConstants.real32_sin;

            return (true);

          case Operator.cos:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_cos;
            else
              stFunctionName = CGConstants.real32_cos;

            return (true);

          case Operator.sqrt:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_sqrt;
            else
              stFunctionName = CGConstants.real32_sqrt;

            return (true);

          case Operator.SUB:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_sub;
            else
              stFunctionName = CGConstants.real32_sub;

            return (true);

          case Operator.ADD:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_add;
            else
              stFunctionName = CGConstants.real32_add;

            return (true);

          case Operator.MUL:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_mul;
            else
              stFunctionName = CGConstants.real32_mul;

            return (true);

          case Operator.DIV:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_div;
            else
              stFunctionName = CGConstants.real32_div;

            return (true);

          case Operator.eq:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_eq;
            else
              stFunctionName = CGConstants.real32_eq;

            return (true);

          case Operator.noteq:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_ne;
            else
              stFunctionName = CGConstants.real32_ne;

            return (true);

          case Operator.lt:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_lt;
            else
              stFunctionName = CGConstants.real32_lt;

            return (true);

          case Operator.min:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_min;
            else
              stFunctionName = CGConstants.real32_min;

            return (true);

          case Operator.max:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_max;
            else
              stFunctionName = CGConstants.real32_max;

            return (true);

          case Operator.limit:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_limit;
            else
              stFunctionName = CGConstants.real32_limit;

            return (true);

          case Operator.lt_equal:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_le;
            else
              stFunctionName = CGConstants.real32_le;

            return (true);

          case Operator.gt:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_gt;
            else
              stFunctionName = CGConstants.real32_gt;

            return (true);

          case Operator.gt_equal:
            if (bIsLReal)
              stFunctionName = CGConstants.real64_ge;
            else
              stFunctionName = CGConstants.real32_ge;

            return (true);

          default:
            return (false);
        }
      }

      // ULINT/LINT
      bIsLType = Adapter.IsLType(tcOperator) || Adapter.IsLType(GetOperandTypeClass(op.Operands[0]));
      bIsLType = bIsLType || (bIsBinary && paramCount == 2 && (Adapter.IsLType(GetOperandTypeClass(op.Operands[0])) || Adapter.IsLType(GetOperandTypeClass(op.Operands[1]))));

      bIsSigned = Adapter.IsSigned(tcOperator);
      bIsSigned = bIsSigned || (bIsBinary && paramCount == 2 && (Adapter.IsSigned(GetOperandTypeClass(op.Operands[0])) || Adapter.IsSigned(GetOperandTypeClass(op.Operands[1]))));
      bIsSigned = bIsSigned || (paramCount == 1 && Adapter.IsSigned(GetOperandTypeClass(op.Operands[0])));

      if (bIsLType)
      {
        switch (op.Code)
        {
          case Operator.DIV:	// ULINT/LINT
            stFunctionName = CGConstants.uint64_div;
            if (bIsSigned)
              stFunctionName = CGConstants.int64_div;

            return (true);

          case Operator.MOD:
            stFunctionName = CGConstants.uint64_mod;
            if (bIsSigned)
              stFunctionName = CGConstants.int64_mod;

            return (true);

          case Operator.ADD:	// ULINT/LINT
            stFunctionName = CGConstants.uint64_add;
            if (bIsSigned)
              stFunctionName = CGConstants.int64_add;

            return (true);

          case Operator.SUB:	// ULINT/LINT
            stFunctionName = CGConstants.uint64_sub;
            if (bIsSigned)
              stFunctionName = CGConstants.int64_sub;

            return (true);

          case Operator.MUL:	// ULINT/LINT
            stFunctionName = CGConstants.uint64_mul;
            if (bIsSigned)
              stFunctionName = CGConstants.int64_mul;

            return (true);

          case Operator.min:
            stFunctionName = CGConstants.uint64_min;
            if (bIsSigned)
              stFunctionName = CGConstants.int64_min;

            return (true);

          case Operator.max:
            stFunctionName = CGConstants.uint64_max;
            if (bIsSigned)
              stFunctionName = CGConstants.int64_max;

            return (true);

          case Operator.abs:
            if (!bIsSigned)
              return (false);
            stFunctionName = CGConstants.int64_abs;

            return (true);

          case Operator.SHR:
            if (bIsSigned)
              stFunctionName = CGConstants.int64_shr;
            else
              stFunctionName = CGConstants.uint64_shr;

            return (true);

          case Operator.SHL:
            stFunctionName = CGConstants.uint64_shl;

            return (true);

          case Operator.ROL:
            stFunctionName = CGConstants.uint64_rol;

            return (true);

          case Operator.ROR:
            stFunctionName = CGConstants.uint64_ror;

            return (true);

          case Operator.limit:
            stFunctionName = CGConstants.uint64_limit;
            if (bIsSigned)
              stFunctionName = CGConstants.int64_limit;

            return (true);

          default:
            return (false);
        }
      }

      switch (op.Code)
      {
        case Operator.DIV:	// DINT/INT /UDINT/UINT/USINT/SINT
          stFunctionName = CGConstants.uint32_div;
          if (bIsSigned)
            stFunctionName = CGConstants.int32_div;

          return (true);

        case Operator.MOD:
          stFunctionName = CGConstants.uint32_mod;
          if (bIsSigned)
            stFunctionName = CGConstants.int32_mod;

          return (true);
        default:
          return (false);
      }
    }

    /// <summary>
    /// Only used in simulation context, returns an array of string with function names of function to be linked in all cases.
    /// </summary>
    public string[] FunctionsToLinkAlways
    {
      get
      {
        if (bVersionGreaterEqualV35000)
          return new string[] { "SysCpuDebugHandler" };

        return new string[0]; // empty list
      }
    }
    #endregion

    #region IRiscBackEnd4 Interface

    /// <summary>
    /// Access to the value of the display of the stack, i.e. the distance stackptr <-> frameptr.
    /// </summary>
    public int StackDisplacement
    {
      get { return 8; }
    }

    /// <summary>
    /// Access to the value of the displacement of the first parameter <-> framepointer. This needs to be done publicly, because this information is needed for accessing parameters, which is the same for all registers. Normal variables are accessed relative to global data.
    /// </summary>
    public int ParameterDisplacement
    {
      get { return 0; }
    }

    public bool MotorolaByteOrder
    {
      get { return Options.MotorolaByteOrder; }
    }
    #endregion

    #region IRiscBackEnd

    /// <summary>
    /// Used to Define a breakpoint at a given expression with the codegenerator.
    /// </summary>
    /// <param name="expr">Expression for which the breakpoint is set.</param>
    public void DefineBreakpoint(IExprement expr)
    {
      m_code.DefineBreakpoint(expr);
    }

    /// <summary>
    /// Appends a comment string to the code
    /// </summary>
    public void AppendComment(string stComment)
    {
      this.m_code.AppendEntry(new StringEntry(StringEntryType.Comment, ";" + stComment));
    }

    /// <summary>
    /// Raises the assertion.
    /// </summary>
    /// <param name="bAssert">The b assert.</param>
    /// <param name="stError">The st error.</param>
    public void Assert(bool bAssert, string stError)
    {
      if (bAssert == false)
      {
        if (stError.Contains("Unable to resolve label"))
        {
          if (UserErrorMessages.IsConditionalResolveError())
          {
            string stDetailedError = UserErrorMessages.LoadResolveString();
            m_code.AppendEntry(new StringEntry(StringEntryType.Error, stDetailedError));
          }
          else if (UserErrorMessages.IsUnconditionalLongResolveError())
          {
            string stDetailedError = UserErrorMessages.LoadResolveString();
            m_code.AppendEntry(new StringEntry(StringEntryType.Error, stDetailedError));
          }
          else if (UserErrorMessages.IsUnconditionalShortResolveError())
          {
            string stDetailedError = UserErrorMessages.LoadResolveString();
            m_code.AppendEntry(new StringEntry(StringEntryType.Error, stDetailedError));
          }
          else
          {
            m_code.AppendEntry(new StringEntry(StringEntryType.Error, "Internal Error (Blackfin): " + stError));
          }
        }
        else  // nicht resolve fehlers unverändert
        {
          if (!Adapter.AddError("Internal Error (Blackfin): " + stError))
            m_code.AppendEntry(new StringEntry(StringEntryType.Error, "Internal Error (Blackfin): " + stError));
        }
      }
    }

    /// <summary>
    /// Allocates a <code>Register</code> with adequate lifetime. Allocates one or a pair of registers depending on the type.
    /// </summary>
    public IRegister AllocateRegister(TypeClass tc)
    {
      if (Adapter.IsLType(tc))
      {
        IRegister newregister = m_RegMan.AllocateRegisterPair(true);
        return (newregister);
      }

      if (TypeNeedsAddressRegister(tc))
      {
        return (m_RegMan.AllocateRegister(RegisterType.Address));
      }
      else
      {
        Assert(Adapter.IsScalar(tc), "a data register for a non scalar type will be allocated (AllocateRegister)");
        return (m_RegMan.AllocateRegister(RegisterType.Data));
      }
    }

    /// <summary>
    /// Frees a <code>Register</code>.
    /// </summary>
    /// <param name="Reg">The <code>Register</code> that shall be freed.</param>
    public void FreeRegister(IRegister Reg)
    {
      if (Reg != null)
      {
        Assert(Reg.Usage > 0, "an unused register will get freed again (FreeRegister)");
        m_RegMan.FreeRegister(Reg);
      }
    }

    /// <summary>
    /// used to allocate an additional bottom temp register to have a place to calculate something temporarily. More or less a dirty hack to workaround missing temp regs, PushReg & PopReg would be better,but do not exist.
    /// </summary>
    /// <param name="RegType"><code>RegisterType</code> of the wanted temp.</param>
    /// <param name="bPushed">Must be set out very important. Defines if the returned register is already pushed to the stack because it was used within the operation.</param>
    /// <param name="RegsUsed">A list of register objects of registers, which are used in the operation. E.g. the allocation of a temporary register at Div operations. A good solution would be better pushing of the registers asynchron.</param>
    /// <returns>An allocated register.</returns>
    private IRegister AllocateTemporaryRegister(RegisterType RegType, out bool bPushed, params IRegister[] RegsUsed)
    {
      bPushed = false;

      // search first allocated register
      ArrayList alRegs = m_RegMan.GetRegisterList(RegType);
      foreach (IRegister Reg in alRegs)
      {
        if (Reg.Usage == 0)
        {
          Reg.Use();
          return (Reg);
        }
      }

      // search first register, which is not used in operation
      IRegister RegFree = null;
      foreach (IRegister Reg in alRegs)
      {
        bool bRegisterUsed = false;
        foreach (IRegister RegUsed in RegsUsed)
        {
          if (Reg == RegUsed)
          {
            bRegisterUsed = true;
            break;
          }
        }
        if (!bRegisterUsed)
        {
          RegFree = Reg;
          break;
        }
      }

      if (RegFree == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("ExpressionTooComplex"));
        return null;
      }
      bPushed = true;
      CodePush(RegFree, true);

      return (RegFree);
    }

    private void FreeTemporaryRegister(IRegister Reg, bool bPushed)
    {
      if (Reg == null)
        return;

      if (!bPushed)
      {
        Assert(Reg.Usage > 0, "an unused register will get freed again (FreeRegister)");
        m_RegMan.FreeRegister(Reg);
      }
      else
      {
        CodePop(Reg);
      }
    }

    /// <summary>
    /// Checks the register manager to fit.(allocated and freed registers fit).,which is a test at the end of a <code>POU</code> to determine mismatches.
    /// </summary>
    /// <returns></returns>
    public bool CheckRegisterManager()
    {
      if (!m_RegMan.CheckState())
      {
        Assert(false, "mismatch in register manager between allocating and freeing a register (CheckRegisterManager)");

        return false;
      }

      return true;
    }

    /// <summary>
    /// Access to the <code>Register</code> instance pointer.
    /// </summary>
    public IRegister InstancePointer
    {
      get
      {
        m_bInstancePointerUsed = true;
        return R_IP;
      }
    }

    /// <summary>
    /// Access to the <code>Register</code> stack pointer.
    /// </summary>
    public IRegister StackPointer
    {
      get { return R_SP; }
    }

    /// <summary>
    /// Access to the <code>Register</code> frame pointer.
    /// </summary>
    public IRegister FramePointer
    {
      get { return R_FP; }
    }

    /// <summary>
    /// Access to the <code>Register</code> return address pointer.
    /// </summary>
    public IRegister ReturnAddress
    {
      get { return R_RA; }
    }

    /// <summary>
    /// Gets an address register, with which global data can be accessed directly with a fix offset. The global base register (GP) is used for variable access. The backend keeps the currently loaded base address as long as possible and loads it again when the area changes, the offset does not fit or the address may have been lost (labels, jumps and calls). Base addresses are aligned to longwords.
    /// </summary>
    /// <param name="tc">The <code>TypeClass</code>, which will be accessed.</param>
    /// <param name="nAddress">The absolute address of the variable.</param>
    /// <param name="iArea">The area index.</param>
    /// <param name="nOffset">The offset which must be added to the base pointer.</param>
    /// <returns>Register, which was chosen to be a global data pointer. The requested object can be accessed through this register and the delta value.</returns>
    public IRegister GetGlobalDataPointer(TypeClass tc, int nAddress, int iArea, out int nOffset)
    {
      if (this.bVersionGreaterEqualV3400)
      {
        int typeSize = this.Adapter.GetTypeSize(tc);
        bool isAddressAligned = false;
        IRegister R;
        switch (typeSize)
        {
          case 1:
            isAddressAligned = true;
            break;
          case 2:
            isAddressAligned = nAddress % 2 == 0;
            break;
          case 4:
          case 8:
            isAddressAligned = nAddress % 4 == 0;
            break;
          default:
            isAddressAligned = true;
            break;
        }
        this.Assert(isAddressAligned, "address isn't aligned to type class (GetGlobalDataPointer)");
        R = this.GetGlobalDataPointer(nAddress, iArea, out nOffset);
        isAddressAligned = false;
        switch (typeSize)
        {
          case 1:
            isAddressAligned = true;
            break;
          case 2:
            isAddressAligned = nOffset % 2 == 0;
            break;
          case 4:
          case 8:
            isAddressAligned = nOffset % 4 == 0;
            break;
          default:
            isAddressAligned = true;
            break;
        }
        this.Assert(isAddressAligned, "offset isn't aligned to type class (GetGlobalDataPointer)");
        return R;
      }
      return this.GetGlobalDataPointer(nAddress, iArea, out nOffset);
    }
    public IRegister GetGlobalDataPointer(int nAddress, int iArea, out int nOffset)
    {

      int displacement = 0;

      if (m_globaldatainfo.IsAreaValid(iArea))
      {
        displacement = nAddress - m_globaldatainfo.CurrentLoadedAddress;

        if (FitsInImmediate(displacement, 16, true))
        {
          nOffset = displacement;
          return R_GP;
        }
      }
      int baseaddress = nAddress / 4 * 4; // longword aligned base address of the global base pointer
      m_globaldatainfo.SetCurrent(baseaddress, iArea);
      nOffset = nAddress - baseaddress;
      this.CodeLoadConstant((uint)baseaddress, R_GP, true, iArea);
      // Gp now is loaded with the base adress globalbase
      return R_GP;
    }

    /// <summary>
    /// Generates the prolog of the POU.
    /// </summary>
    /// <param name="bSystemEntry">true, if it is an entry of the code (PLC code start), e.g. module init/exit, main, process, etc.</param>
    public void GeneratePOUProlog(bool bSystemEntry, int nStackSize, int iArea, ICompiledPOU cpou)
    {
      this.m_globaldatainfo.Invalidate();
      m_code = FrontEnd.CreateDefaultCompiledCode();
      m_RegMan.Reset();
      m_bInstancePointerUsed = false;
      m_nCodegenStack = 0;
      m_nMaxCodegenStack = 0;

      CodeLink(nStackSize);

      m_PrologPush = new MultipleInstructionEntry();
      m_code.AppendEntry(m_PrologPush);

      if (bSystemEntry && cpou.Name != "__RELOCATE__CODE")
      {
        ISignature[] debughandlers = m_scope.FindSignature("SysCpuDebugHandler");
        if ((debughandlers != null) && (debughandlers.Length == 1))
        {
          CodeLoadConstant((uint)debughandlers[0].FPDataLocation.Offset, R_BP, true, (int)debughandlers[0].FPDataLocation.Area);
          CodeLoad(TypeClass.DWord, R_BP, null, 0, R_BP, 0);
        }
      }
    }

    /// <summary>
    /// Generates the epilog of the POU.
    /// </summary>
    /// <param name="bSystemExit">true, if the POU is the last POU of the evalution with respect to call depth. This limitation can cause to unused registers not being freed and automatic in/out parameters not being set back.</param>
    public void GeneratePOUEpilog(bool bSystemExit, int nStackSize)
    {
      ArrayList alUsedRegs = new ArrayList();

      ArrayList alRegs = m_RegMan.GetRegisterList(RegisterType.Address);
      foreach (IRegister Reg in alRegs)
      {
        if (this.bVersionGreaterEqualV34120 || !bSystemExit || IsCalleeSavedRegister(Reg))
        {
          if (Reg.EverUsed)
          {
            alUsedRegs.Add(Reg);
          }
        }
      }

      alRegs = m_RegMan.GetRegisterList(RegisterType.Data);
      foreach (IRegister Reg in alRegs)
      {
        if (this.bVersionGreaterEqualV34120 || !bSystemExit || IsCalleeSavedRegister(Reg))
        {
          if (Reg.EverUsed)
          {
            alUsedRegs.Add(Reg);
          }
        }
      }

      if (m_bInstancePointerUsed)
      {
        alUsedRegs.Add(R_IP);
      }

      if (bSystemExit)
      {
        if (IsCalleeSavedRegister(R_GP))
        {
          alUsedRegs.Add(R_GP);
        }

        if (IsCalleeSavedRegister(R_PARAM))
        {
          alUsedRegs.Add(R_PARAM);
        }
      }

      if (alUsedRegs.Count > 0)
      {
        m_PrologPush.Add(CodePush(alUsedRegs, false));
      }

      if (alUsedRegs.Count > 0)
      {
        CodePop(alUsedRegs);
      }

      this.CodeUnlinkAndReturn();

      m_RegMan.Reset();
      m_bInstancePointerUsed = false;

      Assert(m_nCodegenStack == 0, "stack is not fully cleared by the previous code (GeneratePOUEpilog)");
      ICompiledPOU5 cpou5 = this.Adapter.CurrentPOU as ICompiledPOU5;
      cpou5.CodeGeneratorStackSize = m_nMaxCodegenStack;

    }

    /// <summary>
    /// Returns the code, built for the compiled pou.
    /// </summary>
    /// <returns>The code.</returns>
    public ICompiledCode GenerateCode(ICompiledPOU cpou)
    {
      m_code.Generate(cpou);
      return m_code;
    }

    /// <summary>
    /// Is used to generate a conditional or unconditional jump to a label.
    /// </summary>
    /// <param name="RegCond">Is an optional parameter <code>Register</code> of the condition code. The boolean result in it shall be used for the condition.</param>
    /// <param name="stLabel">The label to set.</param>
    /// <param name="bJumpIfFalse">true if the jump should be taken if the condition is false, false otherwise.</param>
    public void CodeJump(IRegister RegCond, string stLabel, bool bJumpIfFalse)
    {
      uint uiJumpInstruction = 0;

      if (RegCond != null)
      {
        CodeMoveRegister2CC(RegCond);
      }
      if (bJumpIfFalse)
      {
        uiJumpInstruction = 0x00001803;
      }
      else
      {
        uiJumpInstruction = 0x00001003;
      }
      AppendInstruction(uiJumpInstruction);
      CodeJump(stLabel);
    }

    /// <summary>
    /// Is used to generate an unconditional jump to a label.
    /// </summary>
    /// <param name="stLabel">The label to set.</param>
    public void CodeJump(string stLabel)
    {
      uint uiJumpInstruction = 0xE2000000;
      int iIndex = -1;

      AppendInstruction(uiJumpInstruction, out iIndex);
      m_globaldatainfo.Invalidate();

      m_code.UseLabel(stLabel);

      AppendInstruction(Blackfin.BLACKFIN_NOP);
    }

    /// <summary>
    /// Used to generate a jump which jumps directly reads the operands and sets the CC bit as needed. This is generally better for the codegenerator, because allocating of temporary registers may be prevented.
    /// </summary>
    /// <param name="opCondition">The <code>Operator</code> condition which shall be proven.</param>
    /// <param name="tcOperands">The <code>TypeClass</code> of the operation.</param>
    /// <param name="Reg1">The first operand.</param>
    /// <param name="Reg2">The second operand.</param>
    /// <param name="stLabel">The label to the destination.</param>
    /// <returns>false, if the combination operand/operator/operand is not possible, otherwise true.</returns>
    public bool CodeJump(Operator opCondition, TypeClass tcOperands, IRegister Reg1, IRegister Reg2, string stLabel)
    {
      if (Adapter.IsLType(tcOperands) || Adapter.IsString(tcOperands))
      {
        return false;
      }

      bool bNotCC = false;
      if (!CodeCompare(opCondition, tcOperands, Reg1, Reg2, out bNotCC))
      {
        return false;
      }

      CodeJump(null, stLabel, bNotCC);

      return true;
    }

    /// <summary>
    /// Used to generate a jump which jumps directly reads the operands and sets the CC bit as needed. This is generally better for the codegenerator, because allocating of temporary registers may be prevented.
    /// </summary>
    /// <param name="opCondition">The <code>Operator</code> condition which shall be proven.</param>
    /// <param name="tcOperands">The <code>TypeClass</code> of the operation.</param>
    /// <param name="Reg">The operand.</param>
    /// <param name="l">The other operand encoded as long. The constant will extended to the size of the <code>TypeClass</code>.</param>
    /// <param name="stLabel">The label to the destination.</param>
    /// <returns>false, if the combination operand/operator/<code>long</code> is not possible, otherwise true.</returns>
    public bool CodeJump(Operator opCondition, TypeClass tcOperands, IRegister Reg, long l, string stLabel)
    {
      Int64Union uLong = new Int64Union();
      uLong.m_long = l;

      if (Adapter.IsLType(tcOperands) || Adapter.IsString(tcOperands))
      {
        return false;
      }

      bool bNotCC = false;
      if (!CodeCompareImmediate(opCondition, tcOperands, Reg, uLong, out bNotCC))
      {
        return false;
      }

      CodeJump(null, stLabel, bNotCC);

      return true;
    }

    /// <summary>
    /// Used to link the code and set the references to the right adress.
    /// </summary>
    /// <param name="stLabel">The label to define.</param>
    public string DefineLabel(string stLabel)
    {
      m_globaldatainfo.Invalidate();
      return m_code.DefineLabel(stLabel);
    }

    /// <summary>
    /// Generates a call to an <code>Operator</code> or <code>FunctionCall</code>. For external calls the used caller saved registers are saved and restored around the call and the parameter save area is allocated on the stack.
    /// </summary>
    /// <param name="RegAddress">The absolute target address.</param>
    /// <param name="bExternal">Is true if it is the call of a external POU (Code of the POU is given externally)</param>
    public void CodeCall(IRegister RegAddress, bool bExternal)
    {
      Assert(IsAddressRegister(RegAddress), "input must be an address register (CodeCall)");

      // save used registers
      ArrayList dRegs = m_RegMan.GetRegisterList(RegisterType.Data);
      ArrayList pRegs = m_RegMan.GetRegisterList(RegisterType.Address);

      if (bExternal)
      {
        CodeMove(StackPointer, R_PARAM);

        foreach (IRegister Reg in dRegs)
        {
          if ((Reg.Usage > 0) && (!IsCalleeSavedRegister(Reg)))
          {
            CodePush(Reg, true);
          }
        }
        foreach (IRegister Reg in pRegs)
        {
          if ((Reg.Usage > 0) && (!IsCalleeSavedRegister(Reg)))
          {
            CodePush(Reg, true);
          }
        }

        if (!IsCalleeSavedRegister(R_GP))
        {
          CodePush(R_GP, true);
        }
        if (!IsCalleeSavedRegister(R_FP))
        {
          CodePush(R_FP, true);
        }

        CodeAllocateStack(Blackfin.BLACKFIN_PARAMETER_SAVEAREA);
        this.RecordCodegenStack(Blackfin.BLACKFIN_PARAMETER_SAVEAREA);
      }

      uint uiInstr = 0x60;
      Set_ra(ref uiInstr, RegAddress);
      AppendInstruction(uiInstr);
      // After a Call, we lose our current Globalbase (if we use Globalbase), so we have to tell the blackfinbackend to load the globalbase address again
      m_globaldatainfo.Invalidate();

      if (bExternal)
      {
        CodeFreeStack(BLACKFIN_PARAMETER_SAVEAREA);
        this.RecordCodegenStack(-Blackfin.BLACKFIN_PARAMETER_SAVEAREA);

        if (!IsCalleeSavedRegister(R_FP))
        {
          CodePop(R_FP);
        }
        if (!IsCalleeSavedRegister(R_GP))
        {
          CodePop(R_GP);
        }

        // restore used registers
        for (int Count = pRegs.Count - 1; Count >= 0; --Count)
        {
          IRegister Reg = pRegs[Count] as IRegister;
          if ((Reg.Usage > 0) && (!IsCalleeSavedRegister(Reg)))
          {
            CodePop(Reg);
          }
        }
        for (int Count = dRegs.Count - 1; Count >= 0; --Count)
        {
          IRegister Reg = dRegs[Count] as IRegister;
          if ((Reg.Usage > 0) && (!IsCalleeSavedRegister(Reg)))
          {
            CodePop(Reg);
          }
        }
      }
    }

    /// <summary>
    /// Used to load an <code>Immediate</code> value into a <code>Register</code>.
    /// </summary>
    /// <param name="l">The <code>long</code> containing the Value.</param>
    /// <param name="tc">The <code>TypeClass</code> of the value.</param>
    /// <param name="RegDest">The destination <code>Register</code>.</param>
    public void CodeLoadConstant(long l, TypeClass tc, IRegister RegDest)
    {
      Assert(Adapter.IsScalar(tc), "non scalar constant type (CodeLoadConstant)");

      Int64Union uLong = new Int64Union();
      uLong.m_long = l;

      switch (tc)
      {
        case TypeClass.Bool:
          byte byBool = 0;
          if (uLong.m_ulong != 0)
          {
            byBool = 1;
          }
          CodeLoadConstant(byBool, RegDest, false, -1);
          break;

        default:
          CodeLoadConstant(uLong.m_uint0, RegDest, false, -1);
          if (Adapter.IsLType(tc))
            CodeLoadConstant(uLong.m_uint1, RegDest.PartnerReg, false, -1);
          break;
      }
    }

    /// <summary>
    /// Used to load a <code>String</code> constant into a <code>Register</code>.
    /// </summary>
    /// <param name="st">The constant <code>string</code>.</param>
    /// <param name="tc">The typeclass of the string.</param>
    /// <param name="RegDest">The destination <code>Register</code>.</param>
    public void CodeLoadConstant(string st, TypeClass tc, IRegister RegDest)
    {
      // save return register
      IRegister Reg1 = AllocateRegister(TypeClass.DWord);
      CodeMove(R_RA, Reg1);

      CodeMoveImmediate(0x2, RegDest, false);

      uint uiCallInstr = 0x70;
      Set_ra(ref uiCallInstr, RegDest);
      AppendInstruction(uiCallInstr);
      
      StringConstantEntry sEntry = null;
      if (tc == TypeClass.String)
      {
        sEntry = new StringConstantEntry(st, Encoding.Default);
      }
      else
      {
        sEntry = new StringConstantEntry(st, Encoding.Unicode);
      }

      uiCallInstr = 0x2000;
      if (Set_PCrelm2(ref uiCallInstr, sEntry.CodeSize + 2, 13))
      {
        CodeMove(R_RA, RegDest);
        CodeAddImmediate(RegDest, 0x6, RegDest);
        AppendInstruction(uiCallInstr);
      }
      else
      {
        CodeMove(R_RA, RegDest);
        CodeAddImmediate(RegDest, 0x8, RegDest);

        uiCallInstr = 0xE2000000;
        if (!Set_PCrelm2(ref uiCallInstr, sEntry.CodeSize + 4, 25))
        {
          Adapter.AddError(UserErrorMessages.LoadString("StringTooBig"));
          FreeRegister(Reg1);
          return;
        }
        AppendInstruction(uiCallInstr);
      }

      m_code.AppendEntry(sEntry);

      // restore return register
      CodeMove(Reg1, R_RA);
      FreeRegister(Reg1);
    }

    /// <summary>
    /// Loads a value into a <code>Register</code> from the given address.
    /// </summary>
    /// <param name="ARegBase">The absolute base address for the load.</param>
    /// <param name="RegIndex">An optional <code>Register</code>, which describes the relative base address.</param>
    /// <param name="nOffset">An optional <code>int</code>, which describes the relative offset address.</param>
    /// <param name="tc">The type class of the values.</param>
    /// <param name="RegDest">The <code>Register</code>, into which the destination is loaded.</param>
    /// <param name="nScale">An optional <code>int</code>, which describes the relative scale on RegIndex.</param>
    public void CodeLoad(TypeClass tc, IRegister ARegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale)
    {
      Assert(IsAddressRegister(ARegBase), "base must be an address register (CodeLoad)");

      IRegister ARegTmp = null;
      bool bDTmpPushed = false;
      int nTypeSize = this.Adapter.GetTypeSize(tc);

      if (nScale > 1)
        if (!this.ShiftIndexRegisterByScale(RegIndex, nScale))
          Assert(false, "index register is missed by this addressing mode or unknown scale is used (CodeLoad)");

      bool bFitsImmediate;
      if (nTypeSize < 8)
        bFitsImmediate = FitsInImmediateForCodeLoadOrStore(tc, nOffset);
      else
        bFitsImmediate = FitsInImmediateForCodeLoadOrStore(tc, nOffset + 4);

      // if Addressing mode RegIndex or to big offset
      if (RegIndex != null || !bFitsImmediate)
      {
        ARegTmp = AllocateTemporaryRegister(RegisterType.Address, out bDTmpPushed, ARegBase, RegIndex, RegDest);
        if (!bFitsImmediate)
        {
          if (RegIndex != null)
          {
            IRegister RegTmpConstSize = AllocateRegister(TypeClass.DInt);
            CodeLoadConstant((uint)nOffset, RegTmpConstSize, false, -1);
            CodeOperator(Operator.ADD, TypeClass.DInt, RegIndex, RegTmpConstSize, ref RegIndex);
            FreeRegister(RegTmpConstSize);
            CodeMove(RegIndex, ARegTmp);
          }
          else
          {
            CodeLoadConstant((uint)nOffset, ARegTmp, false, -1);
          }
          nOffset = 0;
          CodeOperator(Operator.ADD, TypeClass.DInt, ARegTmp, ARegBase, ref ARegTmp);
        }
        else
        {
          CodeMove(RegIndex, ARegTmp);
          CodeOperator(Operator.ADD, TypeClass.DInt, ARegTmp, ARegBase, ref ARegTmp);
        }
        ARegBase = ARegTmp;
      }

      CodeLoadOrStore(tc, ARegBase, nOffset, RegDest, true);
      if (nTypeSize == 8)
      {
        CodeLoadOrStore(tc, ARegBase, nOffset + 4, RegDest.PartnerReg, true);
      }

      if (ARegTmp != null)
        FreeTemporaryRegister(ARegTmp, bDTmpPushed);
    }

    private bool ShiftIndexRegisterByScale(IRegister RegIndex, int nScale)
    {
      int shift = 0;
      switch (nScale)
      {
        case 0x02:
          shift = 1;
          break;
        case 0x04:
          shift = 2;
          break;
        case 0x08:
          shift = 3;
          break;
        default:
          return false;
      }
      return this.CodeShiftImmediate(Operator.SHL, RegIndex, shift, RegIndex, true);
    }

    /// <summary>
    /// Stores a value from a <code>Register</code> to the given address.
    /// </summary>
    /// <param name="ARegBase">The absolute base address for the store.</param>
    /// <param name="RegIndex">The optional <code>Register</code>, which describes the relative base address.</param>
    /// <param name="nOffset">The optional <code>int</code>, which describes the relative offset address.</param>
    /// <param name="tc">The type class of the values.</param>
    /// <param name="RegSrc">The <code>Register</code>, from which the value given is taken.</param>
    /// <param name="nScale">An optional <code>int</code>, which describes the relative scale on RegIndex.</param>
    public void CodeStore(TypeClass tc, IRegister ARegBase, IRegister RegIndex, int nOffset, IRegister RegSrc, int nScale)
    {
      Assert(IsAddressRegister(ARegBase), "base must be an address register (CodeStore)");

      IRegister ARegTmp = null;
      bool bDTmpPushed = false;
      int nTypeSize = this.Adapter.GetTypeSize(tc);

      if (nScale > 1)
      {
        if (!this.ShiftIndexRegisterByScale(RegIndex, nScale))
          Assert(false, "index register is missed by this addressing mode or unknown scale is used (CodeStore)");
      }

      bool bFitsImmediate;
      if (nTypeSize < 8)
        bFitsImmediate = FitsInImmediateForCodeLoadOrStore(tc, nOffset);
      else
        bFitsImmediate = FitsInImmediateForCodeLoadOrStore(tc, nOffset + 4);

      // if Addressing mode RegIndex or to big offset
      if (RegIndex != null || !bFitsImmediate)
      {
        ARegTmp = AllocateTemporaryRegister(RegisterType.Address, out bDTmpPushed, RegIndex, ARegBase, RegSrc);
        if (!bFitsImmediate)
        {
          if (RegIndex != null)
          {
            IRegister RegTmpConstSize = AllocateRegister(TypeClass.DInt);
            CodeLoadConstant((uint)nOffset, RegTmpConstSize, false, -1);
            CodeOperator(Operator.ADD, TypeClass.DInt, RegIndex, RegTmpConstSize, ref RegIndex);
            FreeRegister(RegTmpConstSize);
            CodeMove(RegIndex, ARegTmp);
          }
          else
          {
            CodeLoadConstant((uint)nOffset, ARegTmp, false, -1);
          }
          nOffset = 0;
          CodeOperator(Operator.ADD, TypeClass.DInt, ARegTmp, ARegBase, ref ARegTmp);
        }
        else
        {
          CodeMove(RegIndex, ARegTmp);
          CodeOperator(Operator.ADD, TypeClass.DInt, ARegTmp, ARegBase, ref ARegTmp);
        }
        ARegBase = ARegTmp;
      }

      CodeLoadOrStore(tc, ARegBase, nOffset, RegSrc, false);
      if (nTypeSize == 8)
      {
        CodeLoadOrStore(tc, ARegBase, nOffset + 4, RegSrc.PartnerReg, false);
      }

      if (ARegTmp != null)
        FreeTemporaryRegister(ARegTmp, bDTmpPushed);
    }

    /// <summary>
    /// Loads the absolute address value into a <code>Register</code>.
    /// </summary>
    /// <param name="ARegBase">The absolute base address to use.</param>
    /// <param name="RegIndex">The relative sum and an optional (can be null) <code>Register</code> serving addresses to be used.</param>
    /// <param name="nOffset">The relative sum and an optional (can be null) <code>int</code> serving addresses to be used.</param>
    /// <param name="ARegDest">THe <code>Register</code> holding the resulting absolute address.</param>
    /// <param name="nScale">An optional <code>int</code>, which describes the relative scale on RegIndex.</param>
    public void CodeLoadAddress(IRegister ARegBase, IRegister RegIndex, int nOffset, IRegister ARegDest, int nScale)
    {
      Assert(IsAddressRegister(ARegBase), "base must be an address register (CodeLoadAddress)");
      Assert(IsAddressRegister(ARegDest), "destination must be an address register (CodeLoadAddress)");

      // do nothing, if there is no index and offset or the absolute address is already the good one
      if ((RegIndex == null) && (nOffset == 0))
      {
        if (ARegBase != ARegDest)
        {
          this.CodeMove(ARegBase, ARegDest);
        }
        return;
      }

      if (RegIndex != null)
      {
        IRegister ARegTmp = null;
        bool bDTmpPushed = false;
        if (nScale > 1)
          if (!this.ShiftIndexRegisterByScale(RegIndex, nScale))
            Assert(false, "index register is missed by this addressing mode or unknown scale is used (CodeLoadAddress)");

        ARegTmp = AllocateTemporaryRegister(RegisterType.Address, out bDTmpPushed, ARegBase, RegIndex, ARegDest);
        this.CodeMove(RegIndex, ARegTmp);
        this.CodeOperator(Operator.ADD, TypeClass.DWord, ARegBase, ARegTmp, ref ARegDest);
        FreeTemporaryRegister(ARegTmp, bDTmpPushed);
        ARegBase = ARegDest;
      }

      if ((nOffset != 0) || (ARegBase != ARegDest))
      {
        bool bNotFitsImmediate = false;
        if (this.bVersionGreaterEqualV3200)
          bNotFitsImmediate = !this.CodeAddImmediate(ARegBase, nOffset, ARegDest);
        else
          bNotFitsImmediate = !this.CodeAddImmediate(ARegBase, (short)nOffset, ARegDest);
        // if the offset is too big
        if (bNotFitsImmediate)
        {
          bool bAddrTmpPushed = false;
          IRegister ARegTmp = AllocateTemporaryRegister(RegisterType.Address, out bAddrTmpPushed, ARegBase, RegIndex, ARegDest);
          CodeLoadConstant((uint)nOffset, ARegTmp, false, -1);
          CodeOperator(Operator.ADD, TypeClass.DInt, ARegBase, ARegTmp, ref ARegDest);
          FreeTemporaryRegister(ARegTmp, bAddrTmpPushed);
        }
      }
    }

    /// <summary>
    /// All operators can be emitted with this function. Operators, which are not supported for the target architecture or with the give type combination will emit an error.
    /// </summary>
    /// <param name="op">The <code>Operator</code> to emit.</param>
    /// <param name="tc">The <code>TypeClass</code> of the operation.</param>
    /// <param name="RegOpA">The first operand.</param>
    /// <param name="RegOpB">An optional (can be null) second operand.</param>
    /// <param name="RegDest">The destination register of the operation. Any unnecessary temporary allocations can be prevented by setting this to one of the given operands.</param>
    public void CodeOperator(Operator op, TypeClass tc, IRegister RegOpA, IRegister RegOpB, ref IRegister RegDest)
    {
      switch (op)
      {
        case Operator.AND:
        case Operator.OR:
        case Operator.XOR:
        case Operator.NOT:
        case Operator.eq:
        case Operator.noteq:
        case Operator.gt_equal:
        case Operator.gt:
        case Operator.lt_equal:
        case Operator.lt:
          if (Adapter.IsReal(tc))
          {
            Adapter.AddError(UserErrorMessages.LoadString("OpNotSupportedForReals", Adapter.GetOperatorText(op)));
          }
          break;
        case Operator.SEL:
          // the selection is done by the front end
          break;
        default:
          if (Adapter.IsReal(tc) || Adapter.IsLType(tc))
          {
            Adapter.AddError(UserErrorMessages.LoadString("OpNotSupportedForRealsAndLongs", Adapter.GetOperatorText(op)));
          }
          break;
      }

      uint uiInstr = 0;

      // Special handling if RegDest is pointer/address registers
      IRegister RegTmpToMoveBack = null;
      if (RegDest != null && TypeNeedsAddressRegister(tc))
      {
        if (!this.IsAddressRegister(RegDest) && !this.IsComparison(op))
        {
          if (this.bVersionGreaterEqualV3211 == true)
          {
            RegTmpToMoveBack = RegDest;
            RegDest = AllocateRegister(TypeClass.Pointer);
          }
          else
          {
            if (this.IsAddressRegister(RegOpA))
            {
              RegDest = RegOpA;
            }
            else if (this.IsAddressRegister(RegOpB))
            {
              RegDest = RegOpB;
            }
          }
        }
      }

      switch (op)
      {
        case Operator.INC:
          {
            // the 32 bit value is stored as two halfwords at offset 2 (low) and offset 6 (high)
            IRegister ARegValueBase = RegOpA;
            if (!IsAddressRegister(RegOpA))
            {
              ARegValueBase = AllocateRegister(TypeClass.Pointer);
              CodeMove(RegOpA, ARegValueBase);
            }
            IRegister RegValue = AllocateRegister(TypeClass.DInt);
            CodeLoad(TypeClass.Word, ARegValueBase, null, 6, RegValue, -1);
            CodeShiftImmediate(Operator.SHL, RegValue, 16, RegValue, true);
            IRegister RegLowHalf = AllocateRegister(TypeClass.DInt);
            CodeLoad(TypeClass.Word, ARegValueBase, null, 2, RegLowHalf, -1);
            CodeOperator(Operator.OR, TypeClass.DWord, RegValue, RegLowHalf, ref RegValue);
            FreeRegister(RegLowHalf);
            CodeOperator(Operator.ADD, TypeClass.DInt, RegOpB, RegValue, ref RegValue);
            CodeStore(TypeClass.Word, ARegValueBase, null, 2, RegValue, -1);
            CodeShiftImmediate(Operator.SHR, RegValue, 16, RegValue, true);
            CodeStore(TypeClass.Word, ARegValueBase, null, 6, RegValue, -1);
            FreeRegister(RegValue);
            if (!IsAddressRegister(RegOpA))
            {
              FreeRegister(ARegValueBase);
            }
          }
          break;
        case Operator.SHL:
          CodeShiftRegister(op, RegOpA, RegOpB, RegDest, true);
          break;
        case Operator.SHR:
          CodeShiftRegister(op, RegOpA, RegOpB, RegDest, !Adapter.IsSigned(tc));
          break;
        case Operator.min:
          {
            Assert(RegOpA == RegDest, "destination must be the first operand in operator 'MIN' (CodeOperator)");
            if (Adapter.IsString(tc) || Adapter.IsLType(tc) || (Adapter.GetTypeSize(tc) == 4 && !Adapter.IsSigned(tc)))
            {
              FrontEnd.CodeMinMax(op, tc, RegOpA, RegOpB);
              if (RegTmpToMoveBack != null)
              {
                FreeRegister(RegTmpToMoveBack);
              }

              return;
            }
            IRegister RegMinA = RegOpA;
            IRegister RegMinB = RegOpB;
            IRegister RegMinDest = RegDest;
            if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
            {
              if (bVersionGreaterEqualV3520)
              {
                ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, out RegMinA, out RegMinB, out RegMinDest);
              }
              else
              {
                Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
                if (RegTmpToMoveBack != null)
                {
                  FreeRegister(RegTmpToMoveBack);
                }

                return;
              }
            }
            uiInstr = 0xC4074000;
            Set_ra(ref uiInstr, RegMinA);
            Set_rb(ref uiInstr, RegMinB);
            Set_rd(ref uiInstr, RegMinDest);
            AppendInstruction(uiInstr);
            CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, RegMinA, RegMinB, RegMinDest, MOVE_TO_ORGDEST);
          }
          break;
        case Operator.max:
          {
            Assert(RegOpA == RegDest, "destination must be the first operand in operator 'MAX' (CodeOperator)");
            if (Adapter.IsString(tc) || Adapter.IsLType(tc) || (Adapter.GetTypeSize(tc) == 4 && !Adapter.IsSigned(tc)))
            {
              FrontEnd.CodeMinMax(op, tc, RegOpA, RegOpB);
              if (RegTmpToMoveBack != null)
              {
                FreeRegister(RegTmpToMoveBack);
              }

              return;
            }
            IRegister RegMaxA = RegOpA;
            IRegister RegMaxB = RegOpB;
            IRegister RegMaxDest = RegDest;
            if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
            {
              if (bVersionGreaterEqualV3520)
              {
                ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, out RegMaxA, out RegMaxB, out RegMaxDest);
              }
              else
              {
                Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
                if (RegTmpToMoveBack != null)
                {
                  FreeRegister(RegTmpToMoveBack);
                }

                return;
              }
            }
            uiInstr = 0xC4070000;
            Set_ra(ref uiInstr, RegMaxA);
            Set_rb(ref uiInstr, RegMaxB);
            Set_rd(ref uiInstr, RegMaxDest);
            AppendInstruction(uiInstr);
            CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, RegMaxA, RegMaxB, RegMaxDest, MOVE_TO_ORGDEST);
          }
          break;
        case Operator.abs:
          {
            IRegister RegAbsDest = RegDest;
            IRegister RegAbsA = RegOpA;
            if (!IsDataRegister(RegOpA) || !IsDataRegister(RegDest))
            {
              if (bVersionGreaterEqualV3520)
              {
                Change1stOperandAndDestToDRegs(RegOpA, RegDest, out RegAbsA, out RegAbsDest);
              }
              else
              {
                Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
                if (RegTmpToMoveBack != null)
                {
                  FreeRegister(RegTmpToMoveBack);
                }

                return;
              }
            }
            uiInstr = 0xC4078000;
            Set_rb(ref uiInstr, RegAbsA);
            Set_rd(ref uiInstr, RegAbsDest);
            AppendInstruction(uiInstr);
            CleanUp1stDRegOperandAndDest(RegOpA, RegDest, RegAbsA, RegAbsDest, MOVE_TO_ORGDEST);
          }
          break;
        case Operator.ROL:
        case Operator.ROR:
          {
            Assert(RegOpA.Num == RegDest.Num, "destination must be the first operand in operator 'ROL/ROR' (CodeOperator)");
            string stStartLabel = Adapter.MakeUniqueLabel("__ROL_START");
            string stEndLabel = Adapter.MakeUniqueLabel("__ROL_END");
            DefineLabel(stStartLabel);
            IRegister RegCond = AllocateRegister(tc);
            CodeSetOnConditionImmediate(Operator.lt_equal, TypeClass.DInt, RegOpB, 0, ref RegCond);
            CodeJump(RegCond, stEndLabel, false);
            FreeRegister(RegCond);
            if (op == Operator.ROL)
            {
              CodeRotateWithShifts(RegOpA, tc, true);
            }
            else
            {
              CodeRotateWithShifts(RegOpA, tc, false);
            }
            CodeAddImmediate(RegOpB, -1, RegOpB);
            CodeJump(stStartLabel);
            DefineLabel(stEndLabel);
            CodeExtractType(RegOpA, tc, Adapter.IsSigned(tc));
          }
          break;
        case Operator.SEL:
          FrontEnd.CodeSel(tc, RegOpA, RegOpB, RegDest);
          break;
        case Operator.ADD:
          // POINTER_REG <= POINTER_REG + POINTER_REG or DATA_REG <= DATA_REG + DATA_REG
          if (IsDataRegister(RegOpA) && IsDataRegister(RegOpB) && IsDataRegister(RegDest))
          {
            uiInstr = 0x5000;
          }
          else if (IsAddressRegister(RegOpA) && IsAddressRegister(RegOpB) && IsAddressRegister(RegDest))
          {
            uiInstr = 0x5A00;
          }
          else
          {
            AppendInstruction(0xC4088000);
            CodeMove(RegOpA, R_A0);
            CodeMove(RegOpB, R_A1);

            if (IsDataRegister(RegDest))
            {
              uiInstr = 0xC40B0000;
              Set_rd(ref uiInstr, RegDest);
              AppendInstruction(uiInstr);
            }
            else
            {
              AppendInstruction(0xC40B8000);
              CodeMove(R_A0, RegDest);
            }
            break;
          }
          Set_ra(ref uiInstr, RegOpA);
          Set_rb(ref uiInstr, RegOpB);
          Set_rc(ref uiInstr, RegDest);
          AppendInstruction(uiInstr);
          break;
        case Operator.SUB:
          if (IsDataRegister(RegOpA) && IsDataRegister(RegOpB) && IsDataRegister(RegDest))
          {
            uiInstr = 0x5200;
            Set_ra(ref uiInstr, RegOpA);
            Set_rb(ref uiInstr, RegOpB);
            Set_rc(ref uiInstr, RegDest);
            AppendInstruction(uiInstr);
          }
          else
          {
            AppendInstruction(0xC4088000);
            CodeMove(RegOpA, R_A0);
            CodeMove(RegOpB, R_A1);
            AppendInstruction(0xC40BC000);
            if (this.bVersionGreaterEqualV3400 && this.IsAddressRegister(RegOpA) && this.IsAddressRegister(RegOpB) && this.IsAddressRegister(RegDest))
            {
              FreeRegister(RegDest);
              RegDest = AllocateRegister(TypeClass.DInt);
            }
            CodeMove(R_A0, RegDest);
          }

          break;
        case Operator.MUL:
          IRegister RegTmpA = RegOpA;
          IRegister RegTmpB = RegOpB;
          IRegister RegTmpDest = RegDest;
          if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
          {
            if (bVersionGreaterEqualV3520)
            {
              ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, out RegTmpA, out RegTmpB, out RegTmpDest);
            }
            else
            {
              Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
              if (RegTmpToMoveBack != null)
              {
                FreeRegister(RegTmpToMoveBack);
              }

              return;
            }
          }

          uiInstr = 0x40C0;

          if (RegTmpDest == RegTmpA)
          {
            Set_ra(ref uiInstr, RegTmpA);
            Set_rb(ref uiInstr, RegTmpB);
          }
          else if (RegTmpDest == RegTmpB)
          {
            Set_ra(ref uiInstr, RegTmpB);
            Set_rb(ref uiInstr, RegTmpA);
          }
          else
          {
            CodeMove(RegTmpA, RegTmpDest);
            Set_ra(ref uiInstr, RegTmpDest);
            Set_rb(ref uiInstr, RegTmpB);
          }
          AppendInstruction(uiInstr);
          CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, RegTmpA, RegTmpB, RegTmpDest, MOVE_TO_ORGDEST);
          break;
        case Operator.AND:
        case Operator.OR:
        case Operator.XOR:
          CodeBoolOpRegister(op, RegOpA, RegOpB, RegDest, true);
          if (Adapter.IsLType(tc))
          {
            CodeBoolOpRegister(op, RegOpA.PartnerReg, RegOpB.PartnerReg, RegDest.PartnerReg, true);
          }

          break;
        case Operator.eq:
        case Operator.noteq:
        case Operator.gt_equal:
        case Operator.gt:
        case Operator.lt_equal:
        case Operator.lt:
          {
            IRegister RegDestTmp = RegDest;
            bool bIsDestTmp = false;
            if (IsAddressRegister(RegDest))
            {
              RegDestTmp = AllocateRegister(TypeClass.DInt);
              bIsDestTmp = true;
            }
            if (Adapter.IsString(tc))
            {
              FrontEnd.CodeStringCompare(op, tc, RegOpA, RegOpB, ref RegDestTmp);
            }
            else if (Adapter.IsLType(tc))
            {
              FrontEnd.CodeLIntegerCompare(op, tc, RegOpA, RegOpB, ref RegDestTmp);
            }
            else
            {
              CodeSetOnConditionRegister(op, tc, RegOpA, RegOpB, RegDestTmp);
            }
            if (bIsDestTmp)
            {
              FreeRegister(RegDest);
            }
            if (RegDest != RegDestTmp)
            {
              RegDest = RegDestTmp;
            }
          }
          break;
        case Operator.NOT:
          if (tc == TypeClass.Bool || tc == TypeClass.Bit)
          {
            CodeSetOnConditionImmediate(Operator.lt, tc, RegOpA, 1, ref RegDest);
          }
          else
          {
            this.CodeBoolOpRegister(op, RegOpA, null, RegDest, false);
            if (Adapter.IsLType(tc))
            {
              this.CodeBoolOpRegister(op, RegOpA.PartnerReg, null, RegDest.PartnerReg, false);
            }
            else
            {
              this.CodeExtractType(RegDest, tc, false);
            }
          }
          break;
        case Operator.COMPLEMENT:
          IRegister RegDestTmp1 = RegDest;
          IRegister RegOpATmp = RegOpA;
          if (!IsAddressRegister(RegOpA))
          {
            if (bVersionGreaterEqualV3520)
            {
              RegOpATmp = AllocateRegister(TypeClass.Pointer);
              CodeMove(RegOpA, RegOpATmp);
            }
            else
            {
              Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", Adapter.GetOperatorText(op)));
              if (RegTmpToMoveBack != null)
              {
                FreeRegister(RegTmpToMoveBack);
              }

              return;
            }
          }

          uiInstr = 0x00B0;
          Set_ra(ref uiInstr, RegOpATmp);
          AppendInstruction(uiInstr);
          if (IsAddressRegister(RegDest))
          {
            RegDestTmp1 = AllocateRegister(TypeClass.Bool);
          }
          CodeMoveCC2Register(RegDestTmp1, false);
          if (RegDest != RegDestTmp1)
          {
            FreeRegister(RegDest);
            RegDest = RegDestTmp1;
          }
          if (RegOpA != RegOpATmp)
          {
            FreeRegister(RegOpATmp);
          } break;
        default:
          Adapter.AddError(UserErrorMessages.LoadString("OpNotSupported", Adapter.GetOperatorText(op)));
          break;
      }

      if (RegTmpToMoveBack != null)
      {
        FreeRegister(RegTmpToMoveBack);
      }
    }

    /// <summary>
    /// This function is available because some blackfin opcodes support immediate logical, arithmetic and shift operators directly. This can be much faster. Will fall into default case if the constant will not fit into an immediate value, or is not supported on the blackfin. The destinationregister will be set correctly as well as the type will be extended if needed.
    /// </summary>
    /// <param name="op"><code>Operator</code> to emit.</param>
    /// <param name="tc">The <code>TypeClass</code> of the operation.</param>
    /// <param name="RegOpA">The first operand.</param>
    /// <param name="l">The other operand encoded as a <code>long</code>.</param>
    /// <param name="RegDest">The destination register of the operation. Any unnecessary temporary allocations can be prevented by setting this to one of the given operands.</param>
    /// <returns>false if the operation/operands are not possible. True if the operation worked.</returns>
    public bool CodeOperatorConst(Operator op, TypeClass tc, IRegister RegOpA, long l, ref IRegister RegDest, bool bOp1IsConst)
    {
      Int64Union uLong = new Int64Union();
      uLong.m_long = l;

      if (bOp1IsConst && !Adapter.IsCommutative(op))
        return false;

      if (!Adapter.IsScalar(tc))
      {
        return false;
      }
      if (Adapter.IsReal(tc))
      {
        return false;
      }
      if (Adapter.IsLType(tc))
      {
        return false;
      }

      long lValue = uLong.m_long;

      switch (op)
      {
        case Operator.ADD:
          return this.CodeAddImmediate(RegOpA, lValue, RegDest);
        case Operator.SUB:
          return this.CodeAddImmediate(RegOpA, lValue * -1, RegDest);
        case Operator.SHL:
          return this.CodeShiftImmediate(op, RegOpA, lValue, RegDest, true);
        case Operator.SHR:
          return this.CodeShiftImmediate(op, RegOpA, lValue, RegDest, !Adapter.IsSigned(tc));
        case Operator.eq:
        case Operator.noteq:
        case Operator.gt_equal:
        case Operator.gt:
        case Operator.lt_equal:
        case Operator.lt:
          {
            IRegister RegDestTmp = RegDest;
            bool bSucceeded = false;
            bool bIsDestTmp = false;
            if (IsAddressRegister(RegDest))
            {
              RegDestTmp = AllocateRegister(TypeClass.Bool); bIsDestTmp = true;
            }
            bSucceeded = CodeSetOnConditionImmediate(op, tc, RegOpA, lValue, ref RegDestTmp);
            if (bSucceeded)
            {
              if (bIsDestTmp)
              {
                FreeRegister(RegDest);
              }
              if (RegDest != RegDestTmp)
              {
                RegDest = RegDestTmp;
              }
            }
            else
            {
              if (bIsDestTmp)
              {
                FreeRegister(RegDestTmp);
              }
            }
            return (bSucceeded);
          }
        case Operator.DIV:
          {
            if (bVersionGreaterEqualV3530 == true)
            {
              if (lValue < 0) // Not supported by instructions or addressed through operator instruction since result differs
                return false;
              else if (lValue == 0)
              {
                Adapter.AddError(UserErrorMessages.LoadString("DivisionByZero"));
                return true;
              }
              else if (lValue == 1)
              {
                if (RegOpA != RegDest)
                {
                  CodeMove(RegOpA, RegDest);
                }
                return true;
              }

              long lShift = 0;
              if (!Adapter.IsSigned(tc) && IsResolvableByShift(lValue, out lShift))
              {
                IRegister RegTmpDest = RegDest;
                IRegister RegTmpA = RegOpA;

                Change1stOperandAndDestToDRegs(RegOpA, RegDest, out RegTmpA, out RegTmpDest);
                if (!CodeShiftImmediate(Operator.SHR, RegTmpA, lShift, RegTmpDest, !Adapter.IsSigned(tc)))
                {
                  CleanUp1stDRegOperandAndDest(RegOpA, RegDest, RegTmpA, RegTmpDest, NO_MOVE);
                  return false;
                }
                CleanUp1stDRegOperandAndChangeToNewDest(RegOpA, ref RegDest, RegTmpA, RegTmpDest);
                return true;
              }
            }
          }
          return false;
        case Operator.MUL:
          {
            if (bVersionGreaterEqualV3530 == true)
            {
              if (lValue == 0)
              {
                CodeMoveImmediate(0, RegDest, false);
                return true;
              }
              else if (lValue == 1)
              {
                if (RegOpA != RegDest)
                {
                  CodeMove(RegOpA, RegDest);
                }
                return true;
              }
              long lShift = 0;
              if (IsResolvableByShift(lValue, out lShift))
              {
                IRegister RegTmpDest = RegDest;
                IRegister RegTmpA = RegOpA;

                Change1stOperandAndDestToDRegs(RegOpA, RegDest, out RegTmpA, out RegTmpDest);
                if (!CodeShiftImmediate(Operator.SHL, RegTmpA, lShift, RegTmpDest, true))
                {
                  CleanUp1stDRegOperandAndDest(RegOpA, RegDest, RegTmpA, RegTmpDest, NO_MOVE);
                  return false;
                }
                CleanUp1stDRegOperandAndDest(RegOpA, RegDest, RegTmpA, RegTmpDest, MOVE_TO_ORGDEST);
                return true;
              }
            }
          }
          return false;
        default:
          return (false);

      }
    }

    /// <summary>
    /// Emits a nop - statement.
    /// </summary>
    public void CodeNop()
    {
      AppendInstruction(BLACKFIN_NOP);
    }

    /// <summary>
    /// CodeConvert The conversion, except the two special LTIME/DINT conversions.
    /// </summary>
    /// <param name="RegSrc">The <code>Register</code> holding the source value.</param>
    /// <param name="tcFrom">The <code>TypeClass</code> of the source value.</param>
    /// <param name="tcTo">The <code>TypeClass</code> of the destination.</param>
    /// <param name="bImplicit">true if an implicit conversion should be carried out, else false.</param>
    /// <returns>The <code>Register</code> holding the resulting value, probably extended over the old value.</returns>
    public IRegister CodeConvert(IRegister RegSrc, TypeClass tcFrom, TypeClass tcTo, bool bImplicit)
    {
      if (tcFrom == tcTo)
      {
        return (RegSrc);
      }

      if (tcFrom == TypeClass.Bool && tcTo == TypeClass.Bit)
        return (RegSrc);
      if (tcFrom == TypeClass.Bit && tcTo == TypeClass.Bool)
        return (RegSrc);
      if (Adapter.IsLType(tcFrom) && Adapter.IsLType(tcTo))
      {
        return (RegSrc);
      }

      Assert(!Adapter.IsReal(tcFrom) && !Adapter.IsReal(tcTo),
          "real conversion type is not supported (CodeConvert)");

      Assert(Adapter.IsScalar(tcFrom) && Adapter.IsScalar(tcTo),
          "only scalar conversion types are supported (CodeConvert)");

      Assert(!Adapter.IsString(tcFrom) && !Adapter.IsString(tcTo),
          "string conversion type is not supported (CodeConvert)");

      if (Adapter.IsLType(tcTo))
      {
        // Unsigned integers may be implicitly converted to 64 bit -> pass a zero HighDWord

        if (Adapter.IsSigned(tcFrom))
        {
          // This conversion is handled externally by the function call API
          Assert(false, "conversion must be done externally (CodeConvert)");
          return RegSrc;
        }
        IRegister RegLow = AllocateRegister(TypeClass.DWord);

        RegSrc.PartnerReg = RegLow;
        CodeMoveImmediate(0, RegLow, false);
        return RegSrc;
      }

      if (Adapter.IsLType(tcFrom))
      {
        if (tcTo == TypeClass.Bool || tcTo == TypeClass.Bit)
        {
          CodeOperator(Operator.OR, TypeClass.DWord, RegSrc, RegSrc.PartnerReg, ref RegSrc);
        }

        if (Adapter.IsSigned(tcFrom))
          CodeConvert(RegSrc, TypeClass.DInt, tcTo, bImplicit);
        else
          CodeConvert(RegSrc, TypeClass.DWord, tcTo, bImplicit);
        FreeRegister(RegSrc.PartnerReg);
        RegSrc.PartnerReg = null;

        return RegSrc;
      }

      if (bImplicit)
      {
        return (RegSrc);
      }

      switch (tcTo)
      {
        case TypeClass.Bool:
        case TypeClass.Bit:
          switch (tcFrom)
          {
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
                IRegister RegResult = RegSrc;
                CodeSetOnConditionImmediate(Operator.NE, tcTo, RegSrc, 0, ref RegResult);
                Assert(RegResult == RegSrc, "register mismatch after call (CodeConvert)");
                return RegResult;
              }
            default:
              {
                Adapter.AddError(UserErrorMessages.LoadString("ConversionNotSupported"));
              }
              break;
          }
          break;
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
          switch (tcFrom)
          {
            case TypeClass.Bool:
            case TypeClass.Bit:
              {
                IRegister RegResult = RegSrc;
                CodeSetOnConditionImmediate(Operator.NE, tcFrom, RegSrc, 0, ref RegResult);
                Assert(RegResult == RegSrc, "register mismatch after call (CodeConvert)");
                return RegResult;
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
              int nSizeFrom = Adapter.GetTypeSize(tcFrom);
              int nSizeTo = Adapter.GetTypeSize(tcTo);
              bool bSignedFrom = Adapter.IsSigned(tcFrom);
              bool bSignedTo = Adapter.IsSigned(tcTo);

              if (nSizeFrom < nSizeTo)
              {
                if (bSignedFrom)
                {
                  CodeExtractType(RegSrc, tcFrom, true);
                  if (!bSignedTo)
                  {
                    CodeExtractType(RegSrc, tcTo, false);
                  }
                }
                else
                {
                  CodeExtractType(RegSrc, tcFrom, false);
                }
              }
              else if (nSizeFrom == nSizeTo && nSizeTo != 4)
              {
                CodeExtractType(RegSrc, tcTo, bSignedTo);
              }
              else if (nSizeFrom > nSizeTo)
              {
                CodeExtractType(RegSrc, tcTo, bSignedTo);
              }
              break;
            default:
              {
                Adapter.AddError(UserErrorMessages.LoadString("ConversionNotSupported"));
              }
              break;
          }

          break;
        default:
          {
            Adapter.AddError(UserErrorMessages.LoadString("ConversionNotSupported"));
          }
          break;
      }

      return (RegSrc);
    }

    /// <summary>
    /// Creates a jumptable.
    /// </summary>
    /// <param name="tc">The type class of the selector.</param>
    /// <param name="lStart">The start selector value.</param>
    /// <param name="lEnd">The end selector value.</param>
    /// <returns>An instance of the <code>RiscJumpTable</code>, or null if not supported.</returns>
    public IRiscJumpTable CreateJumpTable(TypeClass tc, long lStart, long lEnd)
    {
      // Not supported
      return null;
    }

    /// <summary>
    /// Emits a jump through the jump table.
    /// </summary>
    /// <param name="RegSwitch">The register holding the selector value.</param>
    /// <param name="rjt">The jump table with the adresses.</param>
    public void CodeJumpTable(IRegister RegSwitch, IRiscJumpTable rjt)
    {

    }

    /// <summary>
    /// Optimized version Used to move <code>Register</code> contents into another <code>Register</code>.
    /// </summary>
    /// <param name="RegSrc">The source register.</param>
    /// <param name="RegDest">The destination register.</param>
    public void CodeMove(IRegister RegSrc, IRegister RegDest)
    {
      CodeMoveRegister(RegSrc, RegDest, true);
    }

    /// <summary>
    /// This function increments a <code>register</code> only some bytes (2 or 4).
    /// </summary>
    /// <param name="Reg"><code>Register</code> to increment.</param>
    /// <param name="byCount">The increment steps.</param>
    public void CodeIncrement(IRegister Reg, byte byCount)
    {
      Debug.Assert(Reg.PartnerReg == null);

      if (!CodeAddImmediate(Reg, byCount, Reg))
      {
        Adapter.AddError(UserErrorMessages.LoadString("Const7TooBig", "ADD"));
      }
    }

    /// <summary>
    /// Copies a memory block, done by the front end.
    /// </summary>
    /// <param name="RegSrc">The register holding the source address.</param>
    /// <param name="RegDest">The register holding the destination address.</param>
    /// <param name="count">The number of bytes to copy.</param>
    public void CodeMemcopy(IRegister RegSrc, IRegister RegDest, uint count)
    {
      FrontEnd.CodeMemcopy(RegSrc, RegDest, count);
    }

    /// <summary>
    /// Copies a string, done by the front end.
    /// </summary>
    /// <param name="RegSrc">The register holding the source address.</param>
    /// <param name="RegDest">The register holding the destination address.</param>
    /// <param name="uiSize">The size of the string.</param>
    /// <param name="tc">The typeclass of the string.</param>
    public void CodeStringCopy(IRegister RegSrc, IRegister RegDest, uint uiSize, TypeClass tc)
    {
      FrontEnd.CodeStringCopy(RegSrc, RegDest, uiSize, tc);
    }

    /// <summary>
    /// This function, which simply returns does nothing, because there are no direct bitaccesses possible.
    /// </summary>
    /// <param name="tc">The <code>TypeClass</code> of the variable.</param>
    /// <param name="access">The type of bit access.</param>
    /// <returns>True, if blackfin supports direct access, else false.</returns>
    public bool HasDirectAccess(TypeClass tc, Access access)
    {
      return false;
    }

    /// <summary>
    /// Provides bit access, that means reading the value, setting and resetting bits.
    /// </summary>
    /// <param name="RegSrc">The <code>Register</code>, which holds the value to read or the condition for setting and resetting.</param>
    /// <param name="RegDest">The <code>Register</code>, which will get the result.</param>
    /// <param name="access">The type of access.</param>
    /// <param name="nBitNr">The bit number to be accessed for the given Access.</param>
    public void CodeRegisterBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr)
    {
      if (nBitNr >= 64 || nBitNr < 0)
        Adapter.AddError(UserErrorMessages.LoadString("BitNrOutOfRange"));

      if (nBitNr > 31)
      {
        if (access == Access.Read)
        {
          if (RegSrc.PartnerReg == null)
            Adapter.AddError(UserErrorMessages.LoadString("OperationNeeds64BitInt"));

          RegSrc = RegSrc.PartnerReg;
        }
        else
        {
          if (RegDest.PartnerReg == null)
            Adapter.AddError(UserErrorMessages.LoadString("OperationNeeds64BitInt"));

          RegDest = RegDest.PartnerReg;
        }
        nBitNr = nBitNr - 32;
      }

      switch (access)
      {
        #region Read
        case Access.Read:
          CodeShiftImmediate(Operator.SHL, RegSrc, 31 - nBitNr, RegDest, true);
          CodeShiftImmediate(Operator.SHR, RegDest, 31, RegDest, true);
          break;
        #endregion

        #region Set/Reset
        case Access.Set:
        case Access.Reset:
        case Access.SetReset:
          {
            IRegister TmpReg = AllocateRegister(TypeClass.DWord);
            string SetResetLabel = Adapter.MakeUniqueLabel("__SetResetLabel__");
            CodeJump(RegSrc, SetResetLabel, true);
            switch (access)
            {
              case Access.Set:
                ms_Int64Union.m_ulong = 0;
                ms_Int64Union.m_uint0 = 1u << nBitNr;
                CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DWord, TmpReg);
                CodeBoolOpRegister(Operator.OR, RegDest, TmpReg, RegDest, true);
                DefineLabel(SetResetLabel);
                break;
              case Access.Reset:
                ms_Int64Union.m_ulong = 0;
                ms_Int64Union.m_uint0 = ~(1u << nBitNr);
                CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DWord, TmpReg);
                CodeBoolOpRegister(Operator.AND, RegDest, TmpReg, RegDest, true);
                DefineLabel(SetResetLabel);
                break;
              case Access.SetReset:
                ms_Int64Union.m_ulong = 0;
                ms_Int64Union.m_uint0 = 1u << nBitNr;
                CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DWord, TmpReg);
                CodeBoolOpRegister(Operator.OR, RegDest, TmpReg, RegDest, true);
                string SRBackendLabel2 = Adapter.MakeUniqueLabel("__SRBackendLabel2__");
                CodeJump(SRBackendLabel2);
                DefineLabel(SetResetLabel);
                ms_Int64Union.m_ulong = 0;
                ms_Int64Union.m_uint0 = ~(1u << nBitNr);
                CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DWord, TmpReg);
                CodeBoolOpRegister(Operator.AND, RegDest, TmpReg, RegDest, true);
                DefineLabel(SRBackendLabel2);
                break;
            }
            FreeRegister(TmpReg);
          }
          break;
        #endregion
      }
    }


    public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr)
    {
      Debug.Assert(false, "use of the function 'CodeMemoryBitAccess' is obsolete");
    }

    /// <summary>
    /// This function checks if already direct memory bit accesses are supported (which is not the case for the blackfin).
    /// </summary>
    /// <param name="RegSrc">The register, which will carry the address of access to direct memory.</param>
    /// <param name="RegDest">The register, that may be overwritten.</param>
    /// <param name="access">The type of access.</param>
    /// <param name="nBitNr">The bit number to access.</param>
    public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr, TypeClass tc)
    {
      this.Assert(false, "direct memory access is not possible (CodeMemoryBitAccess)");
    }

    /// <summary>
    /// Cleans up the stack, e.g. at the end of instance. Fails, if stackToClear is not divisible by four.
    /// </summary>
    /// <param name="nStackToClear">The value that the stackpointer shall get decremented by.</param>
    public void CodeFreeStack(int nStackToClear)
    {
      Assert(nStackToClear % 4 == 0, "stack is not aligned (CodeFreeStack)");

      ms_Int64Union.m_int0 = nStackToClear;
      IRegister RegTarget = StackPointer;
      if (!CodeOperatorConst(Operator.ADD, TypeClass.Int, StackPointer, ms_Int64Union.m_long, ref RegTarget, false))
      {
        bool bPushed = false;
        IRegister RegTmpConst = AllocateTemporaryRegister(RegisterType.Address, out bPushed, RegTarget);
        CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DInt, RegTmpConst);
        CodeOperator(Operator.ADD, TypeClass.DInt, StackPointer, RegTmpConst, ref RegTarget);
        FreeTemporaryRegister(RegTmpConst, bPushed);
      }

      Assert(RegTarget == StackPointer, "register mismatch after call (CodeFreeStack)");
    }

    /// <summary>
    /// Used to allocate new space to the stack pointer, gets used for input parameters etc.
    /// </summary>
    /// <param name="nStackToCreate">The value that the stackpointer shall be incremented by.</param>
    public void CodeAllocateStack(int nStackToCreate)
    {
      Assert(nStackToCreate % 4 == 0, "stack is not aligned (CodeAllocateStack)");

      ms_Int64Union.m_int0 = -nStackToCreate;
      IRegister RegTarget = StackPointer;

      if (!CodeOperatorConst(Operator.ADD, TypeClass.Int, StackPointer, ms_Int64Union.m_long, ref RegTarget, false))
      {
        bool bPushed = false;
        IRegister RegTmpConst = AllocateTemporaryRegister(RegisterType.Address, out bPushed, RegTarget);
        CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DInt, RegTmpConst);
        CodeOperator(Operator.ADD, TypeClass.DInt, StackPointer, RegTmpConst, ref RegTarget);
        FreeTemporaryRegister(RegTmpConst, bPushed);
      }

      Assert(RegTarget == StackPointer, "register mismatch after call (CodeAllocateStack)");
    }
    #endregion

    #region Local helpers to Append Instructions

    /// <summary>
    /// Appends the instruction.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    private InstructionEntry AppendInstruction(uint uiInstruction)
    {
      InstructionEntry Entry;

      Entry = new InstructionEntry(uiInstruction);
      m_code.AppendEntry(Entry);

      return Entry;
    }

    /// <summary>
    /// Appends the instruction.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="iIndex">Index of the i.</param>
    private InstructionEntry AppendInstruction(uint uiInstruction, out int iIndex)
    {
      InstructionEntry Entry;

      Entry = new InstructionEntry(uiInstruction);
      iIndex = m_code.AppendEntry(Entry);

      return Entry;
    }
    #endregion

    #region Info and Set Bits for operands

    /// <summary>
    /// Determine if register is callee saved.
    /// </summary>
    /// <param name="Reg">The register to check.</param>
    /// <returns>true if the register must be callee saved, false otherwise.</returns>
    private bool IsCalleeSavedRegister(IRegister Reg)
    {
      // no register given
      if (Reg == null)
      {
        Assert(false, "a null register will be checked (IsCalleeSavedRegister)");
        return (false);
      }

      if (((Reg.Num >= 4) && (Reg.Num <= 7)) || ((Reg.Num >= 11) && (Reg.Num <= 13)) || (Reg.Num == 15))
        return true;

      return false;
    }

    /// <summary>
    /// Sets the reg.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_reg(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      BitHelper.SetBits(ref uiInstruction, 0, 6, reg.Num);
    }

    /// <summary>
    /// Sets the ra.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_ra(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      BitHelper.SetBits(ref uiInstruction, 0, 3, reg.Num % 8);
    }

    /// <summary>
    /// Sets the rb.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_rb(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      BitHelper.SetBits(ref uiInstruction, 3, 3, reg.Num % 8);
    }

    /// <summary>
    /// Sets the rc.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_rc(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      BitHelper.SetBits(ref uiInstruction, 6, 3, reg.Num % 8);
    }

    /// <summary>
    /// Sets the rd.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_rd(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      BitHelper.SetBits(ref uiInstruction, 9, 3, reg.Num % 8);
    }

    /// <summary>
    /// Sets the rega.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_regA(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      Set_ra(ref uiInstruction, reg);
      BitHelper.SetBits(ref uiInstruction, 6, 3, reg.Num >> 3);
    }

    /// <summary>
    /// Sets the regb.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_regB(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      Set_rb(ref uiInstruction, reg);
      BitHelper.SetBits(ref uiInstruction, 9, 3, reg.Num >> 3);
    }

    /// <summary>
    /// Sets the reg32.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_reg32(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      BitHelper.SetBits(ref uiInstruction, 16, 5, reg.Num);
    }

    /// <summary>
    /// Sets the ra32.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_ra32(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      BitHelper.SetBits(ref uiInstruction, 16, 3, reg.Num % 8);
    }

    /// <summary>
    /// Sets the rb32.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="reg">The reg.</param>
    private void Set_rb32(ref uint uiInstruction, IRegister reg)
    {
      if (reg == null)
      {
        Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
        return;
      }
      BitHelper.SetBits(ref uiInstruction, 19, 3, reg.Num % 8);
    }

    /// <summary>
    /// Determines if an operand fits in an immediate and sets it to given immediate value.
    /// </summary>
    /// <param name="uiInstruction">The instruction to use.</param>
    /// <param name="lImmediate">The Immediate value to sign extend.</param>
    /// <param name="uiSize">The size of the immediate part.</param>
    /// <param name="bSigned">true if the immediate is signed</param>
    /// <returns>true if the operand will fit in the immediate field.</returns>
    private bool Set_immediate(ref uint uiInstruction, long lImmediate, uint uiSize, bool bSigned)
    {
      if (!this.FitsInImmediate(lImmediate, uiSize, bSigned))
      {
        return (false);
      }

      BitHelper.SetBits(ref uiInstruction, 3, (int)uiSize, (uint)lImmediate);
      return (true);
    }

    /// <summary>
    /// Sets only the part of the immediate value given by position and width. The rest is untouched. The immediate is checked to fit into the given size after shifting it right by half of the modulo value.
    /// </summary>
    /// <param name="uiInstruction">The instruction.</param>
    /// <param name="lImmediate">The immediate value.</param>
    /// <param name="uiPos">The position.</param>
    /// <param name="uiSize">The height.</param>
    /// <param name="uiModulo">The modulo value.</param>
    /// <param name="bSigned">if set to <c>true</c> [b signed].</param>
    /// <returns><c>true</c> if the immediate fits into the instruction at the given position, <c>false</c> otherwise.</returns>
    private bool Set_immMod(ref uint uiInstruction, long lImmediate, uint uiPos, uint uiSize, uint uiModulo, bool bSigned)
    {
      // modulo register contains several constants that must be shifted by their modulo until they can be set into the field
      if (uiModulo != 0)
      {
        uiModulo /= 2;
        uiSize -= uiModulo;
        lImmediate = lImmediate >> (int)uiModulo;
      }
      if (!this.FitsInImmediate(lImmediate, uiSize, bSigned))
      {
        return (false);
      }
      BitHelper.SetBits(ref uiInstruction, (int)uiPos, (int)uiSize, (uint)lImmediate);
      return (true);
    }

    /// <summary>
    /// Sets the PCrelm2.
    /// </summary>
    /// <param name="uiInstruction">The ui instruction.</param>
    /// <param name="lPCrelm2">The offset.</param>
    /// <param name="uiSize">Size of the ui.</param>
    /// <returns>true if the immediate fits into the instruction at the given position, false otherwise</returns>
    public bool Set_PCrelm2(ref uint uiInstruction, long lPCrelm2, uint uiSize)
    {
      lPCrelm2 >>= 1;
      uiSize = uiSize - 1;
      if (!this.FitsInImmediate(lPCrelm2, uiSize, true))
      {
        return (false);
      }
      BitHelper.SetBits(ref uiInstruction, 0, (int)uiSize, (uint)lPCrelm2);
      return (true);
    }

    /// <summary>
    /// Determines if an operand fits in an immediate.
    /// </summary>
    /// <param name="lImmediate">The Immediate value to sign extend.</param>
    /// <param name="uiSize">The size of the immediate part.</param>
    /// <param name="bSigned">true if the immediate is signed</param>
    /// <returns> true if the operand will fit in the immediate field.</returns>
    public bool FitsInImmediate(long lImmediate, uint uiSize, bool bSigned)
    {
      ms_Int64Union.m_long = lImmediate;

      if (bVersionGreaterEqualV3200 && ms_Int64Union.m_uint1 != 0 && ms_Int64Union.m_uint1 != 0xffffffff)
      {
        return (false);
      }

      uint uiImm = ms_Int64Union.m_uint0;
      uint uiMask1 = 0x00000000;
      uint uiMask2 = 0x00000000;

      if (bSigned)
      {
        switch (uiSize)
        {
          case 3:
            uiMask1 = 0xfffffffc;
            break;
          case 5:
            uiMask1 = 0xfffffff0;
            break;
          case 6:
            uiMask1 = 0xffffffe0;
            break;
          case 7:
            uiMask1 = 0xffffffc0;
            break;
          case 10:
            uiMask1 = 0xfffffe00;
            break;
          case 12:
            uiMask1 = 0xfffff800;
            break;
          case 16:
            uiMask1 = 0xffff8000;
            break;
          case 24:
            uiMask1 = 0xff800000;
            break;
          default:
            Assert(false, "bit size is not supported for signed immediate values (FitsInImmediate)");
            return (false);
        }

        uiMask2 = uiImm & uiMask1;

        // either all upper bits set (negative) or none (positive)
        if ((uiMask2 == uiMask1) || uiMask2 == 0)
        {
          return (true);
        }

        return (false);
      }
      else
      {
        switch (uiSize)
        {
          case 3:
            if (uiImm > 0x7)
            {
              return (false);
            }
            break;
          case 4:
            if (uiImm > 0xf)
            {
              return (false);
            }
            break;
          case 5:
            if (uiImm > 0x1f)
            {
              return (false);
            }
            break;
          case 15:
            if (uiImm > 0x7fff)
            {
              return (false);
            }
            break;
          case 16:
            if (uiImm > 0xffff)
            {
              return (false);
            }
            break;
          default:
            Assert(false, "bit size is not supported for unsigned immediate values (FitsInImmediate)");
            return (false);
        }
      }
      return true;
    }

    /// <summary>
    /// Determines if an operand fits in an short
    /// </summary>
    /// <param name="nOffset">The offset used.</param>
    /// <returns> True if the operand fits in an short.</returns>
    private bool FitsInShort(int nOffset)
    {
      if (nOffset <= 32767 && nOffset >= -32768)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Determines whether [is address register] [the specified reg].
    /// </summary>
    /// <param name="reg">The reg.</param>
    /// <returns>
    /// 	<c>true</c> if [is address register] [the specified reg]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsAddressRegister(IRegister reg)
    {
      if (reg == null)
      {
        Assert(false, "a null register will be checked (IsAddressRegister)");
        return (false);
      }
      return (reg.Type == RegisterType.Address);
    }

    /// <summary>
    /// Determines whether [is data register] [the specified reg].
    /// </summary>
    /// <param name="reg">The reg.</param>
    /// <returns>
    /// 	<c>true</c> if [is data register] [the specified reg]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsDataRegister(IRegister reg)
    {
      if (reg == null)
      {
        Assert(false, "a null register will be checked (IsDataRegister)");
        return (false);
      }
      return (reg.Type == RegisterType.Data);
    }

    /// <summary>
    /// Determines whether [is double register] [the specified reg].
    /// </summary>
    /// <param name="reg">The reg.</param>
    /// <returns>
    /// 	<c>true</c> if [is double register] [the specified reg]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsDoubleRegister(IRegister reg)
    {
      if (reg == null)
      {
        Assert(false, "a null register will be checked (IsDoubleRegister)");
        return (false);
      }
      return (reg.PartnerReg != null) && ((reg.Num % 2) == 0);
    }
    #endregion

    #region Local code generation helpers

    /// <summary>
    /// An instruction that implements the prolog part of codegeneration.
    /// A stack is layed out and the framepointer is set. If nStackSize is less than 256 KB, the link instruction is used.
    /// </summary>
    /// <param name="nStackSize">The size of stack that should be laid out.</param>
    private void CodeLink(int nStackSize)
    {
      uint uiInstruction = 0xE8000000;

      if (Set_immMod(ref uiInstruction, nStackSize, 0, 18, 4, false))
      {
        AppendInstruction(uiInstruction);
        return;
      }

      CodePush(ReturnAddress, true);
      AppendComment("stack size is bigger than the maximum of 256 KB for the LINK instruction -> link is done manually (CodeLink)");
      CodePush(FramePointer, true);
      // return address and frame pointer are released by the unlink instruction of the epilog
      this.RecordCodegenStack(-8);
      CodeMove(StackPointer, FramePointer);
      ms_Int64Union.m_long = nStackSize;
      IRegister RegTarget = StackPointer;
      IRegister RegOp2 = AllocateRegister(TypeClass.DInt);

      CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DInt, RegOp2);
      CodeOperator(Operator.SUB, TypeClass.DInt, StackPointer, RegOp2, ref RegTarget);
      FreeRegister(RegOp2);
      Assert(RegTarget == StackPointer, "register mismatch after call (CodeLink)");
    }

    /// <summary>
    /// An instruction that implements the epilog part of codegeneration.
    /// The stack is restored, and the instruction pointer is jumped back to return address. The Unlink instruction is used to do stack clean-up and pop FP and PC back at the same time.
    /// </summary>
    private void CodeUnlinkAndReturn()
    {
      AppendInstruction(0xAC78);
      AppendInstruction(BLACKFIN_UNLINK);
      AppendInstruction(0x0050);
    }

    /// <summary>
    /// An instruction that pushs a register on the stack pointer.
    /// The bAppendInstruction is set if the caller wants to directly have the instruction appended, and not appended later by himself to allow reordering and appending of multiple pushs.
    /// </summary>
    /// <param name="RegSrc">The <code>Register</code>, which will be pushed on the stack pointer.</param>
    /// <param name="bAppendInstruction">true, if the caller wants to directly have the instruction appended, false otherwise.</param>
    /// <returns>The instruction, which was created by the method -Return value is mostly used for adding parameters in advance.</returns>
    private uint CodePush(IRegister RegSrc, bool bAppendInstruction)
    {
      if (RegSrc == null)
      {
        return BLACKFIN_NOP;
      }

      uint uiInstruction = 0x140;

      Set_reg(ref uiInstruction, RegSrc);

      if (bAppendInstruction)
      {
        AppendInstruction(uiInstruction);
      }

      this.RecordCodegenStack(4);

      return uiInstruction;
    }

    /// <summary>
    /// An instruction that pushs multiple register (all or subsets) on the stack pointer. The bAppendInstruction is set if the caller wants to directly have the instruction appended, and not appended later by himself to allow reordering and appending of multiple pushs.
    /// </summary>
    /// <param name="alToSaveRegs">The list with the registers.</param>
    /// <param name="bAppendInstruction">true, if the caller wants to directly have the instruction appended, false otherwise.</param>
    /// <returns>The instruction, which was created by the method -Return value is mostly used for adding parameters in advance.</returns>
    private uint CodePush(ArrayList alToSaveRegs, bool bAppendInstruction)
    {
      IRegister PRegEnd = null;
      IRegister DRegEnd = null;

      foreach (IRegister Reg in alToSaveRegs)
      {
        if (IsDataRegister(Reg))
        {
          if (DRegEnd == null)
          {
            DRegEnd = Reg;
          }
          else if (Reg.Num < DRegEnd.Num)
          {
            DRegEnd = Reg;
          }
        }
        else if (IsAddressRegister(Reg))
        {
          if (PRegEnd == null)
          {
            PRegEnd = Reg;
          }
          else if (Reg.Num < PRegEnd.Num)
          {
            PRegEnd = Reg;
          }
        }
      }

      return CodePush(DRegEnd, PRegEnd, bAppendInstruction);
    }

    /// <summary>
    /// Pushes a range of registers by using one instruction.
    /// </summary>
    /// <param name="DRegEnd">End of the range with data registers (upper), the range starts always with 7.</param>
    /// <param name="PRegEnd">End of the range with pointer registers (upper), the range starts always with 6.</param>
    /// <param name="bAppendInstruction">if set to <c>true</c> [b append instruction].</param>
    /// <returns>A instruction.</returns>
    private uint CodePush(IRegister DRegEnd, IRegister PRegEnd, bool bAppendInstruction)
    {
      if (DRegEnd == null && PRegEnd == null)
      {
        return BLACKFIN_NOP;
      }

      uint uiInstruction = 0;
      int size = 0;

      if (PRegEnd == null)
      {
        uiInstruction = 0x00000540;
        Set_rb(ref uiInstruction, DRegEnd);
        size = (8 - ((int)DRegEnd.Num)) * 4;
      }
      else if (DRegEnd == null)
      {
        uiInstruction = 0x000004C0;
        Set_ra(ref uiInstruction, PRegEnd);
        size = (14 - ((int)PRegEnd.Num)) * 4;
      }
      else
      {
        uiInstruction = 0x000005C0;
        Set_ra(ref uiInstruction, PRegEnd);
        Set_rb(ref uiInstruction, DRegEnd);
        size = (22 - ((int)DRegEnd.Num) - ((int)PRegEnd.Num)) * 4;
      }

      if (bAppendInstruction)
      {
        AppendInstruction(uiInstruction);
      }

      this.RecordCodegenStack(size);

      return uiInstruction;
    }

    /// <summary>
    /// An instruction that pops a register from the stack pointer.
    /// </summary>
    /// <param name="RegDest">The <code>Register</code>, into the value is popped.</param>
    private void CodePop(IRegister RegDest)
    {
      if (RegDest == null)
      {
        AppendInstruction(BLACKFIN_NOP);
        return;
      }

      uint uiInstruction;

      if (IsAddressRegister(RegDest))
      {
        uiInstruction = 0x9040;
      }
      else
      {
        uiInstruction = 0x9000;
      }

      Set_ra(ref uiInstruction, RegDest);
      Set_rb(ref uiInstruction, R_SP);

      AppendInstruction(uiInstruction);
      this.RecordCodegenStack(-4);
    }

    /// <summary>
    /// An instruction that pops multiple register (all or subsets) from the stack pointer.
    /// </summary>
    /// <param name="alToSaveRegs">The list with the registers.</param>
    private void CodePop(ArrayList alToSaveRegs)
    {
      IRegister PRegEnd = null;
      IRegister DRegEnd = null;

      foreach (IRegister Reg in alToSaveRegs)
      {
        if (IsDataRegister(Reg))
        {
          if (DRegEnd == null)
          {
            DRegEnd = Reg;
          }
          else if (Reg.Num < DRegEnd.Num)
          {
            DRegEnd = Reg;
          }
        }
        else if (IsAddressRegister(Reg))
        {
          if (PRegEnd == null)
          {
            PRegEnd = Reg;
          }
          else if (Reg.Num < PRegEnd.Num)
          {
            PRegEnd = Reg;
          }
        }
      }
      CodePop(DRegEnd, PRegEnd);
    }

    /// <summary>
    /// Pops a range of registers by using one instruction.
    /// </summary>
    /// <param name="DRegEnd">End of the range with data registers (upper), the range starts always with 7.</param>
    /// <param name="PRegEnd">End of the range with pointer registers (upper), the range starts always with 6.</param>
    private void CodePop(IRegister DRegEnd, IRegister PRegEnd)
    {
      if (DRegEnd == null && PRegEnd == null)
      {
        AppendInstruction(BLACKFIN_NOP);
        return;
      }

      uint uiInstruction = 0;
      int size = 0;

      if (PRegEnd == null)
      {
        uiInstruction = 0x00000500;
        Set_rb(ref uiInstruction, DRegEnd);
        size = (8 - ((int)DRegEnd.Num)) * 4;
      }
      else if (DRegEnd == null)
      {
        uiInstruction = 0x00000480;
        Set_ra(ref uiInstruction, PRegEnd);
        size = (14 - ((int)PRegEnd.Num)) * 4;
      }
      else
      {
        uiInstruction = 0x00000580;
        Set_ra(ref uiInstruction, PRegEnd);
        Set_rb(ref uiInstruction, DRegEnd);
        size = (22 - ((int)DRegEnd.Num) - ((int)PRegEnd.Num)) * 4;
      }

      AppendInstruction(uiInstruction);
      this.RecordCodegenStack(-size);
    }

    private void RecordCodegenStack(int nStack)
    {
      this.m_nCodegenStack += nStack;
      if (this.m_nCodegenStack > this.m_nMaxCodegenStack)
        this.m_nMaxCodegenStack = this.m_nCodegenStack;
    }

    /// <summary>
    /// An instruction that implements the load or store abstract instruction.
    /// </summary>
    /// <param name="tc">The <code>TypeClass</code> of the operand.</param>
    /// <param name="ARegBase">The <code>Register</code> holding the address calculated for the variable access.</param>
    /// <param name="nOffset">The additive offset for the variable (preferring nonrelative addresses).</param>
    /// <param name="RegDest">The Register to be loaded or stored. Becomes Source if it is a store.</param>
    /// <param name="bLoad">A boolean value indicating if it is a load (true) or a store.</param>
    /// <returns>true if the instruction could be emitted, else false.</returns>
    private bool CodeLoadOrStore(TypeClass tc, IRegister ARegBase, int nOffset, IRegister RegDest, bool bLoad)
    {
      Assert(IsAddressRegister(ARegBase), "base must be an address register (CodeLoad / -Store)");

      uint uiInstr = 0;
      bool bSucceeded = true;

      if (nOffset == 0)
      {
        switch (this.Adapter.GetTypeSize(tc))
        {
          case 4:
          case 8:
            if (bLoad)
            {
              uiInstr = IsAddressRegister(RegDest) ? (uint)0x9140 : (uint)0x9100;
            }
            else
            {
              uiInstr = IsAddressRegister(RegDest) ? (uint)0x9340 : (uint)0x9300;
            }
            break;
          case 2:
            if (bLoad)
            {
              uiInstr = Adapter.IsSigned(tc) ? (uint)0x9540 : (uint)0x9500;
            }
            else
            {
              uiInstr = 0x9700;
            }
            break;
          case 1:
            if (bLoad)
            {
              uiInstr = Adapter.IsSigned(tc) ? (uint)0x9940 : (uint)0x9900;
            }
            else
            {
              uiInstr = 0x9B00;
            }
            break;
          default:
            Assert(false, "type size is not supported for an immediate load or store (CodeLoad / -Store)"); return (false);
        }

        Set_ra(ref uiInstr, RegDest);
        Set_rb(ref uiInstr, ARegBase);
      }
      else
      {
        switch (this.Adapter.GetTypeSize(tc))
        {
          case 4:
          case 8:
            Assert(nOffset % 4 == 0, "offset is not aligned to type size of 4 / 8 bytes (CodeLoad / -Store)");
            // covers the case of negative offsets on frame register
            if (ARegBase == FramePointer && nOffset < 0 && FitsInImmediate(nOffset / 4, 5, true))
            {
              if (bLoad)
              {
                uiInstr = IsAddressRegister(RegDest) ? (uint)0xB808 : (uint)0xB800;
              }
              else
              {
                uiInstr = IsAddressRegister(RegDest) ? (uint)0xBA08 : (uint)0xBA00;
              }

              if (!Set_immMod(ref uiInstr, nOffset, 4, 7, 4, true))
              {
                break;
              }
              Set_ra(ref uiInstr, RegDest);
              break;
            }
            if (nOffset > 0 && FitsInImmediate(nOffset / 4, 4, false))
            {
              if (bLoad)
              {
                uiInstr = IsAddressRegister(RegDest) ? (uint)0xAC00 : (uint)0xA000;
              }
              else
              {
                uiInstr = IsAddressRegister(RegDest) ? (uint)0xBC00 : (uint)0xB000;
              }
              if (!Set_immMod(ref uiInstr, nOffset, 6, 6, 4, false))
              {
                break;
              }
              Set_ra(ref uiInstr, RegDest);
              Set_rb(ref uiInstr, ARegBase);
              break;
            }
            if (nOffset > 0)
            {
              if (bLoad)
              {
                uiInstr = IsAddressRegister(RegDest) ? (uint)0xE5000000 : (uint)0xE4000000;
              }
              else
              {
                uiInstr = IsAddressRegister(RegDest) ? (uint)0xE7000000 : (uint)0xE6000000;
              }
            }
            else
            {
              if (bLoad)
              {
                uiInstr = IsAddressRegister(RegDest) ? (uint)0xE5008000 : (uint)0xE4008000;
              }
              else
              {
                uiInstr = IsAddressRegister(RegDest) ? (uint)0xE7008000 : (uint)0xE6008000;
              }
            }
            if (!Set_immMod(ref uiInstr, nOffset, 0, 18, 4, true))
            {
              bSucceeded = false;
              break;
            }
            Set_ra32(ref uiInstr, RegDest);
            Set_rb32(ref uiInstr, ARegBase);
            break;
          case 2:
            Assert(nOffset % 2 == 0, "offset is not aligned to type size of 2 bytes (CodeLoad / -Store)");
            if (nOffset > 0 && FitsInImmediate(nOffset / 2, 4, false))
            {
              if (bLoad)
              {
                uiInstr = Adapter.IsSigned(tc) ? (uint)0xA800 : (uint)0xA400;
              }
              else
              {
                uiInstr = 0xB400;
              }
              if (!Set_immMod(ref uiInstr, nOffset, 6, 5, 2, false))
              {
                break;
              }
              Set_ra(ref uiInstr, RegDest);
              Set_rb(ref uiInstr, ARegBase);
              break;
            }
            if (nOffset > 0)
            {
              if (bLoad)
              {
                uiInstr = Adapter.IsSigned(tc) ? (uint)0xE5400000 : (uint)0xE4400000;
              }
              else
              {
                uiInstr = 0xE6400000;
              }
            }
            else
            {
              if (bLoad)
              {
                uiInstr = Adapter.IsSigned(tc) ? (uint)0xE5408000 : (uint)0xE4408000;
              }
              else
              {
                uiInstr = 0xE6408000;
              }
            }
            if (!Set_immMod(ref uiInstr, nOffset, 0, 17, 2, true))
            {
              bSucceeded = false;
              break;
            }
            Set_ra32(ref uiInstr, RegDest);
            Set_rb32(ref uiInstr, ARegBase);
            break;
          case 1:
            if (nOffset > 0)
            {
              if (bLoad)
              {
                uiInstr = Adapter.IsSigned(tc) ? (uint)0xE5800000 : (uint)0xE4800000;
              }
              else
              {
                uiInstr = 0xE6800000;
              }
            }
            else
            {
              if (bLoad)
              {
                uiInstr = Adapter.IsSigned(tc) ? (uint)0xE5808000 : (uint)0xE4808000;
              }
              else
              {
                uiInstr = 0xE6808000;
              }
            }
            if (!Set_immMod(ref uiInstr, nOffset, 0, 16, 0, true))
            {
              bSucceeded = false;
              break;
            }
            Set_ra32(ref uiInstr, RegDest);
            Set_rb32(ref uiInstr, ARegBase);
            break;
          default:
            Assert(false, "type size is not supported for an immediate load or store (CodeLoad / -Store)"); return (false);
        }
      }

      if (bSucceeded)
      {
        AppendInstruction(uiInstr);
      }

      return bSucceeded;
    }

    /// <summary>
    /// Determines if the given offset fits in the immediate.
    /// </summary>
    /// <param name="tc">The tc.</param>
    /// <param name="nOffset">The offset to check.</param>
    /// <returns>true if the immediate will fit into the instruction.</returns>
    private bool FitsInImmediateForCodeLoadOrStore(TypeClass tc, int nOffset)
    {
      switch (Adapter.GetTypeSize(tc))
      {
        case 4:
        case 8: return this.FitsInImmediate(nOffset / 4, 16, true);
        case 2: return this.FitsInImmediate(nOffset / 2, 16, true);
        case 1: return this.FitsInImmediate(nOffset, 16, true);
      }
      this.Assert(false, "type size is not supported for an immediate load or store (FitsInImmediateForCodeLoadOrStore)");
      return (false);
    }

    /// <summary>
    /// An instruction that loads a constant into a register that can be bigger than 16 bits.
    /// </summary>
    /// <param name="ui">The constant operand.</param>
    /// <param name="RegDest">The destination register.</param>
    /// <param name="bRelocate">A flag meaning that it is a constant needed to be relocated.</param>
    private void CodeLoadConstant(uint ui, IRegister RegDest, bool bRelocate, int iArea)
    {
      if (FitsInImmediate(ui, 16, true) && !bRelocate)
      {
        CodeMoveImmediate(ui, RegDest, true);
        return;
      }

      ms_Int32Union.m_uint = ui;
      InstructionEntry iEntry;
      iEntry = CodeMoveImmediateHalf(ms_Int32Union.m_ushort0, RegDest, true, false);
      CodeMoveImmediateHalf(ms_Int32Union.m_ushort1, RegDest, false, false);
      if (bRelocate)
        iEntry.SetRelocation(iArea);
    }

    /// <summary>
    /// An instruction that implements the compare including negation, which may be neccessary, returns this information.
    /// </summary>
    /// <param name="op">The operator to use.</param>
    /// <param name="tc">The typeclass of the operands.</param>
    /// <param name="Reg1">The first operand.</param>
    /// <param name="Reg2">The first operand.</param>
    /// <param name="bNotCC">true if the condition bit must be negated, else false.</param>
    /// <returns>true if the instruction could be emitted, else false.</returns>
    private bool CodeCompare(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, out bool bNotCC)
    {
      bNotCC = false;

      uint uiInstr = 0;

      IRegister RegTmp = null;

      switch (op)
      {
        case Operator.eq:
        case Operator.noteq:

          if (IsDataRegister(Reg1) && IsDataRegister(Reg2))
          {
            uiInstr = 0x00000800;
          }
          else if (IsAddressRegister(Reg1) && IsAddressRegister(Reg2))
          {
            uiInstr = 0x00000840;
          }
          else if (bVersionGreaterEqualV3400)
          {
            uiInstr = 0x00000800;
            if (IsDataRegister(Reg1) && IsAddressRegister(Reg2))
            {
              RegTmp = AllocateRegister(TypeClass.DWord);
              CodeMove(Reg2, RegTmp);
              Reg2 = RegTmp;
            }
            else if (bVersionGreaterEqualV3520)
            {
              RegTmp = AllocateRegister(TypeClass.DWord);
              CodeMove(Reg1, RegTmp);
              Reg1 = RegTmp;
            }
            else
            {
              Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", "COMPARE_DATA_REGS"));
              return (false);
            }
          }
          else
          {
            Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", "COMPARE_DATA_REGS"));
            return (false);
          }

          if ((op == Operator.noteq) || (op == Operator.NE))
          {
            bNotCC = true;
          }
          break;
        case Operator.gt_equal:
        case Operator.lt:
          if (IsDataRegister(Reg1) && IsDataRegister(Reg2))
          {
            uiInstr = (uint)(Adapter.IsSigned(tc) ? 0x00000880 : 0x00000980);
          }
          else if (IsAddressRegister(Reg1) && IsAddressRegister(Reg2))
          {
            uiInstr = (uint)(Adapter.IsSigned(tc) ? 0x000008C0 : 0x000009C0);
          }
          else if (bVersionGreaterEqualV3520)
          {
            uiInstr = (uint)(Adapter.IsSigned(tc) ? 0x00000880 : 0x00000980);
            RegTmp = AllocateRegister(TypeClass.DWord);
            if (IsAddressRegister(Reg2))
            {
              CodeMove(Reg2, RegTmp);
              Reg2 = RegTmp;
            }
            else
            {
              CodeMove(Reg1, RegTmp);
              Reg1 = RegTmp;
            }
          }
          else
          {
            Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", "COMPARE_DATA_REGS"));
            return (false);
          }
          if ((op == Operator.gt_equal) || (op == Operator.GE))
          {
            bNotCC = true;
          }
          break;
        case Operator.gt:
        case Operator.lt_equal:
          if (IsDataRegister(Reg1) && IsDataRegister(Reg2))
          {
            uiInstr = (uint)(Adapter.IsSigned(tc) ? 0x00000900 : 0x00000A00);
          }
          else if (IsAddressRegister(Reg1) && IsAddressRegister(Reg2))
          {
            uiInstr = (uint)(Adapter.IsSigned(tc) ? 0x00000940 : 0x00000A40);
          }
          else if (bVersionGreaterEqualV3520)
          {
            uiInstr = (uint)(Adapter.IsSigned(tc) ? 0x00000900 : 0x00000A00);
            RegTmp = AllocateRegister(TypeClass.DWord);
            if (IsAddressRegister(Reg2))
            {
              CodeMove(Reg2, RegTmp);
              Reg2 = RegTmp;
            }
            else
            {
              CodeMove(Reg1, RegTmp);
              Reg1 = RegTmp;
            }
          }
          else
          {
            Adapter.AddError(UserErrorMessages.LoadString("PtrDataMismatchInOp", "COMPARE_DATA_REGS"));
            return (false);
          }
          if ((op == Operator.gt) || (op == Operator.GT))
          {
            bNotCC = true;
          }
          break;
        default:
          Assert(false, "unsupported CC bit compare function with registers (CodeCompare)");
          return (false);
      }
      Set_ra(ref uiInstr, Reg1);
      Set_rb(ref uiInstr, Reg2);
      AppendInstruction(uiInstr);
      if (bVersionGreaterEqualV3400 && RegTmp != null)
      {
        FreeRegister(RegTmp);
      }
      return (true);
    }
    /// <summary>
    /// An instruction that implements the compare including negation, which may be neccessary, returns this information.
    /// </summary>
    /// <param name="op">The operator to use.</param>
    /// <param name="tc">The typeclass of the operands.</param>
    /// <param name="Reg">The register.</param>
    /// <param name="union">The the constant operand.</param>
    /// <param name="bNotCC">true if the condition bit must be negated, else false.</param>
    /// <returns></returns>
    private bool CodeCompareImmediate(Operator op, TypeClass tc, IRegister Reg, Int64Union union, out bool bNotCC)
    {
      uint uiInstr = 0;

      bool bSigned = Adapter.IsSigned(tc);
      bNotCC = false;

      if (Reg == null)
      {
        return (false);
      }
      switch (op)
      {
        case Operator.eq:
        case Operator.noteq:
          if (IsDataRegister(Reg))
          {
            uiInstr = 0x00000C00;
          }
          else if (IsAddressRegister(Reg))
          {
            uiInstr = 0x00000C40;
          }
          else
          {
            Adapter.AddError(UserErrorMessages.LoadString("NoDoubleRegAllowed", "COMPARE_DATA_REG_CONST"));
            return (false);
          }
          if ((op == Operator.noteq) || (op == Operator.NE))
          {
            bNotCC = true;
          }
          // the equality compare encodes its constant as signed
          bSigned = true;
          break;
        case Operator.gt_equal:
        case Operator.lt:
          if (IsDataRegister(Reg))
          {
            uiInstr = (uint)(bSigned ? 0x00000C80 : 0x00000D80);
          }
          else if (IsAddressRegister(Reg))
          {
            uiInstr = (uint)(bSigned ? 0x00000CC0 : 0x00000DC0);
          }
          else
          {
            Adapter.AddError(UserErrorMessages.LoadString("NoDoubleRegAllowed", "COMPARE_DATA_REG_CONST"));
            return (false);
          }
          if ((op == Operator.gt_equal) || (op == Operator.GE))
          {
            bNotCC = true;
          }
          break;
        case Operator.gt:
        case Operator.lt_equal:
          if (IsDataRegister(Reg))
          {
            uiInstr = (uint)(bSigned ? 0x00000D00 : 0x00000E00);
          }
          else if (IsAddressRegister(Reg))
          {
            uiInstr = (uint)(bSigned ? 0x00000D40 : 0x00000E40);
          }
          else
          {
            Adapter.AddError(UserErrorMessages.LoadString("NoDoubleRegAllowed", "COMPARE_DATA_REG_CONST"));
            return (false);
          }
          if ((op == Operator.gt) || (op == Operator.GT))
          {
            bNotCC = true;
          }
          break;
        default:
          Assert(false, "unsupported CC bit compare function with immediate (CodeCompareImmediate)");
          return (false);
      }
      if (!Set_immediate(ref uiInstr, union.m_long, 3, bSigned))
      {
        return (false);
      }
      Set_ra(ref uiInstr, Reg);

      AppendInstruction(uiInstr);
      return (true);
    }

    /// <summary>
    /// Adds an immediatevalue if the whole constant adds up to 7 bits and moves the operand before the operation if needed.
    /// </summary>
    /// <param name="RegSrc">The source </param>
    /// <param name="lImmediate"></param>
    /// <param name="RegDest"></param>
    /// <returns>true if the immediate could be added, false otherwise</returns>
    private bool CodeAddImmediate(IRegister RegSrc, long lImmediate, IRegister RegDest)
    {
      uint uiInstruction = 0;
      uiInstruction = IsAddressRegister(RegDest) ? (uint)0x6C00 : (uint)0x6400;

      Set_ra(ref uiInstruction, RegDest);
      if (!Set_immediate(ref uiInstruction, lImmediate, 7, true))
      {
        return (false);
      }
      if (RegSrc != RegDest)
      {
        this.CodeMove(RegSrc, RegDest);
      }
      AppendInstruction(uiInstruction);
      return (true);
    }

    /// <summary>
    /// An instruction that implements the logical operations AND, OR, XOR and NOT between registers.
    /// </summary>
    /// <param name="op">The operator to use.</param>
    /// <param name="RegOpA">The first operand.</param>
    /// <param name="RegOpB">The second operand.</param>
    /// <param name="RegDest">The destination register.</param>
    private void CodeBoolOpRegister(Operator op, IRegister RegOpA, IRegister RegOpB, IRegister RegDest, bool bLogical)
    {
      IRegister RegTmpA = RegOpA;
      IRegister RegTmpB = RegOpB;
      IRegister RegTmpDest = RegDest;
      if ((IsDataRegister(RegOpA) == false) || (IsDataRegister(RegDest) == false) || ((op != Operator.NOT) && (IsDataRegister(RegOpB) == false)))
      {
        if (bVersionGreaterEqualV3520)
        {
          if (op == Operator.NOT)
          {
            Change1stOperandAndDestToDRegs(RegOpA, RegDest, out RegTmpA, out RegTmpDest);
          }
          else
          {
            ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, out RegTmpA, out RegTmpB, out RegTmpDest);
          }
        }
        else
        {
          Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", Adapter.GetOperatorText(op)));
          return;
        }
      }

      uint uiInstr = 0;

      switch (op)
      {
        case Operator.AND:
          uiInstr = 0x00005400;
          break;
        case Operator.OR:
          uiInstr = 0x00005600;
          break;
        case Operator.XOR:
          uiInstr = 0x00005800;
          break;
        case Operator.NOT:
          uiInstr = 0x000043C0;
          Set_ra(ref uiInstr, RegTmpDest);
          Set_rb(ref uiInstr, RegTmpA);
          break;
        default:
          Assert(false, "operator is not supported (CodeBoolOpRegister)");
          return;
      }

      if (op != Operator.NOT) // NOT has only two operands
      {
        Set_ra(ref uiInstr, RegTmpB);
        Set_rb(ref uiInstr, RegTmpA);
        Set_rc(ref uiInstr, RegTmpDest);
        AppendInstruction(uiInstr);
        CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, RegTmpA, RegTmpB, RegTmpDest, MOVE_TO_ORGDEST);
      }
      else
      {
        AppendInstruction(uiInstr);
        CleanUp1stDRegOperandAndDest(RegOpA, RegDest, RegTmpA, RegTmpDest, MOVE_TO_ORGDEST);
      }
    }

    private bool CodeSetOnConditionRegister(Operator op, TypeClass tc, IRegister RegOpA, IRegister RegOpB, IRegister RegDest)
    {
      bool bNotCC = false;
      if (!this.CodeCompare(op, tc, RegOpA, RegOpB, out bNotCC))
      {
        return (false);
      }
      this.CodeMoveCC2Register(RegDest, bNotCC);
      return (true);
    }

    /// <summary>
    /// An instruction that implements the compare including negation, which may be neccessary, returns this info.
    /// </summary>
    /// <param name="op">The operator to use.</param>
    /// <param name="tc">The typeclass of the operand.</param>
    /// <param name="RegOpA">The first operand.</param>
    /// <param name="lImmediate">The second operand.</param>
    /// <param name="RegDest">The destination register.</param>
    /// <returns>true if the instruction could be emitted, else false.</returns>
    private bool CodeSetOnConditionImmediate(Operator op, TypeClass tc, IRegister RegOpA, long lImmediate, ref IRegister RegDest)
    {
      bool bNotCC = false;
      ms_Int64Union.m_long = lImmediate;
      if (!this.CodeCompareImmediate(op, tc, RegOpA, ms_Int64Union, out bNotCC))
      {
        return (false);
      }
      this.CodeMoveCC2Register(RegDest, bNotCC);
      return (true);
    }

    /// <summary>
    /// An instruction that implements the shift operators SHR, SHL with shift factor in register.
    /// </summary>
    /// <param name="op">The operator to use.</param>
    /// <param name="RegOpA">The first operand.</param>
    /// <param name="RegOpB">The second operand.</param>
    /// <param name="RegDest">The destination register.</param>
    /// <returns>true if the instruction could be emitted, else false.</returns>
    private bool CodeShiftRegister(Operator op, IRegister RegOpA, IRegister RegOpB, IRegister RegDest, bool bLogical)
    {
      IRegister RegTmpA = RegOpA;
      IRegister RegTmpB = RegOpB;
      IRegister RegTmpDest = RegDest;
      if ((IsDataRegister(RegOpA) == false) || (IsDataRegister(RegOpB) == false) || (IsDataRegister(RegDest) == false))
      {
        if (bVersionGreaterEqualV3520)
        {
          ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, out RegTmpA, out RegTmpB, out RegTmpDest);
        }
        else
        {
          Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", Adapter.GetOperatorText(op)));
          return (false);
        }
      }

      uint uiInstr = 0;

      switch (op)
      {
        case Operator.SHL:
          if (bLogical)
          {
            if (RegTmpDest == RegTmpA)
            {
              uiInstr = 0x00004080;
              Set_ra(ref uiInstr, RegTmpDest);
              Set_rb(ref uiInstr, RegTmpB);
            }
            else
            {
              uiInstr = 0xC6028000;
              Set_ra(ref uiInstr, RegTmpB);
              Set_rb(ref uiInstr, RegTmpA);
              Set_rd(ref uiInstr, RegTmpDest);
            }
          }
          else
          {
            uiInstr = 0xC6024000;
            Set_ra(ref uiInstr, RegTmpB);
            Set_rb(ref uiInstr, RegTmpA);
            Set_rd(ref uiInstr, RegTmpDest);
          }
          break;
        case Operator.SHR:
          if (bLogical)
          {
            if (RegTmpDest != RegTmpA)
            {
              CodeMove(RegTmpA, RegTmpDest);
            }
            uiInstr = 0x00004040;
            Set_ra(ref uiInstr, RegTmpDest);
            Set_rb(ref uiInstr, RegTmpB);
          }
          else
          {
            if (RegTmpDest != RegTmpA)
            {
              CodeMove(RegTmpA, RegTmpDest);
            }
            uiInstr = 0x00004000;
            Set_ra(ref uiInstr, RegTmpDest);
            Set_rb(ref uiInstr, RegTmpB);
          }
          break;
        default:
          Assert(false, "operator is not supported (CodeShiftRegister)");
          return (false);
      }
      AppendInstruction(uiInstr);
      CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, RegTmpA, RegTmpB, RegTmpDest, MOVE_TO_ORGDEST);
      return true;
    }

    /// <summary>
    /// An instruction that implements the shift operators SHR, SHL with immediate shift factor.
    /// </summary>
    /// <param name="op">The operator to use.</param>
    /// <param name="RegOpA">The first operand.</param>
    /// <param name="lImmediate">The second operand (immediate).</param>
    /// <param name="RegDest">The destination register.</param>
    /// <param name="bLogical">True if its a logical operation, false if arithmetic</param>
    /// <returns>true if the instruction could be emitted, else false.</returns>
    private bool CodeShiftImmediate(Operator op, IRegister RegOpA, long lImmediate, IRegister RegDest, bool bLogical)
    {
      uint uiInstr = 0;

      switch (op)
      {
        case Operator.SHL:
          {
            if (bLogical)
            {
              if (IsAddressRegister(RegOpA) && IsAddressRegister(RegDest))
              {
                if (lImmediate == 1)
                {
                  uiInstr = 0x5A00;
                  Set_ra(ref uiInstr, RegOpA);
                  Set_rb(ref uiInstr, RegOpA);
                  Set_rc(ref uiInstr, RegDest);
                }
                else if (lImmediate == 2)
                {
                  uiInstr = 0x4440;
                  Set_rb(ref uiInstr, RegOpA);
                  Set_ra(ref uiInstr, RegDest);
                }
                else
                {
                  return (false);
                }
              }
              else if (IsDataRegister(RegDest) && IsDataRegister(RegOpA))
              {
                if (RegDest == RegOpA)
                {
                  uiInstr = 0x4F00;
                  Set_ra(ref uiInstr, RegOpA);
                  if (!Set_immediate(ref uiInstr, lImmediate, 5, false))
                  {
                    return (false);
                  }
                }
                else
                {
                  uiInstr = 0xC6828000;
                  Set_ra(ref uiInstr, RegOpA);
                  Set_rd(ref uiInstr, RegDest);
                  if (!Set_immediate(ref uiInstr, lImmediate, 5, false))
                  {
                    return (false);
                  }
                }
              }
              else
              {
                return (false);
              }
            }
            else
            {
              if (IsDataRegister(RegDest) && IsDataRegister(RegOpA))
              {
                uiInstr = 0xC6824000;
                Set_ra(ref uiInstr, RegOpA);
                Set_rd(ref uiInstr, RegDest);
                if (!Set_immediate(ref uiInstr, lImmediate, 5, false))
                {
                  return (false);
                }
              }
              else
              {
                return (false);
              }
            }
            break;
          }
        case Operator.SHR:
          if (bLogical)
          {
            if (IsAddressRegister(RegOpA) && IsAddressRegister(RegDest))
            {
              if (lImmediate == 1)
              {
                uiInstr = 0x4500;
              }
              else if (lImmediate == 2)
              {
                uiInstr = 0x44C0;
              }
              else
              {
                return (false);
              }
              Set_ra(ref uiInstr, RegDest);
              Set_rb(ref uiInstr, RegOpA);
            }
            else if (IsDataRegister(RegDest) && IsDataRegister(RegOpA))
            {
              if (RegDest == RegOpA)
              {
                uiInstr = 0x4E00;
                Set_ra(ref uiInstr, RegOpA);
                if (!Set_immediate(ref uiInstr, lImmediate, 5, false))
                {
                  return (false);
                }
              }
              else
              {
                uiInstr = 0xC6828100;
                Set_ra(ref uiInstr, RegOpA);
                Set_rd(ref uiInstr, RegDest);
                if (!Set_immediate(ref uiInstr, lImmediate, 5, false))
                {
                  return (false);
                }
              }
            }
            else
            {
              return (false);
            }
          }
          else
          {
            if (IsDataRegister(RegDest) && IsDataRegister(RegOpA))
            {
              if (RegDest == RegOpA)
              {
                uiInstr = 0x4D00;
                Set_ra(ref uiInstr, RegDest);
                if (!Set_immediate(ref uiInstr, lImmediate, 5, false))
                {
                  return (false);
                }
              }
              else
              {
                uiInstr = 0xC6820000;
                Set_ra(ref uiInstr, RegOpA);
                Set_rd(ref uiInstr, RegDest);
                if (!Set_immediate(ref uiInstr, lImmediate, 5, false))
                {
                  return (false);
                }
              }
            }
            else
            {
              return (false);
            }
          }
          break;
        default:
          return (false);
      }
      AppendInstruction(uiInstr);
      return (true);
    }

    /// <summary>
    /// An instruction that implements rotate (ROL = left, ROR = right) with shift factor in register.
    /// </summary>
    /// <param name="op">The operator, must be either ROL or ROR.</param>
    /// <param name="RegOpA">The operand.</param>
    /// <param name="RegOpB">The rotation factor.</param>
    /// <param name="RegDest">The destination register.</param>
    /// <returns></returns>
    private bool CodeRotateRegister(Operator op, IRegister RegOpA, IRegister RegOpB, IRegister RegDest)
    {
      IRegister RegOpATmp = RegOpA;
      IRegister RegOpBTmp = RegOpB;
      IRegister RegDestTmp = RegDest;

      if ((IsDataRegister(RegOpA) == false) || (IsDataRegister(RegOpB) == false) || (IsDataRegister(RegDest) == false))
      {
        if (bVersionGreaterEqualV3520)
        {
          ChangeAllOperandsToDRegs(RegOpA, RegOpB, RegDest, out RegOpATmp, out RegOpBTmp, out RegDestTmp);
        }
        else
        {
          Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", Adapter.GetOperatorText(op)));
          return (false);
        }
      }
      IRegister RegTmpShiftFactor = null;
      if (op == Operator.ROR)
      {
        RegTmpShiftFactor = AllocateRegister(TypeClass.DInt);
        ms_Int64Union.m_long = -1;
        CodeOperatorConst(Operator.MUL, TypeClass.DInt, RegOpBTmp, ms_Int64Union.m_long, ref RegTmpShiftFactor, false);
        RegOpBTmp = RegTmpShiftFactor;
      }
      uint uiInstr = 0xC602C000;
      Set_ra(ref uiInstr, RegOpBTmp);
      Set_ra(ref uiInstr, RegOpATmp);
      Set_rd(ref uiInstr, RegDestTmp);
      AppendInstruction(uiInstr);
      if (RegTmpShiftFactor != null)
      {
        FreeRegister(RegTmpShiftFactor);
      }
      CleanUpAllDRegOperands(RegOpA, RegOpB, RegDest, RegOpATmp, RegOpBTmp, RegDestTmp, MOVE_TO_ORGDEST);
      return true;
    }

    /// <summary>
    /// An instruction that implements a rotation by one bit with shifts for a type size of 8, 16 or 32 bits.
    /// </summary>
    /// <param name="Reg">The register to rotate.</param>
    /// <param name="tc">The type class of the value.</param>
    /// <param name="bLeft">true for a left rotation, false for a right rotation.</param>
    private void CodeRotateWithShifts(IRegister Reg, TypeClass tc, bool bLeft)
    {
      int nBitsInType = Adapter.GetTypeSize(tc) * 8;
      Assert(((nBitsInType == 8) || (nBitsInType == 16) || (nBitsInType == 32)), "this type is not supported for rotation (CodeRotateWithShifts)");

      uint uiMask = 1;
      if (bLeft)
      {
        uiMask = uiMask << (nBitsInType - 1);
      }
      ms_Int64Union.m_ulong = 0;
      ms_Int64Union.m_uint0 = uiMask;
      IRegister RegTmp = AllocateRegister(TypeClass.DWord);
      CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DWord, RegTmp);
      CodeOperator(Operator.AND, TypeClass.DWord, RegTmp, Reg, ref RegTmp);
      // the bit which is rotated out is moved to the other end of the type

      if (bLeft)
      {
        CodeShiftImmediate(Operator.SHR, RegTmp, nBitsInType - 1, RegTmp, true);
        CodeShiftImmediate(Operator.SHL, Reg, 1, Reg, true);
      }
      else
      {
        CodeShiftImmediate(Operator.SHL, RegTmp, nBitsInType - 1, RegTmp, true);
        CodeShiftImmediate(Operator.SHR, Reg, 1, Reg, true);
      }

      CodeOperator(Operator.OR, TypeClass.DWord, Reg, RegTmp, ref Reg);
      FreeRegister(RegTmp);
    }

    /// <summary>
    /// An instruction that implements an extraction out of a possibly bigger register than the type size.
    /// </summary>
    /// <param name="RegDest">THe register to calculate on.</param>
    /// <param name="tc">The typeclass to extract.</param>
    /// <param name="bSigned">true if signed, else false.</param>
    private void CodeExtractType(IRegister RegDest, TypeClass tc, bool bSigned)
    {
      uint uiSizeBits = (uint)(Adapter.GetTypeSize(tc) * 8);
      CodeExtractBitsImmediate(RegDest, 0, uiSizeBits, RegDest, bSigned);
    }

    /// <summary>
    /// An instruction that implements extraction out of a register, position, and size are given as absolut values.
    /// </summary>
    /// <param name="RegSrc">The register to calculate on.</param>
    /// <param name="uiPos">The position from LSB bit.</param>
    /// <param name="uiWidth">The width of the extracted part.</param>
    /// <param name="RegDest">Destination register</param>
    /// <param name="bSigned">true if signed.</param>
    private void CodeExtractBitsImmediate(IRegister RegSrc, uint uiPos, uint uiWidth, IRegister RegDest, bool bSigned)
    {
      if (uiWidth >= 32)
        return;

      if (uiPos < 0 || uiWidth <= 0 || uiPos + uiWidth > 32 || uiPos >= 32)
      {
        Adapter.AddError(UserErrorMessages.LoadString("ParamOutOfRangeInBitOp", "EXTRACT_BITS"));
        return;
      }

      IRegister RegDestTmp = RegDest;
      IRegister RegSrcTmp = RegSrc;

      if ((IsDataRegister(RegSrc) == false) || (IsDataRegister(RegDest) == false))
      {
        if (bVersionGreaterEqualV3520)
        {
          Change1stOperandAndDestToDRegs(RegSrc, RegDest, out RegSrcTmp, out RegDestTmp);
        }
        else
        {
          Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "EXTRACT_BITS"));
          return;
        }
      }

      uint nUIntCombined = (uiPos << 8) + uiWidth;
      IRegister RegTmpConstSize = AllocateRegister(TypeClass.DInt);
      CodeLoadConstant(nUIntCombined, RegTmpConstSize, false, -1);

      uint uiInstr = 0;
      uiInstr = (uint)(bSigned ? 0xC60A4000 : 0xC60A0000);
      Set_ra(ref uiInstr, RegSrcTmp);
      Set_rb(ref uiInstr, RegTmpConstSize);
      Set_rd(ref uiInstr, RegDestTmp);
      AppendInstruction(uiInstr);
      FreeRegister(RegTmpConstSize);
      CleanUp1stDRegOperandAndDest(RegSrc, RegDest, RegSrcTmp, RegDestTmp, MOVE_TO_ORGDEST);
    }

    /// <summary>
    /// An instruction that loads an immidiate (constant) into a register.
    /// </summary>
    /// <param name="lImmediate">The constant operand.</param>
    /// <param name="RegDest">The destination register.</param>
    /// <returns>bSigned, The instruction object.</returns>
    private InstructionEntry CodeMoveImmediate(long lImmediate, IRegister RegDest, bool bSigned)
    {
      uint uiInstr;

      if (bSigned && FitsInImmediate(lImmediate, 7, bSigned) && (IsDataRegister(RegDest) || IsAddressRegister(RegDest)))
      {
        uiInstr = IsDataRegister(RegDest) ? (uint)0x6000 : (uint)0x6800;
        Set_ra(ref uiInstr, RegDest);
        Set_immediate(ref uiInstr, lImmediate, 7, bSigned);
      }
      else if (FitsInImmediate(lImmediate, 16, bSigned))
      {
        uiInstr = (uint)(bSigned ? 0xE1200000 : 0xE1800000);
        Set_reg32(ref uiInstr, RegDest);
        Set_immMod(ref uiInstr, lImmediate, 0, 16, 0, bSigned);
      }
      else
      {
        Assert(false, "constant is too big (CodeMoveImmediate)");
        return (null);
      }
      return AppendInstruction(uiInstr);
    }

    /// <summary>
    /// An instruction that loads a half of constant into a register.
    /// </summary>
    /// <param name="usImmediate">The half constant operand (ushort).</param>
    /// <param name="RegDest">The destination register.</param>
    /// <param name="bLow">The constant should be loaded into the lower half of the register.</param>
    /// <returns>The instruction object.</returns>
    private InstructionEntry CodeMoveImmediateHalf(ushort usImmediate, IRegister RegDest, bool bLow, bool bSigned)
    {
      uint uiInstr = (uint)(bLow ? 0xE1000000 : 0xE1400000);
      Set_reg32(ref uiInstr, RegDest);
      if (!Set_immMod(ref uiInstr, usImmediate, 0, 16, 0, bSigned))
      {
        Assert(false, "constant is too big (CodeMoveImmediateHalf)");
        return (null);
      }

      return AppendInstruction(uiInstr);
    }


    /// <summary>
    /// An instruction that moves all bits from one register to another.
    /// </summary>
    /// <param name="RegSrc">The source register.</param>
    /// <param name="RegDest">The destination register.</param>
    /// <param name="bDoubleMove">true if source and destination contains next Words.</param>
    private void CodeMoveRegister(IRegister RegSrc, IRegister RegDest, bool bDoubleMove)
    {
      uint uiInstr = 0x00003000;
      Set_regA(ref uiInstr, RegSrc);
      Set_regB(ref uiInstr, RegDest);
      AppendInstruction(uiInstr);
      if (RegSrc.PartnerReg != null)
      {
        if (bDoubleMove)
        {
          Assert(RegDest.PartnerReg != null, "should be a double move but is not a double register (CodeMoveRegister)");
          CodeMoveRegister(RegSrc.PartnerReg, RegDest.PartnerReg, bDoubleMove);
        }
      }
    }

    /// <summary>
    /// An instruction that moves the contents of a register into CC
    /// </summary>
    /// <param name="RegSrc">The register holding the condition.</param>
    private void CodeMoveRegister2CC(IRegister RegSrc)
    {
      IRegister RegSrcTmp = RegSrc;

      if (IsDataRegister(RegSrc) == false)
      {
        if (bVersionGreaterEqualV3520)
        {
          ChangeOperandToDReg(RegSrc, out RegSrcTmp);
        }
        else
        {
          Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "SET_CC"));
          return;
        }
      }

      uint uiInstr = 0x00000208;
      Set_ra(ref uiInstr, RegSrcTmp);
      AppendInstruction(uiInstr);
      CleanUpDRegOperand(RegSrc, RegSrcTmp, MOVE_TO_ORGDEST);
    }

    /// <summary>
    /// An instruction that moves a result which is stored in CC into an <code>Register</code>.
    /// </summary>
    /// <param name="RegDest">The destination <code>Register</code>.</param>
    /// <param name="bNegate">Flag indicating that before the copying, the CC bit must be negated.
    /// The compare instruction can only directly copy the result into the CC bit, and negating must be done in advance.</param>
    private void CodeMoveCC2Register(IRegister RegDest, bool bNegate)
    {
      IRegister RegDestTmp = RegDest;

      if (IsDataRegister(RegDest) == false)
      {
        if (bVersionGreaterEqualV3520)
        {
          ChangeOperandToDReg(RegDest, out RegDestTmp);
        }
        else
        {
          Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "GET_CC"));
          return;
        }
      }

      uint uiInstruction = 0x00000200;
      if (bNegate)
      {
        this.AppendInstruction(0x00000218);
      }
      Set_ra(ref uiInstruction, RegDestTmp);
      AppendInstruction(uiInstruction);
      CleanUpDRegOperand(RegDest, RegDestTmp, MOVE_TO_ORGDEST);
    }

    /// <summary>
    /// Extends a value shorter than the <code>Register</code> size to <code>Register</code> size.
    /// </summary>
    /// <param name="Reg">The register to extend.</param>
    /// <param name="tc">The type of the value in the register.</param>
    public void CodeExtendRegister(TypeClass tc, IRegister Reg)
    {
      IRegister RegTmp = Reg;

      if (IsDataRegister(Reg) == false)
      {
        if (bVersionGreaterEqualV3520)
        {
          ChangeOperandToDReg(Reg, out RegTmp);
        }
        else
        {
          Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "ExtendRegister"));
          return;
        }
      }

      // if signed variable, do signed extend, in registers these things are not constant
      if (Adapter.IsSigned(tc))
      {
        CodeSignExtend(RegTmp, tc);
      }
      else
      {
        CodeZeroExtend(RegTmp, tc);
      }

      CleanUpDRegOperand(Reg, RegTmp, MOVE_TO_ORGDEST);
    }

    /// <summary>
    /// Signs the extend.
    /// </summary>
    /// <param name="DReg">The destination register.</param>
    /// <param name="tc">The tc.</param>
    private void CodeSignExtend(IRegister DReg, TypeClass tc)
    {
      int nPos = 32 - Adapter.GetTypeSize(tc) * 8;

      if (nPos <= 0)
      {
        // 32 bit values need no extension
        return;
      }

      if (IsDataRegister(DReg) == false)
      {
        if (bVersionGreaterEqualV3520)
        {
          Assert(false, "An address register will get sign extended");
        }
        else
        {
          Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "SignExtend"));
          return;
        }
      }

      CodeShiftImmediate(Operator.SHL, DReg, nPos, DReg, true);
      CodeShiftImmediate(Operator.SHR, DReg, nPos, DReg, false);
    }

    /// <summary>
    /// Equivalent of CodeSignExtend but for zero values.
    /// </summary>
    /// <param name="DReg">The destination register.</param>
    /// <param name="tc">The tc.</param>
    private void CodeZeroExtend(IRegister DReg, TypeClass tc)
    {
      int nPos = Adapter.GetTypeSize(tc) * 8;

      if (nPos == 32)
      {
        return;
      }

      Assert(nPos < 32, "Invalid type for zero extension");

      if (IsDataRegister(DReg) == false)
      {
        if (bVersionGreaterEqualV3520)
        {
          Assert(false, "An address register will get zero extended");
        }
        else
        {
          Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "ZeroExtend"));
          return;
        }
      }

      uint uiZeroMask = 0xFF;
      if (nPos > 8)
        uiZeroMask = 0xFFFF;

      IRegister RegMask = AllocateRegister(TypeClass.DWord);
      CodeLoadConstant(uiZeroMask, RegMask, false, -1);
      CodeOperator(Operator.AND, TypeClass.DWord, RegMask, DReg, ref DReg);
      FreeRegister(RegMask);
    }

    /// <summary>
    /// Determines whether the type needs an address register for internal handling
    /// </summary>
    /// <param name="tc"></param>
    /// <returns> true if the type is handled with an address register.</returns>
    private bool TypeNeedsAddressRegister(TypeClass tc)
    {
      if (bVersionGreaterEqualV3530)
      {
        if (tc == TypeClass.Pointer || tc == TypeClass.Reference || !Adapter.IsScalar(tc))
          return (true);
        return (false);
      }
      else
      {

        if (tc == TypeClass.Pointer || tc == TypeClass.Reference || Adapter.IsString(tc) || tc == TypeClass.Userdef)
          return (true);
        return (false);
      }
    }

    /// <summary>
    /// Determines whether the operator is a comparison and if its needed to implement special handling
    /// </summary>
    /// <param name="op">The op.</param>
    /// <returns>
    /// 	<c>true</c> if op] is comparison; otherwise, <c>false</c>.
    /// </returns>
    private bool IsComparison(Operator op)
    {
      switch (op)
      {
        case Operator.eq:
        case Operator.noteq:
        case Operator.gt_equal:
        case Operator.gt:
        case Operator.lt_equal:
        case Operator.lt:
          return (true);
      }
      return (false);
    }
    /// <summary>
    /// Checks if the immediate can be resolved by shifting instead of multiplication or division
    /// </summary>
    /// <param name="lImmediate">The immediate value.</param>
    /// <param name="lShift">The bits to shift.</param>
    /// <returns>True if it is resolvable.</returns>
    private bool IsResolvableByShift(long lImmediate, out long lShift)
    {
      double immediate = (double)lImmediate;
      double shift = Math.Log(immediate, 2);
      lShift = (long)shift;
      return (((double)lShift) == shift); // Is equal if there are no decimals
    }
    #endregion

    /// <summary>
    /// Does the relocation.
    /// </summary>
    /// <param name="bytestream">The bytestream.</param>
    /// <param name="uiCodeOffset">The ui code offset.</param>
    /// <param name="uiDataBaseAddress">The ui data base address.</param>
    public void DoRelocation(Stream bytestream, int uiCodeOffset, int uiDataBaseAddress)
    {
      long position = bytestream.Position;
      byte[] buffer = new byte[4];
      Int32Union opCodePart1 = Int32Union.Empty();
      Int32Union opCodePart2 = Int32Union.Empty();
      Int32Union opCodeRelocArg = Int32Union.Empty();

      // fetch the op codes (relocatable op codes are MOVE R <-> <32 Bit Immediate>
      bytestream.Position = uiCodeOffset;
      bytestream.Read(buffer, 0, 4);
      opCodePart1.SetBytes(buffer);
      bytestream.Position = uiCodeOffset + 4;
      bytestream.Read(buffer, 0, 4);
      opCodePart2.SetBytes(buffer);

      // get the immediate and base address from the op codes
      opCodeRelocArg.m_ushort0 = opCodePart1.m_ushort0;
      opCodeRelocArg.m_ushort1 = opCodePart2.m_ushort0;
      // add the load offset
      opCodeRelocArg.m_uint += (uint)uiDataBaseAddress;
      // "scatter" the address back to the op codes
      opCodePart1.m_ushort0 = opCodeRelocArg.m_ushort0;
      opCodePart2.m_ushort0 = opCodeRelocArg.m_ushort1;

      // patch back the instructions
      bytestream.Position = uiCodeOffset;
      opCodePart1.ToArray(0, buffer);
      bytestream.Write(buffer, 0, 4);
      bytestream.Position = uiCodeOffset + 4;
      opCodePart2.ToArray(0, buffer);
      bytestream.Write(buffer, 0, 4);

      bytestream.Position = position;
    }

    /// <summary>
    /// Loads the address of a string constant, given by its byte representation, into a register.
    /// </summary>
    /// <param name="st">The string to load.</param>
    /// <param name="bytes">The byte representation of it.</param>
    /// <param name="tc">The typeclass.</param>
    /// <param name="RegDest">The destination register</param>
    public void CodeLoadStringByteArray(string st, byte[] bytes, TypeClass tc, IRegister RegDest)
    {
      // save return register
      IRegister Reg1 = AllocateRegister(TypeClass.DWord);
      CodeMove(R_RA, Reg1);

      CodeMoveImmediate(0x2, RegDest, false);

      uint uiCallInstr = 0x70;
      Set_ra(ref uiCallInstr, RegDest);
      AppendInstruction(uiCallInstr);

      StringConstantEntry sEntry = null;
      sEntry = new StringConstantEntry(st, bytes);

      uiCallInstr = 0x2000;
      if (Set_PCrelm2(ref uiCallInstr, sEntry.CodeSize + 2, 13))
      {
        CodeMove(R_RA, RegDest);
        CodeAddImmediate(RegDest, 0x6, RegDest);
        AppendInstruction(uiCallInstr);
      }
      else
      {
        CodeMove(R_RA, RegDest);
        CodeAddImmediate(RegDest, 0x8, RegDest);

        uiCallInstr = 0xE2000000;
        if (!Set_PCrelm2(ref uiCallInstr, sEntry.CodeSize + 4, 25))
        {
          Adapter.AddError(UserErrorMessages.LoadString("StringTooBig"));
          FreeRegister(Reg1);
          return;
        }
        AppendInstruction(uiCallInstr);
      }

      m_code.AppendEntry(sEntry);

      // restore return register
      CodeMove(Reg1, R_RA);
      FreeRegister(Reg1);
    }

    #region IRiscBackEnd6 Methods
    /// <summary>
    /// Answers which code generator properties the backend supports.
    /// </summary>
    /// <param name="cgpProperty">The property to check.</param>
    /// <returns>true if the backend wants the property</returns>
    public bool GetProperty(CodegeneratorProperties cgpProperty)
    {
      if (bVersionGreaterEqualV35030 && cgpProperty == CodegeneratorProperties.StringConstantAlignment)
      {
        return true;
      }

      if (cgpProperty == CodegeneratorProperties.StringConstantEncoding)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// The required alignment for string constants.
    /// </summary>
    public int StringConstantAlignment
    {
      get { return 4; }
    }

    public IRegister GenerateExternalFunctionCall(ICallExpression call, ISignature signToCall, IExpression expCallTarget)
    {
      this.Assert(false, "Not implemented");
      return (null);
    }
    #endregion

    // Helpers to save double codebloat of the DReg operations

    /// <summary>
    /// Changes the operand to DReg if it is an ARegister to operators needs that can do only DReg operations
    /// </summary>
    /// <param name="RegOp">The op.</param>
    /// <param name="DRegOp">The DReg op if it is possible (higher performance).</param>
    private void ChangeOperandToDReg(IRegister RegOp, out IRegister DRegOp)
    {
      DRegOp = RegOp;
      if (this.IsAddressRegister(RegOp))
      {
        DRegOp = AllocateRegister(TypeClass.DInt);
        CodeMove(RegOp, DRegOp);
      }
    }

    /// <summary>
    /// Changes 1st operand and dest if one of the regs is an Areg to operators needs that can do only DReg operations
    /// </summary>
    /// <param name="RegOpA">The first to test and maybe change op.</param>
    /// <param name="RegDest">The second test and maybe change op (dest).</param>
    /// <param name="DRegOpA">In all cases the DReg out object 1 (if both are the same Areg, we need this pointer for move back to be able to free instead of multi move and multi allocation).</param>
    /// <param name="DRegDest">In all cases the DReg out object 2 (if both are the same Areg, we need this pointer for move back to be able to free instead of multi move and multi allocation).</param>
    private void Change1stOperandAndDestToDRegs(IRegister RegOpA, IRegister RegDest, out IRegister DRegOpA, out IRegister DRegDest)
    {
      DRegOpA = RegOpA;
      DRegDest = RegDest;
      if (this.IsAddressRegister(RegOpA))
      {
        DRegOpA = AllocateRegister(TypeClass.DInt);
        CodeMove(RegOpA, DRegOpA);
        if (RegOpA == RegDest)
        {
          DRegDest = DRegOpA;
        }
      }
      if (this.IsAddressRegister(RegDest) && RegOpA != RegDest) // if the op A is areg we changed RegDest already
      {
        DRegDest = AllocateRegister(TypeClass.DInt);
      }
    }

    /// <summary>
    /// Changes all operands to DReg if one of the operands is an Areg to operators needs that can do only DReg operations
    /// </summary>
    /// <param name="RegOpA">The 1st in- and output reg to test.</param>
    /// <param name="RegOpB">The 2nd In- reg to test.</param>
    /// <param name="RegDest">The output reg to test.</param>
    /// <param name="DRegOpA">In all cases the DReg out object 1.</param>
    /// <param name="DRegOpB">In all cases the DReg out object 2.</param>
    /// <param name="DRegDest">In all cases the DReg out object 3, which will be equal to the allocated DReg OpA if they share the same Preg.</param>
    private void ChangeAllOperandsToDRegs(IRegister RegOpA, IRegister RegOpB, IRegister RegDest, out IRegister DRegOpA, out IRegister DRegOpB, out IRegister DRegDest)
    {
      Change1stOperandAndDestToDRegs(RegOpA, RegDest, out DRegOpA, out DRegDest);
      ChangeOperandToDReg(RegOpB, out DRegOpB);
    }

    /// <summary>
    /// Move back if necessary, free the DReg allocated ones if they where changed
    /// </summary>
    /// <param name="RegOp">The original reg.</param>
    /// <param name="DRegOp">The new DReg if it was changed.</param>
    /// <param name="bMove">Do move back the new res to old if there was a change or not.</param>
    private void CleanUpDRegOperand(IRegister RegOp, IRegister DRegOp, bool bMove)
    {
      if (RegOp != DRegOp) // if it is not the same DReg, because did not need to move the A-reg to DReg
      {
        if (bMove == MOVE_TO_ORGDEST) // to write the result back (Moving back to the original address register)
        {
          CodeMove(DRegOp, RegOp);
        }
        FreeRegister(DRegOp); // free the temporary register
      }
    }

    /// <summary>
    /// Special case of Clean up if first operand and destination are changed
    /// </summary>
    /// <param name="RegOpA">The first operand to testandchange.</param>
    /// <param name="RegDest">The dest to test and change.</param>
    /// <param name="DRegOpA">The DReg alloc1.</param>
    /// <param name="DRegDest">The DReg alloc2.</param>
    /// <param name="bMove">do move back or not.</param>
    private void CleanUp1stDRegOperandAndDest(IRegister RegOpA, IRegister RegDest, IRegister DRegOpA, IRegister DRegDest, bool bMove)
    {
      if (DRegDest != RegDest) // The Dest was changed
      {
        if (bMove == MOVE_TO_ORGDEST) // to write the result back (Moving back to the original address register)
        {
          CodeMove(DRegDest, RegDest);
        }
        if (DRegDest != DRegOpA) // if the DRegOp1 is not the same as Desttmp (because the same address register), then there was a separately allocated one
        {
          FreeRegister(DRegDest); // free the separately allocated temporary register
        }
      }

      if (RegOpA != DRegOpA) // if not the same, because it was a DReg allocated by this method
      {
        FreeRegister(DRegOpA);  // free the temporary
      }
    }

    /// <summary>
    /// Free Regoperands if they where changed and take over the new destination
    /// </summary>
    /// <param name="RegOpA">The first operand to testandchange.</param>
    /// <param name="RegDest">The dest to test and change.</param>
    /// <param name="DRegOpA">The DReg alloc1.</param>
    /// <param name="DRegDest">The DReg alloc2.</param>
    private void CleanUp1stDRegOperandAndChangeToNewDest(IRegister RegOpA, ref IRegister RegDest, IRegister DRegOpA, IRegister DRegDest)
    {
      if (DRegDest != RegDest && DRegDest != DRegOpA) // The Dest was changed
      {
        FreeRegister(RegDest);
        RegDest = DRegDest;
      }
      if (RegOpA != DRegOpA)
      {
        if (DRegDest == DRegOpA) // are the same then no free, take as the new destination
        {
          FreeRegister(RegDest);
          RegDest = DRegOpA;
        }
        else
        {
          FreeRegister(DRegOpA);  // free the temporary
        }
      }
    }

    /// <summary>
    /// Free DRegoperands if they where changed
    /// </summary>
    /// <param name="RegOpA">The first operand to testandchange.</param>
    /// <param name="RegOpB">The second op to change and test.</param>
    /// <param name="RegDest">The dest to test and change.</param>
    /// <param name="DRegOpA">The DReg alloc1.</param>
    /// <param name="DRegOpB">The DReg alloc2.</param>
    /// <param name="DRegDest">The DReg alloc3.</param>
    /// <param name="bMove">do move back or not.</param>
    private void CleanUpAllDRegOperands(IRegister RegOpA, IRegister RegOpB, IRegister RegDest, IRegister DRegOpA, IRegister DRegOpB, IRegister DRegDest, bool bMove)
    {
      this.CleanUp1stDRegOperandAndDest(RegOpA, RegDest, DRegOpA, DRegDest, bMove);
      this.CleanUpDRegOperand(RegOpB, DRegOpB, NO_MOVE);
    }

    #region Member variables

    // general behaviour of function arguments on clean-up
    static private readonly bool MOVE_TO_ORGDEST = true;
    static private readonly bool NO_MOVE = false;

    #endregion
  }
  #endregion
}
