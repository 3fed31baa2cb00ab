// Part of the stand-in for the platform: the editor of a cell whose value is one of a list of strings, a
// drop-down list that gives the chosen string (PELTELOR.ElreVia.Controls.Controls).
using System.Collections;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class StringChoiceTreeTableViewEditor : ITreeTableViewEditor
    {
        private readonly ArrayList _items;

        public StringChoiceTreeTableViewEditor(ICollection items)
        {
            _items = new ArrayList(items);
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (object item in _items)
                comboBox.Items.Add(item);
            object value = node.CellValues[nColumnIndex];
            comboBox.SelectedIndex = value == null ? -1 : _items.IndexOf(value.ToString());
            bEditComplete = false;
            return comboBox;
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            ComboBox comboBox = (ComboBox)control;
            return comboBox.SelectedItem == null ? string.Empty : comboBox.SelectedItem.ToString();
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return true;
        }
    }
}
