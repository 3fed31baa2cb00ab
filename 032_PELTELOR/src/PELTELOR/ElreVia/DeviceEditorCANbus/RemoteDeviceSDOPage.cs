/*
 * Shows a remote CAN device's SDO entries in an editable tree table, with an SDO timeout field,
 * and writes them back to the device object. Reload builds a RemoteDeviceSDOConfigModel, reads the
 * SDO list from the associated device through an SDOHelper and reads the timeout parameter from
 * the remote device connector. User actions (new, edit, delete, move, in-place edit, timeout
 * change) change the tree and the SDO objects, then set _bChanged through SetProjectChange.
 * Save(true) rebuilds the list from the tree, stores it through a new SDOHelper and writes the
 * timeout. Each SDO's uiLine is a 1-based row number kept equal to its tree position, and
 * ComparerNode sorts by it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	[AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/Service_Data_Object_can.htm")]
	public class RemoteDeviceSDOPage : System.Windows.Forms.UserControl, IEditorPage, IEditorPageAppearance3
    {
        #region Datamembers

        /// <summary>
        /// Setting a frame detaches the handler from any previous frame before attaching it to the
        /// new one, so ParameterChanged never reaches this page twice. Setting null only detaches
        /// the handler.
        /// </summary>
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                if (value == null && _ParentFrame != null)
                {
                    _ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
                }
                else if (value != null)
                {
                    if (_ParentFrame != null)
                        _ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
                    _ParentFrame = value;
                    _ParentFrame.ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);
                }
            }
        }
        /// <summary>
        /// Used by Reload, Save and SetProjectChange. All three dereference it, so the frame must
        /// be set before any of them runs.
        /// </summary>
        private IConnectorEditorFrame _ParentFrame;
        private System.Windows.Forms.NumericUpDown _numSDOTimeout;
        private System.Windows.Forms.Label _lblSDOTimeout;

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
        /// Passed to the frame in SetProjectChange each time a change is recorded.
        /// </summary>
        private int _ConnectorId;

        #endregion

        /// <summary>
        /// Building the controls does not load data. Reload runs only when the page is shown with a
        /// reload pending (see IsHidden).
        /// </summary>
        public RemoteDeviceSDOPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteDeviceSDOPage));
            this._parametersTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._btMoveUp = new System.Windows.Forms.Button();
            this._btMoveDown = new System.Windows.Forms.Button();
            this._btNew = new System.Windows.Forms.Button();
            this._btDelete = new System.Windows.Forms.Button();
            this._btEdit = new System.Windows.Forms.Button();
            this._numSDOTimeout = new System.Windows.Forms.NumericUpDown();
            this._lblSDOTimeout = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._numSDOTimeout)).BeginInit();
            this.SuspendLayout();
            // 
            // _parametersTree
            // 
            resources.ApplyResources(this._parametersTree, "_parametersTree");
            this._parametersTree.BackColor = System.Drawing.SystemColors.Window;
            this._parametersTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._parametersTree.DoNotShrinkColumnsAutomatically = false;
            this._parametersTree.GridLines = true;
            this._parametersTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._parametersTree.HideSelection = false;
            this._parametersTree.ImmediateEdit = true;
            this._parametersTree.Indent = 20;
            this._parametersTree.KeepColumnWidthsAdjusted = false;
            this._parametersTree.Model = null;
            this._parametersTree.MultiSelect = true;
            this._parametersTree.Name = "_parametersTree";
            this._parametersTree.OpenEditOnDblClk = true;
            this._parametersTree.ReadOnly = false;
            this._parametersTree.Scrollable = true;
            this._parametersTree.ShowLines = true;
            this._parametersTree.ShowPlusMinus = true;
            this._parametersTree.ShowRootLines = true;
            this._parametersTree.AfterEditAccepted += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this._parametersTree_AfterEditAccepted);
            this._parametersTree.SelectionChanged += new System.EventHandler(this._parametersTree_SelectionChanged);
            this._parametersTree.DoubleClick += new System.EventHandler(this._parametersTree_DoubleClick);
            this._parametersTree.Enter += new System.EventHandler(this._parametersTree_Enter);
            this._parametersTree.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._parametersTree_KeyPress);
            this._parametersTree.KeyUp += new System.Windows.Forms.KeyEventHandler(this._parametersTree_KeyUp);
            this._parametersTree.Leave += new System.EventHandler(this._parametersTree_Leave);
            // 
            // _btMoveUp
            // 
            resources.ApplyResources(this._btMoveUp, "_btMoveUp");
            this._btMoveUp.Name = "_btMoveUp";
            this._btMoveUp.Click += new System.EventHandler(this._btMoveUp_Click);
            // 
            // _btMoveDown
            // 
            resources.ApplyResources(this._btMoveDown, "_btMoveDown");
            this._btMoveDown.Name = "_btMoveDown";
            this._btMoveDown.Click += new System.EventHandler(this._btMoveDown_Click);
            // 
            // _btNew
            // 
            resources.ApplyResources(this._btNew, "_btNew");
            this._btNew.Name = "_btNew";
            this._btNew.Click += new System.EventHandler(this._btNew_Click);
            // 
            // _btDelete
            // 
            resources.ApplyResources(this._btDelete, "_btDelete");
            this._btDelete.Name = "_btDelete";
            this._btDelete.Click += new System.EventHandler(this._btDelete_Click);
            // 
            // _btEdit
            // 
            resources.ApplyResources(this._btEdit, "_btEdit");
            this._btEdit.Name = "_btEdit";
            this._btEdit.Click += new System.EventHandler(this._btEdit_Click);
            // 
            // _numSDOTimeout
            // 
            resources.ApplyResources(this._numSDOTimeout, "_numSDOTimeout");
            this._numSDOTimeout.Maximum = new decimal(new int[] {
            4294967,
            0,
            0,
            0});
            this._numSDOTimeout.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numSDOTimeout.Name = "_numSDOTimeout";
            this._numSDOTimeout.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this._numSDOTimeout.ValueChanged += new System.EventHandler(this._numSDOTimeout_ValueChanged);
            // 
            // _lblSDOTimeout
            // 
            resources.ApplyResources(this._lblSDOTimeout, "_lblSDOTimeout");
            this._lblSDOTimeout.Name = "_lblSDOTimeout";
            // 
            // RemoteDeviceSDOPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._lblSDOTimeout);
            this.Controls.Add(this._numSDOTimeout);
            this.Controls.Add(this._btEdit);
            this.Controls.Add(this._btDelete);
            this.Controls.Add(this._btNew);
            this.Controls.Add(this._btMoveDown);
            this.Controls.Add(this._btMoveUp);
            this.Controls.Add(this._parametersTree);
            this.Name = "RemoteDeviceSDOPage";
            ((System.ComponentModel.ISupportInitialize)(this._numSDOTimeout)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// BeginUpdate and EndUpdate bracket the resize so the tree redraws once. The finally block
        /// ends the update even if a column adjustment throws.
        /// </summary>
        private void AdjustColumnWidths()
        {
            try
            {
                _parametersTree.BeginUpdate();
                for (int i = 0; i < _parametersTree.Columns.Count; i++)
                {
                    _parametersTree.AdjustColumnWidth(i, true);
                }
            }
            finally
            {
                _parametersTree.EndUpdate();
            }
        }

        /// <summary>
        /// Only marks the page stale. The reload runs the next time IsHidden is set to false, so
        /// hidden pages do no work on each parameter change.
        /// </summary>
        void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            _bReload = true;
        }

        private TreeTableView _parametersTree;
        private Button _btMoveUp;
        private Button _btMoveDown;
        private Button _btNew;
        private Button _btDelete;
        private Button _btEdit;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// True while the tree has focus. _parametersTree_Enter uses it to act only on the first
        /// entry after a Leave.
        /// </summary>
        private bool _bParametersTreeFocused;

        #region Dialog data

        /// <summary>
        /// Set by parameter changes and by a change of expert mode. It is cleared after a reload or
        /// a committed save.
        /// </summary>
        private bool _bReload;
        /// <summary>
        /// True for the whole of Reload. Setting _numSDOTimeout.Value fires ValueChanged, and this
        /// flag keeps that from counting as a user change in SetProjectChange.
        /// </summary>
        private bool _bReloadActive;
        /// <summary>
        /// Rebuilt on each Reload, so nodes from an earlier load are dropped.
        /// </summary>
        private RemoteDeviceSDOConfigModel _model;
        /// <summary>
        /// Device object read in Reload. New and Edit use it for the node ID passed to the dialog.
        /// </summary>
        private IDeviceObject _readdevice;
        /// <summary>
        /// Dirty flag checked by Save. Only SetProjectChange sets it, and only outside a reload.
        /// </summary>
        private bool _bChanged;
        /// <summary>
        /// Helper from the last Reload. ShowSDOList reads its list, and SaveSDOList reads its
        /// read-only entries in non-expert mode.
        /// </summary>
        private SDOHelper _canhelper;

        private CANopenRemoteDeviceConnectorEditor _editor;
        /// <summary>
        /// Must be set before Reload, which reads ExpertPDOSettings and EDSHelper from it without a
        /// null check.
        /// </summary>
        public CANopenRemoteDeviceConnectorEditor Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }
        #endregion

        /// <summary>
        /// Order matters: the model is attached before ShowSDOList adds nodes, and the helper must
        /// exist before the list is read. The model gets the negation of the editor's expert flag.
        /// </summary>
        public void Reload()
        {
            _bReloadActive = true;

            _model = new RemoteDeviceSDOConfigModel(_parametersTree, !_editor.ExpertPDOSettings);
            _parametersTree.Model = _model;

            _readdevice = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
            _canhelper = new SDOHelper(_readdevice, true, true, _editor.EDSHelper);

            ShowSDOList();

            // Selecting the top row normally raises SelectionChanged, which sets the buttons. An
            // empty list has no row to select, so the buttons are turned off directly.
            if (_parametersTree.TopNode != null)
            {
                try
                {
                    _parametersTree.TopNode.Selected = true;
                }
                catch
                {
                }
            }
            else
            {
                SwitchOnOffButtons(false);
            }

            // Converts the stored IEC literal to a number and shows it divided by 1000 with
            // integer division, so 2500 shows as 2. If the parameter is missing, the control keeps
            // its current value.
            IConnector connector = CANHelper.GetRemoteDeviceConnector(_readdevice);
            IConverterFromIEC converter;
            object convertedValue = null;
            TypeClass tc;
            if (connector != null)
            {
                converter = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                if (connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SDOTIMEOUT))
                {
                    try
                    {
                        converter.GetLiteralValue(connector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SDOTIMEOUT).Value, out convertedValue, out tc);
                        uint timeout = Convert.ToUInt32(convertedValue);
                        // A stored value under 1000 gives 0, which is below the control's Minimum
                        // of 1. NumericUpDown then throws, and the catch sets 1000. Conversion
                        // failures land there too.
                        _numSDOTimeout.Value = timeout / 1000;
                    }
                    catch
                    {
                        _numSDOTimeout.Value = 1000;
                    }
                }
            }

            // From here on, timeout and tree changes mark the page as changed again.
            _bReloadActive = false;

        }

        /// <summary>
        /// In non-expert mode only UserSDO entries are shown. In expert mode every entry is shown.
        /// Each shown SDO has uiLine overwritten with 1, 2, 3… in list order, so row numbers have
        /// no gaps even when entries are skipped.
        /// </summary>
        private void ShowSDOList()
        {
            List<SDO> list = _canhelper.SDOList;

            bool bExpertMode = false;
            if (_editor != null)
            {
                bExpertMode = _editor.ExpertPDOSettings;
            }

            uint line = 1;
            try
            {
                _parametersTree.BeginUpdate();
                for (int i = 0; i < list.Count; i++)
                {
                    SDO sdo = list[i];

                    if (sdo.eSDOType == SDOType.UserSDO || bExpertMode)
                    {
                        sdo.uiLine = line;
                        _model.AddSDONode(sdo);
                        line++;
                    }
                }
                AdjustColumnWidths();
            }
            finally
            {
                _parametersTree.EndUpdate();
            }
        }

        /// <summary>
        /// The target list is cleared and filled in three passes. First come the tree rows of type
        /// SendBeforeConfigSDO. Next, only outside expert mode, come the read-only entries from the
        /// helper loaded at Reload. Last come all other tree rows in tree order. A null node ends
        /// filling at once.
        /// </summary>
        private void SaveSDOList(List<SDO> sdoList)
        {
            sdoList.Clear();
            for (int i = 0; i < GetNodeCount(); i++)
            {
                SDONode node = GetNode(i);
                if (node == null) return;
                SDO sdo = node.ItemData;
                if (sdo.eSDOType == SDOType.SendBeforeConfigSDO)
                    sdoList.Add(sdo);
            }
            if (_editor != null && !_editor.ExpertPDOSettings)
            {
                List<SDO> listSDO = _canhelper.SDOList;
                for (int ndx = 0; ndx < listSDO.Count; ndx++)
                {
                    SDO item = listSDO[ndx];
                    if (item.bReadOnly)
                        sdoList.Add(item);
                }
            }
            for (int i = 0; i < GetNodeCount(); i++)
            {
                SDONode node = GetNode(i);
                if (node == null) return;
                SDO sdo = node.ItemData;
                if (sdo.eSDOType != SDOType.SendBeforeConfigSDO)
                    sdoList.Add(sdo);
            }
        }

        /// <summary>
        /// Does nothing unless bCommit is true and something changed. The flag is cleared first, so
        /// a failure part-way through is not retried by the next Save.
        /// </summary>
        public void Save(bool bCommit)
        {
            if (bCommit && _bChanged)
            {
                _bChanged = false;

                IDeviceObject dev;
                // Unlike Reload, this uses a new helper on the device object fetched with true. It
                // saves the list rebuilt from the tree through that helper.
                dev = ConnectorEditorFrame.GetAssociatedDeviceObject(true);
                SDOHelper canhelper = new SDOHelper(dev, false, _editor.EDSHelper);
                SaveSDOList(canhelper.SDOList);
                canhelper.SaveSDOToConfig();

                IConnector connector = CANHelper.GetRemoteDeviceConnector(dev);
                if (connector != null)
                {
                    IParameter parameter = null;
                    // If the connector has no timeout parameter yet, one is created in the "SDOs"
                    // section as std:UDINT, read-only on one side and read-write on the other. If
                    // the parameter set cannot be cast to IParameterSet2, nothing is created and
                    // the timeout is not stored.
                    if (!connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SDOTIMEOUT))
                    {
                        IParameterSet2 parameterSet = null;
                        IStringTable table = null;
                        try
                        {
                            parameterSet = (IParameterSet2)connector.HostParameterSet;
                            table = parameterSet.StringTable;
                        }
                        catch
                        { }

                        if (parameterSet != null)
                        {
                            IParameterSection2 section = ParameterHelper.GetOrCreateSection(parameterSet, null, "SDOs");
                            if (section != null)
                            {
                                IStringRef unit = table.CreateStringRef("", "", "");
                                IStringRef name = table.CreateStringRef("", "SDO_Timeout", CANConstants.CAN_PARAMETER_SDOTIMEOUT);
                                parameter = parameterSet.AddParameter(
                                            CANConstants.CAN_DEVICE_SDOTIMEOUT,
                                            name,
                                            unit,
                                            AccessRight.read,
                                            AccessRight.readwrite,
                                            ChannelType.None,
                                            "std:UDINT",
                                            section);
                            }
                        }
                    }
                    else
                        parameter = connector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SDOTIMEOUT);

                    if (parameter != null)
                    {
                        // Saved as the shown value times 1000, the reverse of the division in
                        // Reload. At the control's Maximum, 4294967 × 1000 = 4294967000, which
                        // still fits in a 32-bit unsigned value.
                        parameter.Value = (_numSDOTimeout.Value * 1000).ToString();
                        // The download flag is set only when the shown value is not 1000.
                        if (parameter is IParameter4)
                        {
                            (parameter as IParameter4).SetDownload(_numSDOTimeout.Value != 1000);
                        }
                    }
                }

                // The page now matches the saved data, so a pending reload is dropped.
                _bReload = false;
            }
        }


        /// <summary>
        /// Ignored during Reload. Otherwise it marks the page dirty for Save and asks the frame for
        /// this page's connector with the true flag.
        /// </summary>
        private void SetProjectChange(object sender, EventArgs e)
        {
            if (_bReloadActive == false)
            {
                _bChanged = true;
                ConnectorEditorFrame.GetConnector(this.ConnectorId, true);
            }
        }

        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }

        public Icon Icon
        {
            get { return null; }
        }

        public string PageName
        {
            get { return Strings.RemoteDeviceSDOPageName; }
        }

        /// <summary>
        /// Returns the first selected row, or null when nothing is selected, when that row's node
        /// reports ReadOnly, or when the model node is not an SDONode. Callers use null to refuse
        /// editing.
        /// </summary>
        private SDONode GetSelectedNode()
        {
            SDONode node = null;
            if (_parametersTree.SelectedNodes.Count == 0)
            {
                return null;
            }

            try
            {
                TreeTableViewNode treeTableNode = _parametersTree.SelectedNodes[0];
                node = (SDONode)_parametersTree.GetModelNode(treeTableNode);
                if (node.ReadOnly)
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
            return node;
        }

        /// <summary>
        /// Returns every selected row in selection order, or null when none is selected. Unlike
        /// GetSelectedNode, it does not filter out read-only rows.
        /// </summary>
        private SDONode[] GetSelectedNodes()
        {
            if (_parametersTree.SelectedNodes.Count == 0)
            {
                return null;
            }
            SDONode[] nodes = new SDONode[_parametersTree.SelectedNodes.Count];
            for (int i = 0; i < _parametersTree.SelectedNodes.Count; i++)
            {
                nodes[i] = (SDONode)_parametersTree.GetModelNode(_parametersTree.SelectedNodes[i]);
            }
            return nodes;
        }

        /// <summary>
        /// The index is 0-based, so the row with uiLine n is GetNode(n - 1), and GetNode(n) is the
        /// row after it.
        /// </summary>
        private SDONode GetNode(int iIndex)
        {
            TreeTableViewNode ttNode = _parametersTree.Nodes[iIndex];
            return _parametersTree.GetModelNode(ttNode) as SDONode;
        }

        private int GetNodeCount()
        {
            return _parametersTree.Nodes.Count;
        }

        /// <summary>
        /// Move Up and Move Down stay enabled for read-only entries. Delete and Edit are disabled
        /// if any selected SDO is bReadOnly. The New button is never changed here.
        /// </summary>
        private void SwitchOnOffButtons(bool bOn)
        {
            bool bProtected = false;

            SDONode[] nodes = GetSelectedNodes();
            if (nodes != null)
                for (int i = 0; i < nodes.Length; i++)
                {
                    if (nodes[i].ItemData.bReadOnly == true)
                        bProtected = true;
                }

            if (bOn)
            {
                _btMoveUp.Enabled = true;
                _btMoveDown.Enabled = true;
                _btDelete.Enabled = !bProtected;
                _btEdit.Enabled = !bProtected;
            }
            else
            {
                _btMoveUp.Enabled = false;
                _btMoveDown.Enabled = false;
                _btDelete.Enabled = false;
                _btEdit.Enabled = false;
            }
        }

        /// <summary>
        /// An index past the end, or a failure while selecting, disables the row buttons instead of
        /// throwing. This covers selecting after a delete at the end of the list.
        /// </summary>
        private void SelectNode(int iIndex)
        {
            try
            {
                if (_parametersTree.Nodes.Count > iIndex)
                {
                    _parametersTree.Nodes[iIndex].Selected = true;
                    _parametersTree.Nodes[iIndex].EnsureVisible(0);
                }
                else
                    SwitchOnOffButtons(false);
            }
            catch
            {
                SwitchOnOffButtons(false);
            }
        }

        /// <summary>
        /// Resets every uiLine to its 1-based tree position. Invalidate is needed so the model
        /// shows the new numbers.
        /// </summary>
        private void ChangeLineNumbers()
        {
            for (int i = 0; i < GetNodeCount(); i++)
            {
                GetNode(i).ItemData.uiLine = (uint)i + 1;
            }
            _model.Invalidate();
        }

        private void _btNew_Click(object sender, EventArgs e)
        {
            if (_btNew.Enabled == false)
            {
                return;
            }

            // The dialog gets the node ID and, if loaded, the editor's object dictionary. Passing
            // a null SDO opens it for a new entry.
            RemoteDeviceSDOSelect dlg = new RemoteDeviceSDOSelect();
            uint nodeId = CANConfigurationManager.GetNodeID(_readdevice);

            if (_editor.OD != null)
                dlg.LoadEDSFile(_editor.OD);
            SDO newSdo = new SDO();
            newSdo.uiIndex = 0;
            newSdo.usSubIndex = 0;
            newSdo.sName = "";
            newSdo.sValue = "0";
            newSdo.sDataType = "";
            newSdo.sComment = "";
            newSdo.bAbortWhenError = false;
            dlg.SetFormData(nodeId, (SDO)null);

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {

                // When several entries are picked, they are inserted one after another at the same
                // place, keeping the dialog's order.
                int numSelected = dlg.GetNumberSelected();
                if (numSelected > 1)
                {
                    SDO[] newSdos = new SDO[numSelected];
                    dlg.GetFormData(newSdos);

                    SDONode item = GetSelectedNode();
                    try
                    {
                        _parametersTree.BeginUpdate();
                        for (int i = 0; i < numSelected; i++)
                        {
                            if (item == null)
                            {
                                // Nothing selected: each new entry is appended, taking line count
                                // + 1.
                                newSdos[i].uiLine = (uint)GetNodeCount() + 1;
                                _model.AddSDONode(newSdos[i]);
                                continue;
                            }
                            else
                            {
                                uint ndxCount = item.ItemData.uiLine;
                                while (item != null && item.ItemData.bReadOnly == true)
                                {
                                    if (item.ItemData.uiLine < _parametersTree.Nodes.Count)
                                    {
                                        item = GetNode((int)item.ItemData.uiLine);
                                    }
                                    else
                                    {
                                        item = null;
                                    }
                                    ndxCount++;
                                }

                                newSdos[i].uiLine = ndxCount;

                                _model.InsertSDONode((int)newSdos[i].uiLine - 1, newSdos[i]);
                                // The row found keeps moving down as entries go in above it, so
                                // renumbering after each insert makes the next pass insert just
                                // below the previous new entry. Once item is null, later entries
                                // are appended.
                                ChangeLineNumbers();
                            }
                        }
                        // InsertSDONode does not renumber, so lines are made to match tree
                        // positions after each insert and again here.
                        ChangeLineNumbers();
                    }
                    finally
                    {
                        _parametersTree.EndUpdate();
                    }

                    // Selects the last inserted entry, using its line number after renumbering.
                    SelectNode((int)(newSdos[numSelected - 1].uiLine - 1));
                }
                else
                {

                    dlg.GetFormData(newSdo);

                    SDONode item = GetSelectedNode();
                    try
                    {
                        _parametersTree.BeginUpdate();
                        if (item == null)
                        {
                            newSdo.uiLine = (uint)GetNodeCount() + 1;
                            _model.AddSDONode(newSdo);
                        }
                        else
                        {
                            // Same placement as the multi-entry case. An editable selected row
                            // gets the new entry inserted just above it. Read-only rows are
                            // skipped first.
                            uint ndxCount = item.ItemData.uiLine;
                            while (item != null && item.ItemData.bReadOnly == true)
                            {
                                if (item.ItemData.uiLine < _parametersTree.Nodes.Count)
                                {
                                    item = GetNode((int)item.ItemData.uiLine);
                                }
                                else
                                {
                                    item = null;
                                }
                                ndxCount++;
                            }

                            newSdo.uiLine = ndxCount;

                            _model.InsertSDONode((int)newSdo.uiLine - 1, newSdo);
                        }
                        ChangeLineNumbers();
                    }
                    finally
                    {
                        _parametersTree.EndUpdate();
                    }

                    // Selects the new entry.
                    SelectNode((int)(newSdo.uiLine - 1));
                }
                SetProjectChange(sender, e);
            }
        }

        private void _btMoveUp_Click(object sender, EventArgs e)
        {
            if (_btMoveUp.Enabled == false)
            {
                return;
            }

            // Each selected SDO with a line above 1 swaps line numbers with the row above it. The
            // model is re-sorted by line after every step, so the next step's GetNode sees the new
            // order.
            SDONode[] nodes = GetSelectedNodes();
            if (nodes != null)
            {
                SDO sdo = null;
                for (int i = 0; i < nodes.Length; i++)
                {
                    sdo = nodes[i].ItemData;
                    if (sdo.uiLine > 1)
                    {
                        SDONode previous = GetNode((int)sdo.uiLine - 2);
                        if (previous == null)
                        {
                            return;
                        }
                        SDO previousRead = previous.ItemData;
                        previousRead.uiLine++;
                        sdo.uiLine--;
                    }
                    _model.Sort(null, true, new ComparerNode());
                }
                SetProjectChange(sender, e);

                // Reselects the moved rows at their new positions.
                for (int i = 0; i < nodes.Length; i++)
                {
                    sdo = nodes[i].ItemData;
                    if (sdo != null)
                        SelectNode((int)sdo.uiLine - 1);
                }
            }
        }

        private void _btMoveDown_Click(object sender, EventArgs e)
        {
            if (_btMoveDown.Enabled == false)
            {
                return;
            }

            SDONode[] nodes = GetSelectedNodes();

            if (nodes != null)
            {
                SDO sdo = null;
                // Goes from the last selected row back to the first, so a lower selected row moves
                // down before the row above it takes its place. A row already on the last line
                // stays put.
                for (int i = nodes.Length - 1; i >= 0; i--)
                {
                    sdo = nodes[i].ItemData;
                    if (sdo.uiLine < GetNodeCount())
                    {
                        // The row with uiLine n is at index n - 1, so index n is the row below.
                        SDONode next = GetNode((int)sdo.uiLine);
                        if (next == null)
                        {
                            return;
                        }
                        SDO nextRead = next.ItemData;
                        nextRead.uiLine--;
                        sdo.uiLine++;
                        _model.Sort(null, true, new ComparerNode());
                    }
                }

                SetProjectChange(sender, e);

                for (int i = 0; i < nodes.Length; i++)
                {
                    sdo = nodes[i].ItemData;
                    if (sdo != null)
                        SelectNode((int)sdo.uiLine - 1);
                }
            }
        }

        private void _btDelete_Click(object sender, EventArgs e)
        {
            if (_btDelete.Enabled == false)
            {
                return;
            }

            SDONode[] nodes = GetSelectedNodes();
            if (nodes != null)
            {
                // If any selected SDO is read-only, the whole delete is refused before asking.
                bool bReadOnly = false;
                for (int i = 0; i < nodes.Length; i++)
                {
                    if (nodes[i].ItemData.bReadOnly == true)
                        bReadOnly = true;
                }
                if (bReadOnly)
                    return;

                // Asks for confirmation, with Yes as the default.
                PromptResult pr = SystemInstances.Engine.MessageService.Prompt(Strings.DeleteSDO, PromptChoice.YesNo, PromptResult.Yes);
                if (pr == PromptResult.Yes)
                {
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        if (!(nodes[i].ItemData.bReadOnly == true))
                        {
                            _model.RemoveNode(nodes[i]);
                        }
                    }

                    ChangeLineNumbers();
                    SelectNode((int)nodes[0].ItemData.uiLine - 1);
                    SetProjectChange(sender, e);
                }
            }
        }

        private void _btEdit_Click(object sender, EventArgs e)
        {
            if (_btEdit.Enabled == false)
            {
                return;
            }

            SDONode node = GetSelectedNode();
            if (node != null)
            {
                SDO sdo = node.ItemData;
                if (sdo.bReadOnly)
                    return;

                // Same dialog as New, but filled with the existing SDO. On OK, GetFormData writes
                // the changes straight into that SDO object.
                RemoteDeviceSDOSelect dlg = new RemoteDeviceSDOSelect();
                uint nodeId = CANConfigurationManager.GetNodeID(_readdevice);
                if (_editor.OD != null)
                    dlg.LoadEDSFile(_editor.OD);
                dlg.SetFormData(nodeId, sdo);

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    SetProjectChange(sender, e);
                    dlg.GetFormData(sdo);


                    try
                    {
                        _parametersTree.BeginUpdate();

                        // Tells the model the node's data changed so its row redraws.
                        _model.RaiseChanged(node);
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
        /// Buttons are enabled only for an editable selected row while the tree is not read-only.
        /// Setting IsOnline makes the tree read-only, so the buttons stay off online. Resetting
        /// _bEditAccepted stops a stale accepted edit from swallowing a later key.
        /// </summary>
        private void _parametersTree_SelectionChanged(object sender, EventArgs e)
        {
            SDONode node = GetSelectedNode();
            if ((node != null) && (_parametersTree.ReadOnly == false))
            {
                SwitchOnOffButtons(true);
            }
            else
            {
                SwitchOnOffButtons(false);
            }
            _bEditAccepted = false;
        }

        /// <summary>
        /// Changes during Reload are ignored by SetProjectChange.
        /// </summary>
        private void _numSDOTimeout_ValueChanged(object sender, EventArgs e)
        {
            SetProjectChange(sender, e);
        }

        /// <summary>
        /// Double-click opens the edit dialog only when GetSelectedNode returns a row. Read-only
        /// rows give null and are not opened.
        /// </summary>
        private void _parametersTree_DoubleClick(object sender, EventArgs e)
        {
            SDONode node = GetSelectedNode();
            if (node != null)
            {
                _btEdit_Click(sender, e);
            }
        }

        /// <summary>
        /// Set when an in-place cell edit is accepted, so the key release that ends the edit is not
        /// taken as a command.
        /// </summary>
        private bool _bEditAccepted;
        private void _parametersTree_AfterEditAccepted(object sender, TreeTableViewEditEventArgs e)
        {
            SetProjectChange(sender, e);
            _bEditAccepted = true;
        }

        /// <summary>
        /// After an accepted in-place edit, the next key release is skipped. Otherwise Delete
        /// deletes the selected rows through the same path and confirmation as the button.
        /// </summary>
        private void _parametersTree_KeyUp(object sender, KeyEventArgs e)
        {
            if (_bEditAccepted)
            {
                _bEditAccepted = false;
                return;
            }
            if (e.KeyCode == Keys.Delete)
            {
                _btDelete_Click(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Enter opens the edit dialog. Marking the key handled stops further processing of the
        /// carriage return.
        /// </summary>
        private void _parametersTree_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                _btEdit_Click(sender, new EventArgs());
                e.Handled = true;
            }
        }

        /// <summary>
        /// Fixed identifier for this page.
        /// </summary>
        public string PageIdentifier
        {
            get { return "CANRemoteSDOPage"; }
        }

        /// <summary>
        /// Compare sdonodes by Line
        /// </summary>
        private class ComparerNode : System.Collections.IComparer
        {
            /// <summary>
            /// Implement compare function for SDONodes
            /// </summary>
            /// <param name="x"> first SDONode</param>
            /// <param name="y"> second SDONode</param>
            public int Compare(object x, object y)
            {
                try
                {
                    SDONode px = (SDONode)x;
                    SDONode py = (SDONode)y;
                    if (px.ItemData.uiLine == py.ItemData.uiLine)
                    {
                        return 0;
                    }
                    if (px.ItemData.uiLine < py.ItemData.uiLine)
                    {
                        return -1;
                    }
                    else return 1;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Runs only on the first Enter after a Leave. If focus came from a left click on column
        /// index 5 or 6 of a row, an edit on that cell is started and ended at once without
        /// accepting.
        /// </summary>
        private void _parametersTree_Enter(object sender, EventArgs e)
        {
            if (!_bParametersTreeFocused)
            {
                _bParametersTreeFocused = true;
                if (Control.MouseButtons == MouseButtons.Left)
                {
                    int iColIndex;
                    TreeTableViewNode node = _parametersTree.GetFocusedNode(out iColIndex);
                    if (node != null)
                    {
                        if (iColIndex == 6 || iColIndex == 5)
                        {
                            node.BeginEdit(iColIndex);
                            node.EndEdit(iColIndex, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-arms the one-time handling in _parametersTree_Enter.
        /// </summary>
        private void _parametersTree_Leave(object sender, EventArgs e)
        {
            _bParametersTreeFocused = false;
        }

        /// <summary>
        /// Builds a new list on each call. The tree is its only entry.
        /// </summary>
        public System.Collections.Generic.IList<System.Windows.Forms.Control> OnlineModeExcludeList
        {
            get { 
                List<Control> l = new List<Control>();
                l.Add(_parametersTree);
                return l;
            }
        }

        /// <summary>
        /// Online, the tree becomes read-only. The next selection change then turns the row buttons
        /// off.
        /// </summary>
        public bool IsOnline
        {
            set
            {
               _parametersTree.ReadOnly = value;
            }
        }
        public bool HasOnlineMode
        {
            get { return false; }
        }

        /// <summary>
        /// Pages start hidden, so the first show decides whether to load.
        /// </summary>
        private bool _bIsHidden = true;
        /// <summary>
        /// Showing the page reloads when a reload is pending or when the editor's expert flag has
        /// changed since the last show. The reload is needed because ShowSDOList picks the shown
        /// entries by that flag.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return _bIsHidden;
            }
            set
            {
                _bIsHidden = value;
                if (!_bIsHidden)
                {
                    if (_editor != null && _bLastExpert != _editor.ExpertPDOSettings)
                    {
                        _bLastExpert = _editor.ExpertPDOSettings;
                        _bReload = true;
                    }
                    if (_bReload)
                    {
                        Reload();
                        _bReload = false;
                    }
                }
            }
        }
        /// <summary>
        /// Expert flag seen at the last show. It starts false, so a first show in expert mode
        /// forces a reload.
        /// </summary>
        private bool _bLastExpert;
    }

    /// <summary>
    /// Renderer for SDO rows. Column index 7 is drawn dark when the entry's bJumpLineWhenError is
    /// set and light otherwise. Other cells of read-only rows are drawn light, and everything else
    /// uses the base colour.
    /// </summary>
    class MyLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>
        /// Shared instance built with false passed to the base constructor, exposed as
        /// NormalString.
        /// </summary>
        static ITreeTableViewRenderer s_normalString = new MyLabelTreeTableViewRenderer(false);

        public MyLabelTreeTableViewRenderer(bool bPathEllipses) : base(bPathEllipses) { }

        /// <summary>
        /// Returns a new SolidBrush for each cell it colours itself. Rows whose model node is not
        /// an SDONode, or whose SDO is null, fall through to the base brush.
        /// </summary>
        protected override System.Drawing.Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            SDONode treeNode = node.View.GetModelNode(node) as SDONode;
            if (treeNode != null && treeNode.ItemData != null)
            {
                if (nColumnIndex == 7)
                {
                    if (treeNode.ItemData.bJumpLineWhenError)
                        return new System.Drawing.SolidBrush(ControlPaint.DarkDark(node.View.ForeColor));
                    else
                        return new System.Drawing.SolidBrush(ControlPaint.LightLight(node.View.ForeColor));
                }

                // A row is drawn light when either the node's ReadOnly flag or the SDO's bReadOnly
                // flag is set.
                if (treeNode.ReadOnly == true || treeNode.ItemData.bReadOnly == true)
                    return new System.Drawing.SolidBrush(ControlPaint.LightLight(node.View.ForeColor));
            }
            return base.GetForeColorBrush(node, nColumnIndex);
        }

        public static ITreeTableViewRenderer NormalString
        {
            get { return s_normalString; }
        }
    }
}
