/*
 * Holds the task configuration of an application and turns it into the XML language model used to
 * compile its tasks. The task list is not kept in a field: the Tasks property rebuilds it from the
 * child objects of the attached meta object on every access. GetLanguageModel first runs
 * CheckTaskConfig, which refreshes the cached target task info from the nearest device ancestor.
 * If any check fails, it emits a single error POU. Otherwise it emits the task list, one POU per
 * task, implicit data types, global variables, setup POUs, system-event code and profiler code.
 * Static handlers keep language models current when task objects are removed or devices change.
 */
namespace PELTELOR.ElreVia.TaskConfigObject
{
	#region Using directives

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using TaskConfig;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ProjectCompare;

	
	#endregion

	/// <summary>
	/// Serialization and duplication are driven by the attributes on the fields. The static Guid
	/// property reads the TypeGuid declared here back through reflection.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}")]
	public class TaskConfigObject : GenericObject2, ITaskConfigObject4, IGenericObject, ILanguageModelProvider, IHasLocalizedDisplayName
	{
		/// <summary>
		/// Written as the "slot" attribute of every task POU and of the error POU. The setup call
		/// POU writes its own literal "30000" as "download_slot", so changing this constant leaves
		/// that attribute as it is.
		/// </summary>
		private static readonly int TASKCONFIG_SLOT = 30000;

        /// <summary>
        /// ProfilingSupported looks this type up in the plug-in cache. If the lookup fails once,
        /// profiling stays disabled through the static flag s_bProfilingPlugInMissing.
        /// </summary>
        private static Guid ENABLE_PROFILING_GUID = new Guid("{14560DFC-A2E7-4398-B1B6-35C01F4F5E1C}");
        /// <summary>
        /// Used twice by InsertLibrary: to create the placeholder resolution plug-in, and as the
        /// resolver id passed to LoadPlaceholderLibrary.
        /// </summary>
        private static readonly Guid GUID_PLACEHOLDERRESOLUTION = new Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}");

		#region Member Variables

        /// <summary>
        /// Set through MetaObject. Tasks, GetLanguageModel, FindDeviceObject and the system-event
        /// code all dereference it for the project handle, object guid or parent guid, so the
        /// object must be attached before any of them run.
        /// </summary>
        private IMetaObject _metaObject;
        /// <summary>
        /// Created in the constructor with a back reference to this configuration. Its GenerateCode
        /// writes the profiler part at the end of a valid language model.
        /// </summary>
        private ProfilerConfigObject _profilerObject;
        private LanguageModelContents LanguageModelContents;
        /// <summary>
        /// Null until SetTargetTaskInfo runs, then replaced by a new object on each call.
        /// CheckTaskConfig and GetITargetTaskInfo refresh it. AddSystemEventsLanguageModel only
        /// reads whatever the last refresh left.
        /// </summary>
        private NewTargetTaskInfo _targetTaskInfo;

