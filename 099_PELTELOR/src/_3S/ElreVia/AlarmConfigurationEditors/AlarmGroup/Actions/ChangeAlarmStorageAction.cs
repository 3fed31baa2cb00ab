/*
 * Swaps the alarm storage object assigned to the group object being modified, with undo. Undo and
 * Redo set the old or new storage on the group object and tell the listener which storage is now
 * active. They then call StorageObjectNotFound with null and return the position of the storage
 * properties in the editor.
 */
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions
{
	/// <summary>
	/// Defines an undoable action for changing an alarm storage in an alarm group object.
	/// </summary>
	internal sealed class ChangeAlarmStorageAction : AbstractAction, IUndoableAction
	{
		private IAlarmStorageObject _oldAlarmStorage;
		private IAlarmStorageObject _newAlarmStorage;

		internal ChangeAlarmStorageAction(IAlarmStorageObject oldAlarmStorage, IAlarmStorageObject newAlarmStorage, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
			: base(alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
		{
			// Either storage may be null, and Undo and Redo pass it on as it is.
			_oldAlarmStorage = oldAlarmStorage;
			_newAlarmStorage = newAlarmStorage;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				string description;
				// A null storage appears as "(none)" in the description; otherwise its meta
				// object's name is used.
				string oldAlarmStorage = "(none)";
				string newAlarmStorage = "(none)";

				if (_oldAlarmStorage != null)
				{
					oldAlarmStorage = _oldAlarmStorage.MetaObject.Name;
				}
				if (_newAlarmStorage != null)
				{
					newAlarmStorage = _newAlarmStorage.MetaObject.Name;
				}

				description = string.Format(PELTELOR.ElreVia.AlarmConfigurationEditors.Strings.ChangeAlarmStorageAction_Description, oldAlarmStorage, newAlarmStorage);

				return description;
			}
		}

		public object Undo()
		{
			_alarmGroupObjectModel.AlarmGroupObjectToModify.SetAlarmStorage(_oldAlarmStorage);
			_alarmGroupObjectEditorModelListener.StorageObjectChanged(_oldAlarmStorage);
			_alarmGroupObjectEditorModelListener.StorageObjectNotFound(null);
			return EditorPosition.AlarmStorageObjectProperties;
		}

		public object Redo()
		{
			_alarmGroupObjectModel.AlarmGroupObjectToModify.SetAlarmStorage(_newAlarmStorage);
			_alarmGroupObjectEditorModelListener.StorageObjectChanged(_newAlarmStorage);
			_alarmGroupObjectEditorModelListener.StorageObjectNotFound(null);
			return EditorPosition.AlarmStorageObjectProperties;
		}
		#endregion
	}
}
