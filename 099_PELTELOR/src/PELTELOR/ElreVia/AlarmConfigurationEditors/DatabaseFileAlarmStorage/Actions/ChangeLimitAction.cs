/*
 * Undoable action that switches a database-file alarm storage between no limit, a record-count
 * limit and a storage-size limit. The constructor keeps the storage's current limit object and
 * creates a fresh limit object of the requested kind through the component manager. Undo and Redo
 * install one or the other in the storage object. They then push to the editor listener the limit
 * type, the enabled state of the value controls and the limit's values. Each returns the
 * EditorPosition of the radio button for the installed kind.
 */
using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage;
using PELTELOR.ElreVia.RuntimeStorage;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions
{
	internal sealed class ChangeLimitAction : AbstractAction, IUndoableAction
	{
		/// <summary>
		/// Maps each limit kind to the type GUID under which its limit component is created.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<FileLimit,System.Guid> s_MapFileLimitToTypeGuid;
		private IFileLimit _oldFileLimit;
		private IFileLimit _newFileLimit;

		static ChangeLimitAction()
		{
			s_MapFileLimitToTypeGuid = new System.Collections.Generic.Dictionary<FileLimit,System.Guid>();
			s_MapFileLimitToTypeGuid.Add(FileLimit.None,Common.Guids.NO_LIMIT);
			s_MapFileLimitToTypeGuid.Add(FileLimit.Count,Common.Guids.COUNT_RECORDS_LIMIT);
			s_MapFileLimitToTypeGuid.Add(FileLimit.StorageSize,Common.Guids.STORAGE_SIZE_LIMIT);
		}

		internal ChangeLimitAction(
			IFileLimit oldFileLimit,
			FileLimit newFileLimit,
			IDatabaseFileAlarmStorageObjectModel databaseFileAlarmStorageObjectModel,
			IDatabaseFileAlarmStorageObjectEditorModelListener databaseFileAlarmStorageObjectEditorModelListener)
			: base(databaseFileAlarmStorageObjectModel,databaseFileAlarmStorageObjectEditorModelListener)
		{
			_oldFileLimit = oldFileLimit;
			// The new limit is created once here, so repeated Redo calls install the same object.
			// Undo puts back the very object that was replaced, with the values it held.
			_newFileLimit = CreateInstance(newFileLimit);
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				// Both limit objects are formatted into the localized description through their
				// string conversion.
				return string.Format(Strings.ChangeFileLimitAction_Description,_oldFileLimit,_newFileLimit);
			}
		}

		public object Undo()
		{
			return SetFileLimit(_oldFileLimit);
		}

		public object Redo()
		{
			return SetFileLimit(_newFileLimit);
		}

		#endregion
		#region Private Methods

		private IFileLimit CreateInstance(FileLimit type)
		{
			IFileLimit limit = null;

			System.Guid guidType = System.Guid.Empty;
			// A kind missing from the map yields null; all three FileLimit values used here are
			// registered in the static constructor.
			if(s_MapFileLimitToTypeGuid.TryGetValue(type,out guidType))
			{
				limit = (IFileLimit)ComponentManager.Singleton.CreateInstance(guidType);
			}

			return limit;
		}

		// set the filelimit and update the edits
		private EditorPosition SetFileLimit(IFileLimit limit)
		{
			((IDatabaseFileRuntimeStorage)_databaseFileAlarmStorageObjectModel.DatabaseFileAlarmStorageObjectToModify).FileLimit = limit;

			_databaseFileAlarmStorageObjectEditorModelListener.LimitChanged(limit.Type);
			EnableComponents(limit.Type,_databaseFileAlarmStorageObjectEditorModelListener);

			// Fields that do not belong to the installed kind keep these defaults: 0 for count and
			// size, Kibibyte for the unit. For example, installing a storage-size limit of 500
			// sends count 0, size 500 and that limit's own unit.
			ulong ulCountRecords = 0;
			ulong ulSize = 0;
			StorageSizeUnit unit = StorageSizeUnit.Kibibyte;
			switch(limit.Type)
			{
				case FileLimit.Count:
					ICountRecordsLimit recordLimit = limit as ICountRecordsLimit;
					if(recordLimit != null)
					{
						ulCountRecords = recordLimit.CountRecords;
					}
					break;
				case FileLimit.StorageSize:
					IStorageSizeLimit sizeLimit = limit as IStorageSizeLimit;
					if(sizeLimit != null)
					{
						ulSize = sizeLimit.Size;
						unit = sizeLimit.Unit;
					}
					break;
				case FileLimit.None:
					// there are no values to set.
					break;
			}
			// Count, size and unit are all sent every time, so controls left from a previous kind
			// do not keep their old values.
			_databaseFileAlarmStorageObjectEditorModelListener.CountRecordsChanged(ulCountRecords);
			_databaseFileAlarmStorageObjectEditorModelListener.StorageSizeChanged(ulSize);
			_databaseFileAlarmStorageObjectEditorModelListener.StorageSizeUnitChanged(unit);

			return GetEditorPosition(limit.Type);
		}

		/// <summary>
		/// Falls back to EditorPosition.Undefined for any kind outside the three cases.
		/// </summary>
		private EditorPosition GetEditorPosition(FileLimit limit)
		{
			EditorPosition position = EditorPosition.Undefined;
			switch (limit)
			{
				case FileLimit.None:
					position =  EditorPosition.NoLimit;
					break;
				case FileLimit.Count:
					position = EditorPosition.CountRecords;
					break;
				case FileLimit.StorageSize:
					position = EditorPosition.MaximumStorage;
					break;
			}
			return position;
		}

		/// <summary>
		/// Only the value fields of the chosen limit stay enabled. The circular buffer is enabled
		/// exactly when some limit is set.
		/// </summary>
		internal static void EnableComponents(FileLimit limit, IDatabaseFileAlarmStorageObjectEditorModelListener databaseFileAlarmStorageObjectEditorModelListener)
		{
			// enable the size textbox line 
			databaseFileAlarmStorageObjectEditorModelListener.SetEnabled(EditorPosition.MaximumStorageValue, FileLimit.StorageSize == limit);
			// For example, FileLimit.Count enables the count value and the circular buffer and
			// disables the size value and unit, while FileLimit.None disables all four.
			databaseFileAlarmStorageObjectEditorModelListener.SetEnabled(EditorPosition.MaximumStorageUnit, FileLimit.StorageSize == limit);
			// enable the count textbox line 
			databaseFileAlarmStorageObjectEditorModelListener.SetEnabled(EditorPosition.CountRecordsValue, FileLimit.Count == limit);
			// enable the circular buffer
			databaseFileAlarmStorageObjectEditorModelListener.SetEnabled(EditorPosition.CircularBuffer, FileLimit.None != limit);
		}

		#endregion
	}
}
