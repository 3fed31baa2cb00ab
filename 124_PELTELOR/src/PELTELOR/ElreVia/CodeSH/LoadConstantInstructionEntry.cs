using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeSH
{
	/// <summary>
	/// A PC-relative load of a pool constant: mov.w @(disp,PC),Rn, mov.l @(disp,PC),Rn or
	/// mova @(disp,PC),R0. Code sets the displacement once the distance to the constant is known.
	/// </summary>
	public class LoadConstantInstructionEntry : ISHCompiledCodeEntry
	{
		public	static	bool		ms_bBPWithNOP		= true;
		private ushort				m_usInstruction;
		private ConstantTableEntry	m_cte;
		private	bool				m_bNeedsNop;
		private IBreakpoint			m_Breakpoint		= null;

		public LoadConstantInstructionEntry(ushort usInstruction, ConstantTableEntry cte, bool bNeedsNop)
		{
			m_usInstruction	= usInstruction;
			m_cte			= cte;
			m_bNeedsNop		= bNeedsNop;
		}

		private bool BreakpointNop
		{
			get
			{
				return m_Breakpoint != null && m_bNeedsNop && ms_bBPWithNOP;
			}
		}

		public ConstantTableEntry GetConstantTableEntry()
		{
			return m_cte;
		}

		/// <summary>
		/// uiOffset is the distance from a 2-byte load to its constant; a breakpoint NOP behind the
		/// load moves the constant 2 bytes further. mov.w reads PC + 4 + disp * 2; mov.l and mova
		/// read (PC &amp; ~3) + 4 + disp * 4 from a constant on a 4-byte boundary.
		/// </summary>
		public void Code(uint uiOffset, SH sh)
		{
			int nDistance = (int)(uiOffset - 2 + CodeSize);
			int nDisp;
			if((m_usInstruction >> 12) == 9)
				nDisp = (nDistance - 4) / 2;
			else
				nDisp = (nDistance - 2) / 4;
			sh.Assert(nDisp >= 0 && nDisp <= 255, "Constant out of range");
			m_usInstruction = (ushort)((m_usInstruction & 0xFF00) | (nDisp & 0xFF));
		}

		#region IRiscCompiledCodeEntry Members

		public bool IsInstruction()
		{
			return true;
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			InstructionEntry.WriteWord(bw, m_usInstruction, BackEnd);
			if(BreakpointNop)
				InstructionEntry.WriteWord(bw, SH.OC_SH_NOP, BackEnd);
		}

		public uint CodeSize
		{
			get
			{
				return BreakpointNop ? 4u : 2u;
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
			bool bRet = InstructionEntry.ListWord(uiStartAddress, m_usInstruction, m_Breakpoint != null, sb, BackEnd);
			if(BreakpointNop)
			{
				sb.Append("\r\n");
				bRet = InstructionEntry.ListWord(uiStartAddress + 2, SH.OC_SH_NOP, false, sb, BackEnd) && bRet;
			}
			return bRet;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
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
				return InstructionType.SH_LOADCONSTANTINSTRUCTION;
			}
		}

		public void SetConstantTableEntry(ConstantTableEntry cte)
		{
			m_cte = cte;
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
				m_bNeedsNop = value;
			}
		}

		#endregion
	}
}
