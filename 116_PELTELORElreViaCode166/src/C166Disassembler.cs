/*
 * Turns C166 instruction values into one line of disassembly text each, appended to a
 * caller-supplied StringBuilder. A public DisassembleInstruction overload takes either a 32-bit or
 * a 16-bit instruction value. It splits that value through the shared Int32Union into an opcode
 * byte and operand bytes, which it stores in static fields. It then writes the offset, segment,
 * breakpoint and encoding columns, and calls the private overload only when the opcode's _opDesc
 * entry agrees with the length that was passed in. The private overload switches on the opcode to
 * pick an operand layout, builds the operands with helpers such as Reg4, Reg8, Rel8, Bit8, Data8
 * and Data16, and drops them into the entry's mnemonic template. The decoded bytes live in static
 * fields shared by every call, so one decode must finish before the next begins.
 */
using PELTELOR.ElreVia.Utilities;
using System;
using System.Text;
namespace PELTELOR.ElreVia.Code166 {
    /// <summary>
    /// Every field and method here is static, so the class is used through its name and all
    /// decoding state is shared across callers. A public overload must fill the static fields
    /// before the private DisassembleInstruction reads them.
    /// </summary>
    public abstract class C166Disassembler {
        /// <summary>
        /// One entry per opcode byte value, saying how to print it and how long the instruction is.
        /// The two public overloads and the operand formatter all read the same entry through
        /// (byte)_oc.
        /// </summary>
        private struct OpcodeDesc {
            /// <summary>
            /// Composite format string whose {0} receives the operand text. Mnemonics are padded to
            /// eight characters so operands start in the same column. An entry whose template is a
            /// bare "{0}" prints only what the operand formatter produced.
            /// </summary>
            public string _stMnemonic;
            /// <summary>
            /// True marks a 16-bit instruction, false a 32-bit one. The 16-bit overload decodes
            /// only entries with true and the 32-bit overload only entries with false. Rel8 also
            /// uses this flag to add 2 or 4 bytes before applying a relative displacement.
            /// </summary>
            public bool _bSingleWord;
            /// <summary>
            /// Passed to Reg4 and Reg8 so that byte operations name byte registers (RLn/RHn,
            /// DPPLnn, SFRLnn) instead of word registers.
            /// </summary>
            public bool _bByteOp;
            public OpcodeDesc(string stMnemonic, bool bSingleWord, bool bByteOp) {
                this._stMnemonic = stMnemonic;
                this._bSingleWord = bSingleWord;
                this._bByteOp = bByteOp;
            }
        }
        /// <summary>
        /// Sign bit of a byte (80h). Data8 tests it to decide whether an 8-bit immediate also gets
        /// a negative reading.
        /// </summary>
        static readonly byte MSB_BYTE = 128;
        /// <summary>
        /// Sign bit of a 16-bit word (8000h). Data16 and the register-plus-offset MOV forms test it
        /// to show a negative value or offset.
        /// </summary>
        static readonly ushort MSB_USHORT = 32768;
        /// <summary>
        /// Scratch union shared by all calls. The public overloads write the instruction into it,
        /// as m_uint or as m_ushort0/m_ushort1, and read it back as bytes and halves. Which byte of
        /// the instruction each field holds is set by Int32Union.
        /// </summary>
        static Int32Union _union = Int32Union.Empty();
        /// <summary>
        /// Opcode byte of the instruction being decoded, cast to OC. It is cast back to byte to
        /// index _opDesc, so every byte value 0..255 has a table entry.
        /// </summary>
        static PELTELOR.ElreVia.Code166.OC _oc = OC.UNUSED0;
        /// <summary>
        /// _by1.._by3 are the operand bytes taken from m_byte1..m_byte3. The 16-bit overload sets
        /// _by2 and _by3 to zero, so any form that reads them on that path sees 0.
        /// </summary>
        static byte _by1 = 0;
        static byte _by2 = 0;
        static byte _by3 = 0;
        /// <summary>
        /// Copy of m_ushort1, the 16-bit operand field. Most 32-bit forms read their memory
        /// address, immediate, offset or call target from it. The 16-bit overload sets it to zero.
        /// </summary>
        static ushort _usData16 = 0;
        /// <summary>
        /// Holds the same value as _usData16. Only the EXT_PAGE_SEG page form reads it, for the
        /// #PAG(...) operand.
        /// </summary>
        static ushort _us1 = 0;
        /// <summary>
        /// Sixteen condition names indexed by a 4-bit field, so any nibble value 0..15 is in range.
        /// JMPR takes the index from the opcode's high nibble; JMPI, CALLI, JMPA and CALLA take it
        /// from the high nibble of _by1.
        /// </summary>
        static string[] _ConditionCodeStrings = new string[] {"cc_UC", "cc_NET", "cc_Z(EQ)", "cc_NZ(NE)", "cc_V", "cc_NV", "cc_N", "cc_NN", "cc_C(ULT)", "cc_NC(UGE)", "cc_SGT", "cc_SLE", "cc_SLT", "cc_SGE", "cc_UGT", "cc_ULE"};
        /// <summary>
        /// 256 entries indexed by the opcode byte, so entry n describes opcode byte n. A mnemonic
        /// appears several times because each addressing form has its own opcode byte, and each
        /// entry has its own length and byte-operation flags. Reordering or removing entries shifts
        /// every later opcode onto the wrong description.
        /// </summary>
        private static readonly C166Disassembler.OpcodeDesc[] _opDesc = {
            new C166Disassembler.OpcodeDesc("ADD     {0}", true, false),
            new C166Disassembler.OpcodeDesc("ADDB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("ADD     {0}", false, false),
            new C166Disassembler.OpcodeDesc("ADDB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("ADD     {0}", false, false),
            new C166Disassembler.OpcodeDesc("ADDB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("ADD     {0}", false, false),
            new C166Disassembler.OpcodeDesc("ADDB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("ADD     {0}", true, false),
            new C166Disassembler.OpcodeDesc("ADDB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("BFLDL   {0}", false, false),
            new C166Disassembler.OpcodeDesc("MUL     {0}", true, false),
            new C166Disassembler.OpcodeDesc("ROL     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("ADDC    {0}", true, false),
            new C166Disassembler.OpcodeDesc("ADDCB   {0}", true, true),
            new C166Disassembler.OpcodeDesc("ADDC    {0}", false, false),
            new C166Disassembler.OpcodeDesc("ADDCB   {0}", false, true),
            new C166Disassembler.OpcodeDesc("ADDC    {0}", false, false),
            new C166Disassembler.OpcodeDesc("ADDCB   {0}", false, true),
            new C166Disassembler.OpcodeDesc("ADDC    {0}", false, false),
            new C166Disassembler.OpcodeDesc("ADDCB   {0}", false, true),
            new C166Disassembler.OpcodeDesc("ADDC    {0}", true, false),
            new C166Disassembler.OpcodeDesc("ADDCB   {0}", true, true),
            new C166Disassembler.OpcodeDesc("BFLDH   {0}", false, false),
            new C166Disassembler.OpcodeDesc("MULU    {0}", true, false),
            new C166Disassembler.OpcodeDesc("ROL     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("SUB     {0}", true, false),
            new C166Disassembler.OpcodeDesc("SUBB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("SUB     {0}", false, false),
            new C166Disassembler.OpcodeDesc("SUBB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("SUB     {0}", false, false),
            new C166Disassembler.OpcodeDesc("SUBB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("SUB     {0}", false, false),
            new C166Disassembler.OpcodeDesc("SUBB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("SUB     {0}", true, false),
            new C166Disassembler.OpcodeDesc("SUBB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("BCMP    {0}", false, false),
            new C166Disassembler.OpcodeDesc("PRIOR   {0}", true, false),
            new C166Disassembler.OpcodeDesc("ROR     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("SUBC    {0}", true, false),
            new C166Disassembler.OpcodeDesc("SUBCB   {0}", true, true),
            new C166Disassembler.OpcodeDesc("SUBC    {0}", false, false),
            new C166Disassembler.OpcodeDesc("SUBCB   {0}", false, true),
            new C166Disassembler.OpcodeDesc("SUBC    {0}", false, false),
            new C166Disassembler.OpcodeDesc("SUBCB   {0}", false, true),
            new C166Disassembler.OpcodeDesc("SUBC    {0}", false, false),
            new C166Disassembler.OpcodeDesc("SUBCB   {0}", false, true),
            new C166Disassembler.OpcodeDesc("SUBC    {0}", true, false),
            new C166Disassembler.OpcodeDesc("SUBCB   {0}", true, true),
            new C166Disassembler.OpcodeDesc("BMOVN   {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("ROR     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("CMP     {0}", true, false),
            new C166Disassembler.OpcodeDesc("CMPB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("CMP     {0}", false, false),
            new C166Disassembler.OpcodeDesc("CMPB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("CMP     {0}", false, false),
            new C166Disassembler.OpcodeDesc("CMPB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("CMP     {0}", true, false),
            new C166Disassembler.OpcodeDesc("CMPB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("BMOV    {0}", false, false),
            new C166Disassembler.OpcodeDesc("DIV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("SHL     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("XOR     {0}", true, false),
            new C166Disassembler.OpcodeDesc("XORB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("XOR     {0}", false, false),
            new C166Disassembler.OpcodeDesc("XORB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("XOR     {0}", false, false),
            new C166Disassembler.OpcodeDesc("XORB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("XOR     {0}", false, false),
            new C166Disassembler.OpcodeDesc("XORB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("XOR     {0}", true, false),
            new C166Disassembler.OpcodeDesc("XORB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("BOR     {0}", false, false),
            new C166Disassembler.OpcodeDesc("DIVU    {0}", true, false),
            new C166Disassembler.OpcodeDesc("SHL     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("AND     {0}", true, false),
            new C166Disassembler.OpcodeDesc("ANDB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("AND     {0}", false, false),
            new C166Disassembler.OpcodeDesc("ANDB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("AND     {0}", false, false),
            new C166Disassembler.OpcodeDesc("ANDB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("AND     {0}", false, false),
            new C166Disassembler.OpcodeDesc("ANDB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("AND     {0}", true, false),
            new C166Disassembler.OpcodeDesc("ANDB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("BAND    {0}", false, false),
            new C166Disassembler.OpcodeDesc("DIVL    {0}", true, false),
            new C166Disassembler.OpcodeDesc("SHR     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("OR      {0}", true, false),
            new C166Disassembler.OpcodeDesc("ORB     {0}", true, true),
            new C166Disassembler.OpcodeDesc("OR      {0}", false, false),
            new C166Disassembler.OpcodeDesc("ORB     {0}", false, true),
            new C166Disassembler.OpcodeDesc("OR      {0}", false, false),
            new C166Disassembler.OpcodeDesc("ORB     {0}", false, true),
            new C166Disassembler.OpcodeDesc("OR      {0}", false, false),
            new C166Disassembler.OpcodeDesc("ORB     {0}", false, true),
            new C166Disassembler.OpcodeDesc("OR      {0}", true, false),
            new C166Disassembler.OpcodeDesc("ORB     {0}", true, true),
            new C166Disassembler.OpcodeDesc("BXOR    {0}", false, false),
            new C166Disassembler.OpcodeDesc("DIVLU   {0}", true, false),
            new C166Disassembler.OpcodeDesc("SHR     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("CMPI1   {0}", true, false),
            new C166Disassembler.OpcodeDesc("NEG     {0}", true, false),
            new C166Disassembler.OpcodeDesc("CMPI1   {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("CMPI1   {0}", false, false),
            new C166Disassembler.OpcodeDesc("IDLE    {0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("JB      {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("CMPI2   {0}", true, false),
            new C166Disassembler.OpcodeDesc("CPL     {0}", true, false),
            new C166Disassembler.OpcodeDesc("CMPI2   {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("CMPI2   {0}", false, false),
            new C166Disassembler.OpcodeDesc("PWRD    {0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("JNB     {0}", false, false),
            new C166Disassembler.OpcodeDesc("TRAP    {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPI    {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("CMPD1   {0}", true, false),
            new C166Disassembler.OpcodeDesc("NEGB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("CMPD1   {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("DISWDT  {0}", false, false),
            new C166Disassembler.OpcodeDesc("CMPD1   {0}", false, false),
            new C166Disassembler.OpcodeDesc("SRVWDT  {0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("JBC     {0}", false, false),
            new C166Disassembler.OpcodeDesc("CALLI   {0}", true, false),
            new C166Disassembler.OpcodeDesc("ASHR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("CMPD2   {0}", true, false),
            new C166Disassembler.OpcodeDesc("CPLB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("CMPD2   {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("EINIT   {0}", false, false),
            new C166Disassembler.OpcodeDesc("CMPD2   {0}", false, false),
            new C166Disassembler.OpcodeDesc("SRST    {0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("JNBS    {0}", false, false),
            new C166Disassembler.OpcodeDesc("CALLR   {0}", true, false),
            new C166Disassembler.OpcodeDesc("ASHR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVBZ   {0}", true, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOVBZ   {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", false, false),
            new C166Disassembler.OpcodeDesc("MOVBZ   {0}", false, false),
            new C166Disassembler.OpcodeDesc("SCXT    {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("CALLA   {0}", false, false),
            new C166Disassembler.OpcodeDesc("RET     {0}", true, false),
            new C166Disassembler.OpcodeDesc("NOP     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVBS   {0}", true, false),
            new C166Disassembler.OpcodeDesc("{0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVBS   {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", false, false),
            new C166Disassembler.OpcodeDesc("MOVBS   {0}", false, false),
            new C166Disassembler.OpcodeDesc("SCXT    {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("CALLS   {0}", false, false),
            new C166Disassembler.OpcodeDesc("RETS    {0}", true, false),
            new C166Disassembler.OpcodeDesc("{0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("PCALL   {0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", false, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("MOV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("JMPA    {0}", false, false),
            new C166Disassembler.OpcodeDesc("RETP    {0}", true, false),
            new C166Disassembler.OpcodeDesc("PUSH    {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", true, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", true, true),
            new C166Disassembler.OpcodeDesc("MOV     {0}", false, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("MOV     {0}", false, false),
            new C166Disassembler.OpcodeDesc("MOVB    {0}", false, true),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("{0}", false, false),
            new C166Disassembler.OpcodeDesc("JMPS    {0}", false, false),
            new C166Disassembler.OpcodeDesc("RETI    {0}", true, false),
            new C166Disassembler.OpcodeDesc("POP     {0}", true, false),
            new C166Disassembler.OpcodeDesc("JMPR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BCLR    {0}", true, false),
            new C166Disassembler.OpcodeDesc("BSET    {0}", true, false)
        };
        /// <summary>
        /// Mnemonics for the ATOMIC/EXTR form, padded to eight characters like the _opDesc
        /// templates. That case writes the mnemonic into the operand text itself and then passes it
        /// through the entry's template.
        /// </summary>
        private static string[] D1Mnemonic = {"ATOMIC  ", "EXTR    "};
        /// <summary>
        /// Mnemonics for the EXTS/EXTP family, indexed 0..3 by bits 7 and 6 of _by1. Odd indices
        /// (EXTP, EXTPR) take a page operand in EXT_PAGE_SEG; even indices take a segment operand.
        /// </summary>
        private static string[] D7DCMnemonic = {"EXTS    ", "EXTP    ", "EXTSR   ", "EXTPR   "};
        /// <summary>
        /// Formats only the address columns, with no encoding or operands: the offset as six hex
        /// digits, then the segment and 16-bit offset of uiStartAddress. For example, offset 10h
        /// with address 00C01234h gives "  000010   C0 1234   " followed by empty error text.
        /// </summary>
        public static string GetLineHeader (uint uiStartAddress, uint uiOffset) {
            byte bySegment = 0;
            ushort usSegmentOffset = 0;
            string stError = string.Empty;
            // An address above segment FFh still produces a line; the segment column shows the
            // truncated byte and the error text is appended after it.
            if (!SplitLinearAddress(uiStartAddress, out bySegment, out usSegmentOffset)) {
                stError = "ERROR: Invalid address";
            }
            // The three spaces after the offset stand where the instruction lines print their
            // group mark.
            return string.Format("  {0:X6}   {1:X2} {2:X4}   {3}", uiOffset, bySegment, usSegmentOffset, stError);
        }
        /// <summary>
        /// Decodes a 32-bit (two-word) instruction and appends one line to sb. It returns true only
        /// when the operand text contains no '?'. If the opcode's table entry marks it as
        /// single-word, no operand decoding happens and the line ends in a bare "???".
        /// </summary>
        public static bool DisassembleInstruction (uint uiInstruction, uint uiStartAddress, uint uiOffset, bool bBreakpoint, GroupDelimiter gdDelimiter, System.Text.StringBuilder sb) {
            // Writing the whole 32-bit value replaces everything left in the union by the previous
            // call, so every field below belongs to this instruction.
            C166Disassembler._union.m_uint = uiInstruction;
            // The low-order union byte is treated as the opcode. Every later table lookup goes
            // through this cast back to byte.
            C166Disassembler._oc = (OC)C166Disassembler._union.m_byte0;
            C166Disassembler._by1 = C166Disassembler._union.m_byte1;
            C166Disassembler._by2 = C166Disassembler._union.m_byte2;
            C166Disassembler._by3 = C166Disassembler._union.m_byte3;
            // _us1 and _usData16 both receive m_ushort1. The formatter reads _usData16 for most
            // 32-bit forms and _us1 only for the #PAG form.
            C166Disassembler._us1 = C166Disassembler._union.m_ushort1;
            C166Disassembler._usData16 = C166Disassembler._union.m_ushort1;
            // Group column: 'S' for StartGroup, 'E' for EndGroup, and a blank for any other
            // delimiter value.
            char chGroupMark = ' ';
            if (gdDelimiter == GroupDelimiter.StartGroup) {
                chGroupMark = 'S';
            }
            else {
                if (gdDelimiter == GroupDelimiter.EndGroup) {
                    chGroupMark = 'E';
                }
            }
            // bySegment and usSegmentOffset are always filled by SplitLinearAddress, even when it
            // reports failure.
            byte bySegment = 0;
            ushort usSegmentOffset = 0;
            string stError = string.Empty;
            
            // Same segment/offset split as GetLineHeader. A failure only adds error text to the
            // line and does not stop decoding.
            if (!SplitLinearAddress(uiStartAddress, out bySegment, out usSegmentOffset)) {
                stError = "ERROR: Invalid address";
            }
            
            // The 8-digit encoding plus six spaces is 14 characters, matching the 4-digit encoding
            // plus ten spaces in the 16-bit overload, so operands line up on both kinds of line.
            // The value passes through BitHelper.Swap before printing, and any address error text
            // sits between the encoding and the operands.
            string stLine = string.Format("  {0:X6} {1} {2:X2} {3:X4}  {4}  {5:X8}      {6}", new object[] {
                uiOffset,
                chGroupMark,
                bySegment,
                usSegmentOffset,
                bBreakpoint ? "BP" : "  ",
                Utilities.BitHelper.Swap(uiInstruction),
                stError
            });
            // Stays "???" when the table entry says single-word, so the mismatched length shows up
            // in the text and makes the return value false.
            string stOperands = "???";

            //Formatting instruction params
            if (!C166Disassembler._opDesc[(byte)C166Disassembler._oc]._bSingleWord) {
                stOperands = C166Disassembler.DisassembleInstruction(uiStartAddress);
            }
            // Each line ends with CR LF whatever the platform's newline is.
            sb.Append(stLine + stOperands + "\r\n");
            // Any '?' counts as failure. That includes the bare "???" left on a length mismatch
            // and the "mnemonic ???" text the formatter produces for forms it does not handle.
            return stOperands.IndexOf('?') < 0;
        }
        /// <summary>
        /// Decodes a 16-bit instruction and appends one line to sb. This mirrors the 32-bit
        /// overload but accepts only opcodes whose table entry is single-word, and it clears all
        /// operand fields that a 16-bit value does not supply.
        /// </summary>
        public static bool DisassembleInstruction (ushort usInstruction, uint uiStartAddress, uint uiOffset, bool bBreakpoint, GroupDelimiter gdDelimiter, System.Text.StringBuilder sb) {
            // Only the low half carries the instruction; the high half is cleared on the next
            // line.
            C166Disassembler._union.m_ushort0 = usInstruction;
            // Without this, m_byte2, m_byte3 and m_ushort1 would still hold data from the previous
            // call.
            C166Disassembler._union.m_ushort1 = 0;
            C166Disassembler._oc = (OC)C166Disassembler._union.m_byte0;
            C166Disassembler._by1 = C166Disassembler._union.m_byte1;
            // Zeroing these makes any 16-bit form that reads _by2, _by3, _usData16 or _us1 see 0
            // rather than bytes from the previous instruction.
            C166Disassembler._by2 = 0;
            C166Disassembler._by3 = 0;
            C166Disassembler._usData16 = 0;
            C166Disassembler._us1 = 0;
            char chGroupMark = ' ';
            if (gdDelimiter == GroupDelimiter.StartGroup) {
                chGroupMark = 'S';
            }
            else {
                if (gdDelimiter == GroupDelimiter.EndGroup) {
                    chGroupMark = 'E';
                }
            }
            byte bySegment = 0;
            ushort usSegmentOffset = 0;
            string stError = string.Empty;
            if (!SplitLinearAddress(uiStartAddress, out bySegment, out usSegmentOffset)) {
                stError = "ERROR: Invalid address";
            }

            //Formatting instruction
            string stLine = string.Format("  {0:X6} {1} {2:X2} {3:X4}  {4}  {5:X4}          {6}", new object[] {
                uiOffset,
                chGroupMark,
                bySegment,
                usSegmentOffset,
                bBreakpoint ? "BP" : "  ",
                Utilities.BitHelper.Swap(usInstruction),
                stError
            });

            //Formatting instruction params
            string stOperands = "???";
            // The reverse of the 32-bit test: only single-word entries are decoded here.
            if (C166Disassembler._opDesc[(byte)C166Disassembler._oc]._bSingleWord) {
                // uiStartAddress is passed on because Rel8 needs it to compute jump and call
                // targets.
                stOperands = C166Disassembler.DisassembleInstruction(uiStartAddress);
            }
            // With a 4-digit encoding the line carries ten spaces before the error/operand text,
            // keeping the same columns as 32-bit lines.
            sb.Append(stLine + stOperands + "\r\n");
            return stOperands.IndexOf('?') < 0;
        }

        /// <summary>
        /// Builds the full instruction text (mnemonic plus operands) from the static fields filled
        /// by a public overload. It must not be called before those fields are set for the current
        /// instruction. It switches on _oc to choose how _by1.._by3 and _usData16 are split into
        /// registers, immediates, addresses and bit fields, then formats the result with the
        /// _opDesc template.
        /// </summary>
        private static string DisassembleInstruction (uint uiStartAddress) {
            // One flag per opcode, used by most cases to choose byte or word register names. Some
            // cases ignore it and pass a fixed true or false instead.
            bool bByteOp = C166Disassembler._opDesc[(byte)C166Disassembler._oc]._bByteOp;
            // Left as "???" when no case matches or when a case declines to decode (see the
            // NEG/CPL test). Either way the caller's return value becomes false.
            string stOperands = "???";
            switch (C166Disassembler._oc) {
                case OC.IDLE:
                case OC.PWRDN:
                case OC.DISWDT:
                case OC.SRVWDT:
                case OC.EINIT:
                case OC.SRST:
                case OC.RET:
                case OC.NOP:
                case OC.RETS:
                case OC.RETI:
                    // Empty operands give just the padded mnemonic, e.g. "NOP     " with trailing
                    // spaces.
                    stOperands = string.Empty;
                    break;
                case OC.DIV:
                case OC.DIVU:
                case OC.DIVL:
                case OC.DIVLU: {
                        //DIV     Rn
                        //DIVU    Rn
                        //DIVL    Rn
                        //DIVLU   Rn

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), bByteOp);
                        // The single register comes from the high nibble of _by1; the low nibble
                        // is not printed.
                        stOperands = string.Format("{0}", stReg);
                        break;
                    }
                case OC.NEG:
                case OC.CPL:
                case OC.NEGB:
                case OC.CPLB: {
                        //NEG     [Rn]
                        //CPL     [Rn]
                        //NEGB    [Rn]
                        //CPLB    [Rn]

                        byte b2 = (byte)(C166Disassembler._by1 & 15);
                        // Only encodings whose low nibble is zero are decoded. Any other low
                        // nibble leaves "???" so the line is flagged.
                        if (0 == b2) {
                            // Register number from the high nibble. For NEGB/CPLB, bByteOp turns
                            // e.g. 3 into "RH1".
                            string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), bByteOp);
                            stOperands = string.Format("{0}", stReg);
                        }
                        break;
                    }
                case OC.ADD_R4_R4:
                case OC.ADDB_R4_R4:
                case OC.MUL:
                case OC.ROL_R4_R4:
                case OC.ADDC_R4_R4:
                case OC.ADDCB_R4_R4:
                case OC.MULU:
                case OC.SUB_R4_R4:
                case OC.SUBB_R4_R4:
                case OC.PRIOR:
                case OC.ROR_R4_R4:
                case OC.SUBC_R4_R4:
                case OC.SUBCB_R4_R4:
                case OC.CMP_R4_R4:
                case OC.CMPB_R4_R4:
                case OC.SHL_R4_R4:
                case OC.XOR_R4_R4:
                case OC.XORB_R4_R4:
                case OC.AND_R4_R4:
                case OC.ANDB_R4_R4:
                case OC.SHR_R4_R4:
                case OC.OR_R4_R4:
                case OC.ORB_R4_R4:
                case OC.ASHR_R4_R4:
                case OC.MOV_R4_R4:
                case OC.MOVB_R4_R4: {
                        //ADD     Rw/bn, Rw/bm
                        //ADDB    Rw/bn, Rw/bm
                        //MUL     Rw/bn, Rw/bm
                        //ROL     Rw/bn, Rw/bm
                        //ADDC    Rw/bn, Rw/bm
                        //ADDCB   Rw/bn, Rw/bm
                        //MULU    Rw/bn, Rw/bm
                        //SUB     Rw/bn, Rw/bm
                        //SUBB    Rw/bn, Rw/bm
                        //PRIOR   Rw/bn, Rw/bm
                        //ROR     Rw/bn, Rw/bm
                        //SUBC    Rw/bn, Rw/bm
                        //SUBCB   Rw/bn, Rw/bm
                        //CMP     Rw/bn, Rw/bm
                        //CMPB    Rw/bn, Rw/bm
                        //SHL     Rw/bn, Rw/bm
                        //XOR     Rw/bn, Rw/bm
                        //XORB    Rw/bn, Rw/bm
                        //AND     Rw/bn, Rw/bm
                        //ANDB    Rw/bn, Rw/bm
                        //SHR     Rw/bn, Rw/bm
                        //OR      Rw/bn, Rw/bm
                        //ORB     Rw/bn, Rw/bm
                        //ASHR    Rw/bn, Rw/bm
                        //MOV     Rw/bn, Rw/Bm
                        //MOVB    Rw/bn, Rw/bm

                        string stReg = Reg4((byte)((C166Disassembler._by1 & 240) >> 4), bByteOp);
                        // First operand from the high nibble and second from the low nibble, both
                        // named by bByteOp. For _by1 = 35h, ADD prints "R3, R5" and ADDB prints
                        // "RH1, RH2".
                        string stReg2 = Reg4((byte)(C166Disassembler._by1 & 15), bByteOp);
                        stOperands = string.Format("{0}, {1}", stReg, stReg2);
                        break;
                    }
                case OC.MOVBZ_R4_R4:
                case OC.MOVBS_R4_R4: {
                        //MOVBZ   Rw, Rbm
                        //MOVBS   Rw, Rbm

                        string stReg = Reg4((byte)(C166Disassembler._by1 & 15), false);
                        // Destination word register from the low nibble and source byte register
                        // from the high nibble, regardless of bByteOp. For example, _by1 = 52h
                        // gives "R2, RH2".
                        string stReg2 = Reg4((byte)((C166Disassembler._by1 & 240) >> 4), true);
                        stOperands = string.Format("{0}, {1}", stReg, stReg2);
                        break;
                    }
                case OC.ADD_R4_R2D3:
                case OC.ADDB_R4_R2D3:
                case OC.ADDC_R4_R2D3:
                case OC.ADDCB_R4_R2D:
                case OC.SUB_R4_R2D3:
                case OC.SUBB_R4_R2D3:
                case OC.SUBC_R4_R2D3:
                case OC.SUBCB_R4_R2D:
                case OC.CMP_R4_R2D3:
                case OC.CMPB_R4_R2D3:
                case OC.XOR_R4_R2D3:
                case OC.XORB_R4_R2D3:
                case OC.AND_R4_R2D3:
                case OC.ANDB_R4_R2D3:
                case OC.OR_R4_R2D3:
                case OC.ORB_R4_R2D3: {
                        //ADD     Rn, #data3
                        //ADD     Rn, [Rm]
                        //ADD     Rn, [Rm+]
                        //ADDB    Rn, #data3
                        //ADDC    Rn, #data3
                        //ADDCB   Rn, #data3
                        //SUB     Rn, #data3
                        //SUBB    Rn, #data3
                        //SUBC    Rn, #data3
                        //SUBCB   Rn, #data3
                        //CMP     Rn, #data3
                        //CMPB    Rn, #data3
                        //XOR     Rn, #data3
                        //XORB    Rn, #data3
                        //AND     Rn, #data3
                        //ANDB    Rn, #data3
                        //OR      Rn, #data3
                        //ORB     Rn, #data3

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), bByteOp);
                        // Bit 3 of _by1 chooses the operand kind: clear means a 3-bit immediate,
                        // set means an indirect pointer register. For example, _by1 = 25h on ADD
                        // gives "R2, #5h".
                        if (0 == (C166Disassembler._by1 & 8)) {
                            byte byImmediate = (byte)(C166Disassembler._by1 & 7);
                            stOperands = string.Format("{0}, #{1:X1}h", stReg, byImmediate);
                        }
                        else {
                            // When bit 3 is set, the pointer register number comes only from bits
                            // 0-1 (R0..R3) and is printed directly rather than through Reg4, so it
                            // is never a byte-half name. Bit 2 chooses post-increment: _by1 = 2Dh
                            // gives "R2, [R1+]".
                            byte byPointerReg = (byte)(C166Disassembler._by1 & 3);
                            string stPointerReg = string.Format("R{0}", byPointerReg);
                            if (0 == (C166Disassembler._by1 & 4)) {
                                stOperands = string.Format("{0}, [{1}]", stReg, stPointerReg);
                            }
                            else {
                                stOperands = string.Format("{0}, [{1}+]", stReg, stPointerReg);
                            }
                        }
                        break;
                    }
                case OC.ROL_R4_D4:
                case OC.ROR_R4_D4:
                case OC.SHL_R4_D4:
                case OC.SHR_R4_D4:
                case OC.CMPI1_R4_D4:
                case OC.CMPI2_R4_D4:
                case OC.CMPD1_R4_D4:
                case OC.CMPD2_R4_D4:
                case OC.ASHR_R4_D4:
                case OC.MOV_R4_D4:
                case OC.MOVB_R4_D4: {
                        //ROL     Rn, #data4
                        //ROR     Rn, #data4
                        //SHL     Rn, #data4
                        //CMPI1   Rn, #data4
                        //CMPI2   Rn, #data4
                        //CMPD1   Rn, #data4
                        //CMPD2   Rn, #data4
                        //SHR     Rn, #data4
                        //ASHR    Rn, #data4
                        //MOV     Rn, #data4
                        //MOVB    Rn, #data4

                        string stReg = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), bByteOp);
                        // Here the nibbles are the other way round from the register-register
                        // forms: the register comes from the low nibble and the 4-bit immediate
                        // from the high nibble. For example, _by1 = 53h on SHL gives "R3, #5h".
                        stOperands = string.Format("{0}, #{1:X1}h", stReg, (byte)((C166Disassembler._by1 & 240) >> 4));
                        break;
                    }
                case OC.MOV_R4_R4I:
                case OC.MOVB_R4_R4I: {
                        //MOV     Rn, [Rm]
                        //MOVB    Rn, [Rm]

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), bByteOp);
                        // The bracketed pointer register is always word-named, while the
                        // destination follows bByteOp; MOVB with _by1 = 32h gives "RH1, [R2]".
                        string stReg2 = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        stOperands = string.Format("{0}, [{1}]", stReg, stReg2);
                        break;
                    }
                case OC.MOV_R4_R4II:
                case OC.MOVB_R4_R4II: {
                        //MOV     Rn, [Rm+]
                        //MOVB    Rn, [Rm+]

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), bByteOp);
                        string stReg2 = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        // Same nibble split as the plain indirect form, with a '+' added after the
                        // pointer register.
                        stOperands = string.Format("{0}, [{1}+]", stReg, stReg2);
                        break;
                    }
                case OC.MOV_R4I_R4:
                case OC.MOVB_R4I_R4: {
                    //MOV     [Rn], Rm
                    //MOVB    [Rn], Rm
                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), bByteOp);
                        string stReg2 = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        // The bracketed destination comes from the low nibble and the source from
                        // the high nibble. The format places them in that order, reversing the
                        // order in which they were decoded.
                        stOperands = string.Format("[{0}], {1}", stReg2, stReg);
                        break; 
                    }
                case OC.MOV_R4I_R4I:
                case OC.MOVB_R4I_R4I: {
                        //MOV     [Rn], [Rm]
                        //MOVB    [Rn], [Rm]

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), false);
                        string stReg2 = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        // Both registers are pointers, so both are word-named even for MOVB.
                        stOperands = string.Format("[{0}], [{1}]", stReg, stReg2);
                        break;
                    }
                case OC.MOV_R4I_R4II:
                case OC.MOVB_R4I_R4II: {
                        //MOV     [Rn], [Rm+]
                        //MOVB    [Rn], [Rm+]

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), false);
                        string stReg2 = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        stOperands = string.Format("[{0}], [{1}+]", stReg, stReg2);
                        break;
                    }
                case OC.MOV_R4ID_R4:
                case OC.MOVB_R4ID_R4: {
                        //MOV     [-Rn], Rm
                        //MOVB    [-Rn], Rm

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), false);
                        string stReg2 = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), bByteOp);
                        // The bracketed pre-decrement register is taken from the low nibble and
                        // named with bByteOp. The plain register comes from the high nibble and is
                        // word-named.
                        stOperands = string.Format("[-{0}], {1}", stReg2, stReg);
                        break;
                    }
                case OC.MOV_R4II_R4I:
                case OC.MOVB_R4II_R4: {
                        //MOV     [Rn+], [Rm]
                        //MOVB    [Rn+], Rm

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), false);
                        string stReg2 = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        // The post-increment register comes from the high nibble and the plain
                        // indirect one from the low nibble; both are word-named.
                        stOperands = string.Format("[{0}+], [{1}]", stReg, stReg2);
                        break;
                    }
                case OC.EXT_REG4: {
                        // The register comes from the low nibble, the count from bits 4-5 through
                        // Range2, and the mnemonic from bits 6-7. For example, _by1 = 90h gives
                        // "EXTSR   R0, #02h".
                        byte b3 = (byte)(C166Disassembler._by1 & 15);
                        string stReg = C166Disassembler.Reg4(b3, false);
                        string stReg2 = C166Disassembler.Range2(C166Disassembler._by1);
                        // Isolates bits 7 and 6 of _by1 as a value 0..3. Tracing 90h: the high
                        // nibble is 9, 9 & 12 = 8, and 8 >> 2 = 2, which selects "EXTSR   ".
                        int iMnemonic = ((C166Disassembler._by1 & 240) >> 4 & 12) >> 2;
                        // The mnemonic goes into the operand text, ahead of the register and
                        // count.
                        stOperands = string.Format("{0}{1}, {2}", C166Disassembler.D7DCMnemonic[iMnemonic], stReg, stReg2);
                        break;
                    }
                case OC.RETP:
                case OC.PUSH:
                case OC.POP: {
                        // RETP    Reg8
                        // PUSH    Reg8
                        // POP     Reg8

                        string stReg = C166Disassembler.Reg8(C166Disassembler._by1, bByteOp);
                        // The whole of _by1 is a Reg8 code: F4h prints "R4" and 09h prints "SP".
                        stOperands = string.Format("{0}", stReg);
                        break;
                    }
                case OC.BCLR_0:
                case OC.BSET_0:
                case OC.BCLR_1:
                case OC.BSET_1:
                case OC.BCLR_2:
                case OC.BSET_2:
                case OC.BCLR_3:
                case OC.BSET_3:
                case OC.BCLR_4:
                case OC.BSET_4:
                case OC.BCLR_5:
                case OC.BSET_5:
                case OC.BCLR_6:
                case OC.BSET_6:
                case OC.BCLR_7:
                case OC.BSET_7:
                case OC.BCLR_8:
                case OC.BSET_8:
                case OC.BCLR_9:
                case OC.BSET_9:
                case OC.BCLR_A:
                case OC.BSET_A:
                case OC.BCLR_B:
                case OC.BSET_B:
                case OC.BCLR_C:
                case OC.BSET_C:
                case OC.BCLR_D:
                case OC.BSET_D:
                case OC.BCLR_E:
                case OC.BSET_E:
                case OC.BCLR_F:
                case OC.BSET_F: {
                        //BCLR_0  bitaddr8.bitaddr8
                        //BCLR_1  bitaddr8.bitaddr8
                        //BCLR_2  bitaddr8.bitaddr8
                        //BCLR_3  bitaddr8.bitaddr8
                        //BCLR_4  bitaddr8.bitaddr8
                        //BCLR_5  bitaddr8.bitaddr8
                        //BCLR_6  bitaddr8.bitaddr8
                        //BCLR_7  bitaddr8.bitaddr8
                        //BCLR_8  bitaddr8.bitaddr8
                        //BCLR_9  bitaddr8.bitaddr8
                        //BCLR_A  bitaddr8.bitaddr8
                        //BCLR_B  bitaddr8.bitaddr8
                        //BCLR_C  bitaddr8.bitaddr8
                        //BCLR_D  bitaddr8.bitaddr8
                        //BCLR_E  bitaddr8.bitaddr8
                        //BCLR_F  bitaddr8.bitaddr8
                        //BSET_0  bitaddr8.bitaddr8
                        //BSET_1  bitaddr8.bitaddr8
                        //BSET_2  bitaddr8.bitaddr8
                        //BSET_3  bitaddr8.bitaddr8
                        //BSET_4  bitaddr8.bitaddr8
                        //BSET_5  bitaddr8.bitaddr8
                        //BSET_6  bitaddr8.bitaddr8
                        //BSET_7  bitaddr8.bitaddr8
                        //BSET_8  bitaddr8.bitaddr8
                        //BSET_9  bitaddr8.bitaddr8
                        //BSET_A  bitaddr8.bitaddr8
                        //BSET_B  bitaddr8.bitaddr8
                        //BSET_C  bitaddr8.bitaddr8
                        //BSET_D  bitaddr8.bitaddr8
                        //BSET_E  bitaddr8.bitaddr8
                        //BSET_F  bitaddr8.bitaddr8

                        string stBit = C166Disassembler.Bit8(C166Disassembler._by1, C166Disassembler.HINIBBLE((byte)C166Disassembler._oc));
                        // The bit number comes from the opcode's own high nibble, with one opcode
                        // per bit position, and _by1 gives the bit-addressable word. An opcode
                        // with high nibble 3 and _by1 = 10h gives "FD10.03".
                        stOperands = string.Format("{0}", stBit);
                        break;
                    }
                case OC.JMPI:
                case OC.CALLI : {
                        //JMPI    cc, [Rn]
                        //CALLI   cc, [Rn]

                        string stReg = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        // Condition from the high nibble of _by1, register from the low nibble.
                        // For example, _by1 = 23h gives "cc_Z(EQ), [R3]".
                        stOperands = string.Format("{0}, [{1}]", C166Disassembler._ConditionCodeStrings[(C166Disassembler._by1 & 240) >> 4], stReg);
                        break;
                    }
                case OC.JMPR_UC:
                case OC.JMPR_NET:
                case OC.JMPR_EQ:
                case OC.JMPR_NE:
                case OC.JMPR_V:
                case OC.JMPR_NV:
                case OC.JMPR_N:
                case OC.JMPR_NN:
                case OC.JMPR_ULT:
                case OC.JMPR_UGE:
                case OC.JMPR_SGT:
                case OC.JMPR_SLE:
                case OC.JMPR_SLT:
                case OC.JMPR_SGE:
                case OC.JMPR_UGT:
                case OC.JMPR_ULE: {
                        //JMPR    cc_UC, rel
                        //JMPR    cc_NET, rel
                        //JMPR    cc_Z, rel
                        //JMPR    cc_NZ, rel
                        //JMPR    cc_V, rel
                        //JMPR    cc_NV, rel
                        //JMPR    cc_N, rel
                        //JMPR    cc_NN, rel
                        //JMPR    cc_C, rel
                        //JMPR    cc_NC, rel
                        //JMPR    cc_SGT, rel
                        //JMPR    cc_SLE, rel
                        //JMPR    cc_SLT, rel
                        //JMPR    cc_SGE, rel
                        //JMPR    cc_UGT, rel
                        //JMPR    cc_ULE, rel

                        string stReg = C166Disassembler.Rel8(uiStartAddress, (sbyte)C166Disassembler._by1, C166Disassembler._opDesc[(byte)C166Disassembler._oc]._bSingleWord);
                        // The condition index is the opcode's high nibble, and _by1 is a signed
                        // word displacement. At address 1000h with _by1 = 05h on a single-word
                        // entry, Rel8 gives 100Ch, so the output is "cc_UC, [100Ch (+#05h)]" for
                        // high nibble 0.
                        stOperands = string.Format("{0}, [{1}]", C166Disassembler._ConditionCodeStrings[C166Disassembler.HINIBBLE((byte)C166Disassembler._oc)], stReg);
                        break;
                    }
                case OC.CALLR: {
                        //CALLR   rel

                        string stReg = C166Disassembler.Rel8(uiStartAddress, (sbyte)C166Disassembler._by1, C166Disassembler._opDesc[(byte)C166Disassembler._oc]._bSingleWord);
                        // Same relative target computation as JMPR, with no condition field.
                        stOperands = string.Format("{0}", stReg);
                        break;
                    }
                case OC.TRAP: {
                        //TRAP    #trap7

                        byte b2 = (byte)(C166Disassembler._by1>>1 & 127);
                        // The trap number is bits 1-7 of _by1; bit 0 is dropped. For example, 0Ah
                        // gives 5 and prints "#5h". X1 is a minimum width, so values above Fh
                        // print two digits.
                        stOperands = string.Format("#{0:X1}h", b2);
                        break;
                    }
                case OC.ATOMIC_EXTR: {
                        // Count 1..4 from bits 4-5 of _by1, formatted by Range2.
                        string range = Range2(_by1);
                        // The mnemonic index is taken from the high nibble of _by1 masked with 48.
                        int iMnemonic = (HINIBBLE(_by1) & 48) == 0 ? 0 : 1;

                        //ATOMIC  #n
                        //EXTR    #n
                        stOperands = string.Format("{0}{1}", D1Mnemonic[iMnemonic], range);
                        break;
                    }
                case OC.CMPI1_R4_M16:
                case OC.CMPI2_R4_M16:
                case OC.CMPD1_R4_M16:
                case OC.CMPD2_R4_M16: {
                        //CMPI1   Rn, memphy16
                        //CMPI2   Rn, memphy16
                        //CMPD1   Rn, memphy16
                        //CMPD2   Rn, memphy16

                        string stReg = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), bByteOp);
                        // Register from the low nibble, followed by the 16-bit memory address in
                        // brackets, e.g. "R3, [1234h]".
                        stOperands = string.Format("{0}, [{1:X4}h]", stReg, C166Disassembler._usData16);
                        break;
                    }
                case OC.MOV_R4_R4O16:
                case OC.MOVB_R4_R4O16: {
                        //MOV     Rn, [Rm+off16]
                        //MOVB    Rn, [Rm+off16]

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), bByteOp);
                        // Base pointer from the low nibble, always word-named. The destination
                        // (high nibble) follows bByteOp.
                        string stReg2 = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        ushort uoff = C166Disassembler._usData16;
                        // When the offset's sign bit is set, the two's-complement magnitude is
                        // printed with a minus sign. For example, 0FFF0h becomes 0FFEFh, then ~
                        // gives 0010h, so the operand is "[R3-#0010h]".
                        if ((uoff & C166Disassembler.MSB_USHORT) == C166Disassembler.MSB_USHORT) {
                            // Subtracting one and complementing negates the 16-bit value, so an
                            // offset of 8000h prints as 8000h.
                            uoff = (ushort)(~(uoff - 1));
                            stOperands = string.Format("{0}, [{1}-#{2:X4}h]", stReg, stReg2, uoff);
                        }
                        else {
                            stOperands = string.Format("{0}, [{1}+#{2:X4}h]", stReg, stReg2, uoff);
                        }
                        break;
                    }
                case OC.MOV_R4O16I_R:
                case OC.MOVB_R4O16I_R: {
                        //MOV     [Rm+off16], Rn
                        //MOVB    [Rm+off16], Rn

                        string stReg = C166Disassembler.Reg4((byte)((C166Disassembler._by1 & 240) >> 4), bByteOp);
                        string stReg2 = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        ushort uoff = C166Disassembler._usData16;
                        if ((uoff & C166Disassembler.MSB_USHORT) == C166Disassembler.MSB_USHORT) {
                            // Same sign handling as the load form; only the operand order differs,
                            // with memory first.
                            uoff = (ushort)(~(uoff - 1));
                            stOperands = string.Format("[{0}-#{1:X4}h], {2}", stReg2, uoff, stReg);
                        }
                        else {
                            stOperands = string.Format("[{0}+#{1:X4}h], {2}", stReg2, uoff, stReg);
                        }
                        break;
                    }
                case OC.MOV_R4I_M16:
                case OC.MOVB_R4I_M16: {
                        //MOV     [Rm], [memphy16]
                        //MOVB    [Rm], [memphy16]

                        string stReg = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        // Indirect register from the low nibble, then the absolute address, e.g.
                        // "[R2], [1234h]".
                        stOperands = string.Format("[{0}], [{1:X4}h]", stReg, C166Disassembler._usData16);
                        break;
                    }
                case OC.CMPI1_R4_D16:
                case OC.CMPI2_R4_D16:
                case OC.CMPD1_R4_D16:
                case OC.CMPD2_R4_D16: {
                        //CMPI1   Rn, #data16
                        //CMPI2   Rn, #data16
                        //CMPD1   Rn, #data16
                        //CMPD2   Rn, #data16

                        string stReg = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), bByteOp);
                        // Data16 adds a negative reading when bit 15 is set.
                        stOperands = C166Disassembler.Data16(stReg, C166Disassembler._usData16);
                        break;
                    }
                case OC.ADD_R8_D16:
                case OC.ADDC_R8_D16:
                case OC.SUB_R8_D16:
                case OC.SUBC_R8_D16:
                case OC.CMP_R8_D16:
                case OC.XOR_R8_D16:
                case OC.AND_R8_D16:
                case OC.OR_R8_D16:
                case OC.SCXT_R8_D16:
                case OC.MOV_R8_D16: {
                        //ADD     Rw/Reg8, #data16
                        //ADDC    Rw/Reg8, #data16
                        //SUB     Rw/Reg8, #data16
                        //SUBC    Rw/Reg8, #data16
                        //CMP     Rw/Reg8, #data16
                        //XOR     Rw/Reg8, #data16
                        //AND     Rw/Reg8, #data16
                        //OR      Rw/Reg8, #data16
                        //SCXT    Rw/Reg8, #data16
                        //MOV     Rw/Reg8, #data16

                        string stReg = C166Disassembler.Reg8(C166Disassembler._by1, bByteOp);
                        // _by1 is a Reg8 code, so F0h..FFh name general registers and lower values
                        // name DPP, SFR or special registers.
                        stOperands = C166Disassembler.Data16(stReg, C166Disassembler._usData16);
                        break;
                    }
                case OC.ADDB_R8_D16:
                case OC.ADDCB_R8_D16:
                case OC.SUBB_R8_D16:
                case OC.SUBCB_R8_D16:
                case OC.CMPB_R8_D16:
                case OC.XORB_R8_D16:
                case OC.ANDB_R8_D16:
                case OC.ORB_R8_D16:
                case OC.MOVB_R8_D16: {
                        //ADDB    Rl/Reg8, #data8
                        //ADDCB   Rl/Reg8, #data8
                        //SUBB    Rl/Reg8, #data8
                        //SUBCB   Rl/Reg8, #data8
                        //CMPB    Rl/Reg8, #data8
                        //XORB    Rl/Reg8, #data8
                        //ANDB    Rl/Reg8, #data8
                        //ORB     Rl/Reg8, #data8
                        //MOVB    Rl/Reg8, #data8

                        string stReg = C166Disassembler.Reg8(C166Disassembler._by1, bByteOp);
                        // The byte forms read their immediate from _by2 rather than from
                        // _usData16, so _by3 is not printed.
                        stOperands = C166Disassembler.Data8(stReg, C166Disassembler._by2);
                        break;
                    }
                case OC.ADD_R8_M16:
                case OC.ADDB_R8_M16:
                case OC.ADDC_R8_M16:
                case OC.ADDCB_R8_M16:
                case OC.SUB_R8_M16:
                case OC.SUBB_R8_M16:
                case OC.SUBC_R8_M16:
                case OC.SUBCB_R8_M16:
                case OC.CMP_R8_M16:
                case OC.CMPB_R8_M16:
                case OC.XOR_R8_M16:
                case OC.XORB_R8_M16:
                case OC.AND_R8_M16:
                case OC.ANDB_R8_M16:
                case OC.OR_R8_M16:
                case OC.ORB_R8_M16:
                case OC.MOVBZ_R8_M16:
                case OC.MOVBS_R8_M16:
                case OC.SCXT_R8_M16:
                case OC.PCALL:
                case OC.MOV_R8_M16:
                case OC.MOVB_R8_M16: {
                        //ADD     Rw/Reg8, [memphy16]
                        //ADDB    Rl/Reg8, [memphy16]
                        //ADDC    Rw/Reg8, [memphy16]
                        //ADDCB   Rl/Reg8, [memphy16]
                        //SUB     Rw/Reg8, [memphy16]
                        //SUBB    Rl/Reg8, [memphy16]
                        //SUBC    Rw/Reg8, [memphy16]
                        //SUBCB   Rl/Reg8, [memphy16]
                        //CMP     Rw/Reg8, [memphy16]
                        //CMPB    Rl/Reg8, [memphy16]
                        //XOR     Rw/Reg8, [memphy16]
                        //XORB    Rl/Reg8, [memphy16]
                        //AND     Rw/Reg8, [memphy16]
                        //ANDB    Rl/Reg8, [memphy16]
                        //OR      Rw/Reg8, [memphy16]
                        //ORB     Rl/Reg8, [memphy16]
                        //MOVBZ   Rw, [memphy8]
                        //MOVBS   Rw, [memphy8]
                        //SCXT    Rw/Reg8, [memphy16]
                        //PCALL   reladdr16, pof16
                        //MOV     Rw/Reg8, [memphy16]
                        //MOVB    Rl/Reg8, [memphy16]

                        string stReg = C166Disassembler.Reg8(C166Disassembler._by1, bByteOp);
                        // Adds a parenthesised register name when the address is at or above
                        // FE00h. For example, _by1 = F1h with address FE12h gives "R1, [FE12h]
                        // (SP)".
                        string stSfr = C166Disassembler.SFR(C166Disassembler._usData16);
                        // The SFR annotation may be empty, which leaves a trailing space after the
                        // bracket.
                        stOperands = string.Format("{0}, [{1:X4}h] {2}", stReg, C166Disassembler._usData16, stSfr);
                        break;
                    }
                case OC.BCMP:
                case OC.BMOVN:
                case OC.BMOV:
                case OC.BOR:
                case OC.BAND:
                case OC.BXOR: {
                        //BCMP    bitaddr8.bitaddr8, bitaddr8.bitaddr8
                        //BMOVN   bitaddr8.bitaddr8, bitaddr8.bitaddr8
                        //BMOV    bitaddr8.bitaddr8, bitaddr8.bitaddr8
                        //BOR     bitaddr8.bitaddr8, bitaddr8.bitaddr8
                        //BAND    bitaddr8.bitaddr8, bitaddr8.bitaddr8
                        //BXOR    bitaddr8.bitaddr8, bitaddr8.bitaddr8
                        string stBitSource = C166Disassembler.Bit8(C166Disassembler._by1, (byte)((C166Disassembler._by3 & 240) >> 4));
                        // The source bit uses _by1 with the high nibble of _by3, and the
                        // destination uses _by2 with the low nibble of _by3. The destination is
                        // printed first.
                        string stBitDest = C166Disassembler.Bit8(C166Disassembler._by2, (byte)(C166Disassembler._by3 & 15));
                        stOperands = string.Format("{0}, {1}", stBitDest, stBitSource);
                        break;
                    }
                case OC.JB:
                case OC.JNB:
                case OC.JBC:
                case OC.JNBS: {
                        //JB      bitaddr8.bitaddr8, rel8
                        //JNB     bitaddr8.bitaddr8, rel8
                        //JBC     bitaddr8.bitaddr8, rel8

                        string stReg = C166Disassembler.Bit8(C166Disassembler._by1, (byte)((C166Disassembler._by3 & 240) >> 4));
                        // The bit is built from _by1 and the high nibble of _by3, and the signed
                        // displacement comes from _by2. These entries are two-word, so Rel8 adds 4
                        // before the displacement.
                        string stRel = C166Disassembler.Rel8(uiStartAddress, (sbyte)C166Disassembler._by2, C166Disassembler._opDesc[(byte)C166Disassembler._oc]._bSingleWord);
                        stOperands = string.Format("{0}, {1}", stReg, stRel);
                        break;
                    }
                case OC.BFLDL:
                case OC.BFLDH: {
                        //BFLDL   bitoff8, #mask8, #data8
                        //BFLDH   bitoff8, #mask8, #data8

                        //RMW    --        **   ****    Bit Field Low
                        //RMW    --        **   ****    Bit Field High
                        stOperands = string.Format("{0:X}, #{1:X2}h, #{2:X2}h", C166Disassembler._by1, C166Disassembler._by3, C166Disassembler._by2);
                        break;
                    }
                case OC.MOV_M16_R4I:
                case OC.MOVB_M16_R4I: {
                        //MOV     [memphy16], Rn
                        //MOVB    [memphy16], Rn

                        string stReg = C166Disassembler.Reg4((byte)(C166Disassembler._by1 & 15), false);
                        // Absolute address first, then the source register from the low nibble,
                        // always word-named.
                        stOperands = string.Format("[{0:X4}h], {1}", C166Disassembler._usData16, stReg);
                        break;
                    }
                case OC.ADD_M16_R8:
                case OC.ADDB_M16_R8:
                case OC.ADDC_M16_R8:
                case OC.ADDCB_M16_R8:
                case OC.SUB_M16_R8:
                case OC.SUBB_M16_R8:
                case OC.SUBC_M16_R8:
                case OC.SUBCB_M16_R8:
                case OC.XOR_M16_R8:
                case OC.XORB_M16_R8:
                case OC.AND_M16_R8:
                case OC.ANDB_M16_R8:
                case OC.OR_M16_R8:
                case OC.ORB_M16_R8:
                case OC.MOVBZ_M16_R8:
                case OC.MOVBS_M16_R8:
                case OC.MOV_M16_R8:
                case OC.MOVB_M16_R8: {
                        //ADD     [memphy16], Rw/Reg8
                        //ADDB    [memphy16], Rl/Reg8
                        //ADDC    [memphy16], Rw/Reg8
                        //ADDCB   [memphy16], Rl/Reg8
                        //SUB     [memphy16], Rw/Reg8
                        //SUBB    [memphy16], Rl/Reg8
                        //SUBC    [memphy16], Rw/Reg8
                        //SUBCB   [memphy16], Rl/Reg8
                        //XOR     [memphy16], Rw/Reg8
                        //XORB    [memphy16], Rl/Reg8
                        //AND     [memphy16], Rw/Reg8
                        //ANDB    [memphy16], Rl/Reg8
                        //OR      [memphy16], Rw/Reg8
                        //ORB     [memphy16], Rl/Reg8
                        //MOVBZ   [memphy8], Rw
                        //MOVBS   [memphy8], Rw
                        //MOV     [memphy16], Rw/Reg8
                        //MOVB    [memphy16], Rl/Reg8

                        string stReg = C166Disassembler.Reg8(C166Disassembler._by1, bByteOp);
                        string stSfr = C166Disassembler.SFR(C166Disassembler._usData16);
                        // Memory operand and its SFR annotation first, register last. Reg8 of F1h
                        // with FE12h gives "[FE12h] (SP), R1".
                        stOperands = string.Format("[{0:X4}h] {1}, {2}", C166Disassembler._usData16, stSfr, stReg);
                        break;
                    }
                case OC.CALLA:
                case OC.JMPA: {
                        //CALLA   cc, caddr16
                        //JMPA    cc, caddr16

                        stOperands = string.Format("{0}, {1:X4}h", C166Disassembler._ConditionCodeStrings[(C166Disassembler._by1 & 240) >> 4], C166Disassembler._usData16);
                        break;
                    }
                case OC.CALLS:
                case OC.JMPS: {
                        //CALLS   seg, caddr16
                        //JMPS    seg, caddr16

                        string stSeg = C166Disassembler.Seg8(C166Disassembler._by1);
                        // The segment is the whole of _by1, e.g. 02h with 1234h gives "SEG(02h),
                        // 1234h".
                        stOperands = string.Format("{0}, {1:X4}h", stSeg, C166Disassembler._usData16);
                        break;
                    }
                case OC.EXT_PAGE_SEG: {
                        // Count 1..4 from bits 4-5 of _by1; the mnemonic index uses bits 7-6, as
                        // in EXT_REG4.
                        string stReg = C166Disassembler.Range2(C166Disassembler._by1);
                        int iMnemonic = ((C166Disassembler._by1 & 240) >> 4 & 12) >> 2;
                        // Odd indices (EXTP, EXTPR) print a page from _us1; even indices (EXTS,
                        // EXTSR) print a segment taken from _by2.
                        if ((iMnemonic & 1) != 0) {
                            stOperands = string.Format("{0}#PAG({1:X4}h), {2}", C166Disassembler.D7DCMnemonic[iMnemonic], C166Disassembler._us1, stReg);
                        }
                        else {
                            string stSegNum = C166Disassembler.Seg8(C166Disassembler._by2);
                            stOperands = string.Format("{0}{1}, {2}", C166Disassembler.D7DCMnemonic[iMnemonic], stSegNum, stReg);
                        }
                        break;
                    }
            }
            // The template is applied even when stOperands is still "???", so unhandled forms print the
            // mnemonic followed by "???".
            string format = C166Disassembler._opDesc[(byte)C166Disassembler._oc]._stMnemonic;
            // The operand text, including any mnemonic a case wrote into it, fills {0} of the
            // table template.
            return string.Format(format, stOperands);
        }
        /// <summary>
        /// High four bits shifted down, e.g. 5Ch gives 5. It supplies bit numbers and condition
        /// indices taken from the opcode byte.
        /// </summary>
        private static byte HINIBBLE (byte byValue) {
            return (byte)((byValue & 240) >> 4);
        }
        private static byte LONIBBLE (byte byValue) {
            return (byte)(byValue & 15);
        }
        /// <summary>
        /// Returns a parenthesised register name for 16-bit addresses at or above FE00h, and an
        /// empty string below that. The name is looked up by word index, which is the low address
        /// byte halved.
        /// </summary>
        private static string SFR (ushort usData) {
            string result = string.Empty;
            if (usData >= 65024) {
                result = "(";
                // Only the low byte is used, so FE12h and FF12h both give index 9. Halving maps
                // each even/odd address pair to one word index.
                byte byWordIndex = (byte)((usData & 255) / 2);
                switch (byWordIndex) {
                    case 0:
                        result += "DPP0";
                        break;
                    case 1:
                        result += "DPP1";
                        break;
                    case 2:
                        result += "DPP2";
                        break;
                    case 3:
                        result += "DPP3";
                        break;
                    case 4:
                        result += "CSP";
                        break;
                    case 6:
                        result += "MDH";
                        break;
                    case 7:
                        result += "MDL";
                        break;
                    case 9:
                        result += "SP";
                        break;
                    case 135:
                        result += "MDC";
                        break;
                    case 136:
                        result += "PSW";
                        break;
                    case 142:
                        result += "ZEROS";
                        break;
                    default:
                        // Indices without a name print as "SFR" plus two hex digits, e.g. FE20h
                        // gives "(SFR10)".
                        result += string.Format("SFR{0:X2}", byWordIndex);
                        break;
                }
                result += ")";
            }
            return result;
        }
        /// <summary>
        /// Names a 4-bit register number. Word form is "Rn"; byte form splits it into a low or high
        /// half of register n/2. For example, 5 gives "RH2", 4 gives "RL2", and 5 as a word gives
        /// "R5".
        /// </summary>
        private static string Reg4 (byte byReg, bool bByteOp) {
            string stHalf = "";
            if (bByteOp) {
                if (byReg % 2 == 1) {
                    stHalf = "H";
                }
                else {
                    stHalf = "L";
                }
                // Integer halving maps byte registers 2n and 2n+1 onto word register n.
                byReg /= 2;
            }
            return string.Format("R{0}{1}", stHalf, byReg);
        }
        /// <summary>
        /// Names an 8-bit register code. F0h..FFh are handed to Reg4 with the low nibble, so F3h
        /// gives "R3" or, in byte form, "RH1". Lower codes give DPP, SFR or a few named registers.
        /// </summary>
        private static string Reg8 (byte byCode, bool bByteOp) {
            if (byCode >= 240) {
                return C166Disassembler.Reg4((byte)(byCode & 15), bByteOp);
            }
            // In byte form only two families exist, "DPPL" below 4 and "SFRL" otherwise, each with
            // the code as two hex digits.
            if (bByteOp) {
                if (byCode < 4) {
                    // The X2 format makes code 2 print as "DPPL02"; the word branch below likewise
                    // prints "DPP02".
                    return string.Format("DPPL{0:X2}", byCode);
                }
                return string.Format("SFRL{0:X2}", byCode);
            }
            else {
                // In word form, codes 0..3 are DPP registers, a few codes have fixed names, and
                // every other code prints as "SFR" plus two hex digits, e.g. 20h gives "SFR20".
                if (byCode < 4) {
                    return string.Format("DPP{0:X2}", byCode);
                }
                switch (byCode) {
                    case 4:
                        return "CSP";
                    case 6:
                        return "MDH";
                    case 7:
                        return "MDL";
                    case 9:
                        return "SP";
                    case 135:
                        return "MDC";
                    case 136:
                        return "PSW";
                    case 142:
                        return "ZEROS";
                    default:
                        return string.Format("SFR{0:X2}", byCode);
                }
            }
        }
        /// <summary>
        /// Computes a relative branch target within the current 64K offset. The target is the low
        /// 16 bits of uiAddress plus the instruction length (2 for single-word, 4 otherwise) plus
        /// twice the signed displacement. It returns the target together with the raw displacement
        /// in words.
        /// </summary>
        private static string Rel8 (uint uiAddress, sbyte byDistance, bool b16BitInstruction) {
            // The segment bits are dropped, so targets wrap inside the same 16-bit offset range.
            ushort usTarget = (ushort)(uiAddress & 65535u);
            if (b16BitInstruction) {
                usTarget += 2;
            }
            else {
                usTarget += 4;
            }
            // The displacement counts words, so it is doubled into bytes. A short holds every
            // result from -256 to 254.
            short sByteDistance = (short)(2 * byDistance);
            // Casting to ushort before adding makes a negative distance wrap modulo 65536. For
            // example, 2342h + FFFAh gives 233Ch for a displacement of -3.
            usTarget += (ushort)sByteDistance;
            if (byDistance < 0) {
                // Negates the displacement for display. For -3: -4 as a byte is FCh and ~ gives
                // 03h, so the text is "233Ch (-#03h)". For -128 the result is 80h.
                byte byMagnitude = (byte)(~((byte)(byDistance - 1)));
                return string.Format("{0:X4}h (-#{1:X2}h)", usTarget, byMagnitude);
            }
            return string.Format("{0:X4}h (+#{1:X2}h)", usTarget, byDistance);
        }
        /// <summary>
        /// Prints a segment number in hex, e.g. 02h gives "SEG(02h)".
        /// </summary>
        private static string Seg8 (byte byCode) {
            return string.Format("SEG({0:X2}h)", byCode);
        }
        /// <summary>
        /// Turns bits 4-5 of a byte into a count from 1 to 4. The +1 means the field value 0 prints
        /// as "#01h" and 3 prints as "#04h".
        /// </summary>
        private static string Range2 (byte byCode) {
            byCode = (byte)((C166Disassembler.HINIBBLE(byCode) & 3) + 1);
            return string.Format("#{0:X2}h", byCode);
        }
        /// <summary>
        /// Formats a bit operand as word.bit. Offsets below 80h are bit-addressable words at FD00h
        /// plus the offset; other offsets are register codes named by Reg8.
        /// </summary>
        private static string Bit8 (byte byBitOffset, byte byBit) {
            // The offset is added without scaling, e.g. 10h with bit 3 gives "FD10.03". The
            // register branch prints the bit as a single hex digit instead, e.g. "R2.5".
            if (byBitOffset < 128) {
                return string.Format("{0:X}.{1:X2}", 64768u + byBitOffset, byBit);
            }
            return string.Format("{0}.{1:X}", C166Disassembler.Reg8(byBitOffset, false), byBit);
        }
        /// <summary>
        /// Formats a register with a 16-bit immediate. When bit 15 is set, the negative magnitude
        /// is added in parentheses.
        /// </summary>
        private static string Data16 (string stReg, ushort usData) {
            if ((usData & C166Disassembler.MSB_USHORT) == C166Disassembler.MSB_USHORT) {
                // Two's-complement negation: FFFEh minus 1 is FFFDh, and ~ gives 0002h, so the
                // output is "#FFFEh (-#0002h)". 8000h negates to itself.
                ushort usMagnitude = (ushort)(~(usData - 1));
                return string.Format("{0}, #{1:X4}h (-#{2:X4}h)", stReg, usData, usMagnitude);
            }
            return string.Format("{0}, #{1:X4}h", stReg, usData);
        }
        /// <summary>
        /// The 8-bit counterpart of Data16, using the byte sign bit.
        /// </summary>
        private static string Data8 (string stReg, byte byData) {
            if ((byData & C166Disassembler.MSB_BYTE) == C166Disassembler.MSB_BYTE) {
                // For example, F0h gives EFh, and ~ gives 10h, so the output is "#F0h (-#10h)".
                byte byMagnitude = (byte)(~(byData - 1));
                return string.Format("{0}, #{1:X2}h (-#{2:X2}h)", stReg, byData, byMagnitude);
            }
            return string.Format("{0}, #{1:X2}h", stReg, byData);
        }
        /// <summary>
        /// Splits a linear address into segment (bits 16 and up) and 16-bit offset. For example,
        /// 00C01234h gives segment C0h and offset 1234h.
        /// </summary>
        private static bool SplitLinearAddress (uint uiAddress, out byte bySegment, out ushort usOffset) {
            uint uiSegment = uiAddress >> 16;
            // Both out values are always assigned. A segment above FFh is truncated here, so
            // 01001234h yields segment 00h.
            bySegment = (byte)uiSegment;
            usOffset = (ushort)(uiAddress & 65535u);
            // Fails only when the segment does not fit in a byte; callers then add error text but
            // keep the truncated columns.
            return uiSegment <= 255u;
        }
    }
}
