/*
 * Represents one machine instruction as its encoded bytes, with relocations and an optional
 * breakpoint. Generate writes the bytes and shifts the relocations to the instruction's offset,
 * and Disassemble formats one line through the shared disassembler.
 */
using System;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Code186
{
	public class Instruction : CompiledCodeEntry
	{
		/// <summary>
		/// Buffer shared by all instances and cleared at the start of each Disassemble.
		/// </summary>
		static private StringBuilder ms_sb = new StringBuilder();
		/// <summary>
		/// Offset as 8 hex digits, the breakpoint marker, the byte hex left-aligned in 16 columns,
		/// then the decoded text.
		/// </summary>
		static private string ms_stFormat = "{0:X8} {1} {2,-16} :   {3}";

		private byte[]			m_byInstruction;
		private	RelocationList	m_RelocationList;
		private	IBreakpoint		m_Breakpoint;

		/// <summary>
		/// The params form allows calls such as new Instruction(0x90); the array is kept as given.
		/// </summary>
		public Instruction(params byte[] byInstruction)
		{
			m_byInstruction	= byInstruction;
		}

		override public CodeEntryType Type{get{ return CodeEntryType.Instruction;}}
		override public int Length{get{ return m_byInstruction.Length;}}
		override public string Message{get{ return null;}}

		public byte[] Code
		{
			get{ return m_byInstruction;}
			set{m_byInstruction = value;}
		}

		/// <summary>
		/// nOffsetInInstruction is relative to the instruction's first byte; Generate adds the
		/// instruction's output offset.
		/// </summary>
		override public void AddRelocation(int iArea, int nOffsetInInstruction)
		{
			if(m_RelocationList == null)
			{
				m_RelocationList = new RelocationList();
			}
			m_RelocationList.AddRelocation(iArea, nOffsetInInstruction);
		}

		override public RelocationList RelocList
		{
			get{ return m_RelocationList;}
		}

		override public IBreakpoint BP
		{
			get {return m_Breakpoint;} 
			set{m_Breakpoint = value;}
		}
		
		override public void WriteCode(BinaryWriter bw)
		{
			bw.Write(m_byInstruction);
		}

		/// <summary>
		/// Replaces the encoding, which changes Length and so changes the distances computed across
		/// this entry.
		/// </summary>
		public void SetCode(params byte[] by)
		{
			m_byInstruction = by;
		}

		private string HexString
		{
			get{
				string stRet = string.Empty;
				for(int i=0; i<m_byInstruction.Length; i++)
				{
					stRet += String.Format("{0:X2}", m_byInstruction[i]);
				}
				return stRet;
			}
		}

        public override bool Disassemble(int nOffset, Code186Disassembler Disassembler, TextWriter tw)
        {
            ms_sb.Length = 0;
            string stBP = "  ";
            if (BP != null)
                stBP = "BP";

            // A result of zero or less counts as undecodable; returning false makes
            // GenerateDisassembly report failure.
            if (Disassembler.DisassembleInstruction(m_byInstruction, nOffset, ms_sb) > 0)
            {
                tw.WriteLine(ms_stFormat, nOffset, stBP, HexString, ms_sb.ToString());
                return true;
            }
            else
            {
                tw.WriteLine(ms_stFormat, nOffset, stBP, HexString, "INVALID INSTRUCTION!");
                return false;
            }
        }
	}
}
