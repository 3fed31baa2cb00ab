/*
 * Packs a list of instruction words into one entry that is sized, written and listed together.
 * Words can be added at any time, and CodeSize is four bytes per word at the moment it is read.
 * Each word writes and disassembles itself. The entry itself reports no label, breakpoint,
 * relocation or successor.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// Instructions filled in after the entry was placed (the register saves of the prolog, known
	/// only at the epilog). They take no labels, breakpoints or relocations.
	/// </summary>
	public class MultipleInstructionEntry : IxPICCompiledCodeEntry
	{
		/// <summary>
		/// List order is the order in which the words are written and listed.
		/// </summary>
		private List<InstructionEntry> m_Instructions = new List<InstructionEntry>();

		public void Add(InstructionEntry ie)
		{
			m_Instructions.Add(ie);
		}

		public uint CodeSize
		{
			// For example, three added words give 12 bytes. An empty entry gives 0 and writes
			// nothing.
			get { return (uint)m_Instructions.Count * 4; }
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach (InstructionEntry ie in m_Instructions)
				ie.WriteCode(bw, BackEnd);
		}

		public bool IsInstruction()
		{
			return false;
		}

		public bool IsBranch()
		{
			return false;
		}

		public IBreakpoint Breakpoint
		{
			get { return null; }
			set { }
		}

		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			bool bOk = true;
			foreach (InstructionEntry ie in m_Instructions)
			{
				// Using &= keeps listing the remaining words after one fails, but the whole result
				// is then false.
				bOk &= ie.Disassemble(uiStartAddress, sb, BackEnd);
				// The address advances by each word's size, so every listed line shows its own
				// address.
				uiStartAddress += ie.CodeSize;
			}
			return bOk;
		}

		public string ErrorMessage
		{
			get { return null; }
		}
	}
}
