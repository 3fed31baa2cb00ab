/*
 * Turns a list of compiled TI C28x code entries into one binary code stream for a compiled POU. A
 * CompiledCode is filled through AppendEntry, DefineLabel, UseLabel and DefineBreakpoint, and
 * Generate then finishes it. Generate removes surplus FPU delay-slot NOPs, shrinks branches to the
 * short form where they fit, and encodes each branch's label distance. It then writes every entry
 * into a memory stream, recording relocations and breakpoint offsets along the way. Labels refer
 * to entries by list index, and all distances are derived from the entries' current CodeSize
 * values. For that reason the optimisation steps must run before resolution and writing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CodeTIC28x
{
    /// <summary>
    /// Named jump target that maps one defining entry index to the entry indices of every branch
    /// that uses it. A label created by UseLabel before its definition holds index -1 and Defined
    /// false until DefineLabel updates it.
    /// </summary>
    public class Label
    {
        private string _stLabelString;
        private bool _bDefined;
        private Int32 _iInstructionIndex;
        /// <summary>
        /// Entry indices of the branches that use this label, in the order they were recorded.
        /// Duplicates are kept.
        /// </summary>
        private List<Int32> _alUsages = new List<Int32>();

        public Label(string stLabel, Int32 iInstructionIndex, bool bDefined)
        {
            _stLabelString = stLabel;
            _iInstructionIndex = iInstructionIndex;
            _bDefined = bDefined;
        }

        public Int32 InstructionIndex
        {
            get { return _iInstructionIndex; }
            set { _iInstructionIndex = value; }
        }

        public bool Defined
        {
            get { return _bDefined; }
            set { _bDefined = value; }
        }

        public string LabelString
        {
            get { return _stLabelString; }
        }

        public void AddUsage(Int32 iInstructionIndex)
        {
            _alUsages.Add(iInstructionIndex);
        }

        /// <summary>
        /// Returns a fresh array copy, so callers can read the usages without changing the stored
        /// list.
        /// </summary>
        public Int32[] Usages
        {
            get
            {
                Int32[] aiRet = new Int32[_alUsages.Count];
                _alUsages.CopyTo(aiRet);
                return aiRet;
            }
        }
    }

    [StorageVersion("3.4.0.0")]
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{051DF90F-9A55-485e-A7A1-0895BE0910DF}")]
    public class CompiledCode : GenericObject2, PELTELOR.ElreVia.Core.LanguageModel.ICompiledCode3, ICloneable
    {   
        #region Members
        //Member of PELTELOR.ElreVia.Core.LanguageModel.ICompiledCode - start
	    private CodeTI _codeTI;

        [DefaultSerialization("DataLocation")]
        [StorageVersion("3.4.0.0")]
        private PELTELOR.ElreVia.Core.LanguageModel.IDataLocation _dataloc;

        [DefaultSerialization("RelocationList")]
        [StorageVersion("3.4.0.0")]
        private RelocationList _rlRelocationList;

        /// <summary>
        /// Serialised form of the generated code. It yields an empty array when nothing has been
        /// generated yet, and on load it wraps the stored bytes in a new memory stream.
        /// </summary>
        [DefaultSerialization("CodeBytes")]
        [StorageVersion("3.4.0.0")]
        private byte[] CodeBytes
        {
            get
            {
                return _msCodeStream != null ? _msCodeStream.ToArray() : new byte[0];
            }
            set
            {
                _msCodeStream = new System.IO.MemoryStream(value);
            }
        }
	    //Member of PELTELOR.ElreVia.Core.LanguageModel.ICompiledCode - end

	    private List<CompiledCodeEntry> _alCompiledEntries = new List<CompiledCodeEntry>();
        /// <summary>
        /// Label name to Label map, which lets forward references made by UseLabel be completed by
        /// a later DefineLabel.
        /// </summary>
        private Dictionary<string, Label> _htLabels = new Dictionary<string,Label>();
        private PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter2 _adapter;
        private System.IO.MemoryStream _msCodeStream;
        /// <summary>
        /// Breakpoint from DefineBreakpoint that is still waiting to be attached. AppendEntry
        /// attaches it to the next entry for which IsInstruction is true.
        /// </summary>
        private PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint _BreakpointToAdd;
        #endregion

        #region Construction
        /// <summary>
        /// ctor for deserialisation
        /// </summary>
        public CompiledCode()
        {
        }

        /// <summary>
        /// Standard ctor
        /// </summary>
        public CompiledCode(CodeTI codeTI, PELTELOR.ElreVia.Core.LanguageModel.ICodeAdapter2 adapter)
        {
            _codeTI = codeTI;
            _adapter = adapter; 
        }
        #endregion

        #region Diagnostics support
        /// <summary>
        /// Writes a text listing with one block per entry, advancing the address by each entry's
        /// CodeSize. For entries of 4, 2 and 6 bytes, the addresses passed are 0, 4 and 6. It
        /// returns false if any entry failed to disassemble, but it still lists the entries that
        /// follow.
        /// </summary>
        public bool GenerateDisassembly(System.IO.TextWriter tw)
        {
            UInt32 uiInstructionAddress = 0;
            bool bValid = true;

            StringBuilder sbDisAss = new StringBuilder();
            foreach (CompiledCodeEntry cce in _alCompiledEntries)
            {
                if (cce.Disassemble(uiInstructionAddress, sbDisAss, _codeTI))
                {
                    if (sbDisAss.Length > 0)
                    {
                        tw.WriteLine(sbDisAss.ToString());
                    }
                }
                else
                {
                    tw.WriteLine("!!!!!!!!!!!!!!!INVALID INSTRUCTION!!!!!!!!!!!!!!!!!!!!!");
                    tw.WriteLine(sbDisAss.ToString());
                    bValid = false;
                }
                // The builder is reused across entries, so it is emptied here. Otherwise each
                // block would repeat the text of the earlier ones.
                sbDisAss.Length = 0;
                uiInstructionAddress += cce.CodeSize;
            }
            return bValid;
        }
        #endregion

        #region PELTELOR.ElreVia.Core.LanguageModel.ICompiledCode support
        //Member of PELTELOR.ElreVia.Core.LanguageModel.ICompiledCode2 - start
	    public PELTELOR.ElreVia.Core.LanguageModel.IRelocationList RelocationList
        {
            get { return _rlRelocationList; }
        }

        /// <summary>
        /// Writes the whole generated stream to the writer. It needs Generate or deserialisation to
        /// have created the stream first.
        /// </summary>
        public void GetCode(System.IO.BinaryWriter binwriter)
        {
            binwriter.Write(_msCodeStream.ToArray());
        }

        public PELTELOR.ElreVia.Core.LanguageModel.IDataLocation Location
        {
            get
            {
                return _dataloc;
            }
            set
            {
                _dataloc = value;
            }
        }

        /// <summary>
        /// Byte length of the generated stream, including delay-slot NOPs. Unlike
        /// GetCode(BinaryWriter), this returns the stream itself, so the caller sees its current
        /// position.
        /// </summary>
        public Int32 CodeSize
        {
            get { return (Int32)(_msCodeStream.Length); }
        }

        public System.IO.Stream GetCode()
        {
            return _msCodeStream;
        }
	    //Member of PELTELOR.ElreVia.Core.LanguageModel.ICompiledCode2 - end

        //Member of PELTELOR.ElreVia.Core.LanguageModel.ICompiledCode3 - start
        public Int32 AppendEntry(CompiledCodeEntry entry)
        {
            if (_BreakpointToAdd != null && entry.IsInstruction())
            {
                entry.Breakpoint = _BreakpointToAdd;
                _BreakpointToAdd = null;
            }
            _alCompiledEntries.Add(entry);
            return (_alCompiledEntries.Count - 1);
        }

        /// <summary>
        /// Binds the label to the most recently appended entry, so at least one entry must already
        /// exist. Branch distances are measured to the end of that entry, which is where the entry
        /// after it starts. If the label already exists, for example from an earlier UseLabel, it
        /// is marked defined and its index is overwritten.
        /// </summary>
        public string DefineLabel(string stLabel)
        {
            _codeTI.Assert(_alCompiledEntries.Count > 0, "Resolve labels");
            Label lab = FindLabel(stLabel);
            if (lab == null)
            {   
                lab = new Label(stLabel, _alCompiledEntries.Count - 1, true);
                _htLabels.Add(stLabel, lab);
                return stLabel;
            }
            lab.Defined = true;
            lab.InstructionIndex = (_alCompiledEntries.Count - 1);
            return stLabel;
        }

        /// <summary>
        /// Records the most recently appended entry as a user of the label.
        /// OptimizeJumpInstructions asserts that this entry is a BranchInstruction, so it should be
        /// called right after the branch is appended. An unknown label is created undefined with
        /// index -1, and DefineLabel completes it later.
        /// </summary>
        public string UseLabel(string stLabel)
        {
            _codeTI.Assert(_alCompiledEntries.Count > 0, "Resolve labels");
            Label lab = FindLabel(stLabel);
            if (lab == null)
            {
                lab = new Label(stLabel, -1, false);
                lab.AddUsage(_alCompiledEntries.Count - 1);
                _htLabels.Add(stLabel, lab);
                return stLabel;
            }
            lab.AddUsage(_alCompiledEntries.Count - 1);
            return stLabel;
        }

        /// <summary>
        /// Creates a breakpoint for the expression, using the call-specific form when the
        /// expression is an ICallExpression2. The breakpoint is only stored here and is attached to
        /// the next instruction appended.
        /// </summary>
        public void DefineBreakpoint(PELTELOR.ElreVia.Core.LanguageModel.IExprement expr)
        {
            if (expr is PELTELOR.ElreVia.Core.LanguageModel.ICallExpression2)
            {
                _BreakpointToAdd = (expr as PELTELOR.ElreVia.Core.LanguageModel.ICallExpression2).SetCallBreakpoint(0, 0);
            }
            else
            {
                _BreakpointToAdd = _adapter.SetBreakpoint(expr, 0, 0);
            }
        }
        //Member of PELTELOR.ElreVia.Core.LanguageModel.ICompiledCode3 - end
        #endregion

        #region Method generation
        private void OptimizeJumpInstructions()
        {
            ICollection<Label> colLabels = this._htLabels.Values;
            bool bOptimize;
            do
            {
                bOptimize = false;

                foreach (Label lab in colLabels)
                {
                    Int32[] aiUsages = lab.Usages;
                    Int32 iIndexDefinition = lab.InstructionIndex;
                    for (Int32 i = 0; i < aiUsages.Length; i++)
                    {
                        BranchInstruction bi = (_alCompiledEntries[aiUsages[i]] as BranchInstruction);
                        _codeTI.Assert(bi != null, "Invalid label");
                        // Distance is computed from the current sizes, so it already reflects any
                        // branch shortened earlier in this pass.
                        Int32 iDistance = this.GetDistance(iIndexDefinition, aiUsages[i]);
                        if (!bi.ShortBranch && BranchInstruction.IsShort(iDistance))
                        {
                            bi.ShortBranch = true;
                            bOptimize = true;
                        }
                    }
                }
            } while (bOptimize);
        }

        /// <summary>
        /// Removes one delay-slot NOP from an FPU instruction when the next instruction is not an
        /// FPU instruction. For example, an FPU instruction with 2 delay slots followed by an
        /// integer instruction ends up with 1 slot, which makes it 2 bytes shorter. A later FPU
        /// instruction replaces the remembered one, and after a reduction nothing is remembered
        /// until the next FPU instruction.
        /// </summary>
        private void OptimizeNOPs()
        {
            CompiledCodeEntry cceLast = null;
            foreach (CompiledCodeEntry cce in _alCompiledEntries)
            {
                if (cce.IsInstruction())
                {
                    if (cceLast != null && !cce.IsFPUInstruction())
                    {
                        if (cceLast.DelaySlots > 0)
                        {
                            //last instruction was a FPU/VCU instruction and this one is no FPU an we had some delayslots
                            cceLast.DelaySlots--;
                            cceLast = null;
                        }
                    }
                    if (cce.IsFPUInstruction())
                    {
                        //cce is the new last instruction
                        cceLast = cce;
                    }
                }
            }
        }

        /// <summary>
        /// The order matters. Delay-slot removal changes entry sizes, branch shortening depends on
        /// those sizes, and resolution encodes the final distances, so each step must see the
        /// results of the one before. The stream and relocation list are rebuilt from scratch on
        /// every call.
        /// </summary>
        public void Generate(PELTELOR.ElreVia.Core.LanguageModel.ICompiledPOU cpou, bool bKeepCodeList)
        {

            if (_codeTI.FPU)
            {
                OptimizeNOPs();
            }
            OptimizeJumpInstructions();
            ResolveReferences();

            UInt32 uiCodePosition = 0;
            _rlRelocationList = new RelocationList();
            _msCodeStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(_msCodeStream);

            PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint bp;
            foreach (CompiledCodeEntry cce in _alCompiledEntries)
            {
                // A negative delay-slot count would give a wrong CodeSize. In that case generation
                // stops after the assertion, with the stream only partly written and the entry
                // list left in place.
                if (cce.DelaySlots < 0)
                {
                    _codeTI.Assert(false, "Invalid delay slots");
                    return;
                }
                cce.WriteCode(bw);

                // Relocations and breakpoint offsets use the byte position where this entry
                // starts, which is the running sum of all earlier CodeSize values.
                cce.AddRelocation(_rlRelocationList, (Int32)uiCodePosition);
                bp = cce.Breakpoint;
                if (bp != null)
                {
                    bp.Offset = (Int32)uiCodePosition;
                    // Successors are added after Offset is set. They are positions after this
                    // entry, computed from the same start position.
                    cce.AddBreakpointSuccessors((Int32)uiCodePosition);
                }
                uiCodePosition += cce.CodeSize;
                if (cce.ErrorMessage != null)
                {
                    cpou.ParseTree.AddError(cce.ErrorMessage);
                }
            }
            bw.Flush();
            _msCodeStream.Flush();

            // When the list is not kept, the entries and labels are released after generation.
            // After that, index-based helpers such as GetOffset, GetDistance and GetEntry can no
            // longer be used.
            if (!bKeepCodeList)
            {
                ClearListEntries();
            }
        }

        public void ClearListEntries()
        {
            _alCompiledEntries.Clear();
            _alCompiledEntries = null;
            _htLabels.Clear();
            _htLabels = null;
        }

        /// <summary>
        /// Byte offset of entry iIndex, found by summing the sizes of all entries before it. With
        /// sizes 2, 4 and 2, GetOffset(2) returns 6.
        /// </summary>
        public Int32 GetOffset(Int32 iIndex)
        {
            Int32 iOffset = 0;
            for (Int32 i = 0; i < iIndex; i++)
            {
                CompiledCodeEntry cce = _alCompiledEntries[i];
                iOffset += (Int32)(cce.CodeSize);
            }
            return iOffset;
        }

        /// <summary>
        /// Byte distance from the end of the using entry to the end of the defining entry, that is,
        /// to the start of the entry after the label. If the label comes later (definition 5, usage
        /// 2), it sums entries 3 to 5 and the result is positive. If the label comes earlier
        /// (definition 2, usage 5), it sums entries 3 to 5, which includes the branch itself, and
        /// negates the total.
        /// </summary>
        public Int32 GetDistance(Int32 iDefinition, Int32 iUsage)
        {
            bool bForward = false;
            Int32 iStart = iUsage;
            Int32 iEnd = iDefinition;
            if (iUsage > iDefinition)
            {
                bForward = true;
                iStart = iDefinition;
                iEnd = iUsage;
            }
            Int32 nDistance = 0;
            for (Int32 i = iStart + 1; i <= iEnd; i++)
            {
                CompiledCodeEntry cce = _alCompiledEntries[i];
                nDistance += (Int32)cce.CodeSize;
            }

            if(bForward)
            {
                nDistance *= -1;
            }

            return nDistance;
        }

        public CompiledCodeEntry GetEntry(Int32 i)
        {
            return _alCompiledEntries[i];
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers affect generation.
        /// </summary>
        public List<CompiledCodeEntry> Instructions
        {
            get
            {
                return _alCompiledEntries;
            }
        }

        public Dictionary<string, Label> Labels
        {
            get
            {
                return _htLabels;
            }
        }

        private Label FindLabel(string stLabel)
        {
            if (_htLabels.ContainsKey(stLabel) == true)
            {
                return _htLabels[stLabel];
            }
            return null;
        }

        /// <summary>
        /// Go through all labels and resolve every usage position 
        /// </summary>
        private void ResolveReferences()
        {
            ICollection<Label> colLabels = this._htLabels.Values;
            foreach (Label lab in colLabels)
            {
                if (lab.Defined == false)
                {
                    string stMessage = String.Format("Label '{0}' not defined", lab.LabelString);
                    _codeTI.Assert(false, stMessage);
                }
                Int32[] aiUsages = lab.Usages;
                Int32 iIndexDefinition = lab.InstructionIndex;
                for (int i = 0; i < aiUsages.Length; i++)
                {
                    Int32 iDistance = this.GetDistance(iIndexDefinition, aiUsages[i]);
                    CompiledCodeEntry cce = _alCompiledEntries[aiUsages[i]];
                    if (cce.CodeSize > 0 && false == cce.ResolveLabel(iDistance, lab.LabelString, this._codeTI))
                    {
                        string stMessage = String.Format("Unable to resolve label '{0}'", lab.LabelString);
                        _codeTI.Assert(false, stMessage);
                    }
                }
            }
        }
        #endregion
    }

    #region CompiledCode reprsentation
    /// <summary>
    /// One unit of generated code. CodeSize must equal the number of bytes WriteCode emits, because
    /// offsets, distances and relocation positions are all derived from CodeSize.
    /// </summary>
    public abstract class CompiledCodeEntry
    {
        public abstract UInt32 CodeSize { get; }
        public abstract void WriteCode(System.IO.BinaryWriter bw);
        public abstract bool Disassemble(UInt32 uiInstructionAddress, StringBuilder sb, CodeTI codeGen);
        public abstract bool IsInstruction();
        public abstract bool IsFPUInstruction();
        /// <summary>
        /// Number of 2-byte NOPs written after the instruction. Signed, so that OptimizeNOPs
        /// decrements can be checked for going below zero.
        /// </summary>
        public abstract SByte DelaySlots { get; set; }
        public abstract bool ResolveLabel(Int32 nDistance, string stLabel, CodeTI codeTI);
        public abstract void AddRelocation(RelocationList rl, Int32 nCurrentOffset);
        public abstract void AddBreakpointSuccessors(Int32 nCurrentOffset);
        public abstract PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint Breakpoint { get; set; }
        public abstract string ErrorMessage { get; }
    }

    /// <summary>
    /// Single 16-bit instruction followed by DelaySlots NOP words. With 3 delay slots, CodeSize is
    /// 2 + 6 = 8 bytes.
    /// </summary>
    public class Instruction16 : CompiledCodeEntry
    {
        private UInt16 _usInstruction;
        private PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint _Breakpoint;
        private bool _bFPUInstruction;
        private SByte _byDelaySlots;

        public Instruction16(UInt16 usInstruction)
        {
            _usInstruction = usInstruction;
        }

        public override UInt32 CodeSize
        {
            get {return 2 + ((UInt32)(_byDelaySlots * 2));}
        }

        public override void WriteCode(System.IO.BinaryWriter bw)
        {
            //dump instruction
            bw.Write(_usInstruction);

            //dump delay slots
            for (int i = 0; i < _byDelaySlots; ++i)
            {
                bw.Write(CPUTIC28x.s_usNOP);
            }
        }

        public override bool Disassemble(UInt32 uiInstructionAddress, StringBuilder sb, CodeTI codeGen)
        {
            // The main instruction is marked in the listing when a breakpoint is attached. The NOP
            // lines that follow never are.
            bool bValid = TIC28xDisassembler16.DisassembleInstruction(_usInstruction, uiInstructionAddress, (_Breakpoint != null) ? true : false, sb, codeGen);

            //dump delay slots
            for (int i = 0; i < _byDelaySlots; ++i)
            {
                // Each NOP address is 2 bytes past the previous word, starting right after the
                // 2-byte instruction.
                uiInstructionAddress += 2;
                sb.Append("\r\n");
                bValid &= TIC28xDisassembler16.DisassembleInstruction(CPUTIC28x.s_usNOP, uiInstructionAddress, false, sb, codeGen);
            }
            return bValid;
        }

        public override bool IsInstruction()
        {
            return true;
        }

        public override bool IsFPUInstruction()
        {
            return _bFPUInstruction;
        }

        public override SByte DelaySlots
        {
            get { return _byDelaySlots; }
            set { _byDelaySlots = value; }
        }

        /// <summary>
        /// No label field can be patched, so returning false makes ResolveReferences report any
        /// label used on this entry.
        /// </summary>
        public override bool ResolveLabel(Int32 nDistance, string stLabel, CodeTI codeTI)
        {
            return false;
        }

        public override void AddRelocation(RelocationList rl, Int32 nCurrentOffset)
        {
        }

        public override void AddBreakpointSuccessors(Int32 nCurrentOffset)
        {
            System.Diagnostics.Debug.Assert(_Breakpoint != null, "No breakpoint");
            // The only successor is the position right after the instruction and its delay-slot
            // NOPs.
            _Breakpoint.AddAssemblySuccessor(nCurrentOffset + (Int32)(this.CodeSize));
        }

        public override PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint Breakpoint
        {
            get
            {
                return _Breakpoint;
            }
            set
            {
                _Breakpoint = value;
            }
        }

        public override string ErrorMessage
        {
            get { return null; }
        }

        /// <summary>
        /// Set by the code generator. It is read by IsFPUInstruction, which controls how
        /// OptimizeNOPs treats this instruction.
        /// </summary>
        public bool bFPUInstruction
        {
            set { _bFPUInstruction = value; }
            get { return _bFPUInstruction; }
        }
    }

    /// <summary>
    /// 32-bit instruction that can also carry delay-slot NOPs and a relocation area. CodeSize is 4
    /// bytes plus 2 per delay slot.
    /// </summary>
    public class Instruction32 : CompiledCodeEntry
    {
        private UInt32 _uiInstruction;
        private PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint _Breakpoint;
        /// <summary>
        /// Relocation area index. -1 means the instruction carries no relocation.
        /// </summary>
        private Int32 _iArea = -1;
        private SByte _byDelaySlots;
        private bool _bFPUInstruction;
        /// <summary>
        /// Extra bytes added to the breakpoint successor position, beyond the end of this entry.
        /// </summary>
        private Byte _byBPSuccessorDisplacement;

        public Instruction32(UInt32 uiInstruction)
        {
            _uiInstruction = uiInstruction;
        }

        public override UInt32 CodeSize
        {
            get {  return 4 + ((UInt32)(_byDelaySlots * 2)); }
        }

        public override void WriteCode(System.IO.BinaryWriter bw)
        {
            //Dump instruction
            UInt32 wr = _uiInstruction << 16;
            // Swaps the two 16-bit halves so that the little-endian writer emits the high word
            // first. For 0x12345678, the bytes written are 34 12 78 56.
            wr |= _uiInstruction >> 16;
            bw.Write(wr);
            
            //dump delay slots
            for (int i = 0; i < _byDelaySlots; ++i)
            {
                bw.Write(CPUTIC28x.s_usNOP);
            }
        }

        public override bool Disassemble(UInt32 uiInstructionAddress, StringBuilder sb, CodeTI codeGen)
        {
            bool bValid = TIC28xDisassembler32.DisassembleInstruction(_uiInstruction, uiInstructionAddress, (_Breakpoint != null) ? true : false, sb, codeGen);
            // The delay-slot NOP addresses start right after the 4-byte instruction and step by 2.
            uiInstructionAddress += 4;

            //dump delay slots
            for (int i = 0; i < _byDelaySlots; ++i)
            {
                sb.Append("\r\n");
                bValid &= TIC28xDisassembler16.DisassembleInstruction(CPUTIC28x.s_usNOP, uiInstructionAddress, false, sb, codeGen);
                uiInstructionAddress += 2;
            }
            return bValid;
        }

        public override bool IsInstruction()
        {
            return true;
        }

        public override bool IsFPUInstruction()
        {
            return _bFPUInstruction;
        }

        public override SByte DelaySlots
        {
            get { return _byDelaySlots; }
            set { _byDelaySlots = value; }
        }

        public override bool ResolveLabel(Int32 nDistance, string stLabel, CodeTI codeTI)
        {
            return false;
        }

        /// <summary>
        /// Records the relocation at the entry's start offset, but only when SetRelocation was
        /// given a non-negative area.
        /// </summary>
        public override void AddRelocation(RelocationList rl, Int32 nCurrentOffset)
        {
            if (_iArea >= 0)
            {
                rl.AddRelocation(_iArea, nCurrentOffset);
            }
        }

        public override void AddBreakpointSuccessors(Int32 nCurrentOffset)
        {
            System.Diagnostics.Debug.Assert(_Breakpoint != null, "No breakpoint");
            // Successor equals the end of the entry plus the displacement set by
            // SuccessorDisplacement. For an offset of 10, a CodeSize of 4 and a displacement of 2,
            // the successor is 16.
            _Breakpoint.AddAssemblySuccessor(nCurrentOffset + (Int32)(this.CodeSize) + (Int32)(_byBPSuccessorDisplacement));
        }

        public override PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint Breakpoint
        {
            get
            {
                return _Breakpoint;
            }
            set
            {
                _Breakpoint = value;
            }
        }

        public override string ErrorMessage
        {
            get { return null; }
        }

        public void SetRelocation(int iArea)
        {
            _iArea = iArea;
        }

        public bool bFPUInstruction
        {
            set { _bFPUInstruction = value; }
            get { return _bFPUInstruction; }
        }

        public Byte SuccessorDisplacement { set { _byBPSuccessorDisplacement = value; } }
    }

    /// <summary>
    /// Label-targeted branch whose encoding waits until ResolveLabel. It is 4 bytes long, or 2 once
    /// OptimizeJumpInstructions marks it short, and it never has delay slots.
    /// </summary>
    public class BranchInstruction : CompiledCodeEntry
    {
        private PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint _Breakpoint;
        private UInt32 _uiInstruction;
        private bool _bShort;
        private TICondition _condition = TICondition.VOID;
        /// <summary>
        /// Byte distance stored by ResolveLabel, which AddBreakpointSuccessors uses to find the
        /// branch target. It keeps Int32.MaxValue until the label is resolved.
        /// </summary>
        private Int32 _nDistance = Int32.MaxValue;

        public BranchInstruction(TICondition condition)
        {
            _condition = condition;
        }

        public override UInt32 CodeSize
        {
            get 
            {
                if (_bShort)
                {
                    return 2;
                }
                return 4;
            }
        }

        public override void WriteCode(System.IO.BinaryWriter bw)
        {
            if (_bShort)
            {
                // The short form writes only the low 16 bits of the encoded instruction.
                bw.Write((UInt16)_uiInstruction);
            }
            else
            {
                UInt32 wr = _uiInstruction << 16;
                wr |= _uiInstruction >> 16;
                bw.Write(wr);
            }
        }

        public override bool Disassemble(UInt32 uiInstructionAddress, StringBuilder sb, CodeTI codeGen)
        {
            if (_bShort)
            {
                return TIC28xDisassembler16.DisassembleInstruction((UInt16)_uiInstruction, uiInstructionAddress, (_Breakpoint != null) ? true : false, sb, codeGen);
            }
            return TIC28xDisassembler32.DisassembleInstruction(_uiInstruction, uiInstructionAddress, (_Breakpoint != null) ? true : false, sb, codeGen);
        }

        public override bool IsInstruction()
        {
            return true;
        }

        public override bool IsFPUInstruction()
        {
            return false;
        }

        public override SByte DelaySlots
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// The distance must be even, because code is addressed in 16-bit words. The short form
        /// encodes distance/2+1 in a signed byte, so 10 bytes becomes 6. The long form encodes
        /// distance/2+2 in a signed 16-bit value, so -100 becomes -48.
        /// </summary>
        public override bool ResolveLabel(Int32 nDistance, string stLabel, CodeTI codeTI)
        {
            if ((nDistance % 2) != 0)
            {
                return false;
            }
            _nDistance = nDistance;
            if (_bShort == true)
            {
                nDistance = nDistance / 2 + 1;
                if ((nDistance > 127) || (nDistance < -128))
                {
                    return false;
                }
                _uiInstruction = CPUTIC28x.MakeShortBranch(_condition, (SByte)nDistance);
            }
            else
            {
                nDistance = (nDistance / 2) + 2;
                if ((nDistance > 32767) || (nDistance < -32768))
                {
                    // When the distance is too long, an error is recorded and true is still
                    // returned, so ResolveReferences raises no second assertion. The instruction
                    // is then left unencoded.
                    string stMessage = CodeTI.I18N("JumpDistanceTooLong");
                    codeTI.AddErrorMessage(stMessage);
                    return true;
                }
                _uiInstruction = CPUTIC28x.MakeLongBranch(_condition, (Int16)nDistance);
            }
            return true;
        }

        public override void AddRelocation(RelocationList rl, Int32 nCurrentOffset) { }

        public override void AddBreakpointSuccessors(Int32 nCurrentOffset)
        {
            System.Diagnostics.Debug.Assert(this.Breakpoint != null, "No breakpoint position");
            // A conditional branch can fall through, so the next entry is a successor. Every
            // branch also has its target, which is the end of the branch plus the resolved
            // distance.
            if (_condition != TICondition.UNC)
            {
                _Breakpoint.AddAssemblySuccessor(nCurrentOffset + (Int32)(this.CodeSize));
            }
            _Breakpoint.AddAssemblySuccessor(nCurrentOffset + (Int32)(this.CodeSize) + _nDistance);
        }

        public override PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint Breakpoint
        {
            get
            {
                return _Breakpoint;
            }
            set
            {
                _Breakpoint = value;
            }
        }

        public override string ErrorMessage
        {
            get { return null; }
        }

        public bool ShortBranch
        {
            get { return _bShort; }
            set { _bShort = value; }
        }

        /// <summary>
        /// Range check used when deciding whether to shorten a branch. It applies the long-form
        /// word count, distance/2+2, against the signed-byte range. A distance of 20 gives 12, so
        /// the branch counts as short.
        /// </summary>
        public static bool IsShort(Int32 nDistance)
        {
            nDistance = (nDistance / 2) + 2;
            if ((nDistance > 127) || (nDistance < -128))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Groups several entries so that they are appended, labelled and sized as one list entry. Its
    /// size, bytes and listing are the concatenation of its children, in the order they were added.
    /// </summary>
    public class MultipleInstruction : CompiledCodeEntry
    {
        private List<CompiledCodeEntry> _cceList = new List<CompiledCodeEntry>();
        public MultipleInstruction()
        {
        }

        /// <summary>
        /// Summed on every call, so it reflects any later change to a child's delay slots or branch
        /// form.
        /// </summary>
        public override UInt32 CodeSize
        {
            get 
            {
                UInt32 ui = 0;
                foreach (CompiledCodeEntry cce in _cceList)
                {
                    ui += cce.CodeSize;
                }
                return ui;
            }
        }

        public override void WriteCode(System.IO.BinaryWriter bw)
        {
            foreach (CompiledCodeEntry cce in _cceList)
            {
                cce.WriteCode(bw);
            }
        }

        public override bool Disassemble(UInt32 uiInstructionAddress, StringBuilder sb, CodeTI codeGen)
        {
            bool bValid = true;
            for (int i = 0; i < _cceList.Count; ++i)
            {
                CompiledCodeEntry cce =  _cceList[ i ];
                bValid &= cce.Disassemble(uiInstructionAddress, sb, codeGen);
                if (i != _cceList.Count -1)
                {
                    sb.Append("\r\n");
                }
                uiInstructionAddress += cce.CodeSize;
            }
            return bValid;
        }

        public override bool IsInstruction()
        {
            return true;
        }

        public override bool IsFPUInstruction()
        {
            return false;
        }

        public override SByte DelaySlots
        {
            get { return 0; }
            set { }
        }

        public override bool ResolveLabel(Int32 nDistance, string stLabel, CodeTI codeTI)
        {
            return false;
        }

        public override void AddRelocation(RelocationList rl, Int32 nCurrentOffset)
        {
        }

        public override void AddBreakpointSuccessors(Int32 nCurrentOffset)
        {
        }

        /// <summary>
        /// A breakpoint is never held here, so Generate never sets an offset for a group. Assigning
        /// one triggers a debug assertion.
        /// </summary>
        public override PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint Breakpoint
        {
            get
            {
                return null;
            }
            set 
            {
                System.Diagnostics.Debug.Assert(false);
            }
        }

        public override string ErrorMessage
        {
            get { return null; }
        }

        public void Add(CompiledCodeEntry cce)
        {
            _cceList.Add(cce);
        }
    }
    #endregion
}
