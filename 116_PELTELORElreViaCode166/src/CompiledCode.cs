/*
 * Builds the machine code of one POU from a list of compiled entries, resolves its jump labels,
 * splits it across 64K segments and holds the resulting bytes. AppendEntry adds entries, and
 * DefineLabel and UseLabel tie labels to the entry added last. Generate then picks a jump form for
 * each branch, inserts segment jumps when the code reaches 64K, and fixes breakpoint offsets.
 * Setting Location afterwards runs FinishGeneration, which resolves labels, relocates entries,
 * adapts the segment jumps and writes the bytes. FinishRelocations can patch call targets later
 * and rewrite the bytes; the location and bytes are what gets stored.
 */
using System;
using System.Collections;
using System.IO;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
namespace PELTELOR.ElreVia.Code166
{
	[TypeGuid("{EDE95C9D-95A9-47df-8BA9-D8B5DA4856A2}")]
	[StorageVersion("3.3.0.0")]
	
	public class CompiledCode : GenericObject2, ICompiledCode5
	{
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("DataLocation")]
		IDataLocation m_dataloc = null;
		/// <summary>
		/// Absolute start address of the POU; 0xFFFFFFFF means no location has been set yet.
		/// </summary>
		uint m_uiPOUStartOffset = 0xFFFFFFFF;
		ArrayList m_alCompiledEntries = new ArrayList(10);
		/// <summary>
		/// Maps each label name to its single Label object, which holds the defining entry and
		/// every using entry.
		/// </summary>
		Hashtable m_htLabels = new Hashtable();
		/// <summary>
		/// Holds the segment jumps planned by InsertIntersegmentJumps; null means none were
		/// inserted, which AdaptIntersegmentJumps checks.
		/// </summary>
		ArrayList m_alIntersegmentJumps = null;
		/// <summary>
		/// Stored form of the code stream; it reads as an empty array when no code has been
		/// written.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("CodeBytes")]
		private byte[] CodeBytes
		{
			get
			{
				if (m_msCodeStream == null) return new byte[0];
				return m_msCodeStream.ToArray();
			}
			set
			{
				m_msCodeStream = new MemoryStream(value);
			}
		}
		
		MemoryStream m_msCodeStream = null;
		CPU166 m_cpu = null; 
		/// <summary>
		/// Pending breakpoint, attached by AppendEntry to the next instruction entry and then
		/// cleared.
		/// </summary>
		IBreakpoint m_BreakpointToAdd = null;
		/// <summary>
		/// Set by StartGroupInstruction; AppendEntry marks the next instruction as a group start
		/// and clears it.
		/// </summary>
		bool m_bStartGroup = false;
		
		ICodeAdapter2 m_adapter;
		
		public CompiledCode(CPU166 cpu, ICodeAdapter2 adapter)
		{
			m_cpu = cpu;
			m_adapter = adapter;
		}

		/// <summary>
		/// Created by the archive reader through the TypeGuid; it fills the stored location and bytes.
		/// </summary>
		private CompiledCode()
		{
		}

