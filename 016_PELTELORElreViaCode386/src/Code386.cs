/*
 * Implements the 386 code generator and disassembler interfaces by turning a POU's parse tree into
 * machine code through a CPU386 emitter and, when enabled, an SSE2 unit. Setup reads the target
 * settings and compiler-version flags, and Initialize builds the CPU386 from the stack-allocation
 * setting that Setup read, so Setup must run first. Generate(ICompiledPOU) wires one fresh
 * CompiledCode into both the POU and the CPU, then emits prolog, body and epilog. The body is
 * produced by handing the parse tree to the adapter, which calls back into the Generate and
 * GenerateCall2 overloads. An attribute stack carries per-expression state between these
 * callbacks, such as whether the expression is a statement and which XMM register holds its
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Code386
{
	[TypeGuidAttribute("{C746DD9C-011F-4ab9-A555-EB14C69F50CF}")]
	public partial class Code386 :
		ICodegenerator4,
		ICodegenerator3,
		ICodegenerator2,
		ICodegenerator,
		IDisassembler2,
		IDisassembler
	{
		// Private members

		private ICodeAdapter m_codeadapter;
		private IScope m_scope;

		/// <summary>
		/// Offset of the scratch area used for structured return values; Generate(ICompiledPOU)
		/// resets it to 0 for every POU, and GenerateCall2 adds the call's own scratch offset to it
		/// below EBP.
		/// </summary>
		private int m_nScratchOffset = 0;

		private CompiledCode m_code;
		private CPU386 m_cpu;
		private string m_stExitLabel;
		private string m_stContinueLabel;

		private bool m_bSSE2;
		private SSE2Unit m_SSE2Unit;

		/// <summary>
		/// Set only by Setup, and only when the version flag allows it; GetProperty reports it for
		/// eCDecl.
		/// </summary>
		private bool m_bCDECL;

		private bool m_bWindowsStackAllocation;

		private ICompilerVersionManager m_compman;

		/// <summary>
		/// When true, GenerateCall2 writes the call's text into the code as a comment.
		/// </summary>
		private bool m_bDisassemble;

		/// <summary>
		/// Each of these flags caches one comparison of the compiler version in use against a fixed
		/// threshold; they stay false until UpdateCompilerVersions runs with a version manager
		/// available.
		/// </summary>
		private bool _bVersionGreaterEqualV3200;
		private bool _bVersionGreaterEqualV3202;
		private bool _bVersionGreaterEqualV3211;
		private bool _bVersionGreaterEqualV33020;
		private bool _bVersionGreaterEqualV33220;
		private bool _bVersionGreaterEqualV33270;
		private bool _bVersionGreaterEqualV34000;
		private bool _bVersionGreaterEqualV34100;
		private bool _bVersionGreaterEqualV34200;
		private bool _bVersionGreaterEqualV34300;
		private bool _bVersionGreaterEqualV34400;
		private bool _bVersionGreaterEqualV34420;
		private bool _bVersionGreaterEqualV34500;
		private bool _bVersionGreaterEqualV34570;
		private bool _bVersionGreaterEqualV35000;
		private bool _bVersionGreaterEqualV35100;
		private bool _bVersionGreaterEqualV35200;
		private bool _bVersionGreaterEqualV35300;
		private bool _bVersionGreaterEqualV35340;

		// Properties
		public CPU386 CPU
		{
			get { return m_cpu; }
		}

		public bool FPU
		{
			// x86 is little-endian, so multi-dword values are laid out low dword first;
			// GeneratePush relies on this when it pushes the high dword before the low one.
			get { return m_bFPU; }
		}
		public bool bSSE2
		{
			get { return m_bSSE2; }
		}

		public ICodeAdapter Adapter
		{
			get { return m_codeadapter; }
		}
		private ICodeAdapter5 Adapter5
		{
			get { return m_codeadapter as ICodeAdapter5; }
		}

		private IScope Scope
		{
			get { return m_scope;}
		}

		private int ScratchOffset
		{
			get { return m_nScratchOffset; }
			set { m_nScratchOffset = value; }
		}

		// ICodegenerator2
		public bool GetProperty(CodegeneratorProperties cgpProperty)
		{
			// Only eCDecl can report true; every other property falls through to false.
			switch (cgpProperty)
			{
			case CodegeneratorProperties.eCDecl:
				if (m_bCDECL)
					return true;
				return false;
			}
			return false;
		}

		// ICodegenerator3
		public void Setup(ITargetSettings targetSettings)
		{
			// The version manager is fetched before the null check, but an early return on null
			// settings skips UpdateCompilerVersions, so every version flag stays false in that
			// case.
			m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance( typeof(ICompilerVersionManager).FullName ) as ICompilerVersionManager;

			if(targetSettings == null)
				return;
			
			m_bFPU = targetSettings.GetBoolValue(CGConstants.TRG_FPU, true);
			// The breakpoint size is clamped to the range 0..5, e.g. a setting of 7 becomes 5 and
			// -2 becomes 0; this length is passed to each CompiledCode.
			m_nBPLength = targetSettings.GetIntValue(CGConstants.TRG_BREAKPOINT_SIZE, 0);
			if (m_nBPLength > 5)
				m_nBPLength = 5;
			if (m_nBPLength < 0)
				m_nBPLength = 0;

			m_bWindowsStackAllocation = targetSettings.GetBoolValue(CGConstants.TRG_WINDOWS_STACK_ALLOCATION, false);

			UpdateCompilerVersions();
			
			if (bVersionGreaterEqualV35100)
			{
				string st = targetSettings.GetStringValue(CGConstants.TRG_C_CALLING_CONVENTION, "");
				// The comparison ignores case, so "cdecl" also enables it; the empty default
				// leaves m_bCDECL unchanged.
				if (st.ToUpperInvariant() == "CDECL")
				{
					m_bCDECL = true;
				}
			}
			
			// SSE2
			if (bVersionGreaterEqualV35200)
			{
				// Enabling SSE2 switches the FPU path off, so real arithmetic is routed to the
				// SSE2 unit created here instead of the x87 stack.
				m_bSSE2 = targetSettings.GetBoolValue(CGConstants.TRG_SSE2_UNIT, false);
				if (m_bSSE2)
				{
					m_bFPU = false;
					m_SSE2Unit = new SSE2Unit(this);
				}
			}
		}

		private void UpdateCompilerVersions()
		{
			if(m_compman != null)
			{
				// Each flag compares the version in use against its own threshold; if no manager
				// exists, the flags keep their previous values.
				_bVersionGreaterEqualV3200 = (Version)m_compman.CompilerVersionToUse() >= s_v3200;
				_bVersionGreaterEqualV3202 = (Version)m_compman.CompilerVersionToUse() >= s_v3202;
				_bVersionGreaterEqualV3211 = (Version)m_compman.CompilerVersionToUse() >= s_v3211;
				_bVersionGreaterEqualV33020 = (Version)m_compman.CompilerVersionToUse() >= s_v33020;
				_bVersionGreaterEqualV33220 = (Version)m_compman.CompilerVersionToUse() >= s_v33220;
				_bVersionGreaterEqualV33270 = (Version)m_compman.CompilerVersionToUse() >= s_v33270;
				_bVersionGreaterEqualV34000 = (Version)m_compman.CompilerVersionToUse() >= s_v34000;
				_bVersionGreaterEqualV34100 = (Version)m_compman.CompilerVersionToUse() >= s_v34100;
				_bVersionGreaterEqualV34200 = (Version)m_compman.CompilerVersionToUse() >= s_v34200;
				_bVersionGreaterEqualV34300 = (Version)m_compman.CompilerVersionToUse() >= s_v34300;
				_bVersionGreaterEqualV34400 = (Version)m_compman.CompilerVersionToUse() >= s_v34400;
				_bVersionGreaterEqualV34420 = (Version)m_compman.CompilerVersionToUse() >= s_v34420;
				_bVersionGreaterEqualV34500 = (Version)m_compman.CompilerVersionToUse() >= s_v34500;
				_bVersionGreaterEqualV34570 = (Version)m_compman.CompilerVersionToUse() >= s_v34570;
				_bVersionGreaterEqualV35000 = (Version)m_compman.CompilerVersionToUse() >= s_v35000;
				_bVersionGreaterEqualV35100 = (Version)m_compman.CompilerVersionToUse() >= s_v35100;
				_bVersionGreaterEqualV35200 = (Version)m_compman.CompilerVersionToUse() >= s_v35200;
				_bVersionGreaterEqualV35300 = (Version)m_compman.CompilerVersionToUse() >= s_v35300;
				_bVersionGreaterEqualV35340 = (Version)m_compman.CompilerVersionToUse() >= s_v35340;
			}
		}

		public void Initialize(ICodeAdapter codeadapter, IScope scope)
		{
			m_codeadapter = codeadapter;
			m_scope = scope;

			// CPU386 receives the Windows stack allocation setting read in Setup, so a later Setup
			// call does not affect an already built CPU.
			m_cpu = new CPU386(this, this.Adapter, m_bWindowsStackAllocation);
		}

		public bool GenerateDisassembleCode
		{
			set	{ m_bDisassemble = value; }
			get	{ return m_bDisassemble; }
		}

		public bool bVersionGreaterEqualV3200
		{
			get	{ return _bVersionGreaterEqualV3200; }
		}
		public bool bVersionGreaterEqualV3202
		{
			get	{ return _bVersionGreaterEqualV3202; }
		}
		public bool bVersionGreaterEqualV3211
		{
			get	{ return _bVersionGreaterEqualV3211; }
		}
		public bool bVersionGreaterEqualV33020
		{
			get	{ return _bVersionGreaterEqualV33020; }
		}
		public bool bVersionGreaterEqualV33220
		{
			get	{ return _bVersionGreaterEqualV33220; }
		}
		public bool bVersionGreaterEqualV33270
		{
			get	{ return _bVersionGreaterEqualV33270; }
		}
		public bool bVersionGreaterEqualV34000
		{
			get	{ return _bVersionGreaterEqualV34000; }
		}
		public bool bVersionGreaterEqualV34100
		{
			get	{ return _bVersionGreaterEqualV34100; }
		}
		public bool bVersionGreaterEqualV34200
		{
			get	{ return _bVersionGreaterEqualV34200; }
		}
		public bool bVersionGreaterEqualV34300
		{
			get	{ return _bVersionGreaterEqualV34300; }
		}
		public bool bVersionGreaterEqualV34400
		{
			get	{ return _bVersionGreaterEqualV34400; }
		}
		public bool bVersionGreaterEqualV34420
		{
			get	{ return _bVersionGreaterEqualV34420; }
		}
		public bool bVersionGreaterEqualV34500
		{
			get	{ return _bVersionGreaterEqualV34500; }
		}
		public bool bVersionGreaterEqualV34570
		{
			get	{ return _bVersionGreaterEqualV34570; }
		}
		public bool bVersionGreaterEqualV35000
		{
			get	{ return _bVersionGreaterEqualV35000; }
		}
		public bool bVersionGreaterEqualV35100
		{
			get	{ return _bVersionGreaterEqualV35100; }
		}
		public bool bVersionGreaterEqualV35200
		{
			get	{ return _bVersionGreaterEqualV35200; }
		}
		public bool bVersionGreaterEqualV35300
		{
			get	{ return _bVersionGreaterEqualV35300; }
		}
		public bool bVersionGreaterEqualV35340
		{
			get	{ return _bVersionGreaterEqualV35340; }
		}


		public void StartGeneration() { }
		public void EndGeneration() { }
		public bool MotorolaByteOrder
		{
			get	{ return false; }
		}
		public void Generate(ICompiledPOU cpou, bool bKeepCodeList)
		{
			// The attribute stack is emptied at the start of each POU; the assertion after the
			// epilog checks that every push during generation was matched by a pop.
			m_AttributStack.Clear();

			// A new CompiledCode is shared by the POU and the CPU, so everything the CPU emits for
			// this POU lands in the POU's code object.
			m_code = new CompiledCode(m_nBPLength);
			cpou.CompiledCode = m_code;
			m_cpu.CompiledCode = m_code;
			m_nScratchOffset = 0;

			m_cpu.StartGeneration();

			GeneratePOUProlog(cpou);

			Adapter.Generate(cpou.ParseTree);

			GeneratePOUEpilog(cpou);

			m_cpu.EndGeneration(cpou as ICompiledPOU5);

			DebugAssert(m_AttributStack.Count == 0, "Attributstack not clear!");
			// Final assembly of the emitted code happens only after the epilog and the CPU's
			// end-of-generation step.
			m_code.Generate(this, cpou, bKeepCodeList);
		}

		private void PushAttributes()
		{
			m_AttributStack.Push(new Attributes());
		}

		private void PushAttributes(bool bIsStatement)
		{
			m_AttributStack.Push(new Attributes(bIsStatement));
		}

		private void PushAttributes(XMMRegister reg)
		{
			m_AttributStack.Push(new Attributes(reg));
		}

		private void PopAttributes()
		{
			m_AttributStack.Pop();
		}

		private Attributes TopOfStack
		{
			get
			{
				// Returns null when nothing is pushed, so callers that dereference it rely on an
				// earlier push.
				if (m_AttributStack.Count == 0)
					return null;
				return m_AttributStack.Peek() as Attributes;
			}
		}

		private bool IsStatement()
		{
			if (m_AttributStack.Count == 0)
				return false;
			Attributes GenAttrib = m_AttributStack.Peek() as Attributes;
			return GenAttrib.IsStatement;
		}

		private string DefineLabel(string stLabel)
		{
			return m_cpu.DefineLabel(stLabel);
		}
		private string UseLabel(string stLabel)
		{
			return m_cpu.UseLabel(stLabel);
		}

		public void DebugAssert(bool bAssert, string stMessage)
		{
			m_cpu.DebugAssert(bAssert, stMessage);
		}

		private int AppendComment(string stComment)
		{
			return m_cpu.AppendComment(stComment);
		}

		public int StackDisplacement
		{
			get { return 8; }
		}
		public int ParameterDisplacement
		{
			get { return 0; }
		}

		// ICodegenerator
		public void Generate(ISequenceStatement seq)
		{
			IEnumerable<IStatement> enust = null;
			// The newer interface's StatementList is preferred when the sequence provides it.
			if (seq is ISequenceStatement3)
				enust = (seq as ISequenceStatement3).StatementList;
			else
				enust = seq.Statements;
			foreach (IStatement stmt in enust)
				{
					if (bSSE2)
						m_SSE2Unit.CheckRegisterManager();

					// A breakpoint location is defined before each statement's code, and after the
					// statement any leftover XMM result is released and the FPU stack is expected
					// to be empty.
					m_cpu.DefineBreakpoint(stmt);
					XMMRegister reg = AdapterGenerate(stmt);

					FreeLeftOverRegister(reg);
					DebugAssert(m_cpu.FPUEntries == 0, "FPU stack not clear");
					if (bSSE2)
						m_SSE2Unit.CheckRegisterManager();
				}
		}

		public bool Generate( IExpressionStatement expstat )
		{
			if (bSSE2)
				m_SSE2Unit.CheckRegisterManager();

			// From V34100 on, the expression is generated inside a statement frame so its
			// callbacks can tell that the result is not used further.
			if (bVersionGreaterEqualV34100)
				PushAttributes(true);
			Adapter.Generate(expstat.Expr);
			if (m_bSSE2)
				FreeLeftOverRegister(TopOfStack.XMMRegister);
			if (bVersionGreaterEqualV34100)
				PopAttributes();

			// A value left on the FPU stack by an expression statement is unused, so it is popped
			// to keep the FPU stack empty between statements.
			if (m_cpu.FPUEntries > 0 && m_bFPU)
			{
				m_cpu.PopFPUEntry();
				DebugAssert(m_cpu.FPUEntries == 0, "FPU stack not clear");
			}

			if (bSSE2)
				m_SSE2Unit.CheckRegisterManager();

			return true;
		}

		public bool Generate( IBreakPointStatement bpstate )
		{
			m_cpu.DefineBreakpoint(bpstate);

			return true;
		}

		public bool Generate( IThisExpression thisexp, IExpression expInstead )
		{
			AdapterGenerate(expInstead);
			return true;
		}

		private bool IsLikeScalar(ICompiledType type)
		{
			// Returns true only when the adapter supports ICodeAdapter4, the version is at least
			// V34100, the type's class is not already scalar, and the adapter classifies the type
			// as like-scalar.
			if (!(Adapter is ICodeAdapter4))
				return false;
			if(! bVersionGreaterEqualV34100)
				return false;

			if (Adapter.IsScalar(type.Class))
				return false;

			ICodeAdapter4 adapter4 = Adapter as ICodeAdapter4;
			return adapter4.IsLikeScalar(type);
		}

		// Access to MainProgramsm attribute "CallInstance"
		public void GenerateCallInstanceAccess(ICallInstanceExpression callinstexp)
		{
			// On write access the instance pointer in EAX is parked in EDI and EDI is recorded as
			// the value location; a later read access moves it back from EDI into EAX.
			if (callinstexp.WriteAccess)
			{
				m_cpu.UseReg(Register.EDI);
				m_cpu.CodeMove(Register.EDI, Register.EAX);
				callinstexp.IntermediateValueLocation.ValueLocation = Register.EDI;
			}
			else
			{
				Register regEDI = (Register)callinstexp.IntermediateValueLocation.ValueLocation;
				DebugAssert(regEDI == Register.EDI, "GenerateCallInstanceAccess");
				m_cpu.CodeMove(Register.EAX, Register.EDI);
			}
		}

		public void GenerateCall2(ICallExpression call, ISignature signToCall, KindOfCall calltype,
													IExpression expCallTarget, IAssignmentExpression expInstanceAssignment)
		{
			// Plain function calls and calls without an instance assignment go through
			// GenerateCall; only block, method and indirect calls with an instance take the path
			// below.
			if (expInstanceAssignment == null || calltype == KindOfCall.eFunction)
			{
				GenerateCall(call, signToCall, calltype, expCallTarget);
				return;
			}

			if(m_bDisassemble)
			{
				AppendComment(call.ToString());
			}

			String endlabel = null;
			if (((IExpression)call).Condition != null)
			{
				// A conditional call gets a unique label built from the += operator text, and the
				// condition jumps past the whole call to it.
				endlabel = Adapter.MakeUniqueLabel(Adapter.GetOperatorText(Operator.ePlusAssign));
				GenerateConditionalJump(((IExpression)call).Condition, endlabel, true);
			}

			// push the old close pointer
			if (signToCall.GetFlag(SignatureFlag.eCppMethod))
				if (m_cpu.IsUsedReg(Register.EDX))
					m_cpu.CodePush(Register.EDX);
			
			// generate dest address of instance in EDI
			AdapterGenerate(expInstanceAssignment);

			// Only eIndirect, eBlock and eMethod emit code here; any other call kind just frees
			// EDI, restores EDX and defines the end label.
			switch (calltype)
			{
				case KindOfCall.eIndirect:	// ??? to be eliminated ?
				case KindOfCall.eBlock:
				case KindOfCall.eMethod:
				{
					int nSize = signToCall.Size;
					int nRegCount = 0;
					if (bSSE2)
						nRegCount = m_SSE2Unit.UsedRegisterCount;
					else
						nRegCount = m_cpu.FPUEntries;
					int nOverhead = 0; // save space for the registers
					// Live floating-point registers would be destroyed by the call, so from V34100
					// on, each one gets 8 bytes above the parameter area. Example: signature size
					// 12 with two FPU entries gives an overhead of 16, a total of 28, and stores
					// at ESP+12 and ESP+20.
					if (bVersionGreaterEqualV34100 && nRegCount > 0)
					{
						nOverhead = nRegCount*8;
						nSize += nOverhead;
						m_cpu.CodeAllocateStack(nSize, false);
						m_cpu.RecordCodeGenStack(nOverhead);
						// save the registers
						int nOffset = signToCall.Size;
						if (bSSE2)
						{
							List<XMMRegister> list = m_SSE2Unit.GetRegisterList();
							foreach (XMMRegister reg in list)
							{
								if (reg.Used)
								{
									m_SSE2Unit.CodeStoreRelative(reg, Register.ESP, TypeClass.eLREAL, nOffset, Register.NONE, -1);
									nOffset += 8;
								}
							}
						}
						else
						{
							for (int i=0; i<nRegCount; i++)
							{
								// Each FPU entry is stored as an LREAL at the next 8-byte slot
								// above the parameters.
								m_cpu.CodeStoreRelative(Register.NONE, Register.ESP, TypeClass.eLREAL, nOffset, Register.NONE, 0, true);
								nOffset += 8;
							}
						}
					}
					else
						m_cpu.CodeAllocateStack(nSize, false);

					// generate parameters
					for(int i = 0; i < call.InputAssigns.Length; i++)
					{
						XMMRegister reg = AdapterGenerate(call.InputAssigns[i], true);
						FreeLeftOverRegister(reg);
					}

					// push pseudo ThisPointer
					if (signToCall.GetFlag(SignatureFlag.eCppMethod))
						m_cpu.CodePush(Register.EDI);

					// generate target address of call instruction
					if(signToCall.HasAttribute("direct-call"))
					{
						// With the direct-call attribute, the target address comes from an
						// absolute relocation on the signature id placed in EAX instead of from
						// evaluating the call target expression.
						m_cpu.CodeGenerateAbsoluteCallRelocation(-1, Register.EAX, signToCall.Id);
					}
					else
						AdapterGenerate(expCallTarget);

					// The call always goes through EAX, and the breakpoint is defined after it.
					m_cpu.CodeCall(Register.EAX);
					m_cpu.DefineBreakpoint(call);

					// remove pseudo ThisPointer
					if (signToCall.GetFlag(SignatureFlag.eCppMethod))
						m_cpu.CodeClearStack(4, true);

					if (bVersionGreaterEqualV34100 && nRegCount > 0)
					{
						// restore the registers
						if (bSSE2)
						{
							int nOffset = signToCall.Size;
							DebugAssert(nRegCount == m_SSE2Unit.UsedRegisterCount, "SSE register not OK");
							List<XMMRegister> list = m_SSE2Unit.GetRegisterList();
							foreach (XMMRegister reg in list)
							{
								if (reg.Used)
								{
									m_SSE2Unit.CodeLoadRelative(reg, Register.ESP, TypeClass.eLREAL, nOffset, Register.NONE, -1);
									nOffset += 8;
								}
							}
						}
						else
						{
							// FPU values are reloaded from the highest slot down, the reverse of
							// the store order: with a total of 28 this loads ESP+20 and then
							// ESP+12. SSE registers are reloaded in the same list order and
							// offsets used when saving them.
							int nOffset = nSize - 8;
							for (int i=0; i<nRegCount; i++)
							{
								m_cpu.CodeLoadRelative(Register.NONE, Register.ESP, TypeClass.eLREAL, nOffset, Register.NONE, 0);
								nOffset -= 8;
							}
						}
						m_cpu.RecordCodeGenStack(-nOverhead);
					}

					// store output parameter(s) return value(s) to variable(s)
					for (int i = 0; i < call.OutputAssigns.Length; i++)
					{
						XMMRegister reg = AdapterGenerate(call.OutputAssigns[i], true);
						FreeLeftOverRegister(reg);
					}

					// if method has return parameter, get it from frame buffer
					if (signToCall.Outputs.Length >= 1)
					{
						IVariable varOut = signToCall.Outputs[0];
						if (!(signToCall.HasAttribute(CompileAttributes.ATTRIBUTE_CPPCOMPATIBLE) || signToCall.HasAttribute(CompileAttributes.ATTRIBUTE_CPPEXTERNAL)))
						{
							TypeClass type = varOut.CompiledType.Class;
							TypeClass derivedType = varOut.CompiledType.DeRefType.Class;
							// From V35340 on, the dereferenced type class is used unless the
							// output is itself a reference; like-scalar types are then forced to
							// DWORD.
							if (bVersionGreaterEqualV35340 && type != TypeClass.eREFERENCE)		// references keep their own type
							{
								type = derivedType;
							}
							if (IsLikeScalar(varOut.CompiledType))
							{
								type = TypeClass.eDWORD;
								derivedType = TypeClass.eDWORD;
							}
							// A structured return value is copied from the call frame (ESI) into
							// the scratch area at EBP-(ScratchOffset+call.ScratchOffset) (EDI),
							// and that scratch address is left in EAX as the result.
							if (! Adapter.IsScalar(type))
							{
								// instance is pointer; copy structured return value directly there
								if (m_cpu.IsUsedReg(Register.ESI))
								{
									// If ESI is already in use, the source address is computed in
									// EAX first and then moved into ESI.
									m_cpu.CodeLoadRelativeAddress(Register.EAX, Register.ESP, varOut.DataLocation.Offset, Register.NONE, 0);
									m_cpu.UseReg(Register.ESI);
									m_cpu.CodeMove(Register.ESI, Register.EAX);
								}
								else
								{
									m_cpu.UseReg(Register.ESI);
									m_cpu.CodeLoadRelativeAddress(Register.ESI, Register.ESP, varOut.DataLocation.Offset, Register.NONE, 0);
								}
								m_cpu.UseReg(Register.EDI);
								m_cpu.CodeMove(Register.EDI, Register.EBP);
								m_cpu.CodeLoadRelativeAddress(Register.EDI, Register.EDI, -(ScratchOffset+call.ScratchOffset), Register.NONE, 0);
								m_cpu.CodeMove(Register.EAX, Register.EDI);

								int nLength = varOut.CompiledType.DeRefType.Size(Scope);
								m_cpu.CodeMemcopy(Register.EDI, Register.ESI, (uint) nLength, type);
								m_cpu.FreeReg(Register.ESI);
								m_cpu.FreeReg(Register.EDI);
							}
							else if(Use2Reg(type))
							{
								// Two-register values are read as low dword into EAX and high
								// dword from offset+4 into ECX.
								m_cpu.CodeLoadRelative(Register.EAX, Register.ESP, TypeClass.eDWORD, varOut.DataLocation.Offset, Register.NONE, 0);
								m_cpu.CodeLoadRelative(Register.ECX, Register.ESP, TypeClass.eDWORD, varOut.DataLocation.Offset+4, Register.NONE, 0);
							}
							else if (UseSSE(varOut.CompiledType.Class))
							{
								XMMRegister reg = m_SSE2Unit.AllocateRegister();
								int nOffset = varOut.DataLocation.Offset + ParameterDisplacement;
								m_SSE2Unit.CodeLoadRelative(reg, Register.ESP, varOut.CompiledType.Class, nOffset, Register.NONE, -1);
								// The loaded XMM register is recorded on the attribute stack so
								// the caller can find and later free the result.
								this.TopOfStack.XMMRegister = reg;
							}
							else if (type == TypeClass.eREFERENCE)
							{
								m_cpu.CodeLoadRelative(Register.EAX, Register.ESP, TypeClass.eDWORD, varOut.DataLocation.Offset, Register.NONE, 0);
							}
							else
							{
								m_cpu.CodeLoadRelative(Register.EAX, Register.ESP, derivedType, varOut.DataLocation.Offset, Register.NONE, 0);
							}
						}
						else if (m_cpu.IsRealWithFPU(varOut.CompiledType.Class))
						{
							// For C++-compatible or external signatures, a real result is expected
							// on the FPU stack instead of in the frame, and the FPU entry count is
							// adjusted with -1 to account for it.
							m_cpu.DecrementFPUEntries(-1);
						}
					}

					// Releases the parameter area together with any register save area, which
					// nSize already includes.
					m_cpu.CodeClearStack(nSize, false);

					break;
				}
			} // switch

			m_cpu.FreeReg(Register.EDI);

			// restore old this pointer and this pointer
			if(signToCall.GetFlag(SignatureFlag.eCppMethod))
				if(m_cpu.IsUsedReg(Register.EDX))
					m_cpu.CodePop(Register.EDX);

			if (endlabel != null)
				DefineLabel(endlabel);
		}

		/// <summary>
		/// Pushes one parameter of an external call and returns the number of bytes pushed, 4 or 8.
		/// Reference parameters and like-scalar types are pushed as a DWORD pointer or value.
		/// </summary>
		private int GeneratePush(IAssignmentExpression assignExpr)
		{
			IExpression rexp = assignExpr.RValue;
			IExpression lexp = assignExpr.LValue;
			TypeClass lvalueTypeClass;
			// external call generates var in<-out parameter as VAR_IN_OUT_BLOCK (and not as pointer)
			lvalueTypeClass = lexp.Type.DeRefType.Class;
			if(assignExpr.LValue.Type.Class == TypeClass.eREFERENCE)
				lvalueTypeClass = TypeClass.eDWORD;
			if (IsLikeScalar(assignExpr.LValue.Type))
				lvalueTypeClass = TypeClass.eDWORD;
			if (rexp is ILiteralExpression)
			{
				ILiteralExpression litexpr = rexp as ILiteralExpression;
				TypeClass rlittypeclass = litexpr.Type.DeRefType.Class;

				ILiteralValue litval = litexpr.LiteralValue;
				KindOfLiteral klit = litval.KindOf;
				// Numeric and boolean literals are pushed as immediates without generating code.
				// An LREAL float literal is stored as a double and pushed as 8 bytes; any other
				// float literal is narrowed to a float and pushed as 4 bytes.
				if (klit == KindOfLiteral.eUnsigned || klit == KindOfLiteral.eSigned || klit == KindOfLiteral.eFloat || klit == KindOfLiteral.eBool)
				{
					Int64Union un = Int64Union.Empty();

					// The unsigned value is written first and overwritten with the signed value
					// for signed literals.
					un.m_ulong = litval.UnsignedLong;

					if (litval.KindOf == KindOfLiteral.eSigned)
						un.m_long = litval.SignedLong;

					if (litval.KindOf == KindOfLiteral.eFloat)
					{
						if (rlittypeclass == TypeClass.eLREAL)
						{
							un.m_double = litval.Float;
							rlittypeclass = TypeClass.eLWORD;
						}
						else
						{
							un.m_float = (float) litval.Float;
							rlittypeclass = TypeClass.eDWORD;
						}
					}

					int nSize = 4;

					// The high dword is pushed before the low dword, so the low dword ends at the
					// lower address; e.g. an LREAL literal pushes two dwords and returns 8.
					if (Use2Reg(rlittypeclass))
					{
						m_cpu.CodePushParameter(un.m_uint1);
						nSize += 4;
					}

					m_cpu.CodePushParameter(un.m_uint0);

					return nSize;
				}
			}

			bool bTempFPUDisable = false;
			// A REAL or LREAL variable with a data location is loaded as raw bits into integer
			// registers by disabling the FPU for this one generation and treating it as DWORD or
			// LWORD.
			if (lvalueTypeClass == TypeClass.eREAL || lvalueTypeClass == TypeClass.eLREAL)
				if (m_bFPU && rexp is IVariableExpression && rexp.DataLocation(Scope) != null)
				{
					bTempFPUDisable = true;
					m_bFPU = false;
					if (lvalueTypeClass == TypeClass.eREAL)
						lvalueTypeClass = TypeClass.eDWORD;
					else
						lvalueTypeClass = TypeClass.eLWORD;
				}
			try{
				try{
					AdapterGenerate(rexp, true);
				}catch (Exception e) {DebugAssert(false, "Unknown error in generating paraeter");}
			} finally {
				if (bTempFPUDisable)
					m_bFPU = true;
			}

			DebugAssert(Adapter.IsScalar(lvalueTypeClass), "Structured parameter in external function call not allowed"); // parameter is ByRef

			// With the FPU active, the value on the FPU stack is stored into newly allocated stack
			// space of 4 or 8 bytes instead of being pushed from registers.
			if (lvalueTypeClass == TypeClass.eREAL && m_bFPU)
			{
				m_cpu.CodeAllocateStack(4, false);
				m_cpu.CodeStoreRelative(Register.NONE, Register.ESP, TypeClass.eREAL, 0, Register.NONE, -1, true);
				return 4;
			}
			else if (lvalueTypeClass == TypeClass.eLREAL && m_bFPU)
			{
				m_cpu.CodeAllocateStack(8, false);
				m_cpu.CodeStoreRelative(Register.NONE, Register.ESP, TypeClass.eLREAL, 0, Register.NONE, -1, true);
				return 8;
			}

			int size = 4;

			// TypeClass.eLREAL, not handled by FPU...
			if (Use2Reg(lvalueTypeClass))
			{
				// A 64-bit value held in ECX:EAX is pushed high dword first, giving the same
				// little-endian layout as the literal path.
				m_cpu.CodePushParameter(Register.ECX);
				size += 4;
			}

			m_cpu.CodePushParameter(Register.EAX);

			return size;
		}

	}
}
