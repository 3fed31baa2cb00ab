/*
 * Carries text for the disassembly listing, taking no code bytes and writing nothing. When its
 * type is Error, the same text is also reported through ErrorMessage. Its breakpoint, label,
 * relocation and constant members do nothing or assert.
 */
using System.IO;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeSH
{
	public class StringEntry : ISHCompiledCodeEntry
	{
		private	StringEntryType	m_type;
		private	string			m_stText = string.Empty;
		public StringEntry(StringEntryType type, string st)
		{
			m_type = type;
			m_stText = st;
		}

		#region IRiscCompiledCodeEntry Members

		public uint CodeSize
		{
			get
			{
				// A size of zero means placing it shifts no offsets.
				return 0;
			}
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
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
			sb.Append(m_stText);
			return true;
		}
		public string ErrorMessage
		{
			get
			{
				// Only an Error entry reports its text; other types return null.
				if(m_type == StringEntryType.Error)
					return m_stText;
				return null;
			}
		}

		#endregion

		#region ISHCompiledCodeEntry Members

		public InstructionType InstrType
		{
			get
			{
				return InstructionType.SH_TEXT;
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
