using PELTELOR.ElreVia.HtmlHelp.UIComponents;
using TD.SandBar;
using TD.SandDock;
using SandBar = TD.SandBar;
using SandDock = TD.SandDock;
namespace PELTELOR.OnlineHelp
{
	partial class MainForm
	{
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private SandDockManager _sandDockManager;
		private DockableWindow _contentsContainer;
		private DockableWindow _indexContainer;
		private DockableWindow _indexResultsContainer;
		private SandDock.DockContainer dockContainer2;
		private System.Windows.Forms.ListView _indexResultsListView;
		private helpIndex _indexWindow;
		private TocTree _contentsWindow;
		private SandBar.ToolBarContainer leftSandBarDock;
		private SandBar.SandBarManager _sandBarManager;
		private SandBar.ToolBarContainer rightSandBarDock;
		private SandBar.ToolBarContainer bottomSandBarDock;
		private SandBar.ToolBarContainer topSandBarDock;
		private SandBar.ToolBar _toolBar;
		private SandBar.ButtonItem _backButton;
		private SandBar.ButtonItem _forwardButton;
		private SandBar.ButtonItem _indexButton;
		private SandBar.StatusBar _statusBar;
		private SandBar.StatusBarItem _statusBarItem;
		private System.Windows.Forms.Timer _updateTimer;
		private SandBar.ButtonItem _contentsButton;
		private SandBar.ButtonItem _refreshButton;
		private SandBar.ButtonItem _printButton;
		private System.Windows.Forms.Button _doSearchButton;
		private System.Windows.Forms.CheckBox _titlesOnlyCheckBox;
		private System.Windows.Forms.CheckBox _partialCheckBox;
		private System.Windows.Forms.NumericUpDown _limitUpDown;
		private System.Windows.Forms.CheckBox _limitCheckBox;
		private System.Windows.Forms.ComboBox _lookForComboBox;
		private DockableWindow _searchContainer;
		private DockableWindow _searchResultsContainer;
		private System.Windows.Forms.ListView _searchResultsListView;
		private ButtonItem _searchButton;
		private ButtonItem _syncWithTOCButton;

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container();
			SandDock.DockContainer dockContainer1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			System.Windows.Forms.Label label1;
			System.Windows.Forms.Label label2;
			System.Windows.Forms.ColumnHeader columnHeader1;
			System.Windows.Forms.ColumnHeader columnHeader2;
			System.Windows.Forms.ColumnHeader columnHeader3;
			System.Windows.Forms.ColumnHeader columnHeader4;
			dockContainer1 = new SandDock.DockContainer();
			this._contentsContainer = new SandDock.DockableWindow();
			this._contentsWindow = new ElreVia.HtmlHelp.UIComponents.TocTree();
			this._indexContainer = new SandDock.DockableWindow();
			this._indexWindow = new ElreVia.HtmlHelp.UIComponents.helpIndex();
			this._searchContainer = new SandDock.DockableWindow();
			this._doSearchButton = new System.Windows.Forms.Button();
			this._titlesOnlyCheckBox = new System.Windows.Forms.CheckBox();
			this._partialCheckBox = new System.Windows.Forms.CheckBox();
			this._limitUpDown = new System.Windows.Forms.NumericUpDown();
			this._limitCheckBox = new System.Windows.Forms.CheckBox();
			this._lookForComboBox = new System.Windows.Forms.ComboBox();
			columnHeader1 = new System.Windows.Forms.ColumnHeader();
			columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this._sandDockManager = new SandDock.SandDockManager();
			this._sandBarManager = new SandBar.SandBarManager(this.components);
			this.leftSandBarDock = new SandBar.ToolBarContainer();
			this.rightSandBarDock = new SandBar.ToolBarContainer();
			this.bottomSandBarDock = new SandBar.ToolBarContainer();
			this.topSandBarDock = new SandBar.ToolBarContainer();
			this._toolBar = new SandBar.ToolBar();
			this._backButton = new SandBar.ButtonItem();
			this._forwardButton = new SandBar.ButtonItem();
			this._refreshButton = new SandBar.ButtonItem();
			this._printButton = new SandBar.ButtonItem();
			this._contentsButton = new SandBar.ButtonItem();
			this._indexButton = new SandBar.ButtonItem();
			this._searchButton = new SandBar.ButtonItem();
			this._syncWithTOCButton = new SandBar.ButtonItem();
			this._statusBar = new SandBar.StatusBar();
			this._statusBarItem = new SandBar.StatusBarItem();
			this._updateTimer = new System.Windows.Forms.Timer(this.components);
			this._indexResultsContainer = new SandDock.DockableWindow();
			this._indexResultsListView = new System.Windows.Forms.ListView();
			this.dockContainer2 = new SandDock.DockContainer();
			this._searchResultsContainer = new SandDock.DockableWindow();
			this._searchResultsListView = new System.Windows.Forms.ListView();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			columnHeader2 = new System.Windows.Forms.ColumnHeader();
			columnHeader4 = new System.Windows.Forms.ColumnHeader();
			dockContainer1.SuspendLayout();
			this._contentsContainer.SuspendLayout();
			this._indexContainer.SuspendLayout();
			this._searchContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._limitUpDown)).BeginInit();
			this.topSandBarDock.SuspendLayout();
			this._indexResultsContainer.SuspendLayout();
			this.dockContainer2.SuspendLayout();
			this._searchResultsContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// dockContainer1
			// 
			dockContainer1.ContentSize = 200;
			dockContainer1.Controls.Add(this._contentsContainer);
			dockContainer1.Controls.Add(this._indexContainer);
			dockContainer1.Controls.Add(this._searchContainer);
			resources.ApplyResources(dockContainer1, "dockContainer1");
			dockContainer1.LayoutSystem = new SandDock.SplitLayoutSystem(new System.Drawing.SizeF(250F, 400F), System.Windows.Forms.Orientation.Horizontal, new SandDock.LayoutSystemBase[] {
            new SandDock.ControlLayoutSystem(new System.Drawing.SizeF(250F, 400F), new SandDock.DockControl[] {
                        (SandDock.DockControl)this._contentsContainer,
                        (SandDock.DockControl)this._indexContainer,
                        (SandDock.DockControl)this._searchContainer}, this._searchContainer)});
			dockContainer1.Manager = this._sandDockManager;
			dockContainer1.Name = "dockContainer1";
			// 
			// _contentsContainer
			// 
			this._contentsContainer.Controls.Add(this._contentsWindow);
			this._contentsContainer.Guid = new System.Guid("75fda13d-4d39-4813-9e7e-86af9db94165");
			resources.ApplyResources(this._contentsContainer, "_contentsContainer");
			this._contentsContainer.Name = "_contentsContainer";
			this._contentsContainer.PrimaryControl = this._contentsWindow;
			this._contentsContainer.TabImage = ((System.Drawing.Image)(resources.GetObject("_contentsContainer.TabImage")));
			// 
			// _contentsWindow
			// 
			resources.ApplyResources(this._contentsWindow, "_contentsWindow");
			this._contentsWindow.Name = "_contentsWindow";
			this._contentsWindow.Load += new System.EventHandler(this._contentsWindow_Load);
			this._contentsWindow.TocSelected += new ElreVia.HtmlHelp.UIComponents.TocSelectedEventHandler(this._contentsWindow_TocSelected);
			// 
			// _indexContainer
			// 
			this._indexContainer.Controls.Add(this._indexWindow);
			this._indexContainer.Guid = new System.Guid("2a0f8b7f-9633-4870-9b16-461d7fd5f9cd");
			resources.ApplyResources(this._indexContainer, "_indexContainer");
			this._indexContainer.Name = "_indexContainer";
			this._indexContainer.PrimaryControl = this._indexWindow;
			this._indexContainer.TabImage = ((System.Drawing.Image)(resources.GetObject("_indexContainer.TabImage")));
			// 
			// _indexWindow
			// 
			resources.ApplyResources(this._indexWindow, "_indexWindow");
			this._indexWindow.Name = "_indexWindow";
			this._indexWindow.Load += new System.EventHandler(this._indexWindow_Load);
			this._indexWindow.IndexSelected += new ElreVia.HtmlHelp.UIComponents.IndexSelectedEventHandler(this._indexWindow_IndexSelected);
			this._indexWindow.TopicsFound += new ElreVia.HtmlHelp.UIComponents.TopicsFoundEventHandler(this._indexWindow_TopicsFound);
			// 
			// _searchContainer
			// 
			this._searchContainer.Controls.Add(this._doSearchButton);
			this._searchContainer.Controls.Add(this._titlesOnlyCheckBox);
			this._searchContainer.Controls.Add(this._partialCheckBox);
			this._searchContainer.Controls.Add(label2);
			this._searchContainer.Controls.Add(this._limitUpDown);
			this._searchContainer.Controls.Add(this._limitCheckBox);
			this._searchContainer.Controls.Add(this._lookForComboBox);
			this._searchContainer.Controls.Add(label1);
			this._searchContainer.Guid = new System.Guid("a0e23bf2-0379-42e0-bf22-95d4c778c800");
			resources.ApplyResources(this._searchContainer, "_searchContainer");
			this._searchContainer.Name = "_searchContainer";
			this._searchContainer.TabImage = ((System.Drawing.Image)(resources.GetObject("_searchContainer.TabImage")));
			// 
			// _doSearchButton
			// 
			resources.ApplyResources(this._doSearchButton, "_doSearchButton");
			this._doSearchButton.Name = "_doSearchButton";
			this._doSearchButton.UseVisualStyleBackColor = true;
			this._doSearchButton.Click += new System.EventHandler(this._doSearchButton_Click);
			// 
			// _titlesOnlyCheckBox
			// 
			resources.ApplyResources(this._titlesOnlyCheckBox, "_titlesOnlyCheckBox");
			this._titlesOnlyCheckBox.Name = "_titlesOnlyCheckBox";
			this._titlesOnlyCheckBox.UseVisualStyleBackColor = true;
			// 
			// _partialCheckBox
			// 
			resources.ApplyResources(this._partialCheckBox, "_partialCheckBox");
			this._partialCheckBox.Name = "_partialCheckBox";
			this._partialCheckBox.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// _limitUpDown
			// 
			resources.ApplyResources(this._limitUpDown, "_limitUpDown");
			this._limitUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this._limitUpDown.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this._limitUpDown.Name = "_limitUpDown";
			this._limitUpDown.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
			// 
			// _limitCheckBox
			// 
			resources.ApplyResources(this._limitCheckBox, "_limitCheckBox");
			this._limitCheckBox.Name = "_limitCheckBox";
			this._limitCheckBox.UseVisualStyleBackColor = true;
			this._limitCheckBox.CheckedChanged += new System.EventHandler(this._limitCheckBox_CheckedChanged);
			// 
			// _lookForComboBox
			// 
			resources.ApplyResources(this._lookForComboBox, "_lookForComboBox");
			this._lookForComboBox.FormattingEnabled = true;
			this._lookForComboBox.Name = "_lookForComboBox";
			this._lookForComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._lookForComboBox_KeyDown);
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _sandDockManager
			// 
			this._sandDockManager.DockSystemContainer = ((System.Windows.Forms.Control)(this));
			this._sandDockManager.OwnerForm = this;
			// 
			// columnHeader1
			// 
			resources.ApplyResources(columnHeader1, "columnHeader1");
			// 
			// columnHeader3
			// 
			resources.ApplyResources(columnHeader3, "columnHeader3");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(columnHeader2, "columnHeader2");
			// 
			// columnHeader4
			// 
			resources.ApplyResources(columnHeader4, "columnHeader4");
			// 
			// _sandBarManager
			// 
			this._sandBarManager.OwnerForm = this;
			this._sandBarManager.Renderer = new SandBar.WhidbeyRenderer();
			// 
			// leftSandBarDock
			// 
			resources.ApplyResources(this.leftSandBarDock, "leftSandBarDock");
			this.leftSandBarDock.Guid = new System.Guid("9d4fa1cd-7e9f-4170-b5ef-3d1dba3903ec");
			this.leftSandBarDock.Manager = this._sandBarManager;
			this.leftSandBarDock.Name = "leftSandBarDock";
			// 
			// rightSandBarDock
			// 
			resources.ApplyResources(this.rightSandBarDock, "rightSandBarDock");
			this.rightSandBarDock.Guid = new System.Guid("0cb97fc9-bb22-4ad8-9bc2-81382968d3fa");
			this.rightSandBarDock.Manager = this._sandBarManager;
			this.rightSandBarDock.Name = "rightSandBarDock";
			// 
			// bottomSandBarDock
			// 
			resources.ApplyResources(this.bottomSandBarDock, "bottomSandBarDock");
			this.bottomSandBarDock.Guid = new System.Guid("23b1de6f-5dca-4330-9850-20683517214b");
			this.bottomSandBarDock.Manager = this._sandBarManager;
			this.bottomSandBarDock.Name = "bottomSandBarDock";
			// 
			// topSandBarDock
			// 
			this.topSandBarDock.Controls.Add(this._toolBar);
			resources.ApplyResources(this.topSandBarDock, "topSandBarDock");
			this.topSandBarDock.Guid = new System.Guid("1b0b0f05-30b7-4869-8ff8-fab6faa1fc7c");
			this.topSandBarDock.Manager = this._sandBarManager;
			this.topSandBarDock.Name = "topSandBarDock";
			// 
			// _toolBar
			// 
			this._toolBar.DockLine = 1;
			this._toolBar.DrawActionsButton = false;
			this._toolBar.Guid = new System.Guid("72338343-6b1e-4455-8a20-25b2aed3e11a");
			this._toolBar.Items.AddRange(new SandBar.ToolbarItemBase[] {
            this._backButton,
            this._forwardButton,
            this._refreshButton,
            this._printButton,
            this._contentsButton,
            this._indexButton,
            this._searchButton,
            this._syncWithTOCButton});
			resources.ApplyResources(this._toolBar, "_toolBar");
			this._toolBar.Movable = false;
			this._toolBar.Name = "_toolBar";
			this._toolBar.Renderer = new SandBar.WhidbeyRenderer();
			this._toolBar.Tearable = false;
			// 
			// _backButton
			// 
			this._backButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_backButton.Icon")));
			resources.ApplyResources(this._backButton, "_backButton");
			this._backButton.Activate += new System.EventHandler(this._backButton_Activate);
			// 
			// _forwardButton
			// 
			this._forwardButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_forwardButton.Icon")));
			resources.ApplyResources(this._forwardButton, "_forwardButton");
			this._forwardButton.Activate += new System.EventHandler(this._forwardButton_Activate);
			// 
			// _refreshButton
			// 
			this._refreshButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_refreshButton.Icon")));
			resources.ApplyResources(this._refreshButton, "_refreshButton");
			this._refreshButton.Activate += new System.EventHandler(this._refreshButton_Activate);
			// 
			// _printButton
			// 
			this._printButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_printButton.Icon")));
			resources.ApplyResources(this._printButton, "_printButton");
			this._printButton.Activate += new System.EventHandler(this._printButton_Activate);
			// 
			// _contentsButton
			// 
			this._contentsButton.BeginGroup = true;
			this._contentsButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_contentsButton.Icon")));
			resources.ApplyResources(this._contentsButton, "_contentsButton");
			this._contentsButton.Activate += new System.EventHandler(this._contentsButton_Activate);
			// 
			// _indexButton
			// 
			this._indexButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_indexButton.Icon")));
			resources.ApplyResources(this._indexButton, "_indexButton");
			this._indexButton.Activate += new System.EventHandler(this._indexButton_Activate);
			// 
			// _searchButton
			// 
			this._searchButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_searchButton.Icon")));
			resources.ApplyResources(this._searchButton, "_searchButton");
			this._searchButton.Activate += new System.EventHandler(this._searchButton_Activate);
			// 
			// _syncWithTOCButton
			// 
			this._syncWithTOCButton.BeginGroup = true;
			this._syncWithTOCButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_syncWithTOCButton.Icon")));
			resources.ApplyResources(this._syncWithTOCButton, "_syncWithTOCButton");
			this._syncWithTOCButton.Activate += new System.EventHandler(this._syncWithTOCButton_Activate);
			// 
			// _statusBar
			// 
			resources.ApplyResources(this._statusBar, "_statusBar");
			this._statusBar.Guid = new System.Guid("c639af50-b0fd-465d-97ed-44d5179c4a4d");
			this._statusBar.Items.AddRange(new SandBar.ToolbarItemBase[] {
            this._statusBarItem});
			this._statusBar.Name = "_statusBar";
			this._statusBar.OwnerForm = this;
			// 
			// _statusBarItem
			// 
			this._statusBarItem.Stretch = true;
			resources.ApplyResources(this._statusBarItem, "_statusBarItem");
			// 
			// _updateTimer
			// 
			this._updateTimer.Enabled = true;
			this._updateTimer.Tick += new System.EventHandler(this._updateTimer_Tick);
			// 
			// _indexResultsContainer
			// 
			this._indexResultsContainer.Controls.Add(this._indexResultsListView);
			this._indexResultsContainer.Guid = new System.Guid("617997de-191a-4545-a3ac-4295a8c84383");
			resources.ApplyResources(this._indexResultsContainer, "_indexResultsContainer");
			this._indexResultsContainer.Name = "_indexResultsContainer";
			this._indexResultsContainer.PrimaryControl = this._indexResultsListView;
			this._indexResultsContainer.TabImage = ((System.Drawing.Image)(resources.GetObject("_indexResultsContainer.TabImage")));
			// 
			// _indexResultsListView
			// 
			this._indexResultsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1,
            columnHeader3});
			resources.ApplyResources(this._indexResultsListView, "_indexResultsListView");
			this._indexResultsListView.FullRowSelect = true;
			this._indexResultsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._indexResultsListView.HideSelection = false;
			this._indexResultsListView.MultiSelect = false;
			this._indexResultsListView.Name = "_indexResultsListView";
			this._indexResultsListView.UseCompatibleStateImageBehavior = false;
			this._indexResultsListView.View = System.Windows.Forms.View.Details;
			this._indexResultsListView.SelectedIndexChanged += new System.EventHandler(this._indexResultsListView_SelectedIndexChanged);
			// 
			// dockContainer2
			// 
			this.dockContainer2.ContentSize = 200;
			this.dockContainer2.Controls.Add(this._indexResultsContainer);
			this.dockContainer2.Controls.Add(this._searchResultsContainer);
			resources.ApplyResources(this.dockContainer2, "dockContainer2");
			this.dockContainer2.LayoutSystem = new SandDock.SplitLayoutSystem(new System.Drawing.SizeF(250F, 400F), System.Windows.Forms.Orientation.Vertical, new SandDock.LayoutSystemBase[] {
            new SandDock.ControlLayoutSystem(new System.Drawing.SizeF(250F, 400F), new SandDock.DockControl[] {
                        (SandDock.DockControl)this._indexResultsContainer,
                        (SandDock.DockControl)this._searchResultsContainer}, this._searchResultsContainer)});
			this.dockContainer2.Manager = this._sandDockManager;
			this.dockContainer2.Name = "dockContainer2";
			// 
			// _searchResultsContainer
			// 
			this._searchResultsContainer.Controls.Add(this._searchResultsListView);
			this._searchResultsContainer.Guid = new System.Guid("31b83421-bf6d-4bcd-9c55-18eef0adfad7");
			resources.ApplyResources(this._searchResultsContainer, "_searchResultsContainer");
			this._searchResultsContainer.Name = "_searchResultsContainer";
			this._searchResultsContainer.TabImage = ((System.Drawing.Image)(resources.GetObject("_searchResultsContainer.TabImage")));
			// 
			// _searchResultsListView
			// 
			this._searchResultsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader2,
            columnHeader4});
			resources.ApplyResources(this._searchResultsListView, "_searchResultsListView");
			this._searchResultsListView.FullRowSelect = true;
			this._searchResultsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._searchResultsListView.HideSelection = false;
			this._searchResultsListView.MultiSelect = false;
			this._searchResultsListView.Name = "_searchResultsListView";
			this._searchResultsListView.UseCompatibleStateImageBehavior = false;
			this._searchResultsListView.View = System.Windows.Forms.View.Details;
			this._searchResultsListView.SelectedIndexChanged += new System.EventHandler(this._searchResultsListView_SelectedIndexChanged);
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.dockContainer2);
			this.Controls.Add(dockContainer1);
			this.Controls.Add(this.leftSandBarDock);
			this.Controls.Add(this.rightSandBarDock);
			this.Controls.Add(this.bottomSandBarDock);
			this.Controls.Add(this.topSandBarDock);
			this.Controls.Add(this._statusBar);
			this.Name = "MainForm";
			dockContainer1.ResumeLayout(false);
			this._contentsContainer.ResumeLayout(false);
			this._indexContainer.ResumeLayout(false);
			this._searchContainer.ResumeLayout(false);
			this._searchContainer.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._limitUpDown)).EndInit();
			this.topSandBarDock.ResumeLayout(false);
			this._indexResultsContainer.ResumeLayout(false);
			this.dockContainer2.ResumeLayout(false);
			this._searchResultsContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
