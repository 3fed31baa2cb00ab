/*
 * Turns one Renesas RX machine instruction, given as up to eight bytes, into a line of assembly
 * text with its address, a breakpoint marker and the raw bytes in hex. The public
 * DisassembleInstruction loads the bytes into a static MemoryStream, records the instruction
 * address in a static field, and runs the private decoder. The decoder switches on the first
 * opcode byte and either formats the instruction itself or hands off to helpers for memex,
 * three-operand register, short-immediate and load/store forms. Every helper reads further bytes
 * from the same BinaryReader, so operand bytes are consumed in the order the code reads them. A
 * decode counts as valid only if every input byte was used and no '?' appears in the text; small
 * bit-field helpers turn register numbers, sizes, address modes, immediate widths and branch
 * conditions into text.
 */
using System;
using System.Text;
using System.IO;
using PELTELOR.ElreVia.Utilities;
namespace PELTELOR.ElreVia.CodeRX
{
  /// <summary>
  /// Disassembles binary opcodes for Renesas RX processor family into assembly code.
  /// </summary>
  public abstract class RxDisassembler
  {
    #region Static members

    /// <summary>
    /// Shared by every call: holds the bytes of the current instruction only. Init clears and
    /// refills it before each decode, and its Position after decoding shows how many bytes the
    /// decoder consumed.
    /// </summary>
    private static MemoryStream _ms;
    /// <summary>
    /// Reader over _ms used by all the Read helpers. BinaryReader reads little-endian, so
    /// multi-byte immediates and displacements are taken low byte first.
    /// </summary>
    private static BinaryReader _br;

    /// <summary>
    /// Static constructor to initialize memory stream and binary reader.
    /// </summary>
    static RxDisassembler()
    {
      // The capacity of 8 matches the eight-byte limit checked in DisassembleInstruction; a
      // MemoryStream created with a capacity can still grow if more is written.
      _ms = new MemoryStream(8);
      _br = new BinaryReader(_ms);
    }

    #endregion Static members

    #region Init

    /// <summary>
    /// Memory stream is initialized with the binary opcode to use <see cref="System.IO.BinaryReader"/> as helper to exract immediate values and addresses.
    /// </summary>
    private static void Init(byte[] byInstruction)
    {
      // Truncating first drops bytes left over from a longer previous instruction, so the Position
      // check after decoding compares only against the current instruction's length.
      _ms.SetLength(0);
      _ms.Write(byInstruction, 0, byInstruction.Length);
      // Rewinding puts the reader back on the first opcode byte; without it the first read would
      // hit the end of the stream and throw.
      _ms.Position = 0;
    }

    #endregion Init

    #region Read binary instructions

    /// <summary>
    /// Read signed byte from the binary stream.
    /// </summary>
    /// <returns>Read value</returns>
    private static int ReadSByte()
    {
      // Reading past the end of the stream throws EndOfStreamException; DisassembleInstruction
      // catches it, so an instruction with too few bytes shows as "???".
      return _br.ReadSByte();
    }

    /// <summary>
    /// Read unsigned 16-bit word from the binary stream.
    /// </summary>
    /// <returns>Read value</returns>
    private static uint ReadUInt16()
    {
      // Used for 16-bit displacements, which are printed as unsigned values: bytes 10 27 give
      // 0x2710, printed as 10000.
      return _br.ReadUInt16();
    }

    /// <summary>
    /// Read signed short from the binary stream.
    /// </summary>
    /// <returns>Read value</returns>
    private static int ReadInt16()
    {
      // Used for 16-bit branch displacements: bytes FC FF give -4, so the printed target lands
      // four bytes before the instruction address.
      return _br.ReadInt16();
    }

    /// <summary>
    /// Read signed integer (long) from the binary stream.
    /// </summary>
    /// <returns>Read value</returns>
    private static int ReadInt32()
    {
      return _br.ReadInt32();
    }

    /// <summary>
    /// Read byte from the binary stream.
    /// </summary>
    /// <returns>Read value</returns>
    private static byte ReadByte()
    {
      // Returns the next byte as 0 to 255; used for opcode bytes, register bytes, 8-bit
      // displacements and unsigned 8-bit immediates.
      return _br.ReadByte();
    }

    /// <summary>
    /// Read 24-bit value, sign extended, from the binary stream.
    /// </summary>
    /// <returns>Read value</returns>
    private static int ReadInt24()
    {
      ushort usLow = _br.ReadUInt16();
      short sHigh = _br.ReadSByte();
      // The low 16 bits are read unsigned and only the top byte is signed, so the shift carries
      // the sign. For example, bytes 00 80 FF give usLow = 0x8000 and sHigh = -1, so (-1 << 16) | 0x8000
      // = -32768.
      return (sHigh << 16) | usLow;
    }

    /// <summary>
    /// Read single precision floating value.
    /// </summary>
    /// <returns>Read value</returns>
    private static float ReadFloat()
    {
      // ReadSingle takes four little-endian bytes as an IEEE single-precision value, so bytes 00
      // 00 80 3F give 1.0.
      return _br.ReadSingle();
    }

    /// <summary>
    /// Reads an immediate whose width comes from a two-bit field: SIMM8, SIMM16 and SIMM24 read
    /// one, two and three bytes sign-extended, and IMM32 reads four bytes. Callers read the
    /// register byte and any displacement before calling, because the immediate follows them in the
    /// instruction bytes.
    /// </summary>
    private static int ReadImmediate(ImmType it)
    {
      switch (it)
      {
        case ImmType.SIMM8:
          // Sign-extended, so byte FF prints as -1, not 255.
          return _br.ReadSByte();

        case ImmType.SIMM16:
          return _br.ReadInt16();

        case ImmType.SIMM24:
          return ReadInt24();

        case ImmType.IMM32:
          // IMM32 is field value 0, so a zero field selects the widest immediate. It is read
          // signed, so bytes 00 00 00 80 print as -2147483648.
          return _br.ReadInt32();

        default:
          // Like every exception from decoding, this is caught by DisassembleInstruction and turns
          // the whole result into "???".
          throw new Exception("Immediate type?");
      }
    }
    #endregion Read binary instructions

    /// <summary>
    /// Disassemble binary instruction in <paramref name="instruction"/> and convert into to the corresponding assembly language mnemonics.
    /// </summary>
    /// <param name="instruction">String with opcodes to disassemble</param>
    /// <param name="uiInstructionAddress">Address of the instruction to disassemble</param>
    /// <param name="bBreakpoint">Output breakpoint set info</param>
    /// <param name="sb">Output message</param>
    /// <returns></returns>
    public static bool DisassembleInstruction(byte[] instruction, uint uiInstructionAddress, bool bBreakpoint, StringBuilder sb)
    {
      // "???" is the result whenever decoding is skipped, throws or leaves bytes unused; because
      // it contains '?', it also makes the method return false.
      string stResult = "???";

      // Kept in a static field so the branch cases in the decoder can add their displacement to
      // it; it has to be set before the decoder runs.
      _uiInstructionAddress = uiInstructionAddress;

      try
      {
        // Inputs longer than eight bytes are never decoded but are still printed in hex with
        // "???". An empty array makes the first ReadByte throw, which the catch below turns into
        // "???".
        if (instruction.Length <= 8)
        {
          Init(instruction);
          stResult = DisassembleInstruction();

          // Rejects inputs with trailing bytes the decoder did not use. Reading past the end
          // throws instead, so byte runs that are too short and too long both end up as "???".
          // Example: 03 alone gives NOP, but 03 00 leaves Position at 1 of 2 and gives "???".
          if (_ms.Position != instruction.Length)
            stResult = "???";
        }
      }
      catch (Exception)
      {
        // Any exception from decoding, such as EndOfStreamException on a short instruction or the
        // unknown-immediate exception, becomes the unknown marker instead of reaching the caller.
        stResult = "???";
      }

      // Two spaces keep this column as wide as "BP", so the columns after it line up whether or
      // not a breakpoint is set.
      string stBreakpoint = "  ";
      if (bBreakpoint)
        stBreakpoint = "BP";

      string stInstruction = string.Empty;
      // Each byte becomes two uppercase hex digits with no separator, so the eight bytes allowed
      // fill the 16-character column exactly.
      for (int i = 0; i < instruction.Length; ++i)
        stInstruction += string.Format("{0:X2}", instruction[i]);

      // Example: address 0x1000, no breakpoint and the single byte 03 give 00001000, the blank
      // marker, 03 padded to 16 columns, then " : NOP".
      sb.AppendFormat(s_stInstructionFormat, uiInstructionAddress, stBreakpoint, stInstruction, stResult);

      // Any '?' counts as failure, including partial ones inside an otherwise formatted line, such
      // as a size of '?' from GetSize or "???" from GetCondition or an unmatched operand.
      if (stResult.IndexOf('?') >= 0)
        return false;

      return true;
    }

    /// <summary>
    /// Address as eight hex digits, the breakpoint marker, the hex bytes left-aligned in 16
    /// columns, then the mnemonic text after a colon.
    /// </summary>
    static readonly string s_stInstructionFormat = "{0:X8} {1} {2,-16} : {3}";


    /// <summary>
    /// Bit values to specify the addressing mode inside an instruction. <see cref="GetAddressMode"/>.
    /// </summary>
    private enum AdrMode : byte
    {
      /// <summary>
      /// Value 3 is register direct; values 0, 1 and 2 address memory through a register with no
      /// displacement, an 8-bit displacement or a 16-bit displacement, which decides how many
      /// displacement bytes the decoder reads next.
      /// </summary>
      Reg = 0x3,
      RegIndirect = 0x0,
      RegIndirectDisp8 = 0x1,
      RegIndirectDisp16 = 0x2,
    }

    /// <summary>
    /// Bit values to specify type of immediate in the instruction. <see cref="GetImmediateType"/>.
    /// </summary>
    private enum ImmType : byte
    {
      /// <summary>
      /// The values are the contents of the two-bit width field: 1 to 3 read that many signed
      /// bytes, and 0 reads four bytes.
      /// </summary>
      SIMM8 = 0x01,
      SIMM16 = 0x02,
      SIMM24 = 0x03,
      IMM32 = 0x00,
    }

    /// <summary>
    /// Address of the instruction being disassembled, used to compute branch targets.
    /// </summary>
    private static uint _uiInstructionAddress = 0;

