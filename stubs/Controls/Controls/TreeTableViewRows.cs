// Part of the stand-in for the platform: the rows of the tree table view by their number (as shown,
// from the top), its columns and their widths, and a row's neighbours (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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

        /// <summary>Shares the view's width among the columns in the proportions given, one a column (40, 60 or 2, 1, 1).</summary>
        public void DistributeColumnWidths(params int[] percentages)
        {
            int nWidth = ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            int nSum = Math.Max(1, percentages.Sum());
            for (int i = 0; i < percentages.Length && i < Columns.Count; i++)
                Columns[i].Width = Math.Max(0, nWidth * percentages[i] / nSum);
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

        private HashSet<ITreeTableNode> _storedExpanded;

        /// <summary>Right or '+' expands the focused row, Left or '-' collapses it.</summary>
        private void OnListViewKeyDown(object sender, KeyEventArgs e)
        {
            // Mono's list has marked the key handled where its code reads as a letter (its search by typed text),
            // so also F1 to F11 and the keypad's keys (codes 'a' to 'z'), which type no letter: F2 and '+'/'-' go on here.
            if (e.KeyCode >= Keys.NumPad1 && e.KeyCode <= Keys.F11)
                e.Handled = false;
            OnKeyDown(e);
            if (!e.Handled && EditOnKey(e))
                e.Handled = true;
            TreeTableViewNode node = _listView.FocusedItem == null ? null : (TreeTableViewNode)_listView.FocusedItem.Tag;
            if (e.Handled || node == null || node.Nodes.Count == 0)
                return;
            if ((e.KeyCode == Keys.Right || e.KeyCode == Keys.Add) && !node.Expanded)
                node.Expand();
            else if ((e.KeyCode == Keys.Left || e.KeyCode == Keys.Subtract) && node.Expanded)
                node.Collapse();
            else
                return;
            TreeTableViewNode shown = GetViewNode(node.ModelNode);
            if (shown != null)
            {
                shown.Selected = true;
                shown.Focus();
            }
            e.Handled = true;
        }

        /// <summary>The number of root rows; with bIncludeSubTrees the rows of all their descendants too.</summary>
        public int GetNodeCount(bool bIncludeSubTrees)
        {
            return TreeTableViewNode.CountNodes(Nodes, bIncludeSubTrees);
        }

        /// <summary>Remembers which nodes are expanded.</summary>
        public void StoreExpandedNodes()
        {
            _storedExpanded = new HashSet<ITreeTableNode>(_viewNodes.Values.Where(n => n.Expanded && n.Nodes.Count > 0).Select(n => n.ModelNode));
        }

        /// <summary>Expands again the nodes remembered by StoreExpandedNodes that are still shown.</summary>
        public void RestoreExpandedNodes()
        {
            if (_storedExpanded == null)
                return;
            foreach (ITreeTableNode modelNode in _storedExpanded)
            {
                TreeTableViewNode node = GetViewNode(modelNode);
                if (node != null)
                    node.Expanded = true;
            }
            _storedExpanded = null;
            Rebuild();
        }

        /// <summary>Shares the width of the view among the columns (the first column gets what the others leave).</summary>
        public void FitToControl(bool bOnlyGrow, bool bWithHeader)
        {
            int nCount = _listView.Columns.Count;
            if (nCount == 0)
                return;
            int nWidth = _listView.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            int nOthers = 0;
            for (int i = 1; i < nCount; i++)
                nOthers += _listView.Columns[i].Width;
            int nFirst = Math.Max(nWidth - nOthers, 50);
            if (!bOnlyGrow || nFirst > _listView.Columns[0].Width)
                _listView.Columns[0].Width = nFirst;
        }

        /// <summary>The same fitted to the view; with bAllColumns each column fits its texts and header, and the
        /// last one takes the width that they leave, again whenever the view's size changes.</summary>
        public void FitToControl(bool bOnlyGrow, bool bWithHeader, bool bAllColumns)
        {
            if (!bAllColumns)
            {
                FitToControl(bOnlyGrow, bWithHeader);
                return;
            }
            if (!_bFitAllColumns)
                SizeChanged += (s, e) => FitAllColumns();
            _bFitAllColumns = true;
            FitAllColumns();
        }

        private bool _bFitAllColumns;

        private void FitAllColumns()
        {
            int nCount = _listView.Columns.Count;
            if (nCount == 0 || _listView.Items.Count == 0)
                return;
            int nLeft = ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            for (int i = 0; i < nCount; i++)
            {
                AdjustColumnWidth(i, true);
                nLeft -= _listView.Columns[i].Width;
            }
            if (nLeft > 0)
                _listView.Columns[nCount - 1].Width += nLeft;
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
        /// <summary>The number of child rows; with bIncludeSubTrees the rows of all descendants.</summary>
        public int GetNodeCount(bool bIncludeSubTrees)
        {
            return CountNodes(Nodes, bIncludeSubTrees);
        }

        internal static int CountNodes(TreeTableViewNodeCollection nodes, bool bIncludeSubTrees)
        {
            int nCount = nodes.Count;
            if (bIncludeSubTrees)
            {
                foreach (TreeTableViewNode node in nodes)
                    nCount += CountNodes(node.Nodes, true);
            }
            return nCount;
        }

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
