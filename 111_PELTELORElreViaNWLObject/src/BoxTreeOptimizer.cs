/*
 * Folds helper networks back into the trees that read them. Each box input or assignment
 * right-hand value that is a plain operand is upper-cased and compared with the names in the list;
 * on a match, it is replaced by the tree of the network item at the same index. That network item
 * and the list entry are then both removed, so the two stay aligned. List entries must already be
 * upper case to match, and null entries are skipped.
 */
using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
    public class BoxTreeOptimizer : IBoxTreeVisitor4
    {
        /// <summary>
        /// Names matched against operands; entry j is treated as belonging to network item j of
        /// _inw.
        /// </summary>
        LList<string> _outputsFB;

        INetwork _inw;

        public BoxTreeOptimizer(LList<string> outputsFB, INetwork inw)
        {
            _outputsFB = outputsFB;
            _inw = inw;
        }

        #region IBoxTreeVisitor Members

        public void VisitOperand(IBoxTreeOperand ibto)
        {
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            for (int i = 0; i < ibtb.InputItemList.Length; i++)
            {
                IBoxTreeOperand inputOperand = ibtb.InputItemList[i] as IBoxTreeOperand;
                if (inputOperand != null)
                {
                    for (int j = 0; j < _outputsFB.Count; j++)
                    {
                        if (_outputsFB[j] != null)
                        {
                            // Replacing, removing and breaking together mean each input is
                            // replaced at most once, and the list is never read again after it has
                            // shifted.
                            if (_outputsFB[j] == inputOperand.Operand.OperandExpr.ToUpperInvariant())
                            {
                                (ibtb as IBoxTreeBox6).ReplaceInput(i, _inw.GetTree(j));
                                _inw.RemoveNetworkItem(j);
                                _outputsFB.RemoveAt(j);
                                break;
                            }
                        }
                    }
                }
            }
            // The second pass descends into every non-operand input, including trees just
            // substituted, so their own operand inputs can be folded as well.
            for (int i = 0; i < ibtb.InputItemList.Length; i++)
            {
                IBoxTreeOperand inputOperand = ibtb.InputItemList[i] as IBoxTreeOperand;
                if (inputOperand == null)
                {
                    ibtb.InputItemList[i].Visit(this);
                }
            }
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            IBoxTreeOperand operandR = ibta.RValue as IBoxTreeOperand;

            if (operandR != null)
            {
                for (int i = 0; i < _outputsFB.Count; i++)
                {
                    if (_outputsFB[i] != null)
                    {
                        if (_outputsFB[i] == operandR.Operand.OperandExpr.ToUpperInvariant())
                        {
                            // After a replacement the method returns, so this visit does not
                            // search the inserted tree further.
                            ibta.RValue = _inw.GetTree(i);
                            _inw.RemoveNetworkItem(i);
                            _outputsFB.RemoveAt(i);
                            return;
                        }
                    }
                }
            }
            else
            {
                // A non-operand right-hand value is searched recursively.
                ibta.RValue.Visit(this);
            }

        }

        #endregion

        #region IBoxTreeVisitor2 Members

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            if (ibtdm.Input != null)
            {
                ibtdm.Input.Visit(this);

            }
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        #endregion

        #region IBoxTreeVisitor3 Members

        public void Visit(IBoxTreeTerminator ibtt)
        {
        }

        public void Visit(IBoxTreeParallel ibtp)
        {
        }

        #endregion
    }
}
