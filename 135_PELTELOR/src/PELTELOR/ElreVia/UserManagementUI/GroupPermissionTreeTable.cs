/*
 * Lists a project's groups, except owner groups, as a flat, read-only set of root nodes sorted by
 * name. Each node carries a GroupPermission state that outside code sets through the property, and
 * the state only chooses which of five shared icons appears next to the group name. Nodes have no
 * parent and no children.
 */
using System;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

namespace PELTELOR.ElreVia.UserManagementUI
{
	internal class GroupPermissionTreeTableModel : DefaultTreeTableModel
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupPermissionTreeTableModel"/> class.
		/// </summary>
		/// <param name="nProjectHandle">the project to get the groups from</param>
		public GroupPermissionTreeTableModel(int nProjectHandle)
		{
			AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox, false);

			// get all groups and build the tree model
			IGroup[] groups = Common.UserMgmt.GetGroups(nProjectHandle).GetAll();
			Debug.Assert(groups != null);

			foreach (IGroup group in groups)
			{
				// Owner groups are left out of the list.
				if (!group.IsOwnerGroup) {
					AddRootNode(new GroupPermissionTreeTableNode(group));
				}
			}

			// Reuses the label comparer from the actions tree, so groups appear in
			// case-insensitive ordinal order of their names.
			Sort(null, true, new MyTreeTableModelComparer());
		}

		#endregion
	}

	internal class GroupPermissionTreeTableNode : ITreeTableNode
	{
		#region Constructors / Destructor

		public GroupPermissionTreeTableNode(IGroup group)
		{
			if (group == null) throw new ArgumentNullException("group");
			_group = group;
		}

		/// <summary>
		/// Loads all five state icons once for the type; the order of loading does not matter
		/// because each icon has its own field.
		/// </summary>
		static GroupPermissionTreeTableNode()
		{
			System.Drawing.Icon icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode),
				"PELTELOR.ElreVia.UserManagementUI.Resources.GrantPermissionSmall.ico");
			IMAGE_GRANTED = Bitmap.FromHicon(icon.Handle);
			icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode),
				"PELTELOR.ElreVia.UserManagementUI.Resources.DenyPermissionSmall.ico");
			IMAGE_DENIED = Bitmap.FromHicon(icon.Handle);
			icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode),
				"PELTELOR.ElreVia.UserManagementUI.Resources.GrantPermissionBWSmall.ico");
			IMAGE_CLEARED_GRANTED = Bitmap.FromHicon(icon.Handle);
			icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode),
				"PELTELOR.ElreVia.UserManagementUI.Resources.DenyPermissionBWSmall.ico");
			IMAGE_CLEARED_DENIED = Bitmap.FromHicon(icon.Handle);
			icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode),
				"PELTELOR.ElreVia.UserManagementUI.Resources.EmptySmall.ico");
			IMAGE_NONE = Bitmap.FromHicon(icon.Handle);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Settable state only: changing it alters the icon returned on the next GetValue(0), and
		/// nothing in this class triggers a redraw.
		/// </summary>
		public GroupPermission GroupPermission
		{
			get { return _groupPermission; }
			set { _groupPermission = value; }
		}

		public IGroup Group
		{
			get { return _group; }
		}

		#endregion

		#region ITreeTableNode Members

		/// <summary>
		/// Always a leaf, so the child members below return empty or fixed results and SwapChildren
		/// does nothing.
		/// </summary>
		public bool HasChildren
		{
			get { return false; }
		}

		public int ChildCount
		{
			get { return 0; }
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0) {
				// Each state maps to its own icon, and None as well as any value not listed falls
				// back to the empty icon, always with the group name as the label.
				switch (_groupPermission) {
					case GroupPermission.Granted:
						return new IconLabelTreeTableViewCellData(IMAGE_GRANTED, _group.Name);
					case GroupPermission.Denied:
						return new IconLabelTreeTableViewCellData(IMAGE_DENIED, _group.Name);
					case GroupPermission.ClearedGranted:
						return new IconLabelTreeTableViewCellData(IMAGE_CLEARED_GRANTED, _group.Name);
					case GroupPermission.ClearedDenied:
						return new IconLabelTreeTableViewCellData(IMAGE_CLEARED_DENIED, _group.Name);
					case GroupPermission.None:
					default:
						return new IconLabelTreeTableViewCellData(IMAGE_NONE, _group.Name);
				}
			}
			else {
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2) { }

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		#endregion

		#region Instance Variables

		/// <summary>
		/// Starts as None, so nodes show the empty icon until a state is assigned.
		/// </summary>
		private GroupPermission _groupPermission = GroupPermission.None;
		private IGroup _group;
		private static readonly Image IMAGE_GRANTED;
		private static readonly Image IMAGE_DENIED;
		private static readonly Image IMAGE_CLEARED_GRANTED;
		private static readonly Image IMAGE_CLEARED_DENIED;
		private static readonly Image IMAGE_NONE;

		#endregion
	}
}
