// Part of the stand-in for the platform: a view that shows a tree table model, one row a node (the
// children indented below their parent) and one column a model column, with each cell's text from
// its column renderer. Built on a ListView in details mode (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public partial class TreeTableView : UserControl
    {
        private readonly ListView _listView = new ListView();
        private readonly TreeTableViewNodeCollection _nodes = new TreeTableViewNodeCollection();
        private readonly Dictionary<ITreeTableNode, TreeTableViewNode> _viewNodes = new Dictionary<ITreeTableNode, TreeTableViewNode>();
        private readonly HashSet<ITreeTableNode> _collapsed = new HashSet<ITreeTableNode>();
        private ITreeTableModel _model;
        private int _nUpdateCount;

        public TreeTableView()
        {
            _listView.Dock = DockStyle.Fill;
            _listView.View = View.Details;
            _listView.FullRowSelect = true;
            _listView.BorderStyle = BorderStyle.None;
            // The rows that Rebuild clears and selects again are no change of the selection.
            _listView.SelectedIndexChanged += (s, e) => { if (!_bRebuilding) SelectionChanged?.Invoke(this, EventArgs.Empty); };
            _listView.DoubleClick += (s, e) => OnDoubleClick(e);
            _listView.KeyDown += OnListViewKeyDown;
            // A row dragged with the mouse is a drag of the selected nodes.
            _listView.ItemDrag += (s, e) => OnNodeDrag(SelectedNodes.ToArray(), e.Button);
            // Drops land on the list: they are the tree table's (where it allows drops).
            _listView.DragEnter += (s, e) => OnDragEnter(e);
            _listView.DragOver += (s, e) => OnDragOver(e);
            _listView.DragDrop += (s, e) => OnDragDrop(e);
            _listView.DragLeave += (s, e) => OnDragLeave(e);
            // Mono's list leaves its header blank where it was laid out while hidden (columns made, rows filled, widths set):
            // its columns made again (made while hidden) and the list laid out again once shown.
            _listView.VisibleChanged += (s, e) => { if (_listView.Visible) { if (_bColumnsWhileHidden) RebuildColumns(); _listView.BeginUpdate(); _listView.EndUpdate(); } };
            Controls.Add(_listView);
            InitCells();
            Indent = 20;
            _nodes.Owner = this;
        }

        public event EventHandler SelectionChanged;

        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = _listView.AllowDrop = value; }
        }

        private bool _bRebuilding;

        public ITreeTableModel Model
        {
            get { return _model; }
            set
            {
                if (_model != null)
                {
                    _model.Changed -= OnModelNodeChanged;
                    _model.Inserted -= OnModelChanged;
                    _model.Removed -= OnModelChanged;
                    _model.StructureChanged -= OnModelStructureChanged;
                    _model.ColumnsChanged -= OnColumnsChanged;
                }
                _model = value;
                _collapsed.Clear();
                if (_model != null)
                {
                    _model.Changed += OnModelNodeChanged;
                    _model.Inserted += OnModelChanged;
                    _model.Removed += OnModelChanged;
                    _model.StructureChanged += OnModelStructureChanged;
                    _model.ColumnsChanged += OnColumnsChanged;
                }
                RebuildColumns();
                Rebuild();
            }
        }

        #region Look and behaviour

        public bool GridLines { get { return _listView.GridLines; } set { _listView.GridLines = value; } }
        public ColumnHeaderStyle HeaderStyle { get { return _listView.HeaderStyle; } set { _listView.HeaderStyle = value; } }
        public bool HideSelection { get { return _listView.HideSelection; } set { _listView.HideSelection = value; } }
        public bool MultiSelect { get { return _listView.MultiSelect; } set { _listView.MultiSelect = value; } }
        public bool Scrollable { get { return _listView.Scrollable; } set { _listView.Scrollable = value; } }
        /// <summary>Spaces of indentation per level, in pixels.</summary>
        public int Indent { get; set; }
        public bool ShowLines { get; set; }
        public bool ShowPlusMinus { get; set; }
        public bool ShowRootLines { get; set; }
        public bool ReadOnly { get; set; }
        public bool ImmediateEdit { get; set; }
        public bool OpenEditOnDblClk { get; set; }
        public bool ForceFocusOnClick { get; set; }
        public bool KeepColumnWidthsAdjusted { get; set; }
        public bool DoNotShrinkColumnsAutomatically { get; set; }
        public bool NoSearchStrings { get; set; }
        public bool ToggleOnDblClk { get; set; }

        #endregion

        #region Nodes

        /// <summary>The rows of the root nodes.</summary>
        public TreeTableViewNodeCollection Nodes
        {
            get
            {
                // An update defers the drawing only: the rows follow the nodes the model has gained or lost meanwhile.
                if (_bRebuildDeferred)
                {
                    int nUpdateCount = _nUpdateCount;
                    _nUpdateCount = 0;
                    Rebuild();
                    _nUpdateCount = nUpdateCount;
                }
                return _nodes;
            }
        }

        public IList<TreeTableViewNode> SelectedNodes
        {
            get { return _listView.SelectedItems.Cast<ListViewItem>().Select(i => (TreeTableViewNode)i.Tag).ToList(); }
        }

        /// <summary>The row of a model node, null if it is not shown.</summary>
        public TreeTableViewNode GetViewNode(ITreeTableNode modelNode)
        {
            TreeTableViewNode node;
            // An update defers the drawing only: a node the model has gained meanwhile has its view node.
            if (modelNode != null && _nUpdateCount > 0 && !_viewNodes.ContainsKey(modelNode))
            {
                int nUpdateCount = _nUpdateCount;
                _nUpdateCount = 0;
                Rebuild();
                _nUpdateCount = nUpdateCount;
            }
            return modelNode != null && _viewNodes.TryGetValue(modelNode, out node) ? node : null;
        }

        public ITreeTableNode GetModelNode(TreeTableViewNode viewNode)
        {
            return viewNode == null ? null : viewNode.ModelNode;
        }

        public void BeginUpdate()
        {
            _nUpdateCount++;
        }

        public void EndUpdate()
        {
            if (_nUpdateCount > 0 && --_nUpdateCount == 0)
                Rebuild();
        }

        #endregion

        private void OnModelChanged(object sender, TreeTableModelEventArgs e)
        {
            Rebuild();
        }

        /// <summary>The rows are made again at once, and once more after the model's handling where a node's structure changed: a
        /// model may tell of it before it fills the node again (so that a view lets go of its rows), and a view reads it as it draws.</summary>
        private void OnModelStructureChanged(object sender, TreeTableModelEventArgs e)
        {
            Rebuild();
            // Through the form: a view on a tab not shown yet has no window of its own.
            Form form = FindForm();
            if (e != null && e.Node != null && form != null && form.IsHandleCreated)
                form.BeginInvoke((MethodInvoker)(() => { if (!IsDisposed) Rebuild(); }));
        }

        /// <summary>A node's changed values repaint its row; the rows are made again only where its children changed.</summary>
        private void OnModelNodeChanged(object sender, TreeTableModelEventArgs e)
        {
            TreeTableViewNode node = e == null || e.Node == null || _nUpdateCount > 0 ? null : GetViewNode(e.Node);
            if (node == null || node.Nodes.Count != e.Node.ChildCount)
                Rebuild();
            else
                RefreshRow(node);
        }

        private void OnColumnsChanged(object sender, EventArgs e)
        {
            RebuildColumns();
            Rebuild();
        }

        private bool _bColumnsWhileHidden;

        private void RebuildColumns()
        {
            _bColumnsWhileHidden = !_listView.Visible;
            _listView.Columns.Clear();
            if (_model == null)
                return;
            for (int i = 0; i < _model.ColumnCount; i++)
                _listView.Columns.Add(_model.GetColumnName(i), 150, _model.GetColumnAlignment(i));
            AdjustColumnWidths();
        }

        /// <summary>Whether a rebuild was put off by an update.</summary>
        private bool _bRebuildDeferred;

        /// <summary>Shows the model's nodes again, keeping which nodes were collapsed, which were selected and which was focused.</summary>
        internal void Rebuild()
        {
            _bRebuildDeferred = _nUpdateCount > 0;
            if (_bRebuildDeferred)
                return;
            foreach (TreeTableViewNode node in _viewNodes.Values)
            {
                if (!node.Expanded)
                    _collapsed.Add(node.ModelNode);
                else
                    _collapsed.Remove(node.ModelNode);
            }
            HashSet<ITreeTableNode> selected = new HashSet<ITreeTableNode>(SelectedNodes.Select(n => n.ModelNode));
            ITreeTableNode focused = FocusedNode == null ? null : FocusedNode.ModelNode;
            _bRebuilding = true;
            try
            {
                _nodes.Clear();
                _viewNodes.Clear();
                _listView.BeginUpdate();
                _listView.Items.Clear();
                if (_model != null && _model.Sentinel != null)
                {
                    ITreeTableNode sentinel = _model.Sentinel;
                    for (int i = 0; i < sentinel.ChildCount; i++)
                        _nodes.Add(AddRow(null, sentinel.GetChild(i), true));
                }
                foreach (ListViewItem item in _listView.Items)
                {
                    item.Selected = selected.Contains(((TreeTableViewNode)item.Tag).ModelNode);
                    if (focused != null && ((TreeTableViewNode)item.Tag).ModelNode == focused)
                        item.Focused = true;
                }
                _listView.EndUpdate();
            }
            finally
            {
                _bRebuilding = false;
            }
            if (GrowsColumns)
                GrowColumns();
            else if (IsHandleCreated && _listView.Columns.Count > 1)
            {
                // The tree column shows its indented names whole (the columns are made 150 wide, too narrow for deep ones).
                AdjustColumnWidth(0, true, true);
                AdjustColumnWidths();
            }
            // A selected node that is gone (removed from the model, or hidden) changes the selection.
            if (_listView.SelectedItems.Count != selected.Count)
                SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private TreeTableViewNode AddRow(TreeTableViewNode parent, ITreeTableNode modelNode, bool bVisible)
        {
            TreeTableViewNode node = new TreeTableViewNode(this, parent, modelNode);
            if (_collapsed.Contains(modelNode))
                node.Expanded = false;
            _viewNodes[modelNode] = node;
            if (bVisible)
            {
                ListViewItem item = new ListViewItem { Tag = node };
                for (int i = 0; i < _model.ColumnCount; i++)
                {
                    string stText = CellText(node, i);
                    if (i == 0)
                        item.Text = s_stListPadding + new string(' ', node.Level * Math.Max(1, Indent / 5)) + stText;
                    else
                        item.SubItems.Add(stText);
                }
                _listView.Items.Add(item);
            }
            for (int i = 0; i < modelNode.ChildCount; i++)
                node.Nodes.Add(AddRow(node, modelNode.GetChild(i), bVisible && node.Expanded));
            return node;
        }

        /// <summary>Put before the first column's text in the list: the view draws the cells, and Mono's list takes a press in the first
        /// column for one on the row only left of where that text ends (right of it, a box selection of the rows, no drag of the row).</summary>
        private static readonly string s_stListPadding = new string('\u2003', 200);

        /// <summary>The cell's text on one line: Mono's list makes every row as high as the most lines of a first column's text.</summary>
        private string CellText(TreeTableViewNode node, int nColumnIndex)
        {
            ITreeTableViewRenderer renderer = _model.GetColumnRenderer(nColumnIndex);
            object value = renderer != null ? renderer.GetStringRepresentation(node, nColumnIndex) : node.ModelNode.GetValue(nColumnIndex);
            return value == null ? string.Empty : value.ToString().Replace("\r", " ").Replace("\n", " ");
        }
    }
}
