using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PackageManagement
{
	partial class MenuSelectionDialog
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
		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MenuSelectionDialog));
			this._tabControl = new System.Windows.Forms.TabControl();
			this._menuTabPage = new System.Windows.Forms.TabPage();
			this._cbPositionSelection = new System.Windows.Forms.CheckBox();
			this._gbPopup = new System.Windows.Forms.GroupBox();
			this._lbSelection = new System.Windows.Forms.Label();
			this._lbSelectionText = new System.Windows.Forms.Label();
			this._cboMenuWhere = new System.Windows.Forms.ComboBox();
			this._lbWhereText = new System.Windows.Forms.Label();
			this._lbSelectedPopup = new System.Windows.Forms.Label();
			this.lbNameText = new System.Windows.Forms.Label();
			this._menuSaveButton = new System.Windows.Forms.Button();
			this._menuResetButton = new System.Windows.Forms.Button();
			this._menuLoadButton = new System.Windows.Forms.Button();
			this._menuMoveDownButton = new System.Windows.Forms.Button();
			this._menuMoveUpButton = new System.Windows.Forms.Button();
			this._menuDeleteButton = new System.Windows.Forms.Button();
			this._menuEditPopupMenuButton = new System.Windows.Forms.Button();
			this._menuAddPopupMenuButton = new System.Windows.Forms.Button();
			this._menuTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._toolbarsTabPage = new System.Windows.Forms.TabPage();
			this._toolbarSaveButton = new System.Windows.Forms.Button();
			this._toolbarAddToolbarButton = new System.Windows.Forms.Button();
			this._toolbarLoadButton = new System.Windows.Forms.Button();
			this._toolbarResetButton = new System.Windows.Forms.Button();
			this._toolbarMoveDownButton = new System.Windows.Forms.Button();
			this._toolbarMoveUpButton = new System.Windows.Forms.Button();
			this._toolbarDeleteButton = new System.Windows.Forms.Button();
			this._toolbarTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._loadMenuFileDialog = new System.Windows.Forms.OpenFileDialog();
			this._saveMenuFileDialog = new System.Windows.Forms.SaveFileDialog();
			this._loadToolbarsFileDialog = new System.Windows.Forms.OpenFileDialog();
			this._saveToolbarsFileDialog = new System.Windows.Forms.SaveFileDialog();
			this._tabControl.SuspendLayout();
			this._menuTabPage.SuspendLayout();
			this._gbPopup.SuspendLayout();
			this._toolbarsTabPage.SuspendLayout();
			this.SuspendLayout();

			resources.ApplyResources(this._tabControl, "_tabControl");
			this._tabControl.Controls.Add(this._menuTabPage);
			this._tabControl.Controls.Add(this._toolbarsTabPage);
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;


			// 
			// _menuTabPage
			// 
			this._menuTabPage.Controls.Add(this._cbPositionSelection);
			this._menuTabPage.Controls.Add(this._gbPopup);
			this._menuTabPage.Controls.Add(this._menuSaveButton);
			this._menuTabPage.Controls.Add(this._menuResetButton);
			this._menuTabPage.Controls.Add(this._menuLoadButton);
			this._menuTabPage.Controls.Add(this._menuMoveDownButton);
			this._menuTabPage.Controls.Add(this._menuMoveUpButton);
			this._menuTabPage.Controls.Add(this._menuDeleteButton);
			this._menuTabPage.Controls.Add(this._menuEditPopupMenuButton);
			this._menuTabPage.Controls.Add(this._menuAddPopupMenuButton);
			this._menuTabPage.Controls.Add(this._menuTreeTableView);
			resources.ApplyResources(this._menuTabPage, "_menuTabPage");
			this._menuTabPage.Name = "_menuTabPage";
			this._menuTabPage.UseVisualStyleBackColor = true;

			// 
			// _cbPositionSelection
			// 
			resources.ApplyResources(this._cbPositionSelection, "_cbPositionSelection");
			this._cbPositionSelection.Name = "_cbPositionSelection";
			this._cbPositionSelection.UseVisualStyleBackColor = true;

			// 
			// _gbPopup
			// 
			resources.ApplyResources(this._gbPopup, "_gbPopup");
			this._gbPopup.Controls.Add(this._lbSelection);
			this._gbPopup.Controls.Add(this._lbSelectionText);
			this._gbPopup.Controls.Add(this._cboMenuWhere);
			this._gbPopup.Controls.Add(this._lbWhereText);
			this._gbPopup.Controls.Add(this._lbSelectedPopup);
			this._gbPopup.Controls.Add(this.lbNameText);
			this._gbPopup.Name = "_gbPopup";
			this._gbPopup.TabStop = false;

			// 
			// _lbSelection
			// 
			resources.ApplyResources(this._lbSelection, "_lbSelection");
			this._lbSelection.Name = "_lbSelection";

			// 
			// _lbSelectionText
			// 
			resources.ApplyResources(this._lbSelectionText, "_lbSelectionText");
			this._lbSelectionText.Name = "_lbSelectionText";

			// 
			// _cboMenuWhere
			// 
			this._cboMenuWhere.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._cboMenuWhere, "_cboMenuWhere");
			this._cboMenuWhere.FormattingEnabled = true;
			this._cboMenuWhere.Name = "_cboMenuWhere";
			this._cboMenuWhere.SelectedIndexChanged += new System.EventHandler(this.OnCboMenuWhereSelectedIndexChanged);
			// 
			// _lbWhereText
			// 
			resources.ApplyResources(this._lbWhereText, "_lbWhereText");
			this._lbWhereText.Name = "_lbWhereText";

			// 
			// _lbSelectedPopup
			// 
			resources.ApplyResources(this._lbSelectedPopup, "_lbSelectedPopup");
			this._lbSelectedPopup.Name = "_lbSelectedPopup";

			// 
			// lbNameText
			// 
			resources.ApplyResources(this.lbNameText, "lbNameText");
			this.lbNameText.Name = "lbNameText";

			// 
			// _menuSaveButton
			// 
			resources.ApplyResources(this._menuSaveButton, "_menuSaveButton");
			this._menuSaveButton.Name = "_menuSaveButton";
			this._menuSaveButton.UseVisualStyleBackColor = true;
			this._menuSaveButton.Click += new System.EventHandler(this.OnMenuSaveButtonClick);

			// 
			// _menuResetButton
			// 
			resources.ApplyResources(this._menuResetButton, "_menuResetButton");
			this._menuResetButton.Name = "_menuResetButton";
			this._menuResetButton.UseVisualStyleBackColor = true;
			this._menuResetButton.Click += new System.EventHandler(this.OnMenuResetButtonClick);

			// 
			// _menuLoadButton
			// 
			resources.ApplyResources(this._menuLoadButton, "_menuLoadButton");
			this._menuLoadButton.Name = "_menuLoadButton";
			this._menuLoadButton.UseVisualStyleBackColor = true;
			this._menuLoadButton.Click += new System.EventHandler(this.OnMenuLoadButtonClick);

			// 
			// _menuMoveDownButton
			// 
			resources.ApplyResources(this._menuMoveDownButton, "_menuMoveDownButton");
			this._menuMoveDownButton.Name = "_menuMoveDownButton";
			this._menuMoveDownButton.UseVisualStyleBackColor = true;
			this._menuMoveDownButton.Click += new System.EventHandler(this.OnMenuMoveDownButtonClick);

			// 
			// _menuMoveUpButton
			// 
			resources.ApplyResources(this._menuMoveUpButton, "_menuMoveUpButton");
			this._menuMoveUpButton.Name = "_menuMoveUpButton";
			this._menuMoveUpButton.UseVisualStyleBackColor = true;
			this._menuMoveUpButton.Click += new System.EventHandler(this.OnMenuMoveUpButtonClick);

			// 
			// _menuDeleteButton
			// 
			resources.ApplyResources(this._menuDeleteButton, "_menuDeleteButton");
			this._menuDeleteButton.Name = "_menuDeleteButton";
			this._menuDeleteButton.UseVisualStyleBackColor = true;
			this._menuDeleteButton.Click += new System.EventHandler(this.OnMenuDeleteButtonClick);

			// 
			// _menuEditPopupMenuButton
			// 
			resources.ApplyResources(this._menuEditPopupMenuButton, "_menuEditPopupMenuButton");
			this._menuEditPopupMenuButton.Name = "_menuEditPopupMenuButton";
			this._menuEditPopupMenuButton.UseVisualStyleBackColor = true;
			this._menuEditPopupMenuButton.Click += new System.EventHandler(this.OnMenuEditPopupMenuButtonClick);

			// 
			// _menuAddPopupMenuButton
			// 
			resources.ApplyResources(this._menuAddPopupMenuButton, "_menuAddPopupMenuButton");
			this._menuAddPopupMenuButton.Name = "_menuAddPopupMenuButton";
			this._menuAddPopupMenuButton.UseVisualStyleBackColor = true;
			this._menuAddPopupMenuButton.Click += new System.EventHandler(this.OnMenuAddPopupMenuButtonClick);

			// 
			// _menuTreeTableView
			// 
			resources.ApplyResources(this._menuTreeTableView, "_menuTreeTableView");
			this._menuTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._menuTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._menuTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._menuTreeTableView.ForceFocusOnClick = false;
			this._menuTreeTableView.GridLines = false;
			this._menuTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._menuTreeTableView.HideSelection = false;
			this._menuTreeTableView.ImmediateEdit = false;
			this._menuTreeTableView.Indent = 20;
			this._menuTreeTableView.KeepColumnWidthsAdjusted = true;
			this._menuTreeTableView.Model = null;
			this._menuTreeTableView.MultiSelect = false;
			this._menuTreeTableView.Name = "_menuTreeTableView";
			this._menuTreeTableView.OpenEditOnDblClk = false;
			this._menuTreeTableView.ReadOnly = false;
			this._menuTreeTableView.Scrollable = true;
			this._menuTreeTableView.ShowLines = false;
			this._menuTreeTableView.ShowPlusMinus = true;
			this._menuTreeTableView.ShowRootLines = true;
			this._menuTreeTableView.ToggleOnDblClk = false;
			this._menuTreeTableView.SelectionChanged += new System.EventHandler(this.OnMenuTreeTableViewSelectionChanged);
			this._menuTreeTableView.Click += new System.EventHandler(OnMenuTreeTableViewClick);
			this._menuTreeTableView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMenuTreeTableViewMouseMove);
			
			// 
			// _toolbarsTabPage
			// 
			this._toolbarsTabPage.Controls.Add(this._toolbarSaveButton);
			this._toolbarsTabPage.Controls.Add(this._toolbarAddToolbarButton);
			this._toolbarsTabPage.Controls.Add(this._toolbarLoadButton);
			this._toolbarsTabPage.Controls.Add(this._toolbarResetButton);
			this._toolbarsTabPage.Controls.Add(this._toolbarMoveDownButton);
			this._toolbarsTabPage.Controls.Add(this._toolbarMoveUpButton);
			this._toolbarsTabPage.Controls.Add(this._toolbarDeleteButton);
			this._toolbarsTabPage.Controls.Add(this._toolbarTreeTableView);
			resources.ApplyResources(this._toolbarsTabPage, "_toolbarsTabPage");
			this._toolbarsTabPage.Name = "_toolbarsTabPage";
			this._toolbarsTabPage.UseVisualStyleBackColor = true;
			// 
			// _toolbarSaveButton
			// 
			resources.ApplyResources(this._toolbarSaveButton, "_toolbarSaveButton");
			this._toolbarSaveButton.Name = "_toolbarSaveButton";
			this._toolbarSaveButton.UseVisualStyleBackColor = true;
			this._toolbarSaveButton.Click += new System.EventHandler(this.OnToolbarSaveButtonClick);

			// 
			// _toolbarAddToolbarButton
			// 
			resources.ApplyResources(this._toolbarAddToolbarButton, "_toolbarAddToolbarButton");
			this._toolbarAddToolbarButton.Name = "_toolbarAddToolbarButton";
			this._toolbarAddToolbarButton.UseVisualStyleBackColor = true;
			this._toolbarAddToolbarButton.Click += new System.EventHandler(this.OnToolbarAddToolbarButton);

			// 
			// _toolbarLoadButton
			// 
			resources.ApplyResources(this._toolbarLoadButton, "_toolbarLoadButton");
			this._toolbarLoadButton.Name = "_toolbarLoadButton";
			this._toolbarLoadButton.UseVisualStyleBackColor = true;
			this._toolbarLoadButton.Click += new System.EventHandler(this.OnToolbarLoadButtonClick);

			// 
			// _toolbarResetButton
			// 
			resources.ApplyResources(this._toolbarResetButton, "_toolbarResetButton");
			this._toolbarResetButton.Name = "_toolbarResetButton";
			this._toolbarResetButton.UseVisualStyleBackColor = true;
			this._toolbarResetButton.Click += new System.EventHandler(this.OnToolbarResetButtonClick);

			// 
			// _toolbarMoveDownButton
			// 
			resources.ApplyResources(this._toolbarMoveDownButton, "_toolbarMoveDownButton");
			this._toolbarMoveDownButton.Name = "_toolbarMoveDownButton";
			this._toolbarMoveDownButton.UseVisualStyleBackColor = true;
			this._toolbarMoveDownButton.Click += new System.EventHandler(this.OnToolbarMoveDownButtonClick);

			// 
			// _toolbarMoveUpButton
			// 
			resources.ApplyResources(this._toolbarMoveUpButton, "_toolbarMoveUpButton");
			this._toolbarMoveUpButton.Name = "_toolbarMoveUpButton";
			this._toolbarMoveUpButton.UseVisualStyleBackColor = true;
			this._toolbarMoveUpButton.Click += new System.EventHandler(this.OnToolbarMoveUpButtonClick);

			// 
			// _toolbarDeleteButton
			// 
			resources.ApplyResources(this._toolbarDeleteButton, "_toolbarDeleteButton");
			this._toolbarDeleteButton.Name = "_toolbarDeleteButton";
			this._toolbarDeleteButton.UseVisualStyleBackColor = true;
			this._toolbarDeleteButton.Click += new System.EventHandler(this.OnToolbarDeleteButtonClick);

			// 
			// _toolbarTreeTableView
			// 
			resources.ApplyResources(this._toolbarTreeTableView, "_toolbarTreeTableView");
			this._toolbarTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._toolbarTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._toolbarTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._toolbarTreeTableView.ForceFocusOnClick = false;
			this._toolbarTreeTableView.GridLines = false;
			this._toolbarTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._toolbarTreeTableView.HideSelection = false;
			this._toolbarTreeTableView.ImmediateEdit = false;
			this._toolbarTreeTableView.Indent = 20;
			this._toolbarTreeTableView.KeepColumnWidthsAdjusted = true;
			this._toolbarTreeTableView.Model = null;
			this._toolbarTreeTableView.MultiSelect = true;
			this._toolbarTreeTableView.Name = "_toolbarTreeTableView";
			this._toolbarTreeTableView.OpenEditOnDblClk = true;
			this._toolbarTreeTableView.ReadOnly = false;
			this._toolbarTreeTableView.Scrollable = true;
			this._toolbarTreeTableView.ShowLines = false;
			this._toolbarTreeTableView.ShowPlusMinus = true;
			this._toolbarTreeTableView.ShowRootLines = true;
			this._toolbarTreeTableView.ToggleOnDblClk = false;
			this._toolbarTreeTableView.SelectionChanged += new System.EventHandler(this.OnToolbarTreeTableViewSelectionChanged);
			
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;

			// 
			// _cancelButton
			// 
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;

			// 
			// _loadMenuFileDialog
			// 
			this._loadMenuFileDialog.DefaultExt = "opt.menu";
			resources.ApplyResources(this._loadMenuFileDialog, "_loadMenuFileDialog");
			// 
			// _saveMenuFileDialog
			// 
			this._saveMenuFileDialog.DefaultExt = "opt.menu";
			resources.ApplyResources(this._saveMenuFileDialog, "_saveMenuFileDialog");
			// 
			// _loadToolbarsFileDialog
			// 
			this._loadToolbarsFileDialog.DefaultExt = "opt.tbar";
			resources.ApplyResources(this._loadToolbarsFileDialog, "_loadToolbarsFileDialog");
			// 
			// _saveToolbarsFileDialog
			// 
			this._saveToolbarsFileDialog.DefaultExt = "opt.tbar";
			resources.ApplyResources(this._saveToolbarsFileDialog, "_saveToolbarsFileDialog");
			// 
			// MenuSelectionDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MenuSelectionDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this._tabControl.ResumeLayout(false);
			this._menuTabPage.ResumeLayout(false);
			this._menuTabPage.PerformLayout();
			this._gbPopup.ResumeLayout(false);
			this._gbPopup.PerformLayout();
			this._toolbarsTabPage.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private TabControl _tabControl;
		private TabPage _menuTabPage;
		private Button _menuLoadButton;
		private Button _menuMoveDownButton;
		private Button _menuMoveUpButton;
		private Button _menuDeleteButton;
		private Button _menuEditPopupMenuButton;
		private Button _menuAddPopupMenuButton;
		private TreeTableView _menuTreeTableView;
		private TabPage _toolbarsTabPage;
		private Button _toolbarAddToolbarButton;
		private Button _toolbarLoadButton;
		private Button _toolbarResetButton;
		private Button _toolbarMoveDownButton;
		private Button _toolbarMoveUpButton;
		private Button _toolbarDeleteButton;
		private TreeTableView _toolbarTreeTableView;
		private Button _okButton;
		private Button _cancelButton;
		private ComboBox _cboMenuWhere;
		private OpenFileDialog _loadMenuFileDialog;
		private Button _menuResetButton;
		private SaveFileDialog _saveMenuFileDialog;
		private OpenFileDialog _loadToolbarsFileDialog;
		private SaveFileDialog _saveToolbarsFileDialog;
		private Button _menuSaveButton;
		private Button _toolbarSaveButton;
		private Label _lbSelection;
		private GroupBox _gbPopup;
		private Label _lbSelectedPopup;
		private Label lbNameText;
		private Label _lbWhereText;
		private Label _lbSelectionText;

		private CheckBox _cbPositionSelection;
	}
}
