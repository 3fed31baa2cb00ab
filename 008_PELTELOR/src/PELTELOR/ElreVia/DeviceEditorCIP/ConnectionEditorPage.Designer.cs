namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	partial class ConnectionEditorPage
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button _btAdd;
		private System.Windows.Forms.Button _btDelete;
		private System.Windows.Forms.Button _btEdit;
		private PELTELOR.ElreVia.DeviceEditorCIP.Ctrl.ExtendedTreeTableView _ConnectionTree;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private ConfigParameterControl _usrCtrlConfiguration;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionEditorPage));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this._ConnectionTree = new PELTELOR.ElreVia.DeviceEditorCIP.Ctrl.ExtendedTreeTableView();
			this._btEdit = new System.Windows.Forms.Button();
			this._btAdd = new System.Windows.Forms.Button();
			this._btDelete = new System.Windows.Forms.Button();
			this._usrCtrlConfiguration = new ConfigParameterControl();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this._ConnectionTree);
			this.splitContainer1.Panel1.Controls.Add(this._btEdit);
			this.splitContainer1.Panel1.Controls.Add(this._btAdd);
			this.splitContainer1.Panel1.Controls.Add(this._btDelete);
			// 
			// splitContainer1.Panel2
			// 
			resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
			this.splitContainer1.Panel2.Controls.Add(this._usrCtrlConfiguration);
			// 
			// _ConnectionTree
			// 
			resources.ApplyResources(this._ConnectionTree, "_ConnectionTree");
			this._ConnectionTree.BackColor = System.Drawing.SystemColors.Window;
			this._ConnectionTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._ConnectionTree.DoNotShrinkColumnsAutomatically = true;
			this._ConnectionTree.GridLines = true;
			this._ConnectionTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._ConnectionTree.HideSelection = false;
			this._ConnectionTree.ImmediateEdit = true;
			this._ConnectionTree.Indent = 20;
			this._ConnectionTree.KeepColumnWidthsAdjusted = true;
			this._ConnectionTree.Model = null;
			this._ConnectionTree.MultiSelect = false;
			this._ConnectionTree.Name = "_ConnectionTree";
			this._ConnectionTree.OpenEditOnDblClk = true;
			this._ConnectionTree.ReadOnly = false;
			this._ConnectionTree.Scrollable = true;
			this._ConnectionTree.ShowLines = true;
			this._ConnectionTree.ShowPlusMinus = true;
			this._ConnectionTree.ShowRootLines = true;
			this._ConnectionTree.SelectionChanged += new System.EventHandler(this._parametersTree_SelectionChanged);
			this._ConnectionTree.DoubleClick += new System.EventHandler(this._parametersTree_DoubleClick);
			this._ConnectionTree.Leave += new System.EventHandler(this._parametersTree_Leave);
			this._ConnectionTree.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._parametersTree_KeyPress);
			this._ConnectionTree.KeyUp += new System.Windows.Forms.KeyEventHandler(this._parametersTree_KeyUp);
			this._ConnectionTree.AfterEditAccepted += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this._parametersTree_AfterEditAccepted);
			// 
			// _btEdit
			// 
			resources.ApplyResources(this._btEdit, "_btEdit");
			this._btEdit.Name = "_btEdit";
			this._btEdit.UseVisualStyleBackColor = true;
			this._btEdit.Click += new System.EventHandler(this._btEdit_Click);
			// 
			// _btAdd
			// 
			resources.ApplyResources(this._btAdd, "_btAdd");
			this._btAdd.Name = "_btAdd";
			this._btAdd.UseVisualStyleBackColor = true;
			this._btAdd.Click += new System.EventHandler(this._btAdd_Click);
			// 
			// _btDelete
			// 
			resources.ApplyResources(this._btDelete, "_btDelete");
			this._btDelete.Name = "_btDelete";
			this._btDelete.UseVisualStyleBackColor = true;
			this._btDelete.Click += new System.EventHandler(this._btDelete_Click);
			// 
			// _usrCtrlConfiguration
			// 
			resources.ApplyResources(this._usrCtrlConfiguration, "_usrCtrlConfiguration");
			this._usrCtrlConfiguration.Change = false;
			this._usrCtrlConfiguration.Name = "_usrCtrlConfiguration";
			// 
			// ConnectionEditorPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Name = "ConnectionEditorPage";
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
