using System;
using System.Collections.Generic;
using System.Text;
using GuidPair = System.Collections.Generic.KeyValuePair<System.Guid,System.Type>;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Code386
{
	/// <summary>
	/// Main Generator class for all x86 targets. Works as an IExpressionVisitor  transforms an abstract syntax tree into x86 machine code.
	/// </summary>
	public partial class Code386 : ICodegenerator4, IDisassembler2, IDisassembler
	{
		#region Helper methods
		/// <summary>
		/// Calls an external function under the CDECL convention. The order is: optional skip
		/// label, save EDX, spill live x87 entries, push arguments, call through EAX, drop
		/// arguments, fetch the result, reload the spilled entries, restore EDX.
		/// </summary>
		private void GenerateCDECLCall(ICallExpression call, ISignature signToCall, IExpression expCallTarget)
		{
			DebugAssert(!bSSE2, "Target setting 'CDECL' not allowed with SSE2");
			string lblDone = null;
			if(call.Condition != null) // Optimizing is definitely ok here
			{
				lblDone = Adapter.MakeUniqueLabel(Adapter.GetOperatorText(Operator.vbCall));
				GenerateConditionalJump(call.Condition, lblDone, true);
			}
			if(m_cpu.IsUsedReg(Register.EDX))              // save edx if 2register type is used in the current function
				m_cpu.CodePush(Register.EDX);
			int iFPUEntries = m_cpu.FPUEntries;
			// Each entry takes 8 bytes, so 3 entries reserve 24 bytes.
			int iFPUSize = iFPUEntries << 3;
			if(iFPUEntries > 0) {                        // Allocate more space for additional rounding
				m_cpu.CodeAllocateStack(iFPUSize, true);
				PushFPUEntries(iFPUEntries, 0);
			}
			int nSizeCall = 0;
			// Arguments are pushed last to first, so the first one ends at the lowest address.
			for(int i = call.InputAssigns.Length-1; i >= 0; i--) {               // Generate all arguments
				nSizeCall += GeneratePush(call.InputAssigns[i]);
			}
			if(nSizeCall > signToCall.Size)
				m_cpu.RecordCodeGenStack(nSizeCall-signToCall.Size);             // record additional stack size required for argument array copy operation
			if(signToCall.HasAttribute("direct-call"))
				m_cpu.CodeGenerateAbsoluteCallRelocation(-1, Register.EAX, signToCall.Id);
			else
				AdapterGenerate(expCallTarget);
			m_cpu.CodeCall(Register.EAX);  		                             // call reg:32
			m_cpu.DefineBreakpoint(call);
			if(nSizeCall > signToCall.Size)   									// remove memcpy record
				m_cpu.RecordCodeGenStack(-(nSizeCall-signToCall.Size));

			// The caller removes the arguments. This must happen before the spilled FPU entries
			// are reloaded from ESP+0.
			if(nSizeCall > 0)                               // remove parameters from stack
				m_cpu.CodeClearStack(nSizeCall, false);
			DebugAssert(call.OutputAssigns.Length == 0, "Invalid external call");

			// get return value if external function was specified,
			// no jump (overloading) function (which does not have RetType)
			// and return value is available

			if((signToCall.Outputs.Length) >= 1) {
				IVariable varOut = signToCall.Outputs[0];
				TypeClass cls = varOut.CompiledType.DeRefType.Class;
				// Pointer-like and BITSTRING results are returned as dwords. Without an FPU, a
				// REAL result is taken as a dword and an LREAL as a two-register lword.
				if(IsLikeScalar(varOut.CompiledType))
					cls = TypeClass.Dword;
				if(varOut.CompiledType.Class == TypeClass.Bitstring)
					cls = TypeClass.Dword;
				if(cls == TypeClass.Real && !m_bFPU)
					cls = TypeClass.Dword;
				if(cls == TypeClass.LReal && !m_bFPU)
					cls = TypeClass.Lword;

				DebugAssert(Adapter.IsScalar(cls), "Structured return value in external function call not allowed");

				int nOutSize = Adapter.GetTypeSize(cls);

				if(Adapter.IsReal(cls))                    // Mark as occupied register for adapter
					m_cpu.IncrementFPUEntries(1);
				else if(nOutSize > 4)                      // 2register type, move result from eax to ecx
					m_cpu.CodeMove(Register.ECX, Register.EDX);
			}

			if(iFPUEntries > 0) {
				// Entries were stored at ascending offsets starting from the top of the FPU stack,
				// so they are reloaded from the highest offset downward. With 3 entries the stores
				// went to 0, 8 and 16 and the loads come from 16, 8 and 0, which puts the original
				// top back on top. This runs after the arguments are cleared, so the save area is
				// at ESP again.
				PopFPUEntries(iFPUEntries, iFPUSize-8);
				m_cpu.CodeClearStack(iFPUSize, true);       // remove parameters from stack
			}
			if(m_cpu.IsUsedReg(Register.EDX))        // restore edx if 2register type is used in the current function
				m_cpu.CodePop(Register.EDX);

			if(lblDone != null)
				DefineLabel(lblDone);
		}

		/// <summary>
		/// Spills nEntries x87 values as 8-byte LREALs at ascending ESP offsets. Each store pops,
		/// so the FPU stack is empty afterwards.
		/// </summary>
		private void PushFPUEntries(int nEntries, int nOffset)
		{
			DebugAssert(FPU, "Invalid FPU usage");
			for(int i = 0; i < nEntries; i++) {
				m_cpu.CodeStoreRelative(Register.NONE, Register.ESP, TypeClass.LReal, nOffset, Register.NONE, 0, true);  // true -> pop
				nOffset += 8;       // all registers are temp. double registers
			}
		}

		/// <summary>
		/// Reloads in descending offset order, so nOffset must point to the last slot written by
		/// PushFPUEntries.
		/// </summary>
		private void PopFPUEntries(int nEntries, int nOffset)
		{
			DebugAssert(FPU, "Invalid FPU usage");
			for(int i = 0; i < nEntries; i++) {
				m_cpu.CodeLoadRelative(Register.NONE, Register.ESP, TypeClass.LReal, nOffset, Register.NONE, 0);
				nOffset -= 8;       // all registers are temp. double registers
			}
		}
		#endregion

		/// <summary>
		/// External calls with the CDECL setting go through GenerateCDECLCall. EDX is saved around
		/// the call only for external calls.
		/// </summary>
		public void GenerateCall(ICallExpression call, ISignature signToCall, KindOfCall calltype, IExpression expCallTarget)
		{
			if(m_bDisassemble)
				AppendComment(call.ToString());

			bool bCPPCall = signToCall.GetFlag(SignatureFlag.External);
			if(bCPPCall && m_bCDECL) {			// CDECL call convention calls not supported for SSE2 because en/dis- shedule of
				GenerateCDECLCall(call, signToCall, expCallTarget);  // xmm-registers ends finally up worse than the actual rare usage of CDECL calls.
				return;
			}
			string lblDone = null;
			if(call.Condition != null) // Optimizing is definitely ok here
			{
				lblDone = Adapter.MakeUniqueLabel(Adapter.GetOperatorText(Operator.vbCall));
				GenerateConditionalJump(call.Condition, lblDone, true);
			}

			if(bCPPCall && m_cpu.IsUsedReg(Register.EDX))              // save edx if 2register register is used in the current function
				m_cpu.CodePush(Register.EDX);
					
			switch(calltype) {
				case KindOfCall.FUNCTION: {
						// The FUNCTION path allocates no stack and saves no FPU or SSE registers,
						// hence the requirement that the FPU stack be empty.
						if(bVersionGreaterEqualV34100)
							DebugAssert(m_cpu.FPUEntries == 0, "FPU stack not empty");

						// generate input assignments
						for(int i = 0; i < call.InputAssigns.Length; i++) {
							XMMRegister reg = AdapterGenerate(call.InputAssigns[i], true);
							FreeLeftOverRegister(reg);
						}
					
						// call procedure
						if(signToCall.HasAttribute("direct-call"))
							m_cpu.CodeGenerateAbsoluteCallRelocation(-1, Register.EAX, signToCall.Id);
						else
							Adapter.Generate(expCallTarget);
						m_cpu.CodeCall(Register.EAX);					// call reg:32
						m_cpu.DefineBreakpoint(call);

						// As we assume an already lvalue-convert CodeGenerator we must call rvalue here for FB or otherwise an output assign (formal call only) may
						// lead to a Code386 assertation, because etc. INT_TO_LREAL is supposed to
						for(int i = 0; i < call.OutputAssigns.Length; i++) {
							XMMRegister reg = AdapterGenerate(call.OutputAssigns[i], true);
							FreeLeftOverRegister(reg);
						}
					}
					break;

				case KindOfCall.PROCEDURE:
				case KindOfCall.ACTION:
				case KindOfCall.METHOD: {
						int nSizeCall = signToCall.Size;
						int nFPUEntries = 0;
						if(bSSE2)
						{
							nFPUEntries = m_SSE2Unit.UsedRegisterCount; // Regardless of whether the call is a cpp-, relocatable or runtime system one we have to save the register usage state for restoration after the call
						}
						else
						{
							nFPUEntries = m_cpu.FPUEntries;
						}
						int iFPUSize = 0;
						// The save area sits above the parameter block, at offset signToCall.Size.
						// With Size 12 and 2 live entries, iFPUSize is 16, nSizeCall becomes 28
						// and the values go to [ESP+12] and [ESP+20]. One allocation covers both,
						// and the final clear removes both.
						if(bVersionGreaterEqualV34100 && nFPUEntries > 0) {
							iFPUSize = nFPUEntries << 3;
							nSizeCall += iFPUSize;
							m_cpu.CodeAllocateStack(nSizeCall, false);			// allocate stack for parameters + additional FPU space
							m_cpu.RecordCodeGenStack(iFPUSize);                 // record FPU usage
							int nOffset = signToCall.Size;
							if(bSSE2)
							{
								List<XMMRegister> list = m_SSE2Unit.GetRegisterList();
								foreach(XMMRegister xmm in list)
								{
									if(xmm.Used)
									{
										m_SSE2Unit.CodeStoreRelative(xmm, Register.ESP, TypeClass.LReal, nOffset, Register.NONE, -1);
										nOffset += 8;
									}
								}
							}
							else
							{
								PushFPUEntries(nFPUEntries, nOffset);							// insert FPU entries at runtime
							}
						} else {
							m_cpu.CodeAllocateStack(nSizeCall, false);			// allocate stack for parameters
						}

						// generate input assignments
						for(int i = 0; i < call.InputAssigns.Length; i++) {
							XMMRegister reg = AdapterGenerate(call.InputAssigns[i], true);
							FreeLeftOverRegister(reg);
						}
						// The pointer is pushed after the inputs so it does not shift the ESP
						// offsets they were stored at. It is removed directly after the call so
						// the result reads below find the parameter block at ESP again.
						if(bCPPCall && !signToCall.HasAttribute(CompileAttributes.ATTRIBUTE_CPPEXTERNAL))
							m_cpu.CodePush(Register.ESP);		// pass assumed external call return value pointer

						// call procedure
						if(signToCall.HasAttribute("direct-call"))
							m_cpu.CodeGenerateAbsoluteCallRelocation(-1, Register.EAX, signToCall.Id);
						else
							AdapterGenerate(expCallTarget);

						m_cpu.CodeCall(Register.EAX); 		// call reg:32
						m_cpu.DefineBreakpoint(call);
						if(bCPPCall && !signToCall.HasAttribute(CompileAttributes.ATTRIBUTE_CPPEXTERNAL))
							m_cpu.CodeClearStack(4, true);			// remove assumed external call return value pointer

						if(bVersionGreaterEqualV34100 && nFPUEntries > 0) {
							if(bSSE2)
							{
								int nOffset = signToCall.Size;
								// The SSE values are stored and reloaded by walking the same
								// register list in the same order. Each register gets its own slot
								// back only if the set of used registers is unchanged across the
								// call.
								DebugAssert(nFPUEntries == m_SSE2Unit.UsedRegisterCount, "SSE register not OK");
								List<XMMRegister> list = m_SSE2Unit.GetRegisterList();
								foreach(XMMRegister xmm in list)
								{
									if(xmm.Used)
									{
										m_SSE2Unit.CodeLoadRelative(xmm, Register.ESP, TypeClass.LReal, nOffset, Register.NONE, -1);
										nOffset += 8;
									}
								}
							}
							else
							{
								// Reads the x87 entries back from nSizeCall-8 downward, the
								// reverse of the store order. In the example above that is 20,
								// then 12.
								PopFPUEntries(nFPUEntries, nSizeCall-8);
							}
							// Must balance the RecordCodeGenStack(iFPUSize) made when the space
							// was allocated.
							m_cpu.RecordCodeGenStack(-iFPUSize);
						}

						// As we assume an already lvalue-convert CodeGenerator we must call rvalue here for FB or otherwise an output assign (formal call only) may
						// lead to an Code386 assertation, because etc. INT_TO_LREAL is supposed to
						for(int i = 0; i < call.OutputAssigns.Length; i++) {
							XMMRegister reg = AdapterGenerate(call.OutputAssigns[i], true);
							FreeLeftOverRegister(reg);
						}
						// The result is read ESP-relative from the parameter block, so this must
						// stay before the final CodeClearStack.
						if(signToCall.Outputs.Length >= 1) {
							IVariable outvar = signToCall.Outputs[0];
							if(!signToCall.HasAttribute(CompileAttributes.ATTRIBUTE_CPPCOMPATIBLE) && !signToCall.HasAttribute(CompileAttributes.ATTRIBUTE_CPPEXTERNAL))
							{
								TypeClass tcOutput = outvar.CompiledType.Class;
								TypeClass cls = outvar.CompiledType.DeRefType.Class;
								// From bVersionGreaterEqualV35100 on, the dereferenced class is
								// used, except for BITSTRING, which keeps its own class and is
								// loaded as a dword below.
								if(bVersionGreaterEqualV35100 && tcOutput != TypeClass.Bitstring)			// BITSTRING is a special IEC type...
									tcOutput = cls;
								if(IsLikeScalar(outvar.CompiledType)) {		// $ADR function
									tcOutput = TypeClass.Dword;
									cls = TypeClass.Dword;
								}
								// A structured result is copied from the parameter block into this
								// call's scratch area in the frame, at
								// EBP-(ScratchOffset+call.ScratchOffset). EAX is left holding that
								// scratch address as the call's value.
								if(!Adapter.IsScalar(tcOutput)) {        // structured result value
									if(m_cpu.IsUsedReg(Register.ESI)) {          // save esi if needed
										m_cpu.CodeLoadRelativeAddress(Register.EAX, Register.ESP, outvar.DataLocation.Offset, Register.NONE, 0);
										m_cpu.UseReg(Register.ESI);
										m_cpu.CodeMove(Register.ESI, Register.EAX);
									} else {
										m_cpu.UseReg(Register.ESI);
										m_cpu.CodeLoadRelativeAddress(Register.ESI, Register.ESP, outvar.DataLocation.Offset, Register.NONE, 0);
									}
									m_cpu.UseReg(Register.EDI);
									m_cpu.CodeMove(Register.EDI, Register.EBP);
									m_cpu.CodeLoadRelativeAddress(Register.EDI, Register.EDI, -(ScratchOffset+((IExpression)call).ScratchOffset), Register.NONE, 0);
									m_cpu.CodeMove(Register.EAX, Register.EDI);
									int nsize = outvar.CompiledType.DeRefType.Size(Scope);
									m_cpu.CodeMemcopy(Register.EDI, Register.ESI, (uint)nsize, tcOutput);
									m_cpu.FreeReg(Register.ESI);
									m_cpu.FreeReg(Register.EDI);
                                }
								else if(Use2Reg(tcOutput)) {		// 64 bit non FPU result value
									m_cpu.CodeLoadRelative(Register.EAX, Register.ESP, TypeClass.Dword, outvar.DataLocation.Offset, Register.NONE, 0);
									m_cpu.CodeLoadRelative(Register.ECX, Register.ESP, TypeClass.Dword, outvar.DataLocation.Offset+4, Register.NONE, 0);
								}
								else if(UseSSE(outvar.CompiledType.Class))
								{
									XMMRegister newReg = m_SSE2Unit.AllocateRegister();
									int nOffset = outvar.DataLocation.Offset + ParameterDisplacement;
									m_SSE2Unit.CodeLoadRelative(newReg, Register.ESP, outvar.CompiledType.Class, nOffset, Register.NONE, -1);
									TopOfStack.XMMRegister = newReg;
								}
								else if(tcOutput == TypeClass.Bitstring) {
									m_cpu.CodeLoadRelative(Register.EAX, Register.ESP, TypeClass.Dword, outvar.DataLocation.Offset, Register.NONE, 0);
								}
								else
								{	// scalar result value
									m_cpu.CodeLoadRelative(Register.EAX, Register.ESP, cls, outvar.DataLocation.Offset, Register.NONE, 0);
								}
							}
							else
							{  // external call or extern from Lib: just make room for result value
								if(m_cpu.IsRealWithFPU(outvar.CompiledType.Class))
									m_cpu.DecrementFPUEntries(-1);
							}
						}
						// nSizeCall includes the FPU save area, so this removes both.
						m_cpu.CodeClearStack(nSizeCall, false);       // remove parameters from stack
					}
					break;
			}

			if(bCPPCall && m_cpu.IsUsedReg(Register.EDX))        // restore edx if 2register register is used in the current function
				m_cpu.CodePop(Register.EDX);

			if(lblDone != null)
				DefineLabel(lblDone);
		}

		/// <summary>
		/// Check for and analyze a jump instruction.
		/// </summary>
		/// <param name="byCode">Code bytes for analyses. Code must be left-aligned.</param>
		/// <param name="nOffset">The jump offset</param>
		/// <returns></returns>
		public bool AnalyzeJumpInstruction(byte[] byCode, out int nOffset, out bool bConditional)
		{
			nOffset = 0;
			bConditional = true;
			if(!IsJumpInstruction(byCode))
				return false;

			// E9 (near JMP), EB (short JMP) and E8 (CALL) are unconditional. Everything else
			// accepted by IsJumpInstruction counts as conditional.
			bConditional = (byCode[0] != 0xe9 && byCode[0] != 0xeb && byCode[0] != 0xe8);
			// In the 2-byte forms the displacement is byte 1. E9/E8 hold a 32-bit value from byte
			// 1, and 0F 8x jcc hold it from byte 2, after the two opcode bytes.
			if(byCode.Length == 2)						// short version jxx or JMP
				nOffset = (sbyte)byCode[1];
			else if(byCode[0] == 0xe9 || byCode[0] == 0xe8)		// near version JMP
				nOffset = BitConverter.ToInt32(byCode, 1);
			else										// near version jxx
				nOffset = BitConverter.ToInt32(byCode, 2);

			return true;
		}

		public bool IsIntermediateResult(IExpression expr)
		{
			// Returns true only when bVersionGreaterEqualV35100 is set, the adapter implements
			// ICodeAdapter6 and it reports a bool true. Every other case yields false.
			if(bVersionGreaterEqualV35100)
			{
				ICodeAdapter6 adapter = m_codeadapter as ICodeAdapter6;
				if(adapter != null)
				{
					object property = adapter.GetExpressionProperty(ExpressionProperties.IsIntermediate, expr);
					if(property != null && property is bool)
						return (bool)property;
				}
			}
			return false;
		}

		/// <summary>
		/// Check for a unconditional jump instruction.
		/// </summary>
		/// <param name="byCode">Code bytes for analyses. Code must be left-aligned.</param>
		/// <returns></returns>
		public bool IsUnconditionalJump(byte[] byCode)
		{
			return (byCode[0] == 0xe9 || byCode[0] == 0xeb || byCode[0] == 0xe8);
		}

		/// <summary>
		/// Check for a conditional jump instruction.
		/// </summary>
		/// <param name="byCode">Code bytes for analyses. Code must be left-aligned.</param>
		/// <returns></returns>
		public bool IsJumpInstruction(byte[] byCode)
		{
			if(byCode.Length == 6) {
				// Bit 7 set in the second byte selects the two-byte conditional jumps 0F 80 to 0F
				// 8F.
				if(byCode[0] == 0x0f && (byCode[1] | 0x80) == byCode[1])
					return true;								// near retlative conditional jump instruction
			} else if(byCode.Length == 5) {
				if(byCode[0] == 0xe9 || byCode[0] == 0xe8)
					return true;								// near relative jump instruction (0xe8: call)
			} else if(byCode.Length == 2) {
				// High nibble 7 covers the short jcc codes 70 to 7F. High nibble E covers
				// LOOP/JCXZ and the short JMP EB.
				uint uI = (uint)(byCode[0] & 0xf0);
				if(uI == 0x70 || uI == 0xe0)
					return true;								// short relative conditional jump instruction or loop instruction
			}
			return false;
		}

		public bool IsCallInstruction(byte[] byCode)
		{
			if(byCode.Length < 2)
				return false;

			if(byCode[0] == 0xe8)    // near call
				return true;

			if(byCode[0] != 0xff)
				return false;

			// 0xFF is accepted only when the second byte has bits 7, 6 and 4 set, e.g. FF D0, the
			// register-indirect call through EAX.
			if( (byCode[1] & 0xd0) != 0xd0)
				return false;

			return true;
		}

		/// <summary>
		/// Try to change an near jump instruction to give one into a short one.
		/// </summary>
		/// <param name="iInstructionIndex">Index of the instruction to change.</param>
		/// <param name="nDistance">Distance to the jump target.</param>
		public void OptimizeJumpInstruction(int iInstructionIndex, int nDistance)
		{
			// Only displacements that fit a signed byte can use the 2-byte form. E8 has no short
			// form and is left unchanged.
			if(nDistance >= -128 && nDistance <= 127)	{
				byte[] code = m_code.GetCode(iInstructionIndex);
				if(!IsJumpInstruction(code)) {
					DebugAssert(false, "OptimizeJumpInstruction");
					return;
				}
				if(code[0] == 0xe9) {              // unconditional near -> JMP
					byte[] replacement = new byte[2] {0xeb, 0x00};
					m_code.Replace(iInstructionIndex, replacement);
				} else if(code[0] == 0x0f) {        // priorly optimized conditional near -> conditional short
					byte[] replacement = new byte[2];
					byte value = (byte)(code[1]&0x0f);
					// The condition nibble carries over, so 0F 84 (near JE) becomes 74. The
					// displacement byte is a placeholder that ResolveLabel fills.
					replacement[0] = (byte)(0x70 | value);
					replacement[1] = 0x00;
					m_code.Replace(iInstructionIndex, replacement);
				}
			}
		}

		/// <summary>
		/// Resolve a label after the size is known.
		/// </summary>
		/// <param name="iInstruction">Index of the instruction to be resolved.</param>
		/// <param name="nDistance">The ditance to the target. Must be in range if instruction is a short jump.</param>
		public void ResolveLabel(int iInstruction, int nDistance)
		{
			byte[] code = m_code.GetCode(iInstruction);
			DebugAssert(IsJumpInstruction(code), "Unable to resolve label");
			if(code.Length == 2) {
				DebugAssert(nDistance >= -128 && nDistance <= 127, "Distance too big!");
				// Going through sbyte keeps negative distances in two's-complement form, e.g. -2
				// becomes 0xFE.
				sbyte nDistanceByte = (sbyte)nDistance;
				code[1] = (byte)nDistanceByte;
			} else {
				// BitConverter yields the host byte order, which on x86 is the little-endian order
				// the instruction encoding expects.
				byte[] nDist = BitConverter.GetBytes(nDistance);
				if(code[0] == 0xe9 || code[0] == 0xe8) {      // e9 is near relative jump, e8 near relative call
					nDist.CopyTo(code, 1);
				} else {
					nDist.CopyTo(code, 2);  // else jcc will have been inserted on offset 2 : [0f|jcc]
				}
			}
		}

		#region IJumpStatementVisitor Members

		public bool Generate(IJumpStatement gotost)
		{
			if(m_bDisassemble)
				AppendComment(gotost.ToString());
			if(gotost.Condition == null) {
				GenerateJump(gotost.Label);
			} else {
				GenerateConditionalJump(gotost.Condition, gotost.Label, false);
			}
			return true;
		}

		#endregion

		#region ILabelStatementVisitor Members

		public bool Generate(ILabelStatement label)
		{
			DefineLabel(label.Text);
			return true;
		}

		#endregion

		// private flow control methods

		private void GenerateJump(string stLabel)
		{
			m_cpu.CodeJump(Condition.VOID, stLabel);
		}

		private void GenerateJump(Condition cond, string stLabel, bool bJumpIfFalse)
		{
			// VOID means the expression recorded no condition. The jump then becomes TRUE, or
			// FALSE when jumping on false.
			if(cond != Condition.VOID) {
				if(bJumpIfFalse)
					cond = NegateCondition(cond);
			} else {
				cond = Condition.TRUE;
				if(bJumpIfFalse)
					cond = Condition.FALSE;
			}
			m_cpu.CodeJump(cond, stLabel);
		}

		private void GenerateConditionalJump(IExpression expr, string stLabel, bool bJumpIfFalse)
		{
			// evaluate expression in termination context
			SetOptimizeJump(expr, true);
			SetLabel(expr, stLabel);
			SetJumpIfFalse(expr, bJumpIfFalse);
            XMMRegister reg = AdapterGenerate(expr);
			FreeLeftOverRegister(reg);
			string stResultLabel = GetLabel(expr);
			if(string.IsNullOrEmpty(stResultLabel))
				return;                                         // jump already generated by the expression itself
			DebugAssert(stResultLabel == stLabel, "Label redefined");
			GenerateJump(GetCondition(expr), stLabel, bJumpIfFalse);
		}

		private void GenerateShortCircuit(IOperatorExpression op, ICompiledType type)
		{
			TypeClass result = type.Class;
			TypeClass left = op.Operands[0].Type.DeRefType.Class;
			TypeClass right = op.Operands[1].Type.DeRefType.Class;
			// Both operands and the result must be BOOL or discrete; anything else asserts and
			// emits nothing.
			if((result != TypeClass.Bool && result != TypeClass.Discrete)
				|| (left != TypeClass.Bool && left != TypeClass.Discrete)
				|| (right != TypeClass.Bool && right != TypeClass.Discrete)) {
				DebugAssert(false, "Invalid type for short-circuit evaluation");
				return;
			}

			switch(op.Code) {
			// The operands are expected to leave flags where EQ means false. With a jump-if-false
			// target, either false operand jumps straight to the target. With a jump-if-true
			// target, a false left operand skips to lbltest past the test of the right one, and
			// only a true right operand jumps. Without the optimization, a false left operand
			// skips the right one and the flags at lbltest still hold the left result.
			case Operator.and:
				AdapterGenerate(op.Operands[0]);
				bool jopt = GetOptimizeJump(op);
				string lbltest = Adapter.MakeUniqueLabel("ShortCircuit");
				if(jopt) {
					string lblresult = GetLabel(op);
					DebugAssert(!string.IsNullOrEmpty(lblresult), "Label not known");
					if(GetJumpIfFalse(op)) {                              // result <false> is known b4 traversal of right side
						m_cpu.CodeJump(Condition.EQ, lblresult);             // so jump it if left value is false
					} else {                                                // result <true> if known to be false
						m_cpu.CodeJump(Condition.EQ, lbltest);               // if we jump, we must create a label for it to jump to on failed test
					}
				} else {
					m_cpu.CodeJump(Condition.EQ, lbltest);
				}
				AdapterGenerate(op.Operands[1]);
				if(jopt) {
					string lblresult = GetLabel(op);
					if(GetJumpIfFalse(op)) {    // result <false> is known b4 traversal of right side
						m_cpu.CodeJump(Condition.EQ, lblresult);             // so jump if we in fact got a false
					} else {                                                // result <true> if known to be false
						m_cpu.CodeJump(Condition.NE, lblresult);             // so if we have string a true, jump to the failover target label
						DefineLabel(lbltest);                                 // now define a local label for a false first operand
					}
					// Clearing the label tells GenerateConditionalJump that the jump has already
					// been emitted.
					SetLabel(op, null);
				} else {
					DefineLabel(lbltest);
				}
				break;
			// This mirrors AND. With a jump-if-false target, a true left operand skips to lbltest2
			// and a false right one jumps. With a jump-if-true target, either true operand jumps.
			case Operator.or:
				AdapterGenerate(op.Operands[0]);
				bool jopt2 = GetOptimizeJump(op);                               // same for OR than for AND, but contrary
				string lbltest2 = Adapter.MakeUniqueLabel("ShortCircuit");
				if(jopt2) {
					string lblresult = GetLabel(op);
					DebugAssert(!string.IsNullOrEmpty(lblresult), "Label not known");
					if(GetJumpIfFalse(op)) {                              // result <false> is known b4 traversal of right side
						m_cpu.CodeJump(Condition.NE, lbltest2);
					} else {                                                // result <true> if known to be false
						m_cpu.CodeJump(Condition.NE, lblresult);
					}
				} else {
					m_cpu.CodeJump(Condition.NE, lbltest2);
				}
				AdapterGenerate(op.Operands[1]);
				if(jopt2) {
					string lblresult = GetLabel(op);
					if(GetJumpIfFalse(op)) {    // result <false> is known b4 traversal of right side
						m_cpu.CodeJump(Condition.EQ, lblresult);
						DefineLabel(lbltest2);
					} else {                                                // result <true> if known to be false
						m_cpu.CodeJump(Condition.NE, lblresult);
					}
					SetLabel(op, null);
				} else {
					DefineLabel(lbltest2);
				}
				break;
			default:
				DebugAssert(false, "Invalid operator for short-circuit evaluation");
				break;
			}
		}

		// utility methods
		static private Condition NegateCondition(Condition cond)
		{
			switch(cond) {
			case Condition.EQ:
				return Condition.NE;
			case Condition.NE:
				return Condition.EQ;
			case Condition.LT_SIGNED:
				return Condition.GE_SIGNED;
			case Condition.LT_UNSIGNED:
				return Condition.GE_UNSIGNED;
			case Condition.LE_SIGNED:
				return Condition.GT_SIGNED;
			case Condition.LE_UNSIGNED:
				return Condition.GT_UNSIGNED;
			case Condition.GT_SIGNED:
				return Condition.LE_SIGNED;
			case Condition.GT_UNSIGNED:
				return Condition.LE_UNSIGNED;
			case Condition.GE_SIGNED:
				return Condition.LT_SIGNED;
			case Condition.GE_UNSIGNED:
				return Condition.LT_UNSIGNED;
			case Condition.TRUE:
				return Condition.FALSE;
			case Condition.FALSE:
				return Condition.TRUE;
			default:
				// Conditions without an opposite, such as VOID, are returned unchanged.
				return cond;
			}
		}

		/// <summary>
		/// Attributes are stored through ICodeAdapter2 when the adapter provides it, otherwise on
		/// the expression itself. Getters and setters must use the same storage.
		/// </summary>
		private AttributesX86 GetCGAttributes(IExprement expr) {
			if(m_codeadapter is ICodeAdapter2)
				return (m_codeadapter as ICodeAdapter2).GetCGAttributes(expr) as AttributesX86;
			else
				return expr.CGAttributes as AttributesX86;
		}

		private void SetCGAttributes(IExprement expr, AttributesX86 attr) {
			if(m_codeadapter is ICodeAdapter2)
				(m_codeadapter as ICodeAdapter2).SetCGAttributes(expr, attr);
			else
				expr.CGAttributes = attr;
		}

		// methods for storing and retrieving the necessary information
		private void SetCondition(IExprement expr, Condition cond)
		{
			// The setters create the attribute object on first use. The getters never create one
			// and return defaults instead: VOID, false, a null label or EAX.
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null) {
				attr = new AttributesX86();
				SetCGAttributes(expr, attr);
			}
			attr.Cond = cond;
		}

		private Condition GetCondition(IExprement expr)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null)
				return Condition.VOID;
			return attr.Cond;
		}

		private void SetAccessMode(IExprement expr, AccessModeFlags amf)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null) {
				attr = new AttributesX86();
				SetCGAttributes(expr, attr);
			}
			attr.OverwriteAM = amf;
		}

		private void SetOptimizeJump(IExprement expr, bool bSet)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null) {
				attr = new AttributesX86();
				SetCGAttributes(expr, attr);
			}
			attr.OptimizeJump = bSet;
		}

		private bool GetOptimizeJump(IExprement expr)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null)
				return false;
			return attr.OptimizeJump;
		}

		private void SetLabel(IExprement expr, string stLabel)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null) {
				attr = new AttributesX86();
				SetCGAttributes(expr, attr);
			}
			attr.Label = stLabel;
		}

		private string GetLabel(IExprement expr)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null)
				return null;
			return attr.Label;
		}

		private void SetJumpIfFalse(IExprement expr, bool bJumpIfFalse)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null) {
				attr = new AttributesX86();
				SetCGAttributes(expr, attr);
			}
			attr.JumpIfFalse = bJumpIfFalse;
		}

		private bool GetJumpIfFalse(IExprement expr)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null)
				return false;
			return attr.JumpIfFalse;
		}

		private void SetRegister(IExprement expr, Register byReg)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null) {
				attr = new AttributesX86();
				SetCGAttributes(expr, attr);
			}
			attr.Reg = byReg;
		}

		private Register GetRegister(IExprement expr)
		{
			AttributesX86 attr = GetCGAttributes(expr);
			if(attr == null)
				return Register.EAX;
			return attr.Reg;
		}

		#region Methods handling IStatementVisitor and IEmptyStatementVisitor messages
		#region IEmptyStatementVisitor Members

		public bool Generate(IEmptyStatement empty)
		{
			// no code to generate
			return false;
		}
		#endregion
		#endregion

		#region other control statements

		#region IWhileStatementVisitor Members

		/// <summary>
		/// The layout is: test label, jump to exit when the condition is false, body, jump back to
		/// test, exit label. The condition is evaluated again on every pass.
		/// </summary>
		public bool Generate(IWhileStatement whilst)
		{
			// build branching code
			string stKwWhile = Adapter.GetOperatorText(Operator.While);
			string stKwEnd = Adapter.GetOperatorText(Operator.End);
			if(m_bDisassemble) {
				string strText = string.Format("{0} ({1}) DO", stKwWhile, whilst.Condition.ToString());
				AppendComment(strText);
			}

			string stTest = DefineLabel(Adapter.MakeUniqueLabel(stKwWhile)); // repetition is before evaluation
			string stExit = Adapter.MakeUniqueLabel(stKwEnd);

			GenerateConditionalJump(whilst.Condition, stExit, true);

			// The exit and continue labels are swapped in for the body and restored afterwards, so
			// code using m_stExitLabel or m_stContinueLabel inside a nested loop targets the
			// innermost one.
			string stOldExitLabel = m_stExitLabel;
			m_stExitLabel = stExit;
			string stOldContinueLabel = m_stContinueLabel;
			m_stContinueLabel = stTest;

			AdapterGenerate(whilst.Controlled);

			m_stExitLabel = stOldExitLabel;
			m_stContinueLabel = stOldContinueLabel;
			GenerateJump(stTest);
			DefineLabel(stExit);

			if(m_bDisassemble)
				AppendComment(stKwEnd);

			return true;
		}
		#endregion

		#endregion
	}

}
