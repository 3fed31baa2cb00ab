/*
 * Records a change of an alarm's alarm class as an undoable edit. CreateAction compares the class
 * picked in the editor cell with the class the alarm currently resolves to, and builds an action
 * only for a real change. Undo and Redo both go through SetAlarmClass with the saved old or new
 * class. SetAlarmClass writes the class to the node's alarm and to the group's alarm with the same
 * ID, refreshes the row, and, for an archiving class with no storage yet, reports a storage from
 * the model to the listener.
 */
using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
    internal sealed class ChangeAlarmClassTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction
    {
        #region Class Fields

        private IAlarmClassObject _newAlarmClass;        
        private IAlarmClassObject _oldAlarmClass;
        #endregion

        #region Static Methodes
        /// <summary>
        /// Returns null when the value is not an alarm class, when there is no group object to
        /// modify, or when the chosen class equals the current one; a current class that cannot be
        /// found counts as a change.
        /// </summary>
        internal static IUndoableAction CreateAction(AlarmTreeTableNode node, int iCol, object value, IAlarmGroupObjectModel alarmGroupObjectModel,IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            IUndoableAction action = null;
            IAlarmClassObject oldAlarmClass = null;
            
            IAlarmClassObject newAlarmClass = value as IAlarmClassObject;
            if (newAlarmClass != null && alarmGroupObjectModel.AlarmGroupObjectToModify != null)
            {
                try
                {
                    // The class is resolved in the project of the group being modified. If it is
                    // not found, the exception is swallowed and the old class stays null, so a
                    // later Undo sets the class back to null.
                    oldAlarmClass = node.Alarm.GetAlarmClass(alarmGroupObjectModel.AlarmGroupObjectToModify.MetaObject.ProjectHandle);
                }
                catch (AlarmClassNotFoundException) { }
                if (oldAlarmClass == null ||
                    (oldAlarmClass != null && !newAlarmClass.Equals(oldAlarmClass)))
                {
                    if (alarmGroupObjectModel.AlarmGroupObjectToModify != null)
                    {
                        action = new ChangeAlarmClassTreeTableNodeAction(node, iCol, oldAlarmClass, newAlarmClass, alarmGroupObjectModel, alarmGroupObjectEditorModelListener);
                    }
                }
            }
            return action;
        }

        #endregion

        #region Class Constructors

        private ChangeAlarmClassTreeTableNodeAction(AlarmTreeTableNode node, int iCol, IAlarmClassObject oldAlarmClass, IAlarmClassObject newAlarmClass, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener) : base(node, iCol, alarmGroupObjectModel, alarmGroupObjectEditorModelListener) 
        {
            _newAlarmClass = newAlarmClass;            
            _oldAlarmClass = oldAlarmClass;
        }

        #endregion
        #region IUndoableAction Members

        /// <summary>
        /// A null class is shown as "(none)" in the text for this step.
        /// </summary>
        public string Description
        {
            get
            {
                string stOldAlarmClass = "(none)";
                string stNewAlarmClass = "(none)";
                if (_oldAlarmClass != null)
                {                    
                    stOldAlarmClass = _oldAlarmClass.MetaObject.Name;
                }
                if (_newAlarmClass != null)
                {
                   stNewAlarmClass = _newAlarmClass.MetaObject.Name;
                }
                return string.Format(Strings.ChangeAlarmClassTreeTableNodeAction_Description, stOldAlarmClass, stNewAlarmClass);
            }
        }

        public object Undo()
        {
            return SetAlarmClass(_oldAlarmClass);
        }

        public object Redo()
        {
            return SetAlarmClass(_newAlarmClass);
        }

        #endregion

        private EditorPosition SetAlarmClass(IAlarmClassObject alarmClass)
        {
            // Both the node's alarm and the group's alarm with the same ID are set before the row
            // is refreshed, so the table and the group object stay in step.
            _node.Alarm.SetAlarmClass(alarmClass);

            IAlarmGroupObject alarmGroup = _alarmGroupObjectModel.AlarmGroupObjectToModify;
            IAlarm alarm = alarmGroup.GetAlarm(_node.Alarm.ID);
            alarm.SetAlarmClass(alarmClass);
            _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);

            // Archiving classes need an alarm storage; when the group already resolves one in its
            // project, nothing more is done here.
            if (alarmClass != null && alarmClass.Archiving)
            {
                IAlarmStorageObject alarmStorage = null;
                try
                {
                    alarmStorage = alarmGroup.GetAlarmStorage(alarmGroup.MetaObject.ProjectHandle);
                }
                catch (AlarmStorageNotFoundException) { }

                if (alarmStorage == null)
                {
                    // Without an existing storage, the model's storage list is scanned and the
                    // last non-null entry wins, e.g. [null, S1, S2] gives S2. The listener is told
                    // even when no entry is found and the value is null.
                    IAlarmStorageObject[] alarmStorages = _alarmGroupObjectModel.AlarmStorageObjects;                    
                    if (alarmStorages != null)
                    {
                        for (int i = 0; i < alarmStorages.Length; i++)
                        {
                            if (alarmStorages[i] != null)
                            {
                                alarmStorage = alarmStorages[i];
                            }
                        }
                    }

                    _alarmGroupObjectEditorModelListener.StorageObjectChanged(alarmStorage);
                }
            }
            return EditorPosition;
        }
    }
}
