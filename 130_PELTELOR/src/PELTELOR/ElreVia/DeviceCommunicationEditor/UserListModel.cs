using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

using PELTELOR.ElreVia.DeviceCommunicationEditor;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Root nodes are users; under each user come the groups it belongs to, and under each group
	/// the groups that group belongs to, nested without a depth limit.
	/// </summary>
	internal class UserListModel : AbstractTreeTableModel
	{
		//Die View der Benutzer-Liste (kann null sein, dann muss man selbst für Updates sorgen)
		private TreeTableView _view;

		//Die Benutzerverwaltung des anzuzeigenden Geräts
		private IDeviceUserManagement _userMgmt;

		//Namen der Gruppen auf dem aktuellen Pfad beim rekursiven Aufbau
		private readonly List<string> _groupPath = new List<string>();

		//Konstruktion mit Angabe aller benötigten Parameter
		internal UserListModel(TreeTableView view, IDeviceUserManagement userMgmt)
		{
			if (userMgmt == null)
				throw new ArgumentNullException("userMgmt");

			// The view may be null, as when printing; then every method only updates the model and
			// skips selection and focus.
			_view = view;
			_userMgmt = userMgmt;

			//Die Spalten hinzufügen
			base.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}

		//Den Node mit dem mitgegebenen Benutzernamen holen (oder null, wenn es einen solchen Node nicht gibt) 
		internal UserNode GetNode(string stUserMember)
		{
			// Linear search over root nodes only, comparing names with ==, so the match is exact
			// and case-sensitive and nested nodes are never returned.
			for (int i = 0; i < base.UnderlyingModel.Sentinel.ChildCount; ++i)
			{
				ITreeTableNode node = base.UnderlyingModel.Sentinel.GetChild(i);
				if (node is UserNode && ((UserNode)node).User.Name == stUserMember)
					return ((UserNode)node);
			}

			return null;
		}

		//Der mitgebene Benutzer wurde hinzugefügt, folglich zur Liste und zum Model hinzufügen
		internal void AddNode(IDeviceUser user)
		{
			if (user == null)
				throw new ArgumentNullException("user");
			
			// EndUpdate sits in finally so an exception while building or sorting never leaves the
			// view suspended.
			try
			{
				if (_view != null)
					_view.BeginUpdate();

				UserNode userNode = new UserNode(null, user);
				ITreeTableNode[] groupNodes = GetIsMemberOfGroupNodes(userNode);
				userNode.SetChildNodes(groupNodes);

				base.UnderlyingModel.AddRootNode(userNode);
				// Sorting runs before the view lookup so the selection lands on the node's final,
				// sorted row.
				base.UnderlyingModel.Sort(null, true, UserGroupNodeComparer.SINGLETON);
				
				//Das neue UserNode selektieren, wenn möglich
				if (_view != null)
				{
					TreeTableViewNode viewNode = _view.GetViewNode(userNode);
					if (viewNode != null)
					{
						// Other rows are deselected so only the new user stays selected.
						_view.DeselectAll();
						viewNode.Selected = true;
						viewNode.Focus(0);
					}
				}
			}
			finally
			{
				if (_view != null)
				{
					_view.EndUpdate();
					_view.Focus();
				}
			}
		}

		//Der mitgegebene User wurde verändert, jetzt das Model-Objekt synchronisieren
		internal void ModifyNode(UserNode userNode, bool bAdaptChildNodes)
		{
			if (userNode == null)
				throw new ArgumentNullException("userNode");

			try
			{
				if (_view != null)
					_view.BeginUpdate();

				//Soll der UserNode und auch seine Kinder geändert werden?
				if (bAdaptChildNodes)
				{
					//Alle GroupNodes holen, in denen der mitgegebene Benutzer ein Mitglied ist (rekursiv)
					ITreeTableNode[] groupNodes = GetIsMemberOfGroupNodes(userNode);
					// The old child array is replaced as a whole, not merged, so the subtree
					// reflects the current GroupList.
					userNode.SetChildNodes(groupNodes);

					//UserNode und alle seine Kinder (kann Struktur grössenmässig ändern) auf den aktuellen Stand bringen
					RaiseStructureChanged(new TreeTableModelEventArgs(null, base.UnderlyingModel.Sentinel.GetIndex(userNode), userNode));
				}
				else
				{
					//Nur UserNode (Auswirkungen nur auf genau eine Zeile) auf den aktuellen Stand bringen
					RaiseChanged(new TreeTableModelEventArgs(null, base.UnderlyingModel.Sentinel.GetIndex(userNode), userNode));
				}

				// The event above carries the index from before this sort.
				base.UnderlyingModel.Sort(null, true, UserGroupNodeComparer.SINGLETON);
			}
			finally
			{
				if (_view != null)
				{
					_view.EndUpdate();
					_view.Focus();
				}
			}
		}

		//Der mitgegebene User wurde gelöscht, folglich aus der Liste und aus dem Model löschen
		internal void RemoveNode(UserNode userNode)
		{
			if (userNode == null)
				throw new ArgumentNullException("userNode");

			//UserNode aus Kind-Array entfernen
			int index = base.UnderlyingModel.Sentinel.GetIndex(userNode);
			// A node that is not a root child gives -1 and is ignored.
			if(index < 0)
				return;
			base.UnderlyingModel.RemoveRootNode(index);
		
			//Jetzt das nächste verfügbare UserNode selektieren, wenn möglich
			if (_view != null)
			{
				// Selects the row that moved into the removed slot, or the new last row when the
				// last one was removed; an empty list gets no selection. Example: removing index 3
				// from 4 rows leaves 3 rows and selects index 2.
				if (index >= base.UnderlyingModel.Sentinel.ChildCount)
					index = base.UnderlyingModel.Sentinel.ChildCount-1;

				if (index >= 0)
				{
					// Assumes the view rows are in the same order as the model's root nodes.
					_view.Nodes[index].Selected = true;
					_view.Nodes[index].Focus(0);
				}

				_view.Focus();
			}
		}

		//Das Model mit allen aus _userMgmt bekannten Usern aufbauen
		internal void Refill()
		{
			try
			{
				if (_view != null)
					_view.BeginUpdate();

				// All existing roots are dropped first, so a refill shows only users still in
				// UserList.
				base.UnderlyingModel.ClearRootNodes();
			
				//Alle Benutzer durchgehen
				foreach (IDeviceUser user in _userMgmt.UserList)
				{
					UserNode userNode = new UserNode(null, user);
					ITreeTableNode[] groupNodes = GetIsMemberOfGroupNodes(userNode);
					userNode.SetChildNodes(groupNodes);
					base.UnderlyingModel.AddRootNode(userNode);
				}

				base.UnderlyingModel.Sort(null, true, UserGroupNodeComparer.SINGLETON);
			}
			finally
			{
				if (_view != null)
					_view.EndUpdate();
			}
		}

		//Alle ChildNodes holen, die anzeigen, in welchen Gruppen der mitgegebene UserNode ein Mitglied ist (rekursiv)
		private ITreeTableNode[] GetIsMemberOfGroupNodes(UserNode parentUserNode)
		{
			System.Diagnostics.Debug.Assert(!(parentUserNode == null));
			_groupPath.Clear();

			// A group appears once for every chain of memberships that leads to it, so one group
			// can occur several times in a user's subtree.
			List<ITreeTableNode> childNodes = new List<ITreeTableNode>();

			//Alle Gruppen durchgehen
			foreach(IDeviceGroup group in _userMgmt.GroupList)
			{
				//Ist der mitgegebene Benutzer ein Mitglied in dieser Gruppe?
				if(group.UserMembers.Contains(parentUserNode.User.Name))
				{
					//Einen neuen GroupNode generieren
					GroupNode childNode = new GroupNode(parentUserNode, group);

					//ChildNodes holen (rekursiv)
					ITreeTableNode[] grandchildNodes = GetIsMemberOfGroupNodes(childNode);
					childNode.SetChildNodes(grandchildNodes);

					//Den GroupNode zur Liste hinzufügen
					childNodes.Add(childNode);
				}
			}

			// With no memberships an empty array, not null, is returned, so HasChildren is false.
			return childNodes.ToArray();
		}

		//Alle ChildNodes holen, die anzeigen, in welchen Gruppen der mitgegebene GroupNode ein Mitglied ist (rekursiv)
		private ITreeTableNode[] GetIsMemberOfGroupNodes(GroupNode parentGroupNode)
		{
			// This overload follows GroupMembers: a group node's children are the groups that list
			// it as a member.
			System.Diagnostics.Debug.Assert(!(parentGroupNode == null));

			List<ITreeTableNode> childNodes = new List<ITreeTableNode>();
			_groupPath.Add(parentGroupNode.Group.Name);

			//Alle Gruppen durchgehen
			foreach(IDeviceGroup group in _userMgmt.GroupList)
			{
				//Ist die mitgegebene ParentGruppe ein Mitglied in dieser Gruppe?
				if(group.GroupMembers.Contains(parentGroupNode.Group.Name) && !_groupPath.Contains(group.Name))
				{
					//Einen neuen GroupNode generieren
					GroupNode childNode = new GroupNode(parentGroupNode, group);

					//ChildNodes holen (rekursiv)
					ITreeTableNode[] grandchildNodes = GetIsMemberOfGroupNodes(childNode);
					childNode.SetChildNodes(grandchildNodes);

					//Den GroupNode zur Liste hinzufügen
					childNodes.Add(childNode);
				}
			}

			_groupPath.RemoveAt(_groupPath.Count - 1);
			return childNodes.ToArray();
		}


	}
}
