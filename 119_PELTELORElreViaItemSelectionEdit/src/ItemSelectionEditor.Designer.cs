namespace PELTELOR.ElreVia.ItemSelectionEditor
{
	partial class ItemSelectionEditor
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel _panelSelection;
		private System.Windows.Forms.Panel _panelSelRight;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _selectionView;
		private System.Windows.Forms.Label _itemsLabel;
		private System.Windows.Forms.Splitter splitter3;
		private System.Windows.Forms.Button _btnAdd;
		private System.Windows.Forms.Button _btnRemove;
		private System.Windows.Forms.Button _btnAddAll;
		private System.Windows.Forms.Button _btnRemoveAll;
		private System.Windows.Forms.Panel _panelSelLeft;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _providerView;
		private System.Windows.Forms.Label _providerLabel;
		private System.Windows.Forms.LinkLabel _llRefresh;
		private System.Windows.Forms.Panel _panelProviderTop;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemSelectionEditor));
            this._panelSelection = new System.Windows.Forms.Panel();
            this._panelSelRight = new System.Windows.Forms.Panel();
            this._selectionView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._itemsLabel = new System.Windows.Forms.Label();
            this.splitter3 = new System.Windows.Forms.Splitter();
            this._btnAdd = new System.Windows.Forms.Button();
            this._btnRemove = new System.Windows.Forms.Button();
            this._btnAddAll = new System.Windows.Forms.Button();
            this._btnRemoveAll = new System.Windows.Forms.Button();
            this._panelSelLeft = new System.Windows.Forms.Panel();
            this._providerView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._panelProviderTop = new System.Windows.Forms.Panel();
            this._llRefresh = new System.Windows.Forms.LinkLabel();
            this._providerLabel = new System.Windows.Forms.Label();
            this._panelSelection.SuspendLayout();
            this._panelSelRight.SuspendLayout();
            this.splitter3.SuspendLayout();
            this._panelSelLeft.SuspendLayout();
            this._panelProviderTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // _panelSelection
            // 
            this._panelSelection.Controls.Add(this._panelSelRight);
            this._panelSelection.Controls.Add(this.splitter3);
            this._panelSelection.Controls.Add(this._panelSelLeft);
            resources.ApplyResources(this._panelSelection, "_panelSelection");
            this._panelSelection.Name = "_panelSelection";
            // 
            // _panelSelRight
            // 
            this._panelSelRight.Controls.Add(this._selectionView);
            this._panelSelRight.Controls.Add(this._itemsLabel);
            resources.ApplyResources(this._panelSelRight, "_panelSelRight");
            this._panelSelRight.Name = "_panelSelRight";
            // 
            // _selectionView
            // 
            this._selectionView.BackColor = System.Drawing.SystemColors.Window;
            this._selectionView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._selectionView.DoNotShrinkColumnsAutomatically = false;
            resources.ApplyResources(this._selectionView, "_selectionView");
            this._selectionView.GridLines = false;
            this._selectionView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._selectionView.HideSelection = false;
            this._selectionView.ImmediateEdit = false;
            this._selectionView.Indent = 20;
            this._selectionView.KeepColumnWidthsAdjusted = true;
            this._selectionView.Model = null;
            this._selectionView.MultiSelect = false;
            this._selectionView.Name = "_selectionView";
            this._selectionView.OpenEditOnDblClk = false;
            this._selectionView.ReadOnly = false;
            this._selectionView.Scrollable = true;
            this._selectionView.ShowLines = true;
            this._selectionView.ShowPlusMinus = true;
            this._selectionView.ShowRootLines = true;
            this._selectionView.DoubleClick += new System.EventHandler(this.OnSelectionViewDoubleClick);
            // 
            // _itemsLabel
            // 
            resources.ApplyResources(this._itemsLabel, "_itemsLabel");
            this._itemsLabel.Name = "_itemsLabel";
            // 
            // splitter3
            // 
            this.splitter3.BackColor = System.Drawing.SystemColors.Control;
            this.splitter3.Controls.Add(this._btnAdd);
            this.splitter3.Controls.Add(this._btnRemove);
            this.splitter3.Controls.Add(this._btnAddAll);
            this.splitter3.Controls.Add(this._btnRemoveAll);
            resources.ApplyResources(this.splitter3, "splitter3");
            this.splitter3.Name = "splitter3";
            this.splitter3.TabStop = false;
            // 
            // _btnAdd
            // 
            this._btnAdd.Cursor = System.Windows.Forms.Cursors.Arrow;
            resources.ApplyResources(this._btnAdd, "_btnAdd");
            this._btnAdd.Name = "_btnAdd";
            this._btnAdd.Click += new System.EventHandler(this.OnAddSelectionClick);
            // 
            // _btnRemove
            // 
            this._btnRemove.Cursor = System.Windows.Forms.Cursors.Arrow;
            resources.ApplyResources(this._btnRemove, "_btnRemove");
            this._btnRemove.Name = "_btnRemove";
            this._btnRemove.Click += new System.EventHandler(this.OnRemoveSelectionClick);
            // 
            // _btnAddAll
            // 
            this._btnAddAll.Cursor = System.Windows.Forms.Cursors.Arrow;
            resources.ApplyResources(this._btnAddAll, "_btnAddAll");
            this._btnAddAll.Name = "_btnAddAll";
            this._btnAddAll.Click += new System.EventHandler(this.OnAddAllClick);
            // 
            // _btnRemoveAll
            // 
            this._btnRemoveAll.Cursor = System.Windows.Forms.Cursors.Arrow;
            resources.ApplyResources(this._btnRemoveAll, "_btnRemoveAll");
            this._btnRemoveAll.Name = "_btnRemoveAll";
            this._btnRemoveAll.Click += new System.EventHandler(this.OnRemoveAllClick);
            // 
            // _panelSelLeft
            // 
            this._panelSelLeft.Controls.Add(this._providerView);
            this._panelSelLeft.Controls.Add(this._panelProviderTop);
            resources.ApplyResources(this._panelSelLeft, "_panelSelLeft");
            this._panelSelLeft.Name = "_panelSelLeft";
            // 
            // _providerView
            // 
            this._providerView.BackColor = System.Drawing.SystemColors.Window;
            this._providerView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._providerView.DoNotShrinkColumnsAutomatically = false;
            resources.ApplyResources(this._providerView, "_providerView");
            this._providerView.GridLines = false;
            this._providerView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._providerView.HideSelection = false;
            this._providerView.ImmediateEdit = false;
            this._providerView.Indent = 20;
            this._providerView.KeepColumnWidthsAdjusted = true;
            this._providerView.Model = null;
            this._providerView.MultiSelect = false;
            this._providerView.Name = "_providerView";
            this._providerView.OpenEditOnDblClk = false;
            this._providerView.ReadOnly = false;
            this._providerView.Scrollable = true;
            this._providerView.ShowLines = true;
            this._providerView.ShowPlusMinus = true;
            this._providerView.ShowRootLines = true;
            this._providerView.DoubleClick += new System.EventHandler(this.OnProviderViewDoubleClick);
            // 
            // _panelProviderTop
            // 
            this._panelProviderTop.Controls.Add(this._llRefresh);
            this._panelProviderTop.Controls.Add(this._providerLabel);
            resources.ApplyResources(this._panelProviderTop, "_panelProviderTop");
            this._panelProviderTop.Name = "_panelProviderTop";
            // 
            // _llRefresh
            // 
            resources.ApplyResources(this._llRefresh, "_llRefresh");
            this._llRefresh.Name = "_llRefresh";
            this._llRefresh.TabStop = true;
            this._llRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnRefreshProviderClick);
            // 
            // _providerLabel
            // 
            resources.ApplyResources(this._providerLabel, "_providerLabel");
            this._providerLabel.Name = "_providerLabel";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._panelSelection);
            this.Name = "ItemSelectionEditor";
            this._panelSelection.ResumeLayout(false);
            this._panelSelRight.ResumeLayout(false);
            this.splitter3.ResumeLayout(false);
            this._panelSelLeft.ResumeLayout(false);
            this._panelProviderTop.ResumeLayout(false);
            this._panelProviderTop.PerformLayout();
            this.ResumeLayout(false);
        }

		#endregion

	}
}
