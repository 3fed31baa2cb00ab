/*
 * Part of a PowerPC back end that turns code-generator requests into 32-bit instruction words,
 * built field by field with InsertBits and passed to AppendInstruction, or into symbolic entries
 * appended to m_code. It covers single-bit register access, calls with caller-side register
 * saving, constant and address loads, an inline word-copy loop, and conditional and unconditional
 * jumps. A jump never encodes its target directly: it emits a compare, appends a BranchInstruction
 * entry and names the target through m_code.UseLabel. Whenever a method here emits a branch or
 * call, it invalidates m_globaldatainfo. The compare-and-jump overloads return false when they
 * cannot encode the case, and the caller then builds the condition another way, as CodeMemcopy
 * does.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using UNSIGNED = System.UInt32;

namespace PELTELOR.ElreVia.CodePPC
{ 
	public partial class PPC : IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, ICodeRelocater, IRiscBackEndDisassembler, IRiscBackEndExceptionInfo
	{
		#region registerallocation related functions
		/// <summary>
		/// Bit numbers count from the least significant bit. Bits 32..63 address the partner
		/// register of a pair, so the number is reduced by 32. For reads the source is swapped for
		/// its partner; for every other access the destination is. Example: reading bit 40 reads
		/// bit 8 of RegSrc.PartnerReg.
		/// </summary>
		public void CodeRegisterBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr)
		{
			Assert(nBitNr < 64 && nBitNr >= 0, "Bit number > 64");

			if (nBitNr > 31) {
				if (access == Access.Read) {
					Assert(RegSrc.PartnerReg != null, "Register not allocated");
					RegSrc = RegSrc.PartnerReg;
				} else {
					Assert(RegDest.PartnerReg != null, "Register not allocated");
					RegDest = RegDest.PartnerReg;
				}
				nBitNr-= 32;
			}

			// Rotating left by 32-n equals rotating right by n, so this value brings bit n down to
			// the lowest position.
			int nRightShift = 32 - nBitNr; 
			switch(access)
			{
				case Access.Read:
				{
					// Read emits rlwinm RegDest, RegSrc, 32-n, 31, 31. The rotation moves bit n to
					// the lowest bit and the one-bit mask clears the rest, so RegDest ends up 0 or
					// 1. For n = 5 the shift field is 27.
					UNSIGNED uWord = InsertBits(0, 21, 0, 6);

					uWord = InsertBits(uWord, RegSrc.Num, 6, 5);
					uWord = InsertBits(uWord, RegDest.Num, 11, 5);
					uWord = InsertBits(uWord, (UNSIGNED)nRightShift, 16, 5);
					uWord = InsertBits(uWord, 31, 21, 5);
					uWord = InsertBits(uWord, 31, 26, 5);

					AppendInstruction(uWord);
					break;
				}
				case Access.Write:
				{
					// Write emits rlwimi (primary opcode 20) with shift n and a one-bit mask at
					// IBM bit 31-n. This rotates the lowest bit of RegSrc up to bit n and inserts
					// it into RegDest, keeping RegDest's other bits. For n = 5 the shift is 5 and
					// MB = ME = 26.
					UNSIGNED uWord = InsertBits(0, 20, 0, 6);

					uWord = InsertBits(uWord, RegSrc.Num, 6, 5);
					uWord = InsertBits(uWord, RegDest.Num, 11, 5);
					uWord = InsertBits(uWord, (UNSIGNED)nBitNr, 16, 5);
					uWord = InsertBits(uWord, (UNSIGNED)(nRightShift - 1), 21, 5);
					uWord = InsertBits(uWord, (UNSIGNED)(nRightShift - 1), 26, 5);

					AppendInstruction(uWord);
					break;
				}
				case Access.SetBit:
				case Access.ResetBit:
				{
					// SetBit and ResetBit are conditional. CodeJump compares RegSrc with zero and
					// may branch to branchLabel, which lies after the update, so RegDest changes
					// only when that branch is not taken. RegSrc itself is never swapped for its
					// partner here.
					string branchLabel = Adapter.MakeUniqueLabel("__SetResetLabel__");
					CodeJump(RegSrc, branchLabel, true);

					switch(access)
					{
						case Access.SetBit:
						{
							// ori (opcode 24) reaches only the low halfword and oris (opcode 25)
							// only the high one. Bits 16..31 therefore go through oris with the
							// bit shifted down by 16; for n = 20 the immediate is 1 << 4.
							if(nBitNr < 16) 
							{
								UNSIGNED uWord = InsertBits(0, 24, 0, 6);

								uWord = InsertBits(uWord, RegDest.Num, 6, 5);
								uWord = InsertBits(uWord, RegDest.Num, 11, 5);
								uWord = InsertBits(uWord, 1u << nBitNr, 16, 16);

								AppendInstruction(uWord);
							}
							else
							{
								UNSIGNED uWord = InsertBits(0, 25, 0, 6);

								uWord = InsertBits(uWord, RegDest.Num, 6, 5);
								uWord = InsertBits(uWord, RegDest.Num, 11, 5);
								uWord = InsertBits(uWord, 1u << (nBitNr - 16), 16, 16);

								AppendInstruction(uWord);
							}

							DefineLabel(branchLabel);
							break;
						}
						case Access.ResetBit:
						{
							{
								UNSIGNED uWord = InsertBits(0, 21, 0, 6);

								uWord = InsertBits(uWord, RegDest.Num, 6, 5);
								uWord = InsertBits(uWord, RegDest.Num, 11, 5);
								// rlwinm with a wrap-around mask that covers every bit except
								// bit n, so all other bits of RegDest are kept.
								uWord = InsertBits(uWord, (UNSIGNED)((32 - nBitNr) & 31), 21, 5);
								// Example n = 5: MB = 27 and ME = 25, so the mask wraps over IBM
								// bits 27..31 and 0..25 and leaves out only bit 26, which is bit 5
								// counted from the low end. The shift field stays 0, so nothing
								// rotates.
								uWord = InsertBits(uWord, (UNSIGNED)((30 - nBitNr) & 31), 26, 5);

								AppendInstruction(uWord);
							}

							DefineLabel(branchLabel);
							break;
						}
					}

					break;
				}
			}
		}

		#endregion

		#region general functions    
		/// <summary>
		/// Comments go into the code stream as string entries with a leading semicolon.
		/// </summary>
		public void AppendComment(string stComment)
		{
			m_code.AppendEntry(new StringEntry(StringEntryType.Comment, ";" + stComment));
		}
		#endregion

		#region proceduresrelated fcts
		public void CodeCall(IRegister RegAddress, bool bExternal)
		{
			CodeCall(RegAddress, bExternal, false);
		}

		/// <summary>
		/// With bExternal the call is wrapped in caller-side saves: in-use GPRs that are not
		/// callee-saved, the same FPRs when FPUAny is set, then the count register through R_HELP.
		/// Restores run in reverse order so each CodePop matches its CodePush.
		/// </summary>
		public void CodeCall(IRegister RegAddress, bool bExternal, bool bGenerateExceptionInfo)
		{
			ArrayList al = m_RegMan.GetRegisterList(RegisterType.GPR);

			if (bExternal)
			{
				foreach (IRegister reg in al)
				{
					if (reg.Usage > 0 && !IsCalleeSavedRegister(reg))
					{
						CodePush(reg);
					}
				}

				if (FPUAny)
				{
					ArrayList ar = m_RegMan.GetRegisterList(RegisterType.FPR);

					foreach (IRegister reg in ar)
					{
						if (reg.Usage > 0 && !IsCalleeSavedRegister(reg))
						{
							CodePush(reg);
						}
					}
				}

				CodeMoveCountRegisterTo(R_HELP);
				CodePush(R_HELP);

				// With exception info, R_FP and the STACKMARKER32 constant are pushed last and
				// R_HELP is then zeroed. These two words are not popped after the call; instead
				// m_nStackPtrCurrent is adjusted directly around a push of R_IP.
				if (bGenerateExceptionInfo)
				{
					CodePush(R_FP);
					CodeLoadConstant(CodegeneratorConstants.STACKMARKER32, TypeClass.DWORD, R_HELP);
					CodePush(R_HELP);
					CodeLoadConstant(0, TypeClass.DWORD, R_HELP);
				}

				// R_PARAM is set from R_SP only after all pushes, so it is based on the final
				// stack pointer.
				CodeOperatorConst(Operator.Plus, TypeClass.DINT, R_SP, PPC_PRM_SAVEAREA, ref R_PARAM, false);
			}

			CodeMoveToLinkRegister(RegAddress);

			m_globaldatainfo.Invalidate();

			// blrl 
			UNSIGNED uLR = 0;
			// blrl is primary opcode 19 with BO = 20 (branch always), extended opcode 16 (bclr)
			// and LK = 1. It branches to the address just moved into the link register.
			uLR = InsertBits(0, 19, 0, 6);
			uLR = InsertBits(uLR, 20, 6, 5);
			uLR = InsertBits(uLR, 16, 21, 10);
			uLR = InsertBits(uLR, 1, 31, 1);

			AppendInstruction(uLR);

			if (bExternal)
			{
				if (bGenerateExceptionInfo)
				{
					m_nStackPtrCurrent-= 4;
					CodePush(R_IP);

					m_nStackPtrCurrent-= 8;
				}

				// The count register is restored first because it was saved last.
				CodePop(R_HELP);
				CodeMoveToCountRegister(R_HELP);

				if (FPUAny)
				{
					ArrayList ar = m_RegMan.GetRegisterList(RegisterType.FPR);

					for (int i = ar.Count - 1; i >= 0; i--)
					{
						IRegister reg = ar[i] as IRegister;

						if (reg.Usage > 0 && !IsCalleeSavedRegister(reg))
						{
							CodePop(reg);
						}
					}
				}

				for (int i = al.Count - 1; i >= 0; i--)
				{
					IRegister reg = al[i] as IRegister;

					if (reg.Usage > 0 && !IsCalleeSavedRegister(reg))
					{
						CodePop(reg);
					}
				}
			}
		}
		#endregion

		#region regdatrel related fcts

		public IRegister StackPointer
		{
			get { return R_SP; } 
		}

		public IRegister FramePointer
		{
			get { return R_FP; }
		}

		public IRegister InstancePointer
		{
			get { return R_IP; }
		}

		#region to remove functions
		public IRegister GetGlobalDataPointer(int nAddress, int iArea, out int nOffset)
		{
			// Always fails its assertion; if execution continues, the caller gets null and nOffset
			// = Int32.MaxValue.
			Assert(false, "Obsolete method called");

			nOffset = Int32.MaxValue;
			return null;
		}
		#endregion

		#endregion

		#region move/copy fcts

		public void CodeMemcopy(IRegister RegSrc, IRegister RegDest, uint uiByteSize)
		{
			// The inline copy is used only in big-endian mode with misaligned access enabled;
			// otherwise the front end's copy is emitted. The size splits into whole words plus a
			// tail of 0..3 bytes. For 11 bytes the loop copies bytes 0..7, then a halfword goes to
			// 8 and a byte to 10. For 7 bytes a single word at 0 replaces the loop, then a
			// halfword goes to 4 and a byte to 6.
			if (!MotorolaByteOrder || !m_Options.MisalignedAccess)
			{
				FrontEnd.CodeMemcopy(RegSrc, RegDest, uiByteSize);
				return;
			}
	
			// lwz r, extra		from source
			// stw r, extra		to dest
			// add counter, 0
			// START:
			// cmpl cr_counter, Count
			// bge END
			// lwz r, counter(p_src)
			// stw r, counter(p_dest)
			// addi	counter, counter, 4
			// b START
			// END:

			AppendComment("memcopy");
	
			IRegister RegExtra = AllocateRegister(TypeClass.DINT);
			IRegister RegCounter = AllocateRegister(TypeClass.DINT);
	
			// copy pice not dividble by 4 bytes
			UNSIGNED uiExtra = uiByteSize % 4;
			UNSIGNED uiCount = uiByteSize - uiExtra;
			UNSIGNED uiOffset = uiCount;
			// adapt count and extra if count == 4
			if (uiCount == 4)
			{
				// A lone word is copied directly with no loop or counter; uiOffset = 4 still
				// points past it for the tail.
				CodeLoad(TypeClass.DWORD,RegSrc,null,0,RegExtra, -1);
				CodeStore(TypeClass.DWORD,RegDest,null,0,RegExtra, -1);
				uiCount = 0;
				uiOffset = 4;
			}
	
			if (uiCount > 0)
			{	
				// load and store count - 4 byte
				CodeLoadConstant(0, TypeClass.DINT, RegCounter);
	
				string stCopyLoopStart = Adapter.MakeUniqueLabel("__MemcopyStart__");
				string stCopyLoopEnd = Adapter.MakeUniqueLabel("__MemcopyEnd__");
				DefineLabel(stCopyLoopStart);
	
				// The loop ends once the byte counter reaches uiCount. If no immediate compare
				// fits, the comparison result is built in RegExtra and a jump on RegExtra follows.
				// RegExtra is free at this point because it holds data only inside the loop body.
				if(!CodeJump(Operator.GreaterEqual,TypeClass.DINT,RegCounter, uiCount, stCopyLoopEnd))
				{
					if(!CodeOperatorConst(Operator.GreaterEqual, TypeClass.DINT, RegCounter, uiCount, ref RegExtra, false))
					{
						CodeLoadConstant(uiCount,TypeClass.DINT, RegExtra);
						CodeOperator(Operator.GreaterEqual,TypeClass.DINT,RegCounter,RegExtra,ref RegExtra);
					}
	
					CodeJump(RegExtra,stCopyLoopEnd,false);
				}
	
				// The same counter indexes both source and destination, and it advances by one
				// word per pass.
				CodeLoad(TypeClass.DWORD,RegSrc,RegCounter,0,RegExtra, -1);
				CodeStore(TypeClass.DWORD,RegDest,RegCounter,0,RegExtra, -1);
				CodeIncrement(RegCounter, 4);
				CodeJump(stCopyLoopStart);
	
				DefineLabel(stCopyLoopEnd);
			}
	
			if (uiExtra > 0)
			{
				// copy extra bytes
				if (uiExtra >= 2)
				{
					// At most one halfword and one byte remain, addressed by constant offsets
					// starting at uiOffset.
					CodeLoad(TypeClass.WORD,RegSrc,null,(int)uiOffset,RegExtra, -1);
					CodeStore(TypeClass.WORD,RegDest,null,(int)uiOffset,RegExtra, -1);
					uiOffset += 2;
					uiExtra -= 2;
				}
							
				if (uiExtra > 0)
				{
					CodeLoad(TypeClass.BYTE,RegSrc,null,(int)uiOffset,RegExtra, -1);
					CodeStore(TypeClass.BYTE,RegDest,null,(int)uiOffset,RegExtra, -1);
				}
			}
	
			FreeRegister(RegCounter);
			FreeRegister(RegExtra);
		}
	
		public void CodeStringCopy(IRegister RegSrc, IRegister RegDest, uint uiSize, TypeClass tc)
		{
			FrontEnd.CodeStringCopy(RegSrc, RegDest, uiSize, tc);
		}
		#endregion

		/// <summary>
		/// RegDest receives the address of the constant-table entry (R_CONSTANTTABLE plus its
		/// offset), not the string contents.
		/// </summary>
		public void CodeLoadConstant(string st, TypeClass tc, IRegister RegDest)
		{
			int nOffset = m_constantTable.InsertConstantReference(st, tc);

			CodeLoadAddress(R_CONSTANTTABLE, null, nOffset, RegDest, -1);
		}

		public void CodeLoadConstant(long l, TypeClass tc, IRegister RegDest)
		{
			// The union lets the same 64 bits be read as a float, a double or two 32-bit halves.
			Int64Union u = new Int64Union();
			u.m_long = l;

			Assert(Adapter.IsScalar(tc), "Unknown constant type");

			switch(tc)
			{
				// Floating constants come from the constant table only when matching floating
				// hardware exists. Otherwise the break falls through to the integer path, which
				// loads the raw bits into general registers.
				case TypeClass.REAL:
				{
					if(FPUAny)
					{
						int nOffset = 
							m_constantTable.InsertConstantReference(u.m_float);

						CodeLoad(tc, R_CONSTANTTABLE, null, nOffset, RegDest, -1);
						return;
					}
					break;
				}
				case TypeClass.LREAL:
				{
					if (FPU64 || DAPU)
					{
						int nOffset = 
							m_constantTable.InsertConstantReference(u.m_double, bVersionGreaterEqualV35400);

						CodeLoad(tc, R_CONSTANTTABLE, null, nOffset, RegDest, -1);
						return;
					}
					break;
				}
			}

			// m_uint0 goes to RegDest and, for L-types, m_uint1 goes to RegDest.PartnerReg, so
			// those types need an allocated pair.
			CodeLoadConstant(u.m_uint0, RegDest, false, -1);

			if (Adapter.IsLType(tc))
			{
				CodeLoadConstant(u.m_uint1, RegDest.PartnerReg, false, -1);
			}
		}

		#region jump fcts
		/// <summary>
		/// An unconditional jump is only a branch entry plus the label reference; no compare is
		/// emitted.
		/// </summary>
		public void CodeJump(string stLabel)
		{
			m_globaldatainfo.Invalidate();
			m_code.AppendEntry(new BranchInstruction());
			m_code.UseLabel(stLabel);
		}

		/// <summary>
		/// Emits cmpi cr0, RegCond, 0, then a branch entry that carries bJumpIfFalse to choose
		/// which compare result jumps.
		/// </summary>
		public void CodeJump(IRegister RegCond, string stLabel, bool bJumpIfFalse)
		{
			m_globaldatainfo.Invalidate();

			// cmpi cr0, RegCond, 0
			UNSIGNED uWord = InsertBits(0, 11, 0, 6);
			uWord = InsertBits(uWord, RegCond.Num, 11, 5);
			AppendInstruction(uWord);
     
			m_code.AppendEntry(new BranchInstruction(RegCond, bJumpIfFalse));
			m_code.UseLabel(stLabel);
		}


		/// <summary>
		/// Returns false before emitting anything for L-types and strings, except LREAL when DAPU
		/// is set.
		/// </summary>
		public bool CodeJump(Operator opCondition, TypeClass tcOperands, IRegister Reg1, IRegister Reg2, string stLabel)
		{
			if (Adapter.IsLType(tcOperands) || Adapter.IsString(tcOperands))
			{
				if (tcOperands != TypeClass.LREAL)
				{
					return false;
				}
				else if (!DAPU)
				{
					return false;
				}
			}

			m_globaldatainfo.Invalidate();

			Assert(Reg1.Type == Reg2.Type, "Can't compare registers of different type");

			UNSIGNED uWord = 0;
			bool bImmJump = false;

			// With AnyAPU, reals use primary opcode 4 compares. Each pair of opposite operators
			// shares one compare: equal for Equal/NotEqual, greater for Greater/LessEqual, less
			// for GreaterEqual/Less. bImmJump is passed to the branch entry, and VectorUnit
			// selects other single-precision codes.
			if (Adapter.IsReal(tcOperands) && AnyAPU)
			{
				bImmJump = true;
				bool bSingle = (tcOperands == TypeClass.REAL);
				UNSIGNED uiOp = 0;

				uWord = InsertBits(0, 4, 0, 6);

				switch(opCondition)
				{
					case Operator.Equal:
					case Operator.NotEqual:		
					case Operator.Equal2:		
					case Operator.NotEqual2:		
					{
						// compare equal
						if (bSingle)
						{
							if (VectorUnit)
							{
								uiOp = 654;
							}
							else
							{
								uiOp = 718;
							}
						}
						else
						{
							uiOp = 750;
						}
						break;
					}
					case Operator.Greater:
					case Operator.LessEqual:
					case Operator.Greater2:		
					case Operator.LessEqual2:		
					{
						// compare greater than
						if (bSingle)
						{
							if (VectorUnit)
							{
								uiOp = 652;
							}
							else
							{
								uiOp = 716;
							}						
						}
						else
						{
							uiOp = 748;
						}
						break;
					}
					case Operator.GreaterEqual:		
					case Operator.Less:		
					case Operator.GreaterEqual2:		
					case Operator.Less2:		
					{
						// compare less than
						if (bSingle)
						{
							if (VectorUnit)
							{
								uiOp = 653;
							}
							else
							{
								uiOp = 717;
							}						
						}
						else
						{
							uiOp = 749;
						}
						break;
					}
					default:
						Assert(false, "Unknown operator");
						break;
				}

				// The 11-bit extended opcode fills bits 21..31, Reg1 goes in the RA field and Reg2
				// in RB; the target field stays cr0.
				uWord = InsertBits(uWord, uiOp, 21, 11);
				uWord = InsertBits(uWord, Reg1.Num, 11, 5);
				uWord = InsertBits(uWord, Reg2.Num, 16, 5);

				AppendInstruction(uWord);
			}
			else
			{
				// Otherwise reals use opcode 63 with extended opcode 0 (fcmpu), and integers use
				// opcode 31, where extended opcode 0 is cmp and 32 is cmpl.
				if (Adapter.IsReal(tcOperands))
				{
					uWord = InsertBits(0, 63, 0, 6);
				}
				else
				{
					uWord = InsertBits(0, 31, 0, 6);
				}

				uWord = InsertBits(uWord, Reg1.Num, 11, 5);
				uWord = InsertBits(uWord, Reg2.Num, 16, 5);

				if (!Adapter.IsSigned(tcOperands))
				{
					uWord = InsertBits(uWord, 32, 21, 10);	// no sign extension
				}
     
				AppendInstruction(uWord);
			}
   
			m_code.AppendEntry(new BranchInstruction(opCondition, bImmJump));
			m_code.UseLabel(stLabel);

			return true;
		}

		public bool CodeJump(Operator opCondition, TypeClass tcOperands, IRegister Reg, long l, string stLabel)
		{
			Int64Union u = new Int64Union();
			u.m_long = l;

			// Only 32-bit integers whose constant fits a 16-bit immediate are handled: 0..65535
			// when unsigned, -32768..32767 when signed. For example, 40000 passes as unsigned but
			// returns false as signed.
			if (Adapter.IsLType(tcOperands) || Adapter.IsString(tcOperands) || Adapter.IsReal(tcOperands))
			{
				// sorry to complicated to grab a WordRegister and do it by 16-bits imm compare commands
				return false;
			}
			Assert(Reg.Type == RegisterType.GPR, "Invalid register type");

			UNSIGNED uWord = 0;

			bool bSigned = Adapter.IsSigned(tcOperands);

			if (!bSigned)
			{
				if ((u.m_long > 65535) || (u.m_long < 0x00000000))
				{
					return false;
				}
			}

			if (bSigned)
			{
				if ((u.m_long > 32767) || (u.m_long < -32768))
				{
					return false;
				}
			}

			if(!bSigned)
			{
            // cmpli cr0, Reg, imm
				uWord = InsertBits(0, 10, 0, 6);
			}
			else
			{
            // cmpi cr0, Reg, imm
				uWord = InsertBits(0, 11, 0, 6);
			}

			uWord = InsertBits(uWord, Reg.Num, 11, 5);
			// The immediate field takes the low 16 bits of m_uint0.
			uWord = InsertBits(uWord, u.m_uint0, 16, 16);

			AppendInstruction(uWord);


			m_code.AppendEntry(new BranchInstruction(opCondition, false));
			m_code.UseLabel(stLabel);

			m_globaldatainfo.Invalidate(); 
			return true;
		}
		#endregion

		public IRiscOptions Options
		{
			get { return m_Options; }
		}

		public void CodeLoadAddress(IRegister RegBase, IRegister RegIndex, int nOffset, 
			IRegister RegDest, int nScale)
		{
			IRegister RegHelp = null;

			UNSIGNED uWord;

			// Computes RegDest = RegBase + RegIndex * nScale + nOffset. Only a scale above 1
			// shifts the index, so -1 or 1 leave it unscaled.
			if (nScale > 1)
			{
				// DataSize is > 1 → the index should be scaled
				// Scaling by 2 is accomplished by shifting the index 1 bit to the leftt
				// Scaling by 4 is accomplished by shifting left 2
				// Scaling by 8 is accomplished by shifting left 3

				Assert (RegIndex != null, "No index register");
				UNSIGNED uiShiftBits = 0;
				switch (nScale)
				{
					case 2 : uiShiftBits = 1; break;
					case 4 : uiShiftBits = 2; break;		
					case 8 : uiShiftBits = 3; break;
					default: Assert(false, "Unknown scale");break;
				}

				RegHelp = AllocateRegister(TypeClass.DINT);
				// Generate: rlwinm rRegHelp,rRegIndex,nShiftBits,0,31-nShiftBits
				uWord = InsertBits(0, 21, 0, 6);
				uWord = InsertBits(uWord, RegIndex.Num, 6, 5);
				uWord = InsertBits(uWord, RegHelp.Num, 11, 5);
				// For nScale 4: shift 2, mask 0..29, which is a left shift by 2 that clears the
				// two bits rotated in from the top.
				uWord = InsertBits(uWord, uiShiftBits, 16, 5);
				uWord = InsertBits(uWord, 0, 21, 5);
				uWord = InsertBits(uWord, (31 - uiShiftBits), 26, 5);
				AppendInstruction(uWord);

				RegIndex = RegHelp;
			}

			// After the index is added, RegDest becomes the base for the offset step.
			if (RegIndex != null)
			{
				CodeOperator(Operator.Plus, TypeClass.DINT, RegBase, RegIndex, ref RegDest);
				RegBase = RegDest;
			}

			if (RegHelp != null)
			{
				FreeRegister(RegHelp);
			}

			// Nothing is emitted when the offset is zero and the result is already in RegDest. An
			// offset rejected by FitsInShort goes through a temporary register and an add; any
			// other uses addi (opcode 14) with RT = RegDest and RA = RegBase.
			if ((nOffset != 0) || (RegBase != RegDest))
			{	// if offset is zero, then RegBase must != RegDest
				if (!FitsInShort(nOffset))
				{	// d = a + uiOffset 
					IRegister Reg = AllocateRegister(TypeClass.DINT);

					CodeLoadConstant((UNSIGNED)nOffset, Reg, false, -1);
					CodeOperator(Operator.Plus, TypeClass.DINT, RegBase, Reg, ref RegDest);

					FreeRegister(Reg);
				}
				else
				{  
					// d = a + uiOffset 
					uWord = InsertBits(0, 14, 0, 6);
					uWord = InsertBits(uWord, RegDest.Num, 6, 5);
					uWord = InsertBits(uWord, RegBase.Num, 11, 5);
					uWord = InsertBits(uWord, (UNSIGNED)nOffset, 16, 16);
					AppendInstruction(uWord);
				}
			}
		}
	}
}
