/*
 * Tracks whether the application that owns a device's IO is logged in and connected, and raises
 * StartMonitoring and StopMonitoring when that changes. The constructor resolves the top-level
 * object above the device, and GetAppGuid reads that object's IO application from its driver info.
 * Start subscribes to the online manager's login and device-logout events and registers the
 * application if it is already logged in; registering adds the application's own login, logout and
 * operating-state handlers. A login without a connection sets pending, and a later state change
 * carrying Connected completes the start. Stop or Dispose removes these subscriptions.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    /// <summary>
    /// Encapsulates online state handling.
    /// </summary>
    internal class WatchpointMonitor : IDisposable
    {
        #region Events

        public delegate void MonitoringEventHandler(object sender, EventArgs e);
        public event MonitoringEventHandler StartMonitoring;
        public event MonitoringEventHandler StopMonitoring;

        /// <summary>
        /// Raises StartMonitoring only on a change from not monitoring to monitoring, so repeated
        /// logins or state events cannot raise it twice in a row.
        /// </summary>
        private void FireStart()
        {
            if (!monitoring)
            {
                monitoring = true;
                if (StartMonitoring != null) StartMonitoring(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Counterpart of FireStart. The guard lets Dispose, Stop and UnregisterOnlineApp all call
        /// it while StopMonitoring is raised at most once per monitoring period.
        /// </summary>
        private void FireStop()
        {
            if (monitoring)
            {
                monitoring = false;
                if (StopMonitoring != null) StopMonitoring(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Fields

        private bool monitoring;
        private Guid objectGuid = Guid.Empty;
        /// <summary>
        /// Top-level object above the device, resolved once in the constructor; device-logout
        /// events are matched against it.
        /// </summary>
        private Guid plcGuid = Guid.Empty;
        /// <summary>
        /// Set only while an application is registered and reset to Guid.Empty when it is
        /// unregistered; the application's events are filtered by it.
        /// </summary>
        private Guid appGuid = Guid.Empty;
        private int projectHandle;
        private IOnlineManager5 onlineManager;
        private IOnlineApplication13 onlineApp;
        /// <summary>
        /// True after a login or a dropped connection while not connected, so the next
        /// operating-state change that carries Connected starts monitoring.
        /// </summary>
        private bool pending;
        /// <summary>
        /// Last operating state seen in OnOperatingStateChanged.
        /// </summary>
        private OperatingState operatingState;

        #endregion

        #region Constructor

        /// <summary>
        /// plcGuid stays fixed from here on; only the application GUID is looked up again on each
        /// manager login.
        /// </summary>
        internal WatchpointMonitor(int projectHandle, Guid objectGuid)
        {
            this.projectHandle = projectHandle;
            this.objectGuid = objectGuid;
            plcGuid = WatchpointMonitor.GetPLCGuid(projectHandle, objectGuid);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Follows plcGuid to the object, then its IDeviceObject2 form, then its IDriverInfo2
        /// driver info, to read the IO application GUID. Any missing link gives Guid.Empty.
        /// </summary>
        private Guid GetAppGuid()
        {
            if (plcGuid != Guid.Empty)
            {
                IMetaObject plcStub = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, plcGuid);
                if(plcStub != null)
                {
                    IDeviceObject2 plc = plcStub.Object as IDeviceObject2;
                    if (plc != null)
                    {
                        IDriverInfo2 plcdriverInfo = plc.DriverInfo as IDriverInfo2;
                        if (plcdriverInfo != null)
                        {
                            return plcdriverInfo.IoApplication;
                        }
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Finds the relating PLC to a device
        /// </summary>
        internal static Guid GetPLCGuid(int projectHandle, Guid objectGuid)
        {
            var stub = WatchpointMonitor.GetHostStub(projectHandle, objectGuid);
            if (stub !=null)
                return stub.ObjectGuid;
            return Guid.Empty;        
        }

        /// <summary>
        /// Walks ParentObjectGuid links upward until a stub has no parent and returns that root.
        /// For a device two levels below the root, this takes two extra lookups. An empty or
        /// non-existent GUID returns null, which GetPLCGuid turns into Guid.Empty.
        /// </summary>
        internal static ElreVia.Core.Objects.IMetaObjectStub GetHostStub(int nProjectHandle, System.Guid ObjectGuid)
        {
            if (ObjectGuid != Guid.Empty && ElreVia.Core.SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
            {
                var stub = ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
                while (stub.ParentObjectGuid != System.Guid.Empty)
                {
                    stub = ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, stub.ParentObjectGuid);
                }
                return stub;
            }
            return null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// sto pmonitoring by force
        /// </summary>
        public void Dispose()
        {
            // Raises StopMonitoring if monitoring is on, and Stop then removes the subscriptions.
            // The FireStop reached through Stop finds the flag already cleared and raises nothing.
            FireStop();
            Stop();
        }
        /// <summary>
        /// starts monitoring state changes
        /// </summary>
        public void Start()
        {
            // Does nothing when the online manager does not implement IOnlineManager5.
            this.onlineManager = SystemInstances.OnlineMgr as IOnlineManager5;
            if (this.onlineManager != null)
            {
                this.onlineManager.AfterApplicationLogin += new AfterApplicationLoginEventHandler(this.OnlineManager_AfterApplicationLogin);
                this.onlineManager.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(this.OnlineManager_AfterDeviceLogout);

                Guid appGuid = GetAppGuid();

                // Only an application that is already logged in is registered here. One that logs
                // in later arrives through OnlineManager_AfterApplicationLogin.
                foreach (IOnlineApplication onlineApp in this.onlineManager.GetLoggedInApplications(false))
                {
                    if (onlineApp.ApplicationGuid == appGuid)
                    {
                        RegisterOnlineApp(onlineApp as IOnlineApplication13);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the application even when the cast to IOnlineApplication13 gave null; in that
        /// case no handlers are attached and appGuid keeps its value. An application that is
        /// already logged in starts monitoring at once, without checking the Connected flag.
        /// </summary>
        private void RegisterOnlineApp(IOnlineApplication13 onlineApp)
        {
            this.onlineApp = onlineApp;
            if (onlineApp != null)
            {
                this.appGuid = onlineApp.ApplicationGuid;
                this.onlineApp.OperatingStateChanged += new OperatingStateChangedEventHandler(this.OnOperatingStateChanged);
                this.onlineApp.AfterApplicationLogin += new AfterApplicationLoginEventHandler(this.OnAfterApplicationLogin);
                this.onlineApp.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(this.OnAfterApplicationLogout);

                if (this.onlineApp.IsLoggedIn)
                {
                    FireStart();
                }
            }
        }

        /// <summary>
        /// Removing freshly created delegates works because delegates compare equal when they share
        /// the same target and method. FireStop raises StopMonitoring only if monitoring was on.
        /// </summary>
        private void UnregisterOnlineApp()
        {
            if (this.onlineApp != null)
            {
                this.onlineApp.OperatingStateChanged -= new OperatingStateChangedEventHandler(this.OnOperatingStateChanged);
                this.onlineApp.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(this.OnAfterApplicationLogin);
                this.onlineApp.AfterApplicationLogout -= new AfterApplicationLogoutEventHandler(this.OnAfterApplicationLogout);
                FireStop();
            }
            this.onlineApp = null;
            this.appGuid = Guid.Empty;
        }

        /// <summary>
        /// Calling Stop again finds onlineManager and onlineApp already null, so nothing further
        /// changes.
        /// </summary>
        public void Stop()
        {
            if (this.onlineManager != null)
            {
                this.onlineManager.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(this.OnlineManager_AfterApplicationLogin);
                this.onlineManager.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(this.OnlineManager_AfterDeviceLogout);
                this.onlineManager = null;
            }
            this.UnregisterOnlineApp();
            this.appGuid = Guid.Empty;
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// A logout of the registered application drops its handlers and stops monitoring; logouts
        /// of other applications are ignored.
        /// </summary>
        private void OnAfterApplicationLogout(object sender, OnlineEventArgs e)
        {
            if (e.GuidObject == this.appGuid)
            {
                UnregisterOnlineApp();
            }
        }

        /// <summary>
        /// A login that is not yet connected only sets pending. OnOperatingStateChanged starts
        /// monitoring once the Connected flag appears.
        /// </summary>
        private void OnAfterApplicationLogin(object sender, OnlineEventArgs e)
        {
            if (e.GuidObject == this.appGuid)
            {
                if ((this.onlineApp.OperatingState & OperatingState.Connected) > 0)
                {
                    this.pending = false;
                    FireStart();
                }
                else
                    this.pending = true;
            }
        }

        private void OnBeforeApplicationLogout(object sender, OnlineCancelEventArgs e)
        {
            if (e.ObjectGuid == this.appGuid)
            {
                UnregisterOnlineApp();
            }
        }

        private void OnlineManager_AfterDeviceLogout(object sender, OnlineEventArgs e)
        {
            // Matches against the host object GUID, not the application GUID.
            if (e.GuidObject == this.plcGuid)
            {
                // last application of the device (uC) was logged out...
                // ...so unregister the logged out application if we have one:
                UnregisterOnlineApp();
            }
        }

        private void OnlineManager_AfterApplicationLogin(object sender, OnlineEventArgs e)
        {
            // Looks up the IO application GUID on each login instead of using appGuid, which stays
            // empty until an application is registered.
            Guid appGuid = GetAppGuid();
            if (e.GuidObject == appGuid)
            {
                IOnlineApplication13 onlineApp = SystemInstances.OnlineMgr.GetApplication(appGuid) as IOnlineApplication13;
                RegisterOnlineApp(onlineApp);
            }
        }

        private void OnOperatingStateChanged(object sender, OnlineEventArgs e)
        {
            if (e.GuidObject == this.appGuid && this.onlineApp != null)
            {
                this.operatingState = this.onlineApp.OperatingState;
                // The two checks run in order on the new state. With pending set and Connected now
                // on, the first block starts monitoring and the second is skipped, because
                // Connected is set. With Connected off while monitoring, monitoring stops and
                // pending is set, so a reconnect restarts it.
                if (this.pending && (this.operatingState & OperatingState.Connected) > 0)
                {
                    this.pending = false;
                    FireStart();
                }
                if (this.monitoring && (this.operatingState & OperatingState.Connected) == 0) //strong closing of connection...
                {
                    this.pending = true;
                    FireStop();
                }
            }
        }

        #endregion

        /// <summary>
        /// Reflects the flag that FireStart and FireStop maintain.
        /// </summary>
        public bool IsMonitoring
        {
            get
            {
                return monitoring;
            }
            private set
            {
                monitoring = value;
            }
        }
    }
}
