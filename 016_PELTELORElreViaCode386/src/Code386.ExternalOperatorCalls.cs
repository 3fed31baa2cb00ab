/*
 * Decides whether the 386 code generator should lower an operator to a call of a named runtime
 * helper instead of emitting it inline, and reports that helper's name through stFunctionName. The
 * method first handles the time operators. It then picks a type class for the operation according
 * to the version flags. For a real class, trunc and the transcendental operators always map to a
 * 32- or 64-bit helper, while arithmetic, comparisons, abs, sin, cos, sqrt, min, max and limit map
 * to one only when neither m_bFPU nor bSSE2 is set. For classes accepted by Use2Reg, selected
 * shift, rotate, limit, abs, div, mod and mul operators map to int64 or uint64 helpers according
 * to signedness.
 */
using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.Code386
{
    public partial class Code386 : ICodegenerator4
    {

        #region ICodegenerator4 Members

	    /// <summary>
	    /// Prüft, ob eine Operation als Sonderaufruf behandelt werden soll. Dies ist der Fall, 
	    /// wenn 64-Bit oder floatingpoint auf einem 32-Bit System arbeiten
	    /// </summary>
	    /// <param name="op">Operation</param>
	    /// <param name="ctype">Aktueller Operandentyp</param>
	    /// <param name="stFunctionName">Name der auszuführenden Funktion (bei Rückgabe true). </param>
	    /// <param name="tcWithType">
	    /// Es soll eine size_t Funktion aufgerufen werden.
	    /// </param>
	    /// <returns>true wenn eine Sonderbehandlung für die uebergebene Operation gerufen werden soll.</returns>
	    public bool NeedsExternalFunctionCall(IOperatorExpression op, ICompiledType ctype, 
		    ref string stFunctionName, ref TypeClass tcWithType)
	    {
            // Reset on entry, and no later line in this method assigns it, so callers get bad on
            // every return from here; stFunctionName, by contrast, is only written on paths that
            // return true and otherwise keeps the caller's value.
            tcWithType = TypeClass.bad;

            //type needed for expate call generation and conditional jump
            if (op.Code == Operator.@typeof)
                return false;

            // The time operators are mapped before any operand or type is read, so they need no
            // operands and are not affected by the version flags, m_bFPU or bSSE2.
            if (op.Code == Operator.GET_TIME)
            {
                stFunctionName = CGConstants.get_time;
                return true;
            }

            if (op.Code == Operator.GET_LTIME)
            {
                stFunctionName = CGConstants.get_ltime;
                return true;
            }

            // Placeholder only; each of the three version paths below overwrites it before use.
            TypeClass tcOp1 = TypeClass.bad;

            // From V35000 on, ctype decides the class by default. For TRUNC and the comparisons
            // the first operand's dereferenced type decides instead, so a comparison of REAL
            // values is classified by the values compared rather than by ctype.
            if (bVersionGreaterEqualV35000)
            {
                // Under V35000 and later the dereferenced class of ctype is the default; the
                // switch below replaces it only for the listed codes.
                tcOp1 = ctype.DeRefType.Class;
                switch (op.Code)
                {
                    case Operator.trunc:
                    case Operator.ceq:
                    case Operator.cne:
                    case Operator.cgt:
                    case Operator.cge:
                    case Operator.cle:
                    case Operator.clt:
                    case Operator.bclt:
                    case Operator.bcge:
                    case Operator.bcle:
                    case Operator.bcgt:
                    case Operator.bceq:
                    case Operator.bcne:
                        // Assumes op carries at least one operand for these codes; a missing
                        // Operands[0] would throw here rather than return false.
                        tcOp1 = op.Operands[0].Type.DeRefType.Class;
                        break;
                }
            }
            else if (bVersionGreaterEqualV3211)
                tcOp1 = op.Operands[0].Type.DeRefType.Class;
            else tcOp1 = op.Operands[0].Type.Class;

            // Only LREAL selects the 64-bit helpers; any other class that Adapter.IsReal accepts
            // falls to the real32 names, e.g. a REAL operand with tan gives real32_tan and LREAL
            // gives real64_tan.
            bool lbFloat = Adapter.IsReal(tcOp1);
            bool lbLW = tcOp1 == TypeClass.LREAL;

	        // Real operands split into two groups: the cases listed directly in this switch always
	        // return true whatever the FPU or SSE2 settings, while the rest are decided in the
	        // default branch by m_bFPU and bSSE2.
	        if (lbFloat)
	        {
		        switch (op.Code)
		        {
			        // trunc reaches this case with the class of its first operand under V35000, so
			        // truncating an LREAL value picks real64_trunc even when ctype is a narrower
			        // result type.
			        case Operator.trunc:
				    {
                        if(lbLW) stFunctionName = CGConstants.real64_trunc;
                        else stFunctionName = CGConstants.real32_trunc;
				        return true;
				    }

			        case Operator.tan:
				    {
                        if(lbLW) stFunctionName = CGConstants.real64_tan;
                        else stFunctionName = CGConstants.real32_tan;
				        return true;
				    }

			        case Operator.arctan:
				    {
                        if(lbLW) stFunctionName = CGConstants.real64_atan;
                        else stFunctionName = CGConstants.real32_atan;
				        return true;
				    }

			        case Operator.arcsin:
				    {
                        if(lbLW) stFunctionName = CGConstants.real64_asin;
                        else stFunctionName = CGConstants.real32_asin;
				        return true;
				    }

			        case Operator.arccos:
				    {
                        if(lbLW) stFunctionName = CGConstants.real64_acos;
                        else stFunctionName = CGConstants.real32_acos;
				        return true;
				    }

			        case Operator.ln:
				    {
                        if(lbLW) stFunctionName = CGConstants.real64_ln;
                        else stFunctionName = CGConstants.real32_ln;
				        return true;
				    }

			        case Operator.log:
				    {
                        if(lbLW) stFunctionName = CGConstants.real64_log;
                        else stFunctionName = CGConstants.real32_log;
				        return true;
				    }

			        case Operator.exp:
				    {
                        if(lbLW) stFunctionName = CGConstants.real64_exp;
                        else stFunctionName = CGConstants.real32_exp;
				        return true;
				    }
			        // expt picks the helper by the class of the first operand only, as the other
			        // cases do; the exponent's type is not consulted.
			        case Operator.expt:
				    {
						if(lbLW)
							stFunctionName = CGConstants.real64_expt;
						else stFunctionName = CGConstants.real32_expt;

				        return true;
				    }

                    default:
                        // With m_bFPU set, every real operator not matched above falls through to
                        // the return false after this block, so it is generated inline.
                        if(!m_bFPU)
                        {
                            switch (op.Code)
                            {
                                case Operator.abs:
                                {
                                    // Each case in this inner switch repeats the bSSE2 test first,
                                    // so with SSE2 enabled none of them produces a call. Example:
                                    // cadd on LREAL with m_bFPU and bSSE2 both false gives
                                    // real64_add and true; the same operation with bSSE2 set
                                    // returns false.
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_abs;
                                    else stFunctionName = CGConstants.real32_abs;
                                    return true;
                                }

                                case Operator.sin:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_sin;
                                    else stFunctionName = CGConstants.real32_sin;
                                    return true;
                                }

                                case Operator.cos:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_cos;
                                    else stFunctionName = CGConstants.real32_cos;
                                    return true;
                                }

                                case Operator.sqrt:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_sqrt;
                                    else stFunctionName = CGConstants.real32_sqrt;
                                    return true;
                                }

                                // The c- and bc-forms of each arithmetic and comparison operator
                                // share one helper, so both variants are lowered identically.
                                case Operator.csub:
                                case Operator.bcsub:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_sub;
                                    else stFunctionName = CGConstants.real32_sub;
                                    return true;
                                }

                                case Operator.cadd:
                                case Operator.bcadd:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_add;
                                    else stFunctionName = CGConstants.real32_add;
                                    return true;
                                }

                                case Operator.cmul:
                                case Operator.bcmul:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_mul;
                                    else stFunctionName = CGConstants.real32_mul;
                                    return true;
                                }

                                case Operator.cdiv:
                                case Operator.bcdiv:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_div;
                                    else stFunctionName = CGConstants.real32_div;
                                    return true;
                                }

                                // Equality, inequality and the ordering comparisons each have
                                // their own helper, so the caller does not have to build one
                                // comparison from another.
                                case Operator.bceq:
                                case Operator.ceq:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_eq;
                                    else stFunctionName = CGConstants.real32_eq;
                                    return true;
                                }

                                case Operator.bcne:
                                case Operator.cne:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_ne;
                                    else stFunctionName = CGConstants.real32_ne;
                                    return true;
                                }

                                case Operator.clt:
                                case Operator.bclt:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_lt;
                                    else stFunctionName = CGConstants.real32_lt;
                                    return true;
                                }

                                // min, max and limit on reals use dedicated helpers here, separate
                                // from the 64-bit integer limit helpers chosen further down.
                                case Operator.min:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_min;
                                    else stFunctionName = CGConstants.real32_min;
                                    return true;
                                }

                                case Operator.max:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_max;
                                    else stFunctionName = CGConstants.real32_max;
                                    return true;
                                }

                                case Operator.limit:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_limit;
                                    else stFunctionName = CGConstants.real32_limit;
                                    return true;
                                }

                                case Operator.cle:
                                case Operator.bcle:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_le;
                                    else stFunctionName = CGConstants.real32_le;
                                    return true;
                                }

                                case Operator.cge:
                                case Operator.bcge:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_ge;
                                    else stFunctionName = CGConstants.real32_ge;
                                    return true;
                                }

                                case Operator.cgt:
                                case Operator.bcgt:
                                {
                                    if(bSSE2) return false;
                                    if(lbLW) stFunctionName = CGConstants.real64_gt;
                                    else stFunctionName = CGConstants.real32_gt;
                                    return true;
                                }

                                // Real operators that no case lists, for example cmod, return
                                // false and are left to inline generation.
                                default:
                                    return false;
                            }
                        }
                        return false;
		        }
	        }
	        else if (Use2Reg(tcOp1))
	        {
                // Signedness chooses between the int64 and uint64 helper families; operators whose
                // result does not depend on sign use a uint64 helper for both.
                bool bSigned = Adapter.IsSigned(tcOp1);

                switch (op.Code)
                {
                    case Operator.abs:
                    {
                        // abs of an unsigned value leaves it unchanged, so no helper is requested
                        // and false is returned.
                        if(!bSigned)
                            return false;

                        stFunctionName = CGConstants.int64_abs;
                        return true;
                    }

                    case Operator.shr:
                    {
                        // Right shift has to keep or clear the sign bits, so signed values get
                        // int64_shr and unsigned ones uint64_shr.
                        if(bSigned) stFunctionName = CGConstants.int64_shr;
                        else stFunctionName = CGConstants.uint64_shr;
                        return true;
                    }

                    case Operator.shl:
                    {
                        // Left shift, rol and ror produce the same bits whatever the sign, so the
                        // uint64 helper serves signed operands as well.
                        stFunctionName = CGConstants.uint64_shl;
                        return true;
                    }

                    case Operator.rol:
                    {
                        stFunctionName = CGConstants.uint64_rol;
                        return true;
                    }

                    case Operator.ror:
                    {
                        stFunctionName = CGConstants.uint64_ror;
                        return true;
                    }

                    case Operator.limit:
                    {
                        // The unsigned name is set first and replaced for signed operands; e.g. a
                        // signed 64-bit limit ends with int64_limit.
                        stFunctionName = CGConstants.uint64_limit;
                        if(bSigned)
                            stFunctionName = CGConstants.int64_limit;

                        return true;
                    }

                    //div, mod, mul added after abs because of better performance
                    case Operator.cdiv:
                    case Operator.bcdiv:
                    {
                        // Division must respect sign, so signed operands take int64_div and
                        // unsigned ones keep uint64_div; c- and bc-forms share the helper.
                        stFunctionName = CGConstants.uint64_div;
                        if(bSigned)
                            stFunctionName = CGConstants.int64_div;

                        return true;
                    }

                    // Unlike div and mul, only the c-form of mod is matched here; other codes
                    // reach the default and return false.
                    case Operator.cmod:
                    {
                        stFunctionName = CGConstants.uint64_mod;
                        if(bSigned)
                            stFunctionName = CGConstants.int64_mod;

                        return true;
                    }

                    case Operator.cmul:
                    case Operator.bcmul:
                    {
                        // The uint64 name is the default and is replaced only when bSigned is
                        // true.
                        stFunctionName = CGConstants.uint64_mul;
                        if(bSigned)
                            stFunctionName = CGConstants.int64_mul;

                        return true;
                    }

                    default:
                        return false;
                }
	        }
	        // Operands that are neither real nor accepted by Use2Reg never need a helper, so the
	        // method returns false for them.
	        return false;
	    }
	    #endregion
    }
}
