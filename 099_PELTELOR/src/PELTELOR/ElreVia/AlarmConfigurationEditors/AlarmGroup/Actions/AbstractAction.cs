using System.Windows.Forms;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions
{
    /// <summary>
    /// The abstract base class for all undoable/redoable actions.
    /// </summary>
    internal abstract class AbstractAction
    {
        /// <summary>
        /// The model of the AlarmGroupObject.
        /// </summary>
        protected IAlarmGroupObjectModel _alarmGroupObjectModel;
        /// <summary>
        /// The listener of the editor model.
        /// </summary>
        protected IAlarmGroupObjectEditorModelListener _alarmGroupObjectEditorModelListener;


        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="alarmGroupObjectModel">The model of the AlarmGroupObject.</param>
        /// <param name="alarmGroupObjectEditorModelListener">The listener of the editor model.</param>
        protected AbstractAction(IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            _alarmGroupObjectModel = alarmGroupObjectModel;
            _alarmGroupObjectEditorModelListener = alarmGroupObjectEditorModelListener;
        }

        /// <summary>
        /// Tries to merge this action and the next action in order to form a single action.  
        /// This is only used for coalescing several actions into a single combined action, 
        /// when a user is typing text for example.  
        /// </summary>
        /// <param name="action">Next action in undo or redo queue.</param>
        /// <returns>false.</returns>
        public bool Merge(IUndoableAction action)
        {
            // Actions never coalesce, so each action is its own undo step.
            return false;
        }

        protected void UpdateAlarmIDGenerator()
        {
            // Rebuilds the generator from the IDs currently in use, so the next ID it hands out
            // skips every existing alarm. This must run before GetNext.
            long[] arrIDs = _alarmGroupObjectModel.AlreadyUsedAlarmIDs;
            _alarmGroupObjectModel.AlarmIDGenerator.Reset();
            // Reset is followed by restoring from "-1" to give a fixed starting state before used
            // IDs are marked. A null ID list leaves only that state.
            _alarmGroupObjectModel.AlarmIDGenerator.RestoreFromString("-1");
            if (arrIDs != null)
            {
                for (int i = 0; i < arrIDs.Length; i++)
                {
                    _alarmGroupObjectModel.AlarmIDGenerator.Use(arrIDs[i]);
                }
            }
        }
    }
}
