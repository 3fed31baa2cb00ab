using System.IO;
using System.Text;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeSH
{
	/// <summary>
	/// One 32-bit word per case value from Start to End. Each word holds the offset of the value's
	/// label from the start of the table, which the code adds to the table address before jmp.
	/// </summary>
	public class JumpTable : ISHCompiledCodeEntry, IRiscJumpTable
	{
		private TypeClass			m_tc;
		private long				m_lStart;
		private long				m_lEnd;
		private string[]			m_arLabels;
		private int[]				m_arOffsets;

		public JumpTable(TypeClass tc, long lStart, long lEnd)
		{
			m_tc		= tc;
			m_lStart	= lStart;
			m_lEnd		= lEnd;
			m_arLabels	= new string[Length];
			m_arOffsets	= new int[Length];
		}

		public TypeClass TypeClass
		{
			get
			{
				return m_tc;
			}
		}

		public long Start
		{
			get
			{
				return m_lStart;
			}
		}

		public long End
		{
			get
			{
				return m_lEnd;
			}
		}

		public long Length
		{
			get
			{
				return m_lEnd - m_lStart + 1;
			}
		}

		public void AddLabel(string stLabel, long lValue)
		{
			m_arLabels[lValue - m_lStart] = stLabel;
		}

		/// <summary>
		/// The table uses each of its labels once, however many values jump there.
		/// </summary>
		public void UseLabels(IRiscCompiledCode cc)
		{
			List<string> used = new List<string>();
			foreach(string stLabel in m_arLabels)
			{
				if(stLabel != null && !used.Contains(stLabel))
				{
					used.Add(stLabel);
					cc.UseLabel(stLabel);
				}
			}
		}

		#region IRiscCompiledCodeEntry Members

		public bool IsInstruction()
		{
			return false;
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach(int nOffset in m_arOffsets)
			{
				if(BackEnd.MotorolaByteOrder)
					bw.Write(BitHelper.Swap(nOffset));
				else
					bw.Write(nOffset);
			}
		}

		public uint CodeSize
		{
			get
			{
				return (uint)(Length * 4);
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
			sb.AppendFormat(";Begin jumptable: {0} - {1}\r\n", m_lStart, m_lEnd);
			uint uiAddress = uiStartAddress;
			foreach(int nOffset in m_arOffsets)
			{
				sb.AppendFormat("{0:X8}    {1:X8}:\t(@{2:X8})\r\n", uiAddress, nOffset, uiStartAddress + nOffset);
				uiAddress += 4;
			}
			sb.Append(";End jumptable");
			return true;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
		}

		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{
				System.Diagnostics.Debug.Assert(false, "No breakpoint position");
			}
		}

		/// <summary>
		/// nDistance counts from the end of the table; each value with the label gets its offset
		/// from the start.
		/// </summary>
		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			bool bFound = false;
			for(int i = 0; i < m_arLabels.Length; i++)
			{
				if(m_arLabels[i] == stLabel)
				{
					m_arOffsets[i] = (int)CodeSize + nDistance;
					bFound = true;
				}
			}
			return bFound;
		}

		#endregion

		#region ISHCompiledCodeEntry Members

		public InstructionType InstrType
		{
			get
			{
				return InstructionType.SH_JUMPTABLE;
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
