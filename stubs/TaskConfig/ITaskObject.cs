// Part of the stand-in for the platform: a task of a task configuration (part 146 TaskConfigObject;
// implemented by part 010 TaskObject).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TaskConfig
{
    public interface ITaskObject : IObject
    {
        string Name { get; }

        KindOfTask KindOf { get; set; }

        string Priority { get; set; }

        IWatchdog Watchdog { get; }

        string Interval { get; set; }

        string IntervalUnit { get; set; }

        string Event { get; set; }

        string ExternalEvent { get; set; }

        /// <summary>The id of the event function that the task configuration generates for the task.</summary>
        Guid EventPOUGuid { get; }

        /// <summary>The calls of the task, in the order in which it calls them.</summary>
        IPouObjectList POUs { get; }

        /// <summary>A new call of the POU (not yet in POUs).</summary>
        IPouObject CreatePOU(string stPOUName);

        IParamInstanceList CustomParameters { get; }

        IParamInstanceList IntervalParameters { get; }

        IParamInstanceList EventParameters { get; }

        IParamInstanceList ExternalEventParameters { get; }

        IParamInstanceList FreewheelingParameters { get; }
    }

    public interface ITaskObject2 : ITaskObject
    {
        /// <summary>A task that the system adds itself (its priority may lie outside the target's range).</summary>
        bool Implicit { get; set; }

        bool WithinSPSTimeSlicing { get; set; }
    }
}
