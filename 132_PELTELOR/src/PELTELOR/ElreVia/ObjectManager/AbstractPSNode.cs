/*
 * Shared base for project-structure nodes that hold only the owning structure and an object GUID,
 * and leave naming, tree shape and editing to subclasses. Navigation is built from the abstract
 * ParentObjectGuid and ChildObjectGuids, and each GUID is looked up again in the structure. So
 * parent and child links always pass through the structure rather than through stored node
 * references. Identity is the pair of project handle and object GUID, and comparison, equality and
 * hashing all use it.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal abstract class AbstractPSNode : IPSNode2, IPSNode
	{
		/// <summary>
		/// Shared with subclasses, which reach nodes, structured views and the QueryRollback event
		/// through it.
		/// </summary>
		protected ProjectStructure _projectStructure;
		private Guid _objectGuid;

		internal AbstractPSNode(ProjectStructure projectStructure, Guid objectGuid)
		{
			if (projectStructure == null)
				throw new ArgumentNullException("projectStructure");

			_projectStructure = projectStructure;
			_objectGuid = objectGuid;
		}

		#region IPSNode Members

		public int ProjectHandle
		{
			get { return _projectStructure.ProjectHandle; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public abstract Type ObjectType { get; }

		public abstract Type[] EmbeddedObjectTypes { get; }

		public abstract string GetName(bool bResolveLocalizedDisplayName);

		public abstract string[] GetNamePath();

		public abstract string GetFullName();

		public abstract string GetDottedFullName();

		public abstract void Rename(string stNewName);

		public abstract bool OrderedSubObjects { get; }

		public abstract int Index { get; }

		public abstract int GetLevel();

		public abstract bool IsFolder { get; }

		public IPSNode ParentNode
		{
			get
			{
				// An empty parent GUID marks a top-level node, which therefore has no parent node.
				if (ParentObjectGuid == Guid.Empty)
					return null;
				else
					return _projectStructure.GetNode(ParentObjectGuid);
			}
		}

		internal abstract Guid ParentObjectGuid { get; }

		internal abstract Guid[] ChildObjectGuids { get; }

		public IPSNode[] GetNodes()
		{
			// Each child GUID is resolved through the structure at call time, so the array holds
			// whatever node the structure maps each GUID to at that moment.
			return Array.ConvertAll<Guid, IPSNode>(
				ChildObjectGuids,
				delegate(Guid objectGuid)
				{
					return _projectStructure.GetNode(objectGuid);
				});
		}

		/// <summary>
		/// Looks the GUID up in the whole structure first, then accepts the result only if this
		/// node is its direct parent or, when bRecursive is set, any ancestor.
		/// </summary>
		public IPSNode FindNode(Guid objectGuid, bool bRecursive)
		{
			AbstractPSNode node = _projectStructure.GetNode(objectGuid) as AbstractPSNode;
			if (node == null)
				return null;
			// Nodes that report IsRemoved are never returned, even when they are still reachable
			// through the structure.
			if (node.IsRemoved)
				return null;

			if (bRecursive)
			{
				// Walks upward from the found node's parent until a node has no parent. Example:
				// for this node A and the tree A > B > C, looking up C succeeds two steps up at A.
				// A lookup of this node's own GUID fails because the walk starts one level above
				// it.
				for (AbstractPSNode parentNode = node.ParentNode as AbstractPSNode; parentNode != null; parentNode = parentNode.ParentNode as AbstractPSNode)
				{
					if (parentNode.ObjectGuid == _objectGuid)
						return node;
				}
				return null;
			}
			else
			{
				// Non-recursive lookup accepts direct children only.
				if (node.ParentNode != null && node.ParentNode.ObjectGuid == _objectGuid)
					return node;
				else
					return null;
			}
		}

		public abstract IPSNode AddNode(Guid objectGuid, IObject obj, string stName, int nIndex);

		public abstract IPSNode AddNodeUnchecked(Guid objectGuid, IObject obj, string stName, int nIndex);

		public abstract IObject GetObject(bool bToModify);

		public abstract void Export(out byte[] metaObjectData, out byte[] objectData);

		public abstract void Export(System.IO.Stream metaObjectStream, System.IO.Stream objectStream, Guid archiveWriterGuid);

		public abstract void Remove();

		public abstract void RemoveWithoutParentCheck();

		public abstract string GetUniqueName(Guid namespaceGuid, string stBaseName, out Guid conflictingObjectGuid);

		public abstract void Move(IPSNode newParentNode, int nNewIndex);

		public abstract bool CanPasteFromStream(System.IO.Stream stream);

		public abstract bool CanPasteFromStream(System.IO.Stream stream, Guid archiveReaderGuid);

		public abstract bool CanPasteFromStream(IPSObjectStream objectStream);

		public abstract void PasteFromStream(System.IO.Stream stream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler);

		public abstract void PasteFromStream(System.IO.Stream stream, Guid archiveReaderGuid, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler);

		public abstract void PasteFromStream(IPSObjectStream objectStream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler);

		#endregion

		internal abstract bool IsRemoved { get; }

		#region IComparable<IPSNode> Members

		public int CompareTo(IPSNode other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			// Orders by project handle first and by object GUID second, so sorted nodes are
			// grouped by project.
			int nResult = ProjectHandle.CompareTo(other.ProjectHandle);
			if (nResult == 0)
				nResult = ObjectGuid.CompareTo(other.ObjectGuid);
			return nResult;
		}

		#endregion

		#region IComparable Members

		public int CompareTo(object obj)
		{
			// A non-node argument becomes null through the as cast, so it ends in the
			// ArgumentNullException above rather than in a cast error.
			return CompareTo(obj as IPSNode);
		}

		#endregion

		#region System.Object Members

		public override bool Equals(object obj)
		{
			// Equal when handle and GUID match, whatever the concrete subclass, so a live node and
			// a removed snapshot of the same object compare equal.
			return (obj is IPSNode) && (CompareTo((IPSNode)obj) == 0);
		}

		public override int GetHashCode()
		{
			// Built from the same two values that Equals compares, which keeps hash codes
			// consistent with equality.
			return ProjectHandle.GetHashCode() ^ ObjectGuid.GetHashCode();
		}

		public override string ToString()
		{
			return GetName(true);
		}

		#endregion
	}
}
