/*
 * Treats two stream entries as equal when their meta objects share one object GUID, so a
 * dictionary using this comparer keeps each object once however many entry instances point to it.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectCommands
{
    /// <summary>
    /// Provides compare functionalities for IPSObjectStreamEntries so that these may contained by LDictionarys.
    /// </summary>
    internal class PSObjectStreamEntryComparer : IEqualityComparer<IPSObjectStreamEntry>
    {
        internal static readonly PSObjectStreamEntryComparer Singleton = new PSObjectStreamEntryComparer();

        #region IEqualityComparer<IPSObjectStreamEntry> Members

        public bool Equals(IPSObjectStreamEntry x, IPSObjectStreamEntry y)
        {
            // Two nulls count as equal; null never equals a non-null entry.
            if (x == null) { return y == null; }
            if (y == null) { return false; }
            return x.MetaObject.ObjectGuid == y.MetaObject.ObjectGuid;
        }

        public int GetHashCode(IPSObjectStreamEntry obj)
        {
            // Hash comes from the same GUID that Equals compares, so equal entries land in the
            // same bucket.
            Guid id = obj.MetaObject.ObjectGuid;
            return id.GetHashCode();
        }

        #endregion
    }
}
