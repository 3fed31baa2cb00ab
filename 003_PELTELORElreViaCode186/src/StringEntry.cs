/*
 * Holds a comment or error text as a code entry of length zero that writes no bytes, so it never
 * shifts offsets or jump distances. Its disassembly is the text itself, and Generate reports error
 * texts to the parse tree.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Code186
{
	public class StringEntry : CompiledCodeEntry
	{
		private	string			m_stMessage;
		private CodeEntryType	m_type;

		/// <summary>
		/// The type decides the role, Comment or Error.
		/// </summary>
		public StringEntry(string stMessage, CodeEntryType type)
		{
			m_stMessage	= stMessage;
			m_type		= type;
		}

        public override CodeEntryType Type { get { return m_type; } }
		override public int Length{get{ return 0;}}
		override public string Message{get{ return m_stMessage;}}
		override public void AddRelocation(int iArea, int nOffsetInInstruction){}
		override public RelocationList RelocList{get{ return null;}}
		override public IBreakpoint BP
		{
			get{return null;} 
			set{/* do nothing*/}

		}

		override public void WriteCode(BinaryWriter bw)
		{}

        public override bool Disassemble(int nOffset, Code186Disassembler Disassembler, TextWriter tw)
        {
            tw.WriteLine(Message);
            return true;
        }
	}
}
