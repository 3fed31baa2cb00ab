/*
 * Shows a modal dialog that asks for a profile name and accepts it only when the trimmed text
 * passes Utilities.CheckProfileName and matches none of the names given to the constructor,
 * ignoring case. Otherwise it reports the error and stays open. Callers may preset Profile before
 * showing the dialog and read it back after an OK result.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	public class EnterProfileNameDialog : System.Windows.Forms.Form
	{
		public EnterProfileNameDialog (string[] stsExistingProfiles)
		{
			// A null list becomes an empty array, so the duplicate loop in OnOkButtonClick never
			// needs a null check.
			if (stsExistingProfiles == null)
				stsExistingProfiles = new string[0];
			_stsExistingProfiles = stsExistingProfiles;
			InitializeComponent();
		}

		public string Profile
		{
			get
			{
				return _stProfile;
			}
			set
			{
				// Setting Profile also fills the text box and selects its text, so the first
				// keystroke replaces the preset name.
				_stProfile = value;
				_textBox.Text = _stProfile;
				_textBox.SelectAll ();
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnterProfileNameDialog));
			this._label = new System.Windows.Forms.Label();
			this._textBox = new System.Windows.Forms.TextBox();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _label
			// 
			resources.ApplyResources(this._label, "_label");
			this._label.Name = "_label";
			// 
			// _textBox
			// 
			resources.ApplyResources(this._textBox, "_textBox");
			this._textBox.Name = "_textBox";
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
			// 
			// EnterProfileNameDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._textBox);
			this.Controls.Add(this._label);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnterProfileNameDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void OnOkButtonClick(object sender, System.EventArgs e)
		{
			// The field is updated before validation, so after a rejected attempt and then Cancel,
			// Profile holds the last trimmed text tried.
			_stProfile = _textBox.Text.Trim ();
			string stError = null;

			// check name
			Exception err = Utilities.CheckProfileName (_stProfile, false, 0);
			if (err == null)
			{
				// check for existing profile.
				foreach (string stProfile in _stsExistingProfiles)
				{
					// Ordinal case-insensitive comparison, so "Default" collides with an existing
					// "default".
					if (stProfile.Equals (_stProfile, StringComparison.OrdinalIgnoreCase))
					{
						stError = string.Format (Strings.ProfileAlreadyExisting, _stProfile);
						break;
					}
				}
			}
			else
			{
				stError = err.Message;
			}

			if (stError != null)
			{
				SystemInstances.Engine.MessageService.Error (stError);
				// The dialog stays open so the user can correct the name (the OK button carries no
				// DialogResult: Mono closes a modal form as soon as a button sets it).
				DialogResult = DialogResult.None;
				_textBox.Focus ();
			}
			else
				DialogResult = DialogResult.OK;
		}

		private string _stProfile;
		private Button _cancelButton;
		private Button _okButton;
		private Label _label;
		private TextBox _textBox;
		private Container components = null;
		private string[] _stsExistingProfiles;
	}
}
