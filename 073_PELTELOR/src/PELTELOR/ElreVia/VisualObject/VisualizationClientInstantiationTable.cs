/*
 * Builds, once at construction, a lookup from (project handle, client object GUID) to the
 * visualizations that client should instantiate. For every client reference reported as currently
 * available, it merges each available visualization's explicit per-client setting with the
 * visualization's default. The resulting list is shared under each of the reference's client GUIDs
 * that exists in the project. Both queries read only from this precomputed dictionary and throw
 * for unknown keys. VisualizationInstantiation at the end wraps a visualization manager stub and
 * produces both the available objects and this table on demand.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.VisualObject.Instantiation;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Only for optimization here! could be replaced by the implementation information
    /// delivered in a corresponding call like GetAvailableInstantiationInformation()
    /// maybe ineffective with duplicates, blows up the instantiation information
    /// by avoiding negative information (disabled), since only positive activations
    /// are stored.
    /// </summary>
    public class VisualizationClientInstantiationTable
        : IVisualizationClientInstantiationInformation2
    {
        
        //some provision for optimization here, 
        //instead of the dictionary for instance
        //a sorted list might be better
        private Dictionary<ProjectObjectKey, ClientRelatedInfo> _dictClient2Visus
            = new Dictionary<ProjectObjectKey, ClientRelatedInfo>();
        /// <summary>
        /// Resolves a visualization's library display name to a project handle; entries whose
        /// library cannot be resolved are left out of every client's list.
        /// </summary>
        private LibraryIdProjectHandleTable _libTable = new LibraryIdProjectHandleTable();

        /// <summary>
        /// availableObjects must not be null; explicitInformation may be null, in which case every
        /// client uses only default behaviour.
        /// </summary>
        internal VisualizationClientInstantiationTable(int nProjectHandle, IVisualizationInstantiationAvailableObjects availableObjects, IVisualizationClientInstantiationStorage explicitInformation)
        {
            if (availableObjects == null)
            {
                throw new ArgumentNullException("availableObjects");
            }

            foreach (IVisualizationClientsReference clientsRef in availableObjects.CurrentlyAvailableClients)
            {
                FillVisualizationsByClient(nProjectHandle, clientsRef, availableObjects, explicitInformation);
            }
        }

        #region Visualization interface
        /// <summary>
        /// Returns a read-only view of the list that was built at construction, shared by every
        /// client GUID of the same reference.
        /// </summary>
        public System.Collections.Generic.ICollection<IVisualObjectId> GetActiveVisualizationsForClient(int nProjectHandle, Guid gdVisualizationClient)
        {
            ClientRelatedInfo ci;
            if (_dictClient2Visus.TryGetValue(new ProjectObjectKey(nProjectHandle, gdVisualizationClient), out ci))
            {
                return ci.Visus;
            }
            else
            {
                // An unknown pair throws instead of returning an empty collection. This includes a
                // client GUID that did not exist in the project when the table was built.
                throw new ArgumentException("Invalid Visualization client identification passed");
            }
        }

        /// <summary>
        /// Answers from the flag accumulated while entries were added, so no visual object is read
        /// here.
        /// </summary>
        public bool StandardInputDialogsReferenced(int nProjectHandle, Guid gdVisualizationClient)
        {
            ClientRelatedInfo ci;
            if (_dictClient2Visus.TryGetValue(new ProjectObjectKey(nProjectHandle, gdVisualizationClient), out ci))
            {
                return ci.AnyVisuReferencesStdInputDialogs;
            }
            else
            {
                throw new ArgumentException("Invalid Visualization client identification passed");
            }
        }

        #endregion
        #region Private helpers
        /// <summary>
        /// One ClientRelatedInfo is computed per reference, and the same instance is stored under
        /// each of its GUIDs. If two references share a GUID, the one processed later overwrites
        /// the earlier mapping.
        /// </summary>
        private void FillVisualizationsByClient(int nProjectHandle, IVisualizationClientsReference client, IVisualizationInstantiationAvailableObjects availableObjects, IVisualizationClientInstantiationStorage explicitInformation)
        {
            System.Diagnostics.Debug.Assert(client != null);
            System.Diagnostics.Debug.Assert(availableObjects != null);

            ClientRelatedInfo ci = GetVisualizationsForClient(client, availableObjects.AvailableEntries, explicitInformation);

            foreach (Guid gdClient in client.ClientObjectGuids)
            {
                //yes do even insert, if no download project is activated
                if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdClient))
                {
                    // The check is made against the project handle passed to the table's
                    // constructor, so only GUIDs of objects existing there become keys.
                    _dictClient2Visus[new ProjectObjectKey(nProjectHandle, gdClient)] = ci;
                }
            }
        }

        /// <summary>
        /// Decides per available visualization: explicit DoNotInstantiate excludes it, and explicit
        /// Instantiate includes it. Unspecified, or no explicit entry, falls back to the default.
        /// For example, if the storage holds an entry for a visualization with Unspecified for this
        /// client, and the client was in the visualization's activeByDefault list, the default
        /// yields Instantiate and the visualization is added.
        /// </summary>
        private ClientRelatedInfo GetVisualizationsForClient(IVisualizationClientsReference client, ICollection<IVisualizationClientInstantiationAvailableEntry> availableVisus, IVisualizationClientInstantiationStorage explicitInformation)
        {
            ClientRelatedInfo cri = new ClientRelatedInfo();
            
            // When the storage is null or asks for defaults for this client, the explicit lookup
            // below is skipped entirely.
            bool useDefaultBehaviour = explicitInformation == null || explicitInformation.UseDefaultBehaviourForClient(client);
       
            foreach (IVisualizationClientInstantiationAvailableEntry availVisu in availableVisus)
            {
                int prjHandle;
                if (_libTable.TryGetHandle(availVisu.Visualization.LibraryDisplayName, out prjHandle))
                {
                    // Starts each visualization from the client-wide choice and may switch to
                    // default only for this visualization.
                    bool usedefault = useDefaultBehaviour;

                    if (!useDefaultBehaviour)
                    {
                        System.Diagnostics.Debug.Assert(explicitInformation != null);
                        IVisualizationClientInstantiationExplicitEntry entry;
                        if (explicitInformation.TryGetEntry(availVisu.Visualization, out entry))
                        {
                            // Unspecified is what GetBehaviourForClient yields when no behaviour
                            // was stored for this client on the entry.
                            VisualizationClientInstantiationBehaviour behaviourExplicit = entry.GetBehaviourForClient(client);
                            switch (behaviourExplicit)
                            {
                                case VisualizationClientInstantiationBehaviour.DoNotInstantiate:
                                    continue; //to outer loop, do not take into account, always overrides default behaviour

                                case VisualizationClientInstantiationBehaviour.Instantiate:
                                    cri.Add(prjHandle, availVisu);
                                    continue; //overrides default behaviour

                                case VisualizationClientInstantiationBehaviour.Unspecified:
                                    usedefault = true;
                                    break;
                            }

                        }
                        else
                        {
                            // A visualization without an explicit entry falls back to its default
                            // behaviour.
                            usedefault = true;
                        }
                    }

                    // Reached with usedefault true on the default path and after Unspecified or a
                    // missing entry; both explicit cases have already continued the loop.
                    if (usedefault && availVisu.GetDefaultBehaviourForClient(client) == VisualizationClientInstantiationBehaviour.Instantiate)
                    {
                        cri.Add(prjHandle, availVisu);
                    }
                }
                else
                {
                    // In release builds this case adds nothing and continues silently.
                    System.Diagnostics.Debug.Fail("Visualization from non opened project referenced");
                }
            }

            return cri;
        }

        #endregion

        /// <summary>
        /// Per-client result: the ids of the visualizations to instantiate, plus whether any of
        /// them references standard input dialogs.
        /// </summary>
        private class ClientRelatedInfo
        {
            internal void Add(int projectHandle, IVisualizationClientInstantiationAvailableEntry visuEntry)
            {
                System.Diagnostics.Debug.Assert(visuEntry != null, "visuEntry != null");
                // Each call appends an id; the same visualization added twice appears twice.
                _visus.Add(new VisuObjectId(projectHandle, visuEntry.Visualization.ObjectGuid));
                IVisualizationClientInstantiationAvailableEntry2 availEntry2 = visuEntry as IVisualizationClientInstantiationAvailableEntry2;
                // Once the flag is true, the short-circuit stops reading
                // ReferencesStandardInputDialogs on later entries, so their lazy scan is not
                // triggered. Entries not implementing the second interface count as false.
                if (!_anyVisuReferencesStdInputDialogs && availEntry2 != null && availEntry2.ReferencesStandardInputDialogs)
                {
                    _anyVisuReferencesStdInputDialogs = true;
                }
            }

            internal bool AnyVisuReferencesStdInputDialogs
            {
                get
                {
                    return _anyVisuReferencesStdInputDialogs;
                }
            }

            internal ICollection<IVisualObjectId> Visus
            {
                get
                {
                    // AsReadOnly wraps the list rather than copying it, so callers see the
                    // contents as they were after construction finished.
                    return _visus.AsReadOnly();
                }
            }
            private bool _anyVisuReferencesStdInputDialogs;
            //only filled with Instantiate
            private List<IVisualObjectId> _visus = new List<IVisualObjectId>();

            /// <summary>
            /// Immutable pair of project handle and visualization GUID handed out to callers.
            /// </summary>
            private class VisuObjectId : IVisualObjectId
            {
                public VisuObjectId(int projectHandle, Guid gdVisu)
                {
                    this._nProjectHandle = projectHandle;
                    this._gdVisu = gdVisu;
                }
                public int ProjectHandle
                {
                    get
                    {
                        return _nProjectHandle;
                    }
                }

                public Guid VisualObject
                {
                    get
                    {
                        return _gdVisu;
                    }
                }

                private int _nProjectHandle;
                private Guid _gdVisu;
            }
        }
    }
    /// <summary>
    /// Object that is available in each project containing visualizations
    /// it's just a facility to avoid extra signatures that can already 
    /// be represented by 'VisualizationInstantiationEntry' in VisuManager
    /// in technical other implementation factory is required
    /// no action needed
    /// </summary>
    [TypeGuid("{7AE54BE6-CD78-4286-9CBD-383353F06682}")]
    public class VisualizationInstantiation 
        : IVisualizationClientInstantiation
    {
        /// <summary>
        /// Null until Initialize succeeds; both query methods throw InvalidOperationException while
        /// it is null.
        /// </summary>
        private IMetaObjectStub _mosVisuManager;
        #region Constructors
        public VisualizationInstantiation()
        {
        }

        public VisualizationInstantiation(int nProjectHandle, Guid gdVisualManager)
        {
            Initialize(nProjectHandle, gdVisualManager);
        }
 
 
        /// <summary>
        /// Throws ArgumentException when the object found for the handle and GUID is not a
        /// visualization manager type.
        /// </summary>
        public void Initialize(int nProjectHandle, Guid gdVisualManager)
        {
            _mosVisuManager = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdVisualManager);
            if (!(typeof(IVisualManagerObject).IsAssignableFrom(_mosVisuManager.ObjectType)))
            {
                throw new ArgumentException("Arguments do not point to a visualization manager", "nProjectHandle, gdVisualManager");
            }
        }
        #endregion
        #region IVisualizationClientInstantiation Members
        public IVisualizationInstantiationAvailableObjects GetCurrentlyAvailableObjects()
        {
            if (_mosVisuManager == null)
            {
                throw new System.InvalidOperationException("Instance of VisualizationInstantiation is not yet initialized");
            }
            // A new object is created on every call, so it reflects the manager's state at that
            // moment.
            return new VisualizationInstantiationAvailableInformation(this._mosVisuManager);
        }

        public IVisualizationClientInstantiationInformation GetInstantiationInformation(IVisualizationClientInstantiationStorage explictlyConfiguredInformation)
        {
            if (_mosVisuManager == null)
            {
                throw new System.InvalidOperationException("Instance of VisualizationInstantiation is not yet initialized");
            }
            // Each call builds a fresh table from the current available objects in the manager's
            // project, so results are not cached between calls.
            return new VisualizationClientInstantiationTable(this._mosVisuManager.ProjectHandle, GetCurrentlyAvailableObjects(), explictlyConfiguredInformation);
        }
        #endregion
    }
}
