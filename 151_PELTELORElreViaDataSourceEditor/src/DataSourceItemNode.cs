using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DataSourceObject;

namespace PELTELOR.ElreVia.DataSourceEditor
{
	/// <summary>
	/// Implementation of the <see cref="ITreeTableNode"/> interface.
	/// </summary>
	internal class DataSourceItemNode : ITreeTableNode, IComparable
	{
		/// <summary>
		/// Column index constant for the "name" column.
		/// </summary>
		internal const int COLUMNINDEX_NAME = 0;
		/// <summary>
		/// Column index constant for the "access rights" column.
		/// </summary>
		internal const int COLUMNINDEX_ACCESS_RIGHTS = 1;
		/// <summary>
		/// Column index constant for the "default monitoring" column.
		/// </summary>
		internal const int COLUMNINDEX_DEFAULT_MONITORING = 2;

		private DataSourceModel _model;
		private IDataSourceItem _item;
		private DataSourceItemNode _parent;
		private List<ITreeTableNode> _children;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parent">Optional parent node</param>
		/// <param name="item">Data source item.</param>
		public DataSourceItemNode(DataSourceItemNode parent, IDataSourceItem item, DataSourceModel model)
		{
			if (item == null) throw new ArgumentNullException("item");
			_item = item;
			_parent = parent;
			_model = model;
		}

		/// <summary>
		/// Current data source item.
		/// </summary>
		public IDataSourceItem Item
		{
			get { return _item; }
		}
		
		public bool HasChildren 
		{
			get { return ChildCount > 0; }
		}

		#region ITreeTableNode Members

