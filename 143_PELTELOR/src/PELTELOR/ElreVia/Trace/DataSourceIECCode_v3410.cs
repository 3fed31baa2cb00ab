/*
 * Reads trace samples that a controller task keeps in an IEC-side ring buffer. It does this
 * through online watches on the buffer's sample counter, timestamp array, trigger time and trigger
 * date, plus one values array per trace variable. RegisterWatches builds every watch path from the
 * application name, the trace object name and the task name, and it must run before any read. Each
 * read cycle calls DoPrepareReadData once, which checks the watches, finds the valid range and
 * caches the timestamps, then ReadVariableData per variable, which reuses that range and those
 * timestamps. ResetTrigger writes initial trigger values through temporary watches.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Reads the trace data from the IEC instruments inside the CmpIecTask by watches.
    /// </summary>
    public class DataSourceIECCode_v3410 : DataSourceIECCodeBase
    {
        public DataSourceIECCode_v3410(Fun1<bool, ITraceObject7> getTraceObj) : base(getTraceObj) { }

        /// <summary>
        /// When watches are removed in the finalizer, an error occurs
        /// "Nonrunning, nonterminating thread ..."
        /// </summary>
        public override void Dispose()
        {
            // Release skips null fields, so calling Dispose after UnRegisterWatches, or twice,
            // does nothing further.
            UnRegisterWatches();
        }

        /// <summary>
        /// Registers watches on inside of CMPIecTask.
        /// </summary>
        public override void RegisterWatches(ITraceRecord tr)
        {
            if (WatchesRegistered)
            {
                // Drops earlier watches first; otherwise the old ones would stay alive and
                // m_vars.Add below would throw on guids already present.
                UnRegisterWatches();
            }

            var mgrLanguageModel = SystemInstances.LanguageModelMgr;
            var to = TraceObject;
            var stTraceName = ((IObject)to).MetaObject.Name;
            var pcc = mgrLanguageModel.GetPrecompileContext(to.ApplicationGuid);
            var stApp = mgrLanguageModel.GetApplicationNameByGuid(pcc.ApplicationGuid);
            // Root path of the task's buffer, e.g. application App, trace Trace1 and task MainTask
            // give App.Trace1_MainTask, so the counter watch becomes
            // App.Trace1_MainTask.m_state.nSample.
            var stMuxMgrPath = stApp + "." + stTraceName + "_" + tr.stTaskName;
            var stState = stMuxMgrPath + "." + "m_state";
            var stTimestamps = stMuxMgrPath + "." + "TIMESTAMPS";
            m_ovrCounter = OH.CreateWatch(stState + "." + "nSample");
            m_ovrCounter.ResumeMonitoring();
            m_ovrStartTime = OH.CreateWatch(stMuxMgrPath + "." + "TRIGGERTIMESTAMP");
            m_ovrStartTime.ResumeMonitoring();
            m_ovrStartDate = OH.CreateWatch(stMuxMgrPath + "." + "TRIGGERDATE");
            m_ovrStartDate.ResumeMonitoring();
            m_ovrTimeStampArray = OH.CreateWatch(stTimestamps);
            m_ovrTimeStampArray.ResumeMonitoring();
            for (int i = 0 ; i < tr.VariableList.Count ; ++i)
            {
                var tv = tr.VariableList[i];
                // one watch per variable inside of the implicit mux
                var stVarName = OH.UniqueIECIdentifier(tv.stVariableName, tr.uiBufferEntries, i);
                // Name, buffer size and list index are combined, so variable 2 named PLC_PRG.x[1]
                // in a 1000-entry buffer reads App.Trace1_MainTask.VALUES_PLC_PRG_x_1_1000_2.
                var stVar = stMuxMgrPath + "." + "VALUES_" + stVarName;
                var ovr = OH.CreateWatch(stVar);
                ovr.ResumeMonitoring();
                // Keyed by the variable's guid, which ReadVariableData uses to find the watch; a
                // guid appearing twice in VariableList makes Add throw and leaves the earlier
                // watches registered.
                m_vars.Add(tv.guid, ovr);
            }
        }

        /// <summary>
        /// Unregisters watches inside of CMPIecTask.
        /// </summary>
        public override void UnRegisterWatches()
        {
            Release(ref m_ovrCounter);
            Release(ref m_ovrStartTime);
            Release(ref m_ovrStartDate);
            Release(ref m_ovrTimeStampArray);
            // release variable watches
            foreach (var ovr in m_vars.Values)
            {
                ovr.Release();
            }
            // Clearing the dictionary, together with the fields nulled above, makes
            // WatchesRegistered report false.
            m_vars.Clear();
        }

        /// <summary>
        /// Sets m_bTriggerFired to false, so the trace will be reset.
        /// </summary>
        /// <param name="tr">the trace record</param>
        public override void ResetTrigger(ITraceRecord tr)
        {
            var ola = GetTraceApplication();
            // Without a logged-in application nothing can be written, so the reset returns without
            // doing anything.
            if (ola == null || !ola.IsLoggedIn)
            {
                return;
            }
            var mgrLanguageModel = SystemInstances.LanguageModelMgr;
            var pcc = mgrLanguageModel.GetPrecompileContext(ola.ApplicationGuid);
            var stApp = mgrLanguageModel.GetApplicationNameByGuid(pcc.ApplicationGuid);
            var stTraceName = ((IObject)TraceObject).MetaObject.Name;
            var stMuxMgrPath = stApp + "." + stTraceName + "_" + tr.stTaskName;
            var ovrs = new List<IOnlineVarRef>();
            try
            {
                // These values match the not-fired test in DoPrepareReadData: a zero trigger
                // timestamp and a date in 1970 read back as TriggerState.running.
                ovrs.Add(PrepareValue(stMuxMgrPath + "." + "m_state.iState", 0));
                ovrs.Add(PrepareValue(stMuxMgrPath + "." + "m_bTriggerFired", false));
                ovrs.Add(PrepareValue(stMuxMgrPath + "." + "TRIGGERDATE", new DateTime(1970, 1, 1)));
                ovrs.Add(PrepareValue(stMuxMgrPath + "." + "TRIGGERTIMESTAMP", 0));
                ola.WriteVariables(ovrs.ToArray());
            }
            finally
            {
                // Runs even when creating a watch or the write throws, so every temporary watch
                // created so far is released.
                foreach (var ovr in ovrs)
                {
                    ovr.Release();
                }
            }
        }

        /// <summary>
        /// The watch only carries a value for WriteVariables; the caller owns it and must release
        /// it.
        /// </summary>
        private static IOnlineVarRef PrepareValue(string stVarName, object v)
        {
            var ovr = OH.CreateWatch(stVarName);
            ovr.PreparedValue = v;
            return ovr;
        }

        public override ReadResult DoPrepareReadData(ITraceRecord tr, out string stErrorMsg)
        {
            stErrorMsg = "";

            // get max size of the buffer
            var max = tr.uiBufferEntries;

            if (m_ts == null)
            {
                // Created once with room for a full buffer and cleared on later calls, so a ts
                // list handed out earlier by ReadVariableData is refilled in place.
                m_ts = new List<ulong>((int)max);
            }
            else
            {
                m_ts.Clear();
            }

            // Requires RegisterWatches to have run; with a null watch field the State access
            // throws NullReferenceException.
            if (m_ovrTimeStampArray.State != VarRefState.OK
                || m_ovrCounter.State != VarRefState.OK
                || m_ovrStartDate.State != VarRefState.OK
                || m_ovrStartTime.State != VarRefState.OK)
            {
                stErrorMsg = Strings.OnlErrWatchError;
                return ReadResult.TemporaryError;
            }

            // calculate range of valid samples in ring buffer
            object[] ats = (object[])m_ovrTimeStampArray.Value;
            // The boxed counter must be a short, the date a DateTime and the start time and
            // timestamp elements UInt32, since unboxing to any other type throws
            // InvalidCastException.
            uint current = (uint)(short)m_ovrCounter.Value;
            m_dtTimeOfTriggerStart = (DateTime)m_ovrStartDate.Value;
            m_ulTriggerTimeStamp = (UInt32)m_ovrStartTime.Value;
            // On failure m_ts stays empty and the caller gets TemporaryError with an empty error
            // message.
            if (!FindRBRange(ats, max, current, out m_uiFirst, out m_uiCount))
            {
                return ReadResult.TemporaryError;
            }

            // precalculate time stamps
            for (uint i = 0 ; i != m_uiCount ; i++)
            {
                // Indices wrap modulo the buffer size, e.g. max 10, first 7 and count 5 read
                // entries 7, 8, 9, 0 and 1.
                m_ts.Add((UInt32)ats[(i + m_uiFirst) % max]);
            }
            // Checked in debug builds only: after unwrapping, the oldest timestamp must be below
            // the newest.
            System.Diagnostics.Debug.Assert(0 == m_ts.Count || m_ts[0] < m_ts[m_ts.Count - 1]);

            // integrate trigger times :
            var stat = tr.tmsStatus;
            // The trigger date and timestamp are copied into the record's status on every
            // successful prepare, whether or not the trigger fired.
            stat.dtTriggerStartDate = m_dtTimeOfTriggerStart;
            stat.ulTriggerTimeStamp = (ulong)m_ulTriggerTimeStamp;
            // did Trigger fire once:
            if (m_ulTriggerTimeStamp != 0 || m_dtTimeOfTriggerStart.Year != 1970)
            {
                // Either value differing from the reset values written by ResetTrigger counts as
                // fired.
                stat.tsTriggerState = TriggerState.Triggered;
            }
            else
            {
                stat.tsTriggerState = TriggerState.running;
            }

            return ReadResult.OK;
        }


        public override bool ReadVariableData(ITraceRecord tr, ITraceVariable tv, out IList<ulong> ts, out IList<object> ys)
        {
            // get max size of the buffer
            var max = tr.uiBufferEntries;

            if (m_ys == null)
            {
                m_ys = new List<object>((int)max);
            }
            else
            {
                m_ys.Clear();
            }

            // Both outputs are the shared member lists, so ys is emptied by the next call; callers
            // must use the data before reading the next variable.
            ts = m_ts;
            ys = m_ys;

            // Throws KeyNotFoundException for a variable that RegisterWatches did not add.
            var ovr = m_vars[tv.guid];
            if (ovr.State != VarRefState.OK)
            {
                // Returns false with ys empty but ts still holding the prepared timestamps.
                return false;
            }
            object[] vs = (object[])ovr.Value;
            // Uses the range from the last successful DoPrepareReadData, so values line up index
            // by index with ts.
            for (uint i = 0 ; i != m_uiCount ; i++)
            {
                ys.Add(vs[(i + m_uiFirst) % max]);
            }
            return true;
        }

        /// <summary>
        /// Returns true if the data source tries to read data from the IEC instruments inside the CmpIecTask.
        /// </summary>
        public override bool WatchesRegistered
        {
            get
            {
                // Any single remaining watch counts, so a registration interrupted partway still
                // reports true and is released by the next RegisterWatches.
                return m_ovrCounter != null
                    || m_ovrStartTime != null
                    || m_ovrStartDate != null
                    || m_ovrTimeStampArray != null
                    || m_vars.Count > 0;
            }
        }

        private Dictionary<Guid, IOnlineVarRef> m_vars = new Dictionary<Guid, IOnlineVarRef>();
        private IOnlineVarRef m_ovrCounter = null;
        private IOnlineVarRef m_ovrStartTime = null;
        private IOnlineVarRef m_ovrStartDate = null;
        private IOnlineVarRef m_ovrTimeStampArray = null;

        private List<ulong> m_ts = null;
        private List<object> m_ys = null;
        private uint m_uiFirst = 0;
        private uint m_uiCount = 0;
        private DateTime m_dtTimeOfTriggerStart = DateTime.MinValue;
        private UInt32 m_ulTriggerTimeStamp = 0;


        /// <summary>
        /// Releases an IOnlineVarRef and sets it to null.
        /// </summary>
        /// <param name="ovr"></param>
        private static void Release(ref IOnlineVarRef ovr)
        {
            if (ovr != null)
            {
                ovr.Release();
                // Nulling through ref is what lets WatchesRegistered and a repeated release see
                // the field as gone.
                ovr = null;
            }
        }
    }
}
