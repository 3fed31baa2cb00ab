/*
 * Groups raw 32-bit instruction words, added one at a time through Add, into a single entry whose
 * size is 4 bytes per word. It writes and disassembles the words in the order they were added. It
 * takes no labels, breakpoints or relocations.
 */
using System.IO;
using System.Collections;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeTriCore
{
	public class MultipleInstructionEntry : IRiscCompiledCodeEntry, ITriCoreCompiledCodeEntry 
	{
		// variables
		private ArrayList m_alInstructions = new ArrayList();

		public MultipleInstructionEntry() {}

		#region interface
		public uint CodeSize
		{
			get
			{
				// For example, three words give 12 bytes, and an empty list gives 0.
				return (uint)(m_alInstructions.Count * 4);
			}
		}
		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach (InstructionEntry ie in m_alInstructions)
				bw.Write(ie.Instruction);
		}
		public bool IsInstruction()
		{
			return true;
		}

		public IBreakpoint Breakpoint
		{
			get
			{
				// The getter returns null and the setter drops the value, so no breakpoint can be
				// attached to the group.
				return null;
			}
			set
			{}
		}

		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			// Label should not be used in instructions of this type
			//  therefore do nothing      
			return true;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			bool rtn = true;
			for (int i = 0; i < m_alInstructions.Count; i++)
			{
				InstructionEntry ie = m_alInstructions[i] as InstructionEntry;
				// Any failing word makes the overall result false, but the remaining words are
				// still disassembled.
				rtn = (!ie.Disassemble(uiStartAddress, sb, BackEnd)) ? false : rtn;
				if (i != m_alInstructions.Count - 1)
				{
					// no new line on last line
					sb.Append("\r\n");
				}
				// The next word's address is 4 bytes on.
				uiStartAddress += ie.CodeSize;
			}
			return rtn;
		}

		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		public void Add(uint uiInstruction)
		{
			InstructionEntry ie = new InstructionEntry(uiInstruction);
			m_alInstructions.Add(ie);
		}

		#endregion interface		

	}
}
