/*
 * Builds a two-level tree model of project archive categories and their items, with a check flag
 * on each item, for choosing what goes into or comes out of an archive. InitializeSave fills it
 * from every registered plug-in category for a given project, and InitializeExtract fills it from
 * a given list of items grouped by category type. Category nodes sit under Sentinel and derive
 * their tri-state icon from their children's flags. SetCheck changes flags and raises change
 * events so views redraw. GetCheckedItems walks the tree and returns the checked items as new
 * ProjectArchiveItem objects.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms; // HorizontalAlignment

using System.Diagnostics; // Debug

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ProjectArchive
{
	internal class ArchiveModel : DefaultTreeTableModel
	{
		/// <summary>
		/// Creates one instance of each plug-in category and asks it for the item ids of the
		/// project. Categories with no items are not added. Any exception from a category is
		/// swallowed, so a failing plug-in drops only its own category. This happens because
		/// AddRootNode is the last step inside the try.
		/// </summary>
		internal void InitializeSave(int nProjectHandle)
		{
			AddColumn(
				string.Empty, 
				HorizontalAlignment.Left, 
				IconLabelTreeTableViewRenderer.NormalString, 
				TextBoxTreeTableViewEditor.TextBox, 
				false);

			foreach (Guid guidCategory in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IProjectArchiveCategory).FullName, null))
			{
				try
				{
					IProjectArchiveCategory category = (IProjectArchiveCategory)ComponentManager.Singleton.CreateInstance(guidCategory);
					ArchiveCategoryNode categoryNode = new ArchiveCategoryNode(this, category);
					foreach (string stId in category.GetArchiveItemIds(nProjectHandle))
					{
						ArchiveItemNode itemNode = new ArchiveItemNode(categoryNode, stId);
						categoryNode.AddItemNode(itemNode);
					}
					// Empty categories are skipped, so every root built here has at least one
					// item.
					if (categoryNode.ChildCount == 0)
						continue;
					// Every item of the category starts checked or unchecked together, according
					// to the category's SelectByDefault.
					SetCheck(categoryNode, category.SelectByDefault);
					AddRootNode(categoryNode);
				}
				catch
				{
				}
			}
			// Orders nodes by their column-0 label, ignoring case, so the view shows them
			// alphabetically.
			Sort(Sentinel, true, Comparer.Singleton);
		}

		/// <summary>
		/// Groups the items by the type guid of their category, creating one category node for the
		/// first item of each guid. For example, items A1, B1 and A2 from categories A and B
		/// produce root A holding A1 and A2, and root B holding B1.
		/// </summary>
		internal void InitializeExtract(IEnumerable<IProjectArchiveItem> items)
		{
			AddColumn(
				string.Empty, 
				HorizontalAlignment.Left, 
				IconLabelTreeTableViewRenderer.NormalString, 
				TextBoxTreeTableViewEditor.TextBox, 
				false);

			LDictionary<Guid, ArchiveCategoryNode> categoryNodes = new LDictionary<Guid, ArchiveCategoryNode>();
			foreach (IProjectArchiveItem item in items)
			{
				ArchiveCategoryNode categoryNode = null;
				categoryNodes.TryGetValue(TypeGuidAttribute.FromObject(item.Category).Guid, out categoryNode);
				if (categoryNode == null)
				{
					categoryNode = new ArchiveCategoryNode(this, item.Category);
					categoryNodes[TypeGuidAttribute.FromObject(item.Category).Guid] = categoryNode;
					// The root is added before the item is validated, so a category whose items
					// all fail the check below still appears, with no children.
					AddRootNode(categoryNode);
				}
				try
				{
					// The display name is fetched only to test it; the result is discarded. Items
					// whose category throws here are left out, because ArchiveItemNode.GetValue
					// calls this same method when drawing.
					item.Category.GetArchiveItemDisplayName(item.Id);
				}
				catch
				{
					continue;
				}
				Debug.Assert(categoryNode != null);
				ArchiveItemNode itemNode = new ArchiveItemNode(categoryNode, item.Id);
				categoryNode.AddItemNode(itemNode);
				// Applied to the whole category after each added item, so all items already in the
				// category are reset to SelectByDefault, not only the new one.
				SetCheck(categoryNode, item.Category.SelectByDefault);
			}
			Sort(Sentinel, true, Comparer.Singleton);
		}

		/// <summary>
		/// For a category, sets every child's flag and raises a change for each child, then for the
		/// category itself. For an item, sets only that item, then raises a change for it and for
		/// its parent, because the parent's icon depends on its children. A null node is ignored.
		/// </summary>
		internal void SetCheck(ITreeTableNode node, bool bCheck)
		{
			if (node == null)
				return;

			if (node is ArchiveCategoryNode)
			{
				ArchiveCategoryNode categoryNode = (ArchiveCategoryNode)node;
				for (int nChildIndex = 0; nChildIndex < categoryNode.ChildCount; ++nChildIndex)
				{
					ArchiveItemNode itemNode = (ArchiveItemNode)categoryNode.GetChild(nChildIndex);
					itemNode.Checked = bCheck;
					RaiseChanged(new TreeTableModelEventArgs(categoryNode, nChildIndex, itemNode));
				}
				RaiseChanged(new TreeTableModelEventArgs(Sentinel, Sentinel.GetIndex(categoryNode), categoryNode));
			}
			else if (node is ArchiveItemNode)
			{
				ArchiveItemNode itemNode = (ArchiveItemNode)node;
				itemNode.Checked = bCheck;
				ITreeTableNode nodeParent = itemNode.Parent;
				RaiseChanged(new TreeTableModelEventArgs(nodeParent, nodeParent.GetIndex(itemNode), itemNode));
				RaiseChanged(new TreeTableModelEventArgs(Sentinel, Sentinel.GetIndex(nodeParent), nodeParent));
			}
		}

		/// <summary>
		/// A category counts as checked only when it has at least one child and every child is
		/// checked. An empty category is unchecked, and any other node type is unchecked.
		/// </summary>
		internal bool IsChecked(ITreeTableNode node)
		{
			if (node == null)
				return false;

			if (node is ArchiveCategoryNode)
			{
				ArchiveCategoryNode categoryNode = (ArchiveCategoryNode)node;
				for (int nChildIndex = 0; nChildIndex < categoryNode.ChildCount; ++nChildIndex)
				{
					ArchiveItemNode itemNode = (ArchiveItemNode)categoryNode.GetChild(nChildIndex);
					if (!itemNode.Checked)
						return false;
				}
				return (0 < categoryNode.ChildCount);
			}
			else if (node is ArchiveItemNode)
			{
				ArchiveItemNode itemNode = (ArchiveItemNode)node;
				return itemNode.Checked;
			}
			return false;
		}

		/// <summary>
		/// Walks roots and their children in current tree order, so the result follows the sorted
		/// order. It relies on every root being an ArchiveCategoryNode and every child an
		/// ArchiveItemNode.
		/// </summary>
		internal IEnumerable<IProjectArchiveItem> GetCheckedItems()
		{
			LList<IProjectArchiveItem> items = new LList<IProjectArchiveItem>();
			for (int nChildIndex = 0; nChildIndex < Sentinel.ChildCount; ++nChildIndex)
			{
				ArchiveCategoryNode categoryNode = (ArchiveCategoryNode)Sentinel.GetChild(nChildIndex);
				for (int nGrandChildIndex = 0; nGrandChildIndex < categoryNode.ChildCount; ++nGrandChildIndex)
				{
					ArchiveItemNode itemNode = (ArchiveItemNode)categoryNode.GetChild(nGrandChildIndex);
					if (!itemNode.Checked)
						continue;
					ProjectArchiveItem item = new ProjectArchiveItem(categoryNode.Category, itemNode.Id);
					items.Add(item);
				}
			}
			return items;
		}

		/// <summary>
		/// Compares the labels of the column-0 cell data, ordinal and case-insensitive. Both
		/// objects must be nodes whose GetValue(0) returns IconLabelTreeTableViewCellData.
		/// </summary>
		private class Comparer : System.Collections.IComparer
		{
			public int Compare(object x, object y)
			{
				string stX = ((IconLabelTreeTableViewCellData)((ITreeTableNode)x).GetValue(0)).Label.ToString();
				string stY = ((IconLabelTreeTableViewCellData)((ITreeTableNode)y).GetValue(0)).Label.ToString();
				return string.Compare(stX, stY, StringComparison.OrdinalIgnoreCase);
			}
			internal static readonly System.Collections.IComparer Singleton = new Comparer();
		}
	}

	/// <summary>
	/// Root-level node for one category; it holds item nodes in insertion order until sorted or
	/// swapped. Its Parent is always null.
	/// </summary>
	internal class ArchiveCategoryNode : ITreeTableNode
	{
		internal ArchiveCategoryNode(ArchiveModel model, IProjectArchiveCategory category)
		{
			Debug.Assert(model != null);
			Debug.Assert(category != null);

			_model = model;
			_category = category;
		}

		internal IProjectArchiveCategory Category
		{
			get { return _category; }
		}

		internal void AddItemNode(ArchiveItemNode itemNode)
		{
			Debug.Assert(itemNode != null);
			_childNodes.Add(itemNode);
		}

		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return _childNodes.Count; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _childNodes[nIndex];
		}

		/// <summary>
		/// Returns -1 for any node that is not an ArchiveItemNode, or for an item not held here.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			if (node is ArchiveItemNode)
			{
				return _childNodes.IndexOf((ArchiveItemNode)node);
			}
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
			{
				// Tri-state result, for example: two children with one checked gives the
				// indeterminate image; all checked gives checked; no children at all gives
				// unchecked.
				bool bHasChecked = false;
				bool bHasUnchecked = false;
				foreach (ArchiveItemNode itemNode in _childNodes)
				{
					if (itemNode.Checked)
						bHasChecked = true;
					else
						bHasUnchecked = true;
				}
				System.Drawing.Image image;
				if (bHasChecked && bHasUnchecked)
					image = Common.IMAGE_INDETERMINATE;
				else if (bHasChecked)
					image = Common.IMAGE_CHECKED;
				else
					image = Common.IMAGE_UNCHECKED;
				return new IconLabelTreeTableViewCellData(image, _category.Name);
			}
			throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		public bool HasChildren
		{
			get { return (0 < ChildCount); }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			ArchiveItemNode temp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = temp;
		}

		#endregion

		private ArchiveModel
			_model;
		private IProjectArchiveCategory
			_category;
		private LList<ArchiveItemNode>
			_childNodes = new LList<ArchiveItemNode>();
	}

	/// <summary>
	/// Leaf node for one item id within a category; the check flag is the only state that changes
	/// after construction.
	/// </summary>
	internal class ArchiveItemNode : ITreeTableNode
	{
		internal ArchiveItemNode(ArchiveCategoryNode parentNode, string stId)
		{
			Debug.Assert(parentNode != null);
			Debug.Assert(stId != null);

			_parentNode = parentNode;
			_stId = stId;
		}

		internal bool Checked
		{
			get { return _bChecked; }
			set { _bChecked = value; }
		}
		internal string Id
		{
			get { return _stId; }
		}

		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return 0; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
			{
				// The name is requested from the category each time the cell is read; it is not
				// cached.
				string stName = _parentNode.Category.GetArchiveItemDisplayName(_stId);
				System.Drawing.Image image = (_bChecked ? Common.IMAGE_CHECKED : Common.IMAGE_UNCHECKED);
				return new IconLabelTreeTableViewCellData(image, stName);
			}
			throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		public bool HasChildren
		{
			get { return false; }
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
		/// A leaf has no children to swap, so any call throws.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion

		private ArchiveCategoryNode
			_parentNode;
		private string
			_stId;
		private bool
			_bChecked;
	}

	/// <summary>
	/// Holds a category and an id as they were given, with nothing checked; GetCheckedItems builds
	/// one per checked node.
	/// </summary>
	internal class ProjectArchiveItem : IProjectArchiveItem
	{
		internal ProjectArchiveItem(IProjectArchiveCategory category, string stId)
		{
			_category = category;
			_stId = stId;
		}

		#region IProjectArchiveItem Members
		public IProjectArchiveCategory Category
		{
			get { return _category; }
		}
		public string Id
		{
			get { return _stId; }
		}
		#endregion

		private IProjectArchiveCategory
			_category;
		private string
			_stId;
	}
}
