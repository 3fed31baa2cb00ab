/*
 * Lets the user pick an online device from a tree of gateways and the devices found behind them,
 * then hands back the chosen gateway name and Guid, device address, target description and
 * identification. The tree is backed by a NetworkModel, and each selection change runs
 * UpdateControlStates, which refills the property pane and enables or disables the buttons. A
 * network scan runs asynchronously on a gateway node: DeviceCallback adds each device it reports,
 * checking it against an optional identity, and ScanComplete ends the scan and refreshes the tree.
 * While the dialog is visible, a timer polls the model's online state. The result fields are set
 * only in the OK handler, so callers read the Get properties after the dialog returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    public class SelectOnlineDeviceDialog : Form
    {
        /// <summary>
        /// Model behind the tree view; gateway and device nodes are added to it, removed from it
        /// and looked up in it.
        /// </summary>
        private NetworkModel _networkModel;
        /// <summary>
        /// The fields from here to _deviceIdent are the dialog's results; they keep their defaults
        /// until _okButton_Click finds a gateway for the selected device.
        /// </summary>
        private string _stGateway;
        private Guid _guidGateway = Guid.Empty;
        private IGateway _gwToUse;
        private IDeviceAddress _address;
        private ITargetDescription2 _targetDesc;
        private IDeviceIdentification _deviceIdent;
        /// <summary>
        /// Polls the model's online state. It is created in Init, started and stopped by
        /// OnVisibleChanged, and dropped in OnHandleDestroyed.
        /// </summary>
        private Timer _updateTimer;
        /// <summary>
        /// Identity that discovered devices are compared with; when it is null every device counts
        /// as a match.
        /// </summary>
        private IDeviceIdentification _devidToMatch;
        /// <summary>
        /// In simple mode the dialog shows only the given gateway, scans it at once, hides the add
        /// and delete buttons, and lets a double-click on a device accept the dialog.
        /// </summary>
        private bool _bIsSimpleComMode;
        /// <summary>
        /// When true, devices that do not match _devidToMatch are left out of the tree; when false,
        /// they are shown as dummies that cannot be chosen.
        /// </summary>
        private bool _bFilterByTargetID;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Label _divider;
        private System.Windows.Forms.Button _scanNetworkButton;
        private System.Windows.Forms.Button _addDeviceButton;
        private System.Windows.Forms.Button _addGatewayButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _networkPathTreeTableView;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.RichTextBox _networkPathRichTextBox;
        private Font _boldFont;
        private System.Windows.Forms.ImageList _networkImageList;
        private System.Windows.Forms.Button _deletePathButton;

        /// <summary>
        /// These fields are set before Init because Init reads the simple-mode flag and the
        /// gateway.
        /// </summary>
        public SelectOnlineDeviceDialog(IDeviceIdentification devidToMatch, IGateway gwToUse, bool bIsSimpleComMode)
        {
            _devidToMatch = devidToMatch;
            _bIsSimpleComMode = bIsSimpleComMode;
            _bFilterByTargetID = OptionsHelper.FilterByTargetID;
            _gwToUse = gwToUse;
            Init();
        }

        /// <summary>
        /// With no arguments there is no gateway, no identity to match and no filtering, so Init
        /// takes the full-rebuild path.
        /// </summary>
        public SelectOnlineDeviceDialog()
        {
            Init();
        }

        private void Init()
        {
            InitializeComponent();

            // The image list comes from the designer, so InitializeComponent has to run first.
            _networkModel = new NetworkModel(_networkImageList, -1, -1);
            // Adding nodes between BeginUpdate and EndUpdate fills the tree in one batch instead
            // of redrawing it after each node.
            _networkPathTreeTableView.BeginUpdate();
            _networkPathTreeTableView.Model = _networkModel;
            if (_bIsSimpleComMode)
            {
                try
                {
                    GatewayNetworkNode selNode = _networkModel.AddGateway(_gwToUse);
                    this.SelectedNetworkNode = selNode;
                    // Passing true makes the scan stay quiet if one is already running on this
                    // gateway.
                    TriggerNetworkScan(true);
                    // The scan button moves into the add-gateway button's slot, which is hidden in
                    // simple mode.
                    _scanNetworkButton.Location = _addGatewayButton.Location;
                    _addDeviceButton.Visible = false;
                    _addGatewayButton.Visible = false;
                    _deletePathButton.Visible = false;
                }
                catch
                {
                    // If the gateway cannot be added or scanned, the dialog falls back to the full
                    // network tree and leaves simple mode, so the hidden buttons stay visible and
                    // Delete works again.
                    _networkModel.Rebuild();
                    _bIsSimpleComMode = false;
                }
            }
            else
            {
                _networkModel.Rebuild();
            }
            _networkPathTreeTableView.EndUpdate();

            // The timer is only created here; it starts when the form becomes visible.
            _updateTimer = new Timer(components);
            _updateTimer.Tick += new EventHandler(_updateTimer_Tick);

            // Selects the first row so that a node is selected from the start when the tree is not
            // empty.
            if (_networkPathTreeTableView.GetNodeCount(true) > 0)
                _networkPathTreeTableView.GetNodeAtRow(0).Selected = true;

            // Attached after the first row is selected, so that selection does not run this
            // handler. The designer's own SelectionChanged handler also calls UpdateControlStates.
            _networkPathTreeTableView.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
        }

        public string GetSelectedGateway
        {
            get { return _stGateway; }
        }

        public Guid GetSelectedGatewayGuid
        {
            get { return _guidGateway; }
        }

        public IDeviceAddress GetSelectedDeviceAddress
        {
            get { return _address; }
        }

        public IDeviceIdentification GetSelectedDeviceIdent
        {
            get { return _deviceIdent; }
        }

        public ITargetDescription2 GetSelectedTargetDesc
        {
            get { return _targetDesc; }
        }

        /// <summary>
        /// A gateway added in GatewayForm becomes the selected node, which updates the buttons and
        /// the property pane.
        /// </summary>
        private void _addGatewayButton_Click(object sender, EventArgs e)
        {
            GatewayForm dlg = new GatewayForm();
            dlg.Initialize(_networkModel, null);
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                SelectedNetworkNode = dlg.GatewayNetworkNode;
            }
        }

        /// <summary>
        /// The new device is added under the gateway of the current selection, named either by the
        /// user (virtual) or by the device itself when its system address is reachable (direct); a
        /// scan of that gateway follows.
        /// </summary>
        private void _addDeviceButton_Click(object sender, EventArgs e)
        {
            AddDeviceForm dlg = new AddDeviceForm(null);
            dlg.Initialize(_networkModel, SelectedNetworkNode);
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    if (DeviceTrackingMode.VirtualDevice == dlg.TrackingMode)
                    {
                        this.AddDeviceByName(dlg.DeviceName);
                    }
                    else if (DeviceTrackingMode.DirectDevice == dlg.TrackingMode)
                    {
						this.AddDeviceBySystemAddress(dlg.SystemAddress);
                    }
                    this.UpdateControlStates();
                    // The rescan starts from the new selection; for a device node,
                    // TriggerNetworkScan first checks that the device can be connected to.
                    TriggerNetworkScan(false);
                }
                catch(Exception ex)
                {
                    // Any failure while adding or scanning is shown as the exception's message
                    // instead of escaping the click handler.
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Resolves the gateway from the selection (the node itself or its gateway ancestor) and
        /// adds a device that has only a name and an unresolved address. If no gateway is found,
        /// nothing happens.
        /// </summary>
        private void AddDeviceByName(string stName)
        {
			GatewayNetworkNode gateway = null;
			Debug.Assert(this.SelectedNetworkNode != null);
			if (this.SelectedNetworkNode is GatewayNetworkNode)
				gateway = (GatewayNetworkNode)this.SelectedNetworkNode;
			else
				gateway = NetworkModelHelper.GetGatewayNode(this.SelectedNetworkNode);
            if (gateway != null)
            {
                // The device address stays unresolved, and the destination is the driver's default
                // address.
                IDeviceAddress device = gateway.Gateway.Driver.CreateDeviceAddress(AddressMode.UNRESOLVED_ADDRESS);
                IDeviceAddress destination = gateway.Gateway.Driver.CreateDeviceAddress();

                ITargetDescription desc = SystemInstances.OnlineMgr.CreateTargetDescription(device, destination, stName);
                SelectedNetworkNode = _networkModel.AddDevice(gateway, desc);
            }
        }

        /// <summary>
        /// Adds a device by the system address that was typed in. It connects once to read the
        /// device's node name; if the connection fails, the device is still added under a default
        /// name so the entry is not lost.
        /// </summary>
        private void AddDeviceBySystemAddress(string stSystemAddress)
        {
			GatewayNetworkNode gateway = null;
			Debug.Assert(this.SelectedNetworkNode != null);
			if (this.SelectedNetworkNode is GatewayNetworkNode)
				gateway = (GatewayNetworkNode)this.SelectedNetworkNode;
			else
				gateway = NetworkModelHelper.GetGatewayNode(this.SelectedNetworkNode);

			if (gateway != null)
			{
                IDeviceAddress device = gateway.Gateway.Driver.CreateDeviceAddress(stSystemAddress);
                IOnlineDevice5 dev = (IOnlineDevice5)SystemInstances.OnlineMgr.CreateOnlineDevice(gateway.Name, device);
                // An address that cannot be used for a connection is rejected before any node is
                // added.
                if(!DeviceAddressHandler.CheckIfValidAddressForConnection(device))
                {
                    SystemInstances.Engine.MessageService.Error(Strings.InvalidAddressSpecification);
                    return;
                }
                try
                {
                    // The wait cursor covers only the blocking Connect; the catch block resets it
                    // when Connect throws.
                    this.Cursor = Cursors.WaitCursor;
                    dev.Connect();
                    this.Cursor = Cursors.Default;
                    // Reads the node name from the device's configuration; a null result gives the
                    // default new-device name.
                    string targetName = ConfigHelper.ReadConfigString(dev, "SysTarget", "NodeName");
                    if(targetName==null)
                        targetName = Strings.NewDevice;
                    IDeviceAddress destination = gateway.Gateway.Driver.CreateDeviceAddress();

                    ITargetDescription desc = SystemInstances.OnlineMgr.CreateTargetDescription(device, destination, targetName);
                    DeviceNetworkNode addedDevice = _networkModel.AddDevice(gateway, desc);
                    // When AddDevice returns null, the existing node for this gateway Guid and
                    // address is looked up, so the selection still lands on the device.
                    if (addedDevice == null)
                    {
                        addedDevice = _networkModel.FindDevice(gateway.Gateway.GatewayGuid, stSystemAddress);
                    }
                    SelectedNetworkNode = addedDevice;
                }
                catch
                {
                    this.Cursor = Cursors.Default;
                    SystemInstances.Engine.MessageService.Error(Strings.NoConnection);
                    // The fallback node uses the same device address with a default destination
                    // and the default name.
                    IDeviceAddress destination = gateway.Gateway.Driver.CreateDeviceAddress();

                    ITargetDescription desc = SystemInstances.OnlineMgr.CreateTargetDescription(device, destination, Strings.NewDevice);
                    SelectedNetworkNode = _networkModel.AddDevice(gateway, desc);
                }
                finally
                {
                    // The temporary connection is closed whether or not the node name could be
                    // read.
                    if (dev != null)
                    {
                        if (dev.IsConnected)
                            dev.Disconnect();
                    }
                }
			}
        }

        private void _scanNetworkButton_Click(object sender, EventArgs e)
        {
            TriggerNetworkScan(false);
        }

        private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        /// <summary>
        /// Finds the gateway for the selection and starts an asynchronous scan on it. When a device
        /// is selected, that device is first test-connected, and a failed test cancels the scan.
        /// </summary>
        private void TriggerNetworkScan(bool bSilent)
        {
            NetworkNode selected = SelectedNetworkNode;
            GatewayNetworkNode node = null;

            if (selected is GatewayNetworkNode)
            {
                node = selected as GatewayNetworkNode;
            }
            else
            {
                // Walks up the parents until it reaches a gateway; every node in between is cast
                // to DeviceNetworkNode.
                while (node == null)
                {
                    if (typeof(GatewayNetworkNode).IsAssignableFrom(selected.Parent.GetType()))
                        node = (GatewayNetworkNode)selected.Parent;
                    else
                        selected = (DeviceNetworkNode)selected.Parent;
                }
                if (!ConnectToCheckDevice(node, (DeviceNetworkNode)SelectedNetworkNode))
                    return;
            }
            try
            {
                if (node != null)
                {
                    // A gateway that is already scanning is left alone, so a second request does
                    // nothing here.
                    if (!node.NetworkScanInProgress)
                    {
                        // The gateway's cached results are cleared, so devices from the earlier
                        // scan can be told apart from those found now, and the gateway becomes the
                        // selected row.
                        _networkModel.ClearGatewayCache(node);
                        _networkPathTreeTableView.GetViewNode(node).Selected = true;

                        // DeviceCallback is called for each device found; ScanComplete gets the
                        // gateway node back through AsyncState.
                        IAsyncResult result = node.BeginNetworkScan(new DeviceCallbackHandler(DeviceCallback), new AsyncCallback(ScanComplete), node);
                        // A scan that completes synchronously is ended here, and ScanComplete
                        // skips EndNetworkScan in that case, so each scan is ended once. Otherwise
                        // the gateway row is marked changed so the tree shows the scan in
                        // progress.
                        if (result.CompletedSynchronously)
                            node.EndNetworkScan(result);
                        else
                            _networkModel.RaiseChanged(new TreeTableModelEventArgs(node.Parent, node.Parent.GetIndex(node), node));

                        // Refreshes the buttons, for example disabling Scan while the gateway is
                        // busy.
                        UpdateControlStates();
                    }
                }
            }
            catch (GWNumRequestsException)
            {
                // Only this case takes the silent flag into account; the other errors are always
                // reported.
                if (!bSilent)
                    SystemInstances.Engine.MessageService.Error(Strings.ErrorScanAlreadyInProgress);
            }
            catch (GWNotConnectedException)
            {
                SystemInstances.Engine.MessageService.Error(Strings.Error_ScanCheckGwSettings);
            }
            catch (Exception ex)
            {
                // An exception whose message contains this code (in any letter case) is reported
                // as a gateway-settings problem; any other exception shows its full text.
                if ((ex.Message != null) && (ex.Message.Length > 0) && ex.Message.ToLowerInvariant().Contains("0x1c8"))
                {
                    SystemInstances.Engine.MessageService.Error(Strings.Error_ScanCheckGwSettings);
                }
                else
                {
                    SystemInstances.Engine.MessageService.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Makes one test connection to the device at the given node through the gateway's online
        /// device and reports whether the attempt went through. An unusable address in use returns
        /// false without connecting.
        /// </summary>
        private bool ConnectToCheckDevice(GatewayNetworkNode gwNode, DeviceNetworkNode node)
        {
            bool status = true;
            IOnlineDevice5 dev = (IOnlineDevice5)SystemInstances.OnlineMgr.CreateOnlineDevice(gwNode.Name, node.DeviceAddress);
            IDeviceAddress devAddress = dev.GetDeviceAddressInUse();
            if (!DeviceAddressHandler.CheckIfValidAddressForConnection(devAddress))
            {
                return false;
            }
            if (dev != null)
            {
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    // Cancel, Add Gateway and Add Device are locked during the blocking Connect;
                    // the finally block unlocks them again.
                    _cancelButton.Enabled = false;
                    _addGatewayButton.Enabled = false;
                    _addDeviceButton.Enabled = false;
                    dev.Connect();
                    // status starts as true, so a Connect that returns without throwing counts as
                    // success even when the device is not connected afterwards.
                    if (dev.IsConnected)
                    {
                        status = true;
                        dev.Disconnect();
                    }
                }
                catch
                {
                    // On failure the message is looked up by its resource key and shown, and the
                    // caller stops the scan.
                    SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));
                    status = false;
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                    _cancelButton.Enabled = true;
                    _addGatewayButton.Enabled = true;
                    _addDeviceButton.Enabled = true;
                }
            }
            return status;
        }

        /// <summary>
        /// Maps the first selected view node back to its model node, or returns null when nothing
        /// is selected. Setting it scrolls the node into view and selects it, which raises
        /// SelectionChanged; setting null does nothing.
        /// </summary>
        NetworkNode SelectedNetworkNode
        {
            get
            {
                if (_networkPathTreeTableView.SelectedNodes.Count > 0)
                {
                    NetworkNode node = (NetworkNode)_networkPathTreeTableView.GetModelNode(_networkPathTreeTableView.SelectedNodes[0]);
                    return node;
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    TreeTableViewNode ttvNode = _networkPathTreeTableView.GetViewNode(value);

                    ttvNode.EnsureVisible(0);
                    ttvNode.Selected = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the property pane for the selected node and sets which buttons are enabled. It
        /// runs on every selection change, after scans, after adds and on load.
        /// </summary>
        private void UpdateControlStates()
        {
            NetworkNode selected = SelectedNetworkNode;
            _networkPathRichTextBox.Clear();
            _deletePathButton.Enabled = selected != null;
            _addDeviceButton.Enabled = selected != null;

            if (selected != null)
            {
                // The rich text box keeps the selection font itself (Mono copies none), so the bold
                // font lives as long as the dialog.
                Font boldFont = _boldFont ?? (_boldFont = new Font(Font, FontStyle.Bold));
                {
                    // Properties are shown as bold key lines, each followed by its value and a
                    // blank line. The node name comes first, then the address, then the rest in
                    // the Hashtable's own order, which is not fixed.
                    IDictionary dict = new Hashtable();
                    selected.FillPropertyTable(dict);
                    if (dict.Contains(Strings.PropertyNodeName))
                    {
                        _networkPathRichTextBox.SelectionFont = boldFont;
                        _networkPathRichTextBox.SelectedText = Strings.PropertyNodeName + ":\n";
                        _networkPathRichTextBox.SelectionFont = Font;
                        _networkPathRichTextBox.SelectedText = dict[Strings.PropertyNodeName] + "\n" + "\n";
                        // Removing each key once it is written keeps the loop below from showing
                        // it again.
                        dict.Remove(Strings.PropertyNodeName);
                    }
                    if (dict.Contains(Strings.PropertyAddress))
                    {
                        _networkPathRichTextBox.SelectionFont = boldFont;
                        _networkPathRichTextBox.SelectedText = Strings.PropertyAddress + ":\n";
                        _networkPathRichTextBox.SelectionFont = Font;
                        _networkPathRichTextBox.SelectedText = dict[Strings.PropertyAddress] + "\n" + "\n";
                        dict.Remove(Strings.PropertyAddress);
                    }
                    // remaining fields
                    foreach (DictionaryEntry entry in dict)
                    {
                        _networkPathRichTextBox.SelectionFont = boldFont;
                        _networkPathRichTextBox.SelectedText = entry.Key.ToString() + ":\n";
                        _networkPathRichTextBox.SelectionFont = Font;
                        _networkPathRichTextBox.SelectedText = entry.Value.ToString() + "\n" + "\n";
                    }
                }
            }

            // Scan is enabled only for a gateway that is not already scanning.
            if (selected is GatewayNetworkNode)
                _scanNetworkButton.Enabled = !(selected as GatewayNetworkNode).NetworkScanInProgress;
            else
                _scanNetworkButton.Enabled = false;

            // OK is enabled only for a device that is not a dummy; a dummy device also cannot be
            // deleted.
            _okButton.Enabled = false;
            if (selected is DeviceNetworkNode)
            {
                if (((DeviceNetworkNode)selected).IsDummy)
                {
                    _deletePathButton.Enabled = false;
                }
                else
                {
                    _okButton.Enabled = true;
                }
            }
            // Expands the whole tree on each update, so devices added during a scan become
            // visible.
            _networkPathTreeTableView.ExpandAll();
        }

        /// <summary>
        /// Called once for each device a scan reports. It returns at once if the dialog is already
        /// disposed, because results can arrive after it has closed.
        /// </summary>
        private void DeviceCallback(ITargetDescription devDesc, GatewayNetworkNode gwNode)
        {
            if (IsDisposed)
                return;

            try
            {
                // Results are used only when the gateway node that started the scan is still the
                // model's node for that Guid.
                if (_networkModel.FindGateway(gwNode.Gateway.GatewayGuid) == gwNode)
                {
                    bool bIdentMatch = true;
                    if (_devidToMatch != null)
                    {
                        bIdentMatch = DeviceCommunicationHelper.CheckTargetIdent(_devidToMatch, devDesc.Ident);
                    }
                    // A device that does not match is dropped when filtering is on; otherwise it
                    // is added and marked as a dummy, which blocks OK and Delete for it.
                    if (!bIdentMatch)
                        if (_bFilterByTargetID)
                            return;
                    DeviceNetworkNode deviceNode = _networkModel.AddDevice(gwNode, devDesc);
                    if (!bIdentMatch && deviceNode != null && deviceNode.Parent != null)
                    {
                        deviceNode.IsDummy = true;
                        _networkModel.RaiseChanged(new TreeTableModelEventArgs(deviceNode.Parent, deviceNode.Parent.GetIndex(deviceNode), deviceNode));
                    }
                    // The gateway expands when its first device arrives.
                    if (deviceNode.Parent.ChildCount == 1)
                    {
                        TreeTableViewNode node = _networkPathTreeTableView.GetViewNode(deviceNode.Parent);
                        node.Expand();
                    }
                }
            }
            catch (Exception err)
            {
                // Errors during discovery go only to the debug output and do not stop the scan.
                Debug.WriteLine(err);
            }
        }

        /// <summary>
        /// Completion callback for BeginNetworkScan. It ends an asynchronous scan, then refreshes
        /// the gateway row and the buttons if the dialog still exists.
        /// </summary>
        private void ScanComplete(IAsyncResult asyncRes)
        {
            try
            {
                GatewayNetworkNode node = asyncRes.AsyncState as GatewayNetworkNode;
                if (node == null)
                {
                    Debug.Fail("Unexpected call");
                    return;
                }

                if (!asyncRes.CompletedSynchronously)
                    node.EndNetworkScan(asyncRes);
                if (!IsDisposed)
                {
                    // Marking the gateway row as changed lets the tree show that the scan is over.
                    _networkModel.RaiseChanged(new TreeTableModelEventArgs(node.Parent, node.Parent.GetIndex(node), node));
                    UpdateControlStates();
                }
            }
            catch
            {
                // Any failure here, including one from EndNetworkScan, is reported as a
                // gateway-settings error.
                SystemInstances.Engine.MessageService.Error(Strings.Error_ScanCheckGwSettings);
            }
        }

        private void _networkPathTreeTableView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            UpdateControlStates();
        }

        /// <summary>
        /// The timer is created again if OnHandleDestroyed cleared it, so showing the form a second
        /// time still polls. It runs only while the form is visible.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (_updateTimer == null)
            {
                _updateTimer = new Timer(components);
                _updateTimer.Tick += new EventHandler(_updateTimer_Tick);
            }
            Debug.Assert(_updateTimer != null);

            if (Visible)
                _updateTimer.Start();
            else
                _updateTimer.Stop();

            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Stops and detaches the timer and clears the field, so OnVisibleChanged makes a new one
        /// if the form is shown again.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            _updateTimer.Stop();
            _updateTimer.Tick -= new EventHandler(_updateTimer_Tick);
            _updateTimer = null;
            base.OnHandleDestroyed(e);
        }

        private void _updateTimer_Tick(object sender, EventArgs e)
        {
            // Polling is skipped while the form is hidden or before the model exists.
            if (Visible && _networkModel != null)
                _networkModel.UpdateOnlineState();
        }

        /// <summary>
        /// Copies the selected device's data into the result fields. The OK button's DialogResult
        /// closes the dialog, and the double-click path sets it itself. If there is no device
        /// description, an exception is thrown; if no gateway is found, the results stay unchanged.
        /// </summary>
        private void _okButton_Click(object sender, EventArgs e)
        {
            DeviceNetworkNode node = SelectedNetworkNode as DeviceNetworkNode;
            Debug.Assert(node != null);

            GatewayNetworkNode gateway = NetworkModelHelper.GetGatewayNode(node);
            if (node.DeviceDescription == null)
            {
                throw new InvalidOnlineConfigException( Strings.ErrorMissingDeviceDescriptionInfo );
            }
            if (gateway != null)
            {
                _guidGateway = gateway.Gateway.GatewayGuid;
                _stGateway = gateway.Name;
                _address = node.DeviceAddress;
                _targetDesc = node.DeviceDescription;
                // The identification is rebuilt from the description's Type, Id and Version so the
                // result holds its own DeviceIdentification.
                _deviceIdent = new DeviceIdentification(node.DeviceDescription.Ident.Type, node.DeviceDescription.Ident.Id,
                                                        node.DeviceDescription.Ident.Version);
            }
        }

        private void _deletePathButton_Click(object sender, EventArgs e)
        {
            DeleteSelectedDevice();
        }

        private void _networkPathTreeTableView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // In simple mode the Delete key does nothing, matching the hidden delete button.
                if (!_bIsSimpleComMode)
                {
                    DeleteSelectedDevice();
                }
            }
        }
        
        /// <summary>
        /// Removes the selected gateway or device from the model; other node types are ignored.
        /// </summary>
        private void DeleteSelectedDevice()
        {
            NetworkNode node = SelectedNetworkNode;
            Debug.Assert(node != null);

            if (node is GatewayNetworkNode)
            {
                _networkModel.RemoveGateway((GatewayNetworkNode)node);
            }
            else if (node is DeviceNetworkNode)
            {
                _networkModel.RemoveDevice((DeviceNetworkNode)node);
            }
        }

        private void _networkPathTreeTableView_DoubleClick(object sender, EventArgs e)
        {
            int pos = -1;
            try
            {
                TreeTableViewNode viewNode = _networkPathTreeTableView.GetFocusedNode(out pos);

                if (viewNode != null)
                {
                    ITreeTableNode node = _networkPathTreeTableView.GetModelNode(viewNode);
                    // Double-clicking a gateway rescans it and reports every error. In simple
                    // mode, double-clicking a device accepts the dialog the same way as OK.
                    if (node is GatewayNetworkNode)
                    {
                        TriggerNetworkScan(false);
                    }
                    else if ((node is DeviceNetworkNode) && (this._bIsSimpleComMode))
                    {
                        this._okButton_Click(sender, e);
                        // _okButton_Click does not set DialogResult, so it is set here before
                        // closing.
                        this.DialogResult = System.Windows.Forms.DialogResult.OK;
                        this.Close();
                    }
                }
            }
            catch
            {
                // if no node was found, nothing has to be done -> do nothing
            }
        }

        #region Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the image list and the update timer, so both are disposed here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectOnlineDeviceDialog));
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._divider = new System.Windows.Forms.Label();
            this._scanNetworkButton = new System.Windows.Forms.Button();
            this._addDeviceButton = new System.Windows.Forms.Button();
            this._addGatewayButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this._networkPathTreeTableView = new TreeTableView();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this._networkPathRichTextBox = new System.Windows.Forms.RichTextBox();
            this._networkImageList = new System.Windows.Forms.ImageList(this.components);
            this._deletePathButton = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _divider
            // 
            resources.ApplyResources(this._divider, "_divider");
            this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider.Name = "_divider";
            // 
            // _scanNetworkButton
            // 
            resources.ApplyResources(this._scanNetworkButton, "_scanNetworkButton");
            this._scanNetworkButton.Name = "_scanNetworkButton";
            this._scanNetworkButton.Click += new System.EventHandler(this._scanNetworkButton_Click);
            // 
            // _addDeviceButton
            // 
            resources.ApplyResources(this._addDeviceButton, "_addDeviceButton");
            this._addDeviceButton.Name = "_addDeviceButton";
            this._addDeviceButton.Click += new System.EventHandler(this._addDeviceButton_Click);
            // 
            // _addGatewayButton
            // 
            resources.ApplyResources(this._addGatewayButton, "_addGatewayButton");
            this._addGatewayButton.Name = "_addGatewayButton";
            this._addGatewayButton.Click += new System.EventHandler(this._addGatewayButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this._networkPathTreeTableView);
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this._networkPathRichTextBox);
            this.panel1.Name = "panel1";
            // 
            // _networkPathTreeTableView
            // 
            this._networkPathTreeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._networkPathTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._networkPathTreeTableView, "_networkPathTreeTableView");
            this._networkPathTreeTableView.DoNotShrinkColumnsAutomatically = false;
            this._networkPathTreeTableView.ForceFocusOnClick = false;
            this._networkPathTreeTableView.GridLines = false;
            this._networkPathTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._networkPathTreeTableView.HideSelection = false;
            this._networkPathTreeTableView.ImmediateEdit = false;
            this._networkPathTreeTableView.Indent = 20;
            this._networkPathTreeTableView.KeepColumnWidthsAdjusted = true;
            this._networkPathTreeTableView.Model = null;
            this._networkPathTreeTableView.MultiSelect = false;
            this._networkPathTreeTableView.Name = "_networkPathTreeTableView";
            this._networkPathTreeTableView.NoSearchStrings = false;
            this._networkPathTreeTableView.OpenEditOnDblClk = false;
            this._networkPathTreeTableView.ReadOnly = false;
            this._networkPathTreeTableView.Scrollable = true;
            this._networkPathTreeTableView.ShowLines = true;
            this._networkPathTreeTableView.ShowPlusMinus = true;
            this._networkPathTreeTableView.ShowRootLines = true;
            this._networkPathTreeTableView.ToggleOnDblClk = false;
            this._networkPathTreeTableView.SelectionChanged += new System.EventHandler(this._networkPathTreeTableView_SelectionChanged);
            this._networkPathTreeTableView.DoubleClick += new System.EventHandler(this._networkPathTreeTableView_DoubleClick);
            this._networkPathTreeTableView.KeyUp += new System.Windows.Forms.KeyEventHandler(this._networkPathTreeTableView_KeyUp);
            // 
            // splitter1
            // 
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.Name = "splitter1";
            this.splitter1.TabStop = false;
            // 
            // _networkPathRichTextBox
            // 
            resources.ApplyResources(this._networkPathRichTextBox, "_networkPathRichTextBox");
            this._networkPathRichTextBox.Name = "_networkPathRichTextBox";
            this._networkPathRichTextBox.ReadOnly = true;
            // 
            // _networkImageList
            // 
            this._networkImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_networkImageList.ImageStream")));
            this._networkImageList.TransparentColor = System.Drawing.Color.Transparent;
            this._networkImageList.Images.SetKeyName(0, "DeviceCorrectTarget.bmp");
            this._networkImageList.Images.SetKeyName(1, "DeviceWrongTarget.bmp");
            this._networkImageList.Images.SetKeyName(2, "Router.bmp");
            this._networkImageList.Images.SetKeyName(3, "");
            this._networkImageList.Images.SetKeyName(4, "");
            this._networkImageList.Images.SetKeyName(5, "");
            // 
            // _deletePathButton
            // 
            resources.ApplyResources(this._deletePathButton, "_deletePathButton");
            this._deletePathButton.Name = "_deletePathButton";
            this._deletePathButton.Click += new System.EventHandler(this._deletePathButton_Click);
            // 
            // SelectOnlineDeviceDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._deletePathButton);
            this.Controls.Add(this._scanNetworkButton);
            this.Controls.Add(this._addDeviceButton);
            this.Controls.Add(this._addGatewayButton);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this._divider);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectOnlineDeviceDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion
    }

    /// <summary>
    /// Implements IDeviceIdentification from numeric values, keeping the type as an int and turning
    /// the id and version into display strings.
    /// </summary>
    class DeviceIdentification : IDeviceIdentification
    {
        private int _Type;
        private string _Id;
        private string _Version;

        /// <summary>
        /// Takes the version string as it is; only the id is formatted.
        /// </summary>
        public DeviceIdentification(long Type, long Id, string stVersion)
        {
            _Type = (int)Type;
            // The low 32 bits of the id become two 4-digit upper-case hex groups, for example
            // 0x12345678 gives "1234 5678"; higher bits are dropped.
            _Id = String.Format("{0:X4} {1:X4}", (Id >> 16) & 0xFFFF, (Id & 0xFFFF));
            _Version = stVersion;
        }

        public DeviceIdentification(long Type, long Id, long Version)
        {
            _Type = (int)Type;
            _Id = String.Format("{0:X4} {1:X4}", (Id >> 16) & 0xFFFF, (Id & 0xFFFF));
            _Version = String.Format("{0}.{1}.{2}.{3}", (Version >> 24) & 0xFF, (Version >> 16) & 0xFF,
                                     (Version >> 8) & 0xFF, (Version & 0xFF));
        }

        #region IDeviceIdentification Members

        public int Type
        {
            get { return _Type; }
        }

        public string Id
        {
            get { return _Id; }
        }

        public string Version
        {
            get { return _Version; }
        }

        #endregion
    }
}
