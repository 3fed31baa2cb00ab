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
	/// Root nodes are the project's groups. Each expands to its member groups first, then its
	/// member users.
	/// </summary>
	internal class GroupsTreeTableModel : DefaultTreeTableModel
	{
		#region Construction and Destruction

		public GroupsTreeTableModel()
		{
			// Add columns.
			AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "Name"), HorizontalAlignment.Left,
					  IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "Description"), HorizontalAlignment.Left,
					  LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}

		#endregion	// Construction and Destruction

		#region Interface

		/// <summary>
		/// Only group events are subscribed, so a group's member list is rebuilt only when a group
		/// event arrives.
		/// </summary>
		public void Initialize(int nProjectHandle)
		{
			// Store project handle.
			_nProjectHandle = nProjectHandle;
			// Listen to changes of the groups.
			Common.UserMgmt.GetGroups(_nProjectHandle).Added += OnGroupAdded;
			Common.UserMgmt.GetGroups(_nProjectHandle).Changed += OnGroupChanged;
			Common.UserMgmt.GetGroups(_nProjectHandle).Removed += OnGroupRemoved;
			// Add all groups as root nodes in the table model.
			IGroup[] groups = Common.UserMgmt.GetGroups(_nProjectHandle).GetAll();
			Debug.Assert(groups != null);
			foreach (IGroup group in groups)
				AddGroup(group.Id);
		}

		public void Shutdown()
		{
			// Stop listening to changes of the groups.
			Common.UserMgmt.GetGroups(_nProjectHandle).Added -= OnGroupAdded;
			Common.UserMgmt.GetGroups(_nProjectHandle).Changed -= OnGroupChanged;
			Common.UserMgmt.GetGroups(_nProjectHandle).Removed -= OnGroupRemoved;
		}

		public GroupTreeTableNode GetNode(Guid groupId)
		{
			// Returns null for an id with no node.
			return (GroupTreeTableNode) _idToNode[groupId];
		}

		#endregion	// Interface

		#region Implementation

		private void AddGroup(Guid groupId)
		{
			IGroup group = Common.UserMgmt.GetGroups(_nProjectHandle)[groupId];
			// An id that no longer resolves to a group adds nothing.
			if (group != null)
			{
				GroupTreeTableNode node = new GroupTreeTableNode(group);
				// Throws ArgumentException if a node for this id already exists.
				_idToNode.Add(groupId, node);
				AddRootNode(node);
			}
		}

		private void ChangeGroup(Guid groupId)
		{
			GroupTreeTableNode node = GetNode(groupId);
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

		private void RemoveGroup(Guid groupId)
		{
			GroupTreeTableNode node = GetNode(groupId);
			if (node != null)
			{
				_idToNode.Remove(groupId);
				RemoveRootNode(node);
			}
		}

		private void OnGroupAdded(object sender, GroupEventArgs e)
		{
			AddGroup(e.GroupId);
		}

		private void OnGroupChanged(object sender, GroupEventArgs e)
		{
			// Only the root node registered under this id is rebuilt.
			ChangeGroup(e.GroupId);
		}

		private void OnGroupRemoved(object sender, GroupEventArgs e)
		{
			RemoveGroup(e.GroupId);
		}

		private int _nProjectHandle;
		private Hashtable _idToNode = new Hashtable();

		#endregion	// Implementation
	}
}
