namespace PELTELOR.ElreVia.TaskEditor
{
	#region Using directives

	using System;
	using System.Diagnostics;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text;
    using System.Reflection;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Views;
    using PELTELOR.ElreVia.Core.Device;
    using PELTELOR.ElreVia.Core.Online;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.OnlineUI;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Printing;
    using PELTELOR.ElreVia.Core.TargetSettings;
    using PELTELOR.ElreVia.DeviceObject;
    using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.TaskConfig;
    
	#endregion // Using directives

    internal class GeneratableObjectProtectors
    {
        public IGeneratedObjectProtector[] Protectors
        {
            get
            {
                // The factory is queried again on every read of Protectors, so the list reflects
                // the plug-ins present at that moment. Objects that do not implement
                // IGeneratedObjectProtector are dropped, and an empty array means nothing may veto
                // an edit.
                ArrayList protectors = new ArrayList(PlugInFactory.Singleton.CreateObjectsByCategory("{071fef61-5102-43b8-9f48-c43426d384c0}", null, false));

                ArrayList protectorList = new ArrayList();
                foreach (object obj in protectors)
                {
                    IGeneratedObjectProtector protector = obj as IGeneratedObjectProtector;
                    if (protector != null)
                        protectorList.Add(protector);
                }

                return protectorList.ToArray(typeof(IGeneratedObjectProtector)) as IGeneratedObjectProtector[];
            }
        }
    }

	/// <summary>
	/// Encapsulates the task configuration editor.
	/// </summary>
	[TypeGuid("{E0D2E24A-43E7-4c6d-8852-5CE19906136A}")]
	[AssociatedOnlineHelpTopic("core.taskconfigeditor.editor.chm::/core_taskconfigeditor_editor_home.htm")]
	public class TaskEditor : UserControl, IEditor, IEditorView, IView, IPrintable
	{

		#region Member variables

        /// <summary>
        /// guid of the ENABLE_PROFILING_GUID definition
        /// </summary>
        private static readonly Guid ENABLE_PROFILING_GUID = new Guid("{14560DFC-A2E7-4398-B1B6-35C01F4F5E1C}");

        /// <summary>
        /// Selection line that stands for the profiler tab.
        /// </summary>
        private const short LINE_PROFILING = 12;

        private static GeneratableObjectProtectors s_protectors = new GeneratableObjectProtectors();

        private IMetaObject _metaObject = null;

        private System.Windows.Forms.TabControl _tabControl;
        /// <summary>
        /// panel for te watch window
        /// </summary>
        private SwitchPanel _profilingPanel = null;
        private TabPage _configTab = null;
        private TabPage _paramsTab = null;
        private TabPage _profilerTab = null;

        private ITargetTaskInfo4 _targetTaskInfo;
        private TaskConfigWindow _taskWindow;
        /// <summary>
        /// which contains the custom parameters
        /// </summary>
        private CustomParameterWindow _customParamsWindow = null;
        private ProfilerConfigWindow _profilerConfigWindow = null;
        private ProfilerWatchWindow _profilerWatchWindow = null;

		/// <summary>
		/// The project handle of the meta object we contain.
		/// </summary>
		private int _nProjectHandle = -1;

		/// <summary>
		/// The object guid of the meta object we contain.
		/// </summary>
		private Guid _objectGuid = Guid.Empty;

        private System.ComponentModel.Container components;
		#endregion // Member variables


		public TaskEditor()
		{
			this.InitializeComponent();
            this._taskWindow = new TaskConfigWindow(this);
            this._taskWindow.Dock = DockStyle.Fill;
            this._customParamsWindow = new CustomParameterWindow(this);
            this._customParamsWindow.Dock = DockStyle.Fill;


            this._configTab = new TabPage(
                SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TabnameDefault"));
            this._paramsTab = new TabPage(
                SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TabnameCustomParameters"));

            this._configTab.Controls.Add(this._taskWindow);
            this._paramsTab.Controls.Add(this._customParamsWindow);
            this._tabControl.TabPages.Add(this._configTab);
            this._tabControl.TabPages.Add(this._paramsTab);
            this._tabControl.SelectedTab = this._configTab;

            this._tabControl.SelectedIndexChanged += new EventHandler(OnTabControl_SelectedIndexChanged);
		}

        /// <summary>
        /// To handle status messages of task monitoring window.
        /// if profiling tab was selected, the connection is established.
        /// else if connection was successful, the values are read.
        /// </summary>
        /// <param name="sender">the tab control if this event function</param>
        /// <param name="e">standard event e</param>
        private void OnTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // since we can't distinguish if we want to watch or to configure
            // the variables, we decided to start the watch procedure here
            if (IsLoggedIn())
            {
                // Watching starts only when the profiler tab is entered while logged in. Leaving
                // the tab does not stop it here.
                if ((_profilerTab != null) && (_tabControl.SelectedTab == _profilerTab))
                {
                    _profilerWatchWindow.Activated();
                }
            }
        }


        /// <summary>
        /// The OnLoad message handler is invoked when the Load event occurs.
        /// While the Load event is the preferred place to do your window initialization,
        /// note that the visual appearance of the window is not fully ready for user interaction will only occur after the window is shown.
        /// So avoid lang-time operations in your Load event handler if you don't want to block the window from starting up.
        /// </summary>
        /// <param name="e">Event arguments specifying the event that occurs when a control loads</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad (e);
            // Every load starts on the configuration tab, whatever tab was selected before.
            this._tabControl.SelectedTab = this._configTab;

            OnlineUIManager.AfterLogin += new AfterLoginEventHandler(this.OnAfterApplicationLogin);
            OnlineUIManager.AfterLogout += new AfterLogoutEventHandler(this.OnAfterApplicationLogout);

            SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(this.OnObjectModified);
            IDeviceManager mgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager;
            if (mgr != null)
                mgr.DeviceUpdated += new DeviceEventHandler(this.OnDeviceUpdated);
        }


