/*
 * Records an edit of the parameter list of an execute notifiable as an undoable step, holding the
 * old and new lists as single strings. The constructor flattens the current parameters with
 * ToString. SetParameters splits a stored string back with FromString before writing it into both
 * the tree node's action and the object's action at the stored row. Undo and Redo then raise a
 * change for the node and hand the string to the editor listener.
 */
using System;
using System.Text;

using PELTELOR.ElreVia.AlarmConfigurationObjects;

using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.NotifiableDetails
{
    internal sealed class ChangeParametersNotifiableAction : Notifiable.AbstractAlarmNotificationTreeTableNodeAction, IUndoableAction
    {
        #region Member Attributes

        // Private attributes.
        private string _stOldParameters;
        private string _stNewParameters;

        #endregion
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ChangeParametersNotifiableAction(AlarmNotificationTreeTableNode node, int iRow, string stParameters, IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener) : base(node, iRow, 0, stParameters, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // The row must index the object's notification actions; undo and redo are enabled only
            // when that action's notifiable is an execute notifiable, and otherwise both only
            // return the editor position.
            IAlarmNotificationAction alarmNotificationAction = alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[iRow];
            _stNewParameters = stParameters;
            if (alarmNotificationAction.Executable is IExecuteNotifiable)
            {
                _bUndoRedoPossible = true;
                IExecuteNotifiable executeNotifiable = (IExecuteNotifiable)alarmNotificationAction.Executable;
                // The old list is kept in its joined form, so Description and Undo both work on
                // the text rather than the array.
                _stOldParameters = ToString(executeNotifiable.Parameters);
            }
        }
        #region IUndoableAction Members

        public string Description
        {
            get
            {
                return string.Format(Strings.ChangeParametersAction_Description, _stOldParameters, _stNewParameters);
            }
        }

        public Object Undo()
        {
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction undoAlarmNotificationAction = _node.AlarmNotificationAction;
                IAlarmNotificationAction redoAlarmNotificationAction = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                // The node's action and the object's action at the row each receive a freshly
                // split array.
                SetParameters(undoAlarmNotificationAction.Executable, _stOldParameters);
                SetParameters(redoAlarmNotificationAction.Executable, _stOldParameters);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                _alarmClassObjectEditorModelListener.ParametersChanged(_stOldParameters);
            }

            return EditorPosition.SelectedNotifiableDetailsParameters;
        }

        public Object Redo()
        {
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction undoAlarmNotificationAction = _node.AlarmNotificationAction;
                IAlarmNotificationAction redoAlarmNotificationAction = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                SetParameters(undoAlarmNotificationAction.Executable, _stNewParameters);
                SetParameters(redoAlarmNotificationAction.Executable, _stNewParameters);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                _alarmClassObjectEditorModelListener.ParametersChanged(_stNewParameters);
            }

            return EditorPosition.SelectedNotifiableDetailsParameters;
        }
        #endregion
        #region Private methods

        private void SetParameters(IAlarmNotifiable alarmNotifiable, string stParameters)
        {
            if (alarmNotifiable is IExecuteNotifiable)
            {
                IExecuteNotifiable executeNotifiable = (IExecuteNotifiable)alarmNotifiable;
                executeNotifiable.Parameters = FromString(stParameters);
            }
        }

        #endregion
        #region Static methods

        /// <summary>
        /// Joins the parameters with a single space between entries; a null or empty array gives an
        /// empty string. Example: {"-a", "x y"} becomes "-a x y".
        /// </summary>
        internal static string ToString(string[] stParameters)
        {
            StringBuilder stNewParameters = new StringBuilder();
            if (null != stParameters)
            {
                for (int i = 0; i < stParameters.Length; i++)
                {
                    if (0 < i)
                    {
                        stNewParameters.Append(" ");
                    }
                    stNewParameters.Append(stParameters[i]);
                }
            }

            return stNewParameters.ToString();
        }

        /// <summary>
        /// Splits on space, tab, carriage return and line feed without removing empty entries, so
        /// "-a  x" with two spaces gives {"-a", "", "x"}, an empty string gives one empty entry,
        /// and a null argument throws. A list joined by ToString from entries that contain spaces
        /// splits into more entries, as {"-a", "x y"} comes back as {"-a", "x", "y"}.
        /// </summary>
        internal static string[] FromString(string stParameter)
        {
            char[] delimiters = new char[] { ' ', '\t', '\u000D', '\u000A' };
            return stParameter.Split(delimiters);
        }

        #endregion
    }
}
