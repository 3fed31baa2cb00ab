/*
 * Lets the user pick groups of the primary project from a multi-select list and returns their
 * names to the caller. OnLoad fills the list from ProjectGroupListModel. The OK click copies the
 * selected groups into two index-aligned arrays, and GetSelection returns those arrays. If OK was
 * never clicked, both arrays are still null, so a caller should read them only after the dialog
 * closed with OK.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Displays import groups dialog.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.deviceeditor.editor.chm::/users_and_groups.htm")]
	public class ImportGroupsDialog : Form
	{
		#region data

		/// <summary>
		/// Index-aligned with _groupMemberships: entry i of each array belongs to the i-th selected
		/// node.
		/// </summary>
		private string[] _groupNames;
		private string[][] _groupMemberships;

		#endregion data

		#region designer generated

		private System.ComponentModel.IContainer components;
		private TabControl _tabControl;
		private TreeTableView _projectGroupListView;
		private Button _cancelButton;
		private Button _okButton;

		#endregion designer generated

		#region methods

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportGroupsDialog"/> class.
		/// </summary>
		public ImportGroupsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets the selection.
		/// </summary>
		/// <param name="groupNames">The imported group names.</param>
		/// <param name="groupMemberships">The imported group memberships.</param>
		internal void GetSelection(out string[] groupNames, out string[][] groupMemberships)
		{
			// Returns the stored arrays themselves, so the caller sees whatever the last OK click
			// produced.
			groupNames = _groupNames;
			groupMemberships = _groupMemberships;
		}

		/// <summary>
		/// Initializes dialog data.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// A new model is built on each load; its constructor reads the groups from user
			// management and sorts them by name.
			ProjectGroupListModel groupListModel = new ProjectGroupListModel();
			_projectGroupListView.Model = groupListModel;
		}

		#endregion methods

		#region overrides for dialog members

		private void _okButton_Click(object sender, EventArgs e)
		{
			IUserManagement userManagement = (IUserManagement)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName);

			// Both arrays are sized from the current selection, so with nothing selected they are
			// empty rather than null.
			_groupNames = new string[_projectGroupListView.SelectedNodes.Count];
			_groupMemberships = new string[_projectGroupListView.SelectedNodes.Count][];

			for (int nIndex = 0; nIndex < _projectGroupListView.SelectedNodes.Count; nIndex++)
			{
				TreeTableViewNode node = _projectGroupListView.SelectedNodes[nIndex];
				// Maps the view node back to its model node; the cast holds because the model only
				// adds ProjectGroupNode roots.
				ProjectGroupNode groupNode = (ProjectGroupNode)_projectGroupListView.GetModelNode(node);

				IGroup group = groupNode.Group;
				_groupNames[nIndex] = group.Name;
				// Each membership entry is an empty array, never null, so a caller can loop over
				// it without a null check.
				_groupMemberships[nIndex] = new string[0];
			}
		}

		#endregion overrides for dialog members

		#region designer code

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		/// <param name="disposing"><c>true</c> if the managed resources should be disposed; otherwise, <c>false</c>.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportGroupsDialog));
			this._projectGroupListView = new TreeTableView();
			this._tabControl = new System.Windows.Forms.TabControl();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			System.Windows.Forms.TabPage _projectGroupsTabPage = new System.Windows.Forms.TabPage();
			System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
			_projectGroupsTabPage.SuspendLayout();
			this._tabControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// _projectGroupsTabPage
			// 
			_projectGroupsTabPage.Controls.Add(this._projectGroupListView);
			_projectGroupsTabPage.Controls.Add(label1);
			resources.ApplyResources(_projectGroupsTabPage, "_projectGroupsTabPage");
			_projectGroupsTabPage.Name = "_projectGroupsTabPage";
			_projectGroupsTabPage.UseVisualStyleBackColor = true;
			// 
			// _projectGroupListView
			// 
			this._projectGroupListView.BackColor = System.Drawing.SystemColors.Window;
			this._projectGroupListView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._projectGroupListView.DoNotShrinkColumnsAutomatically = false;
			this._projectGroupListView.GridLines = false;
			this._projectGroupListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._projectGroupListView.HideSelection = false;
			this._projectGroupListView.ImmediateEdit = false;
			this._projectGroupListView.Indent = 20;
			this._projectGroupListView.KeepColumnWidthsAdjusted = true;
			resources.ApplyResources(this._projectGroupListView, "_projectGroupListView");
			this._projectGroupListView.Model = null;
			this._projectGroupListView.MultiSelect = true;
			this._projectGroupListView.Name = "_projectGroupListView";
			this._projectGroupListView.OpenEditOnDblClk = false;
			this._projectGroupListView.ReadOnly = false;
			this._projectGroupListView.Scrollable = true;
			this._projectGroupListView.ShowLines = false;
			this._projectGroupListView.ShowPlusMinus = false;
			this._projectGroupListView.ShowRootLines = false;
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _tabControl
			// 
			this._tabControl.Controls.Add(_projectGroupsTabPage);
			resources.ApplyResources(this._tabControl, "_tabControl");
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// ImportGroupsDialog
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
			this.Name = "ImportGroupsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			_projectGroupsTabPage.ResumeLayout(false);
			this._tabControl.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion designer code
	}
}
