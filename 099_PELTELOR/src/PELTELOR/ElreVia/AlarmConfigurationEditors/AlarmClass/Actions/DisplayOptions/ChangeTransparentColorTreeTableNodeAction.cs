/*
 * Undoable change of the transparent color in a display options row. The base constructor has
 * already derived the new color, and this constructor then reads the currently stored color as the
 * old one. Undo and Redo both pass a color to one helper. The helper writes it to the node's copy
 * and to the stored alarm class object, then tells the display options table model that the node
 * changed.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.DisplayOptions
{
    internal sealed class ChangeTransparentColorTreeTableNodeAction : AbstractColorTreeTableNodeAction, IUndoableAction
    {
        #region Methods

        internal ChangeTransparentColorTreeTableNodeAction(DisplayOptionsTreeTableNode node,
            int iRow,
            int iCol,
            object value,
            IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(node, iRow, iCol, value, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // Retrieve old settings from model
            _oldColor = DisplayOptionsToStore.TransparentColor;
        }
        #endregion

        #region IUndoableAction Members

        public string Description
        {
            get
            {
                // Either color may be null, and string.Format renders a null argument as an empty
                // string.
                return string.Format(
                    Strings.ChangeTransparentColorTreeTableNodeAction_Description, _oldColor, _newColor);
            }
        }

        public object Undo()
        {
            return SetTransparentColor(_oldColor);
        }

        public object Redo()
        {
            return SetTransparentColor(_newColor);
        }

        /// <summary>
        /// Writes to both copies so the table and the saved object hold the same color. The editor
        /// position is returned even when undo/redo is disabled.
        /// </summary>
        private EditorPosition SetTransparentColor(INullableColor color)
        {
            if (_bUndoRedoPossible)
            {
                IDisplayOptions displayOptionsInNode = DisplayOptionsInNode;
                IDisplayOptions displayOptionsToBeStored = DisplayOptionsToStore;

                displayOptionsInNode.TransparentColor = color;
                displayOptionsToBeStored.TransparentColor = color;

                // Raised only after both writes, so listeners see the finished change.
                _alarmClassObjectModel.DisplayOptionsTreeTableModel.RaiseChanged(_node);
            }

            return _editorPosition;
        }
        #endregion

    }

}
