// Part of the stand-in for the platform: a row of a tree table view, shown for one node of its model
// (PELTELOR.ElreVia.Controls.Controls).
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public partial class TreeTableViewNode
    {
        private readonly TreeTableViewNodeCollection _nodes = new TreeTableViewNodeCollection();

        internal TreeTableViewNode(TreeTableView view, TreeTableViewNode parent, ITreeTableNode modelNode)
        {
            View = view;
            Parent = parent;
            ModelNode = modelNode;
            Expanded = true;
        }

        /// <summary>A row of its own, not shown for a model node: its cell values are what it is given
        /// (CellValues); it shows once it is added to a view's Nodes.</summary>
        public TreeTableViewNode()
        {
            Expanded = true;
        }

        private readonly List<object> _cellValues = new List<object>();

        /// <summary>The values read once for the drawing of the row (its renderers read them several times).</summary>
        internal IList<object> DrawnValues { get; set; }

        public TreeTableView View { get; internal set; }
        public TreeTableViewNode Parent { get; private set; }
        internal ITreeTableNode ModelNode { get; private set; }

        /// <summary>The child rows.</summary>
        public TreeTableViewNodeCollection Nodes
        {
            get { return _nodes; }
        }

        /// <summary>The values of the model node, one per column of the model.</summary>
        public IList<object> CellValues
        {
            get
            {
                if (ModelNode == null)
                    return _cellValues;
                if (DrawnValues != null)
                    return DrawnValues;
                int nColumns = View.Model == null ? 0 : View.Model.ColumnCount;
                object[] values = new object[nColumns];
                for (int i = 0; i < nColumns; i++)
                    values[i] = ModelNode.GetValue(i);
                return values;
            }
        }

        /// <summary>The row's position among its siblings (the top rows of the view for a top row).</summary>
        public int Index
        {
            get { return (Parent != null ? Parent.Nodes : View.Nodes).IndexOf(this); }
        }

        public int Level
        {
            get { return Parent == null ? 0 : Parent.Level + 1; }
        }

        public bool Expanded { get; internal set; }

        /// <summary>The row shown now for the row's model node (this row, unless the view rebuilt its rows since).</summary>
        private TreeTableViewNode Shown
        {
            get { return (ModelNode != null ? View.GetViewNode(ModelNode) : null) ?? this; }
        }

        /// <summary>Shows the child rows; AfterExpand tells of it (with the row as it is shown now).</summary>
        /// <summary>Ends the edit of the cell (bCancel: drops the edited value).</summary>
        public void EndEdit(int nColumnIndex, bool bCancel)
        {
            if (View != null && View.IsEditingCell(this, nColumnIndex))
                View.EndEditCell(bCancel);
        }

        /// <summary>Whether the cell is being edited in place.</summary>
        public bool IsEditing(int nColumnIndex)
        {
            return View != null && View.IsEditingCell(this, nColumnIndex);
        }

        public void Expand()
        {
            Expanded = true;
            // A row that the view has shown again since (an expand or collapse rebuilds the rows) expands its new row.
            Shown.Expanded = true;
            View.Rebuild();
            View.RaiseAfterExpand(View.GetViewNode(ModelNode) ?? this);
        }

        /// <summary>Expands the row and all rows below it.</summary>
        public void ExpandAll()
        {
            Expand();
            TreeTableViewNode shown = View.GetViewNode(ModelNode) ?? this;
            foreach (TreeTableViewNode child in shown.Nodes.ToArray())
                child.ExpandAll();
        }

        /// <summary>Whether the row is the focused one of a focused view; its focused cell is the first.</summary>
        public bool IsFocused(out int nColumnIndex)
        {
            nColumnIndex = 0;
            return View != null && View.ContainsFocus && Selected;
        }

        /// <summary>Takes the row (an unbound row) out of the rows of its parent.</summary>
        public void Remove()
        {
            TreeTableViewNodeCollection nodes = Parent != null ? Parent.Nodes : (View != null ? View.Nodes : null);
            if (nodes != null)
                nodes.Remove(this);
        }

        public void Collapse()
        {
            Expanded = false;
            Shown.Expanded = false;
            View.Rebuild();
            View.RaiseAfterCollapse(View.GetViewNode(ModelNode) ?? this);
        }

        public bool Selected
        {
            get { return View.SelectedNodes.Contains(this); }
            set
            {
                // A row that the view has shown again since (an expand rebuilds the rows) selects its new row.
                ListViewItem item = View.FindItem(this) ?? (ModelNode != null ? View.FindItem(View.GetViewNode(ModelNode)) : null);
                // With single selection the row replaces the selected one (Mono's list keeps both).
                // Mono's list reports no selection before its window exists (the platform's view keeps it):
                // in a dialog the list's window is made for it.
                if (item != null && value && item.ListView != null && !item.ListView.IsHandleCreated && item.ListView.FindForm() != null
                    && !(item.ListView.FindForm() is PELTELOR.ElreVia.Core.Views.IFrame))
                    item.ListView.Handle.ToString();
                if (item != null && value && !View.MultiSelect && item.ListView != null)
                    item.ListView.SelectedItems.Clear();
                if (item != null)
                    item.Selected = value;
            }
        }
    }
}
