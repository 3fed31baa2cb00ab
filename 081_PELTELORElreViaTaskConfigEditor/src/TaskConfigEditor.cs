/*
 * Hosts a task configuration as a document editor with three tabs: root settings, system events
 * and monitoring. SetObject binds the editor to a project handle and object GUID. _metaObject
 * caches either a read copy or a modify copy, and GetObjectToRead, GetObjectToModify, Reload and
 * Save all share that cache. OnLoad subscribes to device, login/logout and download events and
 * OnHandleDestroyed removes them again. These handlers start or stop monitoring whenever the
 * object's parent application goes online, goes offline or is downloaded. A nested print painter
 * renders the target's task limits and the system event list as text lines across pages.
 */
#region ---- 名前空間のインポート ---------------------------------------

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.OnlineUI;   
using PELTELOR.ElreVia.TaskConfig;

#endregion

namespace PELTELOR.ElreVia.TaskConfigEditor
{
	#region ---- TaskConfigEditor -------------------------------------------------

	/// <summary>
	/// JobConfig-Editor
	/// </summary>
	[TypeGuid("{00384AE8-6578-417f-8DA6-A948331DB309}"),
        AssociatedOnlineHelpTopic("core.taskconfigeditor.editor.chm::/core_taskconfigeditor_editor_home.htm")]

	public class TaskConfigEditor : UserControl, IEditor, IEditorView, IView, IPrintable
	{
		#region -- Fields --

		/// <summary>
		/// Cached meta object, either a read copy or a modify copy; null forces the next access to
		/// load it again.
		/// </summary>
		IMetaObject _metaObject;
        /// <summary>
        /// Stays -1 until SetObject supplies a real handle.
        /// </summary>
        private int _nProjectHandle = -1;
		private Guid _objectGuid = Guid.Empty;

        /// <summary>
        /// Decided in SetObject; it controls whether the system-events tab stays and whether that
        /// window takes part in monitoring.
        /// </summary>
        private bool _bShowSysEventWindow = false;
        /// <summary>
        /// Guard flag that makes StartMonitoring and StopMonitoring do nothing when repeated.
        /// </summary>
        private bool _bMonitoring = false;
        public bool Monitoring { get { return _bMonitoring; } }

        // create root tab in constructor
        private TaskRootWindow _rootWindow;
        // create system-events tab in constructor
        private SysEventsConfigWindow _syseventsWindow;
        // create monitor tab in constructor
        private MonitorWindow _monitorWindow;

        /// <summary>
        /// The pages are kept in fields so the system-events page can be removed and later tested
        /// with Contains in Select and Dispose.
        /// </summary>
        private TabPage _rootTab;
        private TabPage _syseventsTab;
        private TabPage _monitorTab;

        /// <summary>
        /// Target capabilities read once in SetObject.
        /// </summary>
        private ITargetTaskInfo _targetTaskInfo;

        /// <summary>
        /// Returned by GetSelection to mean no selection.
        /// </summary>
        public static readonly long ID_INVALID = -1L;
		#endregion      

		#region Constructor and disposer

