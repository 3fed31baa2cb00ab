/*
 * Removes a selection of alarm rows from the tree table and from the group object being modified,
 * and puts them back on undo. The constructor pairs each row index with its node, keeping only as
 * many pairs as the shorter of the two arrays holds. Redo deletes the rows and removes the alarms,
 * and Undo reinserts both. Each runs between BeginUpdate and EndUpdate on the table model and
 * refreshes the alarm ID generator afterwards.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
	/// <summary>
	/// Defines an undoable action for deleting an alarm from an alarm tree table node.
	/// </summary>
	internal sealed class DeleteAlarmTreeTableNodeAction : AbstractAction, IUndoableAction
	{
		private AlarmTreeTableNodeAndLocation[] _selection;

		internal DeleteAlarmTreeTableNodeAction(int[] selection, AlarmTreeTableNode[] selectedDeletableNodes, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
			: base(alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
		{
			int iLength = System.Math.Min(selection.Length, selectedDeletableNodes.Length);
			_selection = new AlarmTreeTableNodeAndLocation[iLength];
			for (int i = 0; i < iLength; i++)
			{
				_selection[i] = new AlarmTreeTableNodeAndLocation(selection[i], selectedDeletableNodes[i]);
			}
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				string result = PELTELOR.ElreVia.AlarmConfigurationEditors.Strings.DeleteAlarmTreeTableNodeAction_Description;

				return result;
			}
		}

		public object Undo()
		{
			AlarmTreeTableModel atttm = _alarmGroupObjectModel.AlarmTreeTableModel;
			try
			{
				_alarmGroupObjectEditorModelListener.BeginUpdate(atttm);

				int iLength = _selection.Length;
				// Reinserting front to back puts ascending indexes back in their slots: with
				// indexes 2 and 5, row 2 returns first, then row 5 lands at index 5.
				for (int i = 0; i < iLength; i++)
				{
					int iIndex = _selection[i].Index;
					atttm.InsertRow(_selection[i].Node, iIndex);
					_alarmGroupObjectModel.AlarmGroupObjectToModify.AddAlarm(_selection[i].Node.Alarm);
				}

				UpdateAlarmIDGenerator();
			}
			finally
			{
				// EndUpdate runs in finally, so the listener is released even if a row operation
				// throws.
				_alarmGroupObjectEditorModelListener.EndUpdate(atttm);
			}
			return EditorPosition.NoPosition;
		}

		public object Redo()
		{
			AlarmTreeTableModel atttm = _alarmGroupObjectModel.AlarmTreeTableModel;
			try
			{
				_alarmGroupObjectEditorModelListener.BeginUpdate(atttm);
				// Working from the last entry backwards keeps ascending indexes valid: row 5 is
				// removed first, so row 2 is still in place when its turn comes.
				for (int i = _selection.Length - 1; i >= 0; i--)
				{
					int iIndex = _selection[i].Index;
					atttm.DeleteRow(iIndex);
					_alarmGroupObjectModel.AlarmGroupObjectToModify.RemoveAlarm(_selection[i].Node.Alarm);
				}

				UpdateAlarmIDGenerator();
			}
			finally
			{
				_alarmGroupObjectEditorModelListener.EndUpdate(atttm);
			}
			return EditorPosition.NoPosition;
		}

		#endregion

		private sealed class AlarmTreeTableNodeAndLocation
		{
			private AlarmTreeTableNode _node;
			private int _iIndex;

			public AlarmTreeTableNodeAndLocation(int iIndex, AlarmTreeTableNode node)
			{
				_node = node;
				_iIndex = iIndex;
			}

			public AlarmTreeTableNode Node
			{
				get
				{
					return _node;
				}
			}

			public int Index
			{
				get
				{
					return _iIndex;
				}
			}
		}
	}
}
