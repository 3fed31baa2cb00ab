using System.Collections.Generic;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Undoable import of group names; only groups that did not exist are created, and only these
	/// are removed again on undo.
	/// </summary>
	internal class ImportGroupsAction : IUndoableAction2
	{
		//Für das Aktualisieren des Editors ist die Group-Liste, die User-Liste und die RightsManagement-Page notwendig
		private TreeTableView _groupsView;
		private GroupListModel _groupListModel;
		private UserListModel _userListModel;
        private RightsManagementPage _rightsMgmtPage;
		
		//Die Benutzerverwaltung des anzuzeigenden Geräts
		private IDeviceUserManagement _userMgmt;

		//Die gespeicherten Werte, um auf vorangegangenen appendXml(...)-Aufrufes des IManagedDevice zurückschliessen zu können
		private string[] _astGroupNames;
		private string[][] _astGroupMemberships;

		//Die Gruppen, die neu angelegt wurden (die anderen hingegen wurden nur geändert, wenn Flag aus appendXml(...) dies vorsieht oder als identisch vorhanden waren)
		private List<string> _lstGroupNamesAdded;

		public ImportGroupsAction(TreeTableView groupsView, GroupListModel groupListModel, UserListModel userListModel, RightsManagementPage rightsMgmtPage,
			IDeviceUserManagement userMgmt, string[] astGroupNames, string[][] astGroupMemberships)
		{
			_groupsView = groupsView;
			_groupListModel = groupListModel;
			_userListModel = userListModel;
            _userMgmt = userMgmt;
			_rightsMgmtPage = rightsMgmtPage;
			_astGroupNames = astGroupNames;
			_astGroupMemberships = astGroupMemberships;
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
			get { return Strings.ImportGroupsActionDescription; }
		}

		public object Undo()
		{
			//Neue Gruppen aus Liste löschen
			try
			{
				_groupsView.BeginUpdate();

				GroupNode groupNode;
				// Only names recorded by the last Redo are removed; groups that already existed
				// stay untouched.
				foreach(string stGroupName in _lstGroupNamesAdded)
				{
					_userMgmt.GroupList.Remove(stGroupName);

					//Das entfernte GroupNode holen
					groupNode = _groupListModel.GetNode(stGroupName);
					if(groupNode != null)
					{
						//Das hinzugefügte GroupNode wieder entfernen, das löst Änderungsevent aus
						_groupListModel.RemoveNode(groupNode);				
					}
				}
	
				_rightsMgmtPage.InvalidateGroups();
			}
			finally
			{
				_groupsView.EndUpdate();
			}
			
			// Returns only the removed names, while Redo returns every requested name.
			return _lstGroupNamesAdded.ToArray();
		}

		public object Redo()
		{
			//Die oben erwähnten Informationen aufbauen
			try
			{
				// The list is rebuilt on every Redo, so it holds exactly the groups this run
				// created.
				_lstGroupNamesAdded = new List<string>();

				_groupsView.BeginUpdate();

				IDeviceGroup newGroup;
				for (int i = 0; i < _astGroupNames.Length; ++i)
				{
					// A null lookup means the name is not present yet; existing groups are
					// skipped, not changed.
					if (_userMgmt.GroupList[_astGroupNames[i]] == null)
					{
						//Nur noch nicht vorhandene Gruppen anlegen
						try
						{
							newGroup = _userMgmt.GroupList.Add(_astGroupNames[i]);
							_groupListModel.AddNode(newGroup);
							
							_lstGroupNamesAdded.Add(_astGroupNames[i]);
						}
						catch
						{
							// A failed add is reported and skipped; its name is not recorded, so
							// Undo leaves it alone, and the remaining names are still processed.
							SystemInstances.Engine.MessageService.Error(Strings.CannotAddGroup);
						}
					}
				}

	            _rightsMgmtPage.InvalidateGroups();
			}
			finally
			{
				_groupsView.EndUpdate();
			}
				
			// Returns every requested name, including skipped and failed ones.
			return _astGroupNames;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}
	}
}
