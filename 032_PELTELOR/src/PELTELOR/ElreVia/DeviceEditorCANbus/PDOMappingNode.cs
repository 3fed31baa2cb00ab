/*
 * Holds a two-level tree for a tree table view: PDOs are root nodes, and their mapped objects are
 * child nodes, each wrapping one PDOITEM. The model adds and removes nodes and raises the matching
 * inserted, removed and changed events so the view follows. Each node keeps its children in a
 * plain list that the model edits directly. Cell values are read-only and are taken from the item,
 * column by column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// The PDO mapping tree of a remote device's PDO page: a PDO is a root node, its mapped objects
    /// are its children. Columns: name, index:subindex, bit length.
    /// </summary>
    public class PDOMappingNodeModel : TreeTableModel
    {
        /// <summary>
        /// The three columns are added in the same order that GetValue's cases 0, 1 and 2 answer
        /// them.
        /// </summary>
        public PDOMappingNodeModel(TreeTableView view)
        {
            AddColumn(Strings.TreetableColumnName, HorizontalAlignment.Left, MyPDOLabelTreeTableViewRenderer.NormalString, null, false);
            AddColumn(Strings.TreetableColumnIndexSubIndex, HorizontalAlignment.Left, MyPDOLabelTreeTableViewRenderer.NormalString, null, false);
            AddColumn(Strings.TreetableColumnBitLength, HorizontalAlignment.Right, MyPDOLabelTreeTableViewRenderer.NormalString, null, false);
        }

        public PDOMappingNode AddPDORootNode(PDOITEM item)
        {
            PDOMappingNode node = new PDOMappingNode(null, item);
            AddRootNode(node);
            return node;
        }

        public PDOMappingNode AddPDOChild(PDOITEM item, PDOMappingNode parent)
        {
            PDOMappingNode node = new PDOMappingNode(parent, item);
            parent.Children.Add(node);
            // The child is appended first, so its index is the last one: for a PDO that already
            // has two mapped objects, the new one is reported at index 2.
            RaiseInserted(new TreeTableModelEventArgs(parent, parent.Children.Count - 1, node));
            return node;
        }

        /// <summary>Removes a PDO (root) or a mapped object (child).</summary>
        public void RemoveNode(PDOMappingNode node)
        {
            PDOMappingNode parent = node.Parent as PDOMappingNode;
            // A node without a parent is a PDO and goes through the model's root-node removal. A
            // child that is not found in its parent's list is left alone, and no event is raised.
            if (parent == null)
            {
                RemoveRootNode(node);
                return;
            }
            int nIndex = parent.Children.IndexOf(node);
            if (nIndex >= 0)
            {
                parent.Children.RemoveAt(nIndex);
                // The event carries the index the child had before it was removed.
                RaiseRemoved(new TreeTableModelEventArgs(parent, nIndex, node));
            }
        }

        public void RaiseChanged(PDOMappingNode node)
        {
            // Root nodes have no parent node, so their index is looked up in the model's Sentinel.
            // The event itself still names a null parent.
            ITreeTableNode parent = node.Parent ?? Sentinel;
            RaiseChanged(new TreeTableModelEventArgs(node.Parent, parent.GetIndex(node), node));
        }
    }

    public class PDOMappingNode : ITreeTableNode
    {
        private readonly PDOMappingNode _parent;
        private readonly PDOITEM _item;
        internal readonly List<PDOMappingNode> Children = new List<PDOMappingNode>();

        public PDOMappingNode(PDOMappingNode parent, PDOITEM item)
        {
            _parent = parent;
            _item = item;
        }

        public PDOITEM ItemData
        {
            get { return _item; }
        }

        public int ChildCount { get { return Children.Count; } }

        public bool HasChildren { get { return Children.Count > 0; } }

        public ITreeTableNode Parent { get { return _parent; } }

        public ITreeTableNode GetChild(int nIndex) { return Children[nIndex]; }

        /// <summary>
        /// A node that is not a PDOMappingNode gives -1.
        /// </summary>
        public int GetIndex(ITreeTableNode node) { return Children.IndexOf(node as PDOMappingNode); }

        /// <summary>A PDO shows its name and communication index; a mapped object its name, index:subindex and bit length.</summary>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 0:
                    return _item.stName;
                case 1:
                    // A PDO shows only its index, for example 16#1A00. A mapped object with index
                    // 0x6000 and subindex 1 shows 16#6000:16#01.
                    if (_parent == null)
                        return string.Format("16#{0:X4}", _item.uiIndex);
                    return string.Format("16#{0:X4}:16#{1:X2}", _item.uiIndex, _item.usSubIndex);
                case 2:
                    // A PDO has no bit length, so its cell stays empty. Column numbers outside 0
                    // to 2 give null.
                    return _parent == null ? string.Empty : _item.uiLength.ToString();
            }
            return null;
        }

        public bool IsEditable(int nColumnIndex) { return false; }

        public void SetValue(int nColumnIndex, object value)
        {
            // Every column reports itself as not editable, and a direct call throws.
            throw new InvalidOperationException("The PDO mapping is changed through the page's buttons.");
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            // Swaps the two entries in place through a temporary. An index out of range throws
            // ArgumentOutOfRangeException.
            PDOMappingNode node = Children[nIndex1];
            Children[nIndex1] = Children[nIndex2];
            Children[nIndex2] = node;
        }
    }
}
