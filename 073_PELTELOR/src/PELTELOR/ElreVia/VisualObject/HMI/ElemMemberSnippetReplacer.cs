/*
 * Writes new expression text into one member of a visual element, choosing the member by the
 * type-node id carried by the expression context. A subclass does the same for a sub-element and
 * then notifies the main element's delegate. Members that cannot be found are reported as warnings
 * through the visualization processor, except for id -1.
 */
using System;
using PELTELOR.ElreVia.VisualElem;
namespace PELTELOR.ElreVia.VisualObject.HMI
{
    class ElemMemberSnippetReplacer : ElemSnippetReplacerBase, ISnippetReplacer
    {
        public ElemMemberSnippetReplacer(IVisualElem elemToReplaceIn, HMIVisualizationProcessor processor)
            : base(elemToReplaceIn, processor) { }

        /// <summary>
        /// Expects ctx to be an IVisualizationExpressionTypeNodeContext, whose TypeNodeId selects
        /// the member to overwrite.
        /// </summary>
        public virtual void ReplaceSnippet(String stNewSnippet, IVisualizationExprementContext ctx)
        {
            IVisualizationExpressionTypeNodeContext typeNodeCtx = ctx as IVisualizationExpressionTypeNodeContext;
            IVisualElemMember member = GetElemMemberById(_elem, typeNodeCtx.TypeNodeId);
            if (null != member)
            {
                // Debug builds check that the member already holds a string value, which the new
                // snippet then replaces.
                System.Diagnostics.Debug.Assert(null != member.Value, "member.Value != null");
                System.Diagnostics.Debug.Assert(member.Value is string, "member.Value is string");

                member.Value = stNewSnippet;
            }
            else
            {
                // An id of -1 is ignored without a message; any other unknown id produces a
                // warning that includes the snippet text.
                if (-1 != typeNodeCtx.TypeNodeId)
                {
                    AddMemberNotFoundMsg(typeNodeCtx.TypeNodeId, stNewSnippet);
                }
            }
        }
    }

    class SubElemMemberSnippetReplacer : ElemMemberSnippetReplacer
    {
        IVisualElem _mainElem;

        public SubElemMemberSnippetReplacer(
            IVisualElem elemToReplaceIn,
            IVisualElem mainElem,
            HMIVisualizationProcessor processor)
            : base(elemToReplaceIn, processor)
        {
            System.Diagnostics.Debug.Assert(null != mainElem, "mainElem != null");
            _mainElem = mainElem;
        }

        /// <summary>
        /// Replaces the snippet as the base class does, then reports the change to the main
        /// element, passing the main element, the sub-element and the type-node id.
        /// </summary>
        public override void ReplaceSnippet(string stNewSnippet, IVisualizationExprementContext ctx)
        {
            IVisualizationExpressionTypeNodeContext typeNodeCtx = ctx as IVisualizationExpressionTypeNodeContext;
            System.Diagnostics.Debug.Assert(null != typeNodeCtx, "typeNodeCtx != null");

            base.ReplaceSnippet(stNewSnippet, ctx);

            IVisualElem11 elem11 = _mainElem as IVisualElem11;
            // The delegate is read through reflection from the ElemDelegate property, public or
            // not. It is null when the main element is not an IVisualElem11, the property is
            // absent, or its value does not implement the notify interface; that null case leads
            // to the warning below.
            IVisualElemDelegateNotifySubElements notifySubElems =
                (null != elem11) ? elem11.GetType().GetProperty("ElemDelegate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(elem11) as PELTELOR.ElreVia.VisualElem.IVisualElemDelegateNotifySubElements : null; // part 064 keeps ElemDelegate internal
            if (null != notifySubElems)
            {
                notifySubElems.NotifySubElementMemberChanged(_mainElem, _elem, typeNodeCtx.TypeNodeId);
            }
            else
            {
                _processor.AddVisualizationMessage(
                    "Internal warning: Necessary interface IVisualElemDelegateNotifySubElements not implemented",
                    Core.Messages.Severity.Warning);
            }
        }
    }
}
