/*
 * Root row for a user in the users tree table; its Parent is null. Its children are the groups
 * that contain the user, looked up through Common.UserMgmt.GetGroupsOfUser with the stored project
 * handle and wrapped as UserMembershipTreeTableNode rows. The list is fetched lazily on first need
 * and cached, and RefillChildren drops and rebuilds it when memberships change. Its columns show
 * login name with an active or inactive icon, full name and description.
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
	internal class UserTreeTableNode : ITreeTableNode
	{
		#region Construction and Destruction

		/// <summary>
		/// The project handle is kept because group membership is looked up per project when
		/// children are filled.
		/// </summary>
		public UserTreeTableNode(int nProjectHandle, IUser user)
		{
			if (user == null)
				throw new ArgumentNullException("user");
			_nProjectHandle = nProjectHandle;
			_user = user;
		}

		/// <summary>
		/// Loads both user icons once for the type and shares the Bitmaps across instances.
		/// </summary>
		static UserTreeTableNode()
		{
			Icon UserIcon = Engine.ResourceManager.GetIcon(typeof(UserTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.UserSmall.ico");
			Icon UserInactiveIcon = Engine.ResourceManager.GetIcon(typeof(UserTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.UserInactiveSmall.ico");
			IMAGE_ACTIVE_USER = Bitmap.FromHicon(UserIcon.Handle);
			IMAGE_INACTIVE_USER = Bitmap.FromHicon(UserInactiveIcon.Handle);
		}

		#endregion	// Construction and Destruction

		#region Interface

		public IUser User
		{
			get	{ return _user; }
		}

		#endregion	// Interface

		#region ITreeTableNode Members

		public bool HasChildren
		{
			get
			{
				// True even for a user in no groups; ChildCount then returns 0 after filling.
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
		/// The icon is chosen from Active at each call, so a change to the user shows on the next
		/// redraw.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLIDX_LOGIN_NAME:
				{
					return new IconLabelTreeTableViewCellData(_user.Active ? IMAGE_ACTIVE_USER : IMAGE_INACTIVE_USER, _user.Name);
				}
				case COLIDX_FULL_NAME:
				{
					return _user.FullName;
				}
				case COLIDX_DESCRIPTION:
				{
					return _user.Description;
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
				return null;
			}
		}

		#endregion

		#region Interface

		/// <summary>
		/// Setting the cache to null first makes FillChildren fetch the user's groups again; new
		/// row objects replace the old ones.
		/// </summary>
		public void RefillChildren()
		{
			_childNodes = null;
			FillChildren();
		}

		public const int COLIDX_LOGIN_NAME = 0;
		public const int COLIDX_FULL_NAME = 1;
		public const int COLIDX_DESCRIPTION = 2;

		#endregion

		#region Implementation

		/// <summary>
		/// Runs the lookup only while the cache is null, so repeated ChildCount or GetChild calls
		/// cost one query.
		/// </summary>
		private void FillChildren()
		{
			if (_childNodes == null)
			{
				IGroup[] groups = Common.UserMgmt.GetGroupsOfUser(_nProjectHandle, _user.Id);
				Debug.Assert(groups != null);
				// The array's runtime type is UserMembershipTreeTableNode[], so only that row type
				// can be stored in it; swaps within it still work.
				_childNodes = new UserMembershipTreeTableNode[groups.Length];
				for (int nIndex = 0; nIndex < groups.Length; nIndex++)
					_childNodes[nIndex] = new UserMembershipTreeTableNode(this, groups[nIndex]);
			}
		}

		private int _nProjectHandle;
		private IUser _user;
		private ITreeTableNode[] _childNodes;
		private static readonly Image IMAGE_ACTIVE_USER;
		private static readonly Image IMAGE_INACTIVE_USER;

		#endregion
	}
}
