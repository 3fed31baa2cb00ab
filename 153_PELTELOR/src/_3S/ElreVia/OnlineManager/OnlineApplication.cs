/*
 * Manages one online application on a controller device: logging in, reading back its content and
 * info, and producing or sending download and boot-project data. Project objects are resolved on
 * demand from the stored application GUID. An online device is fetched from the online manager and
 * connected either shared (IOnlineDevice3) or through a newly created exclusive device. In Login
 * and the two read methods, any failure makes the catch block drop the device, clear the login and
 * flow-control flags, and disconnect before rethrowing. Downloads first regenerate code when the
 * compiled state is not up to date, then choose compact or classic format from the device's target
 * settings.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.IO;
using PELTELOR.ElreVia.Core.Online;
using System.Diagnostics;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.Components;
using System.Security.Cryptography;
using System.Threading;


namespace PELTELOR.ElreVia.OnlineManager 
{
    public partial class OnlineApplication : IOnlineApplication17, IDisposable
	{
        /// <summary>
        /// The device connection for this application. It is acquired by Login and the read
        /// methods, set to null whenever their catch blocks run, and replaced by a freshly created
        /// device when the fetched one lacks IOnlineDevice3.
        /// </summary>
        private IOnlineDevice _device;
        /// <summary>
        /// Every project lookup (OnlApplObject, DeviceGuid, names) is resolved from this value on
        /// each access rather than cached.
        /// </summary>
        private System.Guid _onlapplobjectguid;
        private ApplicationState _appState;
        private OperatingState _opState;

        private bool _bLoggedIn = false;
        /// <summary>
        /// True only from the start of Login until its finally block, including when Login fails or
        /// returns false.
        /// </summary>
        private bool _bLoginInProgress = false;
        /// <summary>
        /// Zero means no session. Login refuses to run only when logged in with a nonzero id, and
        /// the boot-project writers set a nonzero value while it is zero.
        /// </summary>
        private uint _dwSessionId = 0;
        private uint _dwPersistentCRC = 0;
        private uint _dwPersistentLen = 0;
        /// <summary>
        /// Created on the first Login with a one-second interval and stopped on every later Login,
        /// so a tick pending from an earlier session does not fire into the new one.
        /// </summary>
        System.Windows.Forms.Timer _delayedLogoutTimer = null;

        /// <summary>
        /// Feature code passed to CodeMeterDongle.FindByFeatureCode when EncryptDownloadCode looks
        /// up the dongle.
        /// </summary>
        private const uint FEATURECODE_ENCRYPT = 65536;

        /// <summary>
        /// Cleared to null at the end of each successful Login, so CurrentPosition reports no
        /// position from an earlier session.
        /// </summary>
        private DataLocation _dlCurrentPosition;
        private DataLocation _dlCurrentInstance;
        private LList<ICallStackEntry> _alCallStack;
        private IVarRef _varrefInstance;
        private string _stInstancePath;

        private ICompiledPOU _cpouCurrent;
        private IBreakpoint _bpCurrent;
        private bool _bDisposed = false;
        private bool _bFlowControlEnabled = false;
        private bool _bFlowValuesDefined = false;
        private bool _bFlowValuesRedefine = false;
        private bool _bFlowReentranceBreak = false;

        private ushort _flowvarid;

        private IAsyncResult _monitoringAsyncResult;
        private IAsyncResult _flowAsyncResult;
        private bool _bCycleIndependentMonitoringSupported;
        private bool _bIsCycleIndependentMonitoringInProgress;
        private bool _bBufferException;
        private bool _bInTimerElapsed;
        private IAsyncResult _readStatusAsyncResult;

        #region events & delegates
        private BeforeApplicationLoginEventHandler _onApplicationBeforeLogin;
        private AfterApplicationLoginEventHandler _onApplicationAfterLogin;

        private BeforeApplicationLogoutEventHandler _onApplicationBeforeLogout;
        private AfterApplicationLogoutEventHandler _onApplicationAfterLogout;

        private ApplicationStateChangedEventHandler _onApplicationStateChanged;
        private OperatingStateChangedEventHandler _onOperatingStateChanged;
        private CurrentPositionChangedEventHandler _onCurrentPositionChanged;

        private BeforeApplicationDownloadEventHandler _onApplicationBeforeDownload;
        private DuringApplicationDownloadEventHandler _onApplicationDuringDownload;
        private AfterApplicationDownloadEventHandler _onApplicationAfterDownload;
        private AfterApplicationDownload2EventHandler _onApplicationAfterDownload2;

        private OnForcingVariablesEventHandler _onForcingVariables;
        private OnWritingVariablesEventHandler _onWritingVariables;

        private BeforeOfflineBootApplicationEventHandler _onApplicationBeforeOfflineBoot;
        private AfterOfflineBootApplicationEventHandler _onApplicationAfterOfflineBoot;

        private AfterApplicationResetEventHandler _onApplicationAfterReset;
        private BeforeMonitoringCycleStartingEventHandler _onBeforeMonitoringCycleStarting;
        private AfterMonitoringCycleFinishedEventHandler _onAfterMonitoringCycleFinished;
        private BeforeApplicationResetEventHandler _onApplicationBeforeReset;

        private EventHandler _eventHandler;
        #endregion

		#region IOnlineApplication Members
        public IOnlineVarRef CreateWatch(IVarRef varRef)
        {
            throw new NotImplementedException("CreateWatch: Will be implemented soon...");
        }

        public System.Guid ApplicationGuid
        {
            get
            {
                return _onlapplobjectguid;
            }
        }

        public IOnlineDevice OnlineDevice
        {
            get { 
               return _device; 
            }
        }

        public ApplicationState ApplicationState
        {
            get{ 
                return _appState; 
            }
        }

        public OperatingState OperatingState
        {
            get{
                return _opState; 
            }
        }

        public IDataLocation CurrentPosition
        {
            get
            {
                return _dlCurrentPosition;
            }
        }

        public ICallStackEntry[] CallStack
        {
            get
            {
                // Null and empty lists both yield a new zero-length array. Otherwise the entries
                // are copied, so callers get a snapshot they can change without touching
                // _alCallStack.
                if (_alCallStack == null || _alCallStack.Count == 0)
                {
                    return new ICallStackEntry[0];
                }
                else
                {
                    ICallStackEntry[] callstack = new ICallStackEntry[_alCallStack.Count];
                    _alCallStack.CopyTo(callstack);
                    return callstack;
                }
            }
        }

        public string CurrentInstancePath
        {
            get
            {
                return _stInstancePath;
            }
        }

        public IVarRef CurrentInstanceVarRef
        {
            get
            {
                return _varrefInstance;
            }
        }

        public int CurrentHitCount
        {
            get
            {
                return _nCurrentHitCount;
            }
        }

        /// <summary>
        /// The public setter lets other code mark the application logged in or out; Login and the
        /// catch blocks go through it rather than the field.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return _bLoggedIn;
            }
            set
            {
                _bLoggedIn = value;
            }
        }

        /// <summary>
        /// Unlike the OnlineDevice property, which returns the field unconditionally, this throws
        /// ApplicationNotLoggedInException before a successful Login.
        /// </summary>
        public IOnlineDevice GetDevice()
        {
            if (!IsLoggedIn)
            {
                throw new ApplicationNotLoggedInException("GetDevice is not allowed if application is not logged in");
            }
            return _device;
        }

        public IOnlineVarRef[] PreparedVarRefs
        {
            get
            {
                // Casts the shared online manager to the concrete OnlineManager to reach
                // GetPreparedOnlineVarRefs for this application's GUID.
                return ((OnlineManager)SystemInstances.OnlineMgr).GetPreparedOnlineVarRefs(ApplicationGuid);
            }
        }

        internal string ApplicationName
        {
            get
            {
                // IOnlineApplicationObject2's ApplicationName is preferred over the plain Name,
                // and the result is cut to at most 59 characters. A 70-character name yields its
                // first 59; a 20-character name is returned whole. The result is also written into
                // the CRC file.
                string stName = string.Empty;
                if (OnlApplObject is IOnlineApplicationObject2)
                {
                    stName = (OnlApplObject as IOnlineApplicationObject2).ApplicationName;
                }
                else
                {
                    stName = OnlApplObject.Name;
                }
                if (stName.Length > 59)
                {
                    return stName.Substring(0, 59);
                }
                return stName;
            }
        }

        internal IOnlineApplicationObject OnlApplObject
        {
            get
            {
                // Resolved from the GUID on every access, so each use inside ApplicationName or
                // DeviceGuid performs a fresh lookup.
                return GetOnlApplObjectFromGuid(ApplicationGuid);
            }
        }

        internal IOnlineApplicationObject ParentApplication
        {
            get
            {
                // An empty parent GUID means no parent and yields null. Otherwise the parent is
                // read from the primary project, and the as-cast yields null if that object is not
                // an online application.
                if (OnlApplObject.ParentApplicationGuid == Guid.Empty)
                {
                    return null;
                }
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, OnlApplObject.ParentApplicationGuid);
                IOnlineApplicationObject parentAppl = metaObject.Object as IOnlineApplicationObject;
                return parentAppl;
            }
        }

        internal string ParentApplicationName
        {
            get
            {
                // Returns an empty string when there is no parent. The same
                // IOnlineApplicationObject2 preference as ApplicationName applies, but without the
                // 59-character cut; each ParentApplication use here re-reads the object.
                string stName = string.Empty;
                if (ParentApplication != null)
                {
                    if (ParentApplication is IOnlineApplicationObject2)
                    {
                        stName = (ParentApplication as IOnlineApplicationObject2).ApplicationName;
                    }
                    else
                    {
                        stName = ParentApplication.Name;
                    }
                }
                return stName;
            }
        }

        internal Guid DeviceGuid
        {
            get
            {
                return OnlApplObject.DeviceGuid;
            }
        }

        internal bool IsCycleIndependentMonitoringSupported
        {
            get
            {
                return _bCycleIndependentMonitoringSupported;
            }
        }

        internal bool IsCycleIndependentMonitoringInProgress
        {
            get
            {
                return _bIsCycleIndependentMonitoringInProgress;
            }
        }

        public Guid CodeId
        {
            get
            {
                return _guidCode;
            }
        }

        public Guid DataId
        {
            get
            {
                return _guidData;
            }
        }

        public void GetPersistentInfo(out uint uiCRC, out uint uiLength)
        {
            uiCRC = _dwPersistentCRC;
            uiLength = _dwPersistentLen;
        }

        public int ApplicationSessionId
        {
            get
            {
                // The unsigned id is cast in the default unchecked context, so ids above
                // int.MaxValue come out negative; for example, 0x80000000 gives -2147483648.
                return (int)_dwSessionId;
            }
        }

        /// <summary>
        /// Returns true after a successful login and false when TryLogin reports any error other
        /// than NotSupported. It throws for NotSupported, for a disposed object, for a second login
        /// with a live session, and for any failure raised during the steps, after releasing the
        /// device.
        /// </summary>
        public bool Login(bool bTest)
        {
            #region Checks

            if (_bDisposed == true)
            {
                throw new System.ObjectDisposedException(this.GetType().Name);
            }

            // Both conditions must hold to refuse, so a logged-in flag with a zero session id
            // still lets Login run again.
            if (_bLoggedIn == true && 0 != _dwSessionId)
            {
                throw new System.InvalidOperationException("Already logged in");
            }

            #endregion Checks

            _bLoginInProgress = true;

            // The Tick handler is attached only when the timer is created, so repeated Logins do
            // not add duplicate handlers.
            if (_delayedLogoutTimer == null)
            {
                _delayedLogoutTimer = new System.Windows.Forms.Timer();
                _delayedLogoutTimer.Interval = 1000; //1000ms
                _delayedLogoutTimer.Tick += new EventHandler(delayedLogoutTimer_Tick);
            }

            if (_delayedLogoutTimer.Enabled == true)
            {
                _delayedLogoutTimer.Stop();
            }

            // Runs before the try block, so the catch below does not reverse it when the login
            // fails.
            MonitoringTimerController.StartApplicationTimer(this);

            try
            {
                // Fire event BeforeLogin
                if (_onApplicationBeforeLogin != null)
                {
                    OnlineCancelEventArgs beforeLogin = new OnlineCancelEventArgs(ApplicationGuid);
                    // A subscriber cancels the login by setting Exception on the arguments. It is
                    // thrown inside the try, so the catch releases any held device and clears the
                    // login state before it propagates.
                    this._onApplicationBeforeLogin(this, beforeLogin);

                    if (beforeLogin.Exception != null)
                    {
                        throw beforeLogin.Exception;
                    }
                }

                // A connected device is reused; a device is acquired and connected here when none is
                // held yet or the one held was disconnected (as after a read of the application's content or info).
                if (_device == null || !_device.IsConnected)
                {
                    IOnlineManager onlinemgr = SystemInstances.OnlineMgr;
                    Debug.Assert(null != onlinemgr);

                    // A fetched device that supports IOnlineDevice3 is connected in shared mode on
                    // behalf of this application. Any other kind is replaced by a newly created
                    // device with its own Connect call.
                    _device = onlinemgr.GetOnlineDevice(DeviceGuid);
                    if (_device is IOnlineDevice3)
                    {
                        (_device as IOnlineDevice3).SharedConnect(this);
                    }
                    else
                    {
                        _device = onlinemgr.CreateOnlineDevice(DeviceGuid);
                        _device.Connect();
                    }
                }

                //Wert holen
                if (_device is IOnlineDevice15)
                {
                    // Only IOnlineDevice15 devices supply a monitoring interval; for others the
                    // field keeps its previous value.
                    _nMonitoringIntervalTicks = (_device as IOnlineDevice15).MonitoringIntervalTicks;
                }

                // Re-evaluated on every login attempt, after the device has been connected.
                _bCycleIndependentMonitoringSupported = OnlineDeviceFeatureSupportProvider.OnlineApplicationFeatureSupported(OnlineFeatureEnum.CycleIndependentMonitoring, this);

                ERROR error = TryLogin();

                System.Diagnostics.Debug.WriteLine(string.Format("Application logged in: {0}", System.Environment.TickCount));

                //Check error of login
                
                if (ERROR.NotSupported == error)
                {
                    // NotSupported is the only error turned into an exception. Any other non-OK
                    // result returns false with the device still connected and IsLoggedIn false,
                    // because the catch block is not entered.
                    throw new System.NotSupportedException(Strings.ApplicationNotLoggedIn + " " + Strings.ErrNotSupported + "\r\n\r\n" + Strings.SeePlcLogPage);
                }
                else if (ERROR.OK != error)
                {
                    return false;
                }
                
                //Successfully logged in
                IsLoggedIn = true;
                // Only a successful login subscribes. The catch blocks in this class remove the
                // same handler before disconnecting.
                _device.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(this.OnAfterDeviceLogout);

                if (_onApplicationAfterLogin != null)
                {
                    OnlineEventArgs argLogin = new OnlineEventArgs(ApplicationGuid);
                    this._onApplicationAfterLogin(this, argLogin);
                }

                // The force list and current position are reset only after the AfterLogin handlers
                // have run.
                ResetForceList(); //Clear ForceList and set job to cancel
                _dlCurrentPosition = null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);

                // The field is detached first, then the flags are cleared and the handler removed.
                // The device is disconnected the same way it was connected, and throw; rethrows
                // the original exception with its stack trace intact.
                IOnlineDevice device = _device;
                _device = null;
                IsLoggedIn = false;
                FlowControlEnabled = false;

                if (device != null)
                {
                    device.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(this.OnAfterDeviceLogout);
                    if (device is IOnlineDevice3)
                    {
                        (device as IOnlineDevice3).SharedDisconnect(this);
                    }
                    else
                    {
                        device.Disconnect();
                    }
                }

                throw;
            }
            finally
            {
                // Runs on success, on the false return and on exceptions, so the in-progress flag
                // is cleared whenever Login exits.
                _bLoginInProgress = false;
            }

            return true;
        }

        public IAsyncResult BeginLogin(AsyncCallback callback, object state)
        {
            return null;
        }

        public void EndLogin(IAsyncResult asyncResult)
        {
        }

        public void Logout()
        {
            Logout(false); //ignore errors
        }

        public IAsyncResult BeginLogout(AsyncCallback callback, object state)
        {
            throw new NotImplementedException("Will be implemented soon...");
        }

        public void EndLogout(IAsyncResult asyncResult)
        {
        }

        public IApplicationContent ReadApplicationContent()
        {
            //Check if this object has already been disposed
            if (_bDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            bool bLoggedIn = false;
            byte[] content = null;
            // GetDeviceObjectFromGuid throws ArgumentException for unknown or non-device ids,
            // before any connection is made.
            IDeviceObject device = GetDeviceObjectFromGuid(DeviceGuid);
            if (null == device)
            {
                return null;
            }

            ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(device.DeviceIdentification);
            if (null == ts)
            {
                return null;
            }

            // Read from the device's target settings with a default of false when the key is
            // absent; only the ILanguageModelManager18 builder receives it.
            bool motorolabyteorder = ts.GetBoolValue("codegenerator\\Motorola Byte Order", false);

            Version ridVersion = GetRuntimeVersion();
            if (ridVersion < new Version(3, 5, 0, 0))
            {
                return null;
            }

            try
            {

                IOnlineManager onlinemgr = SystemInstances.OnlineMgr;
                Debug.Assert(null != onlinemgr);

                // Unlike Login, an existing but disconnected device is kept and reconnected rather
                // than refetched, unless it lacks IOnlineDevice3.
                if (null == _device)
                {
                    _device = onlinemgr.GetOnlineDevice(DeviceGuid);
                }

                if (false == _device.IsConnected)
                {
                    // Marks that this call made the connection, so the code after the try
                    // disconnects only what it connected and leaves an already open connection
                    // alone.
                    bLoggedIn = true;
                    if (_device is IOnlineDevice3)
                    {
                        (_device as IOnlineDevice3).SharedConnect(this);
                    }
                    else
                    {
                        _device = onlinemgr.CreateOnlineDevice(DeviceGuid);
                        _device.Connect();
                    }
                }

                GetApplicationContent(out content);

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);

                // On failure the application is treated as logged out even if a Login session was
                // active before. The device reference is dropped and the connection released
                // before the exception is rethrown.
                IOnlineDevice device2 = _device;
                _device = null;
                IsLoggedIn = false;
                FlowControlEnabled = false;

                if (device2 != null)
                {
                    device2.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(this.OnAfterDeviceLogout);
                    if (device2 is IOnlineDevice3)
                    {
                        (device2 as IOnlineDevice3).SharedDisconnect(this);
                    }
                    else
                    {
                        device2.Disconnect();
                    }
                }

                throw;
            }

            // Reached only when no exception occurred; disconnects in the same mode the connection
            // was made.
            if (bLoggedIn)
            {
                if (_device is IOnlineDevice3)
                {
                    (_device as IOnlineDevice3).SharedDisconnect(this);
                }
                else
                {
                    _device.Disconnect();
                }
            }

            if ( null != content)
            {
                // ILanguageModelManager18 is tried first because it accepts the byte order;
                // ILanguageModelManager15 builds from the raw bytes alone.
                if(SystemInstances.LanguageModelMgr is ILanguageModelManager18)
                {
                    return (SystemInstances.LanguageModelMgr as ILanguageModelManager18).BuildApplicationContentFromUpload(content, motorolabyteorder);
                }
                else if(SystemInstances.LanguageModelMgr is ILanguageModelManager15)
                {
                    return (SystemInstances.LanguageModelMgr as ILanguageModelManager15).BuildApplicationContentFromUpload(content);
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same connect-if-needed pattern as ReadApplicationContent, but without version
        /// or target-settings checks. It returns whatever GetApplicationInfo produced, which may be
        /// null.
        /// </summary>
        public IOnlineApplicationInfo ReadApplicationInfo()
        {
            //Check if this object has already been disposed
            if (_bDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            bool bLoggedIn = false; ;
            OnlineApplicationInfo onlineApplInfo = null;

            try
            {

                IOnlineManager onlinemgr = SystemInstances.OnlineMgr;
                Debug.Assert(null != onlinemgr);

                if (null == _device)
                {
                    _device = onlinemgr.GetOnlineDevice(DeviceGuid);
                }

                if (false == _device.IsConnected)
                {
                    bLoggedIn = true;
                    if (_device is IOnlineDevice3)
                    {
                        (_device as IOnlineDevice3).SharedConnect(this);
                    }
                    else
                    {
                        _device = onlinemgr.CreateOnlineDevice(DeviceGuid);
                        _device.Connect();
                    }
                }

                GetApplicationInfo(out onlineApplInfo);

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);

                IOnlineDevice device = _device;
                _device = null;
                IsLoggedIn = false;
                FlowControlEnabled = false;

                if (device != null)
                {
                    device.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(this.OnAfterDeviceLogout);
                    if (device is IOnlineDevice3)
                    {
                        (device as IOnlineDevice3).SharedDisconnect(this);
                    }
                    else
                    {
                        device.Disconnect();
                    }
                }

                throw;
            }

            if (bLoggedIn)
            {
                if (_device is IOnlineDevice3)
                {
                    (_device as IOnlineDevice3).SharedDisconnect(this);
                }
                else
                {                    
                    _device.Disconnect();
                }
            }

            return onlineApplInfo;
        }

        /// <summary>
        /// Writes a boot project into the writer without a device connection. BeforeOfflineBoot is
        /// raised first, and AfterOfflineBoot only when writing completed without an exception.
        /// </summary>
        public void StreamDownloadCommand(BinaryWriter writer)
        {
            if (_bDisposed == true)
            {
                throw new System.ObjectDisposedException(GetType().Name);
            }

            if (_onApplicationBeforeOfflineBoot != null)
            {
                OnlineCancelEventArgs readCmpCancelableArgs = new OnlineCancelEventArgs(ApplicationGuid);
                // A subscriber aborts by setting Exception, which is thrown before anything is
                // written.
                this._onApplicationBeforeOfflineBoot(this, readCmpCancelableArgs);

                if (readCmpCancelableArgs.Exception != null)
                {
                    throw readCmpCancelableArgs.Exception;
                }
            }

            // Throws ArgumentException if the device id is invalid. A null target-settings result
            // leaves compact download off.
            IDeviceObject device = GetDeviceObjectFromGuid(this.DeviceGuid);

            //Determine whether compact download is supported
            ITargetSettings _targetSettings = PELTELOR.ElreVia.Core.SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(device.DeviceIdentification);
            bool _bCompactDownloadSupported = false;
            if (_targetSettings != null)
            {
                _bCompactDownloadSupported = _targetSettings.GetBoolValue("runtime_features\\compact_download", false);
            }

            if (_bCompactDownloadSupported)
            {
                bool bBigEndian = false;
                // Big-endian exactly when the TargetByteOrder property below reports msbToLsb.
                if (TargetByteOrder.msbToLsb == this.TargetByteOrder)
                {
                    bBigEndian = true;
                }

                // The as-cast yields null when the application object does not implement
                // IOnlineApplicationObject5, and that value is passed to Generate unchanged.
                IOnlineApplicationObject5 applObj5 = GetOnlApplObjectFromGuid(this.ApplicationGuid) as IOnlineApplicationObject5;

                CompactDownloadStream downloadStream = new CompactDownloadStream(writer);
                try
                {
                    // The hard cast to ILanguageModelManager4 throws InvalidCastException inside
                    // the try, where it is handled like any generation failure.
                    IDownloadInfo _downloadInfo = ((ILanguageModelManager4) PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr).GetOfflineBootProjectInfo(this.ApplicationGuid);
                    downloadStream.Generate(applObj5,
                        device.DeviceIdentification, bBigEndian, _downloadInfo);
                }
                catch (System.Exception ex)
                {
                    // The stream is told about the failure, and the exception is replaced by a
                    // plain System.Exception carrying only the original message, so its type and
                    // stack trace do not reach the caller.
                    downloadStream.Error();
                    throw new System.Exception(ex.Message);
                }
                downloadStream = null;
            }
            else
            {
                //Support also old method because writing of systemparameters uses different ordering
                System.IO.FileStream fs = writer.BaseStream as FileStream;
                // CreateBootProject is given a nonzero session id only while the field is zero.
                // The original value is restored in finally, even when CreateBootProject throws.
                DownloadCommand downloadCommand = new DownloadCommand(this, false);

                //this kind of command doesn't require to be logged in and has no sessionid
                uint uiSavedSessionId = this._dwSessionId;
                if (this._dwSessionId == 0)
                {
                    this._dwSessionId = 0x4711; //temporarily for CreateBootProject
                }
                try
                {
                    downloadCommand.CreateBootProject(writer, false);
                }
                finally
                {
                    this._dwSessionId = uiSavedSessionId;
                }

                // A CRC file is written only when the writer wraps a FileStream; for example,
                // boot.app gets boot.crc beside it. That stream is read back from position 0, so
                // it must support seeking and reading.
                if (fs != null)
                {
                    //generate .crc file
                    string stCRCFile = Path.ChangeExtension(fs.Name, ".crc");
                    GenerateCRCFile(stCRCFile, fs);
                }
            }

            // Not raised when either path throws, since the exception leaves the method first.
            if (this._onApplicationAfterOfflineBoot != null)
            {
                this._onApplicationAfterOfflineBoot(this, new OnlineEventArgs(ApplicationGuid));
            }
        }
        /// <summary>
        /// Writes the boot project in the classic format with CreateBootProject's second flag set.
        /// There are no offline-boot events, target-settings check or CRC file, and the session id
        /// is handled as in StreamDownloadCommand.
        /// </summary>
        public void StreamDownloadCommandForHexFile(BinaryWriter writer)
        {
            //Check if this object has already been disposed
            if (_bDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            
            DownloadCommand downloadCommand = new DownloadCommand(this, false);

            //this kind of command doesn't require to be logged in and has no sessionid
            uint uiSavedSessionId = this._dwSessionId;
            if (this._dwSessionId == 0)
            {
                this._dwSessionId = 0x4711; //temporarily for CreateBootProject
            }
            try
            {
                downloadCommand.CreateBootProject(writer, true);
            }
            finally
            {
                this._dwSessionId = uiSavedSessionId;
            }
        }

        /// <summary>
        /// Computes a CRC32 over the whole file in 256-byte blocks. It writes the CRC and the
        /// application name into one data tag of a new file at stFilePath, then a second tag
        /// holding the value 1.
        /// </summary>
        internal void GenerateCRCFile(string stFilePath, FileStream filestream)
        {
            filestream.Position = 0;
            byte[] bytes = new byte[filestream.Length];
            // The full length is read in one call and cast to int, so the file must fit in a
            // single int-sized array.
            filestream.Read(bytes, 0, (int)filestream.Length);

            CRCSum crcsum = new CRCSum();
            // A 600-byte file gives blockcount 2 and remainingbytes 88: two full blocks go through
            // CRC32Update and the last 88 bytes through CRC32Finish. A file whose length is an
            // exact multiple of 256 ends with CRC32Finish on zero bytes.
            int blockcount = bytes.Length / 256;
            int remainingbytes = bytes.Length - blockcount * 256;

            byte[] buffer = new byte[256];
            for (int i = 0; i < blockcount; i++)
            {
                System.Array.Copy(bytes, i * 256, buffer, 0, 256);
                crcsum.CRC32Update(buffer, 256);
            }

            // The reused buffer keeps bytes from the previous block beyond remainingbytes; the
            // count passed to CRC32Finish says how many are current.
            System.Array.Copy(bytes, blockcount * 256, buffer, 0, remainingbytes);
            uint crc = crcsum.CRC32Finish(buffer, remainingbytes);

            FileStream fscrc = new FileStream(stFilePath, FileMode.Create);
            BinaryWriter crcWriter = new BinaryWriter(fscrc);
            // Both data tags share one root writer and use the target's byte order with Align40
            // content alignment. The ASCII name is padded with fill byte 0 to that alignment.
            ComplexNodeWriter rootWriter = new TaggedServiceWriter(0x2710, 0xCD55, this.TargetByteOrder,
                0, 0, 0);
            DataTagWriter datatagWriter = new DataTagWriter(0xD31, rootWriter, this.TargetByteOrder,
                ContentAlignment.Align40);

            datatagWriter.Write(crc);
            datatagWriter.Write(ApplicationName, System.Text.Encoding.ASCII);
            datatagWriter.AlignWithFillByte(0);
            datatagWriter.WriteTo(crcWriter);
            // CrcLen
            datatagWriter = new DataTagWriter(0xD32, rootWriter, this.TargetByteOrder,
                ContentAlignment.Align40);
            uint crclen = 1;
            datatagWriter.Write(crclen);
            datatagWriter.WriteTo(crcWriter);

            crcWriter.Flush();
            crcWriter.BaseStream.Flush();
            fscrc.Close();
        }

        internal TargetByteOrder TargetByteOrder
        {
            get 
            {
                 
                // Defaults to lsbToMsb. msbToLsb is returned only when the compile context and its
                // code generator both exist and report Motorola byte order, so a missing compile
                // context yields lsbToMsb.
                ICompileContext compContext = SystemInstances.LanguageModelMgr.GetCompileContext(this.ApplicationGuid);
                TargetByteOrder byteOrder = TargetByteOrder.lsbToMsb;
                if (null != compContext && null != compContext.Codegenerator
                    && compContext.Codegenerator.MotorolaByteOrder)
                {
                    byteOrder = TargetByteOrder.msbToLsb;
                }
                return byteOrder; 
             
            }
        }




        /// <summary>
        /// Requires ILanguageModelManager8 to generate system-app code for the library id. A
        /// missing interface, failed generation or missing download info each raise
        /// GenerateCodeFailedException, and the download is never an online change.
        /// </summary>
        public void DownloadSystemApplication(string stLibraryId)
        {
            if (!(SystemInstances.LanguageModelMgr is ILanguageModelManager8))
                throw new GenerateCodeFailedException(Strings.GenerateCodeFailed);

            if (!(SystemInstances.LanguageModelMgr as ILanguageModelManager8).GenerateCodeForSystemApp(this.ApplicationGuid, stLibraryId))
            {
                throw new GenerateCodeFailedException(Strings.GenerateCodeFailed);
            }

            IDownloadInfo downloadInfo = SystemInstances.LanguageModelMgr.GetDownloadInfo(this.ApplicationGuid, false, false);

            if (downloadInfo == null)
            {
                throw new GenerateCodeFailedException(Strings.GenerateCodeFailed);
            }

            Download(false, downloadInfo);
        }

        public static ICompilerVersionManager CompilerVersionManager
        {
            get
            {
                // Looked up by the interface's full type name on every access; the as-cast yields
                // null if the registered instance has another type.
                return ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            }
        }

        /// <summary>
        /// Skips the up-to-date check and code generation, and downloads whatever download info
        /// already exists.
        /// </summary>
        public void DownloadNoGenerateCode(bool bOnlineChange)
        {
            this.Download(bOnlineChange, false);
        }

        public void Download(bool bOnlineChange)
        {
            this.Download(bOnlineChange, true);
        }

        public void DownloadEncrypted(bool bOnlineChange, bool bGenerateCode, uint uiFirmCode, uint uiProductCode)
        {
            this.Download(bOnlineChange, bGenerateCode);
        }

        /// <summary>
        /// Finds a CodeMeter dongle by firm code and encrypt feature code and has it encrypt 16
        /// random bytes with a random counter. The codes, both counters, and the plain and
        /// encrypted bytes are packed into an EncryptionInfo. The dongle is disposed when the using
        /// block ends, also on exceptions.
        /// </summary>
        internal static EncryptionInfo EncryptDownloadCode(IDownloadInfo dli, uint uiFirmCode, uint uiProductCode)
        {
            using (CodeMeterDongle cmd = CodeMeterDongle.FindByFeatureCode(99u, uiFirmCode, FEATURECODE_ENCRYPT, false))
            {
                byte[] data = new byte[16];
                byte[] datatmpcmp = new byte[16];
                byte[] counterBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(data);
                    rng.GetBytes(counterBytes);
                }
                
                // Masking clears the top bit, so the counter lies in 0..0x7FFFFFFF; for example,
                // random bytes FF FF FF FF give 0xFFFFFFFF & 0x7FFFFFFF = 0x7FFFFFFF.
                uint counter = BitConverter.ToUInt32(counterBytes, 0) & 0x7FFFFFFF;
                uint counterModule = 0;
                // counterModule comes back from EncryptSim as an out value and is stored alongside
                // the locally drawn counter.
                byte[] encryptedData = cmd.EncryptSim(data, uiFirmCode, uiProductCode, counter, out counterModule);

                EncryptionInfo info = new EncryptionInfo(uiFirmCode, uiProductCode, counterModule, counter, encryptedData, data, datatmpcmp);
                return info;
            }
        }

        /// <summary>
        /// Throws ArgumentException both when the id is unknown in the primary project and when it
        /// names an object that is not an IDeviceObject, so callers never receive null from it.
        /// </summary>
        internal static IDeviceObject GetDeviceObjectFromGuid(Guid guidDeviceObject)
        {
            int hProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(hProject, guidDeviceObject);

            if (null == metaObject)
            {
                throw new ArgumentException("Not a valid object id", "DeviceId");
            }

            IDeviceObject deviceObject = metaObject.Object as IDeviceObject;

            if (null == deviceObject)
            {
                throw new ArgumentException(String.Format("DeviceId must be a valid id for an IDeviceObject (instead of a {0})!", metaObject.Object.GetType().FullName));
            }

            return deviceObject;
        }

        internal void Download(bool bOnlineChange, bool bGenerateCode)
        {
           bool bChanged;
           bool isUpToDate = false;
           // With bGenerateCode false, the up-to-date check and code generation are skipped
           // entirely.
           if (bGenerateCode)
           {
                if ((System.Version)CompilerVersionManager.CompilerVersionToUse() >= new System.Version(3, 3, 1, 1))
                {
                    ICompileContext5 compContext5 = SystemInstances.LanguageModelMgr.GetCompileContext(this.ApplicationGuid) as ICompileContext5;
                    if (null != compContext5)
                    {
                        isUpToDate = compContext5.IsUpToDate(out bChanged);
                    }
                    else
                    {
                        isUpToDate = SystemInstances.LanguageModelMgr.IsUpToDate(this.ApplicationGuid, out bChanged);
                    }
                }
                else if ((System.Version)CompilerVersionManager.CompilerVersionToUse() >= new System.Version(3, 2, 2, 10))
                {
                    bool compOptionsDiffer;
                    isUpToDate = SystemInstances.LanguageModelMgr.IsUpToDate(this.ApplicationGuid, out compOptionsDiffer);
                }
                // Code is generated only when not up to date, and a false result aborts the
                // download with GenerateCodeFailedException.
                if(!isUpToDate && !SystemInstances.LanguageModelMgr.GenerateCode(this.ApplicationGuid, bOnlineChange, false))
                    throw new GenerateCodeFailedException(Strings.GenerateCodeFailed);

            }

            IDeviceObject device = GetDeviceObjectFromGuid(this.DeviceGuid);

            //Determine whether compact download is supported
            ITargetSettings _targetSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(device.DeviceIdentification);
            bool _bCompactDownloadSupported = false;
            if (_targetSettings != null)
            {
                _bCompactDownloadSupported = _targetSettings.GetBoolValue("runtime_features\\compact_download", false);
            }

            // Missing download info aborts with an OnlineManagerException naming the application.
            IDownloadInfo downloadInfo = SystemInstances.LanguageModelMgr.GetDownloadInfo(this.ApplicationGuid, bOnlineChange, false);

            if (downloadInfo == null)
            {
                throw new OnlineManagerException(string.Format(Strings.ErrNoDownloadInfo, ApplicationName));
            }

            // The two paths report completion through OnAfterDownload2 with different codes: 48
            // after a compact download, 6 after a classic online change and 5 after a full classic
            // download.
            if (_bCompactDownloadSupported)
            {
                DownloadCompact(bOnlineChange, downloadInfo);
                OnAfterDownload2(48);
            }
            else
            {
                Download(bOnlineChange, downloadInfo);

                if (bOnlineChange)
                {
                    OnAfterDownload2(6);
                }
                else
                {
                    OnAfterDownload2(5);
                }
            }
        }
#endregion
    }
}
