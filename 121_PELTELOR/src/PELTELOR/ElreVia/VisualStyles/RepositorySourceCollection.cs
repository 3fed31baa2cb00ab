/*
 * Holds the ordered list of style repository sources, including an internal system repository
 * whose folder is resolved at run time and which is kept out of the stored data. Before
 * serialization the system entry's position is saved in _iSystemIndex and CollectionForStorage
 * returns the list without it. After loading, AfterDeserialize drops null entries and
 * AssureSystemRepository reinserts a fresh system entry at the saved position. Add, remove and
 * move raise a cancellable event before changing the list and a notification afterwards.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualStyles
{
    [StorageVersion("3.4.4.0")]
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{FEFBA0D7-5418-4e1b-842C-158B6B98042B}")]
    public class RepositorySourceCollection : PELTELOR.ElreVia.Core.Objects.GenericObject2, IRepositorySourceCollection
    {
        /// <summary>
        /// Serialized under the name "Collection": the getter copies the list and drops the system
        /// entry, so [A, System, B] is stored as [A, B], while the setter adopts the loaded list as
        /// it is.
        /// </summary>
        [StorageVersion("3.4.4.0")]
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("Collection")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        List<RepositorySource> CollectionForStorage
        {
            get
            {
                var temp = new List<RepositorySource>(_lstSources);
                int ind = FindSystemRepositoryIndex();
                if (ind >= 0)
                {
                    temp.RemoveAt(ind);
                }
                return temp;
            }
            set
            {
                _lstSources = value;
            }
        }

        /// <summary>
        /// Returns the index of the first source flagged Internal, or -1; only that entry is
        /// treated as the system repository, so a second internal source would be stored like any
        /// other.
        /// </summary>
        int FindSystemRepositoryIndex()
        {
            for (int i = 0; i < _lstSources.Count; ++i)
            {
                var src = _lstSources[i];
                if (src.Internal)
                {
                    return i;
                }
            }
            return -1;
        }

        public override void BeforeSerialize()
        {
            base.BeforeSerialize();
            // Records the system entry's position so it can be restored after loading; for [A,
            // System, B] this stores 1.
            _iSystemIndex = FindSystemRepositoryIndex();
        }

        public override GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, PELTELOR.ElreVia.Core.Objects.IArchiveVersionInfo info, bool forceLegacy, PELTELOR.ElreVia.Core.Objects.IArchiveReporter reporter)
        {
            // Matches the name given to CollectionForStorage, making that list serialize in object
            // mode; other values are left to the base class.
            if (valueName == "Collection")
            {
                return GenericCollectionSerializationMode.Object;
            }
            return base.GetGenericCollectionSerializationMode(valueName, info, forceLegacy, reporter);
        }

        [StorageVersion("3.4.4.0")]
        [DefaultSerialization("SystemIndex")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        int _iSystemIndex;


        /// <summary>
        /// Builds a new collection on every read, containing only a freshly created system
        /// repository.
        /// </summary>
        public static RepositorySourceCollection SourcesWithSystemRepository 
        { get { 
            var coll = new RepositorySourceCollection();

            coll._lstSources.Add(CreateSystemRepository());
            return coll; 
        } }

        /// <summary>
        /// Creates the folder when it does not exist, so the returned source points to a folder
        /// that existed when it was made.
        /// </summary>
        private static RepositorySource CreateSystemRepository()
        {
            string stLocation = GetSystemRepositoryLocation();

            RepositorySource sys = new RepositorySource("System");
            if (!Directory.Exists(stLocation))
                Directory.CreateDirectory(stLocation);

            sys.RootFolder = stLocation;
            sys.Internal = true;

            return sys;
        }

        /// <summary>
        /// Resolution order: an entry in RepositoryLocations.ini under the component root's
        /// Settings folder, otherwise the "Visualization Styles" folder under the component root;
        /// an OEM customization value, when the engine supports IEngine3 and has one, overrides
        /// either.
        /// </summary>
        private static string GetSystemRepositoryLocation()
        {
            string stLocation = null;

            // read location from file
            try
            {
                // Any failure while reading the ini file is swallowed, leaving the location null
                // so the default path below is used.
                string stFileName = Path.Combine(Path.Combine(Core.Components.ComponentManager.Singleton.RootFolder, "Settings"), "RepositoryLocations.ini");
                if (File.Exists(stFileName))
                {
                    IniFiles.IniFile iniFile = new IniFiles.IniFile();
                    iniFile.Load(stFileName);

                    IniFiles.IniSection section = iniFile.ReadSection(Core.Components.ComponentManager.Singleton.ActiveProfileName);
                    // The "Default" section is read only when the active profile has no section of
                    // its own.
                    if (section == null)
                        section = iniFile.ReadSection("Default");

                    if (section != null)
                    {
                        IniFiles.IniSectionEntry oEntry = section.GetSectionEntry("Visualization Styles");
                        if (oEntry != null)
                        {
                            stLocation = oEntry.GetValue();
                        }
                    }
                }
            }
            catch { }

            // if not found use default path
            if (stLocation == null)
            {
                stLocation = Path.Combine(Core.Components.ComponentManager.Singleton.RootFolder, "Visualization Styles");
            }

            // now replace it by system repository location
            if (SystemInstances.Engine is PELTELOR.ElreVia.Core.IEngine3)
            {
                PELTELOR.ElreVia.Core.IEngine3 oEng3 = (PELTELOR.ElreVia.Core.IEngine3)SystemInstances.Engine;
                if (oEng3.OEMCustomization.HasValue("SystemVisualizationStylesRepository", "RootFolder"))
                {
                    stLocation = oEng3.OEMCustomization.GetStringValue("SystemVisualizationStylesRepository", "RootFolder");
                }
            }

            return stLocation;
        }

        /// <summary>
        /// Inserts a fresh system repository only when none is present; Math.Max turns -1 into 0,
        /// so a collection saved without a system entry gets one at the front.
        /// </summary>
        public void AssureSystemRepository()
        {
            int ind = FindSystemRepositoryIndex();
            if (ind >= 0)
                return;
            _lstSources.Insert(Math.Max(0, _iSystemIndex), CreateSystemRepository());
        }
        

        #region IRepositorySourceCollection Members

		public int Count
		{
			get { return this._lstSources.Count; }
		}

		public IRepositorySource this[int nIndex] 
		{
			get { return this._lstSources[nIndex]; }
		}

        public IRepositorySource AddRepositorySource(string stName, string stRootfolder, bool bInternal)
        {
            // Names are unique ignoring case, so adding "system" next to the built-in System
            // repository throws.
            if (this.ContainsName(stName))
                throw new VisualStylesRepositoryException(Resources.Strings.NameCollisionException);

            // A handler can veto by setting CancelException, which is thrown here before any
            // source is created or added.
            RaiseSourceAdding(stName);
            RepositorySource repo = new RepositorySource(stName);
            repo.RootFolder = stRootfolder;
            repo.Internal = bInternal;

            _lstSources.Add(repo);
            RaiseSourceAdded(repo);
            return repo;
        }

        public void RemoveRepositorySource(IRepositorySource src, bool bDestroy)
        {
            RepositorySource repo = (RepositorySource)src;
            // Removing a source that is not in this collection does nothing and raises no events.
            if (!_lstSources.Contains(repo))
                return;

            // A veto thrown from the Removing event leaves both list and source untouched; Removed
            // fires only after the list change and the optional Destroy.
            RaiseSourceRemoving(src);

            _lstSources.Remove(repo);

            if( bDestroy )
                repo.Destroy();

            RaiseSourceRemoved(src);
        }

        public void MoveRepositorySource(IRepositorySource src, int iNewIndex)
        {
            if (src == null)
                throw new ArgumentNullException("src");

            // The new index must name an existing position in the current list; for five sources
            // only 0 to 4 are accepted.
            if ((iNewIndex < 0) || (iNewIndex >= _lstSources.Count))
                throw new ArgumentOutOfRangeException("iNewIndex");

            RepositorySource repo = (RepositorySource)src;

            if (!_lstSources.Contains(repo))
                throw new ArgumentException("Repository source not in Collection", "src");

            int iOldIndex = _lstSources.IndexOf(repo);
            // Moving to the same position returns without raising either event.
            if (iOldIndex == iNewIndex)
                return;

            // A veto from the Moving event is thrown before the list is changed.
            RaiseSourceMoving(src, iOldIndex, iNewIndex);

            _lstSources.RemoveAt(iOldIndex);
            // The source ends at iNewIndex: in a list of five, moving from 0 to 3 inserts at 3.
            _lstSources.Insert(iNewIndex, repo);

            RaiseSourceMoved(src, iNewIndex);
        }

        /// <summary>
        /// Returns the list itself rather than a copy, so its contents follow later adds, removes
        /// and moves.
        /// </summary>
        internal IEnumerable<RepositorySource> _Sources
        {
            get { return _lstSources; }
        }

        #endregion

        #region IEnumerable<IRepositorySource> Members

        /// <summary>
        /// Yields the sources in list order as IRepositorySource, matching the indexer.
        /// </summary>
        IEnumerator<IRepositorySource> IEnumerable<IRepositorySource>.GetEnumerator()
        {
            foreach (IRepositorySource s in _lstSources)
                yield return s;
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns the list's own enumerator, which throws if the collection is changed while
        /// enumerating.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _lstSources.GetEnumerator(); ;
        }

        #endregion

        private bool ContainsName(string stName)
        {
            foreach (IRepositorySource r in _lstSources)
            {
                if (string.Compare(r.Name, stName, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }
            return false;
        }
        #region event raising

        /// <summary>
        /// Events are raised only when handlers are attached; with none attached nothing can cancel
        /// the operation.
        /// </summary>
        private void RaiseSourceAdding(string stName)
        {
            if (RepositorySourceAdding != null)
            {
                RepositorySourceAddingEventArgs e = new RepositorySourceAddingEventArgs(stName);
                RepositorySourceAdding(this, e);

                if (e.CancelException != null)
                    throw e.CancelException;
            }
        }

        private void RaiseSourceAdded(IRepositorySource src)
        {
            if (RepositorySourceAdded != null)
            {
                RepositorySourceEventArgs e = new RepositorySourceEventArgs(src);
                RepositorySourceAdded(this, e);
            }
        }

        private void RaiseSourceRemoved(IRepositorySource src)
        {
            if (RepositorySourceRemoved != null)
            {
                RepositorySourceEventArgs e = new RepositorySourceEventArgs(src);
                RepositorySourceRemoved(this, e);
            }
        }

        private void RaiseSourceRemoving(IRepositorySource src)
        {
            if (RepositorySourceRemoving != null)
            {
                RepositorySourceRemovingEventArgs e = new RepositorySourceRemovingEventArgs(src);
                RepositorySourceRemoving(this, e);

                if (e.CancelException != null)
                    throw e.CancelException;
            }
        }
        

        private void RaiseSourceMoving(IRepositorySource src, int iOldIndex, int iNewIndex)
        {
            if (RepositorySourceMoving != null)
            {
                RepositorySourceMovingEventArgs e = new RepositorySourceMovingEventArgs(src, iOldIndex, iNewIndex);
                RepositorySourceMoving(this, e);

                if (e.CancelException != null)
                    throw e.CancelException;
            }
        }

        private void RaiseSourceMoved(IRepositorySource src, int iNewIndex)
        {
            if (RepositorySourceMoved != null)
            {
                RepositorySourceMovedEventArgs e = new RepositorySourceMovedEventArgs(src, iNewIndex);
                RepositorySourceMoved(this, e);

            }
        }
        #endregion event raising
        
        /// <summary>
        /// Ordered list behind the indexer, enumeration and storage; when present, the system
        /// repository is one entry in it.
        /// </summary>
        List<RepositorySource> _lstSources = new List<RepositorySource>();

        public override void AfterDeserialize()
        {
            int i;
            // List.Remove deletes only the first null per call, so the loop repeats until the
            // count stops shrinking: [A, null, B, null] goes from 4 to 3 to 2 and stops when a
            // pass removes nothing.
            do 
            {
                i = _lstSources.Count;
                _lstSources.Remove(null);
            } while(i !=  _lstSources.Count);
        }

        #region event implementation

        internal event EventHandler<RepositorySourceAddingEventArgs> RepositorySourceAdding;
        internal event EventHandler<RepositorySourceEventArgs> RepositorySourceAdded;
        internal event EventHandler<RepositorySourceRemovingEventArgs> RepositorySourceRemoving;
        internal event EventHandler<RepositorySourceEventArgs> RepositorySourceRemoved;
        internal event EventHandler<RepositorySourceMovingEventArgs> RepositorySourceMoving;
        internal event EventHandler<RepositorySourceMovedEventArgs> RepositorySourceMoved;

        #endregion
    }
}
