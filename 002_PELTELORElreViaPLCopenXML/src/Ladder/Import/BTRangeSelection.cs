/*
 * Finds, inside the box tree of the current network item, the parent node and the span of its
 * inputs that together cover the user's selected elements. The constructor starts the walk, and
 * the visitor methods then descend. HasSelection prunes branches that hold nothing selected, and
 * IsSelected compares node ids with the selection. Callers read RangeParent, StartIndex and
 * EndIndex afterwards. RangeParent stays null when no range was found.
 */
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder.Import
{
    internal class BTRangeSelection : IBoxTreeVisitor2, IBoxTreeVisitor
    {
        /// <summary>
        /// The box or assignment whose inputs hold the range. When it is null, StartIndex and
        /// EndIndex keep their default of 0.
        /// </summary>
        private IBoxTree _ibtRangeParent;

        private int _iStart;

        private int _iEnd;

        private CurrentElementSelection _nwlcursel;

        public BTRangeSelection(CurrentElementSelection nwlcursel)
        {
            _nwlcursel = nwlcursel;
            _ibtRangeParent = null;
            // The walk is skipped when no network is current, when the work object is not an item,
            // or when it is the network itself, so all results keep their defaults.
            if (_nwlcursel.CurrentNetwork != null && _nwlcursel.WorkObject is INWLItem && !(_nwlcursel.WorkObject is INetwork))
            {
                IBoxTree tree = _nwlcursel.CurrentNetwork.GetTree(_nwlcursel.IndexNetworkItem);
                if (tree != null)
                {
                    tree.Visit(this);
                }
            }
        }

        public IBoxTree RangeParent
        {
            get { return _ibtRangeParent; }
        }

        public int StartIndex
        {
            get { return _iStart; }
        }

        public int EndIndex
        {
            get { return _iEnd; }
        }

        /// <summary>
        /// Casts the node to INWLItem and matches its Id against each SelectedItems entry. An empty
        /// selection gives false.
        /// </summary>
        private bool IsSelected(IBoxTree ibt)
        {
            for (int i = 0; i < _nwlcursel.SelectedItems.Length; i++)
            {
                if (((INWLItem)ibt).Id == _nwlcursel.SelectedItems[i].Id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recursive: true if this node is selected, or any node below it is, through box inputs or
        /// an assignment's right-hand side. Operands and other node kinds stop the descent. A null
        /// node counts as unselected, which covers empty input slots.
        /// </summary>
        private bool HasSelection(IBoxTree ibt)
        {
            if (ibt == null)
            {
                return false;
            }
            if (IsSelected(ibt))
            {
                return true;
            }
            if (ibt.IsOperand())
            {
                return false;
            }
            IBoxTreeBox box = ibt as IBoxTreeBox;
            if (box != null)
            {
                IBoxTree[] inputs = box.InputItemList;
                for (int i = 0; i < inputs.Length; i++)
                {
                    if (HasSelection(inputs[i]))
                    {
                        return true;
                    }
                }
            }
            else
            {
                IBoxTreeAssign assign = ibt as IBoxTreeAssign;
                if (assign != null)
                {
                    return HasSelection(assign.RValue);
                }
            }
            return false;
        }

        public void VisitOperand(IBoxTreeOperand ibto)
        {
            // The result is discarded, so reaching an operand ends the walk without setting a
            // range.
            IsSelected(ibto);
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            // When the box itself is selected, the walk stops here and no range is recorded.
            if (IsSelected(ibtb))
            {
                return;
            }
            IBoxTree[] inputs = ibtb.InputItemList;
            int first = -1;
            int last = -1;
            // Records the first and last input index whose subtree holds a selection. Inputs in
            // between may hold none. Example: selections under inputs 1 and 3 give first 1 and
            // last 3.
            for (int i = 0; i < inputs.Length; i++)
            {
                if (HasSelection(inputs[i]))
                {
                    if (first == -1)
                    {
                        first = last = i;
                    }
                    else
                    {
                        last = i;
                    }
                }
            }
            if (first != -1)
            {
                // Two or more inputs are involved, or the single one is itself selected, so this
                // box becomes the parent and first..last the range. Example: only input 2 directly
                // selected gives start and end 2.
                if (first != last || IsSelected(inputs[first]))
                {
                    _iStart = first;
                    _iEnd = last;
                    _ibtRangeParent = ibtb;
                    return;
                }
                // Exactly one input holds the selection, somewhere deeper, so the search descends
                // into it to find a closer parent.
                if (!IsSelected(inputs[first]))
                {
                    inputs[first].Visit(this);
                }
            }
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            if (IsSelected(ibta))
            {
                return;
            }
            // A directly selected right-hand side makes the assignment the parent, with the
            // one-element range 0..0.
            if (IsSelected(ibta.RValue))
            {
                _ibtRangeParent = ibta;
                _iStart = _iEnd = 0;
                return;
            }
            // Otherwise the walk descends only when something below the right-hand side is
            // selected.
            if (HasSelection(ibta.RValue))
            {
                ibta.RValue.Visit(this);
            }
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // A demux node passes the walk through to its input, while a mux node ends it.
            if (ibtdm.Input != null)
            {
                ibtdm.Input.Visit(this);
            }
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }
    }
}
