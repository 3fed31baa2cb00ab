using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    /// <summary>
    /// Snippet replacement for complex inputs
    /// </summary>
    internal class ComplexInputSnippetReplacer : ElemSnippetReplacerBase, ISnippetReplacer
    {
        /// <summary>
        /// Initializes a new instances of the <see cref="ComplexInputSnippetReplacer"/> class.
        /// </summary>
        /// <param name="elemToReplaceIn">visu element where replacement takes place</param>
        public ComplexInputSnippetReplacer(IVisualElem elemToReplaceIn, HMIVisualizationProcessor processor)
            : base(elemToReplaceIn, processor)
        {
        }

        #region ISnippetReplacer Members

        /// <summary>
        /// Replaces the snippet with the specified context
        /// </summary>
        /// <param name="stNewSnippet">replacement value</param>
        /// <param name="ctx">context of replacement</param>
        public void ReplaceSnippet(string stNewSnippet, IVisualizationExprementContext ctx)
        {
            // The context must be a complex-input context; otherwise it is null here and in
            // release builds reading ComplexInputName below throws NullReferenceException.
            IVisualizationComplexInputExpressionTypeNodeContext complexInputCtx =
                ctx as IVisualizationComplexInputExpressionTypeNodeContext;
            System.Diagnostics.Debug.Assert(complexInputCtx != null, "complexInputCtx != null");
            IInputConfiguration inputConfig = _elem.InputConfiguration;
            foreach (IComplexInput complexInput in inputConfig.ComplexInputs)
            {
                // The loop does not stop at the first match, so every complex input with this name
                // gets the snippet. No warning is added when no name matches.
                if (complexInput.Name == complexInputCtx.ComplexInputName)
                {
                    // check if we habe a new VisualElemMember in IComplexInput2 interface
                    IComplexInput2 complexInput2 = (IComplexInput2)complexInput;
                    // The cast above throws InvalidCastException when a matching complex input
                    // does not implement IComplexInput2.
                    IVisualElemMember member = complexInput2.GetVisualElemMember(complexInputCtx.TypeNodeId);
                    if (member != null)
                    {
                        System.Diagnostics.Debug.Assert(member.Value != null, "member.Value != null");
                        System.Diagnostics.Debug.Assert(member.Value is string, "member.Value is string");
                        member.Value = stNewSnippet;
                    }
                    else
                        AddMemberNotFoundMsg(complexInputCtx.TypeNodeId, stNewSnippet);
                }
            }
        }

        #endregion
    }
}
