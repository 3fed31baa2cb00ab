/*
 * Provides namespace prefixes for code generation and flattens visual element lists. The Singleton
 * getter builds a map from the repository, preferring its IVisualElementRepository2 types map and
 * falling back to an XML function call, then wraps it in a per-type cache. Event handlers for
 * repository sources, primary project switches, profile and extension changes drop the cached
 * wrapper, so the next Singleton access rebuilds it from the current state. FlatVisualElementList
 * walks a visual element list depth first, storing each element with the index of its top-level
 * ancestor. FlatVisualElementWrapper exposes that list as plain IVisualElem items, and
 * FlatVisualElementEntry derives the index or ID used for each element.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;
using System.Xml;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// A static object with an ILocalCodegenerationTypesMap that will cache the mappings of types to namespace
    /// prefixes as long as it is valid. 
    /// 
    /// Compared to using the profile manager or the repository as an ILocalCodegenerationTypesMap directly,
    /// this will result in the same mapping for all jobs until the profile changes, a new repository
    /// gets added or the repository gets updated or the codegen configuration is changed.
    /// </summary>
    public static class LocalCodegenTypesMap
    {
        /// <summary>
        /// Holds the caching wrapper; it is null until the first successful build and again after
        /// each invalidation.
        /// </summary>
        private static ILocalCodegenTypesMap s_singleton;
        /// <summary>
        /// Returns null when no source for a map exists; nothing is stored in that case, so every
        /// later call tries to build it again.
        /// </summary>
        public static ILocalCodegenTypesMap Singleton
        {
            get
            {
                // Subscribing before the cache check puts the invalidation handlers in place
                // before any map is stored.
                if (!s_bAttached)
                    AttachToEvents();
                if (s_singleton != null)
                    return s_singleton;
                ILocalCodegenTypesMap map = CreateTypesMapIfPossible();
                if (map == null)
                    return null;
                s_singleton = new CachingInterfaceBasedTypesMap(map);
                return s_singleton;
            }
        }

        /// <summary>
        /// Memoizes each lookup from the base map, including null results, so a type the base map
        /// does not know is never asked about twice. Keys are compared case-insensitively, so
        /// "Button" and "BUTTON" share one entry.
        /// </summary>
        private class CachingInterfaceBasedTypesMap : ILocalCodegenTypesMap
        {
            Dictionary<string, string> _dictMap;
            ILocalCodegenTypesMap _baseMap;
            public CachingInterfaceBasedTypesMap(ILocalCodegenTypesMap baseMap)
            {
                if (baseMap == null)
                    throw new ArgumentNullException("baseMap");
                Invalidate();
                _baseMap = baseMap;
            }

            /// <summary>
            /// Replaces the dictionary with a new one instead of clearing the current one.
            /// </summary>
            public void Invalidate()
            {
                _dictMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            public string GetNamespacePrefix(string stType)
            {
                string stPrefix;
                // A null type name makes the dictionary throw ArgumentNullException.
                if (_dictMap.TryGetValue(stType, out stPrefix))
                    return stPrefix;
                stPrefix = _baseMap.GetNamespacePrefix(stType);
                // Add cannot collide here because TryGetValue has just missed this key.
                _dictMap.Add(stType, stPrefix);
                return stPrefix;
            }
        }

        /// <summary>
        /// Set only after all subscriptions succeed, so if reading the repository or subscribing
        /// throws, the next Singleton access tries to attach again.
        /// </summary>
        private static bool s_bAttached;

        /// <summary>
        /// Repository and project events are required. The profile events sit in a try block whose
        /// failures are ignored, so if that subscription throws, only repository and project events
        /// invalidate the cache.
        /// </summary>
        private static void AttachToEvents()
        {
            IVisualElementRepository repos = Common.VisualElementRepository;
            repos.RepositorySourceUpdated += new RepositorySourceUpdatedEventHandler(OnRepositorySourceUpdated);
            repos.RepositorySourceRemoved += new RepositorySourceEventHandler(OnRepositorySourcesChanged);
            repos.RepositorySourceAdded += new RepositorySourceEventHandler(OnRepositorySourcesChanged);

            SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnBeforePrimaryProjectSwitched);

            try
            {
                // Defensive programming, until 3.5 SP1 final, there was no manager.BeforeActiveProfileChanging, there was also no IVisualElementRepository2
                Common.VisualProfileManager.BeforeActiveProfileChanging += new VisualizationProfileChangingEventHandler(OnBeforeProfileChanged);
                // The extensions event is subscribed only when the manager implements
                // IVisualizationProfileManager5.
                if (Common.VisualProfileManager is IVisualizationProfileManager5)
                    ((IVisualizationProfileManager5)Common.VisualProfileManager).BeforeActiveExtensionsChanging += new VisualizationExtensionsChangingEventHandler(OnBeforeExtensionsChanged);
            }
            catch { }

            s_bAttached = true;
        }

        /// <summary>
        /// This handler and the four below all route to InvalidateCache, so any of these changes
        /// forces a rebuild on the next Singleton access.
        /// </summary>
        private static void OnBeforePrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            InvalidateCache();
        }

        private static void OnBeforeProfileChanged(object sender, VisualizationProfileChangingEventArgs e)
        {
            InvalidateCache();
        }

        private static void OnBeforeExtensionsChanged(object sender, VisualizationExtensionsChangingEventArgs e)
        {
            InvalidateCache();
        }

        private static void OnRepositorySourcesChanged(object sender, RepositorySourceEventArgs e)
        {
            InvalidateCache();
        }

        private static void OnRepositorySourceUpdated(object sender, RepositorySourceUpdatedEventArgs e)
        {
            InvalidateCache();
        }

        /// <summary>
        /// Code that still holds a reference to the old wrapper keeps using its old entries.
        /// </summary>
        private static void InvalidateCache()
        {
            // Do not invalidate here since this might be called before the repository.UpdateRepository function
            // is complete. Just delete the singleton object and create a new one
            s_singleton = null;
        }

        /// <summary>
        /// The XML path is used only when the repository is not an IVisualElementRepository2 or its
        /// GetTypesMap returns null. The method returns null when neither source yields a map.
        /// </summary>
        private static ILocalCodegenTypesMap CreateTypesMapIfPossible()
        {
            IVisualElementRepository repository = Common.VisualElementRepository;
            ILocalCodegenTypesMap outMap = Repos2BasedTypesMap.CreateFromRepositoryIfPossible(repository);
            if (outMap != null)
                return outMap;
            return XmlInterfaceBasedTypesMap.CreateFromRepositoryIfPossible(repository);
        }
    }

    /// <summary>
    /// Implements a namespace prefix map that is *not* cached and that is based on the IGenericInterfaceExtension GetTypesMapNoParam
    /// </summary>
    class XmlInterfaceBasedTypesMap : ILocalCodegenTypesMap
    {
        private Dictionary<string, string> _dictMap;

        /// <summary>
        /// Calls "GetTypesMapNoParam" with a document holding only an empty root element, and reads
        /// every child named "entry" once into a fixed dictionary. Entries with an empty type or
        /// value are skipped. A repeated type, compared case-insensitively, makes Add throw
        /// ArgumentException.
        /// </summary>
        public static ILocalCodegenTypesMap CreateFromRepositoryIfPossible(IVisualElementRepository repository)
        {
            IGenericInterfaceExtensionProvider provider = repository as IGenericInterfaceExtensionProvider;
            // Returns null when the repository lacks the extension interface or does not offer
            // this function.
            if (provider == null || !provider.IsFunctionAvailable("GetTypesMapNoParam"))
                return null;

            Dictionary<string, string> dictMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateElement("root"));
            XmlDocument outXml = provider.CallFunction("GetTypesMapNoParam", document);
            foreach (XmlElement entry in outXml.DocumentElement.ChildNodes)
            {
                if (entry.Name == "entry")
                {
                    string stType = entry.GetAttribute("type");
                    string stPrefix = entry.GetAttribute("value");

                    if (!string.IsNullOrEmpty(stType) && !string.IsNullOrEmpty(stPrefix))
                    {
                        // The "$DEFAULT$" value maps to "VisuElems.", which already ends in a dot;
                        // other values get one appended. For example, value="Shapes" is stored as
                        // "Shapes.".
                        if (stPrefix == "$DEFAULT$")
                            dictMap.Add(stType, "VisuElems.");
                        else
                            dictMap.Add(stType, stPrefix + ".");
                    }
                }
            }
            return new XmlInterfaceBasedTypesMap(dictMap);
        }

        private XmlInterfaceBasedTypesMap(Dictionary<string, string> dictMap)
        {
            Debug.Assert(dictMap != null);
            _dictMap = dictMap;
        }

        /// <summary>
        /// Returns null for types missing from the map, because TryGetValue leaves the out value
        /// null on a miss.
        /// </summary>
        public string GetNamespacePrefix(string stType)
        {
            string stPrefix;
            _dictMap.TryGetValue(stType, out stPrefix);
            return stPrefix;
        }
    }

    /// <summary>
    /// Implements an ILocalCodegenTypesMap using an Repository 2 that returns a ICodegenerationTypesMap object.
    /// </summary>
    class Repos2BasedTypesMap : ILocalCodegenTypesMap
    {
        private ICodegenerationTypesMap _baseMap;

        /// <summary>
        /// Returns null when the repository is not an IVisualElementRepository2 or returns no types
        /// map.
        /// </summary>
        public static ILocalCodegenTypesMap CreateFromRepositoryIfPossible(IVisualElementRepository repository)
        {
            IVisualElementRepository2 repos2 = repository as IVisualElementRepository2;
            if (repos2 == null)
                return null; // this might be repository with interface based implementation of GetTypesMap          
            ICodegenerationTypesMap outMap = repos2.GetTypesMap();
            if (outMap != null)
                return new Repos2BasedTypesMap(outMap);
            return null;
        }

        public Repos2BasedTypesMap(ICodegenerationTypesMap baseMap)
        {
            if (baseMap == null)
                throw new ArgumentNullException("baseMap");
            _baseMap = baseMap;
        }

        /// <summary>
        /// Only the "$DEFAULT$" value is rewritten, to "VisuElems."; any other result, including
        /// null, is returned as the base map gives it, with no dot appended here.
        /// </summary>
        public string GetNamespacePrefix(string stType)
        {
            string stPrefix = _baseMap.GetNamespacePrefix(stType);
            if (!string.IsNullOrEmpty(stPrefix) && stPrefix == "$DEFAULT$")
                return "VisuElems.";
            return stPrefix;
        }
    }

    /// <summary>
    /// Provides a prepared flattened visual element list with element index zero based 
    /// and with index for managed elements
    /// </summary>
public class FlatVisualElementEntry
    {
		/// <summary>
		/// The index given here is the position of the top-level element this entry came from.
		/// Nested elements share that index with their container.
		/// </summary>
		public FlatVisualElementEntry(IVisualElem elem, int iElemListIndex)
        {
            if(elem == null)
                throw new ArgumentNullException("elem");
            _element = elem;
            _iElemListIndex = iElemListIndex;
        }

        private IVisualElem _element;
        public IVisualElem Element
        {
            get { return _element; }			
        }

        /// <summary>
        /// Index of element
        /// </summary>
        int _iElemListIndexZeroBasedAll = -1;
        /// <summary>
        /// Stays -1 until set; once set, ElementIndexOrID uses it in place of the top-level index.
        /// </summary>
        public int ElementIndexAll
        {
            get { return _iElemListIndexZeroBasedAll; }
            set { _iElemListIndexZeroBasedAll = value; }
        }

        /// <summary>
        /// Has to be used in VisuElemMgrGeneration
        /// </summary>
        private int _iElemListIndex;
        /// <summary>
        /// Builds a new object on each call. _iElemIndex is ElementIndexAll when set, otherwise the
        /// top-level index. _iElemIndexOrID is the element's Id when it implements IVisualElem6,
        /// otherwise that same index. Example: top-level index 2, ElementIndexAll 5, Id 17 gives 5
        /// and 17; without IVisualElem6 it gives 5 and 5.
        /// </summary>
        public VisualElemIndexOrID ElementIndexOrID
        {
            get {
                VisualElemIndexOrID ecd = new VisualElemIndexOrID();
                ecd._iElemIndex = _iElemListIndex;
                int iElemList = _iElemListIndex;

                // --- attention does only work if VisuCodeGeneration is processed in correct order - IsFrame before Text --- //
                if (_iElemListIndexZeroBasedAll != -1)
                {
                    iElemList = _iElemListIndexZeroBasedAll;
                    ecd._iElemIndex = _iElemListIndexZeroBasedAll;
                }
                if (_element != null)
                {
                    if (_element is IVisualElem6)
                    {
                        iElemList = ((IVisualElem6)_element).Id;
                    }
                } 

                ecd._iElemIndexOrID = iElemList;
                return ecd;
            }
        }
    }

    /// <summary>
    /// VisuListObject
    /// </summary>
    /// <remarks>
    /// Facade for internal usage
    /// </remarks>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{E9944537-8140-42d4-AEA4-CE359EE646D6}")]
    public class FlatVisualElementWrapper : IFlatVisualElementList
    {
        /// <summary>
        /// Null until Initialize; every member below throws InvalidOperationException before that.
        /// </summary>
        private FlatVisualElementList _baseList;

        public void Initialize(IVisualElemList elemList)
        {
            if (elemList == null)
                throw new ArgumentNullException("elemList");
            // Calling Initialize again replaces the flattened list with one built from the new
            // element list.
            _baseList = new FlatVisualElementList(elemList);
        }

        #region IRewindableForwardEnumerator<IVisualElem> Members

        public int Count
        {
            get
            {
                if (_baseList == null)
                    throw new InvalidOperationException("Object is not initialized correctly");
                return _baseList.Count;
            }
        }

        /// <summary>
        /// The index counts positions in the flattened list, so nested elements have their own
        /// positions.
        /// </summary>
        public IVisualElem this[int iIndex]
        {
            get
            {
                if (_baseList == null)
                    throw new InvalidOperationException("Object is not initialized correctly");
                FlatVisualElementEntry entry = _baseList[iIndex];
                return entry.Element;
            }
        }

        public System.Collections.Generic.IEnumerator<IVisualElem> GetEnumerator()
        {
            if (_baseList == null)
                throw new InvalidOperationException("Object is not initialized correctly");
            return _baseList.FlatElements.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (_baseList == null)
                throw new InvalidOperationException("Object is not initialized correctly");
            return _baseList.FlatElements.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Result holder filled by FlatVisualElementEntry.ElementIndexOrID.
    /// </summary>
    public class VisualElemIndexOrID
    {
        public int _iElemIndex;
        public int _iElemIndexOrID;
    } 

    /// <summary>
    /// Provides a prepared flattened visual element list 
    /// which stores index of elemens and a VisuElemObject element
    /// </summary>
    public class FlatVisualElementList : List<FlatVisualElementEntry>
    {
        /// <summary>
        /// Built from the entries present on first access and then reused. Entries added to or
        /// removed from this list afterwards do not appear in it.
        /// </summary>
        private List<IVisualElem> _elementsOnly;
        public IEnumerable<IVisualElem> FlatElements
        {
            get
            {
                if (_elementsOnly == null)
                {
                    _elementsOnly = new List<IVisualElem>();
                    foreach (FlatVisualElementEntry c in this)
                    {
                        _elementsOnly.Add(c.Element);
                    }
                }
                return _elementsOnly;
            }
        }

        /// <summary>
        /// Each top-level element at position i adds its nested elements, innermost first, and then
        /// itself, all tagged i. Example: top level [A, B], where B nests [C, D] and D nests [E],
        /// gives A(0), C(1), E(1), D(1), B(1).
        /// </summary>
        public FlatVisualElementList(IVisualElemList elements)
        {
            if (elements == null)
                throw new ArgumentNullException("elements");

            for (int elemIndex = 0; elemIndex < elements.Count; elemIndex++)
            {
                AddElementRecursively(elements[elemIndex], elemIndex);
            }
        }
        /// <summary>
        /// Search the list for the given element entry.
        /// <returns>If found the FlatVisualElementEntry object</returns>
        /// </summary>
        /// <remarks>
        /// This will compare using Object.ReferenceEquals
        /// </remarks>
        public FlatVisualElementEntry FindElementEntry(IVisualElem elem)
        {
            // Linear scan that compares by reference; returns the first match, or null when the
            // element is not in the list.
            foreach (FlatVisualElementEntry c in this)
            {
                if (object.ReferenceEquals(c.Element, elem))
                    return c;
            }
            return null;
        }

        private void AddElementsRecursively(IVisualElem[] elems, int iIndex)
        {
            System.Diagnostics.Debug.Assert(elems != null);
            foreach (IVisualElem elem in elems)
            {
                AddElementRecursively(elem, iIndex);
            }
        }

        private void AddElementRecursively(IVisualElem baseElem, int iIndex)
        {
            // Only IVisualElem5 elements can have nested elements. Other elements, and a null
            // NestedElements, count as having none.
            IVisualElem5 elem = baseElem as IVisualElem5;
            IVisualElem[] nestedElems = elem != null ? elem.NestedElements : null;
            if (nestedElems != null)
                AddElementsRecursively(nestedElems, iIndex);
            // The container is added after all of its nested elements.
            Add(new FlatVisualElementEntry(baseElem, iIndex));
        }
    }
}
