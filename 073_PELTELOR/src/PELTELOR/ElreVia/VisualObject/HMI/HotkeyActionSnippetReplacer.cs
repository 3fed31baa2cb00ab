using System.Diagnostics;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    /// <summary>
    /// Snippet replacement for input hotkey actions
    /// </summary>
    internal class HotkeyActionSnippetReplacer : SnippetReplacerBase, ISnippetReplacer
    {

        private IHotkeysConfiguration _hotkeysToReplaceIn;

        /// <summary>
        /// Initializes a new instance of the <see cref="HotkeyActionSnippetReplacer"/> class.
        /// </summary>
        /// <param name="hotkeys">hotkeys configuration, containing the hotkey inputs with the code to replace in</param>
        internal HotkeyActionSnippetReplacer(IHotkeysConfiguration hotkeys, HMIVisualizationProcessor processor):base(processor)
        {
            Debug.Assert(hotkeys != null, "hotkeys != null");
            _hotkeysToReplaceIn = hotkeys;
            _processor = processor;
        }

        #region ISnippetReplacer Members

        /// <summary>
        /// Replaces the snippet with the specified context
        /// </summary>
        /// <param name="stNewSnippet">replacement value</param>
        /// <param name="ctx">context of replacement</param>
        public void ReplaceSnippet(string stNewSnippet, IVisualizationExprementContext ctx)
        {
            // The context must be a hotkey input-action context; otherwise it is null and in
            // release builds reading HotkeyId throws NullReferenceException.
            IVisualizationHotkeyInputActionExprementContext hotkeysCtx =
     ctx as IVisualizationHotkeyInputActionExprementContext;
            Debug.Assert(hotkeysCtx != null, "hotkeysCtx != null");
            IHotkeyInput hotkeyInput = _hotkeysToReplaceIn.GetHotkey(hotkeysCtx.HotkeyId); 
            if (hotkeyInput != null)
            {
                // Only a hotkey whose action is an IExecuteStandardAction wrapping an
                // IInputAction4 can take a snippet. Any other action, including a mouse action,
                // ends in the "not found within hotkey" warning.
                IExecuteStandardAction executeStandardAction = hotkeyInput.InputAction as IExecuteStandardAction;
                IInputAction4 action = executeStandardAction != null ? executeStandardAction.InputAction as IInputAction4 : null;
                if (action != null)
                {
                    if (action.SetSnippetValue(stNewSnippet, hotkeysCtx.SnippetTag) == false)
                    {
                        AddWarning(string.Format("Internal warning: Setting the code '{0}' to an input action failed", stNewSnippet));//////lock internal error, no resource for production
                        return;
                    }
                }
                else
                {
                    AddWarning("Internal warning: Input action not found within hotkey");//////lock internal error, no resource for production 
                    return;
                }
            }
            else
            {
                // An id unknown to the configuration only adds a warning; no exception is raised.
                AddWarning(string.Format("Internal warning: Hotkey configuration with id {0} not found", hotkeysCtx.HotkeyId));//////lock internal error, no resource for production 
            }

        }

        #endregion
    }
}
