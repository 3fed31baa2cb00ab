/*
 * Makes sure the application that owns a given project object has a task calling a named POU.
 * Initialize must run first: it stores the project handle and resolves the owning application,
 * under which every later lookup happens. AddTask finds the application's task configuration
 * (creating one if allowed) and searches its tasks for the POU. If the POU is absent, or a call is
 * forced, AddTask adds the call. It uses the sole existing task on single-task targets, and
 * otherwise a new cyclic task whose interval and priority come from target task info or the
 * caller's default.
 */
using System;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.TaskConfig;

using PELTELOR.ElreVia.ApplicationObject;

using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.ObjectManagerUtilities;

namespace PELTELOR.ElreVia.TaskConfigUtilities
{
    /// <summary>
    /// Component type identifiers passed to ComponentManager.CreateInstance to create the helper,
    /// task and task configuration objects.
    /// </summary>
    static class Guids
    {
        internal static readonly Guid ObjectManagerUtilities = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");
        
        internal static readonly Guid TaskObject = new Guid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}");

        internal static readonly Guid TaskConfigObject = new Guid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}");
    }
    
    
    [TypeGuid("{2E14C805-0529-4776-A96F-EC7446113CB4}")] 
    public class TaskConfigUtilities : PELTELOR.ElreVia.TaskConfigUtilities.ITaskConfigUtilities2
    {
        /// <summary>
        /// Both fields are set by Initialize and must be valid before AddTask runs.
        /// </summary>
        int _nProjectHandle;
        Guid _gdApplication;
        public void Initialize(int nProjectHandle, Guid gdObjectAppChild)
        {
            _nProjectHandle = nProjectHandle;
            
            IObjectManagerUtilities oMgrUtils = ((IObjectManagerUtilities)(ComponentManager.Singleton.CreateInstance(Guids.ObjectManagerUtilities)));
            // The application is found as the owning object of type IApplicationObject; the task
            // configuration is later searched for and created directly beneath its guid.
            IMetaObjectStub mosApplication = oMgrUtils.FindOwningObject(nProjectHandle, gdObjectAppChild, typeof(IApplicationObject));
            _gdApplication = mosApplication.ObjectGuid;
        }

        public void AddTask(string stPouToCall, string stTaskIfAdded, string stTaskKey, int iDefaultInterval, bool bCreateAlways)
        {
            // This overload always allows a missing task configuration to be created.
            AddTask(stPouToCall, stTaskIfAdded, stTaskKey, iDefaultInterval, bCreateAlways, true);
        }

        public void AddTask(string stPouToCall, string stTaskIfAdded, string stTaskKey, int iDefaultInterval, bool bCreateAlways, bool bCreateTaskConfigIfNotFound)
        {
            if(stPouToCall == null)
                throw new ArgumentNullException("stPouToCall");
            if (stTaskIfAdded == null)
                throw new ArgumentNullException("stTaskIfAdded");
            try
            {
                // Only the POU name is trimmed, so the existence check and the new call both use
                // the trimmed name.
                stPouToCall = stPouToCall.Trim();                
                IMetaObjectStub mosTC = FindOrCreateTaskConfig(bCreateTaskConfigIfNotFound);
                // Null only when no task configuration exists and creation was disabled; the
                // request is then dropped without an error.
                if (mosTC != null)
                {
                    // With bCreateAlways the call is added even when one exists, which can leave
                    // the same POU in more than one task.
                    if (!HasCallToPou(mosTC, stPouToCall) || bCreateAlways)
                    {
                        AddCallToPou(mosTC, stPouToCall, stTaskIfAdded, stTaskKey, iDefaultInterval);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private IMetaObjectStub FindOrCreateTaskConfig(bool bCreateTaskConfigIfNotFound)
        {
            IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(this._nProjectHandle, _gdApplication);

            // The first child implementing ITaskConfigObject is returned; any further ones are
            // ignored.
            foreach (Guid gdChild in mosApp.SubObjectGuids)
            {
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(this._nProjectHandle, gdChild);
                if (typeof(ITaskConfigObject).IsAssignableFrom(mosChild.ObjectType))
                {
                    return mosChild;
                }
            }
            if (bCreateTaskConfigIfNotFound)
            {
                ITaskConfigObject tco = (ITaskConfigObject)ComponentManager.Singleton.CreateInstance(Guids.TaskConfigObject);
                Guid gdNewObject = SystemInstances.ObjectMgr.AddObject(this._nProjectHandle, _gdApplication, Guid.NewGuid(), tco, "Task configuration", -1);
                return SystemInstances.ObjectMgr.GetMetaObjectStub(this._nProjectHandle, gdNewObject);
            }
            else 
            {
                return null;
            }
        }

        private bool HasCallToPou(IMetaObjectStub mosTc, string stPou)
        {
            foreach (Guid gd in mosTc.SubObjectGuids)
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(this._nProjectHandle, gd);
                if (typeof(ITaskObject).IsAssignableFrom(mos.ObjectType))
                {
                    // Read access is enough here because tasks are only inspected.
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                    ITaskObject to = (ITaskObject)mo.Object;

                    foreach (IPouObject pouOb in to.POUs)
                    {
                        // Case-insensitive ordinal match, so "PLC_PRG" and "plc_prg" count as the
                        // same POU.
                        if (String.Compare(pouOb.Name, stPou, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void AddCallToPou(IMetaObjectStub mosTc, string stPou, string stTaskIfAdded, string stTaskKey, int iDefaultInterval)
        {
            ITaskObject to = null;
            IMetaObject mo = null;

            try
            {
                ///has it any Task-Objects yet? If not, create one...                
                if (IsSingleTasking(mosTc))
                {
                    // On a target limited to one task, the call goes into the first existing task.
                    // On other targets, or when no task exists yet, a new task is created on every
                    // call.
                    foreach (Guid gd in mosTc.SubObjectGuids)
                    {
                        IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(this._nProjectHandle, gd);
                        if (typeof(ITaskObject).IsAssignableFrom(mos.ObjectType))
                        {
                            // The modifiable object must be committed; the finally block below
                            // does this through SetObject.
                            mo = SystemInstances.ObjectMgr.GetObjectToModify(mos.ProjectHandle, mos.ObjectGuid);
                            to = (ITaskObject)mo.Object;
                            break;
                        }
                    }
                }

                if (to == null)
                {
                    to = (ITaskObject)ComponentManager.Singleton.CreateInstance(Guids.TaskObject);
                    Guid gdNewObject = SystemInstances.ObjectMgr.AddObject(mosTc.ProjectHandle, mosTc.ObjectGuid, Guid.NewGuid(), to, stTaskIfAdded, -1);
                    mo = SystemInstances.ObjectMgr.GetObjectToModify(mosTc.ProjectHandle, gdNewObject);

                    string stInterval;
                    int iPriority;
                    // Interval and priority come from the task configuration's target info,
                    // falling back to iDefaultInterval.
                    GetIntervalAndPriority(mosTc, iDefaultInterval, stTaskKey, out stInterval, out iPriority);
                    
                    to = (ITaskObject)mo.Object;
                    to.Interval = stInterval;
                    to.Priority = "" + iPriority;
                    to.KindOf = KindOfTask.CYCLIC;
                    to.IntervalUnit = "ms";
                }

                if (to != null)
                {
                    to.POUs.Add(to.CreatePOU(stPou));
                }
            }
            finally
            {
                // The commit runs even when a later step throws, so a task created before a
                // failing CreatePOU is still saved.
                if (mo != null)
                {
                    SystemInstances.ObjectMgr.SetObject(mo, true, null);
                }
            }
        }

        /// <summary>
        /// Priority starts at the target's MaxTaskPriority, or 0 without target info, and the
        /// interval starts at iDefaultInterval as text. An application-defined task matching
        /// stTaskKey overrides the priority and, if its CycleTimeDefault is non-null, the interval.
        /// Example: default 20, MaxTaskPriority 31 and no match give "20" and 31. A match with
        /// priority 5 and a null cycle time gives "20" and 5.
        /// </summary>
        private void GetIntervalAndPriority(IMetaObjectStub mosTCO, int iDefaultInterval, string stTaskKey, out string stInterval, out int iPriority)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mosTCO.ProjectHandle, mosTCO.ObjectGuid);
            ITaskConfigObject2 tco = mo.Object as ITaskConfigObject2;
            // Target info that lacks ITargetTaskInfo3 yields null here, so no task definition is
            // looked up and the priority falls to 0.
            ITargetTaskInfo3 ti = (tco != null ? tco.GetITargetTaskInfo() : null) as ITargetTaskInfo3;
            IApplicationDefinedTask td = (ti != null ? ti.GetApplicationDefinedTask(stTaskKey) : null);

            iPriority = (ti != null ? ((ITargetTaskInfo)ti).MaxTaskPriority : 0);
            stInterval = "" + iDefaultInterval;

            if (td != null)
            {
                iPriority = td.DefaultTaskPriority;
                if (td.CycleTimeDefault != null)
                {
                    stInterval = td.CycleTimeDefault;
                }
            }
        }

        private bool IsSingleTasking(IMetaObjectStub mosTc)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mosTc.ProjectHandle, mosTc.ObjectGuid);
            ITaskConfigObject2 tco = mo.Object as ITaskConfigObject2;
            ITargetTaskInfo ti = (tco != null ? tco.GetITargetTaskInfo() : null);
            
            // False when no target info is available, which makes AddCallToPou create a new task.
            return ti != null && ti.MaxNumOfTasks == 1;
        }
    }        
}
