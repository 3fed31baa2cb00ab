/*
 * Emits 16-bit x86 machine code into a CompiledCode object, one Instruction per call, for the
 * Code186 generator, and asks the ICodeAdapter for type sizes, signedness, unique labels and error
 * reporting. Besides the bytes it keeps shared bookkeeping: a use count per general register (a
 * busy register is pushed when claimed again), the byte depth of generator pushes and its maximum,
 * the number of FPU stack entries, and which area and segment value DS holds. CompiledCode must be
 * set before anything is emitted, then StartGeneration, the emit calls and EndGeneration run once
 * per POU; EndGeneration checks that every counter came back to zero. Two-word values live in ECX
 * (high word) and EAX (low word), far pointers in ECX:EAX, and jumps are appended as
 * JumpInstruction objects tied to labels through UseLabel.
 */
using System;
using System.Collections;
using System.Text;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Code186
{
	public class CPU186
	{
		/// <summary>
		/// One usage slot is created for each of the 8 general registers, indexed by the Register
		/// value, and all counters start at zero. bFPU decides whether real types go through the
		/// FPU stack: when it is false the FPU entry count is never changed and IsRealWithFPU
		/// always returns false.
		/// </summary>
		public CPU186(ICodeAdapter Adapter, Code186 codegen, bool bFPU)
		{
			m_bFPU = bFPU;
			m_Adapter = Adapter;
			m_Codegen = codegen;

			m_RegDesc = new RegisterDesc[8]; // 8 registers max on 186
			for (int nLoop = 0; nLoop < 8; nLoop++)
			{
				m_RegDesc[nLoop] = new RegisterDesc();
			}
			m_nStack = 0; 
			m_nCodegenStack = 0;
			m_nMaxCodegenStack = 0;
			m_nFPUEntries = 0;
		}

		private CompiledCode m_code;
		/// <summary>
		/// Selects 256-byte instead of 16-byte segment granularity in GetGlobalSegment,
		/// CodeNormalizePointer and CodeGenerate32BitAddress; it must be set before those calls
		/// because each reads it while emitting.
		/// </summary>
		public bool b24BitMode
		{
			get { return m_b24BitMode;}
			set { m_b24BitMode = value;}
		}

		public CompiledCode CompiledCode
		{
			get { return m_code; }
			set 
			{ 
				m_code = value; 
				// Failed assertions raised by DebugAssert while no code object existed are
				// buffered; assigning the code object replays each buffered message as a failure
				// so it reaches the adapter's error list.
				if (m_stlMessages != null)
				{
					foreach (string stMessage in m_stlMessages)
					{
						DebugAssert(false, stMessage);
					}
				}
			}
		}

		// RegisterAllocation
		private class RegisterDesc
		{
			public RegisterDesc()
			{
			}
			/// <summary>
			/// Number of current claims on this register. A value above one means UseReg pushed the
			/// previous owner's value, and FreeReg pops it back once the claim drops.
			/// </summary>
			public int		 m_nUsages;
		};
		/// <summary>
		/// Indexed by (int)Register, so Register values must lie in 0..7; the push, pop and ModRM
		/// encodings below also add these values straight into opcode bytes.
		/// </summary>
		private RegisterDesc[]	 m_RegDesc;
		/// <summary>
		/// Bytes reserved with CodeAllocateStack and not yet released by CodeClearStack with
		/// bCodegenStack false; EndGeneration expects zero.
		/// </summary>
		private int             m_nStack;
		/// <summary>
		/// Running byte depth of stack use created by the generator itself: pushes, pops, call
		/// return addresses and CodeClearStack with bCodegenStack true.
		/// </summary>
		private int				m_nCodegenStack;
		/// <summary>
		/// Highest value m_nCodegenStack reached since StartGeneration; EndGeneration stores it as
		/// the POU's generator stack size.
		/// </summary>
		private int				m_nMaxCodegenStack;

		// FPU
		private int				m_nFPUEntries;
		internal int FPUEntries
		{
			get {return  m_nFPUEntries;}
		}
		/// <summary>
		/// The constructor always overwrites this initial value with its bFPU argument.
		/// </summary>
		private bool m_bFPU = true;

		// Address caching
		int m_iLastLoadedArea = -1;
		/// <summary>
		/// Together with m_iLastLoadedArea this records what DS currently holds, so
		/// GetGlobalSegment can skip a reload. 0xFFFFFFFF and -1 mean unknown; DefineLabel,
		/// CodeCall, StartGeneration and EndGeneration reset both, because after a label or call DS
		/// can come from another path.
		/// </summary>
		uint m_uiLastLoadedDSSegment = 0xFFFFFFFF;

		// interface to compiler 
		private bool m_b24BitMode;
		private ICodeAdapter m_Adapter;
		private Code186 m_Codegen;
		private ArrayList m_stlMessages;

		#region ***** Common *****

		/// <summary>
		/// Only the FPU count, the stack maximum and the DS cache are reset here; register counts
		/// and both stack depths are not, and EndGeneration instead asserts that they returned to
		/// zero.
		/// </summary>
		public void StartGeneration()
		{
			m_nFPUEntries = 0;
			m_nMaxCodegenStack = 0;
			m_uiLastLoadedDSSegment = uint.MaxValue;
			m_iLastLoadedArea = -1;
		}

		public void EndGeneration(ICompiledPOU5 cpou)
		{
			DebugAssert(m_nFPUEntries == 0, "FPU Stack not clear!");
			for (int nLoop = 0; nLoop <= 7; nLoop++)
			{
				DebugAssert(m_RegDesc[nLoop].m_nUsages == 0, "CPU186 Stack not clear!");
			}
			DebugAssert(m_nStack == 0, "CPU186 Stack not clear!");
			DebugAssert(m_nCodegenStack == 0, "CPU186 Stack not clear!");
			m_uiLastLoadedDSSegment = 0xFFFFFFFF;
			m_iLastLoadedArea = -1;
			// Only the high-water mark, in bytes, is handed to the POU, not the final depth.
			cpou.CodeGeneratorStackSize = m_nMaxCodegenStack;
		}

		/// <summary>
		/// Dispatches on the selector in EAX (with ECX as high word for two-register types) through
		/// a table of 2-byte entries. The selector is first made zero-based in ESI, so one unsigned
		/// compare covers both ends of the range; out-of-range values jump to the end label and no
		/// case is taken. Example: Start 10, Length 8 (four entries), selector 12 gives index 2,
		/// passes 2 &gt; 3, becomes byte offset 4.
		/// </summary>
		public void AppendJumpTable(JumpTable jt)
		{
			// Landing point for every selector outside the table.
			string stEndLabel = m_Adapter.MakeUniqueLabel("END_JT");

			// Adjust first, so no range check in iteration is needed
			if (jt.Start != 0)
			{
				// Two-register types subtract the 32-bit start from the ECX:EAX pair, using the
				// stack as a temporary for the constant.
				if (m_Codegen.Use2Reg(jt.Typeclass))
				{
					// Anderen Wert in EAX:EDX sichern
					Int32Union union = new Int32Union();
					// ushort0 is pushed first and ushort1 second, so at SS:[SP] lies the high word
					// and at SS:[SP+2] the low word, matching the offsets 0 and 2 used below.
					union.m_int = (int)jt.Start;
					CodeLoadConstant(union.m_ushort0, Register.EDX);
					CodePush(Register.EDX);
					CodeLoadConstant(union.m_ushort1, Register.EDX);
					CodePush(Register.EDX);

					// Werte in die Register kopieren
					CodeMove(Register.EDI, Register.ECX);
					// EDI:EDX now hold a copy of the selector, so EAX and ECX keep the original
					// value.
					CodeMove(Register.EDX, Register.EAX);

					// Umrechnen und Kopieren
					TypeClass tc = TypeClass.T_WORD;
					if (m_Adapter.IsSigned(jt.Typeclass))
					{
						tc = TypeClass.T_INT;
					}
					// SI = SP addresses the two pushed words; the low words are subtracted first
					// and the high words second with borrow, so the borrow crosses the halves.
					CodeMove(Register.ESI, Register.ESP);
					CodeRegMemOp(Operator.SUB, tc, Register.EDX, SegmentRegister.SS, BaseRegister.ESI, 2, OperatorFlags.None);
					CodeRegMemOp(Operator.SUB, tc, Register.EDI, SegmentRegister.SS, BaseRegister.ESI, 0, OperatorFlags.SubtractWithBorrow);
					// Releases the 4 pushed bytes and lowers the generator stack depth by the same
					// amount as the two pushes raised it.
					CodeClearStack(4, true);
					// Any nonzero high word means the difference cannot be a table index, so
					// control goes to the end label.
					CodeConstOp(Operator.NE, TypeClass.T_INT, Register.EDI, 0, OperatorFlags.None);
					CodeJump(TranslateCondition(Operator.NE, false), stEndLabel);

					CodeMove(Register.ESI, Register.EDX);
				}
				else
				{
					// Minimalwert kopieren
					CodeMove(Register.ESI, Register.EAX);
					// Single-register types subtract the start as a 16-bit immediate; a start of 0
					// skips this and only copies EAX.
					CodeConstOp(Operator.SUB, jt.Typeclass, Register.ESI, ((short)jt.Start), OperatorFlags.None);
				}
			}
			else
			{
				CodeMove(Register.ESI, Register.EAX);
			}
			// Range Check;
			// Maximalwert vergleichen
			CodeConstOp(Operator.GT, TypeClass.T_WORD, Register.ESI, ((short)(jt.Length/2-1)), OperatorFlags.None);
			CodeJump(TranslateCondition(Operator.GT, false), stEndLabel);

			// Index times two gives the byte offset of the entry.
			CodeConstOp(Operator.SHL, TypeClass.T_INT, Register.ESI, (short)1, OperatorFlags.None);

			// EBX receives the table address; if it is already busy its value is pushed here and
			// restored by FreeReg below.
			UseReg(Register.EBX);
			// A call whose displacement is the table length jumps over the table, which is
			// appended directly after it, while its return address is the table's start; this is
			// the same pattern as CodeLoadConstant.
			Code(0xE8, (short)jt.Length);
			// Accounts for the return address pushed by the call; the pop into EBX takes it back.
			RecordCodeGenStack(2);	

			// The table must follow the call immediately so the pushed return address points at
			// its first entry.
			m_code.AppendJumpTable(jt);
			jt.UseLabels(m_code);
			// Codeadresse holen und indirekt springen
			CodePop(Register.EBX);
			// Opcode 3 is the value CodeRegMemOp uses for ADD, so the word at CS:[BX+SI] is added
			// to the table address in EBX, which makes each entry an offset relative to the table
			// start.
			CodeModRegRm(3, 3, SegmentRegister.CS, BaseRegister.EBX, IndexRegister.ESI, 0, false);
		
			// The target moves to EDX before FreeReg because FreeReg may pop an old EBX value over
			// it; the next two bytes jump through EDX.
			CodeMove(Register.EDX, Register.EBX);
			FreeReg(Register.EBX);
			Code((byte)0xFF, (byte)0xE2);

			// Also clears the DS cache, since the end label is reached from the two range checks
			// as well as from the case code.
			DefineLabel(stEndLabel);
		}

		public int AppendComment(string stComment)
		{
			return m_code.AppendComment(stComment);
		}

		/// <summary>
		/// Before a CompiledCode is assigned, failures are only buffered (and replayed by the
		/// CompiledCode setter). Afterwards a failure is reported to the adapter with an
		/// internal-error prefix; passing assertions do nothing.
		/// </summary>
		public void DebugAssert(bool bAssert, string stMessage)
		{
			if (m_code == null)
			{
				// only save the messages, in case the compiled code is not known yet
				if (!bAssert)
				{
					if (m_stlMessages == null)
					{
						m_stlMessages = new ArrayList();
					}
					m_stlMessages.Add(stMessage);
				}
			}
			else 
			{
				// The code object's own DebugAssert is reached only when AddError returns false.
				if (!bAssert && !m_Adapter.AddError("Internal Error (Code186): " + stMessage))
				m_code.DebugAssert(bAssert, stMessage);
			}
		}

		public void DefineBreakpoint(IExprement expr)
		{
			m_code.DefineBreakpoint(expr, m_Adapter);
		}

		/// <summary>
		/// Any jump may enter at a label with a different DS, so the segment cache is dropped
		/// before the label is recorded.
		/// </summary>
		public string DefineLabel(string stLabel)
		{
			m_uiLastLoadedDSSegment = 0xFFFFFFFF;
			m_iLastLoadedArea = -1;
			return m_code.DefineLabel(stLabel);
		}
		/// <summary>
		/// Keeps the DS cache; only suitable where every path into the label leaves DS and the
		/// cached area as they were.
		/// </summary>
		public string DefineInternalLabel(string stLabel)
		{
			return m_code.DefineLabel(stLabel);
		}

		public string UseLabel(string stLabel)
		{
			return m_code.UseLabel(stLabel);
		}

		/// <summary>
		/// Every emitter funnels into an Instruction appended to m_code and returned, so callers
		/// can patch it (SetCode) or attach a relocation afterwards.
		/// </summary>
		private Instruction Code(params byte[] by)
		{
			Instruction instr = new Instruction(by);
			return m_code.AppendInstruction(instr);
		}

		/// <summary>
		/// Opcode followed by a 16-bit immediate written through ms_Int16Union into bytes 1 and 2.
		/// The overload is chosen by argument types, so a cast at a call site decides how many
		/// bytes an instruction gets.
		/// </summary>
		private Instruction Code(byte by, ushort us)
		{
			byte[] pby = new byte[3];
			pby[0] = by;

			ms_Int16Union.m_ushort = us;
			ms_Int16Union.ToArray(1, pby);
			
			Instruction instr = new Instruction(pby);
			return m_code.AppendInstruction(instr);
		}

		/// <summary>
		/// Signed twin of the previous overload with the same 3-byte layout.
		/// </summary>
		private Instruction Code(byte by, short s)
		{
			byte[] pby = new byte[3];
			pby[0] = by;

			ms_Int16Union.m_short = s;
			ms_Int16Union.ToArray(1, pby);
			
			Instruction instr = new Instruction(pby);
			return m_code.AppendInstruction(instr);
		}

		/// <summary>
		/// Two leading bytes then the word at offset 2; the wider overloads below differ only in
		/// how many bytes precede the word.
		/// </summary>
		private Instruction Code(byte by0, byte by1, ushort us)
		{
			byte[] pby = new byte[4];
			pby[0] = by0;
			pby[1] = by1;

			ms_Int16Union.m_ushort = us;
			ms_Int16Union.ToArray(2, pby);
			
			Instruction instr = new Instruction(pby);
			return m_code.AppendInstruction(instr);
		}

		private Instruction Code(byte by0, byte by1, short s)
		{
			byte[] pby = new byte[4];
			pby[0] = by0;
			pby[1] = by1;

			ms_Int16Union.m_short = s;
			ms_Int16Union.ToArray(2, pby);
			
			Instruction instr = new Instruction(pby);
			return m_code.AppendInstruction(instr);
		}

		private Instruction Code(byte by0, byte by1, byte by2, ushort us)
		{
			byte[] pby = new byte[5];
			pby[0] = by0;
			pby[1] = by1;
			pby[2] = by2;

			ms_Int16Union.m_ushort = us;
			ms_Int16Union.ToArray(3, pby);
			
			Instruction instr = new Instruction(pby);
			return m_code.AppendInstruction(instr);
		}

		/// <summary>
		/// Used for FPU memory forms with FWAIT, FSEGMENTOVERRIDE, opcode and ModRM before a 16-bit
		/// displacement.
		/// </summary>
		private Instruction Code(byte by0, byte by1, byte by2, byte by3, ushort us)
		{
			byte[] pby = new byte[6];
			pby[0] = by0;
			pby[1] = by1;
			pby[2] = by2;
			pby[3] = by3;

			ms_Int16Union.m_ushort = us;
			ms_Int16Union.ToArray(4, pby);
			
			Instruction instr = new Instruction(pby);
			return m_code.AppendInstruction(instr);
		}

		private Instruction Code(byte by0, byte by1, byte by2, short s)
		{
			byte[] pby = new byte[5];
			pby[0] = by0;
			pby[1] = by1;
			pby[2] = by2;

			ms_Int16Union.m_short = s;
			ms_Int16Union.ToArray(3, pby);
			
			Instruction instr = new Instruction(pby);
			return m_code.AppendInstruction(instr);
		}


		/// <summary>
		/// Tracks how many values the generated code left on the FPU stack; without an FPU it stays
		/// zero so EndGeneration's check still holds.
		/// </summary>
		public void	IncrementFPUEntries(int n)
		{
			if (m_bFPU)
			{
				m_nFPUEntries += n;
			}
		}
		public void DecrementFPUEntries(int n)
		{
			if (m_bFPU)
			{
				m_nFPUEntries -= n;
			}
			// Runs even without an FPU, so a count below zero is reported in both configurations.
			DebugAssert((m_nFPUEntries >= 0), "FPU Stack!");
		}

		
		#endregion

		#region ***** Registerallocation *****

		private void CodeNegateRegister(Register byReg)
		{
			Code(0xF7, (byte)(0xd8 | (byte)byReg));
		}

		/// <summary>
		/// Pushes a 16-bit immediate and counts 2 generator stack bytes; CodeLoadConstant uses it
		/// to place REAL and LREAL bit patterns on the stack.
		/// </summary>
		private void CodePush(ushort	usImmediate)
		{
			Code(0x68, usImmediate);
			RecordCodeGenStack(2);	
		}

		/// <summary>
		/// Register number is added to the opcode, so Register values must equal the hardware
		/// numbering.
		/// </summary>
		public void CodePush(Register byReg)
		{
			Code((byte)(0x50+(byte)byReg));
			RecordCodeGenStack(2);	
		}

		/// <summary>
		/// Pushes in argument order; the params CodePop also pops in argument order, so a matching
		/// pop list must be written reversed.
		/// </summary>
		public void CodePush(params Register[] byRegs)
		{
			for (int nLoop=0; nLoop < byRegs.Length; nLoop++)
			{
				CodePush(byRegs[nLoop]);
			}
		}

		public void CodePop(Register byReg)
		{
			Code((byte)(0x58+(byte)byReg));
			RecordCodeGenStack(-2);	
		}

		/// <summary>
		/// Unlike FreeReg(params), this does not reverse the list.
		/// </summary>
		public void CodePop(params Register[] byRegs)
		{
			for (int nLoop=0; nLoop < byRegs.Length; nLoop++)
			{
				CodePop(byRegs[nLoop]);
			}
		}

		/// <summary>
		/// Segment register number goes into bits 3 to 5 of the one-byte opcode.
		/// </summary>
		public void CodePush(SegmentRegister byReg)
		{
			Code((byte)(0x06 | ((byte)byReg << 3)));
			RecordCodeGenStack(2);	
		}

		public void CodePop(SegmentRegister byReg)
		{
			Code((byte)(0x07 | ((byte)byReg << 3)));
			RecordCodeGenStack(-2);	
		}

		/// <summary>
		/// True if any listed register has a claim; an empty list gives false.
		/// </summary>
		public bool IsUsedReg(params Register[] byRegs)
		{
			for (int nLoop=0; nLoop < byRegs.Length; nLoop++)
			{
				if (m_RegDesc[(int)byRegs[nLoop]].m_nUsages > 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Claims a register for the caller. If it is already held, its value is pushed so the new
		/// owner may overwrite it; the return value (0 or 2) is the bytes pushed, which callers
		/// such as CodeMemcopy add to stack-relative offsets. Example: UseReg(ESI) with ESI held
		/// once pushes ESI, sets the count to 2 and returns 2.
		/// </summary>
		public short UseReg(Register byReg)
		{
			short	sStackSize = 0;
			int		nReg = (int)byReg;
			if (m_RegDesc[nReg].m_nUsages > 0)
			{
				CodePush(byReg);
				sStackSize = 2;
			}
			m_RegDesc[nReg].m_nUsages++;
			return sStackSize;
		}

		public short UseReg(params Register[] byRegs)
		{
			short		sStackSize = 0;
			for (int nLoop=0; nLoop < byRegs.Length; nLoop++)
			{
				sStackSize += UseReg(byRegs[nLoop]);
			}
			return sStackSize;
		}

		/// <summary>
		/// Releases one claim; while claims remain, the value saved by the matching UseReg is
		/// popped back. Pairs must nest like the stack: the last register claimed is the first
		/// freed.
		/// </summary>
		public void FreeReg(Register byReg)
		{
			int nReg = (int)byReg;
			m_RegDesc[nReg].m_nUsages--;
			DebugAssert((m_RegDesc[nReg].m_nUsages >= 0), "Error in FreeReg()");
			// After the decrement, a positive count means an outer owner still needs its pushed
			// value.
			if (m_RegDesc[nReg].m_nUsages > 0)
			{
				CodePop(byReg);
			}
		}

		/// <summary>
		/// Walks backwards so FreeReg(A, B) undoes UseReg(A, B) in stack order.
		/// </summary>
		public void FreeReg(params Register[] byRegs)
		{
			for (int nLoop=byRegs.Length-1; nLoop >= 0; nLoop--)
			{
				FreeReg(byRegs[nLoop]);
			}
		}

		// returns true, if free registers were found
		// possible combinations:
		// EDX,ESI or EDX,EDI or EDI,ESI
		public bool GetFreeRegs(ref Register Reg1, ref Register Reg2)
		{
			// Pairs are tried in the listed order; when false is returned, Reg1 and Reg2 keep the
			// values the caller passed.
			if (!IsUsedReg(Register.EDX, Register.ESI))
			{
				Reg1 = Register.EDX;
				Reg2 = Register.ESI;
				return true;
			}

			if (!IsUsedReg(Register.EDX, Register.EDI))
			{
				Reg1 = Register.EDX;
				Reg2 = Register.EDI;
				return true;
			}

			if (!IsUsedReg(Register.EDI, Register.ESI))
			{
				Reg1 = Register.EDI;
				Reg2 = Register.ESI;
				return true;
			}

			return false;
		}
		#endregion

		#region ***** generate intel 8086 assembler code *****

		/// <summary>
		/// Emits an indirect call through the 16-bit address usOffset and then drops the DS cache
		/// so the next global access reloads DS.
		/// </summary>
		public void CodeCall(ushort usOffset)
		{
			Code(0xff, 0x1E, usOffset);
			m_uiLastLoadedDSSegment = 0xFFFFFFFF;
			m_iLastLoadedArea = -1;
		}

		public void  CodeLeave()
		{
			Code(0xC9);
		}

		/// <summary>
		/// Removes 2 bytes from the generator stack depth after the return opcode.
		/// </summary>
		public void  CodeRet()
		{
			Code(0xCB);
			RecordCodeGenStack(-2);
		}
		/// <summary>
		/// Mod 11 register-to-register move: destination in the reg field (times 8), source in the
		/// rm field.
		/// </summary>
		public void  CodeMove(Register byRegTo, Register byRegFrom)
		{
			Code(0x8B, (byte)(0xc0 + (byte)byRegTo*8 + (byte)byRegFrom));
		}

		public void  CodeMove(SegmentRegister byRegTo, Register byRegFrom)
		{
			Code(0x8E, (byte)(0xc0 + (byte)byRegTo*8 + (byte)byRegFrom));
		}

		/// <summary>
		/// Here the segment number sits in the reg field and the general register in rm, the
		/// reverse of the opposite direction.
		/// </summary>
		public void  CodeMove(Register byRegTo, SegmentRegister byRegFrom)
		{
			Code(0x8c, (byte)(0xc0 + (byte)byRegFrom*8 + (byte)byRegTo));
		}

		/// <summary>
		/// Exchanging a register with itself emits nothing; when either side is EAX the one-byte
		/// form with the other register number added is used, otherwise the two-byte ModRM form.
		/// </summary>
		public void  CodeExchange(Register byReg1, Register byReg2)
		{
			if (byReg1 == byReg2)
			{
				return;
			}

			if (byReg1 == Register.EAX)
			{
				Code((byte)(0x90 + (byte)byReg2));
			}
			else
			{
				if (byReg2 == Register.EAX)
				{
					Code((byte)(0x90 + (byte)byReg1));
				}
				else
				{
					Code(0x87, (byte)(0xC0 + ((byte)byReg1 << 3) + (byte) byReg2));
				}
			}
		}

		public void  CodeLoadConstant(ushort usValue, Register byRegDest)
		{
			// Zero is emitted through CodeClearRegister, which uses the XOR opcode and so also
			// changes the flags, unlike the immediate load.
			if (usValue == 0)
			{
				CodeClearRegister(byRegDest);
				return;
			}
			Code((byte)(0xB8 | (byte)byRegDest), usValue);
		}

		/// <summary>
		/// Segment registers take no immediate, so the value goes through ESI, which is saved and
		/// restored by UseReg and FreeReg if busy.
		/// </summary>
		public void  CodeLoadRelocatedSegment(SegmentRegister SegReg, 
			ushort usValue, int iArea)
		{
			UseReg(Register.ESI);
			Instruction instr = Code(0xbe, usValue);
			// Ties the immediate word, which starts at byte 1 of the instruction, to area iArea.
			instr.AddRelocation(iArea, 1);
			CodeMove(SegReg, Register.ESI);
			FreeReg(Register.ESI);
		}

		public void  CodeLoadSegmentRegister(SegmentRegister bySegDest, SegmentRegister byRegSeg, 
			BaseRegister byRegBase, int nOffset)
		{
			// The range check uses the absolute value; the later short cast keeps the 16-bit
			// pattern, so offsets above 32767 still encode.
			DebugAssert(FitsInUShort(nOffset), "Offset too big");
			short sOffset = (short)nOffset;
			CodeModRegRm(0x8E, (byte)bySegDest, byRegSeg, byRegBase, IndexRegister.NONE, sOffset, false);
		}

		public void  CodeStoreSegmentRegister(SegmentRegister bySegSource, SegmentRegister byRegSeg, 
			BaseRegister byRegBase, int nOffset)
		{
			DebugAssert(FitsInUShort(nOffset), "Offset too big");
			short sOffset = (short)nOffset;
			CodeModRegRm(0x8C, (byte)bySegSource, byRegSeg, byRegBase, IndexRegister.NONE, sOffset, false);
		}

		/// <summary>
		/// Embeds the bytes in the code stream. A call with displacement zero is emitted, the
		/// constant appended after it, and the call then rewritten with the constant's length so
		/// execution continues after the data. The pushed return address is the constant's offset
		/// and is popped into byRegDest; ECX receives CS, giving a far pointer in ECX:byRegDest.
		/// </summary>
		public void  CodeLoadConstant(byte[] bytes, Register byRegDest)
		{
			Instruction instr = Code(0xe8, (short)0);
			// register an artificial codegen stack manipulation, 
			// so the address of the adjacent constant byte array is correct 
			RecordCodeGenStack(2);
			Constant constant = new Constant(bytes);
			m_code.AppendConstant(constant);
			// The length is cut to 16 bits and stored low byte first as the call displacement; a
			// 10-byte constant gives displacement 10.
			ushort usLen = (ushort)constant.Length;
			instr.SetCode(new byte[3] { 0xe8, 
										  BitHelper.LoByte(usLen), 
										  BitHelper.HiByte(usLen) } );
			// Removes the return address and lowers the generator depth raised just above.
			CodePop(byRegDest);
			// the constant lies in the code segment
			CodeMove(Register.ECX, SegmentRegister.CS);
		}

		/// <summary>
		/// Same call-over-data pattern as the byte-array overload; the string is turned into bytes
		/// by Constant with the given encoding.
		/// </summary>
		public void  CodeLoadConstant(string st, Encoding encoding, Register byRegDest)
		{
			Instruction instr = Code(0xe8, (short)0);
			// register an artificial codegen stack manipulation, 
			// so the address of the adjacent constant byte array is correct 
			RecordCodeGenStack(2);
			Constant constant = new Constant(st, encoding);
			m_code.AppendConstant(constant);
			ushort usLen = (ushort)constant.Length;
			instr.SetCode(new byte[3] { 0xe8, 
										  BitHelper.LoByte(usLen), 
										  BitHelper.HiByte(usLen) } );
			CodePop(byRegDest);
			// the constant lies in the code segment
			CodeMove(Register.ECX, SegmentRegister.CS);
		}

		/// <summary>
		/// Pushes a real constant onto the FPU stack and counts it. 0.0 and 1.0 use dedicated
		/// loads; other values go through the processor stack: their bit pattern is pushed word by
		/// word, loaded from SS:[SI] with SI = SP, and the temporary bytes released. T_LREAL keeps
		/// 8 bytes; every other type is rounded to a 4-byte float first.
		/// </summary>
		public void  CodeLoadConstant(double d, TypeClass tc, Register byRegDest)
		{
			DebugAssert(m_bFPU, "Unknown constant!");
			IncrementFPUEntries(1);
			// Exact comparison, so only the values 0.0 and 1.0 take the short forms.
			if (d == 0.0)
			{
				Code(FWAIT, 0x35, 0xEE);	// FLDZ
				return;
			}

			if (d == 1.0)
			{
				Code(FWAIT, 0x35, 0xE8);	// FLD1
				return;
			}

			if (tc == TypeClass.T_LREAL)
			{
				Int64Union union = new Int64Union();
				union.m_double = d;
				UseReg(Register.ESI);
				
				// Highest word first, so ushort0 ends at the lowest address, the order in which
				// the 8 bytes are read from memory.
				CodePush(union.m_ushort3);	// push ...
				CodePush(union.m_ushort2);
				CodePush(union.m_ushort1);
				CodePush(union.m_ushort0);
				
                // mov si, sp
				CodeMove(Register.ESI, Register.ESP);
				// fld qword ptr ss:[si]
                Code(FWAIT, 0x3C, 0x5D, 0x04);

				// Float wieder freigeben
				CodeClearStack(8, true);
				FreeReg(Register.ESI);
				return;
			}
			Int32Union union2 = new Int32Union();
			// Values outside float range or with more precision are rounded by this cast before
			// being pushed.
			union2.m_float = (float)d;
			UseReg(Register.ESI);
			
			CodePush(union2.m_ushort1);	// push ...
			CodePush(union2.m_ushort0);
			
            // mov si, sp
			CodeMove(Register.ESI, Register.ESP);
			// fld dword ptr ss:[si]
            Code(FWAIT, 0x3C, 0x59, 0x04);

			// Float wieder freigeben
			CodeClearStack(4, true);
			FreeReg(Register.ESI);
		}

		/// <summary>
		/// Register XOR itself, with the same number in the reg and rm fields.
		/// </summary>
		public void  CodeClearRegister(Register byReg)
		{
			Code(0x33, (byte)(0xC0+((byte)byReg << 3) + (byte) byReg));
		}

		public bool IsRealWithFPU(TypeClass tc)
		{
			return m_Adapter.IsReal(tc) && m_bFPU;
		}

		private void CodeClearCaryFlag()
		{
			Code(0xf8);
		}

		/// <summary>
		/// Splits a linear address in area iArea into a 16-bit offset and a segment value and makes
		/// sure DS holds that segment, emitting a relocated load only when the cache differs. Below
		/// 0x10000 the segment value is 0; above it, the part above the offset is divided by 16, or
		/// by 256 in 24-bit mode. Example: 0x12345 gives offset 0x2345 and segment 0x1000, or 0x100
		/// in 24-bit mode. DS is always the segment returned.
		/// </summary>
		public SegmentRegister GetGlobalSegment(int nAddress, int iArea, out ushort usOffset)
		{
			DebugAssert(nAddress >= 0, "Negative offset");
			usOffset = 0;
			SegmentRegister segment = SegmentRegister.DS;
			// The offset keeps the low 16 bits, and the segment computation subtracts them again.
			ushort usOff =  (ushort)(nAddress % 0x10000);
			ushort usSeg = 0;
			if (nAddress > (0x10000-1))
			{
				int nDiv = 0x10;
				if (m_b24BitMode)
				{
					nDiv = 0x100;
				}
				usSeg = (ushort)((nAddress - usOff)/nDiv);
			}

			// Within the same area, DS is reloaded only when the segment value changes; a
			// different area always reloads, because the relocation belongs to the area.
			if (iArea == m_iLastLoadedArea)
			{
				if (m_uiLastLoadedDSSegment == usSeg)
				{
					usOffset = usOff;
					return segment;
				}
				CodeLoadRelocatedSegment(segment, usSeg, iArea);
				m_uiLastLoadedDSSegment = usSeg;
				usOffset = usOff;
				return segment;
			}
			m_uiLastLoadedDSSegment = usSeg;
			m_iLastLoadedArea = iArea;
			CodeLoadRelocatedSegment(segment, usSeg, iArea);
			usOffset = usOff;
			return segment;
		}

		/// <summary>
		/// Loads an effective address into byRegDest. With neither base nor index the address is
		/// just the offset, emitted as an immediate load so no segment prefix appears; otherwise
		/// the 0x8D ModRM form computes it, and byRegSeg only matters through the prefix it may
		/// add.
		/// </summary>
		public void CodeLoadAddress(Register byRegDest, SegmentRegister byRegSeg, 
			BaseRegister byRegBase, IndexRegister byRegIndex, int nOffset)
		{
			DebugAssert(FitsInUShort(nOffset), "Offset too big");
			short sOffset = (short)nOffset;
			if (byRegIndex == IndexRegister.NONE && byRegBase == BaseRegister.NONE)
			{
				Code((byte)(0xB8 | (byte)byRegDest), sOffset);
				return;
			}
			CodeModRegRm(0x8D, (byte)byRegDest, byRegSeg, byRegBase, byRegIndex, sOffset, false);
		}

		/// <summary>
		/// Loads a value into byRegDest or, for reals with an FPU, onto the FPU stack. Reals pick
		/// the opcode by REAL versus any other real type and by whether a segment override is
		/// needed, since CodeModRegRm rewrites FPU opcodes in that case. Integers of size 1 or 2
		/// are loaded and then widened to a full word by signedness; other sizes only raise an
		/// assertion.
		/// </summary>
		public void  CodeLoad(Register byRegDest, TypeClass tc, SegmentRegister byRegSeg, 
			BaseRegister byRegBase, IndexRegister byRegIndex, int nOffset)
		{
			DebugAssert(FitsInUShort(nOffset), "Offset too big");
			short sOffset = (short)nOffset;
			byte byCode = 0;

			if (IsRealWithFPU(tc))
			{
				IncrementFPUEntries(1);
				// Without an override the opcode goes out as chosen here; with one,
				// GetFPUSegmentOverride replaces its top two bits.
				if (GetSegmentOverride(byRegSeg, byRegBase) == 0)
				{
					if (tc == TypeClass.T_REAL)
						byCode = 0x35;
					else
						byCode = 0x39;
				}
				else
				{
					if (tc == TypeClass.T_REAL)
						byCode = 0xD9;
					else
						byCode = 0xDD;
				}
				CodeModRegRm(byCode, 0, byRegSeg, byRegBase, byRegIndex, sOffset, true);
			}
			else
			{
				bool bSigned = this.m_Adapter.IsSigned(tc);
				int nSize = m_Adapter.GetTypeSize(tc);
				byte byOverride;
				switch (nSize)
				{
					case 1: // BYTE
					case 2: // WORD
						// Register number 0 with a plain offset uses the shorter direct-offset
						// opcode, which needs no ModRM byte.
						if ((byte)byRegDest == 0 && byRegBase == BaseRegister.NONE && 
							byRegIndex == IndexRegister.NONE)
						{
							byCode = 0xA0;
							// The word-sized opcode is one above the byte form, both here and in
							// the ModRM case.
							if (nSize == 2)
							{
								byCode++;
							}
							byOverride = GetSegmentOverride(byRegSeg, byRegBase);
							if (byOverride == 0)
							{
								Code(byCode, sOffset);
							}
							else
							{
								Code(byOverride, byCode, sOffset);
							}
						}
						else
						{
							byCode = 0x8A;
							if (nSize == 2)
							{
								byCode++;
							}
							CodeModRegRm(byCode, (byte) byRegDest, byRegSeg, byRegBase, byRegIndex, sOffset, false);
						}
						// Size 1 widening only works for EAX (CodeSignExtend and CodeZeroExtend
						// assert this); for size 2 they emit nothing.
						if (bSigned)
						{
							CodeSignExtend(byRegDest, nSize);
						}
						else
						{
							CodeZeroExtend(byRegDest, nSize);
						}
						break;
					default:
						DebugAssert(false, "Type size illegal at this position");
						break;
				}
			}
		}

		/// <summary>
		/// Stores byRegSource, or ST0 for reals with an FPU, to memory using the same opcode choice
		/// and short forms as CodeLoad. bLast selects the popping store, and only then is the FPU
		/// count lowered.
		/// </summary>
		public void  CodeStore(Register byRegSource, TypeClass tc, SegmentRegister byRegSeg, 
			BaseRegister byRegBase, IndexRegister byRegIndex, int nOffset, bool bLast)
		{
			DebugAssert(FitsInUShort(nOffset), "Offset too big");
			short sOffset = (short)nOffset;
			byte byCode = 0;

			if (IsRealWithFPU(tc))
			{
				if (GetSegmentOverride(byRegSeg, byRegBase) == 0)
				{
					if (tc == TypeClass.T_REAL)
						byCode = 0x35;
					else
						byCode = 0x39;
				}
				else
				{
					if (tc == TypeClass.T_REAL)
						byCode = 0xD9;
					else
						byCode = 0xDD;
				}

				// Becomes the reg field of the ModRM byte, where it selects the store variant
				// instead of naming a register.
				byte byOperation = 0;
				if (bLast)
				{
					DecrementFPUEntries(1);
					byOperation = 3;	// FSTP
				}
				else
				{
					byOperation = 2;	// FST
				}
				CodeModRegRm(byCode, byOperation, byRegSeg, byRegBase, byRegIndex, sOffset, true);
			}
			else
			{
				int nSize = m_Adapter.GetTypeSize(tc);
				byte byOverride;
				switch (nSize)
				{
					case 1: // BYTE/BOOL
					case 2: // WORD
						if ((byte)byRegSource == 0 && byRegBase == BaseRegister.NONE && 
							byRegIndex == IndexRegister.NONE)
						{
							byCode = 0xA2;
							if (nSize == 2)
							{
								byCode++;
							}
							byOverride = GetSegmentOverride(byRegSeg, byRegBase);
							if (byOverride == 0)
							{
								Code(byCode, sOffset);
							}
							else
							{
								Code(byOverride, byCode, sOffset);
							}
						}
						else
						{
							byCode = 0x88;
							if (nSize == 2)
							{
								byCode++;
							}
							CodeModRegRm(byCode, (byte) byRegSource, byRegSeg, byRegBase, byRegIndex, sOffset, false);
						}
						break;
					default:
						DebugAssert(false, "Type size illegal at this position");
						break;
				}
			}
		}

		/// <summary>
		/// Packs mod (2 bits), reg (3 bits) and rm (3 bits); for example mode 1, reg 3, rm 6 gives
		/// 0x40 | 0x18 | 6 = 0x5E.
		/// </summary>
		private byte ModRegRm(uint uiMode, uint uiReg, uint uiRm)
		{
			uint uiModRm = (uiMode << 6) | (uiReg << 3) | uiRm;
			return (byte)uiModRm;
		}

		/// <summary>
		/// Encodes one instruction with a 16-bit memory operand. A plain address uses mod 0, rm 6
		/// and a 16-bit offset; otherwise rm comes from the base/index table and the displacement
		/// is left out for 0, one byte for -128..127, else two bytes. Normal instructions get a
		/// segment prefix byte when needed; FPU instructions get FWAIT first and, with an override,
		/// FSEGMENTOVERRIDE plus an opcode carrying the segment bits.
		/// </summary>
		private Instruction CodeModRegRm(byte byOpcode, byte byRegBits, 
			SegmentRegister bySeg, BaseRegister byRegBase, IndexRegister byRegIndex, short sOffset,
			bool bFPUOp)
		{
			byte byModRm = 0x00;
			byte bySegOverride = GetSegmentOverride(bySeg, byRegBase);
			// The opcode is rewritten only when a non-default segment is needed; the default case
			// keeps the opcode as passed.
			if (bFPUOp)
			{
				if (bySegOverride != 0)
				{
					byOpcode = GetFPUSegmentOverride(byOpcode, bySeg);
				}
			}

			// No indirect addressing
			if (byRegBase == BaseRegister.NONE && byRegIndex == IndexRegister.NONE)
			{
				byModRm = ModRegRm(0x00, byRegBits, 0x06); // 16-Bit-Offset-Address
				if (bySegOverride == 0)
				{
					if (bFPUOp)
						return Code(FWAIT, byOpcode, byModRm, sOffset);
					else
						return Code(byOpcode, byModRm, sOffset);
				}
				else
				{
					if (!bFPUOp)
						return Code(bySegOverride, byOpcode, byModRm, sOffset);
					else
						return Code(FWAIT, FSEGMENTOVERRIDE, byOpcode, byModRm, (ushort)sOffset);
				}
			}
			if (byRegBase == BaseRegister.NONE && byRegIndex != IndexRegister.NONE)
			{
				// [SI] or [DI] instead of [BX][SI] or [BX][DI]
				byRegBase = (BaseRegister)byRegIndex; 
				byRegIndex = IndexRegister.NONE;
			}

			// A zero offset gets no displacement bytes, except for BP below.
			bool bOffset = true;
			if (sOffset == 0)
			{
				bOffset = false;
			}
			bool b8Bit = false;
			// Example: -4 fits in one signed byte and uses mod 1; 200 does not and uses mod 2 with
			// a word.
			if (bOffset && sOffset >= sbyte.MinValue && sOffset <= sbyte.MaxValue)
			{
				b8Bit = true;
			}

			byte byMod = 0;
			if (bOffset)
			{
				if (b8Bit)
					byMod = 0x01; // 8-Bit displacement
				else
					byMod = 0x02; // 16-Bit displacement
			}

			// Register
			byte byRm = 0;

			// rm values follow the 16-bit addressing table; a base register given as EDI or ESI
			// must come without an index.
			switch (byRegBase)
			{
				case BaseRegister.EBX:
					switch (byRegIndex)
					{
						case IndexRegister.EDI:
							byRm = 0x01;
							break;
						case IndexRegister.ESI:
							byRm = 0x00;
							break;
						case IndexRegister.NONE:
							byRm = 0x07;
							break;
					}
					break;
				case BaseRegister.EBP:
					switch (byRegIndex)
					{
						case IndexRegister.EDI:
							byRm = 0x03;
							break;
						case IndexRegister.ESI:
							byRm = 0x02;
							break;
						case IndexRegister.NONE:
							byRm = 0x06;
							// mod 0 with rm 6 already means a plain 16-bit address, so [BP] alone
							// is encoded as [BP+0] with a one-byte zero displacement.
							if (!bOffset)
							{
								byMod = 0x01;
								bOffset = true;
								b8Bit = true;
							}
							break;
					}
					break;
				case BaseRegister.EDI:
					DebugAssert(byRegIndex == IndexRegister.NONE, "Invalid index register");
					byRm = 0x05;
					break;
				case BaseRegister.ESI:
					DebugAssert(byRegIndex == IndexRegister.NONE, "Invalid index register");
					byRm = 0x04;
					break;
			}

			byModRm = ModRegRm(byMod, byRegBits, byRm);

			// The choice of output bytes depends on three things here: displacement size, prefix
			// need and FPU form.
			if (bOffset)
			{
				if (b8Bit)
				{
					if (bySegOverride == 0)
					{
						if (!bFPUOp)
							return Code(byOpcode, byModRm, (byte)sOffset);
						else
							return Code(FWAIT, byOpcode, byModRm, (byte)sOffset);
					}
					else
					{
						if (!bFPUOp)
							return Code(bySegOverride, byOpcode, byModRm, (byte)sOffset);
						else
							return Code(FWAIT, FSEGMENTOVERRIDE, byOpcode, byModRm, (byte)sOffset);
					}
				}
				else
				{
					if (bySegOverride == 0)
					{
						if (!bFPUOp)
							return Code(byOpcode, byModRm, sOffset);
						else
							return Code(FWAIT, byOpcode, byModRm, sOffset);
					}
					else
					{
						if (!bFPUOp)
							return Code(bySegOverride, byOpcode, byModRm, sOffset);
						else
							return Code(FWAIT, FSEGMENTOVERRIDE, byOpcode, byModRm, (ushort)sOffset);
					}
				}
			}
			else
			{
				if (bySegOverride == 0)
				{
					if (!bFPUOp)
						return Code(byOpcode, byModRm);
					else
						return Code(FWAIT, byOpcode, byModRm);
				}
				else
				{
					if (!bFPUOp)
						return Code(bySegOverride, byOpcode, byModRm);
					else
						return Code(FWAIT, FSEGMENTOVERRIDE, byOpcode, byModRm);
				}
			}
		}

		/// <summary>
		/// Sets the low 8-bit half of byRegDest to 1 when cond holds, else 0. The byte loads leave
		/// the flags untouched, so the conditional jump still tests the flags from the preceding
		/// compare and skips the 2-byte load of 0. Condition values are ORed into the jump opcode,
		/// so they must equal the processor condition codes.
		/// </summary>
		public void CodeSetcc(Condition cond, Register byRegDest)
		{
			// Register numbers 4 to 7 name high bytes in these 8-bit loads, so passing ESI writes
			// the high byte of DX; CodeCaseLabel relies on this.
			Code((byte)(0xb0 | (byte)byRegDest), 1);		// mov r8, 1
			Code((byte) (0x70 | (byte) cond), 2);			// jump over
			Code((byte)(0xb0 | (byte)byRegDest), 0);		// mov r8, 0
		}

		/// <summary>
		/// Releases stack bytes by adding to SP; zero emits nothing. bCodegenStack must match how
		/// the bytes were reserved: pushes raised the generator depth, CodeAllocateStack raised
		/// m_nStack.
		/// </summary>
		public void CodeClearStack(int iSizeStackFrame, bool bCodegenStack)
		{
			// Speicher auf dem Stack freigeben
			if (iSizeStackFrame == 0)
			{
				return;
			}
			DebugAssert (FitsInShort(iSizeStackFrame), "Unable to allocate stack space");
			CodeConstOp(Operator.ADD, TypeClass.T_DINT, Register.ESP, 
				(short)iSizeStackFrame, OperatorFlags.None);
			if (bCodegenStack)
			{
				RecordCodeGenStack(-iSizeStackFrame);
			}
			else
			{
				m_nStack -= iSizeStackFrame;
			}
		}

		/// <summary>
		/// Reserves frame bytes by subtracting from SP and counts them in m_nStack, which
		/// CodeClearStack with bCodegenStack false lowers again.
		/// </summary>
		public void CodeAllocateStack(int iSizeStackFrame)
		{
			// Speicher auf dem Stack belegen
			if (iSizeStackFrame == 0)
			{
				return;
			}
			DebugAssert (FitsInShort(iSizeStackFrame), "Unable to allocate stack space");
			CodeConstOp(Operator.SUB, TypeClass.T_DINT, Register.ESP, 
				(short)iSizeStackFrame, OperatorFlags.None);
			m_nStack += iSizeStackFrame;
		}

		/// <summary>
		/// Every push, pop, call and stack release routes its byte change through here, so the
		/// maximum covers the deepest point reached.
		/// </summary>
		private void RecordCodeGenStack(int nSize)
		{
			m_nCodegenStack += nSize;
			if (m_nCodegenStack > m_nMaxCodegenStack)
			{
				m_nMaxCodegenStack = m_nCodegenStack;
			}
		}

		private void CodeWait()
		{
			Code(0x9B);
		}

		/// <summary>
		/// Converts the value in EAX (plus ECX as high word for 4-byte types) in place from tcFrom
		/// to tcTo. Identical types, real-to-real and BOOL/BIT pairs emit nothing. Narrowing 4-byte
		/// values drops ECX and recurses as INT or WORD; widening fills ECX from the sign or with
		/// zero. Converting from a real to a 4-byte type is only reported as needing an external
		/// call.
		/// </summary>
		public void CodeConvert(TypeClass tcFrom, TypeClass tcTo)
		{
			int nSize;
			bool bFromSigned;
			bool bToSigned;

			if (tcFrom == tcTo)	// same type
				return;

			// Real pairs need no code because the value stays on the FPU stack.
			if ( 
				m_Adapter.IsReal(tcFrom) && m_Adapter.IsReal(tcTo) ||	// real-types
				(tcFrom==TypeClass.T_BOOL && tcTo==TypeClass.T_BIT) ||
				(tcFrom==TypeClass.T_BIT && tcTo==TypeClass.T_BOOL) )
				return;
           
			switch (tcTo)
			{
				case TypeClass.T_BOOL:
				case TypeClass.T_BIT:
					switch (tcFrom) 
					{
						case TypeClass.T_BYTE:
						case TypeClass.T_WORD:
						case TypeClass.T_SINT:
						case TypeClass.T_INT:
						case TypeClass.T_USINT:
						case TypeClass.T_UINT:
						case TypeClass.T_ENUM:
						
							// Every bit of AX is tested, so any nonzero word becomes 1 in AL and
							// then a zero-extended 1 in AX.
							Code((byte)0x85, (byte)0xC0);		// Alle Bits abfragen
							CodeSetcc(Condition.NE, Register.EAX);
							CodeZeroExtend(Register.EAX, 1);
							break;
					
						case TypeClass.T_DWORD:
						case TypeClass.T_DINT:
						case TypeClass.T_UDINT:
						case TypeClass.T_TIME:
						case TypeClass.T_DATE:
						case TypeClass.T_DATEANDTIME:
						case TypeClass.T_TIMEOFDAY:
						case TypeClass.T_REFERENCE:

							// The OR of both halves is nonzero exactly when the 32-bit value is,
							// so the word rule above then gives the result.
							CodeIntOp(Operator.OR, TypeClass.T_WORD, Register.EAX, Register.ECX, OperatorFlags.None);
							CodeConvert(TypeClass.T_WORD, tcTo);
							break;

						default:
							DebugAssert(false, "Unsupported conversion!");
							break;
					}
					break;

				case TypeClass.T_BYTE:
				case TypeClass.T_WORD:
				case TypeClass.T_SINT:
				case TypeClass.T_INT:
				case TypeClass.T_USINT:
				case TypeClass.T_UINT:
				case TypeClass.T_ENUM:
					
					switch (tcFrom) 
					{
						case TypeClass.T_BOOL:
						case TypeClass.T_BIT:

							// Only bit 0 is kept, so a BOOL becomes 0 or 1.
							CodeConstOp(Operator.AND, TypeClass.T_DWORD, Register.EAX, 1, OperatorFlags.None);
							break;

						case TypeClass.T_BYTE:
						case TypeClass.T_WORD:
						case TypeClass.T_SINT:
						case TypeClass.T_INT:
						case TypeClass.T_USINT:
						case TypeClass.T_UINT:
						case TypeClass.T_ENUM:

							nSize = m_Adapter.GetTypeSize(tcFrom);
							int nSizeTo = m_Adapter.GetTypeSize(tcTo);
							bFromSigned = m_Adapter.IsSigned(tcFrom);
							bToSigned = m_Adapter.IsSigned(tcTo);

							// Widening extends from the source size. Example: SINT -1 to UINT
							// sign-extends AL to AX = 0xFFFF; zero extension with size 2 then
							// emits nothing. Narrowing re-extends from the target size, so INT
							// 0x0180 to SINT becomes 0xFF80.
							if (nSize < nSizeTo)
							{
								if (bFromSigned)
								{
									CodeSignExtend(Register.EAX, nSize);
									if (!bToSigned)
									{
										CodeZeroExtend(Register.EAX, nSizeTo);
									}
								}
								else
								{
									CodeZeroExtend(Register.EAX, nSize);
								}
							}
							else
							{
								if (bToSigned)
								{
									CodeSignExtend(Register.EAX, nSizeTo);
								}
								else
								{
									CodeZeroExtend(Register.EAX, nSizeTo);
								}
							}
							break;

						case TypeClass.T_DWORD:
						case TypeClass.T_DINT:
						case TypeClass.T_UDINT:
						case TypeClass.T_TIME:
						case TypeClass.T_DATE:
						case TypeClass.T_DATEANDTIME:
						case TypeClass.T_TIMEOFDAY:
						case TypeClass.T_REFERENCE:
							// The high word in ECX is simply ignored; the low word is then treated
							// as INT or WORD according to the source's signedness.
							if (m_Adapter.IsSigned(tcFrom))
							{
								CodeConvert(TypeClass.T_INT, tcTo);
							}
							else
							{
								CodeConvert(TypeClass.T_WORD, tcTo);
							}
							break;

						default:
							DebugAssert(false, "Unsupported conversion!");
							break;
					}
					break;

				case TypeClass.T_DWORD:
				case TypeClass.T_DINT:
				case TypeClass.T_UDINT:
				case TypeClass.T_TIME:
				case TypeClass.T_DATE:
				case TypeClass.T_DATEANDTIME:
				case TypeClass.T_TIMEOFDAY:
				case TypeClass.T_REFERENCE:
					if (m_Adapter.IsReal(tcFrom))
					{
						DebugAssert(false, "Conversion needs external function call");
					}
					switch (tcFrom)
					{
						case TypeClass.T_DWORD:
						case TypeClass.T_DINT:
						case TypeClass.T_UDINT:
						case TypeClass.T_TIME:
						case TypeClass.T_DATE:
						case TypeClass.T_DATEANDTIME:
						case TypeClass.T_TIMEOFDAY:
						case TypeClass.T_REFERENCE:
							break;

						case TypeClass.T_BOOL:
						case TypeClass.T_BIT:
							// BOOL/BIT to 32 bits: AX masked to bit 0 and ECX cleared by ANDing
							// with 0.
							CodeConstOp(Operator.AND, TypeClass.T_WORD, Register.EAX, 1, OperatorFlags.None);
							CodeConstOp(Operator.AND, TypeClass.T_WORD, Register.ECX, 0, OperatorFlags.None);
							break;

						case TypeClass.T_BYTE:
						case TypeClass.T_WORD:
						case TypeClass.T_SINT:
						case TypeClass.T_INT:
						case TypeClass.T_USINT:
						case TypeClass.T_UINT:
						case TypeClass.T_ENUM:
							// Relies on AX already holding the word-extended value, as CodeLoad
							// and the cases above leave it; CWD spreads its sign into DX, saved by
							// UseReg if busy, then copied to ECX.
							if (m_Adapter.IsSigned(tcFrom))
							{
								UseReg(Register.EDX);
								Code(0x99);		// CWD
								CodeMove(Register.ECX, Register.EDX);
								FreeReg(Register.EDX);
							}
							else
							{
								CodeClearRegister(Register.ECX);
							}
							break;

						default:
							DebugAssert(false, "Unsupported conversion!");
							break;
					}
					break;

				default:
					DebugAssert(false, "Unsupported conversion!");
					break;
			}
		}

		/// <summary>
		/// Compares a register with a 16-bit immediate, using the shorter accumulator form for EAX.
		/// </summary>
		public void  CodeCompareConst(Register byReg, short sImmediate)
		{
			bool bReg = (byReg == Register.EAX);
			if (bReg)
			{
				Code(0x3D, sImmediate);
			}
			else
			{
				Code(0x81, (byte)(0xF8 | (byte)byReg), sImmediate);
			}
		}

		/// <summary>
		/// Register-with-immediate operation; byReg is ORed or added into the second byte as the rm
		/// field. Arithmetic and logic ops use the sign-extended 8-bit immediate when the value
		/// lies in -128..127, else a 16-bit immediate, one byte shorter for EAX. The second-byte
		/// base selects the operation: 0xC0 add, 0xC8 or, 0xD0 add with carry, 0xD8 subtract with
		/// borrow, 0xE0 and, 0xE8 subtract, 0xF0 xor, 0xF8 compare.
		/// </summary>
		public void  CodeConstOp(Operator op, TypeClass tc, Register byReg, 
			short sImmediate, OperatorFlags Flags)
		{
			bool bReg = (byReg == Register.EAX);
			switch (op)
			{
				case Operator.AND:
				case Operator.AND_C:
					// Example: 0x00FF does not fit in a signed byte, so it takes the 16-bit form,
					// while -1 takes the short form.
					if (sImmediate >= -128 && sImmediate <= 127)
					{
						Code(0x83, (byte)(0xe0 | (byte)byReg), (byte)sImmediate);
					}
					else
					{
						if (bReg)
						{
							Code(0x25, sImmediate);
						}
						else
						{
							Code(0x81, (byte)(0xE0 | (byte)byReg), sImmediate);
						}
					}
					break;
				case Operator.OR:
				case Operator.OR_C:
					if (sImmediate >= -128 && sImmediate <= 127)
					{
						Code(0x83, (byte)(0xc8 | (byte)byReg), (byte)sImmediate);
					}
					else
					{
						if (bReg)
						{
							Code(0x0D, sImmediate);
						}
						else
						{
							Code(0x81, (byte)(0xC8 | (byte)byReg), sImmediate);
						}
					}
					break;
				case Operator.XOR:
				case Operator.XOR_C:
				// NOT shares the XOR encoding, so the caller must pass the mask; -1 inverts every
				// bit.
				case Operator.NOT:
					if (sImmediate >= -128 && sImmediate <= 127)
					{
						Code(0x83, (byte)(0xF0 | (byte)byReg), (byte)sImmediate);
					}
					else
					{
						if (bReg)
						{
							Code(0x35, sImmediate);
						}
						else
						{
							Code(0x81, (byte)(0xF0 | (byte)byReg), sImmediate);
						}
					}
					break;
				case Operator.SUB:
				case Operator.SUB_RET:
					// The carry and borrow flags let two calls work on ECX:EAX halves, as
					// AppendJumpTable and CodeGenerate32BitAddress do.
					if ((Flags & OperatorFlags.SubtractWithBorrow) == OperatorFlags.SubtractWithBorrow)
					{
						if (sImmediate >= -128 && sImmediate <= 127)
						{
							Code(0x83, (byte)(0xD8 + (byte)byReg), (byte)sImmediate);
						}
						else
						{
							if (bReg)
							{
								Code(0x1D, sImmediate);
							}
							else
							{
								Code(0x81, (byte)(0xD8 + (byte)byReg), sImmediate);
							}
						}
					}
					else
					{
						if (sImmediate >= -128 && sImmediate <= 127)
						{
							Code(0x83, (byte)(0xE8 + (byte)byReg), (byte)sImmediate);
						}
						else
						{
							if (bReg)
							{
								Code(0x2D, sImmediate);
							}
							else
							{
								Code(0x81, (byte)(0xE8 + (byte)byReg), sImmediate);
							}
						}
					}
					break;
				case Operator.ADD:
				case Operator.ADD_COND:
					if ((Flags & OperatorFlags.AddWithCarry) == OperatorFlags.AddWithCarry)
					{
						if (sImmediate >= -128 && sImmediate <= 127)
						{
							Code(0x83, (byte)(0xd0 + (byte)byReg), (byte)sImmediate);
						}
						else
						{
							if (bReg)
							{
								Code(0x15, sImmediate);
							}
							else
							{
								Code(0x81, (byte)(0xd0 + (byte)byReg), sImmediate);
							}
						}
					}
					else
					{
						if (sImmediate >= -128 && sImmediate <= 127)
						{
							Code(0x83, (byte)(0xc0 + (byte)byReg), (byte)sImmediate);
						}
						else
						{
							if (bReg)
							{
								Code(0x05, sImmediate);
							}
							else
							{
								Code(0x81, (byte)(0xc0 + (byte)byReg), sImmediate);
							}
						}
					}
					break;
				case Operator.EQ:
				case Operator.NE:
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				case Operator.LT_:
				case Operator.GT_:
				case Operator.LE_:
				case Operator.GE_:
				case Operator.EQ_:
				case Operator.NE_:
					// BOOL and BIT compare only the low byte, so only the low 8 bits of the
					// immediate count.
					if (tc == TypeClass.T_BOOL || tc == TypeClass.T_BIT)
					{
						if (bReg)
						{
							Code(0x3C, (byte)sImmediate);
						}
						else
						{
							Code(0x80, (byte)(0xF8 | (byte)byReg), (byte)sImmediate);
						}
					}
					else
					{
						if (sImmediate >= -128 && sImmediate <= 127)
						{
							Code(0x83, (byte)(0xF8 | (byte)byReg), (byte)sImmediate);
						}
						else
						{
							if (bReg)
							{
								Code(0x3D, sImmediate);
							}
							else
							{
								Code(0x81, (byte)(0xF8 | (byte)byReg), sImmediate);
							}
						}
					}
					break;
				case Operator.SHL:

					// A shift by one uses its own two-byte form; any other count goes into one
					// immediate byte.
					if (sImmediate == 0x01)
					{
						Code(0xD1, (byte) (0xE0 + (byte) byReg));	// shl word
					} 
					else
					{
						Code(0xC1, (byte) (0xE0 + (byte) byReg), ((byte) sImmediate));	// shl long
					}
					// Re-extends signed types after the shift; for 2-byte types CodeSignExtend
					// emits nothing.
					if (m_Adapter.IsSigned(tc))
					{
						CodeSignExtend(byReg, m_Adapter.GetTypeSize(tc));
					}
					break;
				case Operator.SHR:
					if (m_Adapter.IsSigned(tc))
					{
						if (sImmediate == 0x01)
						{
							Code(0xD1, (byte) (0xF8 + (byte) byReg));	// sar word
						} 
						else
						{
							Code(0xC1, (byte) (0xF8 + (byte) byReg), ((byte) sImmediate));	// sar long
						}
					}
					else
					{
						if (sImmediate == 0x01)
						{
							Code(0xD1, (byte) (0xE8 + (byte) byReg));	// shr word
						} 
						else
						{
							Code(0xC1, (byte) (0xE8 + (byte) byReg), ((byte) sImmediate));	// shr long
						}
					}
					break;

				case Operator.ROL:
				case Operator.ROR:
					// Size 1 uses the byte rotate opcodes so bits wrap inside 8 bits rather than
					// 16.
					int nSize = m_Adapter.GetTypeSize(tc);
					if (sImmediate == 0x01)
					{
						byte by0 = 0xD1;
						if (nSize == 1)
						{
							by0 = 0xD0;
						}
						byte by1 = (byte) (0xC0 + (byte) byReg);
						if (op == Operator.ROR)
						{
							by1 = (byte) (0xC8 + (byte) byReg);
						}
						Code(by0, by1);	// rotate by one
					} 
					else
					{
						byte by0 = 0xC1;
						if (nSize == 1)
						{
							by0 = 0xC0;
						}
						byte by1 = (byte) (0xC0 + (byte) byReg);
						if (op == Operator.ROR)
						{
							by1 = (byte) (0xC8 + (byte) byReg);
						}
						Code(by0, by1, ((byte) sImmediate));	// rotate by immediate
					}
					if (m_Adapter.IsSigned(tc))
					{
						CodeSignExtend(byReg, nSize);
					}
					break;
				default:
					DebugAssert(false, "Operator not allowed");
					break;
			}
		}

		/// <summary>
		/// Operates on the top of the FPU stack. Binary operations pop one value (count minus one),
		/// and bReverse swaps the operand order for subtract and divide; ABS and SQRT leave the
		/// count unchanged.
		/// </summary>
		public void  CodeFPUOp(Operator op, bool bReverse)
		{
			switch(op)
			{
				case Operator.ABS:
					Code(FWAIT, 0x35, 0xE1);		// fabs
					break;
				case Operator.SQRT:
					Code(FWAIT, 0x35, 0xFA);		// fsqrt
					break;
				case Operator.SUB:
				case Operator.SUB_RET:
					DecrementFPUEntries(1);
					if (bReverse)
					{
						Code(FWAIT, 0x3A, 0xE1);		// fsubrp
					}
					else
					{
						Code(FWAIT, 0x3A, 0xE9);		// fsubp
					}
					break;
				case Operator.ADD:
				case Operator.ADD_COND:
					DecrementFPUEntries(1);
					Code(FWAIT, 0x3A, 0xC1);		// faddp
					break;
				case Operator.MUL:
				case Operator.MUL_COND:
					DecrementFPUEntries(1);
					Code(FWAIT, 0x3A, 0xC9);		// fmulp
					break;
				case Operator.DIV:
				case Operator.DIV_COND:
					DecrementFPUEntries(1);
					if (bReverse)
					{
						Code(FWAIT, 0x3A, 0xF1);		// fdivrp
					}
					else
					{
						Code(FWAIT, 0x3A, 0xF9);		// fdivp
					}
					break;
				case Operator.EQ:
				case Operator.NE:
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				case Operator.LT_:
				case Operator.GT_:
				case Operator.LE_:
				case Operator.GE_:
				case Operator.EQ_:
				case Operator.NE_:
					// Both compared values are popped. The status word is stored through memory:
					// two pushes make room, BP points at them, the status lands at [BP+2], BP is
					// popped back and the status popped into EAX, whose high byte SAHF copies into
					// the flags. EAX is overwritten, so it must not hold a live value here.
					DecrementFPUEntries(2);
					Code(FWAIT, 0x3A, 0xD9);		// fcompp
					CodePush(Register.EBP);
					CodePush(Register.EBP);
					CodeMove(Register.EBP, Register.ESP);
					Code(FWAIT, 0x39, 0x7E, 0x02);		// fstsw [bp+2]
					Code(FWAIT, 0x35, 0xD0);		// fnop

					CodePop(Register.EBP);
					CodePop(Register.EAX);
					Code(0x9E);				//	sahf
					break;
				case Operator.MIN:
				case Operator.MAX:
					// Only one value is popped; the smaller or larger of the two stays on the
					// stack.
					DecrementFPUEntries(1);
					// Compares ST0 with ST1 without popping, so both operands stay available for
					// the choice below.
					Code(FWAIT, 0x34, 0xD1);		// fcom st(1)
					CodePush(Register.EBP);
					CodePush(Register.EBP);
					CodeMove(Register.EBP, Register.ESP);
					Code(FWAIT, 0x39, 0x7E, 0x02);		// fstsw [bp+2]
					CodePop(Register.EBP);
					CodePop(Register.EAX);
					Code(0x9E);							//	sahf
					// The 3-byte skip is exactly the FWAIT-prefixed exchange, so when ST0 already
					// holds the result it stays, otherwise the two are swapped; ST1 is then freed
					// either way.
					if (op == Operator.MAX)
					{
						Code(0x73, 0x03);				//	JAE
					}
					else
					{
						Code(0x72, 0x03);				//	JB
					}
					Code(FWAIT, 0x35, 0xC9);		// fxch st(1)
					Code(FWAIT, 0x39, 0xC1);		// ffree st(1)
					break;
				default:
					DebugAssert(false, "Unsupported real operation");
					break;
			}
			
		}

		/// <summary>
		/// 8-bit register operations with the destination in the reg field and the source in rm;
		/// NOT only uses byRegSource.
		/// </summary>
		public void  CodeByteOp(Operator op, TypeClass tc, Register byRegDest, 
			Register byRegSource)
		{
			byte byOp = (byte) ((byte)byRegDest << 3 | (byte) byRegSource);
			switch (op)
			{
				case Operator.AND:
				case Operator.AND_C:
					Code(0x22, (byte)(0xC0+byOp));
					break;
				case Operator.OR:
				case Operator.OR_C:
					Code(0x0A, (byte)(0xC0+byOp));
					break;
				case Operator.XOR:
				case Operator.XOR_C:
					Code(0x32, (byte)(0xC0+byOp));
					break;
				case Operator.NOT:
					Code(0xf6, (byte)(0xd0 | (byte)byRegSource));
					break;
				default:
					DebugAssert(false, "Byte operator not implemented");
					break;
			}
		}

		/// <summary>
		/// 16-bit register-to-register operations, destination in the reg field and source in rm.
		/// MUL, DIV and MOD require EAX as destination because they work on the accumulator with DX
		/// as extension.
		/// </summary>
		public void  CodeIntOp(Operator op, TypeClass tc, Register byRegDest, 
			Register byRegSource, OperatorFlags of)
		{
			DebugAssert(!m_Adapter.IsString(tc) && !m_Adapter.IsReal(tc), "Integer data type expected");
			// Destination times 8 plus source; combined with 0xC0 it gives a mod-11 ModRM byte.
			byte bySource = (byte) ((byte)byRegDest << 3 | (byte) byRegSource);
			bool bSigned = m_Adapter.IsSigned(tc);
			switch (op)
			{
				case Operator.ADD:
				case Operator.ADD_COND:
					if ((of & OperatorFlags.AddWithCarry) == OperatorFlags.AddWithCarry)
					{
						Code(0x13, (byte)(0xc0+bySource));
					}
					else
					{
						Code(0x03, (byte)(0xc0+bySource));
					}
					break;
				case Operator.SUB:
				case Operator.SUB_RET:
					if ((of & OperatorFlags.SubtractWithBorrow) == OperatorFlags.SubtractWithBorrow)
					{
						Code(0x1b, (byte)(0xc0+bySource));
					}
					else
					{
						Code(0x2b, (byte)(0xc0+bySource));
					}
					break;
				// The product's high word goes to DX without UseReg, so DX must not hold a live
				// value.
				case Operator.MUL:
				case Operator.MUL_COND:
					DebugAssert(byRegDest == Register.EAX, "Operator only allowed on EAX");
					if (bSigned)
					{
						Code(0xf7, (byte)(0xe8 | (byte)byRegSource));		// imul
					}
					else
					{
						Code(0xf7, (byte)(0xe0 | (byte)byRegSource));		// mul
					}
					break;
				case Operator.DIV:
				case Operator.MOD:
				case Operator.DIV_COND:
					DebugAssert(byRegDest == Register.EAX, "Operator only allowed on EAX");
					// A zero divisor is replaced before dividing: when ECX is nonzero the 5-byte
					// skip jumps over clearing AX (2 bytes) and loading 1 into ECX (3 bytes);
					// otherwise the division computes 0 MOD 1 = 0. The test always reads ECX.
					if (op == Operator.MOD)
					{
						Code(0x0B, 0xC9);				// or ecx, ecx
						Code(0x75, 0x05);				// jne
						Code(0x33, 0xC0);				// xor eax, eax : return zero if division by zero
						Code((byte)0xB9, (ushort)1);	// mov ecx, 1
					}
					// DX receives the dividend's high word and then the remainder, so it is
					// claimed and saved if busy.
					UseReg(Register.EDX);
					if (bSigned)
					{
						Code(0x99);		// CWD
						Code(0xf7, (byte)(0xf8+(byte)byRegSource));
					}
					else
					{
						Code(0x2b, 0xd2);				// sub  edx, edx
						Code(0xf7, (byte)(0xf0+(byte)byRegSource));
					}
					// The remainder is swapped into AX before FreeReg may pop an old DX over it.
					if (op == Operator.MOD)
					{
						CodeExchange(Register.EAX, Register.EDX);
					}
					FreeReg(Register.EDX);
					break;
				case Operator.MIN:
				case Operator.MAX:
					// After comparing destination with source, the 2-byte jump skips the move when
					// the destination already holds the result. Example: signed MIN with 3 and 5
					// jumps and keeps 3; with 7 and 5 the move copies 5.
					CodeCompareRegs(byRegDest, byRegSource, tc);
					if ( bSigned)
					{
						if (op == Operator.MIN)
						{
							Code(0x7c, 2);		// jl
						}
						else
						{
							Code(0x7d, 2);		// jge
						}
					}
					else
					{
						if (op == Operator.MIN)
						{
							Code(0x72, 2);		// jb
						}
						else
						{
							Code(0x73, 2);		// jae
						}
					}
					CodeMove(byRegDest, byRegSource);

					break;
				case Operator.AND:
				case Operator.AND_C:
					Code(0x23, (byte)(0xC0+bySource));
					break;
				case Operator.OR:
				case Operator.OR_C:
					Code(0x0B, (byte)(0xC0+bySource));
					break;
				case Operator.XOR:
				case Operator.XOR_C:
					Code(0x33, (byte)(0xC0+bySource));
					break;
				case Operator.NOT:	//	NOT
					Code(0xF7, (byte)(0xd0 + (byte) byRegSource));
					break;
				case Operator.EQ:
				case Operator.NE:
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				case Operator.LT_:
				case Operator.GT_:
				case Operator.LE_:
				case Operator.GE_:
				case Operator.EQ_:
				case Operator.NE_:
					CodeCompareRegs(byRegDest, byRegSource, tc);
					break;
				// Works on byRegSource only: non-negative values skip the 2-byte negation.
				case Operator.ABS:
					CodeCompareConst(byRegSource, 0);
					Code(0x7d, 2);	// jge
					CodeNegateRegister(byRegSource);
					break;
				// These shifts and rotates take their count from the low byte of ECX.
				case Operator.SHR:
					if (bSigned)
					{
						Code(0xD3, (byte)(0xF8 | (byte)byRegDest));		// sar
					}
					else
					{
						Code(0xD3, (byte)(0xE8 | (byte)byRegDest));		// shr
					}
					break;
				// Signed values are re-extended after shifting left, which matters only for 1-byte
				// types.
				case Operator.SHL:
					Code(0xD3, (byte)(0xE0 | (byte)byRegDest));		// shl
					if (bSigned)
					{
						CodeSignExtend(byRegDest, m_Adapter.GetTypeSize(tc));
					}
					break;
				// Size 1 uses the byte opcode, so the rotation wraps within 8 bits.
				case Operator.ROL:
				case Operator.ROR:
					DebugAssert(byRegSource == Register.ECX,
						"Only ECX allowed!");
					TypeClass tcOrg = tc;
					int nSize = m_Adapter.GetTypeSize(tc);
					byte byRegOpt = 0xD3;
					if (nSize == 1)
					{
						byRegOpt = 0xD2;
					}
					switch (op)
					{
						case Operator.ROR: 
							Code(byRegOpt, (byte)(0xC8 | (byte)byRegDest));
							break;
						case Operator.ROL: 
							Code(byRegOpt, (byte)(0xC0 | (byte)byRegDest));
							break;
						default:
							DebugAssert(false, "Wrong shift operation!");
							return;
					}
					if (m_Adapter.IsSigned(tcOrg))
					{
						CodeSignExtend(byRegDest, nSize);
					}
					break;
				default:
					DebugAssert(false, "Operator not defined");
					break;
			}
		}

		/// <summary>
		/// Operates between a register (or ST0) and a global variable at nOffset in area iArea,
		/// first making DS address it through GetGlobalSegment. Integer types use the word opcodes;
		/// for REAL and LREAL, byRegDest is replaced by a register whose number only serves as the
		/// operation selector in the ModRM reg field, not as an operand.
		/// </summary>
		public void  CodeRegMemOp(Operator op, TypeClass tc, Register byRegDest, 
			int iArea, int nOffset, OperatorFlags Flags)
		{
			// Byte-sized types are rejected because only word and FPU forms exist here.
			DebugAssert(m_Adapter.GetTypeSize(tc) >= 2, "Invalid operand size");
			byte byOp = 0;
			bool bFPUOp = false;

			switch (op)
			{
				case Operator.ADD:
				case Operator.ADD_COND:
					// Selector EAX means add; the other real cases use ECX for multiply, ESP or
					// EBP for subtract and reverse subtract, ESI or EDI for divide and reverse
					// divide, and EBX for the popping compare.
					if (tc == TypeClass.T_REAL)
					{
						byOp = 0x34;
						byRegDest = Register.EAX;
						break;
					} 
					else if (tc == TypeClass.T_LREAL)
					{
						byOp = 0x38;
						byRegDest = Register.EAX;
						break;
					} 
					else if ((Flags & OperatorFlags.AddWithCarry) == OperatorFlags.AddWithCarry)
					{
						byOp = 0x13;
					}
					else
					{ 
						byOp = 0x03;
					}
					break;
				case Operator.SUB:
				case Operator.SUB_RET:
					if (tc == TypeClass.T_REAL)
					{
						byOp = 0x34;
						if ((Flags & OperatorFlags.Reverse) == OperatorFlags.Reverse)
							byRegDest = Register.EBP;
						else
							byRegDest = Register.ESP;
						break;
					} 
					else if (tc == TypeClass.T_LREAL)
					{
						byOp = 0x38;
						if ((Flags & OperatorFlags.Reverse) == OperatorFlags.Reverse)
							byRegDest = Register.EBP;
						else
							byRegDest = Register.ESP;
						break;
					} 
					else if ((Flags & OperatorFlags.SubtractWithBorrow) == OperatorFlags.SubtractWithBorrow)
					{
						byOp = 0x1b;
					}
					else
					{ 
						byOp = 0x2b;
					}
					break;
				case Operator.MUL:
				case Operator.MUL_COND:
					DebugAssert(IsRealWithFPU(tc), "Operator only supported for (L)REAL's");
					if (tc == TypeClass.T_REAL)
					{
						byOp = 0x34;
						byRegDest = Register.ECX;
						break;
					}
					byOp = 0x38;
					byRegDest = Register.ECX;
					break;
				case Operator.DIV:
				case Operator.DIV_COND:
					DebugAssert(IsRealWithFPU(tc), "Operator only supported for (L)REAL's");
					if (tc == TypeClass.T_REAL)
					{
						byOp = 0x34;
						if ((Flags & OperatorFlags.Reverse) == OperatorFlags.Reverse)
							byRegDest = Register.EDI;
						else
							byRegDest = Register.ESI;
						break;
					}
					else if (tc == TypeClass.T_LREAL)
					{
						byOp = 0x38;
						if ((Flags & OperatorFlags.Reverse) == OperatorFlags.Reverse)
							byRegDest = Register.EDI;
						else
							byRegDest = Register.ESI;
						break;
					} 
					break;
				case Operator.AND:
				case Operator.AND_C:
					DebugAssert(!m_Adapter.IsReal(tc), "Operator AND not supported for (L)REAL");
					byOp = 0x23;
					break;
				case Operator.OR:
				case Operator.OR_C:
					DebugAssert(!m_Adapter.IsReal(tc), "Operator OR not supported for (L)REAL");
					byOp = 0x0B;
					break;
				case Operator.XOR:
				case Operator.XOR_C:
					DebugAssert(!m_Adapter.IsReal(tc), "Operator XOR not supported for (L)REAL");
					byOp = 0x33;
					break;
				case Operator.EQ:
				case Operator.NE:
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				case Operator.LT_:
				case Operator.GT_:
				case Operator.LE_:
				case Operator.GE_:
				case Operator.EQ_:
				case Operator.NE_:
					// The compare form selected by EBX pops the FPU stack, so the count drops by
					// one.
					if (tc == TypeClass.T_REAL)
					{
						byOp = 0x34;
						byRegDest = Register.EBX;
						DecrementFPUEntries(1); // pop it again
						bFPUOp = true;
						break;
					} 
					else if (tc == TypeClass.T_LREAL)
					{
						byOp = 0x38;
						byRegDest = Register.EBX;
						DecrementFPUEntries(1); // pop it again
						bFPUOp = true;
						break;
					} 
					else
					{
						byOp = 0x3b;
					}
					break;
				default:
					DebugAssert(false, "Invalid operand");
					break;
			}

			// Real types go out in the FPU form with FWAIT and the FPU segment override.
			bool bReal = m_Adapter.IsReal(tc);
			ushort usOffset = 0;
			// May emit a relocated DS load before the operation, which changes the instruction
			// sequence depending on the cache.
			SegmentRegister segment = GetGlobalSegment(nOffset, iArea, out usOffset);
			CodeModRegRm(byOp, (byte) byRegDest, segment,
				BaseRegister.NONE, IndexRegister.NONE, (short)usOffset, bReal);

			// Moves the FPU compare status into the flags as CodeFPUOp does; EAX is overwritten.
			if (bFPUOp)
			{
				CodePush(Register.EBP);
				CodePush(Register.EBP);
				CodeMove(Register.EBP, Register.ESP);
				Code(FWAIT, 0x39, 0x7E, 0x02);		// fstsw [bp+2]
				CodePop(Register.EBP);
				CodePop(Register.EAX);
				Code(0x9E);							//	sahf
			}

		}

		/// <summary>
		/// Word-only register-with-memory operation on an explicit segment and base register with a
		/// signed offset; the opcode values match the global overload, and real types are not
		/// handled.
		/// </summary>
		public void  CodeRegMemOp(Operator op, TypeClass tc, Register byRegDest, 
			SegmentRegister RegSeg, BaseRegister byRegBase,
			short sOffset, OperatorFlags Flags)
		{
			// Only 2-byte types pass, unlike the global overload, which also accepts 4 and 8
			// bytes.
			DebugAssert(m_Adapter.GetTypeSize(tc) == 2, "Invalid operand size");
			byte byOp = 0;

			switch (op)
			{
				case Operator.ADD:
				case Operator.SUB:
				case Operator.AND:
				case Operator.AND_C:
				case Operator.OR:
				case Operator.OR_C:
				case Operator.XOR:
				case Operator.XOR_C:
				case Operator.EQ:
				case Operator.NE:
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				case Operator.ADD_COND:
				case Operator.SUB_RET:
				case Operator.LT_:
				case Operator.GT_:
				case Operator.LE_:
				case Operator.GE_:
				case Operator.EQ_:
				case Operator.NE_:
					switch (op)
					{
						case Operator.ADD:
						case Operator.ADD_COND:
							if ((Flags & OperatorFlags.AddWithCarry) == OperatorFlags.AddWithCarry)
							{
								byOp = 0x13;
							}
							else
							{ 
								byOp = 0x03;
							}
							break;
						case Operator.SUB:
						case Operator.SUB_RET:
							if ((Flags & OperatorFlags.SubtractWithBorrow) == OperatorFlags.SubtractWithBorrow)
							{
								byOp = 0x1b;
							}
							else
							{ 
								byOp = 0x2b;
							}
							break;
						case Operator.AND:
						case Operator.AND_C:
							byOp = 0x23;
							break;
						case Operator.OR:
						case Operator.OR_C:
							byOp = 0x0B;
							break;
						case Operator.XOR:
						case Operator.XOR_C:
							byOp = 0x33;
							break;
						case Operator.EQ:
						case Operator.NE:
						case Operator.GE:
						case Operator.GT:
						case Operator.LE:
						case Operator.LT:
						case Operator.LT_:
						case Operator.GT_:
						case Operator.LE_:
						case Operator.GE_:
						case Operator.EQ_:
						case Operator.NE_:
							byOp = 0x3B;
							break;
					}

					// No index register is used, and the segment prefix is added only when RegSeg
					// differs from the base register's default.
					CodeModRegRm(byOp, (byte) byRegDest, RegSeg, 
						byRegBase, IndexRegister.NONE, sOffset, false);
						return;
				default:
					DebugAssert(false, "Invalid operand");
					return;
			}
		}

		/// <summary>
		/// Comparisons leave the flags from CodeStringCompare for a following conditional jump. MIN
		/// and MAX also select a result pointer in ECX:EAX.
		/// </summary>
		public void CodeStringOp(Operator oc, TypeClass tc)
		{
			switch (oc)
			{
				case Operator.EQ:
				case Operator.NE:
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				case Operator.LT_:
				case Operator.GT_:
				case Operator.LE_:
				case Operator.GE_:
				case Operator.EQ_:
				case Operator.NE_:
					CodeStringCompare(tc);
					break;
				case Operator.MIN:
				case Operator.MAX:
					CodeStringCompare(tc);
					// The 4-byte skip covers the two 2-byte moves, so ECX:EAX keeps its string
					// unless the ES:DI string is smaller (MIN) or not smaller (MAX); ECX:EAX must
					// already hold the other operand.
					if (oc == Operator.MIN)
					{
						Code(0x73, 0x04);		// jae
					}
					else
					{
						Code(0x72, 0x04);		// jb
					}
					CodeMove(Register.EAX, Register.EDI);
					CodeMove(Register.ECX, SegmentRegister.ES);
					break;
				default:
					DebugAssert(false, "Operand not defined");
					break;
			}
		}

		/// <summary>
		/// Copies uiSize bytes from the far pointer ECX:EAX to a destination whose offset and
		/// segment the caller pushed (segment first) just before. For STRING and WSTRING the size
		/// includes the terminator, which is not copied but written as zero at the end. DS and ES
		/// are saved and restored around the copy.
		/// </summary>
		public void CodeMemcopy(uint uiSize, TypeClass tc)
		{
			DebugAssert (uiSize > 0 && uiSize < 65535, "CodeMemcopy");
			AppendComment("Memcopy");

			// The bytes pushed by UseReg, plus the two segment pushes, give the distance from SP
			// to the caller's destination pointer.
			short sStackOffset = UseReg(Register.EDI);
			sStackOffset += UseReg(Register.ESI);
			CodePush(SegmentRegister.DS);
			CodePush(SegmentRegister.ES);
			sStackOffset += 4; 		// 2 Selektoren

			// SI = SP lets the destination words be read from SS:[SI+offset].
			CodeMove(Register.ESI, Register.ESP);
			CodeLoad(Register.EDI, TypeClass.T_WORD, SegmentRegister.SS, BaseRegister.ESI, IndexRegister.NONE, 
				(short)(sStackOffset+2));
			CodeMove(SegmentRegister.ES, Register.EDI);
			CodeLoad(Register.EDI, TypeClass.T_WORD, SegmentRegister.SS, BaseRegister.ESI, IndexRegister.NONE, 
				sStackOffset);
			// The source is set last because SI was needed for the stack reads above.
			CodeMove(Register.ESI, Register.EAX);
			// DS is loaded from ECX before ECX is claimed and overwritten as the repeat count.
			CodeMove(SegmentRegister.DS, Register.ECX);

			// Example: a STRING of size 11 copies 10 bytes; a WSTRING of size 2 copies nothing and
			// only the zero word is written.
			if (tc == TypeClass.T_STRING)
			{
				uiSize--; // Terminierende Null nicht kopieren
			}
			else if (tc == TypeClass.T_WSTRING) 
			{
				uiSize -= 2; // Terminierende Null nicht kopieren
			}

			// Sizes above 3 copy size/2 words in one repeated move and keep the odd byte; 7 gives
			// 3 words plus 1 byte.
			if (uiSize > 3)
			{
				uint uiLoop = uiSize/2;
				uiSize %= 2;
				UseReg(Register.ECX);
				CodeLoadConstant((ushort)uiLoop, Register.ECX);
				Code(0xF3, 0xA5);	// rep movsw
				FreeReg(Register.ECX);
			}
			// Only reached with 2 or 3 bytes left, because larger sizes were reduced to 0 or 1
			// above.
			if (uiSize >= 2)
			{
				Code((byte)0xA5);	// movsw
				uiSize -= 2;
			}
			if (uiSize > 0)
			{
				Code(0xA4);			// movsb
			}

			// write the terminating zero
			if (tc == TypeClass.T_STRING) 
				Code(0x26, 0xc6, 0x05, 0x00);		// mov byte ptr es:[di], 0;

			// After the copy DI points just past the last copied byte, which is where the
			// terminator goes.
			if (tc == TypeClass.T_WSTRING)
				Code(0x26, 0xc7, 0x05, 0x00, 0x00);		// mov word ptr es:[di], 0;

			// Pops in the reverse order of the pushes above, restoring the caller's ES and DS.
			CodePop(SegmentRegister.ES);
			CodePop(SegmentRegister.DS);
			FreeReg(Register.ESI);
			FreeReg(Register.EDI);
		}

		/// <summary>
		/// Compares the zero-terminated strings at ES:DI and DS:SI character by character until the
		/// first difference or a shared terminator. The flags of the final compare stay set for the
		/// caller; AX, DI and SI are preserved by pushes and pops, which do not change flags.
		/// </summary>
		public void CodeStringCompare(TypeClass tc)
		{
			AppendComment("Stringcompare");

			CodePush(Register.EAX);
			CodePush(Register.EDI);
			CodePush(Register.ESI);
			// Offsets are counted in bytes of the loop body: for STRING the body is 3+2+2+1+1+2+2
			// = 13 bytes, so 0xF3 (-13) returns to the load.
			switch(tc)
			{
				case TypeClass.T_STRING:
					Code(0x26, 0x8a, 0x05);		// mov al, es:[di]
					Code(0x3a, 0x04);		// cmp al, [si]
					// Skips the 6 bytes of two increments, OR and the back jump, leaving the flags
					// of the differing compare.
					Code(0x75, 0x06);		// jnz
					CodeIncrementReg(Register.EDI);
					CodeIncrementReg(Register.ESI);
					Code(0x0a, 0xc0);		// or al, al
					// OR of AL with itself is zero only at a shared terminator, which ends the
					// loop with the equal flags set.
					Code(0x75, 0xf3);		// jnz
					break;
				case TypeClass.T_WSTRING:
					Code(0x26, 0x8b, 0x05);		// mov ax, es:[di]
					Code(0x3B, 0x04);		// cmp ax, [si]
					// Skips the 8 bytes of four increments, OR and back jump; 0xF1 below is -15,
					// the 15-byte wide-character body.
					Code(0x75, 0x08);		// jnz
					CodeIncrementReg(Register.EDI);
					CodeIncrementReg(Register.EDI);
					CodeIncrementReg(Register.ESI);
					CodeIncrementReg(Register.ESI);
					Code(0x0b, 0xc0);		// or ax, ax
					Code(0x75, 0xf1);		// jnz
					break;
				default:
					DebugAssert(false, "Type STRING of WSTRING expected");
					break;
			}				
			// Pops in reverse push order and leaves the compare flags untouched for the caller.
			CodePop(Register.ESI);
			CodePop(Register.EDI);
			CodePop(Register.EAX);
			AppendComment("End Stringcompare");
		}

		/// <summary>
		/// Widens AL to AX by clearing AH; only EAX is supported, and size 2 needs nothing.
		/// </summary>
		public void CodeZeroExtend(Register byReg, int nSize)
		{
			switch (nSize)
			{
				case 0:
				case 1:
					DebugAssert (byReg == Register.EAX, "Register ???");
					Code(0x30, 0xe4);
					break;
				case 2:
					break;
				default:
					DebugAssert (false, "CodeZeroExtend");
					break;
			}
		}

		/// <summary>
		/// Sign-extends AL into AX; size 2 emits nothing, and sizes above 2 only raise an
		/// assertion.
		/// </summary>
		public void  CodeSignExtend(Register byReg, int nSize)
		{
			switch (nSize)
			{
				case 0: // BOOL
				case 1: // BYTE
					DebugAssert(byReg == Register.EAX, "Register ???");
					Code(0x98);
					break;
				case 2: // WORD
					break;
				default:
					DebugAssert (false, "CodeSignExtend");
					break;
			}
		}

		public void  CodeExtendRegister(TypeClass tc, Register Reg)
		{
			if (m_Adapter.IsSigned(tc))
			{
				CodeSignExtend(Reg, m_Adapter.GetTypeSize(tc));
			}
			else
			{
				CodeZeroExtend(Reg, m_Adapter.GetTypeSize(tc));
			}
		}

		/// <summary>
		/// One-byte increment with the register number added to the opcode.
		/// </summary>
		private void  CodeIncrementReg(Register byReg)
		{
			Code((byte)(0x40 | (byte)byReg));
		}

		/// <summary>
		/// Maps comparison operators to jump conditions; equality ignores bSigned, ordered
		/// comparisons pick the signed or unsigned variant, and anything else asserts and yields
		/// Condition.VOID.
		/// </summary>
		internal Condition TranslateCondition(Operator op, bool bSigned)
		{
			Condition cond = Condition.VOID;
			switch (op)
			{
				case Operator.EQ:
				case Operator.EQ_:
					cond = Condition.EQ;
					break;
				case Operator.NE:
				case Operator.NE_:
					cond = Condition.NE;
					break;
				case Operator.LT:
				case Operator.LT_:
					if (bSigned)
					{
						cond = Condition.LT_SIGNED;
					}
					else
					{
						cond = Condition.LT_UNSIGNED;
					}
					break;
				case Operator.LE:
				case Operator.LE_:
					if (bSigned)
					{
						cond = Condition.LE_SIGNED;
					}
					else
					{
						cond = Condition.LE_UNSIGNED;
					}
					break;
				case Operator.GT:
				case Operator.GT_:
					if (bSigned)
					{
						cond = Condition.GT_SIGNED;
					}
					else
					{
						cond = Condition.GT_UNSIGNED;
					}
					break;
				case Operator.GE:
				case Operator.GE_:
					if (bSigned)
					{
						cond = Condition.GE_SIGNED;
					}
					else
					{
						cond = Condition.GE_UNSIGNED;
					}
					break;
				default:
					DebugAssert(false, "Illegal bool operator");
					break;
			}
			return cond;
		}

		/// <summary>
		/// Flags reflect byReg1 minus byReg2: a byte compare for BOOL and BIT, a word compare
		/// otherwise.
		/// </summary>
		internal void CodeCompareRegs(Register byReg1, Register byReg2, TypeClass tc)
		{
			byte by1 = (byte) ((byte)byReg1 << 3 | (byte) byReg2);
			if (tc == TypeClass.T_BOOL || tc == TypeClass.T_BIT)
			{
				Code(0x3A, (byte)(0xC0+by1));
			}
			else
			{
				Code(0x3B, (byte)(0xC0+by1));
			}
		}

		/// <summary>
		/// Byte AND or OR on 8-bit registers; ORing into 0xC0 gives the same byte as adding, since
		/// the fields do not overlap.
		/// </summary>
		internal void Code8BitOp(Operator op, TypeClass tc, Register byRegDest, 
			Register byRegSource) 
		{
			byte by1 = (byte) ((byte)byRegDest << 3 | (byte) byRegSource);
			switch (op)
			{
				case Operator.AND:
				case Operator.AND_C:
					Code(0x22, (byte)(0xC0|by1));
					break;
				case Operator.OR:
				case Operator.OR_C:
					Code(0x0A, (byte)(0xC0|by1));
					break;
				default:
					DebugAssert(false, "8 bit operator not defined");
					break;
			}
		}

		/// <summary>
		/// Jumps to stLabel when the selector (EAX, or ECX:EAX for two-register types) relates to
		/// the case value in ESI (or EDI:ESI) by op. Single registers need one compare and jump.
		/// Two-register types build the answer as a byte in DL and then jump through
		/// Condition.NE_EQU_0 on EDX.
		/// </summary>
		internal void CodeCaseLabel(Operator op, TypeClass tc, string stLabel)
		{
			bool bSigned = m_Adapter.IsSigned(tc);
			if (!m_Codegen.Use2Reg(tc))
			{
				CodeCompareRegs(Register.EAX, Register.ESI, tc);
				CodeJump(TranslateCondition(op, bSigned), stLabel);
				return;
			}
			switch (op)
			{
				case Operator.EQ:
				case Operator.NE:
				case Operator.EQ_:
				case Operator.NE_:
					Condition cond = Condition.EQ;
					if (op == Operator.NE || op == Operator.NE_)
					{
						cond = Condition.NE;
					}
					// Each half's result is set in DL and, via the ESI number, in DH; AND for EQ
					// and OR for NE combine them into DL.
					CodeIntOp(op, TypeClass.T_WORD, Register.ESI, Register.EAX, OperatorFlags.None);
					CodeSetcc(cond, Register.EDX);
					CodeIntOp(op, TypeClass.T_WORD, Register.EDI, Register.ECX, OperatorFlags.None);
					CodeSetcc(cond, Register.ESI);
					if (cond == Condition.EQ)
					{
						Code8BitOp(Operator.AND, TypeClass.T_BYTE, Register.EDX, Register.ESI);
					}
					else
					{
						Code8BitOp(Operator.OR, TypeClass.T_BYTE, Register.EDX, Register.ESI);
					}
					break;
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				case Operator.LT_:
				case Operator.GT_:
				case Operator.LE_:
				case Operator.GE_:
					TypeClass tcSigned = TypeClass.T_WORD;
					if (bSigned)
					{
						tcSigned = TypeClass.T_INT;
					}
					// High words compare with the type's signedness, low words always unsigned,
					// because the low word carries no sign.
					Condition condHigh = TranslateCondition(op, bSigned);
					Condition condLow = TranslateCondition(op, false);
					string stEnd = m_Adapter.MakeUniqueLabel("__LCompare2End__");

					// Example: signed LT with selector -1 (0xFFFF:0xFFFF) and case 1
					// (0x0000:0x0001): the high words differ and -1 < 0, so DL = 1 decides.
					CodeIntOp(op, tcSigned, Register.ECX, Register.EDI, OperatorFlags.None);
					CodeSetcc(condHigh, Register.EDX);
					// The byte load leaves the flags of the high compare, so unequal high words
					// skip the low compare.
					CodeJump(Condition.NE, stEnd);
					CodeIntOp(op, TypeClass.T_WORD, Register.EAX, Register.ESI, OperatorFlags.None);
					CodeSetcc(condLow, Register.EDX);
					DefineLabel(stEnd);
					break;
				default:
					DebugAssert(false, "Operator not defined");
					break;
			}
			CodeJump(Condition.NE_EQU_0, stLabel, Register.EDX);
		}

		/// <summary>
		/// Same as the register overload, but the case value comes from union: m_short0 as low
		/// word, m_short1 as high word. Single-register types compare EAX with m_short0 only.
		/// </summary>
		internal void CodeCaseLabel(Operator op, TypeClass tc, Int32Union union, string stLabel)
		{
			bool bSigned = m_Adapter.IsSigned(tc);
			if (!m_Codegen.Use2Reg(tc))
			{
				CodeConstOp(op, tc, Register.EAX, union.m_short0, OperatorFlags.None);
				CodeJump(TranslateCondition(op, bSigned), stLabel);
				return;
			}
			switch (op)
			{
				case Operator.EQ:
				case Operator.NE:
				case Operator.EQ_:
				case Operator.NE_:
					Condition cond = Condition.EQ;
					if (op == Operator.NE || op == Operator.NE_)
					{
						cond = Condition.NE;
					}
					CodeConstOp(op, TypeClass.T_WORD, Register.EAX, union.m_short0, OperatorFlags.None);
					CodeSetcc(cond, Register.EDX);
					CodeConstOp(op, TypeClass.T_WORD, Register.ECX, union.m_short1, OperatorFlags.None);
					CodeSetcc(cond, Register.ESI);
					if (cond == Condition.EQ)
					{
						Code8BitOp(Operator.AND, TypeClass.T_BYTE, Register.EDX, Register.ESI);
					}
					else
					{
						Code8BitOp(Operator.OR, TypeClass.T_BYTE, Register.EDX, Register.ESI);
					}
					break;
				case Operator.GE:
				case Operator.GT:
				case Operator.LE:
				case Operator.LT:
				case Operator.LT_:
				case Operator.GT_:
				case Operator.LE_:
				case Operator.GE_:
					TypeClass tcSigned = TypeClass.T_WORD;
					if (bSigned)
					{
						tcSigned = TypeClass.T_INT;
					}
					Condition condHigh = TranslateCondition(op, bSigned);
					Condition condLow = TranslateCondition(op, false);
					string stEnd = m_Adapter.MakeUniqueLabel("__LCaseCompareEnd__");

					CodeConstOp(op, tcSigned, Register.ECX, union.m_short1, OperatorFlags.None);
					CodeSetcc(condHigh, Register.EDX);
					CodeJump(Condition.NE, stEnd);
					CodeConstOp(op, TypeClass.T_WORD, Register.EAX, union.m_short0, OperatorFlags.None);
					CodeSetcc(condLow, Register.EDX);
					DefineLabel(stEnd);
					break;
				default:
					DebugAssert(false, "Operator not defined");
					break;
			}
			CodeJump(Condition.NE_EQU_0, stLabel, Register.EDX);
		}
		/// <summary>
		/// Turns the 32-bit linear value in ECX:EAX into segment:offset form with a small offset:
		/// segment = (CX &lt;&lt; 12) | (AX &gt;&gt; 4), offset = AX &amp; 0xF. Example:
		/// 0x0001:0x2345 gives 0x1234:0x0005; in 24-bit mode the shifts are 8 and the mask 0xFF,
		/// giving 0x0123:0x0045.
		/// </summary>
		internal void CodeNormalizePointer()
		{
			short sSegmentShift = 4;
			short sSegmentOffset = 0x000c;
			short sSegmentAND = 0x000f;
			if (m_b24BitMode)
			{
				sSegmentShift = 0x0008;
				sSegmentOffset = 0x0008;
				sSegmentAND = 0xFF;
			}

			// AX is saved because its shifted copy is only needed for building the segment, while
			// the offset comes from the unshifted value.
			CodePush(Register.EAX);
			CodeConstOp(Operator.SHR, TypeClass.T_WORD, Register.EAX, sSegmentShift, OperatorFlags.None);
			CodeConstOp(Operator.SHL, TypeClass.T_WORD, Register.ECX, sSegmentOffset, OperatorFlags.None);
			CodeIntOp(Operator.OR, TypeClass.T_DWORD, Register.ECX, Register.EAX, OperatorFlags.None);
			CodePop(Register.EAX);
			CodeConstOp(Operator.AND, TypeClass.T_WORD, Register.EAX, sSegmentAND, OperatorFlags.None);
		}

		/// <summary>
		/// Inverse of CodeNormalizePointer: turns segment:offset in ECX:EAX into a 32-bit linear
		/// value, low = AX + (CX &lt;&lt; 4) and high = (CX &gt;&gt; 12) plus the carry. Example:
		/// 0x1234:0x0005 gives 0x0001:0x2345; in 24-bit mode both shifts are 8. ESI is saved and
		/// restored around its use as a temporary.
		/// </summary>
		internal void CodeGenerate32BitAddress()
		{
			short sSegmentOffset = 0x000c;
			short sSegmentMultiply = 0x0004;
			if (m_b24BitMode)
			{
				sSegmentOffset = 0x0008;
				sSegmentMultiply = 0x0008;

			}
			CodePush(Register.ESI);
			CodePush(Register.ECX);
			CodeConstOp(Operator.SHL, TypeClass.T_WORD, Register.ECX, sSegmentMultiply, OperatorFlags.None);
			CodeMove(Register.ESI, Register.ECX);
			CodePop(Register.ECX);
			CodeConstOp(Operator.SHR, TypeClass.T_WORD, Register.ECX, sSegmentOffset, OperatorFlags.None);
			CodeExchange(Register.ECX, Register.ESI);
			// The carry from adding the low words must reach the high word, so the next step adds
			// zero with carry.
			CodeIntOp(Operator.ADD, TypeClass.T_INT, Register.EAX, Register.ECX, OperatorFlags.None);
			CodeConstOp(Operator.ADD, TypeClass.T_INT, Register.ESI, 0x0000, OperatorFlags.AddWithCarry);
			CodeMove(Register.ECX, Register.ESI);		// strip off the segment
			CodePop(Register.ESI);
		}

		/// <summary>
		/// Pairs each condition with its complement; conditions without a pair are returned
		/// unchanged.
		/// </summary>
		public Condition NegateCondition(Condition cond)
		{
			switch (cond)
			{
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
					return cond;
			}
		}

		/// <summary>
		/// Conditions TRUE and FALSE then test bit 0 of EAX.
		/// </summary>
		public void CodeJump(Condition condition, string stLabel)
		{
			CodeJump(condition, stLabel, Register.EAX);
		}

		/// <summary>
		/// Appends a JumpInstruction and records stLabel for it with UseLabel. The long jump is
		/// emitted with displacement zero. Conditional jumps use the negated short condition with
		/// displacement 3 to skip the 3-byte long jump, so they reach any 16-bit distance; for
		/// example EQ becomes a short jump on NE followed by the long jump.
		/// </summary>
		public void CodeJump(Condition condition, string stLabel, Register RegCond)
		{
			JumpInstruction instr = new JumpInstruction(condition);
			switch (condition)
			{
				case Condition.VOID:
					instr.Instr1 = new Instruction(new byte[] { 0xE9, 0x00, 0x00 });
					break;
				case Condition.FALSE:
				case Condition.TRUE:
					// For EAX a shorter test of AL is used; other registers use the two-byte ModRM
					// test of the low byte.
					if (RegCond == Register.EAX)
					{
						Code(0xA8, 0x01);
					}
					else
					{
						Code(0xF6, (byte)(0xC0 | (byte)RegCond), 0x01);
					}
					if (condition == Condition.TRUE)
					{
						// For TRUE the short jump skips the long jump when bit 0 is clear; FALSE
						// inverts that.
						instr.Instr1 = new Instruction(new byte[] { 0x74, 3 });
						instr.Instr2 = new Instruction(new byte[] { 0xE9, 0x00, 0x00 });
					}
					else
					{
						instr.Instr1 = new Instruction(new byte[] { 0x75, 3 });
						instr.Instr2 = new Instruction(new byte[] { 0xE9, 0x00, 0x00 });
					}
					break;
				case Condition.LT_UNSIGNED:
				case Condition.GE_UNSIGNED:
				case Condition.EQ:
				case Condition.NE:
				case Condition.LE_UNSIGNED:
				case Condition.GT_UNSIGNED:
				case Condition.LT_SIGNED:
				case Condition.GE_SIGNED:
				case Condition.LE_SIGNED:
				case Condition.GT_SIGNED:
				{
					Condition cond = NegateCondition(condition);
					instr.Instr1 = new Instruction(new byte[] { (byte)(0x70 | (byte) cond), 3 });
					instr.Instr2 = new Instruction(new byte[] { 0xE9, 0x00, 0x00 });
					break;
				}
				default:
					DebugAssert(false, "Unknown condition");
					break;
			}
			m_code.AppendInstruction(instr);
			UseLabel(stLabel);
		}

		/// <summary>
		/// Discards ST0 and lowers the count; without an FPU nothing is emitted.
		/// </summary>
		public void PopFPUEntry()
		{
			if (m_bFPU)
			{
				Code(0xDD, 0xc0);		// FFREE st0
				Code(0xD9, 0xf7);		// FINCSTP
				DecrementFPUEntries(1);
			}
		}

		// sign and content
		public bool FitsInUShort(int nValue)
		{
			// Only the magnitude is checked, so -65535..65535 pass; callers cast to short, so
			// 40000 encodes as -25536 with the same 16 bits.
			nValue = System.Math.Abs(nValue);
			if (nValue > ushort.MaxValue || nValue < 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// True for -32768..32767; CodeClearStack and CodeAllocateStack use it before casting the
		/// frame size to short.
		/// </summary>
		public bool FitsInShort(int nValue)
		{
			if (nValue > short.MaxValue || nValue < short.MinValue)
			{
				return false;
			}
			return true;
		}

		// returns the segment prefix byte for an explicit segment prefix, 
		// where the default is different from bySeg
		private byte MakeSegmentOverride(SegmentRegister bySeg)
		{
			// Segment number goes into bits 3 and 4 of the prefix; numbers 0 to 3 give 0x26, 0x2E,
			// 0x36 and 0x3E.
			byte by = 0x26;				// Expl. Segment Override Prefix ( = ES:<...>)
			by |= (byte)((byte) bySeg << 3);
			return by;
		}

		// Returns the byte with the segmentoverride code or 0 if no override necessary
		private byte GetSegmentOverride(SegmentRegister bySeg, BaseRegister byRegBase)
		{
			// BP addressing defaults to SS, the other bases and plain addresses to DS; a prefix
			// byte is returned only when bySeg differs from that default, and any other base value
			// gives 0.
			switch (byRegBase)
			{
				case BaseRegister.EBP:
					if (bySeg != SegmentRegister.SS)
					{
						return MakeSegmentOverride(bySeg);
					}
					break;
				case BaseRegister.EBX:
				case BaseRegister.ESI:
				case BaseRegister.EDI:
				case BaseRegister.NONE:
					if (bySeg != SegmentRegister.DS)
					{
						return MakeSegmentOverride(bySeg);
					}
					break;
			}
			return 0;
		}

		// Returns the FPU opcode with the bits of the segment override
		private byte GetFPUSegmentOverride(byte byOpcode, SegmentRegister bySeg)
		{
			// Keeps the low 6 bits of the opcode and puts the segment choice into the top 2 bits;
			// for example 0x35 with SS gives 0x75 and with ES gives 0xF5.
			byte byBits = 0;

			switch (bySeg)
			{
				case SegmentRegister.DS:
					byBits = 0x00;
					break;
				case SegmentRegister.SS:
					byBits = 0x40;
					break;
				case SegmentRegister.CS:
					byBits = 0x80;
					break;
				case SegmentRegister.ES:
					byBits = 0xC0;
					break;
			}
			byOpcode &= 0x3f;
			byOpcode |= byBits;

			return byOpcode;
		}

		#endregion

		/// <summary>
		/// Prefix bytes placed before each FPU instruction emitted by CodeModRegRm,
		/// CodeLoadConstant and CodeFPUOp.
		/// </summary>
		private static byte FWAIT = 0xCD;
		private static byte FSEGMENTOVERRIDE = 0x3C;

		/// <summary>
		/// Shared by all CPU186 instances; the Code overloads fill it and copy it into the
		/// instruction bytes immediately.
		/// </summary>
		static Int16Union ms_Int16Union = new Int16Union();

		/// <summary>
		/// Returns the same value as b24BitMode.
		/// </summary>
		public bool UpToDate
		{
			get { return b24BitMode; }
		}

	}

}
