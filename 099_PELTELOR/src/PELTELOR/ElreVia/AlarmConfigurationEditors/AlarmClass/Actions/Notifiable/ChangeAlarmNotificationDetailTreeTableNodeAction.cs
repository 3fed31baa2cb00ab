/*
 * Undoable change of a notification action's detail text, which may also switch the action to
 * another kind of notifiable. A static constructor fetches the supported notifiables once from the
 * factory and remembers where the execute and variable kinds sit in that list. CreateAction
 * compares old and new text and returns an action only when they differ and an alarm class object
 * exists; otherwise it returns null. Undo and Redo both call ApplyDetails. ApplyDetails has the
 * node's and the stored action's notifiables derive their configuration from the text. If the
 * node's notifiable rejects the text, a fitting kind is found from the parsed expression, both
 * actions get new instances of it, and the text is applied again.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.NotifiableDetails;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.Notifiable
{

    internal sealed class ChangeAlarmNotificationDetailTreeTableNodeAction : AbstractAlarmNotificationTreeTableNodeAction, IUndoableAction
    {
        /// <summary>
        /// Runs once for the type. If several supported instances are of the same kind, the last
        /// index wins. An index of -1 means no instance of that kind was offered.
        /// </summary>
        static ChangeAlarmNotificationDetailTreeTableNodeAction()
        {
            IAlarmNotifiableFactory factory = (IAlarmNotifiableFactory)ComponentManager.Singleton.CreateInstance(Guids.ALARM_NOTIFIABLE_FACTORY);
            // Shared by every instance of this action. FindSuitableInstance searches this same
            // list.
            s_possibleAlarmNotifiables = factory.SupportedInstances;
            s_IndexExecuteNotifiable = -1;
            s_IndexVariableNotifiable = -1;

            for (int i = 0; i < s_possibleAlarmNotifiables.Length; i++)
            {
                if (s_possibleAlarmNotifiables[i] is IExecuteNotifiable)
                {
                    s_IndexExecuteNotifiable = i;
                }
                else if (s_possibleAlarmNotifiables[i] is IVariableNotifiable)
                {
                    s_IndexVariableNotifiable = i;
                }
            }
        }

        #region Methods

        /// <summary>
        /// Null when the factory offered no variable notifiable.
        /// </summary>
        internal static IAlarmNotifiable VariableNotifiable
        {
            get
            {
                IAlarmNotifiable notifiable = null;
                if (0 <= s_IndexVariableNotifiable)
                { notifiable = s_possibleAlarmNotifiables[s_IndexVariableNotifiable]; }

                return notifiable;
            }
        }

        /// <summary>
        /// Returns null when the text did not change or there is no alarm class object to modify,
        /// so callers must check for null before executing the result.
        /// </summary>
        internal static IUndoableAction CreateAction(AlarmNotificationTreeTableNode node,
            int iRow,
            int iCol,
            object value,
            IAlarmClassObjectModel alarmGroupObjectModel,
            IAlarmClassObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            IUndoableAction action = null;
            // A value that is not a string becomes null here and counts as empty text in the
            // comparison below.
            string newValue = value as string;
            string oldValue = string.Empty;

            // The old text starts out as empty. If the current configuration is incomplete, that
            // exception is swallowed and the old text stays empty, so any non-empty new text
            // counts as a change.
            try
            {
                oldValue = ((IConfigurable)node.AlarmNotificationAction.Executable).Details;
            }
            catch (IncompleteConfigurationException)
            {
            }

            // The three clauses mean: text cleared, text added, or both non-empty and different.
            // Null and empty count as the same. For example, "a" to "a" gives no action, "" to "b"
            // gives one, and null to "" gives none.
            if (!string.IsNullOrEmpty(oldValue) && string.IsNullOrEmpty(newValue)
                || string.IsNullOrEmpty(oldValue) && !string.IsNullOrEmpty(newValue)
                || !string.IsNullOrEmpty(oldValue) && !string.IsNullOrEmpty(newValue) && !newValue.Equals(oldValue))
            {
                // The action is built only when there is an alarm class object to modify.
                if (null != alarmGroupObjectModel.AlarmClassObjectToModify)
                { action = new ChangeAlarmNotificationDetailTreeTableNodeAction(node, iRow, iCol, oldValue, newValue, alarmGroupObjectModel, alarmGroupObjectEditorModelListener); }
            }

            return action;
        }

        /// <summary>
        /// Private, so instances come only from CreateAction. Null is passed as the base value
        /// because the two texts are kept in their own fields.
        /// </summary>
        private ChangeAlarmNotificationDetailTreeTableNodeAction(AlarmNotificationTreeTableNode node,
            int iRow,
            int iCol,
            string stOldDetails,
            string stNewDetails,
            IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(node, iRow, iCol, null, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            _stNewDetails = stNewDetails;
            _stOldDetails = stOldDetails;
        }
        #endregion

        #region IUndoableAction Members

        public string Description
        {
            get
            {
                return string.Format(
                    Strings.ChangeAlarmNotificationDetailsTreeTableNodeAction_Description, _stOldDetails, _stNewDetails);
            }
        }

        public object Undo()
        {
            return ApplyDetails(_stOldDetails);
        }

        public object Redo()
        {
            return ApplyDetails(_stNewDetails);
        }

        #endregion

        #region Notifiable part

        /// <summary>
        /// Returns the editor position in every case. When the node's executable is not an
        /// IAlarmNotifiable2, nothing is changed.
        /// </summary>
        private EditorPosition ApplyDetails(string stDetail)
        {
            IAlarmNotificationAction action = _node.AlarmNotificationAction;
            // The stored action is found by the same row index as the node, so table rows and
            // NotificationActions must line up.
            IAlarmNotificationAction actionToStore = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];

            IAlarmNotifiable2 alarmNotifiable = action.Executable as IAlarmNotifiable2;
            if (null != alarmNotifiable)
            {
                // The node's notifiable is tried first. The stored one is updated only if the node
                // accepted the text, and the change is reported only when both accept it.
                if (alarmNotifiable.DeriveConfiguration(stDetail))
                {
                    alarmNotifiable = actionToStore.Executable as IAlarmNotifiable2;
                    if (null != alarmNotifiable && alarmNotifiable.DeriveConfiguration(stDetail))
                    {
                        _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                        // The model is told about the stored notifiable, not the node's copy.
                        _alarmClassObjectModel.HandleAlarmNotifableChanged(alarmNotifiable);

                        ICallNotifiable callNotifiable = alarmNotifiable as ICallNotifiable;
                        // A call notifiable also needs its parameter structure refreshed.
                        // ShowParameterStructure returns the previous assignments and a new return
                        // value through out parameters.
                        if (null != callNotifiable) // case of changing FB instance
                        {
                            IStructureComponentAssignment[] oldStructureComponentAssignments = null;
                            string stNewReturnValue = null;
                            _alarmClassObjectModel.ShowParameterStructure(callNotifiable, stDetail, _iRow, out oldStructureComponentAssignments, out stNewReturnValue);

                            IUndoableAction action2 = new ChangeFbInstanceNotifiableAction(
                                _node, _iRow, stDetail, stNewReturnValue, oldStructureComponentAssignments, _alarmClassObjectModel, _alarmClassObjectEditorModelListener);
                            // A follow-up action is run through the model from inside this
                            // action's Undo or Redo. It carries the old assignments needed to
                            // restore the parameter structure.
                            _alarmClassObjectModel.ExecuteUndoableAction(action2);
                        }
                    }
                }
                else
                {
                    // The current kind cannot derive this text, so the kind is changed. Both
                    // actions get a new instance of the chosen kind, then the recursive call
                    // applies the text to them.
                    IAlarmNotifiable alarmNotifiableSuitable = FindSuitableInstance(stDetail);
                    actionToStore.Executable = alarmNotifiableSuitable.NewInstance;
                    action.Executable = alarmNotifiableSuitable.NewInstance;
                    ApplyDetails(stDetail);
                }
            }

            return _editorPosition;
        }

        /// <summary>
        /// Parses the text as an expression and returns the first listed IAlarmNotifiable2 that
        /// supports it, skipping the execute notifiable. If no kind accepts it, the execute
        /// notifiable is returned as the fallback.
        /// </summary>
        private IAlarmNotifiable FindSuitableInstance(string stDetail)
        {
            IAlarmNotifiable alarmNotifiable = null;

            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDetail, false, false, false, false);
            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            // The parser from the language model manager is used through IParser2, which provides
            // ParseExpression.
            IExpression expression = parser.ParseExpression();

            bool bFound = false;
            int i = 0;
            // i advances only when the current entry does not match, so the loop ends with i at
            // the first match or past the end of the list.
            while (!bFound && i < s_possibleAlarmNotifiables.Length)
            {
                IAlarmNotifiable2 alarmNotifiableLoop = s_possibleAlarmNotifiables[i] as IAlarmNotifiable2;
                if (null != alarmNotifiableLoop)
                {
                    // The execute notifiable is excluded here even if it supports the expression,
                    // so it is picked only through the fallback below.
                    if (alarmNotifiableLoop.IsSupportedExpression(expression)
                        && i != s_IndexExecuteNotifiable)
                    {
                        bFound = true;
                        alarmNotifiable = alarmNotifiableLoop;
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
            // For example, if the variable kind is listed first and supports the expression, it is
            // returned. If no listed kind supports it, the execute kind is returned.
            if (!bFound)
            { alarmNotifiable = s_possibleAlarmNotifiables[s_IndexExecuteNotifiable]; }

            return alarmNotifiable;
        }

        #endregion
        #region Fields

        /// <summary>
        /// Set once by the private constructor. ApplyDetails applies one or the other.
        /// </summary>
        private string _stNewDetails;
        private string _stOldDetails;

        /// <summary>
        /// Filled once by the static constructor and shared by all instances.
        /// </summary>
        private static IAlarmNotifiable[] s_possibleAlarmNotifiables;

        private static int s_IndexExecuteNotifiable;

        private static int s_IndexVariableNotifiable;

        #endregion
    }

}
