/*
 * Decides when watching should be active for an object. StartMonitoring is raised when the IO
 * application of the root object hosting that object is logged in and, after a login event,
 * running. StopMonitoring is raised on application logout, on device logout of the root, or when
 * the application leaves Run. The constructor resolves the root guid once. Start subscribes to the
 * online manager and registers an application that is already logged in, and Stop and Dispose undo
 * all subscriptions. The monitoring flag keeps start and stop events strictly alternating, and
 * pending remembers a login outside Run so that a later switch to Run starts monitoring.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{

	/// <summary>
	/// Monitors whether a watch point should be watching or not.
	/// </summary>
	class WatchpointMonitor : IDisposable
	{
		public event MonitoringEventHandler StartMonitoring;
		public event MonitoringEventHandler StopMonitoring;
		
		#region IWatchpointMonitor Members

		public bool IsMonitoring
		{
			get { return monitoring; }
			private set { monitoring = value; }
		}

		private Guid objectGuid = Guid.Empty;
		private Guid plcGuid = Guid.Empty;
		/// <summary>
		/// appGuid is set only while an application is registered and is empty otherwise, so events
		/// for other applications are filtered out.
		/// </summary>
		private Guid appGuid = Guid.Empty;

		/// <summary>
		/// If the object does not exist, plcGuid stays empty and GetAppGuid then yields Guid.Empty.
		/// </summary>
		internal WatchpointMonitor(int projectHandle, Guid objectGuid)
		{
			this.projectHandle = projectHandle;
			this.objectGuid = objectGuid;
			this.plcGuid = GetPLCGuid(projectHandle, objectGuid);
		}

		/// <summary>
		/// Reads the root object on every call, so the current IO application setting is used. If
		/// any of the chained casts fails, the result is Guid.Empty.
		/// </summary>
		private Guid GetAppGuid()
		{
			if (plcGuid != Guid.Empty)
			{
				IMetaObject plc = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, plcGuid);
				if (plc != null)
				{
					IDeviceObject2 dev = plc.Object as IDeviceObject2;
					if (dev != null)
					{
						IDriverInfo2 driverInfo = dev.DriverInfo as IDriverInfo2;
						if (driverInfo != null)
						{
							return driverInfo.IoApplication;
						}
					}
				}
			}
			return Guid.Empty;
		}

		internal static Guid GetPLCGuid(int projectHandle, Guid objectGuid)
		{
			IMetaObjectStub ms = GetHostStub(projectHandle, objectGuid);
			if(ms != null)
			{
				return ms.ObjectGuid;
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Follows parent links up to the root. For example, an object whose parent has an empty
		/// parent guid returns that parent's stub. An empty guid or a missing object returns null.
		/// </summary>
		internal static IMetaObjectStub GetHostStub (int nProjectHandle, Guid ObjectGuid)
		{
			if(ObjectGuid != Guid.Empty && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
			{
				IMetaObjectStub ms = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
				while (ms.ParentObjectGuid != Guid.Empty)
				{
					ms = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ms.ParentObjectGuid);
				}
				return ms;
			}
			return null;
		}
		

		public void Dispose()
		{
			// FireStop runs first, so subscribers get StopMonitoring even when no application is
			// registered. The monitoring guard stops Stop from raising it a second time.
			FireStop();
			Stop();
		}

		private void FireStart()
		{
			// The guard means repeated calls raise only one event until FireStop resets the flag.
			if(!monitoring)
			{
				monitoring = true;
				if(StartMonitoring != null)
				{
					StartMonitoring(this, EventArgs.Empty);
				}
			}
		}

		private void FireStop()
		{
			if(monitoring)
			{
				monitoring = false;
				if(StopMonitoring != null)
				{
					StopMonitoring(this, EventArgs.Empty);
				}
			}
		}

		public void Start()
		{
			onlineManager = SystemInstances.OnlineMgr as IOnlineManager5;
			if (onlineManager != null)
			{
				
				onlineManager.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnlineManager_AfterApplicationLogin);
				onlineManager.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(OnlineManager_AfterDeviceLogout);

                Guid pappGuid = this.GetAppGuid();

				// Catches an application that was logged in before Start was called; only the one
				// whose guid matches the root's IO application is registered.
				foreach (IOnlineApplication app in this.onlineManager.GetLoggedInApplications(false))
				{
					if (app.ApplicationGuid == pappGuid)
					{
						RegisterOnlineApp(app as IOnlineApplication13);
					}
				}
 			}
		}

		/// <summary>
		/// An application that is already logged in starts monitoring right away, without the Run
		/// check that OnAfterApplicationLogin makes. A null application clears onlineApp and
		/// subscribes to nothing.
		/// </summary>
		private void RegisterOnlineApp(IOnlineApplication13 onlineApp)
		{
			this.onlineApp = onlineApp;
			if (onlineApp != null)
			{
				this.appGuid = onlineApp.ApplicationGuid;

				onlineApp.OperatingStateChanged += new OperatingStateChangedEventHandler(OnOperatingStateChanged);

				onlineApp.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnAfterApplicationLogin);
				onlineApp.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnAfterApplicationLogout);

				if (onlineApp.IsLoggedIn)
				{
					FireStart();
				}

			}
		}

		private void UnregisterOnlineApp()
		{
			if (onlineApp != null)
			{
				// Detaching with new delegate instances works because delegate equality compares
				// the target and the method.
				onlineApp.OperatingStateChanged -= new OperatingStateChangedEventHandler(OnOperatingStateChanged);
				onlineApp.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(OnAfterApplicationLogin);
				onlineApp.AfterApplicationLogout -= new AfterApplicationLogoutEventHandler(OnAfterApplicationLogout);
				FireStop();
			}
			onlineApp = null;
			// Clearing the guid makes late events from the old application no longer match.
			appGuid = Guid.Empty;
		}
		
		public void Stop()
		{
			if (onlineManager != null)
			{
				onlineManager.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(OnlineManager_AfterApplicationLogin);
				onlineManager.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(OnlineManager_AfterDeviceLogout);
				onlineManager = null;
			}
			UnregisterOnlineApp();
			appGuid = Guid.Empty;
		}
		#endregion

		private bool monitoring;
		int projectHandle;
		IOnlineManager5 onlineManager;
		IOnlineApplication13 onlineApp;
		/// <summary>
		/// True when the application logged in outside Run, or when monitoring stopped because Run
		/// was left; the next change into Run then starts monitoring.
		/// </summary>
		bool pending;
		OperatingState operatingState;
		
		private void OnAfterApplicationLogout(object sender, OnlineEventArgs e)
		{
			if (e.GuidObject == this.appGuid)
			{
				UnregisterOnlineApp();
			}
		}

		
		void OnAfterApplicationLogin(object sender, OnlineEventArgs e)
		{
			if (e.GuidObject == this.appGuid)
			{
				// Run is tested as a flag bit, so combined operating states that include Run also
				// count.
				if ((onlineApp.OperatingState & OperatingState.Run) > 0)
				{
					this.pending = false;
					FireStart();
				}
				else
				{
					this.pending = true;
				}
			}
		}
				

		private void OnBeforeApplicationLogout(object sender, OnlineCancelEventArgs e)
		{
			if (e.ObjectGuid == this.appGuid)
			{
				UnregisterOnlineApp();
			}
		}
		
		
		/// <summary>
		/// A logout of the root device drops the registered application and stops monitoring.
		/// </summary>
		private void OnlineManager_AfterDeviceLogout(object sender, OnlineEventArgs e)
		{
			if (e.GuidObject == this.plcGuid)
			{
				UnregisterOnlineApp();
			}
		}
		
		private void OnlineManager_AfterApplicationLogin(object sender, OnlineEventArgs e)
		{
			// Compares against a freshly computed guid, because the appGuid field stays empty
			// until an application is registered.
			Guid appGuid = GetAppGuid();
			if (e.GuidObject == appGuid)
			{
				IOnlineApplication13 app = SystemInstances.OnlineMgr.GetApplication(appGuid) as IOnlineApplication13;
				RegisterOnlineApp(app);
			}
		}
		
		/// <summary>
		/// The two checks run in sequence. If pending is set and the state gains Run, monitoring
		/// starts, and the second check then does nothing because Run is set. If the app is
		/// monitoring and the Run bit clears, monitoring stops and pending is set, so a return to
		/// Run restarts it.
		/// </summary>
		private void OnOperatingStateChanged(object sender, OnlineEventArgs e)
		{
			if (e.GuidObject == this.appGuid && onlineApp != null)
			{
				operatingState = onlineApp.OperatingState;
				if (pending)
				{
					if ((operatingState & OperatingState.Run) > 0)
					{
						pending = false;
						FireStart();
					}
				}
				
				if (monitoring)
				{
					if ((operatingState & OperatingState.Run) == 0)
					{
						pending = true;
						FireStop();
					}
				}
			}
		}

	    public delegate void MonitoringEventHandler(object sender, EventArgs e);
	}
}
