/*
 * A user control that collects a file path, an object name and how the project is to hold the
 * file. The three radio buttons give ReferenceMode: Embedded, Static, or Relative for the link
 * button. Only while the embed button is checked are the auto-update controls enabled and the
 * combo box's choice returned. Validate accepts the page only when the trimmed path names an
 * existing file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.ExternalFileObject
{
	/// <summary>
	/// The page of Add Object for an external file: the file, whether the project links it or keeps
	/// a copy of it, and whether a copy follows the changes of the file.
	/// </summary>
	public class ExternalFileWizardPage : UserControl, IValidateableControl
	{
		private Label _nameLabel;
		private TextBox _nameTextBox;
		private Label _fileLabel;
		private TextBox _fileTextBox;
		private Button _browseButton;
		private GroupBox _referenceGroupBox;
		private RadioButton _linkRadioButton;
		private RadioButton _embedRadioButton;
		private RadioButton _staticRadioButton;
		private Label _autoUpdateLabel;
		private ComboBox _autoUpdateComboBox;

		public ExternalFileWizardPage()
		{
			InitializeComponent();
			// The entries are added in the order Never, Prompt, Always. Both the default selection
			// below and the AutoUpdateMode getter convert between SelectedIndex and the enum by a
			// plain cast, so reordering the entries changes which mode is returned.
			_autoUpdateComboBox.Items.AddRange(new object[] {
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AutoUpdate_Never"),
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AutoUpdate_Prompt"),
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AutoUpdate_Always") });
			_autoUpdateComboBox.SelectedIndex = (int)AutoUpdateMode.Prompt;
			// The designer checks the link button before it attaches the CheckedChanged handlers,
			// so no event runs for that first state. This call is what starts the auto-update
			// controls disabled.
			UpdateControlStates();
		}

		public Control ObjectNameControl
		{
			get { return _nameTextBox; }
		}

		public string FilePath
		{
			// Validate, the browse dialog and the object all read this trimmed value. A path of
			// only spaces therefore counts as empty.
			get { return _fileTextBox.Text.Trim(); }
		}

		public ReferenceMode ReferenceMode
		{
			get
			{
				if (_embedRadioButton.Checked)
					return ReferenceMode.Embedded;
				if (_staticRadioButton.Checked)
					return ReferenceMode.Static;
				// Reached when neither the embed nor the static button is checked, which is the
				// link button's default state.
				return ReferenceMode.Relative;
			}
		}

		/// <summary>
		/// Only a copy that is not static follows the file; the others never update.
		/// </summary>
		public AutoUpdateMode AutoUpdateMode
		{
			get { return _embedRadioButton.Checked ? (AutoUpdateMode)_autoUpdateComboBox.SelectedIndex : AutoUpdateMode.Never; }
		}

		/// <summary>
		/// The file must exist; the name is checked by the object.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			// An empty path fails here in the same way as a path to a missing file, with the same
			// message and focus.
			if (FilePath.Length == 0 || !File.Exists(FilePath))
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileMustExist");
				failedControl = _fileTextBox;
				return false;
			}
			return true;
		}

		private void UpdateControlStates()
		{
			_autoUpdateLabel.Enabled = _embedRadioButton.Checked;
			_autoUpdateComboBox.Enabled = _embedRadioButton.Checked;
		}

		/// <summary>
		/// All three radio buttons share this handler. A switch raises CheckedChanged on both the
		/// cleared button and the newly set one, so it runs twice, which is harmless because it
		/// only reads the current state.
		/// </summary>
		private void OnReferenceModeChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// A picked file fills the path, and the name where none is typed yet.
		/// </summary>
		private void OnBrowseButtonClick(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AllFilesFilter");
				dialog.FileName = FilePath;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					_fileTextBox.Text = dialog.FileName;
					if (_nameTextBox.Text.Trim().Length == 0)
						_nameTextBox.Text = Path.GetFileName(dialog.FileName);
				}
			}
		}

		private void InitializeComponent()
		{
			this._nameLabel = new Label();
			this._nameTextBox = new TextBox();
			this._fileLabel = new Label();
			this._fileTextBox = new TextBox();
			this._browseButton = new Button();
			this._referenceGroupBox = new GroupBox();
			this._linkRadioButton = new RadioButton();
			this._embedRadioButton = new RadioButton();
			this._staticRadioButton = new RadioButton();
			this._autoUpdateLabel = new Label();
			this._autoUpdateComboBox = new ComboBox();
			this._referenceGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _nameLabel
			// 
			this._nameLabel.Location = new System.Drawing.Point(8, 11);
			this._nameLabel.Name = "_nameLabel";
			this._nameLabel.Size = new System.Drawing.Size(80, 17);
			this._nameLabel.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Wizard_Name");
			// 
			// _nameTextBox
			// 
			this._nameTextBox.Location = new System.Drawing.Point(96, 8);
			this._nameTextBox.Name = "_nameTextBox";
			this._nameTextBox.Size = new System.Drawing.Size(218, 20);
			this._nameTextBox.TabIndex = 1;
			// 
			// _fileLabel
			// 
			this._fileLabel.Location = new System.Drawing.Point(8, 39);
			this._fileLabel.Name = "_fileLabel";
			this._fileLabel.Size = new System.Drawing.Size(80, 17);
			this._fileLabel.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Wizard_File");
			// 
			// _fileTextBox
			// 
			this._fileTextBox.Location = new System.Drawing.Point(96, 36);
			this._fileTextBox.Name = "_fileTextBox";
			this._fileTextBox.Size = new System.Drawing.Size(182, 20);
			this._fileTextBox.TabIndex = 2;
			// 
			// _browseButton
			// 
			this._browseButton.Location = new System.Drawing.Point(284, 35);
			this._browseButton.Name = "_browseButton";
			this._browseButton.Size = new System.Drawing.Size(30, 22);
			this._browseButton.TabIndex = 3;
			this._browseButton.Text = "...";
			this._browseButton.Click += new EventHandler(this.OnBrowseButtonClick);
			// 
			// _referenceGroupBox
			// 
			this._referenceGroupBox.Controls.Add(this._linkRadioButton);
			this._referenceGroupBox.Controls.Add(this._embedRadioButton);
			this._referenceGroupBox.Controls.Add(this._autoUpdateLabel);
			this._referenceGroupBox.Controls.Add(this._autoUpdateComboBox);
			this._referenceGroupBox.Controls.Add(this._staticRadioButton);
			this._referenceGroupBox.Location = new System.Drawing.Point(8, 66);
			this._referenceGroupBox.Name = "_referenceGroupBox";
			this._referenceGroupBox.Size = new System.Drawing.Size(306, 124);
			this._referenceGroupBox.TabIndex = 4;
			this._referenceGroupBox.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Wizard_Reference");
			// 
			// _linkRadioButton
			// 
			this._linkRadioButton.Checked = true;
			this._linkRadioButton.Location = new System.Drawing.Point(8, 20);
			this._linkRadioButton.Name = "_linkRadioButton";
			this._linkRadioButton.Size = new System.Drawing.Size(290, 20);
			this._linkRadioButton.TabIndex = 0;
			this._linkRadioButton.TabStop = true;
			this._linkRadioButton.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Wizard_Link");
			this._linkRadioButton.CheckedChanged += new EventHandler(this.OnReferenceModeChanged);
			// 
			// _embedRadioButton
			// 
			this._embedRadioButton.Location = new System.Drawing.Point(8, 44);
			this._embedRadioButton.Name = "_embedRadioButton";
			this._embedRadioButton.Size = new System.Drawing.Size(290, 20);
			this._embedRadioButton.TabIndex = 1;
			this._embedRadioButton.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Wizard_Embed");
			this._embedRadioButton.CheckedChanged += new EventHandler(this.OnReferenceModeChanged);
			// 
			// _autoUpdateLabel
			// 
			this._autoUpdateLabel.Location = new System.Drawing.Point(28, 71);
			this._autoUpdateLabel.Name = "_autoUpdateLabel";
			this._autoUpdateLabel.Size = new System.Drawing.Size(130, 17);
			this._autoUpdateLabel.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Wizard_AutoUpdate");
			// 
			// _autoUpdateComboBox
			// 
			this._autoUpdateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this._autoUpdateComboBox.Location = new System.Drawing.Point(160, 68);
			this._autoUpdateComboBox.Name = "_autoUpdateComboBox";
			this._autoUpdateComboBox.Size = new System.Drawing.Size(138, 21);
			this._autoUpdateComboBox.TabIndex = 2;
			// 
			// _staticRadioButton
			// 
			this._staticRadioButton.Location = new System.Drawing.Point(8, 96);
			this._staticRadioButton.Name = "_staticRadioButton";
			this._staticRadioButton.Size = new System.Drawing.Size(290, 20);
			this._staticRadioButton.TabIndex = 3;
			this._staticRadioButton.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Wizard_Static");
			this._staticRadioButton.CheckedChanged += new EventHandler(this.OnReferenceModeChanged);
			// 
			// ExternalFileWizardPage
			// 
			this.Controls.Add(this._nameLabel);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._fileLabel);
			this.Controls.Add(this._fileTextBox);
			this.Controls.Add(this._browseButton);
			this.Controls.Add(this._referenceGroupBox);
			this.Name = "ExternalFileWizardPage";
			this.Size = new System.Drawing.Size(320, 198);
			this._referenceGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
