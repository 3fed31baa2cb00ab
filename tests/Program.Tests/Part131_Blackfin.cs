using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 131, the Blackfin back end: created by its TypeGuid as the compiler does, set up with target
    /// settings and driven through the RISC front end's calls. The expected instruction words are encoded
    /// by hand from the Blackfin instruction set; in memory each 16 bit word is little-endian and a 32 bit
    /// instruction stores its high word first. Registers: R0-R7 = 0-7, P0-P5 = 8-13, SP = 14, FP = 15.
    /// The part has no disassembler: its listing gives the addresses and words.
    /// </summary>
    public class Part131_Blackfin
    {
        private static readonly Guid GUID_BLACKFIN = new Guid("{7F1E9CCC-40DA-460b-8FD1-71D896ED3B54}");

        /// <summary>The bytes of the instruction words ("E800 0002" is one 32 bit instruction).</summary>
        private static byte[] Words(string st)
        {
            return st.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(w => BitConverter.GetBytes(Convert.ToUInt16(w, 16))).ToArray();
        }

        private static byte[] Code(ICompiledCode code)
        {
            MemoryStream ms = new MemoryStream();
            code.GetCode(new BinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>The back end behind a RISC front end after the prolog of F (8 bytes of locals).</summary>
        private static IRiscBackEnd6 BackEnd(out RiscFrontEnd fe, out CodeAdapter adapter, out CompiledPOU pou, int nLocals = 8)
        {
            Platform.Start();
            IRiscBackEnd6 be = (IRiscBackEnd6)ComponentManager.Singleton.CreateInstance(GUID_BLACKFIN);
            be.Setup(new DeviceTargetSettings());
            pou = new CompiledPOU(new Signature(1, "F", Operator.FUNCTION, 8), null);
            adapter = new CodeAdapter(null, pou.Signature);
            adapter.CurrentPOU = pou;
            fe = new RiscFrontEnd(be, adapter, adapter.Scope);
            be.GeneratePOUProlog(false, nLocals, 0, pou);
            return be;
        }

        private static ICompiledCode End(IRiscBackEnd6 be, CompiledPOU pou)
        {
            be.GeneratePOUEpilog(false, 8);
            return be.GenerateCode(pou);
        }

        /// <summary>r := a + 1; IF a > 3 THEN g := 0; END_IF; G(); with a at FP+8, r at FP+12, g at 100h
        /// of area 2 and G's address at 40h of area 1, as the front end calls the back end.</summary>
        private static ICompiledCode SmallFunction(out RiscFrontEnd fe, out CodeAdapter adapter)
        {
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, 12, reg, 0);
            be.FreeRegister(reg);

            reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.True(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 3, "END_IF"));
            be.FreeRegister(reg);
            reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoadConstant(0, TypeClass.DInt, reg);
            int nOffset;
            IRegister regBase = be.GetGlobalDataPointer(TypeClass.DInt, 0x100, 2, out nOffset);
            be.CodeStore(TypeClass.DInt, regBase, null, nOffset, reg, 0);
            be.FreeRegister(reg);
            be.DefineLabel("END_IF");

            reg = be.AllocateRegister(TypeClass.Pointer);
            regBase = be.GetGlobalDataPointer(TypeClass.Pointer, 0x40, 1, out nOffset);
            be.CodeLoad(TypeClass.Pointer, regBase, null, nOffset, reg, 0);
            be.CodeCall(reg, false);
            be.FreeRegister(reg);
            return End(be, pou);
        }

        private const string SMALL_FUNCTION =
            "E800 0002 05FA " +           // LINK 8; [--SP] = (R7:7, P5:2)
            "A0BF 640F B0FF " +           // r := a + 1: R7 = [FP + 8]; R7 += 1; [FP + 12] = R7
            "A0BF 0D1F 1003 E200 0009 0000 " + // IF: R7 = [FP + 8]; CC = R7 <= 3; IF !CC JUMP +6; JUMP.L +18 (END_IF); NOP
            "6007 E10D 0100 E14D 0000 932F " + // g := 0: R7 = 0; P5.L = 100h; P5.H = 0 (area 2); [P5] = R7
            "E10D 0040 E14D 0000 916A 0062 " + // END_IF: P5.L = 40h; P5.H = 0 (area 1); P2 = [P5]; CALL (P2)
            "05BA AC78 E801 0000 0050";   // (R7:7, P5:2) = [SP++]; P0 = [FP + 4]; UNLINK; JUMP (P0)

        [Fact]
        public void SmallFunctionGivesTheHandEncodedBlackfinCode()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            Assert.Equal(Words(SMALL_FUNCTION), Code(SmallFunction(out fe, out adapter)));
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void ListingGivesEachInstructionAtItsAddress()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out fe, out adapter);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(code, 0x1000, sb));
            string[] lines = sb.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(22, lines.Length);
            Assert.Equal("00001000    E800 0002", lines[0]);
            Assert.Equal("00001004    05FA", lines[1]);
            Assert.Equal("00001012    E200 0009", lines[8]);
            Assert.Equal("00001038    0050", lines[21]);
        }

        /// <summary>A string constant lies in the code behind a jump over it: JUMP.S for a short one,
        /// JUMP.L beyond its 4 KB; a jump back to a label gets a negative distance.</summary>
        [Fact]
        public void JumpOverFarStringIsCodedLongNearOneShortAndLabelsResolve()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter, out pou);
            be.DefineLabel("TOP");
            IRegister reg = be.AllocateRegister(TypeClass.Pointer);
            be.CodeLoadConstant("AB", TypeClass.String, reg);
            be.CodeLoadConstant(new string('x', 5000), TypeClass.String, reg);
            be.FreeRegister(reg);
            be.CodeJump("TOP");
            byte[] code = Code(End(be, pou));

            // R7 = RETS; P2 = 2 (Z); CALL (PC + P2); P2 = RETS; P2 += 6; JUMP.S +6; "AB\0" and a pad byte; RETS = R7.
            Assert.Equal(Words("313F E18A 0002 0072 3317 6C32 2003 4241 0000 383F"), code.Skip(6).Take(20).ToArray());
            // The same with P2 += 8 and JUMP.L +5008 (2504 words) over 5004 bytes.
            Assert.Equal(Words("313F E18A 0002 0072 3317 6C42 E200 09C8"), code.Skip(26).Take(16).ToArray());
            Assert.Equal(Words("383F"), code.Skip(42 + 5004).Take(2).ToArray());
            // JUMP.L from 5048 back to TOP at 6: -5042 bytes = -2521 words (FFF627h); NOP.
            Assert.Equal(Words("E2FF F627 0000"), code.Skip(5048).Take(6).ToArray());
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void RelocationChangesOnlyTheImmediatesOfTheBaseLoad()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out fe, out adapter);
            Assert.Equal(0x1C, Assert.Single(code.RelocationList.GetRelocations(2)).Offset);
            int nOffset = Assert.Single(code.RelocationList.GetRelocations(1)).Offset;
            Assert.Equal(0x26, nOffset);

            IRiscBackEnd6 be = (IRiscBackEnd6)ComponentManager.Singleton.CreateInstance(GUID_BLACKFIN);
            MemoryStream ms = new MemoryStream(Code(code));
            ((ICodeRelocater)be).DoRelocation(ms, nOffset, 0x12348000);
            // 40h + 12348000h: P5.L = 8040h; P5.H = 1234h.
            byte[] expected = Words(SMALL_FUNCTION);
            expected[0x27] = 0x80;
            expected[0x2A] = 0x34; expected[0x2B] = 0x12;
            Assert.Equal(expected, ms.ToArray());
        }

        /// <summary>The code generator's stack size counts the registers the epilog saves (R7 and P5 to P2:
        /// 20 bytes); a function with locals beyond the 256 KB of LINK pushes RETS and FP by hand, which the
        /// UNLINK of the epilog takes back, and compiles without an internal error.</summary>
        [Fact]
        public void TheCodeGeneratorStackCountsSavedRegistersAndAManualLink()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            SmallFunction(out fe, out adapter);
            Assert.Equal(20, ((CompiledPOU)adapter.CurrentPOU).CodeGeneratorStackSize);

            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter, out pou, 0x50000);
            be.GeneratePOUEpilog(false, 0x50000);
            Assert.Empty(adapter.Errors);
        }

        /// <summary>P registers shifted left by one: Pd = Ps + Ps (0101 101 d s s).</summary>
        [Fact]
        public void ShiftLeftByOneOfAPointerRegisterSetsTheDestination()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter, out pou);
            IRegister regA = be.AllocateRegister(TypeClass.Pointer);
            IRegister regDest = be.AllocateRegister(TypeClass.Pointer);
            Assert.True(be.CodeOperatorConst(Operator.SHL, TypeClass.Pointer, regA, 1, ref regDest, false));
            Assert.Equal(Words((0x5A00 | (regDest.Num % 8) << 6 | (regA.Num % 8) << 3 | regA.Num % 8).ToString("X4")), Code(End(be, pou)).Skip(6).Take(2).ToArray());
        }

        /// <summary>The compare takes a constant of 3 bits only (-4 to 3); for a greater one the back end
        /// codes nothing and leaves the jump to the front end.</summary>
        [Fact]
        public void CompareJumpWithAConstantBeyondThreeBitsIsLeftToTheFrontEnd()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            Assert.False(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 4, "L"));
            Assert.True(be.CodeJump(Operator.GT, TypeClass.DInt, reg, -4, "L"));
            be.FreeRegister(reg);
            be.DefineLabel("L");
            // [--SP] = (R7:7); CC = R7 <= -4 (imm3 100b); GT takes the negated CC: IF CC JUMP +6 over the
            // JUMP.L +6 (to L); NOP.
            Assert.Equal(Words("E800 0002 0578 0D27 1803 E200 0003 0000"), Code(End(be, pou)).Take(16).ToArray());
        }
    }
}
