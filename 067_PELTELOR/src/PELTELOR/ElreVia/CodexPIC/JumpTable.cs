/*
 * Builds a switch jump table. The constructor makes one slot for each selector value, and AddLabel
 * puts a case label in its slot. UseLabels hands every set label to the compiled code, and
 * ResolveLabel stores each matching slot's distance from the table start. WriteCode emits those
 * offsets as 32-bit words in slot order. Slots that never get a label keep offset 0.
 */
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// One word for each selector value from Start to End: the offset of the value's label from the
	/// start of the table.
	/// </summary>
	public class JumpTable : IxPICCompiledCodeEntry, IRiscJumpTable
	{
		private TypeClass m_tc;
		private long m_lStart;
		private long m_lEnd;
		private string[] m_arLabels;
		private int[] m_arOffsets;

		public JumpTable(TypeClass tc, long lStart, long lEnd)
		{
			m_tc = tc;
			m_lStart = lStart;
			m_lEnd = lEnd;
			// Slot index is value minus Start; for example, Start 3 and End 7 give 5 slots and 20
			// bytes.
			m_arLabels = new string[lEnd - lStart + 1];
			m_arOffsets = new int[lEnd - lStart + 1];
		}

		public TypeClass TypeClass
		{
			get { return m_tc; }
		}

		public long Start
		{
			get { return m_lStart; }
		}

		public long End
		{
			get { return m_lEnd; }
		}

		public long Length
		{
			get { return m_lEnd - m_lStart + 1; }
		}

		public void AddLabel(string stLabel, long lValue)
		{
			// A value outside Start..End indexes past the array and throws. A second label for the
			// same value replaces the first.
			m_arLabels[lValue - m_lStart] = stLabel;
		}

		public void UseLabels(IRiscCompiledCode cc)
		{
			foreach (string stLabel in m_arLabels)
			{
				// Null slots are values with no case label; they are skipped here and keep offset
				// 0.
				if (stLabel != null)
					cc.UseLabel(stLabel);
			}
		}

		public uint CodeSize
		{
			get { return (uint)(Length * 4); }
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach (int nOffset in m_arOffsets)
				bw.Write(nOffset);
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

		/// <summary>
		/// nDistance counts from the end of the table: the offset from its start adds the table size.
		/// </summary>
		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			bool bFound = false;
			// The loop does not stop at the first match, because several values can share one
			// label and each of their slots needs the offset.
			for (int i = 0; i < m_arLabels.Length; i++)
			{
				if (m_arLabels[i] == stLabel)
				{
					// Example: a 5-slot table (CodeSize 20) with a label 8 bytes past its end
					// stores 28.
					m_arOffsets[i] = (int)CodeSize + nDistance;
					bFound = true;
				}
			}
			return bFound;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			sb.AppendFormat(";Begin jump table: {0} - {1}\r\n", m_lStart, m_lEnd);
			for (int i = 0; i < m_arOffsets.Length; i++)
				sb.AppendFormat("{0:X8}    {1:X8}    (0x{2:X8})\r\n", uiStartAddress + 4 * i, m_arOffsets[i], uiStartAddress + m_arOffsets[i]);
			sb.Append(";End jump table");
			return true;
		}

		public string ErrorMessage
		{
			get { return null; }
		}
	}
}
