/*
 * Places a string's encoded bytes directly in the code stream, zero-terminated and padded to a
 * multiple of 4 bytes, and lists them as a hex dump.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeSH
{
	public class StringConstantEntry : ISHCompiledCodeEntry
	{
		private	byte[]		m_byConstant;
		private string		m_st;
		public  StringConstantEntry(string st, System.Text.Encoding encoding)
		{
			m_st = st;
			byte[] by = encoding.GetBytes(st);
			int nLength = by.Length;
			// Encoding.Default gets a one-byte terminator, any other encoding two; the new array
			// starts zeroed, so terminator and padding are zeros.
			if(encoding == System.Text.Encoding.Default)
				nLength++;	// terminating zero
			else
				nLength += 2;

			// E.g. "abc" with Encoding.Default needs 4 bytes; "abcd" needs 5 and is padded to 8.
			if(nLength % 4 != 0)
				nLength += 4 - nLength % 4;	// fill to words

			m_byConstant = new byte[nLength];
			by.CopyTo(m_byConstant, 0);
		}
		/// <summary>
		/// for the case of unicode bytes
		/// </summary>
		public  StringConstantEntry(string st, byte[] bytes)
		{
			// The bytes are kept as given, with no terminator or padding added.
			m_st = st;
			m_byConstant = bytes;
		}

		#region IRiscCompiledCodeEntry Members

		public uint CodeSize
		{
			get
			{
				return (uint)m_byConstant.Length;
			}
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			// Written as raw bytes, with no byte-order swap.
			bw.Write(m_byConstant);
		}
		public bool IsInstruction()
		{
			return false;
		}
		public IBreakpoint Breakpoint
		{
			get
			{
				return null;	
			}
			set
			{
				Debug.Assert(false);
			}
		}
		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}
		public void			AddRelocations		(IRiscRelocationList rl, int nCurrentOffset)
		{
		}
		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			// do nothing here, since the BranchInstruction remembers bp-successors
		}
		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			sb.Append(";Begin constant:\r\n");
			sb.Append(";"+m_st + "\r\n");
			string st;
			uint uiOffset=uiStartAddress;
			string stLine = string.Empty;
			int j = 0;
			// Four bytes per line, each line headed by its address; a final partial group gets its
			// own line.
			for(int i = 0; i < m_byConstant.Length; i++)
			{
				stLine +=  string.Format("{0:X2}", m_byConstant[i]);
				j++;
				if(j == 4)  // print new line
				{
					st = string.Format("{0:X8}\t{1}\r\n", uiOffset,stLine);
					sb.Append(st);
					stLine = string.Empty;
					uiOffset+=4;
					j=0;
				}
			}
			if(stLine.Length > 0)
			{
				st = string.Format("{0:X8}\t{1}\r\n", uiOffset,stLine);
				sb.Append(st);
			}
			sb.Append(";End constant");
			return true;

		}
		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region ISHCompiledCodeEntry Members


		public InstructionType InstrType
		{
			get
			{
				return InstructionType.SH_STRINGCONSTANT;
			}
		}

		public void SetConstantTableEntry(ConstantTableEntry cte)
		{
			Debug.Assert(false);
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
