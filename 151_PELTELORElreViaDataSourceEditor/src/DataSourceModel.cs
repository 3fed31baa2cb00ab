using System;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DataSourceObject;

namespace PELTELOR.ElreVia.DataSourceEditor
{
	/// <summary>
	/// Implementation of the <see cref="PELTELOR.ElreVia.Controls.Controls.ITreeTableModel"/> interface
	/// for data source browsing support.
	/// </summary>
	/// <remarks>
	/// Consider that a new instance of this class has to be created to apply a new data source.
	/// Don't use <c>Clear()</c> explicitly.
	/// </remarks>
	internal class DataSourceModel : DefaultTreeTableModel
	{
		/// <summary>
		/// Internal update counter. The counter has to be incremented every time the model is
		/// about to be changed.
		/// </summary>
		/// <remarks>
		/// The counter will be used during SetDataSource(..). Because within this method the child nodes 
		/// are added, this causes removing and re-adding the desired node very often. It's too much effort
		/// (with the effect of performance decreasing) to obviate the redrawing every time.
		/// </remarks>
		private int _nUpdateCount;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="bDataSource"></param>
		public DataSourceModel(bool bDataSource)
		{
			// Columns must be added in the order of the COLUMNINDEX constants in
			// DataSourceItemNode (0 name, 1 access rights, 2 default monitoring). Without the flag
			// only the name column exists.
			if (bDataSource == true)
			{
				AddColumn(Strings.Item, HorizontalAlignment.Left, new DataSourceItemRenderer(),
					TextBoxTreeTableViewEditor.TextBox, false);
				AddColumn(Strings.AccessRights, HorizontalAlignment.Center, AccessRightTreeTableViewRenderer.CheckBox,
					AccessRightTreeTableViewEditor.CheckBox, true);
				AddColumn(Strings.MonitorAlways, HorizontalAlignment.Center, VariablesOnlyCheckboxTreeTableViewRenderer.Singleton,
					CheckBoxTreeTableViewEditor.CheckBox, true);
			}
			else
			{
				AddColumn(Strings.Item, HorizontalAlignment.Left, new DataSourceItemRenderer(),
					TextBoxTreeTableViewEditor.TextBox, false);
			}
		}

		/// <summary>
		/// Updates the structured flag of the given item and all of it children (recursively). 
		/// </summary>
		/// <param name="item">
		/// Data source item where the structured flag should be changed.
		/// </param>
		/// <param name="bStructured">
		/// Structured flag, that should be applied on the item and its children.
		/// </param>
		private void UpdateStructured(IDataSourceItem item, bool bStructured)
		{
			// The flag is applied to every descendant, not only direct children. GetItems is
			// called only when the item reports children.
			item.Structured = bStructured;
			if (item.ChildCount > 0)
			{
				IDataSourceItem[] arChildren = item.GetItems();
				foreach (IDataSourceItem child in arChildren)
				{
					UpdateStructured(child, bStructured);
				}
			}
		}

		/// <summary>
		/// Sets the given data source instance in the view.
		/// </summary>
		/// <param name="dataSource">
		/// Data source instance.
		/// </param>
		/// <param name="bStructuredView">
		/// Flag for structured or flat view.
		/// </param>
		/// <param name="bDuringRefresh">
		/// Flag, that specifies if refresh dialog is opened.
		/// </param>
		/// <param name="tag">
		/// Additional refresh information.
		/// </param>
		public void SetDataSource(IDataSource dataSource, bool bStructuredView, bool bDuringRefresh, object tag)
		{
			// The counter is set to 1 instead of being incremented. This suppresses the
			// access-right and monitoring events while all nodes are rebuilt, and it is reset to 0
			// at the end.
			_nUpdateCount = 1;
			ClearRootNodes();

			if (dataSource != null)
			{
				IDataSourceItem[] arItems = null;
				// The refresh-specific item list is used only during a refresh and only if the
				// data source implements IComplexRefreshProvider. Otherwise the ordinary item list
				// is used.
				if (bDuringRefresh == false || !(dataSource is IComplexRefreshProvider))
				{
					arItems = dataSource.GetItems(bStructuredView);
				}
				else
				{
					arItems = (dataSource as IComplexRefreshProvider).GetItemsDuringRefresh(bStructuredView, tag);
				}
				// A null item array leaves the tree empty after the roots were cleared.
				if (arItems != null)
				{
					DataSourceItemNode node;
					foreach (IDataSourceItem item in arItems)
					{
						// The structured flag is pushed down before the node is created, so the
						// renderer shows Name in a structured view and QualifiedName in a flat
						// view for every level.
						this.UpdateStructured( item, bStructuredView );
						node = new DataSourceItemNode(null, item, this) as DataSourceItemNode;
						AddRootNode(node);
					}
				}
			}

			_nUpdateCount = 0;
		}

