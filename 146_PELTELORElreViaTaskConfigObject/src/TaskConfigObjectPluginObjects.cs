/*
 * Serializable data objects and the factory for a task configuration plugin. Watchdog keeps an
 * enable flag, a sensitivity string and a time held in an embedded IECTime, whose value and unit
 * it exposes directly. TaskConfigObjectFactory creates TaskConfigObject instances through the
 * component manager and accepts a parent only if it is an application object without a task
 * configuration. After creation it adds a default task beneath the new object and opens that
 * task's editor. SystemEvent and SystemEventList are obsolete event records and a typed list of
 * them.
 */
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.TaskConfigObject
{
	/// <summary>
	/// Persisted fields carry a storage version, by-value duplication and a serialization name; the
	/// properties read and write them without validation.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{8046CB67-DDFB-4a79-BE18-E5FCC57C10C5}")]
	public class Watchdog : GenericObject2, IWatchdog, IGenericObject, IArchivable, ICloneable, IComparable
	{
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		[DefaultSerialization("Enabled")]
		private bool _bEnabled;

		public bool Enabled
		{
			get
			{
				return _bEnabled;
			}
			set
			{
				_bEnabled = value;
			}
		}

		/// <summary>
		/// Time and TimeUnit delegate to the nested _time object, so their values are stored inside
		/// that IECTime rather than in fields of their own.
		/// </summary>
		public string Time
		{
			get
			{
				return _time.Time;
			}
			set
			{
				_time.Time = value;
			}
		}

		public string TimeUnit
		{
			get
			{
				return _time.Unit;
			}
			set
			{
				_time.Unit = value;
			}
		}

		public string Sensitivity
		{
			get
			{
				return _sensitivity;
			}
			set
			{
				_sensitivity = value;
			}
		}

		/// <summary>
		/// Created with the object, so a new Watchdog starts with an empty time and the unit "ms"
		/// taken from IECTime's defaults.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		[DefaultSerialization("Time")]
		private IECTime _time = new IECTime();

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		[DefaultSerialization("Sensitivity")]
		private string _sensitivity = "";
	}

	[TypeGuid("{977AAA11-CA74-4883-9815-218B43EEE295}")]
	public class TaskConfigObjectFactory : IObjectFactory
	{
		/// <summary>
		/// Component GUID of the factory that ObjectCreated instantiates to build the default task.
		/// </summary>
		private static Guid TASKFACTORY_GUID = new Guid("{EBBE0F73-C9FF-42e3-9DF9-113EF094F267}");

		/// <summary>
		/// One wizard page per factory; WizardPage returns it, and ObjectNameControl returns its
		/// name box.
		/// </summary>
		private TaskConfigWizardPage _wizard = new TaskConfigWizardPage();

		public Guid Namespace => Guid.Empty;

		public string Name => SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TaskConfigObjectName");

		public string Description => SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TaskConfigObjectDescription");

		public Icon SmallIcon => SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.TaskConfigObject.TaskConfigObjectSmallIcon.ico");

		public Icon LargeIcon => SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.TaskConfigObject.TaskConfigObjectLargeIcon.ico");

		public Control WizardPage => _wizard;

		public Control ObjectNameControl => _wizard.NameControl;

		public string ObjectBaseName => "TaskConfiguration";

		public Type ObjectType => typeof(TaskConfigObject);

		public Type[] EmbeddedObjectTypes => null;

		public IObject Create()
		{
			// A null result passes through the cast as null, while an instance of any other type
			// throws InvalidCastException.
			TaskConfigObject taskConfigObject = (TaskConfigObject)ComponentManager.Singleton.CreateInstance(TaskConfigObject.Guid);
			return taskConfigObject;
		}

		public IObject Create(string[] stBatchArguments)
		{
			// Batch arguments are ignored.
			return Create();
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			try
			{
				IEngine3 engine = SystemInstances.Engine as IEngine3;
				// An OEM setting that is present and true suppresses the automatic task entirely.
				if (engine != null && engine.OEMCustomization.HasValue("TaskConfigObject", "ProhibitAutomaticTaskGeneration") && engine.OEMCustomization.GetBoolValue("TaskConfigObject", "ProhibitAutomaticTaskGeneration"))
				{
					return;
				}
				// Any exception in these steps lands in the empty catch below, so creating the
				// task configuration object does not fail because of its default task.
				IObjectFactory objectFactory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TASKFACTORY_GUID);
				if (objectFactory == null)
				{
					return;
				}
				ITaskObject taskObject = objectFactory.Create() as ITaskObject;
				if (taskObject != null)
				{
					// The task gets a fresh GUID and the name "Task" under the new object. Its own
					// factory's ObjectCreated runs before the stub is read and the task is opened
					// with the default editor view factory for its type.
					Guid guid = Guid.NewGuid();
					SystemInstances.ObjectMgr.AddObject(nProjectHandle, guidObject, guid, taskObject, "Task", -1);
					objectFactory.ObjectCreated(nProjectHandle, guid);
					IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
					Type objectType = metaObjectStub.ObjectType;
					Type[] embeddedObjectTypes = metaObjectStub.EmbeddedObjectTypes;
					Guid defaultEditorViewFactory = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(objectType, embeddedObjectTypes);
					SystemInstances.Engine.Frame.OpenEditorView(metaObjectStub, defaultEditorViewFactory, null);
				}
			}
			catch
			{
			}
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			return Common.AcceptsParentObject(parentObject);
		}
	}

	[StorageVersion("3.3.0.0")]
	[TypeGuid("{39EF4DC3-FDD2-4769-82F6-543B0243209C}")]
	public class IECTime : GenericObject2
	{
		/// <summary>
		/// Time is kept as a free string with no parsing, and Unit defaults to "ms".
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		[DefaultSerialization("Time")]
		protected string _time = "";

		[DefaultDuplication(DuplicationMethod.ByValue)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Unit")]
		protected string _timeUnit = "ms";

		public string Time
		{
			get
			{
				return _time;
			}
			set
			{
				_time = value;
			}
		}

		public string Unit
		{
			get
			{
				return _timeUnit;
			}
			set
			{
				_timeUnit = value;
			}
		}
	}

	[TypeGuid("{99CB0086-E8FE-4e1c-8C04-1031B97091E7}")]
	[Obsolete("DO NOT USE. Use ISysEvent instead.")]
	[StorageVersion("3.3.0.0")]
	public class SystemEvent : GenericObject2, ISystemEvent, IGenericObject, IArchivable, ICloneable, IComparable
	{
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		[DefaultSerialization("Enabled")]
		protected bool _bEnabled;

		[DefaultDuplication(DuplicationMethod.ByValue)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Name")]
		protected string _stName = "";

		[DefaultDuplication(DuplicationMethod.ByValue)]
		[DefaultSerialization("POU")]
		[StorageVersion("3.3.0.0")]
		protected string _stPOU = "";

		[DefaultSerialization("Description")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		protected string _stDescription = "";

		/// <summary>
		/// Unlike the other fields it carries only a duplication attribute; a new event starts with
		/// Id -1.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.ByValue)]
		private long _lId = -1L;

		public string Name
		{
			get
			{
				return _stName;
			}
			set
			{
				_stName = value;
			}
		}

		public long Id
		{
			get
			{
				return _lId;
			}
			set
			{
				_lId = value;
			}
		}

		public string POU
		{
			get
			{
				return _stPOU;
			}
			set
			{
				_stPOU = value;
			}
		}

		public string Description
		{
			get
			{
				return _stDescription;
			}
			set
			{
				_stDescription = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return _bEnabled;
			}
			set
			{
				_bEnabled = value;
			}
		}
	}

	[TypeGuid("{7BE1D5A4-D68C-4bc6-A7E5-E42A0AB42A09}")]
	[Obsolete("DO NOT USE. Use ISysEvent instead.")]
	[StorageVersion("3.3.0.0")]
	public class SystemEventList : CollectionBase, ISystemEventList, IList, ICollection, IEnumerable
	{
		/// <summary>
		/// Returns the index at which the event was placed in the underlying list.
		/// </summary>
		public int Add(ISystemEvent sysEvent)
		{
			return base.List.Add(sysEvent);
		}

		public void AddRange(ISystemEventList eventList)
		{
			// Items are appended in enumeration order with no check for duplicates.
			foreach (ISystemEvent item in (IEnumerable)eventList)
			{
				base.List.Add(item);
			}
		}

		public void Insert(int nIndex, ISystemEvent sysEvent)
		{
			base.List.Insert(nIndex, sysEvent);
		}

		public void Remove(ISystemEvent sysEvent)
		{
			base.List.Remove(sysEvent);
		}

		public ISystemEvent FindEvent(string stName)
		{
			// string.Equals compares case-sensitively and ordinally; the first match wins, and
			// null is returned when nothing matches.
			foreach (ISystemEvent item in base.List)
			{
				if (item.Name.Equals(stName))
				{
					return item;
				}
			}
			return null;
		}

		public ISystemEvent this[int nIndex]
		{
			get
			{
				return (ISystemEvent)base.List[nIndex];
			}
			set
			{
				base.List[nIndex] = value;
			}
		}

		/// <summary>
		/// The new list holds the same event references, so edits to an event show in both lists,
		/// while adding or removing items affects only one.
		/// </summary>
		public ISystemEventList ShallowCopy()
		{
			SystemEventList systemEventList = new SystemEventList();
			foreach (ISystemEvent item in this)
			{
				systemEventList.Add(item);
			}
			return systemEventList;
		}
	}
}
