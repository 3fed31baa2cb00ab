/*
 * Undoable action that changes the subdirectory of a database-file alarm storage. It keeps the old
 * and new strings. Undo or Redo writes one of them to the storage object, shows it in the
 * subdirectory text box through the editor listener and returns the subdirectory position.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage;
using PELTELOR.ElreVia.RuntimeStorage;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions
{
	internal sealed class ChangeSubDirectoryAction : AbstractAction, IUndoableAction
	{
		string							_stOldSubDirectory;
		string							_stNewSubDirectory;

		internal ChangeSubDirectoryAction(
			string stOldSubDirectory,
			string stNewSubDirectory,
			IDatabaseFileAlarmStorageObjectModel databaseFileAlarmStorageObjectModel,
			IDatabaseFileAlarmStorageObjectEditorModelListener databaseFileAlarmStorageObjectEditorModelListener)

			:base(databaseFileAlarmStorageObjectModel,databaseFileAlarmStorageObjectEditorModelListener)
		{
			_stOldSubDirectory = stOldSubDirectory;
			_stNewSubDirectory = stNewSubDirectory;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				return string.Format(Strings.ChangeSubdirectoryAction_Description,_stOldSubDirectory,_stNewSubDirectory);
			}
		}

		public object Undo()
		{
			((IDatabaseFileRuntimeStorage)_databaseFileAlarmStorageObjectModel.DatabaseFileAlarmStorageObjectToModify).SubDirectory = _stOldSubDirectory;
			// The model is written before the view is told. In
			// AbstractAlarmStorageObjectEditorView the text box update runs with its controller
			// flag raised, so it does not produce a further SubDirectoryChanged call.
			_databaseFileAlarmStorageObjectEditorModelListener.SubDirectoryChanged(_stOldSubDirectory);
			return EditorPosition.SubDirectory;
		}

		public object Redo()
		{
			((IDatabaseFileRuntimeStorage)_databaseFileAlarmStorageObjectModel.DatabaseFileAlarmStorageObjectToModify).SubDirectory = _stNewSubDirectory;
			_databaseFileAlarmStorageObjectEditorModelListener.SubDirectoryChanged(_stNewSubDirectory);

			return EditorPosition.SubDirectory;
		}

		#endregion
	}
}
