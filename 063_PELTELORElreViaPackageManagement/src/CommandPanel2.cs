/*
 * Lets the user pick commands through two linked lists: one of command categories and one of the
 * commands in the selected category. Initialize installs both tree-table models, which
 * InitializeComponent leaves null. OnLoad selects the first category, and the category selection
 * handler refills the commands model through Refill and then selects the first command. Each
 * change to the commands selection rebuilds _selectedCommandGuids and raises SelectionChanged, so
 * SelectedCommandGuids matches the current selection while handlers run.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;

	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;

	using PELTELOR.ElreVia.Core;

	using PELTELOR.ElreVia.Utilities;


	public class CommandPanel2 : UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private TreeTableView _commandsTreeTableView;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _categoriesTreeTableView;
		/// <summary>
		/// Rebuilt from scratch on every commands-view selection change. SelectedCommandGuids hands
		/// out this same list object, so a caller that holds on to it sees later changes.
		/// </summary>
		private LList<Guid> _selectedCommandGuids = new LList<Guid>();

		public CommandPanel2()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// filter goes to the commands model and may be null, in which case every command passes.
		/// allowMultiSelect replaces the designer default of true for the commands view.
		/// </summary>
		public void Initialize(CommandFilterHandler filter, bool allowMultiSelect)
		{
			_categoriesTreeTableView.Model = new CommandPanelCommandCategoriesTreeTableModel();
			_commandsTreeTableView.Model = new CommandPanelCommandsTreeTableModel(filter);
			_commandsTreeTableView.MultiSelect = allowMultiSelect;
		}

		public IEnumerable<Guid> SelectedCommandGuids
		{
			get
			{
				return _selectedCommandGuids;
			}
		}

		public event EventHandler SelectionChanged;

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (this.SelectionChanged != null)
				this.SelectionChanged(this, e);
		}

		#region Overrides

        protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Guards against an empty category list before touching Nodes[0]. The first category
			// is selected and focused so the panel opens with a category chosen.
			if (_categoriesTreeTableView.Nodes.Count > 0)
			{
				_categoriesTreeTableView.Nodes[0].Selected = true;
				_categoriesTreeTableView.Nodes[0].Focus(0);
			}
		}
		#endregion

		#region Events

		private void OnCategoriesTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			// The categories view is single-select, so only the first selected node counts; with
			// nothing selected this is null. If commandCategoryNode ends up null, Refill leaves
			// the commands view empty.
			TreeTableViewNode treeTableViewNode = (_categoriesTreeTableView.SelectedNodes.Count > 0) ? _categoriesTreeTableView.SelectedNodes[0] : null;
			CommandPanelCommandCategoryTreeTableNode commandCategoryNode = _categoriesTreeTableView.GetModelNode(treeTableViewNode) as CommandPanelCommandCategoryTreeTableNode;
			((CommandPanelCommandsTreeTableModel)(_commandsTreeTableView.Model)).Refill(commandCategoryNode);

			// After the refill, the first command (if any) is selected and focused, so a category
			// with commands does not start with an empty selection.
			if (_commandsTreeTableView.Nodes.Count > 0)
			{
				_commandsTreeTableView.Nodes[0].Selected = true;
				_commandsTreeTableView.Nodes[0].Focus(0);
			}
		}

		private void OnCommandsTreeTableViewSelectionChanged(object sender, EventArgs e)
        {
			// Cleared first so the list holds exactly the current selection. Selected view nodes
			// that do not map to a command node are skipped.
			_selectedCommandGuids.Clear();
			
			foreach (TreeTableViewNode treeTableViewNode in (TreeTableViewNodeCollection)_commandsTreeTableView.SelectedNodes)
			{
				CommandPanelCommandTreeTableNode commandNode = _commandsTreeTableView.GetModelNode(treeTableViewNode) as CommandPanelCommandTreeTableNode;
				if (commandNode != null)
					_selectedCommandGuids.Add(commandNode.CommandGuid);
			}

			// Raised after the list is rebuilt, including when it ends up empty.
			this.OnSelectionChanged(EventArgs.Empty);
		}
		#endregion

		#region Clean Up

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


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommandPanel2));
            this._commandsTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._categoriesTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.SuspendLayout();
            // 
            // _commandsTreeTableView
            // 
            resources.ApplyResources(this._commandsTreeTableView, "_commandsTreeTableView");
            this._commandsTreeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._commandsTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._commandsTreeTableView.DoNotShrinkColumnsAutomatically = false;
            this._commandsTreeTableView.ForceFocusOnClick = false;
            this._commandsTreeTableView.GridLines = false;
            this._commandsTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._commandsTreeTableView.HideSelection = false;
            this._commandsTreeTableView.ImmediateEdit = false;
            this._commandsTreeTableView.Indent = 20;
            this._commandsTreeTableView.KeepColumnWidthsAdjusted = true;
            this._commandsTreeTableView.Model = null;
            this._commandsTreeTableView.MultiSelect = true;
            this._commandsTreeTableView.Name = "_commandsTreeTableView";
            this._commandsTreeTableView.OpenEditOnDblClk = false;
            this._commandsTreeTableView.ReadOnly = false;
            this._commandsTreeTableView.Scrollable = true;
            this._commandsTreeTableView.ShowLines = false;
            this._commandsTreeTableView.ShowPlusMinus = false;
            this._commandsTreeTableView.ShowRootLines = false;
            this._commandsTreeTableView.SelectionChanged += new System.EventHandler(this.OnCommandsTreeTableViewSelectionChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _categoriesTreeTableView
            // 
            resources.ApplyResources(this._categoriesTreeTableView, "_categoriesTreeTableView");
            this._categoriesTreeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._categoriesTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._categoriesTreeTableView.DoNotShrinkColumnsAutomatically = false;
            this._categoriesTreeTableView.ForceFocusOnClick = false;
            this._categoriesTreeTableView.GridLines = false;
            this._categoriesTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._categoriesTreeTableView.HideSelection = false;
            this._categoriesTreeTableView.ImmediateEdit = false;
            this._categoriesTreeTableView.Indent = 20;
            this._categoriesTreeTableView.KeepColumnWidthsAdjusted = true;
            this._categoriesTreeTableView.Model = null;
            this._categoriesTreeTableView.MultiSelect = false;
            this._categoriesTreeTableView.Name = "_categoriesTreeTableView";
            this._categoriesTreeTableView.OpenEditOnDblClk = false;
            this._categoriesTreeTableView.ReadOnly = false;
            this._categoriesTreeTableView.Scrollable = true;
            this._categoriesTreeTableView.ShowLines = false;
            this._categoriesTreeTableView.ShowPlusMinus = false;
            this._categoriesTreeTableView.ShowRootLines = false;
            this._categoriesTreeTableView.SelectionChanged += new System.EventHandler(this.OnCategoriesTreeTableViewSelectionChanged);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._commandsTreeTableView);
            this.Controls.Add(this._categoriesTreeTableView);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "CommandPanel2";
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}
