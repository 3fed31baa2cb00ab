/*
 * Records one priority change on an alarm class object as an undoable step. The constructor keeps
 * the old and new priority. Undo writes the old value back into the edited object and Redo writes
 * the new one. Each then reports that value to the editor listener and returns
 * EditorPosition.Priority.
 */
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions
{
	internal sealed class ChangePriorityAction :
		AbstractAction,
		IUndoableAction
	{
        // to store the values
        byte _byOldPriority;
	    byte _byNewPriority;

		// For internal use only.
		internal ChangePriorityAction(byte byOldPriority, byte byNewPriority,
			IAlarmClassObjectModel alarmClassObjectModel,
			IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
			: base(alarmClassObjectModel, alarmClassObjectEditorModelListener)
		{
            _byOldPriority = byOldPriority;
            _byNewPriority = byNewPriority;
		}

        /// <summary>
		/// Name of the action.
		/// </summary>
		public string Description
		{
			get
			{
				// Both bytes fill the format placeholders in old-then-new order.
				return
					string.Format(Strings.ChangePriorityAction_Description, _byOldPriority, _byNewPriority);
			}
		}

		public object Undo()
		{
			_alarmClassObjectModel.AlarmClassObjectToModify.Priority = _byOldPriority;
			_alarmClassObjectEditorModelListener.PriorityChanged(_byOldPriority);
			return EditorPosition.Priority;
		}

		public object Redo()
		{
			_alarmClassObjectModel.AlarmClassObjectToModify.Priority = _byNewPriority;
            _alarmClassObjectEditorModelListener.PriorityChanged(_byNewPriority);
			return EditorPosition.Priority;
		}
	}
}
