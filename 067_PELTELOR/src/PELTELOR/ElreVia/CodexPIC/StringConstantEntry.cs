using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// A string constant placed in the code behind the jump over it: its characters and the
	/// terminating zero (two zero bytes for a WSTRING), padded to whole words; or the bytes given.
	/// </summary>
	internal class StringConstantEntry : IxPICCompiledCodeEntry
	{
		private byte[] m_byConstant;
		private string m_st;

		public StringConstantEntry(string st, Encoding encoding)
		{
			m_st = st;
			byte[] abyString = encoding.GetBytes(st);
			int nLength = abyString.Length + (encoding == Encoding.Unicode ? 2 : 1);
			nLength = (nLength + 3) / 4 * 4;
			m_byConstant = new byte[nLength];
			abyString.CopyTo(m_byConstant, 0);
		}

		public StringConstantEntry(string st, byte[] bytes)
		{
			m_st = st;
			m_byConstant = bytes;
		}

		public uint CodeSize
		{
			get { return (uint)m_byConstant.Length; }
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			bw.Write(m_byConstant);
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
			sb.AppendFormat("{0:X8}    ;constant '{1}', {2} bytes", uiStartAddress, m_st, m_byConstant.Length);
			return true;
		}

		public string ErrorMessage
		{
			get { return null; }
		}
	}
}
