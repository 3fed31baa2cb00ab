// Part of the stand-in for the platform: more of the tree table view (PELTELOR.ElreVia.Controls.Controls):
// its node events, the selection, focus and expansion of its rows, a row's bounds, and nodes with tool tips.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class TreeTableViewNodeCollection : List<TreeTableViewNode>
    {
        /// <summary>The view whose top rows these are (null for the child rows of a node).</summary>
        internal TreeTableView Owner { get; set; }

        /// <summary>A row of its own (made without a model) added to a view's top rows shows there.</summary>
        public new void Add(TreeTableViewNode node)
        {
            base.Add(node);
            if (Owner != null && node != null && node.ModelNode == null)
                Owner.AddUnboundRow(node);
        }
    }

    /// <summary>A node that gives a tool tip for its cells.</summary>
    public interface ITreeTableNode2 : ITreeTableNode
    {
        string GetToolTipText(int nColumnIndex);
    }

    public enum CellBoundsPortion
    {
        All,
        Cell,
        Text,
        /// <summary>The trace editor's (part 143) name of Text.</summary>
        TextArea = Text,
        Data,
        /// <summary>The area that shows the cell's value.</summary>
        Value,
        /// <summary>The area of a control that edits the cell.</summary>
        EditControl,
        /// <summary>The area of the cell's content (without the tree lines of the first column).</summary>
        Content,
        /// <summary>Part 121's name of Content.</summary>
        CONTENT = Content,
        /// <summary>The area of the cell's label, its text and image.</summary>
        LabelTextImage,
        /// <summary>The whole row but the plus/minus sign of the tree.</summary>
        FullRowExceptPlusMinus,
        /// <summary>The same as Content.</summary>
        ContentBounds = Content,
        /// <summary>The data source editor's (part 151) names of Content.</summary>
        ContentArea = Content, PreferredContents = Content,
        Full = All, PrimaryText = Text, EditValue = Value, EditableArea = EditControl,
        /// <summary>The cell, where an editor control or a drawn button (an icon) is placed.</summary>
        Bounds = Cell, ButtonBounds = Cell,
        DrawingBounds = Cell, BackgroundBounds = Cell, EverythingLeftOfContent = Cell, Everything = All, Entire = All,
        /// <summary>The whole cell (parts 063, 143).</summary>
        EntireCell = Cell,
        /// <summary>Part 041's name of EditControl.</summary>
        Editor = EditControl,
        /// <summary>Part 140's names: the whole text, and the cell's content without the tree lines.</summary>
        AllText = Text, CellWithoutLines = Content,
        /// <summary>The same as Content: the cell without the tree's expansion signs (part 049).</summary>
        ExcludingExpansionSupport = Content,
        /// <summary>The library manager compare's (part 083) name of Content.</summary>
        Internal = Content,
        /// <summary>The alarm editors' (part 099) names: the content, the editing control, the value shown.</summary>
        ContentContainingBounds = Content, ContentBox = Content, Editing = EditControl, VisibleValue = Value,
        /// <summary>PLCopenXML's (part 002) names: the check box and icon at the start of the cell, the indented content.</summary>
        Icon = Content, Indented = Content,
        GraphicArea,
        Item,
        LabelArea,
        TextBounds,
        /// <summary>The symbol configuration editor's (part 024) names: the whole cell, the area that takes the clicks, the content.</summary>
        Whole = Cell, HitArea = Cell, CellContent = Content,
        /// <summary>The CANopen bus editor's (part 032) names: the cell's content, the area that an editor control takes.</summary>
        Inner = Content, Editable = EditControl,
        /// <summary>The property view's (part 046) names: the whole cell, the value column's part of it.</summary>
        CompleteCell = Cell, ValueColumn = Value
    }

    public class TreeTableViewEventArgs : EventArgs
    {
        public TreeTableViewEventArgs(TreeTableViewNode node) { Node = node; }
        public TreeTableViewNode Node { get; private set; }
    }

    public delegate void TreeTableViewEventHandler(object sender, TreeTableViewEventArgs e);

    public class TreeTableViewEditEventArgs : TreeTableViewEventArgs
    {
        public TreeTableViewEditEventArgs(TreeTableViewNode node, int nColumnIndex) : base(node) { ColumnIndex = nColumnIndex; }
        public int ColumnIndex { get; private set; }
        public bool Cancel { get; set; }
        /// <summary>The value that the edit gives the cell.</summary>
        public object Value { get; set; }
    }

    public delegate void TreeTableViewEditEventHandler(object sender, TreeTableViewEditEventArgs e);

    public class TreeTableViewDragEventArgs : EventArgs
    {
        public TreeTableViewDragEventArgs(TreeTableViewNode[] nodes, MouseButtons button) { Nodes = nodes; Button = button; }
        public TreeTableViewNode[] Nodes { get; private set; }
        public MouseButtons Button { get; private set; }
    }

    public delegate void TreeTableViewDragEventHandler(object sender, TreeTableViewDragEventArgs e);

    public partial class TreeTableView
    {
        public event TreeTableViewEventHandler AfterExpand;
        public event TreeTableViewEventHandler AfterCollapse;
        public event TreeTableViewEditEventHandler BeforeEdit;
        /// <summary>Raised when an edit of a cell ends, before its value is taken (Cancel refuses it).</summary>
        public event TreeTableViewEditEventHandler AfterEdit;
        /// <summary>Raised after the value of an edit was given to the model.</summary>
        public event TreeTableViewEditEventHandler AfterEditAccepted;
        /// <summary>Raised when an edit is ended without taking its value (Escape, or the edit's Cancel in AfterEdit).</summary>
        public event TreeTableViewEditEventHandler AfterEditCancelled;

        /// <summary>The renderer of the model's column.</summary>
        public ITreeTableViewRenderer GetColumnRenderer(int nColumnIndex)
        {
            return Model != null ? Model.GetColumnRenderer(nColumnIndex) : null;
        }

        /// <summary>The icons of the rows.</summary>
        public ImageList SmallImageList
        {
            get { return _listView.SmallImageList; }
            set { _listView.SmallImageList = value; }
        }

        /// <summary>Fits the column's width to its texts (bWithHeader: to the header's too).</summary>
        public void AdjustColumnWidth(int nColumnIndex, bool bWithHeader)
        {
            AdjustColumnWidth(nColumnIndex, bWithHeader, false);
        }

        /// <summary>The same; with bOnlyGrow a column already as wide keeps its width.</summary>
        private void AdjustColumnWidth(int nColumnIndex, bool bWithHeader, bool bOnlyGrow)
        {
            if (nColumnIndex < 0 || nColumnIndex >= _listView.Columns.Count || _listView.Items.Count == 0)
                return;
            // The cells' texts as drawn (the first column's right of its row's indentation; a cell of a renderer as wide
            // as it asks, its icon too), and the header's text.
            ITreeTableViewRenderer renderer = GetColumnRenderer(nColumnIndex);
            int nWidth;
            using (Graphics g = CreateGraphics())
                nWidth = _listView.Items.Cast<ListViewItem>().Max(item => (renderer != null && item.Tag is TreeTableViewNode
                    ? renderer.GetPreferredWidth((TreeTableViewNode)item.Tag, nColumnIndex, g)
                    : TextRenderer.MeasureText(nColumnIndex < item.SubItems.Count ? item.SubItems[nColumnIndex].Text.Substring(nColumnIndex == 0 ? s_stListPadding.Length : 0) : string.Empty, Font).Width)
                    + (nColumnIndex == 0 && item.Tag is TreeTableViewNode ? ContentOffset((TreeTableViewNode)item.Tag) : 0));
            if (bWithHeader)
                nWidth = Math.Max(nWidth, TextRenderer.MeasureText(_listView.Columns[nColumnIndex].Text, Font).Width);
            if (!bOnlyGrow || nWidth + 8 > _listView.Columns[nColumnIndex].Width)
                _listView.Columns[nColumnIndex].Width = nWidth + 8;
        }

        /// <summary>Whether the columns grow to fit their texts and headers (they never shrink): with DoNotShrinkColumnsAutomatically,
        /// where the header shows (Mono's list scrolls no column wider than itself without one: there a renderer trims its text),
        /// once the view has its handle (measuring makes none: one made early changes the order its parents are set up in).</summary>
        private bool GrowsColumns
        {
            get { return DoNotShrinkColumnsAutomatically && HeaderStyle != ColumnHeaderStyle.None && IsHandleCreated; }
        }

        private void GrowColumns()
        {
            for (int i = 0; i < _listView.Columns.Count; i++)
                AdjustColumnWidth(i, true, true);
            AdjustColumnWidths();
        }
        public event TreeTableViewDragEventHandler NodeDrag;
        public new event EventHandler Scroll;

        internal void RaiseAfterExpand(TreeTableViewNode node) { AfterExpand?.Invoke(this, new TreeTableViewEventArgs(node)); }
        internal void RaiseAfterCollapse(TreeTableViewNode node) { AfterCollapse?.Invoke(this, new TreeTableViewEventArgs(node)); }

        /// <summary>Asks BeforeEdit whether the cell may be edited.</summary>
        protected bool OnBeforeEdit(TreeTableViewNode node, int nColumnIndex)
        {
            TreeTableViewEditEventArgs e = new TreeTableViewEditEventArgs(node, nColumnIndex);
            BeforeEdit?.Invoke(this, e);
            return !e.Cancel;
        }

        protected void OnNodeDrag(TreeTableViewNode[] nodes, MouseButtons button) { NodeDrag?.Invoke(this, new TreeTableViewDragEventArgs(nodes, button)); }
        protected void OnScroll() { Scroll?.Invoke(this, EventArgs.Empty); }

        internal ListViewItem FindItem(TreeTableViewNode node)
        {
            return _listView.Items.Cast<ListViewItem>().FirstOrDefault(item => item.Tag == node);
        }

        /// <summary>The first row shown; null when the view is empty.</summary>
        public TreeTableViewNode TopNode
        {
            get { return _listView.TopItem == null ? null : (TreeTableViewNode)_listView.TopItem.Tag; }
            set
            {
                ListViewItem item = value == null ? null : FindItem(value);
                if (item != null)
                    _listView.TopItem = item;
            }
        }

        public TreeTableViewNode FocusedNode
        {
            get { return _listView.FocusedItem == null ? null : (TreeTableViewNode)_listView.FocusedItem.Tag; }
        }

        private int _nPressedColumn = -1;

        /// <summary>The focused row, and its focused column: the one pressed last with any button (-1 before one was),
        /// so that a command of a menu over the view or of its context menu reads the cell it was opened on.</summary>
        public TreeTableViewNode GetFocusedNode(out int nColumnIndex)
        {
            TreeTableViewNode node = FocusedNode;
            nColumnIndex = node != null ? _nPressedColumn : -1;
            return node;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Point point = _listView.PointToClient(PointToScreen(e.Location));
            ListViewItem item = _listView.GetItemAt(point.X, point.Y);
            if (item != null)
                _nPressedColumn = ColumnAt((TreeTableViewNode)item.Tag, point.X);
            base.OnMouseDown(e);
        }

        /// <summary>The row at the point of the view's client area, or null.</summary>
        public TreeTableViewNode GetNodeAt(int x, int y)
        {
            Point point = _listView.PointToClient(PointToScreen(new Point(x, y)));
            ListViewItem item = _listView.GetItemAt(point.X, point.Y);
            return item == null ? null : (TreeTableViewNode)item.Tag;
        }

        public void DeselectAll()
        {
            _listView.SelectedItems.Clear();
        }

        public void ExpandAll()
        {
            // The rows are made again only where a node was collapsed: the list may be selecting one of them (a click, a key).
            if (SetExpandedAll(Nodes, true))
                Rebuild();
        }

        public void CollapseAll()
        {
            SetExpandedAll(Nodes, false);
            Rebuild();
        }

        internal static bool SetExpandedAll(IEnumerable<TreeTableViewNode> nodes, bool bExpanded)
        {
            bool bChanged = false;
            foreach (TreeTableViewNode node in nodes)
            {
                bChanged |= node.Expanded != bExpanded;
                node.Expanded = bExpanded;
                bChanged |= SetExpandedAll(node.Nodes, bExpanded);
            }
            return bChanged;
        }
    }

    public partial class TreeTableViewNode
    {
        private ListViewItem Item
        {
            get { return View.FindItem(this); }
        }

        /// <summary>Shows the row and scrolls to it (a row is shown whole, whatever the column).</summary>
        public void EnsureVisible(int nColumnIndex)
        {
            EnsureVisible();
        }

        /// <summary>Expands the parents, so that the row is shown, and scrolls to it.</summary>
        public void EnsureVisible()
        {
            bool bChanged = false;
            for (TreeTableViewNode parent = Parent; parent != null; parent = parent.Parent)
            {
                if (!parent.Expanded)
                {
                    parent.Expanded = true;
                    bChanged = true;
                }
            }
            if (bChanged)
                View.Rebuild();
            ListViewItem item = View.GetViewNode(ModelNode) == null ? null : View.GetViewNode(ModelNode).Item;
            if (item != null)
                item.EnsureVisible();
        }

        public void Toggle()
        {
            if (Expanded)
                Collapse();
            else
                Expand();
        }

        public void CollapseAll()
        {
            TreeTableView.SetExpandedAll(new[] { this }, false);
            View.Rebuild();
        }

        public bool Focused
        {
            get { ListViewItem item = Item; return item != null && item.Focused; }
        }

        public void Focus()
        {
            ListViewItem item = Item;
            if (item != null)
                item.Focused = true;
        }

        /// <summary>Focuses the row (a row has one focus, whatever the column).</summary>
        public void Focus(int nColumnIndex)
        {
            Focus();
        }

        /// <summary>The cell in the view's coordinates (in the first column right of the row's indentation).</summary>
        public Rectangle GetBounds(int nColumnIndex, CellBoundsPortion portion)
        {
            return View.CellBounds(this, nColumnIndex, portion);
        }
    }
}
