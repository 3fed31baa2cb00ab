/*
 * Keeps an ordered list of repository sources. One source is flagged Internal and serves as the
 * system repository, whose root folder is worked out at runtime from an INI file, a default folder
 * under the component root, or an OEM customization. Add, remove and move each raise a "before"
 * event first; a handler can set a CancelException, which is thrown before the list changes. After
 * the change, an "after" event is raised. For storage, the system repository is left out of the
 * serialized list and its position is saved separately, so AssureSystemRepository can rebuild it
 * at that position after loading.
 */
namespace PELTELOR.ElreVia.VisualElemRepository {
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.IO;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.IniFiles;


	/// <summary>
	/// A collection of visual repository sources
	/// </summary>
	[TypeGuid("{4C92A7E0-49EB-4244-B3EE-C29CC0A57DCD}"), StorageVersion("3.3.0.0")]
	public class RepositorySourceCollection : GenericObject2, IRepositorySourceCollection {
	
		#region Members

		/// <summary>
		/// Serialized view of the list. The getter returns a shallow clone without the first
		/// Internal source, so saved data never holds the system repository's folder. The setter
		/// replaces the list outright, which leaves no system repository until
		/// AssureSystemRepository runs.
		/// </summary>
		[DefaultSerialization("Collection"), DefaultDuplication(DuplicationMethod.Deep),
		 StorageVersion("3.3.0.0")]
		private ArrayList CollectionForStorage {
			get 
			{
				ArrayList al = (ArrayList)_alCollection.Clone();
				int iSystemIndex = FindSystemRepositoryIndex();
				
				//Without the SystemRepository, since it can be changed due to versions
				if (iSystemIndex >= 0 ) {
					al.RemoveAt(iSystemIndex);
				}

				return al;
			}
			set 
			{
				_alCollection = value;
			}
		}

		private ArrayList _alCollection = new ArrayList();

		/// <summary>
		/// Linear scan that returns the index of the first source whose Internal flag is set, or -1
		/// if there is none. Every element must be a non-null RepositorySource for the cast and
		/// property read to succeed.
		/// </summary>
		private int FindSystemRepositoryIndex() {
			for (int i = 0; i < _alCollection.Count; i++) {
				RepositorySource src = (RepositorySource)_alCollection[i];
				if (src.Internal) {
					return i;
				}
			}
			return -1;
		}


		/// <summary>
		/// Position of the system repository at save time, persisted so it can be restored in the
		/// same slot. It is -1 when there was none.
		/// </summary>
		[DefaultSerialization("SystemIndex"), DefaultDuplication(DuplicationMethod.Deep),
			StorageVersion("3.3.0.0")]
		private int _iSystemIndex;
		
		/// <summary>
		/// Recomputes the index just before serialization, so the saved value matches the list's
		/// current order.
		/// </summary>
		public override void BeforeSerialize() {
			base.BeforeSerialize();
			_iSystemIndex = FindSystemRepositoryIndex();
			return;
		}


		#endregion

		#region Singletons

		/// <summary>
		/// Each read builds a new collection that holds only a freshly created system repository.
		/// </summary>
		public static RepositorySourceCollection SourcesWithSystemRepository {
			get 
			{
				RepositorySourceCollection sections = new RepositorySourceCollection();
				sections._alCollection.Add(CreateSystemRepository());

				return sections;
			}
		}

		/// <summary>
		/// Creates the source named "System" with Internal set, and creates its folder on disk
		/// first if it does not exist.
		/// </summary>
		private static RepositorySource CreateSystemRepository() {
			string stSysRepLocation = GetSystemRepositoryLocation();
			Debug.Assert(stSysRepLocation != null, "Invalid folder for visual element repository");

			RepositorySource src = new RepositorySource("System");
			if (!Directory.Exists(stSysRepLocation)) {
				Directory.CreateDirectory(stSysRepLocation);
			}
			src.RootFolder = stSysRepLocation;
			src.Internal = true;

			return src;
		}

