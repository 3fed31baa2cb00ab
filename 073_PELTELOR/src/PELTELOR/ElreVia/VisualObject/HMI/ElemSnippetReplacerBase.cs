/*
 * Base for snippet replacers that work on one visual element. It holds that element, looks up a
 * member by id, and builds the warning used when an id is not found.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    abstract class ElemSnippetReplacerBase : SnippetReplacerBase
    {
        protected IVisualElem _elem;

        public ElemSnippetReplacerBase(
            IVisualElem elemToReplaceIn, HMIVisualizationProcessor processor)
            : base(processor)
        {
            Debug.Assert(null != elemToReplaceIn, "elemToReplaceIn != null");
            _elem = elemToReplaceIn;
        }

        /// <summary>
        /// Linear search that returns the first member whose Id equals lId, or null when none
        /// matches, including for an empty list.
        /// </summary>
        protected IVisualElemMember GetElemMemberById(IVisualElemMemberList members, long lId)
        {
            Debug.Assert(null != members, "members != null");
            foreach (IVisualElemMember member in members)
            {
                if (member.Id == lId)
                {
                    return member;
                }
            }
            return null;
        }

        /// <summary>
        /// The element must implement IVisualElem5 to expose its member list; otherwise an
        /// InvalidOperationException is thrown rather than null being returned.
        /// </summary>
        protected IVisualElemMember GetElemMemberById(IVisualElem elem, long lId)
        {
            IVisualElem5 elem5 = elem as IVisualElem5;
            if (null == elem5)
            {
                throw new System.InvalidOperationException("Implementation of IVisualElem5 necessary");
            }
            return GetElemMemberById(elem5.MemberList, lId);
        }
        protected void AddMemberNotFoundMsg(long lId, string stNewExpr)
        {
            string stMsg = string.Format("IVisualElemMember for id {0} not found; expression to assign was: {1}", lId, stNewExpr);
            _processor.AddVisualizationMessage(stMsg, Severity.Warning);
        }
    }
}
