// Part of the stand-in for the platform: the rows of the tree table view by their number (as shown,
// from the top), its columns and their widths, and a row's neighbours (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public partial class TreeTableView
    {
        private bool _bColumnWidthHooked;

        /// <summary>The columns as shown; a column's Width can be set.</summary>
        public ListView.ColumnHeaderCollection Columns
        {
            get { return _listView.Columns; }
        }

        /// <summary>Raised when the user or the code changes the width of a column.</summary>
        public event EventHandler ColumnWidthChanged
        {
            add
            {
                if (!_bColumnWidthHooked)
                {
                    _listView.ColumnWidthChanged += (s, e) => _columnWidthChanged?.Invoke(this, EventArgs.Empty);
                    _bColumnWidthHooked = true;
                }
                _columnWidthChanged += value;
            }
            remove { _columnWidthChanged -= value; }
        }

        private EventHandler _columnWidthChanged;

        /// <summary>The number of rows shown (the nodes whose parents are all expanded).</summary>
        public int VisibleRowCount
        {
            get { return _listView.Items.Count; }
        }

        public TreeTableViewNode GetNodeAtRow(int nRow)
        {
            return nRow >= 0 && nRow < _listView.Items.Count ? (TreeTableViewNode)_listView.Items[nRow].Tag : null;
        }

        /// <summary>The row of a node, -1 if it is not shown.</summary>
        public int GetRowOfNode(TreeTableViewNode node)
        {
            ListViewItem item = node == null ? null : FindItem(node);
            return item == null ? -1 : item.Index;
        }

        /// <summary>The row and the column at the point of the view's client area; null and -1 where there is none.</summary>
        public TreeTableViewNode GetNodeAt(int x, int y, out int nColumnIndex)
        {
            Point point = _listView.PointToClient(PointToScreen(new Point(x, y)));
            ListViewHitTestInfo hit = _listView.HitTest(point);
            nColumnIndex = hit.Item != null && hit.SubItem != null ? hit.Item.SubItems.IndexOf(hit.SubItem) : -1;
            return hit.Item == null ? null : (TreeTableViewNode)hit.Item.Tag;
        }
    }

    public partial class TreeTableViewNode
    {
        /// <summary>The row below this one, or null at the end.</summary>
        public TreeTableViewNode NextNode
        {
            get
            {
                int nRow = View.GetRowOfNode(this);
                return nRow < 0 ? null : View.GetNodeAtRow(nRow + 1);
            }
        }

        /// <summary>The row above this one, or null at the top.</summary>
        public TreeTableViewNode PrevNode
        {
            get
            {
                int nRow = View.GetRowOfNode(this);
                return nRow <= 0 ? null : View.GetNodeAtRow(nRow - 1);
            }
        }
    }
}
