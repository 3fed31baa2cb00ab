/*
 * Gives access to the alarm class object being edited and its three tree table models, and takes
 * selection changes, notifiable changes and undoable actions. Only the notification and display
 * options models can be replaced, through SetTableModels. The parameter structure model has only a
 * getter.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass
{
    internal interface IAlarmClassObjectModel
    {
        IAlarmClassObject AlarmClassObjectToModify { get; }
        AlarmNotificationTreeTableModel AlarmNotificationTreeTableModel { get;  }
        DisplayOptionsTreeTableModel DisplayOptionsTreeTableModel { get;  }
        AdditionalParameterStructureTreeTableModel AdditionalParameterStructureTreeTableModel { get; }

        void SetTableModels(AlarmNotificationTreeTableModel alarmNotificationTreeTableModel, DisplayOptionsTreeTableModel displayOptionsTreeTableModel);
        void HandleAlarmNotifableChanged(IAlarmNotifiable alarmNotifiable);
        void SelectedNotificationActionsChanged(int[] selection);
        IAlarmNotifiable SelectedAlarmNotifiable { get;  }

        /// <summary>
        /// Any implementation must assign both out parameters before it returns normally, so
        /// callers can read them straight after the call.
        /// </summary>
        void ShowParameterStructure(
            ICallNotifiable callNotifiable,
            string stFunctionblockInstance,
            int iRow,
            out IStructureComponentAssignment[] structureComponentAssignments,
            out string stAdditionalParameterStructure);

        void ExecuteUndoableAction(IUndoableAction undoableAction);
    }
}
