/*
 * Emits PowerPC instruction words for floating-point arithmetic, comparisons and min/max on an
 * auxiliary processing unit, and moves the stack pointer to allocate or free frames. It also
 * chooses register kinds and converts values between type classes. Each emitter builds a 32-bit
 * word through repeated InsertBits calls, given a value, a start bit and a width in PowerPC bit
 * numbering (bit 0 is the most significant), and then passes it to AppendInstruction. CodeConvert
 * sends any conversion that involves a real type to CodeAPUConvert when an APU is present.
 * Otherwise it handles long, bool/bit and integer conversions itself. Most results stay in the
 * source register.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodePPC
{
	public partial class PPC
		: IRiscBackEnd6
		, IRiscBackEnd5
		, IRiscBackEnd4
		, IRiscBackEnd3
		, IRiscBackEnd2
		, IRiscBackEnd 
		, ICodeRelocater
		, IRiscBackEndDisassembler
		, IRiscBackEndExceptionInfo
	{
		/// <summary>
		/// Fills the instruction fields from RegDest, Reg1 and Reg2, with primary opcode 4 and an
		/// 11-bit extended code at bits 21..31. The extended code comes from three tables: double
		/// with VectorUnit, double without it, and single. TypeClass.Real sets bDouble, and any
		/// other real class also requires DAPU. Unsupported operator and type combinations only
		/// trip Assert, so in a non-asserting build they still emit a word with xo 0.
		/// </summary>
		void CodeAPUFloatOperator(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest)
		{
			Assert(Adapter.IsReal(tc) && AnyAPU, "Invalid float operation");
			bool bDouble = tc == TypeClass.Real;
			if (!bDouble)
				Assert(DAPU, "Invalid float operation");
			uint opcode = 0;

			opcode = InsertBits(0U, 4, 0, 6);
			uint xo = 0;
			switch (op)
			{
				case Operator.Abs :
				case Operator.Trunc :
				case Operator.Add :
				case Operator.Sub : 
				case Operator.Mul :
				case Operator.Div :
				case Operator.AddFunction :
				case Operator.SubFunction :
				case Operator.MulFunction :
				case Operator.DivFunction :
					xo = 0;
					// Trunc is unary and places its source in the bits 16..20 operand field, while
					// the other operators put Reg1 at bits 11..15.
					opcode = InsertBits(opcode, RegDest.Num, 6, 5);			// frt
					if (op == Operator.Trunc)
						opcode = InsertBits(opcode, Reg1.Num, 16,5);		// fra
					else
						opcode = InsertBits(opcode, Reg1.Num, 11, 5);		// fra
					// Reg2 is null for the unary Abs and Trunc, and the binary operators must
					// supply it, because otherwise only one operand is encoded.
					if(Reg2 != null)
					{
						Assert(op != Operator.Abs && op != Operator.Trunc, "Invlid float operation");
						opcode = InsertBits(opcode, Reg2.Num, 16, 5);		// frb
					}
					if (bDouble)
					{
						if (VectorUnit)
						{
							if(op == Operator.Add || op == Operator.AddFunction)
								xo = 640U;
							else if(op == Operator.Mul || op == Operator.MulFunction)
								xo = 648U;
							else if(op == Operator.Sub || op == Operator.SubFunction)
								xo = 641U;
							else if(op == Operator.Div || op == Operator.DivFunction)
								xo = 649U;
							else if(op == Operator.Abs)
								xo = 644U;
							else if(op == Operator.Trunc)
								Assert(false, "Invalid float operation");
							else
								Assert(false, "Invalid float operation");
						}
						else
						{
							if(op == Operator.Add || op == Operator.AddFunction)
								xo = 704U;
							else if(op == Operator.Mul || op == Operator.MulFunction)
								xo = 712U;
							else if(op == Operator.Sub || op == Operator.SubFunction)
								xo = 705U;
							else if(op == Operator.Div || op == Operator.DivFunction)
								xo = 713U;
							else if(op == Operator.Abs)
								xo = 708U;
							else if(op == Operator.Trunc)
								Assert(false, "Invalid float operation");
							else
								Assert(false, "Invalid float operation");
						}
					}
					else
					{
						if(op == Operator.Add || op == Operator.AddFunction)
							xo = 736U;
						else if(op == Operator.Mul || op == Operator.MulFunction)
							xo = 744U;
						else if(op == Operator.Sub || op == Operator.SubFunction)
							xo = 737U;
						else if(op == Operator.Div || op == Operator.DivFunction)
							xo = 745U;
						else if(op == Operator.Abs)
							xo = 740U;
						else if(op == Operator.Trunc)
							xo = 762U;
						else
							Assert(false, "Invalid float operation");
					}
					// For example, a single-precision Add writes 736 into bits 21..31, and the
					// earlier fields still carry opcode 4 and the three register numbers.
					opcode = InsertBits(opcode, xo, 21, 11);
					AppendInstruction(opcode);	// fadd(s) / fsub(s) / fmul(s) / fdiv(s) frD,fra,frb
					break;
				case Operator.Eq :
				case Operator.Ne :
				case Operator.Ge :
				case Operator.Gt :
				case Operator.Le :
				case Operator.Lt :
				case Operator.EqFunction :
				case Operator.NeFunction :
				case Operator.GeFunction :
				case Operator.GtFunction :
				case Operator.LeFunction :
				case Operator.LtFunction :
					// bSignExtend is used as it stands: when set, the nand below inverts the moved
					// condition bits, so Ge is computed as the negation of the Lt compare, Le as
					// the negation of Gt, and Ne as the negation of Eq.
					bool bSignExtend = false;
					uint FPSCRfield = 1;
					switch(op)
					{
						case Operator.Ge :
						case Operator.GeFunction :
							bSignExtend = true;
							FPSCRfield = 1;
							break;
						case Operator.Lt :
						case Operator.LtFunction :
							bSignExtend = false;
							FPSCRfield = 1;
							break;
						case Operator.Gt :
						case Operator.GtFunction :
							bSignExtend = false;
							FPSCRfield = 2;
							break;
						case Operator.Le :
						case Operator.LeFunction :
							bSignExtend = true;
							FPSCRfield = 2;
							break;
						case Operator.Ne :
						case Operator.NeFunction :
							bSignExtend = true;
							FPSCRfield = 3;
							break;
						case Operator.Eq :
						case Operator.EqFunction :
							bSignExtend = false;
							FPSCRfield = 3; 
							break;
					}
					// ctor picks the compare code from FPSCRfield: 3 for the equal compare, 2 for
					// the greater compare and 1 for the less compare, each drawn from the same
					// three tables as the arithmetic codes.
					uint ctor = 0U;
					switch(FPSCRfield)
					{
						case 3 :
							if(bDouble)
							{
								if(VectorUnit)
									ctor = 654U;
								else
									ctor = 718U;
							}
							else						
								ctor = 750U;
							break;
						case 2 :
							if(bDouble)
							{
								if(VectorUnit)
									ctor = 652U;
								else
									ctor = 716U;
							}
							else						
								ctor = 748U;
							break;
						case 1 :
							if(bDouble)
							{
								if(VectorUnit)
									ctor = 653U;
								else
									ctor = 717U;
							}
							else						
								ctor = 749U;
							break;
					}

					// The compare leaves bits 6..10 at zero and has no destination register. Its
					// result lands in the condition bits that mfcr copies next.
					opcode = InsertBits(opcode, Reg1.Num, 11, 5);
					opcode = InsertBits(opcode, Reg2.Num, 16, 5);
					opcode = InsertBits(opcode, ctor, 21, 11);
					AppendInstruction(opcode);
					// Every comparison extracts the same condition bit. From this point FPSCRfield
					// only serves as the shift amount 2 for the final word, and its earlier value
					// chose only ctor.
					FPSCRfield = 2;
					opcode = InsertBits(0U, 31, 0, 6);
					opcode = InsertBits(opcode, RegDest.Num, 6, 5);				// rs
					opcode = InsertBits(opcode, 19, 21, 10);
					AppendInstruction(opcode);	// mfcr rs

					if(bSignExtend)
					{
						opcode = InsertBits(0U, 31, 0, 6);
						opcode = InsertBits(opcode, RegDest.Num, 6, 5);			// rs
						opcode = InsertBits(opcode, RegDest.Num, 11, 5);		// ra
						opcode = InsertBits(opcode, RegDest.Num, 16, 5);		// rb
						opcode = InsertBits(opcode, 476, 21, 10);
						AppendInstruction(opcode);	// nand rs,rs,rs
					}
					
					// The final word uses primary opcode 21, with RegDest as both source and
					// target, shift 2 and mask bounds 31..31. It keeps a single bit of the moved
					// condition register, so RegDest ends as 0 or 1.
					opcode = InsertBits(0U, 21, 0, 6);		
					opcode = InsertBits(opcode, RegDest.Num, 6, 5);			// rs
					opcode = InsertBits(opcode, RegDest.Num, 11, 5);		// ra
					opcode = InsertBits(opcode, FPSCRfield, 16, 5);
					opcode = InsertBits(opcode, 31, 21, 5);
					opcode = InsertBits(opcode, 31, 26, 5);
					AppendInstruction(opcode);
					break; 
				// Min and Max reuse the opcode 4 prefix already set above. Max uses the greater
				// compare and Min the less compare, then the conditional branch skips the move
				// when the compare holds.
				case Operator.Min : 
				case Operator.Max : 
					uint ctor1 = 0U;
					opcode = InsertBits(opcode, Reg1.Num, 11, 5);
					opcode = InsertBits(opcode, Reg2.Num, 16, 5);
					if(bDouble)
					{
						if(VectorUnit)
						{
							if(op == Operator.Max)
								ctor1 = 652U;
							else
								ctor1 = 653U;
						}
						else						
						{
							if(op == Operator.Max)
								ctor1 = 716U;
							else
								ctor1 = 717U;
						}
					}
					else						
					{
						if(op == Operator.Max)
							ctor1 = 748U;
						else
							ctor1 = 749U;
					}
					opcode = InsertBits(opcode, ctor1, 21, 11);
					AppendInstruction(opcode);
					// bc 12,1,+8
					opcode = InsertBits(0U, 16, 0, 6);
					opcode = InsertBits(opcode, PPC_BRANCH_IF_TRUE, 6, 5);
					opcode = InsertBits(opcode, PPC_COND_GT, 11, 5);
					// A displacement of 8 bytes lands two words past the branch, so when the
					// condition is true exactly one four-byte instruction is stepped over.
					opcode = InsertBits(opcode, 8, 16, 16);
					AppendInstruction(opcode);
					// This is the instruction the branch skips. It runs only when the compare is
					// false, and RegDest is not used by this path.
					CodeMove(Reg2, Reg1);
					break;
				default :
					Assert(false, "Operator not defined");
					break;
			}
		}

		#region IRiscBackEnd4 member
		/// <summary>
		/// Free nSize bytes on target runtime stack.
		/// </summary>
		public void CodeFreeStack(int nSize)
		{
			// Alignment is checked before the save area is added. Allocation and freeing must pass
			// the same nSize so that both sides add the same PPC_PRM_SAVEAREA.
			Assert(nSize % 4 == 0, "Stack not aligned");
			nSize += PPC_PRM_SAVEAREA;
			// A total that fits a signed 16-bit immediate becomes a single add to R_SP. Larger
			// totals go through R_HELP, which is overwritten.
			if (FitsInShort(nSize))
			{
				Int64Union iu = Int64Union.Empty();
				iu.m_long = nSize;
				CodeOperatorConst(Operator.Add, TypeClass.DInt, R_SP, iu.m_long, ref R_SP, false);
			}
			else
			{
				CodeLoadConstant((uint)nSize, R_HELP, false);
				CodeOperator(Operator.Add, TypeClass.DInt, R_SP, R_HELP, ref R_SP);
			}
		}

		/// <summary>
		/// Allocate nSize bytes on target runtime stack.
		/// </summary>
		public void CodeAllocateStack(int nSize)
		{
			Assert(nSize % 4 == 0, "Stack not aligned");
			// This mirrors CodeFreeStack with the amount negated. For example, with a save area of
			// S, allocating 16 bytes adds -(16+S) to R_SP and freeing 16 bytes adds 16+S back.
			nSize += PPC_PRM_SAVEAREA;
			if (FitsInShort(nSize))
			{
				Int64Union iu = Int64Union.Empty();
				iu.m_long = -nSize;
				CodeOperatorConst(Operator.Add, TypeClass.DInt, R_SP, iu.m_long, ref R_SP, false);
			}
			else
			{
				CodeLoadConstant((uint)(-nSize), R_HELP, false);
				CodeOperator(Operator.Add, TypeClass.DInt, R_SP, R_HELP, ref R_SP);
			}
		}
		#endregion

		#region ISimpleRiscBackEnd2 member
		/// <summary>
		/// Allocate a general purpose register.
		/// </summary>
		public IRegister AllocateRegister(TypeClass tc)
		{
			// The checks run in order, so the FPU and DAPU cases win before the pair test. An
			// LReal under DAPU without an FPU gets a single GPR rather than a pair.
			if (FPU64 && Adapter.IsReal(tc) || FPU32 && tc == TypeClass.Real)
				return m_RegMan.AllocateRegister(RegisterType.Fpr);
			else if (DAPU && tc == TypeClass.LReal)
				return m_RegMan.AllocateRegister(RegisterType.Gpr);
			else if (Adapter.IsLType(tc))
				return m_RegMan.AllocateRegisterPair(false);
			else
				return m_RegMan.AllocateRegister(RegisterType.Gpr);
		}

		/// <summary>
		/// Free a general purpose register.
		/// </summary>
		public void FreeRegister(IRegister Reg)
		{
			m_RegMan.FreeRegister(Reg);
		}

		/// <summary>
		/// Emit a noop instruction.
		/// </summary>
		public void CodeNop()
		{
			AppendInstruction(PPC_NOP);
		}

		/// <summary>
		/// Converts in place: the fd and fb fields both take RegSrc.Num, and RegSrc is always
		/// returned. The method rejects targets with any FPU, without an APU, with long integers,
		/// or with LReal but no DAPU. After the Assert those cases return the register with no code
		/// emitted.
		/// </summary>
		IRegister CodeAPUConvert(IRegister RegSrc, TypeClass tcFrom, TypeClass tcTo)
		{
			if (FPUAny || !SAPU && !DAPU || Adapter.IsLInteger(tcFrom) || Adapter.IsLInteger(tcTo) || 
				(tcFrom == TypeClass.LReal || tcTo == TypeClass.LReal) && !DAPU)
			{
				Assert(false, "Invalid APU operation");
				return RegSrc;
			}
			if (tcFrom == TypeClass.LReal && tcTo == TypeClass.Real)
			{
				// fs(&)cir fd,fb
				uint dwOpcode = InsertBits(0U, 4, 0, 6);
				dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 6, 5);		/* fd */
				dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 16, 5);		/* fb */
				dwOpcode = InsertBits(dwOpcode, 719, 21, 11);
				AppendInstruction(dwOpcode);
				return RegSrc;
			}
			else if (tcFrom == TypeClass.Real && tcTo == TypeClass.LReal)
			{
				// f&(s)cid fd,fb
				uint dwOpcode = InsertBits(0U, 4, 0, 6);
				dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 6, 5);		/* fd */
				dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 16, 5);		/* fb */
				dwOpcode = InsertBits(dwOpcode, 751, 21, 11);
				AppendInstruction(dwOpcode);
				return RegSrc;
			}
				
			else if (tcTo == TypeClass.LReal)
			{
				uint xo = 0;
				// Signedness of the integer source selects the extended code, 753 for signed and
				// 752 for unsigned sources.
				if (Adapter.IsSigned(tcFrom))
					xo = 753; /* fcid */
				else
					xo = 752; /* fcidu */

				// f&cidu fd,fb
				uint dwOpcode = InsertBits(0U, 4, 0, 6);
				dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 6, 5);		/* fd */
				dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 16, 5);		/* fb */
				dwOpcode = InsertBits(dwOpcode, xo, 21, 11);
				AppendInstruction(dwOpcode);
				return RegSrc;
			}
			else if (tcTo == TypeClass.Real)
			{
				uint xo = 0;
				if (Adapter.IsSigned(tcFrom))
					xo = 721; /* fcids */
				else
					xo = 720; /* fcidus */

				// f&cids fd,fb
				uint dwOpcode = InsertBits(0U, 4, 0, 6);
				dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 6, 5);		/* fd */
				dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 16, 5);		/* fb */
				dwOpcode = InsertBits(dwOpcode, xo, 21, 11);
				AppendInstruction(dwOpcode);
				return RegSrc;
			}
			// Reached when the target is not a real type, such as Real to DInt, because none of
			// the branches above encode a real-to-integer conversion.
			Assert(false, "Invalid APU operation");
			return RegSrc;
		}
		

		/// <summary>
		/// Copy Reg to another register Reg2. Input type of Reg is tcFrom
		/// output type tcTo. bImplicit says if the conversion is generated 
		/// from the compiler (true) or natural (false).
		/// </summary>
		public IRegister CodeConvert(IRegister RegSrc, TypeClass tcFrom, 
			TypeClass tcTo, bool bImplicit)
		{
			// Same type classes need no conversion
			if (tcFrom == tcTo)
				return RegSrc;			

			// BOOL to BIT and BIT to BOOL conversion
			// Same value on ElreVia VM
			if (tcFrom == TypeClass.Bool && tcTo == TypeClass.Bit)
				return RegSrc;
			// The early exits handle identical classes, Bool and Bit in either direction, and
			// long-to-long pairs. All of them return RegSrc and emit no code.
			if (tcFrom == TypeClass.Bit && tcTo == TypeClass.Bool)
				return RegSrc;

			// If we have two longs, we already have a correct output
			if (Adapter.IsLInteger(tcFrom) && Adapter.IsLInteger(tcTo))
				return RegSrc;

			// With an APU, every conversion that touches a real type is handed off here, before
			// the FPU checks below.
			if (DAPU || SAPU)
				if (Adapter.IsReal(tcFrom) || Adapter.IsReal(tcTo))
					return CodeAPUConvert(RegSrc, tcFrom, tcTo);

			// Without a full FPU, reals must not reach this point. Such conversions are expected
			// to be done by a runtime call instead.
			if (!FPUAny || FPU32)
				Assert(!Adapter.IsReal(tcFrom) && !Adapter.IsReal(tcTo),
					"Conversion must be done by external function call");

			Assert(Adapter.IsScalar(tcFrom) && Adapter.IsScalar(tcTo),
				"Unsupported conversion type");
			Assert(!Adapter.IsString(tcFrom) && !Adapter.IsString(tcTo),
				"Unsupported conversion type");

			// Special cases for conversion with a float
			if (Adapter.IsReal(tcTo))
			{
				if (Adapter.IsReal(tcFrom))
					return RegSrc;
				Assert(false, "Conversion must be done by external function call");
				return RegSrc;
			}
			else if (Adapter.IsReal(tcFrom))
			{
				if (Adapter.IsReal(tcTo))
					return RegSrc;
				Assert(false, "Conversion must be done by external function call");
				return RegSrc;
			}

			
			// Conversion to a long is easy: just wrap around (as long as we aren't signed)
			if (Adapter.IsLInteger(tcTo))
			{
				if (Adapter.IsSigned(tcFrom))
				{
					Assert(false, "Conversion must be done by external function call");
					return RegSrc;
				}
				IRegister RegHigh = AllocateRegister(TypeClass.DWord);
				RegSrc.PartnerReg = RegHigh;
				CodeLoadConstant(0, RegSrc.PartnerReg);
				return RegSrc;
			}

			// Conversion of ANY_INT to a BYTE needs special behaivior
			if (Adapter.IsLInteger(tcFrom))
			{
				if (tcTo == TypeClass.Bool || tcTo == TypeClass.Bit)
					CodeOperator (Operator.HighWord, TypeClass.DWord, RegSrc, RegSrc.PartnerReg, ref RegSrc);
				if (Adapter.IsSigned(tcFrom))
					CodeConvert(RegSrc, TypeClass.DInt, tcTo, bImplicit);
				else
					CodeConvert(RegSrc, TypeClass.DWord, tcTo, bImplicit);
				FreeRegister(RegSrc.PartnerReg);
				RegSrc.PartnerReg = null;
				return RegSrc;
			}

			// All explicit conversions work now
			if (bImplicit)
				return RegSrc;

			switch (tcTo)
			{
				case TypeClass.Bool:
				case TypeClass.Bit:
					switch (tcFrom)
					{
						case TypeClass.Byte:
						case TypeClass.Word:
						case TypeClass.DWord:
						case TypeClass.SInt:
						case TypeClass.Int:
						case TypeClass.DInt:
						case TypeClass.USInt:
						case TypeClass.UInt:
						case TypeClass.UDInt:
						case TypeClass.Time:
						case TypeClass.Date:
						case TypeClass.DateAndTime:
						case TypeClass.TimeOfDay:
						case TypeClass.Reference:
						case TypeClass.Enum:
							{
								// if (value != 0) goto true;
								uint dwOpcode = InsertBits(0U, 11, 0, 6);
								dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 11, 5);
								AppendInstruction(dwOpcode);
								dwOpcode = InsertBits(0U, 16, 0, 6);		/* bc */
								dwOpcode = InsertBits(dwOpcode, PPC_BRANCH_IF_TRUE, 6, 5);		/* 12/2 */
								dwOpcode = InsertBits(dwOpcode, PPC_COND_EQ, 11, 5);		/* CR 0 EQ */
								dwOpcode = InsertBits(dwOpcode, 3, 16, 14);		/* ==> false */
								AppendInstruction(dwOpcode);
								dwOpcode = InsertBits(0U, 14, 0, 6);		/* addi */
								dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 6, 5);
								dwOpcode = InsertBits(dwOpcode, 1, 16, 16);
								AppendInstruction(dwOpcode);
								dwOpcode = InsertBits(0U, 18, 0, 6);		/* b */
								dwOpcode = InsertBits(dwOpcode, 2, 6, 24);
								AppendInstruction(dwOpcode);
								dwOpcode = InsertBits(0U, 14, 0, 6);		/* addi */
								dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 6, 5);
								AppendInstruction(dwOpcode);
								/*	   false: */
								// Result in same reg. Value is 0.
								return RegSrc;
							}
						default:
							Assert(false, "Unsupported conversion!");
							break;
					}				
					break;
				case TypeClass.Byte:
				case TypeClass.Word:
				case TypeClass.DWord:
				case TypeClass.SInt:
				case TypeClass.Int:
				case TypeClass.DInt:
				case TypeClass.USInt:
				case TypeClass.UInt:
				case TypeClass.UDInt:
				case TypeClass.Time:
				case TypeClass.Date:
				case TypeClass.DateAndTime:
				case TypeClass.TimeOfDay:
				case TypeClass.Reference:
				case TypeClass.Enum:
					switch (tcFrom)
					{
						case TypeClass.Bool:
						case TypeClass.Bit:
							{
								// if (value != 0) goto true;
								uint dwOpcode = InsertBits(0U, 31, 0, 6);
								dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 6, 5);
								dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 11, 5);
								dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 16, 5);
								dwOpcode = InsertBits(dwOpcode, 444, 21, 10);
								dwOpcode = InsertBits(dwOpcode, 1, 31, 1);
								AppendInstruction(dwOpcode);
								dwOpcode = InsertBits(0U, 16, 0, 6);		/* bc */
								dwOpcode = InsertBits(dwOpcode, PPC_BRANCH_IF_TRUE, 6, 5);		/* 12/2 */
								dwOpcode = InsertBits(dwOpcode, PPC_COND_EQ, 11, 5);		/* CR 0 EQ */
								dwOpcode = InsertBits(dwOpcode, 3, 16, 14);		/* ==> false */
								AppendInstruction(dwOpcode);
								dwOpcode = InsertBits(0U, 14, 0, 6);		/* addi */
								dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 6, 5);
								dwOpcode = InsertBits(dwOpcode, 1, 16, 16);
								AppendInstruction(dwOpcode);
								dwOpcode = InsertBits(0U, 18, 0, 6);		/* b */
								dwOpcode = InsertBits(dwOpcode, 2, 6, 24);
								AppendInstruction(dwOpcode);
								dwOpcode = InsertBits(0U, 14, 0, 6);		/* addi */
								dwOpcode = InsertBits(dwOpcode, RegSrc.Num, 6, 5);
								AppendInstruction(dwOpcode);
								/*	   false: */
								// Result in same reg. Value is 0.
								return RegSrc;
							}
						case TypeClass.Byte:
						case TypeClass.Word:
						case TypeClass.DWord:
						case TypeClass.SInt:
						case TypeClass.Int:
						case TypeClass.DInt:
						case TypeClass.USInt:
						case TypeClass.UInt:
						case TypeClass.UDInt:
						case TypeClass.Time:
						case TypeClass.Date:
						case TypeClass.DateAndTime:
						case TypeClass.TimeOfDay:
						case TypeClass.Reference:
						case TypeClass.Enum:
							// Compare type sizes. If a smaller type is signed, sign
							// extend it before zero extending. Therefore we get
							// a correct conversion even of (e.g.) DInt(10) to UInt
							int sizeIn = Adapter.GetTypeSize(tcFrom);
							int sizeOut = Adapter.GetTypeSize(tcTo);
							bool signIn = Adapter.IsSigned(tcFrom);
							bool signOut = Adapter.IsSigned(tcTo);
							if (sizeIn < sizeOut)
							{
								if (signIn)
								{
									CodeSignExtend(RegSrc, tcFrom);
									if (!signOut)
										CodeZeroExtend(RegSrc, tcTo);
								}
								else
									CodeZeroExtend(RegSrc, tcFrom);
							}
							else
							{
								if (signOut)
									CodeSignExtend(RegSrc, tcTo);
								else
									CodeZeroExtend(RegSrc, tcTo);
							}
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
		/// Create a new instance of a jump table data context.
		/// </summary>
		/// <param name="tc">Data context of the HashValue that should be returned.</param>
		/// <param name="lStart">Lower bound of values that should be covered.</param>
		/// <param name="lEnd">Upper bound of values that should be covered.</param>
		public IRiscJumpTable CreateJumpTable(TypeClass tc, long lStart, long lEnd)
		{
			// Long-type selectors get null instead of a table, and callers must check for null
			// before using the result.
			if (Adapter.IsLType(tc))
				return null;
			else
				return new JumpTable(tc, lStart, lEnd);
		}
		#endregion
	}
}
