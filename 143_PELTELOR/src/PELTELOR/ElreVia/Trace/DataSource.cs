/*
 * Supplies trace samples and online control for a trace object through two IDataSource
 * implementations. DataSourceIECCode reads values straight from variables of the generated IEC
 * code. RegisterWatches creates five online watches per trace variable, and ReadVariableData turns
 * the watched ring buffer into ordered timestamp/value lists with FindRBRange. ResetTrigger writes
 * cleared trigger state to the device, and the base class finds the online application and handles
 * download, login, start and stop. DataSourceTraceManager forwards each call to a TraceManager
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core; 
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
	public abstract class DataSourceIECCodeBase : IDataSource
	{
		/// <summary>
		/// Called with false on every TraceObject access, so each method works on whatever trace
		/// object the delegate returns at that moment rather than on a cached one.
		/// </summary>
		Utilities.Fun1<bool, ITraceObject7> m_getTraceObj;

		public DataSourceIECCodeBase(Utilities.Fun1<bool,ITraceObject7> getTraceObj)
		{
			Debug.Assert(getTraceObj != null);
			m_getTraceObj = getTraceObj;
		}
		
		#region IDataSource Members

		protected ITraceObject7 TraceObject { get { return m_getTraceObj(false); } }
		
		public abstract void Dispose();

		public abstract void RegisterWatches(ITraceRecord tr);

		public abstract void UnRegisterWatches();
		
		public abstract void ResetTrigger(ITraceRecord tr);
		
		/// <summary>
		/// Gatekeeper before any per-variable read: first the application must be logged in and
		/// running, then watches must exist; only then does the subclass hook run.
		/// </summary>
		public ReadResult PrepareReadData(ITraceRecord tr, out string stErrorMsg)
		{
			IOnlineApplication app = GetTraceApplication(TraceObject);
			// A stopped or unreachable application is not an error: the packet is marked Uploaded
			// and TraceStopped is returned with an empty message.
			if (app == null || !app.IsLoggedIn || app.ApplicationState != ApplicationState.Running)
			{
				tr.tmsStatus.psPacketState = PacketState.Uploaded;
				stErrorMsg = "";
				return ReadResult.TraceStopped;
			}
			if (!WatchesRegistered)
			{
				stErrorMsg = Strings.OnlErrWatchesNotRegistered;
				return ReadResult.Error;				
			}	
			return DoPrepareReadData(tr, out stErrorMsg);
		}

		public abstract ReadResult DoPrepareReadData(ITraceRecord tr, out string stErrorMsg);

		public abstract bool ReadVariableData(ITraceRecord tr, ITraceVariable tv, out IList<ulong> ts, out IList<object> ys);

		public abstract bool WatchesRegistered
		{
			get;
		}
		
		/// <summary>
		/// The trace object's own meta object guid is used as the online application guid.
		/// </summary>
		public static IOnlineApplication GetTraceApplication(ITraceObject to)
		{
			return GetTraceApplication(to.MetaObject.ObjectGuid);			
		}

		public static IOnlineApplication GetTraceApplication(Guid gdOnlineApp)
		{	
			return PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.GetApplication(gdOnlineApp);
		}
		
		public IOnlineApplication GetTraceApplication()
		{
			return GetTraceApplication(TraceObject);
		}
		
		/// <summary>
		/// Rebuilds and regenerates code for the trace's application, then logs in (creating the
		/// application on the device if needed) and downloads; returns false at the first step that
		/// fails.
		/// </summary>
		public bool Download()
		{
			ITraceObject7 to = TraceObject;
			IOnlineApplicationObject appObj = to as IOnlineApplicationObject;
			IOnlineApplication app = GetTraceApplication(to);
			if (app == null)
				return false;
			ILanguageModelManager lmm = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr;
			// The full rebuild and cleared download context come before PutApplicationModel and
			// GenerateCode, so the generated code reflects the current trace model.
			lmm.ForceRebuildAll(app.ApplicationGuid);
			lmm.ClearDownloadContext(app.ApplicationGuid);
			to.PutApplicationModel();
			if (!lmm.GenerateCode(app.ApplicationGuid, false, false)) 
			{
				// A failed code generation also ends any existing online session.
				Logout();
				return false;
			}
			
			// If plain login fails, the application may not exist on the device yet; it is created
			// there under its parent application, which must itself be logged in and not in state
			// None.
			if (!app.IsLoggedIn && !app.Login(true))
			{
				IMetaObject appMo = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle, appObj.ParentApplicationGuid);
				if (appMo == null)
					return false;
				IOnlineApplicationObject2 aoParentApp = appMo.Object as IOnlineApplicationObject2;
				if (aoParentApp == null)
					return false;
				IOnlineApplication parentApp = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.GetApplication(aoParentApp.ApplicationGuid);
				if (parentApp == null || !parentApp.IsLoggedIn || parentApp.ApplicationState == ApplicationState.None)
					return false;
				((IOnlineApplication15)app).CreateAppOnDevice(aoParentApp.ApplicationName);
				if (!app.Login(true))
					return false;
			}
			
			app.Download(false);
			return true;
		}
		
		public bool Login(ITraceRecord trCur)
		{
			IOnlineApplication app = GetTraceApplication(TraceObject);
			if (app == null)
				return false;
			if (!app.IsLoggedIn && !app.Login(true))
				return false;			
			return true;
		}
		
		public void Logout()
		{
			IOnlineApplication app = GetTraceApplication(TraceObject);
			if (app != null && app.IsLoggedIn)
				app.Logout();
		}
		
		public bool IsLoggedIn()
		{
			IOnlineApplication app = GetTraceApplication(TraceObject);
			return app != null && app.IsLoggedIn;
		}

		/// <summary>
		/// PutApplicationModel runs first so the up-to-date check compares against the current
		/// trace model; the boot-check flag is discarded.
		/// </summary>
		public bool IsUpToDate(ITraceRecord tr)
		{
			ITraceObject7 to = TraceObject;
			ILanguageModelManager lmm = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr;
			to.PutApplicationModel();
			bool bInCheckBoot = false;
			return lmm.IsUpToDate(to.ApplicationGuid, out bInCheckBoot);
		}

		public bool Start()
		{
			IOnlineApplication app = GetTraceApplication(TraceObject);
			if (app != null && app.IsLoggedIn)
			{
				app.Start();
				return true;
			}
			return false;
		}
		
		public bool Stop()
		{
			IOnlineApplication app = GetTraceApplication(TraceObject);
			if (app != null && app.IsLoggedIn)
			{
				((IOnlineApplication5)app).Stop();
				return true;
			}
			return false;				
		}
			
		public bool IsRunning()
		{
			IOnlineApplication app = GetTraceApplication(TraceObject);
			return (app != null && app.IsLoggedIn && app.ApplicationState == ApplicationState.Running);
		}
		
		/// <summary>
		/// Finds the oldest valid entry and the entry count of a ring buffer from its timestamp
		/// array and write counter. Example with size 4, counter 1, times [40,10,20,30]: s1 starts
		/// at slot 0, s0 at 3; 30&lt;=40 advances to s0=0, s1=1; 40&lt;=10 fails, so the oldest
		/// entry is slot 1, giving uiFirst=1, uiCount=4 (slots 1,2,3,0 read as 10,20,30,40).
		/// </summary>
		public static bool FindRBRange(object[] times, uint uiBufferSize, uint uiCounter, out uint uiFirst, out uint uiCount)
		{
			// times is the same as the TIMESTAMPS array of the task system function blocks.
			// The uiCounter is the STRUCTURETYPE::BUFFTYPE::COUNTER of the same task
			// just read from the arry.

			// Guarantee that we start in the middle of a continuous block only --------------
			uint s1 = (uiCounter + uiBufferSize -1) % uiBufferSize;
			// s1 is the slot just before the counter and s0 the one before that; the loop walks
			// forward until a timestamp drop marks the wrap point, giving up after one full turn.
			uint s0 = (s1 + uiBufferSize -1) % uiBufferSize;
			uint c = uiBufferSize;
			while ((uint)times[s0] <= (uint)times[s1] && c > 0)
			{
				s0 = s1;
				s1 = (s1 + 1) % uiBufferSize;
				c--;
			}
			// No drop found and the timestamps there are zero: an empty buffer, reported as
			// success with no entries.
			if ((uint)times[s1] == 0 && (uint)times[s0] == (uint)times[s1])	// s0==s1==0
			{
				uiFirst = uiCounter;
				uiCount = 0;
				return true;
			}
			// A full turn without any drop means the timestamps never wrapped, so no continuous
			// range can be given.
			if ((uint)times[s0] <= (uint)times[s1])
			{
				uiFirst = 0;
				uiCount = 0;
				return false;	// not continuous for one whole buffer after PLC resume
			}

			// Read all values that have been counted -----------------------------------------
			uiCount = uiBufferSize;
			// Skips forward over a run of zero slots while both the current and next slot are
			// zero, shrinking the count by one per skipped slot.
			uint uiI = (s1 + 1) % uiBufferSize;
			while (uiCount != 1 && (uint)times[s1] == 0 && (uint)times[uiI] == 0)
			{
				s1 = uiI;
				uiI = (uiI + 1) % uiBufferSize;
				uiCount--;
			}
			uiFirst = s1;
			return !(uiCount == 1 && (uint)times[s1]==0);  
			// true if s1 is NOT a 2nd 0
		}
		#endregion //IDataSource
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	public class DataSourceIECCode : DataSourceIECCodeBase
	{
		// Don't monitor records by name. Prefer monitoring by guid to avoid renaming issues.
		Dictionary<Guid, MonitoringStruct> m_ms;
		
		/// <summary>
		/// The watch table is keyed by trace variable guid; an empty table is what
		/// WatchesRegistered reports as not registered.
		/// </summary>
		public DataSourceIECCode(Utilities.Fun1<bool,ITraceObject7> getTraceObj) : base(getTraceObj)
		{
			m_ms = new Dictionary<Guid,MonitoringStruct>();
		}
		
		public override void Dispose()
		{
			UnRegisterWatches();
		}

		/// <summary>
		/// Builds, for each trace variable, the names of its function block instance, timestamp
		/// array and value array from the application name, the trace object name, the task name
		/// and a unique identifier from the variable name, buffer size and index.
		/// </summary>
		public override void RegisterWatches(ITraceRecord tr)
		{
			// Existing watches are released first, since the Dictionary.Add below throws on a guid
			// that is already present.
			if (WatchesRegistered)
				UnRegisterWatches();
			
			ILanguageModelManager lmm = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr;
			ITraceObject to = TraceObject;
			IPreCompileContext pcc = lmm.GetPrecompileContext(to.ApplicationGuid);
			string stAppName = lmm.GetApplicationNameByGuid(pcc.ApplicationGuid);
			string stLocalName = to.MetaObject.Name;
			for (int i=0; i<tr.VariableList.Count; i++)
			{
				ITraceVariable tv = tr.VariableList[i];
				
				string str_task = stAppName + "." + stLocalName + "_" + tr.stTaskName;
				string str_variable =  OH.UniqueIECIdentifier(tv.stVariableName, tr.uiBufferEntries, i);
				string str_inst = str_task + ".INST_" + str_variable;
				string str_timestamps = str_task + ".TIMESTAMPS_" + str_variable;
				string str_values = str_task + ".VALUES_" + str_variable;
				
				MonitoringStruct ms = new MonitoringStruct();

				IVarRef vrCounter = lmm.GetVarReference(str_inst + ".COUNTER");
				Debug.Assert(vrCounter != null);
				ms.varRefCounter = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(vrCounter);
				// Every watch is resumed right after creation so its value is kept current for
				// ReadVariableData.
				ms.varRefCounter.ResumeMonitoring();
				
				IVarRef vrStartTime = lmm.GetVarReference(str_inst + ".TRIGGERTIMESTAMP");
				Debug.Assert(vrStartTime != null);
				ms.varRefStartTime = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(vrStartTime);
				ms.varRefStartTime.ResumeMonitoring();

				IVarRef vrStartDate = lmm.GetVarReference(str_inst + ".TRIGGERDATE");
				Debug.Assert(vrStartDate != null && vrStartDate.AddressInfo != null);
				ms.varRefStartDate = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(vrStartDate);
				ms.varRefStartDate.ResumeMonitoring();

				ms.varRefTimeStampArray  = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(lmm.GetVarReference(str_timestamps));
				ms.varRefTimeStampArray.ResumeMonitoring();
				
				ms.varRefValuesArray = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(lmm.GetVarReference(str_values));
				ms.varRefValuesArray.ResumeMonitoring();
				
				m_ms.Add(tv.guid, ms);
			}
		}

		/// <summary>
		/// Releases all five watches of every variable and empties the table, which also makes
		/// WatchesRegistered false.
		/// </summary>
		public override void UnRegisterWatches()
		{
			foreach (MonitoringStruct ms in m_ms.Values)
			{
				ms.varRefCounter.Release();
				ms.varRefStartDate.Release();
				ms.varRefStartTime.Release();
				ms.varRefTimeStampArray.Release();
				ms.varRefValuesArray.Release();
			}
			m_ms.Clear();
		}

		/// <summary>
		/// Writes cleared status to every trace variable's instance through short-lived watches;
		/// does nothing unless the application is logged in.
		/// </summary>
		public override void ResetTrigger(ITraceRecord tr)
		{
			IOnlineApplication app = GetTraceApplication();
			if (app == null || !app.IsLoggedIn)
				return;

			IPreCompileContext pcc = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetPrecompileContext(app.ApplicationGuid);
			string stAppName = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetApplicationNameByGuid(pcc.ApplicationGuid);
			List<IOnlineVarRef> lstStatus = new List<IOnlineVarRef>();
			// Set trigger and started to 0 to release the PLC from triggered by hardware 
			// Let PLC measure until the next timestamp
			// Set the trigger timestamp to 0 to start measuring - see Timestamp.ReadTriggerStart()
			string stLocalName = TraceObject.MetaObject.Name;
			int nIdx = 0;
			foreach (ITraceVariable tv in tr.VariableList)
			{
				string str_task = stAppName + "." + stLocalName + "_" + tr.stTaskName;
				string str_variable = OH.UniqueIECIdentifier(tv.stVariableName, tr.uiBufferEntries, nIdx);
				string str_inst = str_task + ".INST_" + str_variable;
				string str_trigger = str_task + ".TRIGGER_" + str_variable;
				IVarRef vStop = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetVarReference(str_inst + ".STOPPED");
				Debug.Assert(vStop != null);
				IOnlineVarRef vrStop = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(vStop);
				vrStop.PreparedValue = false;
				lstStatus.Add(vrStop);

				IVarRef vStart = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetVarReference(str_inst + ".STARTED");
				Debug.Assert(vStart != null);
				IOnlineVarRef vrStart = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(vStart);
				vrStart.PreparedValue = false;
				lstStatus.Add(vrStart);

				IVarRef vTrig = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetVarReference(str_trigger);
				Debug.Assert(vTrig != null);
				IOnlineVarRef vrTrig = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(vTrig);
				vrTrig.PreparedValue = false;
				lstStatus.Add(vrTrig);
				
				IVarRef trigd = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetVarReference(str_inst + ".TRIGGERDATE");
				Debug.Assert(trigd != null);
				IOnlineVarRef vrTrigD = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(trigd);
				// The 1970 date and the zero timestamp written below are exactly the values
				// ReadVariableData treats as TRG_READY.
				DateTime dtTrigDefault = new DateTime(1970,1,1,0,0,0);
				vrTrigD.PreparedValue = dtTrigDefault;
				lstStatus.Add(vrTrigD);

				IVarRef trigT = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetVarReference(str_inst + ".TRIGGERTIMESTAMP");
				Debug.Assert(trigT != null);
				IOnlineVarRef vrTrigT = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.CreateWatch(trigT);
				vrTrigT.PreparedValue = 0;	// must be 0 to demand a plc timestamp value
				lstStatus.Add(vrTrigT);
				
				nIdx++;
			}
			// All prepared values go to the device in one WriteVariables call, and the temporary
			// watches are released afterwards.
			IOnlineVarRef[] ovra = new IOnlineVarRef[lstStatus.Count];
			lstStatus.CopyTo(ovra);
			app.WriteVariables(ovra);
			
			foreach (IOnlineVarRef ovr in ovra)
			{
				ovr.Release();
			}
		}

		/// <summary>
		/// Nothing extra to prepare: the data comes from watches kept current since
		/// RegisterWatches.
		/// </summary>
		public override ReadResult DoPrepareReadData(ITraceRecord tr, out string stErrorMsg)
		{
			stErrorMsg = "";
			return ReadResult.OK;
		}

		/// <summary>
		/// Returns false, leaving ts and ys null, if any of the five watches is not in state OK or
		/// the ring buffer has no continuous range; the lookup by guid throws if RegisterWatches
		/// did not cover this variable.
		/// </summary>
		public override bool ReadVariableData(ITraceRecord tr, ITraceVariable tv, out IList<ulong> ts, out IList<object> ys)
		{
			uint uiBuffers = tr.uiBufferEntries; 

			ts = null;
			ys = null;
			MonitoringStruct ms = m_ms[tv.guid];

			uint uiCounter = 0;
			DateTime dtStartDate = DateTime.MinValue;
			ulong ulStartTime = 0;

			if (ms.varRefTimeStampArray.State != VarRefState.OK)
				return false;
			if (ms.varRefValuesArray.State != VarRefState.OK)
				return false;
			if (ms.varRefCounter.State == VarRefState.OK)
				uiCounter = (uint)(short) ms.varRefCounter.Value;
			else 
				return false;
			if (ms.varRefStartDate.State == VarRefState.OK)
				dtStartDate = (DateTime)ms.varRefStartDate.Value;
			else
				return false;
			if (ms.varRefStartTime.State == VarRefState.OK)
				ulStartTime = (uint) ms.varRefStartTime.Value;
			else
				return false;
			
			object[] a_timestamp = (object[]) ms.varRefTimeStampArray.Value;
			object[] a_values = (object[]) ms.varRefValuesArray.Value;
			
			uint uiFirst;
			uint uiCount;
			if (!FindRBRange(a_timestamp, uiBuffers, uiCounter, out uiFirst, out uiCount))
				return false;
			
			ts = new List<ulong>((int)uiCount);
			ys = new object[uiCount];
			// Copies uiCount entries starting at uiFirst, wrapping modulo the buffer size, so the
			// output is ordered from oldest to newest.
			for (uint uiIdx = 0; uiIdx != uiCount; uiIdx++)
			{
				uint uiI = (uiIdx + uiFirst) % uiBuffers;
				ts.Add((uint) a_timestamp[uiI]);
				ys[(int)uiIdx] = a_values[uiI];
			}

			tr.tmsStatus.dtTriggerStartDate = dtStartDate;
			tr.tmsStatus.ulTriggerTimeStamp = ulStartTime;
			// Any nonzero trigger timestamp or a trigger date outside 1970 means the PLC has
			// triggered; the values written by ResetTrigger leave the state at TRG_READY.
			if (ulStartTime != 0 || dtStartDate.Year != 1970)
			{
				// Here the trigger state is fetched from the PLC
				tr.tmsStatus.tsTriggerState = TriggerState.TRG_HARDWARE;	// was Triggered
			}
			else
			{
				tr.tmsStatus.tsTriggerState = TriggerState.TRG_READY;
			}
			return true;
		}

		public override bool WatchesRegistered
		{
			get { return m_ms.Count > 0; }
		}
		
		#region Extensions
		/// <summary>
		/// Holds the five watches of one trace variable: write counter, trigger timestamp, trigger
		/// date, and the value and timestamp arrays of its ring buffer.
		/// </summary>
		public class MonitoringStruct
		{
			public IOnlineVarRef varRefCounter;
			public IOnlineVarRef varRefStartTime;
			public IOnlineVarRef varRefStartDate;
			public IOnlineVarRef varRefValuesArray;
			public IOnlineVarRef varRefTimeStampArray;
		}
		#endregion //Extensions
	}

	/// <summary>
	/// Adapter that forwards every IDataSource call to a TraceManager, which owns the online packet
	/// and its buffers.
	/// </summary>
	public class DataSourceTraceManager : IDataSource
	{
		TraceManager m_tm;
		
		public DataSourceTraceManager(TraceManager tm)
		{
			Debug.Assert(tm != null);
			m_tm = tm;
		}
		
		#region IDataSource Members

		public void Dispose()
		{
		}

		public void RegisterWatches(ITraceRecord tr)
		{
			// nop
		}

		public void UnRegisterWatches()
		{
			// nop
		}
		
		public void ResetTrigger(ITraceRecord tr)
		{
			m_tm.ResetTrigger();
		}
		
		/// <summary>
		/// Reading the packet from the TraceManager fills the per-variable buffers that
		/// ReadVariableData then returns.
		/// </summary>
		public ReadResult PrepareReadData(ITraceRecord tr, out string stErrorMsg)
		{
			return m_tm.ReadPacket(out stErrorMsg);
		}

		/// <summary>
		/// Returns the variable's own buffers rather than copies, so the removal below changes the
		/// stored data as well.
		/// </summary>
		public bool ReadVariableData(ITraceRecord tr, ITraceVariable tv, out IList<ulong> ts, out IList<object> ys)
		{
			ITraceVariable3 tv3 = (ITraceVariable3)tv;
			ts = tv3.TimeStampBuffer;
			ys = tv3.ValueBuffer;

			// Workaround for old task system programs with bug in reading trigger start:
			// The first timestamp is sometimes written with an error, remove it so the next readings work
			// Solution was: Use DataSourceIECCode above
			if (ts.Count > 1 && ts[0] > ts[1])
			{
				// Both buffers lose their first entry together so timestamps and values stay
				// paired by index; the value buffer must be a List<object> for the cast.
				tv3.TimeStampBuffer.RemoveAt(0);
				((List<object>)tv3.ValueBuffer).RemoveAt(0);
			}
			return true;
		}
		
		public bool WatchesRegistered
		{
			// Always true, so the watch check that the other implementation has in PrepareReadData
			// has no counterpart here.
			get { return true; }
		}

		/// <summary>
		/// An online packet already present is overwritten only if the user answers Yes, which is
		/// also the prompt's default answer.
		/// </summary>
		public bool Download()
		{
			if (m_tm.IsPacketOnline())
			{
				string stQuestion = Strings.OverwriteExistingOnlineTrace;
				IMessageService ms = PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService;
				PromptResult pr = ms.Prompt(stQuestion, PromptChoice.YesNo, PromptResult.Yes);
				if (pr != PromptResult.Yes)
					return false;
			}
			return m_tm.DownloadTrace();
		}
		
		public bool Login(ITraceRecord trCur)
		{
			return m_tm.UpdateHandles(trCur);
		}
		
		public void Logout()
		{
			m_tm.Logout();
		}

		public bool IsLoggedIn()
		{
			return m_tm.IsLoggedIn();
		}

		/// <summary>
		/// Compares the record uploaded from the online packet with the current one; with no online
		/// packet or no uploaded record it reports not up to date.
		/// </summary>
		public bool IsUpToDate(ITraceRecord trCur)
		{
			if (m_tm.IsPacketOnline())
			{
				ITraceRecord3 tr = (ITraceRecord3)m_tm.UploadRecord();
				return (tr != null && TraceRec.IsUpToDate((ITraceRecord3)trCur, tr));
			}
			return false;
		}

		public bool Start()
		{
			return m_tm.StartPacket();
		}
		
		public bool Stop()
		{
			return m_tm.StopPacket();
		}
			
		public bool IsRunning()
		{
			return m_tm.IsRunning();
		}
		#endregion //IDataSource Members
	}
}
