// Part of the stand-in for the platform: the service that makes a task call a POU (part 156 gives it).
using System;

namespace PELTELOR.ElreVia.TaskConfigUtilities
{
    public interface ITaskConfigUtilities
    {
        /// <summary>Works on the application that holds the object.</summary>
        void Initialize(int nProjectHandle, Guid gdObjectAppChild);

        /// <summary>Makes a task call the POU: where none does yet (or always, with bCreateAlways), the call is
        /// added to a new task of the name (the target's defaults for the task key, else the interval given);
        /// the task configuration is made where the application has none.</summary>
        void AddTask(string stPouToCall, string stTaskIfAdded, string stTaskKey, int iDefaultInterval, bool bCreateAlways);
    }

    public interface ITaskConfigUtilities2 : ITaskConfigUtilities
    {
        /// <summary>As AddTask; without bCreateTaskConfigIfNotFound nothing is added to an application without task configuration.</summary>
        void AddTask(string stPouToCall, string stTaskIfAdded, string stTaskKey, int iDefaultInterval, bool bCreateAlways, bool bCreateTaskConfigIfNotFound);
    }
}
