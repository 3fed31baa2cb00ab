// Part of the stand-in for the platform: a cell whose text may be typed or picked from a drop-down: its
// renderer (the text; the width and further content that the property gives are kept with it) and its editor
// (an editable combo box showing nItems items, the text at most stMaxLength characters where that is a number)
// (PELTELOR.ElreVia.Controls.Controls).
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class DropDownEditableTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        public DropDownEditableTreeTableViewRenderer(bool bMultiLine, short nWidth, string stContent)
            : base(bMultiLine)
        {
            Width = nWidth;
            Content = stContent;
        }

        public short Width { get; private set; }

        public string Content { get; private set; }
    }

    public class DropDownEditableTreeTableViewEditor : ITreeTableViewEditor
    {
        private readonly short _nItems;
        private readonly string _stMaxLength;

        public DropDownEditableTreeTableViewEditor(short nItems, string stMaxLength)
        {
            _nItems = nItems;
            _stMaxLength = stMaxLength;
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
            if (_nItems > 0)
                comboBox.MaxDropDownItems = _nItems;
            int nMaxLength;
            if (int.TryParse(_stMaxLength, out nMaxLength) && nMaxLength > 0)
                comboBox.MaxLength = nMaxLength;
            object value = node.CellValues[nColumnIndex];
            comboBox.Text = cImmediate != '\0' ? cImmediate.ToString() : (value == null ? string.Empty : value.ToString());
            bEditComplete = false;
            return comboBox;
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return control.Text;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }
    }
}
