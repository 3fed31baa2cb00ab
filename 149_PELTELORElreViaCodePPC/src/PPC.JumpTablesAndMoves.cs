/*
 * Emits PowerPC machine words for switch jump tables, register increments and register moves, and
 * decides which operators must be lowered to calls of external runtime functions. Instructions are
 * assembled field by field with InsertBits and appended to the shared m_code buffer, which
 * GenerateCode finally completes and returns. Assert records internal errors through the adapter,
 * or else as error entries in m_code, and never stops code generation. CodeJumpTable allocates
 * temporary registers and must free each of them before returning.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CodePPC
{
	#region CLASS: PPC

	public partial class PPC : IRiscBackEnd6, ICodeRelocater
	{
		#region INTERFACE: IRiscBack

		/// <summary>
		/// Emits a bounds-checked indirect branch: the switch value is rebased to zero and compared
		/// unsigned against the table length. The selected entry is then added to the table's
		/// runtime address, which is found by a bl over the inline table. Values out of range go to
		/// END_JT.
		/// </summary>
		public void CodeJumpTable(IRegister RegSwitch, IRiscJumpTable rjt)
		{
			JumpTable jtConcretized = rjt as JumpTable;

			TypeClass tc = jtConcretized.TypeClass;
			// Assert only records an error, so generation continues even for a 64-bit type.
			Assert(!Adapter.IsLType(tc), "64 bit data types not support for a jump table");

			string stEndJumpTable = m_adapter.MakeUniqueLabel ("END_JT");

			IRegister RegIndex = RegSwitch;
			// RegSwitch is kept intact; a new register receives the rebased index, which is why it
			// is freed at the end only when it differs.
			if(jtConcretized.Start != 0)
			{
				//Perform normalizing correction
				RegIndex = AllocateRegister(tc);
				// The immediate form is tried first; if CodeOperatorConst reports no encoding,
				// Start is loaded into RegIndex and subtracted register from register.
				if(!CodeOperatorConst(Operator.SUB, tc, RegSwitch, jtConcretized.Start, ref RegIndex, false))
				{
					CodeLoadConstant(jtConcretized.Start, tc, RegIndex);
					CodeOperator (Operator.SUB, tc, RegSwitch, RegIndex, ref RegIndex);
				}
			}

			//Perform bounds checking
			IRegister RegDufus = AllocateRegister (tc);

			CodeLoadConstant(jtConcretized.Length - 1, TypeClass.DWORD, RegDufus);
			// Because the comparison is unsigned, values below Start also reach END_JT. With Start
			// 5 and Length 4, a switch value of 3 gives index -2, read as 0xFFFFFFFE, which is
			// greater than 3; a value of 7 gives index 2 and proceeds.
			CodeJump (Operator.GT, TypeClass.DWORD, RegIndex, RegDufus, stEndJumpTable);	//Unsigned comparison

			// The bound in RegDufus is not needed after the compare, so the register now keeps the
			// caller's link register, which the following bl overwrites.
			uint uiInst =	InsertBits (0, 31, 0, 6);		//opcode
			uiInst =	InsertBits (uiInst, RegDufus.Num, 6, 5);			//rd
			uiInst =	InsertBits (uiInst, PPC_LRSPR, 11, 5);		// spr = LR
			uiInst =	InsertBits (uiInst, 339, 21, 10);	// mfspr

			AppendInstruction (uiInst);	// mfspr rd, LR

			uiInst =	InsertBits (0, 18, 0, 6);		// Opcode
			// The word displacement skips the bl itself and the CodeSize bytes of the table: with
			// CodeSize 16 it is (16+4)>>2 = 5 words. LK leaves the address of the first table word
			// in LR.
			uiInst =	InsertBits (uiInst, (jtConcretized.CodeSize + 4) >> 2, 6, 24);
			uiInst =	InsertBits (uiInst, 1, 31, 1);	// LK

			AppendInstruction (uiInst);	// bl behind the table

			#region insert table information

			// The table data is emitted inline right after the bl, so it lies at the address the
			// bl left in LR.
			m_code.AppendEntry (jtConcretized);

			#endregion

			jtConcretized.UseLabels (m_code);

			#region Return to position of table

			IRegister RegDufus1 = AllocateRegister (tc);

			// RegDufus1 receives the table's start address from LR.
			uiInst =	InsertBits (0, 31, 0, 6);			//Opcode
			uiInst =	InsertBits (uiInst, RegDufus1.Num, 6, 5);			// rd = tmpreg
			uiInst =	InsertBits (uiInst, PPC_LRSPR, 11, 5);		// spr = LR
			uiInst =	InsertBits (uiInst, 339, 21, 10);	// mfspr

			AppendInstruction (uiInst);	// mfspr tmpreg, LR

			// Restores the saved link register from RegDufus, which makes RegDufus free for the
			// entry loaded next.
			uiInst =	InsertBits (0, 31, 0, 6);			//Opcode
			uiInst =	InsertBits (uiInst, RegDufus.Num, 6, 5);			// rs
			uiInst =	InsertBits (uiInst, PPC_LRSPR, 11, 5);		// spr = LR
			uiInst =	InsertBits (uiInst, 467, 21, 10);	// mtspr

			AppendInstruction (uiInst);	// mtspr LR, rs

			// The 4-byte entry selected by RegIndex is read relative to the table address; adding
			// that address back makes the entries offsets from the table start.
			CodeLoad(TypeClass.DINT, RegDufus1, RegIndex, 0, RegDufus, 4);
			CodeOperator (Operator.ADD, TypeClass.DINT, RegDufus1, RegDufus, ref RegDufus1);

			CodeMoveToCountRegister (RegDufus1);			// Move into the Count register 

			// This is bcctr with BO 20, which always branches to the count register. LK is 0, so the
			// link register is not overwritten.
			uiInst =	InsertBits (0, 19, 0, 6);
			uiInst =	InsertBits (uiInst, PPC_BCALWAYS, 6, 5);			// BranchOnAlways
			uiInst =	InsertBits (uiInst, 528, 21, 10);		// Opcode
			uiInst =	InsertBits (uiInst, 0, 31, 1);

			AppendInstruction (uiInst);	// Branch to Count Register

			#endregion

			// Only the bounds-check branch reaches this label; the bcctr above does not fall
			// through.
			DefineLabel(stEndJumpTable);

			// RegIndex is freed only when it was allocated for the rebasing, so the caller's
			// RegSwitch stays live.
			if (RegSwitch != RegIndex)
				FreeRegister (RegIndex);
			FreeRegister (RegDufus1);
			FreeRegister (RegDufus);
		}

		/// <summary>
		/// Adds byCount as a DWORD immediate in place; the byte is written to the union's unsigned
		/// field and read back as the same 0 to 255 value from the signed field. There is no
		/// register fallback, so a missing immediate form only records an error.
		/// </summary>
		public void CodeIncrement (IRegister Reg, byte byCount)
		{
			Int64Union ui64Value;

			ui64Value = Int64Union.Empty();
			ui64Value.m_ulong = byCount;

			bool code = CodeOperatorConst(Operator.ADD, TypeClass.DWORD, Reg, ui64Value.m_long, ref Reg, false);
			Assert(code, "Immediate operator not defined");
		}

		/// <summary>
		/// Copies one register to another of the same kind, emitting nothing when both are the same
		/// register.
		/// </summary>
		public void CodeMove(IRegister RegSource, IRegister RegDest)
		{
			if(RegSource == RegDest)
				return;

			Assert(RegSource.Type == RegDest.Type, "Need register of same type");

			uint uiInstMove;

			if (RegSource.Type == RegisterType.Float)
			{
				//fmr Fpdest, Fpsource
				uiInstMove =	InsertBits (0, 63, 0, 6);
				// For fmr the destination goes in bits 6 to 10 and the source in bits 16 to 20.
				uiInstMove =	InsertBits (uiInstMove, RegDest.Num, 6, 5);
				uiInstMove =	InsertBits (uiInstMove, RegSource.Num, 16, 5);
				uiInstMove =	InsertBits (uiInstMove, 72, 21, 10);
				AppendInstruction ( uiInstMove);
				return;
			}
			else
			{
				// Under DAPU a primary-opcode-4 form is used instead of or, with the source in
				// both operand fields.
				if(DAPU)
				{
					//4 mr RD, RS
					uiInstMove =	InsertBits (0, 4, 0, 6);
					uiInstMove =	InsertBits (uiInstMove, RegDest.Num, 6, 5);
					uiInstMove =	InsertBits (uiInstMove, RegSource.Num, 11, 5);
					uiInstMove =	InsertBits (uiInstMove, RegSource.Num, 16, 5);
					uiInstMove =	InsertBits (uiInstMove, 535, 21, 11);
					AppendInstruction ( uiInstMove);
				}
				else
				{
					//31 or RS, RD, RS(could do an or with itself, but this is the recommended move instruction
					uiInstMove =	InsertBits (0, 31, 0, 6);
					// For or the source goes in bits 6 to 10 and the destination in bits 11 to 15,
					// the reverse of fmr; repeating the source in bits 16 to 20 makes the OR a
					// plain copy.
					uiInstMove =	InsertBits (uiInstMove, RegSource.Num, 6, 5);
					uiInstMove =	InsertBits (uiInstMove, RegDest.Num, 11, 5);
					uiInstMove =	InsertBits (uiInstMove, RegSource.Num, 16, 5);
					uiInstMove =	InsertBits (uiInstMove, 444, 21, 10);
					AppendInstruction ( uiInstMove);
				}
			}

			// Reached only for non-float registers, since the float path returns early; a paired
			// register moves its partner recursively and needs the destination to have one too.
			if(RegSource.PartnerReg != null)
			{
				Assert(RegDest.PartnerReg != null, "Incompatible register type");
				CodeMove(RegSource.PartnerReg, RegDest.PartnerReg);
			}
		}

		// Complete and generate the compiled code instance
		public ICompiledCode GenerateCode (ICompiledPOU cpou)
		{
			// The returned object is the same m_code that the emitters append to.
			m_code.Generate (cpou);
			return m_code;
		}



		/// <summary>
		/// A failed check goes first to Adapter.AddError; only when that returns false is the
		/// message written into the code stream as an error entry. No exception is thrown, so
		/// callers continue after a failure.
		/// </summary>
		public void Assert(bool bAssert, string stError)
		{
			if (!bAssert && !Adapter.AddError("Internal Error (PPC): " + stError))
			{
				m_code.AppendEntry (new StringEntry(StringEntryType.Error, "Internal Error (PPC): " + stError));
			}
		}

			
		public void DefineBreakpoint(IExprement expr)
		{
			m_code.DefineBreakpoint (expr);
		}

		#endregion

		#region INTERFACE: IRiscBackEnd2

		/// <summary>
		/// Returns false for every type class and access kind.
		/// </summary>
		public bool HasDirectAccess (TypeClass tc, Access access)
		{
			return false;
		}

		/// <summary>
		/// Returns true and sets stFunctionName when op must become a runtime call. Apart from
		/// RETURN, TIME and LTIME, op needs at least one operand, since Operands[0] is read
		/// unconditionally.
		/// </summary>
		public bool NeedsExternalFunctionCall (IOperatorExpression op, TypeClass tcOperator, ref string stFunctionName, ref TypeClass tcWithType)
		{
			if (op.Code == Operator.RETURN)
				return false;

			// TIME and LTIME return before any type analysis and leave tcWithType unchanged.
			if (op.Code == Operator.TIME)
			{
				stFunctionName = CGConstants.get_time;
				return true;
			}
			else	if (op.Code == Operator.LTIME)
			{
				stFunctionName = CGConstants.get_ltime;
				return true;
			}

			int nOperands = op.Operands.Length;
			bool bBoolOperator = (tcOperator == TypeClass.BOOL);

			// For a two-operand operator yielding BOOL, the result type says nothing about the
			// operands, so either operand's type decides the class.
			bool bLReal = (tcOperator == TypeClass.LREAL
															|| op.Operands [ 0 ].Type.DeRefType.Class == TypeClass.LREAL
															|| (bBoolOperator
																     && nOperands == 2
																     && (op.Operands [ 0 ].Type.DeRefType.Class == TypeClass.LREAL
																          || op.Operands [ 1 ].Type.DeRefType.Class == TypeClass.LREAL)
																  )
														);

			bool bReal = (tcOperator == TypeClass.REAL
																|| op.Operands [ 0 ].Type.DeRefType.Class == TypeClass.REAL
																|| (bBoolOperator
																     && nOperands == 2
																     && (op.Operands [ 0 ].Type.DeRefType.Class == TypeClass.REAL
																          || op.Operands [ 1 ].Type.DeRefType.Class == TypeClass.REAL)
																  )
														);

			bool bLongIntegers = Adapter.IsLInteger (tcOperator)
													|| Adapter.IsLInteger (op.Operands [ 0 ].Type.DeRefType.Class)
													|| (bBoolOperator
													     && nOperands == 2
													     && (Adapter.IsLInteger (op.Operands [ 0 ].Type.DeRefType.Class)
													          || Adapter.IsLInteger (op.Operands [ 1 ].Type.DeRefType.Class))
													 );

			bool bFloats = bLReal || bReal;

			// Floats need a library routine when no FPU is present, or for LREAL when FPU32 is
			// set.
			bool bNeedGeneralFloatCheck = (bFloats && !FPUAny) || (bLReal && FPU32);

			bool bFloatingAsm = (bReal && AnyAPU);

			bool bDoubleOp = (bLReal && DAPU);
			
			// A one-operand operator also counts as signed when its operand type is signed.
			bool bSigned = Adapter.IsSigned (tcOperator) ||
									(bBoolOperator
									  && nOperands == 2
									  && (Adapter.IsSigned (op.Operands [ 0 ].Type.DeRefType.Class) ||
									       Adapter.IsSigned (op.Operands [ 1 ].Type.DeRefType.Class))
									) ||
									(nOperands == 1
									  && Adapter.IsSigned (op.Operands [ 0 ].Type.DeRefType.Class)
									);
			bool bNeedExternalFunction = false;

			switch (op.Code)
			{
				case Operator.MIN:
				case Operator.MAX:
				case Operator.LIMIT:
				case Operator.SUB:
				case Operator.MUL:
				case Operator.DIV:
				case Operator.SUB_ASSIGN:
				case Operator.MUL_ASSIGN:
				case Operator.DIV_ASSIGN:
					{
						// A DINT MUL stays in-line, an LINT MUL goes external, and a REAL MUL with
						// AnyAPU set stays in-line.
						if (bFloatingAsm || bDoubleOp)
							bNeedExternalFunction = false;
						else if  (bLongIntegers || bNeedGeneralFloatCheck)
							bNeedExternalFunction = true;

						if(op.Code == Operator.DIV || op.Code == Operator.DIV_ASSIGN)
						{
							// Division can still be forced external by m_bFDIVExternal or
							// m_bDIVExternal, even for REAL with AnyAPU, where bFloatingAsm had
							// kept it in-line.
							if(bNeedExternalFunction == false)
							{
								if(bFloats)
								{
									if(m_bFDIVExternal)
										bNeedExternalFunction = true;
								}
								else if(m_bDIVExternal)
										bNeedExternalFunction = true;
							}
							
						}
					}
					break;

				case Operator.ADD:
				case Operator.EQ:
				case Operator.NE:
				case Operator.LT:
				case Operator.GT:
				case Operator.LE:
				case Operator.GE:
				case Operator.ADD_ASSIGN:
				case Operator.CMP_EQ:
				case Operator.CMP_NE:
				case Operator.CMP_LT:
				case Operator.CMP_GT:
				case Operator.CMP_LE:
				case Operator.CMP_GE:
					// Unlike SUB, these operators do not send long integers to an external
					// function.
					if (bFloatingAsm || bDoubleOp)
						bNeedExternalFunction = false;
					else if (bNeedGeneralFloatCheck)
						bNeedExternalFunction = true;

					break;

				case Operator.AND:
				case Operator.OR:
				case Operator.XOR:
				case Operator.NOT:
				case Operator.ANDN:
				case Operator.ORN:
				case Operator.XORN:
					// Bitwise operators are never external; only targets below V33100 record an
					// error for float operands.
					if (!bVersionGreaterEqualV33100)
						Assert (!bFloats, "Operator not defined");
					break;

				case Operator.SHL:
				case Operator.SHR:
				case Operator.ROL:
				case Operator.ROR:
				case Operator.MOD:
					if (bLongIntegers)
						bNeedExternalFunction = true;

					if (!bVersionGreaterEqualV33100)
						Assert (!bFloats, "Operator not defined");

					break;

				case Operator.LOG:
					bNeedExternalFunction = true;
					if (!bVersionGreaterEqualV33100)
						Assert (bFloats, "Operator not defined");
					break;

				case Operator.TRUNC:
					{
						// Only LREAL with DAPU is truncated in-line; REAL with AnyAPU still calls
						// an external routine.
						if (bDoubleOp)
							bNeedExternalFunction = false;
						else if (bNeedGeneralFloatCheck || bFloatingAsm)
							bNeedExternalFunction = true;
						if (!bVersionGreaterEqualV33100)
							Assert (bFloats, "Operator not defined");
					}
					break;

				case Operator.SQRT:
				case Operator.LN:
				case Operator.EXP:
				case Operator.SIN:
				case Operator.COS:
				case Operator.TAN:
				case Operator.ASIN:
				case Operator.ACOS:
				case Operator.ATAN:
				case Operator.EXPT:
					bNeedExternalFunction = true;
					if (!bVersionGreaterEqualV33100)
						Assert (bFloats, "Operator not defined");
					break;

				case Operator.NEG:
					{
						if (bFloatingAsm || bDoubleOp)
							bNeedExternalFunction = false;
						else if (bNeedGeneralFloatCheck || (bLongIntegers && bSigned != false))
							bNeedExternalFunction = true;

						break;
					}

				case Operator.MOVE:
				case Operator.ADR:
				case Operator.SIZEOF:
				case Operator.SEL:
				case Operator.MUX:
				case Operator.BITADR:
				case Operator.INDEXOF:
					bNeedExternalFunction = false;
					break;

				// Operators not listed return false at once, without a name lookup.
				default:
					return false;
			}

			if (bNeedExternalFunction)
			{
				// GetExternalFunctionName picks the routine and may change tcWithType; an empty
				// name only records an error, and true is still returned.
				stFunctionName = GetExternalFunctionName (op, tcOperator, ref tcWithType);

				Assert (stFunctionName != string.Empty, "External function not defined");

				return true;
			}

			return false;
		}

		#endregion
	}// eof class PPC
	#endregion
}// eof namespace CodePPC
