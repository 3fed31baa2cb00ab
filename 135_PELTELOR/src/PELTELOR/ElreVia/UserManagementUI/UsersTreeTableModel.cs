using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// Root nodes are the project's users, one per user, each expanding to the groups that user
	/// belongs to. The model follows the user management through events between Initialize and
	/// Shutdown.
	/// </summary>
	internal class UsersTreeTableModel : DefaultTreeTableModel
	{
		#region Construction and Destruction

		public UsersTreeTableModel()
		{
			// Add columns.
			AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "Name"), HorizontalAlignment.Left,
					  IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "FullName"), HorizontalAlignment.Left,
					  LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "Description"), HorizontalAlignment.Left,
					  LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}

		#endregion	// Construction and Destruction

		#region Interface

		/// <summary>
		/// Call once per instance. A second call subscribes every handler again, and AddUser would
		/// then throw because Hashtable.Add rejects ids already stored.
		/// </summary>
		public void Initialize(int nProjectHandle)
		{
			// Store project handle.
			_nProjectHandle = nProjectHandle;
			// Listen to changes of the users and groups.
			Common.UserMgmt.GetUsers(_nProjectHandle).Added += OnUserAdded;
			Common.UserMgmt.GetUsers(_nProjectHandle).Changed += OnUserChanged;
			Common.UserMgmt.GetUsers(_nProjectHandle).Removed += OnUserRemoved;
			// Any group change can alter which groups a user is in, so group changes are watched
			// here as well.
			Common.UserMgmt.GetGroups(_nProjectHandle).Changed += OnGroupChanged;
			// Add all users as root nodes in the table model.
			IUser[] users = Common.UserMgmt.GetUsers(_nProjectHandle).GetAll();
			Debug.Assert(users != null);
			foreach (IUser user in users)
				AddUser(user.Id);
		}

		/// <summary>
		/// Uses the handle stored by Initialize, so the handlers are detached from the same
		/// collections they were attached to.
		/// </summary>
		public void Shutdown()
		{
			// Stop listening to changes of the users and groups.
			Common.UserMgmt.GetUsers(_nProjectHandle).Added -= OnUserAdded;
			Common.UserMgmt.GetUsers(_nProjectHandle).Changed -= OnUserChanged;
			Common.UserMgmt.GetUsers(_nProjectHandle).Removed -= OnUserRemoved;
			Common.UserMgmt.GetGroups(_nProjectHandle).Changed -= OnGroupChanged;
		}

		public UserTreeTableNode GetNode(Guid userId)
		{
			// Returns null for an id with no node, because the Hashtable indexer yields null for a
			// missing key.
			return (UserTreeTableNode) _idToNode[userId];
		}

		#endregion	// Interface

		#region Implementation

		private void AddUser(Guid userId)
		{
			IUser user = Common.UserMgmt.GetUsers(_nProjectHandle)[userId];
			// An id that no longer resolves to a user adds nothing.
			if (user != null)
			{
				UserTreeTableNode node = new UserTreeTableNode(_nProjectHandle, user);
				_idToNode.Add(userId, node);
				AddRootNode(node);
			}
		}

		private void ChangeUser(Guid userId)
		{
			UserTreeTableNode node = GetNode(userId);
			if (node != null)
			{
				// First notify that node is about to change (so e.g. the tree table control can collapse branch
				// in order to avoid unpredictable behavior when suddenly the structure of the table changes).
				int nIndex = Sentinel.GetIndex(node);
				RaiseStructureChanged(new TreeTableModelEventArgs(null, nIndex, node));
				// Now refill the children (still assuming that the node was expanded so that children need
				// to be filled after the structure really changed).
				node.RefillChildren();
			}
		}

		private void RemoveUser(Guid userId)
		{
			UserTreeTableNode node = GetNode(userId);
			if (node != null)
			{
				// Dropping the map entry keeps GetNode from returning a node that is no longer
				// shown.
				_idToNode.Remove(userId);
				RemoveRootNode(node);
			}
		}

		private void OnUserAdded(object sender, UserEventArgs e)
		{
			AddUser(e.UserId);
		}

		private void OnUserChanged(object sender, UserEventArgs e)
		{
			ChangeUser(e.UserId);
		}

		private void OnUserRemoved(object sender, UserEventArgs e)
		{
			RemoveUser(e.UserId);
		}

		private void OnGroupChanged(object sender, GroupEventArgs e)
		{
			// Refill groups of users.
			// Simply iterate over user nodes as they are updated for sure.
			for (int nRootIndex = 0; nRootIndex < this.Sentinel.ChildCount; nRootIndex++)
			{
				UserTreeTableNode node = this.Sentinel.GetChild(nRootIndex) as UserTreeTableNode;
				// Root children that are not user nodes are skipped.
				if (node != null)
				{
					ChangeUser(node.User.Id);
				}	// if
			}	// for
		}

		private int _nProjectHandle;
		/// <summary>
		/// Maps each user id to its UserTreeTableNode, holding exactly the nodes added as roots.
		/// </summary>
		private Hashtable _idToNode = new Hashtable();

		#endregion	// Implementation
	}
}
