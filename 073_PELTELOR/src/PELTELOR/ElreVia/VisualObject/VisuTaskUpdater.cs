/*
 * Keeps an application's visualization task and visual manager in step with its visualizations. A
 * constructor or FromApplication resolves the project handle, the application stub and, when built
 * from a visualization, the visualization stub; most public methods then do nothing or return
 * NothingDone while no application is known. AddVisuTaskIfNeeded and RemoveVisuTask work on the
 * application's task configuration: on a target that allows one task, they add or remove a call of
 * the main visualization program in an existing task; on other targets, they add or remove a
 * cyclic task named VISU_TASK. Each changed task is written back with SetObject, and the task
 * configuration is checked out and written back afterwards. Many steps catch every exception and
 * report NothingDone or simply return.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;

namespace PELTELOR.ElreVia.VisualObject
{
	internal class VisuTaskUpdater
	{
		/// <summary>
		/// if this is the name of the POU the old files will be updated and the temporary 
		/// programs with namespace will be deleted
		/// </summary>
		private const string MAINVISUTASK_NONAMESPACE = "VISU_PRG";

		/// <summary>
		/// if this is the name of the POU there was a namespace already which contained objects
		/// </summary>
		private const string MAINVISUTASK_OLD = "VisuWithClientHandling";

		/// <summary>
		/// the visualisation task name must only contain the name of the visualisation without namespace,
		/// because someone might compare the name to the visualisation name
		/// </summary>
		internal const string MAINVISUTASK_NAME = "VISU_TASK";

		/// <summary>
		/// project handle of the visualization object
		/// </summary>
		int _iProjHandle;
		/// <summary>
		/// Meta object stub of the application where the visualisation task in to be 
		/// inserted or where it is to be removed from
		/// if this is null, the application is unknown.
		/// </summary>
		IMetaObjectStub _mosApplication;
		/// <summary>
		/// Meta object stub of the visualization. Maybe it exists unmapped
		/// </summary>
		IMetaObjectStub _mosVisu;

		/// <summary>
		/// Treats the guid as a visualization, not as an application.
		/// </summary>
		public VisuTaskUpdater(int nProjectHandleVisu, Guid gdVisuObject)
			: this(nProjectHandleVisu, gdVisuObject, false)
		{ }
		/// <summary>
		/// Constructor for updating all visu objects of an application
		/// </summary>
		public VisuTaskUpdater(int nProjectHandle, Guid gdObj, bool bIsApplication)
		{
			this._iProjHandle = nProjectHandle;
			// With bIsApplication the stub is taken without an existence or type check, and
			// _mosVisu stays null, so the parameterless AddVisualManagerIfNeeded throws for such
			// an instance.
			if (bIsApplication)
			{
				this._mosApplication = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObj);
			}
			else if (SystemInstances.ObjectMgr.ExistsObject(this._iProjHandle, gdObj))
			{
				this._mosVisu = SystemInstances.ObjectMgr.GetMetaObjectStub(this._iProjHandle, gdObj);
				// Only the direct parent is examined; if it is not an application object,
				// _mosApplication stays null and the application-bound methods do nothing.
				if (this._mosVisu.ParentObjectGuid != Guid.Empty)
				{
					IMetaObjectStub app = SystemInstances.ObjectMgr.GetMetaObjectStub(this._iProjHandle, this._mosVisu.ParentObjectGuid);
					if (typeof(IApplicationObject).IsAssignableFrom(app.ObjectType))
					{
						this._mosApplication = app;
					}
				}
			}
		}

		/// <summary>
		/// Leaves every field at its default so that FromApplication can fill them in.
		/// </summary>
		private VisuTaskUpdater()
		{
		}

		/// <summary>
		/// Constructor taking an application
		/// The visu objects will only be updated, if the application is not stripped
		/// </summary>
		public static VisuTaskUpdater FromApplication(int nProjectHandleVisu, Guid gdApplication)
		{
			VisuTaskUpdater vtu = new VisuTaskUpdater();
			vtu._iProjHandle = nProjectHandleVisu;
			// Unlike the constructor with bIsApplication, this checks existence and type first; on
			// failure the instance keeps a null application, and later calls return NothingDone or
			// return without changes.
			if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandleVisu, gdApplication))
			{
				IMetaObjectStub app = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandleVisu, gdApplication);
				if (typeof(IApplicationObject).IsAssignableFrom(app.ObjectType))
				{
					vtu._mosApplication = app;
				}
			}
			return vtu;
		}

		/// <summary>
		/// Call this function to insert a new or fix an old visu task for this application.
		/// Or it will do nothing, for example if the old visu task has been changed.
		/// </summary>
		public VisuTaskUpdateInformation AddVisuTaskIfNeeded()
		{
			if (this._mosApplication == null)
			{
				return VisuTaskUpdateInformation.NothingDone;
			}
			// No task or call is added while the application uses the visualization in internal
			// mode.
			if (VisualModeUtilities.IsVisualizationUsedInInternalMode(this._mosApplication))
			{
				return VisuTaskUpdateInformation.NothingDone;
			}
			return AddVisualizationTask();
		}

		/// <summary>
		/// Adds the visual manager to the task configuration of the application.
		/// </summary>
		public void AddVisualManagerIfNeeded()
		{
			// Only instances built from a visualization have _mosVisu; its name becomes the start
			// visualization of a newly created manager.
			if (this._mosVisu == null)
			{
				throw new InvalidOperationException("Unexpected call to VisuTaskUpdater.AddVisualManagerIfNeeded");
			}
			AddVisualManagerIfNeeded(this._mosVisu.Name);
		}

		/// <summary>
		/// Adds the visual manager to the task configuration of the application.
		/// </summary>
		public void AddVisualManagerIfNeeded(string stStartVisu)
		{
			if (this._mosApplication == null)
			{
				return;
			}
			AddVisualManager(stStartVisu);
		}

		/// <summary>
		/// Removes the visual manager from the task configuration of the application.
		/// </summary>
		public void RemoveVisualManager()
		{
			if (this._mosApplication == null)
			{
				return;
			}
			try
			{
				IMetaObjectStub visualManager = GetVisualManagerIfAvailable(this._mosApplication);
				if (visualManager != null)
				{
					SystemInstances.ObjectMgr.RemoveObject(this._iProjHandle, visualManager.ObjectGuid);
				}
			}
			catch
			{
			}

		}

		/// <summary>
		/// On a single-task target, this removes the first POU call named VISU_PRG or
		/// MainVisuProgram from the first task holding one, and bEvenIfChanged is ignored.
		/// Otherwise it removes the task named exactly VISU_TASK, but only if bEvenIfChanged is set
		/// or IsOriginalVisuTask holds.
		/// </summary>
		public VisuTaskUpdateInformation RemoveVisuTask(bool bEvenIfChanged)
		{
			if (this._mosApplication == null)
			{
				return VisuTaskUpdateInformation.NothingDone;
			}
			try
			{
				IMetaObjectStub taskConfig = GetTaskConfigIfAvailable(this._mosApplication);
				if (taskConfig != null)
				{
					IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(taskConfig.ProjectHandle, taskConfig.ObjectGuid);
					bool single = IsSingleTasking(mo);
					foreach (Guid taskGuid in mo.SubObjectGuids)
					{
						IMetaObjectStub moStubTask = SystemInstances.ObjectMgr.GetMetaObjectStub(this._iProjHandle, taskGuid);
						if (typeof(ITaskObject).IsAssignableFrom(moStubTask.ObjectType))
						{
							if (single)
							{
								mo = SystemInstances.ObjectMgr.GetObjectToRead(moStubTask.ProjectHandle, moStubTask.ObjectGuid);
								ITaskObject task = (ITaskObject)mo.Object;
								// Removing at i is safe because the method returns right after the
								// removal.
								for (int i = 0; i < task.POUs.Count; i++)
								{
									IPouObject pouCall = task.POUs[i];
									if (string.Compare(pouCall.Name, MAINVISUTASK_NONAMESPACE, StringComparison.OrdinalIgnoreCase) == 0
										|| string.Compare(pouCall.Name, this.MainVisuProgram, StringComparison.OrdinalIgnoreCase) == 0)
									{
										// The read copy is swapped for a writable one; the finally
										// writes it back even if the cast or the removal throws.
										mo = SystemInstances.ObjectMgr.GetObjectToModify(mo);
										try
										{
											task = (ITaskObject)mo.Object;
											task.POUs.RemoveAt(i);
										}
										finally
										{
											SystemInstances.ObjectMgr.SetObject(mo, true);
										}
										return VisuTaskUpdateInformation.PouCallRemoved;
									}
								}
							}
							else if (moStubTask.Name == MAINVISUTASK_NAME)
							{
								IMetaObject moTask = SystemInstances.ObjectMgr.GetObjectToRead(moStubTask.ProjectHandle, moStubTask.ObjectGuid);
								ITaskObject task = (ITaskObject)moTask.Object;
								if (bEvenIfChanged || this.IsOriginalVisuTask(task))
								{
									SystemInstances.ObjectMgr.RemoveObject(this._iProjHandle, moStubTask.ObjectGuid);
									SafeTouchTaskconfig(mo.ObjectGuid);
									return VisuTaskUpdateInformation.TaskRemoved;
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return VisuTaskUpdateInformation.NothingDone;
		}

		/// <summary>
		/// Constant string that contains the name of the visualization program (with namespace)
		/// </summary>
		public string MainVisuProgram
		{
			// The value is recomputed on every access, including inside the loops of
			// RemoveVisuTask and AddVisualizationTask. The application guid is preferred over the
			// visualization guid for the TargetVisuLight check. A light target gets the plain
			// VISU_PRG; otherwise the namespaced Visu_Prg name from the library identifiers is
			// used.
			get
			{
				ILibraryIdentifiers li = LibraryIdentifiersFactory.CreateLibraryIdentifiers(null);
				Debug.Assert(li != null);

				if(this._mosVisu != null || this._mosApplication != null)
				{
					Guid visuObjGuid = Guid.Empty;
					if(this._mosApplication != null)
						visuObjGuid = this._mosApplication.ObjectGuid;
					else
						visuObjGuid = this._mosVisu.ObjectGuid;

					TargetVisuLight vtm = new TargetVisuLight(this._iProjHandle, visuObjGuid);
					if(vtm.IsTargetVisuLight())
						return MAINVISUTASK_NONAMESPACE;
				}

				return li.Visu_Prg;
			}
		}

		/// <summary>
		/// checks if target client concept is in the library manager and inserts it,
		/// but only of project is original
		/// </summary>
		public void AddVisualClientsIfNeeded()
		{
			try
			{
				IMetaObjectStub visualMgr = GetVisualManagerIfAvailable(this._mosApplication);
				if (visualMgr != null)
				{
					if (_mosApplication != null)
					{
						string startVisu = Utilities.GetStartVisualization(visualMgr);
						IMetaObject moVisuMgr = SystemInstances.ObjectMgr.GetObjectToRead(visualMgr.ProjectHandle, visualMgr.ObjectGuid);
						IVisualManagerObject m = (IVisualManagerObject)moVisuMgr.Object;
						// The target and web clients are decided separately. Each one is added
						// only if the manager supports it, the manager asks for it by default, and
						// no child of that type exists yet. The new child gets a fresh guid, a
						// localized name and position -1, and its factory is notified after the
						// add.
						if (TargetClientCommon.SupportsTargetVisu(m) && TargetClientCommon.InsertByDefault(m)
							&& !this.ContainsChildObject<ITargetVisualizationObject>(visualMgr))
						{
							TargetVisualizationObjectFactory factory = new TargetVisualizationObjectFactory();
							ITargetVisualizationObject o = (ITargetVisualizationObject)factory.Create ();
							Guid guid = SystemInstances.ObjectMgr.AddObject(this._iProjHandle, visualMgr.ObjectGuid, Guid.NewGuid(), o, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TargetVisualizationObjectName"), -1);
							factory.ObjectCreated(this._iProjHandle, guid);
						}
						if(WebVisualizationCommon.SupportsWebVisu(m) && WebVisualizationCommon.InsertByDefault(m)
						   && !this.ContainsChildObject<IWebVisualizationObject>(visualMgr))
						{
							WebVisualizationObjectFactory factory = new WebVisualizationObjectFactory();
							IWebVisualizationObject o = (IWebVisualizationObject)factory.Create();
							Guid guid = SystemInstances.ObjectMgr.AddObject(this._iProjHandle, visualMgr.ObjectGuid, Guid.NewGuid(), o, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WebVisualizationObjectName"), -1);
							factory.ObjectCreated(this._iProjHandle, guid);
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// True when the manager has at least one child stub of type T.
		/// </summary>
		private bool ContainsChildObject<T>(IMetaObjectStub mosVisuMgr)
		{
			Debug.Assert(mosVisuMgr != null, "mosVisuMgr != null");
			var firstChild = Utilities.FindFirstChildObjectStub<T>(mosVisuMgr.ProjectHandle, mosVisuMgr.ObjectGuid);
			return firstChild != null;
			}

		/// <summary>
		/// An existing visual manager is left untouched. A new one keeps the factory's start
		/// visualization unless stStartVisu is non-empty, and any failure is swallowed.
		/// </summary>
		private void AddVisualManager(string stStartVisu)
		{
			try
			{
				IMetaObjectStub visualManager = GetVisualManagerIfAvailable(this._mosApplication);
				if (visualManager == null)
				{
					IObjectFactory factory = new VisualManagerObjectFactory();
					IVisualManagerObject manager = (IVisualManagerObject)factory.Create();
					if(stStartVisu != null && stStartVisu.Length > 0)
						manager.ViewSettings.StartVisu = stStartVisu;
					Guid guid = SystemInstances.ObjectMgr.AddObject(this._iProjHandle, this._mosApplication.ObjectGuid, Guid.NewGuid(), manager, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualManagerObjectName"), -1);
					factory.ObjectCreated(this._iProjHandle, guid);
				}
			}
			catch
			{
			}
		}

		private VisuTaskUpdateInformation AddVisualizationTask()
		{
			try
			{
				IMetaObjectStub taskConfig = GetTaskConfigIfAvailable(this._mosApplication);
				if (taskConfig == null)
				{
					// A missing task configuration is created under the application with the fixed
					// name "Task configuration". Being new, it has no tasks, so a single-task
					// target then returns NothingDone.
					ITaskConfigObject tco = (ITaskConfigObject)ComponentManager.Singleton.CreateInstance(Guids.TaskConfigObject);
					Guid guid = SystemInstances.ObjectMgr.AddObject(this._mosApplication.ProjectHandle, this._mosApplication.ObjectGuid, Guid.NewGuid(), tco, "Task configuration", -1);
					taskConfig = SystemInstances.ObjectMgr.GetMetaObjectStub(this._mosApplication.ProjectHandle, guid);
				}
				if (taskConfig != null)
				{
					IMetaObject moTaskConfig = SystemInstances.ObjectMgr.GetObjectToRead(taskConfig.ProjectHandle, taskConfig.ObjectGuid);
					bool single = this.IsSingleTasking(moTaskConfig);
					IMetaObjectStub taskForPou = null;
					if (taskConfig.SubObjectGuids.Length > 0)
					{
						foreach (Guid taskGuid in taskConfig.SubObjectGuids)
						{
							IMetaObjectStub moStubTask = SystemInstances.ObjectMgr.GetMetaObjectStub(this._iProjHandle, taskGuid);
							// taskForPou records the first sub-object of the configuration; this
							// is taken before the task-type test.
							if(taskForPou == null)
							{
								taskForPou = moStubTask;
							}
							if (typeof(ITaskObject).IsAssignableFrom(moStubTask.ObjectType))
							{
								IMetaObject moTask = SystemInstances.ObjectMgr.GetObjectToRead(moStubTask.ProjectHandle, moStubTask.ObjectGuid);
								ITaskObject task = (ITaskObject)moTask.Object;
								foreach (IPouObject pouCall in task.POUs)
								{
									// Any of three names in any task counts as existing, compared
									// case-insensitively. For example, a call named "visu_prg" or
									// "VisuWithClientHandling" stops the insert.
									if (string.Compare(pouCall.Name, MAINVISUTASK_NONAMESPACE, StringComparison.OrdinalIgnoreCase) == 0
										|| string.Compare(pouCall.Name, MAINVISUTASK_OLD, StringComparison.OrdinalIgnoreCase) == 0
										|| string.Compare(pouCall.Name, this.MainVisuProgram, StringComparison.OrdinalIgnoreCase) == 0)
									{
										return VisuTaskUpdateInformation.ExistedAlready;
									}
								}
							}
						}
					}

					// A single-task target gets the call appended to the first sub-object instead
					// of a new task.
					if (single)
					{
						if (taskForPou != null)
						{
							this.AddCallToTaskObject(taskForPou);
							return VisuTaskUpdateInformation.PouCallAdded;
						}
						else
							return VisuTaskUpdateInformation.NothingDone;
					}
					else
					{
						// The priority and interval are chosen in layers, and later layers win.
						// The base priority is MaxTaskPriority - 1 (e.g. 32 gives 31), or 0
						// without ITargetTaskInfo3, and the base interval is "100". An
						// application-defined "visualization" task replaces the priority and, when
						// given, the cycle time. Then target visualization view settings replace
						// each value that is not -1.
						ITaskConfigObject2 tco = moTaskConfig.Object as ITaskConfigObject2;
						ITargetTaskInfo3 tti3 = tco != null ? tco.GetITargetTaskInfo()as ITargetTaskInfo3 : null;
						IApplicationDefinedTask vt = tti3 != null ? tti3.GetApplicationDefinedTask("visualization") : null;
						int nVisPrio = tti3 != null ? tti3.MaxTaskPriority - 1 : 0;
						string sVisuInterval = this.VisuTaskInterval;
						if (vt != null)
						{
							nVisPrio = vt.DefaultTaskPriority;
							if (vt.CycleTimeDefault != null)
								sVisuInterval = vt.CycleTimeDefault;
						}
						ITaskObject to = (ITaskObject)ComponentManager.Singleton.CreateInstance(Guids.TaskObject);
						IMetaObjectStub moVisu = this.GetVisualManagerIfAvailable(this._mosApplication);
						if (moVisu != null)
						{
							Guid[] guids = moVisu.SubObjectGuids;
							if (guids != null)
							{
								// Every target visualization child is applied in turn, so the last
								// one whose settings differ from -1 decides the priority and
								// interval.
								foreach (Guid g in guids)
								{
									IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(moVisu.ProjectHandle, g);
									Debug.Assert(stub != null);
									if (ReflectionHelper.CheckImplementsInterface(stub.ObjectType, typeof(ITargetVisualizationObject).FullName))
									{
										IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
										Debug.Assert(stub != null);
										ITargetVisualizationObject tvo = (ITargetVisualizationObject) mo.Object;
										ITargetVisualizationViewSettings2 vs = tvo.ViewSettings as ITargetVisualizationViewSettings2;
										if (vs != null)
										{
											if(vs.VisuTaskPriority != -1)
												nVisPrio = vs.VisuTaskPriority;
											if (vs.VisuTaskCycleTime != -1)
												sVisuInterval = vs.VisuTaskCycleTime.ToString();
                                        }
									}
							}
						}
						}
						// The unit is always ms, even when the interval comes from a cycle time in
						// the settings; e.g. a VisuTaskCycleTime of 200 yields interval "200" in
						// ms.
						to.KindOf = KindOfTask.Cyclic;
						to.Interval = sVisuInterval;
						to.IntervalUnit = this.VisuTaskIntervalUnit;
						to.Priority = nVisPrio.ToString();
						// The new task is named VISU_TASK, which is the name RemoveVisuTask looks
						// for. AddCallToTaskObject then writes the call and checks out the
						// configuration again.
						Guid guid = SystemInstances.ObjectMgr.AddObject(this._iProjHandle, taskConfig.ObjectGuid, Guid.NewGuid(), to, MAINVISUTASK_NAME, -1);
						IMetaObjectStub moTask = SystemInstances.ObjectMgr.GetMetaObjectStub(this._iProjHandle, guid);
						this.AddCallToTaskObject(moTask);
						return VisuTaskUpdateInformation.NewTaskAdded;
					}
				}
			}
			catch
			{
			}
			return VisuTaskUpdateInformation.NothingDone;
		}

		/// <summary>
		/// These defaults serve both for new tasks and for the IsOriginalVisuTask comparison.
		/// </summary>
		private string VisuTaskInterval
		{
			get { return "100"; }
		}
		private string VisuTaskIntervalUnit
		{
			get { return "ms"; }
		}

		/// <summary>
		/// A task counts as unchanged only with the unit "ms", interval "100" and exactly one call,
		/// whose name matches MainVisuProgram case-sensitively. A task created with interval "200"
		/// from the settings fails this test, so RemoveVisuTask(false) keeps it.
		/// </summary>
		private bool IsOriginalVisuTask(ITaskObject to)
		{
			return to.IntervalUnit == this.VisuTaskIntervalUnit
				&& to.Interval == this.VisuTaskInterval
				&& to.POUs.Count == 1
				&& to.POUs[0].Name == this.MainVisuProgram;
		}

		/// <summary>
		/// Returns the first direct child that is a task configuration, or null if there is none;
		/// deeper levels are not searched.
		/// </summary>
		private IMetaObjectStub GetTaskConfigIfAvailable(IMetaObjectStub mosApp)
		{
			foreach (Guid guid in mosApp.SubObjectGuids)
			{
				IMetaObjectStub moStub = SystemInstances.ObjectMgr.GetMetaObjectStub(mosApp.ProjectHandle, guid);
				if (typeof(ITaskConfigObject).IsAssignableFrom(moStub.ObjectType))
				{
					return moStub;
				}
			}
			return null;
		}

		/// <summary>
		/// Same search as above, but for the first direct child that is a visual manager.
		/// </summary>
		private IMetaObjectStub GetVisualManagerIfAvailable(IMetaObjectStub mosApp)
		{
			foreach (Guid guid in mosApp.SubObjectGuids)
			{
				IMetaObjectStub moStub = SystemInstances.ObjectMgr.GetMetaObjectStub(mosApp.ProjectHandle, guid);
				if (typeof(IVisualManagerObject).IsAssignableFrom(moStub.ObjectType))
				{
					return moStub;
				}
			}
			return null;
		}

		/// <summary>
		/// The direct cast throws if the configuration is not an ITaskConfigObject2; callers catch
		/// this. Missing target task info counts as multi-task.
		/// </summary>
		private bool IsSingleTasking(IMetaObject moTaskConfig)
		{
			ITaskConfigObject2 tco = (ITaskConfigObject2)moTaskConfig.Object;
			ITargetTaskInfo tti = tco.GetITargetTaskInfo();
			return tti != null && tti.MaxNumOfTasks == 1;
		}

		/// <summary>
		/// The finally writes the task back even if adding the call fails. The task's parent is
		/// then touched, which assumes that parent is the task configuration.
		/// </summary>
		private void AddCallToTaskObject(IMetaObjectStub mosTask)
		{
			IMetaObject moTaskWorking = null;
			try
			{
				moTaskWorking = SystemInstances.ObjectMgr.GetObjectToModify(mosTask.ProjectHandle, mosTask.ObjectGuid);
				ITaskObject to = (ITaskObject)moTaskWorking.Object;
				IPouObject poc = to.CreatePOU(this.MainVisuProgram);
				to.POUs.Add(poc);
			}
			finally
			{
				if (moTaskWorking != null)
				{
					SystemInstances.ObjectMgr.SetObject(moTaskWorking, true);
					moTaskWorking = null;
				}
				this.SafeTouchTaskconfig(mosTask.ParentObjectGuid);
			}
		}

		/// <summary>
		/// Checks the configuration out for modification and writes it back without changes. An
		/// exception from the checkout is not caught here and reaches the caller; the finally only
		/// ensures the write-back once the checkout succeeded.
		/// </summary>
		private void SafeTouchTaskconfig(Guid gdTaskconfig)
		{
			IMetaObject moTaskConfigWorking = null;
			try
			{
				moTaskConfigWorking = SystemInstances.ObjectMgr.GetObjectToModify(this._iProjHandle, gdTaskconfig);
			}
			finally
			{
				if (moTaskConfigWorking != null)
				{
					SystemInstances.ObjectMgr.SetObject(moTaskConfigWorking, true);
					moTaskConfigWorking = null;
				}
			}
		}
	}
}
