/*
 * Maps each value in an inclusive range to a label and emits a 16-bit offset per value, relative
 * to the table's start. Labels are assigned with AddLabel, registered as usages with UseLabels
 * right after the table is appended, and turned into offsets by ResolveLabel during label
 * resolution.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Code186
{
	public class JumpTable : CompiledCodeEntry
	{
		private long			m_lStart;
		private	long			m_lEnd;
		private string[]		m_arLabels;
		private short[]			m_arOffsets;
		private	TypeClass		m_tc	= TypeClass.NONE;
		static private MemoryStream 	ms_ms = new MemoryStream();
		static private BinaryWriter		ms_bw = new BinaryWriter(ms_ms);

		public JumpTable(TypeClass tc, long lStart, long lEnd)
		{
			m_tc		= tc;
			m_lStart	= lStart;
			m_lEnd		= lEnd;
			// One slot per value: e.g. start 3 and end 7 give 5 slots and a Length of 10 bytes.
			m_arLabels	= new string[m_lEnd - m_lStart + 1];
			m_arOffsets	= new short[m_lEnd - m_lStart + 1];
		}

		override public CodeEntryType Type{get{ return CodeEntryType.JumpTable;}}
		override public void WriteCode(BinaryWriter bw)
		{
			// BinaryWriter writes each short as 2 little-endian bytes.
			for (int i=0; i<m_arOffsets.Length; i++)
			{	bw.Write(m_arOffsets[i]);
			}

		}

		override public int Length{get{ return (int)((m_lEnd - m_lStart + 1) * 2);}}
		override public string Message{get{ return null;}}
		override public void AddRelocation(int iArea, int nOffset){}
		override public RelocationList RelocList	{get{ return null;}}
		override public IBreakpoint BP
		{
            get { return null; }
            // Breakpoints are not expected on a table; the getter always returns null.
            set { Debug.Assert(false); }
		}

		public long Start	{get{ return m_lStart;}}
		public long End		{get{ return m_lEnd;}}
		public TypeClass Typeclass	{get{return m_tc;}}

		public void AddLabel(string stLabel, long lValue)
		{
			Debug.Assert(lValue >= m_lStart && lValue <= m_lEnd);
			// The slot index is the value minus start, e.g. value 5 with start 3 goes to slot 2.
			int i = (int)(lValue - m_lStart);
			m_arLabels[i] = stLabel;
		}

		/// <summary>
		/// Each slot's label is recorded against the last appended entry, so this call must follow
		/// AppendJumpTable.
		/// </summary>
		public void UseLabels(CompiledCode cc)
		{
			for (int i=0; i<m_arLabels.Length; i++)
			{	cc.UseLabel(m_arLabels[i]);
			}
		}

		public override bool Disassemble(int nOffset, Code186Disassembler Disassembler, TextWriter tw)
		{
			string stHeader = string.Format(";Begin jumptable: {0} - {1}", Start, End);
			tw.WriteLine(stHeader);
			int nInstOffset = nOffset;
			for(int i=0; i<Length/2; i++)
			{
				// Shows the slot's address, its stored offset and the target address, which is the
				// table start plus the offset.
				tw.WriteLine("{0:X8}\t{1:X8}\t(@{2:X8})", nInstOffset, m_arOffsets[i], nOffset + m_arOffsets[i]);
				nInstOffset += 2;
			}
			tw.WriteLine(";End jumptable");

			return true;
		}

		public void ResolveLabel(int nDistance, string stLabel)
		{
			// The distance is measured from the table's end, so adding Length makes it relative to
			// the table's start: Length 10 and distance 6 give 16, and distance -20 gives -10.
			// Every slot holding this label gets the same value.
			int nOffset = Length;
			bool bFound = false;
			
			for (int i = 0; i< m_arLabels.Length; i++)
			{
				if (m_arLabels[i] == stLabel)
				{
					m_arOffsets[i] = (short)(nOffset + nDistance);
					bFound = true;
				}
			}
			Debug.Assert(bFound, "Label in jumptable not found");
		}
	}
}
