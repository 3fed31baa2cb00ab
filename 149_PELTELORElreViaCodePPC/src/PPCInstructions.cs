using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodePPC
{
	#region InstructionEntry
	/// <summary>
	/// Represents one PPC instruction
	/// </summary>
	public class InstructionEntry : IRiscCompiledCodeEntry
	{
		#region Variables
		private uint m_uiInstruction;
		private IBreakpoint m_Breakpoint;
		private int m_iArea = -1;		//-1 means no relocation
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="uiInstruction"></param>
		public InstructionEntry(uint uiInstruction)
		{
			m_uiInstruction = uiInstruction;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool IsInstruction()
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="bw"></param>
		/// <param name="BackEnd"></param>
		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			// The word is kept in host order. BinaryWriter writes little-endian, so it is swapped
			// when Motorola byte order is selected.
			if(BackEnd.Options.MotorolaByteOrder)
			{
				bw.Write(BitHelper.Swap(m_uiInstruction));
			}
			else
			{
				bw.Write((uint)m_uiInstruction);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public uint CodeSize
		{
			get
			{
				return 4;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}



		/// <summary>
		/// 
		/// </summary>
		/// <param name="uiStartAddress"></param>
		/// <param name="sb"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool Disassemble (uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			string stBreakpoint = "  ";
			if(Breakpoint != null)
			{
				stBreakpoint = "BP";
			}
			// Writes two blanks when there is no breakpoint so the columns stay aligned with "BP"
			// lines.
			sb.AppendFormat("{0:X8} {1} {2:X8}:\t", uiStartAddress, stBreakpoint, m_uiInstruction);
			return PPCDisassembler.DisassembleInstruction(m_uiInstruction, uiStartAddress, sb);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rl"></param>
		/// <param name="nCurrentOffset"></param>
		public void AddRelocations( IRiscRelocationList rl, int nCurrentOffset )
		{
			// Only instructions given an area through SetRelocation add a relocation, at this
			// instruction's own offset.
			if(m_iArea >= 0)
			{
				rl.AddRelocation(m_iArea, nCurrentOffset);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nCurrentOffset"></param>
		/// <param name="rcc"></param>
		public void AddBreakpointSuccessors( int nCurrentOffset, IRiscCompiledCode rcc )
		{
			// Must only be called for an entry that has a breakpoint. A plain instruction always
			// falls through to the next word, at offset + 4.
			Debug.Assert(Breakpoint != null, "No breakpoint position");
			//This instructions execution will causes to execute next instruction.
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
		}

		/// <summary>
		/// The breakpoint assigned to the code position of the instruction
		/// </summary>
		public IBreakpoint Breakpoint
		{
			get
			{
				return m_Breakpoint;
			}
			set
			{
				m_Breakpoint = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nDistance"></param>
		/// <param name="stLabel"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool ResolveLabel (int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="iArea"></param>
		public void SetRelocation( int iArea )
		{
			// The area can be set once only and must be non-negative, because -1 marks "no
			// relocation".
			Debug.Assert(m_iArea == -1 && iArea >= 0, "Relocation area?");
			m_iArea = iArea;
		}

		/// <summary>
		/// The instruction code as a binary integer
		/// </summary>
		public uint Instruction
		{
			get
			{
				return m_uiInstruction;
			}
			set
			{
				m_uiInstruction = value;
			}
		}
	}
	#endregion

	#region MultipleInstructionEntry
	/// <summary>
	/// This class represents a sequence of PPC instructions that are handled as one
	/// </summary>
	public class MultipleInstructionEntry : IRiscCompiledCodeEntry
	{
		/// <summary>
		/// Holds InstructionEntry objects or nested MultipleInstructionEntry objects, in code
		/// order.
		/// </summary>
		private ArrayList m_alInstructions = new ArrayList();

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool IsInstruction()
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="bw"></param>
		/// <param name="BackEnd"></param>
		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach(IRiscCompiledCodeEntry ccei in m_alInstructions)
			{
				ccei.WriteCode(bw, BackEnd);
			}
		}

		/// <summary>
		/// sum up code size of all
		/// </summary>
		public uint CodeSize
		{
			get
			{
				uint Size = 0;
				foreach(IRiscCompiledCodeEntry ccei in m_alInstructions)
				{
					Size += ccei.CodeSize;
				}
				return Size;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uiStartAddress"></param>
		/// <param name="sb"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			// The address steps by 4 per child entry.
			for(int i = 0; i < m_alInstructions.Count; i++)
			{
				IRiscCompiledCodeEntry cce = m_alInstructions[i] as IRiscCompiledCodeEntry;
				if(!cce.Disassemble(uiStartAddress, sb, BackEnd))
				{
					return false;
				}
				// No line break after the last child, so the caller's WriteLine ends the block.
				if(i != m_alInstructions.Count - 1)
				{
					sb.Append("\r\n");
				}

				uiStartAddress += 4;
			}

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rl"></param>
		/// <param name="nCurrentOffset"></param>
		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
			foreach(IRiscCompiledCodeEntry cce in m_alInstructions)
			{
				cce.AddRelocations(rl, nCurrentOffset);
				// Each child gets its own offset, advanced by the child's size, so nested entries
				// relocate at the right place.
				nCurrentOffset += (int)cce.CodeSize;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nCurrentOffset"></param>
		/// <param name="rcc"></param>
		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			Debug.Assert(Breakpoint != null, "No breakpoint position");
			//This instructions execution will causes to execute next instruction.
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
		}

		/// <summary>
		/// The breakpoint assigned to the code position of the instruction
		/// </summary>
		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{
				Debug.Assert(false, "No breakpoint position");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nDistance"></param>
		/// <param name="stLabel"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool ResolveLabel (int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="iArea"></param>
		public void SetRelocation( int iArea )
		{
			Debug.Assert(false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uiInstruction"></param>
		/// <returns></returns>
		public InstructionEntry Add(uint uiInstruction)
		{
			// Returns the new entry so the caller can still change it, for example by setting a
			// relocation.
			InstructionEntry ie = new InstructionEntry(uiInstruction);
			m_alInstructions.Add(ie);
			return ie;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="instruction"></param>
		public void Add(MultipleInstructionEntry instruction)
		{
			m_alInstructions.Add(instruction);
		}
	}
	#endregion


	#region JumpTable
	/// <summary>
	/// A jump table
	/// </summary>
	public class JumpTable : IRiscCompiledCodeEntry, IRiscJumpTable
	{
		private long m_lStart;		//start of intervall
		private long m_lEnd;		//end of intervall
		private string[] m_arLabels;	//length is m_lEnd - m_lStart
		private int[] m_arOffsets;		//length also m_lEnd - m_lStart
		private TypeClass m_tc = TypeClass.UNKNOWN;	

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tc"></param>
		/// <param name="lStart"></param>
		/// <param name="lEnd"></param>
		public JumpTable(TypeClass tc, long lStart, long lEnd)
		{
			m_tc = tc;
			m_lStart = lStart;
			m_lEnd = lEnd;
			// Both bounds are inclusive. Start 3 and end 7 give 5 slots.
			m_arLabels = new string[m_lEnd-m_lStart+1];
			m_arOffsets = new int[m_lEnd-m_lStart+1];
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool IsInstruction()
		{
			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="bw"></param>
		/// <param name="BackEnd"></param>
		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			// Writes one 32-bit offset per slot, in slot order.
			for(int i = 0; i < m_arOffsets.Length; i++)
			{
				if(BackEnd.Options.MotorolaByteOrder)
				{
					bw.Write(BitHelper.Swap(m_arOffsets[i]));
				}
				else
				{
					bw.Write(m_arOffsets[i]);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public uint CodeSize
		{
			get
			{
				// 4 bytes per slot, so 5 slots take 20 bytes.
				return (uint)(this.Length * 4);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rl"></param>
		/// <param name="nCurrentOffset"></param>
		public void AddRelocations( IRiscRelocationList rl, int nCurrentOffset )
		{}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nCurrentOffset"></param>
		/// <param name="rcc"></param>
		public void AddBreakpointSuccessors( int nCurrentOffset, IRiscCompiledCode rcc )
		{}

		/// <summary>
		/// The breakpoint assigned to the code position of the instruction
		/// </summary>
		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{
				Debug.Assert(false);
			}
		}

		//is _always_ in a inline-asm instruction
		/// <summary>
		/// 
		/// </summary>
		/// <param name="nDistance"></param>
		/// <param name="stLabel"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool ResolveLabel (int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			// The distance is measured from the end of the table. Adding the table size turns it
			// into an offset from the table start, which is what Disassemble adds back to the
			// start address.
			uint uiSize = CodeSize;
			bool bFound = false;
			for(int i = 0; i < m_arLabels.Length; i++)
			{
				if(m_arLabels[i] == stLabel)
				{
					// The ulong arithmetic wraps for a negative distance, and the cast back to int
					// restores the sign. With size 20 and distance -40, the stored offset is -20.
					m_arOffsets[i] = (int)((ulong)uiSize+(ulong)nDistance);
					bFound = true;
				}
			}
			return bFound;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="stLabel"></param>
		/// <param name="lValue"></param>
		public void AddLabel(string stLabel, long lValue)
		{
			// lValue must lie within the inclusive range, and its slot is lValue minus start. With
			// start 3, value 5 lands in slot 2. Slots never given a label stay null.
			Debug.Assert(lValue >= m_lStart && lValue <= m_lEnd);
			int i = (int)(lValue-m_lStart);
			m_arLabels[i] = stLabel;
		}

		/// <summary>
		/// 
		/// </summary>
		public long Start
		{
			get
			{
				return m_lStart;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public long End
		{
			get
			{
				return m_lEnd;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public TypeClass TypeClass
		{
			get
			{
				return m_tc;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public long Length
		{
			get
			{
				return m_lEnd - m_lStart + 1;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uiStartAddress"></param>
		/// <param name="sb"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			string stBegin = string.Format(";Begin jumptable: {0} - {1}", Start, End);

			sb.Append(stBegin + System.Environment.NewLine);
			uint uiAddress = uiStartAddress;
			for(int i = 0; i < (long)(CodeSize/4); i++)
			{
				// Each line shows the slot address, the stored offset, and the absolute target,
				// which is the table start plus the offset.
				sb.AppendFormat("{0:X8}\t{1:X8}\t(@{2:X8})\r\n", uiAddress, m_arOffsets[i],
					(uiStartAddress + m_arOffsets[i]));

				uiAddress += 4;
			}

			sb.Append(";End jumptable" + System.Environment.NewLine);

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="cc"></param>
		public void UseLabels(IRiscCompiledCode cc)
		{
			for(int i = 0; i < m_arLabels.Length; i++)
			{
				cc.UseLabel(m_arLabels[i]);
			}
		}
	}
	#endregion

	#region BranchInstruction
	/// <summary>
	/// A (abstract) branch instruction. This is not a real instruction because it will finaly
	/// consist of two or one PPC instructions which may contain instructions to build the
	/// branch condition. All instructions in one branch are arranged in a block of code which
	/// is for itself not movable since the branch distance is fixed. The branch block is movable
	/// if the distance of the branch stays the same.
	/// </summary>
	public class BranchInstruction : IRiscCompiledCodeEntry
	{
		private InstructionEntry[] m_Instructions;
		private IRegister m_RegCondition;
		private bool m_bJumpIfFalse;
		private Operator m_opCondition;
		private bool m_bLongBranch;
		private int m_nDistance;
		private bool m_bAPUCompare;
		private IBreakpoint m_Breakpoint;

		/// <summary>
		/// Constructor
		/// </summary>
		public BranchInstruction()
		{
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="RegCondition"></param>
		/// <param name="bJumpIfFalse"></param>
		public BranchInstruction(IRegister RegCondition, bool bJumpIfFalse)
		{
			m_RegCondition = RegCondition;
			m_bJumpIfFalse = bJumpIfFalse;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="opCondition"></param>
		/// <param name="bAPUCompare"></param>
		public BranchInstruction(Operator opCondition, bool bAPUCompare)
		{
			m_opCondition = opCondition;
			m_bAPUCompare = bAPUCompare;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool IsInstruction()
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="bw"></param>
		/// <param name="BackEnd"></param>
		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			//Write binary code
			for(int i = 0; i < m_Instructions.Length; i++)
			{
				m_Instructions[i].WriteCode(bw, BackEnd);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public uint CodeSize
		{
			get
			{
				if(m_Instructions == null)
				{
					// Before SetInstructions is called, the size of the two-instruction form is
					// reported, so layout done earlier uses the larger size.
					return 8;
				}
				return (uint)(m_Instructions.Length * 4);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uiStartAddress"></param>
		/// <param name="sb"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			//attach the branch instruction breakpoint to the first instruction of the branch
			m_Instructions[0].Breakpoint = this.Breakpoint;
			for(int i = 0; i < m_Instructions.Length; i++)
			{
				if(!m_Instructions[i].Disassemble(uiStartAddress, sb, BackEnd))
				{
					return false;
				}
				// No line break after the last instruction; the caller ends the line.
				if(i != m_Instructions.Length - 1)
				{
					sb.Append("\r\n");
				}

				uiStartAddress += 4;
			}

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rl"></param>
		/// <param name="nCurrentOffset"></param>
		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nCurrentOffset"></param>
		/// <param name="rcc"></param>
		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			// The branch target is measured from the end of the block. A branch at 0x100 of size 4
			// with distance 0x20 gives 0x124 as the target and 0x104 as the fall-through.
			Debug.Assert(Breakpoint != null, "No breakpoint position");
			//If it is not an unconditional jump, the following instructions execution will causes to execute next instruction.
			if(!Unconditional)
			{
				Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
			}
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + m_nDistance + (int)CodeSize);
		}

		/// <summary>
		/// The breakpoint assigned to the code position of the instruction
		/// </summary>
		public IBreakpoint Breakpoint
		{
			get
			{
				return m_Breakpoint;
			}
			set
			{
				m_Breakpoint = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nDistance"></param>
		/// <param name="stLabel"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool ResolveLabel (int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			// Instructions are word aligned, so the distance must be a multiple of 4.
			BackEnd.Assert(nDistance % 4 == 0, "Jump to unaligned address");

			//The actual distance saved to the instruction is always 4 less because the PC
			//is always 4 greater in branch instructions
			m_nDistance = nDistance;
			PPC ppc = BackEnd as PPC;
			bool bLongBranch = false;
			// A distance outside the signed 16-bit range cannot be held by the short conditional
			// form.
			if(nDistance > 32767 || nDistance < -32768)
			{
				bLongBranch = true;
			}
			// Converts the distance to words counted from the branch instruction itself. That
			// instruction is the last word of the block, so one word is added. A distance of 40
			// gives 11, and -8 gives -1.
			nDistance = nDistance / 4 + 1;
			if(Unconditional)
			{
				BackEnd.Assert(m_Instructions.Length == 1, "Invalid branch");
				uint uiInstruction = m_Instructions[0].Instruction;
				uiInstruction = ppc.InsertBits(uiInstruction, (uint)nDistance, 6, 24);
				m_Instructions[0].Instruction = uiInstruction;
			}
			else if(LongBranch)
			{
				BackEnd.Assert(m_Instructions.Length == 2, "Invalid branch");
				uint uiInstruction = m_Instructions[1].Instruction;
				uiInstruction = ppc.InsertBits(uiInstruction, (uint)nDistance, 6, 24);
				m_Instructions[1].Instruction = uiInstruction;
			}
			else
			{
				BackEnd.Assert(m_Instructions.Length == 1, "Invalid branch");
				// A short conditional branch needs the distance within the range above; otherwise
				// it must have been built as a long branch.
				BackEnd.Assert(!bLongBranch, "Jump distance to big");
				uint uiInstruction = m_Instructions[0].Instruction;
				uiInstruction = ppc.InsertBits(uiInstruction, (uint)nDistance, 16, 14);
				m_Instructions[0].Instruction = uiInstruction;
			}

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="iArea"></param>
		public void SetRelocation( int iArea )
		{
			Debug.Assert(false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="instructions"></param>
		public void SetInstructions(InstructionEntry[] instructions)
		{
			m_Instructions = instructions;
		}

		/// <summary>
		/// 
		/// </summary>
		public IRegister RegCondition
		{
			get
			{
				return m_RegCondition;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool JumpIfFalse
		{
			get
			{
				return m_bJumpIfFalse;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public Operator OpCondition
		{
			get
			{
				return m_opCondition;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool APUCompare
		{
			get
			{
				return m_bAPUCompare;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool LongBranch
		{
			get
			{
				return m_bLongBranch;
			}
			set
			{
				m_bLongBranch = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool Unconditional
		{
			get
			{
				// True when the entry was built with neither a condition register nor a condition
				// operator, as the default constructor does.
				return (RegCondition == null && OpCondition == Operator.UNKNOWN );
			}
		}
	}
	#endregion
}
