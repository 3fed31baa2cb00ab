// Part of the stand-in for the platform: a tree table view column whose cell value is the index of one
// of a fixed list of choices: its renderer (draws the choice's text) and editor (a drop-down list)
// (PELTELOR.ElreVia.Controls.Controls).
using System.Collections;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class FixedChoiceTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        private readonly ArrayList _items;

        public FixedChoiceTreeTableViewRenderer(ICollection items)
            : base(false)
        {
            _items = new ArrayList(items);
        }

        /// <summary>The text of the choice whose index the value is; empty for no choice.</summary>
        protected override string ConvertToString(object value)
        {
            if (value is int && (int)value >= 0 && (int)value < _items.Count)
                return _items[(int)value] == null ? string.Empty : _items[(int)value].ToString();
            return string.Empty;
        }
    }

    public class FixedChoiceTreeTableViewEditor : ITreeTableViewEditor
    {
        private readonly ArrayList _items;

        public FixedChoiceTreeTableViewEditor(ICollection items)
        {
            _items = new ArrayList(items);
        }

        public virtual Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (object item in _items)
                comboBox.Items.Add(item);
            object value = node.CellValues[nColumnIndex];
            if (value is int && (int)value >= 0 && (int)value < _items.Count)
                comboBox.SelectedIndex = (int)value;
            bEditComplete = false;
            return comboBox;
        }

        /// <summary>The index of the chosen item.</summary>
        public virtual object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return ((ComboBox)control).SelectedIndex;
        }

        public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return true;
        }
    }
}
