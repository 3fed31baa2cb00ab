using System;
using System.Collections;
using System.IO;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeRX
{
	[TypeGuid("{6CBEEF4A-08EC-4110-828B-14BE8A10332D}")]
	public class CodeRX : IRiscBackEnd6
	{
		// register variables
		private IRegister R_GP_FIX;			/* Register008      Global Data Pointer used for Global Data Variables which are addressable by 16 bits */
		private IRegister R_GP_FLOAT;		/* Register002      Global Data Pointer used for Global Data Variables which are addressable by 32 bits */
		private IRegister R_IP;				/* Register009      Instance Pointer Register */
		private IRegister R_FP;				/* Register006      Frame Pointer Register */
		private IRegister R_BP;				/* Register007      Base Pointer Register */
		private IRegister R_SP;				/* Register000      Stack Pointer Register */
		private IRegister R_PRM;			/* Register001      Parameter Marker Register */
		private IRegister R_CONSTANTTABLE;	/* Register010      String Constant Table */

		#region Context
		private IRiscFrontEnd m_frontend;
		private PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter m_adapter;
		private IScope m_scope;
		private IRiscCompiledCode3 m_code;
		private IRegisterManager2 m_RegMan;
		private bool _bMotorolaByteOrder;
		private int m_nCodegenStack;
		private int m_nMaxCodegenStack;
		private Instruction m_instrPrologPush;	// push and pop instructions to be added for preserved callee registers
		private Instruction m_instrPrologGetPC;
		private Instruction m_instrPrologComputeConstantTablePointer;
		private bool m_bInstancePointerUsed;
		private StringConstantTable m_StringConstantTable;
		#endregion

		private IRegister R_3
		{
			get { return m_RegMan.GetRegister(3, RegisterType.GPR); }
		}

		#region Codeblocks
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

		#endregion

		private static System.Version s_v35350 = new System.Version(3, 5, 3, 50);
		private static System.Version s_v35360 = new System.Version(3, 5, 3, 60);
		private PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager m_compman;
		/// <summary>
		/// Without a version manager, both checks report false and the older code forms are used.
		/// </summary>
		public bool bVersionGreaterEqualV35350 { get { if (m_compman == null) return false; return (System.Version)m_compman.CompilerVersionToUse() >= s_v35350; } }
		public bool bVersionGreaterEqualV35360 { get { if (m_compman == null) return false; return (System.Version)m_compman.CompilerVersionToUse() >= s_v35360; } }
		#region IRiscBackEnd2 Members

		/// <summary>Set Backend parameters.  This function is called before the other methods </summary>
		public void Setup(PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings targetSettings)
		{
			_bMotorolaByteOrder = targetSettings.GetBoolValue(CGConstants.TRG_MOTOROLABYTEORDER, false);
		}

		/// <summary>Initialize compiler </summary>
		/// <param name="frontend">Frontend object</param>
		/// <param name="adapter">Adapter object</param>
		/// <param name="scope">Global scope, references to functions can be resolved</param>
		public void Initialize(IRiscFrontEnd frontend, ICodeAdapter adapter, IScope scope)
		{
			m_compman = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager).FullName) as PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager;

			m_frontend = frontend;
			m_adapter = adapter;
			m_scope = scope;

			// Registers 0, 1, 2, 6, 7, 8 and 9 are created but never added to the pool, so the
			// allocator never hands them out. In big-endian mode register 10 is kept out of the
			// pool as well.
			m_RegMan = FrontEnd.CreateDefaultRegisterManager() as IRegisterManager2;
			R_SP = m_RegMan.CreateRegister(0, RegisterType.GPR);
			R_PRM = m_RegMan.CreateRegister(1, RegisterType.GPR);
			R_GP_FLOAT = m_RegMan.CreateRegister(2, RegisterType.GPR);
			R_FP = m_RegMan.CreateRegister(6, RegisterType.GPR);
			R_BP = m_RegMan.CreateRegister(7, RegisterType.GPR);
			R_GP_FIX = m_RegMan.CreateRegister(8, RegisterType.GPR);
			R_IP = m_RegMan.CreateRegister(9, RegisterType.GPR);

			// Setup must have run before this, because the register layout depends on the byte
			// order.
			if (MotorolaByteOrder)
			{
				R_CONSTANTTABLE = m_RegMan.CreateRegister(10, RegisterType.GPR);
			}

			if (!MotorolaByteOrder)
			{
				m_RegMan.AddRegister(m_RegMan.CreateRegister(10, RegisterType.GPR));
			}

			m_RegMan.AddRegister(m_RegMan.CreateRegister(11, RegisterType.GPR));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(12, RegisterType.GPR));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(13, RegisterType.GPR));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(14, RegisterType.GPR));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(15, RegisterType.GPR));

			m_RegMan.AddRegister(m_RegMan.CreateRegister(4, RegisterType.GPR));
			m_RegMan.AddRegister(m_RegMan.CreateRegister(5, RegisterType.GPR));
			// R_3 is also borrowed as the count for smovf and scmpu. Those paths push it when it
			// is in use.
			m_RegMan.AddRegister(m_RegMan.CreateRegister(3, RegisterType.GPR));

			// R_FP, R_IP, R_BP and R_GP_FIX must survive external calls. R_GP_FLOAT must not be
			// assumed to survive, which CodeCall relies on when it invalidates the cache.
			Assert(IsCalleeSavedRegister(R_FP), "Invalid register usage");
			Assert(IsCalleeSavedRegister(R_IP), "Invalid register usage");
			Assert(IsCalleeSavedRegister(R_BP), "Invalid register usage");
			Assert(IsCalleeSavedRegister(R_GP_FIX), "Invalid register usage");
			Assert(!IsCalleeSavedRegister(R_GP_FLOAT), "Invalid register usage");

			if (MotorolaByteOrder)
			{
				Assert(IsCalleeSavedRegister(R_CONSTANTTABLE), "Invalid register usage");
			}
		}

		/// <summary>Return codegeneration options</summary>
		public IRiscOptions Options
		{
			get
			{
				return null;
			}
		}

		/// <summary>Defines if the conversion needs external function call</summary>
		/// <param name="conv">expression</param>
		/// <param name="stFunctionName">Contains function to use if function call is required (out)</param>
		/// <param name="tcWithType">Class of type to that need to be passed as additionaal argument, this.Type if not (out).</param>
		/// <returns>TRUE if conversion needs external function call, FALSE otherwise</returns>
		public bool NeedsExternalFunctionCall(IConversionExpression conv, ref string stFunctionName, ref TypeClass tcWithType)
		{
			TypeClass tcFrom = conv.From;
			TypeClass tcTo = conv.To;
			if (tcFrom == tcTo)
				return false;

			stFunctionName = String.Empty;
			tcWithType = TypeClass.VOID;

			// The cases are tested in a fixed order: string sources, string targets, real sources,
			// real targets, then 64-bit integers. A string to REAL conversion therefore uses the
			// string helper, not a real one.
			switch (tcFrom)
			{
				case TypeClass.STRING:
				{
					switch (tcTo)
					{
						case TypeClass.REAL:
							stFunctionName = CGConstants.string_to_real32;
							return true;
						case TypeClass.LREAL:
							stFunctionName = CGConstants.string_to_real64;
							return true;
						case TypeClass.WSTRING:
							stFunctionName = CGConstants.string_to_wstring;
							return true;
						case TypeClass.LWORD:
						case TypeClass.LINT:
						case TypeClass.ULINT:
						case TypeClass.LTIME:
							tcWithType = tcTo;
							stFunctionName = CGConstants.string_to_any64;
							return true;
						default:
							tcWithType = tcTo;
							stFunctionName = CGConstants.string_to_any32;
							return true;
					}
				}
				case TypeClass.WSTRING:
				{
					switch (tcTo)
					{
						case TypeClass.REAL:
							stFunctionName = CGConstants.wstring_to_real32;
							return true;
						case TypeClass.LREAL:
							stFunctionName = CGConstants.wstring_to_real64;
							return true;
						case TypeClass.STRING:
							stFunctionName = CGConstants.wstring_to_string;
							return true;
						case TypeClass.LWORD:
						case TypeClass.LINT:
						case TypeClass.ULINT:
						case TypeClass.LTIME:
							tcWithType = tcTo;
							stFunctionName = CGConstants.wstring_to_any64;
							return true;
						default:
							tcWithType = tcTo;
							stFunctionName = CGConstants.wstring_to_any32;
							return true;
					}
				}
			}

			switch (tcTo)
			{
				case TypeClass.STRING:
				{
					switch (tcFrom)
					{
						case TypeClass.REAL:
							tcWithType = tcFrom;
							stFunctionName = CGConstants.new_real32_to_string;
							return true;
						case TypeClass.LREAL:
							tcWithType = tcFrom;
							stFunctionName = CGConstants.real64_to_string;
							return true;
						case TypeClass.LWORD:
						case TypeClass.LINT:
						case TypeClass.ULINT:
						case TypeClass.LTIME:
							tcWithType = tcFrom;
							stFunctionName = CGConstants.any64_to_string;
							return true;
						default:
							tcWithType = tcFrom;
							stFunctionName = CGConstants.any32_to_string;
							return true;
					}
				}
				case TypeClass.WSTRING:
					{
						switch (tcFrom)
						{
							case TypeClass.REAL:
								tcWithType = tcFrom;
								stFunctionName = CGConstants.new_real32_to_wstring;
								return true;
							case TypeClass.LREAL:
								tcWithType = tcFrom;
								stFunctionName = CGConstants.real64_to_wstring;
								return true;
							case TypeClass.LWORD:
							case TypeClass.LINT:
							case TypeClass.ULINT:
							case TypeClass.LTIME:
								tcWithType = tcFrom;
								stFunctionName = CGConstants.any64_to_wstring;
								return true;
							default:
								tcWithType = tcFrom;
								stFunctionName = CGConstants.any32_to_wstring;
								return true;
						}
					}
			}

			switch (tcFrom)
			{
				case TypeClass.LREAL:
					{
						switch (tcTo)
						{
							case TypeClass.LWORD:
							case TypeClass.LINT:
							case TypeClass.ULINT:
							case TypeClass.LTIME:
								// Helpers for real and LTIME conversions receive LWORD as the
								// type.
								if (tcTo == TypeClass.LTIME)
									tcWithType = TypeClass.LWORD;
								else
									tcWithType = tcTo;
								stFunctionName = CGConstants.real64_to_any64;
								return true;
							case TypeClass.REAL:
								stFunctionName = CGConstants.real64_to_real32;
								return true;
							default:
								tcWithType = tcTo;
								stFunctionName = CGConstants.real64_to_any32;
								return true;
						}
					}
				case TypeClass.REAL:
					{
						switch (tcTo)
						{
							case TypeClass.LWORD:
							case TypeClass.LINT:
							case TypeClass.ULINT:
							case TypeClass.LTIME:
								if (tcTo == TypeClass.LTIME)
									tcWithType = TypeClass.LWORD;
								else
									tcWithType = tcTo;
								stFunctionName = CGConstants.real32_to_any64;
								return true;
							case TypeClass.LREAL:
								stFunctionName = CGConstants.real32_to_real64;
								return true;
							default:
								tcWithType = tcTo;
								stFunctionName = CGConstants.real32_to_any32;
								return true;
						}
					}
			}

			switch (tcTo)
			{
				case TypeClass.LREAL:
					{
						switch (tcFrom)
						{
							case TypeClass.LWORD:
							case TypeClass.LINT:
							case TypeClass.ULINT:
							case TypeClass.LTIME:
								if (tcFrom == TypeClass.LTIME)
									tcWithType = TypeClass.LWORD;
								else
									tcWithType = tcFrom;
								stFunctionName = CGConstants.any64_to_real64;
								return true;
							default:
								tcWithType = tcFrom;
								stFunctionName = CGConstants.any32_to_real64;
								return true;
						}
					}
				case TypeClass.REAL:
					{
						switch (tcFrom)
						{
							case TypeClass.LWORD:
							case TypeClass.LINT:
							case TypeClass.ULINT:
							case TypeClass.LTIME:
								if (tcFrom == TypeClass.LTIME)
									tcWithType = TypeClass.LWORD;
								else
									tcWithType = tcFrom;
								stFunctionName = CGConstants.any64_to_real32;
								return true;
							default:
								// 32-bit integer to REAL is generated inline by CodeConvert.
								return false;
						}
					}
			}

			bool bFromLType = tcFrom == TypeClass.LWORD || tcFrom == TypeClass.LINT || tcFrom == TypeClass.ULINT || tcFrom == TypeClass.LTIME;
			bool bToLType = tcTo == TypeClass.LWORD || tcTo == TypeClass.LINT || tcTo == TypeClass.ULINT || tcTo == TypeClass.LTIME;

			// A 64-bit value to TIMEOFDAY needs a helper. Other 64 to 32-bit conversions are
			// inline truncations in CodeConvert.
			if (bFromLType && tcTo == TypeClass.TIMEOFDAY)
			{
				tcWithType = tcTo;
				stFunctionName = CGConstants.int64_to_any32;
				return true;
			}

			if (bToLType && !bFromLType)
			{
				// Unsigned 32 to 64-bit is inline, with the high word set to 0. Only signed
				// sources need a helper.
				if (!Adapter.IsSigned(tcFrom))
					return false;
				tcWithType = tcFrom;
				stFunctionName = CGConstants.any32_to_int64;
				return true;
			}

			return false;
		}

		/// <summary>Defines if the operator needs external function call</summary>
		/// <param name="op">expression</param>
		/// <param name="tcOperator">is type of operator</param>
		/// <param name="stFunctionName">contains function to use if function call is required (out)</param>
		/// <param name="tcWithType">class of type to that need to be passed as additionaal argument, this.Type if not (out).</param>
		/// <returns>TRUE if operator needs external function call, FALSE otherwise</returns>
		public bool NeedsExternalFunctionCall(IOperatorExpression op, TypeClass tcOperator, ref string stFunctionName, ref TypeClass tcWithType)
		{
			tcWithType = TypeClass.VOID;

			// A type counts as real, 64-bit or signed if either the operator type or the first
			// operand's type is. Mixed operands take the wider helper.
			TypeClass tcOperands = tcOperator;
			if (op.Operands.Length > 0)
				tcOperands = op.Operands[0].Type.DeRefType.Class;

			bool bIsAnyReal = Adapter.IsReal(tcOperator) || Adapter.IsReal(tcOperands);
			bool bIsLReal = (tcOperator == TypeClass.LREAL) || (tcOperands == TypeClass.LREAL);
			bool bIsLInt = Adapter.IsLInteger(tcOperator) || Adapter.IsLInteger(tcOperands);
			bool bIsSigned = Adapter.IsSigned(tcOperator) || Adapter.IsSigned(tcOperands);
			switch (op.Code)
			{
				case Operator.get_time:
					stFunctionName = CGConstants.get_time;
					return true;
				case Operator.get_ltime:
				case Operator.datetime_to_time:
					stFunctionName = CGConstants.get_ltime;
					return true;
				case Operator.Mul:
				case Operator.MulWithCheck:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_mul;
							return true;
						}
						else if (bIsLInt)
						{
							stFunctionName = CGConstants.uint64_mul;
							if (bIsSigned)
								stFunctionName = CGConstants.int64_mul;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.Div:
				case Operator.DivWithCheck:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_div;
							return true;
						}
						else if (bIsLInt)
						{
							stFunctionName = CGConstants.uint64_div;
							if (bIsSigned)
								stFunctionName = CGConstants.int64_div;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.Mod:
					{
						if (bIsAnyReal)
						{
							Assert(false, "Invalid type for operator");
							return false;
						}
						else if (bIsLInt)
						{
							stFunctionName = CGConstants.uint64_mod;
							if (bIsSigned)
								stFunctionName = CGConstants.int64_mod;
							return true;
						}
						else
						{
							// 32-bit MOD always uses a helper.
							stFunctionName = CGConstants.uint32_mod;
							if (bIsSigned)
								stFunctionName = CGConstants.int32_mod;
							return true;
						}
					}
				case Operator.EQ:
				case Operator.EQWithCompare:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_eq;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.NotEQ:
				case Operator.NotEQWithCompare:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_ne;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.GT:
				case Operator.GTWithCompare:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_gt;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.GTOET:
				case Operator.GTOETWithCompare:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_ge;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.LT:
				case Operator.LTWithCompare:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_lt;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.LTOET:
				case Operator.LTOETWithCompare:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_le;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.Sub:
				case Operator.SubWithCheck:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_sub;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.Add:
				case Operator.AddWithCheck:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_add;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.Min:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_min;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.Max:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_max;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.Limit:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_limit;
							return true;
						}
						else
						{
							return false;
						}
					}
				case Operator.ShiftR:
					{
						if (bIsAnyReal)
						{
							Assert(false, "Invalid type for operator");
							return false;
						}
						else
						{
							if (bIsLInt)
							{
								if (bIsSigned)
									stFunctionName = CGConstants.int64_shr;
								else
									stFunctionName = CGConstants.uint64_shr;
								return true;
							}
							return false;
						}
					}
				case Operator.ShiftL:
					{
						if (bIsAnyReal)
						{
							Assert(false, "Invalid type for operator");
							return false;
						}
						else
						{
							if (bIsLInt)
							{
								if (bIsSigned)
									stFunctionName = CGConstants.uint64_shl;
								else
									stFunctionName = CGConstants.uint64_shl;
								return true;
							}

							return false;
						}
					}
				case Operator.Rol:
					{
						if (bIsAnyReal)
						{
							Assert(false, "Invalid type for operator");
							return false;
						}
						else
						{
							if (bIsLInt)
							{
								stFunctionName = CGConstants.uint64_rol;
								return true;
							}
							return false;
						}
					}
				case Operator.Ror:
					{
						if (bIsAnyReal)
						{
							Assert(false, "Invalid type for operator");
							return false;
						}
						else
						{
							if (bIsLInt)
							{
								stFunctionName = CGConstants.uint64_ror;
								return true;
							}
							return false;
						}
					}
				case Operator.Trunc:
					{
						if (bIsLReal)
						{
							stFunctionName = CGConstants.real64_trunc;
							return true;
						}
						else if (bIsAnyReal)
						{
							stFunctionName = CGConstants.real32_trunc;
							return true;
						}
						else if (bVersionGreaterEqualV35360)
						{
							stFunctionName = CGConstants.real32_trunc;
							return true;
						}
						else
						{
							Assert(false, "Invalid type for operator");
							return false;
						}
					}
				case Operator.tan:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_tan;
							}
							else
							{
								stFunctionName = CGConstants.real32_tan;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.atan:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_atan;
							}
							else
							{
								stFunctionName = CGConstants.real32_atan;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.asin:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_asin;
							}
							else
							{
								stFunctionName = CGConstants.real32_asin;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.acos:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_acos;
							}
							else
							{
								stFunctionName = CGConstants.real32_acos;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.ln:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_ln;
							}
							else
							{
								stFunctionName = CGConstants.real32_ln;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.log:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_log;
							}
							else
							{
								stFunctionName = CGConstants.real32_log;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.exp:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_exp;
							}
							else
							{
								stFunctionName = CGConstants.real32_exp;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.expt:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_expt;
							}
							else
							{
								stFunctionName = CGConstants.real32_expt;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.Abs:
					{
						if (bIsLInt)
						{
							if (bIsSigned)
							{
								stFunctionName = CGConstants.int64_abs;
								return true;
							}
							else return false;
						}
						else
						{
							return false;
						}
					}
				case Operator.sin:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_sin;
							}
							else
							{
								stFunctionName = CGConstants.real32_sin;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.cos:
					{
						if (bIsAnyReal)
						{
							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_cos;
							}
							else
							{
								stFunctionName = CGConstants.real32_cos;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				case Operator.sqrt:
					{
						if (bIsAnyReal)
						{

							if (bIsLReal)
							{
								stFunctionName = CGConstants.real64_sqrt;
							}
							else
							{
								stFunctionName = CGConstants.real32_sqrt;
							}

							return true;
						}
						Assert(false, "Invalid type for operator");
						return false;
					}
				default:
					return false;
			}
		}

		/// <summary>Defines which functions need to be linked with application always.</summary>
		/// <returns>An array of names of functions that need to be linked always.</returns>
		public string[] FunctionsToLinkAlways
		{
			get
			{
				return new string[] { "SysCpuDebugHandler", "__wstringcompare" };
			}
		}

		/// <summary>Determine the displacement of the stack size for 'SysCpuStackSize'</summary>
		public int StackDisplacement
		{ get { return 8; } }

		/// <summary>Determine the displacement of the parameter size for 'SysCpuStackSize'</summary>
		public int ParameterDisplacement
		{ get { return 0; } }

		/// <summary>Determine motorola byte order (see V2.2.0.0)</summary>
		public bool MotorolaByteOrder
		{
			get { return _bMotorolaByteOrder; }
		}

		/// <summary>Define a breakpoint at object code</summary>
		/// <param name="expr">Expression to generate code for.</param>
		public void DefineBreakpoint(IExprement expr)
		{
			m_code.DefineBreakpoint(expr);
		}

		/// <summary>Add a comment to the compiled code</summary>
		/// <param name="stComment">Comment text.</param>
		public void AppendComment(string stComment)
		{
			m_code.AppendEntry(new StringEntry(StringEntryType.Comment, ";" + stComment));
		}

		/// <summary>Check, and register optional error</summary>
		/// <param name="bAssert">If TRUE, no error is added.</param>
		/// <param name="stError">Error text</param>
		public void Assert(bool bAssert, string stError)
		{
			if (!bAssert)
			{
				if (!Adapter.AddError("Internal Error (RX): " + stError))
					m_code.AppendEntry(new StringEntry(StringEntryType.Error, "Internal Error (RX): " + stError));
			}
		}
		#endregion

		#region Registers
		/// <summary>Reserves and returns a register for temporary use.</summary>
		/// <param name="tc">Type class of variable to be allocated</param>
		/// <returns>Interface of the new register</returns>
		public IRegister AllocateRegister(TypeClass tc)
		{
			// 64-bit types get a register pair, with the high word in PartnerReg.
			if (Adapter.IsLType(tc))
				return m_RegMan.AllocateRegisterPair(false);
			return m_RegMan.AllocateRegister(RegisterType.GPR);
		}

		/// <summary>Reserves and returns a register for temporary use. If all registers are used, a register
		/// not contained in <paramref name="RegsToIgnore"/> is pushed and used once more.
		/// </summary>
		/// <param name="RegsToIgnore">Registers that must not be used as temporary register.</param>
		private IRegister AllocateTemporaryRegister(params IRegister[] RegsToIgnore)
		{
			// When a free register exists it is allocated normally. Only when all are in use is
			// one spilled.
			bool bAllRegsUsed = true;
			ArrayList regs = m_RegMan.GetRegisterList(RegisterType.GPR);
			for (int i = 0; i < regs.Count; i++)
			{
				IRegister r = regs[i] as IRegister;
				if (r.Usage == 0)
				{
					bAllRegsUsed = false;
					break;
				}
			}
			// Spill the first register that is neither in RegsToIgnore nor paired with one of
			// them. Null entries are skipped. If every register is excluded, normal allocation is
			// tried anyway.
			if (bAllRegsUsed) for (int i = 0; i < regs.Count; i++)
				{
					IRegister r = regs[i] as IRegister;

					bool bRegistersMustNotBeFreed = true;
					foreach (IRegister rIgnore in RegsToIgnore)
					{
						if (rIgnore != null)
						{
							if (r == rIgnore || (r.PartnerReg != null && r.PartnerReg == rIgnore))
							{
								bRegistersMustNotBeFreed = false;
								break;
							}
						}
					}
					if (bRegistersMustNotBeFreed)
					{
						CodePush(r);
						r.Use(); // use once more, popped and released in FreeTemporaryRegister
						return r;
					}
				}
			return AllocateRegister(TypeClass.DWORD);
		}

		/// <summary>Free register, must not be used afterwards!</summary>
		/// <param name="Reg"></param>
		public void FreeRegister(IRegister Reg)
		{
			m_RegMan.FreeRegister(Reg);
		}

		/// <summary>
		/// Usage above 1 marks a spilled register. Its old value is popped back instead of being
		/// freed. Temporaries must be released in reverse order of allocation, or the pops restore
		/// the wrong values.
		/// </summary>
		private void FreeTemporaryRegister(IRegister Reg)
		{
			if (Reg.Usage > 1) // released last one but got used several times -> pop values
			{
				CodePop(Reg);
				Reg.Free();  // free the previously used by CodePush() register
			}
			else
				FreeRegister(Reg);
		}

		/// <summary>Returns TRUE if flags of temporary registers are consistent.  Makes an Assert otherwise.</summary>
		public bool CheckRegisterManager()
		{
			if (!m_RegMan.CheckState())
			{
				Assert(false, "Register not freed");
				return false;
			}
			return true;
		}

		/// <summary>Register holding the current instance pointer.</summary>
		public IRegister InstancePointer
		{
			get
			{
				// Reading the instance pointer marks R_IP as used, so the epilog saves and
				// restores it.
				m_bInstancePointerUsed = true;
				return R_IP;
			}
		}

		/// <summary>returns register holding the stack pointer.</summary>
		public IRegister StackPointer
		{
			get
			{
				return R_SP;
			}
		}

		/// <summary>returns register holding the frame pointer.</summary>
		public IRegister FramePointer
		{
			get
			{
				return R_FP;
			}
		}
		#endregion

		#region Global data
		/// <summary>Returns a register containing the base address for fix or floating global data pointer
		/// which points to an area suitable for the use with a load instruction for the specified address and datatype.
		/// Register must not be changed! The offset of the load instruction has to be adjusted with the <paramref name="nOffset"/>.
		/// </summary>
		public IRegister GetGlobalDataPointer(int nAddress, int iArea, out int nOffset)
		{
			Assert(false, "Use of obsolte method");
			nOffset = -1;
			return null;
		}

		/// <summary>Returns a register containing the base address for fix or floating global data pointer
		/// which points to an area suitable for the use with a load instruction for the specified address and datatype.
		/// Register must not be changed! The offset of the load instruction has to be adjusted with the <paramref name="nOffset"/>.
		/// </summary>
		/// <param name="tc">type of global variable to access, required to determine addressing mode (here: only scalars supported)</param>
		/// <param name="nAddress">global variable address to access</param>
		/// <param name="iArea">global data area of global variable to access</param>
		/// <param name="nOffset">offset <paramref name="nAddress"/> the pointer points to, out</param>
		/// <returns>The register containing the pointer to the global data area</returns>
		public IRegister GetGlobalDataPointer(TypeClass tc, int nAddress, int iArea, out int nOffset)
		{
			// Callers must always use the nOffset returned here and never nAddress. Each return
			// path overwrites this sentinel.
			nOffset = int.MaxValue;
			Assert(nAddress >= 0, "Invalid global address");

			// normalize tc, only scalars
			if (!Adapter.IsScalar(tc))
				tc = TypeClass.BYTE;

			// Displacements are counted in units of the access size, so the limit applies to the
			// scaled value. Example: DWORD address 200000 scales to 50000, which still fits.
			int scaledoff = ScaleOffset(nAddress, tc);

			// try the fix global area by default
			if (iArea == m_globaldatainfo.AreaFix && scaledoff < 65535)
			{
				// The fix area is reached through R_GP_FIX. That register is loaded once in the
				// system-entry prolog and is callee-saved, so it needs no reload here.
				nOffset = nAddress;
				return R_GP_FIX;
			}

			// check if currently loaded floating global data area can be used
			if (m_globaldatainfo.IsAreaValid(iArea))
			{
				// Reuse the floating base already in R_GP_FLOAT when the address lies at or above
				// it and the scaled distance still fits in 16 bits. This saves reloading the
				// register.
				int newreladdr = nAddress - m_globaldatainfo.CurrentLoadedAddress;
				if (newreladdr >= 0)
				{
					int newscaledoff = ScaleOffset(newreladdr, tc);
					if (newscaledoff < 65535)
					{
						// simply use floating global area
						nOffset = newreladdr;
						return R_GP_FLOAT;
					}
				}
			}

			// else load new base position
			if (scaledoff < 65535)
			{
				// The address is reachable from the start of its area, so R_GP_FLOAT is loaded
				// with offset 0 of iArea as a relocated constant. m_globaldatainfo records this so
				// later accesses can reuse it.
				nOffset = nAddress;
				CodeLoadConstant(0, R_GP_FLOAT, true, iArea);
				m_globaldatainfo.SetCurrent(0, iArea);
			}
			else
			{
				// The address is too far for a direct 16-bit displacement, so R_GP_FLOAT is loaded
				// with a base and the remainder goes into nOffset. The base starts at nAddress -
				// 65535 and is moved up to a multiple of 4, with nOffset shrinking by the same
				// amount, so base + nOffset is still nAddress. Example: nAddress 70004 gives 4469,
				// which rounds up to base 4472 with nOffset 65532. An aligned DWORD address
				// therefore keeps an offset that ScaleOffset accepts.
				nOffset = 65535;
				int newrelativeaddress = nAddress - nOffset;
				while (newrelativeaddress % 4 != 0)
				{
					newrelativeaddress++;
					nOffset = nOffset - 1;
				}
				CodeLoadConstant(newrelativeaddress, R_GP_FLOAT, true, iArea);
				m_globaldatainfo.SetCurrent(newrelativeaddress, iArea);
			}

			return R_GP_FLOAT;
		}
		#endregion

		#region Subroutine encode
		/// <summary>Generate prolog code for an POU.</summary>
		/// <param name="bSystemEntry">Is entry to system.</param>
		/// <param name="nStackSize">Size of the temporary variables.</param>
		/// <param name="iArea">Program area index.</param>
		/// <param name="cpou">POU this code is generated for.</param>
		public void GeneratePOUProlog(bool bSystemEntry, int nStackSize, int iArea, ICompiledPOU cpou)
		{
			// Each POU starts with a fresh code buffer, register state, stack tracking and global
			// data cache. Nothing carries over from the previous POU.
			m_code = FrontEnd.CreateDefaultCompiledCode() as IRiscCompiledCode3;
			m_globaldatainfo.Invalidate();
			m_globaldatainfo.AreaFix = GetAreaForFixGlobalDataPointer();

			m_RegMan.Reset();
			m_nCodegenStack = 0;
			m_nMaxCodegenStack = 0;

			m_bInstancePointerUsed = false;
			m_StringConstantTable = null;

			if (MotorolaByteOrder)
			{
				// This is a placeholder that loads R_PRM. Together with the add below, it sets
				// R_CONSTANTTABLE for the string constant table. GenerateCode removes both
				// instructions when the POU has no string constants.
				m_instrPrologGetPC = this.Code(0xfd, 0x6a, GetRegs((byte)1, (byte)R_PRM.Num));
			}

			// set initial function stack frame
			CodePush(R_FP);

			CodeMove(R_SP, R_FP);
			CodeAllocateStack(nStackSize);

			// push R_1 to R_15, adjusted to the used registers in the epilog
			m_instrPrologPush = this.Code(0x6e, (byte)GetRegs((byte)1, (byte)15));

			if (MotorolaByteOrder)
			{
				// The add immediate is 0 for now. GenerateCode patches it with the padded code
				// size, which is the offset of the constant table behind the code.
				m_instrPrologComputeConstantTablePointer = this.Code32(0x70, GetRegs(R_PRM, R_CONSTANTTABLE), 0);
			}

			// Only system entries load R_GP_FIX and R_BP. The epilog includes both in the saved
			// range on system exit for this reason.
			if (bSystemEntry)
			{
				// initialize fix global data register
				CodeLoadConstant(0, R_GP_FIX, true, m_globaldatainfo.AreaFix);

				if (cpou.Name != "__RELOCATE__CODE")
				{
					ISignature[] dbghs = m_scope.FindSignature("SysCpuDebugHandler");
					if ((dbghs != null) && (dbghs.Length == 1))
					{
						// R_BP is first given the relocated address of the debug handler's FP data
						// location. It then receives the DWORD stored there.
						CodeLoadConstant(dbghs[0].FPDataLocation.Offset, R_BP, true, (int)dbghs[0].FPDataLocation.Area);
						CodeLoad(TypeClass.DWORD, R_BP, null, 0, R_BP, 0);
					}
					else
						Assert(false, "No debug handler");
				}
				//else: SysCpuDebugHandler not linked for __RELOCATE__CODE (should be left uninitialized)
			}
		}

		/// <summary>Generate epilog code for an POU.</summary>
		/// <param name="bSystemExit">Is exit from system.</param>
		/// <param name="nStackSizeParam">Size of the passed parameters.</param>
		public void GeneratePOUEpilog(bool bSystemExit, int nStackSizeParam)
		{
			// Find the lowest and highest register number that must be preserved. uint.MaxValue
			// means none was found. The push and pop instructions take a contiguous range, so
			// registers between the bounds are saved too.
			uint minregnumused = uint.MaxValue;
			uint maxregnumused = uint.MaxValue;

			ArrayList regs = m_RegMan.GetRegisterList(RegisterType.GPR);
			foreach (IRegister reg in regs)
			{
				if (reg.EverUsed)
				{
					if (minregnumused == uint.MaxValue)
					{
						minregnumused = reg.Num;
						maxregnumused = reg.Num;
					}
					else if (reg.Num < minregnumused)
					{
						minregnumused = reg.Num;
					}
					else if (reg.Num > maxregnumused)
					{
						maxregnumused = reg.Num;
					}
				}
			}
			// R_IP is not in the allocation pool, so its use is tracked separately through the
			// InstancePointer getter.
			if (m_bInstancePointerUsed)
			{
				if (R_IP.Num < minregnumused) { minregnumused = R_IP.Num; }
				if (maxregnumused == uint.MaxValue || R_IP.Num > maxregnumused) { maxregnumused = R_IP.Num; }
			}
			// R_CONSTANTTABLE is written by the prolog whenever a string constant table exists, so
			// it must be saved as well.
			if (m_StringConstantTable != null)
			{
				if (R_CONSTANTTABLE.Num < minregnumused) { minregnumused = R_CONSTANTTABLE.Num; }
				if (maxregnumused == uint.MaxValue || R_CONSTANTTABLE.Num > maxregnumused) { maxregnumused = R_CONSTANTTABLE.Num; }
			}

			if (bSystemExit)
			{
				if (R_GP_FIX.Num < minregnumused) { minregnumused = R_GP_FIX.Num; }
				if (maxregnumused == uint.MaxValue || R_GP_FIX.Num > maxregnumused) { maxregnumused = R_GP_FIX.Num; }
				if (R_BP.Num < minregnumused) { minregnumused = R_BP.Num; }
				if (maxregnumused == uint.MaxValue || R_BP.Num > maxregnumused) { maxregnumused = R_BP.Num; }
			}

			// The register pop is emitted here, and the prolog push is patched with the same
			// bounds, so both always cover the same range.
			if (minregnumused != uint.MaxValue)
			{
				// A single register uses the one-register push/pop form rather than the range
				// form.
				if (minregnumused == maxregnumused)
				{
					m_instrPrologPush.SetCode(0x7e, (byte)(0xa0 + minregnumused));
					this.Code(0x7e, (byte)(0xb0 + minregnumused));
				}
				else
				{
					m_instrPrologPush.SetCode(0x6e, GetRegs((byte)minregnumused, (byte)maxregnumused));
					this.Code(0x6f, GetRegs((byte)minregnumused, (byte)maxregnumused));
				}
			}
			else
			{
				// No register to preserve, so the prolog push placeholder becomes empty.
				m_instrPrologPush.ClearCode();
			}

			// Teardown runs in reverse order of the prolog: registers, then stack, then the saved
			// R_FP, then return.
			CodeFreeStack(nStackSizeParam);

			// restore original frame pointer
			CodePop(R_FP);

			// return from subroutine
			this.Code(0x02);
		}
		#endregion

		#region Code generator
		/// <summary>Generate code.</summary>
		/// <param name="cpou">POU we are generating</param>
		public ICompiledCode GenerateCode(ICompiledPOU cpou)
		{
			// Branch sizes must be final before code sizes are summed, because nSize and the
			// constant table offset depend on them.
			OptimizeJumpInstructions();

			int nSize = 0;
			if (MotorolaByteOrder)
			{
				// Without string constants, the two prolog placeholders that set R_CONSTANTTABLE
				// are dropped. The epilog then does not save that register either.
				if (m_StringConstantTable == null)
				{
					m_instrPrologGetPC.ClearCode();
					m_instrPrologComputeConstantTablePointer.ClearCode();
				}
				System.Collections.Generic.IList<IRiscCompiledCodeEntry> list = m_code.InstructionList;
				foreach (IRiscCompiledCodeEntry entry in list)
				{
					nSize += (int)entry.CodeSize;
				}

				// Pad the code to a multiple of 4. The word swap below then covers only whole code
				// words, and the table starts on the 4-byte alignment that StringConstantAlignment
				// promises. Example: 37 bytes of code gets 3 padding bytes, giving 40.
				while ((nSize % 4) != 0)
				{
					nSize ++;
					Code(0x03);
				}

				if (m_StringConstantTable != null)
				{
					// Patch the table offset now that the padded size is known. This must happen
					// before m_code.Generate writes out the bytes.
					m_instrPrologComputeConstantTablePointer.SetCode(Make32(0x70, GetRegs(R_PRM, R_CONSTANTTABLE), (uint)nSize));
					m_code.AppendEntry(m_StringConstantTable);
				}
			}

			m_code.Generate(cpou);

			if (MotorolaByteOrder)
			{
				Stream codeStream = m_code.CodeStream;

				BinaryReader reader = new BinaryReader(codeStream);
				BinaryWriter writer = new BinaryWriter(codeStream);

				// swap code area
				codeStream.Position = 0;
				// Only the code area up to nSize is swapped word by word. The string constant
				// table behind it is left as written.
				while (codeStream.Position < nSize)
				{
					long lPos = codeStream.Position;
					UInt32 uiDWord = reader.ReadUInt32();
					uiDWord = BitHelper.Swap(uiDWord);
					codeStream.Position = lPos;

					writer.Write(uiDWord);
				}
				writer.Flush();
				codeStream.Flush();
			}

			return m_code;
		}

		private void OptimizeJumpInstructions()
		{
			System.Collections.Generic.IList<IRiscCompiledCodeEntry> entrylist = m_code.InstructionList;
			System.Collections.Generic.IDictionary<string,IRiscLabel> ll = m_code.LabelTable;
			System.Collections.Generic.ICollection<IRiscLabel> labels = ll.Values;

			// Adjust the distance of every branch to the position of its label and
			// repeat until no distance changes any more.
			bool bRepeat;
			// Branch encodings depend on the distance, and distances depend on the encodings of
			// other branches. Repeat until a full pass changes no distance. Every entry listed in
			// a label's usages must be a BranchInstruction.
			do
			{
				bRepeat = false;
				foreach (IRiscLabel label in labels)
				{
					int[] usages = label.Usages;
					int nCodePos = label.InstructionIndex;
					for (int i = 0; i<usages.Length; i++)
					{
						int iPos = usages[i];
						BranchInstruction branch = entrylist[iPos] as BranchInstruction;
						int distance = m_code.GetDistance(nCodePos, iPos - 1);
						if (branch.Distance != distance)
						{
							branch.Distance = distance;
							bRepeat = true;
						}
					}
				}
			} while (bRepeat);

			// encode all branches
			foreach (IRiscLabel label in labels)
			{
				// Encode only after all distances are stable. An earlier encoding could change
				// size and shift other targets.
				int[] usages = label.Usages;
				int nCodePos = label.InstructionIndex;
				for (int i = 0; i < usages.Length; i++)
				{
					int iPos = usages[i];
					BranchInstruction branch = entrylist[iPos] as BranchInstruction;
					branch.Code(this);
				}
			}
		}
		#endregion

		#region Low level code generator methods
		/// <summary>generates code for conditional jump ('bra' instruction).</summary>
		/// <param name="RegCond">condition register if bJumpIfFalse==TRUE then jump is performed for 'false' condition else for 'true'</param>
		/// <param name="stLabel">destination label</param>
		/// <param name="bJumpIfFalse">if TRUE then jump is to be performed for 'false' condition else for 'true'</param>
		public void CodeJump(IRegister RegCond, string stLabel, bool bJumpIfFalse)
		{
			// Compare against 0, then branch on not-equal for a true jump or equal for a false
			// jump.
			Operator op = Operator.NotEQWithCompare;
			if (bJumpIfFalse)
				op = Operator.EQWithCompare;

			this.Code(0x61, GetImm4Reg(0, RegCond)); // cmp #0, RegCond
			this.AppendInstruction(new BranchInstruction(op, false));
			m_code.UseLabel(stLabel);
		}

		/// <summary>generates code for unconditional jump using  'bra' instruction.</summary>
		/// <param name="stLabel">destination label</param>
		public void CodeJump(string stLabel)
		{
			this.AppendInstruction(new BranchInstruction(Operator.None, false));
			m_code.UseLabel(stLabel);
		}

		/// <summary>generates code for conditional jump using 'bra' instrction by signed comparing two registers.</summary>
		/// <param name="op">comparing operator (must be one of the comparing ones, see Operator)</param>
		/// <param name="tcOperands">operator's type class</param>
		/// <param name="Reg1">first operand register</param>
		/// <param name="Reg2">second operand register</param>
		/// <param name="stLabel">destination label</param>
		/// <returns>TRUE if code was generated successfully, FALSE otherwise.</returns>
		public bool CodeJump(Operator op, TypeClass tcOperands, IRegister Reg1, IRegister Reg2, string stLabel)
		{
			// Returning false tells the caller that no compare-and-branch was generated, so it
			// must take another path.
			if (Adapter.IsLType(tcOperands) || Adapter.IsString(tcOperands))	// LINT/ULINT-compare and string-compare need external function call -> not possible
				return false;
			if (tcOperands == TypeClass.REAL)
			{
				this.Code(0xfc, 0x87, GetRegs(Reg2, Reg1));	// fcmp Reg2, Reg1
			}
			else
				this.Code(0x47, GetRegs(Reg2, Reg1));	// cmp Reg2, Reg1
			// Signedness chooses between signed and unsigned condition codes in the branch.
			AppendInstruction(new BranchInstruction(op, Adapter.IsSigned(tcOperands)));
			m_code.UseLabel(stLabel);
			return true;
		}

		/// <summary>generates code for conditional jump  using 'bra' instruction by signed comparing a register with
		/// an immediate constant given as a long value.</summary>
		/// <param name="op">comparing operator (must be one of the comparing ones, see Operator)</param>
		/// <param name="tcOperands">operator's type class</param>
		/// <param name="Reg">operand register</param>
		/// <param name="l">operand constant</param>
		/// <param name="stLabel">destination label</param>
		/// <returns>TRUE if code was generated successfully, FALSE otherwise.</returns>
		public bool CodeJump(Operator op, TypeClass tcOperands, IRegister Reg, long l, string stLabel)
		{
			if (Adapter.IsLType(tcOperands) || Adapter.IsString(tcOperands))	// LINT/ULINT-compare and string-compare need external function call -> not possible
				return false;
			if (tcOperands == TypeClass.REAL)
			{
				this.Code32(0xfd, 0x72, (byte)(0x10 + Reg.Num), (uint)l);	// fcmp #imm32, Rs
			}
			else
			{
				byte by;
				if (FitsIn(ImmediateType.UIMM4, l))
				{
					this.Code(0x61, GetImm4Reg((byte)l, Reg));	// cmp #uimm4, Rs
				}
				else
				{
					by = (byte)Reg.Num;
					if (FitsIn(ImmediateType.SIMM8, l))
						this.Code(0x75, by, (byte)l);	// cmp #simm8, Rs
					else if (FitsIn(ImmediateType.UIMM8, l))
						this.Code(0x75, (byte)(0x50 + Reg.Num), (byte)l);	// cmp #uimm8, Rs
					else if (FitsIn(ImmediateType.SIMM16, l))
						this.Code16(0x76, by, (ushort)l);	// cmp #simm16, Rs
					else if (FitsIn(ImmediateType.SIMM24, l))
						this.Code24(0x77, by, (uint)l);	// cmp #simm24, Rs
					else
						this.Code32(0x74, by, (uint)l);	// cmp #imm32, Rs
				}
			}
			AppendInstruction(new BranchInstruction(op, Adapter.IsSigned(tcOperands)));
			m_code.UseLabel(stLabel);
			return true;
		}

		/// <summary>defines label.</summary>
		/// <param name="stLabel">label name</param>
		/// <returns>label name</returns>
		public string DefineLabel(string stLabel)
		{
			// A label can be reached from other paths with a different R_GP_FLOAT. The cached
			// floating base is no longer known here.
			m_globaldatainfo.Invalidate();
			return m_code.DefineLabel(stLabel);
		}

		/// <summary>generates code for subroutine call ('jsr' opcode).</summary>
		/// <param name="RegAddress">address register</param>
		/// <param name="bExternal">TRUE if external call, FALSE if internal call</param>
		public void CodeCall(IRegister RegAddress, bool bExternal)
		{
			// - for internal calls:
			// the calling routine has pushed everything necessary onto the stack. Since R_FP must
			// be and is preserved over internal routine calls, the callee subroutine will access all
			// local register based parameters and temporary  variables from the stack via callee's stack frame.

			// - for external calls:
			// the current stack pointer is saved into the parameter marker register R_PRM and
			// the used registers which are not callee saved are pushed before and popped after the call.

			uint minregnumused = uint.MaxValue;
			uint maxregnumused = uint.MaxValue;
			if (bExternal)
			{
				// For external calls, R_SP is passed in R_PRM. Registers in use that are not
				// callee-saved are pushed as one range around the call.
				CodeMove(R_SP, R_PRM);

				ArrayList regs = m_RegMan.GetRegisterList(RegisterType.GPR);
				foreach (IRegister reg in regs)
				{
					if (reg.Usage > 0 && !IsCalleeSavedRegister(reg))
					{
						if (minregnumused == uint.MaxValue)
						{
							minregnumused = reg.Num;
							maxregnumused = reg.Num;
						}
						else if (reg.Num < minregnumused)
						{
							minregnumused = reg.Num;
						}
						else if (reg.Num > maxregnumused)
						{
							maxregnumused = reg.Num;
						}
					}
				}

				if (minregnumused != uint.MaxValue)
				{
					if (minregnumused == maxregnumused)
					{
						this.Code(0x7e, (byte)(0xa0 + minregnumused));
					}
					else
					{
						this.Code(0x6e, GetRegs((byte)minregnumused, (byte)maxregnumused));
					}
				}
			}

			// R_GP_FLOAT is not callee-saved (see the Initialize asserts), so after any call its
			// cached base is invalid.
			m_globaldatainfo.Invalidate();
			this.Code(0x7f, (byte)(0x10 + RegAddress.Num));

			// Pop the same range pushed before the call, so register contents survive the external
			// call.
			if (bExternal && minregnumused != uint.MaxValue)
			{
				if (minregnumused == maxregnumused)
				{
					this.Code(0x7e, (byte)(0xb0 + minregnumused));
				}
				else
				{
					this.Code(0x6f, GetRegs((byte)minregnumused, (byte)maxregnumused));
				}
			}
		}

		/// <summary>generates move instruction (load, store or register to register).</summary>
		/// <param name="RegSource">source register</param>
		/// <param name="RegDest">destination register</param>
		public void CodeMove(IRegister RegSource, IRegister RegDest)
		{
			// Moving a register onto itself emits nothing.
			if (RegSource == RegDest)
				return;

			this.Code(0xef, GetRegs(RegSource, RegDest));
			// For a 64-bit register pair, the partner is moved too. The destination must also be a
			// pair.
			if (RegSource.PartnerReg != null)
			{
				Assert(RegDest.PartnerReg != null, "Incompatible register type");
				CodeMove(RegSource.PartnerReg, RegDest.PartnerReg);
			}
		}

		/// <summary>generates code incrementing a value stored in a given register.</summary>
		/// <param name="Reg">value register</param>
		/// <param name="byCount">amount to increment by</param>
		public void CodeIncrement(IRegister Reg, byte byCount)
		{
			CodeOperatorConst(Operator.Add, TypeClass.DWORD, Reg, byCount, ref Reg, false);
		}

		/// <summary>generates code for copying a string. The destination register must point to a data buffer of at least size uiSize.</summary>
		/// <param name="RegSrc">source address register</param>
		/// <param name="RegDest">destination address register</param>
		/// <param name="uiSize">number of bytes to copy, potentially including the trailing spare bytes</param>
		/// <param name="tc">determines type of string to copy</param>
		public void CodeStringCopy(IRegister RegSrc, IRegister RegDest, uint uiSize, TypeClass tc)
		{
			// uiSize includes the terminator. Only the characters are copied, and a zero of
			// character width is stored afterwards. Example: a STRING buffer of 81 bytes copies 80
			// bytes and stores 1 zero byte; a WSTRING of 162 bytes copies 160 and stores one zero
			// WORD.
			TypeClass tcChar = TypeClass.VOID;
			if (tc == TypeClass.STRING)
			{
				uiSize--;	// the trailing '\0' is written separately
				tcChar = TypeClass.BYTE;
			}
			else if (tc == TypeClass.WSTRING)
			{
				uiSize-=2;	// the trailing '\0' is written separately
				tcChar = TypeClass.WORD;
			}
			else
			{
				Assert(false, "String expected");
			}

			// copy the string
			CodeMemcopy(RegSrc, RegDest, uiSize);

			// terminate string
			m_globaldatainfo.Invalidate();
			CodeLoadConstant(0, TypeClass.DWORD, R_GP_FLOAT);	// zero terminates the string
			// This store relies on R_PRM pointing just past the copied bytes after smovf.
			// R_GP_FLOAT is used as a scratch source for the zero, which is why the cache was
			// invalidated.
			CodeStore(tcChar, R_PRM, null, 0, R_GP_FLOAT, -1);
		}

		/// <summary>generates code segment for copying a memory block.</summary>
		/// <param name="RegSrc">register pointing to source area</param>
		/// <param name="RegDest">register pointing to destination area</param>
		/// <param name="count">number of bytes to be copied</param>
		public void CodeMemcopy(IRegister RegSrc, IRegister RegDest, uint count)
		{
			// smovf takes its operands in fixed registers: R_GP_FLOAT as source, R_PRM as
			// destination and R_3 as count. The first two are overwritten, so the floating base is
			// lost.
			m_globaldatainfo.Invalidate();

			CodeMove(RegSrc, R_GP_FLOAT);
			CodeMove(RegDest, R_PRM);

			// R_3 is an allocatable register. It is saved only when currently in use and restored
			// right after the copy.
			bool pushed = CodePushIfUsed(R_3);
			CodeLoadConstant(count, TypeClass.DWORD, R_3);
			this.Code(0x7f, 0x8f);		// smovf
			if (pushed) CodePop(R_3);
		}

		/// <summary>returns true if access needs register operations.</summary>
		/// <param name="tc">type of variable to be read or written</param>
		/// <param name="access">read / write mode.</param>
		public bool HasDirectAccess(TypeClass tc, PELTELOR.ElreVia.Core.LanguageModel.Access access)
		{
			return true;
		}

		/// <summary>generates code for a bit access on a register.</summary>
		/// <param name="RegSrc">source register</param>
		/// <param name="RegDest">destination register</param>
		/// <param name="access">read / write mode</param>
		/// <param name="nBitNr">bit number to access</param>
		public void CodeRegisterBitAccess(IRegister RegSrc, IRegister RegDest, PELTELOR.ElreVia.Core.LanguageModel.Access access, int nBitNr)
		{
			Assert(false, "Direct memory access possible for bit access");
		}

		/// <summary>generates code for memory bit access, i.e. for bit-field variables.</summary>
		/// <param name="RegSrc">source register</param>
		/// <param name="RegDest">destination register</param>
		/// <param name="access">read / write mode</param>
		/// <param name="nBitNr">bit number to access</param>
		public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, PELTELOR.ElreVia.Core.LanguageModel.Access access, int nBitNr)
		{
			Assert(false, "Use of obsolete function CodeMemoryBitAccess");
		}

		/// <summary>
		/// Maps a bit number of a little-endian value onto the same bit in big-endian storage. The
		/// byte index is mirrored within the value and the bit inside the byte is kept.
		/// </summary>
		private int GetMotorolaBitNr(int nTypeSize, int nBitNr)
		{
			int delta;
			int nMotorolaBitNr = nTypeSize;
			switch(nMotorolaBitNr)
			{
				// WORD: the two bytes swap. Example: bit 3 becomes 11 and bit 10 becomes 2.
				case 2:
					nMotorolaBitNr = 8;
					if (nBitNr >= 8)
						nMotorolaBitNr = -8;
					nBitNr += nMotorolaBitNr;
					break;
				// DWORD: byte k moves to byte 3 - k. Example: bit 0 becomes 24, bit 9 becomes 17,
				// bit 17 becomes 9 and bit 25 becomes 1.
				case 4:
					delta = 0;
					if (nBitNr >= 24)
						delta = -24;
					else if (nBitNr >= 16)
						delta = -8;
					else if (nBitNr >= 8)
						delta = 8;
					else
						delta = 24;
					nBitNr += delta;
					break;
				// 64-bit values are handled as two DWORD halves in swapped positions. Example: bit
				// 0 becomes 32 + 24 = 56, and bit 40 becomes 16.
				case 8:
					if (nBitNr >= 32)
					{
						return GetMotorolaBitNr(4, nBitNr - 32);
					}
					else
					{
						return 32 + GetMotorolaBitNr(4, nBitNr);
					}
				case 0:
				case 1:
					break;

				default:
					Assert(false, "Invalid type size");
					break;
			}
			return nBitNr;
		}

		/// <summary>generates code for memory bit access, i.e. for bit-field variables.</summary>
		/// <param name="RegSrc">source register</param>
		/// <param name="RegDest">destination register</param>
		/// <param name="access">read / write mode</param>
		/// <param name="nBitNr">bit number to access</param>
		/// <param name="tc">type of base variable</param>
		public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, PELTELOR.ElreVia.Core.LanguageModel.Access access, int nBitNr, TypeClass tc)
		{
			int nTypeSize = m_adapter.GetTypeSize(tc);
			Assert(nBitNr < 64 && nBitNr >= 0, "Bit number > 64");
			if (MotorolaByteOrder)
			{
				// big endian: the bytes of the base variable are stored in reverse order
				nBitNr = GetMotorolaBitNr(nTypeSize, nBitNr);
			}
			// The byte index goes into the 8-bit displacement and the bit within that byte goes
			// into the instruction. Example: bit 13 means byte 1, bit 5.
			int nBytes = nBitNr / 8;
			uint uiBitNr = (uint)nBitNr % 8;

			byte by;
			
			switch (access)
			{
				case Access.Read:
					{
						// Byte 0 uses the shorter form without a displacement.
						if (nBytes == 0)
						{
							this.Code(0xf4, (byte)((RegSrc.Num << 4) + uiBitNr));		// btst #uiBitNr, [RegSrc]
						}
						else
						{
							this.Code(0xf5, (byte)((RegSrc.Num << 4) + uiBitNr), (byte)nBytes);		// btst #uiBitNr, dsp8[RegSrc]
						}

						by = 0x02;
						SetReg(ref by, RegDest, 4);
						this.Code(0xfc, (byte)0xdb, by);		// store condition in RegDest
						break;
					}
				case Access.Write:
				case Access.Set:
				case Access.Reset:
				{
					string stLabel = Adapter.MakeUniqueLabel("__SetResetLabel__");
					// RegSrc holds the value to write. The jump is taken when it is zero, so Set
					// and Reset change memory only for a nonzero source.
					CodeJump(RegSrc, stLabel, true);

					switch (access)
					{
						case Access.Set:
						{
							if (nBytes == 0)
							{
								this.Code(0xf0, (byte)((RegDest.Num << 4) + uiBitNr));	// bset #uiBitNr, [RegDest]
							}
							else
							{
								this.Code(0xf1, (byte)((RegDest.Num << 4) + uiBitNr), (byte)nBytes);	// bset #uiBitNr, dsp8[RegDest]
							}
							DefineLabel(stLabel);
							break;
						}
						case Access.Reset:
						{
							by = (byte)uiBitNr;
							// Bit 3 of the operand byte turns the bset encoding into bclr. The bit
							// number itself uses only bits 0 to 2.
							SetBit(ref by, 3, true);

							if (nBytes == 0)
							{
								this.Code(0xf0, (byte)((RegDest.Num << 4) + by));	// bclr #uiBitNr, [RegDest]
							}
							else
							{
								this.Code(0xf1, (byte)((RegDest.Num << 4) + by), (byte)nBytes);		// bclr #uiBitNr, dsp8[RegDest]
							}
							DefineLabel(stLabel);
							break;
						}
						case Access.Write:
						{
							if (nBytes == 0)
							{
								this.Code(0xf0, (byte)((RegDest.Num << 4) + uiBitNr));	// bset #uiBitNr, [RegDest]
							}
							else
							{
								this.Code(0xf1, (byte)((RegDest.Num << 4) + uiBitNr), (byte)nBytes);	// bset #uiBitNr, dsp8[RegDest]
							}

							// Write needs both paths: set for a nonzero source, clear for zero.
							// The set path must jump over the clear path.
							string stLabel2 = Adapter.MakeUniqueLabel("__SRBackendLabel2__");
							CodeJump(stLabel2);												// skip alternate code

							DefineLabel(stLabel);
							by = (byte)uiBitNr;
							SetBit(ref by, 3, true);
							if (nBytes == 0)
							{
								this.Code(0xf0, (byte)((RegDest.Num << 4) + by));		// bclr #uiBitNr, [RegDest]
							}
							else
							{
								this.Code(0xf1, (byte)((RegDest.Num << 4) + by), (byte)nBytes);	// bclr #uiBitNr, dsp8[RegDest]
							}

							DefineLabel(stLabel2);
							break;
						}
					}
					break;
				}
			}
		}
		#endregion

		#region Stack and register operations
		/// <summary>Push or pop stack size.</summary>
		/// <param name="nSize">Positive value (pop) allocate stack, negative value (push) free stack.</param>
		public void CodeAllocateStack(int nSize)
		{
			if (nSize == 0)
				return;
			// The subtract goes through CodeOperatorConst. Example: 8 uses the short uimm4 form,
			// while 256 becomes an add of -256.
			bool bRes = CodeOperatorConst(Operator.Sub, TypeClass.DINT, R_SP, nSize, ref R_SP, false);
			// Stack adjustments must be positive multiples of 4 to keep R_SP word aligned.
			Assert((bRes && nSize > 0 && nSize % 4 == 0), "Invalid stack size");
		}

		/// <summary>Push or pop stack size.</summary>
		/// <param name="nSize">Positive value (pop) allocate stack, negative value (push) free stack.</param>
		public void CodeFreeStack(int nSize)
		{
			if (nSize == 0)
				return;
			bool bRes = CodeOperatorConst(Operator.Add, TypeClass.DINT, R_SP, nSize, ref R_SP, false);
			Assert((bRes && nSize > 0 && nSize % 4 == 0), "Invalid stack size");
		}
		#endregion

		#region Operator implementation
		/// <summary>Generate code for loading a constant.</summary>
		/// <param name="l">Immediate value to load.</param>
		/// <param name="tc">Type class of destination.</param>
		/// <param name="RegDest">Destination register.</param>
		public void CodeLoadConstant(long l, TypeClass tc, IRegister RegDest)
		{
			Assert(Adapter.IsScalar(tc), "Unknown constant type");
			// The low 32 bits go into RegDest, and for 64-bit types the high 32 bits go into its
			// partner. Example: 0x100000002 loads 2 and 1.
			ulong ul = (ulong)l;
			CodeLoadConstant((int)ul, RegDest, false, -1);
			if (Adapter.IsLType(tc))
				CodeLoadConstant((int)(ul >> 32), RegDest.PartnerReg, false, -1);
		}

		/// <summary>
		/// Chooses the shortest encoding. 0..15 uses uimm4 and 16..255 uses uimm8. Other values use
		/// simm8, simm16 or simm24 when they fit (for example -5, 300 and 100000), and imm32
		/// otherwise.
		/// </summary>
		private void CodeLoadConstant(int n, IRegister RegDest, bool bRelocate, int iArea)
		{
			if (!bRelocate && FitsIn(ImmediateType.UIMM4, n))	// relocated constants always need the full 32 bits
			{
				this.Code(0x66, GetImm4Reg((byte)n, RegDest));
			}
			else if (!bRelocate && FitsIn(ImmediateType.UIMM8, n))
			{
				this.Code(0x75, (byte)(0x40 + RegDest.Num), (byte)n);
			}
			else
			{
				// Relocated values always get the full 32-bit immediate and carry their area, so
				// the loader can patch the complete address.
				byte by = 0x02;	// mov.l #imm, Rd
				SetReg(ref by, RegDest, 4);
				if (!bRelocate && FitsIn(ImmediateType.SIMM8, n))
				{
					SetLi(ref by, LI.SIMM8, 2);
					this.Code(0xfb, by, (byte)n);
				}
				else if (!bRelocate && FitsIn(ImmediateType.SIMM16, n))
				{
					SetLi(ref by, LI.SIMM16, 2);
					this.Code16(0xfb, by, (ushort)n);
				}
				else if (!bRelocate && FitsIn(ImmediateType.SIMM24, n))
				{
					SetLi(ref by, LI.SIMM24, 2);
					this.Code24(0xfb, by, (uint)n);
				}
				else
				{
					SetLi(ref by, LI.IMM32, 2);
					Instruction op = this.Code32(0xfb, by, (uint)n);
					if (bRelocate)
					{
						Assert(iArea >= 0, "Invalid area");
						op.Area = iArea;
					}
				}
			}
		}

		/// <summary>generates string constant</summary>
		/// <param name="st">string constant to load, null if bytes has to be loaded</param>
		/// <param name="bytes">bytes of the constant to load, unicode solution for wstring-constants</param>
		/// <param name="tc">TypeClass of string</param>
		/// <param name="RegDest"></param>
		public void CodeLoadStringByteArray(string st, byte[] bytes, TypeClass tc, IRegister RegDest)
		{
			StringConstantEntry entConst = new StringConstantEntry(st, bytes);

			if (MotorolaByteOrder)
			{
				if (m_StringConstantTable == null)
				{
					m_StringConstantTable = new StringConstantTable();
				}
				// sx is the constant's byte offset within the table. The address is
				// R_CONSTANTTABLE + sx, and offset 0 needs only a move.
				int sx = m_StringConstantTable.AddConstant(entConst);

				// the constant is addressed relative to the constant table register
				if (sx == 0)
				{
					CodeMove(R_CONSTANTTABLE, RegDest);
				}
				else
				{
					CodeOperatorConst(Operator.Add, TypeClass.DINT, R_CONSTANTTABLE, sx, ref RegDest, false);
				}
			}
			else
			{
				// The branch displacement is CodeSize + 3, where 3 is the length of the branch
				// itself. It must fit a signed 16-bit field, so the largest constant is 32764
				// bytes (32764 + 3 = 32767). Example: a 10-byte constant gives displacement 13.
				Assert(entConst.CodeSize < 32764, "String constant too long");
				// bsr.w behind the constant: the pushed return address is the address of the constant
				Code16(0x39, (ushort)(entConst.CodeSize + 3));

				// The branch pushes 4 bytes and CodePop below removes them. The tracked stack
				// depth must include them.
				RecordCodegenStack(4);

				m_code.AppendEntry(entConst);

				// The pushed return address is the constant's address. Popping it delivers the
				// pointer and keeps the stack balanced.
				CodePop(RegDest);
			}
		}

		/// <summary>Alignment of string constants.</summary>
		public int StringConstantAlignment
		{
			get
			{
				// for Motorola byte order the string constants are placed in a table behind the POU,
				// which is swapped in blocks of 4 bytes (see GenerateCode);
				// otherwise the string constant is placed directly in the code

				if (MotorolaByteOrder)
					return 4;

				return 2;
			}
		}

		/// <summary>generates code for loading a constant of a given type class.</summary>
		/// <param name="st">constant string, null if bytes is used, must be exactly (!!) the double-byte coded string if <paramref name="tc"/> is wstring (bytes is null then)</param>
		/// <param name="tc">type class of the constant</param>
		/// <param name="RegDest">register where to store the constant value</param>
		public void CodeLoadConstant(string st, TypeClass tc, IRegister RegDest)
		{
			// unused method, implemented in CodeLoadStringByteArray
		}

		/// <summary>generates code for calling an external function. The result will be placed in a register; if necessary, the register is allocated.</summary>
		/// <param name="call">call expression</param>
		/// <param name="signToCall">signature of POU to call</param>
		/// <param name="expCallTarget">expression that determines the callee</param>
		/// <returns>Returns the register holding the return value.</returns>
		public IRegister GenerateExternalFunctionCall(ICallExpression call, ISignature signToCall, IExpression expCallTarget)
		{
			Assert(false, "Not implemented");
			return null;
		}

		/// <summary>generates code for extending a value in a register.</summary>
		/// <param name="tc">type of value</param>
		/// <param name="Reg">register to be extended</param>
		public void CodeExtendRegister(TypeClass tc, IRegister Reg)
		{
			if (Adapter.IsSigned(tc))
				CodeSignExtend(Reg, Reg, tc);
			else
				CodeZeroExtend(Reg, Reg, tc);
		}

		/// <summary>generates code for loading a given type.</summary>
		/// <param name="tc">type class to load</param>
		/// <param name="RegBase">register containing the base address</param>
		/// <param name="RegIndex">optional index register or null</param>
		/// <param name="nOffset">immediate constant used as offset added to base</param>
		/// <param name="RegDest">register containing the destination address</param>
		/// <param name="nScale">optional scale factor of index</param>
		public void CodeLoad(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale)
		{
			uint uiSize = (uint)Adapter.GetTypeSize(tc);
			Assert(uiSize <= 8, "Invalid type size");
			bool bSigned = Adapter.IsSigned(tc);
			int nScaledOffset = ScaleOffset(nOffset, tc);

			// compute effective address for indexed mode
			bool bR_3Used = false;
			if (RegIndex != null)
			{
				bR_3Used = true;
				IRegister RegTemp = AllocateTemporaryRegister(RegBase, RegIndex, RegDest);
				// Indexed addressing is folded into a temporary base first: index << log2(nScale),
				// plus base. RegIndex is shifted in place, so its previous value is lost. Scales
				// other than 1, 2, 4 and 8 raise an internal error.
				if (nScale > 1)
				{
					int ishift = 0;
					switch (nScale)
					{
						case 2:
							ishift = 1;
							break;
						case 4:
							ishift = 2;
							break;
						case 8:
							ishift = 3;
							break;
						default:
							Assert(false, "Unknown scale");
							break;
					}
					if (!CodeOperatorConst(Operator.ShiftL, TypeClass.DWORD, RegIndex, ishift, ref RegIndex, false))
						Assert(false, "Invalid operation");
					CodeOperator(Operator.Add, TypeClass.DINT, RegBase, RegIndex, ref RegTemp);
				}
				else
				{
					CodeOperator(Operator.Add, TypeClass.DINT, RegBase, RegIndex, ref RegTemp);
				}
				// From here on, the access goes through the temporary as a plain base, and that
				// temporary is released at the end.
				RegIndex = null;
				RegBase = RegTemp;
			}

			if (uiSize == 8)
			{
				// LINT or ULINT
				if (MotorolaByteOrder)
				{
					// 64-bit values become two DWORD accesses. In big-endian order the high word
					// (partner) sits at the lower address. Example: offset 16 loads the high word
					// from 16 and the low word from 20.
					CodeLoad(TypeClass.DWORD, RegBase, null, nOffset, RegDest.PartnerReg, -1);
					CodeLoad(TypeClass.DWORD, RegBase, null, nOffset+4, RegDest, -1);
				}
				else
				{
					CodeLoad(TypeClass.DWORD, RegBase, null, nOffset, RegDest, -1);
					CodeLoad(TypeClass.DWORD, RegBase, null, nOffset+4, RegDest.PartnerReg, -1);
				}
			}
			else
			{
				bool bFitsInD16 = nOffset >= 0;
				// since V3.5.3.50 only offsets that fit into a 16 bit displacement are coded directly
				if (bVersionGreaterEqualV35350)
					bFitsInD16 = (nOffset >= 0) && FitsIn(Displacement.Disp16, nScaledOffset);
				
				if (bFitsInD16)
				{
					byte by1 = 0, by2 = 0;
					// The 2-byte form needs a positive scaled offset of 0..31 and both registers
					// in R0..R7, because its register fields have 3 bits. Example: a DWORD at
					// offset 40 scales to 10 and qualifies.
					if (nOffset > 0 && FitsIn(Displacement.Disp5, nScaledOffset)		// only save 1 byte with disp5
						&& RegBase.Num <= 7 && RegDest.Num <= 7)
					{
						if (bSigned || uiSize == 4)	// same code for all signed and 4byte unsigned
						{
							by1 = 0x88;
							SetSize(ref by1, tc, 4);	// only for: disp5[RegBase],RegDest
						}
						else
						{
							by1 = 0xb0;
							if (uiSize == 2)
								by1 = 0xb8;
						}
						SetBits(ref by1, 0, 3, (byte)BitHelper.GetBits((uint)nScaledOffset, 2, 3));
						by2 = GetRegs(RegBase, RegDest);
						SetBit(ref by2, 7, BitHelper.GetBit((uint)nScaledOffset, 1) == 1);
						SetBit(ref by2, 3, BitHelper.GetBit((uint)nScaledOffset, 0) == 1);
						this.Code(by1, by2);
					}
					else
					{
						Displacement displ = Displacement.Disp0;
						// Offset 0 needs no displacement. Scaled offsets of 0..255 take one byte
						// and up to 65535 take two. Example: a DWORD at offset 1020 scales to 255
						// and still uses one byte.
						if (nScaledOffset == 0)
							displ = Displacement.Disp0;
						else if (FitsIn(Displacement.Disp8, nScaledOffset))
							displ = Displacement.Disp8;
						else if (FitsIn(Displacement.Disp16, nScaledOffset))
							displ = Displacement.Disp16;
						else if (bVersionGreaterEqualV35350)
							Assert(false, "Unsupported offset");

						if (bSigned || uiSize == 4)	// same code for all signed and 4byte unsigned
						{
							by1 = 0xcc;
							SetSize(ref by1, tc, 4);
						}
						else
						{
							by1 = 0x58;
							if (uiSize == 2)
								by1 = 0x5c;
						}
						SetId(ref by1, displ, 0);
						by2 = GetRegs(RegBase, RegDest);
						if ((byte)displ == 0)
							this.Code(by1, by2);
						else if (displ == Displacement.Disp8)
							this.Code(by1, by2, (byte)nScaledOffset);
						else if (displ == Displacement.Disp16)
							this.Code16(by1, by2, (ushort)nScaledOffset);
					}
				}
				else
				{
					// Offsets that cannot be encoded are added into a temporary register first,
					// and the access then uses displacement 0.
					IRegister RegTemp = AllocateTemporaryRegister(RegBase, RegIndex, RegDest);
					CodeLoadConstant(nOffset, TypeClass.DINT, RegTemp);
					CodeOperator(Operator.Add, TypeClass.DINT, RegBase, RegTemp, ref RegTemp);

					CodeLoad(tc, RegTemp, null, 0, RegDest, -1);
					FreeTemporaryRegister(RegTemp);
				}
			}

			// Releases the temporary created for indexed addressing. If it had to be spilled, this
			// also pops its earlier content.
			if (bR_3Used)
			{
				FreeTemporaryRegister(RegBase);
			}
		}

		/// <summary>generates code for storing a given type.</summary>
		/// <param name="tc">type class to store</param>
		/// <param name="RegBase">register containing the base address</param>
		/// <param name="RegIndex">optional index register or null</param>
		/// <param name="nOffset">immediate constant used as offset added to base</param>
		/// <param name="RegSrc">register containing the source value</param>
		/// <param name="nScale">optional scale factor of index</param>
		public void CodeStore(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegSrc, int nScale)
		{
			uint uiSize = (uint)Adapter.GetTypeSize(tc);
			Assert(uiSize <= 8, "Invalid type size");
			int nScaledOffset = ScaleOffset(nOffset, tc);

			// compute effective address for indexed mode
			bool bR_3Used = false;
			if (RegIndex != null)
			{
				bR_3Used = true;
				IRegister RegTemp = AllocateTemporaryRegister(RegBase, RegIndex, RegSrc);
				if (nScale > 1)
				{
					int ishift = 0;
					switch (nScale)
					{
						case 2:
							ishift = 1;
							break;
						case 4:
							ishift = 2;
							break;
						case 8:
							ishift = 3;
							break;
						default:
							Assert(false, "Unknown scale");
							break;
					}
					if (!CodeOperatorConst(Operator.ShiftL, TypeClass.DWORD, RegIndex, ishift, ref RegIndex, false))
						Assert(false, "Invalid operation");
					CodeOperator(Operator.Add, TypeClass.DINT, RegBase, RegIndex, ref RegTemp);
				}
				else
				{
					CodeOperator(Operator.Add, TypeClass.DINT, RegBase, RegIndex, ref RegTemp);
				}
				RegIndex = null;
				RegBase = RegTemp;
			}

			if (uiSize == 8)
			{
				// LINT or ULINT
				if (MotorolaByteOrder)
				{
					// Same word order as CodeLoad: in big-endian order the high word is at the
					// lower address.
					CodeStore(TypeClass.DWORD, RegBase, null, nOffset, RegSrc.PartnerReg, -1);
					CodeStore(TypeClass.DWORD, RegBase, null, nOffset+4, RegSrc, -1);
				}
				else
				{
					CodeStore(TypeClass.DWORD, RegBase, null, nOffset, RegSrc, -1);
					CodeStore(TypeClass.DWORD, RegBase, null, nOffset+4, RegSrc.PartnerReg, -1);
				}
			}
			else
			{
				bool bFitsInD16 = nOffset >= 0;
				// since V3.5.3.50 only offsets that fit into a 16 bit displacement are coded directly
				if (bVersionGreaterEqualV35350)
					bFitsInD16 = (nOffset >= 0) && FitsIn(Displacement.Disp16, nScaledOffset);
				if (bFitsInD16)
				{
					byte by1 = 0, by2 = 0;
					// The short store form also requires registers R0..R7 and a scaled offset of
					// 1..31.
					if (nOffset > 0 && FitsIn(Displacement.Disp5, nScaledOffset)		// only save 1 byte with disp5
						&& RegBase.Num <= 7 && RegSrc.Num <= 7)
					{
						by1 = 0x80;
						SetSize(ref by1, tc, 4);	// only for RegSrc, disp5[RegBase]
						SetBits(ref by1, 0, 3, (byte)BitHelper.GetBits((uint)nScaledOffset, 2, 3));
						by2 = GetRegs(RegBase, RegSrc);
						SetBit(ref by2, 7, BitHelper.GetBit((uint)nScaledOffset, 1)==1);
						SetBit(ref by2, 3, BitHelper.GetBit((uint)nScaledOffset, 0)==1);
						this.Code(by1, by2);
					}
					else
					{
						Displacement displ = Displacement.Disp0;
						if (nScaledOffset == 0)
							displ = Displacement.Disp0;
						else if (FitsIn(Displacement.Disp8, nScaledOffset))
							displ = Displacement.Disp8;
						else if (FitsIn(Displacement.Disp16, nScaledOffset))
							displ = Displacement.Disp16;
						else if (bVersionGreaterEqualV35350)
							Assert(false, "Unsupported offset");
						by1 = 0xc3;
						SetSize(ref by1, tc, 4);
						SetId(ref by1, displ, 2);
						by2 = GetRegs(RegBase, RegSrc);
						if ((byte)displ == 0)
							this.Code(by1, by2);
						else if (displ == Displacement.Disp8)
							this.Code(by1, by2, (byte)nScaledOffset);
						else if (displ == Displacement.Disp16)
							this.Code16(by1, by2, (ushort)nScaledOffset);
					}
				}
				else
				{
					// Encodes an out-of-range offset by computing base + nOffset in a temporary.
					IRegister RegTemp = AllocateTemporaryRegister(RegBase, RegIndex, RegSrc);
					CodeLoadConstant(nOffset, TypeClass.DINT, RegTemp);
					CodeOperator(Operator.Add, TypeClass.DINT, RegBase, RegTemp, ref RegTemp);

					CodeStore(tc, RegTemp, null, 0, RegSrc, -1);
					FreeTemporaryRegister(RegTemp);
				}
			}
			if (bR_3Used)
			{
				FreeTemporaryRegister(RegBase);
			}
		}

		/// <summary>generates code for loading an address: Reg_dest := [sp-nOffset].</summary>
		/// <param name="RegBase">base register</param>
		/// <param name="RegIndex">index register</param>
		/// <param name="nOffset">constant displacement for the value to be accessed</param>
		/// <param name="RegDest">destination register</param>
		/// <param name="nScale">scale factor</param>
		public void CodeLoadAddress(IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale)
		{
			// compute effective address
			if (nScale > 1)
			{
				Assert(!(RegIndex == null), "No index register");
				int ishift = 0;
				switch (nScale)
				{
					case 2:
						ishift = 1;
						break;
					case 4:
						ishift = 2;
						break;
					case 8:
						ishift = 3;
						break;
					default:
						Assert(false, "Unknown scale");
						break;
				}
				// RegIndex is scaled in place and keeps the shifted value afterwards.
				if (!CodeOperatorConst(Operator.ShiftL, TypeClass.DWORD, RegIndex, ishift, ref RegIndex, false))
					Assert(false, "Invalid operation");
			}

			// RegDest is written before the index is added. RegDest must therefore not be the same
			// register as RegIndex.
			if (nOffset != 0)
				CodeOperatorConst(Operator.Add, TypeClass.DINT, RegBase, nOffset, ref RegDest, false);
			else
				CodeMove(RegBase, RegDest);
			if (RegIndex != null)
				CodeOperator(Operator.Add, TypeClass.DINT, RegIndex, RegDest, ref RegDest);
		}

		/// <summary>generates code for an operator.</summary>
		/// <param name="op">operator (see Operator for valid operators)</param>
		/// <param name="tc">type class of operand(s)</param>
		/// <param name="Reg1">first operand register</param>
		/// <param name="Reg2">second operand register</param>
		/// <param name="RegDest">destination register</param>
		public void CodeOperator(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest)
		{
			// REAL and LREAL are routed before the integer checks. 64-bit integers use the
			// register-pair path.
			if (tc == TypeClass.REAL || tc == TypeClass.LREAL)
			{
				CodeOperatorReal(op, tc, Reg1, Reg2, ref RegDest);
				return;
			}
			Assert(!Adapter.IsReal(tc), "Invalid type for operator");
			if (Adapter.IsLInteger(tc))
			{
				CodeOperatorLInteger(op, tc, Reg1, Reg2, ref RegDest);
				return;
			}
			Assert(!Adapter.IsLType(tc), "Invalid type for operator");

			IRegister R_temp;
			switch (op)
			{
				case Operator.Add:
				case Operator.AddWithCheck:
					{
						// The two-operand form works only when the destination is one of the
						// sources. Otherwise the three-operand form is used.
						if (RegDest == Reg1)
						{
							this.Code(0x4b, GetRegs(Reg2, RegDest));
							return;
						}
						if (RegDest == Reg2)
						{
							this.Code(0x4b, GetRegs(Reg1, RegDest));
							return;
						}

						this.Code(0xff, (byte)(0x20 + RegDest.Num), GetRegs(Reg1, Reg2));
						break;
					}
				case Operator.Mul:
				case Operator.MulWithCheck:
					{
						if (RegDest == Reg1)
						{
							this.Code(0x4f, GetRegs(Reg2, RegDest));
							return;
						}
						if (RegDest == Reg2)
						{
							this.Code(0x4f, GetRegs(Reg1, RegDest));
							return;
						}

						this.Code(0xff, (byte)(0x30 + RegDest.Num), GetRegs(Reg1, Reg2));
						break;
					}
				case Operator.Sub:
				case Operator.SubWithCheck:
					{
						// Subtraction is not commutative, so only RegDest == Reg1 can use the
						// two-operand form.
						if (RegDest == Reg1)
						{
							this.Code(0x43, GetRegs(Reg2, RegDest));
							return;
						}

						this.Code(0xff, (byte)RegDest.Num, GetRegs(Reg1, Reg2));
						break;
					}
				case Operator.Div:
				case Operator.DivWithCheck:
					{
						if (RegDest == Reg1)
						{
							if (Adapter.IsSigned(tc))
								this.Code(0xfc, 0x23, GetRegs(Reg2, RegDest));	// div
							else
								this.Code(0xfc, 0x27, GetRegs(Reg2, RegDest));	// divu
							return;
						}

						// Division has only the two-operand form, so Reg1 is copied into a
						// temporary that serves as both source and destination.
						R_temp = AllocateTemporaryRegister(Reg1, Reg2, RegDest);
						CodeMove(Reg1, R_temp);
						CodeOperator(op, tc, R_temp, Reg2, ref R_temp);
						CodeMove(R_temp, RegDest);
						FreeTemporaryRegister(R_temp);
						break;
					}
				case Operator.BAnd:
				case Operator.And:
					{
						if (RegDest == Reg1)
						{
							this.Code(0x53, GetRegs(Reg2, RegDest));
							return;
						}
						if (RegDest == Reg2)
						{
							this.Code(0x53, GetRegs(Reg1, RegDest));
							return;
						}

						this.Code(0xff, (byte)(0x40 + RegDest.Num), GetRegs(Reg1, Reg2));
						break;
					}
				case Operator.BOr:
				case Operator.Or:
					{
						if (RegDest == Reg1)
						{
							this.Code(0x57, GetRegs(Reg2, RegDest));
							return;
						}
						if (RegDest == Reg2)
						{
							this.Code(0x57, GetRegs(Reg1, RegDest));
							return;
						}

						this.Code(0xff, (byte)(0x50 + RegDest.Num), GetRegs(Reg1, Reg2));
						break;
					}
				case Operator.BXor:
				case Operator.Xor:
					{
						if (RegDest == Reg1)
						{
							this.Code(0xfc, 0x37, GetRegs(Reg2, RegDest));
							return;
						}
						if (RegDest == Reg2)
						{
							this.Code(0xfc, 0x37, GetRegs(Reg1, RegDest));
							return;
						}

						R_temp = AllocateTemporaryRegister(Reg1, Reg2, RegDest);
						CodeMove(Reg1, R_temp);
						CodeOperator(op, tc, R_temp, Reg2, ref R_temp);
						CodeMove(R_temp, RegDest);
						FreeTemporaryRegister(R_temp);
						break;
					}
				case Operator.Min:
					{
						if (Adapter.IsSigned(tc))
						{
							if (RegDest == Reg1)
							{
								this.Code(0xfc, 0x17, GetRegs(Reg2, RegDest));
								return;
							}
							if (RegDest == Reg2)
							{
								this.Code(0xfc, 0x17, GetRegs(Reg1, RegDest));
								return;
							}

							R_temp = AllocateTemporaryRegister(Reg1, Reg2, RegDest);
							CodeMove(Reg1, R_temp);
							CodeOperator(op, tc, R_temp, Reg2, ref R_temp);
							CodeMove(R_temp, RegDest);
							FreeTemporaryRegister(R_temp);
							return;
						}
						// Unsigned MIN and MAX are left to FrontEnd.CodeMinMax, which requires the
						// result in Reg1.
						Assert(RegDest == Reg1, "Wrong destination register");
						FrontEnd.CodeMinMax(op, tc, Reg1, Reg2);
						break;
					}
				case Operator.Max:
					{
						if (Adapter.IsSigned(tc))
						{
							if (RegDest == Reg1)
							{
								this.Code(0xfc, 0x13, GetRegs(Reg2, RegDest));
								return;
							}
							if (RegDest == Reg2)
							{
								this.Code(0xfc, 0x13, GetRegs(Reg1, RegDest));
								return;
							}

							R_temp = AllocateTemporaryRegister(Reg1, Reg2, RegDest);
							CodeMove(Reg1, R_temp);
							CodeOperator(op, tc, R_temp, Reg2, ref R_temp);
							CodeMove(R_temp, RegDest);
							FreeTemporaryRegister(R_temp);
							return;
						}
						Assert(RegDest == Reg1, "Wrong destination register");
						FrontEnd.CodeMinMax(op, tc, Reg1, Reg2);
						break;
					}
				case Operator.Abs:
					{
						if (RegDest == Reg1)
							this.Code(0x7e, (byte)(0x20 + RegDest.Num));
						else
							this.Code(0xfc, 0x0f, GetRegs(Reg1, RegDest));
						break;
					}
				case Operator.ShiftL:
					{
						if (RegDest == Reg1)
						{
							this.Code(0xfd, 0x62, GetRegs(Reg2, RegDest));	// shll Reg2, RegDest
						}
						else
						{
							R_temp = AllocateTemporaryRegister(Reg1, Reg2, RegDest);
							CodeMove(Reg1, R_temp);
							CodeOperator(op, tc, R_temp, Reg2, ref R_temp);
							CodeMove(R_temp, RegDest);
							FreeTemporaryRegister(R_temp);
						}
						// Shifting a narrow signed value can set bits above its width.
						// Re-extending restores a valid value. Example: SINT 0x40 << 1 = 0x80
						// becomes -128.
						if (Adapter.IsSigned(tc))
							CodeSignExtend(RegDest, RegDest, tc);
						break;
					}
				case Operator.ShiftR:
					{
						bool bSigned = Adapter.IsSigned(tc);
						if (RegDest == Reg1)
						{
							if (bSigned)
								this.Code(0xfd, 0x61, GetRegs(Reg2, RegDest));	// shar Reg2, RegDest
							else
								this.Code(0xfd, 0x60, GetRegs(Reg2, RegDest));	// shlr Reg2, RegDest
							return;
						}

						R_temp = AllocateTemporaryRegister(Reg1, Reg2, RegDest);
						CodeMove(Reg1, R_temp);
						CodeOperator(op, tc, R_temp, Reg2, ref R_temp);
						CodeMove(R_temp, RegDest);
						FreeTemporaryRegister(R_temp);
						break;
					}
				case Operator.Ror:
					{
						Assert(Reg1 == RegDest, "Invalid destination register");
						int byte_size = Adapter.GetTypeSize(tc);
						// Narrow values are first repeated across all 32 bits, so a 32-bit rotate
						// gives the narrow rotate in the low bits. Example: BYTE 0x81 becomes
						// 0x81818181, rotating left by 1 gives 0x03030303, and the low byte is
						// 0x03.
						if (byte_size < 4)
							CodeMaskRegister(Reg1, tc);
						this.Code(0xfd, 0x64, GetRegs(Reg2, RegDest));	// rotr Reg2, RegDest
						if (Adapter.IsSigned(tc))
							CodeSignExtend(RegDest, RegDest, tc);
						else
							CodeZeroExtend(RegDest, RegDest, tc);
						break;
					}
				case Operator.Rol:
					{
						Assert(Reg1 == RegDest, "Invalid destination register");
						int byte_size = Adapter.GetTypeSize(tc);
						if (byte_size < 4)
							CodeMaskRegister(Reg1, tc);
						this.Code(0xfd, 0x66, GetRegs(Reg2, RegDest));	// rotl Reg2, RegDest
						if (Adapter.IsSigned(tc))
							CodeSignExtend(RegDest, RegDest, tc);
						else
							CodeZeroExtend(RegDest, RegDest, tc);
						break;
					}

				// Comparing operators
				case Operator.EQ:
				case Operator.NotEQ:
				case Operator.GT:
				case Operator.GTOET:
				case Operator.LT:
				case Operator.LTOET:
				case Operator.EQWithCompare:
				case Operator.NotEQWithCompare:
				case Operator.GTWithCompare:
				case Operator.GTOETWithCompare:
				case Operator.LTWithCompare:
				case Operator.LTOETWithCompare:
					{
						if (Adapter.IsString(tc))
						{
							if (tc == TypeClass.STRING)
							{
								m_globaldatainfo.Invalidate();
								CodeMove(Reg1, R_PRM);
								CodeMove(Reg2, R_GP_FLOAT);

								// STRING compare uses scmpu with R_PRM and R_GP_FLOAT as the two
								// pointers and 0x7fffffff in R_3 as the count limit. This is why
								// the cache is invalidated and R_3 is saved when in use.
								bool bPushed = CodePushIfUsed(R_3);
								CodeLoadConstant(0x7fffffff, TypeClass.DWORD, R_3);
								this.Code(0x7f, 0x83);	// scmpu
								if (bPushed)
									CodePop(R_3);
							}
							else
							{
								// The WSTRING compare is generated by the front end. All other
								// used registers are pushed and freed before it, then popped back
								// in reverse order.
								IRegister[] RegsToIgnore = new IRegister[] { Reg1, Reg2, RegDest };
								IRegister[] pushedRegs = PushAndFreeAllUsedRegister(RegsToIgnore);
								FrontEnd.CodeStringCompare(op, tc, Reg1, Reg2, ref RegDest);
								PopAndUseRegister(pushedRegs);
								return;
							}
						}
						else
						{
							// Compare, then store the condition into RegDest, with signed or
							// unsigned condition codes depending on tc.
							this.Code(0x47, GetRegs(Reg2, Reg1));	// rs=Reg2,rd=Reg1
						}

						byte by = TranslateCondition(op, Adapter.IsSigned(tc));
						SetReg(ref by, RegDest, 4);
						this.Code(0xfc, (byte)0xdb, by);
						break;
					}
				case Operator.BNeg:
					{
						// For BOOL and BIT only bit 0 is flipped, so TRUE (1) becomes 0 and not
						// 0xFFFFFFFE.
						if (tc == TypeClass.BOOL || tc == TypeClass.BIT)
						{
							this.CodeOperatorConst(Operator.BXor, tc, Reg1, 1, ref RegDest, false);
							return;
						}
						if (RegDest == Reg1)
						{
							this.Code(0x7e, (byte)RegDest.Num);
						}
						else
							this.Code(0xfc, (byte)0x3b, GetRegs(Reg1, RegDest));
						// For wider types the bitwise NOT sets the upper bits, so the result is
						// extended from the type width by its signedness. Example: BYTE 0x0F gives
						// 0xFFFFFFF0, which is cut to 0xF0; SINT 0 gives -1.
						this.CodeExtendRegister(tc, RegDest);
						break;
					}
				case Operator.TestAndSet:
					Assert(false, "TestAndSet not implemented");
					break;

				case Operator.Relocate:
					{
						// Adds the relocation offset in Reg2 to the DWORD stored at Reg1.
						if (!MotorolaByteOrder)
						{
							IRegister R_reloc = AllocateRegister(TypeClass.DINT);
							CodeLoad(TypeClass.DINT, Reg1, null, 0, R_reloc, -1);
							CodeOperator(Operator.Add, TypeClass.DINT, R_reloc, Reg2, ref R_reloc);
							CodeStore(TypeClass.DINT, Reg1, null, 0, R_reloc, -1);
							FreeRegister(R_reloc);
							return;
						}

						// big endian: the relocated value may be unaligned
						string stLabel1 = Adapter.MakeUniqueLabel("__Reloc_1");
						string stLabel2 = Adapter.MakeUniqueLabel("__Reloc_2");
						string stLabel3 = Adapter.MakeUniqueLabel("__Reloc_3");
						string stLabelEnd = Adapter.MakeUniqueLabel("__Reloc_End");

						IRegister R_tmp = AllocateRegister(TypeClass.DWORD);
						CodeMove(Reg1, R_tmp);
						// In big-endian mode the target may be unaligned. The low two address bits
						// select one of four paths.
						if (!CodeOperatorConst(Operator.BAnd, TypeClass.DWORD, R_tmp, 3, ref R_tmp, false))
							Assert(false, "Invalid relocation");
						CodeJump(Operator.EQ, TypeClass.DWORD, R_tmp, 1, stLabel1);
						CodeJump(Operator.EQ, TypeClass.DWORD, R_tmp, 2, stLabel2);
						CodeJump(Operator.EQ, TypeClass.DWORD, R_tmp, 3, stLabel3);

						// aligned
						CodeLoad(TypeClass.DINT, Reg1, null, 0, R_tmp, -1);
						CodeOperator(Operator.Add, TypeClass.DINT, R_tmp, Reg2, ref R_tmp);
						CodeStore(TypeClass.DINT, Reg1, null, 0, R_tmp, -1);
						CodeJump(stLabelEnd);

						// For the unaligned paths, Reg1 is moved down to the aligned word in place
						// and the four bytes are reached through the listed offsets. Callers must
						// not rely on Reg1 afterwards. Example: address 0x1005 becomes 0x1004, and
						// the bytes are read at 0x1006, 0x1005, 0x1004 and 0x100B.
						DefineLabel(stLabel1);
						if (!CodeOperatorConst(Operator.Sub, TypeClass.DWORD, Reg1, 1, ref Reg1, false))
							Assert(false, "Invalid relocation");
						if (!CodeLoadMotorolaReloc(Reg1, 2, 1, 0, 7, R_tmp))
							Assert(false, "Invalid relocation");
						CodeOperator(Operator.Add, TypeClass.DINT, R_tmp, Reg2, ref R_tmp);
						if (!CodeStoreMotorolaReloc(Reg1, 2, 1, 0, 7, R_tmp))
							Assert(false, "Invalid relocation");
						CodeJump(stLabelEnd);

						DefineLabel(stLabel2);
						if (!CodeOperatorConst(Operator.Sub, TypeClass.DWORD, Reg1, 2, ref Reg1, false))
							Assert(false, "Invalid relocation");
						if (!CodeLoadMotorolaReloc(Reg1, 1, 0, 7, 6, R_tmp))
							Assert(false, "Invalid relocation");
						CodeOperator(Operator.Add, TypeClass.DINT, R_tmp, Reg2, ref R_tmp);
						if (!CodeStoreMotorolaReloc(Reg1, 1, 0, 7, 6, R_tmp))
							Assert(false, "Invalid relocation");
						CodeJump(stLabelEnd);

						DefineLabel(stLabel3);
						if (!CodeOperatorConst(Operator.Sub, TypeClass.DWORD, Reg1, 3, ref Reg1, false))
							Assert(false, "Invalid relocation");
						if (!CodeLoadMotorolaReloc(Reg1, 0, 7, 6, 5, R_tmp))
							Assert(false, "Invalid relocation");
						CodeOperator(Operator.Add, TypeClass.DINT, R_tmp, Reg2, ref R_tmp);
						if (!CodeStoreMotorolaReloc(Reg1, 0, 7, 6, 5, R_tmp))
							Assert(false, "Invalid relocation");

						DefineLabel(stLabelEnd);
						FreeRegister(R_tmp);
						break;
					}

				default:
					Assert(false, "Operator not defined");
					break;
			}
		}

		/// <summary>
		/// The first offset holds the least significant byte. RegSource is shifted right by 24 in
		/// total and so is destroyed.
		/// </summary>
		private bool CodeStoreMotorolaReloc(IRegister RegAdr, int nOffsetByte0, int nOffsetByte1, int nOffsetByte2, int nOffsetByte3, IRegister RegSource)
		{
			// store the value byte by byte, starting with the lowest byte
			CodeStore(TypeClass.BYTE, RegAdr, null, nOffsetByte0, RegSource, -1);

			// shift src
			if (!CodeOperatorConst(Operator.ShiftR, TypeClass.DWORD, RegSource, 8, ref RegSource, false))
				return false;
			CodeStore(TypeClass.BYTE, RegAdr, null, nOffsetByte1, RegSource, -1);

			// shift src
			if (!CodeOperatorConst(Operator.ShiftR, TypeClass.DWORD, RegSource, 8, ref RegSource, false))
				return false;
			CodeStore(TypeClass.BYTE, RegAdr, null, nOffsetByte2, RegSource, -1);

			// shift src
			if (!CodeOperatorConst(Operator.ShiftR, TypeClass.DWORD, RegSource, 8, ref RegSource, false))
				return false;
			CodeStore(TypeClass.BYTE, RegAdr, null, nOffsetByte3, RegSource, -1);

			return true;
		}

		/// <summary>
		/// Builds the value from four byte loads. The byte at nOffsetByte3 ends up in bits 24..31
		/// and the byte at nOffsetByte0 in bits 0..7. RegDest is overwritten by the first part, so
		/// its previous value does not matter.
		/// </summary>
		private bool CodeLoadMotorolaReloc(IRegister RegAdr, int nOffsetByte0, int nOffsetByte1, int nOffsetByte2, int nOffsetByte3, IRegister RegDest)
		{
			bool bSuccess = true;

			IRegister R_tmp = AllocateRegister(TypeClass.DWORD);

			CodeLoad(TypeClass.BYTE, RegAdr, null, nOffsetByte3, R_tmp, -1);
			if (!CodeOperatorConst(Operator.ShiftL, TypeClass.DWORD, R_tmp, 24, ref R_tmp, false))
				bSuccess = false;
			CodeMove(R_tmp, RegDest);


			CodeLoad(TypeClass.BYTE, RegAdr, null, nOffsetByte2, R_tmp, -1);
			if (!CodeOperatorConst(Operator.ShiftL, TypeClass.DWORD, R_tmp, 16, ref R_tmp, false))
				bSuccess = false;
			CodeOperator(Operator.BOr, TypeClass.DWORD, R_tmp, RegDest, ref RegDest);

			CodeLoad(TypeClass.BYTE, RegAdr, null, nOffsetByte1, R_tmp, -1);
			if (!CodeOperatorConst(Operator.ShiftL, TypeClass.DWORD, R_tmp, 8, ref R_tmp, false))
				bSuccess = false;
			CodeOperator(Operator.BOr, TypeClass.DWORD, R_tmp, RegDest, ref RegDest);

			CodeLoad(TypeClass.BYTE, RegAdr, null, nOffsetByte0, R_tmp, -1);
			CodeOperator(Operator.BOr, TypeClass.DWORD, R_tmp, RegDest, ref RegDest);

			FreeRegister(R_tmp);

			return bSuccess;
		}

		private void CodeOperatorReal(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest)
		{
			// Apart from Abs, only REAL is handled here. LREAL arithmetic is routed to helper
			// calls by NeedsExternalFunctionCall.
			if (op != Operator.Abs)
				Assert(tc == TypeClass.REAL, "Invalid datatype for operator");
			switch (op)
			{
				case Operator.Abs:
					{
						Assert(Adapter.IsReal(tc), "Invalid datatype for operator");
						if (tc == TypeClass.REAL)
						{
							CodeMove(Reg1, RegDest);
							this.Code(0x7b, (byte)(0xf0 + RegDest.Num));	// bclr #31, RegDest
							return;
						}
						else if (tc == TypeClass.LREAL)
						{
							// For LREAL only the high word carries the sign, so clearing bit 31 of
							// the partner is enough.
							CodeMove(Reg1, RegDest);
							this.Code(0x7b, (byte)(0xf0 + RegDest.PartnerReg.Num));	// bclr #31, high part of RegDest
							return;
						}
						break;
					}
				case Operator.Add:
				case Operator.AddWithCheck:
					{
						if (RegDest == Reg1)
						{
							this.Code(0xfc, 0x8b, GetRegs(Reg2, RegDest));
							return;
						}
						if (RegDest == Reg2)
						{
							this.Code(0xfc, 0x8b, GetRegs(Reg1, RegDest));
							return;
						}

						IRegister t = AllocateTemporaryRegister(Reg1, Reg2, RegDest);	// use a register
						CodeMove(Reg1, t);
						CodeOperatorReal(op, tc, t, Reg2, ref t);
						CodeMove(t, RegDest);
						FreeTemporaryRegister(t);
						break;
					}
				case Operator.Sub:
				case Operator.SubWithCheck:
					{
						if (RegDest == Reg1)
						{
							this.Code(0xfc, (byte)0x83, GetRegs(Reg2, RegDest));
							return;
						}

						IRegister t = AllocateTemporaryRegister(Reg1, Reg2, RegDest);
						CodeMove(Reg1, t);
						CodeOperator(op, tc, t, Reg2, ref t);
						CodeMove(t, RegDest);
						FreeTemporaryRegister(t);
						break;
					}

				case Operator.Mul:
				case Operator.MulWithCheck:
					{
						if (RegDest == Reg1)
						{
							this.Code(0xfc, (byte)0x8f, GetRegs(Reg2, RegDest));
							return;
						}
						if (RegDest == Reg2)
						{
							this.Code(0xfc, (byte)0x8f, GetRegs(Reg1, RegDest));
							return;
						}

						IRegister t = AllocateTemporaryRegister(Reg1, Reg2, RegDest);
						CodeMove(Reg1, t);
						CodeOperatorReal(op, tc, t, Reg2, ref t);
						CodeMove(t, RegDest);
						FreeTemporaryRegister(t);
						break;
					}
				case Operator.Div:
				case Operator.DivWithCheck:
					{
						if (RegDest == Reg1)
						{
							this.Code(0xfc, (byte)0x93, GetRegs(Reg2, RegDest));
							return;
						}

						IRegister t = AllocateTemporaryRegister(Reg1, Reg2, RegDest);
						CodeMove(Reg1, t);
						CodeOperator(op, tc, t, Reg2, ref t);
						CodeMove(t, RegDest);
						FreeTemporaryRegister(t);
						break;
					}
				case Operator.Min:
				case Operator.Max:
					{
						Assert(RegDest == Reg1, "Wrong destination register");
						FrontEnd.CodeMinMax(op, tc, Reg1, Reg2);
						break;
					}
				// Comparing operators
				case Operator.EQ:
				case Operator.NotEQ:
				case Operator.GT:
				case Operator.GTOET:
				case Operator.LT:
				case Operator.LTOET:
				case Operator.EQWithCompare:
				case Operator.NotEQWithCompare:
				case Operator.GTWithCompare:
				case Operator.GTOETWithCompare:
				case Operator.LTWithCompare:
				case Operator.LTOETWithCompare:
					{
						// Floating-point compares always use the signed condition codes.
						this.Code(0xfc, (byte)0x87, GetRegs(Reg2, Reg1));	// fcmp Reg2, Reg1
						byte by = TranslateCondition(op, true);
						SetReg(ref by, RegDest, 4);
						this.Code(0xfc, (byte)0xdb, by);
						break;
					}
				default:
					Assert(false, "Invalid REAL operation");
					break;
			}
		}

		/// <summary>
		/// Returns false when no immediate form applies, so the caller falls back to the register
		/// form. l is emitted unchanged as the 32-bit immediate.
		/// </summary>
		private bool CodeOperatorRealConst(Operator op, TypeClass tc, IRegister Reg1, long l, ref IRegister RegDest, bool bOp1IsConst)
		{
			// the floating point instructions with immediate only support two operands

			if (Reg1 != RegDest) return false;
			switch (op)
			{
				case Operator.Add:
				case Operator.AddWithCheck:
					{
						this.Code32(0xfd, 0x72, (byte)(0x20 + RegDest.Num), (uint)l);
						break;
					}
				case Operator.Mul:
				case Operator.MulWithCheck:
					{
						this.Code32(0xfd, 0x72, (byte)(0x30 + RegDest.Num), (uint)l);
						break;
					}
				case Operator.Sub:
				case Operator.SubWithCheck:
					{
						this.Code32(0xfd, 0x72, (byte)RegDest.Num, (uint)l);
						break;
					}
				case Operator.Div:
				case Operator.DivWithCheck:
					{
						this.Code32(0xfd, 0x72, (byte)(0x40 + RegDest.Num), (uint)l);
						break;
					}
				// Comparing operators
				case Operator.EQ:
				case Operator.NotEQ:
				case Operator.GT:
				case Operator.GTOET:
				case Operator.LT:
				case Operator.LTOET:
				case Operator.EQWithCompare:
				case Operator.NotEQWithCompare:
				case Operator.GTWithCompare:
				case Operator.GTOETWithCompare:
				case Operator.LTWithCompare:
				case Operator.LTOETWithCompare:
					{
						this.Code32(0xfd, 0x72, (byte)(0x10 + RegDest.Num), (uint)l);	// fcmp #imm32, Rs
						byte by = TranslateCondition(op, true);
						SetReg(ref by, RegDest, 4);
						this.Code(0xfc, (byte)0xdb, by);
						break;
					}
				default:
					{
						return false;
					}
			}

			return true;
		}


		private void CodeOperatorLInteger(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest)
		{
			Assert(Adapter.IsLInteger(tc), "LOperator not defined for type");

			switch (op)
			{
				case Operator.Add:
				case Operator.AddWithCheck:
					{
						if (RegDest == Reg1)
						{
							// The low-word instruction comes first and the high-word instruction
							// must follow directly, because the high word takes the carry out of
							// the low word.
							this.Code(0x4b, (byte)GetRegs(Reg2, RegDest));
							this.Code(0xfc, 0x0b, (byte)GetRegs(Reg2.PartnerReg, RegDest.PartnerReg));
						}
						else if (RegDest == Reg2)
						{
							this.Code(0x4b, (byte)GetRegs(Reg1, RegDest));
							this.Code(0xfc, 0x0b, (byte)GetRegs(Reg1.PartnerReg, RegDest.PartnerReg));
						}
						else
						{
						IRegister t = AllocateRegister(tc);
						CodeMove(Reg1, t);
						this.Code(0x4b, (byte)GetRegs(Reg2, t));
						this.Code(0xfc, 0x0b, (byte)GetRegs(Reg2.PartnerReg, t.PartnerReg));
						CodeMove(t, RegDest);
						FreeRegister(t);
						}
						break;
					}
				case Operator.Sub:
				case Operator.SubWithCheck:
					{
						if (RegDest == Reg1)
						{
							// Same order rule as addition: the high word takes the borrow from the
							// low word.
							this.Code(0x43, (byte)GetRegs(Reg2, RegDest));
							this.Code(0xfc, 0x03, (byte)GetRegs(Reg2.PartnerReg, RegDest.PartnerReg));
						}
						else
						{
						IRegister t = AllocateRegister(tc);
						CodeMove(Reg1, t);
						this.Code(0x43, (byte)GetRegs(Reg2, t));
						this.Code(0xfc, 0x03, (byte)GetRegs(Reg2.PartnerReg, t.PartnerReg));
						CodeMove(t, RegDest);
						FreeRegister(t);
						}
						break;
					}
				case Operator.BNeg:
					{
						// Bitwise operators act on each half independently.
						CodeOperator(op, TypeClass.DWORD, Reg1, null, ref RegDest);
						IRegister Reg_dest1 = RegDest.PartnerReg;
						CodeOperator(op, TypeClass.DWORD, Reg1.PartnerReg, null, ref Reg_dest1);
						break;
					}
				case Operator.BAnd:
				case Operator.And:
				case Operator.BOr:
				case Operator.Or:
				case Operator.BXor:
				case Operator.Xor:
					{
						CodeOperator(op, TypeClass.DWORD, Reg1, Reg2, ref RegDest);
						IRegister Reg_dest1 = RegDest.PartnerReg;
						CodeOperator(op, TypeClass.DWORD, Reg1.PartnerReg, Reg2.PartnerReg, ref Reg_dest1);
						break;
					}

				// Comparing operators
				case Operator.EQ:
				case Operator.NotEQ:
				case Operator.GT:
				case Operator.GTOET:
				case Operator.LT:
				case Operator.LTOET:
				case Operator.EQWithCompare:
				case Operator.NotEQWithCompare:
				case Operator.GTWithCompare:
				case Operator.GTOETWithCompare:
				case Operator.LTWithCompare:
				case Operator.LTOETWithCompare:
					{
						FrontEnd.CodeLIntegerCompare(op, tc, Reg1, Reg2, ref RegDest);
						break;
					}
				case Operator.Max:
				case Operator.Min:
					Assert(RegDest == Reg1, "Wrong destination register");
					FrontEnd.CodeMinMax(op, tc, Reg1, Reg2);
					break;
				default:
					Assert(false, "LOperator not defined for type");
					break;
			}
		}

		/// <summary>
		/// Returns false when no immediate form applies, so callers treat the operation as not
		/// done with an immediate.
		/// </summary>
		private bool CodeOperatorLIntegerConst(Operator op, TypeClass tc, IRegister Reg, long l, ref IRegister RegDest, bool bOp1IsConst)
		{
			Assert(Adapter.IsLInteger(tc), "LOperator not defined for type");

			switch (op)
			{
			case Operator.BAnd:
			case Operator.And:
			case Operator.BOr:
			case Operator.Or:
			case Operator.BXor:
			case Operator.Xor:
				{
					if (!CodeOperatorConst(op, TypeClass.DWORD, Reg, l, ref RegDest, bOp1IsConst))
						return false;
					IRegister Reg_dest1 = RegDest.PartnerReg;
					return CodeOperatorConst(op, TypeClass.DWORD, Reg.PartnerReg, (uint)(l >> 32), ref Reg_dest1, bOp1IsConst);
				}
			}
			return false;
		}

		/// <summary>generates code for an operator with a constant right hand.</summary>
		/// <param name="op">operator (see Operator for valid operators)</param>
		/// <param name="tc">type class of operand(s)</param>
		/// <param name="Reg1">first operand</param>
		/// <param name="l">second operand, constant</param>
		/// <param name="RegDest">destination register</param>
		/// <param name="bOp1IsConst">Reg1 is an immediate, may happen due to target code block conversion missing</param>
		/// <returns>TRUE if code was generated successfully, FALSE otherwise.</returns>
		public bool CodeOperatorConst(Operator op, TypeClass tc, IRegister Reg1, long l, ref IRegister RegDest, bool bOp1IsConst)
		{
			// LREAL, non-scalar values and non-commutative operators with a constant first operand
			// are refused. The caller then uses the register form.
			if (!Adapter.IsScalar(tc) || tc == TypeClass.LREAL)	// LREAL uses the generic dyadic operator
				return false;
			if (bOp1IsConst && !Adapter.IsCommutative(op))
				return false;
			if (Adapter.IsLInteger(tc))
				return CodeOperatorLIntegerConst(op, tc, Reg1, l, ref RegDest, bOp1IsConst);
			else if (tc == TypeClass.REAL)
				return CodeOperatorRealConst(op, tc, Reg1, l, ref RegDest, bOp1IsConst);
			
			bool bDestIsInSrc1 = Reg1 == RegDest;

			// select the smallest immediate size
			ImmediateType op_type = ImmediateType.IMM32;
			// Smallest immediate class: UIMM4 covers 0..15, SIMM8 -128..127, SIMM16 -32768..32767
			// and SIMM24 -8388608..8388607. Everything else is IMM32.
			if (FitsIn(ImmediateType.UIMM4, l))
				op_type = ImmediateType.UIMM4;
			else if (FitsIn(ImmediateType.SIMM8, l))
				op_type = ImmediateType.SIMM8;
			else if (FitsIn(ImmediateType.SIMM16, l))
				op_type = ImmediateType.SIMM16;
			else if (FitsIn(ImmediateType.SIMM24, l))
				op_type = ImmediateType.SIMM24;

			byte by;
			uint ui;
			bool bSign;
			switch (op)
			{
				case Operator.Add:
				case Operator.AddWithCheck:
					// The uimm4 add has only a two-operand form. The other sizes allow a separate
					// source register.
					if (op_type == ImmediateType.UIMM4 && bDestIsInSrc1 != false)
					{
						this.Code(0x62, GetImm4Reg((byte)l, RegDest));	// add #uimm4, Rd
					}
					else
					{
						by = GetRegs(Reg1, RegDest);
						if (op_type == ImmediateType.SIMM8)
							this.Code(0x71, by, (byte)l);	// add #simm8, Rs, Rd
						else if (op_type == ImmediateType.SIMM16)
							this.Code16(0x72, by, (ushort)l);	// add #simm16, Rs, Rd
						else if (op_type == ImmediateType.SIMM24)
							this.Code24(0x73, by, (uint)l);	// add #simm24, Rs, Rd
						else
							this.Code32(0x70, by, (uint)l);	// add #imm32, Rs, Rd
					}
					return true;
				case Operator.Sub:
				case Operator.SubWithCheck:
					// Only 0..15 with RegDest == Reg1 has a subtract form. Everything else becomes
					// an add of the negated constant. Example: Sub 100 becomes add #-100.
					if (FitsIn(ImmediateType.UIMM4, l))
					{
						if (bDestIsInSrc1)
						{
							this.Code(0x60, (byte)GetImm4Reg((byte)l, RegDest));	// sub #uimm4, Reg_dest
							return true;
						}
					}
					return CodeOperatorConst(Operator.Add, tc, Reg1, -l, ref RegDest, bOp1IsConst);	// add #-imm, Reg_src, Reg_dest
			}

			// all other operators only support the destination register as source
			if (!bDestIsInSrc1)
				return false;

			// Below here only two-operand forms exist. A different destination returns false.
			switch (op)
			{
				case Operator.Mul:
				case Operator.MulWithCheck:
					if (op_type == ImmediateType.UIMM4)
					{
						this.Code(0x63, GetImm4Reg((byte)l, RegDest));	// mul #uimm4, Rd
					}
					else
					{
						by = (byte)(0x10 + RegDest.Num);
						if (op_type == ImmediateType.SIMM8)
							this.Code(0x75, by, (byte)l);	// mul #simm8, Rd
						else if (op_type == ImmediateType.SIMM16)
							this.Code16(0x76, by, (ushort)l);	// mul #simm16, Rd
						else if (op_type == ImmediateType.SIMM24)
							this.Code24(0x77, by, (uint)l);	// mul #simm24, Rd
						else
							this.Code32(0x74, by, (uint)l);	// mul #imm32, Rd
					}
					return true;
				case Operator.Div:
				case Operator.DivWithCheck:
				case Operator.BXor:
				case Operator.Xor:
				case Operator.Min:
				case Operator.Max:
					by = 0;
					if (op == Operator.Div || op == Operator.DivWithCheck)
					{
						if (Adapter.IsSigned(tc))
							by = (byte)(0x80 + RegDest.Num);	// div
						else
							by = (byte)(0x90 + RegDest.Num);	// divu
					}
					else if (op == Operator.BXor || op == Operator.Xor)
					{
						by = (byte)(0xd0 + RegDest.Num);	// xor
					}
					else if (op == Operator.Min)
					{
						by = (byte)(0x50 + RegDest.Num);	// min
					}
					else if (op == Operator.Max)
					{
						by = (byte)(0x40 + RegDest.Num);	// max
					}
					else
					{
						Assert(false, "Invalid operator");
					}
						
					// These operators have no uimm4 form, so 0..15 is encoded as simm8.
					if (op_type == ImmediateType.UIMM4 || op_type == ImmediateType.SIMM8)
						this.Code(0xfd, 0x74, by, (byte)(uint)(l));	// #simm8, Rd
					else if (op_type == ImmediateType.SIMM16)
						this.Code16(0xfd, 0x78, by, (ushort)l);	// #simm16, Rd
					else if (op_type == ImmediateType.SIMM24)
						this.Code24(0xfd, 0x7c, by, (uint)l);	// #simm24, Rd
					else
						this.Code32(0xfd, 0x70, by, (uint)l);	// #imm32, Rd
					return true;
				case Operator.BAnd:
				case Operator.And:
				case Operator.BOr:
				case Operator.Or:
					if (op_type == ImmediateType.UIMM4)
					{
						by = 0;
						if (op == Operator.BAnd || op == Operator.And)
							by = 0x64;	// and #uimm4, Rd
						else if (op == Operator.BOr || op == Operator.Or)
						{
							if (bVersionGreaterEqualV35360)
								by = 0x65;	// or #uimm4, Rd
							else
								by = 0x64;	// compatibility with code generated before V3.5.3.60
						}
						else
							Assert(false, "Invalid operator");
						this.Code(by, GetImm4Reg((byte)l, RegDest));
					}
					else
					{
						by = 0;
						if (op == Operator.BAnd || op == Operator.And)
							by = (byte)(0x20 + RegDest.Num);	// and
						else if (op == Operator.BOr || op == Operator.Or)
							by = (byte)(0x30 + RegDest.Num);	// or
						else
							Assert(false, "Invalid operator");

						if (op_type == ImmediateType.SIMM8)
							this.Code(0x75, by, (byte)l);	// #simm8, Rd
						else if (op_type == ImmediateType.SIMM16)
							this.Code16(0x76, by, (ushort)l);	// #simm16, Rd
						else if (op_type == ImmediateType.SIMM24)
							this.Code24(0x77, by, (uint)l);	// #simm24, Rd
						else
							this.Code32(0x74, by, (uint)l);	// #imm32, Rd
					}
					return true;
				case Operator.EQ:
				case Operator.NotEQ:
				case Operator.GT:
				case Operator.GTOET:
				case Operator.LT:
				case Operator.LTOET:
				case Operator.EQWithCompare:
				case Operator.NotEQWithCompare:
				case Operator.GTWithCompare:
				case Operator.GTOETWithCompare:
				case Operator.LTWithCompare:
				case Operator.LTOETWithCompare:
					if (op_type == ImmediateType.UIMM4)
					{
						this.Code(0x61, GetImm4Reg((byte)l, RegDest));	// cmp #uimm4, Rs
					}
					else
					{
						by = (byte)RegDest.Num;
						// 128..255 does not fit SIMM8 but fits the uimm8 compare, which is shorter
						// than simm16.
						if (op_type == ImmediateType.SIMM8)
							this.Code(0x75, by, (byte)l);	// cmp #simm8, Rs
						else if (FitsIn(ImmediateType.UIMM8, l))
							this.Code(0x75, (byte)(0x50 + RegDest.Num), (byte)l);	// cmp #uimm8, Rs
						else if (op_type == ImmediateType.SIMM16)
							this.Code16(0x76, by, (ushort)l);	// cmp #simm16, Rs
						else if (op_type == ImmediateType.SIMM24)
							this.Code24(0x77, by, (uint)l);	// cmp #simm24, Rs
						else
							this.Code32(0x74, by, (uint)l);	// cmp #imm32, Rs
					}
					by = TranslateCondition(op, Adapter.IsSigned(tc));
					SetReg(ref by, RegDest, 4);
					this.Code(0xfc, (byte)0xdb, by);	// store condition in RegDest
					return true;
				case Operator.ShiftL:
				case Operator.ShiftR:
					// The count is taken modulo 32. Bit 4 of the count goes into bit 0 of the
					// opcode and the low four bits into the operand nibble. Example: 20 (binary
					// 10100) sets opcode bit 0 with nibble 4.
					ui = (uint)(l % 32);
					bSign = Adapter.IsSigned(tc);

					by = 0x6c; // ShiftL
					if (op == Operator.ShiftL)
						by = 0x6c;
					else if (op == Operator.ShiftR)
					{
						if (bSign)
							by = 0x6a;	// ArithShiftRight
						else
							by = 0x68;	// LogicalShiftRight
					}
					else
						Assert(false, "Invalid operator");

					if (BitHelper.GetBit(ui, 4) == 1)
						SetBit(ref by, 0, true);
					this.Code(by, GetImm4Reg((byte)l, RegDest));

					// Left shifts of narrow signed values are re-extended, as in CodeOperator.
					if (bSign && op == Operator.ShiftL)
						CodeSignExtend(RegDest, RegDest, tc);
					return true;
				case Operator.Ror:
				case Operator.Rol:
					int byte_size = Adapter.GetTypeSize(tc);
					// Narrow values are replicated first so that a 32-bit rotate acts on the type
					// width, as in CodeOperator.
					if (byte_size < 4)
					{
						CodeMaskRegister(Reg1, tc);
					}
					ui = (uint)(l % 32);
					by = 0;
					if (op == Operator.Rol)
						by = 0x6e;
					else if (op == Operator.Ror)
						by = 0x6c;

					if (BitHelper.GetBit(ui, 4) == 1)
						SetBit(ref by, 0, true);
					this.Code(0xfd, by, GetImm4Reg((byte)l, RegDest));

					if (Adapter.IsSigned(tc))
						CodeSignExtend(RegDest, RegDest, tc);
					else
						CodeZeroExtend(RegDest, RegDest, tc);
					return true;
				default:
					return false;
			}
		}
		#endregion

		#region Conversion
		/// <summary>Convert the type of an expression into an other destination type if required.</summary>
		/// <param name="RegSrc">Source register.</param>
		/// <param name="tcFrom">Original type class.</param>
		/// <param name="tcTo">Destination type class.</param>
		/// <param name="bImplicit">If true, only code for explicit conversions is generated.</param>
		public IRegister CodeConvert(IRegister RegSrc, TypeClass tcFrom, TypeClass tcTo, bool bImplicit)
		{
			// These pairs share a representation, so no code is needed.
			if (tcFrom == tcTo)
				return RegSrc;
			if (tcFrom == TypeClass.BOOL && tcTo == TypeClass.BIT)
				return RegSrc;
			if (tcFrom == TypeClass.BIT && tcTo == TypeClass.BOOL)
				return RegSrc;
			if (Adapter.IsLInteger(tcFrom) && Adapter.IsLInteger(tcTo))
				return RegSrc;

			Assert(Adapter.IsScalar(tcFrom) && Adapter.IsScalar(tcTo), "Unsupported conversion type");
			Assert(tcFrom != TypeClass.LREAL && tcTo != TypeClass.LREAL, "Unsupported conversion type");
			Assert(tcFrom != TypeClass.REAL, "Unsupported conversion type");

			// Integer to REAL converts in place. 64-bit sources must have gone through a helper
			// call before this point.
			if (tcTo == TypeClass.REAL)
			{
				Assert(!Adapter.IsLType(tcFrom), "Unsupported conversion type");
				this.Code(0xfc, 0x47, GetRegs(RegSrc, RegSrc));
				return RegSrc;
			}
			else if (Adapter.IsLInteger(tcTo))
			{
				if (Adapter.IsSigned(tcFrom))
				{
					// cast signed to 64 bit types
					Assert(false, "Conversion must be done external");
					return RegSrc;
				}

				// Unsigned to 64-bit attaches a new high word of 0 to RegSrc. Signed sources are
				// converted by a helper (see NeedsExternalFunctionCall).
				IRegister R_tmp = AllocateRegister(TypeClass.DWORD);
				RegSrc.PartnerReg = R_tmp;
				CodeLoadConstant(0, TypeClass.DWORD, R_tmp);
				return RegSrc;
			}
			else if (Adapter.IsLInteger(tcFrom))
			{
				switch (tcTo)
				{
					// Both halves are ORed first, so a value with bits only in the high word still
					// gives TRUE. Example: 0x100000000 gives 1.
					case TypeClass.BOOL:
					case TypeClass.BIT:
						CodeOperator(Operator.BOr, TypeClass.DWORD, RegSrc, RegSrc.PartnerReg, ref RegSrc);
						break;
				}

				// After the low word is converted as DINT or DWORD, the high word is released and
				// RegSrc is a single register again.
				if (Adapter.IsSigned(tcFrom))
					CodeConvert(RegSrc, TypeClass.DINT, tcTo, bImplicit);
				else
					CodeConvert(RegSrc, TypeClass.DWORD, tcTo, bImplicit);
				FreeRegister(RegSrc.PartnerReg);
				RegSrc.PartnerReg = null;
				return RegSrc;
			}
			else if (bImplicit)
			{
				// don't check value ranges!
				return RegSrc;
			}
			else switch (tcTo)
			{
				case TypeClass.BOOL:
				case TypeClass.BIT:
					switch (tcFrom)
					{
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
						case TypeClass.DATEANDTIME:
						case TypeClass.TIMEOFDAY:
						case TypeClass.REFERENCE:
						case TypeClass.ENUM:
							// Any nonzero value becomes 1.
							CodeOperatorConst(Operator.NotEQ, TypeClass.DWORD, RegSrc, 0, ref RegSrc, false);	// TRUE if x != 0
							break;
						default:
							Assert(false, "Unsupported conversion!");
							break;
					}
					return RegSrc;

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
				case TypeClass.DATEANDTIME:
				case TypeClass.TIMEOFDAY:
				case TypeClass.REFERENCE:
				case TypeClass.ENUM:
					switch (tcFrom)
					{
						case TypeClass.BOOL:
						case TypeClass.BIT:
							// anyxx := b;
							CodeOperatorConst(Operator.NotEQ, TypeClass.DWORD, RegSrc, 0, ref RegSrc, false);	// TRUE if x != 0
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
						case TypeClass.DATEANDTIME:
						case TypeClass.TIMEOFDAY:
						case TypeClass.REFERENCE:
						case TypeClass.ENUM:
						{
							int from_size = Adapter.GetTypeSize(tcFrom);
							int to_size = Adapter.GetTypeSize(tcTo);
							bool from_signed = Adapter.IsSigned(tcFrom);
							bool to_signed = Adapter.IsSigned(tcTo);
							// Widening extends from the source width. A signed source going to an
							// unsigned target is then cut to the target width. Example: SINT -1 to
							// UINT gives 0xFFFFFFFF, then 65535.
							if (from_size < to_size)
							{
								if (from_signed)
								{
									CodeSignExtend(RegSrc, RegSrc, tcFrom);
									if (!to_signed)
										CodeZeroExtend(RegSrc, RegSrc, tcTo);
								}
								else
									CodeZeroExtend(RegSrc, RegSrc, tcFrom);

							}
							else // anyshorter := anylonger (ignore higher bits anyway) or unsigned := signed
							{
								// Same-size or narrowing conversions re-extend from the target
								// width. Example: DINT 300 to SINT gives 44, and INT -1 to WORD
								// gives 65535.
								if (to_signed)
									CodeSignExtend(RegSrc, RegSrc, tcTo);
								else
									CodeZeroExtend(RegSrc, RegSrc, tcTo);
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
		#endregion

		#region Switch code
		/// <summary>Returns a jump table object or null if the CASE statement shall be compiled as comparison chain.</summary>
		/// <param name="tc">type class of switch register</param>
		/// <param name="lEnd">end constant value matching the big end of the switch statement</param>
		/// <param name="lStart">start constant value matching the small end of the switch statement</param>
		/// <returns>Returns a jump table object or null if the CASE statement shall be compiled as comparison chain.</returns>
		public IRiscJumpTable CreateJumpTable(TypeClass tc, long lStart, long lEnd)
		{
			// jump tables are not supported
			return null;
		}

		/// <summary>Generate code for switch-assignment using a jump table.</summary>
		/// <param name="RegSwitch">Register containing the switch value expression.</param>
		/// <param name="rjt">Jump table description.</param>
		public void CodeJumpTable(IRegister RegSwitch, IRiscJumpTable rjt)
		{
			Assert(false, "Jump table not supported");
		}
		#endregion

		#region Additional methods for POE
		/// <summary>Check supported properties.  Returns true if property is available.</summary>
		/// <param name="cgpProperty">Property to check.</param>
		public bool GetProperty(CodegeneratorProperties cgpProperty)
		{
			return false;
		}
		#endregion

		#region Codegenerator helper methods

		/// <summary>
		/// Selects the first area with flag bit 0x01 set. If none exists, an internal error is
		/// raised and 0 is returned.
		/// </summary>
		private int GetAreaForFixGlobalDataPointer()
		{
			int areaGD = -1;
			
			// find fixed global data area index
			PELTELOR.ElreVia.Core.LanguageModel.IArea[] areas = (Adapter as PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter3).GetAreasRecursive();
			foreach (PELTELOR.ElreVia.Core.LanguageModel.IArea area in areas)
			{
				const int AD_Memory = 0x01;
				if (((ushort)((int)area.Flags & AD_Memory)) != 0)
				{
					areaGD = area.Index;
					break;
				}
			}
			if (areaGD < 0)
			{
				Assert(false, "No data area defined");
				return 0;
			}
			return areaGD;
		}

		/// <summary>
		/// Registers 0 and 6..13 are callee-saved. Registers 1..5, 14 and 15 are pushed around
		/// external calls when in use.
		/// </summary>
		private bool IsCalleeSavedRegister(IRegister Reg)
		{
			if ((Reg.Num == 0) || (Reg.Num >= 6 && Reg.Num <= 13))
				return true;

			return false;
		}

		/// <summary>
		/// Sizes 0 and 1 are extended as bytes and size 4 needs nothing. A size of 8 raises an
		/// internal error.
		/// </summary>
		private void CodeSignExtend(IRegister RegSrc, IRegister RegDest, TypeClass tc)
		{
			int nSize = Adapter.GetTypeSize(tc);
			if (nSize == 0 || nSize == 1)
				this.Code(0xcf, GetRegs(RegSrc, RegDest));	// extend byte
			else if (nSize == 2)
				this.Code(0xdf, GetRegs(RegSrc, RegDest));	// extend HWORD
			else if (nSize == 4)
			{
				// nothing to do, already 32bit
			}
			else
				Assert(false, "Invalid type size");
		}

		private void CodeZeroExtend(IRegister RegSrc, IRegister RegDest, TypeClass tc)
		{
			int nSize = Adapter.GetTypeSize(tc);
			if (nSize == 0 || nSize == 1)
				this.Code(0x5b, GetRegs(RegSrc, RegDest));	// extend byte
			else if (nSize == 2)
				this.Code(0x5f, GetRegs(RegSrc, RegDest));	// extend HWORD
			else if (nSize == 4)
			{
				// nothing to do, already 32bit
			}
			else
				Assert(false, "Invalid type size");
		}

		private void CodeShiftLeft(IRegister RegSrc, IRegister RegDest, byte byShift)
		{
			Assert(byShift <= 31, "Invalid shift");
			// The top three bits of the operand byte hold 6 and the low five bits hold the count.
			// Example: a count of 8 gives 0xC8.
			SetBits(ref byShift, 5, 3, 6);	// shll #imm5, Rs, Rd
			this.Code(0xfd, byShift, GetRegs(RegSrc, RegDest));
		}

		/// <summary>
		/// Repeats the low byte or word across the register: first into bits 8..15, then the
		/// resulting word into the upper half. Example: 0x81 becomes 0x8181 and then 0x81818181.
		/// </summary>
		private void CodeMaskRegister(IRegister Reg, TypeClass tc)
		{
			// replicate the value over the whole register so that rotations work on the size of the type
			int nSize = Adapter.GetTypeSize(tc);
			if (nSize == 4)
				return;

			Assert(nSize == 1 || nSize == 2, "Unexpected type");
			CodeZeroExtend(Reg, Reg, tc);

			IRegister RegTemp = AllocateTemporaryRegister(Reg);
			if (nSize == 1)
				CodeShiftLeft(Reg, RegTemp, 8);
			else
				CodeShiftLeft(Reg, RegTemp, 16);

			CodeOperator(Operator.BOr, TypeClass.DWORD, Reg, RegTemp, ref Reg);
			FreeTemporaryRegister(RegTemp);

			if (nSize == 1)
				CodeMaskRegister(Reg, TypeClass.WORD);
		}

		/// <summary>
		/// SetReg
		/// </summary>
		/// <param name="by">byte of RX instruction</param>
		/// <param name="reg">Rd register</param>
		/// <param name="uiPos">Position of Rd in the byte</param>
		private void SetReg(ref byte by, IRegister reg, uint uiPos)
		{
			SetBits(ref by, uiPos, 4, (byte)reg.Num);
		}

		/// <summary>
		/// Encodes the size field: 1 byte gives 0, 2 bytes give 1 and 4 bytes give 2.
		/// </summary>
		private void SetSize(ref byte by, TypeClass tc, uint uiPos)
		{
			int nSize = Adapter.GetTypeSize(tc);
			byte bySize = 0xff;
			if (nSize == 1) bySize = 0;
			else if (nSize == 2) bySize = 1;
			else if (nSize == 4) bySize = 2;
			else Assert(false, "Invalid type size");

			SetBits(ref by, uiPos, 2, bySize);
		}

		private void SetLi(ref byte by, LI li, uint uiPos)
		{
			SetBits(ref by, uiPos, 2, (byte)li);
		}

		private void SetId(ref byte by, Displacement displ, uint uiPos)
		{
			byte byDispsp = (byte)displ;
			Assert(byDispsp < 3, "Invalid displacement");
			SetBits(ref by, uiPos, 2, byDispsp);
		}

		private void SetBits(ref byte by, uint uiPos, uint uiLen, byte byValue)
		{
			uint ui = (uint)by;
			BitHelper.SetBits(ref ui, (int)uiPos, (int)uiLen, (uint)byValue);
			by = (byte)ui;
		}

		private void SetBit(ref byte by, uint uiPos, bool bSet)
		{
			uint ui = (uint)by;
			BitHelper.SetBit(ref ui, (int)uiPos, bSet);
			by = (byte)ui;
		}

		/// <summary>
		/// Counts in scaled units and is never true for negative values. Disp5 covers 0..31, Disp8
		/// 0..255 and Disp16 0..65535.
		/// </summary>
		private bool FitsIn(Displacement displ, int nOffset)
		{
			if (nOffset < 0)
				return false;

			switch (displ)
			{
				case Displacement.Disp5:
					return (nOffset >> 5) == 0;
				case Displacement.Disp8:
					return (nOffset >> 8) == 0;
				case Displacement.Disp16:
					return (nOffset >> 16) == 0;
				default:
					return false;
			}
		}

		/// <summary>
		/// Checks by masking that all bits above the field's sign bit are the same. UIMM4 and UIMM8
		/// accept only 0..15 and 0..255.
		/// </summary>
		private bool FitsIn(ImmediateType it, long lValue)
		{
			switch (it)
			{
				case ImmediateType.UIMM4:
                    return lValue >> 4 == 0;
				case ImmediateType.SIMM8:
					{
						ulong ulMask = 0xFFFFFFFFFFFFFF80;
						ulong ul = (ulong)lValue;
						ulong ulTemp = ul & ulMask;
						if (ulTemp == ulMask || ulTemp == 0)
							return true;
						return false;
					}
				case ImmediateType.UIMM8:
					return lValue >> 8 == 0;
				case ImmediateType.SIMM16:
					{
						ulong ulMask = 0xFFFFFFFFFFFF8000;
						ulong ul = (ulong)lValue;
						ulong ulTemp = ul & ulMask;
						if (ulTemp == ulMask || ulTemp == 0)
							return true;
						return false;
					}
				case ImmediateType.SIMM24:
					{
						ulong ulMask = 0xFFFFFFFFFF800000;
						ulong ul = (ulong)lValue;
						ulong ulTemp = ul & ulMask;
						if (ulTemp == ulMask || ulTemp == 0)
							return true;
						return false;
					}
				case ImmediateType.IMM32:
					{
						ulong ulMask = 0xFFFFFFFF80000000;
						ulong ul = (ulong)lValue;
						ulong ulTemp = ul & ulMask;
						if (ulTemp == ulMask || ulTemp == 0)
							return true;
						return false;
					}
				default:
					Assert(false, "Invalid immediate type");
					return false;
			}
		}

		/// <summary>Return code for conditional jump</summary>
		/// <param name="op">Operator for comparison</param>
		/// <param name="bSigned">If TRUE signed comparison is used</param>
		/// <returns>Code for condition</returns>
		public static byte TranslateCondition(Operator op, bool bSigned)
		{
			// Unknown operators map to the same code as EQ.
			switch (op)
			{
				case Operator.EQ:
				case Operator.EQWithCompare:
					return 0;
				case Operator.NotEQ:
				case Operator.NotEQWithCompare:
					return 1;
				case Operator.LT:
				case Operator.LTWithCompare:
					if (bSigned)
						return 0x9;
					else
						return 0x3;
				case Operator.LTOET:
				case Operator.LTOETWithCompare:
					if (bSigned)
						return 0xB;
					else
						return 0x5;
				case Operator.GT:
				case Operator.GTWithCompare:
					if (bSigned)
						return 0xA;
					else
						return 0x4;
				case Operator.GTOET:
				case Operator.GTOETWithCompare:
					if (bSigned)
						return 0x8;
					else
						return 0x2;
				default:
					return 0;
			}
		}

		#endregion

		#region Instructions
		/// <summary>
		/// Tracks the deepest codegen stack use in bytes. Push adds 4 and pop subtracts 4.
		/// </summary>
		private void RecordCodegenStack(int nStack)
		{
			m_nCodegenStack += nStack;
			if (m_nCodegenStack > m_nMaxCodegenStack)
				m_nMaxCodegenStack = m_nCodegenStack;
		}

		/// <summary>Appends a conditional branch to the code entry list.</summary>
		/// <param name="instr">Instruction object</param>
		public void AppendInstruction(BranchInstruction instr)
		{
			m_code.AppendEntry(instr);
		}

		/// <summary>Appens an instruction to the code entry list.</summary>
		/// <param name="instr">Instruction object</param>
		public void AppendInstruction(Instruction instr)
		{
			m_code.AppendEntry(instr);
		}
		/// <summary>
		/// Returns the appended instruction so callers can patch it later, as the prolog
		/// placeholders are.
		/// </summary>
		private Instruction Code(params byte[] by)
		{
			Instruction op = new Instruction(by);
			m_code.AppendEntry(op);
			return op;
		}

		private void CodePush(IRegister reg)
		{
			this.Code((byte)0x7e, (byte)(0xa0 + (byte)reg.Num));
			RecordCodegenStack(+4);
		}

		private bool CodePushIfUsed(IRegister reg)
		{
			// push a register if in use
			if (reg.Usage > 0)
			{
				CodePush(reg);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The pushed registers are freed, so the code generated next may reuse them. Returns an
		/// empty array when nothing was pushed.
		/// </summary>
		private IRegister[] PushAndFreeAllUsedRegister(params IRegister[] RegsToIgnore)
		{
			ArrayList al = null;

			ArrayList regs = m_RegMan.GetRegisterList(RegisterType.GPR);
			for (int i = 0; i < regs.Count; i++)
			{
				IRegister r = regs[i] as IRegister;
				if (r.Usage > 0)
				{
					bool bRegistersMustNotBeFreed = true;
					foreach (IRegister rIgnore in RegsToIgnore)
					{
						if (r == rIgnore || (r.PartnerReg != null && r.PartnerReg == rIgnore))
						{
							bRegistersMustNotBeFreed = false;
							break;
						}
					}
					if (bRegistersMustNotBeFreed)
					{
						if (al == null) al = new ArrayList();
						CodePush(r);
						r.Free();  // free the register pushed by CodePush()
						al.Add(r);
					}
				}
			}
			if (al != null)
			{
				IRegister[] regsPushed = new IRegister[al.Count];
				al.CopyTo(regsPushed);
				return regsPushed;
			}
			return new IRegister[0];
		}

		/// <summary>
		/// Pops in reverse order of pushing so that each register gets back its own value.
		/// </summary>
		private void PopAndUseRegister(params IRegister[] RegsToPop)
		{
			for (int i = RegsToPop.Length - 1; i >= 0; i--)
			{
				IRegister r = RegsToPop[i];
				CodePop(r);
				r.Use();
			}
		}

		private void CodePop(IRegister reg)
		{
			this.Code((byte)0x7e, (byte)(0xb0 + (byte)reg.Num));
			RecordCodegenStack(-4);
		}

		private void CodeSImm8(byte by0, byte by1, byte byImm)
		{
			this.Code(by0, by1, byImm);
		}
		#endregion

		/// <summary>the given operator has to be negated for the condition</summary>
		/// <param name="op">logical Operator which will be negated and returned</param>
		public Operator NegateCondition(Operator op)
		{
			return Adapter.NegateCondition(op);
		}

		#region Encode
		public byte[] Make16(byte by0, ushort usImm)
		{
			byte[] buffer = new byte[3];
			buffer[0] = by0;
			m_Int16Union.m_ushort = usImm;
			m_Int16Union.ToArray(1, buffer);
			return buffer;
		}

		private void Code16(byte by0, ushort usImm)
		{
			this.Code(Make16(by0, usImm));
		}

		private void Code16(byte by0, byte by1, ushort usImm)
		{
			byte[] buffer = new byte[4];
			buffer[0] = by0;
			buffer[1] = by1;
			m_Int16Union.m_ushort = usImm;
			m_Int16Union.ToArray(2, buffer);
			this.Code(buffer);
		}

		private void Code16(byte by0, byte by1, byte by2, ushort usImm)
		{
			byte[] buffer = new byte[5];
			buffer[0] = by0;
			buffer[1] = by1;
			buffer[2] = by2;
			m_Int16Union.m_ushort = usImm;
			m_Int16Union.ToArray(3, buffer);
			this.Code(buffer);
		}

		public byte[] Make24(byte by0, uint uiImm)
		{
			byte[] buffer = new byte[4];
			buffer[0] = by0;
			m_Int32Union.m_uint = uiImm;
			buffer[1] = m_Int32Union.m_byte0;
			buffer[2] = m_Int32Union.m_byte1;
			buffer[3] = m_Int32Union.m_byte2;
			return buffer;
		}

		private void Code24(byte by0, byte by1, uint uiImm)
		{
			byte[] buffer = new byte[5];
			buffer[0] = by0;
			buffer[1] = by1;
			m_Int32Union.m_uint = uiImm;
			buffer[2] = m_Int32Union.m_byte0;
			buffer[3] = m_Int32Union.m_byte1;
			buffer[4] = m_Int32Union.m_byte2;
			this.Code(buffer);
		}

		private void Code24(byte by0, byte by1, byte by2, uint uiImm)
		{
			byte[] buffer = new byte[6];
			buffer[0] = by0;
			buffer[1] = by1;
			buffer[2] = by2;
			m_Int32Union.m_uint = uiImm;
			buffer[3] = m_Int32Union.m_byte0;
			buffer[4] = m_Int32Union.m_byte1;
			buffer[5] = m_Int32Union.m_byte2;
			this.Code(buffer);
		}

		private Instruction Code32(byte by0, byte by1, uint uiImm)
		{
			return Code(Make32(by0, by1, uiImm));
		}

		private byte[] Make32(byte by0, byte by1, uint uiImm)
		{
			byte[] buffer = new byte[6];
			buffer[0] = by0;
			buffer[1] = by1;
			m_Int32Union.m_uint = uiImm;
			m_Int32Union.ToArray(2, buffer);
			return buffer;
		}

		private Instruction Code32(byte by0, byte by1, byte by2, uint uiImm)
		{
			byte[] buffer = new byte[7];
			buffer[0] = by0;
			buffer[1] = by1;
			buffer[2] = by2;
			m_Int32Union.m_uint = uiImm;
			m_Int32Union.ToArray(3, buffer);
			return this.Code(buffer);
		}

		/// <summary>
		/// High register in the upper nibble. Example: registers 2 and 7 give 0x27.
		/// </summary>
		byte GetRegs(byte byRegHI, byte byRegLO)
		{
			return (byte)((byRegHI << 4) + byRegLO);
		}

		byte GetRegs(IRegister RegHI, IRegister RegLO)
		{
			return this.GetRegs((byte)RegHI.Num, (byte)RegLO.Num);
		}

		/// <summary>
		/// Immediate in the upper nibble. Example: 5 with R3 gives 0x53. Only the low four bits of
		/// the immediate survive.
		/// </summary>
		private byte GetImm4Reg(byte by, IRegister RegLO)
		{
			return (byte)((by << 4) + RegLO.Num);
		}

		private int ScaleOffset(int nOffset, TypeClass tc)
		{
            // scale offset based on data type
            int nTypeSize = Adapter.GetTypeSize(tc);
            // 4- and 8-byte accesses count offsets in units of 4, and 2-byte accesses in units of
            // 2. Example: DWORD offset 40 becomes 10. An unaligned offset raises an internal
            // error.
            if (nTypeSize == 4 || nTypeSize == 8)
			{
				Assert(nOffset % 4 == 0, "Invalid offset");
				return (nOffset >> 2);
			}
            else if (nTypeSize == 2)
			{
				Assert(nOffset % 2 == 0, "Invalid offset");
				return (nOffset >> 1);
			}
            else if (nTypeSize == 1)
			{
				return nOffset;
			}
			Assert(false, "Invalid type size");
			return nOffset;
		}

		Int16Union m_Int16Union = new Int16Union();
		Int32Union m_Int32Union = new Int32Union();
		private GlobalDataInfo m_globaldatainfo = new GlobalDataInfo();
		#endregion
	}
}
