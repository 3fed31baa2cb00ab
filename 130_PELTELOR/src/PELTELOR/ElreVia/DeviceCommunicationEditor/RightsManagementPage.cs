/*
 * Shows and edits which user groups are granted or denied which device actions. Initialize keeps
 * the page disabled and starts a timer. The timer waits until the editor belongs to the primary
 * project, then creates a rights-management object from the online device and builds two
 * tree-table models over it, one for actions and one for group permissions. Rights move between
 * the device object's RightsManagement XML string (Reload, Save), the device over a shared
 * connection (Upload, Download) and XML files on disk. Grant, deny and clear act on the current
 * selections in both views and mark the editor as modified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[AssociatedOnlineHelpTopic("elrevia.chm::/access_rights.htm")]
	public class RightsManagementPage : UserControl, IEditorPage, IEditorPageAppearance2, IPrintable
	{
		private DeviceCommunicationEditor _comEditor;
		private UserManagementPage _userMgmtPage;
		private IOnlineDevice5 _onlineDevice;
		/// <summary>
		/// Null until InitializeRightsManagement succeeds; Reload and Save return early while it is
		/// null.
		/// </summary>
		private IDeviceRightsManagement _rightsMgmt;
		private ActionsTreeTableModel _actionsModel;
		private GroupPermissionTreeTableModel _groupPermissionModel;
		/// <summary>
		/// Set by MarkAsDirty and not cleared anywhere in this class; while it is set, upload and
		/// load-from-disk ask before overwriting.
		/// </summary>
		private bool _bDirty;
		#region designer generated fields

		private System.ComponentModel.IContainer components;
		private TD.SandBar.ToolBar _toolStrip;
		private TD.SandBar.ButtonItem _uploadButton;
		private TD.SandBar.ButtonItem _downloadButton;
		private TD.SandBar.ButtonItem _loadFromDiskButton;
		private TD.SandBar.ButtonItem _saveToDiskButton;
		private System.Windows.Forms.Timer _initTimer;
		private System.Windows.Forms.GroupBox _permissionsGroupBox;
		private TreeTableView _groupPermissionsView;
		private TD.SandBar.ToolBar _toolBar2;
		private TD.SandBar.ButtonItem _grantPermissionButton;
		private TD.SandBar.ButtonItem _denyPermissionButton;
		private TD.SandBar.ButtonItem _clearPermissionButton;
		private System.Windows.Forms.GroupBox _actionsGroupBox;
		private TreeTableView _actionsView;
		private System.Windows.Forms.SaveFileDialog _saveToDiskDialog;
		private System.Windows.Forms.OpenFileDialog _loadFromDiskDialog;

		#endregion

		public RightsManagementPage()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Null arguments throw ArgumentNullException; otherwise the page stays disabled while
		/// _initTimer polls until InitializeRightsManagement can run.
		/// </summary>
		internal void Initialize(DeviceCommunicationEditor comEditor, UserManagementPage userMgmtPage)
		{
			if (comEditor == null)
				throw new ArgumentNullException("comEditor");

			if (userMgmtPage == null)
				throw new ArgumentNullException("userMgmtPage");

			_comEditor = comEditor;
			_userMgmtPage = userMgmtPage;

			Enabled = false;
			_initTimer.Enabled = true;
		}


		#region IEditorPage Members

		/// <summary>
		/// Each tick returns early until the frame and its editor exist and the editor's project
		/// handle matches the primary project. The timer keeps running when initialization returns
		/// early, so later ticks retry.
		/// </summary>
		private void _initTimer_Tick(object sender, EventArgs e)
		{
			if (_comEditor.DeviceEditorFrame == null
				|| _comEditor.DeviceEditorFrame.Editor == null)
				return;

			if (SystemInstances.Engine.Projects.PrimaryProject == null
				|| SystemInstances.Engine.Projects.PrimaryProject.Handle != _comEditor.DeviceEditorFrame.Editor.ProjectHandle)
				return;

			InitializeRightsManagement();
		}


		private void InitializeRightsManagement()
		{
			// Once a rights-management object exists, later calls such as the one from
			// CreatePrintPainter do nothing.
			if (_rightsMgmt != null)
				return;
			
			// The group model built in Reload needs the user management held by the other page.
			if (_comEditor.DeviceEditorFrame == null || _userMgmtPage.UserManagement == null)
				return;

			IDeviceObject devObj = _comEditor.GetDeviceObject(false);
			Debug.Assert(devObj != null);

			// The online device is found by the device object's Guid; a device that is not an
			// IOnlineDevice5 leaves the page disabled and the timer running.
			_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(devObj.MetaObject.ObjectGuid) as IOnlineDevice5;
			if (_onlineDevice == null)
			{
				Enabled = false;
				return;
			}

			_rightsMgmt = _onlineDevice.CreateRightsManagement();
			if (_rightsMgmt == null)
			{
				Enabled = false;
				return;
			}

			// Reload runs before the page is enabled, so both models exist before any button or
			// selection handler can use them.
			Reload();

			_initTimer.Enabled = false;
			Enabled = true;

			UpdateControlStates();
		}


		/// <summary>
		/// All three permission buttons share one condition: at least one ObjectTreeTableNode is
		/// selected in the actions view (other node types don't count), and at least one row of any
		/// kind is selected in the group view.
		/// </summary>
		private void UpdateControlStates()
		{
			// Are any object nodes selected?
			bool bObjectNodesSelected = false;
			foreach (TreeTableViewNode viewNode in _actionsView.SelectedNodes)
			{
				ObjectTreeTableNode node = _actionsView.GetModelNode(viewNode) as ObjectTreeTableNode;
				
				if (node != null)
				{
					bObjectNodesSelected = true;
					break;
				}
			}

			// Are any group nodes selected?
			bool bGroupNodesSelected = _groupPermissionsView.SelectedNodes.Count > 0;

			// grant permission
			_grantPermissionButton.Enabled = bObjectNodesSelected && bGroupNodesSelected;

			// deny permission
			_denyPermissionButton.Enabled = bObjectNodesSelected && bGroupNodesSelected;

			// clear permission
			_clearPermissionButton.Enabled = bObjectNodesSelected && bGroupNodesSelected;
		}


		public string PageName
		{
			get
			{
				return Strings.RightsManagementPageName;
			}
		}


		public Icon Icon
		{
			get
			{
				return null;
			}
		}


		public System.Windows.Forms.Control Control
		{
			get
			{
				return this;
			}
		}


		#endregion

		#region handling widget events

		/// <summary>
		/// Needs a Yes when local edits exist. Toolbars are locked during the transfer and restored
		/// in finally. bConnected makes sure SharedDisconnect follows only a successful
		/// SharedConnect, and a failing disconnect is swallowed so the cursor and toolbars are
		/// still restored. Both models are refilled so the views show the new state of _rightsMgmt.
		/// </summary>
		private void _uploadButton_Activate(object sender, EventArgs e)
		{
			if (_bDirty && SystemInstances.Engine.MessageService.Prompt(Strings.PromptOverwriteConfiguration, PromptChoice.YesNo, PromptResult.No) != PromptResult.Yes)
				return;

			bool bConnected = false;
			
			try
			{
				Cursor = Cursors.WaitCursor;
				_toolStrip.Enabled = false;
				_toolBar2.Enabled = false;
				_onlineDevice.SharedConnect(this);
				bConnected = true;
				_rightsMgmt.Upload();
                _actionsModel.Refill();
				_groupPermissionModel.Refill();
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				try
				{
					if (bConnected)
						_onlineDevice.SharedDisconnect(this);
				}
				catch { }

				Cursor = Cursors.Default;
				_toolStrip.Enabled = true;
				_toolBar2.Enabled = true;
			}
		}


		private void _downloadButton_Activate(object sender, EventArgs e)
		{
			Download();
		}


		/// <summary>
		/// Calls Download with the same connect, disconnect and UI-lock pattern as upload, but
		/// without a prompt or a model refill. Returns true on success, or false after showing the
		/// error.
		/// </summary>
		private bool Download()
		{
			bool bConnected = false;

			try
			{
				Cursor = Cursors.WaitCursor;
				_toolStrip.Enabled = false;
				_toolBar2.Enabled = false;
				_onlineDevice.SharedConnect(this);
				bConnected = true;
				_rightsMgmt.Download();
				return true;
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
				return false;
			}
			finally
			{
				try
				{
					if (bConnected)
						_onlineDevice.SharedDisconnect(this);
				}
				catch { }

				Cursor = Cursors.Default;
				_toolStrip.Enabled = true;
				_toolBar2.Enabled = true;
			}
		}


		/// <summary>
		/// Rebuilds the group rows from the current state; _groupPermissionModel must already
		/// exist, so Reload must have run.
		/// </summary>
		internal void InvalidateGroups()
		{
			_groupPermissionModel.Refill();
		}


		/// <summary>
		/// Keeps only selected rows whose model node is an ObjectTreeTableNode; an empty selection
		/// gives an empty list.
		/// </summary>
		private IEnumerable<ObjectTreeTableNode> GetSelectedObjectNodes()
		{
			List<ObjectTreeTableNode> selectedNodes = new List<ObjectTreeTableNode>();

			foreach (TreeTableViewNode viewNode in _actionsView.SelectedNodes)
			{
				ObjectTreeTableNode node = _actionsView.GetModelNode(viewNode) as ObjectTreeTableNode;
				
				if (node != null)
					selectedNodes.Add(node);
			}

			return selectedNodes;
		}


		/// <summary>
		/// Same filtering for GroupPermissionNode rows in the group view.
		/// </summary>
		private IEnumerable<GroupPermissionNode> GetSelectedGroupNodes()
		{
			List<GroupPermissionNode> selectedNodes = new List<GroupPermissionNode>();

			foreach (TreeTableViewNode viewNode in _groupPermissionsView.SelectedNodes)
			{
				GroupPermissionNode node = _groupPermissionsView.GetModelNode(viewNode) as GroupPermissionNode;
				
				if (node != null)
					selectedNodes.Add(node);
			}

			return selectedNodes;
		}


		/// <summary>
		/// The group model learns the new object selection before the button states are recomputed.
		/// </summary>
		private void _actionsView_SelectionChanged(object sender, EventArgs e)
		{
			_groupPermissionModel.SetSelectedObjectNodes(GetSelectedObjectNodes());
			UpdateControlStates();
		}


		private void _groupPermissionsView_SelectionChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}


		private void _loadFromDiskButton_Activate(object sender, EventArgs e)
		{
			if (_bDirty && SystemInstances.Engine.MessageService.Prompt(Strings.PromptOverwriteConfiguration, PromptChoice.YesNo, PromptResult.No) != PromptResult.Yes)
				return;

			// FileDialogHelper stores this dialog's state under this fixed key; the state is
			// stored only after the user confirms with OK.
			Guid clipGuid = new Guid("{CCD086F2-84D7-4a9c-B2AD-7E51526575E4}");

			// Let the user select a file to load.
			FileDialogHelper.RestoreState(_loadFromDiskDialog, clipGuid);
			if (_loadFromDiskDialog.ShowDialog(this) != DialogResult.OK)
				return;
			FileDialogHelper.StoreState(_loadFromDiskDialog, clipGuid);

			try
			{
				Cursor = Cursors.WaitCursor;

				XmlDocument doc = new XmlDocument();
				// With a null resolver, the parser does not fetch external resources, such as
				// DTDs, that the file refers to.
				doc.XmlResolver = null;
				doc.Load(_loadFromDiskDialog.FileName);

				// Both models are refilled afterwards so the views match the loaded rights;
				// loading from disk does not set _bDirty.
				_rightsMgmt.Load(doc.DocumentElement);
				
				_actionsModel.Refill();
				_groupPermissionModel.Refill();
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			} 
		}


		private void _saveToDiskButton_Activate(object sender, EventArgs e)
		{
			SaveToDisk();
		}


		/// <summary>
		/// Returns false when the dialog is cancelled or writing fails (the error is shown), and
		/// true once the file is written. No dialog state is restored or stored here.
		/// </summary>
		private bool SaveToDisk()
		{
			if (_saveToDiskDialog.ShowDialog(this) != DialogResult.OK)
				return false;

			try
			{
				Cursor = Cursors.WaitCursor;

				// A null encoding makes XmlTextWriter write UTF-8 and leave the encoding attribute
				// out of the XML declaration.
				using (XmlTextWriter writer = new XmlTextWriter(_saveToDiskDialog.FileName, null))
				{
					writer.Formatting = Formatting.Indented;
					writer.WriteStartDocument();
					_rightsMgmt.Save(writer);
					writer.WriteEndDocument();
				}

				return true;
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
				return false;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}


		/// <summary>
		/// Fetches the device object with the same true argument that Save passes before writing to
		/// it, then sets the flag that triggers the overwrite prompts.
		/// </summary>
		private void MarkAsDirty()
		{
			_comEditor.GetDeviceObject(true);
			_bDirty = true;
		}


		/// <summary>
		/// Grant, deny and clear each pass both current selections to the model and then mark the
		/// page as modified.
		/// </summary>
		private void _grantPermissionButton_Activate(object sender, EventArgs e)
		{
			_groupPermissionModel.Grant(GetSelectedObjectNodes(), GetSelectedGroupNodes());
			MarkAsDirty();
		}


		private void _denyPermissionButton_Activate(object sender, EventArgs e)
		{
			_groupPermissionModel.Deny(GetSelectedObjectNodes(), GetSelectedGroupNodes());
			MarkAsDirty();
		}

		private void _clearPermissionButton_Activate(object sender, EventArgs e)
		{
			_groupPermissionModel.Clear(GetSelectedObjectNodes(), GetSelectedGroupNodes());
			MarkAsDirty();
		}
		
		#endregion

		#region Loading, Saving etc.

		/// <summary>
		/// An empty or missing RightsManagement string skips loading. Malformed XML is reported,
		/// and the models are still built from whatever _rightsMgmt holds. Each call creates new
		/// models, fills them and binds them to the views.
		/// </summary>
		internal void Reload()
		{
			if (_rightsMgmt == null)
				return;

			// transfer RightsManagement from DeviceObject to RightsManagement
			IDeviceObject6 device6 = _comEditor.DeviceEditorFrame.GetDeviceObject(false) as IDeviceObject6;
			if (device6 != null)
			{
				if (!string.IsNullOrEmpty(device6.RightsManagement))
				{
					try
					{
						string data = device6.RightsManagement;
					
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(data);
                        _rightsMgmt.Load(doc.DocumentElement);
					}
					catch (Exception ex)
					{
						SystemInstances.Engine.MessageService.Error(ex.Message);
					}
				}
			}

			_actionsModel = new ActionsTreeTableModel(_actionsView, _rightsMgmt);
			_actionsModel.Refill();

			_actionsView.Model = _actionsModel;

			_groupPermissionModel = new GroupPermissionTreeTableModel(_groupPermissionsView, _userMgmtPage.UserManagement, _rightsMgmt);
			_groupPermissionModel.Refill();

			_groupPermissionsView.Model = _groupPermissionModel;

			UpdateControlStates();
		}


		/// <summary>
		/// Does nothing unless committing and initialized. It serialises _rightsMgmt as indented
		/// XML with no declaration, since WriteStartDocument is not called, and stores it on the
		/// device object, where Reload reads it back.
		/// </summary>
		internal void Save(bool bCommit)
		{
			if (!bCommit || _rightsMgmt == null)
				return;

			IDeviceObject6 device6 = _comEditor.GetDeviceObject(true) as IDeviceObject6;
			if (device6 == null)
				return;

		    StringWriter swriter = new StringWriter();
		    using (XmlTextWriter xmlWriter = new XmlTextWriter(swriter))
		    {
		        xmlWriter.Formatting = Formatting.Indented;
                _rightsMgmt.Save(xmlWriter);
		    }

		    // Read after the using block, so the disposed XmlTextWriter has flushed everything;
		    // the StringWriter's buffer is still readable after being closed.
		    device6.RightsManagement = swriter.GetStringBuilder().ToString();
		}
		#endregion

		#region IPrintable Members

		/// <summary>
		/// Tries to initialize in case the timer has not done so yet; if initialization returns
		/// early, _rightsMgmt is still null when it reaches the painter. nPosition and nLength are
		/// not used.
		/// </summary>
		public IPrintPainter CreatePrintPainter(long nPosition, int nLength)
		{
			InitializeRightsManagement();
			return new RightsManagementPrintPainter(_userMgmtPage.UserManagement, _rightsMgmt);
		}

		#endregion

		#region IEditorPageAppearance2 Members

		public string PageIdentifier
		{
			get
			{
				return "UserManagementPage";
			}
		}

		public bool HasOnlineMode
		{
			get
			{
				return true;
			}
		}
		
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Panel panel1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RightsManagementPage));
            this._groupPermissionsView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._toolBar2 = new TD.SandBar.ToolBar();
            this._grantPermissionButton = new TD.SandBar.ButtonItem();
            this._denyPermissionButton = new TD.SandBar.ButtonItem();
            this._clearPermissionButton = new TD.SandBar.ButtonItem();
            this._toolStrip = new TD.SandBar.ToolBar();
            this._uploadButton = new TD.SandBar.ButtonItem();
            this._downloadButton = new TD.SandBar.ButtonItem();
            this._loadFromDiskButton = new TD.SandBar.ButtonItem();
            this._saveToDiskButton = new TD.SandBar.ButtonItem();
            this._initTimer = new System.Windows.Forms.Timer(this.components);
            this._permissionsGroupBox = new System.Windows.Forms.GroupBox();
            this._actionsGroupBox = new System.Windows.Forms.GroupBox();
            this._actionsView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._saveToDiskDialog = new System.Windows.Forms.SaveFileDialog();
            this._loadFromDiskDialog = new System.Windows.Forms.OpenFileDialog();
            panel1 = new System.Windows.Forms.Panel();
            System.Windows.Forms.GroupBox groupBox1;
            System.Windows.Forms.Label label1;
            groupBox1 = new System.Windows.Forms.GroupBox();
            label1 = new System.Windows.Forms.Label();
            panel1.SuspendLayout();
            groupBox1.SuspendLayout();
            this._permissionsGroupBox.SuspendLayout();
            this._actionsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            resources.ApplyResources(panel1, "panel1");
            panel1.Controls.Add(this._groupPermissionsView);
            panel1.Controls.Add(this._toolBar2);
            panel1.Name = "panel1";
            // 
            // _groupPermissionsView
            // 
            this._groupPermissionsView.BackColor = System.Drawing.SystemColors.Window;
            this._groupPermissionsView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._groupPermissionsView, "_groupPermissionsView");
            this._groupPermissionsView.DoNotShrinkColumnsAutomatically = false;
            this._groupPermissionsView.GridLines = false;
            this._groupPermissionsView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._groupPermissionsView.HideSelection = false;
            this._groupPermissionsView.ImmediateEdit = false;
            this._groupPermissionsView.Indent = 20;
            this._groupPermissionsView.KeepColumnWidthsAdjusted = true;
            this._groupPermissionsView.Model = null;
            this._groupPermissionsView.MultiSelect = true;
            this._groupPermissionsView.Name = "_groupPermissionsView";
            this._groupPermissionsView.OpenEditOnDblClk = false;
            this._groupPermissionsView.ReadOnly = false;
            this._groupPermissionsView.Scrollable = true;
            this._groupPermissionsView.ShowLines = false;
            this._groupPermissionsView.ShowPlusMinus = false;
            this._groupPermissionsView.ShowRootLines = false;
            this._groupPermissionsView.SelectionChanged += new System.EventHandler(this._groupPermissionsView_SelectionChanged);
            // 
            // _toolBar2
            // 
            this._toolBar2.Guid = new System.Guid("3bb90074-5116-48a3-a1ea-efe3cfdd287d");
            this._toolBar2.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._grantPermissionButton,
            this._denyPermissionButton,
            this._clearPermissionButton});
            resources.ApplyResources(this._toolBar2, "_toolBar2");
            this._toolBar2.Name = "_toolBar2";
            this._toolBar2.Renderer = new TD.SandBar.WhidbeyRenderer();
            // 
            // _grantPermissionButton
            // 
            this._grantPermissionButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_grantPermissionButton.Icon")));
            resources.ApplyResources(this._grantPermissionButton, "_grantPermissionButton");
            this._grantPermissionButton.Activate += new System.EventHandler(this._grantPermissionButton_Activate);
            // 
            // _denyPermissionButton
            // 
            this._denyPermissionButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_denyPermissionButton.Icon")));
            resources.ApplyResources(this._denyPermissionButton, "_denyPermissionButton");
            this._denyPermissionButton.Activate += new System.EventHandler(this._denyPermissionButton_Activate);
            // 
            // _clearPermissionButton
            // 
            this._clearPermissionButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_clearPermissionButton.Icon")));
            resources.ApplyResources(this._clearPermissionButton, "_clearPermissionButton");
            this._clearPermissionButton.Activate += new System.EventHandler(this._clearPermissionButton_Activate);
            // 
            // groupBox1
            // 
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Controls.Add(label1);
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // _toolStrip
            // 
            this._toolStrip.Guid = new System.Guid("3bb90074-5116-48a3-a1ea-efe3cfdd287d");
            this._toolStrip.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._uploadButton,
            this._downloadButton,
            this._loadFromDiskButton,
            this._saveToDiskButton});
            resources.ApplyResources(this._toolStrip, "_toolStrip");
            this._toolStrip.Name = "_toolStrip";
            this._toolStrip.Renderer = new TD.SandBar.WhidbeyRenderer();
            // 
            // _uploadButton
            // 
            this._uploadButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_uploadButton.Icon")));
            resources.ApplyResources(this._uploadButton, "_uploadButton");
            this._uploadButton.Activate += new System.EventHandler(this._uploadButton_Activate);
            // 
            // _downloadButton
            // 
            this._downloadButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_downloadButton.Icon")));
            resources.ApplyResources(this._downloadButton, "_downloadButton");
            this._downloadButton.Activate += new System.EventHandler(this._downloadButton_Activate);
            // 
            // _loadFromDiskButton
            // 
            this._loadFromDiskButton.BeginGroup = true;
            this._loadFromDiskButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_loadFromDiskButton.Icon")));
            resources.ApplyResources(this._loadFromDiskButton, "_loadFromDiskButton");
            this._loadFromDiskButton.Activate += new System.EventHandler(this._loadFromDiskButton_Activate);
            // 
            // _saveToDiskButton
            // 
            this._saveToDiskButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_saveToDiskButton.Icon")));
            resources.ApplyResources(this._saveToDiskButton, "_saveToDiskButton");
            this._saveToDiskButton.Activate += new System.EventHandler(this._saveToDiskButton_Activate);
            // 
            // _initTimer
            // 
            this._initTimer.Tick += new System.EventHandler(this._initTimer_Tick);
            // 
            // _permissionsGroupBox
            // 
            resources.ApplyResources(this._permissionsGroupBox, "_permissionsGroupBox");
            this._permissionsGroupBox.Controls.Add(panel1);
            this._permissionsGroupBox.Name = "_permissionsGroupBox";
            this._permissionsGroupBox.TabStop = false;
            // 
            // _actionsGroupBox
            // 
            resources.ApplyResources(this._actionsGroupBox, "_actionsGroupBox");
            this._actionsGroupBox.Controls.Add(this._actionsView);
            this._actionsGroupBox.Name = "_actionsGroupBox";
            this._actionsGroupBox.TabStop = false;
            // 
            // _actionsView
            // 
            resources.ApplyResources(this._actionsView, "_actionsView");
            this._actionsView.BackColor = System.Drawing.SystemColors.Window;
            this._actionsView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._actionsView.DoNotShrinkColumnsAutomatically = false;
            this._actionsView.GridLines = false;
            this._actionsView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._actionsView.HideSelection = false;
            this._actionsView.ImmediateEdit = false;
            this._actionsView.Indent = 20;
            this._actionsView.KeepColumnWidthsAdjusted = true;
            this._actionsView.Model = null;
            this._actionsView.MultiSelect = true;
            this._actionsView.Name = "_actionsView";
            this._actionsView.OpenEditOnDblClk = false;
            this._actionsView.ReadOnly = false;
            this._actionsView.Scrollable = true;
            this._actionsView.ShowLines = true;
            this._actionsView.ShowPlusMinus = true;
            this._actionsView.ShowRootLines = true;
            this._actionsView.SelectionChanged += new System.EventHandler(this._actionsView_SelectionChanged);
            // 
            // _saveToDiskDialog
            // 
            this._saveToDiskDialog.DefaultExt = "drm";
            resources.ApplyResources(this._saveToDiskDialog, "_saveToDiskDialog");
            // 
            // _loadFromDiskDialog
            // 
            this._loadFromDiskDialog.DefaultExt = "drm";
            resources.ApplyResources(this._loadFromDiskDialog, "_loadFromDiskDialog");
            // 
            // RightsManagementPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(groupBox1);
            this.Controls.Add(this._permissionsGroupBox);
            this.Controls.Add(this._actionsGroupBox);
            this.Controls.Add(this._toolStrip);
            this.Name = "RightsManagementPage";
            panel1.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            this._permissionsGroupBox.ResumeLayout(false);
            this._actionsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
	} // class RightsManagementPage
}
