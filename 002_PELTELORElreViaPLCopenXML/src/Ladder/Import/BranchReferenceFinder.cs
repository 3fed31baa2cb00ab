/*
 * Walks a box tree and groups the Id of every demux node it meets under that demux's VarId, in the
 * dictionary the caller supplied. That dictionary is filled in place and returned by BranchRefs.
 * Boxes, assignments and demux inputs are descended, while operands and mux nodes stop the walk.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder.Import
{
    public class BranchReferenceFinder : IBoxTreeVisitor2, IBoxTreeVisitor
    {
        private Dictionary<int, List<long>> _branchRefs;

        public BranchReferenceFinder(Dictionary<int, List<long>> branchRefs)
        {
            // The caller's dictionary is kept by reference, so lists from earlier walks are
            // appended to, not replaced.
            _branchRefs = branchRefs;
        }

        public Dictionary<int, List<long>> BranchRefs
        {
            get { return _branchRefs; }
        }

        public void VisitOperand(IBoxTreeOperand ibto)
        {
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            foreach (IBoxTree input in ibtb.InputItemList)
            {
                // Empty input slots are skipped.
                if (input != null)
                {
                    input.Visit(this);
                }
            }
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            ibta.RValue.Visit(this);
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // Demux nodes sharing a VarId collect into one list in visit order, and a new VarId
            // starts a fresh list.
            if (_branchRefs.ContainsKey(ibtdm.VarId))
            {
                _branchRefs[ibtdm.VarId].Add(((INWLItem)ibtdm).Id);
            }
            else
            {
                List<long> ids = new List<long>();
                ids.Add(((INWLItem)ibtdm).Id);
                _branchRefs.Add(ibtdm.VarId, ids);
            }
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