		public int ChildCount
		{
			// Reading ChildCount, and therefore HasChildren, loads the children from the item on
			// first access.
			get { FillChildren(); return _children.Count; }
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLUMNINDEX_NAME:
					return _item;
					
				case COLUMNINDEX_ACCESS_RIGHTS:
					if (this._item is IVariableDataSourceItem)
						return (this._item as IVariableDataSourceItem).AccessRight;
					return DataSourceAccessRights.NotSet;

				case COLUMNINDEX_DEFAULT_MONITORING:
					// Only a case-insensitive "true" counts as checked. Any other attribute value,
					// or a missing attribute, reads as false.
					if (this._item is IVariableDataSourceItem && this._item.HasAttribute("MonitorByDefault"))
						return string.Compare(this._item.GetAttributeValue("MonitorByDefault"),
											  "true", StringComparison.OrdinalIgnoreCase) == 0;
					return false;
		
				default:		
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// A null value throws before the column is checked, even for the name column.
			if (value == null) throw new ArgumentNullException("value");
			switch (nColumnIndex)
			{
				case COLUMNINDEX_NAME:
					throw new ArgumentOutOfRangeException("nColumnIndex");
										
				case COLUMNINDEX_ACCESS_RIGHTS:
					// Non-variable items and values of another type are ignored without raising
					// any event.
					if (this._item is IVariableDataSourceItem && value is DataSourceAccessRights)
					{
						(this._item as IVariableDataSourceItem).AccessRight = (DataSourceAccessRights)value;
						RaiseValueChanged();
					}
					break;

				case COLUMNINDEX_DEFAULT_MONITORING:
					if (this._item is IVariableDataSourceItem && this._item.HasAttribute("MonitorByDefault") && value is bool)
					{
						// The attribute is only replaced, never created. Items without it keep no
						// monitoring setting, matching IsEditable. The value is stored as
						// lowercase "true" or "false".
						this._item.RemoveAttribute("MonitorByDefault");
						if ((bool)value)
							this._item.AddAttribute("MonitorByDefault", "true");
						else
							this._item.AddAttribute("MonitorByDefault", "false");
						this.RaiseDefaultMonitoringChanged();
					}
					break;

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public int GetIndex(ITreeTableNode node)
		{
			FillChildren();
			return _children.IndexOf(node);
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			FillChildren();
			// Swap the internal order of the child list
			ITreeTableNode temp = _children[nIndex1];
			_children[nIndex1] = _children[nIndex2];
			_children[nIndex2] = temp;
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			FillChildren();
			return _children[nIndex];
		}

		public bool IsEditable(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLUMNINDEX_NAME:
					return false;
					
				case COLUMNINDEX_ACCESS_RIGHTS:
					// A variable whose access right is NotSet cannot be edited.
					return this._item is IVariableDataSourceItem && (this._item as IVariableDataSourceItem).AccessRight != DataSourceAccessRights.NotSet;

				case COLUMNINDEX_DEFAULT_MONITORING:
					return this._item is IVariableDataSourceItem && this._item.HasAttribute("MonitorByDefault");
											
				default:		
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public ITreeTableNode Parent
		{
			get
			{
				return _parent;
			}
		}
		#endregion

		/// <summary>
		/// Fills the child ndoes of this node with the help of 
		/// the children of the used data source item.
		/// </summary>
		private void FillChildren()
		{
			// Children are loaded only once, and later changes come only through AddChildItem and
			// RemoveChild. A null item list gives an empty child list.
			if (_children == null)
			{
				IDataSourceItem[] children = _item.GetItems();
				if (children != null)
				{
					_children = new List<ITreeTableNode>(children.Length);
					for (int i = 0; i < children.Length; i++)
					{
						// The child is skipped when it carries "DataSource" without
						// "DataSourceShowInEditor", when it carries "DataSourceHiddenItem", or
						// when its type ends with "__UNION" in any letter case.
						IDataSourceItem childItem = children[i];

						// Add the child if it's allowed
						if ((!childItem.HasAttribute("DataSource") 
							|| childItem.HasAttribute("DataSourceShowInEditor"))
							&& !childItem.HasAttribute("DataSourceHiddenItem")
							&& (childItem.Type == null || !childItem.Type.ToUpperInvariant().EndsWith("__UNION")))
						{
							_children.Add(new DataSourceItemNode(this, children[i], Model));
						}
					}
				}
				else
				{
					_children = new List<ITreeTableNode>();
				}
			}
		}

		/// <summary>
		/// Data source model of this node.
		/// </summary>
		private DataSourceModel Model
		{
			get { return _model; }
		}

		/// <summary>
		/// Returns the tree view model event arguments for this node.
		/// </summary>
		private TreeTableModelEventArgs CreateEventArgs()
		{
			// A root node has no parent, so its index is taken from the model's sentinel.
			return new TreeTableModelEventArgs(Parent, Parent != null ? 
				Parent.GetIndex(this) : _model.Sentinel.GetIndex(this), this);
		}

		/// <summary>
		/// Raises the <see cref="DataSourceModel.RaiseValueChanged"/> event.
		/// </summary>
		private void RaiseValueChanged()
		{
			Model.RaiseValueChanged(CreateEventArgs());
		}

		/// <summary>
		/// Raises the <see cref="DataSourceModel.DefaultMonitoringChanged"/> event.
		/// </summary>
		private void RaiseDefaultMonitoringChanged()
		{
			Model.RaiseDefaultMonitoringChanged(CreateEventArgs());
		}

		#region IComparable Members

		public int CompareTo(object obj)
		{
			// This comparison is culture-sensitive and case-aware, unlike CompareItemsByName.
			string stCurrentName = _item.Name;
			string stToComapreName = ((DataSourceItemNode)obj)._item.Name;
			return stCurrentName.CompareTo(stToComapreName);
        }

		#endregion

		#region Internal utility methods

		/// <summary>
		/// Current parent node
		/// </summary>
		internal DataSourceItemNode _Parent 
		{
			get { return _parent; }
		}

		/// <summary>
		/// Internally delete given child node.
		/// </summary>
		/// <param name="node">Node to remove</param>
		internal void RemoveChild(ITreeTableNode node)
		{
			System.Diagnostics.Debug.Assert(node != null, "node != null");
			// The index is taken before removal, so the removed event carries the node's old
			// position.
			int nOldIndex = GetIndex(node);
			System.Diagnostics.Debug.Assert(nOldIndex >= 0 && nOldIndex < ChildCount, "oldIndex >= 0 && oldIndex < ChildCount");

			_children.RemoveAt(nOldIndex);
			Model.RaiseRemoved(new TreeTableModelEventArgs(this, nOldIndex, node));
		}

		/// <summary>
		/// Adds the given data source item too the current parent and sorts all items alpahbetically.
		/// </summary>
		/// <param name="item">Data source item to add.</param>
		/// <returns>The added data source item.</returns>
		internal DataSourceItemNode AddChildItem(IDataSourceItem item)
		{
			System.Diagnostics.Debug.Assert(item != null, "item != null");
			FillChildren();

			// Add the data source item to the parents child list
			DataSourceItemNode newNode = new DataSourceItemNode(this, item, Model);
			// The list is sorted after the insert, and the event arguments are created afterwards.
			// The inserted event therefore reports the node's sorted index, not the end of the
			// list.
			_children.Add(newNode);

			// We have to sort the child list to guarantee a consistent order within the 
			// child list (same as filling the tree with the complete download device)...

			// Sort...
			_children.Sort(CompareItemsByName);
			// Raise the tree model event
			Model.RaiseInserted(newNode.CreateEventArgs());
			// Return the new node
			return newNode;
		}

		/// <summary>
		/// Compares the node by name.
		/// </summary>
		/// <param name="node1"></param>
		/// <param name="node2"></param>
		/// <returns></returns>
		private int CompareItemsByName(ITreeTableNode node1, ITreeTableNode node2)
		{
			DataSourceItemNode itemNode1 = node1 as DataSourceItemNode;
			DataSourceItemNode itemNode2 = node2 as DataSourceItemNode;
			// Entries that are not DataSourceItemNode sort before real nodes.
			if (itemNode1 == null && itemNode2 == null)
			{
				return 0;
			}
			else if (itemNode1 != null && itemNode2 == null)
			{
				return 1;
			}
			else if (itemNode1 == null && itemNode2 != null)
			{
				return -1;
			}
			else
			{
				return string.Compare(itemNode1.Item.Name, itemNode2.Item.Name, StringComparison.OrdinalIgnoreCase);
			}
		}

		#endregion
	}
}
