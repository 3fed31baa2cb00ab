// Part of the stand-in for the platform: the items of an SFC chart (part 117 implements them, the SFC
// editor 118 and PLCopen XML 002 use them): every item has an id and its parent's id; elements (steps,
// transitions, branches, jumps, macros, segments, action associations) carry attributes and take a visitor.
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.SFCObject
{
    public interface ISFCItem : IGenericObject
    {
        long Id { get; set; }

        long IdParent { get; set; }

        long IDVOID { get; }

        /// <summary>The element that the item is or belongs to (null for hidden items).</summary>
        ISFCElement Element { get; }

        IInputAssistantCategory[] InputAssistantCategories { get; }

        string GetContentString(ref short nOffset, ref int nLength, bool bWord);
    }

    public interface ISFCAttributeContainer
    {
        ISFCAttribute[] Attributes { get; }

        ISFCAttribute GetAttribute(Guid guidAttribute);
    }

    public interface ISFCElement : ISFCItem, ISFCAttributeContainer
    {
        void Accept(ISFCElementVisitor sfcvisitor);

        string VariableName { get; }

        string GetVariableType(string stNamespace);

        ISFCAttribute Name { get; }

        ISFCAttribute Comment { get; }

        ISFCAttribute Exclude { get; }

        ISFCAttribute Symbol { get; }

        ISFCAttribute GetAttribute(Guid guidAttribute);
    }

    public interface ISFCElement2 : ISFCElement
    {
        IInputAssistantCategory[] GetInputAssistantCategories(ISFCItem item);

        IInputAssistantCategory[] GetInputAssistantCategories(Guid guidAttribute);
    }

    public interface ISFCSegmentElement : ISFCElement
    {
    }

    public interface ISFCContainer : ISFCElement
    {
        int Count { get; }

        ISFCElement Get(int idx);

        int Find(ISFCElement sfcelem);

        void Remove(ISFCElement sfcelem);

        void Remove(int idx);

        void AttachToElementAdded(SFCElementEventHandler eh);

        void AttachToElementRemoved(SFCElementEventHandler eh);

        void DetachFromElementAdded(SFCElementEventHandler eh);

        void DetachFromElementRemoved(SFCElementEventHandler eh);
    }

    public interface ISFCSegment : ISFCContainer
    {
        ISFCSegmentElement GetElement(int idx);

        void InsertElement(int idx, ISFCSegmentElement elem);

        void AppendElement(ISFCSegmentElement elem);

        void RemoveElement(int idx);

        int ElementCount { get; }
    }

    public interface ISFCStep : ISFCContainer, ISFCSegmentElement
    {
        ISFCAttribute MinTime { get; }

        ISFCAttribute MaxTime { get; }

        ISFCAttribute MainAction { get; }

        ISFCAttribute EntryAction { get; }

        ISFCAttribute ExitAction { get; }

        bool InitStep { get; set; }

        ISFCActionAssociation GetActionAssociation(int idx);

        void InsertActionAssociation(int idx, ISFCActionAssociation aa);

        void AppendActionAssociation(ISFCActionAssociation aa);

        void RemoveActionAssociation(int idx);

        int ActionCount { get; }
    }

    public interface ISFCTransition : ISFCSegmentElement
    {
    }

    public interface ISFCBranch : ISFCContainer, ISFCSegmentElement
    {
        bool Parallel { get; set; }

        ISFCSegment GetSegment(int idx);

        void InsertSegment(int idx, ISFCSegment segment);

        void AppendSegment(ISFCSegment segment);

        void RemoveSegment(int idx);

        int SegmentCount { get; }
    }

    public interface ISFCJump : ISFCSegmentElement
    {
    }

    public interface ISFCMacro : ISFCSegmentElement
    {
        ISFCSegment GetSegment();
    }

    public interface ISFCActionAssociation : ISFCElement
    {
        ISFCAttribute Qualifier { get; }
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
