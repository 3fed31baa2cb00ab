namespace PELTELOR.ElreVia.VisualObject.HMI
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.LibManObject;

    /// <summary>
    /// Represents one node in a tree of library references.
    /// </summary>
    /// <remarks>
    /// This is for example used to determine whether a library depends on another library.
    /// </remarks>
    [DebuggerDisplay("LibraryReferenceNode -> {LibraryDisplayName}")]
    class LibraryReferenceNode
    {
        /// <summary>
        /// -1 when no open library project matches this library. Such nodes are never expanded.
        /// </summary>
        private int _nProjectHandle;
        private string _stLibId;
        private LibraryReferenceNode _parent;
        /// <summary>
        /// Nearest ancestor that is the same library. When set, this node is not expanded further,
        /// which cuts cycles.
        /// </summary>
        private LibraryReferenceNode _recursion;
        private long _iLibManItemId;
        private List<LibraryReferenceNode> _lstChildren = new List<LibraryReferenceNode>();
        
        /// <summary>
        /// Constructor to create a library reference map.
        /// </summary>
        /// <param name="nProjectHandle">The project handle.</param>
        /// <param name="stLibId">Presentable ID of the project</param>
        /// <param name="iLibManItemId">The item ID in the library manager.</param>
        internal LibraryReferenceNode(int nProjectHandle, string stLibId, long iLibManItemId)
        {
            _nProjectHandle = nProjectHandle;
            _stLibId = stLibId;
            _iLibManItemId = iLibManItemId;
        }

        /// <summary>
        /// Adds a referenced library to the node.
        /// </summary>
        /// <param name="referencedLib">the referenced library.</param>
        internal void AddLibraryReference(LibraryReferenceNode referencedLib)
        {
            Debug.Assert(referencedLib != null, "referencedLib != null");
            // The parent must be set before CheckForRecursion, because the walk starts at the new
            // node's Parent.
            referencedLib._parent = this;
            _lstChildren.Add(referencedLib);
            CheckForRecursion(referencedLib);
        }

        /// <summary>
        /// Checks whether adding a child produces a recursion.
        /// </summary>
        /// <param name="referencedLib">The new child library.</param>
        private void CheckForRecursion(LibraryReferenceNode referencedLib)
        {
            Debug.Assert(referencedLib.Parent != null, "referencedLib.Parent != null");
            // The walk starts at the parent, so a node is never compared with itself. A library
            // that references itself is caught at the first step.
            LibraryReferenceNode libCurrent = referencedLib.Parent;
            while (libCurrent != null)
            {
                // Also compare the paths of the libs as they could change while compiling
                // (e.g. folders linked over network).
                if ((libCurrent.ProjectHandle != -1 && libCurrent.ProjectHandle == referencedLib.ProjectHandle) ||
                    (libCurrent._stLibId != null && libCurrent._stLibId.Equals(referencedLib._stLibId, StringComparison.OrdinalIgnoreCase)))
                {
                    // The loop stops at the first hit, so the closest ancestor is recorded.
                    referencedLib._recursion = libCurrent;
                    break;
                }
                else
                {
                    libCurrent = libCurrent.Parent;
                }
            }
        }


        #region Properties

        /// <summary>
        /// Gets the iLibMan item ID for the library.
        /// </summary>
        public long LibManItemId
        {
            get { return _iLibManItemId; }
        }

        /// <summary>
        /// Gets the project handle of the library.
        /// </summary>
        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }

        /// <summary>
        /// Gets the <i>DisplayName</i> of the library.
        /// </summary>
        /// <remarks>
        /// In case of library placeholder libraries, this is the closest resolution.
        /// </remarks>
        public string LibraryDisplayName
        {
            get { return _stLibId; }
        }

        /// <summary>
        /// Gets the parent node of this node in the library dependency tree.
        /// </summary>
        public LibraryReferenceNode Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Gets the libraries refeferenced by this library.
        /// </summary>
        public IEnumerable<LibraryReferenceNode> ReferencedLibraries
        {
            get { return _lstChildren; }
        }

        /// <summary>
        /// Gets the recursive parent of this node in the library dependency tree.
        /// </summary>
        /// <remarks>
        /// The guid of the recursive parent references the same library node like
        /// the guid of this library.
        /// </remarks>
        public LibraryReferenceNode RecursiveParent
        {
            get { return _recursion; }
        }

        /// <summary>
        /// Gets the topmost library.
        /// </summary>
        /// <remarks>
        /// Returns the top most library of this library, which is either the parent of the
        /// application or one of its libraries.
        /// <br/>
        /// In case of a recursion, the topmost library of the recursion is returned.
        /// </remarks>
        public LibraryReferenceNode TopMostLibrary
        {
            get
            {
                // Parent only ever points at the node a child was added to, so this loop ends at a
                // root, that is, a library referenced directly by the application.
                LibraryReferenceNode libRef = this;
                while (true)
                {
                    if (libRef.Parent == null)
                    {
                        return libRef;
                    }
                    else
                    {
                        libRef = libRef.Parent;
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// This is a helper class to create a list of referenced libraries.
    /// </summary>
    /// <remarks>
    /// The list of librarie can be created manually or automatically.
    /// </remarks>
    class LibraryReferenceHelper
    {
        private ILibManObject _libMan;
        /// <summary>
        /// Built on the first read of ReferencedLibraries and cached afterwards.
        /// </summary>
        private List<LibraryReferenceNode> _lstLibraries;
        private bool _bRecursive;

        /// <summary>
        /// Creates a new instance to provide a list of referenced libraries.
        /// </summary>
        /// <param name="nProjectHandle">Project handle of the library manager.</param>
        /// <param name="gdLibMan">guid of the library manager.</param>
        /// <param name="bRecursive">value that indicates whether the referenced libraries
        /// shall contain a recursive collection of referenced libraries.</param>
        /// <exception cref="ArgumentException">The object with the specified guid does not
        /// exist: guid must point to a valid library manager.</exception>
        internal LibraryReferenceHelper(int nProjectHandle, Guid gdLibMan, bool bRecursive)
        {
            // Existence is checked first so GetObjectToRead is never called for a missing guid.
            if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdLibMan))
            {
                throw new ArgumentException("Object reference must point to an existing object", "nProjectHandle, gdLibMan");
            }
            IMetaObject metaLibMan = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gdLibMan);
            // An existing object that is not a library manager raises the second
            // ArgumentException.
            _libMan = metaLibMan.Object as ILibManObject;
            if (_libMan == null)
            {
                throw new ArgumentException("Object reference must point to a library manager", "nProjectHandle, gdLibMan");
            }
            _bRecursive = bRecursive;
        }

        /// <summary>
        /// Gets an enumeration of all referenced libraries.
        /// </summary>
        internal IEnumerable<LibraryReferenceNode> ReferencedLibraries
        {
            get
            {
                if (_lstLibraries != null)
                {
                    // Later changes in the library manager are not reflected in the cached list.
                    return _lstLibraries;
                }

                _lstLibraries = new List<LibraryReferenceNode>();
                foreach (ILibManItem lmiCurrent in _libMan.GetAllLibraries(false))
                {
                    IProject libProject = GetProjectFromLibManItem(lmiCurrent);
                    // The handle is -1 when the item resolves to no open library project.
                    LibraryReferenceNode libRef = new LibraryReferenceNode(
                        (libProject != null) ? libProject.Handle : -1,
                        GetProjectIdFromLibManItem(lmiCurrent),
                        lmiCurrent.Id);
                    _lstLibraries.Add(libRef);
                }

                if (_bRecursive)
                {
                    // Each direct reference gets its own subtree. A library reached by several
                    // paths is expanded once per path.
                    foreach (LibraryReferenceNode libRefNode in _lstLibraries)
                    {
                        // AddReferencedLibraries must be called for all libraries referenced directly
                        // by the application
                        AddReferencedLibraries(libRefNode);
                    }
                }

                return _lstLibraries;
            }
        }

        /// <summary>
        /// Adds libraries referenced by the parent node to this node.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        private void AddReferencedLibraries(LibraryReferenceNode parent)
        {
            Debug.Assert(parent != null, "parent != null");
            // Unresolved libraries stay leaves, since there is no project to read.
            if (parent.ProjectHandle != -1)
            {
                foreach (ILibManItem lmiCurrent in GetLibraryLibManItems(parent.ProjectHandle))
                {
                    IProject libProject = GetProjectFromLibManItem(lmiCurrent);
                    LibraryReferenceNode libRef = new LibraryReferenceNode(
                        (libProject != null) ? libProject.Handle : -1,
                        GetProjectIdFromLibManItem(lmiCurrent),
                        lmiCurrent.Id);
                    // AddLibraryReference sets RecursiveParent, so it must come before the check
                    // below.
                    parent.AddLibraryReference(libRef);
                    if (libRef.RecursiveParent == null)
                    {
                        // Descend only when there is no repeated ancestor; otherwise a cycle would
                        // recurse without end.
                        AddReferencedLibraries(libRef);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all libman items of a library manager in the specified project.
        /// </summary>
        /// <param name="nProjectHandle">The project handle of the library.</param>
        /// <returns>An empty enumeration of libman items or the libman items in a library project..</returns>
        private IEnumerable<ILibManItem> GetLibraryLibManItems(int nProjectHandle)
        {
            // Only the first root-level library manager, the one without a parent, is used.
            foreach (Guid gdObject in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
                if (mos.ParentObjectGuid == Guid.Empty && typeof(ILibManObject).IsAssignableFrom(mos.ObjectType))
                {
                    return ((ILibManObject)SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object).GetAllLibraries(false);
                }
            }
            // A project without a root-level library manager yields no items.
            return new ILibManItem[] { };
        }

        /// <summary>
        /// Gets the project corresponding to a library manager item.
        /// </summary>
        /// <param name="lmi">A ILibMan item.</param>
        /// <returns>The project handle of the project or -1 if the project does not
        /// exist or is not a library project.</returns>
        private static IProject GetProjectFromLibManItem(ILibManItem lmi)
        {
            Debug.Assert(lmi != null, "lmi != null");

            IProject project = GetProjectById(GetProjectIdFromLibManItem(lmi));
            // Projects that are not library projects are treated as unresolved, so their node gets
            // handle -1.
            if (project == null || !project.Library)
            {
                return null;
            }
            else
            {
                return project;
            }
        }

        /// <summary>
        /// Gets the project id corresponding to a library manager item.
        /// </summary>
        /// <param name="lmi">A ILibMan item.</param>
        /// <returns>A project id like Company-Version or null.</returns>
        private static string GetProjectIdFromLibManItem(ILibManItem lmi)
        {
            Debug.Assert(lmi != null, "lmi != null");
            IPlaceholderLibManItem lmiP = lmi as IPlaceholderLibManItem;
            IManagedLibManItem lmiM = lmi as IManagedLibManItem;
            // A resolved placeholder takes precedence, then the managed library. Null is returned
            // when neither resolves.
            if (lmiP != null && lmiP.EffectiveResolution != null)
            {
                return lmiP.EffectiveResolution.DisplayName;
            }
            else if (lmiM != null && lmiM.ManagedLibrary != null)
            {
                return lmiM.ManagedLibrary.DisplayName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the project with the specified <i>DisplayName</i> for library references.
        /// </summary>
        /// <param name="stId">Id of the project; this is the DisplayName of the
        /// project reference.</param>
        /// <returns>A IProject interface or null if the id could not be resolved.</returns>
        private static IProject GetProjectById(string stId)
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                // The first project whose Id matches case-insensitively wins.
                if (String.Compare(project.Id, stId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return project;
                }
            }
            return null;
        }
    }
}
