/*
 * Wraps adding a single object as an undoable action. Redo adds the object under its parent, and
 * the manager may merge it into an existing target, whose original object is then kept for undo.
 * Undo either restores that original object or removes the added subtree, first cloning its
 * properties so the next redo re-adds them. Both directions return a Guid for the caller to act
 * on.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class AddObjectAction : AbstractMemoryOptimizableUndoableAction
	{
		ObjectManager _objectMgr;
		int _nProjectHandle;
		ParentInfo _parentInfo;
		Guid _objectGuid;
		SwappedObject _obj;
		/// <summary>
		/// Stays null until the first undo; DoUndo then fills it with property clones that the next
		/// redo passes to DoAddObject.
		/// </summary>
		IObjectProperty[] _properties;
		string _stName;
		int _nIndex;
		bool _bNoChecks;
		/// <summary>
		/// Set by each redo; if it is not empty, the object was merged into this existing object
		/// instead of being added on its own.
		/// </summary>
		Guid _mergeTarget;
		SwappedObject _mergeTargetOriginal;
		IPastedObject _pastedObject;

		public AddObjectAction(ObjectManager objectMgr, int nProjectHandle, ParentInfo parentInfo, Guid objectGuid, IObject obj, string stName, int nIndex, bool bNoChecks, IPastedObject pastedObject)
		{
			if (objectMgr == null)
				throw new ArgumentNullException("objectMgr");
			if (parentInfo == null)
				throw new ArgumentNullException("parentInfo");

			_objectMgr = objectMgr;
			_nProjectHandle = nProjectHandle;
			_parentInfo = parentInfo;
			_objectGuid = objectGuid;
			SwappedObject.Set(ref _obj, obj);
			_stName = stName;
			_nIndex = nIndex;
			_bNoChecks = bNoChecks;
			_pastedObject = pastedObject;
		}

		protected override object DoUndo()
		{
			if (_mergeTarget != Guid.Empty)
			{
				System.Diagnostics.Debug.Assert(_mergeTargetOriginal != null);

				IMetaObject mergeTargetToModify = null;
				try
				{
					SystemInstances.Engine.EditorManager.SaveAllEditors(true);
					mergeTargetToModify = _objectMgr.GetObjectToModify(_nProjectHandle, _mergeTarget);
					System.Diagnostics.Debug.Assert(mergeTargetToModify != null);
					((MetaObject)mergeTargetToModify).ReplaceObject(_mergeTargetOriginal.GetObject());
					_mergeTargetOriginal = null;
					// The merge target's Guid is returned as the result of undoing a merge.
					return _mergeTarget;
				}
				finally
				{
					if (mergeTargetToModify != null)
						_objectMgr.DoSetObject(mergeTargetToModify, true, -1, null);
				}
			}
			else
			{
				IMetaObjectStub stub = _objectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
				System.Diagnostics.Debug.Assert(stub != null);
				_properties = new IObjectProperty[stub.Properties.Length];
				for (int i = 0; i < _properties.Length; ++i)
				{
					// Properties that are ISVFoldersProperty are not cloned and stay null in the
					// saved array.
					if (!(stub.Properties[i] is ISVFoldersProperty))
						_properties[i] = (IObjectProperty)((ICloneable)stub.Properties[i]).Clone();
				}
				Guid parentObjectGuid = stub.ParentObjectGuid;
				// The parent Guid is read from the stub before removal, because the subtree is
				// gone after this call.
				DoRemoveObjectRecurs(_nProjectHandle, _objectGuid);
				return parentObjectGuid;
			}
		}

		void DoRemoveObjectRecurs(int nProjectHandle, Guid objectGuid)
		{
			IMetaObjectStub stub = _objectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
			System.Diagnostics.Debug.Assert(stub != null);
			Guid[] aSubGuids = stub.SubObjectGuids;
			System.Diagnostics.Debug.Assert(aSubGuids != null);
			foreach (Guid subObjectGuid in aSubGuids)
				DoRemoveObjectRecurs(nProjectHandle, subObjectGuid);
			// The object added by this action is always passed as the root, while objectGuid walks
			// its descendants child-first.
			_objectMgr.DoRemoveObject(_nProjectHandle, _objectGuid, nProjectHandle, objectGuid, false, false);
		}

		protected override object DoRedo()
		{
			IObject originalObject;
			_objectMgr.DoAddObject(_nProjectHandle, _parentInfo, _objectGuid, _obj.GetObject(), _stName, _nIndex, _bNoChecks, _properties, _pastedObject, out _mergeTarget, out originalObject);
			SwappedObject.Set(ref _mergeTargetOriginal, originalObject);
			// The paste data is used by the first redo only; later redos add the object without
			// it.
			_pastedObject = null;
			return _objectGuid;
		}

		public override string Description
		{
			get
			{
				return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), @"AddObjectAction"), _stName);
			}
		}

		protected override bool DoMerge(IUndoableAction action)
		{
			return false;
		}

		/// <summary>
		/// Reports the merge result of the most recent redo, or an empty Guid if no merge took
		/// place.
		/// </summary>
		public Guid MergeTarget
		{
			get { return _mergeTarget; }
		}

		#region IUseLessMemoryAction Members

		protected override System.Collections.Generic.IEnumerable<SwappedObject> GetSwappedObjects()
		{
			if (_obj != null)
				yield return _obj;
			if (_mergeTargetOriginal != null)
				yield return _mergeTargetOriginal;
		}

		#endregion

		#region IDisposable Members

		public override void Dispose()
		{
			if (_obj != null)
			{
				_obj.Dispose();
				_obj = null;
			}
			if (_mergeTargetOriginal != null)
			{
				_mergeTargetOriginal.Dispose();
				_mergeTargetOriginal = null;
			}
		}

		#endregion
	}
}
