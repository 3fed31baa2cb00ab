/*
 * Collects the company, name and version of a new extension, and closes with OK only when every
 * part passes the profile-name check and the combined display name is not already in the caller's
 * list. The caller reads the trimmed parts through the properties after the dialog returns.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Asks for the company, name and version of a new visualization extension. OK checks each part as a
	/// profile name (extension kind) and refuses an extension whose display name ("Name, Version (Company)")
	/// already exists.
	/// </summary>
	public class EnterExtensionNameDialog : Form
	{
		public EnterExtensionNameDialog(string[] stsExistingExtensions)
		{
			// A null list is treated as empty.
			_stsExistingExtensions = stsExistingExtensions ?? new string[0];
			InitializeComponent();
		}

		public string Company
		{
			get { return _companyTextBox.Text.Trim(); }
			set { _companyTextBox.Text = value; }
		}

		public string Extension
		{
			get { return _extensionTextBox.Text.Trim(); }
			set { _extensionTextBox.Text = value; }
		}

		public string Version
		{
			get { return _versionTextBox.Text.Trim(); }
			set { _versionTextBox.Text = value; }
		}

		private void OnOkButtonClick(object sender, EventArgs e)
		{
			string stError = null;
			// Parts are checked in the order company, name, version, and the loop stops at the
			// first failure, so only one error is shown at a time.
			foreach (string stPart in new string[] { Company, Extension, Version })
			{
				Exception err = Utilities.CheckProfileName(stPart, true, 0);
				if (err != null)
				{
					stError = err.Message;
					break;
				}
			}

			if (stError == null)
			{
				string stDisplayName = Extension + ", " + Version + " (" + Company + ")";
				foreach (string stExisting in _stsExistingExtensions)
				{
					// The match ignores case, so "a, 1 (b)" clashes with an existing "A, 1 (B)".
					if (stExisting.Equals(stDisplayName, StringComparison.OrdinalIgnoreCase))
					{
						stError = string.Format(Strings.ProfileAlreadyExisting, stDisplayName);
						break;
					}
				}
			}

			if (stError != null)
			{
				SystemInstances.Engine.MessageService.Error(stError);
				// Returning without setting DialogResult keeps the dialog open so the user can
				// correct the entry.
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		private void InitializeComponent()
		{
			_companyTextBox = new TextBox();
			_extensionTextBox = new TextBox();
			_versionTextBox = new TextBox();
			Button okButton = new Button();
			Button cancelButton = new Button();
			TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4 };
			panel.Controls.Add(new Label { Text = Strings.Column_Vendor, AutoSize = true }, 0, 0);
			panel.Controls.Add(_companyTextBox, 1, 0);
			panel.Controls.Add(new Label { Text = Strings.Column_Name, AutoSize = true }, 0, 1);
			panel.Controls.Add(_extensionTextBox, 1, 1);
			panel.Controls.Add(new Label { Text = Strings.Column_Version, AutoSize = true }, 0, 2);
			panel.Controls.Add(_versionTextBox, 1, 2);
			okButton.Text = "OK";
			okButton.Click += new EventHandler(OnOkButtonClick);
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			panel.Controls.Add(okButton, 0, 3);
			panel.Controls.Add(cancelButton, 1, 3);
			_companyTextBox.Dock = _extensionTextBox.Dock = _versionTextBox.Dock = DockStyle.Fill;
			Controls.Add(panel);
			AcceptButton = okButton;
			CancelButton = cancelButton;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(360, 130);
			Text = Strings.Column_Name;
		}

		private string[] _stsExistingExtensions;
		private TextBox _companyTextBox;
		private TextBox _extensionTextBox;
		private TextBox _versionTextBox;
	}
}
