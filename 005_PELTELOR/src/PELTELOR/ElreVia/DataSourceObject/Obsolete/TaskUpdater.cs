using System;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{
    /// <summary>
    /// Provides methods to update a task configuration with calls to a chosen POU.
    /// </summary>
    public class TaskUpdater
    {
        private int _nProjectHandle;
        private Guid _gdApplication;


        /// <summary>
        /// Initializes a new instance with a particular project handle and an embedded object,
        /// whose parent-device object or application will be used for updates.
        /// </summary>
        /// <param name="nProjectHandle">A valid project handle.</param>
        /// <param name="gdObjectAppChild">A guid of an object embedded into an application that is
        /// a child of a device or another application.</param>
        public TaskUpdater(int nProjectHandle, Guid gdObjectAppChild)
        {
            _nProjectHandle = nProjectHandle;
            // The owning application is resolved once, here. Every later lookup and every new
            // object goes under that application, not under gdObjectAppChild itself.
            _gdApplication = Utilities.GetOwningApplication(_nProjectHandle, gdObjectAppChild).ObjectGuid;
        }


        /// <summary>
        /// Adds a POU call to a task. If the POU call (or one with the same name) exists, it will not be added, 
        /// unless <paramref name="bCreateAlways"/> is set.
        /// If the project doesn't have a task configuration at the time of calling this method, 
        /// a new one will be created.
        /// If the task configuration supports only one task, the call will be added to its existing task.
        /// Otherwise a new task called as given in <paramref name="stTaskIfAdded"/> will be created for the call.
        /// If a task target defines a task with name <paramref name="stTaskKey"/>,
        /// the interval and priority will be taken from the respective defaults. 
        /// Otherwise the given interval will be taken intead and the priority will be set to the maximum possible.
        /// </summary>
        /// <param name="stPouToCall">The name of the POU to call, in the current naming convention.</param>
        /// <param name="stTaskIfAdded">The default name for a task that will be created.</param>
        /// <param name="stTaskKey">A task type identifier used to get the default interval and priority.</param>
        /// <param name="iDefaultInterval">The default task interval (only used if the selected task target does not have it own defaults).</param>
        /// <param name="bCreateAlways">If this parameter is set to <c>true</c>, the POU will be added allways, also if a caller with the same name already exists.</param>
        public void AddTask(string stPouToCall, string stTaskIfAdded, string stTaskKey, int iDefaultInterval, bool bCreateAlways)
        {
            // Both checks sit before the try block, so these argument exceptions reach the caller,
            // as do exceptions inside the try, which are rethrown.
            if (stPouToCall == null)
            {
                throw new ArgumentNullException("stPouToCall");
            }
            if (stTaskIfAdded == null)
            {
                throw new ArgumentNullException("stTaskIfAdded");
            }

            try
            {
                // Trimming happens before the duplicate check. Since the comparison is ordinal and
                // case-insensitive, " Pou " and "pou" count as the same call.
                stPouToCall = stPouToCall.Trim();

                IMetaObjectStub mosTc = FindOrCreateTaskConfig();

                if (mosTc != null)
                {
                    // With bCreateAlways set, another call is added even if one to the same POU
                    // exists.
                    if (!HasCallToPou(mosTc, stPouToCall) || bCreateAlways)
                    {
                        AddCallToPou(mosTc, stPouToCall, stTaskIfAdded, stTaskKey, iDefaultInterval);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets a meta object stub of an existing task configuration or creates one, if no TaskConfigObject was found.
        /// </summary>
        /// <returns>A meta object stub of a task configuration.</returns>
        private IMetaObjectStub FindOrCreateTaskConfig()
        {
            IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _gdApplication);
            // Only direct children of the application are searched. The first child whose type
            // implements ITaskConfigObject is used.
            foreach (Guid gdSub in mosApp.SubObjectGuids)
            {
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, gdSub);
                if (typeof(ITaskConfigObject).IsAssignableFrom(mosChild.ObjectType))
                {
                    return mosChild;
                }
            }

            // Reached only when the application has no task configuration yet. The stub is re-read
            // by the guid AddObject returns.
            ITaskConfigObject iTCO = (ITaskConfigObject)ComponentManager.Singleton.CreateInstance(Guids.TaskConfigObject);
            Guid gdNewTCO = SystemInstances.ObjectMgr.AddObject(_nProjectHandle, _gdApplication, Guid.NewGuid(), iTCO, "Task configuration", -1);
            return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, gdNewTCO);
        }


        /// <summary>
        /// Determines whether the given task configuration has a call to the given POU.
        /// </summary>
        /// <param name="mosTc">The meta object stub of a task configuration object.</param>
        /// <param name="stPou">The name of the POU to look for.</param>
        /// <returns>
        /// <c>true</c> if there is already a POU call to the given POU; otherwise, <c>false</c>.
        /// </returns>
        private bool HasCallToPou(IMetaObjectStub mosTc, string stPou)
        {
            // All tasks of the configuration are searched, not only the one a new call would go
            // into.
            foreach (Guid gdChild in mosTc.SubObjectGuids)
            {
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, gdChild);
                if (typeof(ITaskObject).IsAssignableFrom(mosChild.ObjectType))
                {
                    IMetaObject ioTask = SystemInstances.ObjectMgr.GetObjectToRead(mosChild.ProjectHandle, mosChild.ObjectGuid);
                    ITaskObject taskObj = (ITaskObject)ioTask.Object;
                    foreach (IPouObject pou in taskObj.POUs)
                    {
                        if (String.Compare(pou.Name, stPou, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Adds a call to a given POU to the first task of a given task configuration,
        /// if the task configuration supports only one task.
        /// If no such task is found, a new one will be created.
        /// </summary>
        /// <param name="mosTc">The meta object stub of a TaskConfigObject.</param>
        /// <param name="stPou">The name of the POU to call, in the current naming convention.</param>
        /// <param name="stTaskIfAdded">The default name for a task that will be created.</param>
        /// <param name="stTaskKey">A task type identifier used to get the default interval and priority.</param>
        /// <param name="iDefaultInterval">The default task interval (only used if the selected task target does not have it own defaults).</param>
        private void AddCallToPou(IMetaObjectStub mosTc, string stPou, string stTaskIfAdded, string stTaskKey, int iDefaultInterval)
        {
            ITaskObject taskObj = null;
            IMetaObject ioTask = null;

            try
            {
                // In single-tasking mode the call goes into the first existing task. If the
                // configuration has no task yet, or allows more than one, a new task named
                // stTaskIfAdded is created instead.
                if (IsSingleTasking(mosTc))
                {
                    foreach (Guid gdChild in mosTc.SubObjectGuids)
                    {
                        IMetaObjectStub mosTask = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, gdChild);
                        if (typeof(ITaskObject).IsAssignableFrom(mosTask.ObjectType))
                        {
                            ioTask = SystemInstances.ObjectMgr.GetObjectToModify(mosTask.ProjectHandle, mosTask.ObjectGuid);
                            taskObj = (ITaskObject)ioTask.Object;
                            break;
                        }
                    }
                }
                if (taskObj == null)
                {
                    // no task object found, create one
                    taskObj = (ITaskObject)ComponentManager.Singleton.CreateInstance(Guids.TaskObject);
                    // The task is added first and then opened for modification. Interval,
                    // priority, kind and unit are set on the object from that handle, not on the
                    // instance passed to AddObject.
                    Guid gdTask = SystemInstances.ObjectMgr.AddObject(mosTc.ProjectHandle, mosTc.ObjectGuid, Guid.NewGuid(), taskObj, stTaskIfAdded, -1);
                    ioTask = SystemInstances.ObjectMgr.GetObjectToModify(mosTc.ProjectHandle, gdTask);

                    string stInterval;
                    int iPriority;
                    GetIntervalAndPriority(mosTc, iDefaultInterval, stTaskKey, out stInterval, out iPriority);

                    taskObj = (ITaskObject)ioTask.Object;
                    taskObj.Interval = stInterval;
                    taskObj.Priority = iPriority.ToString();
                    taskObj.KindOf = KindOfTask.Cyclic;
                    // The interval string is always taken as milliseconds, whether it came from
                    // the target default or from iDefaultInterval.
                    taskObj.IntervalUnit = "ms";
                }

                if (taskObj != null)
                {
                    taskObj.POUs.Add(taskObj.CreatePOU(stPou));
                }
            }
            finally
            {
                // Every object opened with GetObjectToModify is handed back to SetObject, also
                // when a later step throws.
                if (ioTask != null)
                {
                    SystemInstances.ObjectMgr.SetObject(ioTask, true, null);
                }
            }
        }


        /// <summary>
        /// Gets the default interval and priority values of a task target.
        /// If the target of the task configuration doesn't define a task type with 
        /// a key same as <paramref name="stTaskKey"/>, the interval will be set to the
        /// value given with the parameter <paramref name="iDefaultInterval"/> and the priority
        /// is set to the maximum task priority of the target.
        /// </summary>
        /// <param name="mosTCO">The meta object stub of a TaskConfigObject.</param>
        /// <param name="iDefaultInterval">A default value used if the target doesn't have defaults for the given task typ.</param>
        /// <param name="stTaskKey">The task type identifier used to obtain the according defaults.</param>
        /// <param name="stInterval">The interval in ms.</param>
        /// <param name="iPriority">The priority (the lower the value the more important it is).</param>
        private void GetIntervalAndPriority(IMetaObjectStub mosTCO, int iDefaultInterval, 
            string stTaskKey, out string stInterval, out int iPriority)
        {
            IMetaObject iMoTCO = SystemInstances.ObjectMgr.GetObjectToRead(mosTCO.ProjectHandle, mosTCO.ObjectGuid);
            ITaskConfigObject2 tco2 = iMoTCO.Object as ITaskConfigObject2;
            ITargetTaskInfo3 iTargetTaskInfo = tco2 != null ? tco2.GetITargetTaskInfo() as ITargetTaskInfo3 : null;
            IApplicationDefinedTask taskTypeMinimal = iTargetTaskInfo != null 
                ? iTargetTaskInfo.GetApplicationDefinedTask(stTaskKey) : null;

            // Without target task info the priority is 0. Without a task type for stTaskKey it is
            // MaxTaskPriority. Example: no target info and iDefaultInterval 50 give interval "50"
            // and priority 0.
            iPriority = iTargetTaskInfo != null ? iTargetTaskInfo.MaxTaskPriority : 0;
            stInterval = iDefaultInterval.ToString();
            if (taskTypeMinimal != null)
            {
                iPriority = taskTypeMinimal.DefaultTaskPriority;
                // A task type with a null cycle time keeps its own default priority but uses
                // iDefaultInterval.
                if (taskTypeMinimal.CycleTimeDefault != null)
                    stInterval = taskTypeMinimal.CycleTimeDefault;
            }
        }


        /// <summary>
        /// Determines whether the given task configuration supports only one task.
        /// </summary>
        /// <param name="mosTc">The meta object stub of a task configuration.</param>
        /// <returns>
        /// <c>true</c> if the given task configuration supports only one task; otherwise, <c>false</c>.
        /// </returns>
        private bool IsSingleTasking(IMetaObjectStub mosTc)
        {
            ITaskConfigObject2 tco2 = SystemInstances.ObjectMgr.GetObjectToRead(mosTc.ProjectHandle, mosTc.ObjectGuid).Object as ITaskConfigObject2;
            ITargetTaskInfo iTargetTaskInfo = tco2 != null ? tco2.GetITargetTaskInfo() : null;
            // A missing ITaskConfigObject2 or target info counts as multi-tasking, so AddCallToPou
            // then always creates a new task.
            return (iTargetTaskInfo != null && iTargetTaskInfo.MaxNumOfTasks == 1);
        }
    }

}
