/*
 * Lets the user choose one of the projects that currently has a logged-on user. OnLoad fills the
 * combo box with one ProjectItem per such project, holding the project handle and the user's name.
 * It then preselects the primary project, or the first entry if no primary project is listed. The
 * selection handler copies the chosen handle into _nProjectHandle and shows the name in the
 * read-only text box. Callers read ProjectHandle after the dialog closes through the OK button.
 */
namespace PELTELOR.ElreVia.UserManagementUI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Core.OnlineHelp;

	/// <summary>
	/// LogoutDialog
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.UserManagementUI.UserManagement.chm::/Logoff.htm")]
	public class LogoutDialog : Form
	{
		private System.Windows.Forms.PictureBox _pictureBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox _projectComboBox;
		private System.Windows.Forms.Label _projectLabel;
		private System.Windows.Forms.TextBox _userNameTextBox;
		private System.Windows.Forms.Label _userNameLabel;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		/// <summary>
		/// -1 means no project is chosen. Only the selection handler changes it, and ProjectHandle
		/// returns it.
		/// </summary>
		private int _nProjectHandle = -1;

		private System.ComponentModel.Container components;


		/// <summary>
		/// Constructor
		/// </summary>
		public LogoutDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Index of the primary project's entry. It stays -1 when no primary project has a
			// logged-on user, and the last primary project wins if several are listed.
			int nIndexOfDefaultItem = -1;

			foreach (PELTELOR.ElreVia.Core.IProject project in PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.Projects)
			{
				Guid userGuid = Common.UserMgmt.GetSession(project.Handle).LoggedOnUserId;

				// A session whose logged-on user id is Guid.Empty has nobody logged on, so that
				// project is left out of the list.
				if (userGuid != Guid.Empty)
				{
					UserManagement.IUser user = Common.UserMgmt.GetUsers(project.Handle)[userGuid];
					System.Diagnostics.Debug.Assert(user != null);

					// Add returns the new entry's index, which is kept so a primary project can be
					// preselected.
					int nNewIndex = _projectComboBox.Items.Add(new ProjectItem(project.Handle, user.Name));
					if (project.Primary)
					{
						nIndexOfDefaultItem = nNewIndex;
					}
				}
			}

			// Setting SelectedIndex raises SelectedIndexChanged, which fills the handle and user
			// name. With an empty list that handler never runs, so ProjectHandle stays -1 and OK
			// is disabled.
			if (_projectComboBox.Items.Count > 0)
			{
				_okButton.Enabled = true;

				if (nIndexOfDefaultItem >= 0)
				{
					_projectComboBox.SelectedIndex = nIndexOfDefaultItem;
				}
				else
				{
					// First item is the default
					_projectComboBox.SelectedIndex = 0;
				}
			}
			else
			{
				_okButton.Enabled = false;
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogoutDialog));
			this._pictureBox = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this._projectComboBox = new System.Windows.Forms.ComboBox();
			this._projectLabel = new System.Windows.Forms.Label();
			this._userNameTextBox = new System.Windows.Forms.TextBox();
			this._userNameLabel = new System.Windows.Forms.Label();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _pictureBox
			// 
			this._pictureBox.AccessibleDescription = null;
			this._pictureBox.AccessibleName = null;
			resources.ApplyResources(this._pictureBox, "_pictureBox");
			this._pictureBox.BackgroundImage = null;
			this._pictureBox.Font = null;
			this._pictureBox.ImageLocation = null;
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.TabStop = false;
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// _projectComboBox
			// 
			this._projectComboBox.AccessibleDescription = null;
			this._projectComboBox.AccessibleName = null;
			resources.ApplyResources(this._projectComboBox, "_projectComboBox");
			this._projectComboBox.BackgroundImage = null;
			this._projectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._projectComboBox.Font = null;
			this._projectComboBox.Name = "_projectComboBox";
			this._projectComboBox.SelectedIndexChanged += new System.EventHandler(this.OnProjectComboBoxSelectedIndexChanged);
			// 
			// _projectLabel
			// 
			this._projectLabel.AccessibleDescription = null;
			this._projectLabel.AccessibleName = null;
			resources.ApplyResources(this._projectLabel, "_projectLabel");
			this._projectLabel.Font = null;
			this._projectLabel.Name = "_projectLabel";
			// 
			// _userNameTextBox
			// 
			this._userNameTextBox.AccessibleDescription = null;
			this._userNameTextBox.AccessibleName = null;
			resources.ApplyResources(this._userNameTextBox, "_userNameTextBox");
			this._userNameTextBox.BackgroundImage = null;
			this._userNameTextBox.Font = null;
			this._userNameTextBox.Name = "_userNameTextBox";
			this._userNameTextBox.ReadOnly = true;
			// 
			// _userNameLabel
			// 
			this._userNameLabel.AccessibleDescription = null;
			this._userNameLabel.AccessibleName = null;
			resources.ApplyResources(this._userNameLabel, "_userNameLabel");
			this._userNameLabel.Font = null;
			this._userNameLabel.Name = "_userNameLabel";
			// 
			// _okButton
			// 
			this._okButton.AccessibleDescription = null;
			this._okButton.AccessibleName = null;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.BackgroundImage = null;
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Font = null;
			this._okButton.Name = "_okButton";
			// 
			// _cancelButton
			// 
			this._cancelButton.AccessibleDescription = null;
			this._cancelButton.AccessibleName = null;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.BackgroundImage = null;
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Font = null;
			this._cancelButton.Name = "_cancelButton";
			// 
			// LogoutDialog
			// 
			this.AcceptButton = this._okButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._projectComboBox);
			this.Controls.Add(this._projectLabel);
			this.Controls.Add(this._userNameTextBox);
			this.Controls.Add(this._userNameLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._pictureBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogoutDialog";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		#region event handling
		/// <summary>
		/// Keeps the handle, the user name box and the OK button in step with the selection. A null
		/// selection, or one that is not a ProjectItem, resets the handle to -1 and disables OK.
		/// </summary>
		void OnProjectComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
		{
			ProjectItem projectItem = _projectComboBox.SelectedItem as ProjectItem;
			if (projectItem != null)
			{
				_nProjectHandle    = projectItem.ProjectHandle;
				_userNameTextBox.Text = projectItem.User;
				_okButton.Enabled  = true;
			}
			else
			{
				_nProjectHandle    = -1;
				_userNameTextBox.Text = String.Empty;
				_okButton.Enabled  = false;
			}
		}
		#endregion
	}
}
