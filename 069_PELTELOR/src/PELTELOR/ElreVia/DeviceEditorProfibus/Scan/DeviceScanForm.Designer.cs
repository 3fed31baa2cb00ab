namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    partial class DeviceScanForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceScanForm));
            this._btCopyProject = new System.Windows.Forms.Button();
            this._btScan = new System.Windows.Forms.Button();
            this._btClose = new System.Windows.Forms.Button();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this._treeTable = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _btCopyProject
            // 
            resources.ApplyResources(this._btCopyProject, "_btCopyProject");
            this._btCopyProject.Name = "_btCopyProject";
            this._btCopyProject.UseVisualStyleBackColor = true;
            this._btCopyProject.Click += new System.EventHandler(this._btCopyProject_Click);
            // 
            // _btScan
            // 
            resources.ApplyResources(this._btScan, "_btScan");
            this._btScan.Name = "_btScan";
            this._btScan.UseVisualStyleBackColor = true;
            this._btScan.Click += new System.EventHandler(this._btScan_Click);
            // 
            // _btClose
            // 
            resources.ApplyResources(this._btClose, "_btClose");
            this._btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btClose.Name = "_btClose";
            this._btClose.UseVisualStyleBackColor = true;
            this._btClose.Click += new System.EventHandler(this._btClose_Click);
            // 
            // groupBox
            // 
            resources.ApplyResources(this.groupBox, "groupBox");
            this.groupBox.Controls.Add(this._treeTable);
            this.groupBox.Name = "groupBox";
            this.groupBox.TabStop = false;
            // 
            // _treeTable
            // 
            resources.ApplyResources(this._treeTable, "_treeTable");
            this._treeTable.BackColor = System.Drawing.SystemColors.Window;
            this._treeTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTable.DoNotShrinkColumnsAutomatically = false;
            this._treeTable.GridLines = true;
            this._treeTable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._treeTable.HideSelection = false;
            this._treeTable.ImmediateEdit = true;
            this._treeTable.Indent = 20;
            this._treeTable.KeepColumnWidthsAdjusted = false;
            this._treeTable.Model = null;
            this._treeTable.MultiSelect = true;
            this._treeTable.Name = "_treeTable";
            this._treeTable.OpenEditOnDblClk = true;
            this._treeTable.ReadOnly = false;
            this._treeTable.Scrollable = true;
            this._treeTable.ShowLines = true;
            this._treeTable.ShowPlusMinus = true;
            this._treeTable.ShowRootLines = true;
            // 
            // DeviceScanForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox);
            this.Controls.Add(this._btClose);
            this.Controls.Add(this._btScan);
            this.Controls.Add(this._btCopyProject);
            this.Name = "DeviceScanForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.DeviceScanForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DeviceScanForm_FormClosed);
            this.groupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button _btCopyProject;
        private System.Windows.Forms.Button _btScan;
        private System.Windows.Forms.Button _btClose;
        private System.Windows.Forms.GroupBox groupBox;
        public PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTable;
    }
}
