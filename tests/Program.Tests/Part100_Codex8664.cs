/*
 * Drives the x86-64 code generator without compiling source: raw code bytes, the ModRM instruction
 * builder, conditional and unconditional jumps to labels, jump tables, relocations, the register
 * manager and the binary archive round trip. Each test feeds a CPUx86_64, wraps its collected code
 * in a compiled POU through Generate, and compares the resulting bytes with sequences written in
 * hex. Jump tests check that the distance to each label decides between the short and the long
 * jump form, including when one jump's size depends on another's. Listing tests must call Generate
 * first, since the disassembly reads the generated code.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Codex86_64;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;
using Register = PELTELOR.ElreVia.Codex86_64.Register;

namespace Program.Tests
{
    /// <summary>
    /// Part 100, the pieces of the x86-64 back end (which itself is not in the source): the CPU's
    /// code, the REX instruction builder, jumps and labels, relocations and the register manager,
    /// used directly. The expected bytes are encoded by hand from the Intel 64 instruction set.
    /// </summary>
    public class Part100_Codex8664
    {
        private static byte[] Hex(string st)
        {
            // Every non-hex character is dropped, so spaces are allowed; "55 4889E5" gives 4
            // bytes, and a lone trailing digit is ignored because the length is halved by integer
            // division.
            st = string.Concat(st.Where(Uri.IsHexDigit));
            return Enumerable.Range(0, st.Length / 2).Select(i => Convert.ToByte(st.Substring(2 * i, 2), 16)).ToArray();
        }

        private static byte[] Nops(int n)
        {
            // Padding of a known length, used to place labels at exact distances.
            return Enumerable.Repeat((byte)0x90, n).ToArray();
        }

        /// <summary>Generates the CPU's code as the code of a POU; its errors go to the POU's body.</summary>
        private static byte[] Generate(CPUx86_64 cpu, out SequenceStatement body)
        {
            // Errors raised during generation are collected on this body, which callers check
            // through Errors.
            body = new SequenceStatement();
            // A one-parameter function signature named F is enough to host the code.
            cpu.CompiledCode.Generate(new CompiledPOU(new Signature(1, "F", Operator.FUNCTION, 0), body), cpu);
            MemoryStream ms = new MemoryStream();
            cpu.CompiledCode.GetCode(new BinaryWriter(ms));
            return ms.ToArray();
        }

        private static byte[] Generate(CPUx86_64 cpu)
        {
            SequenceStatement body;
            return Generate(cpu, out body);
        }

        private static CPUx86_64 SmallFunction()
        {
            CPUx86_64 cpu = new CPUx86_64();
            Register rbp = new Register(Registername.RBP, cpu);
            InstructionBuilder ib = new InstructionBuilder(cpu);
            cpu.CodePush(rbp);
            cpu.Code(Hex("4889E5"));                                  // mov rbp,rsp
            // Init resets the builder before each instruction; the fourth argument is the
            // displacement and the last the opcode, as the trailing comments show.
            ib.Init();
            ib.AddModRegRm(false, rbp, null, 16, false, 0, 0, true, 0x8B);                  // mov rax,[rbp+16]
            cpu.Code(ib.ToArray());
            ib.Init();
            ib.AddModRegRm(false, new Register(Registername.R12, cpu), new Register(Registername.RCX, cpu), 0x200,
                true, new Register(Registername.R9, cpu).Num, 8, true, 0x8B);                // mov r9,[r12+rcx*8+200h]
            cpu.Code(ib.ToArray());
            ib.Init();
            ib.AddModRegRm(false, new Register(Registername.RSP, cpu), null, 8, false, 0, 0, true, 0x89);   // mov [rsp+8],rax
            cpu.Code(ib.ToArray());
            ib.Init();
            ib.AddModRegRm(false, new Register(Registername.R13, cpu), null, 0, false, 0, 0, true, 0x8B);   // mov rax,[r13]
            cpu.Code(ib.ToArray());
            cpu.CodePop(rbp);
            cpu.Code(Hex("C3"));
            return cpu;
        }

        private static readonly byte[] s_smallFunction = Hex(
            "55 4889E5" +                 // push rbp; mov rbp,rsp
            "488B4510" +                  // REX.W 8B, ModRM 01 000 101, disp8
            "4D8B8CCC00020000" +          // REX.WRB 8B, ModRM 10 001 100, SIB 11 001 100, disp32
            "4889442408" +                // REX.W 89, ModRM 01 000 100, SIB 24 (RSP base), disp8
            "498B4500" +                  // REX.WB 8B, ModRM 01 000 101 with a zero disp8 (R13 base)
            "5D C3");                     // pop rbp; ret

        [Fact]
        public void SmallFunctionGivesTheBytesOfTheInstructionSet()
        {
            SequenceStatement body;
            // Besides matching bytes, generation must leave no error on the body.
            Assert.Equal(s_smallFunction, Generate(SmallFunction(), out body));
            Assert.Empty(body.Errors);
        }

        [Fact]
        public void ListingShowsTheInstructions()
        {
            CPUx86_64 cpu = SmallFunction();
            Generate(cpu);
            StringWriter sw = new StringWriter();
            Assert.True(cpu.CompiledCode.GenerateDisassembly(sw));
            string stListing = sw.ToString();
            // Offsets follow from sizes: push rbp is 1 byte and mov rbp,rsp 3, so the first
            // builder instruction starts at 4 and, being 4 bytes, the next at 8.
            Assert.Contains("00000004    488B4510            : mov rax, qword ptr [rbp + 0x10]", stListing);
            Assert.Contains("00000008    4D8B8CCC00020000    : mov r9, qword ptr [r12 + rcx*8 + 0x200]", stListing);
            Assert.Contains(": mov qword ptr [rsp + 8], rax", stListing);
            Assert.Contains(": mov rax, qword ptr [r13]", stListing);
        }

        [Fact]
        public void WordThatNoOpcodeMatchesListsAsUnknown()
        {
            CPUx86_64 cpu = new CPUx86_64();
            cpu.Code(Hex("FFFF"));      // FF /7 is undefined
            Generate(cpu);
            StringWriter sw = new StringWriter();
            // GenerateDisassembly returns false when a word matches no opcode, and the word is
            // still listed at its offset as "????".
            Assert.False(cpu.CompiledCode.GenerateDisassembly(sw));
            Assert.Contains("00000000    FFFF                : ????", sw.ToString());
        }

        [Fact]
        public void ListingOfACodeBufferGoesOnAfterABackwardCall()
        {
            StringWriter sw = new StringWriter();
            // A call whose target lies before the buffer start must not stop the listing: the ret
            // after it is still shown at offset 5.
            Assert.True(Codex86_64Disassembler.DisassembleCodeBuffer(new MemoryStream(Hex("E8F0FFFFFF C3")), null, null, sw));   // call -16; ret
            Assert.Contains("00000005    C3                  : ret", sw.ToString());
            Assert.DoesNotContain("stringconstant", sw.ToString());
        }

        [Fact]
        public void FarJumpIsCodedLongAndNearOneShort()
        {
            CPUx86_64 cpu = new CPUx86_64();
            // The jne spans 10 bytes and fits the short form; the jmp spans 200, more than a
            // signed byte reaches, so it takes the 5-byte form.
            cpu.CodeJump(Condition.NE, "L1");
            cpu.Code(Nops(10));
            cpu.CompiledCode.DefineLabel("L1");
            cpu.CodeJump(Condition.UNCONDITIONAL, "L2");
            cpu.Code(Nops(200));
            cpu.CompiledCode.DefineLabel("L2");
            cpu.Code(Hex("C3"));
            byte[] by = Generate(cpu);
            Assert.Equal(Hex("750A"), by.Take(2).ToArray());                 // jne +10
            Assert.Equal(Hex("E9C8000000"), by.Skip(12).Take(5).ToArray());   // jmp +200: L1 at 12
            // L1 at 12 plus the 5-byte jmp puts the padding at 17, so L2 is at 17 + 200.
            Assert.Equal(0xC3, by[17 + 200]);                                // L2 at 217
        }

        [Fact]
        public void JumpBecomesShortOnceTheJumpItSpansIsShort()
        {
            // jmp L1 spans jne L2 and 122 bytes: 128 with a near jne, 124 with a short one.
            CPUx86_64 cpu = new CPUx86_64();
            cpu.CodeJump(Condition.UNCONDITIONAL, "L1");
            cpu.CodeJump(Condition.NE, "L2");
            cpu.Code(Nops(10));
            cpu.CompiledCode.DefineLabel("L2");
            cpu.Code(Nops(112));
            cpu.CompiledCode.DefineLabel("L1");
            cpu.Code(Hex("C3"));
            byte[] by = Generate(cpu);
            // The jmp can only be short once the jne inside its span has been shortened, so the
            // total is 2 + 2 + 122 + 1 bytes.
            Assert.Equal(Hex("EB7C 750A"), by.Take(4).ToArray());
            Assert.Equal(4 + 122 + 1, by.Length);
        }

        [Fact]
        public void JumpTableSlotsOfOneLabelAllGetItsOffset()
        {
            CPUx86_64 cpu = new CPUx86_64();
            // Three DInt slots, for indices 0 to 2, take 4 bytes each, so code after the table
            // starts at 12.
            JumpTable jt = new JumpTable(TypeClass.DInt, 0, 2);
            jt.AddLabel("A", 0);
            jt.AddLabel("B", 1);
            // Slots 0 and 2 name the same label and must both get its offset.
            jt.AddLabel("A", 2);
            cpu.CompiledCode.AppendEntry(jt);
            // Labels are registered with the compiled code before they are defined below.
            jt.UseLabels(cpu.CompiledCode);
            cpu.Code(Nops(4));
            cpu.CompiledCode.DefineLabel("A");
            cpu.Code(Nops(2));
            cpu.CompiledCode.DefineLabel("B");
            cpu.Code(Hex("C3"));
            // Offsets from the table's start: A at 12 + 4, B at 12 + 6.
            Assert.Equal(Hex("10000000 12000000 10000000").Concat(Nops(6)).Concat(Hex("C3")), Generate(cpu));
        }

        [Fact]
        public void RelocationIsAtItsInstructionAfterTheJumpsAreShortened()
        {
            CPUx86_64 cpu = new CPUx86_64();
            cpu.CodeJump(Condition.EQ, "L");
            // The second argument marks these bytes as referring to data area 2, which creates a
            // relocation.
            cpu.Code(Hex("488B042500100000"), 2);   // mov rax,[1000h] of data area 2
            cpu.CompiledCode.DefineLabel("L");
            cpu.Code(Hex("C3"));
            byte[] by = Generate(cpu);
            Assert.Equal(Hex("7408 488B042500100000 C3"), by);
            IRelocationList rl = cpu.CompiledCode.RelocationList;
            Assert.Equal(new[] { 2 }, rl.Areas);
            // The relocation offset is that of the mov after the jump shrank to 2 bytes, not its
            // place before shortening.
            Assert.Equal(new[] { 2 }, rl.GetRelocations(2).Select(r => r.Offset));
        }

        [Fact]
        public void RegisterUsedTwiceIsSavedOnTheStackAndTooManyAreAnError()
        {
            CPUx86_64 cpu = new CPUx86_64();
            Registermanager regman = new Registermanager(cpu, false);
            regman.AddRegister(new Register(Registername.RAX, cpu));
            regman.AddRegister(new Register(Registername.R10, cpu));
            // Registers are handed out in the order they were added: RAX first, then R10.
            Register rax = regman.AllocateRegister(false);
            Register r10 = regman.AllocateRegister(false);
            Assert.Equal(Registername.RAX, rax.Name);
            Assert.Equal(Registername.R10, r10.Name);
            Assert.True(r10.Use());     // in use: push r10
            r10.Free();                 // pop r10
            // A third allocation returns rax, and the body then receives the "too complex" error;
            // errors may start with ';', which the check trims.
            Assert.Same(rax, regman.AllocateRegister(false));
            SequenceStatement body;
            // The only code generated is the push and pop of r10.
            Assert.Equal(Hex("4152 415A"), Generate(cpu, out body));
            Assert.Equal(new[] { "Internal Error (Codex86_64): Expression too complex: Use temporary results!" }, body.Errors.Select(e => e.TrimStart(';')));
        }

        [Fact]
        public void CompiledCodeSavedAndReadBackHoldsBytesAndRelocations()
        {
            // Platform.Start is called before the archive writer and reader are used.
            Platform.Start();
            CPUx86_64 cpu = new CPUx86_64();
            cpu.Code(Hex("488B042500100000"), 2);
            cpu.Code(Hex("C3"));
            Generate(cpu);
            MemoryStream ms = new MemoryStream();
            BinaryArchiveWriter writer = new BinaryArchiveWriter();
            writer.Initialize(ms, Encoding.UTF8);
            writer.Save(cpu.CompiledCode);
            BinaryArchiveReader reader = new BinaryArchiveReader();
            reader.Initialize(new MemoryStream(ms.ToArray()));
            CompiledCode loaded = (CompiledCode)reader.Load();

            MemoryStream msLoaded = new MemoryStream();
            loaded.GetCode(new BinaryWriter(msLoaded));
            Assert.Equal(Hex("488B042500100000 C3"), msLoaded.ToArray());
            // The relocation of area 2 is kept at offset 0, where its mov starts.
            Assert.Equal(new[] { 0 }, loaded.RelocationList.GetRelocations(2).Select(r => r.Offset));
        }
    }
}
