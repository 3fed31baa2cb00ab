// Part of the stand-in for the platform: the online manager (SystemInstances.OnlineMgr): the
// applications and devices that the program is logged in to, and its login/state events.
using System;
using System.IO;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum ApplicationState
    {
        None,
        Unknown,
        Empty,
        NotExecutable,
        Stop,
        Run,
        Load,
        MulticoreRun,
        MulticoreStop,
        Running = Run,
        /// <summary>The device has no such application.</summary>
        NotExisting = MulticoreStop + 1,
        /// <summary>Not read from the device yet: not known.</summary>
        Undefined = Unknown,
        /// <summary>The names that scripts (part 142) use: stopped, running; stopped while debugging, halted at a breakpoint.</summary>
        Run_Stopped = Stop,
        Run_Running = Run,
        Debug_Stopped = NotExisting + 1,
        Breakpoint,
        /// <summary>The names that part 061 (breakpoints) uses: halted at a breakpoint; stopped.</summary>
        Halted = Breakpoint,
        halt_on_bp = Breakpoint,
        StoppedByBreakpoint = Breakpoint,
        Stopped = Stop,
        /// <summary>The EtherCAT editors' (part 157) names: no state; logged in (a state no application of the stand-in reports), not logged in (None).</summary>
        none = None,
        Login = Breakpoint + 1,
        NotLoggedIn = None
    }

    /// <summary>An object of a project that runs as an application on a device.</summary>
    public interface IOnlineApplicationObject
    {
        /// <summary>The GUID of the application on the device (mostly the object's own).</summary>
        Guid ApplicationGuid { get; }

        /// <summary>The application that this one is a child of, Guid.Empty for none.</summary>
        Guid ParentApplicationGuid { get; }

        /// <summary>The device object that runs the application, Guid.Empty for none.</summary>
        Guid DeviceGuid { get; }

        string Name { get; }
    }

    public interface IOnlineApplicationObject2 : IOnlineApplicationObject
    {
        /// <summary>The name of the application on the device.</summary>
        string ApplicationName { get; }
    }
    public interface IOnlineApplicationObject3 : IOnlineApplicationObject2 { }
    public interface IOnlineApplicationObject4 : IOnlineApplicationObject3 { }

    public interface IOnlineApplicationObject5 : IOnlineApplicationObject4
    {
        /// <summary>When a boot application is created on the device.</summary>
        IBootApplicationSettings BootApplicationSettings { get; }

        /// <summary>Whether the device can create the boot application on a download.</summary>
        bool TargetSupportsBootApplicationOnDownload { get; }
    }

    public interface IOnlineApplicationObject6 : IOnlineApplicationObject5
    {
        /// <summary>Whether the download is encrypted (with the firm and product code).</summary>
        bool EncryptedDownload { get; }

        uint FirmCode { get; }

        uint ProductCode { get; }
    }

    public interface IOnlineApplicationObject7 : IOnlineApplicationObject6
    {
        bool TargetSupportsBootApplicationOnOnlineChange { get; }
    }

    /// <summary>An application that runs as child of another application.</summary>
    public interface IChildOnlineApplicationObject
    {
        /// <summary>Whether the application stays on the device when its parent is changed online.</summary>
        bool KeepApplicationOnParentOnlineChange { get; }
    }

    /// <summary>When the boot application of an application is created.</summary>
    public interface IBootApplicationSettings
    {
        bool CreateBootApplicationOnDownload { get; set; }

        bool CreateBootApplicationOnOnlineChange { get; set; }

        bool RemindBootApplicationOnProjectClose { get; set; }
    }

    public interface IOnlineApplication
    {
        bool IsLoggedIn { get; }

        /// <summary>Writes the prepared values of the variables into the application.</summary>
        void WriteVariables(IOnlineVarRef[] varRefs);

        ApplicationState ApplicationState { get; }

        /// <summary>The application object's guid.</summary>
        Guid ApplicationGuid { get; }

        /// <summary>The device that the application is logged in on, null where it is not.</summary>
        IOnlineDevice OnlineDevice { get; }

        /// <summary>The ids of the code and the data on the device.</summary>
        Guid CodeId { get; }

        Guid DataId { get; }

        void Logout();

        /// <summary>Logs in to the application on its device; false where the device refused (e.g. has no such application).</summary>
        bool Login(bool bTest);

        /// <summary>Generates the code and downloads it to the device (as an online change where asked).</summary>
        void Download(bool bOnlineChange);

        void AddMonitoringExpression(IMonitoringExpression monexp);

        /// <summary>The variable references that have a prepared value.</summary>
        IOnlineVarRef[] PreparedVarRefs { get; }

        /// <summary>Forces the prepared values of the variables in the application.</summary>
        void ForceVariables(IOnlineVarRef[] ovrs);

        void RemoveMonitoringExpression(IMonitoringExpression monexp);

        event BeforeApplicationLoginEventHandler BeforeApplicationLogin;

        event AfterApplicationLoginEventHandler AfterApplicationLogin;

        event BeforeApplicationLogoutEventHandler BeforeApplicationLogout;

        event AfterApplicationLogoutEventHandler AfterApplicationLogout;

        event ApplicationStateChangedEventHandler ApplicationStateChanged;

        event OperatingStateChangedEventHandler OperatingStateChanged;

        event CurrentPositionChangedEventHandler CurrentPositionChanged;

        /// <summary>Where the application halts (code area and offset), null where it doesn't.</summary>
        IDataLocation CurrentPosition { get; }

        /// <summary>The call stack of the halted task, empty where it doesn't halt.</summary>
        ICallStackEntry[] CallStack { get; }

        /// <summary>The instance that the application halts in, null where the device named none.</summary>
        string CurrentInstancePath { get; }

        int CurrentHitCount { get; }

        OperatingState OperatingState { get; }

        void Start();

        void SetPermanentBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount);

        void ClearPermanentBreakpoint(ICompiledPOU cpou, IBreakpoint breakpoint);

        /// <summary>A breakpoint that is cleared when it is reached (stepping, run to cursor).</summary>
        void SetTemporaryBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks);

        void SetNextStatement(IBreakpoint breakpoint, ICompiledPOU compiledPOU);
    }

    public interface IOnlineApplication2 : IOnlineApplication
    {
        event BeforeApplicationDownloadEventHandler BeforeApplicationDownload;

        event DuringApplicationDownloadEventHandler DuringApplicationDownload;

        event AfterApplicationDownloadEventHandler AfterApplicationDownload;
    }

    public interface IOnlineApplication3 : IOnlineApplication2
    {
        /// <summary>Has the device make the downloaded application its boot application.</summary>
        void CreateBootProject();
    }
    public interface IOnlineApplication4 : IOnlineApplication3 { }
    public interface IOnlineApplication5 : IOnlineApplication4
    {
        void Start();

        void Stop();

        void SingleCycle();

        void Reset(ResetOption option);

        OperatingState OperatingState { get; }

        IOnlineVarRef[] GetForcedVarRefs();

        /// <summary>Releases all forced values; false where some stay forced.</summary>
        bool ReleaseForceValues();
    }

    public interface IOnlineApplication6 : IOnlineApplication5
    {
        event OnForcingVariablesEventHandler OnForcingVariables;

        event OnWritingVariablesEventHandler OnWritingVariables;
    }
    public interface IOnlineApplication7 : IOnlineApplication6 { }

    public interface IOnlineApplication8 : IOnlineApplication7
    {
        /// <summary>Whether the device's boot application and archive are those of the project.</summary>
        void CheckFileConsistency(out bool bBootProjectUpToDate, out bool bArchiveUpToDate);
    }

    public interface IOnlineApplication9 : IOnlineApplication8
    {
        event AfterApplicationResetEventHandler AfterApplicationReset;

        event BeforeOfflineBootApplicationEventHandler BeforeOfflineBootapplication;

        event AfterOfflineBootApplicationEventHandler AfterOfflineBootapplication;
    }
    public interface IOnlineApplication10 : IOnlineApplication9 {
        IOnlineApplicationInfo ReadApplicationInfo();
    }
    public interface IOnlineApplication11 : IOnlineApplication10
    {
        /// <summary>Writes the services that create the application as a boot application, for a hex file.</summary>
        void StreamDownloadCommandForHexFile(System.IO.BinaryWriter writer);
    }
    public interface IOnlineApplication12 : IOnlineApplication11
    {
        /// <summary>Flow control: the values show where the code was reached.</summary>
        bool FlowControlEnabled { get; set; }
    }
    public interface IOnlineApplication13 : IOnlineApplication12
    {
        event AfterApplicationDownload2EventHandler AfterApplicationDownload2;

        /// <summary>Flow values: monitored where the code was reached.</summary>
        void AddFlowExpression(IMonitoringExpression monexp);

        void RemoveFlowExpression(IMonitoringExpression monexp);

        void SuspendFlowExpression(IMonitoringExpression monexp);

        void ResumeFlowExpression(IMonitoringExpression monexp);
    }
    public interface IOnlineApplication14 : IOnlineApplication13 {
        IApplicationContent ReadApplicationContent();
    }
    public interface IOnlineApplication15 : IOnlineApplication14
    {
        /// <summary>Creates the (empty) application on the device, below the parent application where one is named.</summary>
        void CreateAppOnDevice(string stParentApplication);

        event BeforeApplicationResetEventHandler BeforeApplicationReset;
    }
    public interface IOnlineApplication16 : IOnlineApplication15 { }
    public interface IOnlineApplication17 : IOnlineApplication16
    {
        void SetConditionalBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, string stCondition);
    }

    public interface IOnlineDevice
    {
        bool IsConnected { get; }

        /// <summary>The session of the login on the device, 0 where there is none.</summary>
        int SessionId { get; }

        event BeforeDeviceLoginEventHandler BeforeDeviceLogin;

        event AfterDeviceLoginEventHandler AfterDeviceLogin;

        event BeforeDeviceLogoutEventHandler BeforeDeviceLogout;

        event AfterDeviceLogoutEventHandler AfterDeviceLogout;

        void Connect();

        void Disconnect();

        /// <summary>A new request of the command of the command group.</summary>
        ITaggedServiceWriter CreateService(long lCommandGroup, int nCommand);

        /// <summary>Sends the request and waits for the reply.</summary>
        IServiceReader ExecuteService(IServiceWriter service);

        IAsyncResult BeginExecuteService(IServiceWriter service, AsyncCallback callback, object state);

        IServiceReader EndExecuteService(IAsyncResult result);

        void DeleteApplication(string stApplication);
    }

    public interface IOnlineDevice2 : IOnlineDevice
    {
        /// <summary>How far a service sent with BeginExecuteService is.</summary>
        void GetServiceStatus(IAsyncResult asyncres, out int nStatus, out byte byScalingFactor, out int nItemsComplete, out int nTotalItems);

        /// <summary>A download of the file to the device under the target file name.</summary>
        IFileDownload CreateFileDownload(System.IO.Stream file, string stTargetFileName);

        /// <summary>Writes the prepared values of the variables (part 069 calls it on IOnlineDevice2).</summary>
        void WriteVariables(IOnlineVarRef[] varRefs);

        /// <summary>The variable references of the device that have a prepared value.</summary>
        IOnlineVarRef[] PreparedVarRefs { get; }
    }

    public interface IOnlineDevice3 : IOnlineDevice2
    {
        /// <summary>Connects for the user (any object), who shares the connection with others.</summary>
        void SharedConnect(object user);

        /// <summary>Ends the user's share; the last user's disconnect closes the connection.</summary>
        void SharedDisconnect(object user);

        void WriteVariables(IOnlineVarRef[] varRefs);

        IDirectoryFunctionService CreateDirFunctionService();

        IFileUpload CreateFileUpload(Stream file, string stRuntimetFileName);

        ILoggerServiceHandler CreateLoggerServiceHandler();

        string[] ReadApplicationList(int nStartIndex, int nMaxCount);


        /// <summary>The names of all applications on the device.</summary>

        string[] ReadApplicationList();
    }

    public interface IOnlineDevice4 : IOnlineDevice3 {
        IDeviceAddress GetDeviceAddressInUse();
    }
    public interface IOnlineDevice5 : IOnlineDevice4
    {
        void AddMonitoringExpression(IMonitoringExpression monexp);

        /// <summary>Whether the target reported the property at login.</summary>
        bool HasProperty(TargetProperties tarp);

        /// <summary>The user management of the device (read from it by Upload, written by Download).</summary>
        IDeviceUserManagement CreateUserManagement();

        IFileUpload CreateFileUpload(Stream file, string stRuntimetFileName);

        IDeviceRightsManagement CreateRightsManagement();

        IDeviceAddress GetDeviceAddressInUse();
    }
    public interface IOnlineDevice6 : IOnlineDevice5 {
        string LoggedOnUsername { get; }
    }
    public interface IOnlineDevice7 : IOnlineDevice6
    {
        /// <summary>Resets the device to its state as delivered.</summary>
        void ResetOrigin();

        /// <summary>The user that the device logged in, null where none.</summary>
        string LoggedOnUsername { get; }
    }
    public interface IOnlineDevice8 : IOnlineDevice7 { }
    public interface IOnlineDevice9 : IOnlineDevice8 {
        IPLCShellServiceHandler CreatePLCShellServiceHandler();
    }
    public interface IOnlineDevice10 : IOnlineDevice9
    {
        Guid DeviceObjectGuid { get; }
    }
    public interface IOnlineDevice11 : IOnlineDevice10
    {
        /// <summary>Disconnects whoever still shares the connection.</summary>
        void ForceDisconnect();

        IDeviceIdentification GetTargetIdent(out string stDeviceName, out string stVendorName, out string stNodeName);
    }
    public interface IOnlineDevice12 : IOnlineDevice11 { }
    public interface IOnlineDevice13 : IOnlineDevice12 { }
    public interface IOnlineDevice14 : IOnlineDevice13 { }
    public interface IOnlineDevice15 : IOnlineDevice14
    {
        bool AreStatusAndMonitoringUpdatesSuspended { get; }

        /// <summary>The interval of monitoring, in ticks.</summary>
        long MonitoringIntervalTicks { get; }

        /// <summary>The device's trace manager, reading into the objects that the factory makes.</summary>
        IDeviceTraceManager CreateTraceManager(ITraceObjectFactory traceObjectFactory);

        /// <summary>A monitoring service that reads the address; empty, with the reason, where none can be made.</summary>
        byte[] CreateReadMonitoringService2(IAddressInfo ai, int id, out string stErrorMsg);

        /// <summary>The monitoring_2 byte code that reads the address; empty, with the reason, where none can be made.</summary>
        System.Collections.Generic.IList<byte> CreateMonitoring2ReadByteCode2(IAddressInfo ai, out uint uiByteSize, out string stErrorMsg);
    }
    public interface IOnlineDevice16 : IOnlineDevice15 {
        IDeviceIdentification GetTargetIdent(out string stDeviceName, out string stVendorName, out string stNodeName);
    }

    public class OnlineEventArgs : EventArgs
    {
        public OnlineEventArgs(Guid guidObject)
        {
            GuidObject = guidObject;
        }

        /// <summary>The application or device object concerned.</summary>
        public Guid GuidObject { get; private set; }
    }

    public delegate void AfterApplicationLoginEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterApplicationLogoutEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterDeviceLoginEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterDeviceLogoutEventHandler(object sender, OnlineEventArgs e);

    public delegate void ApplicationStateChangedEventHandler(object sender, OnlineEventArgs e);

    public delegate void AfterApplicationDownloadEventHandler(object sender, OnlineEventArgs e);

    /// <summary>The arguments of an event before a change that a handler can stop by setting an exception.</summary>
    public class OnlineCancelEventArgs : EventArgs
    {
        public OnlineCancelEventArgs(Guid objectGuid)
        {
            ObjectGuid = objectGuid;
        }

        public Guid ObjectGuid { get; private set; }

        /// <summary>Why the change is cancelled; null lets it go on.</summary>
        public Exception Exception { get; set; }
    }

    /// <summary>The arguments of the event before a download, which a handler can stop.</summary>
    public class OnlineCancelDownloadEventArgs : OnlineCancelEventArgs
    {
        public OnlineCancelDownloadEventArgs(Guid objectGuid, KindOfDownloadCommand kindOf) : base(objectGuid)
        {
            KindOf = kindOf;
        }

        public KindOfDownloadCommand KindOf { get; private set; }
    }

    public class OnlineDownloadEventArgs : OnlineEventArgs
    {
        public OnlineDownloadEventArgs(Guid guidObject) : base(guidObject)
        {
        }

        public OnlineDownloadEventArgs(Guid guidObject, KindOfDownloadCommand kindOf) : base(guidObject)
        {
            KindOf = kindOf;
        }

        /// <summary>The kind of the download command concerned.</summary>
        public KindOfDownloadCommand KindOf { get; private set; }
    }

    public class OnlineDownloadEventArgs2 : OnlineDownloadEventArgs
    {
        public OnlineDownloadEventArgs2(Guid guidObject, Exception downloadException) : base(guidObject)
        {
            DownloadException = downloadException;
        }

        public OnlineDownloadEventArgs2(Guid guidObject, KindOfDownloadCommand kindOf, Exception downloadException) : base(guidObject, kindOf)
        {
            DownloadException = downloadException;
        }

        /// <summary>Why the download failed, null after a successful one.</summary>
        public Exception DownloadException { get; private set; }
    }

    public interface IOnlineManager
    {
        /// <summary>The online application of an application object, or null.</summary>
        IOnlineApplication GetApplication(Guid guidApplication);

        /// <summary>The online device of a device object, or null.</summary>
        IOnlineDevice GetOnlineDevice(Guid guidDevice);

        /// <summary>The online device of a device object, made for it where there is none yet; null where it can't be reached.</summary>
        IOnlineDevice CreateOnlineDevice(Guid guidDevice);

        /// <summary>The gateway of the guid, or null.</summary>
        IGateway GetGateway(Guid guidGateway);

        /// <summary>The gateway of the name, or null.</summary>
        IGateway GetGateway(string stName);

        /// <summary>The drivers of all gateway clients.</summary>
        IGatewayDriver[] GetGatewayDrivers();

        void RemoveGateway(Guid guidGateway);

        void RemoveGateway(string stName);

        /// <summary>An online device for the device at the address behind the gateway of that name.</summary>
        IOnlineDevice CreateOnlineDevice(string stGatewayName, IDeviceAddress addrDevice);

        /// <summary>The description of a device (its node name) at the address.</summary>
        ITargetDescription CreateTargetDescription(IDeviceAddress address, IDeviceAddress parent, string stName);

        /// <summary>The editor factory of the configuration of the driver's gateways, or null.</summary>
        IGatewayConfigEditorFactory GetGatewayConfigEditorFactory(Guid driverGuid);

        /// <summary>The driver of the guid among the gateway clients' drivers, or null.</summary>
        IGatewayDriver GetGatewayDriver(Guid driverGuid);

        /// <summary>The gateways that the online manager keeps (in its options).</summary>
        IGateway[] GetGateways();

        /// <summary>Adds a gateway of the driver with its parameters (and keeps it in the options).</summary>
        IGateway AddGateway(string stName, Guid guidDriver, IGatewayParams paramsDriver);

        /// <summary>New, empty driver parameters.</summary>
        IGatewayParams CreateGatewayParams();

        /// <summary>The description of a device that a gateway found.</summary>
        ITargetDescription CreateTargetDescription(IDeviceAddress addrDevice, IDeviceAddress addrParent, string stNodeName, string stTargetName);

        /// <summary>A watch of the variable.</summary>
        IOnlineVarRef CreateWatch(IVarRef varRef);

        IMonitoringExpression[] GetMonitoringExpressions(IOnlineVarRef[] variables);

        event AfterApplicationLoginEventHandler AfterApplicationLogin;

        event AfterApplicationLogoutEventHandler AfterApplicationLogout;

        event AfterDeviceLoginEventHandler AfterDeviceLogin;

        event AfterDeviceLogoutEventHandler AfterDeviceLogout;

        event ApplicationStateChangedEventHandler ApplicationStateChanged;

        event OperatingStateChangedEventHandler OperatingStateChanged;

        event CurrentPositionChangedEventHandler CurrentPositionChanged;
    }

    public interface IOnlineManager2 : IOnlineManager
    {
        event DuringApplicationDownloadEventHandler DuringApplicationDownload;

        event AfterApplicationDownloadEventHandler AfterApplicationDownload;

        event BeforeApplicationDownloadEventHandler BeforeApplicationDownload;
    }

    public interface IOnlineManager3 : IOnlineManager2
    {
        /// <summary>The description of a device that a gateway found, with its target identity and names.</summary>
        ITargetDescription2 CreateTargetDescription2(IDeviceAddress addrDevice, IDeviceAddress addrParent, uint uiTargetType, uint uiTargetId,
            uint uiTargetVersion, string stNodeName, string stDeviceName, string stVendorName);

        /// <summary>The applications that are logged in (without the hidden ones where bIgnoreHidden).</summary>
        IOnlineApplication[] GetLoggedInApplications(bool bIgnoreHidden);

        /// <summary>A watch of a parameter's value on the device (the module by its type and instance, the parameter by
        /// its id, the value from the bit offset, of the IEC type).</summary>
        IOnlineVarRef2 CreateParameterWatch(Guid guidDevice, int nModuleType, int nInstance, long lParameterId, int nBitOffset, string stType, bool bClientControlled);
    }
    public interface IOnlineManager4 : IOnlineManager3 { }
    public interface IOnlineManager5 : IOnlineManager4
    {
        event BeforeApplicationLogoutEventHandler BeforeApplicationLogout;

        event OnChangingPreparedValuesEventHandler OnChangingPreparedValues;

        event OnWritingVariablesEventHandler OnWritingVariables;

        event OnForcingVariablesEventHandler OnForcingVariables;
    }
    public interface IOnlineManager6 : IOnlineManager5
    {
        /// <summary>Whether the device of the active application supports the feature.</summary>
        bool CheckActiveApplicationFeatureSupport(OnlineFeatureEnum featureName);

        bool CheckOnlineApplicationFeatureSupport(OnlineFeatureEnum featureName, IOnlineApplication onlineApplication);
    }
    public interface IOnlineManager7 : IOnlineManager6 { }
    public interface IOnlineManager8 : IOnlineManager7
    {
        /// <summary>Shows a notification that the runtime sent the user.</summary>
        void SendUserNotification(IOnlineDevice onlDevice, string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sText);

        event AfterApplicationDownload2EventHandler AfterApplicationDownload2;
    }
    public interface IOnlineManager9 : IOnlineManager8
    {
        event AfterOfflineBootApplicationEventHandler AfterOfflineBootApplication;
    }
    public interface IOnlineManager10 : IOnlineManager9
    {
        /// <summary>Logins ask the context for credentials first, until the returned object is disposed.</summary>
        IDisposable SetTemporaryLoginCredentialsContext(ITemporaryLoginCredentialsContext context);
    }
}
