using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Code186;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 003, the 80186 back end: created by its TypeGuid as the compiler does, set up with target
    /// settings and handed a small function through the stand-in language model. The expected bytes
    /// are encoded by hand from the 8086/80186 instruction set.
    /// </summary>
    public class Part003_Code186
    {
        private static readonly Guid GUID_CODE186 = new Guid("{E87EEB26-3006-44df-8E13-D4862B7890F9}");

        // a: INT parameter at [BP+6], r: INT local at [BP-2], g: INT at 100h of data area 3,
        // G: a function without parameters whose far address lies at 40h of area 1.
        private static VariableExpression A() { return new VariableExpression("a", TypeClass.Int, new DataLocation(0, 6, true)); }
        private static VariableExpression R() { return new VariableExpression("r", TypeClass.Int, new DataLocation(0, -2, true)); }
        private static VariableExpression G() { return new VariableExpression("g", TypeClass.Int, new DataLocation(3, 0x100, false)); }
        private static LiteralExpression Int(int n) { return new LiteralExpression(TypeClass.Int, n); }

        private static IStatement RIsAPlusOne()
        {
            return new ExpressionStatement(new AssignmentExpression(R(), new OperatorExpression(Operator.ADD, TypeClass.Int, A(), Int(1))));
        }

        private static readonly Signature s_signF = new Signature(1, "F", Operator.FUNCTION, 2);
        private static readonly Signature s_signG = new Signature(2, "G", Operator.FUNCTION, 0);

        /// <summary>Generates the body as function F, the way the compiler hands a POU to the back end.</summary>
        private static CompiledPOU Compile(IStatement body, out CodeAdapter adapter)
        {
            Platform.Start();
            ICodegenerator cg = (ICodegenerator)ComponentManager.Singleton.CreateInstance(GUID_CODE186);
            cg.Setup(new DeviceTargetSettings());
            CompiledPOU pou = new CompiledPOU(s_signF, body);
            adapter = new CodeAdapter(cg, s_signF, s_signG);
            adapter.Compile(pou, true);
            return pou;
        }

        private static byte[] Code(ICompiledCode code)
        {
            MemoryStream ms = new MemoryStream();
            code.GetCode(new BinaryWriter(ms));
            return ms.ToArray();
        }

        private static byte[] Hex(string st)
        {
            st = string.Concat(st.Where(Uri.IsHexDigit));
            return Enumerable.Range(0, st.Length / 2).Select(i => Convert.ToByte(st.Substring(2 * i, 2), 16)).ToArray();
        }

        private static CompiledPOU SmallFunction(out CodeAdapter adapter)
        {
            return Compile(new SequenceStatement(
                RIsAPlusOne(),
                new IfStatement(new OperatorExpression(Operator.GT, TypeClass.Bool, A(), Int(10)),
                    new ExpressionStatement(new AssignmentExpression(G(), Int(0)))),
                new ExpressionStatement(new CallExpression(s_signG, KindOfCall.Function,
                    new VariableExpression("G", TypeClass.Pointer, new DataLocation(1, 0x40, false))))), out adapter);
        }

        private static readonly byte[] s_smallFunction = Hex(
            "55 8BEC 83EC02 53 52 57 56" +      // push bp; mov bp,sp; sub sp,2; push bx, dx, di, si
            "8B4606 83C001 8946FE" +            // r := a + 1: mov ax,[bp+6]; add ax,1; mov [bp-2],ax
            "8B4606 83F80A 7E0A" +              // IF a > 10: mov ax,[bp+6]; cmp ax,10; jle +10 (END_IF)
            "33C0 BE0000 8EDE A30001" +         // g := 0: xor ax,ax; mov si,seg; mov ds,si; mov [100h],ax
            "BE0000 8EDE FF1E4000" +            // G(): mov si,seg; mov ds,si; call far [40h]
            "5E 5F 5A 5B 83C402 C9 CB");        // pop si, di, dx, bx; add sp,2; leave; retf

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
        public void EachPouReportsItsOwnCodegenStackSize()
        {
            // d := (x + d) + (d + x) in DINT keeps an operand on the stack; r := a + 1, the next POU of the same
            // generation, needs no more than on its own.
            CodeAdapter adapter;
            int nAlone = Compile(RIsAPlusOne(), out adapter).CodeGeneratorStackSize;
            VariableExpression d = new VariableExpression("d", TypeClass.DInt, new DataLocation(0, -4, true));
            VariableExpression x = new VariableExpression("x", TypeClass.DInt, new DataLocation(3, 0x104, false));
            ICodegenerator cg = (ICodegenerator)ComponentManager.Singleton.CreateInstance(GUID_CODE186);
            cg.Setup(new DeviceTargetSettings());
            CompiledPOU deep = new CompiledPOU(s_signF, new ExpressionStatement(new AssignmentExpression(d, new OperatorExpression(Operator.ADD, TypeClass.DInt,
                new OperatorExpression(Operator.ADD, TypeClass.DInt, x, d), new OperatorExpression(Operator.ADD, TypeClass.DInt, d, x)))));
            CompiledPOU small = new CompiledPOU(s_signF, RIsAPlusOne());
            adapter = new CodeAdapter(cg, s_signF, s_signG);
            cg.Initialize(adapter, adapter.Scope);
            cg.StartGeneration();
            foreach (CompiledPOU pou in new[] { deep, small })
            {
                adapter.CurrentPOU = pou;
                cg.Generate(pou, true);
            }
            cg.EndGeneration();
            Assert.True(deep.CodeGeneratorStackSize > nAlone);
            Assert.Equal(nAlone, small.CodeGeneratorStackSize);
        }

        [Fact]
        public void ListingShowsTheInstructions()
        {
            CodeAdapter adapter;
            CompiledPOU pou = SmallFunction(out adapter);
            StringWriter sw = new StringWriter();
            Assert.True(((CompiledCode)pou.CompiledCode).GenerateDisassembly(sw));
            string stListing = sw.ToString();
            Assert.Contains("0000000A BP 8B4606           :   mov ax, word ptr [bp + 6]", stListing);
            Assert.Contains("0000000D    83C001           :   add ax, 1", stListing);
            Assert.Contains(":   jle 0x25", stListing);
            Assert.Contains(":   lcall [0x40]", stListing);
            Assert.Contains("00000036    CB               :   retf", stListing);
        }

        [Fact]
        public void WordThatNoOpcodeMatchesListsAsInvalid()
        {
            CompiledCode code = new CompiledCode();
            code.AppendInstruction(new Instruction(0xFF, 0xFF));   // FF /7 is undefined
            StringWriter sw = new StringWriter();
            Assert.False(code.GenerateDisassembly(sw));
            Assert.Contains("FFFF             :   INVALID INSTRUCTION!", sw.ToString());
        }

        [Fact]
        public void FarJumpIsCodedLongAndNearOneShort()
        {
            // The IF's body of 15 statements of 9 bytes each is beyond the 127 bytes of a short jump:
            // JG over a near JMP whose displacement reaches the end of the body.
            CodeAdapter adapter;
            IStatement[] body = Enumerable.Range(0, 15).Select(i => RIsAPlusOne()).ToArray();
            byte[] by = Code(Compile(new IfStatement(new OperatorExpression(Operator.GT, TypeClass.Bool, A(), Int(10)), body), out adapter).CompiledCode);
            int nJump = 10 + 3 + 3;    // prolog, mov ax,[bp+6], cmp ax,10
            Assert.Equal(Hex("7F03 E98700"), by.Skip(nJump).Take(5).ToArray());    // jg +3; jmp +135
            Assert.Equal(Hex("5E 5F 5A 5B"), by.Skip(nJump + 5 + 135).Take(4).ToArray());    // the label: the epilog

            by = Code(Compile(new IfStatement(new OperatorExpression(Operator.GT, TypeClass.Bool, A(), Int(10)), RIsAPlusOne()), out adapter).CompiledCode);
            Assert.Equal(Hex("7E09"), by.Skip(nJump).Take(2).ToArray());
        }

        [Fact]
        public void RelocationChangesExactlyTheSegmentWords()
        {
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out adapter).CompiledCode;
            IRelocationList rl = code.RelocationList;
            Assert.Equal(new[] { 1, 3 }, rl.Areas);
            Assert.Equal(new[] { 0x26 }, rl.GetRelocations(1).Select(r => r.Offset));   // mov si,seg of G
            Assert.Equal(new[] { 0x1E }, rl.GetRelocations(3).Select(r => r.Offset));   // mov si,seg of g

            // Placing area 1 at segment 1234h and area 3 at 0ABCh, as the linker does.
            byte[] by = Code(code);
            byte[] byRelocated = (byte[])by.Clone();
            foreach (int iArea in rl.Areas)
                foreach (IRelocation r in rl.GetRelocations(iArea))
                    BitConverter.GetBytes((ushort)(BitConverter.ToUInt16(byRelocated, r.Offset) + (iArea == 1 ? 0x1234 : 0x0ABC))).CopyTo(byRelocated, r.Offset);
            int[] changed = Enumerable.Range(0, by.Length).Where(i => by[i] != byRelocated[i]).ToArray();
            Assert.Equal(new[] { 0x1E, 0x1F, 0x26, 0x27 }, changed);
            Assert.Equal(Hex("BC0A"), byRelocated.Skip(0x1E).Take(2).ToArray());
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
            Assert.Equal(new[] { 0x1E }, loaded.RelocationList.GetRelocations(3).Select(r => r.Offset));
        }
    }
}
