/*
 * Undoable addition of a notification action from the notification table. When the edited value is
 * a notifiable, the constructor builds a new action for the model's acknowledge method and gives
 * it a new instance of that notifiable. It marks every transition of the action's state graph as
 * relevant and selects every transition checkbox in the node. Redo attaches the action to the
 * node, lets the table model ensure an empty node and adds the action to the stored object. Undo
 * detaches it, deletes the row below, ensures an empty node and removes the action from the stored
 * object.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.Notifiable
{

    internal sealed class AddAlarmNotificationTreeTableNodeAction : AbstractAlarmNotificationTreeTableNodeAction, IUndoableAction
    {

        #region Methods

        internal AddAlarmNotificationTreeTableNodeAction(AlarmNotificationTreeTableNode node,
            int iRow,
            int iCol,
            object value,
            IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(node, iRow, iCol, value, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // Any other value leaves undo/redo disabled, and no action object is built.
            if (value is IAlarmNotifiable)
            {
                _newAlarmNotificationAction = AlarmNotificationActionFactory.CreateInstance(
                    alarmClassObjectModel.AlarmNotificationTreeTableModel.AcknowledgeMethod);

                _newAlarmNotificationAction.Executable = ((IAlarmNotifiable)value).NewInstance;
                AlarmStateTransition[] transitions = _newAlarmNotificationAction.StateGraph.Transitions;
                // A new action starts with every transition of its state graph relevant. The
                // node's checkboxes are selected below to match.
                for (int i = 0; i < transitions.Length; i++)
                {
                    _newAlarmNotificationAction.AddRelevantTransition(transitions[i]);
                }

                // Done once in the constructor. Neither Undo nor Redo changes these selections.
                for (int i = 0; i < node.AlarmStateTransitionWrappers.Length; i++)
                {
                    node.AlarmStateTransitionWrappers[i].Selected = true;
                }

                _bUndoRedoPossible = true;
            }
        }
        #endregion

        #region IUndoableAction Members

        public string Description
        {
            get { return Strings.AddAlarmNotificationTreeTableNodeAction_Description; }
        }

        public object Undo()
        {
            if (_bUndoRedoPossible)
            {
                // Clears the node first, so the table no longer shows the action before the rows
                // are adjusted.
                _node.AlarmNotificationAction = null;
                // Removes the row just below the edited one, for example row 4 when row 3 was
                // edited. EnsureEmptyNode then runs so the table keeps an empty node.
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.DeleteRow(_iRow + 1);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.EnsureEmptyNode();
                _alarmClassObjectModel.AlarmClassObjectToModify.RemoveNotificationAction(_newAlarmNotificationAction);
                // Raised last, after the table and the stored object both reflect the removal.
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
            }
            return _editorPosition;
        }

        public object Redo()
        {
            if (_bUndoRedoPossible)
            {
                _node.AlarmNotificationAction = _newAlarmNotificationAction;
                // EnsureEmptyNode is called after the node gets its action, so the table model can
                // check for an empty node again.
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.EnsureEmptyNode();
                _alarmClassObjectModel.AlarmClassObjectToModify.AddNotificationAction(_newAlarmNotificationAction);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
            }
            return _editorPosition;
        }

        #endregion

        #region Fields

        private IAlarmNotificationAction _newAlarmNotificationAction;

        #endregion

    }

}
