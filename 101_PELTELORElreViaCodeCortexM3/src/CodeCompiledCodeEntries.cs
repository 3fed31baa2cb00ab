/*
 * Models each piece of emitted Cortex-M3 code as an entry that reports its byte size, writes its
 * bytes, lists relocations, resolves label distances, supplies breakpoint successor addresses and
 * prints itself for a disassembly listing. Plain 16- and 32-bit instructions emit a fixed pattern.
 * Branch entries re-encode themselves through the backend once a label distance passes their range
 * check. Jump tables store one 4-byte offset per value in an inclusive range. Constant tables
 * place a skip branch and a padding halfword before their constants and grow toward lower
 * addresses, recomputing each entry's Offset whenever the start address changes; text entries
 * occupy no bytes and only add listing lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.IO;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeCortexM3
{
    /// <summary>
    /// 16 Bit instruction
    /// </summary>
    public class Instruction16 : ICortexCompiledCodeEntry {
        /// <summary>
        /// 2 byte instruction
        /// </summary>
        protected ushort _usInstruction;

        /// <summary>
        /// breakpoint
        /// </summary>
        private IBreakpoint m_Breakpoint = null;

        /// <summary>
        /// constant table entry
        /// </summary>
        private ConstantTableEntry _cte;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="usInstruction">pattern for the 16 bit instruction</param>
        public Instruction16(ushort usInstruction) {
            _usInstruction = usInstruction;
        }
        #region IRiscCompiledCodeEntry Members

        /// <summary>
        /// Get size
        /// </summary>
        public uint CodeSize {
            get {
                // Fixed at 2 bytes; callers add it to an entry's offset to get the next address,
                // as AddBreakpointSuccessors below does.
                return 2;
            }
        }

        public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd) {
            // BinaryWriter stores the halfword low byte first; the MotorolaByteOrder option
            // applied to constant entries is not consulted here.
            bw.Write(_usInstruction);
        }

        public bool IsInstruction() {
            return true;
        }

        public IBreakpoint Breakpoint {
            get {
                return m_Breakpoint;
            }
            set {
                m_Breakpoint = value;
            }
        }

        /// <summary>
        /// Must be overload if there can be a label.
        /// </summary>
        public virtual bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd) {
            // A plain instruction holds no label, so every resolve request reports false; branch
            // subclasses override this to re-encode themselves.
            return false;
        }

        public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset) {
        }

        /// <summary>
        /// The only successor of a non-branch instruction is the next one: at offset 0x10 the
        /// successor is 0x12.
        /// </summary>
        public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc) {
            // A breakpoint must be attached before this is called, since the next line
            // dereferences it.
            System.Diagnostics.Debug.Assert(!(Breakpoint == null), "No breakpoint position");
            Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
        }

        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd) {
            // Two-character marker column, blank or BP, so listing columns line up whether or not
            // a breakpoint is attached.
            string stBp = "  ";
            if (Breakpoint != null) {
                stBp = "BP";
            }
            // Prints the address as 8 hex digits, the marker, then the raw halfword as 4 hex
            // digits, followed by the decoded text.
            sb.AppendFormat("{0:X8} {1} {2:X4}:    \t", uiStartAddress, stBp, _usInstruction);
            return Disassembler16.DisassembleInstruction(_usInstruction, uiStartAddress, sb);
        }

        public string ErrorMessage {
            get {
                // Null signals that this entry carries no error text.
                return null;
            }
        }

        #endregion

        /// <summary>
        /// the 16 bit instruction
        /// </summary>
        public ushort Instruction {
            get {
                return _usInstruction;
            }
            // Lets a caller patch the encoding; WriteCode emits whatever value is stored when it
            // runs.
            set {
                _usInstruction = value;
            }
        }

        /// <summary>
        /// the 16 bit instruction
        /// </summary>
        public virtual InstructionType InstrType {
            get {
                return InstructionType.NORMALINSTRUCTION16;
            }
        }

        /// <summary>
        /// Constant table entry
        /// </summary>
        public ConstantTableEntry cte {
            // Only stored and returned; no member of this class reads it.
            get {
                return _cte;
            }
            set {
                _cte = value;
            }
        }
    }

    /// <summary>
    /// 32 Bit instruction
    /// </summary>
    public class Instruction32 : ICortexCompiledCodeEntry {
        /// <summary>
        /// 4 byte instruction
        /// </summary>
        protected uint _uiInstruction;

        /// <summary>
        /// breakpoint
        /// </summary>
        private IBreakpoint m_Breakpoint = null;

        /// <summary>
        /// constant table entry
        /// </summary>
        private ConstantTableEntry _cte;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="uiInstruction">pattern for the 32 bit instruction</param>
        public Instruction32(uint uiInstruction) {
            _uiInstruction = uiInstruction;
        }

        /// <summary>
        /// Get size
        /// </summary>
        public uint CodeSize {
            get {
                // Fixed at 4 bytes, so successors and later offsets step by 4.
                return 4;
            }
        }

        public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd) {
            // The upper halfword is written first, then the lower, each low byte first: 0x12345678
            // becomes the bytes 34 12 78 56.
            bw.Write((ushort)(_uiInstruction >> 16));
            bw.Write((ushort)_uiInstruction);
        }

        public bool IsInstruction() {
            return true;
        }

        public IBreakpoint Breakpoint {
            get {
                return m_Breakpoint;
            }
            set {
                m_Breakpoint = value;
            }
        }

        /// <summary>
        /// Must be overload if there can be a label.
        /// </summary>
        public virtual bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd) {
            // Same as the 16-bit form: only branch subclasses can accept a label.
            return false;
        }

        public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset) {
        }

        public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc) {
            System.Diagnostics.Debug.Assert(!(Breakpoint == null), "No breakpoint position");
            // Successor is the next instruction, 4 bytes on: offset 0x20 gives 0x24.
            Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
        }

        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd) {
            string stBp = "  ";
            if (Breakpoint != null) {
                stBp = "BP";
            }
            // Swaps the two halfwords for display only: 0x12345678 prints as 56781234, while the
            // disassembler below still receives the unswapped value.
            uint uiDisInstruction = (uint)_uiInstruction >> 16 | (uint)_uiInstruction << 16;
            sb.AppendFormat("{0:X8} {1} {2:X8}:\t", uiStartAddress, stBp, uiDisInstruction);
            return Disassembler32.DisassembleInstruction(_uiInstruction, uiStartAddress, sb);
        }

        public string ErrorMessage { 
            get {
                return null;
            }
        }

        /// <summary>
        /// the 32 bit instruction
        /// </summary>
        public uint Instruction {
            get {
                return _uiInstruction;
            }
            set {
                _uiInstruction = value;
            }
        }

        /// <summary>
        /// Constant table entry
        /// </summary>
        public ConstantTableEntry cte {
            get {
                return _cte;
            }
            set {
                _cte = value;
            }
        }

        /// <summary>
        /// the 32 bit instruction
        /// </summary>
        public virtual InstructionType InstrType {
            get { 
                return InstructionType.NORMALINSTRUCTION32; 
            }
        }

        /// <summary>
        /// checks whether the out of an instruction is valid
        /// </summary>
        public bool UpToDate { 
            // Constant true; nothing in this class makes the encoding stale.
            get {
                return true;
            }
        }

    }

    /// <summary>
    /// 32 bit branch instruction
    /// </summary>
    public class BranchInstruction32 : Instruction32 {
        /// <summary>
        /// offset to branch to
        /// </summary>
        private int _nDistance = int.MinValue;

        /// <summary>
        /// condition
        /// </summary>
        private Condition _condition = Condition.AL;

        /// <summary>
        /// constructor
        /// </summary>
        public BranchInstruction32(uint uiInstruction, Condition condition)
            : base(uiInstruction) {
            _condition = condition;
        }

        /// <summary>
        /// Resolve the destination label by the given distance
        /// </summary>
        public override bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd) {
            // Unconditional branches accept -16777216..16777214 and conditional ones
            // -1048576..1048574; an out-of-range distance returns false and leaves both the stored
            // distance and the encoding unchanged.
            if (!IsConditional()) {
                if ((nDistance < -16777216) || (nDistance > 16777214)) {
                    return false;
                }
            } else {
                if ((nDistance < -1048576) || (nDistance > 1048574)) {
                    return false;
                }
            }
            // AddBreakpointSuccessors reads this stored distance, so a successful resolve has to
            // come first.
            _nDistance = nDistance;
            // The backend has to be a CodeCortexM3; any other IRiscBackEnd makes the cast throw
            // InvalidCastException.
            CodeCortexM3 cortexBackend = (CodeCortexM3)BackEnd;
            // The whole instruction is rebuilt from condition and distance, replacing the pattern
            // passed to the constructor.
            _uiInstruction = cortexBackend.MakeBranchInstruction(_condition, _nDistance, false);
            return true;
        }

        /// <summary>
        /// Adds succsessors for breakpoint addresses
        /// </summary>
        public override void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc) {
            System.Diagnostics.Debug.Assert(!(Breakpoint == null), "No breakpoint position");
            // A conditional branch can fall through, so both the next address and the target
            // count: at offset 0x100 with distance 0x20 they are 0x104 and 0x124; an unconditional
            // branch adds only 0x124.
            if (IsConditional()) {
                Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
            }
            Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize + _nDistance);
        }

        /// <summary>
        /// Get branch condition
        /// </summary>
        public Condition GetCondition() {
            return _condition;
        }

        /// <summary>
        /// true if the instruction is conditional
        /// </summary>
        public bool IsConditional() {
            // Only AL counts as unconditional; every other condition makes the branch conditional
            // and narrows its accepted range.
            if (_condition == Condition.AL) {
                return false;
            } else {
                return true;
            }
        }

        public override InstructionType InstrType {
            // Reported instead of NORMALINSTRUCTION32, so callers that read InstrType can tell
            // branch entries apart from plain ones.
            get { return InstructionType.BRANCHINSTRUCTION32; }
        }
    }

    /// <summary>
    /// 16 bit branch instruction
    /// </summary>
    public class BranchInstruction16 : Instruction16 {
        /// <summary>
        /// offset to branch to
        /// </summary>
        private int _nDistance = int.MinValue;

        /// <summary>
        /// condition
        /// </summary>
        private Condition _condition = Condition.AL;

        /// <summary>
        /// constructor
        /// </summary>
        public BranchInstruction16(ushort usInstruction, Condition condition)
            : base(usInstruction) {
            _condition = condition;
        }

        /// <summary>
        /// Resolve the destination label by the given distance
        /// </summary>
        public override bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd) {
            // The same static check callers can run beforehand; on failure neither the distance
            // nor the encoding is touched.
            if (!IsAdequateDistance(_condition, nDistance)) {
                return false;
            }

            _nDistance = nDistance;
            CodeCortexM3 cortexBackend = (CodeCortexM3)BackEnd;
            // The 16-bit encoding comes from the backend's m_16Bit helper rather than the 32-bit
            // maker used by BranchInstruction32.
            _usInstruction = cortexBackend.m_16Bit.MakeBranchInstruction(_condition, _nDistance);
            return true;
        }

        /// <summary>
        /// Adds succsessors for breakpoint addresses
        /// </summary>
        public override void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc) {
            // Same successor rule as the 32-bit branch: the fall-through only when conditional,
            // plus the target, the distance after the branch's end.
            System.Diagnostics.Debug.Assert(!(Breakpoint == null), "No breakpoint position");
            if (IsConditional()) {
                Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
            }
            // The target is the end of the branch plus the distance: offset 0x40 with distance -8
            // gives 0x42 - 8 = 0x3A.
            Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize + _nDistance);
        }

        /// <summary>
        /// checks weather the branch is adequat with the current jump distance
        /// </summary>
        /// <param name="cond">the condition</param>
        /// <param name="nDistance">the distance</param>
        /// <returns></returns>
        public static bool IsAdequateDistance(Condition cond, int nDistance) {
            // Unconditional 16-bit branches reach -2048..2046 bytes from the PC, conditional ones
            // only -256..254. The distance counts from the end of the branch, 2 bytes before the
            // PC, so its lower bounds are -2046 and -254.
            if (cond == Condition.AL) {
                if (nDistance < -2046 || nDistance > 2046)
                    return false;
            } else {
                // A distance of 300 fails here for any condition other than AL, although it would
                // pass the unconditional range above.
                if (nDistance < -254 || nDistance > 254)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// true if the instruction is conditional
        /// </summary>
        public bool IsConditional() {
            // Decides both the range check and whether a fall-through successor is added.
            if (this._condition == Condition.AL) {
                return false;
            } else {
                return true;
            }
        }

        public override InstructionType InstrType {
            get { return InstructionType.BRANCHINSTRUCTION16; }
        }
    }

    /// <summary>
    /// jumptable
    /// </summary>
    public class JumpTable : IRiscJumpTable, ICortexCompiledCodeEntry {
        /// <summary>
        /// start index
        /// </summary>
        long m_lStart;

        /// <summary>
        /// end index
        /// </summary>
        long m_lEnd;

        /// <summary>
        /// typeclass
        /// </summary>
        TypeClass m_tc = TypeClass.VOID;

        /// <summary>
        /// labels
        /// </summary>
        string[] m_arLabels;

        /// <summary>
        /// offsets
        /// </summary>
        int[] m_arOffsets;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="tc">typeclass</param>
        public JumpTable(TypeClass tc, long lStart, long lEnd) {
            m_tc = tc;
            m_lStart = lStart;
            m_lEnd = lEnd;
            // One slot per value in the inclusive range: start 3 and end 7 give 5 slots. Labels
            // start out null and offsets start at 0.
            m_arLabels = new String[m_lEnd - m_lStart + 1];
            m_arOffsets = new int[m_lEnd - m_lStart + 1];
        }

        #region IRiscCompiledCodeEntry Members

        public bool IsInstruction() {
            // A jump table is data placed inside the code, not an executable instruction.
            return false;
        }

        public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd) {
            // Each slot becomes a 4-byte int, low byte first, in slot order; no byte-order option
            // is applied, unlike constant table entries.
            for (int i = 0; i < m_arOffsets.Length; ++i) {
                bw.Write(m_arOffsets[i]);
            }
        }

        public uint CodeSize {
            get {
                // Four bytes per slot: 5 slots give 20 bytes.
                return (uint)this.Length * 4;
            }
        }

        public string ErrorMessage {
            get {
                return null;
            }
        }

        public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset) {
        }

        public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc) {
            // Jump tables carry no breakpoints, so reaching this trips the debug assert and adds
            // nothing.
            System.Diagnostics.Debug.Assert(false, "No breakpoint position");
        }

        public IBreakpoint Breakpoint {
            get {
                return null;
            }
            set {
                // The assigned value is discarded; the getter always returns null.
                System.Diagnostics.Debug.Assert(false);
            }
        }

        /// <summary>
        /// Stores the table's byte size plus the distance; for example, a 5-slot table with
        /// distance 12 stores 20 + 12 = 32. Every slot carrying the label is set, and
        /// slots whose label never resolves keep 0.
        /// </summary>
        public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd) {
            uint uiSize = this.CodeSize;
            bool bFound = false;
            for (int i = 0; i < m_arLabels.Length; ++i) {
                // Several slots may carry the same label, so the loop continues after a match
                // instead of stopping.
                if (m_arLabels[i] == stLabel) {
                    // The distance counts from the table's end, so adding the table size makes the
                    // stored value relative to its first byte, which Disassemble adds back to the
                    // start address; the long arithmetic is then narrowed to int.
                    m_arOffsets[i] = (int)((long)uiSize + nDistance);
                    bFound = true;
                }
            }

            // False only when no slot carries the label.
            return bFound;
        }

        #endregion

        public void AddLabel(string stLabel, long lValue) {
            // The value has to lie within the table's range; the check exists only in debug
            // builds.
            Debug.Assert(lValue >= m_lStart && lValue <= m_lEnd);
            // Converts the value to a zero-based slot: start 3 and value 5 give slot 2. A second
            // call for the same value overwrites the earlier label.
            int nIndex = (int)(lValue - m_lStart);
            m_arLabels[nIndex] = stLabel;
        }

        public long Start {
            get {
                return m_lStart;
            }
        }

        public long End {
            get {
                return m_lEnd;
            }
        }

        public TypeClass TypeClass {
            get {
                return m_tc;
            }
        }

        public long Length {
            get {
                // The inclusive count, the same number of slots the constructor allocated.
                return m_lEnd - m_lStart + 1;
            }
        }
        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd) {
            string disEntry = string.Format(";Begin jumptable: {0} - {1}", Start, End);
            sb.Append(disEntry + Environment.NewLine);
            uint addr = uiStartAddress;
            // CodeSize / 4 equals Length, so there is one line per slot showing the slot address,
            // the stored offset and the absolute target, table start plus offset.
            for (int i = 0; i < this.CodeSize / 4; i++) {
                sb.AppendFormat("{0:X8}\t{1:X8}\t(@{2:X8})\r\n", addr, this.m_arOffsets[i], uiStartAddress + this.m_arOffsets[i]);
                addr += 4;
            }
            sb.Append(";End jumptable" + Environment.NewLine);
            // The listing cannot fail, so it always returns true.
            return true;
        }

        public void UseLabels(IRiscCompiledCode cc) {
            for (int i = 0; i < m_arLabels.Length; ++i) {
                // One call per slot, so a label shared by several slots is passed more than once.
                cc.UseLabel(m_arLabels[i]);
            }
        }
        /// <summary>
        /// Returns type of data
        /// </summary>
        public virtual InstructionType InstrType {
            get {
                return InstructionType.JUMPTABLE;
            }
        }
    }

    /// <summary>
    /// ConstantTable
    /// </summary>
    public class ConstantTable : ICortexCompiledCodeEntry {
        /// <summary>
        /// start
        /// </summary>
        uint _uiStartAddress;

        /// <summary>
        /// maximal size
        /// </summary>
        uint _uiSize = 0;

        /// <summary>
        /// contains real or lreal
        /// </summary>
        bool _bContainsReal = false;
        /// <summary>
        /// branch instruction
        /// </summary>
        private Instruction16 _ieBranch = null;

        /// <summary>
        /// should branch?
        /// </summary>
        private bool _bWithBranch = true;

        /// <summary>
        /// align data?
        /// </summary>
        private bool _bAlign = true;

        /// <summary>
        /// Entries in ascending address order; AddConstant inserts at the front, so the most
        /// recently added constant sits at the lowest address.
        /// </summary>
        private List<ConstantTableEntry> _alCte = new List<ConstantTableEntry>();

        /// <summary>
        /// Scratch storage reused by Disassemble to view each constant's bits as a uint, a float or
        /// a double.
        /// </summary>
        private Int64Union _union = new Int64Union();

        /// <summary>
        /// constructor
        /// </summary>
        public ConstantTable(uint uiStartAddress) {
            // For an empty table this is where the table begins; each AddConstant lowers it by the
            // constant's size, so the start address plus CodeSize stays the same.
            _uiStartAddress = uiStartAddress;
        }

        #region IRiscCompiledCodeEntry Members

        /// <summary>
        /// returns for real constants the maximal needed size
        /// </summary>
        public uint CodeSize {
            get {
                // Payload plus 2 bytes for the skip branch and 2 for the padding halfword: an
                // Address and an LReal give 4 + 8 + 2 + 2 = 16.
                uint ret = _uiSize;
                if (_bWithBranch) {
                    ret += 2;
                }
                if (_bAlign) {
                    ret += 2;
                }
                return ret;
            }
        }

        public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd) {
            // The backend has to be a CodeCortexM3, or the cast throws.
            CodeCortexM3 cortexBackend = (CodeCortexM3)BackEnd;
            if (_bWithBranch) {
                // The distance counts from the end of the 2-byte branch, so CodeSize - 2 lands
                // right after the table: for CodeSize 16 the distance is 14 and the target is
                // offset 16.
                ushort uiInstruction = cortexBackend.m_16Bit.MakeBranchInstruction(Condition.AL, (int)(CodeSize - 2));
                // Kept so that Disassemble can list the skip branch.
                _ieBranch = new Instruction16(uiInstruction);
                bw.Write(uiInstruction);
            }
            if (_bAlign) {
                // A zero halfword is written whenever AlignmentNeeded is set; the current address
                // is not checked.
                bw.Write((ushort)0);
            }
            // Constants follow in list order, 4 or 8 bytes each, in the byte order the options
            // select.
            foreach (ConstantTableEntry cte in _alCte) {
                cte.WriteCode(bw, BackEnd);
            }
        }

        public bool IsInstruction() {
            return false;
        }

        public IBreakpoint Breakpoint {
            get {
                return null;
            }
            set {
                System.Diagnostics.Debug.Assert(false, "No breakpoint position");
            }
        }

        public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd) {
            // Constant tables hold no labels, so a label request is reported through the backend's
            // assertion.
            BackEnd.Assert(false, "Can't resolve label");
            return true;
        }

        public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset) {
            // Skips the branch and the padding exactly as UpdateOffsets does, so each relocation
            // points at the first byte of its constant: a table at 0x200 whose first entry is an
            // Address records that relocation at 0x204.
            if (_bWithBranch) {
                nCurrentOffset += 2;
            }
            if (_bAlign) {
                nCurrentOffset += 2;
            }
            for (int i = 0; i != _alCte.Count; ++i) {
                ConstantTableEntry cte = _alCte[i];
                if (cte.ConstantType == ConstantType.Address) {
                    // Address constants get a data relocation for their area; Real and LReal
                    // constants get none but still advance the offset.
                    rl.AddRelocation(cte.Area, nCurrentOffset);
                } else if (cte.ConstantType == ConstantType.SignatureAddress) {
                    ((IRiscRelocationList2)rl).AddCallRelocation(nCurrentOffset, cte.SignatureIdReloc);
                }
                nCurrentOffset += (int)cte.Size;
            }
        }

        public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc) {
            // A constant table has no breakpoint, so this assert always fails in debug builds and
            // nothing is added.
            System.Diagnostics.Debug.Assert(!(Breakpoint == null), "No breakpoint position");
        }

        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd) {
            sb.Append(";Begin constant table:\r\n");
            bool bRet = true;
            if (_bWithBranch) {
                // _ieBranch is created in WriteCode, so listing a table that has the branch needs
                // WriteCode to have run first.
                bRet = _ieBranch.Disassemble(uiStartAddress, sb, BackEnd);
                uiStartAddress += _ieBranch.CodeSize;
                sb.Append("\r\n");
            }
            if (_bAlign) {
                // The padding halfword is shown as 0x0000 at its own address.
                sb.AppendFormat("{0:X8}    0x{1:X4}\r\n", uiStartAddress, 0);
                uiStartAddress += 2;
            }

            foreach (ConstantTableEntry cte in _alCte) {
                // Loads the raw 64-bit pattern so the cases below can read it as an integer, a
                // float or a double.
                _union.m_ulong = cte.Constant;
                switch (cte.ConstantType) {
                    case ConstantType.Address:
                    case ConstantType.SignatureAddress:
                        // Addresses show only their low 32 bits, matching the 4 bytes WriteCode
                        // emits.
                        sb.AppendFormat("{0:X8}    0x{1:X8}\r\n", uiStartAddress, _union.m_uint0);
                        break;
                    case ConstantType.Real:
                        // A REAL shows its 32-bit pattern followed by the float value.
                        sb.AppendFormat("{0:X8}    0x{1:X8}: {2}\r\n", uiStartAddress, _union.m_uint0, _union.m_float.ToString());
                        break;
                    case ConstantType.LReal:
                        // An LREAL shows all 16 hex digits followed by the double value.
                        sb.AppendFormat("{0:X8}    0x{1:X16}: {2}\r\n", uiStartAddress, _union.m_ulong, _union.m_double.ToString());
                        break;
                    default:
                        // Any other type prints nothing and makes the result false, but the
                        // remaining entries are still listed.
                        bRet = false;
                        break;
                }
                uiStartAddress += cte.Size;
            }

            // Unlike the jump table listing, no line break follows the end marker.
            sb.Append(";End constant table");
            return bRet;
        }

        public string ErrorMessage {
            get {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// gets or sets the start address
        /// </summary>
        public uint StartAddress {
            get {
                return _uiStartAddress;
            }
            set {
                // Moving the table re-derives every entry's Offset from the new start.
                _uiStartAddress = value;
                UpdateOffsets();
            }
        }

        /// <summary>
        /// should branch?
        /// </summary>
        public bool WithBranch {
            get {
                return _bWithBranch;
            }
            set {
                // Changing this alters CodeSize, but entry offsets are only recomputed at the next
                // StartAddress change or AddConstant call.
                _bWithBranch = value;
            }
        }

        /// <summary>
        /// adds a constant
        /// </summary>
        public void AddConstant(ConstantTableEntry cte) {
            if (cte.ConstantType == ConstantType.Real || cte.ConstantType == ConstantType.LReal) {
                _bContainsReal = true;
            }
            // Starting at 0x300, adding a Real moves the start to 0x2FC; adding an LReal next
            // moves it to 0x2F4, and with branch and padding the LReal sits at 0x2F8 and the Real
            // at 0x300.
            _alCte.Insert(0, cte);
            _uiSize += cte.Size;
            _uiStartAddress -= cte.Size;
            UpdateOffsets();
        }

        public ConstantTableEntry FindAddress(uint uiAddress, int iArea, int nSignatureIdReloc, uint uiCurrentCodeOffset, ref int nOffset) {
            uint uiEntryStart = _uiStartAddress;
            foreach (ConstantTableEntry cte in _alCte) {
                if (cte.ConstantType == ConstantType.Address && cte.Area == iArea) {
                    // The extra displacement from the stored constant to the wanted address is
                    // added to the caller's offset: a wanted address 0x120, a stored constant
                    // 0x100 and an incoming offset 0 give 0x20.
                    int nSize = nOffset + ((int)uiAddress - (int)cte.Constant);
                    // Distance from the entry to the code that loads it, plus 4: code at 0x400 and
                    // an entry at 0x300 give 0x104.
                    int nPCOffset = (int)uiCurrentCodeOffset - (int)uiEntryStart + 4;
                    if (CodeCortexM3.FitsInGlobalOffset(nSize) && CodeCortexM3.FitsInPCOffset(nPCOffset, false)) {
                        // The caller's offset is overwritten only on a match; when nothing fits,
                        // null is returned and nOffset keeps its incoming value.
                        nOffset = nSize;
                        return cte;
                    }
                } else if (cte.ConstantType == ConstantType.SignatureAddress && cte.SignatureIdReloc == nSignatureIdReloc) {
                    int nPCOffset = (int)uiCurrentCodeOffset - (int)uiEntryStart + 4;
                    if (CodeCortexM3.FitsInPCOffset(nPCOffset, false)) {
                        // A signature address is reused only as it stands, so no extra
                        // displacement is reported.
                        nOffset = 0;
                        return cte;
                    }
                }
                uiEntryStart += cte.Size;
            }
            // The first fitting entry wins; null tells the caller that no entry in this table is
            // usable.
            return null;
        }

        /// <summary>
        /// Finds constant in Constant table
        /// </summary>
        public ConstantTableEntry FindRealEntry(ulong ulConstant, TypeClass tc, uint uiCurrentCodeOffset) {
            uint uiEntryStart = _uiStartAddress;
            foreach (ConstantTableEntry cte in _alCte) {
                // Matches on the raw 64-bit pattern; the type check below keeps a REAL and an
                // LREAL with equal bits apart.
                if (ulConstant == cte.Constant) {
                    if ((cte.ConstantType == ConstantType.Real && tc == TypeClass.REAL)
                        || (cte.ConstantType == ConstantType.LReal && tc == TypeClass.LREAL)) {
                        // Same distance rule as FindAddress, but checked against the
                        // floating-point load range.
                        int nPCOffset = (int)uiCurrentCodeOffset - (int)uiEntryStart + 4;
                        bool bFloatLreal = cte.ConstantType == ConstantType.Real || cte.ConstantType == ConstantType.LReal;
                        if (CodeCortexM3.FitsInPCOffset(nPCOffset, bFloatLreal)) {
                            return cte;
                        }
                    }
                }
                // Entries are contiguous, so each start is the previous start plus its size.
                uiEntryStart += cte.Size;
            }
            return null;
        }

        public InstructionType InstrType {
            get {
                return InstructionType.CONSTANTTABLE;
            }
        }

        public bool AlignmentNeeded {
            get {
                return _bAlign;
            }
            set {
                // Changes CodeSize and the offsets of the following entries; offsets are
                // recomputed only when StartAddress or AddConstant next runs.
                _bAlign = value;
            }
        }

        public bool ContainsReal {
            get {
                // Set by AddConstant and never cleared.
                return _bContainsReal;
            }
        }

        private void UpdateOffsets() {
            // Each entry's Offset becomes start + branch + padding + the sizes of all earlier
            // entries.
            uint offset = _uiStartAddress;
            if (_bWithBranch) {
                offset += 2;
            }
            if (_bAlign) {
                offset += 2;
            }
            foreach (ConstantTableEntry cte in _alCte) {
                cte.Offset = offset;
                offset += cte.Size;
            }
        }
    }

    /// <summary>
    /// Entry class for constant table
    /// </summary>
    public class ConstantTableEntry {
        private uint _uiOffset;
        /// <summary>
        /// Overwritten by the constructor, like the other defaults here.
        /// </summary>
        private ulong _ulConstant = ulong.MaxValue;
        private ConstantType _ctType = ConstantType.Address;
        /// <summary>
        /// -1 marks an entry that belongs to no global area.
        /// </summary>
        private int _iArea = -1;
        private int _nSignatureIdReloc = -1;

        public ConstantTableEntry(ulong ulConstant, int iArea, int nSignatureIdReloc, ConstantType ctType) {
            if (ctType == ConstantType.Address) {
                // An Address needs an area and a constant that is non-negative as an int; these
                // checks run only in debug builds.
                System.Diagnostics.Debug.Assert(iArea >= 0, "Invalid global address");
                System.Diagnostics.Debug.Assert((int)ulConstant >= 0, "Invalid global address");
            } else if (ctType == ConstantType.SignatureAddress) {
                System.Diagnostics.Debug.Assert(iArea == -1 && nSignatureIdReloc >= 0, "Invalid signature address");
                // A signature address belongs to no area, carries a relocation id, and its
                // constant is 1.
                System.Diagnostics.Debug.Assert((int)ulConstant == 1, "Invalid signature address");
            } else {
                // Real and LReal entries carry neither an area nor a relocation id.
                System.Diagnostics.Debug.Assert(iArea < 0, "Invalid global address");
                System.Diagnostics.Debug.Assert(nSignatureIdReloc < 0, "Invalid signature address");
            }
            _ulConstant = ulConstant;
            _iArea = iArea;
            _nSignatureIdReloc = nSignatureIdReloc;
            _ctType = ctType;
        }

        /// <summary>
        /// writes the contents into a binary stream
        /// </summary>
        public void WriteCode(System.IO.BinaryWriter bw, IRiscBackEnd BackEnd) {
            switch (_ctType) {
                case ConstantType.Real:
                case ConstantType.Address:
                case ConstantType.SignatureAddress:
                    // Only the low 32 bits are emitted for these 4-byte kinds, matching Size.
                    uint uiConst = (uint)_ulConstant;
                    if (BackEnd.Options.MotorolaByteOrder) {
                        // With MotorolaByteOrder the value is byte-swapped before BinaryWriter
                        // writes it low byte first, so the bytes come out high byte first.
                        bw.Write(BitHelper.Swap(uiConst));
                    } else {
                        bw.Write(uiConst);
                    }
                    break;
                case ConstantType.LReal:
                    if (BackEnd.Options.MotorolaByteOrder) {
                        bw.Write(BitHelper.Swap(_ulConstant));
                    } else {
                        // An LREAL is written as the full 8-byte pattern, swapped the same way
                        // when the option is set.
                        bw.Write(_ulConstant);
                    }
                    break;
                default:
                    BackEnd.Assert(false, "Invalid constant");
                    break;
            }
        }

        /// <summary>
        /// returns the size in bytes
        /// </summary>
        public uint Size {
            get {
                switch (_ctType) {
                    case ConstantType.Real:
                    case ConstantType.Address:
                    case ConstantType.SignatureAddress:
                        return 4;
                    case ConstantType.LReal:
                        return 8;
                    default:
                        // An unknown type yields uint.MaxValue rather than a real size.
                        return uint.MaxValue;
                }
            }
        }

        /// <summary>
        /// area
        /// </summary>
        public int Area {
            get {
                return _iArea;
            }
        }

        /// <summary>
        /// signature id reloc
        /// </summary>
        public int SignatureIdReloc {
            get {
                return _nSignatureIdReloc;
            }
        }

        /// <summary>
        /// constant
        /// </summary>
        public ulong Constant {
            get {
                return _ulConstant;
            }
        }

        /// <summary>
        /// offset
        /// </summary>
        public uint Offset {
            get {
                return _uiOffset;
            }
            set {
                // Assigned by ConstantTable.UpdateOffsets whenever the table's layout changes.
                _uiOffset = value;
            }
        }

        /// <summary>
        /// constant type
        /// </summary>
        public ConstantType ConstantType {
            get {
                return _ctType;
            }
        }
    }

    /// <summary>
    /// TextEntry for disassembly
    /// </summary>
    class StringEntry : ICortexCompiledCodeEntry {
        #region fields

        /// <summary>
        /// String entry type
        /// </summary>
        private StringEntryType _type;

        /// <summary>
        /// Text
        /// </summary>
        private string _stText = string.Empty;

        #endregion

        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="type">type of textentry</param>
        /// <param name="st">text</param>
        public StringEntry(StringEntryType type, string st) {
            _type = type;
            _stText = st;

        }

        #endregion

        #region ICortexCompiledCodeEntry Members

        /// <summary>
        /// gets the code size
        /// </summary>
        public uint CodeSize {
            get {
                // Zero size, so text entries never shift the addresses of the entries that follow.
                return 0;
            }
        }

        /// <summary>
        /// Writes the code
        /// </summary>
        public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd) {
        }

        /// <summary>
        /// is an instruction
        /// </summary>
        public bool IsInstruction() {
            return false;
        }

        /// <summary>
        /// Get or set breakpoint
        /// </summary>
        public IBreakpoint Breakpoint {
            get {
                return null;
            }
            set {
                // Text entries carry no breakpoint; assigning one trips the debug assert and the
                // value is dropped.
                System.Diagnostics.Debug.Assert(false);
            }
        }

        /// <summary>
        /// Resolve relative label
        /// </summary>
        public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd) {
            // Text holds no label, so every resolve request reports false.
            return false;
        }

        /// <summary>
        /// adds relocations
        /// </summary>
        public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset) {
        }

        /// <summary>
        /// Adds breakpoint successors
        /// </summary>
        public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc) {
            // There is never a breakpoint here, so this assert always fails in debug builds.
            System.Diagnostics.Debug.Assert(!(Breakpoint == null), "No breakpoint position");
        }

        /// <summary>
        /// disassemblies
        /// </summary>
        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd) {
            // The text is appended as it stands, with no address or line break added.
            sb.Append(_stText);
            return true;
        }

        /// <summary>
        /// error messages
        /// </summary>
        public string ErrorMessage { 
            get {
                // Only Error entries expose their text as an error message; every other type
                // returns null.
                if (StringEntryType.Error == _type) {
                    return _stText;
                } else {
                    return null;
                }
            }
        }

        public virtual InstructionType InstrType {
            get {
                return InstructionType.TEXT;
            }
        }

        #endregion
    }

}
