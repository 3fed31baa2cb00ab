/*
 * Records an undoable insertion of a block of notification actions into the alarm notification
 * table at one row index. The constructor wraps each action in a new table node. Redo inserts the
 * nodes into the table model and their actions into the alarm class object, and Undo removes the
 * same number of rows at that index again. When exactly one row was selected, both steps also move
 * the selection, and the returned editor position follows it.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.Notifiable
{
    /// <summary>
    /// This {@link IUndoableAction} stores all data neccessary for inserting
    /// <code>_nodesToInsert</code> into the {@link AlarmNotificationTreeTableModel}.
    /// It updates the <code>AlarmClassObjectToModify</code>.
    /// </summary>
    sealed class InsertAlarmNotificationTreeTableNodeAction
        : AbstractAction, IUndoableAction
    {
        private AlarmNotificationTreeTableNode[] _nodesToInsert;
        private int _iInsertPosition;
        /// <summary>
        /// When true, Undo and Redo update the selected notification action; otherwise Redo returns
        /// the position of row 0.
        /// </summary>
        private bool _bExactlyOneRowSelected;

        internal InsertAlarmNotificationTreeTableNodeAction(IAlarmNotificationAction[] alarmNotificationActions,
            int iInsertPosition, bool bExactlyOneRowSelected, IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            _iInsertPosition = iInsertPosition;
            _bExactlyOneRowSelected = bExactlyOneRowSelected;
            int iSize = alarmNotificationActions.Length;
            _nodesToInsert = new AlarmNotificationTreeTableNode[iSize];
            for (int iCnt = 0; iCnt < iSize; iCnt++)
            {
                // Executables that implement IUpdateableGuids get UpdateGuids called before they
                // are wrapped in a node.
                if (alarmNotificationActions[iCnt].Executable is IUpdateableGuids)
                {
                    ((IUpdateableGuids)alarmNotificationActions[iCnt].Executable).UpdateGuids();
                }
                _nodesToInsert[iCnt] = new AlarmNotificationTreeTableNode(alarmNotificationActions[iCnt],
                    alarmClassObjectModel.AlarmNotificationTreeTableModel,
                    _alarmClassObjectEditorModelListener);
            }
        }

        public string Description
        {
            get { return Strings.InsertAlarmNotificationTreeTableNodeAction_Description; }
        }

        public object Undo()
        {
            AlarmNotificationTreeTableModel newTableModel = _alarmClassObjectModel.AlarmNotificationTreeTableModel;
            try
            {
                _alarmClassObjectEditorModelListener.BeginUpdate(newTableModel);
                // Deleting at the same index each time works because every removal moves the next
                // inserted row up into that index; for three rows inserted at 2, row 2 is removed
                // three times.
                for (int iCnt = _nodesToInsert.Length, iNodeToRemove = 0; iCnt > 0; iCnt--, iNodeToRemove++)
                {
                    newTableModel.DeleteRow(_iInsertPosition);
                    _alarmClassObjectModel.AlarmClassObjectToModify.RemoveNotificationActionAt(_iInsertPosition);
                }
                if (_bExactlyOneRowSelected)
                {
                    // After the removal, the row that followed the inserted block is back at the
                    // insert position, so that index is selected.
                    _alarmClassObjectModel.SelectedNotificationActionsChanged(new int[] { _iInsertPosition });
                }
            }
            finally
            {
                _alarmClassObjectEditorModelListener.EndUpdate(newTableModel);
            }
            return Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.NOTIFICATION_ACTIONS, _iInsertPosition, 0);
        }

        public object Redo()
        {
            int iNewActiveRow = 0;
            AlarmNotificationTreeTableModel tableModel = _alarmClassObjectModel.AlarmNotificationTreeTableModel;
            try
            {
                _alarmClassObjectEditorModelListener.BeginUpdate(tableModel);
                int iInsertedElements = _nodesToInsert.Length;
                // The nodes are inserted last to first at the same index, which leaves them in
                // array order: for nodes A and B at 2, B goes in at 2, then A goes in at 2 and
                // pushes B to 3.
                for (int iCnt = iInsertedElements; iCnt > 0; iCnt--)
                {
                    tableModel.InsertRow(_nodesToInsert[iCnt - 1], _iInsertPosition);
                    _alarmClassObjectModel.AlarmClassObjectToModify.
                        InsertNotificationActionAt(_nodesToInsert[iCnt - 1].AlarmNotificationAction,
                        _iInsertPosition);
                }
                if (_bExactlyOneRowSelected)
                {
                    // The selection moves to the row after the inserted block; two rows inserted
                    // at 2 select row 4.
                    iNewActiveRow = _iInsertPosition + iInsertedElements;
                    _alarmClassObjectModel.SelectedNotificationActionsChanged(new int[] { iNewActiveRow });
                }
            }
            finally
            {
                _alarmClassObjectEditorModelListener.EndUpdate(tableModel);
            }
            return Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.NOTIFICATION_ACTIONS, iNewActiveRow, 0);
        }
    }
}
