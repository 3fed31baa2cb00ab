/*
 * Undoable edits to a device's users and groups, each an IUndoableAction2 that changes the
 * IDeviceUserManagement model and then updates the user list model, the group list model and,
 * where it holds one, the rights page. Redo carries out the edit, including the first time, and
 * several actions record what Undo needs only while Redo runs, so Undo must not be called before
 * Redo. Later Redo calls replay stored results instead of asking the user or the device again.
 * Every action reports that it can undo and redo, and none merges with another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Deletes one group by name; Redo copies the group's members before removing it, so Undo can
	/// rebuild the group with the same name and members.
	/// </summary>
	class DeleteGroupAction : IUndoableAction2
	{
		#region Members

		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
		private RightsManagementPage _rightsMgmtPage;
		private IDeviceUserManagement _userMgmt;
		private string _stGroupName;
		/// <summary>
		/// Null until the first Redo; Undo iterates both arrays, so it throws if it runs before
		/// Redo.
		/// </summary>
		private string[] _astUserMembers;
		private string[] _astGroupMembers;

		#endregion

		#region Ctor

		public DeleteGroupAction( GroupListModel groupListModel, UserListModel userListModel, RightsManagementPage rightsMgmtPage, IDeviceUserManagement userMgmt, string stGroupName )
		{
			_groupListModel = groupListModel;
			_userListModel = userListModel;
			_rightsMgmtPage = rightsMgmtPage;
			_userMgmt = userMgmt;
			_stGroupName = stGroupName;
		}

		#endregion
		
		#region IUndoableAction2 Members

		public bool CheckUndo()
		{
			return true;
		}

		public bool CheckRedo()
		{
			return true;
		}

		#endregion
		
		#region IUndoableAction Members

		public string Description
		{
			get { return Strings.RemoveGroupActionDescription; }
		}

		public object Undo()
		{
			// The group is recreated under its old name and its members are re-added in the order
			// Redo recorded them.
			IDeviceGroup newGroup = _userMgmt.GroupList.Add(_stGroupName);
			foreach (string stUserName in _astUserMembers)
				newGroup.UserMembers.Add(stUserName);
			foreach (string stGrpName in _astGroupMembers)
				newGroup.GroupMembers.Add(stGrpName);
			_groupListModel.AddNode(newGroup);
			
			UserNode userNode;
			// Only users that still have a node in the user list model are refreshed; names with
			// no node are skipped.
			foreach (string stUserName in _astUserMembers)
			{
				userNode = _userListModel.GetNode(stUserName);
				if (userNode != null)
				{
					_userListModel.ModifyNode(userNode, true);
				}
			}
			
			_rightsMgmtPage.InvalidateGroups();

			return _stGroupName;
		}
		
		public object Redo()
		{
			// The node is not null-checked, so the group must still be listed when Redo runs.
			GroupNode groupNode = _groupListModel.GetNode(_stGroupName);

			_astGroupMembers = new string[groupNode.Group.GroupMembers.Count];
			groupNode.Group.GroupMembers.CopyTo(_astGroupMembers, 0);

			_astUserMembers = new string[groupNode.Group.UserMembers.Count];
			groupNode.Group.UserMembers.CopyTo(_astUserMembers, 0);

			_userMgmt.GroupList.Remove(_stGroupName);
			_groupListModel.RemoveNode(groupNode);
			
			// The user list is rebuilt in full rather than per user, because the deleted group can
			// appear on any user's row.
			_userListModel.Refill();

			_rightsMgmtPage.InvalidateGroups();

			return _stGroupName;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Changes a group's name and its user and group members; the old values are copied from the
	/// node when the action is constructed, and the new ones are kept as passed.
	/// </summary>
	class EditGroupAction : IUndoableAction2
	{
		#region Members

		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
		private RightsManagementPage _rightsMgmtPage;
		private string _stGroupNameNew;
		private string[] _astUserMembersNew;
		private string[] _astGroupMembersNew;
		private string _stGroupNameOld;
		private string[] _astUserMembersOld;
		private string[] _astGroupMembersOld;
		
		#endregion

		#region Ctor

		public EditGroupAction(GroupNode groupNode, GroupListModel groupListModel,UserListModel userListModel,RightsManagementPage rightsMgmtPage, string stGroupName, string[] astUserMembers, string[] astGroupMembers)
		{
			_groupListModel = groupListModel;
			_userListModel = userListModel;
			_rightsMgmtPage = rightsMgmtPage;
			
			// These copies are taken here, so the action must be built before the group is
			// changed.
			_stGroupNameOld = groupNode.Group.Name;
			_astGroupMembersOld = new string[groupNode.Group.GroupMembers.Count];
			groupNode.Group.GroupMembers.CopyTo(_astGroupMembersOld, 0);
			_astUserMembersOld = new string[groupNode.Group.UserMembers.Count];
			groupNode.Group.UserMembers.CopyTo(_astUserMembersOld, 0);
			
			_stGroupNameNew = stGroupName;
			_astGroupMembersNew = astGroupMembers;
			_astUserMembersNew = astUserMembers;
		}

		#endregion
		
		#region IUndoableAction2 Members

		public bool CheckUndo()
		{
			return true;
		}

		public bool CheckRedo()
		{
			return true;
		}

		#endregion
		
		#region IUndoableAction Members

		public string Description
		{
			get { return Strings.EditGroupActionDescription; }
		}

		public object Undo()
		{
			// Undo finds the node by the new name and Redo by the old one, because the group
			// carries the other name when each runs.
			GroupNode node = _groupListModel.GetNode(_stGroupNameNew);

			if (node.Group.Name != _stGroupNameOld)
				node.Group.Name = _stGroupNameOld;

			List<string> lstOldUsers = new List<string>();
			lstOldUsers.AddRange(_astUserMembersOld);
			// The loop walks backwards so RemoveAt does not shift entries not yet visited. For
			// example, current [a,b,c] with old [a,c] checks c, then removes b, then keeps a.
			for (int i = node.Group.UserMembers.Count - 1; i >= 0; i--)
			{
				if (!lstOldUsers.Contains(node.Group.UserMembers[i]))
					node.Group.UserMembers.RemoveAt(i);
			}
			// Old members that are missing are appended, so members that survive keep their order
			// and restored ones go to the end.
			foreach (string stUser in lstOldUsers)
			{
				if (!node.Group.UserMembers.Contains(stUser))
					node.Group.UserMembers.Add(stUser);
			}
			List<string> lstOldGrps = new List<string>();
			lstOldGrps.AddRange(_astGroupMembersOld);
			for (int i = node.Group.GroupMembers.Count - 1; i >= 0; i--)
			{
				if (!lstOldGrps.Contains(node.Group.GroupMembers[i]))
					node.Group.GroupMembers.RemoveAt(i);
			}
			foreach (string stGrp in lstOldGrps)
			{
				if (!node.Group.GroupMembers.Contains(stGrp))
					node.Group.GroupMembers.Add(stGrp);
			}
			// The group node is refreshed, and the user list is rebuilt because memberships shown
			// per user may have changed.
			_groupListModel.ModifyNode(node, true);

			_userListModel.Refill();
			_rightsMgmtPage.InvalidateGroups();
			
			return _stGroupNameOld;
		}

		public object Redo()
		{
			GroupNode node = _groupListModel.GetNode(_stGroupNameOld);

			if (node.Group.Name != _stGroupNameNew)
				node.Group.Name = _stGroupNameNew;
			
			List<string> lstNewUsers = new List<string>();
			lstNewUsers.AddRange(_astUserMembersNew);
			// Same two-pass reconciliation as Undo: drop members absent from the new set, then
			// append the missing ones.
			for (int i = node.Group.UserMembers.Count - 1; i >= 0; i--)
			{
				if (!lstNewUsers.Contains(node.Group.UserMembers[i]))
					node.Group.UserMembers.RemoveAt(i);
			}
			foreach (string stUser in lstNewUsers)
			{
				if (!node.Group.UserMembers.Contains(stUser))
					node.Group.UserMembers.Add(stUser);
			}
			List<string> lstNewGrps = new List<string>();
			lstNewGrps.AddRange(_astGroupMembersNew);
			for (int i = node.Group.GroupMembers.Count - 1; i >= 0; i--)
			{
				if (!lstNewGrps.Contains(node.Group.GroupMembers[i]))
					node.Group.GroupMembers.RemoveAt(i);
			}
			foreach (string stGrp in lstNewGrps)
			{
				if (!node.Group.GroupMembers.Contains(stGrp))
					node.Group.GroupMembers.Add(stGrp);
			}
			_groupListModel.ModifyNode(node, true);

			_userListModel.Refill();
			_rightsMgmtPage.InvalidateGroups();
			
			return _stGroupNameNew;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Adds one user with a password; Redo also puts the user into the "Everyone" group if that
	/// group exists, and Undo removes the user from the model and the list.
	/// </summary>
	class AddUserAction : IUndoableAction2
	{
		#region Members

		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
		private IDeviceUserManagement _userMgmt;

		private string _stUserName;
		private string _stPassword;

		#endregion

		#region Ctor

		public AddUserAction(GroupListModel groupListModel, UserListModel userListModel,IDeviceUserManagement userMgmt, string stUserName, string stPassword)
		{
			_groupListModel = groupListModel;
			_userListModel = userListModel;
			
			_userMgmt = userMgmt;

			_stUserName = stUserName;
			_stPassword = stPassword;
		}

		#endregion

		#region IUndoableAction2 Members

		public bool CheckUndo()
		{
			return true;
		}

		public bool CheckRedo()
		{
			return true;
		}

		#endregion

		#region IUndoableAction Members

		public string Description
		{
			get { return Strings.AddUserActionDescription; }
		}

		public object Undo()
		{
			_userMgmt.UserList.Remove(_stUserName);
			UserNode node = _userListModel.GetNode(_stUserName);
			// A user with no node is still removed from the model; only the view update is
			// skipped.
			if (node != null)
				_userListModel.RemoveNode(node);
			_groupListModel.Refill();
			return _stUserName;
		}

		public object Redo()
		{
			IDeviceUser user = _userMgmt.UserList.Add(_stUserName);
			// A null password is stored as an empty one.
			user.SetPassword(_stPassword != null ? _stPassword : string.Empty);
			// The group is looked up by that exact name; if it is absent, no membership is added,
			// and the group list is refilled only when a membership was actually added.
			IDeviceGroup group = _userMgmt.GroupList["Everyone"];
			if (group != null)
			{
				if (!group.UserMembers.Contains(user.Name))
				{
					group.UserMembers.Add(user.Name);
					_groupListModel.Refill();
				}
			}
			_userListModel.AddNode(user);
			return _stUserName;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Imports several users. The first Redo asks for each new user's password in a dialog and
	/// applies the given group memberships; later Redo calls recreate the same users from their
	/// stored password hashes without asking again.
	/// </summary>
	class ImportUsersAction : IUndoableAction2
	{
		#region Members

		private UserManagementPage _userMgmtPage;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _usersView;
		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
		private IDeviceUserManagement _userMgmt;

		/// <summary>
		/// Parallel to _astUserNames by index; _astGroupMemberships may be null, shorter, or hold
		/// null entries.
		/// </summary>
		private Guid[] _userIds;
		private string[] _astUserNames;
		private string[][] _astGroupMemberships;
		/// <summary>
		/// Null until the first Redo, which is how Redo tells its first run from a replay; only
		/// users actually created are added.
		/// </summary>
		private List<IDeviceUser> _lstImportedUsers;

		#endregion

		#region Ctor

		public ImportUsersAction(
			UserManagementPage userMgmtPage,
			PELTELOR.ElreVia.Controls.Controls.TreeTableView usersView,
			GroupListModel groupListModel,
			UserListModel userListModel,
			IDeviceUserManagement userMgmt,
			Guid[] userIds,
			string[] astUserNames,
			string[][] astGroupMemberships)
		{
			_userMgmtPage = userMgmtPage;
			_usersView = usersView;
			_groupListModel = groupListModel;
			_userListModel = userListModel;

			_userMgmt = userMgmt;

			_userIds = userIds;
			_astUserNames = astUserNames;
			_astGroupMemberships = astGroupMemberships;
		}

		#endregion

		#region IUndoableAction2 Members

		public bool CheckUndo()
		{
			return true;
		}

		public bool CheckRedo()
		{
			return true;
		}

		#endregion

		#region IUndoableAction Members

		public string Description
		{
			get { return Strings.ImportUsersActionDescription; }
		}

		public object Undo()
		{
			try
			{
				// The view's update is suspended around the removals and resumed in finally, even
				// if a removal throws.
				_usersView.BeginUpdate();
				UserNode node;
				foreach (IDeviceUser user in _lstImportedUsers)
				{
					_userMgmt.UserList.Remove(user.Name);
					node = _userListModel.GetNode(user.Name);
					if (node != null)
						_userListModel.RemoveNode(node);
				}
			}
			finally
			{
				_usersView.EndUpdate();
			}
			// Returns the users removed; this throws if Redo has never run, since the list is
			// still null.
			return _lstImportedUsers.ToArray();
		}

		public object Redo()
		{
			try
			{
				_usersView.BeginUpdate();
				if (_lstImportedUsers == null)
				{
					_lstImportedUsers = new List<IDeviceUser>();
					for (int i = 0; i < _astUserNames.Length; i++)
					{
						Guid id = _userIds[i];
						string stUserName = _astUserNames[i];
						// Names that already exist are skipped, not overwritten. For example, with
						// [a,b] where a exists, only b gets a password dialog.
						if (_userMgmt.UserList[stUserName] == null)
						{
							try
							{
								EnterPasswordDialog dlg = new EnterPasswordDialog();
								dlg.Initialize(id, stUserName);
								// A user whose dialog is not confirmed with OK is not created, so
								// later Undo and Redo ignore that user.
								if (dlg.ShowDialog(_userMgmtPage) == System.Windows.Forms.DialogResult.OK)
								{
									IDeviceUser newUser = _userMgmt.UserList.Add(stUserName);
									newUser.SetPassword(dlg.Password);
									// Memberships are optional per user; groups that do not exist,
									// and groups the user already belongs to, are left alone.
									if (_astGroupMemberships != null && i < _astGroupMemberships.Length && _astGroupMemberships[i] != null)
									{
										foreach (string stGroupName in _astGroupMemberships[i])
										{
											IDeviceGroup group = _userMgmt.GroupList[stGroupName];
											if (group != null && !group.UserMembers.Contains(stUserName))
												group.UserMembers.Add(stUserName);
										}
									}
									_userListModel.AddNode(newUser);
									_lstImportedUsers.Add(newUser);
								}
							}
							catch
							{
								// A failure while adding one user is reported and the loop goes on
								// with the next name.
								SystemInstances.Engine.MessageService.Error(Strings.CannotAddUser);
							}
						}
					}
					// The group list is refilled once, after all users, rather than per user.
					_groupListModel.Refill();
				}
				else
				{
					IDeviceUser newUser;
					foreach (IDeviceUser user in _lstImportedUsers)
					{
						newUser = _userMgmt.UserList.Add(user.Name);
						// The stored hash is copied directly, which is why no password dialog is
						// needed on replay.
						newUser.PasswordHash = user.PasswordHash;
						_userListModel.AddNode(newUser);
					}
				}
			}
			finally
			{
				_usersView.EndUpdate();
			}
			// Returns every name passed in, including names skipped as existing or cancelled.
			return _astUserNames;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Deletes one user; Redo keeps the password hash before removing the user, and Undo re-adds
	/// the user with that hash and in the "Everyone" group if that group exists.
	/// </summary>
	class DeleteUserAction : IUndoableAction2
	{
		#region Members

		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
		private IDeviceUserManagement _userMgmt;
		private string _stUserName;
		private string _stPasswordHash;

		#endregion

		#region Ctor

		public DeleteUserAction(GroupListModel groupListModel, UserListModel userListModel,IDeviceUserManagement userMgmt, string stUserName)
		{
			_groupListModel = groupListModel;
			_userListModel = userListModel;
			_userMgmt = userMgmt;
			_stUserName = stUserName;
		}

		#endregion

		#region IUndoableAction2 Members

		public bool CheckUndo()
		{
			return true;
		}

		public bool CheckRedo()
		{
			return true;
		}

		#endregion

		#region IUndoableAction Members

		public string Description
		{
			get { return Strings.RemoveUserActionDescription; }
		}

		public object Undo()
		{
			IDeviceUser user = _userMgmt.UserList.Add(_stUserName);
			// A null hash, when Undo runs before any Redo, is stored as an empty one.
			user.PasswordHash = _stPasswordHash != null ? _stPasswordHash : string.Empty;
			IDeviceGroup group = _userMgmt.GroupList["Everyone"];
			if (group != null)
			{
				if (!group.UserMembers.Contains(user.Name))
				{
					group.UserMembers.Add(user.Name);
					_groupListModel.Refill();
				}
			}
			_userListModel.AddNode(user);
			return _stUserName;
		}

		public object Redo()
		{
			// The node is used without a null check, so the user must still be listed when Redo
			// runs.
			UserNode node = _userListModel.GetNode(_stUserName);
			_stPasswordHash = node.User.PasswordHash;
			_userMgmt.UserList.Remove(_stUserName);
			_userListModel.RemoveNode(node);
			_groupListModel.Refill();
			return _stUserName;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		#endregion
	}
	
	/// <summary>
	/// Renames a user and may change the password; the old name and hash are read from the node
	/// when the action is constructed, and the new password is kept as plain text.
	/// </summary>
	class EditUserAction : IUndoableAction2
	{
		#region Members

		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
		private string _stUserNameNew;
		private string _stPasswordNew;
		private string _stUserNameOld;
		private string _stPasswordHashOld;

		#endregion

		#region Ctor

		public EditUserAction(UserNode userNode, GroupListModel groupListModel, UserListModel userListModel, string stUserName, string stPassword)
		{
			_groupListModel = groupListModel;
			_userListModel = userListModel;
			_stUserNameOld = userNode.User.Name;
			_stPasswordHashOld = userNode.User.PasswordHash;
			_stUserNameNew = stUserName;
			_stPasswordNew = stPassword;
		}

		#endregion

		#region IUndoableAction2 Members

		public bool CheckUndo()
		{
			return true;
		}

		public bool CheckRedo()
		{
			return true;
		}

		#endregion

		#region IUndoableAction Members

		public string Description
		{
			get { return Strings.EditUserActionDescription; }
		}

		public object Undo()
		{
			UserNode node = _userListModel.GetNode(_stUserNameNew);

			if (node.User.Name != _stUserNameOld)
				node.User.Name = _stUserNameOld;

			// Undo writes the stored hash back directly instead of setting a password, since only
			// the hash of the old password is known.
			if (_stPasswordHashOld != null)
				node.User.PasswordHash = _stPasswordHashOld;

			_userListModel.ModifyNode(node, false);
			_groupListModel.Refill();
			return _stUserNameOld;
		}

		public object Redo()
		{
			UserNode authNode = _userListModel.GetNode(_stUserNameOld);

			if (authNode.User.Name != _stUserNameNew)
				authNode.User.Name = _stUserNameNew;

			// A null new password leaves the password unchanged; otherwise SetPassword stores it.
			if (_stPasswordNew != null)
				authNode.User.SetPassword(_stPasswordNew);

			_userListModel.ModifyNode(authNode, false);
			// The group list is refilled because groups list their members by user name.
			_groupListModel.Refill();
			return _stUserNameNew;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Uploads the user and group configuration; each Redo saves the current state as an XML string
	/// for Undo, and only the first Redo calls Upload, keeping the result to reload on later Redo
	/// calls.
	/// </summary>
	class UploadAction : IUndoableAction2
	{
		#region Members

		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
		private RightsManagementPage _rightsMgmtPage;
		private IDeviceUserManagement _userMgmt;
		private string _stUsersAndGroupsOld;
		private string _stUsersAndGroupsNew;

		#endregion

		#region Ctor

		public UploadAction(GroupListModel groupListModel, UserListModel userListModel, RightsManagementPage rightsMgmtPage, IDeviceUserManagement userMgmt)
		{
			_groupListModel = groupListModel;
			_userListModel = userListModel;
			_rightsMgmtPage = rightsMgmtPage;
			_userMgmt = userMgmt;
		}

		#endregion

		#region IUndoableAction2 Members

		public bool CheckUndo()
		{
			return true;
		}

		public bool CheckRedo()
		{
			return true;
		}

		#endregion

		#region IUndoableAction Members

		public string Description
		{
			get { return Strings.UploadActionDescription; }
		}

		public object Undo()
		{
			// Undo reloads the state saved by the last Redo; before any Redo that string is null
			// and the StringReader constructor throws.
			using (StringReader sr = new StringReader(_stUsersAndGroupsOld))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(sr);
				_userMgmt.Load((XmlElement)doc.DocumentElement);
			}
			_userListModel.Refill();
			_groupListModel.Refill();
			_rightsMgmtPage.InvalidateGroups();
			return string.Empty;
		}

		public object Redo()
		{
			// The old state is saved again on every Redo, so Undo returns to the state from just
			// before the latest Redo.
			using (StringWriter sw = new StringWriter())
			{
				using (XmlWriter writer = new XmlTextWriter(sw))
				{
					_userMgmt.Save(writer);
				}
				_stUsersAndGroupsOld = sw.ToString();
			}
			// An empty new snapshot marks the first run, which is the only one that talks to the
			// device.
			if (string.IsNullOrEmpty(_stUsersAndGroupsNew))
			{
				_userMgmt.Upload();
				using (StringWriter sw = new StringWriter())
				{
					using (XmlWriter writer = new XmlTextWriter(sw))
					{
						_userMgmt.Save(writer);
					}
					_stUsersAndGroupsNew = sw.ToString();
				}
			}
			else
			{
				using (StringReader sr = new StringReader(_stUsersAndGroupsNew))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(sr);
					_userMgmt.Load((XmlElement)doc.DocumentElement);
				}
			}
			// All views are rebuilt because the loaded XML can change any user or group.
			_userListModel.Refill();
			_groupListModel.Refill();
			_rightsMgmtPage.InvalidateGroups();
			return string.Empty;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Loads users and groups from an XML file, using the same snapshot scheme as UploadAction: the
	/// file is read only on the first Redo, and later Redo calls reload the stored XML string.
	/// </summary>
	class LoadFromDiscAction : IUndoableAction2
	{
		#region Members

		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
		private RightsManagementPage _rightsMgmtPage;
		private IDeviceUserManagement _userMgmt;
		private string _stFileName;
		private string _stUsersAndGroupsOld;
		private string _stUsersAndGroupsNew;

		#endregion

		#region Ctor

		public LoadFromDiscAction(GroupListModel groupListModel, UserListModel userListModel, RightsManagementPage rightsMgmtPage, IDeviceUserManagement userMgmt, string stFileName)
		{
			_groupListModel = groupListModel;
			_userListModel = userListModel;
			_rightsMgmtPage = rightsMgmtPage;
			_userMgmt = userMgmt;
			_stFileName = stFileName;
		}

		#endregion

		#region IUndoableAction2 Members

		public bool CheckUndo()
		{
			return true;
		}

		public bool CheckRedo()
		{
			return true;
		}		

		#endregion

		#region IUndoableAction Members

		public string Description
		{
			get { return Strings.LoadFromDiscActionDescription; }
		}

		public object Undo()
		{
			using (StringReader sr = new StringReader(_stUsersAndGroupsOld))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(sr);
				_userMgmt.Load((XmlElement)doc.DocumentElement);
			}
			_userListModel.Refill();
			_groupListModel.Refill();
			_rightsMgmtPage.InvalidateGroups();
			return string.Empty;
		}

		public object Redo()
		{
			using (StringWriter sw = new StringWriter())
			{
				using (XmlWriter writer = new XmlTextWriter(sw))
				{
					_userMgmt.Save(writer);
				}
				_stUsersAndGroupsOld = sw.ToString();
			}
			if (string.IsNullOrEmpty(_stUsersAndGroupsNew))
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, external resources referenced by the file are not fetched
				// while it loads.
				doc.XmlResolver = null;
				doc.Load(_stFileName);
				_userMgmt.Load((XmlElement)doc.DocumentElement);
				using (StringWriter sw = new StringWriter())
				{
					using (XmlWriter writer = new XmlTextWriter(sw))
					{
						_userMgmt.Save(writer);
					}
					_stUsersAndGroupsNew = sw.ToString();
				}
			}
			else
			{
				using (StringReader sr = new StringReader(_stUsersAndGroupsNew))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(sr);
					_userMgmt.Load((XmlElement)doc.DocumentElement);
				}
			}
			_userListModel.Refill();
			_groupListModel.Refill();
			_rightsMgmtPage.InvalidateGroups();
			// Returns the file name, unlike UploadAction, which returns an empty string.
			return _stFileName;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		#endregion
	}
}
