/*
 * Records an edit of the executable of one notification action as an undoable step. The
 * constructor reads the action at the given row of the alarm class object and keeps its current
 * executable as the old value. It enables undo and redo only when that action's notifiable is an
 * execute notifiable. Undo and Redo write the chosen value into both the tree node's action and
 * the object's action at the stored row, raise a change for the node and pass the value to the
 * editor listener.
 */
using System;

using PELTELOR.ElreVia.AlarmConfigurationObjects;

using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.NotifiableDetails
{
    internal sealed class ChangeExecutableNotifiableAction : Notifiable.AbstractAlarmNotificationTreeTableNodeAction, IUndoableAction
    {
        #region Member Attributes

        // Private attributes.
        private string _stOldExecutable;
        private string _stNewExecutable;

        #endregion
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ChangeExecutableNotifiableAction(AlarmNotificationTreeTableNode node, int iRow, string stExecutable, IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener) : base(node, iRow, 0, stExecutable, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // The row must be a valid index into the object's notification actions, otherwise the
            // array access throws.
            IAlarmNotificationAction alarmNotificationAction = alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[iRow];
            _stNewExecutable = stExecutable;
            // For any other notifiable kind the flag is not set here, so Undo and Redo only return
            // the editor position, and the old value stays null, which string.Format prints as
            // empty in the description.
            if (alarmNotificationAction.Executable is IExecuteNotifiable)
            {
                _bUndoRedoPossible = true;
                IExecuteNotifiable executeNotifiable = (IExecuteNotifiable)alarmNotificationAction.Executable;
                _stOldExecutable = executeNotifiable.Executable;
            }
        }
        #region IUndoableAction Members

        public string Description
        {
            get
            {
                return string.Format(Strings.ChangeExecutableAction_Description, _stOldExecutable, _stNewExecutable);
            }
        }

        public Object Undo()
        {
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction undoAlarmNotificationAction = _node.AlarmNotificationAction;
                IAlarmNotificationAction redoAlarmNotificationAction = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                // The node's action and the object's action at the row are both written, keeping
                // the table and the object in step; if they are the same instance the second write
                // repeats the first.
                SetExecutable(undoAlarmNotificationAction.Executable, _stOldExecutable);
                SetExecutable(redoAlarmNotificationAction.Executable, _stOldExecutable);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                _alarmClassObjectEditorModelListener.ExecutableChanged(_stOldExecutable);
            }

            return EditorPosition.SelectedNotifiableDetailsExecutable;
        }

        public Object Redo()
        {
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction undoAlarmNotificationAction = _node.AlarmNotificationAction;
                IAlarmNotificationAction redoAlarmNotificationAction = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                SetExecutable(undoAlarmNotificationAction.Executable, _stNewExecutable);
                SetExecutable(redoAlarmNotificationAction.Executable, _stNewExecutable);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                _alarmClassObjectEditorModelListener.ExecutableChanged(_stNewExecutable);
            }

            return EditorPosition.SelectedNotifiableDetailsExecutable;
        }
        #endregion
        #region Private methods

        private void SetExecutable(IAlarmNotifiable alarmNotifiable, string stExecutable)
        {
            // Notifiables that are not execute notifiables are skipped without error.
            if (alarmNotifiable is IExecuteNotifiable)
            {
                IExecuteNotifiable executeNotifiable = (IExecuteNotifiable)alarmNotifiable;
                executeNotifiable.Executable = stExecutable;
            }
        }

        #endregion
    }
}
