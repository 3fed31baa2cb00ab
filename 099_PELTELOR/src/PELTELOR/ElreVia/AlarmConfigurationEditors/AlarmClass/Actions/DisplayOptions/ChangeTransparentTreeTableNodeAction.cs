/*
 * Undoable toggle of the transparent flag in a display options row. The constructor reads the
 * currently stored flag as the old value. It accepts the new value only when it is a bool, and
 * only then enables undo/redo. Undo and Redo pass the old or new flag to one helper. The helper
 * writes it to the node's copy and to the stored options, then raises a change for the node.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.DisplayOptions
{

    internal sealed class ChangeTransparentTreeTableNodeAction : AbstractDisplayOptionsTreeTableNodeAction, IUndoableAction
    {
        #region Methods

        internal ChangeTransparentTreeTableNodeAction(DisplayOptionsTreeTableNode node,
            int iRow,
            int iCol,
            object value,
            IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(node, iRow, iCol, value, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // Retrieve old settings from model
            _bOldFlag = DisplayOptionsToStore.Transparent;

            // For any other value the old flag is still read, but _bNewFlag stays false and
            // undo/redo stays disabled. The action then only returns its editor position.
            if (value is bool)
            {
                _bNewFlag = (bool)value;
                _bUndoRedoPossible = true;
            }
        }
        #endregion

        #region IUndoableAction Members

        public string Description
        {
            get
            {
                return string.Format(
                    Strings.ChangeTransparentTreeTableNodeAction_Description, _bOldFlag, _bNewFlag);
            }
        }

        public object Undo()
        {
            return SetTransparentFlag(_bOldFlag);
        }

        public object Redo()
        {
            return SetTransparentFlag(_bNewFlag);
        }

        /// <summary>
        /// Reading the two properties may first create and attach missing display options. Then the
        /// same flag is written to both.
        /// </summary>
        private EditorPosition SetTransparentFlag(bool bTransparent)
        {
            if (_bUndoRedoPossible)
            {
                IDisplayOptions displayOptionsInNode = DisplayOptionsInNode;
                IDisplayOptions displayOptionsToBeStored = DisplayOptionsToStore;

                displayOptionsInNode.Transparent = bTransparent;
                displayOptionsToBeStored.Transparent = bTransparent;

                // Notifies the display options table model about this node once both copies hold
                // the new flag.
                _alarmClassObjectModel.DisplayOptionsTreeTableModel.RaiseChanged(_node);
            }

            return _editorPosition;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Read from the stored options, not from the node.
        /// </summary>
        private bool _bOldFlag;
        private bool _bNewFlag;

        #endregion

    }

}
