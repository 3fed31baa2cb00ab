using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
    /// <summary>
    /// To redo or undo the action of adding alarm.
    /// </summary>
    internal sealed class AddAlarmTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction
    {
        /// <summary>
        /// The new alarm.
        /// </summary>
        private IAlarm _newAlarm;

        /// <summary>
        /// The new ID.
        /// </summary>
        private string _stNewID;

        /// <summary>
        /// Whether the new ID is already existed.
        /// </summary>
        private bool _bNewIdAlreadyExists;

        /// <summary>
        /// The nodes in the same order before add.
        /// </summary>
        private AlarmTreeTableNode[] _nodesBeforeAdd;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="node">The node beign edited.</param>
        /// <param name="iCol">The column of the cell being edited.</param>
        /// <param name="value">The value of the edited cell.</param>
        /// <param name="alarmGroupObjectModel">The model of the AlarmGroupObject.</param>
        /// <param name="alarmGroupObjectEditorModelListener">The listener of the editor model.</param>
        internal AddAlarmTreeTableNodeAction(AlarmTreeTableNode node, int iCol, object value, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
            : base(node, iCol, alarmGroupObjectModel,alarmGroupObjectEditorModelListener)
        {
            // Only an observation type value creates an alarm. For any other value the action
            // stays inert and Undo and Redo just return the editor position.
            if(value is IObservationType)
            {
                // Snapshot of row order taken before the add, so Undo can put the rows back
                // exactly.
                _nodesBeforeAdd = alarmGroupObjectModel.AlarmTreeTableModel.Nodes;
                _newAlarm = (IAlarm)ComponentManager.Singleton.CreateInstance(Common.Guids.ALARM);
                _newAlarm.ObservationType = ((IObservationType)value).NewInstance;
                // Refreshed from the IDs already used so the new ID is not a duplicate.
                UpdateAlarmIDGenerator();
                _stNewID = "" + alarmGroupObjectModel.AlarmIDGenerator.GetNext(true);
                _newAlarm.ID = _stNewID;
                // Records whether the text list already held this ID, so Undo never removes an
                // entry it did not add.
                _bNewIdAlreadyExists = alarmGroupObjectModel.TextListAdapter.ContainsId(_stNewID);
                _bUndoRedoPossible = true;
            }
        }

        /// <summary>
        /// Gets a short string description of this action, suitable for the Edit menu.
        /// </summary>
        public string Description
        {
            get
            {
                return Strings.AddAlarmTreeTableNodeAction_Description;
            }
        }

        /// <summary>
        /// Performs the inverse operation of this action, and returns 
        /// an object which will re-apply the inverse. (ie. effects of Undo can be undone.)
        /// </summary>
        /// <returns>The inverse operation (Redo)</returns>
        public object Undo()
        {
            // Row order is restored before the index check, so the index refers to the order from
            // before the add.
            _alarmGroupObjectModel.AlarmTreeTableModel.RestoreOrder(_nodesBeforeAdd);
            int iIndex = _node.GetIndex(_node);
            int iRowCount = _alarmGroupObjectModel.AlarmTreeTableModel.RowCount;
            // Undo only applies while the node sits directly before the last row. Otherwise the
            // table has changed and the alarm is left in place.
            if (_bUndoRedoPossible && 0 <= iIndex && iIndex == iRowCount - 2)
            {
                try
                {
                    if (!_bNewIdAlreadyExists)
                    {
                        _alarmGroupObjectModel.TextListAdapter.RemoveId(_stNewID);
                    }
                    // The alarm is cleared before the following row is deleted, and
                    // EnsureEmptyNode runs after the delete, so the table again ends with an empty
                    // row.
                    _node.Alarm = null;
                    // Deletes the row after the node, the trailing row that followed it once the
                    // alarm was added.
                    _alarmGroupObjectModel.AlarmTreeTableModel.DeleteRow(iIndex + 1);
                    _alarmGroupObjectModel.AlarmTreeTableModel.EnsureEmptyNode();
                    _alarmGroupObjectModel.AlarmGroupObjectToModify.RemoveAlarm(_newAlarm);
                    _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
                }
                catch (NonEditableTextListException)
                {

                }
            }
            return EditorPosition;
        }

        /// <summary>
        /// Performs the inverse of the Undo operation. May throw an IncompatibleActionException exception 
        /// if the action is no longer applicable.
        /// </summary>
        /// <returns>The inverse operation (Undo, in this case)</returns>
        public object Redo()
        {
            if (_bUndoRedoPossible)
            {
                try
                {
                    // Mirrors Undo in reverse: the text list ID first, then the alarm on the node,
                    // the trailing empty row, the object and the change notice.
                    if (!_bNewIdAlreadyExists)
                    {
                        _alarmGroupObjectModel.TextListAdapter.AddId(_stNewID);
                    }
                    // The same alarm instance and ID are reused on every Redo, so no new ID is
                    // generated.
                    _node.Alarm = _newAlarm;
                    _alarmGroupObjectModel.AlarmTreeTableModel.EnsureEmptyNode();
                    _alarmGroupObjectModel.AlarmGroupObjectToModify.AddAlarm(_newAlarm);
                    _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
                }
                catch (NonEditableTextListException)
                {
                    
                }
            }
            return EditorPosition;
        }
    }
}
