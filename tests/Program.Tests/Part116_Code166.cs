using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Code166;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;
using CompiledCode = PELTELOR.ElreVia.Code166.CompiledCode;
using Register = PELTELOR.ElreVia.Code166.Register;

namespace Program.Tests
{
    /// <summary>
    /// Part 116, the C166 code generator. The shell that drives CPU166 is not in the source, so the
    /// example calls CPU166 as that shell would: the prolog, the code of the statements, the epilog,
    /// then the linker's placing (Location) and call relocation. The expected bytes are encoded by
    /// hand from the C166 instruction set (an instruction's bytes in memory order).
    /// </summary>
    public class Part116_Code166
    {
        private static readonly Guid GUID_COMPILEDCODE = new Guid("{EDE95C9D-95A9-47df-8BA9-D8B5DA4856A2}");

        private static readonly Signature s_signF = new Signature(1, "F", Operator.FUNCTION, 4);
        private static readonly Signature s_signG = new Signature(2, "G", Operator.FUNCTION, 0);

        /// <summary>The compiler's context after linking: G's code placed at 3450h of the code area.</summary>
        private class LinkedContext : ICompileContext
        {
            private readonly CompiledPOU m_pouG = new CompiledPOU(s_signG, null);

            public LinkedContext()
            {
                CPU166 cpu = Cpu();
                cpu.GeneratePOUProlog(false, s_signG);
                m_pouG.CompiledCode = End(cpu, 0x3450);
            }

            public ICodegenerator Codegenerator { get { return null; } }

            public ICompiledPOU GetCompiledPOU(Guid objectGuid) { return null; }

            public ICompiledPOU GetCompiledPOUById(int nSignatureId) { return nSignatureId == s_signG.Id ? m_pouG : null; }

            // What the online manager asks of a compile context; the linked POU's context has no more.
            public Guid ApplicationGuid { get { return Guid.Empty; } }
            public ISignature[] AllSignatures { get { return new ISignature[] { s_signG }; } }
            public long TimeStampContext { get { return 0; } }
            public long TimeStampPool { get { return 0; } }
            public ISignature GetSignature(Guid objectGuid) { return null; }
            public ISignature GetSignature(string stName) { return null; }
            public ISignature GetSignatureById(int nSignatureId) { return nSignatureId == s_signG.Id ? s_signG : null; }
            public IScope CreateGlobalIScope() { return null; }
            public string[] SubElements(string stSignatureName, string stElement, out bool bActiveCompilerConfiguration) { bActiveCompilerConfiguration = false; return null; }
            public IScope CreateIScope(int nSignatureId) { return null; }
            public IBreakpoint GetBreakpointByCodePosition(int nArea, uint uiPosition, ref ICompiledPOU pou) { return null; }
            public ICompiledPOU GetPOUByCodePosition(int nArea, uint uiPosition) { return null; }
            public ICompiledPOU GetTaskSuccessor(ICompiledPOU cpou, ISignature sigTask) { return null; }
            public ISignature[] GetSubSignatures(Guid objectGuid) { return new ISignature[0]; }
            public string[] InstancePaths(ISignature signature, out IVariable[] variables, out ISignature[] signatures) { variables = new IVariable[0]; signatures = new ISignature[0]; return new string[0]; }
        }

        private static byte[] Hex(string st)
        {
            st = string.Concat(st.Where(Uri.IsHexDigit));
            return Enumerable.Range(0, st.Length / 2).Select(i => Convert.ToByte(st.Substring(2 * i, 2), 16)).ToArray();
        }

