/*
 * Undoable action that changes the unit of a storage-size limit, built the same way as the size
 * action. It keeps the old and new units. Undo or Redo sets one of them on the storage's current
 * limit object, selects it in the unit combo box through the editor listener and returns the unit
 * position.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage;
using PELTELOR.ElreVia.RuntimeStorage;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions
{
	internal sealed class ChangeStorageSizeUnitAction : AbstractAction, IUndoableAction
	{
		StorageSizeUnit						_oldUnit;
		StorageSizeUnit						_newUnit;

		internal ChangeStorageSizeUnitAction(
			StorageSizeUnit oldUnit,
			StorageSizeUnit newUnit,
			IDatabaseFileAlarmStorageObjectModel databaseFileAlarmStorageObjectModel,
			IDatabaseFileAlarmStorageObjectEditorModelListener databaseFileAlarmStorageObjectEditorModelListener)
			:base(databaseFileAlarmStorageObjectModel,databaseFileAlarmStorageObjectEditorModelListener)
		{
			_oldUnit = oldUnit;
			_newUnit = newUnit;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				// Both units are formatted into the localized description through their string
				// conversion.
				return string.Format(Strings.ChangeStorageSizeUnitAction_Description,_oldUnit,_newUnit);
			}
		}

		public object Undo()
		{
			return SetUnit(_oldUnit);
		}

		public object Redo()
		{
			return SetUnit(_newUnit);
		}

		#endregion
		#region Private Members

		private EditorPosition SetUnit(StorageSizeUnit unit)
		{
			EditorPosition position = EditorPosition.Undefined;

			// The unit is written to the limit object present when Undo or Redo runs. Only the
			// unit is set here; the size value and the size spin box are left as they are.
			IStorageSizeLimit limit = ((IDatabaseFileRuntimeStorage)_databaseFileAlarmStorageObjectModel.DatabaseFileAlarmStorageObjectToModify).FileLimit as IStorageSizeLimit;
			limit.Unit = unit;
			_databaseFileAlarmStorageObjectEditorModelListener.StorageSizeUnitChanged(unit);
			position = EditorPosition.MaximumStorageUnit;

			return position;
		}

		#endregion
	}
}
