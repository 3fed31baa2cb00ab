// Part of the stand-in for the platform: the storage of a log category's entries (ILogBackend); part 065
// implements it with ProjectAuxiliaryFileBackend.
using System;

namespace PELTELOR.ElreVia.Logging
{
    public interface ILogBackend
    {
        int EntriesCount { get; }

        void Save(ILogEntry[] entries);

        void Read(int iMaxNumOfEntries, int iOffset, out ILogEntry[] readEntries);

        void Clear();

        void ClearBefore(DateTime time);

        ILogCategory Category { get; set; }

        /// <summary>Raised when the stored entries changed without the logging service.</summary>
        event LogCategoryEventHandler Invalidated;
    }

    /// <summary>A backend that keeps its entries with the primary project.</summary>
    public interface ILogBackendProjectOnly
    {
        void Reset();
    }
}
