using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    #region class RemoteDeviceSDOSelectModel

    /// <summary>
    /// This class represents the actual model in the tree-table view.
    /// </summary>
    class RemoteDeviceSDOSelectModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="view">The tree-table view this model is going to be installed in.</param>
        public RemoteDeviceSDOSelectModel(TreeTableView view)
        {
            // The columns are added in the order of the COLUMN_ constants in SDOSelectNode, which
            // GetValue switches on. Reordering one without the other puts values under the wrong
            // header.
            _view = view;

            // create the tree-table columns
            UnderlyingModel.AddColumn(Strings.TreetableColumnIndexSubIndex, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // no
            UnderlyingModel.AddColumn(Strings.TreetableColumnName, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // Name
            UnderlyingModel.AddColumn(Strings.TreetableColumnAccessType, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // Flags
            UnderlyingModel.AddColumn(Strings.TreetableColumnType, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // DataType
            UnderlyingModel.AddColumn(Strings.TreetableColumnDefault, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // Default
        }

        /// <summary>
        /// The node is built with no parent, so it becomes its own root and is registered with the
        /// underlying model as a top-level row.
        /// </summary>
        public SDOSelectNode AddSDORootNode(SDO item)
        {
            SDOSelectNode node = null;
            node = new SDOSelectNode(item, this, null);
            UnderlyingModel.AddRootNode(node); 
            return node;
        }

        public SDOSelectNode AddSDOChild(SDO item, SDOSelectNode parent)
        {
            SDOSelectNode node = new SDOSelectNode(item, this, parent);

            // The SDOSelectNode constructor has already appended the node to parent's child list,
            // so this is its position there, the last one. parent must not be null.
            int childIndex = parent.GetIndex(node);

            // Child rows are not added to the underlying model directly; this event is what makes
            // the view show them.
            RaiseInserted(new TreeTableModelEventArgs(parent, childIndex, node));
            return node;
        }

        /// <summary>
        /// The view this model is laid out upon.
        /// </summary>
        public TreeTableView View
        {
            get
            {
                return _view;
            }
        }

        private TreeTableView _view;
    }

    #endregion

    #region class SDOSelectNode

    /// <summary>
    /// This class represents one node in the tree-table view.
    /// </summary>
    class SDOSelectNode : ITreeTableNode
    {
        /// <summary>
        /// Column positions, in the order the model constructor adds the columns.
        /// </summary>
        private const int COLUMN_INDEX = 0;
        private const int COLUMN_NAME = 1;
        private const int COLUMN_FLAGS = 2;
        private const int COLUMN_TYPE = 3;
        private const int COLUMN_DEFAULT = 4;

        /// <summary>
        /// Type item.
        /// </summary>
        private SDO _node;

        public SDO ItemData
        {
            get { return _node; }
        }

        /// <summary>
        /// Reference to the model which in turn contains a reference to the tree-table view.
	    /// If we need to inform the user about a modification we can use the reference of this model to the tree-table view to do so.
        /// </summary>
        private RemoteDeviceSDOSelectModel _model;

        //
        // The following declarations are required because our example is a tree structure. Note that root and parent
        // are null if the item is a root item.
        //
        private SDOSelectNode _root;
        private SDOSelectNode _parent;
        private ArrayList _children = new ArrayList();
        
        /// <summary>
        /// Creating a node with a parent appends it to that parent's child list at once. There is
        /// no separate add step, and nothing in this class removes it again.
        /// </summary>
        public SDOSelectNode(SDO item, RemoteDeviceSDOSelectModel model, SDOSelectNode parent)
        {
            if (parent == null)
            {
                // parent == null means we are a root item
                _root = this;
            }
            else
            {
                // parent != null means we are a child item
                parent._children.Add(this);
            }

            _node = item;
            _model = model;
            _parent = parent;
        }

        #region ITreeTableNode implementation

        /// <summary>
        /// Return the value of column <see cref="nColumnIndex"/> which belongs to this item.
        /// </summary>
        /// <param name="nColumnIndex">The column index for which the value is requested.</param>
        /// <returns>The node's value for the asked column.</returns>
        public object GetValue(int nColumnIndex)
        {
            IConverterToIEC lanConverter = SystemInstances.LanguageModelMgr.GetConverterToIEC(
                    true, 
                    true,
                    DisplayMode.RootLanguage);

            switch (nColumnIndex)
            {
                case COLUMN_INDEX: // we show the item's index and subindex for this column
                    // An entry with index 0 shows its name in the index column instead of a
                    // number.
                    if (_node.uiIndex == 0)
                    {
                        return _node.sName;
                    }
                    else if (_node.usSubIndex == 0 && _parent == null)
                    {
                        // A top-level entry with subindex 0 shows its index in hex. With children,
                        // the subindexes appear on the child rows. Without children, ":16#00" is
                        // appended so the row still reads as index and subindex.
                        string sValue = lanConverter.GetInteger(_node.uiIndex, TypeClass.T_HEX);
                        if (HasChildren)
                            return sValue;
                        else
                            return sValue + ":16#" + "00";
                    }
                    else
                    {
                        // Subindex rows show only ":" and the subindex, since the parent row above
                        // already shows the index.
                        return ":" + lanConverter.GetInteger(_node.usSubIndex, TypeClass.T_ANYINT);
                    }

                case COLUMN_NAME: // we show the item's name for this column
                    return _node.sName;

                case COLUMN_FLAGS: // we show the item's access type for this column
                    // Entries without a data type leave the access-type cell blank.
                    if (String.IsNullOrEmpty(_node.sDataType))
                        return string.Empty;
                    return _node.sAccessType;

                case COLUMN_TYPE: // we show the type of the data
                    return _node.sDataType;
                                        
                case COLUMN_DEFAULT: // we show the item's default value for this column
                    return _node.sDefault;

                default:
                    // Only the five columns added by the model exist.
                    throw new System.ArgumentOutOfRangeException("nColumnIndex");
            }
        }
        
        /// <summary>
        /// Define what happens if the value of nColumnIndex is changed.
        /// </summary>
        /// <param name="nColumnIndex">The column index on the tree-table view.</param>
        /// <param name="value">The new value.</param>
        public void SetValue(int nColumnIndex, object value)
        {
            // IsEditable is always false, so the view is not expected to call this. A call throws
            // rather than changing the entry.
            throw new System.InvalidOperationException("This cell is read-only.");
        }
        
        /// <summary>
        /// Return the index of child node <see cref="node"/> in the list of children of this node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns>The index of node in this node's list of children.</returns>
        public int GetIndex(ITreeTableNode node)
        {
            // ArrayList.IndexOf returns -1 if node is not a child of this node.
            return _children.IndexOf(node);
        }

        /// <summary>
        /// Swap the children on index <see cref="nIndex1"/> with the child on index <see cref="nIndex2"/>.
        /// </summary>
        /// <param name="nIndex1">One index.</param>
        /// <param name="nIndex2">The other index.</param>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        /// <summary>
        /// Return the child with index <see cref="nIndex"/>.
        /// </summary>
        /// <param name="nIndex">The index of the child we want to retrieve.</param>
        /// <returns>The child on index nIndex. If nIndex is out of bounds the return value is null.</returns>
        public ITreeTableNode GetChild(int nIndex)
        {
            // Only an index at or past the end yields null; a negative index reaches the ArrayList
            // indexer, which throws.
            if (nIndex < _children.Count)
            {
                return (ITreeTableNode)_children[nIndex];
            }
            else
            {
                return null;
            }
        }
               
        /// <summary>
        /// Determines if the cell in column <param name="nColumnIndex"></param> can be edited.
        /// </summary>
        /// <param name="nColumnIndex">The column index.</param>
        /// <returns>true if the cell in column nColumnIndex can be edited, false otherwise.</returns>
        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }
        /// <summary>
        /// The parent of this node. If this node is a root node its parent is null.
        /// </summary>
        public ITreeTableNode Parent
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// This node has children if ChildCount > 0.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return ChildCount > 0;
            }
        }

        /// <summary>
        /// The number of children this node has.
        /// </summary>
        public int ChildCount
        {
            get
            {
                return _children.Count;
            }
        }
        
        #endregion
    }

    #endregion
}
