using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    /// <summary>
    /// Base class containing most functionality of localization control actions for storing selection and focus state.
    /// Use the forUndoOnly parameter of the constructor for finely tuning the action's behavior.
    /// </summary>
    internal abstract class LocalizationSelectAndFocusActionBase : AbstractLocalizationControlAction
    {
        // Note: The selection/focus member variables of this class are re-used in redo and undo. This means
        // that the class member variables call be interpreted as "before" state when used for undo, but as
        // "after" state when used for redo.

        protected List<string> _selectedKeys = new List<string>();
        protected string _focusedNodeKey;
        protected int _focusedColumn;
        /// <summary>
        /// When true, redo leaves the selection untouched and only undo restores it.
        /// </summary>
        private bool _forUndoOnly;

        internal LocalizationSelectAndFocusActionBase(StyleControlLocalization control, bool forUndoOnly)
            : base(control)
        {
            _forUndoOnly = forUndoOnly;
        }

        // Note: Undo represents the selection state BEFORE this action was done. Therefore, we restore
        // the incorporated selection/focus during undo. This method is implemented in this base class.
        protected override void DoUndo()
        {
            Replay();
        }

        // Note: Redo represents the selection state AFTER this action was done. Therefore, we restore
        // the incorporated selection/focus during redo. This method can be implemented in this base class.
        protected override void DoRedo()
        {
            if (_forUndoOnly == false)
                Replay();
        }

        /// <summary>
        /// Lets callers change the column that is focused on replay.
        /// </summary>
        internal int FocusedColumn { get { return _focusedColumn; } set { _focusedColumn = value; } }

        private void Replay()
        {
            LocalizationControl.SelectNodesByKeys(_selectedKeys);
            // A null key or column -1 means nothing was focused, so only the selection is
            // restored.
            if (_focusedNodeKey != null && _focusedColumn != -1)
                LocalizationControl.FocusNodeByKey(_focusedNodeKey, _focusedColumn);
        }
    }
}
