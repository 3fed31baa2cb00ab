using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeSH
{
	/// <summary>
	/// One 16-bit SH instruction. With a breakpoint on it and 4-byte breakpoints (ms_bBPWithNOP), a
	/// NOP follows it unless NeedsNop was cleared. With SetAlignment, a NOP before it is added where
	/// needed, so that the data behind the instruction and its delay slot starts on a 4-byte boundary.
	/// </summary>
	public class InstructionEntry : ISHCompiledCodeEntry
	{
		public	static	bool		ms_bBPWithNOP		= true;
		private ushort				m_usInstruction;
		private	bool				m_bNeedsNop;
		private	bool				m_bAlignment		= false;
		private	bool				m_bAlignNop			= false;
		private IBreakpoint			m_Breakpoint		= null;

		public InstructionEntry(ushort usInstruction, bool bNeedsNop)
		{
			m_usInstruction	= usInstruction;
			m_bNeedsNop		= bNeedsNop;
		}

		public ushort Instruction
		{
			get
			{
				return m_usInstruction;
			}
			set
			{
				m_usInstruction = value;
			}
		}

		public void SetAlignment(bool bAlignment)
		{
			m_bAlignment = bAlignment;
		}

		private bool BreakpointNop
		{
			get
			{
				return m_Breakpoint != null && m_bNeedsNop && ms_bBPWithNOP;
			}
		}

		/// <summary>
		/// Writes one instruction word in the byte order of the target.
		/// </summary>
		internal static void WriteWord(BinaryWriter bw, ushort us, IRiscBackEnd BackEnd)
		{
			if(BackEnd.MotorolaByteOrder)
				bw.Write(BitHelper.Swap(us));
			else
				bw.Write(us);
		}

		/// <summary>
		/// Lists one instruction word: address, "BP" or two blanks, the word and its mnemonic.
		/// </summary>
		internal static bool ListWord(uint uiAddress, ushort us, bool bBreakpoint, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			sb.AppendFormat("{0:X8} {1} {2:X4}:\t", uiAddress, bBreakpoint ? "BP" : "  ", us);
			return SHDisassembler.DisassembleInstruction(us, uiAddress, sb, ((SH)BackEnd).CPU);
		}

		#region IRiscCompiledCodeEntry Members

		public bool IsInstruction()
		{
			return true;
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			if(m_bAlignNop)
				WriteWord(bw, SH.OC_SH_NOP, BackEnd);
			WriteWord(bw, m_usInstruction, BackEnd);
			if(BreakpointNop)
				WriteWord(bw, SH.OC_SH_NOP, BackEnd);
		}

		public uint CodeSize
		{
			get
			{
				uint uiSize = 2;
				if(m_bAlignNop)
					uiSize += 2;
				if(BreakpointNop)
					uiSize += 2;
				return uiSize;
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
			bool bBreakpoint = m_Breakpoint != null;
			if(m_bAlignNop)
			{
				bRet = ListWord(uiStartAddress, SH.OC_SH_NOP, bBreakpoint, sb, BackEnd);
				sb.Append("\r\n");
				uiStartAddress += 2;
				bBreakpoint = false;
			}
			bRet = ListWord(uiStartAddress, m_usInstruction, bBreakpoint, sb, BackEnd) && bRet;
			if(BreakpointNop)
			{
				sb.Append("\r\n");
				bRet = ListWord(uiStartAddress + 2, SH.OC_SH_NOP, false, sb, BackEnd) && bRet;
			}
			return bRet;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			// A 4-byte breakpoint without its NOP covers the next instruction too.
			int nAddress = nCurrentOffset + (int)CodeSize;
			if(!m_bNeedsNop && ms_bBPWithNOP)
				nAddress += 2;
			Breakpoint.AddAssemblySuccessor(nAddress);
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
				return InstructionType.SH_NORMALINSTRUCTION;
			}
		}

		public void SetConstantTableEntry(ConstantTableEntry cte)
		{
			System.Diagnostics.Debug.Assert(false);
		}

		public void Align(uint uiOffset)
		{
			// The data follows the instruction and its delay slot, 4 bytes after the instruction.
			m_bAlignNop = m_bAlignment && uiOffset % 4 != 0;
		}

		/// <summary>
		/// Branches, calls and returns: bra, bsr, braf, bsrf, jmp, jsr, rts, rte, bt, bf, bt/s, bf/s.
		/// </summary>
		public bool IsBranch()
		{
			switch(m_usInstruction >> 12)
			{
				case 0xA:
				case 0xB:
					return true;
				case 0x0:
					return (m_usInstruction & 0xDF) == 0x03 || (m_usInstruction & 0xFFDF) == 0x000B;
				case 0x4:
					return (m_usInstruction & 0xDF) == 0x0B;
				case 0x8:
					return (m_usInstruction & 0x0900) == 0x0900;
			}
			return false;
		}

		public bool NeedsNop
		{
			get
			{
				return m_bNeedsNop;
			}
			set
			{
				m_bNeedsNop = value;
			}
		}

		#endregion
	}
}
