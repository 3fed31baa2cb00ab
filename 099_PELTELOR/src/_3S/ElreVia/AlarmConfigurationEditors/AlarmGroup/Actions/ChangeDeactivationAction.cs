/*
 * Records a change of the group object's deactivation string so it can be undone. Undo or Redo
 * writes the old or new string to the group object, notifies the listener with that same string,
 * and returns the Debug editor position.
 */
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions
{
	/// <summary>
	/// Defines an undoable action for changing a deactivation in an alarm group object editor.
	/// </summary>
	internal sealed class ChangeDeactivationAction : AbstractAction, IUndoableAction
	{
		private string _stOldDeactivation;
		private string _stNewDeactivation;

		internal ChangeDeactivationAction(string stOldDeactivation, string stNewDeactivation, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
			: base(alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
		{
			_stOldDeactivation = stOldDeactivation;
			_stNewDeactivation = stNewDeactivation;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				// The old and new strings are formatted as they were given, including when they
				// are null or empty.
				string description = string.Format(Strings.ChangeDeactivationAlarmGroupAction_Description, _stOldDeactivation, _stNewDeactivation);

				return description;
			}
		}

		public object Undo()
		{
			_alarmGroupObjectModel.AlarmGroupObjectToModify.Deactivation = _stOldDeactivation;
			_alarmGroupObjectEditorModelListener.DeactivationChanged(_stOldDeactivation);
			return EditorPosition.Debug;
		}

		public object Redo()
		{
			_alarmGroupObjectModel.AlarmGroupObjectToModify.Deactivation = _stNewDeactivation;
			_alarmGroupObjectEditorModelListener.DeactivationChanged(_stNewDeactivation);
			return EditorPosition.Debug;
		}
		#endregion

	}
}
