/*
 * Wraps a trace record and its settings as TraceRec, which keeps one TraceSignal per record
 * variable. Each TraceSignal pairs its variable with its own sample buffer, plot data source and
 * Y-axis view state. Plot code reads axis, diagram and per-signal plot configurations from these
 * objects. Most properties read and write straight through to the wrapped record or variable
 * objects, casting them to whichever interface holds each field. Building a TraceRec from a
 * changed record can carry over samples from older signals matched by guid, trimmed to the new
 * buffer size and converted between millisecond and microsecond time stamps. The Record getter
 * writes the signal order back into the record's variable list before returning it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Controls;
using TCHAR = System.Char;
using UINT32 = System.UInt32;

namespace PELTELOR.ElreVia.Trace
{
    //--- TraceSignal ---

    public class TraceSignal
    {
        /// <summary>
        /// Stored as ITraceVariable3. The properties below cast it to older interfaces to reach
        /// single fields, so the object must implement all of them or those casts throw
        /// InvalidCastException.
        /// </summary>
        ITraceVariable3 m_tv;
        TraceBuffer m_tb;
        /// <summary>
        /// Built over m_tb and passed into each PlotConfig. ResizeBuffer and ClearBuffer call
        /// BufferSizeChanged on it after changing m_tb, keeping the two in step.
        /// </summary>
        PlotDataSource m_ds;
        /// <summary>
        /// Current Y-axis view state of this signal, kept apart from the variable's stored
        /// YAxisSettings. ResetViewSettings copies the stored settings back into it.
        /// </summary>
        AxisViewSettings m_viewSettings;

        // bUniqueBuffer=true  ==> member buffer ist a new one (same capacity and time resolution as buffer of source signal 
        //                         is guaranteed, but the latest samples are not copied)
        // bUniqueBuffer=false ==> buffer is copied by reference.
        public TraceSignal(ITraceVariable tv, UINT32 uiBufferSize, bool bMicroSeconds)
        {
            // The cast throws InvalidCastException if tv does not implement ITraceVariable3. The
            // new buffer starts empty; TraceRec's constructor fills it from a matching older
            // signal when there is one.
            m_tv = (ITraceVariable3)tv;
            m_tb = new TraceBuffer(uiBufferSize, bMicroSeconds);
            m_ds = new PlotDataSource(m_tb);
            m_viewSettings = CnfH.CreateViewSettings(m_tv.YAxisSettings);
        }

        /// <summary>
        /// Copies a signal. The variable is cloned through ICloneable and the view settings are
        /// copied; the buffer is either shared or newly allocated, depending on bUniqueBuffer.
        /// </summary>
        public TraceSignal(TraceSignal ts, bool bUniqueBuffer)
        {
            m_tv = (ITraceVariable3)((ICloneable)ts.m_tv).Clone();
            if (bUniqueBuffer)
            {
                m_tb = new TraceBuffer((UINT32)(ts.Buffer.Capacity), ts.MicroSeconds);
                m_ds = new PlotDataSource(m_tb);
            }
            else
            {
                // Buffer and data source are shared by reference, so clearing or resizing through
                // either signal changes both.
                m_tb = ts.m_tb;
                m_ds = ts.m_ds;
            }
            m_viewSettings = new AxisViewSettings(ts.m_viewSettings);
        }

        public ITraceVariable3 Variable
        {
            get { return m_tv; }
        }

        public TraceBuffer Buffer
        {
            get { return m_tb; }
        }

        /// <summary>
        /// Built anew on each read from three inputs: the variable's stored Y-axis settings, the
        /// current view state and the buffer's time resolution.
        /// </summary>
        public PlotAxisConfig YAxisConfig
        {
            get
            {
                return CnfH.CnvtAxisSettings(
                    m_tv.YAxisSettings,
                    PlotAxisConfig.EType.TIME,
                    m_viewSettings, m_tb.MicroSeconds);
            }
        }

        public AxisViewSettings ViewSettings 
        {
            get { return m_viewSettings; }
        }

        /// <summary>
        /// Overwrites the current view state with the variable's stored Y-axis settings.
        /// </summary>
        public void ResetViewSettings()
        {
            CnfH.CopyViewSettings(m_viewSettings, m_tv.YAxisSettings);
        }

        /// <summary>
        /// A new PlotConfig is created on every read. Both line type and point type come from
        /// nGraphType, and the pen is always solid in the graph color. The max and min warning
        /// limits take their on/off flag, area and color from the variable, and the signal itself
        /// is passed as the last argument.
        /// </summary>
        public PlotConfig PlotConfig
        {
            get {
                PlotConfig.ELineType lt = TH.CvtToLineType(Variable.nGraphType);
                PlotConfig.EPointType pt = TH.CvtToPointType(Variable.nGraphType);
                // Color.FromArgb(int) reads the int as packed ARGB, so a zero alpha byte gives a
                // fully transparent line.
                Color crColor = Color.FromArgb(Variable.nGraphColor);
                
                return new PlotConfig(
                    m_ds,
                    new PenConfig(crColor, EDashing.Solid),
                    lt,
                    pt,
                    new WarningLimit(
                        Variable.bActivateMaxWarning,
                        Variable.fMaxWarningArea,
                        Color.FromArgb(Variable.nMaxColor)
                    ),
                    new WarningLimit(
                        Variable.bActivateMinWarning,
                        Variable.fMinWarningArea,
                        Color.FromArgb(Variable.nMinColor)
                    ),
                    this
                );
            }
        }

        /// <summary>
        /// Does nothing when the capacity already matches, so a repeated call with the same size
        /// neither resizes nor notifies the data source.
        /// </summary>
        public void ResizeBuffer(UINT32 uiBufferSizeNew)
        {
            if (uiBufferSizeNew != m_tb.Capacity)
            {
                m_tb.Resize(uiBufferSizeNew);
                m_ds.BufferSizeChanged(); 
            }
        }

        public void SetTimeResolution(bool bMicros)
        {
            m_tb.SetTimeResolution(bMicros);
            // data source ist not informed ==> buffer has to be clered explicitly
        }

        public void ClearBuffer()
        {
            // The data source is notified after clearing, just as after a resize.
            m_tb.Clear();
            m_ds.BufferSizeChanged();
        }

        public bool MicroSeconds
        {
            get { return m_tb.MicroSeconds; }
        }

        /// <summary>
        /// Reads and writes go straight to the wrapped variable object. A change made here is
        /// therefore seen by anything sharing that object, and appears in the record returned by
        /// TraceRec.Record.
        /// </summary>
        public string VariableName
        {
            get { return ((ITraceMgrVariable)m_tv).stVariableName; }
            set { ((ITraceMgrVariable)m_tv).stVariableName = value; }
        }

        public int nGraphColor
        {
            get { return ((ITraceMgrVariable)m_tv).nGraphColor; }
            set { ((ITraceMgrVariable)m_tv).nGraphColor = value; }
        }

        public int nGraphType
        {
            get { return ((ITraceMgrVariable)m_tv).nGraphType; }
            set { ((ITraceMgrVariable)m_tv).nGraphType = value; }
        }

        public void SetOutOfRange(bool bOutOfRange)
        {
            m_ds.OutOfRange = bOutOfRange;
        }

        public void SetMonitoringBad(bool bMonitoringBad)
        {
            m_ds.MonitoringBad = bMonitoringBad;
        }

        /// <summary>
        /// A signal whose nGraphType is 0 reads as hidden whatever bVisible holds. The setter
        /// stores the flag as given, so making a type-0 signal visible has no effect on this getter
        /// until its type changes.
        /// </summary>
        public bool Visible
        {
            get { return nGraphType == 0 ? false : ((ITraceMgrVariable2)m_tv).bVisible; }
            set { ((ITraceMgrVariable2)m_tv).bVisible = value; }
        }
        
        public float fMaxWarningArea
        {
            get { return ((ITraceMgrVariable)m_tv).fMaxWarningArea; }
            set { ((ITraceMgrVariable)m_tv).fMaxWarningArea = value; }
        }

        public bool bActivateMaxWarning
        {
            get { return ((ITraceMgrVariable)m_tv).bActivateMaxWarning; }
            set { ((ITraceMgrVariable)m_tv).bActivateMaxWarning = value; }
        }

        public int nMaxColor
        {
            get { return ((ITraceMgrVariable)m_tv).nMaxColor; }
            set { ((ITraceMgrVariable)m_tv).nMaxColor = value; }
        }

        public float fMinWarningArea
        {
            get { return ((ITraceMgrVariable)m_tv).fMinWarningArea; }
            set { ((ITraceMgrVariable)m_tv).fMinWarningArea = value; }
        }

        public bool bActivateMinWarning
        {
            get { return ((ITraceMgrVariable)m_tv).bActivateMinWarning; }
            set { ((ITraceMgrVariable)m_tv).bActivateMinWarning = value; }
        }

        public int nMinColor
        {
            get { return ((ITraceMgrVariable)m_tv).nMinColor; }
            set { ((ITraceMgrVariable)m_tv).nMinColor = value; }
        }

        /// <summary>
        /// TraceRec's constructor matches new variables to old signals by this value when carrying
        /// samples over.
        /// </summary>
        public Guid guid
        {
            get { return ((ITraceVariable)m_tv).guid; }
            set { ((ITraceVariable)m_tv).guid = value; }
        }
    }

    // --- TraceRec ---

    public class TraceRec
    {
        /// <summary>
        /// Wrapped record. Its VariableList is overwritten from m_signals every time Record is
        /// read.
        /// </summary>
        ITraceRecord5 m_tr;
        ITraceSettings2 m_ts;
        /// <summary>
        /// One signal per record variable, in the order the constructor found them; the Record
        /// getter copies this order back into the record.
        /// </summary>
        List<TraceSignal> m_signals;
        /// <summary>
        /// View state for the time axis and for the shared Y axis. Both are created from Appearance
        /// and reset back to it by ResetViewSettings.
        /// </summary>
        AxisViewSettings m_axisViewTime;
        AxisViewSettings m_axisViewYCommon;

        /// <summary>
        /// Starts without old signals. The record's own time resolution is passed as the old one,
        /// so AdaptSample would leave any carried sample unchanged.
        /// </summary>
        public TraceRec(ITraceRecord5 tr, ITraceSettings2 ts)
            : this(tr,ts, 
                   Fun.Tuple<TraceSignal>(), 
                   tr.bMicroSeconds)
        {
        }

        public TraceRec(ITraceRecord5 tr, ITraceSettings2 ts, IList<TraceSignal> oldSignals, bool bOldMicroSeconds)
        {
            // m_tr must be set before the loop, because MicroSeconds and Appearance, used below,
            // read from it.
            m_tr = tr;
            m_ts = ts;

            m_signals = new List<TraceSignal>(tr.VariableList.Count);

            foreach (ITraceVariable tv in tr.VariableList)
            {
                // Old signals are matched by guid, not by name or position, so a variable that was
                // renamed or moved still keeps its samples.
                TraceSignal oldSignal = Fun.Find<TraceSignal>(x => x.guid == tv.guid, oldSignals);
                // Every signal gets a fresh buffer of uiBufferPerVariable samples in the record's
                // current time resolution, even when an old signal matched.
                TraceSignal ns = new TraceSignal(tv, ts.uiBufferPerVariable, MicroSeconds);
                if( oldSignal != null )
                {
                    // iDrop is how many old samples exceed the new buffer size. For example, 1500
                    // old samples with 1000 per variable gives 500, while 800 old samples gives 0.
                    // DropN gets this count so that what reaches AddRange fits the new buffer.
                    int iDrop = Math.Max(0, oldSignal.Buffer.SampleCount - (int)(ts.uiBufferPerVariable));
                    TraceBuffer bufNew = ns.Buffer;
                    // Each carried sample is converted from the old time resolution to
                    // tr.bMicroSeconds before it is added.
                    bufNew.AddRange(Fun.Map<TraceSample,TraceSample>(
                        tsample => AdaptSample(tsample, bOldMicroSeconds, tr.bMicroSeconds),
                        Fun.DropN(iDrop, oldSignal.Buffer.Samples) 
                    ));
                }

                m_signals.Add(ns);
            }
            // Time-axis and common Y-axis view state start from the record's stored appearance
            // settings.
            m_axisViewTime = CnfH.CreateViewSettings(Appearance.TimeAxis);
            m_axisViewYCommon = CnfH.CreateViewSettings(Appearance.YAxisCommon);
        }

        /// <summary>
        /// changes sample time stamps from bOldMicroSeconds to bNewMicroSeconds, 
        /// if bOldMicroSeconds=bNewMicroSeconds the sample is returned without change.
        /// </summary>
        public static TraceSample AdaptSample(TraceSample tsample, bool bOldMicroSeconds, bool bNewMicroSeconds)
        {
            // For microseconds to milliseconds, 500 is added before dividing by 1000, which rounds
            // to nearest when TimeStamp is an integer type: 1499 gives 1 and 1500 gives 2. For
            // milliseconds to microseconds the stamp is multiplied, so 3 becomes 3000. The value
            // is kept, and a new sample is made only when the resolution changes.
            if( bOldMicroSeconds && !bNewMicroSeconds )
            {
                return new TraceSample( (tsample.TimeStamp+500) / 1000, tsample.Value );
            }
            else if( !bOldMicroSeconds && bNewMicroSeconds )
            {
                return new TraceSample( tsample.TimeStamp * 1000, tsample.Value );
            }
            else
            {
                return tsample;
            }
        }

        /// <summary>
        /// Record and settings are deep-copied through ICloneable and each variable is cloned. The
        /// copied signals still share buffers and data sources with the source TraceRec, so sample
        /// data is not duplicated.
        /// </summary>
        public TraceRec(TraceRec tr)
        {
            m_tr = (ITraceRecord5)((ICloneable)tr.m_tr).Clone();
            m_ts = (ITraceSettings2)((ICloneable)tr.m_ts).Clone();
            m_signals = new List<TraceSignal>(tr.m_signals.Count);
            foreach (TraceSignal ts in tr.m_signals)
            {
                m_signals.Add(new TraceSignal(ts, false));
            }
            m_axisViewTime = new AxisViewSettings(tr.m_axisViewTime);
            m_axisViewYCommon = new AxisViewSettings(tr.m_axisViewYCommon);
        }

        public ITraceSettings2 Settings
        {
            get { return m_ts; }
        }

        /// <summary>
        /// The setter replaces the list without touching the record; the new order and membership
        /// reach the record on the next read of Record.
        /// </summary>
        public List<TraceSignal> Signals 
        {
            get { return m_signals; }
            set { m_signals= value; }
        }

        /// <summary>
        /// Reading this property has a side effect: the record's VariableList is cleared and
        /// refilled from Signals. Signals added, removed or reordered in the list thus become the
        /// record's variables.
        /// </summary>
        public ITraceRecord5 Record
        {
            get { 
                m_tr.VariableList.Clear();
                foreach (TraceSignal ts in m_signals)
                {
                    m_tr.VariableList.Add(ts.Variable);
                }
                return m_tr; 
            }
        }

        public IAppearanceSettings Appearance
        {
            get { return m_tr.Appearance; }
            set { m_tr.Appearance = value; }
        }

        public PlotAxisConfig TAxisConfig
        {
            // Built on each read from the stored time-axis settings, the current time view and the
            // record's time resolution.
            get { return CnfH.CnvtAxisSettings(Appearance.TimeAxis, PlotAxisConfig.EType.SAMPLES, m_axisViewTime, m_tr.bMicroSeconds); }
        }

        public PlotAxisConfig YAxisCommonConfig
        {
            get { return CnfH.CnvtAxisSettings(Appearance.YAxisCommon, PlotAxisConfig.EType.TIME, m_axisViewYCommon , m_tr.bMicroSeconds); }
        }

        public PlotDiagramConfig DiagramConfig
        {
            get { return new PlotDiagramConfig(Appearance.Diagram.BgColor,Appearance.Diagram.BgColorSel); }
        }

        public AxisViewSettings ViewSettingsTime 
        {
            get { return m_axisViewTime; }
        }

        public AxisViewSettings ViewSettingsYCommon
        {
            get { return m_axisViewYCommon; }
        }

        /// <summary>
        /// Restores the time view, the common Y view and every per-signal Y view from their stored
        /// settings.
        /// </summary>
        public void ResetViewSettings()
        {
            CnfH.CopyViewSettings(m_axisViewTime, Appearance.TimeAxis);
            CnfH.CopyViewSettings(m_axisViewYCommon, Appearance.YAxisCommon);
            foreach (TraceSignal ts in Signals)
            {
                ts.ResetViewSettings();
            }
        }

        public string TriggerVariable
        {
            get { return ((ITraceMgrPacket)m_tr).stTriggerVariable; }
            set { ((ITraceMgrPacket)m_tr).stTriggerVariable = value; }
        }

        public TriggerFlags TriggerFlags
        {
            get { return ((ITraceMgrPacket)m_tr).tfTriggerFlags; }
            set { ((ITraceMgrPacket)m_tr).tfTriggerFlags = value; }
        }

        public TriggerEdge TriggerEdge
        {
            get { return ((ITraceMgrPacket)m_tr).teTriggerEdge; }
            set { ((ITraceMgrPacket)m_tr).teTriggerEdge = value; }
        }

        public string TriggerLevel
        {
            get { return ((ITraceRecord)m_tr).stTriggerLevel; }
            set { ((ITraceRecord)m_tr).stTriggerLevel = value; }
        }

        public string TaskName
        {
            get { return ((ITraceMgrPacket)m_tr).stTaskName; }
            set { ((ITraceMgrPacket)m_tr).stTaskName = value; }
        }

        public UINT32 BufferEntries
        {
            get { return ((ITraceMgrPacket)m_tr).uiBufferEntries; }
            set { ((ITraceMgrPacket)m_tr).uiBufferEntries = value; }
        }

        public string Condition
        {
            get { return ((ITraceMgrPacket)m_tr).stCondition; }
            set { ((ITraceMgrPacket)m_tr).stCondition = value; }
        }

        public bool MicroSeconds
        {
            get { return ((ITraceRecord)m_tr).bMicroSeconds; }
            set { ((ITraceRecord)m_tr).bMicroSeconds = value; }
        }

        public bool Autostart
        {
            get { return ((ITraceRecord)m_tr).bAutostart; }
            set { ((ITraceRecord)m_tr).bAutostart = value; }
        }

        public string PacketName
        {
            get { return ((ITraceMgrPacket)m_tr).stPacketName; }
            set { ((ITraceMgrPacket)m_tr).stPacketName = value; }
        }

        public string RecordName
        {
            get { return ((ITraceRecord)m_tr).stRecordName; }
            set { ((ITraceRecord)m_tr).stRecordName = value; }
        }

        public int PacketHandle
        {
            get { return ((ITraceMgrPacket)m_tr).nPacketHandle; }
            set { ((ITraceMgrPacket)m_tr).nPacketHandle = value; }
        }

        public ITraceMgrStatus Status
        {
            get { return ((ITraceMgrPacket)m_tr).tmsStatus; }
        }

        /// <summary>
        /// Counts through TraceSignal.Visible, so signals whose nGraphType is 0 are never counted.
        /// </summary>
        public int VisibleVariablesCount
        {
            get
            {
                int iCount = 0;
                foreach (TraceSignal ts in Signals)
                {
                    if (ts.Visible) iCount++;
                }
                return iCount;
            }
        }

        /// <summary>
        /// Compares task, condition, buffer entries, uiEveryNCycles, time resolution, autostart and
        /// variable count. Variable names are then compared position by position, so a reordered
        /// list counts as changed even when it holds the same names.
        /// </summary>
        public static bool IsUpToDate(ITraceRecord3 trOld, ITraceRecord3 trNew)
        {
            // Debug.Assert runs only in debug builds. In release, a null argument fails with
            // NullReferenceException at the first field access.
            Debug.Assert(trOld != null && trNew != null);
            if (trNew.stTaskName != trOld.stTaskName ||
                trNew.stCondition != trOld.stCondition ||
                trNew.uiBufferEntries != trOld.uiBufferEntries ||
                trNew.uiEveryNCycles != trOld.uiEveryNCycles ||
                trNew.bMicroSeconds != trOld.bMicroSeconds ||
                trNew.bAutostart != trOld.bAutostart ||
                trNew.VariableList.Count != trOld.VariableList.Count) return false;

            for (int i = 0; i < trOld.VariableList.Count; i++)
            {
                ITraceVariable tvN = trNew.VariableList[i];
                ITraceVariable tvO = trOld.VariableList[i];
                if (tvN.stVariableName != tvO.stVariableName) return false;
            }

            // Trigger fields are compared only when either record has ENABLED set. For example,
            // two records with triggering off but different trigger variables still count as up to
            // date.
            if ((trNew.tfTriggerFlags & TriggerFlags.ENABLED) != 0 || (trOld.tfTriggerFlags & TriggerFlags.ENABLED) != 0)
            {
                if (trNew.tfTriggerFlags != trOld.tfTriggerFlags ||
                    trNew.stTriggerVariable != trOld.stTriggerVariable ||
                    trNew.teTriggerEdge != trOld.teTriggerEdge ||
                    trNew.TriggerLevel != trOld.TriggerLevel ||
                    trNew.uiPostTriggerSamples != trOld.uiPostTriggerSamples)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the time view, the common Y view and each signal's Y view all match their
        /// stored settings.
        /// </summary>
        public bool ViewSettingsEqualToConfig()
        {
            return CnfH.ViewSettingsEqualToConfig(ViewSettingsTime, Appearance.TimeAxis) &&
                   CnfH.ViewSettingsEqualToConfig(ViewSettingsYCommon, Appearance.YAxisCommon) &&
                   Fun.ForAll<TraceSignal>(Signals, ts => CnfH.ViewSettingsEqualToConfig(ts.ViewSettings, ts.Variable.YAxisSettings));
        }

        /// <summary>
        /// Each buffer is resized to the current uiBufferPerVariable, skipped for a signal whose
        /// capacity already matches, and then given the new time resolution.
        /// </summary>
        public void ResizeTraceBuffers(bool bMicros)
        {
            foreach (TraceSignal ts in Signals)
            {
                ts.ResizeBuffer(Settings.uiBufferPerVariable);
                ts.SetTimeResolution(bMicros);
            }
        }

        public void ClearTraceBuffers()
        {
            foreach (TraceSignal ts in Signals)
            {
                ts.ClearBuffer();
            }   
        }
        
        /// <summary>
        /// Starts from Interval.Identity and unions in each signal buffer's range for iNumSamples.
        /// With no signals, the result is Interval.Identity itself.
        /// </summary>
        public Interval GetTimeRange(int iNumSamples)
        {
            Debug.Assert(iNumSamples>=-1);
            return Fun.Foldl<TraceSignal, Interval>(Signals, (iv, ts) => Interval.Union(iv, ts.Buffer.GetTimeRange(iNumSamples)), Interval.Identity());
        }

        /// <summary>
        /// Passes -1, the lowest value the assertion in the overload allows.
        /// </summary>
        public Interval GetTimeRange()
        {
            return GetTimeRange(-1);
        }
    }
}
