/*
 * Records an undoable change of the font name, size, style flags and color of one display options
 * row of an alarm class. The constructor takes the new font from the edited value and, only when
 * that value is usable, reads the current font from the stored display options. Undo and Redo then
 * write one of these two sets into both the node's display options and the alarm class object's,
 * and ask the display options tree table model to redraw the node. GetFontFlags turns a font's
 * style booleans into the stored flag value.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.DisplayOptions
{
    /// <summary>
    /// This {@link IUndoableAction} stores all data neccessary for changing
    /// a {@link DisplayOptionsTreeTableNode}.
    /// It updates the <code>AlarmClassObjectToModify</code>.
    /// </summary>
    sealed class ChangeFontTreeTableNodeAction
        : AbstractDisplayOptionsTreeTableNodeAction, IUndoableAction
    {
        /// <summary>
        /// The font as it was in the stored display options when the action was created, filled
        /// only when the new value was accepted.
        /// </summary>
        private string _stOldFontName;
        private float _fOldFontSize;
        private FontStyleFlags _oldFontStyleFlags;
        private Color _oldFontColor;

        /// <summary>
        /// The font to apply on Redo; a reset gives a null name, size 0, no style flags and black.
        /// </summary>
        private string _stNewFontName;
        private float _fNewFontSize;
        private FontStyleFlags _newFontStyleFlags;
        private Color _newFontColor;

        internal ChangeFontTreeTableNodeAction(DisplayOptionsTreeTableNode node, int iRow, int iCol, object value,
            IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
                : base(node, iRow, iCol, value, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // A null value resets the font. A ColorFont without a Font, or a value of any other
            // type, assigns nothing in this constructor.
            if (value == null)
            {   // font reset
                _stNewFontName = null;
                _fNewFontSize = 0;
                _newFontStyleFlags = 0;
                _newFontColor = Color.Black;
                _bUndoRedoPossible = true;
            }
            else if (value is ColorFont)
            {
                ColorFont colorFont = (ColorFont)value;
                Font newFont = colorFont.Font;
                if (newFont != null)
                {
                    _stNewFontName = newFont.Name;
                    // The size goes through Utils.FontSizePt2Px before it is stored, so Redo
                    // writes the converted size, while the old size is kept exactly as the display
                    // options hold it.
                    _fNewFontSize = Utils.FontSizePt2Px(newFont.Size);
                    _newFontStyleFlags = GetFontFlags(newFont);
                    _newFontColor = colorFont.Color;
                    _bUndoRedoPossible = true;
                }
            }
            // The old values are read only once the new value has been accepted; otherwise they
            // keep their default values.
            if (_bUndoRedoPossible)
            {
                IDisplayOptions displayOptionsInAlarmClassObject = DisplayOptionsToStore;
                _stOldFontName = displayOptionsInAlarmClassObject.FontName;
                _fOldFontSize = displayOptionsInAlarmClassObject.FontSize;
                _oldFontStyleFlags = displayOptionsInAlarmClassObject.Style;
                _oldFontColor = displayOptionsInAlarmClassObject.FontColor;
            }
        }

        public string Description
        {
            // String.Format shows a null font name, as after a reset, as an empty string.
            get { return String.Format(Strings.ChangeFontTreeTableNodeAction_Description, _stOldFontName, _stNewFontName); }
        }

        public object Undo()
        {
            // Each property is written to the node and to the stored object in pairs, so the table
            // and the saved alarm class show the same font; the editor position is returned even
            // when nothing was written.
            if (_bUndoRedoPossible)
            {   // both, the node and the observed alarm class object must be set.
                IDisplayOptions displayOptionsInNode = DisplayOptionsInNode;
                IDisplayOptions displayOptionsInAlarmClassObject = DisplayOptionsToStore;
                displayOptionsInNode.FontName = _stOldFontName;
                displayOptionsInAlarmClassObject.FontName = _stOldFontName;
                displayOptionsInNode.FontSize = _fOldFontSize;
                displayOptionsInAlarmClassObject.FontSize = _fOldFontSize;
                displayOptionsInNode.Style = _oldFontStyleFlags;
                displayOptionsInAlarmClassObject.Style = _oldFontStyleFlags;
                displayOptionsInNode.FontColor = _oldFontColor;
                displayOptionsInAlarmClassObject.FontColor = _oldFontColor;
                // notifies the display options table model that this node must be updated
                _alarmClassObjectModel.DisplayOptionsTreeTableModel.RaiseChanged(_node);
            }
            return _editorPosition;
        }

        public object Redo()
        {
            if (_bUndoRedoPossible)
            {   // both, the node and the observed alarm class object must be set
                IDisplayOptions displayOptionsInNode = DisplayOptionsInNode;
                IDisplayOptions displayOptionsInAlarmClassObject = DisplayOptionsToStore;
                displayOptionsInNode.FontName = _stNewFontName;
                displayOptionsInAlarmClassObject.FontName = _stNewFontName;
                displayOptionsInNode.FontSize = _fNewFontSize;
                displayOptionsInAlarmClassObject.FontSize = _fNewFontSize;
                displayOptionsInNode.Style = _newFontStyleFlags;
                displayOptionsInAlarmClassObject.Style = _newFontStyleFlags;
                displayOptionsInNode.FontColor = _newFontColor;
                displayOptionsInAlarmClassObject.FontColor = _newFontColor;
                // notifies the display options table model that this node must be updated
                _alarmClassObjectModel.DisplayOptionsTreeTableModel.RaiseChanged(_node);
            }
            return _editorPosition;
        }

        /// <summary>
        /// Sets one bit for each style the font has, gathered in a ushort and cast back to the
        /// flags type; a bold italic font gives Italic | Bold, and a plain font gives 0.
        /// </summary>
        private FontStyleFlags GetFontFlags(Font font)
        {
            ushort iFontStyle = 0;
            if (font.Italic)
            {
                iFontStyle |= (ushort)FontStyleFlags.Italic;
            }
            if (font.Bold)
            {
                iFontStyle |= (ushort)FontStyleFlags.Bold;
            }
            if (font.Underline)
            {
                iFontStyle |= (ushort)FontStyleFlags.Underline;
            }
            if (font.Strikeout)
            {
                iFontStyle |= (ushort)FontStyleFlags.Strikeout;
            }
            return (FontStyleFlags)iFontStyle;
        }
    }
}
