using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// A dialog for entering user name and password. This dialog does not use a hashing algorithm for storing and transmitting passwords.
	/// </summary>
	public class SimplePlainLoginDialog : Form, IPasswordManagerHost
	{
		#region Ctor

		/// <summary>
		/// Ctor
		/// </summary>
		public SimplePlainLoginDialog()
		{
			InitializeComponent();
		}

		#endregion

        #region Props

		/// <summary>
		/// Gets the user name entered by the user or an empty string, if the user pressed the Cancel button
		/// </summary>
		public String UserName { get; private set; }

		/// <summary>
		/// Gets the password entered by the user or an empty string, if the user pressed the Cancel button
		/// </summary>
		public String Password { get; private set; }

        #endregion

        /// <summary>
		/// OnLoad override.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Run once here as well, because TextChanged has not fired yet for an untouched box;
			// this keeps OK disabled until a user name is typed.
			UpdateControlStates();
            // Any text written into the boxes later, by the user or through this helper, passes
            // through the TextChanged handlers, so UserName, Password and the OK state follow it.
            _passwordManagerUIHelper = new PasswordManagerUIHelper(this);
		}

		/// <summary>
		/// Updates the control states.
		/// </summary>
		private void UpdateControlStates()
		{
			// A name made only of spaces counts as empty; the password is not checked, so an empty
			// password is accepted.
			_okButton.Enabled = (_userNameTextBox.Text.Trim().Length > 0);
		}

		/// <summary>
		/// Handles the text changed event of user name text box.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnUserNameTextBoxTextChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		    // Stored trimmed, so " admin " becomes "admin"; updated on every keystroke, not only
		    // when OK is pressed.
		    UserName = _userNameTextBox.Text.Trim();
		}

		/// <summary>
		/// Handles the text changed event of password text box.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPasswordTextBoxTextChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
            // Kept exactly as typed, so " pw " is returned as " pw ".
            Password = _passwordTextBox.Text;


		}

        #region IPasswordManagerHost Members

        //
        // Summary:
        //     Gets a System.Windows.Forms.Form. The System.Windows.Forms.Form represents the
        //     host dialog.
        public System.Windows.Forms.Form Dialog
	    {
            get { return this; }
	    }
        private PasswordManagerUIHelper _passwordManagerUIHelper;
        //
		// Summary:
		//     Gets the master password button.
		public System.Windows.Forms.Button PasswordManagerButton
        {
            get { return _passwordManagerButton; }
        }

        //
        // Summary:
        //     Gets the user name text box.
        public System.Windows.Forms.TextBox UserNameTextBox
        {
            get { return _userNameTextBox; }
        }

        //
        // Summary:
        //     Gets the password text box.
        public System.Windows.Forms.TextBox PasswordTextBox
        {
            get { return _passwordTextBox; }
        }

        //
        // Summary:
        //     Gets the System.String with which this dialog should associate any retrieved
        //     user name and password.
        public String Subject
        {
            get 
            { 
                // Read on every access, so the subject follows whichever project is primary at
                // that moment.
                IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
                return Common.GetPasswordManagerSubjectForProject(prj);
            }
        }

        #endregion

        #region Windows Form Designer generated code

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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimplePlainLoginDialog));
            this._pictureBox = new System.Windows.Forms.PictureBox();
            this._explanationLabel = new System.Windows.Forms.Label();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._passwordTextBox = new System.Windows.Forms.TextBox();
            this._userNameTextBox = new System.Windows.Forms.TextBox();
            this._passwordLabel = new System.Windows.Forms.Label();
            this._userNameLabel = new System.Windows.Forms.Label();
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
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            // 
            // _passwordTextBox
            // 
            resources.ApplyResources(this._passwordTextBox, "_passwordTextBox");
            this._passwordTextBox.Name = "_passwordTextBox";
            this._passwordTextBox.TextChanged += new System.EventHandler(this.OnPasswordTextBoxTextChanged);
            // 
            // _userNameTextBox
            // 
            resources.ApplyResources(this._userNameTextBox, "_userNameTextBox");
            this._userNameTextBox.Name = "_userNameTextBox";
            this._userNameTextBox.TextChanged += new System.EventHandler(this.OnUserNameTextBoxTextChanged);
            // 
            // _passwordLabel
            // 
            resources.ApplyResources(this._passwordLabel, "_passwordLabel");
            this._passwordLabel.Name = "_passwordLabel";
            // 
            // _userNameLabel
            // 
            resources.ApplyResources(this._userNameLabel, "_userNameLabel");
            this._userNameLabel.Name = "_userNameLabel";
            // 
            // _passwordManagerButton
            // 
            resources.ApplyResources(this._passwordManagerButton, "_passwordManagerButton");
            this._passwordManagerButton.Name = "_passwordManagerButton";
            this._passwordManagerButton.UseVisualStyleBackColor = true;
            // 
            // SimplePlainLoginDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._passwordManagerButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._passwordTextBox);
            this.Controls.Add(this._userNameTextBox);
            this.Controls.Add(this._passwordLabel);
            this.Controls.Add(this._userNameLabel);
            this.Controls.Add(this._explanationLabel);
            this.Controls.Add(this._pictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SimplePlainLoginDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

        #region Controls

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox _pictureBox;
		private System.Windows.Forms.Label _explanationLabel;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.TextBox _passwordTextBox;
		private System.Windows.Forms.TextBox _userNameTextBox;
		private System.Windows.Forms.Label _passwordLabel;
		private System.Windows.Forms.Label _userNameLabel;
        private System.Windows.Forms.Button _passwordManagerButton;

		#endregion
	}
}
