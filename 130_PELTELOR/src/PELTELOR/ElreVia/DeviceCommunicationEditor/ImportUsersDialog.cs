/*
 * Lists the primary project's users in a multi-select tree-table view. When OK is clicked, it
 * copies the selected users' ids, names and group names into three parallel arrays, which callers
 * read back through GetSelection. The view's model is built on load by ProjectUserListModel. That
 * model adds one read-only leaf ProjectUserNode per user and sorts the nodes by user name without
 * regard to case, using ProjectUserNodeComparer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Displays a list of users from which a subset can be selected to be imported into a device.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.deviceeditor.editor.chm::/users_and_groups.htm")]
	public class ImportUsersDialog : Form
	{
		/// <summary>
		/// Parallel arrays sharing one index per selected user, in selection order; they remain
		/// null until OK is clicked.
		/// </summary>
		private Guid[] _userIds;
		private string[] _userNames;
		private string[][] _groupMemberships;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl _tabControl;
		private TreeTableView _projectUserListView;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okButton;

		public ImportUsersDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hands out the field arrays themselves, so every value is null if the dialog closed
		/// without OK.
		/// </summary>
		internal void GetSelection(out Guid[] userIds, out string[] userNames, out string[][] groupMemberships)
		{
			userIds = this._userIds;
			userNames = this._userNames;
			groupMemberships = this._groupMemberships;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The model is built at load rather than in the constructor, so the user list reflects
			// the project when the dialog is shown.
			this._projectUserListView.Model = new ProjectUserListModel();
		}

		private void _okButton_Click(object sender, EventArgs e)
		{
			IUserManagement userManagement = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName) as IUserManagement;
			// All three arrays are sized to the selection count; with nothing selected, OK yields
			// three empty arrays.
			this._userIds = new Guid[this._projectUserListView.SelectedNodes.Count];
			this._userNames = new string[this._projectUserListView.SelectedNodes.Count];
			this._groupMemberships = new string[this._projectUserListView.SelectedNodes.Count][];
			for (int i = 0; i < this._projectUserListView.SelectedNodes.Count; ++i)
			{
				TreeTableViewNode viewNode = this._projectUserListView.SelectedNodes[i];
				// The cast relies on every model node being a ProjectUserNode, which
				// ProjectUserListModel guarantees.
				ProjectUserNode node = (ProjectUserNode)this._projectUserListView.GetModelNode(viewNode);
				IUser user = node.User;
				this._userIds[i] = user.Id;
				this._userNames[i] = user.Name;
				// Group memberships are looked up per user against the primary project, one call
				// per selected user.
				IGroup[] groups = userManagement.GetGroupsOfUser(
					SystemInstances.Engine.Projects.PrimaryProject.Handle,
					user.Id);
				this._groupMemberships[i] = new string[groups.Length];
				for (int j = 0; j < groups.Length; ++j)
				{
					this._groupMemberships[i][j] = groups[j].Name;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.TabPage projectUsersTabPage;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportUsersDialog));
			this._projectUserListView = new TreeTableView();
			this._tabControl = new System.Windows.Forms.TabControl();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			projectUsersTabPage = new System.Windows.Forms.TabPage();
			System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
			projectUsersTabPage.SuspendLayout();
			this._tabControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// _projectUsersTabPage
			// 
			projectUsersTabPage.Controls.Add(this._projectUserListView);
			projectUsersTabPage.Controls.Add(label2);
			projectUsersTabPage.Controls.Add(label1);
			resources.ApplyResources(projectUsersTabPage, "_projectUsersTabPage");
			projectUsersTabPage.Name = "_projectUsersTabPage";
			projectUsersTabPage.UseVisualStyleBackColor = true;
			// 
			// _projectUserListView
			// 
			this._projectUserListView.BackColor = System.Drawing.SystemColors.Window;
			this._projectUserListView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._projectUserListView.DoNotShrinkColumnsAutomatically = false;
			this._projectUserListView.GridLines = false;
			this._projectUserListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._projectUserListView.HideSelection = false;
			this._projectUserListView.ImmediateEdit = false;
			this._projectUserListView.Indent = 20;
			this._projectUserListView.KeepColumnWidthsAdjusted = true;
			resources.ApplyResources(this._projectUserListView, "_projectUserListView");
			this._projectUserListView.Model = null;
			this._projectUserListView.MultiSelect = true;
			this._projectUserListView.Name = "_projectUserListView";
			this._projectUserListView.OpenEditOnDblClk = false;
			this._projectUserListView.ReadOnly = false;
			this._projectUserListView.Scrollable = true;
			this._projectUserListView.ShowLines = false;
			this._projectUserListView.ShowPlusMinus = false;
			this._projectUserListView.ShowRootLines = false;
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _tabControl
			// 
			this._tabControl.Controls.Add(projectUsersTabPage);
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
			// ImportUsersDialog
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
			this.Name = "ImportUsersDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			projectUsersTabPage.ResumeLayout(false);
			this._tabControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}

	class ProjectUserListModel : AbstractTreeTableModel
	{
		internal ProjectUserListModel()
		{
			// Creates the single column whose cells ProjectUserNode.GetValue fills for column 0.
			base.UnderlyingModel.AddColumn(String.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox, false);
			IUserManagement userManagement = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName) as IUserManagement;
			foreach (IUser user in userManagement.GetUsers(SystemInstances.Engine.Projects.PrimaryProject.Handle))
			{
				base.UnderlyingModel.AddRootNode(new ProjectUserNode(user));
			}
			// Sorts the root nodes by user name so the list order does not depend on the order
			// GetUsers returns.
			base.UnderlyingModel.Sort(null, true, ProjectUserNodeComparer.SINGLETON);
		}
	}

	class ProjectUserNode : ITreeTableNode
	{
		/// <summary>
		/// Static, so the icon is loaded once and shared by every node.
		/// </summary>
		private static readonly Image IMAGE_USER = Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.UserSmall.ico").Handle);
		private IUser _user;

		internal ProjectUserNode(IUser user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}
			this._user = user;
		}

		internal IUser User
		{
			get
			{
				return this._user;
			}
		}

		/// <summary>
		/// Users are leaves: no children, no parent, and the child members return empty results or
		/// throw.
		/// </summary>
		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
			{
				String text;
				// Example: user name "admin" with full name "Administrator" shows "admin
				// (Administrator)"; without a full name, only "admin".
				if (!String.IsNullOrEmpty(this._user.FullName))
				{
					text = String.Format("{0} ({1})", this._user.Name, this._user.FullName);
				}
				else
				{
					text = this._user.Name;
				}
				return new IconLabelTreeTableViewCellData(ProjectUserNode.IMAGE_USER, text);
			}
			else
			{
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Editing is blocked here as well as through IsEditable returning false.
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}
	}

	class ProjectUserNodeComparer : System.Collections.IComparer
	{
		internal static readonly System.Collections.IComparer SINGLETON = new ProjectUserNodeComparer();

		public int Compare(object x, object y)
		{
			ProjectUserNode nodeX = (ProjectUserNode)x;
			ProjectUserNode nodeY = (ProjectUserNode)y;
			// Ordinal ignoring case, so "alice" sorts before "Bob" regardless of capitalisation.
			return String.Compare(nodeX.User.Name, nodeY.User.Name, StringComparison.OrdinalIgnoreCase);
		}

		public ProjectUserNodeComparer()
		{
		}
	}
}
