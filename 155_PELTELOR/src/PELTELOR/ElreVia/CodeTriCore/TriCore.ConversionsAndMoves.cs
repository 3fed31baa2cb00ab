#define DEBUG

namespace PELTELOR.ElreVia.CodeTriCore
{
using System;
using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

public partial class TriCore : IRiscBackEnd6 // 6 because of StackPointer
{
	public IRegister CodeConvert(IRegister RegSrc, TypeClass tcFrom, TypeClass tcTo, bool bImplicit) // for typecast generation
	{
		// same type
		if (tcFrom == tcTo)
			return RegSrc;
		// bool <-> bit
		if (tcFrom == TypeClass.Bool && tcTo == TypeClass.Bit)
			return RegSrc;
		if (tcFrom == TypeClass.Bit && tcTo == TypeClass.Bool)
			return RegSrc;
		// ltype -> ltype
		if (Adapter.IsLType(tcFrom) && Adapter.IsLType(tcTo))
			return RegSrc;
		// float -> float
		if (Adapter.IsReal(tcFrom) && Adapter.IsReal(tcTo))
			return RegSrc;

		// 64-bit floats are LTypes that are also real. Any conversion touching them is rejected
		// below.
		bool bFromLFloat = Adapter.IsReal(tcFrom) && Adapter.IsLType(tcFrom);
		bool bToLFloat = Adapter.IsReal(tcTo) && Adapter.IsLType(tcTo);

		// Without an FPU no real type is allowed at all. With an FPU only 32-bit real is allowed.
		if (!FPU)
			Assert(!Adapter.IsReal(tcFrom) && !Adapter.IsReal(tcTo), "real conversion type is not supported (CodeConvert)");
		else
			Assert(!bFromLFloat && !bToLFloat, "lreal conversion type is not supported (CodeConvert)");

		Assert(Adapter.IsScalar(tcFrom) && Adapter.IsScalar(tcTo), "only scalar conversion types are supported (CodeConvert)");

		Assert(!Adapter.IsString(tcFrom) && !Adapter.IsString(tcTo), "string conversion type is not supported (CodeConvert)");

		// switch to target type
		if (Adapter.IsLType(tcTo))
		{
			// Signed sources are not widened to 64 bits here. The assert fires and RegSrc comes
			// back unchanged.
			if (Adapter.IsSigned(tcFrom))
			{
				// conversion should be done externally. See issue 7013
				Assert(false, "conversion must be done externally (CodeConvert)");
				return RegSrc;
			}
			
			// unsigned 32-bit
			// invariant: RegSrc contains value, higher part is undefined
			if (RegSrc.Num % 2 == 0) // RegSrc is even register: d2, d4, d6, ...
			{
				// RegSrc can't be disassembled even -> we need to find another register
				IRegister RegDataEven = AllocateRegister(TypeClass.DWord);
				// An even source can only be the low half of a pair whose high half is register
				// Num+1. If the allocator happened to return exactly that register, the pair is
				// built in place and no move is needed.
				if (RegDataEven.Num == RegSrc.Num + 1)
				{	// we are lucky: register next to RegSrc is allocated
					// build register pair RegSrc, RegDataEven
					RegSrc.PartnerReg = RegDataEven;
					// The high half is cleared so the unsigned 32-bit value is zero-extended to 64
					// bits.
					CodeClearRegister(RegDataEven);
					return RegSrc;
				}
				else
				{	/* we are not as lucky. This branch means: RegDataEven (odd!) is unusable
					 * actually it does not make sense to allocate something, but the STX documentation
					 * distinguishes between "use available 'odd' register" or "not available" which would
					 * raise exceptions (stx doc, CLRDST p. 61)
					 */
					FreeRegister(RegDataEven);
					// allocate new reg pair
					IRegister RegNew = AllocateRegister(tcTo);
					// move RegSrc to RegNew
					CodeMove(RegSrc, RegNew);
					// CodeMove doesn't prevent loading bits on index high. Clear them.
					CodeClearRegister(RegNew.PartnerReg);
					// free RegSrc
					FreeRegister(RegSrc);
					// Neither neighbour was free, so the value moves into a freshly allocated pair
					// and RegSrc is released. The caller must use the returned register.
					return RegNew;
				}
			}
			else // RegSrc is odd register: d3, d5, d7, ...
			{
				IRegister RegDataOdd = AllocateRegister(TypeClass.DWord);
				// An odd source can only be the high half of a pair whose low half is Num-1. The
				// value is moved down into that register, and RegSrc, now the high half, is then
				// cleared.
				if (RegDataOdd.Num == RegSrc.Num - 1)
				{	// we are lucky: register next to RegSrc is allocated
					// RegDataOdd contains high bits -> build register pair RegDataOdd, RegSrc
					RegDataOdd.PartnerReg = RegSrc;
					// RegDataOdd becomes the new reg
					CodeMove(RegSrc, RegDataOdd);
					// this is needed as CodeMove doesn't prevent clearing bits dr 21(eb20)
					CodeClearRegister(RegSrc);
					// The caller gets a different register than RegSrc and must continue with the
					// returned one.
					return RegDataOdd;
				}
				else
				{	/* we are not as lucky. This branch means: RegDataOdd (even!) is unusable
					 * actually it does not make sense to allocate something, but the STX documentation
					 * distinguishes between "use available 'odd' register" or "not available" which would
					 * raise exceptions (stx doc, CLRDST p. 61)
					 */
					FreeRegister(RegDataOdd);
					// allocate new reg pair
					IRegister RegNew = AllocateRegister(tcTo);
					// move RegSrc to RegNew
					CodeMove(RegSrc, RegNew);
					// this is needed as CodeMove doesn't prevent clearing bits dr 21(eb20)
					CodeClearRegister(RegNew.PartnerReg);
					// free RegSrc
					FreeRegister(RegSrc);
					return RegNew;
				}
			}
			// not reached
		}

		// ltype -> 32-bit type
		if (Adapter.IsLType(tcFrom))
		{
			switch (tcTo)
			{
				// Both halves are ORed into the low register, so a value with only high bits set,
				// such as 2^40, still converts to TRUE.
				case TypeClass.Bool:
				case TypeClass.Bit:
					// combine both halves, so that bits in the higher part count as well
					CodeOperator(Operator.OR, TypeClass.DWord, RegSrc, RegSrc.PartnerReg, ref RegSrc);
					break;
			}
			// The narrowing is done on the low register alone, treating it as a 32-bit DInt or
			// DWord.
			if (Adapter.IsSigned(tcFrom))
				CodeConvert(RegSrc, TypeClass.DInt, tcTo, bImplicit);
			else
				CodeConvert(RegSrc, TypeClass.DWord, tcTo, bImplicit);
			// drop the higher part
			FreeRegister(RegSrc.PartnerReg);
			// The register is unlinked so later code treats it as a plain 32-bit register.
			RegSrc.PartnerReg = null;
			return RegSrc;
		}

		// get all necessary information
		bool bFromFloat = Adapter.IsReal(tcFrom); // source is a float
		bool bToFloat = Adapter.IsReal(tcTo); // target is a float

		// implicit conversions between integer types need no code
		if (bImplicit && !bFromFloat && !bToFloat)
			return RegSrc;

		switch (tcTo)
		{
			case TypeClass.Bool:
			case TypeClass.Bit:
				// this conversion sets the value to 0 <=> 0, > 0 <=> 1 (desired behaviour)
				switch (tcFrom) // covers all source types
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
					case TypeClass.Real:
					case TypeClass.Time:
					case TypeClass.Date:
					case TypeClass.DateAndTime:
					case TypeClass.TimeOfDay:
					case TypeClass.Reference:
					case TypeClass.Enum:
					{
						IRegister Copy = RegSrc;
						// NE against 0 yields 0 or 1, so 5 and -3 both become 1. The result is
						// expected in the same register, which the assert checks.
						CodeSetOnConditionImmediate(Operator.NE, RegSrc, 0, ref Copy, false);
						Assert(Copy == RegSrc, "register mismatch after call (CodeConvert)");
						return Copy;
					}
					default:
						Adapter.AddError(UserErrorMessages.LoadString("ConversionNotSupported"));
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
				switch (tcFrom) // covers all source types
				{
					case TypeClass.Bool:
					case TypeClass.Bit:
					{
						IRegister Copy = RegSrc;
						// BOOL/BIT sources are normalised to 0 or 1 before being used as an
						// integer.
						CodeSetOnConditionImmediate(Operator.NE, RegSrc, 0, ref Copy, false);
						Assert(Copy == RegSrc, "register mismatch after call (CodeConvert)");
						return Copy;
					}
					case TypeClass.Real:
						// float to integer
						FpuCodeConvertFloatToInt(RegSrc, RegSrc, Adapter.IsSigned(tcTo));
						return RegSrc;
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
						int iFromSize = Adapter.GetTypeSize(tcFrom);
						int iToSize = Adapter.GetTypeSize(tcTo);
						bool bFromSigned = Adapter.IsSigned(tcFrom);
						bool bToSigned = Adapter.IsSigned(tcTo);
						// A signed source is first sign-extended from its own width. An unsigned
						// target is then zero-extracted, so SInt -1 to UInt becomes 16#FFFF.
						if (iFromSize < iToSize) // sign extension or zero extension
						{
							if (bFromSigned)
							{
								CodeExtractType(RegSrc, tcFrom, true); // sign extension, type was 'signed'. no extraction into INT if type was SINT
								if (!bToSigned) // can't extract 'unsigned' off negative? :)
									CodeExtractType(RegSrc, tcTo, false); // zero extension
							}
							else
							{
								// For unsigned sources only the source width is zero-extracted.
								// The target's extra bits are then already zero.
								CodeExtractType(RegSrc, tcFrom, false); // zero extension - type was unsigned
							}
						}
						else if (iFromSize > iToSize) // extract lower bits
						{
							// Narrowing keeps the low bits of the target width, extended by the
							// target's sign. For example DInt 300 (16#12C) to SInt gives 16#2C =
							// 44.
							CodeExtractType(RegSrc, tcTo, bToSigned);
						}
						else if (iFromSize == iToSize) // same size, but different sign
						{
							// Same width with a change of sign re-extracts the value, so Int -1 to
							// UInt gives 65535.
							if (bFromSigned != bToSigned)
								CodeExtractType(RegSrc, tcTo, bToSigned);
						}
						return RegSrc;
					}
					default:
						Adapter.AddError(UserErrorMessages.LoadString("ConversionNotSupported"));
						return RegSrc;
				}
			case TypeClass.Real:
				// TiCo can handle character to real in another way than any other datatype
				// it doesn't make sense to do a type extraction -> doing the conversion and the extraction in one statement is more efficient
				switch (tcFrom)
				{
					// convert 'other type than float' to real
					case TypeClass.Bool:
					case TypeClass.Bit:
					{
						// The value is normalised to 0 or 1 and converted as unsigned, giving 0.0
						// or 1.0.
						IRegister Copy = RegSrc;
						CodeSetOnConditionImmediate(Operator.NE, RegSrc, 0, ref Copy, false);
						Assert(Copy == RegSrc, "register mismatch after call (CodeConvert)");
						FpuCodeConvertIntToFloat(RegSrc, RegSrc, false);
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
						// Only signed sources narrower than 32 bits are sign-extended first, so
						// the int-to-float conversion sees the full 32-bit value.
						if ((Adapter.IsSigned(tcFrom) == true) && ((Adapter.GetTypeSize(tcFrom) * 8) < 32))
						{
							CodeExtractType(RegSrc, tcFrom, true);
						}
						FpuCodeConvertIntToFloat(RegSrc, RegSrc, Adapter.IsSigned(tcFrom));

						return RegSrc;
				}
				break;
			default:
				Adapter.AddError(UserErrorMessages.LoadString("ConversionNotSupported"));
				return RegSrc;
		}
		return RegSrc;
	}

