/*
 * Holds a growing list of 16-bit instructions that acts as one code entry. Add wraps each word in
 * an InstructionEntry, WriteCode writes the words in the order they were added, and CodeSize
 * counts 2 bytes per word. CodeSize grows with every Add, so any size or offset read before the
 * last Add no longer matches. A breakpoint belongs to the whole group: only the first word is
 * marked in the listing, and the successor is the address after the last word.
 */
using System.IO;
using System.Text;
using System.Collections;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeSH
{
	/// <summary>
	/// A group of 16-bit instructions filled after it was appended: the register saves of the
	/// prologue, which the epilogue adds once the used registers are known.
	/// </summary>
	public class MultipleInstructionEntry : ISHCompiledCodeEntry
	{
		// This ArrayList holds objects of class InstructionEntry
		private ArrayList			m_alInstructions	= new ArrayList();
		private IBreakpoint			m_Breakpoint		= null;

		public int Add(ushort usInstruction)
		{
			// Returns the new word's index from ArrayList.Add. NeedsNop is false, so no breakpoint
			// NOP could follow the word.
			return m_alInstructions.Add(new InstructionEntry(usInstruction, false));
		}

		#region IRiscCompiledCodeEntry Members

		public bool IsInstruction()
		{
			return true;
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach(InstructionEntry ie in m_alInstructions)
				ie.WriteCode(bw, BackEnd);
		}

		public uint CodeSize
		{
			get
			{
				// Two bytes per word holds because the wrapped entries never get a breakpoint or
				// SetAlignment here, so none of them writes a NOP. For example, three saved
				// registers give 6 bytes.
				return (uint)(m_alInstructions.Count * 2);
			}
		}

		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			bool bRet = true;
			for(int i = 0; i < m_alInstructions.Count; i++)
			{
				// Add is the only writer to the list, so every item is an InstructionEntry.
				InstructionEntry ie = m_alInstructions[i] as InstructionEntry;
				// ListWord runs before the && so every word is listed even after one fails. Each
				// word advances the address by 2: a start of 0x100 lists 0x100, 0x102 and 0x104,
				// and no line break follows the last word.
				bRet = InstructionEntry.ListWord(uiStartAddress, ie.Instruction, i == 0 && m_Breakpoint != null, sb, BackEnd) && bRet;
				if(i != m_alInstructions.Count - 1)
					sb.Append("\r\n");
				uiStartAddress += 2;
			}
			return bRet;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			// This dereferences Breakpoint, so the group must carry one.
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
		}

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

		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		#endregion

		#region ISHCompiledCodeEntry Members

		public InstructionType InstrType
		{
			get
			{
				return InstructionType.SH_MULTIPLEINSTRUCTION;
			}
		}

		public void SetConstantTableEntry(ConstantTableEntry cte)
		{
			System.Diagnostics.Debug.Assert(false);
		}

		public void Align(uint uiOffset)
		{
		}

		public bool IsBranch()
		{
			return false;
		}

		public bool NeedsNop
		{
			set
			{
			}
		}

		#endregion
	}
}