		/// <summary>
		/// Later steps override earlier ones. First, the "Visual Elements" entry is read from the
		/// INI section named after the active profile, falling back to the "Default" section. Any
		/// exception while reading is swallowed. If nothing is found, the path is RootFolder\Visual
		/// Elements. Last, an OEM RootFolder value overrides both when the engine is an IEngine3
		/// and defines it.
		/// </summary>
		private static string GetSystemRepositoryLocation() {
			string stLocation = null;
			try {
				string stIni = Path.Combine(Path.Combine(ComponentManager.Singleton.RootFolder, "Settings"), "RepositoryLocations.ini");
				if (File.Exists(stIni)) {
					IniFile ini  = new IniFile();
					ini.Load(stIni);
					IniSection sec = ini.ReadSection(ComponentManager.Singleton.ActiveProfileName);
					if (sec == null) {
						sec = ini.ReadSection("Default");
					}
					if (sec != null) {
						IniSectionEntry entry = sec.GetSectionEntry("Visual Elements");
						if (entry != null) {
							stLocation = entry.GetValue();
						}
					}
				}

			} catch {
				// ignore
			}

			if (stLocation == null) {
				stLocation = Path.Combine(ComponentManager.Singleton.RootFolder, "Visual Elements");
			}

			if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("SystemVisualElementRepository", "RootFolder")) {
				stLocation = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("SystemVisualElementRepository", "RootFolder");
			}

			return stLocation;
		}
		/// <summary>
		/// Adds a system repository only when none is present. It is inserted at the saved index,
		/// clamped to at least 0, so a saved -1 inserts at the front.
		/// </summary>
		public void AssureSystemRepository() {
			int iSystemIndex = this.FindSystemRepositoryIndex();
			if (iSystemIndex < 0) {
				_alCollection.Insert(Math.Max(0, this._iSystemIndex), CreateSystemRepository());
			}
		}
		#endregion

		#region IRepositorySourceCollection Members

		public IRepositorySource this[int nIndex] {
			get 
			{
				return (IRepositorySource)_alCollection[nIndex];
			}
		}

		/// <summary>
		/// Names must be unique, ignoring case. Adding handlers can veto by setting
		/// CancelException, which is thrown before anything is created. On success, the new source
		/// is appended at the end and the added event fires.
		/// </summary>
		public IRepositorySource AddRepositorySource(string stName, string stRootfolder, bool bInternal) {
			if (ContainsName(stName)) {
				throw new VisualElementRepositoryNameCollisionException();
			}
			RepositorySourceAddingEventArgs argsAdding = new RepositorySourceAddingEventArgs(stName);
			RaiseSourceAdding(argsAdding);
			if (argsAdding.CancelException != null) {
				throw argsAdding.CancelException;
			}

			RepositorySource source = new RepositorySource(stName);
			source.RootFolder = stRootfolder;
			source.Internal = bInternal;
			_alCollection.Add(source);
			RaiseSourceAdded(source);
			
			return source;
		}

		/// <summary>
		/// A source not in the list is ignored and no events fire. A veto is thrown before removal.
		/// When bDestroy is set, the source is destroyed before the removed event is raised.
		/// </summary>
		public void RemoveRepositorySource(IRepositorySource src, bool bDestroy) {
			if (!_alCollection.Contains(src)) {
				return;
			}
			RepositorySourceRemovingEventArgs argsRemoving = new RepositorySourceRemovingEventArgs(src);
			RaiseSourceRemoving(argsRemoving);
			if (argsRemoving.CancelException != null) {
				throw argsRemoving.CancelException;
			}

			_alCollection.Remove(src);
			if (bDestroy) {
				DestroyRepositorySource(src);
			}
			RaiseSourceRemoved(src);
		}

		/// <summary>
		/// Checks null, then range, then membership, in that order. Moving a source to its current
		/// index returns without raising any event.
		/// </summary>
		public void MoveRepositorySource(IRepositorySource src, int iNewIndex) {
			if (src == null) {
				throw new ArgumentNullException("src");
			}

			if (iNewIndex < 0 || iNewIndex >= _alCollection.Count) {
				throw new ArgumentOutOfRangeException("iNewIndex");
			}

			if (!_alCollection.Contains(src)) {
				throw new ArgumentException("Repository source not in Collection", "src");
			}
		
			int iOldIndex = _alCollection.IndexOf(src);
			Debug.Assert(iOldIndex >= 0);

			if (iOldIndex == iNewIndex) {
				return;
			}

			RepositorySourceMovingEventArgs argsMoving = new RepositorySourceMovingEventArgs(src, iOldIndex, iNewIndex);
			RaiseSourceMoving(argsMoving);
			if (argsMoving.CancelException != null) {
				throw argsMoving.CancelException;
			}

			// Removing first shifts every later index down by one. Example: with A B C D, moving A
			// from 0 to 3 leaves B C D, and A is inserted at 3, giving B C D A.
			_alCollection.RemoveAt(iOldIndex);
			_alCollection.Insert(iNewIndex, src);
			RaiseSourceMoved(new RepositorySourceMovedEventArgs(src, iNewIndex));
		}

