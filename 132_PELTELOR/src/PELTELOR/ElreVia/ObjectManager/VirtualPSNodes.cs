using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// An object to add (with its children) before it exists in the project.
	/// </summary>
	internal class VirtualPSNode : IVirtualPSNode
	{
		private readonly Guid _objectGuid;
		private readonly Type _objectType;
		private readonly string _stName;
		private readonly IEnumerable<IVirtualPSNode> _childNodes;
		private readonly IObject _obj;
		private readonly IObjectProperty[] _properties;

		internal VirtualPSNode(Guid objectGuid, Type objectType, string stName, IEnumerable<IVirtualPSNode> childNodes, IObject obj, IObjectProperty[] properties)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			_objectGuid = objectGuid;
			_objectType = objectType ?? obj.GetType();
			_stName = stName;
			_childNodes = childNodes ?? new IVirtualPSNode[0];
			_obj = obj;
			_properties = properties ?? new IObjectProperty[0];
		}

		public Guid ObjectGuid { get { return _objectGuid; } }

		public Type ObjectType { get { return _objectType; } }

		public string Name { get { return _stName; } }

		public IEnumerable<IVirtualPSNode> ChildNodes { get { return _childNodes; } }

		public IObject Object { get { return _obj; } }

		public IObjectProperty[] Properties { get { return _properties; } }
	}

	/// <summary>
	/// A virtual tree to add below an existing node (or at the top level where the parent is null).
	/// </summary>
	internal class AdditionRoot<TVirtualPSNode> : IVirtualPSRoot<TVirtualPSNode> where TVirtualPSNode : IVirtualPSNode
	{
		private readonly IPSNode _parent;
		private readonly TVirtualPSNode _node;

		internal AdditionRoot(IPSNode parent, TVirtualPSNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			_parent = parent;
			_node = node;
		}

		public IPSNode Parent { get { return _parent; } }

		public TVirtualPSNode Node { get { return _node; } }
	}

	internal class VirtualPSNodeAdditionResult<TVirtualPSNode> : IVirtualPSNodeAdditionResult<TVirtualPSNode> where TVirtualPSNode : IVirtualPSNode
	{
		internal VirtualPSNodeAdditionResult(TVirtualPSNode virtualNode, Guid parentGuid, Guid newGuid, Exception exception)
		{
			VirtualNode = virtualNode;
			ParentGuid = parentGuid;
			NewGuid = newGuid;
			Exception = exception;
		}

		public TVirtualPSNode VirtualNode { get; private set; }

		public Guid ParentGuid { get; private set; }

		public Guid NewGuid { get; private set; }

		public Exception Exception { get; private set; }
	}

	internal partial class ProjectStructure
	{
		/// <summary>
		/// Adds the virtual trees in one compound undo action: parents before children (see
		/// CompareByLevelAndIndex). Each root goes into the structured view of its parent, or of its
		/// type at the top level; its children go into the same view. The handler is told each
		/// step, and DoneForSingleObject once an object is added or merged.
		/// </summary>
		public IEnumerable<IVirtualPSNodeAdditionResult<TVirtualPSNode>> AddMultipleObjects<TVirtualPSNode>(IEnumerable<IVirtualPSRoot<TVirtualPSNode>> roots, ObjectAdditionProgressHandler<TVirtualPSNode> progressHandler) where TVirtualPSNode : IVirtualPSNode
		{
			if (roots == null)
				throw new ArgumentNullException("roots");

			LList<SVMultipleAdditionData<TVirtualPSNode>> data = new LList<SVMultipleAdditionData<TVirtualPSNode>>();
			foreach (IVirtualPSRoot<TVirtualPSNode> root in roots)
			{
				StructuredView sv;
				SVNode parentNode = null;
				if (root.Parent != null)
				{
					sv = GetStructuredView(root.Parent.ObjectGuid);
					parentNode = (SVNode)sv.GetNode(root.Parent.ObjectGuid);
				}
				else
					sv = GetStructuredView(root.Node.ObjectType);
				CollectAdditionData(data, null, root.Node, parentNode, sv, progressHandler);
			}

			// A stable sort, so that objects of equal rank keep the order in which they were given.
			LList<SVMultipleAdditionData<TVirtualPSNode>> sorted = new LList<SVMultipleAdditionData<TVirtualPSNode>>();
			foreach (SVMultipleAdditionData<TVirtualPSNode> d in data)
			{
				int i = sorted.Count;
				while (i > 0 && CompareByLevelAndIndex(sorted[i - 1], d) > 0)
					i--;
				sorted.Insert(i, d);
			}

			StructuredView.AddMultipleObjects(sorted, ProjectHandle);

			LList<IVirtualPSNodeAdditionResult<TVirtualPSNode>> results = new LList<IVirtualPSNodeAdditionResult<TVirtualPSNode>>();
			foreach (SVMultipleAdditionData<TVirtualPSNode> d in sorted)
			{
				if (d.NewGuid != Guid.Empty)
					d.DoneForSingleObject();
				results.Add(new VirtualPSNodeAdditionResult<TVirtualPSNode>(d.CallerContext, d.ParentGuid, d.NewGuid, d.AdditionException));
			}
			return results;
		}

		private static void CollectAdditionData<TVirtualPSNode>(LList<SVMultipleAdditionData<TVirtualPSNode>> data, SVMultipleAdditionData<TVirtualPSNode> parent, TVirtualPSNode node, SVNode parentNode, StructuredView sv, ObjectAdditionProgressHandler<TVirtualPSNode> progressHandler) where TVirtualPSNode : IVirtualPSNode
		{
			SVMultipleAdditionData<TVirtualPSNode> entry = new SVMultipleAdditionData<TVirtualPSNode>(
				parent, node.ObjectGuid, node.Name, node.ObjectType,
				() => node.Object, () => node.Properties ?? new IObjectProperty[0],
				null, parent == null ? parentNode : null, -1, sv, node, progressHandler);
			data.Add(entry);
			if (node.ChildNodes != null)
			{
				foreach (IVirtualPSNode child in node.ChildNodes)
					CollectAdditionData(data, entry, (TVirtualPSNode)child, null, sv, progressHandler);
			}
		}
	}
}
