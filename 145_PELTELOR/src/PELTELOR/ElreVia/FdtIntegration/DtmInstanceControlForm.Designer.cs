using System;

namespace PELTELOR.ElreVia.FdtIntegration
{
	partial class DtmInstanceControlForm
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
			if(disposing && (this.components != null))
			{
				this.components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DtmInstanceControlForm));
            this._instanceView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._closeButton = new System.Windows.Forms.Button();
            this._cbUnlockAll = new System.Windows.Forms.CheckBox();
            this._lbMaxNumber = new System.Windows.Forms.Label();
            this._lbMemoryRestriction = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _instanceView
            // 
            resources.ApplyResources(this._instanceView, "_instanceView");
            this._instanceView.BackColor = System.Drawing.SystemColors.Window;
            this._instanceView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._instanceView.DoNotShrinkColumnsAutomatically = false;
            this._instanceView.GridLines = true;
            this._instanceView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._instanceView.HideSelection = false;
            this._instanceView.ImmediateEdit = false;
            this._instanceView.Indent = 0;
            this._instanceView.KeepColumnWidthsAdjusted = true;
            this._instanceView.Model = null;
            this._instanceView.MultiSelect = true;
            this._instanceView.Name = "_instanceView";
            this._instanceView.OpenEditOnDblClk = false;
            this._instanceView.ReadOnly = false;
            this._instanceView.Scrollable = true;
            this._instanceView.ShowLines = true;
            this._instanceView.ShowPlusMinus = false;
            this._instanceView.ShowRootLines = false;
            // 
            // _closeButton
            // 
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Name = "_closeButton";
            this._closeButton.UseVisualStyleBackColor = true;
            this._closeButton.Click += new System.EventHandler(this._closeButton_Click);
            // 
            // _cbUnlockAll
            // 
            resources.ApplyResources(this._cbUnlockAll, "_cbUnlockAll");
            this._cbUnlockAll.Name = "_cbUnlockAll";
            this._cbUnlockAll.UseVisualStyleBackColor = true;
            this._cbUnlockAll.CheckedChanged += new System.EventHandler(this._cbUnlockAll_CheckedChanged);
            // 
            // _lbMaxNumber
            // 
            resources.ApplyResources(this._lbMaxNumber, "_lbMaxNumber");
            this._lbMaxNumber.Name = "_lbMaxNumber";
            // 
            // _lbMemoryRestriction
            // 
            resources.ApplyResources(this._lbMemoryRestriction, "_lbMemoryRestriction");
            this._lbMemoryRestriction.Name = "_lbMemoryRestriction";
            // 
            // DtmInstanceControlForm
            // 
            this.AcceptButton = this._closeButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._closeButton;
            this.Controls.Add(this._lbMemoryRestriction);
            this.Controls.Add(this._lbMaxNumber);
            this.Controls.Add(this._cbUnlockAll);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._instanceView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DtmInstanceControlForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _instanceView;
		private System.Windows.Forms.Button _closeButton;
		private System.Windows.Forms.CheckBox _cbUnlockAll;
		private System.Windows.Forms.Label _lbMaxNumber;
		private System.Windows.Forms.Label _lbMemoryRestriction;
	}
}
