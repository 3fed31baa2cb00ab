namespace PELTELOR.ElreVia.ProjectArchive
{
    using PELTELOR.ElreVia.Controls.Common;
    using PELTELOR.ElreVia.Controls.Controls;
    using System;
    using System.Windows.Forms;

    partial class ExtractProjectArchiveDialog2
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.GroupBox groupBox1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExtractProjectArchiveDialog2));
            this._advancedButton = new System.Windows.Forms.Button();
            this._extractIntoSpecificFolderBrowseButton = new System.Windows.Forms.Button();
            this._extractIntoSpecificFolderTextBox = new System.Windows.Forms.TextBox();
            this._extractIntoSpecificFolderRadioButton = new System.Windows.Forms.RadioButton();
            this._extractIntoArchiveFolderRadioButton = new System.Windows.Forms.RadioButton();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this._itemsView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this._commentTextBox = new System.Windows.Forms.TextBox();
            this._extractButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._locationBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            groupBox1 = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.GroupBox groupBox2 = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.TabControl tabControl1 = new System.Windows.Forms.TabControl();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Controls.Add(this._advancedButton);
            groupBox1.Controls.Add(this._extractIntoSpecificFolderBrowseButton);
            groupBox1.Controls.Add(this._extractIntoSpecificFolderTextBox);
            groupBox1.Controls.Add(this._extractIntoSpecificFolderRadioButton);
            groupBox1.Controls.Add(this._extractIntoArchiveFolderRadioButton);
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // _advancedButton
            // 
            resources.ApplyResources(this._advancedButton, "_advancedButton");
            this._advancedButton.Name = "_advancedButton";
            this._advancedButton.UseVisualStyleBackColor = true;
            this._advancedButton.Click += new System.EventHandler(this.OnAdvancedButtonClick);
            // 
            // _extractIntoSpecificFolderBrowseButton
            // 
            resources.ApplyResources(this._extractIntoSpecificFolderBrowseButton, "_extractIntoSpecificFolderBrowseButton");
            this._extractIntoSpecificFolderBrowseButton.Name = "_extractIntoSpecificFolderBrowseButton";
            this._extractIntoSpecificFolderBrowseButton.UseVisualStyleBackColor = true;
            this._extractIntoSpecificFolderBrowseButton.Click += new System.EventHandler(this.OnExtractIntoSpecificFolderBrowseButtonClick);
            // 
            // _extractIntoSpecificFolderTextBox
            // 
            resources.ApplyResources(this._extractIntoSpecificFolderTextBox, "_extractIntoSpecificFolderTextBox");
            this._extractIntoSpecificFolderTextBox.Name = "_extractIntoSpecificFolderTextBox";
            // 
            // _extractIntoSpecificFolderRadioButton
            // 
            resources.ApplyResources(this._extractIntoSpecificFolderRadioButton, "_extractIntoSpecificFolderRadioButton");
            this._extractIntoSpecificFolderRadioButton.Name = "_extractIntoSpecificFolderRadioButton";
            this._extractIntoSpecificFolderRadioButton.TabStop = true;
            this._extractIntoSpecificFolderRadioButton.UseVisualStyleBackColor = true;
            this._extractIntoSpecificFolderRadioButton.CheckedChanged += new System.EventHandler(this.OnExtractIntoSpecificFolderRadioButtonCheckedChanged);
            // 
            // _extractIntoArchiveFolderRadioButton
            // 
            resources.ApplyResources(this._extractIntoArchiveFolderRadioButton, "_extractIntoArchiveFolderRadioButton");
            this._extractIntoArchiveFolderRadioButton.Name = "_extractIntoArchiveFolderRadioButton";
            this._extractIntoArchiveFolderRadioButton.TabStop = true;
            this._extractIntoArchiveFolderRadioButton.UseVisualStyleBackColor = true;
            this._extractIntoArchiveFolderRadioButton.CheckedChanged += new System.EventHandler(this.OnExtractIntoArchiveFolderRadioButtonCheckedChanged);
            // 
            // groupBox2
            // 
            resources.ApplyResources(groupBox2, "groupBox2");
            groupBox2.Controls.Add(tabControl1);
            groupBox2.Name = "groupBox2";
            groupBox2.TabStop = false;
            // 
            // tabControl1
            // 
            resources.ApplyResources(tabControl1, "tabControl1");
            tabControl1.Controls.Add(this.tabPage1);
            tabControl1.Controls.Add(this.tabPage2);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this._itemsView);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // _itemsView
            // 
            resources.ApplyResources(this._itemsView, "_itemsView");
            this._itemsView.BackColor = System.Drawing.SystemColors.Window;
            this._itemsView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._itemsView.DoNotShrinkColumnsAutomatically = false;
            this._itemsView.ForceFocusOnClick = false;
            this._itemsView.GridLines = false;
            this._itemsView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._itemsView.HideSelection = true;
            this._itemsView.ImmediateEdit = false;
            this._itemsView.Indent = 20;
            this._itemsView.KeepColumnWidthsAdjusted = true;
            this._itemsView.Model = null;
            this._itemsView.MultiSelect = true;
            this._itemsView.Name = "_itemsView";
            this._itemsView.OpenEditOnDblClk = false;
            this._itemsView.ReadOnly = false;
            this._itemsView.Scrollable = true;
            this._itemsView.ShowLines = true;
            this._itemsView.ShowPlusMinus = true;
            this._itemsView.ShowRootLines = true;
            this._itemsView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnItemsViewMouseDown);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this._commentTextBox);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // _commentTextBox
            // 
            resources.ApplyResources(this._commentTextBox, "_commentTextBox");
            this._commentTextBox.Name = "_commentTextBox";
            this._commentTextBox.ReadOnly = true;
            // 
            // _extractButton
            // 
            resources.ApplyResources(this._extractButton, "_extractButton");
            this._extractButton.Name = "_extractButton";
            this._extractButton.UseVisualStyleBackColor = true;
            this._extractButton.Click += new System.EventHandler(this.OnExtractButtonClick);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _locationBrowserDialog
            // 
            resources.ApplyResources(this._locationBrowserDialog, "_locationBrowserDialog");
            // 
            // ExtractProjectArchiveDialog2
            // 
            this.AcceptButton = this._extractButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(groupBox2);
            this.Controls.Add(this._extractButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(groupBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExtractProjectArchiveDialog2";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private TreeTableView _itemsView;
        private TextBox _extractIntoSpecificFolderTextBox;
        private RadioButton _extractIntoSpecificFolderRadioButton;
        private RadioButton _extractIntoArchiveFolderRadioButton;
        private Button _advancedButton;
        private Button _extractIntoSpecificFolderBrowseButton;
        private Button _extractButton;
        private Button _cancelButton;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TextBox _commentTextBox;
        private System.Windows.Forms.FolderBrowserDialog _locationBrowserDialog;
    }
}
