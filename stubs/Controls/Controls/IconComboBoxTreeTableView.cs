// Part of the stand-in for the platform: a choice with an icon (text, icon and the caller's tag) and
// the tree table view editor that offers such choices in a drop-down list (PELTELOR.ElreVia.Controls.Controls).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class IconComboBoxItem
    {
        public IconComboBoxItem(string stText, Icon icon, object tag)
        {
            Text = stText;
            Icon = icon;
            Tag = tag;
        }

        public string Text { get; set; }

        public Icon Icon { get; set; }

        public object Tag { get; set; }

        public override string ToString()
        {
            return Text ?? string.Empty;
        }
    }

    public class IconComboBoxTreeTableViewEditor : ITreeTableViewEditor
    {
        private readonly List<IconComboBoxItem> _items;

        /// <summary>The choices offered; derived editors may replace them.</summary>
        protected readonly ComboBox _cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        public IconComboBoxTreeTableViewEditor(List<IconComboBoxItem> items)
        {
            _items = new List<IconComboBoxItem>(items);
            foreach (IconComboBoxItem item in _items)
                _cb.Items.Add(item);
        }

        /// <summary>The index of the item that shows the cell's value; -1 for none.</summary>
        public virtual int GetIndexToSelect(object value)
        {
            return _items.IndexOf(value as IconComboBoxItem);
        }

        public virtual Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (object item in _cb.Items)
                comboBox.Items.Add(item);
            comboBox.SelectedIndex = GetIndexToSelect(node.CellValues[nColumnIndex]);
            bEditComplete = false;
            return comboBox;
        }

        /// <summary>The tag of the chosen item; null for none.</summary>
        public virtual object AcceptEdit(TreeTableViewNode node, Control control)
        {
            IconComboBoxItem item = ((ComboBox)control).SelectedItem as IconComboBoxItem;
            return item == null ? null : item.Tag;
        }

        public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return true;
        }
    }
}
