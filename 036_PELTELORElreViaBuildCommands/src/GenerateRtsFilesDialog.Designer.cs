namespace PELTELOR.ElreVia.BuildCommands
{
    partial class GenerateRtsFilesDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox _outputDirectoryTextBox;
        private System.Windows.Forms.Button _outputDirectoryButton;
        private System.Windows.Forms.CheckBox _cStubFileCheckBox;
        private System.Windows.Forms.CheckBox _m4InterfaceFileCheckBox;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.FolderBrowserDialog _folderBrowserDialog;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label label;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenerateRtsFilesDialog));
            this._cStubFileCheckBox = new System.Windows.Forms.CheckBox();
            this._m4InterfaceFileCheckBox = new System.Windows.Forms.CheckBox();
            this._outputDirectoryTextBox = new System.Windows.Forms.TextBox();
            this._outputDirectoryButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            label = new System.Windows.Forms.Label();
            System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
            groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label
            // 
            resources.ApplyResources(label, "label1");
            label.Name = "label1";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(this._cStubFileCheckBox);
            groupBox1.Controls.Add(this._m4InterfaceFileCheckBox);
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // _cStubFileCheckBox
            // 
            resources.ApplyResources(this._cStubFileCheckBox, "_cStubFileCheckBox");
            this._cStubFileCheckBox.Name = "_cStubFileCheckBox";
            this._cStubFileCheckBox.UseVisualStyleBackColor = true;
            this._cStubFileCheckBox.CheckedChanged += new System.EventHandler(this._cStubFileCheckBox_CheckedChanged);
            // 
            // _m4InterfaceFileCheckBox
            // 
            resources.ApplyResources(this._m4InterfaceFileCheckBox, "_m4InterfaceFileCheckBox");
            this._m4InterfaceFileCheckBox.Name = "_m4InterfaceFileCheckBox";
            this._m4InterfaceFileCheckBox.UseVisualStyleBackColor = true;
            this._m4InterfaceFileCheckBox.CheckedChanged += new System.EventHandler(this._m4InterfaceFileCheckBox_CheckedChanged);
            // 
            // _outputDirectoryTextBox
            // 
            resources.ApplyResources(this._outputDirectoryTextBox, "_outputDirectoryTextBox");
            this._outputDirectoryTextBox.Name = "_outputDirectoryTextBox";
            this._outputDirectoryTextBox.TextChanged += new System.EventHandler(this._outputDirectoryTextBox_TextChanged);
            // 
            // _outputDirectoryButton
            // 
            resources.ApplyResources(this._outputDirectoryButton, "_outputDirectoryButton");
            this._outputDirectoryButton.Name = "_outputDirectoryButton";
            this._outputDirectoryButton.UseVisualStyleBackColor = true;
            this._outputDirectoryButton.Click += new System.EventHandler(this._outputDirectoryButton_Click);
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
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _folderBrowserDialog
            // 
            resources.ApplyResources(this._folderBrowserDialog, "_folderBrowserDialog");
            // 
            // GenerateRtsFilesDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(groupBox1);
            this.Controls.Add(this._outputDirectoryButton);
            this.Controls.Add(label);
            this.Controls.Add(this._outputDirectoryTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GenerateRtsFilesDialog";
            this.ShowInTaskbar = false;
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
