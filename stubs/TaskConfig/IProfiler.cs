// Part of the stand-in for the platform: the profiler of an application (TaskConfig; part 072 holds
// it): the call tree of a task, whose units are timed or covered.
using System;
using System.Collections;

namespace PELTELOR.ElreVia.TaskConfig
{
    public interface IProfiler
    {
        /// <summary>The call tree of the task; null where the task isn't known.</summary>
        IProfilingInfoNode GetCallTree(string taskName);

        /// <summary>Whether any unit is timed or covered.</summary>
        bool HasUnits();

        /// <summary>Clears the marks of all units.</summary>
        void UnmarkUnits();
    }

    public interface IProfiler2 : IProfiler
    {
        /// <summary>The task that is profiled.</summary>
        Guid CurrentTaskGuid { get; }
    }

    /// <summary>A unit (POU) in a call tree.</summary>
    public interface IProfilingInfoNode
    {
        string Name { get; }

        /// <summary>The POU's object.</summary>
        Guid ObjectGuid { get; }

        /// <summary>The positions of its statements in the coverage words, one entry a word.</summary>
        ArrayList StatementPositions { get; }

        /// <summary>Set once the unit was visited (so that a unit reached twice is handled once).</summary>
        bool Mark { get; set; }

        /// <summary>Timed.</summary>
        bool Active { get; set; }

        /// <summary>Its lines are covered.</summary>
        bool Coverage { get; set; }

        string[] Instances { get; }

        int Lines { get; }

        /// <summary>The units that it calls (IProfilingInfoNode).</summary>
        IList Children { get; }
    }
}
