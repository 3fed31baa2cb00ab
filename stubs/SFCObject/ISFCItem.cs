// Part of the stand-in for the platform: the items of an SFC chart (part 117 implements them, the SFC
// editor 118 and PLCopen XML 002 use them): every item has an id; elements (steps, transitions,
// branches, jumps, macros, segments, action associations) carry attributes and take a visitor.
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
    public interface ISFCItem : IGenericObject
    {
    }

    public interface ISFCElement : ISFCItem
    {
    }

    public interface ISFCElement2 : ISFCElement
    {
    }

    public interface ISFCSegmentElement : ISFCElement
    {
    }

    public interface ISFCContainer : ISFCElement
    {
    }

    public interface ISFCSegment : ISFCContainer
    {
    }

    public interface ISFCStep : ISFCContainer, ISFCSegmentElement
    {
    }

    public interface ISFCTransition : ISFCSegmentElement
    {
    }

    public interface ISFCBranch : ISFCContainer, ISFCSegmentElement
    {
    }

    public interface ISFCJump : ISFCSegmentElement
    {
    }

    public interface ISFCMacro : ISFCSegmentElement
    {
    }

    public interface ISFCActionAssociation : ISFCElement
    {
    }

    public interface ISFCElementVisitor
    {
        void VisitBranch(ISFCBranch sfcbranch);

        void VisitTransition(ISFCTransition sfctrans);

        void VisitSegment(ISFCSegment sfcsegment);

        void VisitStep(ISFCStep sfcstep);

        void VisitActionAssociation(ISFCActionAssociation sfcaa);

        void VisitJump(ISFCJump sfcjump);

        void VisitMacro(ISFCMacro sfcmacro);
    }
}
