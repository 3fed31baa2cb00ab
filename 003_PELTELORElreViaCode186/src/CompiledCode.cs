/*
 * Collects the entries of one compiled code unit in order, then resolves label references and
 * turns the entries into a byte stream with relocations and breakpoint addresses. The code
 * generator appends instructions, jump instructions, constants, jump tables, comments and errors.
 * It calls DefineLabel or UseLabel right after appending the entry a label follows or is
 * referenced by, and DefineBreakpoint before the instruction the breakpoint belongs to. Generate
 * then fixes jump distances in two passes over the labels, optionally writes a disassembly, and
 * writes each entry while accumulating byte offsets. Failed internal checks are appended as error
 * entries and reported to the parse tree during Generate.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.Code186
{
    [StorageVersion("3.3.0.0")]
    [TypeGuidAttribute("{4B2DE541-8E51-47dd-8455-1FC5A5CF238F}")]
    public class CompiledCode : GenericObject2, ICompiledCode, ICloneable
    {
        #region [LabelHandling]
    
        #region [Label]
    
        /// <summary>
        /// Tracks one named label: the index of the entry it follows and the indices of the entries
        /// that reference it.
        /// </summary>
        private class Label
        {
            /// <summary>
            /// Index of the entry after which the label sits; -1 while the label has only been
            /// used, not yet defined.
            /// </summary>
            private	int					m_iInstructionIndex;
            private	bool				m_bDefined;
            /// <summary>
            /// Indices of referencing entries, one per UseLabel call, so repeated uses from the
            /// same entry are kept twice.
            /// </summary>
            private	ArrayList			m_alUsages	= new ArrayList();
            private	string				m_stLabelText;

            public Label(int iInstructionIndex, bool bDefined, string stLabel)
            {
                m_iInstructionIndex = iInstructionIndex;
                m_bDefined			= bDefined;
                m_stLabelText		= stLabel;
            }

            public int InstructionIndex 
            {
                get{return m_iInstructionIndex;}
                set{m_iInstructionIndex=value;}
            }

            public	bool Defined
            {
                get{ return m_bDefined;}
                set{ m_bDefined=value;}
            }

            public void AddUsage(int iInstructionIndex)
            {
                m_alUsages.Add(iInstructionIndex);
            }

            public int[] Usages
            {
                get
                {
                    int[] ar = new int[m_alUsages.Count];
                    m_alUsages.CopyTo(ar);
                    return ar;
                }
            }
            public string LabelText
            {
                get {return m_stLabelText;}
                set{m_stLabelText = value;}
            }
        }

        #endregion [Label]

        #endregion [LabelHandling]

        /// <summary>
        /// Entries in emission order; indices into this list are what labels store, and GetDistance
        /// sums the lengths of these entries.
        /// </summary>
        private ArrayList				m_alCompiledEntries	= new ArrayList(100);
        /// <summary>
        /// Labels keyed by their text.
        /// </summary>
        private	Hashtable				m_htLabels			= new Hashtable();

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("DataLocation")]
        private	IDataLocation			m_dataloc;
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("RelocationList")]
        private	RelocationList			m_rlRelocationList;

        /// <summary>
        /// Output bytes, created by Generate or by deserialization; CodeSize and GetCode need this
        /// stream to be set.
        /// </summary>
        private	MemoryStream			m_msCodeStream;
        static	private Code186Disassembler ms_DisAssembler = new Code186Disassembler();

        /// <summary>
        /// Breakpoint from DefineBreakpoint waiting for the next appended instruction; constants do
        /// not take it.
        /// </summary>
        private	IBreakpoint		m_BPToAdd;
        public CompiledCode()
        {
        }

        /// <summary>
        /// Serialized form of the code: an empty array before any code exists, and on load the
        /// bytes are wrapped in a new stream.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("CodeBytes")]
        private byte[] CodeBytes
        {
            get
            {
                if (m_msCodeStream == null)
                    return new byte[0];
                return m_msCodeStream.ToArray();
            }
            set
            { m_msCodeStream = new MemoryStream(value); }
        }
        public int CodeSize
        {
            get
            { return (int)m_msCodeStream.Length; }
        }

        public void GetCode(BinaryWriter binwriter)
        {
            binwriter.Write(m_msCodeStream.ToArray());
        }

        public IRelocationList RelocationList
        {
            get
            { return m_rlRelocationList; }
        }

        public IDataLocation Location
        {
            get
            { return m_dataloc; }
            set
            { m_dataloc = value; }
        }

        /// <summary>
        /// Returns the signed byte distance from the end of the usage entry to the end of the
        /// definition entry, which is where the label sits. Forward, it sums the lengths of the
        /// entries after the usage up to and including the definition; backward, it sums the
        /// entries after the definition up to and including the usage, then negates. Example:
        /// lengths 2, 3, 4, label defined at index 0, jump at index 2 gives -(3+4) = -7, and the
        /// jump's end at 9 minus 7 is offset 2, just after entry 0.
        /// </summary>
        private	int GetDistance(int iDefinition, int iUsage)
        {
            bool bInverted	= false;
            int nStart	= iUsage;
            int nEnd	= iDefinition;
            if (iUsage > iDefinition)	// Target is in front of jump, bw jump.
            {
                bInverted = true;
                nStart = iDefinition; nEnd = iUsage;
            }	

            int nDistance = 0;
            for (int i=(nStart+1); i<=nEnd; i++)
            {	
                CompiledCodeEntry cce = m_alCompiledEntries[i] as CompiledCodeEntry;
                nDistance += cce.Length;
            }
            if (bInverted)
            {	nDistance *= -1;}

            return nDistance;
        }

        /// <summary>
        /// The first pass hands each jump its current distance for optimization. The second pass
        /// recomputes every distance from the entry lengths as they are then, so length changes
        /// made in the first pass are included, and stores the results in jumps and jump tables.
        /// Labels are visited in hashtable order.
        /// </summary>
        private	void ResolveReferences(Code186 codegen)
        {
            ICollection iclbl;

            iclbl = m_htLabels.Values;
            foreach(Label lbl in iclbl)
            {
                int[] arUsages		= lbl.Usages;
                int nDefinition		= lbl.InstructionIndex;

                for (int i=0; i<arUsages.Length; i++)
                {
                    int nDistance = GetDistance(nDefinition, arUsages[i]);
//				Codegenerator workaround: erst im 2. durchlauf wird auf unbedingte sprünge (die konditionelle sprünge bengötigen)
//				optimiert
                    CompiledCodeEntry cce = m_alCompiledEntries[arUsages[i]] as CompiledCodeEntry;
                    if (cce.Type != CodeEntryType.JumpTable)
                    {
                        DebugAssert(cce is JumpInstruction, "Unable to resolve label");
                        codegen.OptimizeJumpInstruction(cce as JumpInstruction, nDistance);
                    }
                }
            }
            iclbl = m_htLabels.Values;
            foreach(Label lbl in iclbl)
            {
                // A failed assertion appends an error entry of length zero, so distances computed
                // afterwards are unchanged.
                DebugAssert(lbl.Defined, "Codegenerator: Label not defined");
                int[] arUsages		= lbl.Usages;
                int nDefinition		= lbl.InstructionIndex;

                for (int i=0; i<arUsages.Length; i++)
                {
                    int nDistance = GetDistance(nDefinition, arUsages[i]);
                    CompiledCodeEntry cce = m_alCompiledEntries[arUsages[i]] as CompiledCodeEntry;
                    if (cce.Type == CodeEntryType.JumpTable)
                    {
                        JumpTable jt = cce as JumpTable;
                        jt.ResolveLabel(nDistance, lbl.LabelText);
                    }
                    else
                    {
                        JumpInstruction ji = cce as JumpInstruction;
                        DebugAssert(!(cce==null), "Unable to resolve label");
                        ji.Distance = nDistance;
                        codegen.ResolveLabel(ji);
                    }
                }
            }
        }

        public void Generate(Code186 codegen, ICompiledPOU cpou, TextWriter twDisassembly, bool bKeepCompileCode)
        {
            // Resolution runs first so that the disassembly and the written bytes reflect the
            // distances set on jumps and jump tables.
            ResolveReferences(codegen);

            if (twDisassembly != null)
                if (!GenerateDisassembly(twDisassembly))
                    DebugAssert(false, "Error in creating disassembly!");

            // nOffset is the byte offset of the current entry in the output; entries of length
            // zero do not move it.
            int nOffset = 0;
            m_rlRelocationList	= new RelocationList();
            m_msCodeStream		= new MemoryStream();
            BinaryWriter bw		= new BinaryWriter(m_msCodeStream);

            foreach(CompiledCodeEntry cce in m_alCompiledEntries)
            {
                switch(cce.Type)
                {
                    // Jump instructions report the Instruction type, so they also take this path.
                    case CodeEntryType.Instruction:
                    case CodeEntryType.Constant:
                        cce.WriteCode(bw);
                        RelocationList rl = cce.RelocList;
                        if (rl != null)
                        {
                            // The entry's relocations are relative to the entry itself, so the
                            // duplicate is shifted by the entry's output offset before merging.
                            IRelocationList irl = rl.Duplicate();
                            irl.AddOffset(nOffset);
                            m_rlRelocationList.Merge(irl);
                        }
                        IBreakpoint bp = cce.BP;
                        if (bp != null)
                        {
                            // The breakpoint was created with offset 0 and gets its real offset
                            // here.
                            bp.Offset = nOffset;
                            //							add assembly successors for jumps:
                            int iJumpDistance = 0;
                            bool bAddVoidSuccessor = true;
                            // A jump gets the target successor at its end plus the jump distance,
                            // e.g. offset 20, length 3 and distance -10 give 13. The fall-through
                            // successor at its end, 23, is added unless the analysis clears it.
                            if(codegen.AnalyzeJumpInstruction(cce, out iJumpDistance, out bAddVoidSuccessor))
                            {
                                bp.AddAssemblySuccessor(nOffset + cce.Length + iJumpDistance);
                            }
                            if(bAddVoidSuccessor)
                            {
                                bp.AddAssemblySuccessor(nOffset + cce.Length);
                            }
                        }
                        nOffset += cce.Length;
                        break;
                    case CodeEntryType.JumpTable:
                        cce.WriteCode(bw);
                        nOffset += cce.Length;
                        break;
                    // Error entries write no bytes; their message is added to the parse tree as a
                    // compile error. Comment entries match no case and are skipped.
                    case CodeEntryType.Error:
                        IExprement expr = cpou.ParseTree as IExprement;
                        expr.AddError(cce.Message);
                        break;
                }
            }
            bw.Flush();
            m_msCodeStream.Flush();

            // Once the entries are discarded, GenerateDisassembly returns false.
            if (!bKeepCompileCode)
            {
                m_alCompiledEntries.Clear();
                m_alCompiledEntries	= null;
                m_htLabels.Clear();
                m_htLabels			= null;
            }
        }

        /// <summary>
        /// Returns false when the entries were discarded or any entry fails to disassemble; offsets
        /// advance by each entry's length, as in Generate.
        /// </summary>
        public bool GenerateDisassembly(TextWriter tw)
        {
            if (m_alCompiledEntries == null)
                return false;
            int nOffset = 0;
            bool bAllDisassembled = true;
            for(int i=0; i<m_alCompiledEntries.Count; i++)
            {
                CompiledCodeEntry cce = m_alCompiledEntries[i] as CompiledCodeEntry;
                if(!cce.Disassemble(nOffset, ms_DisAssembler, tw))
                    bAllDisassembled = false;
                nOffset += cce.Length;
            }
            return bAllDisassembled;
        }

        private	CompiledCode.Label FindLabel(string stLabel)
        {
            return m_htLabels[stLabel] as Label;
        }

        /// <summary>
        /// Attaches the pending breakpoint, if any, and consumes it so only one instruction gets
        /// it.
        /// </summary>
        public Instruction AppendInstruction(Instruction instruction)
        {
            if (m_BPToAdd != null)
            {
                instruction.BP = m_BPToAdd;
                m_BPToAdd = null;
            }
            m_alCompiledEntries.Add(instruction);
            return instruction;
        }

        public JumpInstruction AppendInstruction(JumpInstruction jumpinstruction)
        {
            if (m_BPToAdd != null)
            {
                jumpinstruction.BP = m_BPToAdd;
                m_BPToAdd = null;
            }
            m_alCompiledEntries.Add(jumpinstruction);
            return jumpinstruction;
        }
        public Constant AppendConstant(Constant constant)
        {
            m_alCompiledEntries.Add(constant);
            return constant;
        }

        /// <summary>
        /// Creates the breakpoint with offset 0 and holds it until the next instruction is
        /// appended; Generate later sets its offset. A call expression takes precedence over the
        /// code adapter.
        /// </summary>
        public void DefineBreakpoint(IExprement expr, ICodeAdapter codeadapter)
        {
            if (expr is ICallExpression2)
            {
                m_BPToAdd = (expr as ICallExpression2).SetCallBreakpoint((int)0, (byte)0);
                return;
            }
            if (codeadapter is ICodeAdapter2)	// cast it for loading old, binary compatible projects
            {
                m_BPToAdd	= (codeadapter as ICodeAdapter2).SetBreakpoint(expr, (int)0, (byte)0);
                return;
            }
            m_BPToAdd		= expr.SetBreakpoint((int)0, (byte)0);
        }

        /// <summary>
        /// Reports a failed check by appending an error entry, which Generate later adds to the
        /// parse tree.
        /// </summary>
        public void DebugAssert(bool bAssert, string stMessage)
        {
            if (!bAssert)
                AppendError("Internal Error (Code186): " + stMessage);
        }
        /// <summary>
        /// Returns the table's index. Its labels must be registered with UseLabels after this call,
        /// since usages are recorded at the last entry.
        /// </summary>
        public int AppendJumpTable(JumpTable jt)
        {
            return m_alCompiledEntries.Add(jt);
        }
        
        public int AppendComment(string stComment)
        {
            return m_alCompiledEntries.Add(new StringEntry(stComment, CodeEntryType.Comment));
        }

        public int AppendError(string stError)
        {
            return m_alCompiledEntries.Add(new StringEntry(stError, CodeEntryType.Error));
        }


        /// <summary>
        /// Marks the label as sitting after the most recently appended entry, creating it if it was
        /// not used so far; defining it again moves it to the current position.
        /// </summary>
        public string DefineLabel(string stLabel)
        {	
            DebugAssert(m_alCompiledEntries.Count > 0, "Resolve labels");

            Label lbl = FindLabel(stLabel);
            if (lbl == null)
            {
                lbl = new Label(m_alCompiledEntries.Count - 1, true, stLabel);
                m_htLabels.Add(stLabel, lbl);
                return stLabel;
            }
            lbl.Defined				= true;
            lbl.InstructionIndex	= m_alCompiledEntries.Count - 1;
            return stLabel;
        }

        /// <summary>
        /// Records the most recently appended entry as a reference to the label, so the jump or
        /// jump table must be appended first. A label used before its definition is created
        /// undefined with index -1.
        /// </summary>
        public string UseLabel(string stLabel)
        {
            DebugAssert(m_alCompiledEntries.Count > 0, "Resolve labels");

            Label lbl = FindLabel(stLabel);
            if (lbl == null)
            {
                lbl = new Label(-1, false, stLabel);
                lbl.AddUsage(m_alCompiledEntries.Count - 1);
                m_htLabels.Add(lbl.LabelText, lbl);
                return stLabel;
            }
            lbl.AddUsage(m_alCompiledEntries.Count - 1);
            return stLabel;
        }
    }
}
