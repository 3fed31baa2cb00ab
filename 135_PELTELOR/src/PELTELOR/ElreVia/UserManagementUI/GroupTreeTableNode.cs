/*
 * Root row for a group in the groups tree table; its Parent is null. Children are built lazily as
 * for member rows, subgroups as GroupMemberTreeTableNode then users as UserMemberTreeTableNode,
 * each pointing back to this node. Unlike member rows it exposes the group and RefillChildren, so
 * an owner can drop and rebuild the cached children after the group's membership changes.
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
	internal class GroupTreeTableNode : ITreeTableNode
	{
		#region Construction and Destruction

		public GroupTreeTableNode(IGroup group)
		{
			if (group == null)
				throw new ArgumentNullException("group");
			_group = group;
		}

		/// <summary>
		/// Loads the group icon once for the type; every instance shares the resulting Bitmap.
		/// </summary>
		static GroupTreeTableNode()
		{
			Icon GroupIcon = Engine.ResourceManager.GetIcon(typeof(UserTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.UsersAndGroupsSmall.ico");
			IMAGE_GROUP = Bitmap.FromHicon(GroupIcon.Handle);
		}

		#endregion	// Construction and Destruction

		#region Interface

		public IGroup Group
		{
			get	{ return _group; }
		}

		#endregion	// Interface
		
		#region ITreeTableNode Members

		/// <summary>
		/// True even for an empty group, so expansion is offered before any members are fetched.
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
		/// The name column pairs the group icon with the plain group name, unlike member rows,
		/// which format it into a sentence.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLIDX_NAME:
				{
					return new IconLabelTreeTableViewCellData(IMAGE_GROUP, _group.Name);
				}
				case COLIDX_DESCRIPTION:
				{
					return _group.Description;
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
		/// Swaps entries of the cached array only; a later RefillChildren restores the order given
		/// by the group.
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

		/// <summary>
		/// Null marks this node as a root-level row.
		/// </summary>
		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region Interface

		/// <summary>
		/// Clearing the cache first is what forces FillChildren to query the group again; the old
		/// child objects are replaced, so references to them no longer match GetIndex or GetChild.
		/// </summary>
		public void RefillChildren()
		{
			_childNodes = null;
			FillChildren();
		}

		public const int COLIDX_NAME = 0;
		public const int COLIDX_DESCRIPTION = 1;

		#endregion

		#region Implementation

		/// <summary>
		/// Members are fetched only when the cache is null; with 1 subgroup and 2 users the array
		/// holds the group row at 0 and user rows at 1 and 2.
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
		/// <summary>
		/// Null until first filled and again briefly inside RefillChildren.
		/// </summary>
		private ITreeTableNode[] _childNodes;
		private static readonly Image IMAGE_GROUP;

		#endregion
	}
}
