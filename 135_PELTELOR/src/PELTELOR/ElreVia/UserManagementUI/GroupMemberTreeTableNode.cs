/*
 * Represents a group that is itself a member of another group, shown as a child row in the groups
 * tree table. Its children are built lazily on the first query that needs them: FillChildren asks
 * the group for its subgroup and user members and wraps them as GroupMemberTreeTableNode and
 * UserMemberTreeTableNode rows, subgroups first. Once built, the child array is cached for the
 * life of the node, since this class offers no way to rebuild it. Nested groups are therefore only
 * expanded as deep as the view actually asks.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.UserManagementUI
{
	internal class GroupMemberTreeTableNode : ITreeTableNode
	{
		#region Construction and Destruction

		public GroupMemberTreeTableNode(ITreeTableNode parentNode, IGroup group)
		{
			if (group == null)
				throw new ArgumentNullException("group");
			_parentNode = parentNode;
			_group = group;
		}

		/// <summary>
		/// Runs once per type before first use, loading the group icon and converting it to a
		/// Bitmap shared by every instance.
		/// </summary>
		static GroupMemberTreeTableNode()
		{
			Icon GroupIcon = Engine.ResourceManager.GetIcon(typeof(UserTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.UsersAndGroupsSmall.ico");
			IMAGE_GROUP = Bitmap.FromHicon(GroupIcon.Handle);
		}

		#endregion	// Construction and Destruction

		#region ITreeTableNode Members

		/// <summary>
		/// Always true, even for a group with no members, so the view can offer expansion without
		/// filling children; ChildCount may then turn out to be 0.
		/// </summary>
		public bool HasChildren
		{
			get
			{
				return true;
			}
		}

		public int ChildCount
		{
			get
			{
				FillChildren();
				Debug.Assert(_childNodes != null);
				return _childNodes.Length;
			}
		}

		/// <summary>
		/// The name column formats the group name into the localized HasGroupMember text next to
		/// the group icon; the description column is always empty, and any other index throws.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLIDX_NAME:
				{
					return new IconLabelTreeTableViewCellData(IMAGE_GROUP, string.Format(Engine.ResourceManager.GetString(typeof(Strings), "HasGroupMember"), _group.Name));
				}
				case COLIDX_DESCRIPTION:
				{
					return string.Empty;
				}
				default:
				{
					throw new ArgumentOutOfRangeException("nColumnIndex");
				}
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public int GetIndex(ITreeTableNode node)
		{
			FillChildren();
			Debug.Assert(_childNodes != null);
			return System.Array.IndexOf(_childNodes, node);
		}

		/// <summary>
		/// Reorders only the cached array; the group's own membership is untouched. Indices outside
		/// the array throw from the array access.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			FillChildren();
			Debug.Assert(_childNodes != null);
			ITreeTableNode node = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = node;
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			FillChildren();
			Debug.Assert(_childNodes != null);
			return _childNodes[nIndex];
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return _parentNode;
			}
		}

		#endregion

		#region Implementation

		public const int COLIDX_NAME = 0;
		public const int COLIDX_DESCRIPTION = 1;

		/// <summary>
		/// Example: 2 subgroups and 3 users give an array of 5, with groups at indices 0 and 1 and
		/// users at 2 to 4 (subgroups.Length + nIndex).
		/// </summary>
		private void FillChildren()
		{
			if (_childNodes == null)
			{
				IGroup[] subgroups = _group.GetAllGroupMembers();
				IUser[] users = _group.GetAllUserMembers(false);
				Debug.Assert(subgroups != null);
				Debug.Assert(users != null);
				_childNodes = new ITreeTableNode[subgroups.Length + users.Length];
				for (int nIndex = 0; nIndex < subgroups.Length; nIndex++)
					_childNodes[nIndex] = new GroupMemberTreeTableNode(this, subgroups[nIndex]);
				for (int nIndex = 0; nIndex < users.Length; nIndex++)
					_childNodes[subgroups.Length + nIndex] = new UserMemberTreeTableNode(this, users[nIndex]);
			}
		}

		private IGroup _group;
		private ITreeTableNode _parentNode;
		/// <summary>
		/// Null means not yet filled, which differs from an empty array for a group with no
		/// members.
		/// </summary>
		private ITreeTableNode[] _childNodes;
		private static readonly Image IMAGE_GROUP;

		#endregion
	}
}
