// Part of the stand-in for the platform: the plain tree table model that holds its columns and root
// nodes in memory, and AbstractTreeTableModel, the base of the parts' models, which hands every
// ITreeTableModel call to such a model, its UnderlyingModel (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class TreeTableModel : ITreeTableModel
    {
        private class Column
        {
            internal string Name;
            internal HorizontalAlignment Alignment;
            internal ITreeTableViewRenderer Renderer;
            internal ITreeTableViewEditor Editor;
            internal bool Editable;
        }

        /// <summary>The invisible parent of the root nodes.</summary>
        private class SentinelNode : ITreeTableNode
        {
            internal readonly List<ITreeTableNode> Roots = new List<ITreeTableNode>();

            public int ChildCount { get { return Roots.Count; } }
            public bool HasChildren { get { return Roots.Count > 0; } }
            public ITreeTableNode Parent { get { return null; } }
            public ITreeTableNode GetChild(int nIndex) { return Roots[nIndex]; }
            public int GetIndex(ITreeTableNode node) { return Roots.IndexOf(node); }
            public object GetValue(int nColumnIndex) { return null; }
            public bool IsEditable(int nColumnIndex) { return false; }
            public void SetValue(int nColumnIndex, object value) { throw new InvalidOperationException("The sentinel has no values."); }

            public void SwapChildren(int nIndex1, int nIndex2)
            {
                ITreeTableNode node = Roots[nIndex1];
                Roots[nIndex1] = Roots[nIndex2];
                Roots[nIndex2] = node;
            }
        }

        private readonly List<Column> _columns = new List<Column>();
        private readonly SentinelNode _sentinel = new SentinelNode();

        public virtual ITreeTableNode Sentinel
        {
            get { return _sentinel; }
        }

        #region Columns

        public int ColumnCount
        {
            get { return _columns.Count; }
        }

        /// <returns>The index of the new column.</returns>
        public int AddColumn(string stName, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, bool bEditable)
        {
            InsertColumn(_columns.Count, stName, alignment, renderer, editor, bEditable);
            return _columns.Count - 1;
        }

        /// <returns>The index of the new column; its cells are editable where it has an editor.</returns>
        public int AddColumn(string stName, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor)
        {
            return AddColumn(stName, alignment, renderer, editor, editor != null);
        }

        public void InsertColumn(int nIndex, string stName, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, bool bEditable)
        {
            _columns.Insert(nIndex, new Column { Name = stName, Alignment = alignment, Renderer = renderer, Editor = editor, Editable = bEditable });
            RaiseColumnsChanged();
        }

        public void RemoveColumn(int nIndex)
        {
            _columns.RemoveAt(nIndex);
            RaiseColumnsChanged();
        }

        public string GetColumnName(int nColumnIndex) { return _columns[nColumnIndex].Name; }
        public HorizontalAlignment GetColumnAlignment(int nColumnIndex) { return _columns[nColumnIndex].Alignment; }
        public ITreeTableViewRenderer GetColumnRenderer(int nColumnIndex) { return _columns[nColumnIndex].Renderer; }
        public ITreeTableViewEditor GetColumnEditor(int nColumnIndex) { return _columns[nColumnIndex].Editor; }
        public bool IsColumnEditable(int nColumnIndex) { return _columns[nColumnIndex].Editable; }

        #endregion

        #region Root nodes

        /// <returns>The index of the new root node.</returns>
        public int AddRootNode(ITreeTableNode node)
        {
            InsertRootNode(_sentinel.Roots.Count, node);
            return _sentinel.Roots.Count - 1;
        }

        public void InsertRootNode(int nIndex, ITreeTableNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            _sentinel.Roots.Insert(nIndex, node);
            RaiseInserted(new TreeTableModelEventArgs(null, nIndex, node));
        }

        public void RemoveRootNode(int nIndex)
        {
            ITreeTableNode node = _sentinel.Roots[nIndex];
            _sentinel.Roots.RemoveAt(nIndex);
            RaiseRemoved(new TreeTableModelEventArgs(null, nIndex, node));
        }

        public void RemoveRootNode(ITreeTableNode node)
        {
            int nIndex = _sentinel.Roots.IndexOf(node);
            if (nIndex >= 0)
                RemoveRootNode(nIndex);
        }

        public void ClearRootNodes()
        {
            _sentinel.Roots.Clear();
            RaiseStructureChanged(new TreeTableModelEventArgs(null, -1, null));
        }

        #endregion

        /// <summary>
        /// Sorts the children of rootNode (the root nodes when null) with the comparer, and their
        /// children too when bRecursive. Only the root nodes are held by this model: children of
        /// other nodes are sorted through their SwapChildren.
        /// </summary>
        public void Sort(ITreeTableNode rootNode, bool bRecursive, IComparer comparer)
        {
            ITreeTableNode parent = rootNode ?? _sentinel;
            // A selection sort made of SwapChildren calls, so that any node can be sorted.
            for (int i = 0; i < parent.ChildCount - 1; i++)
            {
                int nMin = i;
                for (int j = i + 1; j < parent.ChildCount; j++)
                {
                    if (comparer.Compare(parent.GetChild(j), parent.GetChild(nMin)) < 0)
                        nMin = j;
                }
                if (nMin != i)
                    parent.SwapChildren(i, nMin);
            }
            if (bRecursive)
            {
                for (int i = 0; i < parent.ChildCount; i++)
                {
                    if (parent.GetChild(i).HasChildren)
                        Sort(parent.GetChild(i), true, comparer);
                }
            }
            RaiseStructureChanged(new TreeTableModelEventArgs(rootNode, -1, null));
        }

        #region Events

        public virtual void RaiseChanged(TreeTableModelEventArgs e) { Changed?.Invoke(this, e); }
        public virtual void RaiseInserted(TreeTableModelEventArgs e) { Inserted?.Invoke(this, e); }
        public virtual void RaiseRemoved(TreeTableModelEventArgs e) { Removed?.Invoke(this, e); }
        public virtual void RaiseStructureChanged(TreeTableModelEventArgs e) { StructureChanged?.Invoke(this, e); }
        public virtual void RaiseColumnsChanged() { ColumnsChanged?.Invoke(this, EventArgs.Empty); }

        public event TreeTableModelEventHandler Changed;
        public event TreeTableModelEventHandler Inserted;
        public event TreeTableModelEventHandler Removed;
        public event TreeTableModelEventHandler StructureChanged;
        public event EventHandler ColumnsChanged;

        #endregion
    }

    public abstract class AbstractTreeTableModel : ITreeTableModel
    {
        private readonly TreeTableModel _underlyingModel = new TreeTableModel();

        protected AbstractTreeTableModel()
        {
        }

        /// <summary>The model that holds the columns and the root nodes.</summary>
        public TreeTableModel UnderlyingModel
        {
            get { return _underlyingModel; }
        }

        public virtual ITreeTableNode Sentinel { get { return _underlyingModel.Sentinel; } }
        public virtual int ColumnCount { get { return _underlyingModel.ColumnCount; } }
        public virtual string GetColumnName(int nColumnIndex) { return _underlyingModel.GetColumnName(nColumnIndex); }
        public virtual HorizontalAlignment GetColumnAlignment(int nColumnIndex) { return _underlyingModel.GetColumnAlignment(nColumnIndex); }
        public virtual ITreeTableViewRenderer GetColumnRenderer(int nColumnIndex) { return _underlyingModel.GetColumnRenderer(nColumnIndex); }
        public virtual ITreeTableViewEditor GetColumnEditor(int nColumnIndex) { return _underlyingModel.GetColumnEditor(nColumnIndex); }
        public virtual bool IsColumnEditable(int nColumnIndex) { return _underlyingModel.IsColumnEditable(nColumnIndex); }
        public virtual void Sort(ITreeTableNode rootNode, bool bRecursive, IComparer comparer) { _underlyingModel.Sort(rootNode, bRecursive, comparer); }
        public virtual void RaiseChanged(TreeTableModelEventArgs e) { _underlyingModel.RaiseChanged(e); }
        public virtual void RaiseInserted(TreeTableModelEventArgs e) { _underlyingModel.RaiseInserted(e); }
        public virtual void RaiseRemoved(TreeTableModelEventArgs e) { _underlyingModel.RaiseRemoved(e); }
        public virtual void RaiseStructureChanged(TreeTableModelEventArgs e) { _underlyingModel.RaiseStructureChanged(e); }
        public virtual void RaiseColumnsChanged() { _underlyingModel.RaiseColumnsChanged(); }

        public event TreeTableModelEventHandler Changed
        {
            add { _underlyingModel.Changed += value; }
            remove { _underlyingModel.Changed -= value; }
        }

        public event TreeTableModelEventHandler Inserted
        {
            add { _underlyingModel.Inserted += value; }
            remove { _underlyingModel.Inserted -= value; }
        }

        public event TreeTableModelEventHandler Removed
        {
            add { _underlyingModel.Removed += value; }
            remove { _underlyingModel.Removed -= value; }
        }

        public event TreeTableModelEventHandler StructureChanged
        {
            add { _underlyingModel.StructureChanged += value; }
            remove { _underlyingModel.StructureChanged -= value; }
        }

        public event EventHandler ColumnsChanged
        {
            add { _underlyingModel.ColumnsChanged += value; }
            remove { _underlyingModel.ColumnsChanged -= value; }
        }
    }
}
