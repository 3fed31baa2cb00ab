/*
 * Emits scalar SSE2 floating-point machine code for REAL32 and REAL64 values into the code of a
 * shared Code386 generator, and keeps XMM register use in an SSE2Registermanager.
 * Register-to-register instructions are built as fixed byte arrays. Instructions with a memory
 * operand are assembled in one reusable MemoryStream, with the ModRM part written by
 * CPU.CodeModRegRm. Every instruction passes through Code, which sets IsSSEInstruction on the
 * recorded entry. Literal loads and operations without a scalar SSE2 form move values through the
 * CPU stack. XMMRegister holds the usage count that allocation and freeing change.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Code386
{
	//------------------------------------------------------------------------------------
	// SSE2-Unit
	//
	//------------------------------------------------------------------------------------
	internal class SSE2Unit
	{
		#region context and properties

		SSE2Registermanager _regMan;        // The registermanager

		Code386 _codegen;                   // Access to the Code386-CodeGenerator object
		/// <summary>
		/// Both properties read through _codegen on each access, so they follow the generator's
		/// current adapter and CPU.
		/// </summary>
		ICodeAdapter Adapter { get { return _codegen.Adapter; } }
		private CPU386 CPU { get { return _codegen.CPU; } }

		/// <summary>
		/// Scratch buffer for variable-length instructions. Each memory-operand method calls
		/// SetLength(0) before writing, so one instruction is assembled at a time and bytes of the
		/// previous one are not emitted again.
		/// </summary>
		MemoryStream _ms;
		BinaryWriter _bw;

		#endregion

		#region constructors

		public SSE2Unit(Code386 codegen)
		{
			_ms = new MemoryStream();
			_bw = new BinaryWriter(_ms);
			_codegen = codegen;
			// The register manager is built from the same generator, so this unit and its manager
			// share one Code386.
			_regMan = new SSE2Registermanager(codegen);
		}

		#endregion

		public int UsedRegisterCount
		{
			get { return _regMan.UsedRegisterCount; }
		}

		public List<XMMRegister> GetRegisterList()
		{
			return _regMan.Registers;
		}

		//-------------------------- SSE2 Interface ------------------------------
		// Transfer between SSE-registers
		#region CodeMove
		public void CodeMove(XMMRegister RegSource, XMMRegister RegDest, TypeClass tc)
		{
			// movss / movsd
			Byte opByte = (Byte)(0xC0 | (RegDest.Num << 3) | (RegSource.Num));
			// opByte is a register-mode ModRM byte: mod 11, destination in bits 3-5 and source in
			// bits 0-2. For example, destination 1 and source 2 give 0xC0|0x08|0x02 = 0xCA. Any
			// type other than REAL32 or REAL64 emits nothing.
			if (tc == TypeClass.REAL32)
			{
				byte[] op = { 0xF3, 0x0F, 0x10, opByte };
				Code(op);
			}
			else if (tc == TypeClass.REAL64)
			{
				byte[] op = { 0xF2, 0x0F, 0x10, opByte };
				Code(op);
			}
		}
		#endregion

		// Literal into register
		#region LoadLiteral
		public void LoadLiteral(XMMRegister RegDest, ILiteralValue literal, TypeClass tc)
		{
			// SSE2 has no instruction with an immediate floating-point operand. The literal's bit
			// pattern is therefore pushed onto the CPU stack, loaded from [ESP], and the stack
			// space released again.
			_codegen.DebugAssert(Adapter.IsReal(tc), "Invalid SSE type");

			if (tc == TypeClass.REAL64)
			{
				// The union gives the double's bits as two 32-bit halves. m_uint1 is pushed before
				// m_uint0, so m_uint0 lies at [ESP] and m_uint1 at [ESP+4], where the 8-byte load
				// reads them.
				Int64Union valueUnion = new Int64Union();
				valueUnion.m_double = literal.Float;

				// push double via 2 * uint
				CPU.CodePush(valueUnion.m_uint1);
				CPU.CodePush(valueUnion.m_uint0);

				// mov...
				CodeLoadRelative(RegDest, Register.ESP, TypeClass.REAL64, 0, Register.NONE, -1);

				// and into the bucket
				CPU.CodeClearStack(8, true);
			}
			else // REAL32
			{
				Int32Union valueUnion = new Int32Union();
				// The literal is narrowed to float first, so a REAL32 register receives a
				// single-precision bit pattern rather than half of a double.
				valueUnion.m_float = (float)literal.Float;

				// push float
				CPU.CodePush(valueUnion.m_uint);

				// mov...
				CodeLoadRelative(RegDest, Register.ESP, TypeClass.REAL32, 0, Register.NONE, -1);

				// and into the bucket
				CPU.CodeClearStack(4, true);
			}
		}
		#endregion

		// Register Operation Register
		#region CodeRegisterOpRegister
		public void CodeRROp(Operator op, TypeClass tc, XMMRegister RegDest, XMMRegister Reg1)
        {
            _codegen.DebugAssert(Adapter.IsReal(tc), "Invalid SSE type");

            bool bSingle = (tc == TypeClass.REAL32);

            // opByte2 stays 0 when Reg1 is null. Otherwise Reg1 is the source in the rm field and
            // RegDest the destination in the reg field.
            Byte opByte2 = 0;
            if (Reg1 != null)
            {
                // Example: RegDest 0 and Reg1 3 give 0xC0|0x00|0x03 = 0xC3, so ADD on REAL64 emits
                // F2 0F 58 C3.
                opByte2 = (Byte)((int)0xC0 | (RegDest.Num << 3) | (Reg1.Num));
            }

            switch (op)
            {
                case Operator.ADD:
                    // For the arithmetic, MAX, MIN and SQRT cases, the prefix alone selects
                    // precision: F3 for REAL32 and F2 for REAL64, followed by the same 0F opcode
                    // pair.
                    if (bSingle)
                    {
                        byte[] arrbyte19 = { 0xF3, 0x0F, 0x58, opByte2 };
                        Code(arrbyte19);
                    }
                    else
                    {
                        byte[] arrbyte20 = { 0xF2, 0x0F, 0x58, opByte2 };
                        Code(arrbyte20);
                    }
                    break;

                case Operator.SUB:
                    if (bSingle)
                    {
                        byte[] arrbyte23 = { 0xF3, 0x0F, 0x5C, opByte2 };
                        Code(arrbyte23);
                    }
                    else
                    {
                        byte[] arrbyte24 = { 0xF2, 0x0F, 0x5C, opByte2 };
                        Code(arrbyte24);
                    }
                    break;

                case Operator.MUL:
                    if (bSingle)
                    {
                        byte[] arrbyte27 = { 0xF3, 0x0F, 0x59, opByte2 };
                        Code(arrbyte27);
                    }
                    else
                    {
                        byte[] arrbyte28 = { 0xF2, 0x0F, 0x59, opByte2 };
                        Code(arrbyte28);
                    }
                    break;

                case Operator.DIV:
                    if (bSingle)
                    {
                        byte[] arrbyte31 = { 0xF3, 0x0F, 0x5E, opByte2 };
						Code(arrbyte31);
					}
					else
					{
                        byte[] arrbyte32 = { 0xF2, 0x0F, 0x5E, opByte2 };
						Code(arrbyte32);
					}
					break;

				case Operator.EQ:
				case Operator.NEQ:
				case Operator.LT:
				case Operator.GT:
				case Operator.LE:
				case Operator.GE:
                    // All six comparisons emit the same compare instruction, which only sets
                    // flags; which condition is tested is not decided here. The single form has no
                    // prefix and the double form uses 66, giving three or four bytes.
                    if (bSingle)
                    {
                        byte[] arrbyte33 = { 0x0F, 0x2F, opByte2 };
						Code(arrbyte33);
					}
					else
					{
                        byte[] arrbyte34 = { 0x66, 0x0F, 0x2F, opByte2 };
						Code(arrbyte34);
					}
					break;

				case Operator.MAX:
                    if (bSingle)
                    {
                        byte[] arrbyte35 = { 0xF3, 0x0F, 0x5F, opByte2 };
						Code(arrbyte35);
					}
					else
					{
                        byte[] arrbyte36 = { 0xF2, 0x0F, 0x5F, opByte2 };
						Code(arrbyte36);
					}
					break;
				case Operator.MIN:
                    if (bSingle)
                    {
                        byte[] arrbyte37 = { 0xF3, 0x0F, 0x5D, opByte2 };
						Code(arrbyte37);
					}
					else
					{
                        byte[] arrbyte38 = { 0xF2, 0x0F, 0x5D, opByte2 };
						Code(arrbyte38);
					}
					break;
				case Operator.SQRT:
                    if (bSingle)
                    {
                        byte[] arrbyte39 = { 0xF3, 0x0F, 0x51, opByte2 };
						Code(arrbyte39);
					}
					else
					{
                        byte[] arrbyte40 = { 0xF2, 0x0F, 0x51, opByte2 };
						Code(arrbyte40);
					}
					break;

				//------------------------------------ Operators not directly supported by SSE2 -----
				// use the FPU registers for this
				case Operator.NEG:
				case Operator.EXP:
				case Operator.LN:
					// RegDest is spilled to a new stack slot, loaded into the FPU from [ESP],
					// operated on there, and stored back to the same slot. It is then reloaded
					// into RegDest, which also releases the slot. Reg1 is not used on this path.
					CodePushXMM(RegDest, tc);

					CPU.CodeLoadFPU(Register.NONE, Register.ESP, tc, 0, Register.NONE, -1);
                    CPU.CodeFPUOp(op, false);
                    CPU.CodeStoreFPU(Register.NONE, Register.ESP, tc, 0, Register.NONE, -1, true);

                    CodePopXMM(RegDest, tc);
                    break;

                default:
                    _codegen.DebugAssert(false, "Invalid SSE operation");
                    break;
            }
        }
        #endregion

        // Register Operation Memory
        #region CodeRMemOp
        public void CodeRMemOp(Operator op, TypeClass tc, XMMRegister RegDest, Int32 usArea, Int32 nOffset)
        {
            // Combines RegDest with a value in memory, addressed from nOffset. A relocation entry
            // ties the instruction's address field to area usArea.
            _codegen.DebugAssert(Adapter.IsReal(tc), "Invalid SSE type");

            bool bDouble = (tc == TypeClass.REAL64);

            int reloffs = -1; // -1 is an invalid offset

            _ms.SetLength(0);

			switch (op)
            {
                case Operator.ADD:
                    if (bDouble)
                    {
                        _bw.Write((Byte)0xF2);
                    }
                    else
                    {
                        _bw.Write((Byte)0xF3);
                    }

                    _bw.Write((Byte)0x0F);
                    _bw.Write((Byte)0x58);
                    // reloffs counts the prefix and opcode bytes written so far, which is where
                    // the ModRM part begins. It is 3 for the prefixed forms and 2 for the
                    // single-precision compare, which has no prefix.
                    reloffs = 3;
                    break;

                case Operator.SUB:
                    if (bDouble)
                    {
                        _bw.Write((Byte)0xF2);
                    }
                    else
                    {
                        _bw.Write((Byte)0xF3);
                    }

                    _bw.Write((Byte)0x0F);
                    _bw.Write((Byte)0x5C);
                    reloffs = 3;
                    break;

                case Operator.MUL:
                    if (bDouble)
                    {
                        _bw.Write((Byte)0xF2);
                    }
                    else
                    {
                        _bw.Write((Byte)0xF3);
                    }

                    _bw.Write((Byte)0x0F);
                    _bw.Write((Byte)0x59);
                    reloffs = 3;
                    break;

                case Operator.DIV:
                    if (bDouble)
                    {
                        _bw.Write((Byte)0xF2);
                    }
                    else
                    {
                        _bw.Write((Byte)0xF3);
                    }

                    _bw.Write((Byte)0x0F);
                    _bw.Write((Byte)0x5E);
                    reloffs = 3;
                    break;

                case Operator.EQ:
                case Operator.NEQ:
                case Operator.LT:
                case Operator.GT:
                case Operator.LE:
                case Operator.GE:
                    if (!bDouble)
                    {
                        _bw.Write((Byte)0x0F);
                        _bw.Write((Byte)0x2F);
                        reloffs = 2;
                    }
                    else
                    {
                        _bw.Write((Byte)0x66);
                        _bw.Write((Byte)0x0F);
                        _bw.Write((Byte)0x2F);
                        reloffs = 3;
                    }
                    break;

                case Operator.MAX:
                    if (bDouble)
                    {
                        _bw.Write((Byte)0xF2);
                    }
                    else
                    {
                        _bw.Write((Byte)0xF3);
                    }

                    _bw.Write((Byte)0x0F);
                    _bw.Write((Byte)0x5F);
                    reloffs = 3;
                    break;
                case Operator.MIN:
                    if (bDouble)
                    {
                        _bw.Write((Byte)0xF2);
                    }
                    else
                    {
                        _bw.Write((Byte)0xF3);
                    }
                    _bw.Write((Byte)0x0F);
                    _bw.Write((Byte)0x5D);
                    reloffs = 3;
                    break;
                case Operator.SQRT:
                    if (bDouble)
                    {
                        _bw.Write((Byte)0xF2);
                    }
                    else
                    {
                        _bw.Write((Byte)0xF3);
                    }
                    _bw.Write((Byte)0x0F);
                    _bw.Write((Byte)0x51);
                    reloffs = 3;
                    break;

                default:
                    _codegen.DebugAssert(false, "Invalid SSE operation");
                    break;
            }

            // Adding the count returned by CodeModRegRm gives the offset passed to AddRelocation.
            // Example: a REAL32 compare starts at 2, so the relocation offset is 2 plus that
            // count. The absolute forms pass true here, the relative forms false.
            reloffs += CPU.CodeModRegRm(RegDest.Num, Register.NONE, Register.NONE, -1, nOffset, true, _bw);

            // Flushing the writer puts its buffered bytes into _ms before ToArray copies them.
            _bw.Flush();
            _ms.Flush();
            // out..
            int nInstructionIndex = Code(_ms.ToArray());

            // The index returned by Code identifies the instruction just emitted, so the
            // relocation attaches to that entry.
            CPU.AddRelocation(nInstructionIndex, usArea, reloffs);
        }
        #endregion

        // Load / Store
        #region CodeLoadAbsolute
        //mov eax, [xxxx +ebx*y]
        public void CodeLoadAbsolute(int nAddress, int iArea, TypeClass tc, XMMRegister RegDest, Register byRegIndex, Int32 nScale)
        {
            // Loads RegDest from nAddress in area iArea, optionally indexed by byRegIndex scaled
            // by nScale. The same relocation scheme as CodeRMemOp is used, with the load opcode 0F
            // 10.
            _codegen.DebugAssert(Adapter.IsReal(tc), "Invalid SSE type");

            bool bDouble = (tc == TypeClass.REAL64);
            
            _ms.SetLength(0);
            
            // opcode
            if (bDouble)
            {
                _bw.Write((byte)0xF2);
            }
            else
            {
                _bw.Write((byte)0xF3);
            }

            _bw.Write((byte)0x0F);
            _bw.Write((byte)0x10);

            // 3 is the length of the prefix plus 0F 10. Adding the count returned by CodeModRegRm
            // gives the offset passed to AddRelocation.
            int nOffset = 3;
            nOffset += CPU.CodeModRegRm(RegDest.Num, Register.NONE, byRegIndex, nScale, nAddress, true, _bw);

            _bw.Flush();
            _ms.Flush();

            // and into the buffer
            int nInstructionIndex = Code(_ms.ToArray());

            CPU.AddRelocation(nInstructionIndex, iArea, nOffset);
        }
        #endregion

        #region CodeStoreAbsolute
        //mov [xxxx +ebx*y], eax
        public void CodeStoreAbsolute(int nAddress, int iArea, TypeClass tc, XMMRegister RegSource, Register byRegIndex, Int32 nScale)
        {
            // Mirrors CodeLoadAbsolute. The register number goes in the same ModRM field, and only
            // the opcode byte 0F 11 makes this a store to memory.
            _codegen.DebugAssert(Adapter.IsReal(tc), "Invalid SSE type");

            bool bDouble = (tc == TypeClass.REAL64);

            _ms.SetLength(0);

            // opcode
            if (bDouble)
            {
                _bw.Write((byte)0xF2);
            }
            else
            {
                _bw.Write((byte)0xF3);
            }


            _bw.Write((byte)0x0F);
            _bw.Write((byte)0x11);

            int nOffset = 3;
            nOffset += CPU.CodeModRegRm(RegSource.Num, Register.NONE, byRegIndex, nScale, nAddress, true, _bw);

            _bw.Flush();
            _ms.Flush();

            // out..
            Int32 nInstructionIndex = Code(_ms.ToArray());

            CPU.AddRelocation(nInstructionIndex, iArea, nOffset);
        }
        #endregion

        #region CodeLoadRelative

        /// <summary>
        /// Addresses memory through a base register plus an optional scaled index and nOffset, such
        /// as [ESP+0]. No relocation is recorded, so the count returned by CodeModRegRm is not
        /// needed.
        /// </summary>
        public void CodeLoadRelative(XMMRegister RegDest, Register byRegBase, TypeClass tc, Int32 nOffset, Register byRegIndex, Int32 nScale)
        {
            _codegen.DebugAssert(Adapter.IsReal(tc), "Invalid SSE type");

            bool bDouble = (tc == TypeClass.REAL64);
            
            _ms.SetLength(0);
            
            // opcode
            if (bDouble)
            {
                _bw.Write((byte)0xF2);
            }
            else
            {
                _bw.Write((byte)0xF3);
            }


            _bw.Write((byte)0x0F);
            _bw.Write((byte)0x10);

            CPU.CodeModRegRm(RegDest.Num, byRegBase, byRegIndex, nScale, nOffset, false, _bw);

            _bw.Flush();
            _ms.Flush();

            // out..
            Code(_ms.ToArray());
        }

        #endregion

        #region CodeStoreRelative

        /// <summary>
        /// Same encoding as CodeLoadRelative except for the store opcode 0F 11. CodePushXMM uses it
        /// to write a register to [ESP].
        /// </summary>
        public void CodeStoreRelative(XMMRegister RegSrc, Register byRegBase, TypeClass tc, Int32 nOffset, Register byRegIndex, Int32 nScale)
        {
            _codegen.DebugAssert(Adapter.IsReal(tc), "Invalid SSE type");

            bool bDouble = (tc == TypeClass.REAL64);

            _ms.SetLength(0);

            // opcode
            if (bDouble)
            {
                _bw.Write((byte)0xF2);
            }
            else
            {
                _bw.Write((byte)0xF3);
            }


            _bw.Write((byte)0x0F);
            _bw.Write((byte)0x11);

            CPU.CodeModRegRm(RegSrc.Num, byRegBase, byRegIndex, nScale, nOffset, false, _bw);

            _bw.Flush();
            _ms.Flush();

            // out..
            Code(_ms.ToArray());

            
        }
        #endregion

        // Stack Operations (Push / Pop)
        #region CodePushXMM
        private void CodePushXMM(XMMRegister reg, TypeClass tc)
        {
            // The slot, 4 bytes for REAL32 and 8 for REAL64, is reserved first so that [ESP]
            // addresses it when the store runs.
            if (tc == TypeClass.REAL32)
                CPU.CodeAllocateStack(4, true);
            else if (tc == TypeClass.REAL64)
                CPU.CodeAllocateStack(8, true);
            else
                _codegen.DebugAssert(false, "Invalid SSE type");

            CodeStoreRelative(reg, Register.ESP, tc, 0, Register.NONE, -1);
        }
        #endregion

        #region CodePopXMM
        private void CodePopXMM(XMMRegister reg, TypeClass tc)
        {
            // The load comes before the stack is released, because [ESP] addresses the slot only
            // while it is reserved. Push and pop must use the same tc so the byte counts match.
            CodeLoadRelative(reg, Register.ESP, tc, 0, Register.NONE, -1);
            if (tc == TypeClass.REAL32)
                CPU.CodeClearStack(4, true);
            else if (tc == TypeClass.REAL64)
                CPU.CodeClearStack(8, true);
            else
                _codegen.DebugAssert(false, "Invalid SSE type");
        }
        #endregion


        // Conversion and Rounding
        public XMMRegister CodeConvert(XMMRegister RegSrc, TypeClass tcFrom, TypeClass tcTo)
        {
            // The same type needs no code, and the input register is returned unchanged.
            if (tcFrom == tcTo)
                return RegSrc;

            switch (tcTo)
            {
                case TypeClass.REAL32:
                case TypeClass.REAL64:
                    switch (tcFrom)
                    {
                        case TypeClass.REAL32:
                        case TypeClass.REAL64:
                            // Real-to-real conversion works in place: both ModRM fields name
                            // RegSrc, so the returned register is the caller's own. Example:
                            // RegSrc 2 gives 0xC0|0x10|0x02 = 0xD2.
                            Byte opByte = (Byte)(0xC0 | (RegSrc.Num << 3) | (RegSrc.Num));

                            if (tcTo == TypeClass.REAL64) // cvtss2sd
                            {
                                byte[] op = { 0xF3, 0x0F, 0x5A, opByte };
                                Code(op);
                            }
                            else if (tcTo == TypeClass.REAL32) // cvtsd2ss
                            {
                                byte[] op = { 0xF2, 0x0F, 0x5A, opByte };
                                Code(op);
                            }
                            else
                            {
                                _codegen.DebugAssert(false, "Invalid SSE2 conversion!");
                            }

                            return RegSrc;

                        case TypeClass.BOOL:
                        case TypeClass.BIT:
                        case TypeClass.BYTE:
                        case TypeClass.WORD:
                        case TypeClass.DWORD:
						case TypeClass.SINT8:
                        case TypeClass.SINT16:
                        case TypeClass.SINT32:
                        case TypeClass.UINT8:
                        case TypeClass.UINT16:
                        case TypeClass.UINT32:
                        case TypeClass.TIME:
                        case TypeClass.DATE:
                        case TypeClass.DATE_AND_TIME:
                        case TypeClass.TOD:
                        case TypeClass.REFERENCE:
                        case TypeClass.ENUM:
                            // An integer source is not in an XMM register, so RegSrc must be null
                            // and a new register is allocated for the result. That register is
                            // returned and can be released through FreeRegister.
                            _codegen.DebugAssert(RegSrc == null && Adapter.IsSigned(tcFrom), "Invalid SSE2 conversion!");

                            XMMRegister regDest = AllocateRegister();

                            // The rm field is left 0, which in register mode names EAX, so the
                            // signed integer is converted from EAX.
                            Byte opByteSrcToDest = (Byte)(0xC0 | (regDest.Num << 3));

                            if (tcTo == TypeClass.REAL32)
                            {
                                if (Adapter.IsSigned(tcFrom))
                                {
                                    byte[] op = { 0xF3, 0x0F, 0x2A, opByteSrcToDest };
                                    Code(op);
                                }
                                else
                                {
                                    _codegen.DebugAssert(false, "Invalid SSE2 conversion!");
                                }
                            }
                            else if (tcTo == TypeClass.REAL64)
                            {
                                if (Adapter.IsSigned(tcFrom))
                                {
                                    byte[] op = { 0xF2, 0x0F, 0x2A, opByteSrcToDest };
                                    Code(op);
                                }
                                else
                                {
                                    _codegen.DebugAssert(false, "Invalid SSE2 conversion!");
                                }
                            }
                            else
                            {
                                _codegen.DebugAssert(false, "Invalid SSE2 conversion!");
                            }

                            return regDest;
                        
                        default:
                            _codegen.DebugAssert(false, "Invalid SSE2 conversion!");
                            break;
                    }
                    break;

                default:
                    _codegen.DebugAssert(false, "Invalid SSE2 conversion!");
                    break;
            }

            // Types not handled above reach this point after a debug assertion and return null.
            return null;
        }

        // Registermanagement
        public XMMRegister AllocateRegister()
        {
            // Allocation and freeing are delegated to the register manager; each register obtained
            // here is handed back through FreeRegister.
            return _regMan.AllocateRegister();
        }

        public void FreeRegister(XMMRegister reg)
        {
            _regMan.FreeRegister(reg);
        }

        public void CheckRegisterManager()
        {
            // An inconsistent manager state is reported only through a debug assertion; nothing is
            // reset or repaired.
            if (false == _regMan.CheckState())
            {
                _codegen.DebugAssert(false, "SSE2 registermanager: Invalid state");
            }
        }

        // Emits the bytes and marks the instruction as SSE instruction
        private int Code(params byte[] by)
        {
            // CPU.Code returns the index of the new entry in CompiledCode. That entry is cast to
            // Instruction and flagged as SSE, and the index is returned so callers can attach
            // relocations.
            int nInstructionIndex = CPU.Code(by);
            (CPU.CompiledCode[nInstructionIndex] as CompiledCode.Instruction).IsSSEInstruction = true;
            return nInstructionIndex;
        }
    }
    #region physical SSE2_registers
    /// <summary>
    /// Holds one physical XMM register's number and a usage count. Allocate and Free change the
    /// count by one, and Used is true while the count is above zero. EverUsed stays true after any
    /// Allocate or Free until Reset clears both.
    /// </summary>
    public class XMMRegister
    {
        int m_nUsage;
        bool m_bEverUsed;
        /// <summary>
        /// The constructor replaces 0xFF with its argument. Num is shifted into three-bit ModRM
        /// fields, so the encodings above assume a value from 0 to 7.
        /// </summary>
        byte m_byRegisterNumber = 0xFF;

        public XMMRegister(byte byRegisterNumber)
        {
            m_byRegisterNumber = byRegisterNumber;
            m_nUsage = 0;
            m_bEverUsed = false;
        }

        public void Reset()
        {
            m_nUsage = 0;
            m_bEverUsed = false;
        }

        public byte Num { get { return this.m_byRegisterNumber; } }
        public void Allocate() { m_nUsage++; m_bEverUsed = true; }
        public void Free() { m_nUsage--; m_bEverUsed = true; }

        public bool Used { get { return m_nUsage > 0; } }
        public int Usage { get { return m_nUsage; } }
        public bool EverUsed { get { return m_bEverUsed; } }
    }
    #endregion

}
