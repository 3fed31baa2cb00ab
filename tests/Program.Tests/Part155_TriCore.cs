using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.CodeTriCore;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 155, the TriCore back end: created by its TypeGuid as the compiler does, set up with
    /// target settings and driven through the RISC front end's calls for a small function. The
    /// expected instruction words are encoded by hand from the TriCore instruction set; the code
    /// holds them low byte first.
    /// </summary>
    public class Part155_TriCore
    {
        private static readonly Guid GUID_TRICORE = new Guid("{E08C90CC-88B2-46a3-8363-4B2EC483F27E}");

        private static readonly CompiledPOU s_pou = new CompiledPOU(new Signature(1, "F", Operator.FUNCTION, 8), null);

        /// <summary>The back end behind a RISC front end, in the prolog of F (8 bytes of locals,
        /// the global data reached through A3).</summary>
        private static IRiscBackEnd6 BackEnd(out RiscFrontEnd fe)
        {
            Platform.Start();
            IRiscBackEnd6 be = (IRiscBackEnd6)ComponentManager.Singleton.CreateInstance(GUID_TRICORE);
            be.Setup(new DeviceTargetSettings());
            CodeAdapter adapter = new CodeAdapter(null);
            adapter.CurrentPOU = s_pou;
            fe = new RiscFrontEnd(be, adapter, adapter.Scope);
            be.GeneratePOUProlog(false, 8, 1, s_pou);
            return be;
        }

        private static void LoadA(IRiscBackEnd6 be, IRegister reg)
        {
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, -4, reg, 0);
        }

        /// <summary>r := a + 1; IF a > 10 THEN g := 0; END_IF; G(); with a at FP-4, r at FP-8, g at
        /// 100h of area 2 and G's address at 40h of area 1, as the front end calls the back end.</summary>
        private static ICompiledCode SmallFunction(out IRiscBackEnd6 be, out RiscFrontEnd fe)
        {
            be = BackEnd(out fe);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            LoadA(be, reg);
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, -8, reg, 0);
            be.FreeRegister(reg);

            // The back end has no compare and jump: the front end sets the condition and jumps on it.
            reg = be.AllocateRegister(TypeClass.DInt);
            LoadA(be, reg);
            Assert.False(be.CodeJump(Operator.GT, TypeClass.DInt, reg, 10, "END_IF"));
            Assert.True(be.CodeOperatorConst(Operator.GT, TypeClass.DInt, reg, 10, ref reg, false));
            be.CodeJump(reg, "END_IF", true);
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
            be.GeneratePOUEpilog(false, 8);
            return be.GenerateCode(s_pou);
        }

        private static byte[] Code(ICompiledCode code)
        {
            MemoryStream ms = new MemoryStream();
            code.GetCode(new BinaryWriter(ms));
            return ms.ToArray();
        }

        private static uint[] Words(byte[] by)
        {
            return Enumerable.Range(0, by.Length / 4).Select(i => BitConverter.ToUInt32(by, 4 * i)).ToArray();
        }

        // The platform's compiler is of version 3.5.4: D15 and A12..A15 are free registers, A3 is the
        // global data pointer that each global access loads (relocated); a label forgets it.
        private static readonly uint[] s_smallFunction =
        {
            0xE000A001, 0xFFF8AAD9,                 // mov.aa a14,a10; lea a10,[a10]-8
            0xFFFCEE19, 0xE0001E1B, 0xFFF8EE59,     // r := a + 1: ld.w d14,[a14]-4; addi d14,d14,1; st.w [a14]-8,d14
            0xFFFCEE19, 0xE280BE8B,                 // a > 10: ld.w d14,[a14]-4; ge d14,d14,11
            0x000E0EDF, 0x0000000D,                 // jeq d14,0,+14 halfwords (END_IF); nop
            0xE00000BB,                             // g := 0: mov.u d14,0
            0xF01000BB, 0xF0000F9B, 0x3630F001,     // mov.u d15,100h; addih d15,d15,0 (area 2); mov.a a3,d15
            0x00003E59,                             // st.w [a3],d14
            0xE00400BB, 0xE0000E9B, 0x3630E001,     // G(): mov.u d14,40h; addih d14,d14,0 (area 1); mov.a a3,d14
            0x00003F99, 0x0000000D, 0x00000F2D,     // ld.a a15,[a3]; nop; calli a15
            0x0008AAD9, 0x0180000D                  // lea a10,[a10]8; ret
        };

        [Fact]
        public void SmallFunctionGivesTheWordsOfTheInstructionSet()
        {
            IRiscBackEnd6 be;
            RiscFrontEnd fe;
            Assert.Equal(s_smallFunction, Words(Code(SmallFunction(out be, out fe))));
        }

        [Fact]
        public void ListingShowsTheInstructions()
        {
            IRiscBackEnd6 be;
            RiscFrontEnd fe;
            ICompiledCode code = SmallFunction(out be, out fe);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(code, 0x1000, sb));
            string stListing = sb.ToString();
            Assert.Contains("0000100C    E0001E1B:\tADDI\tD14, D14, 0x1", stListing);
            Assert.Contains("00001018    E280BE8B:\tGE\tD14, D14, 11", stListing);
            Assert.Contains("0000101C    000E0EDF:\tJEQ\tD14, 0, 0xE -> @ 0x1038", stListing);
            Assert.Contains("00001028    F01000BB:\tMOV.U\tD15, 0x100", stListing);
            Assert.Contains("00001030    3630F001:\tMOV.A\tGP, D15", stListing);
            Assert.Contains("0000104C    00000F2D:\tCALLI\tA15", stListing);
            Assert.Contains("00001054    0180000D:\tRET", stListing);
        }

        [Fact]
        public void FarJumpIsCodedLongAndNearOneShort()
        {
            // top: jeq over 9000 loads (beyond the 15 bit halfword range); j top; far: jne to near.
            RiscFrontEnd fe;
            IRiscBackEnd6 be = BackEnd(out fe);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.DefineLabel("top");
            be.CodeJump(reg, "far", true);
            for (int i = 0; i < 9000; i++)
                LoadA(be, reg);
            be.CodeJump("top");
            be.DefineLabel("far");
            be.CodeJump(reg, "near", false);
            be.DefineLabel("near");
            be.FreeRegister(reg);
            be.GeneratePOUEpilog(false, 8);
            IRiscCompiledCode2 code = (IRiscCompiledCode2)be.GenerateCode(s_pou);
            uint[] words = Words(Code(code));

            // j at 36016 back to top at 8: disp24 -18004 halfwords.
            Assert.Equal(0xB9ACFF1Du, words[36016 / 4]);
            // jne at 36024 to near at 36032: disp15 4 halfwords.
            Assert.Equal(0x80040EDFu, words[36024 / 4]);
            // The jeq at 8 can't reach far: the POU gets the error in its code.
            Assert.Contains(code.InstructionList, e => e.ErrorMessage != null && e.ErrorMessage.Contains("conditional jump to label 'far'"));
        }

        [Fact]
        public void RelocationChangesExactlyTheAddressOfArea2()
        {
            IRiscBackEnd6 be;
            RiscFrontEnd fe;
            ICompiledCode code = SmallFunction(out be, out fe);
            IRelocationList rl = code.RelocationList;
            Assert.Equal(new[] { 1, 2 }, rl.Areas);
            Assert.Equal(new[] { 40 }, rl.GetRelocations(2).Select(r => r.Offset));
            Assert.Equal(new[] { 56 }, rl.GetRelocations(1).Select(r => r.Offset));

            // Area 2 placed at 12345678h: the back end adds it to the constant of mov.u and addih.
            byte[] by = Code(code);
            MemoryStream ms = new MemoryStream((byte[])by.Clone());
            ((ICodeRelocater)be).DoRelocation(ms, 40, 0x12345678);
            byte[] byRelocated = ms.ToArray();
            Assert.Equal(new[] { 41, 42, 43, 45, 46, 47 }, Enumerable.Range(0, by.Length).Where(i => by[i] != byRelocated[i]));
            Assert.Equal(new uint[] { 0xF57780BB, 0xF1234F9B }, Words(byRelocated).Skip(10).Take(2));
        }

        [Fact]
        public void FixedAndHalfwordRegistersList()
        {
            Platform.Start();
            // mov d15,5 (16 bits) names the fixed register D15; mul.h e2,d1,d3ll,0 the lower halves of D3.
            StringBuilder sb = new StringBuilder();
            Assert.Equal(2, TriCoreDisassembler.DisassembleInstruction(0x05DA, 0, sb));
            Assert.Equal("16_MOV\tD15, 5", sb.ToString().TrimEnd());
            sb.Clear();
            Assert.Equal(4, TriCoreDisassembler.DisassembleInstruction(0x206831B3, 0, sb));
            Assert.StartsWith("MUL.H\tE2, D1, D3LL, ", sb.ToString());
        }

        [Fact]
        public void WordThatNoOpcodeMatchesListsAsUnknown()
        {
            // Op1 0x4B with op2 0xFF has no instruction.
            Platform.Start();
            StringBuilder sb = new StringBuilder();
            Assert.Equal(4, TriCoreDisassembler.DisassembleInstruction(0x0FF0004B, 0, sb));
            Assert.StartsWith("Unknown\t", sb.ToString());
        }
    }
}