		/// <summary>
		/// Tab order is root, system events, monitor, and the root tab is selected first; tab
		/// titles are fetched from the engine's resource manager, so the engine must be up before
		/// construction.
		/// </summary>
		public TaskConfigEditor()
		{
			InitializeComponent();

			_rootWindow = new TaskRootWindow();
            _syseventsWindow = new SysEventsConfigWindow();
            _monitorWindow = new MonitorWindow();

            _rootWindow.Dock = DockStyle.Fill;
            _syseventsWindow.Dock = DockStyle.Fill;
            _monitorWindow.Dock = DockStyle.Fill;

            _rootTab = new TabPage(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TabnameTaskConfigRoot"));
            _syseventsTab = new TabPage(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TabNameSysEvents"));
            _monitorTab = new TabPage(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TabNameMonitor"));

            _rootTab.Controls.Add(_rootWindow);
            _syseventsTab.Controls.Add(_syseventsWindow);
            _monitorTab.Controls.Add(_monitorWindow);
            
            _tabControl.TabPages.Add(_rootTab);
            _tabControl.TabPages.Add(_syseventsTab);
            _tabControl.TabPages.Add(_monitorTab);

            _tabControl.SelectedTab = _rootTab;
		}
     
        #endregion

        #region ObjectGuid-Handling

        /// <summary>
        /// Two editors are equal when they point at the same project handle and object GUID,
        /// whatever is cached; GetHashCode XORs the same two fields so both stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            TaskConfigEditor ed = obj as TaskConfigEditor;
            return ed != null && _nProjectHandle == ed._nProjectHandle && _objectGuid == ed._objectGuid;
        }
	    
        public override int GetHashCode()
        {
            return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
        }

        public int ProjectHandle { get { return _nProjectHandle; } }
        public Guid ObjectGuid { get { return _objectGuid; } }

        /// <summary>
        /// Sets a new IMetaObject
        /// </summary>
        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            // Handle and GUID must be set, and the old cache cleared, before the windows bind,
            // because binding reads the object through this editor.
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _metaObject = null;

            _rootWindow.SetEditor(this);
            _monitorWindow.SetEditor(this);

            ITaskConfigObject2 tco = GetTaskConfigObject(false) as ITaskConfigObject2;
            _targetTaskInfo = tco.GetITargetTaskInfo();
            _bShowSysEventWindow = false;

            // Example: the object's own system-event list is empty but the target's
            // ITargetTaskInfo6 list has 3 entries, so the tab is kept; without ITaskConfigObject4
            // support it is always dropped.
            if (tco is ITaskConfigObject4)
            {
                ITaskConfigObject4 tco4 = tco as ITaskConfigObject4;
                ITargetTaskInfo6 tt4 = _targetTaskInfo as ITargetTaskInfo6;
                if (tco4.SystemEventList.Count > 0 || (tt4 != null && tt4.SystemEventList.Count > 0))
                {
                    _bShowSysEventWindow = true;
                }
            }

            // Once removed, the page is not added again by a later SetObject call on this
            // instance.
            if (_bShowSysEventWindow)
            {
                _syseventsWindow.SetEditor(this);
            }
            else
            {
                // remove system event tab if nothing to show
                _tabControl.TabPages.Remove(_syseventsTab);
            }
        }

        /// <summary>
        /// Drops a cached read copy (the assertion expects no pending modify copy), loads a fresh
        /// one, then rebinds the root and system-events windows; the monitor window is not rebound.
        /// </summary>
        public void Reload()
        {
            if (_metaObject != null)
            {
                System.Diagnostics.Debug.Assert(!_metaObject.IsToModify);
                _metaObject = null;
            }
            GetObjectToRead();

            _rootWindow.SetEditor(this);
            _syseventsWindow.SetEditor(this);
        }

        /// <summary>
        /// Loads lazily and returns the cache as is, even when it holds a modify copy.
        /// </summary>
        public IMetaObject GetObjectToRead()
        {
            if (_metaObject == null)
            {
                _metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
            }
            return _metaObject;
        }

        /// <summary>
        /// Reuses the cache only if it is already a modify copy; otherwise it replaces the cache
        /// with a modify copy. Any exception yields null and leaves the previous cache in place.
        /// </summary>
        public IMetaObject GetObjectToModify()
        {
            try
            {
                if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
                {
                    return _metaObject;
                }

                _metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
                return _metaObject;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Holt das JobConfig-Objekt. Liegt es im Lesemodus vor, wird abhängig von
        /// dem Parameter eine Kopie angelegt.
        /// </summary>
        internal ITaskConfigObject GetTaskConfigObject(bool bToModify)
        {
            // Yields null when no meta object can be obtained; the cast throws if the object is
            // not a task configuration.
            IMetaObject metaObject;
            if (bToModify)
            {
                metaObject = GetObjectToModify();
            }
            else
            {
                metaObject = GetObjectToRead();
            }

            if (metaObject == null)
            {
                return null;
            }

            return (ITaskConfigObject)metaObject.Object;
        }		
        #endregion


		#region IEditor Members

		/// <summary>
		/// Acts only when the cache holds a modify copy. Both windows write their state into the
		/// object first, so the handover to the object manager includes their edits; clearing the
		/// cache then makes the next read load again.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
			{    
                _rootWindow.Save(bCommit);
                _syseventsWindow.Save(bCommit);

				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, Editor);
				_metaObject = null;
			}
		}
        #endregion      

		#region IEditorView Members
        
        public Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// The tab control is the single pane this view exposes.
		/// </summary>
		public System.Windows.Forms.Control[] Panes
		{
			get
			{
				System.Windows.Forms.Control[] ctrls = new System.Windows.Forms.Control[1];
                ctrls[0] = _tabControl;
				return ctrls;
			}
		}

		public string Caption
		{
			get
			{
				// Reads the stub name on every access, so a rename shows without rebinding.
				return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
			}
		}

		public string Description
		{
			get
			{
                return SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid);
			}
		}

