/*
 * Emits TriCore instruction words into m_code for one POU at a time: the prolog and epilog,
 * single-register pushes and pops, calls, constant loads, loads, stores, address arithmetic,
 * labels and jumps. GeneratePOUProlog must run first, because it creates m_code, resets register
 * and stack counters, and appends the empty m_PrologPush entry. GeneratePOUEpilog fills that entry
 * with register saves once the body has shown which registers were used, and GenerateCode then
 * finalizes m_code. m_GlobalDataInfo caches which global address R_GP_FLOATING (and, in older
 * versions, R_GP_FIX) holds, so GetGlobalDataPointer can return a register plus short offset
 * instead of reloading. Calls, labels and jumps invalidate that cache, and version flags select
 * between several behaviours throughout.
 */
using System;
using System.Collections;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeTriCore
{
	public partial class TriCore : IRiscBackEnd6, ICodeRelocater
	{
		/// <summary>
		/// Reuse applies only when iArea is the global data area. It first tries an offset from
		/// GlobalDataPtrStartAddress through R_GP_FIX, then an offset from the address last loaded
		/// into R_GP_FLOATING. For example, with start 0x1000 and nAddress 0x1010, the offset is
		/// 16; if FitsInImmediateTyped accepts it, R_GP_FIX is returned with nOffset 16 and no code
		/// is emitted.
		/// </summary>
		private IRegister GetGlobalDataPointerLessThanV3400(int nAddress, int iArea, out int nOffset)
		{
			if (iArea == m_GlobalDataInfo.Area)
			{
				int nAddressOffset = nAddress - GlobalDataPtrStartAddress;

				if (FitsInImmediateTyped(nAddressOffset, 2))
				{
					// V2 object
					nOffset = nAddressOffset;
					return R_GP_FIX;
				}
				if (m_GlobalDataInfo.IsLoadedAddressValid())
				{
					nAddressOffset = nAddress - m_GlobalDataInfo.CurrentLoadedAddress;
					if (FitsInImmediateTyped(nAddressOffset, 2))
					{
						nOffset = nAddressOffset;
						return R_GP_FLOATING;
					}
				}
			}

			// Fallback: records nAddress and iArea in the cache, loads the full address into
			// R_GP_FLOATING and returns offset 0, so the caller addresses the value directly
			// through the register.
			m_GlobalDataInfo.SetOnlyCurrentAddress(nAddress, iArea);
			nOffset = 0;
			CodeLoadConstant((uint)nAddress, R_GP_FLOATING, true, iArea);
			return R_GP_FLOATING;

		}

		private IRegister GetGlobalDataPointerLessThanV3430(int nAddress, int iArea, out int nOffset)
		{
			// From V3400 up to but excluding V34115, the floating-register reuse also requires
			// CurrentLoadedArea to equal iArea. From V34115 on, both reuse checks are skipped, so
			// every request reloads R_GP_FLOATING. Below V3400 the older routine is used.
			if (bVersionGreaterEqualV3400)
			{
				if (!bVersionGreaterEqualV34115)
				{
					if (iArea == m_GlobalDataInfo.Area)
					{
						int nAddressOffset = nAddress - GlobalDataPtrStartAddress;

						if (FitsInImmediateTyped(nAddressOffset, 2))
						{
							// V2 object
							nOffset = nAddressOffset;
							return R_GP_FIX;
						}

					}
					// This check does not depend on the area test above. It can therefore reuse
					// R_GP_FLOATING for an area other than the fixed global one, as long as the
					// loaded area matches.
					if (m_GlobalDataInfo.IsLoadedAddressValid() && m_GlobalDataInfo.CurrentLoadedArea == iArea)
					{
						int nAddressOffset = nAddress - m_GlobalDataInfo.CurrentLoadedAddress;
						if (FitsInImmediateTyped(nAddressOffset, 2))
						{
							nOffset = nAddressOffset;
							return R_GP_FLOATING;
						}

					}
				}

				m_GlobalDataInfo.SetCurrent(nAddress, iArea);
				nOffset = 0;
				CodeLoadConstant((uint)nAddress, R_GP_FLOATING, true, iArea);
				return R_GP_FLOATING;
			}

			// V2 object
			return GetGlobalDataPointerLessThanV3400(nAddress, iArea, out nOffset);
		}

		/// <summary>
		/// The caller reads or writes global data at the returned register plus nOffset. From V3430
		/// on, R_GP_FIX is never returned, and R_GP_FLOATING is reused only when IsAreaValid(iArea)
		/// holds and the offset fits. For example, with 0x2000 loaded and 0x2008 requested, the
		/// result is offset 8 and no instruction.
		/// </summary>
		public IRegister GetGlobalDataPointer(int nAddress, int iArea, out int nOffset)
		{
			if (bVersionGreaterEqualV3430)
			{
				if (m_GlobalDataInfo.IsAreaValid(iArea))
				{
					int nAddressOffset = nAddress - m_GlobalDataInfo.CurrentLoadedAddress;
					if (FitsInImmediateTyped(nAddressOffset, 2))
					{
						nOffset = nAddressOffset;
						return R_GP_FLOATING;
					}
				}
				nOffset = 0;
				// The cache is updated after the load, so the next request near nAddress in the
				// same area can take the reuse branch above.
				CodeLoadConstant((uint)nAddress, R_GP_FLOATING, true, iArea);
				m_GlobalDataInfo.SetCurrent(nAddress, iArea);
				return R_GP_FLOATING;


			}

			// Code < V3430
			return GetGlobalDataPointerLessThanV3430(nAddress, iArea, out nOffset);
		}

		#region IRiscBackEnd Methods

		/// <summary>
		/// Picks the area used for global data by version: the first adapter area flagged Instance
		/// (or -1 if there is none), area 0, or iArea. It then resets per-POU state that the epilog
		/// and the stack counters depend on. The emitted order is FP from SP, local allocation, the
		/// save placeholder, then the entry-only loads.
		/// </summary>
		public void GeneratePOUProlog(bool bSystemEntry, int nStackSize, int iArea, ICompiledPOU cpou)
		{
			if (bVersionGreaterEqualV3400 && Adapter is ICodeAdapter3 adApter3)
			{
				// For 3.4 we take the area of the instance as default global data area.
				// It won't work for non-instance objects but those are handled in GetGlobalDataPointer.
				m_GlobalDataInfo.Area = -1;
				IArea[] areas = adApter3.GetAreasRecursive();

				// Only the first Instance area counts. If no area has the flag, Area stays -1 and
				// the system-entry load of R_GP_FIX below is skipped.
				foreach (IArea area in areas)
				{
					if ((area.Flags & AreaFlags.Instance) != 0)
					{
						m_GlobalDataInfo.Area = area.Index;
						break;
					}
				}
			}
			else if (bVersionGreaterEqualV3213)
			{
				// For V3213 we use the first area always for loading global data
				m_GlobalDataInfo.Area = 0;
			}
			else
			{
				m_GlobalDataInfo.Area = iArea;
			}
			// A fresh code buffer is created for each POU; everything appended until GenerateCode
			// belongs to this POU.
			m_code = FrontEnd.CreateDefaultCompiledCode();
			m_RegMan.Reset();
			// Called after Area is chosen so that no cached address from the previous POU drives
			// reuse in this one.
			m_GlobalDataInfo.Invalidate();
			m_bInstancePointerUsed = false;
			m_bParamRegUsed = false;
			m_nCodegenStack = 0;
			m_nMaxCodegenStack = 0;

			// SP => FP; FP is stack frame pointer relative to which local variables are addressed
			CodeMove(R_SP, R_FP);
			if (nStackSize > 0)
			{
				// now we can free up space for local variables
				CodeAllocateStack(nStackSize);
			}

			// The placeholder is appended empty now but filled by GeneratePOUEpilog. Which
			// registers need saving is known only after the body is generated, and the saves still
			// execute at this point, after the stack allocation.
			m_PrologPush = new MultipleInstructionEntry();
			m_code.AppendEntry(m_PrologPush);

			if (bSystemEntry)
			{
				// Only below V3430 do system entries preload R_GP_FIX with the global start
				// address. From V3430 on, GetGlobalDataPointer never hands out R_GP_FIX.
				if (!bVersionGreaterEqualV3430)
				{
					if (bVersionGreaterEqualV3400)
					{
						if (m_GlobalDataInfo.Area >= 0)
						{
							CodeLoadConstant((uint)GlobalDataPtrStartAddress, R_GP_FIX, true, m_GlobalDataInfo.Area); 
						}
					}
					else if (bVersionGreaterEqualV3213)
					{
						CodeLoadConstant((uint)GlobalDataPtrStartAddress, R_GP_FIX, true, 0); 
					}
					else
					{
						CodeLoadConstant((uint)GlobalDataPtrStartAddress, R_GP_FIX, true, iArea);
					}
				}
				// For every system entry except "__RELOCATE__CODE", if exactly one
				// SysCpuDebugHandler signature is found, R_BP is loaded with its FP data location.
				// It is then dereferenced as a DWORD, so R_BP ends up holding the stored value.
				// With zero or several matches nothing is emitted.
				if (cpou.Name != "__RELOCATE__CODE")
				{
					ISignature[] sigs = this.m_scope.FindSignature("SysCpuDebugHandler");
					if (sigs != null && sigs.Length == 1)
					{
						this.CodeLoadConstant((uint)sigs[0].FPDataLocation.Offset, R_BP, true, (int)sigs[0].FPDataLocation.Area);
						this.CodeLoad(TypeClass.DWORD, R_BP, null, 0, R_BP, 0);
					}
				}
			}
		}

		/// <summary>
		/// Builds the save list in a fixed order: used address registers, then used data registers,
		/// skipping upper-context registers. Below V3420, system exits also skip non-callee-saved
		/// registers. Then come R_IP and, for system exits, the global pointers and R_PARAM. The
		/// same list, walked backwards, drives the pops, so saves and restores stay mirrored.
		/// </summary>
		public void GeneratePOUEpilog(bool bSystemExit, int nStackSize)
		{
			ArrayList	arrRegs;
			ArrayList	arrPush;

			// optimize calling convention (for C code)
			// determine CPU registers (addr/data) to push/pop

			arrRegs = m_RegMan.GetRegisterList(RegisterType.kAddress);
			arrPush = new ArrayList();
			foreach (IRegister Reg in arrRegs)
			{
				if (IsUpperContextRegister(Reg))
					continue;
				if (!bVersionGreaterEqualV3420 && bSystemExit && !IsCalleeSavedRegister(Reg))
					continue;
				if (Reg.EverUsed)
					arrPush.Add(Reg);
			}
			arrRegs = m_RegMan.GetRegisterList(RegisterType.kData);
			foreach (IRegister Reg in arrRegs)
			{
				if (IsUpperContextRegister(Reg))
					continue;
				if (!bVersionGreaterEqualV3420 && bSystemExit && !IsCalleeSavedRegister(Reg))
					continue;
				if (Reg.EverUsed)
					arrPush.Add(Reg);
			}
			if (m_bInstancePointerUsed)
			{
				// Given the outer checks, R_IP is pushed from V3420 on, on ordinary exits, or on
				// system exits when it is callee-saved.
				if (bVersionGreaterEqualV3420 || !bSystemExit || (bSystemExit && IsCalleeSavedRegister(R_IP)))
				    arrPush.Add(R_IP);
			}
			if (bSystemExit)
			{
				// R_GP_FIX is saved only below V3430, the versions whose prolog loads it on system
				// entry.
				if (!bVersionGreaterEqualV3430)
				{
					if (!IsUpperContextRegister(R_GP_FIX) && IsCalleeSavedRegister(R_GP_FIX))
					{
						arrPush.Add(R_GP_FIX);
					}
				}
				if (!IsUpperContextRegister(R_GP_FLOATING) && IsCalleeSavedRegister(R_GP_FLOATING))
				{
					arrPush.Add(R_GP_FLOATING);
				}
				// m_bParamRegUsed is set by CodeCall for external calls, so before V3420 R_PARAM
				// is saved only when such a call was generated.
				if (bVersionGreaterEqualV3420 || m_bParamRegUsed)
				{
					if (IsCalleeSavedRegister(R_PARAM))
					{
						arrPush.Add(R_PARAM);
					}
				}
			}

			bool bSaveCtx = false;
			// When more registers are listed than TRICORE_NUM_OF_SINGLE_REGSAVES, one SVLCX/RSLCX
			// pair replaces the individual pushes and pops. For example, with a limit of 4, five
			// registers give SVLCX and three give three stores.
			if (arrPush.Count > TRICORE_NUM_OF_SINGLE_REGSAVES)
			{
				m_PrologPush.Add(TRICORE_SVLCX);
				bSaveCtx = true;
			}
			else
			{
				// Passing false keeps the word out of the current code end; it goes into the
				// placeholder instead. CodePush still adds 4 bytes to m_nCodegenStack per
				// register, and CodePop below subtracts them again.
				foreach (IRegister Reg in arrPush)
					m_PrologPush.Add(this.CodePush(Reg, false));
			}

			int nIndex;
			IRegister R;

			if (bSaveCtx)
			{
				AppendInstruction(TRICORE_RSLCX);
			}
			else
			{
				// pop in reverse order of register enumeration
				for (nIndex = arrPush.Count-1; nIndex >= 0; nIndex--)
				{
					R = arrPush[nIndex] as IRegister;
					CodePop(R);
				}
			}

			// Locals are released after the pops, mirroring the prolog, which allocates before the
			// saves run.
			if (nStackSize > 0)
			{
				// now we can free up space for local variables
				CodeFreeStack(nStackSize);
			}

			AppendInstruction(TRICORE_RET);

			// Clears per-POU state after RET so the next POU starts fresh; Area -1 marks that no
			// global area is chosen.
			m_RegMan.Reset();
			m_GlobalDataInfo.Area = -1;
			m_bInstancePointerUsed = false;
			m_bParamRegUsed = false;

			// Every CodePush must be matched by a CodePop by now. The peak depth is stored on the
			// current POU, which must implement ICompiledPOU5; otherwise the as-cast yields null
			// and the assignment throws.
			Assert(m_nCodegenStack == 0, "stack is not fully cleared (GeneratePOUEpilog)");
			ICompiledPOU5 cpou = (Adapter.CurrentPOU as ICompiledPOU5);
			cpou.CodeGeneratorStackSize = m_nMaxCodegenStack;
		}

		/// <summary>
		/// Must follow GeneratePOUEpilog so that the placeholder is filled. The same m_code
		/// instance is finalized and returned.
		/// </summary>
		public ICompiledCode GenerateCode(ICompiledPOU cpou)
		{
			m_code.Generate(cpou);
			return m_code;
		}
		
		#endregion

		#region macros
	

		/// <summary>
		/// PUSH register to the stack
		/// </summary>
		private uint CodePush(IRegister RegSrc, bool bAppendInstruction)
		{
			// A null register yields a NOP word and leaves the stack counter unchanged.
			if (null == RegSrc)
				return TRICORE_NOP;

			uint instr = 0;

			// normal store 'st.?'
			Set_op1(ref instr, 0x89);
			if (IsAddressRegister(RegSrc))
			{
				// address registers: st.a (76)
				Set_op2_wo10(ref instr, 0x16);
			}
			else
			{
				// data registers:	  st.w (14/15)
				Set_op2_wo10(ref instr, 0x14);
			}
			Set_ra(ref instr, RegSrc);
			Set_rb(ref instr, R_SP);
			// Together with the +4 load in CodePop, this store relative to R_SP forms a push/pop
			// pair for one 32-bit register.
			Set_offset10(ref instr, -4);
			if (bAppendInstruction)
				AppendInstruction(instr);

			#region Stack memory utilisation
			// Depth is counted in bytes whether or not the word is appended here. For example,
			// three pushes give 12, the peak becomes 12, and three pops bring the depth back to 0.
			this.m_nCodegenStack += 4;
			if (this.m_nCodegenStack > this.m_nMaxCodegenStack)
				this.m_nMaxCodegenStack = this.m_nCodegenStack;
			#endregion

			return instr;
		}

		/// <summary>
		/// POP register from the stack
		/// </summary>
		private void CodePop(IRegister RegDest)
		{
			// A null register appends a NOP and skips the counter, so a null push and a null pop
			// stay balanced.
			if (null == RegDest)
			{
				AppendInstruction(TRICORE_NOP);
				return;
			}

			uint instr = 0;

			// normal load 'ld.?'
			Set_op1(ref instr, 0x09);
			if (IsAddressRegister(RegDest))
			{
				// address registers: '.a'
				Set_op2_wo10(ref instr, 0x06);
			}
			else
			{
				// data registers: '.w'
				Set_op2_wo10(ref instr, 0x04);
			}
			Set_ra(ref instr, RegDest);
			Set_rb(ref instr, R_SP);
			Set_offset10(ref instr, 4);
			AppendInstruction(instr);

			#region Stack memory utilisation
			this.m_nCodegenStack -= 4;
			#endregion
		}

		/// <summary>
		/// ORs uiToInsert, shifted left by nBitNrStart, into uiInput; bits already set in uiInput
		/// stay set. For example, input 0x1 with 0x3 at bit 4 gives 0x31.
		/// </summary>
		private uint InsertBits(uint uiInput, uint uiToInsert, int nBitNrStart, int nLength)
		{
			uint uiReturn;

			uiReturn = uiToInsert << nBitNrStart;

			uiReturn = uiReturn | uiInput;

			return uiReturn;
		}

		#endregion

		#region IRiscBackEnd2 Members

		/// <summary>
		/// For external calls, SVLCX saves the context, the stack pointer is passed in R_PARAM, and
		/// RSLCX restores the context after the jump. Internal calls put a NOP in that first slot.
		/// The final invalidation keeps any global address cached before the call from being reused
		/// after it.
		/// </summary>
		public void CodeCall(IRegister RegAddress, bool bExternal)
		{
			Assert(IsAddressRegister(RegAddress), "input must be an address register (CodeCall)");

			if (bExternal)
			{
				AppendInstruction(TRICORE_SVLCX);
				CodeMove(StackPointer, R_PARAM);
				m_bParamRegUsed = true;
			}
			else
			{
				CodeNop();
			}

			// branch-and-link 'ji'
			uint instr = 0;
			Set_op1(ref instr, 0x2D);
			Set_ra(ref instr, RegAddress);
			AppendInstruction(instr);

			if (bExternal)
			{
				AppendInstruction(TRICORE_RSLCX);
			}

			// From V3430 the whole cache is dropped; older versions clear only the address.
			if (bVersionGreaterEqualV3430)
			{
				m_GlobalDataInfo.Invalidate();
			}
			else
			{
				m_GlobalDataInfo.InvalidateOnlyAddress();
			}
		}

		/// <summary>
		/// Splits the 64-bit value through Int64Union. BOOL becomes 1 for any nonzero value, so 256
		/// loads 1. REAL and non-L scalars load the m_uint0 half. LREAL and L-types also load
		/// m_uint1 into RegDest.PartnerReg.
		/// </summary>
		public void CodeLoadConstant(long l, TypeClass tc, IRegister RegDest)
		{
			Int64Union u = new Int64Union();
			u.m_long = l;
			byte val;

			switch (tc)
			{
					#region boolean, real, lreal
				case TypeClass.BOOL:

					val = 0;
					if (0 != u.m_ulong)
						val = 1;
					CodeLoadConstant((uint)val, RegDest, false, -1);
					break;

				case TypeClass.REAL:

					CodeLoadConstant(u.m_uint0, RegDest, false, -1);
					break;

				case TypeClass.LREAL:

					CodeLoadConstant(u.m_uint0, RegDest, false, -1);
					CodeLoadConstant(u.m_uint1, RegDest.PartnerReg, false, -1);
					break;

					#endregion

					#region L-types, others...
				default:

					Assert(Adapter.IsScalar(tc), "constant type is not scalar (CodeLoadConstant)");
					CodeLoadConstant(u.m_uint0, RegDest, false, -1);

					// L-types are scalar
					if (Adapter.IsLType(tc))
						CodeLoadConstant(u.m_uint1, RegDest.PartnerReg, false, -1);

					break;
					#endregion
			}
		}

		/// <summary>
		/// Embeds the string in the instruction stream. A jump-and-link skips over it, so the link
		/// register receives the address right after the jump, which is where the string data
		/// begins. That address is copied to RegDest, and R_RA is saved and restored around the
		/// sequence. STRING uses Encoding.Default; other types use Unicode.
		/// </summary>
		public void CodeLoadConstant(string st, TypeClass tc, IRegister RegDest)
		{
			IRegister R_RA_old = AllocateRegister(TypeClass.POINTER);

			// save return address
			CodeMove(R_RA, R_RA_old);

			StringConstantEntry stringEntry = null;
			if (tc == TypeClass.STRING)
				stringEntry = new StringConstantEntry(st, Encoding.Default);
			else
				stringEntry = new StringConstantEntry(st, Encoding.Unicode);

			// branch-and-link 'j.l'
			uint instr = 0;
			Set_op1(ref instr, 0x5D);
			// The displacement counts halfwords over the 4-byte jump plus the string. For example,
			// a CodeSize of 12 gives 16 bytes, which is a value of 8.
			Set_disp24(ref instr, Convert.ToUInt16((stringEntry.CodeSize + 4) >> 1));	// byte offset $2
			AppendInstruction(instr);
			m_code.AppendEntry(stringEntry);

			// get return address containing address of code entry
			CodeMove(R_RA, RegDest);

			// restore return address
			CodeMove(R_RA_old, R_RA);
			FreeRegister(R_RA_old);
		}

		/// <summary>
		/// When an index register is given or the offset does not fit the immediate form, the
		/// address is built in a temporary register. First addsc.a adds the scaled index, then the
		/// offset is loaded and added and nOffset becomes 0. bOffsetStored records that the
		/// temporary must be freed after the load.
		/// </summary>
		public void CodeLoad(TypeClass tc, IRegister ARegBase, IRegister DRegIndex, int nOffset, IRegister RegDest, int nScale)
		{
			Assert(IsAddressRegister(ARegBase), "base must be an address register (CodeLoad)");
			if (nScale > 1)
			{
				Assert(null != DRegIndex, "index register is missed by this addressing mode (CodeLoad)");
			}

			int nSize;
			bool bSigned;
			uint instr;

			nSize = Adapter.GetTypeSize(tc);
			bSigned = Adapter.IsSigned(tc);
			bool bOffsetStored = false;

			bool bFitsInImmediate = FitsInImmediateTyped(nOffset, nSize);

			// index register:		addr' = daddr * scale + aaddr
			// offset not fitting:	addr' = doffset        + aaddr
			if ((null != DRegIndex) || !bFitsInImmediate)
			{
				IRegister RegAddress = AllocateRegister(TypeClass.POINTER);

				// align immediate offset - immediate stores between 511 to -512
				if (null != DRegIndex)
				{
					Assert(IsDataRegister(DRegIndex), "index must be a data register (CodeLoad)");
					// address calculation 'addsc.a'
					instr = 0;
					Set_op1(ref instr, 0x01); Set_op2(ref instr, 0x60);
					SetOperandsInInstruction(DRegIndex, ARegBase, RegAddress, ref instr);

					// scale
					uint nScaleBits = 0;

					// The scale becomes a shift count in bits 16–17: 2→1, 4→2, 8→3, and anything
					// ≤1 gives 0. For example, index 5 with scale 4 addresses base+20.
					if(nScale > 1)
					{
						switch (nScale)
						{
							case 2:
								nScaleBits = 1; break;
							case 4: 
								nScaleBits = 2; break;
							case 8:
								nScaleBits = 3;	break;
							default:
								Assert(false, "scale is not supported (CodeLoad)");
								break;
						}
					}
					BitHelper.SetBits(ref instr, 16, 2, nScaleBits);
					AppendInstruction(instr);

					ARegBase = RegAddress;
				}

				// add constant
				if (!bFitsInImmediate)
				{
					// The two branches differ only in the register class of the offset temporary;
					// the addition is DINT in both.
					if (bVersionGreaterEqualV3211)
					{
						IRegister RegOffset = AllocateRegister(TypeClass.DINT);
						CodeLoadConstant((uint)nOffset, RegOffset, false, -1);

						CodeOperator(Operator.Addition, TypeClass.DINT, ARegBase, RegOffset, ref RegAddress);
						
						FreeRegister(RegOffset);
					}
					else
					{
						IRegister RegOffset = AllocateRegister(TypeClass.POINTER);
						CodeLoadConstant((uint)nOffset, RegOffset, false, -1);

						CodeOperator(Operator.Addition, TypeClass.DINT, ARegBase, RegOffset, ref RegAddress);
						FreeRegister(RegOffset);
					}

					nOffset = 0;
					ARegBase = RegAddress;
				}

				bOffsetStored = true;
			}

			// load value to destination register(s)
			instr = 0;
			// For byte and halfword sizes, signedness picks the sign- or zero-extending load. A
			// non-data destination only records a user error, and the instruction is still
			// emitted.
			switch (nSize)
			{
				case 1:
					// In order to avoid UBP bug on 32bit processors
					// return read errors in this case:
					if (!IsDataRegister(RegDest))
					{
						Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowedInLoadBW"));
					}
					// signed/unsigned byte load 'ld.b/bu'
					Set_op1(ref instr, 0x09);
					if (bSigned)
						Set_op2_wo10(ref instr, 0x20);
					else
						Set_op2_wo10(ref instr, 0x21);
					if (nOffset != 0)
						Set_offset10(ref instr, nOffset);
					Set_rb(ref instr, ARegBase);
					Set_ra(ref instr, RegDest);
					AppendInstruction(instr);
					break;
				case 2:
					// In order to avoid UBP bug on 32bit processors
					// return read errors in this case:
					if (!IsDataRegister(RegDest))
					{
						Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowedInLoadBW"));
					}
					// signed/unsigned word load 'ld.h/hu'
					Set_op1(ref instr, 0x09);
					if (bSigned)
						Set_op2_wo10(ref instr, 0x22);
					else
						Set_op2_wo10(ref instr, 0x23);
					if (nOffset != 0)
						Set_offset10(ref instr, nOffset);
					Set_rb(ref instr, ARegBase);
					Set_ra(ref instr, RegDest);
					AppendInstruction(instr);
					break;
				// Word loads use the 16-bit offset form; an offset that Set_offset16 rejects is
				// reported as a user error.
				case 4:
					if (IsAddressRegister(RegDest))
						// doubleword load 'ld.a'
						Set_op1(ref instr, 0x99);
					else
						// doubleword load 'ld.w'
						Set_op1(ref instr, 0x19);

					// only valid offset16 accepted - this is not intended in a BaseOffset addressing mode
					if (nOffset != 0)
					{
						if (!Set_offset16(ref instr, nOffset))
						{
							Adapter.AddError(UserErrorMessages.LoadString("Offset16TooSmall"));
						}
					}

					Set_rb(ref instr, ARegBase);
					Set_ra(ref instr, RegDest);
					AppendInstruction(instr);
					break;
				case 8:
					// When the offset does not fit a signed 10-bit field, the value is loaded as
					// two DWORDs at nOffset and nOffset+4 into RegDest and its partner. The
					// temporary is freed here because the early return skips the shared cleanup.
					if (!FitsInImmediate(nOffset, 10, true))
					{
						CodeLoad(TypeClass.DWORD, ARegBase, null, nOffset, RegDest, -1);
						CodeLoad(TypeClass.DWORD, ARegBase, null, nOffset + 4, RegDest.PartnerReg, -1);

						if (bOffsetStored)
							FreeRegister(ARegBase);
						return;
					}
					// doubleword load 'ld.d'
					if (IsAddressRegister(RegDest))
						Set_op2_wo10(ref instr, 0x27);
					else
						Set_op2_wo10(ref instr, 0x25);
					Set_op1(ref instr, 0x09);
					if (nOffset != 0)
						Set_offset10(ref instr, nOffset);
					Set_rb(ref instr, ARegBase);
					Set_ra(ref instr, RegDest);
					AppendInstruction(instr);
					break;
				default:
					Assert(false, "type size is unknown (CodeLoad)");
					break;
			}
			if (bOffsetStored)
				FreeRegister(ARegBase);
		}

		/// <summary>
		/// Mirrors CodeLoad, building the address the same way and dispatching on type size.
		/// </summary>
		public void CodeStore(TypeClass tc, IRegister ARegBase, IRegister DRegIndex, int nOffset, IRegister RegSrc, int nScale)
		{
			Assert(IsAddressRegister(ARegBase), "base must be an address register (CodeStore)");
			if (nScale > 1)
			{
				Assert(null != DRegIndex, "index register is missed by this addressing mode (CodeStore)");
			}

			int nSize;
			uint instr;

			nSize = Adapter.GetTypeSize(tc);
			Adapter.IsSigned(tc);
			bool bOffsetStored = false;

			bool bFitsInImmediate;
			// A 4-byte store from an address register is tested against size 2, since st.a below
			// uses the 10-bit offset field while st.w uses the 16-bit one.
			if (4 == nSize && IsAddressRegister(RegSrc))
			{
	
				bFitsInImmediate = FitsInImmediateTyped(nOffset, 2);
			}
			else
				bFitsInImmediate = FitsInImmediateTyped(nOffset, nSize);

			// index register:		addr' = daddr * scale + aaddr
			// offset not fitting:	addr' = doffset        + aaddr
			if ((null != DRegIndex) || !bFitsInImmediate)
			{
				IRegister RegAddress = AllocateRegister(TypeClass.POINTER);

				// align immediate offset - immediate stores between 511 to -512
				if (null != DRegIndex)
				{
					Assert(IsDataRegister(DRegIndex), "index must be a data register (CodeStore)");
					// address calculation 'addsc.a'
					instr = 0;
					Set_op1(ref instr, 0x01); Set_op2(ref instr, 0x60);
					SetOperandsInInstruction(DRegIndex, ARegBase, RegAddress, ref instr);

					// scale
					uint nScaleBits = 0;

					if (nScale > 1)
					{
						switch (nScale)
						{
							case 2:
								nScaleBits = 1; break;
							case 4: 
								nScaleBits = 2; break;
							case 8:
								nScaleBits = 3;	break;
							default:
								Assert(false, "scale is not supported (CodeStore)");
								break;
						}
					}

					BitHelper.SetBits(ref instr, 16, 2, nScaleBits);
					AppendInstruction(instr);

					ARegBase = RegAddress;
				}

				// add constant
				if (!bFitsInImmediate)
				{

					if (bVersionGreaterEqualV3211)
					{
						IRegister RegOffset = AllocateRegister(TypeClass.DINT);
						CodeLoadConstant((uint)nOffset, RegOffset, false, -1);

						CodeOperator(Operator.Addition, TypeClass.DINT, ARegBase, RegOffset, ref RegAddress);
						
						FreeRegister(RegOffset);
					}
					else
					{
						IRegister RegOffset = AllocateRegister(TypeClass.POINTER);
						CodeLoadConstant((uint)nOffset, RegOffset, false, -1);

						CodeOperator(Operator.Addition, TypeClass.DINT, ARegBase, RegOffset, ref RegAddress);
						FreeRegister(RegOffset);
					}

					nOffset = 0;
					ARegBase = RegAddress;
				}

				bOffsetStored = true;
			}

			// store value of src register(s) to memory
			instr = 0;
			switch (nSize)
			{
				// Byte and halfword stores share op1 0x89 and differ only in op2; a non-data
				// source is reported but still stored.
				case 1:
				case 2:
					// In order to avoid UBP bug on 32bit processors
					// return write errors on address registers in this case:
					if (!IsDataRegister(RegSrc))
					{
						Adapter.AddError(UserErrorMessages.LoadString("NoPointersAllowedInStoreBW"));
					}
					// byte/halfword store 'st.b/st.h'
					Set_op1(ref instr, 0x89);
					if (nSize == 1)
						Set_op2_wo10(ref instr, 0x20);
					else
						Set_op2_wo10(ref instr, 0x22);
					if (nOffset != 0)
						Set_offset10(ref instr, nOffset);
					Set_rb(ref instr, ARegBase);
					Set_ra(ref instr, RegSrc);
					AppendInstruction(instr);
					break;
				case 4:
					bool bPartialAddressReg = false;
					if (IsAddressRegister(RegSrc))
					{
						// doubleword address store 'st.a'
						Set_op1(ref instr, 0x89);
						Set_op2_wo10(ref instr, 0x26);
						bPartialAddressReg = true;
					}
					else
					{
						// doubleword data store 'st.w'
						Set_op1(ref instr, 0x59); 
					}

					// only valid offset16 accepted - this is not intended in a BaseOffset addressing mode offset !NOT! in offset16 calculation with index registers
					if (nOffset != 0)
					{
						// st.a takes the 10-bit offset, while st.w takes the 16-bit offset and
						// reports a user error if it is rejected.
						if (bPartialAddressReg)
						{
							Set_offset10(ref instr, nOffset);
						}
						else
						{
							if (!Set_offset16(ref instr, nOffset))
							{
								Adapter.AddError(UserErrorMessages.LoadString("Offset16TooSmall"));
							}
						}
					}
					Set_rb(ref instr, ARegBase);
					Set_ra(ref instr, RegSrc);
					AppendInstruction(instr);
					break;
				case 8:
					// An offset that is too large splits the store into two DWORD stores from
					// RegSrc and its partner, freeing the temporary before returning.
					if (!FitsInImmediate(nOffset, 10, true))
					{
						CodeStore(TypeClass.DWORD, ARegBase, null, nOffset, RegSrc, -1);
						CodeStore(TypeClass.DWORD, ARegBase, null, nOffset + 4, RegSrc.PartnerReg, -1);
						if (bOffsetStored)
							FreeRegister(ARegBase);
						return;
					}
					// doubleword address store 'st.d'
					if (IsAddressRegister(RegSrc))
						Set_op2_wo10(ref instr, 0x27); 
					else
						Set_op2_wo10(ref instr, 0x25);
					Set_op1(ref instr, 0x89);
					if (nOffset != 0)
						Set_offset10(ref instr, nOffset);
					Set_rb(ref instr, ARegBase);
					Set_ra(ref instr, RegSrc);
					AppendInstruction(instr);
					break;
				default:
					Assert(false, "type size is unknown (CodeStore)");
					break;
			}
			if (bOffsetStored)
				FreeRegister(ARegBase);
		}

		/// <summary>
		/// Computes base + index×scale + offset into ARegDest without touching memory. With no
		/// index and no offset, it emits a single register copy, or nothing when base and
		/// destination are the same register.
		/// </summary>
		public void CodeLoadAddress(IRegister ARegBase, IRegister DRegIndex, int nOffset, IRegister ARegDest, int nScale)
		{
			Assert(IsAddressRegister(ARegBase), "base must be an address register (CodeLoadAddress)");
			Assert(IsAddressRegister(ARegDest), "destination must be an address register (CodeLoadAddress)");

			if (nScale > 1)
			{
				Assert(null != DRegIndex, "index register is missed by this addressing mode (CodeLoadAddress)");
			}

			uint instr = 0;

			// early exit
			if ((null == DRegIndex) && (nOffset == 0))
			{
				if (ARegBase != ARegDest)
				{
					Set_op1(ref instr, 0x01);
					Set_rb(ref instr, ARegBase);
					Set_rc(ref instr, ARegDest);
					AppendInstruction(instr);
				}
				return;
			}

			// index register:		addr' = daddr * scale + aaddr
			if (null != DRegIndex)
			{
				Assert(IsDataRegister(DRegIndex), "index must be a data register (CodeLoad)");
				// address calculation 'addsc.a'
				instr = 0;
				Set_op1(ref instr, 0x01); Set_op2(ref instr, 0x60);
				// addsc.a writes straight into ARegDest, which then serves as the base for the
				// offset addition.
				SetOperandsInInstruction(DRegIndex, ARegBase, ARegDest, ref instr);

				uint nScaleBits = 0;

				if(nScale > 1)
				{
					switch (nScale)
					{
						case 2:
							nScaleBits = 1; break;
						case 4: 
							nScaleBits = 2; break;
						case 8:
							nScaleBits = 3;	break;
						default:
							Assert(false, "scale is not supported (CodeLoad)");
							break;
					}
				}

				BitHelper.SetBits(ref instr, 16, 2, nScaleBits);
				AppendInstruction(instr);

				ARegBase = ARegDest;
			}

			// offset addressing
			if (nOffset != 0)
			{
				IRegister RegOffset = AllocateRegister(TypeClass.DINT);
				// Clearing m_ulong first leaves everything outside m_int0 zero, so only the 32
				// bits of nOffset are set before the DINT constant load.
				ms_Int64Union.m_ulong = 0; ms_Int64Union.m_int0 = nOffset;
				CodeLoadConstant(ms_Int64Union.m_long, TypeClass.DINT, RegOffset);

				CodeOperator(Operator.Addition, TypeClass.DINT, ARegBase, RegOffset, ref ARegDest);
				FreeRegister(RegOffset);
			}
		}

		#endregion

		#region IRiscBackEnd6 Members

		/// <summary>
		/// These forms emit no instruction. From V3430 they only invalidate the global-data cache,
		/// and they always return false.
		/// </summary>
		public bool CodeJump(Operator opCondition, TypeClass tcOperands, IRegister Reg1, IRegister Reg2, string stLabel)
		{
			if (bVersionGreaterEqualV3430)
			{
				m_GlobalDataInfo.Invalidate();
			}
			return false;
		}

		public bool CodeJump(Operator opCondition, TypeClass tcOperands, IRegister Reg, long l, string stLabel) 
		{
			if (bVersionGreaterEqualV3430)
			{
				m_GlobalDataInfo.Invalidate();
			}
			return false;
		}

		/// <summary>
		/// A label can be reached from several jumps, so a cached global address cannot be relied
		/// on after it. From V3430 the whole cache is dropped; older versions clear only the
		/// address.
		/// </summary>
		public string DefineLabel(string stLabel)
		{
			if (bVersionGreaterEqualV3430)
			{
				m_GlobalDataInfo.Invalidate();
			}
			else
			{
				m_GlobalDataInfo.InvalidateOnlyAddress();
			}
			return m_code.DefineLabel(stLabel);
		}

		#endregion

		#region CodeJump/CodeNop Methods

		/// <summary>
		/// Tests an address register (op1 0xBD) or a data register (op1 0xDF). Bit 31 is set when
		/// the jump is taken on a true condition, and left clear when bJumpIfFalse is true.
		/// </summary>
		public void CodeJump(IRegister RegCond, string stLabel, bool bJumpIfFalse)
		{
			uint op = 0;

			if (IsAddressRegister(RegCond))
			{
				Set_op1(ref op, 0xBD);
				Set_ra(ref op, RegCond);

				if (!bJumpIfFalse)
				{
					BitHelper.SetBits(ref op, 31, 1, 1); //b14 = 1 ;delayed
				}
			}
			else
			{
				Set_op1(ref op, 0xDF);
				Set_ra(ref op, RegCond);

				if (!bJumpIfFalse)
				{
					BitHelper.SetBits(ref op, 31, 1, 1); //b14 = 1 ;delayed
				}
			}

			int nIP;
			AppendInstruction(op, out nIP);
			// The label is used right after the jump word is appended and before the NOP that
			// follows it.
			m_code.UseLabel(stLabel);
			AppendInstruction(TRICORE_NOP);
			if (bVersionGreaterEqualV3430)
			{
				m_GlobalDataInfo.Invalidate();
			}
			else
			{
				m_GlobalDataInfo.InvalidateOnlyAddress();
			}
		}

		/// <summary>
		/// Unconditional jump (op1 0x1D) with the same label reference, trailing NOP and cache
		/// invalidation as the conditional form.
		/// </summary>
		public void CodeJump(string stLabel)
		{
			uint op = 0;
			Set_op1(ref op, 0x1D);

			int nIP;
			AppendInstruction(op, out nIP);
			m_code.UseLabel(stLabel);
			AppendInstruction(TRICORE_NOP);
			if (bVersionGreaterEqualV3430)
			{
				m_GlobalDataInfo.Invalidate();
			}
			else
			{
				m_GlobalDataInfo.InvalidateOnlyAddress();
			}
		}

		/// <summary>
		/// Also fills the first call slot for internal calls in CodeCall, where external calls
		/// place SVLCX.
		/// </summary>
		public void CodeNop()
		{
			AppendInstruction(TRICORE_NOP);
		}

		#endregion
	}
};
