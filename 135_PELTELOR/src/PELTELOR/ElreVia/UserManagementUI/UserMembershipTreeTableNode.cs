/*
 * Leaf row under a user row naming one group the user belongs to. It has three columns so it lines
 * up with the user row's login name, full name and description columns; only the first carries
 * content, with the group name formatted into the localized IsMemberOf text. It never has children
 * and cannot be edited.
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
	internal class UserMembershipTreeTableNode : ITreeTableNode
	{
		#region Construction and Destruction

		public UserMembershipTreeTableNode(ITreeTableNode parentNode, IGroup group)
		{
			if (group == null)
				throw new ArgumentNullException("group");
			_parentNode = parentNode;
			_group = group;
		}

		static UserMembershipTreeTableNode()
		{
			// Loaded once per type and shared by all instances.
			Icon GroupIcon = Engine.ResourceManager.GetIcon(typeof(UserTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.UsersAndGroupsSmall.ico");
			IMAGE_GROUP = Bitmap.FromHicon(GroupIcon.Handle);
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

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLIDX_NAME:
				{
					return new IconLabelTreeTableViewCellData(IMAGE_GROUP, string.Format(Engine.ResourceManager.GetString(typeof(Strings), "IsMemberOf"), _group.Name));
				}
				// Columns 1 and 2 both yield an empty string, leaving the full name and
				// description cells of this row blank.
				case COLIDX_EMPTY:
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
		/// Mirrors the not-found value of Array.IndexOf, as this row has no children.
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
		/// Every index throws because the row reports zero children.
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
		/// <summary>
		/// Index 1 sits under the user row's full name column.
		/// </summary>
		public const int COLIDX_EMPTY = 1;
		public const int COLIDX_DESCRIPTION = 2;

		private IGroup _group;
		private ITreeTableNode _parentNode;
		private static readonly Image IMAGE_GROUP;

		#endregion
	}
}
