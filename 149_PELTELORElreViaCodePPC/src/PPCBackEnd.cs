/*
 * Maps compiler operators and branch conditions onto PowerPC encodings and runtime library calls
 * for a code generator back end. After code generation, OptimizeJumpInstructions walks every
 * label's usages and encodes each branch as an unconditional jump, a short conditional branch, or
 * a conditional skip over an absolute jump. TranslateCondition supplies the BO/BI fields for
 * operator conditions. GetExternalFunctionName picks a library routine name for operations done in
 * software, such as 64-bit integer and floating-point work. The remaining members relocate data
 * addresses in emitted code, load string constants and choose a base register for global data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodePPC
{
    #region Class PPC
    public partial class PPC : IRiscBackEnd6, IRiscBackEndDisassembler, IRiscBackEndExceptionInfo
    {
        #region helper methods
        /// <summary>
        /// Turns a relational operator into the BO (branch-if-true or branch-if-false) and BI
        /// (condition bit) fields of a PowerPC conditional branch. Only equal, greater and less
        /// bits are used, so '&gt;=' and '&lt;=' are encoded as the negation of the opposite test.
        /// For example, rel_ge becomes "branch if LT is false" and rel_le becomes "branch if GT is
        /// false".
        /// </summary>
        private void TranslateCondition(Operator opCondition, bool bAPUCompare, out byte byBO, out byte byBI)
        {
            // Both outputs start at zero so that an unknown operator, after the failed assertion,
            // still leaves defined values.
            byBO = 0; byBI = 0;

            switch (opCondition)
            {
                case Operator.rel_eq:                   // TRUE : '='
                case Operator.plc_arith_rel_eq:         // TRUE : '='
                    byBO = PPC_BRANCH_IF_TRUE;
                    byBI = PPC_COND_EQ;
                    break;

                case Operator.rel_ne:                   // '<>'
                case Operator.plc_arith_rel_ne:         // '<>'
                    byBO = PPC_BRANCH_IF_FALSE;
                    byBI = PPC_COND_EQ;
                    break;

                case Operator.rel_gt:                   // '>'
                case Operator.plc_arith_rel_gt:         // '>'
                    byBO = PPC_BRANCH_IF_TRUE;
                    byBI = PPC_COND_GT;
                    break;

                // Greater-or-equal has no bit of its own, so it is expressed as "not less than".
                case Operator.rel_ge:                   // '>='
                case Operator.plc_arith_rel_ge:         // '>='
                    byBO = PPC_BRANCH_IF_FALSE;
                    byBI = PPC_COND_LT;
                    break;

                case Operator.rel_lt:                   // '<'
                case Operator.plc_arith_rel_lt:         // '<'
                    byBO = PPC_BRANCH_IF_TRUE;
                    byBI = PPC_COND_LT;
                    break;

                // Less-or-equal is expressed as "not greater than".
                case Operator.rel_le:                   // '<='
                case Operator.plc_arith_rel_le:         // '<='
                    byBO = PPC_BRANCH_IF_FALSE;
                    byBI = PPC_COND_GT;
                    break;
                // Any operator outside the six relations trips the assertion; byBO and byBI stay
                // zero unless the APU flag below sets byBI.
                default:
                    this.Assert(false, "Unknown operator");
                    break;
            }

            // Conditional branches executed after an FPU/APU compare need a fixed register
            if (bAPUCompare)
                byBI = 1;
        }

        /// <summary>Answers whether a given register must be saved in the prologue and restored in the epilogue of a subprogram.</summary>
        /// 
        private bool IsCalleeSavedRegister(IRegister Reg)
        {
            // Registers numbered 14 and above count as callee-saved, so register 13 returns false
            // and register 14 returns true.
            if (Reg.Num >= 14)
                return true;
            else
                return false;
        }
        #endregion

        /// <summary>
        /// Patches the jump instructions with correct offsets.
        /// </summary>
        private void OptimizeJumpInstructions()
        {
            // The instruction list and label table are read from m_code; every label usage is an
            // index into lstEntry.
            IList<IRiscCompiledCodeEntry> lstEntry = null;
            IDictionary<string, IRiscLabel> dictLabel = null;

            if (m_code != null)
            {
                lstEntry = m_code.InstructionList;
                dictLabel = m_code.LabelTable;
            }
            else // legacy
            {
                // Copy linked instructions to local data structure
                lstEntry = new LList<IRiscCompiledCodeEntry>();
                ArrayList arl = ((IRiscCompiledCode)m_code).Instructions;

                foreach (IRiscCompiledCodeEntry entr in arl)
                    lstEntry.Add(entr);

                // Copy labels to local data structure
                dictLabel = new LDictionary<string, IRiscLabel>();
                Hashtable htLbls = ((IRiscCompiledCode)m_code).Labels;
                ICollection coLbls = htLbls.Keys;

                foreach (string sKey in coLbls)
                    dictLabel.Add(sKey, htLbls[sKey] as IRiscLabel);
            }

            // For each label
            foreach (IRiscLabel lbl in dictLabel.Values)
            {
                // Usages holds the index of each instruction that refers to this label, and
                // InstructionIndex is where the label itself sits; both feed the distance
                // calculation below.
                int[] nUsages = lbl.Usages;
                int nInstrLabel = lbl.InstructionIndex;

                // For each usage of the label
                for (int i = 0; i < nUsages.Length; i++)
                {
                    // get the corresponding instruction
                    BranchInstruction instr = lstEntry[nUsages[i]] as BranchInstruction;

                    // A usage that is not a branch must be a jump table entry, which needs no
                    // encoding here and is skipped after the assertion.
                    if (instr == null)
                    {
                        // maybe it is the cp instruction
                        JumpTable cp = lstEntry[nUsages[i]] as JumpTable;
                        this.Assert(cp != null, "Invalid branch instruction");
                        continue;
                    }

                    InstructionEntry[] ins = null;

                    IRegister regCondition1 = instr.RegCondition;
                    Operator opCondition = instr.OpCondition;

                    uint uCoded = 0;

                    // Direct jump
                    if ((regCondition1 == null) && opCondition == Operator.none)
                    {
                        // With no register and no operator condition the jump is unconditional. A
                        // single instruction carrying only the primary opcode of the PowerPC 'b'
                        // form is emitted, and it is marked long because no range check applies.
                        ins = new InstructionEntry[1];
                        uCoded = InsertBits(0, PPCAnalyze._b10010, 0, 6);
                        ins[0] = new InstructionEntry(uCoded);
                        instr.SetInstructions(ins);
                        instr.LongBranch = true;
                    }
                    else
                    {
                        // The distance between the label and the using instruction decides between
                        // the one-instruction form and the two-instruction long form. A distance
                        // of 40000, for example, is outside [-32768, 32767] and takes the long
                        // path.
                        int nDistance = m_code.GetDistance(nInstrLabel, nUsages[i]);
                        bool bLongBranch = false;

                        // Check if the distance fits into the [-32768, 32767] interval for '_16_bdeq'
                        if ((nDistance > 32767) || (nDistance < -32768))
                            bLongBranch = true;

                        // Long branch
                        if (bLongBranch)
                        {
                            // In the long form the conditional branch does not reach the target
                            // itself. It only skips the following absolute jump, so its sense is
                            // the opposite of the short form's.
                            if (regCondition1 != null) // conditional on a register
                            {
                                ins = new InstructionEntry[2];

                                // '_16_bdeq'
                                uCoded = InsertBits(0, PPCAnalyze._b010000, 0, 6);

                                // When JumpIfFalse is set the jump must be taken if the register
                                // test fails, so the skip is taken when the EQ bit is false. This
                                // is the reverse of the choice made in the short form below.
                                if (instr.JumpIfFalse)
                                    uCoded = InsertBits(uCoded, PPC_BRANCH_IF_FALSE, 6, 5);
                                else
                                    uCoded = InsertBits(uCoded, PPC_BRANCH_IF_TRUE, 6, 5);

                                // The register condition is always tested through the EQ bit.
                                uCoded = InsertBits(uCoded, PPC_COND_EQ, 11, 5);
                                // The BD field holds a word displacement of 2, which the processor
                                // scales by 4 to 8 bytes. The branch therefore lands just past the
                                // absolute jump that follows it.
                                uCoded = InsertBits(uCoded, 2, 16, 14);
                                ins[0] = new InstructionEntry(uCoded);

                                // The second instruction is the unconditional jump that actually
                                // reaches the far label; it runs only when the skip above is not
                                // taken.
                                uCoded = InsertBits(0, PPCAnalyze._b10010, 0, 6); // '_iabsjump'
                                ins[1] = new InstructionEntry(uCoded);
                            }
                            else if (opCondition != Operator.none)			// (regCondition1 == null) so it comes from a cp
                            {
                                ins = new InstructionEntry[2];

                                // '_16_bdeq'
                                uCoded = InsertBits(0, PPCAnalyze._b010000, 0, 6);

                                // we have to negate this condition!
                                Byte BO = 0; Byte BI = 0;
                                // The operator is negated because the conditional branch here
                                // skips the jump. For example, a rel_lt jump becomes "skip if not
                                // less-than", so control reaches the absolute jump only when the
                                // value is less.
                                this.TranslateCondition(this.Adapter.NegateCondition(opCondition), instr.APUCompare, out BO, out BI);

                                uCoded = InsertBits(uCoded, BO, 6, 5);
                                uCoded = InsertBits(uCoded, BI, 11, 5);
                                uCoded = InsertBits(uCoded, 2, 16, 14);
                                ins[0] = new InstructionEntry(uCoded);

                                uCoded = InsertBits(0, PPCAnalyze._b10010, 0, 6); // '_iabsjump'
                                ins[1] = new InstructionEntry(uCoded);
                            }

                            // LongBranch tells later stages that two instruction words stand in
                            // for this branch. If neither condition kind matched, ins stays null
                            // here.
                            instr.LongBranch = true;
                        }
                        // Short branch
                        else
                        {
                            // Conditional branching
                            if (regCondition1 != null)
                            {
                                // The short form is one bc instruction whose displacement is not
                                // set here, because its BD field is left zero.
                                ins = new InstructionEntry[1];
                                uCoded = InsertBits(0, PPCAnalyze._b010000, 0, 6);  // '_16_bdeq'

                                // With JumpIfFalse the branch is taken when the EQ bit is set.
                                // When JumpIfFalse is clear, the branch is taken when the EQ bit
                                // is clear.
                                if (instr.JumpIfFalse)
                                    uCoded = InsertBits(uCoded, PPC_BRANCH_IF_TRUE, 6, 5);
                                else
                                    uCoded = InsertBits(uCoded, PPC_BRANCH_IF_FALSE, 6, 5);

                                uCoded = InsertBits(uCoded, PPC_COND_EQ, 11, 5);
                                ins[0] = new InstructionEntry(uCoded);
                            }
                            // Branching on an operator condition
                            else if (opCondition != Operator.none)			// (regCondition1 == null) so it comes from a cp
                            {
                                ins = new InstructionEntry[1];
                                uCoded = InsertBits(0, PPCAnalyze._b010000, 0, 6);  // '_16_bdeq'

                                Byte BO = 0; Byte BI = 0;
                                // The operator is used as is, since this branch jumps straight to
                                // the label.
                                this.TranslateCondition(opCondition, instr.APUCompare, out BO, out BI);

                                uCoded = InsertBits(uCoded, BO, 6, 5);
                                uCoded = InsertBits(uCoded, BI, 11, 5);
                                ins[0] = new InstructionEntry(uCoded);
                            }

                            instr.LongBranch = false;
                        }

                        // The encoded words replace the branch's placeholder in both the long and
                        // the short case.
                        instr.SetInstructions(ins);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the target library function which implements a given operator.
        /// </summary>
        /// <param name="op">Interface of an operator expression.</param>
        /// <param name="tcOperator">Overloading type of the operator. <b>TypeClass.c_null</b> for non-overloaded operators.</param>
        /// <param name="tcWithType">One of <b>TypeClass.c_null</b> and <b>TypeClass.c_dword</b> if a 32-bit function version is desired.</param>
        /// <returns>Name of target library function to call.</returns>
        /// 
        /// <remarks>
        /// The return value is an empty string if no library function is provided.
        /// </remarks>
        private string GetExternalFunctionName(PELTELOR.ElreVia.Core.LanguageModel.IOperatorExpression op, TypeClass tcOperator, ref TypeClass tcWithType)
        {
            // The ref argument is overwritten with c_dword on every call, whatever value the
            // caller passed in.
            tcWithType = TypeClass.c_dword;
            int nOps = op.Operands.Length;
            // bOper is true for operators that are not overloaded. Only then are both operands of
            // a binary operator inspected for their type, while an overloaded operator's type
            // comes from tcOperator. Operands[0] is read unconditionally, so at least one operand
            // is required.
            bool bOper = tcOperator == TypeClass.c_null;

            // A type counts as LREAL if the overload type is LREAL, or the first operand is LREAL,
            // or, for a non-overloaded binary operator, either operand is LREAL. The REAL and
            // 64-bit integer flags below follow the same pattern.
            bool bLReal = tcOperator == TypeClass.c_lreal || op.Operands[0].Type.DeRefType.Class == TypeClass.c_lreal ||
                (bOper && nOps == 2 && (op.Operands[0].Type.DeRefType.Class == TypeClass.c_lreal || op.Operands[1].Type.DeRefType.Class == TypeClass.c_lreal));

            bool bReal = tcOperator == TypeClass.c_real || op.Operands[0].Type.DeRefType.Class == TypeClass.c_real ||
                (bOper && nOps == 2 && (op.Operands[0].Type.DeRefType.Class == TypeClass.c_real || op.Operands[1].Type.DeRefType.Class == TypeClass.c_real));

            bool bI64 = Adapter.IsLInteger(tcOperator) || Adapter.IsLInteger(op.Operands[0].Type.DeRefType.Class) ||
                (bOper && nOps == 2 && (Adapter.IsLInteger(op.Operands[0].Type.DeRefType.Class) || Adapter.IsLInteger(op.Operands[1].Type.DeRefType.Class)));

            // Signedness comes from the overload type, or from either operand of a non-overloaded
            // binary operator, or from the single operand of a unary operator.
            bool bSigned = Adapter.IsSigned(tcOperator) ||
                (bOper && nOps == 2 && (Adapter.IsSigned(op.Operands[0].Type.DeRefType.Class) || Adapter.IsSigned(op.Operands[1].Type.DeRefType.Class))) ||
                (nOps == 1 && Adapter.IsSigned(op.Operands[0].Type.DeRefType.Class));

            bool bReal64 = false;

            // With FPU64 set, REAL operations are also routed to the 64-bit routines. For example,
            // REAL + REAL yields real64_add with FPU64 and real32_add without it.
            if (FPU64)
            {
                bReal64 = bLReal ? true : bReal;
            }
            else
            {
                bReal64 = bLReal;
            }

            // In each case 64-bit integers are checked first, then 64-bit reals, then 32-bit
            // reals. A case that matches none of these breaks out and returns an empty string.
            switch (op.Code)
            {
                case Operator.plus:
                case Operator.plc_arith_plus:
                    if (bI64) { if (bSigned) return CGConstants.int64_add; return CGConstants.uint64_add; }
                    if (bReal64) return CGConstants.real64_add;
                    if (bReal) return CGConstants.real32_add;
                    break;

                case Operator.minus:
                case Operator.plc_arith_minus:
                    if (bI64) { if (bSigned) return CGConstants.int64_sub; return CGConstants.uint64_sub; }
                    if (bReal64) return CGConstants.real64_sub;
                    if (bReal) return CGConstants.real32_sub;
                    break;

                case Operator.mul:
                case Operator.plc_arith_mul:
                    if (bI64) { if (bSigned) return CGConstants.int64_mul; return CGConstants.uint64_mul; }
                    if (bReal64) return CGConstants.real64_mul;
                    if (bReal) return CGConstants.real32_mul;
                    break;

                // Division always resolves to a library routine: when no 64-bit or real flag
                // applies, it falls back to the 32-bit signed or unsigned division routine.
                case Operator.div:
                case Operator.plc_arith_div:
                    if (bI64) { if (bSigned) return CGConstants.int64_div; return CGConstants.uint64_div; }
                    if (bReal64) return CGConstants.real64_div;
                    if (bReal) return CGConstants.real32_div;
                    if (bSigned) return CGConstants.int32_div;
                    return CGConstants.uint32_div;

                // Modulo has no real variant, so every non-64-bit operand gets a 32-bit integer
                // routine.
                case Operator.mod:
                    if (bI64) { if (bSigned) return CGConstants.int64_mod; return CGConstants.uint64_mod; }
                    if (bSigned) return CGConstants.int32_mod;
                    return CGConstants.uint32_mod;

                case Operator.bit_xor:
                case Operator.log_xor:
                    if (bI64) return CGConstants.uint64_xor;
                    break;

                case Operator.bit_and:
                case Operator.log_and:
                    if (bI64) return CGConstants.uint64_and;
                    break;

                case Operator.bit_or:
                case Operator.log_or:
                    if (bI64) return CGConstants.uint64_or;
                    break;

                case Operator.bit_not:
                    if (bI64) return CGConstants.uint64_not;
                    break;

                case Operator.min:
                    if (bI64) { if (bSigned) return CGConstants.int64_min; return CGConstants.uint64_min; }
                    if (bReal64) return CGConstants.real64_min;
                    if (bReal) return CGConstants.real32_min;
                    break;

                case Operator.max:
                    if (bI64) { if (bSigned) return CGConstants.int64_max; return CGConstants.uint64_max; }
                    if (bReal64) return CGConstants.real64_max;
                    if (bReal) return CGConstants.real32_max;
                    break;

                case Operator.expt:
                    if (bReal64) return CGConstants.real64_expt;
                    if (bReal) return CGConstants.real32_expt;
                    break;

                case Operator.trunc:
                    if (bReal64) return CGConstants.real64_trunc;
                    if (bReal) return CGConstants.real32_trunc;
                    break;

                case Operator.cos:
                    if (bReal64) return CGConstants.real64_cos;
                    if (bReal) return CGConstants.real32_cos;
                    break;

                case Operator.sin:
                    if (bReal64) return CGConstants.real64_sin;
                    if (bReal) return CGConstants.real32_sin;
                    break;

                case Operator.sqrt:
                    if (bReal64) return CGConstants.real64_sqrt;
                    if (bReal) return CGConstants.real32_sqrt;
                    break;

                case Operator.tan:
                    if (bReal64) return CGConstants.real64_tan;
                    if (bReal) return CGConstants.real32_tan;
                    break;

                case Operator.atan:
                    if (bReal64) return CGConstants.real64_atan;
                    if (bReal) return CGConstants.real32_atan;
                    break;

                case Operator.asin:
                    if (bReal64) return CGConstants.real64_asin;
                    if (bReal) return CGConstants.real32_asin;
                    break;

                case Operator.acos:
                    if (bReal64) return CGConstants.real64_acos;
                    if (bReal) return CGConstants.real32_acos;
                    break;

                case Operator.ln:
                    if (bReal64) return CGConstants.real64_ln;
                    if (bReal) return CGConstants.real32_ln;
                    break;

                case Operator.log:
                    if (bReal64) return CGConstants.real64_log;
                    if (bReal) return CGConstants.real32_log;
                    break;

                case Operator.exp:
                    if (bReal64) return CGConstants.real64_exp;
                    if (bReal) return CGConstants.real32_exp;
                    break;

                // There is no unsigned 64-bit absolute value routine. An unsigned LINT operand
                // falls through to the real checks and, if they fail too, yields an empty string.
                case Operator.abs:
                    if (bI64) { if (bSigned) return CGConstants.int64_abs; /* no unsigned */}
                    if (bReal64) return CGConstants.real64_abs;
                    if (bReal) return CGConstants.real32_abs;
                    break;

                case Operator.rel_eq:
                case Operator.plc_arith_rel_eq:
                    if (bI64) { if (bSigned) return CGConstants.int64_eq; return CGConstants.uint64_eq; }
                    if (bReal64) return CGConstants.real64_eq;
                    if (bReal) return CGConstants.real32_eq;
                    break;

                case Operator.rel_ne:
                case Operator.plc_arith_rel_ne:
                    if (bI64) { if (bSigned) return CGConstants.int64_ne; return CGConstants.uint64_ne; }
                    if (bReal64) return CGConstants.real64_ne;
                    if (bReal) return CGConstants.real32_ne;
                    break;

                case Operator.rel_lt:
                case Operator.plc_arith_rel_lt:
                    if (bI64) { if (bSigned) return CGConstants.int64_lt; return CGConstants.uint64_lt; }
                    if (bReal64) return CGConstants.real64_lt;
                    if (bReal) return CGConstants.real32_lt;
                    break;

                case Operator.rel_le:
                case Operator.plc_arith_rel_le:
                    if (bI64) { if (bSigned) return CGConstants.int64_le; return CGConstants.uint64_le; }
                    if (bReal64) return CGConstants.real64_le;
                    if (bReal) return CGConstants.real32_le;
                    break;

                case Operator.rel_gt:
                case Operator.plc_arith_rel_gt:
                    if (bI64) { if (bSigned) return CGConstants.int64_gt; return CGConstants.uint64_gt; }
                    if (bReal64) return CGConstants.real64_gt;
                    if (bReal) return CGConstants.real32_gt;
                    break;

                case Operator.rel_ge:
                case Operator.plc_arith_rel_ge:
                    if (bI64) { if (bSigned) return CGConstants.int64_ge; return CGConstants.uint64_ge; }
                    if (bReal64) return CGConstants.real64_ge;
                    if (bReal) return CGConstants.real32_ge;
                    break;

                // Only 64-bit shifts use a library routine. Right shift distinguishes signed and
                // unsigned, while left shift and the rotations have a single unsigned version.
                case Operator.shr:
                    if (bI64) { if (bSigned) return CGConstants.int64_shr; return CGConstants.uint64_shr; }
                    break;

                case Operator.shl:
                    if (bI64) return CGConstants.uint64_shl;
                    break;

                case Operator.rol:
                    if (bI64) return CGConstants.uint64_rol;
                    break;

                case Operator.ror:
                    if (bI64) return CGConstants.uint64_ror;
                    break;

                case Operator.limit:
                    if (bI64) { if (bSigned) return CGConstants.int64_limit; return CGConstants.uint64_limit; }
                    if (bReal64) return CGConstants.real64_limit;
                    if (bReal) return CGConstants.real32_limit;
                    break;
            }

            // An empty string tells the caller that no library function applies, so the operation
            // must be coded inline.
            return string.Empty;
        }
        #region IRiscBackEnd3 Members

        /// <summary>
        /// Relocates an absolute data address whose high and low halves are held in the
        /// lower 16 bits of two consecutive 32-bit code words at the given code offset,
        /// by adding the data base address to it.
        /// </summary>
        public void DoRelocation(Stream bytestream, int uiCodeOffset, int uiDataBaseAddress)
        {
            // The caller's stream position is saved here and restored at the end, so the patch
            // leaves the stream where it was.
            long nOldPos = bytestream.Position;
            byte[] byBuffer = new byte[4];

            Int32Union a, b, n;

            a = Int32Union.Empty();
            b = Int32Union.Empty();
            n = Int32Union.Empty();

            // Read first code word
            bytestream.Position = uiCodeOffset;
            // The two words are read from uiCodeOffset and uiCodeOffset + 4; the high half of the
            // address is in the first word and the low half in the second.
            bytestream.Read(byBuffer, 0, 4);
            a.SetBytes(byBuffer);

            // Read second code word
            bytestream.Position = uiCodeOffset + 4;
            bytestream.Read(byBuffer, 0, 4);
            b.SetBytes(byBuffer);

            // Swap if Motorola
            if (MotorolaByteOrder)
            {
                // With Motorola byte order the stored words are big-endian and are swapped into
                // the union's native layout before their halves are read.
                BitHelper.Swap(ref a.m_uint);
                BitHelper.Swap(ref b.m_uint);
            }

            // Get the original variable address
            n.m_ushort1 = a.m_ushort0;
            n.m_ushort0 = b.m_ushort0;

            // Relocate
            n.m_uint += (uint)uiDataBaseAddress;

            // Only the low 16 bits of each word are replaced, so the opcode and register fields in
            // the upper halves are kept.
            a.m_ushort0 = n.m_ushort1;
            b.m_ushort0 = n.m_ushort0;

            // Swap back if Motorola
            if (MotorolaByteOrder)
            {
                // The words are swapped back so they are written in the same byte order they were
                // read in.
                BitHelper.Swap(ref a.m_uint);
                BitHelper.Swap(ref b.m_uint);
            }

            // Write first code word back
            bytestream.Position = uiCodeOffset;
            // The first word is written back at its original offset and the second at offset + 4.
            a.ToArray(0, byBuffer);
            bytestream.Write(byBuffer, 0, 4);

            // Write second code word back
            bytestream.Position = uiCodeOffset + 4;
            b.ToArray(0, byBuffer);
            bytestream.Write(byBuffer, 0, 4);

            // Rewind stream back to original position
            bytestream.Position = nOldPos;
        }
        #endregion

        #region IRiscBackEnd2 Members
        public void CodeLoadStringByteArray(string st, byte[] bytes, TypeClass tc, IRegister RegDest)
        {
            // Get address of root reference
            int iAddress = m_constantTable.InsertConstantReference(st, bytes, tc);
            // The constant table returns the string's offset, and the address is loaded into
            // RegDest relative to the constant table register.
            CodeLoadAddress(R_CONSTANTTABLE, null, iAddress, RegDest, -1);
        }
        #endregion

        #region IRiscBackEndBase Members
        /// <summary>
        /// DoublewordGlobalVariables is the only property this back end reports as supported; every
        /// other property returns false.
        /// </summary>
        public bool GetProperty(CodegeneratorProperties cgpProperty)
        {
            if (cgpProperty == CodegeneratorProperties.DoublewordGlobalVariables)
                return true;

            return false;
        }
        #endregion

        #region IRiscBackEnd Members
        /// <summary>
        /// A base register and an offset for a global data address are chosen in a fixed order: the
        /// first global area register, then the second, then whatever address is currently held in
        /// the floating register. Only if none of these works is a new base loaded. nOffset is what
        /// the caller must add to the returned register.
        /// </summary>
        public IRegister GetGlobalDataPointer(TypeClass tc, int nAddress, int iArea, out int nOffset)
        {
            // Check if CGP is required for LREAL
            bool bDAPU = (DAPU && tc == TypeClass.c_lreal);

            // With the double-precision APU, LREAL accesses must sit on 8-byte boundaries, because
            // their offset is stored in units of 8.
            if (bDAPU)
                Assert((nAddress % 8) == 0, "Unaligned address for LREAL");

            // VG1
            if (iArea == m_globaldatainfo.AreaGP1)
            {
                // Both fixed area registers are assumed to point at PPC_VGP_STARTADDRESS, so the
                // offset is the distance from that start. For LREAL with DAPU, the offset divided
                // by 8 must pass FitsInUIMM5; otherwise it must fit a signed 16-bit displacement.
                int nOff = nAddress - PPC_VGP_STARTADDRESS;

                if ((bDAPU && FitsInUIMM5(nOff / 8)) ||
                    (!bDAPU && FitsInShort(nOff)))
                {
                    nOffset = nOff;
                    return R_GP1;
                }
            }

            // VG2
            if (iArea == m_globaldatainfo.AreaGP2)
            {
                int nOff = nAddress - PPC_VGP_STARTADDRESS;

                if ((bDAPU && FitsInUIMM5(nOff / 8)) ||
                    (!bDAPU && FitsInShort(nOff)))
                {
                    nOffset = nOff;
                    return R_GP2;
                }
            }

            // Identical to last loaded area?
            if (m_globaldatainfo.IsAreaValid(iArea))
            {
                // The floating register can be reused when it already holds a base for this area
                // and the new address is within reach of it, which avoids reloading a constant.
                int nOff = nAddress - m_globaldatainfo.CurrentLoadedAddress;

                if ((bDAPU && FitsInUIMM5(nOff / 8)) ||
                    (!bDAPU && FitsInShort(nOff)))
                {
                    nOffset = nOff;
                    return R_GP_FLOATING;
                }
            }

            // From here on a new base is loaded, and nOffset becomes the distance from that base.
            nOffset = 0;

            // for copy adjust GP to 8 byte alignment. 
            if (DAPU && (nAddress > 8))
            {
                // The base is rounded down to a multiple of 8 and the difference moves into
                // nOffset. For example, 1003 becomes base 1000 with offset 3. Addresses of 8 or
                // less are left unchanged.
                while ((nAddress % 8) != 0)
                {
                    nAddress--; nOffset++;
                }
            }

            // Load address as a constant
            CodeLoadConstant((uint)nAddress, R_GP_FLOATING, true, iArea);

            // Recording the new base lets later calls for the same area take the reuse path above
            // instead of loading again.
            m_globaldatainfo.SetCurrent(nAddress, iArea);
            return R_GP_FLOATING;
        }

        public int StringConstantAlignment
        {
            get
            {
                // String constants are placed on 4-byte boundaries.
                return 4;
            }
        }
        #endregion
    }
    #endregion
}
