/*
 * Changes which folder an object sits in within one structured view, as an undoable action. It
 * rewrites that view's parent entry in the object's SVFoldersProperty. The constructor reads the
 * current parent GUID as the old value, so the action must be created before the change is
 * applied. Redo writes the new GUID and Undo writes the old one, each time through
 * GetObjectToModify and DoSetObject. Only GUIDs are stored, so there is nothing to dispose.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class SetSVFoldersPropertyGuidAction : IUndoableAction
	{
	    #region create meta info
	    //---------------------
		
		public SetSVFoldersPropertyGuidAction(ObjectManager objectMgr, int nProjectHandle, Guid objectGuid, Guid structuredViewGuid, Guid folderGuid)
		{
			if (objectMgr == null)
				throw new ArgumentNullException("objectMgr");
			_objectMgr = objectMgr;
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_structuredViewGuid = structuredViewGuid;
			_newFolderGuid= folderGuid;
			// When the object has no SVFoldersProperty, Get returns Guid.Empty, and Undo later
			// writes that value back through Set.
			_oldFolderGuid = Get();
		}
	
        #endregion
        
        #region IUndoableAction implementation
        //---------------------------------
	
        public string Description
		{
			get
            { 
                // The description is empty, so the undo history shows no text for this step.
                return string.Empty;
			}
        }
	
        public object Undo()
		{
			Set(_oldFolderGuid);
            return _objectGuid;
		}
	
        public object Redo()
		{
			Set(_newFolderGuid);
			return _objectGuid;
		}
	
        public bool Merge(IUndoableAction action)
		{
            return false;
		}
	
        #endregion
    
        #region implementation helpers
        //----------------------------

        private ISVNode GetNode()
        {
            IStructuredView structuredView = _objectMgr.GetStructuredView(_nProjectHandle, _structuredViewGuid);
            Debug.Assert(structuredView != null);
            return structuredView.GetNode(_objectGuid);
        }
            
        private void Set(Guid guid)
        {
            IMetaObject metaObj = null;
            try
            {
                metaObj = _objectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
                Debug.Assert(metaObj != null);
                SVFoldersProperty prop = metaObj.GetProperty(SVFoldersProperty.TypeGuid) as SVFoldersProperty;
                // A missing property is created fresh, so Set also works on objects that never had
                // a folder entry.
                if (prop == null)
                {
                    prop = new SVFoldersProperty();
                }
                // SetParentObject's result decides what happens next: true stores the property on
                // the meta object, and false removes the whole SVFoldersProperty.
                if(prop.SetParentObject(_structuredViewGuid, guid))
                {
                    metaObj.AddProperty(prop);                        
                }
                else
                {
                    metaObj.RemoveProperty(SVFoldersProperty.TypeGuid);
                }
            }
            finally
            {
                // The change is committed in the finally block, so the object is handed back even
                // when a property call throws.
                if(metaObj != null )
                    _objectMgr.DoSetObject(metaObj, true, -1, null);
            }
        }

        private Guid Get()
        {
            IMetaObject metaObj = _objectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
            Debug.Assert(metaObj != null);
            SVFoldersProperty prop = metaObj.GetProperty(SVFoldersProperty.TypeGuid) as SVFoldersProperty;
            if (prop == null)
            {
                return Guid.Empty;
            }
            // The parent is looked up for this action's structured view only; entries for other
            // views in the same property are left untouched.
            return prop.GetParentObject(_structuredViewGuid);
        }
        #endregion
    
        #region data
        //----

		private ObjectManager _objectMgr;
		private int _nProjectHandle;
		private Guid _objectGuid;
            private Guid _structuredViewGuid;
		private Guid _oldFolderGuid;
            private Guid _newFolderGuid;

        #endregion
	}
    
}
