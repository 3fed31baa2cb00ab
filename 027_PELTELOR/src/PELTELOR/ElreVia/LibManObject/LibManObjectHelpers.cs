/*
 * Supplies helper types for library manager objects: a version pattern that picks the highest
 * matching version from a set, a placeholder marker version, a merger that copies libraries from
 * one library manager object into another, a tree node that spots a library reappearing among its
 * own ancestors, and a lookup cache for one resolution context. NewestVersion fills its components
 * from left to right, so once a component is unset (-1), every later one is unset as well.
 * LibManObjectMerger saves open editors before fetching the target for modification, and once the
 * target is obtained it is handed back in a finally block. LibraryResolutionContext creates its
 * two dictionaries on first store; a miss on lookup is reported as false with empty outputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>
    /// Version pattern whose set components must match exactly while unset ones, held as -1, match
    /// anything; the constructor chain sets components in order, so Minor can only be set when
    /// Major is, and Build only when Minor is.
    /// </summary>
    internal class NewestVersion : AbstractVersion
    {
        public readonly int Major;
        public readonly int Minor;
        public readonly int Build;

        /// <summary>
        /// All three components start at -1, which ToString shows as "*" and Matches treats as
        /// matching every version.
        /// </summary>
        public NewestVersion()
        {
            Major = -1;
            Minor = -1;
            Build = -1;
        }

        /// <summary>
        /// Chains to the parameterless constructor first so Minor and Build stay -1; negative
        /// values are rejected, since a negative component would read as a wildcard.
        /// </summary>
        public NewestVersion(int nMajor)
            : this()
        {
            if (nMajor < 0)
                throw new ArgumentOutOfRangeException("nMajor");
            Major = nMajor;
        }

        public NewestVersion(int nMajor, int nMinor)
            : this(nMajor)
        {
            if (nMinor < 0)
                throw new ArgumentOutOfRangeException("nMinor");
            Minor = nMinor;
        }

        /// <summary>
        /// Even a fully set pattern leaves the revision open, because Matches never looks at
        /// Version.Revision.
        /// </summary>
        public NewestVersion(int nMajor, int nMinor, int nBuild)
            : this(nMajor, nMinor)
        {
            if (nBuild < 0)
                throw new ArgumentOutOfRangeException("nBuild");
            Build = nBuild;
        }

        /// <summary>
        /// Prints the set components followed by a trailing wildcard: Major 3 and Minor 5 with
        /// Build unset gives "3.5.*", and a full pattern 3.5.2 gives "3.5.2.*" because the revision
        /// stays open.
        /// </summary>
        public override string ToString()
        {
            if (Major < 0)
            {
                return "*";
            }
            if (Minor < 0)
            {
                return String.Format("{0}.*", Major);
            }
            if (Build < 0)
            {
                return String.Format("{0}.{1}.*", Major, Minor);
            }
            return String.Format("{0}.{1}.{2}.*", Major, Minor, Build);
        }

        /// <summary>
        /// Linear scan keeping the greatest matching version by Version comparison; returns null
        /// when the collection is empty or nothing matches. For example, pattern 2.* over {1.9,
        /// 2.0.1, 2.4, 3.0} skips 1.9 and 3.0 and returns 2.4, since 2.4 &gt; 2.0.1.
        /// </summary>
        public Version Evaluate(ICollection<Version> versions)
        {
            if (versions == null)
                throw new ArgumentNullException("versions");
            Version vLatestMatching = null;
            foreach (Version v in versions)
            {
                if (Matches(v))
                {
                    if (vLatestMatching == null || v > vLatestMatching)
                        vLatestMatching = v;
                }
            }
            return vLatestMatching;
        }

        /// <summary>
        /// Compares components only as far as the pattern sets them, and the first unset component
        /// ends the check; a null version is caught only by the debug assertion.
        /// </summary>
        private bool Matches(Version version)
        {
            Debug.Assert(version != null);
            if (Major < 0)
                return true;
            if (Minor < 0)
                return version.Major == Major;
            if (Build < 0)
                return version.Major == Major && version.Minor == Minor;
            return version.Major == Major && version.Minor == Minor && version.Build == Build;
        }
    }

    /// <summary>
    /// Marker version with no data of its own; its text form is "=".
    /// </summary>
    internal class SameAsContainerVersion : AbstractVersion
    {
		public override string ToString()
		{
			return "=";
		}
	}

    internal class LibManObjectMerger : IObjectMerger
    {
		#region IObjectMerger Members

		/// <summary>
		/// Adds a clone of each library of sourceObject to the target object; the cast to
		/// ILibManObject throws if the source is not a library manager object.
		/// </summary>
		public void Merge(IObject sourceObject, int nTargetProjectHandle, Guid targetObjectGuid)
        {            
            IEditor[] targetEditors = Core.SystemInstances.Engine.EditorManager.GetEditors(nTargetProjectHandle, targetObjectGuid);
            Debug.Assert(targetEditors != null);
            foreach (IEditor targetEditor in targetEditors)
            {
                targetEditor.Save(true);
            }

            // Declared outside the try so the finally block can hand the object back with
            // SetObject even when cloning or adding a library throws; if GetObjectToModify itself
            // fails, the variable stays null and nothing is set.
            IMetaObject targetMetaObject = null;
            try
            {
                targetMetaObject = Core.SystemInstances.ObjectMgr.GetObjectToModify(nTargetProjectHandle, targetObjectGuid);
                Debug.Assert(targetMetaObject != null);
                ILibManObject targetLibManObject = targetMetaObject.Object as ILibManObject;
                Debug.Assert(targetLibManObject != null);
                // Passes false to GetAllLibraries; each returned item is cloned and added in the
                // order the source returns them.
                ILibManItem[] sourceLibraries = ((ILibManObject)sourceObject).GetAllLibraries(false);
                Debug.Assert(sourceLibraries != null);
                foreach (ILibManItem sourceLibraryItem in sourceLibraries)
                {
                    targetLibManObject.Add((ILibManItem)sourceLibraryItem.Clone());
                }
            }
            finally
            {
                if (targetMetaObject != null)
                    Core.SystemInstances.ObjectMgr.SetObject(targetMetaObject, true, null);
            }
        }
		#endregion
	}

    /// <summary>
    /// Node of a library dependency tree; each node adds itself to its parent's child list during
    /// construction, so the tree is built by constructing nodes from the root downward.
    /// </summary>
    internal class LibManNode : ILibManNode
    {
        private List<ILibManNode> _childNodes = new List<ILibManNode>();
        private ILibManNode _parentNode;
        /// <summary>
        /// Nearest ancestor carrying a library with the same display name, or null when there is
        /// none; set once in the constructor and never changed.
        /// </summary>
        private ILibManNode _recursionNode;
        private long _id;
        private IManagedLibrary _managedLibrary;

        /// <summary>
        /// The ancestor walk compares DisplayName only, so different library objects with equal
        /// display names count as a recursion; a node without a library never gets a recursion
        /// node, and ancestors without one are skipped. Example: in the chain A &gt; B &gt; A, the
        /// inner A gets the outer A as its RecursionNode.
        /// </summary>
        internal LibManNode(LibManNode parentNode, long id, IManagedLibrary managedLibrary)
		{
            _parentNode = parentNode;
            if (parentNode != null) parentNode._childNodes.Add(this);
            _id = id;
            _managedLibrary = managedLibrary;
            if (_managedLibrary != null)
            {
                // search for recursion
                for (ILibManNode parentNode2 = _parentNode; parentNode2 != null; parentNode2 = parentNode2.ParentNode)
                {
                    if (parentNode2.ManagedLibrary != null && parentNode2.ManagedLibrary.DisplayName == managedLibrary.DisplayName)
                    {
                        _recursionNode = parentNode2;
                        break;
                    }
                }
            }
        }

        public ILibManNode ParentNode
        {
            get { return _parentNode; }
        }

        public IEnumerable<ILibManNode> ChildNodes
        {
            get { return _childNodes; }
        }

        public ILibManNode RecursionNode
        {
            get { return _recursionNode; }
        }

        public long Id
        {
            get { return _id; }
        }

        public IManagedLibrary ManagedLibrary
        {
            get { return _managedLibrary; }
        }
    }

    /// <summary>
    /// Caches two kinds of lookup: placeholder resolutions keyed by all six resolution inputs, and
    /// library searches keyed by display name.
    /// </summary>
    internal class LibraryResolutionContext : ILibraryResolutionContext
    {
        /// <summary>
        /// Immutable key; because Equals compares all six values, the same placeholder resolved
        /// with and without redirection, or by another resolver, is cached as separate entries.
        /// </summary>
        private class ResolvePlaceholderLibraryParameters
        {
            internal int RootLibManProjectHandle
            {
                get;
                private set;
            }
            internal Guid RootLibManObjectGuid
            {
                get;
                private set;
            }
            internal string PlaceholderName
            {
                get;
                private set;
            }
            internal string DefaultResolution
            {
                get;
                private set;
            }
            internal bool ConsiderRedirection
            {
                get;
                private set;
            }
            internal Guid ResolverGuid
            {
                get;
                private set;
            }

            internal ResolvePlaceholderLibraryParameters(
                int rootLibManProjectHandle,
                Guid rootLibManObjectGuid,
                string placeholderName,
                string defaultResolution,
                bool considerRedirection,
                Guid resolverGuid
                )
            {
                this.RootLibManProjectHandle = rootLibManProjectHandle;
                this.RootLibManObjectGuid = rootLibManObjectGuid;
                this.PlaceholderName = placeholderName;
                this.DefaultResolution = defaultResolution;
                this.ConsiderRedirection = considerRedirection;
                this.ResolverGuid = resolverGuid;
            }

            /// <summary>
            /// Strings are compared with ==, so matching is ordinal and case-sensitive, and two
            /// null names count as equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                ResolvePlaceholderLibraryParameters parameters = obj as ResolvePlaceholderLibraryParameters;
                return parameters != null
                    && this.RootLibManProjectHandle == parameters.RootLibManProjectHandle
                    && this.RootLibManObjectGuid == parameters.RootLibManObjectGuid
                    && this.PlaceholderName == parameters.PlaceholderName
                    && this.DefaultResolution == parameters.DefaultResolution
                    && this.ConsiderRedirection == parameters.ConsiderRedirection
                    && this.ResolverGuid == parameters.ResolverGuid;
            }

            /// <summary>
            /// XORs the hash of every field that Equals compares, starting from a seed chosen by
            /// ConsiderRedirection; null strings are left out, so equal keys still hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                int nHash = ConsiderRedirection ? 0x386FA107 : 0x701AF683;
                nHash ^= RootLibManProjectHandle.GetHashCode();
                nHash ^= RootLibManObjectGuid.GetHashCode();
                if (PlaceholderName != null)
                    nHash ^= PlaceholderName.GetHashCode();
                if (DefaultResolution != null)
                    nHash ^= DefaultResolution.GetHashCode();
                nHash ^= ResolverGuid.GetHashCode();
                return nHash;
            }
        }

        /// <summary>
        /// Cached output triple returned unchanged to later callers with the same key.
        /// </summary>
        private class ResolvePlaceholderLibraryResult
        {
            internal string Library
            {
                get;
                private set;
            }
            internal string ResolutionInfo
            {
                get;
                private set;
            }
            internal bool HasBeenRedirected
            {
                get;
                private set;
            }

            internal ResolvePlaceholderLibraryResult(string library, string resolutionInfo, bool hasBeenRedirected)
            {
                this.Library = library;
                this.ResolutionInfo = resolutionInfo;
                this.HasBeenRedirected = hasBeenRedirected;
            }
        }

        /// <summary>
        /// Cached outcome of a library search; Library and Repos may be stored as null, and such an
        /// entry is still returned as a hit.
        /// </summary>
        private class FindLibraryResult
        {
            internal IManagedLibrary Library { get; private set; }
            internal IManagedLibraryRepository Repos { get; private set; }
            internal FindLibraryResult(IManagedLibrary library, IManagedLibraryRepository repos)
            {
                Library = library;
                Repos = repos;
            }
        }

        /// <summary>
        /// Both dictionaries are created on the first Put, so a context that never stores anything
        /// allocates neither.
        /// </summary>
        private LDictionary<ResolvePlaceholderLibraryParameters, ResolvePlaceholderLibraryResult> _resolvePlaceholderLibraryResults;
        private LDictionary<string, FindLibraryResult> _findLibraryResults;

        /// <summary>
        /// Builds a key from the six inputs and looks it up; on a hit it copies the cached triple
        /// into the outputs and returns true, otherwise it returns false with null strings and
        /// false.
        /// </summary>
        internal bool GetResolvePlaceholderLibraryResult(
            int rootLibManProjectHandle,
            Guid rootLibManObjectGuid,
            string placeholderName, 
            string defaultResolution,
            bool considerRedirection,
            Guid resolverGuid,
            out string result,
            out string resolutionInfo, 
            out bool hasBeenRedirected)
        {
            ResolvePlaceholderLibraryParameters parameters = new ResolvePlaceholderLibraryParameters(
                rootLibManProjectHandle, 
                rootLibManObjectGuid,
                placeholderName,
                defaultResolution,
                considerRedirection,
                resolverGuid);
            ResolvePlaceholderLibraryResult resolutionResult;
            if (_resolvePlaceholderLibraryResults != null && _resolvePlaceholderLibraryResults.TryGetValue(parameters, out resolutionResult))
            {
                result = resolutionResult.Library;
                resolutionInfo = resolutionResult.ResolutionInfo;
                hasBeenRedirected = resolutionResult.HasBeenRedirected;
                return true;
            }
            result = null;
            resolutionInfo = null;
            hasBeenRedirected = false;
            return false;
        }

        /// <summary>
        /// Overwrites any earlier entry for the same six inputs.
        /// </summary>
        internal void PutResolvePlaceholderLibraryResult(
            int rootLibManProjectHandle,
            Guid rootLibManObjectGuid,
            string placeholderName, 
            string defaultResolution,
            bool considerRedirection,
            Guid resolverGuid,
            string result, 
            string resolutionInfo, 
            bool hasBeenRedirected)
        {
            ResolvePlaceholderLibraryParameters parameters = new ResolvePlaceholderLibraryParameters(
                rootLibManProjectHandle,
                rootLibManObjectGuid,
                placeholderName,
                defaultResolution,
                considerRedirection,
                resolverGuid);
            ResolvePlaceholderLibraryResult resolutionResult = new ResolvePlaceholderLibraryResult(result, resolutionInfo, hasBeenRedirected);
            if (_resolvePlaceholderLibraryResults == null)
            {
                _resolvePlaceholderLibraryResults = new LDictionary<ResolvePlaceholderLibraryParameters, ResolvePlaceholderLibraryResult>();
            }
            _resolvePlaceholderLibraryResults[parameters] = resolutionResult;
        }

        /// <summary>
        /// A hit returns true even when the stored library and repository are null, so a remembered
        /// failed search is not repeated.
        /// </summary>
        internal bool GetFindLibraryResult(string displayName, out IManagedLibrary library, out IManagedLibraryRepository repos)
        {
            FindLibraryResult result;
            if (_findLibraryResults != null && _findLibraryResults.TryGetValue(displayName, out result))
            {
                library = result.Library;
                repos = result.Repos;
                return true;
            }
            library = null;
            repos = null;
            return false;
        }

        /// <summary>
        /// Replaces any earlier result stored for the same display name.
        /// </summary>
        internal void PutFindLibraryResult(string displayName, IManagedLibrary library, IManagedLibraryRepository repos)
        {
            FindLibraryResult result = new FindLibraryResult(library, repos);
            if (_findLibraryResults == null)
            {
                _findLibraryResults = new LDictionary<string, FindLibraryResult>();
            }
            _findLibraryResults[displayName] = result;
        }
    }
}
