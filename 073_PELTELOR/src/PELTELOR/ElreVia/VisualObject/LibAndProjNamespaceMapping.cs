using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// optimizes access to the namespaces used for a call to an external Visu
    /// by caching some values.
    /// Needed to avoid do the lookup of the namespace of a project for every Element, 
    /// especially over network a performance gain
    /// </summary>
    class NamespaceSearchOptimizer : IDisposable
    {
        /// <summary>
        /// Constructor. Initializes the cache for the search, 
        /// </summary>
        public NamespaceSearchOptimizer()
        {
            // Every Start made here is matched by the End in Dispose under the same Optimize
            // check. The shared count stays balanced only while Optimize returns the same value
            // for the lifetime of the instance, so use this type in a using block to make Dispose
            // run even when the search throws.
            if (Optimize)
            {
                // Requires that a ProjectHandleToNamespaceMapping has already been constructed,
                // because Singleton is only assigned in its constructor.
                ProjectHandleToNamespaceMapping.Singleton.StartCachedNamespaceSearch();
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Must test the same condition as the constructor, because an End without a matching
            // Start lowers the shared count of the singleton.
            if (Optimize)
            {
                ProjectHandleToNamespaceMapping.Singleton.EndCachedNamespaceSearch();
            }
        }

        /// <summary>
        /// Returns (constant) value if the class should really do something. Base implementation always returns true, derived classes can change this
        /// </summary>
        protected virtual bool Optimize
        {
            get { return true; }
        }
    }


    /// <summary>
    /// Optimizer for compiler version ValuesD35360.
    /// Optimization only done if compiler version >= 35360 is used.
    /// </summary>
    class CompilerVersion35360NamespaceSearchOptimizer : NamespaceSearchOptimizer
    {
        /// <inheritdoc/>
        protected override bool Optimize
        {
            // Start and End only run when CompilerVersions.GE_V35_3_60 holds. Otherwise every
            // cache miss in GetProjectNamespace builds its own NamespacesSearcher.
            get { return CompilerVersions.GE_V35_3_60; }
        }
    }



    /// <summary>
    /// Implementation of ProjectHandleToNamespaceMapping
    /// </summary>
    [TypeGuid("{3B49EBA6-E53C-43d7-AD8D-10C6388382F2}")]
    [SystemInterface("PELTELOR.ElreVia.VisualObject.ProjectHandleToNamespaceMapping")]
    public class ProjectHandleToNamespaceMapping
    {
        #region ProjectHandleToNamespaceMapping Singelton

        /// <summary>
        /// the singleton
        /// </summary>
        private static ProjectHandleToNamespaceMapping s_singleton;


        /// <summary>
        /// Access to the singleton
        /// </summary>
        public static ProjectHandleToNamespaceMapping Singleton
        {
            get
            {
                return s_singleton;
            }
        }
        #endregion

        /// <summary>
        /// the cache for imperforming the searching
        /// </summary>
        private NamespaceCache _namespaceCache = new NamespaceCache();


        /// <summary>
        /// the project handle for which the cache is active
        /// </summary>
        /// <remarks>
        /// only one single Cache is used for only one project handle, because the cache itself has to be cleared and initialized in a project for every call of a method of this class
        /// </remarks>
        private int _iProjectHandleForCache = -1;



        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectHandleToNamespaceMapping()
        {
            // A second construction throws, and s_singleton is never reset in this class, so the
            // first instance stays the only one.
            if (s_singleton != null)
            {
                throw new InvalidOperationException("Only one instance of ProjectHandleToNamespaceMapping allowed");
            }
            // The singleton is assigned before the event wiring, so it can be reached even while
            // the object manager is not yet available.
            s_singleton = this;
            // Attaching waits until IObjectManager is registered. OnSystemInstanceCreated
            // unsubscribes itself once it attaches, so the object manager handlers are attached at
            // most once by this path.
            if (NeededSystemInstancesAvailable())
            {
                AttachToSystemInstances();
            }
            else
            {
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
            }
        }


        #region Cache optimization methods

            /// <summary>
            /// to optimize the NamespaceSearchers started on a cache will be filled, which will be used for the searching.
            /// </summary>
            /// <remarks>
            /// Only the one Searcher will be used for multiple calls to search for different project handles. 
            /// As soon as the User calls EndCachedNamespaceSearch all data will be forgotten
            /// </remarks>
            public void StartCachedNamespaceSearch()
            {
                // Only the outermost Start creates the searcher. Nested Start calls reuse it, so
                // its LibraryInfoCache is shared by all lookups until the matching outermost End.
                if (_cachedSearchCount == 0)
                {
                    _cachedSearcher = new NamespacesSearcher();
                }

                _cachedSearchCount++;
            }


            /// <summary>
            /// ends the cached search initialized by calling StartCachedNamespaceSearch
            /// </summary>
            public void EndCachedNamespaceSearch()
            {
                // The last End drops the searcher. A lookup outside any Start/End pair then builds
                // a new searcher and reads current library data.
                _cachedSearchCount--;
                if (_cachedSearchCount == 0)
                {
                    _cachedSearcher = null;
                }
            }


            /// <summary>
            /// Calls of StartCachedNamespaceSearch and EndCachedNamespaceSearch have to be balanced: That means that for every Start call there has to be exactly one End call
            /// </summary>
            private int _cachedSearchCount;


            /// <summary>
            /// Cache for searching the namespaces
            /// </summary>
            private NamespacesSearcher _cachedSearcher;

        #endregion

        /// <summary>
        /// Runs for every system instance created, and keeps waiting until IObjectManager is among
        /// them.
        /// </summary>
        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (NeededSystemInstancesAvailable())
            {
                AttachToSystemInstances();
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
            }
        }


        /// <summary>
        /// do all initializations needed after the system instances have been setted up.
        /// </summary>
        private void AttachToSystemInstances()
        {
            SystemInstances.ObjectMgr.ObjectRemoved += OnObjectRemoved;
            SystemInstances.ObjectMgr.ObjectAdded += OnObjectAdded;
            SystemInstances.ObjectMgr.ObjectModified += OnObjectModified;
        }



        /// <summary>
        /// A changed library manager can change the namespaces under which libraries are visible.
        /// The cached entries for its parent application are therefore dropped; the cache is keyed
        /// by application guid, not by the event's project handle.
        /// </summary>
        void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            IMetaObjectStub metaobject = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(ILibManObject).IsAssignableFrom(metaobject.ObjectType))
            {
                InvalidateByLibMan(metaobject.ParentObjectGuid);
            }
        }

        /// <summary>
        /// Invalidates the LibMan and all depending information from the cache
        /// </summary>
        /// <param name="gdLibManParent">the optional parent application objects</param>
        private void InvalidateByLibMan(Guid gdLibManParent)
        {

            // A library manager without a parent sits at the project root and can affect every
            // application, so the whole cache is cleared. Otherwise only the dictionary of its
            // parent application is replaced.
            if (gdLibManParent == Guid.Empty)
            {
                _namespaceCache.InvalidateComplete();
            }
            else
            {
                _namespaceCache.InvalidateApplication(gdLibManParent);
            }
        }


        void OnObjectAdded(object sender, ObjectEventArgs e)
        {
            IMetaObjectStub metaobject = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(ILibManObject).IsAssignableFrom(metaobject.ObjectType))
            {
                InvalidateByLibMan(metaobject.ParentObjectGuid);
            }
        }

        void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            // Here the stub comes from the event arguments rather than from a lookup by guid as in
            // the add and modify handlers.
            if (e.MetaObject.Object is ILibManObject)
            {
                InvalidateByLibMan(e.MetaObject.ParentObjectGuid);
            }
        }


        private bool NeededSystemInstancesAvailable()
        {
            return ComponentManager.Singleton.InstanceFactory
                .IsSystemInstanceAvailable(typeof(IObjectManager).FullName);
        }


        /// <summary>
        /// get the namespace used for a certain project handle
        /// </summary>
        /// <param name="iProjectHandleToLookFor">the project to look for</param>
        /// <param name="gdSearchingApplication">the application from where to start seraching of the given project</param>
        /// <returns>the namespace</returns>
        public string GetProjectNamespace(int iProjectHandleToLookFor, Guid gdSearchingApplication)
        {
            // No need to do searching if the object should be in the same project
            IProject projToLookFor = SystemInstances.Engine.Projects.GetProjectByHandle(iProjectHandleToLookFor);
            // An unknown handle throws instead of returning a namespace.
            if (projToLookFor == null)
                throw new InvalidProjectHandleException(iProjectHandleToLookFor);

            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                throw new InvalidOperationException("GetProjectNamespace only allowed if there is a primary project");

            // A project that is not a library is addressed without a namespace. It gets an empty
            // string, and nothing is cached for it.
            if (! projToLookFor.Library)
            {
                return string.Empty;
            }

            // The cache belongs to one primary project. When the primary handle changes,
            // everything computed for the previous one is discarded. _iProjectHandleForCache
            // starts at -1, so the first call always clears.
            if (SystemInstances.Engine.Projects.PrimaryProject.Handle != _iProjectHandleForCache)
            {
                _iProjectHandleForCache = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                _namespaceCache.InvalidateComplete();
            }

            // Gets the dictionary for this application, creating it if it is absent. Guid.Empty is
            // an ordinary key here.
            Dictionary<int, string> dictionaryProjectHandle2Namespace = _namespaceCache.GetProjectHandle2NamespaceDictionary(gdSearchingApplication);
            string namespaceToUse;


            // A null result from the searcher is stored as well. TryGetValue then succeeds with
            // null, so a project that was not found is not searched again until the cache is
            // invalidated.
            if (!dictionaryProjectHandle2Namespace.TryGetValue(iProjectHandleToLookFor, out namespaceToUse))
            {
#pragma warning disable 612,618
                // Compilers below GE_V35_1 use the obsolete searcher, which is given the project
                // object instead of the primary project handle.
                if (CompilerVersions.GE_V35_1)
                {
                    // Inside a Start/End pair the shared searcher and its library info are reused.
                    // Otherwise a searcher is built just for this miss.
                    NamespacesSearcher searcher = _cachedSearcher ?? new NamespacesSearcher();
                    // The search starts from the primary project handle kept in
                    // _iProjectHandleForCache, not from the project that is looked up.
                    namespaceToUse = searcher.GetNamespaceFromProject(_iProjectHandleForCache, gdSearchingApplication, iProjectHandleToLookFor);

                    dictionaryProjectHandle2Namespace.Add(iProjectHandleToLookFor, namespaceToUse);

                }
                else
                {
                    NamespacesSearcher_Obsolete namespaceSearcher = new NamespacesSearcher_Obsolete();
                    namespaceToUse = namespaceSearcher.GetNamespaceFromProject(projToLookFor, gdSearchingApplication);

                    dictionaryProjectHandle2Namespace.Add(iProjectHandleToLookFor, namespaceToUse);
                }
#pragma warning restore 612,618
            }


            return namespaceToUse;
        }


        #region Cache-Aehnliches verhalten in Bezug auf Caten des Projekthandles zum Namespace
            /// <summary>
            /// Cache for the Mapping used
            /// </summary>
            private class NamespaceCache
            {
                /// <summary>
                /// get the dictionary projectHandle 2 namespace for the given application guid
                /// </summary>
                /// <param name="gdApplication">the application guid to look for</param>
                /// <returns>the dictionary to use</returns>
                public Dictionary<int, string> GetProjectHandle2NamespaceDictionary(Guid gdApplication)
                {
                    Dictionary<int, string> dictProjHandle2Namespace;
                    if (_dictAppGuid2NamespaceCache.TryGetValue(gdApplication, out dictProjHandle2Namespace))
                    {
                        return dictProjHandle2Namespace;
                    }

                    dictProjHandle2Namespace = new Dictionary<int, string>();
                    _dictAppGuid2NamespaceCache[gdApplication] = dictProjHandle2Namespace;
                    return dictProjHandle2Namespace;
                }


                /// <summary>
                /// invalidates all seachring information of the given applications
                /// </summary>
                /// <param name="gdApp">the applications guid which shall be invalidated</param>
                /// <remarks>other information in the tree will be retained</remarks>
                public void InvalidateApplication(Guid gdApp)
                {
                    // The dictionary is replaced, not removed, so the next lookup for this
                    // application starts empty while the other applications keep their entries.
                    _dictAppGuid2NamespaceCache[gdApp] = new Dictionary<int, string>();
                }


                /// <summary>
                /// Invalidate the complete cache
                /// </summary>
                public void InvalidateComplete()
                {
                    _dictAppGuid2NamespaceCache = new Dictionary<Guid, Dictionary<int, string>>();
                }


                /// <summary>
                /// Cache for the searching per application
                /// </summary>
                private Dictionary<Guid, Dictionary<int, string>> _dictAppGuid2NamespaceCache =
                    new Dictionary<Guid, Dictionary<int, string>>();



            }
            #endregion

    }


    /// <summary>
    /// for the handling of the namespaces, which are calulated hierarchical
    /// </summary>
    /// <remarks>
    /// The caching will help performance, if lots of project handle searches will be without doing any structural modifications to the project. 
    /// </remarks>
    public class NamespacesSearcher
    {
        private LibraryInfoCache _libInfoCache = new LibraryInfoCache();


        /// <summary>
        /// Constructor
        /// </summary>
        public NamespacesSearcher()
        {
        }


        /// <summary>
        /// Gets all namespace needed for a project interpreted from a given root project
        /// </summary>
        /// <param name="rootProjectHandle">handle to project where to start searching with hierarchy</param>
        /// <param name="searchApplication">the searching application</param>
        /// <param name="projectHandleToSearchFor">handle to project to search for</param>
        public string GetNamespaceFromProject(int rootProjectHandle, Guid searchApplication, int projectHandleToSearchFor)
        {
            // is the searching project handle therefore it is the root Namespace
            if (rootProjectHandle == projectHandleToSearchFor)
            {
                // The root project's own objects are reached without any namespace prefix.
                return string.Empty;
            }

            // The third indexer argument is false. ObjectUtils passes its returnAllProjectLibMans
            // flag in this position.
            foreach (var info in _libInfoCache[rootProjectHandle, searchApplication, false])
            {
                ILibManNode node = info.FindLibManNodeByProjectHandle(projectHandleToSearchFor, _libInfoCache.ProjectIds);
                if (node != null)
                {
                    var nameSpaces = new List<string>();
                    // Walks from the found node up through ParentNode and collects each namespace,
                    // innermost first. Example: node "Inner" with parent "Outer" collects
                    // ["Inner", "Outer"], which after Reverse and Join gives "Outer.Inner".
                    for (; node != null; node = node.ParentNode)
                    {
                        var libItem = info.RootLibManObject.Find(node.Id);
                        System.Diagnostics.Debug.Assert(libItem != null, "lmi != null");
                        nameSpaces.Add(libItem.Namespace);
                    }
                    nameSpaces.Reverse();
                    return string.Join(".", nameSpaces);
                }
            }
            // null, as opposed to an empty string, means no library manager reachable from the
            // root references the project. GetProjectNamespace caches this null as well.
            return null;

        }
    }
}
