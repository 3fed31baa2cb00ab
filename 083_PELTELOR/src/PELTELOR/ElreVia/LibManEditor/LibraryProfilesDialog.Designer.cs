using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;


namespace PELTELOR.ElreVia.LibManEditor
{
	partial class LibraryProfilesDialog : Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;
		TreeTableView _treeTableView;
		Label _divider;
		Button _closeButton;
		Button _importButton;
		Button _exportButton;
		RadioButton _sortByPlaceholderNameRadioButton;
		RadioButton _sortByCompilerVersionRadioButton;
		OpenFileDialog _importFileDialog;
		SaveFileDialog _exportFileDialog;


		#region Overrides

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

		#endregion


		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{
			System.Windows.Forms.Label label1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryProfilesDialog));
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._divider = new System.Windows.Forms.Label();
			this._closeButton = new System.Windows.Forms.Button();
			this._importButton = new System.Windows.Forms.Button();
			this._exportButton = new System.Windows.Forms.Button();
			this._sortByPlaceholderNameRadioButton = new System.Windows.Forms.RadioButton();
			this._sortByCompilerVersionRadioButton = new System.Windows.Forms.RadioButton();
			this._importFileDialog = new System.Windows.Forms.OpenFileDialog();
			this._exportFileDialog = new System.Windows.Forms.SaveFileDialog();
			label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _treeTableView
			// 
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = true;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = true;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = true;
			this._treeTableView.SelectionChanged += new System.EventHandler(this._treeTableView_SelectionChanged);
			// 
			// _divider
			// 
			this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._divider, "_divider");
			this._divider.Name = "_divider";
			// 
			// _closeButton
			// 
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.Name = "_closeButton";
			this._closeButton.UseVisualStyleBackColor = true;
			// 
			// _importButton
			// 
			resources.ApplyResources(this._importButton, "_importButton");
			this._importButton.Name = "_importButton";
			this._importButton.UseVisualStyleBackColor = true;
			this._importButton.Click += new System.EventHandler(this._importButton_Click);
			// 
			// _exportButton
			// 
			resources.ApplyResources(this._exportButton, "_exportButton");
			this._exportButton.Name = "_exportButton";
			this._exportButton.UseVisualStyleBackColor = true;
			this._exportButton.Click += new System.EventHandler(this._exportButton_Click);
			// 
			// _sortByPlaceholderNameRadioButton
			// 
			resources.ApplyResources(this._sortByPlaceholderNameRadioButton, "_sortByPlaceholderNameRadioButton");
			this._sortByPlaceholderNameRadioButton.Checked = true;
			this._sortByPlaceholderNameRadioButton.Name = "_sortByPlaceholderNameRadioButton";
			this._sortByPlaceholderNameRadioButton.TabStop = true;
			this._sortByPlaceholderNameRadioButton.UseVisualStyleBackColor = true;
			this._sortByPlaceholderNameRadioButton.CheckedChanged += new System.EventHandler(this._sortByPlaceholderNameRadioButton_CheckedChanged);
			// 
			// _sortByCompilerVersionRadioButton
			// 
			resources.ApplyResources(this._sortByCompilerVersionRadioButton, "_sortByCompilerVersionRadioButton");
			this._sortByCompilerVersionRadioButton.Name = "_sortByCompilerVersionRadioButton";
			this._sortByCompilerVersionRadioButton.TabStop = true;
			this._sortByCompilerVersionRadioButton.UseVisualStyleBackColor = true;
			this._sortByCompilerVersionRadioButton.CheckedChanged += new System.EventHandler(this._sortByCompilerVersionRadioButton_CheckedChanged);
			// 
			// _importFileDialog
			// 
			this._importFileDialog.DefaultExt = "libraryprofile";
			resources.ApplyResources(this._importFileDialog, "_importFileDialog");
			// 
			// _exportFileDialog
			// 
			this._exportFileDialog.DefaultExt = "libraryprofile";
			resources.ApplyResources(this._exportFileDialog, "_exportFileDialog");
			// 
			// LibraryProfilesDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(label1);
			this.Controls.Add(this._sortByCompilerVersionRadioButton);
			this.Controls.Add(this._sortByPlaceholderNameRadioButton);
			this.Controls.Add(this._exportButton);
			this.Controls.Add(this._importButton);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._divider);
			this.Controls.Add(this._treeTableView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LibraryProfilesDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
