/*
 * Keeps every log entry of each category in memory, in a dictionary from category id to a list of
 * MyLogEntry wrappers that pair an ILogEntry with a Stored flag. BeforeAccess creates a category's
 * list on first use and passes it with the backend to Utilities.LoadAllEntries. AddEntry and
 * ClearEntries also create the list on demand. GetEntries, GetEntriesCount, ClearBefore, ToStore
 * and AllEntriesStored index the dictionary directly, so they throw KeyNotFoundException for an id
 * that has no list yet. ToStore, GetEntriesToStore and AllEntriesStored each walk back from the
 * end and stop at the first entry flagged Stored, so they only see the unstored run at the tail.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Logging
{
    public class FullyBufferedLogEntriesCollection : ILogEntriesCollection
    {
        /// <summary>
        /// Maps a category id to its entries, with new entries appended at the end. A list exists
        /// only after AssureAvailable, directly or through BeforeAccess, has created it, and it
        /// lasts until RemoveCategory drops it.
        /// </summary>
        private Dictionary<int, List<MyLogEntry>> _dictCategoryId2Entries = new Dictionary<int, List<MyLogEntry>>();

        #region ILogEntriesCollection Members

        public void GetEntries(int iId, ILogBackend backend, int iOffset, int iMaximalCount, out ILogEntry[] entries)
        {
            List<MyLogEntry> lstMyEntries = _dictCategoryId2Entries[iId];
            // An offset at or past the end yields an empty array rather than an exception.
            if (iOffset < lstMyEntries.Count)
            {
                // Example: with 10 entries, offset 8 and maximum 5, the array length is Min(5, 10
                // - 8) = 2, and the loop copies entries 8 and 9.
                entries = new ILogEntry[Math.Min(iMaximalCount, lstMyEntries.Count - iOffset)];
                for (int i = iOffset; i < Math.Min(iOffset + iMaximalCount, lstMyEntries.Count); i++)
                {
                    entries[i - iOffset] = lstMyEntries[i].Entry;
                }
            }
            else
            {
                entries = new ILogEntry[0];
            }
        }

        public void AddEntry(int iId, ILogEntry entry, ILogBackend backend)
        {
            List<MyLogEntry> entries = AssureAvailable(iId);
            entries.Add(new MyLogEntry(entry));

            // The event fires only after the entry is already in the list, so handlers see the new
            // count.
            EntryAdded(iId, entry);
        }

        public void ClearEntries(int iId)
        {
            // An empty list is created first for an unknown id, so clearing a category never seen
            // before still succeeds and raises EntriesCleared.
            AssureAvailable(iId);
            _dictCategoryId2Entries[iId].Clear();

            EntriesCleared(iId);
        }

        public bool ContainsId(int iId)
        {
            return _dictCategoryId2Entries.ContainsKey(iId);
        }

        public int GetEntriesCount(int iId, ILogBackend backend)
        {
            return _dictCategoryId2Entries[iId].Count;
        }
        private class TimeStampPredicate
        {
            DateTime _dt;

            public TimeStampPredicate(DateTime dt)
            {
                _dt = dt;
            }

            public bool NewerThan(MyLogEntry entry)
            {
                return entry.Entry.TimeStamp < _dt;
            }
        }

        public void ClearBefore(int iId, DateTime timeStamp)
        {
            List<MyLogEntry> lstEntries = _dictCategoryId2Entries[iId];
            TimeStampPredicate pred = new TimeStampPredicate(timeStamp);
            // RemoveAll drops every entry whose TimeStamp is strictly earlier than timeStamp, and
            // entries at exactly that instant are kept. EntriesChanged is raised even when nothing
            // was removed.
            lstEntries.RemoveAll(pred.NewerThan);
            this.EntriesChanged(iId);

        }

        public void BeforeAccess(int iId, ILogBackend backend)
        {
            if (backend == null)
            {
                throw new ArgumentNullException("backend");
            }

            bool bCreated;
            List<MyLogEntry> entries = AssureAvailable(iId, out bCreated);
            // Only a list that did not exist before is loaded, so repeated calls load a category
            // once for as long as its list exists. A category emptied by ClearEntries is not
            // reloaded.
            if (bCreated)
            {
                Utilities.LoadAllEntries(entries, backend);
            }
        }

        public void RemoveCategory(int iid)
        {
            // Dropping the list means the next BeforeAccess for this id recreates and reloads it.
            // No event is raised here.
            _dictCategoryId2Entries.Remove(iid);
        }

        public event LogCategoryChangedByIdAndEntryEventHandler EntryAdded;

        public event LogCategoryChangedByIdEventHandler EntriesCleared;

        public event LogCategoryChangedByIdEventHandler EntriesChanged;

        public bool ToStore(int iid)
        {
            int iCount = 0;
            List<MyLogEntry> lstEntries = _dictCategoryId2Entries[iid];

            // Counts unstored entries from the end back to the newest stored one. Example: 150
            // entries whose last 120 are unstored give 120, which reaches the threshold of 100, so
            // the method returns true.
            for (int i = lstEntries.Count - 1; i >= 0; i--)
            {
                if (lstEntries[i].Stored)
                {
                    break;
                }
                else
                {
                    iCount++;
                }
            }
            return iCount >= 100;
        }

        public void AllEntriesStored(int iid)
        {
            List<MyLogEntry> lstEntries = _dictCategoryId2Entries[iid];

            // Only the unstored tail is flagged. The walk stops at the first stored entry, so any
            // unstored entries before it stay unflagged.
            for (int i = lstEntries.Count - 1; i >= 0; i--)
            {
                if (!lstEntries[i].Stored)
                {
                    lstEntries[i].Stored = true;
                }
                else
                {
                    break;
                }
            }
        } 
        
        public ILogEntry[] GetEntriesToStore(int iid)
        {
            List<ILogEntry> entriesList = new List<ILogEntry>();
            
            List<MyLogEntry> lstEntries;
            
            // Unlike ToStore and AllEntriesStored, an unknown id here returns an empty array
            // instead of throwing.
            if(!_dictCategoryId2Entries.TryGetValue(iid, out lstEntries))
                return new ILogEntry[0];
         
            int iFirst = -1;
            // iFirst ends as the index of the oldest entry in the unstored tail, or -1 when the
            // list is empty or its last entry is stored. Example: 5 entries with the last two
            // unstored give iFirst = 3 and an array of entries 3 and 4, oldest first.
            for (int i = lstEntries.Count - 1; i >= 0; i--)
            {
                if (lstEntries[i].Stored)
                {
                    break;
                }
                
                iFirst = i;
            }
            if (iFirst != -1)
            {                
                 for (int i = iFirst; i < lstEntries.Count; i++)
                 {
                     entriesList.Add(lstEntries[i].Entry);
                 }                
            }
            return entriesList.ToArray();
        }
         #endregion

        private List<MyLogEntry> AssureAvailable(int iid)
        {
            bool bCreated;
            return AssureAvailable(iid, out bCreated);
        }

        /// <summary>
        /// Returns the existing list or adds a new empty one, and bCreated reports whether it had
        /// to be created. BeforeAccess uses that flag to decide whether to load.
        /// </summary>
        private List<MyLogEntry> AssureAvailable(int iid, out bool bCreated)
        {
            bCreated = false;
            List<MyLogEntry> entries;
            if (!_dictCategoryId2Entries.TryGetValue(iid, out entries))
            {
                bCreated = true;
                entries = new List<MyLogEntry>();
                _dictCategoryId2Entries.Add(iid, entries);
            }
            return entries;
        }


    }
}
