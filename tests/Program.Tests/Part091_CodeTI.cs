using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.CodeTIC28x;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 091, the C28x back end: created by its TypeGuid as the compiler does, set up with target
    /// settings and handed a small function through the stand-in language model. The expected code
    /// is encoded by hand from the C28x instruction set: 16-bit words, a 32-bit instruction high word
    /// first, each word stored low byte first.
    /// </summary>
    public class Part091_CodeTI
    {
        private static readonly Guid GUID_CODETI = new Guid("{1D2A1DF9-0C8C-4f08-98C9-BA61A692CA2A}");

        // a: INT at byte 2 of the frame (word 1 from XAR2), r: INT at byte 4 (word 2), g: INT at 100h
        // of data area 3 (word 80h), G: a function whose code address lies at 40h of area 1 (word 20h).
        private static VariableExpression A() { return new VariableExpression("a", TypeClass.Int, new DataLocation(0, 2, true)); }
        private static VariableExpression R() { return new VariableExpression("r", TypeClass.Int, new DataLocation(0, 4, true)); }
        private static VariableExpression G() { return new VariableExpression("g", TypeClass.Int, new DataLocation(3, 0x100, false)); }
        private static LiteralExpression Int(int n) { return new LiteralExpression(TypeClass.Int, n); }
        private static IExpression AGreater10() { return new OperatorExpression(Operator.GT, TypeClass.Bool, A(), Int(10)); }

        private static IStatement RIsAPlusOne()
        {
            return new ExpressionStatement(new AssignmentExpression(R(), new OperatorExpression(Operator.ADD, TypeClass.Int, A(), Int(1))));
        }

        private static readonly Signature s_signF = new Signature(1, "F", Operator.FUNCTION, 8);
        private static readonly Signature s_signG = new Signature(2, "G", Operator.FUNCTION, 0);

        private static CodeTI NewCodeTI()
        {
            Platform.Start();
            CodeTI cg = (CodeTI)ComponentManager.Singleton.CreateInstance(GUID_CODETI);
            cg.Setup(new DeviceTargetSettings());
            return cg;
        }

        private static CompiledPOU Compile(out CodeAdapter adapter, params IStatement[] body)
        {
            CompiledPOU pou = new CompiledPOU(s_signF, new SequenceStatement(body));
            adapter = new CodeAdapter(NewCodeTI(), s_signF, s_signG);
            adapter.Compile(pou, true);
            return pou;
        }

        private static CompiledPOU SmallFunction(out CodeAdapter adapter)
        {
            return Compile(out adapter,
                RIsAPlusOne(),
                new IfStatement(AGreater10(), new ExpressionStatement(new AssignmentExpression(G(), Int(0)))),
                new ExpressionStatement(new CallExpression(s_signG, KindOfCall.FunctionCall,
                    new VariableExpression("G", TypeClass.Pointer, new DataLocation(1, 0x40, false)))));
        }

        private static byte[] Code(ICompiledCode code)
        {
            MemoryStream ms = new MemoryStream();
            code.GetCode(new BinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>The bytes of the code words, each word low byte first.</summary>
        private static byte[] Words(string st)
        {
            return st.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(w => BitConverter.GetBytes(Convert.ToUInt16(w, 16))).ToArray();
        }

        private static readonly byte[] s_smallFunction = Words(
            "0004 AABD 5AAD FE04 C2BD C3BD" +        // PUSH RPC; PUSH XAR2; MOVZ AR2,@SP; ADDB SP,#4; PUSH XAR6, XAR7
            " 85CA 0901 96D2" +                      // r := a + 1: MOV ACC,*+XAR2[1]; ADDB ACC,#1; MOV *+XAR2[2],AL
            " 85CA 1EA6 020A 0FA6 6308" +            // IF a > 10: MOV ACC,a; MOVL @XAR6,ACC; MOVB ACC,#10; CMPL ACC,@XAR6; SB +8,GEQ
            " 0200 28BD 0080 28BD 0000 8ABE 96C4" +  // g := 0: MOVB ACC,#0; MOV *SP++,#80h; MOV *SP++,#0; MOVL XAR4,*--SP; MOV *+XAR4[0],AL
            " 28BD 0020 28BD 0000 8ABE 06C4" +       // G(): XAR4 := 20h of area 1; MOVL ACC,*+XAR4[0]
            " 1EA7 3E67" +                           //      MOVL @XAR7,ACC; LCR *XAR7
            " C5BE C4BE FE84 86BE 0007 0006");       // POP XAR7, XAR6; SUBB SP,#4; POP XAR2; POP RPC; LRETR

        [Fact]
        public void SmallFunctionGivesTheBytesOfTheInstructionSet()
        {
            CodeAdapter adapter;
            CompiledPOU pou = SmallFunction(out adapter);
            Assert.Equal(s_smallFunction, Code(pou.CompiledCode));
            Assert.Empty(adapter.Errors);
            Assert.Empty(((ParseTreeElement)pou.ParseTree).Errors);
        }

        [Fact]
        public void ListingShowsTheInstructions()
        {
            CodeAdapter adapter;
            CompiledPOU pou = SmallFunction(out adapter);
            StringWriter sw = new StringWriter();
            Assert.True(((CompiledCode)pou.CompiledCode).GenerateDisassembly(sw));
            string stListing = sw.ToString();
            Assert.Contains("0000000C BP 85CA:      MOV       ACC,*+XAR2[1]", stListing);
            Assert.Contains("00000010    96D2:      MOV       *+XAR2[2],AL", stListing);
            Assert.Contains("0000001A    6308:      SB        8,GEQ  (0x0000002A)", stListing);
            Assert.Contains("0000001E    28BD0080:  MOV       *SP++,#128", stListing);
            Assert.Contains("00000026    8ABE:      POP       XAR4", stListing);
            Assert.Contains("00000038    3E67:      LCR       *XAR7", stListing);
            Assert.Contains("00000044    0006:      LRETR", stListing);
        }

        [Fact]
        public void XbAndXcallListWithTheirTargets()
        {
            CodeTI cg = NewCodeTI();
            StringBuilder sb = new StringBuilder();
            Assert.True(TIC28xDisassembler32.DisassembleInstruction(0x56D10040, 0, false, sb, cg));
            Assert.Equal("00000000    56D10040:  XB        0x0040,EQ  (003F0040)", sb.ToString());
            sb.Length = 0;
            Assert.True(TIC28xDisassembler32.DisassembleInstruction(0x56EF1234, 8, false, sb, cg));
            Assert.Equal("00000008    56EF1234:  XCALL     0x1234,UNC  (003F1234)", sb.ToString());
        }

        [Fact]
        public void FarJumpIsCodedLongAndNearOneShort()
        {
            // The IF's body of 42 statements of 6 bytes is beyond the short branch (at most 127
            // words from the branch): BF +128,GEQ. With 41 statements SB +124,GEQ reaches it.
            const int nJump = 10 + 8;   // prolog (PUSH XAR6 only), MOV ACC,a; MOVL @XAR6,ACC; MOVB ACC,#10; CMPL
            CodeAdapter adapter;
            byte[] by = Code(Compile(out adapter, new IfStatement(AGreater10(), Enumerable.Range(0, 42).Select(i => RIsAPlusOne()).ToArray())).CompiledCode);
            Assert.Equal(Words("56C3 0080"), by.Skip(nJump).Take(4).ToArray());
            Assert.Equal(Words("C4BE"), by.Skip(nJump + 128 * 2).Take(2).ToArray());    // the label: the epilog

            by = Code(Compile(out adapter, new IfStatement(AGreater10(), Enumerable.Range(0, 41).Select(i => RIsAPlusOne()).ToArray())).CompiledCode);
            Assert.Equal(Words("637C"), by.Skip(nJump).Take(2).ToArray());
            Assert.Equal(Words("C4BE"), by.Skip(nJump + 124 * 2).Take(2).ToArray());
        }

        [Fact]
        public void RelocationChangesExactlyTheRelocatedWords()
        {
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out adapter).CompiledCode;
            IRelocationList rl = code.RelocationList;
            Assert.Equal(new[] { 1, 3 }, rl.Areas);
            Assert.Equal(new[] { 0x2A }, rl.GetRelocations(1).Select(r => r.Offset));   // the pushes of G's address
            Assert.Equal(new[] { 0x1E }, rl.GetRelocations(3).Select(r => r.Offset));   // the pushes of g's address

            // A relocation is at the push of the address's low word; the high word is pushed by the
            // next instruction. Placing area 3 at word 3F8000h and area 1 at 12340h adds the base to
            // the 32-bit address in the two immediates.
            byte[] by = Code(code);
            byte[] byRelocated = (byte[])by.Clone();
            foreach (int iArea in rl.Areas)
                foreach (IRelocation r in rl.GetRelocations(iArea))
                {
                    uint ui = BitConverter.ToUInt16(by, r.Offset + 2) | ((uint)BitConverter.ToUInt16(by, r.Offset + 6) << 16);
                    ui += iArea == 3 ? 0x3F8000u : 0x12340u;
                    BitConverter.GetBytes((ushort)ui).CopyTo(byRelocated, r.Offset + 2);
                    BitConverter.GetBytes((ushort)(ui >> 16)).CopyTo(byRelocated, r.Offset + 6);
                }
            int[] changedWords = Enumerable.Range(0, by.Length / 2).Where(i => by[2 * i] != byRelocated[2 * i] || by[2 * i + 1] != byRelocated[2 * i + 1]).Select(i => 2 * i).ToArray();
            Assert.Equal(new[] { 0x20, 0x24, 0x2C, 0x30 }, changedWords);
            Assert.Equal(Words("28BD 8080 28BD 003F"), byRelocated.Skip(0x1E).Take(8).ToArray());
        }

        [Fact]
        public void CompiledCodeSavedAndReadBackHoldsBytesAndRelocations()
        {
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out adapter).CompiledCode;
            MemoryStream ms = new MemoryStream();
            BinaryArchiveWriter writer = new BinaryArchiveWriter();
            writer.Initialize(ms, Encoding.UTF8);
            writer.Save((IArchivable)code);
            BinaryArchiveReader reader = new BinaryArchiveReader();
            reader.Initialize(new MemoryStream(ms.ToArray()));
            ICompiledCode loaded = (ICompiledCode)reader.Load();

            Assert.IsType<CompiledCode>(loaded);
            Assert.Equal(s_smallFunction, Code(loaded));
            Assert.Equal(new[] { 1, 3 }, loaded.RelocationList.Areas);
            Assert.Equal(new[] { 0x2A }, loaded.RelocationList.GetRelocations(1).Select(r => r.Offset));
        }

        [Fact]
        public void ZeroAssignedAfterATestAndSetIsLoaded()
        {
            // r := TestAndSet(p) (p: a pointer at byte 6 of the frame); r := 0. ACC holds the flag read by the test and set,
            // so the 0 is loaded again (MOVB ACC,#0) before it is stored.
            VariableExpression p = new VariableExpression("p", TypeClass.Pointer, new DataLocation(0, 6, true));
            CodeAdapter adapter;
            byte[] by = Code(Compile(out adapter,
                new ExpressionStatement(new AssignmentExpression(R(), new OperatorExpression(Operator.TestAndSet, TypeClass.Bool, p))),
                new ExpressionStatement(new AssignmentExpression(R(), Int(0)))).CompiledCode);
            Assert.Equal(Words(
                "0004 AABD 5AAD FE04 C2BD" +         // PUSH RPC; PUSH XAR2; MOVZ AR2,@SP; ADDB SP,#4; PUSH XAR6
                " 06DA 1EA6" +                       // the address p: MOVL ACC,*+XAR2[3]; MOVL @XAR6,ACC
                " 0200 2B0D 00A6 56BD 01A9 96D2" +   // the test and set of the word at XAR6, its flag in AL: r := AL
                " 0200 96D2" +                       // r := 0: MOVB ACC,#0; MOV *+XAR2[2],AL
                " C4BE FE84 86BE 0007 0006"), by);   // POP XAR6; SUBB SP,#4; POP XAR2; POP RPC; LRETR
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void ClrcOfTwoFlagsListsItsMask()
        {
            // 2903h clears SXM and OVM at once; like SETC, CLRC lists a mask of several flags as its immediate.
            StringBuilder sb = new StringBuilder();
            Assert.True(TIC28xDisassembler16.DisassembleInstruction(0x2903, 0, false, sb, NewCodeTI()));
            Assert.Equal("00000000    2903:      CLRC      #3", sb.ToString());
        }

        [Fact]
        public void WordThatNoOpcodeMatchesListsAsUnknown()
        {
            // 0000h is no instruction (it traps as illegal).
            CompiledCode code = new CompiledCode(NewCodeTI(), null);
            code.AppendEntry(new Instruction16(0x0000));
            StringWriter sw = new StringWriter();
            Assert.False(code.GenerateDisassembly(sw));
            Assert.Contains("00000000    0000:      ???", sw.ToString());
        }
    }
}
