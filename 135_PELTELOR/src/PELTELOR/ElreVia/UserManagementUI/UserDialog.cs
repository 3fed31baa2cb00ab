/*
 * A modal dialog that adds a user account or edits an existing one, including its password and
 * group memberships. Initialize fills the fields from the given user, or sets up add mode when the
 * user is null, and lists every group except the everyone group as a checkable item. The OK
 * handler checks the input, creates the account if needed, writes name, properties, password and
 * memberships, and then closes with OK. The TextChanged handlers of the three password boxes set a
 * shared flag that decides whether the old password is checked and a new one written.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.UserManagementUI
{
    [AssociatedOnlineHelpTopic("elrevia.chm::/core_usermanagementui_overview_home.htm")]
    [AssociatedOnlineHelpTopic("core.UserManagementUI.Overview.chm::/home.htm")]
    public class UserDialog : Form
	{
        /// <summary>
        /// Project handle passed to every Common.UserMgmt lookup; it is set by Initialize.
        /// </summary>
        private int _nProjectHandle;
        private IUser _user;
        /// <summary>
        /// Set by typing in any of the three password boxes. If text is typed into the new-password
        /// box and then deleted, the flag stays true and OK writes an empty password.
        /// </summary>
        private bool _bPasswordChanged;
        /// <summary>
        /// Account created by an earlier OK in add mode whose configuration did not complete; a
        /// later OK configures it instead of creating another one.
        /// </summary>
        private IUser _createdUser;

        private System.Windows.Forms.GroupBox _propertiesGroupBox;
		private System.Windows.Forms.Label _confirmPasswordLabel;
		private System.Windows.Forms.Label _passwordLabel;
		private System.Windows.Forms.Label _descriptionLabel;
		private System.Windows.Forms.Label _fullNameLabel;
		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _confirmPasswordTextBox;
		private System.Windows.Forms.TextBox _passwordTextBox;
		private System.Windows.Forms.TextBox _descriptionTextBox;
		private System.Windows.Forms.TextBox _fullNameTextBox;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.Windows.Forms.GroupBox _membershipsGroupBox;
		private System.Windows.Forms.CheckedListBox _groupsListBox;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.CheckBox _activeCheckBox;
        private System.Windows.Forms.Label _activeLabel;
        private System.Windows.Forms.Label _alsoMemberLabel;
        private System.Windows.Forms.Label _oldPasswordLabel;
        private System.Windows.Forms.TextBox _oldPasswordTextBox;
        private System.ComponentModel.Container components = null;

		public UserDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
        /// <summary>
        /// A null user selects add mode: Active starts checked, the old-password box is disabled,
        /// and the User property stays null until OK succeeds.
        /// </summary>
        public void Initialize(int nProjectHandle, IUser user)
        {
            _nProjectHandle = nProjectHandle;
            _user = user;

            if (_user != null)
            {
                Text = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditUser");
                _nameTextBox.Text = _user.Name;
                _fullNameTextBox.Text = _user.FullName;
                _descriptionTextBox.Text = _user.Description;
                _oldPasswordTextBox.Text = String.Empty;
                _passwordTextBox.Text = String.Empty;
                _confirmPasswordTextBox.Text = String.Empty;
                _activeCheckBox.Checked = _user.Active;
                // The reset comes after the boxes are cleared, so any TextChanged raised by
                // clearing them does not count as a password change.
                _bPasswordChanged = false;
                _oldPasswordLabel.Enabled = true;
                _oldPasswordTextBox.Enabled = true;
            }
            else
            {
                Text = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AddUser");
                _activeCheckBox.Checked = true;
                _oldPasswordLabel.Enabled = false;
                _oldPasswordTextBox.Enabled = false;
            }

            // Groups are fetched again on OK and matched by name, so the names added here must
            // stay the exact list item values.
            IGroup[] groups = Common.UserMgmt.GetGroups(_nProjectHandle).GetAll();
            Debug.Assert(groups != null);
            _alsoMemberLabel.Text = String.Empty;
            foreach (IGroup group in groups)
            {
                // The everyone group is only named in the label and never added as an item, so OK
                // never changes its membership.
                if (group.IsEveryoneGroup)
                {
                    _alsoMemberLabel.Text = String.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AlsoMemberOfTheEveryoneGroup"), group.Name);
                    continue;
                }

                // In add mode there is no account yet, so every group starts unchecked.
                bool bIsMember = _user != null ? group.IsMember(_user.Id) : false;
                _groupsListBox.Items.Add(group.Name, bIsMember);
            }
        }

        /// <summary>
        /// After a successful OK in add mode, this returns the newly created account.
        /// </summary>
        public IUser User
        {
            get
            {
                return _user;
            }
        }

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes only the designer components container; the base class disposes the child
			// controls.
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserDialog));
            this._propertiesGroupBox = new System.Windows.Forms.GroupBox();
            this._activeLabel = new System.Windows.Forms.Label();
            this._activeCheckBox = new System.Windows.Forms.CheckBox();
            this._confirmPasswordLabel = new System.Windows.Forms.Label();
            this._passwordLabel = new System.Windows.Forms.Label();
            this._descriptionLabel = new System.Windows.Forms.Label();
            this._fullNameLabel = new System.Windows.Forms.Label();
            this._nameLabel = new System.Windows.Forms.Label();
            this._confirmPasswordTextBox = new System.Windows.Forms.TextBox();
            this._passwordTextBox = new System.Windows.Forms.TextBox();
            this._descriptionTextBox = new System.Windows.Forms.TextBox();
            this._fullNameTextBox = new System.Windows.Forms.TextBox();
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this._membershipsGroupBox = new System.Windows.Forms.GroupBox();
            this._alsoMemberLabel = new System.Windows.Forms.Label();
            this._groupsListBox = new System.Windows.Forms.CheckedListBox();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._oldPasswordLabel = new System.Windows.Forms.Label();
            this._oldPasswordTextBox = new System.Windows.Forms.TextBox();
            this._propertiesGroupBox.SuspendLayout();
            this._membershipsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _propertiesGroupBox
            // 
            this._propertiesGroupBox.Controls.Add(this._oldPasswordLabel);
            this._propertiesGroupBox.Controls.Add(this._oldPasswordTextBox);
            this._propertiesGroupBox.Controls.Add(this._activeLabel);
            this._propertiesGroupBox.Controls.Add(this._activeCheckBox);
            this._propertiesGroupBox.Controls.Add(this._confirmPasswordLabel);
            this._propertiesGroupBox.Controls.Add(this._passwordLabel);
            this._propertiesGroupBox.Controls.Add(this._descriptionLabel);
            this._propertiesGroupBox.Controls.Add(this._fullNameLabel);
            this._propertiesGroupBox.Controls.Add(this._nameLabel);
            this._propertiesGroupBox.Controls.Add(this._confirmPasswordTextBox);
            this._propertiesGroupBox.Controls.Add(this._passwordTextBox);
            this._propertiesGroupBox.Controls.Add(this._descriptionTextBox);
            this._propertiesGroupBox.Controls.Add(this._fullNameTextBox);
            this._propertiesGroupBox.Controls.Add(this._nameTextBox);
            resources.ApplyResources(this._propertiesGroupBox, "_propertiesGroupBox");
            this._propertiesGroupBox.Name = "_propertiesGroupBox";
            this._propertiesGroupBox.TabStop = false;
            // 
            // _activeLabel
            // 
            resources.ApplyResources(this._activeLabel, "_activeLabel");
            this._activeLabel.Name = "_activeLabel";
            // 
            // _activeCheckBox
            // 
            resources.ApplyResources(this._activeCheckBox, "_activeCheckBox");
            this._activeCheckBox.Name = "_activeCheckBox";
            // 
            // _confirmPasswordLabel
            // 
            resources.ApplyResources(this._confirmPasswordLabel, "_confirmPasswordLabel");
            this._confirmPasswordLabel.Name = "_confirmPasswordLabel";
            // 
            // _passwordLabel
            // 
            resources.ApplyResources(this._passwordLabel, "_passwordLabel");
            this._passwordLabel.Name = "_passwordLabel";
            // 
            // _descriptionLabel
            // 
            resources.ApplyResources(this._descriptionLabel, "_descriptionLabel");
            this._descriptionLabel.Name = "_descriptionLabel";
            // 
            // _fullNameLabel
            // 
            resources.ApplyResources(this._fullNameLabel, "_fullNameLabel");
            this._fullNameLabel.Name = "_fullNameLabel";
            // 
            // _nameLabel
            // 
            resources.ApplyResources(this._nameLabel, "_nameLabel");
            this._nameLabel.Name = "_nameLabel";
            // 
            // _confirmPasswordTextBox
            // 
            resources.ApplyResources(this._confirmPasswordTextBox, "_confirmPasswordTextBox");
            this._confirmPasswordTextBox.Name = "_confirmPasswordTextBox";
            this._confirmPasswordTextBox.TextChanged += new System.EventHandler(this.OnConfirmPasswordTextBoxTextChanged);
            // 
            // _passwordTextBox
            // 
            resources.ApplyResources(this._passwordTextBox, "_passwordTextBox");
            this._passwordTextBox.Name = "_passwordTextBox";
            this._passwordTextBox.TextChanged += new System.EventHandler(this.OnPasswordTextBoxTextChanged);
            // 
            // _descriptionTextBox
            // 
            resources.ApplyResources(this._descriptionTextBox, "_descriptionTextBox");
            this._descriptionTextBox.Name = "_descriptionTextBox";
            // 
            // _fullNameTextBox
            // 
            resources.ApplyResources(this._fullNameTextBox, "_fullNameTextBox");
            this._fullNameTextBox.Name = "_fullNameTextBox";
            // 
            // _nameTextBox
            // 
            resources.ApplyResources(this._nameTextBox, "_nameTextBox");
            this._nameTextBox.Name = "_nameTextBox";
            // 
            // _membershipsGroupBox
            // 
            this._membershipsGroupBox.Controls.Add(this._alsoMemberLabel);
            this._membershipsGroupBox.Controls.Add(this._groupsListBox);
            resources.ApplyResources(this._membershipsGroupBox, "_membershipsGroupBox");
            this._membershipsGroupBox.Name = "_membershipsGroupBox";
            this._membershipsGroupBox.TabStop = false;
            // 
            // _alsoMemberLabel
            // 
            resources.ApplyResources(this._alsoMemberLabel, "_alsoMemberLabel");
            this._alsoMemberLabel.Name = "_alsoMemberLabel";
            // 
            // _groupsListBox
            // 
            resources.ApplyResources(this._groupsListBox, "_groupsListBox");
            this._groupsListBox.Name = "_groupsListBox";
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            // 
            // _oldPasswordLabel
            // 
            resources.ApplyResources(this._oldPasswordLabel, "_oldPasswordLabel");
            this._oldPasswordLabel.Name = "_oldPasswordLabel";
            // 
            // _oldPasswordTextBox
            // 
            resources.ApplyResources(this._oldPasswordTextBox, "_oldPasswordTextBox");
            this._oldPasswordTextBox.Name = "_oldPasswordTextBox";
            this._oldPasswordTextBox.TextChanged += new System.EventHandler(this.OnOldPasswordTextBoxTextChanged);
            // 
            // UserDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._membershipsGroupBox);
            this.Controls.Add(this._propertiesGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserDialog";
            this.ShowInTaskbar = false;
            this._propertiesGroupBox.ResumeLayout(false);
            this._propertiesGroupBox.PerformLayout();
            this._membershipsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Checks run first, in this order: login name, password confirmation, then old password.
        /// Each failure shows an error, focuses the offending box and keeps the dialog open before
        /// any account is touched.
        /// </summary>
        private void OnOkButtonClick(object sender, System.EventArgs e)
        {
            // Check if a login name was entered
            if (_nameTextBox.Text.Trim().Length == 0)
            {
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LoginNameRequired"));
                _nameTextBox.SelectAll();
                _nameTextBox.Focus();
                // Every failed check keeps the dialog open; OK is set at the end (the OK button
                // carries no DialogResult: Mono closes a modal form as soon as a button sets it).
                DialogResult = DialogResult.None;
                return;
            }

            // Check if password and confirmation password are equal
            if (_passwordTextBox.Text != _confirmPasswordTextBox.Text)
            {
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PasswordMismatch"));
                _confirmPasswordTextBox.SelectAll();
                _confirmPasswordTextBox.Focus();
                DialogResult = DialogResult.None;
                return;
            }

            // Check if old password is correct
            if (_user != null && _bPasswordChanged == true && Common.UserMgmt.GetAuthentication(_nProjectHandle).CheckPassword(_user.Id, _oldPasswordTextBox.Text) == false)
            {
                // Reached only when editing with a changed password. Short-circuit evaluation
                // calls CheckPassword only in that case, because add mode has no old password.
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OldPasswordMismatch"));
                _oldPasswordTextBox.SelectAll();
                _oldPasswordTextBox.Focus();
                DialogResult = DialogResult.None;
                return;
            }

            // Create a new user if neccessary
            IUser user = _user != null ? _user : _createdUser;
            // Null only in add mode when no earlier OK has created the account.
            if (user == null)
            {
                try
                {
                    user = Common.UserMgmt.GetUsers(_nProjectHandle).Create(_nameTextBox.Text.Trim());
                    // Kept so that a retry after a later failure reuses this account instead of
                    // creating a second one with the same name.
                    _createdUser = user;
                }
                catch (Exception ex)
                {
                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(ex.Message);
                    _nameTextBox.SelectAll();
                    _nameTextBox.Focus();
                    DialogResult = DialogResult.None;
                    return;
                }
            }
            Debug.Assert(user != null);

            // Rename runs even when the name is unchanged, and also right after Create with the
            // same trimmed name. Any step that throws leaves the earlier steps applied; the next
            // OK repeats all of them.
            try
            {
                // Set new name
                Common.UserMgmt.GetUsers(_nProjectHandle).Rename(user.Id, _nameTextBox.Text.Trim());

                // Set properties
                user.FullName = _fullNameTextBox.Text;
                user.Description = _descriptionTextBox.Text;
                user.Active = _activeCheckBox.Checked;
                // Without the flag the stored password is left untouched. Blank boxes that match
                // still pass the earlier check.
                if (_bPasswordChanged == true)
                {
                    Common.UserMgmt.GetAuthentication(_nProjectHandle).SetPassword(user.Id, _passwordTextBox.Text);
                }

                // Set group memberships
                for (int i = 0; i < _groupsListBox.Items.Count; i++)
                {
                    // Items are the group name strings added in Initialize.
                    string sGroupName = (string)_groupsListBox.Items[i];
                    IGroup group = Common.UserMgmt.GetGroups(_nProjectHandle)[sGroupName];
                    Debug.Assert(group != null);

                    // Only differences are applied. For example, a checked group the user already
                    // belongs to is skipped, and an unchecked group they belong to loses them.
                    if (_groupsListBox.GetItemChecked(i) == true && group.IsMember(user.Id) == false)
                    {
                        group.AddMember(user.Id);
                    }
                    else if (_groupsListBox.GetItemChecked(i) == false && group.IsMember(user.Id) == true)
                    {
                        group.RemoveMember(user.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(ex.Message);
                _nameTextBox.SelectAll();
                _nameTextBox.Focus();
                DialogResult = DialogResult.None;
                return;
            }

            // Stored only on full success, so the User property then reflects the saved account.
            _user = user;
            DialogResult = DialogResult.OK;
        }

        private void OnPasswordTextBoxTextChanged(object sender, System.EventArgs e)
        {
            _bPasswordChanged = true;
        }

        private void OnConfirmPasswordTextBoxTextChanged(object sender, System.EventArgs e)
        {
            _bPasswordChanged = true;
        }

        private void OnOldPasswordTextBoxTextChanged(object sender, System.EventArgs e)
        {
            _bPasswordChanged = true;
        }
    }
}
