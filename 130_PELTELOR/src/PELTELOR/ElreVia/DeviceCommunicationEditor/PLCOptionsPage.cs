/*
 * Shows and edits the PLC runtime settings kept on a device's driver info object: I/O update in
 * stop, always-mapping, stop/reset behaviour with an optional user program, the I/O application,
 * the bus cycle task, force variables, diagnosis and additional parameters. Reload reads the
 * driver info and the target settings into the controls, then rebuilds the I/O application and bus
 * cycle lists. The change handlers call SaveSettings, which writes every control back, saves the
 * editor and puts the task configuration's language model again. _bReloadActive keeps control
 * changes made by Reload from being saved, and _bDuringFillIoApplicationList does the same while
 * the I/O application combo is refilled. Setting DeviceEditorFrame subscribes the page to
 * online-state, object add/remove and undo events, and each of these leads to Reload.
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text;
	using System.Xml;
	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.DeviceEditor;
	using PELTELOR.ElreVia.DeviceObject;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.TaskConfig;
	using PELTELOR.ElreVia.PlcLogicObject;
	using PELTELOR.ElreVia.ApplicationObject;
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.InputAssistant;
    
    /// <summary>
    /// Editor page whose Control is the page itself; it reports online mode support and has no
    /// icon.
    /// </summary>
    [PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("elrevia.chm::/plc_settings.htm")]
	public class PLCOptionsPage : System.Windows.Forms.UserControl, PELTELOR.ElreVia.DeviceEditor.IEditorPage, PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance2, PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance
	{		
		/// <summary>
		/// Set only by Initialize; SaveSettings saves through its DeviceEditorFrame and the license
		/// button reaches its SimpleComPage, so Initialize must run before either is used.
		/// </summary>
		private DeviceCommunicationEditor   _comEditor;
		/// <summary>
		/// Source of the device object for every read and write; while it is null, most methods
		/// return without doing anything.
		/// </summary>
		private PELTELOR.ElreVia.DeviceEditor.IDeviceEditorFrame _deviceEditor;
		/// <summary>
		/// Undo manager of the editor's project, kept only so the compound-action handler can be
		/// detached again.
		/// </summary>
		private PELTELOR.ElreVia.Core.Objects.IUndoManager4      _undoMgr;
		
		///<summary>that's only true during Reload, so we don't write the same data permanently</summary>
		private bool _bReloadActive = false;
		
		/// <summary>
		/// True while FillIoApplicationList replaces the combo items, so the selection change this
		/// causes is not written to the driver info.
		/// </summary>
		private bool _bDuringFillIoApplicationList = false;
		private static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		private static readonly Guid GUID_INPUTASSISTANT_CATEGORY_POUS = new Guid("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}");
		/// <summary>
		/// Set when the user toggles diagnosis; the next end of an undo compound action clears it
		/// and reloads the other editors open on this device.
		/// </summary>
		private bool _bDiagnosisChange = false;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox _ckbUpdateIO;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel _panelIoApplication;
		private System.Windows.Forms.ComboBox _comboIoApp;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox _comboStopBehaviour;
		private System.Windows.Forms.TextBox _tbUserProgram;
		private System.Windows.Forms.Button _btSelectUserProgram;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox _cbBusCycle;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox _ckbUpdateAll;
		private System.Windows.Forms.GroupBox _grpAdditional;
		private System.Windows.Forms.CheckBox _ckbGenForce;
		private System.Windows.Forms.CheckBox _ckkEnableDiagnosis;
		private System.Windows.Forms.CheckBox _ckbEnableAdditionaParams;
		private System.Windows.Forms.Button _btnEditLicenses;
		
 		public PLCOptionsPage()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Must be called before the first save, because SaveSettings and the license button
		/// dereference _comEditor.
		/// </summary>
		public void Initialize(DeviceCommunicationEditor comEditor)
		{
			_comEditor = comEditor;
		}

		public PELTELOR.ElreVia.DeviceEditor.IDeviceEditorFrame DeviceEditorFrame
		{
			get { return _deviceEditor; }
			// Detaches all handlers from the previous frame before attaching them to the new one,
			// so assigning the same frame twice leaves a single subscription. The undo manager is
			// only looked up when the frame already has an Editor; otherwise undo actions never
			// trigger a reload.
			set 
			{
				if(_deviceEditor !=null)
				{
					if(_undoMgr != null)
					{
						_undoMgr.AfterEndCompoundAction2 -= new EventHandler(_undoMgr_AfterEndCompoundAction);
						_undoMgr = null;
					}
					_deviceEditor.OnlineStateChanged -= new EventHandler(OnOnlineStateChanged);
					// These object manager events are shared, so the page reloads when an object
					// is added to or removed from any project.
					SystemInstances.ObjectMgr.ObjectAdded -= new ObjectEventHandler(ObjectAdded);
					SystemInstances.ObjectMgr.ObjectRemoved -= new ObjectRemovedEventHandler(ObjectRemoved);
					
				}
				_deviceEditor = value;
				if(_deviceEditor != null)
				{
					if(_deviceEditor.Editor != null)
					{
						_undoMgr = SystemInstances.ObjectMgr.GetUndoManager(_deviceEditor.Editor.ProjectHandle) as IUndoManager4;
						if(_undoMgr != null)
							_undoMgr.AfterEndCompoundAction2 += new EventHandler(_undoMgr_AfterEndCompoundAction);
					}
					_deviceEditor.OnlineStateChanged += new EventHandler(OnOnlineStateChanged);
					SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(ObjectAdded);
					SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(ObjectRemoved);
				}
			
			}
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Detaching from the shared object manager stops it from holding a reference to the
			// disposed page and calling Reload on it.
			if( disposing )
			{
				SystemInstances.ObjectMgr.ObjectAdded -= new ObjectEventHandler(ObjectAdded);
				SystemInstances.ObjectMgr.ObjectRemoved -= new ObjectRemovedEventHandler(ObjectRemoved);
				if(_undoMgr != null)
				{
					_undoMgr.AfterEndCompoundAction2 -= new EventHandler(_undoMgr_AfterEndCompoundAction);
					_undoMgr = null;
				}
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Detaching here as well means a page whose window is gone no longer reloads after undo
		/// actions; Dispose then finds _undoMgr already null.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			if(_undoMgr != null)
			{
				_undoMgr.AfterEndCompoundAction2 -= new EventHandler(_undoMgr_AfterEndCompoundAction);
				_undoMgr = null;
			}			
			base.OnHandleDestroyed (e);
		}

		public string PageName
		{
			get{ return Strings.PLCSettingsPageName;}
		}
		
		public Icon Icon
		{
			get{return null;}
		}

		public Control Control
		{
			get{ return this;}
		}

		/// <summary>
		/// Rerunning Reload enables or disables the editable controls according to IsOnline.
		/// </summary>
		internal void OnOnlineStateChanged(object sender, EventArgs e)
		{
			Reload();
		}

		/// <summary>
		/// Writes the state of every control to the driver info in one pass, whichever control
		/// changed. Any exception, including a failed cast, is swallowed, and the remaining steps
		/// are skipped.
		/// </summary>
		private void SaveSettings()
		{
			try
			{
				if(_deviceEditor != null)
				{
					// The writing paths (this method and the I/O application handler) request the
					// device object with true; the reading paths pass false.
					PELTELOR.ElreVia.DeviceObject.IDeviceObject2 deviceObject = _deviceEditor.GetDeviceObject(true) as PELTELOR.ElreVia.DeviceObject.IDeviceObject2;
					if(deviceObject != null)
					{
						// If DriverInfo is not an IDriverInfo5 the cast throws and nothing is
						// saved; if it is null, every optional block below is skipped.
						IDriverInfo5 info = (IDriverInfo5)deviceObject.DriverInfo;
                        if (info is IDriverInfo7)
                            (info as IDriverInfo7).CreateForceVariables = _ckbGenForce.Checked;
                        if (info is IDriverInfo8)
                            (info as IDriverInfo8).EnableDiagnosis = _ckkEnableDiagnosis.Checked;
                        if (info is IDriverInfo9)
                        {
                            // Mirrors the switch in Reload so that a round trip keeps the value:
                            // hidden gives NotAvailable, visible and unchecked gives Disabled,
                            // checked and enabled gives Enabled, checked and disabled gives
                            // EnabledButLocked. For example, a loaded EnabledButLocked sets
                            // Checked and clears Enabled, and is written back as EnabledButLocked.
                            AdditionalParameterEnum value = AdditionalParameterEnum.NotAvailable;
                            if (_ckbEnableAdditionaParams.Visible)
                            {
                                if (_ckbEnableAdditionaParams.Checked)
                                {
                                    if (_ckbEnableAdditionaParams.Enabled)
                                        value = AdditionalParameterEnum.Enabled;
                                    else
                                        value = AdditionalParameterEnum.EnabledButLocked;
                                }
                                else
                                    value = AdditionalParameterEnum.Disabled;
                            }
                            (info as IDriverInfo9).AdditionalParameterSetting = value;
                        }
						if(info != null)
						{
							info.UpdateIOsInStop = _ckbUpdateIO.Checked;
                            DriverInfo_SetPlcAlwaysMapping(info, _ckbUpdateAll.Checked);
							// Indexes follow the item order from InitializeComponent: 0 safe
							// value, 1 hold value, 2 run user program. The program name is written
							// only for index 2. Any other index, such as -1 with no selection,
							// leaves the stored behaviour unchanged.
							switch(_comboStopBehaviour.SelectedIndex)
							{
								case 0:
									info.StopResetBehaviourSetting = StopResetBehaviour.SetSafeValue;
									break;
								case 1:
									info.StopResetBehaviourSetting = StopResetBehaviour.HoldCurrentValue;
									break;
								case 2:
									info.StopResetBehaviourSetting = StopResetBehaviour.RunUserProgram;
									info.StopResetBehaviourUserProgram = _tbUserProgram.Text;
									break;
							}
							
							// If the bus cycle combo has no selected item, this cast throws and
							// the catch ends the save here, before the editor is saved.
							info.BusCycleTaskGuid = ((BusTaskItem)_cbBusCycle.SelectedItem).ObjectGuid;
							// Both the guid and the display name are stored, and FillBusCycleList
							// selects a task when either one matches.
							info.BusCycleTask = ((BusTaskItem)_cbBusCycle.SelectedItem).ToString();
							
							int nProjectHandle = deviceObject.MetaObject.ProjectHandle;
							IMetaObject metaObject = deviceObject.MetaObject;
							// The download context of the I/O application and the device's
							// language model are dropped before the editor is saved; afterwards
							// the task configuration's language model is put again.
							if(info.IoApplication != Guid.Empty)
								SystemInstances.LanguageModelMgr.ClearDownloadContext(info.IoApplication);
							SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(nProjectHandle, metaObject.ObjectGuid);
							_comEditor.DeviceEditorFrame.Editor.Save(true);

							// The task configuration is found through the application selected in
							// the combo, which matches info.IoApplication once the I/O application
							// handler has run.
							IMetaObjectStub taskConfigObject = FindTaskConfigObject((IDeviceObject3)deviceObject);
							if(taskConfigObject != null)
							{
								IMetaObject tcMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, taskConfigObject.ObjectGuid);
								if(tcMetaObject != null && tcMetaObject.Object is ITaskConfigObject)
								{
									ITaskConfigObject tc = (ITaskConfigObject)tcMetaObject.Object;
									SystemInstances.LanguageModelMgr.PutLanguageModel(tc, true);
								}
							}
						}
					}
					else
					{
						// If the device object is not available as IDeviceObject2, the controls
						// are reset to the stored state instead.
						Reload();
					}
				}
			}
			catch{}
		}

		/// <summary>
		/// Shared CheckedChanged handler. Reload sets Checked itself, and this guard keeps those
		/// changes from being saved back.
		/// </summary>
		private void _changedSettings(object sender, System.EventArgs e)
		{
			if(!_bReloadActive)
				SaveSettings();
		}

		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index 0 or 1 clears and locks the program field. The cleared text is never written,
			// because SaveSettings stores the program only for index 2. Since this also runs
			// during Reload, Reload selecting index 0 or 1 empties the text box too.
			switch(_comboStopBehaviour.SelectedIndex)
			{
				case 0:
				case 1:
					_tbUserProgram.Enabled = false;
					_tbUserProgram.Text = string.Empty;
					_btSelectUserProgram.Enabled = false;
					break;
				case 2:
					_tbUserProgram.Enabled = true;
					_btSelectUserProgram.Enabled = true;
                    break;
			}
			if(!_bReloadActive)
				SaveSettings();
		}

		/// <summary>
		/// Opens the input assistant limited to PROGRAM POUs in the scope of the device's I/O
		/// application. It does nothing when no I/O application is set or the object no longer
		/// exists, and an empty or null result leaves the field unchanged.
		/// </summary>
		private void _btSelectUserProgram_Click(object sender, System.EventArgs e)
		{
			Guid ioApp = Guid.Empty;
			int nProjectHandle = -1;
			if(_deviceEditor != null)
			{
				PELTELOR.ElreVia.DeviceObject.IDeviceObject2 deviceObject = _deviceEditor.GetDeviceObject(false) as PELTELOR.ElreVia.DeviceObject.IDeviceObject2;
				if(deviceObject != null)
				{
					nProjectHandle = deviceObject.MetaObject.ProjectHandle;
					IDriverInfo2 info = (IDriverInfo2)deviceObject.DriverInfo;
					ioApp = info.IoApplication;
				}
				if(ioApp != Guid.Empty && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ioApp))
				{	
					IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
					IInputAssistantCategory[] categories = new IInputAssistantCategory[1];
					IPOUsInputAssistantCategory progCategory = (IPOUsInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANT_CATEGORY_POUS);
					progCategory.Name = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Programs");
					((IInputAssistantCategory2)progCategory).SetFlag(CategoryFlags.HideParester, false);
					// Restricts the POU category to programs only.
					progCategory.POUTypes = new Operator[]{Operator.PROGRAM};
					categories[0] = progCategory;
                    Guid devApp = ioApp;
					// The project handle and the I/O application guid give the scope in which the
					// assistant lists programs.
					string sProg = service.Invoke(
						categories,
						null,
						null,
						null,
						null,
						null,
						nProjectHandle,
                        devApp,
						this);
					if(sProg != null && sProg != string.Empty)
					{
						_tbUserProgram.Text = sProg;
						// The text box is read-only, so this button is the only way the program
						// name changes, and the page saves right away.
						SaveSettings();						
					}
				}
			}
		}

        /// <summary>
        /// Looks two levels below the device: each direct child, then each application object among
        /// that child's children. It returns the first application that is logged in. No match, or
        /// any exception (including a null _deviceEditor), gives an empty state whose
        /// OnlineApplication is Guid.Empty.
        /// </summary>
        internal PELTELOR.ElreVia.DeviceEditor.OnlineState OnlineState
        {
            get
            {
                try
                {
                    PELTELOR.ElreVia.DeviceObject.IDeviceObject deviceObject = _deviceEditor.GetDeviceObject(false);
                    if (deviceObject != null && deviceObject.MetaObject != null)
                    {
                        foreach (Guid subId in deviceObject.MetaObject.SubObjectGuids)
                        {
                            IMetaObjectStub subObject = SystemInstances.ObjectMgr.GetMetaObjectStub(deviceObject.MetaObject.ProjectHandle, subId);
                            if (subObject != null)
                            {
                                foreach (Guid plcSubId in subObject.SubObjectGuids)
                                {
                                    IMetaObjectStub plcSubObject = SystemInstances.ObjectMgr.GetMetaObjectStub(deviceObject.MetaObject.ProjectHandle, plcSubId);
                                    if (plcSubObject != null && typeof(IApplicationObject).IsAssignableFrom(plcSubObject.ObjectType))
                                    {
                                        IOnlineApplication onlineApp = SystemInstances.OnlineMgr.GetApplication(plcSubId);
                                        if (onlineApp != null)
                                        {
                                            if (onlineApp.IsLoggedIn)
                                            {
                                                return new PELTELOR.ElreVia.DeviceEditor.OnlineState() { OnlineApplication = plcSubId };
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }                
                return new PELTELOR.ElreVia.DeviceEditor.OnlineState();
            }
        }

        /// <summary>
        /// True when any application two levels below the device is logged in, according to
        /// OnlineState.
        /// </summary>
        internal bool IsOnline
        {
            get
            {
                return OnlineState.OnlineApplication != Guid.Empty;
            }
        }
		
		/// <summary>
		/// Loads the driver info and the target settings into the controls while _bReloadActive
		/// suppresses the save handlers, then rebuilds both lists.
		/// </summary>
		public void Reload()
		{
			_bReloadActive = true;
			try
			{
				if(_deviceEditor != null)
				{
					PELTELOR.ElreVia.DeviceObject.IDeviceObject2 deviceObject = _deviceEditor.GetDeviceObject(false) as PELTELOR.ElreVia.DeviceObject.IDeviceObject2;
					if(deviceObject != null)
					{
                        bool isRuleSet = false;
                        bool enableAdditionalParams = false;
                        bool isDiagnosisActive = false;
                        // Without target settings for the device, all three flags stay false. The
                        // stop-program option is then removed, even though GetBoolValue would
                        // default it to true.
                        var ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(((deviceObject as IDeviceObject5).DeviceIdentificationNoSimulation));
                        if (ts != null)
                        {
                            isRuleSet = ts.GetBoolValue("deviceconfiguration\\enablePlcOptionsStopProgram", true);
                            enableAdditionalParams = ts.GetBoolValue("deviceconfiguration\\enableAdditionalSettings", false);
                            var dia = ts.GetStringValue("library-management\\placeholder-libraries\\CAA Device Diagnosis", string.Empty);
                            if (!string.IsNullOrEmpty(dia))
                            {
                                isDiagnosisActive = true;
                            }
                        }
                        // Removes the "run user program" item. The Count check makes later reloads
                        // skip the removal, and this page never adds the item again.
                        if (!isRuleSet && _comboStopBehaviour.Items.Count > 2)
                            _comboStopBehaviour.Items.RemoveAt(2);
                        if (!enableAdditionalParams)
                            _ckbGenForce.Enabled = false;
						// When online, the editable controls are locked. When offline, the user
						// program field and button are left to the stop behaviour handling, which
						// enables them only for index 2.
						if(IsOnline)
						{
							_comboIoApp.Enabled = false;
							_comboStopBehaviour.Enabled = false;
							_tbUserProgram.Enabled = false;
							_btSelectUserProgram.Enabled = false;
							_ckbUpdateIO.Enabled = false;
							_cbBusCycle.Enabled = false;
							_ckbUpdateAll.Enabled = false;
						}
						else
						{
							_comboIoApp.Enabled = true;
							_comboStopBehaviour.Enabled = true;
							_ckbUpdateIO.Enabled = true;
							_cbBusCycle.Enabled = true;
							_ckbUpdateAll.Enabled = true;
						}

						// A DriverInfo that is not an IDriverInfo4 throws here; the catch skips
						// the remaining loads, but both lists are still filled afterwards.
						IDriverInfo4 info = (IDriverInfo4)deviceObject.DriverInfo;
						if (info != null)
						{
							_ckbUpdateIO.Checked = info.UpdateIOsInStop;
							_ckbUpdateAll.Checked = DriverInfo_GetPlcAlwaysMapping(info);
							// Setting SelectedIndex fires comboBox1_SelectedIndexChanged, which
							// updates the program controls but does not save while _bReloadActive
							// is set. A stored RunUserProgram is shown as index 0 when the target
							// disables it, and is not written back until the user changes a
							// setting.
							switch (info.StopResetBehaviourSetting)
							{
								case StopResetBehaviour.SetSafeValue:
									_comboStopBehaviour.SelectedIndex = 0;
									break;
								case StopResetBehaviour.HoldCurrentValue:
									_comboStopBehaviour.SelectedIndex = 1;
									break;
								case StopResetBehaviour.RunUserProgram:
                                    if(isRuleSet)
                                    {
                                        _comboStopBehaviour.SelectedIndex = 2;
                                        // The text is set after the index because choosing an
                                        // index other than 2 clears it.
                                        _tbUserProgram.Text = info.StopResetBehaviourUserProgram;
                                        _tbUserProgram.Enabled = true;
                                        _btSelectUserProgram.Enabled = true;
                                    }
                                    else
                                    {
                                        _comboStopBehaviour.SelectedIndex = 0;
                                    }
									break;
							}
						}

                        if (info is IDriverInfo7)
                            _ckbGenForce.Checked = (info as IDriverInfo7).CreateForceVariables;
                        else
                            _ckbGenForce.Enabled = false;
                        // Diagnosis can be edited only when the driver info is an IDriverInfo8 and
                        // the target settings name a diagnosis placeholder library.
                        if (info is IDriverInfo8 && isDiagnosisActive != false)
                            _ckkEnableDiagnosis.Checked = (info as IDriverInfo8).EnableDiagnosis;
                        else          
                            _ckkEnableDiagnosis.Enabled = false;
                        // Hidden by default. SaveSettings reads Visible to decide whether to write
                        // NotAvailable.
                        _ckbEnableAdditionaParams.Visible = false;
                        if (info is IDriverInfo9)
                        {
                            _ckbEnableAdditionaParams.Visible = true;
                            _ckbEnableAdditionaParams.Enabled = true;
                            var value = (info as IDriverInfo9).AdditionalParameterSetting;
                            switch (value)
                            {
                                case AdditionalParameterEnum.NotAvailable:
                                    _ckbEnableAdditionaParams.Visible = false;
                                    break;
                                case AdditionalParameterEnum.Disabled:
                                    _ckbEnableAdditionaParams.Checked = false;
                                    break;
                                case AdditionalParameterEnum.Enabled:
                                    _ckbEnableAdditionaParams.Checked = true;
                                    break;
                                case AdditionalParameterEnum.EnabledButLocked:
                                    _ckbEnableAdditionaParams.Checked = true;
                                    _ckbEnableAdditionaParams.Enabled = false;
                                    break;
                            }
                        }
                    }
				}
			}
			catch{}
			// Runs outside the try, so the lists are rebuilt even after an exception.
			// _bReloadActive is still true here, so selection changes during the fill do not save.
			FillIoApplicationList();
			FillBusCycleList();
			_bReloadActive = false;
		}

		/// <summary>
		/// Follows ParentObjectGuid up to the root and returns that top stub, not the nearest
		/// device. It returns null for an empty guid or a missing object; for an object two levels
		/// under a root, it returns the root's stub.
		/// </summary>
		internal static IMetaObjectStub GetHostStub(int nProjectHandle, Guid ObjectGuid)
		{
			if(ObjectGuid != Guid.Empty && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
			{
				IMetaObjectStub hostStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
				while(hostStub.ParentObjectGuid != Guid.Empty)
				{
					hostStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, hostStub.ParentObjectGuid);
				}
				return(hostStub);
			}
			return null;
		}

		/// <summary>
		/// Writes the chosen application guid to the driver info and saves, then rebuilds the bus
		/// cycle list because the tasks come from that application's task configuration. If the
		/// rebuild selects a task that differs from the stored one, the bus cycle handler saves
		/// again.
		/// </summary>
		private void _comboIoApp_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!_bDuringFillIoApplicationList)
			{
				if(_deviceEditor != null)
				{
					PELTELOR.ElreVia.DeviceObject.IDeviceObject2 deviceObject = _deviceEditor.GetDeviceObject(true) as PELTELOR.ElreVia.DeviceObject.IDeviceObject2;
					if(deviceObject != null)
					{
						IDriverInfo2 info = (IDriverInfo2)deviceObject.DriverInfo;
						if(info == null)
						{
							FillIoApplicationList();
						}
						else
						{
							info.IoApplication = ((IoApplicationItem)_comboIoApp.SelectedItem).ApplicationGuid;
							SaveSettings();
						}
					}
					FillBusCycleList();
				}
			}
		}

		/// <summary>
		/// Lists the application objects under the PLC logic object, sorted, with a "no I/O
		/// application" entry (Guid.Empty) at index 0. The panel is hidden when the driver cannot
		/// set an I/O application or there is no PLC logic object.
		/// </summary>
		private void FillIoApplicationList()
		{
			_bDuringFillIoApplicationList = true;
			try
			{
				if(_deviceEditor != null)
				{
					PELTELOR.ElreVia.DeviceObject.IDeviceObject2 deviceObject = _deviceEditor.GetDeviceObject(false) as PELTELOR.ElreVia.DeviceObject.IDeviceObject2;
					if(deviceObject != null)
					{
						IDriverInfo2 info = (IDriverInfo2)deviceObject.DriverInfo;
						if(info == null || info.CanSetIoApplication == false)
						{
							_panelIoApplication.Hide();
							// Returning inside the try still runs the finally block, which clears
							// the fill flag.
							return;
						}
						IMetaObject plcLogic = GetPlcLogic();
						if(plcLogic == null)
						{
							_panelIoApplication.Hide();
							return;
						}
						IoApplicationItem selectedItem = null;
						ArrayList ioApps	 = new ArrayList();
						foreach(Guid subGuid in plcLogic.SubObjectGuids)
						{
							IMetaObject subObject = SystemInstances.ObjectMgr.GetObjectToRead(plcLogic.ProjectHandle, subGuid);
							if(subObject.Object is IApplicationObject)
							{
								IoApplicationItem item = new IoApplicationItem(subGuid, subObject.Name);
								ioApps.Add(item);
								if(subGuid == info.IoApplication)
								{
									selectedItem = item;
								}
							}
						}
						// Sorting uses the items' own comparison and happens before the empty
						// entry is inserted, so that entry stays first.
						ioApps.Sort();

						{
							IoApplicationItem item = new IoApplicationItem(Guid.Empty, Strings.ItemNoIoApplication);
							ioApps.Insert(0, item);
							// A stored guid that matches no child, for example one whose
							// application was deleted, selects the empty entry. This is not saved,
							// because the fill flag suppresses the combo handler.
							if(selectedItem == null)
								selectedItem = item;
							_comboIoApp.Items.Clear();
							_comboIoApp.Items.AddRange(ioApps.ToArray());
							_comboIoApp.SelectedItem = selectedItem;
							_panelIoApplication.Show();
						}
					}
				}
			}
			catch{}
			finally
			{
				_bDuringFillIoApplicationList = false;
			}
		}

		/// <summary>
		/// Returns the first direct child of the device whose object is an IPlcLogicObject. Each
		/// child is loaded with GetObjectToRead until a match is found.
		/// </summary>
		internal IMetaObject GetPlcLogic()
		{
			if(_deviceEditor != null)
			{
				PELTELOR.ElreVia.DeviceObject.IDeviceObject2 deviceObject = _deviceEditor.GetDeviceObject(false) as PELTELOR.ElreVia.DeviceObject.IDeviceObject2;
				IMetaObject deviceMeta = deviceObject.MetaObject;
				if(deviceMeta == null)
					return null;
				foreach(Guid subGuid in deviceMeta.SubObjectGuids)
				{
					IMetaObject subObject = SystemInstances.ObjectMgr.GetObjectToRead(deviceMeta.ProjectHandle, subGuid);
					if(subObject.Object is IPlcLogicObject)
					{
						return(subObject);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first child of the I/O application selected in the combo whose type is a
		/// task configuration. It returns null when there is no device, no PLC logic object, no
		/// selection, or the empty entry is selected.
		/// </summary>
		private IMetaObjectStub FindTaskConfigObject(IDeviceObject3 deviceObject)
		{
			IMetaObjectStub tcStub = null;
			if(deviceObject != null)
			{
				IDriverInfo5 info = (IDriverInfo5)((IDeviceObject2)deviceObject).DriverInfo;
				IoApplicationItem ioApp = (IoApplicationItem)_comboIoApp.SelectedItem;
				IMetaObject plcLogic = GetPlcLogic();
				if(plcLogic == null)
					return(null);

				if(ioApp != null && ioApp.ApplicationGuid != Guid.Empty)
				{
					IMetaObjectStub applicationStub = SystemInstances.ObjectMgr.GetMetaObjectStub(plcLogic.ProjectHandle, ioApp.ApplicationGuid);
					if(applicationStub != null)
					{
						foreach(Guid subGuid in applicationStub.SubObjectGuids)
						{
							IMetaObjectStub subStub = SystemInstances.ObjectMgr.GetMetaObjectStub(plcLogic.ProjectHandle, subGuid);
							if( typeof(ITaskConfigObject).IsAssignableFrom(subStub.ObjectType))
							{
								tcStub = subStub;
								break;
							}
						}
					}
				}
			}
			return(tcStub);
		}

		/// <summary>
		/// Builds the bus cycle list from the tasks of the task configuration, sorted, with a
		/// default entry (Guid.Empty) at index 0. Without a task configuration, only the default
		/// entry is listed.
		/// </summary>
		private void FillBusCycleList()
		{
			try
			{
				if(_deviceEditor != null)
				{
					PELTELOR.ElreVia.DeviceObject.IDeviceObject3 deviceObject = _deviceEditor.GetDeviceObject(false) as PELTELOR.ElreVia.DeviceObject.IDeviceObject3;
					if(deviceObject != null)
					{
						IMetaObjectStub tcStub = FindTaskConfigObject(deviceObject);
						IMetaObject plcLogic = GetPlcLogic();
						if(plcLogic == null)
							return;
						
						IDriverInfo5 info = (IDriverInfo5)((IDeviceObject2)deviceObject).DriverInfo;

						ArrayList taskList	 = new ArrayList();
						BusTaskItem selectedItem = null;
						if(tcStub != null)
						{
							foreach(Guid subGuid in tcStub.SubObjectGuids)
							{
								IMetaObject subObject = SystemInstances.ObjectMgr.GetObjectToRead(plcLogic.ProjectHandle, subGuid);
							
								if(subObject.Object is ITaskObject)
								{
									ITaskObject task = (ITaskObject)subObject.Object;
									BusTaskItem item = new BusTaskItem(task.MetaObject.ObjectGuid, task.Name);
									taskList.Add(item);
									if(info != null)
									{
										// A task matches by guid or by name; if several match, the
										// last one in sub-object order wins. For example, a stored
										// guid of Guid.Empty with the stored name "X" still
										// selects task X.
										if(info.BusCycleTaskGuid == task.MetaObject.ObjectGuid || info.BusCycleTask == task.Name)
										{
											selectedItem = item;
										}
									}
								}
							}
						}
						taskList.Sort();
						
						{
							BusTaskItem item = new BusTaskItem(Guid.Empty, Strings.DefaultBusTask);
							taskList.Insert(0, item);
							if(selectedItem == null)
								selectedItem = item;
							_cbBusCycle.Items.Clear();
							_cbBusCycle.Items.AddRange(taskList.ToArray());
							_cbBusCycle.SelectedItem = selectedItem;
						}
					}
				}
			}
			catch{}
		}

		/// <summary>
		/// Saves only when the selected guid or the shown text differs from the stored values, so
		/// the selection FillBusCycleList restores does not save again.
		/// </summary>
		private void _cbBusCycle_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!_bReloadActive)
			{
				if(_deviceEditor != null)
				{
					PELTELOR.ElreVia.DeviceObject.IDeviceObject2 deviceObject = _deviceEditor.GetDeviceObject(false) as PELTELOR.ElreVia.DeviceObject.IDeviceObject2;
					if(deviceObject != null)
					{
						IDriverInfo5 info = (IDriverInfo5)deviceObject.DriverInfo;
						if(info == null)
						{
							FillBusCycleList();
						}
						else
						{
							Guid taskGuid = ((BusTaskItem)_cbBusCycle.SelectedItem).ObjectGuid;
							if(info.BusCycleTaskGuid != taskGuid || info.BusCycleTask != _cbBusCycle.Text)
								SaveSettings();
						}
					}
				}
			}
		}

		/// <summary>
		/// Any object added in the object manager reloads the page, unless a reload is already
		/// running.
		/// </summary>
		private void ObjectAdded(object sender, ObjectEventArgs e)
		{
			if(!_bReloadActive)
			{
				try
				{
					Reload();
				}
				catch{}
			}
		}

		private void ObjectRemoved(object sender, ObjectRemovedEventArgs e)
		{
			if(!_bReloadActive)
			{
				try
				{
					Reload();
				}
				catch{}
			}
		}

		/// <summary>
		/// Runs after each undo compound action. If diagnosis was toggled, it first reloads every
		/// open editor whose top host is this device and whose host type is a device or an explicit
		/// connector. Because GetHostStub returns the root, editors match only when the device is
		/// the top of their parent chain.
		/// </summary>
		private void _undoMgr_AfterEndCompoundAction(object sender, EventArgs e)
		{
			if(!_bReloadActive)
			{
				if(_bDiagnosisChange)
				{
					_bDiagnosisChange =false;
					IDeviceObject devObj = _deviceEditor.GetDeviceObject(false);
					IEditor[] allEditors = SystemInstances.Engine.EditorManager.GetEditors();
					if (devObj != null)
					{
						foreach(IEditor editor in allEditors)
						{
			 				IMetaObjectStub hostObject = GetHostStub(editor.ProjectHandle, editor.ObjectGuid);
							if (hostObject != null && hostObject.ObjectGuid == devObj.MetaObject.ObjectGuid)
							{
								if (typeof(IDeviceObject).IsAssignableFrom(hostObject.ObjectType)||typeof(IExplicitConnector).IsAssignableFrom(hostObject.ObjectType))
								{
									editor.Reload();
								}
							}
						}
					}
				}
				try
				{
					Reload();
				}
				catch{}
			}
			
		}

		
		/// <summary>
		/// Fixed identifier of this page.
		/// </summary>
		public string PageIdentifier
		{
			get{return "PLCOptionsPage";}
		}

        /// <summary>
        /// Reads the always-mapping flag directly from IDriverInfo6 if available; otherwise it
        /// calls the generic extension function with an &lt;Input/&gt; document and parses the
        /// reply's root text as an XML boolean ("true" or "1"). Returns false when neither is
        /// supported.
        /// </summary>
        private bool DriverInfo_GetPlcAlwaysMapping(PELTELOR.ElreVia.DeviceObject.IDriverInfo driverinfo)
        {
            if (driverinfo is PELTELOR.ElreVia.DeviceObject.IDriverInfo6)
            {
                return (driverinfo as PELTELOR.ElreVia.DeviceObject.IDriverInfo6).PlcAlwaysMapping;
            }
            if (driverinfo is PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider &&
                (driverinfo as PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider).IsFunctionAvailable("GetPlcAlwaysMapping"))
            {
                XmlDocument inputXmlDocument = new XmlDocument();
                inputXmlDocument.AppendChild(inputXmlDocument.CreateElement("Input"));
                XmlDocument xmlDocument = (driverinfo as PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider).CallFunction("GetPlcAlwaysMapping", inputXmlDocument);
                return XmlConvert.ToBoolean(xmlDocument.DocumentElement.InnerText);
            }
            return false;
        }

        /// <summary>
        /// Writes through IDriverInfo6 if available; otherwise it sends
        /// &lt;Input&gt;&lt;value&gt;true&lt;/value&gt;&lt;/Input&gt; (or false) to the extension
        /// function. With neither available, the value is dropped.
        /// </summary>
        private void DriverInfo_SetPlcAlwaysMapping(PELTELOR.ElreVia.DeviceObject.IDriverInfo driverinfo, bool value)
        {
            if (driverinfo is PELTELOR.ElreVia.DeviceObject.IDriverInfo6)
            {
                (driverinfo as PELTELOR.ElreVia.DeviceObject.IDriverInfo6).PlcAlwaysMapping = value;
                return;
            }
            if (driverinfo is PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider  &&
                (driverinfo as PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider).IsFunctionAvailable("SetPlcAlwaysMapping"))
            {
                XmlDocument inputXmlDocument = new XmlDocument();
                inputXmlDocument.AppendChild(inputXmlDocument.CreateElement("Input"));
                inputXmlDocument.DocumentElement.AppendChild(inputXmlDocument.CreateElement("value"));
                inputXmlDocument.DocumentElement["value"].InnerText = XmlConvert.ToString(value);
                (driverinfo as PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider).CallFunction("SetPlcAlwaysMapping", inputXmlDocument);
            }
        }

        public bool HasOnlineMode
        {
            get { return true; }
        }

        /// <summary>
        /// Designer layout. The three stop behaviour items are added in the order the index
        /// switches rely on. The diagnosis box has its own handler, while the other checkboxes
        /// share _changedSettings.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PLCOptionsPage));
            this._ckbUpdateIO = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._btnEditLicenses = new System.Windows.Forms.Button();
            this._ckbUpdateAll = new System.Windows.Forms.CheckBox();
            this._btSelectUserProgram = new System.Windows.Forms.Button();
            this._tbUserProgram = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this._comboStopBehaviour = new System.Windows.Forms.ComboBox();
            this._panelIoApplication = new System.Windows.Forms.Panel();
            this._comboIoApp = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._cbBusCycle = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this._grpAdditional = new System.Windows.Forms.GroupBox();
            this._ckbEnableAdditionaParams = new System.Windows.Forms.CheckBox();
            this._ckkEnableDiagnosis = new System.Windows.Forms.CheckBox();
            this._ckbGenForce = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this._panelIoApplication.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this._grpAdditional.SuspendLayout();
            this.SuspendLayout();
            // 
            // _ckbUpdateIO
            // 
            resources.ApplyResources(this._ckbUpdateIO, "_ckbUpdateIO");
            this._ckbUpdateIO.Name = "_ckbUpdateIO";
            this._ckbUpdateIO.UseVisualStyleBackColor = true;
            this._ckbUpdateIO.CheckedChanged += new System.EventHandler(this._changedSettings);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this._btnEditLicenses);
            this.groupBox1.Controls.Add(this._ckbUpdateAll);
            this.groupBox1.Controls.Add(this._btSelectUserProgram);
            this.groupBox1.Controls.Add(this._tbUserProgram);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._comboStopBehaviour);
            this.groupBox1.Controls.Add(this._ckbUpdateIO);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // _btnEditLicenses
            // 
            resources.ApplyResources(this._btnEditLicenses, "_btnEditLicenses");
            this._btnEditLicenses.Name = "_btnEditLicenses";
            this._btnEditLicenses.UseVisualStyleBackColor = true;
            this._btnEditLicenses.Click += new System.EventHandler(this._btnEditLicenses_Click);
            // 
            // _ckbUpdateAll
            // 
            resources.ApplyResources(this._ckbUpdateAll, "_ckbUpdateAll");
            this._ckbUpdateAll.Name = "_ckbUpdateAll";
            this._ckbUpdateAll.UseVisualStyleBackColor = true;
            this._ckbUpdateAll.CheckedChanged += new System.EventHandler(this._changedSettings);
            // 
            // _btSelectUserProgram
            // 
            resources.ApplyResources(this._btSelectUserProgram, "_btSelectUserProgram");
            this._btSelectUserProgram.Name = "_btSelectUserProgram";
            this._btSelectUserProgram.UseVisualStyleBackColor = true;
            this._btSelectUserProgram.Click += new System.EventHandler(this._btSelectUserProgram_Click);
            // 
            // _tbUserProgram
            // 
            resources.ApplyResources(this._tbUserProgram, "_tbUserProgram");
            this._tbUserProgram.Name = "_tbUserProgram";
            this._tbUserProgram.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _comboStopBehaviour
            // 
            this._comboStopBehaviour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboStopBehaviour.FormattingEnabled = true;
            this._comboStopBehaviour.Items.AddRange(new object[] {
            resources.GetString("_comboStopBehaviour.Items"),
            resources.GetString("_comboStopBehaviour.Items1"),
            resources.GetString("_comboStopBehaviour.Items2")});
            resources.ApplyResources(this._comboStopBehaviour, "_comboStopBehaviour");
            this._comboStopBehaviour.Name = "_comboStopBehaviour";
            this._comboStopBehaviour.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // _panelIoApplication
            // 
            this._panelIoApplication.Controls.Add(this._comboIoApp);
            this._panelIoApplication.Controls.Add(this.label3);
            resources.ApplyResources(this._panelIoApplication, "_panelIoApplication");
            this._panelIoApplication.Name = "_panelIoApplication";
            // 
            // _comboIoApp
            // 
            this._comboIoApp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboIoApp.FormattingEnabled = true;
            resources.ApplyResources(this._comboIoApp, "_comboIoApp");
            this._comboIoApp.Name = "_comboIoApp";
            this._comboIoApp.SelectedIndexChanged += new System.EventHandler(this._comboIoApp_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _cbBusCycle
            // 
            this._cbBusCycle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbBusCycle.FormattingEnabled = true;
            resources.ApplyResources(this._cbBusCycle, "_cbBusCycle");
            this._cbBusCycle.Name = "_cbBusCycle";
            this._cbBusCycle.SelectedIndexChanged += new System.EventHandler(this._cbBusCycle_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this._cbBusCycle);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // _grpAdditional
            // 
            resources.ApplyResources(this._grpAdditional, "_grpAdditional");
            this._grpAdditional.Controls.Add(this._ckbEnableAdditionaParams);
            this._grpAdditional.Controls.Add(this._ckkEnableDiagnosis);
            this._grpAdditional.Controls.Add(this._ckbGenForce);
            this._grpAdditional.Name = "_grpAdditional";
            this._grpAdditional.TabStop = false;
            // 
            // _ckbEnableAdditionaParams
            // 
            resources.ApplyResources(this._ckbEnableAdditionaParams, "_ckbEnableAdditionaParams");
            this._ckbEnableAdditionaParams.Name = "_ckbEnableAdditionaParams";
            this._ckbEnableAdditionaParams.UseVisualStyleBackColor = true;
            this._ckbEnableAdditionaParams.CheckedChanged += new System.EventHandler(this._changedSettings);
            // 
            // _ckkEnableDiagnosis
            // 
            resources.ApplyResources(this._ckkEnableDiagnosis, "_ckkEnableDiagnosis");
            this._ckkEnableDiagnosis.Name = "_ckkEnableDiagnosis";
            this._ckkEnableDiagnosis.UseVisualStyleBackColor = true;
            this._ckkEnableDiagnosis.CheckedChanged += new System.EventHandler(this._ckkEnableDiagnosis_CheckedChanged);
            // 
            // _ckbGenForce
            // 
            resources.ApplyResources(this._ckbGenForce, "_ckbGenForce");
            this._ckbGenForce.Name = "_ckbGenForce";
            this._ckbGenForce.UseVisualStyleBackColor = true;
            this._ckbGenForce.CheckedChanged += new System.EventHandler(this._changedSettings);
            // 
            // PLCOptionsPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._grpAdditional);
            this.Controls.Add(this._panelIoApplication);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Name = "PLCOptionsPage";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this._panelIoApplication.ResumeLayout(false);
            this._panelIoApplication.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this._grpAdditional.ResumeLayout(false);
            this._grpAdditional.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Marks the change before saving, so the dependent editors are reloaded when the resulting
        /// undo compound action ends.
        /// </summary>
        private void _ckkEnableDiagnosis_CheckedChanged(object sender, EventArgs e)
        {
            if(!_bReloadActive)
            {
                _bDiagnosisChange = true;
                SaveSettings();
            }
        }

        /// <summary>
        /// Opens the license dialog when the command is enabled. Otherwise it asks the user, with a
        /// Yes/No prompt under a named key when IMessageService3 is available and Yes/No/Cancel
        /// otherwise; only Yes starts the active path wizard of the communication page.
        /// </summary>
        private void _btnEditLicenses_Click(object sender, EventArgs e)
        {
            ShowLicenseDialogCommand command = new ShowLicenseDialogCommand();
            if (command.Enabled)
            {
                command.ExecuteBatch(command.BatchCommand);
            }
            else
            {
                string message = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidCommunicationSettings"); 
                PromptResult result;
                if (SystemInstances.Engine.MessageService is IMessageService3)
                    result = (SystemInstances.Engine.MessageService as IMessageService3).Prompt(message, PromptChoice.YesNo, PromptResult.Yes, "InvalidCommunicationSettings");
                else
                    result = SystemInstances.Engine.MessageService.Prompt(message, PromptChoice.YesNoCancel, PromptResult.Yes);

                if (result == PromptResult.Cancel)
                    return;
                else if (result == PromptResult.Yes)
                {
                    try
                    {
                        if(_comEditor.SimpleComPage != null)
                            _comEditor.SimpleComPage.TriggerActivePathWizard();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Walks from the object up through its parents and returns the first one, the object
        /// itself included, that is a device object. It returns null for a missing object, when the
        /// root is reached without a match, or when a parent cannot be read.
        /// </summary>
        private static PELTELOR.ElreVia.Core.Objects.IMetaObject FindDeviceObject(int nProjectHandle, Guid appObjectGuid)
        {
            if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, appObjectGuid))
            {
                PELTELOR.ElreVia.Core.Objects.IMetaObject objMeta = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, appObjectGuid);

                while (!(objMeta.Object is PELTELOR.ElreVia.DeviceObject.IDeviceObject))
                {
                    if (objMeta.ParentObjectGuid == System.Guid.Empty)
                        return null;

                    objMeta = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objMeta.ParentObjectGuid);
                    if (objMeta == null)
                        return null;
                }
                return objMeta;
            }
            return null;
        }
	}
}