		/// <summary>
		/// Sets the given data source instance in the view.
		/// </summary>
		/// <param name="dataSource">
		/// Data source instance.
		/// </param>
		/// <param name="bStructuredView">
		/// Flag for structured or flat view.
		/// </param>
		public void SetDataSource(IDataSource dataSource, bool bStructuredView)
		{
			this.SetDataSource(dataSource, bStructuredView, false, null);
		}

		/// <summary>
		/// Looks for the given item path within the current browse tree and returns the path
		/// node array.
		/// </summary>
		/// <param name="stQualifiedName">
		/// Qualified name to be looked up.
		/// </param>
		/// <returns>
		/// Path node array or null if not found.
		/// </returns>
		public DataSourceItemNode[] FindItemNodePath(string stQualifiedName)
		{
			return FindItemNodePath(null, stQualifiedName);
		}

		/// <summary>
		/// Adds (or finds) the given data source item and all it's parents.
		/// </summary>
		/// <param name="item">
		/// Data source item that has to be added.
		/// </param>
		/// <returns>
		/// Node of the added or found data source item.
		/// </returns>
		public DataSourceItemNode AddItem(IDataSourceItem item)
		{
			// Builds the parent chain top-down through recursion. For "A.B.C" with nothing
			// present, A becomes a root node, then B is added under A and C under B. Existing
			// nodes are reused, so a repeated call returns the same node.
			System.Diagnostics.Debug.Assert(item != null, "item != null");

			if (item.Parent == null)
			{
				// Item is a root item -> add it to the browse tree root
				DataSourceItemNode node = FindNodeByPath(item.Path);
				if (node != null)
					return node;
				node = new DataSourceItemNode(null, item, this) as DataSourceItemNode;
				AddRootNode(node);
				return node;
			}
			else
			{
				// Get the parent node or add the parent, if not exisiting
				DataSourceItemNode parent = FindNodeByPath(item.Parent.Path);
				if (parent == null)
					parent = AddItem(item.Parent);
				
				System.Diagnostics.Debug.Assert(parent != null, "parent != null");

				// Check existence of the current item
				DataSourceItemNode node = FindNodeByPath(item.Path);
				// This lookup must come after the parent exists. Searching expands the parent's
				// children from its item, which may already contain this item, and adding it again
				// would duplicate it.
				if (node != null)
					return node;

				// The current item doesn't exist -> add child item
				return parent.AddChildItem(item);
			}
		}

		/// <summary>
		/// Removes the node with the given path from the tree...
		/// </summary>
		/// <param name="path">
		/// Full path of the node to remove.
		/// </param>
		public void RemoveNodeByPath(string path)
		{
			System.Diagnostics.Debug.Assert(path != null, "path != null");

			// A path that is not in the tree is a no-op.
			DataSourceItemNode node = FindNodeByPath(path);
			if (node == null)
				// Node not found -> nothing to do
				return;

			RemoveNode(node);
		}

		/// <summary>
		/// Removes the given node from the tree. All parents in the path which are empty 
		/// now are removed too.
		/// </summary>
		/// <param name="node">
		/// Node to delete.
		/// </param>
		private void RemoveNode(DataSourceItemNode node)
		{
			System.Diagnostics.Debug.Assert(node != null, "node != null");
			
			// Removal climbs the tree and deletes every ancestor left without children. For
			// example, removing C from A.B.C, where B and A each had only that one child, removes
			// all three nodes.
			DataSourceItemNode parent = node._Parent;
			if (parent == null)
			{
				// We are at the top level -> remove node
				RemoveRootNode(node);
			}
			else
			{
				// Remove from the parent's child list
				parent.RemoveChild(node);
				// Parent empty now?
				if (parent.ChildCount == 0)
					// Recursivly remove empty parent
					RemoveNode(parent);
			}
		}

		/// <summary>
		/// Looks for the item with the given path within the current browse tree.
		/// </summary>
		/// <param name="path">
		/// Full path of the item to look up.
		/// </param>
		/// <returns>
		/// Corresponding node or null if not found.
		/// </returns>
		private DataSourceItemNode FindNodeByPath(string path)
		{
			System.Diagnostics.Debug.Assert(path != null, "path != null");
			// Each dot-separated token must equal the Name of one node at successive depth,
			// starting below the sentinel.
			string[] tokens = path.Split('.');
			return FindNodeByPath(Sentinel, tokens, 0);
		}

