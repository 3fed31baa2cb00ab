using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    /// <summary>
    /// Snippet replacement for a variable with conversions
    /// </summary>
    internal class VariableWithConversionSnippetReplacer : SnippetReplacerBase, ISnippetReplacer
    {
        private VisualElem.IVisualElem _elem;
        private VisualElem.IVariableWithConversion _variable;

        /// <summary>
        /// Initializes a new instances of the <see cref="VariableWithConversionSnippetReplacer"/> class.
        /// </summary>
        /// <param name="elemToReplaceIn">visu element where replacement takes place</param>
        /// <param name="variable">the variable with conversions that shall be replaced</param>
        internal VariableWithConversionSnippetReplacer(VisualElem.IVisualElem elemToReplaceIn, VisualElem.IVariableWithConversion variable, HMIVisualizationProcessor processor):base(processor)
        {
            System.Diagnostics.Debug.Assert(elemToReplaceIn != null, "elemToReplaceIn != null");
            _variable = variable;
            _elem = elemToReplaceIn;
            _processor = processor;
        }


        /// <summary>
        /// Returns the visual element member with the specified id from visual elements MemeberList or null if it does not exist
        /// </summary>
        /// <param name="members"></param>
        /// <param name="lId"></param>
        /// <returns></returns>
        /// <remarks>
        /// This function should have been located in the IVisualElem5 interface. Because this is not possible the code got duplicated in 
        /// GetElemMemberById(IVisualElem elem, long lId) taking a visu elem as parameter.
        /// </remarks>
        protected VisualElem.IVisualElemMember GetElemMemberById(VisualElem.IVisualElemMemberList members, long lId)
        {
            System.Diagnostics.Debug.Assert(members != null, "members != null");

            // Linear search; the first member with the id wins, and null is returned when none
            // matches.
            foreach(VisualElem.IVisualElemMember member in members)
            {
                if (member.Id == lId)
                    return member;
            }
            return null;

        }


        /// <summary>
        /// Returns the visual element member of the sepcified visual elem whose member has the specified id from visual elements MemeberList or null if it does not exist
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="lId"></param>
        /// <returns>The element member with the specified id</returns>
        protected VisualElem.IVisualElemMember GetElemMemberById(VisualElem.IVisualElem elem, long lId)
        {
            // An element without IVisualElem5 raises InvalidOperationException instead of
            // returning null, so a null result always means the id was not found.
            VisualElem.IVisualElem5 ve = elem as VisualElem.IVisualElem5;
            if (ve == null)
            {
                throw new InvalidOperationException("Implementation of IVisualElem5 necessary");
            }

            return GetElemMemberById(ve.MemberList, lId);
        }


        #region ISnippetReplacer Members

        /// <summary>
        /// Replaces the snippet with the specified context
        /// </summary>
        /// <param name="stNewSnippet">replacement value</param>
        /// <param name="ctx">context of replacement</param>
        public void ReplaceSnippet(string stNewSnippet, IVisualizationExprementContext ctx)
        {
            IVisualizationVariabaleWithConversionExprementContext varCtx =
                ctx as IVisualizationVariabaleWithConversionExprementContext;
            System.Diagnostics.Debug.Assert(varCtx != null, "varCtx != null");
            // The member is found by the context's TypeNodeId. A missing member, or a value that
            // is not an IVariableWithConversion, leaves everything unchanged and adds no warning.
            VisualElem.IVisualElemMember member = GetElemMemberById(_elem, varCtx.TypeNodeId);
            if (member != null)
            {
                System.Diagnostics.Debug.Assert(member.Value != null, "member.Value != null");
                if (member.Value is VisualElem.IVariableWithConversion)
                {
                    VisualElem.IVariableWithConversion variable = member.Value as VisualElem.IVariableWithConversion;
                    if (variable != null)
                    {
                        // The object held in member.Value is changed in place, so no write-back to
                        // member.Value is needed.
                        variable.Variable = stNewSnippet;
                    }
                }
            }
        }
        #endregion
    }
}
