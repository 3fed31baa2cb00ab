/*
 * Keeps the circular buffer flag from before and after an edit of a database file storage object.
 * Undo restores the old flag and Redo the new one, both through SetCircularBuffer, which writes
 * the flag and reports it to the editor listener.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage;
using PELTELOR.ElreVia.RuntimeStorage;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions
{
	/// <summary>
	/// Undoable change of the circular buffer flag.
	/// </summary>
	internal sealed class ChangeCircularBufferAction : AbstractAction, IUndoableAction
	{
		bool							_bOldCircularBuffer;
		bool							_bNewCircularBuffer;

		internal ChangeCircularBufferAction(
			bool bOldCircularBuffer,
			bool bNewCircularBuffer,
			IDatabaseFileAlarmStorageObjectModel databaseFileAlarmStorageObjectModel,
			IDatabaseFileAlarmStorageObjectEditorModelListener databaseFileAlarmStorageObjectEditorModelListener)

			:base(databaseFileAlarmStorageObjectModel,databaseFileAlarmStorageObjectEditorModelListener)
		{
			_bOldCircularBuffer = bOldCircularBuffer;
			_bNewCircularBuffer = bNewCircularBuffer;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				// The description is a fixed text; it names neither flag value.
				return Strings.ChangeCircularBufferAction_Description;
			}
		}

		public object Undo()
		{
			return SetCircularBuffer(_bOldCircularBuffer);
		}

		public object Redo()
		{
			return SetCircularBuffer(_bNewCircularBuffer);
		}

		#endregion

		private EditorPosition SetCircularBuffer(bool bCircularBuffer)
		{
			((IDatabaseFileRuntimeStorage)_databaseFileAlarmStorageObjectModel.DatabaseFileAlarmStorageObjectToModify).CircularBuffer = bCircularBuffer;
			// The listener hears of the change only after the storage object holds the new flag.
			_databaseFileAlarmStorageObjectEditorModelListener.CircularBufferChanged(bCircularBuffer);

			// The position returned to Undo and Redo points at the circular buffer setting.
			return EditorPosition.CircularBuffer;
		}
	}
}
