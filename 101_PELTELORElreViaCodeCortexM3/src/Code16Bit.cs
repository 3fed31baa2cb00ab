/*
 * Encodes 16-bit Thumb instructions for the Cortex-M3 target and appends each one to the
 * instruction stream held by the CPU object given to the constructor. The public Code methods
 * first check that the operands fit a 16-bit form, mostly that registers are R0 to R7 and that
 * constants fit their immediate fields. They then start from a fixed opcode pattern, fill the
 * register and immediate fields through the SetBits helpers and append the result, while the Make
 * methods only return the encoding. Every false result is returned before anything is appended, so
 * the stream is unchanged when no 16-bit form fits. Type size, signedness and commutativity come
 * from the CPU's adapter.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.CodeCortexM3;


namespace PELTELOR.ElreVia.CodeCortexM3
{
    public class Code16Bit
    {
        /// <summary>
        /// The CPU must be set for any method that appends or queries the adapter, since both go
        /// through it.
        /// </summary>
        public Code16Bit(CodeCortexM3 cpu)
        {
            _cpu = cpu;
        }

        /// <summary>
        /// Builds a PUSH register list: R0 to R7 set bits 0 to 7 and LR (register 14) sets bit 8,
        /// so PUSH {R4, LR} gives 0xB400 | 0x110 = 0xB510. Any other register above R7 makes it
        /// return false with usInstruction left at 0. A duplicate register sets the same bit again.
        /// </summary>
        public bool MakePush(out UInt16 usInstruction, params IRegister[] regs)
        {
            usInstruction = 0;

            // An empty list would leave only the bare 0xB400 pattern with no registers in it.
            _cpu.Assert(regs.Length >= 1, "Invalid push");
            UInt32 ui = 0;
            foreach (IRegister reg in regs)
            {
                // LR is tested before the low-register check because it is the one high register
                // this encoding accepts.
                if (reg.Num == 14)   // LR
                {
                    SetBit(ref ui, 8, true);
                }
                else if (Is16BitReg(reg) == false)
                {
                    return false;
                }
                else
                {
                    SetBit(ref ui, reg.Num, true);
                }
            }
            // The list is at most 9 bits wide, so narrowing ui loses nothing before it is merged
            // into the opcode.
            usInstruction = (UInt16)(0xB400 | (UInt16)ui);
            return true;
        }

        /// <summary>
        /// Emits the PUSH built by MakePush and appends nothing when that fails.
        /// </summary>
        public bool CodePush(params IRegister[] regs)
        {
            UInt16 usInstruction = 0;
            if (MakePush(out usInstruction, regs))
            {
                AppendInstruction(usInstruction);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of MakePush for POP: PC (register 15) takes bit 8 instead of LR, so POP {R4, PC}
        /// encodes as 0xBC00 | 0x110 = 0xBD10. Any other high register returns false before
        /// anything is appended.
        /// </summary>
        public bool CodePop(params IRegister[] regs)
        {
            _cpu.Assert(regs.Length >= 1, "Invalid pop");
            UInt32 ui = 0;
            foreach (IRegister reg in regs)
            {
                if (reg.Num == 15)   // PC
                {
                    SetBit(ref ui, 8, true);
                }
                else if (Is16BitReg(reg) == false)
                {
                    return false;
                }
                else
                {
                    SetBit(ref ui, reg.Num, true);
                }
            }
            UInt16 usInstruction = (UInt16)(0xBC00 | (UInt16)ui);
            AppendInstruction(usInstruction);
            return true;
        }

        /// <summary>
        /// Uses the high-register MOV form, so any of the 16 registers can be source or
        /// destination. The source fills the 4-bit field at bits 3 to 6, and the destination is
        /// split into its low three bits at 0 to 2 and its bit 3 at bit 7. Moving R9 to R10 gives
        /// 0x4600 | 0x48 | 0x02 | 0x80 = 0x46CA, and the source is the first parameter.
        /// </summary>
        public void CodeMove(IRegister RegSource, IRegister RegDest)
        {
            UInt16 usInstruction = 0x4600;
            SetBits(ref usInstruction, 3, 4, RegSource.Num);
            SetBits(ref usInstruction, 0, 3, RegDest.Num & 0x7);
            SetBit(ref usInstruction, 7, (RegDest.Num & 0x8) != 0);
            AppendInstruction(usInstruction);
        }

        /// <summary>
        /// Emits CMP Rn, #imm8 with Rn in bits 8 to 10. Any byte fits the 8-bit field, so only a
        /// register above R7 makes it fail.
        /// </summary>
        public bool CodeCompareImmediate(IRegister RegCond, byte by)
        {
            if (this.Is16BitReg(RegCond) == false)
            {
                return false;
            }

            UInt16 usInstruction = 0x2800;
            SetReg(ref usInstruction, RegCond, 8);
            this.SetImmediate8us(ref usInstruction, by);
            this.AppendInstruction(usInstruction);
            return true;
        }

        /// <summary>
        /// Picks the low-register CMP (Rn at bits 0 to 2, Rm at bits 3 to 5) when both registers
        /// are R0 to R7, and otherwise the high-register form, which accepts all 16 registers, so
        /// this method never returns false.
        /// </summary>
        public bool CodeCompareRegister(IRegister Reg1, IRegister Reg2)
        {
            if (Reg1.Num < 8 && Reg2.Num < 8)
            {
                UInt16 usInstruction = 0x4280;
                SetReg(ref usInstruction, Reg1, 0);
                SetReg(ref usInstruction, Reg2, 3);
                AppendInstruction(usInstruction);
                return true;
            }

            {
                // In the high form Reg1 is split like the MOV destination, with its low three bits
                // at 0 to 2 and its bit 3 moved to bit 7, and Reg2 takes the whole 4-bit field.
                // Comparing R8 with R1 gives 0x4500 | 0x80 | 0x08 = 0x4588.
                UInt16 usInstruction = 0x4500;
                SetBits(ref usInstruction, 0, 3, Reg1.Num & 0x7);
                SetBit(ref usInstruction, 7, ((Reg1.Num & 0x8) >> 3) == 1);
                SetBits(ref usInstruction, 3, 4, Reg2.Num);
                AppendInstruction(usInstruction);
                return true;
            }
        }

        /// <summary>
        /// Returns a branch encoding without appending it. The byte distance minus 2, halved, is
        /// the halfword count stored in the offset field. Because the Thumb PC reads 4 bytes ahead,
        /// this makes nDistance the distance from the end of the 2-byte branch; for nDistance 6 the
        /// field holds 2.
        /// </summary>
        public UInt16 MakeBranchInstruction(Condition cond, int nDistance)
        {
            _cpu.Assert(nDistance % 2 == 0, "Branch distance not even");
            UInt16 usInstruction = 0;
            // The shift is done on the unsigned value, which differs from an arithmetic shift only
            // in the top bit, so the low bits still hold the two's complement count. For example,
            // nDistance -4 gives 0x7FFFFFFD, whose low 11 bits 0x7FD are -3.
            UInt32 dest = (UInt32)(nDistance - 2) >> 1;
            if (cond == Condition.AL)
            {
                // These limits map to field values -0x400 to 0x3FF, the full signed 11-bit range
                // of the unconditional branch.
                _cpu.Assert(nDistance >= -0x7FE && nDistance <= 0x800, "Branch distance too long");
                usInstruction = 0xE000;
                SetBits(ref usInstruction, 0, 11, dest);
            }
            else
            {
                // A conditional branch has only an 8-bit field, so these limits map to -0x80 to
                // 0x7F. The condition's enum value is written unchanged into bits 8 to 11.
                _cpu.Assert(nDistance >= -0xFE && nDistance <= 0x100, "Branch distance too long");
                usInstruction = 0xD000;
                SetBits(ref usInstruction, 8, 4, (UInt32)cond);
                SetBits(ref usInstruction, 0, 8, dest);
            }
            return usInstruction;
        }

        /// <summary>
        /// Emits MOVS Rd, #imm8 (pattern 0x2000), so only values 0 to 255 and destinations R0 to R7
        /// are accepted; anything else returns false.
        /// </summary>
        public bool CodeLoadConstant(UInt16 us, IRegister RegDest)
        {
            if (this.Is16BitReg(RegDest) == false)
            {
                return false;
            }
            if (this.FitsInImmediate8U(us) == false)
            {
                return false;
            }

            UInt16 usInstruction = 0x2000;
            SetBits(ref usInstruction, 0, 8, us);
            SetReg(ref usInstruction, RegDest, 8);
            this.AppendInstruction(usInstruction);
            return true;
        }

        /// <summary>
        /// Builds an LDR Rt, [PC, #imm] encoding without appending it. The byte offset is divided
        /// by 4 because the field counts words, so offsets 0 to 1020 fit. An offset of 1020 gives
        /// 255, while 1024 gives 256 and returns false, as does any negative offset.
        /// </summary>
        public bool MakeLoadLiteral(UInt32 uiReg, int nPCRelativeOffset, out UInt16 usInstruction)
        {
            _cpu.Assert(nPCRelativeOffset % 2 == 0, "Odd offset");
            usInstruction = 0;

            // uiReg is a raw register number here, not an IRegister, and it must fit the 3-bit Rt
            // field at bits 8 to 10.
            if (uiReg > 7)
            {
                return false;
            }
            int nOffset4Byte = nPCRelativeOffset >> 2;
            if (nOffset4Byte < 0 || nOffset4Byte > 255)
            {
                return false;
            }

            usInstruction = 0x4800;
            SetBits(ref usInstruction, 8, 3, uiReg);
            SetImm8(ref usInstruction, (UInt16)nOffset4Byte);
            return true;
        }

        /// <summary>
        /// Emits a two-register integer operation as one 16-bit instruction, or returns false when
        /// the operator, type or register choice has no such form. Real and LType values are
        /// rejected at once. Several forms take two operands, where the destination is also a
        /// source, so they require Reg1 (or Reg2 for multiply) to be the same register as RegDest.
        /// </summary>
        public bool CodeOperator(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, IRegister RegDest)
        {
            if (_cpu.Adapter.IsReal(tc) || _cpu.Adapter.IsLType(tc))
            {
                return false;
            }

            switch (op)
            {
                case Operator.Add:
                case Operator.AddUnsigned:
                    // When the destination equals the first operand, the high-register ADD Rdn, Rm
                    // form is used. It accepts all 16 registers, so it needs no low-register
                    // check, and the destination is split across bits 0 to 2 and bit 7 as in
                    // CodeMove.
                    if (Reg1 == RegDest)
                    {
                        UInt16 usInstruction = 0x4400;
                        SetBits(ref usInstruction, 3, 4, Reg2.Num);
                        SetBits(ref usInstruction, 0, 3, Reg1.Num & 0x7);
                        SetBit(ref usInstruction, 7, (Reg1.Num & 0x8) != 0);
                        AppendInstruction(usInstruction);
                        return true;
                    }
                    else
                    {
                        // Three distinct operands need the ADDS Rd, Rn, Rm form, whose 3-bit
                        // fields only hold R0 to R7.
                        if (Is16BitReg(Reg1) == false || Is16BitReg(Reg2) == false || Is16BitReg(RegDest) == false)
                        {
                            return false;
                        }

                        UInt16 usInstruction = 0x1800;
                        SetReg(ref usInstruction, Reg1, 3);
                        SetReg(ref usInstruction, Reg2, 6);
                        SetReg(ref usInstruction, RegDest, 0);
                        AppendInstruction(usInstruction);
                        return true;
                    }
                case Operator.And:
                case Operator.BinaryAnd:
                case Operator.Xor:
                case Operator.BinaryXor:
                    {
                        // AND and EOR exist only as Rdn, Rm forms, so the result must overwrite
                        // Reg1.
                        if (Reg1 != RegDest)
                        {
                            return false;
                        }

                        if (Is16BitReg(Reg1) == false || Is16BitReg(Reg2) == false)
                        {
                            return false;
                        }

                        UInt16 usInstruction = 0;
                        switch (op)
                        {
                            case Operator.And:
                            case Operator.BinaryAnd:
                                usInstruction = 0x4000;
                                break;
                            case Operator.Xor:
                            case Operator.BinaryXor:
                                usInstruction = 0x4040;
                                break;
                            case Operator.Or:
                            case Operator.BinaryOr:
                                usInstruction = 0x4300;
                                break;
                            default:
                                _cpu.Assert(false, "Unknown operator");
                                return false;
                        }
                        SetReg(ref usInstruction, RegDest, 0);
                        SetReg(ref usInstruction, Reg2, 3);

                        AppendInstruction(usInstruction);
                        return true;
                    }
                case Operator.Sub:
                case Operator.SubUnsigned:
                    // SUBS Rd, Rn, Rm computes Reg1 minus Reg2, with Reg1 in the Rn field at bits
                    // 3 to 5 and Reg2 in Rm at bits 6 to 8; swapping the fields would reverse the
                    // subtraction.
                    if (Is16BitReg(Reg1) == false || Is16BitReg(Reg2) == false || Is16BitReg(RegDest) == false)
                    {
                        return false;
                    }

                    {
                        UInt16 usInstruction = 0x1A00;
                        SetReg(ref usInstruction, Reg1, 3);
                        SetReg(ref usInstruction, Reg2, 6);
                        SetReg(ref usInstruction, RegDest, 0);
                        AppendInstruction(usInstruction);
                        return true;
                    }
                case Operator.Not:
                    // Bool and Bit are refused because MVNS inverts every bit, which for a value
                    // of 1 gives 0xFFFFFFFE rather than 0.
                    if (tc == TypeClass.Bool || tc == TypeClass.Bit)
                    {
                        return false;
                    }
                    if (Is16BitReg(Reg1) == false || Is16BitReg(RegDest) == false)
                    {
                        return false;
                    }

                    {
                        // MVNS sets every upper bit for narrow types. The extension by the
                        // type's signedness afterwards brings the result back to the type width.
                        UInt16 usInstruction = 0x43C0;
                        SetReg(ref usInstruction, RegDest, 0);
                        SetReg(ref usInstruction, Reg1, 3);
                        AppendInstruction(usInstruction);
                        _cpu.CodeExtendRegister(tc, RegDest);
                        return true;
                    }
                case Operator.Ror:
                    // RORS is a Rdn, Rm form, so the value must already be in the destination
                    // register.
                    if (Reg1 != RegDest)
                    {
                        return false;
                    }
                    if (Is16BitReg(Reg1) == false || Is16BitReg(Reg2) == false)
                    {
                        return false;
                    }

                    {
                        // For types narrower than a word, the CPU's mask helper is called first
                        // with the byte size. Afterwards the result is sign- or zero-extended by
                        // the type's signedness, so the register again holds a value of the type
                        // width.
                        int nSize = _cpu.Adapter.GetTypeSize(tc);
                        if (nSize < 4)
                            _cpu.CodeMaskRegister(Reg1, RegDest, nSize);

                        UInt16 usInstruction = 0x41C0;
                        SetReg(ref usInstruction, RegDest, 0);
                        SetReg(ref usInstruction, Reg2, 3);
                        AppendInstruction(usInstruction);
                        if (_cpu.Adapter.IsSigned(tc))
                        {
                            _cpu.CodeSignExtend(RegDest, RegDest, tc);
                        }
                        else
                            _cpu.CodeZeroExtend(RegDest, RegDest, tc);
                        return true;
                    }
                case Operator.ShiftLeft:
                case Operator.ShiftRight:
                    {
                        if (Reg1 != RegDest)
                        {
                            return false;
                        }
                        if (Is16BitReg(Reg1) == false || Is16BitReg(Reg2) == false)
                        {
                            return false;
                        }

                        // A right shift uses ASRS for signed types so that the sign bit is copied
                        // in, and LSRS for unsigned types so that zeros come in. A left shift uses
                        // LSLS for both.
                        bool bSigned = _cpu.Adapter.IsSigned(tc);
                        UInt16 usInstruction = 0;
                        if (op == Operator.ShiftLeft)
                        {
                            usInstruction = 0x4080;
                        }
                        else
                        {
                            if (bSigned == true)
                            {
                                usInstruction = 0x4100;
                            }
                            else
                            {
                                usInstruction = 0x40C0;
                            }
                        }
                        SetReg(ref usInstruction, RegDest, 0);
                        SetReg(ref usInstruction, Reg2, 3);
                        AppendInstruction(usInstruction);
                        // A left shift can move bits into the sign position of a narrow signed
                        // type, so the result is sign-extended again to the type width; unsigned
                        // results are left as the shift produced them.
                        if (bSigned == true && op == Operator.ShiftLeft)
                        {
                            _cpu.CodeSignExtend(RegDest, RegDest, tc);
                        }
                        return true;
                    }
                case Operator.Mul:
                case Operator.MulUnsigned:
                    {
                        // MULS Rdm, Rn writes its product over the Rm operand, so Reg2 must be the
                        // destination and Reg1 goes in bits 3 to 5. The order of the factors does
                        // not change the product.
                        if (Reg2 != RegDest)
                        {
                            return false;
                        }
                        if (Is16BitReg(Reg2) == false || Is16BitReg(Reg1) == false)
                        {
                            return false;
                        }

                        UInt16 usInstruction = 0x4340;
                        SetReg(ref usInstruction, RegDest, 0);
                        SetReg(ref usInstruction, Reg1, 3);
                        AppendInstruction(usInstruction);
                        return true;
                    }
                // Operators without a case here return false with nothing appended.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Emits an operation between a register and the constant l. bOp1IsConst means the constant
        /// was the left operand. That is accepted only for operators the adapter reports as
        /// commutative, because every encoding here puts the register first, so 10 - x cannot be
        /// written as x - 10. RegDest is passed by reference but is not reassigned here.
        /// </summary>
        public bool CodeOperatorConst(Operator op, TypeClass tc, IRegister Reg1, long l, ref IRegister RegDest, bool bOp1IsConst)
        {
            // Only scalar types that are neither real nor LType get a constant form.
            if (_cpu.Adapter.IsReal(tc) || _cpu.Adapter.IsLType(tc) || _cpu.Adapter.IsScalar(tc) == false)
            {
                return false;
            }

            if (bOp1IsConst == true && _cpu.Adapter.IsCommutative(op) == false)
            {
                return false;
            }

            switch (op)
            {
                case Operator.Add:
                case Operator.Sub:
                case Operator.AddUnsigned:
                case Operator.SubUnsigned:
                    if (Is16BitReg(Reg1) == false || Is16BitReg(RegDest) == false)
                    {
                        return false;
                    }

                    UInt16 usInstruction = 0;
                    // With the same source and destination, the 8-bit immediate form applies (0 to
                    // 255); otherwise the Rd, Rn, #imm3 form holds only 0 to 7. So x += 200 and y
                    // = x + 5 fit, but y = x + 9 returns false, as does any negative constant.
                    if (Reg1 == RegDest)
                    {
                        if (this.FitsInImmediate8U(l) == false)
                        {
                            return false;
                        }

                        // Add and Sub differ by one opcode bit in both immediate forms: 0x3000
                        // versus 0x3800, and 0x1C00 versus 0x1E00.
                        if (op == Operator.Add || op == Operator.AddUnsigned)
                        {
                            usInstruction = 0x3000;
                        }
                        else
                        {
                            usInstruction = 0x3800;
                        }
                        SetReg(ref usInstruction, Reg1, 8);
                        // The range check above ensures the cast to UInt16 drops nothing; the same
                        // holds for the imm3 cast below.
                        this.SetImm8(ref usInstruction, (UInt16)(l));
                    }
                    else
                    {
                        if (this.FitsInImmediate3U(l) == false)
                        {
                            return false;
                        }

                        if (op == Operator.Add || op == Operator.AddUnsigned)
                        {
                            usInstruction = 0x1C00;
                        }
                        else
                        {
                            usInstruction = 0x1E00;
                        }
                        SetReg(ref usInstruction, Reg1, 3);
                        SetReg(ref usInstruction, RegDest, 0);
                        this.SetImm3(ref usInstruction, (UInt16)l);
                    }
                    this.AppendInstruction(usInstruction);
                    return true;
                case Operator.ShiftLeft:
                case Operator.ShiftRight:
                    {
                        if (Is16BitReg(Reg1) == false || Is16BitReg(RegDest) == false)
                        {
                            return false;
                        }

                        // Negative shift counts have no encoding and return false.
                        if (l < 0)
                        {
                            return false;
                        }

                        // A zero count is emitted as a plain move, because in the Thumb immediate
                        // shift forms a field of 0 for LSR or ASR means a shift by 32, not by 0.
                        if (l == 0)
                        {
                            this.CodeMove(Reg1, RegDest);
                            return true;
                        }

                        bool bSigned = _cpu.Adapter.IsSigned(tc);
                        // The count is reduced modulo 32 to fit the five-bit field at bits 6 to
                        // 10, so 35 becomes 3.
                        UInt16 Imm5 = (UInt16)(l % 32);
                        UInt16 instruction = 0;
                        if (op == Operator.ShiftLeft)
                        {
                            instruction = 0x0000;
                        }
                        else
                        {
                            if (bSigned == true)
                            {
                                instruction = 0x1000;
                            }
                            else
                            {
                                instruction = 0x0800;
                            }
                        }

                        SetReg(ref instruction, RegDest, 0);
                        SetReg(ref instruction, Reg1, 3);
                        this.SetImm5(ref instruction, Imm5);
                        this.AppendInstruction(instruction);
                        // As in the register form, a signed left shift is sign-extended back to
                        // the type width.
                        if (bSigned == true && op == Operator.ShiftLeft)
                        {
                            _cpu.CodeSignExtend(RegDest, RegDest, tc);
                        }
                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Emits LDR Rt, [Rn, Rm] in the byte, halfword or word variant chosen from the type size.
        /// The 16-bit form has no shift, so any uiShift above 0 returns false, as does any register
        /// above R7. A size of 0 is loaded like a byte, while sizes other than 0, 1, 2 and 4 trip
        /// the assert and return false.
        /// </summary>
        public bool CodeLoadRegisterRegister(TypeClass tc, IRegister RegBase, IRegister RegOffset, IRegister RegDest, uint uiShift)
        {
            if (uiShift > 0 || Is16BitReg(RegBase) == false || Is16BitReg(RegOffset) == false || Is16BitReg(RegDest) == false)
            {
                return false;
            }

            int nSize = _cpu.Adapter.GetTypeSize(tc);
            bool bSigned = _cpu.Adapter.IsSigned(tc);
            UInt16 usInstruction = 0;
            switch (nSize)
            {
                case 0:
                case 1:
                    // Signed bytes and halfwords use LDRSB and LDRSH, which sign-extend into the
                    // full register. Unsigned ones use LDRB and LDRH, which fill the upper bits
                    // with zeros.
                    if (bSigned == false)
                    {
                        usInstruction = 0x5C00;
                    }
                    else
                    {
                        usInstruction = 0x5600;
                    }
                    break;
                case 2:
                    if (bSigned == false)
                    {
                        usInstruction = 0x5A00;
                    }
                    else
                    {
                        usInstruction = 0x5E00;
                    }
                    break;
                // Word loads need no signed variant, because all 32 bits are read.
                case 4:
                    usInstruction = 0x5800;
                    break;
                default:
                    _cpu.Assert(false, "Unknown type size");
                    return false;
            }
            // The base goes in bits 3 to 5, the offset in bits 6 to 8 and the destination in bits
            // 0 to 2.
            SetReg(ref usInstruction, RegBase, 3);
            SetReg(ref usInstruction, RegOffset, 6);
            SetReg(ref usInstruction, RegDest, 0);

            AppendInstruction(usInstruction);
            return true;
        }

        /// <summary>
        /// Store counterpart of CodeLoadRegisterRegister. No signedness is needed, because a store
        /// only writes the low 1, 2 or 4 bytes of RegSrc.
        /// </summary>
        public bool CodeStoreRegisterRegister(TypeClass tc, IRegister RegBase, IRegister RegOffset, IRegister RegSrc, UInt32 uiShift)
        {
            if (uiShift > 0 || Is16BitReg(RegBase) == false || Is16BitReg(RegOffset) == false || Is16BitReg(RegSrc) == false)
            {
                return false;
            }

            int nSize = _cpu.Adapter.GetTypeSize(tc);
            UInt16 usInstruction = 0;
            switch (nSize)
            {
                case 0:
                case 1:
                    usInstruction = 0x5400;
                    break;
                case 2:
                    usInstruction = 0x5200;
                    break;
                case 4:
                    usInstruction = 0x5000;
                    break;
                default:
                    _cpu.Assert(false, "Unknown type size");
                    return false;
            }
            SetReg(ref usInstruction, RegSrc, 0);
            SetReg(ref usInstruction, RegBase, 3);
            SetReg(ref usInstruction, RegOffset, 6);

            AppendInstruction(usInstruction);
            return true;
        }

        /// <summary>
        /// Emits LDRB, LDRH or LDR Rt, [Rn, #imm]. The byte offset is scaled by the access size
        /// before the 5-bit check, so byte loads reach offsets 0 to 31, halfword loads 0 to 62 and
        /// word loads 0 to 124; a word at offset 20 is encoded as 5. Negative offsets stay negative
        /// after the shift and fail the check.
        /// </summary>
        public bool CodeLoadImmediate(TypeClass tc, IRegister RegBase, Int32 nOffset, IRegister RegDest)
        {
            bool bSigned = _cpu.Adapter.IsSigned(tc);
            int nSize = _cpu.Adapter.GetTypeSize(tc);
            // These immediate-offset forms only zero-extend, so signed types narrower than a word
            // return false.
            if ((bSigned == true && nSize < 4) || Is16BitReg(RegBase) == false || Is16BitReg(RegDest) == false)
            {
                return false;
            }

            UInt16 usInstruction = 0;
            switch (nSize)
            {
                case 0:
                case 1:
                    usInstruction = 0x7800;
                    break;
                case 2:
                    // Halfword and word offsets must be aligned to their size, because the scaled
                    // field cannot express the low bits.
                    _cpu.Assert(nOffset % 2 == 0, "Odd offset");
                    nOffset >>= 1;
                    usInstruction = 0x8800;
                    break;
                case 4:
                    _cpu.Assert(nOffset % 4 == 0, "Odd offset");
                    nOffset >>= 2;
                    usInstruction = 0x6800;
                    break;
                default:
                    _cpu.Assert(false, "Unknown type size");
                    return false;
            }

            // The check runs after scaling, so it limits the encoded field, not the byte offset.
            if (FitsInImmediate5U(nOffset) == false)
            {
                return false;
            }
            SetReg(ref usInstruction, RegBase, 3);
            SetReg(ref usInstruction, RegDest, 0);
            SetImm5(ref usInstruction, (UInt16)nOffset);

            AppendInstruction(usInstruction);
            return true;
        }

        /// <summary>
        /// Store counterpart of CodeLoadImmediate, with the same offset scaling and limits. Signed
        /// types are accepted because a store truncates in any case.
        /// </summary>
        public bool CodeStoreImmediate(TypeClass tc, IRegister RegBase, Int32 nOffset, IRegister RegSrc)
        {
            if (Is16BitReg(RegBase) == false || Is16BitReg(RegSrc) == false)
            {
                return false;
            }

            int nSize = _cpu.Adapter.GetTypeSize(tc);
            UInt16 usInstruction = 0;
            switch (nSize)
            {
                case 0:
                case 1:
                    usInstruction = 0x7000;
                    break;
                case 2:
                    _cpu.Assert(nOffset % 2 == 0, "Odd offset");
                    nOffset >>= 1;
                    usInstruction = 0x8000;
                    break;
                case 4:
                    _cpu.Assert(nOffset % 4 == 0, "Odd offset");
                    nOffset >>= 2;
                    usInstruction = 0x6000;
                    break;
                default:
                    _cpu.Assert(false, "Unknown type size");
                    return false;
            }

            if (FitsInImmediate5U(nOffset) == false)
            {
                return false;
            }

            SetReg(ref usInstruction, RegBase, 3);
            SetReg(ref usInstruction, RegSrc, 0);
            SetImm5(ref usInstruction, (UInt16)nOffset);
            AppendInstruction(usInstruction);
            return true;
        }

        /// <summary>
        /// Emits UXTB or UXTH according to the type's bit width. A 32-bit type already fills the
        /// register, so it returns true without emitting anything. Any other width, such as 0 for a
        /// size-0 type, returns false.
        /// </summary>
        public bool CodeZeroExtend(IRegister RegSrc, IRegister RegDest, TypeClass tc)
        {
            if (Is16BitReg(RegSrc) == false || Is16BitReg(RegDest) == false)
            {
                return false;
            }

            UInt16 usInstruction = 0;
            int nBits = _cpu.Adapter.GetTypeSize(tc) * 8;
            if (nBits == 32)
            {
                return true;
            }
            else if (nBits == 8)
            {
                usInstruction = 0xB2C0;
            }
            else if (nBits == 16)
            {
                usInstruction = 0xB280;
            }
            else
            {
                return false;
            }
            SetReg(ref usInstruction, RegSrc, 3);
            SetReg(ref usInstruction, RegDest, 0);
            AppendInstruction(usInstruction);
            return true;
        }

        /// <summary>
        /// Works like CodeZeroExtend but emits SXTB or SXTH, which copy the type's top bit into the
        /// upper register bits.
        /// </summary>
        public bool CodeSignExtend(IRegister RegSrc, IRegister RegDest, TypeClass tc)
        {
            if (Is16BitReg(RegSrc) == false || Is16BitReg(RegDest) == false)
            {
                return false;
            }

            UInt16 usInstruction = 0;
            int nBits = _cpu.Adapter.GetTypeSize(tc) * 8;
            if (nBits == 32)
            {
                return true;
            }
            else if (nBits == 8)
            {
                usInstruction = 0xB240;
            }
            else if (nBits == 16)
            {
                usInstruction = 0xB200;
            }
            else
            {
                return false;
            }
            SetReg(ref usInstruction, RegSrc, 3);
            SetReg(ref usInstruction, RegDest, 0);
            AppendInstruction(usInstruction);
            return true;
        }

        // Helper
        private bool FitsInImmediate8U(UInt16 us)
        {
            if (us >= 0 && us <= 0xff)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The long overload accepts 0 to 255, so negative constants fail.
        /// </summary>
        private bool FitsInImmediate8U(long l)
        {
            if (l >= 0 && l <= 0xff)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when no bit outside the low five is set, which holds only for 0 to 31; a negative
        /// value has its upper bits set and fails.
        /// </summary>
        private bool FitsInImmediate5U(int nOffset)
        {
            if ((nOffset & ~0x1F) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for 0 to 7, by the same mask test on the low three bits.
        /// </summary>
        private bool FitsInImmediate3U(long l)
        {
            if ((l & ~0x7) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps the encoding in an Instruction16 and hands it to the CPU, the only place where
        /// this class adds output.
        /// </summary>
        private void AppendInstruction(UInt16 usInstruction)
        {
            _cpu.AppendInstruction(new Instruction16(usInstruction));
        }

        /// <summary>
        /// ORs the byte into bits 0 to 7 without clearing them first, so it relies on those bits
        /// being zero. In CodeCompareImmediate they are, since 0x2800 and the register at bits 8 to
        /// 10 leave the low byte clear.
        /// </summary>
        private void SetImmediate8us(ref UInt16 usInstruction, byte by)
        {
            usInstruction |= by;
        }

        /// <summary>
        /// Writes a 3-bit register field at nPos. Callers check the register with Is16BitReg or a
        /// test for less than 8 first, since only R0 to R7 fit.
        /// </summary>
        private void SetReg(ref UInt16 us, IRegister reg, int nPos)
        {
            SetBits(ref us, nPos, 3, reg.Num);
        }

        /// <summary>
        /// True for register numbers 0 to 7, the only values a 3-bit register field can hold.
        /// </summary>
        private bool Is16BitReg(IRegister reg)
        {
            if (reg.Num > 7)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// imm8 occupies bits 0 to 7, as in the ADDS and SUBS Rdn, #imm8 forms and the PC-relative
        /// load.
        /// </summary>
        public void SetImm8(ref UInt16 us, UInt16 usImm8)
        {
            SetBits(ref us, 0, 8, usImm8);
        }

        /// <summary>
        /// imm3 occupies bits 6 to 8, as in the ADDS and SUBS Rd, Rn, #imm3 forms.
        /// </summary>
        public void SetImm3(ref UInt16 us, UInt16 usImm3)
        {
            SetBits(ref us, 6, 3, usImm3);
        }

        /// <summary>
        /// imm5 occupies bits 6 to 10, a layout shared by the immediate shifts and the
        /// immediate-offset loads and stores.
        /// </summary>
        public void SetImm5(ref UInt16 us, UInt16 usImm5)
        {
            SetBits(ref us, 6, 5, usImm5);
        }

        /// <summary>
        /// Widens the value to UInt32 for BitHelper and narrows it back, so positions above 15
        /// would be lost in the narrowing.
        /// </summary>
        public void SetBit(ref UInt16 us, int nPos, bool bSet)
        {
            UInt32 ui = us;
            BitHelper.SetBit(ref ui, nPos, bSet);
            us = (UInt16)ui;
        }

        /// <summary>
        /// Used for the register lists, which are built in a UInt32 before being merged into an
        /// opcode.
        /// </summary>
        public void SetBit(ref UInt32 ui, UInt32 uiPos, bool bSet)
        {
            BitHelper.SetBit(ref ui, (int)uiPos, bSet);
        }

        /// <summary>
        /// Uses the same widening and narrowing as SetBit, for a field of nLen bits starting at
        /// nPos.
        /// </summary>
        public void SetBits(ref UInt16 us, int nPos, int nLen, UInt32 uiValue)
        {
            UInt32 ui = us;
            BitHelper.SetBits(ref ui, nPos, nLen, uiValue);
            us = (UInt16)ui;
        }

        /// <summary>
        /// The CPU code generator given to the constructor; every appended instruction and every
        /// adapter query goes through it.
        /// </summary>
        private CodeCortexM3 _cpu;
    }
}
