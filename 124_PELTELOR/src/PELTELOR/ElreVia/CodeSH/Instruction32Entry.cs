/*
 * Represents one 32-bit SH-2A instruction as a single entry in the compiled code. WriteCode hands
 * each 16-bit half to InstructionEntry.WriteWord, so Motorola byte swapping applies to each
 * halfword separately. CodeSize stays fixed at 4 because this entry never gets an alignment or
 * breakpoint NOP. It has no relocations and no labels. The listing prints the whole word, with BP
 * when a breakpoint is set.
 */
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeSH
{
	/// <summary>
	/// One 32-bit SH-2A instruction: the upper halfword comes first, each halfword in the byte
	/// order of the target.
	/// </summary>
	public class Instruction32Entry : ISHCompiledCodeEntry
	{
		private uint				m_uiInstruction;
		private IBreakpoint			m_Breakpoint		= null;

		public Instruction32Entry(uint uiInstruction)
		{
			m_uiInstruction = uiInstruction;
		}

		#region IRiscCompiledCodeEntry Members

		public bool IsInstruction()
		{
			return true;
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			InstructionEntry.WriteWord(bw, BitHelper.HiWord(m_uiInstruction), BackEnd);
			InstructionEntry.WriteWord(bw, BitHelper.LoWord(m_uiInstruction), BackEnd);
		}

		public uint CodeSize
		{
			get
			{
				return 4;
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
			sb.AppendFormat("{0:X8} {1} {2:X8}:\t", uiStartAddress, m_Breakpoint != null ? "BP" : "  ", m_uiInstruction);
			// The cast requires the SH back end; any other back end type throws
			// InvalidCastException.
			return SHDisassembler.DisassembleInstruction32(m_uiInstruction, uiStartAddress, sb, ((SH)BackEnd).CPU);
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			// This dereferences Breakpoint, so call it only on an entry that carries one. The
			// successor is the next address, for example offset 0x10 gives 0x14, with none of the
			// extra 2 bytes that InstructionEntry adds.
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
				return InstructionType.SH_32BITINSTRUCTION;
			}
		}

		public void SetConstantTableEntry(ConstantTableEntry cte)
		{
			// A 32-bit instruction has no pool constant, so a call here fails the debug assertion
			// and is otherwise ignored.
			System.Diagnostics.Debug.Assert(false);
		}

		public void Align(uint uiOffset)
		{
		}

		public bool IsBranch()
		{
			return false;
		}

		/// <summary>
		/// The value is ignored because this entry never appends a breakpoint NOP.
		/// </summary>
		public bool NeedsNop
		{
			set
			{
			}
		}

		#endregion
	}
}
