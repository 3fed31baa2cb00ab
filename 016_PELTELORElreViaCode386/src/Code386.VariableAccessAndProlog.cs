/*
 * Emits i386 code for variable loads and stores and for the function prolog and epilog. Each
 * access method gets an index register and scale from HandleIndexPreLoad, branches on the access
 * mode flags (address read, value read, write, conditional set or reset) and ends with
 * HandleIndexPostLoad. Values travel in TopOfStack.XMMRegister for SSE classes, in EAX and ECX for
 * two-register classes, and in EAX otherwise. Instance members are addressed from EBX,
 * dereferenced members from the base address left in EAX, frame variables from EBP or ESP, and
 * absolute variables by area and address. CodeFunctionProlog sets up EBP, the stack allocation and
 * EBX, and CodeFunctionEpilog must undo them in mirror order.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;


#pragma warning disable 1591

namespace PELTELOR.ElreVia.Code386
{
    /// <summary>
    /// Componet for i386 CPU platforms. This componet implement the ICodegenerator, IDisassembler, ICodegenerator2, IDisassembler2 and ICodegenerator3 interfaces.
    /// </summary>
    public partial class Code386 : ICodegenerator4, IDisassembler2
    {
        /// <summary>
        /// Generates the load of a variable constant.
        /// </summary>
        /// <param name="varexp">The variable expression for the constant.</param>
        /// <param name="literal">The literal value for the constant.</param>
        public void GenerateVarConstant(IVariableExpression varexp, ILiteralValue literal)
        {
            // The class decides whether the literal goes to SSE or the integer unit. With
            // bVersionGreaterEqualV34200 set, the class of the dereferenced type is used instead
            // of the variable type's own class.
            TypeClass tclass = varexp.Type.Class;

            if (bVersionGreaterEqualV34200)
                tclass = varexp.Type.DeRefType.Class;
            // With SSE2 enabled, the top of stack must not already own an XMM register, because
            // the SSE branch below allocates a fresh one and overwrites the slot.
            if (m_bSSE2)
                DebugAssert(this.TopOfStack.XMMRegister == null, "Register already allocated");
            // SSE classes get the literal in a newly allocated XMM register recorded on the top of
            // stack; every other class gets it through LoadLiteral into EAX.
            if (this.UseSSE(tclass))
            {
                this.TopOfStack.XMMRegister = this.m_SSE2Unit.AllocateRegister();
                this.m_SSE2Unit.LoadLiteral(this.TopOfStack.XMMRegister, literal, tclass);
            }
            else
            {
                LoadLiteral(literal, tclass, Register.EAX);
            }
        }

        /// <summary>
        /// Generates an instance access.
        /// </summary>
        /// <param name="deref">The dereference instance (can be null)</param>
        /// <param name="nOffset">The offset of the instance</param>
        /// <param name="indexinfo">Index information</param>
        /// <param name="ctype">Compiled type</param>
        /// <param name="am">Access mode</param>
        /// <returns></returns>
        public bool GenerateInstanceAccess(IDeRefAccessExpression deref, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, IAccessMode am)
        {
            // These defaults are filled by HandleIndexPreLoad and passed to every address form
            // below. HandleIndexPostLoad at the end must be reached on every path to pair with it.
            Register indexReg = Register.NONE;
            int scale = 0;
            HandleIndexPreLoad(indexinfo, am, out indexReg, out scale);
            // ACCESS_READ is tested first, so when it is set only the effective address EBX +
            // nOffset + index*scale is put in EAX and the value branches are skipped. EBX holds
            // the instance pointer that CodeFunctionProlog loads for function blocks.
            if (am.GetAccessMode(AccessModeFlags.ACCESS_READ))
                this.m_cpu.CodeLoadRelativeAddress(Register.EAX, Register.EBX, nOffset, indexReg, scale);
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_READ_VALUE))
            {
                if (this.UseSSE(ctype.Class))
                {
                    this.TopOfStack.XMMRegister = this.m_SSE2Unit.AllocateRegister();
                    this.m_SSE2Unit.CodeLoadRelative(this.TopOfStack.XMMRegister, Register.EBX, ctype.Class, nOffset, indexReg, scale);
                }
                else
                {
                    if (Use2Reg(ctype.Class))
                    {
                        // A two-register class is handled as two DWORDs: the high half at nOffset
                        // + 4 into ECX and the low half at nOffset into EAX. For nOffset 8 that
                        // reads ECX from [EBX+12] and EAX from [EBX+8].
                        this.m_cpu.CodeLoadRelative(Register.ECX, Register.EBX, TypeClass.CLASS_PTR, nOffset + 4, indexReg, scale); // DWORD
                        this.m_cpu.CodeLoadRelative(Register.EAX, Register.EBX, TypeClass.CLASS_PTR, nOffset, indexReg, scale); // DWORD
                    }
                    else
                        this.m_cpu.CodeLoadRelative(Register.EAX, Register.EBX, ctype.Class, nOffset, indexReg, scale);
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_WRITE))
            {
                // For a write, the value to store is already in the top-of-stack XMM register, in
                // EAX:ECX, or in EAX, matching where the value-read branch leaves a loaded value.
                if (this.UseSSE(ctype.Class))
                    this.m_SSE2Unit.CodeStoreRelative(this.TopOfStack.XMMRegister, Register.EBX, ctype.Class, nOffset, indexReg, scale);
                else
                    if (Use2Reg(ctype.Class))
                    {
                        // The two DWORD halves are stored with false as the last argument. Only
                        // the single-register store passes IsStatement().
                        this.m_cpu.CodeStoreRelative(Register.EAX, Register.EBX, TypeClass.CLASS_PTR, nOffset, indexReg, scale, false); // DWORD
                        this.m_cpu.CodeStoreRelative(Register.ECX, Register.EBX, TypeClass.CLASS_PTR, nOffset + 4, indexReg, scale, false); // DWORD
                    }
                    else
                        this.m_cpu.CodeStoreRelative(Register.EAX, Register.EBX, ctype.Class, nOffset, indexReg, scale, IsStatement());
            }
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_SET) || am.GetAccessMode(AccessModeFlags.ACCESS_RESET))
            {
                // Set and reset are conditional: EAX is ORed with itself to set the zero flag, and
                // a zero value jumps to the unique end label so the target is left untouched.
                string stLabelEnd = this.Adapter.MakeUniqueLabel("SETRESET_END");
                // Under bVersionGreaterEqualV33020 only the low byte is tested. For example, EAX =
                // 0x100 counts as zero and skips the store, whereas the DWORD test would treat it
                // as nonzero.
                if (bVersionGreaterEqualV33020)
                    this.m_cpu.CodeByteOp(Operator.Or, TypeClass.CLASS_BYTE, Register.EAX, Register.EAX);
                else
                    this.m_cpu.CodeIntOp(Operator.Or, TypeClass.CLASS_PTR, Register.EAX, Register.EAX); // DWORD
                GenerateJump(Condition.Zero, stLabelEnd, false);
                if (am.GetAccessMode(AccessModeFlags.ACCESS_SET))
                    this.m_cpu.CodeStoreRelative(Register.EAX, Register.EBX, ctype.Class, nOffset, indexReg, scale, IsStatement());
                else
                {
                    // Reset writes a literal zero, so EDX is reserved with UseReg before it is
                    // loaded and released with FreeReg afterwards. This keeps the register
                    // allocator from handing it out meanwhile, and EAX keeps the tested value.
                    this.m_cpu.UseReg(Register.EDX);
                    this.m_cpu.CodeLoadConstant(0, Register.EDX);
                    this.m_cpu.CodeStoreRelative(Register.EDX, Register.EBX, ctype.Class, nOffset, indexReg, scale, IsStatement());
                    this.m_cpu.FreeReg(Register.EDX);
                }
                this.m_cpu.DefineLabel(stLabelEnd);
            }
            else
                DebugAssert(false, "AccessMode not defined!");
            HandleIndexPostLoad(indexinfo);
            // Every path, including the undefined-mode assertion, ends here and returns true.
            return true;
        }

        /// <summary>
        /// Generate a bit access.
        /// </summary>
        /// <param name="varexp">The expression containing the variable.</param>
        /// <param name="ctype">Compiled type of the bit access.</param>
        /// <param name="am">Access mode</param>
        /// <param name="nBitNr">Bit number on the variable.</param>
        public void GenerateBitAccess(IExpression varexp, ICompiledType ctype, IAccessMode am, int nBitNr)
        {
            // BitAccess turns the access mode and bit number into an Access kind. NONE is only
            // asserted against, not handled.
            Access access = this.BitAccess(am, nBitNr);
            DebugAssert(access != Access.NONE, "Unknown bit access");
            // For any access other than a plain read, EAX holds a value needed by the bit
            // operation. Generating the variable below writes EAX, so the value is parked in EDX
            // first.
            if (access != Access.ACCESS_READ)
            {
                this.m_cpu.UseReg(Register.EDX);
                this.m_cpu.CodeMove(Register.EDX, Register.EAX);
            }
            // The variable is generated in ACCESS_READ mode so that CodeBitAccess works on the
            // result it leaves, using the class of the dereferenced type and the bit number.
            SetAccessMode(varexp, AccessModeFlags.ACCESS_READ);
            AdapterGenerate(varexp);
            this.CodeBitAccess(access, ctype.DeRefType.Class, nBitNr);
            if (access != Access.ACCESS_READ)
            {
                // After the bit operation the saved value goes back into EAX and EDX is released,
                // so callers see EAX as it was on entry.
                this.m_cpu.CodeMove(Register.EAX, Register.EDX);
                this.m_cpu.FreeReg(Register.EDX);
            }
        }

        /// <summary>
        /// Generates a dereference expression.
        /// </summary>
        /// <param name="deref">Dereference expression with base</param>
        /// <param name="nOffset">Offset on base</param>
        /// <param name="indexinfo">Index information</param>
        /// <param name="ctype">Compiled type of the access</param>
        /// <param name="am">Access mode</param>
        /// <returns></returns>
        public bool Generate(IDeRefAccessExpression deref, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, IAccessMode am)
        {
            Register indexReg = Register.NONE;
            int scale = 0;
            HandleIndexPreLoad(indexinfo, am, out indexReg, out scale);
            // When bSpare is set (statement context and bVersionGreaterEqualV34300), the moves
            // that copy the stored value back into EAX and ECX are omitted. EDX and ESI are still
            // freed.
            bool bSpare = this.IsStatement() && this.bVersionGreaterEqualV34300;
            // Generating deref.Base below overwrites EAX with the base address. So for write, set
            // and reset of classes that use neither the FPU nor SSE, the value in EAX is saved in
            // EDX first.
            if (am.GetAccessMode(AccessModeFlags.ACCESS_WRITE) || am.GetAccessMode(AccessModeFlags.ACCESS_SET) || am.GetAccessMode(AccessModeFlags.ACCESS_RESET))
            {
                if (!this.m_cpu.IsRealWithFPU(ctype.Class) && !this.UseSSE(ctype.Class))
                {
                    this.m_cpu.UseReg(Register.EDX);
                    this.m_cpu.CodeMove(Register.EDX, Register.EAX);
                    // Only for two-register writes under bVersionGreaterEqualV33220 is the high
                    // half in ECX also saved, into ESI. Without the flag, the high-half store
                    // further down reads ECX directly.
                    if (bVersionGreaterEqualV33220 && am.GetAccessMode(AccessModeFlags.ACCESS_WRITE) && Use2Reg(ctype.Class))
                    {
                        this.m_cpu.UseReg(Register.ESI);
                        this.m_cpu.CodeMove(Register.ESI, Register.ECX);
                    }
                }
            }
            // From here on EAX holds the base address, and every load and store below is relative
            // to it.
            this.AdapterGenerate(deref.Base);

            if (am.GetAccessMode(AccessModeFlags.ACCESS_READ))
            {
                // ACCESS_READ yields only the effective address. It returns early after releasing
                // the index, so it skips the common post-load call at the end.
                this.m_cpu.CodeLoadRelativeAddress(Register.EAX, Register.EAX, nOffset, indexReg, scale);
                HandleIndexPostLoad(indexinfo);
                return true;
            }
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_READ_VALUE))
            {
                if (this.UseSSE(ctype.Class))
                {
                    this.TopOfStack.XMMRegister = this.m_SSE2Unit.AllocateRegister();
                    this.m_SSE2Unit.CodeLoadRelative(this.TopOfStack.XMMRegister, Register.EAX, ctype.Class, nOffset, indexReg, scale);
                }
                else
                {
                    if (Use2Reg(ctype.Class))
                    {
                        // The high half is loaded into ECX before the low half goes into EAX,
                        // because EAX is the base register and loading it first would spoil the
                        // address for the second load.
                        this.m_cpu.CodeLoadRelative(Register.ECX, Register.EAX, TypeClass.CLASS_PTR, nOffset + 4, indexReg, scale); // DWORD
                        this.m_cpu.CodeLoadRelative(Register.EAX, Register.EAX, TypeClass.CLASS_PTR, nOffset, indexReg, scale); // DWORD
                    }
                    else
                        this.m_cpu.CodeLoadRelative(Register.EAX, Register.EAX, ctype.Class, nOffset, indexReg, scale);
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_WRITE))
            {
                if (this.UseSSE(ctype.Class))
                    this.m_SSE2Unit.CodeStoreRelative(this.TopOfStack.XMMRegister, Register.EAX, ctype.Class, nOffset, indexReg, scale);
                else
                {
                    if (Use2Reg(ctype.Class))
                    {
                        // The low half comes from EDX, where the value was saved before the base
                        // was generated. The high half comes from ESI or ECX, depending on which
                        // one held the saved copy.
                        this.m_cpu.CodeStoreRelative(Register.EDX, Register.EAX, TypeClass.CLASS_PTR, nOffset, indexReg, scale, false); // DWORD
                        if (bVersionGreaterEqualV33220)
                            this.m_cpu.CodeStoreRelative(Register.ESI, Register.EAX, TypeClass.CLASS_PTR, nOffset + 4, indexReg, scale, false); // DWORD
                        else
                            this.m_cpu.CodeStoreRelative(Register.ECX, Register.EAX, TypeClass.CLASS_PTR, nOffset + 4, indexReg, scale, false); // DWORD
                    }
                    else
                        this.m_cpu.CodeStoreRelative(Register.EDX, Register.EAX, ctype.Class, nOffset, indexReg, scale, IsStatement());
                }
                // This undoes the saving done before the base generation: ECX and EAX get the
                // stored value back unless bSpare is set, and the saved registers are released in
                // every case.
                if (!this.m_cpu.IsRealWithFPU(ctype.Class) && !this.UseSSE(ctype.Class))
                {
                    if (bVersionGreaterEqualV33220 && Use2Reg(ctype.Class))
                    {
                        if (!bSpare)
                            this.m_cpu.CodeMove(Register.ECX, Register.ESI);
                        this.m_cpu.FreeReg(Register.ESI);
                    }
                    if (!bSpare)
                        this.m_cpu.CodeMove(Register.EAX, Register.EDX);
                    this.m_cpu.FreeReg(Register.EDX);
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_SET) || am.GetAccessMode(AccessModeFlags.ACCESS_RESET))
            {
                // Here the condition is tested in EDX, because EAX now holds the base address.
                string stLabelEnd = this.Adapter.MakeUniqueLabel("SETRESET_END");
                if (bVersionGreaterEqualV33020)
                    this.m_cpu.CodeByteOp(Operator.Or, TypeClass.CLASS_BYTE, Register.EDX, Register.EDX);
                else
                    this.m_cpu.CodeIntOp(Operator.Or, TypeClass.CLASS_PTR, Register.EDX, Register.EDX); // DWORD
                GenerateJump(Condition.Zero, stLabelEnd, false);
                if (am.GetAccessMode(AccessModeFlags.ACCESS_SET))
                    this.m_cpu.CodeStoreRelative(Register.EDX, Register.EAX, ctype.Class, nOffset, indexReg, scale, IsStatement());
                else
                {
                    // Reset needs a zero register other than EAX (the base) and EDX (the saved
                    // value), so ESI is reserved, used and freed around the store.
                    this.m_cpu.UseReg(Register.ESI);
                    this.m_cpu.CodeLoadConstant(0, Register.ESI);
                    this.m_cpu.CodeStoreRelative(Register.ESI, Register.EAX, ctype.Class, nOffset, indexReg, scale, IsStatement());
                    this.m_cpu.FreeReg(Register.ESI);
                }
                this.m_cpu.DefineLabel(stLabelEnd);
                // As in the write branch, the saved value is copied back into EAX unless bSpare is
                // set, and EDX is freed.
                if (!this.m_cpu.IsRealWithFPU(ctype.Class))
                {
                    if (!bSpare)
                        this.m_cpu.CodeMove(Register.EAX, Register.EDX);
                    this.m_cpu.FreeReg(Register.EDX);
                }
            }
            else
                DebugAssert(false, "AccessMode not defined!");
            HandleIndexPostLoad(indexinfo);
            return true;
        }

        /// <summary>
        /// Generate a variable access. The variable is on the stack (scratch) frame.
        /// </summary>
        /// <param name="varexp">Variable expression </param>
        /// <param name="nOffset">Offset of the variable on the stack (scratch) frame.</param>
        /// <param name="indexinfo">Index information</param>
        /// <param name="ctype">Compiled type of the access</param>
        /// <param name="nTypeSize">Size of a single element of the type</param>
        /// <param name="am">Access mode</param>
        public void GenerateVarRelative(IVariableExpression varexp, int nOffset, IIndexInfo indexinfo, ICompiledType ctype, int nTypeSize, IAccessMode am)
        {
            // Frame variables are addressed from EBP, the frame pointer set in the prolog.
            // ACCESS_INSTANCE_ADR switches the base to ESP.
            Register baseReg = Register.EBP;
            Register indexReg = Register.NONE;
            int scale = 0;
            HandleIndexPreLoad(indexinfo, am, out indexReg, out scale);
            if (am.GetAccessMode(AccessModeFlags.ACCESS_INSTANCE_ADR))
                baseReg = Register.ESP;

            // Unlike the instance and dereference forms, the address-only load here happens only
            // when ACCESS_READ_VALUE and ACCESS_READ are both set. Otherwise the value is loaded
            // into XMM, EAX:ECX or EAX.
            if (am.GetAccessMode(AccessModeFlags.ACCESS_READ_VALUE))
            {
                if (am.GetAccessMode(AccessModeFlags.ACCESS_READ))
                    this.m_cpu.CodeLoadRelativeAddress(Register.EAX, baseReg, nOffset, indexReg, scale);
                else if (this.UseSSE(ctype.Class))
                {
                    this.TopOfStack.XMMRegister = this.m_SSE2Unit.AllocateRegister();
                    this.m_SSE2Unit.CodeLoadRelative(this.TopOfStack.XMMRegister, baseReg, ctype.Class, nOffset, indexReg, scale);
                }
                else
                {
                    if (Use2Reg(ctype.Class))
                    {
                        // The base is EBP, not EAX, so the low half can be loaded into EAX first
                        // without disturbing the address of the high half at nOffset + 4.
                        this.m_cpu.CodeLoadRelative(Register.EAX, baseReg, TypeClass.CLASS_PTR, nOffset, indexReg, scale); // DWORD
                        this.m_cpu.CodeLoadRelative(Register.ECX, baseReg, TypeClass.CLASS_PTR, nOffset + 4, indexReg, scale); // DWORD
                    }
                    else
                        this.m_cpu.CodeLoadRelative(Register.EAX, baseReg, ctype.Class, nOffset, indexReg, scale);
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_WRITE))
            {
                if (this.UseSSE(ctype.Class))
                    this.m_SSE2Unit.CodeStoreRelative(this.TopOfStack.XMMRegister, baseReg, ctype.Class, nOffset, indexReg, scale);
                else
                {
                    if (Use2Reg(ctype.Class))
                    {
                        this.m_cpu.CodeStoreRelative(Register.EAX, baseReg, TypeClass.CLASS_PTR, nOffset, indexReg, scale, false); // DWORD
                        this.m_cpu.CodeStoreRelative(Register.ECX, baseReg, TypeClass.CLASS_PTR, nOffset + 4, indexReg, scale, false); // DWORD
                    }
                    else
                        this.m_cpu.CodeStoreRelative(Register.EAX, baseReg, ctype.Class, nOffset, indexReg, scale, IsStatement());
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_SET) || am.GetAccessMode(AccessModeFlags.ACCESS_RESET))
            {
                // This works like the other set/reset branches: the condition in EAX is tested by
                // byte or DWORD according to bVersionGreaterEqualV33020, and reset stores a zero
                // through a reserved EDX.
                string stLabelEnd = this.Adapter.MakeUniqueLabel("SETRESET_END");
                if (bVersionGreaterEqualV33020)
                    this.m_cpu.CodeByteOp(Operator.Or, TypeClass.CLASS_BYTE, Register.EAX, Register.EAX);
                else
                    this.m_cpu.CodeIntOp(Operator.Or, TypeClass.CLASS_PTR, Register.EAX, Register.EAX); // DWORD
                GenerateJump(Condition.Zero, stLabelEnd, false);
                if (am.GetAccessMode(AccessModeFlags.ACCESS_SET))
                    this.m_cpu.CodeStoreRelative(Register.EAX, baseReg, ctype.Class, nOffset, indexReg, scale, IsStatement());
                else
                {
                    this.m_cpu.UseReg(Register.EDX);
                    this.m_cpu.CodeLoadConstant(0, Register.EDX);
                    this.m_cpu.CodeStoreRelative(Register.EDX, baseReg, ctype.Class, nOffset, indexReg, scale, IsStatement());
                    this.m_cpu.FreeReg(Register.EDX);
                }
                this.m_cpu.DefineLabel(stLabelEnd);
            }
            else
                DebugAssert(false, "Unknwon access mode");
            HandleIndexPostLoad(indexinfo);
        }

        /// <summary>
        /// Generates an access to a direct address.
        /// </summary>
        /// <param name="addr">Expression containing the address.</param>
        /// <param name="iArea">Area of the address</param>
        /// <param name="nAddress">Address</param>
        /// <param name="ctype">Compiled type of the access</param>
        /// <param name="nTypeSize">Size of a single element of the type</param>
        /// <param name="am">Access mode</param>
        public void GenerateDirectAddress(IAddressExpression addr, int iArea, int nAddress, ICompiledType ctype, int nTypeSize, IAccessMode am)
        {
            // A direct address is treated as an absolute variable with no variable expression and
            // null index info. Its whole access-mode handling is that of GenerateVarAbsolut.
            GenerateVarAbsolut(null, iArea, nAddress, null, ctype, nTypeSize, am);
        }

        /// <summary>
        /// Generate a variable access. The variable is at an absolut address.
        /// </summary>
        /// <param name="varexp">Variable expression </param>
        /// <param name="iArea">Area of the address</param>
        /// <param name="nAddress">Address</param>
        /// <param name="indexinfo">Index information</param>
        /// <param name="ctype">Compiled type of the access</param>
        /// <param name="nTypeSize">Size of a single element of the type</param>
        /// <param name="am">Access mode</param>
        public void GenerateVarAbsolut(IVariableExpression varexp, int iArea, int nAddress, IIndexInfo indexinfo, ICompiledType ctype, int nTypeSize, IAccessMode am)
        {
            Register indexReg = Register.NONE;
            int scale = 0;
            HandleIndexPreLoad(indexinfo, am, out indexReg, out scale);
            // The branches mirror GenerateVarRelative, but address memory by area iArea and
            // address nAddress. For a two-register class, the high DWORD is at nAddress + 4.
            if (am.GetAccessMode(AccessModeFlags.ACCESS_READ_VALUE))
            {
                if (am.GetAccessMode(AccessModeFlags.ACCESS_READ))
                    this.m_cpu.CodeLoadAbsoluteAddress(nAddress, iArea, Register.EAX, indexReg, scale);
                else if (this.UseSSE(ctype.Class))
                {
                    this.TopOfStack.XMMRegister = this.m_SSE2Unit.AllocateRegister();
                    this.m_SSE2Unit.CodeLoadAbsolute(nAddress, iArea, ctype.Class, this.TopOfStack.XMMRegister, indexReg, scale);
                }
                else
                {
                    if (Use2Reg(ctype.Class))
                    {
                        this.m_cpu.CodeLoadAbsolute(nAddress, iArea, TypeClass.CLASS_PTR, Register.EAX, indexReg, scale); // DWORD
                        this.m_cpu.CodeLoadAbsolute(nAddress + 4, iArea, TypeClass.CLASS_PTR, Register.ECX, indexReg, scale); // DWORD
                    }
                    else
                        this.m_cpu.CodeLoadAbsolute(nAddress, iArea, ctype.Class, Register.EAX, indexReg, scale);
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_WRITE))
            {
                if (this.UseSSE(ctype.Class))
                    this.m_SSE2Unit.CodeStoreAbsolute(nAddress, iArea, ctype.Class, this.TopOfStack.XMMRegister, indexReg, scale);
                else
                {
                    if (Use2Reg(ctype.Class))
                    {
                        this.m_cpu.CodeStoreAbsolute(nAddress, iArea, TypeClass.CLASS_PTR, Register.EAX, indexReg, scale, false); // DWORD
                        this.m_cpu.CodeStoreAbsolute(nAddress + 4, iArea, TypeClass.CLASS_PTR, Register.ECX, indexReg, scale, false); // DWORD
                    }
                    else
                        this.m_cpu.CodeStoreAbsolute(nAddress, iArea, ctype.Class, Register.EAX, indexReg, scale, IsStatement());
                }
            }
            else if (am.GetAccessMode(AccessModeFlags.ACCESS_SET) || am.GetAccessMode(AccessModeFlags.ACCESS_RESET))
            {
                // In a conditional set/reset, the store to the absolute address happens only when
                // the tested value in EAX is nonzero. Reset writes zero from EDX, which is
                // reserved for that one store.
                string stLabelEnd = this.Adapter.MakeUniqueLabel("SETRESET_END");
                if (bVersionGreaterEqualV33020)
                    this.m_cpu.CodeByteOp(Operator.Or, TypeClass.CLASS_BYTE, Register.EAX, Register.EAX);
                else
                    this.m_cpu.CodeIntOp(Operator.Or, TypeClass.CLASS_PTR, Register.EAX, Register.EAX); // DWORD
                GenerateJump(Condition.Zero, stLabelEnd, false);
                if (am.GetAccessMode(AccessModeFlags.ACCESS_SET))
                    this.m_cpu.CodeStoreAbsolute(nAddress, iArea, ctype.Class, Register.EAX, indexReg, scale, IsStatement());
                else
                {
                    this.m_cpu.UseReg(Register.EDX);
                    this.m_cpu.CodeLoadConstant(0, Register.EDX);
                    this.m_cpu.CodeStoreAbsolute(nAddress, iArea, ctype.Class, Register.EDX, indexReg, scale, IsStatement());
                    this.m_cpu.FreeReg(Register.EDX);
                }
                this.m_cpu.DefineLabel(stLabelEnd);
            }
            else
                DebugAssert(false, "AccessMode not defined!");
            HandleIndexPostLoad(indexinfo);
        }

        /// <summary>
        /// Generates the POU prolog code for a compiled function, function block (or stub function or stub function block)
        /// </summary>
        /// <param name="signature">The signature description of the function, function block or stub function or stub function block.</param>
        /// <param name="nScratchSize">Scratch size</param>
        private void CodeFunctionProlog(ISignature signature, int nScratchSize)
        {
            // store ebp , needed for finding data via relative adresses
            this.m_cpu.CodePush(Register.EBP);
            // After EBP is pushed, EBP is set to ESP. This gives the fixed frame base that
            // GenerateVarRelative and the epilog's output load use for EBP-relative offsets.
            this.m_cpu.CodeMove(Register.EBP, Register.ESP);
            if (signature != null)
            {
                // Stack for the callee area plus scratch is allocated, and scratch starts right
                // after the callee area. For example, CalleeSize 16 and scratch 8 allocate 24
                // bytes with ScratchOffset 16. Without a signature nothing is allocated and
                // ScratchOffset is left as it was.
                this.m_cpu.CodeAllocateStack(signature.CalleeSize + nScratchSize);
                this.ScratchOffset = signature.CalleeSize;
            }
            // Four registers are saved here and restored by CodeFunctionEpilog in reverse order
            // (ESI, EDI, EDX, EBX). Changing this list means changing both methods.
            this.m_cpu.CodePush(Register.EBX);
            this.m_cpu.CodePush(Register.EDX);
            this.m_cpu.CodePush(Register.EDI);
            this.m_cpu.CodePush(Register.ESI);
            if (signature != null && signature.POUType == Operator.FUNCTION_BLOCK)
            {
                // For a function block, the instance pointer is read from its frame slot into EBX.
                // That is the base GenerateInstanceAccess uses for member accesses.
                int offsetInstPtr = this.Adapter.GetInstancePtrOffset(signature);
                // EBX: use for computing staging adress for self
                this.m_cpu.CodeLoadRelative(Register.EBX, Register.EBP, TypeClass.CLASS_PTR, offsetInstPtr);
                // For C++-compatible blocks, the pointer stored at the start of the instance is
                // followed, and the DWORD 4 bytes before its target is added to EBX. The adjusted
                // pointer is written back to the frame slot so later reads of that slot get it
                // too.
                if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_CPPCOMPATIBLE))
                {
                    this.m_cpu.CodeLoadRelative(Register.EAX, Register.EBX, TypeClass.CLASS_PTR, 0); // 0=_vfptr
                    this.m_cpu.CodeLoadRelative(Register.EAX, Register.EAX, TypeClass.CLASS_PTR, -4); // offset to _base -4 = _vfptr Addr = Pointer To Struct Addr
                    // EBX: use staging address as computed before (this)
                    this.m_cpu.CodeIntOp(Operator.Add, TypeClass.CLASS_PTR, Register.EBX, Register.EAX);
                    this.m_cpu.CodeStoreRelative(Register.EBX, Register.EBP, TypeClass.CLASS_PTR, offsetInstPtr, Register.NONE, 0, false);
                }
            }
        }

        /// <summary>
        /// Generates the POU epilog code for a compiled function, function block (or stub function or stub function block)
        /// </summary>
        /// <param name="signature">The signature description of the function, function block or stub function or stub function block.</param>
        /// <param name="nScratchSize">Scratch size</param>
        private void CodeFunctionEpilog(ISignature signature, int nScratchSize)
        {
            // Counts the emitted instructions: six fixed ones, plus one if the stack clear is
            // emitted. The epilog is padded with 2 * m_nBPLength minus that count in NOPs. For
            // example, m_nBPLength 4 with a stack clear gives 8 - 7 = 1 NOP.
            int opcodes = 6; //POP * 4, LEAVE, RET

            // For C++-compatible functions and function blocks with at least one output, the first
            // output is loaded into EAX, or EAX:ECX for two-register classes, from its
            // EBP-relative slot. This happens while the frame is still intact.
            if (signature != null && signature.HasAttribute(CompileAttributes.ATTRIBUTE_CPPCOMPATIBLE))
                if (signature.POUType == Operator.FUNCTION_BLOCK || signature.POUType == Operator.Function)
                    if (signature.Outputs.Length > 0)
                    {
                        IVariable output = signature.Outputs[0];
                        if (Use2Reg(output.Type.Class))
                        {
                            this.m_cpu.CodeLoadRelative(Register.EAX, Register.EBP, TypeClass.CLASS_PTR, output.DataLocation.Offset, Register.NONE, 0); // DWORD
                            this.m_cpu.CodeLoadRelative(Register.ECX, Register.EBP, TypeClass.CLASS_PTR, output.DataLocation.Offset + 4, Register.NONE, 0); // DWORD
                        }
                        else
                            this.m_cpu.CodeLoadRelative(Register.EAX, Register.EBP, output.CompiledType.DeRefType.Class, output.DataLocation.Offset);
                        // When the output class is a real kept on the FPU, the FPU entry count is
                        // lowered by one.
                        if (m_cpu.IsRealWithFPU(output.CompiledType.Class))
                            m_cpu.DecrementFPUEntries(1);
                    }

            // The pops mirror the prolog's pushes in reverse order, so every register gets back
            // its own saved value.
            this.m_cpu.CodePop(Register.ESI);
            this.m_cpu.CodePop(Register.EDI);
            this.m_cpu.CodePop(Register.EDX);
            this.m_cpu.CodePop(Register.EBX);
            if (signature != null)
            {
                // The amount cleared equals what the prolog allocated, CalleeSize plus scratch
                // size. Nothing is emitted, and the opcode count stays unchanged, when the total
                // is zero.
                int nStackClear = signature.CalleeSize + nScratchSize;
                if (nStackClear > 0)
                {
                    this.m_cpu.CodeClearStack(nStackClear);
                    opcodes++;
                }
            }
            this.m_cpu.CodeLeave();
            this.m_cpu.CodeRet();
            // A zero or negative difference emits no padding.
            int nNops = 2 * this.m_nBPLength - opcodes;
            if (nNops > 0)
                this.m_cpu.CodeNops(nNops);
        }

        /// <summary>
        /// Generates the POU prolog code for a compiled function, function block (or stub function or stub function block)
        /// </summary>
        /// <param name="cpou">The compiled function, function block (or stub function or stub function block)</param>
        private void GeneratePOUProlog(ICompiledPOU cpou)
        {
            // The exit label is reset before the new POU's code is emitted. When disassembling, a
            // comment naming the POU is written ahead of the code.
            this.m_stExitLabel = null;
            if (this.m_bDisassemble)
            {
                this.AppendComment(string.Format("Code for {0}", cpou.Name));
            }
            ISignature signature = this.Adapter.FindSignature(cpou.SignatureId);
            // The signature is looked up by the POU's id and passed with the scratch size.
            // CodeFunctionProlog also accepts a null signature and then skips the stack allocation
            // and instance setup.
            CodeFunctionProlog(signature, cpou.ScratchSize);
        }

        /// <summary>
        /// Generates the POU epilog code for a compiled function, function block (or stub function or stub function block)
        /// </summary>
        /// <param name="cpou">The compiled function, function block (or stub function or stub function block)</param>
        private void GeneratePOUEpilog(ICompiledPOU cpou)
        {
            // This is the counterpart of GeneratePOUProlog: same signature lookup and scratch
            // size, so the stack cleared matches the stack allocated. The closing disassembly
            // comment follows the return instruction.
            this.m_stExitLabel = null;
            ISignature signature = this.Adapter.FindSignature(cpou.SignatureId);
            CodeFunctionEpilog(signature, cpou.ScratchSize);
            if (this.m_bDisassemble)
                this.AppendComment(string.Format("End of {0}", cpou.Name));
        }
    }
}