	/// <summary>
	/// Always returns null, so callers must cope with having no jump table.
	/// </summary>
	public IRiscJumpTable CreateJumpTable(TypeClass tc, long lStart, long lEnd)
	{
		return null;																	// jump tables not supported yet
	}
	
	public void CodeJumpTable(IRegister RegSwitch, IRiscJumpTable rjt)
	{																					// jump tables not supported yet
	}
	
	/// <summary>
	/// The clear flag is always passed as true to CodeMoveRegister.
	/// </summary>
	public void CodeMove(IRegister RegSrc, IRegister RegDest) // RegDest can't be ADDR_REGISTER
	{
		CodeMoveRegister(RegSrc, RegDest, true); // always allow clear register
	}

	/// <summary>
	/// byCount is at most 255. A failed immediate add is reported as an error and no instruction is
	/// emitted.
	/// </summary>
	public void CodeIncrement(IRegister Reg, byte byCount)
	{
		Debug.Assert(Reg.PartnerReg == null);

		// try immediate addition
		if (!CodeAddImmediate(Reg, byCount, Reg))
		{
			Adapter.AddError(UserErrorMessages.LoadString("Const16TooBig", "ADD"));
		}
	}
	
	public void CodeMemcopy(IRegister RegSrc, IRegister RegDest, uint count)
	{																					// use function of front end
		FrontEnd.CodeMemcopy(RegSrc, RegDest, count);
	}

