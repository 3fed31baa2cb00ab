// Part of the stand-in for the platform: the logging interface (ILogging), whose service is Logging of part 065.
using System;

namespace PELTELOR.ElreVia.Logging
{
    public delegate void LogCategoryEventHandler(ILogCategory category);

    public delegate void LogEventHandler(ILogCategory category, ILogEntry entry);

    /// <summary>The log of categorized entries, kept by its categories' backends.</summary>
    public interface ILogging
    {
        void AddEntry(ILogCategory category, LogSeverity severity, string stText);

        void AddObjectEntry(ILogCategory category, LogSeverity severity, string stText, Guid gdObject);

        void AddObjectEntry(ILogCategory category, LogSeverity severity, string stText, Guid gdObject, long lPosition, short sPositionOffset, short sLength);

        void ClearAll(ILogCategory category);

        void ClearBefore(ILogCategory category, DateTime timeStamp);

        int GetNumOfEntries(ILogCategory category);

        void GetEntries(ILogCategory category, int iOffset, int iMaxNumOfEntries, out ILogEntry[] entries, out ILogCategory accordingCategory);

        event LogCategoryEventHandler CategoryAdded;

        event LogCategoryEventHandler EntriesCleared;

        event LogCategoryEventHandler EntriesChanged;

        event LogEventHandler EntryAdded;

        ILogCategory[] Categories { get; }
    }
}
