// Part of the stand-in for the platform: the task configuration of an application (part 146).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TaskConfig
{
    /// <summary>Gives the implicit code of the tasks (language model).</summary>
    public interface ITaskConfigObject : ILanguageModelProvider
    {
        ITaskObject[] Tasks { get; }

        /// <summary>Checks the settings of a task (names, priority, interval, ...).</summary>
        ITaskChecker Checker { get; }

        [Obsolete("DO NOT USE. Use ISysEvent instead.")]
        ISystemEventList SystemEvents { get; }
    }

    public interface ITaskConfigObject2 : ITaskConfigObject
    {
        /// <summary>What the target of the application allows for tasks.</summary>
        ITargetTaskInfo GetITargetTaskInfo();
    }

    public interface ITaskConfigObject3 : ITaskConfigObject2
    {
        List<string> ExternalEvents { get; set; }
    }

    public interface ITaskConfigObject4 : ITaskConfigObject3
    {
        /// <summary>The system events with their handlers; a copy of the list (set it to change it).</summary>
        List<ISysEvent> SystemEventList { get; set; }
    }
}
