/*
 * Asks the user for the title, company and version of the library whose name Initialize puts in a
 * read-only box. The caller should call Initialize, show the form modally and read Title, Company
 * and Version only when the result is OK. The Cancel button closes the form with a Cancel result.
 * OnOkButtonClick checks the three fields in turn; the first failure shows an error, focuses that
 * field and keeps the form open with DialogResult.None.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.LibManEditor 
{
	/// <summary>
	/// Dialog to prompt for title, version and company to be written to PlcLibrary.project.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.filecommands.file.chm::/open_project.htm")]
	public class ProjectInfoInputDialog : Form
	{
        #region Constants

        /// <summary>
        /// Identifies the component class that ComponentManager creates to hold the entered
        /// version.
        /// </summary>
        private static readonly Guid GUID_VERSIONIMPL = new Guid("{78562AE7-5A2E-4542-9033-C5C093009235}");

        #endregion

        #region MemberVariables

        /// <summary>
        /// These three fields are set only by OnOkButtonClick, so they stay null until OK is
        /// pressed. After a failed check, the fields it had already passed keep their values.
        /// </summary>
        private string _stTitle;
        private string _stCompany;
        private IVersion _version;
        
        private System.Windows.Forms.Label _titleLabel;
		private System.Windows.Forms.TextBox _titleTextBox;
		private System.Windows.Forms.Label _versionLabel;
		private System.Windows.Forms.TextBox _versionTextBox;
		private System.Windows.Forms.Label _companyLabel;
		private System.Windows.Forms.TextBox _companyTextBox;
		private System.Windows.Forms.Label _explanationLabel;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.TextBox _libraryTextBox;
		private System.Windows.Forms.Label _libraryLabel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		#endregion

		#region Construction and Destruction 

		public ProjectInfoInputDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		#endregion

        /// <summary>
        /// Fills only the read-only library box; no other field is taken from this argument.
        /// </summary>
        public void Initialize(string stLibrary)
        {
            _libraryTextBox.Text = stLibrary;
        }

        public string Title
        {
            get { return _stTitle; }
        }

        public string Company
        {
            get { return _stCompany; }
        }

        public IVersion Version
        {
            get { return _version; }
        }

		#region Clean up
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Nested components are released only on an explicit Dispose, not during finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	
		#endregion 		
		
		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms Designer support.
		/// Do not change the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectInfoInputDialog));
            this._titleLabel = new System.Windows.Forms.Label();
            this._titleTextBox = new System.Windows.Forms.TextBox();
            this._versionLabel = new System.Windows.Forms.Label();
            this._versionTextBox = new System.Windows.Forms.TextBox();
            this._companyLabel = new System.Windows.Forms.Label();
            this._companyTextBox = new System.Windows.Forms.TextBox();
            this._explanationLabel = new System.Windows.Forms.Label();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._libraryTextBox = new System.Windows.Forms.TextBox();
            this._libraryLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _titleLabel
            // 
            this._titleLabel.AccessibleDescription = null;
            this._titleLabel.AccessibleName = null;
            resources.ApplyResources(this._titleLabel, "_titleLabel");
            this._titleLabel.Font = null;
            this._titleLabel.Name = "_titleLabel";
            // 
            // _titleTextBox
            // 
            this._titleTextBox.AccessibleDescription = null;
            this._titleTextBox.AccessibleName = null;
            resources.ApplyResources(this._titleTextBox, "_titleTextBox");
            this._titleTextBox.BackgroundImage = null;
            this._titleTextBox.Font = null;
            this._titleTextBox.Name = "_titleTextBox";
            // 
            // _versionLabel
            // 
            this._versionLabel.AccessibleDescription = null;
            this._versionLabel.AccessibleName = null;
            resources.ApplyResources(this._versionLabel, "_versionLabel");
            this._versionLabel.Font = null;
            this._versionLabel.Name = "_versionLabel";
            // 
            // _versionTextBox
            // 
            this._versionTextBox.AccessibleDescription = null;
            this._versionTextBox.AccessibleName = null;
            resources.ApplyResources(this._versionTextBox, "_versionTextBox");
            this._versionTextBox.BackgroundImage = null;
            this._versionTextBox.Font = null;
            this._versionTextBox.Name = "_versionTextBox";
            // 
            // _companyLabel
            // 
            this._companyLabel.AccessibleDescription = null;
            this._companyLabel.AccessibleName = null;
            resources.ApplyResources(this._companyLabel, "_companyLabel");
            this._companyLabel.Font = null;
            this._companyLabel.Name = "_companyLabel";
            // 
            // _companyTextBox
            // 
            this._companyTextBox.AccessibleDescription = null;
            this._companyTextBox.AccessibleName = null;
            resources.ApplyResources(this._companyTextBox, "_companyTextBox");
            this._companyTextBox.BackgroundImage = null;
            this._companyTextBox.Font = null;
            this._companyTextBox.Name = "_companyTextBox";
            // 
            // _explanationLabel
            // 
            this._explanationLabel.AccessibleDescription = null;
            this._explanationLabel.AccessibleName = null;
            resources.ApplyResources(this._explanationLabel, "_explanationLabel");
            this._explanationLabel.Font = null;
            this._explanationLabel.Name = "_explanationLabel";
            // 
            // _okButton
            // 
            this._okButton.AccessibleDescription = null;
            this._okButton.AccessibleName = null;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.BackgroundImage = null;
            this._okButton.Font = null;
            this._okButton.Name = "_okButton";
            this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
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
            // _libraryTextBox
            // 
            this._libraryTextBox.AccessibleDescription = null;
            this._libraryTextBox.AccessibleName = null;
            resources.ApplyResources(this._libraryTextBox, "_libraryTextBox");
            this._libraryTextBox.BackgroundImage = null;
            this._libraryTextBox.Font = null;
            this._libraryTextBox.Name = "_libraryTextBox";
            this._libraryTextBox.ReadOnly = true;
            // 
            // _libraryLabel
            // 
            this._libraryLabel.AccessibleDescription = null;
            this._libraryLabel.AccessibleName = null;
            resources.ApplyResources(this._libraryLabel, "_libraryLabel");
            this._libraryLabel.Font = null;
            this._libraryLabel.Name = "_libraryLabel";
            // 
            // ProjectInfoInputDialog
            // 
            this.AcceptButton = this._okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._libraryLabel);
            this.Controls.Add(this._libraryTextBox);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._explanationLabel);
            this.Controls.Add(this._companyTextBox);
            this.Controls.Add(this._versionTextBox);
            this.Controls.Add(this._titleTextBox);
            this.Controls.Add(this._companyLabel);
            this.Controls.Add(this._versionLabel);
            this.Controls.Add(this._titleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProjectInfoInputDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        #region Event Handling

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            _stTitle = _titleTextBox.Text.Trim();
            // Trim is applied first, so a title made only of spaces counts as empty.
            if (_stTitle.Length == 0)
            {
                string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PleaseEnterTitle");
                SystemInstances.Engine.MessageService.Error(stMessage);
                _titleTextBox.Focus();
                // The form stays open so the user can correct the field (the OK button carries no
                // DialogResult: Mono closes a modal form as soon as a button sets it).
                DialogResult = DialogResult.None;
                return;
            }

            _stCompany = _companyTextBox.Text.Trim();
            if (_stCompany.Length == 0)
            {
                string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PleaseEnterCompany");
                SystemInstances.Engine.MessageService.Error(stMessage);
                _companyTextBox.Focus();
                DialogResult = DialogResult.None;
                return;
            }

            try
            {
                // System.Version needs two to four numeric parts and throws otherwise. For example
                // "3" or "a.b" goes to the catch block. The parts it leaves out are -1, so "1.2"
                // gives Build and Revision of -1, which the Math.Max calls below turn into
                // 1.2.0.0.
                Version version = new Version(_versionTextBox.Text);
                // An error here, or a failed cast to IVersion, is also caught below and reported
                // as a bad version.
                _version = (IVersion)ComponentManager.Singleton.CreateInstance(GUID_VERSIONIMPL);
                _version.Major = Math.Max(0, version.Major);
                _version.Minor = Math.Max(0, version.Minor);
                _version.Build = Math.Max(0, version.Build);
                _version.Revision = Math.Max(0, version.Revision);
            }
            catch
            {
                string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PleaseEnterVersion");
                SystemInstances.Engine.MessageService.Error(stMessage);
                _versionTextBox.Focus();
                DialogResult = DialogResult.None;
                return;
            }

            // This is reached only after all three checks pass, and setting OK closes the modal
            // form.
            DialogResult = DialogResult.OK;
        }

        #endregion
	}
}
