/*
 * Records an undoable deletion of several rows from the alarm notification table of an alarm
 * class. The constructor pairs each selected row index with its node. Redo removes those rows from
 * both the table model and the alarm class object's notification actions, and Undo puts the same
 * nodes and their actions back at the recorded indices. Both run between BeginUpdate and EndUpdate
 * on the editor model listener and return the editor position of the first notification action.
 */
using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.Notifiable
{
    /// <summary>
    /// This {@link IUndoableAction} stores all data neccessary for deleting
    /// <code>_selection</code> from the {@link AlarmNotificationTreeTableModel}.
    /// It updates the <code>AlarmClassObjectToModify</code>.
    /// </summary>
    sealed class DeleteAlarmNotificationTreeTableNodeAction
        : AbstractAction, IUndoableAction
    {
        /// <summary>
        /// One row index and node for each deleted row, in the order of the given selection.
        /// </summary>
        private AlarmNotificationTreeTableNodeAndLocation[] _selection;

        internal DeleteAlarmNotificationTreeTableNodeAction(int[] selection,
            AlarmNotificationTreeTableNode[] selectedDeletableNodes, IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // Pairs beyond the shorter of the two arrays are dropped; with indices [1, 3] and
            // three nodes, only two pairs are kept.
            int iLength = Math.Min(selection.Length, selectedDeletableNodes.Length);
            _selection = new AlarmNotificationTreeTableNodeAndLocation[iLength];
            for (int iCnt = 0; iCnt < iLength; iCnt++)
            {
                _selection[iCnt] = new AlarmNotificationTreeTableNodeAndLocation(selection[iCnt],
                    selectedDeletableNodes[iCnt]);
            }
        }

        public string Description
        {
            get { return Strings.DeleteAlarmNotificationTreeTableNodeAction_Description; }
        }

        public object Undo()
        {
            AlarmNotificationTreeTableModel newTableModel = _alarmClassObjectModel.AlarmNotificationTreeTableModel;
            try
            {   
                _alarmClassObjectEditorModelListener.BeginUpdate(newTableModel);
                // Inserting front to back restores the old positions: for indices 1 and 3, the row
                // at 1 comes back first, so the insert at 3 lands after it, as it was before the
                // deletion.
                for (int iCnt = 0; iCnt < _selection.Length; iCnt++)
                {
                    int iIndex = _selection[iCnt].Index;
                    newTableModel.InsertRow(_selection[iCnt].Node, iIndex);
                    _alarmClassObjectModel.AlarmClassObjectToModify.
                        InsertNotificationActionAt(_selection[iCnt].Node.AlarmNotificationAction, iIndex);
                }
            }
            finally
            {
                // EndUpdate runs in finally, so the listener's update is closed even if an insert
                // throws.
                _alarmClassObjectEditorModelListener.EndUpdate(newTableModel);
            }
            return Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.NOTIFICATION_ACTIONS, 0, 0);
        }

        public object Redo()
        {
            AlarmNotificationTreeTableModel newTableModel = _alarmClassObjectModel.AlarmNotificationTreeTableModel;
            try
            {
                _alarmClassObjectEditorModelListener.BeginUpdate(newTableModel);
                // Removing back to front keeps the remaining indices valid when they are
                // ascending: for indices 1 and 3, row 3 goes first, so row 1 has not moved yet.
                for (int iCnt = _selection.Length - 1; iCnt >= 0; iCnt--)
                {
                    int iIndex = _selection[iCnt].Index;
                    newTableModel.DeleteRow(iIndex);
                    _alarmClassObjectModel.AlarmClassObjectToModify.
                        RemoveNotificationActionAt(iIndex);
                }
            }
            finally
            {
                _alarmClassObjectEditorModelListener.EndUpdate(newTableModel);
            }
            return Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.NOTIFICATION_ACTIONS, 0, 0);
        }

        /// <summary>
        /// Immutable pair of a deleted node and the row index it had.
        /// </summary>
        private sealed class AlarmNotificationTreeTableNodeAndLocation
        {
            private AlarmNotificationTreeTableNode _node;
            private int _iIndex;

            public AlarmNotificationTreeTableNodeAndLocation(int iIndex, AlarmNotificationTreeTableNode node)
            {
                _node = node;
                _iIndex = iIndex;
            }

            public AlarmNotificationTreeTableNode Node
            {
                get { return _node; }
            }

            public int Index
            {
                get { return _iIndex; }
            }
        }
    }
}
