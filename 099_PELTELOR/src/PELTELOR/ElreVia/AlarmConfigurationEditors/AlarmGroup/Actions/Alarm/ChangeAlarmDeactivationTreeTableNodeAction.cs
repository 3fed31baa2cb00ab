/*
 * Records a change of an alarm's deactivation text as an undoable edit. CreateAction builds an
 * action only when the text really changes. Undo and Redo both call SetDeactivation with the saved
 * old or new text, which writes it to the node's alarm and to the group's alarm with the same ID
 * and then refreshes the table row.
 */
using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
    internal sealed class ChangeAlarmDeactivationTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction
    {
        #region Class Fields

        private string _stNewDeactivation;
        private string _stOldDeactivation;
        #endregion

        #region Static Methodes

        /// <summary>
        /// A value that is not a string is treated as null. Null and empty count as the same text:
        /// old "" and new null give no action, while old "" and new "X", or old "X" and new "Y",
        /// do. Without a group object to modify, null is returned.
        /// </summary>
        internal static IUndoableAction CreateAction(AlarmTreeTableNode node, int iCol, object value, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            IUndoableAction action = null;
            string stNewDeactivation = value as string;            
            string stOldDeactivation = node.Alarm.Deactivation;

            if ((!string.IsNullOrEmpty(stOldDeactivation) && string.IsNullOrEmpty(stNewDeactivation)) ||
                (string.IsNullOrEmpty(stOldDeactivation) && !string.IsNullOrEmpty(stNewDeactivation)) ||
                (!string.IsNullOrEmpty(stOldDeactivation) && !string.IsNullOrEmpty(stNewDeactivation) && !stNewDeactivation.Equals(stOldDeactivation)))
            {
                if (alarmGroupObjectModel.AlarmGroupObjectToModify != null)
                {
                    action = new ChangeAlarmDeactivationTreeTableNodeAction(node, iCol, stOldDeactivation, stNewDeactivation, alarmGroupObjectModel, alarmGroupObjectEditorModelListener);
                }
            }
            return action;
        }

        private ChangeAlarmDeactivationTreeTableNodeAction(AlarmTreeTableNode node, int iCol, string stOldDeactivation, string stNewDeactivation, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
            : base(node, iCol, alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
        {
            _stNewDeactivation = stNewDeactivation;
            _stOldDeactivation = stOldDeactivation;
        }


        #endregion
        #region IUndoableAction Members

        public string Description
        {
            get { return string.Format(Strings.ChangeAlarmDeactivationTreeTableNodeAction_Description, _stOldDeactivation, _stNewDeactivation); }
        }

        public object Undo()
        {
            return SetDeactivation(_stOldDeactivation);
        }

        public object Redo()
        {
            return SetDeactivation(_stNewDeactivation);
        }

        #endregion

        #region Private Methodes

        /// <summary>
        /// The node's alarm is written first and its ID is then used to find the group's alarm.
        /// This action never changes the ID, so the lookup finds the same alarm on every Undo and
        /// Redo.
        /// </summary>
        private EditorPosition SetDeactivation(string stDeactivation)
        {
            _node.Alarm.Deactivation = stDeactivation;
            IAlarmGroupObject alarmGroup = _alarmGroupObjectModel.AlarmGroupObjectToModify;
            IAlarm alarm = alarmGroup.GetAlarm(_node.Alarm.ID);
            alarm.Deactivation = stDeactivation;
         
            _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
            return EditorPosition;
        }
        #endregion
    }
}
