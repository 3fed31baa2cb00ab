/*
 * Implements a modal window for browsing, installing and removing device descriptions in the
 * shared repository held by Common.Repository. A location combo box picks one repository source or
 * the all-sources entry. Each change of that choice rebuilds the tree model and carries over the
 * expanded categories and selected devices. Install passes the chosen files through converter
 * factories found in the plug-in cache and imports every description they produce. It logs
 * messages per file into a second tree bound to DeviceInstallModel.Instance, then adds the new
 * devices to the existing view. Successful installs and removals save the device cache and refill
 * open navigator views; reimport refills the views as well.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FdtIntegration;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.FdtCommunicationManager;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// Dialog for managing the installed device descriptions.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/Device_Repository.htm")]
    [AssociatedOnlineHelpTopicAttribute("core.DeviceRepository.Devices.chm::/Device_Repository....htm")]
	public class DeviceRepositoryDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Sentinel entry appended after the real sources to mean every source at once. It is
		/// recognised by reference comparison throughout, so this single static instance must be
		/// the one placed in the combo box.
		/// </summary>
		private static readonly AllRepositorySource ALL_REPOSITORY_SOURCE = new AllRepositorySource();
		/// <summary>
		/// Orders the repository sources before they are listed. The all-sources entry is appended
		/// afterwards, so it stays last whatever this comparer does.
		/// </summary>
		private static readonly System.Collections.IComparer REPOSITORYSOURCE_COMPARER = new RepositorySourceComparer();

		/// <summary>
		/// Cache of the device ids behind the current tree selection. Null means stale: the
		/// selection-changed handler resets it, so the SelectedDeviceIds getter recomputes on the
		/// next read.
		/// </summary>
		private IDeviceIdentification[] _selectedDeviceIds;

        /// <summary>
        /// Set while newly added nodes are selected in bulk, so that UpdateControlStates returns at
        /// once instead of running for every node. It is cleared again in a finally block.
        /// </summary>
        private bool _bDontUpdateControlStates;

        private System.Windows.Forms.ComboBox _locationComboBox;
        private System.Windows.Forms.Button _editLocationsButton;
        private System.Windows.Forms.Button _installButton;
        private System.Windows.Forms.Button _uninstallButton;
        private System.Windows.Forms.Label _locationLabel;
		private System.Windows.Forms.Button _detailsButton;
		/// <summary>
		/// Serves as both AcceptButton and CancelButton, so Enter and Escape both close the dialog
		/// with DialogResult.OK.
		/// </summary>
		private System.Windows.Forms.Button _closeButton;
		private System.Windows.Forms.Label _locationPathLabel;
        private System.Windows.Forms.Label _divider2;
        private System.Windows.Forms.Label _divider;
        private System.Windows.Forms.Label _installedDeviceDescriptionsLabel;
		private TreeTableView _treeTableView;
		/// <summary>
		/// _progressBar counts steps per file and _progressBar2 counts the descriptions within the
		/// current file. Both are made visible at the start of a long operation and hidden at its
		/// end.
		/// </summary>
		private ProgressBar _progressBar;
		private ProgressBar _progressBar2;
        private Button _installDTMButton;
        private SplitContainer splitContainer1;
        /// <summary>
        /// Message tree in the second split panel. It is bound to the shared install model and
        /// stays collapsed until an install or reimport opens it.
        /// </summary>
        private TreeTableView _treetableFiles;
        private Button _btReimport;

        #region Constructor and disposing

        /// <summary>
        /// Constructor.
        /// </summary>
		public DeviceRepositoryDialog()
		{
            InitializeComponent();

			// The DTM install button is shown only when an FDT integration instance can be
			// obtained. GetFdtIntegration turns any lookup failure into null.
			_installDTMButton.Visible = GetFdtIntegration() != null;
        }


        /// <summary>
        /// Forces proper disposal.
        /// </summary>
		protected override void Dispose( bool disposing )
		{
            base.Dispose(disposing);
		}

		#endregion

        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Restores the window position and size that OnFormClosed saved.
            Location = OptionsHelper.DeviceRepositoryDialogWindowLocation;
            Size = OptionsHelper.DeviceRepositoryDialogWindowSize;

            // Filling the sources selects an entry, which raises SelectedIndexChanged and so
            // builds the device tree before the control states are computed.
            RefillSources();
            UpdateControlStates();

            // The message pane stays hidden until an install or reimport opens it. Its tree shows
            // the shared DeviceInstallModel singleton, so messages from an earlier run remain
            // until the next Clear.
            splitContainer1.Panel2Collapsed = true;
            _treetableFiles.Model = DeviceInstallModel.Instance;

        }


        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // When the window is maximised or minimised, Size reflects that state, so
            // RestoreBounds is stored instead to keep the normal-window size for the next OnLoad.
            OptionsHelper.DeviceRepositoryDialogWindowLocation = Location;
            if (this.WindowState == FormWindowState.Normal)
                OptionsHelper.DeviceRepositoryDialogWindowSize = Size;
            else
                OptionsHelper.DeviceRepositoryDialogWindowSize = RestoreBounds.Size;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Rebuilds the combo box from the repository's sources and puts the all-sources entry at
        /// the end.
        /// </summary>
        private void RefillSources()
        {
            // Remember the current choice so it can be reselected after the list is rebuilt.
            IRepositorySource config = SelectedSource;
            try
            {
                _locationComboBox.BeginUpdate();
                _locationComboBox.Items.Clear();

                // Copied into an array so it can be sorted without touching the repository's own
                // collection.
                IRepositorySource[] sources = new IRepositorySource[Common.Repository.Sources.Count];
                Common.Repository.Sources.CopyTo(sources, 0);
                Array.Sort(sources, REPOSITORYSOURCE_COMPARER);
                foreach (IRepositorySource s in sources)
                    _locationComboBox.Items.Add(s);

                _locationComboBox.Items.Add(ALL_REPOSITORY_SOURCE);
            }
            finally
            {
                // EndUpdate runs before the reselection, so the selection change, and the tree
                // rebuild it triggers, act on the finished list. If nothing was selected before,
                // the first sorted source is chosen. If there are no real sources, that first item
                // is the all-sources entry itself.
                _locationComboBox.EndUpdate();
                
                if (config == null && _locationComboBox.Items.Count > 0)
                    config = (IRepositorySource)_locationComboBox.Items[0];

                if (config != null)
                    _locationComboBox.SelectedItem = config;
            }
        }


        /// <summary>
        /// Derives the button states and the path label from the selected source and the cached
        /// device selection.
        /// </summary>
        private void UpdateControlStates()
        {
            // Suppressed while newly added nodes are selected in bulk.
            if (_bDontUpdateControlStates)
                return;

            IRepositorySource config = SelectedSource;

            // Install needs a concrete source. Uninstall also needs at least one selected device
            // node. Details needs exactly one selected device, whichever source is shown.
            _installButton.Enabled = config != null && config != ALL_REPOSITORY_SOURCE;
            _uninstallButton.Enabled = config != null && config != ALL_REPOSITORY_SOURCE && this.SelectedDeviceIds.Length > 0;
            _detailsButton.Enabled = this.SelectedDeviceIds.Length == 1;

            if (config != null && config != ALL_REPOSITORY_SOURCE)
            {
                System.Uri locationUri = new Uri(config.LocationUrl);
                if (locationUri.IsFile)
                    _locationPathLabel.Text = "(" + locationUri.LocalPath + ")";
                else
                    _locationPathLabel.Text = "(" + config.LocationUrl + ")";
            }
            else
                _locationPathLabel.Text = string.Empty;
        }


		private IRepositorySource SelectedSource
		{
			get
			{
				// Null when nothing is selected; otherwise either a real source or the
				// ALL_REPOSITORY_SOURCE sentinel.
				return (IRepositorySource)_locationComboBox.SelectedItem;
			}
        }
        
        
        private IDeviceIdentification[] SelectedDeviceIds
        {
            get
            {
                // Rebuilt only when the cache is empty. Group and category nodes are skipped, so a
                // selection that holds no device nodes gives an empty array rather than null.
                if (_selectedDeviceIds == null)
                {
                    LList<IDeviceIdentification> deviceIds = new LList<IDeviceIdentification>();

                    DeviceDescriptionNode deviceNode;
                    foreach (TreeTableViewNode selectedNode in _treeTableView.SelectedNodes)
                    {
                        deviceNode = _treeTableView.GetModelNode(selectedNode) as DeviceDescriptionNode;
                        if (deviceNode != null)
                            deviceIds.Add(deviceNode.DeviceDescription.DeviceIdentification);
                    }

                    _selectedDeviceIds = new IDeviceIdentification[deviceIds.Count];
                    deviceIds.CopyTo(_selectedDeviceIds);
                }
                
                return _selectedDeviceIds;
            }
            set
            {
                try
                {
                    _treeTableView.BeginUpdate();
                    // Replaces the whole selection by deselecting everything first. One id may
                    // match several device nodes, and every match that has a view node is
                    // selected, focused and scrolled into view. Ids missing from the current model
                    // are ignored.
                    _treeTableView.DeselectAll();

                    if (value != null)
                    {
                        DeviceDescriptionNode[] deviceNodes;
                        TreeTableViewNode viewNode;
                        foreach (IDeviceIdentification deviceId in value)
                        {
                            // The cast assumes the tree currently shows a DeviceRepositoryModel.
                            deviceNodes = ((DeviceRepositoryModel)_treeTableView.Model).GetDeviceNodes(deviceId);
                            if (deviceNodes != null)
                            {
                                foreach (DeviceDescriptionNode deviceNode in deviceNodes)
                                {
                                    viewNode = _treeTableView.GetViewNode(deviceNode);
                                    if (viewNode != null)
                                    {
                                        viewNode.Selected = true;
                                        viewNode.Focus();
                                        viewNode.EnsureVisible();
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    _treeTableView.EndUpdate();
                }
            }
        }


        private IDeviceCategory[] ExpandedDeviceCategories
        {
            get
            {
                LList<IDeviceCategory> expandedDeviceCategories = new LList<IDeviceCategory>();

                // Only visible rows are scanned. An expanded category nested under a collapsed
                // parent is therefore not recorded and comes back collapsed after a rebuild.
                int rows = _treeTableView.VisibleRowCount;
                TreeTableViewNode viewNode;
                AbstractDeviceGroupNode deviceGroup;
                for (int row = 0; row < rows; ++row)
                {
                    viewNode = _treeTableView.GetNodeAtRow(row);
                    Debug.Assert(viewNode != null);
                    if (viewNode.Expanded)
                    {
                        // Only group nodes that carry a category are recorded; expanded nodes of
                        // other kinds are ignored.
                        deviceGroup = _treeTableView.GetModelNode(viewNode) as AbstractDeviceGroupNode;
                        if (deviceGroup != null && deviceGroup.DeviceCategory != null)
                            expandedDeviceCategories.Add(deviceGroup.DeviceCategory);
                    }
                }

                IDeviceCategory[] result = new IDeviceCategory[expandedDeviceCategories.Count];
                expandedDeviceCategories.CopyTo(result);
                
                return result;
            }
            set
            {
                try
                {
                    _treeTableView.BeginUpdate();
                    // Collapses everything first. Afterwards only the listed categories that have
                    // a view node in the current model are expanded.
                    _treeTableView.CollapseAll();

                    if (value != null)
                    {
                        AbstractDeviceGroupNode deviceGroup;
                        TreeTableViewNode viewNode;
                        foreach (IDeviceCategory category in value)
                        {
                            deviceGroup = ((DeviceRepositoryModel)_treeTableView.Model).GetDeviceCategoryNode(category);
                            viewNode = _treeTableView.GetViewNode(deviceGroup);
                            if (viewNode != null)
                                viewNode.Expand();
                        }
                    }
                }
                finally
                {
                    _treeTableView.EndUpdate();
                }
            }
        }


		private void RefillTreeTableView()
		{
            // Selection and expansion are read from the old model before it is replaced, because
            // its nodes are gone afterwards. They are then reapplied to the new model by device id
            // and category.
            IRepositorySource selectedSource = SelectedSource;
            IDeviceIdentification[] selectedDeviceIds = SelectedDeviceIds;
            IDeviceCategory[] expandedDeviceCategories = ExpandedDeviceCategories;

            // No source gives an empty tree. The sentinel builds a model with a null source and
            // false as the second argument; a real source passes itself and true. The remaining
            // arguments are the same in both cases.
            if (selectedSource == null)
                _treeTableView.Model = null;
            else if (selectedSource == ALL_REPOSITORY_SOURCE)
                _treeTableView.Model = new DeviceRepositoryModel(null, false, null, null, false, null, false, null, null, true, true, true, true, default(AddDeviceContext));
            else
                _treeTableView.Model = new DeviceRepositoryModel(selectedSource, true, null, null, false, null, false, null, null, true, true, true, true, default(AddDeviceContext));

            // Expansion is restored before the selection, so that EnsureVisible in the selection
            // setter acts on the restored tree.
            this.ExpandedDeviceCategories = expandedDeviceCategories;
            this.SelectedDeviceIds = selectedDeviceIds;
            _treeTableView.Focus();

            // The reimport button is shown only while the repository advises a reimport.
            _btReimport.Visible = ((DeviceRepository)Common.Repository).ReimportDevicesAdvised;
        }


        /// <summary>
        /// Adds a newly installed device to the view, creates the appropriate
        /// DeviceDescription nodes of the newly added device up to the repository root
        /// node if necessary.
        /// </summary>
        /// <param name="deviceId">identification of the installed device</param>
        /// <param name="createdViewNodeListToFill">list with TreeTableViewNode objects to be filled</param>
        private void AddDeviceViewNodes(IDeviceIdentification deviceId, LList<TreeTableViewNode> createdViewNodeListToFill)
        {
            // Nothing is added when the tree model is not a DeviceRepositoryModel or the
            // repository returns no device for the id.
            DeviceRepositoryModel model = _treeTableView.Model as DeviceRepositoryModel;
            IDeviceDescription device = Common.Repository.GetDevice(deviceId);

            if (model == null || device == null)
                return;

            // Only the first created device node is reported back, even when the model creates
            // several nodes for one device.
            DeviceDescriptionNode[] newNodes = model.AddDeviceNodes(device, this.SelectedSource, true);
            if (newNodes == null || newNodes.Length == 0)
                return;

            TreeTableViewNode viewNode = _treeTableView.GetViewNode(newNodes[0]);
            if (viewNode != null && createdViewNodeListToFill != null)
                createdViewNodeListToFill.Add(viewNode);
        }


		private void DisplayDetails()
		{
            IDeviceIdentification[] selectedDeviceIds = this.SelectedDeviceIds;
            Debug.Assert(selectedDeviceIds != null);
			// Details are shown only for exactly one selected device. Any other count returns
			// silently, which also covers a double-click on a group node.
			if (selectedDeviceIds.Length != 1)
				return;

			IDeviceDescription device = Common.Repository.GetDevice(selectedDeviceIds[0]);
			// The details dialog runs modally with this window as owner and is disposed once it
			// closes.
			DeviceRepositoryDetailsDialog dlg = new DeviceRepositoryDetailsDialog();
			dlg.Initialize(device, false);
            dlg.ShowDialog(this);
            dlg.Dispose();
		}

		#endregion

		#region UI initialization

		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DeviceRepositoryDialog));
            this._editLocationsButton = new System.Windows.Forms.Button();
            this._locationComboBox = new System.Windows.Forms.ComboBox();
            this._installButton = new System.Windows.Forms.Button();
            this._uninstallButton = new System.Windows.Forms.Button();
            this._locationLabel = new System.Windows.Forms.Label();
            this._installedDeviceDescriptionsLabel = new System.Windows.Forms.Label();
            this._detailsButton = new System.Windows.Forms.Button();
            this._divider2 = new System.Windows.Forms.Label();
            this._closeButton = new System.Windows.Forms.Button();
            this._divider = new System.Windows.Forms.Label();
            this._locationPathLabel = new System.Windows.Forms.Label();
            this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this._progressBar2 = new System.Windows.Forms.ProgressBar();
            this._installDTMButton = new System.Windows.Forms.Button();
            this._btReimport = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._treetableFiles = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _editLocationsButton
            // 
            resources.ApplyResources(this._editLocationsButton, "_editLocationsButton");
            this._editLocationsButton.Name = "_editLocationsButton";
            this._editLocationsButton.Click += new System.EventHandler(this._editLocationsButton_Click);
            // 
            // _locationComboBox
            // 
            resources.ApplyResources(this._locationComboBox, "_locationComboBox");
            this._locationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._locationComboBox.Name = "_locationComboBox";
            this._locationComboBox.SelectedIndexChanged += new System.EventHandler(this.OnLocationComboBoxSelectedIndexChanged);
            // 
            // _installButton
            // 
            resources.ApplyResources(this._installButton, "_installButton");
            this._installButton.Name = "_installButton";
            this._installButton.Click += new System.EventHandler(this.OnInstallButtonClick);
            // 
            // _uninstallButton
            // 
            resources.ApplyResources(this._uninstallButton, "_uninstallButton");
            this._uninstallButton.Name = "_uninstallButton";
            this._uninstallButton.Click += new System.EventHandler(this.OnUninstallButtonClick);
            // 
            // _locationLabel
            // 
            resources.ApplyResources(this._locationLabel, "_locationLabel");
            this._locationLabel.Name = "_locationLabel";
            // 
            // _installedDeviceDescriptionsLabel
            // 
            resources.ApplyResources(this._installedDeviceDescriptionsLabel, "_installedDeviceDescriptionsLabel");
            this._installedDeviceDescriptionsLabel.Name = "_installedDeviceDescriptionsLabel";
            // 
            // _detailsButton
            // 
            resources.ApplyResources(this._detailsButton, "_detailsButton");
            this._detailsButton.Name = "_detailsButton";
            this._detailsButton.Click += new System.EventHandler(this.OnDetailsButtonClick);
            // 
            // _divider2
            // 
            resources.ApplyResources(this._divider2, "_divider2");
            this._divider2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider2.Name = "_divider2";
            // 
            // _closeButton
            // 
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Name = "_closeButton";
            // 
            // _divider
            // 
            resources.ApplyResources(this._divider, "_divider");
            this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider.Name = "_divider";
            // 
            // _locationPathLabel
            // 
            resources.ApplyResources(this._locationPathLabel, "_locationPathLabel");
            this._locationPathLabel.Name = "_locationPathLabel";
            // 
            // _treeTableView
            // 
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.ForceFocusOnClick = false;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._treeTableView.HideSelection = false;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = true;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = true;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.NoSearchStrings = false;
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.ReadOnly = false;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = true;
            this._treeTableView.ShowPlusMinus = true;
            this._treeTableView.ShowRootLines = true;
            this._treeTableView.ToggleOnDblClk = false;
            this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
            this._treeTableView.DoubleClick += new System.EventHandler(this.OnTreeTableViewDoubleClick);
            // 
            // _progressBar
            // 
            resources.ApplyResources(this._progressBar, "_progressBar");
            this._progressBar.Name = "_progressBar";
            // 
            // _progressBar2
            // 
            resources.ApplyResources(this._progressBar2, "_progressBar2");
            this._progressBar2.Name = "_progressBar2";
            // 
            // _installDTMButton
            // 
            resources.ApplyResources(this._installDTMButton, "_installDTMButton");
            this._installDTMButton.Name = "_installDTMButton";
            this._installDTMButton.UseVisualStyleBackColor = true;
            this._installDTMButton.Click += new System.EventHandler(this.OnInstallDTMButtonClick);
            // 
            // _btReimport
            // 
            resources.ApplyResources(this._btReimport, "_btReimport");
            this._btReimport.Name = "_btReimport";
            this._btReimport.UseVisualStyleBackColor = true;
            this._btReimport.Click += new System.EventHandler(this._btReimport_Click);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this._treeTableView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this._treetableFiles);
            // 
            // _treetableFiles
            // 
            resources.ApplyResources(this._treetableFiles, "_treetableFiles");
            this._treetableFiles.BackColor = System.Drawing.SystemColors.Window;
            this._treetableFiles.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treetableFiles.DoNotShrinkColumnsAutomatically = false;
            this._treetableFiles.ForceFocusOnClick = false;
            this._treetableFiles.GridLines = false;
            this._treetableFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._treetableFiles.HideSelection = false;
            this._treetableFiles.ImmediateEdit = false;
            this._treetableFiles.Indent = 20;
            this._treetableFiles.KeepColumnWidthsAdjusted = false;
            this._treetableFiles.Model = null;
            this._treetableFiles.MultiSelect = true;
            this._treetableFiles.Name = "_treetableFiles";
            this._treetableFiles.NoSearchStrings = false;
            this._treetableFiles.OpenEditOnDblClk = false;
            this._treetableFiles.ReadOnly = false;
            this._treetableFiles.Scrollable = true;
            this._treetableFiles.ShowLines = true;
            this._treetableFiles.ShowPlusMinus = true;
            this._treetableFiles.ShowRootLines = true;
            this._treetableFiles.ToggleOnDblClk = false;
            this._treetableFiles.SizeChanged += new System.EventHandler(this._treetableFiles_SizeChanged);
            // 
            // DeviceRepositoryDialog
            // 
            this.AcceptButton = this._closeButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._closeButton;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this._btReimport);
            this.Controls.Add(this._installDTMButton);
            this.Controls.Add(this._progressBar2);
            this.Controls.Add(this._progressBar);
            this.Controls.Add(this._locationPathLabel);
            this.Controls.Add(this._divider);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._divider2);
            this.Controls.Add(this._detailsButton);
            this.Controls.Add(this._locationLabel);
            this.Controls.Add(this._installButton);
            this.Controls.Add(this._uninstallButton);
            this.Controls.Add(this._locationComboBox);
            this.Controls.Add(this._editLocationsButton);
            this.Controls.Add(this._installedDeviceDescriptionsLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceRepositoryDialog";
            this.ShowInTaskbar = false;
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        #region UI events

        /// <summary>
        /// The tree is rebuilt first, so the control states are computed against the new model and
        /// its restored selection.
        /// </summary>
        private void OnLocationComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			RefillTreeTableView();
            UpdateControlStates();
        }


        private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
        {
            // Drop the cached ids so that the next read reflects the new selection.
            _selectedDeviceIds = null;
            UpdateControlStates();
        }


        /// <summary>
        /// Handler of the "Install" button click event.
        /// </summary>
		private void OnInstallButtonClick(object sender, System.EventArgs e)
		{
            // Builds the file filter from the converter factories in the plug-in cache and lets
            // the user pick files. It then imports each file through the matching converter while
            // logging messages per file, and finally adds the new devices to the tree.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = "devdesc.xml";

            SortedList<string, IDeviceDescriptionConverterFactory> factories = new SortedList<string, IDeviceDescriptionConverterFactory>();
            // Each FileFilter holds name|pattern pairs, which are split and regrouped pair by
            // pair. For example, A|*.a|B|*.b yields the keys A|*.a and B|*.b, both mapped to this
            // factory; an odd trailing part is dropped by the integer division. If creating or
            // adding throws, for instance on a key already present, the rest of that factory's
            // pairs are left out, while pairs it already added stay.
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IDeviceDescriptionConverterFactory).FullName))
            {
                try
                {
                    IDeviceDescriptionConverterFactory factory = (IDeviceDescriptionConverterFactory)ComponentManager.Singleton.CreateInstance(guid);
                    Debug.Assert(factory != null);
                    string[] parts = factory.FileFilter.Split('|');
                    for (int n = 0; n < parts.Length / 2; ++n)
                        factories.Add(parts[n * 2] + "|" + parts[n * 2 + 1], factory);
                }
                catch
                {
                }
            }

            // FilterIndex is one-based, and the filter is built in the SortedList's key order, so
            // a key's index plus one selects it. With sorted keys A, B|*.devdesc.xml and C, the
            // default becomes 2. The last key containing devdesc.xml wins, and 1 is used when none
            // does.
            int nDefaultIndex = 1;
            LStringBuilder filter = new LStringBuilder();
            foreach (KeyValuePair<string, IDeviceDescriptionConverterFactory> pair in factories)
            {
                if (pair.Key.Contains("devdesc.xml"))
                {
                    nDefaultIndex = factories.IndexOfKey(pair.Key) + 1;
                }

                filter.Append(pair.Key);
                filter.Append("|");
            }

            dlg.FilterIndex = nDefaultIndex;
            // Trimming removes the separator appended after the last pair.
            dlg.Filter = filter.ToString().Trim('|');
            dlg.Title = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InstallDeviceDescriptionTitle");
            dlg.Multiselect = true;

            // Fixed key under which the dialog's state is restored and, after OK, stored again.
            Guid fileDialogId = new Guid("{E841843B-387A-4658-9C67-D72235315AF8}");
            FileDialogHelper.RestoreState(dlg, fileDialogId);
            if (dlg.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
            {
                FileDialogHelper.StoreState(dlg, fileDialogId);

                // Maps the chosen filter back to its factory. This relies on the filter text and
                // Values sharing the SortedList's order.
                IDeviceDescriptionConverterFactory factory = factories.Values[dlg.FilterIndex - 1];
                Debug.Assert(factory != null);

                IDeviceDescriptionConverter converter = factory.Create();
                IDeviceDescriptionConverter2 converter2 = converter as IDeviceDescriptionConverter2;
                // Show the message pane and drop the messages of any earlier run.
                splitContainer1.Panel2Collapsed = false;
                DeviceInstallModel.Instance.Clear();

                LList<IDeviceIdentification> deviceIds = new LList<IDeviceIdentification>();
                // With no converter, nothing is imported and deviceIds stays empty, so neither the
                // cache save nor the navigator refill happens.
                if (converter != null)
                {

                    try
                    {
                        // Refresh paints the wait cursor and progress bars before the long
                        // synchronous loop begins.
                        Cursor = Cursors.WaitCursor;
                        _progressBar.Visible = true;
                        _progressBar.Value = 0;
                        _progressBar.Minimum = 0;
                        // Two steps per file: one after the converter's import and one after its
                        // descriptions are processed. For 3 files, the maximum is 6.
                        _progressBar.Maximum = 2 * dlg.FileNames.Length;
                        _progressBar2.Visible = true;
                        this.Refresh();

                        // Processed first in, first out. Files named as additional files by
                        // imported descriptions are appended and handled after the ones already
                        // waiting.
                        LList<string> importFilesQueue = new LList<string>();
                        importFilesQueue.AddRange(dlg.FileNames);

                        while (importFilesQueue.Count > 0)
                        {
                            string fileName = importFilesQueue[0];
                            importFilesQueue.RemoveAt(0);

                            Stream stream = null;
                            // Each file gets a root entry in the message tree before it is opened,
                            // so it is listed even if opening fails.
                            DeviceInstallModel.Instance.AddNode(null, fileName, string.Empty, DeviceDescriptionMessageSeverity.Info);
                            _treetableFiles.Update();
                            _treetableFiles.FitToControl(false, false);
                            try
                            {
                                stream = File.OpenRead(fileName);

                                // Files whose lower-cased name ends with devdesc.xml go through
                                // the native converter. Any other file switches back to a fresh
                                // converter from the current factory when the native one is
                                // active. converter2 is reassigned together with converter, so the
                                // two always refer to the same object.
                                if (fileName.ToLowerInvariant().EndsWith("devdesc.xml"))
                                {
                                    if (!(converter is NativeDeviceDescriptionConverter))
                                    {
                                        converter = new NativeDeviceDescriptionConverter();
                                        converter2 = converter as IDeviceDescriptionConverter2;
                                    }
                                }
                                else
                                {
                                    if (converter is NativeDeviceDescriptionConverter)
                                    {
                                        converter = factory.Create();
                                        converter2 = converter as IDeviceDescriptionConverter2;
                                    }
                                }

                                // Converters implementing IDeviceDescriptionConverter2 receive
                                // NotificationHandler as a callback, which shows each notification
                                // as a warning.
                                if (converter2 != null)
                                    converter2.Import(stream, fileName, NotificationHandler);
                                else
                                    converter.Import(stream, fileName);

                                // Grows the bar by two steps when files queued later would overrun
                                // it. With 3 files the maximum is 6; a fourth, queued file finds
                                // Value at 6, raises the maximum to 8 and ends at 8.
                                if (_progressBar.Maximum <= _progressBar.Value)
                                    _progressBar.Maximum += 2;
                                _progressBar.Value += 1;
                                // The second bar counts the descriptions produced by this file.
                                _progressBar2.Value = 0;
                                _progressBar2.Minimum = 0;
                                _progressBar2.Maximum = converter.DeviceDescriptionCount;

                                for (int n = 0; n < converter.DeviceDescriptionCount; ++n)
                                {
                                    ChunkedMemoryStream destStream = new ChunkedMemoryStream();
                                    converter.GetDeviceDescription(n, destStream);
                                    // An empty result means this description was not produced. The
                                    // converter's pending messages are logged under the last root
                                    // entry and cleared, and the description is skipped.
                                    if (destStream.Length == 0)
                                    {
                                        if (converter is IDeviceDescriptionConverterMessages)
                                        {
                                            foreach (ConverterMessage message in (converter as IDeviceDescriptionConverterMessages).Messages)
                                            {
                                                DeviceInstallModel.Instance.AddNode(DeviceInstallModel.Instance.LastRootNode, message.Message, message.Tooltip, message.Severity);
                                            }
                                            (converter as IDeviceDescriptionConverterMessages).Messages.Clear();
                                        }
                                        continue;
                                    }

                                    // Only the bytes written, up to the stream position, are
                                    // copied into the stream passed to the import.
                                    ChunkedMemoryStream deviceDescriptionStream = new ChunkedMemoryStream(destStream.ToArray(), 0, (int)destStream.Position);
                                    (Common.Repository as DeviceRepository).ConverterFactoryGuid = ((TypeGuidAttribute)factory.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
                                    IDeviceIdentification deviceId = Common.Repository.ImportDevice(deviceDescriptionStream, this.SelectedSource, fileName);


                                    // Adds additional files to queue which are requested in the devdesc.xml file
                                    foreach (KeyValuePair<string, Guid> kv in DeviceDescriptionFile.AdditionalFiles)
                                    {
                                        // Relative names are resolved against the folder of the
                                        // current file. For C:\Dev\a.xml and an entry
                                        // b.devdesc.xml, C:\Dev\b.devdesc.xml is queued.
                                        importFilesQueue.Add(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileName), kv.Key));
                                        Guid converterFactoryGuid = kv.Value;

                                        // .devdesc.xml files which do not define the converter use the NativeDeviceDescriptorConverter
                                        // so we have to use this Guid instead of Guid.Empty
                                        if (converterFactoryGuid == Guid.Empty)
                                            converterFactoryGuid = ((TypeGuidAttribute)typeof(NativeDeviceDescriptionConverterFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;

                                        // Switches to the factory whose type Guid matches the
                                        // requested one, unless it is the factory just recorded on
                                        // the repository. The new converter also serves the rest
                                        // of this description loop and the later files.
                                        foreach (IDeviceDescriptionConverterFactory factory2 in factories.Values)
                                        {
                                            Guid currentFactoryGuid = ((TypeGuidAttribute)factory2.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
                                            if (currentFactoryGuid != (Common.Repository as DeviceRepository).ConverterFactoryGuid && converterFactoryGuid == currentFactoryGuid)
                                            {
                                                factory = factory2;
                                                converter = factory.Create();
                                                converter2 = converter as IDeviceDescriptionConverter2;
                                            }
                                        }
                                    }

                                    destStream.Close();
                                    // A null id from ImportDevice is not collected, so it neither
                                    // selects any node nor counts toward the cache save.
                                    if (deviceId != null)
                                        deviceIds.Add(deviceId);

                                    _progressBar2.Value += 1;

                                    // Messages are flushed after each description and then
                                    // cleared, so none is logged twice.
                                    if (converter is IDeviceDescriptionConverterMessages)
                                    {
                                        foreach (ConverterMessage message in (converter as IDeviceDescriptionConverterMessages).Messages)
                                        {
                                            DeviceInstallModel.Instance.AddNode(DeviceInstallModel.Instance.LastRootNode, message.Message, message.Tooltip, message.Severity);
                                        }
                                        (converter as IDeviceDescriptionConverterMessages).Messages.Clear();
                                    }

                                }

                                // A file that yields no descriptions never enters the loop above,
                                // so its messages are flushed here.
                                if(converter.DeviceDescriptionCount == 0 && converter is IDeviceDescriptionConverterMessages)
                                {
                                    foreach (ConverterMessage message in (converter as IDeviceDescriptionConverterMessages).Messages)
                                    {
                                        DeviceInstallModel.Instance.AddNode(DeviceInstallModel.Instance.LastRootNode, message.Message, message.Tooltip, message.Severity);
                                    }
                                    (converter as IDeviceDescriptionConverterMessages).Messages.Clear();
                                }

                                // Second step for this file. It is not reached after an exception,
                                // so the bar may end short of its maximum.
                                _progressBar.Value += 1;
                            }
                            catch (Exception ex)
                            {
                                // A failure in any step for this file is logged as an error root
                                // entry naming the file and the exception message. The loop then
                                // moves on to the next queued file.
                                string message = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CannotImportDeviceDescription");
                                DeviceInstallModel.Instance.AddNode(null, String.Format(message, fileName, ex.Message), string.Empty, DeviceDescriptionMessageSeverity.Error);
                            }
                            finally
                            {
                                // The source stream is closed whether or not the import succeeded.
                                if (stream != null)
                                    stream.Close();
                            }
                        }
                    }
                    finally
                    {
                        // The progress bars and cursor are reset even if something outside the
                        // per-file handler throws.
                        _progressBar.Visible = false;
                        _progressBar2.Visible = false;
                        Cursor = Cursors.Default;
                    }

                    // Expand and fit the message tree so every file's messages are visible.
                    _treetableFiles.ExpandAll();
                    _treetableFiles.FitToControl(false, false);
                    _treetableFiles.Update();

                    // New devices are added into the existing model rather than rebuilding it, and
                    // then selected.
                    if (deviceIds.Count > 0)
                    {
                        try
                        {
                            Cursor = Cursors.WaitCursor;
                            _treeTableView.BeginUpdate();
                            _treeTableView.DeselectAll();
                            // Selecting nodes raises selection events; the flag keeps
                            // UpdateControlStates from running once per node.
                            _bDontUpdateControlStates = true;

                            LList<TreeTableViewNode> addedViewNodes = new LList<TreeTableViewNode>();
                            foreach (IDeviceIdentification deviceId in deviceIds)
                                this.AddDeviceViewNodes(deviceId, addedViewNodes);

                            // The expansion state is saved before the new nodes are selected and
                            // focused, and restored afterwards. The model is then resorted with
                            // the new devices in place.
                            _treeTableView.StoreExpandedNodes();
                            foreach (TreeTableViewNode viewNode in addedViewNodes)
                            {
                                viewNode.Selected = true;
                                viewNode.Focus();
                            }
                            _treeTableView.RestoreExpandedNodes();

                            (_treeTableView.Model as DeviceRepositoryModel).Sort();
                        }
                        finally
                        {
                            _bDontUpdateControlStates = false;
                            _treeTableView.EndUpdate();
                            _treeTableView.Focus();
                            Cursor = Cursors.Default;
                        }
                    }
                }

                // CleanUp is called on the converter that is current when the queue ends, and only
                // if it implements IDeviceDescriptionConverter2.
                if (converter2 != null)
                    converter2.CleanUp();

                // The cache is written and navigator views are refilled only when at least one
                // device was imported.
                if (deviceIds.Count > 0)
                {
                    (Common.Repository as DeviceRepository).SaveDeviceCache();
                    RefillNavigator();
                }
            }

            // Runs on every path, including a cancelled file dialog.
            UpdateControlStates();
		}

        /// <summary>
        /// Callback handed to IDeviceDescriptionConverter2.Import during an install.
        /// </summary>
        private void NotificationHandler(object sender, DeviceConverterNotificationEventArgs e)
        {
            string message = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportDeviceDescriptionNotification");
            // The resource text is formatted with the file name as argument 0 and the notification
            // message as argument 1.
            string text = String.Format(message, e.FileName, e.Message);
            SystemInstances.Engine.MessageService.Warning(text);
        }


		/// <summary>
		/// Handler of the "Remove" button click event.
		/// </summary>
		private void OnUninstallButtonClick(object sender, System.EventArgs e)
		{
			try
			{
                _treeTableView.BeginUpdate();
                Cursor = Cursors.WaitCursor;

                // Snapshot of the cached ids, taken before any removal changes the tree.
                IDeviceIdentification[] selectedDeviceIds = this.SelectedDeviceIds;
                Debug.Assert(selectedDeviceIds != null);
                // Asks with singular or plural text. A refusal returns from inside the try: the
                // finally still restores the UI, but the cache is not saved and the navigator is
                // not refilled.
                if (SystemInstances.Engine.MessageService.Prompt(selectedDeviceIds.Length == 1 ? Strings.PromptDeleteDevice : Strings.PromptDeleteDevices, PromptChoice.YesNo, PromptResult.Yes) != PromptResult.Yes)
                    return;

                _progressBar.Visible = true;
                _progressBar.Value = 0;
                _progressBar.Minimum = 0;
                _progressBar.Maximum = selectedDeviceIds.Length;

				foreach (IDeviceIdentification deviceId in selectedDeviceIds)
				{
					try
					{
                        // RemoveDevices reports every id it removed, which may be more than the
                        // one requested. Each of them is dropped from the model, so the tree
                        // matches the repository.
                        LList<IDeviceIdentification> removedDeviceIds = new LList<IDeviceIdentification>();
                        (Common.Repository as DeviceRepository).RemoveDevices(deviceId, this.SelectedSource, removedDeviceIds);
                        foreach (IDeviceIdentification removedDeviceId in removedDeviceIds)
                            (_treeTableView.Model as DeviceRepositoryModel).RemoveDeviceNodes(removedDeviceId);
                    }
					catch (Exception ex)
					{
                        // A failure on one device is reported, and the loop continues with the
                        // rest.
                        SystemInstances.Engine.MessageService.Error(ex.Message);
					}
					_progressBar.Value += 1;
				}
			}
			finally
			{
				// The UI is restored on every exit path, including the early return after a
				// refused prompt.
				Cursor = Cursors.Default;
                _treeTableView.EndUpdate();
				_progressBar.Visible = false;
			}

            (Common.Repository as DeviceRepository).SaveDeviceCache(); RefillNavigator();
		}


        /// <summary>
        /// Refills every open view that implements INavigatorControl. With no frame or no views, it
        /// does nothing.
        /// </summary>
        private void RefillNavigator()
        {
            // Refill views
            if (SystemInstances.Engine.Frame != null)
            {
                IView[] views = SystemInstances.Engine.Frame.GetViews();
                if (views != null)
                {
                    foreach (IView view in views)
                        if (view is INavigatorControl)
                            (view as INavigatorControl).Refill();
                }
            }
        }


        /// <summary>
        /// Handler of the "Details" button click event.
        /// </summary>
		private void OnDetailsButtonClick(object sender, System.EventArgs e)
		{
			// DisplayDetails ignores any selection other than exactly one device.
			DisplayDetails();
		}


        /// <summary>
        /// Handler of the treetable view double click event.
        /// </summary>
		private void OnTreeTableViewDoubleClick(object sender, System.EventArgs e)
		{
			DisplayDetails();
        }


        private void OnInstallDTMButtonClick(object sender, EventArgs e)
        {
            // The button is visible only when the integration exists, so null is not expected
            // here.
            IFdtIntegration fdtIntegration = GetFdtIntegration();
            Debug.Assert(fdtIntegration != null);

            // A null result means there is nothing to add. Otherwise the new ids are added into
            // the existing model and selected, as after a file install.
            IDeviceIdentification[] ids = fdtIntegration.SelectAndInstallDtms(this);
            if (ids != null)
            {
                try
                {
                    // The finally block saves the cache and refills navigator views even when
                    // adding the nodes throws, and only then clears the flag and ends the update.
                    Cursor = Cursors.WaitCursor;
                    _treeTableView.BeginUpdate();
                    _treeTableView.DeselectAll();
                    _bDontUpdateControlStates = true;

                    LList<TreeTableViewNode> addedViewNodes = new LList<TreeTableViewNode>();
                    foreach (IDeviceIdentification deviceId in ids)
                        this.AddDeviceViewNodes(deviceId, addedViewNodes);

                    _treeTableView.StoreExpandedNodes();
                    // Everything is expanded between saving and restoring the expansion state. The
                    // new nodes are selected and focused in that expanded tree, and then the saved
                    // state is put back.
                    _treeTableView.ExpandAll();
                    foreach (TreeTableViewNode viewNode in addedViewNodes)
                    {
                        viewNode.Selected = true;
                        viewNode.Focus();
                    }
                    _treeTableView.RestoreExpandedNodes();

                    (_treeTableView.Model as DeviceRepositoryModel).Sort();
                }
                finally
                {
                    (Common.Repository as DeviceRepository).SaveDeviceCache(); RefillNavigator();
                    _bDontUpdateControlStates = false;
                    _treeTableView.EndUpdate();
                    _treeTableView.Focus();
                    Cursor = Cursors.Default;
                }
            }
        }

        private static IFdtIntegration GetFdtIntegration()
        {
            try
            {
                // Any exception from the lookup yields null.
                return (IFdtIntegration)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFdtIntegration).FullName);
            }
            catch // if FDT integration is not present, there is no instance
            {
                return null;
            }
        }

        #endregion

        private void _btReimport_Click(object sender, EventArgs e)
        {
            // Opens and clears the message pane, then lets the repository reimport every file
            // while writing into the message tree.
            Cursor = Cursors.WaitCursor;
            splitContainer1.Panel2Collapsed = false;
            DeviceInstallModel.Instance.Clear();

            (Common.Repository as DeviceRepository).ReImportDeviceRepository(_treetableFiles); // All Files are again newly imported here.

            Cursor = Cursors.Default;
            // The advice is read again after the reimport. RefillTreeTableView then rebuilds the
            // device tree from the reimported data.
            this._btReimport.Visible = ((DeviceRepository)Common.Repository).ReimportDevicesAdvised;
            RefillTreeTableView();
            _treetableFiles.ExpandAll();
            _treetableFiles.FitToControl(false, false);
            _treetableFiles.Update();


            RefillNavigator();
        }

        private void _editLocationsButton_Click(object sender, EventArgs e)
        {
            // After the locations dialog closes, the combo box is rebuilt with the previous choice
            // reselected, and the repository's device cache is initialized again.
            EditRepositoryLocationsDialog dlg = new EditRepositoryLocationsDialog();
            dlg.ShowDialog();
            dlg.Dispose();
            RefillSources();
            (Common.Repository as DeviceRepository).InitializeDeviceCache();
        }

        #region Installation messages
        
        /// <summary>
        /// For Internal use only!!! Add Message!
        /// </summary>
        /// <param name="severity">severity of the message</param>
        /// <param name="stMessage">message text</param>
        /// <param name="stTooltip">tooltip text</param>
        public void AddMessage(DeviceDescriptionMessageSeverity severity, string stMessage, string stTooltip)
        {
            // Appends a message under LastRootNode of the shared install model, the same parent
            // the install loop uses for converter messages. It shows only once the message pane is
            // opened.
            DeviceInstallModel.Instance.AddNode(DeviceInstallModel.Instance.LastRootNode, stMessage, stTooltip, severity);

        }
        #endregion

        private void _treetableFiles_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the message tree's columns fitted whenever the pane is resized.
            _treetableFiles.FitToControl(false, false);
        }
    }
}
