/*
 * Acts as the central hub for online work: it creates and caches online devices and applications
 * per object guid, keeps a gateway list stored as one serialized string in plugin option storage,
 * creates watches through a Monitoring instance, and forwards the events of each cached device and
 * application to its own subscribers with itself as sender. Public entry points call Initialize
 * lazily, which hooks project save and close, device update and view closing events. Login,
 * logout, forcing, writing and prepared-value changes keep a per-application list of prepared
 * variables that is checked when an editor closes. Credential requests go first to a stack of
 * temporary contexts, then to one registered callback.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;   //ObjectMgr
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.Views;

using WeakMulticastBeforeDeviceLoginEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastAfterDeviceLoginEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastBeforeDeviceLogoutEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastAfterDeviceLogoutEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastBeforeApplicationLoginEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastAfterApplicationLoginEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastBeforeApplicationLogoutEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastAfterApplicationLogoutEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastApplicationStateChangedEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastOperatingStateChangedEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastCurrentPositionChangedEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastBeforeApplicationDownloadEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastDuringApplicationDownloadEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastAfterApplicationDownloadEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastAfterApplicationDownload2EventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastAfterApplicationResetEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastOnForcingVariablesEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastOnWritingVariablesEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastOnChangingPreparedValuesEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastBeforeOfflineBootApplicationEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;
using WeakMulticastAfterOfflineBootApplicationEventHandler = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// All caches, the gateway list and the event subscriber lists are instance fields; only the
    /// component guids and option key names are static.
    /// </summary>
    [TypeGuidAttribute("{3E3236F8-9606-4f4d-83C9-7EF6C7FEB81E}"),
    SystemInterfaceAttribute("PELTELOR.ElreVia.Core.Online.IOnlineManager")]
    public class OnlineManager : IOnlineManager10
    {
        /// <summary>
        /// Component guid passed to ComponentManager.CreateInstance in GetLoggerText to obtain the
        /// logger text translator factory.
        /// </summary>
        static readonly System.Guid GUID_LOGGER = new Guid("{9B0A3E3E-17E2-43b7-9915-7E4F7F52D885}");        
        /// <summary>
        /// Name of the subkey that holds the gateway list; it is created under the plugin option
        /// root on every load and every save.
        /// </summary>
        private static readonly String GATEWAYS_OPTION_KEY = "{3D39F659-856A-4643-A7E9-CC580B7E2F5E}";
        /// <summary>
        /// Value name inside that subkey; the value is the whole gateway list as one string written
        /// by the archive writer.
        /// </summary>
        private static readonly String GATEWAYLIST_VALUE = "GatewayList";

        /// <summary>
        /// Component guids of the archive reader and writer used by LoadGateways and SaveGateways;
        /// a new reader or writer is created on each call.
        /// </summary>
        static readonly Guid GUID_XMLARCHIVEREADER = new Guid("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}");
        static readonly Guid GUID_XMLARCHIVEWRITER = new Guid("{FAF50513-65D5-400a-9C60-0F93D2FE68A2}");

        #region private fields
        /// <summary>
        /// Subscriber lists for the public events. Each one is null until the first add and changes
        /// only through WeakMulticastDelegate.CombineUnique and Remove in the event accessors; the
        /// private forwarding handlers invoke them after a null check.
        /// </summary>
        private WeakMulticastBeforeDeviceLoginEventHandler     _ehBeforeDeviceLogin;
        private WeakMulticastAfterDeviceLoginEventHandler      _ehAfterDeviceLogin;
        private WeakMulticastBeforeDeviceLogoutEventHandler    _ehBeforeDeviceLogout;
        private WeakMulticastAfterDeviceLogoutEventHandler     _ehAfterDeviceLogout;
        private WeakMulticastBeforeApplicationLoginEventHandler  _ehBeforeApplicationLogin;
        private WeakMulticastAfterApplicationLoginEventHandler   _ehAfterApplicationLogin;
        private WeakMulticastBeforeApplicationLogoutEventHandler _ehBeforeApplicationLogout;
        private WeakMulticastAfterApplicationLogoutEventHandler  _ehAfterApplicationLogout;

        private WeakMulticastApplicationStateChangedEventHandler   _ehApplicationStateChanged;
        private WeakMulticastOperatingStateChangedEventHandler     _ehOperatingStateChanged;
        private WeakMulticastCurrentPositionChangedEventHandler    _ehCurrentPositionChanged;

        /// <summary>
        /// These download lists are fed only by applications that implement IOnlineApplication2
        /// (and IOnlineApplication13 for the second after-download event), because GetApplication
        /// hooks these events only after that cast.
        /// </summary>
        private WeakMulticastBeforeApplicationDownloadEventHandler  _ehBeforeApplicationDownload;
        private WeakMulticastDuringApplicationDownloadEventHandler  _ehDuringAppliationDownload;
        private WeakMulticastAfterApplicationDownloadEventHandler   _ehAfterApplicationDownload;
        private WeakMulticastAfterApplicationDownload2EventHandler _ehAfterApplicationDownload2;

        private WeakMulticastAfterApplicationResetEventHandler     _ehAfterApplicationReset;

        /// <summary>
        /// Besides re-raising the event, the forwarding handlers for forcing and writing clear the
        /// application's prepared variables.
        /// </summary>
        private WeakMulticastOnForcingVariablesEventHandler _ehOnForcingVariables;
        private WeakMulticastOnWritingVariablesEventHandler _ehOnWritingVariables;

        /// <summary>
        /// Raised through the handler that CreateWatch attaches, so only watches implementing
        /// IOnlineVarRef3 feed it.
        /// </summary>
        private WeakMulticastOnChangingPreparedValuesEventHandler _ehOnChangingPreparedValues;

		/// <summary>
		/// Holds one PreparedValuesItem per application that has logged in since its last logout,
		/// each with the variables whose prepared value is set. Items are found by ApplicationGuid
		/// in a linear search, and the list is emptied when the primary project closes.
		/// </summary>
		private LList<PreparedValuesItem> _listPreparedValuesItem = new LList<PreparedValuesItem>();
        /// <summary>
        /// Set at the end of Initialize. Public methods test it and call Initialize first, so the
        /// project and device hooks are installed on first use and not in the constructor.
        /// </summary>
        private bool _bInitialized;
        private GatewayClientManager _gwClientMgr = new GatewayClientManager();
        /// <summary>
        /// Cache of online applications keyed by application object guid. GetApplication fills it,
        /// RemoveOnlineApplications unhooks and removes entries, and OnProjectClosing logs out,
        /// disposes and clears all of them.
        /// </summary>
        private LDictionary<Guid,IOnlineApplication> _onlineApps = new LDictionary<Guid, IOnlineApplication>();
        /// <summary>
        /// Cache of online devices keyed by device object guid; GetOnlineDevice fills it, and it is
        /// cleared only when the project closes.
        /// </summary>
        private LDictionary<Guid,IOnlineDevice> _onlineDevices = new LDictionary<Guid, IOnlineDevice>();
        /// <summary>
        /// Loaded lazily by the Gateways property. While it is null the stored list has not been
        /// read, and SaveGateways does nothing.
        /// </summary>
        private GatewayInstanceList _gatewayInstanceList;
        private Monitoring _monitoring;
        private WeakMulticastAfterOfflineBootApplicationEventHandler _ehAfterOfflineBootApplication;
        private WeakMulticastBeforeOfflineBootApplicationEventHandler _ehBeforeOfflineBootApplication;

        #endregion

        /// <summary>
        /// Only the Monitoring helper is created here, and it receives this manager; every event
        /// hook waits for Initialize.
        /// </summary>
        public OnlineManager()
        {
            _monitoring = new Monitoring(this);
        }

        /// <summary>
        /// Creates an instance of each registered IGatewayConfigEditorFactory plugin type in cache
        /// order until one reports the requested driver guid, and returns that one. Candidates
        /// created before the match are dropped, and null comes back when none matches.
        /// </summary>
        public IGatewayConfigEditorFactory GetGatewayConfigEditorFactory(Guid driverGuid)
        {
            if (!_bInitialized)
                Initialize();

            foreach (Guid itemGuid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IGatewayConfigEditorFactory).FullName, null))
            {
                IGatewayConfigEditorFactory factory = (IGatewayConfigEditorFactory)ComponentManager.Singleton.CreateInstance(itemGuid);
                if (factory.DriverGuid.Equals(driverGuid))
                    return factory;
            }
            return null;
        }

        /// <summary>
        /// Used inside the assembly; it passes straight to Monitoring without running Initialize.
        /// </summary>
        internal OnlineVarRef[] GetPreparedOnlineVarRefs(Guid guidApplication)
        {
            return _monitoring.GetPreparedOnlineVarRefs(guidApplication);
        }
    
        

        #region internal plugin api
        internal Monitoring MonitoringInstance
        {
            get
            {
                return _monitoring;
            }
        }

        internal GatewayClientManager GatewayClientManager
        {
            get
            {
                return _gwClientMgr;
            }
        }

        #endregion

        #region public  plugin api
        /// <summary>
        /// Returns the first gateway whose Name equals stName under ordinal, case-sensitive string
        /// comparison; a null name returns null without a search. Each call wraps the instance in a
        /// new GatewayWrapper, so two results for the same gateway are not the same reference.
        /// </summary>
        public IGateway GetGateway(string stName)
        {
            if (!_bInitialized)
                Initialize();

            if (stName == null)
                return null;
            foreach (GatewayInstance inst in this.Gateways)
            {
                if (inst.Name == stName)
                    return new GatewayWrapper(inst);
            }
            return null;
        }

        /// <summary>
        /// Guid.Empty is rejected up front and gives null; a null from the list indexer for an
        /// unknown guid also gives null.
        /// </summary>
        public IGateway GetGateway(Guid guidGateway)
        {
            if (!_bInitialized)
                Initialize();

            if (guidGateway.Equals(Guid.Empty))
                return null;
            GatewayInstance instance = this.Gateways[guidGateway];
            if (instance != null)
                return new GatewayWrapper(instance);
            return null;
        }

        /// <summary>
        /// Builds a snapshot array sized from the current Count and filled in enumeration order, so
        /// later changes to the list do not affect the returned array.
        /// </summary>
        public IGateway[] GetGateways()
        {
            if (!_bInitialized)
                Initialize();

            IGateway[] gws = new IGateway[this.Gateways.Count];
            int i = 0;
            foreach (GatewayInstance inst in this.Gateways)
            {
                gws[i] = new GatewayWrapper(inst);
                ++i;
            }
            return gws;
        }

        public IGateway AddGateway(string stName, Guid guidDriver, IGatewayParams paramsDriver)
        {
            // Uses a fresh guid from Guid.NewGuid for the new gateway.
            return AddGateway(stName, Guid.NewGuid(), guidDriver, paramsDriver);
        }

        /// <summary>
        /// Throws ArgumentException for a guid already in use. Guid.Empty passes that check because
        /// GetGateway returns null for it. The new instance is stored under its guid, and the
        /// rename hook lets OnGatewayRenamed re-index it when its name changes.
        /// </summary>
        public IGateway AddGateway(string stName, Guid guidGateway, Guid guidDriver, IGatewayParams paramsDriver)
        {
            if (!_bInitialized)
                Initialize();

            if (GetGateway(guidGateway) != null)
                throw new ArgumentException("A gateway with the specified guid already exists");

            GatewayInstance instance = new GatewayInstance(guidGateway, stName, guidDriver, paramsDriver);
            this.Gateways[guidGateway] = instance;
            instance.GatewayRenamed += new GatewayInstance.GatewayRenamedEventHandler(OnGatewayRenamed);
            return new GatewayWrapper(instance);
        }

        /// <summary>
        /// Returns quietly for an unknown guid; because the lookup goes through GetGateway,
        /// Guid.Empty counts as unknown.
        /// </summary>
        public void RemoveGateway(Guid guidGateway)
        {
            if (!_bInitialized)
                Initialize();

            IGateway instance = GetGateway(guidGateway);
            if (instance == null)
                return;
            this.Gateways.Remove(guidGateway);
        }

        /// <summary>
        /// Looks the name up first and returns quietly when no gateway has it; otherwise the list
        /// removes the entry by that name.
        /// </summary>
        public void RemoveGateway(string stName)
        {
            if (!_bInitialized)
                Initialize();

            IGateway instance = GetGateway(stName);
            if (instance == null)
                return;
            this.Gateways.Remove(stName);
        }

        /// <summary>
        /// Driver lookup is left to the GatewayClientManager created with this instance.
        /// </summary>
        public IGatewayDriver[] GetGatewayDrivers()
        {
            if (!_bInitialized)
                Initialize();

            return _gwClientMgr.GetGatewayDrivers();
        }

        public IGatewayDriver GetGatewayDriver(Guid driverGuid)
        {
            if (!_bInitialized)
                Initialize();

            return _gwClientMgr.GetDriver(driverGuid);
        }

        /// <summary>
        /// Builds a device for an explicit address. If no gateway has the given name, a null name
        /// included, the device gets Guid.Empty as its gateway guid and creation still succeeds.
        /// The result is not cached in _onlineDevices, and its events are not forwarded.
        /// </summary>
        public IOnlineDevice CreateOnlineDevice(string stGatewayName, IDeviceAddress addrDevice)
        {
            if (!_bInitialized)
                Initialize();
            
            IGateway gw = GetGateway(stGatewayName); // by Name
            Guid guidGateway;
            if (gw != null)
                guidGateway = gw.GatewayGuid;
            else
                guidGateway = Guid.Empty;
            OnlineDevice onlDevice = new OnlineDevice(guidGateway, addrDevice);
            return onlDevice;
        }

        /// <summary>
        /// Picks the implementation for a device object. It returns the standard OnlineDevice when
        /// the object is not found or no custom class is configured, the object itself when the
        /// class implements ICustomOnlineDevice, or a wrapper around a new standard device when it
        /// implements IOnlineDeviceWrapper. ICustomOnlineDevice is tested first, so a class
        /// implementing both is used as a custom device.
        /// </summary>
        public IOnlineDevice CreateOnlineDevice(Guid resObjectGuid)
        {
            try
            {
                // try to create a custom online device
                IDeviceObject dev = OnlineDevice.GetDeviceObjectFromGuid(resObjectGuid);
                if (dev == null)
                    return new OnlineDevice(resObjectGuid);

                // Settings problems surface as OnlineSettingsException and are handled by the
                // catch below; any other exception reaches the caller.
                Object tempObject = OnlineSettings.CreateCustomClassInstance(OnlineSettingsFormat.ONLINE_DEVICE, dev);
                if (tempObject == null) // no own online device implemented by the device description or plugin
                    return new OnlineDevice(resObjectGuid);

                ICustomOnlineDevice customDevice = tempObject as ICustomOnlineDevice;
                IOnlineDeviceWrapper wrapper = tempObject as IOnlineDeviceWrapper;

                if (customDevice != null)
                {
                    customDevice.Initialize(resObjectGuid);
                    return customDevice;
                }
                else if (wrapper != null)
                {
                    wrapper.Initialize(resObjectGuid, new OnlineDevice(resObjectGuid));
                    return wrapper;
                }
                else // Specified type does not implemented the necessary interface ICustomOnlineDevice
                    throw new OnlineSettingsException(dev, OnlineSettingsFormat.ONLINE_DEVICE, "Specified type does not implemented the necessary interface (ICustomOnlineDevice or IOnlineDeviceWrapper)");

            }
            catch (OnlineSettingsException e)
            {
                // there was an error in the device description, create an standard online device anyway
                OnlineMessages.Error(resObjectGuid, "Created standard online device because of error in device description '" + e.m_dev.DeviceInfo.Name + "':\n" + e.Message);
                // Covers the exception thrown above for a class implementing neither interface as
                // well as settings errors from CreateCustomClassInstance: an error message is
                // reported and a standard device is returned.
                return new OnlineDevice(resObjectGuid);
            }
        }

        // update of a given expression
        public IMonitoringExpression[] GetMonitoringExpressions(IOnlineVarRef[] variables)
        {
            return MonitoringInstance.GetMonitoringExpressions(variables);
        }

        /// <summary>
        /// Uses the same selection scheme as CreateOnlineDevice, but for an application object. An
        /// application bound to no device (empty DeviceGuid) or to a device not found in the tree
        /// gets the standard OnlineApplication. The ArgumentException for an unknown guid is not
        /// caught here; GetApplication catches it and returns null.
        /// </summary>
        IOnlineApplication CreateOnlineApplication(Guid oapplObjectGuid)
        {
            try
            {
                // try to create a custom online application
                IOnlineApplicationObject onlApplObject = OnlineApplication.GetOnlApplObjectFromGuid(oapplObjectGuid);
                if (onlApplObject == null)
                    throw new ArgumentException("Cannot create an OnlineApplication for a guid that does not refer to an ApplicationObject with online support");

                if (onlApplObject.DeviceGuid == Guid.Empty) // online parameter list is used for the application
                    return new OnlineApplication(oapplObjectGuid);

                IDeviceObject dev = OnlineDevice.GetDeviceObjectFromGuid(onlApplObject.DeviceGuid);
                if (dev == null) // there is no device found in the tree?
                    return new OnlineApplication(oapplObjectGuid);

                Object tempObject = OnlineSettings.CreateCustomClassInstance(OnlineSettingsFormat.ONLINE_APPL, dev);
                if (tempObject == null) // no own online application implemented by the device description or plugin
                    return new OnlineApplication(oapplObjectGuid);

                ICustomOnlineApplication customApp = tempObject as ICustomOnlineApplication;
                IOnlineApplicationWrapper wrapper = tempObject as IOnlineApplicationWrapper;


                // The custom interface is tested before the wrapper, and a wrapper receives a new
                // standard application to delegate to.
                if (customApp != null)
                {
                    customApp.Initialize(onlApplObject);
                    return customApp;
                }
                else if (wrapper != null)
                {
                    wrapper.Initialize(onlApplObject, new OnlineApplication(oapplObjectGuid));
                    return wrapper;
                }
                else // Specified type does not implemented the necessary interface IOnlineApplication
                    throw new OnlineSettingsException(dev, OnlineSettingsFormat.ONLINE_APPL, "Specified type does not implemented the necessary interface (ICustomOnlineApplication or IOnlineApplicationWrapper)");


            }
            catch (OnlineSettingsException e)
            {
                // there was an error in the device description, create an standard online application anyway
                OnlineMessages.Error(oapplObjectGuid, "Created standard online application because of error in device description '" + e.m_dev.DeviceInfo.Name + "':\n" + e.Message); 
                // Reached for the exception thrown above for a class implementing neither
                // interface and for settings errors from CreateCustomClassInstance.
                return new OnlineApplication(oapplObjectGuid);
            }
        }

        /// <summary>
        /// Acts only on updates in the primary project. It drops the cached applications under the
        /// updated device, so the next GetApplication for them builds them anew.
        /// </summary>
        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
                RemoveOnlineApplications(e.ObjectGuid, e.ProjectHandle);
        }

        /// <summary>
        /// Works in two passes. First it maps each cached application to its topmost ancestor and
        /// collects those whose root is the updated device; then it unhooks and removes each
        /// collected one. Collecting first keeps _onlineApps unchanged while its Values are being
        /// enumerated.
        /// </summary>
        private void RemoveOnlineApplications(Guid deviceObjectGuid, int nProjectHandle)
        {
            LList<Guid> applGuids = new LList<Guid>();
            try
            {
                // Search the device node of each attached application.
                foreach (IOnlineApplication application in _onlineApps.Values)
                {
                    IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, application.ApplicationGuid);
                    // Follows ParentObjectGuid until it is empty. Example: application A under
                    // folder F under device D walks A, F, D; D has an empty parent, so A is
                    // collected when D was updated.
                    while (mo.ParentObjectGuid != Guid.Empty)
                        mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mo.ParentObjectGuid);
                    if (mo.ObjectGuid == deviceObjectGuid) // delete all attached applications of this device
                        applGuids.Add(application.ApplicationGuid);
                }

                // The unsubscriptions mirror those in GetApplication, including the later casts
                // starting from app2, so a removed application no longer reaches this manager's
                // subscribers. Removed applications are not disposed here.
                foreach (Guid guidOnlineApplicationObject in applGuids)
                {
                    IOnlineApplication app = _onlineApps[guidOnlineApplicationObject];
                    app.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(OnAfterApplicationLogin);
                    app.AfterApplicationLogout -= new AfterApplicationLogoutEventHandler(OnAfterApplicationLogout);
                    app.BeforeApplicationLogin -= new BeforeApplicationLoginEventHandler(OnBeforeApplicationLogin);
                    app.BeforeApplicationLogout -= new BeforeApplicationLogoutEventHandler(OnBeforeApplicationLogout);
                    app.ApplicationStateChanged -= new ApplicationStateChangedEventHandler(OnApplicationStateChanged);
                    app.OperatingStateChanged -= new OperatingStateChangedEventHandler(OnOperatingStateChanged);
                    app.CurrentPositionChanged -= new CurrentPositionChangedEventHandler(OnCurrentPositionChanged);
    
                    IOnlineApplication2 app2 = app as IOnlineApplication2;
                    if (app2 != null)
                    {
                        app2.BeforeApplicationDownload -= new BeforeApplicationDownloadEventHandler(OnBeforeApplicationDownload);
                        app2.DuringApplicationDownload -= new DuringApplicationDownloadEventHandler(OnDuringApplicationDownload);
                        app2.AfterApplicationDownload -= new AfterApplicationDownloadEventHandler(OnAfterApplicationDownload);
                    }

                    IOnlineApplication6 app6 = app2 as IOnlineApplication6;
                    if (app6 != null)
                    {
                        app6.OnForcingVariables -= new OnForcingVariablesEventHandler(ForcingVariables);
                        app6.OnWritingVariables -= new OnWritingVariablesEventHandler(WritingVariables);
                    }

                    IOnlineApplication9 app9 = app2 as IOnlineApplication9;
                    if (app9 != null)
                    {
                        app9.AfterApplicationReset -= new AfterApplicationResetEventHandler(OnAfterApplicationReset);
                        app9.BeforeOfflineBootapplication -= new BeforeOfflineBootApplicationEventHandler(OnBeforeOfflineBootApplication);
                        app9.AfterOfflineBootapplication -= new AfterOfflineBootApplicationEventHandler(OnAfterOfflineBootApplication);
                    }

                    IOnlineApplication13 app13 = app2 as IOnlineApplication13;
                    if (app13 != null)
                    {
                        app13.AfterApplicationDownload2 -= new AfterApplicationDownload2EventHandler(OnAfterApplicationDownload2);
                    }

                    _onlineApps.Remove(guidOnlineApplicationObject);
                }
            }
            catch(Exception exc)
            {
                // An exception in either pass ends the method. In the second pass, applications
                // handled before the exception are already removed and the rest stay cached.
                Debug.WriteLine(exc.ToString());
            }
        }
        
        /// <summary>
        /// Returns the cached device for the object guid. On the first request it creates the
        /// device and hooks its four login and logout events to the forwarding handlers, so each
        /// cached device is hooked once. Unlike GetApplication, this method does not reject
        /// Guid.Empty.
        /// </summary>
        public IOnlineDevice GetOnlineDevice(Guid resObjectGuid)
        {
            if (!_bInitialized)
                Initialize();
            if (!_onlineDevices.ContainsKey(resObjectGuid))
            {
                IOnlineDevice newOnlDevice;

                newOnlDevice = CreateOnlineDevice(resObjectGuid);

                newOnlDevice.AfterDeviceLogin += new AfterDeviceLoginEventHandler(OnAfterDeviceLogin);
                newOnlDevice.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(OnAfterDeviceLogout);
                newOnlDevice.BeforeDeviceLogin += new BeforeDeviceLoginEventHandler(OnBeforeDeviceLogin);
                newOnlDevice.BeforeDeviceLogout += new BeforeDeviceLogoutEventHandler(OnBeforeDeviceLogout);

                _onlineDevices[resObjectGuid] = newOnlDevice;
            }
            return _onlineDevices[resObjectGuid];
        }

        /// <summary>
        /// Returns the cached application or creates one. Guid.Empty gives null without caching,
        /// and an exception from CreateOnlineApplication gives null with nothing stored, so a later
        /// call tries again.
        /// </summary>
        public IOnlineApplication GetApplication(Guid onlineApplicationObjectGuid)
        {
            if (!_bInitialized)
                Initialize();
            if (!_onlineApps.ContainsKey(onlineApplicationObjectGuid))
            {
                if (Guid.Empty.Equals(onlineApplicationObjectGuid))
                {
                    Debug.WriteLine("Cannot create an OnlineApplication for a guid that does not refer to an ApplicationObject with online support");
                    return null;
                }
                try
                {
                    IOnlineApplication application = CreateOnlineApplication(onlineApplicationObjectGuid);
                    _onlineApps[onlineApplicationObjectGuid] = application;

                    application.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnAfterApplicationLogin);
                    application.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnAfterApplicationLogout);
                    application.BeforeApplicationLogin += new BeforeApplicationLoginEventHandler(OnBeforeApplicationLogin);
                    application.BeforeApplicationLogout += new BeforeApplicationLogoutEventHandler(OnBeforeApplicationLogout);
                    application.ApplicationStateChanged += new ApplicationStateChangedEventHandler(OnApplicationStateChanged);
                    application.OperatingStateChanged += new OperatingStateChangedEventHandler(OnOperatingStateChanged);
                    application.CurrentPositionChanged += new CurrentPositionChangedEventHandler(OnCurrentPositionChanged);

                    // The later interface checks all start from app2. An application that does not
                    // implement IOnlineApplication2 gets none of the download, forcing, writing,
                    // reset or boot-application hooks, even if it implements a later interface on
                    // its own.
                    IOnlineApplication2 app2 = application as IOnlineApplication2;
                    if (app2 != null)
                    {
                        app2.BeforeApplicationDownload += new BeforeApplicationDownloadEventHandler(OnBeforeApplicationDownload);
                        app2.DuringApplicationDownload += new DuringApplicationDownloadEventHandler(OnDuringApplicationDownload);
                        app2.AfterApplicationDownload += new AfterApplicationDownloadEventHandler(OnAfterApplicationDownload);
                    }

                    IOnlineApplication6 app6 = app2 as IOnlineApplication6;
                    if (app6 != null)
                    {
                        app6.OnForcingVariables += new OnForcingVariablesEventHandler(ForcingVariables);
                        app6.OnWritingVariables += new OnWritingVariablesEventHandler(WritingVariables);
                    }

                    IOnlineApplication9 app9 = app2 as IOnlineApplication9;
                    if (app9 != null)
                    {
                        app9.AfterApplicationReset += new AfterApplicationResetEventHandler(OnAfterApplicationReset);
                        app9.BeforeOfflineBootapplication += new BeforeOfflineBootApplicationEventHandler(OnBeforeOfflineBootApplication);
                        app9.AfterOfflineBootapplication += new AfterOfflineBootApplicationEventHandler(OnAfterOfflineBootApplication);
                    }

                    IOnlineApplication13 app13 = app2 as IOnlineApplication13;
                    if (app13 != null)
                    {
                        app13.AfterApplicationDownload2 += new AfterApplicationDownload2EventHandler(OnAfterApplicationDownload2);
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                    return null;
                }
            }
            return _onlineApps[onlineApplicationObjectGuid] ;
        }

        /// <summary>
        /// Builds a description without a target ident; stTargetName fills the device name position
        /// and the vendor name is left empty.
        /// </summary>
        public ITargetDescription CreateTargetDescription(IDeviceAddress addrDevice, IDeviceAddress addrParent, string stNodeName, string stTargetName)
        {
            if (!_bInitialized)
                Initialize();
            ITargetDescription targetDesc = new DeviceDescription(addrDevice, addrParent, null, stNodeName, stTargetName, String.Empty);
            return targetDesc;
        }

        /// <summary>
        /// Differs from the four-argument overload only in leaving the device name empty and in not
        /// running Initialize.
        /// </summary>
        public ITargetDescription CreateTargetDescription(IDeviceAddress address, IDeviceAddress parent, string stName)
        {
            return new DeviceDescription(address, parent, null, stName, String.Empty, String.Empty);
        }

        public IGatewayParams CreateGatewayParams()
        {
            return new GatewayParams();
        }

        /// <summary>
        /// Creates a watch through Monitoring and, when it implements IOnlineVarRef3, hooks its
        /// prepared-value changes into the tracking that OnViewClosing checks. The method returns
        /// the IOnlineVarRef3 cast, so a watch without that interface comes back as null.
        /// </summary>
        public IOnlineVarRef CreateWatch(
            IVarRef varRef)
        {
            if (!_bInitialized)
                Initialize();
            IOnlineVarRef3 iRetVal = _monitoring.CreateWatch(varRef) as IOnlineVarRef3;
            if (iRetVal != null)
            {
                iRetVal.OnChangingPreparedValues += new OnChangingPreparedValuesEventHandler(ChangingPreparedValues);
            }
            return iRetVal;
        }

        #endregion

        #region eventhandler for the gateway events

        /// <summary>
        /// Every public event here follows one pattern: add goes through CombineUnique and remove
        /// through Remove on the matching field. Nothing is raised from the accessors; raising
        /// happens in the private forwarding handlers further down.
        /// </summary>
        public event BeforeDeviceLoginEventHandler BeforeDeviceLogin
        { 
            add 
            {
                _ehBeforeDeviceLogin = WeakMulticastDelegate.CombineUnique(_ehBeforeDeviceLogin, value);
            }
            remove
            {
                _ehBeforeDeviceLogin = WeakMulticastDelegate.Remove(_ehBeforeDeviceLogin, value);
            }
        }

        public event AfterDeviceLoginEventHandler AfterDeviceLogin
        {
            add
            {
                _ehAfterDeviceLogin = WeakMulticastDelegate.CombineUnique(_ehAfterDeviceLogin, value);
            }
            remove
            {
                _ehAfterDeviceLogin = WeakMulticastDelegate.Remove(_ehAfterDeviceLogin, value);
            }
        }

        public event BeforeDeviceLogoutEventHandler BeforeDeviceLogout
        {
            add
            {
                _ehBeforeDeviceLogout = WeakMulticastDelegate.CombineUnique(_ehBeforeDeviceLogout, value);
            }
            remove
            {
                _ehBeforeDeviceLogout = WeakMulticastDelegate.Remove(_ehBeforeDeviceLogout, value);
            }
        }

        public event AfterDeviceLogoutEventHandler AfterDeviceLogout
        {
            add
            {
                _ehAfterDeviceLogout = WeakMulticastDelegate.CombineUnique(_ehAfterDeviceLogout, value);
            }
            remove
            {
                _ehAfterDeviceLogout = WeakMulticastDelegate.Remove(_ehAfterDeviceLogout, value);
            }
        }

        #endregion

        #region eventhandler for the online events

        /// <summary>
        /// Before-events pass the OnlineCancelEventArgs on unchanged, so a cancel set by a
        /// subscriber is visible on the same args object the application passed in.
        /// </summary>
        public event BeforeApplicationLoginEventHandler BeforeApplicationLogin
        {
            add
            {
                _ehBeforeApplicationLogin = WeakMulticastDelegate.CombineUnique(_ehBeforeApplicationLogin, value);
            }
            remove
            {
                _ehBeforeApplicationLogin = WeakMulticastDelegate.Remove(_ehBeforeApplicationLogin, value);
            }
        }

        public event AfterApplicationLoginEventHandler AfterApplicationLogin
        {
            add
            {
                _ehAfterApplicationLogin = WeakMulticastDelegate.CombineUnique(_ehAfterApplicationLogin, value);
            }
            remove
            {
                _ehAfterApplicationLogin = WeakMulticastDelegate.Remove(_ehAfterApplicationLogin, value);
            }
        }

        public event BeforeApplicationLogoutEventHandler BeforeApplicationLogout
        {
            add
            {
                _ehBeforeApplicationLogout = WeakMulticastDelegate.CombineUnique(_ehBeforeApplicationLogout, value);
            }
            remove
            {
                _ehBeforeApplicationLogout = WeakMulticastDelegate.Remove(_ehBeforeApplicationLogout, value);
            }
        }

        public event AfterApplicationLogoutEventHandler AfterApplicationLogout
        {
            add
            {
                _ehAfterApplicationLogout = WeakMulticastDelegate.CombineUnique(_ehAfterApplicationLogout, value);
            }
            remove
            {
                _ehAfterApplicationLogout = WeakMulticastDelegate.Remove(_ehAfterApplicationLogout, value);
            }
        }

        /// <summary>
        /// State and position changes are forwarded only for applications obtained through
        /// GetApplication.
        /// </summary>
        public event ApplicationStateChangedEventHandler ApplicationStateChanged
        {
            add
            {
                _ehApplicationStateChanged = WeakMulticastDelegate.CombineUnique(_ehApplicationStateChanged, value);
            }
            remove
            {
                _ehApplicationStateChanged = WeakMulticastDelegate.Remove(_ehApplicationStateChanged, value);
            }
        }

        public event OperatingStateChangedEventHandler OperatingStateChanged
        {
            add
            {
                _ehOperatingStateChanged = WeakMulticastDelegate.CombineUnique(_ehOperatingStateChanged, value);
            }
            remove
            {
                _ehOperatingStateChanged = WeakMulticastDelegate.Remove(_ehOperatingStateChanged, value);
            }
        }

        public event CurrentPositionChangedEventHandler CurrentPositionChanged
        {
            add
            {
                _ehCurrentPositionChanged = WeakMulticastDelegate.CombineUnique(_ehCurrentPositionChanged, value);
            }
            remove
            {
                _ehCurrentPositionChanged = WeakMulticastDelegate.Remove(_ehCurrentPositionChanged, value);
            }
        }

        #endregion

        /// <summary>
        /// Casts the Monitoring result to IOnlineVarRef; unlike CreateWatch, this attaches no
        /// prepared-value hook.
        /// </summary>
        public IOnlineVarRef CreateParameterWatch(Guid guidDevice, int nModuleId, Int64 lParameterId, Int32 nBitOffset, string stType)
        {
            if (!_bInitialized)
                Initialize();

            return (IOnlineVarRef)_monitoring.CreateParameterWatch(guidDevice, nModuleId, lParameterId, nBitOffset, stType);
        }

        #region eventhandler for the download events

        public event BeforeApplicationDownloadEventHandler BeforeApplicationDownload
        {
            add
            {
                _ehBeforeApplicationDownload = WeakMulticastDelegate.CombineUnique(_ehBeforeApplicationDownload, value);
            }
            remove
            {
                _ehBeforeApplicationDownload = WeakMulticastDelegate.Remove(_ehBeforeApplicationDownload, value);
            }
        }

        public event DuringApplicationDownloadEventHandler DuringApplicationDownload
        {
            add
            {
                _ehDuringAppliationDownload = WeakMulticastDelegate.CombineUnique(_ehDuringAppliationDownload, value);
            }
            remove
            {
                _ehDuringAppliationDownload = WeakMulticastDelegate.Remove(_ehDuringAppliationDownload, value);
            }
        }

        public event AfterApplicationDownloadEventHandler AfterApplicationDownload
        {
            add
            {
                _ehAfterApplicationDownload = WeakMulticastDelegate.CombineUnique(_ehAfterApplicationDownload, value);
            }
            remove
            {
                _ehAfterApplicationDownload = WeakMulticastDelegate.Remove(_ehAfterApplicationDownload, value);
            }
        }

        public event AfterApplicationDownload2EventHandler AfterApplicationDownload2
        {
            add
            {
                _ehAfterApplicationDownload2 = WeakMulticastDelegate.CombineUnique(_ehAfterApplicationDownload2, value);
            }
            remove
            {
                _ehAfterApplicationDownload2 = WeakMulticastDelegate.Remove(_ehAfterApplicationDownload2, value);
            }
        }

        #endregion

        /// <summary>
        /// Fed only by applications that implement both IOnlineApplication2 and
        /// IOnlineApplication9.
        /// </summary>
        public event AfterApplicationResetEventHandler AfterApplicationReset
        {
            add
            {
                _ehAfterApplicationReset = WeakMulticastDelegate.CombineUnique(_ehAfterApplicationReset, value);
            }
            remove
            {
                _ehAfterApplicationReset = WeakMulticastDelegate.Remove(_ehAfterApplicationReset, value);
            }
        }

        /// <summary>
        /// Packs type, id and version into a TargetIdent for the description; this method does not
        /// run Initialize.
        /// </summary>
        public ITargetDescription2 CreateTargetDescription2(IDeviceAddress addrDevice, IDeviceAddress addrParent, UInt32 uiTargetType, UInt32 uiTargetId,
            UInt32 uiTargetVersion, string stNodeName, string stDeviceName, string stVendorName)
        {
            TargetIdent newTargetIdent = new TargetIdent(uiTargetType, uiTargetId, uiTargetVersion);
            ITargetDescription2 targetDesc = new DeviceDescription(addrDevice, addrParent, newTargetIdent, stNodeName, stDeviceName, stVendorName);
            return targetDesc;
        }

        /// <summary>
        /// Overload with module type, instance and a client-controlled flag; it returns the
        /// IOnlineVarRef2 from Monitoring directly.
        /// </summary>
        public IOnlineVarRef2 CreateParameterWatch(System.Guid guidDevice, int nModuleType, int nInstance, long lParameterId, int nBitOffset, string stType,
            bool bClientControlled)
        {
            if (!_bInitialized)
                Initialize();
            return _monitoring.CreateParameterWatch(guidDevice, nModuleType, nInstance,lParameterId, nBitOffset, stType, bClientControlled);
        }

        #region eventhandler for the variable forcing

        public event OnForcingVariablesEventHandler OnForcingVariables
        {
            add
            {
                this._ehOnForcingVariables = WeakMulticastDelegate.CombineUnique(this._ehOnForcingVariables, value);
            }
            remove
            {
                this._ehOnForcingVariables = WeakMulticastDelegate.Remove(this._ehOnForcingVariables, value);
            }
        }

        #endregion

        #region eventhandler for the variable writing
        public event OnWritingVariablesEventHandler OnWritingVariables
        {
            add
            {
                this._ehOnWritingVariables = WeakMulticastDelegate.CombineUnique(this._ehOnWritingVariables, value);
            }
            remove
            {
                this._ehOnWritingVariables = WeakMulticastDelegate.Remove(this._ehOnWritingVariables, value);
            }
        }

        #endregion

        #region eventhandler for changing the prepared value of a variable

        /// <summary>
        /// Subscribers receive the changed IVarRef as the second argument, not an event args
        /// object.
        /// </summary>
        public event OnChangingPreparedValuesEventHandler OnChangingPreparedValues
        {
            add
            {
                this._ehOnChangingPreparedValues = WeakMulticastDelegate.CombineUnique(this._ehOnChangingPreparedValues, value);
            }
            remove
            {
                this._ehOnChangingPreparedValues = WeakMulticastDelegate.Remove(this._ehOnChangingPreparedValues, value);
            }
        }

        #endregion

 #region eventhandler for offlinebootapplication

        /// <summary>
        /// Boot-application events come only from applications implementing IOnlineApplication2 and
        /// IOnlineApplication9.
        /// </summary>
        public event BeforeOfflineBootApplicationEventHandler BeforeOfflineBootApplication
        {
            add
            {
                this._ehBeforeOfflineBootApplication = WeakMulticastDelegate.CombineUnique(this._ehBeforeOfflineBootApplication, value);
            }
            remove
            {
                this._ehBeforeOfflineBootApplication = WeakMulticastDelegate.Remove(this._ehBeforeOfflineBootApplication, value);
            }
        }

        public event AfterOfflineBootApplicationEventHandler AfterOfflineBootApplication
        {
            add
            {
                this._ehAfterOfflineBootApplication = WeakMulticastDelegate.CombineUnique(this._ehAfterOfflineBootApplication, value);
            }
            remove
            {
                this._ehAfterOfflineBootApplication = WeakMulticastDelegate.Remove(this._ehAfterOfflineBootApplication, value);
            }
        }

        #endregion

        #region public API-functions

        /// <summary>
        /// Returns an array with all online applications,
        /// that are logged in at the moment.
        /// </summary>
        /// <param name="bIgnoreHidden">denotes, if the logged in hidden applcations are returned too</param>
        /// <returns>Array with all logged in applications</returns>
        public IOnlineApplication[] GetLoggedInApplications(bool bIgnoreHidden)
        {
            // Returns an empty array when there is no primary project, whatever bIgnoreHidden is.
            // With bIgnoreHidden true, applications with a hidden object anywhere in their parent
            // chain are left out; with false, every logged-in cached application is returned.
            LList<IOnlineApplication> listRetVal = new LList<IOnlineApplication>();
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            if(project == null)
            {
                return new IOnlineApplication[0];
            }
            foreach (IOnlineApplication application in this._onlineApps.Values)
            {
                if(application.IsLoggedIn)
                {
                    if(!bIgnoreHidden || !IsHiddenApplication(project.Handle, application))
                    {
                        listRetVal.Add(application);
                    }
                }
            }
            IOnlineApplication[] arrayRetVal = new IOnlineApplication[listRetVal.Count];
            listRetVal.CopyTo(arrayRetVal);
            return arrayRetVal;
        }
        #endregion

        #region protected event handlers for online manager events

        /// <summary>
        /// Each forwarding handler re-raises to this manager's subscribers with the manager, not
        /// the device or application, as sender, and passes the original args through.
        /// </summary>
        private void OnAfterDeviceLogin(Object sender, OnlineEventArgs e)
        {
            if (_ehAfterDeviceLogin != null)
                this._ehAfterDeviceLogin.Invoke(this, e);
        }

        private void OnBeforeDeviceLogin(Object sender, OnlineCancelEventArgs e)
        {
            if (_ehBeforeDeviceLogin != null)
                this._ehBeforeDeviceLogin.Invoke(this, e);
        }

        private void OnBeforeDeviceLogout(Object sender, OnlineCancelEventArgs e)
        {
            if (_ehBeforeDeviceLogout != null)
                this._ehBeforeDeviceLogout.Invoke(this, e);
        }

        private void OnAfterDeviceLogout(Object sender, OnlineEventArgs e)
        {
            if (_ehAfterDeviceLogout != null)
                this._ehAfterDeviceLogout.Invoke(this, e);

        }

        private void OnBeforeApplicationLogin(Object sender, OnlineCancelEventArgs e)
        {
            if (_ehBeforeApplicationLogin != null)
                this._ehBeforeApplicationLogin.Invoke(this, e);
        }

        /// <summary>
        /// Login bookkeeping runs after the subscribers are notified; it resets or creates the
        /// application's PreparedValuesItem.
        /// </summary>
        private void OnAfterApplicationLogin(Object sender, OnlineEventArgs e)
        {
            if (_ehAfterApplicationLogin != null)
                this._ehAfterApplicationLogin.Invoke(this, e);
            HandleAppLogin(e.GuidObject);
        }

        private void OnBeforeApplicationLogout(Object sender, OnlineCancelEventArgs e)
        {
            if (_ehBeforeApplicationLogout != null)
                this._ehBeforeApplicationLogout.Invoke(this, e);
        }

        /// <summary>
        /// Logout drops the application's PreparedValuesItem after the subscribers have run.
        /// </summary>
        private void OnAfterApplicationLogout(Object sender, OnlineEventArgs e)
        {
            if (_ehAfterApplicationLogout != null)
                this._ehAfterApplicationLogout.Invoke(this, e);
            HandleAppLogout(e.GuidObject);
        }

        private void OnApplicationStateChanged(Object sender, OnlineEventArgs e)
        {
            if (_ehApplicationStateChanged != null)
                this._ehApplicationStateChanged.Invoke(this, e);
        }

        private void OnOperatingStateChanged(Object sender, OnlineEventArgs e)
        {
            if (_ehOperatingStateChanged != null)
                this._ehOperatingStateChanged.Invoke(this, e);
        }

        private void OnCurrentPositionChanged(Object sender, OnlineEventArgs e)
        {
            if (_ehCurrentPositionChanged != null)
                this._ehCurrentPositionChanged.Invoke(this, e);
        }

        /// <summary>
        /// All watches of the application are cleared before subscribers hear about the download,
        /// even if a subscriber then cancels it.
        /// </summary>
        private void OnBeforeApplicationDownload(object sender, OnlineCancelEventArgs e)
        {
            _monitoring.ClearWatches(e.ObjectGuid);
            if (_ehBeforeApplicationDownload != null)
                _ehBeforeApplicationDownload.Invoke(this, e);
        }

        private void OnDuringApplicationDownload(object sender, OnlineEventArgs e)
        {
            if (_ehDuringAppliationDownload != null)
                _ehDuringAppliationDownload.Invoke(this, e);
        }

        private void OnAfterApplicationDownload(object sender, OnlineEventArgs e)
        {
            if (_ehAfterApplicationDownload != null)
                _ehAfterApplicationDownload.Invoke(this, e);
        }

        private void OnAfterApplicationDownload2(object sender, OnlineEventArgs e)
        {
            if (_ehAfterApplicationDownload2 != null)
                _ehAfterApplicationDownload2.Invoke(this, e);
        }

        private void OnAfterApplicationReset(object sender, OnlineResetEventArgs e)
        {
            if (_ehAfterApplicationReset != null)
                _ehAfterApplicationReset.Invoke(this, e);
        }

        /// <summary>
        /// After notification, forcing or writing values empties the application's
        /// prepared-variable tracking.
        /// </summary>
        private void ForcingVariables(Object sender, OnlineEventArgs e)
        {
            if (_ehOnForcingVariables != null)
                this._ehOnForcingVariables.Invoke(this, e);
            HandleForcingOrWritingOfVariables(e.GuidObject);
        }

        private void WritingVariables(Object sender, OnlineEventArgs e)
        {
            if (_ehOnWritingVariables != null)
                this._ehOnWritingVariables.Invoke(this, e);
            HandleForcingOrWritingOfVariables(e.GuidObject);
        }

        /// <summary>
        /// The sender is the watch hooked in CreateWatch, and its PreparedValue decides whether the
        /// variable is added to or removed from the tracking.
        /// </summary>
        private void ChangingPreparedValues(Object sender, IVarRef varRef)
        {
            if (_ehOnChangingPreparedValues != null)
                this._ehOnChangingPreparedValues.Invoke(this, varRef);

            HandleChangingOfPreparedVariables(sender as IOnlineVarRef, varRef);
        }

        private void OnBeforeOfflineBootApplication(object sender, OnlineCancelEventArgs e)
        {
            if (this._ehBeforeOfflineBootApplication != null)
                this._ehBeforeOfflineBootApplication.Invoke(this, e);
        }

        private void OnAfterOfflineBootApplication(object sender, OnlineEventArgs e)
        {
            if (this._ehAfterOfflineBootApplication != null)
                this._ehAfterOfflineBootApplication.Invoke(this, e);
        }

        #endregion

        #region gateway serialization

        /// <summary>
        /// Loads the stored list on first access and only afterwards subscribes to GatewaysChanged,
        /// so filling the list during the load cannot trigger SaveGateways. Every later change is
        /// written back to option storage at once.
        /// </summary>
        private GatewayInstanceList Gateways
        {
            get
            {
                if (_gatewayInstanceList == null)
                {
                    LoadGateways();
                    _gatewayInstanceList.GatewaysChanged += new EventHandler(OnGatewaysChanged);
                }
                return _gatewayInstanceList;
            }
        }

        /// <summary>
        /// Persists the whole list on each change; the assert checks that the sender is the list
        /// this manager owns.
        /// </summary>
        private void OnGatewaysChanged(object sender, EventArgs e)
        {
            Debug.Assert(Object.ReferenceEquals(sender, _gatewayInstanceList));
            SaveGateways();
        }

        /// <summary>
        /// Re-indexes a renamed gateway: the entry under the old name is removed and the instance
        /// is stored again under its guid.
        /// </summary>
        private void OnGatewayRenamed(object sender, GatewayRenamedEventArgs e)
        {
            Gateways.Remove(e.OldName);
            Gateways[e.GatewayInstance.GatewayGuid] = e.GatewayInstance;
        }

        /// <summary>
        /// Serializes the list into a memory stream as UTF-8, rewinds it and reads it back as one
        /// string that replaces the stored value. Without the Seek the reader would start at the
        /// end of the written data. When the list was never loaded, the stored value is left
        /// untouched.
        /// </summary>
        private void SaveGateways()
        {
            if (_gatewayInstanceList == null)
                return;

            IOptionStorage optionStorage = SystemInstances.OptionStorage;
            IOptionKey key = optionStorage.GetRootKey(OptionRoot.Plugin).CreateSubKey(GATEWAYS_OPTION_KEY);
            ChunkedMemoryStream stream = new ChunkedMemoryStream();
            IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(GUID_XMLARCHIVEWRITER);
            // Writers implementing IArchiveWriter4 are told to serialize collections in the
            // non-generic form; other writers keep their default.
            if (writer is IArchiveWriter4)
                ((IArchiveWriter4)writer).ForceNonGenericCollectionSerialization = true;
            writer.Initialize(stream, Encoding.UTF8);
            writer.Save(_gatewayInstanceList);
            stream.Seek(0, SeekOrigin.Begin);
            TextReader reader = new StreamReader(stream);
            string stGatewayList = reader.ReadToEnd();
            key[GATEWAYLIST_VALUE] = stGatewayList;
            reader.Close();
            stream.Close();
        }

        /// <summary>
        /// Rebuilds the list from the stored string. The text is written into a memory stream,
        /// flushed so the bytes reach the stream, rewound, and filled into a fresh list by the
        /// archive reader. A missing value leaves the list empty; a read error is reported through
        /// OnlineMessages and keeps whatever was filled so far.
        /// </summary>
        private void LoadGateways()
        {
            IOptionStorage optionStorage = SystemInstances.OptionStorage;
            IOptionKey key = optionStorage.GetRootKey(OptionRoot.Plugin).CreateSubKey(GATEWAYS_OPTION_KEY);
            _gatewayInstanceList = new GatewayInstanceList();
            try
            {
                if (key.HasValue(GATEWAYLIST_VALUE, typeof(string)))
                {
                    string stGatewayList = (string)key[GATEWAYLIST_VALUE];
                    ChunkedMemoryStream stream = new ChunkedMemoryStream();
                    TextWriter writer = new StreamWriter(stream);
                    writer.Write(stGatewayList);
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(GUID_XMLARCHIVEREADER);
                    reader.Initialize(stream);
                    reader.Fill(_gatewayInstanceList);
                    writer.Close();
                    stream.Close();
                }
            }
            catch (Exception exc)
            {
                OnlineMessages.Error(Guid.Empty, exc.Message);
            }
            finally
            {
                // Runs whether or not loading failed. It reads through the Gateways property,
                // which now sees a non-null list and does not reload, and hooks the rename handler
                // on every loaded instance.
                foreach (object item in Gateways)
                {
                    GatewayInstance instance = item as GatewayInstance;
                    if (instance != null)
                        instance.GatewayRenamed += new GatewayInstance.GatewayRenamedEventHandler(OnGatewayRenamed);
                }
            }
        }

        /// <summary>
        /// Each project save also writes the gateway list, provided it has been loaded.
        /// </summary>
        private void OnProjectSaved(object sender, ProjectSavedEventArgs e)
        {
            SaveGateways();
        }

        /// <summary>
        /// Handles the close of the primary project, or any close when there is no primary project;
        /// a close already cancelled by the user is ignored. If applications are still logged in,
        /// the user is asked first and No cancels the close. Then all watches are cleared, each
        /// cached application is logged out and disposed, each cached device is disconnected and
        /// disposed, and both caches are emptied.
        /// </summary>
        private void OnProjectClosing(Object sender, ProjectClosingEventArgs e)
        {
            if (e.Exception is CancelledByUserException)
                return;

            if (SystemInstances.Engine.Projects.PrimaryProject == null || SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
            {
                IOnlineApplication[] alreadyLoggedIn = this.GetLoggedInApplications(true);
                if (alreadyLoggedIn.Length > 0)
                {
                    // Only logged-in applications outside hidden objects count for this prompt,
                    // because GetLoggedInApplications is called with true.
                    PromptResult bPromptRetVal = SystemInstances.Engine.MessageService.Prompt(Strings.WarningProjectClosing, PromptChoice.YesNo, PromptResult.Yes);
                    if (bPromptRetVal != PromptResult.Yes)
                    {
                        e.Cancel(new OperationCanceledException());
                        return;
                    }
                }

                IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();
                try
                {
                    progress.NextTask(Strings.ProgressLogoutApplications, _onlineApps.Count, String.Empty);
                    _monitoring.ClearWatches();

                    // Errors during one logout are swallowed, so the remaining applications are
                    // still processed and disposed. TaskProgress is called once per application,
                    // logged in or not, matching the count given to NextTask.
                    foreach (IOnlineApplication application in _onlineApps.Values)
                    {
                        try
                        {
                            if (application.IsLoggedIn)
                            {
                                progress.TaskProgress(this.GetApplicationName(application));
                                application.Logout();
                            }
                            else
                            {
                                progress.TaskProgress(String.Empty);
                            }
                        }
                        catch
                        {
                        }
                        if (application is IDisposable)
                            ((IDisposable)application).Dispose();
                    }
                    _onlineApps.Clear();

                    progress.NextTask(Strings.ProgressDisconnectDevices, _onlineDevices.Count, String.Empty);
                    foreach (IOnlineDevice device in _onlineDevices.Values)
                    {
                        try
                        {
                            if (device.IsConnected)
                            {
 
                                // Devices implementing IOnlineDevice11 are disconnected with
                                // ForceDisconnect, all others with Disconnect.
                                if (device is IOnlineDevice11)
                                    ((IOnlineDevice11)device).ForceDisconnect();
                                else
                                    device.Disconnect();

                                progress.TaskProgress(this.GetDeviceName(device));
                            }
                            else
                            {
                                progress.TaskProgress(String.Empty);
                            }
                        }
                        catch
                        {
                        }
                        if (device is IDisposable)
                            ((IDisposable)device).Dispose();
                    }
                    _onlineDevices.Clear();
                }
                catch
                {
                }
                finally
                {
                    // Finish runs in every case, including when an error escapes the per-item
                    // handling and the outer catch swallows it.
                    progress.Finish();
                }
            }
        }

        /// <summary>
        /// Drops all prepared-value tracking when the primary project closes.
        /// </summary>
        private void OnProjectClosed(Object sender, ProjectClosedEventArgs e)
        {
            if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
                _listPreparedValuesItem.Clear();
        }

        /// <summary>
        /// Before an online editor closes, asks whether to keep going if its object has variables
        /// with prepared values. Only the first tracking item for the editor's application with at
        /// least one prepared variable is examined, and the loop ends after it. A missing compile
        /// context or signature also ends the check without a prompt.
        /// </summary>
        private void OnViewClosing(object sender, ViewCancelEventArgs e)
        {
            IEditorView editorView = e.View as IEditorView;
            if (editorView == null)
                return;

            try
            {
                IHasOnlineMode onlineModeEditor = editorView.Editor as IHasOnlineMode;
                if (onlineModeEditor == null || onlineModeEditor.OnlineState.OnlineApplication == Guid.Empty)
                    return;

                for (int i = 0; i < _listPreparedValuesItem.Count; i++)
                {
                    PreparedValuesItem item = _listPreparedValuesItem[i];
                    if (item.ApplicationGuid != onlineModeEditor.OnlineState.OnlineApplication || item.ItemCount <= 0)
                        continue;

                    ICompileContext compileContext = SystemInstances.LanguageModelMgr.GetCompileContext(item.ApplicationGuid);
                    if (compileContext == null)
                        break;
                    ISignature signature = compileContext.GetSignature(editorView.Editor.ObjectGuid);
                    if (signature == null)
                        break;

                    foreach (IVarRef varRef in item.PreparedVarReferences)
                    {
                        // The value stays -2 when neither the IVarRef2 nor the qualified name
                        // expression gives an id above -1, and the IVarRef2 id takes precedence.
                        // Example: a prepared variable with IVarRef2.SignatureId 7 in an editor
                        // whose signature Id is 7 triggers the prompt, and answering No sets
                        // e.Cancel.
                        int nSignatureId = -2;
                        if (varRef is IVarRef2 && ((IVarRef2)varRef).SignatureId > -1)
                            nSignatureId = ((IVarRef2)varRef).SignatureId;
                        else if (varRef.WatchExpression is IQualifiedNameExpression && ((IQualifiedNameExpression)varRef.WatchExpression).SignatureId > -1)
                            nSignatureId = ((IQualifiedNameExpression)varRef.WatchExpression).SignatureId;

                        if (nSignatureId == signature.Id)
                        {
                            PromptResult result = SystemInstances.Engine.MessageService.Prompt(Strings.Prompt_CloseEditorButPreparedValues, PromptChoice.YesNo, PromptResult.Yes);
                            if (result == PromptResult.No)
                                e.Cancel = true;
                            // One prompt is enough; a Yes lets the view close.
                            break;
                        }
                    }
                    break;
                }
            }
            catch
            {
            }
        }

        #endregion
        #region init..
        /// <summary>
        /// Hooks the project save, closing and closed events, the device manager's update event
        /// when that system instance exists, and the frame's view-closing event when the frame
        /// implements IFrame4. The flag is set last, so a failure inside leaves it false and the
        /// next public call runs Initialize again.
        /// </summary>
        void Initialize()
        {
            SystemInstances.ObjectMgr.ProjectSaved += new ProjectSavedEventHandler(OnProjectSaved);
            SystemInstances.ObjectMgr.ProjectClosing += new ProjectClosingEventHandler(OnProjectClosing);
            SystemInstances.ObjectMgr.ProjectClosed += new ProjectClosedEventHandler(OnProjectClosed);
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IDeviceManager).FullName))
            {
                IDeviceManager devMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager;
                devMgr.DeviceUpdated += new DeviceEventHandler(OnDeviceUpdated);
            }

            if (SystemInstances.Engine.Frame != null && SystemInstances.Engine.Frame is IFrame4)
                ((IFrame4)SystemInstances.Engine.Frame).ViewClosing += new ViewCancelEventHandler(OnViewClosing);
            _bInitialized = true;
        }
        #endregion
        #region private help methods

        /// <summary>
        /// Called from OnlineApplication to publish a flow-control change, keyed by the application
        /// guid, through the ordinary FlowControlEnabledChanged event.
        /// </summary>
        internal void RaiseFlowControlEnabledChanged(OnlineApplication onlineApplication)
        {
            OnlineEventArgs eventArgs = new OnlineEventArgs(onlineApplication.ApplicationGuid);
            OnFlowControlEnabledChanged(eventArgs);
        }

        /// <summary>
        /// Walks from the application object up through its parents, the object itself included,
        /// and returns true at the first object whose type implements IHiddenObject. Reaching a
        /// root (empty parent guid) or any exception gives false.
        /// </summary>
        private bool IsHiddenApplication(int nProjectHandle, IOnlineApplication app)
        {
            try
            {
                Guid guidObjectProcessed=app.ApplicationGuid;
                do
                {
                    IMetaObjectStub metaObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObjectProcessed);
                    if(typeof(IHiddenObject).IsAssignableFrom(metaObj.ObjectType))
                    {
                        return true;
                    }
                    guidObjectProcessed = metaObj.ParentObjectGuid;
                }while(guidObjectProcessed != Guid.Empty);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Builds the progress label as device name, a dot and the application object name, for
        /// example Device1.Application. It uses &lt;?&gt; for a missing device, and plain &lt;?&gt;
        /// when the lookup fails.
        /// </summary>
        private string GetApplicationName(IOnlineApplication app)
        {
            try
            {
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                IMetaObjectStub stubObj =
                    SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, app.ApplicationGuid);
                if(app.OnlineDevice != null)
                {
                    return GetDeviceName(app.OnlineDevice) + '.' + stubObj.Name;
                }
                else
                {
                    return "<?>." + stubObj.Name;
                }
            }
            catch
            {
            }
            return "<?>";
        }

        /// <summary>
        /// Only the concrete OnlineDevice exposes its device object here; custom or wrapper
        /// devices, and any lookup error, give &lt;?&gt;.
        /// </summary>
        private string GetDeviceName(IOnlineDevice device)
        {
            try
            {
                if (device is OnlineDevice)
                    return((OnlineDevice)device).DeviceObject.MetaObject.Name;
            }
            catch
            {
            }
            return "<?>";
        }
        #endregion

        #region LanguageModel update
        /// <summary>
        /// Keeps one tracking item per application: an existing item is emptied, otherwise a new
        /// one is appended. Errors are swallowed, so they do not propagate out of the login
        /// forwarding.
        /// </summary>
        private void HandleAppLogin(Guid guidApplication)
        {
            try
            {
                bool bFound = false;
                for (int i = 0; i < _listPreparedValuesItem.Count; i++)
                {
                    if (_listPreparedValuesItem[i].ApplicationGuid == guidApplication)
                    {
                        _listPreparedValuesItem[i].ClearVariables();
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    _listPreparedValuesItem.Add(new PreparedValuesItem(guidApplication));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the first item for the application; there is at most one, because HandleAppLogin
        /// never adds a second.
        /// </summary>
        private void HandleAppLogout(Guid guidApplication)
        {
            try
            {
                for (int i = 0; i < _listPreparedValuesItem.Count; i++)
                {
                    if (_listPreparedValuesItem[i].ApplicationGuid == guidApplication)
                    {
                        _listPreparedValuesItem.Remove(_listPreparedValuesItem[i]);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Changes for an application without a tracking item, meaning it has not logged in since
        /// its last logout or the last project close, are ignored. A null PreparedValue removes the
        /// variable; any other value adds it.
        /// </summary>
        private void HandleChangingOfPreparedVariables(IOnlineVarRef onlVarRef, IVarRef varRef)
        {
            for (int i = 0; i < _listPreparedValuesItem.Count; i++)
            {
                if (_listPreparedValuesItem[i].ApplicationGuid == varRef.ApplicationGuid)
                {
                    if (onlVarRef.PreparedValue == null)
                        _listPreparedValuesItem[i].Remove(varRef);
                    else
                        _listPreparedValuesItem[i].Add(varRef);
                    break;
                }
            }
        }

        /// <summary>
        /// Empties the application's item, so OnViewClosing does not prompt for that application
        /// until new prepared values are set.
        /// </summary>
        private void HandleForcingOrWritingOfVariables(Guid guidApplication)
        {
            for (int i = 0; i < _listPreparedValuesItem.Count; i++)
            {
                if (_listPreparedValuesItem[i].ApplicationGuid == guidApplication)
                {
                    _listPreparedValuesItem[i].ClearVariables();
                    break;
                }
            }
        }
        #endregion

        #region public API-functions

     

        public bool CheckActiveApplicationFeatureSupport(OnlineFeatureEnum featureName)
        {
            return OnlineDeviceFeatureSupportProvider.OnlineFeatureSupported(featureName);
        }

        public bool CheckOnlineApplicationFeatureSupport(OnlineFeatureEnum featureName, IOnlineApplication onlineApplication)
        {
            return OnlineDeviceFeatureSupportProvider.OnlineApplicationFeatureSupported(featureName, onlineApplication);
        }

        /// <summary>
        /// Resolves a credentials request. The most recently set temporary context gets the first
        /// chance, once per args object; when ContextQueried is already set, the request is
        /// cancelled with an authentication failure. If the context declines and permits no
        /// fallback sources, the result is false; otherwise the permitted sources are narrowed to
        /// its fallback kinds and the registered callback is asked. True means some party took the
        /// request.
        /// </summary>
        internal bool RaiseProvideCredentials(Object sender, IOnlineManagerProvideCredentialsArgs args)
        {
            ITemporaryLoginCredentialsContext temporaryContext = CurrentTemporaryLoginCredentialsContext as ITemporaryLoginCredentialsContext;
            if (null != temporaryContext)
            {
                if (args.ContextQueried)
                {
                    args.Cancel(new AuthenticationFailedException(Strings.InvalidUserAuthentication));
                    return true;
                }
                bool result = temporaryContext.QueryForCredentials(sender, args);
                args.ContextQueried = true;

                if (result)
                    return true;

                // Example: a context that declines and allows fallback kinds K sets
                // args.PermittedSourceKinds to K and falls through to the callback; with no
                // callback registered, the method returns false.
                CredentialSourceKind permittedSources = temporaryContext.PermittedSourceKindsForFallback;
                if (0 == permittedSources)
                    return false;

                args.PermittedSourceKinds = permittedSources;
            }

            if (null == _provideCredentialsCallback)
                return false;

            _provideCredentialsCallback(sender, args);
            return true;
        }

        private ProvideCredentialsHandler _provideCredentialsCallback;
        /// <summary>
        /// Holds a single callback: throws InvalidOperationException when one is present and
        /// bAllowOverwrite is false. Passing null with overwrite allowed removes it.
        /// </summary>
        public void SetProvideCredentialsHandler(ProvideCredentialsHandler callback, bool bAllowOverwrite)
        {
            if (null != _provideCredentialsCallback && !bAllowOverwrite)
            {
                throw new InvalidOperationException("The provide credentials callback is already registered");
            }
            this._provideCredentialsCallback = callback;
        }

        #endregion

        #region temporary login credentials
        /// <summary>
        /// Stack of temporary contexts; the last one added is current, and the field is null
        /// whenever the stack is empty.
        /// </summary>
        private List<ITemporaryLoginCredentialsContext> _temporaryLoginCredentialsContexts;
        /// <summary>
        /// Returned by SetTemporaryLoginCredentialsContext. Disposing it removes its context from
        /// the stack wherever that context sits, not only from the top, and sets the list to null
        /// once it is empty.
        /// </summary>
        private sealed class TemporaryLoginCredentialsContextCleaner: IDisposable
        {
            private readonly OnlineManager _onlineManager;
            private readonly ITemporaryLoginCredentialsContext _context;
            public TemporaryLoginCredentialsContextCleaner(OnlineManager onlineManager, ITemporaryLoginCredentialsContext context)
            {
                Debug.Assert(null != context);
                Debug.Assert(null != onlineManager);
                _onlineManager = onlineManager;
                _context = context;
            }
            public void Dispose()
            {
                Dispose(true);
            }
            /// <summary>
            /// Dispose(true) also suppresses finalization, so the finalizer path runs only for
            /// cleaners that were never disposed. A second Dispose finds the context gone and
            /// removes nothing.
            /// </summary>
            private void Dispose(bool bDisposing)
            {
                if (_onlineManager._temporaryLoginCredentialsContexts != null)
                {
                    _onlineManager._temporaryLoginCredentialsContexts.Remove(_context);
                    if (0 == _onlineManager._temporaryLoginCredentialsContexts.Count)
                        _onlineManager._temporaryLoginCredentialsContexts = null;
                }
                if (bDisposing)
                    GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The finalizer does not touch the list itself; it hands the cleanup to the primary
            /// thread through InvokeInPrimaryThread.
            /// </summary>
            ~TemporaryLoginCredentialsContextCleaner()
            {
                SystemInstances.Engine.InvokeInPrimaryThread(new Action(DisposeFromFinalizerThread), null, true);
            }

            /// <summary>
            /// Removes the context, then warns with the context's type and assembly names. The
            /// warning goes through IMessageService3 when available, so it carries the context and
            /// manager, or else is sent as a plain warning.
            /// </summary>
            private void DisposeFromFinalizerThread()
            {
                Dispose(false);
                string sMessage = String.Format("ITemporaryLoginCredentialsContext of type '{0}' from plugin '{1}' was not properly disposed!", _context.GetType().FullName, _context.GetType().Assembly.FullName);

                IMessageService3 messageService = SystemInstances.Engine.MessageService as IMessageService3;
                if (null != messageService)
                {
                    messageService.Warning(sMessage, "ITemporaryLoginCredentialsContextNotProperlyDisposed", _context, _onlineManager);
                }
                else
                {
                    SystemInstances.Engine.MessageService.Warning(sMessage);
                }
            }
        }

        /// <summary>
        /// Pushes a context and returns the cleaner that removes it; a null context throws
        /// ArgumentNullException. If the returned object is never disposed, its finalizer removes
        /// the context and issues a warning.
        /// </summary>
        public IDisposable SetTemporaryLoginCredentialsContext(ITemporaryLoginCredentialsContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (_temporaryLoginCredentialsContexts == null)
                _temporaryLoginCredentialsContexts = new List<ITemporaryLoginCredentialsContext>();
            _temporaryLoginCredentialsContexts.Add(context);
            return new TemporaryLoginCredentialsContextCleaner(this, context);
        }

        /// <summary>
        /// Top of the stack, or null when no context is set.
        /// </summary>
        internal ITemporaryLoginCredentialsContext CurrentTemporaryLoginCredentialsContext
        {
            get
            {
                if (null == _temporaryLoginCredentialsContexts || 0 == _temporaryLoginCredentialsContexts.Count)
                    return null;
                return _temporaryLoginCredentialsContexts[_temporaryLoginCredentialsContexts.Count - 1];
            }
        }
        #endregion

        public event EventHandler<OnlineEventArgs> FlowControlEnabledChanged;

        /// <summary>
        /// Copies the event into a local before the null check, so the invocation uses the same
        /// delegate that was checked.
        /// </summary>
        protected void OnFlowControlEnabledChanged(OnlineEventArgs e)
        {
            var handler = FlowControlEnabledChanged;
            if (handler != null) handler(this, e);
        }

        #region IOnlineManager9 Members

        /// <summary>
        /// Starts with a default RuntimeNotificationHandler; SetRuntimeNotificationHandler replaces
        /// it and rejects null, so SendUserNotification always has a handler to call.
        /// </summary>
        IRuntimeNotificationHandler _runtimeNotificationHandler = new RuntimeNotificationHandler();

        public IRuntimeNotificationHandler RuntimeNotificationHandler
        {
            get { return _runtimeNotificationHandler; }
        }

        public void SetRuntimeNotificationHandler(IRuntimeNotificationHandler handler)
        {
            if (handler == null) { throw new ArgumentNullException("RuntimeNotificationHandler"); }
            _runtimeNotificationHandler = handler;

        }

        /// <summary>
        /// Translates a runtime logger text for the device. A translator factory is created, and
        /// for devices implementing IOnlineDevice10 the translator comes from the device object in
        /// the primary project. Any failure while obtaining it, or a device without that interface,
        /// returns sText unchanged. Translators implementing ILoggerTextTranslator2 get an explicit
        /// culture string. The translator is disposed after one use, and exceptions from the
        /// translation call itself are not caught.
        /// </summary>
        private String GetLoggerText(IOnlineDevice onlDevice, 
            String sComponentName, Int32 iInfoID, String sText)
        {
            ILoggerTextTranslator translator = null;

            try
            {
                ILoggerTextTranslatorFactory loggerTranslatorFactory = (ILoggerTextTranslatorFactory)ComponentManager.Singleton.CreateInstance(GUID_LOGGER);

                IOnlineDevice10 onlDevice10 = onlDevice as IOnlineDevice10;
                if (onlDevice10 != null)
                {
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, onlDevice10.DeviceObjectGuid);
                    if (mo != null)
                    {
                        IDeviceObject3 dev3 = mo.Object as IDeviceObject3;
                        translator = loggerTranslatorFactory.CreateLoggerTextTranslator(dev3);
                    }
                }
            }
            catch { }

            if (translator != null)
            {
                String retVal = String.Empty;
                if (translator is ILoggerTextTranslator2)
                {
                    retVal = (translator as ILoggerTextTranslator2).GetTranslatedLoggerText(sComponentName, (UInt32)iInfoID, sText, "en-en");
                }
                else
                {
                    retVal = translator.GetTranslatedLoggerText(sComponentName, (UInt32)iInfoID, sText);
                }

                translator.Dispose();
                translator = null;
                return retVal;
            }

            return sText;
        }

        /// <summary>
        /// Wraps the translated text in the RuntimeNotification format and picks one handler method
        /// from the class bits, tested in the order 0x1, 0x2, 0x4, 0x8; the first set bit wins.
        /// Example: iClassID 6 has 0x2 and 0x4 set and goes to Warning; iClassID 16 has none of the
        /// four, so nothing is sent, though GetLoggerText has still run.
        /// </summary>
        public void SendUserNotification(IOnlineDevice onlDevice, String sCmpName, UInt32 uiCmpId, int iClassID, int iErrorID, int iInfoID, String sText)
        {
            LStringBuilder sb = new LStringBuilder();

            String sLoggerText = GetLoggerText(onlDevice, sCmpName, iInfoID, sText);
            sb.AppendFormat(Strings.RuntimeNotification, sLoggerText);

            if ((iClassID & 0x00000001) != 0)
            {
                _runtimeNotificationHandler.Information(sb.ToString(), sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sText);
            }
            else if ((iClassID & 0x00000002) != 0)
            {
                _runtimeNotificationHandler.Warning(sb.ToString(), sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sText);
            }
            else if ((iClassID & 0x00000004) != 0)
            {
                _runtimeNotificationHandler.Error(sb.ToString(), sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sText);
            }
            else if ((iClassID & 0x00000008) != 0)
            {
                _runtimeNotificationHandler.Exception(sb.ToString(), sCmpName, uiCmpId, iClassID, iErrorID, iInfoID, sText);
            }
        }

        #endregion
      
    }
}