		public Icon SmallIcon
		{
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.TaskConfigEditor.Resources.TaskConfigEditor.ico"); }
		}

		public Icon LargeIcon
		{
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.TaskConfigEditor.Resources.TaskConfigEditorLarge.ico"); }
		}

		/// <summary>
		/// No standard command is supported, so ExecuteStandardCommand is never expected to act.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
            return false;         
		}

        public void ExecuteStandardCommand(Guid commandGuid)
		{
		}

		/// <summary>
		/// The editor can only be docked as a document.
		/// </summary>
		public DockingPosition DefaultDockingPosition { get { return DockingPosition.Document; } }
		public DockingPosition PossibleDockingPositions { get { return DockingPosition.Document; } }

        public IEditor Editor
		{
            get { return this; }
		}

		public void Mark(long nPosition, int nLength, object tag)
		{
		}

		public void UnmarkAll(object tag)
		{
		}

		/// <summary>
		/// Selects the system event at the given position
		/// Long values are being cast to short values !
		/// </summary>
		/// <param name="lPosition">the event position</param>
		/// <param name="nLength">length</param>
		public void Select(long lPosition, int nLength)
		{
			// Example: Select(2, 1) switches to the system-events tab and selects event 2, while
			// any position of 0 or below, or a zero length, is ignored.
			if (lPosition <= 0 || nLength == 0)
			{
				return;
			}

            // Does nothing when the system-events page was removed in SetObject.
            if (_syseventsWindow != null && _tabControl.TabPages.Contains(_syseventsTab))
            {
                _tabControl.SelectedTab = _syseventsTab;
                _syseventsWindow.SelectEvent((short)lPosition);
            }
		}

		/// <summary>
		/// The editor never reports a selection.
		/// </summary>
		public void GetSelection(out long lPosition, out int nLength)
		{
			lPosition = ID_INVALID;
			nLength = 0;           
		}


		/// <summary>
		/// Every position compares equal, since the editor has no ordered positions.
		/// </summary>
		public int ComparePositions(long nPosition1, long nPosition2)
		{
			return 0;
		}

		#endregion

