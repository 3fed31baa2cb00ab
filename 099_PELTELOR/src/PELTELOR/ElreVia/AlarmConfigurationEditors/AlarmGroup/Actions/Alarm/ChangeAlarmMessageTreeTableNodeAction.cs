/*
 * Records an edit of an alarm's message, held in the text list under the alarm's ID, as an
 * undoable edit. CreateAction reads the edited text-list row handed in from the cell; only rows
 * marked as newly created or modified produce an action. Undo either removes the newly created
 * entry or restores the old text, and Redo sets the new text. The alarm itself and its ID are
 * never changed, only the text list and the table row.
 */
using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
    internal sealed class ChangeAlarmMessageTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction  
    {
        #region Class Fields

        /// <summary>
        /// Remembers whether the row was new or modified, which decides what Undo does.
        /// </summary>
        private TextListRowState _textListRowState;
        private string _stID;        
        private string _stOldMessage;        
        private string _stNewMessage;
        
        #endregion

        #region Static Methodes

        /// <summary>
        /// For a new row the old message stays null; for a modified row it is read from the text
        /// list's current entry for the alarm ID. Any other row state, or a value that is not a row
        /// adapter, returns null. So does an unchanged text or a missing group object to modify.
        /// </summary>
        internal static IUndoableAction CreateAction(AlarmTreeTableNode node, int iCol, object value, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            IUndoableAction action = null;
            string stID = null;
            string stOldMessage = null;
            string stNewMessage = null;
            TextListRowState textListRowState = TextListRowState.Existing;

            bool conditionToAssign = false;
            ITextListRowAdapter textListRow = value as ITextListRowAdapter;        
            if (textListRow != null)
            {
                stID = node.Alarm.ID;                
                stNewMessage = textListRow.Default;
                textListRowState = textListRow.State;
                switch (textListRow.State)
                {
                    case TextListRowState.CreatedNew:
                        conditionToAssign = true;
                        break;
                    case TextListRowState.Modified : // 'ID' remains the same because Message editing only!
                        ITextListRowAdapter existingTextListRow = alarmGroupObjectModel.TextListAdapter.GetText(stID);
                        stOldMessage = existingTextListRow.Default;
                        conditionToAssign = true;
                        break;
                }
            }

            if (conditionToAssign)
            {
                // Null marks the new-row case, so a created row with a non-null default always
                // counts as a change, e.g. old null and new "Overtemp".
                if ((stOldMessage == null && stNewMessage != null) ||
                    (stOldMessage != null && stNewMessage == null) ||
                    (stOldMessage != null && stNewMessage != null && !stNewMessage.Equals(stOldMessage)))
                {
                    if (alarmGroupObjectModel.AlarmGroupObjectToModify != null)
                    {
                        action = new ChangeAlarmMessageTreeTableNodeAction(node, iCol, stID, stOldMessage, stNewMessage, textListRowState, alarmGroupObjectModel, alarmGroupObjectEditorModelListener);
                    }
                }
            }
            return action;
        }

        #endregion
        
        #region Class Constructors

        private ChangeAlarmMessageTreeTableNodeAction(AlarmTreeTableNode node, int iCol, string stID, string stOldMessage, string stNewMessage, TextListRowState textListRowState, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
            : base(node, iCol, alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
        {
            _stID = stID;            
            _stOldMessage = stOldMessage;
            _stNewMessage = stNewMessage;
            _textListRowState = textListRowState;
        }
        #endregion

        #region IUndoableAction Members

        public string Description
        {
            get
            {
                // A new row has no old text; it appears as an empty string in the step's
                // description.
                string stOldMessage = _stOldMessage;
                if (stOldMessage == null)
                {
                    stOldMessage = string.Empty;
                }
                return string.Format(Strings.ChangeAlarmMessageTreeTableNodeAction_Description, stOldMessage, _stNewMessage);
            }
        }

        public object Undo()
        {
            try
            {
                switch (_textListRowState)
                {
                    case TextListRowState.CreatedNew:
                        _alarmGroupObjectModel.TextListAdapter.RemoveId(_stID); // remove duplicate DefaultText
                        break;
                    case TextListRowState.Modified:
                        _alarmGroupObjectModel.TextListAdapter.SetText(_stID, _stOldMessage);
                        break;
                }
            
                _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
            }
            catch (NonEditableTextListException)
            {
            }
            return EditorPosition;
        }

        public object Redo()
        {
            try
            {
                // Redo sets the new text under the alarm ID in both row states.
                _alarmGroupObjectModel.TextListAdapter.SetText(_stID, _stNewMessage);
                _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
            }
            catch (NonEditableTextListException)
            {
            }
            // When the text list refuses the edit, the exception is swallowed and the row is not
            // refreshed, but the same position is still returned.
            return EditorPosition;
        }
        #endregion
    }
}
