/*
 * Captures a change of the higher-priority alarm that an alarm refers to, storing the referenced
 * alarm by its ID string. CreateAction turns the chosen value into an ID, compares it with the
 * node's current reference and builds the action only when they differ. Undo and Redo write the
 * old or new ID into the tree node's alarm and into the alarm with the same ID in the group object
 * being modified, then raise a change for the node.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
	/// <summary>
	/// Defines an undoable action for changing a higher prio alarm in an alarm tree table node.
	/// </summary>
	internal sealed class ChangeHigherPrioAlarmTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction
	{
		private string _stNewHigherPrioAlarm;
		private string _stOldHigherPrioAlarm;

		internal static IUndoableAction CreateAction(AlarmTreeTableNode node, int iCol, object value, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
		{
			IUndoableAction retval = null;

			// Any value that is not an IAlarm, null included, leaves the new ID null and so clears
			// the reference.
			string stNewHigherPrioAlarm = null;

			if (value is IAlarm)
			{
				stNewHigherPrioAlarm = ((IAlarm)value).ID;
			}

			string stOldHigherPrioAlarm = node.Alarm.HigherPrioAlarm;
			// Null and empty IDs count as equal. A change from one non-empty ID to another is
			// detected by string equality.
			if (((!string.IsNullOrEmpty(stOldHigherPrioAlarm)) && (string.IsNullOrEmpty(stNewHigherPrioAlarm))) ||
				((string.IsNullOrEmpty(stOldHigherPrioAlarm)) && (!string.IsNullOrEmpty(stNewHigherPrioAlarm))) ||
				((!string.IsNullOrEmpty(stOldHigherPrioAlarm)) && (!string.IsNullOrEmpty(stNewHigherPrioAlarm)) && (!stNewHigherPrioAlarm.Equals(stOldHigherPrioAlarm))))
			{
				if (alarmGroupObjectModel.AlarmGroupObjectToModify != null)
				{
					retval = new ChangeHigherPrioAlarmTreeTableNodeAction(node, iCol, stOldHigherPrioAlarm, stNewHigherPrioAlarm, alarmGroupObjectModel, alarmGroupObjectEditorModelListener);
				}
			}

			return retval;
		}

		private ChangeHigherPrioAlarmTreeTableNodeAction(AlarmTreeTableNode node, int iCol, string stOldHigherPrioAlarm, string stNewHigherPrioAlarm, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
			: base(node, iCol, alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
		{
			_stNewHigherPrioAlarm = stNewHigherPrioAlarm;
			_stOldHigherPrioAlarm = stOldHigherPrioAlarm;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				string description = string.Format(PELTELOR.ElreVia.AlarmConfigurationEditors.Strings.ChangeHigherPrioAlarmAction_Description, _stOldHigherPrioAlarm, _stNewHigherPrioAlarm);

				return description;
			}
		}

		public object Undo()
		{
			return SetHigherPrioAlarm(_stOldHigherPrioAlarm);
		}

		public object Redo()
		{
			return SetHigherPrioAlarm(_stNewHigherPrioAlarm);
		}

		private EditorPosition SetHigherPrioAlarm(string stHigherPrioAlarm)
		{
			// The old ID saved by CreateAction may be null or empty, and Undo writes it back
			// exactly as it was.
			_node.Alarm.HigherPrioAlarm = stHigherPrioAlarm;

			IAlarmGroupObject alarmGroupObjectToModify = _alarmGroupObjectModel.AlarmGroupObjectToModify;
			IAlarm alarm = alarmGroupObjectToModify.GetAlarm(_node.Alarm.ID);
			alarm.HigherPrioAlarm = stHigherPrioAlarm;

			_alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
			return EditorPosition;
		}

		#endregion
	}
}
