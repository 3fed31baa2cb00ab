using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    /// <summary>
    /// Used to set the localization control to an arbitrary selection state.
    /// </summary>
    /// <remarks>
    /// See also LocalizationCaptureSelectionAndFocusUndoAction class.
    /// </remarks>
    internal class LocalizationSelectExplicitNodesAction : LocalizationSelectAndFocusActionBase
    {
        /// <summary>
        /// Overrides any focused node.
        /// Semantics for execution: Rebuilds the selection state and sets focus to the first column of the node with the specified key.
        /// </summary>
        internal LocalizationSelectExplicitNodesAction(StyleControlLocalization control, IEnumerable<string> keysToSelect, string keyToFocus)
            : base(control, false)
        {
            _focusedNodeKey = keyToFocus;
            // Copied so that later changes to the passed sequence do not alter the replayed state.
            _selectedKeys = new List<string>(keysToSelect);
            // Focuses column 0, the key column. Undo and redo both replay this same state, since
            // forUndoOnly is false.
            _focusedColumn = 0;
        }
    }
}
