using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Code386;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 016, the x86-32 back end (also the simulation code generator): created by its TypeGuid,
    /// set up with target settings (FPU or SSE2) and handed a small function through the stand-in
    /// language model. The expected bytes are encoded by hand from the IA-32 instruction set; the
    /// listing comes from the native disassembler (stubs/native over libcapstone).
    /// </summary>
    public class Part016_Code386
    {
        private static readonly Guid GUID_CODE386 = new Guid("{C746DD9C-011F-4ab9-A555-EB14C69F50CF}");

        // a: DINT parameter at [EBP+8], r: DINT local at [EBP-4], x: REAL local at [EBP-8] (l: LINT there), g: DINT
        // at 100h of data area 3; G: a function called directly (call relocation to its signature).
        private static VariableExpression A() { return new VariableExpression("a", TypeClass.DInt, new DataLocation(0, 8, true)); }
        private static VariableExpression R() { return new VariableExpression("r", TypeClass.DInt, new DataLocation(0, -4, true)); }
        private static VariableExpression X() { return new VariableExpression("x", TypeClass.Real, new DataLocation(0, -8, true)); }
        private static VariableExpression L() { return new VariableExpression("l", TypeClass.LInt, new DataLocation(0, -8, true)); }
        private static VariableExpression G() { return new VariableExpression("g", TypeClass.DInt, new DataLocation(3, 0x100, false)); }
        private static LiteralExpression DInt(int n) { return new LiteralExpression(TypeClass.DInt, n); }

        private static IStatement RIsAPlusOne()
        {
            return new ExpressionStatement(new AssignmentExpression(R(), new OperatorExpression(Operator.ADD, TypeClass.DInt, A(), DInt(1))));
        }

        private static IStatement XIsXPlusOneAndAHalf()
        {
            return new ExpressionStatement(new AssignmentExpression(X(), new OperatorExpression(Operator.ADD, TypeClass.Real, X(), new LiteralExpression(TypeClass.Real, 1.5))));
        }

        private static readonly Signature s_signF = new Signature(1, "F", Operator.FUNCTION, 8);
        private static readonly Signature s_signG = NewDirectCall();

        private static Signature NewDirectCall()
        {
            Signature sign = new Signature(2, "G", Operator.FUNCTION, 0);
            sign.AddAttribute("direct-call");
            return sign;
        }

        private static CompiledPOU Compile(IStatement body, bool bSSE2, out ICodegenerator cg, out CodeAdapter adapter)
        {
            Platform.Start();
            cg = (ICodegenerator)ComponentManager.Singleton.CreateInstance(GUID_CODE386);
            DeviceTargetSettings ts = new DeviceTargetSettings();
            ts.Set(CGConstants.TRG_SSE2_UNIT, bSSE2);
            cg.Setup(ts);
            CompiledPOU pou = new CompiledPOU(s_signF, body);
            adapter = new CodeAdapter(cg, s_signF, s_signG);
            adapter.Compile(pou, true);
            return pou;
        }

        private static CompiledPOU Compile(IStatement body, bool bSSE2 = false)
        {
            ICodegenerator cg;
            CodeAdapter adapter;
            return Compile(body, bSSE2, out cg, out adapter);
        }

        private static IStatement SmallFunction()
        {
            return new SequenceStatement(
                RIsAPlusOne(),
                new IfStatement(new OperatorExpression(Operator.GT, TypeClass.Bool, A(), DInt(10)),
                    new ExpressionStatement(new AssignmentExpression(G(), DInt(0)))),
                new ExpressionStatement(new CallExpression(s_signG, KindOfCall.PROCEDURE,
                    new VariableExpression("G", TypeClass.Pointer, new DataLocation(1, 0x40, false)))));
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

        private const string PROLOG = "55 8BEC 83EC08 53 52 57 56";   // push ebp; mov ebp,esp; sub esp,8; push ebx, edx, edi, esi
        private const string EPILOG = "5E 5F 5A 5B 83C408 C9 C3";     // pop esi, edi, edx, ebx; add esp,8; leave; ret

        private static readonly byte[] s_smallFunction = Hex(PROLOG +
            "8B4508 83C001 8945FC" +         // r := a + 1: mov eax,[ebp+8]; add eax,1; mov [ebp-4],eax
            "8B4508 83F80A 7E07" +           // IF a > 10: mov eax,[ebp+8]; cmp eax,10; jle +7 (END_IF)
            "33C0 A300010000" +              // g := 0: xor eax,eax; mov [100h],eax
            "B800000000 FFD0" +              // G(): mov eax,G; call eax
            EPILOG);

        [Fact]
        public void SmallFunctionGivesTheBytesOfTheInstructionSet()
        {
            ICodegenerator cg;
            CodeAdapter adapter;
            CompiledPOU pou = Compile(SmallFunction(), false, out cg, out adapter);
            Assert.Equal(s_smallFunction, Code(pou.CompiledCode));
            Assert.Empty(adapter.Errors);
            Assert.Empty(((ParseTreeElement)pou.ParseTree).Errors);
        }

        [Fact]
        public void ListingOfTheNativeDisassemblerShowsTheInstructions()
        {
            ICodegenerator cg;
            CodeAdapter adapter;
            CompiledPOU pou = Compile(SmallFunction(), false, out cg, out adapter);
            StringWriter sw = new StringWriter();
            Assert.True(((IDisassembler2)cg).DisassembleCode((ICompiledCode2)pou.CompiledCode, adapter.Breakpoints, pou, sw));
            string stListing = sw.ToString();
            Assert.Contains("0000000A BP 8B4508              : mov eax, dword ptr [ebp + 8]", stListing);
            Assert.Contains("0000000D    83C001              : add eax, 1", stListing);
            Assert.Contains("00000019    7E07                : jle 0x22", stListing);
            Assert.Contains("0000001D    A300010000          : mov dword ptr [0x100], eax", stListing);
            Assert.Contains("00000027    FFD0                : call eax", stListing);
            Assert.EndsWith("00000031    C3                  : ret" + Environment.NewLine, stListing);
        }

        [Fact]
        public void WordThatNoOpcodeMatchesListsAsInvalid()
        {
            CompiledCode code = new CompiledCode();
            code.AppendInstruction(0xFF, 0xFF);    // FF /7 is undefined
            StringWriter sw = new StringWriter();
            Assert.False(code.GenerateDisassembly(sw));
            Assert.Contains("FFFF             :   INVALID INSTRUCTION!", sw.ToString());
        }

        [Fact]
        public void Sse2AndFpuSettingsGiveTheirOwnCode()
        {
            // x := x + 1.5: the literal 3FC00000h goes through the stack into the FPU or an XMM register.
            Assert.Equal(Hex(PROLOG +
                "680000C03F D90424 83C404" +     // push 1.5; fld dword [esp]; add esp,4
                "D945F8 DEC1 D95DF8" +           // fld dword [ebp-8]; faddp st(1),st; fstp dword [ebp-8]
                EPILOG), Code(Compile(XIsXPlusOneAndAHalf(), false).CompiledCode));
            Assert.Equal(Hex(PROLOG +
                "680000C03F F30F100424 83C404" + // push 1.5; movss xmm0,[esp]; add esp,4
                "F30F104DF8 F30F58C8 F30F114DF8" + // movss xmm1,[ebp-8]; addss xmm1,xmm0; movss [ebp-8],xmm1
                EPILOG), Code(Compile(XIsXPlusOneAndAHalf(), true).CompiledCode));
        }

        [Fact]
        public void FarJumpIsCodedLongAndNearOneShort()
        {
            // 15 statements of 9 bytes are beyond the 127 bytes of a short jump: JLE rel32.
            IStatement[] body = Enumerable.Range(0, 15).Select(i => RIsAPlusOne()).ToArray();
            byte[] by = Code(Compile(new IfStatement(new OperatorExpression(Operator.GT, TypeClass.Bool, A(), DInt(10)), body)).CompiledCode);
            int nJump = 10 + 3 + 3;     // prolog, mov eax,[ebp+8], cmp eax,10
            Assert.Equal(Hex("0F8E87000000"), by.Skip(nJump).Take(6).ToArray());
            Assert.Equal(Hex("5E 5F 5A 5B"), by.Skip(nJump + 6 + 135).Take(4).ToArray());   // the label: the epilog

            by = Code(Compile(new IfStatement(new OperatorExpression(Operator.GT, TypeClass.Bool, A(), DInt(10)), RIsAPlusOne())).CompiledCode);
            Assert.Equal(Hex("7E09"), by.Skip(nJump).Take(2).ToArray());
        }

        [Fact]
        public void RelocationChangesExactlyTheAddressWords()
        {
            ICompiledCode code = Compile(SmallFunction()).CompiledCode;
            IRelocationList rl = code.RelocationList;
            Assert.Equal(new[] { RelocationList.CALL_AREA, 3 }, rl.Areas);
            IDirectCallRelocation call = (IDirectCallRelocation)rl.GetRelocations(RelocationList.CALL_AREA).Single();
            Assert.Equal(0x23, call.Offset);                 // mov eax,G
            Assert.Equal(s_signG.Id, call.SignatureToCallId);
            Assert.Equal(new[] { 0x1E }, rl.GetRelocations(3).Select(r => r.Offset));     // mov [100h],eax

            // Area 3 placed at 10000000h and G at 401000h, as the linker does.
            byte[] by = Code(code);
            byte[] byRelocated = (byte[])by.Clone();
            BitConverter.GetBytes(BitConverter.ToUInt32(by, 0x1E) + 0x10000000u).CopyTo(byRelocated, 0x1E);
            BitConverter.GetBytes(0x401000u).CopyTo(byRelocated, 0x23);
            Assert.Equal(new[] { 0x21, 0x24, 0x25 }, Enumerable.Range(0, by.Length).Where(i => by[i] != byRelocated[i]));
            Assert.Equal(Hex("A300010010"), byRelocated.Skip(0x1D).Take(5).ToArray());
        }

        [Fact]
        public void BreakpointOnABackwardJumpGoesOnAtItsLabel()
        {
            // L: r := a + 1; JMP L, with breakpoints of 1 byte, so the jump is a short one back (EB F5 at 13h).
            Platform.Start();
            ICodegenerator cg = (ICodegenerator)ComponentManager.Singleton.CreateInstance(GUID_CODE386);
            DeviceTargetSettings ts = new DeviceTargetSettings();
            ts.Set(CGConstants.TRG_BREAKPOINT_SIZE, 1);
            cg.Setup(ts);
            CompiledPOU pou = new CompiledPOU(s_signF, new SequenceStatement(new LabelStatement("L"), RIsAPlusOne(), new JumpStatement("L", null)));
            CodeAdapter adapter = new CodeAdapter(cg, s_signF, s_signG);
            adapter.Compile(pou, true);
            Assert.Equal(Hex(PROLOG + "8B4508 83C001 8945FC EBF5" + EPILOG), Code(pou.CompiledCode));
            Assert.Equal(new[] { 0x0A }, adapter.Breakpoints.GetByCodePosition(0x13).AssemblySuccessors);   // the label: mov eax,[ebp+8]
        }

        [Fact]
        public void RealSubtractionFromAGlobalKeepsTheOrder()
        {
            // x := gx - x, gx a REAL at 104h of data area 3: x is loaded and subtracted from gx (fsubr).
            VariableExpression gx = new VariableExpression("gx", TypeClass.Real, new DataLocation(3, 0x104, false));
            Assert.Equal(Hex(PROLOG +
                "D945F8 D82D04010000 D95DF8" +   // fld dword [ebp-8]; fsubr dword [104h]; fstp dword [ebp-8]
                EPILOG), Code(Compile(new ExpressionStatement(new AssignmentExpression(X(), new OperatorExpression(Operator.SUB, TypeClass.Real, gx, X())))).CompiledCode));
        }

        [Fact]
        public void LIntAdditionOfAGlobalCarriesIntoTheHighHalfInEcx()
        {
            // l := l + gl, gl a LINT at 108h of data area 3: the high halves are added in ECX, where l's is.
            VariableExpression gl = new VariableExpression("gl", TypeClass.LInt, new DataLocation(3, 0x108, false));
            Assert.Equal(Hex(PROLOG +
                "8B45F8 8B4DFC 030508010000 130D0C010000" +  // mov eax,[ebp-8]; mov ecx,[ebp-4]; add eax,[108h]; adc ecx,[10Ch]
                "8945F8 894DFC" + EPILOG), Code(Compile(new ExpressionStatement(new AssignmentExpression(L(),
                    new OperatorExpression(Operator.ADD, TypeClass.LInt, L(), gl)))).CompiledCode));
        }

        [Fact]
        public void LIntLiteralLoadsItsHighHalfIntoEcx()
        {
            // l := 5: the high half 0 goes to ECX, which the store writes to [ebp-4].
            Assert.Equal(Hex(PROLOG + "B805000000 33C9 8945F8 894DFC" + EPILOG),   // mov eax,5; xor ecx,ecx; mov [ebp-8],eax; mov [ebp-4],ecx
                Code(Compile(new ExpressionStatement(new AssignmentExpression(L(), new LiteralExpression(TypeClass.LInt, 5L)))).CompiledCode));
        }

        [Fact]
        public void SelOfAFalseSelectorGivesItsFirstInput()
        {
            // r := SEL(b, 2, 4), b a BOOL local at [EBP-8]: a TRUE selector jumps to IN1 (4), a FALSE one runs on into IN0 (2)
            // and jumps over IN1.
            VariableExpression b = new VariableExpression("b", TypeClass.Bool, new DataLocation(0, -8, true));
            byte[] by = Code(Compile(new ExpressionStatement(new AssignmentExpression(R(), new OperatorExpression(Operator.SEL, TypeClass.DInt, b, DInt(2), DInt(4))))).CompiledCode);
            Assert.Equal(Hex(PROLOG + "0FB645F8 A801 75"), by.Take(17).ToArray());    // movzx eax,byte [ebp-8]; test al,1; jnz
            Assert.Equal(Hex("B802000000 EB05"), by.Skip(18).Take(7).ToArray());       // mov eax,2; jmp over IN1
            Assert.Equal(Hex("B804000000 8945FC"), by.Skip(18 + by[17]).Take(8).ToArray());   // the jump's target: mov eax,4; mov [ebp-4],eax
        }

        [Fact]
        public void SubtractionWithTheDeeperOperandLeftKeepsTheOrder()
        {
            // r := (a + r) - a: the left operand goes through EDX and comes back to EAX before sub eax,edx.
            Assert.Equal(Hex(PROLOG +
                "8B45FC 8BD0 8B4508 03C2" +      // a + r: mov eax,[ebp-4]; mov edx,eax; mov eax,[ebp+8]; add eax,edx
                "8BD0 8B4508 92 2BC2 8945FC" +   // mov edx,eax; mov eax,[ebp+8]; xchg eax,edx; sub eax,edx; mov [ebp-4],eax
                EPILOG), Code(Compile(new ExpressionStatement(new AssignmentExpression(R(),
                    new OperatorExpression(Operator.SUB, TypeClass.DInt, new OperatorExpression(Operator.ADD, TypeClass.DInt, A(), R()), A())))).CompiledCode));
        }

        [Fact]
        public void NegatedRealIsCodedInlineAndTruncOfARealCallsTheTruncHelper()
        {
            // x := -x: fld dword [ebp-8]; fchs; fstp dword [ebp-8], no call of a runtime helper.
            ICodegenerator cg;
            CodeAdapter adapter;
            CompiledPOU pou = Compile(new ExpressionStatement(new AssignmentExpression(X(), new OperatorExpression(Operator.NEG, TypeClass.Real, X()))), false, out cg, out adapter);
            Assert.Equal(Hex(PROLOG + "D945F8 D9E0 D95DF8" + EPILOG), Code(pou.CompiledCode));
            string stFunction = null;
            TypeClass tcWith = TypeClass.bad;
            OperatorExpression neg = new OperatorExpression(Operator.NEG, TypeClass.Real, X());
            Assert.False(((ICodegenerator4)cg).NeedsExternalFunctionCall(neg, neg.Type, ref stFunction, ref tcWith));
            OperatorExpression trunc = new OperatorExpression(Operator.TRUNC, TypeClass.DInt, X());
            Assert.True(((ICodegenerator4)cg).NeedsExternalFunctionCall(trunc, trunc.Type, ref stFunction, ref tcWith));
            Assert.Equal(CGConstants.real32_trunc, stFunction);
        }

        [Fact]
        public void RealGeAndGtWithoutFpuCallTheirOwnHelpers()
        {
            // No FPU and no SSE2: x >= x calls real32_ge, x > x real32_gt.
            Platform.Start();
            ICodegenerator4 cg = (ICodegenerator4)ComponentManager.Singleton.CreateInstance(GUID_CODE386);
            DeviceTargetSettings ts = new DeviceTargetSettings();
            ts.Set(CGConstants.TRG_FPU, false);
            cg.Setup(ts);
            new CodeAdapter(cg, s_signF, s_signG).Compile(new CompiledPOU(s_signF, RIsAPlusOne()), true);
            string stFunction = null;
            TypeClass tcWith = TypeClass.bad;
            foreach (Operator o in new[] { Operator.cge, Operator.cgt })
            {
                OperatorExpression cmp = new OperatorExpression(o, TypeClass.Bool, X(), X());
                Assert.True(cg.NeedsExternalFunctionCall(cmp, cmp.Type, ref stFunction, ref tcWith));
                Assert.Equal(o == Operator.cge ? CGConstants.real32_ge : CGConstants.real32_gt, stFunction);
            }
        }

        [Fact]
        public void CompiledCodeSavedAndReadBackHoldsBytesAndRelocations()
        {
            ICompiledCode code = Compile(SmallFunction()).CompiledCode;
            MemoryStream ms = new MemoryStream();
            BinaryArchiveWriter writer = new BinaryArchiveWriter();
            writer.Initialize(ms, Encoding.UTF8);
            writer.Save((IArchivable)code);
            BinaryArchiveReader reader = new BinaryArchiveReader();
            reader.Initialize(new MemoryStream(ms.ToArray()));
            ICompiledCode loaded = (ICompiledCode)reader.Load();

            Assert.IsType<CompiledCode>(loaded);
            Assert.Equal(s_smallFunction, Code(loaded));
            Assert.Equal(new[] { RelocationList.CALL_AREA, 3 }, loaded.RelocationList.Areas);
            Assert.Equal(s_signG.Id, ((IDirectCallRelocation)loaded.RelocationList.GetRelocations(RelocationList.CALL_AREA).Single()).SignatureToCallId);
        }
    }
}
