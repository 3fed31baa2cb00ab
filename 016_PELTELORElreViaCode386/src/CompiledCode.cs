/*
 * Collects a 386 code generator's output as an ordered list of entries (instructions, jump tables,
 * constants, comments, errors). It also keeps labels that record the defining entry and the using
 * entries, and a breakpoint waiting for the next instruction. Generate turns the list into machine
 * code: it offers jumps for shortening, fixes breakpoint padding, resolves label distances, then
 * writes every byte-producing entry to a chunked stream while moving relocations to absolute code
 * offsets. The same list also drives a text disassembly. The bytes, relocations, location and
 * flags are the persisted state.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Text;

namespace PELTELOR.ElreVia.Code386
{
    /// <summary>
    /// Entries are appended in code order, and each Append method returns the index of the new
    /// entry. DefineLabel, UseLabel and the relocation methods refer to entries by these indices,
    /// so entries must never be removed or reordered before Generate.
    /// </summary>
    [TypeGuid("{496fd31c-744f-4072-91b7-707a70f72391}")]
    [StorageVersion("3.3.0.0")]
    public class CompiledCode : PELTELOR.ElreVia.Core.Objects.GenericObject2, PELTELOR.ElreVia.Core.LanguageModel.ICompiledCode4
    {
        public CompiledCode()
        {
        }

        /// <summary>
        /// nBPLength is the number of bytes a breakpoint needs at an instruction. Instructions that
        /// carry a breakpoint are padded up to it, and short jumps are allowed only when it is 2 or
        /// less.
        /// </summary>
        public CompiledCode(int nBPLength)
        {
            m_nBPLength = nBPLength;
            // The value also goes into a static shared by every Instruction, so the CompiledCode
            // most recently built with this constructor sets the reserved breakpoint length for
            // all instructions.
            Instruction.sm_nBPLength = nBPLength;
        }

        #region Compiled Code

        #region Data

        /// <summary>
        /// One disassembler instance is shared by all CompiledCode objects and is used only by
        /// GenerateDisassembly.
        /// </summary>
        private static Code386Disassembler ms_DisAssembler = new Code386Disassembler();

        /// <summary>
        /// Instruction, JumpTable and Constant entries produce bytes. Comment and Error entries
        /// have length 0, so inserting them never shifts code offsets.
        /// </summary>
        public enum CodeEntryType : byte
        {
            Unknown,
            Instruction,
            JumpTable,
            Constant,
            Comment,
            Error
        }

        /// <summary>
        /// A label belongs to the entry at InstructionIndex and stands at that entry's end, because
        /// distances are summed over the entries after the one at an index. A label that is only
        /// used so far has index -1 and Defined false until DefineLabel runs.
        /// </summary>
        public class Label
        {
            #region interface
            public Label(int iInstructionIndex, bool bDefined, string stLabel)
            {
                m_iInstructionIndex = iInstructionIndex;
                m_bDefined = bDefined;
                m_stLabelText = stLabel;
            }

            public int InstructionIndex
            {
                get { return m_iInstructionIndex; }
                set { m_iInstructionIndex = value; }
            }

            public bool Defined
            {
                get { return m_bDefined; }
                set { m_bDefined = value; }
            }

            public void AddUsage(int iInstructionIndex)
            {
                m_alUsages.Add(iInstructionIndex);
            }

            /// <summary>
            /// Returns a copy, so callers cannot change the recorded usages through the array.
            /// </summary>
            public int[] Usages
            {
                get
                {
                    int[] arUsages = new int[m_alUsages.Count];
                    m_alUsages.CopyTo(arUsages);
                    return arUsages;
                }
            }

            public string LabelText
            {
                get { return m_stLabelText; }
                set { m_stLabelText = value; }
            }

            #endregion
            #region Private

            private bool m_bDefined;	// label already defined ?
            private int m_iInstructionIndex; // index of defining instruction
            private string m_stLabelText;	// label text
            private System.Collections.ArrayList m_alUsages = new System.Collections.ArrayList(); // indices of using instructions

            #endregion
        }

        /// <summary>
        /// Common shape of all list entries. Length is what offset and distance calculations add
        /// up, so it must match the bytes that WriteCode emits.
        /// </summary>
        public abstract class CompiledCodeEntry
        {
            public abstract CodeEntryType Type { get; }
            public abstract byte[] Code { get; set; }
            public abstract int Length { get; }
            public abstract void WriteCode(BinaryWriter bw);
            public abstract string Message { get; }
            public abstract string HexString { get; }
            public abstract void AddCallRelocation(int iArea, int nOffset, int nSignatureId);
            public abstract void AddRelocation(int iArea, int nOffset);
            public abstract RelocationList RelocList { get; }
            public abstract IBreakpoint BP { get; set; }
        }

        /// <summary>
        /// A machine instruction as raw bytes, with optional relocations, an optional breakpoint
        /// and the breakpoint padding worked out by OptimizeBreakPointPositions.
        /// </summary>
        public class Instruction : CompiledCode.CompiledCodeEntry
        {
            #region interface
        
            public Instruction(params byte[] byInstruction)
            {
                m_byInstruction = byInstruction;
            }

            public override CodeEntryType Type
            {
                get { return CodeEntryType.Instruction; }
            }

            public override byte[] Code
            {
                get { return m_byInstruction; }
                set { m_byInstruction = value; }
            }

            /// <summary>
            /// Before padding is fixed, a breakpoint instruction reserves at least the full
            /// breakpoint length. For example, a 2-byte instruction with a 5-byte breakpoint length
            /// counts as 5. After padding it counts as its own bytes plus the chosen NOPs, so jump
            /// distances measured in the earlier pass are never too short.
            /// </summary>
            public override int Length
            {
                get
                {
                    if (m_Breakpoint != null)
                    {
                        // -1 means OptimizeBreakPointPositions has not reached this instruction
                        // yet.
                        if (m_byBPNops == -1)
                            return Math.Max(m_byInstruction.Length, sm_nBPLength);
                        else
                            return m_byInstruction.Length + m_byBPNops;
                    }
                    else
                        return m_byInstruction.Length;
                }
            }

            /// <summary>
            /// Writes the instruction bytes and then its padding, which matches the Length used for
            /// offsets once BreakpointNOPs has been set.
            /// </summary>
            public override void WriteCode(BinaryWriter bw)
            {
                bw.Write(m_byInstruction);
                ArrayList nops = GetNOPs();
                if (nops != null)
                {
                    foreach (Instruction instr in nops)
                        instr.WriteCode(bw);
                }
            }

            public override string Message
            {
                get { return null; }
            }

            /// <summary>
            /// Two uppercase hex digits per byte of the instruction itself; the NOP padding is not
            /// included.
            /// </summary>
            public override string HexString
            {
                get
                {
                    string st = string.Empty;
                    for (int i = 0; i < m_byInstruction.Length; i++)
                        st += string.Format("{0:X2}", m_byInstruction[i]);
                    return st;
                }
            }

            public override void AddCallRelocation(int iArea, int nOffset, int nSignatureId)
            {
                if (m_RelocationList == null)
                    m_RelocationList = new RelocationList();
                m_RelocationList.AddCallRelocation(iArea, nOffset, nSignatureId);
            }

            public override void AddRelocation(int iArea, int nOffset)
            {
                if (m_RelocationList == null)
                    m_RelocationList = new RelocationList();
                m_RelocationList.AddRelocation(iArea, nOffset);
            }

            public override RelocationList RelocList
            {
                get { return m_RelocationList; }
            }

            public override IBreakpoint BP
            {
                get { return m_Breakpoint; }
                set { m_Breakpoint = value; }
            }

            /// <summary>
            /// Set to 0 for every breakpoint instruction by OptimizeBreakPointPositions, then
            /// possibly raised to fill the breakpoint length.
            /// </summary>
            public sbyte BreakpointNOPs
            {
                get { return m_byBPNops; }
                set { m_byBPNops = value; }
            }

            /// <summary>
            /// Builds the padding from two-byte fillers and adds one single-byte 0x90 when the
            /// count is odd. For example, 5 NOPs give two 2-byte fillers and one 0x90. It returns
            /// null when no padding is set or the count is 0 or still -1.
            /// </summary>
            public ArrayList GetNOPs()
            {
                if (m_byBPNops <= 0)
                    return null;
                ArrayList nops = new ArrayList();
                int iLeftNops = m_byBPNops;
                while (iLeftNops > 0)
                {
                    // Each pass removes 2 or 1 from the count, so the loop ends once the count
                    // reaches exactly 0.
                    if (iLeftNops > 1)
                    {
                        Instruction instrNL = new Instruction(new byte[] { 8 * 4 + 1, 0xFF });	// nl: and %edi, %edi (21 ff)
                        nops.Add(instrNL);
                        iLeftNops -= 2;
                    }
                    else if (iLeftNops == 1)
                    {
                        Instruction instrN = new Instruction(new byte[] { 0x90 });	// n : nop		(90)
                        nops.Add(instrN);
                        iLeftNops--;
                    }
                }

                return nops;
            }

            public bool IsSSEInstruction
            {
                get { return m_bIsSSEInstruction; }
                set { m_bIsSSEInstruction = value; }
            }

            #endregion
            #region private

            private byte[] m_byInstruction;
            private RelocationList m_RelocationList;
            private IBreakpoint m_Breakpoint;
            private bool m_bIsSSEInstruction;
            /// <summary>
            /// Written by the CompiledCode(int) constructor and read by every Instruction's Length.
            /// </summary>
            public static int sm_nBPLength; // length of breakpoints, number of NOPS on each breakpoint
            /// <summary>
            /// sbyte limits the padding to 127 bytes.
            /// </summary>
            private sbyte m_byBPNops = -1; // number of NOPs returned by GetNOPs(). -1 if not performed yet

            #endregion
        }

        /// <summary>
        /// A table of 32-bit offsets with one slot for each selector value from Start to End
        /// inclusive. For example, Start 3 and End 7 give 5 slots and 20 bytes. Each slot holds a
        /// label name until ResolveLabel turns it into an offset measured from the table's first
        /// byte.
        /// </summary>
        public class JumpTable : CompiledCodeEntry
        {
            #region interface

            /// <summary>
            /// The slot count End - Start + 1 fixes the table size; later label resolution only
            /// fills slots and never resizes them.
            /// </summary>
            public JumpTable(TypeClass tc, long lStart, long lEnd)
            {
                m_tc = tc;
                m_lStart = lStart;
                m_lEnd = lEnd;
                m_arLabels = new string[m_lEnd - m_lStart + 1];
                m_arOffsets = new int[m_lEnd - m_lStart + 1];
            }

            public override CodeEntryType Type
            {
                get { return CodeEntryType.JumpTable; }
            }

            /// <summary>
            /// The getter serialises the slots again on every call as 4-byte integers through
            /// BinaryWriter, which writes little-endian. Setting Code is not supported, so Replace
            /// must not be used on a jump table.
            /// </summary>
            public override byte[] Code
            {
                get
                {
                    byte[] byCode = new byte[m_arOffsets.Length * 4];
                    MemoryStream stream = new MemoryStream(byCode, true);
                    BinaryWriter bw = new BinaryWriter(stream);
                    for (int i = 0; i < m_arOffsets.Length; i++)
                        bw.Write(m_arOffsets[i]);
                    bw.Flush();
                    stream.Flush();
                    return byCode;
                }
                set
                {
                    Debug.Assert(false);
                }
            }

            public override int Length
            {
                // The length comes from the value range alone, so it is known before any label is
                // resolved and distance sums stay stable.
                get { return (int)((m_lEnd - m_lStart + 1) * 4); }
            }

            public override void WriteCode(BinaryWriter bw)
            {
                bw.Write(Code);
            }

            public override string Message
            {
                get { return null; }
            }

            public override string HexString
            {
                get { return string.Empty; }
            }

            public override void AddCallRelocation(int iArea, int nOffset, int nSignatureId)
            {
            }

            public override void AddRelocation(int iArea, int nOffset)
            {
            }

            public override RelocationList RelocList
            {
                get { return null; }
            }

            public override IBreakpoint BP
            {
                get { return null; }
                set
                {
                    Debug.Assert(false);
                }
            }

            public long Start
            {
                get { return m_lStart; }
            }

            public long End
            {
                get { return m_lEnd; }
            }

            public TypeClass Typeclass
            {
                get { return m_tc; }
            }

            /// <summary>
            /// Maps a selector value to its slot. For example, with Start 3 the value 5 goes to
            /// slot 2. Later calls for the same value overwrite the label.
            /// </summary>
            public void AddLabel(string stLabel, long lValue)
            {
                Debug.Assert(lValue >= m_lStart && lValue <= m_lEnd);
                int iIndex = (int)(lValue - m_lStart);
                m_arLabels[iIndex] = stLabel;
            }

            /// <summary>
            /// Records each slot's label as used by the last appended entry, so this must be called
            /// right after AppendJumpTable, when the table is that entry.
            /// </summary>
            public void UseLabels(CompiledCode cc)
            {
                for (int i = 0; i < m_arLabels.Length; i++)
                {
                    cc.UseLabel(m_arLabels[i]);
                }
            }

            /// <summary>
            /// Prints one line per slot with the line number, the slot's offset in the code, the
            /// stored value and the absolute target, which is the table start plus the value. It
            /// returns the slot count so the caller can advance its line counter.
            /// </summary>
            public int Disassemble(int nOffset, int nLine, TextWriter tw)
            {
                int nOffsetInJumptable = nOffset;
                for (int i = 0; i < Length / 4; i++)
                {
                    tw.WriteLine("{0:D6}      {1:X8}\t{2:X8}\t(@{3:X8})",
                        nLine, nOffsetInJumptable, m_arOffsets[i], (nOffset + m_arOffsets[i]));
                    nOffsetInJumptable += 4;	// sizeof(int)
                    nLine++;
                }
                return Length / 4;
            }

            /// <summary>
            /// Slot values are relative to the table's first byte. The distance is measured from
            /// the table's end, so the table length is added. Example: a 20-byte table and a label
            /// 12 bytes past its end store 32. Every slot holding the label text is set.
            /// </summary>
            public void ResolveLabel(int nDistance, string stLabel)
            {
                int nActualLoc = Length;
                bool bFound = false;
                for (int i = 0; i < m_arLabels.Length; i++)
                {
                    if (m_arLabels[i] == stLabel)
                    {
                        m_arOffsets[i] = nActualLoc + nDistance;
                        bFound = true;
                    }
                }
                Debug.Assert(bFound, "Label in jumptable not found");
            }

            #endregion
            #region private

            private long m_lStart;
            private long m_lEnd;
            private TypeClass m_tc;
            private string[] m_arLabels;
            private int[] m_arOffsets;	// 32-bit-offsets for jump instructions

            #endregion
        }

        public class Constant : CompiledCodeEntry
        {
            #region interface

            public Constant(byte[] byConstant)
            {
                m_byConstant = byConstant;
            }

            /// <summary>
            /// Copies the encoded text into a larger, zero-filled array, so the extra bytes at the
            /// end stay zero as a terminator. For example, "AB" in Encoding.Unicode gives 4 bytes
            /// plus 2, which makes 6.
            /// </summary>
            public Constant(string st, Encoding encoding)
            {
                byte[] arBytes = encoding.GetBytes(st);
                int nsize = arBytes.Length;
                // Encoding.Default gets one extra byte; any other encoding gets two.
                if (encoding == Encoding.Default)
                    nsize++;
                else
                    nsize += 2;	// for terminating 0-byte
                m_byConstant = new byte[nsize];
                arBytes.CopyTo(m_byConstant, 0);
            }
            public override CodeEntryType Type
            {
                get { return CodeEntryType.Constant; }
            }

            public override byte[] Code
            {
                get { return m_byConstant; }
                set { m_byConstant = value; }
            }

            public override int Length
            {
                get { return m_byConstant.Length; }
            }

            public override void WriteCode(BinaryWriter bw)
            {
                bw.Write(m_byConstant);
            }

            public override string Message
            {
                get { return null; }
            }

            public override string HexString
            {
                get { return string.Empty; }
            }

            public override void AddCallRelocation(int iArea, int nOffset, int nSignatureId)
            {
                if (m_RelocationList == null)
                    m_RelocationList = new RelocationList();
                m_RelocationList.AddCallRelocation(iArea, nOffset, nSignatureId);
            }

            public override void AddRelocation(int iArea, int nOffset)
            {
                if (m_RelocationList == null)
                    m_RelocationList = new RelocationList();
                m_RelocationList.AddRelocation(iArea, nOffset);
            }

            public override RelocationList RelocList
            {
                get { return m_RelocationList; }
            }

            public override IBreakpoint BP
            {
                get { return null; }
                set
                {
                }
            }

            #endregion
            #region private

            private byte[] m_byConstant;
            private RelocationList m_RelocationList;

            #endregion
        }

        /// <summary>
        /// A Comment or Error entry that carries only text: it has no code, zero length and no
        /// relocations, and it ignores any breakpoint that is set on it.
        /// </summary>
        public class StringEntry : CompiledCodeEntry
        {
            #region interface

            public StringEntry(string stMessage, CodeEntryType type)
            {
                m_stMessage = stMessage;
                m_type = type;
            }

            public override CodeEntryType Type
            {
                get { return m_type; }
            }

            public override byte[] Code
            {
                get { return null; }
                set { Debug.Assert(false); }
            }

            public override int Length
            {
                get { return 0; }
            }

            public override void WriteCode(BinaryWriter bw)
            {
            }

            public override string Message
            {
                get { return m_stMessage; }
            }

            public override string HexString
            {
                get { return string.Empty; }
            }

            public override void AddCallRelocation(int iArea, int nOffset, int nSignatureId)
            {
            }

            public override void AddRelocation(int iArea, int nOffset)
            {
            }

            public override RelocationList RelocList
            {
                get { return null; }
            }

            public override IBreakpoint BP
            {
                get { return null; }
                set
                {
                }
            }

            #endregion
            #region private

            private string m_stMessage;
            private CodeEntryType m_type;

            #endregion
        }
        #endregion

        [DefaultSerialization("DataLocation")]
        [StorageVersion("3.3.0.0")]
        private IDataLocation m_dataloc;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("RelocationList")]
        private RelocationList m_rlRelocationList;

        [StorageVersion("3.3.0.0-3.5.0.99")]
        [DefaultSerialization("CodeBytes")]
        private byte[] CodeBytes
        {
            get
            {
                // ToArray copies the whole stream, so large code is copied in one piece.
                return m_msCodeStream == null ? new byte[0] : m_msCodeStream.ToArray();
            }

            set
            {
                if (value == null) return;
                m_msCodeStream = new ChunkedMemoryStream(value);
            }
        }

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("CodeBytesX")]
        private LList<byte[]> CodeBytesX
        {
            get
            {
                if (m_msCodeStream == null) return null;

                LList<byte[]> lList = new LList<byte[]>();

                int nLength = (int)m_msCodeStream.Length;
                // Full packages come first and the remainder follows as a shorter final package.
                // For example, 150000 bytes give two 65536-byte packages and one of 18928 bytes.
                // Reading leaves the stream Position at its end.
                int nPackages = nLength / 65536;

                m_msCodeStream.Position = 0;
                for (int i = 0; i < nPackages; i++)
                {
                    byte[] byPackageBytes = new byte[65536];
                    m_msCodeStream.Read(byPackageBytes, 0, 65536);
                    lList.Add(byPackageBytes);
                }

                // The remainder is whatever follows the last full package; nothing is added when
                // the length is an exact multiple of 65536.
                int iRest = (int)(m_msCodeStream.Length - m_msCodeStream.Position);
                if (iRest > 0)
                {
                    byte[] byRestBytes = new byte[iRest];
                    m_msCodeStream.Read(byRestBytes, 0, iRest);
                    lList.Add(byRestBytes);
                }

                return lList;
            }
            set
            {
                if (value == null)
                {
                    m_msCodeStream = null;
                    return;
                }

                // The packages are written back in list order, which rebuilds the original byte
                // sequence no matter how large each package is.
                m_msCodeStream = new ChunkedMemoryStream();

                foreach (byte[] bytes in value)
                    m_msCodeStream.Write(bytes, 0, bytes.Length);
            }
        }

        [DefaultSerialization("flags")]
        [StorageVersion("3.4.1.0")]
        private CompiledCodeFlags m_flags;

        /// <summary>
        /// Set by DefineBreakpoint and used up by the next AppendInstruction, so a breakpoint
        /// always belongs to the first instruction that follows its definition.
        /// </summary>
        private IBreakpoint m_BPToAdd;
        private int m_nBPLength;

        /// <summary>
        /// The entry list and the label table exist only until a Generate call without
        /// bKeepCompileCode, which sets both to null.
        /// </summary>
        private LList<CompiledCodeEntry> m_alCompiledEntries = new LList<CompiledCodeEntry>(100);
        /// <summary>
        /// Keyed by label text, so each name maps to one Label object.
        /// </summary>
        private LDictionary<string, Label> m_htLabels = new LDictionary<string, Label>();


        public int CodeSize
        {
            get { return m_msCodeStream == null ? 0 : (int)m_msCodeStream.Length; }
        }
        /// <summary>
        /// Needs code produced by Generate or loaded through CodeBytes or CodeBytesX; until then
        /// the stream is null.
        /// </summary>
        public void GetCode(BinaryWriter binwriter)
        {
            binwriter.Write(m_msCodeStream.ToArray());
        }
        private ChunkedMemoryStream m_msCodeStream;

        public IRelocationList RelocationList
        {
            get { return m_rlRelocationList; }
        }

        public IDataLocation Location
        {
            get { return m_dataloc; }
            set { m_dataloc = value; }
        }

        /// <summary>
        /// Sums the lengths of the entries strictly after the lower index up to and including the
        /// higher index, which gives the bytes between the end of one entry and the end of the
        /// other. The result is positive for forward references and negative for backward ones. For
        /// example, with lengths [2,5,3,4], a use at 0 and a definition at 2 give 8, and a
        /// definition at 0 with a use at 3 gives -(5+3+4) = -12.
        /// </summary>
        private int GetDistance(int iDefinition, int iUsage)
        {
            bool bswap = false;
            int from = iUsage;
            int to = iDefinition;
            // A use after its definition is a backward jump, so the range is walked from the
            // definition and the sign is flipped at the end.
            if (iUsage > iDefinition)
            {
                bswap = true;
                from = iDefinition;
                to = iUsage;
            }
            int nDistance = 0;
            // Each entry's current Length is used, so the result depends on breakpoint padding and
            // on any earlier Replace calls that changed instruction sizes.
            for (int i = from + 1; i <= to; i++)
            {
                CompiledCodeEntry e = m_alCompiledEntries[i];
                nDistance += e.Length;
            }
            if (bswap)
                nDistance *= -1;
            return nDistance;
        }

        /// <summary>
        /// First of the three passes in Generate. Each label use gets a distance from the current
        /// entry lengths, which the code generator may use to choose a shorter jump form.
        /// </summary>
        private void OptimizeJumpInstructions(Code386 codegen)
        {
            ICollection labels = m_htLabels.Values;
            foreach (Label label in labels)
            {
                int[] arIndices = label.Usages;
                int iDefinition = label.InstructionIndex;
                for (int i = 0; i < arIndices.Length; i++)
                {
                    CompiledCodeEntry e = this[arIndices[i]];
                    // Jump table slots are not jump instructions and keep their fixed 4-byte size.
                    if (e.Type == CodeEntryType.JumpTable)
                        continue;	// seems to be an <ADR> instruction

                    // if no breakpoint and no long breakpoints are defined, 
                    // the code is optimized to privide short jumps
                    if (e.BP != null && m_nBPLength > 2)
                        continue;

                    // At this point breakpoint instructions still count with their reserved full
                    // breakpoint length.
                    int nDistance = GetDistance(iDefinition, arIndices[i]);

                    codegen.OptimizeJumpInstruction(arIndices[i], nDistance);
                }
            }
        }

        /// <summary>
        /// Last pass before emitting. Every use now gets its final distance: jump tables store it
        /// in their matching slots, and other entries are patched by the code generator.
        /// </summary>
        private void ResolveReferences(Code386 codegen)
        {
            ICollection labels = m_htLabels.Values;
            foreach (Label label in labels)
            {
                // An undefined label does not throw; DebugAssert appends an Error entry to the end
                // of the list, and the emit loop in Generate later reports it to the parse tree.
                DebugAssert(label.Defined, "Label not defined");
                int[] arIndices = label.Usages;
                int iDefinition = label.InstructionIndex;
                for (int i = 0; i < arIndices.Length; i++)
                {
                    int nDistance = GetDistance(iDefinition, arIndices[i]);

                    CompiledCodeEntry e = this[arIndices[i]];
                    // The distance for a jump table use is measured from the table's end, and
                    // JumpTable.ResolveLabel converts it to an offset from the table start.
                    if (e.Type == CodeEntryType.JumpTable)
                    {
                        JumpTable jt = e as JumpTable;
                        jt.ResolveLabel(nDistance, label.LabelText);
                    }
                    else
                    {
                        codegen.ResolveLabel(arIndices[i], nDistance);
                    }
                }
            }
        }

        /// <summary>
        /// Walks all entries with a running code offset, stores each breakpoint's offset and
        /// decides how much padding follows its instruction. The goal is that the breakpoint length
        /// is covered either by the instructions that follow or, where the CPU would leave
        /// straight-line code sooner, by NOPs. The successor offset recorded on the breakpoint is
        /// where execution goes on after the covered bytes.
        /// </summary>
        public void OptimizeBreakPointPositions(Code386 codegen)
        {
            int iCodeOffset = 0;

            for (int i = 0; i < m_alCompiledEntries.Count; ++i)
            {
                CompiledCodeEntry cce = m_alCompiledEntries[i];

                switch (cce.Type)
                {
                    case CodeEntryType.Instruction:

                        IBreakpoint bp = cce.BP;

                        if (bp != null)
                        {
                            bp.Offset = iCodeOffset;
                            Instruction instr = cce as Instruction;
                            // Setting 0 before anything is measured makes Length return the bare
                            // instruction size instead of the reserved maximum.
                            instr.BreakpointNOPs = 0;

                            // An unconditional jump is not padded and gets no fall-through
                            // successor here.
                            if (codegen.IsUnconditionalJump(cce.Code))
                            {
                                // directly go to the jump location, the cpu never falls through
                                iCodeOffset += cce.Length;
                                continue;
                            }

                            int iBreakpointLength = cce.Length;
                            int nextindex = i + 1;
                            // Following entries count toward the breakpoint length. For example,
                            // with a 5-byte length, a 2-byte breakpoint instruction, then a 2-byte
                            // plain instruction, then a call: 2+2=4 is short, so 1 NOP is added
                            // and the successor is at offset+5. When plain instructions fill the
                            // length without reaching such a stop, no NOPs are added and the
                            // successor may lie past offset+5.
                            while (iBreakpointLength < m_nBPLength)
                            {
                                CompiledCodeEntry cceNext = m_alCompiledEntries[nextindex];
                                // Comment and Error entries have null Code and length 0, so they
                                // are passed over without adding anything.
                                if (cceNext.BP != null ||
                                    cceNext.Code != null && (
                                        codegen.IsJumpInstruction(cceNext.Code) ||
                                        codegen.IsCallInstruction(cceNext.Code)))
                                {
                                    // breakpoint or jump- or call instruction reached - the CPU will leave the PLC-Code so stop here
                                    instr.BreakpointNOPs = (sbyte)(m_nBPLength - iBreakpointLength);
                                    iBreakpointLength += instr.BreakpointNOPs;
                                    break;
                                }
                                iBreakpointLength += cceNext.Length;
                                nextindex++;
                            }

                            // The first successor must lie at least one breakpoint length after
                            // the breakpoint offset, which the assert below checks.
                            bp.AddAssemblySuccessor(iCodeOffset + iBreakpointLength);
                            Debug.Assert(bp.AssemblySuccessors.Length > 0 && !(bp.Offset + m_nBPLength > bp.AssemblySuccessors[0]));
                        }
                        iCodeOffset += cce.Length;
                        break;

                    default:
                        iCodeOffset += cce.Length;
                        break;
                }
            }
        }

        /// <summary>
        /// Generates the final machine code, AFTER all assembler instructions are generated correctly.
		/// Non-short-jump code is generated at this time, references to labels are resolved 
        /// </summary>
        /// <param name="codegen">Machine-Code-Generator</param>
        /// <param name="cpou">program organizational unit, where the code is in</param>
        /// <param name="bKeepCompileCode">False: the code is generated but the generation information (like references) is invalids</param>
        public void Generate(Code386 codegen, ICompiledPOU cpou, bool bKeepCompileCode)
        {
            // The order matters: jump sizes must be settled before padding is measured, and
            // ResolveReferences needs the final lengths that padding produces.
            OptimizeJumpInstructions(codegen);
            OptimizeBreakPointPositions(codegen);
            ResolveReferences(codegen);

            int iCodeOffset = 0;
            // Relocations and code are rebuilt from scratch on every call, so any earlier output
            // is replaced.
            m_rlRelocationList = new RelocationList();
            m_msCodeStream = new ChunkedMemoryStream();
            BinaryWriter bw = new BinaryWriter(m_msCodeStream);
            foreach (CompiledCodeEntry cce in m_alCompiledEntries)
            {
                switch (cce.Type)
                {
                    case CodeEntryType.Instruction:
                    case CodeEntryType.Constant:
                        cce.WriteCode(bw);
                        RelocationList reloclist = cce.RelocList;
                        if (reloclist != null)
                        {
                            // Entry relocations are relative to the entry. A copy is moved by the
                            // entry's code offset and then merged, so the entry's own list stays
                            // relative and Generate can run again.
                            IRelocationList rlObjFile = reloclist.Duplicate();
                            rlObjFile.AddOffset(iCodeOffset);
                            m_rlRelocationList.Merge(rlObjFile);
                        }
                        IBreakpoint bp = cce.BP;
                        if (bp != null)
                        {
                            Debug.Assert(bp.Offset == iCodeOffset);

                            bp.Offset = iCodeOffset;
                            int iDistance = 0;
                            bool bCondJump = true;
                            // For a breakpoint on a jump, the jump target is added as another
                            // successor. The distance counts from the instruction's end, so the
                            // target is offset + Length + distance; for example, offset 100,
                            // length 5 and distance -20 give 85.
                            if (codegen.AnalyzeJumpInstruction(cce.Code, out iDistance, out bCondJump))
                            {
                                // Length includes the padding, so the jump distance is measured
                                // from the end of the NOPs.
                                int iLength = cce.Length + iDistance;
                                Debug.Assert(Math.Abs(iLength) >= m_nBPLength, "Breakpoint distance too small");
                                bp.AddAssemblySuccessor(iCodeOffset + iLength);
                            }
                        }

                        iCodeOffset += cce.Length;
                        break;

                    case CodeEntryType.JumpTable:
                        cce.WriteCode(bw);
                        iCodeOffset += cce.Length;
                        break;

                    // Error entries emit no bytes and do not move the offset; their text goes to
                    // the parse tree of the unit being compiled.
                    case CodeEntryType.Error:
                        cpou.ParseTree.AddError(cce.Message);
                        break;

                    default:
                        break;
                }
            }
            bw.Flush();
            m_msCodeStream.Flush();

            // After this, GenerateDisassembly returns false and every method that touches the
            // entry list or the labels fails, because both are null.
            if (!bKeepCompileCode)
            {
                // delete Compiled code information
                m_alCompiledEntries.Clear();
                m_alCompiledEntries = null;
                m_htLabels.Clear();
                m_htLabels = null;
            }
        }

        /// <summary>
        /// Writes one line per instruction, per padding NOP, per 4 constant bytes and per jump
        /// table slot, plus comment and error text. It returns false when the list is missing or
        /// empty, or when any instruction cannot be disassembled.
        /// </summary>
        public bool GenerateDisassembly(TextWriter tw)
        {
            if (m_alCompiledEntries == null ||
                m_alCompiledEntries.Count == 0)
                return false;

            int nOffsetInInstruction = 0;
            bool bOK = true;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(100);

            // A negative width left-aligns the hex column within 16 characters.
            const int nMarginWidth = -16;
            string stFormat = "{0:D6}  {1}  {2:X8}\t{3," + nMarginWidth + "} :   {4}";
            int iLine = 1;
            for (int i = 0; i < m_alCompiledEntries.Count; ++i)
            {
                CompiledCodeEntry cce = m_alCompiledEntries[i];
                switch (cce.Type)
                {
                    case CodeEntryType.Instruction:
                        Instruction instr = cce as Instruction;
                        sb.Length = 0;
                        string stBPMark = "  ";
                        if (cce.BP != null)
                            stBPMark = "BP";
                        if (ms_DisAssembler.DisassembleInstruction(cce.Code, nOffsetInInstruction, sb, instr.IsSSEInstruction) > 0)
                            tw.WriteLine(stFormat, iLine, stBPMark, nOffsetInInstruction, cce.HexString, sb.ToString());
                        else
                        {
                            tw.WriteLine(stFormat, iLine, stBPMark, nOffsetInInstruction, cce.HexString, "INVALID INSTRUCTION!");
                            bOK = false;
                        }
                        stBPMark = "  ";
                        ++iLine;
                        // The offset moves by the instruction bytes first and then by each NOP
                        // separately, so listed offsets follow the emitted layout.
                        nOffsetInInstruction += cce.Code.Length;

                        // The NOP lines keep a blank breakpoint mark, since only the instruction
                        // itself carries the breakpoint.
                        ArrayList nops = instr.GetNOPs();
                        if (nops != null)
                        {
                            sb.Length = 0;
                            foreach (Instruction localinstr in nops)
                            {
                                if (ms_DisAssembler.DisassembleInstruction(localinstr.Code, nOffsetInInstruction, sb, false) > 0)
                                    tw.WriteLine(stFormat, iLine, stBPMark, nOffsetInInstruction, localinstr.HexString, sb.ToString());
                                else
                                {
                                    tw.WriteLine(stFormat, iLine, stBPMark, nOffsetInInstruction, localinstr.HexString, "INVALID INSTRUCTION!");
                                    bOK = false;
                                }
                                ++iLine;
                                nOffsetInInstruction += localinstr.Code.Length;
                            }
                        }
                        break;

                    case CodeEntryType.Constant:
                        tw.WriteLine(";Begin constant");

                        int nOffsetInConstant = nOffsetInInstruction;

                        string st = string.Empty;
                        byte[] byAll = cce.Code;
                        for (int j = 0; j < byAll.Length; j++)
                        {
                            st += string.Format("{0:X2}", byAll[j]);
                            // A line is printed after every fourth byte and the constant's offset
                            // moves by 4.
                            if (((j + 1) % 4) == 0)	// print 4 bytes per line
                            {
                                tw.WriteLine("{0:D6}      {1:X8}\t{2}",
                                    iLine, nOffsetInConstant, st);
                                st = string.Empty;
                                nOffsetInConstant += 4;
                                ++iLine;
                            }
                        }
                        // Prints the leftover bytes when the constant length is not a multiple of
                        // 4; for example, 6 bytes give one line of 4 and one of 2.
                        if (st.Length > 0)
                        {
                            tw.WriteLine("{0:D6}      {1:X8}\t{2}",
                                iLine, nOffsetInConstant, st);
                            ++iLine;
                        }

                        tw.WriteLine(";End constant");
                        nOffsetInInstruction += cce.Length;
                        break;

                    case CodeEntryType.JumpTable:
                        JumpTable jt = cce as JumpTable;
                        string stJTDescr = string.Format(";Begin jumptable: {0} - {1}", jt.Start, jt.End);
                        tw.WriteLine(stJTDescr);
                        // The jump table prints its own slot lines and returns how many it
                        // printed, which keeps the line numbers in step.
                        iLine += jt.Disassemble(nOffsetInInstruction, iLine, tw);
                        tw.WriteLine(";End jumptable");
                        nOffsetInInstruction += cce.Length;
                        break;

                    case CodeEntryType.Comment:
                    case CodeEntryType.Error:
                        // A message that already ends with a line break is written as it is, so it
                        // does not get a second break.
                        if (cce.Message.EndsWith("\r\n"))
                            tw.Write(cce.Message);
                        else
                            tw.WriteLine(cce.Message);
                        break;

                    default:
                        break;
                }
            }

            return bOK;
        }

        /// <summary>
        /// The returned index is what DefineLabel, UseLabel, Replace and the relocation methods
        /// take to refer to this instruction.
        /// </summary>
        public int AppendInstruction(params byte[] byInstruction)
        {
            Instruction instrAdd = new Instruction(byInstruction);
            m_alCompiledEntries.Add(instrAdd);
            int iIndex = m_alCompiledEntries.Count - 1;

            // The pending breakpoint is attached only here, so constants, tables, comments and
            // errors appended in between do not take it.
            if (m_BPToAdd != null)
            {
                instrAdd.BP = m_BPToAdd;
                m_BPToAdd = null;
            }
            return iIndex;
        }

        /// <summary>
        /// The breakpoint comes from the call expression when there is one, otherwise from the
        /// newer code adapter interface, and otherwise from the expression itself. Its offsets are
        /// given as 0 here because OptimizeBreakPointPositions sets the real offset later; a second
        /// call before the next instruction replaces the pending one.
        /// </summary>
        public void DefineBreakpoint(IExprement expr, ICodeAdapter codeadapter)
        {
            if (expr is ICallExpression2)
            {
                m_BPToAdd = (expr as ICallExpression2).SetCallBreakpoint(0, 0);
            }
            else if (codeadapter is ICodeAdapter2)
            {
                m_BPToAdd = (codeadapter as ICodeAdapter2).SetBreakpoint(expr, 0, 0);
            }
            else
            {
                m_BPToAdd = expr.SetBreakpoint(0, 0);
            }
        }

        /// <summary>
        /// Constant bytes are emitted as they are and can carry relocations, but never a
        /// breakpoint.
        /// </summary>
        public int AppendConstant(byte[] byConstant)
        {
            Constant constAdd = new Constant(byConstant);
            m_alCompiledEntries.Add(constAdd);
            return m_alCompiledEntries.Count - 1;
        }

        public int AppendConstant(string st, Encoding encoding)
        {
            Constant constAdd = new Constant(st, encoding);
            m_alCompiledEntries.Add(constAdd);
            return m_alCompiledEntries.Count - 1;
        }

        /// <summary>
        /// For a jump table this is a freshly built copy; for Comment and Error entries it is null.
        /// </summary>
        public byte[] GetCode(int iIndex)
        {
            CompiledCodeEntry cce = m_alCompiledEntries[iIndex];
            return cce.Code;
        }

        public CompiledCodeEntry this[int i]
        {
            get
            {
                return m_alCompiledEntries[i];
            }
        }
        
        /// <summary>
        /// Only instructions and constants take new bytes; other entry types are skipped without
        /// notice. A new size changes Length and therefore every distance computed after this call.
        /// </summary>
        public void Replace(int iIndex, byte[] byCode)
        {
            CompiledCodeEntry cce = m_alCompiledEntries[iIndex];
            if (cce.Type != CodeEntryType.Instruction && cce.Type != CodeEntryType.Constant)
                return;
            cce.Code = byCode;
        }

        /// <summary>
        /// Failures do not throw; an Error entry is appended, and Generate later reports it through
        /// the parse tree.
        /// </summary>
        public void DebugAssert(bool bAssert, string stMessage)
        {
            if (!bAssert)
                AppendError("Internal Error (Code386): " + stMessage);
        }

        /// <summary>
        /// Call UseLabels on the table right after this, since it records uses against the last
        /// appended entry.
        /// </summary>
        public int AppendJumpTable(JumpTable jt)
        {
            m_alCompiledEntries.Add(jt);
            return m_alCompiledEntries.Count - 1;
        }

        public int AppendComment(string stComment)
        {
            m_alCompiledEntries.Add(new StringEntry(stComment, CodeEntryType.Comment));
            return m_alCompiledEntries.Count - 1;
        }

        public int AppendError(string stError)
        {
            m_alCompiledEntries.Add(new StringEntry(stError, CodeEntryType.Error));
            return m_alCompiledEntries.Count - 1;
        }

        private Label FindLabel(string stLabel)
        {
            Label result;
            m_htLabels.TryGetValue(stLabel, out result);
            return result;
        }

        /// <summary>
        /// The label belongs to the last appended entry and stands after it, so the entry it
        /// follows must be appended first. A label created earlier by UseLabel keeps its usages and
        /// gets its index here; defining the same name again moves it to the newer entry.
        /// </summary>
        public string DefineLabel(string stLabel)
        {
            DebugAssert(m_alCompiledEntries.Count > 0, "Resolve labels");
            Label label = FindLabel(stLabel);
            // A label used before it is defined already exists, so only a label never seen before
            // is created here.
            if (label == null)
            {
                label = new Label(m_alCompiledEntries.Count - 1, true, stLabel);
                m_htLabels.Add(label.LabelText, label);
                return stLabel;
            }
            // Updates a label created by UseLabel, or a label defined earlier, with the current
            // entry.
            label.Defined = true;
            label.InstructionIndex = m_alCompiledEntries.Count - 1;
            return stLabel;
        }

        /// <summary>
        /// The last appended entry becomes a user of the label, so the jump or table that refers to
        /// it must be appended before this call. If the label does not exist yet, a placeholder is
        /// created that DefineLabel completes later.
        /// </summary>
        public string UseLabel(string stLabel)
        {
            DebugAssert(m_alCompiledEntries.Count > 0, "Resolve labels");
            Label label = FindLabel(stLabel);
            if (label == null)
            {
                label = new Label(-1, false, stLabel);
                // The usages come back in the order they were added, and each one is resolved
                // separately by index.
                label.AddUsage(m_alCompiledEntries.Count - 1);
                m_htLabels.Add(label.LabelText, label);
                return stLabel;
            }
            label.AddUsage(m_alCompiledEntries.Count - 1);
            return stLabel;
        }

        /// <summary>
        /// The offset is relative to the start of the entry; Generate later moves it by the entry's
        /// code offset. Jump table and comment or error entries ignore it.
        /// </summary>
        public void AddCallRelocation(int iInstructionIndex, int iArea, int nOffsetInInstruction, int nSignatureId)
        {
            CompiledCodeEntry cce = m_alCompiledEntries[iInstructionIndex];
            cce.AddCallRelocation(iArea, nOffsetInInstruction, nSignatureId);
        }

        public void AddRelocation(int iInstructionIndex, int iArea, int nOffsetInInstruction)
        {
            CompiledCodeEntry cce = m_alCompiledEntries[iInstructionIndex];
            cce.AddRelocation(iArea, nOffsetInInstruction);
        }

        /// <summary>
        /// Returns the live stream rather than a copy, so its Position is left wherever the caller
        /// or CodeBytesX put it.
        /// </summary>
        public Stream GetCode()
        {
            return m_msCodeStream;
        }

        /// <summary>
        /// Returns true only when every bit of flag is set. For example, asking for two combined
        /// bits when only one is set returns false.
        /// </summary>
        public bool GetFlag(CompiledCodeFlags flag)
        {
            return (m_flags & flag) == flag;
        }

        /// <summary>
        /// Sets or clears all bits of flag together and leaves all other bits as they are.
        /// </summary>
        public void SetFlag(CompiledCodeFlags flag, bool bSet)
        {
            if (bSet)
                m_flags = m_flags | flag;
            else
                m_flags = m_flags & ~flag;
        }

        public void ClearListEntries() { }

        #endregion
    }
}
