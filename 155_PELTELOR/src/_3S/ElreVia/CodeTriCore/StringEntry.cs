/*
 * Carries text in the compiled code that takes no bytes. Nothing is written, and the text appears
 * only in disassembly. It is reported as ErrorMessage when the entry type is Error.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;
using System.Text;



namespace PELTELOR.ElreVia.CodeTriCore
{
	internal class StringEntry : IRiscCompiledCodeEntry, ITriCoreCompiledCodeEntry 
	{
		#region variables
		// variables
		StringEntryType m_type;
		private string m_stText = String.Empty;
		#endregion variables
	

		public StringEntry(StringEntryType type, string st)
		{
			m_type = type;
			m_stText = st;
		}

		#region interface
	
		public uint CodeSize
		{
			get
			{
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
				// Setting a breakpoint on this entry trips a debug assertion, and the value is
				// discarded.
				Debug.Assert(false);
			}
		}

		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			// Resolving a label on this entry is always reported as failed.
			return false;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			// The text is appended as it is, without the address prefix or line break that
			// instruction entries get.
			sb.Append(m_stText);
			return true;
		}

		public string ErrorMessage
		{
			get
			{
				return m_type == StringEntryType.Error ? m_stText : null;
			}
		}

		#endregion interface
	}
}
