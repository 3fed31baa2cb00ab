using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// Merges a source object into a target object. Only the first redo runs the merger; after
	/// that, undo and redo swap whole stored copies of the target.
	/// </summary>
	internal class MergeObjectAction : AbstractMemoryOptimizableUndoableAction
	{
	    #region create meta info
	    //---------------------

		public MergeObjectAction(ObjectManager objectMgr, IObjectMerger merger, IObject sourceObject, int nTargetProjectHandle, Guid targetObjectGuid)
		{
			if (objectMgr == null)
				throw new ArgumentNullException("objectMgr");
			if (merger == null)
				throw new ArgumentNullException("merger");
			if (sourceObject == null)
				throw new ArgumentNullException("sourceObject");

			_objectMgr = objectMgr;
			_merger = merger;
			// The source stays swappable for the action's lifetime, although only the first redo
			// reads it.
			SwappedObject.Set(ref _sourceObject, sourceObject);
			_nProjectHandle = nTargetProjectHandle;
			_objectGuid = targetObjectGuid;
		}
        #endregion
        
        #region IUndoableAction implementation
        //---------------------------------
	
        public override string Description
		{
			get
            { 
			    string format = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MergeObjectAction");
				// The name is read from the live stub, so the description follows a later rename.
				return string.Format(format, _objectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name);
			}
		}
	
        protected override object DoUndo()
		{
			Debug.Assert(_oldObject != null);
			IMetaObject metaObj = null;
			try
			{
				// save all editors -- this is needed because the next call to DoSetObject is not really 
                // save and allows a subsequent call to call FlushWorking (from an editor) that destroys
                // the current undo action -- by setting _oldObject to null. see bug #14720/reload of
				// macro (IEC macro ediotr) does that (because it's loaded lazily)
				SaveEditors();
				// muss clone, da Set den metaObj.Object direkt speichert und nicht klont und unser _oldObject
				// etwaige Editoren oder sonst jemand noch benutzen will
				metaObj = _objectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
				Debug.Assert(metaObj != null);
				// The merged state is saved as _newObject before the old copy goes back, so the
				// next redo replays it instead of merging again.
				SwappedObject.Set(ref _newObject, (IObject)metaObj.Object.Clone());
				((MetaObject)metaObj).ReplaceObject(_oldObject.GetObject());
                // ReplaceObject stores this instance itself, so the action drops its reference.
                // The next redo clones a fresh _oldObject.
                _oldObject = null;
				return _objectGuid;
			}
			finally
			{
				// The object is committed in finally, so an object taken for modification is
				// always handed back.
				if (metaObj != null)
					_objectMgr.DoSetObject(metaObj, true, -1, null);
			}
		}

        protected override object DoRedo()
		{
		    IMetaObject metaObj = null;
		    // _newObject is null only on the first redo. The current state is saved as _oldObject,
		    // and then the merger changes the target itself, without a DoSetObject call here.
		    if (_newObject == null)
		    {
		        metaObj = _objectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
		        Debug.Assert(metaObj != null);
		        SwappedObject.Set(ref _oldObject, (IObject)metaObj.Object.Clone());
                _merger.Merge(_sourceObject.GetObject(), _nProjectHandle, _objectGuid);
                return _objectGuid;
			}
			try
			{
                // save all editors -- this is needed because the next call to DoSetObject is not really 
                // save and allows a subsequent call to call FlushWorking (from an editor) that destroys
                // the current undo action -- by setting _oldObject to null. see bug #14720/reload of
                // macro (IEC macro ediotr) does that (because it's loaded lazily)
                SaveEditors();
                // muss clone, da Set den metaObj.Object direkt speichert und nicht klont und unser _oldObject
			    // etwaige Editoren oder sonst jemand noch benutzen will
                metaObj = _objectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
                Debug.Assert(metaObj != null);
				SwappedObject.Set(ref _oldObject, (IObject)metaObj.Object.Clone());
                ((MetaObject) metaObj).ReplaceObject(_newObject.GetObject());
                // The stored copy now belongs to metaObj. Undo clones a new one into _newObject.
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

        protected override IEnumerable<SwappedObject> GetSwappedObjects()
		{
			if (_sourceObject != null)
				yield return _sourceObject;
			if (_oldObject != null)
				yield return _oldObject;
			if (_newObject != null)
				yield return _newObject;
		}
	
        public override void Dispose()
		{
			if (_sourceObject != null)
			{
				_sourceObject.Dispose();
				_sourceObject = null;
			}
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
		private IObjectMerger _merger;
		private SwappedObject _sourceObject;
        private int _nProjectHandle;
		private Guid _objectGuid;
		private SwappedObject _oldObject;
		private SwappedObject _newObject;
	    #endregion
	}
}
