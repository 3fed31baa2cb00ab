namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    /// <summary>
    /// Used for complex operations needing undo/redo. Captures the control's current selection state. Undo reset the state
    /// to the last captured selection state.
    /// </summary>
    /// <remarks>
    /// See also LocalizationSelectExplicitNodesAction class, which uses an arbitrary selection state.
    /// </remarks>
    internal class LocalizationCaptureSelectionAndFocusUndoAction : LocalizationSelectAndFocusActionBase
    {
        internal LocalizationCaptureSelectionAndFocusUndoAction(StyleControlLocalization control, bool forUndoOnly)
            : base(control, forUndoOnly)
        {
            // Captured at construction, so the action must be created before the operation changes
            // the selection or focus.
            Capture();
        }

        private void Capture()
        {
            _selectedKeys.Clear();
            foreach (StyleControlLocalizationNode node in LocalizationControl.SelectedLocalizationNodes)
                _selectedKeys.Add(node.Key);

            StyleControlLocalizationNode focusedNode;
            int focusedColumn;
            if (LocalizationControl.GetFocusedNode(out focusedNode, out focusedColumn))
            {
                _focusedNodeKey = focusedNode.Key;
                _focusedColumn = focusedColumn;
            }
            else
            {
                _focusedNodeKey = null;
                // A null key together with column -1 marks "no focus"; replay then skips focusing.
                _focusedColumn = -1;
            }
        }
    }
}
