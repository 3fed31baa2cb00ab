using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// Base of the structured view and its nodes: holds the child nodes of the view (top level) or
	/// of a node. Children are given in index order where the node's object keeps its children
	/// ordered, else sorted by name.
	/// </summary>
	public abstract class SVNodeContainer
	{
		private readonly LList<SVNode> _childNodes = new LList<SVNode>();

		/// <summary>
		/// The structured view that this container belongs to (the view itself for the view).
		/// </summary>
		internal StructuredView SV { get; set; }

		public ISVNode[] Children
		{
			get
			{
				LList<SVNode> children = new LList<SVNode>(_childNodes);
				SVNode self = this as SVNode;
				// The node of an object that is being removed has no meta object any more; the order
				// matters only where there are two children or more.
				if (self != null && children.Count > 1 && SV.ObjectMgr.ExistsObject(SV.ProjectHandle, self.ObjectGuid) && self.OrderedSubObjects)
					children.Sort((a, b) => a.Index.CompareTo(b.Index));
				else
					children.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
				return children.ToArray();
			}
		}

		/// <summary>
		/// Attaches the node of the object (created where needed) as a child of this container.
		/// </summary>
		internal void AddNode(Guid objectGuid)
		{
			SVNode node = (SVNode)SV.GetOrCreateNode(objectGuid);
			if (_childNodes.Contains(node))
				return;
			node.SetParent(this as SVNode);
			_childNodes.Add(node);
		}

		/// <summary>
		/// Detaches the node of the object from this container; nothing happens if it is no child.
		/// </summary>
		internal void RemoveNode(Guid objectGuid)
		{
			SVNode node = _childNodes.Find(n => n.ObjectGuid == objectGuid);
			if (node == null)
				return;
			_childNodes.Remove(node);
			node.SetParent(null);
		}

		/// <summary>
		/// Whether a pasted folder has its equal here: a child folder of the same name. Its guid is
		/// given back, so that the children of the pasted folder go into the existing one.
		/// </summary>
		internal bool IsFolderExisting(PastedObject pasted, out Guid existingFolderGuid)
		{
			existingFolderGuid = Guid.Empty;
			if (!(pasted.Object is IFolderObject))
				return false;
			foreach (SVNode child in _childNodes)
			{
				if (child.IsFolder && string.Equals(child.Name, pasted.Name, StringComparison.OrdinalIgnoreCase))
				{
					existingFolderGuid = child.ObjectGuid;
					return true;
				}
			}
			return false;
		}

		internal void ClearNodes()
		{
			foreach (SVNode node in _childNodes)
				node.SetParent(null);
			_childNodes.Clear();
		}
	}
}
