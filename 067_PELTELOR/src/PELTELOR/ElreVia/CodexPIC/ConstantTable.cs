using System.Collections.Generic;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// The constants that PC-relative loads read, placed in the code behind the loads. Until the
	/// table is placed, StartAddress is the last code offset at which it may start so that the
	/// first load still reaches it (a 17 bit word offset); when the code is resolved it is the
	/// offset where the table lies.
	/// </summary>
	public class ConstantTable : IxPICCompiledCodeEntry
	{
		/// <summary>
		/// The reach of a PC-relative load: 0xFFFF words.
		/// </summary>
		private static readonly uint MAXDISTANCE = 0xFFFF * 4;

		private List<ConstantTableEntry> m_Entries = new List<ConstantTableEntry>();
		private uint m_uiStartAddress;

		/// <summary>
		/// uiCurrentOffset is the offset after the first load, which lies 4 bytes before it.
		/// </summary>
		public ConstantTable(uint uiCurrentOffset)
		{
			m_uiStartAddress = uiCurrentOffset - 4 + MAXDISTANCE;
		}

		public uint StartAddress
		{
			get { return m_uiStartAddress; }
			set { m_uiStartAddress = value; }
		}

		public List<ConstantTableEntry> Entries
		{
			get { return m_Entries; }
		}

		public ConstantTableEntry Add(uint uiConstant, int iArea, bool bSigned)
		{
			ConstantTableEntry cte = new ConstantTableEntry(this, uiConstant, iArea, CodeSize);
			m_Entries.Add(cte);
			return cte;
		}

		public uint CodeSize
		{
			get { return (uint)m_Entries.Count * 4; }
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach (ConstantTableEntry cte in m_Entries)
				bw.Write(cte.Constant);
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

		/// <summary>
		/// The words that hold the address of a data area are relocated.
		/// </summary>
		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
			foreach (ConstantTableEntry cte in m_Entries)
			{
				if (cte.Area >= 0)
					rl.AddRelocation(cte.Area, nCurrentOffset + (int)cte.TableOffset);
			}
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			sb.Append(";Begin constant table\r\n");
			foreach (ConstantTableEntry cte in m_Entries)
				sb.AppendFormat("{0:X8}    {1:X8}\r\n", uiStartAddress + cte.TableOffset, cte.Constant);
			sb.Append(";End constant table");
			return true;
		}

		public string ErrorMessage
		{
			get { return null; }
		}
	}
}
