using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// This class represents the SDO channel form
    /// </summary>
    [AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/canopen_manager_dialog.htm")]
    public partial class SDOChannelForm : Form
    {
        public SDOChannelForm()
        {
            InitializeComponent();
        }

        #region internal part

        /// <summary>
        /// The model which implements ITreeTableModel.
        /// This model contains and manages all object dictionary entries objects.
        /// </summary>
        private SDOChannelSelectModel _model;

        /// <summary>
        /// The SDO channel data that should be shown in the tree-view or written to
        /// </summary>
        private List<SDOChannelProperties> _channelList = new List<SDOChannelProperties>();

        /// <summary>
        /// The SDO channel data that had been there, when this dialog was opened
        /// </summary>
        private List<SDOChannelProperties> _original_channelList;

        /// <summary>
        /// Sets the content of the SDO channel tree-view
        /// </summary>
        /// <param name="channelList">list of SDO channel</param>
        /// <param name="abyFreeNodeIDs">list of free node-ID, that might be assigned to channel, that are not used</param>
        /// <param name="doubleNodeIDs">key: number of set node-ID (and less than max number of channels)
        ///                             values: number of appearance </param>
        public void SetFormData(List<SDOChannelProperties> channelList,
            List<byte> abyFreeNodeIDs, SortedList doubleNodeIDs)
        {
            // Counts, per node-ID, how often it occurs among the values of doubleNodeIDs; slot n-1
            // holds the count for ID n. The values are used as node-IDs here, so each must lie in
            // 1..127, or the index falls outside the array.
            byte[] anChannelCount = new byte[127];
            IList valueList = doubleNodeIDs.GetValueList();
            foreach (uint u in valueList)
            {
                anChannelCount[u - 1]++;
            }
            // The caller's list is kept by reference, not copied, so the IDs added and the sorting
            // below also change the caller's list.
            _abyFreeNodeIDs = abyFreeNodeIDs;
            _channelList.Clear();
            // The passed list is kept as the base for GetFormData, while the dialog edits the new
            // SDOChannelProperties built from each entry.
            _original_channelList = channelList;
            foreach (SDOChannelProperties p in channelList)
            {
                SDOChannelProperties p2 = new SDOChannelProperties(p);
                // An enabled channel's own ID goes into the free list, so CheckErrors accepts it
                // as available for that channel. An ID found in doubleNodeIDs is added only when
                // the last of its counted occurrences is used up. With the value 5 present twice,
                // the first enabled channel on 5 brings the count to 1 and adds nothing. The
                // second brings it to 0 and adds 5, and a third finds 0 and adds nothing more.
                if (p2.bEnabled &&
                    (!doubleNodeIDs.ContainsValue((uint)p2.usNodeID) || (anChannelCount[p2.usNodeID - 1] > 0 && --anChannelCount[p2.usNodeID - 1] == 0)))
                    // the node-ID was neighter double, nor the second one (or more) separatly defined in the sdo-channels
                    // that means the node-ID p2.usNodeID is not used at the moment
                    abyFreeNodeIDs.Add((byte)p2.usNodeID);
                _channelList.Add(p2);
            }
            // Sorted ascending so that BeforeEdit, which takes the first suitable entry, assigns
            // the lowest free ID.
            abyFreeNodeIDs.Sort();
        }

        /// <summary>
        /// Returns the content of the SDO channel tree-view
        /// </summary>
        /// <param name="bChanged">true, if the channels differ from those the dialog was opened with</param>
        public List<SDOChannelProperties> GetFormData(out bool bChanged)
        {
            // Compares by position, relying on SetFormData having built _channelList in the same
            // order and length, so SetFormData must have run first. For a channel disabled now,
            // only a change of its enable flag counts and its other fields are ignored. The loop
            // stops at the first difference.
            bChanged = false;
            for (int i = 0; i < _original_channelList.Count; i++)
            {
                if (_channelList[i].bEnabled)
                {
                    bChanged = !_original_channelList[i].Equals(_channelList[i]);
                }
                else if (_original_channelList[i].bEnabled != _channelList[i].bEnabled)
                {
                    bChanged = true;
                }
                if (bChanged)
                {
                    break;
                }
            }
            // The working list itself is returned, not a copy.
            return _channelList;
        }

        /// <summary>
        /// Adjust widths of all columns to fit to their content.
        /// </summary>
        private void AdjustColumnWidths()
        {
            for (int i = 0; i < _ChannelTreeView.Columns.Count; i++)
            {
                _ChannelTreeView.AdjustColumnWidth(i, true);
            }
        }

        #endregion

        #region events

        /// <summary>
        /// The model is built here rather than in the constructor because the rows come from
        /// _channelList, which SetFormData fills after construction. The model is assigned to the
        /// view before nodes are added, and CheckErrors runs last because it walks the view's
        /// nodes.
        /// </summary>
        private void SDOChannelForm_Shown(object sender, EventArgs e)
        {
            _model = new SDOChannelSelectModel(_ChannelTreeView);
            _ChannelTreeView.Model = _model;
            _ChannelTreeView.Focus();
            foreach (SDOChannelProperties p in _channelList)
            {
                _model.AddSDOChannelNode(p);
            }
            AdjustColumnWidths();

            // DeviceNodeID is a static editor shared by every view using it. The handler is
            // removed again in SDOChannelForm_FormClosed; otherwise the static editor would keep
            // this form alive after it closes.
            NumericTableViewEditor.DeviceNodeID.ValueChanged += DeviceNodeID_ValueChanged;
            CheckErrors();
        }

        /// <summary>
        /// When a channel is about to be enabled, a node-ID that is not in use is assigned to it.
        /// When the node-ID is about to be edited, the current value is kept for a roll-back.
        /// </summary>
        private void _ChannelTreeView_BeforeEdit(object sender, TreeTableViewEditEventArgs e)
        {
            // Lets DeviceNodeID_ValueChanged ignore value changes of the shared editor outside an
            // edit; both AfterEdit handlers clear it.
            _bInEdit = true;
            switch (e.ColumnIndex)
            {
                case 1: // Enable/Disable
                    SDOChannelNode SDOnode = _ChannelTreeView.GetModelNode(e.Node) as SDOChannelNode;
                    // Only when a channel is being enabled; disabling keeps the stored ID. This
                    // runs before the edit is accepted, so the ID is already set when SetValue
                    // enables the channel.
                    if (SDOnode != null && SDOnode.ItemData != null && !SDOnode.ItemData.bEnabled)
                    {
                        // The current ID is kept if it is in the free list and no enabled channel
                        // uses it. The channel itself is still disabled, so the loop never matches
                        // it.
                        byte byNewNodeID = (byte)SDOnode.ItemData.usNodeID;
                        if (_abyFreeNodeIDs.Contains(byNewNodeID))
                        {
                            foreach (SDOChannelProperties p in _channelList)
                            { // is there another channel with the same node-ID ?
                                if (p.bEnabled && p.usNodeID == byNewNodeID)
                                { // there is !
                                    byNewNodeID = 0;
                                    break;
                                }
                            }
                        }
                        else
                            byNewNodeID = 0;
                        // is 0 if the actual node-ID of this node is already in use
                        if (byNewNodeID == 0)
                        { // we have to look after a new valid node-ID
                            // Otherwise the first entry of the sorted free list that no enabled
                            // channel uses is taken.
                            foreach (byte b in _abyFreeNodeIDs)
                            {
                                foreach (SDOChannelProperties p in _channelList)
                                {   // is there another channel with the free node-ID ?
                                    if (p.bEnabled && p.usNodeID == b)
                                    {   // yes !
                                        byNewNodeID = 0;
                                        break;
                                    }
                                    else
                                        byNewNodeID = b;    // a free node-ID has been found
                                }
                                if (byNewNodeID != 0) // and used to replace the old (occupied) node-ID
                                    break;
                            }
                        }
                        // If no free ID is left, 1 is used, and CheckErrors then flags it if it is
                        // taken or unavailable.
                        SDOnode.ItemData.usNodeID = (ushort)(byNewNodeID == 0 ? 1 : byNewNodeID);
                    }
                    break;
                case 2: // NodeID
                    SDOChannelNode node = _ChannelTreeView.GetModelNode(e.Node) as SDOChannelNode;
                    if (node != null && node.ItemData != null)
                    {
                        // Kept so _ChannelTreeView_AfterEditCancelled can write it back.
                        node.PreviousNodeID = node.ItemData.usNodeID;
                    }
                    break;
            }
        }

        /// <summary>
        /// is invoked when the value of an NumericUpDown been changed within a treetableview cell
        /// if this event occures, while in Edit mode the system keeps on editing !
        /// set the new value within the related node item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DeviceNodeID_ValueChanged(object sender, EventArgs e)
        {
            // The ID is written into the channel on every spin, so duplicate marks and the COB-ID
            // columns update while the edit is still open. The focused row is taken as the row
            // being edited.
            if (_bInEdit)
            {
                TreeTableViewNode ttnView = _ChannelTreeView.FocusedNode;
                if (ttnView != null)
                {
                    SDOChannelNode node = (SDOChannelNode)ttnView.View.GetModelNode(ttnView);
                    NumericUpDown control = sender as NumericUpDown;
                    node.ItemData.usNodeID = (ushort)control.Value;
                    // The event redraws the channel's row.
                    _model.RaiseChanged(new TreeTableModelEventArgs(node, _model.Sentinel.GetIndex(node), node));
                }
                CheckErrors();
            }
        }

        /// <summary>
        /// checks all nodes for overlapping errors
        /// </summary>
        /// <returns>true, if double or unavailable node-IDs are configured</returns>
        private bool CheckErrors()
        {
            // An enabled channel is flagged when its ID is missing from the free list or when
            // another enabled channel uses the same ID. Disabled channels are skipped.
            bool bDoubleID = false;
            bool bDouble;
            SDOChannelNode node;
            foreach (TreeTableViewNode ttn in _ChannelTreeView.Nodes)
            {
                bDouble = false;
                node = _model.View.GetModelNode(ttn) as SDOChannelNode;
                if (node != null && node.ItemData != null && node.ItemData.bEnabled)
                {
                    if (_abyFreeNodeIDs.Contains((byte)node.ItemData.usNodeID))
                    {
                        foreach (SDOChannelProperties p in _channelList)
                        {
                            // Reference comparison excludes the channel itself. This works because
                            // each node wraps the very object held in _channelList.
                            if (node.ItemData != p && p.bEnabled && node.ItemData.usNodeID == p.usNodeID)
                            {
                                bDouble = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        bDouble = true;
                    }
                    node.DoubleNodeID=bDouble;
                    // Once one channel is flagged, the overall result stays true.
                    bDoubleID = bDoubleID ? bDoubleID : bDouble;
                }
            }
            Image oldImage = _pictureBox.Image;
            if (bDoubleID)
            {
                _lblError.Text = Strings.ErrorSDOChannelDoubleID;
                _pictureBox.Image = Strings.InfoWarning.ToBitmap();
            }
            else
            {
                _lblError.Text = Strings.SDOChannelConfigurationOK;
                _pictureBox.Image = Strings.Check.ToBitmap();
            }
            if (oldImage != null)
            {
                oldImage.Dispose();
            }
            // Redraws so SDOChannelLabelViewRenderer picks up the new DoubleNodeID flags.
            _ChannelTreeView.Refresh();
            return bDoubleID;
        }

        private void SDOChannelForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Pairs with the subscription in SDOChannelForm_Shown.
            NumericTableViewEditor.DeviceNodeID.ValueChanged -= DeviceNodeID_ValueChanged;
        }

        #endregion

        #region Tag-Handling

        /// <summary>
        /// The same list object the caller passed to SetFormData, holding the IDs a channel may
        /// use, sorted ascending.
        /// </summary>
        private List<byte> _abyFreeNodeIDs = new List<byte>();

        #endregion

        private void _ChannelTreeView_AfterEditAccepted(object sender, TreeTableViewEditEventArgs e)
        {
            // Clearing the flag first stops later ValueChanged events from the shared editor from
            // writing into the row.
            _bInEdit = false;
            CheckErrors();
        }

        /// <summary>
        /// edit was not successful, therefore the old value has to be set again
        /// </summary>
        private void _ChannelTreeView_AfterEditCancelled(object sender, TreeTableViewEditEventArgs e)
        {
            _bInEdit = false;
            SDOChannelNode node = _ChannelTreeView.GetModelNode(e.Node)as SDOChannelNode;
            if (node != null && node.ItemData != null)
            {
                // Writes back PreviousNodeID, which _ChannelTreeView_BeforeEdit sets when a
                // node-ID edit starts, then refreshes the row and the error state.
                node.ItemData.usNodeID = node.PreviousNodeID;
                _model.RaiseChanged(new TreeTableModelEventArgs(node, _model.Sentinel.GetIndex(node), node));
                CheckErrors();
            }
        }

        private bool _bInEdit;
    }

    #region class SDOChannelSelectModel

    /// <summary>
    /// This class represents the actual model in the tree-table view.
    /// </summary>
    class SDOChannelSelectModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="view">The tree-table view this model is going to be installed in.</param>
        public SDOChannelSelectModel(TreeTableView view)
        {
            // Column order must match the COLUMN_ constants in SDOChannelNode and the literal
            // column numbers used in GetValue, SetValue, the renderer and the form. The node-ID
            // column uses the shared DeviceNodeID editor, whose ValueChanged the form listens to.
            _view = view;

            // create the tree-table columns
            UnderlyingModel.AddColumn(Strings.SDOChannel_Channel, HorizontalAlignment.Left, SDOChannelLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // channel
            UnderlyingModel.AddColumn(Strings.SDOChannel_Enable, HorizontalAlignment.Left, SeveralCheckedStatesTreeTableViewRenderer.CheckBox, MySeveralCheckStatesEditor.Checkbox, true); // enable check-button
            UnderlyingModel.AddColumn(Strings.SDOChannel_NodeID, HorizontalAlignment.Left, SDOChannelLabelViewRenderer.NormalString, NumericTableViewEditor.DeviceNodeID, true); // node-id
            UnderlyingModel.AddColumn(Strings.SDOChannel_ClientCOBID, HorizontalAlignment.Left, SDOChannelLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // For server client cob-id
            UnderlyingModel.AddColumn(Strings.SDOChannel_ServerCOBID, HorizontalAlignment.Left, SDOChannelLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // For server server cob-id
        }

        /// <summary>
        /// Adds a root node to this model.
        /// </summary>
        /// <param name="item">The SDO channel to be shown</param>
        /// <returns>The newly created node.</returns>
        public SDOChannelNode AddSDOChannelNode(SDOChannelProperties item)
        {
            SDOChannelNode node = null;

            try
            {
                // EndUpdate sits in finally so the view is not left in update mode if adding the
                // node throws.
                _view.BeginUpdate();
                node = new SDOChannelNode(item, this, null);

                UnderlyingModel.AddRootNode(node);
            }
            finally
            {
                _view.EndUpdate();
            }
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

    #region class SDOChannelNode

    /// <summary>
    /// This class represents one node in the tree-table view.
    /// </summary>
    class SDOChannelNode : ITreeTableNode
    {
        public const int COLUMN_CHANNEL = 0;
        public const int COLUMN_ENABLE = 1;
        public const int COLUMN_NODEID = 2;
        public const int COLUMN_CLIENTCOBID = 3;
        public const int COLUMN_SERVERCOBID = 4;

        /// <summary>
        /// Type item.
        /// </summary>
        private SDOChannelProperties _node;

        public SDOChannelProperties ItemData
        {
            get { return _node; }
        }

        /// <summary>
        /// Reference to the model which in turn contains a reference to the tree-table view.
	    /// If we need to inform the user about a modification we can use the reference of this model to the tree-table view to do so.
        /// </summary>
        private SDOChannelSelectModel _model;

        //
        // The following declarations are required because our example is a tree structure. Note that root and parent
        // are null if the item is a root item.
        //
        private SDOChannelNode _root;
        private SDOChannelNode _parent;
        private ArrayList _children = new ArrayList();
        private bool _bDoubleNodeID;
        /// <summary>
        /// Set by the form before a node-ID edit and read when that edit is cancelled.
        /// </summary>
        private ushort _usPreviousNodeID;

        /// <summary>
        /// marks two node-ID
        /// </summary>
        public bool DoubleNodeID
        {
            get { return _bDoubleNodeID; }
            set { _bDoubleNodeID = value; }
        }

        /// <summary>
        /// the node-id of the cell that is about to be changed, but needs to be roll-back in case, the change is not acceptable
        /// </summary>
        public ushort PreviousNodeID
        {
            get { return _usPreviousNodeID; }
            set { _usPreviousNodeID = value; }
        }

        public SDOChannelNode(SDOChannelProperties item, SDOChannelSelectModel model, SDOChannelNode parent)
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
                case 0: // Channel
                    return _node.byChannel;

                case 1: // Enabled
                    // Read-only channels show grayed states that still carry whether the channel
                    // is enabled.
                    if (!_node.bReadOnly)
                    {
                        if (_node.bEnabled)
                        {
                            return SeveralCheckedStates.Checked;
                        }
                        return SeveralCheckedStates.Unchecked;
                    }
                    // bReadOnly
                    if (_node.bEnabled)
                    {
                        return SeveralCheckedStates.Grayed_ContainsChecked;
                    }
                    return SeveralCheckedStates.Grayed_ContainsUnchecked;

                case 2: // NodeID
                    if (_node.bEnabled)
                    {
                        // Reading the ID of an enabled channel resets a stored value above 127 to
                        // 0, so this getter can change the data.
                        if (_node.usNodeID < 0 || _node.usNodeID > 127)
                        {
                            _node.usNodeID = 0;
                        }
                        return _node.usNodeID;
                    }
                    return string.Empty;

                case 3: // Client-ID
                    if (_node.bEnabled)
                    {
                        // The client COB-ID is 0x600 plus the node-ID, shown with at least three
                        // hex digits after "16#". Node 5 gives "16#605" and node 127 gives
                        // "16#67F".
                        return "16#" + String.Format("{0:X03}", _node.usNodeID + 0x600);
                    }
                    return string.Empty;

                case 4: // Server-ID
                    if (_node.bEnabled)
                    {
                        // The server COB-ID is 0x580 plus the node-ID. Node 5 gives "16#585" and
                        // node 127 gives "16#5FF".
                        return "16#" + String.Format("{0:X03}", _node.usNodeID + 0x580);
                    }
                    return string.Empty;

                default:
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
            bool bRaiseChangedEvent = false;
            switch (nColumnIndex)
            {
                case 1: // Enable / Disable
                    // Any state other than Checked disables the channel.
                    if ((SeveralCheckedStates)value == SeveralCheckedStates.Checked)
                    {
                        _node.bEnabled = true;
                    }
                    else
                    {
                        _node.bEnabled = false;
                    }
                    bRaiseChangedEvent = true;
                    break;
                case 2: // NodeID
                    // value must be a boxed ushort; unboxing a boxed int or decimal throws
                    // InvalidCastException.
                    _node.usNodeID = (ushort)value;
                    if (_node.usNodeID < 0)
                    { // the type is ushort wich means the value is below 0 - NEVER
                        _node.usNodeID = 0;
                    }
                    // IDs above 127 are clamped to 127.
                    if (_node.usNodeID > 127)
                    {
                        _node.usNodeID = 127;
                    }
                    bRaiseChangedEvent = true;
                    break;
            }
            // Only columns 1 and 2 can be written; any other column is ignored without an event.
            if (bRaiseChangedEvent)
            {
                _model.RaiseChanged(new TreeTableModelEventArgs(this, _parent != null ? _parent.GetIndex(this) : _model.Sentinel.GetIndex(this), this));
            }
        }

        /// <summary>
        /// Return the index of child node <see cref="node"/> in the list of children of this node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns>The index of node in this node's list of children.</returns>
        public int GetIndex(ITreeTableNode node)
        {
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
            if (nIndex < _children.Count)
            {
                return (ITreeTableNode)_children[nIndex];
            }
            return null;
        }

        /// <summary>
        /// Determines if the cell in column <param name="nColumnIndex"></param> can be edited.
        /// </summary>
        /// <param name="nColumnIndex">The column index.</param>
        /// <returns>true if the cell in column nColumnIndex can be edited, false otherwise.</returns>
        public bool IsEditable(int nColumnIndex)
        {
            // A read-only channel has no editable cell. Otherwise the enable column is always
            // editable, and the others only while the channel is enabled.
            if (_node.bReadOnly)
                return false;
            if (_node.bReadOnly)
                return false;
            if (nColumnIndex == 1)
                return true;
            return _node.bEnabled;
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

    /// <summary>
    /// A checkbox editor without a visible control, so a click toggles the cell at once.
    /// </summary>
    public class MySeveralCheckStatesEditor : ITreeTableViewEditor
    {
        public static readonly MySeveralCheckStatesEditor Checkbox = new MySeveralCheckStatesEditor();

        #region ITreeTableViewEditor Members

        public object AcceptEdit(TreeTableViewNode node, System.Windows.Forms.Control control)
        {
            // Checked and Unchecked swap; grayed states or a Tag of another type give null.
            if (control.Tag != null && control.Tag is SeveralCheckedStates)
            {
                SeveralCheckedStates oldState = (SeveralCheckedStates)control.Tag;
                if (oldState == SeveralCheckedStates.Checked)
                {
                    return SeveralCheckedStates.Unchecked;
                }
                else if (oldState == SeveralCheckedStates.Unchecked)
                {
                    return SeveralCheckedStates.Checked;
                }
            }

            return null;
        }

        /// <summary>
        /// The zero-size TextBox only carries the current cell value to AcceptEdit in its Tag, and
        /// setting bEditComplete ends the edit right away.
        /// </summary>
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            TextBox editor = new TextBox();
            editor.Bounds = Rectangle.Empty;
            editor.Tag = node.CellValues[nColumnIndex];
            bEditComplete = true;

            return editor;
        }

        /// <summary>
        /// A single click starts the toggle and so completes it.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return true;
        }

        #endregion
    }


    class SDOChannelLabelViewRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>
        /// One shared instance, used for the channel, node-ID and COB-ID columns.
        /// </summary>
        private static ITreeTableViewRenderer s_normalString = new SDOChannelLabelViewRenderer(false);

        public static ITreeTableViewRenderer NormalString
        {
            get
            {
                return s_normalString;
            }
        }

        public SDOChannelLabelViewRenderer(bool bPathEllipses)
            : base(bPathEllipses)
        {
        }

        /// <summary>
        /// Return the fore color brush of the cell in column <see cref="nColumnIndex"/>.
        /// </summary>
        /// <param name="node">The cell's row.</param>
        /// <param name="nColumnIndex">The cell's column.</param>
        /// <returns>the fore color brush</returns>
        protected override System.Drawing.Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            SDOChannelNode itemNode = node.View.GetModelNode(node) as SDOChannelNode;
            if (itemNode != null && itemNode.ItemData != null)
            {
                switch (nColumnIndex)
                {
                    case 0: // Channel
                    case 3: // Client COB-ID
                    case 4: // Server COB-ID
                        // Channel and COB-ID columns are always drawn faint, as are all cells of a
                        // read-only channel. Other cells of a flagged channel are drawn red.
                        return new System.Drawing.SolidBrush(ControlPaint.LightLight(node.View.ForeColor));
                    default:
                        if (itemNode.ItemData.bReadOnly)
                            return new System.Drawing.SolidBrush(ControlPaint.LightLight(node.View.ForeColor));
                        if (itemNode.DoubleNodeID)
                        {   // in case, the NodeID is not unique
                            // although, is this always differed by the NodeID-Checking routine
                            // but this is extremly simple way to show the user the mistakes!
                            return new System.Drawing.SolidBrush(Color.Red);
                        }
                        break;
                }
            }
            return base.GetForeColorBrush(node, nColumnIndex);
        }
    }

}
