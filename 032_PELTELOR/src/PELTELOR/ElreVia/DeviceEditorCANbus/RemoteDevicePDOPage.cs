/*
 * Shows and edits the receive or transmit PDOs of a remote CANopen device as a two-level tree,
 * with one root per PDO and its mapped objects as children. Reload pulls the PDO list from the
 * device configuration through PDOHelper, reads the autoconfig flag and node ID from the
 * connector's host parameters, and rebuilds the tree. It runs only when the frame's
 * ParameterChanged has marked the page stale and the page is then made visible. The button, key
 * and double-click handlers change _pdoParameter and the tree model together and mark the
 * connector dirty. Save writes the list back and regenerates SDOs only when a commit follows such
 * a change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.CanEds;


namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Every handler finds its data through uiTag: a root node's uiTag is its index in
    /// _pdoParameter, and a child's uiTag is its index in the parent PDO's pdomapping list. Insert
    /// and delete renumber the tags so this stays true after the lists shrink or grow.
    /// </summary>
    [AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/receive_pdo_mapping.htm")]
    public class RemoteDevicePDOPage : UserControl, IEditorPage, IEditorPageAppearance3
    {
        #region fields
        /// <summary>
        /// Supplies OD, EDSHelper and ConnectorId, so it must be assigned before Reload or any
        /// button handler runs.
        /// </summary>
        private CANopenRemoteDeviceConnectorEditor _editor = null;

        private IConnectorEditorFrame _ParentFrame;
        private int _ConnectorId;
		private bool _bReceivePDO = true;
        /// <summary>
        /// Filled by LoadPDOFromConfig and handed back to a new PDOHelper in SaveAllData, so edits
        /// made in the handlers act on this list directly until saved.
        /// </summary>
        private List<PDO> _pdoParameter;
        /// <summary>
        /// Upper bound checked by the New PDO button; it comes from the same PDOHelper load as the
        /// list.
        /// </summary>
        private int _iMaxNumberOfPDO;

        private bool _bChanged = false;

        private PDOMappingNodeModel _model = null;

        /// <summary>
        /// Taken from the connector's CAN_DEVICE_NODEID parameter during Reload and passed to the
        /// PDO properties form. It starts at 1 and keeps its previous value when the parameter is
        /// missing, empty or fails to parse.
        /// </summary>
        private uint _uiNodeId = 1;

        /// <summary>
        /// Device object read by the last Reload; ShowSelectForm takes the node ID from it, so the
        /// selection dialog depends on Reload having run.
        /// </summary>
        private IDeviceObject _readdevice;
        /// <summary>
        /// While true, inserting, deleting and editing mapped objects are refused and New PDO is
        /// disabled, but the properties of an existing PDO can still be edited.
        /// </summary>
        private bool _bAutoconfig = false;
        /// <summary>
        /// Starts true; the frame clears it through IsHidden when the page is shown, which is where
        /// a pending reload happens.
        /// </summary>
        private bool _bIsHidden = true;
        private PDOHelper _pdohelper;
        /// <summary>
        /// Set by ParameterChanged and consumed when the page becomes visible or after a committed
        /// save.
        /// </summary>
        private bool _bReload = false;
        /// <summary>
        /// True only while Reload runs, so SetProjectChange ignores any changes raised during the
        /// rebuild and does not mark the connector dirty.
        /// </summary>
        private bool _bReloadActive = false;
        #endregion

        private enum PDOType
        {
            Receive = 0,
            Transmit
        }

		/// <summary>
		/// The flag selects receive or transmit PDOs for loading, page naming, default group names
		/// and the object dictionary range scanned for new PDOs.
		/// </summary>
		public RemoteDevicePDOPage(bool bReceivePDO)
        {
            InitializeComponent();
            _bReceivePDO = bReceivePDO;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public CANopenRemoteDeviceConnectorEditor Editor
        {
            get
            {
                return _editor;
            }
            set
            {
                _editor = value;
            }
        }

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                if (null != _ParentFrame) // unsubscribe previous frame's handler
                {
                    _ParentFrame.ParameterChanged -= _ehParameterChanged;
                }
                _ParentFrame = value;
                if (null != _ParentFrame)
                {
                    _ParentFrame.ParameterChanged += _ehParameterChanged;
                }
            }
        }
        public int ConnectorId
        {
            get
            {
                return _ConnectorId;
            }
            set
            {
                _ConnectorId = value;
            }
        }

        /// <summary>
        /// Each call creates a new PDOHelper and replaces both the PDO list and the maximum count,
        /// so unsaved edits in the previous list are dropped.
        /// </summary>
        private void LoadPDOFromConfig(IDeviceObject device)
        {
            // first try to find PDO from configuration
            _pdohelper = new PDOHelper(_bReceivePDO, device, _editor.EDSHelper);
            _pdohelper.LoadPDOFromConfig();
            _iMaxNumberOfPDO = _pdohelper.GetMaxNumberOfPDO;
            _pdoParameter = _pdohelper.GetPDOParameter;
        }

        private void AdjustColumnWidths()
        {
            for (int i = 0; i < _parametersTree.Columns.Count; ++i)
                _parametersTree.AdjustColumnWidth(i, true);
        }

        private void ClearTree()
        {
            // remove all top nodes and its childs
            for (int i = 0; i < _model.Sentinel.ChildCount; i++)
            {
                PDOMappingNode node = (PDOMappingNode)_model.Sentinel.GetChild(i);
                _model.RemoveNode(node);
            }
        }

        /// <summary>
        /// Builds a fresh model on every call instead of clearing the old one, then adds one root
        /// per PDO with root uiTag set to the PDO's list index.
        /// </summary>
        private void ShowConfig()
        {
            _model = new PDOMappingNodeModel(_parametersTree);
            _parametersTree.Model = _model;

            for (int i = 0; i < _pdoParameter.Count; i++)
            {
                PDOITEM item = new PDOITEM();
                PDO pdo = _pdoParameter[i];
                item.uiIndex = pdo.uiPDOIndex;
                item.usSubIndex = 0;
                // stName in die Baumstruktur holen (Index Komentar).

                String groupname = String.Empty;
                // The group name comes from the first entry the object dictionary returns for the
                // PDO's communication index.
                if (_editor.OD != null)
                {
                    SDO sdo_pdoindex = _editor.OD.GetObject((Int32)pdo.uiPDOIndex)[0] as SDO;
                    groupname = sdo_pdoindex.sGroupName;
                }

                // With no object dictionary or an empty group name, the third receive PDO (i = 2)
                // is labelled "Receive 2".
                if (groupname == String.Empty)
                {
                    if (_bReceivePDO)
                        groupname = String.Format("Receive {0}", i);
                    else
                        groupname = String.Format("Transmit {0}", i);
                }
                item.stName = groupname;
                item.uiLength = 0;
                item.uiTag = (UInt32)i;
                item.bReadOnly = pdo.bReadOnly;
                item.bMappingReadOnly = pdo.bMappingReadOnly;

                PDOMappingNode parent = _model.AddPDORootNode(item);
				// Children copy index, subindex, name and length from each mapping, take their tag
				// from the loop position, and inherit their read-only state from the PDO's
				// bMappingReadOnly.
				for (int n = 0; n < pdo.uiNumberOfPdoMapping; n++)
				{
					PDOITEM childItem = new PDOITEM();
                    PDOMapping map = pdo.pdomapping[n];
					childItem.uiTag = (UInt32)n;
					childItem.stName = map.stName;
                    childItem.uiIndex = map.uiIndex;
                    childItem.usSubIndex = map.usSubIndex;
                    childItem.uiLength = map.uiLength;
                    childItem.bReadOnly = pdo.bMappingReadOnly;
                    childItem.bMappingReadOnly = pdo.bMappingReadOnly;
                    _model.AddPDOChild(childItem, parent);
				}
			}
            AdjustColumnWidths();

        }

        /// <summary>
        /// Only marks the page stale; the actual Reload waits until IsHidden is set to false.
        /// </summary>
        private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            _bReload = true;
        }
        /// <summary>
        /// Reads the device and connector fresh from the frame each time, reloads the PDO list, and
        /// redraws the tree whether or not a connector is found.
        /// </summary>
        public void Reload()
        {
            _bReloadActive = true;
            _readdevice = this.ConnectorEditorFrame.GetAssociatedDeviceObject(false);
            LoadPDOFromConfig(_readdevice);
            IConnector connector = this.ConnectorEditorFrame.GetConnector(this.ConnectorId, false);
            if (connector != null)
            {
                // Autoconfig is evaluated only when the EDS helper reports modules; otherwise
                // _bAutoconfig keeps whatever value it already had.
                if (_editor.EDSHelper != null && _editor.EDSHelper.HasModules())
                {
                    IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                    if (connector.HostParameterSet.Contains(CANConstants.CAN_PDO_AUTOCONFIG))
                    {
                        string value = connector.HostParameterSet.GetParameter(CANConstants.CAN_PDO_AUTOCONFIG).Value;
                        if (value != null && value != "")
                        {
                            _bAutoconfig = converterFromIEC.GetBoolean(value);
                        }
                    }
                    else
                    {
                        // A missing autoconfig parameter counts as enabled, while an empty value
                        // leaves the flag unchanged.
                        _bAutoconfig = true;
                    }
                }
                ShowConfig();

                // The node ID is parsed as an IEC integer literal; any parse or conversion failure
                // is swallowed and the old value is kept.
                if (connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                {
                    IConverterFromIEC convFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                    string szNodeID = connector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value;
                    if (szNodeID != null && szNodeID != "")
                    {
                        try
                        {
                            object objNodeID;
                            TypeClass normalType;
                            convFromIEC.GetInteger(szNodeID, out objNodeID, out normalType);
                            _uiNodeId = Convert.ToUInt32(objNodeID);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                ShowConfig();
            }
            // Selecting the first node lets the selection handler set the buttons. An empty tree
            // instead disables every button except New PDO, which follows autoconfig.
            if (null != _parametersTree.TopNode)
            {
                try
                {
                    _parametersTree.TopNode.Selected = true;
                }
                catch{}
            }
            else
            {
                _btInsert.Enabled = false;
                _btDelete.Enabled = false;
                _btEdit.Enabled = false;
                _btNewPDO.Enabled = !_bAutoconfig;
            }
            _bReloadActive = false;
        }

        /// <summary>
        /// Reads the device object through the frame with its flag set to true, which is the only
        /// such call on this page.
        /// </summary>
        private void SaveAllData()
        {
            //  write all PDOs in connectorconfig
			IDeviceObject devObject = this.ConnectorEditorFrame.GetAssociatedDeviceObject(true);
            IConnector connector = CANHelper.GetRemoteDeviceConnector(devObject);
			// PDOs are written and the IO mapping is built only when a remote connector with host
			// parameters exists, while SDO generation below runs in every case.
			if (connector != null && connector.HostParameterSet.Count > 0)//3.5.4.0 //SDO uploading failed for a device with less SDO/PDO
			{
				PDOHelper pdoHelper = new PDOHelper(_bReceivePDO, devObject, _pdoParameter, _editor.EDSHelper);
				pdoHelper.SaveToConfig(connector);
                pdoHelper.CreateIOMapping(connector);
            }
            SDOHelper sdoHelper = new SDOHelper(devObject, false, _editor.EDSHelper);
            sdoHelper.GenerateAndSaveSDOs();
            
        }

        #region call back handlers

        /// <summary>
        /// A save only writes data when it is a commit and something changed since the last save.
        /// Without a commit, _bChanged stays set so the change is written at the next commit.
        /// </summary>
        public void Save(bool bCommit)
        {
            if (bCommit)
            {
                if (_bChanged)
                {
                    _bChanged = false;
                    SaveAllData();
                    // Cleared after saving, so a ParameterChanged that arrived before or during
                    // the save does not reload the tree when the page is next shown.
                    _bReload = false;
                }
            }
        }

        /// <summary>
        /// Shared by all editing handlers as the single point that records a change and dirties the
        /// connector through the frame.
        /// </summary>
        private void SetProjectChange(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bChanged = true;
                _ParentFrame.GetConnector(ConnectorId, true); // calls setDirty()
            }
        }
        #endregion

        #region Designer
        private TreeTableView _parametersTree;
        private Button _btDelete;
        private Button _btInsert;
        private Button _btEdit;
        private Button _btNewPDO;
        private System.ComponentModel.Container components = null;

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RemoteDevicePDOPage));
            _parametersTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            _btInsert = new System.Windows.Forms.Button();
            _btDelete = new System.Windows.Forms.Button();
            _btEdit = new System.Windows.Forms.Button();
            _btNewPDO = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // _parametersTree
            //
            resources.ApplyResources(_parametersTree, "_parametersTree");
            _parametersTree.BackColor = System.Drawing.SystemColors.Window;
            _parametersTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            _parametersTree.DoNotShrinkColumnsAutomatically = false;
            _parametersTree.GridLines = true;
            _parametersTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            _parametersTree.HideSelection = false;
            _parametersTree.ImmediateEdit = true;
            _parametersTree.Indent = 20;
            _parametersTree.KeepColumnWidthsAdjusted = false;
            _parametersTree.Model = null;
            _parametersTree.MultiSelect = true;
            _parametersTree.Name = "_parametersTree";
            _parametersTree.OpenEditOnDblClk = true;
            _parametersTree.ReadOnly = false;
            _parametersTree.Scrollable = true;
            _parametersTree.ShowLines = true;
            _parametersTree.ShowPlusMinus = true;
            _parametersTree.ShowRootLines = true;
            _parametersTree.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
            _parametersTree.DoubleClick += new System.EventHandler(_parametersTree_DoubleClick);
            _parametersTree.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._parametersTree_KeyPress);
            _parametersTree.KeyUp += new System.Windows.Forms.KeyEventHandler(this._parametersTree_KeyUp);
            //
            // _btInsert
            //
            resources.ApplyResources(_btInsert, "_btInsert");
            _btInsert.Name = "_btInsert";
            _btInsert.Click += new System.EventHandler(_btInsert_Click);
            //
            // _btDelete
            //
            resources.ApplyResources(_btDelete, "_btDelete");
            _btDelete.Name = "_btDelete";
            _btDelete.Click += new System.EventHandler(_btDelete_Click);
            //
            // _btEdit
            //
            resources.ApplyResources(_btEdit, "_btEdit");
            _btEdit.Name = "_btEdit";
            _btEdit.Click += new System.EventHandler(_btEdit_Click);
            //
            // _btNewPDO
            //
            resources.ApplyResources(_btNewPDO, "_btNewPDO");
            _btNewPDO.Name = "_btNewPDO";
            _btNewPDO.Click += new System.EventHandler(_btNewPDO_Click);
            //
            // RemoteDevicePDOPage
            //
            resources.ApplyResources(this, "$this");
            this.Controls.Add(_btNewPDO);
            this.Controls.Add(_btEdit);
            this.Controls.Add(_btDelete);
            this.Controls.Add(_btInsert);
            this.Controls.Add(_parametersTree);
            this.Name = "RemoteDevicePDOPage";
            this.ResumeLayout(false);
        }
        #endregion

        #region IEditorPage
        public Control Control
        {
            get { return this; }
        }
        public Icon Icon
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Uses one of two localized titles, depending on whether the page handles receive or
        /// transmit PDOs.
        /// </summary>
        public string PageName
        {
            get
            {
                if (_bReceivePDO)
                    return Strings.RemoteDevicePDOReceivePageName;
                else
                    return Strings.RemoteDevicePDOSendPageName;
            }
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Adds a PDO at the first object dictionary index that no existing PDO uses, after the
        /// user confirms its properties in a dialog. Without an object dictionary no PDO is created
        /// and nothing happens.
        /// </summary>
        private void _btNewPDO_Click(object sender, EventArgs e)
        {
            // With a maximum of 4 and four PDOs already listed, an error is shown and no index
            // search takes place.
            if (_pdoParameter.Count >= _iMaxNumberOfPDO)
            {
                SystemInstances.Engine.MessageService.Error(Strings.MaxNumberOfPdoReached);
                return;
            }

            PDO pdo = new PDO();     // auf NULL initialisieren um zu überprüfen dass auch wert geprüft wird

            // pdo stays null unless the index scan below finds a free entry, and a null pdo skips
            // the dialog entirely.
            pdo = null;

            // edit defaults from OD
            if (_editor.OD != null)
            {
                int start = 0;

                // Receive PDOs are searched from 0x1400 and transmit PDOs from 0x1800, 0x200
                // indices each.
                if (_bReceivePDO)
                    start = 0x1400;
                else
                    start = 0x1800;

                // Holds the communication indices of the existing PDOs as keys so the scan can
                // skip them.
                Hashtable used = new Hashtable();

                // check whether the SDO indices are already used in a PDO:
                if (_pdoParameter.Count > 0)
                {
                    foreach (PDO pdo1 in _pdoParameter)
                    {
                        used.Add(pdo1.uiPDOIndex, string.Empty);
                    }
                }

                // If PDOs already use 0x1400 and 0x1401 and the dictionary has 0x1402, the scan
                // stops at 0x1402; indices missing from the dictionary are passed over.
                for (Int32 i = start; i < start + 0x200; i++)
                {
                    if (used.ContainsKey((UInt32)i))// if 0x1400 is used, add 0x1600 (0x1800:0x1A00)
                    {
                        used.Remove((UInt32)i);
                    }
                    else if (_editor.OD.GetObject(i) != null)
                    {
                        // The new PDO is created from its offset within the range, so 0x1402 gives
                        // number 2.
                        pdo = PDOHelper.CreateNewPdo(this.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, false), _editor.OD, i - start, _iMaxNumberOfPDO, _bReceivePDO);
                        break;
                    }
                }
            }
            // The PDO is added to the tree and list only when the dialog returns OK and no
            // exception occurs while reading it back; any exception discards the new PDO silently.
            if (pdo != null)
            {
                PDOPropertiesForm form = new PDOPropertiesForm();
                form.SetFormData(_bReceivePDO, pdo, _uiNodeId);
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        form.GetFormData(pdo);

                        PDOITEM item = new PDOITEM();
                        item.uiIndex = pdo.uiPDOIndex;
                        item.usSubIndex = 0;
                        // stName in die Baumstruktur holen (Index Komentar).
                        if (_editor.OD != null)
                        {
                            // The root label uses the group name of the communication object, and
                            // subindex 1 with Const access marks the PDO read-only.
                            SDO sdo = _editor.OD.GetObject((Int32)pdo.uiPDOIndex)[0] as SDO;
                            item.stName = sdo.sGroupName;
                            sdo = _editor.OD.GetObject((Int32)pdo.uiPDOIndex, 1);
                            AccessType access = sdo.eAccessRights;
                            if (access == AccessType.Const)
                                item.bReadOnly = true;
                            // The mapping object lies 0x200 above the communication object, so
                            // 0x1402 is checked at 0x1602 subindex 0, and Const access there locks
                            // the mapping.
                            sdo = _editor.OD.GetObject((Int32)pdo.uiPDOIndex + 0x200, 0);
                            access = sdo.eAccessRights;
                            if (access == AccessType.Const)
                                item.bMappingReadOnly = true;
                        }
                        else
                        {
                            // Without a dictionary the root is labelled with the PDO's generic
                            // COB-ID text.
                            item.stName = pdo.stGenericCobID;
                        }
                        item.uiLength = 0;
                        // The tag is taken before the Add, so it equals the new PDO's index in
                        // _pdoParameter.
                        item.uiTag = (UInt32)_pdoParameter.Count;

                        _model.AddPDORootNode(item);
                        _pdoParameter.Add(pdo);
                        SetProjectChange(sender, e);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a single mapping in a one-element array so both callers share the array overload,
        /// then hands back whatever that overload left in the array.
        /// </summary>
        DialogResult ShowSelectForm(ref PDOMapping pdomapping, PDO pdo)
        {
            PDOMapping[] pdoMappings = new PDOMapping[1];
            pdoMappings[0] = pdomapping;

            DialogResult result = ShowSelectForm(ref pdoMappings, pdo);

            pdomapping = pdoMappings[0];

            return result;
        }

        /// <summary>
        /// Lets the user pick objects for a mapping and refuses the pick if the PDO's total length
        /// would exceed 64. On OK the ref argument is replaced by the new selection; on Cancel or a
        /// refused pick it is left as it was.
        /// </summary>
        DialogResult ShowSelectForm(ref PDOMapping[] pdomapping, PDO pdo)
        {
            RemoteDeviceSDOSelect form = new RemoteDeviceSDOSelect();
            if (_editor.OD != null)
            {
                form.LoadEDSFile(_editor.OD, true, _bReceivePDO);
            }
            // The node ID shown in the dialog comes from _readdevice, which is set only by Reload.
            UInt32 nodeid = CANConfigurationManager.GetNodeID(_readdevice);
            form.SetFormData(nodeid, pdomapping[0]);
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                PDOMapping[] selected;
                // Several selected objects are read into an array, and a single selection into one
                // new mapping.
                int iSelected = form.GetNumberSelected();
                if (iSelected > 1)
                {
                    selected = new PDOMapping[iSelected];
                    form.GetFormData(selected);
                }
                else // one element
                {
                    selected = new PDOMapping[1];
                    PDOMapping temp = new PDOMapping();
                    selected[0] = temp;
                    form.GetFormData(temp);
                    iSelected = 1;
                }
                // Sums the lengths of the mappings that will remain plus the new selection. For
                // example, with mappings of 16 and 32 where the 16 is being replaced by a 32, the
                // total is 32 + 32 = 64 and is accepted, while a 40 would give 72 and be refused.
                UInt32 l = 0;
                for (int i = 0; i < pdo.uiNumberOfPdoMapping; i++)
                {
                    // Matching is by reference, so the entry being edited is left out of the sum.
                    // For an insert, pdomapping[0] is null, so every existing entry counts.
                    if (!object.ReferenceEquals(pdo.pdomapping[i], pdomapping[0]))
                    {
                        PDOMapping current = pdo.pdomapping[i];
                        l += current.uiLength;
                    }
                }
                for (int i = 0; i < selected.Length; i++)
                {
                    l += selected[i].uiLength;
                }
                if (l > 64)
                {
                    SystemInstances.Engine.MessageService.Error(Strings.MaxSizeOfPdoReached);
                    return DialogResult.Cancel;
                }

                // The selection is read from the form a second time into a new array, and that
                // array, not the one used for the length check, is returned.
                pdomapping = new PDOMapping[iSelected];
                if (iSelected > 1)
                {
                    form.GetFormData(pdomapping);
                }
                else // one element
                {
                    PDOMapping temp = new PDOMapping();
                    form.GetFormData(temp);
                    pdomapping[0] = temp;
                }
                return DialogResult.OK;
            }
            else
            {
                return DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Appends the objects chosen in the dialog to the PDO of the selected node, whether the
        /// selection is the PDO itself or one of its mappings.
        /// </summary>
        private void _btInsert_Click(object sender, EventArgs e)
        {

            if (_btInsert.Enabled == false) // for _parametersTree_KeyPress
                return;

            if (_bAutoconfig)
            {
                SystemInstances.Engine.MessageService.Error(Strings.Error_Autoconfig);
                return;
            }
            PDOMappingNode selectedNode = GetSelectedNode();
            if (selectedNode != null)
            {
                // A root node has no parent, so selecting a PDO or one of its mapped objects both
                // resolve to the same PDO.
                PDOMappingNode root = (PDOMappingNode)selectedNode.Parent;
                if (root == null)
                    root = selectedNode;
                PDO pdo = _pdoParameter[(int)root.ItemData.uiTag];
                UInt32 sum = 0;
                for (int i = 0; i < pdo.uiNumberOfPdoMapping; i++)
                {
                    PDOMapping current = pdo.pdomapping[i];
                    sum += current.uiLength;
                }
                // A PDO whose mappings already sum to 64 or more is refused before the dialog
                // opens; the dialog then checks the total with the new objects.
                if (sum >= 64)
                {
                    SystemInstances.Engine.MessageService.Error(Strings.MaxSizeOfPdoReached);
                    return;
                }
                // The single element starts as null, so ShowSelectForm opens the form without a
                // preset mapping.
                PDOMapping[] pdomapping = new PDOMapping[1];
                if (ShowSelectForm(ref pdomapping, pdo) == DialogResult.OK)
                {
                    try
                    {
                        _parametersTree.BeginUpdate();

                        for (int i = 0; i < pdomapping.Length; i++)
                        {
                            // Selected objects with length 0 are not added to the PDO or the tree.
                            if (pdomapping[i].uiLength > 0)
                            {
                                pdo.pdomapping.Add(pdomapping[i]);

                                PDOITEM childItem = new PDOITEM();
                                // uiTag is the child's position in pdo.pdomapping, taken from
                                // uiNumberOfPdoMapping minus one right after the Add.
                                childItem.uiTag = pdo.uiNumberOfPdoMapping - 1;
                                childItem.stName = pdomapping[i].stName;
                                childItem.uiIndex = pdomapping[i].uiIndex;
                                childItem.usSubIndex = pdomapping[i].usSubIndex;
                                childItem.uiLength = pdomapping[i].uiLength;
                                _model.AddPDOChild(childItem, root);
                            }
                        }
                        _model.RaiseChanged(selectedNode);
                        SetProjectChange(sender, e);
                    }
                    finally
                    {
                        _parametersTree.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every selected node after a single Yes/No prompt; a root removes a whole PDO,
        /// and a child removes one mapped object.
        /// </summary>
        private void _btDelete_Click(object sender, EventArgs e)
        {

            if (_btDelete.Enabled == false) // for _parametersTree_KeyPress
                return;

            if (_bAutoconfig)
            {
                SystemInstances.Engine.MessageService.Error(Strings.Error_Autoconfig);
                return;
            }
            // A null result means nothing is selected, not an empty array.
            PDOMappingNode[] selectedNodes = GetSelectedNodes();
            if (selectedNodes != null)
            {
                PromptResult result = SystemInstances.Engine.MessageService.Prompt(Strings.DeletePDO, PromptChoice.YesNo, PromptResult.Yes);
                if (result == PromptResult.Yes)
                {
                    for (int i = 0; i < selectedNodes.Length; i++)
                     {
                        PDOMappingNode selectedNode = selectedNodes[i];
                        if (selectedNode.Parent == null)
                        {
                            // The root's tag indexes _pdoParameter, so the list entry must go
                            // before the tags are renumbered.
                            _pdoParameter.RemoveAt((int)selectedNode.ItemData.uiTag);

                            _model.RemoveNode(selectedNode);

                            // Renumbers the remaining roots so that each tag matches the list
                            // position again. Without this, later tag lookups in the same loop and
                            // in other handlers would hit the wrong PDO.
                            for (int n = 0; n < _pdoParameter.Count; n++)
                            {
                                PDOMappingNode node = (PDOMappingNode)_model.Sentinel.GetChild(n);
                                node.ItemData.uiTag = (UInt32)n;
                            }

                            // After a root is removed, selected entries that come right after it
                            // and are its children are skipped, since their mappings went with the
                            // PDO.
                            SetProjectChange(sender, e);
                            // no change on the other pdos, then
                            // ignores other selected pdos
                            while (i < selectedNodes.Length - 1 && ((PDOMappingNode)selectedNodes[i + 1].Parent) == selectedNode)
                                i++;
                        }
                        else
                        {
                            // The mapping at the child's tag is removed from the parent PDO, and
                            // then the tree node is removed.
                            PDOMappingNode pdonode = (PDOMappingNode)selectedNode.Parent;
                            PDO pdo = _pdoParameter[(int)pdonode.ItemData.uiTag];
                            pdo.pdomapping.RemoveAt((int)selectedNode.ItemData.uiTag);

                            _model.RemoveNode(selectedNode);

                            // Renumbers the remaining siblings and refreshes each one. For
                            // example, deleting the child with tag 1 of three turns the old tag 2
                            // into 1.
                            for (int n = 0; n < pdo.uiNumberOfPdoMapping; n++)
                            {
                                PDOMappingNode child = (PDOMappingNode)pdonode.GetChild(n);
                                child.ItemData.uiTag = (UInt32)n;
                                _model.RaiseChanged(child);
                            }
                            SetProjectChange(sender, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A root node opens the PDO properties form, while a child node opens the object selection
        /// dialog to replace one mapped object.
        /// </summary>
        private void _btEdit_Click(object sender, EventArgs e)
        {

            if (_btEdit.Enabled == false) // for _parametersTree_KeyPress
                return;

            PDOMappingNode selectedNode = GetSelectedNode();
            if (selectedNode != null)
            {
                // Editing a PDO's properties is allowed under autoconfig; only mapping edits are
                // blocked there.
                if (selectedNode.Parent == null)
                {
                    PDOPropertiesForm form = new PDOPropertiesForm();
                    PDO pdo = _pdoParameter[(int)selectedNode.ItemData.uiTag];
                    form.SetFormData(_bReceivePDO, pdo, _uiNodeId);
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        form.GetFormData(pdo);
                        try
                        {
                            _parametersTree.BeginUpdate();
                            selectedNode.ItemData.uiIndex = pdo.uiPDOIndex;
                            selectedNode.ItemData.usSubIndex = 0;
                            selectedNode.ItemData.uiLength = 0;

                            // After the properties change, the COB-ID is recalculated from the
                            // connector when one is available.
                            IConnector connector = this.ConnectorEditorFrame.GetConnector(this.ConnectorId, false);
                            if (connector != null) {
                                CobIDHelper.CalcCobID(connector, pdo);
                            }
                            _model.RaiseChanged(selectedNode);
                            SetProjectChange(sender, e);
                        }
                        finally
                        {
                            _parametersTree.EndUpdate();
                        }
                    }
                }
                else
                {
                    // Mapping edits are blocked under autoconfig, and also when the PDO's mapping
                    // is read-only, in which case nothing happens and no message is shown.
                    if (_bAutoconfig)
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.Error_Autoconfig);
                        return;
                    }
                    PDOMappingNode pdomappingnode = (PDOMappingNode)selectedNode.Parent;
                    PDO pdo = _pdoParameter[(int)pdomappingnode.ItemData.uiTag];
                    if (!pdo.bMappingReadOnly)
                    {
                        // Both variables start as the same list entry. ShowSelectForm replaces
                        // pdomapping through ref with a new object, and the matching by reference
                        // there leaves this entry out of the length sum.
                        PDOMapping pdomapping = pdo.pdomapping[(int)selectedNode.ItemData.uiTag];
                        PDOMapping changedMapping = pdo.pdomapping[(int)selectedNode.ItemData.uiTag];
                        if (ShowSelectForm(ref pdomapping, pdo) == DialogResult.OK)
                        {
                            try
                            {
                                _parametersTree.BeginUpdate();
                                // The chosen values are copied into the original entry in place,
                                // so the object in pdo.pdomapping stays the same and the tree node
                                // mirrors it.
                                changedMapping.uiIndex = pdomapping.uiIndex;
                                changedMapping.usSubIndex = pdomapping.usSubIndex;
                                changedMapping.stName = pdomapping.stName;
                                changedMapping.uiLength = pdomapping.uiLength;
                                selectedNode.ItemData.uiIndex = changedMapping.uiIndex;
                                selectedNode.ItemData.usSubIndex = changedMapping.usSubIndex;
                                selectedNode.ItemData.stName = changedMapping.stName;
                                selectedNode.ItemData.uiLength = changedMapping.uiLength;
                                _model.RaiseChanged(selectedNode);
                                SetProjectChange(sender, e);
                            }
                            finally
                            {
                                _parametersTree.EndUpdate();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region TreeTableView

        #region Selection changed
        /// <summary>
        /// Returns the model node for the first selected row only, or null when nothing is
        /// selected.
        /// </summary>
        private PDOMappingNode GetSelectedNode()
        {
            if (_parametersTree.SelectedNodes.Count == 0)
            {
                return null;
            }
            TreeTableViewNode item = _parametersTree.SelectedNodes[0];
            PDOMappingNode res = _parametersTree.GetModelNode(item) as PDOMappingNode;
            return res;
        }

        /// <summary>
        /// Converts every selected row into its model node, in the order the tree reports them.
        /// </summary>
        private PDOMappingNode[] GetSelectedNodes()
        {
            if (_parametersTree.SelectedNodes.Count == 0)
            {
                return null;
            }
            PDOMappingNode[] res = new PDOMappingNode[_parametersTree.SelectedNodes.Count];
            for (int i = 0; i < _parametersTree.SelectedNodes.Count; i++)
            {
                TreeTableViewNode item = _parametersTree.SelectedNodes[i];
                res[i] = (PDOMappingNode)_parametersTree.GetModelNode(item);
            }
            return res;
        }

        /// <summary>
        /// Sets the enabled state of the buttons from the selected node's read-only flags and the
        /// autoconfig state. In online mode the tree is read-only and the buttons keep their state.
        /// </summary>
        private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
        {
            if (this._parametersTree.ReadOnly)
                return;

            PDOMappingNode selectedNode = this.GetSelectedNode();

            if (selectedNode != null)
            {
                bool bMappingReadOnly = selectedNode.ItemData.bMappingReadOnly;
                bool bReadOnly = selectedNode.ItemData.bReadOnly;
                // A node with bReadOnly false and bMappingReadOnly true enables Delete and Edit
                // but not Insert. Both flags false let Insert and Delete follow autoconfig and
                // always enable Edit.
                if (bReadOnly || bMappingReadOnly)
                {
                    _btInsert.Enabled = !bReadOnly && !bMappingReadOnly;
                    _btDelete.Enabled = !bReadOnly;
                    _btEdit.Enabled = !bReadOnly;
                }
                else
                {
                    _btInsert.Enabled = !_bAutoconfig;
                    _btDelete.Enabled = !_bAutoconfig;
                    _btEdit.Enabled = true;
                }
                _btNewPDO.Enabled = !_bAutoconfig;
            }
            else
            {
                _btInsert.Enabled = false;
                _btDelete.Enabled = false;
                _btNewPDO.Enabled = !_bAutoconfig;
                _btEdit.Enabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Double-clicking a node goes through the Edit handler, so the same enabled and autoconfig
        /// checks apply.
        /// </summary>
        private void _parametersTree_DoubleClick(object sender, EventArgs e)
        {
            PDOMappingNode node = this.GetSelectedNode();
            if (node != null)
            {
                _btEdit_Click(sender, e);
            }
        }
        /// <summary>
        /// The Delete key goes to the delete handler, which checks whether its button is enabled.
        /// </summary>
        private void _parametersTree_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                _btDelete_Click(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Return opens the edit handler and is marked handled.
        /// </summary>
        private void _parametersTree_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return)
            {
                _btEdit_Click(sender, new EventArgs());
                e.Handled = true;
            }
        }
        #endregion
 
        #region IEditorPageAppearance

        public string PageIdentifier
        {
            get { return "CANRemotePDOPage"; }
        }
       

        /// <summary>
        /// Returns a new list on each call with the tree as its only member.
        /// </summary>
        public IList<Control> OnlineModeExcludeList
        {
            get 
            {
                List<Control> list = new List<Control>();
                list.Add(_parametersTree);
                return list;
            }
        }

        /// <summary>
        /// Online mode only switches the tree to read-only, which also makes the selection handler
        /// stop updating the buttons.
        /// </summary>
        public bool IsOnline
        {
            set {
                _parametersTree.ReadOnly = value;
            }
        }

        public bool HasOnlineMode
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Setting the property to false while a reload is pending runs Reload and clears the
        /// pending flag; hiding the page never triggers a reload.
        /// </summary>
        public bool IsHidden
        {
            get { return _bIsHidden; }
            set {
                _bIsHidden = value;
				if (!_bIsHidden && _bReload) //activate
				{
					Reload();
					_bReload = false;
				}
            }
        }

        #endregion
    }

    /// <summary>
    /// Tree renderer that draws nodes marked read-only in a lighter shade of the view's text
    /// colour.
    /// </summary>
    internal class MyPDOLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>
        /// One shared instance without path ellipses, exposed through NormalString.
        /// </summary>
        static ITreeTableViewRenderer s_normalString = new MyPDOLabelTreeTableViewRenderer(false);
        public MyPDOLabelTreeTableViewRenderer(bool bPathEllipses) : base(bPathEllipses)
        {
        }

        protected override System.Drawing.Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            PDOMappingNode pdoItem = (node.View.GetModelNode(node) as PDOMappingNode);
            if (null != pdoItem && pdoItem.ItemData.bReadOnly)
            {
                // The read-only colour is the view's foreground lightened twice, with a new brush
                // created on every call.
                return new SolidBrush(ControlPaint.LightLight(node.View.ForeColor));
            }
            return base.GetForeColorBrush(node, nColumnIndex);
        }
        public static ITreeTableViewRenderer NormalString
        {
            get
            {
                return s_normalString;
            }
        }

    }
}
