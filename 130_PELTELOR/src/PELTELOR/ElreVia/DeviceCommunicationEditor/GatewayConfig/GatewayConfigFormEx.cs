/*
 * Runs a modal dialog that reads a gateway's router configuration, shows it as a tree of main
 * networks, their subnets and their settings, lets the user add, edit, reorder and delete rows,
 * and writes the result back. Initialize binds the tree view to a GatewayConfigModel and collects
 * one config interface per driver type; creating the window handle then loads the online
 * configuration through a GatewayController into that model. Each root row lines up with a
 * CmpRouterInstance whose InstanceNr equals the row index, and every move or delete
 * re-synchronises that numbering and the subnet lists by matching driver GUIDs. New rows start as
 * dummy nodes that are removed when their edit is cancelled or, when it is accepted, get a created
 * driver plus default setting rows. OK or Return outside an edit copies each setting row's value
 * into its driver and saves through the controller.
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Net;
    using System.Diagnostics;

    using ElreVia.Core;
    using static PELTELOR.ElreVia.Core.SystemInstances;
    using ElreVia.Core.OnlineHelp;
    using ElreVia.Core.Online;
    using ElreVia.Core.Components;
    using ElreVia.Core.Views;
    using ElreVia.Utilities;
    using ElreVia.Controls.Controls;

    /// <summary>
    /// Main Form for the Gateway configuration
    /// </summary>
    [AssociatedOnlineHelpTopic(@"elrevia.chm::/Communication_Settings.htm")]
    public class GatewayConfigFormEx : System.Windows.Forms.Form
    {

        /// <summary>
        /// Deferred-show timer; it exists only between ShowDialogAsyncronously and its first tick,
        /// where it is disposed and cleared.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView   _treeTableView;
        private System.Windows.Forms.Label     _noteLabel;
        private System.Windows.Forms.Button    _okButton;
        private System.Windows.Forms.Button    _cancelButton;
        private System.Windows.Forms.Button _btnMoveUp;
        private System.Windows.Forms.Button _btnMoveDown;
        private System.Windows.Forms.Button _btnDelete;
        private System.Windows.Forms.Button _btnAdd;

        /// <summary>
        /// Holds the online router instances and drivers read from the gateway; its
        /// OnlineRouterInstances list is kept in the same order as the root rows of the tree,
        /// because several methods use a root row index directly as an index into that list.
        /// </summary>
        private GatewayController   _controller   = new GatewayController();

        /// <summary>
        /// Tree data shown by _treeTableView: root children of the sentinel are main network rows,
        /// below them setting and subnet rows, and below each subnet its setting rows.
        /// </summary>
        private GatewayConfigModel  _model        = new GatewayConfigModel();

        /// <summary>
        /// Set while a context menu opened by this form is being displayed; MouseUp and the Add
        /// button do nothing while it is true.
        /// </summary>
        private bool _bSuppressStandardCommands = false;

        /// <summary>
        /// Set while default setting rows are added after an accepted edit; AfterEditAccepted
        /// returns at once while it is true, so those additions cannot re-enter it.
        /// </summary>
        private bool _bIsInAddChildren = false;

        /// <summary>
        /// Config interfaces keyed by interface type, filled by LoadInterfaceDrivers; they supply
        /// the available settings for rows that have no live driver yet and are exposed to other
        /// code through Interfaces.
        /// </summary>
        private LDictionary<GatewayConfigInterfaceType, IGatewayConfigInterface>   _ldictInterfaceIDsToName = new LDictionary<GatewayConfigInterfaceType,IGatewayConfigInterface>();

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Gateway, address and config port are replaced by Initialize and read each time the
        /// online gateway is fetched for loading or saving.
        /// </summary>
        private IPAddress _ipaddress = null;
        private IGateway _gateway = null;
        private ushort _usConfigPort = 11743;
        /// <summary>
        /// Unique instance GUIDs of expanded main network and subnet rows, captured before a move
        /// and reapplied after it.
        /// </summary>
        private LList<Guid> _storedExpandedNodeGuids = new LList<Guid>();

        #region Construction

        public GatewayConfigFormEx()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the dialog after a 200 ms delay instead of at once; the owner travels in the timer
        /// Tag and must be an IWin32Window or null, because the tick handler casts it to that.
        /// </summary>
        public void ShowDialogAsyncronously(Object owner)
        {
            //we use a timer to ensure the plug-in is loaded!
            _timer = new Timer();
            _timer.Interval = 200;
            _timer.Tag = owner;
            _timer.Tick += new EventHandler(_timer_Tick);
            _timer.Start();
        }

        /// <summary>
        /// The handler is removed and the timer stopped before ShowDialog because ShowDialog runs
        /// its own message loop until the form closes, and a still running timer would tick again
        /// inside that loop and try to show the dialog a second time. The timer is disposed only
        /// after the dialog has returned.
        /// </summary>
        void _timer_Tick(object sender, EventArgs e)
        {
            if (_timer != null)
            {
                _timer.Tick -= new EventHandler(_timer_Tick);
                _timer.Stop();
                ShowDialog((IWin32Window)_timer.Tag);
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Loading happens when the handle is created, that is when the dialog is first shown, so
        /// Initialize must have been called before; LoadOnlineConfig relies on the model binding,
        /// gateway and address it sets. Helper.GatewayController is published first because the
        /// edit and delete code reaches the controller through it.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Helper.GatewayController = this._controller;

            //load settings
            LoadOnlineConfig();
        }

        /// <summary>
        /// Stores the connection parameters, puts the buttons into the no-selection state, binds
        /// the model to the tree view, hooks its events and registers this form in
        /// Helper.GatewayConfigForm, which IsUnusedSettingAvailable reads back. Call it once before
        /// showing; each further call would subscribe every handler again.
        /// </summary>
        public void Initialize(IGateway gateway, IPAddress ipaddress, ushort usConfigPort)
        {
            this._gateway = gateway;
            this._usConfigPort = usConfigPort;
            this._ipaddress = ipaddress;

            this._btnMoveDown.Enabled = false;
            this._btnMoveUp.Enabled = false;
            this._btnDelete.Enabled = false;
            this._btnAdd.Enabled = true;

            // The model must be bound before the handle exists, since LoadOnlineConfig fills it
            // and then asks the view for the view nodes of the rows it added.
            this._treeTableView.Model = this._model;
            this._treeTableView.KeepColumnWidthsAdjusted = true;
            this._treeTableView.SelectionChanged += new EventHandler(_treeTableView_SelectionChanged);
            this._treeTableView.MultiSelect = false;
            this._treeTableView.ShowLines = false;
            this._treeTableView.ShowRootLines = true;
            this._treeTableView.OpenEditOnDblClk = true;
            // Gives the two columns widths in the proportion 40 to 60.
            this._treeTableView.DistributeColumnWidths(new int[]{40, 60});
            this._treeTableView.BeforeEdit += new TreeTableViewEditEventHandler(_treeTableView_BeforeEdit);
            this._treeTableView.AfterEditAccepted += new TreeTableViewEditEventHandler(_treeTableView_AfterEditAccepted);
            this._treeTableView.AfterEditCancelled += new TreeTableViewEditEventHandler(_treeTableView_AfterEditCancelled);
            this._treeTableView.MouseUp += new MouseEventHandler(_treeTableView_MouseUp);
            this._treeTableView.KeyUp += new KeyEventHandler(_treeTableView_KeyUp);
            this._treeTableView.KeyDown += new KeyEventHandler(_treeTableView_KeyDown);

            Helper.GatewayConfigForm = this;

            LoadInterfaceDrivers();
        }

        /// <summary>
        /// Asks the component factory for an instance of each driver constant in Helper
        /// (BLK_DRV_COM, BLK_DRV_SHARED_MEM, BLK_DRV_UDP, BLK_DRV_TCP, ROUTER) and registers every
        /// instance that implements IGatewayConfigInterface under its InterfaceType. Kinds the
        /// factory does not supply are skipped; an exception stops the remaining registrations and
        /// is only traced, so the dictionary keeps whatever was added before it.
        /// </summary>
        private void LoadInterfaceDrivers()
        {
            try
            {
                IGatewayConfigInterface iface = null;

                Object obj = ComponentManager.Singleton.InstanceFactory.CreateInstance(Helper.BLK_DRV_COM, null) as IGatewayConfigInterface;
                if (obj != null)
                {
                    iface = obj as IGatewayConfigInterface;
                    if (iface != null)
                        _ldictInterfaceIDsToName.Add(iface.InterfaceType, iface);
                }

                obj = ComponentManager.Singleton.InstanceFactory.CreateInstance(Helper.BLK_DRV_SHARED_MEM, null) as IGatewayConfigInterface;
                if (obj != null)
                {
                    iface = obj as IGatewayConfigInterface;
                    if (iface != null)
                        _ldictInterfaceIDsToName.Add(iface.InterfaceType, iface);
                }

                obj = ComponentManager.Singleton.InstanceFactory.CreateInstance(Helper.BLK_DRV_UDP, null) as IGatewayConfigInterface;
                if (obj != null)
                {
                    iface = obj as IGatewayConfigInterface;
                    if (iface != null)
                        _ldictInterfaceIDsToName.Add(iface.InterfaceType, iface);
                }

                obj = ComponentManager.Singleton.InstanceFactory.CreateInstance(Helper.BLK_DRV_TCP, null) as IGatewayConfigInterface;
                if (obj != null)
                {
                    iface = obj as IGatewayConfigInterface;
                    if (iface != null)
                        _ldictInterfaceIDsToName.Add(iface.InterfaceType, iface);
                }

                 obj = ComponentManager.Singleton.InstanceFactory.CreateInstance(Helper.ROUTER, null) as IGatewayConfigInterface;
                 if (obj != null)
                 {
                     iface = obj as IGatewayConfigInterface;
                     if (iface != null)
                         _ldictInterfaceIDsToName.Add(iface.InterfaceType, iface);
                 }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Clears the static edit flag and the Helper back-reference so a later dialog does not
        /// start with a stale edit state or reach this form after its handle is gone.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            _bSuppressStandardCommands = false;
            ConfigNodeEditor.IsInEditOperation = false;
            Helper.GatewayConfigForm = null;

            base.OnHandleDestroyed (e);
        }

        /// <summary>
        /// Escape (key code 27) and Return (13) are consumed here for the whole form and return
        /// true, so WinForms never passes them on to the accept and cancel buttons; an open cell
        /// edit is therefore ended instead of the dialog closing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            //KeyPreview not possible, because CellTextBox uses ProcessCmdKey, too.
            //Therefore one ProcessCmdKey in GatewayConfigForm.
            if (msg.WParam.ToInt32() == 27)
            {
                HandleEscapeKey();
                return true;
            }
            else if (msg.WParam.ToInt32() == 13 || msg.WParam.ToInt32() == 13)
            {
                HandleReturnEnterKey();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Space on a focused setting value cell starts editing; marking the key as handled keeps
        /// the tree view from also treating it as ordinary input.
        /// </summary>
        void _treeTableView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
            {
                e.Handled = HandleSpaceKey();
            }
        }

        /// <summary>
        /// Delete removes the selected row; Space is retried on key-up only when this event was not
        /// marked handled.
        /// </summary>
        void _treeTableView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                HandleDelKey();
            }
            else if (e.KeyCode == Keys.Space)
            {
                if (!e.Handled)
                    HandleSpaceKey();
            }
        }

        /// <summary>
        /// Returns true only when no edit is running, exactly one row is selected, that row is a
        /// Setting and its focused column is the setting column; the static edit flag is set before
        /// BeginEdit so that Return and Escape later know an edit is open.
        /// </summary>
        private bool HandleSpaceKey()
        {
            bool ret = false;
            if (!ConfigNodeEditor.IsInEditOperation && this._treeTableView.SelectedNodes.Count == 1 && ((ConfigNodeData)this._treeTableView.SelectedNodes[0].CellValues[Helper.COLUMN_INTERFACE]).ConfigType == ConfigNodeType.Setting)
            {
                int col = -1;
                if (this._treeTableView.SelectedNodes[0].IsFocused(out col) && col == Helper.COLUMN_SETTING)
                {
                    ConfigNodeEditor.IsInEditOperation = true;
                    this._treeTableView.SelectedNodes[0].BeginEdit(Helper.COLUMN_SETTING);
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Acts only on a single selection; Initialize switches multi-select off, so more than one
        /// row is not expected here.
        /// </summary>
        private void HandleDelKey()
        {
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                DeleteNode();
            }
        }

        /// <summary>
        /// With an edit running, Return commits it: focus moves back to the interface column and
        /// EndEdit with the cancel argument false stores the value. Without an edit, Return acts
        /// like OK: the configuration is saved under a wait cursor and the dialog closes.
        /// </summary>
        private bool HandleReturnEnterKey()
        {
            if (ConfigNodeEditor.IsInEditOperation && this._treeTableView.SelectedNodes.Count == 1)
            {
                ConfigNodeEditor.IsInEditOperation = false;
                this._treeTableView.SelectedNodes[0].Focus(Helper.COLUMN_INTERFACE);
                this._treeTableView.SelectedNodes[0].EndEdit(Helper.COLUMN_INTERFACE, false);		//Set Value in grid
                return true;
            }
            Cursor.Current = Cursors.WaitCursor;
            SaveOnlineConfig();
            Cursor.Current = Cursors.Default;
            Close();
            return true;
        }

        /// <summary>
        /// With an edit running, Escape cancels it, and when the edited row is a dummy row that was
        /// just being created it is removed from the model so no empty row remains. Without an
        /// edit, Escape closes the dialog without saving.
        /// </summary>
        private void HandleEscapeKey()
        {
            if (ConfigNodeEditor.IsInEditOperation && this._treeTableView.SelectedNodes.Count == 1)
            {
                ConfigNodeEditor.IsInEditOperation = false;
                this._treeTableView.SelectedNodes[0].EndEdit(Helper.COLUMN_INTERFACE, true);
                ConfigNodeData cnData = this._treeTableView.SelectedNodes[0].CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;
                if (cnData != null && cnData.IsDummy)
                {
                    ConfigNode cfgNode = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as ConfigNode;
                    this._model.RemoveNode(cfgNode.Parent as ConfigNode, cfgNode);
                }
            }
            else
            {
                Close();
            }
         }

        #endregion

        #region Event Handling

        /// <summary>
        /// Shows the frame's context menu two pixels right of and below the pointer, filtered by
        /// CanExecuteStandardCommand to the three add commands; the flag is set around the call so
        /// further right clicks are ignored while it is true.
        /// </summary>
        private void _treeTableView_MouseUp(object sender, MouseEventArgs e)
        {
            //open contex menu
            if (!_bSuppressStandardCommands && e.Button == MouseButtons.Right)
            {
                 _bSuppressStandardCommands = true;
                 ContextMenuFilterCallback filter = new ContextMenuFilterCallback(CanExecuteStandardCommand);
                 PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.DisplayContextMenu(Guid.Empty, null, filter, this._treeTableView, new Point(e.X + 2, e.Y + 2));
                 _bSuppressStandardCommands = false;
            }
        }

        private void _treeTableView_BeforeEdit(object sender, TreeTableViewEditEventArgs e)
        {
        }

        /// <summary>
        /// A cancelled edit on a dummy row deletes that row. The test is on the enum name, so
        /// MainNetworkDummy, SubNetDummy and SettingDummy all match while the real node types keep
        /// their rows.
        /// </summary>
        private void _treeTableView_AfterEditCancelled(object sender, TreeTableViewEditEventArgs e)
        {
            ConfigNode node = this._treeTableView.GetModelNode(e.Node) as ConfigNode;
            if (node.ConfigType.ToString().Contains("Dummy"))
            {
                _model.RemoveNode(node.Parent as ConfigNode, node);
            }
        }

        /// <summary>
        /// Adds one setting row for each non-advanced setting of the node's interface, and only for
        /// main network and subnet nodes. The live driver found by the controller for the node's
        /// type and driver GUID is preferred; without one, the interface from the dictionary is
        /// used. Rows are added inside one BeginUpdate/EndUpdate batch.
        /// </summary>
        private void AfterEditAddDefaultSettings(ConfigNode node)
        {
            if (node == null)
                return;

            if (node.ConfigType == ConfigNodeType.MainNetwork || node.ConfigType == ConfigNodeType.SubNet)
            {
                try
                {
                    bool bCreateInterface = true;
                    IGatewayConfigInterface iface = Helper.GatewayController.FindConfigInterface(node.InterfaceType, node.AssociatedDriverGuid);

                    if (iface == null)
                    {
                        iface = this._ldictInterfaceIDsToName[node.InterfaceType];
                    }
                    else
                    {
                        bCreateInterface = false;
                    }

                    this._treeTableView.BeginUpdate();

                    //Check which settings to display
                    foreach (GatewayDefaultConfigSetting setting in iface.InterfaceSettingsAvailable)
                    {
                        if (setting.IsAdvancedSetting == false)
                        {
                            //show only simple settings
                            String strValue = String.Empty;
                            // Only with an existing driver does the Name row show the driver's
                            // current name; every other row, and Name for a new driver, takes the
                            // first default value, or an empty string when the setting has no
                            // defaults.
                            if (!bCreateInterface && setting.ConfigString == "Name")
                            {
                                strValue = ((ICmpBlkDrv)iface).Name;
                            }
                            else if (setting.DefaultValues != null && setting.DefaultValues.Count > 0)
                            {
                                strValue = (String)setting.DefaultValues[0];
                            }

                            //Add documentation for setting, for example UDP EndPointAdress and UDP Port
                            ConfigNode newConfigNode = new ConfigNode(node.AssociatedDriverGuid, setting.AssociatedInterface, ConfigNodeType.Setting, setting.ConfigNodeEditor, Strings.IconEmpty,
                                setting.ConfigString, setting.HumanReadableName, strValue);
                            newConfigNode.Documentation = setting.Documentation;
                            _model.AddNode(node, newConfigNode);
                        }
                    }
                }
                catch
                {
                    //no settigns available still closed the edit -> not nice but better then a crash
                }
                finally
                {
                    this._treeTableView.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Creates the online objects behind a newly accepted row. For a main network, a new router
        /// instance gets a freshly created driver of the chosen interface type, wrapped in a driver
        /// reference, as its main net. For a subnet, the parent row's root index picks the router
        /// instance and the new driver reference is added to it. In both cases the row stores the
        /// driver's GUID so later lookups and saving can find the driver.
        /// </summary>
        private void AfterEditAddDriverInfrastructure(ConfigNode node)
        {
            if (node == null)
                return;

            //We add a MainNetwork or a SubNetwork, before we add a new settings
            if (node.ConfigType == ConfigNodeType.MainNetwork)
            {
                CmpRouterInstance routerInstance = this._controller.CreateRouterInstance();
                if (routerInstance != null)
                {
                    ICmpBlkDrv driver = this._controller.CreateDriver(node.InterfaceType);
                    if (driver != null)
                    {
                        IBlockDriverReference driverRef = this._controller.CreateDriverRef(driver);
                        if (driverRef != null)
                        {
                            routerInstance.MainNet = driverRef;
                            // Numbers the instance as the last entry of OnlineRouterInstances, for
                            // example 2 when there are three; SaveOnlineConfig matches InstanceNr
                            // against the root row index, so this pairs the instance with the new
                            // row when that row is the last root row.
                            routerInstance.InstanceNr = this._controller.OnlineRouterInstances.Count - 1;
                            node.AssociatedDriverGuid = ((IGatewayConfigInterface)driver).AssociatedDriverGuid;
                        }
                    }
                }
            }
            else if (node.ConfigType == ConfigNodeType.SubNet)
            {
                TreeTableViewNode parentViewNode = this._treeTableView.GetViewNode(node.Parent);
                if (parentViewNode != null)
                {
                    // The root row index doubles as index into OnlineRouterInstances; a parent at
                    // row 1 selects the second router instance.
                    int parentIndex = parentViewNode.Index;
                    CmpRouterInstance routerInstance = this._controller.OnlineRouterInstances[parentIndex];
                    if (routerInstance != null)
                    {
                        ICmpBlkDrv driver = this._controller.CreateDriver(node.InterfaceType);
                        if (driver != null)
                        {
                            IBlockDriverReference driverRef = this._controller.CreateDriverRef(driver);
                            this._controller.AddSubnet(routerInstance, driverRef);
                            //store driver GUID with instance, so that we always have the connection between definition and instance
                            node.AssociatedDriverGuid = ((IGatewayConfigInterface)driver).AssociatedDriverGuid;
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Handles a committed edit. Rows flagged IsNew show their documentation and get their
        /// driver objects; then default setting rows are added under network rows with the re-entry
        /// flag set. Errors are only traced, and afterwards the row is marked as no longer new.
        /// </summary>
        private void _treeTableView_AfterEditAccepted(object sender, TreeTableViewEditEventArgs e)
        {
            if (this._bIsInAddChildren)
                return;
            
            ConfigNode node = this._treeTableView.GetModelNode(e.Node) as ConfigNode;
            // IsChanged is set for every accepted edit, before any step that can fail.
            node.IsChanged = true;

            try
            {
                if (node.IsNew)
                {
                    _noteLabel.Text = node.Documentation;

                    AfterEditAddDriverInfrastructure(node);
                }

                // The flag is cleared after the try as well as on success, so a traced exception
                // does not leave later edits ignored.
                this._bIsInAddChildren = true;
                AfterEditAddDefaultSettings(node);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            node.IsNew = false;
            this._bIsInAddChildren = false;

            // expand node
            e.Node.Expand();
            // raise the changed event of the model to update corresponding columns
            this._model.RaiseChanged(new TreeTableModelEventArgs(node.Parent, e.Node.Index, node));
        }

        /// <summary>
        /// Updates the buttons and the note label for the selection. Delete and Add are enabled for
        /// any single row; the move buttons only where a neighbour of the same kind exists. A root
        /// main network can move down unless it is the last of Sentinel.ChildCount roots and up
        /// unless it is the first. A subnet can move only within the subnet block of its parent,
        /// which starts at the parent's first SubNet child.
        /// </summary>
        private void _treeTableView_SelectionChanged(object sender, EventArgs e)
        {
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                ConfigNode cfgNode = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as ConfigNode;
                if (cfgNode != null)
                {
                    //switch move-buttons on or off
                    this._btnDelete.Enabled = true;
                    this._btnAdd.Enabled = true;
                    this._btnMoveDown.Enabled = false;
                    this._btnMoveUp.Enabled = false;
                    _noteLabel.Text = cfgNode.Documentation;
                    if (cfgNode.ConfigType == ConfigNodeType.MainNetwork)
                    {
                        if (this._treeTableView.SelectedNodes[0].Index < this._model.Sentinel.ChildCount - 1)
                            this._btnMoveDown.Enabled = true;
                        if (this._treeTableView.SelectedNodes[0].Index > 0)
                            this._btnMoveUp.Enabled = true;
                    }
                    else if (cfgNode.ConfigType == ConfigNodeType.SubNet)
                    {
                        ConfigNode parent = cfgNode.Parent as ConfigNode;
                        if (parent != null)
                        {
                            int iIndex = parent.GetIndex(cfgNode);
                            // Example: children [Setting, Setting, SubNet, SubNet] give iJndex 2,
                            // so the subnet at index 2 can move down but not up, and the one at
                            // index 3 can move up but not down. Because the selected node is
                            // itself a subnet of this parent, the search always finds a match.
                            int iJndex = 0;
                            //Find first subnet node
                            for (int kndex = 0; kndex < parent.ChildCount; kndex++)
                                if (parent.Children[kndex].ConfigType == ConfigNodeType.SubNet)
                                {
                                    iJndex = kndex;
                                    break;
                                }
                            //Do we have more than the first subnet node
                            if (iIndex < parent.ChildCount - 1)
                                this._btnMoveDown.Enabled = true;
                            //Do we have a subnet node above
                            if (iIndex > iJndex)
                                this._btnMoveUp.Enabled = true;
                        }
                    }
                }
            }
            else
            {
                // No row or several rows selected: only Add stays enabled and the label returns to
                // the generic hint.
                this._noteLabel.Text = Strings.Info_SelectItemForAdditionalInfo;
                this._btnMoveDown.Enabled = false;
                this._btnMoveUp.Enabled = false;
                this._btnDelete.Enabled = false;
                this._btnAdd.Enabled = true;
            }
        }


        /// <summary>
        /// Dictionary containing all interface definition by there cooresponding interface type enums
        /// </summary>
        internal LDictionary<GatewayConfigInterfaceType, IGatewayConfigInterface> Interfaces
        {
            get
            {
                return this._ldictInterfaceIDsToName;
            }
        }


        /// <summary>
        /// The model node of the single selected row, or null when zero or several rows are
        /// selected.
        /// </summary>
        public ConfigNode SelectedNode
        {
            get
            {
                if (this._treeTableView.SelectedNodes.Count == 1)
                    return this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as ConfigNode;
                return null;
            }
        }

        ///<summary>
        ///Return true if the user has still settings available to add settings
        ///</summary>
        internal bool IsUnusedSettingAvailable(ConfigNode viewNode)
        {
            // Returns true when the node's interface type offers at least one setting whose
            // HumanReadableName matches no child row ID. Example: available settings A and B with
            // only a child row A gives true, because B is missing. It returns false for a null
            // node, a type missing from the dictionary of the registered form, a node with no view
            // row, or an interface whose settings all appear.
            if (viewNode != null)
            {
                IGatewayConfigInterface gwInterface = null;
                if (Helper.GatewayConfigForm.Interfaces.TryGetValue(viewNode.InterfaceType, out gwInterface))
                {
                    TreeTableViewNode node = _treeTableView.GetViewNode(viewNode);
                    if (node != null)
                    {
                        foreach (GatewayDefaultConfigSetting defaultSetting in gwInterface.InterfaceSettingsAvailable)
                        {
                            bool bFound = false;
                            foreach (TreeTableViewNode treeNode in node.Nodes)
                            {
                                ConfigNodeData cnData = treeNode.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;
                                if (cnData.ID == defaultSetting.HumanReadableName)
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Is the entry one of the default interfaces created by ElreVia
        /// </summary>
        /// <param name="inst">name to check</param>
        /// <returns></returns>
        private bool IsDefaultInterface(CmpRouterInstance inst)
        {
            // Recognises the built-in entries only by the name of their main net driver;
            // LoadOnlineConfig marks such rows and every row beneath them read-only. The caller
            // has already checked that MainNet is not null.
            if (inst != null)
            {
                if (inst.MainNet.Name == "ether x" || inst.MainNet.Name == "BlkDrvShm" || inst.MainNet.Name == "ether localhost")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the gateway, loads its router instances through the controller and rebuilds the
        /// tree: one root row per instance whose main net driver implements
        /// IGatewayConfigInterface, its online setting rows, then one row per subnet driver with
        /// that subnet's setting rows. Instances without a main net or with another kind of driver
        /// produce no row. The read-only state of a built-in entry is copied to every row beneath
        /// it.
        /// </summary>
        private void LoadOnlineConfig()
        {
            //create a general error message
            bool bSucceed = false;
            // Tracks whether BeginUpdate is open, so the catch can close it.
            bool bInUpdate = false;
            // Starts as the failure text and is replaced only on success, so a null gateway or a
            // false Load reports failure without any exception.
            String strNote = Strings.Info_ReadingGatewayConfigFailed;

            try
            {
                _noteLabel.Text = Strings.Info_LoadingGatewayConfiguration;

                // The gateway is fetched anew from the stored gateway, address and port both here
                // and in SaveOnlineConfig.
                IOnlineDevice5 gateway = GatewayController.GetOnlineGateway(_gateway, this._ipaddress, this._usConfigPort);

                if (gateway != null && this._controller.Load(gateway))
                {
                    this._treeTableView.BeginUpdate();
                    bInUpdate = true;

                    //Process the online router instances
                    foreach (CmpRouterInstance inst in this._controller.OnlineRouterInstances)
                    {
                        //A driver needs to be available
                        if (inst.MainNet != null)
                        {
                            IGatewayConfigInterface mainNetworkIface = inst.MainNet.Driver as IGatewayConfigInterface;
                            if (mainNetworkIface != null)
                            {
                                int mainNetworkParentIndex = -1;

                                //Create the main network driver config node under the root of the tree view
                                ConfigNode mainNetworkConfigNode = new ConfigNode(mainNetworkIface.AssociatedDriverGuid, mainNetworkIface.InterfaceType,
                                    ConfigNodeType.MainNetwork, GatewayConfigNodeEditorType.EditorNone, Strings.IconNetworkAdapter, String.Empty, mainNetworkIface.HumanReadableName, String.Empty);

                                mainNetworkConfigNode.Documentation = Helper.GetInterfaceDocumentation(mainNetworkIface.InterfaceType);

                                //Disallow editing on the default interfaces (Ethernet, Shared Memory, local host)
                                if (IsDefaultInterface(inst))
                                    mainNetworkConfigNode.IsReadOnly = true;

                                // AddNode returns the root index of the new row, which is then
                                // used to fetch the node back from the sentinel as parent for its
                                // setting and subnet rows.
                                mainNetworkParentIndex = this._model.AddNode(null, mainNetworkConfigNode);

                                //Now for all settings in the main network driver create a configuration sub node
                                foreach (GatewayOnlineConfigSetting setting in mainNetworkIface.InterfaceSettingsOnline)
                                {
                                    ConfigNode settingsConfigNode = new ConfigNode(mainNetworkIface.AssociatedDriverGuid, mainNetworkIface.InterfaceType,
                                        ConfigNodeType.Setting, setting.AssociatedDefaultSetting.ConfigNodeEditor, Strings.IconEmpty,
                                        setting.AssociatedDefaultSetting.ConfigString, setting.AssociatedDefaultSetting.HumanReadableName, setting.Value);
                                    settingsConfigNode.Documentation = setting.AssociatedDefaultSetting.Documentation;
                                    settingsConfigNode.IsReadOnly = mainNetworkConfigNode.IsReadOnly;
                                    _model.AddNode(this._model.Sentinel.GetChild(mainNetworkParentIndex) as ConfigNode, settingsConfigNode);
                                }

                                //Now process the subnet interfaces of the main net driver
                                if (inst.SubnetInterfaces != null)
                                {
                                    foreach (IBlockDriverReference subNetBlockRef in inst.SubnetInterfaces)
                                    {
                                        IGatewayConfigInterface subNetIface = subNetBlockRef.Driver as IGatewayConfigInterface;
                                        if (subNetIface != null)
                                        {
                                            //Create a new config node for the subnet interface
                                            ConfigNode subNetConfigNode = new ConfigNode(subNetIface.AssociatedDriverGuid, subNetIface.InterfaceType,
                                                ConfigNodeType.SubNet, GatewayConfigNodeEditorType.EditorNone, Strings.IconNetworkAdapterSubnet,
                                                String.Empty, subNetIface.HumanReadableName, String.Empty);
                                            //Get and set the documentation for the subnet interface node!
                                            subNetConfigNode.Documentation = Helper.GetInterfaceDocumentation(subNetIface.InterfaceType);
                                            subNetConfigNode.IsReadOnly = mainNetworkConfigNode.IsReadOnly;
                                            _model.AddNode(this._model.Sentinel.GetChild(mainNetworkParentIndex) as ConfigNode, subNetConfigNode);

                                            //Now for all settings in the subnet driver create a configuration sub node under the subnet interface node we created above
                                            foreach (GatewayOnlineConfigSetting setting in subNetIface.InterfaceSettingsOnline)
                                            {
                                                ConfigNode settingsConfigNode = new ConfigNode(subNetIface.AssociatedDriverGuid, subNetIface.InterfaceType,
                                                    ConfigNodeType.Setting, setting.AssociatedDefaultSetting.ConfigNodeEditor, Strings.IconEmpty,
                                                    setting.AssociatedDefaultSetting.ConfigString, setting.AssociatedDefaultSetting.HumanReadableName, setting.Value);
                                                settingsConfigNode.Documentation = setting.AssociatedDefaultSetting.Documentation;
                                                settingsConfigNode.IsReadOnly = mainNetworkConfigNode.IsReadOnly;

                                                // Subnet settings are attached directly to the
                                                // subnet node, and the insert event is raised by
                                                // hand for each one so the view learns of the new
                                                // child.
                                                int childIndex = subNetConfigNode.AddChild(settingsConfigNode);
                                                _model.RaiseInserted(new TreeTableModelEventArgs(subNetConfigNode, childIndex, settingsConfigNode));
                                            }
                                        }
                                    }
                                }

                                //expand the node
                                this._treeTableView.GetViewNode(mainNetworkConfigNode).Expand();
                            }
                        }
                    }

                    bInUpdate = false;
                    this._treeTableView.EndUpdate();
                    strNote = Strings.Info_SelectItemForAdditionalInfo;
                    bSucceed = true;
                }
            }
            catch (Exception ex)
            {
                // Closes an open batch update so the tree can show the error rows added below.
                if (bInUpdate)
                    this._treeTableView.EndUpdate();
                strNote = Strings.Info_ReadingGatewayConfigFailed + " " + ex.Message;
            }

            _noteLabel.Text = strNote;

            // On failure a single error root is added with one child whose text names the
            // configured address, and all rows are expanded so the message is visible. This path
            // reads _ipaddress, so Initialize must have supplied an address.
            if (bSucceed == false)
            {
                int parentIdx = _model.AddNode(null, new ConfigNode(ConfigNodeType.MainNetwork, GatewayConfigNodeEditorType.EditorNone, Strings.IconError, Strings.Error, String.Empty));
                strNote = String.Format(Strings.Error_CheckGwSettings, this._ipaddress.ToString());
                _model.AddNode(this._model.Sentinel.GetChild(parentIdx) as ConfigNode, new ConfigNode(ConfigNodeType.Setting, GatewayConfigNodeEditorType.EditorNone, Strings.IconEmpty, strNote, String.Empty));
                this._treeTableView.ExpandAll();
            }
        }

        /// <summary>
        /// Copies the edited values back into the drivers and saves through the controller. Each
        /// root row is paired with the router instance whose InstanceNr equals its index; rows of
        /// interface type ROUTER are skipped. Setting rows of a root write to the main net driver,
        /// and every child row of a subnet writes to that subnet's driver, with values read from
        /// the view cells rather than from the model nodes. An exception is reported through the
        /// message service and Save is then not reached.
        /// </summary>
        private void SaveOnlineConfig()
        {
            try
            {
                IOnlineDevice5 gateway = GatewayController.GetOnlineGateway(_gateway, this._ipaddress, this._usConfigPort);
                if (gateway != null)
                {
                    for (int totrIndex = 0; totrIndex < this._model.Sentinel.ChildCount; totrIndex++)
                    {
                        ConfigNode parentNode = this._model.Sentinel.GetChild(totrIndex) as ConfigNode;
                        TreeTableViewNode parentViewNode = this._treeTableView.GetViewNode(parentNode);
                        if (parentNode != null && parentViewNode != null)
                        {//Skip possible router node in TreeTableModel
                            if (parentNode.InterfaceType != GatewayConfigInterfaceType.ROUTER)
                            {
                                foreach (CmpRouterInstance inst in this._controller.OnlineRouterInstances)
                                {//Don't access ViewNode's child, but ModelNode's child
                                    if (inst.InstanceNr == totrIndex)
                                    {
                                        IGatewayConfigInterface abstractDrv = this._controller.FindConfigInterface(parentNode.InterfaceType, parentNode.AssociatedDriverGuid);
                                        if (abstractDrv == null)
                                        {
                                            // No driver for this row: leave the instance loop and
                                            // continue with the next root row.
                                            break;
                                        }
                                        foreach (ConfigNode sndNode /*subordinate node*/ in parentNode.Children)
                                        {
                                            if (sndNode.ConfigType == ConfigNodeType.Setting)
                                            {
                                                //update setting value in driver
                                                abstractDrv.UpdateSetting(this._treeTableView.GetViewNode(sndNode).CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData);
                                            }
                                            else if (sndNode.ConfigType == ConfigNodeType.SubNet)
                                            {
                                                IGatewayConfigInterface subDrv = this._controller.FindConfigInterface(sndNode.InterfaceType, sndNode.AssociatedDriverGuid);
                                                if (subDrv != null)
                                                {
                                                    foreach (ConfigNode settingNode in sndNode.Children)
                                                    {
                                                        subDrv.UpdateSetting(this._treeTableView.GetViewNode(settingNode).CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData);
                                                    }
                                                }
                                            }
                                        }
                                        // At most one instance is used per root index, so the
                                        // search stops after the first match.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Save runs once after all rows were written, whether or not any row found its
                    // instance.
                    this._controller.Save();
                }
            }
            catch (Exception ex)
            {
                Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// Same sequence as Return outside an edit: save under a wait cursor, then close.
        /// </summary>
        private void _okButton_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            SaveOnlineConfig();
            Cursor.Current = Cursors.Default;
            Close();
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Swaps the selected row with the one below, marks both changed and raises structure
        /// events for both positions, then reorders the controller data to match: router instance
        /// numbers for root rows, the parent's subnet list for nested rows. Expansion state is
        /// captured before and reapplied after, and the moved row is selected again. Exceptions are
        /// only traced.
        /// </summary>
        private void _btnMoveDown_Click(object sender, EventArgs e)
        {
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                try
                {
                    int numVisibleRows = StoreExpandedNodes();

                    ConfigNode node = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as ConfigNode;
                    int iIndex = 0;

                    if (node.Parent == null)
                    {
                        //switch main nodes downwards
                        iIndex = this._treeTableView.SelectedNodes[0].Index;
                        // Root swap goes through the sentinel, the parent of all root rows; with
                        // rows [A, B, C] and B selected, indices 1 and 2 are swapped, giving [A,
                        // C, B].
                        this._model.Sentinel.SwapChildren(iIndex, iIndex + 1);
                        ConfigNode node1 = this._model.Sentinel.GetChild(iIndex) as ConfigNode;
                        ConfigNode node2 = this._model.Sentinel.GetChild(iIndex + 1) as ConfigNode;
                        node1.IsChanged = true;
                        node2.IsChanged = true;
                        //raise events
                        _model.RaiseStructureChanged(new TreeTableModelEventArgs(node.Parent, iIndex, node1));
                        _model.RaiseStructureChanged(new TreeTableModelEventArgs(node.Parent, iIndex + 1, node2));
                    }
                    else
                    {
                        //switch subnodes
                        iIndex = node.Parent.GetIndex(node);
                        node.Parent.SwapChildren(iIndex, iIndex + 1);
                        ConfigNode node1 = node.Parent.GetChild(iIndex) as ConfigNode;
                        ConfigNode node2 = node.Parent.GetChild(iIndex + 1) as ConfigNode;
                        node1.IsChanged = true;
                        node2.IsChanged = true;
                        //raise events
                        _model.RaiseStructureChanged(new TreeTableModelEventArgs(node.Parent, iIndex, node1));
                        _model.RaiseStructureChanged(new TreeTableModelEventArgs(node.Parent, iIndex + 1, node2));
                    }
                    if (node.Parent == null)
                    {        //switch instances for root-level
                        UpdateRouterInstanceOrder();
                    }
                    else
                    {        //and the subnet for sub-nodes
                        UpdateSubnetInstanceOrder(node as ConfigNode);
                    }
                    // The moved model node is reselected through its view node at the new
                    // position.
                    this._treeTableView.GetViewNode(node).Selected = true;

                    RestoreExpandedNodes(numVisibleRows);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Mirrors the move-down handler, swapping the selected row with the one above it (index -
        /// 1) and resynchronising the controller data the same way.
        /// </summary>
        private void _btnMoveUp_Click(object sender, EventArgs e)
        {
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                try
                {
                    int numVisibleRows = StoreExpandedNodes();

                    ConfigNode node = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as ConfigNode;
                    int iIndex = 0;
                    if (node.Parent == null)
                    {
                        //switch main nodes upwards
                        iIndex = this._treeTableView.SelectedNodes[0].Index;
                        this._model.Sentinel.SwapChildren(iIndex, iIndex - 1);
                        ConfigNode node1 = this._model.Sentinel.GetChild(iIndex) as ConfigNode;
                        ConfigNode node2 = this._model.Sentinel.GetChild(iIndex - 1) as ConfigNode;
                        node1.IsChanged = true;
                        node2.IsChanged = true;
                        //raise events
                        _model.RaiseStructureChanged(new TreeTableModelEventArgs(node.Parent, iIndex, node1));
                        _model.RaiseStructureChanged(new TreeTableModelEventArgs(node.Parent, iIndex - 1, node2));
                    }
                    else
                    {
                        //switch subnodes upwards
                        iIndex = node.Parent.GetIndex(node);
                        node.Parent.SwapChildren(iIndex, iIndex - 1);
                        ConfigNode node1 = node.Parent.GetChild(iIndex) as ConfigNode;
                        ConfigNode node2 = node.Parent.GetChild(iIndex - 1) as ConfigNode;
                        node1.IsChanged = true;
                        node2.IsChanged = true;
                        //raise events
                        _model.RaiseStructureChanged(new TreeTableModelEventArgs(node.Parent, iIndex, node1));
                        _model.RaiseStructureChanged(new TreeTableModelEventArgs(node.Parent, iIndex - 1, node2));
                    }
                    if (node.Parent == null)
                    {        //switch instances for root-level
                        UpdateRouterInstanceOrder();
                    }
                    else
                    {        //and the subnet     for sub-nodes
                        UpdateSubnetInstanceOrder(node as ConfigNode);
                    }
                    this._treeTableView.GetViewNode(node).Selected = true;
                    RestoreExpandedNodes(numVisibleRows);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }


        /// <summary>
        /// Rewrites each router instance's InstanceNr to the index of the root row holding its main
        /// net driver GUID, then sorts the list with RouterInstanceNumberComparer. Example: rows
        /// [B, A] with instances [A(0), B(1)] give A the number 1 and B the number 0. Subnet
        /// creation, delete and save all look instances up by root index and rely on this order and
        /// numbering.
        /// </summary>
        private void UpdateRouterInstanceOrder()
        {
            foreach (CmpRouterInstance inst in this._controller.OnlineRouterInstances)
            {
                IGatewayConfigInterface mainIface = inst.MainNet.Driver as IGatewayConfigInterface;
                if (mainIface != null)
                {
                    for (int idx = 0; idx < this._model.Sentinel.ChildCount; idx++)
                    {
                        ConfigNode node = this._model.Sentinel.GetChild(idx) as ConfigNode;
                        if (node != null)
                        {
                            if (node.AssociatedDriverGuid == mainIface.AssociatedDriverGuid)
                            {
                                inst.InstanceNr = idx;
                                break;
                            }
                        }
                    }
                }
            }

            //and finally resort the list
            this._controller.OnlineRouterInstances.Sort(RouterInstanceNumberComparer.SINGLETON);
        }

        /// <summary>
        /// Rebuilds the subnet list of the router instance that owns node's parent, in the parent's
        /// current child order. The parent must be a main network row. Each SubNet child is matched
        /// to an existing driver reference by driver GUID; non-subnet children are skipped, and a
        /// reference whose GUID matches no child is not carried into the new list.
        /// </summary>
        private void UpdateSubnetInstanceOrder(ConfigNode node)
        {
            if (node != null)
            {
                foreach (CmpRouterInstance inst in this._controller.OnlineRouterInstances)
                {
                    IGatewayConfigInterface mainIface = inst.MainNet.Driver as IGatewayConfigInterface;
                    if (mainIface != null)
                    {
                        if (mainIface.AssociatedDriverGuid == (node.Parent as ConfigNode).AssociatedDriverGuid)
                        {
                            List<IBlockDriverReference> newSubnetInterfaces = new List<IBlockDriverReference>();
                            for (int idx = 0; idx < node.Parent.ChildCount; idx++)
                            {
                                ConfigNode orderedNode = node.Parent.GetChild(idx) as ConfigNode;
                                if (orderedNode != null)
                                {
                                    if (orderedNode.ConfigType == ConfigNodeType.SubNet)
                                    {
                                        //find driver for sorted order
                                        foreach (IBlockDriverReference driverRef in inst.SubnetInterfaces)
                                        {
                                            IGatewayConfigInterface iface = driverRef.Driver as IGatewayConfigInterface;
                                            if (iface != null)
                                            {
                                                if (orderedNode.AssociatedDriverGuid == iface.AssociatedDriverGuid)
                                                {
                                                    newSubnetInterfaces.Add(driverRef);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            inst.SubnetInterfaces = null;
                            inst.SubnetInterfaces = newSubnetInterfaces;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the GUIDs of expanded rows among those currently visible; a root is recorded
        /// only if it is a MainNetwork and a nested row only if it is a SubNet, the two kinds that
        /// get re-expanded. Returns the visible row count for RestoreExpandedNodes.
        /// </summary>
        private int StoreExpandedNodes()
        {
            this._storedExpandedNodeGuids.Clear();
            //memorize all expanded sub notes and expanded main nodes
            int rows = this._treeTableView.VisibleRowCount;
            for (int i = 0; i < rows; i++)
            {
                TreeTableViewNode node = this._treeTableView.GetNodeAtRow(i);
                System.Diagnostics.Debug.Assert(node != null);
                if (node.Expanded && node.Parent != null)
                {
                    ConfigNode cfg = this._treeTableView.GetModelNode(node) as ConfigNode;
                    if (cfg != null && cfg.ConfigType == ConfigNodeType.SubNet)
                        this._storedExpandedNodeGuids.Add(cfg.UniqueInstanceObjectGuid);
                }
                else if (node.Expanded && node.Parent == null)
                {
                    ConfigNode cfg = this._treeTableView.GetModelNode(node) as ConfigNode;
                    if (cfg != null && cfg.ConfigType == ConfigNodeType.MainNetwork)
                        this._storedExpandedNodeGuids.Add(cfg.UniqueInstanceObjectGuid);
                }
            }
            return rows;
        }

        /// <summary>
        /// Walks the first nVisibleRowCount rows and expands each one whose model node GUID was
        /// recorded; the null check guards rows that no longer exist. Updates are batched and
        /// EndUpdate runs even on an exception.
        /// </summary>
        private void RestoreExpandedNodes(int nVisibleRowCount)
        {
            try
            {
                this._treeTableView.BeginUpdate();
                for (int i = 0; i < nVisibleRowCount; i++)
                {
                    TreeTableViewNode node = this._treeTableView.GetNodeAtRow(i);
                    if (node != null)
                    {
                        ConfigNode config = this._treeTableView.GetModelNode(node) as ConfigNode;
                        if (config != null && this._storedExpandedNodeGuids.Contains(config.UniqueInstanceObjectGuid))
                            node.Expand();
                    }
                }
            }
            finally
            {
                this._treeTableView.EndUpdate();
            }
        }

        /// <summary>
        /// Removes the single selected row together with its online objects. A main network deletes
        /// all its subnet drivers, its main driver and reference and its router instance, then
        /// renumbers the remaining instances. A subnet deletes only its own driver from the
        /// parent's instance. A setting row is removed through the controller unless it is a
        /// standard setting, which only produces an information message and keeps the row. After
        /// removal the parent row, or else the first row, is selected.
        /// </summary>
        public void DeleteNode()
        {
            bool bAllowDeleteNode = true;
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                try
                {
                    ConfigNode node = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as ConfigNode;

                    if (node.ConfigType == ConfigNodeType.MainNetwork)
                    {
                        //the corresponding _controller.OnlineRouterInstances
                        int iIndex = this._treeTableView.GetViewNode(node).Index;
                        // The root row index picks the router instance; an index outside the list
                        // skips the online part, but the row itself is still removed below.
                        if (iIndex > -1 && iIndex < this._controller.OnlineRouterInstances.Count)
                        {
                            CmpRouterInstance instance = this._controller.OnlineRouterInstances[iIndex] as CmpRouterInstance;
                            if (instance != null)
                            {
                                // Subnets are removed from the end so each removal leaves the
                                // indices still to be visited unchanged.
                                for (int jndex = instance.SubnetInterfaces.Count - 1; jndex > -1; jndex--)
                                {
                                    this._controller.DeleteDriver(instance.SubnetInterfaces[jndex].Driver);
                                    this._controller.RemoveSubnet(instance, instance.SubnetInterfaces[jndex]);
                                }
                                this._controller.DeleteDriver(instance.MainNet.Driver);
                                this._controller.RemoveMainNetDriverRef(instance);
                                this._controller.DeleteRouterInstance(instance);
                            }
                        }
                        //correct all driver instances after one has been deleted
                        for (int kndex = 0; kndex < this._controller.OnlineRouterInstances.Count; kndex++)
                        {
                            // Example: after removing the middle one of instances numbered 0, 1
                            // and 2, the remaining two are renumbered 0 and 1.
                            this._controller.OnlineRouterInstances[kndex].InstanceNr = kndex;
                        }
                    }
                    else if (node.ConfigType == ConfigNodeType.SubNet)
                    {
                        //the corresponding _controller.OnlineRouterInstances
                        int parentIdx = this._treeTableView.GetViewNode(node.Parent).Index;
                        if (parentIdx < this._controller.OnlineRouterInstances.Count)
                        {
                            CmpRouterInstance instance = this._controller.OnlineRouterInstances[parentIdx] as CmpRouterInstance;
                            if (instance != null)
                            {
                                ICmpBlkDrv iDrv = this._controller.FindConfigInterface(node.InterfaceType, node.AssociatedDriverGuid) as ICmpBlkDrv;
                                if (iDrv != null)
                                {
                                    for (int jndex = 0; jndex < instance.NumSubnets; jndex++)
                                    {
                                        // Drivers are compared by reference; the loop stops at the
                                        // first match because RemoveSubnet changes the list being
                                        // indexed.
                                        if (instance.SubnetInterfaces[jndex].Driver == iDrv)
                                        {
                                            this._controller.DeleteDriver(instance.SubnetInterfaces[jndex].Driver);
                                            this._controller.RemoveSubnet(instance, instance.SubnetInterfaces[jndex]);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (node.ConfigType == ConfigNodeType.Setting)
                    {
                        TreeTableViewNode viewNode = this._treeTableView.GetViewNode(node);
                        if (viewNode != null)
                        {
                            ConfigNodeData cnData = viewNode.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;
                            IGatewayConfigInterface iface = Helper.GatewayController.FindConfigInterface(node.InterfaceType, node.AssociatedDriverGuid);
                            if (iface == null)
                            {
                                // With no live driver, the interface from the dictionary decides
                                // whether the setting is a standard one.
                                this._ldictInterfaceIDsToName.TryGetValue(node.InterfaceType, out iface);
                            }
                            if (iface != null)
                            {
                                // A standard setting is one of the interface's non-advanced
                                // defaults; a setting name for which
                                // Helper.FindConfigBySettingName returns null stays deletable.
                                GatewayDefaultConfigSetting cfg = Helper.FindConfigBySettingName(node.InterfaceType, cnData.ID);
                                if (cfg != null)
                                {
                                    if (cfg.IsAdvancedSetting == false)
                                    {
                                        bAllowDeleteNode = false;
                                    }
                                }
                            }
                        }
                        if (bAllowDeleteNode)
                            this._controller.RemoveConfigNode(node);
                        else
                            Engine.MessageService.Information(Strings.Info_StandardSettingsCannotBeDeleted);
                    }

                    if (bAllowDeleteNode)
                    {
                        //remove node from
                        this._model.RemoveNode((node.Parent as ConfigNode), node);
                        // Renumbers the instances by driver GUID once the root row is gone from
                        // the model.
                        if (node.ConfigType == ConfigNodeType.MainNetwork)
                            UpdateRouterInstanceOrder();
                        //if the parent node is still visible select it
                        if (node.Parent != null)
                            this._treeTableView.GetViewNode(node.Parent).Selected = true;
                        else
                        {
                            //select main node
                            TreeTableViewNode viewNode = this._treeTableView.GetNodeAtRow(0);
                            if (viewNode != null)
                                viewNode.Selected = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void _btnDelete_Click(object sender, EventArgs e)
        {
            DeleteNode();
        }

        /// <summary>
        /// Opens the same filtered add menu as a right click, at a fixed point inside the tree
        /// view, guarded by the same flag.
        /// </summary>
        private void _btnAdd_Click(object sender, EventArgs e)
        {
            //open context menu
            //Stop recursive execution
            if (!this._bSuppressStandardCommands)
            {
                this._bSuppressStandardCommands = true;
                ContextMenuFilterCallback filter = new ContextMenuFilterCallback(CanExecuteStandardCommand);
                PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.DisplayContextMenu(Guid.Empty, null, filter, this._treeTableView, new Point(0, 440));
                this._bSuppressStandardCommands = false;
            }
        }

        /// <summary>
        /// Adds an empty MainNetworkDummy root with an enum editor and opens its edit at once;
        /// accepting turns it into a real main network with a driver and default settings,
        /// cancelling removes it.
        /// </summary>
        public void AddMainNet()
        {
            ConfigNode newConfigNode = new ConfigNode(ConfigNodeType.MainNetworkDummy, GatewayConfigNodeEditorType.EditorEnum, Strings.IconNetworkAdapterNew, String.Empty, String.Empty);
            _model.AddNode(null, newConfigNode);

            TreeTableViewNode node = this._treeTableView.GetViewNode(newConfigNode);
            if (node != null)
            {
                node.Selected = true;
                node.Focus(Helper.COLUMN_INTERFACE);
                node.BeginEdit(Helper.COLUMN_INTERFACE);
            }
        }

        /// <summary>
        /// Adds a SubNetDummy under whatever single row is selected and opens its edit; when it is
        /// accepted, the parent's root index selects the router instance that receives the new
        /// subnet driver.
        /// </summary>
        public void AddSubNet()
        {
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                ConfigNode parentNode = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as ConfigNode;
                ConfigNode childNode = new ConfigNode(ConfigNodeType.SubNetDummy, GatewayConfigNodeEditorType.EditorEnum, Strings.IconNetworkAdapterNew, String.Empty, String.Empty);
                _model.AddNode(parentNode, childNode);
                
                TreeTableViewNode node = this._treeTableView.GetViewNode(childNode);
                if (node != null)
                {
                    node.Selected = true;
                    node.BeginEdit(Helper.COLUMN_INTERFACE);
                }
            }
        }

        /// <summary>
        /// Adds a SettingDummy with an empty driver GUID and the parent's interface type under the
        /// selected row, then opens its edit.
        /// </summary>
        public void AddSetting()
        {
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                ConfigNode parentNode = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as ConfigNode;
                ConfigNode childNode = new ConfigNode(Guid.Empty, parentNode.InterfaceType, ConfigNodeType.SettingDummy, GatewayConfigNodeEditorType.EditorEnum, Strings.IconEmpty, String.Empty, String.Empty, String.Empty);
                _model.AddNode(parentNode, childNode);

                TreeTableViewNode node = this._treeTableView.GetViewNode(childNode);
                if (node != null)
                {
                    node.Selected = true;
                    node.BeginEdit(Helper.COLUMN_INTERFACE);
                }
            }
        }

        /// <summary>
        /// Filter for the context menus opened by this form: only the add-subnet, add-main-network
        /// and add-setting commands pass, every other command is rejected.
        /// </summary>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == AddSubNetCommand.GUID_ADD_SUBNET || commandGuid == AddMainNetCommand.GUID_ADD_MAINNET ||
                commandGuid == AddSettingCommand.GUID_ADD_SETTING)
            {
                return true;
            }
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GatewayConfigFormEx));
            this._treeTableView = new TreeTableView();
            this._noteLabel = new System.Windows.Forms.Label();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._btnMoveUp = new System.Windows.Forms.Button();
            this._btnMoveDown = new System.Windows.Forms.Button();
            this._btnDelete = new System.Windows.Forms.Button();
            this._btnAdd = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _treeTableView
            // 
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.ForceFocusOnClick = false;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
            this._treeTableView.HideSelection = true;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = false;
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = true;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.ReadOnly = false;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = false;
            this._treeTableView.ShowPlusMinus = true;
            this._treeTableView.ShowRootLines = true;
            // 
            // _noteLabel
            // 
            resources.ApplyResources(this._noteLabel, "_noteLabel");
            this._noteLabel.BackColor = System.Drawing.SystemColors.Info;
            this._noteLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._noteLabel.ForeColor = System.Drawing.Color.Blue;
            this._noteLabel.Name = "_noteLabel";
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _btnMoveUp
            // 
            resources.ApplyResources(this._btnMoveUp, "_btnMoveUp");
            this._btnMoveUp.Name = "_btnMoveUp";
            this._btnMoveUp.UseVisualStyleBackColor = true;
            this._btnMoveUp.Click += new System.EventHandler(this._btnMoveUp_Click);
            // 
            // _btnMoveDown
            // 
            resources.ApplyResources(this._btnMoveDown, "_btnMoveDown");
            this._btnMoveDown.Name = "_btnMoveDown";
            this._btnMoveDown.UseVisualStyleBackColor = true;
            this._btnMoveDown.Click += new System.EventHandler(this._btnMoveDown_Click);
            // 
            // _btnDelete
            // 
            resources.ApplyResources(this._btnDelete, "_btnDelete");
            this._btnDelete.Name = "_btnDelete";
            this._btnDelete.UseVisualStyleBackColor = true;
            this._btnDelete.Click += new System.EventHandler(this._btnDelete_Click);
            // 
            // _btnAdd
            // 
            resources.ApplyResources(this._btnAdd, "_btnAdd");
            this._btnAdd.Name = "_btnAdd";
            this._btnAdd.UseVisualStyleBackColor = true;
            this._btnAdd.Click += new System.EventHandler(this._btnAdd_Click);
            // 
            // GatewayConfigFormEx
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._btnAdd);
            this.Controls.Add(this._btnDelete);
            this.Controls.Add(this._btnMoveDown);
            this.Controls.Add(this._btnMoveUp);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._noteLabel);
            this.Controls.Add(this._treeTableView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GatewayConfigFormEx";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }
        #endregion
    }
}
