/*
 * Encodes floating-point instructions as 32-bit words for this back end and appends most of them
 * to the output through AppendInstruction. bFPU decides whether a real type can use the FPU at
 * all, and every encoder checks it through Assert or through SetPrecision. Each instruction starts
 * from a base constant and gets its fields from three helpers: SetPrecision for bits 8–11, SetPQRS
 * for opcode bits, and SetFPUReg for register numbers. SetFPUReg relies on a register convention:
 * a single register stands alone, and a double register is an even-numbered register whose
 * PartnerReg is the next number. GetPushPopFPURegs and GetFPULoadStore return their word to the
 * caller instead of appending it.
 */
using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeCortexM3
{
	public partial class CodeCortexM3: IRiscBackEndExceptionInfo
	{
		/// <summary>
		/// Answers whether a real type can use the FPU under the configured _FPUType. A non-real
		/// type asserts and gives false. None gives false for every type, and Double gives true for
		/// REAL and LREAL. Single gives false only for LREAL. For example, with Single, REAL gets
		/// true and LREAL gets false.
		/// </summary>
		public bool bFPU(TypeClass tc)
		{
			if (! Adapter.IsReal(tc))
			{
				Assert(false, "No REAL type");
				return false;
			}

			if (_FPUType == FPUType.None) { return false; }
			if (_FPUType == FPUType.Double) { return true; }
			if (_FPUType == FPUType.Single && tc == TypeClass.LREAL) { return false; } 

			return true;
		}

		/// <summary>
		/// Builds a multi-register store (bPush) or load of double FPU registers based on RegBase
		/// and returns the word without appending it. It also updates the tracked code-generation
		/// stack size: a push of uiCount = 4 records +16 and the matching pop records −16. The
		/// count goes unchanged into bits 0–7.
		/// </summary>
		private uint GetPushPopFPURegs(bool bPush, IRegister RegBase, uint uiFirstFPUReg, uint uiCount)
		{
			Assert(RegBase.Type == RegisterType.GPR, "Wrong register type");
			Assert(bFPU(TypeClass.LREAL), "FPU type not supported");

			uint pushPopInstruction = 0xE0000000;

			SetPrecision(ref pushPopInstruction, TypeClass.LREAL);
			BitHelper.SetBits(ref pushPopInstruction, 25, 3, 0x6);

			if (bPush)
			{		
				BitHelper.SetBit(ref pushPopInstruction, 20, false);	// store
				BitHelper.SetBit(ref pushPopInstruction, 24, true);	
				BitHelper.SetBit(ref pushPopInstruction, 23, false);
				BitHelper.SetBit(ref pushPopInstruction, 21, true);

                RecordCodegenStack((int)uiCount * 4);
            }
			else
			{
				BitHelper.SetBit(ref pushPopInstruction, 20, true);		// load
				BitHelper.SetBit(ref pushPopInstruction, 24, false);
				BitHelper.SetBit(ref pushPopInstruction, 23, true);
				BitHelper.SetBit(ref pushPopInstruction, 21, true);

                RecordCodegenStack(-((int)uiCount * 4));
            }

			BitHelper.SetBits(ref pushPopInstruction, 0, 8, uiCount);
			BitHelper.SetBits(ref pushPopInstruction, 16, 4, RegBase.Num);
			// The uint overload skips the pair checks, so uiFirstFPUReg is only halved as a double
			// number and placed in the Fd field.
			SetFPUReg(ref pushPopInstruction, uiFirstFPUReg, TypeClass.LREAL, FPURegister.Fd);

			return pushPopInstruction;
		}

		/// <summary>
		/// Builds a single load or store between RegFPU and the address RegBase + nOffset, with no
		/// write-back to RegBase. The word is returned, not appended.
		/// </summary>
		private uint GetFPULoadStore(bool bLoad, TypeClass tc, IRegister RegBase, Int32 nOffset, IRegister RegFPU)
		{
			Assert(RegBase.Type == RegisterType.GPR, "Wrong register type");
			Assert(RegFPU.Type == RegisterType.FPU, "Wrong register type");

			Assert(bFPU(tc), "FPU type not supported");
			Assert(FitsInPCOffset(nOffset, true), "FPU Offset too big");

			uint fpuTransferInstruction = 0xE0000000;
			BitHelper.SetBits(ref fpuTransferInstruction, 25, 3, 0x6);
			SetPrecision(ref fpuTransferInstruction, tc);
			BitHelper.SetBit(ref fpuTransferInstruction, 20, bLoad);		// load/store
			BitHelper.SetBit(ref fpuTransferInstruction, 24, true);			// pre index
			BitHelper.SetBit(ref fpuTransferInstruction, 21, false);		// NO writing back to Reg

			// Bit 23 carries the sign of the offset, and the field holds its magnitude in words.
			// For example, nOffset = −8 clears bit 23 and stores imm8 = 2, and nOffset = 12 sets
			// bit 23 and stores 3.
			if (nOffset >= 0)
				BitHelper.SetBit(ref fpuTransferInstruction, 23, true);
			else
			{	BitHelper.SetBit(ref fpuTransferInstruction, 23, false);	// set Decrement instead of Increment
				nOffset *= -1;												// and convert offset to positive	
			}
			BitHelper.SetBits(ref fpuTransferInstruction, 0, 8, (uint)(nOffset/4));	// = imm8
			BitHelper.SetBits(ref fpuTransferInstruction, 16, 4, RegBase.Num);

			SetFPUReg(ref fpuTransferInstruction, RegFPU, tc, FPURegister.Fd);		

			return fpuTransferInstruction;
		}
		/// <summary>
		/// Emits a floating-point operation on FPU registers of type tc. Arithmetic ops write
		/// RegDest from Reg1 and Reg2. Min and Max are handed to FrontEnd.CodeMinMax. Comparisons
		/// and Sel ops set the CPU flags and, when RegDest is not null, write the resulting
		/// condition into it. Abs and Sqrt read only Reg1, which is why Reg2 may be null.
		/// </summary>
		private void CodeFPUOperator(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, IRegister RegDest)
		{
			Assert(Reg1.Type == RegisterType.FPU, "Wrong register type");
			if (Reg2 != null)
				Assert(Reg2.Type == RegisterType.FPU, "Wrong register type");
			Assert(bFPU(tc), "FPU type not supported");

			uint fpuOperatorInstruction = 0xE0000000;
					
			BitHelper.SetBits(ref fpuOperatorInstruction, 24, 4, 14);		// Opcode VFP

			switch (op)
			{
				// The compound-assignment forms encode exactly like the plain ones. Assigning the
				// result back is left to whoever chose RegDest.
				case Operator.Add:
				case Operator.Sub:
				case Operator.Mul:
				case Operator.Div:
				case Operator.AddAssign:
				case Operator.SubAssign:
				case Operator.MulAssign:
				case Operator.DivAssign:
					SetPrecision(ref fpuOperatorInstruction, tc);
					SetFPUReg(ref fpuOperatorInstruction, RegDest, tc, FPURegister.Fd);
					SetFPUReg(ref fpuOperatorInstruction, Reg1, tc, FPURegister.Fn);
					SetFPUReg(ref fpuOperatorInstruction, Reg2, tc, FPURegister.Fm);	

					// SetPQRS spreads a 4-bit code over bits 23, 21, 20 and 6. For example, Add's
					// 0x6 sets bits 21 and 20 and clears bits 23 and 6.
					switch (op)
					{
						case Operator.Add:
						case Operator.AddAssign:
							SetPQRS(ref fpuOperatorInstruction, 0x6);		// Opcode VFP 
							break;
						case Operator.Sub:
						case Operator.SubAssign:
							SetPQRS(ref fpuOperatorInstruction, 0x7);
							break;
						case Operator.Mul:
						case Operator.MulAssign:
							SetPQRS(ref fpuOperatorInstruction, 0x4);
							break;
						case Operator.Div:
						case Operator.DivAssign:
							SetPQRS(ref fpuOperatorInstruction, 0x8);
							break;
						default:
							Assert(false, "Invalid FPU operation");
							break;
					}

					AppendInstruction(fpuOperatorInstruction);	

					return;
				case Operator.Min:
				case Operator.Max:
					FrontEnd.CodeMinMax(op, tc, Reg1, Reg2);
					return;
				case Operator.Abs:
				case Operator.Sqrt:
				case Operator.Less:
				case Operator.Greater:
				case Operator.LessOrEqual:
				case Operator.GreaterOrEqual:
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.SelG:
				case Operator.SelGE:
				case Operator.SelL:
				case Operator.SelLE:
				case Operator.SelE:
				case Operator.SelNE:
					SetPrecision(ref fpuOperatorInstruction, tc);
					SetPQRS(ref fpuOperatorInstruction, 0xF);						// Opcode VFP 

					if (	op == Operator.Less
						||	op == Operator.Greater
						||	op == Operator.LessOrEqual
						||	op == Operator.GreaterOrEqual
						||	op == Operator.Equal
						||	op == Operator.NotEqual
						||	op == Operator.SelG
						||	op == Operator.SelGE
                        || op == Operator.SelL
                        || op == Operator.SelLE
                        || op == Operator.SelE
                        || op == Operator.SelNE)
					{
						// The comparison writes no register: Reg1 is encoded in the Fd field and
						// Reg2 in the Fm field.
						BitHelper.SetBit(ref fpuOperatorInstruction, 7, false);
						BitHelper.SetBits(ref fpuOperatorInstruction, 16, 4, 4);	
						SetFPUReg(ref fpuOperatorInstruction, Reg1, tc, 
							FPURegister.Fd);
						SetFPUReg(ref fpuOperatorInstruction, Reg2, tc, 
							FPURegister.Fm);
	
						AppendInstruction(fpuOperatorInstruction);							

						// The FPU comparison result only becomes usable by condition codes after
						// this second instruction copies it into the CPU flags. TranslateCondition
						// and CodeAssignCondition therefore have to come after both instructions.
						fpuOperatorInstruction = 
									0xEEF1FA10;	// Copy flags to PSW // vmrs r15, fpscr

						AppendInstruction(fpuOperatorInstruction);							
					
						if (RegDest != null)
						{
							Condition cond = TranslateCondition(op, true);
							CodeAssignCondition(cond, RegDest);
						}
						return;
					}
					else if (op == Operator.Sqrt)
					{
						// Sqrt and Abs share this layout and differ only in the value placed in
						// bits 16–19 (1 versus 0).
						BitHelper.SetBit(ref fpuOperatorInstruction, 7, true);
						BitHelper.SetBits(ref fpuOperatorInstruction, 16, 4, 1);	
						SetFPUReg(ref fpuOperatorInstruction, RegDest, tc, 
							FPURegister.Fd);
						SetFPUReg(ref fpuOperatorInstruction, Reg1, tc, 
							FPURegister.Fm);

						AppendInstruction(fpuOperatorInstruction);
						return;
					}
					else if (op == Operator.Abs)
					{
						BitHelper.SetBit(ref fpuOperatorInstruction, 7, true);
						BitHelper.SetBits(ref fpuOperatorInstruction, 16, 4, 0);	
						SetFPUReg(ref fpuOperatorInstruction, RegDest, tc, 
							FPURegister.Fd);
						SetFPUReg(ref fpuOperatorInstruction, Reg1, tc, 
							FPURegister.Fm);

						AppendInstruction(fpuOperatorInstruction);
						return;
					}
					else
					{
						Assert(false, "Invalid FPU operation");
						return;
					}
				default:
					Assert(false, "Invalid FPU operation");
					return;
			}
		}

		/// <summary>
		/// Tries to emit a comparison of Reg1 against a constant without loading the constant. It
		/// returns false to make the caller take another route. Only a zero constant qualifies, and
		/// only the comparison and Sel operators are handled. When the constant is the first
		/// operand, only Equal, NotEqual, SelE and SelNE are accepted. Their result does not depend
		/// on operand order, so this encoding, which places Reg1 alone, stays correct.
		/// </summary>
		public bool CodeFPUOperatorConst(Operator op, TypeClass tc, IRegister Reg1, Int64Union union, IRegister RegDest, bool bOp1IsConst)
		{
			Assert(Adapter.IsReal(tc), "Real expected");
			Assert(Reg1.Type == RegisterType.FPU, "Wrong register type");
			Assert(bFPU(tc), "FPU type not supported");

			// REAL reads the float view of the union, and any other real type reads the double
			// view. For example, LREAL with m_double = 0.5 returns false before anything is
			// emitted.
			if (tc == TypeClass.REAL && union.m_float != 0f)
				return false;
			if (tc != TypeClass.REAL && union.m_double != 0)
				return false;
			if (bOp1IsConst && op != Operator.Equal && op != Operator.NotEqual && op != Operator.SelE && op != Operator.SelNE)
				return false;

			uint fpuOperatorInstruction;
			switch (op)
			{
				case Operator.Less:
				case Operator.Greater:
				case Operator.LessOrEqual:
				case Operator.GreaterOrEqual:
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.SelG:
				case Operator.SelGE:
				case Operator.SelL:
				case Operator.SelLE:
				case Operator.SelE:
				case Operator.SelNE:
					// Only Reg1 is encoded in this instruction, so the constant is not carried by
					// it. That is why any non-zero value was rejected above.
					fpuOperatorInstruction = 0xEF000000;
					BitHelper.SetBits(ref fpuOperatorInstruction, 23, 5, 29);	
					BitHelper.SetBits(ref fpuOperatorInstruction, 16, 6, 53);	
					SetFPUReg(ref fpuOperatorInstruction, Reg1, tc, FPURegister.Fd);
					SetPrecision(ref fpuOperatorInstruction, tc);
					BitHelper.SetBits(ref fpuOperatorInstruction, 4, 4, 4);	

					AppendInstruction(fpuOperatorInstruction);									

					fpuOperatorInstruction = 
									0xEEF1FA10;	// Copy flags to PSW // vmrs r15, fpscr

					AppendInstruction(fpuOperatorInstruction);							

					if (RegDest != null)
					{
						Condition cond = TranslateCondition(op, true);
						CodeAssignCondition(cond, RegDest);
					}

					return true;
				default:
					return false;
			}
		}
		/// <summary>
		/// Copies a GPR's 32 bits into an FPU register without converting them. The FPU register is
		/// always encoded as a single register.
		/// </summary>
		private void CodeMoveGPRToFPU(IRegister RegGPRSrc, IRegister RegFPUDest)
		{
			Assert(RegGPRSrc.Type == RegisterType.GPR , "GPR register expected");
			Assert(RegFPUDest.Type == RegisterType.FPU, "FPU register expected");

			uint fpuCmpInstruction = 0xEE000000;
			SetPrecision(ref fpuCmpInstruction, TypeClass.REAL);	
			BitHelper.SetBits(ref fpuCmpInstruction, 24, 4, 14);	// Opcode VFP
			BitHelper.SetBits(ref fpuCmpInstruction, 21, 3, 0);	
			BitHelper.SetBit(ref fpuCmpInstruction, 20, false);
            // SetFPUReg rejects a REAL register that has a partner. PartnerReg is cleared just for
            // the encoding so that the first half of a double pair can be addressed, and it is
            // restored at once.
            IRegister saveConnectedReg = RegFPUDest.PartnerReg;
            RegFPUDest.PartnerReg = null;
			SetFPUReg(ref fpuCmpInstruction, RegFPUDest, TypeClass.REAL, FPURegister.Fn);
            RegFPUDest.PartnerReg = saveConnectedReg;
			BitHelper.SetBits(ref fpuCmpInstruction, 12, 4, RegGPRSrc.Num);
			BitHelper.SetBits(ref fpuCmpInstruction, 4, 3, 1);	

			AppendInstruction(fpuCmpInstruction);	
		}
		/// <summary>
		/// Mirrors CodeMoveGPRToFPU with bit 20 set, copying one single FPU register's bits into a
		/// GPR unchanged. Unlike the other direction, it does not clear PartnerReg, so RegFPUSrc
		/// must already have none.
		/// </summary>
		private void CodeMoveFPUToGPR(IRegister RegFPUSrc, IRegister RegGPRDest)
		{
			Assert(RegGPRDest.Type == RegisterType.GPR , "GPR register expected");
			Assert(RegFPUSrc.Type == RegisterType.FPU, "FPU register expected");

			uint fpuConvertInstruction = 0xEE100000;
			SetPrecision(ref fpuConvertInstruction, TypeClass.REAL);	
			BitHelper.SetBits(ref fpuConvertInstruction, 24, 4, 14);	// Opcode VFP
			BitHelper.SetBits(ref fpuConvertInstruction, 21, 3, 0);	
			BitHelper.SetBit(ref fpuConvertInstruction, 20, true);
			SetFPUReg(ref fpuConvertInstruction, RegFPUSrc, TypeClass.REAL, FPURegister.Fn);
			BitHelper.SetBits(ref fpuConvertInstruction, 12, 4, RegGPRDest.Num);
			BitHelper.SetBits(ref fpuConvertInstruction, 4, 3, 1);	

			AppendInstruction(fpuConvertInstruction);	

		}
		
		/// <summary>
		/// Converts a value between two real types, or between a real type and an integer-like
		/// type. It returns the register that now holds the result, which may be a new allocation;
		/// RegSrc is freed on the converting paths. Equal types return RegSrc unchanged. Long
		/// integers are excluded by assertion.
		/// </summary>
		private IRegister CodeFPUConvert(IRegister RegSrc, TypeClass tcFrom, TypeClass tcTo, bool bImplicit)
		{
			Assert(Adapter.IsReal(tcFrom) || Adapter.IsReal(tcTo), "Real conversion expected");
			Assert(!Adapter.IsLInteger(tcFrom) && !Adapter.IsLInteger(tcTo), "Needs external function call");

			if (tcFrom == tcTo)
				return RegSrc;

			uint fpuConvertInstruction = 0xE1A00000;
			BitHelper.SetBits(ref fpuConvertInstruction, 24, 4, 14);	// Opcode VFP
			SetPQRS(ref fpuConvertInstruction, 0xF);

			// The source number is encoded before RegSrc is freed, so the destination allocated
			// next may reuse those registers.
			if (tcFrom == TypeClass.REAL && tcTo == TypeClass.LREAL)		// Convert REAL <> LREAL
			{
				SetPrecision(ref fpuConvertInstruction, tcFrom);
				BitHelper.SetBit(ref fpuConvertInstruction, 7, true);	// Destination is Single/Double Precision
				BitHelper.SetBits(ref fpuConvertInstruction, 16, 4, 7);
				SetFPUReg(ref fpuConvertInstruction, RegSrc, TypeClass.REAL, FPURegister.Fm);

				FreeRegister(RegSrc);
				RegSrc = AllocateRegister(TypeClass.LREAL);

				SetFPUReg(ref fpuConvertInstruction, RegSrc, tcTo, FPURegister.Fd);

				AppendInstruction(fpuConvertInstruction);	

				return RegSrc;
			}
			if (tcFrom == TypeClass.LREAL && tcTo == TypeClass.REAL)
			{
				SetPrecision(ref fpuConvertInstruction, tcFrom);
				BitHelper.SetBit(ref fpuConvertInstruction, 7, true);	// Destination is Single/Double Precision
				BitHelper.SetBits(ref fpuConvertInstruction, 16, 4, 7);
				SetFPUReg(ref fpuConvertInstruction, RegSrc, TypeClass.LREAL, FPURegister.Fm);

				FreeRegister(RegSrc);
				RegSrc = AllocateRegister(TypeClass.REAL);

				SetFPUReg(ref fpuConvertInstruction, RegSrc, tcTo, FPURegister.Fd);

				AppendInstruction(fpuConvertInstruction);	

				return RegSrc;
			}
			switch (tcTo)
			{
				case TypeClass.REAL:
				case TypeClass.LREAL:
					switch (tcFrom)
					{
						case TypeClass.SINT:
						case TypeClass.USINT:
						case TypeClass.INT:
						case TypeClass.UINT:
						case TypeClass.DINT:
						case TypeClass.UDINT:
						case TypeClass.WORD:
						case TypeClass.BYTE:
						case TypeClass.DWORD:
						case TypeClass.BOOL:
						case TypeClass.BIT:
						case TypeClass.TIME:
						case TypeClass.DATE:
						case TypeClass.DT:
						case TypeClass.TOD:
						case TypeClass.REFERENCE:
						case TypeClass.ENUM:
							// The integer is first copied raw into the destination, then converted
							// in place. For an LREAL destination pair 4/5, the Fm field reads
							// single register 4 (bits 0–3 = 2, bit 5 = 0) and the Fd field writes
							// double number 2.
							IRegister RegDest = AllocateRegister(tcTo);
							CodeMoveGPRToFPU(RegSrc, RegDest);

							FreeRegister(RegSrc);
							RegSrc = RegDest;

							SetPrecision(ref fpuConvertInstruction, tcTo);				

							BitHelper.SetBits(ref fpuConvertInstruction, 16, 4, 8);	
							// Bit 7 chooses whether the integer bits are read as signed or
							// unsigned, so USINT and UDINT values are not sign-extended.
							if (Adapter.IsSigned(tcFrom))		// Set Sign
								BitHelper.SetBit(ref fpuConvertInstruction, 7, true);
							else
								BitHelper.SetBit(ref fpuConvertInstruction, 7, false);

							IRegister saveConnectedReg = RegSrc.PartnerReg;
							RegSrc.PartnerReg = null;
							SetFPUReg(ref fpuConvertInstruction, RegSrc, TypeClass.REAL, FPURegister.Fm);
							RegSrc.PartnerReg = saveConnectedReg;
							SetFPUReg(ref fpuConvertInstruction, RegSrc, tcTo, FPURegister.Fd);

							AppendInstruction(fpuConvertInstruction);							
										
							break;
						default:
							Assert(false, "Unsupported conversion!");
							break;
					}
					break;

				case TypeClass.SINT:
				case TypeClass.USINT:
				case TypeClass.INT:
				case TypeClass.UINT:
				case TypeClass.DINT:
				case TypeClass.UDINT:
				case TypeClass.WORD:
				case TypeClass.BYTE:
				case TypeClass.DWORD:
				case TypeClass.BOOL:
				case TypeClass.BIT:
				case TypeClass.TIME:
				case TypeClass.DATE:
				case TypeClass.DT:
				case TypeClass.TOD:
				case TypeClass.REFERENCE:
				case TypeClass.ENUM:
					switch (tcFrom)
					{
						case TypeClass.REAL:
						case TypeClass.LREAL:
							SetPrecision(ref fpuConvertInstruction, tcFrom);
							BitHelper.SetBit(ref fpuConvertInstruction, 7, false);	// Convert to Integer and leave it there

							if (Adapter.IsSigned(tcTo))			// calculate as signed			
								BitHelper.SetBits(ref fpuConvertInstruction, 16, 4, 13);	// Opcode Conv FP->I
							else
								BitHelper.SetBits(ref fpuConvertInstruction, 16, 4, 12);	// Opcode Conv FP->UI

							// The result is written into the first single register of the source.
							// Clearing PartnerReg lets SetFPUReg encode it as REAL even when the
							// source was an LREAL pair.
							SetFPUReg(ref fpuConvertInstruction, RegSrc, tcFrom, FPURegister.Fm);
							FreeRegister(RegSrc);
							RegSrc.PartnerReg = null;					// FPU to FPU -> no partner reg

							SetFPUReg(ref fpuConvertInstruction, RegSrc, TypeClass.REAL, FPURegister.Fd);							
							
							AppendInstruction(fpuConvertInstruction);							

							IRegister RegGPRDest = AllocateRegister(tcTo);
							CodeMoveFPUToGPR(RegSrc, RegGPRDest);

							RegSrc = RegGPRDest;		// convert to specific type

							// A BOOL or BIT target is normalised by comparing the integer with 0,
							// so any non-zero result becomes true.
							if (tcTo == TypeClass.BOOL || tcTo == TypeClass.BIT)
								CodeOperatorConst(Operator.NotEqual, TypeClass.DWORD, RegSrc, 0, ref RegSrc, false);
							break;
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

		/// <summary>
		/// Bits 23, 21, 20 and 6 each receive one bit of byPQRS, from the highest bit to the
		/// lowest. Any bits above the low four are ignored.
		/// </summary>
		private void SetPQRS(ref uint uiInstruction, byte byPQRS)
		{
			BitHelper.SetBit(	ref uiInstruction, 23, (byPQRS & 0x8) != 0);
			BitHelper.SetBit(	ref uiInstruction, 21, (byPQRS & 0x4) != 0);
			BitHelper.SetBit(	ref uiInstruction, 20, (byPQRS & 0x2) != 0);
			BitHelper.SetBit(	ref uiInstruction, 6, (byPQRS & 0x1) != 0);
		}
		/// <summary>
		/// Writes 10 into bits 8–11 for REAL and 11 for other real types. When bFPU rejects tc, the
		/// word is left unchanged without an assertion.
		/// </summary>
		private void SetPrecision(ref uint uiInstruction, TypeClass tc)
		{
			if (! bFPU(tc)) { return; }

			if (tc == TypeClass.REAL)	// Single Precision?
			{
				BitHelper.SetBits(ref uiInstruction, 8, 4, 10);
			}
			else						// Double Precision
			{
				BitHelper.SetBits(ref uiInstruction, 8, 4, 11);
			}
		}
		/// <summary>
		/// Places a raw register number into one of three fields: Fd uses bits 12–15 plus bit 22,
		/// Fn uses 16–19 plus 7, and Fm uses 0–3 plus 5. A single register splits into a 4-bit
		/// field of number &gt;&gt; 1 and an extra bit of number &amp; 1; for example, Fd 5 gives
		/// field 2 and sets bit 22. A double register first halves the number, so pair 4/5 gives
		/// field 2, and the extra bit is cleared.
		/// </summary>
		private void SetFPUReg(ref uint uiInstruction, uint uiRegNum, TypeClass tc, FPURegister RegPos)

		{
			if (tc == TypeClass.LREAL)			// in case of Double Presicion
				uiRegNum /= 2;					// regs D0 and S0 + S1 are identical 

			int offset1 = 0;
			int offset2 = 0;
			switch (RegPos)
			{
				case FPURegister.Fd:		
					offset1 = 12;
					offset2 = 22;
					break;
				case FPURegister.Fn:		
					offset1 = 16;
					offset2 = 7;
					break;				
				case FPURegister.Fm:		
					offset1 = 0;
					offset2 = 5;
					break;
				default:
					Assert(false, "Invalid FPU register");
					return;
			}

			if (tc == TypeClass.LREAL)
			{
				BitHelper.SetBits(ref uiInstruction, offset1, 4, uiRegNum);
				BitHelper.SetBit(ref uiInstruction, offset2, false);
			}
			else						// Single
			{
				BitHelper.SetBits(ref uiInstruction, offset1, 4, uiRegNum >> 1);
				BitHelper.SetBit(ref uiInstruction, offset2, (uiRegNum & 0x1) != 0);
			}
		} 
		/// <summary>
		/// Checks the register convention before encoding. The register must be of FPU type, and
		/// LREAL needs an even number whose PartnerReg is the next number, while REAL needs no
		/// partner. bFPU must also accept tc. On any failure it asserts and leaves the instruction
		/// word unchanged.
		/// </summary>
		private void SetFPUReg(ref uint uiInstruction, IRegister Reg, TypeClass tc, FPURegister RegPos)
		{
			uint reg = Reg.Num;

			if (Reg.Type != RegisterType.FPU ||				// registers must be of type FPU
				(tc == TypeClass.LREAL && reg % 2 != 0) ||	// Double Presicion: D2, ...
				(tc == TypeClass.LREAL && (Reg.PartnerReg == null || Reg.PartnerReg.Num != reg + 1)) ||
				(tc == TypeClass.REAL && Reg.PartnerReg != null) ||
				! bFPU(tc)									// Is there a fpu? support 
				)
			{	Assert(false, "Invalid FPU operation");
				return;
			}

			SetFPUReg(ref uiInstruction, Reg.Num, tc, RegPos);
		}
	 }
}
