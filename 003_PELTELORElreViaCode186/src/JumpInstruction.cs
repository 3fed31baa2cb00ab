/*
 * Represents a conditional or unconditional jump encoded as one or two instructions, whose target
 * distance is set during label resolution. It reports the Instruction type, so Generate writes it
 * like a plain instruction, and its length is the sum of both parts.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Code186
{
	public class JumpInstruction : CompiledCodeEntry
	{
		private	Instruction		m_Instr1;
		private	Instruction		m_Instr2;
		private	IBreakpoint		m_Breakpoint;
		private	int				m_nDistance;
		private	Condition		m_Condition;

		public JumpInstruction(Condition cond)
		{
			m_Condition = cond;
		}

		override public CodeEntryType Type{get{ return CodeEntryType.Instruction;}}
		/// <summary>
		/// Instr1 must be set before Length is read, which happens whenever distances are computed
		/// across this entry.
		/// </summary>
		override public int Length
		{
			get
			{	int iLength = m_Instr1.Length;
				if (m_Instr2 != null)
				{	iLength += m_Instr2.Length;
				}
				return iLength;
			}
		}
		override public string Message{get{ return null;}}

		/// <summary>
		/// Relocations are not kept, and RelocList is always null.
		/// </summary>
		override public void AddRelocation(int iArea, int nOffsetInInstruction){}
		override public RelocationList RelocList {get{ return null;}}

        override public IBreakpoint BP
        {
            get { return m_Breakpoint; }
            set { m_Breakpoint = value; }
        }

		override public void WriteCode(BinaryWriter bw)
		{
			m_Instr1.WriteCode(bw);
			if (m_Instr2 != null)
			{	m_Instr2.WriteCode(bw);
			}
		}

        override public bool Disassemble(int nOffset, Code186Disassembler Disassembler, TextWriter tw)
        {
            bool bResult = m_Instr1.Disassemble(nOffset, Disassembler, tw);

            if (m_Instr2 != null)
            {
                // The second part starts right after the first; when it is present, its result is
                // the one returned.
                bResult = m_Instr2.Disassemble(nOffset + m_Instr1.Length, Disassembler, tw);
            }
            return bResult;
        }

		public Condition GetCondition()
		{	return m_Condition;
		}

		public Instruction Instr1
		{
            get { return m_Instr1; }
            set { m_Instr1 = value; }
        }

		public Instruction Instr2
		{
            get { return m_Instr2; }
            set { m_Instr2 = value; }
        }

		/// <summary>
		/// Signed byte count from the end of the whole jump to the label, set in the second
		/// resolution pass.
		/// </summary>
		public int Distance 
		{
			get{return m_nDistance;}
			set{m_nDistance = value;}
		}
	}
}
