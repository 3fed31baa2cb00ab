using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.DisplayOptions
{
    /// <summary>
    /// This {@link IUndoableAction} stores all data neccessary for changing th background color of a {@link DisplayOptionsTreeTableNode}.
    /// </summary>
    sealed class ChangeBackgroundColorTreeTableNodeAction : AbstractColorTreeTableNodeAction, IUndoableAction
    {
        /// <summary>
        /// The new colour and the undo flag are not set in this class.
        /// </summary>
        internal ChangeBackgroundColorTreeTableNodeAction(DisplayOptionsTreeTableNode node, int iRow, int iCol, object value,
            IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(node, iRow, iCol, value, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // Read once, before any change, so Undo restores the colour that was current when the
            // action was created.
            _oldColor = DisplayOptionsToStore.BackgroundColor;
        }

        public string Description
        {
            get
            {
                return String.Format(Strings.ChangeBackgroundColorTreeTableNodeAction_Description, _oldColor, _newColor);
            }
        }

        /// <summary>
        /// Undo and Redo differ only in the colour they write. Both return the stored editor
        /// position, even when nothing was changed.
        /// </summary>
        public object Undo()
        {
            if (_bUndoRedoPossible)
            {
                // both, the node and the observed alarm class object must be set.
                IDisplayOptions displayOptionsInNode = DisplayOptionsInNode;
                IDisplayOptions displayOptionsInAlarmClassObject = DisplayOptionsToStore;
                // Setting the node and the stored object together keeps the displayed and the
                // persisted colour equal.
                displayOptionsInNode.BackgroundColor = _oldColor;
                displayOptionsInAlarmClassObject.BackgroundColor = _oldColor;
                // notifies the display options table model that this node must be updated
                _alarmClassObjectModel.DisplayOptionsTreeTableModel.RaiseChanged(_node);
            }
            return _editorPosition;
        }

        public object Redo()
        {
            if (_bUndoRedoPossible)
            {
                // both, the node and the observed alarm class object must be set
                IDisplayOptions displayOptionsInNode = DisplayOptionsInNode;
                IDisplayOptions displayOptionsInAlarmClassObject = DisplayOptionsToStore;
                displayOptionsInNode.BackgroundColor = _newColor;
                displayOptionsInAlarmClassObject.BackgroundColor = _newColor;
                // notifies the display options table model that this node must be updated
                _alarmClassObjectModel.DisplayOptionsTreeTableModel.RaiseChanged(_node);
            }
            return _editorPosition;
        }
    }
}
