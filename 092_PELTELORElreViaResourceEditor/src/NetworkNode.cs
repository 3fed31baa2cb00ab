using System;
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// Base node of the network tree. AddChild and RemoveChild keep Parent in step with the
	/// children list.
	/// </summary>
	public abstract class NetworkNode : ITreeTableNode
	{
		// Implementation
		protected ITreeTableNode _parent;
		protected OnlineState _onlineState;

		#region Operations
		//------------------------------------------------------------------------------
		// Name:		AddChild
		// Description:	Adds a child node to this node.  The node must be one of the valid child types of this node.
		//
		// Parameters:
		//	node		The node to insert.
		//
		// Return value:
		//	The index of the newly added node.
		public int AddChild(NetworkNode node)
		{
			// Each subclass decides which child types it accepts. AddChild does not detach the
			// node from a previous parent, so callers remove it first.
			if(!CanAddChildNode(node))
				throw new ArgumentException("Cannot add this node");
			
			node.Parent = this;
			return _children.Add(node);
		}
		//------------------------------------------------------------------------------
		// Name:		RemoveChild
		// Description:	Removes the specified child node from this node.
		//
		// Parameters:
		//	node		The node to be removed.
		//
		// Return value:
		//	-
		public virtual void RemoveChild(NetworkNode node)
		{
			_children.Remove(node);
			node.Parent = null;
		}

		public virtual void ClearChildren()
		{
			// Parents are cleared so the detached children fail NodeIsValid.
			foreach(NetworkNode child in _children)
				child.Parent = null;

			_children.Clear();
		}

		public NetworkNode[] Children
		{
			get
			{
				// A snapshot copy, so callers may change the children while walking it.
				NetworkNode[] res = new NetworkNode[_children.Count];
				int i = 0;
				foreach(NetworkNode child in _children)
				{
					res[i] = child;
					i++;
				}
				return res;

			}
		}

		public bool HasChildNode(NetworkNode node)
		{
			return _children.Contains(node);
		}

		public abstract string Name { get; }
		public abstract string GetNodeAddress();

		public abstract string TreeString { get; }

		//------------------------------------------------------------------------------
		// Name: CanAddChildNode
		// Description: Returns whether the node can be added to this node or not.
		//
		// Parameters:
		//	node		The node to be added.
		public abstract bool CanAddChildNode(NetworkNode node);
		public abstract void FillPropertyTable(IDictionary dictionary);

		//------------------------------------------------------------------------------
		// Name: BeginUpdateOnlineState
		// Description: Queries the online state of the node asynchronously.
		//
		public abstract IAsyncResult BeginUpdateOnlineState(AsyncCallback callback, object state);

		//------------------------------------------------------------------------------
		// Name: EndUpdateOnlineState
		// Description: Completes the online state query that was previously initiated by BeginUpdateOnlineState(..).
		//
		public abstract OnlineState EndUpdateOnlineState(IAsyncResult asyncResult);

		public abstract NetworkNodeData GetNodeData();
		#endregion
		#region ITreeTableNode Implementation
		public OnlineState OnlineState
		{
			get { return _onlineState; }
			set { _onlineState = value; }
		}

		#region ITreeTableNode Members
		public bool HasChildren
		{
			get { return _children.Count > 0; }
		}

		public int ChildCount
		{
			get { return _children.Count; }
		}

		/// <summary>
		/// Only column 0 has a value. Other columns give null.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			// Only one column.
			if(nColumnIndex == 0)
				return GetNodeData();
			
			return null;
		}

		/// <summary>
		/// Nodes are read-only through the table, and IsEditable is always false.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("Cannot set the value of any column");
		}

		/// <summary>
		/// Matches by reference. Returns -1 for a node that is not a child, which NodeIsValid
		/// relies on.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			for(int i = 0; i < this.ChildCount; ++i)
				if(Object.ReferenceEquals(node, this.GetChild(i)))
					return i;
			
			return -1;
		}

		/// <summary>
		/// No events are raised here, so callers must notify the view.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			NetworkNode firstChild = _children[nIndex1];
			_children[nIndex1] = _children[nIndex2];
			_children[nIndex2] = firstChild;
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _children[nIndex];
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}
		#endregion
		#endregion
		// Implementation
		protected NetworkNodeCollection _children = new NetworkNodeCollection();

		protected NetworkNode()
		{
		}
	}
}
