/*
 * Defines the import/export modes and a modal dialog where the user picks a mode with radio
 * buttons and names an import file, an export file, or both. The constructor restores the last
 * mode and file names from OptionHelper. Every radio-button or text-box change runs
 * SetOKButtonEnabledState, so OK is enabled only when the fields the chosen mode needs are filled.
 * Callers read ImportExportType, ImportFileName and ExportFileName after ShowDialog, and OK and
 * Cancel close the dialog through their DialogResult values.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Defines values for configuring the behaviour of the ImportExportDialog.
	/// </summary>
	public enum ImportExportTypes
	{
		/// <summary>
		/// Values are imported into the current text list. Rows are added.
		/// </summary>
		Import,
		/// <summary>
		/// Values of the current text list are replaced by rows of the imported list.
		/// </summary>
		ImportReplacementFile,
		/// <summary>
		/// Identical rows are matched by row ID.
		/// </summary>
		ImportUpdate,
		/// <summary>
		/// Text list file will be exported.
		/// </summary>
		Export,
		/// <summary>
		/// Only the differences between the project's text lists 
		/// and an existing csv file will be exported. New rows 
		/// are assumed when two rows in the text list file have 
		/// different IDs.
		/// </summary>
		ExportOnlyDifferences,
	}

	/// <summary>
	/// Configures import and export of tab-seperated text files. 
	/// </summary>
	[AssociatedOnlineHelpTopic("core.Textlist.Textlistcommands.chm::/export_import_textlists.htm")]
    public class ImportExportDialog : Form
	{
		private Label _label;
		private TextBox _tbChooseFile;
		private Button _okButton;
		private Button _cancelButton;
        private GroupBox _gbExportImport;
        private RadioButton _rbImport;
        private RadioButton _rbExport;
        private Button _btChooseFile;
		private System.Windows.Forms.RadioButton _rbExportOnlyDifferences;
        private Button _btExportFile;
        private TextBox _tbExportFile;
        private Label label1;
        private RadioButton _rbImportReplacement;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Creates a new instance of the ImportExportDialog class.
		/// </summary>
		public ImportExportDialog()
		{
			// The setters below write into the controls, so InitializeComponent must run first.
			// Any change they make to a radio button or text box raises the handlers that
			// recompute the OK button state.
			InitializeComponent();
			// The stored value is cast to the enum, and any value the setter has no case for
			// selects Import.
			this.ImportExportType = (ImportExportTypes)OptionHelper.LastTextListImportExportType ;
			this.ImportFileName = OptionHelper.LastTextListImportFileName;
			this.ExportFileName = OptionHelper.LastTextListExportFileName;
		}

		/// <summary>
		/// Gets or sets the text file to be imported by pressing Ok.
		/// </summary>
		public string ImportFileName
		{
			// Returns the raw text, untrimmed and possibly empty.
			get { return _tbChooseFile.Text ; }
			set { _tbChooseFile.Text = value; }
		}

		/// <summary>
		/// Gets or sets the text file to be exported by pressing Ok.
		/// </summary>
		public string ExportFileName
		{
			get { return _tbExportFile.Text; }
			set { _tbExportFile.Text = value; }
		}

        /// <summary>
        /// Gets or sets the export and import behavior which is defined 
        /// by ImportExportTypes.
        /// </summary>
		public ImportExportTypes ImportExportType
		{
			// The first checked button in this order wins. ImportUpdate is never returned because
			// no button maps to it, and Import is the fallback when none is checked.
			get
			{
				if (_rbImport.Checked)
					return ImportExportTypes.Import;
				if (_rbImportReplacement.Checked)
					return ImportExportTypes.ImportReplacementFile;
                if (_rbExport.Checked)
                    return ImportExportTypes.Export;
                if (_rbExportOnlyDifferences.Checked)
                    return ImportExportTypes.ExportOnlyDifferences;
				return ImportExportTypes.Import;
			}
			set
			{
				// The four buttons share one group box, so checking one clears the others.
				// ImportUpdate and unknown values select Import.
				switch(value)
				{
					case ImportExportTypes.Import:
						this._rbImport.Checked = true;
						break;
					case ImportExportTypes.ImportReplacementFile:
						this._rbImportReplacement.Checked = true;
						break;
					case ImportExportTypes.Export:
                        this._rbExport.Checked = true;
						break;
					case ImportExportTypes.ExportOnlyDifferences:
                        this._rbExportOnlyDifferences.Checked = true;
						break;
					default:
						_rbImport.Checked= true;
						break;
				}
			}
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is disposed only on an explicit Dispose, not from the
			// finalizer path.
			if( disposing )
			{
				if( components != null )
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportExportDialog));
            this._label = new System.Windows.Forms.Label();
            this._tbChooseFile = new System.Windows.Forms.TextBox();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._gbExportImport = new System.Windows.Forms.GroupBox();
            this._rbExportOnlyDifferences = new System.Windows.Forms.RadioButton();
            this._rbImport = new System.Windows.Forms.RadioButton();
            this._rbExport = new System.Windows.Forms.RadioButton();
            this._btChooseFile = new System.Windows.Forms.Button();
            this._btExportFile = new System.Windows.Forms.Button();
            this._tbExportFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this._rbImportReplacement = new System.Windows.Forms.RadioButton();
            this._gbExportImport.SuspendLayout();
            this.SuspendLayout();
            // 
            // _label
            // 
            resources.ApplyResources(this._label, "_label");
            this._label.Name = "_label";
            // 
            // _tbChooseFile
            // 
            resources.ApplyResources(this._tbChooseFile, "_tbChooseFile");
            this._tbChooseFile.Name = "_tbChooseFile";
            this._tbChooseFile.TextChanged += new System.EventHandler(this.OnTextBoxTextChanged);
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
            // _gbExportImport
            // 
            this._gbExportImport.Controls.Add(this._rbImportReplacement);
            this._gbExportImport.Controls.Add(this._rbExportOnlyDifferences);
            this._gbExportImport.Controls.Add(this._rbImport);
            this._gbExportImport.Controls.Add(this._rbExport);
            resources.ApplyResources(this._gbExportImport, "_gbExportImport");
            this._gbExportImport.Name = "_gbExportImport";
            this._gbExportImport.TabStop = false;
            // 
            // _rbExportOnlyDifferences
            // 
            resources.ApplyResources(this._rbExportOnlyDifferences, "_rbExportOnlyDifferences");
            this._rbExportOnlyDifferences.Name = "_rbExportOnlyDifferences";
            this._rbExportOnlyDifferences.TabStop = true;
            this._rbExportOnlyDifferences.UseVisualStyleBackColor = true;
            this._rbExportOnlyDifferences.CheckedChanged += new System.EventHandler(this._rbExportOnlyDifferences_CheckedChanged);
            // 
            // _rbImport
            // 
            resources.ApplyResources(this._rbImport, "_rbImport");
            this._rbImport.Name = "_rbImport";
            this._rbImport.TabStop = true;
            this._rbImport.UseVisualStyleBackColor = true;
            this._rbImport.CheckedChanged += new System.EventHandler(this._rbImport_CheckedChanged);
            // 
            // _rbExport
            // 
            resources.ApplyResources(this._rbExport, "_rbExport");
            this._rbExport.Name = "_rbExport";
            this._rbExport.TabStop = true;
            this._rbExport.UseVisualStyleBackColor = true;
            this._rbExport.CheckedChanged += new System.EventHandler(this._rbExport_CheckedChanged);
            // 
            // _btChooseFile
            // 
            resources.ApplyResources(this._btChooseFile, "_btChooseFile");
            this._btChooseFile.Name = "_btChooseFile";
            this._btChooseFile.UseVisualStyleBackColor = true;
            this._btChooseFile.Click += new System.EventHandler(this._btChooseFile_Click);
            // 
            // _btExportFile
            // 
            resources.ApplyResources(this._btExportFile, "_btExportFile");
            this._btExportFile.Name = "_btExportFile";
            this._btExportFile.UseVisualStyleBackColor = true;
            this._btExportFile.Click += new System.EventHandler(this._btExportFile_Click);
            // 
            // _tbExportFile
            // 
            resources.ApplyResources(this._tbExportFile, "_tbExportFile");
            this._tbExportFile.Name = "_tbExportFile";
            this._tbExportFile.TextChanged += new System.EventHandler(this._tbExportFile_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _rbImportReplacement
            // 
            resources.ApplyResources(this._rbImportReplacement, "_rbImportReplacement");
            this._rbImportReplacement.Name = "_rbImportReplacement";
            this._rbImportReplacement.TabStop = true;
            this._rbImportReplacement.UseVisualStyleBackColor = true;
            this._rbImportReplacement.CheckedChanged += new System.EventHandler(this._rbImportReplacement_CheckedChanged);
            // 
            // ImportExportDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._btExportFile);
            this.Controls.Add(this._tbExportFile);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._btChooseFile);
            this.Controls.Add(this._gbExportImport);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._tbChooseFile);
            this.Controls.Add(this._label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportExportDialog";
            this.ShowInTaskbar = false;
            this._gbExportImport.ResumeLayout(false);
            this._gbExportImport.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		/// <summary>
		/// Wired to the import file box's TextChanged.
		/// </summary>
		private void OnTextBoxTextChanged(object sender, System.EventArgs e)
		{
			this.SetOKButtonEnabledState();
		}

		/// <summary>
		/// Whitespace-only text counts as empty. Import and ImportReplacementFile need an import
		/// file, Export needs an export file, and ExportOnlyDifferences needs both. For example,
		/// ExportOnlyDifferences with an export name but a blank import box leaves OK disabled.
		/// </summary>
		private void SetOKButtonEnabledState()
		{
			bool bEnabled = false;
			if (this._tbChooseFile.Text.Trim().Length > 0 
				&& this._rbImport.Checked )
				bEnabled = true;

			if (this._tbChooseFile.Text.Trim().Length > 0 
				&& this._rbImportReplacement.Checked )
				bEnabled = true;

            if (this._tbExportFile.Text.Trim().Length > 0
                && this._rbExport.Checked)
				bEnabled = true;

            if (this._tbChooseFile.Text.Trim().Length > 0 
				&& this._tbExportFile.Text.Trim().Length > 0 
				&& this._rbExportOnlyDifferences.Checked )
				bEnabled = true;

			// The checks are independent, and a match on any one of them enables OK.
			this._okButton.Enabled = bEnabled;
		}

		#endregion

        /// <summary>
        /// OpenFileDialog checks by default that the file exists, so only an existing import file
        /// can be picked. Cancel leaves the text unchanged, and setting Text raises TextChanged,
        /// which updates OK.
        /// </summary>
        private void _btChooseFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
            fileDialog.Filter = Strings.TextListFiles_Filter_Csv ;
            fileDialog.Title = Strings.ChooseTextListFile_Name;

            if (fileDialog.ShowDialog(this) == DialogResult.OK)
                _tbChooseFile.Text = fileDialog.FileName;
            }
        }

        private void _tbExportFile_TextChanged(object sender, EventArgs e)
        {
            this.SetOKButtonEnabledState();
        }

        /// <summary>
        /// CheckFileExists is off so that a file that does not exist yet can be named as the export
        /// target.
        /// </summary>
        private void _btExportFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
            fileDialog.CheckFileExists = false;
            fileDialog.Filter = Strings.TextListFiles_Filter_Csv;
            fileDialog.Title = Strings.ChooseTextListFile_Name;

            if (fileDialog.ShowDialog(this) == DialogResult.OK)
                _tbExportFile.Text = fileDialog.FileName;
            }
        }

        /// <summary>
        /// Raised both when this button becomes checked and when it becomes unchecked; either way
        /// the OK state is recomputed.
        /// </summary>
        private void _rbImport_CheckedChanged(object sender, EventArgs e)
        {
            SetOKButtonEnabledState();
        }

        private void _rbExport_CheckedChanged(object sender, EventArgs e)
        {
            SetOKButtonEnabledState();
        }

        private void _rbExportOnlyDifferences_CheckedChanged(object sender, EventArgs e)
        {
            SetOKButtonEnabledState();
        }

        private void _rbImportReplacement_CheckedChanged(object sender, EventArgs e)
        {
            SetOKButtonEnabledState();
        }
	}
}
