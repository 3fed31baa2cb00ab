/*
 * Emits Cortex-M3 Thumb-2 machine code for three back-end requests: a binary operator with one
 * constant operand, a conversion between scalar type classes, and a switch jump table.
 * CodeOperatorConst returns false whenever it cannot encode the constant, so the caller can fall
 * back to a register operand; CodeJumpTable uses exactly that fallback itself. Each path first
 * lets the 16-bit encoder in m_16Bit or the FPU routines try, then builds 32-bit words with the
 * Set* field helpers and AppendInstruction. 64-bit types are register pairs joined through
 * PartnerReg, with the low word in the register passed in.
 */
namespace PELTELOR.ElreVia.CodeCortexM3
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Utilities;

	public partial class CodeCortexM3 : IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, IRiscBackEndDirectCall, ICodeRelocater2, ICodeRelocater, IRiscBackEndExceptionInfo
	{
		/// <summary>
		/// Returns true only after code has been appended that leaves Reg1 op l (or l op Reg1 when
		/// bOp1IsConst) in RegDest; on false nothing from this 32-bit path is emitted and the
		/// caller must code the operation another way.
		/// </summary>
		public bool CodeOperatorConst(Operator op, TypeClass tc, IRegister Reg1, long l, ref IRegister RegDest, bool bOp1IsConst) {

			// see if we can code this with our native functions

			if (!Adapter.IsScalar(tc) || (Adapter.IsReal(tc) && !bFPU(tc)) )
				return false;

			// use the FPU for real constants
			if (Adapter.IsReal(tc)) {
				// load an immediate FP constant
				Int64Union un = new Int64Union();
				un.m_long = l;
				// The union carries the raw 64 bits of l unchanged to the FPU coder, which alone
				// decides whether the constant is encodable.
				if (CodeFPUOperatorConst(op, tc, Reg1, un, RegDest, bOp1IsConst)) {
					return true;
				}
				return false;
			} 
			// A 16-bit encoding from m_16Bit wins when available, so the 32-bit forms below are
			// only reached for what it rejects.
			if (m_16Bit.CodeOperatorConst(op, tc, Reg1, l, ref RegDest, bOp1IsConst))
				return true;

			// no coding implemented for non commutative operators with const on the left
			if (bOp1IsConst && !Adapter.IsCommutative(op) && op != Operator.Sub
				&& op != Operator.ADR_MATR_ELEMENT_OP)
				return false;

			// L types are register pairs: operations here work on Reg1/RegDest for the low word
			// and on their PartnerReg for the high word.
			bool bLType = Adapter.IsLType(tc);

			switch (op) {
				case Operator.Add:
				case Operator.Sub:
				case Operator.INITIAL_Op:
				case Operator.ADR_MATR_ELEMENT_OP:
					if (bLType) {

						// The carry chain only supports register minus constant, and the constant
						// must fit 8 bits; a constant on the left returns false even though the
						// 32-bit path below could use RSB.
						if (bOp1IsConst || !FitsInImmediate8U(l))
							return false;

						uint imm8u, instruction;

						// FitsInImmediate8U has already been checked, so the mask does not change
						// the value, e.g. l = 200 gives imm8u = 200.
						imm8u = unchecked((uint)(l & 0xFF));

						switch (op) {
							case Operator.Add: // a := a + b
							case Operator.INITIAL_Op:
								// ADDS L,L,#imm
								instruction = 0xF1100000u;
								SetRegN(ref instruction, Reg1);
								SetImm12(ref instruction, imm8u);
								SetRegD(ref instruction, RegDest);
								AppendInstruction(instruction);

								// ADC H,H
								instruction = 0xF1400000u;
								SetRegN(ref instruction, Reg1.PartnerReg);
								SetImm12(ref instruction, 0);
								SetRegD(ref instruction, RegDest.PartnerReg);
								AppendInstruction(instruction);
								break;

							case Operator.Sub:
							case Operator.ADR_MATR_ELEMENT_OP:
								// SUBS L,L,#imm
								instruction = 0xF1B00000u;
								SetRegN(ref instruction, Reg1);
								SetImm12(ref instruction, imm8u);
								SetRegD(ref instruction, RegDest);
								AppendInstruction(instruction);

								// SBC H,H
								instruction = 0xF1600000u;
								SetRegN(ref instruction, Reg1.PartnerReg);
								SetImm12(ref instruction, 0);
								SetRegD(ref instruction, RegDest.PartnerReg);
								AppendInstruction(instruction);
								break;

							default:
								Assert(false, "Unknown operator");
								break;
						}

					} else {

						// ADDW/SUBW take a plain 12-bit value, so 0..4095 is accepted; l = 300 is
						// coded directly as 0x12C.
						if (!FitsInImmediate12U(l))
							return false;

						uint imm12u, instruction;

						imm12u = unchecked((uint)(l & 0xFFF));

						// 12-BIT IMMEDIATE
						switch (op) {
							case Operator.Add:
							case Operator.INITIAL_Op:
								// ADD(W) R,R,#imm
								// See: A7.7.3.5
								instruction = 0xF2000000u;
								break;

							case Operator.Sub:
							case Operator.ADR_MATR_ELEMENT_OP:
								// RSB computes imm - R, giving the constant-on-left subtraction,
								// but only with an 8-bit immediate, so l = 300 returns false here
								// although it fit 12 bits.
								if (bOp1IsConst) {
									// RSB R,R,#imm
									if (!FitsInImmediate8U(l))
										return false;
									imm12u = unchecked((uint)(l & 0xFF));
									instruction = 0xF1C00000u;
								} else {
									// SUB(W) R,R,#imm
									// See: A7.7.176
									instruction = 0xF2A00000u;
								}
								break;

							default:
								Assert(false, "Unknown operator");
								instruction = 0;
								break;
						}

						SetRegN(ref instruction, Reg1);
						SetImm12(ref instruction, imm12u);
						SetRegD(ref instruction, RegDest);
						AppendInstruction(instruction);
					}
					return true;

				case Operator.And:
				case Operator.LAnd:
				case Operator.Or:
				case Operator.LOr:
				case Operator.Xor:
				case Operator.LXor:
					uint imm8, opcode;

					// The logical forms accept only 0..255; larger masks return false and go
					// through a register.
					if (!FitsInImmediate8U(l))
						return false;

					imm8 = unchecked((uint)(l & 0xFF));

					switch (op) {
						case Operator.And:
						case Operator.LAnd:
							// AND R,R,#imm
							opcode = 0xF0000000u;
							break;

						case Operator.Xor:
						case Operator.LXor:
							// EOR R,R,#imm
							opcode = 0xF0800000u;
							break;

						case Operator.Or:
						case Operator.LOr:
							// ORR R,R,#imm
							opcode = 0xF0400000u;
							break;

						default:
							Assert(false, "Unknown operator");
							opcode = 0;
							break;
					}

					SetRegN(ref opcode, Reg1);
					SetImm8(ref opcode, imm8);
					SetRegD(ref opcode, RegDest);
					AppendInstruction(opcode);

					// The constant's high word is 0, so the partner word is coded as the same op
					// with 0 via a recursive 32-bit call: AND clears the high word, ORR and EOR
					// leave it unchanged.
					if (bLType) {
						IRegister RegDest2 = RegDest.PartnerReg;
						CodeOperatorConst(op, TypeClass.tcDWORD, Reg1.PartnerReg, 0, ref RegDest2, false);
					}
					return true;

				case Operator.Ror:
					if (bLType || l < 0)
						return false;
					// Only the rotate count modulo 32 matters, e.g. l = 35 rotates by 3; a count
					// of 0 becomes a plain move.
					uint iMod = unchecked((uint)(l % 32));

					if (iMod == 0) {
						CodeMove(Reg1, RegDest);
					} else {
						// First do clear the upper bits in case the value came from LSEL or LAND
						// and then rotate right
						int s32 = Adapter.GetTypeSize(tc);
						// For types narrower than 4 bytes the bits above the type width are
						// cleared first so they are not rotated into the result.
						if (s32 < 4) {
							CodeMaskRegister(Reg1, RegDest, s32);
							Reg1 = RegDest;
						}
						// ROR R,R,#imm
						opcode = 0xEA4F0030u;
						SetRegM(ref opcode, Reg1);
						SetRegD(ref opcode, RegDest);
						SetImm5(ref opcode, iMod);
						AppendInstruction(opcode);
					}
					// Re-extends the rotated 32-bit value to the width and signedness of tc, since
					// ROR spreads bits over the whole register.
					if (Adapter.IsSigned(tc)) {
						CodeSignExtend(RegDest, RegDest, tc);
					} else {
						CodeZeroExtend(RegDest, RegDest, tc);
					}
					return true;

				// coding the left rotation as a right rotation by the remainder
				case Operator.Rol:
					if (bLType || l < 0)
						return false;
					// Left rotation by n equals right rotation by 32 - n mod 32, e.g. l = 8
					// becomes ROR 24; l = 32 yields 32, which the Ror case reduces to a move.
					return CodeOperatorConst(Operator.Ror, tc, Reg1, 32 - l % 32, ref RegDest, false);

				case Operator.Shl:
				case Operator.Shr:
					if (l == 0) {
						CodeMove(Reg1, RegDest);
						return true;
					} else if (bLType || l < 0) {
						return false;
					}

					bool bSigned = Adapter.IsSigned(tc);

					// The count is reduced modulo 32, so l = 33 shifts by 1.
					uint imm5 = unchecked((uint)(l % 32));
					uint inst2 = 0;
					if (op == Operator.Shl) {
						// LSL R,R,#imm
						inst2 = 0xEA4F0000u;
					} else {
						if (bSigned)
							// ASR R,R,#imm
							inst2 = 0xEA4F0020u;
						else
							// LSR R,R,#imm
							inst2 = 0xEA4F0010u;
					}

					SetRegM(ref inst2, Reg1);
					SetRegD(ref inst2, RegDest);
					SetImm5(ref inst2, imm5);
					AppendInstruction(inst2);

					// A left shift can push bits past the width of a narrow signed type, so the
					// result is sign-extended again from tc's width.
					if (bSigned && op == Operator.Shl) {
						CodeSignExtend(RegDest, RegDest, tc);
					}
					return true;

				case Operator.Equal:
				case Operator.Equal_Not:
				case Operator.Less:
				case Operator.Greater:
				case Operator.Less_Equal:
				case Operator.Greater_Equal:
				case Operator.Cmp_Equal:
				case Operator.Cmp_Equal_Not:
				case Operator.Cmp_Less:
				case Operator.Cmp_Greater:
				case Operator.Cmp_Less_Equal:
				case Operator.Cmp_Greater_Equal:
					if (bLType || !FitsInImmediate8U(l))
						return false;

					uint ulI = (uint)(l & 0xFF);
					// The (byte) cast matches ulI because l was checked to fit 8 bits; the 32-bit
					// CMP is emitted only if the 16-bit form was refused.
					if (!m_16Bit.CodeCompareImmediate(Reg1, (byte)l)) {
						// CMP R,#imm
						uint instruction = 0xF1B00F00u;
						SetRegN(ref instruction, Reg1);
						SetImm12(ref instruction, ulI);
						AppendInstruction(instruction);
					}
					// The flags from the compare are turned into a value in RegDest using the
					// condition chosen by operator and signedness.
					Condition con = TranslateCondition(op, Adapter.IsSigned(tc));
					CodeAssignCondition(con, RegDest);
					return true;
			}
			return false;

		}

		/// <summary>
		/// Returns the register holding the converted value; for conversions to an L type this can
		/// be a different register from RegSrc, paired with a new high word.
		/// </summary>
		public IRegister CodeConvert(IRegister RegSrc, TypeClass tcFrom, TypeClass tcTo, bool bImplicit) {
			// some optimizations
			// Conversions between TYPE_BOOL and TYPE_BIT don't require code
			if (tcFrom == tcTo
					|| (tcFrom == TypeClass.tcBOOL && tcTo == TypeClass.tcBIT)
					|| (tcFrom == TypeClass.tcBIT && tcTo == TypeClass.tcBOOL)
					|| (Adapter.IsLInteger(tcFrom) && Adapter.IsLInteger(tcTo)))
				return RegSrc;

			// Any conversion with a real side that the FPU handles is fully delegated, including
			// from or to 64-bit integers.
			if ((Adapter.IsReal(tcFrom) && bFPU(tcFrom)) || (Adapter.IsReal(tcTo) && bFPU(tcTo)))
				return CodeFPUConvert(RegSrc, tcFrom, tcTo, bImplicit);

			Assert(!Adapter.IsReal(tcFrom) && !Adapter.IsReal(tcTo), "Unsupported conversion type");
			Assert(Adapter.IsScalar(tcFrom) && Adapter.IsScalar(tcTo), "Unsupported conversion type");

			if (Adapter.IsLType(tcTo)) {
				IRegister H = AllocateRegister(TypeClass.tcDWORD);
				IRegister Hsrc = null;
				// maintain a 1:1 mapping between low and high parts of a DINTorLWORD
				// by ensuring that the low part has a lower architectual then the high part
				IRegister RsrcNew = null;
				// The pair is arranged so the low word sits in the lower-numbered register
				// (reversed for Motorola byte order); when the new register H is lower, the value
				// is copied into it and RegSrc becomes the word to fill.
				if ((!MotorolaByteOrder && H.Num < RegSrc.Num) || (MotorolaByteOrder && H.Num > RegSrc.Num)) {
					H.PartnerReg = RegSrc;
					CodeMove(RegSrc, H);
					RsrcNew = RegSrc;
					Hsrc = H;
				} else {
					RegSrc.PartnerReg = H;
					RsrcNew = H;
					Hsrc = RegSrc;
				}

				// In the signed case RsrcNew receives the leading-zero count of the value, which
				// is zero exactly when its top bit is set, so the compare sets EQ for negative
				// inputs.
				if (Adapter.IsSigned(tcFrom)) {
					CheckConstantTable(16);
					CodeCountLeadingZeros(Hsrc, RsrcNew);

					// ORN with #0 ORs the register with all ones; CodeIfThen makes it depend on
					// EQ.
					uint instr32 = 0;
					if (!m_16Bit.CodeCompareImmediate(RsrcNew, 0)) {
						// CMP R,#0
						instr32 = 0xF1B00F00u;
						SetRegN(ref instr32, RsrcNew);
						SetImm12(ref instr32, 0);
						AppendInstruction(instr32);
					}

					CodeIfThen(Condition.EQ);
					// ORN R,R,#0
					instr32 = 0xF0600000u;
					SetRegN(ref instr32, RsrcNew);
					SetRegD(ref instr32, RsrcNew);
					AppendInstruction(instr32);

					CodeLoadConstant(0, TypeClass.tcDWORD, RsrcNew);

				} else {
					// An unsigned source just gets a zero high word.
					CodeLoadConstant(0, TypeClass.tcDWORD, RsrcNew);
				}

				return Hsrc;
			} else if (Adapter.IsLType(tcFrom)) {
				// For BOOL/BIT the two words are ORed first, so a value with only high bits set
				// still converts as nonzero.
				switch (tcTo) {
					case TypeClass.tcBOOL:
					case TypeClass.tcBIT:
						CodeOperator(Operator.Or, TypeClass.tcDWORD, RegSrc, RegSrc.PartnerReg, ref RegSrc);
						break;
				}
				// The 32-bit conversion then works in place on the low word, returning RegSrc in
				// every case reachable here, so its result is not needed; afterwards the high
				// register is released and the pair link cleared.
				if (Adapter.IsSigned(tcFrom)) {
					CodeConvert(RegSrc, TypeClass.tcDINT, tcTo, bImplicit);
				} else {
					CodeConvert(RegSrc, TypeClass.tcDWORD, tcTo, bImplicit);
				}
				FreeRegister(RegSrc.PartnerReg);
				RegSrc.PartnerReg = null;
				return RegSrc;
			} else if (bImplicit) {
				// Implicit conversions between 32-bit scalars leave the register as it is.
				return RegSrc;
			} else {
				switch (tcTo) {
					case TypeClass.tcBOOL:
					case TypeClass.tcBIT:
						switch (tcFrom) {
							case TypeClass.tcBYTE:
							case TypeClass.tcWORD:
							case TypeClass.tcDWORD:
							case TypeClass.tcSINT:
							case TypeClass.tcINT:
							case TypeClass.tcDINT:
							case TypeClass.tcUSINT:
							case TypeClass.tcUINT:
							case TypeClass.tcUDINT:
							case TypeClass.tcTIME:
							case TypeClass.tcDATE:
							case TypeClass.tcDT:
							case TypeClass.tcTOD:
							case TypeClass.tcREFERENCE:
							case TypeClass.tcENUM:
								// Compares with 0, leaving 1 for any nonzero source and 0
								// otherwise.
								CodeOperatorConst(Operator.Equal_Not, TypeClass.tcDWORD, RegSrc, 0, ref RegSrc, false);
								return RegSrc;
							default:
								Assert(false, "Unsupported conversion!");
								break;
						}
						break;
					case TypeClass.tcBYTE:
					case TypeClass.tcWORD:
					case TypeClass.tcDWORD:
					case TypeClass.tcSINT:
					case TypeClass.tcINT:
					case TypeClass.tcDINT:
					case TypeClass.tcUSINT:
					case TypeClass.tcUINT:
					case TypeClass.tcUDINT:
					case TypeClass.tcTIME:
					case TypeClass.tcDATE:
					case TypeClass.tcDT:
					case TypeClass.tcTOD:
					case TypeClass.tcREFERENCE:
					case TypeClass.tcENUM:
						switch (tcFrom) {
							case TypeClass.tcBOOL:
							case TypeClass.tcBIT:
								// Normalizes a BOOL/BIT source to 0 or 1 with the same compare.
								CodeOperatorConst(Operator.Equal_Not, TypeClass.tcDWORD, RegSrc, 0, ref RegSrc, false);
								return RegSrc;
							case TypeClass.tcBYTE:
							case TypeClass.tcWORD:
							case TypeClass.tcDWORD:
							case TypeClass.tcSINT:
							case TypeClass.tcINT:
							case TypeClass.tcDINT:
							case TypeClass.tcUSINT:
							case TypeClass.tcUINT:
							case TypeClass.tcUDINT:
							case TypeClass.tcTIME:
							case TypeClass.tcDATE:
							case TypeClass.tcDT:
							case TypeClass.tcTOD:
							case TypeClass.tcREFERENCE:
							case TypeClass.tcENUM: {
									int ifrom = Adapter.GetTypeSize(tcFrom);
									int ito = Adapter.GetTypeSize(tcTo);
									bool signedfrom = Adapter.IsSigned(tcFrom);
									bool signedto = Adapter.IsSigned(tcTo);

									// Widening extends from the source width, e.g. SINT -1 (0xFF)
									// sign-extends to 0xFFFFFFFF and then zero-extends to 0xFFFF
									// for UINT; narrowing or equal width extends from the target
									// width, e.g. DINT 300 to USINT gives 44.
									if (ifrom < ito) {
										if (signedfrom) {
											CodeSignExtend(RegSrc, RegSrc, tcFrom);
											if (!signedto)
												CodeZeroExtend(RegSrc, RegSrc, tcTo);
										} else {
											CodeZeroExtend(RegSrc, RegSrc, tcFrom);
										}
									} else {
										if (signedto) {
											CodeSignExtend(RegSrc, RegSrc, tcTo);
										} else {
											CodeZeroExtend(RegSrc, RegSrc, tcTo);
										}
									}
									break;
								}
							default:
								Assert(false, "Unsupported conversion!");
								break;
						}
						break;
					default:
						Assert(false, "Unsupported conversion");
						break;
				}
				return RegSrc;
			}
		}

		/// <summary>
		/// The table covers the case values lStart..lEnd of type tc.
		/// </summary>
		public IRiscJumpTable CreateJumpTable(TypeClass tc, long lStart, long lEnd) {
			return new JumpTable(tc, lStart, lEnd);
		}

		/// <summary>
		/// Jumps through rjt using RegSwitch, or to labelEnd when the value lies outside the table;
		/// RegSwitch is not freed and stays owned by the caller.
		/// </summary>
		public void CodeJumpTable(IRegister RegSwitch, IRiscJumpTable rjt) {
			JumpTable jt = rjt as JumpTable;
			TypeClass tcSwitch = jt.TypeClass;
			string labelEnd = m_adapter.MakeUniqueLabel("END_JT");
			IRegister RegIdx = null;
			IRegister H = AllocateRegister(TypeClass.tcDWORD);

			// The switch value is made zero-based, by an immediate subtraction when
			// CodeOperatorConst can encode jt.Start, otherwise by loading Start into a register.
			if (jt.Start != 0) {
				RegIdx = AllocateRegister(tcSwitch);

				if (!CodeOperatorConst(Operator.Sub, tcSwitch, RegSwitch, jt.Start, ref RegIdx, false)) {
					CodeLoadConstant(jt.Start, tcSwitch, RegIdx);
					CodeOperator(Operator.Sub, tcSwitch, RegSwitch, RegIdx, ref RegIdx);
				}

				// For an L type the subtracted high word must be 0, else the value is out of
				// range; afterwards only the low word is kept.
				if (m_adapter.IsLType(tcSwitch)) {
					CodeLoadConstant(0, TypeClass.tcDWORD, H);
					CodeJump(Operator.Equal_Not, TypeClass.tcDWORD, RegIdx.PartnerReg, H, labelEnd);
					FreeRegister(RegIdx.PartnerReg);
					RegIdx.PartnerReg = null;
				}
			} else if (m_adapter.IsLType(tcSwitch)) {
				// With Start 0 the low word is copied to a separate 32-bit register, and RegSwitch
				// stays untouched.
				RegIdx = AllocateRegister(TypeClass.tcDWORD);
				// move upper bits away since they will be truncated
				m_16Bit.CodeMove(RegSwitch, RegIdx);
			} else {
				RegIdx = RegSwitch;
			}

			// The index is compared as tcDWORD against Length - 1, so with Start 10 and 5 entries
			// a value of 15 gives index 5 and jumps to labelEnd.
			CodeLoadConstant(jt.Length - 1, TypeClass.tcDWORD, H);
			CodeJump(Operator.Greater, TypeClass.tcDWORD, RegIdx, H, labelEnd);

			// generate a jump around the table, with the distance unknow due to optimizations
			CodeMove(R_LR, H);

			// always generate T2 branches, so that the alignment of the table is good
			CheckConstantTable(jt.CodeSize + 4);
			// The branch over the table is made with the flag set, and the address it leaves in LR
			// marks the table start; H holds the previous LR so it can be restored.
			AppendInstruction(MakeBranchInstruction(Condition.AL, (int)jt.CodeSize, true));

			// append the jump table
			m_code.AppendEntry(jt);

			// define the labels during code generation
			jt.UseLabels(m_code);

			// the start of the jump table is the return address without the thumb bit
			IRegister RAddr = AllocateRegister(tcSwitch);
			// LR holds the address with the Thumb bit set, so subtracting 1 gives the table start.
			CodeOperatorConst(Operator.Sub, TypeClass.tcDINT, R_LR, 1, ref RAddr, false);
			CodeMove(H, R_LR); // restore the link register

			// load the table entry of the index
			CodeLoad(TypeClass.tcDINT, RAddr, RegIdx, 0, H, 4);

			// add to the load value
			CodeOperator(Operator.Add, TypeClass.tcDINT, RAddr, H, ref RAddr);
			// The loaded entry is an offset from the table start, e.g. index 2 reads the word at
			// table + 8 and continues at table plus that value.
			m_16Bit.CodeMove(RAddr, R_PC);

			DefineLabel(labelEnd);

			// RegIdx is freed only when it was allocated here.
			if (RegIdx != RegSwitch) {
				FreeRegister(RegIdx);
			}
			FreeRegister(RAddr);
			FreeRegister(H);
		}
	}
}
