/*
 * Holds a string constant as raw bytes inside compiled code and acts as a data entry rather than
 * an instruction. It writes its bytes unchanged, takes no relocations or labels, and lists its
 * bytes as hex words for disassembly.
 */
namespace PELTELOR.ElreVia.CodeTriCore
{
	using System;
	using System.IO;
	using System.Text;
	using System.Diagnostics;

	using PELTELOR.ElreVia.Core.LanguageModel;

	internal class StringConstantEntry : IRiscCompiledCodeEntry, ITriCoreCompiledCodeEntry
	{
		byte[]	m_byConstant;
		string	m_st;

		public StringConstantEntry(string st,Encoding encoding)
		{
			m_st = st;
			byte[] string_buffer = encoding.GetBytes(st);
			int length = string_buffer.Length;
			// Room for a terminator is added: one zero byte for Encoding.Default, two for any
			// other encoding. The length is then rounded up to a multiple of 4, and the new
			// array's zeros fill the gap. For example, "ab" in the default encoding gives 2+1=3,
			// rounded to 4, and "abc" in UTF-16 gives 6+2=8.
			if(encoding == Encoding.Default)
				length++;
			else
				length += 2;
			if(length%4 != 0)
				length += 4-(length%4);
			m_byConstant = new byte[length];
			string_buffer.CopyTo(m_byConstant,0);
		}

		public StringConstantEntry(string st,byte[] bytes)
		{
			m_st = st;
			// The supplied bytes are used exactly as given, without terminator or padding.
			this.m_byConstant = bytes;
		}

		public uint CodeSize
		{
			get
			{
				return (uint)m_byConstant.Length;
			}
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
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
				// Data entries hold no breakpoint, so assigning one is asserted against.
				Debug.Assert(false);
			}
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
			sb.Append(";Begin constant:\r\n");
			sb.Append(";" + m_st + "\r\n");
			string address;

			uint	nCurrentAddress = uiStartAddress;
			string	stInstruction = string.Empty;
			int count = 0;
			// Prints four bytes per line with their address, so consecutive lines step the address
			// by 4. Leftover bytes go on a final, shorter line.
			for(int i=0 ; i<m_byConstant.Length ; ++i)
			{
				stInstruction += string.Format("{0:X2}",m_byConstant[i]);
				++count;
				if(count == 4)
				{
					address = string.Format("{0:X8}\t{1}\r\n" ,nCurrentAddress,stInstruction);
					sb.Append(address);					
					stInstruction = string.Empty;
					nCurrentAddress += 4;
					count = 0;
				}
			}

			if(stInstruction.Length > 0)
			{
				address = string.Format("{0:X8}\t{1}\r\n" ,nCurrentAddress,stInstruction);
				sb.Append(address);	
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
	}
}
