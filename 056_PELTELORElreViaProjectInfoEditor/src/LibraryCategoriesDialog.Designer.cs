namespace PELTELOR.ElreVia.ProjectInfoEditor
{
	partial class LibraryCategoriesDialog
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.GroupBox groupBox1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryCategoriesDialog));
			this._categoryView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._removeButton = new System.Windows.Forms.Button();
			this._addButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._fromDescriptionFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._fromOtherLibraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._descriptionOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this._libraryOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			groupBox1 = new System.Windows.Forms.GroupBox();
			groupBox1.SuspendLayout();
			this._contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			resources.ApplyResources(groupBox1, "groupBox1");
			groupBox1.BackgroundImage = null;
			groupBox1.Controls.Add(this._categoryView);
			groupBox1.Controls.Add(this._removeButton);
			groupBox1.Controls.Add(this._addButton);
			groupBox1.Font = null;
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// 
			// _categoryView
			// 
			resources.ApplyResources(this._categoryView, "_categoryView");
			this._categoryView.BackColor = System.Drawing.SystemColors.Window;
			this._categoryView.BackgroundImage = null;
			this._categoryView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._categoryView.DoNotShrinkColumnsAutomatically = false;
			this._categoryView.Font = null;
			this._categoryView.GridLines = false;
			this._categoryView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._categoryView.HideSelection = false;
			this._categoryView.ImmediateEdit = false;
			this._categoryView.Indent = 20;
			this._categoryView.KeepColumnWidthsAdjusted = true;
			this._categoryView.Model = null;
			this._categoryView.MultiSelect = true;
			this._categoryView.Name = "_categoryView";
			this._categoryView.OpenEditOnDblClk = false;
			this._categoryView.Scrollable = true;
			this._categoryView.ShowLines = false;
			this._categoryView.ShowPlusMinus = false;
			this._categoryView.ShowRootLines = false;
			this._categoryView.SelectionChanged += new System.EventHandler(this._categoryView_SelectionChanged);
			// 
			// _removeButton
			// 
			resources.ApplyResources(this._removeButton, "_removeButton");
			this._removeButton.BackgroundImage = null;
			this._removeButton.Font = null;
			this._removeButton.Name = "_removeButton";
			this._removeButton.UseVisualStyleBackColor = true;
			this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
			// 
			// _addButton
			// 
			resources.ApplyResources(this._addButton, "_addButton");
			this._addButton.BackgroundImage = null;
			this._addButton.Font = null;
			this._addButton.Name = "_addButton";
			this._addButton.UseVisualStyleBackColor = true;
			this._addButton.Click += new System.EventHandler(this._addButton_Click);
			// 
			// _cancelButton
			// 
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.BackgroundImage = null;
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Font = null;
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.BackgroundImage = null;
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Font = null;
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			// 
			// _contextMenuStrip
			// 
			resources.ApplyResources(this._contextMenuStrip, "_contextMenuStrip");
			this._contextMenuStrip.BackgroundImage = null;
			this._contextMenuStrip.Font = null;
			this._contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._fromDescriptionFileToolStripMenuItem,
            this._fromOtherLibraryToolStripMenuItem});
			this._contextMenuStrip.Name = "_contextMenuStrip";
			// 
			// _fromDescriptionFileToolStripMenuItem
			// 
			resources.ApplyResources(this._fromDescriptionFileToolStripMenuItem, "_fromDescriptionFileToolStripMenuItem");
			this._fromDescriptionFileToolStripMenuItem.BackgroundImage = null;
			this._fromDescriptionFileToolStripMenuItem.Name = "_fromDescriptionFileToolStripMenuItem";
			this._fromDescriptionFileToolStripMenuItem.ShortcutKeyDisplayString = null;
			this._fromDescriptionFileToolStripMenuItem.Click += new System.EventHandler(this._fromDescriptionFileToolStripMenuItem_Click);
			// 
			// _fromOtherLibraryToolStripMenuItem
			// 
			resources.ApplyResources(this._fromOtherLibraryToolStripMenuItem, "_fromOtherLibraryToolStripMenuItem");
			this._fromOtherLibraryToolStripMenuItem.BackgroundImage = null;
			this._fromOtherLibraryToolStripMenuItem.Name = "_fromOtherLibraryToolStripMenuItem";
			this._fromOtherLibraryToolStripMenuItem.ShortcutKeyDisplayString = null;
			this._fromOtherLibraryToolStripMenuItem.Click += new System.EventHandler(this._fromOtherLibraryToolStripMenuItem_Click);
			// 
			// _descriptionOpenFileDialog
			// 
			this._descriptionOpenFileDialog.DefaultExt = "libcat.xml";
			resources.ApplyResources(this._descriptionOpenFileDialog, "_descriptionOpenFileDialog");
			// 
			// _libraryOpenFileDialog
			// 
			this._libraryOpenFileDialog.DefaultExt = "library";
			resources.ApplyResources(this._libraryOpenFileDialog, "_libraryOpenFileDialog");
			// 
			// LibraryCategoriesDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(groupBox1);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LibraryCategoriesDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			groupBox1.ResumeLayout(false);
			this._contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _categoryView;
		private System.Windows.Forms.Button _addButton;
		private System.Windows.Forms.Button _removeButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.ContextMenuStrip _contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem _fromDescriptionFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _fromOtherLibraryToolStripMenuItem;
		private System.Windows.Forms.OpenFileDialog _descriptionOpenFileDialog;
		private System.Windows.Forms.OpenFileDialog _libraryOpenFileDialog;

	}
}
