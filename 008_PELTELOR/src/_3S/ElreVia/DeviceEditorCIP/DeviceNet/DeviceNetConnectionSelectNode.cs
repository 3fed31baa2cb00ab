using System;
using System.Collections;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
    /// <summary>
	/// Full Implementation of the underlying model for the nodes.
	/// All settings handle only the root node. Everything else is ignored
	/// 
	/// was kommt wo in den nodeObject-Object (ITreeModelNode.ItemData)?
	/// Root - DeviceNetConnection-Objekt
	/// Child - DeviceNetIOEntry-Objekt
	/// </summary>
	public class DeviceNetConnectionSelectNode : ITreeTableNode
	{
		/// <summary>
		/// These indexes must match the column order added in the model constructor.
		/// </summary>
		private const int COLUMN_MESSAGETYPE = 0;
		private const int COLUMN_SIZE		 = 1;
        private const int COLUMN_DATA        = 2;

		
		private DeviceNetConnectionSelectModel	_model;
        private DeviceNetConnection 			_node;		// entspricht dem ItemData des ITreeModelNodes
        private DeviceNetIOEntry 				_IOEntry;		// entspricht dem ItemData des ITreeModelNodes
		private DeviceNetConnectionSelectNode 	_root;
		private DeviceNetConnectionSelectNode 	_parent;
        private ArrayList 						_children;

        #region Properties
        /// <summary>
        /// Root nodes carry a DeviceNetConnection, and child nodes a DeviceNetIOEntry. The setter
        /// casts, so the wrong type throws InvalidCastException.
        /// </summary>
        public object ItemData
        {
            get
            {
                if (this._parent == null)
                    return this._node;
                else
                    return this._IOEntry;
            }
            set
            {
                if (this._parent == null)
                    this._node = (DeviceNetConnection)value;
                else
                    this._IOEntry = (DeviceNetIOEntry)value;
            }
        }
        #endregion

#region Construction

        /// <summary>
        /// A root gets at most two children: input first, then either the output entry or the
        /// strobe output bit.
        /// </summary>
        public DeviceNetConnectionSelectNode(DeviceNetConnection item, DeviceNetConnectionSelectModel model)
        {
            _root = this;
            _node = item;
            _model = model;
            _children = new ArrayList(2);

            // A child is shown only when its entry exists and is enabled, so index 0 is the input
            // only when input is enabled.
            if ((item.InputObject != null) && (item.bInputEnabled))
            {
                // add a new child
                new DeviceNetConnectionSelectNode(item.InputObject, this, _model);
            }

            if ((item.OutputObject != null) && (item.bOutputEnabled))
            {
                // add a new child
                new DeviceNetConnectionSelectNode(item.OutputObject, this, _model);
            }

            // Manually add an output entry for Strobed Messages using Bit Strobe?
            else if ((item.Type == DeviceNetConnection.ConnectionType.STROBED) && item.bUseOutputBit)
            {
                DeviceNetIOEntry OutputBit = new DeviceNetIOEntry();
                OutputBit.stName = "Output Bit";
                new DeviceNetConnectionSelectNode(OutputBit, this, _model);
            }
        }

        /// <summary>
        /// A child adds itself to its parent's list. Its own _children stays null, so ChildCount
        /// returns 0 and GetChild returns null.
        /// </summary>
        public DeviceNetConnectionSelectNode(DeviceNetIOEntry		item, 
											 DeviceNetConnectionSelectNode	parent, 
											 DeviceNetConnectionSelectModel	model)
        {
            _IOEntry = item;
            _parent = parent;
            _model = model;

            // add to the parent
            _parent._children.Add(this);
        }
#endregion

		/// <summary>
		/// Returns the number of child nodes.
		/// </summary>
        public int ChildCount
        {
            get
            {
                if (_children != null)
                    return this._children.Count;
                else
                    return 0;
            }
        }

        // Returns the child node at the specific index.
        public ITreeTableNode GetChild(int nIndex)
        {
            if (_children != null && nIndex < _children.Count)
                return (ITreeTableNode)_children[nIndex];
            else 
                return null;
        }

        // Returns the index of the node in its parent.
        public int GetIndex(ITreeTableNode node)
        {
            if( _children != null)
                return _children.IndexOf(node);
            else
                return -1;
        }

        // Returns the specific value for a column
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLUMN_MESSAGETYPE:
                {
                    if ((this._parent == null) && (this._node != null))
                    {
                        string stConnection = "";

                        if (this._model.ShowConnectionNumber)
                        {
                            // Gives the 1-based position among root nodes, e.g. the third
                            // connection shows "3. ".
                            int iIndex = this._model.Sentinel.GetIndex(this) + 1;
                            stConnection = iIndex.ToString() + ". ";
                        }

                        stConnection += this._node.ToString();
                        stConnection += " (RPI: " + this._node.uiRPI.ToString() + "ms)";
                        return stConnection;
                    }
                    // Sub Item
                    else if( (this._parent != null) && (this._IOEntry != null) )
                    {
                        // Set Input/Output/Multicast Output Information 
                        int iIndex = this._parent.GetIndex(this);
                        // Index 0 is labelled Input only if the connection has input enabled.
                        // Otherwise it is the output of an output-only connection.
                        if (iIndex == 0)
                        {
                            if (((DeviceNetConnection)this._parent.ItemData).bInputEnabled)
                                return Strings.Input;
                            else
                                return Strings.Output;
                        }
                        else if (iIndex == 1)
                            return Strings.Output;
                    }                        
                    return "";
                }
             
                case COLUMN_SIZE: //Size in Bytes...
                {
                    if (_parent != null)
                    {
                        int iIndex = this._parent.GetIndex(this);
                        // The added output bit entry of a strobed connection is shown as
                        // one bit, not in bytes.
                        if (!object.ReferenceEquals(this._IOEntry, this._parent._node.InputObject) &&
                            !object.ReferenceEquals(this._IOEntry, this._parent._node.OutputObject) &&
                            (this._parent._node.Type == DeviceNetConnection.ConnectionType.STROBED) &&
                            (this._parent._node.bUseOutputBit))
                        {
                            return "1 Bit";
                        }
                        else
                            return this._IOEntry.uiSize.ToString() + " Bytes";
                        
                    }
                    else
                        return "";
                }
                case COLUMN_DATA:
                    // Root rows leave the size and data columns empty.
                    if (_parent != null)
                        return this._IOEntry.stName.ToString();
                    else
                        return "";
                    
                default:
                    // Only columns 0 to 2 exist. Any other index throws.
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        // Returns true if the node has any children. If not it is a leaf (child).
        public bool HasChildren
        {
            get
            {
                return (_children != null && _children.Count > 0);
            }
        }

        public bool IsEditable(int nColumnIndex)
        {
            // The table is read-only, and SetValue ignores every value.
            return false;
        }

        // Returns the parent node (or null for the root)
        public ITreeTableNode Parent
        {
            get
            {
                return _parent;
            }
        }

        // Sets the data in the given column.
        public void SetValue(int nColumnIndex, object value)
        {
        }

		/// <summary>
		/// As these nodes are sorted, this function does nothing.
		/// </summary>
		/// <param name="nIndex1"></param>
		/// <param name="nIndex2"></param>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
			// Child order stays fixed (input, then output), and GetValue depends on it.
			return;
        }
	}
}
