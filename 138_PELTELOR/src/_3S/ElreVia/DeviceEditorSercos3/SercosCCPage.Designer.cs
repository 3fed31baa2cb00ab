using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Controls.Controls;


namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
	partial class SercosCCPage
	{
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SercosCCPage));
            this._btAddCC = new System.Windows.Forms.Button();
            this._btEditCC = new System.Windows.Forms.Button();
            this._btDeleteCC = new System.Windows.Forms.Button();
            this._crossTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.SuspendLayout();
            // 
            // _btAddCC
            // 
            resources.ApplyResources(this._btAddCC, "_btAddCC");
            this._btAddCC.Name = "_btAddCC";
            this._btAddCC.UseVisualStyleBackColor = true;
            this._btAddCC.Click += new System.EventHandler(this._btAddCC_Click);
            // 
            // _btEditCC
            // 
            resources.ApplyResources(this._btEditCC, "_btEditCC");
            this._btEditCC.Name = "_btEditCC";
            this._btEditCC.UseVisualStyleBackColor = true;
            this._btEditCC.Click += new System.EventHandler(this._btEditCC_Click);
            // 
            // _btDeleteCC
            // 
            resources.ApplyResources(this._btDeleteCC, "_btDeleteCC");
            this._btDeleteCC.Name = "_btDeleteCC";
            this._btDeleteCC.UseVisualStyleBackColor = true;
            this._btDeleteCC.Click += new System.EventHandler(this._btDeleteCC_Click);
            // 
            // _crossTree
            // 
            resources.ApplyResources(this._crossTree, "_crossTree");
            this._crossTree.BackColor = System.Drawing.SystemColors.Window;
            this._crossTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._crossTree.DoNotShrinkColumnsAutomatically = false;
            this._crossTree.ForceFocusOnClick = false;
            this._crossTree.GridLines = false;
            this._crossTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
            this._crossTree.HideSelection = true;
            this._crossTree.ImmediateEdit = false;
            this._crossTree.Indent = 20;
            this._crossTree.KeepColumnWidthsAdjusted = false;
            this._crossTree.Model = null;
            this._crossTree.MultiSelect = true;
            this._crossTree.Name = "_crossTree";
            this._crossTree.OpenEditOnDblClk = false;
            this._crossTree.ReadOnly = false;
            this._crossTree.Scrollable = true;
            this._crossTree.ShowLines = true;
            this._crossTree.ShowPlusMinus = true;
            this._crossTree.ShowRootLines = true;
            this._crossTree.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
            this._crossTree.DoubleClick += new System.EventHandler(this._crossTree_DoubleClick);
            this._crossTree.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._parametersTree_KeyPress);
            this._crossTree.KeyUp += new System.Windows.Forms.KeyEventHandler(this._parametersTree_KeyUp);
            // 
            // SercosCCPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._crossTree);
            this.Controls.Add(this._btDeleteCC);
            this.Controls.Add(this._btEditCC);
            this.Controls.Add(this._btAddCC);
            this.Name = "SercosCCPage";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SercosCCPage_Paint);
            this.ResumeLayout(false);

		}
		#endregion

		private Button _btAddCC;
		private Button _btEditCC;
		private Button _btDeleteCC;
		private IContainer components;
		private TreeTableView _crossTree;


	}
}
