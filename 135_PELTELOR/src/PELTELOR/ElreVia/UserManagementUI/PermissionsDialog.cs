/*
 * A modal dialog that lets the user grant, deny or clear permissions for user groups in the
 * engine's primary project. The actions tree on one side supplies selected permissions, each
 * paired with the checker that stores it. The groups tree on the other side shows one row per
 * group with an icon state. OnLoad must run first, because it sets the project handle and both
 * tree models that every other method reads. Each selection change calls UpdateControlStates to
 * recompute button enablement and row icons. The toolbar buttons call SetPermissionState, which
 * writes the chosen state for every selected permission and group pair and then refreshes.
 */
#region Using directives

using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using TD.SandBar;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Core.OnlineHelp;

#endregion

namespace PELTELOR.ElreVia.UserManagementUI
{
	[AssociatedOnlineHelpTopic("elrevia.chm::/Permissions.htm")]
	[AssociatedOnlineHelpTopic("core.UserManagementUI.UserManagement.chm::/Permissions....htm")]
	public class PermissionsDialog : Form
	{
		/// <summary>
		/// Key used to fetch the object access property from a meta object stub in
		/// GetUnresolvedObjectPermission.
		/// </summary>
		private static readonly Guid GUID_OBJECTACCESSPROPERTY = new Guid("{66E0AA87-603E-4e95-B7AC-DA3C4A099B35}");
		/// <summary>
		/// Multi-select tree of actions. Only rows whose model node is a TargetTreeTableNode count
		/// as selected permissions; other rows are ignored.
		/// </summary>
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _actionsTreeTableView;
		private Label _permissionsLabel;
		private Panel _permissionsPanel;
		private TD.SandBar.ToolBar _permissionsToolBar;
		private ButtonItem _grantPermissionButtonItem;
		private ButtonItem _denyPermissionButtonItem;
		private ButtonItem _clearPermissionButtonItem;
		private Button _closeButton;
		private Label _actionsLabel;
		/// <summary>
		/// The handle of the project for which the permissions are displayed.
		/// </summary>
		private int _nProjectHandle;
		/// <summary>
		/// Group list. Each row's model node is a GroupPermissionTreeTableNode, and its
		/// GroupPermission value selects the icon described by the legend panel.
		/// </summary>
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _permissionsTreeTableView;
		private System.Windows.Forms.PictureBox _grantedPictureBox;
		private System.Windows.Forms.PictureBox _deniedPictureBox;
		private System.Windows.Forms.PictureBox _clearedGrantedPictureBox;
		private System.Windows.Forms.PictureBox _clearedDeniedPictureBox;
		private System.Windows.Forms.Panel _legendPanel;
		private System.Windows.Forms.Label _grantedLabel;
		private System.Windows.Forms.Label _deniedLabel;
		private System.Windows.Forms.Label _legendLabel;
		private System.Windows.Forms.Label _clearedGrantedLabel;
		private System.Windows.Forms.Label _clearedDeniedLabel;
		private System.Windows.Forms.GroupBox _divider;
		private System.Windows.Forms.Label _note1Label;
		private System.Windows.Forms.Label _note2Label;
		private System.ComponentModel.Container components;
		