		#region System Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// A removed system-events page is no longer a child of the tab control, so it would
			// not be disposed with it and is disposed here instead.
			if (disposing && _syseventsTab != null && !_tabControl.TabPages.Contains(_syseventsTab))
			{
				_syseventsTab.Dispose();
			}
			base.Dispose(disposing);
		}
        #endregion


        #region Event-Handling (online)
        /// <summary>
        /// Subscriptions made here are removed in OnHandleDestroyed with new delegates for the same
        /// methods. Monitoring starts at once if the parent application is already logged in; later
        /// logins are caught by OnAfterLogin.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
           
            IDeviceManager deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
            if (deviceManager != null)
            {
                deviceManager.DeviceUpdated += new DeviceEventHandler(this.OnDeviceUpdated);
            }
            
             // ### monitoring ###
            ITaskConfigObject tco = this.GetTaskConfigObject(false);
            if(Helper.IsOnline(tco))
            {
                StartMonitoring(tco.MetaObject.ParentObjectGuid);
            }

            Helper.OnlineUIManager.AfterLogin += new AfterLoginEventHandler(OnAfterLogin);
            Helper.OnlineUIManager.AfterLogout += new AfterLogoutEventHandler(OnAfterLogout);
           
            IOnlineManager3 onlineMgr = SystemInstances.OnlineMgr as IOnlineManager3;
            if (onlineMgr != null)
            {
                onlineMgr.BeforeApplicationDownload += new BeforeApplicationDownloadEventHandler(OnBeforeApplicationDownload);
                onlineMgr.AfterApplicationDownload += new AfterApplicationDownloadEventHandler(OnAfterApplicationDownload);
            }
        }

        /// <summary>
        /// Stops monitoring while the application is still online, then removes every handler added
        /// in OnLoad, before the base class finishes destroying the handle.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            ITaskConfigObject tco = this.GetTaskConfigObject(false);
            if (Helper.IsOnline(tco))
            {
                this.StopMonitoring();
            }

            Helper.OnlineUIManager.AfterLogin -= new AfterLoginEventHandler(OnAfterLogin);
            Helper.OnlineUIManager.AfterLogout -= new AfterLogoutEventHandler(OnAfterLogout);

            IOnlineManager3 onlineMgr = SystemInstances.OnlineMgr as IOnlineManager3;
            if (onlineMgr != null)
            {
                onlineMgr.BeforeApplicationDownload -= new BeforeApplicationDownloadEventHandler(OnBeforeApplicationDownload);
                onlineMgr.AfterApplicationDownload -= new AfterApplicationDownloadEventHandler(OnAfterApplicationDownload);
            }

            //remove event
            IDeviceManager deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
            if (deviceManager != null)
            {
                deviceManager.DeviceUpdated -= new DeviceEventHandler(this.OnDeviceUpdated);
            }

            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Reacts only when the logged-in application is the task configuration's parent; empty
        /// event data or an empty GUID is ignored.
        /// </summary>
        private void OnAfterLogin(object sender, OnlineUIServicesEventArgs e)
        {
            if (e == null || e.OnlineApplicationGuid == Guid.Empty)
            {
                return;
            }

            ITaskConfigObject tco = this.GetTaskConfigObject(false);
            if (tco.MetaObject.ParentObjectGuid == e.OnlineApplicationGuid)
            {
                this.StartMonitoring(e.OnlineApplicationGuid);
            }
        }

        /// <summary>
        /// Mirrors OnAfterLogin: stops monitoring only for the parent application.
        /// </summary>
        private void OnAfterLogout(object sender, OnlineUIServicesEventArgs e)
        {
            if (e == null || e.OnlineApplicationGuid == Guid.Empty)
            {
                return;
            }

            ITaskConfigObject tco = this.GetTaskConfigObject(false);
            if (tco.MetaObject.ParentObjectGuid == e.OnlineApplicationGuid)
            {
                this.StopMonitoring();
            }
        }

        /// <summary>
        /// Monitoring is paused before a download of the parent application and restarted
        /// afterwards by OnAfterApplicationDownload, and only while it is logged in.
        /// </summary>
        void OnBeforeApplicationDownload(object sender, OnlineCancelEventArgs e)
        {
            ITaskConfigObject tco = this.GetTaskConfigObject(false);
            if (tco == null)
            {
                return;
            }
            if (tco.MetaObject.ParentObjectGuid == e.ObjectGuid)
            {
                if (Helper.IsOnline(tco))
                {
                    this.StopMonitoring();
                }
            }
        }

        void OnAfterApplicationDownload(object sender, OnlineEventArgs e)
        {
            ITaskConfigObject tco = this.GetTaskConfigObject(false);
            if (tco == null)
            {
                return;
            }
            if (tco.MetaObject.ParentObjectGuid == e.GuidObject)
            {
                if (Helper.IsOnline(tco))
                {
                    this.StartMonitoring(tco.MetaObject.ParentObjectGuid);
                }
                
            }
        }

        /// <summary>
        /// Walks the ancestors through primary-project stubs and reloads when the updated device is
        /// one of them; a missing stub ends the walk without reloading.
        /// </summary>
        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            IMetaObject metaObject = this.GetObjectToRead();
            if (metaObject == null)
            {
                return;
            }

            // reload if the updated device is one of the ancestors of this object
            Guid parentGuid = metaObject.ParentObjectGuid;
            bool bFound = false;
            while (parentGuid != Guid.Empty)
            {
                if (parentGuid == e.ObjectGuid)
                {
                    bFound = true;
                    break;
                }
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, parentGuid);
                if (stub == null)
                {
                    return;
                }
                parentGuid = stub.ParentObjectGuid;
            }

            if (bFound)
            {
                this.Reload();
            }
        }

        /// <summary>
        /// The flag is set before the windows start. The system-events window only joins in when
        /// its tab is shown.
        /// </summary>
        public void StartMonitoring(Guid guidApplication)
        {
            if (_bMonitoring == true)
                return;

            _bMonitoring = true;

            _monitorWindow.StartMonitoring(guidApplication);

            if (_bShowSysEventWindow)
            {
                _syseventsWindow.StartMonitoring(guidApplication);               
            }
        }

        /// <summary>
        /// The system-events window is told that monitoring stopped after the flag is cleared, even
        /// when its tab was removed.
        /// </summary>
        public void StopMonitoring()
        {
            if (_bMonitoring == false)
                return;

            _monitorWindow.StopMonitoring();

            if (_bShowSysEventWindow)
            {
                _syseventsWindow.StopMonitoring();
            }
        
            _bMonitoring = false;

            _syseventsWindow.MonitoringStopped();
        }
          #endregion
        #region Erzeugter Quellcode

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TabControl _tabControl;

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskConfigEditor));
            this._tabControl = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // _tabControl
            // 
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            // 
            // TaskConfigEditor
            // 
            this.Controls.Add(this._tabControl);
            this.Name = "TaskConfigEditor";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }

        #endregion


        #region Shortcuts

        /// <summary>
        /// Uses the read copy with no null check, so it throws when the object cannot be loaded.
        /// </summary>
        private ITaskConfigObject TCObject
        {
            get
            {
                IMetaObject metaObject = this.GetObjectToRead();

                return (ITaskConfigObject)metaObject.Object;
            }
        }

        #endregion


        #region IPrintable Members

        /// <summary>
        /// Position and length are ignored, so the whole configuration is printed.
        /// </summary>
        public IPrintPainter CreatePrintPainter(long nPosition, int nLength)
        {
            return new TaskPrintPainter(this);
        }

        /// <summary>
        /// The text lines are built once in the constructor, so later edits are not reflected.
        /// _iCurrentLine persists between PrintPage calls so each page resumes where the last
        /// stopped.
        /// </summary>
        class TaskPrintPainter : IPrintPainter
        {
            TaskConfigEditor _taskConfigEd;
            int _iCurrentLine = 0;

            public TaskPrintPainter(TaskConfigEditor taskConfigEd)
            {
                _taskConfigEd = taskConfigEd;
                _alLines = Dump();
            }

            ArrayList _alLines = new ArrayList();
            public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
            {
                nConsumedHeight = 0;

                Font font = _taskConfigEd.Font;
                Brush brush = Brushes.Black;
                int y = pageRect.Top;
                while (_iCurrentLine < _alLines.Count)
                {
                    string stLine = _alLines[_iCurrentLine] as string;

                    Rectangle textRectangle = new Rectangle(pageRect.X, y, pageRect.Width, pageRect.Height - nConsumedHeight);
                    int TextHeight = g.MeasureString(stLine, font, pageRect.Width).ToSize().Height;
                    if (y + TextHeight > pageRect.Bottom)
                    {
                        // reached page end, but there might be more to draw
                        return true;
                    }
                    g.DrawString(stLine, font, brush, textRectangle);
                    ++_iCurrentLine;
                    y += TextHeight;
                    nConsumedHeight += TextHeight;
                }
                return false;
            }


            /// <summary>
            /// Limit lines appear only for the task kinds the target supports. For
            /// ITaskConfigObject4 each system event follows, numbered from 1. An inactive event
            /// gets the localized "not" put in front of its active text, as in "2. name
            /// (description), not active: function".
            /// </summary>
            ArrayList Dump()
            {
                ITargetTaskInfo tt = (_taskConfigEd.GetTaskConfigObject(false) as ITaskConfigObject2).GetITargetTaskInfo();
                ArrayList alLines = new ArrayList();
                alLines.Add(string.Format(Helper.I18N("MaxNumOfTasks"), tt.MaxNumOfTasks));
                if (tt.SupportInterval) alLines.Add(string.Format(Helper.I18N("MaxNumOfCyclicTasks"), tt.MaxIntervalTasks));
                if (tt.SupportFreewheeling) alLines.Add(string.Format(Helper.I18N("MaxNumOfFreewheelingTasks"), tt.MaxFreeTasks));
                if (tt.SupportEvent) alLines.Add(string.Format(Helper.I18N("MaxNumOfEventTasks"), tt.MaxEventTasks));
                if (tt.SupportExternal) alLines.Add(string.Format(Helper.I18N("MaxNumOfExternalEventTasks"), tt.MaxExternalEvents));
                if (tt.SupportStatus) alLines.Add(string.Format(Helper.I18N("MaxNumOfStatusTasks"), tt.MaxStatusTasks));

                ITaskConfigObject4 tco = _taskConfigEd.GetTaskConfigObject(false) as ITaskConfigObject4;
                if (tco != null)
                {
                    // Blank spacing between the limits and the event section.
                    alLines.Add("\r\n\r\n");
                    alLines.Add(Helper.I18N("SystemEvents") + ":\r\n");
                    List<ISysEvent> lst = tco.SystemEventList;
                    for (int i = 0; i < lst.Count; ++i)
                    {
                        ISysEvent ev = lst[i];
                        string stActive = Helper.I18N("lActive");
                        if (!ev.Active)
                            stActive = stActive.Insert(0, Helper.I18N("not") + " ");
                        alLines.Add((i + 1) + ". " + ev.Eventname + " (" + ev.Description + "), " + stActive + ": " + ev.FunctionToCallName + "\r\n");
                    }
                }


                return alLines;
            }
        }
        #endregion

    }
    #endregion
}
