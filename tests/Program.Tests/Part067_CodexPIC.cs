using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.CodexPIC;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 067, the xPIC back end: created by its TypeGuid as the compiler does, set up with target
    /// settings and driven through the RISC front end's calls. The expected words are encoded by hand
    /// from the xPIC instruction formats (opcode in bits 25-31, destination 21-24, second source 17-20,
    /// operand form 15-16; loads and stores 10/data 25-28/base 21-24; jumps 110/offset 5-28/condition
    /// 0-4), stored little-endian. Registers: r0 = GP, r7 = SP, u0-u3 = 8-11, u4 = FP, pc = 13, z0 = 15.
    /// </summary>
    public class Part067_CodexPIC
    {
        private static readonly Guid GUID_XPIC = new Guid("{4A389178-0560-4fa8-8F8A-4731EF322DEC}");

        private static byte[] Words(string st)
        {
            return st.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(w => BitConverter.GetBytes(Convert.ToUInt32(w, 16))).ToArray();
        }

        private static byte[] Code(ICompiledCode code)
        {
            MemoryStream ms = new MemoryStream();
            code.GetCode(new BinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>The back end behind a RISC front end after the prolog of F (8 bytes of locals).</summary>
        private static IRiscBackEnd6 BackEnd(out RiscFrontEnd fe, out CodeAdapter adapter, out CompiledPOU pou)
        {
            Platform.Start();
            IRiscBackEnd6 be = (IRiscBackEnd6)ComponentManager.Singleton.CreateInstance(GUID_XPIC);
            be.Setup(new DeviceTargetSettings());
            pou = new CompiledPOU(new Signature(1, "F", Operator.FUNCTION, 8), null);
            adapter = new CodeAdapter(null, pou.Signature);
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

        /// <summary>r := a + 1; IF a > 10 THEN g := 0; END_IF; G(); with a at FP+8, r at FP+12, g at 100h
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
            Assert.True(be.CodeJump(Operator.LE, TypeClass.DInt, reg, 10, "END_IF"));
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

        private const string PROLOG =
            "B9F81407 199F8007 00EF7FF8 C0000010 B1F81407 "; // store [--r7],u4; mov u4,r7; add r7,#-8,r7; nop; store [--r7],u0

        private const string SMALL_FUNCTION = PROLOG +
            "91880002 01110001 B1880003 " +          // r := a + 1: load u0,[u4+#8]d; add u0,#1,u0; store [u4+#12]d,u0
            "91880002 4BF58008 C00000B7 " +          // IF: load u0,[u4+#8]d; cmp (rol_l z0) u0,#10; jmp les (17h),#20 (END_IF)
            "90100000 81A80010 C0000010 B0080000 " + // g := 0: load u0,#0; load r0,[pc+#64]d (area 2); nop; store [r0+#0]d,u0
            "81A8000E C0000010 90080000 " +          // END_IF: load r0,[pc+#56]d (area 1); nop; load u0,[r0+#0]d
            "BBF81407 19BF8008 C0000010 " +          // G(): store [--r7],pc; mov pc,u0; nop
            "91F80A07 C0000010 00EF0008 C0000010 99F80A07 6DB1EA07 C0000010 " + // load u0,[r7++]; nop; add r7,#8,r7; nop; load u4,[r7++]; inc pc,[r7++],#8; nop
            "00000100 00000040";                     // constant table: the addresses of area 2 and area 1

        [Fact]
        public void SmallFunctionGivesTheHandEncodedxPICCode()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            Assert.Equal(Words(SMALL_FUNCTION), Code(SmallFunction(out fe, out adapter)));
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void ListingShowsTheInstructionsOfTheSmallFunction()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out fe, out adapter);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(code, 0, sb));
            string[] lines = sb.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("00000000    B9F81407:  store    [--r7], u4", lines[0]);
            Assert.Equal("00000004    199F8007:  mov      u4, r7", lines[1]);
            Assert.Equal("00000008    00EF7FF8:  add      r7, #-8, r7", lines[2]);
            Assert.Equal("0000000C    C0000010:  nop      ", lines[3]);
            Assert.Equal("00000014    91880002:  load     u0, [u4 + #8]d    ", lines[5]);
            Assert.Equal("0000001C    B1880003:  store    [u4 + #12]d, u0", lines[7]);
            Assert.Equal("00000024    4BF58008:  cmp      z0, u0, #10", lines[9]);
            Assert.Equal("00000028    C00000B7:  jmp      les, #20   (0x0000003C)", lines[10]);
            Assert.Equal("0000002C    90100000:  load     u0, #0", lines[11]);
            Assert.Equal("00000030    81A80010:  load     r0, [pc + #64]d    (0x00000070)", lines[12]);
            Assert.Equal("0000004C    19BF8008:  mov      pc, u0", lines[19]);
            Assert.Equal("00000054    91F80A07:  load     u0, [r7++]", lines[21]);
            Assert.Equal("00000068    6DB1EA07:  inc      pc, [r7++], #8", lines[26]);
            Assert.Equal(new[] { ";Begin constant table", "00000070    00000100", "00000074    00000040", ";End constant table" }, lines.Skip(28));
        }

        /// <summary>A constant of 19 bits is loaded at once, a greater one from the constant table;
        /// code that would put the table beyond the reach of its loads places it first, behind a jump.</summary>
        [Fact]
        public void FarConstantComesFromTheTableNearOneIsImmediateAndTheTableStaysInReach()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DWord);
            be.CodeLoadConstant(0x3FFFF, TypeClass.DWord, reg);
            be.CodeLoadConstant(0x40000, TypeClass.DWord, reg);
            be.CodeLoadConstant(new string('x', 300000), TypeClass.String, reg);
            be.FreeRegister(reg);
            byte[] code = Code(End(be, pou));

            // load u0,#262143; load u0,[pc+#8]d; jmp always,#8 over the table; the table (40000h);
            // add u0,#8,pc (the string); jmp always,#300008 over the string's 300004 bytes.
            Assert.Equal(Words(PROLOG + "9013FFFF 91A80002 C0000040 00040000 011B0008 C0249F40"), code.Take(0x2C).ToArray());
            Assert.Equal((byte)'x', code[0x2C]);
            Assert.Equal(Words("91F80A07"), code.Skip(0x2C + 300004).Take(4).ToArray());
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void RelocationsAreTheTableWordsThatHoldTheAreaAddresses()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            ICompiledCode code = SmallFunction(out fe, out adapter);
            Assert.Equal(0x70, Assert.Single(code.RelocationList.GetRelocations(2)).Offset);
            Assert.Equal(0x74, Assert.Single(code.RelocationList.GetRelocations(1)).Offset);
        }

        /// <summary>r := ABS(a) into a register other than a's: a is copied there first, so that a
        /// non-negative a, for which the negation is jumped over, gives a.</summary>
        [Fact]
        public void AbsOfAValueIntoAnotherRegisterCopiesItBeforeTheNegationIsJumpedOver()
        {
            RiscFrontEnd fe;
            CodeAdapter adapter;
            CompiledPOU pou;
            IRiscBackEnd6 be = BackEnd(out fe, out adapter, out pou);
            IRegister reg = be.AllocateRegister(TypeClass.DInt);
            IRegister regAbs = be.AllocateRegister(TypeClass.DInt);
            be.CodeLoad(TypeClass.DInt, be.FramePointer, null, 8, reg, 0);
            be.CodeOperator(Operator.ABS, TypeClass.DInt, reg, null, ref regAbs);
            be.CodeStore(TypeClass.DInt, be.FramePointer, null, 12, regAbs, 0);
            StringBuilder sb = new StringBuilder();
            Assert.True(fe.Disassemble(End(be, pou), 0, sb));
            string[] lines = sb.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "load     u0, [u4 + #8]d", "mov      u1, u0", "cmp      z0, u0, #0", "jmp      ges, #8   (0x0000002C)", "sub      u1, z0, u1", "store    [u4 + #12]d, u1" },
                lines.Skip(6).Take(6).Select(l => l.Substring(23).TrimEnd()).ToArray());
            Assert.Empty(adapter.Errors);
        }

        [Fact]
        public void WordThatNoOpcodeMatchesListsAsUnknown()
        {
            // Opcode 15h lies between lsl (14h) and lsr (17h) and names no instruction.
            StringBuilder sb = new StringBuilder();
            Assert.False(new InstructionEntry(0x2A000000).Disassemble(0x10, sb, null));
            Assert.Equal("00000010    2A000000:  ???\r\n", sb.ToString());
        }
    }
}
