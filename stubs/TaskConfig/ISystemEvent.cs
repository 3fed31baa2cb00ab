// Part of the stand-in for the platform: the system events of a task configuration's first version
// (TaskConfig), kept so that stored data of them still loads.
using System;
using System.Collections;

namespace PELTELOR.ElreVia.TaskConfig
{
    [Obsolete("DO NOT USE. Use ISysEvent instead.")]
    public interface ISystemEvent
    {
        string Name { get; set; }

        long Id { get; set; }

        string POU { get; set; }

        string Description { get; set; }

        bool Enabled { get; set; }
    }

    [Obsolete("DO NOT USE. Use ISysEvent instead.")]
    public interface ISystemEventList : ICollection
    {
        int Add(ISystemEvent sysEvent);

        void AddRange(ISystemEventList eventList);

        void Insert(int nIndex, ISystemEvent sysEvent);

        void Remove(ISystemEvent sysEvent);

        ISystemEvent FindEvent(string stName);

        ISystemEvent this[int nIndex] { get; set; }

        ISystemEventList ShallowCopy();
    }

    /// <summary>A system event that a target describes (first version; targets give ISysEvent now).</summary>
    [Obsolete("Use ISysEvent instead.")]
    public interface ISystemEventInfo
    {
    }
}
