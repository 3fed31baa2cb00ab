// Part of the stand-in for the platform: the model of a tree table view, its events and their
// arguments (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Collections;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public interface ITreeTableModel
    {
        /// <summary>The invisible node whose children are the root nodes.</summary>
        ITreeTableNode Sentinel { get; }
        int ColumnCount { get; }
        string GetColumnName(int nColumnIndex);
        HorizontalAlignment GetColumnAlignment(int nColumnIndex);
        ITreeTableViewRenderer GetColumnRenderer(int nColumnIndex);
        ITreeTableViewEditor GetColumnEditor(int nColumnIndex);
        bool IsColumnEditable(int nColumnIndex);
        void Sort(ITreeTableNode rootNode, bool bRecursive, IComparer comparer);
        void RaiseChanged(TreeTableModelEventArgs e);
        void RaiseInserted(TreeTableModelEventArgs e);
        void RaiseRemoved(TreeTableModelEventArgs e);
        void RaiseStructureChanged(TreeTableModelEventArgs e);
        void RaiseColumnsChanged();
        event TreeTableModelEventHandler Changed;
        event TreeTableModelEventHandler Inserted;
        event TreeTableModelEventHandler Removed;
        event TreeTableModelEventHandler StructureChanged;
        event EventHandler ColumnsChanged;
    }

    public delegate void TreeTableModelEventHandler(object sender, TreeTableModelEventArgs e);

    public class TreeTableModelEventArgs : EventArgs
    {
        /// <param name="parentNode">The parent of the node, null for a root node.</param>
        public TreeTableModelEventArgs(ITreeTableNode parentNode, int nIndex, ITreeTableNode node)
        {
            ParentNode = parentNode;
            Index = nIndex;
            Node = node;
        }

        /// <summary>The node (the child of ParentNode) the event is about.</summary>
        public ITreeTableNode Child
        {
            get { return Node; }
        }

        public ITreeTableNode ParentNode { get; private set; }

        /// <summary>The same as ParentNode.</summary>
        public ITreeTableNode Parent
        {
            get { return ParentNode; }
        }

        public int Index { get; private set; }
        public ITreeTableNode Node { get; private set; }

        /// <summary>The same as Index.</summary>
        public int ChildIndex
        {
            get { return Index; }
        }
    }
}