		public PermissionsDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PermissionsDialog));
			this._actionsLabel = new System.Windows.Forms.Label();
			this._actionsTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._permissionsLabel = new System.Windows.Forms.Label();
			this._permissionsPanel = new System.Windows.Forms.Panel();
			this._permissionsTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._legendPanel = new System.Windows.Forms.Panel();
			this._clearedDeniedLabel = new System.Windows.Forms.Label();
			this._clearedGrantedLabel = new System.Windows.Forms.Label();
			this._legendLabel = new System.Windows.Forms.Label();
			this._deniedLabel = new System.Windows.Forms.Label();
			this._grantedLabel = new System.Windows.Forms.Label();
			this._clearedDeniedPictureBox = new System.Windows.Forms.PictureBox();
			this._clearedGrantedPictureBox = new System.Windows.Forms.PictureBox();
			this._deniedPictureBox = new System.Windows.Forms.PictureBox();
			this._grantedPictureBox = new System.Windows.Forms.PictureBox();
			this._permissionsToolBar = new TD.SandBar.ToolBar();
			this._grantPermissionButtonItem = new TD.SandBar.ButtonItem();
			this._denyPermissionButtonItem = new TD.SandBar.ButtonItem();
			this._clearPermissionButtonItem = new TD.SandBar.ButtonItem();
			this._closeButton = new System.Windows.Forms.Button();
			this._divider = new System.Windows.Forms.GroupBox();
			this._note1Label = new System.Windows.Forms.Label();
			this._note2Label = new System.Windows.Forms.Label();
			this._permissionsPanel.SuspendLayout();
			this._legendPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._clearedDeniedPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._clearedGrantedPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._deniedPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._grantedPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _actionsLabel
			// 
			this._actionsLabel.AccessibleDescription = null;
			this._actionsLabel.AccessibleName = null;
			resources.ApplyResources(this._actionsLabel, "_actionsLabel");
			this._actionsLabel.Font = null;
			this._actionsLabel.Name = "_actionsLabel";
			// 
			// _actionsTreeTableView
			// 
			this._actionsTreeTableView.AccessibleDescription = null;
			this._actionsTreeTableView.AccessibleName = null;
			resources.ApplyResources(this._actionsTreeTableView, "_actionsTreeTableView");
			this._actionsTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._actionsTreeTableView.BackgroundImage = null;
			this._actionsTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._actionsTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._actionsTreeTableView.Font = null;
			this._actionsTreeTableView.GridLines = false;
			this._actionsTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._actionsTreeTableView.HideSelection = false;
			this._actionsTreeTableView.ImmediateEdit = false;
			this._actionsTreeTableView.Indent = 20;
			this._actionsTreeTableView.KeepColumnWidthsAdjusted = true;
			this._actionsTreeTableView.Model = null;
			this._actionsTreeTableView.MultiSelect = true;
			this._actionsTreeTableView.Name = "_actionsTreeTableView";
			this._actionsTreeTableView.OpenEditOnDblClk = false;
			this._actionsTreeTableView.Scrollable = true;
			this._actionsTreeTableView.ShowLines = true;
			this._actionsTreeTableView.ShowPlusMinus = true;
			this._actionsTreeTableView.ShowRootLines = true;
			this._actionsTreeTableView.SelectionChanged += new System.EventHandler(this.OnActionsTreeTableViewSelectionChanged);
			// 
			// _permissionsLabel
			// 
			this._permissionsLabel.AccessibleDescription = null;
			this._permissionsLabel.AccessibleName = null;
			resources.ApplyResources(this._permissionsLabel, "_permissionsLabel");
			this._permissionsLabel.Font = null;
			this._permissionsLabel.Name = "_permissionsLabel";
			// 
			// _permissionsPanel
			// 
			this._permissionsPanel.AccessibleDescription = null;
			this._permissionsPanel.AccessibleName = null;
			resources.ApplyResources(this._permissionsPanel, "_permissionsPanel");
			this._permissionsPanel.BackgroundImage = null;
			this._permissionsPanel.Controls.Add(this._permissionsTreeTableView);
			this._permissionsPanel.Controls.Add(this._legendPanel);
			this._permissionsPanel.Controls.Add(this._permissionsToolBar);
			this._permissionsPanel.Font = null;
			this._permissionsPanel.Name = "_permissionsPanel";
			// 
			// _permissionsTreeTableView
			// 
			this._permissionsTreeTableView.AccessibleDescription = null;
			this._permissionsTreeTableView.AccessibleName = null;
			resources.ApplyResources(this._permissionsTreeTableView, "_permissionsTreeTableView");
			this._permissionsTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._permissionsTreeTableView.BackgroundImage = null;
			this._permissionsTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._permissionsTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._permissionsTreeTableView.Font = null;
			this._permissionsTreeTableView.GridLines = false;
			this._permissionsTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._permissionsTreeTableView.HideSelection = false;
			this._permissionsTreeTableView.ImmediateEdit = false;
			this._permissionsTreeTableView.Indent = 20;
			this._permissionsTreeTableView.KeepColumnWidthsAdjusted = true;
			this._permissionsTreeTableView.Model = null;
			this._permissionsTreeTableView.MultiSelect = true;
			this._permissionsTreeTableView.Name = "_permissionsTreeTableView";
			this._permissionsTreeTableView.OpenEditOnDblClk = false;
			this._permissionsTreeTableView.Scrollable = true;
			this._permissionsTreeTableView.ShowLines = false;
			this._permissionsTreeTableView.ShowPlusMinus = false;
			this._permissionsTreeTableView.ShowRootLines = false;
			this._permissionsTreeTableView.SelectionChanged += new System.EventHandler(this.OnPermissionsTreeTableViewSelectionChanged);
			// 
			// _legendPanel
			// 
			this._legendPanel.AccessibleDescription = null;
			this._legendPanel.AccessibleName = null;
			resources.ApplyResources(this._legendPanel, "_legendPanel");
			this._legendPanel.BackgroundImage = null;
			this._legendPanel.Controls.Add(this._clearedDeniedLabel);
			this._legendPanel.Controls.Add(this._clearedGrantedLabel);
			this._legendPanel.Controls.Add(this._legendLabel);
			this._legendPanel.Controls.Add(this._deniedLabel);
			this._legendPanel.Controls.Add(this._grantedLabel);
			this._legendPanel.Controls.Add(this._clearedDeniedPictureBox);
			this._legendPanel.Controls.Add(this._clearedGrantedPictureBox);
			this._legendPanel.Controls.Add(this._deniedPictureBox);
			this._legendPanel.Controls.Add(this._grantedPictureBox);
			this._legendPanel.Font = null;
			this._legendPanel.Name = "_legendPanel";
			// 
			// _clearedDeniedLabel
			// 
			this._clearedDeniedLabel.AccessibleDescription = null;
			this._clearedDeniedLabel.AccessibleName = null;
			resources.ApplyResources(this._clearedDeniedLabel, "_clearedDeniedLabel");
			this._clearedDeniedLabel.Font = null;
			this._clearedDeniedLabel.Name = "_clearedDeniedLabel";
			// 
			// _clearedGrantedLabel
			// 
			this._clearedGrantedLabel.AccessibleDescription = null;
			this._clearedGrantedLabel.AccessibleName = null;
			resources.ApplyResources(this._clearedGrantedLabel, "_clearedGrantedLabel");
			this._clearedGrantedLabel.Font = null;
			this._clearedGrantedLabel.Name = "_clearedGrantedLabel";
			// 
			// _legendLabel
			// 
			this._legendLabel.AccessibleDescription = null;
			this._legendLabel.AccessibleName = null;
			resources.ApplyResources(this._legendLabel, "_legendLabel");
			this._legendLabel.Font = null;
			this._legendLabel.Name = "_legendLabel";
			// 
			// _deniedLabel
			// 
			this._deniedLabel.AccessibleDescription = null;
			this._deniedLabel.AccessibleName = null;
			resources.ApplyResources(this._deniedLabel, "_deniedLabel");
			this._deniedLabel.Font = null;
			this._deniedLabel.Name = "_deniedLabel";
			// 
			// _grantedLabel
			// 
			this._grantedLabel.AccessibleDescription = null;
			this._grantedLabel.AccessibleName = null;
			resources.ApplyResources(this._grantedLabel, "_grantedLabel");
			this._grantedLabel.Font = null;
			this._grantedLabel.Name = "_grantedLabel";
			// 
			// _clearedDeniedPictureBox
			// 
			this._clearedDeniedPictureBox.AccessibleDescription = null;
			this._clearedDeniedPictureBox.AccessibleName = null;
			resources.ApplyResources(this._clearedDeniedPictureBox, "_clearedDeniedPictureBox");
			this._clearedDeniedPictureBox.BackgroundImage = null;
			this._clearedDeniedPictureBox.Font = null;
			this._clearedDeniedPictureBox.ImageLocation = null;
			this._clearedDeniedPictureBox.Name = "_clearedDeniedPictureBox";
			this._clearedDeniedPictureBox.TabStop = false;
			// 
			// _clearedGrantedPictureBox
			// 
			this._clearedGrantedPictureBox.AccessibleDescription = null;
			this._clearedGrantedPictureBox.AccessibleName = null;
			resources.ApplyResources(this._clearedGrantedPictureBox, "_clearedGrantedPictureBox");
			this._clearedGrantedPictureBox.BackgroundImage = null;
			this._clearedGrantedPictureBox.Font = null;
			this._clearedGrantedPictureBox.ImageLocation = null;
			this._clearedGrantedPictureBox.Name = "_clearedGrantedPictureBox";
			this._clearedGrantedPictureBox.TabStop = false;
			// 
			// _deniedPictureBox
			// 
			this._deniedPictureBox.AccessibleDescription = null;
			this._deniedPictureBox.AccessibleName = null;
			resources.ApplyResources(this._deniedPictureBox, "_deniedPictureBox");
			this._deniedPictureBox.BackgroundImage = null;
			this._deniedPictureBox.Font = null;
			this._deniedPictureBox.ImageLocation = null;
			this._deniedPictureBox.Name = "_deniedPictureBox";
			this._deniedPictureBox.TabStop = false;
			// 
			// _grantedPictureBox
			// 
			this._grantedPictureBox.AccessibleDescription = null;
			this._grantedPictureBox.AccessibleName = null;
			resources.ApplyResources(this._grantedPictureBox, "_grantedPictureBox");
			this._grantedPictureBox.BackgroundImage = null;
			this._grantedPictureBox.Font = null;
			this._grantedPictureBox.ImageLocation = null;
			this._grantedPictureBox.Name = "_grantedPictureBox";
			this._grantedPictureBox.TabStop = false;
			// 
			// _permissionsToolBar
			// 
			this._permissionsToolBar.AccessibleDescription = null;
			this._permissionsToolBar.AccessibleName = null;
			resources.ApplyResources(this._permissionsToolBar, "_permissionsToolBar");
			this._permissionsToolBar.BackgroundImage = null;
			this._permissionsToolBar.Font = null;
			this._permissionsToolBar.Guid = new System.Guid("073bb1e6-3a4d-4493-83f2-3c39fc01c1d1");
			this._permissionsToolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
																						 this._grantPermissionButtonItem,
																						 this._denyPermissionButtonItem,
																						 this._clearPermissionButtonItem});
			this._permissionsToolBar.Name = "_permissionsToolBar";
			this._permissionsToolBar.Renderer = new TD.SandBar.WhidbeyRenderer();
			// 
			// _grantPermissionButtonItem
			// 
			this._grantPermissionButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_grantPermissionButtonItem.Icon")));
			resources.ApplyResources(this._grantPermissionButtonItem, "_grantPermissionButtonItem");
			this._grantPermissionButtonItem.Activate += new System.EventHandler(this.OnGrantPermissionButtonItemActivate);
			// 
			// _denyPermissionButtonItem
			// 
			this._denyPermissionButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_denyPermissionButtonItem.Icon")));
			resources.ApplyResources(this._denyPermissionButtonItem, "_denyPermissionButtonItem");
			this._denyPermissionButtonItem.Activate += new System.EventHandler(this.OnDenyPermissionButtonItemActivate);
			// 
			// _clearPermissionButtonItem
			// 
			this._clearPermissionButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_clearPermissionButtonItem.Icon")));
			resources.ApplyResources(this._clearPermissionButtonItem, "_clearPermissionButtonItem");
			this._clearPermissionButtonItem.Activate += new System.EventHandler(this.OnClearPermissionButtonItemActivate);
			// 
			// _closeButton
			// 
			this._closeButton.AccessibleDescription = null;
			this._closeButton.AccessibleName = null;
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.BackgroundImage = null;
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._closeButton.Font = null;
			this._closeButton.Name = "_closeButton";
			// 
			// _divider
			// 
			this._divider.AccessibleDescription = null;
			this._divider.AccessibleName = null;
			resources.ApplyResources(this._divider, "_divider");
			this._divider.BackgroundImage = null;
			this._divider.Font = null;
			this._divider.Name = "_divider";
			this._divider.TabStop = false;
			// 
			// _note1Label
			// 
			this._note1Label.AccessibleDescription = null;
			this._note1Label.AccessibleName = null;
			resources.ApplyResources(this._note1Label, "_note1Label");
			this._note1Label.Name = "_note1Label";
			// 
			// _note2Label
			// 
			this._note2Label.AccessibleDescription = null;
			this._note2Label.AccessibleName = null;
			resources.ApplyResources(this._note2Label, "_note2Label");
			this._note2Label.Font = null;
			this._note2Label.Name = "_note2Label";
			// 
			// PermissionsDialog
			// 
			this.AcceptButton = this._closeButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this._closeButton;
			this.Controls.Add(this._note2Label);
			this.Controls.Add(this._note1Label);
			this.Controls.Add(this._divider);
			this.Controls.Add(this._actionsTreeTableView);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._permissionsPanel);
			this.Controls.Add(this._permissionsLabel);
			this.Controls.Add(this._actionsLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PermissionsDialog";
			this.ShowInTaskbar = false;
			this._permissionsPanel.ResumeLayout(false);
			this._legendPanel.ResumeLayout(false);
			this._legendPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._clearedDeniedPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._clearedGrantedPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._deniedPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._grantedPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Windows Form Designer generated code

		/// <summary>
		/// Sets up both tree models for the primary project, fills the owner note and computes the
		/// initial control states.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			// With no primary project the handle is -1, and that value is still passed to both
			// models and to the group lookup.
			_nProjectHandle = project != null ? project.Handle : -1;
			_actionsTreeTableView.Model = new ActionsTreeTableModel(_nProjectHandle);
			_permissionsTreeTableView.Model = new GroupPermissionTreeTableModel(_nProjectHandle);
			
			// Get the owner's name
			IGroup ownerGroup = null;
			// Takes the first group flagged as the owner group; its name is inserted into the note
			// text.
			foreach (IGroup group in Common.UserMgmt.GetGroups(_nProjectHandle))
			{
				if (group.IsOwnerGroup)
				{
					ownerGroup = group;
					break;
				}
			}
			System.Diagnostics.Debug.Assert (ownerGroup != null);
			
			// Display message
			_note2Label.Text = string.Format (SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "OwnerIsAllowedToDoEverything"), ownerGroup.Name);

			// Runs after the models are set, because it reads both trees' selections and nodes.
			UpdateControlStates();
		}
		
		/// <summary>
		/// Enables the toolbar and recomputes every group row's icon. Each row's state is found for
		/// each selected permission, and a single state is kept only if all of them agree. For
		/// example, if a group is Granted for both selected permissions, the row shows Granted. If
		/// it is Granted for one and ClearedDenied for the other, the row shows None.
		/// </summary>
		private void UpdateControlStates()
		{
			// See which permissions currently are selected
			IPermissionChecker[] checkers;
			IPermission[] selectedPermissions = GetSelectedPermissions (out checkers);
			
			// See which groups currently are selected
			IGroup[] selectedGroups = GetSelectedGroups();
			
			// Get the states
			System.Diagnostics.Debug.Assert (selectedPermissions != null);
			System.Diagnostics.Debug.Assert (selectedGroups != null);
			// The buttons need at least one permission and at least one group selected; if either
			// list is empty, all three are disabled.
			bool bAreAllEnabled = (selectedPermissions.Length > 0) && (selectedGroups.Length > 0);

			// Enable or disable the toolbar items
			_grantPermissionButtonItem.Enabled = bAreAllEnabled;
			_denyPermissionButtonItem.Enabled = bAreAllEnabled;
			_clearPermissionButtonItem.Enabled = bAreAllEnabled;
			
			// Check which icons need to be displayed
			foreach (TreeTableViewNode node in _permissionsTreeTableView.Nodes)
			{
				// Group rows are taken from the top-level nodes of the permissions tree.
				GroupPermissionTreeTableNode groupPermissionNode = _permissionsTreeTableView.GetModelNode (node) as GroupPermissionTreeTableNode;
				
				// Default is neutral
				GroupPermission groupPermission = GroupPermission.None;
				
				// Go through all selected permissions
				for (int i = 0; i < selectedPermissions.Length; i++)
				{
					IPermission permission = selectedPermissions[i];
					IPermissionChecker checker = checkers[i];
					PermissionState grantedOnlyPermissionState;
					// Object-bound permissions get their own state from the object's access
					// property; other checkers are asked directly with false.
					if (checker is IObjectPermissionChecker)
						grantedOnlyPermissionState = GetUnresolvedObjectPermission (groupPermissionNode.Group.Id, permission, (IObjectPermissionChecker) checker);
					else
						grantedOnlyPermissionState = checker.GetPermissionState (groupPermissionNode.Group.Id, permission.Id, false);
					
					// Get state
					PermissionState clearedGrantedPermissionState = checker.GetPermissionState (groupPermissionNode.Group.Id, permission.Id, true);
					// Maps the two queries to one of the four legend states. When the first query
					// says Cleared, the second query (with true) decides between ClearedGranted
					// and ClearedDenied. Otherwise, Granted or Denied is used directly. Anything
					// else leaves the state as None.
					GroupPermission groupPermission2 = GroupPermission.None;
					if (grantedOnlyPermissionState == PermissionState.Cleared)
					{
						if (clearedGrantedPermissionState == PermissionState.Granted)
							groupPermission2 = GroupPermission.ClearedGranted;
						else if (clearedGrantedPermissionState == PermissionState.Denied)
							groupPermission2 = GroupPermission.ClearedDenied;
					}
					else
					{
						if (grantedOnlyPermissionState == PermissionState.Granted)
							groupPermission2 = GroupPermission.Granted;
						else if (grantedOnlyPermissionState == PermissionState.Denied)
							groupPermission2 = GroupPermission.Denied;
					}
					
					// Combine the state of the last with the ones already checked
					if (i == 0)
						// First permission checked
						groupPermission = groupPermission2;
					else if (groupPermission != groupPermission2)
					{
						// Current permission's state differs from states of formerly checked permissions
						groupPermission = GroupPermission.None;
						// Once one selected permission disagrees with the earlier ones, the row is
						// None whatever the rest say, so the loop stops early.
						break;
					}
				}
				
				// Update model
				groupPermissionNode.GroupPermission = groupPermission;
				// Notifies the model that this row changed, using the row's index under the
				// sentinel, so the view redraws its icon.
				_permissionsTreeTableView.Model.RaiseChanged (new TreeTableModelEventArgs (null, _permissionsTreeTableView.Model.Sentinel.GetIndex (groupPermissionNode), groupPermissionNode));
			}
		}

		/// <summary>
		/// Determines whether a object permission could apply or has muted to granted.
		/// </summary>
		private PermissionState GetUnresolvedObjectPermission (Guid groupId, IPermission permission, IObjectPermissionChecker iObjectPermissionChecker)
		{
			// Find the object to this permission
			ObjectPermissionKind objectPermissionKind;
			// Resolves the permission to the object it protects and to the kind of access. An
			// empty object guid means no object applies, so the result is Cleared.
			Guid objectGuid = iObjectPermissionChecker.GetObjectGuid (_nProjectHandle, permission.Id, out objectPermissionKind);
			if (objectGuid == Guid.Empty)
				return PermissionState.Cleared;
			
			// Get the object's object access property
			IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub (_nProjectHandle, objectGuid);
			// Objects without an access property have no per-group setting, so the result is
			// Cleared.
			IObjectAccessProperty objectAccessProperty = metaObjectStub.GetProperty (GUID_OBJECTACCESSPROPERTY) as IObjectAccessProperty;
			if (objectAccessProperty == null)
				return PermissionState.Cleared;
			
			// Get the permission id
			Guid objectPermissionId = objectAccessProperty.GetPermissionId (objectPermissionKind.ToString());
			// The access kind's enum name is the key for the object-level permission id; if no id
			// is found, the result is Cleared.
			if (objectPermissionId == Guid.Empty)
				return PermissionState.Cleared;
			
			// Get its state
			if (objectAccessProperty.IsPermissionSpecified (groupId, objectPermissionId))
			{
				// Only an explicitly specified entry yields Granted or Denied; an unspecified one
				// is Cleared.
				if (objectAccessProperty.IsPermissionGranted (groupId, objectPermissionId))
					return PermissionState.Granted;
				else
					return PermissionState.Denied;
			}
			else
				return PermissionState.Cleared;
		}

		/// <summary>
		/// Returns the selected permissions, and through checkers the checker for each one, as
		/// parallel arrays with matching indexes. With nothing selected, both arrays are empty
		/// rather than null.
		/// </summary>
		private IPermission[] GetSelectedPermissions(out IPermissionChecker[] checkers)
		{
			System.Collections.ArrayList permissions = new System.Collections.ArrayList();
			System.Collections.ArrayList permissionCheckers = new System.Collections.ArrayList();
			
			// Fill the collection 'permissions' with all selected permissions
			foreach (TreeTableViewNode viewNode in _actionsTreeTableView.SelectedNodes)
			{
				TargetTreeTableNode targetTreeTableNode = _actionsTreeTableView.GetModelNode (viewNode) as TargetTreeTableNode;
				if (targetTreeTableNode != null)
				{
					permissions.Add (targetTreeTableNode.Permission);
					permissionCheckers.Add (targetTreeTableNode.GetPermissionChecker());
				}
			}
			
			// Copy the collection to an array and return it
			IPermission[] selectedPermissions = new IPermission[permissions.Count];
			permissions.CopyTo (selectedPermissions);
			checkers = new IPermissionChecker[permissionCheckers.Count];
			permissionCheckers.CopyTo (checkers);
			return selectedPermissions;
		}
		
		/// <summary>
		/// Collects the Group of each selected row in the groups tree; with no selection it returns
		/// an empty array.
		/// </summary>
		private IGroup[] GetSelectedGroups()
		{
			System.Collections.ArrayList groups = new System.Collections.ArrayList();
			
			// Fill the collection 'groups' with all selected groups
			foreach (TreeTableViewNode viewNode in _permissionsTreeTableView.SelectedNodes)
			{
				GroupPermissionTreeTableNode groupPermissionTreeTableNode = _permissionsTreeTableView.GetModelNode (viewNode) as GroupPermissionTreeTableNode;
				if (groupPermissionTreeTableNode != null)
					groups.Add (groupPermissionTreeTableNode.Group);
			}
			
			// Copy the collection to an array and return it
			IGroup[] selectedGroups = new IGroup[groups.Count];
			groups.CopyTo (selectedGroups);
			return selectedGroups;
		}
		
		/// <summary>
		/// Writes one state for every selected permission and group pair. The work is grouped so
		/// that each distinct checker is called once with all of its permission ids and all
		/// selected group ids.
		/// </summary>
		private void SetPermissionState (PermissionState permissionState)
		{
			try
			{
				// Show a wait cursor as this could take a while
				this.Cursor = Cursors.WaitCursor;
				
				// Get the selected permissions and their checkers
				IPermissionChecker[] checkers;
				IPermission[] permissions = GetSelectedPermissions (out checkers);
				
				// Get selected groups
				IGroup[] groups = GetSelectedGroups();
				
				// Transform groups into guids
				System.Diagnostics.Debug.Assert (permissions != null);
				System.Diagnostics.Debug.Assert (groups != null);
				// Group ids are computed once and reused for every checker call.
				Guid[] groupGuids = new Guid[groups.Length];
				for (int i = 0; i < groupGuids.Length; i++)
					groupGuids[i] = groups[i].Id;
				
				// Make temporary modifiable copies of the permissions and checker arrays
				System.Collections.ArrayList permissionArrayList = new System.Collections.ArrayList (permissions);
				// These copies are consumed as permissions are handed to their checker; the loop
				// ends when both are empty.
				System.Collections.ArrayList checkerArrayList = new System.Collections.ArrayList (checkers);
				System.Diagnostics.Debug.Assert (permissionArrayList.Count == checkerArrayList.Count);
				
				// Go through all entries
				while (permissionArrayList.Count > 0)
				{
					// Create list of permissions using the first permission's checker
					IPermissionChecker checker = (IPermissionChecker) checkerArrayList[0];
					System.Collections.ArrayList permissionGuidsWithThisChecker = new System.Collections.ArrayList();
					// Walks backwards so RemoveAt does not shift indexes still to be visited.
					// Checkers are matched by reference. For checkers [A, B, A], the first pass
					// collects the permissions at indexes 2 and 0 for A, and the second pass
					// collects the permission at index 1 for B.
					for (int i = permissionArrayList.Count - 1; i >= 0; i--)
					{
						if (checkerArrayList[i] == checker)
						{
							// Same checker, add id to list and remove entries from copies of original arrays
							permissionGuidsWithThisChecker.Add (((IPermission) permissionArrayList[i]).Id);
							permissionArrayList.RemoveAt (i);
							checkerArrayList.RemoveAt (i);
						}
					}
					
					// Convert list into array
					Guid[] permissionGuids = new Guid[permissionGuidsWithThisChecker.Count];
					// The ids are in reverse selection order because of the backward walk.
					permissionGuidsWithThisChecker.CopyTo (permissionGuids);
					
					// Set new state (use enhanced interface if available)
					if (Common.UserMgmt is IUserManagement3)
						((IUserManagement3) Common.UserMgmt).SetPermissionState (checker, groupGuids, permissionGuids, permissionState);
					else
						checker.SetPermissionState (groupGuids, permissionGuids, permissionState);
				}
			}
			catch (Exception ex)
			{
				// An exception ends the loop. Checkers already called keep their changes, and the
				// remaining checkers are skipped. The error message is shown to the user.
				SystemInstances.Engine.MessageService.Error (ex.Message);
			}
			finally
			{
				// End the wait cursor
				this.Cursor = Cursors.Default;
			}
			
			// Update state of content dependent controls
			UpdateControlStates();
		}

		/// <summary>
		/// A change in the actions selection alters which permissions are merged into each row's
		/// icon.
		/// </summary>
		private void OnActionsTreeTableViewSelectionChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// A change in the groups selection can enable or disable the toolbar buttons.
		/// </summary>
		private void OnPermissionsTreeTableViewSelectionChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}
		
		/// <summary>
		/// Grant applies PermissionState.Granted to every selected permission and group pair.
		/// </summary>
		private void OnGrantPermissionButtonItemActivate(object sender, System.EventArgs e)
		{
			SetPermissionState (PermissionState.Granted);
		}
		
		/// <summary>
		/// Deny applies PermissionState.Denied to every selected permission and group pair.
		/// </summary>
		private void OnDenyPermissionButtonItemActivate(object sender, System.EventArgs e)
		{
			SetPermissionState (PermissionState.Denied);
		}

		/// <summary>
		/// Clear writes PermissionState.Cleared, which the icons then show as ClearedGranted,
		/// ClearedDenied or None, depending on the second query in UpdateControlStates.
		/// </summary>
		private void OnClearPermissionButtonItemActivate(object sender, System.EventArgs e)
		{
			SetPermissionState (PermissionState.Cleared);
		}
		
	}
}