		/// <summary>
		/// Looks for the item with the given path within the current browse tree.
		/// </summary>
		/// <param name="root">
		/// Root node of the tree to start the search from.
		/// </param>
		/// <param name="tokens">
		/// Token array of the path to look up.
		/// </param>
		/// <param name="tokenIndex">
		/// Current token index (=recursion depth).
		/// </param>
		/// <returns>
		/// Corresponding node or null if not found.
		/// </returns>
		private DataSourceItemNode FindNodeByPath(ITreeTableNode root, string[] tokens, int tokenIndex)
		{
			System.Diagnostics.Debug.Assert(root != null, "root != null");
			System.Diagnostics.Debug.Assert(tokens != null, "tokens != null");
			System.Diagnostics.Debug.Assert(tokenIndex < tokens.Length, "tokenIndex < tokens.Length");

			for (int i = 0; i < root.ChildCount; i++)
			{
				DataSourceItemNode node = root.GetChild(i) as DataSourceItemNode;
				// Name comparison here is ordinal and case-sensitive, while child lists are sorted
				// case-insensitively. The first matching child is followed without trying later
				// siblings.
				if (node != null && node.Item.Name.Equals(tokens[tokenIndex]))
				{
					// Node found -> check if last path item
					if (tokenIndex == tokens.Length - 1)
						return node;
					else
						return FindNodeByPath(node, tokens, tokenIndex+1);
				}
			}
			return null;
		}

		/// <summary>
		/// Looks for the given item path within the current browse tree and returns the path
		/// node array.
		/// </summary>
		/// <param name="node">
		/// Node of the tree to start the search from.
		/// </param>
		/// <param name="stQualifiedName">
		/// Qualified name to be looked up.
		/// </param>
		/// <returns>
		/// Path node array or null if not found.
		/// </returns>
		private DataSourceItemNode[] FindItemNodePath(DataSourceItemNode node, string stQualifiedName)
		{
			// Depth-first search comparing QualifiedName, returning the first match in pre-order.
			// Each visited node loads its children, so a miss expands the whole tree.
			ITreeTableNode root = node != null ? node : Sentinel;
			Debug.Assert(root != null);

			int nChildCount = root.ChildCount;
			for (int i = 0; i < nChildCount; i++)
			{
				DataSourceItemNode childNode = root.GetChild(i) as DataSourceItemNode;

				// Node found?
				if (childNode.Item.QualifiedName == stQualifiedName)
				{
					return GetPath(childNode);
				}

				// Search in the subtree, if not found yet
				DataSourceItemNode[] arPathNodes = FindItemNodePath(childNode, stQualifiedName);
				if (arPathNodes != null)
				{
					return arPathNodes;
				}
			}

			return null;
		}

		private static DataSourceItemNode[] GetPath(DataSourceItemNode node)
		{
			Debug.Assert(node != null);

			// The result runs from the root down to the given node, for example [A, B, C] for C.
			System.Collections.ArrayList tmpList = new System.Collections.ArrayList();
			tmpList.Insert(0, node);
			while (node.Parent != null)
			{
				tmpList.Insert(0, node.Parent);
				node = node.Parent as DataSourceItemNode;
			}
			
			DataSourceItemNode[] arPathNodes = new DataSourceItemNode[tmpList.Count];
			tmpList.CopyTo(arPathNodes);
			
			return arPathNodes;
		}

		/// <summary>
		/// Raises the changed event of the model and the access right changed event.
		/// </summary>
		/// <param name="e">
		/// Event arguments
		/// </param>
		public void RaiseValueChanged(TreeTableModelEventArgs e)
		{
			// The model's changed event always fires. The access-right event fires only when no
			// update is in progress.
			this.RaiseChanged(e);

			this.OnAccessRightChanged(e);
		}

		/// <summary>
		/// Raises the changed event of the model and the default monitoring changed event.
		/// </summary>
		/// <param name="e">
		/// Event arguments
		/// </param>
		public void RaiseDefaultMonitoringChanged(TreeTableModelEventArgs e)
		{
			this.RaiseChanged(e);

			this.OnDefaultMonitoringChanged(e);
		}

		/// <summary>
		/// Raises the access right changed event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		protected void OnAccessRightChanged(EventArgs e)
		{
			// Suppressed while _nUpdateCount is nonzero, that is, during SetDataSource.
			if (_nUpdateCount == 0 && AccessRightChanged != null)
				AccessRightChanged(this, e);
		}

		/// <summary>
		/// Raises the default monitoring changed event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		protected void OnDefaultMonitoringChanged(EventArgs e)
		{
			if (_nUpdateCount == 0 && DefaultMonitoringChanged != null)
				DefaultMonitoringChanged(this, e);
		}


		/// <summary>
		/// Raised when an access right of an item within this model has been changed.
		/// </summary>
		public event EventHandler AccessRightChanged;
		/// <summary>
		/// Raised when the default monitoring of an item within this model has been changed.
		/// </summary>
		public event EventHandler DefaultMonitoringChanged;
	}
}
