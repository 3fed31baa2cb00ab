/*
 * Removes an object and its whole subtree as one undoable step, keeping a full snapshot so undo
 * can rebuild it. The constructor lists the subtree child-first and, for each object, clones its
 * object and properties and records its parent, name, index and whether it is a folder. Redo
 * removes the objects in that order in two passes over the manager. Undo re-adds them in reverse
 * so each parent exists before its children. The cloned objects are held as swappable objects so
 * the base class can move them out of memory.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class RemoveObjectAction : AbstractMemoryOptimizableUndoableAction
	{
		ObjectManager _objectMgr;
		int _nProjectHandle;
		/// <summary>
		/// Holds one entry per object in post-order, with the removed object itself last; the
		/// constructor asserts that there is at least one.
		/// </summary>
		RemoveObjectActionEntry[] _entries;
		bool _bCheckParentRelationships;

		public RemoveObjectAction(ObjectManager objectMgr, int nProjectHandle, Guid objectGuid, bool bCheckParentRelationships)
		{
			if (objectMgr == null)
				throw new ArgumentNullException("objectMgr");
			_objectMgr = objectMgr;
			_nProjectHandle = nProjectHandle;
			_bCheckParentRelationships = bCheckParentRelationships;
			LList<Guid> llToDelete = new LList<Guid>();
			CollectObjectsToDelete(_nProjectHandle, objectGuid, llToDelete);
			_entries = new RemoveObjectActionEntry[llToDelete.Count];
			for (int i = 0; i < llToDelete.Count; i++)
			{
				IMetaObject subObject = _objectMgr.GetObjectToRead(_nProjectHandle, llToDelete[i]);
				Debug.Assert(subObject != null);
				Guid parentObjectGuid = subObject.ParentObjectGuid;
				// The object and its properties are cloned so that the snapshot does not change if
				// the live object is modified.
				IObject clonedObject = (IObject)((ICloneable)subObject.Object).Clone();
				IObjectProperty[] aProperties = subObject.Properties;
				Debug.Assert(aProperties != null);
				IObjectProperty[] aClonedProperties = new IObjectProperty[aProperties.Length];
				for (int n = 0; n < aProperties.Length; n++)
					aClonedProperties[n] = (IObjectProperty)((ICloneable)aProperties[n]).Clone();
				ParentInfo parentInfo = objectMgr.CreateParentInfo(_nProjectHandle, llToDelete[i]);
				string stName = subObject.Name;
				int nIndex = subObject.Index;
				SwappedObject swappedObj = null;
				SwappedObject.Set(ref swappedObj, clonedObject);
				// The folder flag is stored for DoRedo, which checks parent relationships on one
				// non-folder entry only.
				_entries[i] = new RemoveObjectActionEntry(llToDelete[i], parentInfo, swappedObj, aClonedProperties, stName, nIndex, clonedObject is IFolderObject);
			}
			Debug.Assert(_entries.Length > 0);
		}

		protected override object DoUndo()
		{
			Debug.Assert(_entries.Length > 0);

			// reverse order, so that systems always exists where _objects should be added to
			for (int i = _entries.Length - 1; i >= 0; i--)
			{
				Guid dummy;
				IObject originalObject; // is not needed
				_objectMgr.DoAddObject(_nProjectHandle, _entries[i].ParentInfo, _entries[i].ObjectGuid,
					_entries[i].Object.GetObject(), _entries[i].Name, _entries[i].Index, true, _entries[i].Properties,
					null, out dummy, out originalObject);
			}

			// Returns the Guid of the restored root, the last entry.
			return _entries[_entries.Length - 1].ObjectGuid;
		}

		protected override object DoRedo()
		{
			Debug.Assert(_entries.Length > 0);

			// get index of last non-folder
			int iNonFolder = -1;
			// Example: for entries A1, A, B, R where only B and R are folders, the search from the
			// end stops at A (i = 1). If every entry is a folder, iNonFolder stays -1 and no entry
			// gets the parent-relationship check.
			for (int i = _entries.Length - 1; i >= 0; i--)
			{
				if (!_entries[i].IsFolder)
				{
					iNonFolder = i;
					break;
				}
			}

			// first pass: call onObjectRemove
			for (int i = 0; i < _entries.Length; i++)
			{
				// The removed root, the last entry, is passed as the second argument of every call
				// in both passes.
				_objectMgr.DoRemoveObject(_nProjectHandle, _entries[_entries.Length - 1].ObjectGuid, _nProjectHandle,
					_entries[i].ObjectGuid, (i == iNonFolder && _bCheckParentRelationships), true);
			}
			// second pass: really remove the objects
			for (int i = 0; i < _entries.Length; i++)
			{
				_objectMgr.DoRemoveObject(_nProjectHandle, _entries[_entries.Length - 1].ObjectGuid, _nProjectHandle,
					_entries[i].ObjectGuid, (i == iNonFolder && _bCheckParentRelationships), false);
			}
			// return parent object of first object
			return _entries[_entries.Length - 1].ParentInfo.ObjectGuid;
		}

		public override string Description
		{
			get
			{
				Debug.Assert(_entries.Length > 0);
				return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), @"RemoveObjectAction"), _entries[_entries.Length - 1].Name);
			}
		}

		protected override bool DoMerge(IUndoableAction action)
		{
			return false;
		}

		/// <summary>
		/// Builds a post-order list with children sorted by IndexComparerForObjectGuids. Example: R
		/// with children A (which has child A1) and B gives A1, A, B, R. The children come from the
		/// project structure nodes, not from the stub.
		/// </summary>
		private void CollectObjectsToDelete(int nProjectHandle, Guid objectGuid, LList<Guid> listToFill)
		{
			Debug.Assert(listToFill != null);
			IMetaObjectStub stub = _objectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
			Debug.Assert(stub != null);
			IProjectStructure projectStructure = _objectMgr.GetProjectStructure(nProjectHandle);
			IPSNode node = projectStructure.FindNode(objectGuid, true);
			Guid[] aSubGuids = Array.ConvertAll<IPSNode, Guid>(node.GetNodes(), n => n.ObjectGuid);
			Debug.Assert(aSubGuids != null);
			Array.Sort<Guid>(aSubGuids, new IndexComparerForObjectGuids(_objectMgr, _nProjectHandle, true));
			foreach (Guid gSub in aSubGuids)
				CollectObjectsToDelete(nProjectHandle, gSub, listToFill);
			listToFill.Add(objectGuid);
		}

		#region IUseLessMemoryAction Members

		protected override IEnumerable<SwappedObject> GetSwappedObjects()
		{
			if (_entries != null)
			{
				foreach (RemoveObjectActionEntry entry in _entries)
				{
					foreach (SwappedObject swappedObject in entry.GetSwappedObjects())
						yield return swappedObject;
				}
			}
		}

		#endregion

		#region IDisposable Members

		public override void Dispose()
		{
			if (_entries != null)
			{
				foreach (RemoveObjectActionEntry entry in _entries)
					entry.Dispose();
				// Setting the array to null makes another Dispose, and GetSwappedObjects, skip the
				// entries.
				_entries = null;
			}
		}

		#endregion
	}
}
