namespace PELTELOR.ElreVia.ProjectArchive
{
    partial class ExtractProjectArchiveAdvancedDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.GroupBox groupBox1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExtractProjectArchiveAdvancedDialog));
            this.label2 = new System.Windows.Forms.Label();
            this._librariesComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._devicesComboBox = new System.Windows.Forms.ComboBox();
            this._extractIntoFolderBrowseButton = new System.Windows.Forms.Button();
            this._extractIntoFolderTextBox = new System.Windows.Forms.TextBox();
            this._extractIntoProjectFolderRadioButton = new System.Windows.Forms.RadioButton();
            this._extractIntoFolderRadioButton = new System.Windows.Forms.RadioButton();
            this._doNotExtractRadioButton = new System.Windows.Forms.RadioButton();
            this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.label3 = new System.Windows.Forms.Label();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            groupBox1 = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.GroupBox groupBox2 = new System.Windows.Forms.GroupBox();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Controls.Add(this.label2);
            groupBox1.Controls.Add(this._librariesComboBox);
            groupBox1.Controls.Add(this.label1);
            groupBox1.Controls.Add(this._devicesComboBox);
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _librariesComboBox
            // 
            resources.ApplyResources(this._librariesComboBox, "_librariesComboBox");
            this._librariesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._librariesComboBox.FormattingEnabled = true;
            this._librariesComboBox.Name = "_librariesComboBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _devicesComboBox
            // 
            resources.ApplyResources(this._devicesComboBox, "_devicesComboBox");
            this._devicesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._devicesComboBox.FormattingEnabled = true;
            this._devicesComboBox.Name = "_devicesComboBox";
            // 
            // groupBox2
            // 
            resources.ApplyResources(groupBox2, "groupBox2");
            groupBox2.Controls.Add(this._extractIntoFolderBrowseButton);
            groupBox2.Controls.Add(this._extractIntoFolderTextBox);
            groupBox2.Controls.Add(this._extractIntoProjectFolderRadioButton);
            groupBox2.Controls.Add(this._extractIntoFolderRadioButton);
            groupBox2.Controls.Add(this._doNotExtractRadioButton);
            groupBox2.Controls.Add(this._treeTableView);
            groupBox2.Controls.Add(this.label3);
            groupBox2.Name = "groupBox2";
            groupBox2.TabStop = false;
            // 
            // _extractIntoFolderBrowseButton
            // 
            resources.ApplyResources(this._extractIntoFolderBrowseButton, "_extractIntoFolderBrowseButton");
            this._extractIntoFolderBrowseButton.Name = "_extractIntoFolderBrowseButton";
            this._extractIntoFolderBrowseButton.UseVisualStyleBackColor = true;
            this._extractIntoFolderBrowseButton.Click += new System.EventHandler(this.OnExtractIntoFolderBrowseButtonClick);
            // 
            // _extractIntoFolderTextBox
            // 
            resources.ApplyResources(this._extractIntoFolderTextBox, "_extractIntoFolderTextBox");
            this._extractIntoFolderTextBox.Name = "_extractIntoFolderTextBox";
            this._extractIntoFolderTextBox.TextChanged += new System.EventHandler(this.OnExtractIntoFolderTextBoxTextChanged);
            // 
            // _extractIntoProjectFolderRadioButton
            // 
            resources.ApplyResources(this._extractIntoProjectFolderRadioButton, "_extractIntoProjectFolderRadioButton");
            this._extractIntoProjectFolderRadioButton.Name = "_extractIntoProjectFolderRadioButton";
            this._extractIntoProjectFolderRadioButton.TabStop = true;
            this._extractIntoProjectFolderRadioButton.UseVisualStyleBackColor = true;
            this._extractIntoProjectFolderRadioButton.CheckedChanged += new System.EventHandler(this.OnExtractIntoProjectFolderRadioButtonCheckedChanged);
            // 
            // _extractIntoFolderRadioButton
            // 
            resources.ApplyResources(this._extractIntoFolderRadioButton, "_extractIntoFolderRadioButton");
            this._extractIntoFolderRadioButton.Name = "_extractIntoFolderRadioButton";
            this._extractIntoFolderRadioButton.TabStop = true;
            this._extractIntoFolderRadioButton.UseVisualStyleBackColor = true;
            this._extractIntoFolderRadioButton.CheckedChanged += new System.EventHandler(this.OnExtractIntoFolderRadioButtonCheckedChanged);
            // 
            // _doNotExtractRadioButton
            // 
            resources.ApplyResources(this._doNotExtractRadioButton, "_doNotExtractRadioButton");
            this._doNotExtractRadioButton.Name = "_doNotExtractRadioButton";
            this._doNotExtractRadioButton.TabStop = true;
            this._doNotExtractRadioButton.UseVisualStyleBackColor = true;
            this._doNotExtractRadioButton.CheckedChanged += new System.EventHandler(this.OnDoNotExtractRadioButtonCheckedChanged);
            // 
            // _treeTableView
            // 
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.ForceFocusOnClick = false;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._treeTableView.HideSelection = false;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = true;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = true;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.ReadOnly = false;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = false;
            this._treeTableView.ShowPlusMinus = false;
            this._treeTableView.ShowRootLines = false;
            this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _folderBrowserDialog
            // 
            resources.ApplyResources(this._folderBrowserDialog, "_folderBrowserDialog");
            // 
            // ExtractProjectArchiveAdvancedDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(groupBox2);
            this.Controls.Add(groupBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExtractProjectArchiveAdvancedDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox _librariesComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox _devicesComboBox;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Label label3;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;
        private System.Windows.Forms.RadioButton _doNotExtractRadioButton;
        private System.Windows.Forms.RadioButton _extractIntoFolderRadioButton;
        private System.Windows.Forms.TextBox _extractIntoFolderTextBox;
        private System.Windows.Forms.RadioButton _extractIntoProjectFolderRadioButton;
        private System.Windows.Forms.Button _extractIntoFolderBrowseButton;
        private System.Windows.Forms.FolderBrowserDialog _folderBrowserDialog;
    }
}
