/*
 * Base class for nodes of a tree-table view. It holds a shared model, a parent and an ordered list
 * of children. Adding, inserting or removing a child changes the list first and then tells the
 * model, passing the parent, the child's index and the child, so the view can update that row.
 * Subclasses supply the column values through GetValue and SetValue. The parameterless constructor
 * leaves the model and parent null, so a node needs a model before any child is added, because
 * every change notification goes through _model.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{
	public abstract class AbstractTreeNode : ITreeTableNode
	{
		#region Model

		/// <summary>
		/// One model is shared by the whole tree; children added through the AbstractTreeNode
		/// overloads take it from their parent.
		/// </summary>
		protected ITreeTableModel _model;
		public ITreeTableModel Model
		{
			get
			{
				return _model;
			}
		}
		#endregion

		#region Value

		public abstract object GetValue(int nColumnIndex);
		public abstract void SetValue(int nColumnIndex, object value);

		#endregion

		#region Tree
		
	

		protected ITreeTableNode _parent;
		protected List<ITreeTableNode> _children = new List<ITreeTableNode>();
		
		
		public AbstractTreeNode(ITreeTableModel treeTableModel, ITreeTableNode parent)
		{
			_model = treeTableModel;
			_parent = parent;
		}

		public AbstractTreeNode()
		{
			
		}

		#region AddChild
		/// <summary>
		/// Copies this node's model and sets itself as parent before storing the child, so a child
		/// built with the parameterless constructor is fully attached. It then hands over to the
		/// interface overload, which appends the child and raises the insert event.
		/// </summary>
		public void AddChild(AbstractTreeNode child)
		{
			child._model = _model;

			child._parent = this;

			AddChild(child as ITreeTableNode);
		}
		
		public void AddChild(ITreeTableNode child)
		{
			_children.Add(child);
			
			// The index is looked up after the append, so with two existing children the new one
			// reports index 2.
			TreeTableModelEventArgs eventargs = new TreeTableModelEventArgs(this, GetIndex(child), child);
			_model.RaiseInserted(eventargs);
		}
		#endregion

		#region InsertChild
		/// <summary>
		/// The index must lie between 0 and ChildCount. If it does not, List.Insert throws before
		/// any event is raised.
		/// </summary>
		public void InsertChild(int index, AbstractTreeNode child)
		{
			child._model = _model;
			child._parent = this;
			
			_children.Insert(index, child as ITreeTableNode);
			
			TreeTableModelEventArgs eventargs = new TreeTableModelEventArgs(this, GetIndex(child), child as ITreeTableNode);
			_model.RaiseInserted(eventargs);
		}
		#endregion

		#region RemoveChild
		internal void RemoveChild(ITreeTableNode child)
		{
			// The index is taken before Remove because afterwards IndexOf would return -1. A node
			// that is not a child is ignored and raises no event.
			int nIndex = GetIndex(child);
			if(nIndex >= 0)
			{
				_children.Remove(child);
				
				TreeTableModelEventArgs e = new TreeTableModelEventArgs(this, nIndex, child);
				_model.RaiseRemoved(e);
			}
		}
		#endregion
	
		public bool HasChildren
		{
			get
			{
				return ChildCount > 0;
			}
		}
		
		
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
			return _children.IndexOf(node);
		}
		#endregion

		#region ITreeTableNode Members

		public virtual bool IsEditable(int nColumnIndex)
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
		#endregion

		public void SwapChildren(int nIndex1, int nIndex2)
		{

		}
	}
}
