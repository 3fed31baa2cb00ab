using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.Codex86_64
{
	/// <summary>
	/// Container of Compiled Entries.
	/// </summary>
	[StorageVersion("3.4.2.0")]
	[TypeGuid("{D2C67B29-825F-4b1e-941B-F3D597587CA2}")]
	public class CompiledCode : GenericObject2, ICompiledCode4, ICompiledCode3
	{
		[StorageVersion("3.4.2.0")]
		[DefaultSerialization("RelocationList")]
		RelocationList m_rlRelocationList;

		/// <summary>
		/// A flag of flags that contain information about the compiled code
		/// </summary>
		[DefaultSerialization("flags")]
		[StorageVersion("3.4.2.0")]
		CompiledCodeFlags m_flags;
		/// <summary>
		/// A compiled location
		/// </summary>
		[DefaultSerialization("DataLocation")]
		[StorageVersion("3.4.2.0")]
		IDataLocation m_datalocation;

		MemoryStream m_msCodeStream;
		uint m_uiCurrentOffset;

		/// <summary>
		/// A collection of ICompiledCodeEntries
		/// </summary>
		List<ICompiledCodeEntry> m_alCompiledEntries = new List<ICompiledCodeEntry>();
		Dictionary<string, Label> m_htLabels = new Dictionary<string, Label>();
		/// <summary>
		/// A cpu object.
		/// </summary>
		CPUx86_64 m_cpu;

		public CompiledCode()
		{
		}

		public CompiledCode(CPUx86_64 cpu)
		{
			m_cpu = cpu;
		}

		public bool GenerateDisassembly(TextWriter tw)
		{
			uint uiStartAddress = 0;
			bool bRet = true;

			StringBuilder sb = new StringBuilder();
			// Addresses start at 0 and advance by each entry's size, so they match the final
			// stream only after Generate has resolved the jumps. A failing entry is still printed
			// and only makes the result false.
			foreach (ICompiledCodeEntry ce in m_alCompiledEntries)
			{
				if (ce.Disassemble(uiStartAddress, sb) == true)
				{
				}
				else
				{
					bRet = false;
				}
				tw.WriteLine(sb);
				sb.Length = 0;

				uiStartAddress += ce.CodeSize;
			}
			return bRet;
		}

		#region ICompiledCode Members

		/// <summary>
		/// A list of locations that have to be relocated.
		/// </summary>
		public IRelocationList RelocationList
		{
			get { return m_rlRelocationList; }
		}

		/// <summary>
		/// The code.
		/// </summary>
		/// <param name="binwriter"></param>
		public void GetCode(BinaryWriter binwriter)
		{
			// ToArray copies the whole content regardless of the stream position.
			binwriter.Write(this.m_msCodeStream.ToArray());
		}

		/// <summary>
		/// The location
		/// </summary>
		public IDataLocation Location
		{
			get
			{
				return this.m_datalocation;
			}
			set
			{
				this.m_datalocation = value;
			}
		}

		/// <summary>
		/// The code size.
		/// </summary>
		public int CodeSize
		{
			get
			{
				// Needs the stream from Generate or from CodeBytes. Before either, it is null.
				return (int)m_msCodeStream.Length;
			}
		}
		#endregion



		[DefaultSerialization("CodeBytes")]
		[StorageVersion("3.4.2.0")]
		byte[] CodeBytes
		{
			get
			{
				if (m_msCodeStream == null)
					return new byte[0];
				return m_msCodeStream.ToArray();
			}
			set{
				// A MemoryStream over an array cannot grow beyond that array.
				m_msCodeStream = new MemoryStream(value);
			}
		}

		#region ICompiledCode2 Members

		public Stream GetCode() 
		{
			// Returns the live stream. After Generate its position is at the end, so readers must
			// seek to the start first.
			return this.m_msCodeStream; 
		}

		public void ClearListEntries()
		{
			this.m_alCompiledEntries.Clear();
			// Once the lists are null, appending entries, defining or using labels, Generate and
			// GenerateDisassembly all throw.
			this.m_alCompiledEntries = null;
			this.m_htLabels.Clear();
			this.m_htLabels = null;
		}

		public bool GetFlag(CompiledCodeFlags flag)
		{
			// True only when every bit of flag is set.
			return (m_flags & flag) == flag;
		}

		public void SetFlag(CompiledCodeFlags flag, bool bSet)
		{
			if (bSet)
				m_flags |= flag;
			else
				m_flags = m_flags & ~flag;
		}

		#endregion

		/// <summary>
		/// Generates the assembly code.
		/// </summary>
		/// <param name="cpou">The POU for which the code will be generated.</param>
		/// <param name="cpu">The corresponding cpu object.</param>
		public void Generate(ICompiledPOU cpou, CPUx86_64 cpu)
		{				
			m_msCodeStream = new MemoryStream();      
			// Jumps must be shortened before references are resolved, since ResolveReferences
			// builds the bytes from the sizes in effect at that point. On failure this returns
			// with an empty code stream and without building a relocation list.
			if (OptimizeJumpInstructions() == false)
			{
				cpu.Assert(false, "Invalid jumps");
				return;
			}
			ResolveReferences();

			uint uiCurrentOffset = 0;

			// Die geparsten Instruktionen werden anschliessend umgewandelt bzw. die Labels
			// werden aufgelöst und der Code Strom in den MemoryStream Codestream geschrieben.
			m_rlRelocationList = new RelocationList();
			m_msCodeStream = new MemoryStream();
			BinaryWriter bwCodeWriter = new BinaryWriter(m_msCodeStream);

			for (int i = 0; i < this.m_alCompiledEntries.Count; i++)
			{
				ICompiledCodeEntry ce = m_alCompiledEntries[i];
				ce.WriteCode(bwCodeWriter);
				ce.AddRelocations(m_rlRelocationList, (int)uiCurrentOffset);
				IBreakpoint bp = ce.Breakpoint;
				if (bp != null)
				{
					// Offsets are byte positions from the start of the stream and count only the
					// entries written so far.
					bp.Offset = (int)uiCurrentOffset;
					int nBPLength = (int)ce.CodeSize;
					// A breakpoint covers at least s_nBPLENGTH bytes, so following entries are
					// added until that length is reached. String constants directly after it are
					// taken in as well. The successor offset is the first byte after the covered
					// range.
					for (int j = i+1; (nBPLength < CPUx86_64.s_nBPLENGTH && j < this.m_alCompiledEntries.Count)
						|| (j < this.m_alCompiledEntries.Count-1 && 
						this.m_alCompiledEntries[j] is StringConstantEntry); j++)
					{// StringConstants are never executed, and will be part of the preceeding
						// breakpoint.
						ICompiledCodeEntry ceNext = m_alCompiledEntries[j];
						nBPLength += (int)ceNext.CodeSize;
					}
					ce.AddBreakpointSuccessors((int)uiCurrentOffset, 
						(int)uiCurrentOffset + nBPLength, this);
				}

				uiCurrentOffset += ce.CodeSize;
				// falls Fehler auftreten (im Constant Propagation), dann werden die Fehler
				// in die Fehlerliste gesetzt.
				if (ce is StringEntry)
				{
					// Only error entries reach the parse tree's error list. Comments have size 0
					// too and write nothing.
					StringEntry seText = ce as StringEntry;
					if (seText.IsError())
						((IExprement) cpou.ParseTree).AddError(seText.Text);				
				}
			}
			bwCodeWriter.Flush();
			m_msCodeStream.Flush();
		
		}

		/// <summary>
		/// The current offset.
		/// </summary>
		public uint uiCurrentOffset
		{
			get
			{
				return m_uiCurrentOffset;
			}
		}
		/// <summary>
		/// Appends a comment to the code stream.
		/// </summary>
		/// <param name="stComment">The comment to be appended.</param>
		public void AppendComment(string stComment)
		{
			StringEntry StrEntry = new StringEntry(false, ";"+stComment);
			m_alCompiledEntries.Add(StrEntry);
		}

		/// <summary>
		/// Appends an error to the code.
		/// </summary>
		/// <param name="stError">The error to be appended.</param>
		public void AppendError(string stError)
		{
			StringEntry StrEntry = new StringEntry(true, ";"+stError);
			m_alCompiledEntries.Add(StrEntry);
		}

		/// <summary>
		/// Appends an compiled code entry to the code.
		/// </summary>
		/// <param name="entry">The entry to add</param>
		public void AppendEntry(ICompiledCodeEntry entry)
		{
			// Jumps count here with their predicted near size, so this offset can exceed the final
			// one once jumps are shortened.
			m_uiCurrentOffset += entry.CodeSize;
			m_alCompiledEntries.Add(entry);		
		}

		/// <summary>
		/// Define a label which can be referenced by jump instructions.
		/// </summary>
		/// <param name="stLabel">The name of the label.</param>
		public string DefineLabel(string stLabel)
		{
			m_cpu.Assert(m_alCompiledEntries.Count > 0, "Resolve labels");
			Label label = FindLabel(stLabel);
			if (label == null)
			{
				// The label refers to the end of the most recently appended entry, so at least one
				// entry must exist. A name first seen in UseLabel was created undefined with index
				// -1 and is completed here. Defining an existing name again moves it.
				label = new Label(stLabel, m_alCompiledEntries.Count-1, true);
				m_htLabels.Add(stLabel, label);
			}
			else
			{
				label.Defined = true;
				label.InstructionIndex = m_alCompiledEntries.Count-1;
			}
			return stLabel;
		}

		/// <summary>
		/// Sets a jump label reference at the current position.
		/// </summary>
		/// <param name="stLabel">The label where to jump.</param>
		public string UseLabel(string stLabel)
		{
			m_cpu.Assert(m_alCompiledEntries.Count > 0, "Resolve labels");
			Label label = FindLabel(stLabel);
			if (label == null)
			{
				// The usage is the last appended entry, so the jump or jump table must be appended
				// before this call.
				label = new Label(stLabel, -1, false);
				label.AddUsage(m_alCompiledEntries.Count-1);
				m_htLabels.Add(stLabel, label);
			}
			else
			{
				label.AddUsage(m_alCompiledEntries.Count-1);
			}
			return stLabel;
		}

		
		/// <summary>
		/// Gets the label with the specified name
		/// </summary>
		/// <param name="stLabel"></param>
		/// <returns></returns>
		private Label FindLabel(string stLabel)
		{
			if (m_htLabels.ContainsKey(stLabel))
				return m_htLabels[stLabel];
			return null;
		}

		#region Jump Instructions optimization

		/// <summary>
		/// Tries to optimize all jumps to a short distance jump if possible.
		/// </summary>
		private bool OptimizeJumpInstructions()
		{
			ICollection itLabels = m_htLabels.Values;
			// Herumspringen, solange etwas gefunden und optimiert wird.
			bool bFound;
			// Repeats until a pass shortens nothing, because each shortened jump shrinks every
			// distance measured across it and can bring further jumps into 8-bit range. Jumps only
			// ever change from near to short, so the loop ends.
			do
			{
				bFound = false;
				for (IEnumerator e = itLabels.GetEnumerator(); e.MoveNext();)
				{
					Label label = (Label)e.Current;
					if (label.Defined == false)
					{
						m_cpu.Assert(false, "Label not defined");
						return false;
					}
					List<int> lUsages = label.Usages;
					int iDefintion = label.InstructionIndex;
					for (int j = 0; j < lUsages.Count; j++)
					{
						int iDistance = GetDistance(iDefintion, lUsages[j]);
						ICompiledCodeEntry ce = (ICompiledCodeEntry) m_alCompiledEntries[lUsages[j]];
						if (ce is JumpInstructionEntry)
						{
							JumpInstructionEntry jumpInstr = ce as JumpInstructionEntry;
							bool bSmallDistancePossible = CPUx86_64.FitsIn8BitsSigned((uint) iDistance);
							// A jump already marked short whose distance does not fit fails the
							// whole optimization.
							if (jumpInstr.bShortDistance == true && bSmallDistancePossible == false)
							{
								m_cpu.Assert(false, "");
								return false;
							}
							else if (jumpInstr.bShortDistance == false)
							{
								// So finden wir einen Sprung, der auch mit einem kleinen Offset
								// realisiert werden kann
								if (bSmallDistancePossible == true)
								{// no short jumps over breakpoints!!!
									if(jumpInstr.Breakpoint == null)
									{ 
										jumpInstr.bShortDistance = true;
										bFound = true;
									}
								}
							}
						}
						else if (ce is JumpTable)
						{
							// jump tables are not optimized
						}
						else
						{
							m_cpu.Assert(false, "Invalid jump instruction");
							return false;
						}
					}
				}
			}
			while (bFound);
			return true;
		}



		/// <summary>
		/// Resolve remaining references of jump instructions
		/// </summary>
		private void ResolveReferences()
		{
			// Refs auflösen
			ICollection itLabels = m_htLabels.Values;
			foreach (Label label in itLabels)
			{
				if (label.Defined == false)
				{
					string stError = string.Format("Label '{0}' not defined", label.LabelString);
					m_cpu.Assert(false, stError);
				}
				List<int> lUsages = label.Usages;
				int iDefintion = label.InstructionIndex;
				for (int j = 0; j < lUsages.Count; j++)
				{
					int iDistance = GetDistance(iDefintion, lUsages[j]);
					ICompiledCodeEntry ce = m_alCompiledEntries[lUsages[j]];
					bool bError = false;
					if (ce is JumpInstructionEntry)
					{
						JumpInstructionEntry jumpInstr = ce as JumpInstructionEntry;
						if (jumpInstr.ResolveLabel(iDistance, m_cpu) == false)
						{
							bError = true;
						}
					}
					else if (ce is JumpTable)
					{
						JumpTable jt = ce as JumpTable;
						jt.ResolveLabel(iDistance, label.LabelString);
					}
					else
					{
						bError = true;
					}
					if (bError)
					{						
						string stError = string.Format("Unable to resolve label '{0}'", label.LabelString);
						m_cpu.Assert(false, stError);
					}
				}
			}
		}
		/// <summary>
		/// Gets the distance between an 'definition' instruction and an 'usage' instruction.
		/// </summary>
		/// <param name="iDefinition">The instruction where the label is defined.</param>
		/// <param name="iUsage">The instruction where the label is used.</param>
		/// <returns>The distance in bytes.</returns>
		private int GetDistance(int iDefinition, int iUsage)
		{
			// iDefine ist ein Ende, iUse das andere
			bool bMinus = false;
			int iStart = iUsage;
			int iEnd = iDefinition;
			if (iUsage > iDefinition)
			{
				bMinus = true;
				iStart = iDefinition;
				iEnd = iUsage;
			}

			// Sums the sizes of the entries after the lower index up to and including the higher
			// one, so a distance counts from the end of the jump to the end of the label's entry.
			// Forward, with the jump at 3 and the label at 5, entries 4 and 5 of 2 and 6 bytes
			// give +8. Backward, the jump's own size is counted and the sum is negated: label at
			// 2, jump at 4, entries 3 and 4 of 3 and 5 bytes give -8.
			int iResult = 0;
			for (int i = iStart+1; i <= iEnd; i++)
			{
				ICompiledCodeEntry ce = (ICompiledCodeEntry)m_alCompiledEntries[i];
				iResult += (int)ce.CodeSize;
			}
			if (bMinus)
				iResult = iResult * -1;

			return iResult;
		}
		#endregion
	}

	/// <summary>
	/// An instruction entry.
	/// </summary>
	class InstructionEntry : ICompiledCodeEntry
	{
		/// <summary>
		/// The binary code of the instruction.
		/// </summary>
		protected byte[] m_byInstruction;
		/// <summary>
		/// A value of -1 means no relocation. Any Area of 0 or more adds one at the instruction's
		/// start offset.
		/// </summary>
		sbyte m_sbyArea = -1;

		public InstructionEntry(byte[] byInstruction)
		{
			m_byInstruction = byInstruction;
		}
		#region ICompiledCodeEntry Members

		public virtual uint CodeSize
		{ 
			get 
			{ 
				return (uint)m_byInstruction.Length; 
			} 
		}
		
		public void WriteCode(System.IO.BinaryWriter bw)
		{
			bw.Write(m_byInstruction);
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb)
		{
			return Codex86_64Disassembler.DisassembleInstruction(
				m_byInstruction, uiStartAddress, m_bpBreakpoint != null, sb);
		}

		public void AddRelocations(RelocationList rl, int nCurrentOffset)
		{
			if (m_sbyArea >= 0)
				rl.AddRelocation(m_sbyArea, nCurrentOffset);

		}

		public virtual void AddBreakpointSuccessors(int nCurrentOffset, 
			int nSuccessorOffset, CompiledCode cc)
		{
			// jeder Befehl kann bereits passiert sein
			Breakpoint.AddAssemblySuccessor(nSuccessorOffset);
		}


		public bool IsInstruction()
		{
			return true;
		}

		#endregion

		IBreakpoint m_bpBreakpoint;
		public IBreakpoint Breakpoint
		{
			get
			{
				return m_bpBreakpoint;
			}
			set
			{
				m_bpBreakpoint = value;
			}
		}

		public byte[] Instruction
		{
			get
			{
				return m_byInstruction;
			}
			set
			{
				m_byInstruction = value;
			}
		}

		/// <summary>
		/// The area of the relocation (argument {\0} of ICompiledPOU.GetBinary.AddToRelocationList).
		/// </summary>
		public sbyte Area
		{
			set
			{
				m_sbyArea = value;
			}
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
			if (m_sbyArea >= 0)
				rl.AddRelocation(m_sbyArea, nCurrentOffset);
		}

		public virtual bool IsBranch()
		{
			return false;
		}

	}

	/// <summary>
	/// Instruction containing multiple instructions (max two for 64 bit)
	/// </summary>
	class MultipleInstructionEntry : ICompiledCodeEntry
	{
		List<InstructionEntry> m_alInstructions = new List<InstructionEntry>();
		#region ICompiledCodeEntry Members

		public uint CodeSize
		{
			get
			{
				uint size = 0;
				foreach (InstructionEntry ie in m_alInstructions)
				{
					size += ie.CodeSize;
				}
				return size;
			}
		}

		public void WriteCode(BinaryWriter bw)
		{
			foreach	(InstructionEntry ie in m_alInstructions)
			{
				ie.WriteCode(bw);
			}
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb)
		{
			bool bRet = true;
			for (int i=0;i<m_alInstructions.Count; i++)
			{
				InstructionEntry ie = m_alInstructions[i];
				if (Codex86_64Disassembler.DisassembleInstruction(
					ie.Instruction, uiStartAddress, false, sb))
					;
				else
				{
					bRet = false;
				}
				// The separator goes only between instructions, because the caller writes the
				// final line end.
				if (i != m_alInstructions.Count-1)
					sb.Append("\r\n");
				uiStartAddress += ie.CodeSize;
			}
			return bRet;
		}

		/// <summary>
		/// Adds no relocations, even when a contained instruction has an Area set.
		/// </summary>
		public void AddRelocations(RelocationList rl, int nCurrentOffset)
		{}

		public void AddBreakpointSuccessors(int nCurrentOffset, int nSuccessorOffset,
			CompiledCode cc)
		{}

		public bool IsInstruction()
		{
			return true;
		}

		#endregion

		#region ITJCompiledCodeEntry Members

		/// <summary>
		/// The setter discards the value, so Generate never adds breakpoint successors for a
		/// multiple instruction.
		/// </summary>
		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{}
		}

		#endregion

		/// <summary>
		/// Add an instruction entry to this multiple instruction.
		/// </summary>
		/// <param name="ie">The instruction entry to add.</param>
		public void Add(InstructionEntry ie)
		{
			m_alInstructions.Add(ie);
		}

		#region ITJCompiledCodeEntry Members


		public bool IsBranch()
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Special instruction for jumps.
	/// </summary>
	class JumpInstructionEntry : InstructionEntry
	{
		/// <summary>
		/// Should a short distance be used (only 8 bit).
		/// </summary>
		bool m_bShortDistance = false;
		/// <summary>
		/// The distance.
		/// </summary>
		int m_nDistance = 0;
		/// <summary>
		/// The condition for the jump.
		/// </summary>
		Condition m_condition = Condition.UNDEFINED;

		/// <summary>
		/// Creates a new instruction for jumps.
		/// </summary>
		/// <param name="condition">The condition for conditional jumps.</param>
		public JumpInstructionEntry(Condition condition) : base(null)
		{
			m_condition = condition;
		}

		#region ICompiledCodeEntry Members

		public override uint CodeSize
		{
			get 
			{ 
				// jump Distanzen dürfen noch nicht erkannt sein, wenn die
				// Größe gebraucht wird.
				if (m_byInstruction == null)
				{
					if (m_bShortDistance == false)
					{
						if (m_condition == Condition.UNCONDITIONAL)
							return 5;
						return 6;
					}
					else
						return 2;
				}
				return base.CodeSize; 
			} 
		}

		#endregion

		public override void AddBreakpointSuccessors(int nCurrentOffset, 
			int nSuccessorOffset, CompiledCode cc)
		{
			// A conditional jump can also fall through, so the next offset is a successor too.
			if (m_condition != Condition.UNCONDITIONAL)
				Breakpoint.AddAssemblySuccessor(nSuccessorOffset);
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize + m_nDistance);

		}

		/// <summary>
		/// Resolve a label with the distance in bytes of the instruction.
		/// </summary>
		/// <param name="nDistance">The distance in bytes.</param>
		/// <param name="cpu">The cpu object.</param>
		/// <returns>Returns true if the label could be resolved otherwise false.</returns>
		public bool ResolveLabel(int nDistance, CPUx86_64 cpu)
		{
			m_nDistance = nDistance;
			byte[] byCode = cpu.MakeJump(m_condition, nDistance, Breakpoint != null);
			bool bRet = true;
			// MakeJump must produce exactly the predicted size, because every distance across this
			// jump was computed from it. The bytes are stored even when a check fails.
			if (byCode.Length != CodeSize)
				bRet = false;
			if (byCode.Length < 5 && m_bShortDistance == false)
				bRet = false;
			if (byCode.Length > 2 && m_bShortDistance == true)
				bRet = false;
			m_byInstruction = byCode;
			return bRet;
		}

		/// <summary>
		/// A short distance jump should be used (only 8 bit) jmp SHORT label.
		/// </summary>
		public bool bShortDistance
		{
			set
			{
				m_bShortDistance = value;
			}
			get
			{
				return m_bShortDistance;
			}
		}

		#region ITJCompiledCodeEntry Members

		public override bool IsBranch()
		{
			return true;
		}

		#endregion
	}

	/// <summary>
	/// Special instruction for jump tables.
	/// </summary>
	public class JumpTable : ICompiledCodeEntry
	{
		long m_lStart = 0;
		long m_lEnd = 0;
		string[] m_arLabels;
		int[] m_arOffsets;
		TypeClass m_tc = TypeClass.None;

		public JumpTable(TypeClass tc, long lStart, long lEnd)
		{
			m_tc = tc;
			m_lStart = lStart;
			m_lEnd = lEnd;
			// The selector range is inclusive: Start 3 and End 7 give 5 slots and a 20-byte table
			// of 32-bit offsets.
			m_arLabels = new string[m_lEnd - m_lStart + 1];
			m_arOffsets = new int[m_lEnd - m_lStart + 1];
		}

		#region ICompiledCodeEntry Members

		public bool IsInstruction()
		{
			return false;
		}

		public void WriteCode(BinaryWriter bw)
		{
			for (int i = 0; i < m_arOffsets.Length; i++)
				bw.Write(m_arOffsets[i]);
		}

		public uint CodeSize
		{
			get { return Length * 4; }
		}

		public void AddRelocations(RelocationList rl, int nCurrentOffset)
		{

		}

		public void AddBreakpointSuccessors(int nCurrentOffset, 
			int nSuccessorOffset, CompiledCode cc)
		{}

		public bool IsBranch()
		{
			return false;
		}

		#endregion

		#region ITJCompiledCodeEntry Members

		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{}
		}

		#endregion

		/// <summary>
		/// Add a label at a specific index.
		/// </summary>
		/// <param name="stLabel">The label to add.</param>
		/// <param name="lValue">The index to which the label belongs.</param>
		public void AddLabel(string stLabel, long lValue)
		{
			// lValue must lie within Start..End. With Start 3, value 5 goes to slot 2.
			int nIndex = (int) (lValue - m_lStart);
			m_arLabels[nIndex] = stLabel;
		}

		/// <summary>
		/// Announces all Labels to 'cc'.
		/// </summary>
		/// <param name="cc">A collection of labels.</param>
		public void UseLabels(CompiledCode cc)
		{
			for (int i = 0; i < m_arLabels.Length; i++)
				cc.UseLabel(m_arLabels[i]);
		}

		/// <summary>
		/// Tries to resolve a label with a specific instruction.
		/// </summary>
		/// <param name="nDistance">Distance of the label to the 
		/// jump table in bytes.</param>
		/// <param name="stLabel">The label name.</param>
		/// <returns>True, if the label could be resolved, otherwise false.</returns>
		public bool ResolveLabel(int nDistance, string stLabel)
		{
			uint tablesize = CodeSize;
			bool bFound = false;
			for (int i = 0; i < m_arLabels.Length; i++)
			{
				if (m_arLabels[i] == stLabel)
				{
					// The distance is measured from the end of the table, so adding the table size
					// makes the offset relative to the table start. A 20-byte table and a label 8
					// bytes after it store 28.
					m_arOffsets[i] = (int)(tablesize + nDistance);
					bFound = true;
				}
			}
			return bFound;                              
		}

		#region JumpTable properties

		/// <summary>
		/// Start value of the jumptable selector.
		/// </summary>
		public uint Start
		{
			get { return (uint) m_lStart; }
		}

		/// <summary>
		/// End value of the jumptable selector.
		/// </summary>
		public long End
		{
			get { return m_lEnd; }
		}

		/// <summary>
		/// Type class of the jumptable selector.
		/// </summary>
		public TypeClass TypeClass
		{
			get { return m_tc; }
		}

		/// <summary>
		/// Length of the jumptable.
		/// </summary>
		public uint Length
		{
			get { return (uint) (m_lEnd - m_lStart + 1); }
		}

		#endregion

		#region ICompiledCodeEntry Members


		public bool Disassemble(uint uiStartAddress, StringBuilder sb)
		{
			string sentry;
			sentry = string.Format(";Begin jumptable: {0} - {1}", Start, End);
			sb.Append(sentry + Environment.NewLine);
			uint curraddr = uiStartAddress;
			for (int i=0; i < Length; i++)
			{
				// The target is shown as the table address plus the stored offset.
				sb.AppendFormat("{0:X8}\t{1:X8}\t(@{2:X8})\r\n", curraddr, m_arOffsets[i], uiStartAddress + m_arOffsets[i]);
				curraddr += 4;
			}
			sb.Append(";End jumptable");
			return true;
		}

		#endregion
	}

	/// <summary>
	/// In den Code stream zu schreibende Konstante.
	/// </summary>
	public class StringConstantEntry : ICompiledCodeEntry
	{
		byte[] m_byConstant;
		string m_st;

		public StringConstantEntry(string st, byte[] bytes)
		{
			m_st = st;
			m_byConstant = bytes;
		}

		#region ICodeStreamEntry Members

		public uint CodeSize
		{
			get
			{
				return (uint)(m_byConstant.Length);
			}
		}

		public void WriteCode(System.IO.BinaryWriter bw)
		{
			bw.Write(m_byConstant);
		}

		public void AddRelocations(RelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, int nSuccessorOffset,
			CompiledCode cc)
		{}

		public bool IsInstruction()
		{
			return false;
		}
		#endregion

		#region ITJCompiledCodeEntry Members

		public IBreakpoint Breakpoint
		{
			get { return null; }
			set{}
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb)
		{
			sb.Append(";Begin constant:\r\n");
			sb.Append(";" + m_st + "\r\n");
			string sInstr;

			uint uiAddress = uiStartAddress;
			string line = string.Empty;
			int nCount = 0; // 4 bytes per row

			for (int i = 0; i < m_byConstant.Length; i++)
			{
				line += string.Format("{0:X2}", m_byConstant[i]);
				nCount++;
				// Prints four bytes per row, so 10 bytes give rows of 4, 4 and 2 bytes.
				if (nCount == 4)
				{
					sInstr = string.Format("{0:X8}\t{1}\r\n", uiAddress, line);
					sb.Append(sInstr);
					line = string.Empty;
					uiAddress += 4;
					nCount = 0;
				}
			}
			// schauen, ob der letzte unfull-Eintrag noch angehängt werden muss
			if (line.Length > 0)
			{
				sInstr = string.Format("{0:X8}\t{1}\r\n", uiAddress, line);
				sb.Append(sInstr);
			}
			sb.Append(";End constant");
			return true;
		}


		public bool IsBranch()
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// String in the code stream. Can be plain text (comment) or 
	/// an error for the message windows.
	/// </summary>
	public class StringEntry : ICompiledCodeEntry
	{
		string m_stText = string.Empty;
		bool m_bError = true;

		public StringEntry(bool bError, string st)
		{
			m_bError = bError;
			m_stText = st;
		}
		#region ICodeStreamEntry Members

		/// <summary>
		/// Size 0 keeps comments and errors out of the byte stream and out of all distances.
		/// </summary>
		public uint CodeSize { get { return 0; } }
		
		public void WriteCode(System.IO.BinaryWriter bw)
		{}

		public void AddRelocations(RelocationList rl, int nCurrentOffset)
		{}

		public void AddBreakpointSuccessors(int nCurrentOffset, int nSuccessorOffset,
			CompiledCode cc)
		{}

		public bool IsInstruction()
		{
			return false;
		}

		#endregion


		#region ITJCompiledCodeEntry Members

		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{}
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb)
		{
			sb.Append(m_stText);
			return true;
		}

		public bool IsBranch()
		{
			return false;
		}
		#endregion

		/// <summary>
		/// The text of this string entry.
		/// </summary>
		public string Text
		{
			get { return m_stText; }
		}
		/// <summary>
		/// Tells wether the text should be a message in the message window.
		/// </summary>
		/// <returns>True, if the text is to be a message, otherwise false</returns>
		public bool IsError()
		{
			return m_bError;
		}
	}
	



}
