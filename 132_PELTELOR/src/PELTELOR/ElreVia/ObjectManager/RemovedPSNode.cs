/*
 * Snapshot of a node, taken from a live node so the node can still be queried once its object is
 * removed. The constructor copies every readable value at once, the getters return those copies,
 * and read-only object access returns the stored object. Every edit, export, move or paste throws
 * InvalidObjectGuidException, and the paste checks answer false. A removal-pending flag decides
 * whether AbstractPSNode.FindNode still treats the node as present.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class RemovedPSNode : AbstractPSNode
	{
		/// <summary>
		/// These fields are filled once in the constructor and never refreshed.
		/// </summary>
		private Type _objectType;
		private Type[] _embeddedObjectTypes;
		private string _stLocalizedDisplayName;
		private string _stName;
		private string[] _namePath;
		private string _stFullName;
		private string _stDottedFullName;
		private bool _bOrderedSubObjects;
		private int _nIndex;
		private int _nLevel;
		private bool _bIsFolder;
		private Guid _parentObjectGuid;
		private Guid[] _childObjectGuids;
		/// <summary>
		/// The object as read without modify intent at snapshot time.
		/// </summary>
		private IObject _object;
		/// <summary>
		/// True while removal is not yet final; IsRemoved reports the inverse.
		/// </summary>
		private bool _bRemovalIsPending;

		/// <summary>
		/// Must run while the source node's object still exists, since each value is read through
		/// that node's view node and the object manager.
		/// </summary>
		internal RemovedPSNode(ProjectStructure projectStructure, ExistingPSNode node, bool bRemovalIsPending)
			: base(projectStructure, node.ObjectGuid)
		{
			_objectType = node.ObjectType;
			_embeddedObjectTypes = node.EmbeddedObjectTypes;
			_stLocalizedDisplayName = node.GetName(true);
			_stName = node.GetName(false);
			_namePath = node.GetNamePath();
			_stFullName = node.GetFullName();
			_stDottedFullName = node.GetDottedFullName();
			_bOrderedSubObjects = node.OrderedSubObjects;
			_nIndex = node.Index;
			_nLevel = node.GetLevel();
			_bIsFolder = node.IsFolder;
			// Parent and child GUIDs are kept so that ParentNode and GetNodes still resolve
			// through the structure after removal.
			_parentObjectGuid = node.ParentObjectGuid;
			_childObjectGuids = node.ChildObjectGuids;
			// Read access is used, so taking the snapshot does not request the object for
			// modification.
			_object = node.GetObject(false);
			_bRemovalIsPending = bRemovalIsPending;
		}

		#region IPSNode Members

		public override Type ObjectType
		{
			get { return _objectType; }
		}

		public override Type[] EmbeddedObjectTypes
		{
			get { return _embeddedObjectTypes; }
		}

		public override string GetName(bool bResolveLocalizedDisplayName)
		{
			if (bResolveLocalizedDisplayName)
				return _stLocalizedDisplayName;
			else
				return _stName;
		}

		public override string[] GetNamePath()
		{
			return _namePath;
		}

		public override string GetFullName()
		{
			return _stFullName;
		}

		public override string GetDottedFullName()
		{
			return _stDottedFullName;
		}

		public override void Rename(string stNewName)
		{
			// Renaming is refused: for edits, a removed node's GUID counts as invalid.
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override bool OrderedSubObjects
		{
			get { return _bOrderedSubObjects; }
		}

		public override int Index
		{
			get { return _nIndex; }
		}

		public override int GetLevel()
		{
			return _nLevel;
		}

		public override bool IsFolder
		{
			get { return _bIsFolder; }
		}

		internal override Guid ParentObjectGuid
		{
			get { return _parentObjectGuid; }
		}

		internal override Guid[] ChildObjectGuids
		{
			get { return _childObjectGuids; }
		}

		public override IPSNode AddNode(Guid objectGuid, IObject obj, string stName, int nIndex)
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override IPSNode AddNodeUnchecked(Guid objectGuid, IObject obj, string stName, int nIndex)
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override IObject GetObject(bool bToModify)
		{
			// Only modify access is refused; read access returns the snapshot object.
			if (bToModify)
				throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);

			return _object;
		}

		public override void Export(out byte[] metaObjectData, out byte[] objectData)
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override void Export(System.IO.Stream metaObjectStream, System.IO.Stream objectStream, Guid archiveWriterGuid)
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override void Remove()
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override void RemoveWithoutParentCheck()
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override string GetUniqueName(Guid namespaceGuid, string stBaseName, out Guid conflictingObjectGuid)
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override void Move(IPSNode newParentNode, int nNewIndex)
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override bool CanPasteFromStream(System.IO.Stream stream)
		{
			// Nothing can be pasted into a removed node, whatever the stream.
			return false;
		}

		public override bool CanPasteFromStream(System.IO.Stream stream, Guid archiveReaderGuid)
		{
			return false;
		}

		public override bool CanPasteFromStream(IPSObjectStream objectStream)
		{
			return false;
		}

		public override void PasteFromStream(System.IO.Stream stream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler)
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override void PasteFromStream(System.IO.Stream stream, Guid archiveReaderGuid, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler)
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		public override void PasteFromStream(IPSObjectStream objectStream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler)
		{
			throw new InvalidObjectGuidException(ProjectHandle, ObjectGuid);
		}

		#endregion

		internal override bool IsRemoved
		{
			// Inverted flag: while removal is pending the node is not reported as removed, so
			// FindNode can still return it; once RemovalIsPending is cleared, it is.
			get { return !_bRemovalIsPending; }
		}

		internal bool RemovalIsPending
		{
			get { return _bRemovalIsPending; }
			// Settable, so the pending state can change after construction, which flips IsRemoved.
			set { _bRemovalIsPending = value; }
		}
	}
}
