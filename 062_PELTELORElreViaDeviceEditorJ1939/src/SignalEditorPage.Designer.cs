namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    partial class SignalEditorPage
    {
        /// <summary> Required designer variable. </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> Button to add parameter groups </summary>
        private System.Windows.Forms.Button _btAddPG;
        /// <summary> Button to delete parameter groups or signals </summary>
        private System.Windows.Forms.Button _btDelete;
        /// <summary> Property grid for the selected items </summary>
        private System.Windows.Forms.PropertyGrid _propertyGrid;
        /// <summary> Splitter between list and property grid </summary>
        private System.Windows.Forms.SplitContainer splitContainer1;
        /// <summary> Button to add signals </summary>
        private System.Windows.Forms.Button _btAddSignal;
        /// <summary> Tree of parameter groups and signals </summary>
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _PGList;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalEditorPage));
            this._btAddPG = new System.Windows.Forms.Button();
            this._btDelete = new System.Windows.Forms.Button();
            this._propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._PGList = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._btAddSignal = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _btAddPG
            // 
            resources.ApplyResources(this._btAddPG, "_btAddPG");
            this._btAddPG.Name = "_btAddPG";
            this._btAddPG.UseVisualStyleBackColor = true;
            this._btAddPG.Click += new System.EventHandler(this._btAddPG_Click);
            // 
            // _btDelete
            // 
            resources.ApplyResources(this._btDelete, "_btDelete");
            this._btDelete.Name = "_btDelete";
            this._btDelete.UseVisualStyleBackColor = true;
            this._btDelete.Click += new System.EventHandler(this._btDelete_Click);
            // 
            // _propertyGrid
            // 
            resources.ApplyResources(this._propertyGrid, "_propertyGrid");
            this._propertyGrid.LineColor = System.Drawing.SystemColors.Control;
            this._propertyGrid.Name = "_propertyGrid";
            this._propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this._propertyGrid.ToolbarVisible = false;
            this._propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._propertyGrid_PropertyValueChanged);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this._PGList);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this._propertyGrid);
            // 
            // _PGList
            // 
            resources.ApplyResources(this._PGList, "_PGList");
            this._PGList.BackColor = System.Drawing.SystemColors.Window;
            this._PGList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._PGList.DoNotShrinkColumnsAutomatically = true;
            this._PGList.GridLines = false;
            this._PGList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._PGList.HideSelection = true;
            this._PGList.ImmediateEdit = true;
            this._PGList.Indent = 20;
            this._PGList.KeepColumnWidthsAdjusted = true;
            this._PGList.Model = null;
            this._PGList.MultiSelect = true;
            this._PGList.Name = "_PGList";
            this._PGList.OpenEditOnDblClk = false;
            this._PGList.ReadOnly = false;
            this._PGList.Scrollable = true;
            this._PGList.ShowLines = true;
            this._PGList.ShowPlusMinus = true;
            this._PGList.ShowRootLines = true;
            this._PGList.SelectionChanged += new System.EventHandler(this._PGList_SelectionChanged);
            // 
            // _btAddSignal
            // 
            resources.ApplyResources(this._btAddSignal, "_btAddSignal");
            this._btAddSignal.Name = "_btAddSignal";
            this._btAddSignal.UseVisualStyleBackColor = true;
            this._btAddSignal.Click += new System.EventHandler(this._btAddSignal_Click);
            // 
            // SignalEditorPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._btAddSignal);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this._btDelete);
            this.Controls.Add(this._btAddPG);
            this.Name = "SignalEditorPage";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SignalEditorPage_Paint);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
