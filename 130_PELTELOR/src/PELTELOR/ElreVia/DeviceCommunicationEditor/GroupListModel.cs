using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

using PELTELOR.ElreVia.DeviceCommunicationEditor;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Root nodes are groups; under each group come its user members as leaves and its group
	/// members, each expanded again with their own members.
	/// </summary>
	internal class GroupListModel : AbstractTreeTableModel
	{
		//Die View der Gruppen-Liste (kann null sein, dann muss man selbst für Updates sorgen)
		private TreeTableView _view;

		//Die Benutzerverwaltung des anzuzeigenden Geräts
		private IDeviceUserManagement _userMgmt;

		//Konstruktion mit Angabe aller benötigten Parameter
		internal GroupListModel(TreeTableView view, IDeviceUserManagement userMgmt)
		{
			// Only userMgmt is required; a null view, as used for printing, makes the methods skip
			// selection and focus.
			if (userMgmt == null)
				throw new ArgumentNullException("userMgmt");

			_view = view;
			_userMgmt = userMgmt;

			//Die Spalten hinzufügen
			base.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}

		//Die mitgebene Gruppe wurde hinzugefügt, folglich zur Liste und zum Model hinzufügen
		internal void AddNode(IDeviceGroup group)
		{
			if (group == null)
				throw new ArgumentNullException("group");

			// EndUpdate and Focus sit in finally so the view is restored even when building
			// children or sorting throws.
			try
			{
				if (_view != null)
					_view.BeginUpdate();

				GroupNode groupNode = new GroupNode(null, group);
				ITreeTableNode[] childNodes = GetHasMemberNodes(groupNode);
				groupNode.SetChildNodes(childNodes);

				base.UnderlyingModel.AddRootNode(groupNode);
				// Sorting runs before the view lookup so the selection lands on the sorted row.
				base.UnderlyingModel.Sort(null, true, UserGroupNodeComparer.SINGLETON);
				
				//Das neue GroupNode selektieren, wenn möglich
				if (_view != null)
				{
					TreeTableViewNode viewNode = _view.GetViewNode(groupNode);
					if (viewNode != null)
					{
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

		//Die mitgegebene Gruppe wurde verändert, jetzt das Model-Objekt synchronisieren
		internal void ModifyNode(GroupNode groupNode, bool bAdaptChildNodes)
		{
			if (groupNode == null)
				throw new ArgumentNullException("groupNode");

			try
			{
				if (_view != null)
					_view.BeginUpdate();

				//Soll der GroupNode und auch seine Kinder geändert werden?
				if (bAdaptChildNodes)
				{
					//Alle Nodes holen, die zu Benutzern/Gruppen gehören, die Mitglied in dieser Gruppe sind
					ITreeTableNode[] childNodes = GetHasMemberNodes(groupNode);
					// Children are rebuilt from the group's current member lists, replacing the
					// old array.
					groupNode.SetChildNodes(childNodes);

					//GroupNode und alle seine Kinder (kann Struktur grössenmässig ändern) auf den aktuellen Stand bringen
					RaiseStructureChanged(new TreeTableModelEventArgs(null, base.UnderlyingModel.Sentinel.GetIndex(groupNode), groupNode));
				}
				else
				{
					//Nur GroupNode (Auswirkungen nur auf genau eine Zeile) auf den aktuellen Stand bringen
					RaiseChanged(new TreeTableModelEventArgs(null, base.UnderlyingModel.Sentinel.GetIndex(groupNode), groupNode));
				}
				
				// The event above carries the index from before this sort.
				base.UnderlyingModel.Sort(null, true, UserGroupNodeComparer.SINGLETON);

				//Das aktuelle GroupNode weiterhin selektieren
				TreeTableViewNode viewNode = _view != null ? _view.GetViewNode(groupNode) : null;
				// The node is selected again because the sort may have moved it; other selected
				// rows are not cleared here.
				if (viewNode != null)
				{
					viewNode.Selected = true;
					viewNode.Focus(0);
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

		//Die mitgegebene Gruppe wurde gelöscht, folglich aus der Liste und aus dem Model löschen
		internal void RemoveNode(GroupNode groupNode)
		{
			if (groupNode == null)
				throw new ArgumentNullException("groupNode");

			//GroupNode aus Kind-Array entfernen
			int index = base.UnderlyingModel.Sentinel.GetIndex(groupNode);
			// A node that is not a root child gives -1 and is ignored.
			if(index < 0)
				return;
			base.UnderlyingModel.RemoveRootNode(index);
		
			//Jetzt das nächste verfügbare GroupNode selektieren, wenn möglich
			if (_view != null)
			{
				// Selects the row that moved into the removed slot, or the new last row; nothing
				// is selected once the list is empty.
				if (index >= base.UnderlyingModel.Sentinel.ChildCount)
					index = base.UnderlyingModel.Sentinel.ChildCount-1;

				if (index >= 0)
				{
					_view.Nodes[index].Selected = true;
					_view.Nodes[index].Focus(0);
				}

				_view.Focus();
			}
		}

		//Den Node mit dem mitgegebenen Namen holen (oder null, wenn es einen solchen Node nicht gibt) 
		internal GroupNode GetNode(string stGroupName)
		{
			// Exact, case-sensitive name match over root nodes only.
			for (int i = 0; i < base.UnderlyingModel.Sentinel.ChildCount; ++i)
			{
				ITreeTableNode node = base.UnderlyingModel.Sentinel.GetChild(i);
				if (node is GroupNode && ((GroupNode)node).Group.Name == stGroupName)
					return ((GroupNode)node);
			}

			return null;
		}

		//Das Model mit allen aus _userMgmt bekannten Gruppen aufbauen
		internal void Refill()
		{
			try
			{
				if (_view != null)
					_view.BeginUpdate();

				// Old roots are dropped first so a refill shows only groups still in GroupList.
				base.UnderlyingModel.ClearRootNodes();
			
				//Alle Gruppen durchgehen
				foreach (IDeviceGroup group in _userMgmt.GroupList)
				{
					GroupNode groupNode = new GroupNode(null, group);
					ITreeTableNode[] childNodes = GetHasMemberNodes(groupNode);
					groupNode.SetChildNodes(childNodes);
					base.UnderlyingModel.AddRootNode(groupNode);
				}

				base.UnderlyingModel.Sort(null, true, UserGroupNodeComparer.SINGLETON);
			}
			finally
			{
				if (_view != null)
					_view.EndUpdate();
			}
		}

		//Alle ChildNodes holen, die anzeigen, welche Benutzer/Gruppen die mitgegebene Gruppe als Mitglied haben
		private ITreeTableNode[] GetHasMemberNodes(GroupNode parentGroupNode)
		{
			System.Diagnostics.Debug.Assert(!(parentGroupNode == null));

			// User members take the first slots, group members the rest. Example: 2 user members
			// and 3 group members give 5 slots, with group member j at slot 2 + j.
			ITreeTableNode[] childNodes = new ITreeTableNode[parentGroupNode.Group.UserMembers.Count + parentGroupNode.Group.GroupMembers.Count];

			//Alle Benutzer, die Mitglied in der mitgegebenen Gruppe sind, durchgehen
			int i = 0;
			for (; i < parentGroupNode.Group.UserMembers.Count; ++i)
			{
				IDeviceUser user = _userMgmt.UserList[parentGroupNode.Group.UserMembers[i]];

				//Einen neuen UserNode generieren
				UserNode childNode  = new UserNode(parentGroupNode, user);
				childNodes[i] = childNode;
			}

			//Alle Gruppen, die Mitglied in der mitgegebenen Gruppe sind, durchgehen
			for (; i < parentGroupNode.Group.UserMembers.Count + parentGroupNode.Group.GroupMembers.Count; ++i)
			{
				// i continues from the user loop, so subtracting the user count turns it back into
				// an index into GroupMembers.
				IDeviceGroup group = _userMgmt.GroupList[parentGroupNode.Group.GroupMembers[i - parentGroupNode.Group.UserMembers.Count]];

				//Einen neuen GroupNode generieren
				GroupNode childNode = new GroupNode(parentGroupNode, group);

				//ChildNodes holen (rekursiv), aber nicht für eine Gruppe, die darüber schon steht
				bool bOnPath = false;
				for (ITreeTableNode node = parentGroupNode; node != null; node = node.Parent)
					bOnPath |= ((GroupNode)node).Group.Name == group.Name;
				// Only group members recurse; user nodes stay leaves.
				if (!bOnPath)
					childNode.SetChildNodes(GetHasMemberNodes(childNode));

				//Den GroupNode zur Liste hinzufügen
				childNodes[i] = childNode;
			}

			return childNodes;
		}
	}
}
