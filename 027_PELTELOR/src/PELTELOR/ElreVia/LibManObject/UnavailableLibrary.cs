/*
 * Holds the same five values, in the same order, that CouldNotOpenLibraryMessage takes: library
 * name, reason, project handle, object guid and item id. None of them is checked or changed here,
 * and none can be set after construction.
 */
using System;

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>A library of a library manager that could not be loaded, and why.</summary>
    internal class UnavailableLibrary
    {
        internal UnavailableLibrary(string stLibrary, string stReason, int nProjectHandle, Guid objectGuid, long nItemId)
        {
            Library = stLibrary;
            Reason = stReason;
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
            ItemId = nItemId;
        }

        internal string Library { get; private set; }

        internal string Reason { get; private set; }

        internal int ProjectHandle { get; private set; }

        internal Guid ObjectGuid { get; private set; }

        internal long ItemId { get; private set; }
    }
}
