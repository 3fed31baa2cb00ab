using System;
using System.Collections.Generic;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeCortexM3
{
	#region RiscType
    /// <summary>
    /// Shift type for shifting operations on registers
    /// </summary>
    public enum ShiftType
    {
        /// <summary>
        /// Logical left shift
        /// </summary>
        LSL = 0x00,

        /// <summary>
        /// Logical right shift
        /// </summary>
        LSR = 0x01,

        /// <summary>
        /// Arithmetic right shift
        /// </summary>
        ASR = 0x02,

        /// <summary>
        /// Rotate right with extend
        /// </summary>
        RRX = 0x3 + (0 << 5),

        /// <summary>
        /// Rotate right
        /// </summary>
        ROR = 0x3 + (1 << 5)
    }
    #endregion RiscType

	#region Backends
	#region CodeCortexM3
    public partial class CodeCortexM3 : IRiscBackEnd6
    {
    	#region code generation methods

        /// <summary>
        /// Store Register into memory
        /// </summary>
        /// <param name="tc">Type of data</param>
	    /// <param name="RegBase">Base pointer register / local variable store</param>
	    /// <param name="nOffset">Offset</param>
        /// <param name="RegSrc">Source register</param>
		private void CodeStoreImmediate(TypeClass tc, IRegister RegBase, int nOffset, IRegister RegSrc)
        {
            // The 16-bit encoder is tried first. It returns true when it has already emitted a
            // suitable instruction.
            if (m_16Bit.CodeStoreImmediate(tc, RegBase, nOffset, RegSrc))
            {
                return;
            }

            int nSize = Adapter.GetTypeSize(tc);
            bool bIsSigned = Adapter.IsSigned(tc);
            uint uiInstruction = 0;

            // The 12-bit form covers offsets 0 to 4095 only. A negative offset fails this test
            // because its upper bits are set.
            if (FitsInOffset12U(nOffset))
            {
                switch (nSize)
                {
                    // A size of 0 is stored as a byte.
                    case 1: case 0:
                        uiInstruction = 0xF8800000; break;

                    case 2:
                        uiInstruction = 0xF8A00000; break;

                    case 4:
                        uiInstruction = 0xF8C00000; break;

                    default:
                        Assert(false, "Unknown type size");
                        break;

                }

                SetRegN(ref uiInstruction, RegBase);
                SetRegT(ref uiInstruction, RegSrc);
                SetOffset12(ref uiInstruction, (uint)nOffset);
                AppendInstruction(uiInstruction);
            }
            else if (FitsInOffset8(nOffset))
            {
                // Every non-negative offset within 8 bits has already taken the 12-bit path, so
                // only -255 to -1 arrive here.
                Assert(nOffset < 0, "Invalid Offset");

                switch (nSize)
                {
                    case 1: case 0:
                        // These encodings subtract the 8-bit offset from the base, which is why
                        // the magnitude is stored.
                        uiInstruction = 0xF8000C00; break;

                    case 2:
                        uiInstruction = 0xF8200C00; break;

                    case 4:
                        uiInstruction = 0xF8400C00; break;

                    default:
                        Assert(false, "Unknown type size");
                        break;

                }

                SetRegN(ref uiInstruction, RegBase);
                SetRegT(ref uiInstruction, RegSrc);
                SetOffset8(ref uiInstruction, (uint)Math.Abs(nOffset));
                AppendInstruction(uiInstruction);
            }
            else
            {
                // Offsets too large for either immediate form are loaded into a scratch register
                // and used in a register-offset store. The scratch register is freed again
                // afterwards.
                IRegister regTemp = AllocateRegister(TypeClass.DInt);

                CodeLoadConstant((long)nOffset, TypeClass.DInt, regTemp);
                CodeStore(tc, RegBase, regTemp, 0, RegSrc, -1);

                FreeRegister(regTemp);
            }
        }

        /// <summary>
        /// Load two Register from memory
        /// </summary>
        /// <param name="RegBase">Base pointer register</param>
        /// <param name="RegDest">Destination register</param>
		private void CodeLoadMultiple(IRegister RegBase, IRegister RegDest)
        {
            // LDM without writeback, so the base register is unchanged. The registers are given as
            // a bit list, and the processor loads the lower-numbered one from the lower address.
            // The order of the two words in memory therefore follows the register numbers, not
            // which register is the partner.
            uint uiInstruction = 0xE8900000;
            SetRegN(ref uiInstruction, RegBase);
            SetBit(ref uiInstruction, RegDest.Num, true);
            SetBit(ref uiInstruction, RegDest.PartnerReg.Num, true);
            AppendInstruction(uiInstruction);
        }

		/// <summary>
        /// Store two Register into memory
        /// </summary>
        /// <param name="RegBase">Base pointer register</param>
        /// <param name="RegSource">Source register</param>
		private void CodeStoreMultiple(IRegister RegBase, IRegister RegSource)
        {
            // STM without writeback. As with LDM, the lower-numbered register goes to the lower
            // address, whichever one is the partner.
            uint uiInstruction = 0xE8800000;
            SetRegN(ref uiInstruction, RegBase);
            SetBit(ref uiInstruction, RegSource.Num, true);
            SetBit(ref uiInstruction, RegSource.PartnerReg.Num, true);
            AppendInstruction(uiInstruction);
        }

        private void CodeOperatorLType(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest)
        {
            Assert(Adapter.IsLType(tc) && Adapter.IsReal(tc) == false, "LOperator not defined for type");

            switch (op)
            {
                case Operator.Add:
                case Operator.OVERLAPADD:
                    {
                        // ADDS on the low words sets the carry flag and ADC on the high words
                        // consumes it. Nothing that changes the flags may be emitted between the
                        // two instructions.
                        uint uiInstruction = 0xEB100000;
                        SetRegN(ref uiInstruction, Reg1);
                        SetRegM(ref uiInstruction, Reg2);
                        SetRegD(ref uiInstruction, RegDest);
                        AppendInstruction(uiInstruction);

                        uiInstruction = 0xEB400000;
                        SetRegN(ref uiInstruction, Reg1.PartnerReg);
                        SetRegM(ref uiInstruction, Reg2.PartnerReg);
                        SetRegD(ref uiInstruction, RegDest.PartnerReg);
                        AppendInstruction(uiInstruction);
                    }
                    break;

                case Operator.Sub:
                case Operator.SUBTX:
                    {
                        // SUBS on the low words, then SBC on the high words. The borrow travels in
                        // the carry flag, so the same ordering rule as for addition applies.
                        uint uiInstruction = 0xEBB00000;
                        SetRegN(ref uiInstruction, Reg1);
                        SetRegM(ref uiInstruction, Reg2);
                        SetRegD(ref uiInstruction, RegDest);
                        AppendInstruction(uiInstruction);

                        uiInstruction = 0xEB600000;
                        SetRegN(ref uiInstruction, Reg1.PartnerReg);
                        SetRegM(ref uiInstruction, Reg2.PartnerReg);
                        SetRegD(ref uiInstruction, RegDest.PartnerReg);
                        AppendInstruction(uiInstruction);
                    }
                    break;

               case Operator.Mul:
               case Operator.MULTX:
                    {
                        // The product modulo 2^64 is lo1*lo2 + 2^32*(lo1*hi2 + hi1*lo2). The
                        // hi1*hi2 term lies entirely above bit 63 and is dropped. The two cross
                        // products are added into RegTemp1 first.
                        IRegister RegTemp1 = AllocateRegister(TypeClass.DWord);
                        IRegister RegTemp2 = AllocateRegister(TypeClass.DWord);

                        CodeOperator(op, TypeClass.DWord, Reg1, Reg2.PartnerReg, ref RegTemp1);
                        CodeOperator(op, TypeClass.DWord, Reg1.PartnerReg, Reg2, ref RegTemp2);
                        CodeOperator(Operator.Add, TypeClass.DWord, RegTemp1, RegTemp2, ref RegTemp1);

                        IRegister RegDestTemp = RegDest;

                        if (RegDest == Reg1 || RegDest == Reg2)
                        {
                            RegDestTemp = RegDest.PartnerReg;
                        }

                        uint uiInstruction = 0xFBA00000; // UMULL
                        SetRegN(ref uiInstruction, Reg1);
                        SetRegT(ref uiInstruction, RegDestTemp);
                        SetRegD(ref uiInstruction, RegTemp2);
                        SetRegM(ref uiInstruction, Reg2);
                        AppendInstruction(uiInstruction);

                        // The low word is produced again by a 32-bit multiply into RegDest. The
                        // high word is then the cross-product sum plus the upper half of lo1*lo2,
                        // which UMULL left in RegTemp2.
                        CodeOperator(op, TypeClass.DWord, Reg1, Reg2, ref RegDest);
                        IRegister RegDestPartner = RegDest.PartnerReg;
                        CodeOperator(Operator.Add, TypeClass.DWord, RegTemp1, RegTemp2, ref RegDestPartner);
                        RegDest.PartnerReg = RegDestPartner;

                        FreeRegister(RegTemp1);
                        FreeRegister(RegTemp2);
                    }
                    break;

                case Operator.Neg:
                    {
                        // -x = ~x + 1. RSBS on the low word sets the carry only when the low word
                        // is 0; MVN keeps the flags and ADC adds that carry to the high word.
                        uint uiInstruction = 0xF1D00000; // RSBS #0
                        SetRegN(ref uiInstruction, Reg1);
                        SetRegD(ref uiInstruction, RegDest);
                        AppendInstruction(uiInstruction);

                        uiInstruction = 0xEA6F0000; // MVN
                        SetRegM(ref uiInstruction, Reg1.PartnerReg);
                        SetRegD(ref uiInstruction, RegDest.PartnerReg);
                        AppendInstruction(uiInstruction);

                        uiInstruction = 0xF1400000; // ADC #0
                        SetRegN(ref uiInstruction, RegDest.PartnerReg);
                        SetRegD(ref uiInstruction, RegDest.PartnerReg);
                        AppendInstruction(uiInstruction);
                    }
                    break;

                // These operators are applied to each 32-bit half on its own, low half first.
                case Operator.Or:
                case Operator.Xor:
                case Operator.AND:
                case Operator.COMPLEMENT:
                case Operator.Mod:
                case Operator.FunctionCall:
                    CodeOperator(op, TypeClass.DWord, Reg1, Reg2, ref RegDest);
                    IRegister RegDestPartner2 = RegDest.PartnerReg;
                    CodeOperator(op, TypeClass.DWord, Reg1.PartnerReg, Reg2.PartnerReg, ref RegDestPartner2);
                    RegDest.PartnerReg = RegDestPartner2;
                    break;

                case Operator.LE:
                case Operator.LT:
                case Operator.GE:
                case Operator.GT:
                case Operator.EQ:
                case Operator.NE:
                case Operator.GE2:
                case Operator.GT2:
                case Operator.LE2:
                case Operator.LT2:
                case Operator.EQ2:
                case Operator.NE2:
                    // Comparisons of 64-bit values are generated by the front end, not here.
                    FrontEnd.CodeLIntegerCompare(op, tc, Reg1, Reg2, ref RegDest);
                    break;

                default:
                    Assert(false, "LOperator not defined for type");
                    break;                
            }
        }

        /// <summary>
        /// Extracts a bit field in the source Register
        /// </summary>
        /// <param name="RegSrc">The Source Register</param>
        /// <param name="RegDest">The Destination Register (can be the source Register)</param>
        /// <param name="uiLSB">The first bit of the field</param>
        /// <param name="uiWidth">The width of the field</param>
        private void CodeBitFieldExtract(IRegister RegSrc, IRegister RegDest, uint uiLSB, uint uiWidth)
        {
            // UBFX stores the width minus 1 in bits 0 to 4 and the LSB through SetImm5. Example:
            // LSB 4 and width 8 give a width field of 7, imm3 1 and imm2 0.
            Assert(uiLSB + uiWidth - 1u < 32, "Invalid Bit width");

            uint uiInstruction = 0xF3C00000;
            SetRegN(ref uiInstruction, RegSrc);
            SetRegD(ref uiInstruction, RegDest);
            SetBits(ref uiInstruction, 0, 5, uiWidth - 1);
            SetImm5(ref uiInstruction, uiLSB);
            AppendInstruction(uiInstruction);
        }

        /// <summary>
        /// Inserts a bit field of the source Register into the destination Register
        /// </summary>
        /// <param name="RegSrc">The Source Register</param>
        /// <param name="RegDest">The Destination Register (can be the source Register)</param>
        /// <param name="uiLSB">The first bit of the field</param>
        /// <param name="uiWidth">The width of the field</param>
        private void CodeBitFieldInsert(IRegister RegSrc, IRegister RegDest, uint uiLSB, uint uiWidth)
        {
            Assert(uiLSB + uiWidth - 1u < 32, "Invalid Bit width");

            uint uiInstruction = 0xF3600000; // BFI
            SetRegN(ref uiInstruction, RegSrc);
            SetRegD(ref uiInstruction, RegDest);
            // BFI takes the most significant bit of the field, not its width: LSB 4 and width 8
            // give 11.
            SetBits(ref uiInstruction, 0, 5, uiLSB + uiWidth - 1);
            SetImm5(ref uiInstruction, uiLSB);
            AppendInstruction(uiInstruction);
        }

        /// <summary>
        /// Clear the bit field in the Register
        /// </summary>
        /// <param name="Reg">The Destination Register</param>
        /// <param name="uiLSB">The first bit of the field</param>
        /// <param name="uiWidth">The width of the field</param>
        private void CodeBitFieldClear(IRegister Reg, uint uiLSB, uint uiWidth)
        {
            Assert(uiLSB + uiWidth - 1u < 32, "Invalid Bit width");

            uint uiInstruction = 0xF36F0000; // BFC
            SetRegD(ref uiInstruction, Reg);
            // BFC also takes the most significant bit: LSB 0 and width 32 give 31.
            SetBits(ref uiInstruction, 0, 5, uiLSB + uiWidth - 1);
            SetImm5(ref uiInstruction, uiLSB);
            AppendInstruction(uiInstruction);
        }

        /// <summary>
        /// Zero extend the source Register
        /// </summary>
        /// <param name="RegSrc">The Source Register</param>
        /// <param name="RegDest">The Destination Register (can be the source Register)</param>
        /// <param name="tc">The typeclass of the data (or if the register hold a constant)</param>
        public void CodeZeroExtend(IRegister RegSrc, IRegister RegDest, TypeClass tc)
        {
            if (m_16Bit.CodeZeroExtend(RegSrc, RegDest, tc))
            {
                return;
            }

            // Byte size times 8. At 32 bits there is nothing to extend; sizes other than 1, 2 or 4
            // bytes assert.
            int nSize = Adapter.GetTypeSize(tc) * 8;
            uint uiInstruction = 0;

            if (nSize == 32)
            {
                return;
            }
            else if (nSize == 8)
            {
                // Rotation bits 4 and 5 stay zero, so the lowest byte or halfword is the one
                // extended.
                uiInstruction = 0xFA5FF080; // UXTB
            }
            else if (nSize == 16)
            {
                uiInstruction = 0xFA1FF080; // UXTH
            }
            else
            {
                Assert(false, "Invalid type for zero extension");
            }

            SetRegD(ref uiInstruction, RegDest);
            SetRegM(ref uiInstruction, RegSrc);
            AppendInstruction(uiInstruction);
        }

        /// <summary>
        /// Sign extend the source Register
        /// </summary>
        /// <param name="RegSrc">The Source Register</param>
        /// <param name="RegDest">The Destination Register (can be the source Register)</param>
        /// <param name="tc">The typeclass of the data (or if the register hold a constant)</param>
        public void CodeSignExtend(IRegister RegSrc, IRegister RegDest, TypeClass tc)
        {
            if (m_16Bit.CodeSignExtend(RegSrc, RegDest, tc))
            {
                return;
            }

            int nSize = Adapter.GetTypeSize(tc) * 8;
            uint uiInstruction = 0;

            if (nSize == 32)
            {
                return;
            }
            else if (nSize == 8)
            {
                uiInstruction = 0xFA4FF080; // SXTB
            }
            else if (nSize == 16)
            {
                uiInstruction = 0xFA0FF080; // SXTH
            }
            else
            {
                Assert(false, "Invalid type for signed extension");
            }

            SetRegD(ref uiInstruction, RegDest);
            SetRegM(ref uiInstruction, RegSrc);
            AppendInstruction(uiInstruction);
        }

        /// <summary>
        /// Count leading zeroes (CLZ ElreVia function)
        /// </summary>
        /// <param name="RegSrc">The source Register</param>
        /// <param name="RegDest">The destination Register (can be the source Register)</param>
        private void CodeCountLeadingZeros(IRegister RegSrc, IRegister RegDest)
        {
            // The CLZ encoding needs Rm in both the Rm and the Rn field, so the source register is
            // written twice.
            uint uiInstruction = 0xFAB0F080;
            SetRegD(ref uiInstruction, RegDest);
            SetRegM(ref uiInstruction, RegSrc);
            SetRegN(ref uiInstruction, RegSrc);
            AppendInstruction(uiInstruction);
        }

		/// <summary>
        /// Optimization of branch instructions
        /// </summary>
        private void OptimizeJumpInstructions()
        {
            // We need the control flow analysis to calculate the distance to the 
            // jump target

            IList<IRiscCompiledCodeEntry> List = m_code.InstructionList;
            IDictionary<string, IRiscLabel> Table = m_code.LabelTable;
            ICollection<IRiscLabel> Labels = Table.Values;

                bool bInstructionChanged;

                // Passes repeat until one changes nothing. Each shortened branch is two bytes
                // smaller, which shrinks every distance measured across it and can let further
                // branches fit the 16-bit form. Branches are only ever shortened, never widened,
                // so the loop ends.
                do
                {
                    bInstructionChanged = false;

                    foreach (IRiscLabel II in Labels)
                    {
                        int[] Usages = II.Usages;
                        int nThisInstructionIndex = II.InstructionIndex;

                        for (int i = 0; i < Usages.Length; i++)
                        {
                            int nIndexJumpInstr = Usages[i];
                            ICortexCompiledCodeEntry isJump = List[nIndexJumpInstr] as ICortexCompiledCodeEntry;
                            InstructionType type = isJump.InstrType;

                            // Branches that are already short, and jump-table entries, keep their
                            // encoding.
                            if (type == InstructionType.BRANCHINSTRUCTION16 || 
                                type == InstructionType.JUMPTABLE)
                            {
                                continue;
                            }

                            BranchInstruction32 BranchInstr = isJump as BranchInstruction32;
                            Assert(BranchInstr != null, "Invalid branch instruction");

                            int nDistance = ((IRiscCompiledCode)m_code).GetDistance(nThisInstructionIndex, nIndexJumpInstr);

                            Condition cond = BranchInstr.GetCondition();
                            if (BranchInstruction16.IsAdequateDistance(cond, nDistance))
                            {
                                ushort usThumbInstr = m_16Bit.MakeBranchInstruction(cond, nDistance);
                                BranchInstruction16 NewBranchInstruction = new BranchInstruction16(usThumbInstr, cond);
                                // The breakpoint is copied so that the replacement entry keeps the
                                // same debug marker.
                                NewBranchInstruction.Breakpoint = BranchInstr.Breakpoint;

                                List[nIndexJumpInstr] = NewBranchInstruction;
                                bInstructionChanged = true;
                            }

                        }
                    }
                } while (bInstructionChanged == true);
		}

        /// <summary>
        /// Sets each constant table's StartAddress to the sum of the CodeSize of all entries before
        /// it. It must run after every step that changes instruction sizes.
        /// </summary>
        private void CorrectConstatTableOffsets()
        {
            uint cumOffset = 0;
            IList<IRiscCompiledCodeEntry> List = m_code.InstructionList;
            foreach (ICortexCompiledCodeEntry cd in List)
            {
                if (cd.InstrType == InstructionType.CONSTANTTABLE)
                {
                    ConstantTable ct = cd as ConstantTable;
                    ct.StartAddress = cumOffset;
                }
                cumOffset += cd.CodeSize;
            }
        }

        /// <summary>
        /// Optimization of instructions loading constants
        /// </summary>
        private void OptimizeRelocationLoads()
        {
            #region documentation
            /*
             * Type of instructions that need resolve and relocation
             * - LoadConstantPCRel32 (e.g. ldr reg, {1028})
             * 
             * Type of constant table entry
             * - Code Addresses
             * - Signature Addresses (see below Comment A)
             * - 64Bit Real Literals
             * 
             * Constant tables contain all relocation addresses of the
             * function or block (or more). The ARM can't load a value
             * using an immediate direct. Therefore it loads these
             * valued from constant tables that are placed near the line
             * of instruction loading the values.
             * 
             * Instruction of type Normal32 and NormalInstruction need 
             * relocation if InstructionType == LoadConstantPCRel32.
             * 
             * Instructions reaching into the constant table needs to
             * put the addresses in the table on insertion and 
             * relocation. Most instructions have an 12 bit 
             * immediate, other instructions (4 bit of the 12 bit 
             * immediate are reserved for the register). A few instructions 
             * load a value with 8 bit immediate and even less instructions 
             * allow a 8 bit immediate value multiplied by 4 (VLDR).
             * 
             * A LLVMContants in the constant table can have a different size
             * than the etnries used in the GetConstant Call. Therefore
             * the compiler writer can save space in the code. 
             * 
             * For debugging information, symbol information needs to be 
             * resolved and relocated too.
             * 
             * Instructions loding a condition with the offset into the 
             * function as immediate can't be loaded with a PC relative 
             * instructions and thus need a relocation entry.
             */
            #endregion documentation

            uint uiOffset = 0;
            IList<IRiscCompiledCodeEntry> List = m_code.InstructionList;

            for (int i = 0; i < List.Count; i++)
            {
                ICortexCompiledCodeEntry isTargetEntry = List[i] as ICortexCompiledCodeEntry;

                if (isTargetEntry.InstrType == InstructionType.NORMALINSTRUCTION32)
                {
                    Instruction32 LLI = isTargetEntry as Instruction32;

                    #region TryOptimizeAppendLoadInstruction
                    ConstantTableEntry iecte = LLI.cte;

                    if(iecte != null)
                    {
                        if (iecte.ConstantType == ConstantType.Address || iecte.ConstantType == ConstantType.SignatureAddress)
                        {
                            // A literal load takes its base from the instruction address plus 4,
                            // rounded down to a word. Example: an instruction at 0x102 with its
                            // entry at 0x110 gives base 0x104 and offset 12.
                            uint FunctionOffset = Align(uiOffset, 4);
                            int nOffset = (int)(iecte.Offset - (FunctionOffset + 4));

                            // The 16-bit literal load reaches only forward, counts in words and
                            // covers at most 1020 bytes. An offset of 12 becomes imm8 3.
                            if(nOffset > 0 && FitsInImmediate8U(nOffset >> 2))
                            {
                                ushort thumbInstruction = 0;
                                uint register = BitHelper.GetBits(LLI.Instruction, 12, 4);
                                if(m_16Bit.MakeLoadLiteral(register, nOffset, out thumbInstruction))
                                {
                                    Instruction16 newInstr = new Instruction16(thumbInstruction);
                                    newInstr.cte = iecte;
                                    newInstr.Breakpoint = isTargetEntry.Breakpoint;
                                    List[i] = newInstr;
                                    // The running offset must advance by the new 2-byte size, so
                                    // the replacement entry is used from here on.
                                    isTargetEntry = newInstr;
                                }
                            }
                        }
                    }
                    #endregion
                }
                else if(isTargetEntry.InstrType == InstructionType.CONSTANTTABLE)
                {
                    ConstantTable ct = isTargetEntry as ConstantTable;
                    // A table without a leading branch needs padding when it starts off a word
                    // boundary. A table with a branch needs padding when it starts on one.
                    // ResolveRelocationLoads checks the same rule, so the two must change
                    // together.
                    if((uiOffset % 4 != 0 && ct.WithBranch == false) ||
                        (uiOffset % 4 == 0 && ct.WithBranch == true))
                    {
                        ct.AlignmentNeeded = true;
                    }
                    else 
                    {
                        ct.AlignmentNeeded = false;
                    }
                    // StartAddress reflects every shortening made earlier in this same pass.
                    ct.StartAddress = uiOffset;
                }

                uiOffset += isTargetEntry.CodeSize;
            }
        }

        private void ResolveRelocationLoads()
        {
            // The first exception ends the whole pass and is reported through Assert. Entries
            // after the failing one are left unresolved.
            try
            {
                uint uiOffset = 0;
                IList<IRiscCompiledCodeEntry> List = m_code.InstructionList;

                foreach (ICortexCompiledCodeEntry isTargetEntry in List)
                {
                    switch (isTargetEntry.InstrType)
                    {
                        case InstructionType.NORMALINSTRUCTION32:
                            {
                                #region Resolve32BitConstants
                                Instruction32 LTI = isTargetEntry as Instruction32;
                                ConstantTableEntry cte = LTI.cte;

                                if (cte != null)
                                {
                                    uint FunctionOffset = Align(uiOffset, 4);
                                    int nPCOffset = (int)(cte.Offset - (FunctionOffset + 4));

                                    // Every constant type is checked against the non-FPU limit.
                                    if (!FitsInPCOffset(nPCOffset, false))
                                    {
                                        throw new Exception("Invalid PC relative offset");
                                    }

                                    if (cte.ConstantType == ConstantType.Address || cte.ConstantType == ConstantType.SignatureAddress)
                                    {
                                        uint uiNewInstruction = LTI.Instruction;
                                        // Bit 23 selects adding or subtracting the offset. The low
                                        // 12 bits hold its magnitude.
                                        if (nPCOffset >= 0)
                                        {
                                            SetBit(ref uiNewInstruction, 23, true);
                                        }
                                        else
                                        {
                                            SetBit(ref uiNewInstruction, 23, false);
                                        }
                                        SetBits(ref uiNewInstruction, 0, 12, (uint)Math.Abs(nPCOffset));

                                        LTI.Instruction = uiNewInstruction;
                                    }
                                    else if (cte.ConstantType == ConstantType.INT || cte.ConstantType == ConstantType.LReal)
                                    {
                                        if (!FitsInImmediate8U(Math.Abs(nPCOffset) >> 2))
                                        {
                                            throw new Exception("Invalid PC relative offset");
                                        }
                                        uint uiNewInstruction = LTI.Instruction;
                                        if (nPCOffset >= 0)
                                        {
                                            SetBit(ref uiNewInstruction, 23, true);
                                        }
                                        else
                                        {
                                            SetBit(ref uiNewInstruction, 23, false);
                                        }
                                        // For INT and LReal entries the field holds the offset in
                                        // words, 8 bits wide: 1020 bytes is stored as 255.
                                        SetBits(ref uiNewInstruction, 0, 8, (uint)Math.Abs(nPCOffset) / 4);

                                        LTI.Instruction = uiNewInstruction;
                                    }
                                    else
                                    {
                                        throw new Exception("Unknown constant type");
                                    }
                                }
                                #endregion
                                break;
                            }
                        case InstructionType.NORMALINSTRUCTION16:
                            {
                                #region Resolve16BitConstants
                                Instruction16 LLI = isTargetEntry as Instruction16;
                                ConstantTableEntry iecte = LLI.cte;

                                if (iecte != null)
                                {
                                    if (iecte.ConstantType == ConstantType.Address || iecte.ConstantType == ConstantType.SignatureAddress)
                                    {
                                        uint FunctionOffset = Align(uiOffset, 4);
                                        int nOffset = (int)(iecte.Offset - (FunctionOffset + 2));

                                        // Only forward offsets of whole words up to 1020 bytes can
                                        // be encoded; anything else throws.
                                        if (nOffset < 0 || !FitsInImmediate8U(nOffset >> 2))
                                        {
                                            throw new Exception("Invalid PC relative offset");
                                        }
                                        ushort uiNewInstruction = LLI.Instruction;
                                        m_16Bit.SetImm8(ref uiNewInstruction, (ushort)(nOffset >> 2));
                                        LLI.Instruction = uiNewInstruction;
                                        break;
                                    }
                                    else
                                    {
                                        throw new Exception("Invalid constant type");
                                    }
                                }
                                break;
                                #endregion
                            }
                        case InstructionType.CONSTANTTABLE:
                            {
                                ConstantTable ct = isTargetEntry as ConstantTable;
                                // A mismatch means an instruction changed size after the table
                                // addresses were fixed.
                                if (uiOffset != ct.StartAddress)
                                {
                                    throw new Exception("Wrong constant table");
                                }

                                // The same alignment rule as in OptimizeRelocationLoads. A table
                                // that matches it must already carry AlignmentNeeded.
                                if ((ct.StartAddress % 4 != 0 && ct.WithBranch == false) || 
                                    (ct.StartAddress % 4 == 0 && ct.WithBranch == true) )
                                {
                                    if (ct.AlignmentNeeded == false)
                                    {
                                        throw new Exception("Invalid constant table offset");
                                    }
                                }
                                break;
                            }
                    }
                    uiOffset += (uint)isTargetEntry.CodeSize;
                }
            }
            catch (System.Exception e)
            {
                Assert(false, e.ToString());
            }
        }

        #endregion code generation methods

        #region encoding parts

        /// <summary>
        /// Set bits
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="nPosition">First bit</param>
        /// <param name="nLength">Length</param>
        /// <param name="uiValue">Value</param>
        private static void SetBits(ref uint ui, int nPosition, int nLength, uint uiValue)
        {
            BitHelper.SetBits(ref ui, nPosition, nLength, uiValue);
        }

        /// <summary>
        /// Set a bit
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="uiPosition">Bit Position</param>
        /// <param name="bValue">Bit Value</param>
        private static void SetBit(ref uint ui, uint uiPosition, bool bValue)
        {
            BitHelper.SetBit(ref ui, (int)uiPosition, bValue);
        }

        /// <summary>
        /// Set the Rm Register
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="reg">Rm Register</param>
        private static void SetRegM(ref uint ui, IRegister reg)
        {
            BitHelper.SetBits(ref ui, 0, 4, reg.Num);
        }

        /// <summary>
        /// Set the Rd Register
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="reg">Rd Register</param>
        private static void SetRegD(ref uint ui, IRegister reg)
        {
            BitHelper.SetBits(ref ui, 8, 4, reg.Num);
        }

        /// <summary>
        /// Set the Rn Register
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="reg">Rn Register</param>
        private static void SetRegN(ref uint ui, IRegister reg)
        {
            BitHelper.SetBits(ref ui, 16, 4, reg.Num);
        }

        /// <summary>
        /// Set the Rt Register
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="reg">Rt Register</param>
        private static void SetRegT(ref uint ui, IRegister reg)
        {
            BitHelper.SetBits(ref ui, 12, 4, reg.Num);
        }

        /// <summary>
        /// Sets the shift operation for a 32 Bit instruction
        /// </summary>
        /// <param name="uiInstruction">The 32 Bit instruction</param>
        /// <param name="uiShift">Must be between 0 and 3</param>
        private void SetShift(ref uint uiInstruction, uint uiShift)
        {
            Assert(uiShift < 4, "Invalid shift");
            BitHelper.SetBits(ref uiInstruction, 4, 2, uiShift);           
        }

        /// <summary>
        /// Sets the shift operation for a 32 Bit instruction
        /// </summary>
        /// <param name="uiInstruction">The 32 Bit instruction</param>
        /// <param name="st">The shift operator</param>
        /// <param name="nShift">The size must be between 1 and 32</param>
        private void SetShift(ref uint uiInstruction, ShiftType st, int nShift)
        {
            switch (st)
            {
                case ShiftType.LSL:
                    Assert((nShift >= 0) && (nShift < 32), "Invalid shift size");
                    BitHelper.SetBits(ref uiInstruction, 4, 2, 0);
                    break;

                case ShiftType.LSR:
                    Assert((nShift >= 0) && (nShift <= 32), "Invalid shift size");

                    // An LSR or ASR by 32 is encoded with a shift amount of 0.
                    if (nShift == 32)
                    {
                        nShift = 0;
                    }

                    BitHelper.SetBits(ref uiInstruction, 4, 2, 1);
                    break;

                case ShiftType.ASR:
                    Assert((nShift >= 0) && (nShift <= 32), "Invalid shift size");

                    if (nShift == 32)
                    {
                        nShift = 0;
                    }

                    BitHelper.SetBits(ref uiInstruction, 4, 2, 2);
                    break;

                // RRX and ROR share shift type 3. An amount of 0 selects RRX, so ROR accepts only
                // 1 to 31.
                case ShiftType.RRX:
                    Assert(nShift == 0, "Invalid shift size");
                    BitHelper.SetBits(ref uiInstruction, 4, 2, 3);
                    break;

                case ShiftType.ROR:
                    Assert((nShift > 0) && (nShift < 32), "Invalid shift size");
                    BitHelper.SetBits(ref uiInstruction, 4, 2, 3);
                    break;

                default:
                    Assert(false, "Invalid shift operator");
                    break;
            }

            SetImm5(ref uiInstruction, (uint)nShift);
        }

        /// <summary>
        /// Sets a 12 Bit immediate value in the source
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="uiImmediate">12 Bit Immediate</param>
        private static void SetImm12(ref uint ui, uint uiImmediate)
        {
            // Splits the value as i:imm3:imm8. Example: 0xABC gives bit 26 = 1, bits 12 to 14 = 2
            // and bits 0 to 7 = 0xBC.
            SetBit(ref ui, 26, BitHelper.GetBit(uiImmediate, 11) == 1);
            SetBits(ref ui, 12, 3, BitHelper.GetBits(uiImmediate, 8, 3));
            SetBits(ref ui, 0, 8, BitHelper.GetBits(uiImmediate, 0, 8));
        }

        /// <summary>
        /// Sets a 8 Bit immediate value in the source
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="uiImmediate">8 Bit Immediate</param>
        private static void SetImm8(ref uint ui, uint uiImmediate)
        {
            SetBits(ref ui, 0, 8, uiImmediate);
        }

        /// <summary>
        /// Sets a 16 Bit immediate value in the source
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="usImmediate">16 Bit Immediate</param>
        private static void SetImm16(ref uint ui, UInt16 usImmediate)
        {
            // imm4 goes into bits 16 to 19 and the rest is encoded as imm12. Example: 0x1234 gives
            // imm4 1, i 0, imm3 2 and imm8 0x34.
            SetBits(ref ui, 16, 4, BitHelper.GetBits(usImmediate, 12, 4));
            SetImm12(ref ui, usImmediate);
        }

        /// <summary>
        /// Sets a 5 Bit immediate value in the source
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="uiImmediate">The 5 Bit immediate</param>
        private static void SetImm5(ref uint ui, uint uiImmediate)
        {
            // Note ARM Disclosed PDF Documentation is wrong about the
            // two half word instructions.

            SetBits(ref ui, 12, 3, uiImmediate >> 2);
            // imm3 goes into bits 12 to 14 and imm2 into bits 6 and 7. Example: 13 gives imm3 3
            // and imm2 1.
            SetBits(ref ui, 6, 2, uiImmediate & 0x3);
        }

        /// <summary>
        /// Set a 12 Bit immediate offset value in the source
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="uiImmediate">The 12 Bit immediat offset</param>
        private void SetOffset12(ref uint ui, uint uiImmediate)
        {
            Assert(FitsInOffset12U((int)uiImmediate), "Invalid offset");
            BitHelper.SetBits(ref ui, 0, 12, uiImmediate);
        }

        /// <summary>
        /// Set a 8 Bit immediate offset value in the source
        /// </summary>
        /// <param name="ui">Source</param>
        /// <param name="uiImmediate">The 8 Bit immediat offset</param>
        private void SetOffset8(ref uint ui, uint uiImmediate)
        {
            Assert(FitsInOffset8((int)uiImmediate), "Invalid offset");
            BitHelper.SetBits(ref ui, 0, 8, uiImmediate);
        }       

        /// <summary>
        /// Check if immediate value fits into a 8 bit immediate offset
        /// </summary>
        /// <param name="nValue">The immediate value</param>
        /// <returns>True if the value fits into the 8 bit immediate offset</returns>
        private static bool FitsInOffset8(int nValue)
        {
            // Checks only the magnitude; callers encode the sign separately.
            return (nValue >= -255) && (nValue <= 255);
        }

        /// <summary>
        /// Check if immediate value fits into a 12 bit immediate offset
        /// </summary>
        /// <param name="nValue">The immediate value</param>
        /// <returns>True if the value fits into the 12 bit immediate offset</returns>
        private static bool FitsInOffset12U(int nValue)
        {
            return (nValue & ~0xFFF) == 0;
        }

        /// <summary>
        /// Check if immediate value fits into a 12 bit extended immediate
        /// </summary>
        /// <param name="lValue">The immediate value</param>
        /// <returns>True if the value fits into the 12 bit immediate</returns>
        private bool FitsInImmediate12U(long lValue)
        {
            // The newer path tests all 64 bits, the older one only the low 32. 0x100000005
            // therefore passes the older test but fails this one. Negative values fail both.
            if (bVersionGreaterEqualV35000)
            {
                return (lValue & ~(long)(0xFFF)) == 0;
            }
            else
            {
                return ((uint)lValue & ~(long)(0xFFF)) == 0;
            }
        }

        /// <summary>
        /// Check if PC relative offset fits into the maximum size.
        /// </summary>
        /// <param name="nValue">The PC relative offset</param>
        /// <param name="bFPU">Should the FPU maximum be applied (10 Bit Multiplied by 4)</param>
        /// <returns>True if the value fits</returns>
        public static bool FitsInPCOffset(int nValue, bool bFPU)
        {
            if (bFPU)
            {
                return Math.Abs(nValue) <= MAX_PCFPUOFFSET;
            }

            return Math.Abs(nValue) <= MAX_PCOFFSET;
        }

		/// <summary>
        /// Check if immediate value fits into a 8 bit extended immediate
        /// </summary>
        /// <param name="lValue">The immediate value</param>
        /// <returns>True if the value fits into the 8 bit immediate</returns>
        private bool FitsInImmediate8U(long lValue)
        {
            // Same split as FitsInImmediate12U, with an 8-bit limit.
            if (bVersionGreaterEqualV35000)
            {
                return (lValue & ~(long)(0xFF)) == 0;
            }
            else
            {
                return ((uint)lValue & ~(long)(0xFF)) == 0;
            }
        }

        /// <summary>
        /// Check if immediate value fits into a 16 bit immediate
        /// </summary>
        /// <param name="uiValue">The immediate value</param>
        /// <returns>True if the value fits into the 16 bit immediate</returns>
        private static bool FitsInImmediate16U(uint uiValue)
        {
            return (uiValue & ~0xFFFFu) == 0;
        }

        /// <summary>
        /// Check if a register has to be saved
        /// </summary>
        /// <param name="Reg">The register</param>
        /// <returns>True if the register is a callee saved register (e.g. has to be saved on reallocation)</returns>
        private static bool IsCalleeSavedRegister(IRegister Reg)
        {
            // FPU registers 16 to 31 count as callee-saved. Core registers return true for every
            // number above 3 except 12.
            if (Reg.Type == RegisterType.FPU)
            {
                if (Reg.Num >= 16 && Reg.Num <= 31)
                {
                    return true;
                }
                return false;
            }
            else 
            {
                if (Reg.Num > 3 && Reg.Num != 12)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Check if size is 0 or a power of 2 up to 8
        /// </summary>
        /// <param name="nSize">The size</param>
        /// <returns>True if the size is valid</returns>
        private static bool CheckTypeSize(int nSize)
        {
            // A size of 0 is accepted here as well.
            return nSize == 0 || nSize == 1 || nSize == 2 || nSize == 4 || nSize == 8;
        }

        /// <summary>
        /// Translate a ElreVia condition operator to a condition operator of the processor
        /// </summary>
        /// <param name="op">The ElreVia condition operator</param>
        /// <param name="bSigned">Is the comparison signed?</param>
        /// <returns>The condition of the processor</returns>
        private Condition TranslateCondition(Operator op, bool bSigned)
        {
            Condition cond = Condition.AL;

            switch (op)
            {
                case Operator.EQ:
                // The operators ending in 2 don't map to their namesakes: NE2 gives EQ, EQ2 gives
                // NE, GE2 gives the greater-than codes and GT2 the greater-or-equal codes. LT2 and
                // LE2 map like LT and LE.
                case Operator.NE2:
                    cond = Condition.EQ;
                    break;

                case Operator.NE:
                case Operator.EQ2:
                    cond = Condition.NE;
                    break;

		        case Operator.GT:
                case Operator.GE2:
                    // Unsigned comparisons use the carry-based codes HI, CS, CC and LS.
                    if (!bSigned)
                    {
                        cond = Condition.HI;
                    }
                    else
                    {
                        cond = Condition.GT;
                    }
			        break;

		        case Operator.GE:
                case Operator.GT2:
                    if (!bSigned)
                    {
                        cond = Condition.CSHS;
                    }
                    else
                    {
                        cond = Condition.GE;
                    }
			        break;

		        case Operator.LT:
                case Operator.LT2:
                    if (!bSigned)
                    {
                        cond = Condition.CCLO;
                    }
                    else
                    {
                        cond = Condition.LT;
                    }
			        break;

		        case Operator.LE:
                case Operator.LE2:
			        if (!bSigned)
                    {
                        cond = Condition.LS;
                    }
                    else
                    {
                        cond = Condition.LE;
                    }
			        break;

                default:
			        Assert(false, "Unknown condition");
			        break;
            }

            return cond;
        }

        /// <summary>
        /// Negates the given condition 
        /// </summary>
        /// <param name="cond">The condition</param>
        /// <returns>The negated condition</returns>
        private Condition NegateCondition(Condition cond)
        {
            switch (cond)
            {
                case Condition.EQ:
                    return Condition.NE;

                case Condition.NE:
                    return Condition.EQ;

                case Condition.HI:
                    return Condition.LS;

                case Condition.GT:
                    return Condition.LE;

                case Condition.CSHS:
                    return Condition.CCLO;

                case Condition.GE:
                    return Condition.LT;

                case Condition.CCLO:
                    return Condition.CSHS;

                case Condition.LT:
                    return Condition.GE;

                case Condition.LS:
                    return Condition.HI;

                case Condition.LE:
                    return Condition.GT;

                // Any condition without a listed opposite, AL included, yields AL.
                default:
                    return Condition.AL;
            }
        }

        /// <summary>
        /// Implementation of a branch instruction
        /// </summary>
        /// <param name="cond">Branch condition</param>
        /// <param name="nDistance">The distance to the jump target label</param>
        /// <param name="bLink">True if function call instruction</param>
        public uint MakeBranchInstruction(Condition cond, int nDistance, bool bLink)
        {
            // Thumb branch targets lie on halfword boundaries, so an odd distance cannot be
            // encoded.
            Assert((nDistance & 1) == 0, "Branch distance not even");

            if (bLink == true)
            {
                Assert(cond == Condition.AL, "Invalid branch instruction");
            }

            uint uiInstruction = 0;

            // From here on the distance is counted in halfwords. For B and BL each J bit is NOT(I
            // XOR S). Example: nDistance -4 gives uiDist 0xFFFFFFFE, so S, I1 and I2 are all 1. J1
            // and J2 are then 1, imm10 is 0x3FF and imm11 is 0x7FE.
            uint uiDist = (uint)(nDistance >> 1);

            if (cond == Condition.AL)
            {
                Assert(nDistance >= -16777216 && nDistance <= 16777214, "Branch distance too long");

                if (bLink == true)
                {
                    uiInstruction = 0xF000D000; // BL
                }
                else
                {
                    uiInstruction = 0xF0009000; // B
                }

                uint S = BitHelper.GetBit(uiDist, 23);
                uint imm11 = BitHelper.GetBits(uiDist, 0, 11);
                uint imm10 = BitHelper.GetBits(uiDist, 11, 10);
                uint I1 = BitHelper.GetBit(uiDist, 22);
                uint I2 = BitHelper.GetBit(uiDist, 21);

                bool J1 = ((I1 ^ S) == 1);
                J1 = !J1;
                bool J2 = ((I2 ^ S) == 1);
                J2 = !J2;

                SetBits(ref uiInstruction, 0, 11, imm11);
                SetBits(ref uiInstruction, 16, 10, imm10);
                SetBit(ref uiInstruction, 26, S == 1);
                SetBit(ref uiInstruction, 13, J1);
                SetBit(ref uiInstruction, 11, J2);
            }
            else
            {
                Assert(nDistance >= -1048576 && nDistance <= 1048574, "Branch distance too long");

                uiInstruction = 0xF0008000; // BCond

                // The conditional form has no XOR step: bits 17 and 18 of the halfword distance go
                // straight into J1 and J2. Its reach is about ±1 MB, against about ±16 MB for the
                // unconditional form.
                uint S = BitHelper.GetBit(uiDist, 19);
                uint imm11 = BitHelper.GetBits(uiDist, 0, 11);
                uint imm6 = BitHelper.GetBits(uiDist, 11, 6);
                bool J1 = BitHelper.GetBit(uiDist, 17) == 1;
                bool J2 = BitHelper.GetBit(uiDist, 18) == 1;

                SetBits(ref uiInstruction, 0, 11, imm11);
                SetBits(ref uiInstruction, 16, 6, imm6);
                SetBit(ref uiInstruction, 26, S == 1);
                SetBit(ref uiInstruction, 13, J1);
                SetBit(ref uiInstruction, 11, J2);

                // The condition code goes into bits 22 to 25. The unconditional path never writes
                // these bits.
                SetBits(ref uiInstruction, 22, 4, (uint)cond);
            }

            return uiInstruction;
        }

        /// <summary>
        /// Alignes a value
        /// </summary>
        /// <param name="ui">The value to be aligned</param>
        /// <param name="by">The alignment</param>
        /// <returns>The aligned value</returns>
        public static uint Align(uint ui, byte by)
        {
            // Rounds down, never up: Align(6, 4) is 4. An alignment of 0 returns the value
            // unchanged.
            if (by == 0)
            {
                return ui;
            }

            return (uint)by * (ui / (uint)by);
        }
        #endregion encoding parts
    }
	#endregion
	#endregion
}