        /// <summary>
        /// Used to destroy the window handle (via a call to the DestroyHandle method) at a time of the control's choosing. This method, OnHandleDestroyed, enables the destruction of a control's handle before it is completely disposed of by the garbage collection, as happens, for example, when the form is disposed.
        /// The OnHandleDestroyed method gives you a chance to react to the Component.Disposed event that occurs when you call the Control.DestroyHandle method.
        /// Use the OnHandleDestroyed method and the OnHandleCreated method together to destroy and recreate the underlying window handle when you have updated the control's CreateParams struct for that window handle.
        /// This is useful for creating a new window handle that is consistent with new parameters when some preexisting state of the user interface has changed.
        /// For example, if you change the value of the TopMost property from false to true, the window should be recreated to reflect this change.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed (e);
            // Unsubscribing with a new delegate works because delegates compare by target and
            // method. Each removal here must mirror a subscription in OnLoad.
            OnlineUIManager.AfterLogin -= new AfterLoginEventHandler(this.OnAfterApplicationLogin);
            OnlineUIManager.AfterLogout -= new AfterLogoutEventHandler(this.OnAfterApplicationLogout);

            SystemInstances.ObjectMgr.ObjectModified -= new ObjectModifiedEventHandler(this.OnObjectModified);
            IDeviceManager mgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager;
            if (mgr != null)
                mgr.DeviceUpdated -= new DeviceEventHandler(this.OnDeviceUpdated);
        }


        /// <summary>
        /// Two editors are equal if they edit the same object.
        /// </summary>
        public override bool Equals(object obj)
        {
            TaskEditor editor = obj as TaskEditor;
            // Equality depends only on the edited object (project handle and guid), so two editors
            // on the same task are equal. GetHashCode combines the same two fields to stay
            // consistent with it.
            return editor != null
                && _nProjectHandle == editor._nProjectHandle
                && _objectGuid == editor._objectGuid;
        }


        public override int GetHashCode()
        {
            return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
        }


		#region IEditor Members

