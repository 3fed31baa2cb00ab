/*
 * Undoable edit of one cell in a notification action row, with three cases chosen by column. The
 * action column swaps the notifiable, the deactivate column changes the deactivation text, and any
 * other column selects or clears one state transition. The constructor reads the old value from
 * the stored action at the same row. It enables undo/redo only for a value of the expected type.
 * Clearing the only selected transition is refused and an error message is added. Undo and Redo
 * repeat the column choice, write to both the node's action and the stored action, and then raise
 * a change for the node.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Messages;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.Notifiable
{
    internal sealed class ChangeAlarmNotificationTreeTableNodeAction : AbstractAlarmNotificationTreeTableNodeAction, IUndoableAction
    {

        #region Methods

        internal ChangeAlarmNotificationTreeTableNodeAction(AlarmNotificationTreeTableNode node,
            int iRow,
            int iCol,
            object value,
            IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(node, iRow, iCol, value, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // Old values come from the stored object, not the node, so _iRow must index the
            // matching entry of NotificationActions.
            IAlarmNotificationAction actionToStore = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];

            // This column choice must match the same checks in Undo and Redo, because only the
            // fields for the chosen case are filled.
            if (_node.IsColumnIndex(_iCol, AlarmNotificationTableColumns.COLIDX_ACTION))
            {
                if (value is IAlarmNotifiable)
                {
                    _newAlarmNotifiable = (IAlarmNotifiable)value;
                    _oldAlarmNotifiable = actionToStore.Executable;
                    // The stored executable is kept as the old notifiable so Undo can put it back
                    // on both actions.
                    _bUndoRedoPossible = true;
                }
            }
            else if (_node.IsColumnIndex(_iCol, AlarmNotificationTableColumns.COLIDX_DEACTIVATE))
            {
                // The deactivation text is accepted only as a string. For any other type,
                // undo/redo stays disabled.
                if (value is string)
                {
                    _stNewDeactivation = (string)value;
                    _stOldDeactivation = actionToStore.Deactivation;
                    _bUndoRedoPossible = true;
                }
            }
            else
            {
                if (value is bool)
                {
                    // Transition columns come after the first column, so column c maps to wrapper
                    // c - 1. For example, column 3 maps to wrapper 2.
                    _alarmStateTransitionWrapper = _node.AlarmStateTransitionWrappers[_iCol - 1];
                    _bNewSelected = (bool)value;

                    // A transition may be cleared only if another one stays selected, so this edit
                    // never leaves the row with no selected transition.
                    if (!_bNewSelected)
                    {
                        bool bFound = false;
                        int iNodeWrapperLoop = 0;
                        int iMax = _node.AlarmStateTransitionWrappers.Length;

                        // Checks every wrapper except the edited one and stops at the first
                        // selected. With wrappers [true, false, true] and column 1 (wrapper 0), it
                        // skips 0, checks 1, and stops at 2.
                        while (!bFound && iNodeWrapperLoop < iMax)
                        {
                            if (iNodeWrapperLoop != _iCol - 1)
                            { bFound = _node.AlarmStateTransitionWrappers[iNodeWrapperLoop].Selected; }

                            if (!bFound)
                            { iNodeWrapperLoop++; }
                        }

                        // When the edit is refused, undo/redo stays disabled, and the message
                        // points at the edited cell so the user can find it.
                        _bUndoRedoPossible = bFound;
                        if (!bFound)
                        {
                            EditorPosition editorPosition = EditorPositionCalculator.CalculateEditorPosition(
                                EmbeddedSubelement.ALARM_NOTIFICATION, iRow, (byte)iCol);
                            AlarmManagementMessageCategory.AddErrorMessage(
                                Strings.SelectAtLeastOneTransistion_Error,
                                _alarmClassObjectModel.AlarmClassObjectToModify.MetaObject.ProjectHandle,
                                _alarmClassObjectModel.AlarmClassObjectToModify.MetaObject.ObjectGuid,
                                editorPosition);
                        }
                    }
                    else
                    {
                        // Selecting a transition is always accepted.
                        _bUndoRedoPossible = true;
                    }
                }
            }
        }
        #endregion

        #region IUndoableAction Members

        public string Description
        {
            get { return Strings.ChangeAlarmNotificationTreeTableNodeAction_Description; }
        }

        public object Undo()
        {
            // The same column choice as in the constructor picks which values to restore.
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction action = _node.AlarmNotificationAction;
                IAlarmNotificationAction actionToStore = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                if (_node.IsColumnIndex(_iCol, AlarmNotificationTableColumns.COLIDX_ACTION))
                {
                    action.Executable = _oldAlarmNotifiable;
                    actionToStore.Executable = _oldAlarmNotifiable;
                    // The model is told about the restored notifiable, matching what Redo does for
                    // the new one.
                    _alarmClassObjectModel.HandleAlarmNotifableChanged(_oldAlarmNotifiable);
                }
                else if (_node.IsColumnIndex(_iCol, AlarmNotificationTableColumns.COLIDX_DEACTIVATE))
                {
                    action.Deactivation = _stOldDeactivation;
                    actionToStore.Deactivation = _stOldDeactivation;
                }
                else
                {
                    // Applying the opposite of the new selection restores the state from before
                    // the edit.
                    HandleChangeAlarmStateTransition(!_bNewSelected);
                }
                // One change notification covers all three cases.
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
            }
            return _editorPosition;
        }

        public object Redo()
        {
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction action = _node.AlarmNotificationAction;
                IAlarmNotificationAction actionToStore = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                if (_node.IsColumnIndex(_iCol, AlarmNotificationTableColumns.COLIDX_ACTION))
                {
                    action.Executable = _newAlarmNotifiable;
                    actionToStore.Executable = _newAlarmNotifiable;
                    _alarmClassObjectModel.HandleAlarmNotifableChanged(_newAlarmNotifiable);
                }
                else if (_node.IsColumnIndex(_iCol, AlarmNotificationTableColumns.COLIDX_DEACTIVATE))
                {
                    action.Deactivation = _stNewDeactivation;
                    actionToStore.Deactivation = _stNewDeactivation;
                }
                else
                {
                    HandleChangeAlarmStateTransition(_bNewSelected);
                }
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
            }
            return _editorPosition;
        }

        #endregion

        #region Transition part

        /// <summary>
        /// Sets the checkbox on the wrapper, then adds or removes its transition on both the node's
        /// action and the stored action so the two stay in step.
        /// </summary>
        private void HandleChangeAlarmStateTransition(bool bSelected)
        {
            IAlarmNotificationAction action = _node.AlarmNotificationAction;
            IAlarmNotificationAction actionToStore = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
            _alarmStateTransitionWrapper.Selected = bSelected;
            AlarmStateTransition alarmStateTransition = _alarmStateTransitionWrapper.AlarmStateTransition;
            if (bSelected)
            {
                action.AddRelevantTransition(alarmStateTransition);
                actionToStore.AddRelevantTransition(alarmStateTransition);
            }
            else
            {
                action.RemoveRelevantTransition(alarmStateTransition);
                actionToStore.RemoveRelevantTransition(alarmStateTransition);
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Only the fields for the edited column's case are set. The others keep their defaults.
        /// </summary>
        private IAlarmNotifiable _oldAlarmNotifiable;
        private AlarmStateTransitionWrapper _alarmStateTransitionWrapper;
        private string _stOldDeactivation;
        private IAlarmNotifiable _newAlarmNotifiable;
        private bool _bNewSelected;
        private string _stNewDeactivation;

        #endregion
    }

}
