using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.CodeCortexM3;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 101, the Cortex-M3 back end: created by its TypeGuid as the compiler does, set up with
    /// target settings and driven through the RISC front end's calls. The expected bytes are encoded
    /// by hand from the Thumb-2 instruction set (each halfword little-endian, a 32-bit instruction's
    /// first halfword first).
    /// </summary>
    public class Part101_CodeCortexM3
    {
        private static readonly Guid GUID_CORTEXM3 = new Guid("{66F31C7B-3DF3-4493-9C8C-546FC2F5FBF6}");

        private static readonly Signature s_signF = new Signature(1, "F", Operator.FUNCTION, 8);
        private const int SIGN_G = 2;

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

        /// <summary>The back end behind a RISC front end, after the prolog of F (8 bytes of locals).</summary>
        private static IRiscBackEnd6 BackEnd(out RiscFrontEnd fe, out CompiledPOU pou)
        {
            Platform.Start();
            IRiscBackEnd6 be = (IRiscBackEnd6)ComponentManager.Singleton.CreateInstance(GUID_CORTEXM3);
            be.Setup(new DeviceTargetSettings());
            CodeAdapter adapter = new CodeAdapter(null, s_signF);
            pou = new CompiledPOU(s_signF, null);
            adapter.CurrentPOU = pou;
            fe = new RiscFrontEnd(be, adapter, adapter.Scope);
            be.GeneratePOUProlog(false, 8, 0, pou);
            return be;
        }

        private static ICompiledCode End(IRiscBackEnd6 be, CompiledPOU pou)
        {
            be.GeneratePOUEpilog(false, 8);
            return be.GenerateCode(pou);
        }

        /// <summary>r := a + 1; IF a > 10 THEN g := 0; END_IF; G(); with a at FP+8, r at FP-4, g at
        /// 100h of data area 2 and G called directly, as the front end calls the back end.</summary>
        private static ICompiledCode SmallFunction(out IRiscBackEnd6 be, out RiscFrontEnd fe)
        {
            CompiledPOU pou;
            be = BackEnd(out fe, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, -4, reg, 0);
            be.FreeRegister(reg);

            reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.True(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 10, "END_IF"));
            be.FreeRegister(reg);
            reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoadConstant(0, TypeClass.DInt, reg);
            int nOffset;
            IRegister regBase = be.GetGlobalDataPointer(TypeClass.DInt, 0x100, 2, out nOffset);
            be.CodeStore(TypeClass.DInt, regBase, null, nOffset, reg, 0);
            be.FreeRegister(reg);
            be.DefineLabel("END_IF");

            reg = be.AllocateRegister(TypeClass.DWord);
            ((IRiscBackEndDirectCall)be).CodeGenerateAbsoluteCallRelocation(reg, SIGN_G);
            be.CodeCall(reg, false);
            be.FreeRegister(reg);
            return End(be, pou);
        }

        private static readonly byte[] s_smallFunction = Hex(
            "0EF2010E 80B5 6F46 ADF2080D 10B4" +  // addw lr,lr,#1; push {r7,lr}; mov r7,sp; subw sp,sp,#8; push {r4}
            "BC68 0134 47F8044C" +                // r := a + 1: ldr r4,[r7,#8]; adds r4,#1; str r4,[r7,#-4]
            "BC68 0A2C 02DD" +                    // IF a > 10: ldr r4,[r7,#8]; cmp r4,#10; ble END_IF (+4)
            "0024 054E 3460" +                    // g := 0: movs r4,#0; ldr r6,[pc,#20] (=@52); str r4,[r6]
            "034C A047" +                         // END_IF: G(): ldr r4,[pc,#12] (=@48); blx r4
            "10BC 0DF2080D 80BD" +                // pop {r4}; addw sp,sp,#8; pop {r7,pc}
            "0000 01000000 00010000");            // constant table: pad, G (relocated), 100h (relocated)

        [Fact]
        public void SmallFunctionGivesTheHandEncodedThumb2Code()
        {
            IRiscBackEnd6 be;
            RiscFrontEnd fe;
            Assert.Equal(s_smallFunction, Code(SmallFunction(out be, out fe)));
        }

        [Fact]
        public void ListingShowsTheInstructionsOfTheSmallFunction()
        {
            IRiscBackEnd6 be;
            RiscFrontEnd fe;
            ICompiledCode code = SmallFunction(out be, out fe);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(code, 0, sb));
            string[] instructions = sb.ToString().Split('\n').Where(st => st.Contains('\t')).Select(st => st.Substring(st.IndexOf('\t') + 1).TrimEnd()).ToArray();
            Assert.Equal(new[]
            {
                "ADD     LR, LR, #1", "PUSH    {R7,LR}", "MOV     R7, SP", "SUB     SP, SP, #8", "PUSH    {R4}",
                "LDR     R4, [R7, #8]", "ADD     R4, #1", "STR     R4, [R7, #-0x0004]",
                "LDR     R4, [R7, #8]", "CMP     R4, #10", "BLE     4 (0x00000022)",
                "MOV     R4, #0", "LDR     R6, [PC, #20] (0x00000034)", "STR     R4, [R6, #0]",
                "LDR     R4, [PC, #12] (0x00000030)", "BLX     R4",
                "POP     {R4}", "ADD     SP, SP, #8", "POP     {R7,PC}"
            }, instructions);
            // The constant table lists G's address (to be relocated) and that of g.
            Assert.Contains("00000030    0x00000001", sb.ToString());
            Assert.Contains("00000034    0x00000100", sb.ToString());
        }

        [Fact]
        public void ConditionalJumpBeyondTheShortRangeIsCodedLongANearOneShort()
        {
            RiscFrontEnd fe;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.True(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 10, "FAR"));
            for (int i = 0; i < 128; i++)
                Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.DefineLabel("FAR");
            Assert.True(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 10, "NEAR"));
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.DefineLabel("NEAR");
            be.FreeRegister(reg);
            byte[] code = Code(End(be, pou));

            // The first jump at 18 ends at 22; FAR lies at 22 + 128 * 2 = 278, 256 bytes on, beyond the
            // 16-bit BLE's 254: ble.w, S:J2:J1:imm6:imm11 = 128 halfwords, cond LE (1101).
            Assert.Equal(Hex("40F3 8080"), code.Skip(18).Take(4).ToArray());
            // At FAR: cmp r4,#10, then a ble of 16 bits at 280 to NEAR at 284 (PC 284 + 0).
            Assert.Equal(Hex("0A2C 00DD 0134 10BC"), code.Skip(278).Take(8).ToArray());
        }

        [Fact]
        public void RelocationToTheDataBaseChangesOnlyTheRelocatedWord()
        {
            IRiscBackEnd6 be;
            RiscFrontEnd fe;
            ICompiledCode code = SmallFunction(out be, out fe);
            IRelocation[] data = code.RelocationList.GetRelocations(2);
            IRelocation[] calls = code.RelocationList.GetRelocations(RelocationList.CALL_AREA);
            Assert.Equal(new[] { 52 }, data.Select(r => r.Offset));
            Assert.Equal(48, Assert.IsAssignableFrom<IDirectCallRelocation>(Assert.Single(calls)).Offset);
            Assert.Equal(SIGN_G, ((IDirectCallRelocation)calls[0]).SignatureToCallId);

            MemoryStream ms = new MemoryStream(Code(code));
            ((ICodeRelocater2)be).DoRelocation(ms, data[0], 0x20000000);
            byte[] expected = (byte[])s_smallFunction.Clone();
            expected[55] = 0x20;
            Assert.Equal(expected, ms.ToArray());
        }

        /// <summary>The instructions of the listing, without addresses and code bytes.</summary>
        private static string[] Instructions(RiscFrontEnd fe, ICompiledCode code)
        {
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(code, 0, sb));
            return sb.ToString().Split('\n').Where(st => st.Contains('\t')).Select(st => st.Substring(st.IndexOf('\t') + 1).TrimEnd()).ToArray();
        }

        [Fact]
        public void JumpTableSlotsOfOneLabelAllLeadToIt()
        {
            RiscFrontEnd fe;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out pou);
            CodeCortexM3 cortex = (CodeCortexM3)be;
            IRiscJumpTable jt = cortex.CreateJumpTable(TypeClass.DInt, 0, 2);
            jt.AddLabel("CASE_0_2", 0);
            jt.AddLabel("CASE_1", 1);
            jt.AddLabel("CASE_0_2", 2);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            cortex.CodeJumpTable(reg, jt);
            be.DefineLabel("CASE_0_2");
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.DefineLabel("CASE_1");
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, -4, reg, 0);
            be.FreeRegister(reg);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(End(be, pou), 0, sb));
            // The table at 1Ch: slots 0 and 2 lead to CASE_0_2 at 36h, slot 1 to CASE_1 at 38h.
            Assert.Contains("0000001C\t0000001A\t(@00000036)\r\n00000020\t0000001C\t(@00000038)\r\n00000024\t0000001A\t(@00000036)", sb.ToString());
        }

        [Fact]
        public void BreakpointOnAJumpGoesOnAtItsLabel()
        {
            RiscFrontEnd fe;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out pou);
            CodeCortexM3 cortex = (CodeCortexM3)be;
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            JumpStatement jumpNear = new JumpStatement("NEAR", null);
            cortex.DefineBreakpoint(jumpNear);
            be.CodeJump("NEAR");
            be.CodeLoadConstant(0, TypeClass.DInt, reg);
            be.DefineLabel("NEAR");
            JumpStatement jumpFar = new JumpStatement("FAR", null);
            cortex.DefineBreakpoint(jumpFar);
            be.CodeJump("FAR");
            for (int i = 0; i < 1100; i++)
                be.CodeLoadConstant(0, TypeClass.DInt, reg);
            be.DefineLabel("FAR");
            be.FreeRegister(reg);
            End(be, pou);
            // A 2-byte B over a 2-byte movs, and a 4-byte B over 1100 of them: the label lies after the jump's end.
            Assert.Equal(new[] { jumpNear.Breakpoint.Offset + 2 + 2 }, jumpNear.Breakpoint.AssemblySuccessors);
            Assert.Equal(new[] { jumpFar.Breakpoint.Offset + 4 + 2200 }, jumpFar.Breakpoint.AssemblySuccessors);
        }

        [Fact]
        public void NegOfALintBorrowsFromTheHighWord()
        {
            RiscFrontEnd fe;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.LInt);
            IRegister regDest = be.AllocateRegister(TypeClass.LInt);
            be.CodeOperator(Operator.Neg, TypeClass.LInt, reg, null, ref regDest);
            be.FreeRegister(reg);
            be.FreeRegister(regDest);
            // R1:R2 := -(R4:R5); the low word's borrow reaches the high word through the carry.
            Assert.Equal(new[] { "RSBS    R1, R4, #0", "MVN     R2, R5", "ADC     R2, R2, #0" },
                Instructions(fe, End(be, pou)).Skip(5).Take(3));
        }

        [Fact]
        public void LongBranchesListTheirTargets()
        {
            RiscFrontEnd fe;
            CompiledPOU pou;
            CodeCortexM3 cortex = (CodeCortexM3)BackEnd(out fe, out pou);
            // B by 4 MB: S 0, I1 0, I2 1, so J1 = NOT(I1 XOR S) = 1 and J2 = 0.
            uint uiB = cortex.MakeBranchInstruction(Condition.AL, 0x400000, false);
            Assert.Equal(0xF000B000u, uiB);
            StringBuilder sb = new StringBuilder();
            Assert.True(Disassembler32.DisassembleInstruction(uiB, 0x100, sb));
            Assert.Equal("B       4194304 (0x00400104)", sb.ToString());
            // BNE.W back to itself: S, J1 and J2 set, imm6 3Fh, imm11 7FEh.
            uint uiBne = cortex.MakeBranchInstruction(Condition.NE, -4, false);
            Assert.Equal(0xF47FAFFEu, uiBne);
            sb.Clear();
            Assert.True(Disassembler32.DisassembleInstruction(uiBne, 0x100, sb));
            Assert.Equal("BNE     -4 (0x00000100)", sb.ToString());
        }

        [Fact]
        public void AbsIntoAnotherRegisterKeepsANonNegativeValue()
        {
            RiscFrontEnd fe;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            IRegister regDest = be.AllocateRegister(TypeClass.DInt);
            be.CodeOperator(Operator.Abs, TypeClass.DInt, reg, null, ref regDest);
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, -4, regDest, 0);
            be.FreeRegister(reg);
            be.FreeRegister(regDest);
            // The value is copied first, so a non-negative one, which skips the negation, is kept.
            Assert.Equal(new[]
            {
                "LDR     R4, [R7, #8]", "MOV     R5, R4", "CMP     R4, #0", "BGE     2 (0x0000001A)",
                "RSB     R5, R4, #0", "STR     R5, [R7, #-0x0004]"
            }, Instructions(fe, End(be, pou)).Skip(5).Take(6));
        }

        [Fact]
        public void WordsThatNoOpcodeMatchesListAsUnknown()
        {
            StringBuilder sb = new StringBuilder();
            // 16 bits: 1101 1110 (the undefined condition of the conditional branch).
            Assert.False(Disassembler16.DisassembleInstruction(0xDE00, 0, sb));
            Assert.Equal("???", sb.ToString());
            // 32 bits: a word whose first halfword doesn't start with 111 (no Thumb-2 instruction).
            sb.Clear();
            Assert.False(Disassembler32.DisassembleInstruction(0x40004000, 0, sb));
            Assert.Equal("???", sb.ToString());
        }
    }
}
