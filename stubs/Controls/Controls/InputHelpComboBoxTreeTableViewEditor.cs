// Part of the stand-in for the platform: the tree table view editor of the controls library that edits a text
// in a combo box offering completions (each shown by its display text and standing for its value).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class InputHelpComboBoxTreeTableViewEditorData
    {
        public InputHelpComboBoxTreeTableViewEditorData(string stDisplayText, string stValue)
        {
            DisplayText = stDisplayText;
            Value = stValue;
        }

        public string DisplayText { get; private set; }

        /// <summary>The same as DisplayText.</summary>
        public string Text
        {
            get { return DisplayText; }
        }

        public string Value { get; private set; }

        public override string ToString()
        {
            return DisplayText ?? string.Empty;
        }
    }

    public class InputHelpComboBoxTreeTableViewEditor : ITreeTableViewEditor
    {
        private readonly List<InputHelpComboBoxTreeTableViewEditorData> _data;

        public InputHelpComboBoxTreeTableViewEditor(IEnumerable<InputHelpComboBoxTreeTableViewEditorData> autoCompleteData)
        {
            _data = new List<InputHelpComboBoxTreeTableViewEditorData>(autoCompleteData ?? new InputHelpComboBoxTreeTableViewEditorData[0]);
        }

        /// <summary>A combo box at the cell showing the value's display text (or the value); a typed first key replaces it.</summary>
        public virtual Control BeginEdit(object value, Rectangle bounds, Color backColor, Color foreColor, Font font, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            ComboBox cb = new ComboBox();
            cb.DropDownStyle = ComboBoxStyle.DropDown;
            cb.Bounds = bounds;
            cb.BackColor = backColor;
            cb.ForeColor = foreColor;
            if (font != null)
                cb.Font = font;
            cb.Items.AddRange(_data.ToArray());
            string stValue = value != null ? value.ToString() : string.Empty;
            InputHelpComboBoxTreeTableViewEditorData entry = _data.Find(d => d.Value == stValue);
            cb.Text = cImmediate != '\0' ? cImmediate.ToString() : (entry != null ? entry.DisplayText : stValue);
            bEditComplete = false;
            return cb;
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            object value = node != null && nColumnIndex < node.CellValues.Count ? node.CellValues[nColumnIndex] : null;
            return BeginEdit(value, Rectangle.Empty, SystemColors.Window, SystemColors.WindowText, null, nColumnIndex, cImmediate, ref bEditComplete);
        }

        /// <summary>The value of the completion whose display text was chosen or typed, else the text typed.</summary>
        public virtual object AcceptEdit(TreeTableViewNode node, Control control)
        {
            string stText = control.Text;
            InputHelpComboBoxTreeTableViewEditorData entry = _data.Find(d => d.DisplayText == stText);
            return entry != null ? entry.Value : stText;
        }

        public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }
    }
}
