/*
 * Modal dialog that shows a user's name read-only and asks for that user's password. The caller
 * must call Initialize with the user's id and name before showing the dialog. Clicking OK looks up
 * the user-management instance and checks the typed password for that id against the primary
 * project's authentication. A wrong password shows an error and keeps the dialog open. A correct
 * one closes it with OK, after which the caller reads Password.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

using static PELTELOR.ElreVia.Core.SystemInstances;
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[AssociatedOnlineHelpTopicAttribute("core.deviceeditor.editor.chm::/users_and_groups.htm")]
	public class EnterPasswordDialog : System.Windows.Forms.Form
	{
		private Guid _userId;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TextBox _userNameTextBox;
		private System.Windows.Forms.TextBox _passwordTextBox;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okButton;

		public EnterPasswordDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Call this before the dialog is shown, because the OK handler checks the password against
		/// the id stored here.
		/// </summary>
		internal void Initialize(Guid userId, string stUserName)
		{
			_userId = userId;
            _userNameTextBox.Text = stUserName;
		}

		/// <summary>
		/// Returns the typed text unchanged. Read it after ShowDialog returns OK, which happens
		/// only once the text has passed the check.
		/// </summary>
		internal string Password
		{
            get { return _passwordTextBox.Text; }
		}

		private void _okButton_Click(object sender, EventArgs e)
		{
			IUserManagement umgnt = (IUserManagement)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName);
			// The password is checked only within the primary project's authentication, whichever
			// project the user came from.
			int nPrimProjHandle = Engine.Projects.PrimaryProject.Handle;
			//checks the password
			if (!umgnt.GetAuthentication(nPrimProjHandle).CheckPassword(_userId, _passwordTextBox.Text))
			{
				// is invalid
				Engine.MessageService.Error(Strings.WrongPassword); ;
				DialogResult = DialogResult.None; // prevents the form from closing
			}
			else
				DialogResult = DialogResult.OK; // the OK button carries none: Mono would close before this check
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EnterPasswordDialog));
            this._userNameTextBox = new System.Windows.Forms.TextBox();
            this._passwordTextBox = new System.Windows.Forms.TextBox();
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            Label label1 = new System.Windows.Forms.Label();
            Label label2 = new System.Windows.Forms.Label();
            Label label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // _userNameTextBox
            // 
            resources.ApplyResources(this._userNameTextBox, "_userNameTextBox");
            this._userNameTextBox.Name = "_userNameTextBox";
            this._userNameTextBox.ReadOnly = true;
            // 
            // _passwordTextBox
            // 
            resources.ApplyResources(this._passwordTextBox, "_passwordTextBox");
            this._passwordTextBox.Name = "_passwordTextBox";
            this._passwordTextBox.UseSystemPasswordChar = true;
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // EnterPasswordDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(label3);
            this.Controls.Add(this._passwordTextBox);
            this.Controls.Add(this._userNameTextBox);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterPasswordDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}
