using System;
using System.IO;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.CodeTriCore
{
	public partial class TriCore : IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, ICodeRelocater
	{
        #region versionControl
        private static Version s_v3211 = new Version(3, 2, 1, 1);
        private static Version s_v3213 = new Version(3, 2, 1, 3);
        private static Version s_v3300 = new Version(3, 3, 0, 0);
        private static Version s_v33010 = new Version(3, 3, 0, 10);
        private static Version s_v3400 = new Version(3, 4, 0, 0);
        private static Version s_v33140 = new Version(3, 3, 1, 40);
        private static Version s_v34115 = new Version(3, 4, 1, 15);
        private static Version s_v3420 = new Version(3, 4, 2, 0);
        private static Version s_v3430 = new Version(3, 4, 3, 0);
        private static Version s_v3500 = new Version(3, 5, 0, 0);
        private static Version s_v3520 = new Version(3, 5, 2, 0);
        private static Version s_v3530 = new Version(3, 5, 3, 0);
        #endregion

		public static readonly uint TRICORE_NOP = 0x0000000D;
		/* 	BRIEF	Code an assembler nop
			DESCRIPTION
				I_CmpBack6

			MNEMONIC:
				nop
		*/
		public static readonly uint TRICORE_RET = 0x0180000D;
		/* 	BRIEF	Code an assembler ret
			DESCRIPTION
				I_CmpBack6

			MNEMONIC:
				ret
		*/
		public static readonly uint TRICORE_JMP = 0x0000001D;
		/* 	BRIEF	Code an assembler jmp addr16
			DESCRIPTION:
				I_CmpBack6
			
			MNEMONIC:
				j disp24
				
			CODE:
				000000dddd ---------- 00011101
		*/

        public static readonly uint TRICORE_SVLCX = 0x0200000D;
        /* BRIEF    Code an assembler svlcx
			DESCRIPTION:
                I_CmpBack3
			MNEMONIC:
                svlcx
		*/

        public static readonly uint TRICORE_RSLCX = 0x0240000D;
        /* BRIEF    Code an assembler rslcx
			DESCRIPTION:
                I_CmpBack3
			MNEMONIC:
                rslcx
		*/

        private static readonly bool MOVE_TO_ORGDEST = true;
        private static readonly bool NO_MOVE = false;

        private GlobalDataInfo m_GlobalDataInfo = new GlobalDataInfo();

        private static readonly int TRICORE_NUM_OF_GP_REGISTERS = 16;   // 16 general purpose registers
        private static readonly int TRICORE_NUM_OF_ADR_REGISTERS = 16;  // 16 address registers

        private static readonly int TRICORE_NUM_OF_SINGLE_REGSAVES = 3;

        private static readonly uint TRICORE_SWTRAP_DIVIDEBYZERO = 0x0;
        private static readonly uint TRICORE_SWTRAP_FPU_DIVIDEBYZERO = 0x1;

        private Int32Union ms_Int32Union = default(Int32Union);
        private Int64Union ms_Int64Union = default(Int64Union);

        Options m_Options = new Options();

		public TriCore()
		{
		}

		public void CodeExtendRegister(TypeClass tc, IRegister Reg)
		{
			// ensure that Reg is a data register
			IRegister DRegOp = Reg;
			if (this.bVersionGreaterEqualV3520)
			{
				ChangeOperandToDReg(Reg, ref DRegOp);
			}
			else if (!this.IsDataRegister(Reg))
			{
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "ExtendRegister"));
				return;
			}
			// do the work
			if (Adapter.IsSigned(tc))
				this.CodeSignExtend(DRegOp, tc);
			else
				this.CodeZeroExtend(DRegOp, tc);
			// clean it up
			this.CleanUpDRegOperand(Reg, DRegOp, MOVE_TO_ORGDEST);
		}

		private void CodeSignExtend(IRegister DReg, TypeClass tc)
		{

			// Example: a 1-byte type gives 32 - 8 = 24, so bit 7 is moved to bit 31 and shifted
			// back down. Types of 4 or more bytes give nShift <= 0 and emit nothing.
			int nShift = 32 - Adapter.GetTypeSize(tc) * 8;
			if (nShift <= 0)
				return;

			if (!this.IsDataRegister(DReg))
			{
				if (this.bVersionGreaterEqualV3520)
				{
					Assert(false, "An address register will get sign extended");
		}
				else
				{
					Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "SignExtend"));
					return;
				}
			}

			// shift to left
			this.CodeBoolOpImmediate(PELTELOR.ElreVia.Core.LanguageModel.Operator.ShiftLeft, DReg, nShift, DReg, true);

			// shift to right includes SignExtension
			this.CodeBoolOpImmediate(PELTELOR.ElreVia.Core.LanguageModel.Operator.ShiftLeft, DReg, (nShift * -1), DReg, false);

		}

		private void CodeZeroExtend(IRegister DReg, TypeClass tc)
		{
			// A 1-byte type gets mask 0xFF and a 2-byte type gets 0xFFFF. A 4-byte type needs no
			// work, and larger types only trip the assert.
			int nShift = Adapter.GetTypeSize(tc) * 8;
			if (nShift == 32)
				return;
			Assert(nShift < 32, "Invalid type for zero extension");

			if (!this.IsDataRegister(DReg))
			{
				if (this.bVersionGreaterEqualV3520)
				{
					Assert(false, "An address register will get zero extended");
				}
				else
				{
					Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowed", "ZeroExtend"));
					return;
				}
			}

			// AND with 0xFF if nShift == 8
			// AND with 0xFFFF if nShift == 16
			uint nResolveMask = 0xFF;
			if (nShift > 8)
				nResolveMask = 0xFFFF;
			if (!this.CodeBoolOpImmediate(PELTELOR.ElreVia.Core.LanguageModel.Operator.BinaryAnd, DReg, (int)nResolveMask, DReg, true))
			{
				// value didn't fit
				// take an additional register

				IRegister reg = this.AllocateRegister(TypeClass.TYPE_DWORD);
				// The scratch register is freed right after the AND, so it only lives for these
				// three instructions.
				this.CodeLoadConstant(nResolveMask, reg, false, -1);
				this.CodeOperator(PELTELOR.ElreVia.Core.LanguageModel.Operator.BinaryAnd, TypeClass.TYPE_DWORD, reg, DReg, ref DReg);
				this.FreeRegister(reg);
			}
		}

		private bool TypeNeedsAddressRegister(TypeClass tc)
		{
			if (this.bVersionGreaterEqualV3530)
			{

				if ((tc == TypeClass.TYPE_POINTER) || (tc == TypeClass.TYPE_REFERENCE) || (!this.Adapter.IsScalar(tc)))
					return true;
			}
			else
			{

				if ((tc == TypeClass.TYPE_POINTER) || (tc == TypeClass.TYPE_REFERENCE) || (this.Adapter.IsString(tc)) || (tc == TypeClass.TYPE_USERDEF))
					return true;
			}

			return false;
		}

		private bool IsComparison(Operator op)
		{
			switch (op)
			{
				case Operator.Equal:
				case Operator.NotEqual:
				case Operator.GreaterEqual:
				case Operator.Greater:
				case Operator.LessEqual:
				case Operator.Less:
				case Operator.CheckBoundsLT:
				case Operator.CheckBoundsGT:
				case Operator.CheckBoundsLE:
				case Operator.CheckBoundsGE:
				case Operator.CheckBoundsEQ:
				case Operator.CheckBoundsNE:
					return true;
			}
			return false;
		}

		/// <summary>
		/// True only when lImmediate is an exact power of two, with lShift set to the exponent.
		/// Example: 8 gives lShift 3. Zero and negative values give a non-finite log and return
		/// false, and lShift is then meaningless.
		/// </summary>
		private bool IsResolvableByShift(long lImmediate, ref long lShift)
		{
			double dImmediate = lImmediate;
			double dShift = Math.Log(dImmediate, 2);
			lShift = (long)dShift;

			return dShift == lShift ? true : false;
		}

		public bool FPU
		{
			get { return m_Options.FPU; }
		}

		private void FpuCodeConvertIntToFloat(IRegister RegSrc, IRegister RegDest, bool bSigned)
		{
			Assert(FPU, "FPU is not available (FpuCodeConvertIntToFloat)");

			// the instructions works on D registers only
			// ensure that correct databuffers are available
			if (!IsDataRegister(RegSrc) || !IsDataRegister(RegDest))
			{
				// The error is only recorded; the instruction below is still emitted.
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowedInFPU", "ConvertIntToFloat"));
			}

			uint uiInstruction = 0x10000;
			Set_ra(ref uiInstruction, RegSrc);
			Set_rc(ref uiInstruction, RegDest);
			Set_op1(ref uiInstruction, 0x4b);
			// op2 selects the signed (0x14) or unsigned (0x16) conversion variant.
			if (bSigned)
				Set_op2(ref uiInstruction, 0x14);
			else
				Set_op2(ref uiInstruction, 0x16);
			AppendInstruction(uiInstruction);
		}

		private void FpuCodeConvertFloatToInt(IRegister RegSrc, IRegister RegDest, bool bSigned)
		{
			Assert(FPU, "FPU is not available (FpuCodeConvertFloatToInt)");

			// the instructions works on D registers only
			// ensure that correct databuffers are available
			if (!IsDataRegister(RegSrc) || !IsDataRegister(RegDest))
			{
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowedInFPU", "ConvertFloatToInt"));
			}

			uint uiInstruction = 0x10000;
			Set_ra(ref uiInstruction, RegSrc);
			Set_rc(ref uiInstruction, RegDest);
			Set_op1(ref uiInstruction, 0x4b);
			// op2 selects the signed (0x10) or unsigned (0x12) conversion variant.
			if (bSigned)
				Set_op2(ref uiInstruction, 0x10);
			else
				Set_op2(ref uiInstruction, 0x12);
			AppendInstruction(uiInstruction);
		}

		private bool FpuCodeSetOnConditionRegister(Operator op, IRegister RegOpA, IRegister RegOpB, ref IRegister RegDest)
		{
			Assert(FPU, "FPU is not available (FpuCodeSetOnConditionRegister)");

			// the instructions works on D registers only
			// ensure that correct databuffers are available
			if (!IsDataRegister(RegOpA) || !IsDataRegister(RegOpB) || !IsDataRegister(RegDest))
			{
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowedInFPU",
					Adapter.GetOperatorText(op)));
			}

			uint ui = 0x10000;
			Set_ra(ref ui, RegOpA);
			Set_rb(ref ui, RegOpB);
			Set_rc(ref ui, RegDest);
			Set_op1(ref ui, 0x4b/*CMPF*/);
			// The compare result overwrites RegDest, and the switch below turns it into a boolean
			// in place. Each case tests for exactly one result value, so only Less, Equal and
			// Greater can be expressed.
			AppendInstruction(ui);

			switch(op)
			{
				case Operator.Less:
				case Operator.CheckBoundsLT:
					// compare result 1 -> less
					return this.CodeSetOnConditionImmediate(Operator.Equal, RegDest, 1, ref RegDest, true);

				case Operator.Equal:
				case Operator.CheckBoundsEQ:
					// compare result 2 -> equal
					return this.CodeSetOnConditionImmediate(Operator.Equal, RegDest, 2, ref RegDest, true);

				case Operator.Greater:
				case Operator.CheckBoundsGT:
					// compare result 4 -> greater
					return this.CodeSetOnConditionImmediate(Operator.Equal, RegDest, 4, ref RegDest, true);

				default:
					// The compare instruction has already been appended when this is reached.
					Assert(false, "operator is not supported (FpuCodeSetOnConditionRegister)");
					return false;
			}
		}

		private bool FpuCodeMoveImmediate(int nImmediate, IRegister RegDest, bool bSigned)
		{
			Assert(FPU, "FPU is not available (FpuCodeMoveImmediate)");

			// FPU-Instructions work on Data-Registers only ...
			if (!IsDataRegister(RegDest))
			{
				Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowedInFPU", "= const"));
			}

			// special cases 0 and -1 can be resolved by integer instructions
			if (nImmediate == 0)
			{
				// The integer zero has the same bit pattern as 0.0, so no conversion is needed.
				this.CodeMoveImmediate(nImmediate, RegDest, false);
				return true;
			}
			// -1 is loaded as float -1.0 into the high half word
			if (nImmediate == -1)
			{
				uint ui = 0x00;
				Set_op1(ref ui, 0x7b);
				Set_rc(ref ui, RegDest);
				// 0xBF80 placed in the upper half word gives 0xBF800000, which is -1.0 in IEEE-754
				// single precision.
				Set_immediate16(ref ui, (int)0xBf80, false);
				AppendInstruction(ui);
				return true;
			}

			// load nImmediate into an integer register
			if (this.CodeMoveImmediate(nImmediate, RegDest, bSigned) == null)
				return false;

			// convert integer register into float
			this.FpuCodeConvertIntToFloat(RegDest, RegDest, bSigned);
			return true;
		}

		public int GetStatusCode()
		{
			return m_GlobalDataInfo.Area;
		}

		// try to adjust dataoffsets
		public void DoRelocation(Stream bytestream, int nCodeOffset, int nDataBaseAddress)
		{
			// save position of stream
			long oldPosition = bytestream.Position;
			// Adds nDataBaseAddress to the data address coded at nCodeOffset. The stream position
			// is restored on both paths.
			byte[] abyteCode = new byte[4];
			// get first instruction
			bytestream.Position = nCodeOffset;
			bytestream.Read(abyteCode, 0, 4);
			Int32Union first = Int32Union.Empty();
			first.SetBytes(abyteCode);

			// if we have a split-instruction we check the ending dest-register and
			//  whether it is the same
			byte opcode0 = (byte)BitHelper.GetBits(first.m_uint, 28, 4);
			byte op = (byte)BitHelper.GetBits(first.m_uint, 0, 8);
			Int32Union op2 = Int32Union.Empty();
			if (op == 0xBB) // there is an op 2 instruction following
			{
				// get instruction
				bytestream.Position = nCodeOffset + 4;
				bytestream.Read(abyteCode, 0, 4);
				Int32Union second = Int32Union.Empty();
				second.SetBytes(abyteCode);
				byte addrC1 = (byte)BitHelper.GetBits(second.m_uint, 8, 4);
				byte opcode1 = (byte)BitHelper.GetBits(second.m_uint, 28, 4);
				// check whether it is the op 5 one
				byte op5 = (byte)BitHelper.GetBits(second.m_uint, 0, 8);

				// This is treated as a split address only when an op 0xBB word is followed by an
				// op 0x9B word and all three register fields match. Otherwise the single-word path
				// below is used.
				if ((op5 == 0x9b) && (opcode0 == addrC1) && (opcode0 == opcode1))
				{
					// The two 16-bit fields at bits 12..27 are joined through the union into one
					// 32-bit value. The base is added to that value and the sum is split back into
					// the same fields.
					op2.m_ushort0 = (ushort)BitHelper.GetBits(first.m_uint, 12, 16);
					op2.m_ushort1 = (ushort)BitHelper.GetBits(second.m_uint, 12, 16);
					op2.m_uint += (uint)nDataBaseAddress;
					BitHelper.SetBits(ref first.m_uint, 12, 16, op2.m_ushort0);
					BitHelper.SetBits(ref second.m_uint, 12, 16, op2.m_ushort1);
					// write back
					bytestream.Position = nCodeOffset;
					first.ToArray(0, abyteCode);
					bytestream.Write(abyteCode, 0, 4);
					bytestream.Position = nCodeOffset + 4;
					second.ToArray(0, abyteCode);
					bytestream.Write(abyteCode, 0, 4);
					// restore position
					bytestream.Position = oldPosition;
					return;
				}
			}
				// if it was no op2 instruction it must be a ld.a
				Assert(first.m_uint < 0x10000000, "Offset in relocation is too large. Can't differenciate between data- and code relocation.");
				// Here the whole first word is treated as the offset, and the base is added to it
				// directly.
				first.m_uint += (uint)nDataBaseAddress;
				// write back
				first.GetBytes(abyteCode);
				// go back to start
				bytestream.Position = nCodeOffset;
				bytestream.Write(abyteCode, 0, 4);
				// restore position
				bytestream.Position = oldPosition;

		}

		public bool GetProperty(CodegeneratorProperties cgpProperty)
		{
			switch (cgpProperty)
			{
				case CodegeneratorProperties.SetLocalLInstruction:
					// Only these two properties are reported as supported; every other property
					// yields false.
					return true;
				case CodegeneratorProperties.UsePolling:
					return true;
			}
			return false;
		}

		public IRegister GetGlobalDataPointer(TypeClass tc, int nAddress, int iArea, out int nOffset)
		{
			return this.GetGlobalDataPointer(nAddress, iArea, out nOffset);
		}

		public void CodeLoadStringByteArray(string st, byte[] bytes, TypeClass tc, IRegister RegDest)
		{
			// R_RA is saved because the emitted instruction leaves the string's address in it.
			// That address is then copied to RegDest and R_RA is restored.
			IRegister regSaveA14 = AllocateRegister(TypeClass.TYPE_POINTER);
			CodeMove(R_RA, regSaveA14);
			StringConstantEntry SCE = new StringConstantEntry(st, bytes);
			uint uiInstruction = 0x00;
			Set_op1(ref uiInstruction, 0x5d);
			// The displacement is counted in halfwords and includes the 4-byte instruction itself,
			// so execution resumes just after the string. Example: a 10-byte entry gives (10 + 4)
			// / 2 = 7.
			Set_disp24(ref uiInstruction, (ushort)((SCE.CodeSize + 4) / 2));
			AppendInstruction(uiInstruction);
			m_code.AppendEntry(SCE);
			CodeMove(R_RA, RegDest);
			CodeMove(regSaveA14, R_RA);
			FreeRegister(regSaveA14);
		}

		public int StringConstantAlignment
		{
			get
			{
				return 4;
			}
		}

		public IRegister GenerateExternalFunctionCall(ICallExpression call, ISignature signToCall, IExpression expCallTarget)
		{
            Assert(false, "Not implemented");
            return null;
		}

		#region helper functions

		// a shortcut to set all operands in the instruction
		// parameters can be null
		private void SetOperandsInInstruction(IRegister RegOpA, IRegister RegOpB, IRegister RegDest, 
			ref uint uiInstruction)
		{
			if (RegOpA != null)
				Set_ra(ref uiInstruction, RegOpA);
			if (RegOpB != null)
				Set_rb(ref uiInstruction, RegOpB);
			if (RegDest != null)
				Set_rc(ref uiInstruction, RegDest);
		}

		private void ChangeOperandToDReg(IRegister RegOp, ref IRegister DRegOp)
		{
			if (IsAddressRegister(RegOp))
			{
					DRegOp = AllocateRegister(TypeClass.TYPE_DINT);
				CodeMove(RegOp, DRegOp);
			}
		}

		/// <summary>
		/// change all operands to data registers
		///
		///	ATTENTION: Don't forget to call CleanUp1stDRegOperandAndDest(), when you change the 
		///	behavior of this function! The 2 functions have to fit exactly together!
		/// </summary>
		private void Change1stOperandAndDestToDRegs (IRegister RegOpA, IRegister RegDest,
													ref IRegister DRegOpA, ref IRegister DRegDest)
		{
			// translate operand A to data registers
			if (IsAddressRegister(RegOpA))
			{
				// When RegOpA is also the destination, both share this one temporary.
				// CleanUp1stDRegOperandAndDest relies on that sharing to free it only once.
				DRegOpA = AllocateRegister(TypeClass.TYPE_DINT);
				CodeMove(RegOpA, DRegOpA);

				// translate RegDest as well
				if (RegOpA == RegDest)
					DRegDest = DRegOpA;
			}

			// translate dest to data register
			if (IsAddressRegister(RegDest))
			{
				// A separate destination is output only, so it gets a fresh temporary without a
				// copy.
				if (RegOpA != RegDest)
					DRegDest = AllocateRegister(TypeClass.TYPE_DINT);
			}
		}

		private void ChangeAllOperandsToDRegs (IRegister RegOpA, IRegister RegOpB, IRegister RegDest,
												ref IRegister DRegOpA, ref IRegister DRegOpB, ref IRegister DRegDest)
		{
			Change1stOperandAndDestToDRegs(RegOpA, RegDest, ref DRegOpA, ref DRegDest);
			ChangeOperandToDReg(RegOpB, ref DRegOpB);
		}

		private void CleanUpDRegOperand(IRegister RegOp, IRegister DRegOp, bool bMove)
		{
			// No substitution was made, so there is nothing to copy back or free.
			if (RegOp != DRegOp)
			{
				// return to MOVE_TO_ORGDEST or destination address register if the register was an address register
				if (bMove == MOVE_TO_ORGDEST)
				{
					CodeMove(DRegOp, RegOp);
				}
				FreeRegister(DRegOp);
			}
		}
		
		/// <summary>
		/// cleans up register substituted by Change1stOperandAndDestToDRegs()
		/// ============================================================
		///    ATTENTION: When you change this function, change Change1stOperandAndDestToDRegs(), too.
		///               The 2 functions are strongly interdependent!
		/// </summary>
		private void CleanUp1stDRegOperandAndDest(IRegister RegOpA, IRegister RegDest, IRegister DRegOpA, 
													IRegister DRegDest, bool bMove)
		{
			// handle only the dest register, as RegOpA isn't an out param
			if (DRegDest != RegDest)
			{
				// return to RegAdest if the destination register was an address register
				if (bMove == MOVE_TO_ORGDEST)
				{
					CodeMove(DRegDest, RegDest);
				}

				// free destreg
				if (DRegDest != DRegOpA)
					FreeRegister(DRegDest);
			}

			// free register substituted for RegOpA
			if (RegOpA != DRegOpA)
			{
				FreeRegister(DRegOpA);
			}
		}

		/// <summary>
		///	CodeXXXToAX-Functions want to use the operator to generate a new value which should be stored in a new variable
		///	Change1stOperandAndDestToDRegs(RegOpA, out DRegOpA) only. 
		///	After the call just clean up properly RegDest will keep its memory that way you store the new value in the existing variable.
		/// </summary>
		private void CleanUp1stDRegOperandAndChangeToNewDest(IRegister RegOpA, ref IRegister RegDest, 
																IRegister DRegOpA, IRegister DRegDest)
		{
			// Instead of copying back, the caller's RegDest is freed and replaced by the
			// temporary.
			if (DRegDest != RegDest && DRegDest != DRegOpA)
			{
				FreeRegister(RegDest);
				RegDest = DRegDest;
			}

			// free register substituted for RegOpA
			if (RegOpA != DRegOpA)
				if (DRegDest != DRegOpA)
					FreeRegister(DRegOpA);
				else
				{
					// The destination shared the operand-A temporary, so that temporary becomes
					// RegDest and stays allocated.
					FreeRegister(RegDest);
					RegDest = DRegOpA;
				}
		}

		/// <summary>
		///		Call this function after calling ChangeAllOperandsToDRegs.
		///
		///		RegOpA, RegOpB, RegDest   are the previous operands
		///		DRegOpA, DRegOpB, DRegDest are the new operands (result from the translation)
		///
		/// </summary>
		private void CleanUpAllDRegOperands (IRegister RegOpA, IRegister RegOpB, IRegister RegDest, 
											IRegister DRegOpA, IRegister DRegOpB, IRegister DRegDest, 
											bool bMove)
		{
			CleanUp1stDRegOperandAndDest(RegOpA, RegDest, DRegOpA, DRegDest, bMove);
			// Operand B is input only and is never copied back.
			CleanUpDRegOperand(RegOpB, DRegOpB, NO_MOVE);
		}

		#endregion
	}
}
