/*
 * Supplies the flat, single-column list behind the import groups dialog. ProjectGroupListModel
 * asks user management for the primary project's groups and wraps each one in a ProjectGroupNode
 * root. It then sorts the roots by name with ProjectGroupNodeComparer. Each node is a read-only
 * leaf that shows a group icon and the group name in column 0.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Tree table view model for project group list view.
	/// </summary>
	internal class ProjectGroupListModel : AbstractTreeTableModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectGroupListModel"/> class.
		/// </summary>
		internal ProjectGroupListModel()
		{
			// One column with an empty header; the node's GetValue supplies the icon-and-label
			// cell for it.
			this.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			IUserManagement userManagement = (IUserManagement)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName);

			foreach (IGroup group in userManagement.GetGroups(SystemInstances.Engine.Projects.PrimaryProject.Handle))
			{
				this.UnderlyingModel.AddRootNode(new ProjectGroupNode(group));
			}

			// Sorted once, after every group has been added as a root node.
			this.UnderlyingModel.Sort(null, true, ProjectGroupNodeComparer.SINGLETON);
		}
	}

	/// <summary>
	/// Tree table view node for project group list view.
	/// </summary>
	internal class ProjectGroupNode : ITreeTableNode
	{
		private IGroup _group;

		/// <summary>
		/// Static, so the icon is loaded and converted to a bitmap once and shared by every node.
		/// </summary>
		private static readonly Image IMAGE_GROUP = Bitmap.FromHicon(
			SystemInstances.Engine.ResourceManager.GetIcon(
				typeof(ProjectGroupNode),
				"PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.GroupSmall.ico").Handle);

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectGroupNode"/> class.
		/// </summary>
		/// <param name="group">The represented group</param>
		/// <exception cref="System.ArgumentNullException">Throws, if group parameter is <c>null</c>.</exception>
		internal ProjectGroupNode(IGroup group)
		{
			// Rejecting null here lets GetValue and the comparer read _group.Name without a check.
			if (group == null)
			{
				throw new ArgumentNullException("group");
			}

			_group = group;
		}

		internal IGroup Group
		{
			get
			{
				return _group;
			}
		}

		#region ITreeTableNode Members

		/// <summary>
		/// Nodes are leaves with no parent: GetChild and SwapChildren throw for any index, and
		/// GetIndex returns -1.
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

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "PELTELOR.ElreVia.Controls.Controls.IconLabelTreeTableViewCellData.#ctor(System.Drawing.Image,System.Object)", Justification = "The cell data are not to display.")]
		public object GetValue(int nColumnIndex)
		{
			// Column 0 is the only column the model defines; any other index throws.
			if (nColumnIndex == 0)
			{
				return new IconLabelTreeTableViewCellData(IMAGE_GROUP, _group.Name);
			}

			throw new ArgumentOutOfRangeException("nColumnIndex");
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

		/// <summary>
		/// Edits are refused here, matching IsEditable, which returns false for every column.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion
	}

	/// <summary>
	/// Tree table view node comparer.
	/// </summary>
	internal class ProjectGroupNodeComparer : IComparer
	{
		/// <summary>
		/// The comparer holds no state, so one shared instance serves every sort.
		/// </summary>
		internal static readonly IComparer SINGLETON = new ProjectGroupNodeComparer();

		#region IComparer Members

		public int Compare(object x, object y)
		{
			ProjectGroupNode nX = (ProjectGroupNode)x;
			ProjectGroupNode nY = (ProjectGroupNode)y;

			// Ordinal comparison that ignores case: "alpha" sorts before "Beta", although a
			// case-sensitive ordinal comparison would put "Beta" first ('B' is 66, 'a' is 97).
			// "admin" and "Admin" compare equal.
			return string.Compare(nX.Group.Name, nY.Group.Name, StringComparison.OrdinalIgnoreCase);
		}

		#endregion
	}
}
