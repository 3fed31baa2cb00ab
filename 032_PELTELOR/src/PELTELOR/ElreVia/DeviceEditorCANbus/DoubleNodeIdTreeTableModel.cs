using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System;
using System.Collections;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// TreeTableModel for DoubleNodeId-Dialog
    /// </summary>
    internal class DoubleNodeIdSelectModel : AbstractTreeTableModel
    {
        /// <summary>
        /// backreference
        /// </summary>
        private TreeTableView _view;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="view"></param>
        public DoubleNodeIdSelectModel(TreeTableView view)
        {
            _view = view;
            // Column order must match COLUMN_NAME (0) and COLUMN_NODEID (1) in
            // DoubleNodeIdNodeBase.
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnDevicename, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // device name...

            // Only the node ID column is editable. Its editor limits input to 1..127 and returns a
            // boxed UInt16.
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnNodeId, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, NumericTableViewEditor.DeviceNodeID, true); // device nodeid...
        }

        /// <summary>
        /// Adds a Double-NodeId to the Treetable
        /// </summary>
        /// <param name="stDisplayName">description of NodeId</param>
        /// <param name="stDeviceName">Device name</param>
        /// <param name="usNodeId">NodeId</param>
        /// <param name="bySDOChannel">SDO channel</param>
        /// <returns>Tree node</returns>
        public DoubleSDOChannelID AddDoubleNodeID(string stDisplayName, string stDeviceName, ushort usNodeId, byte bySDOChannel)
        {
            DoubleSDOChannelID node = null;
            try
            {
                // EndUpdate sits in finally so drawing resumes even when creating or adding the
                // node throws.
                this._view.BeginUpdate(); // disable drawing to avoid flickering
                node = new DoubleSDOChannelID(stDisplayName, stDeviceName, usNodeId, bySDOChannel, this);
                this.UnderlyingModel.AddRootNode(node);
            }
            finally
            {
                this._view.EndUpdate();
            }

            return node;
        }

        /// <summary>
        /// Adds a Double-Heartbeat (NodeId) to the Treetable
        /// </summary>
        /// <param name="stDisplayName">description of NodeId</param>
        /// <param name="stDeviceName">Device name</param>
        /// <param name="usNodeId">NodeId</param>
        /// <returns>Tree node</returns>
        public DoubleHeartbeatID AddDoubleHeartbeatID(string stDisplayName, string stDeviceName, ushort usNodeId)
        {
            DoubleHeartbeatID node = null;
            try
            {
                // Same pattern as AddDoubleNodeID: drawing resumes in finally whatever happens.
                this._view.BeginUpdate(); // disable drawing to avoid flickering
                node = new DoubleHeartbeatID(stDisplayName, stDeviceName, usNodeId, this);
                this.UnderlyingModel.AddRootNode(node);
            }
            finally
            {
                this._view.EndUpdate();
            }

            return node;
        }

        /// <summary>
        /// Removes all nodes from the model and view
        /// </summary>
        public void RemoveAllNodes()
        {
            // Only the rows are cleared; the columns stay, so the model can be refilled.
            this.UnderlyingModel.ClearRootNodes();
        }

        /// <summary>
        /// Returns the TreeTableView-Object
        /// </summary>
        public TreeTableView View
        {
            get
            {
                return _view;
            }
        }

    }

    /// <summary>
    /// Flat row shared by both double-ID dialogs. The child list is never filled and Parent is
    /// null, so every node is a root row without children.
    /// </summary>
    internal abstract class DoubleNodeIdNodeBase : ITreeTableNode
    {
        public const int COLUMN_NAME = 0;
        public const int COLUMN_NODEID = 1;

        private DoubleNodeIdSelectModel _model;
        /// <summary>
        /// Children of the current node
        /// </summary>
        private ArrayList _children = new ArrayList();
        private string _stDeviceName;
        private string _stIdentName;
        private UInt16 _usNodeId;

        public string DeviceName
        {
            get { return _stDeviceName; }
        }

        public UInt16 NodeID
        {
            get { return _usNodeId; }
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="stDisplayName">description of NodeId</param>
        /// <param name="stDeviceName">Device name</param>
        /// <param name="usNodeId">NodeId</param>
        /// <param name="model">Model used in for this Treetable</param>
        public DoubleNodeIdNodeBase(string stDisplayName, string stDeviceName, UInt16 usNodeId, DoubleNodeIdSelectModel model)
        {
            _model = model;
            _stDeviceName = stDeviceName;
            _stIdentName = stDisplayName;
            _usNodeId = usNodeId;            
        }

        /// <summary>
        /// Get value at a given column
        /// </summary>
        /// <param name="nColumnIndex">index of the column</param>
        /// <returns>value asked for</returns>
        public object GetValue(Int32 nColumnIndex)
        {
            SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

            switch (nColumnIndex)
            {
                case COLUMN_NAME: return _stIdentName;
                case COLUMN_NODEID: return _usNodeId;

                default: throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// Set a given value in a given column
        /// Here always for the variables
        /// </summary>
        /// <param name="nColumnIndex">index of the column</param>
        /// <param name="value">the value to set</param>
        public void SetValue(Int32 nColumnIndex, Object value)
        {
            bool bSetModified = false;

            switch (nColumnIndex)
            {
                // internal- or external nodeid selected
                case COLUMN_NODEID: // set the nodeId
                    // The value is unboxed as UInt16, which matches what
                    // NumericTableViewEditor.AcceptEdit returns. A value boxed as any other type
                    // throws InvalidCastException here.
                    this._usNodeId = (UInt16)value;
                    if (this._usNodeId < 0)
                        this._usNodeId = 0;
                    // IDs above 127 are clamped, so 200 becomes 127.
                    if (this._usNodeId > 127)
                        this._usNodeId = 127;
                    bSetModified = true;
                    break;
            }

            // Only a node ID change notifies the model; a set on any other column is ignored.
            if (bSetModified)
                _model.RaiseChanged(new TreeTableModelEventArgs(this, _model.Sentinel.GetIndex(this), this));
        }

        /// <summary>
        /// Are there any children of this node?
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return this.ChildCount > 0 ? true : false;
            }
        }

        /// <summary>
        /// Return the index within the parent of a given child
        /// </summary>
        /// <param name="node">child to look for</param>
        /// <returns>index</returns>
        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }

        /// <summary>
        /// How many children has this node?
        /// </summary>
        public int ChildCount
        {
            get { return _children.Count; }
        }

        /// <summary>
        /// Swaps 2 child nodes -> NU
        /// </summary>
        /// <param name="nIndex1">index 1</param>
        /// <param name="nIndex2">index 2</param>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            // Rows have no children, so there is nothing to swap.
            return; // do nothing
        }

        /// <summary>
        /// Get an indexed child
        /// </summary>
        /// <param name="nIndex">index</param>
        /// <returns>node</returns>
        public ITreeTableNode GetChild(int nIndex)
        {
            // An index past the end gives null instead of throwing; a negative index still throws
            // from ArrayList.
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
        /// Is this column editable on this node?
        /// </summary>
        /// <param name="nColumnIndex">index</param>
        /// <returns></returns>
        public bool IsEditable(Int32 nColumnIndex)
        {
            // Only the node ID can be changed; the name column stays read only.
            switch (nColumnIndex)
            {
                case COLUMN_NODEID:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Pointer to parent node, not used here
        /// </summary>
        public ITreeTableNode Parent
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Tree node for a single double-ID (similar to the node of CANopenSDO_Channel)
    /// </summary>
    internal class DoubleSDOChannelID : DoubleNodeIdNodeBase
    {
        /// <summary>
        /// SDO channel number
        /// </summary>
        private byte _bySDOChannel = 1; // default

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="stDisplayName">description of NodeId</param>
        /// <param name="stDeviceName">Device name</param>
        /// <param name="usNodeId">NodeId</param>
        /// <param name="bySDOChannel">SDO channel</param>
        /// <param name="model">Model used in for this Treetable</param>
        public DoubleSDOChannelID(string stDisplayName, string stDeviceName, UInt16 usNodeId, byte bySDOChannel, DoubleNodeIdSelectModel model)
            : base(stDisplayName, stDeviceName, usNodeId, model)
        {
            // The SDO channel is fixed at construction and can only be read back through
            // SDOChannel.
            _bySDOChannel = bySDOChannel;
        }

        /// <summary>
        /// SDO channel number
        /// </summary>
        public byte SDOChannel
        {
            get { return _bySDOChannel; }
        }
    }

    /// <summary>
    /// Tree node for a single double-Heartbeat-ID
    /// </summary>
    internal class DoubleHeartbeatID : DoubleNodeIdNodeBase
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="stDisplayName">description of NodeId</param>
        /// <param name="stDeviceName">Device name</param>
        /// <param name="usNodeId">NodeId</param>
        /// <param name="model">Model used in for this Treetable</param>
        public DoubleHeartbeatID(string stDisplayName, string stDeviceName, UInt16 usNodeId, DoubleNodeIdSelectModel model)
            : base(stDisplayName, stDeviceName, usNodeId, model)
        {
        }
    }
}
