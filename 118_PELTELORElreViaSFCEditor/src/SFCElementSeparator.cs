using System;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
    /// <summary>
    /// Lists the elements of one segment as the rows of the SFC comparison: each element in order, a step
    /// followed by its action associations. Branches and macros stay single rows; their content is compared
    /// segment by segment later.
    /// </summary>
    internal class SFCElementSeparator : ISFCElementVisitor
    {
        private ISFCSegment _sfcSegment;
        private LList<ISFCElement> _liElements = new LList<ISFCElement>();

        internal SFCElementSeparator(ISFCSegment sfcSegment)
        {
            _sfcSegment = sfcSegment;
        }

        internal LList<ISFCElement> Elements
        {
            get { return _liElements; }
        }

        public void VisitSegment(ISFCSegment sfcsegment)
        {
            if (sfcsegment != _sfcSegment)
            {
                _liElements.Add(sfcsegment);
                return;
            }
            for (int i = 0; i < sfcsegment.ElementCount; i++)
                sfcsegment.GetElement(i).Accept(this);
        }

        public void VisitStep(ISFCStep sfcstep)
        {
            _liElements.Add(sfcstep);
            for (int i = 0; i < sfcstep.ActionCount; i++)
                sfcstep.GetActionAssociation(i).Accept(this);
        }

        public void VisitActionAssociation(ISFCActionAssociation sfcaa)
        {
            _liElements.Add(sfcaa);
        }

        public void VisitBranch(ISFCBranch sfcbranch)
        {
            _liElements.Add(sfcbranch);
        }

        public void VisitTransition(ISFCTransition sfctrans)
        {
            _liElements.Add(sfctrans);
        }

        public void VisitJump(ISFCJump sfcjump)
        {
            _liElements.Add(sfcjump);
        }

        public void VisitMacro(ISFCMacro sfcmacro)
        {
            _liElements.Add(sfcmacro);
        }
    }
}
