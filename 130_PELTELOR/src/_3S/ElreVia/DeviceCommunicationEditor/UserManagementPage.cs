/*
 * Shows and edits a device's users and groups in two tree tables, and acts as an editor page with
 * undo/redo and printing. Initialize stores the communication editor and rights page, disables the
 * page and starts a timer. That timer retries InitializeUserManagement until an online device and
 * its user-management object exist; Reload then fills the list models from XML kept on the device
 * object. Each add, import, edit or delete handler checks device flags, shows a dialog and calls
 * AcquireWriteAccess, then passes an action to RecordAction, which runs it and hands it to the
 * undo manager. Save(true) writes the data back as XML into the device object, and the toolbar
 * exchanges it with the device over a shared connection or with a file. A second timer polls the
 * online device every 500 ms for the logged-on user name.
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Xml;
	using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Online;
    using PELTELOR.ElreVia.DeviceObject;
	using PELTELOR.ElreVia.DeviceEditor;
    using PELTELOR.ElreVia.Controls.Controls;
    using PELTELOR.ElreVia.Controls.Common;
    using TD.SandBar;
    using PELTELOR.ElreVia.Core.Printing;

    /// <summary>
    /// The class is both an editor page and a printable. Its working state is null until the init
    /// timer succeeds: the online device, user management and the two list models.
    /// </summary>
    [AssociatedOnlineHelpTopic("elrevia.chm::/Users_and_Groups.htm")]
	public class UserManagementPage : UserControl, IEditorPage3, IPrintable
	{
		#region Construction/destruction

		/// <summary>
		/// Only builds the designer controls; the page cannot be used until Initialize has been
		/// called.
		/// </summary>
		public UserManagementPage()
        {
            InitializeComponent();
		}

        /// <summary>
        /// Must run before any handler, since the handlers dereference _comEditor, _userMgmt and
        /// _undoMgr. Both arguments are required, and the page stays disabled until the init
        /// timer's retries succeed.
        /// </summary>
        internal void Initialize(DeviceCommunicationEditor comEditor, RightsManagementPage rightsMgmtPage)
        {
            if (comEditor == null)
            {
                throw new ArgumentNullException("comEditor");
            }
            if (rightsMgmtPage == null)
            {
                throw new ArgumentNullException("rightsMgmtPage");
            }

            _comEditor = comEditor;
            _rightsMgmtPage = rightsMgmtPage;

            // Disabling the whole control keeps every button away from a null _userMgmt until
            // InitializeUserManagement enables it again.
            Enabled = false;
            _initTimer.Enabled = true;

            // The undo manager is resolved through the component manager by GUID. CanUndo,
            // CanRedo, RecordAction, Undo and Redo all depend on it.
            _undoMgr = (IUndoManager)ComponentManager.Singleton.CreateInstance(GUID_UNDOMANAGER);
        }

        /// <summary>
        /// Null until InitializeUserManagement has succeeded, or again after it has failed.
        /// </summary>
        internal IDeviceUserManagement UserManagement
        {
            get { return _userMgmt; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#endregion

		#region IEditorPage

		public string PageName
		{
			get
			{
                return Strings.UserManagementPageName;
			}
		}

		public Icon Icon
		{
			get
			{
                // The page supplies no icon of its own.
                return null;
			}
		}

		public Control Control
		{
            get { return this; }
		}

        public string PageIdentifier
        {
            get { return "UserManagementPage"; }
        }

        /// <summary>
        /// Reports that the page has an online mode; the toolbar talks to the online device
        /// directly.
        /// </summary>
        public bool HasOnlineMode
        {
            get { return true; }
        }

		#endregion

		#region UserControl overrides

		/// <summary>
		/// Sets the button states as soon as the views exist. With no model assigned yet, both
		/// selection counts are zero, so the edit and delete buttons start out disabled.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
            base.OnLoad(e);

            UpdateControlStates();
		}
		#endregion

        #region Implementation

        /// <summary>
        /// Runs on every tick until InitializeUserManagement turns the timer off on success. Any
        /// earlier return leaves it running, so the attempt repeats.
        /// </summary>
        private void _initTimer_Tick(object sender, EventArgs e)
        {
            InitializeUserManagement();
		}

        /// <summary>
        /// Does nothing once _userMgmt is set. Otherwise it looks up the online device for the
        /// edited device object and asks it to create the user management. On success it reloads,
        /// stops the init timer and enables the page; every failure path leaves the page disabled.
        /// </summary>
        private void InitializeUserManagement()
        {
            if (_userMgmt != null)
            {
                // Already initialized.
                return;
            }

            // The editor frame is not ready yet. Returning without touching the timer lets the
            // next tick try again.
            if (_comEditor.DeviceEditorFrame == null)
            {
                return;
            }

            try
            {
                IDeviceObject deviceObject = _comEditor.GetDeviceObject(false);
                Debug.Assert(deviceObject != null);

                // The online device is found by the device object's GUID. It must support
                // IOnlineDevice5; any other type gives null here and keeps the page disabled.
                _onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(deviceObject.MetaObject.ObjectGuid) as IOnlineDevice5;
                if (_onlineDevice == null)
                {
                    Enabled = false;
                    return;
                }

                _userMgmt = _onlineDevice.CreateUserManagement();
                if (_userMgmt == null)
                {
                    Enabled = false;
                    return;
                }

                // Reload needs _userMgmt to be set, which is why it follows CreateUserManagement.
                // The timer is stopped only after Reload has returned.
                Reload();
                _initTimer.Enabled = false;
                Enabled = true;
                UpdateControlStates();
            }
            catch
            {
                // Resetting to null makes the early return at the top fail, so the next tick
                // starts the whole setup over.
                _userMgmt = null;
                Enabled = false;
            }
		}

		/// <summary>
		/// Add and import stay enabled at all times. Edit and delete need exactly one top-level
		/// node selected: with a single child node selected the count is 0, so both are disabled.
		/// </summary>
		private void UpdateControlStates()
		{
            int selectedUserNodeCount = SelectedUserNodeCount;
            _addUserButton.Enabled = true;
            _importUsersButton.Enabled = true;
            _editUserButton.Enabled = (selectedUserNodeCount == 1);
            _deleteUserButton.Enabled = (selectedUserNodeCount == 1);

            int selectedGroupNodeCount = SelectedGroupNodeCount;
            _addGroupButton.Enabled = true;
            _importGroupsButton.Enabled = true;
            _editGroupButton.Enabled = (selectedGroupNodeCount == 1);
            _deleteGroupButton.Enabled = (selectedGroupNodeCount == 1);
		}

		/// <summary>
		/// Counts only root nodes (Parent is null), so nested rows under a user are ignored. The
		/// designer sets MultiSelect to false, so in practice the result is 0 or 1.
		/// </summary>
		private int SelectedUserNodeCount
		{
			get
			{
                int count = 0;
                foreach (TreeTableViewNode selectedNode in _usersView.SelectedNodes)
                {
                    if (selectedNode.Parent == null)
                    {
                        count++;
                    }
                }

                return count;
			}
		}

        private int SelectedGroupNodeCount
		{
			get
			{
                int count = 0;
                foreach (TreeTableViewNode selectedNode in _groupsView.SelectedNodes)
                {
                    if (selectedNode.Parent == null)
                    {
                        count++;
                    }
                }

                return count;
			}
		}

		/// <summary>
		/// If the page has unsaved changes, the prompt defaults to No, and only an explicit Yes
		/// goes on. The upload is recorded as an undoable action and performed at once.
		/// </summary>
		private void _uploadButton_Click(object sender, EventArgs e)
		{
            if (_bDirty && SystemInstances.Engine.MessageService.Prompt(Strings.PromptOverwriteConfiguration, PromptChoice.YesNo, PromptResult.No) != PromptResult.Yes)
            {
                return;
            }

            bool connectedToOnlineDevice = false;
            try
            {
                Cursor = Cursors.WaitCursor;
                _toolStrip.Enabled = false;

                // The page itself is passed as the connection owner; the matching SharedDisconnect
                // passes the same object.
                _onlineDevice.SharedConnect(this);
                connectedToOnlineDevice = true;

                RecordAction(new UploadAction(_groupListModel, _userListModel, _rightsMgmtPage, _userMgmt), true);
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                try
                {
                    // Disconnects only if SharedConnect got through. Errors from disconnecting are
                    // swallowed so the cursor and toolbar are always restored.
                    if (connectedToOnlineDevice)
                    {
                        _onlineDevice.SharedDisconnect(this);
                    }
                }
                catch
                {
                }

                Cursor = Cursors.Default;
                _toolStrip.Enabled = true;
            }
        }

        private void _downloadButton_Click(object sender, EventArgs e)
        {
            Download();
        }

        /// <summary>
        /// Uses the same connect, work, disconnect pattern as upload. The call on _userMgmt is not
        /// recorded for undo; the method returns true on success, or false after showing the
        /// exception message.
        /// </summary>
        private bool Download()
        {
            bool connectedToOnlineDevice = false;
            try
            {
                Cursor = Cursors.WaitCursor;
                _toolStrip.Enabled = false;

                _onlineDevice.SharedConnect(this);
                connectedToOnlineDevice = true;

                _userMgmt.Download();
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
                    if (connectedToOnlineDevice)
                    {
                        _onlineDevice.SharedDisconnect(this);
                    }
                }
                catch
                {
                }

                Cursor = Cursors.Default;
                _toolStrip.Enabled = true;
            }
        }

		/// <summary>
		/// The SupportsAddUser flag is read from the user list itself, before any dialog opens.
		/// Write access is requested only after the dialog is confirmed, so cancelling never marks
		/// the page dirty.
		/// </summary>
		private void _addUserButton_Click(object sender, EventArgs e)
		{
            if ((_userMgmt.UserList.Flags & DeviceUserManagementFlags.SupportsAddUser) != DeviceUserManagementFlags.SupportsAddUser)
            {
                SystemInstances.Engine.MessageService.Error(Strings.AddingUsersNotSupported);
                return;
            }
            AddEditUserDialog dialog = new AddEditUserDialog();
            // The empty name and true flag set the dialog up for a new user; the edit path passes
            // the user's name and its IsCrypted flag instead.
            dialog.Initialize(Strings.AddUser, string.Empty, true);
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // When the device object cannot be obtained for writing, the change is dropped without
            // any message.
            if (!AcquireWriteAccess())
            {
                return;
            }
            try
            {
                // RecordAction performs the action before it is added. If performing it throws,
                // nothing reaches the undo manager and a generic error is shown.
                RecordAction(new AddUserAction(_groupListModel, _userListModel, _userMgmt, dialog.UserName, dialog.Password), true);
            }
            catch
            {
                SystemInstances.Engine.MessageService.Error(Strings.CannotAddUser);
            }
        }

        /// <summary>
        /// Importing is guarded by the same SupportsAddUser flag as adding a single user.
        /// </summary>
        private void _importUsersButton_Click(object sender, EventArgs e)
        {
            if ((_userMgmt.UserList.Flags & DeviceUserManagementFlags.SupportsAddUser) != DeviceUserManagementFlags.SupportsAddUser)
            {
                SystemInstances.Engine.MessageService.Error(Strings.AddingUsersNotSupported);
                return;
            }
            ImportUsersDialog dialog = new ImportUsersDialog();
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            if (!AcquireWriteAccess())
            {
                return;
            }
            Guid[] userTypeGuids;
            string[] userNames;
            string[][] userPasswords;
            // The dialog fills three parallel arrays: type GUIDs, names and per-user password
            // arrays. They go to ImportUsersAction together with this page and the users view.
            dialog.GetSelection(out userTypeGuids, out userNames, out userPasswords);
            RecordAction(new ImportUsersAction(this, _usersView, _groupListModel, _userListModel, _userMgmt, userTypeGuids, userNames, userPasswords), true);
        }

		/// <summary>
		/// Needs exactly one selected node that maps to a UserNode; any other node type makes the
		/// handler return silently.
		/// </summary>
		private void _editUserButton_Click(object sender, EventArgs e)
		{
			if (_usersView.SelectedNodes.Count != 1)
			{
				return;
			}

            TreeTableViewNode view = _usersView.SelectedNodes[0];
            UserNode node = _usersView.GetModelNode(view) as UserNode;
			if (node == null)
			{
				return;
			}

            if ((node.User.Flags & DeviceUserManagementFlags.SupportsEditUser) != DeviceUserManagementFlags.SupportsEditUser)
            {
                SystemInstances.Engine.MessageService.Error(Strings.EditingUserNotSupported);
                return;
            }
            // IsCrypted is passed as the dialog's third argument, the slot where adding passes
            // true.
            bool isCrypted = ((node.User.Flags & DeviceUserManagementFlags.IsCrypted) == DeviceUserManagementFlags.IsCrypted);

            AddEditUserDialog dialog = new AddEditUserDialog();
            dialog.Initialize(string.Format(Strings.EditUser, node.User.Name), node.User.Name, isCrypted);
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            if (!AcquireWriteAccess())
            {
                return;
            }
            try
            {
                RecordAction(new EditUserAction(node, _groupListModel, _userListModel, dialog.UserName, dialog.Password), true);
            }
            catch
            {
                SystemInstances.Engine.MessageService.Error(Strings.CannotEditUser);
            }
        }

		/// <summary>
		/// A member of an "Owner" group that does not allow being empty is handled separately. For
		/// example, with Owner members {a}, deleting a is refused; with {a, b}, deleting a is
		/// allowed even if a lacks SupportsDeleteUser. Every other user needs SupportsDeleteUser.
		/// Users are deleted without a confirmation prompt.
		/// </summary>
		private void _deleteUserButton_Click(object sender, EventArgs e)
		{
			if (_usersView.SelectedNodes.Count != 1)
			{
				return;
			}

            TreeTableViewNode view = _usersView.SelectedNodes[0];
            UserNode node = _usersView.GetModelNode(view) as UserNode;
			if (node == null)
			{
				return;
			}

            // The group is looked up by the literal name "Owner" and may be absent, which the null
            // check allows for.
            IDeviceGroup ownerGroup = _userMgmt.GroupList["Owner"];
            if (ownerGroup != null && ownerGroup.UserMembers.Contains(node.User.Name) && (ownerGroup.Flags & DeviceUserManagementFlags.AllowEmpty) != DeviceUserManagementFlags.AllowEmpty)
            {
                // The user is owner.
                if (ownerGroup.UserMembers.Count == 1)
                {
                    // The user is the only owner.
                    SystemInstances.Engine.MessageService.Error(Strings.DeletingUserNotSupported);
                    return;
                }
            }
            else if ((node.User.Flags & DeviceUserManagementFlags.SupportsDeleteUser) != DeviceUserManagementFlags.SupportsDeleteUser)
            {
                SystemInstances.Engine.MessageService.Error(Strings.DeletingUserNotSupported);
                return;
            }

            if (!AcquireWriteAccess())
            {
                return;
            }
            try
            {
                // The action is keyed by the user's name, not by the node.
                RecordAction(new DeleteUserAction(_groupListModel, _userListModel, _userMgmt, node.User.Name), true);
            }
            catch
            {
                SystemInstances.Engine.MessageService.Error(Strings.CannotDeleteUser);
            }
        }

        private void _usersView_SelectionChanged(object sender, EventArgs e)
		{
            UpdateControlStates();
        }

        /// <summary>
        /// Double-clicking goes through the edit handler, which repeats its own selection and flag
        /// checks.
        /// </summary>
        private void _usersView_DoubleClick(object sender, EventArgs e)
		{
            _editUserButton_Click(sender, e);
        }

        /// <summary>
        /// The group list is checked for the SupportsAddUser flag, the same flag used for users.
        /// The dialog also receives _userMgmt, and its member lists are copied to arrays for the
        /// action.
        /// </summary>
        private void _addGroupButton_Click(object sender, EventArgs e)
        {
            if ((_userMgmt.GroupList.Flags & DeviceUserManagementFlags.SupportsAddUser) != DeviceUserManagementFlags.SupportsAddUser)
            {
                SystemInstances.Engine.MessageService.Error(Strings.AddingGroupsNotSupported);
                return;
            }
            AddEditGroupDialog dialog = new AddEditGroupDialog();
            dialog.Initialize(Strings.AddGroup, string.Empty, true, _userMgmt);
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            if (!AcquireWriteAccess())
            {
                return;
            }
            try
            {
                // Unlike the user actions, group actions also receive the rights page.
                RecordAction(new AddGroupAction(_groupListModel, _userListModel, _rightsMgmtPage, _userMgmt, dialog.GroupName, dialog.UserMembers.ToArray(), dialog.GroupMembers.ToArray()), true);
            }
            catch
            {
                SystemInstances.Engine.MessageService.Error(Strings.CannotAddGroup);
            }
        }

        /// <summary>
        /// Uses the same flag guard as adding a single group, then records one ImportGroupsAction
        /// for all selected names and their member arrays.
        /// </summary>
        private void _importGroupsButton_Click(object sender, EventArgs e)
        {
            if ((_userMgmt.GroupList.Flags & DeviceUserManagementFlags.SupportsAddUser) != DeviceUserManagementFlags.SupportsAddUser)
            {
                SystemInstances.Engine.MessageService.Error(Strings.AddingGroupsNotSupported);
                return;
            }
            ImportGroupsDialog dialog = new ImportGroupsDialog();
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            if (!AcquireWriteAccess())
            {
                return;
            }
            string[] groupNames;
            string[][] groupMembers;
            dialog.GetSelection(out groupNames, out groupMembers);
            RecordAction(new ImportGroupsAction(_groupsView, _groupListModel, _userListModel, _rightsMgmtPage, _userMgmt, groupNames, groupMembers), true);
        }

        /// <summary>
        /// Needs exactly one selected node that maps to a GroupNode. The group's IsLocked flag is
        /// passed to the dialog where adding passes true.
        /// </summary>
        private void _editGroupButton_Click(object sender, EventArgs e)
        {
            if (_groupsView.SelectedNodes.Count != 1)
            {
                return;
            }

            TreeTableViewNode view = _groupsView.SelectedNodes[0];
            GroupNode node = _groupsView.GetModelNode(view) as GroupNode;
            if (node == null)
            {
                return;
            }

            if ((node.Group.Flags & DeviceUserManagementFlags.SupportsEditGroup) != DeviceUserManagementFlags.SupportsEditGroup)
            {
                SystemInstances.Engine.MessageService.Error(Strings.EditingGroupNotSupported);
                return;
            }
            bool isLocked = (node.Group.Flags & DeviceUserManagementFlags.IsLocked) == DeviceUserManagementFlags.IsLocked;

            AddEditGroupDialog dialog = new AddEditGroupDialog();
            dialog.Initialize(string.Format(Strings.EditGroup, node.Group.Name), node.Group.Name, isLocked, _userMgmt);
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            if (!AcquireWriteAccess())
            {
                return;
            }
            try
            {
                RecordAction(new EditGroupAction(node, _groupListModel, _userListModel, _rightsMgmtPage, dialog.GroupName, dialog.UserMembers.ToArray(), dialog.GroupMembers.ToArray()), true);
            }
            catch
            {
                SystemInstances.Engine.MessageService.Error(Strings.CannotEditGroup);
            }
        }

        /// <summary>
        /// The group must carry SupportsDeleteGroup. The prompt names the group, and answering No
        /// ends the handler without requesting write access.
        /// </summary>
        private void _deleteGroupButton_Click(object sender, EventArgs e)
        {
            if (_groupsView.SelectedNodes.Count != 1)
            {
                return;
            }

            TreeTableViewNode view = _groupsView.SelectedNodes[0];
            GroupNode node = _groupsView.GetModelNode(view) as GroupNode;
            if (node == null)
            {
                return;
            }

            if ((node.Group.Flags & DeviceUserManagementFlags.SupportsDeleteGroup) != DeviceUserManagementFlags.SupportsDeleteGroup)
            {
                SystemInstances.Engine.MessageService.Error(Strings.DeletingGroupNotSupported);
                return;
            }

            // The confirmation comes before write access is acquired and defaults to Yes.
            if (SystemInstances.Engine.MessageService.Prompt(string.Format(Strings.DeleteGroup, node.Group.Name), PromptChoice.YesNo, PromptResult.Yes) == PromptResult.Yes)
            {
                if (!AcquireWriteAccess())
                {
                    return;
                }
                try
                {
                    // The action is keyed by the group's name and also receives the rights page.
                    RecordAction(new DeleteGroupAction(_groupListModel, _userListModel, _rightsMgmtPage, _userMgmt, node.Group.Name), true);
                }
                catch
                {
                    SystemInstances.Engine.MessageService.Error(Strings.CannotDeleteGroup);
                }
            }
        }

        private void _groupsView_SelectionChanged(object sender, EventArgs e)
		{
            UpdateControlStates();
        }

        /// <summary>
        /// Double-clicking goes through the edit handler, which repeats its own selection and flag
        /// checks.
        /// </summary>
        private void _groupsView_DoubleClick(object sender, EventArgs e)
		{
            _editGroupButton_Click(sender, e);
        }

        private void _saveToDiskButton_Click(object sender, EventArgs e)
		{
            SaveToDisk();
        }

        /// <summary>
        /// Writes a complete XML document, declaration included, through the user management's
        /// Save. With a null encoding the writer uses UTF-8. It returns false on cancel or on any
        /// error; neither the dirty flag nor the undo history changes.
        /// </summary>
        private bool SaveToDisk()
        {
            if (_saveToDiskDialog.ShowDialog(this) != DialogResult.OK)
            {
                return false;
            }

            try
            {
                Cursor = Cursors.WaitCursor;

                using (XmlTextWriter w = new XmlTextWriter(_saveToDiskDialog.FileName, null))
                {
                    w.Formatting = Formatting.Indented;

                    w.WriteStartDocument();
                    _userMgmt.Save(w);
                    w.WriteEndDocument();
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
        /// When there are unsaved changes, the prompt defaults to No. The dialog's remembered state
        /// is restored and stored under a fixed GUID, and stored only after OK. Loading is recorded
        /// as an undoable action.
        /// </summary>
        private void _loadFromDisk_Click(object sender, EventArgs e)
        {
            if (_bDirty && SystemInstances.Engine.MessageService.Prompt(Strings.PromptOverwriteConfiguration, PromptChoice.YesNo, PromptResult.No) != PromptResult.Yes)
            {
                return;
            }

            // open a dialog to select a file to open
            Guid state = new Guid("{64141B3B-E5BC-475d-8A20-7E47F768AB71}");
            FileDialogHelper.RestoreState(_loadFromDiskDialog, state);
            if (_loadFromDiskDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            FileDialogHelper.StoreState(_loadFromDiskDialog, state);

            try
            {
                Cursor = Cursors.WaitCursor;

                RecordAction(new LoadFromDiscAction(_groupListModel, _userListModel, _rightsMgmtPage, _userMgmt, _loadFromDiskDialog.FileName), true);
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

        /// <summary>
        /// The only place _bDirty is set. Passing true asks the editor for the device object for
        /// writing, unlike the read-only calls that pass false.
        /// </summary>
        private bool AcquireWriteAccess()
        {
            if (_comEditor.GetDeviceObject(true) != null)
            {
                _bDirty = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing before initialization. If the device object is an IDeviceObject6 with
        /// non-empty UserManagement XML, that XML is loaded into _userMgmt first; then both list
        /// models are rebuilt from scratch and assigned to the views.
        /// </summary>
        internal void Reload()
        {
            if (_userMgmt == null)
            {
                return;
            }

            IDeviceObject6 deviceObject = _comEditor.GetDeviceObject(false) as IDeviceObject6;
            if (deviceObject != null && !string.IsNullOrEmpty(deviceObject.UserManagement))
            {
                try
                {
                    string userManagementXml = deviceObject.UserManagement;
                    XmlDocument document = new XmlDocument();
                    // A null XmlResolver stops the parser from resolving external resources
                    // referenced by the stored XML.
                    document.XmlResolver = null;
                    document.LoadXml(userManagementXml);

                    _userMgmt.Load(document.DocumentElement);
                }
                catch (Exception ex)
                {
                    // A parse or load error is only reported; the models below are still rebuilt
                    // from the current state of _userMgmt.
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
			}

            _userListModel = new UserListModel(_usersView, _userMgmt);
            _userListModel.Refill();
            _usersView.Model = _userListModel;

            _groupListModel = new GroupListModel(_groupsView, _userMgmt);
            _groupListModel.Refill();
            _groupsView.Model = _groupListModel;

            UpdateControlStates();
		}

        /// <summary>
        /// Writes the current data into the device object's UserManagement property, only when
        /// committing and after initialization. No XML declaration is written here, unlike
        /// SaveToDisk; Reload reads this same property back.
        /// </summary>
        internal void Save(bool bCommit)
        {
			// Store the data in the device tree's property.
			if (!bCommit || _userMgmt == null)
			{
				return;
			}

            IDeviceObject6 deviceObject = _comEditor.GetDeviceObject(true) as IDeviceObject6;
            if (deviceObject == null)
            {
                return;
            }

            // Store the generated content.
                StringWriter sw = new StringWriter();
            using (XmlTextWriter w = new XmlTextWriter(sw))
                {
					w.Formatting = Formatting.Indented;
                _userMgmt.Save(w);
				}

			// The string is read after the using block has disposed the writer, so all buffered
			// output is in the StringWriter.
			deviceObject.UserManagement = sw.GetStringBuilder().ToString();
		}

        /// <summary>
        /// Runs every 500 ms from construction on, so it must tolerate a null _onlineDevice.
        /// IOnlineDevice6 is preferred; otherwise the generic function "GetLoggedOnUsername" is
        /// called. An empty name shows as Nobody, and a null result hides the label.
        /// </summary>
        private void _updateTimer_Tick(object sender, EventArgs e)
        {
            string loggedOnUsername = null;
            if (_onlineDevice != null)
            {
                if (_onlineDevice is IOnlineDevice6)
                {
                    loggedOnUsername = ((IOnlineDevice6)_onlineDevice).LoggedOnUsername;
                    if (string.IsNullOrEmpty(loggedOnUsername))
                    {
                        loggedOnUsername = Strings.Nobody;
                    }
                }
                else if (_onlineDevice is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)_onlineDevice).IsFunctionAvailable("GetLoggedOnUsername"))
                {
                    XmlDocument inputDoc = new XmlDocument();
                    // The function's input is a document holding just one empty Input element; the
                    // reply's root text is taken as the user name.
                    inputDoc.AppendChild(inputDoc.CreateElement("Input"));

                    XmlDocument outputDoc = ((IGenericInterfaceExtensionProvider)_onlineDevice).CallFunction("GetLoggedOnUsername", inputDoc);
                    loggedOnUsername = outputDoc.DocumentElement.InnerText;
                    if (string.IsNullOrEmpty(loggedOnUsername))
                    {
                        loggedOnUsername = Strings.Nobody;
                    }
                }
            }

            if (loggedOnUsername == null)
            {
                _currentlyLoggedOnUserLabel.Visible = false;
            }
            else
            {
                _currentlyLoggedOnUserLabel.Visible = true;
                _currentlyLoggedOnUserLabel.Text = string.Format(Strings.CurrentlyLoggedOnUser, loggedOnUsername);
            }
        }
		#endregion

		#region IPrintable Members

        /// <summary>
        /// Printing can happen before the init timer has succeeded, so setup is tried here first.
        /// _userMgmt may still be null and is passed as is. The position and length arguments are
        /// not used.
        /// </summary>
        public IPrintPainter CreatePrintPainter(long nPosition, int nLength)
        {
            InitializeUserManagement();
            return new UserManagementPrintPainter(_userMgmt);
        }
        #endregion

		#region IEditorPage Members

        /// <summary>
        /// The page has no text positions, so marking, unmarking and selecting do nothing.
        /// </summary>
        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        public void UnmarkAll(object tag)
        {
        }

        public void Select(long nPosition, int nLength)
        {
        }
		#endregion

		#region IEditorPageAppearance Members

        /// <summary>
        /// Only undo and redo are reported; any other command GUID returns false.
        /// </summary>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == GUID_EDITUNDOCOMMAND)
            {
                return CanUndo;
            }
            if (commandGuid == GUID_EDITREDOCOMMAND)
            {
                return CanRedo;
            }

            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == GUID_EDITUNDOCOMMAND) Undo();
            else if (commandGuid == GUID_EDITREDOCOMMAND) Redo();
        }
		#endregion

		#region IEditor Members

        /// <summary>
        /// Reports an empty selection at position 0.
        /// </summary>
        public void GetSelection(out long lPosition, out short sOffset, out int nLength)
        {
            lPosition = 0;
            sOffset = 0;
            nLength = 0;
        }
		#endregion

        #region Undo/Redo handling
        private bool CanUndo
        {
            get
            {
                return _undoMgr.CanUndo;
            }
        }

        private bool CanRedo
        {
            get
            {
                return _undoMgr.CanRedo;
            }
        }

        /// <summary>
        /// Performing means calling Redo, which serves as the first run of the action. It happens
        /// before AddAction, so an exception from Redo leaves the undo history unchanged. Every
        /// caller in this class passes true.
        /// </summary>
        private void RecordAction(IUndoableAction action, bool bPerform)
        {
            Debug.Assert(action != null);

            if (bPerform)
            {
                action.Redo();
            }
            _undoMgr.AddAction(action);
        }

        private void Undo()
        {
            _undoMgr.Undo();
        }

        private void Redo()
        {
            _undoMgr.Redo();
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Designer-generated layout and event wiring. _updateTimer is enabled with a 500 ms
        /// interval here; _initTimer keeps the default interval and stays off until Initialize
        /// enables it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserManagementPage));
            this._usersGroupBox = new System.Windows.Forms.GroupBox();
            this._importUsersButton = new System.Windows.Forms.Button();
            this._usersView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._deleteUserButton = new System.Windows.Forms.Button();
            this._editUserButton = new System.Windows.Forms.Button();
            this._addUserButton = new System.Windows.Forms.Button();
            this._groupsGroupBox = new System.Windows.Forms.GroupBox();
            this._importGroupsButton = new System.Windows.Forms.Button();
            this._groupsView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._deleteGroupButton = new System.Windows.Forms.Button();
            this._editGroupButton = new System.Windows.Forms.Button();
            this._addGroupButton = new System.Windows.Forms.Button();
            this._currentlyLoggedOnUserLabel = new TD.SandBar.LabelItem();
            this._initTimer = new System.Windows.Forms.Timer(this.components);
            this._saveToDiskDialog = new System.Windows.Forms.SaveFileDialog();
            this._loadFromDiskDialog = new System.Windows.Forms.OpenFileDialog();
            this._toolStrip = new TD.SandBar.ToolBar();
            this._uploadButton = new TD.SandBar.ButtonItem();
            this._downloadButton = new TD.SandBar.ButtonItem();
            this._loadFromDiskButton = new TD.SandBar.ButtonItem();
            this._saveToDiskButton = new TD.SandBar.ButtonItem();
            this._updateTimer = new System.Windows.Forms.Timer(this.components);
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            this._usersGroupBox.SuspendLayout();
            this._groupsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(this._usersGroupBox, 0, 0);
            tableLayoutPanel1.Controls.Add(this._groupsGroupBox, 0, 1);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // _usersGroupBox
            // 
            this._usersGroupBox.Controls.Add(this._importUsersButton);
            this._usersGroupBox.Controls.Add(this._usersView);
            this._usersGroupBox.Controls.Add(this._deleteUserButton);
            this._usersGroupBox.Controls.Add(this._editUserButton);
            this._usersGroupBox.Controls.Add(this._addUserButton);
            resources.ApplyResources(this._usersGroupBox, "_usersGroupBox");
            this._usersGroupBox.Name = "_usersGroupBox";
            this._usersGroupBox.TabStop = false;
            // 
            // _importUsersButton
            // 
            resources.ApplyResources(this._importUsersButton, "_importUsersButton");
            this._importUsersButton.Name = "_importUsersButton";
            this._importUsersButton.UseVisualStyleBackColor = true;
            this._importUsersButton.Click += new System.EventHandler(this._importUsersButton_Click);
            // 
            // _usersView
            // 
            resources.ApplyResources(this._usersView, "_usersView");
            this._usersView.BackColor = System.Drawing.SystemColors.Window;
            this._usersView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._usersView.DoNotShrinkColumnsAutomatically = false;
            this._usersView.ForceFocusOnClick = false;
            this._usersView.GridLines = false;
            this._usersView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._usersView.HideSelection = false;
            this._usersView.ImmediateEdit = false;
            this._usersView.Indent = 20;
            this._usersView.KeepColumnWidthsAdjusted = true;
            this._usersView.Model = null;
            this._usersView.MultiSelect = false;
            this._usersView.Name = "_usersView";
            this._usersView.OpenEditOnDblClk = false;
            this._usersView.ReadOnly = false;
            this._usersView.Scrollable = true;
            this._usersView.ShowLines = true;
            this._usersView.ShowPlusMinus = true;
            this._usersView.ShowRootLines = true;
            this._usersView.SelectionChanged += new System.EventHandler(this._usersView_SelectionChanged);
            this._usersView.DoubleClick += new System.EventHandler(this._usersView_DoubleClick);
            // 
            // _deleteUserButton
            // 
            resources.ApplyResources(this._deleteUserButton, "_deleteUserButton");
            this._deleteUserButton.Name = "_deleteUserButton";
            this._deleteUserButton.UseVisualStyleBackColor = true;
            this._deleteUserButton.Click += new System.EventHandler(this._deleteUserButton_Click);
            // 
            // _editUserButton
            // 
            resources.ApplyResources(this._editUserButton, "_editUserButton");
            this._editUserButton.Name = "_editUserButton";
            this._editUserButton.UseVisualStyleBackColor = true;
            this._editUserButton.Click += new System.EventHandler(this._editUserButton_Click);
            // 
            // _addUserButton
            // 
            resources.ApplyResources(this._addUserButton, "_addUserButton");
            this._addUserButton.Name = "_addUserButton";
            this._addUserButton.UseVisualStyleBackColor = true;
            this._addUserButton.Click += new System.EventHandler(this._addUserButton_Click);
            // 
            // _groupsGroupBox
            // 
            this._groupsGroupBox.Controls.Add(this._importGroupsButton);
            this._groupsGroupBox.Controls.Add(this._groupsView);
            this._groupsGroupBox.Controls.Add(this._deleteGroupButton);
            this._groupsGroupBox.Controls.Add(this._editGroupButton);
            this._groupsGroupBox.Controls.Add(this._addGroupButton);
            resources.ApplyResources(this._groupsGroupBox, "_groupsGroupBox");
            this._groupsGroupBox.Name = "_groupsGroupBox";
            this._groupsGroupBox.TabStop = false;
            // 
            // _importGroupsButton
            // 
            resources.ApplyResources(this._importGroupsButton, "_importGroupsButton");
            this._importGroupsButton.Name = "_importGroupsButton";
            this._importGroupsButton.UseVisualStyleBackColor = true;
            this._importGroupsButton.Click += new System.EventHandler(this._importGroupsButton_Click);
            // 
            // _groupsView
            // 
            resources.ApplyResources(this._groupsView, "_groupsView");
            this._groupsView.BackColor = System.Drawing.SystemColors.Window;
            this._groupsView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._groupsView.DoNotShrinkColumnsAutomatically = false;
            this._groupsView.ForceFocusOnClick = false;
            this._groupsView.GridLines = false;
            this._groupsView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._groupsView.HideSelection = false;
            this._groupsView.ImmediateEdit = false;
            this._groupsView.Indent = 20;
            this._groupsView.KeepColumnWidthsAdjusted = true;
            this._groupsView.Model = null;
            this._groupsView.MultiSelect = false;
            this._groupsView.Name = "_groupsView";
            this._groupsView.OpenEditOnDblClk = false;
            this._groupsView.ReadOnly = false;
            this._groupsView.Scrollable = true;
            this._groupsView.ShowLines = true;
            this._groupsView.ShowPlusMinus = true;
            this._groupsView.ShowRootLines = true;
            this._groupsView.SelectionChanged += new System.EventHandler(this._groupsView_SelectionChanged);
            this._groupsView.DoubleClick += new System.EventHandler(this._groupsView_DoubleClick);
            // 
            // _deleteGroupButton
            // 
            resources.ApplyResources(this._deleteGroupButton, "_deleteGroupButton");
            this._deleteGroupButton.Name = "_deleteGroupButton";
            this._deleteGroupButton.UseVisualStyleBackColor = true;
            this._deleteGroupButton.Click += new System.EventHandler(this._deleteGroupButton_Click);
            // 
            // _editGroupButton
            // 
            resources.ApplyResources(this._editGroupButton, "_editGroupButton");
            this._editGroupButton.Name = "_editGroupButton";
            this._editGroupButton.UseVisualStyleBackColor = true;
            this._editGroupButton.Click += new System.EventHandler(this._editGroupButton_Click);
            // 
            // _addGroupButton
            // 
            resources.ApplyResources(this._addGroupButton, "_addGroupButton");
            this._addGroupButton.Name = "_addGroupButton";
            this._addGroupButton.UseVisualStyleBackColor = true;
            this._addGroupButton.Click += new System.EventHandler(this._addGroupButton_Click);
            // 
            // _currentlyLoggedOnUserLabel
            // 
            this._currentlyLoggedOnUserLabel.BeginGroup = true;
            this._currentlyLoggedOnUserLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            resources.ApplyResources(this._currentlyLoggedOnUserLabel, "_currentlyLoggedOnUserLabel");
            // 
            // _initTimer
            // 
            this._initTimer.Tick += new System.EventHandler(this._initTimer_Tick);
            // 
            // _saveToDiskDialog
            // 
            this._saveToDiskDialog.DefaultExt = "dum";
            resources.ApplyResources(this._saveToDiskDialog, "_saveToDiskDialog");
            // 
            // _loadFromDiskDialog
            // 
            this._loadFromDiskDialog.DefaultExt = "dum";
            resources.ApplyResources(this._loadFromDiskDialog, "_loadFromDiskDialog");
            // 
            // _toolStrip
            // 
            this._toolStrip.Guid = new System.Guid("3bb90074-5116-48a3-a1ea-efe3cfdd287d");
            this._toolStrip.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._uploadButton,
            this._downloadButton,
            this._loadFromDiskButton,
            this._saveToDiskButton,
            this._currentlyLoggedOnUserLabel});
            resources.ApplyResources(this._toolStrip, "_toolStrip");
            this._toolStrip.Name = "_toolStrip";
            this._toolStrip.Renderer = new TD.SandBar.WhidbeyRenderer();
            // 
            // _uploadButton
            // 
            this._uploadButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_uploadButton.Icon")));
            resources.ApplyResources(this._uploadButton, "_uploadButton");
            this._uploadButton.Activate += new System.EventHandler(this._uploadButton_Click);
            // 
            // _downloadButton
            // 
            this._downloadButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_downloadButton.Icon")));
            resources.ApplyResources(this._downloadButton, "_downloadButton");
            this._downloadButton.Activate += new System.EventHandler(this._downloadButton_Click);
            // 
            // _loadFromDiskButton
            // 
            this._loadFromDiskButton.BeginGroup = true;
            this._loadFromDiskButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_loadFromDiskButton.Icon")));
            resources.ApplyResources(this._loadFromDiskButton, "_loadFromDiskButton");
            this._loadFromDiskButton.Activate += new System.EventHandler(this._loadFromDisk_Click);
            // 
            // _saveToDiskButton
            // 
            this._saveToDiskButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_saveToDiskButton.Icon")));
            resources.ApplyResources(this._saveToDiskButton, "_saveToDiskButton");
            this._saveToDiskButton.Activate += new System.EventHandler(this._saveToDiskButton_Click);
            // 
            // _updateTimer
            // 
            this._updateTimer.Enabled = true;
            this._updateTimer.Interval = 500;
            this._updateTimer.Tick += new System.EventHandler(this._updateTimer_Tick);
            // 
            // UserManagementPage
            // 
            this.Controls.Add(tableLayoutPanel1);
            this.Controls.Add(this._toolStrip);
            resources.ApplyResources(this, "$this");
            this.Name = "UserManagementPage";
            tableLayoutPanel1.ResumeLayout(false);
            this._usersGroupBox.ResumeLayout(false);
            this._groupsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Fields

        private DeviceCommunicationEditor _comEditor;
        private RightsManagementPage _rightsMgmtPage;
        /// <summary>
        /// Null until initialization finds an online device supporting IOnlineDevice5; the update
        /// timer checks for null.
        /// </summary>
        private IOnlineDevice5 _onlineDevice;
        /// <summary>
        /// Set only by InitializeUserManagement and reset to null when it fails; most handlers
        /// assume it is set.
        /// </summary>
        private IDeviceUserManagement _userMgmt;
        /// <summary>
        /// Both models are recreated by each Reload and passed to every action.
        /// </summary>
        private UserListModel _userListModel;
        private GroupListModel _groupListModel;
        /// <summary>
        /// Set by AcquireWriteAccess and read by the upload and load handlers to decide whether to
        /// prompt before overwriting.
        /// </summary>
        private bool _bDirty;
        private IUndoManager _undoMgr;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox _groupsGroupBox;
        private System.Windows.Forms.Button _editGroupButton;
        private System.Windows.Forms.Button _addGroupButton;
        private System.Windows.Forms.Button _deleteGroupButton;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _groupsView;
        private System.Windows.Forms.Timer _initTimer;
        private System.Windows.Forms.Button _importGroupsButton;
        private System.Windows.Forms.SaveFileDialog _saveToDiskDialog;
        private System.Windows.Forms.OpenFileDialog _loadFromDiskDialog;
        private TD.SandBar.ToolBar _toolStrip;
        private TD.SandBar.ButtonItem _uploadButton;
        private TD.SandBar.ButtonItem _downloadButton;
        private TD.SandBar.ButtonItem _loadFromDiskButton;
        private TD.SandBar.ButtonItem _saveToDiskButton;
        private System.Windows.Forms.GroupBox _usersGroupBox;
        private System.Windows.Forms.Button _importUsersButton;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _usersView;
        private System.Windows.Forms.Button _deleteUserButton;
        private System.Windows.Forms.Button _editUserButton;
        private System.Windows.Forms.Button _addUserButton;
        private TD.SandBar.LabelItem _currentlyLoggedOnUserLabel;
        private System.Windows.Forms.Timer _updateTimer;

        /// <summary>
        /// These GUIDs identify the undo manager component and the standard undo and redo commands
        /// matched in CanExecuteStandardCommand and ExecuteStandardCommand.
        /// </summary>
        private static readonly Guid GUID_UNDOMANAGER = new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}");
        private static readonly Guid GUID_EDITUNDOCOMMAND = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        private static readonly Guid GUID_EDITREDOCOMMAND = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");

        #endregion
    }
}