	public void CodeStringCopy(IRegister RegSrc, IRegister RegDest, uint uiSize, TypeClass tc)
	{																					// use function of front end
		FrontEnd.CodeStringCopy(RegSrc, RegDest, uiSize, tc);
	}
	
	/// <summary>
	/// Always false, for every type and access.
	/// </summary>
	public bool HasDirectAccess(TypeClass tc, Access access)
	{																					// no direct access supported
		return (false);
	}

	public void CodeRegisterBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr)
	{
		if (nBitNr >= 64 || nBitNr < 0)
		{
			Adapter.AddError(UserErrorMessages.LoadString("BitNrOutOfRange"));
		}
		// switch with higher part if needed
		if (nBitNr > 31) // we can use 64bit only with direct access (doesn't make sense in logical context)
		{
			if (access == Access.Code) // read
			{
				nBitNr -= 32;
				if (RegSrc.PartnerReg == null)
				{
					Adapter.AddError(UserErrorMessages.LoadString("OperationNeeds64BitInt"));
				}
				RegSrc = RegSrc.PartnerReg;
			}
			else // write
			{
				nBitNr -= 32;
				if (RegDest.PartnerReg == null)
				{
					Adapter.AddError(UserErrorMessages.LoadString("OperationNeeds64BitInt"));
				}
				RegDest = RegDest.PartnerReg;
			}
		}

		switch (access)
		{
			case Access.Code: // read: simple
				CodeExtractBitsImmediate(RegSrc, (uint) nBitNr, 1, RegDest, false);
				break;
			case Access.Set: // set
			case Access.Reset: // reset
			case Access.Negated:
				IRegister RegMask = AllocateRegister(TypeClass.DWord);
				String myLabel = Adapter.MakeUniqueLabel("__SetResetLabel__");
				// Depending on RegSrc, the jump to myLabel skips the first mask operation, so the
				// write happens only on one branch.
				CodeJump(RegSrc, myLabel, true); // if (source != 0)
				switch (access)
				{
					case Access.Set: // write 1
						// m_ulong is cleared so the upper half of m_long is zero. For bit 5 the
						// set mask is 16#20 and the reset mask 16#FFFFFFDF.
						ms_Int64Union.m_ulong = 0l;
						ms_Int64Union.m_uint0 = ((uint) 1) << nBitNr;
						CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DWord, RegMask);
						CodeBoolOpRegister(Operator.OR, RegDest, RegMask, RegDest, false);
						DefineLabel(myLabel);
						break;
					case Access.Reset: // write 0
						ms_Int64Union.m_ulong = 0l;
						ms_Int64Union.m_uint0 = ~(((uint) 1) << nBitNr);
						CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DWord, RegMask);
						CodeBoolOpRegister(Operator.AND, RegDest, RegMask, RegDest, false);
						DefineLabel(myLabel);
						break;
					// On the fall-through path the bit is set and myLabel2 is jumped to. On the
					// myLabel path the bit is cleared instead, so exactly one of the two masks is
					// applied.
					case Access.Negated:
						ms_Int64Union.m_ulong = 0l;
						ms_Int64Union.m_uint0 = ((uint) 1) << nBitNr;
						CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DWord, RegMask);
						CodeBoolOpRegister(Operator.OR, RegDest, RegMask, RegDest, false);
						String myLabel2 = Adapter.MakeUniqueLabel("__SRBackendLabel2__");
						CodeJump(myLabel2); // set if ([bit] != 1)
						DefineLabel(myLabel);
						ms_Int64Union.m_ulong = 0l;
						ms_Int64Union.m_uint0 = ~(((uint) 1) << nBitNr);
						CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DWord, RegMask);
						CodeBoolOpRegister(Operator.AND, RegDest, RegMask, RegDest, false);
						DefineLabel(myLabel2);
						break;
				}
				FreeRegister(RegMask);
				break;
			default:
				break;
		}
	}

	public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr)
	{
		Debug.Assert(false, "use of the function is obsolete (CodeMemoryBitAccess)");
	}

	// RegSrc is register or constant
	// RegDest is address of bit containing memory location to be accessed
	public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr, TypeClass tc)
	{
		Assert(false, "direct memory access is not possible (CodeMemoryBitAccess)");
	}

	public void CodeFreeStack(int nStackToClear)
	{
		// Amounts must be multiples of 4 to keep the stack pointer aligned.
		Assert(nStackToClear % 4 == 0, "stack is not aligned (CodeFreeStack)");
		
		IRegister RegRes = StackPointer;

		// StackPointer goes through the address-register path of CodeAddImmediate, which only
		// takes offsets from -32768 to 32767. Larger amounts fall back to a register ADD.
		if (!CodeAddImmediate(StackPointer, nStackToClear, StackPointer))
		{																				// stack is too large, do it in a data register
			IRegister RegSP = AllocateRegister(TypeClass.DInt);
			CodeLoadConstant((uint) nStackToClear, TypeClass.DInt, RegSP);
			CodeOperator(Operator.ADD, TypeClass.DInt, StackPointer, RegSP, ref RegRes);
			FreeRegister(RegSP);
		}
		Assert(RegRes == StackPointer, "register mismatch after call (CodeFreeStack)");
	}
	
	public void CodeAllocateStack(int nStackToCreate)
	{
		Assert(nStackToCreate % 4 == 0, "stack is not aligned (CodeAllocateStack)");

		IRegister RegRes = StackPointer;

		// Allocation subtracts from the stack pointer. For example 40000 bytes is too big for the
		// immediate, so (uint)-40000 = 16#FFFF63C0 is loaded and added.
		if (!CodeAddImmediate(StackPointer, -nStackToCreate, StackPointer))
		{																				// stack is too large, do it in a data register
			IRegister RegSP = AllocateRegister(TypeClass.DInt);
			CodeLoadConstant((uint)(-nStackToCreate), TypeClass.DInt, RegSP);
			CodeOperator(Operator.ADD, TypeClass.DInt, StackPointer, RegSP, ref RegRes);
			FreeRegister(RegSP);
		}
		Assert(RegRes == StackPointer, "register mismatch after call (CodeAllocateStack)");
	}

	public void OptimizeCode(ArrayList alCompiledEntries, Hashtable htLabels)
	{																					// no additional optimizations
	}

