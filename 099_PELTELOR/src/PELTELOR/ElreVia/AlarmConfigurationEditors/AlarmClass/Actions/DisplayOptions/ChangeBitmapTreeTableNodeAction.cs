using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.DisplayOptions
{
    /// <summary>
    /// This {@link IUndoableAction} stores all data neccessary for changing
    /// the Bitmap of a {@link DisplayOptionsTreeTableNode}.
    /// It updates the <code>AlarmClassObjectToModify</code>.
    /// </summary>
    sealed class ChangeBitmapTreeTableNodeAction
        : AbstractDisplayOptionsTreeTableNodeAction, IUndoableAction
    {
        private string _stOldImageID;
        private string _stNewImageID;

        internal ChangeBitmapTreeTableNodeAction(DisplayOptionsTreeTableNode node, int iRow, int iCol, object value,
            IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
                : base(node, iRow, iCol, value, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // The old ID is captured unconditionally, before the value is examined.
            _stOldImageID = DisplayOptionsToStore.BitmapID;
            // A null value leaves the new ID null. Values that are neither null nor a string leave
            // the flag untouched.
            if (value == null)
            {   // Deleting the image, means a empty image ID
                _bUndoRedoPossible = true;
            }
            else if (value is string)
            {
                _stNewImageID = (string)value;
                _bUndoRedoPossible = true;
            }
        }

        public string Description
        {
            get { return String.Format(Strings.ChangeBitmapTreeTableNodeAction_Description, _stOldImageID, _stNewImageID); }
        }

        public object Undo()
        {
            return SetImageID(_stOldImageID);
        }

        public object Redo()
        {
            return SetImageID(_stNewImageID);
        }

        /// <summary>
        /// Shared by Undo and Redo. It writes the node and the stored object together, then raises
        /// one change notification.
        /// </summary>
        private EditorPosition SetImageID(string stImageID)
        {
            if (_bUndoRedoPossible)
            {   // both, the node and the observed alarm class object must be set.
                IDisplayOptions displayOptionsInNode = DisplayOptionsInNode;
                IDisplayOptions displayOptionsInAlarmClassObject = DisplayOptionsToStore;
                displayOptionsInNode.BitmapID = stImageID;
                displayOptionsInAlarmClassObject.BitmapID = stImageID;
                // notifies the display options table model that this node must be updated
                _alarmClassObjectModel.DisplayOptionsTreeTableModel.RaiseChanged(_node);
            }
            // The stored editor position is returned even when nothing was changed.
            return _editorPosition;
        }
    }
}
