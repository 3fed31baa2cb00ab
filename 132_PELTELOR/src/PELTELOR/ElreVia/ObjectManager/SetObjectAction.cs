/*
 * Replaces the content of one object with a new one as an undoable action. The constructor stores
 * the new content. Redo saves open editors, snapshots the current content into _oldObject,
 * installs a clone of _newObject and clears _newObject, and Undo does the mirror step. Between
 * calls only the state to switch to is kept. Each replacement is committed through DoSetObject in
 * a finally block, and CheckUndo lets an optional handler refuse the undo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class SetObjectAction : AbstractMemoryOptimizableUndoableAction, IUndoableAction2
	{
	    #region create meta info
	    //---------------------

		public SetObjectAction(ObjectManager objectMgr, int nProjectHandle, Guid objectGuid, IObject newObject, UndoSetObjectNotificationHandler undoNotificationHandler)
		{
			if (objectMgr == null)
				throw new ArgumentNullException("objectMgr");
			if (newObject == null)
				throw new ArgumentNullException("newObject");

			_objectMgr = objectMgr;
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			SwappedObject.Set(ref _newObject, newObject);
			_undoNotificationHandler = undoNotificationHandler;
		}
	
        #endregion
        
        #region IUndoableAction implementation
        //---------------------------------
	
        public override string Description
		{
			get
            {
                string format = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SetObjectAction");
				return string.Format(format, _objectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name);
			}
		}
	
        protected override object DoUndo()
		{
			Debug.Assert(_oldObject != null);
			IMetaObject metaObj = null;
			try
			{
				// muss clone, da Set den metaObj.Object direkt speichert und nicht klont und unser _oldObject
				// etwaige Editoren oder sonst jemand noch benutzen will
				SaveEditors();
				metaObj = _objectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
				Debug.Assert(metaObj != null);
				// The current content is snapshotted as a clone, so a later Redo can bring it back
				// even though the meta object keeps changing.
				SwappedObject.Set(ref _newObject, (IObject)metaObj.Object.Clone());
				((MetaObject)metaObj).ReplaceObject((IObject)_oldObject.GetObject().Clone());
				// From here on only _newObject is held, and the next Redo asserts that it exists.
				_oldObject = null;
				return _objectGuid;
			}
			finally
			{
				// DoSetObject also runs when a step after GetObjectToModify throws, so an object
				// taken for modification is always committed.
				if (metaObj != null)
					_objectMgr.DoSetObject(metaObj, true, -1, null);
			}
		}
	
        protected override object DoRedo()
		{
			Debug.Assert(_newObject != null);
			IMetaObject metaObj = null;
			try
			{
				// muss clone, da Set den metaObj.Object direkt speichert und nicht klont und unser _oldObject
				// etwaige Editoren oder sonst jemand noch benutzen will
				SaveEditors();
				metaObj = _objectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
				Debug.Assert(metaObj != null);
				// Installing a clone, not _newObject itself, keeps the stored snapshot separate
				// from the object the meta object now owns.
				SwappedObject.Set(ref _oldObject, (IObject)metaObj.Object.Clone());
				((MetaObject)metaObj).ReplaceObject((IObject)_newObject.GetObject().Clone());
				_newObject = null;
				return _objectGuid;
			}
			finally
			{
				if (metaObj != null)
					_objectMgr.DoSetObject(metaObj, true, -1, null);
			}
		}
	
        protected override bool DoMerge(IUndoableAction action)
		{
		    return false;
		}
    
        private void SaveEditors()
        {
            IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors(_nProjectHandle, _objectGuid);
            Debug.Assert(editors != null);
            foreach (var editor in editors)
            {
                editor.Save(true);
            }
        }

        #pragma warning disable 618 // always call the notification handler
        public bool CheckUndo()
        {
            // With no handler, undo is always allowed. Otherwise the handler decides, based on the
            // project handle and the object GUID.
            return _undoNotificationHandler == null || _undoNotificationHandler(_nProjectHandle, _objectGuid);
		}
        #pragma warning restore 618

        public bool CheckRedo()
        {
		    return true;
		}

        protected override IEnumerable<SwappedObject> GetSwappedObjects()
		{
			if (_oldObject != null)
				yield return _oldObject;
			if (_newObject != null)
				yield return _newObject;
		}
	
        public override void Dispose()
		{
			if (_oldObject != null)
			{
				_oldObject.Dispose();
				_oldObject = null;
			}
			if (_newObject != null)
			{
				_newObject.Dispose();
				_newObject = null;
			}
		}

        #endregion
    
        #region data
        //----

		private ObjectManager _objectMgr;
        private int _nProjectHandle;
		private Guid _objectGuid;
		private SwappedObject _oldObject;
		private SwappedObject _newObject;
		private UndoSetObjectNotificationHandler _undoNotificationHandler;
        #endregion
	}
}