        /// <summary>
        /// Override the comparison mode for serializing collections to make sure that
        /// the libraries version is kept
        /// </summary>
        /// <param name="valueName">The name of the serialized value.</param>
        /// <param name="info">The actual storage version info. May be null.</param>
        /// <param name="forceLegacy">If true, a legacy serialization mode should be used.</param>
        /// <param name="reporter">An error reporter. May be null.</param>
        /// <returns>The to be used comparison mode.</returns>
        public override GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName,
																							IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter)
        {
            if (this.IsCompatibilitySerializationMember(valueName)
                && (forceLegacy || this.IsCompatibilitySerializationVersion(info)))
            {
                // Only the external event list ever gets this mode from this override. Every other
                // collection is left to the base class decision.
                return GenericCollectionSerializationMode.Compatibility;
            }
            else
            {
                // Every other value name, and newer archive versions, use the inherited behaviour
                // unchanged.
                return base.GetGenericCollectionSerializationMode(valueName, info, forceLegacy, reporter);
            }
        }

        /// <summary>
        /// Determines if valueName refers to the collection that 
        /// should use compatibility serialization.
        /// </summary>
        /// <param name="valueName">The name of the serialized value.</param>
        /// <returns>True if valueName refers to the collection that should use compatibility serialization</returns>
        private bool IsCompatibilitySerializationMember(string valueName)
        {
            // Exact, case-sensitive match against the DefaultSerialization name of
            // _externalEvents. If that serialized name is renamed, this string must be renamed
            // with it.
            return valueName == "ExternalEventList";
        }

        private bool IsCompatibilitySerializationVersion(IArchiveVersionInfo info)
        {
            // A null version info never counts as an old version, so without forceLegacy a missing
            // info keeps the default mode.
            return info != null
                && info.GetTargetVersion(this) < new Version(3, 5, 1, 0);
        }

		#region serialized value names ...Serialization

		/// <summary>
		/// A list of the older Task objects kept for storage. The Tasks property does not read it.
		/// ConvertOldTasks empties it and moves its entries out as separate child task objects.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("TaskConfigurationList")]
		TaskList _tasks;

        /// <summary>
        /// Obsolete list kept only so stored data still round-trips. It is handed out unchanged by
        /// the obsolete SystemEvents property.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("SystemEventList")]
        [Obsolete("DO NOT USE. Use ISysEvent instead.")]
        SystemEventList _systemEvents;


        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.3.1.0")]
        [DefaultSerialization("ExternalEventList")]
        List<string> _externalEvents;

        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("alSysEventList")]
        [StorageDefaultValue(null)]
        List<ISysEvent> _alSysEventList;




        /// <summary>
        /// Carries only a duplication attribute, so it is cloned with the object but has no
        /// serialization name of its own.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
        LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();
		/// <summary>
		/// A fresh guid per instance with no serialization attribute. It is used as both "id" and
		/// "task-id" of the error POU, and its language model entry is removed whenever the
		/// configuration is valid again.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		Guid _errorGuid = Guid.NewGuid();

		#endregion

        /// <summary>
        /// While this stays Guid.Empty, GetLanguageModel returns null and produces nothing, so it
        /// must be assigned before any code is generated. All id fields like this one are ignored
        /// by project comparison.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("enum_guid")]
		[DefaultComparison("enum_guid", ComparisonRelevance.Ignore)]
		[DefaultDuplication(DuplicationMethod.Clone)]
		public Guid KIND_OF_TASK_ENUM_GUID = Guid.Empty;

        /// <summary>
        /// Id of the "_Implicit_Jitter_Distribution" data type written by GetLanguageModel. Cloned
        /// on duplication and ignored in comparison.
        /// </summary>
        [DefaultSerialization("jitter_distribution_guid")]
		[DefaultComparison("jitter_distribution_guid", ComparisonRelevance.Ignore)]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid JITTER_DISTRIBUTION_STRUCT_GUID = Guid.Empty;

        /// <summary>
        /// Id of the "_Implicit_Task_Info" data type. The interface text stored under this id is
        /// picked from byte support and compiler version.
        /// </summary>
        [DefaultSerialization("task_struct_guid")]
        [DefaultComparison("task_struct_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.3.0.0")]
        public Guid TASK_STRUCT_GUID = Guid.Empty;

        /// <summary>
        /// Id of the "_Implicit_Task_Config_Info" data type, whose interface comes from
        /// CreateTaskConfigInfoStruct.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("task_config_info_guid")]
		[DefaultComparison("task_config_info_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid TASK_CONFIG_INFO_STRUCT_GUID = Guid.Empty;

		/// <summary>
		/// Id of the global interface "_Implicit_Task_Config_Variables", which GetLanguageModel
		/// writes with online change inhibited.
		/// </summary>
		[DefaultSerialization("task_global_vars_guid")]
		[DefaultComparison("task_global_vars_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.3.0.0")]
        public Guid TASK_GLOBAL_VARS_GUID = Guid.Empty;

		/// <summary>
		/// Id of the "__Setup__Call__POU" program emitted in a valid language model.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("setup_call_pou_guid")]
		[DefaultComparison("setup_call_pou_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid SETUP_CALL_POU_GUID = Guid.Empty;

		/// <summary>
		/// Id of the external "__sys__setup__tasks" POU, which is written with an interface but no
		/// body.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("sys_setup_pou_guid")]
		[DefaultComparison("sys_setup_pou_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid SYS_SETUP_POU_GUID = Guid.Empty;

		/// <summary>
		/// One of the profiler ids. This class only stores, serializes and clones it; the
		/// ProfilerConfigObject built in the constructor receives this instance.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("profiler_global_vars_guid")]
		[DefaultComparison("profiler_global_vars_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid PROFILER_GLOBAL_VARS_GUID = Guid.Empty;

		/// <summary>
		/// Profiler id; only stored, serialized and cloned here, like the other profiler ids.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("profiler_init_code_guid")]
		[DefaultComparison("profiler_init_code_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid PROFILER_INIT_CODE_GUID = Guid.Empty;

		/// <summary>
		/// Profiler id; only stored, serialized and cloned here, like the other profiler ids.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("profiler_cycle_code_guid")]
		[DefaultComparison("profiler_cycle_code_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid PROFILER_CYCLE_CODE_GUID = Guid.Empty;

		/// <summary>
		/// Profiler id; only stored, serialized and cloned here, like the other profiler ids.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("profiler_fb_guid")]
		[DefaultComparison("profiler_fb_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid PROFILER_FB_GUID = Guid.Empty;

		/// <summary>
		/// Profiler id; only stored, serialized and cloned here, like the other profiler ids.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("profiler_method_reset_guid")]
		[DefaultComparison("profiler_method_reset_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid PROFILER_METHOD_RESET_GUID = Guid.Empty;

		/// <summary>
		/// Profiler id; only stored, serialized and cloned here, like the other profiler ids.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("profiler_method_starttiming_guid")]
		[DefaultComparison("profiler_method_starttiming_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid PROFILER_METHOD_STARTTIMING_GUID = Guid.Empty;

		/// <summary>
		/// Profiler id; only stored, serialized and cloned here, like the other profiler ids.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("profiler_method_stoptiming_guid")]
		[DefaultComparison("profiler_method_stoptiming_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid PROFILER_METHOD_STOPTIMING_GUID = Guid.Empty;

		/// <summary>
		/// Profiler id; only stored, serialized and cloned here, like the other profiler ids.
		/// </summary>
		[StorageVersion("3.3.0.0")]
        [DefaultSerialization("profiler_iectaskgetprofiling_guid")]
		[DefaultComparison("profiler_iectaskgetprofiling_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
		public Guid PROFILER_IECTASKGETPROFILING_GUID = Guid.Empty;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("sysevents_global_vars_guid")]
        [DefaultComparison("sysevents_global_vars_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageIgnorable]
        public Guid SYSEVENTS_GLOBAL_VARS_GUID = Guid.Empty;

		/// <summary>
		/// Id of the "__SystemEventHandlerFB" POU. The four system-event methods name it as their
		/// "pou-id", so it must be assigned together with them.
		/// </summary>
		[StorageVersion("3.5.1.0")]
        [DefaultSerialization("sysevents_functionsblock_guid")]
        [DefaultComparison("sysevents_functionsblock_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageIgnorable]
		public Guid SYSEVENTS_FUNCTIONBLOCK_GUID = Guid.Empty;

		/// <summary>
		/// Id of the FB_INIT method of the system event handler block.
		/// </summary>
		[StorageVersion("3.5.1.0")]
        [DefaultSerialization("sysevents_fbinit_method_guid")]
        [DefaultComparison("sysevents_fbinit_method_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageIgnorable]
		public Guid SYSEVENTS_FB_INIT_METHOD_GUID = Guid.Empty;

		/// <summary>
		/// Id of the FB_EXIT method of the system event handler block.
		/// </summary>
		[StorageVersion("3.5.1.0")]
        [DefaultSerialization("sysevents_fbexit_method_guid")]
        [DefaultComparison("sysevents_fbexit_method_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageIgnorable]
		public Guid SYSEVENTS_FB_EXIT_METHOD_GUID = Guid.Empty;

		/// <summary>
		/// Id of the EventCallback method of the system event handler block.
		/// </summary>
		[StorageVersion("3.5.1.0")]
        [DefaultSerialization("sysevents_eventcallback_method_guid")]
        [DefaultComparison("sysevents_eventcallback_method_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageIgnorable]
		public Guid SYSEVENTS_EVENTCALLBACK_METHOD_GUID = Guid.Empty;

		/// <summary>
		/// Id of the "__getReset" entry written as a method of the handler block.
		/// </summary>
		[StorageVersion("3.5.1.0")]
        [DefaultSerialization("sysevents_resetget_property_guid")]
        [DefaultComparison("sysevents_resetget_property_guid", ComparisonRelevance.Ignore)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageIgnorable]
		public Guid SYSEVENTS_EVENTRESETGET_PROPERTY_GUID = Guid.Empty;

        /// <summary>
        /// Guard against reentrant generation. It holds this object's guid while GetLanguageModel
        /// runs and is reset in its finally block.
        /// </summary>
        private Guid _currentGuid = Guid.Empty;

		#endregion
		#region Constructor

		/// <summary>
		/// Only _tasks, _systemEvents, the profiler object and the language model helper are
		/// created here. The external and system event lists stay null, and _targetTaskInfo stays
		/// null until the first SetTargetTaskInfo.
		/// </summary>
		public TaskConfigObject()
		{
			_tasks                = new TaskList();
            _systemEvents = new SystemEventList();
			_profilerObject       = new ProfilerConfigObject(this);
			// Explicitly null so that code before the first refresh sees no target info rather
			// than stale data.
			_targetTaskInfo       = null;

            // The helper gets a back reference; it backs both Checker and the code generation.
            this.LanguageModelContents = new LanguageModelContents(this);
		}
		
		#endregion
        #region static functions

        /// <summary>
        /// Runs once per type before first use. It wires the static handlers into global managers
        /// and never detaches them, so they react for every project, not just one configuration.
        /// </summary>
        static TaskConfigObject()
		{
            // Every object removal in any project reaches OnObjectRemoved, which filters for task
            // objects itself.
            SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectRemoved);
			// The device manager is optional. When it is not registered, device updates are not
			// tracked and system event descriptions are not refreshed.
			IDeviceManager deviceMgr = (IDeviceManager) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
			if (deviceMgr != null)
			{
				deviceMgr.DeviceUpdated += new DeviceEventHandler(OnDeviceUpdated);
			}
        }


		#endregion
		#region ITaskConfigObject Members

		/// <summary>
		/// Each access reloads every child of the meta object for reading and keeps only the task
		/// objects, so callers that read Tasks repeatedly repeat that work.
		/// </summary>
		public ITaskObject[] Tasks
		{
			get {

                // ArrayList collects the matches first, because the number of task children is not
                // known up front.
                ArrayList alTasks = new ArrayList();

                // Reads the attached meta object directly, so a detached configuration fails here
                // with a null reference.
                Guid[] asubobjectguid = _metaObject.SubObjectGuids;

				foreach (Guid g in asubobjectguid)
				{
					// Each child is opened read-only. Non-task children such as other object types
					// are skipped by the following type test.
					IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, g);
					object childObject = metaObj.Object;
					if (childObject is TaskConfig.ITaskObject)
						alTasks.Add(childObject);
				}
				// Array sized exactly to the matches. Without sorting, it follows the order of
				// SubObjectGuids.
				ITaskObject[] aTasks = new ITaskObject[alTasks.Count];
				alTasks.CopyTo(aTasks);


                #region Sortierung nach Alphabet
                    // If no compiler version manager is registered, the tasks keep their child
                    // order.
                    ICompilerVersionManager cmanager = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

                    if (cmanager != null && cmanager.CompilerVersionToUse() >= new Version(3, 3, 0, 0))
                    {
                        // sortiere die Liste der Tasks nach dem Namen
                        SortedList sortTasks = new SortedList();
                        // SortedList uses the default comparer and rejects duplicate keys with
                        // ArgumentException, so two tasks with the same name make this getter
                        // throw while sorting is active.
                        foreach (ITaskObject task in aTasks)
                        {
                            // The task name is the sort key. For example, tasks "Slow", "Fast",
                            // "Main" come out as "Fast", "Main", "Slow".
                            sortTasks.Add(task.Name, task);
                        }
                        // Values come out in key order and overwrite the whole array, since both
                        // hold the same number of entries.
                        sortTasks.Values.CopyTo(aTasks, 0);
                    }
                 #endregion

				
				return aTasks;
			}
		}

		/// <summary>
		/// Validation helpers live on the same object that generates the language model, so checks
		/// and generated text share one implementation.
		/// </summary>
		public ITaskChecker Checker
		{
			get
			{
                return this.LanguageModelContents;
			}
		}
		
		[Obsolete("DO NOT USE. Use SystemEventList instead.")]
		public ISystemEventList SystemEvents
		{
			get
			{
				// Returns the stored list itself rather than a copy.
				return _systemEvents;
			}
		}
        [Obsolete("DO NOT USE. Use ISysEvent instead.")]
		public ISystemEvent CreateSystemEvent()
		{
            // Always returns null; no event is created.
            return null;
		}


        /// <summary>
        /// The getter never returns null. With no stored list it gives an empty one, otherwise a
        /// new list holding the same event references. Adding or removing entries does not touch
        /// the stored list, but changing an event's properties does.
        /// </summary>
        public List<ISysEvent> SystemEventList
        {
            get
            {
                List<ISysEvent> alSysEventList = new List<ISysEvent>();
                if (this._alSysEventList != null)
                {
                    alSysEventList.AddRange(this._alSysEventList);
                }
                return alSysEventList;
            }
            set
            {

                // Element ids are created only for a non-null value and only while the meta object
                // is open for modification. Each one is created only if still empty, so ids
                // written earlier stay stable across assignments.
                if (value != null && this._metaObject.IsToModify)
                {
                    if (this.SYSEVENTS_FUNCTIONBLOCK_GUID == System.Guid.Empty)
                    {
                        this.SYSEVENTS_FUNCTIONBLOCK_GUID = System.Guid.NewGuid();
                    }
                    if (this.SYSEVENTS_FB_INIT_METHOD_GUID == System.Guid.Empty)
                    {
                        this.SYSEVENTS_FB_INIT_METHOD_GUID = System.Guid.NewGuid();
                    }
                    if (this.SYSEVENTS_FB_EXIT_METHOD_GUID == System.Guid.Empty)
                    {
                        this.SYSEVENTS_FB_EXIT_METHOD_GUID = System.Guid.NewGuid();
                    }
                    if (this.SYSEVENTS_EVENTCALLBACK_METHOD_GUID == System.Guid.Empty)
                    {
                        this.SYSEVENTS_EVENTCALLBACK_METHOD_GUID = System.Guid.NewGuid();
                    }
                    if (this.SYSEVENTS_EVENTRESETGET_PROPERTY_GUID == System.Guid.Empty)
                    {
                        this.SYSEVENTS_EVENTRESETGET_PROPERTY_GUID = System.Guid.NewGuid();
                    }
                    if (this.SYSEVENTS_GLOBAL_VARS_GUID == System.Guid.Empty)
                    {
                        this.SYSEVENTS_GLOBAL_VARS_GUID = System.Guid.NewGuid();
                    }
                }


                // The stored list is replaced by a fresh copy, so later changes to the caller's
                // list do not leak in. A null value reaches AddRange, which throws
                // ArgumentNullException after the field was already reset to an empty list.
                this._alSysEventList = new List<ISysEvent>();
                this._alSysEventList.AddRange(value);
            }
        }
		#endregion
		#region IGenericObject implementation
		
		public IMetaObject MetaObject
		{
			get
			{
				return _metaObject;
			}
			set
			{
				// Assigned by the object framework. Most members depend on this value being set.
				_metaObject = value;

			}
		}

		/// <summary>
		/// Moves the older Task entries into new child task objects created from a component. It
		/// walks the copy from the end so RemoveAt(i) never shifts entries not yet processed. On
		/// failure, the unconverted entries go back into _tasks.
		/// </summary>
		private void ConvertOldTasks()
		{
			// With no older tasks there is nothing to convert and _tasks stays as it is.
			if (_tasks.Count > 0)
			{
				ArrayList aCopy = new ArrayList();
				aCopy.AddRange(_tasks);
				// Cleared up front; every failure path below refills it from aCopy.
				_tasks.Clear();

				for (int i = aCopy.Count - 1; i >= 0; i--)
				{
					Task t = aCopy[i] as Task;
					// Component type id of the task object created for each converted entry.
					Guid guidCompilerTask = new Guid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}");

					// If the component cannot be created, every entry still in aCopy goes back
					// into _tasks. Entries converted on earlier passes were already removed from
					// aCopy, so they are not restored.
					ITaskObject icompilerTask = (ITaskObject)ComponentManager.Singleton.CreateInstance(guidCompilerTask);
					if (icompilerTask == null)
					{
						foreach (Task tOld in aCopy)
							_tasks.Add(tOld);
						return;
					}

					// Kind and priority are copied as they are; priority remains a string.
					icompilerTask.KindOf         = t.KindOf;
					icompilerTask.Priority       = t.Priority;

					{
						icompilerTask.Watchdog.Enabled  = t.Watchdog.Enabled;
						icompilerTask.Watchdog.Time     = t.Watchdog.Time;
						icompilerTask.Watchdog.TimeUnit = t.Watchdog.TimeUnit;
						
						// A sensitivity the checker rejects is replaced by "1" rather than carried
						// over; valid values are copied unchanged.
						if (!Checker.CheckSensitivity(t.Watchdog.Sensitivity))
							icompilerTask.Watchdog.Sensitivity = "1";
						else
							icompilerTask.Watchdog.Sensitivity = t.Watchdog.Sensitivity;
					}
					{
						// Interval, unit and both event symbols are copied without validation.
						icompilerTask.Interval     = t.Interval;
						icompilerTask.IntervalUnit = t.IntervalUnit;
						icompilerTask.Event        = t.Event;
						icompilerTask.ExternalEvent = t.ExternalEvent;
					}
					
					// Each stored POU reference becomes a new POU object created by name on the
					// new task.
					foreach (Pou p in t.POUs)
					{
						IPouObject pouNew = icompilerTask.CreatePOU(p.Name);
						icompilerTask.POUs.Add(pouNew);
					}

					// Only used inside the catch block to restore entries.
					int idx   = 0;
					try 
					{
						// Drops the language model entries keyed by the old task's event POU guid
						// and task guid before the new child object exists.
						RemoveFromLanguageModel(_metaObject.ProjectHandle, t.EventPOUGuid);
						RemoveFromLanguageModel(_metaObject.ProjectHandle, t.TaskGuid);

                        // The new task becomes a child of this configuration under a fresh guid,
                        // named after the old task.
                        SystemInstances.ObjectMgr.AddObject(MetaObject.ProjectHandle, MetaObject.ObjectGuid, Guid.NewGuid(), (IObject)icompilerTask, t.Name, -1);
						// Removed from the copy only after AddObject succeeded, so a failing
						// AddObject leaves this entry among those put back.
						aCopy.RemoveAt(i);
						// Requests regeneration of this configuration's language model after each
						// converted task.
						UpdateLanguageModel(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
					}
					catch 
					{
						// Every entry not yet removed from the copy, including the one that
						// failed, is restored, and conversion stops. Tasks already added as
						// children stay added.
						for (idx = 0; idx < aCopy.Count; idx++)
						{
							_tasks.Add(aCopy[idx] as Task);
						}
						break;
					}
				}

			}
		}

		public IEmbeddedObject[] EmbeddedObjects
		{
			// Always null; no embedded objects are provided.
			get { return null; }
		}

		public static Guid Guid
		{
			get 
			{
				// Indexing [0] relies on the TypeGuid attribute declared on this class.
				return ( (TypeGuidAttribute)(typeof(TaskConfigObject).GetCustomAttributes(typeof(TypeGuidAttribute),false))[0]).Guid;
			}
		}

        public Guid Namespace
        {

            get
            {
                // Always the empty guid.
                return System.Guid.Empty;
            }
        }

        public string LocalizedDisplayName
        {
            get
            {
                // Reads the display name from the resource table, under the key
                // "TaskConfigObjectName".
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TaskConfigObjectName");
            }
        }

	    public override void BeforeSerialize()
		{
			// Only forwards to the base implementation.
			base.BeforeSerialize();
		}

		public override void AfterDeserialize()
		{
			// Only forwards to the base implementation.
			base.AfterDeserialize();
		}

		#endregion
		#region work functions    

		/// <summary>
		/// Runs every check rather than stopping at the first failure. Each failure appends one
		/// error line to stErrors and clears bNoError, so the caller gets the full list. The target
		/// info is refreshed first because every limit below is read from it.
		/// </summary>
		private bool CheckTaskConfig(out string stErrors)
		{
            SetTargetTaskInfo();

            bool bNoError = true;
            stErrors = string.Empty;

            // No tasks at all is an error, reported against the configuration itself.
            if (this.Tasks.Length == 0)
            {
                string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrNoTaskDefined");
                stErrors += LanguageModelContents.GetErrorLine(MetaObject.ObjectGuid, MetaObject.Name, PositionInfo.NONE, stMessage);
                bNoError = false;
            }

			// Total task count against the target maximum; the kind-specific limits follow.
			if(this.Tasks.Length > _targetTaskInfo.MaxNumOfTasks)
			{
				string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrMaxTasksReached");
				stErrors += LanguageModelContents.GetErrorLine(MetaObject.ObjectGuid, MetaObject.Name, PositionInfo.NONE, stMessage);
				bNoError = false;
			}

			// An unsupported kind gets a limit of zero. For example, with SupportInterval false,
			// one cyclic task gives 1 > 0 and is reported.
			int iMaxIntervalTasks = _targetTaskInfo.SupportInterval ? _targetTaskInfo.MaxIntervalTasks : 0;
            if(this.NumOfTasks(KindOfTask.Cyclic) > iMaxIntervalTasks)
            {
                string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrMaxCyclicTasksReached");
                stErrors += LanguageModelContents.GetErrorLine(MetaObject.ObjectGuid, MetaObject.Name, PositionInfo.NONE, stMessage);
                bNoError = false;
            }

			// Same pattern for freewheeling tasks.
			int iMaxFreewheelingTasks = _targetTaskInfo.SupportFreewheeling ? _targetTaskInfo.MaxFreeTasks : 0;
			if(this.NumOfTasks(KindOfTask.Freewheeling) > iMaxFreewheelingTasks)
			{
				string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrMaxFreewheelingTasksReached");
				stErrors += LanguageModelContents.GetErrorLine(MetaObject.ObjectGuid, MetaObject.Name, PositionInfo.NONE, stMessage);
				bNoError = false;
			}

            // Same pattern for event tasks.
            int iMaxEventTasks = _targetTaskInfo.SupportEvent ? _targetTaskInfo.MaxEventTasks : 0;
			if(this.NumOfTasks(KindOfTask.Event) > iMaxEventTasks)
			{
				string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrMaxEventTasksReached");
				stErrors += LanguageModelContents.GetErrorLine(MetaObject.ObjectGuid, MetaObject.Name, PositionInfo.NONE, stMessage);
				bNoError = false;
			}

            // Same pattern for status tasks.
            int iMaxStatusTasks = _targetTaskInfo.SupportStatus ? _targetTaskInfo.MaxStatusTasks : 0;
			if(this.NumOfTasks(KindOfTask.Status) > iMaxStatusTasks)
			{
				string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrMaxStatusTasksReached");
				stErrors += LanguageModelContents.GetErrorLine(MetaObject.ObjectGuid, MetaObject.Name, PositionInfo.NONE, stMessage);
				bNoError = false;
			}

            // Same pattern for external event tasks; note its resource key has no "Err" prefix,
            // unlike the others.
            int iMaxExternalEvents = _targetTaskInfo.SupportExternal ? _targetTaskInfo.MaxExternalEvents : 0;
			if(this.NumOfTasks(KindOfTask.External) > iMaxExternalEvents)
			{
				string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxExternalEventTasksReached");
				stErrors += LanguageModelContents.GetErrorLine(MetaObject.ObjectGuid, MetaObject.Name, PositionInfo.NONE, stMessage);
				bNoError = false;
			}

			// Records names already reported as duplicates, so each repeated name produces one
			// error however many tasks share it.
			Hashtable alreadyUsedNames = new Hashtable();
            foreach (ITaskObject item in this.Tasks)
            {
                // The cast to ITaskObject2 throws InvalidCastException for a task object that does
                // not implement it. Error lines are located by the meta object name, while the
                // checks read ITaskObject.Name.
                ITaskObject2 taskObject = (ITaskObject2)item;
                string taskName = taskObject.MetaObject.Name;
                Guid taskObjectGuid = taskObject.MetaObject.ObjectGuid;

                //CheckTaskName
                if (!Checker.CheckTaskName(((ITaskObject)taskObject).Name))
                {
                    string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrIdentifierExpected");
                    stMessage = string.Format(stMessage, ((ITaskObject)taskObject).Name);
                    stErrors += LanguageModelContents.GetErrorLine(taskObjectGuid, taskName, PositionInfo.TASK_NAME, stMessage);
                    bNoError = false;
                }

                //CheckPriority				
				bool bInvalidPrio = true;
				// Implicit tasks are checked against the fixed bounds -31 and 62. All other tasks
				// use the target's minimum and maximum priority.
				if(!taskObject.Implicit)
				{
                    bInvalidPrio = !Checker.CheckPriority(((ITaskObject)taskObject).Priority, _targetTaskInfo.MinTaskPriority, _targetTaskInfo.MaxTaskPriority);
				}
				else
				{
					bInvalidPrio = !Checker.CheckPriority(((ITaskObject)taskObject).Priority, -31, 62);
				}
				if(bInvalidPrio)
				{
					string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrInvalidTaskPriority");
					stErrors += LanguageModelContents.GetErrorLine(taskObjectGuid, taskName, PositionInfo.TASK_PRIORITY, stMessage);
					bNoError = false;
				}

                //CheckInterval
                if (((ITaskObject)taskObject).KindOf == KindOfTask.Cyclic
                    ||(((ITaskObject)taskObject).KindOf == KindOfTask.External && _targetTaskInfo.bExternalEventCycleTime)
                    )
				{
					// The interval is checked only for cyclic tasks, and for external tasks when
					// the target flag asks for an external event cycle time. A "µs" unit is
					// rejected when the target lacks microsecond support, even if the value is in
					// range.
					string stMessage = string.Empty;
					if(!Checker.CheckInterval(((ITaskObject)taskObject).Interval,
												 ((ITaskObject)taskObject).IntervalUnit,
												 _targetTaskInfo.CycleTimeMin,
												 _targetTaskInfo.CycleTimeMax,
                                                 _targetTaskInfo.CycleTimeModulo)
						|| !_targetTaskInfo.SupportMicroseconds && ((ITaskObject)taskObject).IntervalUnit == "µs")
					{
						stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrInvalidTaskInterval");
						stErrors += LanguageModelContents.GetErrorLine(taskObjectGuid, taskName, PositionInfo.TASK_INTERVAL, stMessage);
						bNoError = false;
					}

					// bNoError collects results across all earlier checks and tasks. Any earlier
					// error anywhere skips the system tick check, and so does a target without a
					// SystemTick.
					if(bNoError && _targetTaskInfo.SystemTick != string.Empty)
					{
						uint iSystemTick = 0;
						// The target's tick text is parsed into microseconds. If parsing fails or
						// gives zero, the tick check is skipped.
						if(this.LanguageModelContents.ScanDurationUs(_targetTaskInfo.SystemTick, out iSystemTick))
						{
							if(iSystemTick != 0)
							{
                                if (!Checker.CheckSystemTick(((ITaskObject)taskObject).Interval, ((ITaskObject)taskObject).IntervalUnit, iSystemTick))
								{
									stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrSystemTick");
									stMessage = string.Format(stMessage, _targetTaskInfo.SystemTick);
									stErrors += LanguageModelContents.GetErrorLine(taskObjectGuid, taskName, PositionInfo.TASK_INTERVAL, stMessage);
									bNoError = false;
								}
							}
						}
					}
				}


				//CheckEvent
				if(((ITaskObject)taskObject).KindOf == KindOfTask.Event || ((ITaskObject)taskObject).KindOf == KindOfTask.Status)
				{
					// Event and status tasks both need a valid Event symbol.
					if(!Checker.CheckEvent(((ITaskObject)taskObject).Event))
					{
						string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrInvalidTaskEvent");
						stErrors += LanguageModelContents.GetErrorLine(taskObjectGuid, taskName, PositionInfo.TASK_EVENT, stMessage);
						bNoError = false;
					}
				}
				
				//CheckExternalEvent
				if(((ITaskObject)taskObject).KindOf == KindOfTask.External)
				{
					// External tasks validate ExternalEvent with the same checker and message key,
					// but at the external event position.
					if(!Checker.CheckEvent(((ITaskObject)taskObject).ExternalEvent))
					{
						string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrInvalidTaskEvent");
						stErrors += LanguageModelContents.GetErrorLine(taskObjectGuid, taskName, PositionInfo.TASK_EXTERNAL_EVENT, stMessage);
						bNoError = false;
					}
				}
				
				//CheckWatchdog
				if(((ITaskObject)taskObject).Watchdog.Enabled)
				{
					// Int32.MaxValue is only the fallback when no target info exists. Otherwise
					// the target's WatchDogTimeMax bounds the time; the lower bound and modulo are
					// 0.
					uint iMaxTime = Int32.MaxValue;
					if(_targetTaskInfo != null)
					{
						iMaxTime = _targetTaskInfo.WatchDogTimeMax;
					}
					
                    bool bValidTime = Checker.CheckInterval(((ITaskObject)taskObject).Watchdog.Time,
															((ITaskObject)taskObject).Watchdog.TimeUnit,
															(uint)0,
															iMaxTime,
															(uint)0);
					
					// microseconds are only allowed for the watchdog if the target supports them
					if(!bValidTime || !_targetTaskInfo.SupportMicroseconds && ((ITaskObject)taskObject).Watchdog.TimeUnit == "µs")
					{
						string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrInvalidWatchdogTime");
						stErrors        += LanguageModelContents.GetErrorLine(taskObjectGuid, taskName, PositionInfo.TASK_WATCHDOG_TIME, stMessage);
						bNoError         = false;
					}
					
                    // Sensitivity is validated on its own, so a task can report both a time and a
                    // sensitivity error.
                    if(!Checker.CheckSensitivity(((ITaskObject)taskObject).Watchdog.Sensitivity))
					{
						string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrInvalidWatchdogSensitivity");
						stErrors        += LanguageModelContents.GetErrorLine(taskObjectGuid, taskName, PositionInfo.TASK_WATCHDOG_SENSITIVITY, stMessage);
						bNoError         = false;
					}
				}
				
				//Check functions
				foreach(IPouObject pouObject in ((ITaskObject)taskObject).POUs)
				{
					// Every POU called by the task must be a valid identifier. The error position
					// is the POU's id, not a fixed position constant.
					if(!LanguageModelContents.IsIdentifier(pouObject.Name))
					{
						string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrIdentifierExpected");
						stMessage = string.Format(stMessage, pouObject.Name);
						stErrors += LanguageModelContents.GetErrorLine(taskObjectGuid, taskName, pouObject.Id, stMessage);
						bNoError  = false;
					}
				}	
				
				//Check identical task names				
				int nSameNameCounter = 0;
				// Counts every task with this task's name, itself included. Once a second match is
				// seen and the name was not yet reported, one error is written against the
				// configuration. For example, three tasks named "A" report once, on the first
				// task's pass.
				foreach (ITaskObject otherTask in this.Tasks)
				{
					if(otherTask.Name == ((ITaskObject)taskObject).Name)
					{
						nSameNameCounter++;
					}
					
					if(nSameNameCounter > 1) 
					{
						bool bAlreadyInList = alreadyUsedNames.ContainsKey(((ITaskObject)taskObject).Name);
						if(!bAlreadyInList)
						{
							string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrTaskNameAlreadyUsed");
							stMessage        = string.Format(stMessage, ((ITaskObject)taskObject).Name); 
							stErrors        += LanguageModelContents.GetErrorLine(MetaObject.ObjectGuid, MetaObject.Name, PositionInfo.NONE, stMessage);              
							alreadyUsedNames.Add(((ITaskObject)taskObject).Name, 0);
							bNoError         = false;
						}
					}
				}
			}

            // With duplicate priorities prohibited, tasks from every task configuration under the
            // device are compared, not just this one. Priorities are compared as trimmed strings,
            // so "2" and "2 " clash but "2" and "02" do not. The first holder of a priority is
            // kept; each later holder is reported.
            if (_targetTaskInfo.ProhibitDuplicatePriorities)
            {
                PELTELOR.ElreVia.DeviceObject.IDeviceObject deviceObject = FindDeviceObject();
                List<ITaskObject> tasks = new List<ITaskObject>();
                GetAllTasks(deviceObject.MetaObject, ref tasks);

                Hashtable hPriorities = new Hashtable();
                foreach (ITaskObject currentTask in tasks)
                {
                    if (!hPriorities.ContainsKey(currentTask.Priority.Trim()))
                    {
                        hPriorities.Add(currentTask.Priority.Trim(), currentTask);
                    }
                    else
                    {
                        string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrPriorityAlreadyUsed");
                        stErrors += LanguageModelContents.GetErrorLine(currentTask.MetaObject.ObjectGuid, currentTask.MetaObject.Name, PositionInfo.TASK_PRIORITY, stMessage);
                        bNoError = false;
                    }
                }
            }

			// True only when no check appended an error line.
			return bNoError;
		}

		/// <summary>
		/// Depth-first walk below a meta object. It descends only into application and PLC-logic
		/// objects, and task configurations contribute their Tasks arrays. This configuration's own
		/// tasks are therefore included when it lies under the walked device.
		/// </summary>
		private void GetAllTasks(IMetaObject mo, ref List<ITaskObject> alTasks)
		{
			// A leaf or a missing child array ends the recursion.
			if (mo.SubObjectGuids == null || mo.SubObjectGuids.Length == 0)
				return;
			
			foreach (Guid subGuid in mo.SubObjectGuids)
            {
				// Stubs give the type without loading the object; only matching children are
				// opened for reading.
				IMetaObjectStub most = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, subGuid);
				if (most != null)
				{
					if (typeof(ITaskConfigObject).IsAssignableFrom(most.ObjectType))
					{
                        ITaskConfigObject objSubTaskCfg = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, most.ObjectGuid).Object as ITaskConfigObject;
						if (objSubTaskCfg != null)
							alTasks.AddRange(objSubTaskCfg.Tasks);
					}
					else if (typeof(IApplicationObject).IsAssignableFrom(most.ObjectType)
						|| typeof(IPlcLogicObject).IsAssignableFrom(most.ObjectType))
					{
						IMetaObject subMo = SystemInstances.ObjectMgr.GetObjectToRead(mo.ProjectHandle, most.ObjectGuid);
						if (subMo != null)
							GetAllTasks(subMo, ref alTasks);
                    }
				}
            }
		}

		/// <summary>
		/// Returns null for library projects and while the enum id is unassigned. It returns an
		/// empty string when called again during its own generation. Otherwise it returns a
		/// "language-model" XML document with either a single error POU or the full task code.
		/// </summary>
		public string GetLanguageModel()
		{
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            Debug.Assert(project != null);
            // Library projects get no task language model.
            if (project.Library)
            {
                return null;
            }

			if(_metaObject == null)
				throw new InvalidOperationException("This object does not belong to a meta object.");

            // Generation waits until this id has been assigned.
            if (KIND_OF_TASK_ENUM_GUID == Guid.Empty) 
            {
                return null;
            }             
			Debug.Assert(_metaObject.ParentObjectGuid != Guid.Empty);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
			Debug.Assert(mo != null);
			Debug.Assert(mo.Object is IApplicationObject);

			// Computed before the guard; the device lookup runs even on a reentrant call.
			bool bSimplified = Simplified();
			// Check to avoid multi request!
			if(_currentGuid == _metaObject.ObjectGuid)
			{
				return string.Empty;
			}
			else
			{
				_currentGuid = _metaObject.ObjectGuid;
			}

			try
			{
				Guid guidApp = mo.ObjectGuid;
				StringWriter sw = new StringWriter();
				XmlTextWriter xmlwriter = new XmlTextWriter(sw);

				xmlwriter.WriteStartElement("language-model");
				xmlwriter.WriteAttributeString("application-id", guidApp.ToString());
				// Decides which variant of the task info struct and of the config structures is
				// written.
				bool bByteSupport = HasByteSupport();

				string stError;
				// CheckTaskConfig also refreshes _targetTaskInfo, which the valid branch and the
				// system-event code rely on, so it must run before them.
				if(!CheckTaskConfig(out stError))
				{
					// On error, every task's own language model is removed, so no stale task code
					// stays compiled next to the error POU.
					foreach (ITaskObject currentTask in this.Tasks)
					{
						RemoveFromLanguageModel(_metaObject.ProjectHandle, currentTask.MetaObject.ObjectGuid);
					}

				
					xmlwriter.WriteStartElement("pou");
					xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
					xmlwriter.WriteAttributeString("id", _errorGuid.ToString());

					// For example, a configuration named "Task Configuration" becomes
					// "Task_Configuration__ERROR" before GetTaskPOUName is applied.
					string name = _metaObject.Name + "__ERROR";
					name = name.Replace(' ', '_');
					xmlwriter.WriteAttributeString("name", LanguageModelContents.GetTaskPOUName(name));
					xmlwriter.WriteAttributeString("slot", TASKCONFIG_SLOT.ToString());
					xmlwriter.WriteAttributeString("task-id", _errorGuid.ToString());
	                ICompilerVersionManager cMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
	                if (cMgr.CompilerVersionToUse() >= new Version(3, 5, 3, 0))
	                {
	                    xmlwriter.WriteElementString("interface", "{implicit on}FUNCTION CallTask__TaskConfiguration__ERROR: BOOL{implicit off}");
	                }
	                else
	                {
	                    xmlwriter.WriteElementString("interface", LanguageModelContents.CreateTaskPOUInterface(name, HasCycleControl(), bSimplified));
	                }
					// The collected error lines form the POU body, so the errors surface when this
					// POU is compiled.
					xmlwriter.WriteElementString("body", stError);
					xmlwriter.WriteEndElement();
				}
				else
				{
	                ICompilerVersionManager compilerVersion = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
					// A previously emitted error POU is removed once the configuration is valid
					// again.
					RemoveFromLanguageModel(_metaObject.ProjectHandle, _errorGuid);

					// Create Tasks XML for all languages
					xmlwriter.WriteStartElement("task-list");
					// The task list is keyed by this configuration's object guid and holds one
					// "task" child per task.
					xmlwriter.WriteAttributeString("id", _metaObject.ObjectGuid.ToString());
			
					xmlwriter.WriteAttributeString("name", LanguageModelContents.GetTaskPOUName(_metaObject.Name));

	                foreach (ITaskObject item in this.Tasks)
					{
						xmlwriter.WriteStartElement("task");
						// Each task element carries the task object's own guid, which the matching
						// POU below reuses as "id" and "task-id".
						xmlwriter.WriteAttributeString("id", ((ITaskObject)item).MetaObject.ObjectGuid.ToString());
						xmlwriter.WriteAttributeString("name", item.Name);
						xmlwriter.WriteEndElement();
					}

			
					xmlwriter.WriteEndElement();
					// end task-list
	
			
					// Create POUS & Task Impementation
	                for (int i = 0; i < this.Tasks.Length; i++)
	                {
	                    // Tasks is read again on each iteration. The index i passed to
	                    // CreateTaskPOUBody follows the same ordering as the task-list written
	                    // above.
	                    ITaskObject Task = (ITaskObject)this.Tasks[i];
						xmlwriter.WriteStartElement("pou");
						xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
						xmlwriter.WriteAttributeString("id", Task.MetaObject.ObjectGuid.ToString());
						xmlwriter.WriteAttributeString("name", LanguageModelContents.GetTaskPOUName(Task.Name));
						xmlwriter.WriteAttributeString("slot", TASKCONFIG_SLOT.ToString());
						xmlwriter.WriteAttributeString("task-id", Task.MetaObject.ObjectGuid.ToString());
	                    xmlwriter.WriteElementString("interface", LanguageModelContents.CreateTaskPOUInterface(Task.Name, HasCycleControl(), bSimplified));
	                    // The body generator gets the task's position i and this configuration, so
	                    // the order of the Tasks array matters to the generated code.
	                    xmlwriter.WriteElementString("body", this.LanguageModelContents.CreateTaskPOUBody(Task, i, this, HasCycleControl()));
						xmlwriter.WriteEndElement();
	
						// Extra Event Pou by External Event
						if(LanguageModelContents.NeedsEventFunction(Task))
						{
							xmlwriter.WriteStartElement("pou");
							xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
							xmlwriter.WriteAttributeString("id", Task.EventPOUGuid.ToString());
							xmlwriter.WriteAttributeString("name", LanguageModelContents.EventFunctionName(Task));
							xmlwriter.WriteElementString("interface", LanguageModelContents.CreateEventFunctionInterface(Task));
							xmlwriter.WriteElementString("body", LanguageModelContents.CreateEventFunctionBody(Task));
							xmlwriter.WriteEndElement();
						}
				
					}// POUs				
	
					// Fixed enum of four task kinds, keyed by KIND_OF_TASK_ENUM_GUID.
					xmlwriter.WriteStartElement("data-type");
	                xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
					xmlwriter.WriteAttributeString("id", KIND_OF_TASK_ENUM_GUID.ToString());
					xmlwriter.WriteAttributeString("name", "_Implicit_KindOfTask");
					xmlwriter.WriteElementString("interface", "{attribute 'hide'}\r\n\t\t\tTYPE _Implicit_KindOfTask: \r\n\t\t\t\t(_implicit_cyclic, _implicit_event, _implicit_external, _implicit_freewheeling);\r\n\t\t\tEND_TYPE\r\n\t\t\t");
					xmlwriter.WriteEndElement();
			
					//JitterDistribution
					xmlwriter.WriteStartElement("data-type");
	                xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
	                xmlwriter.WriteAttributeString("id", JITTER_DISTRIBUTION_STRUCT_GUID.ToString());
					xmlwriter.WriteAttributeString("name", "_Implicit_Jitter_Distribution");
					xmlwriter.WriteElementString("interface", "{attribute 'hide'}\r\n\t\t\tTYPE _Implicit_Jitter_Distribution:\r\n\t\t\tSTRUCT\r\n\t\t\t\twRangeMax: WORD;\r\n\t\t\t\twCountJitterNeg: WORD;\r\n\t\t\t\twCountJitterPos: WORD;\r\n\t\t\tEND_STRUCT\r\n\t\t\tEND_TYPE");
					xmlwriter.WriteEndElement();
				
					//Task
					xmlwriter.WriteStartElement("data-type");
	                xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
					xmlwriter.WriteAttributeString("id", TASK_STRUCT_GUID.ToString());
	                xmlwriter.WriteAttributeString("name", "_Implicit_Task_Info");
					// Byte support is tested first, so a target without it gets the WSTRING
					// variant whatever the compiler version.
					if(!bByteSupport)
					{
						xmlwriter.WriteElementString("interface", "{attribute 'hide'}\r\n\t\t\tTYPE _Implicit_Task_Info:\r\n\t\t\tSTRUCT \r\n\t\t\t\tdwVersion: DWORD;\r\n\t\t\t\tpszName: POINTER TO WSTRING;\r\n\t\t\t\tnPriority: INT;\r\n\t\t\t\tKindOf: _Implicit_KindOfTask;\r\n\t\t\t\tbWatchdog: BOOL;\r\n\t\t\t\tbProfilingTask: BOOL;\r\n\t\t\t\tdwEventFunctionPointer: DWORD;\t\t\t\t\r\n\t\t\t\tpszExternalEvent: POINTER TO WSTRING;\r\n\t\t\t\tdwTaskEntryFunctionPointer: DWORD;\r\n\t\t\t\tdwWatchdogSensitivity: DWORD;\r\n\t\t\t\tdwInterval: DWORD;\t\t\t\t\r\n\t\t\t\tdwWatchdogTime: DWORD;\t\t\t\t\r\n\t\t\t\tdwLastCycleTime: DWORD;\r\n\t\t\t\tdwAverageCycleTime: DWORD;\r\n\t\t\t\tdwMaxCycleTime: DWORD;\r\n\t\t\t\tdwMinCycleTime: DWORD;\r\n\t\t\t\tdiJitter: DINT;\r\n\t\t\t\tdiJitterMin: DINT;\r\n\t\t\t\tdiJitterMax: DINT;\r\n\t\t\t\tdwCycleCount: DWORD;\r\n\t\t\t\twTaskStatus: WORD;\r\n\t\t\t\twNumOfJitterDistributions: WORD;\r\n\t\t\t\tpJitterDistribution: POINTER TO _Implicit_Jitter_Distribution;\r\n\t\t\t\tbWithinSPSTimeSlicing: BOOL;\r\n\t\t\t\twByteDummy: WORD;\r\n\t\t\t\twDummy: WORD;\r\n\t\t\t\tdwIECCycleCount: DWORD;\r\n\t\t\tEND_STRUCT\r\n\t\t\tEND_TYPE");
					}
					else if(compilerVersion != null && compilerVersion.CompilerVersionToUse() >= new Version(3, 5, 0, 0))
					{
						xmlwriter.WriteElementString("interface", "{attribute 'hide'}\r\n\t\t\tTYPE _Implicit_Task_Info:\r\n\t\t\tSTRUCT \r\n\t\t\t\tdwVersion: DWORD;\r\n\t\t\t\tpszName: POINTER TO STRING;\r\n\t\t\t\tnPriority: INT;\r\n\t\t\t\tKindOf: _Implicit_KindOfTask;\r\n\t\t\t\tbWatchdog: BOOL;\r\n\t\t\t\tbProfilingTask: BOOL;\r\n\t\t\t\tdwEventFunctionPointer: POINTER TO BYTE;\t\t\t\t\r\n\t\t\t\tpszExternalEvent: POINTER TO STRING;\r\n\t\t\t\tdwTaskEntryFunctionPointer: POINTER TO BYTE;\r\n\t\t\t\tdwWatchdogSensitivity: DWORD;\r\n\t\t\t\tdwInterval: DWORD;\t\t\t\t\r\n\t\t\t\tdwWatchdogTime: DWORD;\t\t\t\t\r\n\t\t\t\tdwLastCycleTime: DWORD;\r\n\t\t\t\tdwAverageCycleTime: DWORD;\r\n\t\t\t\tdwMaxCycleTime: DWORD;\r\n\t\t\t\tdwMinCycleTime: DWORD;\r\n\t\t\t\tdiJitter: DINT;\r\n\t\t\t\tdiJitterMin: DINT;\r\n\t\t\t\tdiJitterMax: DINT;\r\n\t\t\t\tdwCycleCount: DWORD;\r\n\t\t\t\twTaskStatus: WORD;\r\n\t\t\t\twNumOfJitterDistributions: WORD;\r\n\t\t\t\tpJitterDistribution: POINTER TO _Implicit_Jitter_Distribution;\r\n\t\t\t\tbWithinSPSTimeSlicing: BOOL;\r\n\t\t\t\tbyDummy: BYTE;\r\n\t\t\t\twDummy: WORD;\r\n\t\t\t\tdwIECCycleCount: DWORD;\r\n\t\t\tEND_STRUCT\r\n\t\t\tEND_TYPE");
					}
					else if(compilerVersion != null && compilerVersion.CompilerVersionToUse() >= new Version(3, 3, 1, 0))
					{
						xmlwriter.WriteElementString("interface", "{attribute 'hide'}\r\n\t\t\tTYPE _Implicit_Task_Info:\r\n\t\t\tSTRUCT \r\n\t\t\t\tdwVersion: DWORD;\r\n\t\t\t\tpszName: POINTER TO STRING;\r\n\t\t\t\tnPriority: INT;\r\n\t\t\t\tKindOf: _Implicit_KindOfTask;\r\n\t\t\t\tbWatchdog: BOOL;\r\n\t\t\t\tbProfilingTask: BOOL;\r\n\t\t\t\tdwEventFunctionPointer: DWORD;\t\t\t\t\r\n\t\t\t\tpszExternalEvent: POINTER TO STRING;\r\n\t\t\t\tdwTaskEntryFunctionPointer: DWORD;\r\n\t\t\t\tdwWatchdogSensitivity: DWORD;\r\n\t\t\t\tdwInterval: DWORD;\t\t\t\t\r\n\t\t\t\tdwWatchdogTime: DWORD;\t\t\t\t\r\n\t\t\t\tdwLastCycleTime: DWORD;\r\n\t\t\t\tdwAverageCycleTime: DWORD;\r\n\t\t\t\tdwMaxCycleTime: DWORD;\r\n\t\t\t\tdwMinCycleTime: DWORD;\r\n\t\t\t\tdiJitter: DINT;\r\n\t\t\t\tdiJitterMin: DINT;\r\n\t\t\t\tdiJitterMax: DINT;\r\n\t\t\t\tdwCycleCount: DWORD;\r\n\t\t\t\twTaskStatus: WORD;\r\n\t\t\t\twNumOfJitterDistributions: WORD;\r\n\t\t\t\tpJitterDistribution: POINTER TO _Implicit_Jitter_Distribution;\r\n\t\t\t\tbWithinSPSTimeSlicing: BOOL;\r\n\t\t\t\tbyDummy: BYTE;\r\n\t\t\t\twDummy: WORD;\r\n\t\t\t\tdwIECCycleCount: DWORD;\r\n\t\t\tEND_STRUCT\r\n\t\t\tEND_TYPE");
					}
					else
					{
						xmlwriter.WriteElementString("interface", "{attribute 'hide'}\r\n\t\t\tTYPE _Implicit_Task_Info:\r\n\t\t\tSTRUCT \r\n\t\t\t\tdwVersion: DWORD;\r\n\t\t\t\tpszName: POINTER TO STRING;\r\n\t\t\t\tnPriority: INT;\r\n\t\t\t\tKindOf: _Implicit_KindOfTask;\r\n\t\t\t\tbWatchdog: BOOL;\r\n\t\t\t\tbProfilingTask: BOOL;\r\n\t\t\t\tdwEventFunctionPointer: DWORD;\t\t\t\t\r\n\t\t\t\tpszExternalEvent: POINTER TO STRING;\r\n\t\t\t\tdwTaskEntryFunctionPointer: DWORD;\r\n\t\t\t\tdwWatchdogSensitivity: DWORD;\r\n\t\t\t\tdwInterval: DWORD;\t\t\t\t\r\n\t\t\t\tdwWatchdogTime: DWORD;\t\t\t\t\r\n\t\t\t\tdwLastCycleTime: DWORD;\r\n\t\t\t\tdwAverageCycleTime: DWORD;\r\n\t\t\t\tdwMaxCycleTime: DWORD;\r\n\t\t\t\tdwMinCycleTime: DWORD;\r\n\t\t\t\tdiJitter: DINT;\r\n\t\t\t\tdiJitterMin: DINT;\r\n\t\t\t\tdiJitterMax: DINT;\r\n\t\t\t\tdwCycleCount: DWORD;\r\n\t\t\t\twTaskStatus: WORD;\r\n\t\t\t\twNumOfJitterDistributions: WORD;\r\n\t\t\t\tpJitterDistribution: POINTER TO _Implicit_Jitter_Distribution;\r\n\t\t\t\tbWithinSPSTimeSlicing: BOOL;\r\n\t\t\tEND_STRUCT\r\n\t\t\tEND_TYPE");
					}
					xmlwriter.WriteEndElement();
				
					// Task Info Config Struct
					xmlwriter.WriteStartElement("data-type");
	                xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
					xmlwriter.WriteAttributeString("id", TASK_CONFIG_INFO_STRUCT_GUID.ToString());
	                xmlwriter.WriteAttributeString("name", "_Implicit_Task_Config_Info");
					xmlwriter.WriteElementString("interface", LanguageModelContents.CreateTaskConfigInfoStruct(this, bByteSupport));
					xmlwriter.WriteEndElement();

					// Global Variables for Tasks
					xmlwriter.WriteStartElement("global-interface");
	                xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
					xmlwriter.WriteAttributeString("id", TASK_GLOBAL_VARS_GUID.ToString());
					xmlwriter.WriteAttributeString("name", "_Implicit_Task_Config_Variables");
					xmlwriter.WriteAttributeString("inhibit-online-change", System.Xml.XmlConvert.ToString(true));
					xmlwriter.WriteElementString("interface", this.LanguageModelContents.CreateTaskConfigVariables(this, ProfilingSupported(), bSimplified, bByteSupport));
					xmlwriter.WriteEndElement();

					// TaskMgr Setup Program
					xmlwriter.WriteStartElement("pou");
	                xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
	                xmlwriter.WriteAttributeString("id", SETUP_CALL_POU_GUID.ToString());
	                xmlwriter.WriteAttributeString("download_slot", "30000");
	                xmlwriter.WriteAttributeString("name", "__Setup__Call__POU");
					xmlwriter.WriteElementString("interface", "{implicit on}\r\n\t\t\tPROGRAM __Setup__Call__POU\r\n\t\t\tVAR\r\n\t\t\tEND_VAR\r\n\t\t\t{implicit off}");
					xmlwriter.WriteElementString("body", LanguageModelContents.Get_Setup_Call_Body());
					xmlwriter.WriteEndElement();

					// TaskMgr Setup POU
					xmlwriter.WriteStartElement("pou");
	                xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
					xmlwriter.WriteAttributeString("id", SYS_SETUP_POU_GUID.ToString());
					xmlwriter.WriteAttributeString("external", System.Xml.XmlConvert.ToString(true));
					xmlwriter.WriteAttributeString("name", "__sys__setup__tasks");
					xmlwriter.WriteElementString("interface", LanguageModelContents.GetSysSetupTasksInterface());
					xmlwriter.WriteEndElement();

	                // Writes, or removes, the system event handler code, using the target info
	                // refreshed by CheckTaskConfig above.
	                AddSystemEventsLanguageModel(xmlwriter);

					// Profiling
					_profilerObject.GenerateCode(xmlwriter);
				}

				// Closes the root element for both branches before the text is taken from the
				// StringWriter.
				xmlwriter.WriteEndElement();
				xmlwriter.Flush();
				xmlwriter.Close();

				return sw.ToString();
			}
			finally
			{
				// Clears the reentry guard, also when the generation throws, so the next request is
				// generated again.
				_currentGuid = Guid.Empty;
			}
		}

        public bool CanRename
        {
            get
            {
                // Always false; renaming is not offered.
                return false;
            }
        }

        public void HandleRenamed()
        {
        }

		public string GetPositionText(long nPosition)
		{
			// Ignores the position and always returns the object name.
			return MetaObject.Name;
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			// Always null; the ref arguments are left unchanged.
			return null;
		}
        public bool CheckName(string stName)
        {
            // Every name is accepted.
            return true;
        }

		public bool AcceptsChildObject(Type childObjectType)
		{
			// Relationship rules are delegated to Common.
			return Common.AcceptsChildObject(childObjectType);
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			// Parent acceptance is delegated to Common.
			return Common.AcceptsParentObject(parentObject);
		}

		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{	
			// Relationship checks are delegated to Common.
			return Common.CheckRelationships(parentObject, childObjects);
		}

        public ITargetTaskInfo GetITargetTaskInfo()
        {
            // Refreshes the cache before returning it, so the result reflects the current device
            // settings and is never null.
            SetTargetTaskInfo();
            return _targetTaskInfo;
        }

        public List<String> ExternalEvents
        {
            get
            {
                // Returns the stored list itself, not a copy, and may be null.
                return _externalEvents;
            }
            set
            {
                _externalEvents = value;
            }
        }


        [Obsolete("DO NOT USE")]
        public TargetTaskInfo GetTargetTaskInfo()
		{
            // Still refreshes _targetTaskInfo as a side effect, but always returns null.
            SetTargetTaskInfo();
           
            return null;
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				// Always null.
				return null;
			}
		}

	    /// <summary>
	    /// Starts at the parent, never at this object, and walks up until a device is found. It
	    /// returns null when the root is reached or an ancestor cannot be read.
	    /// </summary>
	    protected PELTELOR.ElreVia.DeviceObject.IDeviceObject FindDeviceObject()
		{
			int nProjectHandle  = _metaObject.ProjectHandle;
			Guid guidParentObj = _metaObject.ParentObjectGuid;

			while (!guidParentObj.Equals(Guid.Empty))
			{
				IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidParentObj);
				if (mo == null) return null;

				if (mo.Object is PELTELOR.ElreVia.DeviceObject.IDeviceObject)
				{
					return mo.Object as PELTELOR.ElreVia.DeviceObject.IDeviceObject;
				}

				guidParentObj = mo.ParentObjectGuid;
			}
			return null;
		}
      
		/// <summary>
		/// True only when a device with target settings exists and the setting is true; every
		/// missing piece gives false.
		/// </summary>
		private bool HasCycleControl()
		{
			PELTELOR.ElreVia.DeviceObject.IDeviceObject device = FindDeviceObject();
			if (device == null) return false;

			IDeviceIdentification devId = device.DeviceIdentification;
            ITargetSettings targetSettings
                = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
			if (targetSettings == null) return false;

			return targetSettings.GetBoolValue("runtime_features\\cycle_control_in_iec", false);
		}
        /// <summary>
        /// No device gives false, but a device without target settings gives true, and a missing
        /// setting also defaults to true. For IDeviceObject5, the non-simulation identification is
        /// used, so a simulated device reports the real target's setting.
        /// </summary>
        private bool HasByteSupport()
        {
            PELTELOR.ElreVia.DeviceObject.IDeviceObject device = FindDeviceObject();
            if (device == null) return false;

            IDeviceIdentification devId = device.DeviceIdentification;
            if (device is IDeviceObject5)
            {
                devId = (device as IDeviceObject5).DeviceIdentificationNoSimulation;
            }
            ITargetSettings targetSettings
                = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
            if (targetSettings == null) return true;

            return targetSettings.GetBoolValue(CGConstants.TRG_BYTESUPPORT, true);
        }
		/// <summary>
		/// Replaces the cache on each call. Without a device or settings it stores a default
		/// NewTargetTaskInfo; otherwise it builds one from the settings found by the non-simulation
		/// identification, when available.
		/// </summary>
		public NewTargetTaskInfo SetTargetTaskInfo()
		{
			PELTELOR.ElreVia.DeviceObject.IDeviceObject device = FindDeviceObject();

			if (device == null)
			{
                _targetTaskInfo = new NewTargetTaskInfo();
                return _targetTaskInfo;
			}

            IDeviceIdentification devId;
            if (device is IDeviceObject5)
            {
                devId = (device as IDeviceObject5).DeviceIdentificationNoSimulation;
            }
            else
            {
                devId = device.DeviceIdentification;
            }
			ITargetSettings targetSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);

			if (targetSettings == null)
			{
                _targetTaskInfo = new NewTargetTaskInfo();
                return _targetTaskInfo;
			}

            _targetTaskInfo = new NewTargetTaskInfo(targetSettings);
			return _targetTaskInfo;
		}

		/// <summary>
		/// Reloads Tasks on every call, so CheckTaskConfig rereads the children once per kind.
		/// </summary>
		private int NumOfTasks(KindOfTask type)
		{
			int iCounter = 0;
			foreach (ITaskObject task in this.Tasks) 
			{
				if (task.KindOf == type)
					iCounter++;
			}
          
			return iCounter;
		}

		/// <summary>
		/// The plug-in check is cached in a static flag shared by all instances. Once the plug-in
		/// is found missing or the lookup throws, profiling stays off with no further lookup. After
		/// that, the device's target settings decide, defaulting to false.
		/// </summary>
		public bool ProfilingSupported()
        {
            if (s_bProfilingPlugInMissing)
            {
                return false;
            }
            try
            {
                object pTmp = ComponentManager.Singleton.PlugInCache.GetTypeInformation(ENABLE_PROFILING_GUID, null);
                if (pTmp == null)
                {
                    // missing object
                    s_bProfilingPlugInMissing = true;
                    return false;
                }
            }
            catch
            {
                // missing object
                s_bProfilingPlugInMissing = true;
                return false;
            }
			PELTELOR.ElreVia.DeviceObject.IDeviceObject device = FindDeviceObject();
			if (device == null) return false;
			
			IDeviceIdentification devId = device.DeviceIdentification;
			ITargetSettings targetSettings
				= SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
			if (targetSettings == null) return false;

			return targetSettings.GetBoolValue("taskconfiguration\\supportprofiling", false);
		}

		/// <summary>
		/// Reads the simple cycle flag from the device's target settings; a missing device,
		/// settings or value gives false.
		/// </summary>
		public bool Simplified()
		{
			PELTELOR.ElreVia.DeviceObject.IDeviceObject device = FindDeviceObject();
			if (device == null) return false;

			IDeviceIdentification devId = device.DeviceIdentification;
			ITargetSettings targetSettings
				= SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
			if (targetSettings == null) return false;

            return targetSettings.GetBoolValue("runtime_features\\simple_cycle", false);
		}

        /// <summary>
        /// When any task object is removed, its language model entry is dropped and its parent, the
        /// task configuration, is asked to regenerate.
        /// </summary>
        static void OnObjectRemoved (object sender, ObjectRemovedEventArgs e)
		{
			if (e.MetaObject.Object is ITaskObject)
			{
				RemoveFromLanguageModel(e.MetaObject.ProjectHandle, e.MetaObject.ObjectGuid);
				UpdateLanguageModel(e.MetaObject.ProjectHandle, e.MetaObject.ParentObjectGuid);
			}
        }

        /// <summary>
        /// Reacts only to device objects. For each task configuration below the device that has
        /// system events, it copies the description, name, parameter struct and library from each
        /// matching device event. It then writes the configuration back.
        /// </summary>
        static void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            IMetaObjectStub most = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (most == null || !(typeof(IDeviceObject).IsAssignableFrom(most.ObjectType)))
            {
                return;
            }

            List<Guid> taskConfigurations = new List<Guid>();
            CollectTaskConfigurationGuids(most, taskConfigurations);

            foreach (Guid guid in taskConfigurations)
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, guid);
                ITaskConfigObject4 taskConfiguration = mo.Object as ITaskConfigObject4;
                // Configurations without system events are skipped without opening them for
                // modification.
                if (taskConfiguration != null && taskConfiguration.SystemEventList.Count > 0)
                {
                    // Target info without the ITargetTaskInfo6 interface carries no device event
                    // list, so nothing is updated.
                    ITargetTaskInfo6 taskInfo = ((ITaskConfigObject2)taskConfiguration).GetITargetTaskInfo() as ITargetTaskInfo6;
                    if (taskInfo != null)
                    {
                        ICollection<ISysEvent> deviceEvents = taskInfo.SystemEventList;
                        if (deviceEvents != null && deviceEvents.Count > 0)
                        {
                            // Opened for modification only when the device actually provides
                            // events.
                            IMetaObject mo1 = SystemInstances.ObjectMgr.GetObjectToModify(e.ProjectHandle, guid);
                            ITaskConfigObject4 taskConfigurationToModify = mo1.Object as ITaskConfigObject4;
                            foreach (ISysEvent se in deviceEvents)
                            {
                                // The getter returns a new list each time but with the same event
                                // references, so edits to configEvent reach the stored events.
                                List<ISysEvent> configurationEvents = taskConfigurationToModify.SystemEventList;
                                foreach (ISysEvent configEvent in configurationEvents)
                                {
                                    if (configEvent.IsEqualEvent(se))
                                    {
                                        configEvent.Description = se.Description;
                                        configEvent.Eventname = se.Eventname;
                                        configEvent.ParameterStruct = se.ParameterStruct;
                                        configEvent.Library = se.Library;
                                    }
                                }
                            }
                            // Written back once per configuration, even when no configured event
                            // matched.
                            SystemInstances.ObjectMgr.SetObject(taskConfigurationToModify.MetaObject, true, null);

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Collects task configurations depth-first, descending through application and PLC-logic
        /// objects only.
        /// </summary>
        static void CollectTaskConfigurationGuids(IMetaObjectStub most, List<Guid> guids)
		{
            foreach (Guid subGuid in most.SubObjectGuids)
            {
                IMetaObjectStub subMost = SystemInstances.ObjectMgr.GetMetaObjectStub(most.ProjectHandle, subGuid);
                if (typeof(ITaskConfigObject4).IsAssignableFrom(subMost.ObjectType))
                {
                    guids.Add(subGuid);
                }
                if (typeof(IApplicationObject).IsAssignableFrom(subMost.ObjectType)
                    || typeof(IPlcLogicObject).IsAssignableFrom(subMost.ObjectType))
                {
                    CollectTaskConfigurationGuids(subMost, guids);
                }
            }
		}

		private static void RemoveFromLanguageModel(int nProjectHandle, Guid guid)
		{
			// The language model manager is fetched on every call, and the entry for this guid is
			// removed.
			ILanguageModelManager lmManager = (ILanguageModelManager) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
				typeof(ILanguageModelManager).FullName);
			lmManager.RemoveLanguageModelOfObject(nProjectHandle, guid);
		}

		static void UpdateLanguageModel(int nProjectHandle, Guid guid)
		{	
			// Without IEngine2 the update request is silently skipped.
			IEngine2 pEng = SystemInstances.Engine as IEngine2;
			if(pEng == null)
				return;
			
			pEng.UpdateLanguageModel(nProjectHandle, guid);
		}

        /// <summary>
        /// Lexicographic order by ComponentId, then EventId, ParameterId, ParameterVersion and
        /// finally Eventname. For example, (1, 5) sorts before (2, 0), and (1, 5) before (1, 6).
        /// </summary>
        static int CompareSysEventsByIds(ISysEvent se1, ISysEvent se2)
        {
            int val = se1.ComponentId.CompareTo(se2.ComponentId);
            if (val == 0)
            {
                val = se1.EventId.CompareTo(se2.EventId);
                if (val == 0)
                {
                    val = se1.ParameterId.CompareTo(se2.ParameterId);
                    if (val == 0)
                    {
                        val = se1.ParameterVersion.CompareTo(se2.ParameterVersion);
                        if (val == 0)
                        {
                            val = se1.Eventname.CompareTo(se2.Eventname);
                        }
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Static, so one failed plug-in lookup disables profiling for every task configuration in
        /// the process.
        /// </summary>
        private static bool s_bProfilingPlugInMissing = false;

        #region SystemEvents LanguageModel content

        private void AddSystemEventsLanguageModel(XmlTextWriter xmlwriter)
        {
            // write language model contents for system events
            bool bActive = false;
            if (this._alSysEventList != null)
            {
                foreach (SysEvent o in this._alSysEventList)
                {
                    if (o.Active)
                    {
                        bActive = true;
                        break;
                    }
                }
            }
            // Only ids that were ever assigned are removed; the ids themselves stay assigned for
            // later reuse.
            if (!bActive)
            {
                // remove sys events
                if (this.SYSEVENTS_FUNCTIONBLOCK_GUID != Guid.Empty)
                {
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_FUNCTIONBLOCK_GUID);

                }
                if (this.SYSEVENTS_FB_INIT_METHOD_GUID != Guid.Empty)
                {
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_FB_INIT_METHOD_GUID);

                }
                if (this.SYSEVENTS_FB_EXIT_METHOD_GUID != Guid.Empty)
                {
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_FB_EXIT_METHOD_GUID);
                }
                if (this.SYSEVENTS_EVENTCALLBACK_METHOD_GUID != Guid.Empty)
                {
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_EVENTCALLBACK_METHOD_GUID);
                }
                if (this.SYSEVENTS_EVENTRESETGET_PROPERTY_GUID != Guid.Empty)
                {
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_EVENTRESETGET_PROPERTY_GUID);
                }
                if (this.SYSEVENTS_GLOBAL_VARS_GUID != Guid.Empty)
                {
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_GLOBAL_VARS_GUID);
                }
            }
            else
            {

                // sort sys events list, if an order must be kept
                // sort order is: component id, event id
                List<ISysEvent> list = new List<ISysEvent>();
                // The unsorted order is saved here and restored in the finally block. Sorting
                // therefore only affects the text generated in this call, even if an exception
                // occurs.
                foreach (ISysEvent e1 in this._alSysEventList)
                {
                    list.Add(e1);
                }
                try
                {

                    // sort already saved (and in storage stored) events
                    this._alSysEventList.Sort(CompareSysEventsByIds);


                    Dictionary<string, int> mapLibs = new Dictionary<string, int>();
                    // add current target settings libraries first
                    if (this._targetTaskInfo != null)
                    {
                        ICollection<string> alTargetLibs = this._targetTaskInfo.SystemEventLibraries;
                        if (alTargetLibs != null)
                        {
                            foreach (string stLib in alTargetLibs)
                            {
                                if (!mapLibs.ContainsKey(stLib))
                                {
                                    mapLibs.Add(stLib, Int16.MaxValue);
                                }
                            }
                        }
                    }
                    string stEventPragma = string.Empty;
                    // check, if for all sys events used libraries are specified
                    for (int iEvt = 0; iEvt < this._alSysEventList.Count; iEvt++)
                    {
                        ISysEvent rEvent = this._alSysEventList[iEvt];
                        string stLib = rEvent.Library;
                        // Only active events with a non-empty library add entries, and the index
                        // refers to the sorted list. For example, if events 0 and 2 both need
                        // library L, L maps to 0.
                        if (rEvent.Active && !string.IsNullOrEmpty(stLib) && !mapLibs.ContainsKey(stLib))
                        {
                            mapLibs.Add(stLib, iEvt);
                        }
                    }
                    foreach (string stLib in mapLibs.Keys)
                    {
                        if (!this.InsertLibrary(stLib))
                        {
                            int iEventIndex = mapLibs[stLib];
                            if (iEventIndex < this._alSysEventList.Count)
                            {
                                ISysEvent rEvt = this._alSysEventList[iEventIndex];
                                stEventPragma += SysEvent.GetSysEventPositionPragma(rEvt.Position);
                            }
                            string stMessages = PELTELOR.ElreVia.TaskConfigObject.Common.I18N("SystemEvents") + PELTELOR.ElreVia.TaskConfigObject.Common.I18N("ErrLibraryRequired",  stLib);
                            stEventPragma += LanguageModelContents.GetErrorPragma(stMessages) + "\r\n";
                        }
                    }

                    bool bErrorOutput = false;
                    if (stEventPragma != string.Empty)
                    {
                        bErrorOutput = true;
                        stEventPragma = stEventPragma.Insert(0, "\r\n" + LanguageModelContents.GetMessageGuidPragma(this._metaObject.ObjectGuid));
                    }


                    xmlwriter.WriteWhitespace("\r\n\r\n\r\n");
                    // write LM code
                    xmlwriter.WriteStartElement("pou");
                    xmlwriter.WriteAttributeString("object-id", this._metaObject.ObjectGuid.ToString());
                    xmlwriter.WriteAttributeString("id", this.SYSEVENTS_FUNCTIONBLOCK_GUID.ToString());
                    xmlwriter.WriteAttributeString("name", "__SystemEventHandlerFB");
                    xmlwriter.WriteAttributeString("inhibit-online-change", System.Xml.XmlConvert.ToString(true));
                    xmlwriter.WriteElementString("interface", SysEventHelper.CreateSystemEventHandlerInterface(this, bErrorOutput));
                    xmlwriter.WriteElementString("body", stEventPragma);
                    xmlwriter.WriteEndElement();

                    // With errors, the methods and the global list are not emitted, and earlier
                    // versions of them are removed, leaving only the block with its error body.
                    if (stEventPragma != String.Empty)
                    { // remove methods and global variables
                        if (this.SYSEVENTS_FB_INIT_METHOD_GUID != Guid.Empty)
                        {
                            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_FB_INIT_METHOD_GUID);

                        }
                        if (this.SYSEVENTS_FB_EXIT_METHOD_GUID != Guid.Empty)
                        {
                            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_FB_EXIT_METHOD_GUID);
                        }
                        if (this.SYSEVENTS_EVENTCALLBACK_METHOD_GUID != Guid.Empty)
                        {
                            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_EVENTCALLBACK_METHOD_GUID);
                        }
                        if (this.SYSEVENTS_EVENTRESETGET_PROPERTY_GUID != Guid.Empty)
                        {
                            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_EVENTRESETGET_PROPERTY_GUID);
                        }
                        if (this.SYSEVENTS_GLOBAL_VARS_GUID != Guid.Empty)
                        { // remove details
                            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(this._metaObject.ProjectHandle, SYSEVENTS_GLOBAL_VARS_GUID);
                        }
                    }
                    else
                    {
                        // Without errors, four methods follow, each naming the handler block as
                        // "pou-id", then the global variable list.
                        xmlwriter.WriteWhitespace("\r\n\r\n");
                        // write methods
                        xmlwriter.WriteStartElement("method");
                        xmlwriter.WriteAttributeString("object-id", this._metaObject.ObjectGuid.ToString());
                        xmlwriter.WriteAttributeString("id", this.SYSEVENTS_FB_INIT_METHOD_GUID.ToString());
                        xmlwriter.WriteAttributeString("pou-id", this.SYSEVENTS_FUNCTIONBLOCK_GUID.ToString());
                        xmlwriter.WriteAttributeString("name", "FB_INIT");
                        xmlwriter.WriteElementString("interface", SysEventHelper.CreateSystemEventFBInitInterface(this));
                        xmlwriter.WriteElementString("body", SysEventHelper.CreateSystemEventFBInitBody(this));
                        xmlwriter.WriteEndElement();
                        xmlwriter.WriteWhitespace("\r\n\r\n");
                        xmlwriter.WriteStartElement("method");
                        xmlwriter.WriteAttributeString("object-id", this._metaObject.ObjectGuid.ToString());
                        xmlwriter.WriteAttributeString("id", this.SYSEVENTS_FB_EXIT_METHOD_GUID.ToString());
                        xmlwriter.WriteAttributeString("pou-id", this.SYSEVENTS_FUNCTIONBLOCK_GUID.ToString());
                        xmlwriter.WriteAttributeString("name", "FB_EXIT");
                        xmlwriter.WriteElementString("interface", SysEventHelper.CreateSystemEventFBExitInterface(this));
                        xmlwriter.WriteElementString("body", SysEventHelper.CreateSystemEventFBExitBody(this));
                        xmlwriter.WriteEndElement();
                        xmlwriter.WriteWhitespace("\r\n\r\n");
                        xmlwriter.WriteStartElement("method");
                        xmlwriter.WriteAttributeString("object-id", this._metaObject.ObjectGuid.ToString());
                        xmlwriter.WriteAttributeString("id", this.SYSEVENTS_EVENTCALLBACK_METHOD_GUID.ToString());
                        xmlwriter.WriteAttributeString("pou-id", this.SYSEVENTS_FUNCTIONBLOCK_GUID.ToString());
                        xmlwriter.WriteAttributeString("name", "EventCallback");
                        xmlwriter.WriteElementString("interface", SysEventHelper.CreateSystemEventEventCallbackInterface(this));
                        xmlwriter.WriteElementString("body", SysEventHelper.CreateSystemEventEventCallbackBody(this));
                        xmlwriter.WriteEndElement();
                        xmlwriter.WriteWhitespace("\r\n\r\n");
                        xmlwriter.WriteStartElement("method");
                        xmlwriter.WriteAttributeString("object-id", this._metaObject.ObjectGuid.ToString());
                        xmlwriter.WriteAttributeString("id", this.SYSEVENTS_EVENTRESETGET_PROPERTY_GUID.ToString());
                        xmlwriter.WriteAttributeString("pou-id", this.SYSEVENTS_FUNCTIONBLOCK_GUID.ToString());
						xmlwriter.WriteAttributeString("name", "__getReset");
                        xmlwriter.WriteElementString("interface", SysEventHelper.CreateSystemEventResetPropertyGetInterface(this));
                        xmlwriter.WriteElementString("body", SysEventHelper.CreateSystemEventResetPropertyGetBody(this));
                        xmlwriter.WriteEndElement();

                        xmlwriter.WriteWhitespace("\r\n\r\n");
                        // write global variables DUT_SYS_EVENT_LIST
                        xmlwriter.WriteStartElement("global-interface");
                        xmlwriter.WriteAttributeString("object-id", this._metaObject.ObjectGuid.ToString());
                        xmlwriter.WriteAttributeString("id", this.SYSEVENTS_GLOBAL_VARS_GUID.ToString());
                        xmlwriter.WriteAttributeString("name", "__SystemEventGVL");
                        xmlwriter.WriteAttributeString("inhibit-online-change", System.Xml.XmlConvert.ToString(true));
                        xmlwriter.WriteElementString("interface", SysEventHelper.CreateSystemEventHandlerGVL(this));
                        xmlwriter.WriteEndElement();
                        xmlwriter.WriteWhitespace("\r\n\r\n");
                    }

                }
                finally
                {
                    // Restores the original order, whether generation succeeded or threw.
                    this._alSysEventList = list;
                }
            }
        }

        /// <summary>
        /// Returns true when the library is already referenced or loading was attempted without an
        /// exception. It returns false for an empty name, a missing device or settings, an
        /// unparsable display name, or any exception.
        /// </summary>
        private bool InsertLibrary(string stLib)
        {
            try
            {
                if (string.IsNullOrEmpty(stLib))
                {
                    return false;
                }

                PELTELOR.ElreVia.DeviceObject.IDeviceObject attachedDevice = this.FindDeviceObject();
                if (attachedDevice == null)
                {
                    return false;
                }

                Guid parentGuid = this._metaObject.ParentObjectGuid;

                ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(attachedDevice.DeviceIdentification);
                if (ts == null)
                {
                    return false;
                }

                // The instance registered under ILibraryLoader is cast to ILibraryLoader9. If the
                // cast fails, the exception is caught and false is returned.
                ILibraryLoader9 libLoader = (ILibraryLoader9)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
                string name;
                string stVersion;
                string stDistributor;
                // Splits the display string into name, version and distributor; the name and
                // distributor drive the reference lookup below.
                if (!libLoader.ParseDisplayName(stLib, out name, out stVersion, out stDistributor))
                {
                    return false;
                }

                // resolve placeholder
                ILibraryPlaceholderResolution placeholderPlugIn = ComponentManager.Singleton.CreateInstance(GUID_PLACEHOLDERRESOLUTION) as ILibraryPlaceholderResolution;

                bool bHasPlaceholder = false;
                string stOutVersion = null;
                if (placeholderPlugIn != null)
                {
                    // The string returned by ResolvePlaceholder is what ends up in stOutVersion,
                    // replacing whatever the out parameter received. A non-empty result marks the
                    // library as resolved through a placeholder.
                    stOutVersion = placeholderPlugIn.ResolvePlaceholder(ts, name, stLib, out stOutVersion);
                    if (!string.IsNullOrEmpty(stOutVersion))
                    {
                        bHasPlaceholder = true;
                    }
                }
                // Without a resolved placeholder, the full display string is used for loading.
                if (string.IsNullOrEmpty(stOutVersion))
                {
                    stOutVersion = stLib;
                }

                // Already referenced libraries are left alone and count as success.
                string[] refLibs = libLoader.GetReferencedLibraries(this._metaObject.ProjectHandle, parentGuid, name, stDistributor);
                if (refLibs == null || refLibs.Length <= 0)
                {
                    if (bHasPlaceholder)
                    {
                        // A placeholder load that yields no name falls back to a plain LoadLibrary
                        // with the resolved string.
                        string stPlaceHolderLibName = libLoader.LoadPlaceholderLibrary(name, stOutVersion, this._metaObject.ProjectHandle, parentGuid, GUID_PLACEHOLDERRESOLUTION, false);
                        if(string.IsNullOrEmpty(stPlaceHolderLibName))
                            libLoader.LoadLibrary(stOutVersion, this._metaObject.ProjectHandle, parentGuid, true);
                    }
                    else
                    {
                        libLoader.LoadLibrary(stOutVersion, this._metaObject.ProjectHandle, parentGuid, true);
                    }
                }
            }
            catch
            {
                return false;
            }
            // The outcome of LoadLibrary itself is not checked; reaching here without an exception
            // counts as success.
            return true;
        }
        #endregion

		#endregion
	}
}
