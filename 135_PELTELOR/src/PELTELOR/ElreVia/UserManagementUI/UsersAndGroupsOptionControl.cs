/*
 * Shows the users and groups of the project that was primary when the control was built, and edits
 * that project's session settings for failed logins and auto logout. OnLoad fills two tree-table
 * models, binds them to their views and copies the session values into the checkboxes and up-down
 * fields. The add, edit and remove buttons open user or group dialogs, or remove entries through
 * the user management API. Save writes the settings back. Every call uses the project handle
 * stored by the constructor, and both models are shut down when the window handle is destroyed.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using System.Collections;
using PELTELOR.ElreVia.Core.OnlineHelp;

using Common = PELTELOR.ElreVia.UserManagementUI.Common;



namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// Options user control for user and group management.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.UserManagementUI.ProjectSettings.chm::/core_usermanagementui_projectsettings_home.htm")]
	public class UsersAndGroupsOptionControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TabControl _tabControl;
		private System.Windows.Forms.TabPage _usersTabPage;
		private System.Windows.Forms.Button _addUserButton;
		private System.Windows.Forms.Button _editUserButton;
		private System.Windows.Forms.Button _removeUserButton;
		private TreeTableView _userTreeTableView;
		/// <summary>
		/// Created with the control, filled by Initialize in OnLoad, shown by _userTreeTableView
		/// and shut down in OnHandleDestroyed. _groupsModel goes through the same steps.
		/// </summary>
		private UsersTreeTableModel _usersModel		= new UsersTreeTableModel();
		private System.Windows.Forms.TabPage _groupsTabPage;
		private System.Windows.Forms.Button _addGroupButton;
		private System.Windows.Forms.Button _editGroupButton;
		private System.Windows.Forms.Button _removeGroupButton;
		private TreeTableView _groupsTreeTableView;
		private GroupsTreeTableModel _groupsModel	= new GroupsTreeTableModel();
		private System.Windows.Forms.TabPage _settingsTabPage;
		private System.Windows.Forms.Label _autoLogoutLabel;
		private System.Windows.Forms.NumericUpDown _autoLogoutUpDown;
		private System.Windows.Forms.CheckBox _autoLogoutCheckBox;
		private System.Windows.Forms.NumericUpDown _trialsUpDown;
		private System.Windows.Forms.CheckBox _trialsCheckBox;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Read once in the constructor and passed to the models, the dialogs and every
		/// Common.UserMgmt call. A later change of primary project does not affect this control.
		/// </summary>
		private int _nProjectHandle;

		/// <summary>
		/// Initialization.
		/// </summary>
		public UsersAndGroupsOptionControl()
		{
			InitializeComponent();
			IProject primaryProject			= SystemInstances.Engine.Projects.PrimaryProject;
			// With no primary project the handle is -1, and that value is passed on unchanged to
			// every later call.
			_nProjectHandle					= primaryProject != null ? primaryProject.Handle : -1;
		}

		/// <summary>
		/// Save this option category.
		/// </summary>
		/// <param name="stMessage"></param>
		/// <param name="failedControl"></param>
		/// <returns>True: options have been saved.</returns>
		public bool Save(ref string stMessage, ref Control failedControl)
		{
			// The session is fetched again for each property. stMessage and failedControl are
			// never written, and the method returns true whenever no exception is thrown.
			Common.UserMgmt.GetSession(_nProjectHandle).EnableMaxAuthenticationTrials	= _trialsCheckBox.Checked;
			Common.UserMgmt.GetSession(_nProjectHandle).MaxAuthenticationTrials			= (int)_trialsUpDown.Value;
			Common.UserMgmt.GetSession(_nProjectHandle).EnableMaxTimeOfInactivity		= _autoLogoutCheckBox.Checked;
			// The up-down holds minutes, which are split into hours and minutes. For example, 90
			// gives TimeSpan(1, 30, 0). The range of 1 to 180 keeps the hours at 3 or less.
			Common.UserMgmt.GetSession(_nProjectHandle).MaxTimeOfInactivity				= new TimeSpan((int)_autoLogoutUpDown.Value/60, (int)_autoLogoutUpDown.Value%60, 0);
			
			return true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		/// <summary>
		/// Read all data from engine.
		/// </summary>
		/// <param name="e">Event context.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			try
			{
				// The finally block restores the default cursor even if loading throws.
				Cursor					= Cursors.WaitCursor;

				//Load user and group models
				_usersModel.Initialize(_nProjectHandle);
				// Both models are initialized with the same handle that Save writes to, so the
				// lists and the settings refer to one project.
				_groupsModel.Initialize(_nProjectHandle);
				_userTreeTableView.Model		= _usersModel;
				_groupsTreeTableView.Model		= _groupsModel;
				// The name columns (and the full names) fit their rows, the groups' once their tab shows (under Mono they kept a
				// fixed width: "Is member of Ev").
				_userTreeTableView.AdjustColumnWidth(0, true);
				_userTreeTableView.AdjustColumnWidth(1, true);
				// This handler runs on every tab switch, whichever tab is selected, and is added
				// again each time OnLoad runs.
				_tabControl.SelectedIndexChanged += delegate { _groupsTreeTableView.AdjustColumnWidth(0, true); };
				
				//Load authentication settings
				_trialsCheckBox.Checked						= Common.UserMgmt.GetSession(_nProjectHandle).EnableMaxAuthenticationTrials;
				// NumericUpDown.Value throws when it is given a value outside Minimum..Maximum,
				// here 1 to 10. A stored value outside that range ends the load at this line.
				_trialsUpDown.Value							= Common.UserMgmt.GetSession(_nProjectHandle).MaxAuthenticationTrials;
				_autoLogoutCheckBox.Checked					= Common.UserMgmt.GetSession(_nProjectHandle).EnableMaxTimeOfInactivity;
				TimeSpan tsInactivity						= Common.UserMgmt.GetSession(_nProjectHandle).MaxTimeOfInactivity;
				// Only Hours and Minutes are read, so days and seconds are lost. For example, 1 h
				// 30 min gives 90. The result must lie between 1 and 180, or the assignment
				// throws.
				_autoLogoutUpDown.Value						= 60*tsInactivity.Hours + tsInactivity.Minutes;
				
				// Runs after the checkboxes are set, so each up-down's enabled state matches its
				// checkbox. Setting Checked only raises CheckedChanged when the value actually
				// changes.
				UpdateControlStates();
			}
			finally
			{
				Cursor					= Cursors.Default;
			}
		}

		/// <summary>
		/// Windows is going to destroy the window.
		/// We're still connected to the engine.
		/// </summary>
		/// <param name="e">Event context.</param>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			// The models are shut down after the base handler has run, while the engine is still
			// connected.
			_usersModel.Shutdown();
			_groupsModel.Shutdown();
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UsersAndGroupsOptionControl));
			this._tabControl = new System.Windows.Forms.TabControl();
			this._usersTabPage = new System.Windows.Forms.TabPage();
			this._addUserButton = new System.Windows.Forms.Button();
			this._editUserButton = new System.Windows.Forms.Button();
			this._removeUserButton = new System.Windows.Forms.Button();
			this._userTreeTableView = new TreeTableView();
			this._groupsTabPage = new System.Windows.Forms.TabPage();
			this._addGroupButton = new System.Windows.Forms.Button();
			this._editGroupButton = new System.Windows.Forms.Button();
			this._removeGroupButton = new System.Windows.Forms.Button();
			this._groupsTreeTableView = new TreeTableView();
			this._settingsTabPage = new System.Windows.Forms.TabPage();
			this._autoLogoutLabel = new System.Windows.Forms.Label();
			this._autoLogoutUpDown = new System.Windows.Forms.NumericUpDown();
			this._autoLogoutCheckBox = new System.Windows.Forms.CheckBox();
			this._trialsUpDown = new System.Windows.Forms.NumericUpDown();
			this._trialsCheckBox = new System.Windows.Forms.CheckBox();
			this._tabControl.SuspendLayout();
			this._usersTabPage.SuspendLayout();
			this._groupsTabPage.SuspendLayout();
			this._settingsTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._autoLogoutUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._trialsUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// _tabControl
			// 
			this._tabControl.AccessibleDescription = null;
			this._tabControl.AccessibleName = null;
			resources.ApplyResources(this._tabControl, "_tabControl");
			this._tabControl.BackgroundImage = null;
			this._tabControl.Controls.Add(this._usersTabPage);
			this._tabControl.Controls.Add(this._groupsTabPage);
			this._tabControl.Controls.Add(this._settingsTabPage);
			this._tabControl.Font = null;
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			// 
			// _usersTabPage
			// 
			this._usersTabPage.AccessibleDescription = null;
			this._usersTabPage.AccessibleName = null;
			resources.ApplyResources(this._usersTabPage, "_usersTabPage");
			this._usersTabPage.BackgroundImage = null;
			this._usersTabPage.Controls.Add(this._addUserButton);
			this._usersTabPage.Controls.Add(this._editUserButton);
			this._usersTabPage.Controls.Add(this._removeUserButton);
			this._usersTabPage.Controls.Add(this._userTreeTableView);
			this._usersTabPage.Font = null;
			this._usersTabPage.Name = "_usersTabPage";
			this._usersTabPage.UseVisualStyleBackColor = true;
			// 
			// _addUserButton
			// 
			this._addUserButton.AccessibleDescription = null;
			this._addUserButton.AccessibleName = null;
			resources.ApplyResources(this._addUserButton, "_addUserButton");
			this._addUserButton.BackgroundImage = null;
			this._addUserButton.Font = null;
			this._addUserButton.Name = "_addUserButton";
			this._addUserButton.Click += new System.EventHandler(this.OnAddUserButtonClick);
			// 
			// _editUserButton
			// 
			this._editUserButton.AccessibleDescription = null;
			this._editUserButton.AccessibleName = null;
			resources.ApplyResources(this._editUserButton, "_editUserButton");
			this._editUserButton.BackgroundImage = null;
			this._editUserButton.Font = null;
			this._editUserButton.Name = "_editUserButton";
			this._editUserButton.Click += new System.EventHandler(this.OnEditUserButtonClick);
			// 
			// _removeUserButton
			// 
			this._removeUserButton.AccessibleDescription = null;
			this._removeUserButton.AccessibleName = null;
			resources.ApplyResources(this._removeUserButton, "_removeUserButton");
			this._removeUserButton.BackgroundImage = null;
			this._removeUserButton.Font = null;
			this._removeUserButton.Name = "_removeUserButton";
			this._removeUserButton.Click += new System.EventHandler(this.OnRemoveUserButtonClick);
			// 
			// _userTreeTableView
			// 
			this._userTreeTableView.AccessibleDescription = null;
			this._userTreeTableView.AccessibleName = null;
			resources.ApplyResources(this._userTreeTableView, "_userTreeTableView");
			this._userTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._userTreeTableView.BackgroundImage = null;
			this._userTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._userTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._userTreeTableView.Font = null;
			this._userTreeTableView.GridLines = false;
			this._userTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._userTreeTableView.HideSelection = false;
			this._userTreeTableView.ImmediateEdit = false;
			this._userTreeTableView.Indent = 20;
			this._userTreeTableView.KeepColumnWidthsAdjusted = true;
			this._userTreeTableView.Model = null;
			this._userTreeTableView.MultiSelect = true;
			this._userTreeTableView.Name = "_userTreeTableView";
			this._userTreeTableView.OpenEditOnDblClk = false;
			this._userTreeTableView.Scrollable = true;
			this._userTreeTableView.ShowLines = true;
			this._userTreeTableView.ShowPlusMinus = true;
			this._userTreeTableView.ShowRootLines = true;
			this._userTreeTableView.DoubleClick += new System.EventHandler(this.OnUserTreeTableViewDoubleClick);
			this._userTreeTableView.SelectionChanged += new System.EventHandler(this.OnUserTreeTableViewSelectionChanged);
			// 
			// _groupsTabPage
			// 
			this._groupsTabPage.AccessibleDescription = null;
			this._groupsTabPage.AccessibleName = null;
			resources.ApplyResources(this._groupsTabPage, "_groupsTabPage");
			this._groupsTabPage.BackgroundImage = null;
			this._groupsTabPage.Controls.Add(this._addGroupButton);
			this._groupsTabPage.Controls.Add(this._editGroupButton);
			this._groupsTabPage.Controls.Add(this._removeGroupButton);
			this._groupsTabPage.Controls.Add(this._groupsTreeTableView);
			this._groupsTabPage.Font = null;
			this._groupsTabPage.Name = "_groupsTabPage";
			this._groupsTabPage.UseVisualStyleBackColor = true;
			// 
			// _addGroupButton
			// 
			this._addGroupButton.AccessibleDescription = null;
			this._addGroupButton.AccessibleName = null;
			resources.ApplyResources(this._addGroupButton, "_addGroupButton");
			this._addGroupButton.BackgroundImage = null;
			this._addGroupButton.Font = null;
			this._addGroupButton.Name = "_addGroupButton";
			this._addGroupButton.Click += new System.EventHandler(this.OnAddGroupButtonClick);
			// 
			// _editGroupButton
			// 
			this._editGroupButton.AccessibleDescription = null;
			this._editGroupButton.AccessibleName = null;
			resources.ApplyResources(this._editGroupButton, "_editGroupButton");
			this._editGroupButton.BackgroundImage = null;
			this._editGroupButton.Font = null;
			this._editGroupButton.Name = "_editGroupButton";
			this._editGroupButton.Click += new System.EventHandler(this.OnEditGroupButtonClick);
			// 
			// _removeGroupButton
			// 
			this._removeGroupButton.AccessibleDescription = null;
			this._removeGroupButton.AccessibleName = null;
			resources.ApplyResources(this._removeGroupButton, "_removeGroupButton");
			this._removeGroupButton.BackgroundImage = null;
			this._removeGroupButton.Font = null;
			this._removeGroupButton.Name = "_removeGroupButton";
			this._removeGroupButton.Click += new System.EventHandler(this.OnRemoveGroupButtonClick);
			// 
			// _groupsTreeTableView
			// 
			this._groupsTreeTableView.AccessibleDescription = null;
			this._groupsTreeTableView.AccessibleName = null;
			resources.ApplyResources(this._groupsTreeTableView, "_groupsTreeTableView");
			this._groupsTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._groupsTreeTableView.BackgroundImage = null;
			this._groupsTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._groupsTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._groupsTreeTableView.Font = null;
			this._groupsTreeTableView.GridLines = false;
			this._groupsTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._groupsTreeTableView.HideSelection = false;
			this._groupsTreeTableView.ImmediateEdit = false;
			this._groupsTreeTableView.Indent = 20;
			this._groupsTreeTableView.KeepColumnWidthsAdjusted = true;
			this._groupsTreeTableView.Model = null;
			this._groupsTreeTableView.MultiSelect = true;
			this._groupsTreeTableView.Name = "_groupsTreeTableView";
			this._groupsTreeTableView.OpenEditOnDblClk = false;
			this._groupsTreeTableView.Scrollable = true;
			this._groupsTreeTableView.ShowLines = true;
			this._groupsTreeTableView.ShowPlusMinus = true;
			this._groupsTreeTableView.ShowRootLines = true;
			this._groupsTreeTableView.DoubleClick += new System.EventHandler(this.OnGroupsTreeTableViewDoubleClick);
			this._groupsTreeTableView.SelectionChanged += new System.EventHandler(this.OnGroupsTreeTableViewSelectionChanged);
			// 
			// _settingsTabPage
			// 
			this._settingsTabPage.AccessibleDescription = null;
			this._settingsTabPage.AccessibleName = null;
			resources.ApplyResources(this._settingsTabPage, "_settingsTabPage");
			this._settingsTabPage.BackgroundImage = null;
			this._settingsTabPage.Controls.Add(this._autoLogoutLabel);
			this._settingsTabPage.Controls.Add(this._autoLogoutUpDown);
			this._settingsTabPage.Controls.Add(this._autoLogoutCheckBox);
			this._settingsTabPage.Controls.Add(this._trialsUpDown);
			this._settingsTabPage.Controls.Add(this._trialsCheckBox);
			this._settingsTabPage.Font = null;
			this._settingsTabPage.Name = "_settingsTabPage";
			this._settingsTabPage.UseVisualStyleBackColor = true;
			// 
			// _autoLogoutLabel
			// 
			this._autoLogoutLabel.AccessibleDescription = null;
			this._autoLogoutLabel.AccessibleName = null;
			resources.ApplyResources(this._autoLogoutLabel, "_autoLogoutLabel");
			this._autoLogoutLabel.Font = null;
			this._autoLogoutLabel.Name = "_autoLogoutLabel";
			// 
			// _autoLogoutUpDown
			// 
			this._autoLogoutUpDown.AccessibleDescription = null;
			this._autoLogoutUpDown.AccessibleName = null;
			resources.ApplyResources(this._autoLogoutUpDown, "_autoLogoutUpDown");
			this._autoLogoutUpDown.Font = null;
			this._autoLogoutUpDown.Maximum = new decimal(new int[] {
            180,
            0,
            0,
            0});
			this._autoLogoutUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._autoLogoutUpDown.Name = "_autoLogoutUpDown";
			this._autoLogoutUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// _autoLogoutCheckBox
			// 
			this._autoLogoutCheckBox.AccessibleDescription = null;
			this._autoLogoutCheckBox.AccessibleName = null;
			resources.ApplyResources(this._autoLogoutCheckBox, "_autoLogoutCheckBox");
			this._autoLogoutCheckBox.BackgroundImage = null;
			this._autoLogoutCheckBox.Font = null;
			this._autoLogoutCheckBox.Name = "_autoLogoutCheckBox";
			this._autoLogoutCheckBox.CheckedChanged += new System.EventHandler(this.OnAutoLogoutCheckBoxCheckedChanged);
			// 
			// _trialsUpDown
			// 
			this._trialsUpDown.AccessibleDescription = null;
			this._trialsUpDown.AccessibleName = null;
			resources.ApplyResources(this._trialsUpDown, "_trialsUpDown");
			this._trialsUpDown.Font = null;
			this._trialsUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this._trialsUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._trialsUpDown.Name = "_trialsUpDown";
			this._trialsUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// _trialsCheckBox
			// 
			this._trialsCheckBox.AccessibleDescription = null;
			this._trialsCheckBox.AccessibleName = null;
			resources.ApplyResources(this._trialsCheckBox, "_trialsCheckBox");
			this._trialsCheckBox.BackgroundImage = null;
			this._trialsCheckBox.Font = null;
			this._trialsCheckBox.Name = "_trialsCheckBox";
			this._trialsCheckBox.CheckedChanged += new System.EventHandler(this.OnTrialsCheckBoxCheckedChanged);
			// 
			// UsersAndGroupsOptionControl
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._tabControl);
			this.Name = "UsersAndGroupsOptionControl";
			this._tabControl.ResumeLayout(false);
			this._usersTabPage.ResumeLayout(false);
			this._groupsTabPage.ResumeLayout(false);
			this._settingsTabPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._autoLogoutUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._trialsUpDown)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Set enabled state of controls.
		/// </summary>
		private void UpdateControlStates()
		{
			// Only selected view nodes whose model node is a user or group node are counted, and
			// any other kind of row is ignored. Edit needs exactly one counted node and remove
			// needs at least one.
			int nCountOfSelectedUsersInTree			= 0;
			int nCountOfSelectedGroupsInTree		= 0;

			//Get count of selected users and groups
			foreach (TreeTableViewNode ttvnode in _userTreeTableView.SelectedNodes)
			{
				UserTreeTableNode node				= _userTreeTableView.GetModelNode(ttvnode) as UserTreeTableNode;
				if (node != null)
					nCountOfSelectedUsersInTree++;
			}
			foreach (TreeTableViewNode ttvnode in _groupsTreeTableView.SelectedNodes)
			{
				GroupTreeTableNode node				= _groupsTreeTableView.GetModelNode(ttvnode) as GroupTreeTableNode;
				if (node != null)
					nCountOfSelectedGroupsInTree++;
			}

			//Enable or disable the buttons
			_addUserButton.Enabled					= true;
			// For example, with two users selected, Remove is enabled and Edit is disabled.
			_editUserButton.Enabled					= (nCountOfSelectedUsersInTree == 1);
			_removeUserButton.Enabled				= (nCountOfSelectedUsersInTree > 0);
			_addGroupButton.Enabled					= true;
			_editGroupButton.Enabled				= (nCountOfSelectedGroupsInTree == 1);
			_removeGroupButton.Enabled				= nCountOfSelectedGroupsInTree > 0;

			//Enable or disable the up down controls
			_trialsUpDown.Enabled					= _trialsCheckBox.Checked;
			_autoLogoutUpDown.Enabled				= _autoLogoutCheckBox.Checked;
		}

		/// <summary>
		/// Add an user.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnAddUserButtonClick(object sender, System.EventArgs e)
		{
			UserDialog usrDlg		= new UserDialog();
			usrDlg.Initialize(_nProjectHandle, null);
			//New user shall be selected
			if (usrDlg.ShowDialog(this) == DialogResult.OK)
			{
				// If no view node is found, nothing is selected. Otherwise DeselectAll runs first,
				// so the new user is the only selected row.
				UserTreeTableNode node			= _usersModel.GetNode(usrDlg.User.Id);		//the new user is in the model
				TreeTableViewNode ttvnode		= _userTreeTableView.GetViewNode(node);		//receive a corresponding representation node
                if (ttvnode != null)
				{
					_userTreeTableView.DeselectAll();
					ttvnode.Selected			= true;					//select the node this new user is associated with
					ttvnode.Focus(0);
					_userTreeTableView.Focus();
				}
			}
		}

		/// <summary>
		/// Edit user.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnEditUserButtonClick(object sender, System.EventArgs e)
		{
			// Only the first selected node is used. With no selection, null is passed to
			// GetModelNode, and the dialog opens only when a user node comes back.
			TreeTableViewNode ttvnode		= _userTreeTableView.SelectedNodes.Count>0 ? _userTreeTableView.SelectedNodes[0] : null;
			UserTreeTableNode unode			= _userTreeTableView.GetModelNode(ttvnode) as UserTreeTableNode;
			if (unode != null)
			{
				UserDialog usrDlg			= new UserDialog();
				usrDlg.Initialize(_nProjectHandle, unode.User);
				// The dialog result is ignored; only focus returns to the tree.
				usrDlg.ShowDialog(this);
				_userTreeTableView.Focus();
			}
		}

		/// <summary>
		/// Remove user.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnRemoveUserButtonClick(object sender, System.EventArgs e)
		{
			// All ids are gathered before any removal, so no removal runs while SelectedNodes is
			// being enumerated.
			ArrayList UserIDsList = new ArrayList();

			//Prepare list of users which shall be removed
			foreach (TreeTableViewNode ttvnode in _userTreeTableView.SelectedNodes)
			{
				UserTreeTableNode node			= _userTreeTableView.GetModelNode(ttvnode) as UserTreeTableNode;
				if (node != null)
					UserIDsList.Add(node.User.Id);
			}
			//Now remove the user
			foreach(Guid userId in UserIDsList)
			{
				try
				{
					// A failed removal is reported through the message service, and the loop goes
					// on with the next id.
					Common.UserMgmt.GetUsers(_nProjectHandle).Remove(userId);
				}
				catch(Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
			_userTreeTableView.Focus();
		}

		/// <summary>
		/// In the user tree selection has been changed.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnUserTreeTableViewSelectionChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// Treat as 'Edit User...'.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnUserTreeTableViewDoubleClick(object sender, System.EventArgs e)
		{
			// Does the same as the Edit button, with this control passed as the sender.
			OnEditUserButtonClick(this, EventArgs.Empty);
		}

		/// <summary>
		/// Treat as 'Edit Group...'.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnGroupsTreeTableViewDoubleClick(object sender, System.EventArgs e)
		{
			// Does the same as the Edit Group button, opening the dialog only for a selected group
			// node.
			OnEditGroupButtonClick(this, EventArgs.Empty);
		}

		/// <summary>
		/// In the group tree selection has been changed.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnGroupsTreeTableViewSelectionChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// Add an group.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnAddGroupButtonClick(object sender, System.EventArgs e)
		{
			GroupDialog grpDlg		= new GroupDialog();
			grpDlg.Initialize(_nProjectHandle, null);
			//New group shall be selected
			if (grpDlg.ShowDialog(this) == DialogResult.OK)
			{
				// As with users, the new group is selected and focused only when its view node is
				// found.
				GroupTreeTableNode node			= _groupsModel.GetNode(grpDlg.Group.Id);		//the new group is in the model
				TreeTableViewNode ttvnode		= _groupsTreeTableView.GetViewNode(node);	//receive a corresponding representation node
				if (ttvnode != null)
				{
					_groupsTreeTableView.DeselectAll();
					ttvnode.Selected			= true;		//select the node this new group is associated with
					ttvnode.Focus(0);
					_groupsTreeTableView.Focus();
				}
			}
		}

		/// <summary>
		/// Edit group.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnEditGroupButtonClick(object sender, System.EventArgs e)
		{
			// Same rule as for users: the first selected node is used, and only a group node opens
			// the dialog.
			TreeTableViewNode ttvnode		= _groupsTreeTableView.SelectedNodes.Count>0 ? _groupsTreeTableView.SelectedNodes[0] : null;
			GroupTreeTableNode gnode		= _groupsTreeTableView.GetModelNode(ttvnode) as GroupTreeTableNode;
			if (gnode != null)
			{
				GroupDialog grpDlg			= new GroupDialog();
				grpDlg.Initialize(_nProjectHandle, gnode.Group);
				grpDlg.ShowDialog(this);
				_groupsTreeTableView.Focus();
			}
		}

		/// <summary>
		/// Remove group.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnRemoveGroupButtonClick(object sender, System.EventArgs e)
		{
			// Group nodes are stored here rather than ids, and each node's Group.Id is read in the
			// removal loop.
			ArrayList GroupNodesList = new ArrayList();

			foreach (TreeTableViewNode ttvnode in _groupsTreeTableView.SelectedNodes)
			{
				GroupTreeTableNode selNode	= _groupsTreeTableView.GetModelNode(ttvnode) as GroupTreeTableNode;
				if (selNode != null)
					GroupNodesList.Add(selNode);
			}
			foreach (GroupTreeTableNode node in GroupNodesList)
			{
				if (node != null)
				{
					try	
					{
						// Each failure is shown as an error message, and the next group is still
						// removed.
						Common.UserMgmt.GetGroups(_nProjectHandle).Remove(node.Group.Id);
					}
					catch(Exception ex)
					{
						SystemInstances.Engine.MessageService.Error(ex.Message);
					}
				}
			}
			_groupsTreeTableView.Focus();
		}

		/// <summary>
		/// When the check box 'Maximum failed authentication trials' has been clicked, 
		/// enable or disable the up down control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnTrialsCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			// Recomputes the state of every button and up-down, not just _trialsUpDown.
			UpdateControlStates();
		}

		/// <summary>
		/// When the check box 'Auto logout after inactivity in minutes' has been clicked, 
		/// enable or disable the up down control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event context.</param>
		private void OnAutoLogoutCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			// Like the trials handler, this recomputes the state of every button and up-down.
			UpdateControlStates();
		}
	}
}
