using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    /// <summary>
    /// Snippet replacement for input actions
    /// </summary>
    internal class InputActionSnippetReplacer : ElemSnippetReplacerBase, ISnippetReplacer
    {

        /// <summary>
        /// Initializes a new instances of the <see cref="InputActionSnippetReplacer"/> class.
        /// </summary>
        /// <param name="elemToReplaceIn">visu element where replacement takes place</param>
        public InputActionSnippetReplacer(IVisualElem elemToReplaceIn, HMIVisualizationProcessor processor):base(elemToReplaceIn, processor)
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
            // The context must be an input-action context; otherwise it is null and in release
            // builds reading InputEventNr throws NullReferenceException.
            IVisualizationInputActionExprementContext actionCtx =
                ctx as IVisualizationInputActionExprementContext;
            System.Diagnostics.Debug.Assert(actionCtx != null, "actionCtx != null");
            IInputConfiguration inputConfig = _elem.InputConfiguration;
            // Event and action numbers are zero-based indexes. An index out of range yields null
            // and a warning instead of an exception.
            IInputEvent input = GetEvent(inputConfig, actionCtx.InputEventNr);
            if (input != null)
            {
                IInputAction4 action = GetAction(input, actionCtx.InputActionNr);
                if (action != null)
                {
                    if (action.SetSnippetValue(stNewSnippet, actionCtx.SnippetTag) == false)
                    {
                        AddWarning(string.Format("Internal warning: Setting the code '{0}' to an input action failed", stNewSnippet));//////lock internal error, no resource for production
                        return;
                    }
                }
                else
                {
                    AddWarning(string.Format("Internal warning: Input action {0} not found", actionCtx.InputActionNr));//////lock internal error, no resource for production 
                    return;
                }
            }
            else
            {
                AddWarning(string.Format("Internal warning: Input event {0} not found", actionCtx.InputEventNr));//////lock internal error, no resource for production 
            }

        }

        /// <summary>
        /// Returns null for an index outside 0..Length-1 without a warning of its own. An in-range
        /// action that lacks IInputAction4 gets a warning here, and the caller then adds its own
        /// "not found" warning, so two warnings appear.
        /// </summary>
        private IInputAction4 GetAction(IInputEvent input, int iNr)
        {
            if(iNr < input.Actions.Length && iNr >= 0)
            {
                IInputAction4 action = input.Actions[iNr] as IInputAction4;
                if (action != null)
                    return action;
                AddWarning("Internal warning: Interface IInputAction4 not implemented!");//////lock internal error, no resource for production
            }    

            return null;
        }

        /// <summary>
        /// Only indexes 0..Length-1 are found; with 3 events, the numbers 0, 1 and 2 succeed and 3
        /// or -1 return null.
        /// </summary>
        private IInputEvent GetEvent(IInputConfiguration inputConfig, int iNr)
        {
            if (iNr >= 0 && iNr < inputConfig.InputEvents.Length)
            {
                return inputConfig.InputEvents[iNr];
            }
            return null;
        }
        #endregion
    }
}
