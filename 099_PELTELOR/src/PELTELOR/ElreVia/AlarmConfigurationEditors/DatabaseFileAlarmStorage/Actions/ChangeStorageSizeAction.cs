/*
 * Undoable action that changes the size value of a storage-size limit. It keeps the old and new
 * sizes. Undo or Redo writes one of them into the limit object the storage currently holds,
 * updates the size spin box through the editor listener and returns the size value position.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage;
using PELTELOR.ElreVia.RuntimeStorage;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions
{
	internal sealed class ChangeStorageSizeAction : AbstractAction, IUndoableAction
	{
		ulong							_ulOldSize;
		ulong							_ulNewSize;

		internal ChangeStorageSizeAction(
			ulong ulOldSize,
			ulong ulNewSize,
			IDatabaseFileAlarmStorageObjectModel databaseFileAlarmStorageObjectModel,
			IDatabaseFileAlarmStorageObjectEditorModelListener databaseFileAlarmStorageObjectEditorModelListener)
			: base(databaseFileAlarmStorageObjectModel,databaseFileAlarmStorageObjectEditorModelListener)
		{
			_ulOldSize = ulOldSize;
			_ulNewSize = ulNewSize;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				return string.Format(Strings.ChangeStorageSizeAction_Description,_ulOldSize,_ulNewSize);
			}
		}

		public object Undo()
		{
			return SetSize(_ulOldSize);
		}

		public object Redo()
		{
			return SetSize(_ulNewSize);
		}

		#endregion
		#region Private Members

		private EditorPosition SetSize(ulong ulSize)
		{
			// The size goes into the limit object the storage holds when Undo or Redo runs, not
			// one captured at construction. The unit is not touched here.
			IStorageSizeLimit limit = ((IDatabaseFileRuntimeStorage)_databaseFileAlarmStorageObjectModel.DatabaseFileAlarmStorageObjectToModify).FileLimit as IStorageSizeLimit;
			limit.Size = ulSize;
			_databaseFileAlarmStorageObjectEditorModelListener.StorageSizeChanged(ulSize);

			return EditorPosition.MaximumStorageValue;
		}

		#endregion
	}
}
