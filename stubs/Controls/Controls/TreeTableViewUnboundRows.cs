// Part of the stand-in for the platform: the rows that a tree table view shows without a model (made
// with new TreeTableViewNode(), their cell values given), and the renderers and editors set per column.
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public partial class TreeTableView
    {
        private readonly Dictionary<int, ITreeTableViewRenderer> _columnRenderers = new Dictionary<int, ITreeTableViewRenderer>();
        private readonly Dictionary<int, ITreeTableViewEditor> _columnEditors = new Dictionary<int, ITreeTableViewEditor>();
        private readonly HashSet<int> _editableColumns = new HashSet<int>();

        public void SetColumnRenderer(int nColumnIndex, ITreeTableViewRenderer renderer)
        {
            _columnRenderers[nColumnIndex] = renderer;
        }

        public void SetColumnEditor(int nColumnIndex, ITreeTableViewEditor editor)
        {
            _columnEditors[nColumnIndex] = editor;
        }

        public void SetColumnEditable(int nColumnIndex, bool bEditable)
        {
            if (bEditable)
                _editableColumns.Add(nColumnIndex);
            else
                _editableColumns.Remove(nColumnIndex);
        }

        /// <summary>Shows the row of its own at the end, one cell a column (the value's text).</summary>
        internal void AddUnboundRow(TreeTableViewNode node)
        {
            node.View = this;
            ListViewItem item = new ListViewItem { Tag = node };
            for (int i = 0; i < node.CellValues.Count; i++)
            {
                object value = node.CellValues[i];
                string stText = value == null ? string.Empty : value.ToString();
                if (i == 0)
                    item.Text = s_stListPadding + stText;
                else
                    item.SubItems.Add(stText);
            }
            _listView.Items.Add(item);
        }
    }
}
