/*
 * Wraps a change of an alarm's minimal pending time, held as a string, in an undoable action.
 * CreateAction compares the node's current value with the new one and builds the action only when
 * they differ. Undo and Redo then write the old or new string through SetMinPendingTime. That
 * method writes both the tree node's alarm and the alarm with the same ID in the group object
 * being modified, then raises a change for the node.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
	/// <summary>
	/// Defines an undoable action for changing a minimal pending time in an alarm tree table node.
	/// </summary>
	internal sealed class ChangeAlarmMinPendingTimeTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction
	{
		private string _stNewMinPendingTime;
		private string _stOldMinPendingTime;

		/// <summary>
		/// Returns null when the value is unchanged or when there is no group object to modify. A
		/// value that is not a string is taken as null and so clears the time.
		/// </summary>
		internal static IUndoableAction CreateAction(AlarmTreeTableNode node, int iCol, object value, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
		{
			IUndoableAction retval = null;

			string stNewMinPendingTime = value as string;
			string stOldMinPendingTime = node.Alarm.MinPendingTime;

			// Null and empty are treated alike, so replacing null with "" yields no action.
			// Changing "a" to null, or "a" to "b", does yield one.
			if (((!string.IsNullOrEmpty(stOldMinPendingTime)) && (string.IsNullOrEmpty(stNewMinPendingTime))) ||
				((string.IsNullOrEmpty(stOldMinPendingTime)) && (!string.IsNullOrEmpty(stNewMinPendingTime))) ||
				((!string.IsNullOrEmpty(stOldMinPendingTime)) && (!string.IsNullOrEmpty(stNewMinPendingTime)) && (!stNewMinPendingTime.Equals(stOldMinPendingTime))))
			{
				if (alarmGroupObjectModel.AlarmGroupObjectToModify != null)
				{
					retval = new ChangeAlarmMinPendingTimeTreeTableNodeAction(node, iCol, stOldMinPendingTime, stNewMinPendingTime, alarmGroupObjectModel, alarmGroupObjectEditorModelListener);
				}
			}

			return retval;
		}

		private ChangeAlarmMinPendingTimeTreeTableNodeAction(AlarmTreeTableNode node, int iCol, string stOldMinPendingTime, string stNewMinPendingTime, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
			: base(node, iCol, alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
		{
			_stNewMinPendingTime = stNewMinPendingTime;
			_stOldMinPendingTime = stOldMinPendingTime;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				string description = string.Format(PELTELOR.ElreVia.AlarmConfigurationEditors.Strings.ChangeMinPendingTimeAction_Description, _stOldMinPendingTime, _stNewMinPendingTime);

				return description;
			}
		}

		public object Undo()
		{
			return SetMinPendingTime(_stOldMinPendingTime);
		}

		public object Redo()
		{
			return SetMinPendingTime(_stNewMinPendingTime);
		}

		private EditorPosition SetMinPendingTime(string stMinPendingTime)
		{
			_node.Alarm.MinPendingTime = stMinPendingTime;

			IAlarmGroupObject alarmGroupObjectToModify = _alarmGroupObjectModel.AlarmGroupObjectToModify;
			// The alarm is looked up by the node's alarm ID, so the alarm held by the group object
			// gets the same value as the node's alarm.
			IAlarm alarm = alarmGroupObjectToModify.GetAlarm(_node.Alarm.ID);
			alarm.MinPendingTime = stMinPendingTime;

			_alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
			return EditorPosition;
		}

		#endregion
	}
}
