/*
 * Records a rename of an alarm ID as an undoable edit that keeps three places consistent: the
 * alarm in the tree node and in the group object, the text-list entry keyed by the ID, and the
 * HigherPrioAlarm references of other alarms. CreateAction validates the new ID, rejects one
 * already used in the group, and decides from the text list which of three text-list steps the
 * action needs. Undo and Redo apply those steps in opposite directions, move the alarm to its new
 * ID in the group, and update references. Each then returns an editor position computed from the
 * ID that is now current.
 */
using System;
using static PELTELOR.ElreVia.Core.SystemInstances;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
    internal sealed class ChangeAlarmIDTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction
    {
        #region internal Types

        /// <summary>
        /// The text-list step chosen at creation: keep an entry that already exists for the new ID,
        /// rename the old entry to the new ID, or add a fresh entry for the new ID.
        /// </summary>
        private enum TextListAction
        {
            UseExistingID,
            ChangeExistingID,
            CreateNewID
        }

        #endregion
        #region Class Fields

        private TextListAction _textListAction;
        private string _stNewID;
        private string _stOldID;
        #endregion

        #region Static Methodes

        /// <summary>
        /// Returns null without a message when the value is not a string or equals the current ID.
        /// Returns null after an error message when the ID is invalid or already used by another
        /// alarm of the read group.
        /// </summary>
        internal static IUndoableAction CreateAction(AlarmTreeTableNode node, int iCol, object value, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            IUndoableAction action = null;
            string stNewID = value as string;
            string stOldID = null;
            TextListAction textListAction = TextListAction.ChangeExistingID;
            bool conditionToAssign = false;
            if (stNewID != null)
            {                                
                // check stID
                bool IdIsValid = true;
                if (IdIsValid)
                {
                    // Examples: "A_1" passes, while "_A", "A__B" and an empty string are rejected.
                    IdIsValid = stNewID.Length > 0 && !stNewID.Contains("__") && !stNewID.StartsWith("_");
                }
                if (IdIsValid)
                {
                    // Only ASCII letters, digits and underscores are allowed, so "A-1" or "Ä1"
                    // fails here.
                    IdIsValid = new Regex("^[a-zA-Z0-9_]*$").IsMatch(stNewID); 
                }

                if (!IdIsValid)
                {
                    Engine.MessageService.Error(string.Format(Strings.InvalidID_Error, stNewID));
                    return action;
                }


                stOldID = node.Alarm.ID;
                
                if (!stNewID.Equals(stOldID))
                {
                    IAlarm alarm = alarmGroupObjectModel.AlarmGroupObjectToRead.GetAlarm(stNewID);
                    if (alarm == null)
                    {
                        stOldID = node.Alarm.ID;
                        conditionToAssign = true; // changed and validated id needs to be saved into alarmgroupobject
                        // The choice depends only on which IDs the text list holds. When the new
                        // ID is present, whether or not the old one is, the new entry is reused.
                        // When only the old ID is present, it is renamed. When neither is present,
                        // a new entry is created. For example, renaming "A1" to "A2" when only
                        // "A1" has text gives ChangeExistingID.
                        if (alarmGroupObjectModel.TextListAdapter.ContainsId(stOldID))
                        {
                            if (alarmGroupObjectModel.TextListAdapter.ContainsId(stNewID))
                            {
                                textListAction = TextListAction.UseExistingID;
                            }
                            else
                            {
                                textListAction = TextListAction.ChangeExistingID;
                            }
                        }
                        else
                        {
                            if (alarmGroupObjectModel.TextListAdapter.ContainsId(stNewID))
                            {
                                textListAction = TextListAction.UseExistingID;
                            }
                            else
                            {
                                textListAction = TextListAction.CreateNewID;
                            }
                        }
                    }
                    else
                    {
                        Engine.MessageService.Error(string.Format(Strings.AlarmIDAlreadyExists_Error, stNewID));
                    }
                }
            }
           
            if (conditionToAssign)
            {
                if (stOldID == null && stNewID != null || (stOldID != null && stNewID == null) || (stOldID != null && stNewID != null && !stOldID.Equals(stNewID)))
                {
                    // Even a validated change yields no action when there is no group object to
                    // modify.
                    if (alarmGroupObjectModel.AlarmGroupObjectToModify != null)
                    {
                        action = new ChangeAlarmIDTreeTableNodeAction(node, iCol, stOldID, stNewID, textListAction, alarmGroupObjectModel, alarmGroupObjectEditorModelListener);
                    }
                }                
            }
            return action;
        }

        #endregion

        #region Class Constructors

        private ChangeAlarmIDTreeTableNodeAction(AlarmTreeTableNode node, int iCol, string stOldID, string stNewID, TextListAction textListAction, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
            : base(node, iCol, alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
        {
            _stNewID = stNewID;
            _stOldID = stOldID;
            _textListAction = textListAction;
        }

        #endregion

        #region IUndoableAction Members

        public string Description
        {
            get { return string.Format(Strings.ChangeAlarmIDTreeTableNodeAction_Description, _stOldID, _stNewID); }
        }

        /// <summary>
        /// Reverses Redo: a renamed entry is renamed back, an added entry is removed, and a reused
        /// entry is left alone.
        /// </summary>
        public object Undo()
        {
            try
            {
                switch (_textListAction)
                {
                    case TextListAction.ChangeExistingID:
                        _alarmGroupObjectModel.TextListAdapter.RenameId(_stNewID, _stOldID);
                        break;
                    case TextListAction.CreateNewID:
                        _alarmGroupObjectModel.TextListAdapter.RemoveId(_stNewID);
                        break;
                    case TextListAction.UseExistingID:
                        break;
                }

                // The group alarm is looked up under the new ID. It is removed while carrying that
                // ID and added again after taking the old one, so the group holds it under the old
                // ID. The node's alarm is renamed directly.
                IAlarmGroupObject alarmGroupObject = _alarmGroupObjectModel.AlarmGroupObjectToModify;
                IAlarm alarm = alarmGroupObject.GetAlarm(_stNewID);
                _node.Alarm.ID = _stOldID;
                if (alarm != null)
                {
                    alarm.ID = _stNewID;
                    alarmGroupObject.RemoveAlarm(alarm);
                    alarm.ID = _stOldID;
                    alarmGroupObject.AddAlarm(alarm);
                }

                // References are rewritten after the alarm itself, so every alarm naming the new
                // ID as higher priority points at the old one again.
                UpdateAlarmIDGenerator();
                UpdateAlarmReferences(_stNewID, _stOldID);
            
                _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
            }
            catch (NonEditableTextListException)
            {
            }
            // If the text list cannot be edited, the exception ends the step before the alarm is
            // touched, yet the position for the old ID is still returned.
            return GetEditorPosition(_stOldID);
        }

        /// <summary>
        /// Mirrors Undo with old and new swapped. The text-list step runs first, so a
        /// NonEditableTextListException leaves the alarm and its references unchanged.
        /// </summary>
        public object Redo()
        {
            try
            {

                switch (_textListAction)
                {
                    case TextListAction.ChangeExistingID:
                        _alarmGroupObjectModel.TextListAdapter.RenameId(_stOldID, _stNewID);
                        break;
                    case TextListAction.CreateNewID:
                        _alarmGroupObjectModel.TextListAdapter.AddId(_stNewID);
                        break;
                    case TextListAction.UseExistingID:
                        break;
                }

                IAlarmGroupObject alarmGroupObject = _alarmGroupObjectModel.AlarmGroupObjectToModify;
                IAlarm alarm = alarmGroupObject.GetAlarm(_stOldID);
                _node.Alarm.ID = _stNewID;
                if (alarm != null)
                {
                    alarm.ID = _stOldID;
                    alarmGroupObject.RemoveAlarm(alarm);
                    alarm.ID = _stNewID;
                    alarmGroupObject.AddAlarm(alarm);
                }

                UpdateAlarmIDGenerator();
                UpdateAlarmReferences(_stOldID, _stNewID);

                _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
            }
            catch (NonEditableTextListException)
            {
            }

            return GetEditorPosition(_stNewID);

        }
        #endregion

        #region Private Methodes

        /// <summary>
        /// Rewrites every HigherPrioAlarm that equals stOldID, both in the tree nodes' alarms,
        /// raising a change for each touched node, and in the group object's alarms. The comparison
        /// is exact and case-sensitive.
        /// </summary>
        private void UpdateAlarmReferences(string stOldID, string stNewID)
        {
            //get alarms from tabletree            
            AlarmTreeTableNode[] nodes = _alarmGroupObjectModel.AlarmTreeTableModel.Nodes;
            if (nodes != null)
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    IAlarm alarm = nodes[i].Alarm;
                    if (alarm != null && stOldID.Equals(alarm.HigherPrioAlarm))
                    {
                        alarm.HigherPrioAlarm = stNewID;
                        _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(nodes[i]);
                    }
                }
            }

            //get alarms from alarmgroupobject
            IAlarm[] alarms = _alarmGroupObjectModel.AlarmGroupObjectToModify.Alarms;
            if (alarms != null)
            {
                for (int i = 0; i < alarms.Length; i++)
                {
                    if (stOldID.Equals(alarms[i].HigherPrioAlarm))
                    {
                        alarms[i].HigherPrioAlarm = stNewID;
                    }
                }
            }
        }

        /// <summary>
        /// The position is keyed by the ID's string hash code, so Undo and Redo each point the
        /// editor at the alarm under the ID that is now in effect.
        /// </summary>
        private EditorPosition GetEditorPosition(string stID)
        {
            int intID = stID.GetHashCode();            
            return EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.Alarm, intID, 0);
        }

        #endregion
    }
}
