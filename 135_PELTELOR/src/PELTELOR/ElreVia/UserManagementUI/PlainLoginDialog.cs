/*
 * A login dialog that collects a user name, a password and a target project. OnLoad fills the
 * project list, keeping only the filtered handle when a filter is set, and then preselects the
 * project. The text and selection handlers copy the current input into fields, which the read-only
 * properties expose after the dialog closes. The dialog also acts as IPasswordManagerHost, giving
 * PasswordManagerUIHelper its controls and a subject taken from the selected ProjectItem.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.UserManagementUI
{
	[AssociatedOnlineHelpTopic("core.UserManagementUI.UserManagement.chm::/Logon.htm")]
	public class PlainLoginDialog : System.Windows.Forms.Form, IPasswordManagerHost
	{
		#region Constructors / Destructor

		public PlainLoginDialog()
		{		
			InitializeComponent();
		}
		#endregion

		#region Public Interface

		/// <summary>
		/// Sets the filter for the project to log on, by its handle.
		/// </summary>
		/// <param name="nFilterProjectHandle">the handle of the project or -1 for no filter</param>
		public void SetProjectFilter(int nFilterProjectHandle)
		{
			// Call before the dialog is shown, because the value is only read in OnLoad.
			_nFilterProjectHandle = nFilterProjectHandle;
		}

		public string UserName
		{
			get { return _stUserName; }
		}

		public string Password
		{
			get { return _stPassword; }
		}

		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		#endregion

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

		#region Overridables

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Stays -1 unless a primary project passes the filter.
			int nSelect = -1;

			// fill the combobox and select the primary project
			foreach (IProject project in SystemInstances.Engine.Projects.Projects) {
				// A negative filter keeps every project. A handle that matches nothing leaves the
				// combo box empty, and ProjectHandle then stays -1.
				if (_nFilterProjectHandle < 0 || project.Handle == _nFilterProjectHandle) {
					int i = _projectComboBox.Items.Add(new ProjectItem(project.Handle, null));
					if (project.Primary) nSelect = i;
				}
			}
			if (_projectComboBox.Items.Count > 0) {
				if (nSelect >= 0) {
					// Setting SelectedIndex raises SelectedIndexChanged, which stores the chosen
					// handle in _nProjectHandle; without a primary project, the first entry is
					// chosen.
					_projectComboBox.SelectedIndex = nSelect;
				}
				else {
					_projectComboBox.SelectedIndex = 0;
				}
			}

			// set text boxes and buttons states
			UpdateControlStates();

			// Created last, after the combo box has a selection, so the helper can already read
			// Subject through this host.
			_passwordManagerUIHelper = new PasswordManagerUIHelper(this);
		}
		#endregion

		#region Internals

		/// <summary>
		/// OK is enabled only when the user name contains more than whitespace; for example, "  "
		/// leaves it disabled.
		/// </summary>
		private void UpdateControlStates()
		{
			// enable OK button only if our user name is not empty
			_okButton.Enabled = _userNameTextBox.Text.Trim().Length > 0;
		}

		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlainLoginDialog));
			this._pictureBox = new System.Windows.Forms.PictureBox();
			this._explanationLabel = new System.Windows.Forms.Label();
			this._userNameTextBox = new System.Windows.Forms.TextBox();
			this._userNameLabel = new System.Windows.Forms.Label();
			this._passwordLabel = new System.Windows.Forms.Label();
			this._passwordTextBox = new System.Windows.Forms.TextBox();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._projectLabel = new System.Windows.Forms.Label();
			this._projectComboBox = new System.Windows.Forms.ComboBox();
			this._passwordManagerButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _pictureBox
			// 
			resources.ApplyResources(this._pictureBox, "_pictureBox");
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.TabStop = false;
			// 
			// _explanationLabel
			// 
			resources.ApplyResources(this._explanationLabel, "_explanationLabel");
			this._explanationLabel.Name = "_explanationLabel";
			// 
			// _userNameTextBox
			// 
			resources.ApplyResources(this._userNameTextBox, "_userNameTextBox");
			this._userNameTextBox.Name = "_userNameTextBox";
			this._userNameTextBox.TextChanged += new System.EventHandler(this.OnUserNameTextBoxTextChanged);
			// 
			// _userNameLabel
			// 
			resources.ApplyResources(this._userNameLabel, "_userNameLabel");
			this._userNameLabel.Name = "_userNameLabel";
			// 
			// _passwordLabel
			// 
			resources.ApplyResources(this._passwordLabel, "_passwordLabel");
			this._passwordLabel.Name = "_passwordLabel";
			// 
			// _passwordTextBox
			// 
			resources.ApplyResources(this._passwordTextBox, "_passwordTextBox");
			this._passwordTextBox.Name = "_passwordTextBox";
			this._passwordTextBox.TextChanged += new System.EventHandler(this.OnPasswordTextBoxTextChanged);
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			// 
			// _projectLabel
			// 
			resources.ApplyResources(this._projectLabel, "_projectLabel");
			this._projectLabel.Name = "_projectLabel";
			// 
			// _projectComboBox
			// 
			this._projectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._projectComboBox, "_projectComboBox");
			this._projectComboBox.Name = "_projectComboBox";
			this._projectComboBox.SelectedIndexChanged += new System.EventHandler(this.OnProjectComboBoxSelectedIndexChanged);
			// 
			// _passwordManagerButton
			// 
			resources.ApplyResources(this._passwordManagerButton, "_passwordManagerButton");
			this._passwordManagerButton.Name = "_passwordManagerButton";
			this._passwordManagerButton.UseVisualStyleBackColor = true;
			// 
			// PlainLoginDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._passwordManagerButton);
			this.Controls.Add(this._projectComboBox);
			this.Controls.Add(this._projectLabel);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._passwordTextBox);
			this.Controls.Add(this._userNameTextBox);
			this.Controls.Add(this._explanationLabel);
			this.Controls.Add(this._passwordLabel);
			this.Controls.Add(this._userNameLabel);
			this.Controls.Add(this._pictureBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PlainLoginDialog";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private void OnUserNameTextBoxTextChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
			// The stored user name is trimmed, while the password below is kept exactly as typed.
			_stUserName = _userNameTextBox.Text.Trim();
		}

		private void OnPasswordTextBoxTextChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
			_stPassword = _passwordTextBox.Text;
		}

		private void OnProjectComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			ProjectItem selectedItem = _projectComboBox.SelectedItem as ProjectItem;
			// Falls back to -1 when no ProjectItem is selected.
			_nProjectHandle = selectedItem != null ? selectedItem.ProjectHandle : -1;
		}

		#region IPasswordManagerHost Members

		public Form Dialog
		{
			get { return this; }
		}

		/// <summary>
		/// Gets the password manager button.
		/// </summary>
		/// <value>The password manager button.</value>
		public Button PasswordManagerButton
		{
			get { return _passwordManagerButton; }
		}

		/// <summary>
		/// Gets the user name text box.
		/// </summary>
		/// <value>The user name text box.</value>
		public TextBox UserNameTextBox
		{
			get { return _userNameTextBox; }
		}

		/// <summary>
		/// Gets the password text box.
		/// </summary>
		/// <value>The password text box.</value>
		public TextBox PasswordTextBox
		{
			get { return _passwordTextBox; }
		}

		/// <summary>
		/// Gets the subject for the selected project.
		/// </summary>
		/// <value>The subject.</value>
		public string Subject
		{
			// Returns null when nothing is selected, and otherwise the subject of the selected
			// project, which is null itself if looking it up throws.
			get
			{
				ProjectItem selectedItem = _projectComboBox.SelectedItem as ProjectItem;
				if (selectedItem == null) return null;
				return selectedItem.Subject;
			}
		}

		#endregion

		#region Instance Variables

		private PasswordManagerUIHelper _passwordManagerUIHelper;
		private PictureBox _pictureBox;
		private Label _explanationLabel;
		private TextBox _userNameTextBox;
		private Label _userNameLabel;
		private Label _passwordLabel;
		private TextBox _passwordTextBox;
		private Button _cancelButton;
		private Button _okButton;
		private string _stUserName = string.Empty;
		private string _stPassword = string.Empty;
		private int _nFilterProjectHandle = -1;
		private int _nProjectHandle = -1;
		private Label _projectLabel;
		private ComboBox _projectComboBox;
		private Button _passwordManagerButton;
		private System.ComponentModel.Container components = null;
		#endregion
	}

	/// <summary>
	/// A combo-box entry that holds only a project handle and looks the project up again whenever
	/// it needs text or a subject.
	/// </summary>
	internal class ProjectItem
	{
		#region Constructors / Destructor

		public ProjectItem(int nProjectHandle, string stUser)
		{
			_nProjectHandle = nProjectHandle;
			_stUser = stUser;
		}
		#endregion

		#region Static resources

		/// <summary>
		/// Format strings from resources, filled in with a library's Id or a project file's name.
		/// </summary>
		private static readonly string PROJECT = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Project");
		private static readonly string LIBRARY = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Library");

		#endregion

		#region Overridables

		/// <summary>
		/// Provides the combo box's display text: a library shows its Id, and any other project
		/// shows its file name without extension, so "Plant.prj" becomes "Plant". Any failure, such
		/// as an unknown handle, shows "?".
		/// </summary>
		public override string ToString()
		{
			try {
				IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_nProjectHandle);
				if (project.Library)
					return string.Format(LIBRARY, project.Id);
				else
					return string.Format(PROJECT, System.IO.Path.GetFileNameWithoutExtension(project.Path));
			}
			catch {
				return "?";
			}
		}

		#endregion

		#region Properties

		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		public string User
		{
			get { return _stUser; }
		}

		/// <summary>
		/// Any exception during lookup gives null rather than propagating to the dialog.
		/// </summary>
		public string Subject
		{
			get
			{
				try {
					IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_nProjectHandle);
					return Common.GetPasswordManagerSubjectForProject(project);
				}
				catch { return null; }
			}
		}

		#endregion

		#region Instance Variables

		private int _nProjectHandle;
		private string _stUser;
		#endregion
	}
}
