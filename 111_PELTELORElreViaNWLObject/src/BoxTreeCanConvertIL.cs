/*
 * Decides whether a box tree can be turned into IL by walking it as a visitor and clearing one
 * result flag at the first construct it rejects. Rejected constructs are rising or falling edge
 * flags on a box, operand, assignment, output or box input, and a function call with more than one
 * output. Also rejected are an instance expression whose type can't be resolved, an enable driven
 * by property or parameter, a negation that can't be inlined, and any demux, mux or parallel node.
 * Callers build it with the object's Guid, visit the root and then read Result. Once the flag is
 * false, box, operand and assignment visits return at once.
 */
using System;
using _CoSys = PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
	public class BoxTreeCanConvertIL: IBoxTreeVisitor4
	{
		#region members
		/// <summary>
		/// Starts true and can only become false; no member sets it back.
		/// </summary>
		private bool _bResult;
		/// <summary>
		/// Object Guid used both to find the precompile context and to resolve instance expressions
		/// within it.
		/// </summary>
		private Guid _guidObject;
		#endregion

		#region constructors
		public BoxTreeCanConvertIL(Guid guidObject)
		{
			_bResult=true;
			_guidObject=guidObject;
		}
		#endregion

        /// <summary>
        /// Returns false only for an operator-like box with a negated input, on the input itself or
        /// in the box's input flags, when the operator is not And, Or or Xor. It also returns false
        /// when such an input fails the same test recursively. For example, an ADD with a negated
        /// second input gives false, and an AND with the same input gives true. Non-operator boxes,
        /// operands and assignments pass.
        /// </summary>
        private bool CanInlineNegate(IBoxTree ibt)
        {
            if (ibt is IBoxTreeOperand)
                return true;
            if (ibt is IBoxTreeAssign)
                return true;
            if (ibt is IBoxTreeBox)
            {
                IBoxTreeBox box = ibt as IBoxTreeBox;
                IBoxTree[] itm = box.InputItemList;
                IBoxTreeBox6 box6 = box as IBoxTreeBox6;
                bool bNeg1 = true;
                if (Common.OperatorLikeCall(box))
                {
                    Operator opr = Common.GetOperator(box.BoxType);
                    // Negierung ist immer möglich bei Boolschen Operatoren
                    bNeg1 = (opr == Operator.And || opr == Operator.Or || opr == Operator.Xor);
                    // Starting at 1 leaves the first input's negation unchecked, and only inputs
                    // whose flags are IFlags2 are examined; the recursive call applies the same
                    // rule to nested operator boxes.
                    for (int i = 1; i < itm.Length; i++)
                        if (itm[i].Flags is IFlags2)
                            if ((((itm[i].Flags as IFlags2).Negation2 || (box6 != null && box6.InputFlags[i].Negation2)) && !bNeg1) || !CanInlineNegate(itm[i]))
                                return false;
                }
            }
            return true;
        }

		#region IBoxTreeVisitor Members

        public void VisitBox(IBoxTreeBox ibtb)
		{
			if (!_bResult)
			{
				// Abbruch falls schon erkannt wurde, dass Konvertierung nicht möglich ist,
				// damit rekursiver Aufruf nicht weitergeführt wird.
				return;
			}
			if (ibtb.Flags.Rtrig || ibtb.Flags.Ftrig)
			{
				_bResult=false;
				return;
			}

            if (ibtb.CallType == Operator.FunctionCall || ibtb.CallType == Operator.ExternalFunctionCall)
            {
                if (ibtb.Outputs.List.Length > 1)
                {
                    _bResult = false;
                    return;
                }
            }

            if (ibtb.Instance != null && ibtb.Instance.OperandExpr != null)
			{
				IPreCompileContext precompileContext;
                // The out context resolves the instance expression; an empty result, or a first
                // entry without a type, means the instance can't be typed and conversion is
                // refused.
                _CoSys.LanguageModelMgr.FindSignature(_guidObject, out precompileContext);
				IIdentifierInfo[] idinfo=precompileContext.GetIdentifierInfo(_guidObject, ibtb.Instance.OperandExpr);
				if (idinfo==null || idinfo.Length==0 || (idinfo.Length>0 && idinfo[0].Type==null))
				{
					_bResult=false;
					return;
				}
			}

			// Only the enable source decides here; the ENO value is read but does not affect the
			// result.
			bool bEnByPropertyOrParam = Common.GetEnByPropertyOrParam(ibtb);
            bool bEnoByPropertyOrParam = Common.GetEnoByPropertyOrParam(ibtb);
			if (bEnByPropertyOrParam)
			{
				_bResult=false;
				return;
			}

			IBoxTree[] inputItems=ibtb.InputItemList;
			IOperand[] outputs=ibtb.Outputs.List;
			for (int i=0;i<outputs.Length;++i)
			{
				if (outputs[i]!=null)
				{
					if (outputs[i].Flags.Rtrig || outputs[i].Flags.Ftrig)
					{
						_bResult=false;
						return;
					}
				}
			}

            // boolscher Ausgang mit Negationsflag ohne CAL bedeutet NOT
			if (!CanInlineNegate(ibtb))
			{
				_bResult=false;
				return;
			}
            IBoxTreeBox6 box6 = ibtb as IBoxTreeBox6;
			// Edge flags on a box input are only visible through IBoxTreeBox6. Each input is
			// checked before its subtree is visited. Once a subtree clears the flag, the remaining
			// visits in this loop return immediately.
			for (int i=0;i<inputItems.Length;++i)
			{
                if (box6 != null && (box6.InputFlags[i].Rtrig || box6.InputFlags[i].Ftrig))
				{
					_bResult=false;
					return;
				}
				inputItems[i] .Visit(this);
			}
		}

		public void VisitOperand(IBoxTreeOperand ibto)
		{
			if (!_bResult)
			{
				// Abbruch falls schon erkannt wurde, dass Konvertierung nicht möglich ist,
				// damit rekursiver Aufruf nicht weitergeführt wird.
				return;
			}
			if (ibto.Flags.Rtrig || ibto.Flags.Ftrig)
			{
				_bResult=false;
				return; 
			}
		}

		public void VisitAssign(IBoxTreeAssign ibta)
		{
			if (!_bResult)
			{
				// Abbruch falls schon erkannt wurde, dass Konvertierung nicht möglich ist,
				// damit rekursiver Aufruf nicht weitergeführt wird.
				return;
			}
			if (ibta.Flags.Rtrig || ibta.Flags.Ftrig)
			{
				_bResult=false;
				return;
			}
			IOperand[] outputs=ibta.Outputs.List;
			for (int i=0;i<outputs.Length;++i)
			{
				if (outputs[i]!=null)
				{
					if (outputs[i].Flags.Rtrig || outputs[i].Flags.Ftrig)
					{
						_bResult=false;
						return;
					}
				}
			}
			ibta.RValue.Visit(this);
		}
		#endregion

		#region public properties
		/// <summary>
		/// Meaningful only after the root has been visited; true means no rejected construct was
		/// met.
		/// </summary>
		public bool Result
		{
			get{return _bResult;}
		}

		#endregion

		#region IBoxTreeVisitor2 Members

		/// <summary>
		/// Demux, mux and parallel nodes are never convertible, so they clear the flag without
		/// looking at their contents.
		/// </summary>
		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			_bResult=false;
		}

		public void VisitMux(IBoxTreeMux ibtm)
		{
			_bResult=false;
		}

		#endregion

		#region IBoxTreeVisitor3 Members

		/// <summary>
		/// Terminators neither block conversion nor are descended into.
		/// </summary>
		public void Visit(IBoxTreeTerminator ibtt)
		{
		}

		public void Visit(IBoxTreeParallel ibtp)
		{
			_bResult=false;
		}

		#endregion
	}
}
