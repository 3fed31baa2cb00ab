using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ProjectCompare
{
	partial class GenericDiffView
	{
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenericDiffView));
			this._diffView = new TreeTableView();
			this.SuspendLayout();
			// 
			// _diffView
			// 
			this._diffView.BackColor = System.Drawing.SystemColors.Window;
			this._diffView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._diffView, "_diffView");
			this._diffView.DoNotShrinkColumnsAutomatically = false;
			this._diffView.GridLines = false;
			this._diffView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._diffView.HideSelection = false;
			this._diffView.ImmediateEdit = false;
			this._diffView.Indent = 20;
			this._diffView.KeepColumnWidthsAdjusted = false;
			this._diffView.Model = null;
			this._diffView.MultiSelect = true;
			this._diffView.Name = "_diffView";
			this._diffView.OpenEditOnDblClk = false;
			this._diffView.ReadOnly = false;
			this._diffView.Scrollable = true;
			this._diffView.ShowLines = true;
			this._diffView.ShowPlusMinus = true;
			this._diffView.ShowRootLines = true;
			// 
			// GenericDiffView
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._diffView);
			this.Name = "GenericDiffView";
			this.ResumeLayout(false);
		}

		#endregion

		private TreeTableView _diffView;
	}
}
