/*
 * IOLinkNode.cs
 *
 * Base class for the IOLinkNodes. (VariableNode and ProcessDataNode)
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    /// <summary>
    /// Abstract class that every node needs to derive from. These nodes can be added to the TreeTableView.
    /// </summary>
    abstract class IOLinkNode : ITreeTableNode
    {
        /// <summary>
        /// Null for a root node; derived classes set it.
        /// </summary>
        protected IOLinkNode parent;

        /// <summary>
        /// Child nodes in the order they were added. GetIndex and GetChild read positions from this
        /// list.
        /// </summary>
        public ArrayList children = new ArrayList();

        /// <summary>
        /// Gets the Data of a Column of this Node. This is used for displaying and editing.
        /// </summary>
        /// <param name="nColumnIndex">Index of the Column</param>
        /// <returns>Data (ex. name as string)</returns>
        public virtual object GetValue(int nColumnIndex)
        {
            // A base node shows an empty cell in every column.
            return "";
        }

        /// <summary>
        /// Sets a value in a Column of this Node. This is used for editing.
        /// </summary>
        /// <param name="nColumnIndex">Index of the Column</param>
        /// <param name="value">Data to apply</param>
        public virtual void SetValue(int nColumnIndex, object value)
        {
            // Every cell is read-only unless a derived class overrides this; IsEditable returns
            // false to match.
            throw new InvalidOperationException("This cell is read-only.");
        }

        /// <summary>
        /// Is used to determine if this Column is edititable
        /// </summary>
        /// <param name="nColumnIndex"></param>
        /// <returns>Determination</returns>
        public virtual bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Determines if this node has Chidren.
        /// </summary>
        public bool HasChildren
        {
            get { return ChildCount > 0; }
        }

        /// <summary>
        /// Get the count of Childnode that are attached to this Node
        /// </summary>
        public int ChildCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// Gets an Index of this Node
        /// </summary>
        /// <param name="node">Node from what to get the index</param>
        /// <returns>The calculated index (children.IndexOf(node))</returns>
        public int GetIndex(ITreeTableNode node)
        {
            // Returns -1 when node is not a child of this node.
            return children.IndexOf(node);
        }

        /// <summary>
        /// Swaps two Nodes in Children List.
        /// </summary>
        /// <param name="nIndex1">Node of First Index to Swap</param>
        /// <param name="nIndex2">Node of Second Index to Swap</param>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            // dummy, Children not swappable
        }

        /// <summary>
        /// Gets the Interface type from a Child from Index
        /// </summary>
        /// <param name="nIndex">index of the child</param>
        /// <returns>Gets an ITreeTableNode from children.</returns>
        public ITreeTableNode GetChild(int nIndex)
        {
            // An index past the end gives null. A negative index is not caught here and makes
            // ArrayList throw ArgumentOutOfRangeException.
            if(nIndex < children.Count)
            {
                return (ITreeTableNode)children[nIndex];
            }
            return null;
        }

        // Gets the parent of this Node
        public ITreeTableNode Parent
        {
            get { return parent; }
        }

    }
}