#region private methods
	/// <summary>
	/// The upper context is a10..a15 and d8..d15.
	/// </summary>
	private bool IsUpperContextRegister(IRegister Reg) // determines whether it's higher context (saved and restored by call & ret)
	{
		// The upper Context consists of registers a10...a15 and d8...d15			
		if (IsAddressRegister(Reg)) // address registers
		{
			if (Reg.Num >= 10 && Reg.Num <= 15)
				return true;
		}
		else if (IsDataRegister(Reg)) // data registers
		{
			if (Reg.Num >= 8 && Reg.Num <= 15)
				return true;
		}
		return false; 
	}
	
	/// <summary>
	/// The upper context plus R_IP.
	/// </summary>
	private bool IsCalleeSavedRegister(IRegister Reg) // determines whether it's saved and restored by call & ret
	{
		// The upper Context consists of registers a10...a15, d8...d15 and PC.
		if (IsUpperContextRegister(Reg))
			return true;

		// R_IP (PC)
		if (Reg == R_IP)
			return true;
		
		return false; 
	}
	
	/// <summary>
	/// Range is -32768..32767 inclusive.
	/// </summary>
	private bool FitsInShort(int nOffset) // determines whether the offset/const fits in 16 bits (That means, whether the short opcode can be used)
	{
		return (nOffset <= 32767 && nOffset >= -32768);
	}

	// uses MOV.U or long move
	private void CodeLoadConstant(uint ui, IRegister RegDest, bool bRelocate, int iArea) // RegDest can't be ADDR_REGISTER
	{
		// faster method for 0 is CodeClearRegister() should be used
		if (ui == 0 && bRelocate == false)
		{																				// clearing registers. note: bRelocate must be false, irrelevant if Relocations = 0 -> its just a quicker way. 
			CodeClearRegister(RegDest);
			return;
		}
		
		uint uiInst = 0;
		IRegister regMove = RegDest;
		
		// The constant is built in a temporary data register, then moved into the address register
		// and the temporary is freed.
		if (IsAddressRegister(RegDest)) // if we want to load a constant into an address register MOV_A cant be used -> we build a data register *ugly*
		{
			regMove = AllocateRegister(TypeClass.DWord);
		}
	
		// Relocated constants always take the two-instruction form, so both halves can be patched.
		if (FitsInImmediate((int) ui, 16, true) && bRelocate == false)
		{																				// if the number fits into an unsigned 16-bit, we can use the short equivalent at once...
			CodeMoveImmediate((int) ui, regMove, true); // here comes the short
		}
		else // we need two instructions to load a 32-bit constant
		{																				// the real programmer's loading operation
			
			// For example 16#12345678: the first instruction loads 16#5678, the second adds
			// 16#1234 into the upper half.
			ms_Int32Union.m_uint = ui;											// split constant to upper and lower part
			// first do lower part with MOV (clears intermediate bits)
			InstructionEntry ie = CodeMoveImmediate((int) ms_Int32Union.m_ushort0, regMove, false); // here comes the short	

			if (ie == null)
			    Adapter.AddError(UserErrorMessages.LoadString("Constant2Big"));

			// then load upper part with ADD.U. This doesn't clear intermediate bits.
			Set_op1(ref uiInst, 0x9b);											
			Set_ra(ref uiInst, regMove);
			Set_rc(ref uiInst, regMove);
			Set_immediate16(ref uiInst, (int) ms_Int32Union.m_ushort1, false);
			AppendInstruction(uiInst);

			// The relocation is attached to the entry of the lower-half instruction.
			if (bRelocate)
				ie.SetRelocation(iArea); // set relocation info to the instruction entry of the lower part
		}

		if (IsAddressRegister(RegDest)) // move result from register where we created it into register where we want to access it
		{
			CodeMove(regMove, RegDest);
			FreeRegister(regMove);
		}
	}
	
	// uses MOV
	private void CodeClearRegister(IRegister Reg) // clear register, ok for address and data
	{
		if (IsDataRegister(Reg))
		{
			CodeMoveImmediate(0, Reg, false); // here comes the short - code. We can use MOV (0), because we want clear it completely
		}
		else // address registers are cleared by moving 0 into the upper part
		{
			CodeMoveHighToAddress(0, Reg); // move (immediate) 0 into upper address register
		}
	}

	// uses ADD.U
	private bool CodeAddImmediate(IRegister RegSrc, int nImmediate, IRegister RegDest) // add immediate, but returns false if constant too big or another internal error occurred
	{
		uint uiInst = 0;
		IRegister tempRegSrc = RegSrc; // with address registers, we have to create a copy in a DATA register to use ADD

		if (IsDataRegister(RegDest)) // ADD on DATA register
		{
			Set_op1(ref uiInst, 0x1b);										// add immediate opcode
			Set_rc(ref uiInst, RegDest); // destination reg
			
			if (!Set_immediate16(ref uiInst, nImmediate, true)) // TRUE -> constant is signed (NOTICE: correct range checks are made, constant actually is unsigned! see doc)
				return (false);
			
			if (!IsDataRegister(RegSrc))
			{
				if (bVersionGreaterEqualV3520) // MOV instruction for Address -> Data register was defined with STX Version 3.5.2
				{
					tempRegSrc = AllocateRegister(TypeClass.DWord);
					CodeMove(RegSrc, tempRegSrc);
				}
				else
				{
					return (false);
				}
			}
			
			Set_ra(ref uiInst, tempRegSrc);									// source reg
		}
		else if (IsAddressRegister(RegDest)) // ADD OFFSET address registers with offsets
		{
			// Address form: destination in ra, source in rb, with the 16-bit offset spread over
			// three fields by Set_offset16.
			Set_op1(ref uiInst, 0xd9);										// add.a opcode
			Set_ra(ref uiInst, RegDest);									// destination reg

			if (!Set_offset16(ref uiInst, nImmediate))
				return (false);												// the offset doesn't fit into 16 bits

			if (!IsAddressRegister(RegSrc))
			{
				if (bVersionGreaterEqualV3520) // MOV instruction for Address -> Data register was defined with STX Version 3.5.2
				{
					tempRegSrc = AllocateRegister(TypeClass.Pointer);
					CodeMove(RegSrc, tempRegSrc);
				}
				else
				{
					return (false);
				}	
			}

			Set_rb(ref uiInst, tempRegSrc);									// source reg
		}
		AppendInstruction(uiInst);

		// The temporary copy is freed only after the instruction using it has been appended.
		if (tempRegSrc != RegSrc) // source register was copied to another register, causing a need to free the allocated register which stored it
		{
			FreeRegister(tempRegSrc);
		}
		return (true);
	}
	
	
	private InstructionEntry AppendInstruction(uint uiInstruction) // appends a complete instruction to the code array
	{
		InstructionEntry instructionEntry = new InstructionEntry(uiInstruction);
		m_code.AppendEntry(instructionEntry);
		return instructionEntry;
	}

	
	/// <summary>
	/// Also returns the entry's index in the code array, as given by m_code.AppendEntry.
	/// </summary>
	private InstructionEntry AppendInstruction(uint uiInstruction, out int iIndex)
	{
		InstructionEntry instruction = new InstructionEntry(uiInstruction);
		iIndex = m_code.AppendEntry(instruction);
		return instruction;
	}

	/// <summary>
	/// Field layout used here: op1 in bits 0-7, ra 8-11, rb 12-15, op2 20-27, rd 24-27, rc 28-31.
	/// </summary>
	private void Set_op1(ref uint uiInstruction, uint uiValue) // set value of instruction type field in instruction												
	{
		BitHelper.SetBits(ref uiInstruction, 0, 8, uiValue);
	}
	
	private void Set_op2(ref uint uiInstruction, uint uiValue) // set value of instruction type field 2 in instruction
	{
		BitHelper.SetBits(ref uiInstruction, 20, 8, uiValue);
	}

	private void Set_op2_short(ref uint uiInstruction, uint uiValue) // set value of instruction type field 2 in instruction
	{
		BitHelper.SetBits(ref uiInstruction, 20, 4, uiValue);
	}

	private void Set_op2_wc9(ref uint uiInstruction, uint uiValue) // set value of instruction type field 2 in instruction
	{
		BitHelper.SetBits(ref uiInstruction, 21, 7, uiValue);
	}

	private void Set_op2_wo10(ref uint uiInstruction, uint uiValue) // set value of instruction type field 2 in instruction
	{
		BitHelper.SetBits(ref uiInstruction, 22, 6, uiValue);
	}

	/// <summary>
	/// A null register is reported as an error and leaves the field unchanged. The caller still
	/// emits the instruction.
	/// </summary>
	private void Set_ra(ref uint uiInstruction, IRegister reg)	// set value of ra-operand (4bit)
	{
		if(reg == null)
		{
			Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
			return;
		}
		BitHelper.SetBits(ref uiInstruction, 8, 4, reg.Num);
	}

	private void Set_rb(ref uint uiInstruction, IRegister reg) // set value of rb-operand-field (4bit)
	{
		if(reg == null)
		{
			Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
			return;
		}
		BitHelper.SetBits(ref uiInstruction, 12, 4, reg.Num);
	}

	private void Set_rc(ref uint uiInstruction, IRegister reg) // set value of rc-operand-field (4bit)
	{
		if(reg == null)
		{
			Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
			return;
		}		
		BitHelper.SetBits(ref uiInstruction, 28, 4, reg.Num);
	}

	private void Set_rd(ref uint uiInstruction, IRegister reg) // set value of rd-operand-field (4bit)
	{
		if(reg == null)
		{
			Adapter.AddError(UserErrorMessages.LoadString("NullRegisterUsed"));
			return;
		}		
		BitHelper.SetBits(ref uiInstruction, 24, 4, reg.Num);
	}

	/// <summary>
	/// The 10-bit signed offset (-512..511) is split: bits 0-5 go to 16-21, bits 6-9 to 28-31. For
	/// example -1 gives 16#3F and 16#F.
	/// </summary>
	private void Set_offset10(ref uint uiInstruction, int nOffset) // helper function to set a 10bit offset (signed)
	{
		if (FitsInImmediate(nOffset, 10, true))
		{
			uint uiOffset1 = 0, uiOffset2 = 0;
			if (nOffset != 0)
			{
				uiOffset1 = BitHelper.GetBits((uint) nOffset, 0, 6);
				uiOffset2 = BitHelper.GetBits((uint) nOffset, 6, 4);
			}
			BitHelper.SetBits(ref uiInstruction, 16, 6, uiOffset1); // wo
			BitHelper.SetBits(ref uiInstruction, 28, 4, uiOffset2); // rc
		}
		else
		{
			Adapter.AddError(UserErrorMessages.LoadString("Offset10TooLittle"));
		} 
	}
	
	/// <summary>
	/// The 16-bit signed offset is split: bits 0-5 go to 16-21, bits 6-9 to 28-31, bits 10-15 to
	/// 22-27. For example 16#1234 gives 16#34, 8 and 4. Out of range, it returns false and leaves
	/// the instruction untouched.
	/// </summary>
	private bool Set_offset16(ref uint uiInstruction, int nOffset) // helper function to set a 16-bit offset (signed)
	{
		if (FitsInImmediate(nOffset, 16, true))
		{
			uint uiOffset1 = 0, uiOffset2 = 0, uiOffset3 = 0;
			if (nOffset != 0)
			{
				uiOffset1 = BitHelper.GetBits((uint) nOffset, 0, 6);
				uiOffset2 = BitHelper.GetBits((uint) nOffset, 6, 4);
				uiOffset3 = BitHelper.GetBits((uint) nOffset, 10, 6);
			}
			BitHelper.SetBits(ref uiInstruction, 16, 6, uiOffset1); // wo
			BitHelper.SetBits(ref uiInstruction, 28, 4, uiOffset2); // rc
			BitHelper.SetBits(ref uiInstruction, 22, 6, uiOffset3); // wo2
			return (true);
		}
		return (false);
	}
	
	/// <summary>
	/// The 15-bit field occupies bits 16-30. Out of range, an error is reported and the field is
	/// not written.
	/// </summary>
	public void Set_disp15(ref uint uiInstruction, int nDisp15) // set value of 15 bit disp15 field in instruction
	{
		if (FitsInImmediate(nDisp15, 15, true))
		{
			BitHelper.SetBits(ref uiInstruction, 16, 15, (uint) nDisp15);
		}
		else
		{
			Adapter.AddError(UserErrorMessages.LoadString("Disp15TooSmall"));
		}
	}
#endregion
}																						// end of class triCore
																						// end of namespace CodeTriCore
}
