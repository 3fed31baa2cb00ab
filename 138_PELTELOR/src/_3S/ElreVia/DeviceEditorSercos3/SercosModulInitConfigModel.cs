/*
 * Holds the rows of the init page for a TreeTableView. IDNNode carries one IDNITEM per row plus
 * its child rows, and the model follows child inserts and removals with the matching Raise call so
 * the view can redraw. Phases go in as root nodes and their IDNs as children. Edits reach only the
 * value cell, which writes straight into the row's IDNITEM, so the caller's item sees the change.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// The tree of the init page: one root row a phase, the phase's startup IDNs below it, in the
    /// order of their uiLine.
    /// </summary>
    internal class SercosModulInitConfigModel : AbstractTreeTableModel
    {
        private TreeTableView _view;
        private bool _bHideErrorColumns;

        public SercosModulInitConfigModel(TreeTableView view, bool bHideErrorColumns)
        {
            _view = view;
            _bHideErrorColumns = bHideErrorColumns;
            // Column order must match the COLUMN_ constants in IDNNode; the error columns come last.
            base.UnderlyingModel.AddColumn(strings.TreetableColumnIDN, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(strings.TreetableColumnName, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            // Only the value column passes true, the same cell that IDNNode.IsEditable allows.
            base.UnderlyingModel.AddColumn(strings.TreetableColumnValue, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
            // Hiding the error columns drops indexes 3 and 4 from the view only; IDNNode still
            // answers them.
            if (!bHideErrorColumns)
            {
                base.UnderlyingModel.AddColumn(strings.TreetableColumnAbortIfError, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
                base.UnderlyingModel.AddColumn(strings.TreetableColumnGotoIfError, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            }
        }

        public IDNNode AddIDNRootNode(IDNITEM item)
        {
            // A null parent makes this a phase row: GetValue shows its stName under the IDN
            // column, and IsEditable refuses every cell.
            IDNNode node = new IDNNode(item, null);
            base.UnderlyingModel.AddRootNode(node);
            return node;
        }

        public IDNNode AddIDNChild(IDNITEM item, IDNNode parent)
        {
            // Appends: nIndex equals ChildCount, e.g. 2 for a phase with two IDNs, so the new row
            // becomes index 2.
            return InsertIDNChild(parent.ChildCount, item, parent);
        }

        public IDNNode InsertIDNChild(int nIndex, IDNITEM item, IDNNode parent)
        {
            IDNNode child = new IDNNode(item, parent);
            // ArrayList.Insert accepts 0 to ChildCount and throws outside that range; the event
            // then reports the child's actual index, which is nIndex.
            parent.InsertChild(nIndex, child);
            RaiseInserted(new TreeTableModelEventArgs(parent, parent.GetIndex(child), child));
            return child;
        }

        public void RemoveNode(IDNNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (node.Parent != null)
            {
                IDNNode parent = (IDNNode)node.Parent;
                // The index is read before removal, because afterwards GetIndex returns -1 and the
                // view could not locate the removed row.
                int nIndex = parent.GetIndex(node);
                parent.RemoveChild(node);
                RaiseRemoved(new TreeTableModelEventArgs(parent, nIndex, node));
            }
            else
            {
                // Root rows are removed through the underlying model, with no event raised here.
                base.UnderlyingModel.RemoveRootNode(node);
            }
        }

        public void RaiseChanged(IDNNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            // A root node has no parent, so its index comes from the model's sentinel and the node
            // itself stands in as the event's parent.
            int nIndex = node.Parent != null ? node.Parent.GetIndex(node) : base.UnderlyingModel.Sentinel.GetIndex(node);
            RaiseChanged(new TreeTableModelEventArgs(node.Parent ?? node, nIndex, node));
        }

        /// <summary>Tells the view that the whole tree changed (after lines were renumbered).</summary>
        public void Invalidate()
        {
            RaiseStructureChanged(new TreeTableModelEventArgs(null, -1, null));
        }

        public bool HideErrorColumns
        {
            get { return _bHideErrorColumns; }
        }
    }

    /// <summary>A row of the init page's tree: a phase (no parent) or one of its startup IDNs.</summary>
    internal class IDNNode : ITreeTableNode
    {
        public const int COLUMN_IDN = 0;
        public const int COLUMN_NAME = 1;
        public const int COLUMN_VALUE = 2;
        public const int COLUMN_ABORTIFERROR = 3;
        public const int COLUMN_GOTOIFERROR = 4;

        private IDNITEM _item;
        private IDNNode _parent;
        private ArrayList _children = new ArrayList();

        public IDNNode(IDNITEM item, IDNNode parent)
        {
            _item = item;
            _parent = parent;
        }

        public IDNITEM ItemData
        {
            get { return _item; }
        }

        internal void InsertChild(int nIndex, IDNNode child)
        {
            // Re-parents the child, so a node built for one parent can be inserted under another.
            child._parent = this;
            _children.Insert(nIndex, child);
        }

        internal void RemoveChild(IDNNode child)
        {
            // Raises nothing; RemoveNode sends the event for the view.
            _children.Remove(child);
        }

        public object GetValue(int nColumnIndex)
        {
            if (_parent == null)
                return nColumnIndex == COLUMN_IDN ? _item.stName : string.Empty;
            switch (nColumnIndex)
            {
                case COLUMN_IDN:
                    return _item.EIDN.ToString();
                case COLUMN_NAME:
                    return _item.stName;
                case COLUMN_VALUE:
                    return _item.stValue;
                case COLUMN_ABORTIFERROR:
                    // Booleans show as True or False and the goto target in the current culture,
                    // unlike the invariant text the config helper stores.
                    return _item.bAbortIfError.ToString();
                case COLUMN_GOTOIFERROR:
                    return _item.iGotoIfError.ToString();
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return _parent != null && nColumnIndex == COLUMN_VALUE;
        }

        public void SetValue(int nColumnIndex, object value)
        {
            if (!IsEditable(nColumnIndex))
                throw new InvalidOperationException("This cell is read-only.");
            // A null value clears the cell to an empty string rather than storing null.
            _item.stValue = value != null ? value.ToString() : string.Empty;
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            // An index past the end gives null, which the page's loops check for.
            return nIndex >= 0 && nIndex < _children.Count ? (ITreeTableNode)_children[nIndex] : null;
        }

        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            // Swaps in place and raises no event, so the caller must notify the view, for instance
            // with Invalidate.
            object child = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = child;
        }

        public ITreeTableNode Parent
        {
            get { return _parent; }
        }
    }

    /// <summary>Orders the rows of a phase by their line.</summary>
    internal class ComparerNode : IComparer
    {
        public int Compare(object x, object y)
        {
            return ((IDNNode)x).ItemData.uiLine.CompareTo(((IDNNode)y).ItemData.uiLine);
        }
    }
}
