/*
 * Per-category store of log entries keyed by integer id and consulted together with that id's
 * backend. It tracks which entries still wait to be persisted through ToStore, GetEntriesToStore
 * and AllEntriesStored, and reports additions, clears and bulk changes through id-based events.
 */
using System;

namespace PELTELOR.ElreVia.Logging
{
	public delegate void LogCategoryChangedByIdAndEntryEventHandler(int iId, ILogEntry entry);

	public delegate void LogCategoryChangedByIdEventHandler(int iId);

	public interface ILogEntriesCollection
	{
		void AddEntry(int iId, ILogEntry entry, ILogBackend backend);

		int GetEntriesCount(int iId, ILogBackend backend);

		void GetEntries(int iId, ILogBackend backend, int iOffset, int iMaximalCount, out ILogEntry[] entries);

		void ClearEntries(int iId);

		void ClearBefore(int iId, DateTime timeStamp);

		void BeforeAccess(int iId, ILogBackend backend);

		event LogCategoryChangedByIdAndEntryEventHandler EntryAdded;

		event LogCategoryChangedByIdEventHandler EntriesCleared;

		event LogCategoryChangedByIdEventHandler EntriesChanged;

		void RemoveCategory(int iid);

		bool ToStore(int iid);

		void AllEntriesStored(int iid);

		ILogEntry[] GetEntriesToStore(int iid);
	}
}
