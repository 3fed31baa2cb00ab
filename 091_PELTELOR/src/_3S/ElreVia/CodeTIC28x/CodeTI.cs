/*
 * Generates target code for a CPU model held in _cpu from the adapter's parse tree. The adapter
 * walks each compiled POU and calls back into the Generate overloads here for statements,
 * expressions, calls and operators, and each overload emits instructions through _cpu. Nested
 * generation is coordinated through a stack of Attributes: one set is pushed before each
 * sub-expression and popped after it, carrying condition jump targets, the FPU register holding a
 * REAL result, and whether the accumulator must be preserved. Values pass between steps mostly in
 * Accu, with AccuP for the second half of two-register types, and with RegData and RegTemp as
 * scratch registers reserved by Use and released by Free. Setup must run before Initialize, which
 * builds the CPU helper, and Generate then emits prolog, body and epilog per POU.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.CodeTIC28x
{
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{1D2A1DF9-0C8C-4f08-98C9-BA61A692CA2A}")]
	public class CodeTI : ICodegenerator4
	{
		#region Accessors

		/// <summary>
		/// Adapter as the extended interface; Initialize casts the adapter passed in, so this is
		/// null when the adapter lacks ICodeAdapter2.
		/// </summary>
		private ICodeAdapter2 _adapter;
		private IScope _scope;
		/// <summary>
		/// Emits every instruction and owns the registers; created in Initialize with the
		/// DP-addressing flag read in Setup, so Setup must come first for that flag to take effect.
		/// </summary>
		private CPUTIC28x _cpu;
		/// <summary>
		/// Set from the target settings; when true, REAL arithmetic and comparisons go to
		/// GenerateOperatorFPU instead of helper calls.
		/// </summary>
		private bool _bFPU = false;
		/// <summary>
		/// When true, absolute variables are reached through RegDP and the area start address
		/// instead of a global data pointer.
		/// </summary>
		private bool _bDPRegisterAddressing = false;
		/// <summary>
		/// Mirrors bKeepCompileInformation for the current POU; all source-text comments are
		/// appended only while it is true.
		/// </summary>
		private bool _bKeepCodeList = false;
		/// <summary>
		/// Start of the scratch area within the current frame, equal to the signature's CalleeSize;
		/// call results that are aggregates are copied to this offset plus the call's own
		/// ScratchOffset.
		/// </summary>
		private int _nScratchOffset;
		/// <summary>
		/// Jump target of EXIT inside the innermost loop; each loop saves the outer value, sets its
		/// own, and restores the outer one after its body, so nested loops unwind correctly.
		/// </summary>
		private string _stExitLabel;
		/// <summary>
		/// Jump target of CONTINUE, handled like _stExitLabel: WHILE uses its condition label,
		/// REPEAT its condition label and FOR its increment label.
		/// </summary>
		private string _stContinueLabel;

		/// <summary>
		/// One Attributes set per nesting level of generation. A caller pushes a fresh set, lets
		/// the adapter generate a child, reads anything the child left on TopOfStack (such as
		/// FPURegister), then pops. Generate clears it per POU and asserts it is empty at the end.
		/// </summary>
		private System.Collections.Generic.Stack<Attributes> _stackAttributes = 
			new System.Collections.Generic.Stack<Attributes>();

		private ICodeAdapter2 Adapter
		{
			get
			{
				return _adapter;
			}
		}

		private IScope Scope
		{
			get
			{
				return _scope;
			}
		}

		public bool FPU
		{
			get
			{
				return _bFPU;
			}
		}

		/*
		 * Sets the Access mode for an expression. Usually this is done
		 * automatically in the adapter but there are some exceptions
		 * where you need to call this function e.g. bit access.
		 */
		private void SetAccessMode(IExprement expr, AccessModeFlags amf)
		{
			// Reuses the ExpressionAttribures already attached to the expression, or attaches a
			// new one, so that other attribute values such as a label survive this call.
			ExpressionAttribures ExprAttr = Adapter.GetCGAttributes(expr) as ExpressionAttribures;
			if (ExprAttr == null)
			{
				ExprAttr = new ExpressionAttribures();
				Adapter.SetCGAttributes(expr, ExprAttr);
			}
			// OverwriteAM replaces the access mode the adapter would otherwise choose for this
			// expression; GenerateBitAccess uses it to request the address of the containing
			// variable.
			ExprAttr.OverwriteAM = amf;
		}

		/// <summary>
		/// Thresholds for the compiler version reported by the version manager; each
		/// bVersionGreaterEqual property compares against one of them.
		/// </summary>
		private static System.Version s_v34500 = new System.Version(3, 4, 5, 0);
		private static System.Version s_v35000 = new System.Version(3, 5, 0, 0);
        public static System.Version s_v35100 = new System.Version(3, 5, 1, 0);
        public static System.Version s_v35210 = new System.Version(3, 5, 2, 10);
        public static System.Version s_v35340 = new System.Version(3, 5, 3, 40); 

		/// <summary>
		/// Obtained in Initialize; when it is null, every version property below returns false, so
		/// the code takes the paths meant for older versions.
		/// </summary>
		ICompilerVersionManager m_compman = null;

		public bool bVersionGreaterEqualV34500
		{
			get
			{
				if (m_compman == null) return false;
				return (System.Version)m_compman.CompilerVersionToUse() >= s_v34500;
			}
		}

		public bool bVersionGreaterEqualV35000
		{
			get
			{
				if (m_compman == null) return false;
				return (System.Version)m_compman.CompilerVersionToUse() >= s_v35000;
			}
		}

        public bool bVersionGreaterEqualV35100
        {
            get
            {
                if (m_compman == null) return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v35100;
            }
        }

        public bool bVersionGreaterEqualV35210
        {
            get
            {
                if (m_compman == null) return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v35210;
            }
        }

        public bool bVersionGreaterEqualV35340
        {
            get
            {
                if (m_compman == null) return false;
                return (System.Version)m_compman.CompilerVersionToUse() >= s_v35340;
            }
        }

		//Accessor to the upper Attributes
		private Attributes TopOfStack
		{
			get
			{
				// Returns null on an empty stack rather than throwing, so callers that dereference
				// it rely on a set having been pushed by an enclosing generator.
				if (_stackAttributes.Count == 0)
				{
					return null;
				}
				return _stackAttributes.Peek();
			}
		}

		/*
		 * Create a new set of attributes for the CG and push them on the stack
		 */
		private void PushAttributes()
		{
			Attributes a = new Attributes();
			_stackAttributes.Push(a);
		}

		/// <summary>
		/// bTopLevel marks a context whose result value is not used afterwards;
		/// Generate(IAssignmentExpression) then skips saving and restoring the accumulator around a
		/// block copy.
		/// </summary>
		private void PushAttributes(bool bTopLevel)
		{
			Attributes a = new Attributes();
			a.TopLevel = bTopLevel;
			_stackAttributes.Push(a);
		}

		/// <summary>
		/// Hands an FPU register that already holds a value down to the child, as the scalar
		/// assignment does so the store of the left-hand side can read it from TopOfStack.
		/// </summary>
		private void PushAttributes(FPURegister fpuReg)
		{
			Attributes a = new Attributes();
			a.FPURegister = fpuReg;
			_stackAttributes.Push(a);
		}

		/// <summary>
		/// Used only by GenerateConditionalJump; OptimizeJump asks comparisons and short-circuit
		/// operators to branch to stLabel themselves instead of producing a boolean value.
		/// </summary>
		private void PushAttributes(bool bOptimizeJump,
									string stLabel,
									bool bJumpIfFalse)
		{
			Attributes a = new Attributes();
			a.OptimizeJump = bOptimizeJump;
			a.Label = stLabel;
			a.JumpIfFalse = bJumpIfFalse;
			_stackAttributes.Push(a);
		}

		/*
		 * Pop a set of attributes from the stack
		 */
		private void PopAttributes()
		{
			_stackAttributes.Pop();
		}
        #endregion
		#region ICodegenerator2 Implementation

		public void Setup(ITargetSettings targetSettings)
		{
			// A null settings object leaves both flags false.
			if (targetSettings != null)
			{
				_bFPU = targetSettings.GetBoolValue(CGConstants.TRG_FPU, false);
				_bDPRegisterAddressing = targetSettings.GetBoolValue("codegenerator\\dp-register-addressing", false);
			}
		}

		public bool GetProperty(CodegeneratorProperties cgpProperty)
		{
			// Only these three properties are reported as supported; any other property answers
			// false.
			switch (cgpProperty)
			{
				case CodegeneratorProperties.ComptypeFpu:
					return true;
				case CodegeneratorProperties.ConvertToNativePou:
					return true;
				case CodegeneratorProperties.ShortCircuitEval:
					return true;
			}
			return false;
		}

		#endregion
		#region ICodegenerator Implementation

		public void Initialize(ICodeAdapter adapter, IScope globalScope)
		{
			// Looked up from the component manager; if no instance is registered, m_compman stays
			// null and all version checks return false.
			m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
			_adapter = adapter as PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter2;
			_scope = globalScope;
			// The CPU helper receives this generator too, and _bDPRegisterAddressing is fixed at
			// this point for its lifetime.
			_cpu = new CPUTIC28x(_adapter, this, _bDPRegisterAddressing);
		}

		public void StartGeneration()
		{
		}

		public void EndGeneration()
		{
			//Nothing to do here!
		}

		public bool MotorolaByteOrder
		{
			get
			{
				return false;
			}
		}

		public void Generate(ICompiledPOU cpou, bool bKeepCompileInformation)
		{
			// Generates one POU: resets per-POU state, lays out the frame, emits the prolog, loads
			// the instance pointer for methods of non-class parents, lets the adapter generate the
			// parse tree, then emits the epilog.
			_bKeepCodeList = bKeepCompileInformation;
			// Clearing here means a stack left unbalanced by a failed POU does not spill into the
			// next one.
			_stackAttributes.Clear();

			ISignature ownSignature = Adapter.FindSignature(cpou.SignatureId);
			bool bIsCallee = cpou.GetFlag(CompiledPOUFlags.PROGLOC);

			//Stack layout: |stackdata of called functions|scratch memory|local variable memory|
			//								callee size        ||   scratch size  ||   lvar size
			//nFrameSize = scratch size + lvar size

			_nScratchOffset = 0;
			int nFrameSize = 0;
			if (null != ownSignature)
			{
				// Example: CalleeSize 8 and ScratchSize 12 give a frame of 20, with scratch memory
				// starting at offset 8, matching the layout comment above.
				nFrameSize = ownSignature.CalleeSize + cpou.ScratchSize;
				_nScratchOffset = ownSignature.CalleeSize;
			}

			_stExitLabel = null;
			_cpu.StartGeneration(_bKeepCodeList, _scope);

			_cpu.GeneratePOUProlog(bIsCallee, nFrameSize, cpou);
			
			// A method whose parent signature is not a class gets its instance pointer from a slot
			// in the frame, loaded once here before the body so all instance accesses in the body
			// can use _cpu.InstancePointer.
			if (ownSignature != null && ownSignature.POUType == Operator.Method)
			{
				ISignature signature = this.Adapter.FindSignature(ownSignature.ParentSignatureId);
				if (signature != null && signature.POUType != Operator.Class)
				{
					int nOffset = this.Adapter.GetInstancePtrOffset(ownSignature);					
					// Offsets from the adapter must be even; they are halved for the CPU helpers,
					// so an offset of 6 becomes 3.
					Assert(nOffset % 2 == 0, "Invalid odd offset");
					nOffset >>= 1;
					
					ushort usWordOffset = 0;
					Register regFrame = _cpu.GetFramePointer(TypeClass.DINT, nOffset, out usWordOffset);
					_cpu.CodeLoadAux(regFrame, usWordOffset, _cpu.InstancePointer);
				}
			}

			Adapter.Generate(cpou.ParseTree);
			_cpu.GeneratePOUEpilog(bIsCallee, nFrameSize);
			_cpu.EndGeneration(cpou as ICompiledPOU5);

			Assert(_stackAttributes.Count == 0, "Attributstack not clear!");
		}
		#endregion

        #region Expressions

		public void GenerateLiteral(ILiteralExpression literalexp)
		{
			// Both literal paths funnel into LoadLiteral with the dereferenced type class, which
			// decides between string, two-register, FPU and single-accumulator loading.
			LoadLiteral(literalexp.LiteralValue,
						((IExpression)literalexp).Type.DeRefType.Class);
		}

		public void GenerateVarConstant(IVariableExpression varexp,
										ILiteralValue literal)
		{
			LoadLiteral(literal, varexp.Type.DeRefType.Class);
		}

		private void LoadLiteral(ILiteralValue literal, TypeClass tc)
		{
			if (literal.KindOf == KindOfLiteral.String)
			{
				ICodeAdapter5 adapter5 = Adapter as ICodeAdapter5;
				if (adapter5 != null && bVersionGreaterEqualV34500)
				{
					byte[] bytes = adapter5.GetStringBytes(literal.String, tc, MotorolaByteOrder, 2);
					_cpu.CodeLoadConstant(literal.String, bytes, tc);
				}
				else
				{
					_cpu.CodeLoadConstant(literal.String, tc);
				}
				return;
			}

			// GetNumericLiteral clears the union first, so unused upper bytes are zero; a literal
			// kind it does not handle leaves the value 0.
			Int64Union un = new Int64Union();
			GetNumericLiteral(literal, tc, ref un);
			if (Use2Reg(tc))
			{
				//REAL or LREAL
				if(un.m_ulong == 0)
				{
					_cpu.CodeZAPA();
					return;
				}
				// m_uint0 goes to AccuP and m_uint1 to Accu, the same register split
				// LoadStoreVariable uses, where AccuP is stored at the base offset and Accu two
				// words above it.
				_cpu.CodeLoadConstant(AccuP, un.m_uint0);
				_cpu.CodeLoadConstant(Accu, un.m_uint1);
			}
			else if (UseFPU(tc))
			{
				// The value lives in a newly allocated FPU register recorded on the current
				// attribute set, where the caller picks it up before popping.
				TopOfStack.FPURegister = _cpu.AllocateFPURegister();
				_cpu.CodeLoadFPUConstant(TopOfStack.FPURegister, un.m_uint0);
			}
			else
			{
				_cpu.CodeLoadConstant(Accu, un.m_uint0);
			}
		}

		public void GenerateVarAbsolut(IVariableExpression varexp,
										int iArea,
										int nAddress,
										IIndexInfo indexinfo,
										ICompiledType ctype,
										int nTypeSize,
										IAccessMode am)
		{
			// Absolute addresses must be non-negative and even; the address is halved, so 40
			// becomes 20.
			Assert(nAddress >= 0 && nAddress % 2 ==0, "Invalid address");
			nAddress >>= 1;
			ushort usWordOffset = 0;
			Register regBase = null;
			// With an index, the scaled index is left in Accu and true is returned; the value to
			// write, if any, was pushed before the index was computed.
			bool bDeRef = HandleIndexPreLoad(indexinfo, am);

			if (_bDPRegisterAddressing)
			{
				//bDPRegisterAddressing -> use the DP-Register instead of VarAbsolut
				int nFixAddress = GetAreaStartAddress(iArea) + nAddress;
				if (!bDeRef)
				{
					// Without an index the access goes straight through RegDP; with an index a
					// base pointer at the fixed address is needed so the index can be added.
					LoadStoreVariableWithDP(am, ctype.Class, nFixAddress);
					return;
				}
				regBase = _cpu.GetGlobalDataPointer(nFixAddress);
			}
			else
			{
				regBase = _cpu.GetGlobalDataPointer(ctype.Class,
													nAddress,
													iArea,
													out usWordOffset);
			}

			if (bDeRef)
			{
				RegTemp.Use();
				_cpu.CodeMove(regBase, RegTemp);
				_cpu.CodeOperatorAux(Operator.Plus, RegTemp, TypeClass.DINT);
				HandleIndexPostLoad(indexinfo, am);
				regBase = RegTemp;
			}
			LoadStoreVariable(am, ctype.Class, regBase, usWordOffset);
			if (bDeRef)
			{
				// Only RegTemp was reserved here; a base returned by GetGlobalDataPointer is left
				// alone.
				regBase.Free();
			}
		}

		public void GenerateDirectAddress(IAddressExpression addr,
											int iArea,
											int nAddress,
											ICompiledType ctype,
											int nTypeSize,
											IAccessMode am)
		{
			GenerateVarAbsolut(null, iArea, nAddress, null, ctype, nTypeSize, am);
		}

		public void GenerateVarRelative(IVariableExpression varexp,
										int nOffset,
										IIndexInfo indexinfo,
										ICompiledType ctype,
										int nTypeSize,
										IAccessMode am)
		{
			// Frame or stack offset, halved in the same way as absolute addresses, so -4 becomes
			// -2.
			Assert(nOffset % 2 == 0, "Invalid odd offset");
			nOffset >>= 1;
			ushort usWordOffset = 0;
			Register regBase = null;
			bool bDeRef = HandleIndexPreLoad(indexinfo, am);

			// The StackPtr access mode addresses relative to the stack pointer rather than the
			// frame pointer.
			if (am.GetAccessMode(AccessModeFlags.StackPtr))
			{
				//Only makes sense for VAR_TEMP inout's, otherwise nOffset=0
				Assert(nOffset <= 0, "Unexpected offset");
				if (bDeRef)
				{
					RegTemp.Use();
					// For an indexed access the stack pointer itself is copied to RegTemp and the
					// scaled index added, so the halved offset is not applied in this branch.
					_cpu.CodeMoveSPTo(RegTemp);
					_cpu.CodeOperatorAux(Operator.Plus, RegTemp, TypeClass.DINT);
					HandleIndexPostLoad(indexinfo, am);
					regBase = RegTemp;
				}
				else
				{
					regBase = _cpu.GetStackPointer(ctype.Class,
													nOffset,
													out usWordOffset);
				}
			}
			else
			{
				// All other relative variables are addressed through the frame pointer, which may
				// return a word offset to apply in LoadStoreVariable.
				regBase = _cpu.GetFramePointer(ctype.Class,
												nOffset,
												out usWordOffset);
				if (bDeRef)
				{
					RegTemp.Use();
					_cpu.CodeMove(regBase, RegTemp);
					_cpu.CodeOperatorAux(Operator.Plus, RegTemp, TypeClass.DINT);
					HandleIndexPostLoad(indexinfo, am);
					regBase = RegTemp;
				}
			}
			LoadStoreVariable(am, ctype.Class, regBase, usWordOffset);
			if (bDeRef)
			{
				regBase.Free();
			}
		}

		public bool GenerateInstanceAccess(IDeRefAccessExpression deref, int nOffset,
												IIndexInfo indexinfo, ICompiledType ctype,
												IAccessMode am)
		{
			Assert(nOffset % 2 == 0, "Invalid odd offset");
			nOffset >>= 1;
			bool bDeRef = HandleIndexPreLoad(indexinfo, am);
			ushort usWordOffset = 0;
			// Members of the current instance are addressed from the instance pointer with the
			// halved member offset; the index handling matches GenerateVarRelative.
			Register regBase = _cpu.GetInstancePointer(ctype.Class, nOffset,
														out usWordOffset);
			if (bDeRef)
			{
				RegTemp.Use();
				_cpu.CodeMove(regBase, RegTemp);
				_cpu.CodeOperatorAux(Operator.Plus, RegTemp, TypeClass.DINT);
				HandleIndexPostLoad(indexinfo, am);
				regBase = RegTemp;
			}
			LoadStoreVariable(am, ctype.Class, regBase, usWordOffset);
			if (bDeRef)
			{
				regBase.Free();
			}
			return true;
		}

		public bool Generate(IDeRefAccessExpression deref, int nOffset,
								IIndexInfo indexinfo, ICompiledType ctype,
								IAccessMode am)
		{
			// Dereferenced access: the base expression is generated into Accu as an address, and
			// index and member offset are added into RegTemp, which becomes the base for the load
			// or store.
			bool bDeRef = HandleIndexPreLoad(indexinfo, am);
			if (bDeRef)
			{
				RegTemp.Use();
				_cpu.CodeMove(Accu, RegTemp);
			}
			else if (am.GetAccessMode(AccessModeFlags.Write) ||
					am.GetAccessMode(AccessModeFlags.Set) ||
					am.GetAccessMode(AccessModeFlags.Reset))
			{
				_cpu.CodePush(Accu);
			}
			
			PushAttributes();
			Adapter.Generate(deref.Base);
			PopAttributes();
						
			if (bDeRef)
			{
				// Index in RegTemp plus base address in Accu gives the element address in RegTemp.
				_cpu.CodeOperatorAux(Operator.Plus, RegTemp, TypeClass.DINT);
			}
			else
			{
				RegTemp.Use();
				_cpu.CodeMove(Accu, RegTemp);
			}
			// Unlike the other access paths, nOffset is not halved on entry; the shift happens
			// here, so a member offset of 8 adds 4 to the address.
			if (nOffset != 0)
			{
				_cpu.CodeLoadConstant(Accu, (uint)(nOffset >> 1));
				_cpu.CodeOperatorAux(Operator.Plus, RegTemp, TypeClass.DINT);
			}
			if (bDeRef)
			{
				// Restores the pushed write value only now, after Accu was used for the offset
				// constant.
				HandleIndexPostLoad(indexinfo, am);
			}
			else if (am.GetAccessMode(AccessModeFlags.Write) || 
						am.GetAccessMode(AccessModeFlags.Set) ||
						am.GetAccessMode(AccessModeFlags.Reset))
			{
				_cpu.CodePop(Accu);
			}
			
			LoadStoreVariable(am, ctype.Class, RegTemp, 0);
			RegTemp.Free();			
			return true;
		}

		public void GenerateBitAccess(IExpression varexp, ICompiledType ctype,
										IAccessMode am, int nBitNr)
		{
			// For a write, the value to store is moved out of Accu into RegData because generating
			// the containing variable overwrites Accu.
			if (IsWriteMode(am))
			{
				RegData.Use();
				_cpu.CodeMove(Accu, RegData);
			}
			// The containing variable is generated as a read of its address, so Accu holds a
			// pointer for CodeBitAccess.
			SetAccessMode(varexp, AccessModeFlags.Read | AccessModeFlags.Address);

			PushAttributes();
			Adapter.Generate(varexp);
			PopAttributes();
			
			CodeBitAccess(am, ctype.DeRefType.Class, nBitNr);
			if (IsWriteMode(am))
			{
				_cpu.CodeMove(RegData, Accu);
				RegData.Free();
			}
		}

		private void CodeBitAccess(IAccessMode am, TypeClass tc, int nBitNr)
		{
			// The bit number is reduced modulo the bit width of the type; with a size of 2 the
			// width is 16, so bit 17 becomes bit 1.
			int nLen = GetTypeSize(tc);
			if (nLen > 1)
			{
				nBitNr %= (nLen * 8);
			}
			else
			{
				Assert(false, "Bitoperation on invalid size");
			}
			RegTemp.Use();
			// RegTemp holds the address of the containing variable for the bit instruction.
			_cpu.CodeMove(Accu, RegTemp);
			if (am.GetAccessMode(AccessModeFlags.Read))
			{
				_cpu.CodeReadBit(RegTemp, nBitNr);
				RegTemp.Free();
			}
			else if (am.GetAccessMode(AccessModeFlags.Set) ||
						am.GetAccessMode(AccessModeFlags.Reset) ||
						am.GetAccessMode(AccessModeFlags.Write))
			{
				string stEnd = Adapter.MakeUniqueLabel("SR_END");
				// The value to write comes back from RegData and is tested; zero jumps to stEnd.
				_cpu.CodeMove(RegData, Accu);
				_cpu.CodeTestAcc();
				_cpu.CodeJump(TICondition.EQ, stEnd);
				// Set and Reset change the bit only when the value is non-zero; Write sets it on
				// non-zero and clears it on zero via the second branch at stEnd.
				if (am.GetAccessMode(AccessModeFlags.Set))
				{
					_cpu.CodeWriteBit(RegTemp, nBitNr, true);
					_cpu.DefineLabel(stEnd);
				}
				else if (am.GetAccessMode(AccessModeFlags.Reset))
				{
					_cpu.CodeWriteBit(RegTemp, nBitNr, false);
					_cpu.DefineLabel(stEnd);
				}
				else if (am.GetAccessMode(AccessModeFlags.Write))
				{
					_cpu.CodeWriteBit(RegTemp, nBitNr, true);
					string stWriteEnd = Adapter.MakeUniqueLabel("WRITE_END");
					_cpu.CodeJump(stWriteEnd);
					_cpu.DefineLabel(stEnd);
					_cpu.CodeWriteBit(RegTemp, nBitNr, false);
					_cpu.DefineLabel(stWriteEnd);
				}
				else
				{
					Assert(false, "Invalid bit access mode");
				}
				RegTemp.Free();
			}
			else
			{
				Assert(false, "Unknown bit access");
			}
		}

		public int StackDisplacement
		{
			get
			{
				return -12;
			}
		}

		public int ParameterDisplacement
		{
			get
			{
				return 0;
			}
		}

		private bool IsLikeScalar(ICompiledType type)
		{
			// Answers false when the adapter does not implement ICodeAdapter4, so such aggregates
			// are then treated as non-scalar.
			if (!(this.Adapter is PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter4))
			{
				return false;
			}

			PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter4 adapter = this.Adapter as PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter4;
			return adapter.IsLikeScalar(type);
		}
		#endregion

		#region Call
		public void GenerateCallInstanceAccess(PELTELOR.ElreVia.Core.LanguageModel.ICallInstanceExpression callinstexp)
		{
			// The write side runs first, when the instance assignment is generated: the instance
			// pointer from Accu is parked in RegTemp2 and recorded on the expression. The read
			// side later moves that same register back into Accu, and GenerateCall2 frees it after
			// the call.
			if (callinstexp.WriteAccess)
			{
				_cpu.RegTemp2.Use();
				_cpu.CodeMove(_cpu.Accu, _cpu.RegTemp2);
				callinstexp.IntermediateValueLocation.ValueLocation = _cpu.RegTemp2;
			}
			else
			{
				Register temp = (Register)callinstexp.IntermediateValueLocation.ValueLocation;
				_cpu.CodeMove(temp, _cpu.Accu);
			}
		}

		public void GenerateCall2(PELTELOR.ElreVia.Core.LanguageModel.ICallExpression call, ISignature signToCall, KindOfCall calltype, IExpression expCallTarget, IAssignmentExpression expInstanceAssignment)
		{
			// Only instance-like calls with a separate instance assignment take this path;
			// everything else uses GenerateCall.
			if (expInstanceAssignment == null || calltype == KindOfCall.FunctionCall)
			{
				GenerateCall(call, signToCall, calltype, expCallTarget);
				return;
			}

			if (this._bKeepCodeList)
			{
				this.AppendComment(call.ToString());
			}
			string label = null;
			// A conditional call jumps past the whole call to label when the condition is false;
			// the label is defined at the end.
			if (call.Condition != null)
			{
				label = this.Adapter.MakeUniqueLabel(this.Adapter.GetOperatorText(Operator.Jump));
				this.GenerateConditionalJump(call.Condition, label, true);
			}
			bool retAddress = signToCall.GetFlag(SignatureFlag.UsesRetAddress);

			// Generating the assignment stores the instance pointer into RegTemp2 via
			// GenerateCallInstanceAccess; the register is read back from the expression so it can
			// be freed after the call.
			this.PushAttributes();
			this.Adapter.Generate(expInstanceAssignment);
			ICallInstanceExpression callinst = expInstanceAssignment.LValue as ICallInstanceExpression;
			Register tempInstancePointer = (Register)callinst.IntermediateValueLocation.ValueLocation;
			this.PopAttributes();

			switch (calltype)
			{
				case (PELTELOR.ElreVia.Core.LanguageModel.KindOfCall.InstanceCall):
				case (PELTELOR.ElreVia.Core.LanguageModel.KindOfCall.Method):
				case (PELTELOR.ElreVia.Core.LanguageModel.KindOfCall.FuncBlockOut):
				{
					// Reserves the callee's signature size on the stack for its parameters and
					// outputs; CodeClearStack releases the same amount after the result is read.
					_cpu.CodeAllocateStack(signToCall.Size);

					for (int nArg = 0; nArg < call.InputAssigns.Length; nArg++)
					{
						// Each input assignment is a top-level statement-like context, so any FPU
						// register it leaves is freed immediately.
						this.PushAttributes(true);
						Adapter.Generate(call.InputAssigns[nArg]);
						FreeLeftOverRegister();
						this.PopAttributes();
					}

					//Assign the InstancePointer Register (RegXAR4)
					if (_bKeepCodeList)
					{
						AppendComment(expCallTarget.ToString());
					}
					this.PushAttributes();
					Adapter.Generate(expCallTarget);
					this.PopAttributes();
					
					// The call target address is in Accu from the preceding generation.
					_cpu.CodeCall(Accu, retAddress, signToCall.Size);
					_cpu.DefineBreakpoint(call);

					for (int nArg = 0; nArg < call.OutputAssigns.Length; nArg++)
					{
						this.PushAttributes(true);
						Adapter.Generate(call.OutputAssigns[nArg]);
						FreeLeftOverRegister();
						this.PopAttributes();
					}

					//Get Result value and store it
					if (signToCall.Outputs.Length >= 1)
					{
						IVariable v = signToCall.Outputs[0] as IVariable;
						TypeClass tcIndirect = v.CompiledType.Class;
						if (bVersionGreaterEqualV35340 && tcIndirect != TypeClass.REFERENCE)
						{
							tcIndirect = v.CompiledType.DeRefType.Class;
						}
						TypeClass tcDirect = v.CompiledType.DeRefType.Class;
						// Aggregates that the adapter treats as scalar-like are moved as a single
						// DWORD instead of being block-copied.
						if (!Adapter.IsScalar(tcIndirect) && IsLikeScalar(v.CompiledType))
						{
							tcIndirect = TypeClass.DWORD;
							tcDirect = TypeClass.DWORD;
						}
						int nOffset = v.DataLocation.Offset;
						Assert(nOffset % 2 == 0, "Invalid odd offset");
						nOffset >>= 1;
						// Aggregate results are copied from the callee's output slot (stack
						// pointer plus nOffset) into the caller's scratch area (frame pointer plus
						// _nScratchOffset plus call.ScratchOffset), because the callee's stack
						// space is released right after.
						if (!Adapter.IsScalar(tcIndirect))
						{
							//Aggregate type defined e.g. STRING or OCTET_STRING. Copy the data to the scratch area of the caller.
							ushort usWordOffsetScratch = 0;
							Register regScratch = _cpu.GetStackPointer(TypeClass.DINT, nOffset, out usWordOffsetScratch);
							_cpu.CodeLoadAddress(regScratch, usWordOffsetScratch);

							RegData.Use();
							_cpu.CodeMove(Accu, RegData);

							ushort usWordOffsetCalleeScratch = 0;
							int nScratchOffset = this._nScratchOffset + call.ScratchOffset; //caller._nScratchOffset + offset on the scratch area.
							Assert(nScratchOffset % 2 == 0, "Invalid odd offset");
							nScratchOffset >>= 1;
							Register regCalleeScratch = _cpu.GetFramePointer(TypeClass.DINT, nScratchOffset, out usWordOffsetCalleeScratch);
							_cpu.CodeLoadAddress(regCalleeScratch, usWordOffsetCalleeScratch);

							RegTemp.Use();
							_cpu.CodeMove(Accu, RegTemp);

							uint uiSize = (uint)v.CompiledType.DeRefType.DeRefType.Size(Scope);
							// CodeMemcopy takes the source first, as in the assignment copy; Accu
							// still holds the scratch address and is saved around the copy so that
							// address remains the value of the call.
							_cpu.CodePush(Accu);
							_cpu.CodeMemcopy(RegData, RegTemp, uiSize, tcIndirect);
							_cpu.CodePop(Accu);
							RegTemp.Free();
							RegData.Free();
						}
						else
						{
							ushort usWordOffset = 0;
							Register regData = _cpu.GetStackPointer(tcIndirect, nOffset, out usWordOffset);

							if (tcIndirect == TypeClass.REFERENCE)
							{
								_cpu.CodeLoadAcc(TypeClass.DWORD, regData, usWordOffset);
							}
							else if (Use2Reg(tcIndirect))
							{
								// The two halves are read from offset and offset+2, so the slot
								// must start exactly at the pointer.
								Assert(usWordOffset == 0, "Invalid offset for 64 bit data types");
								_cpu.CodeLoadAux(regData, usWordOffset, AccuP);
								_cpu.CodeLoadAcc(TypeClass.DWORD, regData, (ushort)(usWordOffset + 2));
							}
							else if (UseFPU(tcIndirect))
							{
								FPURegister r = _cpu.AllocateFPURegister();
								_cpu.CodeLoadFPU(tcIndirect, regData, usWordOffset, r);
								TopOfStack.FPURegister = r;
							}
							else
							{
								_cpu.CodeLoadAcc(tcDirect, regData, usWordOffset);
							}
						}
					}

					_cpu.CodeClearStack(signToCall.Size, false);
					break;
				}
					
			}

			// Released only after the call, since GenerateCallInstanceAccess left the instance
			// pointer in this register for the whole sequence.
			tempInstancePointer.Free();
			if (label != null)
			{
				_cpu.DefineLabel(label);
			}
		}

		public void GenerateCall(ICallExpression call, ISignature signToCall,
									KindOfCall calltype, IExpression expCallTarget)
		{
			// Same sequence as the instance branch of GenerateCall2, without a separate instance
			// assignment; a FunctionCall passes no stack size and reads its results only through
			// the output assignments.
			if (this._bKeepCodeList)
			{
				this.AppendComment(call.ToString());
			}
			string label = null;
			if (call.Condition != null)
			{
				label = Adapter.MakeUniqueLabel(Adapter.GetOperatorText(Operator.Jump));
				this.GenerateConditionalJump(call.Condition, label, true);
			}
			bool retAddress = signToCall.GetFlag(SignatureFlag.UsesRetAddress);
			switch (calltype)
			{
				case KindOfCall.FunctionCall:
				{
					//Copy the arguments into the variables
					for (int nArg = 0; nArg < call.InputAssigns.Length; nArg++)
					{
						this.PushAttributes(true);
						Adapter.Generate(call.InputAssigns[nArg]);
						this.FreeLeftOverRegister();
						this.PopAttributes();
					}

					//Call Function
					if (this._bKeepCodeList)
					{
						AppendComment(expCallTarget.ToString());
					}

					this.PushAttributes();
					Adapter.Generate(expCallTarget);
					this.PopAttributes();
					
					// A size of 0 tells CodeCall that no stack area was allocated for this call.
					_cpu.CodeCall(Accu, retAddress, 0);
					_cpu.DefineBreakpoint(call);

					//Get Result value and store it
					for (int nArg = 0; nArg < call.OutputAssigns.Length; nArg++)
					{
						this.PushAttributes(true);
						Adapter.Generate(call.OutputAssigns[nArg]);
						this.FreeLeftOverRegister();
						this.PopAttributes();
					}
					break;
				}
				case KindOfCall.InstanceCall:
				case KindOfCall.Method:
				case KindOfCall.FuncBlockOut:
				{
					// Instance, method and output-access calls follow the same steps as in
					// GenerateCall2: allocate the parameter area, assign inputs, load the target,
					// call, copy outputs, read the first output as the result, and release the
					// area.
					_cpu.CodeAllocateStack(signToCall.Size);

					for (int nArg = 0; nArg < call.InputAssigns.Length; nArg++)
					{
						this.PushAttributes(true);
						Adapter.Generate(call.InputAssigns[nArg]);
						FreeLeftOverRegister();
						this.PopAttributes();
					}

					//Assign the InstancePointer Register (RegXAR4)
					if (_bKeepCodeList)
					{
						AppendComment(expCallTarget.ToString());
					}
					this.PushAttributes();
					Adapter.Generate(expCallTarget);
					this.PopAttributes();
					
					_cpu.CodeCall(Accu, retAddress, signToCall.Size);
					_cpu.DefineBreakpoint(call);

					for (int nArg = 0; nArg < call.OutputAssigns.Length; nArg++)
					{
						this.PushAttributes(true);
						Adapter.Generate(call.OutputAssigns[nArg]);
						FreeLeftOverRegister();
						this.PopAttributes();
					}

					//Get Result value and store it
					if (signToCall.Outputs.Length >= 1)
					{
						IVariable v = signToCall.Outputs[0] as IVariable;
						TypeClass tcIndirect = v.CompiledType.Class;
						if (bVersionGreaterEqualV35340 && tcIndirect != TypeClass.REFERENCE)
						{
							tcIndirect = v.CompiledType.DeRefType.Class;
						}
						TypeClass tcDirect = v.CompiledType.DeRefType.Class;
						if (!Adapter.IsScalar(tcIndirect) && IsLikeScalar(v.CompiledType))
						{
							tcIndirect = TypeClass.DWORD;
							tcDirect = TypeClass.DWORD;
						}
						int nOffset = v.DataLocation.Offset;
						Assert(nOffset % 2 == 0, "Invalid odd offset");
						nOffset >>= 1;
						if (!Adapter.IsScalar(tcIndirect))
						{
							//Aggregate type defined e.g. STRING or OCTET_STRING. Copy the data to the scratch area of the caller.
							ushort usWordOffsetScratch = 0;
							Register regScratch = _cpu.GetStackPointer(TypeClass.DINT, nOffset, out usWordOffsetScratch);
							_cpu.CodeLoadAddress(regScratch, usWordOffsetScratch);

							RegData.Use();
							_cpu.CodeMove(Accu, RegData);

							ushort usWordOffsetCalleeScratch = 0;
							// Example: _nScratchOffset 8 and call.ScratchOffset 4 give 12, halved
							// to word offset 6 from the frame pointer.
							int nScratchOffset = this._nScratchOffset + call.ScratchOffset; //caller._nScratchOffset + offset on the scratch area.
							Assert(nScratchOffset % 2 == 0, "Invalid odd offset");
							nScratchOffset >>= 1;
							Register regCalleeScratch = _cpu.GetFramePointer(TypeClass.DINT, nScratchOffset, out usWordOffsetCalleeScratch);
							_cpu.CodeLoadAddress(regCalleeScratch, usWordOffsetCalleeScratch);

							RegTemp.Use();
							_cpu.CodeMove(Accu, RegTemp);

							uint uiSize = (uint)v.CompiledType.DeRefType.DeRefType.Size(Scope);
							_cpu.CodePush(Accu);
							_cpu.CodeMemcopy(RegData, RegTemp, uiSize, tcIndirect);
							_cpu.CodePop(Accu);
							RegTemp.Free();
							RegData.Free();
						}
						else
						{
							ushort usWordOffset = 0;
							Register regData = _cpu.GetStackPointer(tcIndirect, nOffset, out usWordOffset);

							if (tcIndirect == TypeClass.REFERENCE)
							{
								_cpu.CodeLoadAcc(TypeClass.DWORD, regData, usWordOffset);
							}
							else if (Use2Reg(tcIndirect))
							{
								Assert(usWordOffset == 0, "Invalid offset for 64 bit data types");
								_cpu.CodeLoadAux(regData, usWordOffset, AccuP);
								_cpu.CodeLoadAcc(TypeClass.DWORD, regData, (ushort)(usWordOffset + 2));
							}
							else if (UseFPU(tcIndirect))
							{
								FPURegister r = _cpu.AllocateFPURegister();
								_cpu.CodeLoadFPU(tcIndirect, regData, usWordOffset, r);
								TopOfStack.FPURegister = r;
							}
							else
							{
								_cpu.CodeLoadAcc(tcDirect, regData, usWordOffset);
							}
						}
					}

					_cpu.CodeClearStack(signToCall.Size, false);
					break;
				}
					
			}
			if (label != null)
			{
				_cpu.DefineLabel(label);
			}
		}
        #endregion

        #region Statements
		public bool Generate(IEmptyStatement empty)
		{
			// Returns false to report that no code was generated for the empty statement.
			return false;
		}

		public void Generate(ISequenceStatement seq)
		{
			IStatement[] m_statements = seq.Statements;
			foreach (IStatement statsub in m_statements)
			{
				// CheckRegister before and after each statement checks register usage at statement
				// boundaries, where no scratch register may still be reserved.
				this._cpu.CheckRegister();
				this.PushAttributes();
				// A breakpoint position is recorded for each statement before its code.
				_cpu.DefineBreakpoint(statsub);
				Adapter.Generate(statsub);
				this.FreeLeftOverRegister();
				PopAttributes();
				this._cpu.CheckRegister();
			}
		}

		public bool Generate(IWhileStatement whilst)
		{
			//generate comment containing statement text if source option enabled
			if(_bKeepCodeList)
			{
				string stWHILEOperator = Adapter.GetOperatorText(Operator.WHILE);
				string stComment = string.Format("{0} ({1}) DO", stWHILEOperator, whilst.Condition.ToString());
				AppendComment(stComment);
			}

			// The condition label is defined at the loop head; the condition jumps to the end
			// label when false, and the body ends with a jump back to the head.
			string stConditionLabel = _cpu.DefineLabel(Adapter.MakeUniqueLabel("WHILE"));
			string stEndLabel = Adapter.MakeUniqueLabel("END_WHILE");
			GenerateConditionalJump(whilst.Condition, stEndLabel, true);

			// Saves the enclosing loop's targets so EXIT and CONTINUE inside this body reach this
			// loop, and restores them afterwards.
			string _stPreExitLabel = _stExitLabel;
			_stExitLabel = stEndLabel;

			string _stPreContinueLabel = _stContinueLabel;
			_stContinueLabel = stConditionLabel;

			PushAttributes();
			Adapter.Generate(whilst.Controlled);
			PopAttributes();

			_stExitLabel = _stPreExitLabel;
			_stContinueLabel = _stPreContinueLabel;

			_cpu.CodeJump(stConditionLabel);
			_cpu.DefineLabel(stEndLabel);
			if (_bKeepCodeList)
			{
				string stEND_WHILEOperator = Adapter.GetOperatorText(Operator.EndWhile);
				AppendComment(stEND_WHILEOperator);
			}
			return true;
		}

		public bool Generate(IRepeatStatement repeat)
		{
			//generate comment containing statement text if source option enabled
			if(_bKeepCodeList)
			{
				string stREPEATOperator = Adapter.GetOperatorText(Operator.REPEAT);
				AppendComment(stREPEATOperator);
			}
			// The body runs first from stBeforeLabel; the condition jumps back there while it is
			// false, so a true condition falls through to the end label.
			string stBeforeLabel = _cpu.DefineLabel(Adapter.MakeUniqueLabel("REPEAT"));
			string stConditionLabel = Adapter.MakeUniqueLabel("REPEAT__COND");

			string stUNTILOperator = Adapter.GetOperatorText(Operator.EndRepeat);
			string stEndLabel = Adapter.MakeUniqueLabel(stUNTILOperator);

			string _stPreExitLabel = _stExitLabel;
			_stExitLabel = stEndLabel;

			string _stPreContinueLabel = _stContinueLabel;
			// CONTINUE in a REPEAT goes to the condition test, not to the top of the body.
			_stContinueLabel = stConditionLabel;

			PushAttributes();
			Adapter.Generate(repeat.Controlled);
			PopAttributes();

			_stExitLabel = _stPreExitLabel;
			_stContinueLabel = _stPreContinueLabel;

			if(_bKeepCodeList)
			{
				string stUntil = string.Format("{0} ({1})",
					Adapter.GetOperatorText(Operator.UNTIL),
					repeat.Condition.ToString());
				AppendComment(stUntil);
			}

			_cpu.DefineBreakpoint(repeat.Condition);
			_cpu.DefineLabel(stConditionLabel);
			GenerateConditionalJump(repeat.Condition, stBeforeLabel, true);

			if (_bKeepCodeList)
			{
				AppendComment(stUNTILOperator);
			}

			_cpu.DefineLabel(stEndLabel);
			return true;
		}

		public bool Generate(IForStatement forloop)
		{
			//generate comment containing statement text if source option enabled
			string stFOROperator = Adapter.GetOperatorText(Operator.FOR);
			string stENDFOROperator = Adapter.GetOperatorText(Operator.EndFor);

			if(_bKeepCodeList)
			{
				string stFor = string.Format("{0} {1} TO {2} BY {3} DO",
					stFOROperator,
					forloop.CounterStart.ToString(),
					forloop.UpperBound.ToString(),
					(forloop.By != null) ? forloop.By.ToString() : string.Empty);
				AppendComment(stFor);
			}
			PushAttributes();
			// The counter start assignment is generated once before the loop head.
			Adapter.Generate(forloop.CounterStart);
			this.FreeLeftOverRegister();
			PopAttributes();

			string stEndFor = Adapter.MakeUniqueLabel(stENDFOROperator);
			string stIncrement = Adapter.MakeUniqueLabel(stFOROperator + "__COUNT");
			string stCond = _cpu.DefineLabel(Adapter.MakeUniqueLabel(stFOROperator));

			_cpu.DefineBreakpoint(forloop.UpperBound);
			// The loop is left when forloop.Condition is false; the adapter supplies the complete
			// condition, including the upper bound comparison.
			GenerateConditionalJump(forloop.Condition, stEndFor, true);

			string stPreExitLabel = _stExitLabel;
			_stExitLabel = stEndFor;

			string stPreContinueLabel = _stContinueLabel;
			// CONTINUE jumps to the increment so the counter still advances.
			_stContinueLabel = stIncrement;

			PushAttributes();
			Adapter.Generate(forloop.Controlled);
			PopAttributes();
			_stExitLabel = stPreExitLabel;
			_stContinueLabel = stPreContinueLabel;

			_cpu.DefineLabel(stIncrement);
			
			if(forloop.By != null)
			{
				_cpu.DefineBreakpoint(forloop.By);
			}

			PushAttributes();
			// forloop.Counter generates the increment, after which control returns to the
			// condition at stCond.
			Adapter.Generate(forloop.Counter);
			this.FreeLeftOverRegister();
			PopAttributes();

			_cpu.CodeJump(stCond);
			_cpu.DefineLabel(stEndFor);

			if(_bKeepCodeList)
			{
				AppendComment(stENDFOROperator);
			}
			return true;
		}

		public bool Generate(IExitStatement exit)
		{
			// AppendComment writes only while the code list is kept, so this text is not emitted
			// otherwise.
			AppendComment("EXIT");
			// An EXIT outside any loop finds no target label and triggers this assertion.
			Assert(_stExitLabel != null, "Exit label not defined!");
			_cpu.CodeJump(_stExitLabel);
			return true;
		}

		public bool Generate(IContinueStatement cont)
		{
			AppendComment("CONTINUE");
			Assert(_stContinueLabel != null, "Continue label not defined!");
			_cpu.CodeJump(_stContinueLabel);
			return true;
		}

		public bool Generate(IAssignmentExpression assign)
		{
			if(_bKeepCodeList)
			{
				string stOut = assign.ToString();
				AppendComment(stOut);
			}
			TypeClass tc = assign.LValue.Type.Class;
			// Non-scalar assignment copies memory: the right-hand address goes to RegTemp, the
			// left-hand address to RegData, and the smaller of the two sizes is copied, for
			// example 81 into 41 copies 41.
			if (!Adapter.IsScalar(tc))
			{
				PushAttributes();
				Adapter.Generate(assign.RValue);
				PopAttributes();
				RegTemp.Use();
				_cpu.CodeMove(Accu, RegTemp);

				PushAttributes();
				Adapter.Generate(assign.LValue);
				PopAttributes();
				RegData.Use();
				_cpu.CodeMove(Accu, RegData);

				uint uiSizeRVal = (uint)assign.RValue.Type.DeRefType.Size(Scope);
				uint uiSizeLVal = (uint)assign.LValue.Type.DeRefType.Size(Scope);
				if(uiSizeRVal <= uiSizeLVal)
				{
					uiSizeLVal = uiSizeRVal;
				}
				// In a top-level context nothing reads Accu after the copy, so it is pushed and
				// popped only when the assignment is part of a larger expression.
				bool bKeepAccu = TopOfStack.TopLevel;
				if (!bKeepAccu)
				{
					_cpu.CodePush(Accu);
				}
				_cpu.CodeMemcopy(RegTemp, RegData, uiSizeLVal, tc);
				if (!bKeepAccu)
				{
					_cpu.CodePop(Accu);
				}
				RegData.Free();
				RegTemp.Free();
			}
			else
			{
				//No string or any other aggregate data type
				PushAttributes();
				Adapter.Generate(assign.RValue);
				// The FPU register holding a REAL right-hand value is read from the child's
				// attributes before they are popped.
				FPURegister rvalFPUReg = TopOfStack.FPURegister;
				PopAttributes();

				// Passed down so the store of the left-hand side finds the register on TopOfStack.
				PushAttributes(rvalFPUReg);
				Adapter.Generate(assign.LValue);
				PopAttributes();

				if (rvalFPUReg != null)
				{
					// The register is left on the outer attribute set so an enclosing expression
					// can use it or FreeLeftOverRegister can release it.
					TopOfStack.FPURegister = rvalFPUReg;
				}
			}

			return true;
		}

		public int GetStatusCode()
		{
			// The character converts to its code, 99.
			return 'c';
		}

		public bool Generate(IJumpStatement gotost)
		{
			if(_bKeepCodeList)
			{
				AppendComment(gotost.ToString());
			}
			if(gotost.Condition == null)
			{
				_cpu.CodeJump(gotost.Label);
			}
			else
			{
				// bJumpIfFalse is false here, so the jump is taken when the condition is true.
				GenerateConditionalJump(gotost.Condition, gotost.Label, false);
			}
			return true;
		}

		public bool Generate(ILabelStatement label)
		{
			_cpu.DefineLabel(label.Text);
			return true;
		}

		public bool Generate(ICommentStatement comment)
		{
			// Wraps the text in the comment delimiters of the source language.
			AppendComment("(*" + comment.Text + "*)");
			return true;
		}

		public bool Generate(IPragmaStatement pragma)
		{
			return true;
		}

		public bool Generate(IExpressionStatement expstat)
		{
			this._cpu.CheckRegister();
			// An expression statement must leave the stack as it found it; the usage is compared
			// afterwards.
			int nOldUsage = this._cpu.GetStackUsage();
			// Top-level context: the expression's value is discarded, and any leftover FPU
			// register is freed after it.
			this.PushAttributes(true);
			Adapter.Generate(expstat.Expr);
			this.FreeLeftOverRegister();
			PopAttributes();
			this.Assert(nOldUsage == this._cpu.GetStackUsage(), "Stack corrupted");
			this._cpu.CheckRegister();
			return true;
		}
		#endregion

		#region Operator

		#region General
		public bool Generate(IOperatorExpression op, int[] anNestingDepths,
								ICompiledType type)
		{
			//At first check if an operation was done with a special helper function.
			string stFunctionName = "";
			TypeClass tcWithType = TypeClass.NONE;
			// Operators needing a runtime helper must have been turned into calls before reaching
			// here; the names returned are ignored and only the answer is checked.
			Assert(NeedsExternalFunctionCall(op, op.Type, ref stFunctionName, ref tcWithType) == false,
						"Operator needs external function call");

			TypeClass tcOperand0 = op.Operands[0].Type.Class;
			if (bVersionGreaterEqualV35000)
			{
				tcOperand0 = op.Operands[0].Type.DeRefType.Class;
			}

			switch (op.Code)
			{
				case Operator.AND_THEN:
				case Operator.OR_ELSE:
					GenerateShortCircuit(op, type);
					return true;
				// Operand 0 is generated into Accu before the test-and-set instruction.
				case Operator.TestAndSet:
					PushAttributes();
					Adapter.Generate(op.Operands[0]);
					PopAttributes();
					_cpu.CodeTestAndSet();
					return true;
				case Operator.UnaryPlus:
				// Unary plus and casts generate only their operand; any conversion code comes from
				// IConversionExpression.
				case Operator.Cast:
					PushAttributes();
					Adapter.Generate(op.Operands[0]);
					PopAttributes();
					return true;
				// Reads two WORDs at offsets 1 and 3 from the address in Accu and combines them as
				// (word at 3 shifted left 16) with the low word preserved through PushAL and
				// PopAL. Address and value are then pushed, operand 1 is generated, the sum is
				// formed, and the low and high words are stored back at offsets 1 and 3.
				case Operator.XADD:
				{
					//Read the 32 bit value from the address, add the operand and write it back
					PushAttributes();
					Adapter.Generate(op.Operands[0]);
					PopAttributes();

					RegData.Use();
					_cpu.CodeMove(Accu, RegData);
					_cpu.CodeLoadAcc(TypeClass.WORD, RegData, 1);
					_cpu.CodePushAL();
					_cpu.CodeLoadAcc(TypeClass.WORD, RegData, 3);
					_cpu.CodeOperatorConstAcc(Operator.SHL, TypeClass.DWORD, 16);
					_cpu.CodePopAL();
					_cpu.CodePush(RegData);
					_cpu.CodePush(Accu);

					PushAttributes();
					Adapter.Generate(op.Operands[1]);
					PopAttributes();

					// Pop order undoes the push order: first the value read from memory, then the
					// address.
					_cpu.CodePop(RegData);
					_cpu.CodeOperatorAcc(Operator.Plus, TypeClass.DINT, RegData);
					_cpu.CodePop(RegData);
					_cpu.CodeStoreAcc(TypeClass.WORD, RegData, 1);
					_cpu.CodeOperatorConstAcc(Operator.SHR, TypeClass.DINT, 16);
					_cpu.CodeStoreAcc(TypeClass.WORD, RegData, 3);
					RegData.Free();
					return true;
				}
				// MUX(K, a, b, c): K in Accu is compared with 0 for a, then 1 for b; a mismatch
				// jumps to the next candidate, and the last operand is taken without a compare, so
				// K=0 gives a, K=1 gives b and any other value gives c.
				case Operator.MUX:
				{
					PushAttributes();
					Adapter.Generate(op.Operands[0]);
					PopAttributes();

					string stEndLabel = Operator.MUX.ToString() + "_END";
					stEndLabel = Adapter.MakeUniqueLabel(stEndLabel);
					string stNextLabel = Operator.MUX.ToString() + "_NEXT";
					string stLabel = "";

					FPURegister regFPU = null;
					if (UseFPU(type.Class))
					{
						// For REAL results one register is allocated up front and every
						// candidate's value is moved into it, so the result is in the same
						// register whichever branch ran.
						regFPU = _cpu.AllocateFPURegister();
					}

					int nCount = op.Operands.Length;
					for (int i = 1; i < nCount; i++)
					{
						if (i > 1)
						{
							_cpu.DefineLabel(stLabel);
						}
						if (i < nCount - 1)
						{
							// Each compare gets its own unique label to skip to the next
							// candidate.
							stLabel = Adapter.MakeUniqueLabel(stNextLabel + i.ToString());
							TypeClass tcSwitch = tcOperand0;

							RegData.Use();
							// The selector stays in Accu across the compares; only the chosen
							// candidate overwrites it, and that branch then leaves via stEndLabel.
							_cpu.CodeLoadConstant(RegData, (uint)(i - 1));
							_cpu.CodeCompareAcc(RegData);
							RegData.Free();
							_cpu.CodeJump(_cpu.TranslateCondition(Operator.NotEqual,
								this.IsSigned(tcSwitch)), stLabel);
						}

						PushAttributes();
						Adapter.Generate(op.Operands[i]);
						FPURegister fpuReg = TopOfStack.FPURegister;
						PopAttributes();

						if (UseFPU(type.Class))
						{
							_cpu.CodeMove(fpuReg, regFPU);
							_cpu.FreeFPURegister(fpuReg);
						}

						if (i < nCount - 1)
						{
							_cpu.CodeJump(stEndLabel);
						}
					}
					_cpu.DefineLabel(stEndLabel);
					TopOfStack.FPURegister = regFPU;
					return true;
				}
				// SEL(G, IN0, IN1): CodeJump with false branches to stNextLabel when G is true,
				// giving IN1; otherwise IN0 is generated and control skips to the end.
				case Operator.SEL:
				{
					PushAttributes();
					Adapter.Generate(op.Operands[0]);
					PopAttributes();

					string stEndLabel = Operator.SEL.ToString() + "_END";
					stEndLabel = Adapter.MakeUniqueLabel(stEndLabel);

					string stNextLabel = Operator.SEL.ToString() + "_NEXT";
					stNextLabel = Adapter.MakeUniqueLabel(stNextLabel);

					_cpu.CodeJump(stNextLabel, false);
					PushAttributes();
					Adapter.Generate(op.Operands[1]);
					FPURegister fpuResult = TopOfStack.FPURegister;
					PopAttributes();

					_cpu.CodeJump(stEndLabel);
					_cpu.DefineLabel(stNextLabel);

					PushAttributes();
					Adapter.Generate(op.Operands[2]);
					FPURegister fpuReg = TopOfStack.FPURegister;
					PopAttributes();

					// The IN0 branch's FPU register is the result register; the IN1 branch moves
					// its value into it so both paths leave the result in the same register.
					if (fpuResult != null)
					{
						Assert(fpuReg != null, "Invalid SEL");
						_cpu.CodeMove(fpuReg, fpuResult);
						_cpu.FreeFPURegister(fpuReg);
						TopOfStack.FPURegister = fpuResult;
					}
					_cpu.DefineLabel(stEndLabel);
					return true;
				}
			}
			

			TypeClass tc = type.Class;
			// With an FPU, any operation with a REAL result or REAL first operand goes to
			// GenerateOperatorFPU; without one, NeedsExternalFunctionCall routes those to helpers,
			// which the assertion below relies on.
			if (_bFPU)
			{
				if (tc == TypeClass.REAL ||
					tcOperand0 == TypeClass.REAL)
				{
					GenerateOperatorFPU(op, anNestingDepths, type);
					return true;
				}
			}

			Assert(!_cpu.IsReal(tc) &&
				!_cpu.IsReal(tcOperand0), "Invalid REAL/LREAL operation");
			Assert(op.Operands.Length >= 1 &&
						op.Operands.Length <= 3, "Invalid operator");

			// 64-bit integer operands use the two-register path.
			if (IsLInteger(tcOperand0))
			{
				GenerateOperatorLInteger(op, anNestingDepths, type);
				return true;
			}

			// A two-operand operation with a small literal may be emitted with an immediate value;
			// when it returns false nothing has been generated yet.
			if (GenerateOperatorConst(op, type))
			{
				return true;
			}

			IExpression e0 = op.Operands[0];
			IExpression e1 = null;
			if (op.Operands.Length > 1)
			{
				e1 = op.Operands[1];
			}

			switch (op.Code)
			{

				case Operator.Min:
				case Operator.Max:
				case Operator.Plus:
				case Operator.Multiply:
				case Operator.AND:
				case Operator.ANDN:
				case Operator.Or:
				case Operator.ORN:
				case Operator.Xor:
				case Operator.XORN:
				case Operator.PlusReverse:
				case Operator.MultiplyReverse:
				{
					//m = m * n ==> A = A * [m] (if not: A = A * [n])
					if (anNestingDepths[0] < anNestingDepths[1])
					{
						e0 = op.Operands[1];
						e1 = op.Operands[0];
					}
					PushAttributes();
					Adapter.Generate(e0);
					PopAttributes();
					RegData.Use();
					_cpu.CodeMove(Accu, RegData);
					PushAttributes();
					Adapter.Generate(e1);
					PopAttributes();
					_cpu.CodeOperatorAcc(op.Code, tc, RegData);					
					RegData.Free();
					break;
				}
				case Operator.ROL:
				case Operator.ROR:
				case Operator.SHL:
				case Operator.SHR:
				case Operator.Minus:
				case Operator.MinusReverse:
				{
					//m = m - n ==> A = AL - [n] (if not: A = AL - [m])
					bool bUseAL = true;
					if (anNestingDepths[0] <= anNestingDepths[1])
					{
						e0 = op.Operands[1];
						e1 = op.Operands[0];
						bUseAL = false;
					}
					PushAttributes();
					Adapter.Generate(e0);
					PopAttributes();
					if (bUseAL)
					{
						_cpu.CodePush(Accu);
					}
					else
					{
						RegData.Use();
						_cpu.CodeMove(Accu, RegData);
					}
					PushAttributes();
					Adapter.Generate(e1);
					PopAttributes();
					if (bUseAL)
					{
						RegData.Use();
						_cpu.CodeMove(Accu, RegData);
						_cpu.CodePop(Accu);
					}
					// A right shift of an intermediate result first extends Accu to the operand
					// type, so bits from the calculation above the type do not get shifted in.
					if (op.Code == Operator.SHR && IsIntermediateResult(op.Operands[0]))
					{
						_cpu.CodeExtendAccu(tcOperand0);
					}
					_cpu.CodeOperatorAcc(op.Code, tcOperand0, RegData);
					RegData.Free();
					break;
				}
				case Operator.Not:
				{
					//A = A rop
					PushAttributes();
					Adapter.Generate(e0);
					PopAttributes();
					_cpu.CodeOperatorAcc(op.Code, tc, null);
					// For BOOL and BIT the complement is masked to bit 0, so TRUE (1) becomes 0
					// and FALSE becomes 1; other types pass through CodeZeroExtend for their
					// class.
					if (tc == TypeClass.BOOL || tc == TypeClass.BIT)
					{
						_cpu.CodeOperatorConstAcc(Operator.AND, tc, 1);
					}
					else
					{
						_cpu.CodeZeroExtend(tc);
					}
					break;
				}
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.GreaterEqual:
				case Operator.Greater:
				case Operator.LessEqual:
				case Operator.Less:
				case Operator.LessReverse:
				case Operator.GreaterReverse:
				case Operator.LessEqualReverse:
				case Operator.GreaterEqualReverse:
				case Operator.EqualReverse:
				case Operator.NotEqualReverse:
				{
					// Read before children are generated, from the attribute set of the caller,
					// which GenerateConditionalJump set up.
					bool bOptimize = TopOfStack.OptimizeJump;
					//m = m rop n ==> A = A [rop] [n] (if not: A = A [rop-reverse] [m])
					bool bSwapOperands = true;
					// Unless swapped, operand 0 ends in RegData and operand 1 in Accu, so the
					// comparison tests operand 1 against operand 0 and needs the mirrored
					// operator; for example a < b becomes b > a.
					if (anNestingDepths[0] < anNestingDepths[1])
					{
						e0 = op.Operands[1];
						e1 = op.Operands[0];
						bSwapOperands = false;
					}
					PushAttributes();
					Adapter.Generate(e0);
					PopAttributes();
					RegData.Use();
					_cpu.CodeMove(Accu, RegData);
					PushAttributes();
					Adapter.Generate(e1);
					PopAttributes();
					Operator op2 = op.Code;
					if (bSwapOperands)
					{
						op2 = ChangeOperand(op.Code);
					}
					// In a jump context the comparison branches directly; JumpIfFalse negates the
					// condition, and clearing Label tells GenerateConditionalJump the jump is
					// already emitted. Strings are excluded and produce a value instead.
					if (bOptimize && !IsString(tcOperand0))
					{
						_cpu.CodeCompareAcc(RegData);
						RegData.Free();
						if (TopOfStack.JumpIfFalse)
						{
							op2 = Adapter.NegateCondition(op2);
						}
						Assert(TopOfStack.Label != null, "Label not known");
						_cpu.CodeJump(_cpu.TranslateCondition(op2, IsSigned(tcOperand0)), TopOfStack.Label);
						TopOfStack.Label = null;
					}
					else
					{
						_cpu.CodeOperatorAcc(op2, tcOperand0, RegData);
						RegData.Free();
					}
					break;
				}
				case Operator.ABS:
				{
					PushAttributes();
					Adapter.Generate(e0);
					PopAttributes();
					// Unsigned values are already their own absolute value, so no code is emitted.
					if (Adapter.IsSigned(tcOperand0))
					{
						_cpu.CodeOperatorAcc(op.Code, tcOperand0, null);
					}
					break;
				}
				// LIMIT(MN, IN, MX) computes Min(MX, Max(IN, MN)); for example LIMIT(0, 15, 10)
				// gives Max 15, then Min 10.
				case Operator.LIMIT:
				{
					PushAttributes();
					Adapter.Generate(op.Operands[0]);
					PopAttributes();

					RegData.Use();
					_cpu.CodeMove(Accu, RegData);
					PushAttributes();
					Adapter.Generate(op.Operands[1]);
					PopAttributes();

					_cpu.CodeOperatorAcc(Operator.Max, tc, RegData);
					_cpu.CodeMove(Accu, RegData);
					PushAttributes();
					Adapter.Generate(op.Operands[2]);
					PopAttributes();

					_cpu.CodeOperatorAcc(Operator.Min, tc, RegData);
					RegData.Free();
					break;
				}
				default:
				{
					Assert(false, "Unknown operator");
					return false;
				}
			}
			return true;
		}
		#endregion

		#region FPU-Calculation

		//Generates the code for operation with a floating point unit.
		private void GenerateOperatorFPU(IOperatorExpression op, int[] anNestingDepths,
										ICompiledType type)
		{
			TypeClass tcOperand0 = op.Operands[0].Type.Class;
			if (bVersionGreaterEqualV35000)
			{
				tcOperand0 = op.Operands[0].Type.DeRefType.Class;
			}

			Assert(tcOperand0 == TypeClass.REAL, "Invalid FPU operation");

			IExpression e0 = op.Operands[0];
			IExpression e1 = null;
			if (op.Operands.Length > 1)
			{
				e1 = op.Operands[1];
			}

			switch (op.Code)
			{
				case Operator.Min:
				case Operator.Max:
				case Operator.Plus:
				case Operator.Minus:
				case Operator.Multiply:
				case Operator.PlusReverse:
				case Operator.MinusReverse:
				case Operator.MultiplyReverse:
				{
					// For subtraction the register holding Operands[0] always ends up as r1 and
					// Operands[1] as r0, whichever is generated first; for the commutative
					// operators the mapping just follows generation order.
					bool bSwapOperands = false;
					if (op.Code == Operator.Minus || op.Code == Operator.MinusReverse)
					{
						bSwapOperands = true;
					}
					if (anNestingDepths[0] < anNestingDepths[1])
					{
						e0 = op.Operands[1];
						e1 = op.Operands[0];
						bSwapOperands = !bSwapOperands;
					}
					FPURegister r0 = null;
					FPURegister r1 = null;

					PushAttributes();
					Adapter.Generate(e0);
					if (bSwapOperands)
					{
						r1 = TopOfStack.FPURegister;
					}
					else
					{
						r0 = TopOfStack.FPURegister;
					}
					PopAttributes();

					PushAttributes();
					Adapter.Generate(e1);
					if (bSwapOperands)
					{
						r0 = TopOfStack.FPURegister;
					}
					else
					{
						r1 = TopOfStack.FPURegister;
					}
					PopAttributes();

					// The result stays in r0, which is handed to the caller on TopOfStack; r1 is
					// released.
					_cpu.CodeOperatorFPU(op.Code, tcOperand0, r0, r1, r0);
					_cpu.FreeFPURegister(r1);
					TopOfStack.FPURegister = r0;
					break;
				}
				case Operator.LIMIT:
				{
					PushAttributes();
					Adapter.Generate(op.Operands[0]);
					FPURegister r0 = TopOfStack.FPURegister;
					PopAttributes();

					PushAttributes();
					Adapter.Generate(op.Operands[1]);
					FPURegister r1 = TopOfStack.FPURegister;
					PopAttributes();

					// Same order as the integer LIMIT: Max with the lower bound first, then Min
					// with the upper bound, reusing r0 throughout.
					_cpu.CodeOperatorFPU(Operator.Max, type.Class, r0, r1, r0);
					_cpu.FreeFPURegister(r1);

					PushAttributes();
					Adapter.Generate(op.Operands[2]);
					FPURegister r2 = TopOfStack.FPURegister;
					PopAttributes();

					_cpu.CodeOperatorFPU(Operator.Min, type.Class, r0, r2, r0);
					_cpu.FreeFPURegister(r2);
					TopOfStack.FPURegister = r0;
					break;
				}
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.GreaterEqual:
				case Operator.Greater:
				case Operator.LessEqual:
				case Operator.Less:
				case Operator.LessReverse:
				case Operator.GreaterReverse:
				case Operator.LessEqualReverse:
				case Operator.GreaterEqualReverse:
				case Operator.EqualReverse:
				case Operator.NotEqualReverse:
				{
					bool bOptimize = TopOfStack.OptimizeJump;
					//m = m rop n ==> A = A [rop] [n] (if not: A = A [rop-reverse] [m])
					bool bSwapOperands = true;
					// Unless swapped, r1 holds Operands[0] and r0 Operands[1], and the operator is
					// mirrored through ChangeOperand as in the integer comparison.
					if (anNestingDepths[0] < anNestingDepths[1])
					{
						e0 = op.Operands[1];
						e1 = op.Operands[0];
						bSwapOperands = false;
					}
					PushAttributes();
					Adapter.Generate(e0);
					FPURegister r1 = TopOfStack.FPURegister;
					PopAttributes();

					PushAttributes();
					Adapter.Generate(e1);
					FPURegister r0 = TopOfStack.FPURegister;
					PopAttributes();

					Operator op2 = op.Code;
					if (bSwapOperands)
					{
						op2 = ChangeOperand(op.Code);
					}

					if (bOptimize)
					{
						_cpu.CodeCompareFPU(r1, r0);
						if (TopOfStack.JumpIfFalse)
						{
							op2 = Adapter.NegateCondition(op2);
						}
						Assert(TopOfStack.Label != null, "Label not known");
						// Floating-point comparisons always use the signed condition codes.
						_cpu.CodeJump(_cpu.TranslateCondition(op2, true), TopOfStack.Label);
						TopOfStack.Label = null;
					}
					else
					{
						_cpu.CodeOperatorFPU(op2, e0.Type.Class, r1, r0, null);
					}
					// Both registers are released; a comparison yields no FPU result.
					_cpu.FreeFPURegister(r1);
					_cpu.FreeFPURegister(r0);
					break;
				}
				default:
				{
					Assert(false, "Invalid FPU operator");
					break;
				}
			}
		}
		#endregion

		#region 64 Bit Calculation

		private void GenerateOperatorLInteger(IOperatorExpression op, int[] anNestingDepths,
												ICompiledType type)
		{
			TypeClass tc = op.Operands[0].Type.Class;
			if (bVersionGreaterEqualV35000)
			{
				tc = op.Operands[0].Type.DeRefType.Class;
			}

			Assert(IsLInteger(tc), "Invalid 64 bit type");

			IExpression e0 = op.Operands[0];
			IExpression e1 = null;
			if (op.Operands.Length > 1)
			{
				e1 = op.Operands[1];
			}

			switch (op.Code)
			{				
				case Operator.ABS:
				{
					// ABS of an unsigned 64-bit value is the value itself.
					if (!Adapter.IsSigned(tc))
					{
						//Unsigned: the value itself is the result
						PushAttributes();
						Adapter.Generate(op.Operands[0]);
						PopAttributes();
						return;
					}
					break;
				}
				case Operator.Plus:
				case Operator.Minus:
				case Operator.PlusReverse:
				case Operator.MinusReverse:
				{
					//m = m + n ==> A = A + [m] (if not: A = A + [n])
					if (op.Code == Operator.Minus ||
						op.Code == Operator.MinusReverse ||
						anNestingDepths[0] < anNestingDepths[1])
					{
						e0 = op.Operands[1];
						e1 = op.Operands[0];
					}
					PushAttributes();
					Adapter.Generate(e0);
					PopAttributes();
					_cpu.CodePush(Accu);
					_cpu.CodePush(AccuP);
					PushAttributes();
					Adapter.Generate(e1);
					PopAttributes();
					_cpu.CodeOperatorLInteger(op.Code, tc);
					break;
				}
				default:
				{
					Assert(false, "Invalid 64 bit operator");
					break;
				}
			}
		}
		#endregion

		#region Operator with a constant
		//Optimized operations which use the immediate value
		private bool GenerateOperatorConst(IOperatorExpression op, ICompiledType type)
		{
			// Only binary operations on non-REAL, non-64-bit and non-string types qualify;
			// anything else returns false before any code is generated.
			if (op.Operands.Length != 2)
			{
				return false;
			}
			TypeClass tcResult = type.Class;
			if (IsReal(tcResult) || IsLType(tcResult) || IsString(tcResult))
			{
				return false;
			}

			IExpression exp0 = op.Operands[0];
			TypeClass tc0 = exp0.Type.Class;
			if (IsReal(tc0) || IsLType(tc0) || IsString(tc0))
			{
				return false;
			}
			IExpression exp1 = op.Operands[1];
			TypeClass tc1 = exp1.Type.Class;
			if (IsReal(tc1) || IsLType(tc1) || IsString(tc1))
			{
				return false;
			}

			bool bRight = false;
			bool bLeft = false;
			Int64Union un = new Int64Union();

			// bRight means the literal is Operands[0] and the other operand is generated; bLeft
			// means the literal is Operands[1]. Operand 0 is checked first when both are literals.
			if (exp0.IsLiteral && GetNumericLiteral(exp0.Literal(Scope), tcResult, ref un))
			{
				// The literal must fit a signed 32-bit value; for example 3000000000 is rejected.
				if (un.m_long > 2147483647 || un.m_long < -2147483648)
				{
					return false;
				}
				bRight = true;
			}
			else if (exp1.IsLiteral && GetNumericLiteral(exp1.Literal(Scope), tcResult, ref un))
			{
				if (un.m_long > 2147483647 || un.m_long < -2147483648)
				{
					return false;
				}
				bLeft = true;
			}

			if (!bRight && !bLeft)
			{
				return false;
			}

			switch (op.Code)
			{
				case Operator.Plus:
				case Operator.PlusReverse:
				{
					// Addition takes a signed 16-bit immediate on either side; x + 100 becomes x
					// loaded then +100, while x + 70000 falls back to the general path.
					if (bRight && _cpu.FitsIn16BitsSigned(un.m_uint0))
					{
						PushAttributes();
						Adapter.Generate(exp1);
						PopAttributes();
						_cpu.CodeOperatorConstAcc(op.Code, tcResult, un.m_int0);
						return true;
					}
					else if (bLeft && _cpu.FitsIn16BitsSigned(un.m_uint0))
					{
						PushAttributes();
						Adapter.Generate(exp0);
						PopAttributes();
						_cpu.CodeOperatorConstAcc(op.Code, tcResult, un.m_int0);
						return true;
					}
					else
					{
						//Larger than 16 bits --> Cannot use immediate value
						return false;
					}
				}
				case Operator.Minus:
				case Operator.MinusReverse:
				{
					// Subtraction is only non-commutative-safe with the literal on the right, as
					// in x - 5.
					if (bLeft && _cpu.FitsIn16BitsSigned(un.m_uint0))
					{
						PushAttributes();
						Adapter.Generate(exp0);
						PopAttributes();
						_cpu.CodeOperatorConstAcc(op.Code, tcResult, un.m_int0);
						return true;
					}
					else
					{
						//Larger than 16 bits --> Cannot use immediate value
						return false;
					}
				}
				case Operator.SHL:
				{
					// Shift counts from 1 to 16 use the immediate form; 0 or larger counts fall
					// back.
					if (bLeft && un.m_int0 > 0 && un.m_int0 <= 16)
					{
						PushAttributes();
						Adapter.Generate(exp0);
						PopAttributes();
						_cpu.CodeOperatorConstAcc(op.Code, tcResult, un.m_int0);
						return true;
					}
					else
					{
						return false;
					}
				}
				case Operator.SHR:
				{
					// Only signed result types take the immediate right shift, with the same 1 to
					// 16 range.
					if (bLeft && IsSigned(tcResult) && un.m_int0 > 0 && un.m_int0 <= 16)
					{
						PushAttributes();
						Adapter.Generate(exp0);
						PopAttributes();
						if (IsIntermediateResult(op.Operands[0]))
						{
							_cpu.CodeExtendAccu(tcResult);
						}
						_cpu.CodeOperatorConstAcc(op.Code, tcResult, un.m_int0);
						return true;
					}
					else
					{
						return false;
					}
				}
				case Operator.AND:
				case Operator.ANDN:
				case Operator.Or:
				case Operator.ORN:
				case Operator.Xor:
				case Operator.XORN:
				{
					// Bitwise operators need the literal to fit an unsigned 16-bit immediate, for
					// example 0xFF but not 0x10000.
					if (bRight && _cpu.FitsIn16BitsUnsigned(un.m_uint0))
					{
						PushAttributes();
						Adapter.Generate(exp1);
						PopAttributes();
						_cpu.CodeOperatorConstAcc(op.Code, tcResult, un.m_int0);
						return true;
					}
					else if (bLeft && _cpu.FitsIn16BitsUnsigned(un.m_uint0))
					{
						PushAttributes();
						Adapter.Generate(exp0);
						PopAttributes();
						_cpu.CodeOperatorConstAcc(op.Code, tcResult, un.m_int0);
						return true;
					}
					else
					{
						//Larger than 16 bits --> Cannot use immediate value
						return false;
					}
				}
				default:
				{
					return false;
				}
			}
		}
		#endregion

		#region Conversion
		/* 
		 * User **did** write a conversion operator. Possibly, our TargetSettings
		 * doesn't explicitly forbid the conversion, so let the Adapter try first.
		 */
		public bool Generate(IConversionExpression conv)
		{
			//At first check if a conversion was done with a special helper function.
			string stFunctionName = "";
			TypeClass tcWithType = TypeClass.NONE;
			_cpu.Assert(NeedsExternalFunctionCall(conv, ref stFunctionName, ref tcWithType) == false,
						"Conversion needs external function call");

			// Copies the conversion's attributes onto the inner expression so access mode or label
			// information reaches it, and copies the inner ones back afterwards.
			Adapter.SetCGAttributes(conv.Exp, Adapter.GetCGAttributes(conv));
			Adapter.Generate(conv.Exp);
			FPURegister fpuReg = TopOfStack.FPURegister;
			// Implicit conversions between ordinary integer types need no code, for example USINT
			// to UINT; 64-bit and FPU types always go through CodeConvert, which may return a
			// different FPU register.
			if (!conv.Implicit || Adapter.IsLType(conv.From) || Adapter.IsLType(conv.To) ||
				UseFPU(conv.From) || UseFPU(conv.To))
			{
				//For implicit conversions we don't need a conversion 
				// e.g. USINT to UINT can be converted by just assigning the register
				//For LINTs or REALs a conversion function is always used
				fpuReg = _cpu.CodeConvert(conv.From, conv.To, fpuReg);
			}
            
            TopOfStack.FPURegister = fpuReg;
            Adapter.SetCGAttributes(conv, Adapter.GetCGAttributes(conv.Exp));
            return true;
		}
        #endregion

        #region This & Cross

		public bool Generate(IThisExpression thisexp, IExpression expInstead)
		{
			PushAttributes();
			Adapter.Generate(expInstead);
			PopAttributes();
			return true;
		}
        #endregion

        #region CaseRangeExpression
		public bool Generate(ICaseRangeExpression caserange)
		{
			// Reached with the switch value in RegData; the low bound is checked with Greater and
			// the high bound with Less, each branching to endLabel, so the jump to the case label
			// is reached only when neither test branches.
			string endLabel = Adapter.MakeUniqueLabel("ENDLABEL");

			PushAttributes();
			Adapter.Generate(caserange.Low);
			PopAttributes();
			_cpu.CodeCaseLabel(Operator.Greater, caserange.Low.Type.Class, endLabel);

			PushAttributes();
			Adapter.Generate(caserange.High);
			PopAttributes();
			_cpu.CodeCaseLabel(Operator.Less, caserange.High.Type.Class, endLabel);

			// The label was attached by Generate(ICaseLabelStatement) before generating this
			// range.
			string label = GetLabel(caserange);
			Assert(label != null, "Case range switch label == null");
			_cpu.CodeJump(label);
			// Cleared so Generate(ICaseStatement) does not define the same label again when it
			// walks the cases after the dispatch code.
			SetLabel(caserange, null);
			_cpu.DefineLabel(endLabel);
			return true;
		}
        #endregion

        #region CaseStatement
		public bool Generate(ICaseLabelStatement caselabel)
		{
			bool bJumpToCase = false;
			// One unique label per label statement; every value or range in it jumps to this label
			// on a match.
			string stLabel = Adapter.MakeUniqueLabel("CASE");
			for (int i = 0; i < caselabel.cases.Length; i++)
			{
				string stComment = null;
				if (_bKeepCodeList)
				{
					stComment = caselabel.cases[i].ToString();
				}
				TypeClass tc = caselabel.cases[i].Type.Class;
				if (caselabel.cases[i].IsLiteral)
				{
					//Set a special label to find this position in the Case-Statement
					if (GetLabel(caselabel.cases[i]) == null)
					{
						AppendComment(stComment);
						PushAttributes();
						Adapter.Generate(caselabel.cases[i]);
						PopAttributes();
						_cpu.CodeCaseLabel(Operator.Equal, tc, stLabel);
						bJumpToCase = true;
					}
					else
					{
						//Should never happen!
						Assert(false, "No jump table");
					}
				}
				else
				{
					//IsLiteral==false: e.g. a range 1..5
					AppendComment(stComment);
					// Non-literal entries carry the label on their own attributes; a range
					// consumes it in Generate(ICaseRangeExpression), other expressions are
					// compared for equality like literals.
					SetLabel(caselabel.cases[i], stLabel);
					ICaseRangeExpression caserange = caselabel.cases[i] as ICaseRangeExpression;
					if (caserange == null)
					{
						PushAttributes();
						Adapter.Generate(caselabel.cases[i]);
						PopAttributes();
						_cpu.CodeCaseLabel(Operator.Equal, tc, stLabel);
					}
					else
					{
						PushAttributes();
						Adapter.Generate(caselabel.cases[i]);
						PopAttributes();
					}
					bJumpToCase = true;
				}
			}
			if (bJumpToCase)
			{
				// The label is attached to the label statement only when at least one compare was
				// generated, and Generate(ICaseStatement) defines it before the matching body.
				SetLabel(caselabel, stLabel);
			}
			return true;
		}

		public bool Generate(ICaseStatement casest)
		{
			string stCASE = Adapter.GetOperatorText(Operator.CASE);
			string stOF = Adapter.GetOperatorText(Operator.OF);
			if (_bKeepCodeList)
			{
				//generate comment containing statement text if source option enabled
				string stComment = string.Format("{0} ({1}) {2}", stCASE, casest.Switch.ToString(), stOF);
				AppendComment(stComment);
			}
			string endCaseLabel = Adapter.MakeUniqueLabel("END_CASE");
			// The switch value is evaluated once into Accu and kept in RegData (and AccuP in
			// RegTemp for 64-bit values) while all label compares run; the registers must be free
			// beforehand.
			PushAttributes();
			Adapter.Generate(casest.Switch);
			PopAttributes();
			Assert(RegData.Usage == 0 && RegTemp.Usage == 0, "Invalid register usage");
			TypeClass tc = casest.Switch.Type.Class;
			RegData.Use();
			_cpu.CodeMove(Accu, RegData);
			if (this.IsLInteger(tc))
			{
				RegTemp.Use();
				_cpu.CodeMove(AccuP, RegTemp);
			}
			ICase[] cases = casest.Cases;
			// All compares are emitted first as a dispatch block; the bodies follow after the ELSE
			// part.
			foreach (ICase cas in cases)
			{
				PushAttributes();
				Adapter.Generate(cas.Label);
				PopAttributes();
			}

			if (this.IsLInteger(tc))
			{
				RegTemp.Free();
			}
			RegData.Free();

			// With no match, control falls through to the ELSE body if present, then to the end.
			if (casest.Else != null)
			{
				AppendComment(Adapter.GetOperatorText(Operator.ELSE));
				_cpu.DefineBreakpoint(casest.Else);
				PushAttributes();
				Adapter.Generate(casest.Else);
				PopAttributes();
				_cpu.CodeJump(endCaseLabel);
			}
			else
			{
				_cpu.CodeJump(endCaseLabel);
			}

			for (int i = 0; i < cases.Length; i++)
			{
				ICase cas = cases[i];
				string stLabel = GetLabel(cas.Label);
				if (stLabel != null)
				{
					_cpu.DefineLabel(stLabel);
				}
				for (int j = 0; j < cas.Label.cases.Length; j++)
				{
					string stRangeLabel = GetLabel(cas.Label.cases[j]);
					if (stRangeLabel != null)
					{
						_cpu.DefineLabel(stRangeLabel);
					}
				}
				_cpu.DefineBreakpoint(cas.Controlled);
				PushAttributes();
				Adapter.Generate(cas.Controlled);
				PopAttributes();
				// The last body falls straight into endCaseLabel, so no jump is needed after it.
				if (i != cases.Length - 1)
				{
					_cpu.CodeJump(endCaseLabel);
				}
			}
			AppendComment(Adapter.GetOperatorText(Operator.END_CASE));
			_cpu.DefineLabel(endCaseLabel);
			return true;
		}
        #endregion

        #region BreakPointStatement
		public bool Generate(IBreakPointStatement bpstate)
		{
			_cpu.DefineBreakpoint(bpstate);
			return true;
		}

		public bool NeedsExternalFunctionCall(IOperatorExpression op, ICompiledType type, ref string stFunctionName, ref TypeClass tcWithType)
		{
			// Reports whether an operator is implemented by a runtime helper and names it. SEL
			// never is; timers and MEMSET always are; 32-bit integer division and modulo use
			// signed or unsigned helpers; then REAL and 64-bit integer rules follow.
			TypeClass tc = type.Class;
			tcWithType = TypeClass.NONE;
			switch (op.Code)
			{
				case Operator.SEL:
				{
					//No call
					return false;
				}
				case Operator.GetTimer:
				{
					stFunctionName = CGConstants.get_time;
					return true;
				}
				case Operator.GetLTimer:
				case Operator.GetLTimeStamp:
				{
					stFunctionName = CGConstants.get_ltime;
					return true;
				}
				case Operator.MEMSET:
				{
					stFunctionName = "__memset";
					return true;
				}
				case Operator.Div:
				case Operator.Mod:
				case Operator.DivReverse:
				{
					//32 bit division and modulo
					if (Adapter.IsLType(tc) || Adapter.IsReal(tc))
					{
						break;
					}
					bool bSigned = Adapter.IsSigned(tc);
					switch (op.Code)
					{
						case Operator.Mod:
						{
							stFunctionName = CGConstants.uint32_mod;
							if (bSigned)
							{
								stFunctionName = CGConstants.int32_mod;
							}
							return true;
						}
						case Operator.Div:
						case Operator.DivReverse:
						{
							stFunctionName = CGConstants.uint32_div;
							if (bSigned)
							{
								stFunctionName = CGConstants.int32_div;
							}
							return true;
						}
					}
					Assert(false, "");
					return false;
				}
			}

			int nOperands = op.Operands.Length;

			//---------------------------------------------
			//LREAL
			//---------------------------------------------
			bool bReal1 = (tc == TypeClass.LREAL
					|| op.Operands[0].Type.DeRefType.Class == TypeClass.LREAL
					|| ((tc == TypeClass.BOOL)
						&& (nOperands == 2)
						&& (op.Operands[0].Type.DeRefType.Class == TypeClass.LREAL
							|| op.Operands[1].Type.DeRefType.Class == TypeClass.LREAL)));

			//---------------------------------------------
			//REAL/LREAL
			//---------------------------------------------
			bool bReal2 =
					(Adapter.IsReal(tc) ||
					Adapter.IsReal(op.Operands[0].Type.DeRefType.Class) ||
					((tc == TypeClass.BOOL) && (nOperands == 2) &&
					(Adapter.IsReal(op.Operands[0].Type.DeRefType.Class)
					|| Adapter.IsReal(op.Operands[1].Type.DeRefType.Class))));

			if (bReal2)
			{
				switch (op.Code)
				{
					case Operator.Truncate:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_trunc;
						}
						else
						{
							stFunctionName = CGConstants.real32_trunc;
						}
						return true;
					}
					case Operator.TAN:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_tan;
						}
						else
						{
							stFunctionName = CGConstants.real32_tan;
						}
						return true;
					}
					case Operator.ATAN:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_atan;
						}
						else
						{
							stFunctionName = CGConstants.real32_atan;
						}
						return true;
					}
					case Operator.ASIN:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_asin;
						}
						else
						{
							stFunctionName = CGConstants.real32_asin;
						}
						return true;
					}
					case Operator.ACOS:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_acos;
						}
						else
						{
							stFunctionName = CGConstants.real32_acos;
						}
						return true;
					}
					case Operator.LN:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_ln;
						}
						else
						{
							stFunctionName = CGConstants.real32_ln;
						}
						return true;
					}
					case Operator.LOG:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_log;
						}
						else
						{
							stFunctionName = CGConstants.real32_log;
						}
						return true;
					}
					case Operator.EXP:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_exp;
						}
						else
						{
							stFunctionName = CGConstants.real32_exp;
						}
						return true;
					}
					case Operator.EXPT:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_expt;
						}
						else
						{
							stFunctionName = CGConstants.real32_expt;
						}
						return true;
					}
					case Operator.ABS:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_abs;
						}
						else
						{
							stFunctionName = CGConstants.real32_abs;
						}
						return true;
					}
					case Operator.SIN:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_sin;
						}
						else
						{
							stFunctionName = CGConstants.real32_sin;
						}
						return true;
					}
					case Operator.COS:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_cos;
						}
						else
						{
							stFunctionName = CGConstants.real32_cos;
						}
						return true;
					}
					case Operator.SQRT:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_sqrt;
						}
						else
						{
							stFunctionName = CGConstants.real32_sqrt;
						}
						return true;
					}
					case Operator.Minus:
					case Operator.MinusReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_sub;
						}
						else
						{
							// With an FPU, REAL addition, subtraction, multiplication,
							// comparisons, MIN, MAX and LIMIT return false so GenerateOperatorFPU
							// emits them; REAL division and the transcendental functions always
							// use helpers.
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_sub;
						}
						return true;
					}
					case Operator.Plus:
					case Operator.PlusReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_add;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_add;
						}
						return true;
					}
					case Operator.Multiply:
					case Operator.MultiplyReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_mul;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_mul;
						}
						return true;
					}
					case Operator.Div:
					case Operator.DivReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_div;
						}
						else
						{
							stFunctionName = CGConstants.real32_div;
						}
						return true;
					}
					case Operator.Equal:
					case Operator.EqualReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_eq;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_eq;
						}
						return true;
					}
					case Operator.NotEqual:
					case Operator.NotEqualReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_ne;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_ne;
						}
						return true;
					}
					case Operator.Less:
					case Operator.LessReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_lt;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_lt;
						}
						return true;
					}
					case Operator.LessEqual:
					case Operator.LessEqualReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_le;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_le;
						}
						return true;
					}
					case Operator.Greater:
					case Operator.GreaterReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_gt;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_gt;
						}
						return true;
					}
					case Operator.GreaterEqual:
					case Operator.GreaterEqualReverse:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_ge;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_ge;
						}
						return true;
					}
					case Operator.Min:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_min;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_min;
						}
						return true;
					}
					case Operator.Max:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_max;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_max;
						}
						return true;
					}
					case Operator.LIMIT:
					{
						if (bReal1)
						{
							stFunctionName = CGConstants.real64_limit;
						}
						else
						{
							if (_bFPU)
							{
								return false;
							}
							stFunctionName = CGConstants.real32_limit;
						}
						return true;
					}
				}
				return false;
			}

			//---------------------------------------------
			//LINT/ULINT/LWORD
			//---------------------------------------------
			bool bLInt1 = (Adapter.IsLType(tc)
						|| Adapter.IsLType(op.Operands[0].Type.DeRefType.Class)
						|| ((tc == TypeClass.BOOL) && (nOperands == 2)
							&& (Adapter.IsLType(op.Operands[0].Type.DeRefType.Class)
								|| Adapter.IsLType(op.Operands[1].Type.DeRefType.Class))));

			if (bLInt1)
			{
				// Signedness comes from the result type, from either side of a two-operand BOOL
				// result, or from a single operand; for example a LINT < LINT comparison uses the
				// signed helper.
				bool bSigned = (Adapter.IsSigned(tc)
							|| ((tc == TypeClass.BOOL) && (nOperands == 2)
								&& (Adapter.IsSigned(op.Operands[0].Type.DeRefType.Class)
									|| Adapter.IsSigned(op.Operands[1].Type.DeRefType.Class)))
							|| ((nOperands == 1) && Adapter.IsSigned(op.Operands[0].Type.DeRefType.Class)));
				switch (op.Code)
				{
					case Operator.Equal:
					case Operator.EqualReverse:
					{
						stFunctionName = CGConstants.uint64_eq;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_eq;
						}
						return true;
					}
					case Operator.NotEqual:
					case Operator.NotEqualReverse:
					{
						stFunctionName = CGConstants.uint64_ne;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_ne;
						}
						return true;
					}
					case Operator.Greater:
					case Operator.GreaterReverse:
					{
						stFunctionName = CGConstants.uint64_gt;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_gt;
						}
						return true;
					}
					case Operator.GreaterEqual:
					case Operator.GreaterEqualReverse:
					{
						stFunctionName = CGConstants.uint64_ge;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_ge;
						}
						return true;
					}
					case Operator.Less:
					case Operator.LessReverse:
					{
						stFunctionName = CGConstants.uint64_lt;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_lt;
						}
						return true;
					}
					case Operator.LessEqual:
					case Operator.LessEqualReverse:
					{
						stFunctionName = CGConstants.uint64_le;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_le;
						}
						return true;
					}
					// Bitwise operations and rotations use one helper regardless of sign.
					case Operator.Not:
					{
						stFunctionName = CGConstants.uint64_not;
						return true;
					}
					case Operator.AND:
					case Operator.ANDN:
					{
						stFunctionName = CGConstants.uint64_and;
						return true;
					}
					case Operator.Or:
					case Operator.ORN:
					{
						stFunctionName = CGConstants.uint64_or;
						return true;
					}
					case Operator.Xor:
					case Operator.XORN:
					{
						stFunctionName = CGConstants.uint64_xor;
						return true;
					}
					case Operator.Div:
					case Operator.DivReverse:
					{
						stFunctionName = CGConstants.uint64_div;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_div;
						}
						return true;
					}
					case Operator.Mod:
					{
						stFunctionName = CGConstants.uint64_mod;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_mod;
						}
						return true;
					}
					case Operator.Multiply:
					case Operator.MultiplyReverse:
					{
						stFunctionName = CGConstants.uint64_mul;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_mul;
						}
						return true;
					}
					case Operator.Min:
					{
						stFunctionName = CGConstants.uint64_min;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_min;
						}
						return true;
					}
					case Operator.Max:
					{
						stFunctionName = CGConstants.uint64_max;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_max;
						}
						return true;
					}
					// ABS of an unsigned 64-bit value needs no helper; GenerateOperatorLInteger
					// returns the operand unchanged.
					case Operator.ABS:
					{
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_abs;
							return true;
						}
						return false;
					}
					case Operator.ROR:
					{
						stFunctionName = CGConstants.uint64_ror;
						return true;
					}
					case Operator.ROL:
					{
						stFunctionName = CGConstants.uint64_rol;
						return true;
					}
					case Operator.SHL:
					{
						stFunctionName = CGConstants.uint64_shl;
						return true;
					}
					case Operator.SHR:
					{
						stFunctionName = CGConstants.uint64_shr;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_shr;
						}
						return true;
					}
					case Operator.LIMIT:
					{
						stFunctionName = CGConstants.uint64_limit;
						if (bSigned)
						{
							stFunctionName = CGConstants.int64_limit;
						}
						return true;
					}
				}
				// Remaining 64-bit operators such as addition and subtraction answer false and are
				// emitted inline by GenerateOperatorLInteger.
				return false;
			}
			return false;
		}

		public bool NeedsExternalFunctionCall(IConversionExpression conv, ref string stFunctionName, ref TypeClass tcWithType)
		{
			TypeClass tcFrom = conv.From;
			TypeClass tcTo = conv.To;

			// Identical source and target types never need a helper.
			if (tcFrom == tcTo)
			{
				return false; //typelib says conversion doesn't need any function
			}

			stFunctionName = String.Empty;
			tcWithType = TypeClass.NONE;
			
			switch (tcFrom)
			{
				case TypeClass.STRING:
				{
					Assert(false, "Type STRING not supported");
					return false;
				}
				// Conversions from WSTRING always use a helper; for the generic targets tcWithType
				// tells the helper which type to produce.
				case TypeClass.WSTRING:
				{
					switch (tcTo)
					{
						case TypeClass.REAL:
						{
							stFunctionName = CGConstants.wstring_to_real32;
							return true;
						}
						case TypeClass.LREAL:
						{
							stFunctionName = CGConstants.wstring_to_real64;
							return true;
						}
						case TypeClass.STRING:
						{
							stFunctionName = CGConstants.wstring_to_string;
							return true;
						}
						case TypeClass.LINT:
						case TypeClass.ULINT:
						case TypeClass.LWORD:
						case TypeClass.LTIME:
						{
							tcWithType = tcTo;
							stFunctionName = CGConstants.wstring_to_any64;
							return true;
						}
						default:
						{
							tcWithType = tcTo;
							stFunctionName = CGConstants.wstring_to_any32;
							return true;
						}
					}
					
				}
				default:
				{
					switch (tcTo)
					{
						case TypeClass.STRING:
						{
							Assert(false, "Type STRING not supported");
							return false;
						}
						// Conversions to WSTRING always use a helper; REAL and LREAL sources share
						// the 64-bit floating helper.
						case TypeClass.WSTRING:
						{
							switch (tcFrom)
							{
								case TypeClass.REAL:
								case TypeClass.LREAL:
								{
									tcWithType = tcFrom;
									stFunctionName = CGConstants.real64_to_wstring;
									return true;
								}
								case TypeClass.LINT:
								case TypeClass.ULINT:
								case TypeClass.LWORD:
								case TypeClass.LTIME:
								{
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any64_to_wstring;
									return true;
								}
								default:
								{
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any32_to_wstring;
									return true;
								}
							}
						}
					}

					switch (tcFrom)
					{
						case TypeClass.LREAL: //double is object
						{
							switch (tcTo)
							{
								case TypeClass.REAL:
								{
									stFunctionName = CGConstants.real64_to_real32;
									return true;
								}
								case TypeClass.LINT:
								case TypeClass.ULINT:
								case TypeClass.LWORD:
								case TypeClass.LTIME:
								{
									// For helpers working on 64-bit integers, LTIME is passed as
									// LWORD in tcWithType.
									tcWithType = (tcTo == TypeClass.LTIME) ? TypeClass.LWORD : tcTo;
									stFunctionName = CGConstants.real64_to_any64;
									return true;
								}
								default:
								{
									tcWithType = tcTo;
									stFunctionName = CGConstants.real64_to_any32;
									return true;
								}
							}
						}
						case TypeClass.REAL: //float is object
						{
							switch (tcTo)
							{
								case TypeClass.LREAL:
								{
									stFunctionName = CGConstants.real32_to_real64;
									return true;
								}
								case TypeClass.LINT:
								case TypeClass.ULINT:
								case TypeClass.LWORD:
								case TypeClass.LTIME:
								{
									tcWithType = (tcTo == TypeClass.LTIME) ? TypeClass.LWORD : tcTo;
									stFunctionName = CGConstants.real32_to_any64;
									return true;
								}
								default:
								{
									tcWithType = tcTo;
									stFunctionName = CGConstants.real32_to_any32;
									return true;
								}
							}
						}
					}

					switch (tcTo)
					{
						case TypeClass.LREAL:
						{
							switch (tcFrom)
							{
								case TypeClass.LINT:
								case TypeClass.ULINT:
								case TypeClass.LWORD:
								case TypeClass.LTIME:
								{
									tcWithType = (tcFrom == TypeClass.LTIME) ? TypeClass.LWORD : tcFrom;
									stFunctionName = CGConstants.any64_to_real64;
									return true;
								}
								default:
								{
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any32_to_real64;
									return true;
								}
							}
						}
						case TypeClass.REAL:
						{
							switch (tcFrom)
							{
								case TypeClass.LINT:
								case TypeClass.ULINT:
								case TypeClass.LWORD:
								case TypeClass.LTIME:
								{
									tcWithType = (tcFrom == TypeClass.LTIME) ? TypeClass.LWORD : tcFrom;
									stFunctionName = CGConstants.any64_to_real32;
									return true;
								}
								default:
								{
									// With an FPU, 32-bit integer to REAL is not a helper call;
									// Generate(IConversionExpression) emits it through
									// CodeConvert.
									if (!_bFPU)
									{
										tcWithType = tcFrom;
										stFunctionName = CGConstants.any32_to_real32;
										return true;
									}
									break;
								}
							}
							break;
						}
					}
					//---------------------------------------------
					//64 bit -> TIME_OF_DAY
					//---------------------------------------------
					switch (tcFrom)
					{
						case TypeClass.LINT:
						case TypeClass.ULINT:
						case TypeClass.LWORD:
						case TypeClass.LTIME:
						{
							// 64-bit values converted to TIME_OF_DAY use a helper; every other
							// pair reaching the end answers false and is emitted inline.
							if (tcTo == TypeClass.TIME_OF_DAY)
							{
								tcWithType = tcTo;
								stFunctionName = CGConstants.int64_to_any32;
								return true;
							}
							break;
						}
					}
					return false;
				}
			}
		}
        #endregion
        #endregion
		#region Helpers

		#region support functions
		#region Declaration generation
		public string[] FunctionsToLinkAlways
		{
			get
			{
				if (bVersionGreaterEqualV35000)
				{
					return new string[] {"SysCpuDebugHandler"};
				}
				return new string[0];
			}
		}

		public bool SupportSetNextStatement
		{
			get
			{
				return false;
			}
		}

		public int RegisterSize
		{
			get
			{
				return 4;
			}
		}
		#endregion

		/* Sets a label which is needed to jump to that point.
		 * This is used for the conditional statements (case, if).
		 * where we don't know the jump target label early enough.
		 */
		void SetLabel(IExprement expr, string stLabel)
		{
			// Creates the attribute object on first use, as SetAccessMode does, so an existing
			// access-mode override is kept.
			ExpressionAttribures ExprAttr = Adapter.GetCGAttributes(expr) as ExpressionAttribures;
			if (ExprAttr == null)
			{
				ExprAttr = new ExpressionAttribures();
				Adapter.SetCGAttributes(expr, ExprAttr);
			}
			ExprAttr.Label = stLabel;
		}

		/* Retrieves the label which was set before.
		 */
		string GetLabel(IExprement expr)
		{
			// Expressions with no attribute object have no label.
			ExpressionAttribures ExprAttr = Adapter.GetCGAttributes(expr) as ExpressionAttribures;
			if (ExprAttr == null)
			{
				return null;
			}
			else
			{
				return ExprAttr.Label;
			}
		}

		/* Generates a conditional jump to the label 'stLabel'.
		 * If bJumpIfFalse = true, then a jump is done if the condition is false
		 * If bJumpIfFalse = false, then a jump is done if the condition is true
		 */
		void GenerateConditionalJump(IExpression exprCond, string stLabel, bool bJumpIfFalse)
		{
			// Child comparisons and short-circuit operators see OptimizeJump and emit the jump
			// themselves, clearing Label. If Label is still set afterwards, the condition produced
			// a plain value in Accu and the jump is emitted here from that value.
			PushAttributes(true, stLabel, bJumpIfFalse);
			Adapter.Generate(exprCond);
			string remaining = TopOfStack.Label;
			PopAttributes();
			if (remaining != null)
			{
				Assert(remaining == stLabel, "Label redefined");
				_cpu.CodeJump(stLabel, bJumpIfFalse);
			}
		}

		/*
		 * Generates an expression with short circuit evaluation.
		 * Example:
		 * op.Operands[0] == TRUE then op.Operands[1] should not be evaluated for OR_ELSE!
		 */
		private void GenerateShortCircuit(IOperatorExpression op, ICompiledType type)
		{
			// Both operands and the result must be BOOL or BIT; any other type asserts and emits
			// nothing.
			TypeClass tcResult = type.Class;
			TypeClass tcOp0 = op.Operands[0].Type.DeRefType.Class;
			TypeClass tcOp1 = op.Operands[1].Type.DeRefType.Class;

			if (((tcResult != TypeClass.BOOL) && (tcResult != TypeClass.BIT)) ||
				((tcOp0 != TypeClass.BOOL) && (tcOp0 != TypeClass.BIT)) ||
				((tcOp1 != TypeClass.BOOL) && (tcOp1 != TypeClass.BIT)))
			{
				Assert(false, "Invalid type for short-circuit evaluation");
				return;
			}
			switch (op.Code)
			{
				case Operator.AND_THEN:
				{
					// Operands are generated under fresh attributes without OptimizeJump, so each
					// leaves its value in Accu for the jumps below; TopOfStack after the pop is
					// the caller's context.
					PushAttributes();
					Adapter.Generate(op.Operands[0]);
					PopAttributes();
					bool bOptimize = TopOfStack.OptimizeJump;
					string stEndLabel = Adapter.MakeUniqueLabel("ShortCircuit");
					// AND_THEN in a jump-if-false context jumps to the target as soon as either
					// operand is false. In a jump-if-true context a false first operand skips to
					// stEndLabel and only a true second operand jumps to the target. Without a
					// jump context, a false first operand skips the second and leaves false as the
					// value.
					if (bOptimize)
					{
						Assert(!string.IsNullOrEmpty(TopOfStack.Label), "Label not known");
						if (TopOfStack.JumpIfFalse)
						{
							_cpu.CodeJump(TopOfStack.Label, true);
						}
						else
						{
							_cpu.CodeJump(stEndLabel, true);
						}
					}
					else
					{
						_cpu.CodeJump(stEndLabel, true);
					}

					PushAttributes();
					Adapter.Generate(op.Operands[1]);
					PopAttributes();

					if (bOptimize)
					{
						if (TopOfStack.JumpIfFalse)
						{
							_cpu.CodeJump(TopOfStack.Label, true);
						}
						else
						{
							_cpu.CodeJump(TopOfStack.Label, false);
							_cpu.DefineLabel(stEndLabel);
						}
						TopOfStack.Label = null;
					}
					else
					{
						_cpu.DefineLabel(stEndLabel);
					}
					break;
				}
				case Operator.OR_ELSE:
				{
					PushAttributes();
					Adapter.Generate(op.Operands[0]);
					PopAttributes();
					bool bOptimize = TopOfStack.OptimizeJump;
					string stEndLabel = Adapter.MakeUniqueLabel("ShortCircuit");

					// OR_ELSE mirrors AND_THEN: a true first operand either jumps to the target
					// (jump-if-true) or skips past the second test (jump-if-false); without a jump
					// context, a true first operand skips the second and leaves true as the value.
					if (bOptimize)
					{
						Assert(!string.IsNullOrEmpty(TopOfStack.Label), "Label not known");
						if (TopOfStack.JumpIfFalse)
						{
							_cpu.CodeJump(stEndLabel, false);
						}
						else
						{
							_cpu.CodeJump(TopOfStack.Label, false);
						}
					}
					else
					{
						_cpu.CodeJump(stEndLabel, false);
					}

					PushAttributes();
					Adapter.Generate(op.Operands[1]);
					PopAttributes();

					if (bOptimize)
					{
						if (TopOfStack.JumpIfFalse)
						{
							_cpu.CodeJump(TopOfStack.Label, true);
							_cpu.DefineLabel(stEndLabel);
						}
						else
						{
							_cpu.CodeJump(TopOfStack.Label, false);
						}
						TopOfStack.Label = null;
					}
					else
					{
						_cpu.DefineLabel(stEndLabel);
					}
					break;
				}
				default:
				{
					Assert(false, "Invalid operator for short-circuit evaluation");
					break;
				}

			}
		}

		private void FreeLeftOverRegister()
		{
			// An FPU register left on the current attribute set by a statement or argument whose
			// value is unused is released here; without an FPU no such register should exist.
			if(TopOfStack.FPURegister != null)
			{
				Assert(_bFPU, "Invalid FPU register");
				_cpu.FreeFPURegister(TopOfStack.FPURegister);
				TopOfStack.FPURegister = null;
			}
		}

		private bool IsWriteMode(IAccessMode am)
		{
			if (am.GetAccessMode(AccessModeFlags.Write) ||
				am.GetAccessMode(AccessModeFlags.Set) ||
				am.GetAccessMode(AccessModeFlags.Reset))
			{
				return true;
			}
			return false;
		}

		/*
		 * Handling of One-Dimensional Arrays is done here!
		 */
		private bool HandleIndexPreLoad(IIndexInfo indexinfo, IAccessMode am)
		{
			// BaseSize is the element size used to scale the index; with no index expression
			// nothing is generated and false is returned.
			int nOffset = 0;
			IExpression expr = null;
			if (null != indexinfo)
			{
				expr = indexinfo.IndexExpression;
				nOffset = indexinfo.BaseSize;
			}
			if (expr != null)
			{
				// The value to be written is in Accu, so it is saved before the index overwrites
				// Accu; HandleIndexPostLoad pops it back.
				if (IsWriteMode(am))
				{
					//If the variable is written save the ACCU on the stack
					_cpu.CodePush(Accu);
				}
				Adapter.Generate(expr);
				if (nOffset > 1)
				{
					byte nShift = 0;
					// Element sizes 2, 4 and 8 become shifts of 1, 2 and 3; for example index 3
					// with size 4 becomes 12. Other sizes above 1 assert and leave the index
					// unscaled.
					switch (nOffset)
					{
						case 2:
						{
							nShift = 1;
							break;
						}
						case 4:
						{
							nShift = 2;
							break;
						}
						case 8:
						{
							nShift = 3;
							break;
						}
						default:
						{
							Assert(false, "Unknown scale");
							break;
						}
					}
					if (nShift > 0)
					{
						_cpu.CodeOperatorConstAcc(Operator.SHL, TypeClass.DWORD, nShift);
					}
				}
				return true;
			}
			return false;
		}

		/*
		 * Some values (e.g. FB-instances) were prepared in the ACCU while evaluation
		 * of the index expression: bring those values back to free the ACCU for writing
		 * eg. ActiveOperand(.X[i] := true;)
		 * In case of Read Access no prepared value was PUSHed to the STACK -> no restore
		 * needed
		 */
		private void HandleIndexPostLoad(IIndexInfo indexinfo, IAccessMode am)
		{
			// Matches the push in HandleIndexPreLoad exactly, so reads and unindexed accesses pop
			// nothing.
			if (indexinfo != null &&
				indexinfo.IndexExpression != null &&
				IsWriteMode(am))
			{
				_cpu.CodePop(Accu);
			}
		}

		/*
		 * %M Addressinng
		 */
		private void LoadStoreVariableWithDP(IAccessMode am, TypeClass tc, int nFixAddress)
		{
			if (am.GetAccessMode(AccessModeFlags.Read))
			{
				// An address read needs no memory access; the fixed address is loaded as a
				// constant.
				if (am.GetAccessMode(AccessModeFlags.Address))
				{
					_cpu.CodeLoadConstant(Accu, (uint)nFixAddress);
					return;
				}
				// PrepareDPRegister returns the low part of the address used as the offset from
				// RegDP; the second half of a two-register value at address + 2 gets its own
				// preparation.
				byte low = _cpu.PrepareDPRegister(nFixAddress);
				if (Use2Reg(tc))
				{
					_cpu.CodeLoadAux(RegDP, low, AccuP);
					low = _cpu.PrepareDPRegister(nFixAddress + 2);
					_cpu.CodeLoadAcc(TypeClass.DWORD, RegDP, low);
				}
				else if (UseFPU(tc))
				{
					TopOfStack.FPURegister = _cpu.AllocateFPURegister();
					_cpu.CodeLoadFPU(tc, RegDP, low, TopOfStack.FPURegister);
				}
				else
				{
					_cpu.CodeLoadAcc(tc, RegDP, low);
				}
			}
			else if (am.GetAccessMode(AccessModeFlags.Write))
			{
				byte low = _cpu.PrepareDPRegister(nFixAddress);
				if (Use2Reg(tc))
				{
					_cpu.CodeStoreAux(RegDP, low, AccuP);
					low = _cpu.PrepareDPRegister(nFixAddress + 2);
					_cpu.CodeStoreAcc(TypeClass.DWORD, RegDP, low);
				}
				else if (UseFPU(tc))
				{
					_cpu.CodeStoreFPU(tc, RegDP, low, TopOfStack.FPURegister);
				}
				else
				{
					_cpu.CodeStoreAcc(tc, RegDP, low);
				}
			}
			else if (am.GetAccessMode(AccessModeFlags.Set) ||
					am.GetAccessMode(AccessModeFlags.Reset))
			{
				Assert(!IsLType(tc), "Invalid type for Set/Reset");
				string stEndLabel = Adapter.MakeUniqueLabel("SETRESET_END");
				// Set and Reset store only when Accu is non-zero: CodeJump with true skips the
				// store on a false value, then Set stores Accu and Reset stores zero.
				_cpu.CodeJump(stEndLabel, true);

				byte low = _cpu.PrepareDPRegister(nFixAddress);
				if (am.GetAccessMode(AccessModeFlags.Set))
				{
					_cpu.CodeStoreAcc(tc, RegDP, low);
				}
				else
				{
					_cpu.CodeStoreZero(tc, RegDP, low);
				}
				_cpu.DefineLabel(stEndLabel);
			}
			else
			{
				Assert(false, "AccessMode not defined!");
			}
		}

		/*
		 * Members are accessed here: %I, %Q, %M
		 */
		private void LoadStoreVariable(IAccessMode am, TypeClass tc, Register RegBase, ushort usWordOffset)
		{
			if (IsLType(tc))
			{
				// Two-register values are accessed at offset and offset + 2, and the first half
				// must start exactly at the base register.
				Assert(usWordOffset == 0, "Invalid offset for 64 bit data types");
			}
			if (am.GetAccessMode(AccessModeFlags.Read))
			{
				if (am.GetAccessMode(AccessModeFlags.Address))
				{
					// Address reads produce the effective address of base plus word offset instead
					// of loading the value.
					_cpu.CodeLoadAddress(RegBase, usWordOffset);
					return;
				}
				if (Use2Reg(tc))
				{
					_cpu.CodeLoadAux(RegBase, usWordOffset, AccuP);
					_cpu.CodeLoadAcc(TypeClass.DWORD, RegBase, (ushort)(usWordOffset + 2));
				}
				else if (UseFPU(tc))
				{
					TopOfStack.FPURegister = _cpu.AllocateFPURegister();
					_cpu.CodeLoadFPU(tc, RegBase, usWordOffset, TopOfStack.FPURegister);
				}
				else
				{
					_cpu.CodeLoadAcc(tc, RegBase, usWordOffset);
				}
			}
			else if (am.GetAccessMode(AccessModeFlags.Write))
			{
				if (Use2Reg(tc))
				{
					_cpu.CodeStoreAux(RegBase, usWordOffset, AccuP);
					_cpu.CodeStoreAcc(TypeClass.DWORD, RegBase, (ushort)(usWordOffset + 2));
				}
				else if (UseFPU(tc))
				{
					// A REAL store takes the value from the FPU register on the current attribute
					// set, which the scalar assignment passes down.
					_cpu.CodeStoreFPU(tc, RegBase, usWordOffset, TopOfStack.FPURegister);
				}
				else
				{
					_cpu.CodeStoreAcc(tc, RegBase, usWordOffset);
				}
			}
			else if (am.GetAccessMode(AccessModeFlags.Set) ||
					am.GetAccessMode(AccessModeFlags.Reset))
			{
				Assert(!IsLType(tc), "Invalid type for Set/Reset");
				string stEndLabel = Adapter.MakeUniqueLabel("SETRESET_END");
				// Same conditional store as in LoadStoreVariableWithDP, skipping the store when
				// Accu is false.
				_cpu.CodeJump(stEndLabel, true);
				if (am.GetAccessMode(AccessModeFlags.Set))
				{
					_cpu.CodeStoreAcc(tc, RegBase, usWordOffset);
				}
				else
				{
					_cpu.CodeStoreZero(tc, RegBase, usWordOffset);
				}
				_cpu.DefineLabel(stEndLabel);
			}
			else
			{
				Assert(false, "AccessMode not defined!");
			}
		}
		#endregion

		#endregion

		#region CPU Specific functions
		public static string I18N(string st)
		{
			return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), st);
		}

		/// <summary>
		/// Assertions and errors are reported through the CPU helper.
		/// </summary>
		public void Assert(bool bAssert, string stError)
		{
			_cpu.Assert(bAssert, stError);
		}

		public void AddErrorMessage(string stError)
		{
			_cpu.AddErrorMessage(stError);
		}

		private void AppendComment(string stComment)
		{
			// Null comments, such as case entries when the code list is off, are ignored.
			if (_bKeepCodeList && stComment != null)
			{
				_cpu.AppendComment(stComment);
			}
		}

		/// <summary>
		/// The type predicates and register properties below forward to _cpu, so register
		/// identities and type rules are decided there.
		/// </summary>
		private int GetTypeSize(TypeClass tc)
		{
			return _cpu.GetTypeSize(tc);
		}

		private bool IsSigned(TypeClass tc)
		{
			return _cpu.IsSigned(tc);
		}

		private bool IsReal(TypeClass tc)
		{
			return _cpu.IsReal(tc);
		}

		private bool IsLType(TypeClass tc)
		{
			return _cpu.IsLType(tc);
		}

		private bool IsLInteger(TypeClass tc)
		{
			return _cpu.IsLInteger(tc);
		}

		private bool IsString(TypeClass tc)
		{
			return _cpu.IsString(tc);
		}

		private bool Use2Reg(TypeClass tc)
		{
			return _cpu.Use2Reg(tc);
		}

		private bool UseFPU(TypeClass tc)
		{
			return _cpu.UseFPU(tc);
		}

		private Register Accu
		{
			get
			{
				return _cpu.Accu;
			}
		}
		private Register AccuP
		{
			get
			{
				return _cpu.AccuP;
			}
		}
		private Register RegData
		{
			get
			{
				return _cpu.RegData;
			}
		}
		private Register RegTemp
		{
			get
			{
				return _cpu.RegTemp;
			}
		}
		private Register RegXT
		{
			get
			{
				return _cpu.RegXT;
			}
		}
		private Register RegDP
		{
			get
			{
				return _cpu.RegDP;
			}
		}

		#endregion

		#region Language Specific
		/*
		 * Change the comparison operator when the operands are exchanged
		 * Changes: Less(<) -> Greater(>)
		 * 
		 */
		private Operator ChangeOperand(Operator op)
		{
			// Mirrors a comparison for exchanged operands, so a >= b becomes b <= a; Reverse
			// variants map to the plain mirrored operator and equality tests stay unchanged.
			switch (op)
			{
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.EqualReverse:
				case Operator.NotEqualReverse:
				{
					return op;
				}
				
				case Operator.Greater:
				case Operator.GreaterReverse:
				{
					return Operator.Less;
				}
				
				case Operator.Less:
				case Operator.LessReverse:
				{
					return Operator.Greater;
				}
				
				case Operator.GreaterEqual:
				case Operator.GreaterEqualReverse:
				{
					return Operator.LessEqual;
				}
				case Operator.LessEqual:
				case Operator.LessEqualReverse:
				{
					return Operator.GreaterEqual;
				}
			}
			// Non-comparison operators assert and yield Operator.Invalid.
			Assert(false, "Invalid comparison operator");
			return Operator.Invalid;
		}

		private bool GetNumericLiteral(ILiteralValue literal, 
					TypeClass tc, ref Int64Union int64union)
		{
			// Zeroes all 64 bits first so narrower values leave the rest clear; a TRUE Bool sets
			// only the lowest byte to 1.
			int64union.m_ulong = 0;
			switch (literal.KindOf)
			{
				case KindOfLiteral.Bool:
				{
					if (literal.Bool == true)
					{
						int64union.m_byte0 = 1;
					}
					return true;
				}
				case KindOfLiteral.Long:
				{
					int64union.m_long = literal.SignedLong;
					return true;
				}
				case KindOfLiteral.ULong:
				{
					int64union.m_ulong = literal.UnsignedLong;
					return true;
				}
				case KindOfLiteral.Float:
				{
					// A float literal is stored as a 32-bit float for REAL and as a 64-bit double
					// otherwise, so the bit pattern matches the target type's size.
					if (tc == TypeClass.REAL)
					{
						int64union.m_float = (float)literal.Float;
					}
					else
					{
						int64union.m_double = literal.Float;
					}
					return true;
				}
				default:
				{
					// Strings and other literal kinds report false, leaving the union zero.
					return false;
				}
			}
		}


		private bool IsIntermediateResult(PELTELOR.ElreVia.Core.LanguageModel.IExpression expr)
		{
			if (bVersionGreaterEqualV35100 && this.Adapter is PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter6)
			{
                                object property = ((PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter6)Adapter).GetExpressionProperty(PELTELOR.ElreVia.Core.LanguageModel.ExpressionProperties.IntermediateResult, expr);
                                if (property != null && property is bool)
                                {
                                        return (bool)property;
                                }
			}
			return false;
		}
		#endregion

		#region Runtime Area support

		/*
		 * Runtime Areas are a feature where a table (e.g.defined in a symbol file)
		 * defines areas which will be mapped to different address spaces. E.g. the
		 * InputArea (previously this was called Runtime Area) defines the address
		 * ranges AIn, DIn and Dout. By the %I-addressing memory access throug those
		 * address ranges are possible.
		 * For the TI platform 3 Areas are defined %Ix0.1 %Qx0.2 %Mx0.3 which are
		 * directly accessible by the data page.
		 */
		public int GetAreaStartAddress(int nAreaIndex)
		{
			// Searches all areas, including nested ones, for the matching index and returns its
			// start address; an unknown index asserts and yields 0.
			IArea[] Areas = (Adapter as ICodeAdapter3).GetAreasRecursive();
			foreach (IArea area in Areas)
			{
				if (area.Index == nAreaIndex)
				{
					return (int)area.StartAddress;
				}
			}
			Assert(false, "Area not defined");
			return 0;
		}
		#endregion
	}
}
