/*
 * Leaf row for a user that belongs to a group, shown beneath a group row. It never has children:
 * the count is 0, GetIndex reports -1, GetChild throws and swapping does nothing. The name column
 * chooses the active or inactive icon from the user's Active flag on each call, so a redraw shows
 * the user's state at that moment.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.UserManagementUI
{
	internal class UserMemberTreeTableNode : ITreeTableNode
	{
		#region Construction and Destruction

		public UserMemberTreeTableNode(ITreeTableNode parentNode, IUser user)
		{
			if (user == null)
				throw new ArgumentNullException("user");
			_parentNode = parentNode;
			_user = user;
		}

		/// <summary>
		/// Both icons are loaded once for the type and converted to Bitmaps shared by all
		/// instances.
		/// </summary>
		static UserMemberTreeTableNode()
		{
			Icon UserIcon = Engine.ResourceManager.GetIcon(typeof(UserTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.UserSmall.ico");
			Icon UserInactiveIcon = Engine.ResourceManager.GetIcon(typeof(UserTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.UserInactiveSmall.ico");
			IMAGE_ACTIVE_USER = Bitmap.FromHicon(UserIcon.Handle);
			IMAGE_INACTIVE_USER = Bitmap.FromHicon(UserInactiveIcon.Handle);
		}

		#endregion	// Construction and Destruction

		#region ITreeTableNode Members

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// The name column formats the user name into the localized HasUserMember text; the
		/// description column is always empty; other indices throw.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLIDX_NAME:
				{
					return new IconLabelTreeTableViewCellData(_user.Active ? IMAGE_ACTIVE_USER : IMAGE_INACTIVE_USER, string.Format(Engine.ResourceManager.GetString(typeof(Strings), "HasUserMember"), _user.Name));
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

		/// <summary>
		/// Matches the not-found result of Array.IndexOf used by nodes that do have children.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			// Indicate no children at all.
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// Nothing to do here.
		}

		/// <summary>
		/// Any index is out of range because ChildCount is always 0.
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			// No children at all.
			throw new ArgumentOutOfRangeException("nIndex");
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

		private IUser _user;
		/// <summary>
		/// Set at construction and never changed; may be null, since only the user is checked.
		/// </summary>
		private ITreeTableNode _parentNode;
		private static readonly Image IMAGE_ACTIVE_USER;
		private static readonly Image IMAGE_INACTIVE_USER;

		#endregion
	}
}