        private static byte[] Code(ICompiledCode code)
        {
            MemoryStream ms = new MemoryStream();
            code.GetCode(new BinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>A CPU of the target (Keil calling convention) whose code area 0 lies at 10000h and data area 2 at 40000h.</summary>
        private static CPU166 Cpu(string stCompiler = "Keil")
        {
            Platform.Start();
            CodeAdapter adapter = new CodeAdapter(null, s_signF, s_signG);
            adapter.Areas.Add(new Area(0, AreaFlags.None, 0x10000, 0x20000));
            adapter.Areas.Add(new Area(2, AreaFlags.VG, 0x40000, 0x4000));
            DeviceTargetSettings ts = new DeviceTargetSettings();
            ts.Set("codegenerator\\compiler", stCompiler);
            return new CPU166(adapter, ts);
        }

        /// <summary>The epilog (4 bytes of locals), the code of the POU and its placing at nOffset of the code area.</summary>
        private static CompiledCode End(CPU166 cpu, int nOffset)
        {
            cpu.GeneratePOUEpilog(false, 4, s_signF);
            CompiledCode code = cpu.GenerateCode(new CompiledPOU(s_signF, null));
            code.Location = new DataLocation(0, nOffset, false);
            return code;
        }

        /// <summary>F: r := a + 1; IF a > 10 THEN g := 0; END_IF; G(); with a at [R13+6], r at [R13-4],
        /// g at 100h of data area 2; F placed at 200h of the code area.</summary>
        private static CompiledCode SmallFunction()
        {
            CPU166 cpu = Cpu();
            cpu.GeneratePOUProlog(false, s_signF);
            Register reg = cpu.AllocateRegister(TypeClass.INT);
            cpu.CodeLoadRelative(TypeClass.INT, cpu.FramePointer, null, 6, reg, 1);
            Assert.True(cpu.CodeOperatorConst(Operator.ADD, TypeClass.INT, reg, 1, false));
            cpu.CodeStoreRelative(TypeClass.INT, cpu.FramePointer, null, -4, reg, 1);
            cpu.FreeRegister(reg);

            reg = cpu.AllocateRegister(TypeClass.INT);
            cpu.CodeLoadRelative(TypeClass.INT, cpu.FramePointer, null, 6, reg, 1);
            cpu.CodeJump(Operator.LE, TypeClass.INT, reg, 10L, "END_IF", false, false);
            cpu.FreeRegister(reg);
            reg = cpu.AllocateRegister(TypeClass.INT);
            cpu.CodeLoadConstant(0UL, TypeClass.INT, reg);
            cpu.CodeStoreGlobal(2, 0x100, TypeClass.INT, reg, null, 1);
            cpu.FreeRegister(reg);
            cpu.DefineLabel("END_IF");

            cpu.CodeCall(new CallExpression(s_signG, KindOfCall.Function, null), null, false, s_signG.Id);
            Assert.True(cpu.CheckRegisterManager());
            CompiledCode code = End(cpu, 0x200);
            Assert.Empty(((CodeAdapter)cpu.Adapter).Errors);
            return code;
        }

        private static readonly byte[] s_smallFunction = Hex(
            "ECFD F0D0 2806 F2F112FE 881D ECFE" +   // push r13; mov r13,r0; sub r0,#6; mov r1,SP; mov [-r13],r1; push r14
            "D4ED0600 08E1 C4EDFCFF" +               // r := a + 1: mov r14,[r13+#6]; add r14,#1; mov [r13-#4],r14
            "D4ED0600 46FE0A00 BD05" +               // IF a > 10: mov r14,[r13+#6]; cmp r14,#10; jmpr cc_SLE,+5 words
            "E00E D7000400 F6FE0001" +               // g := 0: mov r14,#0; exts #4,#1; mov 0100h,r14
            "DA015034" +                             // G(): calls 01h,3450h (relocated)
            "FCFE FCFD 0806 DB00");                  // pop r14; pop r13; add r0,#6; rets

        [Fact]
        public void SmallFunctionGivesTheHandEncodedC166Code()
        {
            CompiledCode code = SmallFunction();
            code.FinishRelocations(new LinkedContext());
            Assert.Equal(s_smallFunction, Code(code));
        }

        [Fact]
        public void ListingShowsMnemonicsAndOperands()
        {
            CompiledCode code = SmallFunction();
            code.FinishRelocations(new LinkedContext());
            StringWriter sw = new StringWriter();
            Assert.True(code.GenerateDisassembly(sw));
            // Offset, group mark, segment and segment offset, breakpoint, the instruction's bytes, text.
            Regex line = new Regex(@"^  ([0-9A-F]{6}) (.) ([0-9A-F]{2}) ([0-9A-F]{4})  (BP|  )  ([0-9A-F]{4,8}) +(.*)$");
            string[] listing = sw.ToString().Split('\n')
                .Select(st => line.Match(st.TrimEnd('\r'))).Where(m => m.Success)
                .Select(m => string.Join("|", m.Groups[2].Value, m.Groups[5].Value.Trim(), m.Groups[6].Value, m.Groups[7].Value.TrimEnd())).ToArray();
            Assert.Equal(new[]
            {
                " ||ECFD|PUSH    R13", " ||F0D0|MOV     R13, R0", " ||2806|SUB     R0, #6h",
                " ||F2F112FE|MOV     R1, [FE12h] (SP)", " ||881D|MOV     [-R13], R1", " ||ECFE|PUSH    R14",
                " ||D4ED0600|MOV     R14, [R13+#0006h]", " ||08E1|ADD     R14, #1h", " ||C4EDFCFF|MOV     [R13-#0004h], R14",
                " ||D4ED0600|MOV     R14, [R13+#0006h]", " ||46FE0A00|CMP     R14, #000Ah", " ||BD05|JMPR    cc_SLE, [022Ch (+#05h)]",
                " ||E00E|MOV     R14, #0h", "S||D7000400|EXTS    SEG(04h), #01h", "E||F6FE0001|MOV     [0100h] , R14",
                " |BP|DA015034|CALLS   SEG(01h), 3450h",
                " ||FCFE|POP     R14", " ||FCFD|POP     R13", " ||0806|ADD     R0, #6h", " ||DB00|RETS"
            }, listing);
            // The CALLS lies at 2Ch of F, placed at 1022Ch (segment 01h, offset 022Ch).
            Assert.Contains("  00002C   01 022C  BP  DA015034      CALLS   SEG(01h), 3450h", sw.ToString());
        }

        [Fact]
        public void JumpBeyondTheRelativeRangeIsCodedAbsoluteANearOneRelative()
        {
            CPU166 cpu = Cpu();
            cpu.GeneratePOUProlog(false, s_signF);
            Register reg = cpu.AllocateRegister(TypeClass.INT);
            cpu.CodeLoadRelative(TypeClass.INT, cpu.FramePointer, null, 6, reg, 1);
            cpu.CodeJump(Operator.LE, TypeClass.INT, reg, 10L, "FAR", false, false);
            for (int i = 0; i < 128; i++)
                cpu.CodeOperatorConst(Operator.ADD, TypeClass.INT, reg, 1, false);
            cpu.DefineLabel("FAR");
            cpu.CodeJump(Operator.LE, TypeClass.INT, reg, 10L, "NEAR", false, false);
            cpu.CodeOperatorConst(Operator.ADD, TypeClass.INT, reg, 1, false);
            cpu.DefineLabel("NEAR");
            cpu.FreeRegister(reg);
            byte[] by = Code(End(cpu, 0x200));

            // After the prolog (14 bytes), the load and the compare, the jump at 22 would skip 128 words,
            // one more than JMPR reaches: jmpa cc_SLE to FAR at 22 + 4 + 256 = 282, placed at 1031Ah.
            Assert.Equal(Hex("EAB01A03"), by.Skip(22).Take(4).ToArray());
            // At FAR: cmp r14,#10; jmpr cc_SLE over one word to NEAR; add r14,#1; then the epilog.
            Assert.Equal(Hex("46FE0A00 BD01 08E1 FCFE"), by.Skip(282).Take(10).ToArray());
        }

        [Fact]
        public void CallRelocationChangesExactlyTheCallsTarget()
        {
            CompiledCode code = SmallFunction();
            byte[] byLocated = Code(code);
            Assert.Equal(Hex("DA000000"), byLocated.Skip(44).Take(4).ToArray());
            code.FinishRelocations(new LinkedContext());
            byte[] byRelocated = Code(code);
            // Segment and offset of G (13450h) in the CALLS at 2Ch; nothing else changes.
            Assert.Equal(new[] { 45, 46, 47 }, Enumerable.Range(0, byLocated.Length).Where(i => byLocated[i] != byRelocated[i]));
            Assert.Equal(s_smallFunction, byRelocated);
        }

        [Fact]
        public void StringConstantIsAddressedWhereTheCodeIsPlaced()
        {
            byte[][] by = new[] { 0x200, 0x11300 }.Select(nOffset =>
            {
                CPU166 cpu = Cpu();
                cpu.GeneratePOUProlog(false, s_signF);
                Register reg = cpu.AllocateRegister(TypeClass.DWORD);
                cpu.CodeLoadConstant("AB", TypeClass.STRING, reg);
                cpu.FreeRegister(reg);
                return Code(End(cpu, nOffset));
            }).ToArray();
            // After the prolog (16 bytes, pushing r14 and r15): calls over the string "AB", 0, padding,
            // to the pops of its address (pop r14; pop r15) at 16 + 8 of the code: 10218h, or 21318h
            // (segment 02h) where the code lies at 11300h of the code area.
            Assert.Equal(Hex("DA011802 41420000 FCFE FCFF"), by[0].Skip(16).Take(12).ToArray());
            Assert.Equal(Hex("DA021813 41420000 FCFE FCFF"), by[1].Skip(16).Take(12).ToArray());
            Assert.Equal(new[] { 17, 19 }, Enumerable.Range(0, by[0].Length).Where(i => by[0][i] != by[1][i]));
        }

        [Fact]
        public void SignedIntWidenedToDintTakesItsSignIntoTheHighWord()
        {
            CPU166 cpu = Cpu();
            cpu.GeneratePOUProlog(false, s_signF);
            Register reg = cpu.AllocateRegister(TypeClass.INT);
            cpu.CodeLoadRelative(TypeClass.INT, cpu.FramePointer, null, 6, reg, 1);
            reg = cpu.CodeConvert(reg, TypeClass.INT, TypeClass.DINT, false);
            cpu.FreeRegister(reg.PartnerReg);
            cpu.FreeRegister(reg);
            byte[] by = Code(End(cpu, 0x200));

            // After the prolog (16 bytes, pushing r14 and r15) and the load into r14: jb r14.15 over two words
            // to or r15,#0FFFFh (a negative value); else mov r15,#0 and jmpr cc_UC over the or.
            Assert.Equal(Hex("D4ED0600 8AFE02F0 E00F 0D02 76FFFFFF FCFF"), by.Skip(16).Take(18).ToArray());
        }

        [Fact]
        public void TaskingCompilerUsesItsRegisters()
        {
            CPU166 cpu = Cpu("Tasking VX");
            cpu.GeneratePOUProlog(false, s_signF);
            Register reg = cpu.AllocateRegister(TypeClass.INT);
            cpu.CodeLoadRelative(TypeClass.INT, cpu.FramePointer, null, 6, reg, 1);
            cpu.FreeRegister(reg);
            // Frame pointer R8, stack pointer R15, temporary R4, first free register R0 (callee saved).
            Assert.Equal(Hex("ECF8 F08F 28F6 F2F412FE 8848 ECF0 D4080600 FCF0 FCF8 08F6 DB00"), Code(End(cpu, 0x200)));
        }

        [Fact]
        public void CompiledCodeSavedAndReadBackHoldsBytesAndPlace()
        {
            CompiledCode code = SmallFunction();
            code.FinishRelocations(new LinkedContext());
            MemoryStream ms = new MemoryStream();
            BinaryArchiveWriter writer = new BinaryArchiveWriter();
            writer.Initialize(ms, Encoding.UTF8);
            writer.Save(code);
            BinaryArchiveReader reader = new BinaryArchiveReader();
            reader.Initialize(new MemoryStream(ms.ToArray()));
            ICompiledCode loaded = (ICompiledCode)reader.Load();

            Assert.IsType<CompiledCode>(loaded);
            Assert.Same(typeof(CompiledCode), ComponentManager.Singleton.GetPlugInType(GUID_COMPILEDCODE));
            Assert.Equal(s_smallFunction, Code(loaded));
            Assert.Equal(new[] { 0, 0x200 }, new[] { loaded.Location.Area, loaded.Location.Offset });
            // The call is relocated in the bytes: there is no relocation list to keep.
            Assert.Null(loaded.RelocationList);
        }

        [Fact]
        public void JumpTableSlotsOfOneLabelAllJumpToIt()
        {
            CPU166 cpu = Cpu();
            cpu.GeneratePOUProlog(false, s_signF);
            JumpTable jt = cpu.CreateJumpTable(TypeClass.INT, 0, 2);
            jt.AddLabel("A", 0);
            jt.AddLabel("B", 1);
            jt.AddLabel("A", 2);
            Register reg = cpu.AllocateRegister(TypeClass.INT);
            cpu.CodeLoadRelative(TypeClass.INT, cpu.FramePointer, null, 6, reg, 1);
            cpu.CodeJumpTable(reg, jt);
            cpu.DefineLabel("A");
            cpu.CodeOperatorConst(Operator.ADD, TypeClass.INT, reg, 1, false);
            cpu.DefineLabel("B");
            cpu.FreeRegister(reg);
            byte[] by = Code(End(cpu, 0x200));
            // After the prolog (16 bytes), the load, the compare, the jump past the table and the call over it: jmps to A
            // (1022Eh) in slots 0 and 2, to B (10230h) in slot 1.
            Assert.Equal(Hex("FA012E02 FA013002 FA012E02"), by.Skip(26).Take(12).ToArray());
        }

        [Fact]
        public void WordsThatNoOpcodeMatchesListAsUnknown()
        {
            StringBuilder sb = new StringBuilder();
            // Opcode 44h has no instruction; CMP reg,#data16 (46h) has two words, so not one word alone.
            Assert.False(C166Disassembler.DisassembleInstruction((ushort)0x0044, 0x10200, 0, false, GroupDelimiter.None, sb));
            Assert.False(C166Disassembler.DisassembleInstruction((ushort)0xFE46, 0x10202, 2, false, GroupDelimiter.None, sb));
            // Two words with opcode F5h, which has no instruction.
            Assert.False(C166Disassembler.DisassembleInstruction(0x123400F5u, 0x10204, 4, false, GroupDelimiter.None, sb));
            string[] lines = sb.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.All(lines, st => Assert.EndsWith("???", st));
            Assert.Equal(new[] { "4400", "46FE", "F5003412" }, lines.Select(st => st.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[3]));
        }
    }
}
