/*
 * Records an undoable change of the function block instance of a notification action whose
 * executable is an ICallNotifiable, together with its additional parameter structure and its
 * structure component assignments. The constructor reads the current values from the alarm class
 * object's notification action at the given row and keeps the new ones. Undo and Redo both go
 * through the private SetFbInstance, which writes one set of values into the node's executable and
 * the stored object's executable, refreshes the table row and the editor area, and rebuilds the
 * additional parameter structure table.
 */
using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.Notifiable;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.NotifiableDetails
{
    /// <summary>
    /// This {@link IUndoableAction} stores all data neccessary for changing
    /// the NotificationFunctionblock or NotificationProgram of a notifiable.
    /// It updates the <code>AlarmClassObjectToModify</code>.
    /// If necessary it deletes/adds the
    /// additionalParameterStructure components and it updates the view, if it
    /// has changed.
    /// </summary>
    sealed class ChangeFbInstanceNotifiableAction
        : AbstractAlarmNotificationTreeTableNodeAction, IUndoableAction
    {
        /// <summary>
        /// These values are read from the stored notification action at construction; the component
        /// array holds a clone of each element.
        /// </summary>
        private string _stOldFbInstance;
        private string _stOldAdditionalParameterStructure;
        private IStructureComponentAssignment[] _oldStructureComponents;
        /// <summary>
        /// These are the values applied on Redo, kept as they were passed in; the component array
        /// itself is not copied.
        /// </summary>
        private string _stNewFbInstance;
        private string _stNewAdditionalParameterStructure;
        private IStructureComponentAssignment[] _newStructureComponents;

        internal ChangeFbInstanceNotifiableAction(AlarmNotificationTreeTableNode node, int iRow, string stFbInstance,
            string stNewAdditionalParameterStructure, IStructureComponentAssignment[] newStructureComponents,
            IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener
                alarmClassObjectEditorModelListener)
            : base(node, iRow, 0, stFbInstance, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // The row index addresses the alarm class object's NotificationActions list, so it
            // must be in range for that list.
            IAlarmNotificationAction alarmNotificationAction =
                alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[iRow];
            _stNewFbInstance = stFbInstance;
            _stNewAdditionalParameterStructure = stNewAdditionalParameterStructure;
            _newStructureComponents = newStructureComponents;
            // Only a call-type executable carries these values; for any other executable nothing
            // is captured here.
            if (alarmNotificationAction.Executable is ICallNotifiable)
            {
                _bUndoRedoPossible = true;
                ICallNotifiable callNotifiable = (ICallNotifiable)alarmNotificationAction.Executable;
                _stOldFbInstance = callNotifiable.FunctionblockInstance;
                _stOldAdditionalParameterStructure = callNotifiable.AdditionalParameterStructure;
                IStructureComponentAssignment[] oldStructureComponents = callNotifiable.StructureComponents;
                // A null component array stays null among the old values, so Undo then passes null
                // components on.
                if (oldStructureComponents != null)
                {
                    int iSize = oldStructureComponents.Length;
                    _oldStructureComponents = new IStructureComponentAssignment[iSize];
                    for (int iCnt = 0; iCnt < iSize; iCnt++)
                    {
                        // clone so that the objects are not shared with the object model
                        _oldStructureComponents[iCnt] =
                            (IStructureComponentAssignment)((ICloneable)oldStructureComponents[iCnt]).Clone();
                    }
                }
            }
        }

        public string Description
        {
            get { return String.Format(Strings.ChangeFunctionblockAction_Description, _stOldFbInstance, _stNewFbInstance); }
        }

        public object Undo()
        {
            return SetFbInstance(_stOldFbInstance, _stOldAdditionalParameterStructure, _oldStructureComponents);
        }

        public object Redo()
        {
            return SetFbInstance(_stNewFbInstance, _stNewAdditionalParameterStructure, _newStructureComponents);
        }

        private EditorPosition SetFbInstance(string stFbInstance, string stAdditionalParameterStructure,
            IStructureComponentAssignment[] structureComponents)
        {
            if (_bUndoRedoPossible)
            {
                // both, the node and the observed alarm class object must be set
                IAlarmNotificationAction alarmNotificationAction = _node.AlarmNotificationAction;
                // Both the node's notification action and the stored object's action at _iRow are
                // written, so the table and the saved alarm class agree.
                IAlarmNotificationAction alarmNotificationActionToModify = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                SetFbInstance(alarmNotificationAction.Executable, stFbInstance, stAdditionalParameterStructure, structureComponents);
                SetFbInstance(alarmNotificationActionToModify.Executable, stFbInstance, stAdditionalParameterStructure, structureComponents);
                // notifies the table model that this node must be updated
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                // update the editor area.
                _alarmClassObjectEditorModelListener.FunctionblockInstanceChanged(stFbInstance);
                // After the table row has been refreshed, the listener is given the new instance
                // and structure names. Then the additional parameter structure table model is
                // filled with the components and handed to the listener so the view shows them.
                _alarmClassObjectEditorModelListener.AdditionalParameterStructureChanged(stAdditionalParameterStructure);
                // put together the structure components
                _alarmClassObjectModel.AdditionalParameterStructureTreeTableModel.SetStructureComponentAssignments(structureComponents);
                _alarmClassObjectEditorModelListener.SetTableModel(_alarmClassObjectModel.AdditionalParameterStructureTreeTableModel);
            }
            // The same editor position is returned whether or not anything was written.
            return EditorPosition.MN_ALARM_NOTIFICATIONS_ACTIONS_NODE_FB;
        }

        private void SetFbInstance(IAlarmNotifiable alarmNotifiable, string stFbInstance,
            string stAdditionalParameterStructure, IStructureComponentAssignment[] structureComponents)
        {
            // Executables that are not ICallNotifiable are left unchanged.
            if (alarmNotifiable is ICallNotifiable)
            {
                ICallNotifiable callNotifiable = (ICallNotifiable)alarmNotifiable;
                callNotifiable.FunctionblockInstance = stFbInstance;
                callNotifiable.AdditionalParameterStructure = stAdditionalParameterStructure;
                callNotifiable.StructureComponents = structureComponents;
            }
        }
    }
}
