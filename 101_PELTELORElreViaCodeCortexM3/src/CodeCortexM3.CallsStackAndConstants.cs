/*
 * Emits Cortex-M3 machine code for several jobs: subroutine calls, register moves, bit access
 * inside registers, stack adjustment, conditional assignment, and loading integer, real, address
 * and string constants. CodeCall brackets an external call with save and restore code:
 * caller-saved registers and a range of FPU registers, an optional exception marker on the stack,
 * and the parameter register R_PRM, which carries the stack pointer. Real and address constants
 * are placed in a pair of pending tables, _constantTableOld and _constantTableNew; each load
 * instruction is linked to its table entry so the PC-relative offset can be resolved later.
 * CodeGenerateAbsoluteCallRelocation sets _bDoDirectCall, which changes how the next CodeCall
 * emits its call.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeCortexM3 {
	public partial class CodeCortexM3 : 
		IRiscBackEnd6, 
		IRiscBackEnd5,
		IRiscBackEnd4,
		IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, IRiscBackEndDirectCall, ICodeRelocater2, ICodeRelocater, IRiscBackEndExceptionInfo
	{

		/// <summary>
		/// For external calls, everything pushed before the call is popped afterwards in reverse
		/// order: exception marker, then FPU range, then the integer list, then R_PRM. The
		/// stack-size record from RecordCodegenStack goes back to its starting value. The version
		/// flags pick how R_PRM is kept alive while it carries the stack pointer.
		/// </summary>
		public void CodeCall( IRegister RegAddressParam, bool bExternal, bool bGenerateExceptionInfo )
		{
			// 0xFFFFFFFF means no FPU register was found to need saving. Later code tests for this
			// value to skip the FPU push and pop.
			uint uiFPUReg_1 = 0xFFFFFFFF;
			uint uiFPUReg_N = 0xFFFFFFFF;
			uint uiFPURegCount = 0;
			IRegister RegAddress = RegAddressParam;
			IRegister RegPRM = null;
			if ( bExternal ) {
				uint uiParamCount = 0;
				if ( bVersionGreaterEqualV35100 ) {
					// From this version on, a live R_PRM is copied into a fresh register instead
					// of being pushed. If the call address was in R_PRM, it is then read from that
					// copy.
					if ( R_PRM.Usage > 0 ) {
						RegPRM = AllocateRegister( TypeClass.DWORD );
						CodeMove( R_PRM, RegPRM );
						R_PRM.Free();

						if ( RegAddressParam == R_PRM ) {
							RegAddress = RegPRM;
						}
					}
				} else {
					// In older versions, an address held in R_PRM is moved out of the way.
					// Otherwise a live R_PRM is pushed, which counts as one 4-byte word for the
					// alignment parity below.
					if ( RegAddressParam == R_PRM && bVersionGreaterEqualV34200 ) {
						RegAddress = AllocateRegister( TypeClass.DWORD );
						CodeMove( RegAddressParam, RegAddress );
					} else if ( R_PRM.Usage > 0 ) {
						CodePush( R_PRM );
						RecordCodegenStack( 4 );
						uiParamCount++;
					}
				}

				// R_PRM receives the stack pointer as it is before the registers below are pushed.
				CodeMove( R_SP, R_PRM );

				ArrayList regs = m_RegMan.GetRegisterList( RegisterType.Integer );
				_regList.Clear();
				foreach ( IRegister reg in regs ) {
					// R_PRM is left out of this list, because it is handled separately above and
					// its value is now the stack pointer.
					if ( reg != R_PRM && reg.Usage > 0 && !IsCalleeSavedRegister( reg ) ) {
						_regList.Add( reg );
					}
				}
				if ( !IsCalleeSavedRegister( R_FP ) )
					_regList.Add( R_FP );
				if ( !IsCalleeSavedRegister( R_GP ) )
					_regList.Add( R_GP );
				if ( !IsCalleeSavedRegister( R_BP ) )
					_regList.Add( R_BP );

				// save instance pointer register
				if ( m_bInstancePointerUsed && !IsCalleeSavedRegister( R_IP ) ) {
					_regList.Add( R_IP );
				}

				// The count of 4-byte words pushed so far, used only to decide alignment padding.
				uiParamCount += (uint)_regList.Count;

				if ( bFPU( TypeClass.REAL ) || bFPU( TypeClass.LREAL ) ) {
					ArrayList fpuregs = m_RegMan.GetRegisterList( RegisterType.Real );

					foreach ( IRegister reg in fpuregs ) {
						if ( reg.Usage > 0 && !IsCalleeSavedRegister( reg ) ) {
							// Records the first and last used caller-saved FPU register. The whole
							// range between them is saved, including unused ones. Example: used
							// registers 3, 4 and 7 give a first of 3, a last of 7 and a count of
							// 5.
							if ( uiFPUReg_1 == 0xFFFFFFFF ) {
								uiFPUReg_1 = reg.Num;
							}
							uiFPUReg_N = reg.Num;
						}
					}

					// With the newer version, the count stays 0 when no FPU register is in use.
					// The older path computes 0xFFFFFFFF − 0xFFFFFFFF + 1 = 1.
					if ( bVersionGreaterEqualV35120 ) {
						if ( uiFPUReg_1 != 0xFFFFFFFF ) {
							uiFPURegCount = uiFPUReg_N - uiFPUReg_1 + 1;
						}
					} else {
						uiFPURegCount = uiFPUReg_N - uiFPUReg_1 + 1;
					}

					// If the list yields a first number above the last, the full range 0 to 31,
					// that is 32 registers, is saved instead.
					if ( uiFPUReg_1 > uiFPUReg_N ) {
						uiFPUReg_1 = 0;
						uiFPUReg_N = 31;
						uiFPURegCount = 32;
					}

					uiParamCount += uiFPURegCount;
				}

				// With alignment above 4 bytes, an odd word count gets one extra word by pushing
				// R_PRM as padding. Example: 3 integer registers and no FPU gives 3 words, which
				// becomes 4 words (16 bytes).
				if ( m_nStackAlignment > 4 && uiParamCount % 2 != 0 ) {
					_regList.Add( R_PRM );
				}

				// push all registers used
				if ( _regList.Count > 0 ) {
					// The 16-bit encoder is tried first; the 32-bit push is used only when it
					// cannot encode the list.
					if ( !m_16Bit.CodePush( _regList.ToArray() ) ) {
						AppendInstruction( MakePush( _regList.ToArray() ) );
					}

					RecordCodegenStack( _regList.Count * 4 );
				}


				if ( uiFPUReg_1 != 0xFFFFFFFF ) {
					AppendInstruction( GetPushPopFPURegs( true, R_SP, uiFPUReg_1, uiFPURegCount ) );
				}

				if ( bGenerateExceptionInfo ) {
					// special info for e.g. exception handling on the stack
					CodePush( R_FP );
					// R_FP's original value is pushed first and the marker second. Popping twice
					// after the call therefore ends with R_FP holding its original value.
					CodeLoadConstant( CodegeneratorConstants.STACKMARKER32, TypeClass.DWORD, R_FP );
					CodePush( R_FP );
					RecordCodegenStack( 8 );

					// set inital frame
					CodeLoadConstant( 0, TypeClass.DWORD, R_FP );
				}
			}

			// call subroutine
			if ( !_bDoDirectCall ) {
				// Unless a direct call was prepared, the address register first goes through
				// CodeOperatorConst with Operator.Call and the constant 1. The flag is then reset
				// so it affects only one call.
				CodeOperatorConst( Operator.Call, TypeClass.DWORD, RegAddress, 1, ref RegAddress, false );
			}
			_bDoDirectCall = false;

			{
				// A 16-bit call-through-register instruction, with the address register number
				// written into bits 3 to 6.
				uint uiCallRegisterInstruction = 0x4780;
				BitHelper.SetBits( ref uiCallRegisterInstruction, 3, 4, RegAddress.Num );
				AppendInstruction( new Instruction16( (ushort)uiCallRegisterInstruction ) );
			}

			// The call ran unknown code, so the cached global-data information is dropped.
			m_globaldatainfo.Invalidate();

			if ( bExternal ) {
				if ( bGenerateExceptionInfo ) {
					// The first pop takes the marker back off the stack; the second restores the
					// R_FP saved before it.
					CodePop( R_FP );
					CodePop( R_FP );
					RecordCodegenStack( -8 );
				}

				if ( uiFPUReg_1 != 0xFFFFFFFF ) {
					AppendInstruction( GetPushPopFPURegs( false, R_SP, uiFPUReg_1, uiFPURegCount ) );
				}

				if ( _regList.Count > 0 ) {
					if ( !m_16Bit.CodePop( _regList.ToArray() ) ) {
						AppendInstruction( MakePop( _regList.ToArray() ) );
					}
					RecordCodegenStack( -( _regList.Count * 4 ) );
				}

				if ( bVersionGreaterEqualV35100 ) {
					// R_PRM is marked as used again and gets its saved value back, unless it held
					// the call address. The temporary copy is then released.
					if ( RegPRM != null ) {
						R_PRM.Use();

						if ( RegAddressParam != R_PRM ) {
							CodeMove( RegPRM, R_PRM );
						}

						FreeRegister( RegPRM );
					}
				} else {
					// Returns early, before the R_PRM pop, because in this case R_PRM was never
					// pushed.
					if ( RegAddressParam == R_PRM && bVersionGreaterEqualV34200 ) {
						FreeRegister( RegAddress );
						return;
					}

					if ( R_PRM.Usage > 0 ) {
						CodePop( R_PRM );
						RecordCodegenStack( -4 );
					}
				}
			}
		}

		/// <summary>
		/// Moving a register onto itself emits nothing. Mixing a real register with an integer
		/// register fails the assertion.
		/// </summary>
		public void CodeMove(IRegister RegSource, Core.LanguageModel.IRegister RegDest)
		{
			if (RegDest == RegSource) return;

			if (RegSource.Type == RegisterType.Real && RegDest.Type == RegisterType.Real) {
				
				uint uiInstruction = 0xE0000000;
				
				BitHelper.SetBits(ref uiInstruction, 24, 4, 14);
				
				SetPQRS(ref uiInstruction, 15);
				
				BitHelper.SetBit(ref uiInstruction, 7, false);
				BitHelper.SetBits(ref uiInstruction, 16, 4, 0);
								
				// A partner register marks a double-precision value. The source and destination
				// must both have one or both lack one.
				if (RegSource.PartnerReg != null) {
					Assert(RegDest.PartnerReg != null, "Incompatible register type");
					
					SetPrecision(ref uiInstruction, TypeClass.LREAL);
					
					SetFPUReg(ref uiInstruction, RegDest, TypeClass.LREAL, FPURegister.Fd);
					SetFPUReg(ref uiInstruction, RegSource, TypeClass.LREAL, FPURegister.Fm);
				} else {
					SetPrecision(ref uiInstruction, TypeClass.REAL);
					
					SetFPUReg(ref uiInstruction, RegDest, TypeClass.REAL, FPURegister.Fd);
					SetFPUReg(ref uiInstruction, RegSource, TypeClass.REAL, FPURegister.Fm);
				}
				
				AppendInstruction( uiInstruction);
				
				return;
			}

			if ( RegSource.Type == RegisterType.Integer && RegDest.Type == RegisterType.Integer ) {
				// 64-bit integer values live in register pairs, so the partner registers are moved
				// as a second step.
				m_16Bit.CodeMove( RegSource, RegDest );
				if ( RegSource.PartnerReg != null ) {
					Assert( RegDest.PartnerReg != null, "Incompatible register type" );
					m_16Bit.CodeMove( RegSource.PartnerReg, RegDest.PartnerReg );
				}
			}
			else {
				Assert( false, "Incompatible register type" );
			}
		}

		public void CodeIncrement( Core.LanguageModel.IRegister Reg, byte byCount)
		{
			CodeOperatorConst( Core.LanguageModel.Operator.Add, TypeClass.DWORD, Reg, byCount, ref Reg, false );
		}

		public void CodeStringCopy(IRegister RegSrc, IRegister RegDest, uint uiSize, TypeClass tc)
		{
			FrontEnd.CodeStringCopy(RegSrc, RegDest, uiSize, tc);
		}

		public void CodeMemcopy(IRegister RegSrc, IRegister RegDest, uint count)
		{
			FrontEnd.CodeMemcopy(RegSrc, RegDest, count);
		}

		public bool HasDirectAccess(TypeClass tc, Core.LanguageModel.Access access)
		{
			return false;
		}

		/// <summary>
		/// Bit numbers 0 to 63 are accepted. Bits 32 to 63 go to the partner register of the pair.
		/// </summary>
		public void CodeRegisterBitAccess(IRegister RegSrc, IRegister RegDest, Core.LanguageModel.Access access, int nBitNr)
		{
			Assert( nBitNr < 64 && nBitNr >= 0, "Bit number > 64" );
			if ( nBitNr > 31 ) {
				// Set second register of register pair
				if ( access == Core.LanguageModel.Access.Read ) {
					Assert( RegSrc.PartnerReg != null, "Register not allocated" );
					// Only the register actually accessed is switched to its partner. For Set and
					// Reset, RegSrc stays the original register because it only serves as the jump
					// condition.
					RegSrc = RegSrc.PartnerReg;
				}
				else {
					Assert( RegDest.PartnerReg != null, "Register not allocated" );
					RegDest = RegDest.PartnerReg;
				}
				// Example: bit 40 becomes bit 8 of the partner register.
				nBitNr -= 32;
			}

			string strLabel;
			IRegister RegTemp;

			switch( access ) {
				case Core.LanguageModel.Access.Read:
					CodeBitFieldExtract( RegSrc, RegDest, (uint)nBitNr, 1 );
					break;

				case Core.LanguageModel.Access.Write:
				case Core.LanguageModel.Access.Set:
				case Core.LanguageModel.Access.Reset:
					switch( access ) {
						case Core.LanguageModel.Access.Set:
						case Core.LanguageModel.Access.Reset:

							strLabel = Adapter.MakeUniqueLabel("__SetResetLabel__");

							// RegSrc decides whether to branch past the insertion, so the bit is
							// changed only on the path that falls through to it.
							CodeJump(RegSrc, strLabel, true, false);
							
							RegTemp = AllocateRegister(TypeClass.DWORD);

							if(access == Core.LanguageModel.Access.Set) {
								CodeLoadConstant(1, TypeClass.DWORD, RegTemp);
								CodeBitFieldInsert(RegTemp, RegDest, (uint)nBitNr, 1);
							}
							else if (access == Core.LanguageModel.Access.Reset) {
								CodeLoadConstant(0, TypeClass.DWORD, RegTemp);
								CodeBitFieldInsert(RegTemp, RegDest, (uint)nBitNr, 1);
							}
							else {
								Assert(false, "Invalid bit access");
							}

							DefineLabel(strLabel, false);

							FreeRegister(RegTemp);

							break;

						case Core.LanguageModel.Access.Write:

							// Copies one bit from RegSrc into bit nBitNr of RegDest.
							CodeBitFieldInsert( RegSrc, RegDest, (uint)nBitNr, 1 );

							break;
					}

					break;
			}
		}

		public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Core.LanguageModel.Access access, int nBitNr, TypeClass tc)
		{
			Assert(false, "No direct memory access possible");
		}

		public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Core.LanguageModel.Access access, int nBitNr)
		{
			Assert(false, "Use of obsolete function CodeMemoryBitAccess");
		}

		public void CodeAllocateStack(int nSize)
		{
			CodeAllocateStack( nSize, null );
		}

		/// <summary>
		/// Sizes must be positive multiples of 4; a size of 0 emits nothing. An immediate subtract
		/// is tried first. If CodeOperatorConst reports failure, the size is loaded into the
		/// caller's register, or into a temporary that is freed again here.
		/// </summary>
		public void CodeAllocateStack( int nSize, IRegister reg )
		{
			if ( nSize == 0 ) {
				return;
			}

			Assert( nSize > 0 && nSize % 4 == 0, "Invalid stack size" );

			if ( CodeOperatorConst( Operator.Sub, TypeClass.DWORD, R_SP, nSize, ref R_SP, false ) ) {
				return;
			}

			IRegister RegWork = reg;
			if ( reg == null ) {
				RegWork = AllocateRegister(TypeClass.DWORD);
			}

			CodeLoadConstant((uint)nSize, TypeClass.DWORD, RegWork);
			CodeOperator(Operator.Sub, TypeClass.DWORD, R_SP, RegWork, ref R_SP);

			if ( reg == null ) {
				FreeRegister(RegWork);
			}
		}

		public void CodeFreeStack(int nSize)
		{
			CodeFreeStack( nSize, null );
		}

		/// <summary>
		/// Mirrors CodeAllocateStack, adding the size back to R_SP.
		/// </summary>
		public void CodeFreeStack( int nSize, IRegister reg )
		{
			if ( nSize == 0 ) {
				return;
			}

			Assert( nSize > 0 && nSize % 4 == 0, "Invalid stack size" );

			if ( CodeOperatorConst( Operator.Add, TypeClass.DWORD, R_SP, nSize, ref R_SP, false ) ) {
				return;
			}

			IRegister RegWork = reg;
			if ( reg == null ) {
				RegWork = AllocateRegister(TypeClass.DWORD);
			}

			CodeLoadConstant((uint)nSize, TypeClass.DWORD, RegWork);
			CodeOperator(Operator.Add, TypeClass.DWORD, R_SP, RegWork, ref R_SP);

			if ( reg == null ) {
				FreeRegister(RegWork);
			}
		}

		/// <summary>
		/// The low 16 bits are loaded with a 16-bit instruction when possible, otherwise with a
		/// 32-bit one. A second 32-bit instruction carrying the upper 16 bits follows only when
		/// they are nonzero. Example: 0x12345678 loads 0x5678 then 0x1234; 0x42 needs only the
		/// first step.
		/// </summary>
		void CodeLoadConstant( uint ui, IRegister RegDest )
		{
			if ( !m_16Bit.CodeLoadConstant( (ushort)ui, RegDest ) ) {
				uint uiInstruction = 0xF2400000;
				SetRegD( ref uiInstruction, RegDest );
				SetImm16( ref uiInstruction, (ushort)ui );
				AppendInstruction( uiInstruction);
			}

			ui >>= 16;
			if ( ui != 0 ) {
				uint uiInstruction = 0xF2C00000;
				SetRegD( ref uiInstruction, RegDest );
				SetImm16( ref uiInstruction, (ushort)ui );
				AppendInstruction( uiInstruction);
			}
		}

		/// <summary>
		/// Afterwards RegDest holds Reg1 or Reg2, depending on cond. CheckConstantTable reserves
		/// the exact byte count of the sequence, 2 bytes per 16-bit instruction, so a constant
		/// table is never inserted between the conditional prefix and the moves it governs.
		/// </summary>
		void CodeAssignCondition(Condition cond, IRegister Reg1, IRegister Reg2, IRegister RegDest)
		{
			// RegDest already holds Reg1. The prefix therefore uses the negated condition and
			// covers one move of Reg2 (mask bits 0–3 set to 8).
			if ( Reg1 == RegDest ) {
				CheckConstantTable(4);
				ushort uiCondition = 0xBF00;
				m_16Bit.SetBits(ref uiCondition, 4, 4, (uint)NegateCondition(cond));
				m_16Bit.SetBits(ref uiCondition, 0, 4, 8);
				AppendInstruction( new Instruction16(uiCondition));
					
				ushort uiSelect = 0x4600;
				m_16Bit.SetBits(ref uiSelect, 3, 4, Reg2.Num);
				// The destination register number is split: its low 3 bits go into bits 0 to 2 and
				// its bit 3 into bit 7. Example: register 9 gives 1 in bits 0 to 2 with bit 7 set.
				m_16Bit.SetBits(ref uiSelect, 0, 3, RegDest.Num & 7);
				m_16Bit.SetBit(ref uiSelect, 7, (RegDest.Num & 8) != 0);
				AppendInstruction( new Instruction16(uiSelect));

				return;
			}

			if ( Reg2 == RegDest ) {
				CheckConstantTable(4);
				ushort uiCondition = 0xBF00;
				m_16Bit.SetBits(ref uiCondition, 4, 4, (uint)cond);
				m_16Bit.SetBits(ref uiCondition, 0, 4, 8);
				AppendInstruction( new Instruction16(uiCondition));
					
				ushort uiSelect = 0x4600;
				m_16Bit.SetBits(ref uiSelect, 3, 4, Reg1.Num);
				m_16Bit.SetBits(ref uiSelect, 0, 3, RegDest.Num & 7);
				m_16Bit.SetBit(ref uiSelect, 7, (RegDest.Num & 8) != 0);
				AppendInstruction( new Instruction16(uiSelect));

				return;
			}

			CheckConstantTable(6);

			ushort uiCondition2 = 0xBF00;
			m_16Bit.SetBits(ref uiCondition2, 4, 4, (uint)cond);
			// Mask bit 3 is set or cleared by whether cond includes all bits of Condition.NE. The
			// two moves that follow load Reg1 and then Reg2 into RegDest. CodeIfThen builds the
			// same prefix.
			ushort uiIT = 4;
			bool bSet = ( ( cond & Condition.NE ) == Condition.NE );
			m_16Bit.SetBit(ref uiIT, 3, !bSet);
            m_16Bit.SetBits(ref uiCondition2, 0, 4, uiIT);
			AppendInstruction( new Instruction16(uiCondition2));

			ushort uiSelect2 = 0x4600;
			m_16Bit.SetBits(ref uiSelect2, 3, 4, Reg1.Num);
			m_16Bit.SetBits(ref uiSelect2, 0, 3, RegDest.Num & 7);
			m_16Bit.SetBit(ref uiSelect2, 7, (RegDest.Num & 8) != 0);
			AppendInstruction( new Instruction16(uiSelect2));

			ushort uiSelect3 = 0x4600;
			m_16Bit.SetBits(ref uiSelect3, 3, 4, Reg2.Num);
			m_16Bit.SetBits(ref uiSelect3, 0, 3, RegDest.Num & 7);
			m_16Bit.SetBit(ref uiSelect3, 7, (RegDest.Num & 8) != 0);
			AppendInstruction( new Instruction16(uiSelect3));
		}

		void CodeIfThen(Condition cond)
		{
			ushort usCondition = 0xBF00;
			m_16Bit.SetBits(ref usCondition, 4, 4, (uint)cond);
			ushort uiIT = 4;
			bool bSet = ( ( cond & Condition.NE ) == Condition.NE );
			m_16Bit.SetBit(ref uiIT, 3, !bSet);
			m_16Bit.SetBits(ref usCondition, 0, 4, uiIT);
			AppendInstruction( new Instruction16(usCondition));
		}

		void CodeAssignCondition(Condition cond, IRegister RegDest)
		{
 			// Reserves 10 bytes: the 2-byte prefix plus two loads, each at most 4 bytes when the
 			// 16-bit form is not possible.
 			CheckConstantTable(10);

			CodeIfThen(cond);
			
			// Loads 1 into RegDest and then 0, the two moves governed by the prefix.
			if ( !m_16Bit.CodeLoadConstant( 1, RegDest ) ) {
				uint uiInstruction1 = 0xF2400000;
				SetRegD( ref uiInstruction1, RegDest );
				SetImm16( ref uiInstruction1, 1 );
				AppendInstruction( uiInstruction1 );
			}

			if ( !m_16Bit.CodeLoadConstant( 0, RegDest ) ) {
				uint uiInstruction2 = 0xF2400000;
				SetRegD( ref uiInstruction2, RegDest );
				SetImm16( ref uiInstruction2, 0 );
				AppendInstruction( uiInstruction2 );
			}
		}

		public void CodeLoadConstant(long l, TypeClass tc, IRegister RegDest)
		{
			Assert( Adapter.IsScalar( tc ), "Unknown constant type" );

			// Real constants go to the FPU constant pool only when the type is handled by the FPU.
			// Otherwise their bit pattern is loaded as an integer.
			if ( Adapter.IsReal( tc ) && bFPU( tc ) ) {
				Int64Union union = new Int64Union();
				union.m_long = l;
				CodeLoadFPUConstant( tc, union, RegDest );
				return;
			}

			ulong ul = (ulong)l;

			CodeLoadConstant( (uint)ul, RegDest );
			// For L-types the high 32 bits go to the partner register. Example: 0x0000000100000002
			// puts 2 in RegDest and 1 in its partner.
			if ( Adapter.IsLType( tc ) ) {
				CodeLoadConstant( (uint)( ul >> 32 ), RegDest.PartnerReg );
			}
		}

		void CodeLoadFPUConstant( TypeClass tc, Int64Union union, IRegister RegDest )
		{
			Assert( bFPU( tc ), "No REAL constant" );
			Assert( RegDest.Type == RegisterType.Real, "Invalid register type" );

			int size = Adapter.GetTypeSize( tc );

			ConstantType nType = ConstantType.Real;
			if ( tc == TypeClass.LREAL ) {
				nType = ConstantType.LReal;
			}

			if ( _constantTableNew != null ) {
				// test wether is is adequate to load from actual constanttable which is appended at the end of a execute( thread ) or POE syncronous part( task/poe ) call
				if ( !BranchInstruction16.IsAdequateDistance( Condition.AL, (int)(_constantTableNew.CodeSize + size) ) ) {
					CheckConstantTable( uint.MaxValue );
				}

				// check wether instruction + constant fits into the old table
				CheckConstantTable( (uint)(4 + size) );
			}

			// The load is emitted with PC-relative offset 0. The attached table entry (inst.cte)
			// is what ties it to the constant's final location.
			uint uiInstruction = GetFPULoadStore( true, tc, R_PC, 0, RegDest );
			Instruction32 inst = AppendInstruction( uiInstruction);

			ConstantTableEntry cte;
			// Reuses an equal constant still reachable in the old table, then in the new one,
			// before adding a new entry.
			if ( _constantTableOld != null ) {
				cte = _constantTableOld.FindRealEntry( union.m_ulong, tc, ( (IRiscCompiledCode)m_code ).CurrentOffset );
				if ( cte != null ) {
					inst.cte = cte;
					return;
				}
			}

			if ( _constantTableNew != null ) {
				cte = _constantTableNew.FindRealEntry( union.m_ulong, tc, ( (IRiscCompiledCode)m_code ).CurrentOffset );
				if ( cte == null ) {
					if ( !_constantTableNew.ContainsReal ) {
						// When the first real is added to a table, the table's start is pulled
						// down to CurrentOffset + MAX_PCFPUOFFSET − 10 if it lies further away.
						uint uiPCMaximalCodeOffset = ( (IRiscCompiledCode)m_code ).CurrentOffset + MAX_PCFPUOFFSET - 10;
						Assert( _constantTableNew.StartAddress > ( (IRiscCompiledCode)m_code ).CurrentOffset + size, "Invalid constant table" );
						if ( _constantTableNew.StartAddress > uiPCMaximalCodeOffset ) {
							_constantTableNew.StartAddress = uiPCMaximalCodeOffset;
						}
					}
					cte = new ConstantTableEntry( (ulong)union.m_ulong, -1, -1, nType );
					_constantTableNew.AddConstant( cte );
				}
				inst.cte = cte;
				return;
			}

			// _constantTableNew is null here, so this assignment also clears _constantTableOld
			// before a new table is started with this constant.
			_constantTableOld = _constantTableNew;
			uint uiPCMaximalCodeOffset2 = ( (IRiscCompiledCode)m_code ).CurrentOffset + MAX_PCFPUOFFSET - 10;
			_constantTableNew = new ConstantTable( uiPCMaximalCodeOffset2 );
			cte = new ConstantTableEntry( (ulong)union.m_ulong, -1, -1, nType );
			_constantTableNew.AddConstant( cte );
			inst.cte = cte;
		}

		ConstantTableEntry CodeLoadAddressConstant( uint uiAddress, IRegister RegDest, int iArea, int nSignatureIdReloc, ref int nOffset )
		{
			// A signature relocation requires area −1; a plain address requires an area of 0 or
			// higher.
			if ( nSignatureIdReloc >= 0 ) {
				Assert( iArea == -1, "Invalid area" );
			}
			else {
				Assert( iArea >= 0, "Invalid area" );
			}

			// FindAddress may change nOffset through ref, so the initial value is restored after
			// each failed lookup.
			int nInitialOffset = nOffset;

			if ( _constantTableNew != null ) {
				// test wether is is adequate to load from actual constanttable which is appended at the end of a execute( thread ) or POE syncronous part( task/poe ) call
				if ( !BranchInstruction16.IsAdequateDistance( Condition.AL, (int)_constantTableNew.CodeSize + 4 ) ) {
					CheckConstantTable( uint.MaxValue );
				}

				// check wether instruction + constant fits into the actual table
				CheckConstantTable( 8 );
			}

			// A 32-bit PC-relative load into RegDest; its entry is resolved through inst.cte.
			uint uiInstruction = 0xF85F0000;
			SetRegT( ref uiInstruction, RegDest );
	
			Instruction32 inst = AppendInstruction( uiInstruction);

			if ( _constantTableOld != null ) {
				ConstantTableEntry cte = _constantTableOld.FindAddress( uiAddress, iArea, nSignatureIdReloc, ( (IRiscCompiledCode)m_code ).CurrentOffset, ref nOffset );
				if ( cte != null ) {
					inst.cte = cte;
					return cte;
				}
			}

			nOffset = nInitialOffset;

			if ( _constantTableNew != null ) {
				ConstantTableEntry cte = _constantTableNew.FindAddress( uiAddress, iArea, nSignatureIdReloc, ( (IRiscCompiledCode)m_code ).CurrentOffset, ref nOffset );
				if ( cte == null ) {
					if ( nSignatureIdReloc >= 0 ) {
						cte = new ConstantTableEntry( (ulong)uiAddress, iArea, nSignatureIdReloc, ConstantType.SignatureAddress );
					}
					else {
						cte = new ConstantTableEntry( (ulong)uiAddress, iArea, nSignatureIdReloc, ConstantType.Address );
					}
					_constantTableNew.AddConstant( cte );
				}
				inst.cte = cte;
				return cte;
			}

			nOffset = nInitialOffset;

			// Because _constantTableNew is null on this path, _constantTableOld becomes null as
			// well. A new table reachable within MAX_PCOFFSET − 10 bytes is then started.
			_constantTableOld = _constantTableNew;
			uint uiPCMaximalCodeOffset = ( (IRiscCompiledCode)m_code ).CurrentOffset + MAX_PCOFFSET - 10;
			_constantTableNew = new ConstantTable( uiPCMaximalCodeOffset );

			ConstantType nType = ConstantType.Address;
			if ( nSignatureIdReloc >= 0 ) {
				nType = ConstantType.SignatureAddress;
			}

			ConstantTableEntry cte2 = new ConstantTableEntry( (ulong)uiAddress, iArea, nSignatureIdReloc, nType );	
			_constantTableNew.AddConstant( cte2 );
			inst.cte = cte2;
			return cte2;
		}

		// (uint)1 is a dummy address as a placeholder for an address that will be relocated
		public void CodeGenerateAbsoluteCallRelocation( IRegister RegDest, int nSignatureId )
		{
			int nOffset = 0;
			// Area −1 plus a signature id makes the entry a SignatureAddress. The flag then makes
			// the next CodeCall skip its Operator.Call step.
			CodeLoadAddressConstant( (uint)1, RegDest, -1, nSignatureId, ref nOffset );
			_bDoDirectCall = true;
		}
		
		/// <summary>
		/// R_LR is saved in a temporary register because the branch below overwrites it; it is
		/// restored at the end. STRING is encoded with Encoding.Default and every other type with
		/// Encoding.Unicode.
		/// </summary>
		public void CodeLoadConstant(string st, TypeClass tc, IRegister RegDest)
		{
			IRegister RegTemp = AllocateRegister(TypeClass.DWORD);
			CodeMove( R_LR, RegTemp);
			
			StringConstantEntry pStringConstantEntry = null;
			if ( tc == TypeClass.STRING ) {
				pStringConstantEntry = new StringConstantEntry( st, Encoding.Default );
			}
			else {
				// WSTRING is WORD based 
				pStringConstantEntry = new StringConstantEntry( st, Encoding.Unicode );
			}

			// Reserves the string bytes plus 16 bytes for the surrounding instructions, so no
			// constant table lands between the branch and the data.
			CheckConstantTable( pStringConstantEntry.CodeSize + 16 );

			// Branches over the inline string data that is appended right after this instruction.
			AppendInstruction( MakeBranchInstruction( Condition.AL, (int)pStringConstantEntry.CodeSize, true ) );
			( (IRiscCompiledCode)m_code ).AppendEntry(pStringConstantEntry);
			
			// RegDest is taken as R_LR minus 1, the value left by the branch just before the
			// inline data.
			CodeOperatorConst( Operator.Sub, TypeClass.DINT, R_LR, 1, ref RegDest, false );
			
			CodeMove( RegTemp, R_LR);
			
			FreeRegister(RegTemp);
		}

	}
}
