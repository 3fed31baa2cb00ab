using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// This caching class stores references to ILibMan objects in the local application
    /// </summary>
    internal class LibraryInfoCache
    {
        /// <summary>
        /// Key for a <see cref="Dictionary"/> for caching of Library references.
        /// </summary>
        #region CLASS: AppLibMansKey

        private class AppLibMansKey
        {
            private int _projectHandle;
            private Guid _app;
            private bool _returnAllProjectLibMans;

            /// <summary>
            /// Constructor of <see cref="AppLibMansKey"/>
            /// </summary>
            /// <param name="projectHandle">Handle of the project the library managers should be searched in</param>
            /// <param name="app">Guid of the application the search is based on</param>
            internal AppLibMansKey(int projectHandle, Guid app, bool returnAllProjectLibMans)
            {
                _projectHandle = projectHandle;
                _app = app;
                _returnAllProjectLibMans = returnAllProjectLibMans;
            }

            /// <summary>
            /// Value equality over all three fields lets a fresh key built for each lookup find the
            /// entry stored under an earlier key.
            /// </summary>
            public override bool Equals(object obj)
            {
                AppLibMansKey key = obj as AppLibMansKey;
                if (key == null)
                    return false;

                return _projectHandle == key._projectHandle 
                    && _app == key._app
                    && _returnAllProjectLibMans == key._returnAllProjectLibMans;
            }

            public override int GetHashCode()
            {
                // Equal keys give equal hashes, as Dictionary requires. Different keys may collide
                // under XOR, which only costs an extra Equals call.
                return _projectHandle.GetHashCode() ^ _app.GetHashCode() ^ _returnAllProjectLibMans.GetHashCode();
            }
        }
        #endregion

        /// <summary>
        /// Cache for referenced IProjects.
        /// </summary>
        private Dictionary<AppLibMansKey, List<ApplicationLibrariesInfo>> _cache = new Dictionary<AppLibMansKey, List<ApplicationLibrariesInfo>>();

        /// <summary>
        /// Gets all ILibManObjects needed for the search.
        /// </summary>
        /// <param name="projectHandle">Handle of the project the library managers should be searched in</param>
        /// <param name="optApp">ApplicationGuid</param>
        /// <param name="returnAllProjectLibMans">true: all library managers; false: library manager with optApp and error if optApp empty</param>
        /// <returns>
        /// Enumerator that enumerates all library managers that we will need for the search. In app overload, 
        /// if <paramref name="optApp"/> is contained in <paramref name="projectHandle"/> a library manager 
        /// with that app bound is yield, otherwise all library managers in the project are yield. In proc-only
        /// overload all library managers in the project are yield.
        /// </returns>
        private static IEnumerable<Core.Objects.IMetaObjectStub> GetAllLibraryManagers(int projectHandle, Guid optApp, bool returnAllProjectLibMans)
        {
            // Take a library manager with approch search if specified and available:
            Guid childApp = Guid.Empty;
            // This is an iterator: nothing is read until enumeration, and each enumeration queries
            // the object manager again.
            if (optApp != Guid.Empty)
            {
                Core.Objects.IMetaObjectStub localApp = Utilities.FindFirstChildObjectStub<LibManObject.ILibManObject>(projectHandle, optApp);
                if (localApp != null)
                {
                    // Remembered so the scan below does not yield the same library manager a
                    // second time.
                    childApp = localApp.ObjectGuid;
                    // Yielded first, so the application's own library manager precedes all others.
                    yield return localApp;
                }
            }

            // Take other library managers:
            Guid[] allObjs = Core.SystemInstances.ObjectMgr.GetAllObjects(projectHandle);
            foreach (Guid guId in allObjs)
            {
                // Without returnAllProjectLibMans, only library managers directly under the
                // project follow the application's own one. With it, those under any application
                // follow as well.
                Core.Objects.IMetaObjectStub obj = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, guId);
                // for library manager object (for searching in local app)
                if (typeof(ILibManObject).IsAssignableFrom(obj.ObjectType)
                    && guId != childApp
                    && (returnAllProjectLibMans || obj.ParentObjectGuid == System.Guid.Empty)
                    )
                {
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Gets all ILibManObjects for a particular project.
        /// </summary>
        /// <param name="rootProjectHandle">Project handle</param>
        /// <param name="searchApp">ApplicationGuid</param>
        /// <param name="returnAllProjectLibMans">true: all library managers; false: library manager with searchApp and error if searchApp empty</param>
        /// <returns>updated or cached values for library managers</returns>
        internal IEnumerable<ApplicationLibrariesInfo> this[int rootProjectHandle, Guid searchApp, bool returnAllProjectLibMans]
        {
            get
            {
                AppLibMansKey key = new AppLibMansKey(rootProjectHandle, searchApp, returnAllProjectLibMans);
                List<ApplicationLibrariesInfo> appsLibMans;
                // The entry is rebuilt when none exists or when the lookup finds an info that is
                // no longer Valid. In that case the whole list is read again, not just the invalid
                // entries.
                if (!_cache.TryGetValue(key, out appsLibMans) || PELTELOR.ElreVia.Utilities.Fun.Find(info => !info.Valid, appsLibMans) != null)
                {
                    appsLibMans = new List<ApplicationLibrariesInfo>();
                    foreach (Core.Objects.IMetaObjectStub object2Read in GetAllLibraryManagers(rootProjectHandle, searchApp, returnAllProjectLibMans))
                    {
                        // Library managers that are not ILibManObject6 are left out without
                        // notice.
                        ILibManObject6 r = Core.SystemInstances.ObjectMgr.GetObjectToRead(object2Read.ProjectHandle, object2Read.ObjectGuid).Object as ILibManObject6;
                        if (r != null)
                        {
                            appsLibMans.Add(new ApplicationLibrariesInfo(r));
                        }
                    }

                    // Replaces any stale entry. The caller gets the same list instance that the
                    // cache holds.
                    _cache[key] = appsLibMans;
                }
                return appsLibMans;
            }
        }

        internal ProjectIdCache ProjectIds
        {
            get
            {
                return _projectIds;
            }
        }

        /// <summary>
        /// One ProjectIdCache serves every key, since it depends only on the open projects.
        /// </summary>
        private ProjectIdCache _projectIds = new ProjectIdCache(); // mapping from namespaces to projects
    }

    /// <summary>
    /// Helper class that is able to return a wrapper that encapsules access to either an <see cref="ILibManItem"/> and to an <see cref="ILibManNode"/>.
    /// </summary>
    internal class LibManNodeWrapper : ISearchLibManNode
    {
        /// <summary>
        /// The node in the LibMan tree that is being wrapped.
        /// </summary>
        private ILibManNode _base;

        /// <summary>
        /// Every member passes straight through to the wrapped node.
        /// </summary>
        internal LibManNodeWrapper(ILibManNode baseNode)
        {
            Debug.Assert(baseNode != null, "baseNode != null");
            _base = baseNode;
        }

        public long Id { get { return _base.Id; } }

        public IEnumerable<ILibManNode> ChildNodes { get { return _base.ChildNodes; } }

        public IManagedLibrary ManagedLibrary { get { return _base.ManagedLibrary; } }
    }

    /// <summary>
    /// Helper class that is able to return a wrapper that encapsules access to either an <see cref="ILibManItem"/> and to an <see cref="ILibManNode"/>.
    /// </summary>
    internal class LibManItemWrapper : ISearchLibManNode
    {
        /// <summary>
        /// The item in the LibMan tree that is being wrapped.
        /// </summary>
        private ILibManItem _base;

        /// <summary>
        /// The wrapper that is able to search for a node given an item Id.
        /// </summary>
        private ApplicationLibrariesInfo _parent;

        /// <summary>
        /// This member caches node lookup (if possible).
        /// </summary>
        private ILibManNode _lazyNode;

        /// <summary>
        /// This member is true if and only if the lazy lookup has already been run.
        /// </summary>
        private bool _lazyNodeSearched;

        internal LibManItemWrapper(ILibManItem item, ApplicationLibrariesInfo parent)
        {
            Debug.Assert(item != null, "item != null");
            Debug.Assert(parent != null, "parent != null");
            _base = item;
            _parent = parent;
        }

        /// <summary>
        /// Gets a <see cref="ILibManNode"/> that is related to the <see cref="ILibManItem"/> (resolution).
        /// </summary>
        /// <returns>Endangered <see cref="ILibManNode"/>, if it's not found  <see langword="null"/></returns>
        private ILibManNode GetAccordingNode()
        {
            // The separate flag caches a null result too, so an item with no node does not search
            // the hierarchy again on every access.
            if (!_lazyNodeSearched)
            {
                // Item and node are matched by Id within the hierarchy of the owning library
                // manager.
                _lazyNode = _parent.FindLibManNodeById(_base.Id);
                _lazyNodeSearched = true;
            }
            return _lazyNode;
        }

        public long Id { get { return _base.Id; } }

        public IEnumerable<ILibManNode> ChildNodes 
        {
            get
            {
                ILibManNode node = GetAccordingNode();
                if (node == null)
                    // if the node has disappeared (unbind library) it will have no subnodes.
                    return new ILibManNode[] { };
                return node.ChildNodes;
            }
        }

        public IManagedLibrary ManagedLibrary 
        {
            get
            {
                IManagedLibManItem manLibItem = _base as IManagedLibManItem;
                IPlaceholderLibManItem placeHolder = _base as IPlaceholderLibManItem;
                // The item's own library is tried first. The tree walk in GetAccordingNode runs
                // only when neither the managed library nor the placeholder resolution is set.
                if (manLibItem != null && manLibItem.ManagedLibrary != null)
                    return manLibItem.ManagedLibrary;
                if (placeHolder != null && placeHolder.EffectiveResolution != null)
                    return placeHolder.EffectiveResolution;
                ILibManNode node = GetAccordingNode();
                if (node == null)
                    return null;
                return node.ManagedLibrary;
            }
        }
    }

    /// <summary>
    /// Defines interface for items to search in. Probably those are <see cref="ILibManNode"/> and
    /// <see cref="ILibManItem"/>
    /// </summary>
    internal interface ISearchLibManNode
    {
        /// <summary>
        /// Id of the underlying object.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Children of the item. To get the children the referenced objects have to be loaded or the
        /// item has not been resolved we may get no children or null.
        /// </summary>
        IEnumerable<ILibManNode> ChildNodes { get; }

        /// <summary>
        /// Gets the referenced IManagedLibrary if readable. 
        /// Might be null especially when the item is no node but not resolved item (IPlaceholderLibManItem)
        /// </summary>
        IManagedLibrary ManagedLibrary { get; }
    }

    /// <summary>
    /// This class extracts library infos from an ILibManObject6.
    /// </summary>
    internal class ApplicationLibrariesInfo
    {
        /// <summary>
        /// The ILibManObject that libraries are extracted.
        /// </summary>
        private ILibManObject6 _lmo;

        /// <summary>
        /// The hierarchy that is lazily cached.
        /// </summary>
        private IEnumerable<ILibManNode> _lazyLibHierarchy;

        /// <summary>
        /// The top-level items that are lazily cached.
        /// </summary>
        private IEnumerable<ILibManItem> _lazyTopLevelItems;

        internal ApplicationLibrariesInfo(ILibManObject6 lmo)
        {
            Debug.Assert(lmo != null, "lmo != null");

            _lmo = lmo;
        }

        /// <summary>
        /// The raw ILibManObject that is wrapped by this object (may be needed when mapping libmans to apps).
        /// </summary>
        internal ILibManObject RootLibManObject
        {
            get
            {
                return _lmo;
            }
        }

        /// <summary>
        /// Returns the maps LibManNode to ISearchLibmanNode.
        /// </summary>
        /// <param name="src">src != null</param>
        /// <returns></returns>
        internal IEnumerable<ISearchLibManNode> LibManNodes2SearchNodes(IEnumerable<ILibManNode> src)
        {
            Debug.Assert(src != null, "src != null");
            return PELTELOR.ElreVia.Utilities.Fun.Map<ILibManNode, ISearchLibManNode>(node => new LibManNodeWrapper(node), src);
        }

        internal IEnumerable<ISearchLibManNode> LibManItems2SearchNodes(IEnumerable<ILibManItem> src)
        {
            Debug.Assert(src != null, "src != null");
            // Items are wrapped with a back reference to this info, so their nodes are looked up
            // in this library manager's hierarchy.
            return PELTELOR.ElreVia.Utilities.Fun.Map<ILibManItem, ISearchLibManNode>(item => new LibManItemWrapper(item, this), src);
        }

        /// <summary>
        /// Returns a sequence of libman nodes that are specified.
        /// </summary>
        /// <param name="projectHandle">Specifies the library if only a library should</param>
        /// <returns></returns>
        internal IEnumerable<ISearchLibManNode> ReferencedLibsByProjectHandle(int projectHandle, ProjectIdCache projectIds)
        {
            Debug.Assert(projectIds != null, "projectIds != null");
            Debug.Assert(_lmo.MetaObject != null, "_lmo.MetaObject != null");
            // For the library manager's own project the top-level references are returned. For any
            // other project, the children of the node bound to that project are returned.
            if (projectHandle == _lmo.MetaObject.ProjectHandle)
            {
                return LibManItems2SearchNodes(ReferencedRootLibs);
            }
            else
            {
                ILibManNode lmi = FindLibManNodeByProjectHandle(projectHandle, projectIds);
                if (lmi == null)
                {
                    // Null, not an empty sequence, when this library manager does not reference
                    // the project; callers must tell the two apart.
                    return null;
                }
                else
                {
                    return LibManNodes2SearchNodes(lmi.ChildNodes);
                }
            }
        }

        /// <summary>
        /// This propery is true if the underlying meta object is not null. This might happen when the object is not onlined.
        /// </summary>
        internal bool Valid
        {
            get { return _lmo.MetaObject != null; }
        }

        /// <summary>
        /// Returns the project handle of <paramref name="managedLib"/> (no project handle for unresolved <see cref="ILibManItem"/>s)
        /// </summary>
        /// <param name="managedLib">Managed library, may be null</param>
        /// <returns>IProject for item or -1 if no project for item</returns>
        internal int ProjectHandleFromManagedLib(IManagedLibrary managedLib, ProjectIdCache cache)
        {
            Debug.Assert(cache != null, "cache != null");
            if (managedLib == null)
                return -1;
            // Libraries are matched to projects by comparing the display name with the project id,
            // ignoring case. An unknown name also gives -1.
            return cache[managedLib.DisplayName];
        }

        /// <summary>
        /// Finds the node beginning at a node with id <paramref name="searchedId"/> but searching only nodes from
        /// <see cref="ReferencedRootLibsHierarchy"/>.
        /// </summary>
        /// <param name="searchedId"></param>
        /// <returns>The node found or <see langword="null"/> if no node was found.</returns>
        internal ILibManNode FindLibManNodeById(long searchedId)
        {
            return FindLibManNodeByPredicate(ReferencedRootLibsHierarchy, node => searchedId == node.Id);
        }

        /// <summary>
        /// Hierarchy returned from ILibManObject.
        /// </summary>
        private IEnumerable<ILibManNode> ReferencedRootLibsHierarchy
        {
            get
            {
                // Read once per instance and never refreshed. A changed library manager is picked
                // up only after LibraryInfoCache replaces an info that has turned invalid.
                if (_lazyLibHierarchy == null)
                {
                    _lazyLibHierarchy = _lmo.GetLibraryHierarchy();
                }
                return _lazyLibHierarchy;
            }
        }

        /// <summary>
        /// All toplevel libraries.
        /// </summary>
        private IEnumerable<ILibManItem> ReferencedRootLibs
        {
            get
            {
                if (_lazyTopLevelItems == null)
                {
                    _lazyTopLevelItems = _lmo.GetAllLibraries(false);
                }
                return _lazyTopLevelItems;
            }
        }

        /// <summary>
        /// Runs a breadth-first search on the sequence of library items (that describes references from one application)
        /// and returns the node that satisfies satisfies <paramref name="predicate"/>.
        /// </summary>
        /// <param name="nodes">nodes != null</param>
        /// <param name="predicate">Predicate must not be null</param>
        /// <returns></returns>
        private ILibManNode FindLibManNodeByPredicate(IEnumerable<ILibManNode> nodes, Predicate<ILibManNode> predicate)
        {
            Debug.Assert(nodes != null, "nodes != null");
            Debug.Assert(predicate != null, "predicate != null");
            // Breadth-first, so the match nearest the top level is returned.
            Queue<ILibManNode> q = new Queue<ILibManNode>();
            foreach (ILibManNode node in nodes)
            {
                q.Enqueue(node);
            }
            while (q.Count > 0)
            {
                ILibManNode cur = q.Dequeue();
                if (predicate(cur))
                {
                    return cur;
                }
                // Top-level nodes are always tested; only children are filtered.
                foreach (ILibManNode child in cur.ChildNodes)
                {
                    // Children with a RecursionNode set are neither tested nor expanded, so
                    // nothing below them can match.
                    if (child.RecursionNode == null)
                    {
                        q.Enqueue(child);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a referenced library by the project handle <paramref name="searchedProjectHandle"/>.
        /// </summary>
        /// <param name="searchedProjectHandle">Project handle we are searching for.</param>
        /// <param name="cache">cache != null</param>
        /// <returns>The node with bound project <paramref name="searchedProjectHandle"/> or <see langword="null"/>
        /// if no such node was found, or <paramref name="searchedProjectHandle"/> is negative.</returns>
        internal ILibManNode FindLibManNodeByProjectHandle(int searchedProjectHandle, ProjectIdCache cache)
        {
            Debug.Assert(cache != null, "cache != null");
            // Negative handles are rejected up front because nodes without a managed library map
            // to -1 and would otherwise match it.
            if (searchedProjectHandle < 0)
                return null;
            return FindLibManNodeByPredicate(ReferencedRootLibsHierarchy, node => searchedProjectHandle == ProjectHandleFromManagedLib(node.ManagedLibrary, cache));
        }
    }

    /// <summary>
    /// This cache maps project ids to project handles. (for faster searches!)
    /// </summary>
    internal class ProjectIdCache
    {
        /// <summary>
        /// Initializes the <see cref="ProjectIdCache"/> instance.
        /// </summary>
        internal ProjectIdCache()
        {
        }

        /// <summary>
        /// Returns the handle of the project with id <paramref name="id"/>.
        /// </summary>
        /// <param name="id">Id of the project</param>
        /// <returns>Project Handle or -1 if no project with Id <paramref name="id"/> was found.</returns>
        internal int this[string id]
        {
            get
            {
                int projectHandle;
                // On a miss the whole project list is read into the dictionary and the lookup is
                // retried. Misses are not stored, so an unknown id rescans all projects on every
                // call.
                if (!_projectId2Handle.TryGetValue(id, out projectHandle))
                {
                    foreach (Core.IProject obj in Core.SystemInstances.Engine.Projects.Projects)
                    { 
                        // Indexer assignment, unlike Add, lets a rescan overwrite existing ids
                        // without throwing. Entries are never removed, and ids that differ only in
                        // case share one entry.
                        _projectId2Handle[obj.Id] = obj.Handle;
                    }
                    if (!_projectId2Handle.TryGetValue(id, out projectHandle))
                    {
                        projectHandle = -1;
                    }
                }
                return projectHandle;
            }
        }

        /// <summary>
        /// This dictionary is needed for fast lookup of ids / project handles (avoid search of all project ids every time a lookup is performed)
        /// </summary>
        private Dictionary<string, int> _projectId2Handle = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    }
}
