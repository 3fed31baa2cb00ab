/*
 * A modal dialog that manages either favourite devices or gateways as a two-level tree. Each
 * FavoriteData becomes a root FavoriteNode with one FavoriteChildNode per description pair. The
 * constructor fills FavoritesModel through Refill, expands every node and selects the first row.
 * The toolbar handlers add, delete and reorder root entries and set _bIsChanged. OK then reports
 * DialogResult.OK only if something changed, and the caller reads the current order back through
 * GetFavorites. In gateway mode, add and delete go through DeviceCommunicationHelper and
 * reordering is disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    public class SimpleComFavoritesDialog : Form
    {
        #region Declarations

        /// <summary>
        /// True only inside the constructor. Selection events raised while filling the tree and
        /// selecting row 0 must not reach UpdateControlStates before _bIsGateway is assigned.
        /// </summary>
        private bool _bIsReloading;
        /// <summary>
        /// Set by every successful add, delete or move; _okButton_Click uses it to choose between
        /// OK and Cancel.
        /// </summary>
        private bool _bIsChanged;
        private bool _bIsGateway;
        private IContainer components = null;
        private Button _okButton;
        private Button _cancelButton;
        private ToolStrip _toolStrip;
        private ToolStripButton _btnDelete;
        private ToolStripButton _btnMoveDown;
        private ToolStripButton _btnMoveUp;
        private Panel _panel;
        private ToolStripButton _btnAdd;
        private TreeTableView _treeTableView = new TreeTableView();
        private FavoritesModel _model = new FavoritesModel();
        /// <summary>
        /// UniqueIDs of expanded rows, captured by StoreExpandedNodes just before a swap and read
        /// by RestoreExpandedNodes right after it.
        /// </summary>
        private List<Guid> _storedExpandedNodeGuids = new List<Guid>();

        #endregion

        #region Constructor

        internal SimpleComFavoritesDialog(List<FavoriteData> infos, bool bIsGateway)
        {
            InitializeComponent();

            if (bIsGateway)
            {
                this.Text = Strings.ManageGateways;
                // With the cancel button hidden, Escape clicks OK instead, so closing by keyboard
                // still reports the change flag through _okButton_Click.
                this.CancelButton = this._okButton;
                // Shifts OK right by the gap between the two right edges so it takes the cancel
                // button's place; for example, if cancel.Right is 300 and ok.Right is 210, OK
                // moves 90 pixels right.
                this._okButton.Location = new Point(this._okButton.Location.X + this._cancelButton.Right - this._okButton.Right, this._okButton.Location.Y);
                this._cancelButton.Visible = false;
            }
            else
            {
                this.Text = Strings.ManageFavoriteDevices;
            }

            this._bIsReloading = true;
            
            this._treeTableView.Dock = DockStyle.Fill;
            this._treeTableView.KeepColumnWidthsAdjusted = true;

            this._treeTableView.SelectionChanged += new EventHandler(_treeTableView_SelectionChanged);

            this._treeTableView.MultiSelect = false;
            this._treeTableView.ShowLines = true;
            this._treeTableView.ShowRootLines = true;
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.Indent = 20;

            // The two values apply to the identifier and description columns, in that order.
            this._treeTableView.DistributeColumnWidths(new int[] {40,60});

            this._treeTableView.Model = this._model;
            // Refill is wrapped in BeginUpdate/EndUpdate so the view handles the many insert
            // events as one batch.
            this._treeTableView.BeginUpdate();
            this._model.Refill(infos);
            this._treeTableView.EndUpdate();

            this._treeTableView.ExpandAll();
            // Only when at least one root exists is there a row 0 to select.
            if(_model.Sentinel.ChildCount > 0)
            {
                this._treeTableView.GetNodeAtRow(0).Selected = true;
            }

            this._toolStrip.Renderer = new ProfessionalToolStripRenderer();
            
            this._panel.Controls.Add(this._treeTableView);
            this._bIsGateway = bIsGateway;

            // Called explicitly because the selection made above was ignored while _bIsReloading
            // was true.
            this.UpdateControlStates();
            this._bIsReloading = false;
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Returns the Data of each root node in its current on-screen order, so a reorder shows up
        /// in the returned list. Child rows are not read; descriptions come back unchanged inside
        /// each FavoriteData. With no roots, the result is an empty list.
        /// </summary>
        internal List<FavoriteData> GetFavorites()
        {
            List<FavoriteData> infos = new List<FavoriteData>();
            if (_model.Sentinel.ChildCount > 0)
            {
                for (int i = 0; i < _model.Sentinel.ChildCount; i++)
                {
                    infos.Add(((FavoriteNode)_model.Sentinel.GetChild(i)).Data);
                }
            }

            return infos;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Delete is consumed here, whichever control has focus, and runs the same handler as the
        /// toolbar button, including the gateway removal path.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if ((keyData == Keys.Delete))
            {
                this._btnDelete_Click(this, new EventArgs());
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region EventHandling

        //-----------------------------------------------------------------------------
        //|Evenhandling for base dialog Controls    
        private void _okButton_Click(object sender, EventArgs e)
        {
            // Reporting Cancel when nothing changed lets the caller skip saving.
            if (this._bIsChanged)
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
            }
            this.Close();
        }

        //------------------------------------------------------------------------------
        //|Add, delete and move favorites

        private void _btnMoveDown_Click(object sender, EventArgs e)
        {
            // Only one selected root can move. The handler swaps it with the next root under the
            // model's Sentinel, raises a structure change for both positions, restores the
            // expansion state and reselects the moved entry. For example, with roots 0 to 4 and
            // row 2 selected, rows 2 and 3 swap and the entry now at 3 is selected again.
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                try
                {
                    FavoriteNode favNode = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as FavoriteNode;
                    int nSelectedNodeIndex = 0;

                    // Roots report a null Parent; description rows have one, so they are never
                    // reordered.
                    if (null == (ITreeTableNode)((FavoriteNode)favNode).Parent)
                    {
                        // Expansion is captured by UniqueID before the structure changes, so it
                        // can be reapplied to the same entries afterwards.
                        int nVisibleNodeCount = this.StoreExpandedNodes();

                        nSelectedNodeIndex = this._treeTableView.SelectedNodes[0].Index;
                        // UpdateControlStates disables this button on the last row, so index+1
                        // normally names an existing root.
                        this._model.Sentinel.SwapChildren(nSelectedNodeIndex, nSelectedNodeIndex + 1);

                        FavoriteNode nodeToMoveDown = this._model.Sentinel.GetChild(nSelectedNodeIndex) as FavoriteNode;
                        FavoriteNode nodeToMoveUp = this._model.Sentinel.GetChild(nSelectedNodeIndex + 1) as FavoriteNode;
                        // Both positions are announced so the view refreshes the two rows that
                        // traded places.
                        this._model.RaiseStructureChanged(new TreeTableModelEventArgs(((FavoriteNode)favNode).Parent, nSelectedNodeIndex, (ITreeTableNode)nodeToMoveDown));
                        this._model.RaiseStructureChanged(new TreeTableModelEventArgs(((FavoriteNode)favNode).Parent, nSelectedNodeIndex + 1, (ITreeTableNode)nodeToMoveUp));


                        this.RestoreExpandedNodes(nVisibleNodeCount);

                        // After the swap, the node at index+1, held in nodeToMoveUp, is the
                        // originally selected one, so the selection follows the moved entry.
                        TreeTableViewNode selectedNode = this._treeTableView.GetViewNode((ITreeTableNode)nodeToMoveUp);
                        if (null != selectedNode)
                        {
                            selectedNode.Selected = true;
                        }
                        this._bIsChanged = true;
                    }
                }
                catch 
                { 
                }
            }
        }

        /// <summary>
        /// This mirrors move-down with index-1. For example, selecting row 3 swaps it with row 2,
        /// and the selected entry ends at 2. UpdateControlStates disables this button on row 0.
        /// </summary>
        private void _btnMoveUp_Click(object sender, EventArgs e)
        {
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                try
                {
                    FavoriteNode favNode = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as FavoriteNode;
                    int nSelectedNodeIndex = 0;

                    if (null == (ITreeTableNode)((FavoriteNode)favNode).Parent)
                    {
                        int nVisibleNodeCount = this.StoreExpandedNodes();

                        nSelectedNodeIndex = this._treeTableView.SelectedNodes[0].Index;
                        this._model.Sentinel.SwapChildren(nSelectedNodeIndex, nSelectedNodeIndex - 1);

                        FavoriteNode nodeToMoveDown = this._model.Sentinel.GetChild(nSelectedNodeIndex) as FavoriteNode;
                        FavoriteNode nodeToMoveUp = this._model.Sentinel.GetChild(nSelectedNodeIndex - 1) as FavoriteNode;
                        this._model.RaiseStructureChanged(new TreeTableModelEventArgs(((FavoriteNode)favNode).Parent, nSelectedNodeIndex, (ITreeTableNode)nodeToMoveDown));
                        this._model.RaiseStructureChanged(new TreeTableModelEventArgs(((FavoriteNode)favNode).Parent, nSelectedNodeIndex - 1, (ITreeTableNode)nodeToMoveUp));


                        this.RestoreExpandedNodes(nVisibleNodeCount);

                        // After the swap, the node at index-1, held in nodeToMoveUp, is the
                        // originally selected one, so it is selected again.
                        TreeTableViewNode selectedNode = this._treeTableView.GetViewNode((ITreeTableNode)nodeToMoveUp);
                        if (null != selectedNode)
                        {
                            selectedNode.Selected = true;
                        }
                        this._bIsChanged = true;
                    }
                }
                catch
                { 
                }
            }
        }

        private void _btnDelete_Click(object sender, EventArgs e)
        {
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                try
                {
                    // For a description row, the cast yields null, because only roots are
                    // FavoriteNode.
                    FavoriteNode favNode = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as FavoriteNode;
                    
                    // Device entries are always removed. A gateway entry is removed only if
                    // RemoveGateway reports success, and a removal sets the change flag.
                    bool bRemoved = !_bIsGateway && null != favNode;
                    // In gateway mode, the helper's result for this gateway's Guid decides whether
                    // the row is removed; a false result keeps it.
                    if (_bIsGateway)
                    {
                        bRemoved = DeviceCommunicationHelper.RemoveGateway(favNode.Data.Gateway);
                    }
                    if (bRemoved)
                    {
                        this._model.RemoveFavorite(favNode);
                        this._bIsChanged = true;

                        // Selecting row 0 after a removal raises SelectionChanged, which refreshes
                        // the toolbar states for the new selection.
                        if (_model.Sentinel.ChildCount > 0)
                        {
                            TreeTableViewNode treeViewNode = this._treeTableView.GetNodeAtRow(0);
                            if (null != treeViewNode)
                            {
                                treeViewNode.Selected = true;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        
        private void _btnAdd_Click(object sender, EventArgs e)
        {
            // A null gateway from the add dialogue, or null data from CreateFavoriteGateway,
            // leaves the list and the change flag untouched.
            if (this._bIsGateway)
            {
                IGateway gateway = DeviceCommunicationHelper.AddGatewayWithDialogue();
                if (null != gateway)
                {
                    FavoriteData data = DeviceCommunicationHelper.CreateFavoriteGateway(gateway);
                    if (null != data)
                    {
                        FavoriteNode node = new FavoriteNode(data);
                        this._model.AddFavorite(node);
                        // AddFavorite has already attached the description children, so expanding
                        // shows them at once.
                        this._treeTableView.GetViewNode(node).Expand();
                        this._bIsChanged = true;
                    }
                }
            }
            else
            {
                try
                {
                    // The add-device form is shown modally, owned by the application's main frame.
                    AddDeviceForm form = new AddDeviceForm();
                    DialogResult dr = form.ShowDialog(SystemInstances.FrameForm);
                    if (dr == DialogResult.OK)
                    {
                        string stIdentifier = string.Empty;
                        string stElreviaAddress = string.Empty;

                        // The identifier depends on the tracking mode: TCP gives "address:port",
                        // NodeAddress gives the system address in brackets, and SymName gives the
                        // device name. Any other mode leaves it empty, and an empty or blank
                        // identifier makes the FavoriteNode constructor throw; the catch below
                        // then reports that message.
                        switch (form.TrackingMode)
                        {
                            case DeviceTrackingMode.TCP:
                                stIdentifier = form.IpAddress.ToString() + ":" + form.PortNumber.ToString();
                                break;
                            case DeviceTrackingMode.NodeAddress:
                                stIdentifier = "[" + form.SystemAddress + "]";
                                stElreviaAddress = form.SystemAddress;
                                break;
                            case DeviceTrackingMode.SymName:
                                stIdentifier = form.DeviceName;
                                break;
                        }
                        // The Elrevia address stays empty for every mode except NodeAddress.
                        FavoriteData data = DeviceCommunicationHelper.CreateBasicPlc(stIdentifier, form.TrackingMode, stElreviaAddress);

                        if (null != data)
                        {
                            FavoriteNode node = new FavoriteNode(data);
                            this._model.AddFavorite(node);
                            this._treeTableView.GetViewNode(node).Expand();
                            this._bIsChanged = true;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors are shown through the engine's message service, and the dialog stays
                    // open.
                    SystemInstances.Engine.MessageService.Error(exc.Message);
                }
            }
        }   

        #endregion

        #region EventHandling Model
        //-----------------------------------------------------------------------------------------        
        //|NodeChanged
        private void _treeTableView_SelectionChanged(object sender, EventArgs e)
        {
            // This ignores selection events raised during construction; see _bIsReloading.
            if (false == this._bIsReloading)
            {
                this.UpdateControlStates();
            }
        }
        #endregion
        #region help methods panel views
        //----------------------------------------------------------------
        //|used to update controlstates in correspondence to the treeviews
        private void UpdateControlStates()
        {
            // Buttons are enabled only for exactly one selected row with a focused node. A root
            // row enables Delete; description rows disable everything. Outside gateway mode, Move
            // Up is disabled at index 0 and Move Down at the last index. For example, with three
            // roots and row 2 focused, Up is enabled and Down is disabled.
            if ((this._treeTableView.SelectedNodes.Count == 1) && (null != this._treeTableView.FocusedNode))
            {
                FavoriteNode nRootNode = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as FavoriteNode;
                if (null != nRootNode)
                {
                    this._btnDelete.Enabled = true;
                    if (this._bIsGateway)
                    {
                        this._btnMoveDown.Enabled = false;
                        this._btnMoveUp.Enabled = false;
                    }
                    else
                    {
                        this._btnMoveDown.Enabled = true;
                        this._btnMoveUp.Enabled = true;
                        if (this._treeTableView.FocusedNode.Index == 0)
                        {
                            this._btnMoveUp.Enabled = false;
                        }
                        if (this._treeTableView.FocusedNode.Index == this._treeTableView.Nodes.Count - 1)
                        {
                            this._btnMoveDown.Enabled = false;
                        }
                    }
                }
                else
                {
                    this._btnDelete.Enabled = false;
                    this._btnMoveDown.Enabled = false;
                    this._btnMoveUp.Enabled = false;
                }
            }
            else
            {
                this._btnDelete.Enabled = false;
                this._btnMoveDown.Enabled = false;
                this._btnMoveUp.Enabled = false;
            }
        }

        /// <summary>
        /// This walks every visible row and records the UniqueID of each expanded one. It reads
        /// root rows (no view parent) as FavoriteNode and other rows as FavoriteChildNode. The
        /// visible row count is returned so RestoreExpandedNodes walks the same number of rows.
        /// </summary>
        private int StoreExpandedNodes()
        {
            this._storedExpandedNodeGuids.Clear();

            int nVisibleRowCount = this._treeTableView.VisibleRowCount;
            for (int i = 0; i < nVisibleRowCount; ++i)
            {
                TreeTableViewNode viewNode = this._treeTableView.GetNodeAtRow(i);
                
                Debug.Assert(null != viewNode);
                if (viewNode.Expanded && null != viewNode.Parent)
                {
                    var identifierTreeNode = this._treeTableView.GetModelNode(viewNode) as FavoriteChildNode;
                    if (null != identifierTreeNode)
                    {
                        this._storedExpandedNodeGuids.Add(identifierTreeNode.UniqueID);
                    }
                }
                if (viewNode.Expanded && null == viewNode.Parent)
                {
                    var identifierTreeNode = this._treeTableView.GetModelNode(viewNode) as FavoriteNode;
                    if (null != identifierTreeNode)
                    {
                        this._storedExpandedNodeGuids.Add(identifierTreeNode.UniqueID);
                    }
                }
            }

            return nVisibleRowCount;
        }

        /// <summary>
        /// This walks up to the row count from before the change and re-expands every row whose
        /// model node's UniqueID was recorded. Expanding a row inserts its children below it, so
        /// later indices reach those children too. The null checks skip positions where
        /// GetNodeAtRow returns no node. EndUpdate sits in finally so the view always leaves update
        /// mode, even when an exception is swallowed.
        /// </summary>
        private void RestoreExpandedNodes(int nVisibleRowCount)
        {
            try
            {
                this._treeTableView.BeginUpdate();

                for (int i = 0; i < nVisibleRowCount; ++i)
                {
                    TreeTableViewNode viewNode = this._treeTableView.GetNodeAtRow(i);
                    if (null != viewNode && null == viewNode.Parent)
                    {
                        FavoriteNode identifierTreeNode = this._treeTableView.GetModelNode(viewNode) as FavoriteNode;
                        if (null != identifierTreeNode && this._storedExpandedNodeGuids.Contains(identifierTreeNode.UniqueID))
                        {
                            viewNode.Expand();
                        }
                    }
                    else if (null != viewNode && null != viewNode.Parent)
                    {
                        FavoriteChildNode identifierTreeNode = this._treeTableView.GetModelNode(viewNode) as FavoriteChildNode;
                        if (null != identifierTreeNode && this._storedExpandedNodeGuids.Contains(identifierTreeNode.UniqueID))
                        {
                            viewNode.Expand();
                        }
                    }
                }
            }
            catch 
            { 
            }
            finally
            {
                this._treeTableView.EndUpdate();
            }
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates the buttons, toolbar and panel, applies localized resources and wires the click
        /// handlers. Cancel closes through its preset DialogResult without a handler, and Enter
        /// triggers OK because OK is the AcceptButton.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SimpleComFavoritesDialog));
            this._okButton = new Button();
            this._cancelButton = new Button();
            this._toolStrip = new ToolStrip();
            this._btnAdd = new ToolStripButton();
            this._btnDelete = new ToolStripButton();
            this._btnMoveDown = new ToolStripButton();
            this._btnMoveUp = new ToolStripButton();
            this._panel = new Panel();
            this._toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new EventHandler(this._okButton_Click);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _toolStrip
            // 
            this._toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this._toolStrip.Items.AddRange(new ToolStripItem[] {
                this._btnAdd,
                this._btnDelete,
                this._btnMoveDown,
                this._btnMoveUp});
            this._toolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(this._toolStrip, "_toolStrip");
            this._toolStrip.Name = "_toolStrip";
            // 
            // _btnAdd
            // 
            this._btnAdd.Image = Properties.Resources.GrantPermissionSmall;
            resources.ApplyResources(this._btnAdd, "_btnAdd");
            this._btnAdd.Name = "_btnAdd";
            this._btnAdd.Click += new EventHandler(this._btnAdd_Click);
            // 
            // _btnDelete
            // 
            this._btnDelete.Image = Properties.Resources.DenyPermissionSmall;
            resources.ApplyResources(this._btnDelete, "_btnDelete");
            this._btnDelete.Name = "_btnDelete";
            this._btnDelete.Click += new EventHandler(this._btnDelete_Click);
            // 
            // _btnMoveDown
            // 
            this._btnMoveDown.Image = Properties.Resources.Download;
            resources.ApplyResources(this._btnMoveDown, "_btnMoveDown");
            this._btnMoveDown.Name = "_btnMoveDown";
            this._btnMoveDown.Click += new EventHandler(this._btnMoveDown_Click);
            // 
            // _btnMoveUp
            // 
            this._btnMoveUp.Image = Properties.Resources.Upload;
            resources.ApplyResources(this._btnMoveUp, "_btnMoveUp");
            this._btnMoveUp.Name = "_btnMoveUp";
            this._btnMoveUp.Click += new EventHandler(this._btnMoveUp_Click);
            // 
            // _panel
            // 
            resources.ApplyResources(this._panel, "_panel");
            this._panel.Name = "_panel";
            // 
            // SimpleComFavoritesDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._panel);
            this.Controls.Add(this._toolStrip);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SimpleComFavoritesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this._toolStrip.ResumeLayout(false);
            this._toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
    #region Model and Nodes

    /// <summary>
    /// The tree model: each root is a FavoriteNode and each child a FavoriteChildNode. Nodes supply
    /// cell text through GetValue using the column constants below.
    /// </summary>
    internal class FavoritesModel : AbstractTreeTableModel
    {
        #region Constants

        internal const int COLUMN_IDENTIFIER = 0;
        internal const int COLUMN_DESCRIPTION = 1;

        #endregion

        #region Constructors

        internal FavoritesModel()
            : base()
        {
            // Columns are added in the order that matches COLUMN_IDENTIFIER (0) and
            // COLUMN_DESCRIPTION (1).
            this.UnderlyingModel.AddColumn(Strings.GenericIdentifier, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.GenericDescription, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        #endregion Constructors
        #region Public Methods

        /// <summary>
        /// This clears all roots and rebuilds the tree from the list in order. Each root is added
        /// before its children, so every Inserted event refers to a node already in the model.
        /// ChildCount - 1 is the index just appended; two description pairs raise events at 0 and
        /// then 1. Every refill creates new nodes, so UniqueIDs are not kept across refills.
        /// </summary>
        internal void Refill(List<FavoriteData> infos)
        {
            this.UnderlyingModel.ClearRootNodes();

            foreach (var info in infos)
            {
                var favoriteNode = new FavoriteNode(info);
                this.UnderlyingModel.AddRootNode(favoriteNode);

                foreach (var tuple in info.Descriptions)
                {
                    FavoriteChildNode childNode = new FavoriteChildNode(favoriteNode, tuple.Item1, tuple.Item2);
                    favoriteNode.AddChild(childNode);
                    RaiseInserted(new TreeTableModelEventArgs(favoriteNode, favoriteNode.ChildCount - 1, childNode));
                }
            }
        }

        /// <summary>
        /// A null node is ignored.
        /// </summary>
        internal void RemoveFavorite(FavoriteNode favorite)
        {
            if (null != favorite)
            {
                this.UnderlyingModel.RemoveRootNode(favorite);
            }
        }

        /// <summary>
        /// This appends one root at the end and attaches its description children, raising an
        /// insert event per child in the same way as Refill.
        /// </summary>
        internal void AddFavorite(FavoriteNode favorite)
        {
            if (null != favorite)
            {
                this.UnderlyingModel.AddRootNode(favorite);

                foreach (var tuple in favorite.Data.Descriptions)
                {
                    FavoriteChildNode childNode = new FavoriteChildNode(favorite, tuple.Item1, tuple.Item2);
                    favorite.AddChild(childNode);
                    RaiseInserted(new TreeTableModelEventArgs(favorite, favorite.ChildCount - 1, childNode));
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A root row for one favourite. UniqueID is a fresh Guid per node instance, which lets
    /// expansion state be matched to the same entry after a reorder.
    /// </summary>
    internal class FavoriteNode : ITreeTableNode
    {
        #region Member

        private FavoriteData _data;
        private List<ITreeTableNode> _children = new List<ITreeTableNode>();
        private Guid _uniqueID = Guid.NewGuid();

        #endregion

        #region Constructors

        /// <summary>
        /// A null FavoriteData, or one whose identifier is null, empty or whitespace, raises
        /// ArgumentException.
        /// </summary>
        internal FavoriteNode(FavoriteData data)
        {
            if (null == data
                || string.IsNullOrWhiteSpace(data.Identifier))
            {
                throw new ArgumentException("Invalid data for creating a favorite node!");
            }

            this._data = data;
        }
        #endregion

        #region Public Properties

        public Guid UniqueID
        {
            get
            {
                return this._uniqueID;
            }
        }

        internal FavoriteData Data
        { 
            get
            {
                return this._data;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// No event is raised here; the model raises Inserted after each call.
        /// </summary>
        public void AddChild(FavoriteChildNode node)
        {
            this._children.Add(node);
        }

        #endregion

        #region ITreeTableNode Members

        public int ChildCount
        {
            get
            {
                return this._children.Count;
            }
        }

        /// <summary>
        /// An index outside 0..ChildCount-1 returns null instead of throwing; with two children,
        /// index 2 yields null.
        /// </summary>
        public ITreeTableNode GetChild(int nIndex)
        {
            if (nIndex > -1 && nIndex < this._children.Count)
            {
                return this._children[nIndex];
            }

            return null;
        }

        /// <summary>
        /// Returns -1 for a node that is not one of this node's children.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            if (this._children.Contains(node))
            {
                return this._children.IndexOf(node);
            }

            return -1;
        }

        /// <summary>
        /// The identifier column shows the favourite's Identifier. The description column shows a
        /// localized label for the tracking mode, or an empty string for any mode not listed; other
        /// columns give null. The description pairs appear as child rows, not in this cell.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case FavoritesModel.COLUMN_IDENTIFIER:
                    return this._data.Identifier;
                case FavoritesModel.COLUMN_DESCRIPTION:
                    if(_data.AddDeviceMode == DeviceTrackingMode.TCP)
                    {
                        return Strings.Mode_AddDevice_IP_TCP;
                    }
                    else if(_data.AddDeviceMode == DeviceTrackingMode.NodeAddress)
                    {
                        return Strings.Mode_AddDevice_NodeAddress;
                    }
                    else if(_data.AddDeviceMode == DeviceTrackingMode.SymName)
                    {
                        return Strings.Mode_AddDevice_Name;
                    }
                    
                    return string.Empty;
                default:
                    return null;
            }
        }

        public bool HasChildren
        {
            get
            {
                return this._children.Count > 0;
            }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }
        
        /// <summary>
        /// A null parent makes this a root; the dialog allows moving only such nodes.
        /// </summary>
        public ITreeTableNode Parent
        {
            get 
            { 
                return null; 
            }
        }

        /// <summary>
        /// This does nothing, matching IsEditable returning false for every column.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        { 
        }

        /// <summary>
        /// This does nothing; roots are reordered through the model's Sentinel.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            
        }

        #endregion ITreeTableNode Members

        #region Private methods

        /// <summary>
        /// Joins the pairs whose key and value are both non-blank as "key: value ", keeping the
        /// trailing space. For example, ("Type","PLC") and ("Port","") give "Type: PLC ". Null
        /// Descriptions give an empty string.
        /// </summary>
        private string FormatDescription()
        {
            string description = string.Empty;
            if (null != _data.Descriptions)
            {
                foreach (var tuple in _data.Descriptions)
                {
                    if (!(string.IsNullOrWhiteSpace(tuple.Item1) || string.IsNullOrWhiteSpace(tuple.Item2)))
                    {
                        description += tuple.Item1 + ": " + tuple.Item2 + " ";
                    }
                }
            }
            
            return description;
        }
        #endregion
    }

    /// <summary>
    /// A leaf row showing one description pair: the key in the identifier column and the value in
    /// the description column.
    /// </summary>
    internal class FavoriteChildNode : ITreeTableNode
    {
        #region Member

        private ITreeTableNode _parent = null;
        private string _stKey = string.Empty;
        private string _stValue = string.Empty;
        /// <summary>
        /// A fresh Guid per instance; StoreExpandedNodes and RestoreExpandedNodes match rows by it.
        /// </summary>
        private Guid _uniqueID = Guid.NewGuid();

        #endregion

        #region Constructors

        /// <summary>
        /// A null parent raises ArgumentException. The key and value are stored as given, including
        /// null.
        /// </summary>
        internal FavoriteChildNode(ITreeTableNode parent, string stKey, string stValue)
        {
            if(null == parent)
            {
                throw new ArgumentException("Cannot add node as parent is null!");
            }

            _parent = parent;
            _stKey = stKey;
            _stValue = stValue;
        }
        #endregion

        #region Public Properties

        public Guid UniqueID
        {
            get
            {
                return this._uniqueID;
            }
        }

        #endregion

        #region ITreeTableNode Members

        /// <summary>
        /// A leaf has no children, so ChildCount is 0, GetChild yields null and GetIndex yields -1.
        /// </summary>
        public int ChildCount
        {
            get
            {
                return 0;
            }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return null;
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case FavoritesModel.COLUMN_IDENTIFIER:
                    return this._stKey;
                case FavoritesModel.COLUMN_DESCRIPTION:
                    return this._stValue;
                default:
                    return null;
            }
        }

        public bool HasChildren
        {
            get
            {
                return false;
            }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// A non-null parent marks this as a description row, for which UpdateControlStates
        /// disables delete and move.
        /// </summary>
        public ITreeTableNode Parent
        {
            get
            {
                return this._parent;
            }
        }

        /// <summary>
        /// This does nothing, matching IsEditable returning false for every column.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            
        }

        #endregion ITreeTableNode Members
    }
    #endregion
}
