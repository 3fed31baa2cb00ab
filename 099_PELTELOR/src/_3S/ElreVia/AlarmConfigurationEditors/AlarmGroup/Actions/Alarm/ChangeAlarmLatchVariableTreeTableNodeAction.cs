/*
 * Records one edit to either the first or the second latch variable of an alarm, so the edit can
 * be undone and redone. CreateAction reads the old value from the node's alarm for the slot named
 * by byWhichLatchVar and builds an action only for a real change. The stored slot number then
 * sends every Undo, Redo and description to the same latch variable. Undo and Redo both go through
 * SetLatchVariable, which writes the node's alarm and the alarm with the same ID in the group
 * object being modified, then raises a change for the node.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
	/// <summary>
	/// Defines an undoable action for changing a latch variable in an alarm tree table node.
	/// </summary>
	internal sealed class ChangeAlarmLatchVariableTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction
	{
		private string _stNewLatchVariable;
		private string _stOldLatchVariable;
		private byte _byWhichLatchVar;

		/// <summary>
		/// Returns null instead of an action in three cases: byWhichLatchVar is neither 1 nor 2,
		/// the value does not change, or there is no group object to modify. A value that is not a
		/// string becomes null through the as cast, which clears the latch variable.
		/// </summary>
		internal static IUndoableAction CreateAction(AlarmTreeTableNode node, int iCol, object value, byte byWhichLatchVar, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
		{
			IUndoableAction retval = null;

			string stNewLatchVariable = value as string;
			string stOldLatchVariable = null;

			bool bValidWhichLatchVar = true;

			switch (byWhichLatchVar)
			{
				case 1:
					stOldLatchVariable = node.Alarm.LatchVariable1;
					break;
				case 2:
					stOldLatchVariable = node.Alarm.LatchVariable2;
					break;
				default:
					bValidWhichLatchVar = false;
					break;
			}

			if (bValidWhichLatchVar)
			{
				// Null and empty count as the same value. Old "" with new null gives no action,
				// while old "a" with new null, or old "a" with new "b", gives one.
				if (((!string.IsNullOrEmpty(stOldLatchVariable)) && (string.IsNullOrEmpty(stNewLatchVariable))) ||
					((string.IsNullOrEmpty(stOldLatchVariable)) && (!string.IsNullOrEmpty(stNewLatchVariable))) ||
					((!string.IsNullOrEmpty(stOldLatchVariable)) && (!string.IsNullOrEmpty(stNewLatchVariable)) && (!stNewLatchVariable.Equals(stOldLatchVariable))))
				{
					if (alarmGroupObjectModel.AlarmGroupObjectToModify != null)
					{
						retval = new ChangeAlarmLatchVariableTreeTableNodeAction(node, iCol, stOldLatchVariable, stNewLatchVariable, byWhichLatchVar, alarmGroupObjectModel, alarmGroupObjectEditorModelListener);
					}
				}
			}
			return retval;
		}

		private ChangeAlarmLatchVariableTreeTableNodeAction(AlarmTreeTableNode node, int iCol, string stOldLatchVariable, string stNewLatchVariable, byte byWhichLatchVar, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
			: base(node, iCol, alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
		{
			_stNewLatchVariable = stNewLatchVariable;
			_stOldLatchVariable = stOldLatchVariable;
			_byWhichLatchVar = byWhichLatchVar;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				string description = string.Format(PELTELOR.ElreVia.AlarmConfigurationEditors.Strings.ChangeAlarmLatchVariableAction_Description, _byWhichLatchVar, _stOldLatchVariable, _stNewLatchVariable);

				return description;
			}
		}

		public object Undo()
		{
			return SetLatchVariable(_stOldLatchVariable);
		}

		public object Redo()
		{
			return SetLatchVariable(_stNewLatchVariable);
		}

		private EditorPosition SetLatchVariable(string stLatchVariable)
		{
			// Both the tree node's alarm and the alarm found by that ID in the group object to
			// modify get the same value.
			SetLatchVariable(stLatchVariable, _node.Alarm);

			IAlarmGroupObject alarmGrpObjToMod = _alarmGroupObjectModel.AlarmGroupObjectToModify;
			IAlarm alarm = alarmGrpObjToMod.GetAlarm(_node.Alarm.ID);
			SetLatchVariable(stLatchVariable, alarm);

			_alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
			return EditorPosition;
		}

		/// <summary>
		/// Any slot number other than 1 or 2 leaves the alarm unchanged, and CreateAction already
		/// refuses such numbers.
		/// </summary>
		private void SetLatchVariable(string stLatchVariable, IAlarm alarm)
		{
			switch (_byWhichLatchVar)
			{
				case 1:
					alarm.LatchVariable1 = stLatchVariable;
					break;
				case 2:
					alarm.LatchVariable2 = stLatchVariable;
					break;
				default:
					break;
			}
		}

		#endregion

	}
}
