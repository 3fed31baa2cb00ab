/*
 * Hosts a device catalogue made of a vendor combo box, three option check boxes and a tree-table
 * view whose model is a DeviceRepositoryModel. The model is rebuilt from the current vendor,
 * filter, context, version match, allow-only list, check box states and add-device context. The
 * Filter, Context and VersionMatch setters rebuild the model at once unless BeginUpdate is active;
 * in that case EndUpdate does a single rebuild through RefillDevicesView. RefillDevicesView also
 * restores the expanded categories and the last selected device from a static cache entry looked
 * up by filter and context. The selection, expand and collapse handlers write that entry back.
 * Selection changes and double clicks of the tree are raised again as this control's own events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.DeviceRepository
{
    /// <summary>
    /// Control for displaying and selecting a device of the device repository.
    /// </summary>
    [TypeGuid("{4BB6CA9B-E6CF-4e9e-A78F-FABEA0310516}")]
    public class DeviceRepositoryControl : UserControl, IDeviceCatalogue6, IDeviceCatalogue5, IDeviceCatalogue4, IDeviceCatalogue3, IDeviceCatalogue2, IDeviceCatalogue
    {
        /// <summary>
        /// Sentinel item for the all-vendors entry, which SelectedVendor compares by reference. It
        /// is shared by every instance, and its text is read from the resources when the type is
        /// first used.
        /// </summary>
        static readonly VendorObject ALL_VENDORS = new VendorObject(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EntryAllVendors"));
        /// <summary>
        /// Vendor that the current model was built for, set only in RefillDevicesView. Null or
        /// empty makes SetSelectedDevice match by category instead of by description.
        /// </summary>
        string _stVendor = string.Empty;

        /// <summary>
        /// Lazily built result of the SelectedDeviceIds getter. It is cleared on every selection
        /// change of the tree, so the next read recomputes it.
        /// </summary>
        private IDeviceIdentification[] _selectedDeviceIds = null;

        /// <summary>
        /// Static, so the expansion and selection state stored here is shared by every instance of
        /// the control and outlives any single one.
        /// </summary>
        static RepositoryControlStateCache s_stateCache = new RepositoryControlStateCache();
        private Label _vendorLabel;
        private ComboBox _vendorComboBox;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _devicesView;
        private IDeviceCatalogueFilter _filter;
        private IDeviceIdentification _context;
        private IDeviceIdentification _versionMatch;
        /// <summary>
        /// Passed unchanged into every model rebuild; assigning it through AllowOnly does not
        /// rebuild the model by itself.
        /// </summary>
        private IDeviceIdentification[] _AllowOnlyDevices;


        public DeviceRepositoryControl()
        {
            this.InitializeComponent();
        }

        #region IDeviceCatalogue Members

        public Control Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Uses only the first selected row; it returns null when nothing is selected or when that
        /// row is a group node rather than a device.
        /// </summary>
        public IDeviceDescription SelectedDevice
        {
            get
            {
                if (_devicesView.SelectedNodes.Count == 0)
                    return null;
                DeviceDescriptionNode node = _devicesView.GetModelNode(_devicesView.SelectedNodes[0]) as DeviceDescriptionNode;
                if (node == null)
                    return null;
                return node.DeviceDescription;
            }
        }

        public IDeviceCatalogueFilter CreateChildConnectorFilter(string[] filter)
        {
            return new ChildConnectorFilter(filter);
        }

        public IDeviceCatalogueFilter CreatePLCFilter()
        {
            return new PLCFilter();
        }

        public IDeviceCatalogueFilter Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                // Outside BeginUpdate/EndUpdate the model is rebuilt at once.
                // VendorSpecificStructure is still read from the old model at this point, so the
                // current layout carries over. Unlike RefillDevicesView, this path does not
                // restore cached expansion or selection.
                if (!_bDuringUpdate)
                {
                    _devicesView.Model = new DeviceRepositoryModel(null,
                        true,
                        SelectedVendor,
                        _filter,
                        VendorSpecificStructure,
                        _context,
                        !_displayAllVersionsCheckBox.Checked,
                        _versionMatch,
                        _AllowOnlyDevices,
                        _displayAllVersionsCheckBox.Visible,
                        false, _displayOutdated.Checked,
                        _ckbGroupByCategory.Checked, _addDeviceContext);
                }
            }
        }

        public IDeviceIdentification Context
        {
            get { return _context; }
            set
            {
                // Same rebuild rule as Filter; the context is also half of the key used to pick
                // the state cache entry.
                _context = value;
                if (!_bDuringUpdate)
                {
                    _devicesView.Model = new DeviceRepositoryModel(null,
                        true,
                        SelectedVendor,
                        _filter,
                        VendorSpecificStructure,
                        _context,
                        !_displayAllVersionsCheckBox.Checked,
                        _versionMatch, _AllowOnlyDevices,
                        _displayAllVersionsCheckBox.Visible,
                        false, _displayOutdated.Checked,
                        _ckbGroupByCategory.Checked, _addDeviceContext);
                }
            }
        }

        public IDeviceIdentification VersionMatch
        {
            get { return _versionMatch; }
            set
            {
                // Same rebuild rule as Filter and Context.
                _versionMatch = value;
                if (!_bDuringUpdate)
                {
                    _devicesView.Model = new DeviceRepositoryModel(null,
                        true,
                        SelectedVendor,
                        _filter,
                        VendorSpecificStructure,
                        _context,
                        !_displayAllVersionsCheckBox.Checked,
                        _versionMatch, _AllowOnlyDevices,
                        _displayAllVersionsCheckBox.Visible,
                        false, _displayOutdated.Checked,
                        _ckbGroupByCategory.Checked, _addDeviceContext);
                }
            }
        }

        /// <summary>
        /// The flag is held only by the current model, so it reads false until a model exists.
        /// </summary>
        public bool VendorSpecificStructure
        {
            get
            {
                if (_devicesView.Model == null)
                {
                    return false;
                }
                else
                {
                    return ((DeviceRepositoryModel)_devicesView.Model).VendorSpecificStructure;
                }
            }
            // Rebuilds even during BeginUpdate, because the getter reads the value back from the
            // model and the value would otherwise be lost.
            set
            {

                // recreate the tree to be able to use IsVendorSpecific properly:
                _devicesView.Model = new DeviceRepositoryModel(null,
                    true,
                    SelectedVendor,
                    Filter,
                    value,
                    _context,
                    !_displayAllVersionsCheckBox.Checked,
                    _versionMatch, _AllowOnlyDevices,
                    _displayAllVersionsCheckBox.Visible,
                    false, _displayOutdated.Checked,
                    _ckbGroupByCategory.Checked, _addDeviceContext);
            }
        }

        /// <summary>
        /// Suppresses the rebuilds done by the Filter, Context and VersionMatch setters and by
        /// vendor combo changes, so several inputs can be set together. Calls do not nest: a single
        /// EndUpdate clears the flag.
        /// </summary>
        public void BeginUpdate()
        {
            _bDuringUpdate = true;
        }

        /// <summary>
        /// Does one full rebuild, including the cache restore. It keeps the vendor-specific layout
        /// of the model present at that moment, or false if there was none.
        /// </summary>
        public void EndUpdate()
        {
            _bDuringUpdate = false;
            RefillDevicesView(VendorSpecificStructure);
        }

        public event EventHandler SelectionChanged;

        public event EventHandler CatalogueTreeDoubleClick;
        /// <summary>
        /// Guards the expand and collapse handlers while RefillDevicesView applies cached state.
        /// </summary>
        private bool _bDuringStoreRestoreExpandedNodes;
        /// <summary>
        /// True between BeginUpdate and EndUpdate and during the vendor refill in OnLoad.
        /// </summary>
        private bool _bDuringUpdate;
        private CheckBox _displayAllVersionsCheckBox;
        private CheckBox _displayOutdated;
        private CheckBox _ckbGroupByCategory;
        private System.ComponentModel.Container components;
        private static PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager s_featureSettingsMgr;
        AddDeviceContext _addDeviceContext;

        /// <summary>
        /// Resolved lazily from the component manager and cached once found. While the service is
        /// not registered this returns null, and the lookup is tried again on the next call.
        /// </summary>
        private static PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager FeatureSettingsMgr
        {
            get {
                if (s_featureSettingsMgr == null && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager).FullName))
                {
                    s_featureSettingsMgr = (PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager)
                        ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager).FullName);
                }

                return s_featureSettingsMgr;
            }
        }

        /// <summary>
        /// False when the settings manager is unavailable; otherwise the feature setting, with
        /// false as its default.
        /// </summary>
        public static bool EnableSimplifiedDeviceHandling
        {
            get
            {
                PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager mgr = FeatureSettingsMgr;
                return mgr != null && mgr.GetFeatureSettingValue("device-management", "enable-simplified-device-handling", false);
            }
        }

        /// <summary>
        /// The update flag makes the SelectedIndexChanged raised while the vendor list is filled
        /// skip its tree rebuild. The tree itself is not built here.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _bDuringUpdate = true;
			// With simplified device handling enabled the all-versions check box is hidden. Its
			// Visible state is also passed into every model rebuild, so hiding it changes the
			// model's input too.
			_displayAllVersionsCheckBox.Visible = !EnableSimplifiedDeviceHandling;
			RefillVendors();
            _bDuringUpdate = false;
        }

        /// <summary>
        /// Returns null for the all-vendors entry or for no selection, which the rest of the
        /// control treats as the non-vendor-specific layout.
        /// </summary>
        string SelectedVendor
        {
            get
            {
                VendorObject vendor = (VendorObject)(_vendorComboBox.SelectedItem);
                return (vendor != null && vendor != ALL_VENDORS) ? vendor.Vendor : null;
            }

            set
            {
                if (value == null)
                {
                    _vendorComboBox.SelectedItem = ALL_VENDORS;
                }
                else
                {
                    // Selection goes through the combo box's own item matching, so whether this
                    // new VendorObject hits a listed entry depends on how VendorObject compares.
                    _vendorComboBox.SelectedItem = new VendorObject(value);
                }

                // if the value was not found in the repository, default to <all>:
                if (_vendorComboBox.SelectedItem == null)
                {
                    _vendorComboBox.SelectedItem = ALL_VENDORS;
                }
            }
        }

        /// <summary>
        /// Collects every distinct non-null vendor name from the repository, sorts the names and
        /// lists them after the all-vendors entry at index 0. It then reselects the vendor saved in
        /// the options. For example, devices from vendors B, A, B produce the list &lt;all&gt;, A,
        /// B.
        /// </summary>
        void RefillVendors()
        {
            try
            {
                _vendorComboBox.BeginUpdate();

                _vendorComboBox.Items.Clear();

                LDictionary<string, object> distinctVendors = new LDictionary<string, object>();

                IDeviceCollection allDevices = Common.Repository.GetAllDevices();
                Debug.Assert(allDevices != null);
                foreach (IDeviceDescription desc in allDevices)
                {
                    if (desc.DeviceInfo.Vendor != null)
                    {
                        // The dictionary serves as a set: a repeated vendor overwrites the same
                        // key, so each name appears once.
                        distinctVendors[desc.DeviceInfo.Vendor] = null;
                    }
                }

                // sort results alphabetically:
                string[] allVendorStrings = new string[distinctVendors.Count];
                distinctVendors.Keys.CopyTo(allVendorStrings, 0);
                Array.Sort(allVendorStrings);

                foreach (string vendorString in allVendorStrings)
                {
                    _vendorComboBox.Items.Add(new VendorObject(vendorString));
                }

                // Inserted after sorting so it stays first whatever the vendor names are.
                _vendorComboBox.Items.Insert(0, ALL_VENDORS);

                // reselect the previous vendor (if available)
                SelectedVendor = OptionsHelper.SelectedVendor;
            }
            finally
            {
                // Runs even if the repository query throws, so the combo box is not left
                // suspended.
                _vendorComboBox.EndUpdate();
            }
        }

        /// <summary>
        /// Full rebuild path: it records the vendor, builds a new model, then restores expansion
        /// and selection from the cache entry for the current filter and context. The order matters
        /// because the restore looks nodes up in the new model.
        /// </summary>
        void RefillDevicesView(bool bVendorSpecificStructure)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                // Stored before the model is built so that SetSelectedDevice, called below, knows
                // which layout it is matching against.
                _stVendor = SelectedVendor;
                _devicesView.Model = new DeviceRepositoryModel(null,
                                        true,
                                        SelectedVendor,
                                        _filter,
                                        bVendorSpecificStructure,
                                        _context,
                                        !_displayAllVersionsCheckBox.Checked,
                                        _versionMatch, 
                                        _AllowOnlyDevices,
                                        _displayAllVersionsCheckBox.Visible,
                                        false,
                                        _displayOutdated.Checked,
                                        _ckbGroupByCategory.Checked,
                                        _addDeviceContext);

                RepositoryControlStateCache.CacheEntry entry = s_stateCache.GetCurrentEntry(_filter, _context);
                // Expanding nodes here raises AfterExpand. The flag keeps it from writing a
                // partial expansion back into the same cache entry.
                _bDuringStoreRestoreExpandedNodes = true;
                ExpandedDeviceCategories = entry.ExpandedCategories;
                SetSelectedDevice(entry.LastSelectedNode);

                // to be able to see a viewNode.Focus(0) call, the _devicesView control must have focus
                // when the call is being made
                _devicesView.Focus();
            }
            finally
            {
                // Reset in finally so that an exception during the restore does not leave the
                // expand and collapse handlers permanently muted.
                _bDuringStoreRestoreExpandedNodes = false;
                this.Cursor = Cursors.Default;
            }
        }

        public IDeviceIdentification[] SelectedDeviceIds
        {
            get
            {
                // Collects the identifications of all selected device rows and skips group rows.
                // The array is cached until the next tree selection change, and an empty array,
                // not null, means no device is selected.
                if (_selectedDeviceIds == null)
                {
                    LList<IDeviceIdentification> allDevices = new LList<IDeviceIdentification>();

                    foreach (TreeTableViewNode viewNode in _devicesView.SelectedNodes)
                    {
                        DeviceDescriptionNode node = _devicesView.GetModelNode(viewNode) as DeviceDescriptionNode;
                        if (node != null)
                        {
                            allDevices.Add(node.DeviceDescription.DeviceIdentification);
                        }
                    }

                    _selectedDeviceIds = new IDeviceIdentification[allDevices.Count];
                    allDevices.CopyTo(_selectedDeviceIds);
                }

                return _selectedDeviceIds;
            }
            set
            {
                // Clears the selection, then selects, focuses and scrolls to every node of each
                // given device. One identification can map to several nodes, unknown ones are
                // ignored, and a null value just clears the selection.
                try
                {
                    _devicesView.BeginUpdate();
                    _devicesView.DeselectAll();

                    if (value != null)
                    {
                        foreach (IDeviceIdentification devId in value)
                        {
                            // Calls into the current model, so a model must already be set before
                            // this setter is used with a non-null value.
                            DeviceDescriptionNode[] nodes = ((DeviceRepositoryModel)_devicesView.Model).GetDeviceNodes(devId);
                            if (nodes != null)
                            {
                                foreach (DeviceDescriptionNode node in nodes)
                                {
                                    TreeTableViewNode viewNode = _devicesView.GetViewNode(node);
                                    if (viewNode != null)
                                    {
                                        viewNode.Selected = true;
                                        viewNode.Focus(0);
                                        viewNode.EnsureVisible(0);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    _devicesView.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Get the current selection as a path to a device description.
        /// </summary>
        protected PathToDeviceDescription GetPathToSelectedDevice()
        {
            // Returns null unless the first selected row is a device whose parent is a defined or
            // miscellaneous category node.
            if (_devicesView.SelectedNodes.Count == 0)
                return null;

            DeviceDescriptionNode node = _devicesView.GetModelNode(_devicesView.SelectedNodes[0]) as DeviceDescriptionNode;
            if (node == null)
                return null;
            IDeviceDescription descr = node.DeviceDescription;
            IDeviceCategory cat = null;

            AbstractDeviceGroupNode parent = node.ParentNode;
            if (parent is DefinedDeviceCategoryNode)
            {
                cat = ((DefinedDeviceCategoryNode)(parent)).DeviceCategory;
            }
            else if (parent is MiscellaneousDeviceCategoryNode)
            {
                cat = ((MiscellaneousDeviceCategoryNode)(parent)).DeviceCategory;
            }
            else
            {
                return null;
            }

            // The category is kept with the description so SetSelectedDevice can pick the right
            // node when one device appears under several categories.
            PathToDeviceDescription lastSelectedNode = new PathToDeviceDescription(descr, cat);
            return lastSelectedNode;
        }

        /// <summary>
        /// Set the description of the current selection.
        /// </summary>
        protected void SetSelectedDevice(PathToDeviceDescription selectedDevice)
        {
            // Does nothing for null input, for a device without nodes in the current model, or for
            // a category without a node.
            if (selectedDevice == null || selectedDevice.DeviceDescription == null)
                return;

            DeviceDescriptionNode[] nodes = ((DeviceRepositoryModel)_devicesView.Model).GetDeviceNodes(selectedDevice.DeviceDescription.DeviceIdentification);
            if (nodes == null)
                return;

            // An empty vendor means the all-vendors layout. The device is matched by its cached
            // parent category, so of several nodes for one device only the one under that category
            // is selected.
            if (string.IsNullOrEmpty(_stVendor))
            {
                AbstractDeviceGroupNode catNode = ((DeviceRepositoryModel)_devicesView.Model).GetDeviceCategoryNode(selectedDevice.Category);
                if (catNode == null)
                    return;

                foreach (DeviceDescriptionNode node in nodes)
                {
                    if (node.ParentNode.Equals(catNode))
                    {
                        TreeTableViewNode viewNode = _devicesView.GetViewNode(node);
                        if (viewNode != null)
                        {
                            viewNode.EnsureVisible(0);
                            viewNode.Selected = true;
                            return;
                        }
                    }
                }
            }
            else // vendor specific structure
            {
                // With a vendor chosen the category is ignored. The first node whose description
                // equals the cached one and that has a view node is selected.
                foreach (DeviceDescriptionNode node in nodes)
                {
                    if (node.DeviceDescription.Equals(selectedDevice.DeviceDescription))
                    {
                        TreeTableViewNode viewNode = _devicesView.GetViewNode(node);
                        if (viewNode != null)
                        {
                            viewNode.EnsureVisible(0);
                            viewNode.Selected = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the currently expanded categories as an array.
        /// </summary>
        IDeviceCategory[] ExpandedDeviceCategories
        {
            get
            {
                LList<IDeviceCategory> allCategories = new LList<IDeviceCategory>();

                // Walks rows 0 to VisibleRowCount - 1 and reports the category of each expanded
                // group row.
                int nVisRows = _devicesView.VisibleRowCount;
                for (int i = 0; i < nVisRows; i++)
                {
                    TreeTableViewNode viewNode = _devicesView.GetNodeAtRow(i);
                    Debug.Assert(viewNode != null);
                    if (viewNode.Expanded)
                    {
                        AbstractDeviceGroupNode node = _devicesView.GetModelNode(viewNode) as AbstractDeviceGroupNode;
                        if (node != null)
                        {
                            // The miscellaneous node is accepted even when its DeviceCategory is
                            // null, so the array can contain a null that the setter later passes
                            // to GetDeviceCategoryNode.
                            if (node.DeviceCategory != null || node is MiscellaneousDeviceCategoryNode)
                            {
                                allCategories.Add(node.DeviceCategory);
                            }
                        }
                    }
                }

                IDeviceCategory[] result = new IDeviceCategory[allCategories.Count];
                allCategories.CopyTo(result);
                return result;
            }
            set
            {
                try
                {
                    _devicesView.BeginUpdate();
                    // Starts from a fully collapsed tree, so the result reflects only the given
                    // categories plus the automatic expansions.
                    _devicesView.CollapseAll();

                    if (value != null)
                    {
                        foreach (IDeviceCategory cat in value)
                        {
                            AbstractDeviceGroupNode catNode = ((DeviceRepositoryModel)_devicesView.Model).GetDeviceCategoryNode(cat);
                            if (catNode != null)
                            {
                                TreeTableViewNode viewNode = _devicesView.GetViewNode(catNode);
                                if (viewNode != null)
                                {
                                    viewNode.Expand();
                                }
                            }
                        }
                    }

                    // expand always the root node:
                    if (_devicesView.GetNodeCount(false) == 1)
                    {
                        // A single top-level node is always opened, even for a null or empty
                        // category list. Expanding it also triggers the single-child cascade in
                        // the AfterExpand handler.
                        _devicesView.Nodes[0].Expand();
                    }
                }
                finally
                {
                    _devicesView.EndUpdate();
                }
            }
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called when SelectionChanged is being raised.
        /// </summary>
        protected virtual void OnSelectionChanged(EventArgs e) {
            if (SelectionChanged != null) {
                SelectionChanged(this, e);
            }
        }

        /// <summary>
        /// Called when CatalogueTreeDoubleClick is being raised.
        /// </summary>
        protected virtual void OnCatalogueTreeDoubleClick(EventArgs e) {
            if (CatalogueTreeDoubleClick != null) {
                CatalogueTreeDoubleClick(this, e);
            }
        }

        /// <summary>
        /// Designer-style setup: layout and texts come from the resources, and the tree starts with
        /// no model and single selection. Grouping by category starts checked, so the first model
        /// build groups by category.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceRepositoryControl));
            this._devicesView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._vendorLabel = new System.Windows.Forms.Label();
            this._vendorComboBox = new System.Windows.Forms.ComboBox();
            this._displayAllVersionsCheckBox = new System.Windows.Forms.CheckBox();
            this._displayOutdated = new System.Windows.Forms.CheckBox();
            this._ckbGroupByCategory = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _devicesView
            // 
            resources.ApplyResources(this._devicesView, "_devicesView");
            this._devicesView.BackColor = System.Drawing.SystemColors.Window;
            this._devicesView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._devicesView.DoNotShrinkColumnsAutomatically = false;
            this._devicesView.ForceFocusOnClick = false;
            this._devicesView.GridLines = false;
            this._devicesView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._devicesView.HideSelection = false;
            this._devicesView.ImmediateEdit = false;
            this._devicesView.Indent = 20;
            this._devicesView.KeepColumnWidthsAdjusted = true;
            this._devicesView.Model = null;
            this._devicesView.MultiSelect = false;
            this._devicesView.Name = "_devicesView";
            this._devicesView.OpenEditOnDblClk = false;
            this._devicesView.ReadOnly = false;
            this._devicesView.Scrollable = true;
            this._devicesView.ShowLines = true;
            this._devicesView.ShowPlusMinus = true;
            this._devicesView.ShowRootLines = true;
            this._devicesView.SelectionChanged += new System.EventHandler(this.OnDevicesViewSelectionChanged);
            this._devicesView.AfterCollapse += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEventHandler(this._devicesView_AfterCollapse);
            this._devicesView.AfterExpand += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEventHandler(this._devicesView_AfterExpand);
            this._devicesView.DoubleClick += new System.EventHandler(this._devicesView_DoubleClick);
            // 
            // _vendorLabel
            // 
            resources.ApplyResources(this._vendorLabel, "_vendorLabel");
            this._vendorLabel.Name = "_vendorLabel";
            // 
            // _vendorComboBox
            // 
            resources.ApplyResources(this._vendorComboBox, "_vendorComboBox");
            this._vendorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._vendorComboBox.Name = "_vendorComboBox";
            this._vendorComboBox.SelectedIndexChanged += new System.EventHandler(this.OnVendorComboBoxSelectedIndexChanged);
            // 
            // _displayAllVersionsCheckBox
            // 
            resources.ApplyResources(this._displayAllVersionsCheckBox, "_displayAllVersionsCheckBox");
            this._displayAllVersionsCheckBox.Name = "_displayAllVersionsCheckBox";
            this._displayAllVersionsCheckBox.UseVisualStyleBackColor = true;
            this._displayAllVersionsCheckBox.CheckedChanged += new System.EventHandler(this._displayAllVersionsCheckBox_CheckedChanged);
            // 
            // _displayOutdated
            // 
            resources.ApplyResources(this._displayOutdated, "_displayOutdated");
            this._displayOutdated.Name = "_displayOutdated";
            this._displayOutdated.UseVisualStyleBackColor = true;
            this._displayOutdated.CheckedChanged += new System.EventHandler(this._displayOutdated_CheckedChanged);
            // 
            // _ckbGroupByCategory
            // 
            resources.ApplyResources(this._ckbGroupByCategory, "_ckbGroupByCategory");
            this._ckbGroupByCategory.Checked = true;
            this._ckbGroupByCategory.CheckState = System.Windows.Forms.CheckState.Checked;
            this._ckbGroupByCategory.Name = "_ckbGroupByCategory";
            this._ckbGroupByCategory.UseVisualStyleBackColor = true;
            this._ckbGroupByCategory.CheckedChanged += new System.EventHandler(this._ckbGroupByCategory_CheckedChanged);
            // 
            // DeviceRepositoryControl
            // 
            this.Controls.Add(this._ckbGroupByCategory);
            this.Controls.Add(this._displayOutdated);
            this.Controls.Add(this._displayAllVersionsCheckBox);
            this.Controls.Add(this._vendorComboBox);
            this.Controls.Add(this._vendorLabel);
            this.Controls.Add(this._devicesView);
            resources.ApplyResources(this, "$this");
            this.Name = "DeviceRepositoryControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Drops the cached id array, records the selection in the state cache and raises
        /// SelectionChanged. Exceptions are reported through the message service instead of
        /// escaping the event.
        /// </summary>
        private void OnDevicesViewSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                _selectedDeviceIds = null;

                PathToDeviceDescription lastSelectedNode = GetPathToSelectedDevice();
                if (lastSelectedNode != null)
                {
                    // store that node for state restore
                    RepositoryControlStateCache.CacheEntry entry = s_stateCache.GetCurrentEntry(_filter, _context);
                    entry.LastSelectedNode = lastSelectedNode;
                }
                else
                {
                    // When no category path can be built, the entry still gets a path holding the
                    // selected device, possibly null, with a null category. A null device makes
                    // SetSelectedDevice return early on restore.
                    lastSelectedNode = new PathToDeviceDescription(this.SelectedDevice, null);

                    RepositoryControlStateCache.CacheEntry entry = s_stateCache.GetCurrentEntry(_filter, _context);
                    entry.LastSelectedNode = lastSelectedNode;
                }

                OnSelectionChanged(EventArgs.Empty);
            }
            catch (Exception exc)
            {
                Core.SystemInstances.Engine.MessageService.Error(exc.ToString());
            }
        }

        /// <summary>
        /// Choosing a specific vendor switches to the vendor-specific layout, and choosing all
        /// vendors switches back. The choice is saved to the options even during updates, so
        /// RefillVendors can restore it.
        /// </summary>
        private void OnVendorComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bDuringUpdate)
            {
                RefillDevicesView(SelectedVendor != null);
            }

            OptionsHelper.SelectedVendor = SelectedVendor;
        }

        /// <summary>
        /// Expanding a node with exactly one child expands that child too, which raises this
        /// handler again, so a chain of single children opens in one step.
        /// </summary>
        private void _devicesView_AfterExpand(object sender, PELTELOR.ElreVia.Controls.Controls.TreeTableViewEventArgs e)
        {
            // expand also the single child node
            if (e.Node.GetNodeCount(false) == 1)
            {
                e.Node.Nodes[0].Expand();
            }

            // we need to explicitly store the node state here because otherwise it would not be stored
            // when the node is expanded because the selected node is changed afterwards.
            if (!_bDuringStoreRestoreExpandedNodes)
            {
                // Replaces the stored expansion set with a fresh snapshot after every expand
                // outside a restore.
                RepositoryControlStateCache.CacheEntry entry = s_stateCache.GetCurrentEntry(_filter, _context);
                entry.ExpandedCategories = ExpandedDeviceCategories;
            }
        }

        private void _devicesView_AfterCollapse(object sender, PELTELOR.ElreVia.Controls.Controls.TreeTableViewEventArgs e)
        {
            // we need to explicitly store the node state here because otherwise it would not be stored
            // when the node is collapsed because the selected node is changed afterwards.
            if (!_bDuringStoreRestoreExpandedNodes)
            {
                RepositoryControlStateCache.CacheEntry entry = s_stateCache.GetCurrentEntry(_filter, _context);
                entry.ExpandedCategories = ExpandedDeviceCategories;
            }
        }

        /// <summary>
        /// Each option check box rebuilds and restores the tree immediately and keeps the layout
        /// implied by the vendor selection. Unlike the property setters, these handlers ignore
        /// BeginUpdate.
        /// </summary>
        private void _displayAllVersionsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            RefillDevicesView(SelectedVendor != null);
        }

        private void _ckbGroupByCategory_CheckedChanged(object sender, EventArgs e)
        {
            // Grouping is passed to the model as its own flag; the rebuild works as for the
            // all-versions check box.
            RefillDevicesView(SelectedVendor != null);
        }

        private void _devicesView_DoubleClick(object sender, EventArgs e)
        {
            OnCatalogueTreeDoubleClick(EventArgs.Empty);
        }

		/// <summary>
		/// Only stored; it takes effect at the next model rebuild.
		/// </summary>
		public IDeviceIdentification[] AllowOnly
        {
            set
            {
                _AllowOnlyDevices = value;
            }

            get
            {
                return _AllowOnlyDevices;
            }
        }

        public bool MultiSelect
        {
            get { return _devicesView.MultiSelect; }
            set { _devicesView.MultiSelect = value; }
        }

        private void _displayOutdated_CheckedChanged(object sender, EventArgs e)
        {
            // Whether outdated devices appear is decided by the model at the rebuild.
            RefillDevicesView(SelectedVendor != null);
        }

        /// <summary>
        /// Like AllowOnly, it is only stored and is used at the next rebuild.
        /// </summary>
        public AddDeviceContext AddDeviceContext
        {
			get { return _addDeviceContext; }
			set { _addDeviceContext = value; }
        }




    }
}
