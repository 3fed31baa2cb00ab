// Part of the stand-in for the platform: the shown rows in order and the edit positions of cells in
// the tree table view (PELTELOR.ElreVia.Controls.Controls).
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public partial class TreeTableView
    {
        private readonly Dictionary<KeyValuePair<TreeTableViewNode, int>, long> _editPositionOffsets = new Dictionary<KeyValuePair<TreeTableViewNode, int>, long>();

        /// <summary>The position (offset and length, ControlPositionHelper.CombinePosition) in the cell's text
        /// that an edit of the cell starts at; the row is selected and shown.</summary>
        public void SetEditPositionOffset(TreeTableViewNode node, int nColumnIndex, long lPositionOffset, bool bSelect)
        {
            if (node == null)
            {
                // A null row clears the positions set before.
                _editPositionOffsets.Clear();
                return;
            }
            _editPositionOffsets[new KeyValuePair<TreeTableViewNode, int>(node, nColumnIndex)] = lPositionOffset;
            node.Selected = true;
            node.EnsureVisible(nColumnIndex);
        }

        /// <summary>The position set for the cell, or 0 (the start of its text).</summary>
        public long GetEditPositionOffset(TreeTableViewNode node, int nColumnIndex)
        {
            long lPositionOffset;
            return _editPositionOffsets.TryGetValue(new KeyValuePair<TreeTableViewNode, int>(node, nColumnIndex), out lPositionOffset) ? lPositionOffset : 0;
        }

        internal TreeTableViewNode NextShownNode(TreeTableViewNode node)
        {
            ListViewItem item = FindItem(node);
            if (item == null || item.Index + 1 >= _listView.Items.Count)
                return null;
            return (TreeTableViewNode)_listView.Items[item.Index + 1].Tag;
        }
    }

    public partial class TreeTableViewNode
    {
        /// <summary>Whether the row is shown (its parents are expanded).</summary>
        public bool Displayed
        {
            get { return View != null && View.FindItem(this) != null; }
        }

        /// <summary>The row shown below this one, or null.</summary>
        public TreeTableViewNode NextVisibleNode
        {
            get { return View == null ? null : View.NextShownNode(this); }
        }

        /// <summary>Starts the edit of the cell: the column editor's control opens over it.</summary>
        public void BeginEdit(int nColumnIndex)
        {
            View.BeginEditCell(this, nColumnIndex, '\0');
        }
    }
}