		/// <summary>
		/// Both the absolute address and the POU-relative offset move forward by each entry's size,
		/// e.g. start 0x20000 with entries of 4 and 2 bytes disassembles the second at 0x20004 and
		/// 4. A failing entry does not stop the walk; the result is false if any entry failed.
		/// </summary>
		public bool GenerateDisassembly(TextWriter tw)
		{
			if (m_uiPOUStartOffset == 0xFFFFFFFF)
			{
				m_cpu.Assert(false, "POU not located yet");
			}
			uint uiStart = m_uiPOUStartOffset;
			uint uiRelative = 0;
			bool bSuccess = true;
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int iEntry = 0; iEntry < m_alCompiledEntries.Count; iEntry++)
			{
				ICompiledCodeEntry entry = m_alCompiledEntries[iEntry] as ICompiledCodeEntry;
				if (!entry.Disassemble(uiStart, uiRelative, sb))
				{
					bSuccess = false;
				}
				tw.Write(sb.ToString());
				// Clears the buffer so each entry's text is written only once.
				sb.Length = 0;
				uiStart += entry.CodeSize;
				uiRelative += entry.CodeSize;
			}
			return bSuccess;
		}
		#region ICompiledCode Members

		public IRelocationList RelocationList
		{
			get
			{
				return null;
			}
		}

		public void GetCode(BinaryWriter binwriter)
		{
			if (m_msCodeStream == null) return;
			binwriter.Write(m_msCodeStream.ToArray());
		}

		public IDataLocation Location
		{
			get
			{
				return m_dataloc;
			}
			set
			{
			    // Location can be set only once, and setting it finishes generation, so Generate
			    // must already have run.
			    m_cpu.Assert(m_dataloc == null, "Datalocation already set");
				m_dataloc = value;
				// E.g. an area starting at 0x20000 with offset 0x100 gives a POU start of 0x20100.
				m_uiPOUStartOffset = (uint)(m_cpu.GetAreaStartAddress(Location.Area) + Location.Offset);
				FinishGeneration();
			}
		}

		/// <summary>
		/// For each 32-bit instruction that carries a signature relocation id, the callee's
		/// absolute address is the code area start plus the callee's location offset. It is split
		/// into segment and 16-bit offset; e.g. 0x12345 gives segment 0x1 ORed in at bit 8 and
		/// 0x2345 ORed in at bit 16. OR merges into the existing word, so bits already set in those
		/// fields are kept.
		/// </summary>
		public void FinishRelocations(ICompileContext comcon)
		{
			bool bChanged = false;
			foreach (ICompiledCodeEntry entry in m_alCompiledEntries)
			{
				if (entry is Instruction32)
				{
					Instruction32 instr = entry as Instruction32;
					if (instr.SignatureIdReloc != -1)
					{
						ICompiledPOU callee = comcon.GetCompiledPOUById(instr.SignatureIdReloc);
						m_cpu.Assert(callee != null, "Invalid call relocation");
						uint uiAddr = (uint)m_cpu.GetAreaStartAddress(0); // code area
						uiAddr += (uint)callee.CompiledCode.Location.Offset;

						uint uiSeg = uiAddr >> 16;
						uint uiOffs = uiAddr & 0x0000FFFF;
						uint uiInstr = instr.Instruction;
						uiInstr |= (uiSeg << 8);	//move to call
						uiInstr |= (uiOffs << 16);
						instr.Instruction = uiInstr;
						bChanged = true;
					}
				}
			}
			// The byte stream is rebuilt only when at least one call was patched.
			if (bChanged)
			{
				WriteCode();
			}
		}

		#endregion
		/// <summary>
		/// Sums the current entry sizes, so inserted segment jumps and re-chosen jump forms are
		/// counted.
		/// </summary>
		public Int32 CodeSize
		{
			get 
			{
				UInt32 uiSize = 0;
				foreach (ICompiledCodeEntry entry in m_alCompiledEntries)
				{
					uiSize += entry.CodeSize;
				}
				return (int)uiSize;
			}
		}

		public Stream GetCode()
		{
			return m_msCodeStream;
		}

		/// <summary>
		/// A label binds to the entry appended last, which is why an empty list is asserted. A name
		/// first seen in UseLabel already exists without a position and is marked defined here.
		/// Defining the same name again moves it to the latest entry.
		/// </summary>
		public String DefineLabel(String stLabel)
		{
			m_cpu.Assert(m_alCompiledEntries.Count > 0, "Resolve labels");
			
			Label label = FindLabel(stLabel);
			if (label == null)
			{
				ICompiledCodeEntry lastEntry = m_alCompiledEntries[m_alCompiledEntries.Count-1] as ICompiledCodeEntry;
				label = new Label(stLabel, lastEntry, true);
				m_htLabels.Add(stLabel, label);
				return stLabel;
			}
			label.Defined = true;
			label.DefPos = m_alCompiledEntries[m_alCompiledEntries.Count-1] as ICompiledCodeEntry;
			return stLabel;
		}

		/// <summary>
		/// Records the entry appended last as a user of the label; resolution later requires that
		/// entry to be an ILabelEntry in the list.
		/// </summary>
		public String UseLabel(String stLabel)
		{
			m_cpu.Assert(m_alCompiledEntries.Count > 0, "Resolve labels");
			
			Label label = FindLabel(stLabel);
			if (label == null)
			{
				label = new Label(stLabel, null, false);
				label.AddUsage(m_alCompiledEntries[m_alCompiledEntries.Count-1] as ICompiledCodeEntry);
				m_htLabels.Add(stLabel, label);
				return stLabel;
			}
			label.AddUsage(m_alCompiledEntries[m_alCompiledEntries.Count-1] as ICompiledCodeEntry);
			return stLabel;
		}

		Label FindLabel(String stLabel)
		{
			return m_htLabels[stLabel] as Label;
		}

		public void StartGroupInstruction()
		{
			m_bStartGroup = true;
		}
		/// <summary>
		/// Marks the most recent instruction entry as a group end, skipping trailing
		/// non-instruction entries; nothing is marked if there is no instruction.
		/// </summary>
		public void EndGroupInstruction()
		{
			for (int i = m_alCompiledEntries.Count-1; i >= 0 ; i--)
			{
				ICompiledCodeEntry entry = m_alCompiledEntries[i] as ICompiledCodeEntry;
				if (entry.IsInstruction())
				{
					entry.bEndGroup = true;
					break;
				}
			}
		}


		#region ICompiledCode2 Members

		/// <summary>
		/// Returns the entry's index in the list.
		/// </summary>
		public int AppendEntry(ICompiledCodeEntry cce)
		{
			if (m_BreakpointToAdd != null && cce.IsInstruction())
			{
				cce.Breakpoint = m_BreakpointToAdd;
				m_BreakpointToAdd = null;
			}
			if (m_bStartGroup && cce.IsInstruction())
			{
				cce.bStartGroup = true;
				m_bStartGroup = false;
			}
			return m_alCompiledEntries.Add(cce);
			
		}

		/// <summary>
		/// Call expressions get a call breakpoint and other expressions one from the adapter. A
		/// second call before the next instruction replaces the pending breakpoint.
		/// </summary>
		public void DefineBreakpoint(IExprement expr)
		{
			if (expr is ICallExpression2)
			{
				m_BreakpointToAdd = (expr as ICallExpression2).SetCallBreakpoint(0, 0x00);
			}
			else
			{
				m_BreakpointToAdd = m_adapter.SetBreakpoint(expr, 0, 0x00);
			}
		}

		#endregion
		#region ICodeAssembler Members

		/// <summary>
		/// Lets each label user pick its jump form from its current distance. A changed form can
		/// change sizes and so other distances, so whole passes repeat until one changes nothing.
		/// Returns whether anything changed; an undefined or missing label also returns false.
		/// </summary>
		bool  OptimizeJumpInstructions()
		{
			bool bChanged = false;
			bool bThisRound;
			
			do
			{
				bThisRound = false;
				
				ICollection labels = m_htLabels.Values;
				foreach (Label label in labels)
				{
					ICompiledCodeEntry[] usages = label.Usages;

					ICompiledCodeEntry definedAt = label.DefPos;
					if (definedAt == null)
					{
						m_cpu.Assert(false, "Label not defined");
						return false;
					}
					int iDef = m_alCompiledEntries.IndexOf(definedAt);
					if (iDef < 0)
					{
						m_cpu.Assert(false, "Label not defined");
						return false;
					}


					for (int i = 0; i<usages.Length; i++)
					{
						int iUsage = m_alCompiledEntries.IndexOf(usages[i]);
						if (iUsage < 0)
						{
							m_cpu.Assert(false, "Invalid branch instruction");
							return false;
						}
						ILabelEntry le = m_alCompiledEntries[iUsage] as ILabelEntry;
						if (le == null)
						{
							m_cpu.Assert(false, "Invalid branch instruction");
							return false;
						}

						uint uiDist = 0;
						uint uiDef = 0;
						// Gets the signed byte distance plus the source and destination offsets
						// relative to the POU start.
						int nDistance = (int)GetDistance(iDef, iUsage, out uiDist, out uiDef);
						
						if (le.SetType(nDistance, uiDist, uiDef))
						{
							bChanged = true;
							bThisRound = true;
						}
					}
				}

			} while (bThisRound);
			return bChanged;
		}
		
		/// <summary>
		/// A single pass like the optimizer, but offsets become absolute by adding the POU start
		/// before each user resolves itself. The first failure asserts and stops.
		/// </summary>
		void ResolveReferences()
		{
			if (Location == null)
			{
				m_cpu.Assert(false, "POU not located yet");
				return;
			}
			ICollection labels = m_htLabels.Values;
			foreach (Label label in labels)
			{
				if (!label.Defined)
				{
					String stError = String.Format("Label '{0}' not defined", label.LabelString);
					m_cpu.Assert(false, stError);
					return;
				}
				ICompiledCodeEntry[] usages = label.Usages;
				
				ICompiledCodeEntry definedAt = label.DefPos;
				if (definedAt == null)
				{
					m_cpu.Assert(false, "Undefined label position");
					return;
				}
				int iDef = m_alCompiledEntries.IndexOf(definedAt);
				if (iDef < 0)
				{
					m_cpu.Assert(false, "Undefined label position");
					return;
				}


				for (int i = 0; i<usages.Length; i++)
				{
					ILabelEntry le = usages[i] as ILabelEntry;
					if (le == null)
					{
						m_cpu.Assert(false, "Invalid label usage");
						return;
					}

					int iUsage = m_alCompiledEntries.IndexOf(le);
					if (iUsage < 0)
					{
						m_cpu.Assert(false, "Invalid label usage");
						return;
					}

					uint uiDist = 0;
					uint uiDef = 0;
					int nDistance = GetDistance(iDef, iUsage, out uiDist, out uiDef);

					// E.g. POU start 0x20000 and a source offset of 0x10 give 0x20010.
					uiDist += m_uiPOUStartOffset;
					uiDef += m_uiPOUStartOffset;

					bool bSuccess = le.ResolveLabel(nDistance, uiDist, uiDef, label.LabelString, m_cpu);
					if (!bSuccess)
					{
						String stError = String.Format("Unable to resolve label '{0}'", label.LabelString);
						m_cpu.Assert(false, stError);
						return;
					}

				}
			}
		}

		
		/// <summary>
		/// Each entry relocates to its own absolute address, e.g. start 0x20000 with sizes 4 and 2
		/// gives 0x20000 and 0x20004.
		/// </summary>
		void DoRelocation()
		{
			m_cpu.Assert(m_uiPOUStartOffset != 0xFFFFFFFF, "POU not located");
			uint uiOffset = m_uiPOUStartOffset;
			foreach (ICompiledCodeEntry entry in m_alCompiledEntries)
			{
				bool bSuccess = entry.DoRelocation(uiOffset);
				if (!bSuccess)
				{
					m_cpu.Assert(false, "Invalid relocation");
					return;
				}
				uiOffset += entry.CodeSize;
			}
		}
		
		private bool AdaptIntersegmentJumps()
		{
			if (m_alIntersegmentJumps != null)
			{
				foreach (IntersegmentJumpInstruction isji in m_alIntersegmentJumps)
				{
					// Segment numbers were counted from the POU start; adding its segment makes
					// them absolute, e.g. relative segment 1 of a POU at 0x30000 becomes segment
					// 4.
					isji.uiInstruction = m_cpu.JMPS(isji.uiSegment + (m_uiPOUStartOffset>>16), isji.uiOffset);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Replaces the stream and lets every entry serialize itself in list order.
		/// </summary>
		public void WriteCode()
		{
			uint uiSize = 0;
			m_msCodeStream = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(m_msCodeStream);
			foreach (ICompiledCodeEntry entry in m_alCompiledEntries)
			{
				entry.WriteCode(bw);
				uiSize += entry.CodeSize;
			}
			bw.Flush();
			m_msCodeStream.Flush();
		}

		/// <summary>
		/// Above 64K, jumps are inserted and the optimizer rerun. If nothing changes, the jumps are
		/// kept. Otherwise they are removed and planned again, because the new sizes may move the
		/// boundaries. After 11 attempts this asserts.
		/// </summary>
		public void Generate(ICompiledPOU cpou)
		{
			m_msCodeStream = null;	//Code must/will be regenerated
				
			OptimizeJumpInstructions();
			if (CodeSize >= 65536)
			{
				int iRetry = 0;
				do
				{
					InsertIntersegmentJumps();
					if (!OptimizeJumpInstructions()) break;
					RemoveIntersegmentJumps();		//when no changes optimizing again will produce duplicated jumps
					iRetry++;
				}
				while (iRetry <= 10);
				if (iRetry > 10)
				{
					m_cpu.Assert(false, "Error on 64K boundary");
				}
			}

			#region Set offsets into code for Breakpoints
			// Breakpoint offsets are relative to the POU start. The successor is the end of the
			// entry, or of its whole group when it starts one; e.g. an entry at 12 of size 4 gives
			// 16.
			int iOffset = 0;
			for (int i = 0; i < m_alCompiledEntries.Count; i++)
			{
				ICompiledCodeEntry entry = m_alCompiledEntries[i] as ICompiledCodeEntry;
				IBreakpoint bp = entry.Breakpoint;
				int nLength = (int)entry.CodeSize;
				if (bp != null)
				{
					bp.Offset = iOffset;
					if (entry.bStartGroup)
					{
						uint uiGroupSize = CalulateGroupSize(i);
						bp.AddAssemblySuccessor(iOffset + (int)uiGroupSize);
					}
					else
					{
						bp.AddAssemblySuccessor(iOffset + nLength);
					}
				}
				iOffset += nLength;
			}
			#endregion
		}
		
		/// <summary>
		/// Labels are resolved before relocation, and jumps are adapted before writing, because
		/// WriteCode serializes the entries' current state.
		/// </summary>
		void FinishGeneration()
		{
			ResolveReferences();
			DoRelocation();
			AdaptIntersegmentJumps();
			WriteCode();
		}


		void RemoveIntersegmentJumps()
		{
			foreach (IntersegmentJumpInstruction isji in m_alIntersegmentJumps)
			{
				m_alCompiledEntries.Remove(isji);
			}
			m_alIntersegmentJumps.Clear();
			// Nulling the list makes AdaptIntersegmentJumps see that no jumps exist.
			m_alIntersegmentJumps = null;
		}

		
		/// <summary>
		/// Sizes are summed in list order, treating a started group as one unit so it is never
		/// split. If the unit would pass 0x10000-4 in the current segment, a jump to the next
		/// segment is planned; e.g. used 0xFFF0 plus a group of 0x20 exceeds 0xFFFC. Zero-size
		/// entries are skipped.
		/// </summary>
		void InsertIntersegmentJumps()
		{
			// max area is 64K - small maximum 
			uint uiSize = 0;
			uint uiSegment = 1;

			m_alIntersegmentJumps = new ArrayList();

			for (int i = 0; i<m_alCompiledEntries.Count; i++)
			{
				ICompiledCodeEntry entry = m_alCompiledEntries[i] as ICompiledCodeEntry;
				uint uiEntrySize = entry.CodeSize;
				if (uiEntrySize != 0)
				{
					uint uiGroupSize = uiEntrySize;
					if (entry.bStartGroup)
					{
						uiGroupSize = CalulateGroupSize(i);
					}
					// start a new segment when maximum size of the current segment is exceeded
					uint uiCurrentSegSize = uiSize & 0x0000FFFF;
					if (uiCurrentSegSize + uiGroupSize > (0x10000-4))
					{
						// Adds the jumps already planned because each inserted jump shifts later
						// entries by one place.
						int uiIndex = i + m_alIntersegmentJumps.Count;
						ICompiledCodeEntry jump = new IntersegmentJumpInstruction(uiIndex, m_cpu.JMPS(uiSegment, 0), (0x10000-4-uiCurrentSegSize)/2);
						m_alIntersegmentJumps.Add(jump);
						uiSize += jump.CodeSize;
						uiSegment++;
					}
					uiSize += uiEntrySize;
				}
			}

			// The jumps are inserted in ascending order, matching the shifted indices computed
			// above.
			foreach (IntersegmentJumpInstruction jump in m_alIntersegmentJumps) 
			{
				m_alCompiledEntries.Insert(jump.InstructionIndex, jump);
			}
		}

		/// <summary>
		/// Pushes on each group start and pops on each group end, summing sizes until the stack is
		/// empty, so nested groups are included; e.g. start 2, start 4, end 4, end 2 gives 12.
		/// </summary>
		uint CalulateGroupSize(int iStartIndex)
		{
			Stack stack = new Stack();
			uint uiSize = 0;
			for (int i = iStartIndex; i<m_alCompiledEntries.Count; i++)
			{
				ICompiledCodeEntry entry = m_alCompiledEntries[i] as ICompiledCodeEntry;
				if (i == iStartIndex)
				{
					if (!entry.bStartGroup)
					{
						m_cpu.Assert(false, "Invalid group");
						return entry.CodeSize;
					}
				}
				
				if (entry.bStartGroup) stack.Push(true);
				if (entry.bEndGroup) stack.Pop();
				
				uiSize += entry.CodeSize;
				if (stack.Count == 0) return uiSize;
			}
			m_cpu.Assert(false, "Invalid groups");
			return 4; // min size of a jump instruction
		}

		/// <summary>
		/// The source offset is where the user starts and the destination offset is just after the
		/// defining entry. The distance sums the entries after the lower index up to the higher one
		/// and is negative backward. E.g. sizes 2,4,2,4 with definition 0 and user 2 give -6,
		/// source 6 and destination 2.
		/// </summary>
		Int32 GetDistance(int iDefinition, int iUsage, out uint uiSourceOffset, out uint uiDestOffset)
		{
			bool bJumpingUp = false;
			int iStart = iUsage;
			int iEnd = iDefinition;
			if (iUsage > iDefinition)
			{
				bJumpingUp = true;
				iStart = iDefinition;
				iEnd = iUsage;
			}
			
			uiSourceOffset = 0;
			uiDestOffset = 0;
			
			Int32 nDistance = 0;
			UInt32 uiAddr = 0;
			for (int i = 0; i <= iEnd; i++)
			{
				if (i == iUsage)
				{
					uiSourceOffset = uiAddr;
				}
				ICompiledCodeEntry entry = m_alCompiledEntries[i] as ICompiledCodeEntry;
				uiAddr += entry.CodeSize;
				if (i == iDefinition)
				{
					uiDestOffset = uiAddr;
				}
				if (i >= iStart + 1 && i <= iEnd) nDistance += (int)entry.CodeSize;
			}
			if (bJumpingUp) 
			{
				nDistance *= -1;
			}
			return nDistance;
		}

		/// <summary>
		/// Byte offset where the entry at the given index starts, found by summing all sizes before
		/// it.
		/// </summary>
		int GetOffset(int iInstructionIndex)
		{
			int nOffset = 0;
			for (int i = 0; i < iInstructionIndex; i++)
			{
				ICompiledCodeEntry entry = m_alCompiledEntries[i] as ICompiledCodeEntry;
				nOffset += (int)entry.CodeSize;
			}
			return nOffset;
		}
		#endregion
		#region ICompiledCode3 Members

		public bool GetFlag(CompiledCodeFlags flag)
		{
			// True only when every bit of the given flag is set.
			return 	((UInt16)(m_flags & flag) == (UInt16)flag);
		}


		public void SetFlag(CompiledCodeFlags flag, bool bSet)
		{
			if (bSet)
			{
				m_flags |= flag;
			}
			else
			{
				m_flags &= ~flag;
			}
		}


		public void ClearListEntries()
		{
			// not used
			// Code166 holds the code of a pou in a contigous mem area
		}
		#endregion
		#region ICompiledCode

		[StorageVersion("3.4.1.0")]
		[DefaultSerialization("flags")]
		private CompiledCodeFlags m_flags = 0;
		#endregion

	}
}
