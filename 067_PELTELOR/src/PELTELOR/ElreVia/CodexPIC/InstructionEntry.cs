/*
 * Holds one 32-bit instruction word that is written as four bytes and listed through the
 * disassembler. The word can be set later through uiInstruction. Subclasses override the virtual
 * IsBranch, ResolveLabel and AddBreakpointSuccessors so that a label's distance can rewrite the
 * word and a jump adds its target as a successor.
 */
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// One 32-bit xPIC instruction word, stored little-endian.
	/// </summary>
	public class InstructionEntry : IxPICCompiledCodeEntry
	{
		private uint m_uiInstruction;
		private IBreakpoint m_Breakpoint;

		public InstructionEntry(uint uiInstruction)
		{
			m_uiInstruction = uiInstruction;
		}

		/// <summary>
		/// The setter lets a subclass replace the word once its label is resolved, as
		/// BranchInstruction.ResolveLabel does.
		/// </summary>
		public uint uiInstruction
		{
			get { return m_uiInstruction; }
			set { m_uiInstruction = value; }
		}

		public uint CodeSize
		{
			get { return 4; }
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			bw.Write(m_uiInstruction);
		}

		public bool IsInstruction()
		{
			return true;
		}

		public virtual bool IsBranch()
		{
			return false;
		}

		public IBreakpoint Breakpoint
		{
			get { return m_Breakpoint; }
			set { m_Breakpoint = value; }
		}

		/// <summary>
		/// A plain instruction takes no label, so it reports the label as not used here.
		/// </summary>
		public virtual bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			// Breakpoint must be set before this call. The word falls through to the next one, so
			// an instruction at 0x20 adds 0x24.
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			// Passes whether a breakpoint is attached to this word, along with its address.
			return xPICDisassembler.DisassembleInstruction(m_uiInstruction, uiStartAddress, Breakpoint != null, sb);
		}

		public string ErrorMessage
		{
			get { return null; }
		}
	}
}
