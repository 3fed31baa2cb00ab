using System;

using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FdtIntegration;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectCommands
{
    /// <summary>
    /// Model the data displayed in the treetable.
    /// </summary>
    internal class ImportObjectsModel : AbstractImportObjectsModel
    {
        internal ImportObjectsModel(int projectHandle, IPSObjectStreamEntry[] entries) : base(projectHandle, entries, true)
        {
        }

        /// <summary>
        /// Removes all rows and fills all rows that may be inserted under the supplied parent obejct.
        /// </summary>
        internal void Refill(IPSNode[] selectedPSNodes, out string stMissingDeviceDescription)
        {
            // Rows are cleared before the early return, so a null or multiple selection leaves an
            // empty tree instead of the rows of the previous selection.
            UnderlyingModel.ClearRootNodes();

            // Only zero or one selected node is handled. An empty array continues with a null
            // parent.
            if (selectedPSNodes == null || selectedPSNodes.Length > 1)
            {
                stMissingDeviceDescription = null;
                return;
            }

            IPSNode psnode = selectedPSNodes.Length > 0 ? selectedPSNodes[0] : null;
            // Folders are skipped upwards so acceptance is checked against the nearest non-folder
            // ancestor. If only folders lie above, the parent becomes null.
            while (psnode != null && psnode.IsFolder)
                psnode = psnode.ParentNode;

            IMetaObject objectAccessorToParent = (psnode != null) ? SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, psnode.ObjectGuid) : null;

            InsertInsertableEntries(objectAccessorToParent, out stMissingDeviceDescription);

            Sort(null, true, AbstractImportObjectsModel.Comparer.Singleton);
        }

        /// <summary>
        /// Returns a collection of all IPSObjectStreamEntry that are checked.
        /// </summary>
        internal ICollection<IPSObjectStreamEntry> GetCheckedEntries()
        {
            // Keys are compared by object GUID, so an entry reached twice is returned once. Only
            // the keys matter; every value is null.
            LDictionary<IPSObjectStreamEntry, object> entries = new LDictionary<IPSObjectStreamEntry, object>(PSObjectStreamEntryComparer.Singleton);

            CollectCheckedEntries(entries, UnderlyingModel.Sentinel);

            return entries.Keys;
        }

        /// <summary>
        /// Returns all ImportObjectNodes of the treetable that are checked.
        /// </summary>
        private void CollectCheckedEntries(IDictionary<IPSObjectStreamEntry, object> dict, ITreeTableNode node)
        {
            // Every branch is walked whether it is checked or not, and each checked row adds its
            // own entry.
            for (int i = 0; i < node.ChildCount; i++)
            {
                ImportObjectNode ion = node.GetChild(i) as ImportObjectNode;
                if (ion != null && ion.Checked)
                {
                    dict[ion.Entry] = null;
                }

                CollectCheckedEntries(dict, ion);
            }
        }

        /// <summary>
        /// Determines wether the object describes by the supplied metaobject accepts the supplied object for insert as a child.
        /// </summary>
        private void InsertInsertableEntries(IMetaObject selectedMetaObject, out string stMissingDeviceDescription)
        {
            stMissingDeviceDescription = null;
            if (selectedMetaObject != null && selectedMetaObject.Object != null)
            {
            }

            LList<ImportObjectNode> normalChildren = new LList<ImportObjectNode>();

            if (Entries != null)
            {
                foreach (IPSObjectStreamEntry entry in Entries)
                {
                    // If the acceptance check or the subtree construction throws for an entry,
                    // that entry is left out and the remaining entries are still processed.
                    try
                    {
                        bool insert = false;
                        // Only root entries become top-level rows. All other entries appear only
                        // as descendants built through GetChildEntries.
                        if (entry.IsRoot)
                        {
                            string missingDeviceDescription;
                            if (AcceptsParentObject(entry, selectedMetaObject, out missingDeviceDescription))
                            {
                                insert = true;
                            }
                            else if (entry.Object is IFolderObject)
                            {
                                insert = true;
                            }

                            // Only a non-null description overwrites the result, so the one
                            // reported belongs to the last root entry whose device description is
                            // missing.
                            if (missingDeviceDescription != null)
                            {
                                stMissingDeviceDescription = missingDeviceDescription;
                            }
                        }

                        if (insert)
                        {
                            normalChildren.Add(new ImportObjectNode(selectedMetaObject, entry, this));
                        }
                    }
                    catch
                    {
                    }
                }

                // Hide empty folders
                for (int n = normalChildren.Count - 1; n >= 0; --n)
                {
                    // Walking backwards keeps the remaining indices valid while RemoveAt shifts
                    // later items.
                    if (normalChildren[n].PurgeEmptyFolders())
                    {
                        normalChildren.RemoveAt(n);
                    }
                }

                foreach (ImportObjectNode ion in normalChildren)
                {
                    UnderlyingModel.AddRootNode(ion);
                }
            }
        }

        /// <summary>
        /// Returns all entries that are children of the supplied entry.
        /// Depending on the passed metaobject the result depends. It is fitered human intuitional.
        /// Only one tree-level of folders is considered. 
        /// </summary>
        internal override IEnumerable<IPSObjectStreamEntry> GetChildEntries(ImportObjectNode node, IMetaObject selectedMetaObject)
        {
            // Children of a non-folder entry are always listed. Under a folder, every child is
            // listed once some row above it is a non-folder. Otherwise only accepted entries and
            // folders are listed. Example: a root folder F holding device D and folder G lists D
            // only if D accepts the selected parent, and always lists G.
            foreach (IPSObjectStreamEntry childEntry in GetAllChildEntries(node.Entry))
            {
                bool bAdd = false;

                if (!(node.Entry.Object is IFolderObject))
                {
                    // always insert children of other objects
                    bAdd = true;
                }
                else
                {
                    // Check if already there is a non-folder object up in the hierarchy
                    bool bParentItemFound = false;
                    // Only the rows above are inspected. The node itself is known to be a folder
                    // here.
                    for (ImportObjectNode iterator = node.Parent as ImportObjectNode; iterator != null; iterator = iterator.Parent as ImportObjectNode)
                    {
                        if (!(iterator.Entry.Object is IFolderObject))
                        {
                            bParentItemFound = true;
                            break;
                        }
                    }

                    // Add on higher level as well as folder objects inside folders.
                    // Do not insert foreign folder objects for folders.
                    if (bParentItemFound)
                    {
                        bAdd = true;
                    }
                    else
                    {
                        string bdummy;
                        if (AcceptsParentObject(childEntry, selectedMetaObject, out bdummy))
                        {
                            bAdd = true;
                        }
                        else if (childEntry.Object is IFolderObject)
                        {
                            bAdd = true;
                        }
                    }
                }

                if (bAdd)
                {
                    yield return childEntry;
                }
            }
        }

        /// <summary>
        /// GUID of the local devices node.
        /// Under this node, device an connector objects may be inserted.
        /// </summary>
        private static readonly Guid GUID_SVDEVICES = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        /// <summary>
        /// GUID of the MNI Object "Module instances".
        /// This node acts as an hosting node - below this node device objects may be inserted.
        /// </summary>
        private static readonly Guid GUID_MODULENAVIGATORFACTORY = new Guid("{1B602951-1910-457d-B59E-5453FF202F68}");

        /// <summary>
        /// Gets all children object guids of the supplied object.
        /// </summary>
        private IEnumerable<Guid> GetSubObjectGuids(Guid objectGuid)
        {
            // Guid.Empty stands for the project level. In that case the objects without a parent
            // are returned.
            if (objectGuid != Guid.Empty)
            {
                IMetaObjectStub objectInstance = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, objectGuid);
                Guid[] objectChilds = objectInstance.SubObjectGuids;
                foreach (Guid childGuid in objectChilds)
                {
                    yield return childGuid;
                }
            }
            else
            {
                // all root objects of the project
                foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(ProjectHandle))
                {
                    IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, guid);
                    if (mo.ParentObjectGuid == Guid.Empty)
                    {
                        yield return guid;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the selectedObject accepts the objectToInsert as a childnode 
        /// either normally or directly at its SlotDevice node.
        /// </summary>
        private static bool MatchDevice(IDeviceObject objectToInsert, IDeviceObject selectedObject, out string stMissingDeviceDescription)
        {
            if (selectedObject == null || selectedObject.MetaObject == null || selectedObject.MetaObject.SubObjectGuids == null)
            {
                stMissingDeviceDescription = null;
                return false;
            }

            int subCount = selectedObject.MetaObject.SubObjectGuids.Length;
            string[] filter = selectedObject.GetPossibleInterfacesForInsert(subCount);
            return MatchFilter(objectToInsert, filter, out stMissingDeviceDescription);
        }

        /// <summary>
        /// Returns true if the connector object accepts the objectToInsert as a childnode.
        /// </summary>
        private static bool MatchConnector(IDeviceObject objectToInsert, IConnector selectedObject, out string stMissingDeviceDescription)
        {
            if (selectedObject == null)
            {
                stMissingDeviceDescription = null;
                return false;
            }

            // A connector accepts exactly its own interface.
            string[] filter = { selectedObject.Interface };
            return MatchFilter(objectToInsert, filter, out stMissingDeviceDescription);
        }

        private static bool MatchFilter(IDeviceObject objectToInsert, string[] filter, out string stMissingDeviceDescription)
        {
            // Only the first registered catalogue type is used. If none is registered, the result
            // is false and no description is reported.
            Guid[] ids = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(IDeviceCatalogue).FullName, (VersionConstraint)null);

            if (ids != null && ids.Length > 0)
            {
                IDeviceCatalogue dc = (IDeviceCatalogue)ComponentManager.Singleton.CreateInstance(ids[0]);
                IDeviceCatalogueFilter dcf = dc.CreateChildConnectorFilter(filter);

                // The repository is looked up once and kept in a static field for all later calls.
                if (s_deviceRepository == null)
                {
                    s_deviceRepository = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
                }

                IDeviceDescription device = s_deviceRepository.GetDevice(objectToInsert.DeviceIdentification);
                if (device != null)
                {
                    stMissingDeviceDescription = null;
                    return dcf.Match(device);
                }
                else
                {
                    stMissingDeviceDescription = string.Format("{0} [{1}]", objectToInsert.DeviceInfo.Name, objectToInsert.DeviceIdentification.Version);
                    return false;
                }
            }
            stMissingDeviceDescription = null;
            return false;
        }

        /// <summary>
        /// Determines whether the object of the entry may be inserted under the selected object (null:
        /// at the project level). A device goes below the module instances node, below a device or
        /// connector whose interfaces take it, or below a connector child of the selected device; if its
        /// device description is not installed, stMissingDeviceDescription names it. Any other object
        /// must accept the parent (at the project level: the top level) and the parent must accept it.
        /// </summary>
        private bool AcceptsParentObject(IPSObjectStreamEntry entry, IMetaObject selectedMetaObject, out string stMissingDeviceDescription)
        {
            stMissingDeviceDescription = null;
            IObject obj = entry.Object;
            if (obj == null)
                return false;
            IObject parentObject = selectedMetaObject != null ? selectedMetaObject.Object : null;

            IDeviceObject device = obj as IDeviceObject;
            if (device != null && parentObject != null)
            {
                if (TypeGuidAttribute.FromObject(parentObject) != null
                    && TypeGuidAttribute.FromObject(parentObject).Guid == GUID_MODULENAVIGATORFACTORY)
                    return true;

                string stMissing;
                if (parentObject is IDeviceObject)
                {
                    if (MatchDevice(device, (IDeviceObject)parentObject, out stMissing))
                        return true;
                    if (stMissing != null)
                        stMissingDeviceDescription = stMissing;

                    // directly at a connector (slot) below the selected device
                    foreach (Guid childGuid in GetSubObjectGuids(selectedMetaObject.ObjectGuid))
                    {
                        IMetaObject child = SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, childGuid);
                        if (child != null && child.Object is IConnector
                            && MatchConnector(device, (IConnector)child.Object, out stMissing))
                        {
                            stMissingDeviceDescription = null;
                            return true;
                        }
                    }
                    return false;
                }
                if (parentObject is IConnector)
                {
                    bool bMatch = MatchConnector(device, (IConnector)parentObject, out stMissing);
                    stMissingDeviceDescription = stMissing;
                    return bMatch;
                }
            }

            IObjectRelationshipChecker checker = SystemInstances.ObjectMgr is IObjectManager13
                ? ((IObjectManager13)SystemInstances.ObjectMgr).ObjectRelationshipChecker
                : null;
            bool bAccepted = checker != null
                ? checker.AcceptsParentObject(ProjectHandle, obj, parentObject)
                : obj.AcceptsParentObject(parentObject);
            if (bAccepted && parentObject != null)
            {
                Type[] embeddedTypes = entry.MetaObject != null ? entry.MetaObject.EmbeddedObjectTypes : null;
                bAccepted = checker != null
                    ? checker.AcceptsChildObject(ProjectHandle, parentObject, obj.GetType(), embeddedTypes)
                    : parentObject.AcceptsChildObject(obj.GetType());
            }
            return bAccepted;
        }

        private static IDeviceRepository s_deviceRepository;
    }
}
