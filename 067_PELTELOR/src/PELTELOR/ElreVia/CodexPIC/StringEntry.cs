/*
 * Carries one line of listing text that takes no code bytes, because CodeSize is 0 and WriteCode
 * writes nothing. The text appears only through Disassemble. When the type is Error, ErrorMessage
 * also returns the text.
 */
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// A comment or error line of the listing; it takes no code bytes.
	/// </summary>
	internal class StringEntry : IxPICCompiledCodeEntry
	{
		private StringEntryType m_type;
		private string m_stText;

		public StringEntry(StringEntryType type, string st)
		{
			m_type = type;
			m_stText = st;
		}

		public uint CodeSize
		{
			get { return 0; }
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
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
			// The text is appended as given, with no address or line end added.
			sb.Append(m_stText);
			return true;
		}

		public string ErrorMessage
		{
			// Only Error lines return their text. Any other type returns null, the same as the
			// other entry kinds.
			get { return m_type == StringEntryType.Error ? m_stText : null; }
		}
	}
}
