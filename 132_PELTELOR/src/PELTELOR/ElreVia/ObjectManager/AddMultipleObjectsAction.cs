/*
 * Records a batch of object additions as one undoable step and replays it in three passes. Each
 * record is captured in a MultiAddUndoData entry that holds the object, its paste data, its index
 * and, after a redo, the new or merged-into Guid. Redo first inserts every object, then handles
 * child additions, and only then raises the added events. Undo walks the entries in reverse and
 * either restores a merge target's original object or removes the added subtree. The entries also
 * supply the swappable objects that the base class can move out of memory.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class AddMultipleObjectsAction<TMultipleAdditionData> : AbstractMemoryOptimizableUndoableAction
		where TMultipleAdditionData : IMultipleAdditionData
	{
		/// <summary>
		/// The manager that performs every add, remove and restore; it is checked for null in the
		/// constructor.
		/// </summary>
		readonly ObjectManager _objectMgr;
		readonly int _nProjectHandle;
		readonly LList<MultiAddUndoData> _dataList;

		public AddMultipleObjectsAction(ObjectManager objectMgr, int nProjectHandle, ICollection<TMultipleAdditionData> records)
		{
			if (objectMgr == null)
				throw new ArgumentNullException("objectMgr");
			_objectMgr = objectMgr;
			_nProjectHandle = nProjectHandle;

			// The capacity comes from records.Count, so a null collection fails here with a
			// NullReferenceException rather than an ArgumentNullException.
			_dataList = new LList<MultiAddUndoData>(records.Count);
			foreach (TMultipleAdditionData info in records)
			{
				MultiAddUndoData undoData = new MultiAddUndoData(info);
				_dataList.Add(undoData);
				// Each record is notified only after its entry has captured the object, paste data
				// and index.
				info.Loaded();
			}
		}

		protected override object DoUndo()
		{
			// The loop runs in reverse so that later additions are undone before the earlier ones
			// they may depend on.
			for (int i = _dataList.Count - 1; i >= 0; --i)
			{
				MultiAddUndoData undoData = _dataList[i];
				if (undoData.MergeTarget != Guid.Empty)
				{
					System.Diagnostics.Debug.Assert(undoData.MergeTargetOriginal != null);

					IMetaObject mergeTargetToModify = null;
					try
					{
						// Open editors are saved before the merge target is fetched for
						// modification, so the restored object replaces up-to-date content.
						SystemInstances.Engine.EditorManager.SaveAllEditors(true);
						mergeTargetToModify = _objectMgr.GetObjectToModify(_nProjectHandle, undoData.MergeTarget);
						System.Diagnostics.Debug.Assert(mergeTargetToModify != null);
						((MetaObject)mergeTargetToModify).ReplaceObject(undoData.MergeTargetOriginal.GetObject());
						undoData.MergeTargetOriginal = null;
					}
					finally
					{
						// This runs in the finally block, so an object taken for modification is
						// handed back to the manager even when ReplaceObject throws.
						if (mergeTargetToModify != null)
							_objectMgr.DoSetObject(mergeTargetToModify, true, -1, null);
					}
				}
				else if (undoData.NewGuid != Guid.Empty)
				{
					DoRemoveObjectRecurs(_nProjectHandle, undoData.NewGuid, undoData.NewGuid);
				}
				// Clearing NewGuid and EventArgs returns the entry to its pre-redo state, which
				// the assert at the start of DoRedo relies on.
				undoData.NewGuid = Guid.Empty;
				undoData.EventArgs = null;
			}
			return null;
		}

		/// <summary>
		/// Removes children before their parent (post-order) and passes the subtree root as the
		/// second argument of every DoRemoveObject call.
		/// </summary>
		private void DoRemoveObjectRecurs(int nProjectHandle, Guid objectGuid, Guid rootObjectGuid)
		{
			IMetaObjectStub stub = _objectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
			System.Diagnostics.Debug.Assert(stub != null);
			Guid[] aSubGuids = stub.SubObjectGuids;
			System.Diagnostics.Debug.Assert(aSubGuids != null);
			foreach (Guid subObjectGuid in aSubGuids)
				DoRemoveObjectRecurs(nProjectHandle, subObjectGuid, rootObjectGuid);
			_objectMgr.DoRemoveObject(_nProjectHandle, rootObjectGuid, nProjectHandle, objectGuid, false, false);
		}


		protected override object DoRedo()
		{
			//MultipleAdd all objects
			foreach (MultiAddUndoData data in _dataList)
			{
				// A Guid that is not empty here means the entry was not cleared by a previous
				// undo.
				System.Diagnostics.Debug.Assert(data.NewGuid == Guid.Empty);
				try
				{
					TMultipleAdditionData info = data.Info;
					ParentInfo parentInfo = info.GetParentInfo();
					IObject originalObject;
					data.NewGuid = _objectMgr.DoAddObjectWithoutOnObjectAdded(_nProjectHandle, parentInfo,
						data.Info.ExpectedGuid, data.Obj.GetObject(), data.Info.Name, data.Index, false, data.Info.GetProperties(), data.PastedObject,
						out data.MergeTarget, out originalObject);
					SwappedObject.Set(ref data.MergeTargetOriginal, originalObject);
					if (data.MergeTarget != Guid.Empty)
						data.Info.WasMerged(data.MergeTarget);
					else
						data.Info.WasAdded(data.NewGuid);
				}
				catch (Exception exception)
				{
					// A failed addition leaves NewGuid empty, so the later passes skip this entry
					// and the remaining records are still added.
					data.Info.ExceptionDuringAddition(exception);
				}
			}

			//Do after all objects were inserted
			foreach (MultiAddUndoData data in _dataList)
			{
				IPastedObject pastedObject = data.PastedObject;
				// The paste data is cleared before use, so it is applied at most once even when
				// the action is redone later.
				data.PastedObject = null;
				if (data.NewGuid == Guid.Empty)
					continue;
				try
				{
					// When this call succeeds, it stores the event arguments and event index that
					// the third pass needs to raise the added event.
					data.EventArgs = _objectMgr.DoAddObjectHandleChildAttition(_nProjectHandle, data.Index, pastedObject, data.MergeTarget, data.NewGuid, out data.EventIndex);
				}
				catch (Exception exception)
				{
					data.Info.ExceptionDuringEvent(exception);
				}
			}

			//Do after all objects were inserted
			foreach (MultiAddUndoData undoData in _dataList)
			{
				if (undoData.EventArgs != null)
				{
					try
					{
						_objectMgr.DoAddObjectCallOnObjectAdded(undoData.EventArgs, undoData.EventIndex);
					}
					catch (Exception exception)
					{
						undoData.Info.ExceptionDuringEvent(exception);
					}

					// EventsCalled is reported even when raising the event threw, right after
					// ExceptionDuringEvent.
					undoData.Info.EventsCalled();
				}
			}

			return null;
		}

		public override string Description
		{
			get
			{
				// The record count fills the format string; after Dispose has cleared the list,
				// this count is 0.
				return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), @"AddMultipleObjectsAction"), _dataList.Count);
			}
		}

		protected override bool DoMerge(IUndoableAction action)
		{
			return false;
		}

		#region IUseLessMemoryAction Members

		protected override System.Collections.Generic.IEnumerable<SwappedObject> GetSwappedObjects()
		{
			// Yields Obj and MergeTargetOriginal from every entry, in list order, skipping any
			// that are null.
			foreach (MultiAddUndoData data in _dataList)
			{
				foreach (SwappedObject swappedObject in data.GetSwappedObjects())
					yield return swappedObject;
			}
		}

		#endregion

		#region IDisposable Members

		public override void Dispose()
		{
			foreach (MultiAddUndoData data in _dataList)
				data.Dispose();
			// The list is emptied after disposal, so a second Dispose finds no entries to process.
			_dataList.Clear();
		}

		#endregion

		/// <summary>
		/// Holds the state of one record between redo and undo; NewGuid and MergeTarget stay empty
		/// until a redo succeeds.
		/// </summary>
		internal class MultiAddUndoData : IDisposable
		{
			internal readonly TMultipleAdditionData Info;
			internal SwappedObject Obj;
			internal SwappedObject MergeTargetOriginal;
			internal IPastedObject PastedObject;
			internal int Index;
			internal ObjectAddedEventArgs EventArgs;	//for calling the event later
			internal int EventIndex;					//for calling the event later
			internal Guid NewGuid = Guid.Empty;
			internal Guid MergeTarget = Guid.Empty;

			internal MultiAddUndoData(TMultipleAdditionData data)
			{
				this.Info = data;
				SwappedObject.Set(ref Obj, data.GetObject());
				this.PastedObject = data.PastedObject;
				this.Index = data.Index;
			}

			internal IEnumerable<SwappedObject> GetSwappedObjects()
			{
				if (Obj != null)
					yield return Obj;
				if (MergeTargetOriginal != null)
					yield return MergeTargetOriginal;
			}

			public void Dispose()
			{
				if (Obj != null)
				{
					Obj.Dispose();
					Obj = null;
				}
				if (MergeTargetOriginal != null)
				{
					MergeTargetOriginal.Dispose();
					MergeTargetOriginal = null;
				}
			}
		}
	}
}
