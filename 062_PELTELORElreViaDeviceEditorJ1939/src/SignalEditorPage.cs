using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// Editor page for editing the signals of the J1939xxxReceiver and J1939xxxTransmitter connector
    /// </summary>
    public partial class SignalEditorPage : UserControl, IEditorPage3, PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic
    {
        /// <summary> Flag that indicates if it is necessary to fetch new data </summary>
        private bool _bForceReload = true;
        /// <summary> Handler for j1939 configuration parameters </summary>
        private J1939PGConfigHelper _PGHelper;
        /// <summary> This editor page's editor </summary>
        private IConnectorEditor _editor;
        /// <summary> True, if this page presents the transmit parameter groups and signals, 
        /// false, if this page presents the receive parameter groups and signals. </summary>
        private bool _bTxSignals;
        /// <summary> Dialog to add Parameter groups</summary>
        private AddPGDialog _AddPGDialog;
        /// <summary> Dialog to add signals </summary>
        private AddSignalDialog _AddSignalDialog;
        /// <summary> Model for Parameter group display</summary>
        private ConfigPGSelectModel _model;
        /// <summary> Flag that indicates if reload is currently executed </summary>
        private bool _bReloadActive = false;
        /// <summary> Flag that indicates if save is currently executed </summary>
        private bool _bSaveActive = false;
        /// <summary> Flag that indicates if page has been changed</summary>
        private bool _bChanged = false;
        /// <summary> Flag that indicates if it is the local J1939 device</summary>
        private bool _bLocalDevice = false;
        /// <summary> Property container of this page</summary>
        private PELTELOR.ElreVia.DeviceEditorJ1939.Controls.PropertyGridHelper.PropertyContainer properties = 
            new Controls.PropertyGridHelper.PropertyContainer();

        #region standard guids
        /// <summary> Standard command Cut </summary>
        public static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
        /// <summary> Standard command Copy </summary>
        public static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
        /// <summary> Standard command Paste </summary>
        public static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
        /// <summary> Standard command Delete </summary>
        public static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
        /// <summary> Standard command GoToDefinition </summary>
        public static readonly Guid GUID_GOTODEFINITION = new Guid("{d19a9182-fc62-4ea5-bd01-cad58e092281}");
        /// <summary> Standard command CrossReferences </summary>
        public static readonly Guid GUID_CROSSREFERENCES = new Guid("{2D499D13-AF93-43b4-AFDA-E98349935B51}");
        /// <summary> Standard command Undo </summary>
        public static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        /// <summary> Standard command Redo </summary>
        public static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
        #endregion standard guids

        /// <summary>Constructor for this page</summary>
        /// <param name="TxSignals">True, if this page presents the transmit parameter groups and signals, 
        /// false, if this page presents the receive parameter groups and signals. </param>
        public SignalEditorPage(bool TxSignals)
        {
            InitializeComponent();
            _bTxSignals = TxSignals;
            // Enabled at creation. UpdateButtons later sets it from the selection.
            _btAddSignal.Enabled = true;
            // The helper is bound to the same direction as the page.
            _PGHelper = new J1939PGConfigHelper(_bTxSignals);
        }

        /// <summary>
        /// ConnectorId for this page.
        /// </summary>
        public int ConnectorId
        {
            // Valid only after SetEditor has supplied a non-null editor.
            get { return _editor.ConnectorId; }
        }

        /// <summary>
        /// Handler if user has changed some parameter in property grid
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        void _propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            //Invalidate all Nodes to make sure that a possibly changed caption is refreshed
            if (_PGList.SelectedNodes.Count > 0)
            {
                foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node in _PGList.SelectedNodes)
                {
                    int nIndex = -1;
                    PELTELOR.ElreVia.Controls.Controls.ITreeTableNode modelNode = _PGList.GetModelNode(node); 
                    if (modelNode.Parent != null)
                    {
                        // Root nodes keep index -1 and a null parent in the change event.
                        nIndex = modelNode.Parent.GetIndex(modelNode);
                    }
                    _model.RaiseChanged(new PELTELOR.ElreVia.Controls.Controls.TreeTableModelEventArgs(modelNode.Parent, nIndex, modelNode));
                }
            }
            // Refreshed so values derived from the edited property show up in the grid.
            _propertyGrid.Refresh();
            SetProjectChange(s, e);
        }

        /// <summary>
        /// Set Property grid for selected node
        /// </summary>
        /// <param name="node"></param>
        private void SetPropertyGrid(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node)
        {
            PELTELOR.ElreVia.Controls.Controls.ITreeTableNode MNode = _PGList.GetModelNode(node);
            //if it is a PG it should show the transmit properties
            if (MNode is ConfigPGNode)
            {
                // Nodes that are neither groups nor signals leave the grid unchanged.
                _propertyGrid.SelectedObject = (MNode as ConfigPGNode).ItemData.PropertyList;
            }
            //if it is a signals, than we display the signal properties
            else if (MNode is ConfigSignalNode)
            {
                _propertyGrid.SelectedObject = (MNode as ConfigSignalNode).ItemData.PropertyList;
            }
        }

        /// <summary>
        /// Sets the editor. This method is called by the editor.
        /// </summary>
        internal void SetEditor(IConnectorEditor editor)
        {
            // Passing null detaches the ParameterChanged handler from the current editor. Any
            // other value attaches it to the new editor.
            if (editor == null && _editor != null)
            {
                ((IParameterSetEditorFrame)_editor.ConnectorEditorFrame).ParameterChanged -= _ehParameterChanged;
                _editor = null;
            }
            else
            {
                _editor = editor;
                ((IParameterSetEditorFrame)_editor.ConnectorEditorFrame).ParameterChanged += _ehParameterChanged;
                // Read once when the editor is set. After that it is updated only by
                // ECU_LOCALDEVICE parameter changes.
                _bLocalDevice = J1939Helper.IsLocalDevice(_editor.ConnectorEditorFrame.GetAssociatedDeviceObject(false));
            }
        }

        /// <summary>
        /// Callback function that is called when some parameter has been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            // Save writes parameters back. Change events raised during that write must not mark
            // the page changed or force a reload.
            if (_bSaveActive)
                return;

            //If LOCALDEVICE uiParameter has been changed, than we have to update the signals visibility
            if (e.Parameter.Id == J1939Constants.ECU_LOCALDEVICE)
            {
                Core.LanguageModel.IConverterFromIEC convert = Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                SetProjectChange(sender, e);
                // _bLocalDevice must be updated before ReloadPGList, because the tree filter and
                // HideTxProperties both read it.
                _bLocalDevice = convert.GetBoolean(((e.Parameter as IDataElement).Value));
                //Trigger changed, to reevaluate transmit visibility settings
                _PGHelper.OnLocalDeviceChanged(_editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, true));

                // Rebuilds the tree at once so P2P groups appear or disappear on the transmit
                // page.
                ReloadPGList();
            }

            //Check if it was one signal parameter that was changed
            if (_bTxSignals)
            {
                //Test if it is a Tx uiParameter
                if (e.Parameter.Id < J1939Constants.FIRST_TXPG_OFFLINE_ID
                    || e.Parameter.Id >= J1939Constants.FIRST_RXPG_OFFLINE_ID)
                {
                    return;
                }
                //Test if it is not a PG
                if ((e.Parameter.Id - 3) % 4 == 0)
                {
                    // Reached when Id minus 3 is a multiple of 4, for example 7, 11 or 15. Such
                    // transmit ids leave the page as loaded and do not force a reload.
                    return;
                }
            }
            //Receive signals page
            else
            {
                //Test if it is a Rx uiParameter
                if (e.Parameter.Id < J1939Constants.FIRST_RXPG_OFFLINE_ID)
                {
                    // Receive ids start at FIRST_RXPG_OFFLINE_ID and have no upper bound here.
                    return;
                }
                //Test if it is not a PG
                if ((e.Parameter.Id - 3) % 4 == 0)
                {
                    // Same rule as on the transmit page: an id where Id minus 3 is a multiple of 4
                    // returns here without forcing a reload.
                    return;
                }
            }
            // This only marks the data as stale. The tree is rebuilt on the next Reload, which the
            // Paint handler triggers.
            _bForceReload = true;
        }

        #region IEditorPage3 Members
        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPage.PageName" />
        /// </summary>
        public string PageName
        {
            get 
            {
                if (_bTxSignals)
                {
                    return Strings.DeviceTxSignalsPageName;
                }
                else
                {
                    return Strings.DeviceRxSignalsPageName;
                }
            }
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance.Icon"/>
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get { return null; }
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPage.Control" />
        /// </summary>
        public Control Control
        {
            get { return this; }
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPage.PageIdentifier" />
        /// </summary>
        public string PageIdentifier
        {
            // The transmit and receive instances return the same identifier.
            get { return "SignalEditorPage"; }
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPage2.HasOnlineMode" />
        /// </summary>
        public bool HasOnlineMode
        {
            get { return true; }
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPage.Reload" />
        /// </summary>
        public void Reload()
        {
            //care about Reload, only if forced
            if (_bForceReload)
            {
                // While set, SetProjectChange does nothing, so loading data is not taken as a user
                // edit.
                _bReloadActive = true;
                // Reads the connector with false. Save and the local-device change request it with
                // true.
                _PGHelper.LoadPGsFromConfig(_editor.ConnectorEditorFrame.GetConnector(ConnectorId, false));
                ReloadPGList();
                UpdateButtons();
                // Cleared after loading so later Paint events skip the reload until new data is
                // needed.
                _bForceReload = false;
                _bReloadActive = false;
            }
        }

        /// <summary>
        /// Reload all PGs and Signals from internal list
        /// </summary>
        private void ReloadPGList()
        {
            try
            {
                _PGList.BeginUpdate();
                _PGList.Clear();
                // A fresh model is built on every reload. The grid is cleared below so it never
                // shows an item from the discarded tree.
                _model = new ConfigPGSelectModel(_PGList);
                foreach(ConfigParameterGroup pg in _PGHelper.PgList)
                {
                    // The receive page shows every group. The transmit page shows P2P groups only
                    // for the local device.
                    if( (!_bTxSignals) || (_bLocalDevice) || (pg.Type != ParameterGroup.PGType.P2P) )
                    {
                        _model.AddConfigPGNode(pg);
                        // Set only on groups that enter the tree. Filtered-out groups keep their
                        // earlier value.
                        pg.HideTxProperties = !_bLocalDevice;
                    }
                }
                _PGList.Model = _model;
                _model.Changed += _model_Changed;
                _PGList.Refresh();
                //clear propertygrid
                _propertyGrid.SelectedObject = null;
            }
            finally
            {
                _PGList.EndUpdate();
            }
        }

        /// <summary>
        /// If Changed, than set project change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _model_Changed(object sender, PELTELOR.ElreVia.Controls.Controls.TreeTableModelEventArgs e)
        {
            SetProjectChange(sender, e);
        }
        
        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPage.Save"/>
        /// </summary>
        /// <param name="bCommit"></param>
        public void Save(bool bCommit)
        {
            if (bCommit && _bChanged)
            {
                // Only a commit with pending changes writes anything. _bChanged is cleared before
                // the write.
                _bSaveActive = true;
                _bChanged = false;
                IConnector iConnector = _editor.ConnectorEditorFrame.GetConnector(ConnectorId, true);
                _PGHelper.SavePGsToConfig(iConnector);
                _bSaveActive = false;
            }
        }

        /// <summary>
        /// Sets the project changed flag, marking the device dirty.
        /// </summary>
        private void SetProjectChange(object sender, EventArgs e)
        {
            // Changes made during Reload never set the changed flag.
            if (!_bReloadActive)
            {
                _bChanged = true;
                _editor.ConnectorEditorFrame.GetConnector(ConnectorId, true);
            }
            return;
        }

        /// <summary>
        /// Handler for add PG to Config Button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btAddPG_Click(object sender, EventArgs e)
        {
            //Find Database belonging to current device
            string sNewDatabasePath = string.Empty;
            //find J1939-Manager node with current settings
            IDeviceObject manager = J1939Helper.GetJ1939ManagerDevice(
                _editor.ConnectorEditorFrame.GetAssociatedDeviceObject(false));
            if (manager != null)
            {
                // Without a manager device, the dialog gets an empty database path.
                sNewDatabasePath = J1939Helper.GetCurrentDatabasePath(manager);
            }
            //Refresh Dialog if database setting changed
            if (null == _AddPGDialog)//if dialog not created 
            {
                // The dialog is kept and reused across clicks while the database path stays the
                // same.
                _AddPGDialog = new AddPGDialog(sNewDatabasePath, _bTxSignals);
            }
            else if (!_AddPGDialog.sDatabasePath.Equals(sNewDatabasePath))//or Database path changed
            {
                // When the path changes, the old dialog is disposed before a new one loads the
                // other database.
                _AddPGDialog.Dispose();
                _AddPGDialog = new AddPGDialog(sNewDatabasePath, _bTxSignals);
            }
            // Read afresh from the device on each click rather than taken from _bLocalDevice.
            _AddPGDialog.LocalDevice = 
                J1939Helper.IsLocalDevice(_editor.ConnectorEditorFrame.GetAssociatedDeviceObject(false));
            if (_AddPGDialog.ShowDialog(this) == DialogResult.OK)
            {
                System.Collections.Generic.List<ParameterGroup> list = _AddPGDialog.GetSelectedPGs();
                _PGList.BeginUpdate();
                try
                {
                    foreach (ParameterGroup pg in list)
                    {
                        ConfigParameterGroup item =
                            new ConfigParameterGroup(_bTxSignals, pg);
                        item.HideTxProperties = !_bLocalDevice;
                        // Added to the helper list so it is saved, and to the model so it is
                        // shown. Both are needed.
                        _PGHelper.PgList.Add(item);

                        _model.AddConfigPGNode(item);
                    }
                }
                finally
                {
                    _PGList.EndUpdate();
                }

                SetProjectChange(sender, e);
            }
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPage.CanExecuteStandardCommand"/>
        /// </summary>
        /// <param name="commandGuid"></param>
        /// <returns></returns>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // Keyboard delete follows the same rule as the button: the tree has focus, a node is
            // focused, and Delete is enabled.
            if (_PGList.ContainsFocus
                && commandGuid == GUID_EDITDELETE
                && _PGList.FocusedNode != null
                && _btDelete.Enabled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPage.ExecuteStandardCommand"/>
        /// </summary>
        /// <param name="commandGuid"></param>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
            DataFormats.Format dataFormat = DataFormats.GetFormat("myFormat");

            if (commandGuid == GUID_EDITDELETE)
            {
                // The null sender and arguments are only passed on to SetProjectChange, which does
                // not use them.
                _btDelete_Click(null, null);
            }
        }

        #region UNUSED METHODS in this context

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance.Mark" />
        /// (currently not in use)
        /// </summary>
        /// <param name="nPosition"></param>
        /// <param name="nLength"></param>
        /// <param name="tag"></param>
        public void Mark(long nPosition, int nLength, object tag)
        {
            nPosition = 0;
            nLength = 0;
            tag = null;
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance.UnmarkAll" />
        /// (currently not in use)
        /// </summary>
        /// <param name="tag"></param>
        public void UnmarkAll(object tag)
        {//not needed
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance.Select" />
        /// (currently not in use)
        /// </summary>
        /// <param name="nPosition"></param>
        /// <param name="nLength"></param>
        public void Select(long nPosition, int nLength)
        {//currently not used
        }

        /// <summary>
        /// <see cref="PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance.GetSelection" />
        /// (currently not in use)
        /// </summary>
        /// <param name="lPosition"></param>
        /// <param name="sOffset"></param>
        /// <param name="nLength"></param>
        public void GetSelection(out long lPosition, out short sOffset, out int nLength)
        {
            lPosition = 0;
            sOffset = 0;
            nLength = 0;
        }

        #endregion UNUSED METHODS in this context

        /// <summary>
        /// Handler for ITEM CHECKED
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _PGListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
        }

        /// <summary>
        /// Handler for DELETE BUTTON Pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btDelete_Click(object sender, EventArgs e)
        {
            // With nothing selected, the page is not marked changed.
            if (_PGList.SelectedNodes.Count <= 0)
                return;
            _PGList.BeginUpdate();
            try
            {
                foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node in _PGList.SelectedNodes)
                {
                    PELTELOR.ElreVia.Controls.Controls.ITreeTableNode MNode = _PGList.GetModelNode(node); 
                    if (MNode is ConfigPGNode)
                    {
                        ConfigPGNode PGNode = MNode as ConfigPGNode;
                        // A group is removed from both the helper list, which is what Save writes,
                        // and the model, which is what the tree shows. The two must stay in step.
                        _PGHelper.PgList.Remove(PGNode.ItemData);
                        _model.RemoveConfigPGNode(PGNode);
                    }
                    else if (MNode is ConfigSignalNode)
                    {
                        ConfigSignalNode SignalNode = MNode as ConfigSignalNode;
                        ConfigPGNode PGNode = SignalNode.Parent as ConfigPGNode;

                        // The index is read before the signal leaves SignalList, because the
                        // removal event needs the position it had.
                        int nIndex = PGNode.GetIndex(SignalNode);

                        PGNode.ItemData.SignalList.Remove(SignalNode.ItemData);
                        _model.RaiseRemoved(new PELTELOR.ElreVia.Controls.Controls.TreeTableModelEventArgs(PGNode, nIndex, SignalNode));
                    }
                }
                _PGList.Refresh();
                UpdateButtons();
            }
            finally
            {
                _PGList.EndUpdate();
            }
            // Marked changed after EndUpdate, and also when the loop removed nothing recognizable.
            SetProjectChange(sender, e);
        }

        /// <summary>
        /// Updates all buttons
        /// </summary>
        private void UpdateButtons()
        {
            if (_PGList.SelectedNodes.Count > 0)
            {
                // A single root node is a parameter group. Signals can only be added to one group
                // at a time, and the add-signal handler reads SelectedNodes[0] as that group.
                if (_PGList.SelectedNodes.Count == 1 && _PGList.SelectedNodes[0].Parent == null)
                {
                    _btAddSignal.Enabled = true;
                }
                else
                {
                    _btAddSignal.Enabled = false;
                }
                _btDelete.Enabled = true;
            }
            else
            {
                // With nothing selected, neither delete nor add-signal has a target.
                _btDelete.Enabled = false;
                _btAddSignal.Enabled = false;
            }
        }

        /// <summary>
        /// Handler if Selection in PGList has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _PGList_SelectionChanged(object sender, EventArgs e)
        {
            UpdateButtons();
            if (_PGList.SelectedNodes.Count == 1)
            {
                SetPropertyGrid(_PGList.SelectedNodes[0]);
            }
            else if (_PGList.SelectedNodes.Count > 1)
            {
                System.Collections.Generic.List<ConfigSignal> list = new System.Collections.Generic.List<ConfigSignal>();
                foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node in _PGList.SelectedNodes)
                {
                    // A multi-selection containing any root node is not edited as a group, so the
                    // grid is cleared.
                    if (node.Parent == null)
                    {
                        list = null;    //Must only include signals
                        break;
                    }
                    ConfigSignalNode Signal = _PGList.GetModelNode(node) as ConfigSignalNode;
                    list.Add(Signal.ItemData);
                }
                if (list != null)
                {
                    // The combined group lets several selected signals be edited together.
                    SignalMultiSelectGroup sGroup = new SignalMultiSelectGroup(list);
                    _propertyGrid.SelectedObject = sGroup.PropertyList;
                }
                else
                {
                    _propertyGrid.SelectedObject = null;    //Multiple selection not allowed
                }
            }
            else
            {
                _propertyGrid.SelectedObject = null;
            }
        }

        /// <summary>
        /// Handler if page is painted, we use it to make reload if the page is opened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SignalEditorPage_Paint(object sender, PaintEventArgs e)
        {
            // Runs on every paint. It is cheap because Reload does nothing unless _bForceReload is
            // set.
            Reload();
        }

        /// <summary>
        /// Handler for "Add Signal" Button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btAddSignal_Click(object sender, EventArgs e)
        {
            //Find Database belonging to current device
            string sNewDatabasePath = string.Empty;
            //find J1939-Manager node with current settings
            IDeviceObject manager = J1939Helper.GetJ1939ManagerDevice(
                _editor.ConnectorEditorFrame.GetAssociatedDeviceObject(false));
            if (manager != null)
            {
                sNewDatabasePath = J1939Helper.GetCurrentDatabasePath(manager);
            }
            //Refresh Dialog if database setting changed
            if (null == _AddSignalDialog)//if dialog not created 
            {
                _AddSignalDialog = new AddSignalDialog(sNewDatabasePath);
            }
            else if (!_AddSignalDialog.sDatabasePath.Equals(sNewDatabasePath))//or Database path changed
            {
                // Same caching rule as the add-group dialog: it is rebuilt only when the database
                // path differs.
                _AddSignalDialog.Dispose();
                _AddSignalDialog = new AddSignalDialog(sNewDatabasePath);
            }
            if (_AddSignalDialog.ShowDialog(this) == DialogResult.OK)
            {
                System.Collections.Generic.List<ConfigSignal> list = _AddSignalDialog.GetSelectedSignals();
                // Relies on UpdateButtons: Add Signal is enabled only when exactly one root node,
                // a parameter group, is selected.
                ConfigPGNode PGNode = _PGList.GetModelNode(_PGList.SelectedNodes[0]) as ConfigPGNode;
                ConfigParameterGroup Item = PGNode.ItemData;
                foreach (ConfigSignal sig in list)
                {
                    // Any link the dialog set is replaced, so the signal always refers to this
                    // group's PGN.
                    sig.Link = new Signal.PGLink();
                    sig.Link.uiPGN = Item.uiPGN;
                    if (Item.SignalList.Count > 0)
                    {
                        ConfigSignal last = Item.SignalList[Item.SignalList.Count - 1];
                        // Places the new signal directly after the last one in the group. For
                        // example, a last signal at bit 8 with size 16 puts the new one at bit 24.
                        // Each signal is appended before the next one is computed, so a batch is
                        // chained back to back. The ushort cast wraps above 65535.
                        sig.Link.usBitPos =
                            (ushort)
                            (last.Link.usBitPos + last.usBitSize);
                    }
                    else
                    {
                        // The first signal of an empty group starts at bit 0.
                        sig.Link.usBitPos = 0;
                    }
                    Item.SignalList.Add(sig);
                    // IndexOf after Add gives the new signal's position, and GetChild returns the
                    // child node at that position.
                    _model.RaiseInserted(new PELTELOR.ElreVia.Controls.Controls.TreeTableModelEventArgs(
                        PGNode, Item.SignalList.IndexOf(sig), PGNode.GetChild(Item.SignalList.IndexOf(sig))));
                }
                _PGList.Refresh();

                SetProjectChange(sender, e);
            }
        }

        #endregion

        #region IHasAssociatedOnlineHelpTopic Members

        /// <summary>HelpKeyword: not in use</summary>
        public string GetOnlineHelpKeyword()
        { return null; }

        /// <summary>get online help url</summary>
        public string GetOnlineHelpUrl()
        {
            // The help topic follows the page direction.
            if (_bTxSignals)
            {
                return "core_CANbus_Configuration_Editor.chm::/J1939_ECU_txsignals.htm";
            }
            else
            {
                return "core_CANbus_Configuration_Editor.chm::/J1939_ECU_rxsignals.htm";
            }
        }

        #endregion
    }
}
