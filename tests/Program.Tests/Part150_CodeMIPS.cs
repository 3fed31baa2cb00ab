using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.CodeMIPS;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 150, the MIPS back end: created by its TypeGuid as the compiler does, set up with target
    /// settings and driven through the RISC front end's calls. The expected words are encoded by hand
    /// from the MIPS I instruction set (little-endian).
    /// </summary>
    public class Part150_CodeMIPS
    {
        private static readonly Guid GUID_MIPS = new Guid("{7661791D-5708-436a-8F06-8069CD7D8FA6}");
        private const int SIGN_G = 2;

        private static byte[] Words(params uint[] words)
        {
            return words.SelectMany(BitConverter.GetBytes).ToArray();
        }

        private static byte[] Code(ICompiledCode code)
        {
            MemoryStream ms = new MemoryStream();
            code.GetCode(new BinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>The back end behind a RISC front end after the prolog of F (8 bytes of locals); data
        /// area 1 is global ($16 points 8000h into it), area 2 is not.</summary>
        private static IRiscBackEnd6 BackEnd(out RiscFrontEnd fe, out CodeAdapter adapter, out CompiledPOU pou)
        {
            Platform.Start();
            IRiscBackEnd6 be = (IRiscBackEnd6)ComponentManager.Singleton.CreateInstance(GUID_MIPS);
            be.Setup(new DeviceTargetSettings());
            pou = new CompiledPOU(new Signature(1, "F", Operator.FUNCTION, 8), null);
            adapter = new CodeAdapter(null, pou.Signature);
            adapter.Areas.Add(new Area(1, AreaFlags.VG));
            adapter.Areas.Add(new Area(2, AreaFlags.None));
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
        /// 100h of area 2 and G called directly, as the front end calls the back end (MIPS compares
        /// no register with a constant in its jumps: the front end computes the condition).</summary>
        private static ICompiledCode SmallFunction(out IRiscBackEnd6 be, out RiscFrontEnd fe, out CodeAdapter adapter)
        {
            CompiledPOU pou;
            be = BackEnd(out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, -4, reg, 0);
            be.FreeRegister(reg);

            reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            Assert.False(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 10, "END_IF"));
            IRegister cond = be.AllocateRegister(TypeClass.Bool);
            Assert.True(be.CodeOperatorConst(Operator.GT, TypeClass.DInt, reg, 10, ref cond, false));
            be.FreeRegister(reg);
            be.CodeJump(cond, "END_IF", true);
            be.FreeRegister(cond);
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

        private static readonly uint[] s_smallFunction =
        {
            0x27BDFFE8, 0xAFBF0014, 0xAFBE0010, 0x27BE0010, // addiu $sp,$sp,-24; sw $ra,20($sp); sw $fp,16($sp); addiu $fp,$sp,16
            0xAFB20000, 0xAFB30004,                         // sw $18,0($sp); sw $19,4($sp) (the used registers)
            0x8FD20008, 0x26520001, 0xAFD2FFFC,             // r := a + 1: lw $18,8($fp); addiu $18,$18,1; sw $18,-4($fp)
            0x8FD20008, 0x2A53000B, 0x3A730001,             // IF a > 10: lw $18,8($fp); slti $19,$18,11; xori $19,$19,1
            0x12600005, 0x00000000,                         // beq $19,$0,+5 (END_IF); nop
            0x00009025, 0x3C190000, 0x37390100, 0xAF320000, // g := 0: or $18,$0,$0; lui $25,0 (area 2); ori $25,$25,100h; sw $18,0($25)
            0x3C120000, 0x36520000, 0x0240F809, 0x00000000, // END_IF: G(): lui $18,0; ori $18,$18,0 (G); jalr $ra,$18; nop
            0x8FB20000, 0x8FB30004, 0x8FDF0004, 0x8FDE0000, // lw $18,0($sp); lw $19,4($sp); lw $ra,4($fp); lw $fp,0($fp)
            0x03E00008, 0x27BD0018                          // jr $ra; addiu $sp,$sp,24
        };

        [Fact]
        public void SmallFunctionGivesTheHandEncodedMIPSCode()
        {
            IRiscBackEnd6 be;
            RiscFrontEnd fe;
            CodeAdapter adapter;
            Assert.Equal(Words(s_smallFunction), Code(SmallFunction(out be, out fe, out adapter)));
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void ListingShowsTheInstructionsOfTheSmallFunction()
        {
            IRiscBackEnd6 be;
            RiscFrontEnd fe;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out be, out fe, out adapter);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(code, 0, sb));
            string[] lines = sb.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(s_smallFunction.Length, lines.Length);
            Assert.Equal("00000000    27BDFFE8:\tADDIU  \t$sp, $sp, -24", lines[0]);
            Assert.Equal("00000018    8FD20008:\tLW     \t$18, 0x8($fp)", lines[6]);
            Assert.Equal("00000028    2A53000B:\tSLTI   \t$19, $18, 11", lines[10]);
            Assert.Equal("00000030    12600005:\tBEQ    \t$19, $zero, 0x48", lines[12]);
            Assert.Equal("00000034    00000000:\tNOP", lines[13]);
            Assert.Equal("0000003C    3C190000:\tLUI    \t$gp, 0x0", lines[15]);
            Assert.Equal("00000050    0240F809:\tJALR   \t$ra, $18", lines[20]);
            Assert.Equal("00000068    03E00008:\tJR     \t$ra", lines[26]);
        }

        [Fact]
        public void FarJumpIsCodedLongNearOneShortAndLabelsResolve()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            be.CodeJump(reg, "FAR", true);
            for (int i = 0; i < 32767; i++)
                Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.DefineLabel("FAR");
            be.CodeJump(reg, "NEAR", true);
            Assert.True(be.CodeOperatorConst(Operator.ADD, TypeClass.DInt, reg, 1, ref reg, false));
            be.DefineLabel("NEAR");
            be.FreeRegister(reg);
            byte[] code = Code(End(be, pou));

            // FAR lies 32768 words after the branch's delay slot at 1Ch, beyond the 16 bits of beq: bne
            // skips 11 words to 48h over the long jump, which adds 20018h to the link address 2Ch
            // (after bgezal's delay slot) and jumps to FAR at 20044h.
            Assert.Equal(Words(0x1640000B, 0, 0x03E07825, 0x04110000, 0, 0x03E0C025, 0x01E0F825,
                0x3C0F0002, 0x35EF0018, 0x030F7821, 0x01E00008, 0), code.Skip(0x18).Take(48).ToArray());
            // At FAR: beq $18,$0,+2 to NEAR at 20050h; nop; addiu.
            Assert.Equal(Words(0x12400002, 0, 0x26520001), code.Skip(0x20044).Take(12).ToArray());
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void RelocationsChangeOnlyTheirLuiAndOriHalves()
        {
            IRiscBackEnd6 be;
            RiscFrontEnd fe;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out be, out fe, out adapter);
            IRelocation data = Assert.Single(code.RelocationList.GetRelocations(2));
            IRelocation call = Assert.Single(code.RelocationList.GetRelocations(RelocationList.CALL_AREA));
            Assert.Equal(0x3C, data.Offset);
            Assert.Equal(0x48, call.Offset);
            Assert.Equal(SIGN_G, ((IDirectCallRelocation)call).SignatureToCallId);

            MemoryStream ms = new MemoryStream(Code(code));
            ((ICodeRelocater2)be).DoRelocation(ms, data, 0x12348000);
            ((ICodeRelocater2)be).DoRelocation(ms, call, 0x00401230);
            uint[] expected = (uint[])s_smallFunction.Clone();
            expected[15] = 0x3C191234; expected[16] = 0x37398100; // 100h + 12348000h
            expected[18] = 0x3C120040; expected[19] = 0x36521230; // G at 401230h
            Assert.Equal(Words(expected), ms.ToArray());
        }

        /// <summary>CASE a OF 1..3: with a below 1, a - 1 is negative: the bounds check compares it unsigned (sltiu),
        /// so it counts as too large and the switch goes to its end, not through the table.</summary>
        [Fact]
        public void JumpTableBoundsCheckIsUnsigned()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            MIPS be = (MIPS)BackEnd(out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            IRiscJumpTable jt = be.CreateJumpTable(TypeClass.DInt, 1, 3);
            for (int i = 1; i <= 3; i++)
                jt.AddLabel("C" + i, i);
            be.CodeJumpTable(reg, jt);
            be.FreeRegister(reg);
            for (int i = 1; i <= 3; i++)
                be.DefineLabel("C" + i);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(End(be, pou), 0, sb));
            Assert.Contains("SLTIU  \t$20, $19, 3", sb.ToString());
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void WordThatNoOpcodeMatchesIsNotListedAndOneOfAnotherISAIsMarked()
        {
            StringBuilder sb = new StringBuilder();
            // Primary opcode 31 is none of MIPS I-V.
            Assert.False(MIPSDisassembler.DisassembleInstruction(0x7C000000, 0, sb, ISA.MISA_I | ISA.MISA_II | ISA.MISA_III));
            Assert.Equal("", sb.ToString());
            // movz $2,$3,$4 is MIPS IV (and MIPS32), not of the back end's ISA I-III.
            Assert.False(MIPSDisassembler.DisassembleInstruction(0x0064100A, 0, sb, ISA.MISA_I | ISA.MISA_II | ISA.MISA_III));
            Assert.Equal("MOVZ   \t$2, $3, $4Incompatible Instruction", sb.ToString());
        }
    }
}
