/*
 * Keeps undo and redo data for object moves, and can move the object copies it holds to disk one
 * at a time to save memory. SwappedObject holds one IObject either in memory or written to a
 * temporary file, and reloads it from that file when GetObject is called. The base action builds
 * its queue of swapped objects from GetSwappedObjects only when the queue is first needed. Undo,
 * Redo and a successful Merge clear that queue, so the next optimization pass starts again from
 * the action's current objects. MoveObjectAction moves an object to a new parent and index. When
 * the move merges the object into an existing target, it keeps the target's previous object so
 * that undo can put it back.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal abstract class AbstractMemoryOptimizableUndoableAction : IMemoryOptimizableUndoableAction
	{
		/// <summary>
		/// Queue of objects still to be optimized. Null means it must be rebuilt from
		/// GetSwappedObjects the next time it is used.
		/// </summary>
		private LQueue<SwappedObject> _swappedObjectsToBeMemoryOptimized;

		public abstract string Description { get; }
		public abstract void Dispose();
		protected abstract IEnumerable<SwappedObject> GetSwappedObjects();
		protected abstract object DoUndo();
		protected abstract object DoRedo();
		protected abstract bool DoMerge(IUndoableAction action);

		public virtual bool IsMemoryOptimized
		{
			get {
				// Returns true only if every object still in the queue is optimized. Objects
				// already taken off the queue are not checked again, and an empty queue gives
				// true.
				if (_swappedObjectsToBeMemoryOptimized == null)
					_swappedObjectsToBeMemoryOptimized = new LQueue<SwappedObject>(this.GetSwappedObjects());
				foreach (SwappedObject so in _swappedObjectsToBeMemoryOptimized) {
					if (!so.IsMemoryOptimized) return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Each call takes at most one object off the queue. An object that is already optimized is
		/// just removed, so repeated calls empty the queue.
		/// </summary>
		public virtual void OptimizeMemoryOneStep()
		{
			if (_swappedObjectsToBeMemoryOptimized == null)
				_swappedObjectsToBeMemoryOptimized = new LQueue<SwappedObject>(this.GetSwappedObjects());
			if (_swappedObjectsToBeMemoryOptimized.Count > 0) {
				SwappedObject so = _swappedObjectsToBeMemoryOptimized.Dequeue();
				if (!so.IsMemoryOptimized)
					so.OptimizeMemory();
			}
		}

		public object Undo()
		{
			// Undo and redo can change which objects are held, so the queue is dropped and rebuilt
			// later.
			_swappedObjectsToBeMemoryOptimized = null;
			return DoUndo();
		}

		public object Redo()
		{
			_swappedObjectsToBeMemoryOptimized = null;
			return DoRedo();
		}

		public bool Merge(IUndoableAction action)
		{
			// The queue is reset only when the merge actually happened.
			if (DoMerge(action)) {
				_swappedObjectsToBeMemoryOptimized = null;
				return true;
			}
			return false;
		}
	}

	internal class SwappedObject : IDisposable
	{
		private IObject _obj;
		private string _stTempFile;

		private SwappedObject(IObject obj)
		{
			_obj = obj;
		}

		/// <summary>
		/// Disposes any previous holder first, which deletes its temp file or disposes its object,
		/// then wraps the new object.
		/// </summary>
		internal static void Set(ref SwappedObject so, IObject obj)
		{
			if (so != null) so.Dispose();
			so = new SwappedObject(obj);
		}

		internal void OptimizeMemory()
		{
			if (this.IsMemoryOptimized) return;

			// Create file in workspace that will not be deleted immediately (in case we are in a rename stage of projects)
			if (SystemInstances.Engine.Projects.PrimaryProject != null) 
				_stTempFile = Path.ChangeExtension(Path.Combine(SystemInstances.ObjectMgr.GetWorkingFolder(SystemInstances.Engine.Projects.PrimaryProject.Handle), Guid.NewGuid().ToString()), "swappedobject");
			else 
				// No primary project open => Try temp folder (will not be cleaned in the end probably, but that's the effect of the missing primary project anyway)
				_stTempFile = Path.GetTempFileName();
			// The object is written as a binary archive in UTF-8. The in-memory copy is then
			// disposed and released, so GetObject will read it back from the file.
			IArchiveWriter writer = (IArchiveWriter) ComponentManager.Singleton.CreateInstance(Common.GUID_BINARYARCHIVEWRITER);
			writer.Initialize(_stTempFile, Encoding.UTF8);
			writer.Save(_obj);

			if (_obj is IDisposable)
				((IDisposable) _obj).Dispose();

			_obj = null;
		}

		internal bool IsMemoryOptimized
		{
			// A null object also counts as optimized, because there is nothing to write.
			get { return _stTempFile != null || _obj == null; }
		}

		internal IObject GetObject()
		{
			if (_obj != null)
				return _obj;
			if (_stTempFile == null)
				return null; // For "MoveObjectAction" with merge target where DoUndo() has not yet been called.
			// Loads from the file on every call. The file stays on disk until Dispose.
			IArchiveReader reader = (IArchiveReader) ComponentManager.Singleton.CreateInstance(Common.GUID_BINARYARCHIVEREADER);
			reader.Initialize(_stTempFile);
			return (IObject) reader.Load();
		}

		#region IDisposable Members

		/// <summary>
		/// Both fields are nulled, so a second call does nothing more.
		/// </summary>
		public void Dispose()
		{
			if (_stTempFile != null) {
				File.Delete(_stTempFile);
				_stTempFile = null;
			}
			if (_obj is IDisposable)
				((IDisposable) _obj).Dispose();
			_obj = null;
		}
		#endregion
	}

	internal class MoveObjectAction : AbstractMemoryOptimizableUndoableAction
	{
		private ObjectManager _objectMgr;
		private int _nProjectHandle;
		private Guid _objectGuid;
		private Guid _oldParentObjectGuid;
		private Guid _newParentObjectGuid;
		private int _nOldIndex;
		private int _nNewIndex;
		/// <summary>
		/// DoRedo fills this through DoMoveObject. A value other than Guid.Empty means the move
		/// merged into that object, whose earlier state is kept in _mergeTargetOriginal.
		/// </summary>
		private Guid _mergeTarget;
		private SwappedObject _mergeTargetOriginal;

		/// <summary>
		/// The old parent and index are read from the stub here, so the action must be constructed
		/// before the move is done.
		/// </summary>
		public MoveObjectAction(ObjectManager objectMgr, int nProjectHandle, Guid objectGuid, Guid newParentObjectGuid, int nNewIndex)
		{
			if (objectMgr == null) {
				throw new ArgumentNullException("objectMgr");
			}
			_objectMgr = objectMgr;
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_newParentObjectGuid = newParentObjectGuid;
			_nNewIndex = nNewIndex;

			IMetaObjectStub stub = _objectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
			Debug.Assert(stub != null);
			this._oldParentObjectGuid = stub.ParentObjectGuid;
			this._nOldIndex = stub.Index;
		}

		#region AbstractMemoryOptimizableUndoableAction Members

		protected override IEnumerable<SwappedObject> GetSwappedObjects()
		{
			if (_mergeTargetOriginal != null) {
				yield return _mergeTargetOriginal;
			}
		}

		protected override object DoUndo()
		{
			// After a merge, undo does not move the object back. It puts the saved original into
			// the merge target. The finally block writes the target back even if the replace
			// throws.
			if (_mergeTarget != Guid.Empty) {
				Debug.Assert(_mergeTargetOriginal != null);
				IMetaObject mo = null;
				try {
					SystemInstances.Engine.EditorManager.SaveAllEditors(true);
					mo = _objectMgr.GetObjectToModify(_nProjectHandle, _mergeTarget);
					Debug.Assert(mo != null);
					((MetaObject) mo).ReplaceObject(_mergeTargetOriginal.GetObject());
					// If the original was never swapped out, GetObject returned the in-memory
					// object itself. Disposing the holder then would dispose the object just
					// placed in the target.
					if (_mergeTargetOriginal.IsMemoryOptimized)
						_mergeTargetOriginal.Dispose();
					_mergeTargetOriginal = null;
				}
				finally {
					if (mo != null)
						_objectMgr.DoSetObject(mo, true, -1, null);
				}
			}
			else {
				Guid mergeTarget;
				IObject objMergedToDestination;
				// Without a merge, the object moves back to its old parent and index, and the
				// merge outputs are ignored.
				_objectMgr.DoMoveObject(_nProjectHandle, _objectGuid, _oldParentObjectGuid, _nOldIndex, false, false, out mergeTarget, out objMergedToDestination);
			}
			return _objectGuid;
		}

		protected override object DoRedo()
		{
			IObject objMergeTarget;
			_objectMgr.DoMoveObject(_nProjectHandle, _objectGuid, _newParentObjectGuid, _nNewIndex, false, false, out _mergeTarget, out objMergeTarget);
			// Captures the object that the merge replaced, so a later undo can restore it.
			SwappedObject.Set(ref _mergeTargetOriginal, objMergeTarget);
			return _objectGuid;
		}

		public override string Description
		{
			get {
				IMetaObjectStub stub = _objectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
				Debug.Assert(stub != null);
				string stResource = SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "MoveObjectAction");
				// The name is read from the stub every time, so it reflects any rename.
				return string.Format(stResource, stub.Name);
			}
		}

		protected override bool DoMerge(IUndoableAction action)
		{
			return false;
		}

		#endregion

		public override void Dispose()
		{
			if (_mergeTargetOriginal != null) {
				_mergeTargetOriginal.Dispose();
				_mergeTargetOriginal = null;
			}
		}
	}
}
