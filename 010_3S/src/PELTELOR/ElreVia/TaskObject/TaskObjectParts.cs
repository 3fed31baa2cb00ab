using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TaskObject
{
	/// <summary>
	/// Represents a task which will be called periodically.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{F194D1EF-7376-42ce-A729-4A5485A97A46}")]
	public class PouObject : GenericObject2, IPouObject
	{
		#region -- Private Fields ---------------------------------------------

		/// <summary>
		/// Copied on duplication but, unlike Name and Comment, not serialized. -1 marks an id that
		/// has not been assigned.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Copy)]
		private long _lId = -1;
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Name")]
		[StorageVersion("3.3.0.0")]
		private string _stName;
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Comment")]
		[StorageVersion("3.3.0.0")]
		private string _stComment;

		/// <summary>
		/// Not marked for duplication or serialization, so a copied or loaded object has no task
		/// until PouObjectList.Task assigns one.
		/// </summary>
		private TaskObject _task;

		#endregion

		public PouObject()
		{
			// Name and Comment start empty rather than null.
			_stName = string.Empty;
			_stComment = string.Empty;
		}

		#region -- IPouObject Members -----------------------------------------

		public long Id
		{
			get { return _lId; }
			set { _lId = value; }
		}

		public string Name
		{
			get { return _stName; }
			set
			{
				_stName = value;
			}
		}

		public string Comment
		{
			get { return _stComment; }
			set { _stComment = value; }
		}

		/// <summary>
		/// Sets the task where the pou object belongs to.
		/// </summary>
		public TaskObject Task
		{
			set { _task = value; }
		}

		#endregion

	} // end of PouObject class

	/// <summary>
	/// This class represents a list of '<see cref="IPouObject"/>'s of a '<see cref="TaskObject"/>'.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{33F568BB-4A2C-48cb-A762-34CCA3066D03}")]
	public class PouObjectList : CollectionBase, IPouObjectList
	{
		#region -- Private & Protected Fields ---------------------------------------------

		private TaskObject _task;

		#endregion

		#region -- Properties -------------------------------------------------------

		/// <summary>
		/// Sets the task where the pou object list belongs to.
		/// </summary>
		public TaskObject Task
		{
			get { return _task; }
			set 
			{
				_task = value;
				// also set pous
				foreach (PouObject pou in List)
				{
					// Propagating the task requires every item to be a PouObject. Add accepts any
					// IPouObject, but this loop's cast throws InvalidCastException on any other
					// type.
					pou.Task = value;
				}
			}
		}

		#endregion

		#region -- IPouObjectList Members -------------------------------------------

		/// <summary>
		/// Adds a pou object to the list.
		/// </summary>
		/// <param name="pou">New pou object to be added.</param>
		/// <returns>Index where the pou object was added.</returns>
		public int Add(IPouObject pou)
		{
			return List.Add(pou);
		}

		/// <summary>
		/// Inserts a pou object to the list.
		/// </summary>
		/// <param name="nIndex">The index to which the pou object shall be inserted.</param>
		/// <param name="pou">New pou object to be inserted.</param>
		public void Insert(int nIndex, IPouObject pou)
		{
			List.Insert(nIndex, pou);
		}

		/// <summary>
		/// Gets or Sets the '<see cref="IPouObject"/>'-object at the specified index.
		/// </summary>
		public IPouObject this[int nIndex]
		{
			get { return (IPouObject)List[nIndex]; }
			set { List[nIndex] = value; }
		}

		/// <summary>
		/// Removes the '<see cref="IPouObject"/>'-object which is identically
		/// with the specified one.
		/// </summary>
		/// <param name="pou">
		/// The '<see cref="IPouObject"/>'-object which to be removed.</param>
		public void Remove(IPouObject pou)
		{
			List.Remove(pou);
		}

		#endregion

		#region -- ICloneable Members -----------------------------------------------

		public object Clone()
		{
			PouObjectList new_list = new PouObjectList();

			foreach (object o in this)
			{
				// Each item must implement ICloneable or this cast throws. The clones, not the
				// originals, go into the new list.
				new_list.Add((IPouObject)((ICloneable)o).Clone());
			}

			// This is set after all items are added so the setter's loop hands the task to every
			// clone. The task itself is shared, not cloned. An empty list yields an empty clone
			// with the same task.
			new_list.Task = _task;
			return new_list;
		}

		#endregion
	} 

	/// <summary>
	/// Task object watchdog
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{97C20FCF-2C50-4dbb-8FAA-06FF4F1E4275}")]
	public class Watchdog : GenericObject2, IWatchdog
	{
		#region -- Private Fields -------------------------------------------

		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Enabled")]
		[StorageVersion("3.3.0.0")]
		private bool _bEnabled;
		[DefaultDuplication(DuplicationMethod.Copy)] 
		[DefaultSerialization("Time")]
		[StorageVersion("3.3.0.0")]
		private IECTime _time = new IECTime(); // IECTime object stores a iec time string (T#...)
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Sensitivity")]
		[StorageVersion("3.3.0.0")]
		private string _sensitivity = "";

		#endregion -- Private Fields ----------------------------------------

		#region -- IWatchdog Members ------------------------------------------

		/// <summary>
		/// Whether the watchdog is enabled.
		/// </summary>
		public bool Enabled
		{
			get { return _bEnabled; }
			set { _bEnabled = value; }
		}

		/// <summary>
		/// Time of the watchdog.
		/// </summary>
		public string Time
		{
			// Value and unit are kept apart in the embedded IECTime, so T#200ms is held as Time
			// "200" and TimeUnit "ms".
			get { return _time.Time; }
			set { _time.Time = value; }
		}

		/// <summary>
		/// Time unit of the watchdog.
		/// </summary>
		public string TimeUnit
		{
			get { return _time.Unit; }
			set { _time.Unit = value; }
		}

		/// <summary>
		/// Sensitivity of the watchdog.
		/// </summary>
		public string Sensitivity
		{
			get { return _sensitivity; }
			set { _sensitivity = value; }
		}

		#endregion
	} 

	/// <summary>
	/// IEC time, eg. T#200ms, TIME#10s etc.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{68E48988-4399-454b-AE43-E500B779C242}")]
	public class IECTime : GenericObject2
	{
		#region -- Private Fields -------------------------------------------

		/// <summary>
		/// Value of the time string. Note: it doesn't include the unit.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Time")]
		[StorageVersion("3.3.0.0")]
		protected string _time = "";
		/// <summary>
		/// Unit of the time string. default is 'ms'
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Unit")]
		[StorageVersion("3.3.0.0")]
		protected string _timeUnit = "ms";

		#endregion

		#region -- Properties -------------------------------------------------------

		/// <summary>
		/// Gets or sets the time string without the unit.
		/// </summary>
		public string Time
		{
			get { return _time; }
			set { _time = value; }
		}

		/// <summary>
		/// Gets or sets the time unit string.
		/// </summary>
		public string Unit
		{
			get { return _timeUnit; }
			set { _timeUnit = value; }
		}

		#endregion
	}

	[StorageVersion("3.5.3.0")]
	[TypeGuid("{413E2A7D-ADB1-4D2C-BE29-6AE6E4FAB820}")]
	public class TaskPOUCallObject : GenericObject2, IObject, ITransientObject
	{
		#region -- Private Fields ---------------------------------------------

		/// <summary>
		/// Not duplicated or serialized, so the meta object has to be assigned again after copying
		/// or loading.
		/// </summary>
		private IMetaObject _metaObject;
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Id")]
		[StorageVersion("3.5.3.0")]
		private long _lId = -1;
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Commet")]
		[StorageVersion("3.5.3.0")]
		private string _stComment = string.Empty;

		#endregion

		#region -- Properties -------------------------------------------------------

		public IMetaObject MetaObject
		{
			get { return _metaObject; }
			set { _metaObject = value; }
		}

		/// <summary>
		/// Get the type guid of this transient object.
		/// </summary>
		public static Guid TypeGuid
		{
			get
			{
				// Reads the TypeGuid attribute by reflection on every call. Indexing [0] relies on
				// the attribute being present on this class; without it the index throws.
				return ((TypeGuidAttribute)typeof(TaskPOUCallObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}
		#endregion

		#region -- IObject Members --------------------------------------------------

		public IEmbeddedObject[] EmbeddedObjects
		{
			// Returns null rather than an empty array, so callers must check for null.
			get { return null; }
		}

		public bool AcceptsChildObject(Type childObjectType)
		{
			return false;
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			// A null parent is refused here, although CheckRelationships lets it pass.
			return null != parentObject && ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ITaskObject).FullName);
		}

		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			// A missing parent is accepted, and only a parent that does not implement ITaskObject
			// yields -1. Child objects are not examined.
			if (null == parentObject || ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ITaskObject).FullName))
			{
				return 0;
			}
			return -1;
		}

		#endregion

		#region - IRenamable Members

		public bool CanRename
		{
			get { return true; }
		}

		public void HandleRenamed()
		{}

		public bool CheckName(string stName)
		{
			// Accepts exactly the names that TaskObject.CheckIdentifier accepts.
			if (TaskObject.CheckIdentifier(stName) == false)
			{
				return false;
			}
			return true;
		}

		#endregion

		#region - IUpdatableObject Members

		public Guid[] ObjectsToUpdate
		{
			// MetaObject must be assigned before this is read. The parent, given by its guid, is
			// the only object listed for update.
			get { return new Guid[] { MetaObject.ParentObjectGuid }; }
		}

		#endregion

		#region - ISourceObject Members

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return string.Empty;
		}

		public string GetPositionText(long nPosition)
		{
			return null;
		}

		public Guid Namespace
		{
			get { return Guid.Empty; }
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return null; }
		}

		#endregion

		#region -- IPouObject Members -----------------------------------------

		public string Comment
		{
			get { return _stComment; }
			set { _stComment = value; }
		}

		public long Id
		{
			get { return _lId; }
			set { _lId = value; }
		}

		#endregion

		public void Initialize(bool firstCall)
		{ }
	}

	internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
	{

        /// <summary>
        /// Each member forwards to the inherited DefaultUniqueIdGenerator method without changing
        /// arguments or results.
        /// </summary>
        void IUniqueIdGenerator.Reset()
        {
            base.Reset();
        }

        long IUniqueIdGenerator.GetNext(bool flag)
        {
            return base.GetNext(flag);
        }

        void IUniqueIdGenerator.Use(long id)
        {
            base.Use(id);
        }

        bool IUniqueIdGenerator.IsUsed(long id)
        {
            return base.IsUsed(id);
        }

        void IUniqueIdGenerator.RestoreFromString(string stData)
        {
            base.RestoreFromString(stData);
        }

        string IUniqueIdGenerator.StoreToString()
        {
            return base.StoreToString();
        }

    }

	/// <summary>
	/// Empty class whose type is the key under which the wizard page looks up resource strings such
	/// as ErrMaxTasksReached.
	/// </summary>
	class Resources
	{ }
}