		#endregion

		#region ICollection Members

		/// <summary>
		/// These ICollection members delegate straight to the inner list.
		/// </summary>
		public bool IsSynchronized {
			get {
				return _alCollection.IsSynchronized;
			}
		}

		public int Count {
			get {
				return _alCollection.Count;
			}
		}

		public void CopyTo(Array array, int index) {
			_alCollection.CopyTo(array, index);
		}

		public object SyncRoot {
			get {
				return _alCollection.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator() {
			return _alCollection.GetEnumerator();
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Ordinal, case-insensitive comparison, so "System" and "SYSTEM" match. Adding "system"
		/// therefore collides with the system repository.
		/// </summary>
		private bool ContainsName(string stName) {
			foreach (IRepositorySource src in _alCollection) {
				if (String.Compare(src.Name, stName, StringComparison.OrdinalIgnoreCase) == 0) {
					return true;
				}
			}
			return false;
		}

		internal int IndexOf(RepositorySource src) {
			return _alCollection.IndexOf(src);
		}

		/// <summary>
		/// Only concrete RepositorySource instances are destroyed. Other IRepositorySource
		/// implementations are removed from the list but left intact.
		/// </summary>
		private void DestroyRepositorySource(IRepositorySource src) {
			if (src is RepositorySource) {
				((RepositorySource)src).Destroy();
			}
		}

		#endregion

		#region Events

		#region Internal events
		/// <summary>
		/// Raised before a visual element repository source is added to the collection
		/// </summary>
		internal event RepositorySourceAddingEventHandler RepositorySourceAdding;
		/// <summary>
		/// Raised after a visual element repository source is added to the collection
		/// </summary>
		internal event RepositorySourceEventHandler RepositorySourceAdded;
		/// <summary>
		/// Raised before a visual element repository source is removed from the collection
		/// </summary>
		internal event RepositorySourceRemovingEventHandler RepositorySourceRemoving;
		/// <summary>
		/// Raised after a visual element repository source is removed from the collection
		/// </summary>
		internal event RepositorySourceEventHandler RepositorySourceRemoved;
		/// <summary>
		/// Raised before a visual element repository source is moved in the collection
		/// </summary>
		internal event RepositorySourceMovingEventHandler RepositorySourceMoving;
		/// <summary>
		/// Raised after a visual element repository source is moved in the collection
		/// </summary>
		internal event RepositorySourceMovedEventHandler RepositorySourceMoved;

		/// <summary>
		/// Each raise helper checks for subscribers first, since invoking an event with no handlers
		/// would throw.
		/// </summary>
		private void RaiseSourceAdding(RepositorySourceAddingEventArgs e) {
			if (RepositorySourceAdding != null) {
				RepositorySourceAdding(this, e);
			}
		}

		private void RaiseSourceAdded(IRepositorySource src) {
			if (RepositorySourceAdded != null) {
				RepositorySourceEventArgs e = new RepositorySourceEventArgs(src);
				RepositorySourceAdded(this, e);
			}
		}

		private void RaiseSourceRemoved(IRepositorySource src) {
			if (RepositorySourceRemoved != null) {
				RepositorySourceEventArgs e = new RepositorySourceEventArgs(src);
				RepositorySourceRemoved(this, e);
			}
		}
		private void RaiseSourceRemoving(RepositorySourceRemovingEventArgs e) {
			if (RepositorySourceRemoving != null) {
				RepositorySourceRemoving(this, e);
			}
		}

		private void RaiseSourceMoving(RepositorySourceMovingEventArgs e) {
			if (RepositorySourceMoving != null) {
				RepositorySourceMoving(this, e);
			}
		}

		private void RaiseSourceMoved(RepositorySourceMovedEventArgs e) {
			if (RepositorySourceMoved != null) {
				RepositorySourceMoved(this, e);
			}
		}

		#endregion
		#endregion


		#region AfterDeserialize Override
        /// <summary>
        /// ArrayList.Remove deletes only the first match, so the loop repeats until a pass removes
        /// nothing. For example, [A, null, B, null] takes three passes: the count goes 4 to 3, then
        /// 3 to 2, then stays at 2.
        /// </summary>
        public override void AfterDeserialize() {
            // Remove null entries.
            int oldCount;
            do {
                oldCount = _alCollection.Count;
                _alCollection.Remove(null);
            }
            while (oldCount != _alCollection.Count);
        }

		#endregion
	}
}
