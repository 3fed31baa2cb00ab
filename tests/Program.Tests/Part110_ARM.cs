using System.Text;
using PELTELOR.ElreVia.CodeARM;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 110, the pieces of the ARM back end: its disassembler lists A32 words for the code
    /// listing. The words are encoded by hand from the A32 instruction set.
    /// </summary>
    public class Part110_ARM
    {
        private static string List(uint uiWord, uint uiAddress, out bool bDecoded)
        {
            StringBuilder sb = new StringBuilder();
            bDecoded = ARMDisassembler.DisassembleInstruction(uiWord, uiAddress, sb);
            return sb.ToString();
        }

        [Theory]
        // ADD R0, R1, #1: cond 1110, 001, opcode 0100, S 0, Rn 1, Rd 0, rotate 0, imm 1.
        [InlineData(0xE2810001u, 0u, "ADD\tR0, R1, #0x00000001")]
        // MOV R0, R1: cond 1110, 000, opcode 1101, Rd 0, Rm 1.
        [InlineData(0xE1A00001u, 0u, "MOV\tR0, R1")]
        // TST R1, #0xFF and TEQ R2, R3 (opcodes 1000 and 1001, S set) write no Rd.
        [InlineData(0xE31100FFu, 0u, "TSTS\tR1, #0x000000FF")]
        [InlineData(0xE1320003u, 0u, "TEQS\tR2, R3")]
        // CMP R0, R1 (opcode 1010).
        [InlineData(0xE1500001u, 0u, "CMPS\tR0, R1")]
        // MUL R0, R1, R2: Rd in bits 16..19, Rs 2 in bits 8..11, 1001, Rm 1.
        [InlineData(0xE0000291u, 0u, "MUL\tR0, R1, R2")]
        // LDR R0, [PC, #0x10] at 0x1000 loads from 0x1000 + 8 + 0x10.
        [InlineData(0xE59F0010u, 0x1000u, "LDR\tR0, [R15, #+0x0010]  (@0x00001018)")]
        // B at 0x1000 with word offset 2 goes to 0x1000 + 8 + 8; BLNE with offset -2 to itself.
        [InlineData(0xEA000002u, 0x1000u, "B\t0x1010")]
        [InlineData(0x1BFFFFFEu, 0x2000u, "BLNE\t0x2000")]
        // STMDB SP!, {R4, LR} (PUSH): W set, S clear.
        [InlineData(0xE92D4010u, 0u, "STMDB\tR13!, 0x4010 {R4,R14}")]
        [InlineData(0xEF000011u, 0u, "SWI\t0x00000011")]
        // MSR CPSR_f, #0xF0000000: immediate 0xF0 rotated right by twice the rotate field 4.
        [InlineData(0xE328F4F0u, 0u, "MSR\t CPSR_f, #0xF0000000")]
        public void ListsKnownWords(uint uiWord, uint uiAddress, string stExpected)
        {
            bool bDecoded;
            Assert.Equal(stExpected, List(uiWord, uiAddress, out bDecoded));
            Assert.True(bDecoded);
        }

        [Fact]
        public void WordThatNoOpcodeMatchesListsAsUnknown()
        {
            bool bDecoded;
            // Class 011 with bit 4 set (the permanently undefined space).
            Assert.Equal("???", List(0xE7F000F0u, 0u, out bDecoded));
            Assert.False(bDecoded);
        }
    }
}
