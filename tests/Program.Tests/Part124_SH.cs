using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.CodeSH;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 124, the SH back end: created by its TypeGuid as the compiler does, set up with target
    /// settings and driven through the RISC front end's calls. The expected halfwords are encoded by
    /// hand from the SH instruction set (little-endian unless the target says otherwise).
    /// </summary>
    public class Part124_SH
    {
        private static readonly Guid GUID_SH = new Guid("{210570D9-61E1-4054-970E-41D1A1FC86F2}");

        /// <summary>The bytes of 16-bit words (and 32-bit constants) written low byte first.</summary>
        private static byte[] LE(string st)
        {
            return st.Split(' ').SelectMany(w => Enumerable.Range(0, w.Length / 2).Reverse().Select(i => Convert.ToByte(w.Substring(2 * i, 2), 16))).ToArray();
        }

        private static byte[] Code(ICompiledCode code)
        {
            MemoryStream ms = new MemoryStream();
            code.GetCode(new BinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>The back end behind a RISC front end after the prolog of F (8 bytes of locals).</summary>
        private static IRiscBackEnd6 BackEnd(DeviceTargetSettings settings, out RiscFrontEnd fe, out CodeAdapter adapter, out CompiledPOU pou)
        {
            Platform.Start();
            IRiscBackEnd6 be = (IRiscBackEnd6)ComponentManager.Singleton.CreateInstance(GUID_SH);
            be.Setup(settings);
            pou = new CompiledPOU(new Signature(1, "F", Operator.FUNCTION, 8), null);
            adapter = new CodeAdapter(null, pou.Signature);
            adapter.Areas.Add(new Area(1, AreaFlags.VG));
            adapter.Areas.Add(new Area(2, AreaFlags.None));
            adapter.CurrentPOU = pou;
            fe = new RiscFrontEnd(be, adapter, adapter.Scope);
            be.GeneratePOUProlog(false, 8, 0, pou);
            return be;
        }

        /// <summary>IF reg &lt;= 10 THEN jump: SH compares no constant, so the front end loads it.</summary>
        private static void JumpIfAtMost10(IRiscBackEnd6 be, IRegister reg, IRegister reg10, string stLabel)
        {
            Assert.False(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 10, stLabel));
            Assert.True(be.CodeJump(Operator.LE, TypeClass.DInt, reg, reg10, stLabel));
        }

        /// <summary>r := a + 1; IF a > 10 THEN g := 0; END_IF; G(); with a at FP+8, r at FP+12, g at
        /// 100h of area 2 and G's address at 40h of area 1, as the front end calls the back end.</summary>
        private static ICompiledCode SmallFunction(out RiscFrontEnd fe, out CodeAdapter adapter, out CompiledPOU pou)
        {
            IRiscBackEnd6 be = BackEnd(new DeviceTargetSettings(), out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, 12, reg, 0);

            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            IRegister reg10 = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoadConstant(10, TypeClass.DInt, reg10);
            JumpIfAtMost10(be, reg, reg10, "END_IF");
            be.FreeRegister(reg10);
            be.CodeLoadConstant(0, TypeClass.DInt, reg);
            int nOffset;
            IRegister regBase = be.GetGlobalDataPointer(TypeClass.DInt, 0x100, 2, out nOffset);
            be.CodeStore(TypeClass.DInt, regBase, null, nOffset, reg, 0);
            be.DefineLabel("END_IF");

            regBase = be.GetGlobalDataPointer(TypeClass.DWord, 0x40, 1, out nOffset);
            be.CodeLoad(TypeClass.DWord, regBase, null, nOffset, reg, 0);
            be.CodeCall(reg, false);
            be.FreeRegister(reg);
            be.GeneratePOUEpilog(false, 8);
            return be.GenerateCode(pou);
        }

        private const string SMALL_FUNCTION =
            "4F22 2FE6 6EF3 7FF8 2F86 2F96 " +  // sts.l pr,@-r15; mov.l r14,@-r15; mov r15,r14; add #-8,r15; push r8, r9
            "E008 08EE 7801 E00C 0E86 " +       // r := a + 1: mov #8,r0; mov.l @(r0,r14),r8; add #1,r8; mov #12,r0; mov.l r8,@(r0,r14)
            "E008 08EE E90A 3983 8902 " +       // IF: load a; mov #10,r9; cmp/ge r8,r9 (T: a <= 10); bt END_IF (+4 from 1Eh+4)
            "E800 DC06 2C82 " +                 // g := 0: mov #0,r8; mov.l @(6,PC),r12 (3Ch: area 2 + 100h); mov.l r8,@r12
            "DC06 68C2 480B 0009 " +            // END_IF: G(): mov.l @(6,PC),r12 (40h: area 1 + 40h); mov.l @r12,r8; jsr @r8; nop
            "69F6 68F6 7F08 6EF6 4F26 000B 0009 " + // pop r9, r8; add #8,r15; pop r14; lds.l @r15+,pr; rts; nop
            "00000100 00000040";                // the constant table

        [Fact]
        public void SmallFunctionGivesTheHandEncodedSHCode()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            Assert.Equal(LE(SMALL_FUNCTION), Code(SmallFunction(out fe, out adapter, out pou)));
            Assert.Empty(adapter.Errors);
            Assert.Equal(12, pou.CodeGeneratorStackSize);
        }

        [Fact]
        public void ListingShowsTheInstructions()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            ICompiledCode code = SmallFunction(out fe, out adapter, out pou);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(code, 0x1000, sb));
            string stListing = sb.ToString();
            Assert.Contains("00001000    4F22:\tSTS.L\tPR, @-R15", stListing);
            Assert.Contains("00001006    7FF8:\tADD\t#0xF8, R15", stListing);
            Assert.Contains("0000100A    2F96:\tMOV.L\tR9, @-R15", stListing);
            Assert.Contains("0000100E    08EE:\tMOV.L\t@(R0, R14), R8", stListing);
            Assert.Contains("0000101C    3983:\tCMP/GE\tR8, R9", stListing);
            Assert.Contains("0000101E    8902:\tBT\t0x02  (@00001026)", stListing);
            Assert.Contains("00001022    DC06:\tMOV.L\t@(0x06, PC), R12 (@0000103C)", stListing);
            Assert.Contains("0000102A    480B:\tJSR\t@R8", stListing);
            Assert.Contains("00001038    000B:\tRTS", stListing);
            Assert.Contains("0000103C    00000100:\t256", stListing);
        }

        [Fact]
        public void FarJumpIsCodedLongNearOneShortAndLabelsResolve()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(new DeviceTargetSettings(), out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            IRegister reg10 = be.AllocateRegister(TypeClass.DInt);
            be.DefineLabel("top");
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            be.CodeLoadConstant(10, TypeClass.DInt, reg10);
            JumpIfAtMost10(be, reg, reg10, "FAR");
            for (int i = 0; i < 300; i++)
                be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false);
            be.DefineLabel("FAR");
            JumpIfAtMost10(be, reg, reg10, "NEAR");
            be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false);
            be.DefineLabel("NEAR");
            for (int i = 0; i < 1800; i++)
                be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false);
            be.CodeJump("top");
            be.FreeRegister(reg);
            be.FreeRegister(reg10);
            be.GeneratePOUEpilog(false, 8);
            byte[] by = Code(be.GenerateCode(pou));

            // FAR (626) is beyond bt's 8 bits from 20: bf +1 skips bra +600 and its nop.
            Assert.Equal(LE("3983 8B01 A12C 0009 7801"), by.Skip(18).Take(10).ToArray());
            // At FAR: cmp/ge r8,r9; bt +0 to NEAR at 632.
            Assert.Equal(LE("3983 8900 7801 7801"), by.Skip(626).Take(8).ToArray());
            // top (12) is beyond bra's 12 bits from 4232: mov.l @(4,PC),r0 (4252); braf r0; nop.
            Assert.Equal(LE("D004 0023 0009 69F6"), by.Skip(4232).Take(8).ToArray());
            // The offset in the constant table: 12 - (4234 + 4) = -4226.
            Assert.Equal(LE("FFFFEF7E"), by.Skip(4252).ToArray());
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void RelocationChangesExactlyTheAreaAddress()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            ICompiledCode code = SmallFunction(out fe, out adapter, out pou);
            IRelocationList rl = code.RelocationList;
            Assert.Equal(new[] { 60 }, rl.GetRelocations(2).Select(r => r.Offset));
            Assert.Equal(new[] { 64 }, rl.GetRelocations(1).Select(r => r.Offset));

            // The linker places area 2 at 12345678h: it adds the address to the relocated word.
            byte[] by = Code(code);
            byte[] byRelocated = (byte[])by.Clone();
            foreach (IRelocation r in rl.GetRelocations(2))
                BitConverter.GetBytes(BitConverter.ToUInt32(byRelocated, r.Offset) + 0x12345678u).CopyTo(byRelocated, r.Offset);
            Assert.Equal(new[] { 60, 61, 62, 63 }, Enumerable.Range(0, by.Length).Where(i => by[i] != byRelocated[i]));
            Assert.Equal(LE("12345778"), byRelocated.Skip(60).Take(4).ToArray());
        }

        /// <summary>x := SHL(x, n) and b := bit 3 of the byte at r8, on the CPU of the target.</summary>
        private static byte[] ShiftAndBitRead(string stCPU)
        {
            RiscFrontEnd fe;
            // After the prolog (12 bytes with the saves of r8 and r9).
            return Code(ShiftAndBitReadCode(stCPU, out fe)).Skip(12).ToArray();
        }

        private static ICompiledCode ShiftAndBitReadCode(string stCPU, out RiscFrontEnd fe)
        {
            DeviceTargetSettings settings = new DeviceTargetSettings();
            settings.Set("codegenerator\\CPU", stCPU);
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(settings, out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            IRegister regN = be.AllocateRegister(TypeClass.DInt);
            be.CodeOperator(Operator.SHL, TypeClass.DInt, reg, regN, ref reg);
            ((SH)be).CodeMemoryBitAccess(reg, regN, Access.Read, 3, TypeClass.Byte);
            be.FreeRegister(reg);
            be.FreeRegister(regN);
            be.GeneratePOUEpilog(false, 8);
            Assert.Empty(adapter.Errors);
            return be.GenerateCode(pou);
        }

        [Fact]
        public void SH2AShiftsInALoopAndReadsBitsWith32BitInstructions()
        {
            const string EPILOG = "69F6 68F6 7F08 6EF6 4F26 000B 0009";
            // SH-3: shld r9,r8; ldc r8,gbr; mov #0,r0; tst.b #8,@(r0,gbr); movt r0; xor #1,r0; mov r0,r9.
            Assert.Equal(LE("489D 481E E000 CC08 0029 CA01 6903 " + EPILOG), ShiftAndBitRead("SH-3"));
            // SH-2A has no shld: cmp/pl r9; bf end; shal r8; add #-1,r9; bra start; nop; then
            // bld.b #3,@(0,r8) (upper halfword first); movt r9.
            Assert.Equal(LE("4915 8B03 4820 79FF AFFA 0009 3839 3000 0929 " + EPILOG), ShiftAndBitRead("SH-2A"));
        }

        [Fact]
        public void ListingShowsRegisterShiftsOnTheRegisters()
        {
            Assert.Contains("489D:\tSHLD\tR9, R8", ShiftAndBitReadListing("SH-3"));
            Assert.Contains("4820:\tSHAL\tR8", ShiftAndBitReadListing("SH-2A"));
            StringBuilder sb = new StringBuilder();
            Assert.True(SHDisassembler.DisassembleInstruction(0x4821, 0, sb, SH_CPU.SH_3));
            Assert.Equal("SHAR\tR8", sb.ToString());
            foreach (var t in new[] { Tuple.Create(0x4800, "SHLL\tR8"), Tuple.Create(0x4829, "SHLR16\tR8"), Tuple.Create(0x4825, "ROTCR\tR8"), Tuple.Create(0x432C, "SHAD\tR2, R3") })
            {
                sb.Clear();
                Assert.True(SHDisassembler.DisassembleInstruction((ushort)t.Item1, 0, sb, SH_CPU.SH_3));
                Assert.Equal(t.Item2, sb.ToString());
            }
        }

        private static string ShiftAndBitReadListing(string stCPU)
        {
            RiscFrontEnd fe;
            ICompiledCode code = ShiftAndBitReadCode(stCPU, out fe);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(code, 0x1000, sb));
            return sb.ToString();
        }

        [Fact]
        public void AbsAndBoolNotWriteTheirResultIntoAnotherRegister()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(new DeviceTargetSettings(), out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            IRegister regDest = be.AllocateRegister(TypeClass.DInt);
            be.CodeOperator(Operator.ABS, TypeClass.DInt, reg, null, ref regDest);
            be.CodeOperator(Operator.BoolNot, TypeClass.Bool, reg, null, ref regDest);
            be.FreeRegister(reg);
            be.FreeRegister(regDest);
            be.GeneratePOUEpilog(false, 8);
            Assert.Empty(adapter.Errors);
            // ABS: mov r8,r9; cmp/pl r8; bt +0; neg r9,r9. NOT: mov #0,r0; cmp/hi r0,r8; movt r9;
            // tst r9,r9; movt r9.
            Assert.Equal(LE("6983 4815 8900 699B E000 3806 0929 2998 0929"), Code(be.GenerateCode(pou)).Skip(12).Take(18).ToArray());
        }

        [Fact]
        public void WordThatNoOpcodeMatchesListsAsUnknown()
        {
            StringBuilder sb = new StringBuilder();
            Assert.False(SHDisassembler.DisassembleInstruction(0xF0AD, 0, sb, SH_CPU.SH_3));
            Assert.Equal("???", sb.ToString());
            sb.Clear();
            Assert.True(SHDisassembler.DisassembleInstruction(0xF0AD, 0, sb, SH_CPU.SH_4));
            Assert.Equal("FCNVSD\tFPUL, FR0", sb.ToString());
        }

        [Fact]
        public void PCRelativeAddressesAlignThePCOnlyForLongwords()
        {
            // At 0x1002: MOV.W @(0,PC),R1 reads 0x1006; MOVA and MOV.L take the PC down to 0x1004.
            foreach (var t in new[] { Tuple.Create(0x9100, "MOV.W\t@(0x00, PC), R1  (0x00001006)"), Tuple.Create(0xC700, "MOVA\t@(0x00, PC), R0  (@00001004)"), Tuple.Create(0xD100, "MOV.L\t@(0x00, PC), R1 (@00001004)") })
            {
                StringBuilder sb = new StringBuilder();
                Assert.True(SHDisassembler.DisassembleInstruction((ushort)t.Item1, 0x1002, sb, SH_CPU.SH_3));
                Assert.Equal(t.Item2, sb.ToString());
            }
        }

        [Fact]
        public void GroupZeroWordThatNoOpcodeMatchesListsAsUnknown()
        {
            StringBuilder sb = new StringBuilder();
            foreach (int nWord in new[] { 0x0000, 0x0032, 0x080B })
            {
                sb.Clear();
                Assert.False(SHDisassembler.DisassembleInstruction((ushort)nWord, 0, sb, SH_CPU.SH_3));
                Assert.Equal("???", sb.ToString());
            }
            sb.Clear();
            Assert.True(SHDisassembler.DisassembleInstruction(0x0123, 0, sb, SH_CPU.SH_3));
            Assert.Equal("BRAF\tR1", sb.ToString());
        }
    }
}
