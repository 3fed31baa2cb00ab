using System;
using System.Collections.Generic;
using System.Collections;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using System.Xml;
using System.IO;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    [SystemInterface("PELTELOR.ElreVia.DeviceEditorCANbus.ICANNotification")]
    [TypeGuid("{294FCCBE-2B09-4941-9F55-C875A6340B9A}")]
    public partial class CANNotification : ICANNotification, ILanguageModelProvider
    {
        #region Versions

        /// <summary>
        /// Compiler version threshold used by GetLanguageModel: from this version on the messages
        /// are emitted as an implicit PROGRAM POU, below it as a global interface.
        /// </summary>
        private static Version s_ver3205 = new Version("3.2.0.5");
        private static Version s_ver3520 = new Version("3.5.2.0");


        /// <summary>
        /// Kinds of pending work recorded per object in _dictObjects. EndActions acts only on
        /// RemoteDeviceChange and ModuleChange; CanbusChange and ManagerChange are recorded by
        /// SetEndCompound but fall through the default branch there.
        /// </summary>
        internal enum EndCompoundType
        {
            CanbusChange = 0,
            ManagerChange = 1,
            RemoteDeviceChange = 2,
            ModuleChange = 3
        }

        #endregion Versions

        /// <summary>
        /// The most recently created instance of this component.
        /// </summary>
        public static CANNotification Instance;

        #region Private variables
        /// <summary>
        /// Set once by Init so that the constructor path and the SystemInstanceCreated path cannot
        /// register the event handlers twice.
        /// </summary>
        private bool _bInitialized;                     //Component is initialized?
        /// <summary>
        /// -1 means no project; EndActions leaves the queue untouched while it holds -1. Written by
        /// SetEndCompound, OnCompile and UpdateLanguageModel, and reset to -1 when EndActions
        /// finishes a run started with _bUndoActive set.
        /// </summary>
        private int _iProjectHandle = -1;               //Handle of current project
        private Guid _ObjectGuid = Guid.Empty;
        IDeviceManager deviceManager = null;            //Device Manager
        /// <summary>
        /// Static, so every instance shares one buffer; each Init replaces it with a new buffer of
        /// the devices accepted by IsMaster. OnCompile and OnTaskConfigChanged read its
        /// DeviceGuids.
        /// </summary>
        static IDeviceManagerBuffer canMasterBuffer = null;    //Can open master
        private string _stCanErrors = String.Empty;     //String with CAN errors
        /// <summary>
        /// Written by UpdateLanguageModel and emitted as the application-id attribute of the
        /// generated model.
        /// </summary>
        Guid _applicationGuid = Guid.Empty;             //Guid of current application (To UpdateLanguageModell)
        /// <summary>
        /// Fixed id used both as the POU or interface id in GetLanguageModel and to remove the
        /// previous model in UpdateLanguageModel, so each update replaces the model rather than
        /// adding another.
        /// </summary>
        private Guid _CanErrorGuid = new Guid("{5D5310B8-0EC8-4990-90AE-6F893F655342}"); //Guid of the current "CANopeMatserErrors"-Object
        /// <summary>
        /// Compared in OnDeviceUpdated with the functions the updated device supports; a flag that
        /// is true here and false afterwards causes the matching host parameter to be removed.
        /// </summary>
        SupportedFunctions _SupportedFunctionsBeforeUpdate;
        /// <summary>
        /// Old SDO entries that OnDeviceUpdated appends to the regenerated list when no entry there
        /// has the same index and subindex.
        /// </summary>
        List<SDO> _lOldSDOList = null;
        /// <summary>
        /// True while EndActions runs or while a run is deferred to the undo manager; it keeps the
        /// three undo handlers from being subscribed twice and blocks a nested immediate
        /// EndActions.
        /// </summary>
        bool _bUndoActive;
        /// <summary>
        /// Undo manager of the project last passed to SetEndCompound; EndActions detaches its
        /// handlers from it.
        /// </summary>
        IUndoManager2 _undoMgr;
        /// <summary>
        /// Pending change types for each changed object
        /// </summary>
        Dictionary<Guid, List<EndCompoundType>> _dictObjects = new Dictionary<Guid, List<EndCompoundType>>();

        /// <summary>
        /// Set while this class modifies objects itself, so OnObjectModified ignores the resulting
        /// events instead of queueing the same objects again.
        /// </summary>
        bool _bChangeActive;
        #endregion Private variables

        /// <summary>
        /// Konstruktor (wird von der ElreVia Strukturverwaltung aufgerufen).
        /// </summary>
        public CANNotification()
            : base()
        {
            // All five system instances must exist before Init can subscribe to them; otherwise
            // initialisation waits for SystemInstanceCreated and retries there.
            if (CheckForEngine() && CheckForObjectManager() && CheckForLanguageModelManager() && CheckForDeviceManager() && CheckForDeviceRepository())
            {
                Init();
            }
            else
            {
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
            }
            // Assigned on both paths, even when Init has not run yet.
            Instance = this;
        }

        /// <summary>
        /// Called when the system instance was created.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            // Every creation of a system instance retries the same five checks; the handler stays
            // subscribed until all of them succeed.
            if (CheckForEngine() && CheckForObjectManager() && CheckForLanguageModelManager() && CheckForDeviceManager() && CheckForDeviceRepository())
            {
                Init();
                // Removing a new delegate for the same target and method detaches the original
                // subscription, so Init is reached through this path only once.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
            }
        }

        /// <summary>
        /// Each Check method asks the instance factory whether a system instance is registered
        /// under the full type name of the interface.
        /// </summary>
        bool CheckForEngine()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName);
        }
        bool CheckForObjectManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName);
        }
        bool CheckForLanguageModelManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILanguageModelManager).FullName);
        }
        bool CheckForDeviceManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IDeviceManager).FullName);
        }
        bool CheckForDeviceRepository()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IDeviceRepository).FullName);
        }
        

        /// <summary>
        /// Shared buffer of CANopen manager devices, created in Init; null until some instance has
        /// initialised.
        /// </summary>
        internal static IDeviceManagerBuffer MasterBuffer
        {
            get { return canMasterBuffer; }
        }

        /// <summary>
        /// Device manager fetched in Init; null before that.
        /// </summary>
        internal IDeviceManager DeviceManager
        {
            get { return deviceManager; }
        }

        #region Init

        /// <summary>
        /// Subscribes to object, language-model, device and repository events and creates the
        /// master buffer; requires the system instances checked in the constructor.
        /// </summary>
        void Init()
        {
            if (_bInitialized)
            {
                return;
            }
            // Set before subscribing so that any second call returns at the guard above without
            // adding duplicate handlers.
            _bInitialized = true;

            // register event handlers
            SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);
            SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(ObjectMgr_ObjectRemoved);
            SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(ObjectMgr_ObjectAdded);
            SystemInstances.ObjectMgr.ObjectAdding += new ObjectAddingEventHandler(ObjectMgr_ObjectAdding);
            SystemInstances.LanguageModelMgr.BeforeCompile += new CompileEventHandler(OnCompile);
            // TaskConfigChanged and ProjectLoadFinished exist only on the newer manager
            // interfaces, so they are subscribed only when the running managers implement them.
            if (SystemInstances.LanguageModelMgr is ILanguageModelManager6)
                (SystemInstances.LanguageModelMgr as ILanguageModelManager6).TaskConfigChanged += new CompileEventHandler(OnTaskConfigChanged);
            if (SystemInstances.ObjectMgr is IObjectManager6)
                (SystemInstances.ObjectMgr as IObjectManager6).ProjectLoadFinished += new ProjectLoadFinishedEventHandler(ObjectMgr_ProjectLoadFinished);

            deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
            // The buffer tracks devices for which IsMaster returns true, that is those with a
            // CANopen manager connector in the parent role.
            canMasterBuffer = deviceManager.CreateDeviceBuffer(IsMaster);
            // DeviceUpdating and DeviceUpdated bracket a device update; OnDeviceUpdated reconciles
            // the device once the update is done.
            deviceManager.DeviceUpdating += OnDeviceUpdating;
            deviceManager.DeviceUpdated += new DeviceEventHandler(OnDeviceUpdated);

            // The repository instance is cast to IDeviceRepository3 to reach the description
            // events.
            IDeviceRepository3 deviceRepos = (IDeviceRepository3)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            if (deviceRepos != null)
            {
                deviceRepos.DescriptionInstalled += new DescriptionEventHandler(devicerepos_DescriptionInstalled);
                // Installing and updating a description both go to the same handler.
                deviceRepos.DescriptionUpdated += new DescriptionEventHandler(devicerepos_DescriptionInstalled);
            }
        }

        /// <summary>
        /// Empties EDSBuffer whenever a description is installed or updated in the repository.
        /// </summary>
        void devicerepos_DescriptionInstalled(object sender, DeviceRepositoryEventArgs e)
        {
            EDSBuffer.Clear();
        }

        #endregion Init

        #region Component callbacks

        /// <summary>
        /// After the device manager updates a device, reconciles the remote device's host
        /// parameters and SDO list with what the new description supports. Only CANopen remote
        /// devices are handled; all other objects return at once.
        /// </summary>
        void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            if (GetCANOpenDeviceType(e.ProjectHandle, e.ObjectGuid) != CANopenDeviceType.CANOPEN_REMOTEDEVICE)
            {
                return;
            }
            IMetaObject metaObject = null;
            try
            {
                // Own edits below must not be queued again by OnObjectModified.
                _bChangeActive = true;
                // Checked out for modification; the finally block hands it back to SetObject.
                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(e.ProjectHandle, e.ObjectGuid);

                if (metaObject != null)
                {
                    // The cast assumes a remote device object, which the type check at the top of
                    // the method ensures.
                    IDeviceObject device = (IDeviceObject)metaObject.Object;
                    IConnector connector = CANHelper.GetRemoteDeviceConnector(device);

                    SupportedFunctions supFunctions = CANHelper.GetSupportedFunctions(device);
                    // The id-mismatch marker is dropped on every update of a remote device.
                    if (connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_UPDATE_ID_MISMATCH))
                    {
                        connector.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_UPDATE_ID_MISMATCH);
                    }
                    // Node guarding and heartbeat producer parameters are removed only when the
                    // function was supported before the update and is not supported now;
                    // parameters of functions still supported are kept.
                    if (_SupportedFunctionsBeforeUpdate.bNodeguarding && !supFunctions.bNodeguarding
                        && connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
                    {
                        connector.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                    }
                    if (_SupportedFunctionsBeforeUpdate.bHeartbeatProducing && !supFunctions.bHeartbeatProducing
                        && connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
                    {
                        connector.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME);
                    }
                    CANConfigVersionManager.UpdateSlaveConfig(device);

                    // Builds the SDO list of the updated device; its flags and the EDS helper
                    // decide which entries are generated.
                    SDOHelper sdoHelper = new SDOHelper(device, true, false, true, new EDSFileHelper(device.MetaObject));
                    // Keeps old SDOs the new list lacks. Example: old list {0x1017/0, 0x2000/1},
                    // new list {0x1017/0}; 0x2000/1 has no index and subindex match, so it is
                    // appended before the SDOs are generated and saved.
                    if (_lOldSDOList != null && _lOldSDOList.Count > 0)
                    {
                        List<SDO> lSDO = new List<SDO>();
                        bool bAdd;
                        foreach (SDO sdoOld in _lOldSDOList)
                        {
                            bAdd = false;
                            foreach (SDO sdoNew in sdoHelper.SDOList)
                            {
                                if (sdoOld.uiIndex == sdoNew.uiIndex && sdoOld.usSubIndex == sdoNew.usSubIndex)
                                {
                                    bAdd = true;
                                    break;
                                }
                            }
                            if (!bAdd)
                            {
                                lSDO.Add(sdoOld);
                            }
                        }
                        if (lSDO.Count > 0)
                        {
                            sdoHelper.SDOList.AddRange(lSDO);
                        }
                    }

                    sdoHelper.GenerateAndSaveSDOs();
                    
                }
            }
            catch { }
            finally
            {
                // Any exception above is swallowed; the object is still passed back to SetObject
                // if it was checked out, and the change flag is always cleared.
                if (metaObject != null && metaObject.IsToModify)
                {
                    SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
                }
                _bChangeActive = false;
            }
            _lOldSDOList.Clear();
        }

        /// <summary>
        /// Predicate for the master buffer: a device counts as a CANopen master when it has at
        /// least one CANOPEN_MANAGER connector in the parent role.
        /// </summary>
        bool IsMaster(IDeviceManagerInfo deviceInfo)
        {
            return deviceInfo.FindConnectors(CANConstants.CANOPEN_MANAGER, ConnectorRole.Parent).Count > 0;
        }
        /// <summary>
        /// Re-derives COB-IDs and SDOs of a remote device from its current node id and emergency
        /// setting and stores that node id in the saved-node-id parameter. Called by EndActions on
        /// an object already checked out for modification; returns early for a null device or a
        /// missing remote connector.
        /// </summary>
        void UpdateRemoteDeviceData(IDeviceObject remotedevice)
        {
            if (remotedevice == null)
            {
                return;
            }
            // Node ids are stored as IEC text, so they are parsed with the language model's
            // converter rather than a plain integer parse.
            IConverterFromIEC iecFromObj = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            TypeClass typeClass = default(TypeClass);
            object oValue = null;
            // Defaults used when the parameters are missing or unreadable: node id 0 and emergency
            // disabled.
            uint uiNodeId = 0;
            string stNodeId;
            bool bEmergency = false;
            IConnector remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(remotedevice);

            if (remoteDeviceConnector == null)
            {
                return;
            }

            if (remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
            {
                stNodeId = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value;
                if (!String.IsNullOrEmpty(stNodeId))
                {
                    // Text the converter cannot parse leaves uiNodeId at 0, and processing
                    // continues with node id 0.
                    try
                    {
                        iecFromObj.GetInteger(stNodeId, ref oValue, ref typeClass);
                        uiNodeId = Convert.ToUInt32(oValue);
                    }
                    catch
                    {
                    }
                }
            }

            if (remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
            {
                IParameter parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
                if (parameter != null)
                {
                    // The emergency flag is read from the enable sub-element of the emergency
                    // parameter; text that bool.TryParse rejects leaves it false.
                    stNodeId = parameter.SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value;
                    if (!String.IsNullOrEmpty(stNodeId))
                    {
                        bool.TryParse(stNodeId, out bEmergency);
                    }
                }
            }

            // COB-IDs are recalculated from the node id first, then the SDO list is regenerated
            // and saved.
            CobIDHelper.CheckAndChangeCobIds(uiNodeId, false, bEmergency, remoteDeviceConnector);
            SDOHelper sdoHelper = new SDOHelper(remotedevice, false, new EDSFileHelper(remotedevice.MetaObject));
            sdoHelper.GenerateAndSaveSDOs();

            // The saved node id records the id these values were derived from; on first use it is
            // created as a std:uint parameter excluded from download.
            if (remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEIDSAVED))
            {
                remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEIDSAVED).Value = uiNodeId.ToString();
            }
            else
            {
                IParameter4 nodeIdParameter = remoteDeviceConnector.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_NODEIDSAVED
                    , CANConstants.CAN_PARAMETER_NODEIDSAVED, AccessRight.None, AccessRight.None, ChannelType.None, "std:uint") as IParameter4;
                if (nodeIdParameter != null)
                {
                    nodeIdParameter.SetDownload(false);
                    nodeIdParameter.Value = uiNodeId.ToString();
                }
            }
            return;

        }

        /// <summary>
        /// Queues a change for each modified object unless this class caused the modification.
        /// </summary>
        void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            if (!_bChangeActive)
            {
                SetEndCompound(e.ProjectHandle, e.ObjectGuid);
            }
        }

        /// <summary>
        /// Removing a CANopen module queues a ModuleChange for its parent remote device so that the
        /// parent's PDO configuration is rebuilt.
        /// </summary>
        void ObjectMgr_ObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            if (e.MetaObject != null && e.MetaObject.Object != null)
            {
                if (e.MetaObject.Object is IDeviceObject && CANHelper.IsCANopenModule(e.MetaObject))
                {
                    SetEndCompound(e.MetaObject.ProjectHandle, e.MetaObject.ParentObjectGuid, EndCompoundType.ModuleChange);
                }
            }
        }

        /// <summary>
        /// Regenerates the automatic PDO configuration of a remote device twice, once with the
        /// first PDOHelper argument false and once true, both sharing one EDS helper. Null objects
        /// and objects that are not devices are ignored.
        /// </summary>
        private void OnModuleConfigurationChanged(IMetaObject remotedevice)
        {
            if (remotedevice == null || remotedevice.Object is IDeviceObject == false)
                return;
            _bChangeActive = true;
            EDSFileHelper edsHelper = new EDSFileHelper(remotedevice);
            PDOHelper pdoHelper = new PDOHelper(false, remotedevice.Object as IDeviceObject, edsHelper);
            pdoHelper.CreateAutoConfig(false);

            pdoHelper = new PDOHelper(true, remotedevice.Object as IDeviceObject, edsHelper);
            pdoHelper.CreateAutoConfig(false);
            _bChangeActive = false;
        }

        /// <summary>
        /// Runs a full CANbus settings check when the primary project finishes loading; other
        /// projects, and the case without a primary project, are skipped.
        /// </summary>
        void ObjectMgr_ProjectLoadFinished(object sender, ProjectLoadFinishedEventArgs e)
        {
            if (Engine.Projects.PrimaryProject == null)
                return;
            if (e.ProjectHandle == Engine.Projects.PrimaryProject.Handle)
            {
                CheckCANbusSettings check = new CheckCANbusSettings();
                check.CheckData();
                check.Dispose();
            }
        }

        /// <summary>
        /// Every added object is passed on; InitCANopenDevice itself decides whether it is a
        /// CANopen object.
        /// </summary>
        void ObjectMgr_ObjectAdded(object sender, ObjectEventArgs e)
        {
            InitCANopenDevice(e.ProjectHandle, e.ObjectGuid);
        }

        /// <summary>
        /// Runs before a device is added and can veto it with e.Cancel. Only CANopen manager
        /// devices are checked; any exception is swallowed and the add goes ahead.
        /// </summary>
        void ObjectMgr_ObjectAdding(object sender, ObjectAddingEventArgs e)
        {
            try
            {
                if (typeof(IDeviceObject).IsAssignableFrom(e.Object.GetType()))
                {
                    IDeviceObject newDevice = e.Object as IDeviceObject;
                    if (newDevice.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
                    {
                        // A manager needing a config version newer than LATEST_CONFIG_VERSION
                        // triggers a prompt whose default answer is No; answering No cancels the
                        // add.
                        Version cfgconfigversion = CANConfigVersionManager.GetRequiredConfigVersion(newDevice);
                        if (cfgconfigversion > CANConfigVersionManager.LATEST_CONFIG_VERSION)
                        {
                            PromptResult result = Engine.MessageService.Prompt(String.Format(Strings.UnknownConfigVersion, cfgconfigversion), PromptChoice.YesNo, PromptResult.No);
                            if (result == PromptResult.No)
                            {
                                e.Cancel(new Exception(Strings.ChangesUndone));
                                return;
                            }
                        }
                        if (cfgconfigversion >= new Version(3, 5, 1, 0) && CANConfigVersionManager.CheckVersionProfile(new Version(3, 5, 1, 0)) == false)
                        {
                            PromptResult result = Engine.MessageService.Prompt(Strings.UpdateStorageFormat, PromptChoice.YesNo, PromptResult.Yes);
                            if (result == PromptResult.Yes)
                            {
                                if (SystemInstances.ObjectMgr is IObjectManager12)
                                    (SystemInstances.ObjectMgr as IObjectManager12).ForceUpgradeStorageProfile(e.ProjectHandle);
                            }
                            else
                            {
                                e.Cancel(new Exception(Strings.ChangesUndone));
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Initialises a newly added CANopen object. A module queues a ModuleChange on its parent;
        /// a manager gets its config version, aligned heartbeat and time-producer values and the
        /// download flag of the bus block-access parameter; a remote device gets config conversion,
        /// DCF handling, default settings, a node id and COB-ID conflict handling. All exceptions
        /// are swallowed.
        /// </summary>
        internal void InitCANopenDevice(int nProjectHandle, Guid objectGuid)
        {
            try
            {
                CANopenDeviceType type = GetCANOpenDeviceType(nProjectHandle, objectGuid);
                if (type == CANopenDeviceType.CAN_MODULE)
                {
                    IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                    SetEndCompound(nProjectHandle, metaObjectStub.ParentObjectGuid, EndCompoundType.ModuleChange);
                }
                else if (type == CANopenDeviceType.CANOPEN_MANAGER || type == CANopenDeviceType.CANOPEN_REMOTEDEVICE)
                {
                    // Read-only copy used for inspection; each change below checks out its own
                    // modifiable copy and writes it back in a finally block.
                    IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);

                    if (metaObject != null)
                    {
                        IDeviceObject newDevice = (IDeviceObject)metaObject.Object;
                        if (newDevice.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
                        {
                            // The version the manager requires is stored on it right after it is
                            // added.
                            Version cfgVersion = CANConfigVersionManager.GetRequiredConfigVersion(objectGuid);
                            CANConfigVersionManager.SetVersion(objectGuid, cfgVersion, nProjectHandle);

                            // Integer division by 1000, so a bus task cycle below 1000 in its
                            // source unit gives 0, which skips the heartbeat and time-producer
                            // alignment below.
                            long catCycleTime = CANHelper.GetBusTaskCycleTime(newDevice as IDeviceObject2) / 1000;// to ms

                            IConnector connector = CANHelper.GetCANManagerConnector(newDevice);
                            if (connector != null && connector.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME)
                                && connector.HostParameterSet.Contains(CANConstants.CAN_HEARTBEATENABLE))
                            {
                                bool bEnabled = false;
                                string stValue = connector.HostParameterSet.GetParameter(CANConstants.CAN_HEARTBEATENABLE).Value;
                                if (!string.IsNullOrEmpty(stValue))
                                {
                                    bool.TryParse(stValue, out bEnabled);
                                }
                                // The heartbeat time is aligned only when heartbeat is enabled; an
                                // enable value that bool.TryParse rejects counts as disabled.
                                if (bEnabled && catCycleTime != 0)
                                {
                                    stValue = connector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME).Value;
                                    if (!string.IsNullOrEmpty(stValue))
                                    {
                                        long hbtime;
                                        long.TryParse(stValue, out hbtime);
                                        // Rounds to the nearest multiple of the cycle when the
                                        // time is not a multiple or is shorter than one cycle.
                                        // Example: cycle 10 and heartbeat 25 give (25 + 5) / 10 *
                                        // 10 = 30; a heartbeat of 20 is already a multiple and
                                        // stays. The UInt16 cast keeps only the low 16 bits.
                                        if (hbtime % catCycleTime != 0 || catCycleTime > hbtime)
                                        {
                                            hbtime = (UInt16)(((hbtime + (catCycleTime / 2)) / (catCycleTime)) * catCycleTime);
                                            IMetaObject hbObject = null;
                                            try
                                            {
                                                // The manager is checked out again for writing
                                                // because metaObject is only a read copy.
                                                hbObject = SystemInstances.ObjectMgr.GetObjectToModify(metaObject.ProjectHandle, metaObject.ObjectGuid);
                                                if (hbObject != null && hbObject.IsToModify && hbObject.Object is IDeviceObject)
                                                {
                                                    IDeviceObject hbDevice = (IDeviceObject)hbObject.Object;
                                                    IConnector hbConnector = CANHelper.GetCANManagerConnector(hbDevice);
                                                    if (hbConnector != null && hbConnector.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
                                                    {
                                                        hbConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME).Value = hbtime.ToString();
                                                    }
                                                }
                                            }
                                            catch { }
                                            finally
                                            {
                                                if (hbObject != null && hbObject.IsToModify)
                                                {
                                                    SystemInstances.ObjectMgr.SetObject(hbObject, true);
                                                }
                                            }
                                        }
                                    }
                                }
                                // The time-producer interval is aligned with the same rounding;
                                // this is reached only when both heartbeat parameters exist, but
                                // does not depend on the heartbeat enable flag.
                                if (connector.HostParameterSet.Contains(CANConstants.CAN_TIMEPRODUCERINTERVALL))
                                {
                                    stValue = connector.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERINTERVALL).Value;
                                    if (!string.IsNullOrEmpty(stValue))
                                    {
                                        long timeval;
                                        long.TryParse(stValue, out timeval);
                                        if (catCycleTime != 0)
                                        {
                                            if (timeval % catCycleTime != 0 || catCycleTime > timeval)
                                            {
                                                // Example: cycle 10 and interval 1004 give (1004 +
                                                // 5) / 10 * 10 = 1000, which is written back to the
                                                // manager.
                                                timeval = (UInt16)(((timeval + (catCycleTime / 2)) / (catCycleTime)) * catCycleTime);
                                                IMetaObject flObject = null;
                                                try
                                                {
                                                    flObject = SystemInstances.ObjectMgr.GetObjectToModify(metaObject.ProjectHandle, metaObject.ObjectGuid);
                                                    if (flObject != null && flObject.IsToModify && flObject.Object is IDeviceObject)
                                                    {
                                                        IDeviceObject flDevice = (IDeviceObject)flObject.Object;
                                                        IConnector flConnector = CANHelper.GetCANManagerConnector(flDevice);
                                                        if (flConnector != null && flConnector.HostParameterSet.Contains(CANConstants.CAN_TIMEPRODUCERINTERVALL))
                                                        {
                                                            flConnector.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERINTERVALL).Value = timeval.ToString();
                                                        }
                                                    }
                                                }
                                                catch { }
                                                finally
                                                {
                                                    if (flObject != null && flObject.IsToModify)
                                                    {
                                                        SystemInstances.ObjectMgr.SetObject(flObject, true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The manager's parent is either an explicit connector or a bus
                            // device; on either, the block-access parameter is set to download
                            // only when the new manager is a DTM device.
                            IMetaObject connectorObject = null;
                            try
                            {
                                connectorObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, newDevice.MetaObject.ParentObjectGuid);
                                if (connectorObject != null)
                                {
                                    if (connectorObject.Object is IExplicitConnector)
                                    {
                                        IExplicitConnector expCon = connectorObject.Object as IExplicitConnector;
                                        if (((IConnector)expCon).HostParameterSet != null)
                                        {
                                            if (((IConnector)expCon).HostParameterSet.Contains(CANConstants.CAN_CANBUS_FDTBLOCKACCESS))
                                            {
                                                IParameter4 dlParameter = ((IConnector)expCon).HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_FDTBLOCKACCESS) as IParameter4;
                                                if (CANHelper.IsDTMDevice(newDevice))
                                                {
                                                    dlParameter.SetDownload(true);
                                                }
                                                else
                                                {
                                                    dlParameter.SetDownload(false);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For a bus device parent the parameter is looked up on
                                        // its CAN bus connector.
                                        IDeviceObject busdevice = connectorObject.Object as IDeviceObject;
                                        IConnector busConnector = CANHelper.GetCANBusConnector(busdevice);
                                        if (busConnector != null)
                                        {
                                            if (busConnector.HostParameterSet.Contains(CANConstants.CAN_CANBUS_FDTBLOCKACCESS))
                                            {
                                                IParameter4 dlParameter = busConnector.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_FDTBLOCKACCESS) as IParameter4;

                                                if (CANHelper.IsDTMDevice(newDevice))
                                                {
                                                    dlParameter.SetDownload(true);
                                                }
                                                else
                                                {
                                                    dlParameter.SetDownload(false);
                                                }
                                            }                                        
                                        }
                                    }
                                }
                            }
                            catch { }
                            finally
                            {
                                if (connectorObject != null && connectorObject.IsToModify)
                                {
                                    SystemInstances.ObjectMgr.SetObject(connectorObject, true);
                                }
                            }
                        }
                        #region Add canbasic default values on create or change

                        // Remote and safe remote devices: defaults, node id and COB-IDs are set up
                        // only on first initialisation, detected by the absence of the
                        // saved-node-id parameter.
                        if (newDevice.DeviceIdentification.Type == CANConstants.REMOTE_DEVICE ||
                            newDevice.DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE)
                        {
                            // Checker used for free node ids and default settings; disposed before
                            // the early return and at the end of this block.
                            CheckCANbusSettings check = new CheckCANbusSettings();

                            EDSFileHelper helper = new EDSFileHelper(metaObject);

                            // The description may be a DCF; IsCANopenDCF decides which path is
                            // taken, and a null edsFile is treated as a plain EDS device.
                            ICanEdsFile2 edsFile = helper.EDSFile as ICanEdsFile2;
                            IConnector remoteConnector = CANHelper.GetRemoteDeviceConnector(newDevice);
                            if (remoteConnector == null)
                            {
                                check.Dispose();
                                return;
                            }
                            bool bNodeIdSaved = false;
                            // The saved node id is written only at the end of initialisation, so
                            // its presence means the device has been initialised before.
                            bNodeIdSaved = remoteConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEIDSAVED);

                            byte nodeId = 0;
                            bool dcf = false;
                            if (edsFile != null)
                            {
                                dcf = edsFile.IsCANopenDCF;
                            }

                            // Config version of the manager above this device; the slave's
                            // configuration is brought to that version.
                            Version cfgversionmanager = CANConfigVersionManager.GetConfigVersion(CANHelper.GetCanOpenManagerDevice(newDevice));
                            {
                                Version cfgversion = new Version(3, 5, 0, 0);
                                if (bNodeIdSaved)
                                {
                                    cfgversion = CANConfigVersionManager.GetConfigVersion(newDevice);
                                }

                                if (cfgversionmanager != cfgversion)
                                {
                                    CANConfigVersionManager.ConvertConfigOfSlave(objectGuid, cfgversion, cfgversionmanager, true);
                                }
                                else if (cfgversion == new Version(3, 5, 1, 0) && !CANConfigVersionManager.CheckConfigVersionParam(newDevice))
                                {
                                    CANConfigVersionManager.SetVersion(newDevice.MetaObject.ObjectGuid, new Version(3, 5, 1, 0), nProjectHandle);
                                }
                            }
                            // A DCF carries its own node id, name and module list; a plain EDS
                            // device just gets the next unused node id.
                            if (dcf)
                            {
                                try
                                {
                                    byte dcfnodeId = edsFile.DCFGetNodeId();
                                    // A DCF node id of 0 is replaced by an unused one; a non-zero
                                    // DCF id leaves nodeId at 0, so the node id parameter is not
                                    // overwritten below.
                                    if (dcfnodeId == 0)
                                    {
                                        nodeId = check.GetUnusedNodeId(newDevice);
                                    }
                                    #region Reanme device
                                    // The node name from the DCF becomes the object name, turned
                                    // into an IEC identifier and made unique below the parent's
                                    // host.
                                    string stDCFName = edsFile.DCFGetNodeName();
                                    if (!String.IsNullOrEmpty(stDCFName))
                                    {
                                        string sNewName = CANHelper.BuildIecIdentifier(stDCFName);
                                        sNewName = CANHelper.CreateUniqueIdentifier(nProjectHandle, sNewName, CANHelper.GetHostStub(nProjectHandle, metaObject.ParentObjectGuid));

                                        SystemInstances.ObjectMgr.RenameObject(nProjectHandle, objectGuid, sNewName);
                                    }
                                    #endregion rename device

                                    #region create modules from dcf file
                                    // Each module number in the DCF list becomes a child object
                                    // created through the container factory, with the number minus
                                    // one passed as the last Create argument and the list position
                                    // used as the insertion index.
                                    if (edsFile.DCFHasModuleList())
                                    {
                                        List<UInt16> lModules = edsFile.DCFGetModuleList();
                                        // Insert interfaces at position 0; when there are none, no
                                        // modules are created.
                                        String[] expconIds = newDevice.GetPossibleInterfacesForInsert(0);
                                        if (expconIds != null && expconIds.Length > 0)
                                        {
                                            Guid factoryGuid = new Guid("{84d12aa5-3225-473b-9df6-18af40889bdf}"); // Sub Device Editor <Container>
                                            IObjectFactory expConFactory = ComponentManager.Singleton.CreateInstance(factoryGuid) as IObjectFactory;
                                            for (int i = 0; i < lModules.Count; i++)
                                            {
                                                IDeviceObject moduleDevice = (IDeviceObject)expConFactory.Create(newDevice.DeviceIdentification.Type.ToString(), newDevice.DeviceIdentification.Id, newDevice.DeviceIdentification.Version, (lModules[i] - 1).ToString());
                                                if (moduleDevice != null)
                                                {
                                                    string sName = CANHelper.BuildIecIdentifier(moduleDevice.DeviceInfo.Name);
                                                    sName = CANHelper.CreateUniqueIdentifier(nProjectHandle, sName, CANHelper.GetHostStub(nProjectHandle, metaObject.ParentObjectGuid));
                                                    // AddObject returns Guid.Empty when the add fails;
                                                    // only added modules are reported back to the
                                                    // factory through ObjectCreated.
                                                    Guid moduleGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, metaObject.ObjectGuid, Guid.NewGuid(), moduleDevice, sName, i);
                                                    if (moduleGuid != Guid.Empty)
                                                    {
                                                        expConFactory.ObjectCreated(nProjectHandle, moduleGuid);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // For modular devices the PDO configuration stored in the DCF
                                    // is loaded and its I/O mapping created on a checked-out copy
                                    // of the device.
                                    if(((ICanEdsFile)edsFile).HasModules)
                                    {
                                        IMetaObject hmObject = null;
                                        try
                                        {
                                            hmObject = SystemInstances.ObjectMgr.GetObjectToModify(metaObject.ProjectHandle, metaObject.ObjectGuid);
                                            IDeviceObject hmDevice = (IDeviceObject)hmObject.Object;

                                            PDOHelper pdoHmHelper = new PDOHelper(true, hmDevice, helper);
                                            pdoHmHelper.LoadPDOFromConfig();
                                            pdoHmHelper.CreateIOMapping(remoteConnector);

                                        }
                                        catch { }
                                        finally
                                        {
                                            if (hmObject != null && hmObject.IsToModify)
                                                SystemInstances.ObjectMgr.SetObject(hmObject, true);
                                        }
                                    }
                                    #endregion Create modules from dcf
                                }
                                catch { }
                            }
                            else
                            {
                                nodeId = check.GetUnusedNodeId(newDevice);
                            }
                            // Default settings are applied only on first initialisation, with the
                            // DCF flag and the manager version deciding what they contain.
                            if (!bNodeIdSaved)
                            {
                                check.SetDefaultSettings(metaObject, dcf, cfgversionmanager);
                            }

                            // Re-checked after the steps above, which may have modified the
                            // device.
                            if (!remoteConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEIDSAVED))
                            {
                                IMetaObject remoteDeviceMO = null;
                                try
                                {
                                    remoteDeviceMO = SystemInstances.ObjectMgr.GetObjectToModify(metaObject.ProjectHandle, metaObject.ObjectGuid);
                                    if (remoteDeviceMO != null && remoteDeviceMO.IsToModify && remoteDeviceMO.Object is IDeviceObject)
                                    {
                                        IDeviceObject remoteDevice = (IDeviceObject)remoteDeviceMO.Object;
                                        IConnector remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(remoteDevice);
                                        // The node id parameter must exist; stNodeId starts as its
                                        // current value and is replaced only when a new id was
                                        // chosen.
                                        if (remoteDeviceConnector != null && remoteDeviceConnector.HostParameterSet.Count > 0 && remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                                        {
                                            string stNodeId = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value;
                                            {
                                                // With a chosen id, COB-IDs are recomputed for it,
                                                // except for DCF devices, whose COB-IDs are left as
                                                // they are.
                                                if (nodeId != 0)
                                                {
                                                    stNodeId = nodeId.ToString();
                                                    remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value = stNodeId;

                                                    bool bEmergency = false;
                                                    if (remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
                                                    {
                                                        IParameter parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
                                                        if (parameter != null)
                                                        {
                                                            string stValue = parameter.SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value;
                                                            if (stValue != null && stValue != "")
                                                            {
                                                                bool.TryParse(stValue, out bEmergency);
                                                            }
                                                        }
                                                    }
                                                    if (!dcf)
                                                    {
                                                        CobIDHelper.CheckAndChangeCobIds(nodeId, false, bEmergency, remoteDeviceConnector);
                                                    }
                                                }
                                                // Writing the saved node id marks the device as
                                                // initialised; the parameter is not downloaded.
                                                IParameter4 nodeIdParameter = remoteDeviceConnector.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_NODEIDSAVED
                                                    , CANConstants.CAN_PARAMETER_NODEIDSAVED, AccessRight.None, AccessRight.None, ChannelType.None, "std:uint") as IParameter4;
                                                if (nodeIdParameter != null)
                                                {
                                                    nodeIdParameter.SetDownload(false);
                                                    nodeIdParameter.Value = stNodeId;
                                                }
                                                // SDOs are regenerated from the device's final
                                                // parameters.
                                                SDOHelper sdoHelper = new SDOHelper(remoteDevice, false, helper);
                                                sdoHelper.GenerateAndSaveSDOs();
                                            }
                                        }
                                    }
                                }
                                catch { }
                                finally
                                {
                                    if (remoteDeviceMO != null && remoteDeviceMO.IsToModify)
                                    {
                                        SystemInstances.ObjectMgr.SetObject(remoteDeviceMO, true);
                                    }
                                }

                                #region check cobid
                                // For EDS devices only, the PDO COB-IDs on the whole bus are
                                // checked for invalid values and duplicates.
                                if (!dcf)
                                {
                                    IMetaObject busMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(metaObject.ProjectHandle, metaObject.ParentObjectGuid);
                                    if(busMetaObject != null && busMetaObject.Object is IDeviceObject)
                                    {
                                        IDeviceObject busDevice = busMetaObject.Object as IDeviceObject;
                                        // Collects the PDOs of all devices under the parent bus.
                                        List<PDO> listPdos = CobIDHelper.GetAllCobID(busDevice);

                                        // Keyed by device name plus PDO index, so each entry names
                                        // one PDO; ContainsValue keeps the same PDO from being
                                        // added twice.
                                        SortedList sortedCobIds = new SortedList();
                                        for (int c1 = 0; c1 < listPdos.Count; c1++)
                                        {
                                            bool dupplicate = false;
                                            PDO testPdo = listPdos[c1];
                                            String customName = testPdo.stDeviceName + "_Index_16#" + testPdo.uiPDOIndex;
                                            // Bit 31 set marks a PDO as not valid in CANopen, so
                                            // such PDOs are skipped. A valid PDO whose COB-ID
                                            // fails CheckPDOCobID gets its generic COB-ID plus
                                            // node id, masked to the low 15 bits; if CalcCobID
                                            // yields 0x180 and the node id is 5, the new COB-ID is
                                            // 0x185.
                                            if (!CobIDHelper.CheckPDOCobID(testPdo.pdodata.uiCobID) && (testPdo.pdodata.uiCobID & 0x80000000) == 0)
                                            {
                                                uint newCobId = CobIDHelper.CalcCobID(testPdo.stGenericCobID);
                                                testPdo.pdodata.uiCobID = (newCobId + testPdo.usNodeId) & 0x7FFF;
                                                if (!sortedCobIds.ContainsValue(testPdo))
                                                {
                                                    sortedCobIds.Add(customName, testPdo);
                                                }
                                            }
                                            else
                                            {
                                                // A COB-ID that passes the check is compared with
                                                // every later PDO; all later valid PDOs with the
                                                // same COB-ID are collected, and the current one too
                                                // if any matched. Example: PDOs A, B and C all at
                                                // 0x201 put A, B and C into the list.
                                                for (int c2 = c1 + 1; c2 < listPdos.Count; c2++)
                                                {
                                                    PDO testPdo2 = listPdos[c2];
                                                    String customName2 = testPdo2.stDeviceName + "_Index_16#" + testPdo2.uiPDOIndex;
                                                    if (testPdo2.pdodata.uiCobID == testPdo.pdodata.uiCobID && (testPdo2.pdodata.uiCobID & 0x80000000) == 0)
                                                    {

                                                        if (!sortedCobIds.ContainsValue(testPdo2))
                                                        {
                                                            sortedCobIds.Add(customName2, testPdo2);
                                                        }
                                                        dupplicate = true;
                                                    }
                                                }
                                                if (dupplicate && !sortedCobIds.ContainsValue(testPdo))
                                                {
                                                    sortedCobIds.Add(customName, testPdo);
                                                }
                                            }
                                        }
                                        // Conflicts are resolved only for PDOs of the device being
                                        // initialised, matched by object name; PDOs of other
                                        // devices in the list stay unchanged.
                                        if (sortedCobIds.Count > 0)
                                        {
                                            remoteDeviceMO = null;
                                            try
                                            {
                                                // Converter that formats the new COB-ID as
                                                // hexadecimal IEC text for the host parameters.
                                                IConverterToIEC converter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
                                                remoteDeviceMO = SystemInstances.ObjectMgr.GetObjectToModify(metaObject.ProjectHandle, metaObject.ObjectGuid);

                                                if (remoteDeviceMO != null && remoteDeviceMO.IsToModify && remoteDeviceMO.Object is IDeviceObject)
                                                {
                                                    IDeviceObject remoteDevice = (IDeviceObject)remoteDeviceMO.Object;

                                                    foreach (PDO pdo in sortedCobIds.Values)
                                                    {
                                                        if (pdo.stDeviceName == metaObject.Name)
                                                        {
                                                            // FindSuggestedCobId picks a replacement against the
                                                            // whole bus list, and that value is written into the
                                                            // PDO.
                                                            CobIDHelper.FindSuggestedCobId(pdo, listPdos);
                                                            pdo.pdodata.uiCobID = pdo.uiSuggestedCobID;
                                                            IConnector pdoConnector = CANHelper.GetRemoteDeviceConnector(remoteDevice);
                                                            if (pdoConnector != null)
                                                            {
                                                                string stCobId = converter.GetInteger(pdo.pdodata.uiCobID, TypeClass.DWord);
                                                                // Host parameters of a PDO are addressed from its
                                                                // index times 0x1000. Example: PDO index 0x1800
                                                                // gives parameter id 0x1800000 for the PDO record
                                                                // and 0x1800001 for the quoted COB-ID string.
                                                                Int64 offset = ((Int64)pdo.uiPDOIndex) * 0x1000;
                                                                if (pdoConnector.HostParameterSet.Contains(offset + 1))
                                                                {
                                                                    pdoConnector.HostParameterSet.GetParameter(offset + 1).Value = "'" + stCobId + "'";
                                                                }
                                                                if (pdoConnector.HostParameterSet.Contains(offset))
                                                                {
                                                                    IParameter parameter = pdoConnector.HostParameterSet.GetParameter(offset);
                                                                    if (parameter != null)
                                                                    {
                                                                        parameter.SubElements[CANConstants.CAN_PARAMETER_PDO_COBID].Value = stCobId;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // SDOs are regenerated after the COB-ID changes.
                                                    SDOHelper sdoHelper = new SDOHelper(remoteDevice, false, helper);
                                                    sdoHelper.GenerateAndSaveSDOs();
                                                }
                                            }
                                            catch { }
                                            finally
                                            {
                                                if (remoteDeviceMO != null && remoteDeviceMO.IsToModify)
                                                {
                                                    SystemInstances.ObjectMgr.SetObject(remoteDeviceMO, true);
                                                }
                                            }
                                        }
                                    }
                                }
                                #endregion check cobid
                            }
                            check.Dispose();

                            
                        }
                        #endregion
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Before compiling an application, collects CANopen messages for it: config and stack
        /// version conflicts, warnings for unreleased stacks and the CANbus settings check. The
        /// result goes to UpdateLanguageModel, which stores it for the CAN_Errors model.
        /// </summary>
        private void OnCompile(object sender, CompileEventArgs e)
        {
            // Cleared first, so with no masters, or none for this application, an empty string is
            // passed on and the previous model is just removed.
            _stCanErrors = String.Empty;
            // deviceManager is set in Init together with the master buffer, so this also skips
            // compiles before initialisation.
            if (deviceManager != null && canMasterBuffer.DeviceGuids.Length > 0)
            {
                ICollection<Guid> lMasters = new List<Guid>();
                if (Engine.Projects.PrimaryProject != null)
                {
                    // The primary project's handle is used for the lookups below; without a
                    // primary project the last stored handle is kept.
                    _iProjectHandle = Engine.Projects.PrimaryProject.Handle;
                }
                // Only masters whose PLC I/O application is the one being compiled are checked.
                foreach (Guid guidMaster in canMasterBuffer.DeviceGuids)
                {
                    IDeviceObject device = CANHelper.GetPLCDevice(guidMaster);
                    Guid guidPLC = CANHelper.GetIoApplicationGuid(device);
                    if (guidPLC.Equals(e.ApplicationGuid))
                    {
                        lMasters.Add(guidMaster);
                    }
                }
                if (lMasters.Count > 0)
                {
                    string messages = String.Empty;
                    foreach (Guid guidMaster in lMasters)
                    {
                        Version stackVersion, configVersion;
                        if(!CANConfigVersionManager.CheckVersion(guidMaster, _iProjectHandle, e.ApplicationGuid, out stackVersion, out configVersion))
                        {
                            string stMasterName = String.Empty;
                            // The master name is only for the message; it stays empty when no stub
                            // is found.
                            IMetaObjectStub metaMaster = SystemInstances.ObjectMgr.GetMetaObjectStub(_iProjectHandle, guidMaster);
                            if (metaMaster != null)
                                stMasterName = metaMaster.Name;

                            // An incompatible version produces an error only when a config version
                            // was returned.
                            if (configVersion != null)
                            {
                                String stError = String.Format(Strings.StackAndConfigVersionNotCompatible, configVersion.ToString(), stMasterName);
                                messages += "{error '" + stError + "' show_compile}\n\r";
                            }
                        }

                        // A config version with major 0 yields a warning whether or not the
                        // compatibility check passed. Warnings go to _stCanErrors inside the loop,
                        // while errors are collected in messages and appended after it, so
                        // warnings come first.
                        if (configVersion != null && configVersion.Major == 0)
                        {
                            string stError = String.Format(Strings.NoReleasedCANopenStack, configVersion);
                            _stCanErrors += "{warning '" + stError + "' show_compile}\n\r";
                        }

                    }
                    _stCanErrors += messages;
                    // The full settings check with argument true adds its errors, and its detected
                    // features are turned into compiler defines for this application.
                    CheckCANbusSettings check = new CheckCANbusSettings();
                    check.CheckData(true);
                    _stCanErrors += check.GetErrors();
                    CANCompilerHelper CANCompilerHelper = new CANCompilerHelper(CompilerVersionManager, _iProjectHandle, e.ApplicationGuid);
                    CANCompilerHelper.UpdateCompilerDefines(check.Features);
                    check.Dispose();
                }
            }
            // Runs on every compile, with or without CANopen masters.
            UpdateLanguageModel(_iProjectHandle, e.ApplicationGuid, _stCanErrors);
        }

        /// <summary>
        /// Update Language Model
        /// </summary>
        /// <param name="iProjectHandle"></param>
        /// <param name="app"></param>
        /// <param name="stLanguageModel"></param>
        public void UpdateLanguageModel(int iProjectHandle, Guid app, string stLanguageModel)
        {
            // Stores the values GetLanguageModel reads, then replaces the previous model: the old
            // one under _CanErrorGuid is always removed and a new one is registered only when
            // there is text.
            _iProjectHandle = iProjectHandle;
            _applicationGuid = app;
            _stCanErrors = stLanguageModel;
            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_iProjectHandle, _CanErrorGuid);
            if (!String.IsNullOrEmpty(_stCanErrors))
            {
                // This object is passed as the provider; its GetLanguageModel builds the model
                // from the fields set above.
                SystemInstances.LanguageModelMgr.PutLanguageModel(this, true);
            }
        }

        /// <summary>
        /// Re-runs the CANbus settings check when the task configuration changes, provided at least
        /// one CANopen master exists.
        /// </summary>
        void OnTaskConfigChanged(object sender, CompileEventArgs e)
        {
            if (deviceManager != null && canMasterBuffer.DeviceGuids.Length > 0)
            {
                CheckCANbusSettings check = new CheckCANbusSettings();
                check.CheckData();
                check.Dispose();
            }
        }
        #endregion Component callbacks

        #region private

        /// <summary>
        /// Maps a modified object to its change kind; modules and non-CANopen objects are not
        /// queued from here.
        /// </summary>
        void SetEndCompound(int iProjectHandle, Guid ObjectGuid)
        {
            EndCompoundType cType;
            switch (GetCANOpenDeviceType(iProjectHandle, ObjectGuid))
            {
                case CANopenDeviceType.CANBUS:
                    cType = EndCompoundType.CanbusChange;
                    break;
                case CANopenDeviceType.CANOPEN_MANAGER:
                    cType = EndCompoundType.ManagerChange;
                    break;
                case CANopenDeviceType.CANOPEN_REMOTEDEVICE:
                    cType = EndCompoundType.RemoteDeviceChange;
                    break;
                default:
                    return;
            }
            SetEndCompound(iProjectHandle, ObjectGuid, cType);
        }

        /// <summary>
        /// Records a pending change and runs EndActions now, or defers it until the undo manager
        /// finishes the current compound action, undo or redo. Example: two edits of one remote
        /// device inside a compound action leave one entry with a single RemoteDeviceChange,
        /// handled once when the action ends.
        /// </summary>
        void SetEndCompound(int iProjectHandle, Guid ObjectGuid, EndCompoundType compoundType)
        {

            // The undo manager and project handle of the latest call are used for the whole queue.
            _undoMgr = SystemInstances.ObjectMgr.GetUndoManager(iProjectHandle) as IUndoManager2;
            _iProjectHandle = iProjectHandle;

            List<EndCompoundType> lCompoundtype = null;
            // One list per object; a kind already listed is not added again.
            if (!_dictObjects.TryGetValue(ObjectGuid, out lCompoundtype))
            {
                lCompoundtype = new List<EndCompoundType>();
                lCompoundtype.Add(compoundType);
                _dictObjects.Add(ObjectGuid, lCompoundtype);
            }
            else
            {
                if (!lCompoundtype.Contains(compoundType))
                {
                    lCompoundtype.Add(compoundType);
                }
            }

            if (_undoMgr != null)
            {
                // While a compound action, undo or redo is in progress the work is deferred; the
                // handlers are subscribed only once per deferral because _bUndoActive stays set
                // until EndActions clears it.
                if ((_undoMgr.InCompoundAction || _undoMgr.InRedo || _undoMgr.InUndo))
                {
                    if (!_bUndoActive)
                    {
                        _undoMgr.AfterEndCompoundAction += new EventHandler(_undoMgr_AfterEndCompoundAction);
                        _undoMgr.ActionUndone += new UndoEventHandler(_undoMgr_ActionUndone);
                        _undoMgr.ActionRedone += new UndoEventHandler(_undoMgr_ActionRedone);
                    }
                    _bUndoActive = true;
                    return;
                }
            }
            // Outside undo, EndActions runs immediately; when _bUndoActive is already set, because
            // a run is in progress or deferred, the change just stays queued.
            if (!_bUndoActive)
            {
                _bUndoActive = true;
                try
                {
                    EndActions();
                }
                finally
                {
                    _bUndoActive = false;
                }
            }
        }

        /// <summary>
        /// Get CANopen device Type.
        /// </summary>
        /// <param name="iProjectHandle">
        /// The project handle.
        /// </param>
        /// <param name="ObjectGuid">
        /// The guid of the object.
        /// </param>
        CANopenDeviceType GetCANOpenDeviceType(int iProjectHandle, Guid ObjectGuid)
        {
            // Walks the stub's properties and returns the type of the first CANopen device
            // identification or explicit-connector module type found; a missing object, a
            // non-device object, no match or an exception gives NONE.
            try
            {
                if (SystemInstances.ObjectMgr.ExistsObject(iProjectHandle, ObjectGuid))
                {
                    IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, ObjectGuid);
                    if (typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
                    {
                        foreach (IObjectProperty objectProperty in stub.Properties)
                        {
                            if (objectProperty is IDeviceProperty)
                            {
                                IDeviceProperty deviceProperty = objectProperty as IDeviceProperty;
                                if (deviceProperty.DeviceIdentification != null)
                                {
                                    IDeviceIdentification identification = deviceProperty.DeviceIdentification;
                                    if (identification.Type == CANConstants.REMOTE_DEVICE || identification.Type == CANConstants.SAFE_REMOTE_DEVICE)
                                    {
                                        // A remote device type counts as a module when its parent
                                        // is itself a remote device. Example: a remote device
                                        // under a CAN bus gets CANOPEN_REMOTEDEVICE, and an object
                                        // of the same type below it gets CAN_MODULE; the recursion
                                        // goes up one parent per level.
                                        CANopenDeviceType parentType = GetCANOpenDeviceType(iProjectHandle, stub.ParentObjectGuid);
                                        {
                                            if (parentType == CANopenDeviceType.CANOPEN_REMOTEDEVICE)
                                                return CANopenDeviceType.CAN_MODULE;
                                            return CANopenDeviceType.CANOPEN_REMOTEDEVICE;
                                        }
                                    }
                                    else if (identification.Type == CANConstants.CAN_TYPE)
                                    {
                                        return CANopenDeviceType.CANBUS;
                                    }
                                    else if (identification.Type == CANConstants.CANOPEN_MANAGER)
                                    {
                                        return CANopenDeviceType.CANOPEN_MANAGER;
                                    }
                                }
                            }
                            // Explicit connector properties map their module type the same way,
                            // without the parent check.
                            if (objectProperty is IExplicitConProperty)
                            {
                                IExplicitConProperty exCon = objectProperty as IExplicitConProperty;
                                if (exCon.ModuleType == CANConstants.REMOTE_DEVICE || exCon.ModuleType == CANConstants.SAFE_REMOTE_DEVICE)
                                {
                                    return CANopenDeviceType.CANOPEN_REMOTEDEVICE;
                                }
                                else if (exCon.ModuleType == CANConstants.CAN_TYPE)
                                {
                                    return CANopenDeviceType.CANBUS;
                                }
                                else if (exCon.ModuleType == CANConstants.CANOPEN_MANAGER)
                                {
                                    return CANopenDeviceType.CANOPEN_MANAGER;
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return CANopenDeviceType.NONE;
        }

        /// <summary>
        /// Processes the queued changes: remote devices get their COB-IDs, SDOs and saved node id
        /// refreshed, and module changes rebuild the parent's PDO configuration. Afterwards the
        /// CANbus settings are checked and the undo handlers are detached.
        /// </summary>
        void EndActions()
        {
            // Blocks OnObjectModified from re-queueing the objects modified below.
            _bChangeActive = true;
            try
            {
                // The queue is left untouched without a project handle or when it is empty.
                if (_iProjectHandle != -1 && _dictObjects.Count > 0)
                {
                    // Copies and clears the queue first so that changes recorded during processing
                    // go into a fresh queue instead of altering the collection being iterated.
                    Dictionary<Guid, List<EndCompoundType>> dictObjects = new Dictionary<Guid, List<EndCompoundType>>();
                    foreach (KeyValuePair<Guid, List<EndCompoundType>> kvp in _dictObjects)
                    {
                        List<EndCompoundType> lActionTypes = new List<EndCompoundType>(kvp.Value);
                        dictObjects.Add(kvp.Key, lActionTypes);
                    }
                    _dictObjects.Clear();

                    foreach (KeyValuePair<Guid, List<EndCompoundType>> kvp in dictObjects)
                    {
                        IMetaObject metaObject = null;
                        Guid objectGuid = kvp.Key;

                        // Objects deleted in the meantime are skipped.
                        if (SystemInstances.ObjectMgr.ExistsObject(_iProjectHandle, objectGuid))
                        {
                            // Decides the second argument of SetObject for the checked-out copy.
                            bool bSetObject = true;
                            foreach (EndCompoundType actionType in kvp.Value)
                            {
                                switch (actionType)
                                {
                                    case EndCompoundType.RemoteDeviceChange:
                                        try
                                        {
                                            metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_iProjectHandle, objectGuid);
                                            if (metaObject != null)
                                            {
                                                UpdateRemoteDeviceData(metaObject.Object as IDeviceObject);
                                            }
                                        }
                                        catch
                                        {
                                            // On failure SetObject is called with false for the
                                            // checked-out copy.
                                            bSetObject = false;
                                        }
                                        finally
                                        {
                                            if (metaObject != null && metaObject.IsToModify)
                                            {
                                                SystemInstances.ObjectMgr.SetObject(metaObject, bSetObject);
                                            }
                                        }
                                        break;
                                    case EndCompoundType.ModuleChange:
                                        bSetObject = true;
                                        try
                                        {
                                            // Module changes only need a read copy;
                                            // OnModuleConfigurationChanged works on that object.
                                            metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_iProjectHandle, objectGuid);
                                            OnModuleConfigurationChanged(metaObject);
                                        }
                                        catch { }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                {
                    // check after Undo / Redo actions
                    CheckCANbusSettings check = new CheckCANbusSettings();
                    // The check runs even when the queue was empty or the project handle was -1.
                    check.CheckData();
                    check.Dispose();
                }
            }
            catch { }
            finally
            {
                // A completed run clears the project handle and the run flag, which lets the next
                // SetEndCompound run or defer again.
                if (_bUndoActive)
                {
                    _iProjectHandle = -1;
                    _bUndoActive = false;
                }
                // Detached after each run so that a later deferral subscribes them afresh.
                if (_undoMgr != null)
                {
                    _undoMgr.AfterEndCompoundAction -= new EventHandler(_undoMgr_AfterEndCompoundAction);
                    _undoMgr.ActionUndone -= new UndoEventHandler(_undoMgr_ActionUndone);
                    _undoMgr.ActionRedone -= new UndoEventHandler(_undoMgr_ActionRedone);
                }
            }
            // Reached on every run because the catch above swallows all exceptions.
            _bChangeActive = false;
        }

        /// <summary>
        /// Whichever of these three handlers fires first runs EndActions, which detaches all three.
        /// </summary>
        void _undoMgr_AfterEndCompoundAction(object sender, EventArgs e)
        {
            EndActions();
        }
        void _undoMgr_ActionUndone(object sender, UndoEventArgs e)
        {
            EndActions();
        }
        void _undoMgr_ActionRedone(object sender, UndoEventArgs e)
        {
            EndActions();
        }


        /// <summary>
        /// Gets the compiler version manager.
        /// </summary>
        static ICompilerVersionManager CompilerVersionManager
        {
            // Resolved from the instance factory on each access.
            get { return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName); }
        }

        /// <summary>
        /// Get new language model as text.
        /// </summary>
        /// <returns>
        /// New language model as text.
        /// </returns>
        public string GetLanguageModel()
        {
            // Builds the XML language model for the CAN_Errors object from _applicationGuid,
            // _CanErrorGuid and _stCanErrors.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.WriteStartElement("language-model");
            xmlWriter.WriteAttributeString("application-id", XmlConvert.ToString(_applicationGuid));

            if ((Version)CompilerVersionManager.CompilerVersionToUse() >= s_ver3205)
            {
                xmlWriter.WriteStartElement("pou");
                xmlWriter.WriteAttributeString("id", XmlConvert.ToString(_CanErrorGuid));
                String stObject = "CAN_Errors";
                xmlWriter.WriteAttributeString("name", stObject);

                String editor = String.Empty;
                editor = "\r\n{{attribute 'signature_flag' := '1073742080'}}\r\n{{attribute 'pou_flag' := '32'}}\r\n{{implicit}}\r\nPROGRAM {0}\r\nVAR\r\nEND_VAR\r\n";
                string sBody = "\r\n{0}\r\n";
                string interfaceNode = string.Format(editor, stObject);
                // The message text is passed as a format argument, so braces inside it are kept as
                // they are.
                string body = string.Format(sBody, _stCanErrors);
                xmlWriter.WriteElementString("interface", interfaceNode);
                xmlWriter.WriteElementString("body", body);
                xmlWriter.WriteEndElement();
                // Closes the pou element, then language-model.
                xmlWriter.WriteEndElement();
                xmlWriter.Close();

            }
            else
            {
                xmlWriter.WriteStartElement("global-interface");
                xmlWriter.WriteAttributeString("id", XmlConvert.ToString(_CanErrorGuid));
                xmlWriter.WriteAttributeString("name", "CAN_Errors");
                string interfaceNode = "VAR_GLOBAL\r\n   " +
                  _stCanErrors.Replace("show_compile", "show_precompile") +
                  "\r\n  END_VAR";
                xmlWriter.WriteElementString("interface", interfaceNode);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.Close();
            }
            string languageModel = stringWriter.ToString();
            return languageModel;
        }
        #endregion private
    }
}
