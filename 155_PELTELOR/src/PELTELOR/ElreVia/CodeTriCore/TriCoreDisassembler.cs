/*
 * Decodes one TriCore instruction word into a mnemonic and an operand pattern, and passes that
 * text to the Disassembly object, which writes it into the caller's StringBuilder. The low byte of
 * the word is the primary opcode. When bit 0 of that byte is set, the word is decoded as a 32-bit
 * instruction: a large switch picks the group, and many groups then switch again on a secondary
 * field taken from higher bits. Otherwise a separate switch decodes 16-bit forms, whose mnemonics
 * all begin with "16_". Branches with a relative displacement also receive the instruction's
 * address. The method returns 4 or 2 so the caller knows how far to advance; any value with no
 * table entry prints "Unknown" with "maybe_STRING_data".
 */
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeTriCore
{
    /// <summary>
    /// Represents an disassembler for TriCore architecture codes
    /// </summary>
    public abstract class TriCoreDisassembler
    {
        /// <summary>
        /// Disassembles an instruction and outputs the text to a StringBuilder
        /// </summary>
        /// <param name="uiInstruction">The instruction word</param>
        /// <param name="uiStartAddress">Address of the instruction, used for relative branch targets</param>
        /// <param name="sb">Receives the disassembled text</param>
        /// <returns>InstructionSize: 2 or 4 bytes</returns>
        public static int DisassembleInstruction(uint uiInstruction, uint uiStartAddress, System.Text.StringBuilder sb)
        {
            // b holds the secondary opcode field for most 32-bit groups and for the two 16-bit
            // groups that have a sub-selector. Every field read into it is at most 8 bits wide, so
            // the byte cast keeps the whole value. Only one case runs per call, so all the groups
            // can share this one variable.
            byte b=0;
            // ui is used instead of b where the secondary field is wider than a byte: 12 bits at
            // bit 16 for opcode 0x73, and 10 bits at bit 18 for 0x93 and 0xB3. A byte cast would
            // drop the upper bits. For example, a 12-bit value of 0x168 would become 0x68 and
            // wrongly match the MUL.U case.
            uint ui = 0;
            // dis begins with empty text, and every branch below ends in a Set call before
            // PrintOut runs. Set is called in three ways in this file. With mnemonic and text
            // only, it serves fixed output and the Unknown fallback. With the instruction word
            // added, it serves forms whose pattern names register, constant or offset fields. With
            // the word plus uiStartAddress, it serves pc-relative branches.
            Disassembly dis = new Disassembly("", "",0,0);

            //evalis des Inst.words bits 0-7 bestimmen, ob Quarter(bit0=0) oder Longword(bit0=1)
            byte ins = (byte)BitHelper.GetBits(uiInstruction, 0, 8);

            //instructions 32-bits
            if ((ins & 0x1) == 0x1) {  //das ist die 1 bei 0x4F  oder  0x8B ist


            // Every case label in this 32-bit switch is odd, which matches the bit-0 test above,
            // so an even opcode byte can only reach the 16-bit switch further down. Each case
            // either decodes from the opcode byte alone or reads a second field and switches on
            // it. The start bit and width of that field differ from group to group, and changing
            // them changes which case values can be reached. For example, 0x0B reads 8 bits at bit
            // 20, while 0x8B reads 7 bits at bit 21.
            switch (ins)
            {
                // Opcode 0x0B holds the register-to-register arithmetic, compare, min/max,
                // saturate and packed byte/halfword operations, chosen by the 8-bit field in bits
                // 20-27. Example: a word with 0x0B in its low byte and 0x08 in bits 20-27 gives b
                // = 0x08 and prints SUB with the pattern Dc, Da, Db. A word with 0x0B and 0x90
                // there prints EQ.W instead.
                case 0x0B:
                    b = (byte)BitHelper.GetBits(uiInstruction, 20, 8);
                    // The inner switch compares against the full byte. Any value without a label,
                    // such as 0x01, 0x06, 0x07 or 0x09 in the add/subtract range, falls to the
                    // default at the end of this table.
                    switch (b)
                    {
                    // Values 0x00-0x05 are the add family and 0x08-0x0D the matching subtract
                    // family, with each variant at the same offset. ADD is 0x00 and SUB is 0x08;
                    // ADDS.U is 0x03 and SUBS.U is 0x0B. Moving an entry to a different value
                    // changes which encoded word prints which name.
                    case 0x00: dis.Set("ADD", "Dc, Da, Db", uiInstruction); break;
                    case 0x02: dis.Set("ADDS", "Dc, Da, Db", uiInstruction); break;
                    case 0x03: dis.Set("ADDS.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x04: dis.Set("ADDX", "Dc, Da, Db", uiInstruction); break;
                    case 0x05: dis.Set("ADDC", "Dc, Da, Db", uiInstruction); break;
                    case 0x08: dis.Set("SUB", "Dc, Da, Db", uiInstruction); break;
                    case 0x0A: dis.Set("SUBS", "Dc, Da, Db", uiInstruction); break;
                    case 0x0B: dis.Set("SUBS.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x0C: dis.Set("SUBX", "Dc, Da, Db", uiInstruction); break;
                    case 0x0D: dis.Set("SUBC", "Dc, Da, Db", uiInstruction); break;
                    // MOV and the ABS forms print only Dc and Db, with no Da. In this table the
                    // two-operand patterns are the MOV, ABS, ABSS, SAT and packed ABS entries; all
                    // the others print three registers.
                    case 0x1F: dis.Set("MOV", "Dc, Db", uiInstruction); break;
                    case 0x1C: dis.Set("ABS", "Dc, Db", uiInstruction); break;
                    case 0x1D: dis.Set("ABSS", "Dc, Db", uiInstruction); break;
                    case 0x0E: dis.Set("ABSDIF", "Dc, Da, Db", uiInstruction); break;
                    case 0x0F: dis.Set("ABSDIFS", "Dc, Da, Db", uiInstruction); break;
                    // The packed byte and halfword variants sit 0x20 apart: MIN.B is 0x58 and
                    // MIN.H is 0x78, MAX.B 0x5A and MAX.H 0x7A, SAT.B 0x5E and SAT.H 0x7E. The
                    // word forms MIN/MAX are in the 0x18-0x1B range.
                    case 0x18: dis.Set("MIN", "Dc, Da, Db", uiInstruction); break;
                    case 0x19: dis.Set("MIN.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x58: dis.Set("MIN.B", "Dc, Da, Db", uiInstruction); break;
                    case 0x78: dis.Set("MIN.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x59: dis.Set("MIN.BU", "Dc, Da, Db", uiInstruction); break;
                    case 0x79: dis.Set("MIN.HU", "Dc, Da, Db", uiInstruction); break;
                    case 0x1A: dis.Set("MAX", "Dc, Da, Db", uiInstruction); break;
                    case 0x1B: dis.Set("MAX.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x5A: dis.Set("MAX.B", "Dc, Da, Db", uiInstruction); break;
                    case 0x7A: dis.Set("MAX.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x5B: dis.Set("MAX.BU", "Dc, Da, Db", uiInstruction); break;
                    case 0x7B: dis.Set("MAX.HU", "Dc, Da, Db", uiInstruction); break;
                    // The SAT entries print Dc, Da, while the ABS entries above print Dc, Db. The
                    // single source therefore appears under a different field name in each family.
                    case 0x5E: dis.Set("SAT.B", "Dc, Da", uiInstruction); break;
                    case 0x5F: dis.Set("SAT.BU", "Dc, Da", uiInstruction); break;
                    case 0x7E: dis.Set("SAT.H", "Dc, Da", uiInstruction); break;
                    case 0x7F: dis.Set("SAT.HU", "Dc, Da", uiInstruction); break;
                    // The compare block keeps the same layout: word compares at 0x10-0x15, the .W
                    // forms at 0x90-0x93, byte compares in the 0x5x range and halfword compares in
                    // the 0x7x range. LT.B is 0x52 and LT.H 0x72, the same 0x20 step as MIN and
                    // MAX.
                    case 0x10: dis.Set("EQ", "Dc, Da, Db", uiInstruction); break;
                    case 0x90: dis.Set("EQ.W", "Dc, Da, Db", uiInstruction); break;
                    case 0x11: dis.Set("NE", "Dc, Da, Db", uiInstruction); break;
                    case 0x12: dis.Set("LT", "Dc, Da, Db", uiInstruction); break;
                    case 0x13: dis.Set("LT.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x92: dis.Set("LT.W", "Dc, Da, Db", uiInstruction); break;
                    case 0x93: dis.Set("LT.WU", "Dc, Da, Db", uiInstruction); break;
                    case 0x52: dis.Set("LT.B", "Dc, Da, Db", uiInstruction); break;
                    case 0x72: dis.Set("LT.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x53: dis.Set("LT.BU", "Dc, Da, Db", uiInstruction); break;
                    case 0x73: dis.Set("LT.HU", "Dc, Da, Db", uiInstruction); break;
                    case 0x14: dis.Set("GE", "Dc, Da, Db", uiInstruction); break;
                    case 0x15: dis.Set("GE.U", "Dc, Da, Db", uiInstruction); break;
                    // The accumulating compares come in four runs of six values with the same
                    // order (EQ, NE, LT, LT.U, GE, GE.U), starting at 0x20 for AND, 0x27 for OR,
                    // 0x2F for XOR and 0x37 for SH. The same values are used again in the 0x8B
                    // constant table.
                    case 0x20: dis.Set("AND.EQ", "Dc, Da, Db", uiInstruction); break;
                    case 0x21: dis.Set("AND.NE", "Dc, Da, Db", uiInstruction); break;
                    case 0x22: dis.Set("AND.LT", "Dc, Da, Db", uiInstruction); break;
                    case 0x23: dis.Set("AND.LT.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x24: dis.Set("AND.GE", "Dc, Da, Db", uiInstruction); break;
                    case 0x25: dis.Set("AND.GE.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x27: dis.Set("OR.EQ", "Dc, Da, Db", uiInstruction); break;
                    case 0x28: dis.Set("OR.NE", "Dc, Da, Db", uiInstruction); break;
                    case 0x29: dis.Set("OR.LT", "Dc, Da, Db", uiInstruction); break;
                    case 0x2A: dis.Set("OR.LT.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x2B: dis.Set("OR.GE", "Dc, Da, Db", uiInstruction); break;
                    case 0x2C: dis.Set("OR.GE.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x2F: dis.Set("XOR.EQ", "Dc, Da, Db", uiInstruction); break;
                    case 0x30: dis.Set("XOR.NE", "Dc, Da, Db", uiInstruction); break;
                    case 0x31: dis.Set("XOR.LT", "Dc, Da, Db", uiInstruction); break;
                    case 0x32: dis.Set("XOR.LT.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x33: dis.Set("XOR.GE", "Dc, Da, Db", uiInstruction); break;
                    case 0x34: dis.Set("XOR.GE.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x37: dis.Set("SH.EQ", "Dc, Da, Db", uiInstruction); break;
                    case 0x38: dis.Set("SH.NE", "Dc, Da, Db", uiInstruction); break;
                    case 0x39: dis.Set("SH.LT", "Dc, Da, Db", uiInstruction); break;
                    case 0x3A: dis.Set("SH.LT.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x3B: dis.Set("SH.GE", "Dc, Da, Db", uiInstruction); break;
                    case 0x3C: dis.Set("SH.GE.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x56: dis.Set("EQANY.B", "Dc, Da, Db", uiInstruction); break;
                    case 0x76: dis.Set("EQANY.H", "Dc, Da, Db", uiInstruction); break;
                    // The packed add/subtract entries also follow the 0x20 byte-to-halfword step:
                    // ADD.B is 0x40 and ADD.H 0x60; SUB.B is 0x48 and SUB.H 0x68. The saturating
                    // halfword forms 0x62/0x63 and 0x6A/0x6B have no byte counterpart at 0x42/0x43
                    // or 0x4A/0x4B, so those values print Unknown.
                    case 0x40: dis.Set("ADD.B", "Dc, Da, Db", uiInstruction); break;
                    case 0x60: dis.Set("ADD.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x62: dis.Set("ADDS.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x63: dis.Set("ADDS.HU", "Dc, Da, Db", uiInstruction); break;
                    case 0x48: dis.Set("SUB.B", "Dc, Da, Db", uiInstruction); break;
                    case 0x68: dis.Set("SUB.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x6A: dis.Set("SUBS.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x6B: dis.Set("SUBS.HU", "Dc, Da, Db", uiInstruction); break;
                    case 0x5C: dis.Set("ABS.B", "Dc, Db", uiInstruction); break;
                    case 0x7C: dis.Set("ABS.H", "Dc, Db", uiInstruction); break;
                    case 0x7D: dis.Set("ABSS.H", "Dc, Db", uiInstruction); break;
                    case 0x4E: dis.Set("ABSDIF.B", "Dc, Da, Db", uiInstruction); break;
                    case 0x6E: dis.Set("ABSDIF.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x6F: dis.Set("ABSDIFS.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x50: dis.Set("EQ.B", "Dc, Da, Db", uiInstruction); break;
                    case 0x70: dis.Set("EQ.H", "Dc, Da, Db", uiInstruction); break;
                    // The entries at 0x80-0x83 use Ec as destination instead of Dc. MOV appears
                    // three times in this table: 0x1F with Dc, Db; 0x80 with Ec, Db; and 0x81 with
                    // Ec, Da, Db. Only the operand text tells them apart in the output.
                    case 0x82: dis.Set("XPOSE.H", "Ec, Da, Db", uiInstruction); break;
                    case 0x83: dis.Set("XPOSE.B", "Ec, Da, Db", uiInstruction); break;
                    case 0x80: dis.Set("MOV", "Ec, Db", uiInstruction); break;
                    case 0x81: dis.Set("MOV", "Ec, Da, Db", uiInstruction); break;

                    // Unmatched sub-fields fall back to Unknown without passing the instruction
                    // word, so no operand field is decoded for them. The call still returns 4,
                    // because the size was decided from bit 0 alone.
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // Opcode 0x8B is the constant form of the 0x0B table: the last register operand
                // becomes const9 or const9u. Its selector is the 7 bits at bit 21, so a word with
                // 0x03 in bits 21-27 prints ADDS.U Dc, Da, const9u.
                case 0x8B:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 7);
                    switch (b)
                    {
                    case 0x00: dis.Set("ADD", "Dc, Da, const9", uiInstruction); break;
                    case 0x02: dis.Set("ADDS", "Dc, Da, const9", uiInstruction); break;
                    // Signedness of the constant is marked only by the pattern name. Every entry
                    // whose mnemonic has a .U suffix uses const9u, and the others use const9. Keep
                    // the two in step when adding entries.
                    case 0x03: dis.Set("ADDS.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x04: dis.Set("ADDX", "Dc, Da, const9", uiInstruction); break;
                    case 0x05: dis.Set("ADDC", "Dc, Da, const9", uiInstruction); break;
                    // RSUB and RSUBS take the slots 0x08 and 0x0A, where the register table has
                    // SUB and SUBS. This table has no entries at 0x0C and 0x0D, so the SUBX and
                    // SUBC positions print Unknown for the constant form.
                    case 0x08: dis.Set("RSUB", "Dc, Da, const9", uiInstruction); break;
                    case 0x0A: dis.Set("RSUBS", "Dc, Da, const9", uiInstruction); break;
                    case 0x0B: dis.Set("RSUBS.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x0E: dis.Set("ABSDIF", "Dc, Da, const9", uiInstruction); break;
                    case 0x0F: dis.Set("ABSDIFS", "Dc, Da, const9", uiInstruction); break;
                    case 0x18: dis.Set("MIN", "Dc, Da, const9", uiInstruction); break;
                    case 0x19: dis.Set("MIN.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x1A: dis.Set("MAX", "Dc, Da, const9", uiInstruction); break;
                    case 0x1B: dis.Set("MAX.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x10: dis.Set("EQ", "Dc, Da, const9", uiInstruction); break;
                    case 0x11: dis.Set("NE", "Dc, Da, const9", uiInstruction); break;
                    case 0x12: dis.Set("LT", "Dc, Da, const9", uiInstruction); break;
                    case 0x13: dis.Set("LT.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x14: dis.Set("GE", "Dc, Da, const9", uiInstruction); break;
                    case 0x15: dis.Set("GE.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x20: dis.Set("AND.EQ", "Dc, Da, const9", uiInstruction); break;
                    case 0x21: dis.Set("AND.NE", "Dc, Da, const9", uiInstruction); break;
                    case 0x22: dis.Set("AND.LT", "Dc, Da, const9", uiInstruction); break;
                    case 0x23: dis.Set("AND.LT.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x24: dis.Set("AND.GE", "Dc, Da, const9", uiInstruction); break;
                    case 0x25: dis.Set("AND.GE.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x27: dis.Set("OR.EQ", "Dc, Da, const9", uiInstruction); break;
                    case 0x28: dis.Set("OR.NE", "Dc, Da, const9", uiInstruction); break;
                    case 0x29: dis.Set("OR.LT", "Dc, Da, const9", uiInstruction); break;
                    case 0x2A: dis.Set("OR.LT.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x2B: dis.Set("OR.GE", "Dc, Da, const9", uiInstruction); break;
                    case 0x2C: dis.Set("OR.GE.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x2F: dis.Set("XOR.EQ", "Dc, Da, const9", uiInstruction); break;
                    case 0x30: dis.Set("XOR.NE", "Dc, Da, const9", uiInstruction); break;
                    case 0x31: dis.Set("XOR.LT", "Dc, Da, const9", uiInstruction); break;
                    case 0x32: dis.Set("XOR.LT.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x33: dis.Set("XOR.GE", "Dc, Da, const9", uiInstruction); break;
                    case 0x34: dis.Set("XOR.GE.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x37: dis.Set("SH.EQ", "Dc, Da, const9", uiInstruction); break;
                    case 0x38: dis.Set("SH.NE", "Dc, Da, const9", uiInstruction); break;
                    case 0x39: dis.Set("SH.LT", "Dc, Da, const9", uiInstruction); break;
                    case 0x3A: dis.Set("SH.LT.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x3B: dis.Set("SH.GE", "Dc, Da, const9", uiInstruction); break;
                    case 0x3C: dis.Set("SH.GE.U", "Dc, Da, const9u", uiInstruction); break;
                    // EQANY.B and EQANY.H keep the values 0x56 and 0x76 from the register table. A
                    // 7-bit field is wide enough for both, since the largest value used here,
                    // 0x76, is below 0x80.
                    case 0x56: dis.Set("EQANY.B", "Dc, Da, const9", uiInstruction); break;
                    case 0x76: dis.Set("EQANY.H", "Dc, Da, const9", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // Opcodes 0x1B, 0x9B, 0x3B, 0xBB, 0x7B and 0xFB have no secondary field. The
                // opcode byte alone fixes the mnemonic, and each pattern names a 16-bit constant.
                case 0x1B:
                    dis.Set("ADDI", "Dc, Da, const16", uiInstruction);
                    break;

                case 0x9B:
                    dis.Set("ADDIH", "Dc, Da, const16", uiInstruction);
                    break;

                case 0x3B:
                    dis.Set("MOV", "Dc, const16", uiInstruction);
                    break;

                case 0xBB:
                    dis.Set("MOV.U", "Dc, const16", uiInstruction);
                    break;

                case 0x7B:
                    dis.Set("MOVH", "Dc, const16", uiInstruction);
                    break;

                // 0xFB prints MOV just as 0x3B does, but with Ec as destination. In the output
                // only the register letter shows which encoding was read.
                case 0xFB:
                    dis.Set("MOV", "Ec, const16", uiInstruction);
                    break;

#region  RRR ALU			    
		    
                // Opcode 0x2B reads a 4-bit selector at bit 20. Only 0 through 5 are named, and
                // 6-15 print Unknown. These patterns add Dd, so four register fields are printed.
                case 0x2B:
                    b = (byte)BitHelper.GetBits(uiInstruction, 20, 4);
                    switch (b)
                    {
                    case 0x00: dis.Set("CADD", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x01: dis.Set("CADDN", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x02: dis.Set("CSUB", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x03: dis.Set("CSUBN", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x04: dis.Set("SEL", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x05: dis.Set("SELN", "Dc, Dd, Da, Db", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // The constant variant reads 3 bits at bit 21. Values 2, 3, 6 and 7 have no entry,
                // so CSUB and CSUBN have no constant form here.
                case 0xAB:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 3);
                    switch (b)
                    {
                    case 0x00: dis.Set("CADD", "Dc, Dd, Da, const9", uiInstruction); break;
                    case 0x01: dis.Set("CADDN", "Dc, Dd, Da, const9", uiInstruction); break;
                    case 0x04: dis.Set("SEL", "Dc, Dd, Da, const9", uiInstruction); break;
                    case 0x05: dis.Set("SELN", "Dc, Dd, Da, const9", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
#endregion  RRR ALU
#region  RR ALU		    
                // Opcode 0x0F groups bitwise logic at 0x08-0x0F and shifts at 0x00-0x02 and
                // 0x40-0x41, all on the 8-bit field at bit 20. It also holds leading-bit counts at
                // 0x1B-0x1D (word) and 0x7C-0x7E (halfword). The halfword counts are listed in
                // descending order, which has no effect because each label is unique.
                case 0x0F:
                    b = (byte)BitHelper.GetBits(uiInstruction, 20, 8);
                    switch (b)
                    {
                    case 0x08: dis.Set("AND", "Dc, Da, Db", uiInstruction); break;
                    case 0x09: dis.Set("NAND", "Dc, Da, Db", uiInstruction); break;
                    case 0x0A: dis.Set("OR", "Dc, Da, Db", uiInstruction); break;
                    case 0x0B: dis.Set("NOR", "Dc, Da, Db", uiInstruction); break;
                    case 0x0C: dis.Set("XOR", "Dc, Da, Db", uiInstruction); break;
                    case 0x0D: dis.Set("XNOR", "Dc, Da, Db", uiInstruction); break;
                    case 0x0E: dis.Set("ANDN", "Dc, Da, Db", uiInstruction); break;
                    case 0x0F: dis.Set("ORN", "Dc, Da, Db", uiInstruction); break;
                    case 0x1B: dis.Set("CLZ", "Dc, Da", uiInstruction); break;
                    case 0x1C: dis.Set("CLO", "Dc, Da", uiInstruction); break;
                    case 0x1D: dis.Set("CLS", "Dc, Da", uiInstruction); break;
                    case 0x00: dis.Set("SH", "Dc, Da, Db", uiInstruction); break;
                    case 0x01: dis.Set("SHA", "Dc, Da, Db", uiInstruction); break;
                    case 0x02: dis.Set("SHAS", "Dc, Da, Db", uiInstruction); break;
                    case 0x40: dis.Set("SH.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x41: dis.Set("SHA.H", "Dc, Da, Db", uiInstruction); break;
                    case 0x7E: dis.Set("CLS.H", "Dc, Da", uiInstruction); break;
                    case 0x7D: dis.Set("CLO.H", "Dc, Da", uiInstruction); break;
                    case 0x7C: dis.Set("CLZ.H", "Dc, Da", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // In the 0x8F constant table the logic operations take const9u and the shifts take
                // const9. The count instructions have no constant form, so 0x1B-0x1D and 0x7C-0x7E
                // print Unknown here.
                case 0x8F:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 7);
                    switch (b)
                    {
                    case 0x08: dis.Set("AND", "Dc, Da, const9u", uiInstruction); break;
                    case 0x09: dis.Set("NAND", "Dc, Da, const9u", uiInstruction); break;
                    case 0x0A: dis.Set("OR", "Dc, Da, const9u", uiInstruction); break;
                    case 0x0B: dis.Set("NOR", "Dc, Da, const9u", uiInstruction); break;
                    case 0x0C: dis.Set("XOR", "Dc, Da, const9u", uiInstruction); break;
                    case 0x0D: dis.Set("XNOR", "Dc, Da, const9u", uiInstruction); break;
                    case 0x0E: dis.Set("ANDN", "Dc, Da, const9u", uiInstruction); break;
                    case 0x0F: dis.Set("ORN", "Dc, Da, const9u", uiInstruction); break;
                    case 0x40: dis.Set("SH.H", "Dc, Da, const9", uiInstruction); break;
                    case 0x41: dis.Set("SHA.H", "Dc, Da, const9", uiInstruction); break;
                    case 0x00: dis.Set("SH", "Dc, Da, const9", uiInstruction); break;
                    case 0x01: dis.Set("SHA", "Dc, Da, const9", uiInstruction); break;
                    case 0x02: dis.Set("SHAS", "Dc, Da, const9", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
#endregion  RR ALU

#region  RRPos ALU			    
		    
                // The six bit-logic opcodes 0x87, 0x07, 0x47, 0xC7, 0x27 and 0xA7 each split on
                // the 2-bit field at bit 21, and in each table all four values have a name. The
                // 0x87 and 0x07 entries print two bit positions, p1 and p2; the AND.*.T, OR.*.T
                // and SH.*.T groups print only p1.
                case 0x87:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("AND.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    case 0x1: dis.Set("OR.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    case 0x2: dis.Set("NOR.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    case 0x3: dis.Set("ANDN.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // These labels are out of numeric order: 0 is NAND.T, 1 ORN.T, 2 XNOR.T and 3
                // XOR.T. The SH forms under 0xA7 use the same value-to-name mapping.
                case 0x07:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("NAND.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    case 0x3: dis.Set("XOR.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    case 0x2: dis.Set("XNOR.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    case 0x1: dis.Set("ORN.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // The 0x47, 0xC7 and 0x27 groups share one layout: 0 AND, 1 OR, 2 NOR, 3 ANDN,
                // under a prefix set by the opcode byte. Example: 0xC7 with 2 in bits 21-22 prints
                // OR.NOR.T.
                case 0x47:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("AND.AND.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x1: dis.Set("AND.OR.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x2: dis.Set("AND.NOR.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x3: dis.Set("AND.ANDN.T", "Dc, Da, p1, Db", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                case 0xC7:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("OR.AND.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x1: dis.Set("OR.OR.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x2: dis.Set("OR.NOR.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x3: dis.Set("OR.ANDN.T", "Dc, Da, p1, Db", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                case 0x27:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("SH.AND.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x1: dis.Set("SH.OR.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x2: dis.Set("SH.NOR.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x3: dis.Set("SH.ANDN.T", "Dc, Da, p1, Db", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // As under 0x07, value 1 is the ORN form and 3 the XOR form. The order of the case
                // lines does not matter, but the value attached to each name does.
                case 0xA7:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("SH.NAND.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x3: dis.Set("SH.XOR.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x2: dis.Set("SH.XNOR.T", "Dc, Da, p1, Db", uiInstruction); break;
                    case 0x1: dis.Set("SH.ORN.T", "Dc, Da, p1, Db", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
#endregion  RRPos ALU

#region  RRPos2 ALU
		    
                // INS.T and INSN.T use only values 0 and 1 of the 2-bit field; 2 and 3 print
                // Unknown.
                case 0x67:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("INS.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    case 0x1: dis.Set("INSN.T", "Dc, Da, p1, Db, p2", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
#endregion  RRPos2 ALU

#region  RRW ALU
		    
                // The 0x17 and 0x57 insert/extract groups read 3 bits at bit 21. In 0x17 the
                // patterns end with Ed, in 0x57 with Dd, w. Value 1 is IMASK under 0x57 but has no
                // entry under 0x17, where DEXTR sits at value 4.
                case 0x17:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 3);
                    switch (b)
                    {
                    case 0x2: dis.Set("EXTR", "Dc, Da, Ed", uiInstruction); break;
                    case 0x3: dis.Set("EXTR.U", "Dc, Da, Ed", uiInstruction); break;
                    case 0x0: dis.Set("INSERT", "Dc, Da, Db, Ed", uiInstruction); break;
                    case 0x4: dis.Set("DEXTR", "Dc, Da, Db, Dd", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                case 0x57:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 3);
                    switch (b)
                    {
                    case 0x2: dis.Set("EXTR", "Dc, Da, Dd, w", uiInstruction); break;
                    case 0x3: dis.Set("EXTR.U", "Dc, Da, Dd, w", uiInstruction); break;
                    case 0x0: dis.Set("INSERT", "Dc, Da, Db, Dd, w", uiInstruction); break;
                    case 0x1: dis.Set("IMASK", "Ec, Db, Dd, w", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // 0x37 uses a 2-bit selector, and all four values are named. Each pattern ends
                // with the fields p, w instead of a register.
                case 0x37:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 2);
                    switch (b)
                    {
                    case 0x2: dis.Set("EXTR", "Dc, Da, p, w", uiInstruction); break;
                    case 0x3: dis.Set("EXTR.U", "Dc, Da, p, w", uiInstruction); break;
                    case 0x0: dis.Set("INSERT", "Dc, Da, Db, p, w", uiInstruction); break;
                    case 0x1: dis.Set("IMASK", "Ec, Db, p, w", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // 0x97 has no selector and always prints INSERT with const4 and Ed. The 0xD7 and
                // 0xB7 groups below use const4u and name only values 0 and 1 of their selectors.
                case 0x97:
                    dis.Set("INSERT", "Dc, Da, const4, Ed", uiInstruction);
                    break;

                case 0xD7:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 3);
                    switch (b)
                    {
                    case 0x0: dis.Set("INSERT", "Dc, Da, const4u, Dd, w", uiInstruction); break;
                    case 0x1: dis.Set("IMASK", "Ec, const4u, Dd, w", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                case 0xB7:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("INSERT", "Dc, Da, const4u, p, w", uiInstruction); break;
                    case 0x1: dis.Set("IMASK", "Ec, const4u, p, w", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // 0x77 prints DEXTR with a position p straight from the opcode byte. The register
                // form of DEXTR is reached through 0x17 with selector 4 instead.
                case 0x77:
                    dis.Set("DEXTR", "Dc, Da, Db,  p", uiInstruction);
                    break;

                // MOVH.A is placed in this region but, like the other single-byte cases, it needs
                // no secondary field.
                case 0x91:
                    dis.Set("MOVH.A", "Ac, const16", uiInstruction);
                    break;
#endregion  RRW ALU
		    
#region RR2 mixed
		    
                // Opcode 0x01 holds address-register arithmetic, address compares and moves
                // between the data and address register files, chosen by the 8-bit field at bit
                // 20. ADDSC.A at 0x60 prints a scale n, but ADDSC.AT at 0x62 does not.
                case 0x01:
                    b = (byte)BitHelper.GetBits(uiInstruction, 20, 8);
                    switch (b)
                    {
                    // The patterns use A-prefixed names for address registers and D-prefixed names
                    // for data registers. MOV.A at 0x63 reads Db into Ac, and MOV.D at 0x4C reads
                    // Ab into Dc. The prefix in each slot must match the register file of that
                    // field.
                    case 0x01: dis.Set("ADD.A", "Ac, Aa, Ab", uiInstruction); break;
                    case 0x02: dis.Set("SUB.A", "Ac, Aa, Ab", uiInstruction); break;
                    case 0x62: dis.Set("ADDSC.AT", "Ac, Ab, Da", uiInstruction); break;
                    case 0x60: dis.Set("ADDSC.A", "Ac, Ab, Da, n", uiInstruction); break;
                    case 0x63: dis.Set("MOV.A", "Ac, Db", uiInstruction); break;
                    case 0x4C: dis.Set("MOV.D", "Dc, Ab", uiInstruction); break;
                    case 0x00: dis.Set("MOV.AA", "Ac, Ab", uiInstruction); break;
                    // The address compares write a data register (Dc) from address operands. EQZ.A
                    // and NEZ.A at 0x48/0x49 take only one address register.
                    case 0x40: dis.Set("EQ.A", "Dc, Aa, Ab", uiInstruction); break;
                    case 0x41: dis.Set("NE.A", "Dc, Aa, Ab", uiInstruction); break;
                    case 0x42: dis.Set("LT.A", "Dc, Aa, Ab", uiInstruction); break;
                    case 0x43: dis.Set("GE.A", "Dc, Aa, Ab", uiInstruction); break;
                    case 0x48: dis.Set("EQZ.A", "Dc, Aa", uiInstruction); break;
                    case 0x49: dis.Set("NEZ.A", "Dc, Aa", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // ADDIH.A is fixed by the opcode byte 0x11 alone and prints a 16-bit constant.
                case 0x11:
                    dis.Set("ADDIH.A", "Ac, Aa, const16", uiInstruction);
                    break;
#endregion RR2 mixed		    
		    
#region branch and jump O 32bit instructions << 24 bit unconditional branch
		    
		    
                // In each conditional-branch group in this region, bit 31 alone picks one of two
                // mnemonics. A one-bit field can only be 0 or 1, and both are listed. Example:
                // 0x800000DF has 0xDF in its low byte and bit 31 set, so it prints JNE Da, const4,
                // disp15. These entries receive uiStartAddress as well as the word.
                case 0xDF:  //conditional brance: JEQ Inst 211 Branch if Equal (10) Da, const4
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JEQ", "Da, const4, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JNE", "Da, const4, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // 0x5F is the register-register twin of 0xDF, with the same bit-31 split into JEQ
                // and JNE and Db in place of const4.
                case 0x5F:  //conditional brance: JEQ Inst 211 Branch if Equal (10) Da, Db
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JEQ", "Da, Db, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JNE", "Da, Db, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

		    

                // In the constant forms of JLT and JGE, the bit-31 variant also changes the
                // pattern: JLT.U and JGE.U print const4u, while JLT and JGE print const4.
                case 0xBF:       //conditional brance: JLT Inst 211 Branch if Less Than (10') Da, const4
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JLT", "Da, const4, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JLT.U", "Da, const4u, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // The register forms under 0x3F and 0x7F keep Db for both the signed and unsigned
                // variant, since no constant is involved.
                case 0x3F:       //conditional brance: JLT Inst 211 Branch if Less Than (10') Da, Db
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JLT", "Da, Db, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JLT.U", "Da, Db, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                case 0xFF:        //conditional brance: JGE Inst 211 Branch if Greater Than (10') Da, const4
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JGE", "Da, const4, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JGE.U", "Da, const4u, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                case 0x7F:        //conditional brance: JGE Inst 211 Branch if Greater Than (10')  Da, Db
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JGE", "Da, Db, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JGE.U", "Da, Db, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // These two address-register branch groups take no constant. 0x7D compares two
                // address registers, and the 0xBD group below tests one.
                case 0x7D:     //conditional brance: JEQ.A (2-op) Inst 211 Branch if Equal (20) Aa, Ab
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JEQ.A", "Aa, Ab, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JNE.A", "Aa, Ab, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;



                // JZ.A and JNZ.A print a single address register and the displacement.
                case 0xBD:     //conditional brance: JZ_A (1-op) Inst 211 Branch if Equal (20) Aa, Ab
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JZ.A", "Aa, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JNZ.A", "Aa, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

		    
                // JNEI and JNED share their encoding apart from bit 31. 0x1F prints them with Db
                // and 0x9F with const4.
                case 0x1F:     //conditional brance: JNEI Inst 211 Branch if Not Equal  (6) Da, Db
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JNEI", "Da, Db, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JNED", "Da, Db, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                case 0x9F:     //conditional brance: JNEI Inst 211 Branch if Not Equal  (6) Da, const4
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JNEI", "Da, const4, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JNED", "Da, const4, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;


                // The opcode bytes 0x6F and 0xEF differ only in bit 7. Both reach the same
                // JZ.T/JNZ.T table, so that bit never changes the mnemonic.
                case 0x6F:
                case 0xEF:   //conditional brance: JZ.T Inst 211 Inst Inst Inst Jump if Equal Zero Test (10)   Da, brn_n	, disp15
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("JZ.T", "Da, brn_n, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("JNZ.T", "Da, brn_n, disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // The label 0xfd is written in lowercase hex, which is the same value as 0xFD.
                // With bit 31 set, LOOPU prints only disp15 and no address register.
                case 0xfd:     //conditional brance: LOOP (6) Ab, disp15
                    b = (byte)BitHelper.GetBits(uiInstruction, 31, 1);
                    switch (b)
                    {
                    case 0x0: dis.Set("LOOP", "Ab, disp15", uiInstruction, uiStartAddress); break;
                    case 0x1: dis.Set("LOOPU", "disp15", uiInstruction, uiStartAddress); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // J, JL, CALL and FCALL pass uiStartAddress with a 24-bit displacement. JA, JLA,
                // CALLA and FCALLA print disp24abs and pass only the word, because an absolute
                // target does not depend on where the instruction is.
                case 0x1D: dis.Set("J", "disp24", uiInstruction, uiStartAddress);
                    break;

	
		    
                case 0x9D: dis.Set("JA", "disp24abs", uiInstruction);       //unconditionalbranch Absolute Jump
                    break;
                case 0x5D: dis.Set("JL", "disp24", uiInstruction, uiStartAddress);
                    break;
		    
                case 0xDD: dis.Set("JLA", "disp24abs", uiInstruction);   // unconditionalbranch Absolute Jump and Link
                    break;
                case 0xED: dis.Set("CALLA", "disp24abs", uiInstruction);
                    break;
                // The indirect jumps and calls through an address register are chosen by the 8-bit
                // field at bit 20. No start address is passed, because the target register Aa is
                // printed instead of a displacement.
                case 0x2D: 
                    b = (byte)BitHelper.GetBits(uiInstruction, 20, 8);
                    switch (b)
                    {
                    case 0x03: dis.Set("JI", "Aa", uiInstruction); break;
                    case 0x02: dis.Set("JLI", "Aa", uiInstruction); break;
                    case 0x00: dis.Set("CALLI", "Aa", uiInstruction); break;
                    case 0x01: dis.Set("FCALLI", "Aa", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		
                case 0x6D: dis.Set("CALL", "disp24", uiInstruction, uiStartAddress);
                    break;

                // The selector is the six bits at bit 22, so it ranges from 0 to 63. Example:
                // 0x0180000D has 6 in bits 22-27 and prints RET. Both 0xD and 0xF print DISABLE,
                // but only 0xD adds operand text.
                case 0x0D:
                    // Most entries in this table pass only fixed text and no instruction word, so
                    // nothing is decoded from the word for them. RESTORE is the only entry here
                    // that passes the word, for its Da field.
                    b = (byte)BitHelper.GetBits(uiInstruction, 22, 6);
                    switch (b)
                    {
                    case 0x6: dis.Set("RET", ""); break;
                    case 0x5: dis.Set("RFM", "return_from_module"); break;
                    case 0x7: dis.Set("RFE", "return_from_exception"); break;
                    case 0xC: dis.Set("ENABLE", "enable_interrupts"); break;
                    case 0xD: dis.Set("DISABLE", "disable_interrupts"); break;
                    case 0x0: dis.Set("NOP", ""); break;
                    case 0x8: dis.Set("SVLCX", "save_lower_context"); break;
                    case 0x9: dis.Set("RSLCX", "restore_lower_context"); break;
                    case 0x14: dis.Set("TRAPV", ""); break;
                    case 0x15: dis.Set("TRAPSV", ""); break;
                    case 0x12: dis.Set("DSYNC", ""); break;
                    case 0x13: dis.Set("ISYNC", ""); break;
                    case 0x04: dis.Set("DEBUG", ""); break;
                    case 0x0F: dis.Set("DISABLE", ""); break;
                    case 0x0E: dis.Set("RESTORE", "Da", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

#endregion  branch and jump O 32bit instructions 24 bit unconditional branch

#region 	Load/Store O 32 bit instructions
		
                // Opcode 0x29 splits the 6-bit field at bit 22 into three blocks: 0x00-0x09 print
                // the "+r" address text, 0x10-0x19 print "+c" with off10, and 0x20-0x29 print
                // "+i". Within each block the low nibble picks the size in the same order: B, BU,
                // H, HU, W, D, A, DA, Q, DD. Example: 0x14 prints LD.W with "+c", and 0x24 prints
                // LD.W with "+i".
                case 0x29:
                    b = (byte)BitHelper.GetBits(uiInstruction, 22, 6);
                    switch (b)
                    {
                    case 0x00: dis.Set("LD.B", "Da, [Ab/Ab+1+r]", uiInstruction); break;
                    case 0x01: dis.Set("LD.BU", "Da, [Ab/Ab+1+r]", uiInstruction); break;
                    case 0x02: dis.Set("LD.H", "Da, [Ab/Ab+1+r]", uiInstruction); break;
                    case 0x03: dis.Set("LD.HU", "Da, [Ab/Ab+1+r]", uiInstruction); break;
                    case 0x04: dis.Set("LD.W", "Da, [Ab/Ab+1+r]", uiInstruction); break;
                    // LD.D prints Ea because it loads a register pair. LD.DA prints the
                    // address-register pair as [Aa/Aa+1].
                    case 0x05: dis.Set("LD.D", "Ea, [Ab/Ab+1+r]", uiInstruction); break;
                    case 0x08: dis.Set("LD.Q", "Da, [Ab/Ab+1+r]", uiInstruction); break;
                    case 0x06: dis.Set("LD.A", "Aa, [Ab/Ab+1+r]", uiInstruction); break;
                    case 0x07: dis.Set("LD.DA", "[Aa/Aa+1], [Ab/Ab+1+r]", uiInstruction); break;
		    
                    case 0x10: dis.Set("LD.B", "Da, [Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x11: dis.Set("LD.BU", "Da, [Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x12: dis.Set("LD.H", "Da, [Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x13: dis.Set("LD.HU", "Da, [Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x14: dis.Set("LD.W", "Da, [Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x15: dis.Set("LD.D", "Ea, [Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x18: dis.Set("LD.Q", "Da, [Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x16: dis.Set("LD.A", "Aa, [Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x17: dis.Set("LD.DA", "[Aa/Aa+1], [Ab/Ab+1+c], off10", uiInstruction); break;

                    case 0x20: dis.Set("LD.B", "Da, [Ab/Ab+1+i]", uiInstruction); break;
                    case 0x21: dis.Set("LD.BU", "Da, [Ab/Ab+1+i]", uiInstruction); break;
                    case 0x22: dis.Set("LD.H", "Da, [Ab/Ab+1+i]", uiInstruction); break;
                    case 0x23: dis.Set("LD.HU", "Da, [Ab/Ab+1+i]", uiInstruction); break;
                    case 0x24: dis.Set("LD.W", "Da, [Ab/Ab+1+i]", uiInstruction); break;
                    case 0x25: dis.Set("LD.D", "Ea, [Ab/Ab+1+i]", uiInstruction); break;
                    case 0x26: dis.Set("LD.A", "Aa, [Ab/Ab+1+i]", uiInstruction); break;
                    case 0x27: dis.Set("LD.DA", "[Aa/Aa+1], [Ab/Ab+1+i]", uiInstruction); break;
                    case 0x28: dis.Set("LD.Q", "Da, [Ab/Ab+1+i]", uiInstruction); break;
                    // The three LD.DD entries (low nibble 9 in each block) pass fixed text
                    // beginning with a comma and no instruction word, so no register or offset
                    // field is decoded for them.
                    case 0x29: dis.Set("LD.DD", ", UNKNOWN COMB. of QUAD DATA and s1/d; ([A+i])"); break;
                    case 0x09: dis.Set("LD.DD", ", UNKNOWN COMB. of QUAD DATA and s1/d; ([A+r])"); break;
                    case 0x19: dis.Set("LD.DD", ", UNKNOWN COMB. of QUAD DATA and s1/d; ([A+c]n)"); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

		    
                // 0x69 uses the same three-block layout for SWAP.W, LDMST and SWAPMSK at low
                // nibbles 0, 1 and 2 in the r (0x0x), c (0x1x) and i (0x2x) blocks. Text such as
                // TOCHECK and trailing commas is part of the pattern string passed to Set.
                case 0x69:
                    b = (byte)BitHelper.GetBits(uiInstruction, 22, 6);
                    switch (b)
                    {
                    case 0x00: dis.Set("SWAP.W", "Da, [Ab/Ab+1+r]", uiInstruction); break;
                    case 0x10: dis.Set("SWAP.W", "Da, [Ab/Ab+1+c], off10, ", uiInstruction); break;
                    case 0x01: dis.Set("LDMST", "[Ab/Ab+1+r], Ea", uiInstruction); break;
                    case 0x11: dis.Set("LDMST", "[Ab/Ab+1+c], off10, Ea", uiInstruction); break;
                    case 0x20: dis.Set("SWAP.W", "Da, [Ab/Ab+1+i]", uiInstruction); break;
                    case 0x21: dis.Set("LDMST", "[Ab/Ab+1+i], Ea", uiInstruction); break;
                    case 0x12: dis.Set("SWAPMSK", "Ea, [Ab/Ab+1+c], off10, TOCHECK", uiInstruction); break;
                    case 0x02: dis.Set("SWAPMSK", "Ea, [Ab/Ab+1+r], TOCHECK", uiInstruction); break;
                    case 0x22: dis.Set("SWAPMSK", "Ea, [Ab/Ab+1+i], TOCHECK", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // The 0xA9 stores mirror the 0x29 loads, with the source register moved after the
                // address. B is at 0, H at 2, W at 4, D at 5, A at 6, DA at 7, Q at 8 and DD at 9
                // in each block. Stores have no unsigned byte or halfword variant, so 0x01, 0x03,
                // 0x11, 0x13, 0x21 and 0x23 print Unknown.
                case 0xA9:
                    b = (byte)BitHelper.GetBits(uiInstruction, 22, 6);
                    switch (b)
                    {
                    case 0x00: dis.Set("ST.B", "[Ab/Ab+1+r], Da", uiInstruction); break;
                    case 0x02: dis.Set("ST.H", "[Ab/Ab+1+r], Da", uiInstruction); break;
                    case 0x04: dis.Set("ST.W", "[Ab/Ab+1+r], Da", uiInstruction); break;
                    case 0x05: dis.Set("ST.D", "[Ab/Ab+1+r], Ea", uiInstruction); break;
                    case 0x08: dis.Set("ST.Q", "[Ab/Ab+1+r], Da", uiInstruction); break;
                    case 0x06: dis.Set("ST.A", "[Ab/Ab+1+r], Aa", uiInstruction); break;
                    case 0x07: dis.Set("ST.DA", "[Ab/Ab+1+r], [Aa/Aa+1]", uiInstruction); break;
		    
                    case 0x10: dis.Set("ST.B", "[Ab/Ab+1+c], off10, Da", uiInstruction); break;
                    case 0x12: dis.Set("ST.H", "[Ab/Ab+1+c], off10, Da", uiInstruction); break;
                    case 0x14: dis.Set("ST.W", "[Ab/Ab+1+c], off10, Da", uiInstruction); break;
                    case 0x15: dis.Set("ST.D", "[Ab/Ab+1+c], off10), Ea", uiInstruction); break;
                    case 0x18: dis.Set("ST.Q", "[Ab/Ab+1+c], off10, Da", uiInstruction); break;
                    case 0x16: dis.Set("ST.A", "[Ab/Ab+1+c], off10, Aa", uiInstruction); break;
                    case 0x17: dis.Set("ST.DA", "[Ab/Ab+1+c], off10, [Aa/Aa+1]", uiInstruction); break;

                    // The cache operations use low nibbles C, D and E in each block: CACHEA.W,
                    // CACHEA.WI and CACHEA.I. For example, 0x0C, 0x1C and 0x2C are CACHEA.W with
                    // the r, c and i address text.
                    case 0x0C: dis.Set("CACHEA.W", "[Ab/Ab+1+r]", uiInstruction); break;
                    case 0x1C: dis.Set("CACHEA.W", "[Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x0D: dis.Set("CACHEA.WI", "[Ab/Ab+1+r]", uiInstruction); break;
                    case 0x1D: dis.Set("CACHEA.WI", "[Ab/Ab+1+c], off10", uiInstruction); break;
                    case 0x0E: dis.Set("CACHEA.I", "[Ab/Ab+1+r]", uiInstruction); break;
                    case 0x1E: dis.Set("CACHEA.I", "[Ab/Ab+1+c], off10", uiInstruction); break;

                    case 0x2C: dis.Set("CACHEA.W", "[Ab/Ab+1+i]", uiInstruction); break;
                    case 0x2D: dis.Set("CACHEA.WI", "[Ab/Ab+1+i]", uiInstruction); break;
                    case 0x2E: dis.Set("CACHEA.I", "[Ab/Ab+1+i]", uiInstruction); break;
                    case 0x20: dis.Set("ST.B", "[Ab/Ab+1+i], Da", uiInstruction); break;
                    case 0x22: dis.Set("ST.H", "[Ab/Ab+1+i], Da", uiInstruction); break;
                    case 0x24: dis.Set("ST.W", "[Ab/Ab+1+i], Da", uiInstruction); break;
                    case 0x25: dis.Set("ST.D", "[Ab/Ab+1+i], Ea", uiInstruction); break;
                    case 0x26: dis.Set("ST.A", "[Ab/Ab+1+i], Aa", uiInstruction); break;
                    case 0x27: dis.Set("ST.DA", "[Ab/Ab+1+i], [Aa/Aa+1]", uiInstruction); break;
                    case 0x28: dis.Set("ST.Q", "[Ab/Ab+1+i], Da", uiInstruction); break;
                    // Unlike the LD.DD entries under 0x29, these ST.DD entries pass the
                    // instruction word along with their QUAD DATA text.
                    case 0x29: dis.Set("ST.DD", "[Ab/Ab+1+i], QUAD DATA s1/d", uiInstruction); break;
                    case 0x09: dis.Set("ST.DD", "[Ab/Ab+1+r], QUAD DATA s1/d", uiInstruction); break;
                    case 0x19: dis.Set("ST.DD", "[Ab/Ab+1+c], off10, QUAD DATA s1/d", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

		    
                // 0x09 repeats the load set, with the block choosing the base-register text: 0x1x
                // prints [+Ab], 0x0x prints [Ab+] and 0x2x prints [Ab], each followed by off10.
                // Example: selector 0x14 prints LD.W Da, [+Ab], off10, while 0x04 prints LD.W Da,
                // [Ab+], off10.
                case 0x09:
                    b = (byte)BitHelper.GetBits(uiInstruction, 22, 6);
                    switch (b)
                    {
                    case 0x10: dis.Set("LD.B", "Da, [+Ab], off10", uiInstruction); break;
                    case 0x11: dis.Set("LD.BU", "Da, [+Ab], off10", uiInstruction); break;
                    case 0x12: dis.Set("LD.H", "Da, [+Ab], off10", uiInstruction); break;
                    case 0x13: dis.Set("LD.HU", "Da, [+Ab], off10", uiInstruction); break;
                    case 0x14: dis.Set("LD.W", "Da, [+Ab], off10", uiInstruction); break;
                    case 0x15: dis.Set("LD.D", "Ea, [+Ab], off10", uiInstruction); break;
                    case 0x18: dis.Set("LD.Q", "Da, [+Ab], off10", uiInstruction); break;
                    case 0x16: dis.Set("LD.A", "Aa, [+Ab], off10", uiInstruction); break;
                    case 0x17: dis.Set("LD.DA", "[Aa/Aa+1], [+Ab], off10", uiInstruction); break;

                    case 0x00: dis.Set("LD.B", "Da, [Ab+], off10", uiInstruction); break;
                    case 0x01: dis.Set("LD.BU", "Da, [Ab+], off10", uiInstruction); break;
                    case 0x02: dis.Set("LD.H", "Da, [Ab+], off10", uiInstruction); break;
                    case 0x03: dis.Set("LD.HU", "Da, [Ab+], off10", uiInstruction); break;
                    case 0x04: dis.Set("LD.W", "Da, [Ab+], off10", uiInstruction); break;
                    case 0x05: dis.Set("LD.D", "Ea, [Ab+], off10", uiInstruction); break;
                    case 0x08: dis.Set("LD.Q", "Da, [Ab+], off10", uiInstruction); break;
                    case 0x06: dis.Set("LD.A", "Aa, [Ab+], off10", uiInstruction); break;
                    case 0x07: dis.Set("LD.DA", "[Aa/Aa+1], [Ab+], off10", uiInstruction); break;

                    case 0x20: dis.Set("LD.B", "Da, [Ab], off10", uiInstruction); break;
                    case 0x21: dis.Set("LD.BU", "Da, [Ab], off10", uiInstruction); break;
                    case 0x22: dis.Set("LD.H", "Da, [Ab], off10", uiInstruction); break;
                    case 0x23: dis.Set("LD.HU", "Da, [Ab], off10", uiInstruction); break;
                    case 0x24: dis.Set("LD.W", "Da, [Ab], off10", uiInstruction); break;
                    case 0x25: dis.Set("LD.D", "Ea, [Ab], off10", uiInstruction); break;
                    case 0x28: dis.Set("LD.Q", "Da, [Ab], off10", uiInstruction); break;
                    case 0x26: dis.Set("LD.A", "Aa, [Ab], off10", uiInstruction); break;
                    case 0x27: dis.Set("LD.DA", "[Aa/Aa+1], [Ab], off10", uiInstruction); break;

                    // These LD.DD entries pass the instruction word, unlike those under 0x29.
                    // Their pattern still begins with a comma and the QUAD DATA text.
                    case 0x19: dis.Set("LD.DD", ", QUAD DATA s1/d, [+Ab], off10", uiInstruction); break;
                    case 0x9: dis.Set("LD.DD", ", QUAD DATA s1/d, [Ab+], off10", uiInstruction); break;
                    case 0x29: dis.Set("LD.DD", ", QUAD DATA s1/d, [Ab], off10", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // 0x49 puts SWAP.W, LDMST and SWAPMSK in the three addressing blocks at low
                // nibbles 0, 1 and 2. LEA and the four context load/store instructions appear only
                // in the plain [Ab] block, at 0x24-0x28.
                case 0x49:
                    b = (byte)BitHelper.GetBits(uiInstruction, 22, 6);
                    switch (b)
                    {
                    case 0x10: dis.Set("SWAP.W", "Da, [+Ab], off10, ", uiInstruction); break;
                    case 0x00: dis.Set("SWAP.W", "Da, [Ab+], off10, ", uiInstruction); break;
                    case 0x28: dis.Set("LEA", "Aa, [Ab], off10", uiInstruction); break;
                    case 0x20: dis.Set("SWAP.W", "Da, [Ab], off10, ", uiInstruction); break;
                    case 0x24: dis.Set("LDLCX", "[Ab], off10", uiInstruction); break;
                    case 0x26: dis.Set("STLCX", "[Ab], off10", uiInstruction); break;
                    case 0x25: dis.Set("LDUCX", "[Ab], off10", uiInstruction); break;
                    case 0x27: dis.Set("STUCX", "[Ab], off10", uiInstruction); break;
                    case 0x11: dis.Set("LDMST", "[+Ab], off10, Ea", uiInstruction); break;
                    case 0x01: dis.Set("LDMST", "[Ab+], off10, Ea", uiInstruction); break;
                    case 0x21: dis.Set("LDMST", "[Ab], off10, Ea", uiInstruction); break;
                    case 0x22: dis.Set("SWAPMSK", "Ea, [Ab], off10; TOCHECK", uiInstruction); break;
                    case 0x02: dis.Set("SWAPMSK", "Ea, [Ab+], off10; TOCHECK", uiInstruction); break;
                    case 0x12: dis.Set("SWAPMSK", "Ea, [+Ab], off10; TOCHECK", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // 0x89 is the store counterpart of 0x09, with the same block-to-text rule. It adds
                // CACHEA at low nibbles C-E and CACHEI at B and F. Example: 0x2B prints CACHEI.W
                // [Ab], off10.
                case 0x89:
                    b = (byte)BitHelper.GetBits(uiInstruction, 22, 6);
                    switch (b)
                    {
                    case 0x10: dis.Set("ST.B", "[+Ab], off10, Da", uiInstruction); break;
                    case 0x12: dis.Set("ST.H", "[+Ab], off10, Da", uiInstruction); break;
                    case 0x14: dis.Set("ST.W", "[+Ab], off10, Da", uiInstruction); break;
                    case 0x15: dis.Set("ST.D", "[+Ab], off10, Ea", uiInstruction); break;
                    case 0x18: dis.Set("ST.Q", "[+Ab], off10, Da", uiInstruction); break;
                    case 0x16: dis.Set("ST.A", "[+Ab], off10, Aa", uiInstruction); break;
                    case 0x17: dis.Set("ST.DA", "[+Ab], off10, [Aa/Aa+1]", uiInstruction); break;

                    case 0x00: dis.Set("ST.B", "[Ab+], off10, Da", uiInstruction); break;
                    case 0x02: dis.Set("ST.H", "[Ab+], off10, Da", uiInstruction); break;
                    case 0x04: dis.Set("ST.W", "[Ab+], off10, Da", uiInstruction); break;
                    case 0x05: dis.Set("ST.D", "[Ab+], off10, Ea", uiInstruction); break;
                    case 0x08: dis.Set("ST.Q", "[Ab+], off10, Da", uiInstruction); break;
                    case 0x06: dis.Set("ST.A", "[Ab+], off10, Aa", uiInstruction); break;
                    case 0x07: dis.Set("ST.DA", "[Ab+], off10, [Aa/Aa+1]", uiInstruction); break;

                    case 0x20: dis.Set("ST.B", "[Ab], off10, Da", uiInstruction); break;
                    case 0x22: dis.Set("ST.H", "[Ab], off10, Da", uiInstruction); break;
                    case 0x24: dis.Set("ST.W", "[Ab], off10, Da", uiInstruction); break;
                    case 0x25: dis.Set("ST.D", "[Ab], off10, Ea", uiInstruction); break;
                    case 0x28: dis.Set("ST.Q", "[Ab], off10, Da", uiInstruction); break;
                    case 0x26: dis.Set("ST.A", "[Ab], off10, Aa", uiInstruction); break;
                    case 0x27: dis.Set("ST.DA", "[Ab], off10, [Aa/Aa+1]", uiInstruction); break;

                    case 0x1C: dis.Set("CACHEA.W", "[+Ab], off10", uiInstruction); break;
                    case 0x0C: dis.Set("CACHEA.W", "[Ab+], off10", uiInstruction); break;
                    case 0x2C: dis.Set("CACHEA.W", "[Ab], off10", uiInstruction); break;
                    case 0x1D: dis.Set("CACHEA.WI", "[+Ab], off10", uiInstruction); break;
                    case 0x0D: dis.Set("CACHEA.WI", "[Ab+], off10", uiInstruction); break;
                    case 0x2D: dis.Set("CACHEA.WI", "[Ab], off10", uiInstruction); break;
                    case 0x1E: dis.Set("CACHEA.I", "[+Ab], off10", uiInstruction); break;
                    case 0x0E: dis.Set("CACHEA.I", "[Ab+], off10", uiInstruction); break;
                    case 0x2E: dis.Set("CACHEA.I", "[Ab], off10", uiInstruction); break;

                    // ST.DD again takes low nibble 9 in each block, following the same placement
                    // as LD.DD under 0x09.
                    case 0x19: dis.Set("ST.DD", "[+Ab], off10, QUAD DATA s1/d", uiInstruction); break;
                    case 0x9: dis.Set("ST.DD", "[Ab+], off10, QUAD DATA s1/d", uiInstruction); break;
                    case 0x29: dis.Set("ST.DD", "[Ab], off10, QUAD DATA s1/d", uiInstruction); break;

                    case 0x1B: dis.Set("CACHEI.W", "[+Ab], off10", uiInstruction); break;
                    case 0x0B: dis.Set("CACHEI.W", "[Ab+], off10", uiInstruction); break;
                    case 0x2B: dis.Set("CACHEI.W", "[Ab], off10", uiInstruction); break;
                    case 0x1F: dis.Set("CACHEI.WI", "[+Ab], off10", uiInstruction); break;
                    case 0x0F: dis.Set("CACHEI.WI", "[Ab+], off10", uiInstruction); break;
                    case 0x2F: dis.Set("CACHEI.WI", "[Ab], off10", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

		    
                // These single-byte opcodes need no selector. LEA appears in three forms in this
                // file: with off10 under 0x49, with off16 here, and with off18 under 0xC5.
                case 0xD9: dis.Set("LEA", "Aa, [Ab], off16", uiInstruction);
                    break;
                case 0x19: dis.Set("LD.W", "Da, [Ab], off16", uiInstruction);
                    break;
                case 0x99: dis.Set("LD.A", "Aa, [Ab], off16", uiInstruction);
                    break;
                case 0x59: dis.Set("ST.W", "[Ab], off16, Da", uiInstruction);
                    break;
                // The off18 forms print an absolute offset with no base register.
                case 0xC5: dis.Set("LEA", "Aa, off18", uiInstruction);
                    break;

		    
                // The absolute-address load/store opcodes 0x05, 0x85, 0xE5, 0x25, 0xA5 and 0x15
                // read their selector from 2 bits at bit 26. Example: opcode 0x05 with 2 in bits
                // 26-27 prints LD.H Da, off18. All four values are named under 0x05, 0x85, 0xA5
                // and 0x15, but fewer under 0xE5 and 0x25.
                case 0x05:
                    b = (byte)BitHelper.GetBits(uiInstruction, 26, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("LD.B", "Da, off18", uiInstruction); break;
                    case 0x1: dis.Set("LD.BU", "Da, off18", uiInstruction); break;
                    case 0x2: dis.Set("LD.H", "Da, off18", uiInstruction); break;
                    case 0x3: dis.Set("LD.HU", "Da, off18", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                case 0x85:
                    b = (byte)BitHelper.GetBits(uiInstruction, 26, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("LD.W", "Da, off18", uiInstruction); break;
                    case 0x1: dis.Set("LD.D", "Ea, off18", uiInstruction); break;
                    case 0x2: dis.Set("LD.A", "Aa, off18", uiInstruction); break;
                    case 0x3: dis.Set("LD.DA", "[Aa/Aa+1], off18", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // LD.Q (0x45) and ST.Q (0x65) have opcodes of their own with no selector.
                case 0x45: dis.Set("LD.Q", "Da, off18", uiInstruction);
                    break;

                // Under 0xE5 only values 0 and 1 are named; 2 and 3 print Unknown.
                case 0xE5:
                    b = (byte)BitHelper.GetBits(uiInstruction, 26, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("SWAP.W", "Da, off18, ", uiInstruction); break;
                    case 0x1: dis.Set("LDMST", "off18, Ea", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    

                // Under 0x25 only 0 (ST.B) and 2 (ST.H) are named, matching the even slots of the
                // 0x05 loads; 1 and 3 print Unknown.
                case 0x25:
                    b = (byte)BitHelper.GetBits(uiInstruction, 26, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("ST.B", "off18, Da", uiInstruction); break;
                    case 0x2: dis.Set("ST.H", "off18, Da", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                case 0xA5:
                    b = (byte)BitHelper.GetBits(uiInstruction, 26, 2);
                    switch (b)
                    {
                    case 0x0: dis.Set("ST.W", "off18, Da", uiInstruction); break;
                    case 0x1: dis.Set("ST.D", "off18, Ea", uiInstruction); break;
                    case 0x2: dis.Set("ST.A", "off18, Aa", uiInstruction); break;
                    case 0x3: dis.Set("ST.DA", "off18, [Aa/Aa+1]", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                case 0x65: dis.Set("ST.Q", "off18, Da", uiInstruction);
                    break;

		    
                // 0xAD reads 7 bits at bit 21 and names only 0 (BISR) and 4 (SYSCALL), each with
                // an unsigned 9-bit constant.
                case 0xAD:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 7);
                    switch (b)
                    {
                    case 0x0: dis.Set("BISR", "const9u", uiInstruction); break;
                    case 0x4: dis.Set("SYSCALL", "const9u", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // RSTV passes an empty pattern and no word, so only the mnemonic is set.
                case 0x2F:
                    dis.Set("RSTV", "");
                    break;
		    
                // The context save/restore forms use all four selector values. Stores are at 0 and
                // 1 and loads at 2 and 3; the lower-context forms are at even values and the
                // upper-context forms at odd values.
                case 0x15:
                    b = (byte)BitHelper.GetBits(uiInstruction, 26, 2);
                    switch (b)
                    {
                    case 0x2: dis.Set("LDLCX", "off18", uiInstruction); break;
                    case 0x0: dis.Set("STLCX", "off18", uiInstruction); break;
                    case 0x3: dis.Set("LDUCX", "off18", uiInstruction); break;
                    case 0x1: dis.Set("STUCX", "off18", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // MFCR lists its destination Dc first. MTCR lists the 16-bit constant first and
                // the source Da last.
                case 0x4D: dis.Set("MFCR", "Dc, const16", uiInstruction); //Table 13-62 MFCR - Move from Core Function Register
                    break;
                case 0xCD: dis.Set("MTCR", "const16, Da", uiInstruction); //MTCR – Move to Core Function Register
                    break;

                // ST.T prints an absolute offset followed by a bit position and a bit value, with
                // no selector.
                case 0xD5: dis.Set("ST.T", "off18, bpos3, bit", uiInstruction);
                    break;
		    
#endregion
		    
#region mul,div,floating
		    
		    
                // Opcode 0x73 is decoded on 12 bits starting at bit 16, held in ui, and each case
                // is compared against the whole field. Example: 0x068 prints MUL.U Ec, Da, Db,
                // 0x06A prints MUL Ec, Da, Db, and 0x00A prints MUL with a single Dc destination.
                // Any other 12-bit value prints Unknown.
                case 0x73:
                    ui = BitHelper.GetBits(uiInstruction, 16, 12);
                    switch (ui)
                    {
                    case 0x00A: dis.Set("MUL", "Dc, Da, Db", uiInstruction); break;
                    case 0x068: dis.Set("MUL.U", "Ec, Da, Db", uiInstruction); break;
                    case 0x06A: dis.Set("MUL", "Ec, Da, Db", uiInstruction); break;
                    case 0x088: dis.Set("MULS.U", "Dc, Da, Db", uiInstruction); break;
                    case 0x08A: dis.Set("MULS", "Dc, Da, Db", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // The constant multiplies under 0x53 use selector values 1-5 from 7 bits at bit
                // 21. The unsigned entries print const9u and the signed ones const9.
                case 0x53:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 7);
                    switch (b)
                    {
                    case 0x01: dis.Set("MUL", "Dc,  Da, const9", uiInstruction); break;
                    case 0x02: dis.Set("MUL.U", "Ec, Da, const9u", uiInstruction); break;
                    case 0x03: dis.Set("MUL", "Ec, Da, const9", uiInstruction); break;
                    case 0x04: dis.Set("MULS.U", "Dc, Da, const9u", uiInstruction); break;
                    case 0x05: dis.Set("MULS", "Dc,  Da, const9", uiInstruction); break;

                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // 0x03 reads an 8-bit field at bit 16 and uses the same values as the 0x73
                // multiply table (0x0A, 0x68, 0x6A, 0x88, 0x8A). It adds 0xE8 and 0xEA for the
                // saturating forms with Ec, Ed. The labels are written with four hex digits but
                // all fit the byte.
                case 0x03:
                    b = (byte)BitHelper.GetBits(uiInstruction, 16, 8);
                    switch (b)
                    {
                    case 0x000A: dis.Set("MADD", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x0068: dis.Set("MADD.U", "Ec, Ed, Da, Db", uiInstruction); break;
                    case 0x006A: dis.Set("MADD", "Ec, Ed, Da, Db", uiInstruction); break;
                    case 0x0088: dis.Set("MADDS.U", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x008A: dis.Set("MADDS", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x00E8: dis.Set("MADDS.U", "Ec, Ed, Da, Db", uiInstruction); break;
                    case 0x00EA: dis.Set("MADDS", "Ec, Ed, Da, Db", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    

                // 0x13 reads 3 bits at bit 21, so values 1 through 7 are all named and only 0
                // prints Unknown.
                case 0x13:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 3);
                    switch (b)
                    {
                    case 0x01: dis.Set("MADD", "Dc, Dd, Da, const9", uiInstruction); break;
                    case 0x02: dis.Set("MADD.U", "Ec, Ed, Da, const9u", uiInstruction); break;
                    case 0x03: dis.Set("MADD", "Ec, Ed, Da, const9", uiInstruction); break;
                    case 0x04: dis.Set("MADDS.U", "Dc, Dd, Da, const9u", uiInstruction); break;
                    case 0x05: dis.Set("MADDS", "Dc, Dd, Da, const9", uiInstruction); break;
                    case 0x06: dis.Set("MADDS.U", "Ec, Ed, Da, const9u", uiInstruction); break;
                    case 0x07: dis.Set("MADDS", "Ec, Ed, Da, const9", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // 0x23 is the subtract twin of 0x03, with the same 8-bit field and case values and
                // MSUB in place of MADD.
                case 0x23:
                    b = (byte)BitHelper.GetBits(uiInstruction, 16, 8);
                    switch (b)
                    {
                    case 0x000A: dis.Set("MSUB", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x0068: dis.Set("MSUB.U", "Ec, Ed, Da, Db", uiInstruction); break;
                    case 0x006A: dis.Set("MSUB", "Ec, Ed, Da, Db", uiInstruction); break;
                    case 0x0088: dis.Set("MSUBS.U", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x008A: dis.Set("MSUBS", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x00E8: dis.Set("MSUBS.U", "Ec, Ed, Da, Db", uiInstruction); break;
                    case 0x00EA: dis.Set("MSUBS", "Ec, Ed, Da, Db", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // 0x33 mirrors 0x13 for MSUB, with the same 3-bit selector and the same
                // const9/const9u split.
                case 0x33:
                    b = (byte)BitHelper.GetBits(uiInstruction, 21, 3);
                    switch (b)
                    {
                    case 0x01: dis.Set("MSUB", "Dc, Dd, Da, const9", uiInstruction); break;
                    case 0x02: dis.Set("MSUB.U", "Ec, Ed, Da, const9u", uiInstruction); break;
                    case 0x03: dis.Set("MSUB", "Ec, Ed, Da, const9", uiInstruction); break;
                    case 0x04: dis.Set("MSUBS.U", "Dc, Dd, Da, const9u", uiInstruction); break;
                    case 0x05: dis.Set("MSUBS", "Dc, Dd, Da, const9", uiInstruction); break;
                    case 0x06: dis.Set("MSUBS.U", "Ec, Ed, Da, const9u", uiInstruction); break;
                    case 0x07: dis.Set("MSUBS", "Ec, Ed, Da, const9", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // 0x93 reads 10 bits at bit 18 into ui. The U and L suffixes on register names in
                // these patterns show which half of a register is printed as used. Example: 0x06
                // in that field prints MULR.Q Dc, DaU, DbU, n; 0x1B prints MUL.Q with an Ec
                // destination.
                case 0x93:
                    ui = BitHelper.GetBits(uiInstruction, 18, 10);
                    switch (ui)
                    {
                    case 0x00: dis.Set("MUL.Q", "Dc, Da, DbU, n", uiInstruction); break;
                    case 0x01: dis.Set("MUL.Q", "Dc, Da, DbL, n", uiInstruction); break;
                    case 0x02: dis.Set("MUL.Q", "Dc, Da, Db, n", uiInstruction); break;
                    case 0x04: dis.Set("MUL.Q", "Dc, DaU, DbU, n", uiInstruction); break;
                    case 0x05: dis.Set("MUL.Q", "Dc, DaL, DbL, n", uiInstruction); break;
                    case 0x06: dis.Set("MULR.Q", "Dc, DaU, DbU, n", uiInstruction); break;
                    case 0x07: dis.Set("MULR.Q", "Dc, DaL, DbL, n", uiInstruction); break;
                    case 0x18: dis.Set("MUL.Q", "Ec, Da, DbU, n", uiInstruction); break;
                    case 0x19: dis.Set("MUL.Q", "Ec, Da, DbL, n", uiInstruction); break;
                    case 0x1B: dis.Set("MUL.Q", "Ec, Da, Db, n", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // 0x43 reads 6 bits at bit 18. Each MADDS.Q entry sits 0x20 above the MADD.Q entry
                // with the same pattern, for example 0x02 and 0x22 both with Dc, Dd, Da, Db, n.
                // This runs up to the pair 0x1E MADDR.H and 0x3E MADDRS.H.
                case 0x43:
                    b = (byte)BitHelper.GetBits(uiInstruction, 18, 6);
                    switch (b)
                    {
                    case 0x00: dis.Set("MADD.Q", "Dc, Dd, Da, DbU, n", uiInstruction); break;
                    case 0x01: dis.Set("MADD.Q", "Dc, Dd, Da, DbL, n", uiInstruction); break;
                    case 0x02: dis.Set("MADD.Q", "Dc, Dd, Da, Db, n", uiInstruction); break;
                    case 0x04: dis.Set("MADD.Q", "Dc, Dd, DaU, DbU, n", uiInstruction); break;
                    case 0x05: dis.Set("MADD.Q", "Dc, Dd, DaL, DbL, n", uiInstruction); break;
                    case 0x06: dis.Set("MADDR.Q", "Dc, Dd, DaU, DbU, n", uiInstruction); break;
                    case 0x07: dis.Set("MADDR.Q", "Dc, Dd, DaL, DbL, n", uiInstruction); break;
                    case 0x18: dis.Set("MADD.Q", "Ec, Ed, Da, DbU, n", uiInstruction); break;
                    case 0x19: dis.Set("MADD.Q", "Ec, Ed, Da, DbL, n", uiInstruction); break;
                    case 0x1B: dis.Set("MADD.Q", "Ec, Ed, Da, Db, n", uiInstruction); break;
                    case 0x1C: dis.Set("MADD.Q", "Ec, Ed, DaU, DbU, n", uiInstruction); break;
                    case 0x1D: dis.Set("MADD.Q", "Ec, Ed, DaL, DbL, n", uiInstruction); break;
                    case 0x1E: dis.Set("MADDR.H", "Dc, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x20: dis.Set("MADDS.Q", "Dc, Dd, Da, DbU, n", uiInstruction); break;
                    case 0x21: dis.Set("MADDS.Q", "Dc, Dd, Da, DbL, n", uiInstruction); break;
                    case 0x22: dis.Set("MADDS.Q", "Dc, Dd, Da, Db, n", uiInstruction); break;
                    case 0x24: dis.Set("MADDS.Q", "Dc, Dd, DaU, DbU, n", uiInstruction); break;
                    case 0x25: dis.Set("MADDS.Q", "Dc, Dd, DaL, DbL, n", uiInstruction); break;
                    case 0x26: dis.Set("MADDRS.Q", "Dc, Dd, DaU, DbU, n", uiInstruction); break;
                    case 0x27: dis.Set("MADDRS.Q", "Dc, Dd, DaL, DbL, n", uiInstruction); break;
                    case 0x38: dis.Set("MADDS.Q", "Ec, Ed, Da, DbU, n", uiInstruction); break;
                    case 0x39: dis.Set("MADDS.Q", "Ec, Ed, Da, DbL, n", uiInstruction); break;
                    case 0x3B: dis.Set("MADDS.Q", "Ec, Ed, Da, Db, n", uiInstruction); break;
                    case 0x3C: dis.Set("MADDS.Q", "Ec, Ed, DaU, DbU, n", uiInstruction); break;
                    case 0x3D: dis.Set("MADDS.Q", "Ec, Ed, DaL, DbL, n", uiInstruction); break;
                    case 0x3E: dis.Set("MADDRS.H", "Dc, Ed, Da, DbUL, n", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // 0x63 uses the same 6-bit field and value layout as 0x43, with MSUB in place of
                // MADD throughout.
                case 0x63:
                    b = (byte)BitHelper.GetBits(uiInstruction, 18, 6);
                    switch (b)
                    {
                    case 0x00: dis.Set("MSUB.Q", "Dc, Dd, Da, DbU, n", uiInstruction); break;
                    case 0x01: dis.Set("MSUB.Q", "Dc, Dd, Da, DbL, n", uiInstruction); break;
                    case 0x02: dis.Set("MSUB.Q", "Dc, Dd, Da, Db, n", uiInstruction); break;
                    case 0x04: dis.Set("MSUB.Q", "Dc, Dd, DaU, DbU, n", uiInstruction); break;
                    case 0x05: dis.Set("MSUB.Q", "Dc, Dd, DaL, DbL, n", uiInstruction); break;
                    case 0x06: dis.Set("MSUBR.Q", "Dc, Dd, DaU, DbU, n", uiInstruction); break;
                    case 0x07: dis.Set("MSUBR.Q", "Dc, Dd, DaL, DbL, n", uiInstruction); break;
                    case 0x18: dis.Set("MSUB.Q", "Ec, Ed, Da, DbU, n", uiInstruction); break;
                    case 0x19: dis.Set("MSUB.Q", "Ec, Ed, Da, DbL, n", uiInstruction); break;
                    case 0x1B: dis.Set("MSUB.Q", "Ec, Ed, Da, Db, n", uiInstruction); break;
                    case 0x1C: dis.Set("MSUB.Q", "Ec, Ed, DaU, DbU, n", uiInstruction); break;
                    case 0x1D: dis.Set("MSUB.Q", "Ec, Ed, DaL, DbL, n", uiInstruction); break;
                    case 0x1E: dis.Set("MSUBR.H", "Dc, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x20: dis.Set("MSUBS.Q", "Dc, Dd, Da, DbU, n", uiInstruction); break;
                    case 0x21: dis.Set("MSUBS.Q", "Dc, Dd, Da, DbL, n", uiInstruction); break;
                    case 0x22: dis.Set("MSUBS.Q", "Dc, Dd, Da, Db, n", uiInstruction); break;
                    case 0x24: dis.Set("MSUBS.Q", "Dc, Dd, DaU, DbU, n", uiInstruction); break;
                    case 0x25: dis.Set("MSUBS.Q", "Dc, Dd, DaL, DbL, n", uiInstruction); break;
                    case 0x26: dis.Set("MSUBRS.Q", "Dc, Dd, DaU, DbU, n", uiInstruction); break;
                    case 0x27: dis.Set("MSUBRS.Q", "Dc, Dd, DaL, DbL, n", uiInstruction); break;
                    case 0x38: dis.Set("MSUBS.Q", "Ec, Ed, Da, DbU, n", uiInstruction); break;
                    case 0x39: dis.Set("MSUBS.Q", "Ec, Ed, Da, DbL, n", uiInstruction); break;
                    case 0x3B: dis.Set("MSUBS.Q", "Ec, Ed, Da, Db, n", uiInstruction); break;
                    case 0x3C: dis.Set("MSUBS.Q", "Ec, Ed, DaU, DbU, n", uiInstruction); break;
                    case 0x3D: dis.Set("MSUBS.Q", "Ec, Ed, DaL, DbL, n", uiInstruction); break;
                    case 0x3E: dis.Set("MSUBRS.H", "Dc, Ed, Da, DbUL, n", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // In 0xB3 each run of four values cycles through DbUL, DbLU, DbLL and DbUU. The
                // runs are 0x0C-0x0F MULR.H, 0x18-0x1B MUL.H, 0x1C-0x1F MULM.H and 0x3C-0x3F
                // MULMS.H. The labels are read from a 10-bit field, but all of them are below
                // 0x40.
                case 0xB3:
                    ui = BitHelper.GetBits(uiInstruction, 18, 10);
                    switch (ui)
                    {
                    case 0x00C: dis.Set("MULR.H", "Dc, Da, DbUL, n", uiInstruction); break;
                    case 0x00D: dis.Set("MULR.H", "Dc, Da, DbLU, n", uiInstruction); break;
                    case 0x00E: dis.Set("MULR.H", "Dc, Da, DbLL, n", uiInstruction); break;
                    case 0x00F: dis.Set("MULR.H", "Dc, Da, DbUU, n", uiInstruction); break;
                    case 0x018: dis.Set("MUL.H", "Ec, Da, DbUL, n", uiInstruction); break;
                    case 0x019: dis.Set("MUL.H", "Ec, Da, DbLU, n", uiInstruction); break;
                    case 0x01A: dis.Set("MUL.H", "Ec, Da, DbLL, n", uiInstruction); break;
                    case 0x01B: dis.Set("MUL.H", "Ec, Da, DbUU, n", uiInstruction); break;
                    case 0x01C: dis.Set("MULM.H", "Ec, Da, DbUL, n", uiInstruction); break;
                    case 0x01D: dis.Set("MULM.H", "Ec, Da, DbLU, n", uiInstruction); break;
                    case 0x01E: dis.Set("MULM.H", "Ec, Da, DbLL, n", uiInstruction); break;
                    case 0x01F: dis.Set("MULM.H", "Ec, Da, DbUU, n", uiInstruction); break;
                    case 0x03C: dis.Set("MULMS.H", "Ec, Da, DbUL, n", uiInstruction); break;
                    case 0x03D: dis.Set("MULMS.H", "Ec, Da, DbLU, n", uiInstruction); break;
                    case 0x03E: dis.Set("MULMS.H", "Ec, Da, DbLL, n", uiInstruction); break;
                    case 0x03F: dis.Set("MULMS.H", "Ec, Da, DbUU, n", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // The packed multiply-accumulate tables under 0x83, 0xA3, 0xC3 and 0xE3 share six
                // runs of four values starting at 0x0C, 0x18, 0x1C, 0x2C, 0x38 and 0x3C. Each run
                // cycles UL, LU, LL and UU, and only the mnemonic stem changes between the tables.
                // The three-digit labels all fit the 6-bit field.
                case 0x83:
                    b = (byte)BitHelper.GetBits(uiInstruction, 18, 6);
                    switch (b)
                    {
                    case 0x00C: dis.Set("MADDR.H", "Dc, Dd, Da, DbUL, n", uiInstruction); break;
                    case 0x00D: dis.Set("MADDR.H", "Dc, Dd, Da, DbLU, n", uiInstruction); break;
                    case 0x00E: dis.Set("MADDR.H", "Dc, Dd, Da, DbLL, n", uiInstruction); break;
                    case 0x00F: dis.Set("MADDR.H", "Dc, Dd, Da, DbUU, n", uiInstruction); break;
                    case 0x018: dis.Set("MADD.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x019: dis.Set("MADD.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x01A: dis.Set("MADD.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x01B: dis.Set("MADD.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x01C: dis.Set("MADDM.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x01D: dis.Set("MADDM.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x01E: dis.Set("MADDM.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x01F: dis.Set("MADDM.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x02C: dis.Set("MADDRS.H", "Dc, Dd, Da, DbUL, n", uiInstruction); break;
                    case 0x02D: dis.Set("MADDRS.H", "Dc, Dd, Da, DbLU, n", uiInstruction); break;
                    case 0x02E: dis.Set("MADDRS.H", "Dc, Dd, Da, DbLL, n", uiInstruction); break;
                    case 0x02F: dis.Set("MADDRS.H", "Dc, Dd, Da, DbUU, n", uiInstruction); break;
                    case 0x038: dis.Set("MADDS.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x039: dis.Set("MADDS.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x03A: dis.Set("MADDS.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x03B: dis.Set("MADDS.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x03C: dis.Set("MADDMS.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x03D: dis.Set("MADDMS.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x03E: dis.Set("MADDMS.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x03F: dis.Set("MADDMS.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // 0xA3 uses the 0x83 layout with MSUB in place of MADD. Example: 0x1A prints
                // MSUB.H Ec, Ed, Da, DbLL, n.
                case 0xA3:
                    b = (byte)BitHelper.GetBits(uiInstruction, 18, 6);
                    switch (b)
                    {
                    case 0x00C: dis.Set("MSUBR.H", "Dc, Dd, Da, DbUL, n", uiInstruction); break;
                    case 0x00D: dis.Set("MSUBR.H", "Dc, Dd, Da, DbLU, n", uiInstruction); break;
                    case 0x00E: dis.Set("MSUBR.H", "Dc, Dd, Da, DbLL, n", uiInstruction); break;
                    case 0x00F: dis.Set("MSUBR.H", "Dc, Dd, Da, DbUU, n", uiInstruction); break;
                    case 0x018: dis.Set("MSUB.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x019: dis.Set("MSUB.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x01A: dis.Set("MSUB.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x01B: dis.Set("MSUB.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x01C: dis.Set("MSUBM.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x01D: dis.Set("MSUBM.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x01E: dis.Set("MSUBM.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x01F: dis.Set("MSUBM.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x02C: dis.Set("MSUBRS.H", "Dc, Dd, Da, DbUL, n", uiInstruction); break;
                    case 0x02D: dis.Set("MSUBRS.H", "Dc, Dd, Da, DbLU, n", uiInstruction); break;
                    case 0x02E: dis.Set("MSUBRS.H", "Dc, Dd, Da, DbLL, n", uiInstruction); break;
                    case 0x02F: dis.Set("MSUBRS.H", "Dc, Dd, Da, DbUU, n", uiInstruction); break;
                    case 0x038: dis.Set("MSUBS.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x039: dis.Set("MSUBS.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x03A: dis.Set("MSUBS.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x03B: dis.Set("MSUBS.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x03C: dis.Set("MSUBMS.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x03D: dis.Set("MSUBMS.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x03E: dis.Set("MSUBMS.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x03F: dis.Set("MSUBMS.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // 0xC3 uses the same layout with the MADDSU stem.
                case 0xC3:
                    b = (byte)BitHelper.GetBits(uiInstruction, 18, 6);
                    switch (b)
                    {
                    case 0x00C: dis.Set("MADDSUR.H", "Dc, Dd, Da, DbUL, n", uiInstruction); break;
                    case 0x00D: dis.Set("MADDSUR.H", "Dc, Dd, Da, DbLU, n", uiInstruction); break;
                    case 0x00E: dis.Set("MADDSUR.H", "Dc, Dd, Da, DbLL, n", uiInstruction); break;
                    case 0x00F: dis.Set("MADDSUR.H", "Dc, Dd, Da, DbUU, n", uiInstruction); break;
                    case 0x018: dis.Set("MADDSU.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x019: dis.Set("MADDSU.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x01A: dis.Set("MADDSU.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x01B: dis.Set("MADDSU.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x01C: dis.Set("MADDSUM.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x01D: dis.Set("MADDSUM.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x01E: dis.Set("MADDSUM.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x01F: dis.Set("MADDSUM.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x02C: dis.Set("MADDSURS.H", "Dc, Dd, Da, DbUL, n", uiInstruction); break;
                    case 0x02D: dis.Set("MADDSURS.H", "Dc, Dd, Da, DbLU, n", uiInstruction); break;
                    case 0x02E: dis.Set("MADDSURS.H", "Dc, Dd, Da, DbLL, n", uiInstruction); break;
                    case 0x02F: dis.Set("MADDSURS.H", "Dc, Dd, Da, DbUU, n", uiInstruction); break;
                    case 0x038: dis.Set("MADDSUS.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x039: dis.Set("MADDSUS.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x03A: dis.Set("MADDSUS.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x03B: dis.Set("MADDSUS.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x03C: dis.Set("MADDSUMS.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x03D: dis.Set("MADDSUMS.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x03E: dis.Set("MADDSUMS.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x03F: dis.Set("MADDSUMS.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
                // 0xE3 uses the same layout with the MSUBAD stem.
                case 0xE3:
                    b = (byte)BitHelper.GetBits(uiInstruction, 18, 6);
                    switch (b)
                    {
                    case 0x00C: dis.Set("MSUBADR.H", "Dc, Dd, Da, DbUL, n", uiInstruction); break;
                    case 0x00D: dis.Set("MSUBADR.H", "Dc, Dd, Da, DbLU, n", uiInstruction); break;
                    case 0x00E: dis.Set("MSUBADR.H", "Dc, Dd, Da, DbLL, n", uiInstruction); break;
                    case 0x00F: dis.Set("MSUBADR.H", "Dc, Dd, Da, DbUU, n", uiInstruction); break;
                    case 0x018: dis.Set("MSUBAD.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x019: dis.Set("MSUBAD.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x01A: dis.Set("MSUBAD.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x01B: dis.Set("MSUBAD.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x01C: dis.Set("MSUBADM.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x01D: dis.Set("MSUBADM.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x01E: dis.Set("MSUBADM.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x01F: dis.Set("MSUBADM.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x02C: dis.Set("MSUBADRS.H", "Dc, Dd, Da, DbUL, n", uiInstruction); break;
                    case 0x02D: dis.Set("MSUBADRS.H", "Dc, Dd, Da, DbLU, n", uiInstruction); break;
                    case 0x02E: dis.Set("MSUBADRS.H", "Dc, Dd, Da, DbLL, n", uiInstruction); break;
                    case 0x02F: dis.Set("MSUBADRS.H", "Dc, Dd, Da, DbUU, n", uiInstruction); break;
                    case 0x038: dis.Set("MSUBADS.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x039: dis.Set("MSUBADS.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x03A: dis.Set("MSUBADS.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x03B: dis.Set("MSUBADS.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    case 0x03C: dis.Set("MSUBADMS.H", "Ec, Ed, Da, DbUL, n", uiInstruction); break;
                    case 0x03D: dis.Set("MSUBADMS.H", "Ec, Ed, Da, DbLU, n", uiInstruction); break;
                    case 0x03E: dis.Set("MSUBADMS.H", "Ec, Ed, Da, DbLL, n", uiInstruction); break;
                    case 0x03F: dis.Set("MSUBADMS.H", "Ec, Ed, Da, DbUU, n", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;
		    
		    
                // FCALL passes uiStartAddress for its relative displacement. FCALLA below prints
                // disp24abs and passes only the word.
                case 0x61: dis.Set("FCALL", "disp24", uiInstruction, uiStartAddress);
                    break;
		    
		    
                case 0xE1: dis.Set("FCALLA", "disp24abs", uiInstruction);
                    break;
		    
                // 0x75 reads 8 bits at bit 20. TLBDEMAP and the TLBPROBE forms print Da, while the
                // TLBFLUSH forms pass no word.
                case 0x75:
                    b = (byte)BitHelper.GetBits(uiInstruction, 20, 8);
                    switch (b)
                    {
                    case 0x00: dis.Set("TLBDEMAP", "Da", uiInstruction); break;
                    case 0x08: dis.Set("TLBPROBE.A", "Da", uiInstruction); break;
                    case 0x09: dis.Set("TLBPROBE.I", "Da", uiInstruction); break;
                    case 0x04: dis.Set("TLBFLUSH.A", ""); break;
                    case 0x05: dis.Set("TLBFLUSH.B", ""); break;
                    // Values 0x06 and 0x07 have labels but fall through into default. That body
                    // prints TLBMAP only when the field is 0x40, so for 6 and 7 the test fails and
                    // Unknown is printed, as for any other unlisted value.
                    case 0x06:
                    case 0x07:
                    default: if (b == 0x40) { dis.Set("TLBMAP", "Ea", uiInstruction); break; }
                        else dis.Set("Unknown", "maybe_STRING_data"); break;

                    }
                    break;
		    

                // 0x4B collects data packing, divide setup and single-precision float entries
                // under the 8-bit field at bit 20. The DVINIT variants step by 0x10: 0x0A .U, 0x1A
                // signed, 0x2A .HU, 0x3A .H, 0x4A .BU, 0x5A .B. CMP.F is at 0, so a zero field
                // here prints a mnemonic rather than Unknown.
                case 0x4B:
                    b = (byte)BitHelper.GetBits(uiInstruction, 20, 8);
                    switch (b)
                    {
                    case 0x08: dis.Set("UNPACK", "Ec, Da", uiInstruction); break;
                    case 0x1A: dis.Set("DVINIT", "Ec, Da, Db", uiInstruction); break;
                    case 0x0A: dis.Set("DVINIT.U", "Ec, Da, Db", uiInstruction); break;
                    case 0x3A: dis.Set("DVINIT.H", "Ec, Da, Db", uiInstruction); break;
                    case 0x2A: dis.Set("DVINIT.HU", "Ec, Da, Db", uiInstruction); break;
                    case 0x5A: dis.Set("DVINIT.B", "Ec, Da, Db", uiInstruction); break;
                    case 0x4A: dis.Set("DVINIT.BU", "Ec, Da, Db", uiInstruction); break;
                    case 0x01: dis.Set("BMERGE", "Dc, Da, Db", uiInstruction); break;
                    case 0x09: dis.Set("BSPLIT", "Ec, Da", uiInstruction); break;
                    case 0x02: dis.Set("PARITY", "Dc, Da", uiInstruction); break;
                    // The float entries occupy the low part of the field: CMP.F at 0, MUL.F at 4
                    // and DIV.F at 5, with the conversions and QSEED.F at 0x10-0x19. UPDFL at 0x0C
                    // prints only Da.
                    case 0x04: dis.Set("MUL.F", "Dc, Da, Db", uiInstruction); break;
                    case 0x00: dis.Set("CMP.F", "Dc, Da, Db", uiInstruction); break;
                    case 0x05: dis.Set("DIV.F", "Dc, Da, Db", uiInstruction); break;
                    case 0x11: dis.Set("FTOQ31", "Dc, Da, Db", uiInstruction); break;
                    case 0x15: dis.Set("Q31TOF", "Dc, Da, Db", uiInstruction); break;
                    case 0x10: dis.Set("FTOI", "Dc, Da", uiInstruction); break;
                    case 0x12: dis.Set("FTOU", "Dc, Da", uiInstruction); break;
                    case 0x14: dis.Set("ITOF", "Dc, Da", uiInstruction); break;
                    case 0x16: dis.Set("UTOF", "Dc, Da", uiInstruction); break;
                    case 0x19: dis.Set("QSEED.F", "Dc, Da", uiInstruction); break;
                    case 0x0C: dis.Set("UPDFL", "Da", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
                    }
                    break;

                // 0x6B reads only 4 bits at bit 20, and values 1, 4 and 5 print Unknown. The
                // divide-step and index min/max entries print Ec, Ed register pairs, while the
                // float add, subtract and multiply-accumulate entries print Dc and Dd.
                case 0x6B:
                    b = (byte)BitHelper.GetBits(uiInstruction, 20, 4);
                    switch (b)
                    {
                    case 0x00: dis.Set("PACK", "Dc, Ed, Da", uiInstruction); break;
                    case 0x0F: dis.Set("DVSTEP", "Ec, Ed, Db", uiInstruction); break;
                    case 0x0E: dis.Set("DVSTEP.U", "Ec, Ed, Db", uiInstruction); break;
                    case 0x0D: dis.Set("DVADJ", "Ec, Ed, Db", uiInstruction); break;
                    case 0x08: dis.Set("IXMIN", "Ec, Ed, Db", uiInstruction); break;
                    case 0x09: dis.Set("IXMIN.U", "Ec, Ed, Db", uiInstruction); break;
                    case 0x0A: dis.Set("IXMAX", "Ec, Ed, Db", uiInstruction); break;
                    case 0x0B: dis.Set("IXMAX.U", "Ec, Ed, Db", uiInstruction); break;
                    case 0x02: dis.Set("ADD.F", "Dc, Dd, Da", uiInstruction); break;
                    case 0x03: dis.Set("SUB.F", "Dc, Dd, Da", uiInstruction); break;
                    case 0x06: dis.Set("MADD.F", "Dc, Dd, Da, Db", uiInstruction); break;
                    case 0x07: dis.Set("MSUB.F", "Dc, Dd, Da, Db", uiInstruction); break;
                    default: dis.Set("Unknown", "maybe_STRING_data"); break;
#endregion mul,div,floating
                    }
                    break;

                // An odd opcode byte with no case here prints Unknown but still returns 4 below.
                default:
                    dis.Set("Unknown", "maybe_STRING_data"); break;
                }//switch(ins)
                // PrintOut is called once, after the whole switch. Each case only records text
                // with Set, so this one call produces all the output of the 32-bit path. It runs
                // before the return, so sb already holds the text when the caller sees the size.
                dis.PrintOut(sb);
	  
                // The size is 4 even for Unknown, because it depends only on bit 0 of the low
                // byte. A caller walking through memory therefore advances by four bytes past any
                // odd opcode.
                return 4;    //4byteInstruction
            }

            //16bit-instructions
#region Instruction 16bit

            switch (ins)
            {
            // This switch is reached only when bit 0 of the opcode byte is clear, and every label
            // in it is even. Each mnemonic begins with "16_", so output shows the short form apart
            // from the 32-bit instruction of the same name.
            case 0x22: dis.Set("16_ADDS", "Da, Db", uiInstruction); break;
            case 0x62: dis.Set("16_SUBS", "Da, Db", uiInstruction); break;
            case 0x42: dis.Set("16_ADD", "Da, Db", uiInstruction); break;
            case 0xC2: dis.Set("16_ADD", "Da, const4", uiInstruction); break;
            // Many short forms name D15 as a fixed operand. For 0x1A, D15 is the destination; for
            // 0x12, D15 is the first source and Da the destination. D15 appears literally in the
            // pattern, so no field supplies it.
            case 0x1A: dis.Set("16_ADD", "D15, Da, Db", uiInstruction); break;
            case 0x9A: dis.Set("16_ADD", "D15, Da, const4", uiInstruction); break;
            case  0x12: dis.Set("16_ADD", "Da, D15, Db", uiInstruction); break;
            case 0x92: dis.Set("16_ADD", "Da, D15, const4", uiInstruction); break;
            // 0x32 reads 4 bits at bit 12. Values 0-3 are the SAT forms and 5 is RSUB; the rest
            // print Unknown. Example: a halfword of 0x5032 has low byte 0x32 and 5 in bits 12-15,
            // so it prints 16_RSUB Da.
            case 0x32:     // sub subCLassq
                b = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
                switch (b)
                {
                case 0x5: dis.Set("16_RSUB", "Da", uiInstruction); break;
                case 0x0: dis.Set("16_SAT.B", "Da", uiInstruction); break;
                case 0x1: dis.Set("16_SAT.BU", "Da", uiInstruction); break;
                case 0x2: dis.Set("16_SAT.H", "Da", uiInstruction); break;
                case 0x3: dis.Set("16_SAT.HU", "Da", uiInstruction); break;
                default:
                    dis.Set("Unknown", "maybe_STRING_data"); break;
    	    
                }
                break;
            // 16_NOR prints a single register, which serves as both source and destination in its
            // pattern.
            case 0x46: dis.Set("16_NOR", "Da", uiInstruction); break;
            case 0xC6: dis.Set("16_XOR", "Da, Db", uiInstruction); break;
            case 0xA2: dis.Set("16_SUB", "Da, Db", uiInstruction); break;
            case 0x52: dis.Set("16_SUB", "Da, D15, Db", uiInstruction); break;
            case 0x5A: dis.Set("16_SUB", "D15, Da, Db", uiInstruction); break;
            case 0x02: dis.Set("16_MOV", "Da, Db", uiInstruction); break;
            case 0x82: dis.Set("16_MOV", "Da, const4", uiInstruction); break;
            // The D15-destination forms 0xDA, 0x16 and 0x96 print an unsigned 8-bit constant,
            // while the Da forms take a 4-bit constant.
            case 0xDA: dis.Set("16_MOV", "D15, const8u", uiInstruction); break;
            case 0x8A: dis.Set("16_CADD", "Da, D15, const4", uiInstruction); break;
            case 0xCA: dis.Set("16_CADDN", "Da, D15, const4", uiInstruction); break;
            // The conditional moves 0x2A, 0x6A, 0xAA and 0xEA all name D15 as the condition
            // operand in the middle slot. Bit 7 of the opcode picks register or const4, and bit 6
            // picks CMOV or CMOVN.
            case 0x2A: dis.Set("16_CMOV", "Da, D15, Db", uiInstruction); break;
            case 0x6A: dis.Set("16_CMOVN", "Da, D15, Db", uiInstruction); break;
            case 0xAA: dis.Set("16_CMOV", "Da, D15, const4", uiInstruction); break;
            case 0xEA: dis.Set("16_CMOVN", "Da, D15, const4", uiInstruction); break;
            case 0x26: dis.Set("16_AND", "Da, Db", uiInstruction); break;
            case 0x16: dis.Set("16_AND", "D15, const8u", uiInstruction); break;
            case 0xA6: dis.Set("16_OR", "Da, Db", uiInstruction); break;
            case 0x96: dis.Set("16_OR", "D15, const8u", uiInstruction); break;
            case 0x3A: dis.Set("16_EQ", "D15, Da, Db", uiInstruction); break;
            case 0xBA: dis.Set("16_EQ", "D15, Da, const4", uiInstruction); break;
            case 0x7A: dis.Set("16_LT", "D15, Da, Db", uiInstruction); break;
            case 0xFA: dis.Set("16_LT", "D15, Da, const4", uiInstruction); break;
            // The short address-register group: ADD.A at 0x30/0xB0, SUB.A with a fixed A10 and
            // const8u at 0x20, and moves between files at 0x40, 0x60, 0x80 and 0xA0.
            case 0x30: dis.Set("16_ADD.A", "Aa, Ab", uiInstruction); break;
            case 0xB0: dis.Set("16_ADD.A", "Aa, const4", uiInstruction); break;
            case 0x20: dis.Set("16_SUB.A", "A10, const8u", uiInstruction); break;
            // The four opcode bytes 0x10, 0x50, 0x90 and 0xD0 differ only in bits 6 and 7, and all
            // print 16_ADDSC.A with addsc_n. Those two bits do not pick a mnemonic here.
            case 0x10:
            case 0x50:
            case 0x90:
            case 0xD0: dis.Set("16_ADDSC.A", "Aa, Ab, D15, addsc_n", uiInstruction); break;
            case 0x60: dis.Set("16_MOV.A", "Aa, Db", uiInstruction); break;
            case 0xA0: dis.Set("16_MOV.A", "Aa, const4", uiInstruction); break;
            case 0x80: dis.Set("16_MOV.D", "Da, Ab", uiInstruction); break;
            case 0x40: dis.Set("16_MOV.AA", "Aa, Ab", uiInstruction); break;
	    
            // Short branches pass uiStartAddress like the 32-bit ones. The D15 zero tests, 16_J
            // and 16_CALL use disp8, and the rest use disp4.
            case 0x6E: dis.Set("16_JZ", "D15, disp8", uiInstruction, uiStartAddress); break;
            case 0xEE: dis.Set("16_JNZ", "D15, disp8", uiInstruction, uiStartAddress); break;
            // 0x3E and 0xBE print identical text, so the output does not show which byte was read.
            // 0x9E and 0xDE instead add their opcode in parentheses, which tells them apart from
            // 0x1E and 0x5E.
            case 0x3E: dis.Set("16_JEQ", "D15, Db, disp4", uiInstruction, uiStartAddress); break;
            case 0xBE: dis.Set("16_JEQ", "D15, Db, disp4", uiInstruction, uiStartAddress); break;
            case 0x1E: dis.Set("16_JEQ", "D15, const4, disp4", uiInstruction, uiStartAddress); break;
            case 0x9E: dis.Set("16_JEQ (0x9e)", "D15, const4, disp4", uiInstruction, uiStartAddress); break;
            case 0x7E: dis.Set("16_JNE", "D15, Db, disp4", uiInstruction, uiStartAddress); break;
            case 0x5E: dis.Set("16_JNE", "D15, const4, disp4", uiInstruction, uiStartAddress); break;
            case 0xDE: dis.Set("16_JNE (0xde)", "D15, const4, disp4", uiInstruction, uiStartAddress); break;
            // The single-register tests on Db use bytes ending in 6 or E with disp4. The
            // JZ.A/JNZ.A/LOOP forms on Ab use bytes ending in C.
            case 0x76: dis.Set("16_JZ", "Db, disp4", uiInstruction, uiStartAddress); break;
            case 0xF6: dis.Set("16_JNZ", "Db, disp4", uiInstruction, uiStartAddress); break;
            case 0x0E: dis.Set("16_JLTZ", "Db, disp4", uiInstruction, uiStartAddress); break;
            case 0x8E: dis.Set("16_JLEZ", "Db, disp4", uiInstruction, uiStartAddress); break;
            case 0x4E: dis.Set("16_JGTZ", "Db, disp4", uiInstruction, uiStartAddress); break;
            case 0xCE: dis.Set("16_JGEZ", "Db, disp4", uiInstruction, uiStartAddress); break;
            case 0xBC: dis.Set("16_JZ.A", "Ab, disp4", uiInstruction, uiStartAddress); break;
            case 0x7C: dis.Set("16_JNZ.A", "Ab, disp4", uiInstruction, uiStartAddress); break;
            case 0xFC: dis.Set("16_LOOP", "Ab, disp4", uiInstruction, uiStartAddress); break;
            case 0x2E: dis.Set("16_JZ.T", "D15, s, disp4", uiInstruction, uiStartAddress); break;
            case 0xAE: dis.Set("16_JNZ.T", "D15, s, disp4", uiInstruction, uiStartAddress); break;
            case 0x3C: dis.Set("16_J", "disp8", uiInstruction, uiStartAddress); break; 
            // 16_JI takes its target from Aa, so no start address is passed.
            case 0xDC: dis.Set("16_JI", "Aa", uiInstruction); break;          //diff to Instr.manual
            case 0x5C: dis.Set("16_CALL", "disp8", uiInstruction, uiStartAddress); break;
            // 0x00 selects on the 4 bits at bit 12: 0 NOP, 8 RFE, 9 RET and 0xA DEBUG. A zero word
            // takes this path: bit 0 is clear, the opcode byte is 0x00 and the field is 0. It
            // prints 16_NOP and returns 2.
            case 0x00:
                b = (byte)BitHelper.GetBits(uiInstruction, 12, 4);
                switch (b)
                {
                case 0x9: dis.Set("16_RET", ""); break;
                case 0x8: dis.Set("16_RFE", ""); break;    
                case 0x0: dis.Set("16_NOP", ""); break;
                case 0xA: dis.Set("16_DEBUG", ""); break;    
                default: dis.Set("Unknown", "maybe_STRING_data"); break;
                }
                break;
           
            // In the short loads, the top two bits of the opcode byte pick the size: 00 BU, 10 H,
            // 01 W, 11 A. Example: 0x54 is 0101 0100, top bits 01, so it prints 16_LD.W Da, [Ab];
            // 0xD4 has top bits 11 and prints 16_LD.A. The low bits pick the address text.
            case 0x14: dis.Set("16_LD.BU", "Da, [Ab]", uiInstruction); break;
            case 0x94: dis.Set("16_LD.H", "Da, [Ab]", uiInstruction); break;
            case 0x54: dis.Set("16_LD.W", "Da, [Ab]", uiInstruction); break;
            case 0xD4: dis.Set("16_LD.A", "Aa, [Ab]", uiInstruction); break;
            case 0x08: dis.Set("16_LD.BU", "Da, [A15] off4", uiInstruction); break;
            case 0x88: dis.Set("16_LD.H", "Da, [A15] off4", uiInstruction); break;
            case 0x48: dis.Set("16_LD.W", "Da, [A15] off4", uiInstruction); break;
            case 0xC8: dis.Set("16_LD.A", "Aa, [A15] off4", uiInstruction); break;
            case 0x0C: dis.Set("16_LD.BU", "D15, [Ab], off4", uiInstruction); break;
            case 0x8C: dis.Set("16_LD.H", "D15, [Ab], off4", uiInstruction); break;
            case 0x4C: dis.Set("16_LD.W", "D15, [Ab], off4", uiInstruction); break;
            case 0xCC: dis.Set("16_LD.A", "A15, [Ab], off4", uiInstruction); break;
            case 0x04: dis.Set("16_LD.BU", "Da, [Ab+]", uiInstruction); break;
            case 0x84: dis.Set("16_LD.H", "Da, [Ab+]", uiInstruction); break;
            case 0x44: dis.Set("16_LD.W", "Da, [Ab+]", uiInstruction); break;
            case 0xC4: dis.Set("16_LD.A", "Aa, [Ab+]", uiInstruction); break;
            // Each short store byte is its load counterpart with bit 5 set, and size code 00
            // becomes B instead of BU. Example: 0x54 prints 16_LD.W Da, [Ab] and 0x74 prints
            // 16_ST.W [Ab], Da. The same holds for 0x08/0x28, 0x0C/0x2C and 0x04/0x24.
            case 0x34: dis.Set("16_ST.B", "[Ab], Da", uiInstruction); break;
            case 0xB4: dis.Set("16_ST.H", "[Ab], Da", uiInstruction); break;
            case 0x74: dis.Set("16_ST.W", "[Ab], Da", uiInstruction); break;
            case 0xF4: dis.Set("16_ST.A", "[Ab], Aa", uiInstruction); break;
            case 0x28: dis.Set("16_ST.B", "[A15] off4, Da", uiInstruction); break;
            case 0xA8: dis.Set("16_ST.H", "[A15] off4, Da", uiInstruction); break;
            case 0x68: dis.Set("16_ST.W", "[A15] off4, Da", uiInstruction); break;
            case 0xE8: dis.Set("16_ST.A", "[A15] off4, Aa", uiInstruction); break;
            case 0x2C: dis.Set("16_ST.B", "[Ab], off4, D15", uiInstruction); break;
            case 0xAC: dis.Set("16_ST.H", "[Ab], off4, D15", uiInstruction); break;
            case 0x6C: dis.Set("16_ST.W", "[Ab], off4, D15", uiInstruction); break;
            case 0xEC: dis.Set("16_ST.A", "[Ab], off4, A15", uiInstruction); break;
            case 0x24: dis.Set("16_ST.B", "[Ab+], Da", uiInstruction); break;
            case 0xA4: dis.Set("16_ST.H", "[Ab+], Da", uiInstruction); break;
            case 0x64: dis.Set("16_ST.W", "[Ab+], Da", uiInstruction); break;
            case 0xE4: dis.Set("16_ST.A", "[Ab+], Aa", uiInstruction); break;
            // The SP-relative forms fix the register to D15 or A15 and print an unsigned 8-bit
            // constant. Store bytes 0x78/0xF8 are again the load bytes 0x58/0xD8 with bit 5 set.
            case 0x58: dis.Set("16_LD.W", "D15, [SP], const8u", uiInstruction); break;
            case 0xD8: dis.Set("16_LD.A", "A15, [SP], const8u", uiInstruction); break;
            case 0x78: dis.Set("16_ST.W", "[SP], const8u, D15", uiInstruction); break;
            case 0xF8: dis.Set("16_ST.A", "[SP], const8u, A15", uiInstruction); break;
           
            // 16_BISR takes an unsigned 8-bit constant. The two shifts print a 4-bit constant, and
            // 16_MUL prints two data registers.
            case 0xE0: dis.Set("16_BISR", "const8u", uiInstruction); break;
            case 0x06: dis.Set("16_SH", "Da, const4", uiInstruction); break;
            case 0x86: dis.Set("16_SHA", "Da, const4", uiInstruction); break;
            case 0xE2: dis.Set("16_MUL", "Da, Db", uiInstruction); break;
	    
            // This is the only 16-bit entry whose pattern names an E register.
            case 0xD2: dis.Set("16_MOV", "Ea, const4; DOUBLE_DATA?", uiInstruction); break;



            // An even opcode byte with no case prints Unknown, and the method still returns 2.
            default: dis.Set("Unknown", "maybe_STRING_data");
                break;
#endregion Instruction 16bit
            }//switch

            // As in the 32-bit path, PrintOut writes once after the switch. The 2 returned depends
            // only on bit 0 of the low byte, so any even opcode, known or not, advances the caller
            // by two bytes.
            dis.PrintOut(sb);  
            return 2;//2byteInstruction

        }//DisassembleInstruction

    }//class

}
