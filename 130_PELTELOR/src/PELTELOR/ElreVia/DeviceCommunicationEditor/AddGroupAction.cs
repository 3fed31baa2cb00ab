using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

using PELTELOR.ElreVia.DeviceCommunicationEditor;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Undoable adding of one group with its user and group members; Merge is always false, so each
	/// add stays a separate undo step.
	/// </summary>
	internal class AddGroupAction : IUndoableAction2
	{
		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
		private RightsManagementPage _rightsMgmtPage;
		private IDeviceUserManagement _userMgmt;
		

		//Die Wertänderung kann zurückgenommen werden, dazu müssen folgende Parameter bekannt sein
		private string _stGroupName;
		private string[] _astUserMembers;
		private string[] _astGroupMembers;

		public AddGroupAction(GroupListModel groupListModel, UserListModel userListModel, RightsManagementPage rightsMgmtPage, IDeviceUserManagement userMgmt, string stGroupName, string[] astUserMembers, string[] astGroupMembers)
		{
			_groupListModel = groupListModel;
			_userListModel = userListModel;
			_rightsMgmtPage = rightsMgmtPage;
			_userMgmt = userMgmt;
			_stGroupName = stGroupName;
			_astUserMembers = astUserMembers;
			_astGroupMembers = astGroupMembers;
		}

		public bool CheckUndo()
		{
			return true;
		}

		public bool CheckRedo()
		{
			return true;
		}

		public string Description
		{
			get { return Strings.AddGroupActionDescription; }
		}

		public object Undo()
		{
			//Die Gruppe wieder entfernen
			_userMgmt.GroupList.Remove(_stGroupName);
			
			//Das entfernte TreeTableNode holen
			GroupNode groupNode = _groupListModel.GetNode(_stGroupName);
			if(groupNode != null)
			{
				//Das hinzugefügte GroupNode wieder entfernen, das löst Änderungsevent aus
				_groupListModel.RemoveNode(groupNode);				
			}

			//Alle UserNodes holen, die Mitglied in der entfernten Gruppe waren, weiterhin UserNode auf aktuellen Stand bringen
			UserNode userNode;
			// The group must already be gone from GroupList, because ModifyNode rebuilds each
			// user's children from it and so drops the removed group.
			foreach(string stUserMember in _astUserMembers)
			{
				userNode = _userListModel.GetNode(stUserMember);
				_userListModel.ModifyNode(userNode, true);
			}

			_rightsMgmtPage.InvalidateGroups();
			
			// Both Undo and Redo return the group's name.
			return _stGroupName;
		}

		public object Redo()
		{
			//Die gleichen UserGroup-Objekte, wie in der Methode UserGroupListPage.GetDeviceUsers oder UserGroupListPage.GetDeviceGroups, aufbauen
			IDeviceGroup newGroup = _userMgmt.GroupList.Add(_stGroupName);
			// Members are set before AddNode, because AddNode builds the node's children from
			// these lists.
			foreach (string stUserMember in _astUserMembers)
				newGroup.UserMembers.Add(stUserMember);
			foreach (string stGroupMember in _astGroupMembers)
				newGroup.GroupMembers.Add(stGroupMember);
		
			//Die entfernte Gruppe wieder hinzufügen, das löst Änderungsevent aus
			_groupListModel.AddNode(newGroup);

			//Alle UserNodes holen, die Mitglied in der hinzugefügten Gruppe waren, weiterhin UserNode auf aktuellen Stand bringen
			UserNode userNode;
			// Each member user is rebuilt so its subtree shows membership in the new group.
			foreach(string stUserMember in _astUserMembers)
			{
				userNode = _userListModel.GetNode(stUserMember);
				_userListModel.ModifyNode(userNode, true);
			}
			
			_rightsMgmtPage.InvalidateGroups();

			return _stGroupName;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}
	}
}
