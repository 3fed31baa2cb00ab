#region usings (used by StyleCop.CSharpFile.PlaceUsingsOutside)
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectManager;
using PELTELOR.ElreVia.Utilities;
#endregion

namespace PELTELOR.ElreVia.ObjectManager
{
    /// <summary>
    /// Class for deleting (removing) objects without storing the actual object.
    /// </summary>
    internal class FastRemoveObjectAction : IUndoableAction
    {
        /// <summary>
        /// Stores only guids, parent info and names, with no object copies. Undo therefore does
        /// nothing, and this action cannot bring the objects back.
        /// </summary>
        private ObjectManager _objectMgr;
        private int _projectHandle;
        private FastRemoveObjectActionEntry[] _entries;
        private bool _checkParentRelationships;

        /// <summary>
        /// Initializes a new instance of the <see cref="FastRemoveObjectAction"/> class.
        /// </summary>
        public FastRemoveObjectAction(ObjectManager objectMgr, int projectHandle, Guid objectGuid, bool checkParentRelationships)
        {
            if (objectMgr == null)
            {
                throw new ArgumentNullException("objectMgr");
            }

            _objectMgr = objectMgr;
            _projectHandle = projectHandle;
            _checkParentRelationships = checkParentRelationships;

            LList<Guid> llToDelete = new LList<Guid>();
            this.CollectObjectsToDelete(_projectHandle, objectGuid, llToDelete);

            _entries = new FastRemoveObjectActionEntry[llToDelete.Count];
            for (int i = 0; i < llToDelete.Count; i++)
            {
                // Reads only the stub. No object is loaded or cloned.
                IMetaObjectStub subObject = objectMgr.GetMetaObjectStub(_projectHandle, llToDelete[i]);
                Debug.Assert(subObject != null);

                ParentInfo parentInfo = objectMgr.CreateParentInfo(_projectHandle, llToDelete[i]);
                string stName = subObject.Name;

                _entries[i] = new FastRemoveObjectActionEntry(llToDelete[i], parentInfo, stName);
            }

            Debug.Assert(_entries.Length > 0);
        }

        #region IUndoableAction Members

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                Debug.Assert(_entries.Length > 0);
                return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RemoveObjectAction"), _entries[_entries.Length - 1].Name);
            }
        }

        /// <summary>
        /// Undo the action.
        /// </summary>
        /// <returns>Returns <see langword="null"/>.</returns>
        public object Undo()
        {
            // Nothing was kept, so nothing is re-added.
            return null;
        }

        /// <summary>
        /// Redo the action.
        /// </summary>
        /// <returns>Returns the guid of the parent object.</returns>
        public object Redo()
        {
            Debug.Assert(_entries.Length > 0);

            int nProjectHandle = _projectHandle;
            // Despite its name, this holds the removed root (the last entry). It is passed as the
            // removal root for every call.
            Guid nOldParentGuid = _entries[_entries.Length - 1].ObjectGuid;

            // Every entry except the root is notified without the parent-relationship check. Only
            // the root, handled next, gets _checkParentRelationships.
            for (int i = 0; i < _entries.Length - 1; i++)
            {
                _objectMgr.DoRemoveObject(nProjectHandle, nOldParentGuid, _projectHandle, _entries[i].ObjectGuid, false, true);
            }

            // The root is notified last, after all its descendants.
            _objectMgr.DoRemoveObject(nProjectHandle, nOldParentGuid, _projectHandle, _entries[_entries.Length - 1].ObjectGuid, _checkParentRelationships, true);

            // second pass: really remove the objects
            for (int i = 0; i < _entries.Length - 1; i++)
            {
                // Actual removal follows the same order: descendants first, root last with the
                // check flag.
                _objectMgr.DoRemoveObject(nProjectHandle, nOldParentGuid, _projectHandle, _entries[i].ObjectGuid, false, false);
            }

            _objectMgr.DoRemoveObject(nProjectHandle, nOldParentGuid, _projectHandle, _entries[_entries.Length - 1].ObjectGuid, _checkParentRelationships, false);

            // return parent object of first object
            return _entries[_entries.Length - 1].ParentInfo.ObjectGuid;
        }

        /// <summary>
        /// Merges the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>Returns always <see langword="false"/>.</returns>
        public bool Merge(IUndoableAction action)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Collects the objects to delete.
        /// </summary>
        /// <param name="nProjectHandle">The handle of the project with the object.</param>
        /// <param name="objectGuid">The object GUID.</param>
        /// <param name="listToFill">The list to fill with the object guids.</param>
        private void CollectObjectsToDelete(int nProjectHandle, Guid objectGuid, LList<Guid> listToFill)
        {
            Debug.Assert(listToFill != null);

            IMetaObjectStub stub = _objectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            Debug.Assert(stub != null);
            // Children are taken from the stub here, not from the project-structure node.
            Guid[] aSubGuids = stub.SubObjectGuids;
            Debug.Assert(aSubGuids != null);
            Array.Sort(aSubGuids, new IndexComparerForObjectGuids(_objectMgr, _projectHandle, true));
            foreach (Guid gSub in aSubGuids)
            {
                this.CollectObjectsToDelete(nProjectHandle, gSub, listToFill);
            }

            // The parent is added after its children, so the root ends up as the last entry.
            listToFill.Add(objectGuid);
        }
    }
}
