/*
 * Holds a block of raw bytes emitted inline with the code, such as a zero-terminated string, with
 * optional relocations. It takes no breakpoint and appears in the disassembly as a hex dump.
 */
using System;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Code186
{
	public class Constant : CompiledCodeEntry
	{
		private byte[]			m_byConstant;
		private	RelocationList	m_RelocationList;

		/// <summary>
		/// Allocates room for a terminator: one zero byte for Encoding.Default, two otherwise; e.g.
		/// "AB" in UTF-16 gives 4 bytes plus 2 zeros, length 6. The new array starts zeroed, so the
		/// tail is the terminator.
		/// </summary>
		public Constant(string st, Encoding encoding)
		{
			byte[] by		= encoding.GetBytes(st);
			int nLength		= by.Length;
			if(encoding == Encoding.Default)
				nLength++;
			else
				nLength+=2;
			m_byConstant	= new byte[nLength];
			by.CopyTo(m_byConstant, 0);
		}

		/// <summary>
		/// Keeps the given array itself as the constant's bytes.
		/// </summary>
		public Constant(byte[] bytes)
		{
			m_byConstant	= bytes;
		}

		override public CodeEntryType Type{get{ return CodeEntryType.Constant;}}
		override public int Length{get{ return m_byConstant.Length;}}
		override public string Message{get{ return null;}}

		override public void AddRelocation(int iArea, int nOffsetInInstruction)
		{
			// The list is created on first use and stays null when there are no relocations, which
			// Generate checks for.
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

		override public	IBreakpoint BP
		{
			get{return null;} 
			set{/* do nothing*/}
		}

		override public void WriteCode(BinaryWriter bw)
		{
			bw.Write(m_byConstant);
		}

        public override bool Disassemble(int nOffset, Code186Disassembler Disassembler, TextWriter tw)
        {
            tw.WriteLine(";Begin constant");
            int nInstOffset = nOffset;
            string st = string.Empty;
            // Four bytes per line, e.g. 6 bytes give one line at nOffset and a 2-byte line at
            // nOffset+4.
            for (int i = 0; i < m_byConstant.Length; i++)
            {
                st = st + string.Format("{0:X2}", m_byConstant[i]);
                if ((i + 1) % 4 == 0)
                {
                    tw.WriteLine("{0:X8}\t{1}", nInstOffset, st);
                    st = string.Empty;
                    nInstOffset+= 4;
                }
            }
            if (st.Length > 0)
                tw.WriteLine("{0:X8}\t{1}", nInstOffset, st);
            tw.WriteLine(";End constant");
            return true;
        }
	}
}
