/*
 * Builds the tree model behind the tool box view, with category nodes as roots and item nodes as
 * their leaves. Rebuild gathers items from the given sources in order and compares them with the
 * previous list. It only clears and regrows the tree when the list differs; otherwise it calls
 * Update. Update polls each item's Enabled flag and raises a change event only when the flag has
 * flipped. Item nodes are added through their category's AddChild, which raises the insert event,
 * so the tree view follows each change.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;


namespace PELTELOR.ElreVia.ToolBox
{
	/// <summary>
	/// Categories are the root nodes and items are their children. Items keep the order
	/// their sources return them in.
	/// </summary>
	internal class ToolBoxTreeTableModel : AbstractTreeTableModel
	{
		/// <summary>
		/// Flat item list from the last rebuild, including items with no category, which get no
		/// node; it is compared element by element against the next gathered list.
		/// </summary>
		private LList<IToolBoxItem> _currentItems = new LList<IToolBoxItem>();

		// There are no other public constructors and this class will always be used privately via the containing view.    
		internal ToolBoxTreeTableModel() 
		{
			// The only column; both node types serve just column index 0 and throw for any other
			// index.
			UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, ToolBoxTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);	
		}

		// Find the node in the model that corresponds to the current item. May return null.
		internal ToolBoxItemNode FindItemNode(IToolBoxItem value)
		{
			// A linear scan using Equals.
			for (int i = 0; i < Sentinel.ChildCount; i++)
			{
				// Root nodes are the category nodes.
				ITreeTableNode categoryNode = Sentinel.GetChild(i);
				for (int j = 0; j < categoryNode.ChildCount; j++)
				{
					// A child of any other node type is skipped rather than cast.
					ToolBoxItemNode itemNode = categoryNode.GetChild(j) as ToolBoxItemNode;
					// Item nodes never hold a null item, so a null value matches nothing and the
					// method returns null.
					if (itemNode != null && object.Equals(itemNode.ToolBoxItem, value))
					{
						return itemNode;
					}
				}
			}
			return null;
		}

		// Rebuilds the model with a new set of items, returning the first item (if any).
		internal ToolBoxItemNode Rebuild(System.Collections.Generic.IEnumerable<IHasToolBoxItems> activeHTBIs)
		{ 
			// Gather items from activeHTBIs
            LList<IToolBoxItem> items = new LList<IToolBoxItem>();
			// A null source list yields no items; if the current list is also empty, the update
			// path is taken and null is returned.
			if (activeHTBIs != null)
			{
				foreach (IHasToolBoxItems htbi in activeHTBIs)
				{
					// A source whose ToolBoxItems getter throws contributes nothing, and the
					// remaining sources are still gathered.
					try
					{
						IToolBoxItem[] htbiItems = htbi.ToolBoxItems;
						if (htbiItems != null)
							items.AddRange(htbiItems);
					}
					catch {}
				}
			}

			// If the items are identical then just update
			bool bRebuild = false;
			// The loop runs at most once and acts as a block that can be left early; the inner
			// break only leaves the element loop, and the final break ends the block. Example:
			// current [A, B] and new [A, C] differ at index 1, so the tree is rebuilt; a new [A,
			// B] only updates.
			for (;;) // once
			{
				if (items.Count != _currentItems.Count)
				{
					bRebuild = true;
					break;
				}
				for (int i = 0; i < items.Count; i++)
				{
					if (!object.Equals(items[i], _currentItems[i]))
					{
						bRebuild = true;
						break;
					}
				}
				break;
			}
			if (!bRebuild)
			{
				// Returning null leaves the caller's selection untouched.
				Update();
				return null;
			}

			// Rebuild the model
			_currentItems = items;

			// Rebuild the tree view
			UnderlyingModel.ClearRootNodes();
			// Keeps one node per category, so root order follows each category's first appearance.
			// Example: items X(cat1), Y(cat2), Z(cat1) give roots cat1 [X, Z] and cat2 [Y].
			LDictionary<IToolBoxCategory, ToolBoxCategoryNode> hashCategoryToNodeMap = new LDictionary<IToolBoxCategory, ToolBoxCategoryNode>();
			ToolBoxItemNode itemNodeToBeSelected = null;
			ToolBoxCategoryNode categoryNode;
			foreach (IToolBoxItem item in items)
			{
				// Such items stay in the current list but get no node, so FindItemNode cannot find
				// them.
				if (item.Category == null)
					continue;
				hashCategoryToNodeMap.TryGetValue(item.Category, out categoryNode);
				// Null after the lookup means this category has no node yet.
				if (categoryNode == null)
				{
					categoryNode = new ToolBoxCategoryNode(this, item.Category);
					UnderlyingModel.AddRootNode(categoryNode);
					hashCategoryToNodeMap[item.Category] = categoryNode;
				}
				ToolBoxItemNode itemNode = new ToolBoxItemNode(this, categoryNode, item);
				// Every item is inserted into the tree; a disabled one is drawn greyed until it is
				// enabled.
				categoryNode.AddChild(itemNode);
				// The first item placed in the tree, in gather order, is the one returned for
				// selection.
				if (itemNodeToBeSelected == null)
					itemNodeToBeSelected = itemNode;
			}

			// Return the node to be selected
			return itemNodeToBeSelected;
		}

		// Updates the GUI
		internal void Update()
		{ 
			// Propagates to child nodes
			for (int i = 0; i < Sentinel.ChildCount; i++)
			{
				// Root nodes of any other type are skipped.
				ToolBoxCategoryNode categoryNode = Sentinel.GetChild(i) as ToolBoxCategoryNode;
				if (categoryNode != null)
				{
					categoryNode.Update();
				}
			}
		}
	}

	/// <summary>
	/// Root node for one category; it has no parent, and its children are added only through
	/// AddChild.
	/// </summary>
	internal class ToolBoxCategoryNode : ITreeTableNode2
	{
		private LList<ToolBoxItemNode> _children = new LList<ToolBoxItemNode>();

		internal ToolBoxCategoryNode(ToolBoxTreeTableModel model, IToolBoxCategory tbc)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			if (tbc == null)
				throw new ArgumentNullException("tbc");

			Model = model;
			ToolBoxCategory = tbc;
		}

		internal ToolBoxTreeTableModel Model
		{
			get;
			private set;
		}

		internal IToolBoxCategory ToolBoxCategory
		{
			get;
			private set;
		}

		#region Implementation: ITreeTableNode

		public int ChildCount
		{
			get
			{
				return _children.Count;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _children[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
			if (node is ToolBoxItemNode)
				return _children.IndexOf((ToolBoxItemNode)node);
			return -1; // Not entirely correct, but better than raising exceptions.
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex != 0)
				throw new ArgumentOutOfRangeException("nColumnIndex");
			return ToolBoxCategory;
		}

		public bool HasChildren
		{
			get
			{
				return _children.Count > 0;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		/// <summary>
		/// Swaps two entries in place and raises no model event.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			ToolBoxItemNode tmp = _children[nIndex1];
			_children[nIndex1] = _children[nIndex2];
			_children[nIndex2] = tmp;
		}
		#endregion

		#region Implementation: ITreeTableNode2
		public string GetToolTipText(int nColumnIndex)
		{
			if (nColumnIndex != 0)
				throw new ArgumentNullException("nColumnIndex");
			return ToolBoxCategory.Description ?? string.Empty;
		}
		#endregion

		internal void Update()
		{
			foreach (ToolBoxItemNode child in _children)
			{
				child.Update();
			}
		}

		internal void AddChild(ToolBoxItemNode itemNode)
		{
			// Add the item and notify of the insert
			_children.Add(itemNode);
			// The new child's index is Count - 1, so a third child is reported at index 2.
			Model.RaiseInserted(new TreeTableModelEventArgs(this, _children.Count-1, itemNode));
		}
	}

	/// <summary>
	/// Leaf node for one item; it has no children, and every child operation either reports none or
	/// throws.
	/// </summary>
	internal class ToolBoxItemNode : ITreeTableNode2
	{
		private ToolBoxCategoryNode _parent;
		private System.Drawing.Image _image;
		/// <summary>
		/// Enabled value seen at the last check, so Update raises a change only on a transition.
		/// </summary>
		private bool _enabled;
		
		internal ToolBoxItemNode(ToolBoxTreeTableModel model, ToolBoxCategoryNode parent, IToolBoxItem tbi)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			if (parent == null)
				throw new ArgumentNullException("parent");
			if (tbi == null)
				throw new ArgumentNullException("tbi");
			Model = model;
			_parent = parent;
			ToolBoxItem = tbi;
			// The icon is converted to an image once, when the node is created; an item without an
			// icon gets null.
			_image = ToolBoxItem.SmallIcon != null ? System.Drawing.Bitmap.FromHicon(ToolBoxItem.SmallIcon.Handle) : null;
			_enabled = ToolBoxItem.Enabled;
		}

		internal ToolBoxTreeTableModel Model
		{
			get;
			private set;
		}

		internal IToolBoxItem ToolBoxItem
		{
			get;
			private set;
		}

		#region Implementation: ITreeTableNode
		public int ChildCount
		{
			get
			{
				return 0;
			}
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
			if (nColumnIndex != 0)
				throw new ArgumentOutOfRangeException("nColumnIndex");
			return ToolBoxItem;
		}

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return _parent;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion

		#region Implementation: ITreeTableNode2
		public string GetToolTipText(int nColumnIndex)
		{
			if (nColumnIndex != 0)
				throw new ArgumentNullException("nColumnIndex");
			return ToolBoxItem.Description ?? string.Empty;
		}
		#endregion

		/// <summary>
		/// Polls the item. Example: Enabled going from false to true raises one change event; the
		/// next call sees equal values and does nothing.
		/// </summary>
		internal void Update()
		{
			// Check whether the 'Enabled' flag has changed
			if (ToolBoxItem.Enabled != _enabled)
			{
				_enabled = ToolBoxItem.Enabled;
				// The change event names this node, with no parent and an index of -1.
				Model.RaiseChanged(new TreeTableModelEventArgs(null,-1,this));
			}
		}
	}
}