    /// <summary>
    /// Disassemble RX binary instruction into corresponding mnemonics.
    /// </summary>
    /// <returns>Disassembled instruction</returns>
    private static string DisassembleInstruction()
    {
      // Scratch locals shared by many cases of the dispatch switch below; each case assigns the
      // ones it uses before reading them.
      byte by, byRead;

      string stReg;

      char cMnem;

      AdrMode adm;

      uint uiDisplacement;


      // The first byte selects the instruction family. Most families then read one register byte,
      // then any displacement bytes, then any immediate, and the order of the Read calls must
      // follow that layout.
      byte by0 = ReadByte();
      switch (by0)
      {
        case 0: //BRK
          return "BRK";

        case 2: //RTS
          return "RTS";

        case 3: //NOP
          return "NOP";

        case 4: //BRA.A const
          {
            // Bytes 10 00 00 give 16 from ReadInt24; with the instruction at 0x2000 the target
            // shown in parentheses is 0x00002010.
            int iBraAConst = ReadInt24();
            return string.Format("{0,-9}{1}   (0x{2:X8})", "BRA.A", iBraAConst, _uiInstructionAddress + iBraAConst);
          }

        case 5: //BSR.A const
          {
            int iBsrAConst = ReadInt24();
            return string.Format("{0,-9}{1}   (0x{2:X8})", "BSR.A", iBsrAConst, _uiInstructionAddress + iBsrAConst);
          }


        case 6: // Memex
          return DisassembleMemex();

        case 255: //Three operand register instructions
          return Disassemble3OpReg();

        case 56:  //BRA.W const
          {
            int iDisplacement16 = ReadInt16();
            // Adding a uint address and an int displacement promotes both to long, so a negative
            // displacement subtracts: address 0x2000 with displacement -16 shows (0x00001FF0).
            return string.Format("{0,-9}{1}   (0x{2:X8})", "BRA.W", iDisplacement16, _uiInstructionAddress + iDisplacement16);
          }

        case 57:  //BSR.W const
          {
            int iBSR16Displacement = ReadInt16();
            return string.Format("{0,-9}{1}   (0x{2:X8})", "BSR.W", iBSR16Displacement, _uiInstructionAddress + iBSR16Displacement);
          }

        case 58:  // BEQ.W 16bit conditional branch
        case 59:  // BNE.W 16bit conditional branch
          {
            // Bit 0 of the opcode is the condition: 58 gives 0, EQ, and 59 gives 1, NE, using the
            // same numbering as the longer conditional branches.
            byte byCnd = BitHelper.GetBit(by0, 0);

            string stB = string.Format("B{0}.W", GetCondition(byCnd));

            int iBrDisp16 = ReadInt16();

            return string.Format("{0,-9}{1}   (0x{2:X8})", stB, iBrDisp16, _uiInstructionAddress + iBrDisp16);
          }

        case 60:  // MOV.<mem> #imm8, dsp5[Rd]
        case 61:  // MOV.<mem> #imm8, dsp5[Rd]
        case 62:  // MOV.<mem> #imm8, dsp5[Rd]
          {
            // The opcode's low two bits give the size: 60 gives B, 61 W and 62 L.
            cMnem = GetSize(by0, 0);
            byte by63_0 = ReadByte();
            // The register uses only three bits, R0 to R7. The displacement puts bit 7 of this
            // byte into bit 4 and adds the byte's low four bits, giving a value from 0 to 31.
            stReg = GetShortReg(by63_0, 4);
            int iMem = (BitHelper.GetBit(by63_0, 7) << 4); //MSB becomes LSB
            iMem |= (int)BitHelper.GetBits(by63_0, 0, 4);

            byte by63_1 = ReadByte();

            string stMov16;

            // Only the byte form prints the immediate as signed, so immediate byte FF shows as -1
            // in MOV.B but as 255 in MOV.W or MOV.L.
            if (cMnem == 'B')
              stMov16 = string.Format("{0,-9}{1}, {2}[{3}]", "MOV." + cMnem, (sbyte)by63_1, iMem, stReg);
            else
              stMov16 = string.Format("{0,-9}{1}, {2}[{3}]", "MOV." + cMnem, by63_1, iMem, stReg);

            return stMov16;
          }

        case 63: //0x3f RTSD #<const>, Rd-Rd2
          {
            // One byte names the register range, then the stack adjustment byte follows it and is
            // printed unsigned in decimal.
            byte by2 = ReadByte();
            string stRegTo = GetReg(by2, 4);
            string stRegFrom = GetReg(by2, 0);
            byte byDisplacement = ReadByte();

            return string.Format("{0,-9}#{1}, {2}-{3}", "RTSD", byDisplacement, stRegTo, stRegFrom);
          }

        case 64: // SUB simm8(Rs),Rd 
        case 65: // SUB simm16(Rs, Rd)
        case 66: // SUB simm[Rs],Rd 
        case 67: // SUB [Rs].B/[Rs].UB,Rd 
          // The opcode's low two bits give the address mode: 64 is register indirect, 65 uses an
          // 8-bit displacement, 66 a 16-bit displacement and 67 register direct. The same pattern
          // holds for every group of four below.
          return DisassembleMemexUBorRs("SUB", GetAddressMode(by0, 0));

        case 68: // CMP simm8(Rs),Rd
        case 69: // CMP simm16(Rs), Rd
        case 70: // CMP simm[Rs],Rd
        case 71: // CMP [Rs].B/[Rs].UB,Rd 
          return DisassembleMemexUBorRs("CMP", GetAddressMode(by0, 0));

        case 72: // ADD simm8(Rs),Rd
        case 73: // ADD simm16(Rs),Rd
        case 74: // ADD simm[Rs],Rd
        case 75: // ADD [Rs].B/[Rs].UB,Rd
          return DisassembleMemexUBorRs("ADD", GetAddressMode(by0, 0));

        case 76: // MUL mem,Rd
        case 77:
        case 78:
        case 79: // mem
          return DisassembleMemexUBorRs("MUL", GetAddressMode(by0, 0));

        case 80: // AND mem,Rd
        case 81:
        case 82:
        case 83: // mem
          return DisassembleMemexUBorRs("AND", GetAddressMode(by0, 0));

        case 84: // OR mem,Rd
        case 85:
        case 86:
        case 87: // mem
          return DisassembleMemexUBorRs("OR", GetAddressMode(by0, 0));

        case 96: //0x60 SUB #uimm4,Rd
          // The second byte's high nibble is the immediate, 0 to 15, and its low nibble the
          // destination register.
          return DisassembleUImm4Rd("SUB");

        case 97: //0x61 CMP #uimm4,Rd
          return DisassembleUImm4Rd("CMP");

        case 98: //0x62 ADD #uimm4,Rd
          return DisassembleUImm4Rd("ADD");

        case 99: //0x63  MUL #uimm4,Rd
          return DisassembleUImm4Rd("MUL");

        case 100: //0x64 AND #uimm4,Rd
          return DisassembleUImm4Rd("AND");

        case 101: //0x65  OR #uimm4,Rd
          return DisassembleUImm4Rd("OR");

        case 102: //0x66  MOV #uimm4,Rd
          // The size suffix is passed inside the mnemonic, so the helper reads no size field for
          // this form.
          return DisassembleUImm4Rd("MOV.L");

        case 103: //0x67  RTSD #imm8
          {
            // The single byte after the opcode is printed as an unsigned decimal.
            byte bby1 = ReadByte();
            return string.Format("{0,-9}#{1}", "RTSD", bby1);
          }

        case 104: //0x68 SHLR #uimm5,Rd
        case 105: //0x69
          // Bit 0 of the opcode becomes bit 4 of the shift count, so 0x68 covers counts 0 to 15
          // and 0x69 covers 16 to 31.
          return DisassembleImm5Rd("SHLR", by0);

        case 106: //0x6a SHAR #uimm5,Rd
        case 107: //0x6b SHAR #uimm5,Rd
          return DisassembleImm5Rd("SHAR", by0);

        case 108: //0x6c SHLL #uimm5,Rd
        case 109: //0x6d SHLL #uimm5,Rd
          return DisassembleImm5Rd("SHLL", by0);

        case 110: //PUSHM Rx-Ry
          {
            // The high nibble names the first register of the range and the low nibble the last.
            byte by110 = ReadByte();
            string stRegFrom110 = GetReg(by110, 4);
            string stRegTo110 = GetReg(by110, 0);
            return string.Format("{0,-9}{1}-{2}", "PUSHM", stRegFrom110, stRegTo110);
          }

        case 111: //POPM
          {
            byte by111 = ReadByte();

            string stRegFrom = GetReg(by111, 4);
            string stRegTo = GetReg(by111, 0);

            return string.Format("{0,-9}{1}-{2}", "POPM", stRegFrom, stRegTo);
          }

        case 112: //0x70 ADD #imm, Rs, Rd
        case 113:
        case 114:
        case 115:
          {
            // The register byte comes before the immediate. Opcodes 112 to 115 pick the immediate
            // width by their low two bits: IMM32, SIMM8, SIMM16 and SIMM24 in that order.
            byte by70 = ReadByte();
            string stRegSrc70 = GetReg(by70, 4);
            string stRegDest70 = GetReg(by70, 0);
            int iImm70 = ReadImmediate(GetImmediateType(by0, 0));
            return string.Format("{0,-9}#{1}, {2}, {3}", "ADD", iImm70, stRegSrc70, stRegDest70);
          }

        case 116: //0x74 CMP/MUL/AND/OR #imm, Rd
        case 117:
        case 118:
        case 119:
          {
            byte by74 = ReadByte();
            // The special second bytes after 0x75 are tested before the generic switch because
            // their high nibbles, 7, 6 and 4, have no case there and would otherwise give "???".
            if (by0 == 117 && by74 == 112) //0x75 0x70 MVTIPL #imm4
            {
              byte by75 = ReadByte();
              // An MVTIPL byte whose high nibble is not zero falls through to the generic switch,
              // where nibble 7 gives "???"; that extra byte has already been consumed by then.
              if ((by75 >> 4) == 0)
              {
                byte byIpl = (byte)BitHelper.GetBits(by75, 0, 4);
                return string.Format("{0,-9}0x{1:X2}", "MVTIPL", byIpl);
              }
            }
            if (by0 == 117 && by74 == 96) //0x75 0x60 INT #imm8
            {
              byte byInt = ReadByte();
              return string.Format("{0,-9}#{1}", "INT", byInt);
            }
            // Any second byte from 0x40 to 0x4F after 0x75 is MOV.L with an unsigned 8-bit
            // immediate, with the register in the low nibble.
            if (by0 == 117 && BitHelper.GetBits(by74, 4, 4) == 4u) //0x75 0x4X MOV.L #uimm8, Rd
            {
              byte byUImm8 = ReadByte();
              return string.Format("{0,-9}#{1}, {2}", "MOV.L", byUImm8, GetReg(by74, 0));
            }
            // The width comes from the opcode's low two bits, but the immediate itself is read
            // only inside the chosen case, after the register byte.
            ImmType it74 = GetImmediateType(by0, 0);
            string stRegDest74 = GetReg(by74, 0);
            switch ((byte)BitHelper.GetBits(by74, 4, 4))
            {
              case 0: //CMP #simm, Rd
                return string.Format("{0,-9}#{1}, {2}", "CMP", ReadImmediate(it74), stRegDest74);

              case 1: //MUL #simm, Rd
                return string.Format("{0,-9}#{1}, {2}", "MUL", ReadImmediate(it74), stRegDest74);

              case 2: //AND #simm, Rd
                return string.Format("{0,-9}#{1}, {2}", "AND", ReadImmediate(it74), stRegDest74);

              case 3: //OR #simm, Rd
                return string.Format("{0,-9}#{1}, {2}", "OR", ReadImmediate(it74), stRegDest74);

              // This form always reads one unsigned byte and ignores the width field taken from
              // the opcode.
              case 5: //CMP #uimm8, Rd
                byte byCmpImm = ReadByte();
                return string.Format("{0,-9}#{1}, {2}", "CMP", byCmpImm, stRegDest74);

              default:
                return "???";
            }
          }

        case 120: //0x78 BSET #imm5, Rd
        case 121:
        case 122: //0x7a BCLR #imm5, Rd
        case 123:
        case 124: //0x7c BTST #imm5, Rd
        case 125:
          {
            string stBitOp = "???";
            // Each pair of opcodes differs only in bit 0, which is bit 4 of the bit number, so
            // both members of a pair get the same mnemonic.
            if (by0 == 124 || by0 == 125)
              stBitOp = "BTST";
            else if (by0 == 122 || by0 == 123)
              stBitOp = "BCLR";
            else if (by0 == 120 || by0 == 121)
              stBitOp = "BSET";

            byte by78 = ReadByte();
            string stReg78 = GetReg(by78, 0);
            uint uiImm78 = BitHelper.GetBit(by0, 0);
            // Example: bytes 79 52 give 1 shifted to 16, combined with 5 from the high nibble of
            // 52, so the text is BSET #21, R2.
            uiImm78 = uiImm78 << 4 | BitHelper.GetBits(by78, 4, 4);
            return string.Format("{0,-9}#{1}, {2}", stBitOp, uiImm78, stReg78);
          }

        case 127: //0x7f
          by = ReadByte();
          // by0 is reused for the second byte so the nested switch can match it as a sub-opcode;
          // the first byte is not needed again.
          by0 = by;
          switch (by0)
          {
            case 128: case 129: case 130: //SUNTIL.<mem>
              // GetSize reads the second byte's low two bits: 128 gives B, 129 W and 130 L.
              return "SUNTIL." + GetSize(by, 0);

            case 131: //SCMPU
              return "SCMPU";

            case 132: case 133: case 134: //SWHILE.<mem>
              return "SWHILE." + GetSize(by, 0);

            case 135: //SMOVU
              return "SMOVU";

            case 136: case 137: case 138: //SSTR.<mem>
              return "SSTR." + GetSize(by, 0);

            case 139: //SMOVB
              return "SMOVB";

            case 143://SMOVF
              return "SMOVF";

            case 150: //WAIT
              return "WAIT";

            case 149: //RTE
              return "RTE";

            case 148: //RTFI
              return "RTFI";

            case 147: //SATR
              return "SATR";

            default:
              // Values not matched above split into a kind nibble and a register nibble, so 7F 12
              // becomes JSR R2.
              byte bPushReg = (byte)BitHelper.GetBits(by, 4, 4);

              stReg = GetReg(by, 0);

              switch (bPushReg)
              {
                case 0: //JMP Rd
                  return string.Format("{0,-9}{1}", "JMP", stReg);

                case 1: //JSR Rd
                  return string.Format("{0,-9}{1}", "JSR", stReg);

                case 4: //BRA.L Rd
                  return string.Format("{0,-9}{1}", "BRA.L", stReg);

                case 5: //BSR.L Rd
                  return string.Format("{0,-9}{1}", "BSR.L", stReg);

                case 10: //0x7F AX SETPSW
                  // SETPSW and CLRPSW print the low nibble as a decimal flag number, not as a flag
                  // name.
                  return string.Format("{0,-9}#{1}", "SETPSW", BitHelper.GetBits(by, 0, 4));

                case 11: //0x7F BX CLRPSW #<bit>
                  return string.Format("{0,-9}#{1}", "CLRPSW", BitHelper.GetBits(by, 0, 4));

                case 12: //0x7f CX PUSHC Rd
                  // PUSHC and POPC print the control register number as one hex digit rather than
                  // as a name.
                  return string.Format("{0,-9}0x{1:X1}", "PUSHC", BitHelper.GetBits(by, 0, 4));

                case 14: //0x7f EX POPC Rd
                  return string.Format("{0,-9}0x{1:X1}", "POPC", BitHelper.GetBits(by, 0, 4));

                default: //UNKNOWN
                  return "???";
              }
          }

        case (int)0x7e: //0x7e
          {
            byte by1 = ReadByte();
            by0 = by1;
            switch (by0)
            {
              case 140: case 141: case 142: case 143: //RMPA.<mem>
                {
                  // The size comes from the second byte's low two bits: 0x8C gives B, 0x8D W and
                  // 0x8E L.
                  return "RMPA." + GetSize(by1, 0);
                }

              default:
                // Other second bytes split into an operation nibble and a register nibble, so 7E
                // 13 gives NEG R3.
                byte bUnaryOp = (byte)BitHelper.GetBits(by1, 4, 4);
                string stOperand = GetReg(by1, 0);

                switch (bUnaryOp)
                {
                  case 0x00: //NOT.L Rd
                    return string.Format("{0,-9}{1}", "NOT", stOperand);

                  case 0x01: //NEG Rd
                    return string.Format("{0,-9}{1}", "NEG", stOperand);

                  case 0x02: //ABS Rd
                    return string.Format("{0,-9}{1}", "ABS", stOperand);

                  case 0x03: //SAT Rd
                    return string.Format("{0,-9}{1}", "SAT", stOperand);

                  case 0x04: //RORC Rd
                    return string.Format("{0,-9}{1}", "RORC", stOperand);

                  case 0x05: //ROLC Rd
                    return string.Format("{0,-9}{1}", "ROLC", stOperand);

                  case 0x08://PUSH.B Rs
                  case 0x09://PUSH.W Rs
                  case 0x0a://PUSH.L Rs
                    // Bits 4 and 5 of the second byte give the size: 0x8X is B, 0x9X W and 0xAX L.
                    // Only 0x80 to 0x8B reach the B form, because 0x8C to 0x8F are taken by RMPA
                    // above.
                    cMnem = GetSize(by1, 4);
                    stReg = GetReg(by1, 0);
                    return string.Format("{0,-9}{1}", "PUSH." + cMnem, stReg);

                  case 0x0b://POP Rd
                    return string.Format("{0,-9}{1}", "POP", stOperand);

                  default:
                    return "???";
                }
            }
          }

        case 252: //0xfc
          {
            byte by3 = ReadByte();

            // Bit operations on memory cover second bytes 0xE0 to 0xFF and are tested first, so
            // those bytes never reach the SCcnd test or the exact-value switch below.
            if (BitHelper.GetBits(by3, 5, 3) == 7u) //bit operations
            {
              byte by4 = ReadByte();
              adm = GetAddressMode(by3, 0);
              string stRegDest = GetReg(by4, 4);
              string stRegFrom = "???";
              // Register direct mode 3 has no case here and leaves the operand as "???".
              switch (adm)
              {
                case AdrMode.RegIndirect: //[Ri].B
                  stRegFrom = string.Format("[{0}].B", stRegDest);
                  break;

                case AdrMode.RegIndirectDisp8: //disp[Ri].B
                  uint uiDisplacementSrc = (uint)ReadByte();
                  stRegFrom = string.Format("{0}[{1}].B", uiDisplacementSrc, stRegDest);
                  break;

                case AdrMode.RegIndirectDisp16: //disp[Ri].W
                  uint uiDisplacementSrc16 = ReadUInt16();
                  stRegFrom = string.Format("{0}[{1}].B", uiDisplacementSrc16, stRegDest);
                  break;
              }

              // The bit number is bits 2 to 4 of the second byte, 0 to 7. A low nibble of 7 in the
              // third byte selects BNOT; any other value is passed to GetCondition to build BMcnd.
              if (BitHelper.GetBits(by4, 0, 4) == 7u) //BNOT
              {
                return string.Format("{0,-9}#{1}, {2}", "BNOT", BitHelper.GetBits(by3, 2, 3), stRegFrom);
              }
              else
              {
                byte byConditionBit = (byte)BitHelper.GetBits(by4, 0, 4);

                string stInstruction = string.Format("BM{0}", GetCondition(byConditionBit));

                return string.Format("{0,-9}#{1}, {2}", stInstruction, BitHelper.GetBits(by3, 2, 3), stRegFrom);
              }
            }

            byte by2 = (byte)(by3 >> 4);
            // Second bytes 0xD0 to 0xDF are SCcnd: size from bits 2 and 3, address mode from bits
            // 0 and 1, and register and condition from the third byte's high and low nibbles.
            if (by2 == 13) //SCcnd.<mem>
            {
              byte by4 = ReadByte();
              cMnem = GetSize(by3, 2);
              adm = GetAddressMode(by3, 0);
              string stReg13 = GetReg(by4, 4);
              string stCond = GetCondition((byte)BitHelper.GetBits(by4, 0, 4));
              string stMov = "???";
              string stOpcode = "SC" + stCond + "." + cMnem;
              switch (adm)
              {
                case AdrMode.Reg:
                  stMov = stReg13;
                  break;

                case AdrMode.RegIndirect: //[Ri]
                  stMov = string.Format("[{0}]", stReg13);
                  break;

                case AdrMode.RegIndirectDisp8: //disp[Ri]
                  uint uiDisplacementSrc = (uint)ReadByte();
                  stMov = string.Format("{0}[{1}]", uiDisplacementSrc, stReg13);
                  break;
                case AdrMode.RegIndirectDisp16: //disp[Ri]
                  uint uiDisplacementSrc16 = ReadUInt16();
                  stMov = string.Format("{0}[{1}]", uiDisplacementSrc16, stReg13);
                  break;
              }

              return string.Format("{0,-9}{1}", stOpcode, stMov);
            }

            // Only second bytes missed by the two range tests above reach this switch. In each
            // group of four the operation is shared and the low two bits give the address mode.
            switch (by3)
            {
              // These register pairs print the third byte's high nibble first and its low nibble
              // second.
              case 3://SBB Rs,Rd
                {
                  byte by4 = ReadByte();
                  return string.Format("{0,-9}{1}, {2}", "SBB", GetReg(by4, 4), GetReg(by4, 0));
                }

              case 7://NEG Rs,Rd
                {
                  byte by4 = ReadByte();
                  return string.Format("{0,-9}{1}, {2}", "NEG", GetReg(by4, 4), GetReg(by4, 0));
                }

              case 11://ADC Rs,Rd
                {
                  byte by4 = ReadByte();
                  return string.Format("{0,-9}{1}, {2}", "ADC", GetReg(by4, 4), GetReg(by4, 0));
                }

              case 15://ABS Rs,Rd
                {
                  byte by4 = ReadByte();
                  return string.Format("{0,-9}{1}, {2}", "ABS", GetReg(by4, 4), GetReg(by4, 0));
                }

              case 59://NOT Rs,Rd
                {
                  byte by4 = ReadByte();
                  return string.Format("{0,-9}{1}, {2}", "NOT", GetReg(by4, 4), GetReg(by4, 0));
                }

              case 16:  // MAX mem,Rd
              case 17:
              case 18:
              case 19: // mem
                return DisassembleMemexUBorRs("MAX", GetAddressMode(by3, 0));

              case 20:  // MIN mem,Rd
              case 21:
              case 22:
              case 23: // mem
                return DisassembleMemexUBorRs("MIN", GetAddressMode(by3, 0));

              case 24:  // EMUL mem,Rd
              case 25:
              case 26:
              case 27: // mem
                return DisassembleMemexUBorRs("EMUL", GetAddressMode(by3, 0));

              case 28:  // EMULU mem,Rd
              case 29:
              case 30:
              case 31: // mem
                return DisassembleMemexUBorRs("EMULU", GetAddressMode(by3, 0));

              case 32:   // DIV mem,Rd
              case 33:
              case 34:
              case 35: // mem
                return DisassembleMemexUBorRs("DIV", GetAddressMode(by3, 0));

              case 36:  // DIVU mem,Rd
              case 37:
              case 38:
              case 39: // mem
                return DisassembleMemexUBorRs("DIVU", GetAddressMode(by3, 0));

              case 48: // TST mem,Rd
              case 49:
              case 50:
              case 51: // mem
                return DisassembleMemexUBorRs("TST", GetAddressMode(by3, 0));

              case 52: // XOR mem,Rd
              case 53:
              case 54:
              case 55: // mem
                return DisassembleMemexUBorRs("XOR", GetAddressMode(by3, 0));

              case 64: // XCHG mem,Rd
              case 65:
              case 66:
              case 67: // mem
                return DisassembleMemexUBorRs("XCHG", GetAddressMode(by3, 0));

              case 68: // ITOF mem,Rd
              case 69:
              case 70:
              case 71: // mem
                return DisassembleMemexUBorRs("ITOF", GetAddressMode(by3, 0));

              case 96: //0xfc 0x60 BSET Rs, Rd / mem.B
              case 97:
              case 98:
              case 99:
              case 100: //0xfc 0x64 BCLR Rs, Rd / mem.B
              case 101:
              case 102:
              case 103:
              case 104: //0xfc 0x68 BTST Rs, Rd / mem.B
              case 105:
              case 106:
              case 107:
                {
                  string stOperation = "???";
                  // Bits 2 and 3 choose the operation: 0x60 to 0x63 is BSET, 0x64 to 0x67 BCLR and
                  // 0x68 to 0x6B BTST.
                  byte byOp = (byte)BitHelper.GetBits(by3, 2, 2);
                  if (byOp == 1) //BCLR
                    stOperation = "BCLR";
                  else if (byOp == 0) //BSET
                    stOperation = "BSET";
                  else if (byOp == 2) //BTST
                    stOperation = "BTST";

                  adm = GetAddressMode(by3, 0);
                  byte by5 = ReadByte();
                  string stRegDest = GetReg(by5, 0);
                  string stRegFrom = GetReg(by5, 4);
                  string stRegParam = "???";
                  switch (adm)
                  {
                    case AdrMode.Reg: //Rd

                      stRegParam = stRegFrom;

                      break;

                    case AdrMode.RegIndirect: //[Rd].B

                      stRegParam = string.Format("[{0}].B", stRegFrom);
                      break;

                    case AdrMode.RegIndirectDisp8: //dsp8[Rd].B
                      uint uiDisplacementSrc = (uint)ReadByte();
                      stRegParam = string.Format("{0}[{1}].B", uiDisplacementSrc, stRegFrom);
                      break;

                    case AdrMode.RegIndirectDisp16: //dsp16[Rd].B
                      uint uiDisplacementSrc16 = ReadUInt16();
                      stRegParam = string.Format("{0}[{1}].B", uiDisplacementSrc16, stRegFrom);
                      break;
                  }

                  // The low-nibble register, which holds the bit number, is printed first; the
                  // high-nibble register or memory operand comes second.
                  return string.Format("{0,-9}{1}, {2}", stOperation, stRegDest, stRegParam);
                }

              case 108: //0xfc 0x6c BNOT Rs, Rd / mem.B
              case 109:
              case 110:
              case 111:
                {
                  // Same layout as BSET, BCLR and BTST above, for the opcode range 0x6C to 0x6F.
                  adm = GetAddressMode(by3, 0);

                  byte by6 = ReadByte();

                  string stRegBit = GetReg(by6, 0);
                  string stRegDest2nd = GetReg(by6, 4);
                  string stParam2nd = "???";
                  switch (adm)
                  {
                    case AdrMode.Reg: //Rd
                      stParam2nd = stRegDest2nd;

                      break;

                    case AdrMode.RegIndirect: //[Rd].B
                      stParam2nd = string.Format("[{0}].B", stRegDest2nd);
                      break;

                    case AdrMode.RegIndirectDisp8: //dsp8[Rd].B

                      ulong ulDisplacementDest = ReadByte();

                      stParam2nd = string.Format("{0}[{1}].B", ulDisplacementDest, stRegDest2nd);
                      break;

                    case AdrMode.RegIndirectDisp16: //dsp16[Rd].B
                      ulong uiDisplacementDest16 = ReadUInt16();
                      stParam2nd = string.Format("{0}[{1}].B", uiDisplacementDest16, stRegDest2nd);
                      break;
                  }
                  return string.Format("{0,-9}{1}, {2}", "BNOT", stRegBit, stParam2nd);
                }

              case 128: //0xfc floating point operations
              case 129:
              case 130:
              case 131:

              case 132:
              case 133:
              case 134:
              case 135:

              case 136:
              case 137:
              case 138:
              case 139:

              case 140:
              case 141:
              case 142:
              case 143:

              case 144:
              case 145:
              case 146:
              case 147:

              case 148:
              case 149:
              case 150:
              case 151:

              case 152:
              case 153:
              case 154:
              case 155:
                {
                  string stOperand = "???";
                  // The high nibble picks the group and bits 2 and 3 the operation: 0x84 gives
                  // FCMP and 0x98 gives ROUND. In group 9, bits 2 and 3 equal to 3 have no case
                  // and leave "???".
                  byte byOperation = (byte)BitHelper.GetBits(by3, 4, 4);
                  if (byOperation == 8) //0xfc 8X  FSUB/FCMP/FADD/FMUL
                  {
                    switch ((byte)BitHelper.GetBits(by3, 2, 2))
                    {
                      case 0:
                        stOperand = "FSUB";
                        break;

                      case 1:
                        stOperand = "FCMP";
                        break;

                      case 2:
                        stOperand = "FADD";
                        break;

                      case 3:
                        stOperand = "FMUL";
                        break;
                    }
                  }
                  else if (byOperation == 9) //0xfc 9X  FDIV/FTOI/ROUND
                  {
                    switch ((byte)BitHelper.GetBits(by3, 2, 2))
                    {
                      case 0:
                        stOperand = "FDIV";
                        break;

                      case 1:
                        stOperand = "FTOI";
                        break;

                      case 2:
                        stOperand = "ROUND";
                        break;
                    }
                  }
                  adm = GetAddressMode(by3, 0);
                  byte by7 = ReadByte();
                  string stRegDest1 = GetReg(by7, 4);
                  string stRegFrom1 = GetReg(by7, 0);
                  string stRegFrom2 = "???";
                  // Memory operands carry a fixed .L suffix whatever the opcode's other bits;
                  // register direct prints the plain register.
                  switch (adm)
                  {
                    case AdrMode.Reg: //Rs
                      stRegFrom2 = stRegFrom1;

                      break;

                    case AdrMode.RegIndirect: //[Rs].L
                      stRegFrom2 = string.Format("[{0}].L", stRegFrom1);
                      break;

                    case AdrMode.RegIndirectDisp8: //dsp8[Rs].L
                      ulong ulDispFrom = ReadByte();

                      stRegFrom2 = string.Format("{0}[{1}].L", ulDispFrom, stRegFrom1);
                      break;

                    case AdrMode.RegIndirectDisp16: //dsp16[Rs].L
                      ulong ulDispFrom16 = ReadUInt16();

                      stRegFrom2 = string.Format("{0}[{1}].L", ulDispFrom16, stRegFrom1);
                      break;
                  }
                  return string.Format("{0,-9}{1}, {2}", stOperand, stRegDest1, stRegFrom2);
                }

              default:
                return "???";
            }
          }

        case 253: //0xfd
          {
            // Both following bytes are read before anything else, so every 0xFD form is at least
            // three bytes long, and forms with immediates read them after these two.
            byte by10_0 = ReadByte();
            byte by10_1 = ReadByte();

            byte by10_2 = (byte)(by10_0 >> 4);

            // Second bytes 0x20 to 0x3F are post-increment and pre-decrement moves, checked before
            // any other 0xFD decoding.
            if (by10_2 == 0x02 /*0xfd*/ || by10_2 == 0x03 /*0xfd*/)
            {
              // 0x2X is the full-size form with B, W or L from the low two bits; 0x3X is the
              // unsigned byte or word form, where bit 0 picks W.
              bool bLongMem = by10_2 == 2;

              char chCmem = '?';
              if (bLongMem)
                chCmem = GetSize(by10_0, 0);
              else
              {
                chCmem = 'B';
                if (BitHelper.GetBit(by10_0, 0) == 1)
                  chCmem = 'W';
              }
              string stReg11 = GetReg(by10_1, 0);
              string stReg21 = GetReg(by10_1, 4);
              string stUnsigned = string.Empty;
              if (!bLongMem)
              {
                stUnsigned = "U";

                // In the unsigned form bit 1 has to be set; otherwise the instruction is rejected.
                if (BitHelper.GetBit(by10_0, 1) != 1)
                  return "???";
              }
              // Bits 2 and 3 give the direction: 0 and 1 store to [Rd+] or [-Rd] and are accepted
              // only in the full-size form, while 2 and 3 load from [Rs+] or [-Rs], with the
              // unsigned form printed as MOVU.
              switch (BitHelper.GetBits(by10_0, 2, 2))
              {
                case 0x00u: //MOV.<mem> Rs, [Rd+]
                  if (bLongMem)
                    return string.Format("{0,-9}{1}, [{2}+]", "MOV." + chCmem, stReg11, stReg21);

                  break;

                case 0x01u: //MOV.<mem> Rs, [-Rd]
                  if (bLongMem)
                    return string.Format("{0,-9}{1}, [-{2}]", "MOV." + chCmem, stReg11, stReg21);

                  break;

                case 0x02: //MOV(U).<mem> [Rs+],Rd
                  return string.Format("{0,-9}[{1}+], {2}", "MOV" + stUnsigned + "." + chCmem, stReg21, stReg11);

                case 0x03: //MOV(U).<mem> [-Rs],Rd
                  return string.Format("{0,-9}[-{1}], {2}", "MOV" + stUnsigned + "." + chCmem, stReg21, stReg11);

                default:
                  return "???";
              }
              // Reached when a store direction appears in the unsigned form.
              return "???";
            }
            // The top three bits of the second byte decide the next checks: 7 means 0xE0 to 0xFF,
            // BMcnd or BNOT; 4, 5 or 6 mean 0x80 to 0xDF, shifts with a five-bit count.
            byte by10_3 = (byte)BitHelper.GetBits(by10_0, 5, 3);
            if (by10_3 == 0x07) /*0xfd*/
            {
              //0xfd EX BMcnd #<imm5>, Rd
              byte bim = (byte)BitHelper.GetBits(by10_0, 0, 5);
              string stCOnd = GetReg(by10_1, 0);
              // A low nibble of 15 in the third byte means BNOT; otherwise its high nibble is the
              // condition for BMcnd and its low nibble the register.
              if (BitHelper.GetBits(by10_1, 0, 4) == 15u) //BNOT
              {
                return string.Format("{0,-9}#{1}, {2}", "BNOT", bim, stCOnd);
              }
              byte byBc = (byte)BitHelper.GetBits(by10_1, 4, 4);
              string stInstruction = string.Format("BM{0}", GetCondition(byBc));
              return string.Format("{0,-9}#{1}, {2}", stInstruction, bim, stCOnd);
            }
            if (by10_3 == 0x04 /*0xfd*/ || by10_3 == 0x05 /*0xfd*/ || by10_3 == 0x06 /*0xfd*/)
            {
              byte by70 = (byte)BitHelper.GetBits(by10_0, 0, 5);
              string stReg440 = GetReg(by10_1, 0);
              string stReg441 = GetReg(by10_1, 4);
              string stDir = "???";
              if (by10_3 == 0x04)
                stDir = "SHLR";
              else if (by10_3 == 0x05)
                stDir = "SHAR";
              else if (by10_3 == 0x06)
                stDir = "SHLL";
              // Example: FD 8A 21 has top bits 4, so SHLR, with count 10 from the low five bits of
              // 8A and registers from 21, giving SHLR #10, R2, R1.
              return string.Format("{0,-9}#{1}, {2}, {3}", stDir, by70, stReg441, stReg440);
            }

            // Only second bytes below 0x80 and outside 0x20 to 0x3F reach this switch.
            switch (by10_0)
            {
              case 0: /*0xfd*/
                // The multiply and accumulate forms print the third byte's high nibble register
                // first and its low nibble register second.
                return string.Format("{0,-9}{1}, {2}", "MULHI", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 1: /*0xfd*/
                return string.Format("{0,-9}{1}, {2}", "MULLO", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 4: /*0xfd*/
                return string.Format("{0,-9}{1}, {2}", "MACHI", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 5: /*0xfd*/
                return string.Format("{0,-9}{1}, {2}", "MACLO", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 23: //0xFD17
                //0xfd 170X MVTACHI Rd
                //0xfd 171X MVTACLO Rd

                byte by17_1 = (byte)(by10_1 >> 4);
                // A high nibble of 0 is MVTACHI and 1 is MVTACLO; any other value is rejected.
                if (by17_1 == 0)
                {
                  string stRegTo = GetReg(by10_1, 0);
                  return string.Format("{0,-9}{1}", "MVTACHI", stRegTo);
                }
                else if (by17_1 == 1)
                {
                  string stRegTo = GetReg(by10_1, 0);
                  return string.Format("{0,-9}{1}", "MVTACLO", stRegTo);
                }
                return "???";

              case 24: //0xfd18
                // Only third bytes 0x00 and 0x10 are accepted, and bit 4 of that byte, 0 or 1, is
                // printed as the operand.
                if (by10_1 == 0x010 || by10_1 == 00) //0xfd18 
                {
                  return string.Format("{0,-9}{1}", "RACW", BitHelper.GetBit(by10_1, 4));
                }
                return "???";

              case 31: //0xfd1f
                //0xfd 1f0X MVFACHI Rd
                //0xfd 1f2X MVFACMI Rd
                by = (byte)(by10_1 >> 4);
                // A high nibble of 0 is MVFACHI and 2 is MVFACMI; other values give "???".
                if (by == 0)
                {
                  stReg = GetReg(by10_1, 0);
                  return string.Format("{0,-9}{1}", "MVFACHI", stReg);
                }
                if (by == 2)
                {
                  stReg = GetReg(by10_1, 0);
                  return string.Format("{0,-9}{1}", "MVFACMI", stReg);
                }
                return "???";

              case 96: //0xfd60
                return string.Format("{0,-9}{1}, {2}", "SHLR", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 97: //0xfd61
                return string.Format("{0,-9}{1}, {2}", "SHAR", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 98: //0xfd62
                return string.Format("{0,-9}{1}, {2}", "SHLL", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 100: //0xfd64
                return string.Format("{0,-9}{1}, {2}", "ROTR", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 101: //0xfd65
                return string.Format("{0,-9}{1}, {2}", "REVW", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 102: //0xfd66
                return string.Format("{0,-9}{1}, {2}", "ROTL", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 103: //0xfd67
                return string.Format("{0,-9}{1}, {2}", "REVL", GetReg(by10_1, 4), GetReg(by10_1, 0));

              case 104: //0xfd68
                string stRegDest = GetReg(by10_1, 4);
                byte byRegSrc68 = (byte)BitHelper.GetBits(by10_1, 0, 4);
                return string.Format("{0,-9}{1}, 0x{1:X2}, {2}", "MVTC", stRegDest, byRegSrc68);

              case 106: // 0xfd6a
                stRegDest = GetReg(by10_1, 0);
                byte byRegSrc6a = (byte)BitHelper.GetBits(by10_1, 4, 4);
                // MVFC prints the control register number from the high nibble in hex, then the
                // destination register from the low nibble.
                return string.Format("{0,-9}0x{1:X2}, {2}", "MVFC", byRegSrc6a, stRegDest);

              case 108: // 0xfd6c
              case 109: // 0xfd6d
                // Bit 0 of the second byte becomes bit 4 of the count, so 0x6C covers 0 to 15 and
                // 0x6D covers 16 to 31.
                uint uiImm = (uint)BitHelper.GetBit(by10_0, 0) << 4;
                uiImm |= BitHelper.GetBits(by10_1, 4, 4);
                string stReg6c = GetReg(by10_1, 0);
                return string.Format("{0,-9}#{1}, {2}", "ROTR", uiImm, stReg6c);

              case 110: // 0xfd6e
              case 111: // 0xfd6f
                uint uiImm6e = (uint)BitHelper.GetBit(by10_0, 0) << 4;
                uiImm6e |= BitHelper.GetBits(by10_1, 4, 4);
                string stReg6e = GetReg(by10_1, 0);
                return string.Format("{0,-9}#{1}, {2}", "ROTL", uiImm6e, stReg6e);
              case 114: //0xfd72  F-operand instructions
                // Four bytes after the register byte are read as a little-endian single and
                // printed with the current culture's number format. A high nibble above 4 leaves
                // the mnemonic as "???".
                byte byOpnd = (byte)(by10_1 >> 4);
                string stReg72_0 = GetReg(by10_1, 0);
                float fImm = ReadFloat();
                string stOpcode = "???";
                switch (byOpnd)
                {
                  case 0:
                    stOpcode = "FSUB";
                    break;

                  case 1:
                    stOpcode = "FCMP";
                    break;

                  case 2:
                    stOpcode = "FADD";
                    break;

                  case 3:
                    stOpcode = "FMUL";
                    break;

                  case 4:
                    stOpcode = "FDIV";
                    break;
                }
                return string.Format("{0,-9}#{1}, {2}", stOpcode, fImm, stReg72_0);

              case 112: //0xfd70 Immediate - operand instructions
              case 116: //0xfd74
              case 120: //0xfd78
              case 124: //0xfd7c
                // Bits 2 and 3 of the second byte pick the width: 0x70 is IMM32, 0x74 SIMM8, 0x78
                // SIMM16 and 0x7C SIMM24. The immediate follows the register byte, which was read
                // earlier.
                ImmType it70 = GetImmediateType(by10_0, 2);
                int iImm70 = ReadImmediate(it70);
                byte byosi = (byte)BitHelper.GetBits(by10_1, 4, 4);
                string stRegDest70 = GetReg(by10_1, 0);
                string stInstruction70 = "???";
                // The high nibble of the register byte selects the operation; nibbles without a
                // case, such as 0 or 3, keep "???".
                switch (byosi)
                {
                  case 2:
                    stInstruction70 = "ADC";
                    break;

                  case 4:
                    stInstruction70 = "MAX";
                    break;

                  case 5:
                    stInstruction70 = "MIN";
                    break;

                  case 6:
                    stInstruction70 = "EMUL";
                    break;

                  case 7:
                    stInstruction70 = "EMULU";
                    break;

                  case 8:
                    stInstruction70 = "DIV";
                    break;

                  case 9:
                    stInstruction70 = "DIVU";
                    break;

                  case 12:
                    stInstruction70 = "TST";
                    break;

                  case 13:
                    stInstruction70 = "XOR";
                    break;

                  case 14:
                    stInstruction70 = "STZ";
                    break;

                  case 15:
                    stInstruction70 = "STNZ";
                    break;

                }
                return string.Format("{0,-9}#{1}, {2}", stInstruction70, iImm70, stRegDest70);

              case 115: //0xfd73 MVTC imm, Rs
              case 119: //0xfd77 MVTC imm, Rs
              case 123: //0xfd7b MVTC imm, Rs
              case 127: //0xfd7f MVTC imm, Rs
                byte byOp73 = (byte)(by10_1 >> 4);
                // Only a high nibble of 0 is accepted; the immediate width is taken from the
                // second byte in the same way as for the immediate-operand group above.
                if (byOp73 == 0)
                {
                  ImmType it73 = GetImmediateType(by10_0, 2);
                  int iImm73 = ReadImmediate(it73);
                  byte byc73 = (byte)BitHelper.GetBits(by10_1, 0, 4);
                  return string.Format("{0,-9}#0x{1:X8}, 0x{1:X2}, {2}", "MVTC", iImm73, byc73);
                }
                return "???";

              default:
                return "???";
            }
          }

        case 254: //0xfe
          {
            byte by11 = ReadByte();
            // Second bytes 0xC0 to 0xDF are unsigned indexed loads with bit 4 choosing W; 0x40 to
            // 0x7F are signed loads and 0x00 to 0x3F stores, both with size from bits 4 and 5. All
            // other values are rejected.
            if (BitHelper.GetBits(by11, 5, 3) == 6u)
            {
              char chCmem = 'B';
              if (BitHelper.GetBit(by11, 4) == 1)
                chCmem = 'W';

              string stRegDest1 = GetReg(by11, 0);
              byte by12 = ReadByte();
              string stRegFrom2 = GetReg(by12, 4);
              string stRegFrom1 = GetReg(by12, 0);
              // The bracketed pair is the second byte's low nibble and the third byte's high
              // nibble; the third byte's low nibble is the register.
              return string.Format("{0,-9}[{1},{2}], {3}", "MOVU." + chCmem, stRegDest1, stRegFrom2, stRegFrom1);
            }
            if (BitHelper.GetBits(by11, 6, 2) == 1u)
            {
              char cCmem = GetSize(by11, 4);
              string stRegDest1 = GetReg(by11, 0);
              byte by12 = ReadByte();
              string stRegFrom2 = GetReg(by12, 4);
              string stRegFrom1 = GetReg(by12, 0);
              return string.Format("{0,-9}[{1},{2}], {3}", "MOV." + cCmem, stRegDest1, stRegFrom2, stRegFrom1);
            }
            if (BitHelper.GetBits(by11, 6, 2) == 0u)
            {
              char cCmem = GetSize(by11, 4);
              string stRegDest1 = GetReg(by11, 0);
              byte by12 = ReadByte();
              string stRegFrom2 = GetReg(by12, 4);
              string stRegFrom1 = GetReg(by12, 0);
              // The store form prints the register first and the bracketed pair second, the
              // reverse of the load layout.
              return string.Format("{0,-9}{1}, [{2},{3}]", "MOV." + cCmem, stRegFrom1, stRegDest1, stRegFrom2);
            }
            return "???";
          }

        case 207: //0xcf MOV.<mem> Rs, Rd
        case 223: //0xdf
        case 239: //0xef
          {
            byte byCf = ReadByte();
            string stRegSrcCf = GetReg(byCf, 4);
            string stRegDestCf = GetReg(byCf, 0);
            // Bits 4 and 5 give the size: 0xCF is B, 0xDF W and 0xEF L. Matching these opcodes
            // here keeps them out of the default branch, which would read their low bits as
            // register direct and reject them.
            cMnem = GetSize(by0, 4);
            return string.Format("{0,-9}{1}, {2}", "MOV." + cMnem, stRegSrcCf, stRegDestCf);
          }

        case 240: //0xf0 BSET/BCLR #imm3, mem.B
        case 241:
        case 242:
        case 243:
          {
            // The address mode comes from the opcode's low two bits; 243, register direct, leaves
            // the memory operand "???".
            adm = GetAddressMode(by0, 0);
            byte byF0 = ReadByte();
            string stRegF0 = GetReg(byF0, 4);
            byte byBitF0 = (byte)BitHelper.GetBits(byF0, 0, 3);
            string stMemF0 = "???";
            switch (adm)
            {
              case AdrMode.RegIndirect: //[Rd].B
                stMemF0 = string.Format("[{0}].B", stRegF0);
                break;

              case AdrMode.RegIndirectDisp8: //dsp8[Rd].B
                uint uiDispF0 = ReadByte();
                stMemF0 = string.Format("{0}[{1}].B", uiDispF0, stRegF0);
                break;

              case AdrMode.RegIndirectDisp16: //dsp16[Rd].B
                uint uiDispF0_16 = ReadUInt16();
                stMemF0 = string.Format("{0}[{1}].B", uiDispF0_16, stRegF0);
                break;
            }

            string stOpF0 = "???";
            // Bit 3 of the second byte picks BCLR over BSET, and bits 0 to 2 are the bit number, 0
            // to 7.
            if (BitHelper.GetBit(byF0, 3) == 1)
              stOpF0 = "BCLR";
            else
              stOpF0 = "BSET";

            return string.Format("{0,-9}#{1}, {2}", stOpF0, byBitF0, stMemF0);
          }

        case 244: //0xf4 BTST #imm3, mem.B / PUSH.<mem> mem
        case 245:
        case 246:
        case 247:
          {
            adm = GetAddressMode(by0, 0);
            byte byF4 = ReadByte();
            string stRegF4 = GetReg(byF4, 4);
            string stMemF4 = "???";
            switch (adm)
            {
              case AdrMode.RegIndirect: //[Rs]
                stMemF4 = string.Format("[{0}]", stRegF4);
                break;

              case AdrMode.RegIndirectDisp8: //dsp8[Rs]
                uint uiDispF4 = ReadByte();
                stMemF4 = string.Format("{0}[{1}]", uiDispF4, stRegF4);
                break;

              case AdrMode.RegIndirectDisp16: //dsp16[Rs]
                uint uiDispF4_16 = ReadUInt16();
                stMemF4 = string.Format("{0}[{1}]", uiDispF4_16, stRegF4);
                break;
            }

            // Bit 3 clear means BTST with a three-bit bit number. Otherwise bits 2 and 3 equal to
            // 2 mean PUSH with the size from bits 0 and 1, and anything else is rejected.
            if (BitHelper.GetBit(byF4, 3) == 0) //BTST
            {
              byte byBitF4 = (byte)BitHelper.GetBits(byF4, 0, 3);
              return string.Format("{0,-9}#{1}, {2}.B", "BTST", byBitF4, stMemF4);
            }
            if (BitHelper.GetBits(byF4, 2, 2) == 2u) //PUSH.<mem>
            {
              char cSizeF4 = GetSize(byF4, 0);
              return string.Format("{0,-9}{1}", "PUSH." + cSizeF4, stMemF4);
            }
            return "???";
          }

        case 248: //0xf8
        case 249: //0xf9
        case 250: //0xfa
          {
            //MOV.<mem> #imm, memory
            byte by14 = ReadByte();
            // One byte holds the register in its high nibble, the immediate width in bits 2 and 3
            // and the size in bits 0 and 1; the address mode comes from the opcode.
            string stRegDest14 = GetReg(by14, 4);
            ImmType it14 = GetImmediateType(by14, 2);
            char cSize14 = GetSize(by14, 0);
            AdrMode adm14 = GetAddressMode(by0, 0);

            string stParameter = "???";
            switch (adm14)
            {
              case AdrMode.RegIndirect: //MOV.L #0x780, [R1].L
                stParameter = string.Format("[{0}].{1}", stRegDest14, cSize14);
                break;

              case AdrMode.RegIndirectDisp8: //MOV.L #0x780, 8[R1].L
                ulong uiDisplacementSrc = ReadByte();

                stParameter = string.Format("{0}[{1}].{2}", uiDisplacementSrc, stRegDest14, cSize14);
                break;

              case AdrMode.RegIndirectDisp16: //MOV.L #0x780, 2000[R1].L
                ulong uiDisplacementSrc16 = ReadUInt16();
                stParameter = string.Format("{0}[{1}].{2}", uiDisplacementSrc16, stRegDest14, cSize14);
                break;
            }

            // ReadImmediate runs only here, after the switch has read any displacement, which
            // matches the order displacement then immediate. The displacement is printed unscaled
            // in decimal.
            return string.Format("{0,-9}#{1}, {2}", "MOV." + cSize14, ReadImmediate(it14), stParameter);
          }

        case 251: //0xfb
          {
            byte by13 = ReadByte();
            string stRegDest13 = GetReg(by13, 4);
            // Example: FB 16 05 has register R1 in the high nibble and width SIMM8 from bits 2 and
            // 3, so one more byte is read and the text is MOV.L #5, R1.
            ImmType it13 = GetImmediateType(by13, 2);

            return string.Format("{0,-9}#{1}, {2}", "MOV.L", ReadImmediate(it13), stRegDest13);
          }

        default:
          {
            //MOV with memory operands
            byte byLea = (byte)BitHelper.GetBits(by0, 6, 2);
            // Opcodes with both top bits set that were not matched above are register and memory
            // moves: bits 4 and 5 give the size and the two low bit pairs give the address modes.
            if (byLea == 0x03)
            {
              byte byLea0 = (byte)BitHelper.GetBits(by0, 2, 2);
              byte byLea1 = (byte)BitHelper.GetBits(by0, 0, 2);

              // Bits 2 and 3 equal to 3 mean the destination is a register, so this is a load
              // whose source mode is bits 0 and 1. Example: CC 12 gives MOV.B [R1], R2.
              if (byLea0 == 0x03)
              {
                //Load from memory to register
                cMnem = GetSize(by0, 4);
                adm = GetAddressMode(by0, 0);
                byRead = ReadByte();
                uiDisplacement = 0;
                switch (adm)
                {
                  case AdrMode.RegIndirect: //[Rs]
                    uiDisplacement = 0;

                    break;

                  case AdrMode.RegIndirectDisp8: //disp8[Rs]
                    uiDisplacement = ReadByte();

                    break;

                  case AdrMode.RegIndirectDisp16: //disp16[Rs]
                    uiDisplacement = ReadUInt16();

                    break;

                  default:
                    return "???";
                }

                // FormatLoad scales the displacement by the access size before printing it.
                return FormatLoad(cMnem, GetReg(byRead, 4), uiDisplacement, GetReg(byRead, 0), false);
              }
              else
              {
                // Bits 0 and 1 equal to 3 mean the source is a register, so this is a store whose
                // destination mode is bits 2 and 3.
                if (byLea1 == 0x03)
                {
                  //Store from register to memory
                  cMnem = GetSize(by0, 4);
                  AdrMode adrModeReg = GetAddressMode(by0, 2);
                  byRead = ReadByte();
                  uint uiDisp = 0;
                  switch (adrModeReg)
                  {
                    case AdrMode.RegIndirect: //[%Rd].cMem
                      uiDisp = 0;

                      break;

                    case AdrMode.RegIndirectDisp8: //%Rs[%Rd].cMem
                      uiDisp = ReadByte();
                      break;

                    case AdrMode.RegIndirectDisp16: //%Rs[%Rd].cMem
                      uiDisp = ReadUInt16();

                      break;

                    default:
                      return "???";
                  }

                  // For stores the low nibble is the stored register and the high nibble the
                  // address register.
                  return FormatStore(cMnem, GetReg(byRead, 0), GetReg(byRead, 4), uiDisp);
                }

                //Load from memory-indirect to register-indirect
                cMnem = GetSize(by0, 4);
                // Neither pair is 3, so both operands are memory; the source displacement is read
                // before the destination displacement, matching the byte order.
                AdrMode adrModeSrc = GetAddressMode(by0, 0);
                AdrMode adrModeDest = GetAddressMode(by0, 2);

                byRead = ReadByte();
                uiDisplacement = 0;
                switch (adrModeSrc)
                {
                  case AdrMode.RegIndirect:
                    uiDisplacement = 0;
                    break;

                  case AdrMode.RegIndirectDisp8:
                    uiDisplacement = ReadByte();
                    break;

                  case AdrMode.RegIndirectDisp16:
                    uiDisplacement = ReadUInt16();
                    break;

                  default:
                    return "???";
                }
                string stMem = "???";
                // Memory-to-memory displacements are printed unscaled, in decimal with a # prefix;
                // a displacement byte of 0 prints the same as plain register indirect.
                if (uiDisplacement > 0)
                  stMem = string.Format("#{0}[{1}]", uiDisplacement, GetReg(byRead, 4));
                else
                  stMem = string.Format("[{0}]", GetReg(byRead, 4));
                uiDisplacement = 0;
                switch (adrModeDest)
                {
                  case AdrMode.RegIndirect:
                    uiDisplacement = 0;

                    break;

                  case AdrMode.RegIndirectDisp8:
                    uiDisplacement = ReadByte();

                    break;

                  case AdrMode.RegIndirectDisp16:
                    uiDisplacement = ReadUInt16();

                    break;

                  default:
                    return "???";
                }
                string stRd1 = "???";
                if (uiDisplacement > 0)
                  stRd1 = string.Format("#{0}[{1}]", uiDisplacement, GetReg(byRead, 0));
                else
                  stRd1 = string.Format("[{0}]", GetReg(byRead, 0));

                return string.Format("{0,-9}{1}, {2}", "MOV." + cMnem, stMem, stRd1);
              }
            }
            // Remaining opcodes are grouped by high nibble into short branches and short moves.
            byte byBra = (byte)(by0 >> 4);
            switch (byBra)
            {
              case 0x00:
                if (BitHelper.GetBit(by0, 3) == 1)
                {
                  //BRA.S
                  uint uiBraDisplacement = BitHelper.GetBits(by0, 0, 3);
                  // A three-bit displacement of 0, 1 or 2 stands for 8, 9 or 10, and 3 to 7 stand
                  // for themselves, so 0x09 shows 9 and 0x0B shows 3.
                  if (uiBraDisplacement < 3u)
                    uiBraDisplacement += 8;
                  return string.Format("{0,-9}{1}   (0x{2:X8})", "BRA.S", uiBraDisplacement, _uiInstructionAddress + uiBraDisplacement);
                }
                // Opcodes 0x01 and 0x07, which have bit 3 clear and no case above, land here and
                // give "???".
                break;

              case 0x01: //BEQ.S / BNE.S
                {
                  // Bit 3 picks EQ for 0x10 to 0x17 and NE for 0x18 to 0x1F, with the same
                  // displacement rule as BRA.S.
                  byte byCnd = BitHelper.GetBit(by0, 3);
                  string stB = string.Format("B{0}.S", GetCondition(byCnd));
                  uint uiDisplacement1 = BitHelper.GetBits(by0, 0, 3);
                  if (uiDisplacement1 < 3u)
                    uiDisplacement1 += 8;
                  return string.Format("{0,-9}{1}   (0x{2:X8})", stB, uiDisplacement1, _uiInstructionAddress + uiDisplacement1);
                }

              case 0x02: //Bcnd.B
                {
                  // The low nibble is the full condition code, so 0x2E gives RA and prints as
                  // BRA.B, while 0x2F has no condition name.
                  byte byCnd2 = (byte)BitHelper.GetBits(by0, 0, 4);
                  string stB2 = string.Format("B{0}.B", GetCondition(byCnd2));
                  // The displacement is one signed byte, so F0 steps back 16 bytes from the
                  // instruction address.
                  int iDisplacement2 = ReadSByte();
                  return string.Format("{0,-9}{1}   (0x{2:X8})", stB2, iDisplacement2, _uiInstructionAddress + iDisplacement2);
                }

              case 0x05: //0x58 - 0x5f MOVU.<mem>
                // Only 0x58 to 0x5F reach here, because 0x50 to 0x57 are matched earlier as AND
                // and OR; bit 2 picks W over B.
                if (BitHelper.GetBit(by0, 3) == 1)
                {
                  //Size of memory
                  cMnem = 'B';
                  if (BitHelper.GetBit(by0, 2) == 1)
                    cMnem = 'W';

                  adm = GetAddressMode(by0, 0);

                  byRead = ReadByte();

                  string stReg57_1 = GetReg(byRead, 4);
                  string stReg57_2 = GetReg(byRead, 0);
                  // Register direct mode gives a register-to-register MOVU and reads no
                  // displacement.
                  if (adm == AdrMode.Reg)
                  {
                    return string.Format("{0,-9}{1}, {2}", "MOVU." + cMnem, stReg57_1, stReg57_2);
                  }

                  uint ui = 0;
                  switch (adm)
                  {
                    case AdrMode.RegIndirect:
                      ui = 0;
                      break;

                    case AdrMode.RegIndirectDisp8:
                      ui = ReadByte();
                      break;

                    case AdrMode.RegIndirectDisp16:
                      ui = ReadUInt16();
                      break;

                    default:
                      return "???";
                  }

                  return FormatLoad(cMnem, stReg57_1, ui, stReg57_2, true);
                }
                break;

              // Opcodes 0x80 to 0xBF are short moves whose two registers are three bits each, from
              // the second byte's high and low nibbles.
              case 0x08: //0x80 - 0xbf short MOV / MOVU
              case 0x09:
              case 0x0a:
              case 0x0b:
                {
                  byte by15 = ReadByte();

                  ulong ulDisplacement5 = (ulong)(BitHelper.GetBits(by0, 0, 3) << 2);
                  ulDisplacement5 |= BitHelper.GetBit(by0, 7);
                  ulDisplacement5 <<= 1;
                  ulDisplacement5 |= BitHelper.GetBit(by0, 3);
                  // The 0xB nibble is the unsigned load, with bit 3 choosing W. 0x8X, 0x9X and
                  // 0xAX take B, W or L from bits 4 and 5 and use bit 3 to choose load over store.
                  if (byBra == 0x0b)
                  {
                    //MOVU.B
                    char chSize = 'B';
                    if (BitHelper.GetBit(by0, 3) == 1)
                      chSize = 'W';

                    return FormatLoad(chSize, GetShortReg(by15, 4), (uint)ulDisplacement5, GetShortReg(by15, 0), true);
                  }
                  cMnem = GetSize(by0, 4);
                  if (BitHelper.GetBit(by0, 3) == 0)
                  {
                    //Store from register to memory
                    return FormatStore(cMnem, GetShortReg(by15, 0), GetShortReg(by15, 4), (uint)ulDisplacement5);
                  }
                  else
                  {
                    //Load from memory to register
                    return FormatLoad(cMnem, GetShortReg(by15, 4), (uint)ulDisplacement5, GetShortReg(by15, 0), false);
                  }
                }

              default:
                return "???";
            }
            // Reached only from the high-nibble 0 and 5 cases when their bit test fails.
            return "???";
          }
      }
    }

    /// <summary>
    /// <i>Memex byte</i> contains the size of access and the addressing mode. This method handles this byte to disassemble instruction.
    /// </summary>
    /// <returns></returns>
    private static string DisassembleMemex()
    {
      // The memex byte packs the size in bits 6 and 7, the operation in bits 2 to 5 and the
      // address mode in bits 0 and 1.
      byte by = ReadByte();

      string stSize = GetMemex(by);
      AdrMode adm = GetAddressMode(by, 0);

      // Example: 06 09 12 04 has memex 09, giving size B, operation 2 (ADD) and mode 1; then
      // register byte 12 and displacement 04, giving ADD 4[R1].B, R2.
      byte by0 = (byte)BitHelper.GetBits(by, 2, 4);
      string stInstruction = "???";
      string stRegDest = "???";
      string stRegSrc = "???";

      byte by6;

      switch (by0)
      {
        case 0x00: //SUB
          stInstruction = "SUB";
          byte by1 = ReadByte();
          stRegDest = GetReg(by1, 4);
          stRegSrc = GetReg(by1, 0);
          break;

        case 0x01: //CMP
          stInstruction = "CMP";
          byte by2 = ReadByte();
          stRegDest = GetReg(by2, 4);
          stRegSrc = GetReg(by2, 0);
          break;

        case 0x02:  //ADD
          stInstruction = "ADD";
          byte by3 = ReadByte();
          stRegDest = GetReg(by3, 4);
          stRegSrc = GetReg(by3, 0);
          break;

        case 0x03: //MUL
          stInstruction = "MUL";
          byte by4 = ReadByte();
          stRegDest = GetReg(by4, 4);
          stRegSrc = GetReg(by4, 0);
          break;

        case 0x04: //AND
          stInstruction = "AND";
          byte by5 = ReadByte();
          stRegDest = GetReg(by5, 4);
          stRegSrc = GetReg(by5, 0);
          break;

        case 0x05: //OR
          stInstruction = "OR";
          by6 = ReadByte();
          stRegDest = GetReg(by6, 4);
          stRegSrc = GetReg(by6, 0);
          break;

        // Operation 8 has an extra sub-opcode byte before the register byte; sub-opcodes without a
        // case leave "???".
        case 0x08:
          byte by0_1 = ReadByte();
          byte by0_2 = ReadByte();
          stRegDest = GetReg(by0_2, 4);
          stRegSrc = GetReg(by0_2, 0);

          switch (by0_1)
          {
            case 0x00: //SBB
              // SBB and ADC are accepted only with size L; any other size leaves the mnemonic
              // "???".
              if (stSize == "L")
                stInstruction = "SBB";
              break;

            case 0x02: //ADC
              if (stSize == "L")
                stInstruction = "ADC";
              break;

            case 0x04: //MAX
              stInstruction = "MAX";
              break;

            case 0x05: //MIN
              stInstruction = "MIN";
              break;

            case 0x06: //EMUL
              stInstruction = "EMUL";
              break;

            case 0x07: //EMULU
              stInstruction = "EMULU";
              break;

            case 0x08: //DIV
              stInstruction = "DIV";
              break;

            case 0x09: //DIVU
              stInstruction = "DIVU";
              break;

            case 0x0c: //TST
              stInstruction = "TST";
              break;

            case 0x0d: //XOR
              stInstruction = "XOR";
              break;

            case 0x10: //XCHG
              stInstruction = "XCHG";
              break;

            case 0x11: //ITOF
              stInstruction = "ITOF";
              break;
          }
          break;

      }
      string stParameter = "???";
      // Displacement bytes follow the register bytes and are printed unscaled; register direct
      // mode 3 has no case and leaves "???".
      switch (adm)
      {
        case AdrMode.RegIndirect: //[R1].B
          stParameter = string.Format("[{0}].{1}", stRegDest, stSize);
          break;

        case AdrMode.RegIndirectDisp8: //8[R1].W
          ulong uiDisplacementSrc = ReadByte();

          stParameter = string.Format("{0}[{1}].{2}", uiDisplacementSrc, stRegDest, stSize);
          break;

        case AdrMode.RegIndirectDisp16: //2000[R1].W
          ulong uiDisplacementSrc16 = ReadUInt16();
          stParameter = string.Format("{0}[{1}].{2}", uiDisplacementSrc16, stRegDest, stSize);
          break;
      }


      // The memory operand is printed first, then the low-nibble register.
      return string.Format("{0,-9}{1}, {2}", stInstruction, stParameter, stRegSrc);
    }

    /// <summary>
    /// Disassembles three operand instructions, operating register against register.
    /// </summary>
    /// <returns></returns>
    private static string Disassemble3OpReg()
    {
      // The first byte after 0xFF holds the operation in its high nibble and a register in its low
      // nibble; the second byte holds two more registers.
      byte by16 = ReadByte();

      byte by0 = ReadByte();
      string stRegDest = GetReg(by0, 0);
      string stRegFrom = GetReg(by0, 4);
      string stRegSrc = GetReg(by16, 0);
      byte by1 = (byte)BitHelper.GetBits(by16, 4, 4);
      string stInstruction = "???";
      switch (by1)
      {
        case 0x00:
          stInstruction = "SUB";
          break;

        case 0x02:  //ADD
          stInstruction = "ADD";
          break;

        case 0x03: //MUL
          stInstruction = "MUL";
          break;

        case 0x04: //AND
          stInstruction = "AND";
          break;

        case 0x05: //OR
          stInstruction = "OR";
          break;
      }
      // The print order is the second byte's high nibble, its low nibble, then the first byte's
      // low nibble. Example: FF 21 34 gives ADD R3, R4, R1; operation nibbles 1 and 6 to 15 keep
      // "???".
      return string.Format("{0,-9}{1}, {2}, {3}", stInstruction, stRegFrom, stRegDest, stRegSrc);
    }

    /// <summary>
    /// Helper method to disassemble instruction with a four bit immediate value.
    /// </summary>
    /// <param name="stOpCode">Opcode of the logical instruction.</param>
    /// <returns>Disassembled string.</returns>
    private static string DisassembleUImm4Rd(string stOpCode)
    {
      byte byOperand = ReadByte();

      string stRegDest = GetReg(byOperand, 0);
      // The high nibble is the immediate, 0 to 15. Example: 62 51 gives ADD #5, R1.
      string stImmediate = string.Format("#{0}", byOperand >> 4);

      return string.Format("{0,-9}{1}, {2}", stOpCode, stImmediate, stRegDest);
    }

    /// <summary>
    /// Helper method to disassemble instruction with a five bit immediate value.
    /// </summary>
    /// <param name="stOpCode">Opcode of the logical instruction.</param>
    /// <param name="by0">First opcode byte, holding the most significant bit of the immediate.</param>
    /// <returns>Disassembled string.</returns>
    private static string DisassembleImm5Rd(string stOpCode, byte by0)
    {
      byte byOperand = ReadByte();

      string stReg = GetReg(byOperand, 0);
      uint uiImm5 = (uint)BitHelper.GetBit(by0, 0) << 4;
      uiImm5 |= BitHelper.GetBits(byOperand, 4, 4);

      // Unlike most formats here, this one has no space after the comma.
      return string.Format("{0,-9}#{1},{2}", stOpCode, uiImm5, stReg);
    }

    /// <summary>
    /// For some handled instructions, memex byte is processed and static disassemble method is called.
    /// </summary>
    /// <param name="stOpCode">Intruction opcode.</param>
    /// <param name="adrMode"><see cref="AdrMode"/> specificies. Immediate, registers, etc.</param>
    /// <returns>Disassembled instruction or "???" if unhandled.</returns>
    private static string DisassembleMemexUBorRs(string stOpCode, AdrMode adrMode)
    {
      // The high nibble is the register used in the first operand, plain or as a memory base, and
      // the low nibble is the second operand.
      byte byOpRegs = ReadByte();

      string stRegDest = GetReg(byOpRegs, 4);
      string stRegSrc = GetReg(byOpRegs, 0);
      string stAddress = "???";

      // Every memory operand carries .UB, and displacements print in decimal without scaling.
      switch (adrMode)
      {
        case AdrMode.Reg: //SUB Rs, Rd
          stAddress = stRegDest;
          break;

        case AdrMode.RegIndirect: //SUB [Rs].UB, Rd
          stAddress = string.Format("[{0}].UB", stRegDest);
          break;

        case AdrMode.RegIndirectDisp8: //SUB 255[Rs].UB, Rd
          uint uiDisplacementSrc = ReadByte();
          stAddress = string.Format("{0}[{1}].UB", uiDisplacementSrc, stRegDest);
          break;

        case AdrMode.RegIndirectDisp16: //SUB 256[Rs].UB, Rd
          uint uiDisplacementSrc16 = ReadUInt16();
          stAddress = string.Format("{0}[{1}].UB", uiDisplacementSrc16, stRegDest);
          break;
      }

      return string.Format("{0,-9}{1}, {2}", stOpCode, stAddress, stRegSrc);
    }

    /// <summary>
    /// Concatenates the string containg the memory instruction to be used.
    /// </summary>
    /// <param name="cSize">Memory size</param>
    /// <param name="stRegSrc">Register containing the value to store</param>
    /// <param name="stRegAddress">Register containing the destination memory address</param>
    /// <param name="uiDisplacement">Displacemant from the destination address</param>
    /// <returns>Disassemble instruction.</returns>
    private static string FormatStore(char cSize, string stRegSrc, string stRegAddress, uint uiDisplacement)
    {
      string stInstruction = "MOV." + cSize;

      // The raw displacement counts units of the access size, so it is multiplied by 4 for L and 2
      // for W and left alone for B. Example: L with 3 gives 12, printed 0xC[R2].
      if (cSize == 'L')
        uiDisplacement *= 4;
      else if (cSize == 'W')
        uiDisplacement *= 2;

      // A zero displacement drops the number and prints only the bracketed register.
      if (uiDisplacement > 0)
        return string.Format("{0,-9}{1}, 0x{2:X}[{3}]", stInstruction, stRegSrc, uiDisplacement, stRegAddress);

      return string.Format("{0,-9}{1}, [{2}]", stInstruction, stRegSrc, stRegAddress);
    }

    /// <summary>
    /// Concatenates the string containg the memory instruction to be used.
    /// </summary>
    /// <param name="cSize">Memory size</param>
    /// <param name="stRegAddress">Register containing the source memory address</param>
    /// <param name="uiDisplacement">Displacemant from the source address</param>
    /// <param name="stRegDest">Register to load the memory content</param>
    /// <param name="bUnsigned">True for an unsigned load (MOVU)</param>
    /// <returns>Disassemble instruction.</returns>
    private static string FormatLoad(char cSize, string stRegAddress, uint uiDisplacement, string stRegDest, bool bUnsigned)
    {
      string stInstruction = string.Empty;

      // bUnsigned changes only the mnemonic; the operand layout is the same for MOV and MOVU.
      if (bUnsigned)
      {
        stInstruction = "MOVU." + cSize;
      }
      else
      {
        stInstruction = "MOV." + cSize;
      }

      // Same scaling as FormatStore: W with 5 gives 10, printed 0xA.
      if (cSize == 'L')
        uiDisplacement *= 4;
      else if (cSize == 'W')
        uiDisplacement *= 2;

      if (uiDisplacement > 0)
        return string.Format("{0,-9}0x{1:X}[{2}], {3}", stInstruction, uiDisplacement, stRegAddress, stRegDest);

      // The bracketed source comes first and the destination register second, the reverse of
      // FormatStore.
      return string.Format("{0,-9}[{1}], {2}", stInstruction, stRegAddress, stRegDest);
    }

    /// <summary>
    /// Return RX family register name from string operand.
    /// </summary>
    /// <param name="ui">Operand from instruction.</param>
    /// <param name="nPos">Bit position</param>
    /// <returns>Register name.</returns>
    private static string GetReg(uint ui, int nPos)
    {
      // Four bits give R0 to R15, printed in decimal.
      return string.Format("R{0}", BitHelper.GetBits(ui, nPos, 4));
    }

    /// <summary>
    /// Returns register name of opcodes with reduced set.
    /// </summary>
    /// <param name="ui">Operand bits.</param>
    /// <param name="nPos">Bit position.</param>
    /// <returns>Disassembled to a string.</returns>
    private static string GetShortReg(uint ui, int nPos)
    {
      // Three bits give only R0 to R7; used by the compact forms whose register fields are
      // narrower.
      return string.Format("R{0}", BitHelper.GetBits(ui, nPos, 3));
    }

    /// <summary>
    /// Returns effective address mode for a processed opcode fetched.
    /// </summary>
    /// <param name="by">Opcode.</param>
    /// <param name="nPos">Start bit position</param>
    /// <returns>Bit position into <see cref="AdrMode"/>.</returns>
    private static AdrMode GetAddressMode(byte by, int nPos)
    {
      // Two bits: 0 is indirect, 1 uses an 8-bit displacement, 2 a 16-bit displacement and 3
      // register direct.
      return (AdrMode)(byte)BitHelper.GetBits(by, nPos, 2);
    }

    /// <summary>
    /// Returns <see cref="ImmType"/> for the RX opcode.
    /// </summary>
    /// <param name="by">Opcode.</param>
    /// <param name="byPos">Bit position.</param>
    /// <returns>Immediate type.</returns>
    private static ImmType GetImmediateType(byte by, byte byPos)
    {
      // Field 0 selects IMM32; 1 to 3 select the signed 8, 16 and 24-bit forms.
      return (ImmType)(byte)BitHelper.GetBits(by, byPos, 2);
    }

    /// <summary>
    /// Returns the operand size represented in the opcode.
    /// </summary>
    /// <param name="by">Opcode</param>
    /// <param name="byPos">Bit position.</param>
    /// <returns>Size to operate.</returns>
    private static char GetSize(byte by, byte byPos)
    {
      // A field value of 3 keeps '?', which later makes DisassembleInstruction report failure for
      // the whole line.
      char cResult = '?';
      switch (BitHelper.GetBits(by, byPos, 2))
      {
        case 0x00:
          cResult = 'B';
          break;

        case 0x01:
          cResult = 'W';
          break;

        case 0x02:
          cResult = 'L';
          break;
      }

      return cResult;
    }

    /// <summary>
    /// Get the memex instruction type.
    /// </summary>
    /// <param name="by"></param>
    /// <returns>Size to operate.</returns>
    /// <remarks>
    /// 8-bit unit			B	  00<br/>
    /// 16-bit unit		    W	  01<br/>
    /// 32-bit unit		    L	  10<br/>
    /// 16-bit unit, unsigned	UW	  11</remarks>
    private static string GetMemex(byte by)
    {
      string chResult = "??";
      // Unlike GetSize, value 3 is valid here and gives the unsigned word size "UW"; the field is
      // always bits 6 and 7.
      switch (BitHelper.GetBits(by, 6, 2))
      {
        case 0x00:
          chResult = "B";
          break;

        case 0x01:
          chResult = "W";
          break;

        case 0x02:
          chResult = "L";
          break;

        case 0x03:
          chResult = "UW";
          break;
      }

      return chResult;
    }

    /// <summary>
    /// Parses conditional branch code from opcodes.
    /// </summary>
    /// <param name="byCondition">Opcode by.</param>
    /// <returns>Branch condition.</returns>
    private static string GetCondition(byte byCondition)
    {
      // Codes 0 to 14 have names, with 14 meaning RA; 15 and above give "???". The short and word
      // branches pass only 0 or 1, so they get EQ or NE.
      switch (byCondition)
      {
        case (byte)0x00: //EQ
          return "EQ";

        case (byte)0x01: //NE
          return "NE";

        case (byte)0x02: //GEU
          return "GEU";

        case (byte)0x03: //LTU
          return "LTU";

        case (byte)0x04: //GTU
          return "GTU";

        case (byte)0x05: //LEU
          return "LEU";

        case (byte)0x06: //PZ
          return "PZ";

        case (byte)0x07: //N
          return "N";

        case (byte)0x08: //GE
          return "GE";

        case (byte)0x09: //LT
          return "LT";

        case (byte)0x0a: //GT
          return "GT";

        case (byte)0x0b: //LE
          return "LE";

        case (byte)0x0c: //O
          return "O";

        case (byte)0x0d: //NO
          return "NO";

        case (byte)0x0e: //RA
          return "RA";

        default:
          return "???";
      }
    }
  }
}
