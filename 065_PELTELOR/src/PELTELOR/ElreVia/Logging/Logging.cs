/*
 * Implements the logging system instance. Categories are numbered by LogCategoriesCollection, and
 * entries for each id are kept in a fully buffered ILogEntriesCollection while each category's
 * backend persists them. The AddEntry and AddObjectEntry methods validate the category, build an
 * entry and pass it to DoAddEntry, which saves it immediately or in buffered batches depending on
 * StorageType. Id-based events from the entry collection are mapped back to categories and
 * re-raised through WeakMulticastDelegate fields, muted by _bRaiseEvents while a backend reload
 * runs. Once the engine and object manager exist, project switching and saving are hooked to drop,
 * reload and persist project-only categories in an auxiliary file entry of the project.
 */
using System;
using System.IO;


using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Logging
{
	[TypeGuid("{41349F0D-76EA-4fba-809D-E0C03D96AC44}"), SystemInterface("PELTELOR.ElreVia.Logging.ILogging")]
	public class Logging : ILogging
	{
		/// <summary>
		/// Attaching needs both the engine and the object manager; if either is not yet created,
		/// the constructor subscribes to SystemInstanceCreated and OnSystemInstanceCreated attaches
		/// later.
		/// </summary>
		public Logging()
		{
			if (NeededSystemInstancesAvailable()) {
				AttachToSystemInstances();
			} else {
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
			}

			// _idMan is set by its field initializer, which runs before this body, so the
			// categories collection receives an existing IdManager.
			_logCategories = new LogCategoriesCollection(_idMan);
			_logCategories.CategoryAdded += new LogCategoryEventHandler(OnLogCategoryAdded);
			// The entry collection reports by integer id; these handlers turn ids back into
			// categories before raising the public events.
			_logEntries.EntryAdded += new LogCategoryChangedByIdAndEntryEventHandler(OnLogEntryAdded);
			_logEntries.EntriesChanged += new LogCategoryChangedByIdEventHandler(OnLogEntriesChanged);
			_logEntries.EntriesCleared += new LogCategoryChangedByIdEventHandler(OnLogEntriesCleared);
		}

		#region ILogging Members

		public void AddEntry(ILogCategory category, LogSeverity severity, string stText)
		{
			CheckCategory(category);
			DoAddEntry(category, new GlobalLogEntry(DateTime.Now, stText, severity));
		}

		public void AddObjectEntry(ILogCategory category, LogSeverity severity, string stText, Guid gdObject)
		{
			CheckCategory(category);
			// With a primary project the entry records the project handle and, when the logged-in
			// user can be read, that user's id; without a project only the object Guid is kept.
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			ILogEntry entry;
			if (project != null) {
				bool bInvalid;
				Guid gdUser = Utilities.GetCurrentLoggedInUser(project.Handle, out bInvalid);
				if (!bInvalid) {
					entry = new ObjectUserLogEntry(DateTime.Now, stText, severity, project.Handle, gdObject, gdUser);
				} else {
					entry = new ObjectLogEntry(DateTime.Now, stText, severity, project.Handle, gdObject);
				}
			} else {
				entry = new ObjectLogEntry(DateTime.Now, stText, severity, gdObject);
			}
			DoAddEntry(category, entry);
		}

		/// <summary>
		/// Same choice of entry type as the overload above, with a position, a position offset and
		/// a length added to each entry.
		/// </summary>
		public void AddObjectEntry(ILogCategory category, LogSeverity severity, string stText, Guid gdObject, long lPosition, short sPositionOffset, short sLength)
		{
			CheckCategory(category);
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			ILogEntry entry;
			if (project != null) {
				bool bInvalid;
				Guid gdUser = Utilities.GetCurrentLoggedInUser(project.Handle, out bInvalid);
				if (!bInvalid) {
					entry = new ObjectUserPositionLogEntry(DateTime.Now, stText, severity, project.Handle, gdObject, lPosition, sPositionOffset, sLength, gdUser);
				} else {
					entry = new ObjectPositionLogEntry(DateTime.Now, stText, severity, project.Handle, gdObject, lPosition, sPositionOffset, sLength);
				}
			} else {
				entry = new ObjectPositionLogEntry(DateTime.Now, stText, severity, gdObject, lPosition, sPositionOffset, sLength);
			}
			DoAddEntry(category, entry);
		}

		public void ClearAll(ILogCategory category)
		{
			CheckCategory(category);
			// A category can map to several ids, and -1 values in the array are skipped; for each
			// remaining id the backend is cleared first, then the in-memory entries.
			int[] ids = _logCategories.GetIdsForLogEntries(category);
			foreach (int id in ids) {
				if (id != -1) {
					ILogCategory accordingCategory = _logCategories.GetCategoryForId(id);
					System.Diagnostics.Debug.Assert(accordingCategory != null);
					if (accordingCategory.Backend != null) {
						accordingCategory.Backend.Clear();
					}
					_logEntries.ClearEntries(id);
				}
			}
		}

		public void ClearBefore(ILogCategory category, DateTime timeStamp)
		{
			CheckCategory(category);
			// Same walk over ids as ClearAll, removing only entries older than timeStamp from
			// backend and memory.
			int[] ids = _logCategories.GetIdsForLogEntries(category);
			foreach (int id in ids) {
				if (id != -1) {
					ILogCategory accordingCategory = _logCategories.GetCategoryForId(id);
					System.Diagnostics.Debug.Assert(accordingCategory != null);
					if (accordingCategory.Backend != null) {
						accordingCategory.Backend.ClearBefore(timeStamp);
					}
					_logEntries.ClearBefore(id, timeStamp);
				}
			}
		}

		public int GetNumOfEntries(ILogCategory category)
		{
			CheckCategory(category);
			// Sums the counts of all ids of the category; BeforeAccess is called ahead of counting
			// for every id whose category has a backend.
			int[] ids = _logCategories.GetIdsForLogEntries(category);
			int iNumOfEntries = 0;
			foreach (int id in ids) {
				ILogCategory accordingCategory = _logCategories.GetCategoryForId(id);
				System.Diagnostics.Debug.Assert(accordingCategory != null);
				if (accordingCategory.Backend != null) {
					_logEntries.BeforeAccess(id, accordingCategory.Backend);
				}
				int iLocalNum = _logEntries.GetEntriesCount(id, accordingCategory.Backend);
				iNumOfEntries += iLocalNum;
			}
			return iNumOfEntries;
		}

		/// <summary>
		/// Treats the ids as one concatenated sequence and finds the id holding iOffset by
		/// subtracting counts: with counts 5 and 8 and iOffset 7, the first id is skipped and
		/// reading starts at offset 2 of the second. Entries come from that single id only, so a
		/// page does not continue into the next id.
		/// </summary>
		public void GetEntries(ILogCategory category, int iOffset, int iMaxNumOfEntries, out ILogEntry[] entries, out ILogCategory accordingCategory)
		{
			CheckCategory(category);
			int[] ids = _logCategories.GetIdsForLogEntries(category);
			int iNumOfEntriesBackwards = 0;
			foreach (int id in ids) {
				accordingCategory = _logCategories.GetCategoryForId(id);
				if (accordingCategory.Backend != null) {
					_logEntries.BeforeAccess(id, accordingCategory.Backend);
				}
				int iLocalNum = _logEntries.GetEntriesCount(id, accordingCategory.Backend);
				if (iNumOfEntriesBackwards + iLocalNum > iOffset) {
					_logEntries.GetEntries(id, accordingCategory.Backend, iOffset - iNumOfEntriesBackwards, iMaxNumOfEntries, out entries);
					return;
				} else {
					iNumOfEntriesBackwards += iLocalNum;
				}
			}
			// No ids, or an offset at or past the total, yields an empty array and a null
			// category.
			accordingCategory = null;
			entries = new ILogEntry[0];
		}

		/// <summary>
		/// Subscriptions go through WeakMulticastDelegate.CombineUnique and Remove instead of a
		/// plain delegate field; the other three events follow the same pattern.
		/// </summary>
		public event LogCategoryEventHandler CategoryAdded
		{
			add
			{
				_ehCategoryAdded = WeakMulticastDelegate.CombineUnique(_ehCategoryAdded, value);
			}
			remove
			{
				_ehCategoryAdded = WeakMulticastDelegate.Remove(_ehCategoryAdded, value);
			}
		}

		public event LogCategoryEventHandler EntriesCleared
		{
			add
			{
				_ehEntriesCleared = WeakMulticastDelegate.CombineUnique(_ehEntriesCleared, value);
			}
			remove
			{
				_ehEntriesCleared = WeakMulticastDelegate.Remove(_ehEntriesCleared, value);
			}
		}

		public event LogCategoryEventHandler EntriesChanged
		{
			add
			{
				_ehEntriesChanged = WeakMulticastDelegate.CombineUnique(_ehEntriesChanged, value);
			}
			remove
			{
				_ehEntriesChanged = WeakMulticastDelegate.Remove(_ehEntriesChanged, value);
			}
		}

		public event LogEventHandler EntryAdded
		{
			add
			{
				_ehEntryAdded = WeakMulticastDelegate.CombineUnique(_ehEntryAdded, value);
			}
			remove
			{
				_ehEntryAdded = WeakMulticastDelegate.Remove(_ehEntryAdded, value);
			}
		}

		public ILogCategory[] Categories
		{
			get
			{
				return _logCategories.AllCategories;
			}
		}

		#endregion

		/// <summary>
		/// Rejects a null category, one without a name, one that is stored but has no backend, and
		/// a project-only category while no primary project is open.
		/// </summary>
		private void CheckCategory(ILogCategory category)
		{
			if (category == null) {
				throw new ArgumentNullException("category");
			}

			if (category.Name == null) {
				throw new ArgumentException("Missing category name","category");
			}

			if ((category.StorageType != LogStorageType.NotStored) && (category.Backend == null)) {
				throw new ArgumentException("Invalid combination of StorageType and Backend", "category");
			}

			if (category.Validity == LogCategoryValidity.ProjectOnly && SystemInstances.Engine.Projects.PrimaryProject == null) {
				throw new InvalidOperationException(string.Format(
					Strings.CategorySupportsOnlyProjectLogging_Pattern,
					category.Name));
			}
		}


		/// <summary>
		/// An id of -1 drops the entry without error. The category is then re-read by id, so the
		/// backend and storage type of the instance held for that id are used from here on.
		/// </summary>
		private void DoAddEntry(ILogCategory category, ILogEntry entry)
		{
			int iId = _logCategories.GetIdForLogCategory(category);
			if (iId == -1) {
				return;
			}

			category = _logCategories.GetCategoryForId(iId);
			if (category.Backend != null) {
				_logEntries.BeforeAccess(iId, category.Backend);
			}

			// Immediately: the single entry is saved before it is added, and it is then marked
			// stored; without a backend it is marked stored as well. Buffered: entries stay
			// pending until ToStore returns true, then all pending entries are saved together and
			// marked stored. NotStored with a backend leaves entries pending.
			if ((category.Backend != null) && (category.StorageType == LogStorageType.Immediately)) {
				ILogEntry[] direct = new ILogEntry[1] { entry };
				category.Backend.Save(direct);
			}

			_logEntries.AddEntry(iId, entry, category.Backend);
			if (category.Backend == null || (category.StorageType == LogStorageType.Immediately)) {
				_logEntries.AllEntriesStored(iId);
			}

			if ((category.Backend != null) && (category.StorageType == LogStorageType.Buffered) && _logEntries.ToStore(iId)) {
				ILogEntry[] toStore = _logEntries.GetEntriesToStore(iId);
				category.Backend.Save(toStore);
				_logEntries.AllEntriesStored(iId);
			}
			
		}


		/// <summary>
		/// Each of the four Raise methods does nothing while _bRaiseEvents is false and passes its
		/// arguments to Invoke as an object array.
		/// </summary>
		private void RaiseCategoryAdded(ILogCategory category)
		{
			if (_bRaiseEvents && _ehCategoryAdded != null) {
				_ehCategoryAdded.Invoke(new object[] { category });
			}
		}

		private void RaiseEntryAdded(ILogCategory category, ILogEntry entry)
		{
			if (_bRaiseEvents &&_ehEntryAdded != null) {
				_ehEntryAdded.Invoke(new object[] { category, entry });
			}
		}


		private void RaiseEntriesCleared(ILogCategory category)
		{
			if (_bRaiseEvents && _ehEntriesCleared != null) {
				_ehEntriesCleared.Invoke(new object[] { category });
			}
		}


		private void RaiseEntriesChanged(ILogCategory category)
		{
			if (_bRaiseEvents && _ehEntriesChanged != null) {
				_ehEntriesChanged.Invoke(new object[] { category });
			}
		}

		/// <summary>
		/// Each added category that has a backend gets its Invalidated event routed to
		/// OnBackendInvalidated before CategoryAdded is raised.
		/// </summary>
		private void OnLogCategoryAdded(ILogCategory category)
		{
			if (category.Backend != null) {
				category.Backend.Invalidated += new LogCategoryEventHandler(OnBackendInvalidated);
			}
			RaiseCategoryAdded(category);
		}

		/// <summary>
		/// Rebuilds the category's in-memory entries from its backend in pages of 100 until an
		/// empty page: 250 stored entries are read at offsets 0, 100, 200 and 250. Events are
		/// switched off during the reload and the finally block turns them back on even when a read
		/// fails; failures are shown through the engine's message service instead of being thrown.
		/// </summary>
		private void OnBackendInvalidated(ILogCategory category)
		{
			try {
				_bRaiseEvents = false;
				int iId = _logCategories.GetIdForLogCategory(category);
				_logEntries.ClearEntries(iId);

				int nOffset = 0;
				while (true) {
					ILogEntry[] entries;
					category.Backend.Read(100, nOffset, out entries);
					System.Diagnostics.Debug.Assert(entries != null);
					if (entries.Length == 0) {
						break;
					}
					nOffset += entries.Length;
					foreach (ILogEntry entry in entries) {
						_logEntries.AddEntry(iId, entry, category.Backend);
					}
				}
				
				RaiseEntriesChanged(category);
			}
			catch (Exception ex) {
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally {
				_bRaiseEvents = true;
			}
		}


		/// <summary>
		/// Maps the id back to its category before raising the public event; the two handlers below
		/// do the same.
		/// </summary>
		private void OnLogEntryAdded(int iId, ILogEntry entry)
		{
			ILogCategory category = _logCategories.GetCategoryForId(iId);
			RaiseEntryAdded(category, entry);
		}


		private void OnLogEntriesChanged(int iId)
		{
			ILogCategory category = _logCategories.GetCategoryForId(iId);
			RaiseEntriesChanged(category);
		}


		private void OnLogEntriesCleared(int iId)
		{
			ILogCategory category = _logCategories.GetCategoryForId(iId);
			RaiseEntriesCleared(category);
		}

		/// <summary>
		/// Unsubscribes once both needed instances exist, so attaching happens a single time.
		/// </summary>
		private void OnSystemInstanceCreated(object sender, EventArgs e)
		{
			if (NeededSystemInstancesAvailable()) {
				AttachToSystemInstances();
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
			}
		}

		private bool NeededSystemInstancesAvailable()
		{
			return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName) &&
				ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName);
		}

		private void AttachToSystemInstances()
		{
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
			SystemInstances.ObjectMgr.ProjectSaving += new ProjectSavingEventHandler(OnProjectSaving);
		}

		/// <summary>
		/// Pending entries of project-only categories are flushed to their backends first, then the
		/// list of those categories is written into the project being saved.
		/// </summary>
		private void OnProjectSaving(object sender, ProjectSavingEventArgs e)
		{
			this.StoreVolatileLogEntries();
			this.StoreProjectCategories(e.ProjectHandle);
		}

		/// <summary>
		/// Project-only categories of the previous project are removed together with their entries
		/// before the new project's saved categories are loaded.
		/// </summary>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			RemoveAllProjectOnlyCategories();

			if (newProject != null) {
				LoadProjectCategories(newProject.Handle);
			}
		}


		private void RemoveAllProjectOnlyCategories()
		{
			int[] iArray;
			// The ids of the removed categories come back through iArray so their entries can be
			// dropped as well.
			_logCategories.RemoveProjectOnlyCategories(out iArray);
			foreach (int i in iArray) {
				_logEntries.RemoveCategory(i);
			}
		}


		private void StoreVolatileLogEntries()
		{
			// Only project-only categories with a backend and a storage type other than NotStored
			// are flushed, and ids with nothing pending are left untouched.
			int[] iArray = this._logCategories.GetProjectOnlyCategories();
			foreach (int i in iArray) {
				ILogCategory category = this._logCategories.GetCategoryForId(i);
				if (category.Backend != null && category.StorageType != LogStorageType.NotStored) {
					ILogEntry[] toStore = this._logEntries.GetEntriesToStore(i);
					if (toStore != null && toStore.Length > 0) {
						category.Backend.Save(toStore);
						this._logEntries.AllEntriesStored(i);
					}
				}
			}
		}


		/// <summary>
		/// Serializes the project-only categories with the binary archive writer into a memory
		/// stream and hands it to the object manager under a name equal to
		/// ProjectCategoriesFileName, which LoadProjectCategories reads back.
		/// </summary>
		private void StoreProjectCategories(int nProjectHandle)
		{
			int[] iArray = this._logCategories.GetProjectOnlyCategories();
			List<ILogCategory> list = new List<ILogCategory>();
			foreach (int i in iArray) {
				list.Add(this._logCategories.GetCategoryForId(i));
			}
			ProjectCategoriesCollection projectCategoriesCollection = new ProjectCategoriesCollection(list.ToArray());
			MemoryStream memoryStream = new MemoryStream(1000);
			IArchiveWriter archiveWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveWriter);
			archiveWriter.Initialize(memoryStream, System.Text.Encoding.UTF8);
			archiveWriter.Save(projectCategoriesCollection);
			// Rewound after writing so the stream is at its start when passed to
			// PutAuxiliaryFileEntry.
			memoryStream.Position = 0L;
			SystemInstances.ObjectMgr.PutAuxiliaryFileEntry(nProjectHandle, "Logging_Project_Categories_693FFFC3-578C-4dcc-8258-6800165CF1C4", memoryStream);
		}


		/// <summary>
		/// Reads the auxiliary entry if present, deserializes the collection with the binary
		/// archive reader and passes each category to GetIdForLogCategory; the returned id is
		/// discarded, so the call is made only for its effect on _logCategories.
		/// </summary>
		private void LoadProjectCategories(int nProjectHandle)
		{
			if (SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(nProjectHandle, ProjectCategoriesFileName)) {
				MemoryStream memStream = new MemoryStream(1000);
				SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(nProjectHandle, ProjectCategoriesFileName, memStream);
				IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
				reader.Initialize(memStream);
				memStream.Position = 0;
				ProjectCategoriesCollection projectCategories = (ProjectCategoriesCollection)reader.Load();
				foreach (ILogCategory category in projectCategories.Categories) {
					_logCategories.GetIdForLogCategory(category);
				}
			}
		}

		/// <summary>
		/// Set to false only while OnBackendInvalidated reloads entries; the finally block there
		/// restores it.
		/// </summary>
		private bool _bRaiseEvents = true;
		private WeakMulticastDelegate _ehCategoryAdded;
		private WeakMulticastDelegate _ehEntriesCleared;
		private WeakMulticastDelegate _ehEntriesChanged;
		private WeakMulticastDelegate _ehEntryAdded;
		private IdManager _idMan = new IdManager();
		private LogCategoriesCollection _logCategories;
		private ILogEntriesCollection _logEntries = new FullyBufferedLogEntriesCollection();
		private const string ProjectCategoriesFileName = "Logging_Project_Categories_693FFFC3-578C-4dcc-8258-6800165CF1C4";
	}
}
