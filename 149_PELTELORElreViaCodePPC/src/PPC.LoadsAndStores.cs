/*
 * Builds PowerPC instruction words for loads, stores, stack pushes and pops, constant loads and
 * moves to and from the link and count registers. CodeLoad and CodeStore first settle an
 * addressing form: a base with a 16-bit displacement, or a base plus an index register built from
 * an optional scale shift and a folded-in offset. They then pick the opcode from the type class
 * and the FPU options, and pack the fields with InsertBits. Every word goes through
 * AppendInstruction. Temporary registers come from AllocateRegister and are freed on each exit
 * path. CodePush and CodePop share m_nStackPtrCurrent as a counter of slots below R_FP.
 */
using System.Collections;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodePPC
{
public partial class PPC : IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, ICodeRelocater, IRiscBackEndDisassembler, IRiscBackEndExceptionInfo
{
	/// <summary>
	/// Emits a load of type tc from RegBase plus an optional index scaled by nScale plus nOffset
	/// into RegDest. Callers pass -1 or 1 as nScale when there is no scaling. A nonzero offset
	/// together with an index is folded into the index, because the indexed forms have no
	/// displacement field.
	/// </summary>
	public void CodeLoad(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale){
		IRegister RegScaled = null;
		IRegister RegOffset = null;
		if(nScale > 1){
			// Load index * scale first
			Assert(RegIndex != null, "No index register");
			uint uiOp = 0;
			// Maps the scale to a shift count: 2 gives 1, 4 gives 2, 8 gives 3. Any other scale
			// above 1 asserts and leaves the shift at 0.
			switch(nScale){
			case 2: uiOp = 1; 	break;
			case 4: uiOp = 2; break;
			case 8: uiOp = 3; break;
			default: 
				Assert(false, "Unknown scale");
				break;
			}

			RegScaled = AllocateRegister(TypeClass.DINT);

			uint uiCmd = 0;
			// This is the rotate-left-and-mask form with SH=uiOp, MB=0 and ME=31-uiOp, which is a
			// plain left shift. For scale 4, SH=2 and ME=29, so the two low bits rotated in are
			// cleared and the index is multiplied by 4.
			uiCmd = InsertBits(uiCmd, 21, 0, 6);
			uiCmd = InsertBits(uiCmd, RegIndex.Num, 6, 5);
			uiCmd = InsertBits(uiCmd, RegScaled.Num, 11, 5);
			uiCmd = InsertBits(uiCmd, uiOp, 16, 5);
			uiCmd = InsertBits(uiCmd, 0, 21, 5);
			uiCmd = InsertBits(uiCmd, 31-uiOp, 26, 5);
			AppendInstruction(uiCmd);	// slwi
			RegIndex = RegScaled;
		}
		// The offset is loaded into a fresh register and added to the index, so later code sees
		// only base plus index and an offset of zero.
		if(RegIndex != null && nOffset != 0){
			RegOffset = AllocateRegister(TypeClass.DINT);
			CodeLoadConstant((uint) nOffset, RegOffset, false, -1);
			CodeOperator(Operator.PLUS, TypeClass.DINT, RegOffset, RegIndex, ref RegOffset);
			RegIndex = RegOffset;
			nOffset = 0;
		}
		// The offset is tested with 4 added because a 64-bit value held in a register pair also
		// reads the word at nOffset+4. An offset of 32764 fails this test, since 32768 does not
		// fit in a signed 16-bit field, and is sent through a register.
		bool bFitsInShort = FitsInShort(nOffset +4 );	// check if the highest word is addressible
		// In this form the offset field is five bits counted in doublewords. It fits only when the
		// offset is a multiple of 8 no larger than 248, for example 40 gives 5.
		if(DAPU && tc == TypeClass.LREAL){
			// Floating point instructions have a five bit offset, other instructions a 16 bit offset
			if(nOffset % 8 == 0)
				bFitsInShort = FitsInUIMM5(nOffset / 8);
			else
				bFitsInShort = false;
		}
		// An offset that cannot be encoded and has no index becomes the index itself, so the
		// indexed instruction form is used with a zero displacement.
		if(!bFitsInShort && RegIndex == null){
			RegOffset = AllocateRegister(TypeClass.DINT);
			CodeLoadConstant((uint) nOffset, RegOffset, false, -1);
			RegIndex = RegOffset;
			nOffset = 0;
		}
		// This early-return path skips the type remapping and register check below, so RegDest is
		// used exactly as passed.
		if(DAPU && tc == TypeClass.LREAL){
			// Floating point instructions have a five bit offset, other instructions a 16 bit offset
			if(RegIndex == null){
				// lfd
				uint uiCmd = 0;
				uiCmd = InsertBits(uiCmd, 4, 0, 6);
				uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
				uiCmd = InsertBits(uiCmd, (uint) (nOffset / 8), 16, 5);
				uiCmd = InsertBits(uiCmd, RegBase.Num, 11, 5);
				uiCmd = InsertBits(uiCmd, 769, 21, 11);
				AppendInstruction(uiCmd);
			}
			else{
				// lfdux
				Assert(nOffset == 0, "Invalid offset");
				uint uiCmd = 0;
				uiCmd = InsertBits(uiCmd, 4, 0, 6);
				uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
				uiCmd = InsertBits(uiCmd, RegIndex.Num, 11, 5);
				uiCmd = InsertBits(uiCmd, RegBase.Num, 16, 5);
				uiCmd = InsertBits(uiCmd, 768, 21, 11);
				AppendInstruction(uiCmd);
			}
			if(RegScaled != null)
				FreeRegister(RegScaled);
			if(RegOffset != null)
				FreeRegister(RegOffset);
			return;
		}
		// Without any FPU, REAL and LREAL are handled as integer words in GPRs. With only a 32-bit
		// FPU, LREAL becomes an LWORD register pair.
		if(!FPUAny){
			// no FPUs: convert all instructions accessing FP regs to access GPRs
			if(tc == TypeClass.REAL)
				tc = TypeClass.DWORD;
			if(tc == TypeClass.LREAL)
				tc = TypeClass.LWORD;
		}
		else if(FPU32 && tc == TypeClass.LREAL)
			tc = TypeClass.LWORD;
		
		// Store Commands have to have the register as RS (source!!!) even when we want to store from memory to the register (see documentation)
		CheckRegisterType(RegDest, tc);
		uint uiCommand = 0;
		uint uiCommandX = 0;
		// Only real types that survived the remapping above reach this path, so RegDest is an FPR
		// here.
		if(Adapter.IsReal(tc)){
			// Floating point values
			// lfs, lfsx, lfd, lfdx 
			if(RegIndex == null){
				if(tc == TypeClass.REAL)
					uiCommand = 48;		// lfs
				else
					uiCommand = 50;		// lfd
				uint uiCmd = 0;
				uiCmd = InsertBits(uiCmd, uiCommand, 0, 6);
				uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
				// The displacement is cast to uint, and InsertBits keeps only its low 16 bits, so
				// a negative offset is stored in two's complement.
				uiCmd = InsertBits(uiCmd, (uint) nOffset, 16, 16);
				uiCmd = InsertBits(uiCmd, RegBase.Num, 11, 5);
				AppendInstruction(uiCmd);
			}
			else{
				uint uiCmd = 0;
				uiCmd = InsertBits(uiCmd, 31, 0, 6);
				if(tc == TypeClass.REAL)
					uiCmd = InsertBits(uiCmd, 535, 21, 10);		// lfsx
				else
					uiCmd = InsertBits(uiCmd, 599, 21, 10);		// lfdx
				uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
				uiCmd = InsertBits(uiCmd, RegBase.Num, 11, 5);
				uiCmd = InsertBits(uiCmd, RegIndex.Num, 16, 5);
				AppendInstruction(uiCmd);
			}
			if(RegScaled != null)
				FreeRegister(RegScaled);
			if(RegOffset != null)
				FreeRegister(RegOffset);
			return;
		}
		// Size 1 always uses the zero-extending byte load. A signed byte is sign-extended
		// afterwards, while halfwords have a separate algebraic (sign-extending) load. An 8-byte
		// type is loaded as two word loads.
		int nTypeSize = Adapter.GetTypeSize(tc);
		bool bSigned = Adapter.IsSigned(tc);
		switch(nTypeSize){
		case 0:
		case 1:
			uiCommand = 34;		// lbz
			uiCommandX = 87;	// lbzx
			break;
		case 2:
			if(Adapter.IsSigned(tc)){
				uiCommand = 42;		// lha
				uiCommandX = 343;	// lhax
			}
			else{
				uiCommand = 40;		// lhz
				uiCommandX = 279;	// lhzx
			}
			break;
		case 4:
		case 8:
			uiCommand = 32;		// lwz
			uiCommandX = 23;	// lwzx
			break;
		default:
			Assert(false, "Unknown type size");
			break;
		}
		// For a 64-bit value, RegDest and its PartnerReg each receive one word. MotorolaByteOrder
		// decides which of them takes the word at +4.
		if(RegIndex == null){
			if(nTypeSize == 8){
				// Load 64Bit Integer
				// lwz RegDest, nOffset + 4(RegBase)
				// lwz RegDest + 1, nOffset(RegBase)
				if(MotorolaByteOrder){
					CodeLoad(uiCommand, RegBase, nOffset +4, RegDest);
					CodeLoad(uiCommand, RegBase, nOffset, RegDest.PartnerReg);
				}
				else{
					CodeLoad(uiCommand, RegBase, nOffset, RegDest);
					CodeLoad(uiCommand, RegBase, nOffset + 4, RegDest.PartnerReg);
				}
			}
			else
				CodeLoad(uiCommand, RegBase, nOffset, RegDest);
		}
		else{
			if(nTypeSize == 8){
				// Load 64Bit Integer
				// load index + 4 to temp reg
				IRegister Reg = AllocateRegister(TypeClass.DINT);
				// Builds a temporary index register holding index+4, so the second word of the
				// pair can also be read with the indexed form.
				Int64Union i = Int64Union.Empty();
				i.m_ulong = 4; 
				CodeOperatorConst(Operator.PLUS, TypeClass.DINT, RegIndex, i.m_long, ref Reg, false);
				if(MotorolaByteOrder){
					CodeLoad(uiCommandX, RegBase, Reg, RegDest);
					CodeLoad(uiCommandX, RegBase, RegIndex, RegDest.PartnerReg);
				}
				else{
					CodeLoad(uiCommandX, RegBase, RegIndex, RegDest);
					CodeLoad(uiCommandX, RegBase, Reg, RegDest.PartnerReg);
				}
				FreeRegister(Reg);
			}
			else
				CodeLoad(uiCommandX, RegBase, RegIndex, RegDest);
		}
		// Only SINT is fixed up here. CodeSignExtend returns early for 32-bit types.
		if(tc == TypeClass.SINT)
			CodeSignExtend(RegDest, tc);
		if(RegScaled != null)
			FreeRegister(RegScaled);
		if(RegOffset != null)
			FreeRegister(RegOffset);
	}

	/// <summary>
	/// Displacement-form load: primary opcode in bits 0-5, RT in 6-10, RA in 11-15 and a 16-bit
	/// displacement in 16-31.
	/// </summary>
	private void CodeLoad(uint uiCommand, IRegister RegBase, int nOffset, IRegister RegDest){
		uint uiCmd = 0;
		uiCmd = InsertBits(uiCmd, uiCommand, 0, 6);
		uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, (uint) nOffset, 16, 16);
		uiCmd = InsertBits(uiCmd, RegBase.Num, 11, 5);
		AppendInstruction(uiCmd);
	}

	/// <summary>
	/// Indexed-form load: primary opcode 31 with the extended opcode in bits 21-30, and RA and RB
	/// holding the base and index.
	/// </summary>
	private void CodeLoad(uint uiCommand, IRegister RegBase, IRegister RegIndex, IRegister RegDest){
		uint uiCmd = 0;
		uiCmd = InsertBits(uiCmd, 31, 0, 6);
		uiCmd = InsertBits(uiCmd, uiCommand, 21, 10);
		uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, RegBase.Num, 11, 5);
		uiCmd = InsertBits(uiCmd, RegIndex.Num, 16, 5);
		AppendInstruction(uiCmd);
	}
	
	/// <summary>
	/// Mirrors CodeLoad for stores, with the same scale, offset-folding and displacement-fit rules
	/// and the same temporary register handling. The two differ in how they choose two-register
	/// handling: this method uses Needs2Regs, while the load tests for a type size of 8.
	/// </summary>
	public void CodeStore(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegSrc, int nScale){
		IRegister RegScaled = null;
		IRegister RegOffset = null;
		if(nScale > 1){
			// Load index * scale first
			Assert(RegIndex != null, "No index register");
			uint uiOp = 0;
			switch(nScale){
			case 2: uiOp = 1; 	break;
			case 4: uiOp = 2; break;
			case 8: uiOp = 3; break;
			default: 
				Assert(false, "Unknown scale");
				break;
			}

			RegScaled = AllocateRegister(TypeClass.DINT);

			uint uiCmd = 0;
			uiCmd = InsertBits(uiCmd, 21, 0, 6);
			uiCmd = InsertBits(uiCmd, RegIndex.Num, 6, 5);
			uiCmd = InsertBits(uiCmd, RegScaled.Num, 11, 5);
			uiCmd = InsertBits(uiCmd, uiOp, 16, 5);
			uiCmd = InsertBits(uiCmd, 0, 21, 5);
			uiCmd = InsertBits(uiCmd, 31-uiOp, 26, 5);
			AppendInstruction(uiCmd);	// slwi
			RegIndex = RegScaled;
		}
		// The index and offset are folded into one register here as well, since the indexed store
		// has no displacement.
		if(RegIndex != null && nOffset != 0){
			RegOffset = AllocateRegister(TypeClass.DINT);
			CodeLoadConstant((uint) nOffset, RegOffset, false, -1);
			CodeOperator(Operator.PLUS, TypeClass.DINT, RegOffset, RegIndex, ref RegOffset);
			RegIndex = RegOffset;
			nOffset = 0;
		}
		// The +4 covers the second word written for a register pair, as in the load.
		bool bFitsInShort = FitsInShort(nOffset +4 );	// check if the highest word is addressible
		if(DAPU && tc == TypeClass.LREAL){
			// Floating point instructions have a five bit offset, other instructions a 16 bit offset
			if(nOffset % 8 == 0)
				bFitsInShort = FitsInUIMM5(nOffset / 8);
			else
				bFitsInShort = false;
		}
		// An offset outside the signed 16-bit range and with no index is moved into a register
		// used as the index.
		if(!bFitsInShort && RegIndex == null){
			RegOffset = AllocateRegister(TypeClass.DINT);
			CodeLoadConstant((uint) nOffset, RegOffset, false, -1);
			RegIndex = RegOffset;
			nOffset = 0;
		}
		if(DAPU && tc == TypeClass.LREAL){
			// Floating point instructions have a five bit offset, other instructions a 16 bit offset
			if(RegIndex == null){
				// stfd
				uint uiCmd = 0;
				uiCmd = InsertBits(uiCmd, 4, 0, 6);
				uiCmd = InsertBits(uiCmd, RegSrc.Num, 6, 5);
				uiCmd = InsertBits(uiCmd, (uint) (nOffset / 8), 16, 5);
				uiCmd = InsertBits(uiCmd, RegBase.Num, 11, 5);
				uiCmd = InsertBits(uiCmd, 801, 21, 11);
				AppendInstruction(uiCmd);
			}
			else{
				// stfdux
				Assert(nOffset == 0, "Invalid offset");
				uint uiCmd = 0;
				uiCmd = InsertBits(uiCmd, 4, 0, 6);
				uiCmd = InsertBits(uiCmd, RegSrc.Num, 6, 5);
				uiCmd = InsertBits(uiCmd, RegIndex.Num, 11, 5);		// Index!
				uiCmd = InsertBits(uiCmd, RegBase.Num, 16, 5);
				uiCmd = InsertBits(uiCmd, 800, 21, 11);
				AppendInstruction(uiCmd);
			}
			if(RegScaled != null)
				FreeRegister(RegScaled);
			if(RegOffset != null)
				FreeRegister(RegOffset);
			return;
		}
		// Applies the same type remapping as the load, so a push and the matching pop use the same
		// register kind.
		if(!FPUAny){
			// no FPUs: convert all instructions accessing FP regs to access GPRs
			if(tc == TypeClass.REAL)
				tc = TypeClass.DWORD;
			if(tc == TypeClass.LREAL)
				tc = TypeClass.LWORD;
		}
		else if(FPU32 && tc == TypeClass.LREAL)
			tc = TypeClass.LWORD;
		
		// Store Commands have to have the register as RS (source!!!) even when we want to store from memory to the register (see documentation)
		CheckRegisterType(RegSrc, tc);
		int nTypeSize = Adapter.GetTypeSize(tc);
		uint uiCommand = 0;
		uint uiCommandX = 0;
		switch(nTypeSize){
		case 0:
		case 1:
			uiCommand = 38;		// stb
			uiCommandX = 215;	// stbx
			break;
		case 2:
			uiCommand = 44;		// sth
			uiCommandX = 407;	// sthx
			break;
		case 4:
		case 8:
			// frsp rounds RegSrc in place, so the source register holds the single-precision value
			// after the store.
			if(tc == TypeClass.REAL)
			{
				// Float: round to single precision first
				// frsp RegSrc, RegSrc
				uint uiCmdFmr = 0;
				uiCmdFmr = InsertBits(uiCmdFmr, 63, 0, 6);
				uiCmdFmr = InsertBits(uiCmdFmr, RegSrc.Num, 6, 5);
				uiCmdFmr = InsertBits(uiCmdFmr, RegSrc.Num, 16, 5);
				uiCmdFmr = InsertBits(uiCmdFmr, 12, 21, 10);
				AppendInstruction(uiCmdFmr);

				uiCommand = 52;		// stfs
				uiCommandX = 663;	// stfsx
			}
			else if(tc == TypeClass.LREAL)
			{
				uiCommand = 54;		// stfd
				uiCommandX = 727;	// stfdx
			}
			else
			{
				uiCommand = 36;		// stw
				uiCommandX = 151;	// stwx
			}
			break;
		default:
			Assert(false, "Unknown type size");
			break;
		}
		if(RegIndex == null){
			// Needs2Regs is false for LREAL when a 64-bit FPU is present, so that case is stored
			// as a single stfd.
			if(Needs2Regs(tc)){
				// Store 64Bit Integer
				// stw RegSrc, nOffset + 4(RegBase)
				// stw RegSrc + 1, nOffset(RegBase)
				if(MotorolaByteOrder){
					CodeStore(uiCommand, RegSrc, RegBase, nOffset +4);
					CodeStore(uiCommand, RegSrc.PartnerReg, RegBase, nOffset);
				}
				else{
					CodeStore(uiCommand, RegSrc, RegBase, nOffset);
					CodeStore(uiCommand, RegSrc.PartnerReg, RegBase, nOffset + 4);
				}
			}
			else
				CodeStore(uiCommand, RegSrc, RegBase, nOffset);
		}
		else{
			if(Needs2Regs(tc)){
				// Store 64Bit Integer
				// load index + 4 to temp reg
				IRegister Reg = AllocateRegister(TypeClass.DINT);
				// index+4 goes into a temporary register, which is freed right after the second
				// store.
				Int64Union i = Int64Union.Empty();
				i.m_ulong = 4; 
				CodeOperatorConst(Operator.PLUS, TypeClass.DINT, RegIndex, i.m_long, ref Reg, false);
				if(MotorolaByteOrder){
					CodeStore(uiCommandX, RegSrc, RegBase, Reg);
					CodeStore(uiCommandX, RegSrc.PartnerReg, RegBase,  RegIndex);
				}
				else{
					CodeStore(uiCommandX, RegSrc, RegBase, RegIndex);
					CodeStore(uiCommandX, RegSrc.PartnerReg, RegBase,  Reg);
				}
				FreeRegister(Reg);
			}
			else
				CodeStore(uiCommandX, RegSrc, RegBase, RegIndex);
		}
		if(RegScaled != null)
			FreeRegister(RegScaled);
		if(RegOffset != null)
			FreeRegister(RegOffset);
	}

	/// <summary>
	/// Displacement-form store. RS holds the register whose value is written.
	/// </summary>
	private void CodeStore(uint uiCommand, IRegister RegSrc, IRegister RegBase, int nOffset){
		uint uiCmd = 0;
		uiCmd = InsertBits(uiCmd, uiCommand, 0, 6);
		uiCmd = InsertBits(uiCmd, RegSrc.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, RegBase.Num, 11, 5);
		uiCmd = InsertBits(uiCmd, (uint) nOffset, 16, 16);
		AppendInstruction(uiCmd);
	}

	/// <summary>
	/// Indexed-form store: primary opcode 31 with the extended opcode in bits 21-30.
	/// </summary>
	private void CodeStore(uint uiCommand, IRegister RegSrc, IRegister RegBase, IRegister RegIndex){
		uint uiCmd = 0;
		uiCmd = InsertBits(uiCmd, 31, 0, 6);
		uiCmd = InsertBits(uiCmd, uiCommand, 21, 10);
		uiCmd = InsertBits(uiCmd, RegSrc.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, RegBase.Num, 11, 5);
		uiCmd = InsertBits(uiCmd, RegIndex.Num, 16, 5);
		AppendInstruction(uiCmd);
	}

	public bool VectorUnit => m_Options.VectorUnit;
	public bool FPU64 => m_Options.FPU64;
	public bool FPU32 => m_Options.FPU32;
	/// <summary>
	/// True when either FPU option is set. It gates every FPR path in this file.
	/// </summary>
	public bool FPUAny => FPU32 || FPU64;

	// According to the documentation:
	/// The most-significant bit is bit 0 and the least-significant bit is bit 31.  
	//
	public uint InsertBits(uint uiInput, uint uiToInsert, int nBitNrStart, int nLength){
		// Shifting left by 32-nLength drops any bits above the field, and shifting right places
		// the field at IBM bit nBitNrStart. For example, InsertBits(0, 31, 0, 6) yields 0x7C000000
		// and InsertBits(0, 3, 16, 5) yields 0x1800. Existing bits are ORed, not cleared, so each
		// field must be inserted into zero bits.
		uint uiShifted = (uiToInsert << (32 - nLength)) >> nBitNrStart;
		return	uiShifted | uiInput;
	}

	/// <summary>
	/// When an instruction entry is currently open, the word is added to it and that call's result
	/// is returned. Otherwise a new entry is appended to m_code. Callers keep the returned entry to
	/// attach a relocation.
	/// </summary>
	private InstructionEntry AppendInstruction(uint uiInstruction){
		if(m_CurrentInstructionEntry != null)
			return m_CurrentInstructionEntry.Add(uiInstruction);
		InstructionEntry Entry = new InstructionEntry(uiInstruction);
		m_code.AppendEntry(Entry);
		return Entry;
	}

	private void CodeSignExtend(IRegister Reg, TypeClass tc){
		// Extsb RegDest, RegDest
		// Extsh RegDest, RegDest
		int n = Adapter.GetTypeSize(tc) * 8;
		if(n == 32)
			return;
		uint uiCmd = 0;
		uiCmd = InsertBits(uiCmd, 31, 0, 6);
		uiCmd = InsertBits(uiCmd, Reg.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, Reg.Num, 11, 5);
		if(n > 8)
			uiCmd = InsertBits(uiCmd, 922, 21, 10);	// Extsh
		else
			uiCmd = InsertBits(uiCmd, 954, 21, 10);	// Extsb
		AppendInstruction(uiCmd);
	}

	private void CodeZeroExtend(IRegister Reg, TypeClass tc){
		// andi.
		int n = Adapter.GetTypeSize(tc) * 8;
		if(n == 32)
			return;
		// 64-bit types fail this assert. Only 8- and 16-bit types get the andi. mask 0xff or
		// 0xffff.
		Assert(n < 32, "Invalid type for zero extension");
		uint uiCmd = InsertBits(0, 28, 0, 6);
		uiCmd = InsertBits(uiCmd, Reg.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, Reg.Num, 11, 5);
		uiCmd = InsertBits(uiCmd, (uint) (n > 8 ? 0xffff : 0xff), 16, 16);
		AppendInstruction(uiCmd);
	}

	private void CodePush(IRegister Reg){
		// store GPR or float reg
		// update stack ptr
		TypeClass tc = TypeClass.VOID;
		// An FPR takes 8 bytes with a 64-bit FPU and 4 with a 32-bit one. A GPR always takes 4
		// bytes.
		if(Reg.Type == RegisterType.FPR){
			if(FPU64){
				tc = TypeClass.LREAL;
				// The counter is increased before the store, so the slot starts at R_FP minus the
				// new value. Pushing one GPR from 0 stores at R_FP-4.
				m_nStackPtrCurrent += 8;
			}
			else if(FPU32){
				tc = TypeClass.REAL;
				m_nStackPtrCurrent += 4;
			}
			else
				Assert(false, "Invalid FPU settings");
		}
		else {
			tc = TypeClass.DWORD;
			m_nStackPtrCurrent += 4;
		}
		CodeStore(tc, R_FP, null, -m_nStackPtrCurrent, Reg, -1);
		// The peak depth is recorded so the frame can be sized to hold every push.
		if(m_nStackPtrCurrent > m_nMaxStackFrame)
			m_nMaxStackFrame = m_nStackPtrCurrent;
	}

	/// <summary>
	/// Must mirror the matching CodePush: it reads at R_FP-m_nStackPtrCurrent and only then
	/// decreases the counter. After a GPR push from 0, it loads from R_FP-4 and brings the counter
	/// back to 0.
	/// </summary>
	private void CodePop(IRegister Reg){
		int nSize = -1;
		TypeClass tc = TypeClass.VOID;
		if(Reg.Type == RegisterType.FPR){
			if(FPU64){
				tc = TypeClass.LREAL;
				nSize = 8;
			}
			else if(FPU32){
				tc = TypeClass.REAL;
				nSize = 4;
			}
			else
				Assert(false, "Invalid FPU settings");
		}
		else{
			tc = TypeClass.DWORD;
			nSize = 4;
		}
		CodeLoad(tc, R_FP, null, -m_nStackPtrCurrent, Reg, -1);
		m_nStackPtrCurrent -= nSize;
	}

	/// <summary>
	/// Only GPR destinations are accepted. A single li is used when the value's high half,
	/// m_ushort1, is zero and its low half is at most 0x7fff, because li sign-extends its 16-bit
	/// immediate. Otherwise lis and addi are emitted.
	/// </summary>
	private void CodeLoadConstant(uint ui, IRegister RegDest, bool bRelocate = false, int iArea = -1){
		Assert(RegDest.Type == RegisterType.GPR, "Invalid register type");
		Int32Union Union = Int32Union.Empty();
		Union.m_uint = ui;
		uint uiCmd = 0;
		// lis RegDest, Const(high word)
		// addi RegDest, RegDest, Const(low word)
		if(Union.m_ushort1 > 0 || bRelocate || Union.m_ushort0 > 0x7fff)
		{
			// Lis
			uiCmd = InsertBits(uiCmd, 15, 0, 6);
			uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
			// Each half is ORed straight into the low 16 bits, which form the immediate field of
			// lis, addi and li.
			uiCmd |= Union.m_ushort1; 
			InstructionEntry Entry = AppendInstruction(uiCmd);
			if(bRelocate)
				Entry.SetRelocation(iArea);
			// Addi
			uiCmd = 0;
			uiCmd = InsertBits(uiCmd, 24, 0, 6);
			uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
			uiCmd = InsertBits(uiCmd, RegDest.Num, 11, 5);
			uiCmd |= Union.m_ushort0; 
			AppendInstruction(uiCmd);
		}
		else{
			// li
			uiCmd = InsertBits(uiCmd, 14, 0, 6);
			uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
			uiCmd |= Union.m_ushort0;
			AppendInstruction(uiCmd);
		}
	}

	/// <summary>
	/// mfspr (extended opcode 339). The SPR number goes into the five bits at 11, which encode it
	/// only while it is below 32.
	/// </summary>
	private void CodeMoveLinkRegisterTo(IRegister RegDest){
		uint uiCmd = 0;
		uiCmd = InsertBits(uiCmd, 31, 0, 6);
		uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, PPC_LRSPR, 11, 5);
		uiCmd = InsertBits(uiCmd, 339, 21, 10);
		AppendInstruction(uiCmd);
	}

	/// <summary>
	/// mtspr (extended opcode 467) with the same split-field rule for the SPR number.
	/// </summary>
	private void CodeMoveToLinkRegister(IRegister RegSrc){
		// mtlr
		uint uiCmd = 0;
		uiCmd = InsertBits(uiCmd, 31, 0, 6);
		uiCmd = InsertBits(uiCmd, RegSrc.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, PPC_LRSPR, 11, 5);
		uiCmd = InsertBits(uiCmd, 467, 21, 10);
		AppendInstruction(uiCmd);
	}

	private void CodeMoveToCountRegister(IRegister RegSrc){
		uint uiCmd = 0;
		uiCmd = InsertBits(uiCmd, 31, 0, 6);
		uiCmd = InsertBits(uiCmd, RegSrc.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, PPC_CTRSPR, 11, 5);
		uiCmd = InsertBits(uiCmd, 467, 21, 10);
		AppendInstruction(uiCmd);
	}

	private void CodeMoveCountRegisterTo(IRegister RegDest){
		uint uiCmd = 0;
		uiCmd = InsertBits(uiCmd, 31, 0, 6);
		uiCmd = InsertBits(uiCmd, RegDest.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, PPC_CTRSPR, 11, 5);
		uiCmd = InsertBits(uiCmd, 339, 21, 10);
		AppendInstruction(uiCmd);
	}

	// Store Word with Update: *(RA+d) = RS, RA = RA+d
	private void CodeStoreWithUpdate(IRegister RegSrc, IRegister RegBase, int nOffset){
		uint uiCmd = 0;// stwu
		uiCmd = InsertBits(uiCmd, 37, 0, 6);
		uiCmd = InsertBits(uiCmd, RegSrc.Num, 6, 5);
		uiCmd = InsertBits(uiCmd, RegBase.Num, 11, 5);
		uiCmd = InsertBits(uiCmd, (uint) nOffset, 16, 16);
		AppendInstruction(uiCmd);
	}

	/// <summary>
	/// Stores every GPR from uiLowest through r31 in consecutive words, starting at offset 0 from
	/// R_SP.
	/// </summary>
	private void CodeStoreMultiple(uint uiLowest, IRegister RegBase){
		uint uiCmd = 0;// stmw 
		uiCmd = InsertBits(uiCmd, 47, 0, 6);
		uiCmd = InsertBits(uiCmd, uiLowest, 6, 5);
		uiCmd = InsertBits(uiCmd, R_SP.Num, 11, 5);
		uiCmd = InsertBits(uiCmd, 0, 16, 16);
		AppendInstruction(uiCmd);
	}

	/// <summary>
	/// Reloads GPRs from uiLowest through r31 in the same layout that CodeStoreMultiple writes.
	/// </summary>
	private void CodeLoadMultiple(uint uiLowest, IRegister RegBase){
		uint uiCmd = 0;// lmw 
		uiCmd = InsertBits(uiCmd, 46, 0, 6);
		uiCmd = InsertBits(uiCmd, uiLowest, 6, 5);
		uiCmd = InsertBits(uiCmd, R_SP.Num, 11, 5);
		uiCmd = InsertBits(uiCmd, 0, 16, 16);
		AppendInstruction(uiCmd);
	}
	/// <summary>
	/// Saves each FPR that was ever used at increasing offsets and returns the bytes written. On a
	/// system entry, only callee-saved registers are saved, unless bVersionGreaterEqualV34120 is
	/// set.
	/// </summary>
	private int CodeStoreUsedFPURegs(bool bSystemEntry, int nOffset, IRegister RegBase){
		int nSize = 0;
		if(FPUAny){
			// Store used FPU regs
			ArrayList List = m_RegMan.GetRegisterList(RegisterType.FPR);
			foreach(IRegister Reg in List){
				// This filter must match the one in CodeLoadUsedFPURegs, so that each register is
				// read back from the slot it was saved to.
				if(bVersionGreaterEqualV34120 || bSystemEntry == false || IsCalleeSavedRegister(Reg)){
					if(Reg.EverUsed){
						if(FPU64){
							CodeStore(TypeClass.LREAL, RegBase, null, nOffset, Reg, -1);
							nSize += 8;
							nOffset += 8;
						}
						else if(FPU32){
							CodeStore(TypeClass.REAL, RegBase, null, nOffset, Reg, -1);
							nSize += 4;
							nOffset += 4;
						}
					
						else
							Assert(false, "Invalid FPU settings");
					}
				}
			}
		}
		return nSize;
	}

	/// <summary>
	/// Restores FPRs in the same list order and with the same sizes as CodeStoreUsedFPURegs, and
	/// returns the bytes read.
	/// </summary>
	private int CodeLoadUsedFPURegs(bool bSystemExit, int nOffset, IRegister RegBase){
		int nSize = 0;
		if(FPUAny){
			// Load used FPU regs
			ArrayList List = m_RegMan.GetRegisterList(RegisterType.FPR);
			foreach(IRegister Reg in List){
				if(bVersionGreaterEqualV34120 || bSystemExit == false || IsCalleeSavedRegister(Reg)){
					if(Reg.EverUsed){
						if(FPU64){
							CodeLoad(TypeClass.LREAL, R_SP, null, nOffset, Reg, -1);
							nSize += 8;
							nOffset += 8;
						}
						else if(FPU32){
							CodeLoad(TypeClass.REAL, R_SP, null, nOffset, Reg, -1);
							nSize += 4;
							nOffset += 4;
						}
						else
							Assert(false, "Invalid FPU settings");
					}
				}
			}
		}
		return nSize;
	}

	private bool FitsInShort(int nOffset){
		// The signed 16-bit displacement range used by the D-form loads and stores.
		return nOffset <= 32767 && nOffset >= -32768;
	}

	/// <summary>
	/// Accepts 0 through 31, which is the five-bit offset field in doubleword units.
	/// </summary>
	private bool FitsInUIMM5(int nOffset){
		if(nOffset < 0 || nOffset > 31)
			return false;
		return true;
	}

	/// <summary>
	/// Decides whether a value spans a GPR and its PartnerReg. Only an LREAL on a 64-bit FPU fits
	/// in one register.
	/// </summary>
	private bool Needs2Regs(TypeClass tc){
		if(FPU64 && tc == TypeClass.LREAL)
			return false;
		return Adapter.IsLType(tc);
	}

	private void CheckRegisterType(IRegister Reg, TypeClass tc){
		// Reals need an FPR when the FPU can hold them. Everything else needs a GPR, and L-types
		// also need a partner register for the second word.
		if((FPU64 && Adapter.IsReal(tc)) || (FPU32 && tc == TypeClass.REAL)){
			Assert(Reg.Type == RegisterType.FPR, "Wrong register type");
			return;
		}
		Assert(Reg.Type == RegisterType.GPR, "Wrong register type");
		if(Adapter.IsLType(tc))
			Assert(Reg.PartnerReg != null, "Wrong register type");
	}
}
}
