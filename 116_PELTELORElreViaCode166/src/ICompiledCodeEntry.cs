/*
 * Represents each piece of a compiled C166 code stream as an entry that reports its size in bytes,
 * writes its bytes to a BinaryWriter, prints disassembly into a StringBuilder and may patch itself
 * on relocation. The entry kinds share one abstract base: fixed 16- and 32-bit instructions,
 * composite sequences, branches and jump tables whose encoding depends on label offsets, string
 * data, and zero-size comment and error markers. Branches and jump tables also implement
 * ILabelEntry. There, SetType chooses an encoding from distance and segment, and ResolveLabel only
 * emits instructions when its offsets give that same encoding. Label records a label's defining
 * entry and the entries that use it. Disassembly advances address and offset by each entry's
 * CodeSize, so that size must match the bytes WriteCode emits.
 */
using System.Text;

using System.Collections;

using System.IO;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Code166
{
	/// <summary>
	/// Holds the relocation flag and a group delimiter. The delimiter has only one state at a time
	/// (start, end or none), so setting bStartGroup true replaces an EndGroup mark and the reverse.
	/// </summary>
	public abstract class ICompiledCodeEntry
	{
		/// <summary>
		/// Only Instruction32.DoRelocation reads this flag; other entries ignore it.
		/// </summary>
		protected bool m_bRelocate=false;

		/// <summary>
		/// Passed to the disassembler so it can mark the start or end of an instruction group.
		/// </summary>
		protected GroupDelimiter m_gdDelimiter = GroupDelimiter.None;

		public ICompiledCodeEntry()
		{
		}

		public ICompiledCodeEntry(bool bRelocate)
		{
			m_bRelocate = bRelocate;
		}

		public bool bStartGroup
		{
			get
			{
				return m_gdDelimiter==GroupDelimiter.StartGroup;
			}
			// Assigning false only resets the delimiter when it is currently StartGroup, so
			// clearing bStartGroup on an entry marked EndGroup leaves EndGroup in place.
			set
			{
				if(value)
					m_gdDelimiter = GroupDelimiter.StartGroup;
				else if(m_gdDelimiter==GroupDelimiter.StartGroup)
					m_gdDelimiter = GroupDelimiter.None;
			}
		}
		
		public bool bEndGroup
		{
			get
			{
				return m_gdDelimiter==GroupDelimiter.EndGroup;
			}
			set
			{
				if(value)
					m_gdDelimiter = GroupDelimiter.EndGroup;
				else if(m_gdDelimiter==GroupDelimiter.EndGroup)
					m_gdDelimiter = GroupDelimiter.None;
			}
		}
		
		/// <summary>
		/// Number of bytes WriteCode emits; used by callers and by Disassemble loops to advance
		/// addresses.
		/// </summary>
		public abstract uint CodeSize
		{
			get;
		}

		public abstract bool IsInstruction();

		/// <summary>
		/// Returns false when the entry cannot be relocated; every override here except
		/// Instruction32 returns true without changing anything.
		/// </summary>
		public abstract bool DoRelocation(uint uiOffset);

		/// <summary>
		/// uiAddress and uiOffset are advanced together by callers, and the result is false when
		/// some part could not be decoded.
		/// </summary>
		public abstract bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb);

		public abstract void WriteCode(BinaryWriter bw);

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public abstract IBreakpoint Breakpoint
		{
			get;set;
		}
	}
	
	/// <summary>
	/// A single 2-byte instruction word.
	/// </summary>
	public class Instruction16 : ICompiledCodeEntry
	{
		private ushort m_usInstruction;

		private IBreakpoint m_Breakpoint;
		
		public Instruction16(ushort usInstruction)
		{
			m_usInstruction = usInstruction;
		}

		public override uint CodeSize
		{
			get
			{
				return 2;
			}
		}

		public override bool IsInstruction()
		{
			return true;
		}

		public override bool DoRelocation(uint uiOffset)
		{
			return true;
		}

		public override bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb)
		{
			// The disassembler receives only whether a breakpoint is attached, not the breakpoint
			// itself.
			return C166Disassembler.DisassembleInstruction(m_usInstruction, uiAddress, uiOffset, m_Breakpoint != null, m_gdDelimiter, sb);
		}

		public override void  WriteCode(BinaryWriter bw)
		{
			// BinaryWriter stores the ushort little-endian, giving exactly the 2 bytes reported by
			// CodeSize.
			bw.Write(m_usInstruction);
		}

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public override IBreakpoint Breakpoint
		{
			set
			{
				m_Breakpoint = value;
			}
			get
			{
				return m_Breakpoint;
			}
		}
	}
	
	/// <summary>
	/// A 4-byte instruction whose opcode sits in the low byte; CALLS and CALLA forms can be patched
	/// from a relative displacement into an absolute target.
	/// </summary>
	public class Instruction32 : ICompiledCodeEntry
	{
		private uint m_uiInstruction;

		private int m_nSignatureIdReloc = -1;

		private IBreakpoint m_Breakpoint;
		
		public Instruction32(uint uiInstruction)
		{
			m_uiInstruction = uiInstruction;
		}

		public Instruction32(uint uiInstruction, bool bRelocate) : base(bRelocate)
		{
			m_uiInstruction = uiInstruction;
		}

		public int SignatureIdReloc
		{
			get
			{
				return m_nSignatureIdReloc;
			}
			set
			{
				m_nSignatureIdReloc = value;
			}
		}

		public override uint CodeSize
		{
			get
			{
				return 4;
			}
		}

		public override bool IsInstruction()
		{
			return true;
		}

		/// <summary>
		/// Acts only on entries constructed with bRelocate true. The high word holds a displacement
		/// relative to the end of this instruction, and the target is uiOffset + displacement + 4.
		/// For CALLS with uiOffset 0x1FFF0 and displacement 0x20, the target is 0x20014, giving
		/// segment 2 in byte 1 and offset 0x0014 in the high word. Any other opcode returns false.
		/// </summary>
		public override bool DoRelocation(uint uiOffset)
		{
			if(!m_bRelocate)
				return true;

			OC oc = (OC)(byte)(m_uiInstruction & 0x000000FF);
			if(oc == OC.CALLS)
			{
				uint uiSegDispl = m_uiInstruction>>16;
				uint uiAddress = (uiOffset+uiSegDispl+CodeSize);
				uint uiSeg = (uiAddress>>16);
				uint uiOffs = (uiAddress & 0x0000FFFF);

				// Rebuilding from the opcode discards whatever byte 1 held before the segment is
				// inserted.
				m_uiInstruction = (uint)oc;
				m_uiInstruction |= (uiSeg<<8);//Displacement is on the Low word
				m_uiInstruction|=uiOffs <<16;//Offset is on the High word
				
				return true;
			}
			else if(oc == OC.CALLA)
			{
				uint uiSegDispl = m_uiInstruction>>16;
				uint uiAddress = uiOffset+uiSegDispl+CodeSize;

				// Keeps opcode and byte 1, then puts the target in the high word; the shift drops
				// any segment bits above 16.
				m_uiInstruction&=0x0000FFFF;
				m_uiInstruction|=uiAddress <<16;//Address is on the High word
				return true;
			}
			else
				return false;
		}

		public override bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb)
		{
			return C166Disassembler.DisassembleInstruction(m_uiInstruction, uiAddress, uiOffset, m_Breakpoint != null, m_gdDelimiter, sb);
		}

		public override void  WriteCode(BinaryWriter bw)
		{
			bw.Write(m_uiInstruction);
		}

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public override IBreakpoint Breakpoint
		{
			set
			{
				m_Breakpoint = value;
			}
			get
			{
				return m_Breakpoint;
			}
		}

		public uint Instruction
		{
			get
			{
				return m_uiInstruction;
			}
			set
			{
				m_uiInstruction = value;
			}
		}
	}

	//This class is used to conform jump tables to C166 architecture
	public class IntersegmentJumpInstruction : ICompiledCodeEntry
	{
		/// <summary>
		/// One shared instance is reused for every filler word across all objects.
		/// </summary>
		private static Instruction16 sm_NOPInstruction = new Instruction16(0x00CC);
		
		private uint m_uiInstruction;//Instruction 32, used to store segment and displacement
		private uint m_uiNOPCount;//number of NOP instructions after the instruction 32.
		private int m_iInstructionIndex=-1;//index of the instruction 32 relative to this object (0 based)
	
		public IntersegmentJumpInstruction(int iInstructionIndex, uint uiInstruction, uint uiNOPCount)
		{
			m_iInstructionIndex = iInstructionIndex;
			m_uiInstruction = uiInstruction;
			m_uiNOPCount = uiNOPCount;
		}

		public override uint CodeSize
		{
			get
			{
				// With 3 filler words the size is 4 + 3*2 = 10 bytes.
				return 4+uiNOPCount*sm_NOPInstruction.CodeSize;
			}
		}

		public override bool IsInstruction()
		{
			return true;
		}

		public override bool DoRelocation(uint uiOffset)
		{
			return true;
		}

		public override bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb)
		{
			// No breakpoint flag is passed because this entry never keeps a breakpoint.
			bool bDataOK = C166Disassembler.DisassembleInstruction(m_uiInstruction, uiAddress, uiOffset, false, m_gdDelimiter, sb);

			uiAddress+=4;
			uiOffset+=4;
			
			for(int i=0;i<uiNOPCount;i++)
			{
				// Once any part fails the result stays false, but the remaining filler words are
				// still printed.
				bDataOK = sm_NOPInstruction.Disassemble(uiAddress, uiOffset, sb)?bDataOK:false;

				uiAddress+=sm_NOPInstruction.CodeSize;
				uiOffset+=sm_NOPInstruction.CodeSize;
			}
			return bDataOK;
		}

		public override void  WriteCode(BinaryWriter bw)
		{
			bw.Write(m_uiInstruction);
			for(int i=0;i<uiNOPCount;i++)
				sm_NOPInstruction.WriteCode(bw);
		}

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public override IBreakpoint Breakpoint
		{
			set
			{
			}
			get
			{
				return null;
			}
		}

		public uint uiNOPCount
		{
			get
			{
				return m_uiNOPCount;
			}
			set
			{
				m_uiNOPCount = value;
			}
		}

		public uint uiInstruction
		{
			get
			{
				return m_uiInstruction;
			}
			set
			{
				m_uiInstruction = value;
			}
		}

		public uint uiSegment
		{
			get
			{
				// Segment is read from byte 1 and offset from the high word, the same layout CALLS
				// relocation produces.
				return (uiInstruction & 0x0000FF00)>>8;
			}
		}

		public uint uiOffset
		{
			get
			{
				return uiInstruction>>16;
			}
		}

		public int InstructionIndex
		{
			get
			{
				return m_iInstructionIndex;
			}
		}
	}
	
	/// <summary>
	/// A jump whose encoding is chosen late. It starts as Intersegment, the largest form, so the
	/// first size estimate is the worst case.
	/// </summary>
	public class BranchInstruction : ICompiledCodeEntry, ILabelEntry
	{
		CC m_Condition;

		/// <summary>
		/// Filled only by ResolveLabel; until then WriteCode and Disassemble emit nothing even
		/// though CodeSize is nonzero.
		/// </summary>
		private MultipleInstruction m_miInstructions = new MultipleInstruction();

		private JumpType m_jumptype = JumpType.Intersegment;	
		
		private IBreakpoint m_Breakpoint;

		public BranchInstruction(CC condition)
		{
			m_Condition = condition;
		}

		/// <summary>
		/// Relative is one JMPR, and Absolute is one JMPA. Intersegment is one JMPS (4 bytes) when
		/// unconditional, or an inverted JMPR plus a JMPS (6 bytes) otherwise.
		/// </summary>
		public override uint CodeSize
		{
			get
			{
				switch (m_jumptype)
				{
					case JumpType.Relative:
						return 2;
					case JumpType.Absolute:
						return 4;
					case JumpType.Intersegment:
					default:
						if(m_Condition == CC.UC)
							return 4;
						else
							return 6;
				}
			}
		}

		public override bool IsInstruction()
		{
			return true;
		}

		public override bool DoRelocation(uint uiOffset)
		{
			return true;
		}

		public override bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb)
		{
			return m_miInstructions.Disassemble(uiAddress, uiOffset, sb);
		}

		public override void  WriteCode(BinaryWriter bw)
		{
			m_miInstructions.WriteCode(bw);
		}

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public override IBreakpoint Breakpoint
		{
			set
			{
				m_Breakpoint = value;
			}
			get
			{
				return m_Breakpoint;
			}
		}

		/// <summary>
		/// Returns true only when the encoding, and possibly CodeSize, changed.
		/// </summary>
		public bool SetType(int nDistance, uint uiOffsetSource, uint uiOffsetDest)
		{
			JumpType jtNew = GetJumpType(nDistance, uiOffsetSource, uiOffsetDest);
			if(m_jumptype!=jtNew)
			{
				m_jumptype = jtNew;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Emits nothing and returns false unless the offsets give the same jump type already set
		/// by SetType. Each successful call appends to the instruction list, which nothing here
		/// clears.
		/// </summary>
		public bool ResolveLabel(int nDistance, uint uiSourceOffset, uint uiDestOffset, string stLabel, CPU166 cpu)
		{
			JumpType jt = GetJumpType(nDistance,uiSourceOffset ,uiDestOffset);
			if(jt!=m_jumptype)
				return false;
			
			switch (m_jumptype)
			{
				case JumpType.Relative:
				{
					// nDistance is in bytes and JMPR takes words. The byte cast keeps two's
					// complement, so -6 bytes gives -3 words, which becomes 0xFD.
					Instruction16 ins16 = new Instruction16(cpu.JMPR(m_Condition, (byte)(nDistance/2)));
					if(m_Breakpoint!=null)
						ins16.Breakpoint = m_Breakpoint;
					m_miInstructions.AddInstruction(ins16);
					return true;
				}
				case JumpType.Absolute:
				{
					// Only the low 16 bits are needed because GetJumpType has already checked that
					// both offsets share a segment.
					uint uiOffset = uiDestOffset & 0x0000FFFF;
					Instruction32 ins32 = new Instruction32(cpu.JMPA(m_Condition, uiOffset));
					if(m_Breakpoint!=null)
						ins32.Breakpoint = m_Breakpoint;
					m_miInstructions.AddInstruction(ins32);
					return true;
				}
				case JumpType.Intersegment:
				{
					if(m_Condition == CC.UC)
					{
						uint uiSeg = uiDestOffset>>16;
						uint uiOffset = uiDestOffset & 0x0000FFFF;
						Instruction32 ins32 = new Instruction32(cpu.JMPS(uiSeg, uiOffset));
						if(m_Breakpoint!=null)
							ins32.Breakpoint = m_Breakpoint;
						m_miInstructions.AddInstruction(ins32);
					}
					else
					{
						//Invert condition and jump just 2 bytes (the length of another jump) if the condition medns to jump
						CC cc = InvertCondition(m_Condition, cpu);
						// The argument is in words, as in the relative case, so 2 skips over the
						// 4-byte JMPS that follows.
						Instruction16 ins16 = new Instruction16(cpu.JMPR(cc, (byte)2));
						if(m_Breakpoint!=null)
							ins16.Breakpoint = m_Breakpoint;
						m_miInstructions.AddInstruction(ins16);
					
						uint uiSeg = uiDestOffset>>16;
						uint uiOffset = uiDestOffset & 0x0000FFFF;
						// Only the first instruction of the pair carries the breakpoint.
						Instruction32 ins32 = new Instruction32(cpu.JMPS(uiSeg, uiOffset));
						m_miInstructions.AddInstruction(ins32);
					}
					return true;
				}
				default:
					return false;
			}
		}

		/// <summary>
		/// A segment is the part of an offset from bit 16 up. Offsets 0x10100 and 0x20000 are in
		/// different segments, so that jump is Intersegment. Within one segment, 300 bytes is 150
		/// words, which exceeds 127, so it becomes Absolute. -256 bytes is -128 words, so it stays
		/// Relative. Division truncates toward zero, so 255 bytes gives 127 words and stays
		/// Relative.
		/// </summary>
		private JumpType GetJumpType(int nDistance, uint uiOffsetSource, uint uiOffsetDest)
		{
			uint uiSegSourceOffset = uiOffsetSource>>16;
			uint uiSegDestOffset = uiOffsetDest>>16;
			
			//Different segments. Only should use intersegment jump
			if(uiSegSourceOffset!=uiSegDestOffset)
				return JumpType.Intersegment;

			//In same segment, could be relative or absolute
			int nWords = nDistance/2;//instructions are not necessary together, Assert words
			if(nWords<=0x7F && nWords>=-128)//the distance fits in the byte
				return JumpType.Relative;
			else
				return JumpType.Absolute;
		}

		/// <summary>
		/// Maps each comparison to its logical complement. Anything else, including UC, fails the
		/// assertion and yields EQ, so it is only called for conditional jumps.
		/// </summary>
		private CC InvertCondition(CC cc, CPU166 cpu)
		{
			switch(cc)
			{
				case CC.EQ:
					return CC.NE;
				case CC.NE:
					return CC.EQ;
				case CC.SLT:
					return CC.SGE;
				case CC.ULT:
					return CC.UGE;
				case CC.SLE:
					return CC.SGT;
				case CC.ULE:
					return CC.UGT;
				case CC.SGT:
					return CC.SLE;
				case CC.UGT:
					return CC.ULE;
				case CC.SGE:
					return CC.SLT;
				case CC.UGE:
					return CC.ULT;
				default:
					cpu.Assert(false, "Invalid condition");
					return CC.EQ;
			}
		}
	}

	/// <summary>
	/// An ordered list of entries treated as one entry. The size is the sum of the children's
	/// sizes, and children are printed and written in insertion order.
	/// </summary>
	public class MultipleInstruction : ICompiledCodeEntry
	{
		/// <summary>
		/// Kept on this object only; it is not passed down to the children.
		/// </summary>
		IBreakpoint m_Breakpoint;

		private ArrayList m_alInstructions = new ArrayList();

		public void AddInstruction(ICompiledCodeEntry cce)
		{
			m_alInstructions.Add(cce);
		}
		
		public override uint CodeSize
		{
			get
			{
				uint uiSize=0;
				foreach(ICompiledCodeEntry cce in m_alInstructions)
				{
					uiSize += cce.CodeSize;
				}
				return uiSize;
			}
		}

		public override bool IsInstruction()
		{
			return true;
		}

		public override bool DoRelocation(uint uiOffset)
		{
			return true;
		}

		public override bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb)
		{
			bool bDataOK = true;
			foreach(ICompiledCodeEntry cce in m_alInstructions)
			{
				// A failing child makes the whole result false, but later children are still
				// printed.
				if(!cce.Disassemble(uiAddress, uiOffset, sb))
					bDataOK = false;
				uiAddress+=cce.CodeSize;
				uiOffset+=cce.CodeSize;
			}
			return bDataOK;
		}

		public override void  WriteCode(BinaryWriter bw)
		{
			foreach(ICompiledCodeEntry cce in m_alInstructions)
			{
				cce.WriteCode(bw);
			}
		}

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public override IBreakpoint Breakpoint
		{
			set
			{
				m_Breakpoint = value;
			}
			get
			{
				return m_Breakpoint;
			}
		}
	}

	/// <summary>
	/// Holds one 4-byte JMPS per value in Start..End inclusive. AddLabel assigns a label to a
	/// value's slot, and ResolveLabel fills every slot carrying that label.
	/// </summary>
	public class JumpTable : ICompiledCodeEntry, ILabelEntry
	{
		private static MemoryStream ms_ms = new MemoryStream();
		
		private static BinaryWriter ms_bw = new BinaryWriter(ms_ms);

		private long m_lStart;

		private long m_lEnd;

		private Instruction32[] m_arIntersegmentJumps;

		private string[] m_arLabels;

		private TypeClass m_tc;

		public JumpTable(TypeClass tc, long lStart, long lEnd)
		{
			m_tc = tc;
			m_lStart = lStart;
			m_lEnd = lEnd;
			
			// Both arrays get one slot per value, so Start 3 and End 7 give 5 slots.
			m_arLabels = new string[m_lEnd - m_lStart + 1];
			m_arIntersegmentJumps = new Instruction32[m_lEnd - m_lStart + 1];
		}

		public override bool IsInstruction()
		{
			return false;
		}
		
		public override bool DoRelocation(uint uiOffset)
		{
			return true;
		}

		public override void  WriteCode(BinaryWriter bw)
		{
			// Every slot must be resolved first; an unfilled slot is null and the call throws.
			foreach(Instruction32 ins32 in m_arIntersegmentJumps)
			{
				ins32.WriteCode(bw);
			}
		}

		public override uint CodeSize
		{
			get
			{
				return (uint)Length*4;
			}
		}

		/// <summary>
		/// Always false, because the table's size depends only on its range.
		/// </summary>
		public bool SetType(int nDistance, uint uiSourceOffset, uint uiDestOffset)
		{
			return false;
		}

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public override IBreakpoint Breakpoint
		{
			set
			{
				//undefined behavior
			}
			get
			{
				return null;
			}
		}

		public bool ResolveLabel(int nDistance, uint uiSourceOffset, uint uiDestOffset, string stLabel, CPU166 cpu)
		{
			// A label may occupy several slots, and each matching slot receives the same absolute
			// jump.
			cpu.Assert(nDistance>0, "Invalid jump table");

			uint uiCodeSize = CodeSize;
			bool bFound = false;

			for(int i=0;i<m_arLabels.Length;i++)
			{
				if(m_arLabels[i] == stLabel)
				{
					//Fill entry with an absolute jump to label
					uint uiSeg = uiDestOffset>>16;
					uint uiOffset = uiDestOffset & 0x0000FFFF;
					m_arIntersegmentJumps[i] = new Instruction32(cpu.JMPS(uiSeg, uiOffset));
					bFound = true;
				}
			}

			return bFound;
		}

		/// <summary>
		/// A value maps to slot lValue - Start, so with Start 3, value 5 goes to slot 2. The range
		/// check is a Debug assertion only.
		/// </summary>
		public void AddLabel(string stLabel, long lValue)
		{
			System.Diagnostics.Debug.Assert(lValue>=m_lStart && lValue<=m_lEnd);
			int nLabelIndex = (int)(lValue-m_lStart);
			m_arLabels[nLabelIndex] = stLabel;
		}

		public long Start
		{
			get
			{
				return m_lStart;
			}
		}

		public long End
		{
			get
			{
				return m_lEnd;
			}
		}

		public TypeClass TypeClass
		{
			get
			{
				return m_tc;
			}
		}

		public long Length
		{
			get
			{
				return m_lEnd-m_lStart+1;
			}
		}

		/// <summary>
		/// With 5 entries the table is 20 bytes, which is 10 words.
		/// </summary>
		public uint JumpSize//size of the whole jump table in words: the distance of the CALLR over it
		{
			get
			{
				//Always a Jmps (4 bytes) per entry
				return CodeSize/2;
			}
		}
		
		public override bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb)
		{
			string stData = string.Format(";Begin jumptable: {0} - {1}", Start, End);
			sb.Append(stData+System.Environment.NewLine);

			// CodeSize/4 equals Length, so every slot is printed, and each slot must already be
			// resolved.
			for(int i=0;i<CodeSize/4;i++)
			{
				m_arIntersegmentJumps[i].Disassemble(uiAddress, uiOffset, sb);
				uiAddress+=4;
				uiOffset+=4;
			}

			sb.Append(";End jumptable"+System.Environment.NewLine);
			return true;
		}

		/// <summary>
		/// Registers each slot's label with the compiled code; slots never given a label pass null.
		/// </summary>
		public void UseLabels(CompiledCode cc)
		{
			for(int i=0;i<m_arLabels.Length;i++)
				cc.UseLabel(m_arLabels[i]);
		}

		public bool IsBranch()
		{
			return false;
		}
	}

	/// <summary>
	/// Raw string data placed in the code stream with a zero terminator and even length.
	/// </summary>
	public class StringConstantEntry : ICompiledCodeEntry
	{
		private byte[] m_byConstant;

		string m_st;

		/// <summary>
		/// Adds 1 terminator byte for Encoding.Default and 2 otherwise, then rounds up to even. The
		/// zeros come from the fresh array. With Default, "abc" gives 3+1=4 bytes and "ab" gives
		/// 2+1=3, rounded to 4. With a 2-byte encoding, "ab" gives 4+2=6.
		/// </summary>
		public StringConstantEntry(string st, Encoding encoding)
		{
			m_st = st;
			byte[] byArray = encoding.GetBytes(st);
			int len = byArray.Length;

			if(encoding==System.Text.Encoding.Default)
				len+=1;//terminating zero in Unicode 2 terminating bytes
			else
				len+=2;//terminating zero

			if(len%2!=0)
				len+=2-len%2;
			
			m_byConstant = new byte[len];
			byArray.CopyTo(m_byConstant,0);
		}

		/// <summary>
		/// Uses the given bytes as they are, with no terminator or padding added, so CodeSize is
		/// their exact length.
		/// </summary>
		public StringConstantEntry(string st, byte[] bytes, TypeClass tc)
		{
			m_st = st;
			m_byConstant = bytes;
		}

		public override uint CodeSize
		{
			get
			{
				return (uint)m_byConstant.Length;
			}
		}

		public override bool IsInstruction()
		{
			return false;
		}

		public override bool DoRelocation(uint uiOffset)
		{
			return true;
		}

		public override bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb)
		{
			// Prints the source text after the header rather than the encoded bytes.
			sb.Append(C166Disassembler.GetLineHeader(uiAddress, uiOffset));
			sb.Append(m_st+"\r\n");
			return true;
		}

		public override void  WriteCode(BinaryWriter bw)
		{
			bw.Write(m_byConstant);
		}

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public override IBreakpoint Breakpoint
		{
			set
			{
				//Undefined behavior
			}
			get
			{
				return null;
			}
		}

	}

	/// <summary>
	/// A zero-size marker that only prints a ';'-prefixed line, with no address header, in the
	/// disassembly.
	/// </summary>
	public class CommentEntry : ICompiledCodeEntry
	{
		string m_stComment;

		public CommentEntry(string stComment)
		{
			m_stComment = stComment;
		}

		public override uint CodeSize
		{
			get
			{
				return 0;
			}
		}

		public override bool IsInstruction()
		{
			return false;
		}

		public override bool DoRelocation(uint uiOffset)
		{
			return true;
		}

		public override bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb)
		{
			sb.AppendLine(";"+m_stComment);
			return true;
		}

		public override void  WriteCode(BinaryWriter bw)
		{
			//Nothing to write, have 0 size
		}

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public override IBreakpoint Breakpoint
		{
			set
			{
				//Undefined behavior
			}
			get
			{
				return null;
			}
		}

	}
	
	/// <summary>
	/// A zero-size marker that prints an "ERROR: " line in the disassembly and writes no bytes.
	/// </summary>
	public class ErrorEntry : ICompiledCodeEntry
	{
		string m_stError;

		public ErrorEntry(string stError)
		{
			m_stError = stError;
		}

		public override uint CodeSize
		{
			get
			{
				return 0;
			}
		}

		public override bool IsInstruction()
		{
			return false;
		}

		public override bool DoRelocation(uint uiOffset)
		{
			return true;
		}

		public override bool Disassemble(uint uiAddress, uint uiOffset, StringBuilder sb)
		{
			sb.AppendLine("ERROR: "+m_stError);
			return true;
		}

		public override void  WriteCode(BinaryWriter bw)
		{
			//Nothing to write, have 0 size
		}

		//Object tag to tag bytes in the code generator to the original source position being compiled.
		public override IBreakpoint Breakpoint
		{
			set
			{
				//Undefined behaviour
			}
			get
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Tracks a label's name, the entry at its definition, whether it is defined, and the entries
	/// that use it.
	/// </summary>
	public class Label
	{
		private string m_stLabelString;

		private ICompiledCodeEntry m_pcceDefPos;

		private bool m_bDefined;

		private ArrayList m_alUsages = new ArrayList();

		public Label(string stLabel, ICompiledCodeEntry pcceDefPos, bool bDefined)
		{
			m_stLabelString = stLabel;
			m_pcceDefPos = pcceDefPos;
			m_bDefined = bDefined;
		}

		public ICompiledCodeEntry DefPos
		{
			get
			{
				return m_pcceDefPos;
			}
			set
			{
				m_pcceDefPos = value;
			}
		}

		public bool Defined
		{
			get
			{
				return m_bDefined;
			}
			set
			{
				m_bDefined = value;
			}
		}

		public string LabelString
		{
			get
			{
				return m_stLabelString;
			}
		}

		public void AddUsage(ICompiledCodeEntry pcceUsage)
		{
			m_alUsages.Add(pcceUsage);
		}

		/// <summary>
		/// Returns a new array on each call, so changing it does not alter the label's usage list.
		/// </summary>
		public ICompiledCodeEntry[] Usages
		{
			get
			{
				ICompiledCodeEntry[] pccaUses = new ICompiledCodeEntry[m_alUsages.Count];
				m_alUsages.CopyTo(pccaUses);
				return pccaUses;
			}
		}
	}
}
