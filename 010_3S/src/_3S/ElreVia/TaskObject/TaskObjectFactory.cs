/*
 * Describes task objects and creates them under a task configuration. AcceptsParentObject stores
 * the parent, and the WizardPage getter uses it to tell the page whether the configuration's task
 * limit is reached, so the parent check must come first. After the object is created,
 * ObjectCreated loads it for modification and reads the parent's target task info. It then picks
 * the first task kind that is supported and below its limit, fills in priority, interval and
 * watchdog defaults, and saves the object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TaskObject
{
	[TypeGuid("{EBBE0F73-C9FF-42e3-9DF9-113EF094F267}")]
	public class TaskObjectFactory : IObjectFactory
	{
		private static readonly Guid GUID_NAMESPACE = new Guid("{75385B7C-A270-4b54-9E3F-C7FB8FCE1761}");

		public Guid Namespace
		{
			get { return GUID_NAMESPACE; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TaskObjectDefaultName"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TaskObjectDescription"); }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.TaskObject.TaskObjectSmallIcon.ico"); }
		}

		public Icon LargeIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.TaskObject.TaskObjectLargeIcon.ico"); }
		}

		public Control WizardPage
		{
			get
			{
				// Recomputed on every read from the _tco stored by the latest AcceptsParentObject
				// call; it is false when there is none.
				_wizard.MaxTasksReached = MaxTasksReached();
				return _wizard;
			}
		}
		/// <summary>
		/// One page instance is reused for every creation.
		/// </summary>
		TaskObjectWizardPage _wizard = new TaskObjectWizardPage();

		public Control ObjectNameControl
		{
			get
			{
				return _wizard.NameControl;
			}
		}

		public string ObjectBaseName
		{
			get
			{
				return "Task";
			}
		}

		public IObject Create()
		{
			// Returns a bare instance; defaults are filled in later by ObjectCreated.
			return (TaskObject)ComponentManager.Singleton.CreateInstance(TaskObject.TypeGuid);
		}

		/// <summary>
		/// Batch arguments are ignored.
		/// </summary>
		public IObject Create(string[] stBatchArguments)
		{
			return Create();
		}

		/// <summary>
		/// Each failed lookup returns silently, so the object keeps its construction values and is
		/// not written back.
		/// </summary>
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidObject);
			if (mo == null)
				return;

			IMetaObject parent = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, mo.ParentObjectGuid);
			if (parent == null)
				return;

			// The null check covers only a null Object; an object of another type makes the cast
			// throw InvalidCastException.
			ITaskConfigObject2 tco = (ITaskConfigObject2)parent.Object;
			if (tco == null)
				return;

			ITargetTaskInfo info = tco.GetITargetTaskInfo();
			if (info == null)
				return;

			ITaskObject task = (ITaskObject)mo.Object;
			if (task == null)
				return;

			//choose a default task kind
			if (info.SupportInterval && NumOfTasks(tco, guidObject, KindOfTask.IntervalTask) < info.MaxIntervalTasks)
				task.KindOf = KindOfTask.IntervalTask;
			else if (info.SupportFreewheeling && NumOfTasks(tco, guidObject, KindOfTask.FreewheelTask) < info.MaxFreeTasks)
				task.KindOf = KindOfTask.FreewheelTask;
			else if (info.SupportEvent && NumOfTasks(tco, guidObject, KindOfTask.EventTask) < info.MaxEventTasks)
				task.KindOf = KindOfTask.EventTask;
			else if (info.SupportStatus && NumOfTasks(tco, guidObject, KindOfTask.StatusTask) < info.MaxStatusTasks)
				task.KindOf = KindOfTask.StatusTask;
			else if (info.SupportExternal && NumOfTasks(tco, guidObject, KindOfTask.ExternalEvent) < info.MaxExternalEvents)
			{
				// This branch runs only when the interval, freewheel, event and status kinds are
				// each unsupported or full. For example, with MaxIntervalTasks 1 and one other
				// interval task, the count 1 is not below 1, so the chain moves on. If the target
				// lists external events, the first one's name is taken. When no kind fits, the
				// final else still picks IntervalTask whatever its limit.
				task.KindOf = KindOfTask.ExternalEvent;
				if (info.ExternalEvents != null && info.ExternalEvents.Length > 0)
					task.ExternalEvent = info.ExternalEvents[0].Name;
			}
			else
				task.KindOf = KindOfTask.IntervalTask;

			// Priority is stored as the text of the target's default number, and the interval unit
			// is always "ms".
			task.Priority = info.DefaultTaskPriority.ToString();
			task.Interval = info.CycleTimeDefault;
			task.IntervalUnit = "ms";

			//set the watchdog sensitivity and default value
			task.Watchdog.Sensitivity = "1";
			// Sensitivity stays "1" when the info does not implement ITargetTaskInfo5; otherwise
			// the target values are used, falling back to "1", false and an empty time.
			ITargetTaskInfo5 info5 = info as ITargetTaskInfo5;
			if (info5 != null)
			{
				task.Watchdog.Sensitivity = info5.GetStringValue(TaskConfigConstants.TCC_DEFAULTWATCHDOGSENSITIVITY, "1");
				task.Watchdog.Enabled = info5.GetBoolValue(TaskConfigConstants.TCC_WATCHDOGENABLED, false);
				task.Watchdog.Time = info5.GetStringValue(TaskConfigConstants.TCC_DEFAULTWATCHDOGTIME, "");
			}
			// Writes the modified object back to the object manager.
			SystemInstances.ObjectMgr.SetObject(mo, true, null);
		}

		/// <summary>
		/// Set by AcceptsParentObject and read only by MaxTasksReached.
		/// </summary>
		ITaskConfigObject2 _tco = null;
		/// <summary>
		/// Clears _tco first, so a rejected or null parent drops the configuration from an earlier
		/// call. The type check is by ITaskConfigObject's name, but the stored cast is to
		/// ITaskConfigObject2.
		/// </summary>
		public bool AcceptsParentObject(IObject parentObject)
		{
			_tco = null;
			if (parentObject != null)
			{
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ITaskConfigObject).FullName))
				{
					_tco = (ITaskConfigObject2)parentObject;
				}
				return ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ITaskConfigObject).FullName);
			}
			return false;
		}

		public Type ObjectType
		{
			get { return typeof(TaskObject); }
		}

		public Type[] EmbeddedObjectTypes
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Counts tasks of the given kind, skipping the one with guidToIgnore; with three interval
		/// tasks that include the new one, the result is 2.
		/// </summary>
		int NumOfTasks(ITaskConfigObject tco, Guid guidToIgnore, KindOfTask type)
		{
			int count = 0;
			ITaskObject[] tasks = tco.Tasks;
			foreach (ITaskObject task in tasks)
			{
				if (task.MetaObject.ObjectGuid == guidToIgnore)
					continue;

				if (task.KindOf == type)
					count++;
			}

			return count;
		}

		/// <summary>
		/// True when MaxNumOfTasks is at or below the number of the configuration's sub-objects; a
		/// limit of 4 with 4 sub-objects gives true. All sub-objects are counted, not only tasks.
		/// </summary>
		bool MaxTasksReached()
		{
			if (_tco == null) return false;

			ITargetTaskInfo tti = _tco.GetITargetTaskInfo();
			if (tti != null && tti.MaxNumOfTasks <= _tco.MetaObject.SubObjectGuids.Length)
				return true;

			return false;
		}
	}
}
