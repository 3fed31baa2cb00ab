using System;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using System.Resources;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskConfigObject
{
	/// <summary>
	/// Diese Klasse ist zustaendig fuer den Sprachteil der Taskkonfiguration. Es werden alle
	/// impliziten Variablen und pous generiert.
	/// </summary>
	public class LanguageModelContents : ITaskChecker3
	{

		#region constants & statics

		/// <summary>
		///  The variable that is generated for the kind of task enumeration.
		///  The enumeration is only visible for the task configuration at run time
		///  and can be accessed with the constant KIND_OF_TASK_ENUM.
		/// </summary>
		public const string KIND_OF_TASK_ENUM_NAME = "_Implicit_KindOfTask";
		
		/// <summary>
		///  The type for the jitter distribution descritption. 
		/// </summary>
		public const string JITTER_DISTRIBUTION_STRUCT_NAME = "_Implicit_Jitter_Distribution";

		/// <summary>
		///  The name of an array typed with structure JITTER_DISTRIBUTION_STRUCT_NAME.
		/// </summary>
		public const string JITTER_DISTRIBUTIONS_ARRAY = "__Implicit_Jitter_Distribution_Array";

		/// <summary>
		///  The variable that is generated for the variable that describes a task.
		/// </summary>
		public const string TASK_STRUCT_NAME = "_Implicit_Task_Info";

		/// <summary>
		///  The variable that is generated for the variable that describes all tasks.
		/// </summary>
		public const string TASK_CONFIG_INFO_STRUCT_NAME = "_Implicit_Task_Config_Info";

		/// <summary>
		///  An array of _Implicit_Task_Info is passed to this init routine. The init routine must be called before
        ///  the application start
		/// </summary>
		public const string TASK_GLOBAL_VARS_NAME = "_Implicit_Task_Config_Variables";
		
		/// <summary>
		///  This POU is called once directly after online change before the tasks are started. This routine
		///  will setup all tasks (start them) and all the communicationstuff.
		/// </summary>
		public const string SETUP_CALL_POU_NAME = "__Setup__Call__POU";

        /// <summary>
        ///  This POU is called once directly after online change before the tasks are started. This routine
        ///  will setup all tasks (start them) and all the communicationstuff.
        /// </summary>
        public const string SYS_SETUP_POU_NAME = "__sys__setup__tasks";

		/// <summary>
		///  Name of string table generated
		/// </summary>
		public const string STRING_TABLE_NAME = "__task_string_table";

		/// <summary>
		/// Number of jitter distributions that are desrcibed in _Implicit_Jitter_Distribution_Array.__Implicit_Jitter_Distribution_Array
		/// </summary>
		private const int NUM_OF_JITTER_DISTRIBUTIONS = 4;
 		
 		/// <summary>
		/// Scanner used to check identifiers, durations, ...
		/// </summary>
		private static IScanner s_scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);

       /// <summary>
		/// The script snippet description for the KIND_OF_TASK_ENUM variable. The IEC kind of types
		/// of tasks that are reachable from this enum are:
		/// (1) TaskConfig.KindOfTask.CYCLIC
		/// (2) TaskConfig.KindOfTask.FREEWHEELING
		/// (3) TaskConfig.KindOfTask.EVENT_EDGE and TaskConfig.KindOfTask.EVENT_STATUS
		/// (0) TaskConfig.KindOfTask.UNSPEC
		/// </summary>
		public const string KIND_OF_TASK_ENUM = 
			@"{attribute 'hide'}
			TYPE _Implicit_KindOfTask: 
				(_implicit_cyclic, _implicit_event, _implicit_external, _implicit_freewheeling);
			END_TYPE
			";

		/// <summary>
		/// The script snippet description for the JITTER_DISTRIBUTION_STRUCT_NAME struct.
		/// </summary>
		public const string JITTER_DISTRIBUTION_STRUCT = 
			@"{attribute 'hide'}
			TYPE _Implicit_Jitter_Distribution:
			STRUCT
				wRangeMax: WORD;
				wCountJitterNeg: WORD;
				wCountJitterPos: WORD;
			END_STRUCT
			END_TYPE";

		/// <summary>
		/// The script snippet description for the _Implicit_Task_Info variable.
		/// </summary>
		public const string TASK_STRUCT = 
			@"{attribute 'hide'}
			TYPE _Implicit_Task_Info:
			STRUCT 
				dwVersion: DWORD;
				pszName: POINTER TO STRING;
				nPriority: INT;
				KindOf: _Implicit_KindOfTask;
				bWatchdog: BOOL;
				bProfilingTask: BOOL;
				dwEventFunctionPointer: DWORD;				
				pszExternalEvent: POINTER TO STRING;
				dwTaskEntryFunctionPointer: DWORD;
				dwWatchdogSensitivity: DWORD;
				dwInterval: DWORD;				
				dwWatchdogTime: DWORD;				
				dwLastCycleTime: DWORD;
				dwAverageCycleTime: DWORD;
				dwMaxCycleTime: DWORD;
				dwMinCycleTime: DWORD;
				diJitter: DINT;
				diJitterMin: DINT;
				diJitterMax: DINT;
				dwCycleCount: DWORD;
				wTaskStatus: WORD;
				wNumOfJitterDistributions: WORD;
				pJitterDistribution: POINTER TO _Implicit_Jitter_Distribution;
				bWithinSPSTimeSlicing: BOOL;
			END_STRUCT
			END_TYPE";

		/// <summary>
		/// The script snippet description for the _Implicit_Task_Info variable.
		/// </summary>
		public const string TASK_STRUCT_V3310 = 
			@"{attribute 'hide'}
			TYPE _Implicit_Task_Info:
			STRUCT 
				dwVersion: DWORD;
				pszName: POINTER TO STRING;
				nPriority: INT;
				KindOf: _Implicit_KindOfTask;
				bWatchdog: BOOL;
				bProfilingTask: BOOL;
				dwEventFunctionPointer: DWORD;				
				pszExternalEvent: POINTER TO STRING;
				dwTaskEntryFunctionPointer: DWORD;
				dwWatchdogSensitivity: DWORD;
				dwInterval: DWORD;				
				dwWatchdogTime: DWORD;				
				dwLastCycleTime: DWORD;
				dwAverageCycleTime: DWORD;
				dwMaxCycleTime: DWORD;
				dwMinCycleTime: DWORD;
				diJitter: DINT;
				diJitterMin: DINT;
				diJitterMax: DINT;
				dwCycleCount: DWORD;
				wTaskStatus: WORD;
				wNumOfJitterDistributions: WORD;
				pJitterDistribution: POINTER TO _Implicit_Jitter_Distribution;
				bWithinSPSTimeSlicing: BOOL;
				byDummy: BYTE;
				wDummy: WORD;
				dwIECCycleCount: DWORD;
			END_STRUCT
			END_TYPE";

		/// <summary>
		/// The script snippet description for the _Implicit_Task_Info variable.
		/// </summary>
		public const string TASK_STRUCT_V3500 = 
			@"{attribute 'hide'}
			TYPE _Implicit_Task_Info:
			STRUCT 
				dwVersion: DWORD;
				pszName: POINTER TO STRING;
				nPriority: INT;
				KindOf: _Implicit_KindOfTask;
				bWatchdog: BOOL;
				bProfilingTask: BOOL;
				dwEventFunctionPointer: POINTER TO BYTE;				
				pszExternalEvent: POINTER TO STRING;
				dwTaskEntryFunctionPointer: POINTER TO BYTE;
				dwWatchdogSensitivity: DWORD;
				dwInterval: DWORD;				
				dwWatchdogTime: DWORD;				
				dwLastCycleTime: DWORD;
				dwAverageCycleTime: DWORD;
				dwMaxCycleTime: DWORD;
				dwMinCycleTime: DWORD;
				diJitter: DINT;
				diJitterMin: DINT;
				diJitterMax: DINT;
				dwCycleCount: DWORD;
				wTaskStatus: WORD;
				wNumOfJitterDistributions: WORD;
				pJitterDistribution: POINTER TO _Implicit_Jitter_Distribution;
				bWithinSPSTimeSlicing: BOOL;
				byDummy: BYTE;
				wDummy: WORD;
				dwIECCycleCount: DWORD;
			END_STRUCT
			END_TYPE";

		/// <summary>
		/// The script snippet description for the _Implicit_Task_Info variable without pointer to byte
		/// </summary>
		public const string TASK_STRUCT_WITHOUT_BYTE = 
			@"{attribute 'hide'}
			TYPE _Implicit_Task_Info:
			STRUCT 
				dwVersion: DWORD;
				pszName: POINTER TO WSTRING;
				nPriority: INT;
				KindOf: _Implicit_KindOfTask;
				bWatchdog: BOOL;
				bProfilingTask: BOOL;
				dwEventFunctionPointer: DWORD;				
				pszExternalEvent: POINTER TO WSTRING;
				dwTaskEntryFunctionPointer: DWORD;
				dwWatchdogSensitivity: DWORD;
				dwInterval: DWORD;				
				dwWatchdogTime: DWORD;				
				dwLastCycleTime: DWORD;
				dwAverageCycleTime: DWORD;
				dwMaxCycleTime: DWORD;
				dwMinCycleTime: DWORD;
				diJitter: DINT;
				diJitterMin: DINT;
				diJitterMax: DINT;
				dwCycleCount: DWORD;
				wTaskStatus: WORD;
				wNumOfJitterDistributions: WORD;
				pJitterDistribution: POINTER TO _Implicit_Jitter_Distribution;
				bWithinSPSTimeSlicing: BOOL;
				wByteDummy: WORD;
				wDummy: WORD;
				dwIECCycleCount: DWORD;
			END_STRUCT
			END_TYPE";

		/// <summary>
		/// The script snippet description for the __Setup__Call__POU POU.
		/// </summary>
		public const string SETUP_CALL_POU_INTERFACE = 
			@"{implicit on}
			PROGRAM __Setup__Call__POU
			VAR
			END_VAR
			{implicit off}";


		#endregion 

		#region members

		/// <summary>
		/// the taskconfig added to this languagemodelcontents
		/// </summary>
		private TaskConfigObject _tco;

		/// <summary>
		/// used for isIdentifier
		/// </summary>
		private static IToken s_token;

		#endregion

		#region ctor

		/// <summary>
		/// Ctor of TaskConfigObject/LanguageModelContents.cs
		/// </summary>
		/// <param name="tco">The taskconfig object that contains this object</param>
		public LanguageModelContents(TaskConfigObject tco)
		{
			_tco = tco;
			// The flag is set on the shared static scanner, so it applies to every later scan,
			// including the ones from static methods.
			s_scanner.IncludeWhitespaces = true;
		}

		#endregion

		#region statics

		/// <summary>
		/// Generates the Task-POU name according to the task name
		/// </summary>
		/// <param name="stTaskName">the Tasks name</param>
		public static string GetTaskPOUName(string stTaskName)
		{
			// This name is also built by hand as "CallTask__" in CreateTaskVariables, so both must
			// change together.
			return string.Format("CallTask__{0}", stTaskName);
		}

		public static string GetSysSetupTasksInterface()
		{
			return @"
				{implicit on}
		        {attribute 'signature_flag' := '4294967296'}
				FUNCTION __sys__setup__tasks : BOOL
				VAR_INPUT
					in: _Implicit_Task_Config_Info;
				END_VAR
				{implicit off}
			";
		}
		/// <summary>
		/// Constructs an Error-Pragma with position and messageguid for the given posinfo.
		/// </summary>
		/// <param name="guidMessage">The guid to use for the messageguid</param>
		/// <param name="stMessage">The message uses as parameter {0} in the error string.</param>
		/// <returns>Error pragma</returns>
		public static string GetErrorLine(Guid guidMessage, string stObjectName, PositionInfo posinfo, string stMessage)
		{
			string  stCombinedMessage = string.Format("{0}: {1}", stObjectName, stMessage);
			return GetMessageGuidPragma(guidMessage) + GetPositionPragma(posinfo) + GetErrorPragma(stCombinedMessage)+ ";";
		}

		/// <summary>
		/// Constructs an Error-Pragma with position and messageguid for the given position in the current lm subcontext.
		/// </summary>
		/// <param name="guidMessage">The guid to use for the messageguid</param>
		/// <param name="stMessage">The message uses as parameter {0} in the error string.</param>
		/// <returns>Error pragma</returns>
		public static string GetErrorLine(Guid guidMessage, string stObjectName, long lPosition, string stMessage)
		{
			string stCombinedMessage = string.Format("{0}: {1}", stObjectName, stMessage);
			return GetMessageGuidPragma(guidMessage) + GetPositionPragma(lPosition) + GetErrorPragma(stCombinedMessage)+ ";";
		}

		/// <summary>
		/// Creates the task config info structure declaration. The number of tasks are determined by the 
		/// number of tasks in the TaskConfigObject (tco). So the script code should be generated new with every task change.
		/// </summary>
		/// <param name="tco">The calling task configuration object</param>
		/// <param name="bByteSupport">The target supports byte manipulation</param>
		public static string CreateTaskConfigInfoStruct(TaskConfigObject tco, bool bByteSupport)
		{
			// The pointer type must match the string table element type in
			// CreateTaskConfigVariables: STRING with byte support, WSTRING without.
			if(bByteSupport)
			{
			return string.Format(
					@"{{attribute 'hide'}}
			TYPE _Implicit_Task_Config_Info:
			STRUCT
				wVersion: WORD;
				nNumOfTasks: INT;
				pszApplicationName : POINTER TO STRING;
				ptasks : POINTER TO _Implicit_Task_Info;
				(*TODO sysvars*)
				(*TODO eventtasks*)
			END_STRUCT
			END_TYPE
			",
					tco.Tasks.Length - 1 // The last task (event task) is not to count
				);
			}
			else
			{
				return string.Format(
					@"{{attribute 'hide'}}
					TYPE _Implicit_Task_Config_Info:
					STRUCT
						wVersion: WORD;
						nNumOfTasks: INT;
						pszApplicationName : POINTER TO WSTRING;
						ptasks : POINTER TO _Implicit_Task_Info;
						(*TODO sysvars*)
						(*TODO eventtasks*)
					END_STRUCT
					END_TYPE
					",
					tco.Tasks.Length - 1 // The last task (event task) is not to count
					);			
			}
				
		}

		/// <summary>
		/// Returns the enumeration identfier KIND_OF_TASK_ENUM for the variable kind of task
		/// </summary>
		/// <param name="kindoftask">The enumeration task</param>
		public static string KindOfTaskToString(KindOfTask kindoftask)
		{
			// Edge and status events both map to _implicit_event; the difference lies only in the
			// generated event function. Unknown kinds give "ERROR", which is not a member of
			// _Implicit_KindOfTask.
			switch(kindoftask)
			{
				case KindOfTask.CYCLIC:
					return "_implicit_cyclic";
				case KindOfTask.FREEWHEELING:
					return "_implicit_freewheeling";
				case KindOfTask.EVENT_EDGE:
					return "_implicit_event";
				case KindOfTask.EVENT_STATUS:
					return "_implicit_event";
				case KindOfTask.EXTERNAL:
					return "_implicit_external";
				default:
					return "ERROR";
			}
		}

		/// <summary>
		/// Creates the interface description of the task poject
		/// </summary>
		/// <param name="stTaskName">The task name, only used for the name of the pou</param>
		/// <returns>The interface description string</returns>
		public static string CreateTaskPOUInterface(string stTaskName, bool bGenerateWithCycleControl, bool bSimpleTaskConfig)
		{
			// projekt compare fix: hide was {implicit on} als attribute
			// CORE-13853: hide auf implicit umgestellt
			StringBuilder sb = new StringBuilder();
			string stPOUName = GetTaskPOUName(stTaskName);
			// The simple task configuration adds pou_flag 1 to the call function.
			if (bSimpleTaskConfig)
			{
				sb.Append(
				@"{implicit on}
				  {attribute 'signature_flag' := '4294967296'}
					  {attribute 'pou_flag' := '1'}
				  FUNCTION ");
			}
			else
			{
				
				sb.Append(
				@"{implicit on}
					  {attribute 'signature_flag' := '4294967296'}
					  FUNCTION ");
			}
			sb.Append(stPOUName);
			sb.Append(
				@": BOOL
");
			// These inputs must match the arguments passed in CreateTaskPOUBody when cycle control
			// is on.
			if(bGenerateWithCycleControl)
			{
				sb.Append(@"VAR_INPUT
");
				sb.Append("	ptaskinfo: POINTER TO _IMPLICIT_TASK_INFO;\r\n");
				sb.Append("	papplicationinfo: POINTER TO _IMPLICIT_APPLICATION_INFO;\r\n");
				sb.Append("END_VAR\r\n");
			}
			sb.Append(
				@"
				  VAR
                  END_VAR
				  {implicit off}");			

			return sb.ToString();
		}


        /// <summary>
        /// This method creates the body of the task resp. the code for the task.
        /// </summary>
        /// <returns>Script code</returns>
		public string CreateTaskPOUBody(ITaskObject task, int iTaskIndex, TaskConfigObject tco, bool bGenerateWithCycleControl)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(GetMessageGuidPragma(task));

			// implicit on vor allem script, damit die implicit haeckchen alle gesetzt sind.. in projektvergleich da nur in diesem snippet

			// wichtig: der tasksnippet wird implicit on gesetzt, damit die files nicht verändert hinterlegt werden... im tasksnippet
			//          stehen aber einzelne pous, bei denen die Inhalte geändert werden können

            // projekt v3.4.5.x - bis Polling rc4 
            // projekt >= v3.5.4.0 - Polling rc5 & SP
            ICompilerVersionManager compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            bool bStableFixOld =
                (Version)compilerVersionMgr.CompilerVersionToUse() >= new Version(3, 4, 5, 70) && (Version)compilerVersionMgr.CompilerVersionToUse() < new Version(3, 5, 0, 0);
            bool bStableFixNew =
                (Version)compilerVersionMgr.CompilerVersionToUse() >= new Version(3, 5, 4, 0) || bStableFixOld;
            if (bStableFixNew)
				sb.Append("{implicit on}");

			bool bWatchDogTask = false;
			if(task is ITaskObject2 && ((ITaskObject2)task).Implicit)
			{
				bWatchDogTask = true;
			}
			// A task without POUs only gets a warning and no calls. Implicit (watchdog) tasks are
			// exempt from the warning, but with no POUs they still get no calls.
			if (task.POUs.Count == 0 && !bWatchDogTask)
			{
				sb.Append(GetPositionPragma(PositionInfo.Structbegin));
				string stWarning = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "WrnNoPouDefined");
				stWarning = string.Format(stWarning, task.Name);
				string sTmp = GetWarningPragma(stWarning);
				sb.Append(sTmp);
				sb.Append(";");
			}
			else
			{
				// convert to milliseconds to check zero duration
				if(task.KindOf == KindOfTask.CYCLIC)
				{
					bool bIntervalZero = false;
					uint uiInterval;

					// The interval is first read as a duration literal, then as a plain number. An
					// identifier matches neither, so it never triggers the zero warning.
					if(ScanDuration(task.Interval, out uiInterval))
					{
						if(uiInterval == 0)
						{
							bIntervalZero = true;
						}
					}
					else
					{
						if(ScanDWORD(task.Interval, out uiInterval) && uiInterval == 0)
						{
							bIntervalZero = true;
						}
					}
					if(bIntervalZero)
					{
						sb.Append(GetPositionPragma(PositionInfo.Interval));
						string stWarning = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "WrnTaskIntervalZero");
						stWarning = string.Format(stWarning, task.Name);
						string sTmp = GetWarningPragma(stWarning);
						sb.Append(sTmp);
						sb.Append(";");
					}
				}

				foreach(IPouObject pou in task.POUs)
				{
					if(bGenerateWithCycleControl)
					{
						string sApplicationInfo = string.Format("{0}.pApplicationInfo", pou.Name);
						// If the POU declares pApplicationInfo, both pointers are passed in.
						// Otherwise the POU is called without arguments, and only while the
						// application state is not 2.
						sb.Append("{IF defined(variable :"+sApplicationInfo+")}");
						sb.Append(GetPositionPragma(pou.Id));
						sb.Append(pou.Name).Append("(pTaskInfo := pTaskInfo, pApplicationInfo := pApplicationInfo);\r\n");
						sb.Append("{ELSE}\r\n");
						sb.Append("if (pApplicationInfo^.udState <> 2) then\r\n"); // 2 = UD_STATE_YIELD
						sb.Append(GetPositionPragma(pou.Id));
						sb.Append(pou.Name).Append("();\r\n");
						sb.Append("end_if\r\n");
						sb.Append("{END_IF}\r\n");
					}
					else
					{
						sb.Append(GetPositionPragma(pou.Id));
						sb.Append(pou.Name).Append("();\r\n");						
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Checks whether stName is a valid identifier for a task.
		/// </summary>
		/// <param name="stName">the identifier</param>
		/// <returns>true if stName is a valid identifier</returns>
		public bool CheckTaskName(string stName)
		{
			if(!IsIdentifier(stName))
				return false;
			return true;
		}

		/// <summary>
		/// Checks whether stName is a valid identifier for a POU.
		/// </summary>
		/// <param name="stName">the identifier</param>
		/// <returns>true if stName is a valid identifier</returns>
		public bool CheckPOUName(string stName)
		{
			if(!IsIdentifier(stName))
				return false;
			return true;
		}

		/// <summary>
		/// Checks whether istPriority is a valid priority. A valid priority is either an identifier
		/// or a valid integer value. When it's an integer, it must be in the inclusive range from
		/// nMin to nMax.
		/// </summary>
		/// <param name="stPriority">The priority</param>
		/// <param name="nMin">Minimum of integer range</param>
		/// <param name="nMax">Maximum of integer range</param>
		public bool CheckPriority(string stPriority, int nMin, int nMax)
		{
			int nPriority = 0;
			// A number must lie inside [nMin, nMax], both ends included. For example, with 0..31
			// the value "32" fails. Anything that is not a number passes if it is an identifier.
			if(ScanDINT(stPriority, out nPriority))
			{
				if(nMin > nPriority || nMax < nPriority)
					return false;
				return true;
			}
			else
			{
				if(IsIdentifier(stPriority))
					return true;
				return false;
			}
		}
		
		/// <summary>
		/// Checks whether stEvent is a valid identifier for a BOOL-event.
		/// </summary>
		/// <param name="stEvent">the identifier</param>
		/// <returns>true if stEvent is a valid identifier</returns>
		public bool CheckEvent(string stEvent)
		{
			if(!IsIdentifier(stEvent))
				return false;
			return true;
		}

		/// <summary>
		/// Checks whether stSensitivity is a valid identifier or a number that lies inside the watchdog
		/// range of the selected device.
		/// </summary>
		/// <param name="stSensitivity">the sensitivity that should be checked</param>
		/// <returns>true if stSensitivity is a valid identifier or a number inside the watchdog range</returns>
		public bool CheckSensitivity(string stSensitivity)
		{
			uint uiSensitivity = 0;
			// An identifier leaves uiSensitivity at 0, so it always passes the range check below.
			if( !ScanDWORD(stSensitivity, out uiSensitivity))
				if(!IsIdentifier(stSensitivity))
					return false;

			NewTargetTaskInfo taskinfo = _tco.SetTargetTaskInfo();			

			// Without target task info there is no upper bound. The bound is inclusive.
			if(taskinfo != null && (long)uiSensitivity > taskinfo.MaxWatchDogSensitivity)
				return false;

			return true;
		}

		/// <summary>
		/// Checks whether stInterval is a valid identifier or a duration with the given unit.
		/// </summary>
		/// <param name="stInterval">Interval value as string.</param>
		/// <param name="stIntervalUnit">Unit of stInterval, either "µs" or "ms".</param>
		/// <returns>true if stInterval is a valid interval</returns>
		public bool CheckInterval(string stInterval, string stIntervalUnit)
		{
			// The full uint range still limits the µs value. For example, 5000000 ms is 5000000000
			// µs, which is above uint.MaxValue and fails.
			return CheckInterval(stInterval, stIntervalUnit, 0, uint.MaxValue, 0);
		}

		/// <summary>
		/// Checks whether stInterval is a valid identifier or a duration with the given unit and the returned value is in range [nMinInterval, uiMaxInterval] and 
		/// also a multiple of uiModuloInterval. Given durations are ALWAYS in ms.
		/// </summary>
		/// <param name="stInterval">Interval value as string.</param>
		/// <param name="stIntervalUnit">Unit of stInterval, either "µs" or "ms".</param>
		/// <param name="uiMaxInterval">Maxmium allowed duration in µs.</param>
		/// <param name="nMinInterval">Minimum allowed duration in µs.</param>
		/// <param name="uiModuloInterval">Must be a multiple of this value in ms or 0 for ignore.</param>
		/// <returns>true if stInterval is a valid interval</returns>
		public bool CheckInterval(string stInterval, string stIntervalUnit, uint nMinInterval, uint uiMaxInterval, uint uiModuloInterval)
		{
			uint uiInterval = 0;
			ulong uiIntervalUs = 0;
			// A duration literal is always taken as ms, whatever stIntervalUnit says. The 1000UL
			// factor keeps the µs value in ulong. For example, T#10ms with min 1000, max 100000
			// and modulo 2 gives 10000 µs, and 10000 % 2000 is 0, so it passes.
			if( ScanDuration(stInterval, out uiInterval))
			{
				uiIntervalUs = (uiInterval * 1000UL);
				if(uiIntervalUs > uiMaxInterval || uiIntervalUs < nMinInterval ||
					(uiModuloInterval > 0 &&
					(uiIntervalUs % (uiModuloInterval * 1000) != 0)) )
					return false;
				return true;
			}
			else if( ScanDWORD(stInterval, out uiInterval))
			{
				// A plain number is read in the given unit. Any unit other than "µs" or "ms"
				// rejects the number, but identifiers and duration literals are still accepted.
				if(stIntervalUnit == "µs")
				{
					uiIntervalUs = uiInterval;
				}
				else if(stIntervalUnit == "ms")
				{
					uiIntervalUs = (uiInterval * 1000UL);
				}
				else
					return false;
				if(uiIntervalUs > uiMaxInterval || uiIntervalUs < nMinInterval 
					|| (uiModuloInterval > 0 && (uiIntervalUs % (uiModuloInterval * 1000) != 0) ) )
					return false;
				return true;
			}
			else if(IsIdentifier(stInterval))
				return true;
			return false;
		}

		/// <summary>
		/// Checks whether stInterval is a valid identifier and the returned value is in range [1000, uiSystemTickUs] and 
		/// also a multiple of uiSystemTickUs. Given durations are ALWAYS in ms.
		/// </summary>
		/// <param name="stInterval">Interval value as string.</param>
		/// <param name="stIntervalUnit">Unit of stInterval, either "µs" or "ms".</param>
		/// <param name="uiSystemTickUs" >Systemtick in microseconds</param>
		/// <returns>true if stInterval is a valid interval</returns>
		public bool CheckSystemTick(string stInterval, string stIntervalUnit, uint uiSystemTickUs)
		{
			// Identifiers and unknown units give 0 here, and 0 is a multiple of any tick, so they
			// pass this check.
			uint uiInterval = GetIntervalUs(stInterval,stIntervalUnit);		
							
			if(uiInterval % uiSystemTickUs != 0)
				return false;
			
			return true;
		}
		/// <summary>
		/// Gets the interval value as a string, always in microseconds.
		/// If the interval parameter is a variable name, the variable name is returned.
		/// </summary>
		/// <param name="stIntervalIn"></param>
		/// <param name="stIntervalUnit"></param>
		/// <returns></returns>
		public string GetIntervalText(string stIntervalIn, string stIntervalUnit)
		{
			uint uiInterval = 0;
			if(ScanDuration(stIntervalIn, out uiInterval))
			{
				uiInterval *= 1000;
				return uiInterval.ToString();
			}
			else if(ScanDWORD(stIntervalIn, out uiInterval))
			{
				if(stIntervalUnit == "µs")
				{
					return uiInterval.ToString();
				}
				else if(stIntervalUnit == "ms")
				{
					uiInterval *= 1000;
					return uiInterval.ToString();
				}
			}
			// Identifiers, and numbers with an unknown unit, are returned unchanged. The caller
			// writes them into the init value as they are.
			return stIntervalIn;
		}

		public uint GetIntervalUs(string stIntervalIn, string stIntervalUnit)
		{
			uint uiInterval = 0;
			if(ScanDuration(stIntervalIn, out uiInterval))
			{
				return uiInterval *= 1000;
			}
			else if(ScanDWORD(stIntervalIn, out uiInterval))
			{
				if(stIntervalUnit == "µs")
				{
					return uiInterval;
				}
				else if(stIntervalUnit == "ms")
				{
					return uiInterval * 1000;
				}
			}
			// 0 stands for any input that is neither a duration nor a number in a known unit.
			return 0;
		}

		public static string EventFunctionName(ITaskObject task)
		{
			if(!NeedsEventFunction(task))
				return string.Empty;
			return string.Format("__Event__Function__{0}", task.Name);
		}

		public static string CreateEventFunctionInterface(ITaskObject task)
		{
			// projekt compare fix: hide was {implicit on} als attribute
			if(!NeedsEventFunction(task))
				return string.Empty;
			StringBuilder sb = new StringBuilder();
			sb.Append("");
			sb.Append("{implicit on}\r\n");
			sb.Append("{attribute 'signature_flag' := '00800000'}\r\n");

			CompiledPOUFlags flags = CompiledPOUFlags.BodyExists;
			string stTmp;
			// The pou_flag value is the numeric value of CompiledPOUFlags.BodyExists.
			stTmp = ""+(int) flags;
			stTmp = "{attribute 'pou_flag' := '"+stTmp+"'}\r\n";
			sb.Append(stTmp);

			// A status event needs no memory. An edge event keeps the last event value in VAR_STAT
			// __OldVal across calls.
			if(task.KindOf == KindOfTask.EVENT_STATUS)			
			{
				sb.AppendFormat(@"FUNCTION {0} : BOOL
			VAR_INPUT
			END_VAR", EventFunctionName(task));
			}
			else
			{
				sb.AppendFormat(@"FUNCTION {0} : BOOL
			VAR_INPUT
			END_VAR
			VAR_STAT
				__OldVal : BOOL := FALSE;
			END_VAR", EventFunctionName(task));
			}
			sb.Append("{implicit off}\r\n");
			return sb.ToString();
		}

		public static string CreateEventFunctionBody(ITaskObject task)
		{
			if(!NeedsEventFunction(task))
				return string.Empty;
			StringBuilder sb = new StringBuilder();
			sb.Append(GetMessageGuidPragma(task));
			sb.Append("{implicit on}\r\n");
			sb.Append(GetPositionPragma(PositionInfo.Event));
			if(task.KindOf == KindOfTask.EVENT_STATUS)
			{
				sb.AppendFormat(@"
			// do not check for rising edge, just for status of event
			{1} := {0};
			", task.Event, EventFunctionName(task));
			}
			else
			{
				// The result is set TRUE only on a FALSE to TRUE change of the event expression,
				// and then the stored value is updated. The expression is evaluated twice per
				// call.
				sb.AppendFormat(@"
			// do check for rising edge
			IF NOT (__OldVal) AND ({0}) THEN
				{1} := TRUE;
			END_IF
			__OldVal := ({0});
			{1} := {1};
			", task.Event, EventFunctionName(task));
			}
			sb.Append("{implicit off}\r\n");
			return sb.ToString();
		}

		public static bool NeedsEventFunction(ITaskObject task)
		{
			// Both a null and an empty event mean no event function. Then the name is empty and
			// the address is "0".
			return (task.Event != null) && (task.Event != string.Empty);
		}

		public static string GetEventFunctionAddress(ITaskObject task)
		{
			if(!NeedsEventFunction(task))
				return "0";	//NULL
			return string.Format("ADR({0})", EventFunctionName(task));
		}
		#endregion 
		#region some static helper methods for pragmas

		/// <summary>
		/// Convert the ' character to a C-like "'" character, there is no '... inside the error string allowed
		/// </summary>
		/// <param name="stError"></param>
		/// <returns></returns>
		public static string GetErrorPragma(string stError)
		{
			if(stError == null)
				throw new ArgumentNullException("stError");
			StringBuilder sb = new StringBuilder(stError.Length);
			foreach(char c in stError)
			{
				if(c == '\'')
					sb.Append("$'");
				else
					sb.Append(c);
			}
			return "{error '" + sb.ToString()+ "'}";
		}

		/// <summary>
		/// Convert the ' character to a C-like "'" character, there is no '... inside the warning string allowed
		/// </summary>
		/// <param name="stWarning">The warning message</param>
		/// <returns>Warning Pragma</returns>
		protected static string GetWarningPragma(string stWarning)
		{

			if(stWarning == null)
				throw new ArgumentNullException("stError");
			StringBuilder sb = new StringBuilder(stWarning.Length);
			foreach(char c in stWarning)
			{
				if(c == '\'')
					sb.Append("$'");
				else
					sb.Append(c);
			}
			return "{warning '" + sb.ToString()+ "'}";
		}

		/// <summary>
		/// Returns a p pragma with form {p *}\r\n 
		/// </summary>
		/// <param name="posinfo"></param>
		/// <returns></returns>
		public static string GetPositionPragma(PositionInfo posinfo)
		{
			short nPos = (short)posinfo;
			return "{p " + nPos + "}\r\n";
		}

        /// <summary>
        /// Returns a p pragma with form {p *}\r\n 
        /// </summary>
        /// <param name="lPosition"></param>
        /// <returns></returns>
        public static string GetPositionPragma(long lPosition)
		{
			return "{p " + lPosition + "}\r\n";
		}
		
		#endregion		

		#region helper methods
		/// <summary>
		/// Creates the script code for the implicit global variables _Implicit_Application_Info. This structure
		/// could be sued von _Implicit_Application_Info and _Implicit_Task_Info
		/// </summary>
		/// <param name="tco">The calling task config</param>
		private string CreateTaskVariables(TaskConfigObject tco, 
			ArrayList alVariableNames, ArrayList alStringTable, out int nNumOfJitterDistributions, bool bProfilingSupported, bool bSimpleTaskConfig)
		{
			nNumOfJitterDistributions = 0;
			StringBuilder sb = new StringBuilder();
			IProfiler2 profiler = null;
			if(bProfilingSupported)
			{
				IProfilerManager profilerMgr = (IProfilerManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IProfilerManager).FullName);
				profiler = profilerMgr.GetProfiler(tco.MetaObject.ParentObjectGuid, tco.MetaObject.ProjectHandle) as IProfiler2;
			}
			for(int nIndex = 0; nIndex < tco.Tasks.Length; nIndex++)
			{
				ITaskObject task = tco.Tasks[nIndex];

				sb.Append(GetMessageGuidPragma(task));

				StringBuilder sbTaskInitValues = new StringBuilder();
				string stProfilingTaskEnable = "FALSE";
				if(profiler != null && profiler.CurrentTaskGuid == task.MetaObject.ObjectGuid)
					stProfilingTaskEnable = "TRUE";
				sbTaskInitValues.AppendFormat("{0} bProfilingTask := {1},", GetPositionPragma(PositionInfo.Enable), stProfilingTaskEnable);
				ICompilerVersionManager compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
				if(compilerVersionMgr != null && (Version)compilerVersionMgr.CompilerVersionToUse() >= new Version(3,3,1,0))
					sbTaskInitValues.AppendFormat("{0} dwVersion := 2,", GetPositionPragma(PositionInfo.Enable));
				else
					sbTaskInitValues.AppendFormat("{0} dwVersion := 1,", GetPositionPragma(PositionInfo.Enable));
				alStringTable.Add("'" + task.Name + "'");
				// The index is read right after the Add, so it is the slot of this name. Slot 0 is
				// taken by the application name the caller adds first, so task names start at 1.
				sbTaskInitValues.AppendFormat("{0} pszName := ADR({1}[{2}]),", GetPositionPragma(PositionInfo.Name), STRING_TABLE_NAME, alStringTable.Count-1); 
				sbTaskInitValues.AppendFormat("{0} nPriority := {1},", GetPositionPragma(PositionInfo.Priority), task.Priority);
				sbTaskInitValues.AppendFormat("{0} KindOf := {1},", GetPositionPragma(PositionInfo.KindOf), KindOfTaskToString(task.KindOf));
				sbTaskInitValues.AppendFormat("{0} bWatchdog := {1},", GetPositionPragma(PositionInfo.Enable), task.Watchdog.Enabled ? "TRUE" : "FALSE");

				if(task.KindOf == KindOfTask.EVENT_EDGE || task.KindOf == KindOfTask.EVENT_STATUS)
				{
					sbTaskInitValues.AppendFormat("{0} dwEventFunctionPointer := {1},", GetPositionPragma(PositionInfo.Event), GetEventFunctionAddress(task));
				}
				else
				{
					sbTaskInitValues.AppendFormat("{0} dwEventFunctionPointer := 0,", GetPositionPragma(PositionInfo.Event));
				}

				// The external event name gets its own slot in the string table, placed after this
				// task's name.
				if(task.KindOf == KindOfTask.EXTERNAL)
				{
					alStringTable.Add("'" + task.ExternalEvent + "'");
					sbTaskInitValues.AppendFormat("{0} pszExternalEvent := ADR({1}[{2}]),", GetPositionPragma(PositionInfo.External), STRING_TABLE_NAME, alStringTable.Count-1); 
				}
				else
				{
					sbTaskInitValues.AppendFormat("{0} pszExternalEvent := 0,", GetPositionPragma(PositionInfo.External));
				}
				if(bSimpleTaskConfig)
				{				
					// With a single POU the task enters that POU directly. Otherwise it enters the
					// generated call function, whose name must match GetTaskPOUName.
					if(task.POUs.Count == 1)
						sbTaskInitValues.AppendFormat("{0} dwTaskEntryFunctionPointer := ADR({1}),", GetPositionPragma(PositionInfo.Name), task.POUs[0].Name);
					else
						sbTaskInitValues.AppendFormat("{0} dwTaskEntryFunctionPointer := ADR(CallTask__{1}),", GetPositionPragma(PositionInfo.Name), task.Name);	//first entry
				}
				else // normal task code
				{
					sbTaskInitValues.AppendFormat("{0} dwTaskEntryFunctionPointer := ADR(__cycle__code__{1}),", GetPositionPragma(PositionInfo.Name), task.Name);	//first entry
				}
				if(task.Watchdog.Enabled)
				{
					// Both watchdog values are written only when the watchdog is on; otherwise
					// they are 0. The time goes through GetIntervalText, so numbers end up in µs
					// and identifiers pass through unchanged.
					sbTaskInitValues.AppendFormat("{0} dwWatchdogTime := {1},", GetPositionPragma(PositionInfo.WatchdogTime), GetIntervalText(task.Watchdog.Time,task.Watchdog.TimeUnit));
					sbTaskInitValues.AppendFormat("{0} dwWatchdogSensitivity := {1},", GetPositionPragma(PositionInfo.WatchdogSensitivity), task.Watchdog.Sensitivity);
				}
				else
				{
					sbTaskInitValues.AppendFormat("{0} dwWatchdogTime := 0,", GetPositionPragma(PositionInfo.WatchdogTime));
					sbTaskInitValues.AppendFormat("{0} dwWatchdogSensitivity := 0,", GetPositionPragma(PositionInfo.WatchdogSensitivity));
				}

				ITargetTaskInfo4 targetTaskInfo = tco.GetITargetTaskInfo() as ITargetTaskInfo4;
				
				// External tasks get an interval and jitter slots only when the target reports
				// bExternalEventCycleTime. Without target info (null) they are treated like event
				// tasks.
				if(task.KindOf == KindOfTask.CYCLIC || (task.KindOf == KindOfTask.EXTERNAL && (targetTaskInfo != null && targetTaskInfo.bExternalEventCycleTime )))
				{
					sbTaskInitValues.AppendFormat("{0} dwInterval := {1},", GetPositionPragma(PositionInfo.Interval), GetIntervalText(task.Interval,task.IntervalUnit));
					sbTaskInitValues.AppendFormat("wNumOfJitterDistributions := {0},", NUM_OF_JITTER_DISTRIBUTIONS);
					// Each task with a cycle time takes NUM_OF_JITTER_DISTRIBUTIONS consecutive
					// slots of the shared jitter array, starting at the running count. For
					// example, with tasks A cyclic, B event and C cyclic, A points to slot 0, C
					// points to slot 4, and the count ends at 8.
					sbTaskInitValues.AppendFormat("pJitterDistribution := ADR({0}[{1}])", JITTER_DISTRIBUTIONS_ARRAY, nNumOfJitterDistributions);
					nNumOfJitterDistributions += NUM_OF_JITTER_DISTRIBUTIONS;
				}
				else
				{
					sbTaskInitValues.AppendFormat("{0} dwInterval := 0,", GetPositionPragma(PositionInfo.Interval));
					sbTaskInitValues.Append("wNumOfJitterDistributions := 0,");
					// pJitterDistribution is the last item that is always present and has no
					// trailing comma. Anything appended after it, such as bWithinSPSTimeSlicing
					// below, must begin with ", " to keep the init list valid.
					sbTaskInitValues.Append("pJitterDistribution := 0");
				}

				ITaskObject2 task2 = task as ITaskObject2;
				if(task2 != null)
				{
					string stWithinSPSTimeSlicing = "FALSE";
					if(task2.WithinSPSTimeSlicing)
					{
						stWithinSPSTimeSlicing = "TRUE";
					}
					sbTaskInitValues.AppendFormat(", {0} bWithinSPSTimeSlicing := {1}", GetPositionPragma(PositionInfo.Enable), stWithinSPSTimeSlicing);;
				}




				// The "__" prefix gives the global variable name. The names are collected in task
				// order, so the ptasks array below lists the tasks in the order of tco.Tasks.
				string stTaskName = "__" + task.Name;				
				sb.AppendFormat("{0}: _Implicit_Task_Info := \r\n({1});\r\n", stTaskName, sbTaskInitValues.ToString());
				alVariableNames.Add(stTaskName);

			}//for(int nIndex = 0; nIndex < tco.Tasks.Length; nIndex++)
			return sb.ToString();
		}

		/// <summary>
		/// Creates the script code for the implicit global variables _Implicit_Task_Config_Info. This structure
		/// could be used von 
		/// </summary>
		/// <param name="tco">The calling task config</param>
		public string CreateTaskConfigVariables(TaskConfigObject tco, bool bProfilingSupported, bool bSimpleTaskConfig, bool bByteSupport)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(GetMessageGuidPragma(tco.MetaObject.ObjectGuid));
			sb.Append("{implicit on}\r\n");
			ArrayList alVariableNames = new ArrayList();
			ArrayList alStringTable = new ArrayList();
			// This entry is an unquoted expression, not a literal. It must stay at index 0 because
			// pszApplicationName is initialised with ADR of element 0.
			alStringTable.Add("__ApplicationName.__ApplicationName");
			int nNumOfJitterDistributions = 0;


			string stTasksStruct = CreateTaskVariables(tco, alVariableNames, alStringTable, out nNumOfJitterDistributions,
				bProfilingSupported, bSimpleTaskConfig);

			sb.Append("{attribute 'hide'}\r\n");
			sb.Append("VAR_GLOBAL\r\n\t");
			// es wird ein array von Strings angelegt
			if(bByteSupport)
			{
				// The element type must match the pointer type that CreateTaskConfigInfoStruct
				// picks with the same bByteSupport flag: STRING with byte support, WSTRING
				// without.
				sb.AppendFormat("{0}: ARRAY[0..{1}] OF STRING(50) := [", STRING_TABLE_NAME, alStringTable.Count - 1);
			}
			else
			{
				sb.AppendFormat("{0}: ARRAY[0..{1}] OF WSTRING(50) := [", STRING_TABLE_NAME, alStringTable.Count-1); 
			}

			for(int nStrIndex = 0; nStrIndex < alStringTable.Count; nStrIndex++)
			{
				string stTask = alStringTable[nStrIndex] as string;
				if(bByteSupport == false)
				{
					// WSTRING literals are written with double quotes, so the single quotes added
					// around each name are swapped. For example, 'Task1' becomes "Task1".
					stTask = stTask.Replace('\'','"');
				}
				if(nStrIndex == alStringTable.Count-1)
				{
					sb.AppendFormat("{0}",stTask);
				}
				else
				{
					sb.AppendFormat("{0},", stTask);
				}
			}			
			sb.Append("];");
			
			// The upper bound is the total slot count, so the array has one element more than the
			// slots handed out. With no cyclic task it still declares the single element 0.
			sb.AppendFormat("{0}: ARRAY[0..{1}] OF {2};", JITTER_DISTRIBUTIONS_ARRAY, nNumOfJitterDistributions, JITTER_DISTRIBUTION_STRUCT_NAME);
			sb.Append(stTasksStruct);
			
			// Element i points to the info variable of task i, in tco.Tasks order.
			sb.AppendFormat("ptasks : ARRAY[0..{0}] OF POINTER TO _Implicit_Task_Info := [", tco.Tasks.Length-1 );
			for(int nIndex = 0; nIndex < alVariableNames.Count; nIndex++)
			{
				string stTask = alVariableNames[nIndex] as string;
				if(nIndex == alVariableNames.Count-1)
				{
					sb.AppendFormat("ADR({0})];", stTask);
				}
				else
				{
					sb.AppendFormat("ADR({0}),", stTask);
				}
			}
			sb.Append("ig_task_config_info: _Implicit_Task_Config_Info := (");			
			// nNumOfTasks counts every entry of tco.Tasks.
			sb.AppendFormat("wVersion := 0, nNumOfTasks := {0}, pszApplicationName := ADR({1}[0]), ptasks := ADR(ptasks[0]));", tco.Tasks.Length, STRING_TABLE_NAME);
			sb.Append("END_VAR");
			return sb.ToString();
		}
		
		/// <summary>
		/// Creates the script code for the call to +the daynamic setup routine
		/// </summary>
		/// <returns></returns>
		public static string Get_Setup_Call_Body()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{implicit on}");
			// The argument is the global ig_task_config_info declared by
			// CreateTaskConfigVariables, qualified by its list name.
			sb.Append("__sys__setup__tasks(_Implicit_Task_Config_Variables.ig_task_config_info);");			
			sb.Append("{implicit off}");
			return sb.ToString();
		}

		/// <summary>
		/// creates a messageguid pragma from the task. The messageguid pragma is used together with the position pragma.
		/// The messageguid is done via the task nace.
		/// </summary>
		/// <param name="task">the task we create the pragma from</param>
		/// <returns>the pragma string</returns>
		public static string GetMessageGuidPragma(ITaskObject task)
		{
			return "{messageguid '" + task.MetaObject.ObjectGuid.ToString() + "'}\r\n"; 
		}

		/// <summary>
		/// creates a messageguid pragma from the guid
		/// </summary>
		/// <param name="guid">the object guid that should be translated into the pragma string</param>
		/// <returns>the pragma string</returns>
		public static string GetMessageGuidPragma(Guid guid)
		{
			return "{messageguid '" + guid.ToString() + "'}\r\n"; 
		}

		#region IsIdentifier & scans
		/// <summary>
		/// Checks whether st is a valid identifier.
		/// </summary>
		/// <param name="st">string to check</param>
		/// <returns>true if valid identifier</returns>
		public static bool IsIdentifier(string st)
		{
			// All scan methods share the static scanner and token, so calls must not overlap, for
			// example from several threads.
			s_scanner.Initialize(st);
			while(s_scanner.GetNext(ref s_token) != TokenType.EOF)
			{
				switch(s_token.Type)
				{
					// An identifier followed directly by EOF is accepted. After an identifier, a
					// semicolon or a dot (a qualified name such as an instance's method) makes the
					// loop read on; any other token rejects the input.
					case TokenType.Identifier:
						if(s_scanner.GetNext(ref s_token) == TokenType.EOF)
							return true;
						if(s_token.Type == TokenType.Operator)
							if(s_scanner.GetOperator(s_token) == Operator.Semicolon || s_scanner.GetOperator(s_token) == Operator.DOT)
								continue;
						return false;
					default:
						return false;
				}
			}
			return false;
		}
		/// <summary>
		/// Try to scan a DINT-value out of st and returns its numeric value in n. Returns false
		/// if st could not be scanned as DINT-value.
		/// </summary>
		/// <param name="st">integer-string</param>
		/// <param name="n">integer-value</param>
		/// <returns>true if scan was successful</returns>
		public static bool ScanDINT(string st, out int n)
		{
			n = 0;
			// The "DINT#" prefix makes the scanner read the text as a typed integer literal. The
			// sign is reported separately and applied before the int range check.
			st = st.Insert(0, "DINT#");
			s_scanner.Initialize(st);
			bool signed = false, error = false;
			Operator op = default(Operator);
			ulong uq = 0;
			switch(s_scanner.GetNext(ref s_token))
			{
				case TokenType.Integer:
					s_scanner.GetInteger(s_token, ref uq, ref signed, ref op, ref error);
					if(error == true)
						return false;
					long q = (long)uq;
					if(signed)
						q *= -1L;
					// The check runs on the signed value, so int.MinValue itself is accepted.
					if(q > (long)int.MaxValue || q < (long)int.MinValue)
						return false;
					if(s_scanner.GetNext(ref s_token) != TokenType.EOF)
						return false;
					n = (int)q;
					return true;

				default:
					return false;
			} //switch
		} // ScanDINT

		/// <summary>
		/// Try to scan a DWORD-value out of st and returns its numeric value in n. Returns false
		/// if st could not be scanned as DWORD-value.
		/// </summary>
		/// <param name="st">DWORD-string</param>
		/// <param name="ui">DWORD-value</param>
		/// <returns>true if scan was successful</returns>
		public static bool ScanDWORD(string st, out uint  ui)
		{
			ui = 0;
			s_scanner.Initialize(st);
			bool signed = false, error = false;
			Operator op = default(Operator);
			ulong uq = 0;
			switch(s_scanner.GetNext(ref s_token))
			{
				case TokenType.Integer:
					s_scanner.GetInteger(s_token, ref uq, ref signed, ref op, ref error);
					// Signed literals are rejected, so "-1" fails here even though it scans as an
					// integer.
					if(signed == true || error == true)
						return false;
					if(uq > uint .MaxValue || uq < uint .MinValue)
						return false;
					// Trailing tokens reject the whole input. Only a single literal counts as a
					// number.
					if(s_scanner.GetNext(ref s_token) != TokenType.EOF)
						return false;
					ui = (uint)uq;
					return true;

				default:
					return false;
			} //switch
		} // ScanDWORD

		/// <summary>
		/// Try to scan a Duration-value in ms out of st and returns its value in ui. Returns false
		/// if st could not be scanned as duration-value.
		/// </summary>
		/// <param name="st">duration-string</param>
		/// <param name="uiDuration">duration-value</param>
		/// <returns>true if scan was successful</returns>
		public bool ScanDuration(string st, out uint  uiDuration)
		{
			uiDuration = 0;
			s_scanner.Initialize(st);
			bool error;
			switch(s_scanner.GetNext(ref s_token))
			{
				// The duration is returned in milliseconds, and callers multiply by 1000 to get
				// µs. For example, a 10 ms duration gives 10, which becomes 10000 µs.
				case TokenType.Time:
					error = false;
					s_scanner.GetDuration(s_token, ref uiDuration, ref error);

					if(error == true)
						return false;
					if(s_scanner.GetNext(ref s_token) != TokenType.EOF)
						return false;
					return true;

				default:
					return false;
			}
		}
		
		/// <summary>
		/// Try to scan a Duration-value or LDuration-Value in µs out of st and returns its value in 
		/// ui. Returns false if st could not be scanned as duration-value or the overall value 
		/// would exceed uint-range.
		/// </summary>
		/// <param name="st">duration-string</param>
		/// <param name="uiDuration">duration-value</param>
		/// <returns>true if scan was successful</returns>
		public bool ScanDurationUs(string st, out uint  uiDuration)
		{
			uiDuration = 0;
			if(ScanDuration(st, out uiDuration))
			{
				ulong p = (ulong)uiDuration * 1000;
				// The bound is ">=", so a product of exactly uint.MaxValue is rejected too.
				if(p >= uint .MaxValue)
					return false;
				uiDuration = (uint )(uiDuration * 1000);
				return true;
			}
			ulong luiDuration = 0;
			s_scanner.Initialize(st);
			bool error;
			switch(s_scanner.GetNext(ref s_token))
			{
				case TokenType.LTime:
					error = false;
					
					s_scanner.GetLDuration(s_token, ref luiDuration, ref error);
					if(error == true)
						return false;
					if(s_scanner.GetNext(ref s_token) != TokenType.EOF)
						return false;
					// The long duration is divided down to µs, and the remainder is dropped. For
					// example, 2500 becomes 2.
					luiDuration /= 1000;
					if(luiDuration >= uint .MaxValue)
						return false;
					uiDuration = (uint)luiDuration;
					return true;
			}//switch
			return false;
		}//ScanDurationUs
		#endregion //IsIdentifier & scan methods
		#endregion 

		#region static GUIDs for projectcompare
		//GUIDs/names of implicits which existed in V2 in an older version
		//necessary to re enterprise the guids for this implicit modules!
		/// <summary>
		/// De gestorbene alte guid fuer KIND_OF_TASK_ENUM
		/// </summary>
		public static readonly System.Guid KIND_OF_TASK_ENUM_GUID_OLD = new System.Guid("{44402ccb-57d1-47cb-931f-8927a96cac4d}");
		/// <summary>
		/// Die gestorbene alte guid fuer JITTER_DISTRIBUTION_STRUCT_GUID
		/// </summary>
		public static readonly System.Guid JITTER_DISTRIBUTION_STRUCT_GUID_OLD = new System.Guid("{8A3358F3-BA48-4f0b-8E1D-754EF6C8EA72}");
		/// <summary>
		/// die gestorbene alte guid  fuer TASK_STRUCT_GUID
		/// </summary>
		public static readonly System.Guid TASK_STRUCT_GUID_OLD = new System.Guid("{a9e11049-5b9f-42c8-8ce2-9973f57491a4}");
		/// <summary>
		/// Die gestorbene alte guid fuer TASK_CONFIG_INFO_STRUCT_GUID
		/// </summary>
		public static readonly System.Guid TASK_CONFIG_INFO_STRUCT_GUID_OLD = new System.Guid("{e988072d-e1c7-4ea2-82d0-011afa577a73}");

		/// <summary>
		/// Die gestorbene alte guid fuer TASK_GLOBAL_VARS_GUID
		/// </summary>
		public static readonly System.Guid TASK_GLOBAL_VARS_GUID_OLD = new System.Guid("{632ad61f-598f-42ee-a96e-aa44c1098212}");

		/// <summary>
		/// Die gestorbene alte guid fuer SETUP_CALL_POU_GUID
		/// </summary>
		public static readonly System.Guid SETUP_CALL_POU_GUID_OLD = new System.Guid("{215d82eb-2d15-4524-9e78-bcd14e13859c}");

		/// <summary>
		/// Die gestorbene alte guid fuer SYS_SETUP_POU_GUID
		/// </summary>
		public static readonly System.Guid SYS_SETUP_POU_GUID_OLD = new System.Guid("{68ea796b-115a-4a5f-aa98-d555241d8511}");
		#endregion

	}
}
