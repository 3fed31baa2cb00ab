/*
 * Turns typed operations for the PowerPC back end into either a request for a runtime helper
 * function or directly encoded 32-bit instruction words. NeedsExternalFunctionCall maps a
 * source/target type pair to a helper name and an extra type argument. It picks 32- or 64-bit real
 * routines from the FPU flags and some routine names from version flags. CodeOperatorConst builds
 * D-form and rlwinm instruction words field by field with InsertBits, appends them with
 * AppendInstruction, and returns false whenever the type, operator or constant can't be coded with
 * an immediate. Long integers live in a register pair, and the add path shows that the partner
 * register holds the high word. The remaining members expose stack layout offsets, byte order,
 * label definition and a register-manager state check.
 */
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodePPC
{
    public partial class PPC : IRiscBackEnd6, ICodeRelocater, IRiscBackEndDisassembler, IRiscBackEndExceptionInfo
    {

        /// <summary>
        /// Returns true and fills stFunctionName and tcWithType when converting conv.From to
        /// conv.To goes through a named helper, otherwise returns false. An identity conversion
        /// returns before the ref parameters are touched, so they keep the caller's values in that
        /// case.
        /// </summary>
        public bool NeedsExternalFunctionCall(IConversionExpression conv, ref string stFunctionName, ref TypeClass tcWithType)
        {
            TypeClass tcFrom = conv.From;
            TypeClass tcTo = conv.To;

            if (tcFrom == tcTo)
                return false;

            // After this reset, every path that returns false leaves the name empty and the type
            // T_CONST.
            stFunctionName = string.Empty;
            tcWithType = TypeClass.T_CONST;
            // STRING and WSTRING sources are fully handled in their own cases, so the outer
            // default branch only ever sees non-string sources.
            switch (tcFrom)
            {
                case TypeClass.T_STRING:
                    switch (tcTo)
                    {
                        case TypeClass.T_REAL:
                            // Without any FPU, or with a 32-bit FPU, REAL uses the 32-bit routine;
                            // with any other FPU it goes through the 64-bit routine, the same one
                            // as LREAL.
                            if (!FPUAny || FPU32) 
                                stFunctionName = CGConstants.string_to_real32;
                            else 
                                stFunctionName = CGConstants.string_to_real64;
                            return true;
                        case TypeClass.T_LREAL:
                            stFunctionName = CGConstants.string_to_real64;
                            return true;
                        case TypeClass.T_WSTRING:
                            stFunctionName = CGConstants.string_to_wstring;
                            return true;
                        // 64-bit integer-like targets use the any64 routine and every other target
                        // uses any32, with the target type passed on, LTIME unchanged; e.g. STRING
                        // to DINT gives string_to_any32 with tcWithType DINT.
                        case TypeClass.T_LWORD:
                        case TypeClass.T_LINT:
                        case TypeClass.T_ULINT:
                        case TypeClass.T_LTIME:
                            tcWithType = tcTo;
                            stFunctionName = CGConstants.string_to_any64;
                            return true;
                        default:
                            tcWithType = tcTo;
                            stFunctionName = CGConstants.string_to_any32;
                            return true;
                    }
                case TypeClass.T_WSTRING:
                    switch (tcTo)
                    {
                        // Same FPU rule as for STRING sources.
                        case TypeClass.T_REAL:
                            if (!FPUAny || FPU32) 
                                stFunctionName = CGConstants.wstring_to_real32;
                            else 
                                stFunctionName = CGConstants.wstring_to_real64;
                            return true;
                        case TypeClass.T_LREAL:
                            stFunctionName = CGConstants.wstring_to_real64;
                            return true;
                        case TypeClass.T_STRING:
                            stFunctionName = CGConstants.wstring_to_string;
                            return true;
                        // Mirrors the STRING source: 64-bit targets use wstring_to_any64 and all
                        // other targets wstring_to_any32, each with tcWithType set to the target.
                        case TypeClass.T_LWORD:
                        case TypeClass.T_LINT:
                        case TypeClass.T_ULINT:
                        case TypeClass.T_LTIME:
                            tcWithType = tcTo;
                            stFunctionName = CGConstants.wstring_to_any64;
                            return true;
                        default:
                            tcWithType = tcTo;
                            stFunctionName = CGConstants.wstring_to_any32;
                            return true;
                    }
                default:
                    switch (tcTo)
                    {
                        // For number-to-string conversions tcWithType carries the source type, the
                        // reverse of the string-to-number cases.
                        case TypeClass.T_STRING:
                            switch (tcFrom)
                            {
                                case TypeClass.T_REAL:
                                    if (!FPUAny || FPU32) {
                                        tcWithType = tcFrom;
                                        // This condition holds whenever either version flag is
                                        // set, and then the new_ variant of the 32-bit routine is
                                        // chosen.
                                        if (bVersionGreaterEqualV35000 ||
                                            (bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000))
                                            stFunctionName = CGConstants.new_real32_to_string;
                                        else
                                            stFunctionName = CGConstants.real32_to_string;
                                    } else {
                                        tcWithType = tcFrom;
                                        stFunctionName = CGConstants.real64_to_string;
                                    }
                                    return true;
                                case TypeClass.T_LREAL:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGConstants.real64_to_string;
                                    return true;
                                case TypeClass.T_LWORD:
                                case TypeClass.T_LINT:
                                case TypeClass.T_ULINT:
                                case TypeClass.T_LTIME:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGConstants.any64_to_string;
                                    return true;
                                // Every other non-string source, e.g. DINT or TIME, goes through
                                // any32_to_string with its own type as tcWithType.
                                default:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGConstants.any32_to_string;
                                    return true;
                            }
                        case TypeClass.T_WSTRING:
                            switch (tcFrom)
                            {
                                case TypeClass.T_REAL:
                                    // Same FPU and version rules as for STRING targets.
                                    if (!FPUAny || FPU32) {
                                        tcWithType = tcFrom;
                                        if (bVersionGreaterEqualV35000 || (bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000))
                                            stFunctionName = CGConstants.new_real32_to_wstring;
                                        else
                                            stFunctionName = CGConstants.real32_to_wstring;
                                    }
                                    else {
                                        tcWithType = tcFrom;
                                        stFunctionName = CGConstants.real64_to_wstring;
                                    }
                                    return true;
                                case TypeClass.T_LREAL:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGConstants.real64_to_wstring;
                                    return true;
                                case TypeClass.T_LWORD:
                                case TypeClass.T_LINT:
                                case TypeClass.T_ULINT:
                                case TypeClass.T_LTIME:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGConstants.any64_to_wstring;
                                    return true;
                                default:
                                    tcWithType = tcFrom;
                                    stFunctionName = CGConstants.any32_to_wstring;
                                    return true;
                            }
                        // Neither side is a string from here on.
                        default:
                            switch (tcFrom)
                            {
                                case TypeClass.T_LREAL:
                                    switch (tcTo)
                                    {
                                        case TypeClass.T_LWORD:
                                        case TypeClass.T_LINT:
                                        case TypeClass.T_ULINT:
                                        case TypeClass.T_LTIME:
                                            // For an LTIME target the helper is given LWORD as its
                                            // type, unlike the string conversions, which pass
                                            // LTIME itself.
                                            if (tcTo == TypeClass.T_LTIME)
                                                tcWithType = TypeClass.T_LWORD;
                                            else
                                                tcWithType = tcTo;
                                            stFunctionName = CGConstants.real64_to_any64;
                                            return true;
                                        case TypeClass.T_REAL:
                                            // 64-38xx-26, Add real64_to_real
                                            if (FPU64 || DAPU)
                                                return false;

                                            // When FPU64 or DAPU is set the method has already
                                            // returned false; only otherwise does LREAL to REAL go
                                            // through real64_to_real32.
                                            stFunctionName = CGConstants.real64_to_real32;
                                            return true;
                                        default:
                                            tcWithType = tcTo;
                                            stFunctionName = CGConstants.real64_to_any32;
                                            return true;
                                    }
                                case TypeClass.T_REAL:
                                    switch (tcTo)
                                    {
                                        case TypeClass.T_LWORD:
                                        case TypeClass.T_LINT:
                                        case TypeClass.T_ULINT:
                                        case TypeClass.T_LTIME:
                                            if (tcTo == TypeClass.T_LTIME)
                                                tcWithType = TypeClass.T_LWORD;
                                            else
                                                tcWithType = tcTo;
                                            // A REAL source uses the 64-bit helper when an FPU
                                            // other than a 32-bit one is present, matching the FPU
                                            // rule used for string conversions.
                                            if (!FPUAny || FPU32)
                                                stFunctionName = CGConstants.real32_to_any64;
                                            else
                                                stFunctionName = CGConstants.real64_to_any64;
                                            return true;
                                        case TypeClass.T_LREAL:
                                            // 64-38xx-26, Add real32_to_real
                                            if (FPU64 || DAPU)
                                                return false;

                                            // Reached only without FPU64 and DAPU.
                                            stFunctionName = CGConstants.real32_to_real64;
                                            return true;
                                        default:
                                            tcWithType = tcTo;
                                            // Same FPU rule: 32-bit helper without an FPU or with
                                            // FPU32, 64-bit helper otherwise.
                                            if (!FPUAny || FPU32)
                                                stFunctionName = CGConstants.real32_to_any32;
                                            else
                                                stFunctionName = CGConstants.real64_to_any32;
                                            return true;
                                    }
                                default: // src: integer
                                    switch (tcTo)
                                    {
                                        // Integer to LREAL: 64-bit sources always need
                                        // any64_to_real64, while 32-bit and smaller sources need
                                        // any32_to_real64 unless DAPU is set.
                                        case TypeClass.T_LREAL:
                                            switch (tcFrom)
                                            {
                                                case TypeClass.T_LWORD:
                                                case TypeClass.T_LINT:
                                                case TypeClass.T_ULINT:
                                                case TypeClass.T_LTIME:
                                                    if (tcFrom == TypeClass.T_LTIME)
                                                        tcWithType = TypeClass.T_LWORD;
                                                    else
                                                        tcWithType = tcFrom;
                                                    stFunctionName = CGConstants.any64_to_real64;
                                                    return true;
                                                default:
                                                    if (DAPU)
                                                        return false;
                                                    tcWithType = tcFrom;
                                                    stFunctionName = CGConstants.any32_to_real64;
                                                    return true;
                                            }
                                        case TypeClass.T_REAL:
                                            switch (tcFrom)
                                            {
                                                case TypeClass.T_LWORD:
                                                case TypeClass.T_LINT:
                                                case TypeClass.T_ULINT:
                                                case TypeClass.T_LTIME:
                                                    if (tcFrom == TypeClass.T_LTIME)
                                                        tcWithType = TypeClass.T_LWORD;
                                                    else
                                                        tcWithType = tcFrom;
                                                    // LTIME sources were mapped to LWORD just above; the
                                                    // FPU flags then pick the 32- or 64-bit helper.
                                                    if (!FPUAny || FPU32)
                                                        stFunctionName = CGConstants.any64_to_real32;
                                                    else
                                                        stFunctionName = CGConstants.any64_to_real64;                                            
                                                    return true;
                                                default:
                                                    // For a 32-bit-or-smaller integer going to REAL,
                                                    // DAPU or SAPU makes the method return false;
                                                    // otherwise the FPU flags pick the helper.
                                                    if (DAPU || SAPU)
                                                        return false;
                                                    tcWithType = tcFrom;
                                                    if (!FPUAny || FPU32)
                                                        stFunctionName = CGConstants.any32_to_real32;
                                                    else
                                                        stFunctionName = CGConstants.any32_to_real64;
                                                    return true;
                                            }
                                        default:
                                            // Integer to integer: a 64-bit source going to TOD is
                                            // the only narrowing case that uses a helper; e.g.
                                            // LINT to TOD gives int64_to_any32 with tcWithType
                                            // TOD.
                                            switch (tcFrom)
                                            {
                                                case TypeClass.T_LWORD:
                                                case TypeClass.T_LINT:
                                                case TypeClass.T_ULINT:
                                                case TypeClass.T_LTIME:
                                                    if (tcTo == TypeClass.T_TOD)
                                                    {
                                                        tcWithType = tcTo;
                                                        stFunctionName = CGConstants.int64_to_any32;                                                    
                                                        return true;
                                                    }
                                                    break;
                                            }
                                            // Past the TOD case only a 64-bit target can need a
                                            // helper; any other target, e.g. LINT to DINT or INT
                                            // to DINT, returns false.
                                            switch (tcTo)
                                            {
                                                case TypeClass.T_LWORD:
                                                case TypeClass.T_LINT:
                                                case TypeClass.T_ULINT:
                                                case TypeClass.T_LTIME:
                                                    break;
                                                default:
                                                    return false;
                                            }
                                            switch (tcFrom)
                                            {
                                                // for leftbound integer types, it doesn't matter whether signed or unsigned is used
                                                case TypeClass.T_LWORD:
                                                case TypeClass.T_LINT:
                                                case TypeClass.T_ULINT:
                                                case TypeClass.T_LTIME:
                                                    return false;
                                            }
                                            // Unsigned 32-bit-or-smaller sources return false, so
                                            // only signed ones reach any32_to_int64; e.g. DINT to
                                            // LINT gives tcWithType DINT, while UDINT to LINT
                                            // returns false.
                                            if (!Adapter.IsSigned(tcFrom))
                                                return false;
                                            tcWithType = tcFrom;
                                            stFunctionName = CGConstants.any32_to_int64;
                                            return true;
                                    }
                            }
                    }
            }
        }
    
        /// <summary>
        /// Invalidates m_globaldatainfo first, then returns whatever m_code.DefineLabel gives for
        /// stLabel.
        /// </summary>
        public string DefineLabel(string stLabel)
        {
            m_globaldatainfo.Invalidate();
            return m_code.DefineLabel(stLabel);
        }

        /// <summary>
        /// Appends instructions computing RegDest from Reg1 and the constant l, then returns true.
        /// When the type, operator or constant doesn't fit the immediate forms below it returns
        /// false, and every false return comes before any instruction is appended. Fields use
        /// PowerPC bit numbering through InsertBits(word, value, first bit, width), with the
        /// primary opcode in bits 0-5.
        /// </summary>
        public bool CodeOperatorConst(Operator op, TypeClass tc, IRegister Reg1, long l, ref IRegister RegDest, bool bOp1IsConst)
        {
            // Int64Union gives overlapping views of l: the logical cases test m_ulong and encode
            // the 16-bit view m_ushort0.
            Int64Union ul = new Int64Union();
            ul.m_long = l;

            // For example, 5 + x can be coded as x plus an immediate, but 5 - x can't be rewritten
            // that way.
            if (bOp1IsConst && !Adapter.IsCommutative(op))
                return false; // 64-38xx-9, Reject constant operations with constants as operand 1

            if (!Adapter.IsScalar(tc) || Adapter.IsReal(tc))
                return false;           // for strings and real, a function call has to be made ...

            if (Adapter.IsReal(tc))
                return false;           // for strings and real, a function call has to be made ...

            uint i = 0;
            bool bNeedsUsrExt = false;

            // value is a separate copy because the Sub case negates it, while ul keeps the
            // original constant.
            long value = ul.m_long;
            bool bSigned = Adapter.IsSigned(tc);

            switch (op)
            {
                case Operator.Xor:
                case Operator.Xor_Assign:

                    // make checks 
                    if (ul.m_ulong > ushort.MaxValue)
                        return false;
                    // In xori the source rS=Reg1 sits at bits 6-10 and the target rA=RegDest at
                    // 11-15, followed by an unsigned immediate. The check above limits l to
                    // 0..65535, so the constant's upper bits are zero.
                    i = InsertBits(0, 26 /* xori/xoris */, 0, 6);
                    i = InsertBits(i, Reg1.Num, 6, 5);
                    i = InsertBits(i, RegDest.Num, 11, 5);
                    i = InsertBits(i, ul.m_ushort0, 16, 16);
                    AppendInstruction(i);

                    // it it islongint, this instruction must be coded twice
                    if (Adapter.IsLInteger(tc))
                    {
                        // The high-word registers get a second xori whose immediate stays 0,
                        // matching the constant's zero high half, so the high word is passed
                        // through unchanged.
                        i = InsertBits(0, 26 /* xori/xoris */, 0, 6);
                        i = InsertBits(i, Reg1.PartnerReg.Num, 6, 5);
                        i = InsertBits(i, RegDest.PartnerReg.Num, 11, 5);
                        AppendInstruction(i);
                    }
                   
                    return true;

                case Operator.Or:
                case Operator.Or_Assign:

                    // make checks 
                    if (ul.m_ulong > ushort.MaxValue)
                        return false;
                    // ori uses the same field layout as xori.
                    i = InsertBits(0, 24 /* ori/oris */, 0, 6);
                    i = InsertBits(i, Reg1.Num, 6, 5);
                    i = InsertBits(i, RegDest.Num, 11, 5);
                    i = InsertBits(i, ul.m_ushort0, 16, 16);
                    AppendInstruction(i);

                    // it it islongint, this instruction must be coded twice
                    if (Adapter.IsLInteger(tc))
                    {
                        // As with xor, an ori with immediate 0 copies the high word unchanged.
                        i = InsertBits(0, 24 /* ori/oris */, 0, 6);
                        i = InsertBits(i, Reg1.PartnerReg.Num, 6, 5);
                        i = InsertBits(i, RegDest.PartnerReg.Num, 11, 5);
                        AppendInstruction(i);
                    }
                   
                    return true;
                case Operator.And:
                case Operator.And_Assign:

                    // make checks 
                    if (ul.m_ulong > ushort.MaxValue)
                        return false;
                    // andi. exists only in the record form on PowerPC, so it also sets CR0.
                    i = InsertBits(0, 28 /* andi/andis */, 0, 6);
                    i = InsertBits(i, Reg1.Num, 6, 5);
                    i = InsertBits(i, RegDest.Num, 11, 5);
                    i = InsertBits(i, ul.m_ushort0, 16, 16);
                    AppendInstruction(i);

                    // it it islongint, this instruction must be coded twice
                    if (Adapter.IsLInteger(tc))
                    {
                        // andi. with immediate 0 clears the high word, which is correct because
                        // the constant's high half is zero.
                        i = InsertBits(0, 28 /* andi/andis */, 0, 6);
                        i = InsertBits(i, Reg1.PartnerReg.Num, 6, 5);
                        i = InsertBits(i, RegDest.PartnerReg.Num, 11, 5);
                        AppendInstruction(i);
                    }
                   
                    return true;
                // Operors for 32 Bit integers and smaller
                case Operator.Rol:
                case Operator.Ror:
                case Operator.Shl:
                case Operator.Shr:
                    // for long integer types, please go on with operators beneath
                    if (Adapter.IsLInteger(tc))
                        return false;

                    // Only DWORD and UDINT are coded here; every other type of 32 bits or less
                    // falls through to the return false after this switch.
                    switch (tc)
                    {
                        case TypeClass.T_DWORD:
                        case TypeClass.T_UDINT:
                            {
                                // for unsigned shift and rotate operations, return false wenn shifted more than register length
                                if (value < 0 || value >= 32)
                                    return false;

                                // calculate shift values for rlwinm
                                uint SH = 0;// Not to make the compiler complain ...
                                uint MB = 0;// Not to make the compiler complain ...
                                uint ME = 0;// Not to make the compiler complain ...
                                
                                // Each of the four operations becomes one rlwinm, which rotates
                                // left by SH and then keeps bits MB..ME. With n=4: Shr gives
                                // SH=28, MB=4, ME=31; Shl gives SH=4, MB=0, ME=27; Rol gives SH=4
                                // with the full mask; Ror gives SH=28 with the full mask.
                                i = InsertBits(0, 21 /* rlwinm */, 0, 6);
                                i = InsertBits(i, Reg1.Num, 6, 5);
                                i = InsertBits(i, RegDest.Num, 11, 5);
                                switch (op)
                                {
                                    case Operator.Shr:
                                        SH = (uint)(32 - value);
                                        MB = (uint)value;
                                        ME = 31;
                                        break;
                                    case Operator.Shl:
                                        SH = (uint)value;
                                        MB = 0;
                                        ME = (uint)(31 - value);
                                        break;
                                    case Operator.Rol:
                                        SH = (uint)value;
                                        MB = 0;
                                        ME = 31;
                                        break;
                                    case Operator.Ror:
                                        SH = (uint)(32 - value);
                                        MB = 0;
                                        ME = 31;
                                        break;
                                }
                                // SH, MB and ME each fill a 5-bit field at bits 16, 21 and 26, and
                                // the Rc bit 31 stays 0.
                                i = InsertBits(i, SH, 16, 5);
                                i = InsertBits(i, MB, 21, 5);
                                i = InsertBits(i, ME, 26, 5);
                                AppendInstruction(i);
                               
                                return true;
                            }                        
                    }
                    // Reached for shifts and rotates on any type other than DWORD, UDINT or the
                    // long integers.
                    return false;

                case Operator.Eq:
                case Operator.Ne:
                case Operator.Ge:
                case Operator.Gt:
                case Operator.Le:
                case Operator.Lt:
                case Operator.CmpLt:
                case Operator.CmpGt:
                case Operator.CmpLe:
                case Operator.CmpGe:
                case Operator.CmpEq:
                case Operator.CmpNe:
                    // for long integer types, please go on with operators beneath
                    if (Adapter.IsLInteger(tc))
                        return false;

                    // bit of the condition register to extract
                    uint opcode = 1;
                    // opcode is the rotate amount for the final rlwinm: rotating the copied CR0
                    // left by 1, 2 or 3 brings the LT, GT or EQ bit into bit 31. Ge, Le and Ne are
                    // the inverse of LT, GT and EQ, so they set bNeedsUsrExt to add an inverting
                    // step. Lt and CmpLt keep the default of 1.
                    switch (op)
                    {
                        case Operator.Gt:
                        case Operator.CmpGt:
                            opcode = 2;
                            break;
                        case Operator.Le:
                        case Operator.CmpLe:
                            opcode = 2;
                            bNeedsUsrExt = true;
                            break;
                        case Operator.Eq:
                        case Operator.CmpEq:
                            opcode = 3;
                            break;
                        case Operator.Ne:
                        case Operator.CmpNe:
                            opcode = 3;
                            bNeedsUsrExt = true;
                            break;
                        case Operator.Ge:
                        case Operator.CmpGe:
                            bNeedsUsrExt = true;
                            break;
                    }

                    // make checks 
                    if (!bSigned)
                    {
                        // cmpli zero-extends its 16-bit immediate, so unsigned constants must lie
                        // in 0..65535.
                        if (value > ushort.MaxValue || value < 0)
                            return false;
                    }
                    else
                    {
                        // cmpi sign-extends its immediate, so signed constants must lie in
                        // -32768..32767; e.g. an INT compared with 40000 returns false.
                        if (value > short.MaxValue || value < short.MinValue)
                            return false;
                    }
                    // compare the register with the immediate value
                    if (!bSigned)
                        i = InsertBits(0, 10 /* cmpli */, 0, 6);
                    else
                        i = InsertBits(0, 11 /* cmpi */, 0, 6);
                    // BF (bits 6-8) and L (bit 10) stay 0, which makes this a 32-bit compare into
                    // CR0.
                    i = InsertBits(i, Reg1.Num, 11, 5);
                    i = InsertBits(i, (uint)value, 16, 16);         // right bound of i can handle signed !
                    AppendInstruction(i);

                    // mfcr: copy the condition register
                    i = InsertBits(0, 31, 0, 6);
                    i = InsertBits(i, RegDest.Num, 6, 5);
                    // mfcr (opcode 31, extended opcode 19) copies the whole condition register
                    // into RegDest, with CR0 in its four most significant bits.
                    i = InsertBits(i, 19, 21, 10);
                    AppendInstruction(i);

                    // A nand of RegDest with itself is a bitwise NOT. For Ge with Reg1=7 and
                    // constant 5, LT is 0, and after the NOT the bit becomes 1.
                    if (bNeedsUsrExt)
                    {
                        // nand: invert the copied condition bits
                        i = InsertBits(0, 31, 0, 6);
                        i = InsertBits(i, RegDest.Num, 6, 5);
                        i = InsertBits(i, RegDest.Num, 11, 5);
                        i = InsertBits(i, RegDest.Num, 16, 5);
                        i = InsertBits(i, 476, 21, 10);
                        AppendInstruction(i);
                    }

                    // rlwinm: isolate the condition bit as result
                    i = InsertBits(0, 21, 0, 6);
                    // rlwinm with MB=ME=31 keeps only bit 31, so RegDest ends up as 0 or 1; e.g.
                    // Eq rotates by 3, which moves CR bit 2 (EQ) into bit 31.
                    i = InsertBits(i, RegDest.Num, 6, 5);
                    i = InsertBits(i, RegDest.Num, 11, 5);
                    i = InsertBits(i, opcode, 16, 5);
                    i = InsertBits(i, 31, 21, 5);
                    i = InsertBits(i, 31, 26, 5);
                    AppendInstruction(i);

                    return true;

                case Operator.Add:
                case Operator.Sub:
                case Operator.Mul:
                case Operator.Add_Assign:
                case Operator.Sub_Assign:
                case Operator.Mul_Assign:
                    {
                        // subtraction is coded as addition of the negated value
                        if (op == Operator.Sub || op == Operator.Sub_Assign)
                        {
                            // Long integers return false here. For other types, e.g. DINT x - 5
                            // continues as Add with value -5.
                            if (Adapter.IsLInteger(tc))
                                return false;
                            op = Operator.Add;
                            value = -value;
                        }

                        short sValue = 0;
                        int nSize = Adapter.GetTypeSize(tc);
                        // addi and mulli sign-extend their immediate, so for unsigned types wider
                        // than two bytes constants above 32767 are rejected; e.g. UDINT + 40000
                        // returns false. Negated constants also fail here, since (ulong)-5 is
                        // huge. Types of one or two bytes skip this check and rely on the ushort
                        // check below.
                        if (!bSigned && nSize > 2 && (ulong)value > (ulong)short.MaxValue)
                            return false;
                        if (bSigned)
                        {
                            // Signed constants must survive a round trip through short; e.g. INT +
                            // 40000 gives sValue -25536, which differs, so the method returns
                            // false.
                            sValue = (short)value;
                            if (sValue != value)
                                return false;
                        }
                        else
                        {
                            // Unsigned constants must fit in 16 bits; e.g. UINT - 1 arrives as -1,
                            // which becomes 0xFFFFFFFF versus 0xFFFF, so it returns false.
                            uint uValue = (uint)value;
                            ushort usValue = (ushort)uValue;
                            if (usValue != uValue)
                                return false;
                        }

                        if (op == Operator.Mul || op == Operator.Mul_Assign)
                        {
                            if (Adapter.IsLInteger(tc))
                                return false;
                            // mulli shares addi's layout with a signed immediate; long-integer
                            // multiplies return false before anything is emitted.
                            i = InsertBits(0, 7 /* mulli */, 0, 6);
                        }
                        else if (bVersionGreaterEqualV34300 && Adapter.IsLInteger(tc))
                            i = InsertBits(0, 12 /* addic */, 0, 6);
                        else
                            i = InsertBits(0, 14 /* addi */, 0, 6);
                        // Arithmetic D forms put the target rD=RegDest first (bits 6-10) and the
                        // source rA=Reg1 second (11-15), the reverse of the logical forms, then
                        // the low 16 bits of value. For long integers this acts on the low-word
                        // registers, and addic (opcode 12) sets the carry bit CA.
                        i = InsertBits(i, RegDest.Num, 6, 5);
                        i = InsertBits(i, Reg1.Num, 11, 5);
                        i = InsertBits(i, (uint)value, 16, 16);
                        AppendInstruction(i);

                        if (Adapter.IsLInteger(tc))
                        {
                            // Long-integer add then fixes up the partner (high-word) registers;
                            // Sub and Mul on long integers never get this far.
                            if (op == Operator.Add || op == Operator.Add_Assign)
                            {
                                // With the version flag set, addze (opcode 31, extended 202 at
                                // bits 22-30, OE bit 21 left 0) adds the CA from the preceding
                                // addic into the high word. Without the flag, an addic with
                                // immediate 0 is coded on the high word instead.
                                if (bVersionGreaterEqualV34300)
                                {
                                    // addze: add the carry to the high word
                                    i = InsertBits(0, 31, 0, 6);
                                    i = InsertBits(i, RegDest.PartnerReg.Num, 6, 5);
                                    i = InsertBits(i, Reg1.PartnerReg.Num, 11, 5);
                                    i = InsertBits(i, 202, 22, 9);
                                }
                                else
                                {
                                    i = InsertBits(0, 12 /* addic */, 0, 6);
                                    i = InsertBits(i, RegDest.PartnerReg.Num, 6, 5);
                                    i = InsertBits(i, Reg1.PartnerReg.Num, 11, 5);
                                    i = InsertBits(i, 0, 16, 16);
                                }
                                AppendInstruction(i);
                            }
                        }
                        return true;
                    }
            }
            // Any operator not listed above returns false with nothing emitted.
            return false;
        }
        /// <summary>
        /// Builds a new array on each get: the single name SysCpuDebugHandler when
        /// bVersionGreaterEqualV35000 is set, otherwise an empty array.
        /// </summary>
        public string[] FunctionsToLinkAlways
        {
            get {
                if (bVersionGreaterEqualV35000)
                    return new string[] { "SysCpuDebugHandler" };
                return new string[] { };
            }
        }

    
        /// <summary>
        /// Always exactly 8 bytes more than ParameterDisplacement, since both are based on
        /// PPC_PRM_SAVEAREA.
        /// </summary>
        public int StackDisplacement
        {
            get
            {
                return 8 + PPC_PRM_SAVEAREA;
            }
        }
        public int ParameterDisplacement
        {
            get
            {
                return PPC_PRM_SAVEAREA;
            }
        }
         
        
        /// <summary>
        /// Read from Options on every access; nothing is cached here.
        /// </summary>
        public bool MotorolaByteOrder
        {
            get
            {
                return Options.MotorolaByteOrder;
            }
        }

        /// <summary>
        /// Returns the result of m_RegMan.CheckState, raising the class's Assert before returning
        /// false when the check fails.
        /// </summary>
        public bool CheckRegisterManager()
        {
            if (!m_RegMan.CheckState())
            {
                Assert(false, "Register not freed");
                return false;
            }
            return true;
        }
    
    
    
    
    
        #region IRiscBackEnd Members


        /// <summary>
        /// Emits no code and only raises Debug.Assert, which is compiled out of builds without
        /// DEBUG, so there the call does nothing at all.
        /// </summary>
        public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr)
        {
            Debug.Assert(false, "Use of obsolete function CodeMemoryBitAccess");
        }

        /// <summary>
        /// Emits no code; every call only raises the class's Assert.
        /// </summary>
        public void CodeMemoryBitAccess(IRegister RegSrc, IRegister RegDest, Access access, int nBitNr, TypeClass tc)
        {
            Assert(false, "No direct memory access possible");
        }
        #endregion
    }
}
