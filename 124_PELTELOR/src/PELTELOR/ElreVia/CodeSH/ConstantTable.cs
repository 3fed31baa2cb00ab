/*
 * Builds a constant pool that is inserted into the instruction stream and tracks whether the loads
 * emitted so far can still reach it. m_uiEndAddress is the latest code offset at which the table
 * can start. Add moves it earlier as 16-bit or back-to-back constants arrive, and refuses entries
 * once CheckCodeSpace or CheckDistance fails. The placed table is an optional far branch plus NOP
 * jumping over it, an optional 2-byte pad set by Align, then the entries in insertion order.
 * CodeSize, WriteCode, Disassemble, AddRelocations and GetOffset all follow this layout.
 */
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeSH
{
	public class ConstantTable : ISHCompiledCodeEntry
	{
		/// <summary>
		/// Room for the branch, NOP and pad that can precede the constants (4 + 2).
		/// </summary>
		private static readonly uint PROLOGSIZE	= 6;
		private uint m_uiEndAddress;
		/// <summary>
		/// Largest distance in bytes from a load to a 16-bit constant; DISTANCE32 is the same for
		/// 32-bit.
		/// </summary>
		private	static readonly	uint DISTANCE16				= 510;
		private	static readonly	uint DISTANCE32				= 1020;

		/// <summary>
		/// Shared zero halfword, used only to print the pad.
		/// </summary>
		private static ConstantTableEntry ms_cteAlign = new ConstantTableEntry(SHConstantType.SH_16Bit, 0, false, -1, true);

		/// <summary>
		/// Code offset of the last successful Add, used to spot back-to-back constant loads.
		/// </summary>
		private	uint m_uiLastCodeOffset;

		private ArrayList m_alConstantTableEntries = new ArrayList();

		private	bool m_bNeedsBranch = true;
		private	bool	m_bAlign		= true;	// alignment of constants still necessary, if first constant is 16 bit wide
		private	bool	m_bLongDistance = true;	// LCs still away from CT, if 32 bit constant is reached

		/// <summary>
		/// E.g. a table opened at code offset 0 can start no later than 1014.
		/// </summary>
		public ConstantTable(uint uiCurrentAddress)
		{
			m_uiEndAddress	= uiCurrentAddress + DISTANCE32 - PROLOGSIZE;
		}

		#region IRiscCompiledCodeEntry Members

		public bool IsInstruction()
		{
			return false;
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			// An empty table emits nothing, not even its branch.
			uint uiSize = CodeSize;
			if(uiSize == 0)
				return;
			if(m_bNeedsBranch)
			{
				SH sh		= BackEnd as SH;
				// The displacement skips the table: total size minus the 4-byte branch and NOP,
				// halved; e.g. size 16 gives 6.
				ushort us	= sh.MakeInstruction(10, (uiSize - 4)/2);	// always far branch
				if(BackEnd.MotorolaByteOrder)
				{
					bw.Write(BitHelper.Swap(us));
					bw.Write(BitHelper.Swap((ushort)9));
				}
				else
				{
					bw.Write(us);
					bw.Write((ushort)9);
				}
			}
			if(m_bAlign)
				bw.Write((ushort)0);
			foreach(ConstantTableEntry cte in m_alConstantTableEntries)
			{
				// 16-bit entries are always written, which keeps slot offsets fixed; unreferenced
				// 32-bit entries are skipped, matching their Size of 0.
				if(cte.ConstantType == SHConstantType.SH_16Bit)
				{
					if(BackEnd.MotorolaByteOrder)
						bw.Write(BitHelper.Swap((ushort)cte.Constant));
					else
						bw.Write((ushort)cte.Constant);
				}
				else if(cte.ReferenceCount > 0)	// 32 bit
				{
					if(BackEnd.MotorolaByteOrder)
						bw.Write(BitHelper.Swap(cte.Constant));
					else
						bw.Write(cte.Constant);
				}

			}
		}


		public uint CodeSize
		{
			get
			{
				uint uiSize = 0;
				foreach(ConstantTableEntry cte in m_alConstantTableEntries)
				{
					uiSize += cte.Size;
				}
				// A zero total means no table, so neither branch nor pad is counted.
				if(uiSize == 0)	// no CT
					return 0;
				if(NeedsBranch)
					uiSize += 4;
				if(m_bAlign)
					uiSize += 2;
				
				return uiSize;
			}
		}



		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		
		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			uint uiSize = CodeSize;
			if(CodeSize == 0)
				return true;
			if(m_bNeedsBranch)
			{
				// Builds the branch in a temporary entry, then reuses that entry to print the NOP.
				SH sh		= BackEnd as SH;
				ushort us	= sh.MakeInstruction(10, (uiSize - 4)/2);	// always far branch
				InstructionEntry ie = new InstructionEntry(us, false);
				ie.Disassemble(uiStartAddress, sb, BackEnd);
				sb.Append("\r\n");
				uiStartAddress += 2;

				ie.Instruction = 9;
				ie.Disassemble(uiStartAddress, sb, BackEnd);
				uiStartAddress += 2;
			}
			sb.Append("\r\n;Begin constant table:\r\n");
			if(m_bAlign)
			{
				ms_cteAlign.Disassemble(uiStartAddress, sb, BackEnd);
				uiStartAddress += 2;
			}
			foreach(ConstantTableEntry cte in m_alConstantTableEntries)
			{
				if(!cte.Disassemble(uiStartAddress, sb, BackEnd))
					return false;
				uiStartAddress += cte.Size;
			}
			sb.Append(";End constant table");
			return true;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
			// Skips the prologue so the offsets point at the constants.
			if(m_bNeedsBranch)
				nCurrentOffset += 4;
			if(m_bAlign)
				nCurrentOffset += 2;
			foreach(ConstantTableEntry cte in m_alConstantTableEntries)
			{
				// A signature id yields a call relocation and takes precedence over an area
				// relocation; both kinds need 4-byte alignment.
				if(cte.Relocate && cte.SpecialRelocSignatureId != -1)
				{
					Debug.Assert(nCurrentOffset % 4 == 0, "Unaligned relocation entry");
					Debug.Assert(rl is IRiscRelocationList2);
					(rl as IRiscRelocationList2).AddCallRelocation(nCurrentOffset, cte.SpecialRelocSignatureId);
				}
				else if(cte.Relocate && cte.Area >= 0)
				{
					Debug.Assert(nCurrentOffset %4 == 0, "Unaligned relocation entry");
					rl.AddRelocation(cte.Area, nCurrentOffset);
				}
				nCurrentOffset += cte.Size;
			}
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			// do nothing here, since the BranchInstruction remembers bp-successors
		}
		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{
				Debug.Assert(false, "No breakpoint position");
			}
		}
		
		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}
		#endregion

		#region ISHCompiledCodeEntry Members

		public InstructionType InstrType
		{
			get
			{
				return InstructionType.SH_CONSTANTTABLE;
			}
		}

		public bool NeedsBranch
		{
			get
			{
				return m_bNeedsBranch;
			}
			set
			{
				m_bNeedsBranch = value;
			}
		}

		/// <summary>
		/// Counts branch and pad; entries are matched by reference, not by IsEqual.
		/// </summary>
		public uint GetOffset(ConstantTableEntry cteParam)
		{
			uint uiOffset = 0;
			if(m_bNeedsBranch)
				uiOffset = 4;
			if(m_bAlign)
				uiOffset += 2;
			foreach(ConstantTableEntry cte in m_alConstantTableEntries)
			{
				if(cte == cteParam)
					return uiOffset;
				uiOffset += cte.Size;
			}
			Debug.Assert(false,"Constant table entry not found");
			return 0;
		}

		public bool Add(ref ConstantTableEntry cteNew, uint uiCurrentCodeOffset, uint uiCodeSpace)
		{
			// First checks that uiCodeSpace more code bytes still fit before the latest start.
			if(!CheckCodeSpace(uiCurrentCodeOffset, uiCodeSpace))
				return false;
			uint uiConstantOffset =0;
			for(int i = 0; i < m_alConstantTableEntries.Count; i++)
			{
				ConstantTableEntry cte = m_alConstantTableEntries[i] as ConstantTableEntry;
				// An equal constant is shared when neither entry is single-use; through ref,
				// cteNew then becomes the shared entry for the caller.
				if(cte.IsEqual(cteNew) && !cteNew.SingleEntry && !cte.SingleEntry) 
				{
					if(!CheckDistance(cte.ConstantType, uiCurrentCodeOffset, uiConstantOffset))
						return false;
					cte.ReferenceCount++;
					cteNew = cte;
					return true;
				}
				else if(cte.ReferenceCount == 0 						&& 
					cte.ConstantType == SHConstantType.SH_16Bit 		&&
					cteNew.ConstantType == SHConstantType.SH_16Bit		)	// Old entry unused; recycling ...
				{
					// An unused 16-bit slot is overwritten in place, so the offsets of later
					// entries don't move.
					if(!CheckDistance(cte.ConstantType, uiCurrentCodeOffset, uiConstantOffset))
						return false;
					cte.ReferenceCount++;
					m_alConstantTableEntries[i] = cteNew;
					return true;
				}
				uiConstantOffset += cte.Size;
			}// end of CTEs
			bool bNeedsAlignment = false;
			// A 32-bit constant needs a 4-byte aligned offset; e.g. offset 6 becomes 8, and a
			// 2-byte filler is added below.
			if(cteNew.ConstantType == SHConstantType.SH_32Bit && uiConstantOffset % 4 != 0) // fill one word
			{
				uiConstantOffset += 2;
				bNeedsAlignment	  = true;
			}

			// The first 16-bit constant shortens the reach, so the latest start moves 510 bytes
			// earlier; e.g. 1014 becomes 504.
			if(m_bLongDistance && cteNew.ConstantType == SHConstantType.SH_16Bit)
			{
				m_uiEndAddress -= DISTANCE16;
				m_bLongDistance = false;
				if(!CheckCodeSpace(uiCurrentCodeOffset, uiCodeSpace))
					return false;
			}

			if(!CheckDistance(cteNew.ConstantType, uiCurrentCodeOffset, uiConstantOffset))
			{
				// If the previous instruction was itself a constant load, the start is pulled 8
				// bytes earlier and the entry is kept when the code still fits; otherwise the
				// entry is refused.
				if(m_uiLastCodeOffset + 2 == uiCurrentCodeOffset)   // last instruction was a constant load
				{
					m_uiEndAddress -= 8;
					if(!CheckCodeSpace(uiCurrentCodeOffset, uiCodeSpace))
						return false;
				}
				else
					return false;
			}

			if(bNeedsAlignment)	// add dummy entry
			{
				// The filler has count 0 but, being 16-bit, still takes 2 bytes.
				ConstantTableEntry cteDummy = new ConstantTableEntry(SHConstantType.SH_16Bit, 0, false, -1, false);
				cteDummy.ReferenceCount = 0;
				m_alConstantTableEntries.Add(cteDummy);
			}

			m_alConstantTableEntries.Add(cteNew);
			m_uiLastCodeOffset = uiCurrentCodeOffset;
			return true;
		}

		public bool CheckCodeSpace(uint uiCurrentCodeOffset, uint uiCodeSpace)
		{
			// The code must end before the latest start; e.g. end 504 with offset 500 and space 4
			// fails.
			if(uiCurrentCodeOffset + uiCodeSpace >= m_uiEndAddress)
				return false;
			return true;
		}

		/*
		 * returns TRUE, if CT is still near enough
		 */
		private bool CheckDistance(SHConstantType ct, uint uiCurrentCodeOffset, uint uiConstantOffset)
		{
			// Distance from the load to the constant if the table starts as late as allowed, plus
			// the prologue; e.g. end 1014, offset 0 and constant offset 0 give 1020, just within
			// 32-bit reach.
			uint uiLC = m_uiEndAddress + uiConstantOffset - uiCurrentCodeOffset;
			uiLC += PROLOGSIZE;
			if(ct == SHConstantType.SH_16Bit)
			{
				if(uiLC <= DISTANCE16)
					return true;
			}
			else
			{
				if(uiLC <= DISTANCE32)
					return true;
			}
			return false;
		}

		public void SetConstantTableEntry	(ConstantTableEntry cte)
		{
			Debug.Assert(false);
		}

		public void Align(uint uiOffset)
		{
			// Pads only when the table would start on an offset not divisible by 4; e.g. 0x102
			// needs a pad, 0x104 does not.
			m_bAlign = false;
			if(uiOffset % 4 != 0)
				m_bAlign = true;
		}
		public bool IsBranch()
		{
			if(m_bNeedsBranch)
				return true;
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
