/*
 * Records an edit of the message text of one notification action as an undoable step. The
 * constructor reads the action at the given row of the alarm class object and keeps its current
 * message as the old value. It enables undo and redo only when that action's notifiable is a
 * message notifiable. Undo and Redo write the chosen text into both the tree node's action and the
 * object's action at the stored row, raise a change for the node and hand the text to the editor
 * listener.
 */
using System;

using PELTELOR.ElreVia.AlarmConfigurationObjects;

using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.NotifiableDetails
{
    internal sealed class ChangeMessageNotifiableAction : Notifiable.AbstractAlarmNotificationTreeTableNodeAction, IUndoableAction
    {
        #region Member Attributes

        // Private attributes.
        private string _stOldMessage;
        private string _stNewMessage;

        #endregion
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ChangeMessageNotifiableAction(AlarmNotificationTreeTableNode node, int iRow, string stMessage, IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener) : base(node, iRow, 0, stMessage, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // The row must be a valid index into the object's notification actions, otherwise the
            // array access throws.
            IAlarmNotificationAction alarmNotificationAction = alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[iRow];
            _stNewMessage = stMessage;
            // For other notifiable kinds the flag stays unset, so Undo and Redo change nothing and
            // only return the editor position, and the null old message shows as empty in the
            // description.
            if (alarmNotificationAction.Executable is IMessageNotifiable)
            {
                _bUndoRedoPossible = true;
                IMessageNotifiable messageNotifiable = (IMessageNotifiable)alarmNotificationAction.Executable;
                _stOldMessage = messageNotifiable.Message;
            }
        }
        #region IUndoableAction Members

        public string Description
        {
            get
            {
                return string.Format(Strings.ChangeMessageAction_Description, _stOldMessage, _stNewMessage);
            }
        }

        public Object Undo()
        {
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction undoAlarmNotificationAction = _node.AlarmNotificationAction;
                IAlarmNotificationAction redoAlarmNotificationAction = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                // Both the node's action and the object's action at the row are written so the
                // table and the object stay in step; the change is raised only after both writes.
                SetMessage(undoAlarmNotificationAction.Executable, _stOldMessage);
                SetMessage(redoAlarmNotificationAction.Executable, _stOldMessage);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                _alarmClassObjectEditorModelListener.MessageChanged(_stOldMessage);
            }

            return EditorPosition.SelectedNotifiableDetailsMessage;
        }

        public Object Redo()
        {
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction undoAlarmNotificationAction = _node.AlarmNotificationAction;
                IAlarmNotificationAction redoAlarmNotificationAction = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                SetMessage(undoAlarmNotificationAction.Executable, _stNewMessage);
                SetMessage(redoAlarmNotificationAction.Executable, _stNewMessage);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                _alarmClassObjectEditorModelListener.MessageChanged(_stNewMessage);
            }

            return EditorPosition.SelectedNotifiableDetailsMessage;
        }
        #endregion
        #region Private methods

        private void SetMessage(IAlarmNotifiable alarmNotifiable, string stMessage)
        {
            // Notifiables that are not message notifiables are skipped without error.
            if (alarmNotifiable is IMessageNotifiable)
            {
                IMessageNotifiable messageNotifiable = (IMessageNotifiable)alarmNotifiable;
                messageNotifiable.Message = stMessage;
            }
        }

        #endregion
    }
}
