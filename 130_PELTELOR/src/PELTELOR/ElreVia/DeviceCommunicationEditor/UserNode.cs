/*
 * Represents one device user as a read-only row of a one-column tree table. The node holds the
 * user, an optional parent and a child array that is set afterwards through SetChildNodes. At the
 * root the label is just the user name, and with any parent it is formatted with the HasUserMember
 * text.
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
	internal class UserNode : ITreeTableNode
	{
		/// <summary>
		/// Although the field accepts any node type, a null value marks a root row, and any
		/// non-null parent switches GetValue to the member wording.
		/// </summary>
		private ITreeTableNode _parent; //Das übergeordnete GroupNode
		private IDeviceUser _user;     //Der Benutzer, den ein UserNode repräsentiert

		private ITreeTableNode[] _childNodes; //Alle GroupNodes der Gruppen, in denen der Benutzer ein Mitglied ist

		//Bitmap-Objekte für die Icons im Node
		private static readonly System.Drawing.Image IMAGE_USER = System.Drawing.Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.UserSmall.ico").Handle);

		// der mitgegebene Benutzer muss angegeben werden
		internal UserNode(ITreeTableNode parent, IDeviceUser user)
		{
			// The user is required because the label and the name lookups read it on every call.
			if (user == null)
				throw new ArgumentNullException("user");

			_parent = parent;
			_user = user;
		}

		/// <summary>
		/// The array is kept by reference, so later SwapChildren calls reorder the same array; null
		/// counts as zero children.
		/// </summary>
		internal void SetChildNodes(ITreeTableNode[] childNodes)
		{
			_childNodes = childNodes;
		}

		#region Eigenschaften spezifisch für das UserNode

		//Den gespeicherten Benutzer holen
		internal IDeviceUser User
		{
			get { return _user; }
		}

		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
			get { if (_childNodes == null) return 0; else return _childNodes.Length; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			if (_childNodes != null)
				return _childNodes[nIndex];
			else
				throw new ArgumentOutOfRangeException("nIndex");
		}

		/// <summary>
		/// Gives -1 when no children were set as well as when the node is not a child.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			if (_childNodes == null)
				return -1;

			return Array.IndexOf(_childNodes, node);
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
			{
				//Im Falle eines Kind-UserNodes soll die Zeichenkette für ein Benutzer-Mitglied zurückgeliefert werden
				string stDescription;
				if(_parent != null)
					stDescription = string.Format(Strings.HasUserMember, _user.Name);
				else
					stDescription = _user.Name;
					
				return new IconLabelTreeTableViewCellData(IMAGE_USER, stDescription);
			}

			// Any column other than 0 is rejected, matching the single column the models create.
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
		/// Swaps in place; without children it throws ArgumentOutOfRangeException, otherwise index
		/// checks come from the array itself.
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
