/*
 * Represents one device group as a read-only row of a one-column tree table. The node holds the
 * group, an optional parent and a child array that the model building the tree supplies afterwards
 * through SetChildNodes. Its label depends on where it sits: at the root it shows only the group
 * name, under a UserNode it uses the IsMemberOfGroup text, and under any other parent it uses the
 * HasGroupMember text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal class GroupNode : ITreeTableNode
	{
		/// <summary>
		/// A null parent makes this a root row, and the parent's type chooses the label wording in
		/// GetValue.
		/// </summary>
		private ITreeTableNode _parent; //Das übergeordnete UserNode oder GroupNode
		private IDeviceGroup _group;     //Die Gruppe, die ein GroupNode repräsentiert

		private ITreeTableNode[] _childNodes; //Alle Benutzer/Gruppen, die Mitglied dieser Gruppe sind

		//Bitmap-Objekte für die Icons im Node
		private static readonly System.Drawing.Image IMAGE_GROUP = System.Drawing.Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(GroupNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.GroupSmall.ico").Handle);

		// die mitgegebene Gruppe muss angegeben werden
		internal GroupNode(ITreeTableNode parent, IDeviceGroup group)
		{
			if (group == null)
				throw new ArgumentNullException("group");

			_parent = parent;
			_group = group;
		}

		/// <summary>
		/// The array is stored as given, not copied, so SwapChildren reorders the caller's array;
		/// null means no children.
		/// </summary>
		internal void SetChildNodes(ITreeTableNode[] childNodes)
		{
			_childNodes = childNodes;
		}

		#region Eigenschaften spezifisch für das GroupNode

		//Die gespeicherte Gruppe holen
		internal IDeviceGroup Group
		{
			get { return _group; }
		}

		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
			get { if (_childNodes == null) return 0; else return _childNodes.Length; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			if(_childNodes != null)
				return _childNodes[nIndex];
			else
				throw new ArgumentOutOfRangeException("nIndex");
		}

		/// <summary>
		/// Returns -1 both when no children were set and when the node is not among them.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			if(_childNodes == null)
				return -1;

			return Array.IndexOf(_childNodes, node);
		}

		public object GetValue(int nColumnIndex)
		{
			// Only column 0 exists; the label is rebuilt on each call, so a renamed group shows
			// its new name.
			if (nColumnIndex == 0)
			{
				string stDescription;
				
				//Benötige die Parent-Node in der Methode für Lokalisierung
				if(_parent != null)
				{
					//Im Falle eines übergeordneten UserNodes soll die Mitglied von: Zeichenkette zurückgeliefert werden
					if(_parent is UserNode)
						stDescription = string.Format(Strings.IsMemberOfGroup, _group.Name);
					else
						stDescription = string.Format(Strings.HasGroupMember, _group.Name);
				}
				else
					stDescription = _group.Name;

				return new IconLabelTreeTableViewCellData(IMAGE_GROUP, stDescription);
			}

			throw new ArgumentOutOfRangeException("nColumnIndex");
		}
		
		public bool HasChildren
		{
			get { return _childNodes != null && _childNodes.Length > 0; }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return _parent; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		/// <summary>
		/// Swaps in place; a node without children throws ArgumentOutOfRangeException, while a bad
		/// index on an existing array fails at the array access.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			if (_childNodes == null)
				throw new ArgumentOutOfRangeException("nIndex1");

			ITreeTableNode temp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = temp;
		}

		#endregion
	}

}
