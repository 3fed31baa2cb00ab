using System;
using System.Text;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskConfigObject
{
    [StorageVersion("3.3.0.0")]
	[TypeGuid("{C624A47D-8796-4f8f-825F-2E66A12523F6}")]
	public class Task : GenericObject2
	{
		#region [Fields]
		
		/// <summary>
		/// Defines the kind of task. 
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Kindoftask")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private KindOfTask _kindOfTask = KindOfTask.cyctask;

		/// <summary>
		/// Name of the task.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Name")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string _name = "";

		/// <summary>
		/// List of in and output parameters for a task.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("CustomParameters")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private IParamInstanceList _customParameters = new ParamInstanceList();

		/// <summary>
		/// List of parameters (e.g. Input: Start, Parameter: Interval, Output: Started) for the IEC_TICK_10KHZ-task.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("IntervalParameters")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private IParamInstanceList _intervalParameters = new ParamInstanceList();

		/// <summary>
		/// List of parameters (e.g. Input: Event, Output: Running) for the IEC_EVENT_10KHZ-task.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("EventParameters")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private IParamInstanceList _eventParameters = new ParamInstanceList();

		/// <summary>
		/// List of parameters (e.g. Input: Event, Parameter: Sensitivity, Output: Started) for the IEC_EXTERN_EVENT_10KHZ-task.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ExternalEventParameters")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private IParamInstanceList _externalEventParameters = new ParamInstanceList();

		/// <summary>
		/// List of parameters (Output: Count) for the IEC_FREEWHEELING_10KHZ-task.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("FreewheelingParameters")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private IParamInstanceList _freewheelingParameters = new ParamInstanceList();

		/// <summary>
		/// Priority of task. 
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Priority")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string _priority = "0";

		/// <summary>
		/// Watchdog settings for a task.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Watchdog")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private Watchdog _watchdog = new Watchdog();

		/// <summary>
		/// Cycle time of a cyclic task. 
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Interval")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private IECTime _interval = new IECTime();

		/// <summary>
		/// Symbol of the variable on which the event-driven programs are activated. 
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Event")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string _event = "";

		/// <summary>
		/// Symbol of the variable on which the event-driven programs are activated. 
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ExternalEvent")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string _externalEvent = "";

		/// <summary>
		/// Task GUID. 
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("TaskGuid")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private Guid _taskGuid = Guid.NewGuid();

		/// <summary>
		/// Task event POU GUID. 
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("EventPOUGuid")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private Guid _eventPOUGuid = Guid.NewGuid();
		
		/// <summary>
		/// List of the POUs of the task.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("PouList")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private PouList _pouList	= new PouList();

		#endregion [Fields]

		#region [properties]
        
		/// <summary>
		/// TypeGuid
		/// </summary>
		public static Guid Guid
		{ 
			get 
			{
				// Reads the TypeGuid attribute declared on Task. Indexing [0] throws if that
				// attribute is ever removed.
				return ((TypeGuidAttribute)typeof(Task).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

		/// <summary>
		/// get TaskGuid
		/// </summary>
		public Guid TaskGuid
		{
			get
			{
				// A new GUID is created for each new task. Because duplication uses Copy, a
				// duplicated task carries the same TaskGuid, and likewise the same EventPOUGuid.
				return _taskGuid;
			}
		}

		/// <summary>
		/// get EventPOUGuid
		/// </summary>
		public Guid EventPOUGuid
		{
			get
			{
				return _eventPOUGuid;
			}
		}
	
		/// <summary>
		/// Gets and sets the kind of task.
		/// </summary>
		public KindOfTask KindOf
		{
			get
			{
				return _kindOfTask;
			}
			set
			{
				this._kindOfTask = value;
			}
		}

		/// <summary>
		/// Gets and sets the name of the task.
		/// </summary>
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		/// <summary>
		/// Gets the list of parameters (e.g. Input, Output, Parameter) for a task.
		/// </summary>
		public IParamInstanceList CustomParameters
		{
			get
			{
				// The live list is returned and there is no setter. Callers edit its contents, but
				// the reference itself cannot be replaced.
				return this._customParameters;
			}
		}

		/// <summary>
		/// Gets the list of parameters (e.g. Input: Start, Parameter: Interval, Output: Started) for the IEC_TICK_10KHZ-task.
		/// </summary>
		public IParamInstanceList IntervalParameters
		{
			get
			{
				return this._intervalParameters;
			}
		}

		/// <summary>
		/// Gets the list of parameters (e.g. Input: Event, Output: Running) for the IEC_EVENT_10KHZ-task.
		/// </summary>
		public IParamInstanceList EventParameters
		{
			get
			{
				return this._eventParameters;
			}
		}

		/// <summary>
		/// Gets the list of parameters (e.g. Input: Event, Parameter: Sensitivity, Output: Started) for the IEC_EXTERN_EVENT_10KHZ-task.
		/// </summary>
		public IParamInstanceList ExternalEventParameters
		{
			get
			{
				return this._externalEventParameters;
			}
		}

		/// <summary>
		/// Gets the list of parameters (Output: Count) for the IEC_FREEWHEELING_10KHZ-task.
		/// </summary>
		public IParamInstanceList FreewheelingParameters
		{
			get
			{
				return this._freewheelingParameters;
			}
		}

		/// <summary>
		/// Gets and sets the priority. 
		/// </summary>
		public string Priority
		{
			get
			{
				return this._priority;
			}
			set
			{
				this._priority = value;
			}
		}

		/// <summary>
		/// Gets the watchdog settings.
		/// </summary>
		public IWatchdog Watchdog
		{
			get
			{
				// The task's own Watchdog instance is handed out, so changes made through the
				// interface alter this task's settings.
				return this._watchdog;
			}
		}

		/// <summary>
		/// Gets and sets the task interval.
		/// </summary>
		public string Interval
		{
			get
			{
				// Time and unit are stored separately in the IECTime. Setting Interval leaves
				// IntervalUnit unchanged, and the reverse holds too.
				return this._interval.Time;
			}
			set
			{
				this._interval.Time = value;
			}
		}
	
		/// <summary>
		/// Gets and sets the intervalunit
		/// </summary>
		public string IntervalUnit
		{
			get
			{
				return this._interval.Unit;
			}
			set
			{
				this._interval.Unit = value;
			}
		}

		/// <summary>
		/// Gets and sets the Event.
		/// </summary>
		public string Event
		{
			get
			{
				return this._event;
			}
			set
			{
				this._event = value;
			}
		}

		/// <summary>
		/// Gets and sets the External Event.
		/// </summary>
		public string ExternalEvent
		{
			get
			{
				return this._externalEvent;
			}
			set
			{
				this._externalEvent = value;
			}
		}
		
		/// <summary>
		/// Gets and sets the POUList
		/// </summary>
		public PouList POUs
		{
			get
			{
				return this._pouList;
			}
			set
			{
				// Replaces the whole list reference. Holders of the previous PouList no longer see
				// this task's POUs.
				this._pouList = value;
			}
		}
		#endregion
	} // class Task


	/// <summary>
	/// Pou reference
	/// </summary>
    [StorageVersion("3.3.0.0")]
	[TypeGuid("{242BCF95-B609-48b6-A806-F75B74819C04}")]
	public class Pou : GenericObject2
	{
		/// <summary>
		/// Name of the referenced pou
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Name")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string _stName;

		/// <summary>
		/// Constructor
		/// </summary>
		public Pou()
		{
			this._stName = String.Empty;
		}

		/// <summary>
		/// Gets and sets the name
		/// </summary>
		public string Name
		{
			get
			{
				return this._stName;
			}
			set
			{
				this._stName = value;
			}
		}
	} // class Pou


	/// <summary>
	/// List of pou's for a task
	/// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{6E1DFAFF-2236-41d6-8BD7-68A7A9E04028}")]
	public class PouList : System.Collections.CollectionBase
	{
		/// <summary>
		/// item add funktion.
		/// </summary>
		/// <param name="pou">
		/// item, that will be added.
		/// </param>
		/// <returns>
		/// index where item has been added.
		/// </returns> 
		public int Add(Pou pou)
		{
			return List.Add(pou);
		} // Add()

		/// <summary>
		/// Item insert function
		/// </summary>
		/// <param name="nIndex">
		/// index where the item should be added.
		/// </param> 
		/// <param name="pou">
		/// item, that will be added.
		/// </param>
		public void Insert(int nIndex, Pou pou)
		{
			List.Insert(nIndex, pou);
		} // Insert()
		
		/// <summary>
		/// Gets and sets a Pou at the specified index.
		/// </summary>
		public Pou this[int nIndex]
		{
			get
			{
				return (Pou)List[nIndex];
			}
			set
			{
				List[nIndex] = value;
			}
		}	
		
		/// <summary>
		/// Remove funktion.
		/// </summary>
		/// <param name="pou">
		/// item, that will be removed.
		/// </param> 
		public void Remove(Pou pou)
		{
			List.Remove(pou);
		} // Remove
	} // class PouList


	/// <summary>
	/// List of tasks (for one PLC).
	/// </summary>
    [StorageVersion("3.3.0.0")]
	[TypeGuid("{75FC8BB3-C744-4e99-B6EB-BB2796E19500}")]
	public class TaskList : System.Collections.CollectionBase, IList
	{
		/// <summary>
		/// Add funktion.
		/// </summary>
		/// <param name="task">
		/// task that should be added.
		/// </param> 
		/// <returns>
		/// index where task has been added.
		/// </returns> 
		public int Add(Task task)
		{
			return this.List.Add(task);
		} // Add()
		
		/// <summary>
		/// Insert function.
		/// </summary>
		/// <param name="nIndex">
		/// index where a task should be added.
		/// </param> 
		/// <param name="task">
		/// task that should be added.
		/// </param> 
		public void Insert(int nIndex, Task task)
		{
			this.List.Insert(nIndex, task);
		} // insert()
		
		/// <summary>
		/// Remove funktion
		/// </summary>
		/// <param name="task">
		/// task that should be removed
		/// </param> 
		public void Remove(Task task)
		{
			this.List.Remove(task);
		} // Remove()
		
		/// <summary>
		/// Gets a task at the specified index.
		/// </summary>
		public Task Task(int nIndex)
		{
			// The assert only checks in debug builds. In release an out-of-range index surfaces as
			// the ArgumentOutOfRangeException from the inner list.
			System.Diagnostics.Debug.Assert(nIndex >= 0 && nIndex < List.Count);
			return (Task)List[nIndex];
		} // Task()
		
		/// <summary>
		/// Gets and sets a task at the specified index.
		/// </summary>
		public Task this[int nIndex]
		{
			get
			{
				return (Task)this.List[nIndex];
			}
			set
			{
				this.List[nIndex] = value;
			}
		} // this[]
		
		int IList.IndexOf(object task)
		{
			// The assert only fires in debug builds. In release a null argument is just not found,
			// unless the list itself holds null.
			System.Diagnostics.Debug.Assert(null != task);

			for(int	i = 0; i < this.List.Count; i++)
			{
				// Matching is by reference, not Equals, so two distinct tasks with equal content
				// are told apart. Returns -1 when the task is not in the list.
				if (Object.ReferenceEquals(task, this.List[i]))
				{
					return i;
				}
			}

			return -1;
		}
	} // class TaskList

	/// <summary>
	/// One parameter instance of a task.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{191A9B16-EA1A-47c7-BC3D-609C48CDD1BB}")]
	public class ParamInstance : GenericObject2, IParamInstance
	{
		#region [Fields]
		
		/// <summary>
		/// Value of the instance.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Value")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected string _value = "";

		/// <summary>
		/// Name of the instance.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Name")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected string _name = "";
		
		/// <summary>
		/// Description of the instance.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Description")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected string _description = "";

		/// <summary>
		/// ID of the parameter.
		/// </summary> 
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("XML_ID")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected int _XMLid = -1;
		
		/// <summary>
		/// ID of the parameter.
		/// </summary> 
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected long _lId = -1;

		#endregion [Fields]


		/// <summary>
		/// Gets and sets the name of the instance.
		/// </summary>
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		/// <summary>
		/// Gets and sets the description of the instance.
		/// </summary>
		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				this._description = value;
			}
		}

		/// <summary>
		/// Gets and sets the Id of the parameter.
		/// </summary>
		public int XMLId
		{
			get
			{
				return this._XMLid;
			}
			set
			{
				this._XMLid = value;
			}
		}

		/// <summary>
		/// Gets and sets the value of the instance.
		/// </summary>
		public string Value
		{
			get
			{
				return this._value;
			}
			set
			{
				this._value = value;
			}
		}

		/// <summary>
		/// Gets and sets the Id of the parameter. (ObjectID)
		/// </summary>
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
	} // class ParamInstance

	/// <summary>
	/// List of parameters.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{17DBBBBD-BC57-4133-AB94-D048F857AC51}")]
	public class ParamInstanceList : System.Collections.CollectionBase, IParamInstanceList
	{
		/// <summary>
		/// Add funktion.
		/// </summary>
		/// <param name="parameter">Parameter, that should be added.</param> 
		/// <returns>Index, where parameter has been added.</returns> 
		public int Add(IParamInstance parameter)
		{
			return List.Add(parameter);
		} // Add()

		/// <summary>
		/// Add a new parameter to the list.
		/// </summary>
		/// <returns>The new <see cref="IParamInstance"/>.</returns> 
		public IParamInstance AddNewParameter()
		{
			// The new parameter starts with an empty Name, Value and Description, and with XMLId
			// and Id both set to -1. It is appended at the end of the list.
			IParamInstance newParam = new ParamInstance();
			List.Add(newParam);
			return newParam;
		} // AddNewParameter

		/// <summary>
		/// Insert funktion.
		/// </summary>
		/// <param name="nIndex">Index, where a parameter should be added.</param> 
		/// <param name="parameter">Parameter that should be added.</param> 
		public void Insert(int nIndex, IParamInstance parameter)
		{
			List.Insert(nIndex, parameter);
		} // Insert()
		
		/// <summary>
		/// Remove funktion
		/// </summary>
		/// <param name="parameter">Parameter, that should be removed</param> 
		public void Remove(IParamInstance parameter)
		{
			List.Remove(parameter);
		} // Remove()

		/// <summary>
		/// Gets and sets a parameters at the specified index.
		/// </summary>
		public IParamInstance this[int nIndex]
		{
			get
			{
				return (IParamInstance)List[nIndex];
			}
			set
			{
				List[nIndex] = value;
			}
		} // this[]

        /// <summary>
        /// Returns a parameter that name is equal to name param
        /// </summary>
        /// <returns>Returns a parameter that name is equal to name param, else null</returns>
        /// <remarks>Attention: may be returning InOut parameters</remarks>
        public IParameterBase FindParameter(string name)
        {
            // Every element is cast to IParameterBase, so an element of another type throws
            // InvalidCastException. The comparison is ordinal and case-sensitive, and the first
            // match wins. A null name matches nothing.
            foreach (IParameterBase param in this.List)
            {
                if (param.Name.Equals(name))
                {
                    return param;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a cloned copy of this parameter list
        /// </summary>
        /// <returns>Copy</returns>
        public IParamInstanceList ShallowCopy()
        {
            ParamInstanceList tmpList = new ParamInstanceList();
            // Only list membership is copied. The parameter objects are shared, so editing a
            // parameter through the copy also changes it in this list. Adding through InnerList
            // skips CollectionBase's insert hooks.
            tmpList.InnerList.AddRange(List);
            return tmpList;
        }
	} // class ParamInstanceList

	/// <summary>
	/// Provides constants that are hardcoded in the scripts and implicit code.
	/// </summary>
	public abstract class Implicit
	{
		/// <summary>
		/// Builds a hidden PROGRAM whose VAR block holds stVariables verbatim, so it must already
		/// be valid declaration text. For example, stName "P" and stVariables "x : INT;" give
		/// "PROGRAM P", then VAR, the line "x : INT;", then END_VAR. The whole program is framed by
		/// {implicit on} and {implicit off}.
		/// </summary>
		public static string GenerateInterfaceCode(string stName, string stVariables, Guid guid)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append(Implicit.GetMessageGuidPragma(guid));
			builder.Append(@"{implicit on}
{attribute 'hide'}
PROGRAM ");
			builder.Append(stName);
			builder.AppendFormat(@"
VAR
{0}
END_VAR
", stVariables);
			builder.Append("{implicit off}");
			return builder.ToString();
		}


		public static string GetMessageGuidPragma(Guid guid)
		{
			// Guid.ToString() yields the hyphenated 36-character form. The trailing CRLF makes the
			// next text start on a new line.
			return "{messageguid '" + guid.ToString() + "'}\r\n";
		}

		/// <summary>
		/// Implicit global variable list for the profiler
		/// </summary>
		public const string PROFILER_GLOBAL_VARS_NAME = "__Implicit_Profiler_Variables";

		/// <summary>
		/// Name of the init POU in which the init operations for profiling are implemented
		/// </summary>
		public const string PROFILER_INIT_POU_NAME = "__Profiling_Init_POU";

		/// <summary>
		/// Name of the cycle POU in which the cycle operations for profiling are implemented
		/// </summary>
		public const string PROFILER_CYCLE_POU_NAME = "__Profiling_Cycle_POU";
		
		/// <summary>
		/// Name of the profiler FB
		/// </summary>
		public const string PROFILER_FB_NAME = "__Profiler";

		/// <summary>
		/// Name of the method Reset of the profiler FB
		/// </summary>
		public const string PROFILER_METHOD_RESET_NAME = "__Reset";

		/// <summary>
		/// Name of the method StartTiming of the profiler FB
		/// </summary>
		public const string PROFILER_METHOD_STARTTIMING_NAME = "__StartTiming";

		/// <summary>
		/// Name of the method StopTiming of the profiler FB
		/// </summary>
		public const string PROFILER_METHOD_STOPTIMING_NAME = "__StopTiming";
		
		/// <summary>
		/// TypeName of type for system time acquisition
		/// </summary>
		public const string PROFILER_TYPE_SYSTIME_NAME = "SYSTIME";

		/// <summary>
		/// Name of the function IecTaskGetProfiling
		/// </summary>
		public const string PROFILER_IECTASKGETPROFILING_NAME = "IecTaskGetProfiling";

		/// <summary>
		/// Prefix of profiler variables
		/// </summary>
		public const string PROFILER_PREFIX = "__PRF_";
			
		/// <summary>
		/// PROFILER_COVER_DATATYPE
		/// </summary>
		public const string PROFILER_COVER_DATATYPE = "DWORD";

		/// <summary>
		/// Gets the interface declaration of the profiler FB
		/// </summary>
		public static string PROFILER_FB_INTERFACE
		{
			get
			{
				// The method declarations must stay in step with the PROFILER_METHOD_*_NAME
				// constants, because other code refers to them by those constants. mintime starts
				// at 16#FFFFFFFF, the largest DWORD, and maxtime starts at 0. These start values,
				// and the others here, must match the values that __Reset restores.
				return @"{attribute 'hide'}
{implicit on}FUNCTION_BLOCK __PROFILER
				VAR_INPUT
				END_VAR
				VAR_OUTPUT
				END_VAR
				VAR
					bTest:BOOL;
					acttime:DWORD:=0;
					difftime:LINT:=0;
					racttime:LREAL;
					mintime:DWORD:=16#FFFFFFFF;
					maxtime:DWORD:=0;
					avgtime:LREAL;
					vartime:LREAL;
					count:LREAL;
					avgcount:LREAL;
					tx: LTIME;
					ty: LTIME;
					korrtime: DWORD;
					sumtime: LREAL;
					sumsqrtime: LREAL;										
				END_VAR";
			}
		}

		/// <summary>
		/// Gets the interface declaration of the profiler FB method Reset
		/// </summary>
		public static string PROFILER_METHOD_RESET_INTERFACE
		{
			get
			{
				return @"{attribute 'hide'}
{implicit on}METHOD __Reset : BOOL
				VAR_INPUT
				END_VAR
				VAR
				END_VAR";
			}
		}

		/// <summary>
		/// Gets the body implementation of the profiler FB method Reset
		/// </summary>
		public static string PROFILER_METHOD_RESET_BODY
		{
			get
			{
				// Reset restores the declared start values of the statistics. bTest, tx, ty and
				// korrtime are left as they are.
				return @"
					acttime:=0;
					difftime:=0;
					racttime:=0.0;
					mintime:=16#ffffffff;
					maxtime:=0;
					avgtime:=0.0;
					vartime:=0.0;
					count:=0.0;
					sumtime := 0.0;
					sumsqrtime := 0.0;
					avgcount:=0.0;
				";
			}
		}

		/// <summary>
		/// Gets the interface declaration of the profiler FB method StartTiming
		/// </summary>
		public static string PROFILER_METHOD_STARTTIMING_INTERFACE
		{
			get
			{
				return @"{attribute 'hide'}
{implicit on}METHOD __StartTiming : BOOL
				VAR_INPUT
				END_VAR
				VAR
				END_VAR";
			}
		}

		/// <summary>
		/// Gets the body implementation of the profiler FB method StartTiming
		/// </summary>
		public static string PROFILER_METHOD_STARTTIMING_BODY
		{
			get
			{
				// StartTiming does nothing unless bTest is set or IecTaskGetProfiling() is TRUE.
				// It pushes a zero slot that later counts the timings nested inside this one. The
				// index wraps to 0 once it passes 999, so only slots 0..999 are written. tx is
				// read after the push so the stack bookkeeping is not part of the measurement.
				return @"{implicit on}
				
				IF (NOT bTest AND (NOT IecTaskGetProfiling())) THEN
					RETURN;
				END_IF

				IF __prf_on THEN
					__prf_stack[__prf_stackindex] := 0;
					__prf_stackindex := __prf_stackindex + 1;
					IF (__prf_stackindex > 999) THEN
						__prf_stackIndex := 0;
					END_IF

					tx := LTIME();
				END_IF";
			}
		}

		/// <summary>
		/// Gets the interface declaration of the profiler FB method StopTiming
		/// </summary>
		public static string PROFILER_METHOD_STOPTIMING_INTERFACE
		{
			get
			{
				return @"{attribute 'hide'}
{implicit on}METHOD __StopTiming : BOOL
				VAR_INPUT
				END_VAR
				VAR
					top: INT;
				END_VAR";
			}
		}

		/// <summary>
		/// Gets the body implementation of the profiler FB method StopTiming
		/// </summary>
		public static string PROFILER_METHOD_STOPTIMING_BODY
		{
			get
			{
				// StopTiming takes ty before any bookkeeping so that work stays outside the
				// measured span. It pops this call's slot and takes korrtime as its nested count
				// times __prf_calib_time, then adds top + 1 to the enclosing slot. Example: slot 2
				// and calibration 3 give korrtime 6, so a raw 50 is stored as 44. The correction
				// is applied only when korrtime is below acttime, and a negative difftime returns
				// without counting a sample. When SIZEOF(difftime) is 8, the difference is divided
				// by 1000, so 1500000 becomes 1500. vartime is (n*sum(x*x) - sum(x)^2) /
				// (n*(n-1)). Example: samples 2 and 4 give (2*20 - 36) / 2 = 2. avgcount is 0
				// while __PRF_COUNT is 0.
				return @"{implicit on}
				
				IF (NOT bTest AND (NOT IecTaskGetProfiling())) THEN
					RETURN;
				END_IF

				IF __prf_on THEN
					ty := LTIME();
										
					IF __prf_stackindex > 0 THEN
						__prf_stackindex := __prf_stackindex - 1;
						top := __prf_stack[__prf_stackindex];
						korrtime := INT_TO_DWORD(top) * __prf_calib_time;
						
						IF __prf_stackindex > 0 THEN
							__prf_stack[__prf_stackindex - 1] := __prf_stack[__prf_stackindex - 1] + top + 1;
						END_IF
					ELSE
						__prf_stackindex := 0;
						korrtime := 0;
					END_IF

					difftime := LTIME_TO_LINT(ty - tx);
					IF (difftime < 0) THEN
						RETURN;
					END_IF

					IF (SIZEOF(difftime) = 8) THEN
						difftime := difftime / 1000;
					END_IF
						
					acttime := LINT_TO_DWORD(difftime);
					IF korrtime < acttime THEN
						acttime := acttime - korrtime;
					END_IF

					count := count + 1.0;
					IF count = 0 THEN
						__Reset();
						RETURN;
					END_IF
					
					IF acttime > maxtime THEN
						maxtime := acttime;
					END_IF
					IF acttime < mintime THEN
						mintime := acttime;
					END_IF

					racttime := DWORD_TO_LREAL(acttime);
					sumtime := sumtime + racttime;
					sumsqrtime := sumsqrtime + (racttime * racttime);
					
					avgtime := sumtime / count;
					IF count > 1.0 THEN
						vartime := (count * sumsqrtime - sumtime * sumtime) / (count * (count - 1));
					ELSE
						vartime := 0.0;
					END_IF
					
					IF __PRF_COUNT <> 0 THEN						
						avgcount := count / DWORD_TO_LREAL(__PRF_COUNT);
					ELSE
						avgcount := 0;
					END_IF 
					
				END_IF";
			}
		}
	} // abstract class Implicit
} // namespace PELTELOR.ElreVia.TaskConfigObject
