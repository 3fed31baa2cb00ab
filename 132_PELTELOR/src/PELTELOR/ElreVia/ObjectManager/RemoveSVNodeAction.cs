/*
 * Removes a structured-view node together with every node below it, as one undoable step. The
 * constructor walks the subtree children-first into a list of object GUIDs. It turns each GUID
 * into a RemoveObjectActionEntry holding a cloned object, cloned properties, parent info, name and
 * index, and the starting node always ends up last. Redo deletes the objects through the
 * ObjectManager in list order. Undo re-adds them from the end backwards, so each parent exists
 * again before its children. FastRemoveObjectActionEntry keeps only GUID, parent info and name,
 * not the data needed to restore an object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
    /// <summary>
    /// Arbeitet die eigentliche Löschung für einen einzelnen SV-Knoten ab.
    /// </summary>
	internal class RemoveSVNodeAction : AbstractMemoryOptimizableUndoableAction
	{
	    #region create meta info
	    //---------------------

		public RemoveSVNodeAction(ObjectManager objectMgr, ISVNode svNode)
		{
			if (objectMgr == null)
				throw new ArgumentNullException("objectMgr");
			if (svNode == null)
				throw new ArgumentNullException("svNode");

			_objectMgr = objectMgr;
			_nProjectHandle = svNode.ProjectHandle;
            _structuredViewGuid = svNode.StructuredView.StructuredViewGuid;
            LList<Guid> objectGuidList = new LList<Guid>();
            // CollectObjectsToDelete fills the list in post-order, so the last element is always
            // svNode's own object; Description, Undo and Redo all depend on that position.
            CollectObjectsToDelete(svNode, objectGuidList);
            
			_entries = new RemoveObjectActionEntry[objectGuidList.Count];
			for (int i = 0; i < objectGuidList.Count; ++i)
			{
				IMetaObject metaObj = _objectMgr.GetObjectToRead(svNode.ProjectHandle, objectGuidList[i]);
                Debug.Assert(metaObj != null);
				
                // Wir müssen ein Clone anlegen, da der Editor das Object evtl. noch als workingObject nutzt
				IObject obj = (IObject)metaObj.Object.Clone();
				IObjectProperty[] properties = metaObj.Properties;
				Debug.Assert(properties != null);
				// Each property is cloned on its own, so the stored array holds copies instead of
				// the property instances the meta object keeps.
				IObjectProperty[] clonedProperties = new IObjectProperty[properties.Length];
				for (int j = 0; j < properties.Length; ++j)
					clonedProperties[j] = (IObjectProperty)properties[j].Clone();
				// The parent info must not be null, because the RemoveObjectActionEntry
				// constructor throws ArgumentNullException for a null parentInfo.
				ParentInfo parentInfo = objectMgr.CreateParentInfo(svNode.ProjectHandle, objectGuidList[i]);
				string stName = metaObj.Name;
				int nIndex = metaObj.Index;

				SwappedObject swappedObject = null;
				SwappedObject.Set(ref swappedObject, obj);
				_entries[i] = new RemoveObjectActionEntry(objectGuidList[i], parentInfo, swappedObject, clonedProperties, stName, nIndex, obj is IFolderObject);
			}
			// This holds because CollectObjectsToDelete always adds the starting node, even when
			// it has no children.
			Debug.Assert(_entries.Length > 0);
		}
	
        #endregion
        
        #region IUndoableAction implementation
        //---------------------------------
	
        public override string Description
		{
			get
			{
				Debug.Assert(_entries.Length > 0);
				string format = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RemoveObjectAction");
				// The last entry is the node the action was built for, so the description shows
				// that node's name and not a child's.
				return string.Format(format, _entries[_entries.Length - 1].Name);
			}
		}
	
        protected override object DoUndo()
		{
			Debug.Assert(_entries.Length > 0);
			// Going backwards re-adds the root first, then its descendants; for the list D, C, B,
			// A the order is A, B, C, D. An entry whose object still exists is skipped, so it is
			// not added a second time.
			for (int i = _entries.Length - 1; i >= 0; --i)
			{
				if (!_objectMgr.ExistsObject(_nProjectHandle, _entries[i].ObjectGuid))
				{
					Guid addObjectGuid;
					IObject resultingObject;
					_objectMgr.DoAddObject(
						_nProjectHandle,
						_entries[i].ParentInfo, 

						_entries[i].ObjectGuid,
						_entries[i].Object.GetObject(),
						_entries[i].Name,
						_entries[i].Index,
						true,
						_entries[i].Properties,
						null, 
						out addObjectGuid, 
						out resultingObject);
				}
			}
			// Undo returns the restored root's GUID, while Redo returns the GUID of the root's
			// parent.
			return _entries[_entries.Length - 1].ObjectGuid;
		}
	
        protected override object DoRedo()
		{
			Debug.Assert(_entries.Length > 0);
            int nProjectHandle = _nProjectHandle;
            Guid folderObjectGuid = _entries[_entries.Length - 1].ObjectGuid;
            IMetaObjectStub folderObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, folderObjectGuid);
            Debug.Assert(folderObject != null);
            // Children can be flagged as dependent only when the root object is a folder.
            bool isParentFolder = typeof(IFolderObject).IsAssignableFrom(folderObject.ObjectType);
            for (int i = 0; i < _entries.Length - 1; ++i)
			{
                bool isDependent = false;
                if(isParentFolder == true)
                {
                    // In this structured view, a child counts as dependent when its folder parent
                    // is the root object itself.
                    if (_entries[i].ParentInfo != null && _entries[i].ParentInfo.GetFolderObjectGuid(this._structuredViewGuid) == folderObjectGuid)
                    {
                        isDependent = true;
                    }
                }
                // This is the first removal pass over all children. The root is handled separately
                // afterwards, always with the dependent flag set.
                _objectMgr.DoRemoveObject(nProjectHandle, folderObjectGuid, _nProjectHandle, _entries[i].ObjectGuid, isDependent, true);
			}
			_objectMgr.DoRemoveObject(nProjectHandle, folderObjectGuid, _nProjectHandle, _entries[_entries.Length - 1].ObjectGuid, true, true);

            // Every entry's GUID, including the root's, is put into a dictionary with null values.
            // The dictionary is registered with the ObjectManager before the second removal pass.
            LDictionary<Guid, object> dependentObjects = new LDictionary<Guid, object>();
            foreach (RemoveObjectActionEntry entry in _entries)
            {
                dependentObjects[entry.ObjectGuid] = null;
            }
            _objectMgr.SetObjectsToBeDeleted(dependentObjects);
            try
            {
                for (int i = 0; i < _entries.Length - 1; ++i)
                {
                    // The second pass repeats the removals in the same order, children first, but
                    // with the last argument false.
                    _objectMgr.DoRemoveObject(nProjectHandle, folderObjectGuid, _nProjectHandle, _entries[i].ObjectGuid, false, false);
                }
                _objectMgr.DoRemoveObject(nProjectHandle, folderObjectGuid, _nProjectHandle, _entries[_entries.Length - 1].ObjectGuid, true, false);
                // This returns the GUID from the root's parent info, meaning the object the
                // removed subtree hung under.
                return _entries[_entries.Length - 1].ParentInfo.ObjectGuid;
            }
            finally
            {
                // The registration is cleared even when a removal throws, so the set does not
                // carry over into later operations.
                _objectMgr.SetObjectsToBeDeleted(null);
            }

		}
	
        protected override bool DoMerge(IUndoableAction action)
		{
			return false;
		}
    
        private void CollectObjectsToDelete(ISVNode node, LList<Guid> listToFill)
        {
            Debug.Assert(node != null);
            Debug.Assert(listToFill != null);

            // Children are visited from the highest sorted index down, and the node is added after
            // them. For a node A with sorted children B and C, where C has child D, the list
            // becomes D, C, B, A.
            SortedSVNodeListAdapter sortedNodes = new SortedSVNodeListAdapter(node.Children);
            for (int nIdx = sortedNodes.Count - 1; nIdx >= 0; --nIdx)
            {
                CollectObjectsToDelete(sortedNodes[nIdx], listToFill);
            }
            listToFill.Add(node.ObjectGuid);
        }
	
        protected override IEnumerable<SwappedObject> GetSwappedObjects()
		{
			// After Dispose, _entries is null, so nothing is yielded.
			if (_entries != null)
				foreach (RemoveObjectActionEntry entry in _entries)
					foreach (SwappedObject obj in entry.GetSwappedObjects())
						yield return obj;
		}
	
        public override void Dispose()
		{
			if (_entries != null)
			{
				foreach (RemoveObjectActionEntry entry in _entries)
				{
					// Disposing an entry releases only its swapped object; GUID, name, index and
					// properties stay in the entry.
					entry.Dispose();
				}
				_entries = null;
			}
		}
        
        #endregion
    
        #region data
        //----

		private ObjectManager _objectMgr;
        private int _nProjectHandle;
		private RemoveObjectActionEntry[] _entries;
        private Guid _structuredViewGuid;

        #endregion
    }

    /// <summary>
    /// Holds everything DoAddObject needs to re-create one removed object: GUID, parent info,
    /// swapped object content, properties, name and index.
    /// </summary>
    internal class RemoveObjectActionEntry
	{
	    #region create meta info
	    //---------------------

        public RemoveObjectActionEntry(Guid objectGuid, ParentInfo parentInfo, SwappedObject obj, IObjectProperty[] properties, string stName, int nIndex, bool isFolder)
        {
            if(parentInfo == null)
                throw new ArgumentNullException("parentInfo");

            _objectGuid = objectGuid;
            _parentInfo = parentInfo;
            _object = obj;
            _properties = properties;
            _stName = stName;
            _nIndex = nIndex;
            _isFolder = isFolder;
        }
	
        #endregion

        #region properties Exported
        //-------------------------

        public Guid ObjectGuid
        {
            get
            {
                return _objectGuid;
            }
        }

        /// <summary>
        /// Gets the info to handle the relation between parent object and object.
        /// </summary>
        public ParentInfo ParentInfo
        {
    	    get
            {
                return _parentInfo;
            }
        }
        
        public SwappedObject Object
        {
            get
            {
                return _object;
            }
        }
        
        public IObjectProperty[] Properties
        {
            get
            {
                return _properties;
            }
        }
        
        public string Name
        {
            get
            {
                return _stName;
            }
        }
        
        public int Index
        {
            get
            {
                return _nIndex;
            }
        }
        
        public bool IsFolder
        {
            get
            {
                return _isFolder;
            }
        }

        #endregion
  	
        #region methods Exported
        //----------------------
		
		internal IEnumerable<SwappedObject> GetSwappedObjects()
		{
			// An entry has at most one swapped object, and none once it has been disposed.
			if (_object != null)
				yield return _object;
		}
		
        internal void Dispose()
        {
			if (_object != null)
			{
				_object.Dispose();
				_object = null;
			}
        }
        
        #endregion
    
        #region data
        //----
        private Guid _objectGuid;
        private ParentInfo _parentInfo;
        private SwappedObject _object;
        private IObjectProperty[] _properties;
        private string _stName;
        private int _nIndex;
        private bool _isFolder;
        #endregion
    }
    
/// <summary xml:lang="en">
/// An entry for a remove object action. In contrast to <see cref="RemoveObjectActionEntry"/>
/// this entry does not save an information needed to recover the object (i.e. index, property, object).</summary>
	internal class FastRemoveObjectActionEntry
	{
	    #region create meta info
	    //---------------------

        public FastRemoveObjectActionEntry(Guid objectGuid, ParentInfo parentInfo, string name)
        {
            if(parentInfo == null)
                throw new ArgumentNullException("parentInfo");

            ObjectGuid = objectGuid;
            ParentInfo = parentInfo;
            Name = name;
        }
        #endregion
    
        #region properties Exported
        //-------------------------

        /// <summary>
        /// Gets the GUID of the object removed by this action entry
        /// </summary>
        public Guid ObjectGuid { get; private set; }

        /// <summary>
        /// Gets the info to handle the relation between parent object and object.
        /// </summary>
        public ParentInfo ParentInfo { get; private set; }

        /// <summary>
        /// Gets the name of the removed object.
        /// </summary>
        public string Name { get; private set; }

        #endregion
    }
}
