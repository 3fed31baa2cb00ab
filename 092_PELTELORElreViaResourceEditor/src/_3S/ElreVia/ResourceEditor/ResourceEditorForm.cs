/*
 * A modal Windows Forms dialog that edits a resource object's communication path (a gateway and a
 * device address) and its target configuration. SetObject stores the project handle and object
 * guid, and Reload then reads the resource object. Reload selects the matching target
 * configuration, builds a NetworkModel tree, marks the stored device as active, and subscribes to
 * the model's active-path events. Every edit goes through GetObjectToModify, which caches a
 * modifiable meta object in _metaObject. Save hands that cached object to the object manager with
 * the commit flag and then drops the cache. A timer polls the online state of the model, and
 * network scans run asynchronously, adding devices through DeviceCallback.
 */
using System;
using System.Security.Permissions;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ResourceObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ResourceEditor
{
	#region Class ResourceEditorForm
	public class ResourceEditorForm : System.Windows.Forms.Form, IEditor, IModalEditorView
	{
		#region Constructor and Dispose
		/// <summary>
		/// These are indices for GetNetworkImage, which returns the image at that position in
		/// _networkImageList, so they depend on the order of images in the resource image stream.
		/// </summary>
		internal readonly static int IMAGE_DEVICE_DONTKNOW   = 0;
		internal readonly static int IMAGE_DEVICE_OFFLINE    = 1;
		internal readonly static int IMAGE_DEVICE_ONLINE     = 2;
		internal readonly static int IMAGE_GATEWAY_DONTKNOW  = 3;
		internal readonly static int IMAGE_GATEWAY_OFFLINE   = 4;
		internal readonly static int IMAGE_GATEWAY_ONLINE    = 5;

		private int _nProjectHandle;
		private Guid _objectGuid;
		/// <summary>
		/// This field caches whichever meta object was fetched last, either the read copy or the
		/// modifiable copy, and SetObject, Reload and Save reset it to null.
		/// </summary>
		private IMetaObject _metaObject;
		private NetworkModel _networkModel;
		/// <summary>
		/// This flag is true only while Reload runs, so that targetConfigurationChanged does not
		/// write back the TargetId that Reload is merely displaying.
		/// </summary>
		private bool _bDuringReload;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _applyButton;
		private PELTELOR.ElreVia.Controls.Controls.TabControl _tabControl;
		private PELTELOR.ElreVia.Controls.Controls.TabPage _communicationTabPage;
		private PELTELOR.ElreVia.Controls.Controls.TabPage _targetTabPage;
		private System.Windows.Forms.Label _networkPathLabel;
		private System.Windows.Forms.Panel _networkPathPanel;
		private System.Windows.Forms.Button _setActivePathButton;
		private System.Windows.Forms.Button _editPathButton;
		private System.Windows.Forms.Button _deletePathButton;
		private System.Windows.Forms.Button _scanNetworkButton;
		private System.Windows.Forms.Label _errorTextLabel;
		private System.Windows.Forms.Label _errorIconLabel;
		private System.Windows.Forms.Panel _targetConfigurationPanel;
		private System.Windows.Forms.Button _loadFromControllerButton;
		private System.Windows.Forms.Button _targetConfigurationInfoButton;
		private System.Windows.Forms.Button _addGatewayButton;
		private System.Windows.Forms.RichTextBox _networkPathRichTextBox;
		private Font _boldFont;
		private System.Windows.Forms.Splitter _networkPathSplitter;
		private PELTELOR.ElreVia.Controls.Controls.AutoCompleteComboBox _networkPathComboBox;
		private System.Windows.Forms.ImageList _networkImageList;
		private System.Windows.Forms.CheckBox _promptNetworkPathAtLoginCheckBox;
		private System.Windows.Forms.Button _addDeviceButton;
		private System.Windows.Forms.Timer _updateTimer;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _networkPathTreeTableView;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;
		private System.Windows.Forms.ComboBox _cbTargetFileSelection;
		private System.Windows.Forms.Label _labelConfiguration;
		private System.ComponentModel.IContainer components;
		private GatewayUpdateItemList _gatewayUpdateItemList = new GatewayUpdateItemList();


		/// <summary>
		/// Combo index 0 is the None entry and index k holds list[k-1]; Reload and
		/// targetConfigurationChanged both rely on this offset. The model must be assigned before
		/// SelectedIndex is set to 0, because that fires targetConfigurationChanged, which clears
		/// the model; ObjectGuid is still empty at that point, so nothing is written.
		/// </summary>
		public ResourceEditorForm()
		{
			InitializeComponent();
			_treeTableView.Model = new TargetSettingsEditorModel();
			ITargetSettingsList list = SystemInstances.TargetSettingsMgr.Settings;
			// insert a None at the first position of the target configurations
			string stNone = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoneConfiguration");
			_cbTargetFileSelection.Items.Add(stNone);
			_cbTargetFileSelection.SelectedIndex = 0;
			// insert the Targetsettings from the TargetSettingsMgr
			foreach (ITargetSettings settings in list)
			{
				_cbTargetFileSelection.Items.Add(settings.Name);

			}
		}

		/// <summary>
		/// This only enables or disables the target configuration chooser and its label.
		/// </summary>
		public void Initialize(bool bEditableTarget)
		{
			_labelConfiguration.Enabled = bEditableTarget;
			_cbTargetFileSelection.Enabled = bEditableTarget;
		}

		internal System.Drawing.Image GetNetworkImage(int nImageIndex)
		{
			return _networkImageList.Images[nImageIndex];
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion
		#region Events
		/// <summary>
		/// An empty saved size means no size was stored, so the designer size is kept. A saved tab
		/// index outside the page range falls back to 0; for example, 5 with two pages selects the
		/// first page.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			try
			{
				Cursor = System.Windows.Forms.Cursors.WaitCursor;
				Size size		= UIOptionsHelper.ResourceEditorSize;
				int nActiveTab	= UIOptionsHelper.ResourceEditorActiveTab;
				if (size != Size.Empty)
				{
					Size = size;
					CenterToParent();
				}
				if (nActiveTab >= 0 && nActiveTab < _tabControl.TabPages.Count)
				{
					_tabControl.SelectedIndex = nActiveTab;
				}
				else
				{
					_tabControl.SelectedIndex = 0;
				}
			}
			finally
			{
				Cursor = System.Windows.Forms.Cursors.Default;
			}
		}

		/// <summary>
		/// Size and tab are stored here so that OnLoad can restore them the next time the dialog
		/// opens.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			UIOptionsHelper.ResourceEditorSize = Size;
			UIOptionsHelper.ResourceEditorActiveTab = _tabControl.SelectedIndex;
			base.OnClosing (e);
		}

		/// <summary>
		/// The timer is stopped and unhooked so that no tick reaches _networkModel after the form
		/// has closed.
		/// </summary>
		protected override void OnClosed (EventArgs e)
		{
			_updateTimer.Stop();
			_updateTimer.Tick-=new EventHandler(_updateTimer_Tick);
			_updateTimer=null;
			base.OnClosed (e);
		}
		#endregion
		#region Control Handlers
		/// <summary>
		/// MultiSelect is false, so the getter returns the single selected node, or null. The
		/// setter ignores null, which leaves the current selection unchanged, and otherwise scrolls
		/// the node into view before selecting it.
		/// </summary>
		private NetworkNode SelectedNetworkNode
		{
			get
			{
				if (_networkPathTreeTableView.SelectedNodes.Count > 0)
				{
					return (NetworkNode)_networkPathTreeTableView.GetModelNode(_networkPathTreeTableView.SelectedNodes[0]);
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					TreeTableViewNode viewNode = _networkPathTreeTableView.GetViewNode(value);
					viewNode.EnsureVisible(0);
					viewNode.Selected = true;
				}
			}
		}

		/// <summary>
		/// This rebuilds the read-only details pane as bold "key:" lines, each followed by its
		/// value, from the node's property table. When nothing is selected, the pane is emptied but
		/// the path combo keeps its old text.
		/// </summary>
		private void UpdateControlStates()
		{
			_networkPathRichTextBox.Clear();
			NetworkNode network = SelectedNetworkNode;
			if (network != null)
			{
				// The rich text box keeps the selection font itself (Mono copies none), so the bold
				// font lives as long as the form.
				Font boldFont = _boldFont ?? (_boldFont = new Font(this.Font, FontStyle.Bold));
				{
					IDictionary propertyTable = new Hashtable();
					network.FillPropertyTable(propertyTable);
					foreach (DictionaryEntry property in propertyTable)
					{
						_networkPathRichTextBox.SelectionFont = boldFont;
						_networkPathRichTextBox.SelectedText = property.Key + ":\n";
						_networkPathRichTextBox.SelectionFont = this.Font;
						_networkPathRichTextBox.SelectedText = property.Value + "\n\n";
					}
				}
				_networkPathComboBox.Text = _networkModel.GetNetworkPath(network);
			}
			_editPathButton.Enabled	= (network != null);
			_deletePathButton.Enabled	= (network != null);
			_addDeviceButton.Enabled	= (network != null);

			// Only a device can become the active path, and only a gateway that is not already
			// scanning can start a scan.
			_setActivePathButton.Enabled = network is DeviceNetworkNode;
			if (network is GatewayNetworkNode)
				_scanNetworkButton.Enabled = !(network as GatewayNetworkNode).NetworkScanInProgress;
			else
				_scanNetworkButton.Enabled = false;

		}

		#endregion
		#region InitializeComponent
		/// <summary>
		/// The timer is enabled here without an Interval, so it ticks at the Timer default even
		/// before Reload creates _networkModel; _updateTimer_Tick checks for null for that reason.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof (ResourceEditorForm));
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._applyButton = new System.Windows.Forms.Button();
			this._tabControl = new PELTELOR.ElreVia.Controls.Controls.TabControl();
			this._communicationTabPage = new PELTELOR.ElreVia.Controls.Controls.TabPage();
			this._promptNetworkPathAtLoginCheckBox = new System.Windows.Forms.CheckBox();
			this._networkPathComboBox = new PELTELOR.ElreVia.Controls.Controls.AutoCompleteComboBox();
			this._addDeviceButton = new System.Windows.Forms.Button();
			this._scanNetworkButton = new System.Windows.Forms.Button();
			this._deletePathButton = new System.Windows.Forms.Button();
			this._editPathButton = new System.Windows.Forms.Button();
			this._addGatewayButton = new System.Windows.Forms.Button();
			this._setActivePathButton = new System.Windows.Forms.Button();
			this._networkPathPanel = new System.Windows.Forms.Panel();
			this._networkPathTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._networkPathSplitter = new System.Windows.Forms.Splitter();
			this._networkPathRichTextBox = new System.Windows.Forms.RichTextBox();
			this._networkPathLabel = new System.Windows.Forms.Label();
			this._targetTabPage = new PELTELOR.ElreVia.Controls.Controls.TabPage();
			this._targetConfigurationInfoButton = new System.Windows.Forms.Button();
			this._loadFromControllerButton = new System.Windows.Forms.Button();
			this._targetConfigurationPanel = new System.Windows.Forms.Panel();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._networkImageList = new System.Windows.Forms.ImageList(this.components);
			this._errorTextLabel = new System.Windows.Forms.Label();
			this._errorIconLabel = new System.Windows.Forms.Label();
			this._updateTimer = new System.Windows.Forms.Timer(this.components);
			this._cbTargetFileSelection = new System.Windows.Forms.ComboBox();
			this._labelConfiguration = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this._tabControl)).BeginInit();
			this._tabControl.SuspendLayout();
			this._communicationTabPage.SuspendLayout();
			this._networkPathPanel.SuspendLayout();
			this._targetTabPage.SuspendLayout();
			this._targetConfigurationPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _okButton
			// 
			this._okButton.AccessibleDescription = resources.GetString("_okButton.AccessibleDescription");
			this._okButton.AccessibleName = resources.GetString("_okButton.AccessibleName");
			this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_okButton.Anchor")));
			this._okButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_okButton.BackgroundImage")));
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_okButton.Dock")));
			this._okButton.Enabled = ((bool)(resources.GetObject("_okButton.Enabled")));
			this._okButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_okButton.FlatStyle")));
			this._okButton.Font = ((System.Drawing.Font)(resources.GetObject("_okButton.Font")));
			this._okButton.Image = ((System.Drawing.Image)(resources.GetObject("_okButton.Image")));
			this._okButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_okButton.ImageAlign")));
			this._okButton.ImageIndex = ((int)(resources.GetObject("_okButton.ImageIndex")));
			this._okButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_okButton.ImeMode")));
			this._okButton.Location = ((System.Drawing.Point)(resources.GetObject("_okButton.Location")));
			this._okButton.Name = "_okButton";
			this._okButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_okButton.RightToLeft")));
			this._okButton.Size = ((System.Drawing.Size)(resources.GetObject("_okButton.Size")));
			this._okButton.TabIndex = ((int)(resources.GetObject("_okButton.TabIndex")));
			this._okButton.Text = resources.GetString("_okButton.Text");
			this._okButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_okButton.TextAlign")));
			this._okButton.Visible = ((bool)(resources.GetObject("_okButton.Visible")));
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// _cancelButton
			// 
			this._cancelButton.AccessibleDescription = resources.GetString("_cancelButton.AccessibleDescription");
			this._cancelButton.AccessibleName = resources.GetString("_cancelButton.AccessibleName");
			this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_cancelButton.Anchor")));
			this._cancelButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_cancelButton.BackgroundImage")));
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_cancelButton.Dock")));
			this._cancelButton.Enabled = ((bool)(resources.GetObject("_cancelButton.Enabled")));
			this._cancelButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_cancelButton.FlatStyle")));
			this._cancelButton.Font = ((System.Drawing.Font)(resources.GetObject("_cancelButton.Font")));
			this._cancelButton.Image = ((System.Drawing.Image)(resources.GetObject("_cancelButton.Image")));
			this._cancelButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_cancelButton.ImageAlign")));
			this._cancelButton.ImageIndex = ((int)(resources.GetObject("_cancelButton.ImageIndex")));
			this._cancelButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_cancelButton.ImeMode")));
			this._cancelButton.Location = ((System.Drawing.Point)(resources.GetObject("_cancelButton.Location")));
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_cancelButton.RightToLeft")));
			this._cancelButton.Size = ((System.Drawing.Size)(resources.GetObject("_cancelButton.Size")));
			this._cancelButton.TabIndex = ((int)(resources.GetObject("_cancelButton.TabIndex")));
			this._cancelButton.Text = resources.GetString("_cancelButton.Text");
			this._cancelButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_cancelButton.TextAlign")));
			this._cancelButton.Visible = ((bool)(resources.GetObject("_cancelButton.Visible")));
			this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
			// 
			// _applyButton
			// 
			this._applyButton.AccessibleDescription = resources.GetString("_applyButton.AccessibleDescription");
			this._applyButton.AccessibleName = resources.GetString("_applyButton.AccessibleName");
			this._applyButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_applyButton.Anchor")));
			this._applyButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_applyButton.BackgroundImage")));
			this._applyButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_applyButton.Dock")));
			this._applyButton.Enabled = ((bool)(resources.GetObject("_applyButton.Enabled")));
			this._applyButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_applyButton.FlatStyle")));
			this._applyButton.Font = ((System.Drawing.Font)(resources.GetObject("_applyButton.Font")));
			this._applyButton.Image = ((System.Drawing.Image)(resources.GetObject("_applyButton.Image")));
			this._applyButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_applyButton.ImageAlign")));
			this._applyButton.ImageIndex = ((int)(resources.GetObject("_applyButton.ImageIndex")));
			this._applyButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_applyButton.ImeMode")));
			this._applyButton.Location = ((System.Drawing.Point)(resources.GetObject("_applyButton.Location")));
			this._applyButton.Name = "_applyButton";
			this._applyButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_applyButton.RightToLeft")));
			this._applyButton.Size = ((System.Drawing.Size)(resources.GetObject("_applyButton.Size")));
			this._applyButton.TabIndex = ((int)(resources.GetObject("_applyButton.TabIndex")));
			this._applyButton.Text = resources.GetString("_applyButton.Text");
			this._applyButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_applyButton.TextAlign")));
			this._applyButton.Visible = ((bool)(resources.GetObject("_applyButton.Visible")));
			this._applyButton.Click += new System.EventHandler(this._applyButton_Click);
			// 
			// _tabControl
			// 
			this._tabControl.AccessibleDescription = resources.GetString("_tabControl.AccessibleDescription");
			this._tabControl.AccessibleName = resources.GetString("_tabControl.AccessibleName");
			this._tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_tabControl.Anchor")));
			this._tabControl.AutoScroll = ((bool)(resources.GetObject("_tabControl.AutoScroll")));
			this._tabControl.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_tabControl.AutoScrollMargin")));
			this._tabControl.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_tabControl.AutoScrollMinSize")));
			this._tabControl.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_tabControl.BackgroundImage")));
			this._tabControl.BoldSelectedPage = true;
			this._tabControl.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_tabControl.Dock")));
			this._tabControl.Enabled = ((bool)(resources.GetObject("_tabControl.Enabled")));
			this._tabControl.Font = ((System.Drawing.Font)(resources.GetObject("_tabControl.Font")));
			this._tabControl.IDEPixelArea = true;
			this._tabControl.IDEPixelBorder = true;
			this._tabControl.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_tabControl.ImeMode")));
			this._tabControl.Location = ((System.Drawing.Point)(resources.GetObject("_tabControl.Location")));
			this._tabControl.Name = "_tabControl";
			this._tabControl.PositionTop = true;
			this._tabControl.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_tabControl.RightToLeft")));
			this._tabControl.SelectedIndex = 0;
			this._tabControl.SelectedTab = this._communicationTabPage;
			this._tabControl.Size = ((System.Drawing.Size)(resources.GetObject("_tabControl.Size")));
			this._tabControl.TabIndex = ((int)(resources.GetObject("_tabControl.TabIndex")));
			this._tabControl.TabPages.AddRange(new PELTELOR.ElreVia.Controls.Controls.TabPage[] {
																							   this._communicationTabPage,
																							   this._targetTabPage});
			this._tabControl.Text = resources.GetString("_tabControl.Text");
			this._tabControl.Visible = ((bool)(resources.GetObject("_tabControl.Visible")));
			this._tabControl.SelectionChanged += new System.EventHandler(this._tabControl_SelectionChanged);
			// 
			// _communicationTabPage
			// 
			this._communicationTabPage.AccessibleDescription = resources.GetString("_communicationTabPage.AccessibleDescription");
			this._communicationTabPage.AccessibleName = resources.GetString("_communicationTabPage.AccessibleName");
			this._communicationTabPage.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_communicationTabPage.Anchor")));
			this._communicationTabPage.AutoScroll = ((bool)(resources.GetObject("_communicationTabPage.AutoScroll")));
			this._communicationTabPage.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_communicationTabPage.AutoScrollMargin")));
			this._communicationTabPage.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_communicationTabPage.AutoScrollMinSize")));
			this._communicationTabPage.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_communicationTabPage.BackgroundImage")));
			this._communicationTabPage.Controls.Add(this._promptNetworkPathAtLoginCheckBox);
			this._communicationTabPage.Controls.Add(this._networkPathComboBox);
			this._communicationTabPage.Controls.Add(this._addDeviceButton);
			this._communicationTabPage.Controls.Add(this._scanNetworkButton);
			this._communicationTabPage.Controls.Add(this._deletePathButton);
			this._communicationTabPage.Controls.Add(this._editPathButton);
			this._communicationTabPage.Controls.Add(this._addGatewayButton);
			this._communicationTabPage.Controls.Add(this._setActivePathButton);
			this._communicationTabPage.Controls.Add(this._networkPathPanel);
			this._communicationTabPage.Controls.Add(this._networkPathLabel);
			this._communicationTabPage.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_communicationTabPage.Dock")));
			this._communicationTabPage.Enabled = ((bool)(resources.GetObject("_communicationTabPage.Enabled")));
			this._communicationTabPage.Font = ((System.Drawing.Font)(resources.GetObject("_communicationTabPage.Font")));
			this._communicationTabPage.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_communicationTabPage.ImeMode")));
			this._communicationTabPage.Location = ((System.Drawing.Point)(resources.GetObject("_communicationTabPage.Location")));
			this._communicationTabPage.Name = "_communicationTabPage";
			this._communicationTabPage.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_communicationTabPage.RightToLeft")));
			this._communicationTabPage.Size = ((System.Drawing.Size)(resources.GetObject("_communicationTabPage.Size")));
			this._communicationTabPage.TabIndex = ((int)(resources.GetObject("_communicationTabPage.TabIndex")));
			this._communicationTabPage.Text = resources.GetString("_communicationTabPage.Text");
			this._communicationTabPage.Title = resources.GetString("_communicationTabPage.Title");
			this._communicationTabPage.Visible = ((bool)(resources.GetObject("_communicationTabPage.Visible")));
			// 
			// _promptNetworkPathAtLoginCheckBox
			// 
			this._promptNetworkPathAtLoginCheckBox.AccessibleDescription = resources.GetString("_promptNetworkPathAtLoginCheckBox.AccessibleDescription");
			this._promptNetworkPathAtLoginCheckBox.AccessibleName = resources.GetString("_promptNetworkPathAtLoginCheckBox.AccessibleName");
			this._promptNetworkPathAtLoginCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.Anchor")));
			this._promptNetworkPathAtLoginCheckBox.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.Appearance")));
			this._promptNetworkPathAtLoginCheckBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.BackgroundImage")));
			this._promptNetworkPathAtLoginCheckBox.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.CheckAlign")));
			this._promptNetworkPathAtLoginCheckBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.Dock")));
			this._promptNetworkPathAtLoginCheckBox.Enabled = ((bool)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.Enabled")));
			this._promptNetworkPathAtLoginCheckBox.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.FlatStyle")));
			this._promptNetworkPathAtLoginCheckBox.Font = ((System.Drawing.Font)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.Font")));
			this._promptNetworkPathAtLoginCheckBox.Image = ((System.Drawing.Image)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.Image")));
			this._promptNetworkPathAtLoginCheckBox.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.ImageAlign")));
			this._promptNetworkPathAtLoginCheckBox.ImageIndex = ((int)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.ImageIndex")));
			this._promptNetworkPathAtLoginCheckBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.ImeMode")));
			this._promptNetworkPathAtLoginCheckBox.Location = ((System.Drawing.Point)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.Location")));
			this._promptNetworkPathAtLoginCheckBox.Name = "_promptNetworkPathAtLoginCheckBox";
			this._promptNetworkPathAtLoginCheckBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.RightToLeft")));
			this._promptNetworkPathAtLoginCheckBox.Size = ((System.Drawing.Size)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.Size")));
			this._promptNetworkPathAtLoginCheckBox.TabIndex = ((int)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.TabIndex")));
			this._promptNetworkPathAtLoginCheckBox.Text = resources.GetString("_promptNetworkPathAtLoginCheckBox.Text");
			this._promptNetworkPathAtLoginCheckBox.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.TextAlign")));
			this._promptNetworkPathAtLoginCheckBox.Visible = ((bool)(resources.GetObject("_promptNetworkPathAtLoginCheckBox.Visible")));
			this._promptNetworkPathAtLoginCheckBox.CheckedChanged += new System.EventHandler(this._promptNetworkPathAtLoginCheckBox_CheckedChanged);
			// 
			// _networkPathComboBox
			// 
			this._networkPathComboBox.AccessibleDescription = resources.GetString("_networkPathComboBox.AccessibleDescription");
			this._networkPathComboBox.AccessibleName = resources.GetString("_networkPathComboBox.AccessibleName");
			this._networkPathComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_networkPathComboBox.Anchor")));
			this._networkPathComboBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_networkPathComboBox.BackgroundImage")));
			this._networkPathComboBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_networkPathComboBox.Dock")));
			this._networkPathComboBox.Enabled = ((bool)(resources.GetObject("_networkPathComboBox.Enabled")));
			this._networkPathComboBox.Font = ((System.Drawing.Font)(resources.GetObject("_networkPathComboBox.Font")));
			this._networkPathComboBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_networkPathComboBox.ImeMode")));
			this._networkPathComboBox.IntegralHeight = ((bool)(resources.GetObject("_networkPathComboBox.IntegralHeight")));
			this._networkPathComboBox.ItemHeight = ((int)(resources.GetObject("_networkPathComboBox.ItemHeight")));
			this._networkPathComboBox.Location = ((System.Drawing.Point)(resources.GetObject("_networkPathComboBox.Location")));
			this._networkPathComboBox.MaxDropDownItems = ((int)(resources.GetObject("_networkPathComboBox.MaxDropDownItems")));
			this._networkPathComboBox.MaxLength = ((int)(resources.GetObject("_networkPathComboBox.MaxLength")));
			this._networkPathComboBox.Name = "_networkPathComboBox";
			this._networkPathComboBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_networkPathComboBox.RightToLeft")));
			this._networkPathComboBox.Size = ((System.Drawing.Size)(resources.GetObject("_networkPathComboBox.Size")));
			this._networkPathComboBox.Sorted = true;
			this._networkPathComboBox.TabIndex = ((int)(resources.GetObject("_networkPathComboBox.TabIndex")));
			this._networkPathComboBox.Text = resources.GetString("_networkPathComboBox.Text");
			this._networkPathComboBox.Visible = ((bool)(resources.GetObject("_networkPathComboBox.Visible")));
			this._networkPathComboBox.AcceptEdit += new System.EventHandler(this._networkPathComboBox_AcceptEdit);
			this._networkPathComboBox.SelectionChangeCommitted += new System.EventHandler(this._networkPathComboBox_SelectionChangeCommitted);
			this._networkPathComboBox.CancelEdit += new System.EventHandler(this._networkPathComboBox_CancelEdit);
			// 
			// _addDeviceButton
			// 
			this._addDeviceButton.AccessibleDescription = resources.GetString("_addDeviceButton.AccessibleDescription");
			this._addDeviceButton.AccessibleName = resources.GetString("_addDeviceButton.AccessibleName");
			this._addDeviceButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_addDeviceButton.Anchor")));
			this._addDeviceButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_addDeviceButton.BackgroundImage")));
			this._addDeviceButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_addDeviceButton.Dock")));
			this._addDeviceButton.Enabled = ((bool)(resources.GetObject("_addDeviceButton.Enabled")));
			this._addDeviceButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_addDeviceButton.FlatStyle")));
			this._addDeviceButton.Font = ((System.Drawing.Font)(resources.GetObject("_addDeviceButton.Font")));
			this._addDeviceButton.Image = ((System.Drawing.Image)(resources.GetObject("_addDeviceButton.Image")));
			this._addDeviceButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_addDeviceButton.ImageAlign")));
			this._addDeviceButton.ImageIndex = ((int)(resources.GetObject("_addDeviceButton.ImageIndex")));
			this._addDeviceButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_addDeviceButton.ImeMode")));
			this._addDeviceButton.Location = ((System.Drawing.Point)(resources.GetObject("_addDeviceButton.Location")));
			this._addDeviceButton.Name = "_addDeviceButton";
			this._addDeviceButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_addDeviceButton.RightToLeft")));
			this._addDeviceButton.Size = ((System.Drawing.Size)(resources.GetObject("_addDeviceButton.Size")));
			this._addDeviceButton.TabIndex = ((int)(resources.GetObject("_addDeviceButton.TabIndex")));
			this._addDeviceButton.Text = resources.GetString("_addDeviceButton.Text");
			this._addDeviceButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_addDeviceButton.TextAlign")));
			this._addDeviceButton.Visible = ((bool)(resources.GetObject("_addDeviceButton.Visible")));
			this._addDeviceButton.Click += new System.EventHandler(this._addDeviceButton_Click);
			// 
			// _scanNetworkButton
			// 
			this._scanNetworkButton.AccessibleDescription = resources.GetString("_scanNetworkButton.AccessibleDescription");
			this._scanNetworkButton.AccessibleName = resources.GetString("_scanNetworkButton.AccessibleName");
			this._scanNetworkButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_scanNetworkButton.Anchor")));
			this._scanNetworkButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_scanNetworkButton.BackgroundImage")));
			this._scanNetworkButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_scanNetworkButton.Dock")));
			this._scanNetworkButton.Enabled = ((bool)(resources.GetObject("_scanNetworkButton.Enabled")));
			this._scanNetworkButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_scanNetworkButton.FlatStyle")));
			this._scanNetworkButton.Font = ((System.Drawing.Font)(resources.GetObject("_scanNetworkButton.Font")));
			this._scanNetworkButton.Image = ((System.Drawing.Image)(resources.GetObject("_scanNetworkButton.Image")));
			this._scanNetworkButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_scanNetworkButton.ImageAlign")));
			this._scanNetworkButton.ImageIndex = ((int)(resources.GetObject("_scanNetworkButton.ImageIndex")));
			this._scanNetworkButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_scanNetworkButton.ImeMode")));
			this._scanNetworkButton.Location = ((System.Drawing.Point)(resources.GetObject("_scanNetworkButton.Location")));
			this._scanNetworkButton.Name = "_scanNetworkButton";
			this._scanNetworkButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_scanNetworkButton.RightToLeft")));
			this._scanNetworkButton.Size = ((System.Drawing.Size)(resources.GetObject("_scanNetworkButton.Size")));
			this._scanNetworkButton.TabIndex = ((int)(resources.GetObject("_scanNetworkButton.TabIndex")));
			this._scanNetworkButton.Text = resources.GetString("_scanNetworkButton.Text");
			this._scanNetworkButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_scanNetworkButton.TextAlign")));
			this._scanNetworkButton.Visible = ((bool)(resources.GetObject("_scanNetworkButton.Visible")));
			this._scanNetworkButton.Click += new System.EventHandler(this._scanNetworkButton_Click);
			// 
			// _deletePathButton
			// 
			this._deletePathButton.AccessibleDescription = resources.GetString("_deletePathButton.AccessibleDescription");
			this._deletePathButton.AccessibleName = resources.GetString("_deletePathButton.AccessibleName");
			this._deletePathButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_deletePathButton.Anchor")));
			this._deletePathButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_deletePathButton.BackgroundImage")));
			this._deletePathButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_deletePathButton.Dock")));
			this._deletePathButton.Enabled = ((bool)(resources.GetObject("_deletePathButton.Enabled")));
			this._deletePathButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_deletePathButton.FlatStyle")));
			this._deletePathButton.Font = ((System.Drawing.Font)(resources.GetObject("_deletePathButton.Font")));
			this._deletePathButton.Image = ((System.Drawing.Image)(resources.GetObject("_deletePathButton.Image")));
			this._deletePathButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_deletePathButton.ImageAlign")));
			this._deletePathButton.ImageIndex = ((int)(resources.GetObject("_deletePathButton.ImageIndex")));
			this._deletePathButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_deletePathButton.ImeMode")));
			this._deletePathButton.Location = ((System.Drawing.Point)(resources.GetObject("_deletePathButton.Location")));
			this._deletePathButton.Name = "_deletePathButton";
			this._deletePathButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_deletePathButton.RightToLeft")));
			this._deletePathButton.Size = ((System.Drawing.Size)(resources.GetObject("_deletePathButton.Size")));
			this._deletePathButton.TabIndex = ((int)(resources.GetObject("_deletePathButton.TabIndex")));
			this._deletePathButton.Text = resources.GetString("_deletePathButton.Text");
			this._deletePathButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_deletePathButton.TextAlign")));
			this._deletePathButton.Visible = ((bool)(resources.GetObject("_deletePathButton.Visible")));
			this._deletePathButton.Click += new System.EventHandler(this._deletePathButton_Click);
			// 
			// _editPathButton
			// 
			this._editPathButton.AccessibleDescription = resources.GetString("_editPathButton.AccessibleDescription");
			this._editPathButton.AccessibleName = resources.GetString("_editPathButton.AccessibleName");
			this._editPathButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_editPathButton.Anchor")));
			this._editPathButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_editPathButton.BackgroundImage")));
			this._editPathButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_editPathButton.Dock")));
			this._editPathButton.Enabled = ((bool)(resources.GetObject("_editPathButton.Enabled")));
			this._editPathButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_editPathButton.FlatStyle")));
			this._editPathButton.Font = ((System.Drawing.Font)(resources.GetObject("_editPathButton.Font")));
			this._editPathButton.Image = ((System.Drawing.Image)(resources.GetObject("_editPathButton.Image")));
			this._editPathButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_editPathButton.ImageAlign")));
			this._editPathButton.ImageIndex = ((int)(resources.GetObject("_editPathButton.ImageIndex")));
			this._editPathButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_editPathButton.ImeMode")));
			this._editPathButton.Location = ((System.Drawing.Point)(resources.GetObject("_editPathButton.Location")));
			this._editPathButton.Name = "_editPathButton";
			this._editPathButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_editPathButton.RightToLeft")));
			this._editPathButton.Size = ((System.Drawing.Size)(resources.GetObject("_editPathButton.Size")));
			this._editPathButton.TabIndex = ((int)(resources.GetObject("_editPathButton.TabIndex")));
			this._editPathButton.Text = resources.GetString("_editPathButton.Text");
			this._editPathButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_editPathButton.TextAlign")));
			this._editPathButton.Visible = ((bool)(resources.GetObject("_editPathButton.Visible")));
			this._editPathButton.Click += new System.EventHandler(this._editPathButton_Click);
			// 
			// _addGatewayButton
			// 
			this._addGatewayButton.AccessibleDescription = resources.GetString("_addGatewayButton.AccessibleDescription");
			this._addGatewayButton.AccessibleName = resources.GetString("_addGatewayButton.AccessibleName");
			this._addGatewayButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_addGatewayButton.Anchor")));
			this._addGatewayButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_addGatewayButton.BackgroundImage")));
			this._addGatewayButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_addGatewayButton.Dock")));
			this._addGatewayButton.Enabled = ((bool)(resources.GetObject("_addGatewayButton.Enabled")));
			this._addGatewayButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_addGatewayButton.FlatStyle")));
			this._addGatewayButton.Font = ((System.Drawing.Font)(resources.GetObject("_addGatewayButton.Font")));
			this._addGatewayButton.Image = ((System.Drawing.Image)(resources.GetObject("_addGatewayButton.Image")));
			this._addGatewayButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_addGatewayButton.ImageAlign")));
			this._addGatewayButton.ImageIndex = ((int)(resources.GetObject("_addGatewayButton.ImageIndex")));
			this._addGatewayButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_addGatewayButton.ImeMode")));
			this._addGatewayButton.Location = ((System.Drawing.Point)(resources.GetObject("_addGatewayButton.Location")));
			this._addGatewayButton.Name = "_addGatewayButton";
			this._addGatewayButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_addGatewayButton.RightToLeft")));
			this._addGatewayButton.Size = ((System.Drawing.Size)(resources.GetObject("_addGatewayButton.Size")));
			this._addGatewayButton.TabIndex = ((int)(resources.GetObject("_addGatewayButton.TabIndex")));
			this._addGatewayButton.Text = resources.GetString("_addGatewayButton.Text");
			this._addGatewayButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_addGatewayButton.TextAlign")));
			this._addGatewayButton.Visible = ((bool)(resources.GetObject("_addGatewayButton.Visible")));
			this._addGatewayButton.Click += new System.EventHandler(this._addGatewayButton_Click);
			// 
			// _setActivePathButton
			// 
			this._setActivePathButton.AccessibleDescription = resources.GetString("_setActivePathButton.AccessibleDescription");
			this._setActivePathButton.AccessibleName = resources.GetString("_setActivePathButton.AccessibleName");
			this._setActivePathButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_setActivePathButton.Anchor")));
			this._setActivePathButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_setActivePathButton.BackgroundImage")));
			this._setActivePathButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_setActivePathButton.Dock")));
			this._setActivePathButton.Enabled = ((bool)(resources.GetObject("_setActivePathButton.Enabled")));
			this._setActivePathButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_setActivePathButton.FlatStyle")));
			this._setActivePathButton.Font = ((System.Drawing.Font)(resources.GetObject("_setActivePathButton.Font")));
			this._setActivePathButton.Image = ((System.Drawing.Image)(resources.GetObject("_setActivePathButton.Image")));
			this._setActivePathButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_setActivePathButton.ImageAlign")));
			this._setActivePathButton.ImageIndex = ((int)(resources.GetObject("_setActivePathButton.ImageIndex")));
			this._setActivePathButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_setActivePathButton.ImeMode")));
			this._setActivePathButton.Location = ((System.Drawing.Point)(resources.GetObject("_setActivePathButton.Location")));
			this._setActivePathButton.Name = "_setActivePathButton";
			this._setActivePathButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_setActivePathButton.RightToLeft")));
			this._setActivePathButton.Size = ((System.Drawing.Size)(resources.GetObject("_setActivePathButton.Size")));
			this._setActivePathButton.TabIndex = ((int)(resources.GetObject("_setActivePathButton.TabIndex")));
			this._setActivePathButton.Text = resources.GetString("_setActivePathButton.Text");
			this._setActivePathButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_setActivePathButton.TextAlign")));
			this._setActivePathButton.Visible = ((bool)(resources.GetObject("_setActivePathButton.Visible")));
			this._setActivePathButton.Click += new System.EventHandler(this._setActivePathButton_Click);
			// 
			// _networkPathPanel
			// 
			this._networkPathPanel.AccessibleDescription = resources.GetString("_networkPathPanel.AccessibleDescription");
			this._networkPathPanel.AccessibleName = resources.GetString("_networkPathPanel.AccessibleName");
			this._networkPathPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_networkPathPanel.Anchor")));
			this._networkPathPanel.AutoScroll = ((bool)(resources.GetObject("_networkPathPanel.AutoScroll")));
			this._networkPathPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_networkPathPanel.AutoScrollMargin")));
			this._networkPathPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_networkPathPanel.AutoScrollMinSize")));
			this._networkPathPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_networkPathPanel.BackgroundImage")));
			this._networkPathPanel.Controls.Add(this._networkPathTreeTableView);
			this._networkPathPanel.Controls.Add(this._networkPathSplitter);
			this._networkPathPanel.Controls.Add(this._networkPathRichTextBox);
			this._networkPathPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_networkPathPanel.Dock")));
			this._networkPathPanel.Enabled = ((bool)(resources.GetObject("_networkPathPanel.Enabled")));
			this._networkPathPanel.Font = ((System.Drawing.Font)(resources.GetObject("_networkPathPanel.Font")));
			this._networkPathPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_networkPathPanel.ImeMode")));
			this._networkPathPanel.Location = ((System.Drawing.Point)(resources.GetObject("_networkPathPanel.Location")));
			this._networkPathPanel.Name = "_networkPathPanel";
			this._networkPathPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_networkPathPanel.RightToLeft")));
			this._networkPathPanel.Size = ((System.Drawing.Size)(resources.GetObject("_networkPathPanel.Size")));
			this._networkPathPanel.TabIndex = ((int)(resources.GetObject("_networkPathPanel.TabIndex")));
			this._networkPathPanel.Text = resources.GetString("_networkPathPanel.Text");
			this._networkPathPanel.Visible = ((bool)(resources.GetObject("_networkPathPanel.Visible")));
			// 
			// _networkPathTreeTableView
			// 
			this._networkPathTreeTableView.AccessibleDescription = resources.GetString("_networkPathTreeTableView.AccessibleDescription");
			this._networkPathTreeTableView.AccessibleName = resources.GetString("_networkPathTreeTableView.AccessibleName");
			this._networkPathTreeTableView.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_networkPathTreeTableView.Anchor")));
			this._networkPathTreeTableView.AutoScroll = ((bool)(resources.GetObject("_networkPathTreeTableView.AutoScroll")));
			this._networkPathTreeTableView.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_networkPathTreeTableView.AutoScrollMargin")));
			this._networkPathTreeTableView.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_networkPathTreeTableView.AutoScrollMinSize")));
			this._networkPathTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._networkPathTreeTableView.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_networkPathTreeTableView.BackgroundImage")));
			this._networkPathTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._networkPathTreeTableView.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_networkPathTreeTableView.Dock")));
			this._networkPathTreeTableView.Enabled = ((bool)(resources.GetObject("_networkPathTreeTableView.Enabled")));
			this._networkPathTreeTableView.Font = ((System.Drawing.Font)(resources.GetObject("_networkPathTreeTableView.Font")));
			this._networkPathTreeTableView.GridLines = false;
			this._networkPathTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._networkPathTreeTableView.HideSelection = false;
			this._networkPathTreeTableView.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_networkPathTreeTableView.ImeMode")));
			this._networkPathTreeTableView.ImmediateEdit = false;
			this._networkPathTreeTableView.Indent = 20;
			this._networkPathTreeTableView.KeepColumnWidthsAdjusted = true;
			this._networkPathTreeTableView.Location = ((System.Drawing.Point)(resources.GetObject("_networkPathTreeTableView.Location")));
			this._networkPathTreeTableView.Model = null;
			this._networkPathTreeTableView.MultiSelect = false;
			this._networkPathTreeTableView.Name = "_networkPathTreeTableView";
			this._networkPathTreeTableView.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_networkPathTreeTableView.RightToLeft")));
			this._networkPathTreeTableView.Scrollable = true;
			this._networkPathTreeTableView.ShowLines = true;
			this._networkPathTreeTableView.ShowPlusMinus = true;
			this._networkPathTreeTableView.ShowRootLines = true;
			this._networkPathTreeTableView.Size = ((System.Drawing.Size)(resources.GetObject("_networkPathTreeTableView.Size")));
			this._networkPathTreeTableView.TabIndex = ((int)(resources.GetObject("_networkPathTreeTableView.TabIndex")));
			this._networkPathTreeTableView.Visible = ((bool)(resources.GetObject("_networkPathTreeTableView.Visible")));
			this._networkPathTreeTableView.SelectionChanged += new System.EventHandler(this._networkPathTreeTableView_SelectionChanged);
			// 
			// _networkPathSplitter
			// 
			this._networkPathSplitter.AccessibleDescription = resources.GetString("_networkPathSplitter.AccessibleDescription");
			this._networkPathSplitter.AccessibleName = resources.GetString("_networkPathSplitter.AccessibleName");
			this._networkPathSplitter.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_networkPathSplitter.Anchor")));
			this._networkPathSplitter.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_networkPathSplitter.BackgroundImage")));
			this._networkPathSplitter.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_networkPathSplitter.Dock")));
			this._networkPathSplitter.Enabled = ((bool)(resources.GetObject("_networkPathSplitter.Enabled")));
			this._networkPathSplitter.Font = ((System.Drawing.Font)(resources.GetObject("_networkPathSplitter.Font")));
			this._networkPathSplitter.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_networkPathSplitter.ImeMode")));
			this._networkPathSplitter.Location = ((System.Drawing.Point)(resources.GetObject("_networkPathSplitter.Location")));
			this._networkPathSplitter.MinExtra = ((int)(resources.GetObject("_networkPathSplitter.MinExtra")));
			this._networkPathSplitter.MinSize = ((int)(resources.GetObject("_networkPathSplitter.MinSize")));
			this._networkPathSplitter.Name = "_networkPathSplitter";
			this._networkPathSplitter.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_networkPathSplitter.RightToLeft")));
			this._networkPathSplitter.Size = ((System.Drawing.Size)(resources.GetObject("_networkPathSplitter.Size")));
			this._networkPathSplitter.TabIndex = ((int)(resources.GetObject("_networkPathSplitter.TabIndex")));
			this._networkPathSplitter.TabStop = false;
			this._networkPathSplitter.Visible = ((bool)(resources.GetObject("_networkPathSplitter.Visible")));
			// 
			// _networkPathRichTextBox
			// 
			this._networkPathRichTextBox.AccessibleDescription = resources.GetString("_networkPathRichTextBox.AccessibleDescription");
			this._networkPathRichTextBox.AccessibleName = resources.GetString("_networkPathRichTextBox.AccessibleName");
			this._networkPathRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_networkPathRichTextBox.Anchor")));
			this._networkPathRichTextBox.AutoSize = ((bool)(resources.GetObject("_networkPathRichTextBox.AutoSize")));
			this._networkPathRichTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_networkPathRichTextBox.BackgroundImage")));
			this._networkPathRichTextBox.BulletIndent = ((int)(resources.GetObject("_networkPathRichTextBox.BulletIndent")));
			this._networkPathRichTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_networkPathRichTextBox.Dock")));
			this._networkPathRichTextBox.Enabled = ((bool)(resources.GetObject("_networkPathRichTextBox.Enabled")));
			this._networkPathRichTextBox.Font = ((System.Drawing.Font)(resources.GetObject("_networkPathRichTextBox.Font")));
			this._networkPathRichTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_networkPathRichTextBox.ImeMode")));
			this._networkPathRichTextBox.Location = ((System.Drawing.Point)(resources.GetObject("_networkPathRichTextBox.Location")));
			this._networkPathRichTextBox.MaxLength = ((int)(resources.GetObject("_networkPathRichTextBox.MaxLength")));
			this._networkPathRichTextBox.Multiline = ((bool)(resources.GetObject("_networkPathRichTextBox.Multiline")));
			this._networkPathRichTextBox.Name = "_networkPathRichTextBox";
			this._networkPathRichTextBox.ReadOnly = true;
			this._networkPathRichTextBox.RightMargin = ((int)(resources.GetObject("_networkPathRichTextBox.RightMargin")));
			this._networkPathRichTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_networkPathRichTextBox.RightToLeft")));
			this._networkPathRichTextBox.ScrollBars = ((System.Windows.Forms.RichTextBoxScrollBars)(resources.GetObject("_networkPathRichTextBox.ScrollBars")));
			this._networkPathRichTextBox.Size = ((System.Drawing.Size)(resources.GetObject("_networkPathRichTextBox.Size")));
			this._networkPathRichTextBox.TabIndex = ((int)(resources.GetObject("_networkPathRichTextBox.TabIndex")));
			this._networkPathRichTextBox.Text = resources.GetString("_networkPathRichTextBox.Text");
			this._networkPathRichTextBox.Visible = ((bool)(resources.GetObject("_networkPathRichTextBox.Visible")));
			this._networkPathRichTextBox.WordWrap = ((bool)(resources.GetObject("_networkPathRichTextBox.WordWrap")));
			this._networkPathRichTextBox.ZoomFactor = ((float)(resources.GetObject("_networkPathRichTextBox.ZoomFactor")));
			// 
			// _networkPathLabel
			// 
			this._networkPathLabel.AccessibleDescription = resources.GetString("_networkPathLabel.AccessibleDescription");
			this._networkPathLabel.AccessibleName = resources.GetString("_networkPathLabel.AccessibleName");
			this._networkPathLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_networkPathLabel.Anchor")));
			this._networkPathLabel.AutoSize = ((bool)(resources.GetObject("_networkPathLabel.AutoSize")));
			this._networkPathLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_networkPathLabel.Dock")));
			this._networkPathLabel.Enabled = ((bool)(resources.GetObject("_networkPathLabel.Enabled")));
			this._networkPathLabel.Font = ((System.Drawing.Font)(resources.GetObject("_networkPathLabel.Font")));
			this._networkPathLabel.Image = ((System.Drawing.Image)(resources.GetObject("_networkPathLabel.Image")));
			this._networkPathLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_networkPathLabel.ImageAlign")));
			this._networkPathLabel.ImageIndex = ((int)(resources.GetObject("_networkPathLabel.ImageIndex")));
			this._networkPathLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_networkPathLabel.ImeMode")));
			this._networkPathLabel.Location = ((System.Drawing.Point)(resources.GetObject("_networkPathLabel.Location")));
			this._networkPathLabel.Name = "_networkPathLabel";
			this._networkPathLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_networkPathLabel.RightToLeft")));
			this._networkPathLabel.Size = ((System.Drawing.Size)(resources.GetObject("_networkPathLabel.Size")));
			this._networkPathLabel.TabIndex = ((int)(resources.GetObject("_networkPathLabel.TabIndex")));
			this._networkPathLabel.Text = resources.GetString("_networkPathLabel.Text");
			this._networkPathLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_networkPathLabel.TextAlign")));
			this._networkPathLabel.Visible = ((bool)(resources.GetObject("_networkPathLabel.Visible")));
			// 
			// _targetTabPage
			// 
			this._targetTabPage.AccessibleDescription = resources.GetString("_targetTabPage.AccessibleDescription");
			this._targetTabPage.AccessibleName = resources.GetString("_targetTabPage.AccessibleName");
			this._targetTabPage.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_targetTabPage.Anchor")));
			this._targetTabPage.AutoScroll = ((bool)(resources.GetObject("_targetTabPage.AutoScroll")));
			this._targetTabPage.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_targetTabPage.AutoScrollMargin")));
			this._targetTabPage.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_targetTabPage.AutoScrollMinSize")));
			this._targetTabPage.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_targetTabPage.BackgroundImage")));
			this._targetTabPage.Controls.Add(this._targetConfigurationInfoButton);
			this._targetTabPage.Controls.Add(this._loadFromControllerButton);
			this._targetTabPage.Controls.Add(this._targetConfigurationPanel);
			this._targetTabPage.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_targetTabPage.Dock")));
			this._targetTabPage.Enabled = ((bool)(resources.GetObject("_targetTabPage.Enabled")));
			this._targetTabPage.Font = ((System.Drawing.Font)(resources.GetObject("_targetTabPage.Font")));
			this._targetTabPage.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_targetTabPage.ImeMode")));
			this._targetTabPage.Location = ((System.Drawing.Point)(resources.GetObject("_targetTabPage.Location")));
			this._targetTabPage.Name = "_targetTabPage";
			this._targetTabPage.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_targetTabPage.RightToLeft")));
			this._targetTabPage.Selected = false;
			this._targetTabPage.Size = ((System.Drawing.Size)(resources.GetObject("_targetTabPage.Size")));
			this._targetTabPage.TabIndex = ((int)(resources.GetObject("_targetTabPage.TabIndex")));
			this._targetTabPage.Text = resources.GetString("_targetTabPage.Text");
			this._targetTabPage.Title = resources.GetString("_targetTabPage.Title");
			this._targetTabPage.Visible = ((bool)(resources.GetObject("_targetTabPage.Visible")));
			// 
			// _targetConfigurationInfoButton
			// 
			this._targetConfigurationInfoButton.AccessibleDescription = resources.GetString("_targetConfigurationInfoButton.AccessibleDescription");
			this._targetConfigurationInfoButton.AccessibleName = resources.GetString("_targetConfigurationInfoButton.AccessibleName");
			this._targetConfigurationInfoButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_targetConfigurationInfoButton.Anchor")));
			this._targetConfigurationInfoButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_targetConfigurationInfoButton.BackgroundImage")));
			this._targetConfigurationInfoButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_targetConfigurationInfoButton.Dock")));
			this._targetConfigurationInfoButton.Enabled = ((bool)(resources.GetObject("_targetConfigurationInfoButton.Enabled")));
			this._targetConfigurationInfoButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_targetConfigurationInfoButton.FlatStyle")));
			this._targetConfigurationInfoButton.Font = ((System.Drawing.Font)(resources.GetObject("_targetConfigurationInfoButton.Font")));
			this._targetConfigurationInfoButton.Image = ((System.Drawing.Image)(resources.GetObject("_targetConfigurationInfoButton.Image")));
			this._targetConfigurationInfoButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_targetConfigurationInfoButton.ImageAlign")));
			this._targetConfigurationInfoButton.ImageIndex = ((int)(resources.GetObject("_targetConfigurationInfoButton.ImageIndex")));
			this._targetConfigurationInfoButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_targetConfigurationInfoButton.ImeMode")));
			this._targetConfigurationInfoButton.Location = ((System.Drawing.Point)(resources.GetObject("_targetConfigurationInfoButton.Location")));
			this._targetConfigurationInfoButton.Name = "_targetConfigurationInfoButton";
			this._targetConfigurationInfoButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_targetConfigurationInfoButton.RightToLeft")));
			this._targetConfigurationInfoButton.Size = ((System.Drawing.Size)(resources.GetObject("_targetConfigurationInfoButton.Size")));
			this._targetConfigurationInfoButton.TabIndex = ((int)(resources.GetObject("_targetConfigurationInfoButton.TabIndex")));
			this._targetConfigurationInfoButton.Text = resources.GetString("_targetConfigurationInfoButton.Text");
			this._targetConfigurationInfoButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_targetConfigurationInfoButton.TextAlign")));
			this._targetConfigurationInfoButton.Visible = ((bool)(resources.GetObject("_targetConfigurationInfoButton.Visible")));
			// 
			// _loadFromControllerButton
			// 
			this._loadFromControllerButton.AccessibleDescription = resources.GetString("_loadFromControllerButton.AccessibleDescription");
			this._loadFromControllerButton.AccessibleName = resources.GetString("_loadFromControllerButton.AccessibleName");
			this._loadFromControllerButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_loadFromControllerButton.Anchor")));
			this._loadFromControllerButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_loadFromControllerButton.BackgroundImage")));
			this._loadFromControllerButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_loadFromControllerButton.Dock")));
			this._loadFromControllerButton.Enabled = ((bool)(resources.GetObject("_loadFromControllerButton.Enabled")));
			this._loadFromControllerButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("_loadFromControllerButton.FlatStyle")));
			this._loadFromControllerButton.Font = ((System.Drawing.Font)(resources.GetObject("_loadFromControllerButton.Font")));
			this._loadFromControllerButton.Image = ((System.Drawing.Image)(resources.GetObject("_loadFromControllerButton.Image")));
			this._loadFromControllerButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_loadFromControllerButton.ImageAlign")));
			this._loadFromControllerButton.ImageIndex = ((int)(resources.GetObject("_loadFromControllerButton.ImageIndex")));
			this._loadFromControllerButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_loadFromControllerButton.ImeMode")));
			this._loadFromControllerButton.Location = ((System.Drawing.Point)(resources.GetObject("_loadFromControllerButton.Location")));
			this._loadFromControllerButton.Name = "_loadFromControllerButton";
			this._loadFromControllerButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_loadFromControllerButton.RightToLeft")));
			this._loadFromControllerButton.Size = ((System.Drawing.Size)(resources.GetObject("_loadFromControllerButton.Size")));
			this._loadFromControllerButton.TabIndex = ((int)(resources.GetObject("_loadFromControllerButton.TabIndex")));
			this._loadFromControllerButton.Text = resources.GetString("_loadFromControllerButton.Text");
			this._loadFromControllerButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_loadFromControllerButton.TextAlign")));
			this._loadFromControllerButton.Visible = ((bool)(resources.GetObject("_loadFromControllerButton.Visible")));
			// 
			// _targetConfigurationPanel
			// 
			this._targetConfigurationPanel.AccessibleDescription = resources.GetString("_targetConfigurationPanel.AccessibleDescription");
			this._targetConfigurationPanel.AccessibleName = resources.GetString("_targetConfigurationPanel.AccessibleName");
			this._targetConfigurationPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_targetConfigurationPanel.Anchor")));
			this._targetConfigurationPanel.AutoScroll = ((bool)(resources.GetObject("_targetConfigurationPanel.AutoScroll")));
			this._targetConfigurationPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_targetConfigurationPanel.AutoScrollMargin")));
			this._targetConfigurationPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_targetConfigurationPanel.AutoScrollMinSize")));
			this._targetConfigurationPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_targetConfigurationPanel.BackgroundImage")));
			this._targetConfigurationPanel.Controls.Add(this._treeTableView);
			this._targetConfigurationPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_targetConfigurationPanel.Dock")));
			this._targetConfigurationPanel.Enabled = ((bool)(resources.GetObject("_targetConfigurationPanel.Enabled")));
			this._targetConfigurationPanel.Font = ((System.Drawing.Font)(resources.GetObject("_targetConfigurationPanel.Font")));
			this._targetConfigurationPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_targetConfigurationPanel.ImeMode")));
			this._targetConfigurationPanel.Location = ((System.Drawing.Point)(resources.GetObject("_targetConfigurationPanel.Location")));
			this._targetConfigurationPanel.Name = "_targetConfigurationPanel";
			this._targetConfigurationPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_targetConfigurationPanel.RightToLeft")));
			this._targetConfigurationPanel.Size = ((System.Drawing.Size)(resources.GetObject("_targetConfigurationPanel.Size")));
			this._targetConfigurationPanel.TabIndex = ((int)(resources.GetObject("_targetConfigurationPanel.TabIndex")));
			this._targetConfigurationPanel.Text = resources.GetString("_targetConfigurationPanel.Text");
			this._targetConfigurationPanel.Visible = ((bool)(resources.GetObject("_targetConfigurationPanel.Visible")));
			// 
			// _treeTableView
			// 
			this._treeTableView.AccessibleDescription = resources.GetString("_treeTableView.AccessibleDescription");
			this._treeTableView.AccessibleName = resources.GetString("_treeTableView.AccessibleName");
			this._treeTableView.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_treeTableView.Anchor")));
			this._treeTableView.AutoScroll = ((bool)(resources.GetObject("_treeTableView.AutoScroll")));
			this._treeTableView.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_treeTableView.AutoScrollMargin")));
			this._treeTableView.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_treeTableView.AutoScrollMinSize")));
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_treeTableView.BackgroundImage")));
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_treeTableView.Dock")));
			this._treeTableView.Enabled = ((bool)(resources.GetObject("_treeTableView.Enabled")));
			this._treeTableView.Font = ((System.Drawing.Font)(resources.GetObject("_treeTableView.Font")));
			this._treeTableView.GridLines = true;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = true;
			this._treeTableView.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_treeTableView.ImeMode")));
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Location = ((System.Drawing.Point)(resources.GetObject("_treeTableView.Location")));
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = false;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_treeTableView.RightToLeft")));
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = true;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = true;
			this._treeTableView.Size = ((System.Drawing.Size)(resources.GetObject("_treeTableView.Size")));
			this._treeTableView.TabIndex = ((int)(resources.GetObject("_treeTableView.TabIndex")));
			this._treeTableView.Visible = ((bool)(resources.GetObject("_treeTableView.Visible")));
			this._treeTableView.Load += new System.EventHandler(this._treeTableView_Load);
			// 
			// _networkImageList
			// 
			this._networkImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this._networkImageList.ImageSize = ((System.Drawing.Size)(resources.GetObject("_networkImageList.ImageSize")));
			this._networkImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_networkImageList.ImageStream")));
			this._networkImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// _errorTextLabel
			// 
			this._errorTextLabel.AccessibleDescription = resources.GetString("_errorTextLabel.AccessibleDescription");
			this._errorTextLabel.AccessibleName = resources.GetString("_errorTextLabel.AccessibleName");
			this._errorTextLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_errorTextLabel.Anchor")));
			this._errorTextLabel.AutoSize = ((bool)(resources.GetObject("_errorTextLabel.AutoSize")));
			this._errorTextLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_errorTextLabel.Dock")));
			this._errorTextLabel.Enabled = ((bool)(resources.GetObject("_errorTextLabel.Enabled")));
			this._errorTextLabel.Font = ((System.Drawing.Font)(resources.GetObject("_errorTextLabel.Font")));
			this._errorTextLabel.Image = ((System.Drawing.Image)(resources.GetObject("_errorTextLabel.Image")));
			this._errorTextLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_errorTextLabel.ImageAlign")));
			this._errorTextLabel.ImageIndex = ((int)(resources.GetObject("_errorTextLabel.ImageIndex")));
			this._errorTextLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_errorTextLabel.ImeMode")));
			this._errorTextLabel.Location = ((System.Drawing.Point)(resources.GetObject("_errorTextLabel.Location")));
			this._errorTextLabel.Name = "_errorTextLabel";
			this._errorTextLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_errorTextLabel.RightToLeft")));
			this._errorTextLabel.Size = ((System.Drawing.Size)(resources.GetObject("_errorTextLabel.Size")));
			this._errorTextLabel.TabIndex = ((int)(resources.GetObject("_errorTextLabel.TabIndex")));
			this._errorTextLabel.Text = resources.GetString("_errorTextLabel.Text");
			this._errorTextLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_errorTextLabel.TextAlign")));
			this._errorTextLabel.Visible = ((bool)(resources.GetObject("_errorTextLabel.Visible")));
			// 
			// _errorIconLabel
			// 
			this._errorIconLabel.AccessibleDescription = resources.GetString("_errorIconLabel.AccessibleDescription");
			this._errorIconLabel.AccessibleName = resources.GetString("_errorIconLabel.AccessibleName");
			this._errorIconLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_errorIconLabel.Anchor")));
			this._errorIconLabel.AutoSize = ((bool)(resources.GetObject("_errorIconLabel.AutoSize")));
			this._errorIconLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_errorIconLabel.Dock")));
			this._errorIconLabel.Enabled = ((bool)(resources.GetObject("_errorIconLabel.Enabled")));
			this._errorIconLabel.Font = ((System.Drawing.Font)(resources.GetObject("_errorIconLabel.Font")));
			this._errorIconLabel.Image = ((System.Drawing.Image)(resources.GetObject("_errorIconLabel.Image")));
			this._errorIconLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_errorIconLabel.ImageAlign")));
			this._errorIconLabel.ImageIndex = ((int)(resources.GetObject("_errorIconLabel.ImageIndex")));
			this._errorIconLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_errorIconLabel.ImeMode")));
			this._errorIconLabel.Location = ((System.Drawing.Point)(resources.GetObject("_errorIconLabel.Location")));
			this._errorIconLabel.Name = "_errorIconLabel";
			this._errorIconLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_errorIconLabel.RightToLeft")));
			this._errorIconLabel.Size = ((System.Drawing.Size)(resources.GetObject("_errorIconLabel.Size")));
			this._errorIconLabel.TabIndex = ((int)(resources.GetObject("_errorIconLabel.TabIndex")));
			this._errorIconLabel.Text = resources.GetString("_errorIconLabel.Text");
			this._errorIconLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_errorIconLabel.TextAlign")));
			this._errorIconLabel.Visible = ((bool)(resources.GetObject("_errorIconLabel.Visible")));
			// 
			// _updateTimer
			// 
			this._updateTimer.Enabled = true;
			this._updateTimer.Tick += new System.EventHandler(this._updateTimer_Tick);
			// 
			// _cbTargetFileSelection
			// 
			this._cbTargetFileSelection.AccessibleDescription = resources.GetString("_cbTargetFileSelection.AccessibleDescription");
			this._cbTargetFileSelection.AccessibleName = resources.GetString("_cbTargetFileSelection.AccessibleName");
			this._cbTargetFileSelection.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_cbTargetFileSelection.Anchor")));
			this._cbTargetFileSelection.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_cbTargetFileSelection.BackgroundImage")));
			this._cbTargetFileSelection.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_cbTargetFileSelection.Dock")));
			this._cbTargetFileSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbTargetFileSelection.Enabled = ((bool)(resources.GetObject("_cbTargetFileSelection.Enabled")));
			this._cbTargetFileSelection.Font = ((System.Drawing.Font)(resources.GetObject("_cbTargetFileSelection.Font")));
			this._cbTargetFileSelection.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_cbTargetFileSelection.ImeMode")));
			this._cbTargetFileSelection.IntegralHeight = ((bool)(resources.GetObject("_cbTargetFileSelection.IntegralHeight")));
			this._cbTargetFileSelection.ItemHeight = ((int)(resources.GetObject("_cbTargetFileSelection.ItemHeight")));
			this._cbTargetFileSelection.Location = ((System.Drawing.Point)(resources.GetObject("_cbTargetFileSelection.Location")));
			this._cbTargetFileSelection.MaxDropDownItems = ((int)(resources.GetObject("_cbTargetFileSelection.MaxDropDownItems")));
			this._cbTargetFileSelection.MaxLength = ((int)(resources.GetObject("_cbTargetFileSelection.MaxLength")));
			this._cbTargetFileSelection.Name = "_cbTargetFileSelection";
			this._cbTargetFileSelection.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_cbTargetFileSelection.RightToLeft")));
			this._cbTargetFileSelection.Size = ((System.Drawing.Size)(resources.GetObject("_cbTargetFileSelection.Size")));
			this._cbTargetFileSelection.TabIndex = ((int)(resources.GetObject("_cbTargetFileSelection.TabIndex")));
			this._cbTargetFileSelection.Text = resources.GetString("_cbTargetFileSelection.Text");
			this._cbTargetFileSelection.Visible = ((bool)(resources.GetObject("_cbTargetFileSelection.Visible")));
			this._cbTargetFileSelection.SelectedIndexChanged += new System.EventHandler(this.targetConfigurationChanged);
			// 
			// _labelConfiguration
			// 
			this._labelConfiguration.AccessibleDescription = resources.GetString("_labelConfiguration.AccessibleDescription");
			this._labelConfiguration.AccessibleName = resources.GetString("_labelConfiguration.AccessibleName");
			this._labelConfiguration.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_labelConfiguration.Anchor")));
			this._labelConfiguration.AutoSize = ((bool)(resources.GetObject("_labelConfiguration.AutoSize")));
			this._labelConfiguration.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_labelConfiguration.Dock")));
			this._labelConfiguration.Enabled = ((bool)(resources.GetObject("_labelConfiguration.Enabled")));
			this._labelConfiguration.Font = ((System.Drawing.Font)(resources.GetObject("_labelConfiguration.Font")));
			this._labelConfiguration.Image = ((System.Drawing.Image)(resources.GetObject("_labelConfiguration.Image")));
			this._labelConfiguration.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_labelConfiguration.ImageAlign")));
			this._labelConfiguration.ImageIndex = ((int)(resources.GetObject("_labelConfiguration.ImageIndex")));
			this._labelConfiguration.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_labelConfiguration.ImeMode")));
			this._labelConfiguration.Location = ((System.Drawing.Point)(resources.GetObject("_labelConfiguration.Location")));
			this._labelConfiguration.Name = "_labelConfiguration";
			this._labelConfiguration.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_labelConfiguration.RightToLeft")));
			this._labelConfiguration.Size = ((System.Drawing.Size)(resources.GetObject("_labelConfiguration.Size")));
			this._labelConfiguration.TabIndex = ((int)(resources.GetObject("_labelConfiguration.TabIndex")));
			this._labelConfiguration.Text = resources.GetString("_labelConfiguration.Text");
			this._labelConfiguration.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_labelConfiguration.TextAlign")));
			this._labelConfiguration.Visible = ((bool)(resources.GetObject("_labelConfiguration.Visible")));
			// 
			// ResourceEditorForm
			// 
			this.AcceptButton = this._okButton;
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.CancelButton = this._cancelButton;
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(this._labelConfiguration);
			this.Controls.Add(this._cbTargetFileSelection);
			this.Controls.Add(this._errorIconLabel);
			this.Controls.Add(this._errorTextLabel);
			this.Controls.Add(this._tabControl);
			this.Controls.Add(this._applyButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimizeBox = false;
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "ResourceEditorForm";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.ShowInTaskbar = false;
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			((System.ComponentModel.ISupportInitialize)(this._tabControl)).EndInit();
			this._tabControl.ResumeLayout(false);
			this._communicationTabPage.ResumeLayout(false);
			this._networkPathPanel.ResumeLayout(false);
			this._targetTabPage.ResumeLayout(false);
			this._targetConfigurationPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region IEditor Members
		/// <summary>
		/// The object is fetched lazily and cached, so after GetObjectToModify this returns the
		/// modifiable copy.
		/// </summary>
		public IMetaObject GetObjectToRead()
		{
			if (_metaObject == null)
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			return _metaObject;
		}

		/// <summary>
		/// Reload must follow SetObject. It refreshes the caption, button states, configuration
		/// choice and network tree from a fresh read of the object.
		/// </summary>
		public void Reload()
		{
			try
			{
				_bDuringReload = true;
				_metaObject = null;
				IResourceObject ro = GetResourceObject(false);
				this.Text = SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid);
				ITargetSettingsList list = SystemInstances.TargetSettingsMgr.Settings;
				try
				{
					_okButton.Enabled = true;
					_applyButton.Enabled = true;
					// OK and Apply stay disabled when both the gateway name and the device address
					// are blank; _setActivePathButton_Click enables them again.
					if ((ro.GatewayName == null) || (ro.GatewayName.Trim().Length == 0))
					{
						if ((ro.DeviceAddress == null) || (ro.DeviceAddress.Trim().Length == 0))
						{
							_okButton.Enabled = false;
							_applyButton.Enabled = false;
						}
					}
					//select the existing target settings or none
					int i = 1;
					// The index starts at 1 to skip the None entry; for example, a TargetId
					// matching list[2] selects combo index 3. When no entry matches, the previous
					// selection is left in place, and any exception in this block is swallowed.
					foreach (ITargetSettings settings in list)
					{
						if (ro.TargetId == settings.Id)
						{
							//one list entity is reserved for None configuration
							_cbTargetFileSelection.SelectedIndex = i;
							break;
						}
						i++;
					}
				}
				catch
				{
				}
				// A new model is built on every reload. Its path events are subscribed only after
				// the active node and selection are set, so restoring the stored path never
				// reaches OnBeforeActivePathChanged or OnActivePathChanged.
				_networkModel = new NetworkModel(this);
				_networkPathTreeTableView.BeginUpdate();
				try
				{
					_networkPathTreeTableView.Model = _networkModel;
					_networkModel.Rebuild();
					DeviceNetworkNode node = _networkModel.FindDevice(ro.GatewayName, ro.DeviceAddress);
					_networkModel.ActiveDeviceNode = node;
					SelectedNetworkNode = node;
					// When this changes the checkbox value, its CheckedChanged handler runs and
					// takes the object for modification.
					_promptNetworkPathAtLoginCheckBox.Checked = ro.PromptAtLogin;
					_networkModel.BeforeActivePathChanged += new BeforeActivePathChangedHandler(OnBeforeActivePathChanged);
					_networkModel.ActivePathChanged += new ActivePathChangedHandler(OnActivePathChanged);
				}
				finally
				{
					_networkPathTreeTableView.EndUpdate();
				}
			}
			finally
			{
				_bDuringReload = false;
			}
		}

		/// <summary>
		/// This returns null when no meta object could be obtained or when its payload is not an
		/// IResourceObject.
		/// </summary>
		private IResourceObject GetResourceObject(bool bToModify)
		{
			IMetaObject metaObject = null;
			if (bToModify)
			{
				metaObject = GetObjectToModify();
			}
			else
			{
				metaObject = GetObjectToRead();
			}
			if (metaObject != null)
			{
				return metaObject.Object as IResourceObject;
			}
			return null;
		}

		public System.Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		/// <summary>
		/// Clearing the cache forces the next read or modify call to fetch the object for the new
		/// guid.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_metaObject = null;
		}
		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		/// <summary>
		/// Save acts only when a modifiable copy is cached. If the target id differs from the
		/// stored read copy, it forces a rebuild and clears the download context for the resource
		/// and for each of its sub-objects. The cache is cleared in every case.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
			{
				IMetaObject _metaOld = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
				if (((IResourceObject)_metaOld.Object).TargetId != ((IResourceObject)_metaObject.Object).TargetId)
				{
					SystemInstances.LanguageModelMgr.ForceRebuildAll(_metaObject.ObjectGuid);
					SystemInstances.LanguageModelMgr.ClearDownloadContext(_metaObject.ObjectGuid);
					Guid[] subGuids = _metaObject.SubObjectGuids;
					foreach (Guid subGuid in subGuids)
					{
						SystemInstances.LanguageModelMgr.ForceRebuildAll(subGuid);
						SystemInstances.LanguageModelMgr.ClearDownloadContext(subGuid);
					}
				}

				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this.Editor);
			}
			_metaObject = null;
		}

		/// <summary>
		/// A cached modifiable copy is reused. Any exception yields null, which
		/// OnBeforeActivePathChanged and the checkbox handler treat as the object not being
		/// editable.
		/// </summary>
		public IMetaObject GetObjectToModify()
		{
			try
			{
				if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
					return _metaObject;
				_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);

				return _metaObject;
			}
			catch
			{
				return null;
			}
		}
		#endregion


		private void _addGatewayButton_Click(object sender, System.EventArgs e)
		{
			GatewayForm gatewayForm = new GatewayForm();
			gatewayForm.Initialize(_networkModel, null);
			if (gatewayForm.ShowDialog(this) == DialogResult.OK)
			{
				SelectedNetworkNode = gatewayForm.GatewayNetworkNode;
			}
		}

		/// <summary>
		/// The button is enabled only while a node is selected. After either dialog, the details
		/// pane is refreshed to show the edited values.
		/// </summary>
		private void _editPathButton_Click(object sender, System.EventArgs e)
		{
			NetworkNode network = SelectedNetworkNode;
			Debug.Assert(network != null);
			if (network is GatewayNetworkNode)
			{
				GatewayForm gatewayForm = new GatewayForm();
				gatewayForm.Initialize(_networkModel, (GatewayNetworkNode)network);
				if (gatewayForm.ShowDialog(this) == DialogResult.OK)
				{
				}
			}
			else if (network is DeviceNetworkNode)
			{
				EditDeviceForm editDeviceForm = new EditDeviceForm();
				editDeviceForm.Initialize(_networkModel, (DeviceNetworkNode)network);
				editDeviceForm.ShowDialog(this);
			}
			UpdateControlStates();
		}

		private void _applyButton_Click(object sender, System.EventArgs e)
		{
			Save(true);
		}

		/// <summary>
		/// Both OK and Apply commit; OK additionally closes the dialog through its DialogResult.
		/// </summary>
		private void _okButton_Click(object sender, System.EventArgs e)
		{
			Save(true);
		}

		/// <summary>
		/// This calls Save with the commit flag false, passing any cached modifiable copy to the
		/// object manager uncommitted.
		/// </summary>
		private void _cancelButton_Click(object sender, System.EventArgs e)
		{
			Save(false);
		}

		/// <summary>
		/// A deleted gateway is taken out of _gatewayUpdateItemList before the model removes it.
		/// </summary>
		private void _deletePathButton_Click(object sender, System.EventArgs e)
		{
			NetworkNode network = SelectedNetworkNode;
			Debug.Assert(network != null);
			if (network is GatewayNetworkNode)
			{
				_gatewayUpdateItemList.Remove((GatewayNetworkNode)network);
				_networkModel.RemoveGateway((GatewayNetworkNode)network);
			}
			else if (network is DeviceNetworkNode)
			{
				_networkModel.RemoveDevice((DeviceNetworkNode)network);
			}
		}

		private void _addDeviceButton_Click(object sender, System.EventArgs e)
		{
			AddDeviceForm dlg = new AddDeviceForm();
			dlg.Initialize(_networkModel, SelectedNetworkNode);
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				SelectedNetworkNode = dlg.NetworkNode;
				UpdateControlStates();
			}
		}

		private void CheckTargetMatch()
		{
			// No support for matching running devices and resource targets
			return;
		}

		/// <summary>
		/// Assigning ActiveDeviceNode goes through the model, whose path events are handled by
		/// OnBeforeActivePathChanged and OnActivePathChanged. OK and Apply are then enabled,
		/// undoing the blank-path state that Reload may have set.
		/// </summary>
		private void _setActivePathButton_Click(object sender, System.EventArgs e)
		{
			DeviceNetworkNode device = SelectedNetworkNode as DeviceNetworkNode;
			Debug.Assert(device != null);
			_networkModel.ActiveDeviceNode = device;
			_okButton.Enabled = true;
			_applyButton.Enabled = true;
			CheckTargetMatch();
		}

		/// <summary>
		/// The path change is vetoed when the resource object cannot be obtained for modification.
		/// </summary>
		private void OnBeforeActivePathChanged(object sender, CancelEventArgsEx e)
		{
			if (GetResourceObject(true) == null)
			{
				e.Cancel(new Exception("Resource object not readable"));
			}
		}

		/// <summary>
		/// The path is stored as the name of the device's gateway plus the device's node address.
		/// With no active device, an empty gateway name and "00" are written.
		/// </summary>
		private void OnActivePathChanged(object sender, System.EventArgs e)
		{
			IResourceObject ro = GetResourceObject(true);
			if (ro != null)
			{
				DeviceNetworkNode deviceNode = _networkModel.ActiveDeviceNode;
				if (deviceNode != null)
				{
					GatewayNetworkNode gatewayNode = NetworkModelHelper.GetGatewayNode(deviceNode);
					Debug.Assert(gatewayNode != null);
					ro.SetNetworkPath(gatewayNode.Name, deviceNode.GetNodeAddress());
				}
				else
				{
					ro.SetNetworkPath("", "00");
				}
			}
		}

		/// <summary>
		/// When the object cannot be modified, the checkbox is flipped back with this handler
		/// detached, so the revert does not re-enter the handler.
		/// </summary>
		private void _promptNetworkPathAtLoginCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			IResourceObject ro = GetResourceObject(true);
			if (ro != null)
			{
				ro.PromptAtLogin = _promptNetworkPathAtLoginCheckBox.Checked;
			}
			else
			{
				_promptNetworkPathAtLoginCheckBox.CheckedChanged -= new System.EventHandler(this._promptNetworkPathAtLoginCheckBox_CheckedChanged);
				_promptNetworkPathAtLoginCheckBox.Checked = !_promptNetworkPathAtLoginCheckBox.Checked;
				_promptNetworkPathAtLoginCheckBox.CheckedChanged += new System.EventHandler(this._promptNetworkPathAtLoginCheckBox_CheckedChanged);
			}
		}

		private void _updateTimer_Tick(object sender, EventArgs e)
		{
			if (_networkModel != null)
			{
				_networkModel.UpdateOnlineState();
			}
		}

		/// <summary>
		/// If the typed path matches no node, UpdateControlStates puts the selected node's path
		/// back into the combo; focus then returns to the tree in either case.
		/// </summary>
		private void _networkPathComboBox_AcceptEdit(object sender, System.EventArgs e)
		{
			if (!SelectNetworkPath(_networkPathComboBox.Text))
			{
				UpdateControlStates();
			}
			_networkPathTreeTableView.Focus();
		}

		private void _networkPathComboBox_CancelEdit(object sender, System.EventArgs e)
		{
			UpdateControlStates();
			_networkPathTreeTableView.Focus();
		}

		private void _networkPathComboBox_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			if (!SelectNetworkPath(_networkPathComboBox.Text))
			{
				UpdateControlStates();
			}
			_networkPathTreeTableView.Focus();
		}

		/// <summary>
		/// This returns false without touching the selection when the model has no node for the
		/// path.
		/// </summary>
		private bool SelectNetworkPath(string stPath)
		{
			NetworkNode node = _networkModel.FindNode(stPath);
			if (node != null)
			{
				SelectedNetworkNode = node;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Scanning clears the gateway's cached devices, selects the gateway, and starts an
		/// asynchronous scan that reports each device to DeviceCallback and finishes in
		/// ScanComplete. A synchronous completion is ended here, and UpdateControlStates then greys
		/// out the scan button while the scan runs.
		/// </summary>
		private void _scanNetworkButton_Click(object sender, System.EventArgs e)
		{
			NetworkNode network = SelectedNetworkNode;
			GatewayNetworkNode gatewayNode = network as GatewayNetworkNode;
			try
			{
				if (gatewayNode != null && !gatewayNode.NetworkScanInProgress)
				{
					_networkModel.ClearGatewayCache(gatewayNode);
					_networkPathTreeTableView.GetViewNode(gatewayNode).Selected = true;
					IAsyncResult asyncResult = gatewayNode.BeginNetworkScan(new DeviceCallbackHandler(DeviceCallback), new AsyncCallback(ScanComplete), gatewayNode);
					if (asyncResult.CompletedSynchronously)
					{
						gatewayNode.EndNetworkScan(asyncResult);
					}
					UpdateControlStates();
				}
			}
			catch(Exception exception)
			{
				SystemInstances.Engine.MessageService.Error(exception.ToString());
			}
		}

		/// <summary>
		/// AsyncState is the gateway node passed to BeginNetworkScan. Errors from ending the scan
		/// are reported to the user instead of being thrown.
		/// </summary>
		private void ScanComplete(IAsyncResult asyncRes)
		{
			try
			{
				GatewayNetworkNode gatewayNode = asyncRes.AsyncState as GatewayNetworkNode;
				if (gatewayNode == null)
				{
					Debug.Fail("Unexpected call");
					return;
				}
				gatewayNode.EndNetworkScan(asyncRes);
				UpdateControlStates();
			}
			catch(Exception exception)
			{
				SystemInstances.Engine.MessageService.Error(exception.Message + "\nPlease check the gateways communication parameters and that the gateway is running.");
			}
		}

		private void DeviceCallback(ITargetDescription devDesc, GatewayNetworkNode gwNode)
		{
			try
			{
				// Devices are added only if this exact gateway node is still in the model under
				// its name, so results for a deleted or replaced gateway are dropped.
				if (_networkModel.FindGateway(gwNode.Name) == gwNode)
				{
					DeviceNetworkNode node = _networkModel.AddDevice(gwNode, devDesc);
					// The gateway is expanded when its first device arrives, so that new devices
					// become visible.
					if (node.Parent.ChildCount == 1)
					{
						TreeTableViewNode viewNode = _networkPathTreeTableView.GetViewNode(node.Parent);
						viewNode.Expand();
					}
					// If we are loading from this device automatically activate it
					IResourceObject ro = GetResourceObject(false);
					// When the device found matches the stored gateway name and address, it is
					// activated automatically.
					if (ro != null && ro.GatewayName != null && ro.GatewayName.Equals(gwNode.Name) && ro.DeviceAddress.Equals(devDesc.Address.ToString()))
					{
						_networkModel.ActiveDeviceNode = node;
					}
				}
			}
			catch (NodeExistsException exception)
			{
				Debug.WriteLine(exception);
			}
		}

		private void _networkPathTreeTableView_SelectionChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		#region TargetSettings
		/// <summary>
		/// Refills the TreeTableModel.
		/// </summary>
		private void RefillTargetTreeTableView(ITargetSettings tarset)
		{
			(_treeTableView.Model as TargetSettingsEditorModel).Refill(tarset);
		}

		/// <summary>
		/// Clears the TreeTableModel.
		/// </summary>
		private void ClearTargetTreeTableView()
		{
			(_treeTableView.Model as TargetSettingsEditorModel).Clear();
		}

		private void _tabControl_SelectionChanged(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// Gets called when the selected target configuration changes;
		/// shows it and stores its target id in the resource object.
		/// </summary>
		private void targetConfigurationChanged(object sender, EventArgs e)
		{
			// Index 0 (None) clears the view and stores TargetId 0. An index k from 1 to
			// list.Count shows list[k-1] and stores its Id; for example, index 2 uses list[1].
			// Nothing is stored while the guid is still empty, which is the case for the selection
			// made in the constructor.
			if (!_bDuringReload)
			{
				ITargetSettingsList list = SystemInstances.TargetSettingsMgr.Settings;
				if (_cbTargetFileSelection.SelectedIndex == 0)
				{
					// None was chosen
					this.ClearTargetTreeTableView();
					if (ObjectGuid != Guid.Empty)
					{
						IResourceObject ro = GetResourceObject(true);
						if (ro != null)
							ro.TargetId = 0;
					}
				}
				else if ((_cbTargetFileSelection.SelectedIndex > 0) && (_cbTargetFileSelection.SelectedIndex <= list.Count))
				{
					// take it from the list of target configurations in the tool target support
					// -1 caused by empty None entry
					this.RefillTargetTreeTableView(list[_cbTargetFileSelection.SelectedIndex - 1]);
					if (ObjectGuid != Guid.Empty)
					{
						IResourceObject ro = GetResourceObject(true);
						if (ro != null)
							ro.TargetId = list[_cbTargetFileSelection.SelectedIndex - 1].Id;
					}
				}
			}
			// This runs even during Reload.
			this.CheckTargetMatch();
		}	
	
		private void _treeTableView_Load(object sender, System.EventArgs e)
		{
		}
		#endregion	
	
		#region IModalEditorView Members

		/// <summary>
		/// The form itself acts both as the editor and as the modal view.
		/// </summary>
		public IEditor Editor
		{
			get { return this; }
		}

		public Form Form
		{
			get { return this; }
		}

		#endregion
	}
	#endregion
}
