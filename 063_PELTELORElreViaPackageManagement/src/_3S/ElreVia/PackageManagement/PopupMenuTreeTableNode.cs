/*
 * Shows one popup menu item as a tree row whose children are built from its sub-items through
 * MenuTreeTableModel.CreateTreeTableNode, followed by an append row. The node only stores and
 * reorders its children; MenuTreeTableModel raises the change notifications and edits the stored
 * item list to match.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	#region Using Directives

	using System;

	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Utilities;

	#endregion

	internal class PopupMenuTreeTableNode :
		ITreeTableNode
	{
		#region Constants, Types, Delegates, Events

		// nothing

		#endregion


		#region Fields

		private ITreeTableNode _parentNode;

		private IPopupMenuItem _pmi;

		private LList<ITreeTableNode> _childNodes;

		/// <summary>
		/// Loaded once by the static constructor and shared by every popup row.
		/// </summary>
		private static System.Drawing.Image IMAGE;

		#endregion


		#region Constructors

		static PopupMenuTreeTableNode()
		{
			System.Drawing.Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(PopupMenuTreeTableNode), "PELTELOR.ElreVia.PackageManagement.Resources.PopupMenu.ico");
			IMAGE = System.Drawing.Bitmap.FromHicon(icon.Handle);
		}

		internal PopupMenuTreeTableNode(ITreeTableNode parentNode, IPopupMenuItem pmi)
		{
			if (pmi == null)
				throw new ArgumentNullException("pmi");

			_parentNode = parentNode;
			_pmi = pmi;
			_childNodes = new LList<ITreeTableNode>();

			// Sub-items with no row, such as slots, are skipped, which is why the model maps row
			// indices through GetItemIndex.
			foreach (IMenuItemBase item in _pmi.Items)
			{
				ITreeTableNode node = MenuTreeTableModel.CreateTreeTableNode(this, item);
				if (node != null)
					_childNodes.Add(node);
			}

			// Kept last, so HasChildren is true right after construction, even for an empty popup.
			_childNodes.Add(new EmptyForAppendTreeTableNode(this, false));
		}

		#endregion


		#region Properties

		internal IPopupMenuItem Item
		{
			get { return _pmi; }
		}

		#endregion


		#region Methods: Add/Remove/Change nodes

		internal void InsertChild(int index, ITreeTableNode node)
		{
			_childNodes.Insert(index, node);
		}

		internal void RemoveChildAt(int index)
		{
			_childNodes.RemoveAt(index);
		}

		#endregion


		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return _childNodes.Count; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
			return _childNodes.IndexOf(node);
		}

		/// <summary>
		/// The column index is ignored; each column shows the icon and the default name.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			return new IconLabelTreeTableViewCellData(IMAGE, _pmi.DefaultName);
		}

		public bool HasChildren
		{
			get { return _childNodes.Count > 0; }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
        }
		
		public ITreeTableNode Parent
		{
			get { return _parentNode; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		/// <summary>
		/// Reordering goes through RemoveChildAt and InsertChild, which the model calls.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// nothing
		}

		#endregion

		/// <summary>
		/// The trimmed name is the text the model's name search compares against.
		/// </summary>
		public override string ToString()
		{
			return Item.DefaultName.Trim();
		}
	}
}
