/*
 * Generates machine code for memory loads and stores, address arithmetic and register-to-register
 * operators, appending each instruction word with AppendInstruction. CodeLoad and CodeStore fold
 * any scale, index and offset into one addressing form, emitting extra shift and add instructions
 * through CodeOperatorConst and CodeOperator when the final instruction cannot encode them.
 * CodeOperator first routes by operator and type: Swap, floating-point types, LType types, then a
 * 16-bit encoder. Only when none of these handles the operator does it emit a 32-bit encoding. Lea
 * and the address paths of the loads call back into CodeLoad, CodeStore and CodeOperator, so these
 * methods depend on each other. Temporary registers come from AllocateRegister and are returned
 * with FreeRegister once the instruction that reads them has been emitted.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeCortexM3
{
    public partial class CodeCortexM3 : IRiscBackEnd6, IRiscBackEndExceptionInfo
    {
        /// <summary>
        /// Loads a value of type tc from RegBase + RegIndex * nScale + nOffset into RegDest. When
        /// RegIndex is given, it is shifted and added to in place through ref, so the caller's
        /// index register no longer holds the index afterwards.
        /// </summary>
        public void CodeLoad(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale)
        {
            // The asserted size selects the path: 8-byte values go through CodeLoadMultiple, and
            // smaller ones through a single register or immediate load.
            int nSize = Adapter.GetTypeSize(tc);
            Assert(CheckTypeSize(nSize), "Invalid type size");
            if (RegIndex != null)
            {
                uint uInst;
                // uScale is a left-shift count: scale 2 gives 1, 4 gives 2 and 8 gives 3. Scale 0,
                // 1 or the -1 that callers pass leaves it at 0, meaning unscaled. Any other scale
                // asserts and also leaves it at 0.
                uint uScale = 0;
                if (nScale > 1)
                {
                    switch (nScale)
                    {
                        case 2: uScale = 1; break; // LSL1
                        case 4: uScale = 2; break; // LSL2
                        case 8: uScale = 3; break; // LSL3
                        default: Assert(false, "Unknown scale"); break;
                    }
                }
                // The FPU access here takes only a base register and an immediate, so the full
                // address is built in RegIndex: the index is shifted, then the base is added.
                if (Adapter.IsReal(tc) && bFPU(tc))
                {
                    if (uScale != 0)
                    {
                        CodeOperatorConst(Operator.Shl, TypeClass.DInt, RegIndex, uScale, ref RegIndex, false);
                    }
                    CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegIndex, ref RegIndex);
                    // An offset that FitsInPCOffset rejects is loaded into a temporary and added
                    // to the address. nOffset is then cleared so the instruction encodes zero.
                    if (!FitsInPCOffset(nOffset, true))
                    {
                        IRegister RegOffset = AllocateRegister(TypeClass.DInt);
                        CodeLoadConstant((uint)nOffset, RegOffset);
                        CodeOperator(Operator.Add, TypeClass.DInt, RegOffset, RegIndex, ref RegIndex);
                        FreeRegister(RegOffset);
                        nOffset = 0;
                    }
                    uInst = GetFPULoadStore(true, tc, RegIndex, nOffset, RegDest);
                    this.AppendInstruction(uInst);
                    return;
                }
                // The register-register form carries a shift but no offset, so the offset is
                // folded into the index. The index must be scaled before the offset is added, and
                // uScale is zeroed so the shift is not applied twice. Example: index 3, scale 4,
                // offset 8 gives 3<<2 = 12, then 20, then a load from base + 20 with no shift.
                if (nOffset != 0)
                {
                    if (uScale != 0)
                    {
                        CodeOperatorConst(Operator.Shl, TypeClass.DInt, RegIndex, uScale, ref RegIndex, false);
                        uScale = 0;
                    }
                    // CodeOperatorConst returns false when the constant cannot be used directly.
                    // In that case the offset goes through a temporary register instead.
                    if (!CodeOperatorConst(Operator.Add, TypeClass.DInt, RegIndex, nOffset, ref RegIndex, false))
                    {
                        IRegister RegOffset = AllocateRegister(TypeClass.DInt);
                        CodeLoadConstant(nOffset, TypeClass.DInt, RegOffset);
                        CodeOperator(Operator.Add, TypeClass.DInt, RegIndex, RegOffset, ref RegIndex);
                        FreeRegister(RegOffset);
                    }
                    nOffset = 0;
                }
                // A multiple load needs one address register, so the base is added into the index.
                // The index is shifted first, unless the offset step already did so and cleared
                // uScale.
                if (nSize == 8)
                {
                    if (uScale != 0)
                    {
                        CodeOperatorConst(Operator.Shl, TypeClass.DInt, RegIndex, uScale, ref RegIndex, false);
                    }
                    CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegIndex, ref RegIndex);
                    CodeLoadMultiple(RegIndex, RegDest);
                }
                else
                {
                    // Narrower types use one instruction that reads base + (index << uScale).
                    CodeLoadRegisterRegister(tc, RegBase, RegIndex, RegDest, uScale);
                }
            }
            else
            {
                // Without an index, the FPU load uses RegBase directly when the offset encodes.
                // Otherwise a temporary holds base + offset, and RegBase is left unchanged.
                if (Adapter.IsReal(tc) && bFPU(tc))
                {
                    if (FitsInPCOffset(nOffset, true))
                    {
                        uint uInst;
                        uInst = GetFPULoadStore(true, tc, RegBase, nOffset, RegDest);
                        this.AppendInstruction(uInst);
                        return;
                    }
                    IRegister RegOffset = AllocateRegister(TypeClass.DInt);
                    CodeLoadConstant((uint)nOffset, RegOffset);
                    CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegOffset, ref RegOffset);
                    // The offset is now inside RegOffset, so the instruction must encode zero.
                    nOffset = 0;
                    {
                        uint uInst;
                        uInst = GetFPULoadStore(true, tc, RegOffset, nOffset, RegDest);
                        this.AppendInstruction(uInst);
                    }
                    FreeRegister(RegOffset);
                    return;
                }
                // For 8-byte values a temporary is used only when the offset is nonzero, so
                // RegBase is never modified on this path.
                if (nSize == 8)
                {
                    if (nOffset != 0)
                    {
                        IRegister RegOffset = AllocateRegister(TypeClass.DInt);
                        CodeLoadConstant(nOffset, TypeClass.DInt, RegOffset);
                        CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegOffset, ref RegOffset);
                        CodeLoadMultiple(RegOffset, RegDest);
                        FreeRegister(RegOffset);
                    }
                    else
                    {
                        CodeLoadMultiple(RegBase, RegDest);
                    }
                }
                else
                {
                    // Offset range handling for the narrow no-index case is left to
                    // CodeLoadImmediate.
                    CodeLoadImmediate(tc, RegBase, nOffset, RegDest);
                }
            }
        }

        /// <summary>
        /// Mirrors CodeLoad step for step, writing RegSrc to the computed address; a change to one
        /// method's address steps needs the same change in the other. RegIndex is overwritten in
        /// the same way as in CodeLoad.
        /// </summary>
        public void CodeStore(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegSrc, int nScale)
        {
            int nSize = Adapter.GetTypeSize(tc);
            Assert(CheckTypeSize(nSize), "Invalid type size");
            if (RegIndex != null)
            {
                uint uScale = 0;
                if (nScale > 1)
                {
                    switch (nScale)
                    {
                        case 2: uScale = 1; break; // LSL1
                        case 4: uScale = 2; break; // LSL2
                        case 8: uScale = 3; break; // LSL3
                        default: Assert(false, "Unknown scale"); break;
                    }
                }
                // The FPU store also needs the complete address in a register: the index is
                // scaled, then base and any unencodable offset are added.
                if (Adapter.IsReal(tc) && bFPU(tc))
                {
                    if (uScale != 0)
                    {
                        CodeOperatorConst(Operator.Shl, TypeClass.DInt, RegIndex, uScale, ref RegIndex, false);
                    }
                    CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegIndex, ref RegIndex);
                    if (!FitsInPCOffset(nOffset, true))
                    {
                        IRegister RegOffset = AllocateRegister(TypeClass.DInt);
                        CodeLoadConstant((uint)nOffset, RegOffset);
                        CodeOperator(Operator.Add, TypeClass.DInt, RegOffset, RegIndex, ref RegIndex);
                        FreeRegister(RegOffset);
                        nOffset = 0;
                    }
                    {
                        uint uInst;
                        uInst = GetFPULoadStore(false, tc, RegIndex, nOffset, RegSrc);
                        this.AppendInstruction(uInst);
                    }
                    return;
                }
                // The offset is folded into the scaled index and uScale is cleared, exactly as in
                // CodeLoad.
                if (nOffset != 0)
                {
                    if (uScale != 0)
                    {
                        CodeOperatorConst(Operator.Shl, TypeClass.DInt, RegIndex, uScale, ref RegIndex, false);
                        uScale = 0;
                    }
                    if (!CodeOperatorConst(Operator.Add, TypeClass.DInt, RegIndex, nOffset, ref RegIndex, false))
                    {
                        IRegister RegOffset = AllocateRegister(TypeClass.DInt);
                        CodeLoadConstant(nOffset, TypeClass.DInt, RegOffset);
                        CodeOperator(Operator.Add, TypeClass.DInt, RegIndex, RegOffset, ref RegIndex);
                        FreeRegister(RegOffset);
                    }
                    nOffset = 0;
                }
                // The 8-byte store adds the base into the index so CodeStoreMultiple gets a single
                // address register.
                if (nSize == 8)
                {
                    if (uScale != 0)
                    {
                        CodeOperatorConst(Operator.Shl, TypeClass.DInt, RegIndex, uScale, ref RegIndex, false);
                    }
                    CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegIndex, ref RegIndex);
                    CodeStoreMultiple(RegIndex, RegSrc);
                }
                else
                {
                    CodeStoreRegisterRegister(tc, RegBase, RegIndex, RegSrc, uScale);
                }
            }
            else
            {
                // An offset that fits is stored directly from RegBase. Otherwise it is added to
                // the base in a temporary that is freed after the store.
                if (Adapter.IsReal(tc) && bFPU(tc))
                {
                    if (FitsInPCOffset(nOffset, true))
                    {
                        {
                            uint uInst;
                            uInst = GetFPULoadStore(false, tc, RegBase, nOffset, RegSrc);
                            this.AppendInstruction(uInst);
                        }
                        return;
                    }
                    IRegister RegOffset = AllocateRegister(TypeClass.DInt);
                    CodeLoadConstant((uint)nOffset, RegOffset);
                    CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegOffset, ref RegOffset);
                    nOffset = 0;
                    {
                        uint uInst;
                        uInst = GetFPULoadStore(false, tc, RegOffset, nOffset, RegSrc);
                        this.AppendInstruction(uInst);
                    }
                    FreeRegister(RegOffset);
                    return;
                }
                // A temporary is allocated only for a nonzero offset. A zero offset stores
                // straight through RegBase.
                if (nSize == 8)
                {
                    if (nOffset != 0)
                    {
                        IRegister RegOffset = AllocateRegister(TypeClass.DInt);
                        CodeLoadConstant(nOffset, TypeClass.DInt, RegOffset);
                        CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegOffset, ref RegOffset);
                        CodeStoreMultiple(RegOffset, RegSrc);
                        FreeRegister(RegOffset);
                    }
                    else
                    {
                        CodeStoreMultiple(RegBase, RegSrc);
                    }
                }
                else
                {
                    CodeStoreImmediate(tc, RegBase, nOffset, RegSrc);
                }
            }
        }

        /// <summary>
        /// Computes the address RegBase + nOffset + RegIndex * nScale into RegDest without touching
        /// memory. Unlike CodeLoad, RegIndex is left unchanged. RegDest is written before RegIndex
        /// is read, so the two must be different registers.
        /// </summary>
        public void CodeLoadAddress(IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale)
        {
            // The offset is added as an immediate when possible and otherwise through a temporary
            // register.
            if (nOffset != 0)
            {
                if (!CodeOperatorConst(Operator.Add, TypeClass.DInt, RegBase, nOffset, ref RegDest, false))
                {
                    IRegister RegIntConst = AllocateRegister(TypeClass.DInt);
                    CodeLoadConstant(nOffset, TypeClass.DInt, RegIntConst);
                    CodeOperator(Operator.Add, TypeClass.DInt, RegBase, RegIntConst, ref RegDest);
                    FreeRegister(RegIntConst);
                }
            }
            else
            {
                // With no offset the base is only copied, so RegDest still starts from RegBase.
                CodeMove(RegBase, RegDest);
            }
            if (RegIndex != null)
            {
                // A scale above 1 becomes one add with a shifted operand: RegDest += RegIndex <<
                // shift. Example: scale 8 gives shift 3, so index 5 adds 40.
                if (nScale > 1)
                {
                    int shift = 0;
                    switch (nScale)
                    {
                        case 2: shift = 1; break;
                        case 4: shift = 2; break;
                        case 8: shift = 3; break;
                        default: Assert(false, "Unknown scale"); break;
                    }
                    uint uInst;
                    // This is the same base word as the ADD in CodeOperator. RegDest is both the
                    // first operand and the destination.
                    uInst = 0xeb000000;
                    SetRegN(ref uInst, RegDest);
                    SetRegM(ref uInst, RegIndex);
                    SetRegD(ref uInst, RegDest);
                    this.SetShift(ref uInst, ShiftType.LSL, shift);
                    this.AppendInstruction(uInst);
                }
                else
                {
                    // Scale 0, 1 or -1 adds the index unscaled.
                    CodeOperator(Operator.Add, TypeClass.DInt, RegDest, RegIndex, ref RegDest);
                }
            }
        }

        /// <summary>
        /// Accepts only sizes 0, 1 and 2, meaning types narrower than 4 bytes. ROR calls it before
        /// rotating a narrow value.
        /// </summary>
        public void CodeMaskRegister(IRegister Reg, IRegister RegDest, int nSize)
        {
            Assert(nSize == 0 || nSize == 1 || nSize == 2, "Invalid type size");
            // Sizes 0 and 1 get an extra insert at bit 8, width 8, before the insert at bit 16,
            // width 16 that every accepted size gets.
            if (nSize == 0 || nSize == 1)
                CodeBitFieldInsert(Reg, RegDest, 8, 8);
            CodeBitFieldInsert(Reg, RegDest, 16, 16);
        }

        /// <summary>
        /// Emits RegDest = Reg1 op Reg2 for type tc. RegDest is passed by ref so that delegated
        /// handlers can hand back a different register. The dispatch order is Swap, floating-point
        /// types, LType types, the 16-bit encoder, and then the 32-bit encodings in the switch.
        /// </summary>
        public void CodeOperator(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest)
        {
            // Swap ignores Reg1, Reg2 and tc. It builds one word field by field with RegDest in
            // bits 12 to 15, then zeroes RegDest's partner register.
            if (op == Operator.Swap)
            {
                uint uInst = 0xe0000000;
                BitHelper.SetBits(ref uInst, 8, 4, 0xf);
                BitHelper.SetBits(ref uInst, 12, 4, RegDest.Num);
                BitHelper.SetBits(ref uInst, 16, 4, 9);
                BitHelper.SetBit(ref uInst, 20, true);
                BitHelper.SetBits(ref uInst, 24, 4, 0xe);
                BitHelper.SetBit(ref uInst, 4, true);
                BitHelper.SetBits(ref uInst, 0, 4, 13);
                this.AppendInstruction(uInst);
                this.CodeLoadConstant(0, TypeClass.DWord, RegDest.PartnerReg);
                return;
            }
            else if (Adapter.IsReal(tc) && (op != Operator.Neg))
            {
                Assert(bFPU(tc), "Operator needs FPU");
            }
            if (Adapter.IsReal(tc))
            {
                this.CodeFPUOperator(op, tc, Reg1, Reg2, RegDest);
                return;
            }
            else if (Adapter.IsLType(tc))
            {
                this.CodeOperatorLType(op, tc, Reg1, Reg2, ref RegDest);
                return;
            }
            // The 16-bit encoder gets the first try. A true result means it has already emitted
            // the operation; false falls through to the 32-bit encodings below.
            if (m_16Bit.CodeOperator(op, tc, Reg1, Reg2, RegDest))
                return;

            switch (op)
            {
                case Operator.Abs:
                    {
                        // The label is made unique so that several Abs sequences in one function
                        // do not collide.
                        string label = Adapter.MakeUniqueLabel("__ABS_END__");
                        CodeMove(Reg1, RegDest);
                        // A nonnegative value jumps past the fix-up, because the copy is already
                        // the result. The subtraction involving 0 runs only when Reg1 is negative.
                        CodeJump(Operator.Ge, tc, Reg1, 0, label, false);
                        CodeOperatorConst(Operator.Sub, tc, Reg1, 0, ref RegDest, true);
                        DefineLabel(label, false);
                        break;
                    }
                case Operator.ROR:
                    {
                        // A type under 4 bytes is masked into RegDest first. Reg1 is then
                        // redirected to RegDest, so the rotate reads the masked copy and the
                        // caller's Reg1 stays unchanged.
                        int nSize = Adapter.GetTypeSize(tc);
                        if (nSize < 4)
                        {
                            CodeMaskRegister(Reg1, RegDest, nSize);
                            Reg1 = RegDest;
                        }
                        uint uInst;
                        uInst = 0xfa60f000;
                        SetRegN(ref uInst, Reg1);
                        SetRegD(ref uInst, RegDest);
                        SetRegM(ref uInst, Reg2);
                        this.AppendInstruction(uInst);

                        // The rotated value is extended back to the width of tc according to its
                        // signedness, so the register holds a valid value of that type.
                        if (Adapter.IsSigned(tc))
                            CodeSignExtend(RegDest, RegDest, tc);
                        else
                            CodeZeroExtend(RegDest, RegDest, tc);
                        break;
                    }
                case Operator.ROL:
                    {
                        // ROL is lowered to ROR through a subtraction involving 32 on the count,
                        // which overwrites Reg2 in place. Rotating left by n equals rotating right
                        // by 32 - n; for example, left by 8 equals right by 24.
                        CodeOperatorConst(Operator.Sub, TypeClass.DInt, Reg2, 32, ref Reg2, true);
                        CodeOperator(Operator.ROR, tc, Reg1, Reg2, ref RegDest);
                        break;
                    }
                case Operator.Shl:
                case Operator.Shr:
                    {
                        // A signed right shift uses ASR so the sign is kept: -8 >> 1 gives -4,
                        // where LSR would give 0x7FFFFFFC.
                        bool bSigned = Adapter.IsSigned(tc);
                        uint uInst = 0;
                        if (op == Operator.Shl)
                            uInst = 0xfa00f000; // LSL
                        else if (bSigned)
                            uInst = 0xfa40f000; // ASR
                        else
                            uInst = 0xfa20f000; // LSR
                        SetRegN(ref uInst, Reg1);
                        SetRegM(ref uInst, Reg2);
                        SetRegD(ref uInst, RegDest);
                        this.AppendInstruction(uInst);
                        // A signed left shift can move a bit into the sign position of a narrow
                        // type, so the result is sign-extended. For an 8-bit signed value, 0x40 <<
                        // 1 gives 0x80, which becomes 0xFFFFFF80, that is -128.
                        if (bSigned && (op == Operator.Shl))
                            CodeSignExtend(RegDest, RegDest, tc);
                        break;
                    }
                // Limit and Mod have no native sequence here and stop at an assertion, as any
                // operator without a case does.
                case Operator.Limit:
                case Operator.Mod:
                    Assert(false, "Operator not implemented native");
                    break;
                default:
                    Assert(false, "Operator not defined");
                    break;
                case Operator.Min:
                case Operator.Max:
                    // String Min and Max are emitted by FrontEnd, which writes into Reg1, so Reg1
                    // must already be the destination.
                    if (Adapter.IsString(tc))
                    {
                        Assert(Reg1 == RegDest, "Wrong destination register");
                        FrontEnd.CodeMinMax(op, tc, Reg1, Reg2);
                        return;
                    }
                    // The 16-bit compare is tried first. If it declines, the 32-bit CMP word is
                    // emitted.
                    if (!m_16Bit.CodeCompareRegister(Reg1, Reg2))
                    {
                        uint uInst2;
                        uInst2 = 0xebb00f00;
                        SetRegN(ref uInst2, Reg1);
                        SetRegM(ref uInst2, Reg2);
                        this.AppendInstruction(uInst2);
                    }
                    // The condition chosen is the one under which Reg1 is not the result. For Max
                    // that is Reg1 below Reg2, and for Min Reg1 above Reg2, using unsigned or
                    // signed conditions by type. Example: signed Max of 3 and 7 has 3 < 7, so LT
                    // holds and 7 is chosen.
                    Condition cond = Condition.AL;
                    if (op == Operator.Max)
                    {
                        if (!Adapter.IsSigned(tc))
                            cond = Condition.CCLO;
                        else
                            cond = Condition.LT;
                    }
                    else
                    {
                        if (!Adapter.IsSigned(tc))
                            cond = Condition.HI;
                        else
                            cond = Condition.GT;
                    }
                    CodeAssignCondition(cond, Reg1, Reg2, RegDest);
                    break;
                case Operator.TestAndSet:
                    Assert(false, "Operator TestAndSet not supported");
                    break;
                // Lea is a read-modify-write: it adds Reg2 to the 32-bit value stored at the
                // address in Reg1 and leaves RegDest untouched. A null index and scale -1 send
                // both memory accesses down the no-index immediate path with zero offset.
                case Operator.Lea:
                    {
                        IRegister RegRead = this.AllocateRegister(TypeClass.DInt);
                        this.CodeLoad(TypeClass.DInt, Reg1, null, 0, RegRead, -1);
                        this.CodeOperator(Operator.Add, TypeClass.DInt, RegRead, Reg2, ref RegRead);
                        this.CodeStore(TypeClass.DInt, Reg1, null, 0, RegRead, -1);
                        this.FreeRegister(RegRead);
                    }
                    break;
                case Operator.Add:
                case Operator.Sub:
                case Operator.And:
                case Operator.BoolAnd:
                case Operator.Or:
                case Operator.BoolOr:
                case Operator.Xor:
                case Operator.BoolXor:
                case Operator.AddEx:
                case Operator.SubEx:
                    {
                        // The Bool variants reuse the bitwise encodings, and the Ex variants reuse
                        // the plain ADD and SUB encodings.
                        uint uInst = 0;
                        switch (op)
                        {
                            case Operator.Add:
                            case Operator.AddEx:
                                uInst = 0xeb000000; // ADD
                                break;
                            case Operator.Sub:
                            case Operator.SubEx:
                                uInst = 0xeba00000; // SUB
                                break;
                            case Operator.And:
                            case Operator.BoolAnd:
                                uInst = 0xea000000; // AND
                                break;
                            case Operator.Xor:
                            case Operator.BoolXor:
                                uInst = 0xea800000; // EOR
                                break;
                            case Operator.Or:
                            case Operator.BoolOr:
                                uInst = 0xea400000; // ORR
                                break;
                            default:
                                Assert(false, "Unknown operator");
                                break;
                        }
                        // Each operand gets its own register field, so RegDest may be the same
                        // register as Reg1 or Reg2.
                        SetRegN(ref uInst, Reg1);
                        SetRegM(ref uInst, Reg2);
                        SetRegD(ref uInst, RegDest);
                        this.AppendInstruction(uInst);
                        break;
                    }
                case Operator.Not:
                    {
                        // Bool and Bit flip only the low bit with an XOR by 1, so 1 becomes 0 and
                        // 0 becomes 1. MVN would turn 1 into 0xFFFFFFFE instead.
                        if (tc == TypeClass.Bool || tc == TypeClass.Bit)
                        {
                            CodeOperatorConst(Operator.Xor, tc, Reg1, 1, ref RegDest, false);
                            break;
                        }
                        uint uInst = 0xea6f0000; // MVN
                        SetRegD(ref uInst, RegDest);
                        SetRegM(ref uInst, Reg1);
                        this.AppendInstruction(uInst);
                        // MVN sets the bits above the type width, which are then extended from it by
                        // its signedness. For example, byte 0x0F becomes 0xFFFFFFF0 and then 0xF0;
                        // SINT 0 becomes -1.
                        CodeExtendRegister(tc, RegDest);
                        break;
                    }
                case Operator.Mul:
                case Operator.MulEx:
                    {
                        // Mul and MulEx share one encoding, which keeps only the low 32 bits of
                        // the product.
                        uint uInst = 0xfb00f000; // MUL
                        SetRegN(ref uInst, Reg1);
                        SetRegM(ref uInst, Reg2);
                        SetRegD(ref uInst, RegDest);
                        this.AppendInstruction(uInst);
                        break;
                    }
                case Operator.Div:
                case Operator.DivEx:
                    // Division is not emitted by this method; reaching it is an assertion failure.
                    Assert(false, "Can't divide");
                    break;
                case Operator.Eq:
                case Operator.Ne:
                case Operator.Ge:
                case Operator.Gt:
                case Operator.Le:
                case Operator.Lt:
                case Operator.EqEx:
                case Operator.NeEx:
                case Operator.GeEx:
                case Operator.GtEx:
                case Operator.LeEx:
                case Operator.LtEx:
                    {
                        // String comparisons are emitted by FrontEnd, which may replace RegDest
                        // through ref.
                        if (Adapter.IsString(tc))
                        {
                            FrontEnd.CodeStringCompare(op, tc, Reg1, Reg2, ref RegDest);
                            break;
                        }
                        if (!m_16Bit.CodeCompareRegister(Reg1, Reg2))
                        {
                            uint uInst = 0xebb00f00; // CMP
                            SetRegN(ref uInst, Reg1);
                            SetRegM(ref uInst, Reg2);
                            this.AppendInstruction(uInst);
                        }
                        // TranslateCondition maps the operator and the type's signedness to a
                        // condition code, because signed and unsigned orderings need different
                        // codes. CodeAssignCondition then sets RegDest from the flags of the
                        // compare just emitted.
                        Condition condition = TranslateCondition(op, Adapter.IsSigned(tc));
                        CodeAssignCondition(condition, RegDest);
                        break;
                    }
            }
        }

    }
}
