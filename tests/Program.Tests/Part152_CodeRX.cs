using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.CodeRX;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 152, the RX back end: created by its TypeGuid as the compiler does, set up with target
    /// settings and driven through the RISC front end's calls for a small function. The expected
    /// bytes are encoded by hand from the RX instruction set (little-endian).
    /// </summary>
    public class Part152_CodeRX
    {
        private static readonly Guid GUID_CODERX = new Guid("{6CBEEF4A-08EC-4110-828B-14BE8A10332D}");

        private static readonly CompiledPOU s_pou = new CompiledPOU(new Signature(1, "F", Operator.FUNCTION, 8), null);

        /// <summary>The back end behind a RISC front end, data area 1 global (R8 points to it), area 2 not.</summary>
        private static IRiscBackEnd6 BackEnd(out RiscFrontEnd fe, out CodeAdapter adapter)
        {
            Platform.Start();
            IRiscBackEnd6 be = (IRiscBackEnd6)ComponentManager.Singleton.CreateInstance(GUID_CODERX);
            be.Setup(new DeviceTargetSettings());
            adapter = new CodeAdapter(null);
            adapter.Areas.Add(new Area(1, AreaFlags.VG));
            adapter.Areas.Add(new Area(2, AreaFlags.None));
            fe = new RiscFrontEnd(be, adapter, adapter.Scope);
            be.GeneratePOUProlog(false, 4, 0, s_pou);
            return be;
        }

        private static void LoadA(IRiscBackEnd6 be, IRegister reg)
        {
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
        }

        /// <summary>r := a + 1; IF a > 10 THEN g := 0; END_IF; G(); with a at FP+8, r at FP+12, g at
        /// 100h of area 2 and G's address at 40h of area 1, as the front end calls the back end.</summary>
        private static ICompiledCode SmallFunction(out RiscFrontEnd fe, out CodeAdapter adapter)
        {
            IRiscBackEnd6 be = BackEnd(out fe, out adapter);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            LoadA(be, reg);
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, 12, reg, 0);
            be.FreeRegister(reg);

            reg = be.AllocateRegister(TypeClass.DInt);
            LoadA(be, reg);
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
            regBase = be.GetGlobalDataPointer(TypeClass.DWord, 0x40, 1, out nOffset);
            be.CodeLoad(TypeClass.DWord, regBase, null, nOffset, reg, 0);
            be.CodeCall(reg, false);
            be.FreeRegister(reg);
            be.GeneratePOUEpilog(false, 4);
            return be.GenerateCode(s_pou);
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

        private static readonly byte[] s_smallFunction = Hex(
            "7EA6 EF06 6040 7EAA" +         // push.l r6; mov.l r0,r6; sub #4,r0; push.l r10 (the used register)
            "ED6A02 621A E76A03" +          // r := a + 1: mov.l 8[r6],r10; add #1,r10; mov.l r10,12[r6]
            "ED6A02 61AA 2B0D" +            // IF a > 10: mov.l 8[r6],r10; cmp #10,r10; ble.b +13 (END_IF)
            "660A FB2200000000 E72A40" +    // g := 0: mov.l #0,r10; mov.l #area2,r2; mov.l r10,256[r2]
            "ED8A10 7F1A" +                 // G(): mov.l 64[r8],r10; jsr r10
            "7EBA 6240 7EB6 02");           // pop r10; add #4,r0; pop r6; rts

        [Fact]
        public void SmallFunctionGivesTheBytesOfTheInstructionSet()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            Assert.Equal(s_smallFunction, Code(SmallFunction(out fe, out adapter)));
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void ListingShowsTheInstructions()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out fe, out adapter);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(code, 0x1000, sb));
            string stListing = sb.ToString();
            Assert.Contains("00001000    7EA6             : PUSH.L   R6", stListing);
            Assert.Contains("00001002    EF06             : MOV.L    R0, R6", stListing);
            Assert.Contains("00001008    ED6A02           : MOV.L    0x8[R6], R10", stListing);
            Assert.Contains("0000100B    621A             : ADD      #1, R10", stListing);
            Assert.Contains("0000100D    E76A03           : MOV.L    R10, 0xC[R6]", stListing);
            Assert.Contains("00001015    2B0D             : BLE.B    13   (0x00001022)", stListing);
            Assert.Contains("00001019    FB2200000000     : MOV.L    #0, R2", stListing);
            Assert.Contains("00001025    7F1A             : JSR      R10", stListing);
            Assert.Contains("0000102D    02               : RTS", stListing);
        }

        [Fact]
        public void FarJumpIsCodedLongAndLabelsResolveToTheirOffsets()
        {
            // top: cmp; a far IF over 50 loads of 3 bytes; a jump back to top; END_IF.
            RiscFrontEnd fe;
            CodeAdapter adapter;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.DefineLabel("top");
            LoadA(be, reg);
            be.CodeJump(Operator.LE, TypeClass.DInt, reg, 10, "END_IF");
            for (int i = 0; i < 50; i++)
                LoadA(be, reg);
            be.CodeJump("top");
            be.DefineLabel("END_IF");
            be.FreeRegister(reg);
            be.GeneratePOUEpilog(false, 4);
            byte[] by = Code(be.GenerateCode(s_pou));

            // At 13 the inverted condition skips a bra.w of +156 (from 15 to END_IF at 171).
            Assert.Equal(Hex("2A05 389C00"), by.Skip(13).Take(5).ToArray());
            // At 168 bra.w -160 goes back to top at 8.
            Assert.Equal(Hex("3860FF"), by.Skip(168).Take(3).ToArray());
            Assert.Equal(Hex("ED6A02"), by.Skip(8).Take(3).ToArray());
            Assert.Equal(Hex("7EBA 6240 7EB6 02"), by.Skip(171).ToArray());
            Assert.Empty(adapter.Errors);
        }

        /// <summary>x := x XOR 5 on an LWORD in a register pair: the immediate form is coded once on each half and
        /// reported done, so the front end codes no register form after it (which would undo the XOR).</summary>
        [Fact]
        public void LWordXorWithAConstantIsCodedOnce()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter);
            IRegister reg = be.AllocateRegister(TypeClass.LWord);
            Assert.True(be.CodeOperatorConst(Operator.Xor, TypeClass.LWord, reg, 5, ref reg, false));
            be.FreeRegister(reg);
            be.GeneratePOUEpilog(false, 4);
            byte[] by = Code(be.GenerateCode(s_pou));
            Assert.Equal(Hex("FD74DA05 FD74DB00"), by.Skip(8).Take(8).ToArray());
        }

        /// <summary>A POU that uses the instance pointer (R9) and no other register saves and restores just R9.</summary>
        [Fact]
        public void PouThatUsesOnlyTheInstancePointerSavesIt()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter);
            Assert.NotNull(be.InstancePointer);
            be.GeneratePOUEpilog(false, 4);
            Assert.Equal(Hex("7EA6 EF06 6040 7EA9 7EB9 6240 7EB6 02"), Code(be.GenerateCode(s_pou)));
        }

        [Fact]
        public void RelocationChangesExactlyTheAreaAddress()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out fe, out adapter);
            IRelocationList rl = code.RelocationList;
            Assert.Equal(new[] { 2 }, rl.Areas);
            Assert.Equal(new[] { 27 }, rl.GetRelocations(2).Select(r => r.Offset));

            // The linker places area 2 at 12345678h: it adds the address to each relocated word.
            byte[] by = Code(code);
            byte[] byRelocated = (byte[])by.Clone();
            foreach (IRelocation r in rl.GetRelocations(2))
                BitConverter.GetBytes(BitConverter.ToUInt32(byRelocated, r.Offset) + 0x12345678u).CopyTo(byRelocated, r.Offset);
            Assert.Equal(new[] { 27, 28, 29, 30 }, Enumerable.Range(0, by.Length).Where(i => by[i] != byRelocated[i]));
            Assert.Equal(Hex("FB22 78563412"), byRelocated.Skip(25).Take(6).ToArray());
        }

        [Fact]
        public void BytesThatNoOpcodeMatchesListAsUnknown()
        {
            StringBuilder sb = new StringBuilder();
            Assert.False(RxDisassembler.DisassembleInstruction(new byte[] { 0x01 }, 0, false, sb));
            Assert.Equal("00000000    01               : ???", sb.ToString());
        }
    }
}
