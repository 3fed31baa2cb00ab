/*
 * Inserts a set of alarms as consecutive rows starting at one position in the tree table and adds
 * them to the group object being modified, with undo. The constructor wraps each alarm in a new
 * tree node. When asked to, it also gives each alarm a fresh ID from the ID generator, keeps the
 * old ID, and resets the internal ID of IAlarm2 alarms. Redo and Undo add or remove the rows,
 * alarms and text list IDs between BeginUpdate and EndUpdate. They then adjust the selection when
 * exactly one row was selected and refresh the ID generator.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
	/// <summary>
	/// Defines an undoable action for inserting an alarm into an alarm tree table node.
	/// </summary>
	internal sealed class InsertAlarmTreeTableNodeAction : AbstractAction, IUndoableAction
	{
		private InsertedAlarm[] _alarmsToInsert;
		private int _iInsertPosition;
		private bool _bExactlyOneRowSelected;
		private bool _bDetermineNewIDs;

		internal InsertAlarmTreeTableNodeAction(IAlarm[] alarms, int iInsertPosition, bool bExactlyOneRowSelected, bool bDetermineNewIDs, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
			: base(alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
		{
			_iInsertPosition = iInsertPosition;
			_bExactlyOneRowSelected = bExactlyOneRowSelected;
			_bDetermineNewIDs = bDetermineNewIDs;

			int iLength = alarms.Length;
			_alarmsToInsert = new InsertedAlarm[iLength];
			for (int i = 0; i < iLength; i++)
			{
				AlarmTreeTableNode node = new AlarmTreeTableNode(alarmGroupObjectModel.AlarmTreeTableModel, alarmGroupObjectEditorModelListener);
				_alarmsToInsert[i] = new InsertedAlarm(node);

				node.Alarm = alarms[i];

				if (bDetermineNewIDs)
				{
					// IDs already present in the text list are skipped: the loop keeps drawing
					// from the generator until it gets one the text list does not contain.
					string stNewID = string.Empty + alarmGroupObjectModel.AlarmIDGenerator.GetNext(true);
					while (alarmGroupObjectModel.TextListAdapter.ContainsId(stNewID))
					{
						stNewID = string.Empty + alarmGroupObjectModel.AlarmIDGenerator.GetNext(true);
					}

					// The old ID is kept so that Redo can copy the default text of the old text
					// list entry to the new ID.
					_alarmsToInsert[i].OldID = alarms[i].ID;
					alarms[i].ID = stNewID;

					IAlarm2 alarm2 = alarms[i] as IAlarm2;
					if (alarm2 != null)
					{
						alarm2.InternalID = 0;
					}
				}

			}
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				string result = PELTELOR.ElreVia.AlarmConfigurationEditors.Strings.InsertAlarmTreeTableNodeAction_Description;

				return result;
			}
		}

		public object Undo()
		{
			AlarmTreeTableModel atttm = _alarmGroupObjectModel.AlarmTreeTableModel;
			try
			{
				_alarmGroupObjectEditorModelListener.BeginUpdate(atttm);

				int iLength = _alarmsToInsert.Length;
				for (int i = 0; i < iLength; i++)
				{
					// Deleting at the same position each time removes the whole block row by row,
					// because the later rows move up after each delete.
					atttm.DeleteRow(_iInsertPosition);
					_alarmGroupObjectModel.AlarmGroupObjectToModify.RemoveAlarm(_alarmsToInsert[i].NodeToInsert.Alarm);
					if (_bDetermineNewIDs)
					{
						_alarmGroupObjectModel.TextListAdapter.RemoveId(_alarmsToInsert[i].NodeToInsert.Alarm.ID);
					}
				}
				if (_bExactlyOneRowSelected)
				{
					// After Undo, the row that is now at the insert position is selected.
					_alarmGroupObjectModel.SelectedAlarmsChanged(new int[] { _iInsertPosition });
				}

				UpdateAlarmIDGenerator();
			}
			finally
			{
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

				int iLength = _alarmsToInsert.Length;
				// Inserting in reverse at a single position leaves the alarms in array order: A, B
				// and C inserted at position 5 become rows 5, 6 and 7.
				for (int i = iLength - 1; i >= 0; i--)
				{
					atttm.InsertRow(_alarmsToInsert[i].NodeToInsert, _iInsertPosition);
					_alarmGroupObjectModel.AlarmGroupObjectToModify.AddAlarm(_alarmsToInsert[i].NodeToInsert.Alarm);
					if (_bDetermineNewIDs)
					{
						string stNewID = _alarmsToInsert[i].NodeToInsert.Alarm.ID;
						_alarmGroupObjectModel.TextListAdapter.AddId(stNewID);
						AlarmConfigurationEditors.AlarmGroup.Textlist.ITextListRowAdapter textlistAd = _alarmGroupObjectModel.TextListAdapter.GetText(_alarmsToInsert[i].OldID);
						_alarmGroupObjectModel.TextListAdapter.SetText(stNewID, textlistAd.Default);
					}
				}
				if (_bExactlyOneRowSelected)
				{
					// This selects the row just past the inserted block, which is row 8 in that
					// example.
					_alarmGroupObjectModel.SelectedAlarmsChanged(new int[] { _iInsertPosition + iLength });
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

		private class InsertedAlarm
		{
			private AlarmTreeTableNode _nodeToInsert;
			private string _stOldID;

			internal InsertedAlarm(AlarmTreeTableNode nodeToInsert)
			{
				_nodeToInsert = nodeToInsert;
			}

			internal AlarmTreeTableNode NodeToInsert
			{
				get
				{
					return _nodeToInsert;
				}
			}

			internal string OldID
			{
				get
				{
					return _stOldID;
				}
				set
				{
					_stOldID = value;
				}
			}
		}
	}
}