		/// <summary>
		/// The project handle of the meta object we contain.
		/// </summary>
		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}


		/// <summary>
		/// The object guid of the meta object we contain.
		/// </summary>
		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}


		/// <summary>
		/// Sets the object which is edited.
		/// </summary>
		/// <param name="nProjectHandle">The project handle of the task object to edit.</param>
		/// <param name="objectGuid">The object guid of the task object to edit.</param>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _metaObject = null;

            // Refill loads the object through GetObjectToRead and caches it in _metaObject. If the
            // object manager hands it back already in modify mode, it is committed right away, and
            // Save clears the cache.
            Refill();

            if (_metaObject != null && _metaObject.IsToModify)
                Save(true);
		} //void SetObject


        
        private void Refill()
        {
            // The profiler tab is built at most once per editor, so later refills reuse it; it
            // only appears when ProfilingSupported holds on the first refill that sees support. It
            // is added after the config and parameter tabs, so it is always the last tab.
            if (this.ProfilingSupported()
                && this._profilerTab == null)
            {
                _profilerTab = new TabPage(
                    SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TabnameProfiler"));
                _profilingPanel = new SwitchPanel();
                _profilerConfigWindow = new ProfilerConfigWindow(this);
                _profilerWatchWindow = new ProfilerWatchWindow(this);

                _profilerWatchWindow.Dock = DockStyle.Fill;
                _profilerConfigWindow.Dock = DockStyle.Fill;
                _profilingPanel.Controls.Add(_profilerConfigWindow);
                _profilingPanel.Controls.Add(_profilerWatchWindow);
                _profilingPanel.Dock = DockStyle.Fill;

                _profilerTab.Controls.Add(_profilingPanel);
                _tabControl.TabPages.Add(_profilerTab);
            }
            ITaskConfigObject3 taskConfigObject = this.GetTaskConfigObjectToRead() as ITaskConfigObject3;
            // The config object is looked up a second time here. Both the ITaskConfigObject2 cast
            // and the ITargetTaskInfo4 cast use "as", so _targetTaskInfo is null when the target
            // info lacks the newer interface.
            this._targetTaskInfo = (this.GetTaskConfigObjectToRead() as ITaskConfigObject2).GetITargetTaskInfo()
                as ITargetTaskInfo4;
            this._taskWindow.SetEditorConfiguration(this._targetTaskInfo, taskConfigObject);
            ITaskObject taskObj = this.GetTaskToRead();
            // With no custom parameters the parameter tab is taken out of the tab control. The
            // window stays alive, because Save still calls it.
            if (taskObj.CustomParameters.Count > 0)
            {
                this._customParamsWindow.SetParameterConfig(this._targetTaskInfo.CustomParameters);
                this._customParamsWindow.SetObject(this._metaObject.ProjectHandle, this._objectGuid);
            }
            else
                _tabControl.TabPages.Remove(this._paramsTab);

            if (_profilerTab != null)
            {
                _profilerConfigWindow.SetObject(this._metaObject.ProjectHandle, this._objectGuid);

                // The profiling tab shows the configuration panel offline and the live watch panel
                // while the owning application is logged in. The login and logout handlers keep
                // this choice up to date afterwards.
                if (!IsLoggedIn())
                {
                    // switch panels:
                    // show configuration panel (update the panels style at first)
                    _profilingPanel.Activate(_profilerConfigWindow);
                    _profilerConfigWindow.ShowTask(this.GetTaskToRead());
                }
                else
                {
                    _profilingPanel.Activate(_profilerWatchWindow);
                    _profilerWatchWindow.ShowTask(this.GetTaskToRead());
                }
            }
        }

		public void Reload()
		{
            if (_metaObject != null)
            {
                // Reload expects no pending modifications. Clearing the cache forces Refill to
                // fetch a fresh copy.
                Debug.Assert(!_metaObject.IsToModify);
                _metaObject = null;
            }

            long selPosition = -1;
            int iSelLength = 0;
            // The selection is captured before the refill and restored after it, so reloading
            // keeps the user's place in the task window.
            this.GetSelection(out selPosition, out iSelLength);
            Refill();
            this.Select(selPosition, iSelLength);
		} //Reload

        
		/// <summary>
		/// Gets a task configuration object in read-only mode.
		/// This will not close the object.
		/// </summary>
		/// <returns>The task configuration object or null, if it can't be found.</returns>
		public IMetaObject GetObjectToRead()
		{
            if (_metaObject == null)
            {
                _metaObject = SystemInstances.ObjectMgr.GetObjectToRead(this._nProjectHandle, this._objectGuid);
            }
			
			return _metaObject;
        } //GetObjectToRead


		/// <summary>
		/// Gets a task configuration object in modify mode.
		/// This will not close the object.
		/// </summary>
		/// <returns>The task configuration object or null, if it can't be found or modified.</returns>
		public IMetaObject GetObjectToModify()
		{
            try
            {
                // Reuses the cached object if one is held, so the protector checks see the same
                // instance the editor shows. If the lookup fails, the null dereference below lands
                // in the catch and the method returns null.
                IMetaObject metaObject =
                    (_metaObject != null) ? _metaObject :
                    SystemInstances.ObjectMgr.GetObjectToRead(
                        _nProjectHandle, _objectGuid);

                IGenerateableObject generateableObject = metaObject.Object as IGenerateableObject;
                if (generateableObject != null)
                {
                    MetaObjectCancelEventArgs e = new MetaObjectCancelEventArgs(metaObject);
                    // Each protector may veto the change by setting an exception on the shared
                    // event args. The first veto stops the loop and the request returns null, so
                    // later protectors are never asked.
                    foreach (IGeneratedObjectProtector protector in s_protectors.Protectors)
                    {
                        protector.CheckPermissionToModify(Editor, e);
                        if (e.Exception != null)
                            return null;
                    }
                }

                // Edits are refused while logged in. This check comes after the protectors, so a
                // vetoed object gets no online-mode message.
                if (IsLoggedIn())
                {
                    string errMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MsgTaskNotEditableInOnlineMode");
                    SystemInstances.Engine.MessageService.Error(errMsg);
                    return null;
                }
                
                // If the cached object is already open for modification, it is returned as is
                // rather than requested from the object manager a second time.
                if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
                    return _metaObject;

                _metaObject = SystemInstances.ObjectMgr.GetObjectToModify(
                    _nProjectHandle, _objectGuid);

                return _metaObject;
            }
            catch
            {
                return null;
            }
		} //GetObjectToModify


		/// <summary>
		/// Get's the task object from the object in modify mode. 
		/// This will not close the object.
		/// </summary>
		/// <returns>
		/// The task object or <b>null</b>, if it can't be found or modified.
		/// </returns>
		internal ITaskObject GetTaskToModify()
		{
			IMetaObject metaTaskConfigObj = GetObjectToModify();
			if (metaTaskConfigObj == null)
				return null;
			
			return (ITaskObject) metaTaskConfigObj.Object;
		} //GetTaskToModify

        
        /// <summary>
        /// Get's the task object from the object in read mode. 
        /// This will not close the object.
        /// </summary>
        /// <returns>
        /// The task object or <b>null</b>, if it can't be found.
        /// </returns>
        internal ITaskObject GetTaskToRead()
        {
            return (ITaskObject) GetObjectToRead().Object;
        } //GetTaskToRead


        /// <summary>
        /// Get's the task configuration object from the object in read mode. 
        /// This will not close the object.
        /// </summary>
        /// <returns>
        /// The task configuration object or <b>null</b>, if it can't be found.
        /// </returns>
        internal ITaskConfigObject GetTaskConfigObjectToRead()
        {
            ITaskObject taskObj = GetTaskToRead();

            Guid guidConfigParent = taskObj.MetaObject.ParentObjectGuid;

            IMetaObject metaConfigObj = null;
                metaConfigObj = 
                    SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, guidConfigParent);
                
                if (metaConfigObj == null)
                    return null;

            return (ITaskConfigObject) metaConfigObj.Object;
        }

        
        /// <summary>
        /// Saves changes via the object manager, if needed at all.
        /// </summary>
        /// <param name="bCommit">Whether to commit changes or not.</param>
		public void Save(bool bCommit)
		{
            // Only an object held in modify mode is written. Both child windows copy their state
            // into it before the object manager stores it. Dropping the cache afterwards makes the
            // next read fetch the stored object again.
            if ((_metaObject != null) && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
            {
                this._taskWindow.Save(bCommit);
                this._customParamsWindow.Save(bCommit);
                SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this.Editor);

                _metaObject = null;
            }
		} //Save


		#endregion


		#region IView Members

		/// <summary>
		/// Gets the control which forms the view.
		/// </summary>
		public Control Control
		{
			get
			{
				return this;
			}
		} //Control


        /// <summary>
        /// Gets the windows array of the children of this editor view.
        /// </summary>
        public Control[] Panes
        {
            get
            {
                Control[] panes = new Control[1];
                // The tab control is the only pane; the tabs inside it are not exposed separately.
                panes[0] = this._tabControl;

                return panes;
            }
        }


		/// <summary>
		/// The caption to display for this view.
		/// </summary>
		public string Caption
		{
			get
			{
				return
					SystemInstances.ObjectMgr.GetMetaObjectStub(
						_nProjectHandle, _objectGuid).Name;
			}
		} //Caption


		/// <summary>
		/// The description for the view.
		/// </summary>
		public string Description
		{
			get
			{
				return
					SystemInstances.ObjectMgr.GetFullName(
						_nProjectHandle, _objectGuid);
			}
		} //Description


		/// <summary>
		/// The small icon to display for this view.
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
				return
					SystemInstances.Engine.ResourceManager.GetIcon(
						this.GetType(), "PELTELOR.ElreVia.TaskEditor.TaskEditorSmallIcon.ico");
			}
		} //SmallIcon


		/// <summary>
		/// The large icon to display for this view.
		/// </summary>
		public Icon LargeIcon
		{
			get
			{
				return
					SystemInstances.Engine.ResourceManager.GetIcon(
						this.GetType(), "PELTELOR.ElreVia.TaskEditor.TaskEditorLargeIcon.ico");
			}
		} //LargeIcon


		/// <summary>
		/// Returns <b>true</b> if the given standard command is available for the view,
		/// <b>false</b> otherwise.
		/// </summary>
		/// <param name="commandGuid">The command in question, which is a standard command.</param>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			return false;
		} //CanExecuteStandardCommand


		/// <summary>
		/// Executes the given standard command on the view.
		/// </summary>
		/// <param name="commandGuid">The command in question, which is a standard command.</param>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
		} //EexecuteStandardCommand


		/// <summary>
		/// The recommended <see cref="DockingPosition"/>. This position will be used by the
		/// view manager on making up the initial layout. Please note that future
		/// implementations of view managers may ignore this setting.
		/// </summary>
		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Document;
			}
		} //DefaultDockingPosition


		/// <summary>
		/// The possible docking positions of the view. Please note that future
		/// implementations of view managers may ignore this setting.
		/// </summary>
		public DockingPosition PossibleDockingPositions
		{
			get
			{
				return DockingPosition.Document;
			}
		} //PossibleDockingPositions


		#endregion


		/// <summary>
		/// The editor of the view. For views which this property returns
		/// <b>null</b> some special logic may take place when displaying or closing
		/// this view.
		/// </summary>
		public IEditor Editor
		{
			get
			{
				return this;
			}
		} //Editor


		#region IEditorView Members

		/// <summary>
		/// Marks a certain range in the object with the tag. This is for visualizing
		/// search results or similar information.
		/// </summary>
		/// <param name="nPosition">Start position of the range.</param>
		/// <param name="nLength">Length of the range.</param>
		/// <param name="tag">A tag object for remembering mark.</param>
		public void Mark(long nPosition, int nLength, object tag)
        {
		} //Mark


		/// <summary>
		/// Unmarks all ranges marked with the same tag (via a <see cref="Mark"/> call).
		/// </summary>
		/// <param name="tag">A tag object previously used for marks.</param>
		public void UnmarkAll(object tag)
		{
		} //UnmarkAll


		/// <summary>
		/// Selects a certain range in the object. The view is automatically scrolled
		/// to the selection.
		/// </summary>
		/// <param name="lPosition">Start position of the selectioon.</param>
		/// <param name="nLength">Length of the selection.</param>
		public void Select(long lPosition, int nLength)
		{
			// Positions of zero or less and zero lengths are ignored. The -1 and 0 that
			// GetSelection reports for "no selection" therefore select nothing.
			if (lPosition <= 0 || nLength == 0)
				return;

            long lSelPos;
            short iSelSubPos;
            // Only the line part of the combined position is used here; the sub-position is
            // dropped.
            PositionHelper.SplitPosition(lPosition, out lSelPos, out iSelSubPos);

            // the profiler-data shouldn't be considered always for the the selection of the tab;
            // else the check for the column "Profiling" in the task configurator wouldn't possible
            if (_profilerTab != null
                && (short)lSelPos == LINE_PROFILING)
            {
                _tabControl.SelectedTab = _profilerTab;
            }
            else
            {
                _tabControl.SelectedTab = _configTab;
                _taskWindow.Select(lSelPos);
            }
		} //Select


		/// <summary>
		/// Gets the current selection.
		/// </summary>
		/// <param name="lPosition">Start position of the selection or -1 if no selection is valid.</param>
		/// <param name="nLength">Length of the selection or 0, if no selection is valid.</param>
		public void GetSelection(out long lPosition, out int nLength)
		{
			lPosition = -1;
			nLength = 0;
            
            if ((_profilerTab != null)
                && _tabControl.SelectedTab == _profilerTab)
            {
                // A selected profiler tab is reported as line LINE_PROFILING with length 0.
                lPosition = LINE_PROFILING;
                return;
            }

			_taskWindow.GetSelection(out lPosition, out nLength);
		} //GetSelection


		/// <summary>
		/// Positions from different positions are incomparable. This method compares
		/// positions of equal positions. Further on does this method assume that
		/// the previous condition is met using the static method
		/// <see cref="PositionHelper.SplitPosition"/>.
		/// </summary>
		/// <param name="nPosition1">The first position.</param>
		/// <param name="nPosition2">The second position.</param>
		/// <returns>0, if positions are equal, a value less than 0,
		/// if position 1 is less than position 2, a value greater 0,
		/// if position 1 is greater than position 2, and -1, if
		/// no comparison is possible (for example for icomparable positiosn).</returns>
		public int ComparePositions(long nPosition1, long nPosition2)
		{
			// Positions in this editor are never treated as comparable.
			return -1;
        }

        private bool ProfilingSupported()
        {
            PlugInName plugInName = default(PlugInName);
            // Profiling needs all three: the profiling plug-in type installed, a device above this
            // task in the object tree, and the device's target settings flag. A missing setting
            // counts as false.
            if (!ComponentManager.Singleton.IsPlugInTypeExisting(ENABLE_PROFILING_GUID, ref plugInName))
                return false;

            IDeviceObject deviceObj = this.FindDeviceObject();
            if (deviceObj == null)
                return false;

            IDeviceIdentification deviceID = deviceObj.DeviceIdentification;
            ITargetSettings targetSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceID);
            if (targetSettings == null)
                return false;

            return targetSettings.GetBoolValue("taskconfiguration\\supportprofiling", false);
        } // ProfilingSupported

        private IDeviceObject FindDeviceObject()
        {
            IMetaObject metaObject = this.GetObjectToRead();
            int nProject = metaObject.ProjectHandle;
            Guid objGuid = metaObject.ParentObjectGuid;

            // Walks up the parent chain until the root (Guid.Empty). An ancestor that cannot be
            // loaded ends the search with null, the same as finding no device at all.
            while (objGuid != Guid.Empty)
            {
                IMetaObject objMeta = SystemInstances.ObjectMgr.GetObjectToRead(nProject, objGuid);
                if (objMeta == null)
                    return null;

                if (objMeta.Object is IDeviceObject)
                    return objMeta.Object as IDeviceObject;

                objGuid = objMeta.ParentObjectGuid;
            }

            return null;
        }

        public ITargetTaskInfo4 TargetTaskInfo
        {
            get
            {
                return this._targetTaskInfo;
            }
        }


		#endregion // IEditorView Members


        /// <summary>
        /// Handels the device updated event of the IDeviceManager
        /// </summary>
        /// <param name="sender">DeviceManager sending the event</param>
        /// <param name="e">Event arguments.</param>
        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            IMetaObject metaObject = this.GetObjectToRead();
            if (metaObject == null)
                return;
            Guid groupGuid = metaObject.ParentObjectGuid;

            bool bOK = false;
            // Reloads only when the updated device is an ancestor of this task. The walk starts at
            // the parent, so an update whose guid is the task's own does not match. Ancestors are
            // read as stubs from the primary project, and a missing stub stops the walk without
            // reloading.
            while (groupGuid != Guid.Empty)
            {
                if (groupGuid == e.ObjectGuid)
                {
                    bOK = true;
                    break;
                }

                IMetaObjectStub deviceMeta = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, groupGuid);
                if (deviceMeta == null)
                    return;
                groupGuid = deviceMeta.ParentObjectGuid;
            }

            if (bOK)
                this.Reload();
        } // OnDeviceUpdated(object, DeviceEventArgs)


		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        } //Dispose


		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TaskEditor));
            this._tabControl = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            		// 
            // _tabControl
            // 
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this.Controls.Add(this._tabControl);
            		// 
            // TaskEditor
            // 
            this.Name = "TaskEditor";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

		}
        #endregion // Component Designer generated code


        #region Utilities

		/// <summary>
		/// Determines whether the maximum number of tasks per type was reached. 
		/// </summary>
		/// <param name="type">The task type to check</param>
		/// <param name="stError">The error message, if there are too many tasks of this type. Otherwise <tt>String.Empty</tt>.</param>
		/// <returns>true if the maximum number of the tasks of the given type is reached, false if not</returns>
		public bool MaxTasksOfTypeReached(KindOfTask type, out string stError)
		{
			stError = String.Empty;

			ITaskConfigObject taskConfigObject = GetTaskConfigObjectToRead();
			if (taskConfigObject == null)
				return true;

			ITaskObject taskObj = GetTaskToRead();

			// constraint violated ?
			int nTaskCount = 0;
			foreach (ITaskObject task in taskConfigObject.Tasks)
			{
				// This task itself is left out of the count, so the limit is checked as if the
				// task were switching to the given type. For example, with MaxIntervalTasks of 3
				// and two other cyclic tasks the count is 2 and the change is allowed. With three
				// other cyclic tasks it is refused.
				if (taskObj.MetaObject.ObjectGuid != task.MetaObject.ObjectGuid
					&& task.KindOf == type)
				{
					++nTaskCount;
				}
			}

			switch (type)
			{
				case KindOfTask.Cyclic:
					if (nTaskCount >= _targetTaskInfo.MaxIntervalTasks)
					{
						stError = SystemInstances.Engine.ResourceManager.GetString(
							typeof(Strings), "ErrMaxCyclicTasksReached");
						return true;
					}
					break;
				case KindOfTask.Status:
					if (nTaskCount >= _targetTaskInfo.MaxStatusTasks)
					{
						stError = SystemInstances.Engine.ResourceManager.GetString(
							typeof(Strings), "ErrMaxEventTasksReached");
						return true;
					}
					break;
				case KindOfTask.Event:
					if (nTaskCount >= _targetTaskInfo.MaxEventTasks)
					{
						stError = SystemInstances.Engine.ResourceManager.GetString(
							typeof(Strings), "ErrMaxEventTasksReached");
						return true;
					}
					break;
				case KindOfTask.External:
					if (nTaskCount >= _targetTaskInfo.MaxExternalEvents)
					{
						stError = SystemInstances.Engine.ResourceManager.GetString(
							typeof(Strings), "MaxExternalEventTasksReached");
						return true;
					}
					break;
				case KindOfTask.Freewheeling:
					if (nTaskCount >= _targetTaskInfo.MaxFreeTasks)
					{
						stError = SystemInstances.Engine.ResourceManager.GetString(
							typeof(Strings), "ErrMaxFreewheelingTasksReached");
						return true;
					}
					break;
				default:
					// An unknown kind fails the debug assertion, then falls through to false, so
					// in a release build it is never limited.
					Debug.Fail("Unknown kind of task: " + type.ToString());
					break;

			} // switch

			return false;
		} //MaxTasksOfTypeReached

        private void OnAfterApplicationLogin(object sender, OnlineUIServicesEventArgs e)
        {
            // Login notifications for other applications are ignored. A notification with an empty
            // application guid is ignored too, even when this task has no application.
            if (e == null
                || e.OnlineApplicationGuid == Guid.Empty
                || e.OnlineApplicationGuid != this.ApplicationGuid)
            {
                return;
            }

            if (_profilerTab != null)
            {
                _profilerWatchWindow.AfterApplicationLogin();
                // switch panels:
                // show watch panel
                _profilingPanel.Activate(_profilerWatchWindow);

                _profilerWatchWindow.ShowTask(this.GetTaskToRead());
            }
        } // OnAfterApplicationLogin (OnlineUIServicesEventArgs)

        private void OnAfterApplicationLogout(object sender, OnlineUIServicesEventArgs e)
        {
            if (e == null
                || e.OnlineApplicationGuid == Guid.Empty
                || e.OnlineApplicationGuid != this.ApplicationGuid)
            {
                return;
            }

            if (_profilerTab != null)
            {
                // switch panels:
                // show configuration panel (update the panels style at first)
                _profilingPanel.Activate(_profilerConfigWindow);

                _profilerWatchWindow.AfterApplicationLogout();

                _profilerConfigWindow.ShowTask(this.GetTaskToRead());
            }
        } // OnAfterApplicationLogout (OnlineUIServicesEventArgs)
        
        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            try
            {
                IMetaObjectStub metaObj = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
                // A modified device causes a refill only when it is the device this task sits
                // under. Any other device is ignored.
                if (metaObj != null && typeof(IDeviceObject).IsAssignableFrom(metaObj.ObjectType))
                {        // check if it is the relevant device
                    IDeviceObject myDevObj = this.FindDeviceObject();
                    if (myDevObj == null)
                        return;

                    if (myDevObj.MetaObject.ObjectGuid != e.ObjectGuid)
                        return;

                    this.Refill();
                }

                if (metaObj != null && typeof(ITaskConfigObject).IsAssignableFrom(metaObj.ObjectType))
                {
                    IMetaObject taskCfgObj = this.GetObjectToRead();
                    if (taskCfgObj == null)
                        return;

                    // The task's parent is the task configuration object, so only a change to that
                    // object refills this editor.
                    if (taskCfgObj.ParentObjectGuid == e.ObjectGuid)
                    {
                        this.Refill();
                    }
                }
            }
            catch { ; }
        }

        private Guid ApplicationGuid
        {
            get
            {
                ITaskConfigObject taskCfgObj = this.GetTaskConfigObjectToRead();
                if (taskCfgObj == null)
                    return Guid.Empty;

                // The application is taken to be the parent of the task configuration object.
                // Empty means no configuration object was found, and IsLoggedIn then reports
                // false.
                return taskCfgObj.MetaObject.ParentObjectGuid;
            }
        }

        private bool IsLoggedIn()
        {
            IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(this.ApplicationGuid);
            if (app == null)
                return false;

            return app.IsLoggedIn;
        }

        private static IOnlineUIServices2 OnlineUIManager
        {
            get
            {
                IOnlineUIServices services = (IOnlineUIServices)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IOnlineUIServices).FullName);
                return (services as IOnlineUIServices2);
            }
        }

		#endregion // Utilities


        #region IPrintable Members

        private class TaskPrintLine
        {
            private string _stKey = String.Empty;
            private string _stText = String.Empty;
            private string _stIndentText = String.Empty;

            public TaskPrintLine(string stText)
            {
                _stText = stText;
            }

            public TaskPrintLine(string stKey, string stText)
            {
                _stKey = stKey;
                _stText = stText;
            }

            public TaskPrintLine(string stKey, string stText, string stIndentText)
            {
                _stKey = stKey;
                _stText = stText;
                _stIndentText = stIndentText;
            }

            public int Print(Graphics g, Rectangle pageRect, Font font, Brush brush)
            {
                int y = pageRect.Top;
                int iIndent = 0;
                int width;
                int height;
                int iKeyWidth;
                Size size;

                // The indent text is only measured, never drawn. It shifts continuation lines by
                // the width of a key that is printed on an earlier line.
                if (_stIndentText != String.Empty)
                {
                    size = g.MeasureString(_stIndentText, font, pageRect.Width).ToSize();
                    iIndent = size.Width;
                }

                width = pageRect.Width - iIndent;

                height = 0;
                iKeyWidth = 0;
                if (_stKey != String.Empty)
                {
                    // the key
                    size = g.MeasureString(_stKey, font, width).ToSize();
                    int keyHeight = size.Height;
                    iKeyWidth = size.Width;
                    
                    // the text
                    size = g.MeasureString(_stText, font, width - iKeyWidth).ToSize();
                    
                    height = Math.Max(keyHeight, size.Height);
                }
                else
                {
                    height = g.MeasureString(_stText, font, width).ToSize().Height;
                }

                // A line that does not fit in the remaining height returns -1 and draws nothing.
                // The caller then retries it on the next page.
                if (y + height > pageRect.Bottom)
                {
                    return -1;
                }

                Rectangle drawRect = new Rectangle(pageRect.X + iIndent, y, pageRect.Width - iIndent, height);
                if (_stKey != String.Empty)
                {
                    g.DrawString(_stKey, font, brush, drawRect);

                    // The text is drawn to the right of the key in the same rectangle.
                    drawRect.X += iKeyWidth;
                    drawRect.Width -= iKeyWidth;
                }

                g.DrawString(_stText, font, brush, drawRect);

                return height;
            }
        }

        private class TaskPrintPainter: IPrintPainter
        {
            private TaskEditor _taskEd;
            private int _iCurrentLine = 0;
            private ArrayList _alLines = new ArrayList();

            public TaskPrintPainter(TaskEditor taskEd)
            {
                _taskEd = taskEd;
                // The print lines are captured once, when the painter is created. Edits made after
                // that do not appear in the printout.
                _alLines = this.Dump();
            }


            public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
            {
                // _iCurrentLine survives between calls, so each page continues where the last one
                // stopped. A true result asks for another page.
                nConsumedHeight = 0;

                Font font = _taskEd.Font;
                Brush brush = Brushes.Black;

                int y = pageRect.Top;
                while (_iCurrentLine < _alLines.Count)
                {
                    TaskPrintLine line = _alLines[_iCurrentLine] as TaskPrintLine;

                    Rectangle drawRect = new Rectangle(
                        pageRect.X, y, pageRect.Width, pageRect.Height - nConsumedHeight);
                    int nLineHeight = line.Print(g, drawRect, font, brush);
                    if (nLineHeight < 0)
                    {
                        // continue printing on next page
                        return true;
                    }

                    ++_iCurrentLine;
                    y += nLineHeight;
                    nConsumedHeight += nLineHeight;
                }

                return false;
            }


            private ArrayList Dump()
            {
                ITaskObject taskObj = _taskEd.GetTaskToRead();

                ArrayList lines = new ArrayList();

                lines.Add(new TaskPrintLine(I18N("Priority") + ": " + taskObj.Priority.ToString()));

                switch (taskObj.KindOf)
                {
                    case KindOfTask.Cyclic:
                        lines.Add(new TaskPrintLine(I18N("Type") + ": " + I18N("TaskTypeCyclic")));

                        string line = "Interval: " + taskObj.Interval;
                        string stUnit = taskObj.IntervalUnit.Trim();
                        if (stUnit != String.Empty)
                            line += "   Unit: " + stUnit;

                        lines.Add(new TaskPrintLine(line));
                        break;
                    case KindOfTask.Status:
                        lines.Add(new TaskPrintLine(I18N("Type") + ": " + I18N("TaskTypeStatus")));
                        lines.Add(new TaskPrintLine("Event: " + taskObj.Event));
                        break;
                    case KindOfTask.Event:
                        lines.Add(new TaskPrintLine(I18N("Type") + ": " + I18N("TaskTypeEvent")));
                        lines.Add(new TaskPrintLine("Event: " + taskObj.Event));
                        break;
                    case KindOfTask.External:
                        lines.Add(new TaskPrintLine(I18N("Type") + ": " + I18N("TaskTypeExternal")));
                        lines.Add(new TaskPrintLine("External Event: " + taskObj.ExternalEvent));
                        break;
                    case KindOfTask.Freewheeling:
                        lines.Add(new TaskPrintLine(I18N("Type") + ": " + I18N("TaskTypeFreewheeling")));
                        break;
                }

                if (taskObj.Watchdog.Enabled)
                {
                    lines.Add(new TaskPrintLine(I18N("Watchdog") + ": " + I18N("Active")));

                    string line = I18N("WatchdogTime") + ": " + taskObj.Watchdog.Time;
                    string stWdUnit = taskObj.Watchdog.TimeUnit.Trim();
                    if (stWdUnit != String.Empty)
                        line += "   " + I18N("Unit") + ": " + stWdUnit;

                    lines.Add(new TaskPrintLine(line));
                    lines.Add(new TaskPrintLine(I18N("WatchdogSensitivity") + ": " + taskObj.Watchdog.Sensitivity.ToString()));
                }
                else
                {
                    lines.Add(new TaskPrintLine(I18N("Watchdog") + ": " + I18N("Inactive")));
                }

                string stKey = I18N("POUs") + ": ";
                // With no POUs, the key is printed alone so the section still appears.
                if (taskObj.POUs.Count == 0)
                {
                    lines.Add(new TaskPrintLine(stKey));
                }
                else
                {
                    for (int i = 0; i < taskObj.POUs.Count; ++i)
                    {
                        IPouObject pou = taskObj.POUs[i];

                        string stText = pou.Name;
                        // A POU comment is only appended when it holds more than whitespace.
                        if (pou.Comment.Trim() != String.Empty)
                            stText += " (*" + pou.Comment + "*)";

                        if (i == 0)
                        {
                            lines.Add(new TaskPrintLine(stKey, stText));
                        }
                        else
                        {
                            // Later POUs print with an empty key and use the key as indent text,
                            // so their names line up under the first one.
                            lines.Add(new TaskPrintLine(String.Empty, stText, stKey));
                        }
                    }
                }

                return lines;
            } // Dump()

            private string I18N(string st)
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), st);
            }
        }

        public IPrintPainter CreatePrintPainter(long nPosition, int nLength)
        {
            // Position and length are ignored; the whole task is always printed.
            return new TaskPrintPainter(this);
        }


        #endregion // IPrintable Members
    } //TaskEditor
}
