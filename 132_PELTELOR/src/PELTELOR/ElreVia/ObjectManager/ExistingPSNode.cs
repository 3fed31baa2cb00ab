/*
 * Live project-structure node that forwards almost every query and edit to its object's
 * structured-view node, fetched anew on each call, or to the object manager by project handle and
 * GUID. Paste calls wrap the caller's handlers so that structured-view events reach them in
 * project-structure terms. Move is done as a copy to a stream, a removal and a paste back, all
 * inside one compound undo action. A rollback flag is read by the structure's QueryRollback event
 * when the paste conflicts, skips an object or fails.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class ExistingPSNode : AbstractPSNode
	{
		/// <summary>
		/// Set during Move when the move must be undone, read by OnQueryRollbackForMove, and reset
		/// to false whenever Move ends.
		/// </summary>
		private bool _rollbackMove;

		internal ExistingPSNode(ProjectStructure projectStructure, Guid objectGuid)
			: base(projectStructure, objectGuid) { }

		#region IPSNode Members

		public override Type ObjectType
		{
			get { return GetSVNode().ObjectType; }
		}

		public override Type[] EmbeddedObjectTypes
		{
			get { return GetSVNode().GetMetaObjectStub().EmbeddedObjectTypes; }
		}

		public override string GetName(bool bResolveLocalizedDisplayName)
		{
			// True gives the view node's display name; false gives the stored name from the meta
			// object stub.
			if (bResolveLocalizedDisplayName)
				return GetSVNode().Name;
			else
				return GetSVNode().GetMetaObjectStub().Name;
		}

		public override string[] GetNamePath()
		{
			return ObjectMgr.GetObjectNamePath(ProjectHandle, ObjectGuid);
		}

		public override string GetFullName()
		{
			return ObjectMgr.GetFullName(ProjectHandle, ObjectGuid);
		}

		public override string GetDottedFullName()
		{
			return ObjectMgr.GetDottedFullName(ProjectHandle, ObjectGuid);
		}

		public override void Rename(string stNewName)
		{
			GetSVNode().Rename(stNewName);
		}

		public override bool OrderedSubObjects
		{
			get { return GetSVNode().OrderedSubObjects; }
		}

		public override int Index
		{
			get { return GetSVNode().Index; }
		}

		public override int GetLevel()
		{
			return GetSVNode().Level;
		}

		public override bool IsFolder
		{
			get { return GetSVNode().IsFolder; }
		}

		internal override Guid ParentObjectGuid
		{
			get
			{
				// A view node without a parent maps to Guid.Empty, the top-level marker that
				// AbstractPSNode.ParentNode checks for.
				ISVNode parentSVNode = GetSVNode().Parent;
				if (parentSVNode == null)
					return Guid.Empty;
				else
					return parentSVNode.ObjectGuid;
			}
		}

		internal override Guid[] ChildObjectGuids
		{
			get
			{
				return Array.ConvertAll<ISVNode, Guid>(
					GetSVNode().Children,
					delegate(ISVNode node) { return node.ObjectGuid; });
			}
		}

		public override IPSNode AddNode(Guid objectGuid, IObject obj, string stName, int nIndex)
		{
			Guid conflictingObjectGuid;
			// When AddObject leaves conflictingObjectGuid empty, the method returns null;
			// otherwise the node for that GUID is looked up recursively in the structure.
			GetSVNode().AddObject(objectGuid, obj, stName, nIndex, out conflictingObjectGuid);

			// Returns the node of the object actually added.
			if (conflictingObjectGuid != Guid.Empty)
				return _projectStructure.FindNode(conflictingObjectGuid, true);
			else
				return null;
		}

		public override IPSNode AddNodeUnchecked(Guid objectGuid, IObject obj, string stName, int nIndex)
		{
            Guid conflictingObjectGuid;
            // Same flow as AddNode, but it calls the AddObject overload with no pasted object and
            // a true flag; the result is resolved the same way.
            GetSVNode().AddObject(objectGuid, obj, stName, nIndex, (IPastedObject)null, true, out conflictingObjectGuid);

			if (conflictingObjectGuid != Guid.Empty)
				return _projectStructure.FindNode(conflictingObjectGuid, true);
			else
				return null;
		}

		public override IObject GetObject(bool bToModify)
		{
			// Picks the view's modify or read access path and returns the object held by it.
			if (bToModify)
				return GetSVNode().GetObjectToModify().Object;
			else
				return GetSVNode().GetObjectToRead().Object;
		}

		public override void Export(out byte[] metaObjectData, out byte[] objectData)
		{
			GetSVNode().ExportObject(out metaObjectData, out objectData);
		}

		public override void Export(System.IO.Stream metaObjectStream, System.IO.Stream objectStream, Guid archiveWriterGuid)
		{
			ObjectMgr.ExportObject(ProjectHandle, ObjectGuid, metaObjectStream, objectStream, archiveWriterGuid);
		}

		public override void Remove()
		{
			GetSVNode().Remove();
		}

		public override void RemoveWithoutParentCheck()
		{
			GetSVNode().Remove(true);
		}

		public override string GetUniqueName(Guid namespaceGuid, string stBaseName, out Guid conflictingObjectGuid)
		{
			return ObjectMgr.GetUniqueName(ProjectHandle, ObjectGuid, namespaceGuid, stBaseName, out conflictingObjectGuid);
		}

		public override void Move(IPSNode newParentNode, int nNewIndex)
		{
			using (ChunkedMemoryStream stream = new ChunkedMemoryStream())
			{
				try
				{
					// Subscribed before any change, so a rollback query raised while the move runs
					// can read _rollbackMove, which starts out false.
					_projectStructure.QueryRollback += new EventHandler<PSQueryRollbackEventArgs>(OnQueryRollbackForMove);
					_rollbackMove = false;

					//record object and destination node data for MoveObjectConstraintException ...
					Guid objectGuid = ObjectGuid;
					// Old and new parent GUIDs are kept for the exception, with Guid.Empty
					// standing for the top level.
					Guid oldParentNodeGuid = ((ParentNode == null) ? Guid.Empty : ParentNode.ObjectGuid);
					Guid newParentNodeGuid = ((newParentNode == null) ? Guid.Empty : newParentNode.ObjectGuid);
					//Record the complete move for transactional undo ...
					SystemInstances.ObjectMgr.GetUndoManager(_projectStructure.ProjectHandle).BeginCompoundAction("Move");

					//copy ...
					_projectStructure.CopyToStream(new ExistingPSNode[] { this }, stream, true);

					//remove ...
					IPSNode oldParentNode = ParentNode;
					// Parent and index are read before Remove, because the insertion-position
					// calculation needs the node's old place after it has left that place.
					int nOldIndex = Index;
					Remove();

					//paste ...
					stream.Position = 0;

					//here doing a move via copy & paste
					//attach handler which takes over flow control
					//otherwise OverwriteFlag logic will requst move overwitting itself
					PSPasteConflictEventArgs conflict = null;
					// Keeps the conflict args, cancels the paste and marks the move for rollback.
					// The exception is raised only after the paste returns.
					EventHandler<PSPasteConflictEventArgs> conflictHandler =
						delegate(object sender, PSPasteConflictEventArgs e)
						{
							conflict = e;
							e.Cancel = true; //cancel 'paste'
							_rollbackMove = true; //rollback 'move'
						};

					// An object that the target refuses is skipped by the paste: the move is refused as well.
					bool bSkipped = false;
					EventHandler<PSPasteSkipEventArgs> skipHandler = delegate { bSkipped = true; };

					// Runs after Remove, so the sibling list no longer contains this node. A null
					// result pastes at the structure's top level; any other node receives the
					// paste itself.
					newParentNode = CalculateInsertionPosition(oldParentNode, nOldIndex, newParentNode, nNewIndex);
					if (newParentNode == null)
						_projectStructure.PasteFromStream(stream, Common.GUID_BINARYARCHIVEREADER, null, conflictHandler, skipHandler);
					else
						((IPSNode2)newParentNode).PasteFromStream(stream, Common.GUID_BINARYARCHIVEREADER, null, conflictHandler, skipHandler);

					//throw exception only in the end,
					//since _projectStructure instance is Disposed anyway ...
					if (conflict != null || bSkipped)
						throw new MoveObjectConstraintException(
							_projectStructure.ProjectHandle,
							objectGuid,
							oldParentNodeGuid,
							newParentNodeGuid);
				}
				catch
				{
					// Any failure, including the MoveObjectConstraintException thrown just above,
					// marks the move for rollback before it is rethrown.
					_rollbackMove = true;
					throw;
				}
				finally
				{
					// The compound action is closed on every path before the handler is detached.
					// A fresh delegate removes the earlier one because delegates with the same
					// target and method compare equal.
					SystemInstances.ObjectMgr.GetUndoManager(_projectStructure.ProjectHandle).EndCompoundAction();
					_projectStructure.QueryRollback -= new EventHandler<PSQueryRollbackEventArgs>(OnQueryRollbackForMove);
					_rollbackMove = false;
				}
			}
		}

		/// <summary>
		/// Turns a parent and a target index into the node that receives the paste: either the
		/// parent itself or the sibling now at that index. An index of -1 is the only valid choice
		/// for a null parent or one without ordered children.
		/// </summary>
		private static IPSNode CalculateInsertionPosition(IPSNode thisParentNode, int thisIndex, IPSNode parentNode, int index)
		{
			// A negative index means no position: the parent is returned as it is, and may be null
			// for the top level.
			if (index < 0)
				return parentNode;
			else if (parentNode == null || !parentNode.OrderedSubObjects)
				throw new ArgumentException("index must be -1 if the new parent node does not have sorted children.");

			// Example: moving from index 1 to index 3 under the same parent gives index 2, because
			// this node no longer counts among the siblings.
			if (object.Equals(thisParentNode, parentNode) && index > thisIndex)
				index--;
			IPSNode[] siblings = parentNode.GetNodes();

            // An index at or past the end has no sibling at that position, so the parent is
            // returned and receives the paste.
            if (index >= siblings.Length)
                return parentNode;

			// Siblings are sorted by Index so that array position matches the Index order, and the
			// sibling at the adjusted position becomes the paste target.
			Array.Sort<IPSNode>(
				siblings,
				delegate(IPSNode n, IPSNode m)
				{
					return n.Index.CompareTo(m.Index);
				});
			return siblings[index];
		}

		private void OnQueryRollbackForMove(object sender, PSQueryRollbackEventArgs e)
		{
			// Asks for rollback only while the current Move has set the flag.
			if (_rollbackMove)
				e.DoRollback();
		}

		public override bool CanPasteFromStream(System.IO.Stream stream)
		{
			return GetStructuredView().CanPasteFromStream(GetSVNode(), stream);
		}

		public override bool CanPasteFromStream(System.IO.Stream stream, Guid archiveReaderGuid)
		{
			return GetStructuredView().CanPasteFromStream(GetSVNode(), stream, archiveReaderGuid);
		}

		public override bool CanPasteFromStream(IPSObjectStream objectStream)
		{
			// Object streams of any other kind cannot be pasted here and give false.
			if (objectStream is ISVObjectStream)
			{
				return GetStructuredView().CanPasteFromStream(GetSVNode(), (ISVObjectStream)objectStream);
			}
			return false;
		}

		public override void PasteFromStream(System.IO.Stream stream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler)
		{
			// The wrappers turn structured-view event args into project-structure args; a null
			// handler makes its wrapper ignore the events.
			PasteEventHandlerWrapper progressHandlerWrapper = new PasteEventHandlerWrapper(_projectStructure, progressHandler);
			PasteConflictEventHandlerWrapper conflictHandlerWrapper = new PasteConflictEventHandlerWrapper(_projectStructure, conflictHandler);
			GetStructuredView().PasteFromStream(GetSVNode(), stream, progressHandlerWrapper.Call, conflictHandlerWrapper.Call);
		}

		public override void PasteFromStream(System.IO.Stream stream, Guid archiveReaderGuid, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler)
		{
			PasteEventHandlerWrapper progressHandlerWrapper = new PasteEventHandlerWrapper(_projectStructure, progressHandler);
			PasteConflictEventHandlerWrapper conflictHandlerWrapper = new PasteConflictEventHandlerWrapper(_projectStructure, conflictHandler);
			PasteSkipEventHandlerWrapper skipHandlerWrapper = new PasteSkipEventHandlerWrapper(_projectStructure, skipHandler);
			GetStructuredView().PasteFromStream(GetSVNode(), stream, archiveReaderGuid, progressHandlerWrapper.Call, conflictHandlerWrapper.Call, skipHandlerWrapper.Call);
		}

		public override void PasteFromStream(IPSObjectStream objectStream, EventHandler<PSPasteEventArgs> progressHandler, EventHandler<PSPasteConflictEventArgs> conflictHandler, EventHandler<PSPasteSkipEventArgs> skipHandler)
		{
			if (objectStream == null)
				throw new ArgumentNullException("objectStream");

			PasteEventHandlerWrapper progressHandlerWrapper = new PasteEventHandlerWrapper(_projectStructure, progressHandler);
			PasteConflictEventHandlerWrapper conflictHandlerWrapper = new PasteConflictEventHandlerWrapper(_projectStructure, conflictHandler);
			PasteSkipEventHandlerWrapper skipHandlerWrapper = new PasteSkipEventHandlerWrapper(_projectStructure, skipHandler);
			// objectStream must be an ISVObjectStream, since it is cast here without a check.
			GetStructuredView().PasteFromStream(GetSVNode(), (ISVObjectStream)objectStream, progressHandlerWrapper.Call, conflictHandlerWrapper.Call, skipHandlerWrapper.Call);
		}
        
		#endregion

		internal override bool IsRemoved
		{
			// Always false for a live node.
			get { return false; }
		}

		internal SVNode GetSVNode()
		{
			// Checks existence first and returns null for a missing object; otherwise the view
			// returns the node, creating it if needed.
			if (ObjectMgr.ExistsObject(ProjectHandle, ObjectGuid))
				return (SVNode)GetStructuredView().GetOrCreateNode(ObjectGuid);
			else
				return null;
		}

		private StructuredView GetStructuredView()
		{
			// The structure picks the view by object GUID.
			return _projectStructure.GetStructuredView(ObjectGuid);
		}

		private ObjectManager ObjectMgr
		{
			get { return (ObjectManager)SystemInstances.ObjectMgr; }
		}
	}
}
