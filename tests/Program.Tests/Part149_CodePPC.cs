using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.CodePPC;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 149, the PowerPC back end: created by its TypeGuid as the compiler does, set up with target
    /// settings and driven through the RISC front end's calls. The expected words are encoded by hand
    /// from the PowerPC instruction set (big-endian unless the target says otherwise).
    /// </summary>
    public class Part149_CodePPC
    {
        private static readonly Guid GUID_PPC = new Guid("{F21EA3A3-23D3-4d1b-B90B-A65960403063}");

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

        /// <summary>The back end behind a RISC front end after the prolog of F (8 bytes of locals); data
        /// area 1 is global (r15 points to it at 8000h), area 2 is not.</summary>
        private static IRiscBackEnd6 BackEnd(DeviceTargetSettings settings, out CodeAdapter adapter, out CompiledPOU pou)
        {
            Platform.Start();
            IRiscBackEnd6 be = (IRiscBackEnd6)ComponentManager.Singleton.CreateInstance(GUID_PPC);
            be.Setup(settings);
            pou = new CompiledPOU(new Signature(1, "F", Operator.FUNCTION, 8), null);
            adapter = new CodeAdapter(null, pou.Signature);
            adapter.Areas.Add(new Area(1, AreaFlags.VG));
            adapter.Areas.Add(new Area(2, AreaFlags.None));
            adapter.CurrentPOU = pou;
            new RiscFrontEnd(be, adapter, adapter.Scope);
            be.GeneratePOUProlog(false, 8, 0, pou);
            return be;
        }

        private static ICompiledCode End(IRiscBackEnd6 be, CompiledPOU pou)
        {
            be.GeneratePOUEpilog(false, 8);
            return be.GenerateCode(pou);
        }

        /// <summary>r := a + 1; IF a > 10 THEN g := 0; END_IF; G(); with a at FP+8, r at FP+12, g at
        /// 100h of area 2 and G's address at 40h of area 1, as the front end calls the back end.</summary>
        private static ICompiledCode SmallFunction(DeviceTargetSettings settings, out IRiscBackEnd6 be, out CodeAdapter adapter)
        {
            CompiledPOU pou;
            be = BackEnd(settings, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, 12, reg, 0);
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
            regBase = be.GetGlobalDataPointer(TypeClass.DWord, 0x40, 1, out nOffset);
            be.CodeLoad(TypeClass.DWord, regBase, null, nOffset, reg, 0);
            be.CodeCall(reg, false);
            be.FreeRegister(reg);
            return End(be, pou);
        }

        private static readonly string[] s_smallFunction =
        {
            "7C0802A6", "95C1FFF8", "90010004", "7C2E0B78", "38210018", "BFA10000", // mflr r0; stwu r14,-8(r1); stw r0,4(r1); mr r14,r1; addi r1,r1,24; stmw r29,0(r1)
            "83AE0008", "3BBD0001", "93AE000C",             // r := a + 1: lwz r29,8(r14); addi r29,r29,1; stw r29,12(r14)
            "83AE0008", "2C1D000A", "40810014",             // IF a > 10: lwz r29,8(r14); cmpwi r29,10; ble +20 (END_IF)
            "3BA00000", "3E200000", "62310100", "93B10000", // g := 0: li r29,0; lis r17,0 (area 2); ori r17,r17,100h; stw r29,0(r17)
            "83AF8040", "7FA803A6", "4E800021",             // END_IF: G(): lwz r29,-7FC0h(r15) (= 40h); mtlr r29; blrl
            "BBA10000", "800E0004", "7C0803A6", "81CE0000", "3821FFE0", "4E800020" // lmw r29,0(r1); lwz r0,4(r14); mtlr r0; lwz r14,0(r14); addi r1,r1,-32; blr
        };

        [Fact]
        public void SmallFunctionGivesTheHandEncodedPowerPCCode()
        {
            IRiscBackEnd6 be;
            CodeAdapter adapter;
            Assert.Equal(Hex(string.Concat(s_smallFunction)), Code(SmallFunction(new DeviceTargetSettings(), out be, out adapter)));
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void LittleEndianTargetWritesEachWordLowByteFirst()
        {
            DeviceTargetSettings settings = new DeviceTargetSettings();
            settings.Set(CGConstants.TRG_MOTOROLABYTEORDER, false);
            IRiscBackEnd6 be;
            CodeAdapter adapter;
            byte[] expected = Hex(string.Concat(s_smallFunction.Select(st => st.Substring(6, 2) + st.Substring(4, 2) + st.Substring(2, 2) + st.Substring(0, 2))));
            Assert.Equal(expected, Code(SmallFunction(settings, out be, out adapter)));
        }

        [Fact]
        public void ListingShowsTheInstructionsOfTheSmallFunction()
        {
            IRiscBackEnd6 be;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(new DeviceTargetSettings(), out be, out adapter);
            StringWriter sw = new StringWriter();
            ((IRiscBackEndDisassembler)be).DisassembleCodeBuffer(new MemoryStream(Code(code)), new BreakpointList(new IBreakpoint[0]), null, sw);
            string[] lines = sw.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(s_smallFunction.Length, lines.Length);
            Assert.Equal("00000000    7C0802A6:\tmfspr\tr0, 256", lines[0]);
            Assert.Equal("00000004    95C1FFF8:\tstwu\tr14, -8(r1)", lines[1]);
            Assert.Equal("00000014    BFA10000:\tstmw\tr29, 0(r1)", lines[5]);
            Assert.Equal("00000018    83AE0008:\tlwz \tr29, 8(r14)", lines[6]);
            Assert.Equal("0000001C    3BBD0001:\taddi\tr29, r29, #1", lines[7]);
            Assert.Equal("00000028    2C1D000A:\tcmpi\t0, r29, #10", lines[10]);
            Assert.Equal("0000002C    40810014:\tbc\t0x4, 0x1, 0x40", lines[11]);
            Assert.Equal("00000034    3E200000:\taddis\tr17, r0, #0", lines[13]);
            Assert.Equal("00000048    4E800021:\tbclrl\t20, 0", lines[18]);
            Assert.Equal("00000060    4E800020:\tbclr\t20, 0", lines[24]);
        }

        [Fact]
        public void FarConditionalJumpIsCodedLongNearOneShortAndLabelsResolve()
        {
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(new DeviceTargetSettings(), out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.True(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 10, "FAR"));
            for (int i = 0; i < 8192; i++)
                Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.DefineLabel("FAR");
            Assert.True(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 10, "NEAR"));
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.DefineLabel("NEAR");
            be.CodeJump("FAR");
            be.FreeRegister(reg);
            byte[] code = Code(End(be, pou));

            // FAR lies 8000h bytes after the branch block at 20h, beyond bc's 16 bits: bgt +8 skips
            // b +8004h (from 24h to FAR at 8028h).
            Assert.Equal(Hex("41810008 48008004 3BBD0001"), code.Skip(0x20).Take(12).ToArray());
            // At FAR: cmpwi r29,10; ble +8 to NEAR at 8034h; addi; at NEAR: b -12 back to FAR.
            Assert.Equal(Hex("2C1D000A 40810008 3BBD0001 4BFFFFF4"), code.Skip(0x8028).Take(16).ToArray());
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void RelocationToTheDataBaseChangesOnlyTheRelocatedHalfwords()
        {
            IRiscBackEnd6 be;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(new DeviceTargetSettings(), out be, out adapter);
            Assert.Equal(new[] { 2 }, code.RelocationList.Areas);
            IRelocation reloc = Assert.Single(code.RelocationList.GetRelocations(2));
            Assert.Equal(0x34, reloc.Offset);

            MemoryStream ms = new MemoryStream(Code(code));
            ((ICodeRelocater)be).DoRelocation(ms, reloc.Offset, 0x12348000);
            // 100h + 12348000h = 12348100h: lis r17,1234h; ori r17,r17,8100h.
            byte[] expected = Hex(string.Concat(s_smallFunction));
            expected[0x36] = 0x12; expected[0x37] = 0x34;
            expected[0x3A] = 0x81;
            Assert.Equal(expected, ms.ToArray());
        }

        private static uint[] Words(byte[] by)
        {
            return Enumerable.Range(0, by.Length / 4).Select(i => (uint)(by[4 * i] << 24 | by[4 * i + 1] << 16 | by[4 * i + 2] << 8 | by[4 * i + 3])).ToArray();
        }

        [Fact]
        public void SwitchJumpsThroughTheCountRegisterAndKeepsTheReturnAddress()
        {
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(new DeviceTargetSettings(), out adapter, out pou);
            PPC ppc = (PPC)be;
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            IRiscJumpTable jt = ppc.CreateJumpTable(TypeClass.DInt, 0, 1);
            jt.AddLabel("CASE0", 0);
            jt.AddLabel("CASE1", 1);
            ppc.CodeJumpTable(reg, jt);
            be.DefineLabel("CASE0");
            be.DefineLabel("CASE1");
            be.FreeRegister(reg);
            uint[] words = Words(Code(End(be, pou)));

            // mtctr rX; bctr (4E800420): the link register keeps the caller's return address, so
            // the epilog's blr (4E800020) is the only branch to it.
            int i = Array.IndexOf(words, 0x4E800420u);
            Assert.True(i > 0);
            Assert.Equal(0x7C0903A6u, words[i - 1] & 0xFC1FFFFFu);
            Assert.Single(words, w => w == 0x4E800020u);
        }

        [Fact]
        public void ResetBitClearsOnlyThatBitOfTheRegister()
        {
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(new DeviceTargetSettings(), out adapter, out pou);
            IRegister cond = be.AllocateRegister(TypeClass.Bool);
            IRegister reg = be.AllocateRegister(TypeClass.DWord);
            ((PPC)be).CodeRegisterBitAccess(cond, reg, Access.ResetBit, 3);
            ((PPC)be).CodeRegisterBitAccess(cond, reg, Access.ResetBit, 20);
            uint[] words = Words(Code(End(be, pou)));

            // rlwinm r,r,0,29,27 and rlwinm r,r,0,12,10: masks of every bit but 3 and 20; andi. and
            // andis. would clear the other half of the register as well.
            uint uiReg = (uint)reg.Num;
            Assert.Contains(0x54000000u | uiReg << 21 | uiReg << 16 | 29u << 6 | 27u << 1, words);
            Assert.Contains(0x54000000u | uiReg << 21 | uiReg << 16 | 12u << 6 | 10u << 1, words);
        }

        [Fact]
        public void WordThatNoOpcodeMatchesListsAsIllegal()
        {
            StringBuilder sb = new StringBuilder();
            Assert.False(PPCDisassembler.DisassembleInstruction(0x00000000, 0, sb));
            Assert.Equal("Illegal Instruction", sb.ToString());

            IRiscBackEnd6 be;
            CodeAdapter adapter;
            SmallFunction(new DeviceTargetSettings(), out be, out adapter);
            StringWriter sw = new StringWriter();
            ((IRiscBackEndDisassembler)be).DisassembleCodeBuffer(new MemoryStream(Hex("04000000 4E800020")), new BreakpointList(new IBreakpoint[0]), null, sw);
            Assert.Equal(new[] { "00000000    04000000:\tIllegal Instruction", "INVALID INSTRUCTION!", "00000004    4E800020:\tbclr\t20, 0" },
                sw.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
