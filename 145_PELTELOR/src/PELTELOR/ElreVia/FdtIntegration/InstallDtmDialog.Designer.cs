using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FdtIntegration
{
	partial class InstallDtmDialog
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
            System.Windows.Forms.Label label1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallDtmDialog));
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._listView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this._progressLabel = new System.Windows.Forms.Label();
            this._btSelectAll = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _listView
            // 
            resources.ApplyResources(this._listView, "_listView");
            this._listView.BackColor = System.Drawing.SystemColors.Window;
            this._listView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._listView.DoNotShrinkColumnsAutomatically = false;
            this._listView.GridLines = false;
            this._listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._listView.HideSelection = false;
            this._listView.ImmediateEdit = false;
            this._listView.Indent = 20;
            this._listView.KeepColumnWidthsAdjusted = true;
            this._listView.Model = null;
            this._listView.MultiSelect = true;
            this._listView.Name = "_listView";
            this._listView.OpenEditOnDblClk = false;
            this._listView.ReadOnly = false;
            this._listView.Scrollable = true;
            this._listView.ShowLines = false;
            this._listView.ShowPlusMinus = false;
            this._listView.ShowRootLines = false;
            this._listView.SelectionChanged += new System.EventHandler(this._listView_SelectionChanged);
            // 
            // _progressBar
            // 
            resources.ApplyResources(this._progressBar, "_progressBar");
            this._progressBar.Name = "_progressBar";
            // 
            // _progressLabel
            // 
            resources.ApplyResources(this._progressLabel, "_progressLabel");
            this._progressLabel.AutoEllipsis = true;
            this._progressLabel.Name = "_progressLabel";
            // 
            // _btSelectAll
            // 
            resources.ApplyResources(this._btSelectAll, "_btSelectAll");
            this._btSelectAll.Name = "_btSelectAll";
            this._btSelectAll.UseVisualStyleBackColor = true;
            this._btSelectAll.Click += new System.EventHandler(this._btSelectAll_Click);
            // 
            // InstallDtmDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._btSelectAll);
            this.Controls.Add(this._progressBar);
            this.Controls.Add(this._listView);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(label1);
            this.Controls.Add(this._progressLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallDtmDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okButton;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _listView;
		private System.Windows.Forms.ProgressBar _progressBar;
		private System.Windows.Forms.Label _progressLabel;
        private Button _btSelectAll;

    }
}
