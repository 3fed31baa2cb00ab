/*
 * Shows one trace object as an editor view, with a signal pane listing the traced signals and a
 * plotter drawing their sampled values, both fed from the TraceRec held in _trRecord.
 * CreateDataSource picks where samples come from: a TraceManager source when the device's target
 * settings enable one, otherwise one of two IEC code sources chosen by compiler version. A
 * WinForms timer polls that source in TimerElapsed/UpdateTrace and appends each package to the
 * signal buffers. Start, stop, upload and download go through ExecSync, which defers them to the
 * end of the next tick while polling runs. Configuration edits work on a cloned TraceRec that
 * ApplyConfigChanges and ModifyObject write back into the object, and samples can be saved or
 * loaded as XML, text or CSV.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Most drawing and cursor work is delegated to m_plotter and signal list work to m_signalPane;
	/// Equals and GetHashCode identify an editor only by project handle and object guid.
	/// </summary>
	[TypeGuid("{B6C980B6-2EB4-4cc7-9119-90286CB15942}")]
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("core.TraceEditor.Editor.chm::/core_traceeditor_editor_home.htm")]
	public class TraceEditor : UserControl, ITraceEditor, IEditor, IEditorView, IView, PELTELOR.ElreVia.Core.Printing.IPrintableEx
	{
        #region Member variables

        /// <summary>
        /// UpdateTrace tolerates this many TemporaryError results in a row: counts 0, 1 and 2 are
        /// raised to 1, 2 and 3 silently, and the fourth error in a row, found with the count at 3,
        /// is reported and stops polling.
        /// </summary>
        const int MAX_TEMP_ERRORS = 3;

		/// <summary>
		/// Type guids handed to ConfH.CreateInst to get the XML archive writer and reader that move
		/// the trace object into and out of the "TraceConfiguration" element.
		/// </summary>
		static readonly Guid GUID_XMLARCHIVEWRITER = new Guid("{FAF50513-65D5-400a-9C60-0F93D2FE68A2}");
		static readonly Guid GUID_XMLARCHIVEREADER = new Guid("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}");

		/// <summary>
		/// Set only by SetObject; together with m_nProj it is the key of every object manager
		/// lookup in this class.
		/// </summary>
		Guid                        m_gdObj;
		int                         m_nProj;
		/// <summary>
		/// Created in UpdateDeviceInfo only when the device's target settings turn the trace
		/// manager on; null selects the application trace path in most online handlers.
		/// </summary>
		TraceManager                _tmManager;
		/// <summary>
		/// Cache of the trace meta-object, either the read copy or the to-modify copy; Save and
		/// Reload set it to null so the next access fetches a fresh one.
		/// </summary>
		IMetaObject                 m_metaObject;
		/// <summary>
		/// Working record behind Record, GetRecord and TraceSettings; replaced by ReloadFromObject,
		/// SetRecord and ApplyConfigChanges, and it must be set before anything reads
		/// TraceSettings.
		/// </summary>
		TraceRec                    _trRecord;
		/// <summary>
		/// Polling timer; its Enabled flag doubles as PeriodicRefreshActive, which decides whether
		/// ExecSync defers work.
		/// </summary>
		System.Windows.Forms.Timer  m_tRefreshTimer;
		/// <summary>
		/// Repaints the value column of the signal pane while at least one cursor exists.
		/// </summary>
		System.Windows.Forms.Timer  m_tCursorTimer;
		IDataSource                 m_dataSource;
		/// <summary>
		/// Two action lists used in turn: QueueSyncAction appends to the list at m_iCurSyncIdx, and
		/// SwitchSyncLists hands that list to the timer and points new queuing at the other one.
		/// </summary>
		List<Proc0>[]               m_syncActions;
		int                         m_iCurSyncIdx;
		/// <summary>
		/// Guards keep the reset event handlers from being subscribed twice or removed when they
		/// were never added.
		/// </summary>
		bool                        m_bAfterApplicationResetRegistered;
		bool                        m_bBeforeApplicationResetRegistered;

		private System.ComponentModel.IContainer components;
		private Panel _panelRight;
		private Panel _panelAppearances;
		private Panel m_panelAddVar;
		private LinkLabel m_llAddVariable;
		private LinkLabel m_llConfiguration;
		private SignalPane m_signalPane;
		private Plotter m_plotter;
		private System.Windows.Forms.ContextMenuStrip _contextMenuSignalPane;
		private System.Windows.Forms.ToolStripMenuItem _tsmiAddVariable;
		private System.Windows.Forms.ToolStripMenuItem _tsmiDeleteVariable;
		private System.Windows.Forms.ToolStripMenuItem _tsmiConfiguration;
		private System.Windows.Forms.Splitter _splitter;
		private NoMouseWheelPanel _panel;
		private System.Windows.Forms.ToolStripMenuItem _tsmiShowHideVariable;
		private System.Windows.Forms.ToolStripSeparator _toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem _tsmiAppearance;
		private System.Windows.Forms.ToolStripSeparator _toolStripSeparator1;
        /// <summary>
        /// Count of consecutive TemporaryError results; every other read result sets it back to 0.
        /// </summary>
        private int m_iNumTempErrors;

        #endregion

        #region Constructors and disposal

        public TraceEditor()
		{
			// These timers are not added to components, so Dispose releases them explicitly.
			m_tRefreshTimer = new System.Windows.Forms.Timer();
			m_tCursorTimer = new System.Windows.Forms.Timer();

			InitializeComponent();

			// 500 ms is only a starting value; StartPeriodicRefresh and ConfigChanged replace the
			// refresh interval with TraceSettings.nRefreshDuration.
			m_tRefreshTimer.Interval = 500;
			m_tRefreshTimer.Tick += new EventHandler(TimerElapsed);

			m_tCursorTimer.Interval = 500;
			m_tCursorTimer.Tick += new EventHandler(CursorTimerElapsed);

            m_iNumTempErrors = 0;

			// The plotter gets delegates instead of the record itself, so it always reads whatever
			// _trRecord holds at the time, even after the record object has been swapped.
			m_plotter.Init(new Fun0<TraceRec>(GetRecord), new Fun1<bool, string>(GetTriggerText));
			m_plotter.MouseUp += new MouseEventHandler(Trace_MouseUp);
			m_plotter.FCursorsChanged += new EventHandlerFCursor(OnFCursorsChanged);

			m_signalPane.ViewControl.DoubleClick += OnSignalPaneDoubleClick;

			// Index 0 is the list that receives queued actions first.
			m_syncActions = new List<Proc0>[2];
			m_syncActions[0] = new List<Proc0>();
			m_syncActions[1] = new List<Proc0>();
			m_iCurSyncIdx = 0;

			m_bAfterApplicationResetRegistered = false;
			m_bBeforeApplicationResetRegistered = false;
		}

		private void OnSignalPaneDoubleClick(object sender, EventArgs e)
		{
			// A double click opens the configuration dialog with no preselected action.
			OpenConfiguration(EditAction.None);
		}

		public TraceManager Manager
		{
			get
			{
				return _tmManager;
			}
		}

		/// <summary>
		/// True only with a TraceManager and when the trace's direct parent is the nearest device
		/// ancestor; for Device &gt; Application &gt; Trace the parent is the application, so the
		/// result is false.
		/// </summary>
		public bool IsDeviceTrace()
		{
			if (Manager != null)
			{
				IObjectManager om = SystemInstances.ObjectMgr;
				IMetaObjectStub mos = om.GetMetaObjectStub(this.ProjectHandle, this.ObjectGuid);
				return mos.ParentObjectGuid == this.DeviceGuid;
			}
			else
				return false;
		}

		/// <summary>
		/// Position and length are ignored; the painter is always built for the whole editor.
		/// </summary>
		public PELTELOR.ElreVia.Core.Printing.IPrintPainterEx CreatePrintPainter(long nPosition, int nLength)
		{
			return new TracePrintPainter(this);
		}

		#endregion

		#region Plotter modes

		public Plotter.EMode InteractionMode
		{
			set
			{
				m_plotter.InteractionMode = value;
			}

			get
			{
				return m_plotter.InteractionMode;
			}
		}

		public string MousePositionString
		{
			get
			{
				return m_plotter.MousePositionString;
			}
		}

		public TraceSignal GetSelectedSignal()
		{
			return m_signalPane.GetSelectedSignal();
		}

		/// <summary>
		/// The plotter height is re-applied after switching because SetPlotterHeight depends on the
		/// plotter's MinimumHeight.
		/// </summary>
		public bool MultiChannel
		{
			get
			{
				return m_plotter.MultiChannel;
			}

			set
			{
				m_plotter.MultiChannel = value;
                SetPlotterHeight();
			}
		}

		public bool HasData()
		{
			return m_plotter.HasData();
		}

		#endregion

		#region Start, Stop

		/// <summary>
		/// Does nothing while polling already runs, so an interval change in the settings takes
		/// effect only on the next start or ConfigChanged.
		/// </summary>
		void StartPeriodicRefresh()
		{
			if (!this.PeriodicRefreshActive)
			{
				m_tRefreshTimer.Interval = TraceSettings.nRefreshDuration;
				m_tRefreshTimer.Enabled = true;
			}
		}

		void StopPeriodicRefresh()
		{
			if (this.PeriodicRefreshActive)
			{              
				m_tRefreshTimer.Enabled = false;
			}
		}

		public void Start()
		{
			ExecSync(new Proc0(this.DoStart));
		}
		
		/// <summary>
		/// Without a data source nothing starts; a source already running counts as success, and
		/// polling starts only after the source has started or was already running.
		/// </summary>
		void DoStart()
		{
			bool bOk = m_dataSource != null;

			if (m_dataSource != null && !m_dataSource.IsRunning())
				bOk = m_dataSource.Start();

			if (bOk && !PeriodicRefreshActive)
				StartPeriodicRefresh();
		}

		public void Stop()
		{
			ExecSync(new Proc0(this.DoStop));
		}

		/// <summary>
		/// Polling stops even when there is no source or it was not running.
		/// </summary>
		void DoStop()
		{
			if (m_dataSource != null && m_dataSource.IsRunning())
				m_dataSource.Stop();

			StopPeriodicRefresh();
		}

		public bool IsRunning()
		{
			return m_dataSource != null && m_dataSource.IsRunning();
		}

		bool PeriodicRefreshActive
		{
			get
			{
				return m_tRefreshTimer.Enabled;
			}
		}

		Control ViewControl
		{
			get
			{
				return m_plotter;
			}
		}

		#endregion

		#region Access to metaobject and trace object/record/settings

		/// <summary>
		/// Returns the cached meta-object, which may be the to-modify copy when one has been
		/// fetched.
		/// </summary>
		public IMetaObject MetaObject
		{
			get
			{
				return GetObjectToRead();
			}
		}

		public TraceRec Record
		{
			get
			{
				return _trRecord;
			}
		}

		public TraceRec GetRecord()
		{
			return _trRecord;
		}

		/// <summary>
		/// Every new record is pushed into the signal pane and the plotter through ConfigChanged.
		/// </summary>
		void SetRecord(TraceRec recNew)
		{
			_trRecord = recNew;
			ConfigChanged();
		}

		/// <summary>
		/// Reads through _trRecord, so it is only valid once a record has been loaded.
		/// </summary>
		public ITraceSettings TraceSettings
		{
			get
			{
				return _trRecord.Settings;
			}
		}

		/// <summary>
		/// Editors are equal when they edit the same object in the same project; GetHashCode
		/// combines the same two keys so hashing agrees with this.
		/// </summary>
		public override bool Equals(object obj)
		{
			TraceEditor te = obj as TraceEditor;
			if (te != null)
				return te.ProjectHandle == this.ProjectHandle && te.ObjectGuid == this.ObjectGuid;
			else
				return false;
		}

		public override int GetHashCode()
		{
			return this.ProjectHandle.GetHashCode() ^ this.ObjectGuid.GetHashCode();
		}

		#endregion

		#region TraceManager management

		/// <summary>
		/// Requires m_dataSource; status reset, watch registration and polling follow only a
		/// successful login, and a failed login changes nothing.
		/// </summary>
		void Login()
		{
			if (m_dataSource.Login(this.Record.Record))
			{
				ResetStatus();
				RegisterWatches();
				StartPeriodicRefresh();
			}
		}

		/// <summary>
		/// Always yields a new source for the current Manager, so it must run after Manager
		/// changes; the old source is disposed first.
		/// </summary>
		void UpdateDataSource()
		{
			if (m_dataSource != null)
				m_dataSource.Dispose();
			m_dataSource = CreateDataSource(this.Manager);
		}

		/// <summary>
		/// Polling stops before the source logs out so no tick reads from it meanwhile; afterwards
		/// m_dataSource is null and a new one must come from UpdateDataSource.
		/// </summary>
		void Logout()
		{
			StopPeriodicRefresh();
			UnRegisterWatches();

			if (m_dataSource != null)
			{
				m_dataSource.Logout();
				if (m_dataSource != null)
				{
					m_dataSource.Dispose();
					m_dataSource = null;
				}
			}
		}

		/// <summary>
		/// A device trace uses the packet name stored in the record; an application trace gets
		/// "&lt;application&gt;.&lt;trace&gt;", e.g. "App.Trace1", or "???" when the application
		/// object is not found.
		/// </summary>
		string GetPacketName()
		{
			if (IsDeviceTrace())
				return this.Record.PacketName;
			else
			{
				IObjectManager om = SystemInstances.ObjectMgr;
				IMetaObject moApp = om.GetObjectToRead(this.ProjectHandle, ParentApplicationGuid);
				if (moApp != null)
					return moApp.Object.MetaObject.Name + "." +
						this.GetObjectToRead().Name;
				else
					return "???";
			}
		}

		/// <summary>
		/// Same application name as GetPacketName followed by a dot, e.g. "App.".
		/// </summary>
		public string ApplicationPrefix
		{
			get
			{
				IObjectManager om = SystemInstances.ObjectMgr;
				IMetaObject moApp = om.GetObjectToRead(this.ProjectHandle, ParentApplicationGuid);
				return moApp.Object.MetaObject.Name + ".";
			}
		}

		/// <summary>
		/// Only applies to device traces with a manager; the uploaded record replaces the current
		/// one and polling starts so its status is shown.
		/// </summary>
		public void UploadToDeviceTrace(TraceRec tr)
		{
			if (Manager != null && IsDeviceTrace())
			{
				this.SetRecord(tr);
				StartPeriodicRefresh();
			}
		}
		#endregion

		#region Device/Application operations

		public void UploadTrace()
		{
			if (Manager == null)
				return;
			ExecSync(new Proc0(this.DoUploadTrace));
		}

		/// <summary>
		/// The record read from the device is written into the object first, then wrapped in a new
		/// TraceRec with the object's settings; UpdateGuids runs once the record name is set, and a
		/// new data source is built because the record it watches changed.
		/// </summary>
		void DoUploadTrace()
		{
			String stMsg;

			if (!Manager.IsPacketOnline())
			{
				stMsg = String.Format(Strings.NoTraceOnline, Manager.PacketName);
				SystemInstances.Engine.MessageService.Error(stMsg);
				return;
			}

			ITraceRecord trNewRecord = Manager.UploadRecord();
			if (trNewRecord == null)
				return;
			ITraceObject6 to = GetTraceObject(true);
			if (to == null)
				return;

			to.Record = trNewRecord;                                     // record ins Objekt stecken
			SetRecord(new TraceRec((ITraceRecord5)trNewRecord,
				(ITraceSettings2)((ITraceObject5)to).TraceSettings));   // record in TraceEditor verfügbar machen
			this.Record.Record.stRecordName = this.MetaObject.Name;     // prefix aus Name herstellen
			((ITraceObject4)to).UpdateGuids(to.MetaObject.Name, true);   // and finally: adjust "guid", "guidAdditional" fields

			UpdateDataSource();
			StartPeriodicRefresh();        // anzeigeloop wegen status aktualisieren
		}

		public void DownloadTrace()
		{
			ExecSync(new Proc0(this.DoDownloadTrace));
		}

		/// <summary>
		/// Each step runs only if the one before succeeded: buffer size check, new source,
		/// download, login, start. Buffers, view settings and status are cleared only after the
		/// start succeeds, and a failure part way leaves earlier steps as they are.
		/// </summary>
		void DoDownloadTrace()
		{
			if (!CheckRTSBufferSize())
				return;

			UpdateDataSource();
			if (m_dataSource.Download())
			{
				if (m_dataSource.Login(Record.Record))
				{
					if (m_dataSource.Start())
					{
						Record.ClearTraceBuffers();
						ResetViewSettings();
						ResetStatus();
						RegisterWatches();
						StartPeriodicRefresh();
					}
				}
			}
		}

		/// <summary>
		/// Check the trace buffer size configured in the RTS
		/// </summary>
		/// <returns>true if the buffer is big enough, false otherwise</returns>
		bool CheckRTSBufferSize()
		{
			// Earlier messages are cleared so a buffer size message disappears once the check
			// passes.
			Helper.ClearMessages();
			ITraceRecord5 tr5 = Record.Record;
			if (Record.Settings.bOverrideRTSBufferSize)
			{
				// The check is skipped and passes when no override is configured or when the task
				// cycle time cannot be found.
				ulong? oTaskCycleTimeMicros = ConfH.TaskCycleTimeMicros(this.MetaObject, Record.TaskName);
				if (oTaskCycleTimeMicros.HasValue)
				{
					// The refresh duration is in milliseconds and multiplied by 1000 to match the
					// microsecond cycle time, e.g. 500 gives 500000.
					uint nRequiredSize = ConfH.MinBufferSize(oTaskCycleTimeMicros.Value, tr5.uiEveryNCycles,
						(ulong)Record.Settings.nRefreshDuration * 1000);
					if (tr5.uiBufferEntries < nRequiredSize)
					{
						string stMsg = String.Format(Strings.TraceBufferTooSmall_1, nRequiredSize);
						Helper.AddMessage(this.MetaObject, stMsg, Helper.Pos(Record, InputPosition.RecordBufferSize), "");
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Puts the status back to empty and not started, with zero timestamps and no trigger
		/// history, so GetTriggerText returns "" until a new trigger is found.
		/// </summary>
		private void ResetStatus()
		{
			Record.Status.alTriggerTimeStampHistory = null;
			Record.Status.dtTriggerStartDate = DateTime.MinValue;
			Record.Status.psPacketState = PacketState.Empty;
			Record.Status.tsTriggerState = TriggerState.NotStarted;
			Record.Status.ulTraceStartTimeStamp = 0;
			Record.Status.ulTriggerTimeStamp = 0;
		}

		/// <summary>
		/// Does nothing without a data source; polling resumes only if it was running before, and
		/// StartPeriodicRefresh reads the interval from the settings again.
		/// </summary>
		public void ResetTrace()
		{
			if (m_dataSource != null)
			{
				// Im PrepareReadData darf der PeriodicRefresh nicht mehr aktiv sein (multi thread prob)
				bool bPeriodicRefresh = this.PeriodicRefreshActive;
				if (bPeriodicRefresh)
					StopPeriodicRefresh();

				m_dataSource.ResetTrigger(Record.Record);

				if (bPeriodicRefresh)
					StartPeriodicRefresh();
			}
		}
		#endregion

		#region Layout

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			SetPlotterHeight();
		}

        /// <summary>
        /// Called on resize, on channel mode change and after RefillFPlot; a panel client height of
        /// 300 with MinimumHeight 450 gives 450, while 600 with 450 gives 600.
        /// </summary>
        private void SetPlotterHeight()
        {
            // Die Größe des Plotters den Anforderungen anpassen, er soll immer 
            // vertikal gescrollt werden können.
            m_plotter.Height = Math.Max(
                _panel.ClientSize.Height,
                m_plotter.MinimumHeight);
        }

		#endregion

		#region UpdateWatches / UpdateTrace / Watches

		private void RegisterWatches()
		{
			// The assert works only in debug builds; release builds fail on the call itself when
			// no source exists.
			Debug.Assert(m_dataSource != null);
			m_dataSource.RegisterWatches(this.Record.Record);
		}

		private void UnRegisterWatches()
		{
			if (m_dataSource != null)
				m_dataSource.UnRegisterWatches();
		}

		/// <summary>
		/// After a reload, watches are registered again when the new source is still logged in;
		/// otherwise polling stops and watches are dropped. Reload always creates a source before
		/// calling this.
		/// </summary>
		private void UpdateWatches()
		{
			if (m_dataSource.IsLoggedIn())
			{
				RegisterWatches();
			}
			else
			{
				StopPeriodicRefresh();
				UnRegisterWatches();
			}
		}
		#endregion // UpdateWatches / UpdateTrace / Watches
		#region Dispose

		/// <summary>
		/// The timers and the data source are not in components, so they are disposed one by one
		/// here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				m_tRefreshTimer.Dispose();
				m_tCursorTimer.Dispose();
				if (this.m_dataSource != null)
					this.m_dataSource.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer

		/// <summary>
		/// Designer generated: layout comes from resources, the links and menu items are wired to
		/// their handlers, and the plotter starts in Scroll interaction mode.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TraceEditor));
			this._panelRight = new System.Windows.Forms.Panel();
			this.m_panelAddVar = new System.Windows.Forms.Panel();
			this.m_llConfiguration = new System.Windows.Forms.LinkLabel();
			this.m_llAddVariable = new System.Windows.Forms.LinkLabel();
			this._panelAppearances = new System.Windows.Forms.Panel();
			this.m_signalPane = new PELTELOR.ElreVia.Trace.SignalPane();
			this._contextMenuSignalPane = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._tsmiAddVariable = new System.Windows.Forms.ToolStripMenuItem();
			this._tsmiDeleteVariable = new System.Windows.Forms.ToolStripMenuItem();
			this._toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this._tsmiShowHideVariable = new System.Windows.Forms.ToolStripMenuItem();
			this._toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this._tsmiAppearance = new System.Windows.Forms.ToolStripMenuItem();
			this._tsmiConfiguration = new System.Windows.Forms.ToolStripMenuItem();
			this._splitter = new System.Windows.Forms.Splitter();
			this._panel = new PELTELOR.ElreVia.Trace.NoMouseWheelPanel();
			this.m_plotter = new PELTELOR.ElreVia.Trace.Plotter();
			this._panelRight.SuspendLayout();
			this.m_panelAddVar.SuspendLayout();
			this._panelAppearances.SuspendLayout();
			this._contextMenuSignalPane.SuspendLayout();
			this._panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _panelRight
			// 
			this._panelRight.Controls.Add(this.m_panelAddVar);
			this._panelRight.Controls.Add(this._panelAppearances);
			resources.ApplyResources(this._panelRight, "_panelRight");
			this._panelRight.Name = "_panelRight";
			// 
			// m_panelAddVar
			// 
			this.m_panelAddVar.Controls.Add(this.m_llConfiguration);
			this.m_panelAddVar.Controls.Add(this.m_llAddVariable);
			resources.ApplyResources(this.m_panelAddVar, "m_panelAddVar");
			this.m_panelAddVar.Name = "m_panelAddVar";
			// 
			// m_llConfiguration
			// 
			resources.ApplyResources(this.m_llConfiguration, "m_llConfiguration");
			this.m_llConfiguration.Name = "m_llConfiguration";
			this.m_llConfiguration.TabStop = true;
			this.m_llConfiguration.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_llConfiguration_LinkClicked);
			// 
			// m_llAddVariable
			// 
			resources.ApplyResources(this.m_llAddVariable, "m_llAddVariable");
			this.m_llAddVariable.Name = "m_llAddVariable";
			this.m_llAddVariable.TabStop = true;
			this.m_llAddVariable.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_llAddVariable_LinkClicked);
			// 
			// _panelAppearances
			// 
			resources.ApplyResources(this._panelAppearances, "_panelAppearances");
			this._panelAppearances.Controls.Add(this.m_signalPane);
			this._panelAppearances.Name = "_panelAppearances";
			// 
			// m_signalPane
			// 
			this.m_signalPane.ContextMenuStrip = this._contextMenuSignalPane;
			resources.ApplyResources(this.m_signalPane, "m_signalPane");
			this.m_signalPane.Name = "m_signalPane";
			// 
			// _contextMenuSignalPane
			// 
			this._contextMenuSignalPane.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsmiAddVariable,
            this._tsmiDeleteVariable,
            this._toolStripSeparator2,
            this._tsmiShowHideVariable,
            this._toolStripSeparator1,
            this._tsmiAppearance,
            this._tsmiConfiguration});
			this._contextMenuSignalPane.Name = "contextMenuStripTreeView";
			this._contextMenuSignalPane.ShowCheckMargin = true;
			this._contextMenuSignalPane.ShowImageMargin = false;
			resources.ApplyResources(this._contextMenuSignalPane, "_contextMenuSignalPane");
			this._contextMenuSignalPane.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuSignalPane_Opening);
			// 
			// _tsmiAddVariable
			// 
			this._tsmiAddVariable.Name = "_tsmiAddVariable";
			resources.ApplyResources(this._tsmiAddVariable, "_tsmiAddVariable");
			this._tsmiAddVariable.Click += new System.EventHandler(this.tsmiAddVariable_Click);
			// 
			// _tsmiDeleteVariable
			// 
			this._tsmiDeleteVariable.Name = "_tsmiDeleteVariable";
			resources.ApplyResources(this._tsmiDeleteVariable, "_tsmiDeleteVariable");
			this._tsmiDeleteVariable.Click += new System.EventHandler(this.tsmiDeleteVariable_Click);
			// 
			// _toolStripSeparator2
			// 
			this._toolStripSeparator2.Name = "_toolStripSeparator2";
			resources.ApplyResources(this._toolStripSeparator2, "_toolStripSeparator2");
			// 
			// _tsmiShowHideVariable
			// 
			this._tsmiShowHideVariable.Checked = true;
			this._tsmiShowHideVariable.CheckOnClick = true;
			this._tsmiShowHideVariable.CheckState = System.Windows.Forms.CheckState.Checked;
			this._tsmiShowHideVariable.Name = "_tsmiShowHideVariable";
			resources.ApplyResources(this._tsmiShowHideVariable, "_tsmiShowHideVariable");
			this._tsmiShowHideVariable.Click += new System.EventHandler(this.tsmiShowHideVariable_Click);
			// 
			// _toolStripSeparator1
			// 
			this._toolStripSeparator1.Name = "_toolStripSeparator1";
			resources.ApplyResources(this._toolStripSeparator1, "_toolStripSeparator1");
			// 
			// _tsmiAppearance
			// 
			this._tsmiAppearance.Name = "_tsmiAppearance";
			resources.ApplyResources(this._tsmiAppearance, "_tsmiAppearance");
			this._tsmiAppearance.Click += new System.EventHandler(this.tsmiAppearance_Click);
			// 
			// _tsmiConfiguration
			// 
			this._tsmiConfiguration.Name = "_tsmiConfiguration";
			resources.ApplyResources(this._tsmiConfiguration, "_tsmiConfiguration");
			this._tsmiConfiguration.Click += new System.EventHandler(this.tsmiConfiguration_Click);
			// 
			// _splitter
			// 
			this._splitter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._splitter, "_splitter");
			this._splitter.Name = "_splitter";
			this._splitter.TabStop = false;
			this._splitter.SplitterMoving += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoving);
			this._splitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// _panel
			// 
			resources.ApplyResources(this._panel, "_panel");
			this._panel.Controls.Add(this.m_plotter);
			this._panel.Name = "_panel";
			// 
			// m_plotter
			// 
			resources.ApplyResources(this.m_plotter, "m_plotter");
			this.m_plotter.InteractionMode = PELTELOR.ElreVia.Trace.Plotter.EMode.Scroll;
			this.m_plotter.Name = "m_plotter";
			// 
			// TraceEditor
			// 
			this.Controls.Add(this._panel);
			this.Controls.Add(this._splitter);
			this.Controls.Add(this._panelRight);
			this.DoubleBuffered = true;
			resources.ApplyResources(this, "$this");
			this.Name = "TraceEditor";
			this._panelRight.ResumeLayout(false);
			this.m_panelAddVar.ResumeLayout(false);
			this.m_panelAddVar.PerformLayout();
			this._panelAppearances.ResumeLayout(false);
			this._contextMenuSignalPane.ResumeLayout(false);
			this._panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Writes only on commit and only when the cached object is a to-modify copy; the cache is
		/// then dropped so the next access fetches the object again.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (bCommit && m_metaObject != null && m_metaObject.IsToModify)
			{
				// speichert das auch, wenn sonst nichts im Meta-Object geandert wurde
				SystemInstances.ObjectMgr.SetObject(m_metaObject, bCommit, this);
				m_metaObject = null;
			}
		}

		#region Object Editor Implementation

		/// <summary>
		/// A device trace always gets the read copy even when modification is asked for; the result
		/// is null if there is no object or it is not an ITraceObject7.
		/// </summary>
		public ITraceObject7 GetTraceObject(bool bToModify)
		{
			PELTELOR.ElreVia.Core.Objects.IMetaObject mo = null;
			if (bToModify && !IsDeviceTrace())
				mo = this.GetObjectToModify();
			else
				mo = this.GetObjectToRead();

			if (mo == null)
				return null;

			return mo.Object as ITraceObject7;
		}

		/// <summary>
		/// Fetches the read copy once and caches it; if a to-modify copy is already cached, that
		/// copy is returned instead.
		/// </summary>
		public IMetaObject GetObjectToRead()
		{
			if (m_metaObject == null)
				m_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(this.m_nProj, this.ObjectGuid);
			return this.m_metaObject;
		}

		/// <summary>
		/// The cached object is reused only while the object manager still reports it as to-modify;
		/// any exception gives null, which callers treat as read-only.
		/// </summary>
		public IMetaObject GetObjectToModify()
		{
			try
			{
				if (m_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(m_metaObject))
					return m_metaObject;
				m_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(this.ProjectHandle,
					this.ObjectGuid);
				return m_metaObject;
			}
			catch
			{
				return null;
			}
		}

		public int ProjectHandle
		{
			get
			{
				return m_nProj;
			}
			set
			{
				m_nProj = value;
			}
		}

		/// <summary>
		/// Writes the editor's record and settings into the to-modify object; returns without
		/// changes when no such object can be had.
		/// </summary>
		private void ModifyObject()
		{
			ITraceObject6 to = GetTraceObject(true);
			if (to == null)
				return;

			ITraceRecord3 trThis = Record.Record, trOther = (ITraceRecord3)to.Record;
			// The object's stored record is compared with the editor's record before it is
			// overwritten: a change reported by IsUpToDate or a different POU guid counts as a
			// record change.
			bool bRecChanged = !TraceRec.IsUpToDate(trOther, trThis) || trThis.guidPOU != trOther.guidPOU;

			// A changed record no longer matches the running acquisition, so application traces
			// log out; device traces keep their connection.
			bool bLogout = bRecChanged && !IsDeviceTrace();
			if (bLogout)
			{
				StopPeriodicRefresh();
				Logout();
			}

			((ITraceObject5)to).TraceSettings = TraceSettings;
			to.Record = Record.Record;
			((ITraceObject4)to).UpdateGuids(to.MetaObject.Name, true);

			ConfigChanged();
		}

		#endregion

		#region IEditor Implementation

		/// <summary>
		/// The refresh interval follows the current settings, then the signal pane and plot are
		/// rebuilt while layout is suspended; the finally block resumes layout even if a refill
		/// throws.
		/// </summary>
		void ConfigChanged()
		{
			m_tRefreshTimer.Interval = _trRecord.Settings.nRefreshDuration;

			try
			{
				this.SuspendLayout();
				// The pane is told whether cursors exist so it knows whether to show cursor
				// values.
				m_signalPane.Refill(m_gdObj, Record, new GetCursorValueStringT(GetFCursorValueString),
					GetNumFCursors() != 0);
				RefillFPlot();
				this.Invalidate();
			}
			finally
			{
				this.ResumeLayout(true);
			}
		}

		private void RefillFPlot()
		{
			m_plotter.RefillFPlot();
			SetPlotterHeight();
		}

		/// <summary>
		/// Returns "" unless a trigger has been found; otherwise a header line with start date and
		/// time since the trigger, then one line per signal with its value at the trigger, indented
		/// by a tab when bFormat is set.
		/// </summary>
		public string GetTriggerText(bool bFormat)
		{
			const char chTab = '\t', chLF = '\n';

			if (Record.Status.tsTriggerState != TriggerState.TriggerFound)
				return "";

			// Trigger time relative to trace start: a trigger timestamp of 1500 with start 1000
			// gives 500.
			UInt64 ulTriggerSample = Record.Status.ulTriggerTimeStamp - Record.Status.ulTraceStartTimeStamp;

			// The newest timestamp over all signal buffers; with 2200 and a trigger at 500 the
			// difference below is 1700.
			UInt64 ulMaxTimestamp = 0;
			foreach (TraceSignal trvar in Record.Signals)
				ulMaxTimestamp = Math.Max(ulMaxTimestamp, trvar.Buffer.NewestTimeStamp);

			StringBuilder sbTriggerText = new StringBuilder();
			UInt64 ulSamplesBeforeTrigger = ulMaxTimestamp - ulTriggerSample;
			sbTriggerText.Append(Strings.TriggerStarted);
			sbTriggerText.Append(Record.Status.dtTriggerStartDate.ToLocalTime().ToString()); // date time of trigger
			sbTriggerText.Append(", ");
			sbTriggerText.Append(Strings.DifToMostRecentBefore);
			// In millisecond mode the difference is multiplied by 1000 before formatting, e.g.
			// 1700 becomes 1700000; in microsecond mode it is passed unchanged.
			sbTriggerText.Append(TimeToStr(Record.MicroSeconds ? ulSamplesBeforeTrigger : ulSamplesBeforeTrigger * 1000));
			sbTriggerText.Append(Strings.DifToMostRecentAfter);
			sbTriggerText.Append(chLF);

			foreach (TraceSignal trvar in Record.Signals)
			{

				TraceBuffer tageo = trvar.Buffer;  // to verify that the buffer hasn't changed since the last data
				string stValue = "";

				double dVal;
				// A signal without a value at the trigger time is listed by name only; values use
				// the invariant round-trip format.
				if (tageo.GetValue(ulTriggerSample, out dVal))
				{
					stValue = string.Format(
						System.Globalization.NumberFormatInfo.InvariantInfo, "{0:R}", dVal);
				}
				
				if (bFormat)
					sbTriggerText.Append(chTab);
				sbTriggerText.Append(PH.DisplayName(trvar));
				if (stValue != "")
				{
					sbTriggerText.Append(": ");
					sbTriggerText.Append(stValue);
				}
				sbTriggerText.Append(chLF);
			} // foreach trace variables

			return sbTriggerText.ToString();
		}

		/// <summary>
		/// The formatter is chosen by the current record's time unit.
		/// </summary>
		private string TimeToStr(double dTime)
		{
			if (_trRecord.MicroSeconds)
				return CnfH.LTimeToStr(dTime, 1);
			else
				return CnfH.TimeToStr(dTime, 1);
		}

		public System.Guid ObjectGuid
		{
			get
			{
				return m_gdObj;
			}
		}

		/// <summary>
		/// Must run before Reload, since every object lookup uses these two keys; the plotter gets
		/// the guid as well.
		/// </summary>
		public void SetObject(int nProjectHandle, System.Guid gdObj)
		{
			m_gdObj = gdObj;
			m_nProj = nProjectHandle;
			m_plotter.SetObjectGuid(gdObj);
		}

		IDataSource CreateDataSource(TraceManager tm)
		{
			if (tm != null)
				return new DataSourceTraceManager(tm);
			else if (OH.CompilerVersionToUse >= new Version(3, 4, 1, 0))
				return new DataSourceIECCode_v3410(new Fun1<bool, ITraceObject7>(GetTraceObject));
			else
				return new DataSourceIECCode(new Fun1<bool, ITraceObject7>(GetTraceObject));
		}

		/// <summary>
		/// Order matters: the cache is dropped so a fresh object is read, device info decides
		/// Manager, the source is built for that Manager, the record is rebuilt, and watches follow
		/// the new source's login state.
		/// </summary>
		public void Reload()
		{
			this.m_metaObject = null;
			UpdateDeviceInfo();
			UpdateDataSource();
			ReloadFromObject();
			UpdateWatches();

			// Hinzufügen deaktivieren, falls Device-Trace
			m_llAddVariable.Enabled = !IsDeviceTrace();
		}

		/// <summary>
		/// Without a device ancestor Manager is left unchanged; otherwise the old manager is
		/// disconnected before it is replaced, and a new one is created only when the target
		/// setting "trace\\tracemanager" is true, defaulting to false.
		/// </summary>
		void UpdateDeviceInfo()
		{
			IDeviceObject d = this.DeviceObject;
			if (d != null)
			{
				if (_tmManager != null)
					_tmManager.SharedDisconnect(this);

				// TargetSettings influence
				ITargetSettingsList tsl = SystemInstances.TargetSettingsMgr.Settings;
				ITargetSettings ts = tsl.GetTargetSettingsById(d.DeviceIdentification);
				bool bUseDeviceTrace = ts != null &&
					ts.GetBoolValue("trace\\tracemanager", false);

				// The manager gets a delegate for Record, so it always sees the editor's current
				// record.
				if (bUseDeviceTrace)
					_tmManager = new TraceManager(GetObjectToRead(),
						delegate() { return Record; },
						new Fun0<string>(this.GetPacketName),
						d.MetaObject.ObjectGuid, this.ParentApplicationGuid);
				else
					_tmManager = null;
			}
		}

		/// <summary>
		/// Uses the read copy; an object without a record gets a new one named after the object.
		/// </summary>
		void ReloadFromObject()
		{
			ITraceObject6 to = GetTraceObject(false);
			ITraceRecord trNew = null;
			if (to.Record != null)
				trNew = to.Record;
			else
			{
				trNew = ((ITraceObject5)to).CreateTraceRecord();
				trNew.stRecordName = to.MetaObject.Name;
			}

			// The current signal list and time unit go into the new TraceRec; on the first load an
			// empty list and milliseconds (false) are used.
			IList<TraceSignal> trvarList = _trRecord != null ?
				_trRecord.Signals : Fun.Tuple<TraceSignal>();
			bool bOldMicroseconds = _trRecord != null ?
				_trRecord.MicroSeconds : false;
			this._trRecord = new TraceRec((ITraceRecord5)trNew,
				(ITraceSettings2)((ITraceObject5)to).TraceSettings, trvarList, bOldMicroseconds);

			ConfigChanged();
		}
		#endregion
		#region IEditorView Member

		/// <summary>
		/// Marking, unmarking and selection queries are not supported by this view; these members
		/// return empty or zero results.
		/// </summary>
		public void Mark(long n, int m, object o)
		{
		}

		public void UnmarkAll(object o)
		{
		}

		/// <summary>
		/// Positions of 0 or less are ignored; the dialog edits a copy that is applied only on OK.
		/// </summary>
		public void Select(long lposition, int n)
		{
			// Die Position wird benutzt um ein bestimmtes Signal im Konfigurationsdialog auszuwählen.
			if (lposition <= 0)
				return;

			IMetaObject mo = GetObjectToRead();
			if (mo == null)
				return;

			// The position is reduced modulo 1048576 and split into hundreds and the last two
			// digits: 1050829 gives 2253, so the dialog gets 22 and 53.
			int nPosIndex = (int)lposition % 1048576;
			TraceRec trRecordEdit = new TraceRec(Record);
			using (TraceConfigDialog rTraceConfigDialog = new TraceConfigDialog(trRecordEdit, this,
				(nPosIndex - nPosIndex % 100)	/ 100,
				nPosIndex % 100))
			{
				if (rTraceConfigDialog.ShowDialog(this) == DialogResult.OK)
					ApplyConfigChanges(trRecordEdit);
			}
		}

		public void GetSelection(out long n, out int i)
		{
			i = 0;
			n = 0;
		}

		public int ComparePositions(long x, long y)
		{
			return 0;
		}
		#endregion

		#region IView Member

		public IEditor Editor
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Only Delete is handled, and only while at least one cursor exists.
		/// </summary>
		public bool CanExecuteStandardCommand(System.Guid gdCmd)
		{
			return gdCmd == CmdGuids.EditDelete && GetNumFCursors() != 0;
		}

		public void ExecuteStandardCommand(System.Guid gdCmd)
		{
			// Only the first selected cursor is removed; the break leaves the loop before the
			// changed collection is enumerated further.
			if (gdCmd == CmdGuids.EditDelete)
				foreach (FCursor c in m_plotter.FCursors)
					if (c.Selected)
					{
						m_plotter.RemoveFCursor(c);
						break;
					}
		}

		/// <summary>
		/// The name of the object's stub; Description uses the full name from the object manager.
		/// </summary>
		public string Caption
		{
			get
			{
				return SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, ObjectGuid).Name;
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.ObjectMgr.GetFullName(ProjectHandle, ObjectGuid);
			}
		}

		public Control Control
		{
			get
			{
				return this;
			}
		}

		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Document;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(),
					"PELTELOR.ElreVia.Trace.Resources.TraceLarge.ico");
			}
		}

		/// <summary>
		/// The plotter and the right-hand panel are the view's panes.
		/// </summary>
		public Control[] Panes
		{
			get
			{
				return new Control[]{ViewControl, _panelRight};
			}
		}

		public DockingPosition PossibleDockingPositions
		{
			get
			{
				return PELTELOR.ElreVia.Core.Views.DockingPosition.Document;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(),
					"PELTELOR.ElreVia.Trace.Resources.TraceSmall.ico");
			}
		}

		/// <summary>
		/// A device trace counts as online while its device is connected, an application trace
		/// while its application is logged in; a missing device or application gives false.
		/// </summary>
		public bool IsOnline()
		{
			if (IsDeviceTrace())
			{
				// DeviceTrace: Wir sind online, wenn das Geraet online ist
				IOnlineDevice od = SystemInstances.OnlineMgr.GetOnlineDevice(this.DeviceGuid);
				return od == null ? false : od.IsConnected;
			}
			else
			{
				// AppTrace: Wir sind online, wenn die Applikation online ist
				IOnlineApplication oa = this.ParentApplication;
				return oa == null ? false : oa.IsLoggedIn;
			}
		}

		/// <summary>
		/// Needs the device or application online and a source that reports itself logged in.
		/// </summary>
		public bool IsLoggedIn()
		{
			return
				IsOnline() &&
				m_dataSource != null && m_dataSource.IsLoggedIn();
		}

		#endregion

		#region Device/Application information & online status

		/// <summary>
		/// Walks up the parents from the trace's parent and returns the nearest ancestor whose type
		/// implements IDeviceObject, or Guid.Empty when the root is reached; for Device &gt;
		/// Application &gt; Trace it returns the device.
		/// </summary>
		public Guid DeviceGuid
		{
			get
			{
				IObjectManager om = SystemInstances.ObjectMgr;

				IMetaObjectStub mosMe = om.GetMetaObjectStub(this.ProjectHandle, this.ObjectGuid);
				for (IMetaObjectStub mos = mosMe;
					mos.ParentObjectGuid != Guid.Empty; )
				{
					mos = om.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
					if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
						return mos.ObjectGuid;
				}
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Null when no device ancestor exists.
		/// </summary>
		IDeviceObject DeviceObject
		{
			get
			{
				Guid gdDevice = this.DeviceGuid;
				if (gdDevice == Guid.Empty)
					return null;

				IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(
					ProjectHandle, gdDevice);
				return mo.Object as IDeviceObject;
			}
		}

		/// <summary>
		/// Just the trace's direct parent, which is the application for application traces.
		/// </summary>
		Guid ParentApplicationGuid
		{
			get
			{
				return this.MetaObject.ParentObjectGuid;
			}
		}

		/// <summary>
		/// Looked up on each access; null when the service does not implement IOnlineUIServices2.
		/// </summary>
		static IOnlineUIServices2 OnlineUIManager
		{
			get
			{
				return ComponentManager.Singleton.InstanceFactory
					.GetSystemInstance(typeof(IOnlineUIServices).FullName) as IOnlineUIServices2;
			}
		}

		/// <summary>
		/// Always null for device traces.
		/// </summary>
		IOnlineApplication ParentApplication
		{
			get
			{
				if (IsDeviceTrace())
					return null;

				return SystemInstances.OnlineMgr.GetApplication(ParentApplicationGuid);
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Subscribes to global login and logout and, for application traces with
		/// IOnlineApplication2, to download and logout; OnHandleDestroyed removes the same
		/// handlers.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			OnlineUIManager.AfterLogin +=
				new AfterLoginEventHandler(OnAfterParentApplicationLogin);
			OnlineUIManager.AfterLogout +=
				new AfterLogoutEventHandler(OnAfterParentApplicationLogout);
			IOnlineApplication2 oa = ParentApplication as IOnlineApplication2;
			if (oa != null)
			{
				oa.BeforeApplicationDownload +=
					new BeforeApplicationDownloadEventHandler(OnBeforeApplicationDownload);
				oa.BeforeApplicationLogout +=
					new BeforeApplicationLogoutEventHandler(OnBeforeApplicationLogout);
			}

			// m_metaObject must already be cached here, which Reload does; -1 means no saved
			// splitter position.
			int nPos = UserProjectOptions.GetSplitterPosition(m_metaObject.ObjectGuid);
			if (nPos != -1)
				_splitter.SplitPosition = nPos;

			// An application trace that is already online logs in at once if its record matches
			// the running code.
			if (IsOnline() && !IsDeviceTrace())
				LoginIfUpToDate();

			DeviceManager.DeviceUpdated += new DeviceEventHandler(OnDeviceUpdated);
			LMM.AfterSimulationModeChanged += new SimulationModeChangedEventHandler(OnSimulationModeChanged);
			RegisterAfterApplicationResetEvent(oa);
			RegisterBeforeApplicationResetEvent(oa);
		}

		/// <summary>
		/// Added only once and only for applications that implement IOnlineApplication9; a null
		/// application fails the type test and is skipped.
		/// </summary>
		private void RegisterAfterApplicationResetEvent(IOnlineApplication oa)
		{
			if (!m_bAfterApplicationResetRegistered && oa is IOnlineApplication9)
			{
				((IOnlineApplication9)oa).AfterApplicationReset += new AfterApplicationResetEventHandler(OnAfterApplicationReset);
				m_bAfterApplicationResetRegistered = true;
			}
		}

		private void DeregisterAfterApplicationResetEvent(IOnlineApplication oa)
		{
			if (m_bAfterApplicationResetRegistered && oa is IOnlineApplication9)
			{
				((IOnlineApplication9)oa).AfterApplicationReset -= new AfterApplicationResetEventHandler(OnAfterApplicationReset);
				m_bAfterApplicationResetRegistered = false;
			}
		}

		/// <summary>
		/// Same guard for the before reset event, which needs IOnlineApplication15.
		/// </summary>
		private void RegisterBeforeApplicationResetEvent(IOnlineApplication oa)
		{
			if (!m_bBeforeApplicationResetRegistered && oa is IOnlineApplication15)
			{
				((IOnlineApplication15)oa).BeforeApplicationReset += new BeforeApplicationResetEventHandler(OnBeforeApplicationReset);
				m_bBeforeApplicationResetRegistered = true;
			}
		}

		private void DeregisterBeforeApplicationResetEvent(IOnlineApplication oa)
		{
			if (m_bBeforeApplicationResetRegistered && oa is IOnlineApplication15)
			{
				((IOnlineApplication15)oa).BeforeApplicationReset -= new BeforeApplicationResetEventHandler(OnBeforeApplicationReset);
				m_bBeforeApplicationResetRegistered = false;
			}
		}

		/// <summary>
		/// Looked up on each access through the component manager.
		/// </summary>
		static IDeviceManager DeviceManager
		{
			get
			{
				IInstanceFactory factory = ComponentManager.Singleton.InstanceFactory;
				return (IDeviceManager)
					factory.GetSystemInstance(typeof(IDeviceManager).FullName);
			}
		}

		static ILanguageModelManager16 LMM
		{
			get
			{
				return (ILanguageModelManager16)SystemInstances.LanguageModelMgr;
			}
		}

		/// <summary>
		/// The cursor timer stops first; the existing note explains why the remaining teardown is
		/// wrapped in a catch-all.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			m_tCursorTimer.Enabled = false;
			base.OnHandleDestroyed(e);

			OnlineUIManager.AfterLogin -=
				new AfterLoginEventHandler(OnAfterParentApplicationLogin);
			OnlineUIManager.AfterLogout -=
				new AfterLogoutEventHandler(OnAfterParentApplicationLogout);
			LMM.AfterSimulationModeChanged -= new SimulationModeChangedEventHandler(OnSimulationModeChanged);
			DeviceManager.DeviceUpdated -= new DeviceEventHandler(OnDeviceUpdated);

			/* The following may throw an Exception, because this routine
			 *  is called from destructor within garbage collection (e.g. when
			 *  having closed the project before, in which case the
			 *  online application object is already disposed */
			try
			{
				IOnlineApplication2 oa = ParentApplication as IOnlineApplication2;
				if (oa != null)
				{
					oa.BeforeApplicationLogout -=
						new BeforeApplicationLogoutEventHandler(OnBeforeApplicationLogout);
					oa.BeforeApplicationDownload -=
						new BeforeApplicationDownloadEventHandler(OnBeforeApplicationDownload);
					DeregisterAfterApplicationResetEvent(oa);
					DeregisterBeforeApplicationResetEvent(oa);
				}

				// Logout and disconnect sit inside the same try, so their errors are swallowed
				// too.
				Logout();

				if (Manager != null)
					Manager.SharedDisconnect(this);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Ignores events for other applications and boot project downloads; any other download of
		/// the parent application makes the editor log out first.
		/// </summary>
		void OnBeforeApplicationDownload(object sender, OnlineCancelEventArgs e)
		{
			if (e == null ||
				e.ObjectGuid == System.Guid.Empty ||
				e.ObjectGuid != ParentApplicationGuid)
				return;

			if (e is OnlineCancelDownloadEventArgs &&
				((OnlineCancelDownloadEventArgs)e).KindOf == KindOfDownloadCommand.BootProject)
				return;

			Logout();
		}

		void OnAfterParentApplicationLogin(object sender, OnlineUIServicesEventArgs e)
		{
			// Do not depend on whether the event is from the parent application because
			// we depend on the project device association information, and the device user
			// may have pointed the application to a different device
			UpdateDataSource();

			if (e != null &&
				e.OnlineApplicationGuid != System.Guid.Empty &&
				e.OnlineApplicationGuid == ParentApplicationGuid)
			{
				// Login happens only if the record matches the code on the device; the reset event
				// watched depends on the mode: after reset without a manager, before reset with
				// one.
				LoginIfUpToDate();

				if (Manager == null)
					RegisterAfterApplicationResetEvent(ParentApplication);
				else
					RegisterBeforeApplicationResetEvent(ParentApplication);
			}
		}

		/// <summary>
		/// m_dataSource must exist here; a record that does not match leaves the editor logged out.
		/// </summary>
		private void LoginIfUpToDate()
		{
			if (m_dataSource.IsUpToDate(this.Record.Record))
				Login();
		}

		/// <summary>
		/// Handles only the path without a manager; OnBeforeApplicationReset handles only the
		/// manager path, and both end with a logout.
		/// </summary>
		void OnAfterApplicationReset(object sender,
			PELTELOR.ElreVia.Core.Online.OnlineResetEventArgs e)
		{
			if (Manager == null)
				Logout();
		}

		void OnBeforeApplicationReset(object sender,
			PELTELOR.ElreVia.Core.Online.OnlineResetEventArgs e)
		{
			if (Manager != null)
				Logout();
		}

		/// <summary>
		/// Without a manager the editor logs out; with one it stays logged in to its source and
		/// only drops the before reset subscription.
		/// </summary>
		void OnAfterParentApplicationLogout(object sender, OnlineUIServicesEventArgs e)
		{
			if (e != null &&
				e.OnlineApplicationGuid != System.Guid.Empty &&
				e.OnlineApplicationGuid == ParentApplicationGuid)
            {
                if (Manager == null)
                {
                    DeregisterAfterApplicationResetEvent(ParentApplication);
                    Logout();
                }
                else
                    DeregisterBeforeApplicationResetEvent(ParentApplication);
			}
		}

		/// <summary>
		/// Polling stops but the source stays logged in until the logout event itself arrives.
		/// </summary>
		void OnBeforeApplicationLogout(object sender, OnlineCancelEventArgs e)
		{
			if (e.ObjectGuid == this.ParentApplicationGuid)
				StopPeriodicRefresh();
		}

		void OnDeviceUpdated(object sender, DeviceEventArgs e)
		{
			ReloadIfAncestorChanged(e.ObjectGuid);
		}

		void OnSimulationModeChanged(object sender, SimulationModeArgs e)
		{
			// delayed, in case simulation mode of multiple ancestors has been changed
			//  together
			TH.ExecuteDelayed(delegate()
			{
				ReloadIfAncestorChanged(e.PlCLogicObjectGuid);
			});
		}

		/// <summary>
		/// Acts only when the changed object is an ancestor; pending changes are committed before
		/// Reload drops the cached object.
		/// </summary>
		void ReloadIfAncestorChanged(Guid gdObj)
		{
			if (IsAncestor(gdObj, GetObjectToRead()))
			{
				// Save, since it may mark the editor document as dirty
				if (m_metaObject != null && m_metaObject.IsToModify)
					SystemInstances.ObjectMgr.SetObject(m_metaObject, true, this);

				Reload();
			}
		}

		/// <summary>
		/// Checks if another object is a direct or indirect parent of a
		/// given object
		/// </summary>
		/// <param name="gdObj">guid of the other object</param>
		/// <param name="mo">an object</param>
		/// <returns>true if the other object is a parent</returns>
		static bool IsAncestor(Guid gdObj, IMetaObject mo)
		{
			IObjectManager om = SystemInstances.ObjectMgr;
			Guid gdParent = mo.ParentObjectGuid;
			bool bFound = false;
			// Climbs parent stubs until a match or Guid.Empty; a direct parent counts, so for
			// Device > Application > Trace both the application and the device are ancestors.
			while (!bFound && gdParent != Guid.Empty)
			{
				if (gdParent == gdObj)
					bFound = true;
				else
				{
					IMetaObjectStub mosParent = om.GetMetaObjectStub(mo.ProjectHandle, gdParent);
					gdParent = mosParent.ParentObjectGuid;
				}
			}
			return bFound;
		}

		#endregion // Events

        #region Synchronous execution while polling online TraceManager

		void QueueSyncAction(Proc0 a)
		{
			m_syncActions[m_iCurSyncIdx].Add(a);
		}

        /// <summary>
        /// Executes an action synchronously if the regular polling
        /// is active
        /// </summary>
        void ExecSync(Proc0 a)
        {
            // Without polling the action runs at once on the caller's stack; with polling it waits
            // for the end of the next TimerElapsed.
            if (this.PeriodicRefreshActive)
            {
				this.QueueSyncAction(a);
            }
            else
            {
                a();
            }
        }

		/// <summary>
		/// Returns the list that collected actions so far and points queuing at the other one: with
		/// index 0 it returns list 0 and sets the index to 1, so actions queued while list 0 runs
		/// wait for the next tick.
		/// </summary>
		List<Proc0> SwitchSyncLists()
		{
			{
				Debug.Assert(0 <= m_iCurSyncIdx && m_iCurSyncIdx <= 1);

				int iCurSyncIdx = m_iCurSyncIdx;
				m_iCurSyncIdx = 1 - m_iCurSyncIdx;

				return m_syncActions[iCurSyncIdx];
			}
		}

        #endregion // Synchronous execution while polling online TraceManager

		#region Periodic refresh of trace buffers

		/// <summary>
		/// Reentrancy guard: a tick arriving while an earlier one has not returned is dropped.
		/// </summary>
		bool m_bInTimer;

		/// <summary>
		/// Any exception from UpdateTrace stops polling, is reported and logs out; queued actions
		/// run afterwards either way.
		/// </summary>
		void TimerElapsed(object sender, EventArgs e)
		{
			if (m_bInTimer)
				return;
			m_bInTimer = true;

			try
			{
				try
				{
					this.SuspendLayout();
					UpdateTrace();
				}
				catch (Exception ex)
				{
					StopPeriodicRefresh();
					String stMsg = String.Format(Strings.ErrUncaughtException_1, ex.Message);
					SystemInstances.Engine.MessageService.Error(stMsg);
					Logout();
				}
			}
			finally
			{
                // Deferred actions run after the read, then the list is cleared and the guard
                // reset even if an action throws, so the list is empty before it collects actions
                // again.
                List<Proc0> l = this.SwitchSyncLists();
                try
                {
                    foreach (Proc0 a in l)
                        a();
                }
                finally
                {
                    this.ResumeLayout(true);
                    l.Clear();
                    m_bInTimer = false;
                }
			}
		}

		/// <summary>
		/// Keeps the cursor values in the signal pane in step with incoming data.
		/// </summary>
		void CursorTimerElapsed(object sender, EventArgs e)
		{
			m_signalPane.InvalidateValues();
		}

		/// <summary>
		/// Polling stops when there is no source; the source is checked again because it may have
		/// been released while PrepareReadData ran.
		/// </summary>
		void UpdateTrace()
		{
			if (m_dataSource == null)
			{
				StopPeriodicRefresh();
				return;
			}

			string stErrorMsg;
			ReadResult rResult = m_dataSource.PrepareReadData(
				Record.Record, out stErrorMsg);
			if (m_dataSource == null)
				return;

			// A stopped trace is not read and ends any error streak.
			if (rResult == ReadResult.TraceStopped)
			{
                m_iNumTempErrors = 0;
				return;
			}

			if (rResult == ReadResult.TemporaryError && m_iNumTempErrors < MAX_TEMP_ERRORS)
			{
				m_iNumTempErrors++;
				return;
			}

			// A hard error, or a temporary one past the limit, stops polling, resets the status
			// and reports; polling stays off until something starts it again.
			if (rResult == ReadResult.Error || rResult == ReadResult.TemporaryError)
			{
				StopPeriodicRefresh();
				ResetStatus();

				string stMsg = String.Format(
                    Strings.TraceManagerCommunicationError_3,
					GetObjectToRead().Name,
					Strings.UnableToReadTraceRecord,
					stErrorMsg);
				SystemInstances.Engine.MessageService.Error(stMsg);

                m_iNumTempErrors = 0;
				return;
			}

            m_iNumTempErrors = 0;
			Debug.Assert(rResult == ReadResult.OK);

			// Daten holen
			foreach (TraceSignal trvar in Record.Signals)
			{
				TraceBuffer tageo = trvar.Buffer;
				IList<UInt64> alstTimeStamps = null;
				IList<object> alstValues = null;
				bool bDataRead = m_dataSource.ReadVariableData(Record.Record, trvar.Variable,
					out alstTimeStamps, out alstValues);
				if (bDataRead)
				{
					tageo.AddDataPackage(alstTimeStamps, alstValues);
					m_plotter.UpdateTooltip();
				}
				trvar.SetMonitoringBad(!bDataRead);

			} // for

			m_plotter.UpdatePlotScales();
			m_plotter.UpdateMousePositionString();
		}
		#endregion

		#region Save/Load

		/// <summary>
		/// Needs a writable object; polling is stopped and not restarted. ".csv" in any case loads
		/// as CSV, any other name as XML; exceptions become false with their message in stErrorMsg.
		/// </summary>
		public bool LoadTrace(String stFileName, out String stErrorMsg)
		{
			if (GetObjectToModify() == null)
            {
				stErrorMsg = Strings.TraceLoadErrorReadOnly;
				return false;
			}

			StopPeriodicRefresh();

			bool bOk = false;
			try
			{
				stErrorMsg = "";
				if (stFileName.ToLower().EndsWith(".csv"))
					bOk = LoadCSV(stFileName, out stErrorMsg);
				else
				{
					bOk = LoadXML(stFileName);
					if (!bOk)
					{
						stErrorMsg = Strings.TraceLoadError;
						return false;
					}
				}

				if (bOk)
				{
					AutoFitTimeAxis();
					RefillFPlot();
				}
			}
			catch (Exception e)
			{
				stErrorMsg = e.Message;
				bOk = false;
			}

			return bOk;
		}

		/// <summary>
		/// Adds a 5% border on each side: a range of 0..2000 gives 100, so the axis shows
		/// -100..2100; a range of zero length leaves the view unchanged.
		/// </summary>
		void AutoFitTimeAxis()
		{
			// X-Range anpassen
            Interval rangeTime = Record.GetTimeRange();
            if (rangeTime.Length != 0.0)
            {
                double dBorder = rangeTime.Length * 0.05;

                // display all samples -> view settings must be adjusted:
                AxisViewSettings vs = Record.ViewSettingsTime;
                vs.mode = EAxisScaleMode.setmmAuto;
                vs.dTMin = rangeTime.Min - dBorder;
                vs.dTMax = rangeTime.Max + dBorder;

                m_plotter.UpdatePlotScales();
            }
		}

		/// <summary>
		/// The file is read as ASCII; loaded settings and record replace the object's, keeping the
		/// object's record name, and ReloadFromObject rebuilds Record so its signals line up by
		/// index with lArgs.
		/// </summary>
		bool LoadCSV(string stFilename, out string stErrorMsg)
		{
			using (EnumFromStream rsr = CSV.OpenFile(stFilename, Encoding.ASCII))
			{
				ITraceSettings settings;
				ITraceRecord trNew;
				List<Measurements> lArgs;
				if (CSV.Load(rsr, out lArgs, out settings, out trNew, out stErrorMsg))
				{
					ITraceObject6 to = GetTraceObject(true);
					if (to == null)
						return false;

					((ITraceObject5)to).TraceSettings = settings;
					trNew.stRecordName = to.Record.stRecordName;
					to.Record = trNew;

					ReloadFromObject();
					((ITraceObject4)to).UpdateGuids(to.MetaObject.Name, true);

					// Buffers are filled by position, so the CSV columns must be in signal order;
					// the count check is a debug assert only.
					Debug.Assert(lArgs.Count == Record.Signals.Count);
					for (int i = 0; i != lArgs.Count; ++i)
					{
						TraceSignal ts = Record.Signals[i];
						TraceBuffer tb = ts.Buffer;
						tb.Clear();

						Measurements args = lArgs[i];
						for (int j = 0; j != args.timestamps.Length; ++j)
							tb.AddSample(new TraceSample((UInt64)args.timestamps[j], args.values[j]));
					}

					return true;
				}
				else
					return false;
			}
		}

        bool LoadXML(String stFileName)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external resources named in the file are not fetched during Load.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stFileName);

            // get root node
            XmlNode node = null;
            // The first top-level "Trace" element is the root; without one the load fails.
            foreach (XmlNode nodeTmp in xmlDocument.ChildNodes)
                if (nodeTmp.NodeType == XmlNodeType.Element &&
					nodeTmp.Name == "Trace")
                {
                    node = nodeTmp;
                    break;
                }

            if (node == null)
                return false;

            // Values are read only after the configuration loaded; Logout then tears down the
            // source and watches, so the loaded samples stay on screen until the next login.
            if (LoadTraceConfiguration(node, xmlDocument))
            {
                LoadTraceValues(node);
				Logout();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The first child of the first "TraceConfiguration" element is copied into a new document,
        /// saved as UTF-16 into memory, rewound, and read back by the archive reader.
        /// </summary>
        private bool LoadTraceConfiguration(XmlNode root, XmlDocument xmlDocument)
        {
            if (GetObjectToModify() == null)
                return false;

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element &&
                    node.Name == "TraceConfiguration")
                {
                    MemoryStream stream;
                    XmlTextWriter writer;

                    stream = new MemoryStream();
                    writer = new XmlTextWriter(stream, System.Text.Encoding.Unicode);
                    XmlDocument newDocument = new XmlDocument();
                    newDocument.AppendChild(newDocument.ImportNode(node.ChildNodes[0], true));
                    newDocument.Save(writer);

                    stream.Position = 0;

                    IArchiveReader archiveReader = ConfH.CreateInst<IArchiveReader>(GUID_XMLARCHIVEREADER);
                    archiveReader.Initialize(stream);

                    Object obj = archiveReader.Load();
                    // Anything other than an ITraceObject6 fails the load; otherwise its settings
                    // and record replace the to-modify object's, and ReloadFromObject rebuilds
                    // Record from them.
                    ITraceObject6 toLoaded = obj as ITraceObject6;
                    if (toLoaded == null)
                        return false;

                    ITraceObject6 to = GetTraceObject(true);
                    ((ITraceObject5)to).TraceSettings = ((ITraceObject5)toLoaded).TraceSettings;
                    to.Record = toLoaded.Record;

                    ReloadFromObject();

                    return true;
                }
            }

            return false;
        }

        bool LoadTraceValues(XmlNode root)
        {
            XmlNode node = null;
            // No break, so the last "TraceData" element wins; none at all counts as success with
            // nothing loaded.
            foreach (XmlNode nodeTmp in root.ChildNodes)
                if (nodeTmp.NodeType == XmlNodeType.Element &&
                    nodeTmp.Name == "TraceData")
                    node = nodeTmp;

            if (node == null)
                return true;

            XmlAttribute attVer = node.Attributes.GetNamedItem("Version") as XmlAttribute;
            // A TraceData without a Version attribute uses the old layout.
            if (attVer == null)
                return LoadTraceValuesOld(root);

            bool bTraceRecordFound = false;
            for (int i = 0; i < node.ChildNodes.Count; ++i)
            {
                XmlNode nodeTmp = node.ChildNodes[i];
                if (nodeTmp.Name != "TraceRecord")
                    continue;

                // Only the first TraceRecord child is read.
                if (bTraceRecordFound)
                {
                    break;
                }
                bTraceRecordFound = true;

                TraceRec trec = this.Record;
                foreach (XmlNode traceRecordChildNode in nodeTmp.ChildNodes)
                {
                    switch (traceRecordChildNode.Name)
                    {
                        // Each status field falls back to a default when its text cannot be
                        // parsed.
                        case "TriggerState":
                            try
                            {
                                trec.Status.tsTriggerState =
                                    (TriggerState)Int32.Parse(traceRecordChildNode.InnerText);
                            }
                            catch
                            {
                                trec.Status.tsTriggerState = TriggerState.NotStarted;
                            }
                            break;
                        case "StartTime":
                            try
                            {
                                trec.Status.ulTraceStartTimeStamp =
                                    UInt64.Parse(traceRecordChildNode.InnerText);
                            }
                            catch
                            {
                                trec.Status.ulTraceStartTimeStamp = 0;
                            }
                            break;
                        case "TriggerStartDate":
                            try
                            {
                                trec.Status.dtTriggerStartDate =
                                    DateTime.Parse(traceRecordChildNode.InnerText);
                            }
                            catch
                            {
                                trec.Status.dtTriggerStartDate = new DateTime();
                            }
                            break;
                        case "TriggerTimeStamp":
                            try
                            {
                                trec.Status.ulTriggerTimeStamp =
                                    UInt64.Parse(traceRecordChildNode.InnerText);
                            }
                            catch
                            {
                                trec.Status.ulTriggerTimeStamp = 0;
                            }
                            break;
                        case "TriggerHistory":
                            // Entries that fail to parse are skipped: "10,x,30" gives [10, 30],
                            // and an empty text gives an empty list.
                            string[] sa = traceRecordChildNode.InnerText.Split(new char[] { ',' });
                            if (sa.Length > 0)
                            {
                                List<UInt64> alTriggerTimeStampHistory = new List<UInt64>();
                                foreach (String s in sa)
                                    try
                                    {
                                        alTriggerTimeStampHistory.Add(UInt64.Parse(s));
                                    }
                                    catch
                                    {
                                    }
                                trec.Status.alTriggerTimeStampHistory = alTriggerTimeStampHistory;
                            }
                            break;
                        case "TraceVariable":
                            {
                                XmlAttribute attVarName = traceRecordChildNode.Attributes.GetNamedItem(
                                    "VarName") as XmlAttribute;
                                // A missing VarName attribute throws here, and LoadTrace turns
                                // that into its error message.
                                String stVarName = attVarName.InnerText;

                                // zugeordneten TraceNode suchen
                                int idx = Fun.FindFirstIdx(ts_ => IECNameEq(stVarName, ts_.VariableName),
                                    trec.Signals);
                                if (idx == -1)
                                    continue;
                                TraceSignal trnode = trec.Signals[idx];

                                String stValues = String.Empty;
                                String stTimestamps = String.Empty;
                                foreach (XmlNode tvChild in traceRecordChildNode.ChildNodes)
                                {
                                    if (tvChild.Name == "Timestamps")
                                        stTimestamps = tvChild.InnerText;
                                    if (tvChild.Name == "Values")
                                        stValues = tvChild.InnerText;
                                }
                                // anzahl von samples prüfen, ob es sie gibt und ob sie auch identisch sind
                                if (stValues == String.Empty || stTimestamps == String.Empty)
                                    continue;
                                TraceBuffer tb = trnode.Buffer;
                                tb.Clear();
                                String[] stSampleArray = stValues.Split(new char[] { ',' });
                                String[] stTimestampArray = stTimestamps.Split(new char[] { ',' });
                                if (stSampleArray.Length == stTimestampArray.Length)
                                {
                                    for (int j = 0; j < stTimestampArray.Length; ++j)
                                    {
                                        UInt64 ulTimestamp = 0;
                                        try
                                        {
                                            ulTimestamp = UInt64.Parse(stTimestampArray[j]);
                                        }
                                        catch
                                        {
                                            // A bad timestamp stops this signal and keeps the
                                            // samples already added.
                                            break;
                                        }
                                        TraceSample? o = TraceSample.CreateTraceBufferItem(ulTimestamp,
                                            stSampleArray[j]);
                                        // A value CreateTraceBufferItem rejects ends the whole
                                        // load with false; signals loaded before it keep their
                                        // data.
                                        if (!o.HasValue)
                                            return false;
                                        tb.AddSample(o.Value);
                                    }
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Case-insensitive under the invariant culture, so "Var1" equals "VAR1".
        /// </summary>
        static bool IECNameEq(string stA, string stB)
        {
            const StringComparison sc = StringComparison.InvariantCultureIgnoreCase;
            return string.Compare(stA, stB, sc) == 0;
        }

        /// <summary>
        /// Old layout: variables are addressed by GraphNumber as an index into the signal list, and
        /// loading stops at the first variable whose DrawSpaceNumber is missing, unparsable or not
        /// 0.
        /// </summary>
        private bool LoadTraceValuesOld(XmlNode root)
        {
            XmlNode node = null;
            foreach (XmlNode nodeTmp in root.ChildNodes)
                if (nodeTmp.NodeType == XmlNodeType.Element &&
                    nodeTmp.Name == "TraceData")
                    node = nodeTmp;

            if (node == null)
                return true;

            foreach (XmlNode nodeTmp in node.ChildNodes)
            {
                if (nodeTmp.Name != "TraceVariable")
                    continue;

                int iDSNumber = -1;
                XmlAttribute attDSNumber = nodeTmp.Attributes.GetNamedItem("DrawSpaceNumber") as XmlAttribute;
                try
                {
                    iDSNumber = Int32.Parse(attDSNumber.InnerText);
                }
                catch
                {
                    iDSNumber = -1;
                }
                if (iDSNumber != 0)
                    break;

                TraceRec trec = this.Record;
                int index = -1;
                XmlAttribute attGraphNumber = nodeTmp.Attributes.GetNamedItem("GraphNumber") as XmlAttribute;
                try
                {
                    index = Int32.Parse(attGraphNumber.InnerText);
                }
                catch
                {
                    index = -1;
                }

                // An index outside the signal list fails the load.
                if (index < 0 || index >= trec.Signals.Count)
                    return false;

                TraceSignal trNode = trec.Signals[index];
                TraceBuffer tb = trNode.Buffer;
                tb.Clear();

                XmlAttribute attStartTimeStamp = nodeTmp.Attributes.GetNamedItem("StartTimeStamp") as XmlAttribute;
                if (attStartTimeStamp != null)
                {
                    try
                    {
                        // StartTimeStamp of the old layout is stored as the trigger timestamp.
                        trec.Status.ulTriggerTimeStamp = UInt64.Parse(attStartTimeStamp.InnerText);
                    }
                    catch
                    {
                        trec.Status.ulTriggerTimeStamp = 0;
                    }
                }

                XmlNode valuesNode = null, timestampsNode = null;
                foreach (XmlNode tvChild in nodeTmp.ChildNodes)
                {
                    if (tvChild.Name == "Timestamps")
                        timestampsNode = tvChild;
                    if (tvChild.Name == "Values")
                        valuesNode = tvChild;
                }
                // A variable without both lists ends the load at once with true, skipping later
                // variables and RefillFPlot.
                if (valuesNode == null || timestampsNode == null)
                    return true;

                String stValues = valuesNode.InnerText;
                String stTimestamps = timestampsNode.InnerText;

                // anzahl von samples prüfen, ob es sie gibt und ob sie auch identisch sind
                String[] stSampleArray = stValues.Split(new char[] { ',' });
                String[] stTimestampArray = stTimestamps.Split(new char[] { ',' });
                if (stSampleArray.Length != stTimestampArray.Length)
                    return false;

                for (int j = 0; j < stTimestampArray.Length; ++j)
                {
                    UInt64 ulTimestamp = 0;
                    try
                    {
                        ulTimestamp = UInt64.Parse(stTimestampArray[j]);
                    }
                    catch
                    {
                        break;
                    }
                    TraceSample? o = TraceSample.CreateTraceBufferItem(ulTimestamp, stSampleArray[j]);
                    if (!o.HasValue)
                        return false;
                    tb.AddSample(o.Value);
                }
            }

            RefillFPlot();
            return true;
        }

        /// <summary>
        /// Returns false only when the file cannot be opened; lines end with CRLF and fields are
        /// separated by spaces, with a header of profile and trace name, project path, and the time
        /// unit followed by names of signals that have samples.
        /// </summary>
        private bool SaveASCIITraceValues(String stFileName)
        {
            // try to open file first
            TextWriter writer = null;
            try
            {
                writer = new StreamWriter(stFileName, false);
            }
            catch
            {
                return false;
            }

            // create header information
            writer.Write(
                PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.ActiveProfileName);
            writer.Write(" Trace: ");
            writer.Write(GetObjectToRead().Name);
            writer.Write("\r\n");
            writer.Write(PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Path);
            writer.Write("\r\n");
            string stTimeUnit = Record.MicroSeconds ? "µs" : "ms";
            writer.Write(String.Format(Strings.Timestamp_1, stTimeUnit));
            writer.Write(" ");

            // store all signals with valid sample data
            List<TraceBuffer> buffers = new List<TraceBuffer>();
            foreach (TraceSignal trvar in Record.Signals)
            {
                TraceBuffer buffer = trvar.Buffer;
                if (buffer.SampleCount != 0)
                {
                    buffers.Add(buffer);
                    writer.Write(trvar.VariableName);
                    writer.Write(" ");
                }
            }
            writer.Write("\r\n");

            // store sample values and timestamps
            int[] indices = new int[buffers.Count];
            // Merges the buffers by time: each row takes the lowest pending timestamp, buffers
            // with a sample at it write the value and advance, and the rest write "". A at 0,10
            // and B at 0,5 give rows 0 a b, 5 "" b, 10 a "".
            do
            {
                // evaluate lowest time stamp and increment state machine below
                bool bEnd = true;
                UInt64 ulMinTimeStamp = UInt64.MaxValue;
                for (int i = 0; i != buffers.Count; ++i)
                {
                    TraceBuffer buffer = buffers[i];
                    int nIndex = indices[i];
                    IList<TraceSample> samples = buffer.Samples;
                    if (nIndex == samples.Count)
                        continue;
                    if (samples[nIndex].TimeStamp <= ulMinTimeStamp)
                    {
                        ulMinTimeStamp = samples[nIndex].TimeStamp;
                        bEnd = false;
                    }
                }

                // check if end is reached
                if (bEnd)
                    break;

                // write samples or dummies
                writer.Write(ulMinTimeStamp.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                writer.Write(" ");
                for (int i = 0; i != buffers.Count; ++i)
                {
                    TraceBuffer buffer = buffers[i];
                    int nIndex = indices[i];
                    IList<TraceSample> samples = buffer.Samples;
                    if (nIndex != samples.Count && samples[nIndex].TimeStamp == ulMinTimeStamp)
                    {
                        writer.Write(FormatASCII(samples[nIndex].Value));
                        ++indices[i];
                    }
                    else
                        writer.Write("\"\"");
                    if (i + 1 != buffers.Count)
                        writer.Write(" ");
                }
                writer.Write("\r\n");
            }
            while (true);

            writer.Flush();
            writer.Close();

            return true;
        }

        /// <summary>
        /// Writes a "Trace" root with the configuration and then the values, the layout LoadXML
        /// reads back; an existing file is overwritten.
        /// </summary>
        void SaveTraceXML(String stFileName)
        {
            XmlDocument doc = new System.Xml.XmlDocument();
            XmlNode node = doc.CreateElement("Trace");
            doc.AppendChild(node);

            SaveTraceConfiguration(node, doc);
            SaveTraceValues(node, doc);

            // ---- save xml to file stream
            FileStream outstream = File.Open(stFileName, FileMode.Create, FileAccess.Write, FileShare.None);
            doc.Save(outstream);
            outstream.Close();
        }

        /// <summary>
        /// Round-trip format in the invariant culture, so values always use a decimal point and
        /// parse back to the same double.
        /// </summary>
        public static String FormatASCII(double d)
        {
            return string.Format(
                System.Globalization.NumberFormatInfo.InvariantInfo, "{0:R}", d);
        }

        private void SaveTraceValues(XmlNode node, XmlDocument xmlDocument)
        {
            XmlElement elTraceData = xmlDocument.CreateElement("TraceData");
            // The Version attribute makes LoadTraceValues take the new layout instead of the old
            // one.
            elTraceData.SetAttribute("Version", "1.0.0.0");
            node.AppendChild(elTraceData);

            XmlElement elTraceRecord = xmlDocument.CreateElement("TraceRecord");
            elTraceData.AppendChild(elTraceRecord);

            XmlElement elTriggerState = xmlDocument.CreateElement("TriggerState");
            elTriggerState.InnerText = ((int)Record.Status.tsTriggerState).ToString();
            elTraceRecord.AppendChild(elTriggerState);

            XmlElement elTraceStart = xmlDocument.CreateElement("StartTime");
            elTraceStart.InnerText = Record.Status.ulTraceStartTimeStamp.ToString();
            elTraceRecord.AppendChild(elTraceStart);

            XmlElement elTriggerStartDate = xmlDocument.CreateElement("TriggerStartDate");
            elTriggerStartDate.InnerText = Record.Status.dtTriggerStartDate.ToString();
            elTraceRecord.AppendChild(elTriggerStartDate);

            XmlElement elTriggerSampleIndex = xmlDocument.CreateElement("TriggerTimeStamp");
            elTriggerSampleIndex.InnerText = Record.Status.ulTriggerTimeStamp.ToString();
            elTraceRecord.AppendChild(elTriggerSampleIndex);

            // History is written as a comma list, e.g. [10, 20] gives "10,20", and only when it
            // has entries.
            if (Record.Status.alTriggerTimeStampHistory != null && Record.Status.alTriggerTimeStampHistory.Count > 0)
            {
                string s = string.Empty;
                for (int i = 0; i < Record.Status.alTriggerTimeStampHistory.Count; ++i)
                {
                    s += Record.Status.alTriggerTimeStampHistory[i].ToString();
                    if (i != Record.Status.alTriggerTimeStampHistory.Count - 1)
                        s += ",";
                }
                XmlElement elTriggerHistory = xmlDocument.CreateElement("TriggerHistory");
                elTriggerHistory.InnerText = s;
                elTraceRecord.AppendChild(elTriggerHistory);
            }

            // only save trace data if there is any
            foreach (TraceSignal trvar in Record.Signals)
            {
                TraceBuffer tageo = trvar.Buffer;
                if (tageo == null || tageo.SampleCount == 0)
                    continue;

                XmlElement elTraceVariable = xmlDocument.CreateElement("TraceVariable");
                elTraceVariable.SetAttribute("VarName", trvar.VariableName);
				elTraceVariable.SetAttribute("VariableIndex", "0"); // set but never read!
                elTraceVariable.SetAttribute("Type", typeof(double).ToString());
                elTraceRecord.AppendChild(elTraceVariable);

                // create xml strings for samples and timestamps
                StringWriter sw = new StringWriter();
                StringWriter sw2 = new StringWriter();
                IList<TraceSample> trsamples = tageo.Samples;
                for (int i = 0; i < trsamples.Count; ++i)
                {
                    TraceSample trsample = trsamples[i];
                    sw2.Write(trsample.TimeStamp.ToString());
                    sw.Write(FormatASCII(trsample.Value));

                    if (i != tageo.SampleCount - 1)		// last item needs no , separator
                    {
                        sw2.Write(",");
                        sw.Write(",");
                    }
                }

                XmlElement elValues = xmlDocument.CreateElement("Values");
                elValues.InnerText = sw.ToString();

                XmlElement elTimeStamps = xmlDocument.CreateElement("Timestamps");
                elTimeStamps.InnerText = sw2.ToString();

                elTraceVariable.AppendChild(elValues);
                elTraceVariable.AppendChild(elTimeStamps);
            }
        }

        /// <summary>
        /// Serialises the trace object with the archive writer into a UTF-16 memory stream, parses
        /// it again and imports its top-level elements under "TraceConfiguration", where
        /// LoadTraceConfiguration reads the first child back.
        /// </summary>
        private void SaveTraceConfiguration(XmlNode node, XmlDocument xmlDocument)
        {
            if (m_metaObject == null)
                GetObjectToRead();

            ITraceObject to = m_metaObject.Object as ITraceObject;

            XmlElement config = xmlDocument.CreateElement("TraceConfiguration");
            node.AppendChild(config);

            MemoryStream stream = new MemoryStream();
            IArchiveWriter archiveWriter = ConfH.CreateInst<IArchiveWriter>(GUID_XMLARCHIVEWRITER);
            archiveWriter.Initialize(stream, System.Text.Encoding.Unicode);
            archiveWriter.Save(to);

            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            XmlDocument serializedConfiguration = new XmlDocument();
            serializedConfiguration.LoadXml(reader.ReadToEnd());

            foreach (XmlNode nodeTmp in serializedConfiguration.ChildNodes)
                if (nodeTmp.NodeType == XmlNodeType.Element)
                    config.AppendChild(xmlDocument.ImportNode(nodeTmp, true));
        }

        /// <summary>
        /// Filters the context menu down to commands in the trace category, using
        /// ICommandManager3's lookup when the command manager offers it.
        /// </summary>
        private bool ContextMenuCallback(Guid gdCmd)
        {
            ICommand cmd = PELTELOR.ElreVia.Core.SystemInstances.Engine.CommandManager.GetCommand(gdCmd);
            if (cmd == null)
                return false;
            Guid cat;
            if (SystemInstances.Engine.CommandManager is ICommandManager3)
                cat = ((ICommandManager3)SystemInstances.Engine.CommandManager).GetCommandCategory(gdCmd);
            else
                cat = cmd.Category;
            return cat == TraceCommandCategory.TypeGuid;
        }

        private void Trace_MouseUp(object sender, MouseEventArgs e)
        {
            // Only the right button opens the menu, at the click position within the plotter.
            if (e.Button == MouseButtons.Right)
                PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.DisplayContextMenu(Guid.Empty,
                    null, ContextMenuCallback, (Control)sender, new Point(e.X, e.Y));
        }
        #endregion
        #region View Settings

        public void ResetViewSettings()
		{
			m_plotter.ResetViewSettings();
		}

		public bool ViewSettingsEqualToConfig()
		{
			return Record.ViewSettingsEqualToConfig();
		}

		/// <summary>
		/// Orders the first two cursors by x; with one cursor the second entry is null, with none
		/// both are, and further cursors are ignored.
		/// </summary>
		Pair<FCursor, FCursor> GetCursorsSorted()
		{
			FCursor c1 = null, c2 = null;
			IList<FCursor> cursors = m_plotter.FCursors;

			if (cursors.Count > 0)
			{
				c1 = cursors[0];
				if (cursors.Count > 1)
				{
					c2 = cursors[1];
					if (c1.GetXCoord() > c2.GetXCoord())
					{
						c1 = cursors[1];
						c2 = cursors[0];
					}
				}
			}

			Debug.Assert(c2 == null || c1 != null);
			return Fun.Pair(c1, c2);
		}

		/// <summary>
		/// Cursors at 100 and 250 give the time label with 100, then " - 250 (Δ 150)", each value
		/// formatted by TimeToStr.
		/// </summary>
		public string GetCursorTimeString()
		{
			Pair<FCursor, FCursor> p = GetCursorsSorted();

			StringBuilder sbCursorPos = new StringBuilder();

			if (p.first != null)
				sbCursorPos.AppendFormat("{0}{1}", Strings.Time, TimeToStr(p.first.GetXValue()));
			if (p.first != null && p.second != null)
				sbCursorPos.AppendFormat(" - {0} (\u0394 {1})",
					TimeToStr(p.second.GetXValue()),
					TimeToStr(p.second.GetXValue() - p.first.GetXValue()));

			return sbCursorPos.ToString();
		}

		void Config_Click(object sender, EventArgs e, EditAction ea)
		{
			OpenConfiguration(ea);
		}

		/// <summary>
		/// The dialog edits a clone, so Cancel leaves the record untouched; OK applies the clone
		/// through ApplyConfigChanges.
		/// </summary>
		public void OpenConfiguration(EditAction ea)
		{
			IMetaObject mo = GetObjectToRead();
			if (mo == null)
				return;

			TraceRec trClone = new TraceRec(this.Record);
			using (TraceConfigDialog rTraceConfigDialog = new TraceConfigDialog(trClone, this, ea))
			{
				DialogResult rResult = rTraceConfigDialog.ShowDialog(this);
				if (rResult == DialogResult.OK)
					ApplyConfigChanges(trClone);
			}
		}

		public void SharedConnectDeviceTrace()
		{
			// Only valid for device traces; application traces get InvalidOperationException.
			if (!IsDeviceTrace())
				throw new InvalidOperationException();
			Manager.SharedConnect(this);
		}

		void ApplyConfigChanges(TraceRec trClone)
		{
			// The clone replaces the working record inside the modify step of the general
			// overload.
			ApplyConfigChanges(delegate()
			{
				this._trRecord = trClone;
			});
		}

		void ApplyConfigChanges(Proc0 modifyRec)
		{
			// Without a writable object nothing is modified, the modify step included.
			ITraceObject5 to = GetTraceObject(true);
			if (to == null)
				return;

			// remember settings state before modification
			bool bViewSettingsDefault = this._trRecord.ViewSettingsEqualToConfig();
			bool bOldMicroseconds = this._trRecord.MicroSeconds;

			// modify whatever part of the record
			modifyRec();

			bool bMicroseconds = this._trRecord.MicroSeconds;
			if (bViewSettingsDefault)
				this._trRecord.ResetViewSettings();
			// Buffers are resized for the possibly new time unit before the status is converted.
			this._trRecord.ResizeTraceBuffers(_trRecord.MicroSeconds);

			// time unit changed? convert trigger history etc
			if (bOldMicroseconds != bMicroseconds)
			{
				ITraceMgrStatus ts = this._trRecord.Status;
				if (bMicroseconds)
				{
					List<UInt64> als = ts.alTriggerTimeStampHistory;
					List<UInt64> alsNew = new List<UInt64>();
					if (als != null)
					{
						foreach (UInt64 ulTime in als)
							alsNew.Add(MillisToMicros(ulTime));
					}
					ts.alTriggerTimeStampHistory = alsNew;
					ts.ulTraceStartTimeStamp = MillisToMicros(ts.ulTraceStartTimeStamp);
					ts.ulTriggerTimeStamp = MillisToMicros(ts.ulTriggerTimeStamp);
				}
				else
				{
					List<UInt64> als = ts.alTriggerTimeStampHistory;
					List<UInt64> alsNew = new List<UInt64>();
					if (als != null)
						foreach (UInt64 ulTime in als)
							alsNew.Add(MicrosToMillis(ulTime));
					ts.alTriggerTimeStampHistory = alsNew;
					ts.ulTraceStartTimeStamp = MicrosToMillis(ts.ulTraceStartTimeStamp);
					ts.ulTriggerTimeStamp = MicrosToMillis(ts.ulTriggerTimeStamp);
				}
			}

			// The changed record is written back and the view refreshed.
			ModifyObject();
		}

		/// <summary>
		/// Rounds half up: 1500499 gives 1500 and 1500500 gives 1501.
		/// </summary>
		static UInt64 MicrosToMillis(UInt64 ulMicros)
		{
			return (ulMicros + 500) / 1000;
		}

		static UInt64 MillisToMicros(UInt64 ulMillis)
		{
			return ulMillis * 1000;
		}
		#endregion

		#region Export Trace Files (Samples as XML or ASCII, Config as CSV)

		/// <summary>
		/// Only an exact ".txt" extension writes text, since the comparison is case-sensitive; any
		/// other name writes XML, and a text file that cannot be opened becomes an IOException.
		/// </summary>
		public void SaveTrace(string stFileName)
		{
			string stExtension = Path.GetExtension(stFileName);
			if (stExtension == ".txt")
			{
				if (!SaveASCIITraceValues(stFileName))
					throw new IOException(String.Format("Cannot open file '{0}' for writing.", stFileName));
			}
			else
				SaveTraceXML(stFileName);
		}

		public void ExportSymbolicTraceConfig(string stFileName)
		{
			if (m_metaObject == null)
				GetObjectToRead();

			// A device trace takes the application name from its record, an application trace from
			// the helper.
			string stApplication = this.IsDeviceTrace() ? this.Record.Record.stApplicationName :
				Helper.GetApplicationName(GetObjectToRead());

			StringBuilder sb = new StringBuilder();
			// The CSV is built in memory first, so on error nothing is written and the error is
			// shown instead of thrown.
			string stError = WriteCSV.SaveSymbolicConfig(
				sb, stApplication, this.GetPacketName(), this.Record, DetermineType);

			if (stError != "")
			{
				string stMsg = String.Format(Strings.Err_Creating_Symbolic_TraceCfg_1, stError);
				SystemInstances.Engine.MessageService.Error(stMsg);
				return;
			}

			using (TextWriter tw = new StreamWriter(stFileName, false, Encoding.ASCII))
				tw.Write(sb.ToString());
		}

		Pair<IType, String> DetermineType(String stVarName)
		{
			String stError;
			IType type = DetermineTypeS(GetObjectToRead(), stVarName, out stError);
			return Fun.Pair(type, stError);
		}

		/// <summary>
		/// Names that parse as a ParamLoc are rejected with an error; otherwise
		/// ConfH.IsTraceVariable supplies the type or the error, and success leaves stError empty.
		/// </summary>
		static IType DetermineTypeS(IMetaObject moTrace, String stVarName, out String stError)
		{
			IType type;

			ParamLoc p = ParamLoc.Parse(stVarName);
			if (p != null)
			{
				stError = PELTELOR.ElreVia.Trace.Strings.Err_Param_In_Symbolic_TraceCfg;
				return null;
			}

			if (!ConfH.IsTraceVariable(moTrace, stVarName, true, out type,
					out stError))
				return null;

			Debug.Assert(type != null);

			stError = "";
			return type;
		}
		#endregion

		#region Layout Event Handlers

		/// <summary>
		/// The position is stored per object and restored in OnLoad; the cursor timer, paused while
		/// dragging, resumes only if cursors exist.
		/// </summary>
		private void OnSplitterMoved(object sender, SplitterEventArgs e)
		{
			UserProjectOptions.SetSplitterPosition(
				this.ObjectGuid, _splitter.SplitPosition);
			m_tCursorTimer.Enabled = GetNumFCursors() != 0;
		}

		private void OnSplitterMoving(object sender, SplitterEventArgs e)
		{
			m_tCursorTimer.Enabled = false;
		}

		#endregion // Layout Event Handlers

		#region Signal Pane event handlers

		/// <summary>
		/// Delete needs a selected signal in an application trace; show/hide is enabled for a
		/// hidden selection or when more than one signal is visible, so the last visible signal
		/// cannot be hidden.
		/// </summary>
		private void contextMenuSignalPane_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			TraceSignal segSel = m_signalPane.GetSelectedSignal();
			bool bIsDevTrace = IsDeviceTrace();
			_tsmiConfiguration.Enabled = true;
			_tsmiDeleteVariable.Enabled = segSel != null && !bIsDevTrace;
			_tsmiAddVariable.Enabled = !bIsDevTrace; // add signal is alwas possible unless device trace
			_tsmiShowHideVariable.Checked = segSel != null && segSel.Visible;
			_tsmiShowHideVariable.Enabled = segSel != null && (!segSel.Visible || Record.VisibleVariablesCount > 1);
			_tsmiAppearance.Enabled = segSel != null;
		}

		private void tsmiAddVariable_Click(object sender, EventArgs e)
		{
			AddVariable();
		}

		private void tsmiDeleteVariable_Click(object sender, EventArgs e)
		{
			if (IsDeviceTrace())
				return;

			// The pane drops the selection first; nothing happens without one.
			TraceSignal segSel = m_signalPane.RemoveSelectedSignal();
			if (segSel == null)
				return;

			// Changing the signal set ends the acquisition, and polling is not restarted here; the
			// shorter record is written into the object and the view rebuilt.
			StopPeriodicRefresh();
			Logout();
			Record.Signals.Remove(segSel);
			ResetStatus();

			ITraceObject6 to = GetTraceObject(true);
			if (to != null)
			{
				to.Record = Record.Record;
				ConfigChanged();
			}
		}

		/// <summary>
		/// Needs a writable object; visibility is toggled, the pane refilled with the current
		/// cursor state, and the change written back through ModifyObject.
		/// </summary>
		private void tsmiShowHideVariable_Click(object sender, EventArgs e)
		{
			TraceSignal ts = m_signalPane.GetSelectedSignal();
			if (ts != null)
			{
				ITraceObject6 to = GetTraceObject(true);
				if (to != null)
				{
					ts.Visible = !ts.Visible;
					m_signalPane.Refill(m_gdObj, Record, new GetCursorValueStringT(GetFCursorValueString),
						GetNumFCursors() != 0);
					ModifyObject();
				}
			}
		}

		private void tsmiAppearance_Click(object sender, EventArgs e)
		{
			TraceSignal ts = m_signalPane.GetSelectedSignal();

			if (ts == null)
				return;

			// In single channel mode a full record clone is edited; in multi-channel mode only a
			// clone of the selected signal's Y axis settings is, assigned to the live variable
			// inside ApplyConfigChanges.
			if (!this.MultiChannel)
			{
				TraceRec trClone = new TraceRec(this.Record);
				using (EditAppearanceDialog ead = new EditAppearanceDialog(trClone))
				{
					if (ead.ShowDialog(this) == DialogResult.OK)
						this.ApplyConfigChanges(trClone);
				}
			}
			else
			{
				List<IAxisSettings2> acs = new List<IAxisSettings2>();
				acs.Add((IAxisSettings2)(((ICloneable)ts.Variable.YAxisSettings).Clone()));
				using (VariableAppearanceDialog ead = new VariableAppearanceDialog(acs))
				{
					if (ead.ShowDialog(this) == DialogResult.OK)
					{
						Proc0 rFunc = delegate()
						{
							ts.Variable.YAxisSettings = acs[0];
						};
						this.ApplyConfigChanges(rFunc);
						ModifyObject();
					}
				}
			}
		}

		private void tsmiConfiguration_Click(object sender, EventArgs e)
		{
			OpenConfiguration(EditAction.None);
		}
		#endregion

		#region Toolbar handler functions

		public int GetNumFCursors()
		{
			return m_plotter.FCursors.Count;
		}

		/// <summary>
		/// The first cursor goes to the horizontal middle, later ones 20 pixels right of the first:
		/// width 800 gives 400, then 420.
		/// </summary>
		public void AddFCursor()
		{
			if (GetNumFCursors() == 0)
				m_plotter.AddFCursor(m_plotter.ClientSize.Width / 2);
			else
				m_plotter.AddFCursor(m_plotter.FCursors[0].GetXCoord() + 20);
		}

		/// <summary>
		/// Only transitions to and from zero matter: the pane is refilled with or without the
		/// cursor column and the cursor timer toggled; going from one cursor to two changes nothing
		/// here.
		/// </summary>
		void OnFCursorsChanged(object sender, EventArgsFCursor e)
		{
			if (e.NumNow == 0)
			{
				m_tCursorTimer.Enabled = false;
				m_signalPane.Refill(m_gdObj, Record, new GetCursorValueStringT(GetFCursorValueString),
					false);
			}
			else if (e.NumBefore == 0)
			{
				m_tCursorTimer.Enabled = true;
				m_signalPane.Refill(m_gdObj, Record, new GetCursorValueStringT(GetFCursorValueString),
					true);
			}
		}

		public void RemoveFCursors()
		{
			// Works on a copy because removing a cursor changes the plotter's list.
			List<FCursor> l = new List<FCursor>(m_plotter.FCursors);
			foreach (FCursor cursor in l)
				m_plotter.RemoveFCursor(cursor);
		}

		public IList<FCursor> FCursors
		{
			get
			{
				return m_plotter.FCursors;
			}
		}

		public void Stretch()
		{
			m_plotter.StretchTime();
		}

		public void Compress()
		{
			m_plotter.CompressTime();
		}

		public bool CanStretch() { return m_plotter.CanStretchTime(); }
		public bool CanCompress() { return m_plotter.CanCompressTime(); }

		public string GetFCursorValue(ITraceVariable tv)
		{
			// Signals are matched by guid; a variable not in the record gives "".
			foreach (TraceSignal trvar in Record.Signals)
				if (trvar.guid == tv.guid)
					return GetFCursorValueString(trvar);
			return "";
		}

		/// <summary>
		/// Looks up each cursor time in the buffer via FindPrevSampleByTime; two cursors give
		/// "v1/v2/Δd" with d = v2 - v1, e.g. 3/5/Δ2, and if only the second lookup found a sample
		/// it is shown alone.
		/// </summary>
		string GetFCursorValueString(TraceSignal ts)
		{
			TraceBuffer tb = ts.Buffer;
			Pair<FCursor, FCursor> p = GetCursorsSorted();
			if (p.first == null)
				return "";

			TraceSample? s1 = null;
			TraceSample? s2 = null;
			if (p.first != null && p.second != null)
			{
				s1 = FindPrevSampleByTime(tb, p.first.GetXValue());
				s2 = FindPrevSampleByTime(tb, p.second.GetXValue());
			}
			else
				s1 = FindPrevSampleByTime(tb, p.first.GetXValue());

			if (s2.HasValue && !s1.HasValue)
			{
				s1 = s2;
				s2 = null;
			}

			StringBuilder sb = new StringBuilder();
			// The type class decides the format: REAL values are shown at single precision.
			TypeClass tc = ((ITraceMgrVariable)ts.Variable).tmiVariableInfo.tcTypeClass;
			if (s1.HasValue)
				sb.Append(GetDisplayValueString(s1.Value.Value, tc));
			if (s1.HasValue && s2.HasValue)
			{
				sb.Append('/');
				sb.Append(GetDisplayValueString(s2.Value.Value, tc));
				string stDiff = GetDiffString(s2.Value.Value, s1.Value.Value, tc);
				if (stDiff != null && stDiff != String.Empty)
				{
					sb.Append("/\u0394");
					sb.Append(stDiff);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// The cursor time is in microseconds; a millisecond buffer divides by 1000 before
		/// flooring, so 2500.7 becomes 2 there and 2500 in a microsecond buffer.
		/// </summary>
		static TraceSample? FindPrevSampleByTime(TraceBuffer tb, double dTimeMicros)
		{
			return tb.FindItem((UInt64)
				Math.Floor(tb.MicroSeconds ? dTimeMicros : dTimeMicros / 1000));
		}

		static string GetDisplayValueString(double d, TypeClass tc)
		{
			if (tc == TypeClass.REAL)
				return CnfH.ValueToStrFree<float>((float)d, FPTraitsFloat.Inst);
			else
				return CnfH.ValueToStrFree<double>(d, FPTraitsDouble.Inst);
		}

		/// <summary>
		/// The difference is computed in double and formatted like a value.
		/// </summary>
		static string GetDiffString(double d1, double d2, TypeClass tc)
		{
			return GetDisplayValueString(d1 - d2, tc);
		}

		public bool CanAutoFit
		{
			get
			{
				return m_plotter.CanAutoFit;
			}
		}

		public void AutoFit()
		{
			m_plotter.AutoFit();
		}

		private void m_llAddVariable_LinkClicked(object sender,
			System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			AddVariable();
		}

		private void m_llConfiguration_LinkClicked(object sender,
			System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			OpenConfiguration(EditAction.None);
		}

		/// <summary>
		/// Does nothing for device traces, whose signal set comes from the device.
		/// </summary>
		public void AddVariable()
		{
			if (!IsDeviceTrace())
				OpenConfiguration(EditAction.AddVariable);
		}
		#endregion

	}
}
