/*
 * Provides a shared undoable edit for the left or right value of a variable notifiable, with two
 * sealed subclasses that pick which value. The base constructor captures the current value through
 * the subclass's GetOldValue and enables undo and redo only when the row's notifiable is a
 * variable notifiable. Undo and Redo write the old or new value into the tree node's action and
 * the object's action at the stored row through the private SetValue, which type-checks and then
 * calls the subclass's SetValue. They then raise a change for the node, call the subclass's
 * listener hook and return the editor position each subclass sets in its constructor.
 */
using System;

using PELTELOR.ElreVia.AlarmConfigurationObjects;

using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.NotifiableDetails
{
    /// <summary>
    /// Subclasses supply the description, how to read and write their value and which listener
    /// method to call, while the undo and redo sequence is fixed here.
    /// </summary>
    internal abstract class ChangeVariableNotifiableAction : Notifiable.AbstractAlarmNotificationTreeTableNodeAction, IUndoableAction
    {
        #region Member Attributes

        // Private attributes.
        protected string _stOldValue;
        protected string _stNewValue;

        #endregion
        #region IUndoableAction Members

        public abstract string Description { get; }

        /// <summary>
        /// Called from the base constructor before the subclass constructor body has run, so
        /// overrides should read only the notifiable passed in.
        /// </summary>
        protected abstract string GetOldValue(IVariableNotifiable variableNotifiable);

        protected abstract void SetValue(IVariableNotifiable variableNotifiable, string stValue);

        protected abstract void NotifyPresentationLayer(string stValue);

        #endregion
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ChangeVariableNotifiableAction(AlarmNotificationTreeTableNode node, int iRow, string stValue, IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener) : base(node, iRow, 0, stValue, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // The row must be a valid index into the object's notification actions, otherwise the
            // array access throws.
            IAlarmNotificationAction alarmNotificationAction = alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[iRow];
            _stNewValue = stValue;
            if (alarmNotificationAction.Executable is IVariableNotifiable)
            {
                _bUndoRedoPossible = true;
                IVariableNotifiable variableNotifiable = (IVariableNotifiable)alarmNotificationAction.Executable;
                _stOldValue = GetOldValue(variableNotifiable);
            }
        }
        #region IUndoableAction Members

        public Object Undo()
        {
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction undoAlarmNotificationAction = _node.AlarmNotificationAction;
                IAlarmNotificationAction redoAlarmNotificationAction = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                SetValue(undoAlarmNotificationAction.Executable, _stOldValue);
                // Both the node's action and the object's action at the row are written so the
                // table and the object stay in step.
                SetValue(redoAlarmNotificationAction.Executable, _stOldValue);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                NotifyPresentationLayer(_stOldValue);
            }

            // _editorPosition is set by each subclass constructor and is returned whether or not
            // anything was written.
            return _editorPosition;
        }

        public Object Redo()
        {
            if (_bUndoRedoPossible)
            {
                IAlarmNotificationAction undoAlarmNotificationAction = _node.AlarmNotificationAction;
                IAlarmNotificationAction redoAlarmNotificationAction = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRow];
                SetValue(undoAlarmNotificationAction.Executable, _stNewValue);
                SetValue(redoAlarmNotificationAction.Executable, _stNewValue);
                _alarmClassObjectModel.AlarmNotificationTreeTableModel.RaiseChanged(_node);
                NotifyPresentationLayer(_stNewValue);
            }

            return _editorPosition;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Casts to a variable notifiable and forwards to the subclass's SetValue; any other
        /// notifiable is left unchanged.
        /// </summary>
        private void SetValue(IAlarmNotifiable alarmNotifiable, string stValue)
        {
            if (alarmNotifiable is IVariableNotifiable)
            {
                IVariableNotifiable variableNotifiable = (IVariableNotifiable)alarmNotifiable;
                SetValue(variableNotifiable, stValue);
            }
        }

        #endregion
    }

    #region Derived actions

    /// <summary>
    /// Edits the left value and reports it through LValueChanged.
    /// </summary>
    internal sealed class ChangeLValueAction : ChangeVariableNotifiableAction
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ChangeLValueAction(AlarmNotificationTreeTableNode node, int iRow, string stLValue, IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener) : base(node, iRow, stLValue, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // Selects the left-value field as the position Undo and Redo return.
            _editorPosition = EditorPosition.SelectedNotifiableDetailsLValue;
        }

        public override string Description
        {
            get
            {
                return string.Format(Strings.ChangeLValueAction_Description, _stOldValue, _stNewValue);
            }
        }

        protected override void SetValue(IVariableNotifiable variableNotifiable, string stValue)
        {
            variableNotifiable.LValue = stValue;
        }

        protected override void NotifyPresentationLayer(string stValue)
        {
            _alarmClassObjectEditorModelListener.LValueChanged(stValue);
        }

        /// <summary>
        /// Read by the base constructor to capture the value before the edit.
        /// </summary>
        protected override string GetOldValue(IVariableNotifiable variableNotifiable)
        {
            return variableNotifiable.LValue;
        }
    }

    /// <summary>
    /// Edits the right value and reports it through RValueChanged.
    /// </summary>
    internal sealed class ChangeRValueAction : ChangeVariableNotifiableAction
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ChangeRValueAction(AlarmNotificationTreeTableNode node, int iRow, string stRValue, IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener) : base(node, iRow, stRValue, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // Selects the right-value field as the position Undo and Redo return.
            _editorPosition = EditorPosition.SelectedNotifiableDetailsRValue;
        }

        public override string Description
        {
            get
            {
                return string.Format(Strings.ChangeRValueAction_Description, _stOldValue, _stNewValue);
            }
        }

        protected override void SetValue(IVariableNotifiable variableNotifiable, string stValue)
        {
            variableNotifiable.RValue = stValue;
        }

        protected override void NotifyPresentationLayer(string stValue)
        {
            _alarmClassObjectEditorModelListener.RValueChanged(stValue);
        }

        /// <summary>
        /// Read by the base constructor to capture the value before the edit.
        /// </summary>
        protected override string GetOldValue(IVariableNotifiable variableNotifiable)
        {
            return variableNotifiable.RValue;
        }
    }

    #endregion
}
