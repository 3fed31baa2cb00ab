/*
 * Provides the tree-table models of the input assistant dialog. The category model builds the left
 * list from the target's categories: it hands the scope to built-in categories and skips any
 * category that is empty. The item model shows the selected category's items as nodes whose
 * children are fetched once, on first access. It rebuilds its columns from the display flags,
 * finds the node path to a qualified name, sorts by a clicked column, and remembers column widths
 * by kind in a static table. The text search model scans the flat item lists of the categories for
 * a substring and drops entries that repeat within a category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// The categories of the dialog's left list: those of the target that are not empty for the
	/// scope's object.
	/// </summary>
	internal class InputAssistantCategoryModel : TreeTableModel
	{
		/// <summary>
		/// The categories kept here are the non-empty ones, in the order their root nodes were
		/// added, so entry i matches root node i.
		/// </summary>
		private IInputAssistantCategory[] _categories;

		public InputAssistantCategoryModel(IInputAssistantTarget target, InputAssistantScope scope)
		{
			// The category list has one column with no header.
			AddColumn(string.Empty, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, null, false);
			List<IInputAssistantCategory> categories = new List<IInputAssistantCategory>();
			// A null target, or a null array from it, leaves both the list and the node set empty.
			IInputAssistantCategory[] all = target != null ? target.GetInputAssistantCategories() : null;
			if (all != null)
			{
				foreach (IInputAssistantCategory category in all)
				{
					if (category == null)
						continue;
					// The scope is set before IsEmpty is asked, so a built-in category answers for
					// this dialog's object and application.
					if (category is IBuidInInputAssistantCategory)
						((IBuidInInputAssistantCategory)category).AssistantScope = scope;
					if (category.IsEmpty(scope.ProjectHandle, scope.ObjectGuid))
						continue;
					categories.Add(category);
					AddRootNode(new InputAssistantCategoryNode(category));
				}
			}
			_categories = categories.ToArray();
		}

		public IInputAssistantCategory[] Categories
		{
			get { return _categories; }
		}
	}

	/// <summary>
	/// Each category is shown as a leaf: it has no parent, no children and one value.
	/// </summary>
	internal class InputAssistantCategoryNode : ITreeTableNode
	{
		private IInputAssistantCategory _category;

		public InputAssistantCategoryNode(IInputAssistantCategory category)
		{
			_category = category;
		}

		public IInputAssistantCategory Category
		{
			get { return _category; }
		}

		public int ChildCount { get { return 0; } }
		public bool HasChildren { get { return false; } }
		public ITreeTableNode Parent { get { return null; } }
		/// <summary>
		/// A node without children has no valid index, so every call throws.
		/// </summary>
		public ITreeTableNode GetChild(int nIndex) { throw new ArgumentOutOfRangeException("nIndex"); }
		public int GetIndex(ITreeTableNode node) { return -1; }
		/// <summary>
		/// Every column index gives the category name, because the model has only one column.
		/// </summary>
		public object GetValue(int nColumnIndex) { return _category.Name; }
		public bool IsEditable(int nColumnIndex) { return false; }
		public void SetValue(int nColumnIndex, object value) { }
		public void SwapChildren(int nIndex1, int nIndex2) { }
	}

	/// <summary>
	/// An entry in the item or result list; its children are the entry's own items, made when
	/// first asked for.
	/// </summary>
	internal class InputAssistantItemNode : ITreeTableNode
	{
		private IInputAssistantItem _item;
		private ITreeTableNode _parent;
		private InputAssistantItemModel _model;
		/// <summary>
		/// This stays null until Children is first read; it is then built once and reused.
		/// </summary>
		private List<InputAssistantItemNode> _children;

		public InputAssistantItemNode(IInputAssistantItem item, ITreeTableNode parent, InputAssistantItemModel model)
		{
			_item = item;
			_parent = parent;
			_model = model;
		}

		public IInputAssistantItem Item
		{
			get { return _item; }
		}

		private List<InputAssistantItemNode> Children
		{
			get
			{
				// GetItems is called only on first access, so items that change later are not
				// reflected in an existing node.
				if (_children == null)
				{
					_children = new List<InputAssistantItemNode>();
					IInputAssistantItem[] items = _item.GetItems();
					if (items != null)
						foreach (IInputAssistantItem child in items)
							_children.Add(new InputAssistantItemNode(child, this, _model));
				}
				return _children;
			}
		}

		public int ChildCount { get { return Children.Count; } }
		public bool HasChildren { get { return ChildCount > 0; } }
		public ITreeTableNode Parent { get { return _parent; } }
		public ITreeTableNode GetChild(int nIndex) { return Children[nIndex]; }
		/// <summary>
		/// A node of another type or one not in the list gives -1.
		/// </summary>
		public int GetIndex(ITreeTableNode node) { return Children.IndexOf(node as InputAssistantItemNode); }
		public bool IsEditable(int nColumnIndex) { return false; }
		public void SetValue(int nColumnIndex, object value) { }

		/// <summary>
		/// Reading Children forces the list to be built, so the swap works on the cached list even
		/// before it has been displayed.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			InputAssistantItemNode node = Children[nIndex1];
			Children[nIndex1] = Children[nIndex2];
			Children[nIndex2] = node;
		}

		public virtual object GetValue(int nColumnIndex)
		{
			// Without a model, as with text search nodes, every column is treated as the name
			// column.
			string stColumn = _model != null ? _model.GetColumnKind(nColumnIndex) : "Name";
			switch (stColumn)
			{
				case "Type":
					return _item.Type;
				case "Origin":
					// Only items that implement IInputAssistantItem5 have an origin; all others
					// show an empty cell.
					return _item is IInputAssistantItem5 ? ((IInputAssistantItem5)_item).Origin : null;
				case "Address":
					InputAssistantItemBase itemBase = _item as InputAssistantItemBase;
					return itemBase != null && itemBase.Address != null ? itemBase.Address.ToString() : null;
				default:
					// The default case covers "Name" and any unknown kind, giving the icon and the
					// name that the icon-label renderer draws.
					Icon icon = _item.Icon;
					return new IconLabelTreeTableViewCellData(icon != null ? icon.ToBitmap() : null, _item.Name);
			}
		}
	}

	/// <summary>
	/// The entries of the selected category: name, and type, origin and address where shown.
	/// </summary>
	internal class InputAssistantItemModel : TreeTableModel
	{
		/// <summary>
		/// The widths are static and keyed by column kind rather than index, so they carry over
		/// between instances, and a width follows its column when others are hidden. For example,
		/// Type saved at index 1 is restored at index 1 or 2.
		/// </summary>
		private static readonly Dictionary<string, int> s_columnWidths = new Dictionary<string, int>();

		private int _nProjectHandle;
		private Guid _objectGuid;
		private TreeTableView _view;
		private bool _bDisplayAddress;
		private bool _bDisplayOrigin;
		private bool _bDisplayType;
		private List<string> _columnKinds = new List<string>();
		/// <summary>
		/// A value of -1 means no column has been sorted yet, so the first click always sorts
		/// ascending.
		/// </summary>
		private int _nSortColumn = -1;
		private bool _bSortDescending;

		public InputAssistantItemModel(int nProjectHandle, Guid objectGuid, bool bDisplayAddress, bool bDisplayOrigin, bool bDisplayType, TreeTableView view)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_view = view;
			_bDisplayAddress = bDisplayAddress;
			_bDisplayOrigin = bDisplayOrigin;
			_bDisplayType = bDisplayType;
			UpdateColumns();
		}

		public bool bDisplayAddress
		{
			get { return _bDisplayAddress; }
			set { _bDisplayAddress = value; UpdateColumns(); }
		}

		public bool bDisplayOrigin
		{
			get { return _bDisplayOrigin; }
			set { _bDisplayOrigin = value; UpdateColumns(); }
		}

		public bool bDisplayType
		{
			get { return _bDisplayType; }
			set { _bDisplayType = value; UpdateColumns(); }
		}

		internal string GetColumnKind(int nColumnIndex)
		{
			// An index out of range is treated as the name column.
			return nColumnIndex >= 0 && nColumnIndex < _columnKinds.Count ? _columnKinds[nColumnIndex] : "Name";
		}

		private void UpdateColumns()
		{
			List<string> kinds = new List<string>();
			kinds.Add("Name");
			if (_bDisplayType)
				kinds.Add("Type");
			if (_bDisplayOrigin)
				kinds.Add("Origin");
			if (_bDisplayAddress)
				kinds.Add("Address");
			// The kinds are always added in the order Name, Type, Origin, Address, so the same
			// count and the same members mean the same list. Setting a flag to the value it
			// already has therefore leaves the columns untouched.
			if (kinds.Count == _columnKinds.Count && kinds.TrueForAll(_columnKinds.Contains))
				return;
			// Columns are removed from the last one down until none is left.
			while (ColumnCount > 0)
				RemoveColumn(ColumnCount - 1);
			_columnKinds = kinds;
			foreach (string stKind in kinds)
			{
				// Only the name column gets the icon-label renderer, which matches the cell data
				// GetValue returns for it.
				ITreeTableViewRenderer renderer = stKind == "Name" ? (ITreeTableViewRenderer)IconLabelTreeTableViewRenderer.NormalString : LabelTreeTableViewRenderer.NormalString;
				// The header text is looked up by "Column" plus the kind, for example
				// "ColumnType".
				AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Column" + stKind), HorizontalAlignment.Left, renderer, null, false);
			}
		}

		/// <summary>Shows the entries of the category, as a tree where bStructuredView.</summary>
		public void SetCategory(IInputAssistantCategory category, bool bStructuredView, InputAssistantScope scope)
		{
			// The scope is passed on only when one is given; otherwise the category keeps the
			// scope it already has.
			if (category is IBuidInInputAssistantCategory && scope != null)
				((IBuidInInputAssistantCategory)category).AssistantScope = scope;
			// A null category, or null items, leaves the list empty.
			IInputAssistantItem[] items = category != null ? category.GetItems(bStructuredView, _nProjectHandle, _objectGuid) : null;
			List<InputAssistantItemNode> nodes = new List<InputAssistantItemNode>();
			if (items != null)
				foreach (IInputAssistantItem item in items)
					if (item != null)
						nodes.Add(new InputAssistantItemNode(item, null, this));
			// The new nodes replace all existing roots.
			SetRootNodes(nodes.ToArray());
		}

		public void SetRootNodes(InputAssistantItemNode[] nodes)
		{
			ClearRootNodes();
			if (nodes != null)
				foreach (InputAssistantItemNode node in nodes)
					AddRootNode(node);
		}

		/// <summary>The nodes from a root down to the entry with the qualified name; null where none has it.</summary>
		public InputAssistantItemNode[] FindItemNodePath(string stQualifiedName)
		{
			if (string.IsNullOrEmpty(stQualifiedName))
				return null;
			List<InputAssistantItemNode> path = new List<InputAssistantItemNode>();
			// Each root is searched in turn, and the first path found is returned.
			for (int i = 0; i < Sentinel.ChildCount; i++)
			{
				if (FindPath(Sentinel.GetChild(i) as InputAssistantItemNode, stQualifiedName, path, 0))
					return path.ToArray();
			}
			return null;
		}

		private static bool FindPath(InputAssistantItemNode node, string stQualifiedName, List<InputAssistantItemNode> path, int nDepth)
		{
			// The depth limit stops the descent below the ninth level (depths 0 to 8), so deeper
			// entries are not found.
			if (node == null || nDepth > 8)
				return false;
			path.Add(node);
			// For example, when looking for "A.B.C": root "A" does not match but is a prefix, so
			// it is opened; child "A.X" is skipped; "A.B" is opened; "A.B.C" matches. The path
			// returned is [A, A.B, A.B.C]. Nodes with an empty qualified name are always opened.
			if (string.Equals(node.Item.QualifiedName, stQualifiedName, StringComparison.OrdinalIgnoreCase))
				return true;
			// Only entries whose name leads to the one looked for are opened.
			if (stQualifiedName.StartsWith(node.Item.QualifiedName + ".", StringComparison.OrdinalIgnoreCase) || node.Item.QualifiedName.Length == 0)
			{
				for (int i = 0; i < node.ChildCount; i++)
					if (FindPath(node.GetChild(i) as InputAssistantItemNode, stQualifiedName, path, nDepth + 1))
						return true;
			}
			// This node did not lead to a match, so it is taken off the path before a sibling is
			// tried.
			path.RemoveAt(path.Count - 1);
			return false;
		}

		/// <summary>Sorts by the column; a second click on it reverses the order.</summary>
		public void Sort(int nColumnIndex)
		{
			// Clicking column 1 sorts it ascending, a second click sorts it descending and a third
			// ascending again. Clicking column 2 after that starts ascending.
			_bSortDescending = nColumnIndex == _nSortColumn && !_bSortDescending;
			_nSortColumn = nColumnIndex;
			// The comparer is applied from the invisible root.
			Sort(Sentinel, true, new NodeComparer(nColumnIndex, _bSortDescending));
		}

		private class NodeComparer : IComparer
		{
			private int _nColumn;
			private bool _bDescending;

			public NodeComparer(int nColumn, bool bDescending)
			{
				_nColumn = nColumn;
				_bDescending = bDescending;
			}

			public int Compare(object x, object y)
			{
				object vx = ((ITreeTableNode)x).GetValue(_nColumn);
				object vy = ((ITreeTableNode)y).GetValue(_nColumn);
				// Values are compared as text with case ignored and null treated as empty, so
				// numbers sort as strings: "10" comes before "9".
				int n = string.Compare(vx != null ? vx.ToString() : string.Empty, vy != null ? vy.ToString() : string.Empty, StringComparison.OrdinalIgnoreCase);
				return _bDescending ? -n : n;
			}
		}

		public void SaveColumnWidths()
		{
			if (_view == null)
				return;
			// The loop is bounded by both the view's columns and the model's kinds, so a mismatch
			// between them cannot index past either list.
			for (int i = 0; i < _view.Columns.Count && i < _columnKinds.Count; i++)
				s_columnWidths[_columnKinds[i]] = _view.Columns[i].Width;
		}

		public void RestoreColumnWidths()
		{
			if (_view == null)
				return;
			// Kinds with no saved width keep their current width.
			int nWidth;
			for (int i = 0; i < _view.Columns.Count && i < _columnKinds.Count; i++)
				if (s_columnWidths.TryGetValue(_columnKinds[i], out nWidth))
					_view.Columns[i].Width = nWidth;
		}
	}

	/// <summary>An entry found by the text search, with the category it comes from.</summary>
	internal class TextSearchItemNode : InputAssistantItemNode
	{
		/// <summary>
		/// The category is kept so the result list can show where each entry comes from.
		/// </summary>
		private IInputAssistantCategory _category;

		/// <summary>
		/// The node gets no parent and no model, so the base GetValue treats every column as the
		/// name column.
		/// </summary>
		public TextSearchItemNode(IInputAssistantItem item, IInputAssistantCategory category)
			: base(item, null, null)
		{
			_category = category;
		}

		public IInputAssistantCategory Category
		{
			get { return _category; }
		}

		/// <summary>The name, and in the second column the category as the Categories tab names it.</summary>
		public override object GetValue(int nColumnIndex)
		{
			// Column 0 gives the icon and name from the base class; column 1 gives the category
			// name.
			return nColumnIndex == 1 ? _category.Name : base.GetValue(nColumnIndex);
		}

		public new int ChildCount { get { return 0; } }
	}

	/// <summary>
	/// The text search: the entries of the categories (or of the one chosen) whose name holds the
	/// text, case ignored.
	/// </summary>
	internal class TextSearchItemModel : TreeTableModel
	{
		private IInputAssistantCategory[] _categories;
		private InputAssistantScope _scope;
		private TreeTableView _view;

		public TextSearchItemModel(IInputAssistantCategory[] categories, InputAssistantScope scope, TreeTableView view)
		{
			// A null array is replaced by an empty one, so Find can loop without a null check.
			_categories = categories ?? new IInputAssistantCategory[0];
			_scope = scope;
			_view = view;
		}

		public void Initialize()
		{
			// Columns are added only the first time this is called.
			if (ColumnCount == 0)
			{
				AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnName"), HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, null, false);
				AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnCategory"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, null, false);
			}
		}

		public void SetRootNodes(TextSearchItemNode[] nodes)
		{
			ClearRootNodes();
			if (nodes != null)
				foreach (TextSearchItemNode node in nodes)
					AddRootNode(node);
		}

		/// <returns>The number of entries found.</returns>
		public int Find(string stText, InputAssistantDialog.TextSearchFilterItem filter, out bool bAborted)
		{
			bAborted = false;
			List<TextSearchItemNode> found = new List<TextSearchItemNode>();
			// The keys already listed, used so that one entry appears once per category.
			Dictionary<string, bool> seen = new Dictionary<string, bool>();
			// Null or empty text finds nothing, and the list is cleared.
			if (!string.IsNullOrEmpty(stText))
			{
				foreach (IInputAssistantCategory category in _categories)
				{
					// A filter with a category restricts the search to that category; a null
					// filter, or one without a category, searches all.
					if (filter != null && filter.Category != null && filter.Category != category)
						continue;
					// Items are taken from the flat list (false), so nested entries are found only
					// as the category lists them flat.
					IInputAssistantItem[] items = category.GetItems(false, _scope.ProjectHandle, _scope.ObjectGuid);
					if (items == null)
						continue;
					foreach (IInputAssistantItem item in items)
					{
						// The match is a case-insensitive substring: "tim" matches "Timer".
						if (item == null || item.Name == null || item.Name.IndexOf(stText, StringComparison.OrdinalIgnoreCase) < 0)
							continue;
						// The key joins the category name and the qualified name, so the same
						// entry found in two categories is listed twice, but only once within one
						// category.
						string stKey = category.Name + "\n" + item.QualifiedName;
						if (seen.ContainsKey(stKey))
							continue;
						seen[stKey] = true;
						found.Add(new TextSearchItemNode(item, category));
					}
				}
			}
			// The results replace the previous ones, and the count returned equals the number of
			// root nodes.
			SetRootNodes(found.ToArray());
			return found.Count;
		}
	}
}
