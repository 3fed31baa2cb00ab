/*
 * Checks the CANopen setup of a project's bus managers and their remote devices, records the
 * findings in collections sorted by kind, and turns them into messages and language-model text.
 * CheckData finds the CANopen managers in the primary project and calls CheckAndShowErrors for
 * each one. That method runs CheckErrors with every check enabled and then ShowErrors. CheckErrors
 * rebuilds the shared state (node IDs, COB-IDs, heartbeat producers, baud rate support, timing
 * errors and features) on each call, so the public getters show only the most recent call.
 * GetUnusedNodeId and GetFreeNodeIDs rerun CheckErrors with only the node-ID check and read the
 * node-ID map it leaves behind. SetDefaultSettings works on its own and copies manager defaults
 * into one remote device's host parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Windows.Forms;

using PELTELOR.ElreVia;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;

using PELTELOR.ElreVia.EdsFiles;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// An instance keeps the results of its most recent CheckErrors run in fields. CheckData later
    /// replaces the features with the merge over the managers whose PLC runs the active
    /// application. Run a check before reading DoubleNodeIdbyName, HeartbeatProducer, GetNodeIDInfo
    /// or the error lists, because several of them are null or empty until then.
    /// </summary>
    public class CheckCANbusSettings
    {
        /// <summary>
        /// Master baud rate, read at the start of a check. It stays 0 when the baud rate check is
        /// off or the read fails, and 0 skips the final not-allowed-rate check.
        /// </summary>
        uint _uiBaudrate = 0;
        /// <summary>
        /// Maps each allowed baud rate to a comma-separated list of the remote device names that
        /// report the rate as unsupported. An empty string means no visited device objected to that
        /// rate.
        /// </summary>
        private Hashtable _htBaudrates = new Hashtable();        
        /// <summary>
        /// Maps a node ID that more than one holder claims to its single NODEID error. The error's
        /// second parameter grows with each further holder's name.
        /// </summary>
        private Hashtable _htDoubledID = new Hashtable();
        /// <summary>
        /// Maps a masked COB-ID to its DUPLICATE_COBID error. The error's affected list collects
        /// every PDO after the first that uses that COB-ID.
        /// </summary>
        private Hashtable _htDoubleCobID = new Hashtable();
        /// <summary>
        /// Uses the error object as the key and the masked COB-ID as the value. ShowErrors reads
        /// the keys.
        /// </summary>
        private Hashtable _htWrongCobID = new Hashtable();
        /// <summary>
        /// Maps a node ID to the device that owns it. Entries cover the manager's own ID, a manager
        /// heartbeat ID that differs from it, the first remote device at each ID, and extra SDO
        /// channel IDs, which point at the channel owner's info.
        /// </summary>
        private Dictionary<uint, NodeIDInfo> _dtNodeIDInfo;
        /// <summary>
        /// Maps display name to node ID for every holder of a doubled ID. The list is sorted by
        /// name, and Add requires each name to be new.
        /// </summary>
        private SortedList _lAllDoubleId = new SortedList();
        /// <summary>
        /// Holds at most one entry, under the key true. That entry is the error listing all sync
        /// producers found in a run once a second one appears.
        /// </summary>
        private SortedList _htMultipleConsumers = new SortedList();
        /// <summary>
        /// Timing findings such as cycle-time mismatches and heartbeat consumer times not above the
        /// producer time. ShowErrors follows them with one summary message.
        /// </summary>
        private List<TimingError> _liTimingErrors = new List<TimingError>();
        /// <summary>
        /// Findings that are not timing related: wrong or not allowed baud rates, heartbeat
        /// consumers without a producer, and consumers that watch themselves.
        /// </summary>
        private List<CANErrors> _liGenericErrors = new List<CANErrors>();
        /// <summary>
        /// Records the first enabled TPDO seen for each masked COB-ID across the whole run.
        /// Together with the RPDO map it decides whether a later PDO is a duplicate.
        /// </summary>
        private Dictionary<uint, PDO> _dtTPDOByCOBID;
        private Dictionary<uint, PDO> _dtRPDOByCOBID;
        /// <summary>
        /// Maps node ID to heartbeat producer settings, taken from managers and remote devices. The
        /// deferred consumer matching reads it.
        /// </summary>
        private Dictionary<uint, HeartbeatProducingParameter> _dtHeartbeatProducer;

        private Dictionary<uint, List<HeartbeatConsumingParameter>> _dtHeartbeatConsumer;
        /// <summary>
        /// Bus task cycle time of the manager being processed, in microseconds. It is reset to 0
        /// for each object walked, and 0 turns off most timing comparisons.
        /// </summary>
        private long _lCycleTime = 0;
        /// <summary>
        /// Feature flags of the bus. CheckErrors creates a fresh set, and CheckData replaces it
        /// with the merged result.
        /// </summary>
        private CANFeatures _features;
        /// <summary>
        /// Language-model text of the findings. ShowErrors appends to it only when asked to, and
        /// CheckData resets it.
        /// </summary>
        private string _stError = string.Empty;
        /// <summary>
        /// Set only when a remote device is configured as sync producer. A producing manager does
        /// not set it.
        /// </summary>
        private bool _bSyncProducerAvailable = false;

        /// <summary>
        /// Chooses which checks CheckErrors runs, and a new value has all four flags false. The
        /// heartbeat producer and consumer blocks run when either the timing flag or the node-ID
        /// flag is set, so node-ID-only runs still fill HeartbeatProducer and queue consumers.
        /// </summary>
        public struct CheckSpecification
        {
            public bool bNodeIDCheck;
            public bool bTimingCheck;
            public bool bCOBIDCheck;
            public bool bBaudrateCheck;
        }

        public CheckCANbusSettings()
        { }

        /// <summary>
        /// Empties the collections and then drops them. After this call CheckErrors and ShowErrors
        /// would meet null collections, so the instance must not be checked again. The node-ID, PDO
        /// and heartbeat dictionaries are left as they are.
        /// </summary>
        public void Dispose()
        {
            _htBaudrates.Clear();
            _htDoubledID.Clear();
            _htDoubleCobID.Clear();
            _htWrongCobID.Clear();
            _lAllDoubleId.Clear();
            _htMultipleConsumers.Clear();
            _liTimingErrors.Clear();
            _liGenericErrors.Clear();
            _htBaudrates = null;
            _htDoubledID = null;
            _htDoubleCobID = null;
            _htWrongCobID = null;
            _lAllDoubleId = null;
            _htMultipleConsumers = null;
            _liTimingErrors = null;
            _liGenericErrors = null;
        }



        /// <summary>
        /// Returns the NodeIDInfo for the given id or null if there is no NodeIDInfo available.
        /// </summary>
        public NodeIDInfo GetNodeIDInfo(uint uiNodeID)
        {
            NodeIDInfo nodeidinfo = null;
            // The map is created only once CheckErrors runs for a project with a non-negative
            // handle. Before that, every ID returns null.
            if (_dtNodeIDInfo != null)
            {
                _dtNodeIDInfo.TryGetValue(uiNodeID, out nodeidinfo);
            }
            return nodeidinfo;
        }



        /// <summary>
        /// Returns the producer parameter for all heartbeat producers in the network.
        /// The key of the returned dictionary is the nodeid.
        /// </summary>
        public Dictionary<uint, HeartbeatProducingParameter> HeartbeatProducer
        {
            get
            {
                // Null until CheckErrors runs. Managers add their producer with Add when the
                // producer time is nonzero. A remote device adds its entry only when the time is
                // nonzero and its node ID is not yet present.
                return _dtHeartbeatProducer;
            }
        }



        /// <summary>
        /// Returns the features of the network.
        /// </summary>
        public CANFeatures Features
        {
            get
            {
                // Each CheckErrors call replaces this with a fresh instance, and CheckData then
                // replaces it with the merge over the counted managers. Its meaning therefore
                // depends on which method ran last.
                return _features;
            }
        }

        /// <summary>
        /// Returns all devices with a double node id. The Key = device name, the value = Node id
        /// </summary>
        public SortedList DoubleNodeIdbyName
        {
            get
            {
                // Keys are display names: the first holder's identifier text, further device
                // names, or a device name with an SDO channel suffix. Values are the shared node
                // IDs.
                return _lAllDoubleId;
            }
        }

        /// <summary>
        /// Returns all devices with a double node id. The Key = node id, the value = list of equally addressed devices/SDO channels
        /// </summary>
        public SortedList<uint, List<string>> DoubleNodeIdByNodeID
        {
            get
            {
                // Turns the name-to-ID list into an ID-to-names list. For example {A:5, B:5, C:9}
                // gives 5 -> [A, B] and 9 -> [C], with the names in the source list's sorted
                // order. A new list is built on every read, so changes to it never reach this
                // object.
                SortedList<uint, List<string>> slBlaBlaByNodeID = new SortedList<uint, List<string>>();
                if (_lAllDoubleId != null)
                {
                    List<string> lsDeviceNames;
                    foreach (DictionaryEntry node in DoubleNodeIdbyName)
                    {
                        // An ID gets its list the first time it appears, and later names with the
                        // same ID are appended to that list.
                        if (!slBlaBlaByNodeID.TryGetValue((uint)node.Value, out lsDeviceNames))
                        {
                            lsDeviceNames = new List<string>();
                            slBlaBlaByNodeID.Add((uint)node.Value, lsDeviceNames);
                        }
                        lsDeviceNames.Add((string)node.Key);
                    }
                }
                return slBlaBlaByNodeID;
            }
        }

        public Hashtable htWrongCobID
        {
            get
            {
                // The keys are PDOCOBIDError objects for reserved COB-IDs and the values are the
                // masked COB-IDs.
                return _htWrongCobID;
            }
        }

        public Hashtable htDoubleCobID
        {
            get
            {
                // Keyed by masked COB-ID. Each value is one error whose affected-PDO list gathers
                // every PDO that hit an already used COB-ID.
                return _htDoubleCobID;
            }
        }

        public List<TimingError> liTimingErrors
        {
            get
            {
                // Filled during CheckErrors and emptied only at the start of the next CheckErrors
                // call.
                return _liTimingErrors;
            }
        }

        public long CycleTime
        {
            get
            {
                // Holds the cycle time of the last object walked, in microseconds. Because it is
                // reset to 0 before each object, after a run it shows only the final one.
                return _lCycleTime;
            }
        }

        public bool SyncProducerAvailable
        {
            get
            {
                // True when any remote device under a walked manager is configured as sync
                // producer.
                return _bSyncProducerAvailable;
            }
        }

        private void CheckAndShowErrors(IDeviceObject masterdevice, bool bCreateLanguageModel)
        {
            // Runs all four checks and then publishes the findings. ShowErrors must come second
            // because it only reads what CheckErrors collected.
            CheckCANbusSettings.CheckSpecification checks = new CheckSpecification();
            checks.bBaudrateCheck = true;
            checks.bCOBIDCheck = true;
            checks.bNodeIDCheck = true;
            checks.bTimingCheck = true;

            CheckErrors(masterdevice, checks);
            ShowErrors(masterdevice, bCreateLanguageModel);
        }

        /// <summary>
        /// Checks all avaible slave devices and its settings and saves all invalidity in hashtables.
        /// </summary>
        /// <param name="masterdevice">The canbus controller device</param>
        public void CheckErrors(IDeviceObject masterdevice, CheckCANbusSettings.CheckSpecification checks)
        {
            // Walks the bus under masterdevice in one pass. It resolves the manager objects,
            // registers each manager's own settings, visits every remote device under it, and then
            // matches the queued heartbeat consumers against the producers found. Results land in
            // the shared fields and nothing is returned. A negative project handle leaves all
            // state as it was, apart from a fresh feature set.
            CANConfigurationManager configManager = new CANConfigurationManager();
            _features = new CANFeatures();
            string stLanguageModel;
            object objValue = null;
            TypeClass iConstType = default(TypeClass);

            int iProjectHandle = masterdevice.MetaObject.ProjectHandle;

            // A negative handle skips the whole check, so the collections keep the results of any
            // earlier run.
            if (iProjectHandle >= 0)
            {
                IConverterFromIEC iConverter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

                stLanguageModel = string.Empty;

                // All result collections are rebuilt or cleared here. Without this, results from
                // an earlier run, for example one made by GetFreeNodeIDs, would mix with this one.
                _dtHeartbeatProducer = new Dictionary<uint, HeartbeatProducingParameter>();
                _dtHeartbeatConsumer = new Dictionary<uint, List<HeartbeatConsumingParameter>>();
                _dtNodeIDInfo = new Dictionary<uint, NodeIDInfo>();
                _dtTPDOByCOBID = new Dictionary<uint, PDO>();
                _dtRPDOByCOBID = new Dictionary<uint, PDO>();

                _htBaudrates.Clear();
                _htDoubledID.Clear();
                _htWrongCobID.Clear();
                _lAllDoubleId.Clear();
                _htMultipleConsumers.Clear();

                _bSyncProducerAvailable = false;
                _uiBaudrate = 0;

                _htDoubleCobID.Clear();
                _liTimingErrors.Clear();
                _liGenericErrors.Clear();

                // Seeds the nine accepted rates with empty name lists. During the walk each remote
                // device that reports a rate as unsupported appends its name, so an entry still
                // empty at the end means every visited device supports that rate.
                _htBaudrates.Add((uint)10, string.Empty);
                _htBaudrates.Add((uint)20, string.Empty);
                _htBaudrates.Add((uint)50, string.Empty);
                _htBaudrates.Add((uint)100, string.Empty);
                _htBaudrates.Add((uint)125, string.Empty);
                _htBaudrates.Add((uint)250, string.Empty);
                _htBaudrates.Add((uint)500, string.Empty);
                _htBaudrates.Add((uint)800, string.Empty);
                _htBaudrates.Add((uint)1000, string.Empty);

                // A failure to read the master rate is swallowed and leaves 0. That 0 later skips
                // the final not-allowed-rate check.
                if (checks.bBaudrateCheck)
                {
                    try
                    {
                        _uiBaudrate = CANHelper.GetBaudrate(masterdevice);
                    }
                    catch
                    { }
                }

                Guid[] subObjects = null;

                // Finds the manager objects to walk. A CAN-type master lists them directly as its
                // children. Otherwise the first explicit connector child of CAN type supplies
                // them. A master that is itself a CANopen manager overrides both and is checked
                // alone.
                if (masterdevice.DeviceIdentification.Type == CANConstants.CAN_TYPE)
                {
                    subObjects = masterdevice.MetaObject.SubObjectGuids;
                }

                if (subObjects == null)
                {
                    IMetaObject metaObject = null;
                    foreach (Guid possibleRealSlaveGuid in masterdevice.MetaObject.SubObjectGuids)
                    {
                        // Children that cannot be read are passed over, and the search stops at
                        // the first connector of CAN type.
                        metaObject = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, possibleRealSlaveGuid);

                        if (metaObject != null && (metaObject.Object is IExplicitConnector))
                        {
                            IExplicitConnector connector = metaObject.Object as IExplicitConnector;

                            if (connector.ModuleType == CANConstants.CAN_TYPE)
                            {
                                subObjects = metaObject.SubObjectGuids;
                                break;
                            }
                        }
                    }
                }

                if (masterdevice.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
                {
                    subObjects = new Guid[1] { masterdevice.MetaObject.ObjectGuid };
                }

                // When no CAN child is found, the method returns with all collections cleared and
                // empty.
                if (subObjects == null)
                {
                    return;
                }

                // Only entries that turn out to be CANopen managers are processed. Other entries
                // only reset the cycle time and the feature defaults.
                foreach (Guid guid in subObjects)
                {
                    IMetaObject metaDevice = null;
                    metaDevice = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, guid);

                    if (metaDevice != null)
                    {
                        // An object open in a device editor is read from that editor, so unsaved
                        // edits are checked. If the editor for the GUID is not a device editor
                        // frame, the stored object is used instead.
                        IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors();
                        bool bEditor = false;
                        IDeviceEditorFrame deviceEditor = null;
                        IDeviceObject device = null;

                        foreach (IEditor editor in editors)
                        {
                            if (editor.ObjectGuid == guid)
                            {
                                deviceEditor = editor as IDeviceEditorFrame;

                                if (deviceEditor == null)
                                {
                                    break;
                                }

                                bEditor = true;
                                break;
                            }
                        }

                        if (!bEditor)
                        {
                            device = metaDevice.Object as IDeviceObject;
                        }
                        else
                        {
                            device = deviceEditor.GetDeviceObject(false);
                        }

                        // Reset for each object so that a non-manager entry leaves the cycle time
                        // at 0 instead of the previous manager's value.
                        _lCycleTime = 0;

                        // Both features default to on for each object walked. Only the manager's
                        // disable parameters below can switch them off.
                        _features.bConditionalCompile = true;
                        _features.bDiagStrings = true;

                        if (device != null && device.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
                        {
                            // This node ID info is used again below when the manager's heartbeat
                            // ID differs from its own ID, so both IDs resolve to the manager.
                            NodeIDInfo managerNodeIDInfo = new NodeIDInfo();
                            managerNodeIDInfo.eDeviceType = CANopenDeviceType.CANOPEN_MANAGER;
                            // The manager's own node ID is registered with Add, before any of its
                            // remote devices are looked at, so it claims that ID first.
                            managerNodeIDInfo.uiNodeID = CANConfigurationManager.GetNodeID(device);
                            managerNodeIDInfo.metadevice = metaDevice;
                            _dtNodeIDInfo.Add(managerNodeIDInfo.uiNodeID, managerNodeIDInfo);

                            // Cycle time of the bus task that drives this manager. Every timing
                            // comparison below uses it.
                            _lCycleTime = CANHelper.GetBusTaskCycleTime(device as IDeviceObject2);
                            
                            IConnector connector = CANHelper.GetCANManagerConnector(device);
                            if (connector != null)
                            {
                                // A disable parameter that parses as true switches the matching
                                // feature off. A missing or unparsable value leaves the feature
                                // on, because TryParse then yields false.
                                if (connector.HostParameterSet.Contains(CANConstants.CAN_DISABLE_CONDITIONALCOMPILE))
                                {
                                    string stValue = (connector.HostParameterSet.GetParameter(CANConstants.CAN_DISABLE_CONDITIONALCOMPILE) as IDataElement).Value;
                                    bool bConditionalCompile;
                                    bool.TryParse(stValue, out bConditionalCompile);
                                    if (bConditionalCompile)
                                    {
                                        _features.bConditionalCompile = false;
                                    }
                                }
                                if (connector.HostParameterSet.Contains(CANConstants.CAN_DISABLE_DIAGSTRINGS))
                                {
                                    string stValue = (connector.HostParameterSet.GetParameter(CANConstants.CAN_DISABLE_DIAGSTRINGS) as IDataElement).Value;
                                    bool bDiagString;
                                    bool.TryParse(stValue, out bDiagString);
                                    if (bDiagString)
                                    {
                                        _features.bDiagStrings = false;
                                    }
                                }                                   


                                SyncParameter syncParam;
                                // When the manager produces sync, its name is stored as the first
                                // known sync producer. Any remote device that also produces sync
                                // is then reported together with it.
                                if (configManager.ReadSyncParameter(device, out syncParam))
                                {
                                    if (syncParam.eSyncType == SyncType.SYNC_PRODUCING)
                                    {
                                        stLanguageModel = metaDevice.Name;
                                        _features.bSyncProducing = true;

                                        // check cycle time
                                        if (checks.bTimingCheck && CANopenCustomization.SyncCycleTimeCheck)
                                        {
                                            // The sync cycle time is compared with the bus cycle
                                            // without multiplying by 1000, unlike the heartbeat,
                                            // TIME and guard checks below. Only the displayed
                                            // cycle is divided by 1000.
                                            long lError = syncParam.uiSyncCycleTime;

                                            // An error is raised when the time is not a whole
                                            // multiple of the cycle or is shorter than it. With a
                                            // cycle of 10000, a sync time of 25000 leaves
                                            // remainder 5000 and is reported, while 20000 passes.
                                            if (_lCycleTime != 0 && (lError % _lCycleTime != 0 || _lCycleTime > lError))
                                            {
                                                _liTimingErrors.Add(new TimingError(TimingError.TimingErrorType.SYNC_TIME, metaDevice.ObjectGuid, metaDevice.Name, (syncParam.uiSyncCycleTime).ToString(), (_lCycleTime / 1000).ToString()));
                                            }
                                        }
                                    }
                                }



                                HeartbeatProducingParameter heartbeatProdParameter;
                                // The manager's heartbeat is read whatever checks are selected.
                                // Only the timing comparison depends on bTimingCheck.
                                if (configManager.ReadHeartbeatProducingParameter(device, out heartbeatProdParameter))
                                {
                                    if (heartbeatProdParameter.uiProducerTime != 0)
                                    {
                                        // Only producers with a nonzero time are registered. Add
                                        // requires that the node ID is not present yet.
                                        _dtHeartbeatProducer.Add(heartbeatProdParameter.uiNodeID, heartbeatProdParameter);
                                        // A heartbeat node ID that differs from the manager's own
                                        // ID is also marked as taken by the manager, so free-ID
                                        // searches skip it.
                                        if (heartbeatProdParameter.uiNodeID != managerNodeIDInfo.uiNodeID)
                                        {
                                            _dtNodeIDInfo.Add(heartbeatProdParameter.uiNodeID, managerNodeIDInfo);
                                        }

                                        if (checks.bTimingCheck)
                                        {
                                            if (_lCycleTime != 0)
                                            {
                                                // cycle time is 4 Bytes in MS. We need us. That is the reason for the wrong unit.
                                                long lError = heartbeatProdParameter.uiProducerTime;
                                                // Example: a producer time of 100 becomes 100000.
                                                // With a cycle of 10000 the remainder is 0 and no
                                                // error results. With a cycle of 30000 the remainder
                                                // is 10000, and an error showing 100 and 30 is
                                                // added.
                                                lError *= 1000;

                                                if (lError % _lCycleTime != 0 || _lCycleTime > lError)
                                                {
                                                    _liTimingErrors.Add(new TimingError(TimingError.TimingErrorType.HEARTBEAT_PRODUCING_TIME, metaDevice.ObjectGuid, metaDevice.Name, (heartbeatProdParameter.uiProducerTime).ToString(), (_lCycleTime / 1000).ToString()));
                                                }
                                            }
                                        }
                                        _features.bHeartbeatProducing = true;
                                    }
                                }

                                if (checks.bTimingCheck)
                                {
                                    UInt32 uiTimeProducerTime = 0;
                                    // The TIME producer is read only when timing checks are on.
                                    // Its feature flag is set for any nonzero time, even if the
                                    // comparison then fails.
                                    if (configManager.ReadTIMEProducerTime(device, out uiTimeProducerTime))
                                    {
                                        if (uiTimeProducerTime != 0)
                                        {
                                            _features.bTimeProducing = true;

                                            // When the cycle time is 0, the modulo throws a
                                            // DivideByZeroException, which the empty catch
                                            // absorbs, so no error is recorded.
                                            try
                                            {
                                                // Time Producer Time is given in milliseconds
                                                long lError = 1000 * uiTimeProducerTime;

                                                if (lError % _lCycleTime != 0 || _lCycleTime > lError)
                                                {
                                                    _liTimingErrors.Add(new TimingError(TimingError.TimingErrorType.TIME_PRODUCING_TIME, metaDevice.ObjectGuid, metaDevice.Name, uiTimeProducerTime.ToString(), (_lCycleTime / 1000).ToString()));
                                                }
                                            }
                                            catch
                                            { }
                                        }
                                    }
                                }
                            }

                            // Device scan support comes from the manager. Each manager overwrites
                            // the flag, so the last one walked in a run decides it.
                            _features.bDeviceScan = CANHelper.IsDeviceScanSupported(device as IDeviceObject2);
                            // Heartbeat consumers of this manager's remote devices are collected
                            // here and resolved after the child loop. Resolving them later lets a
                            // consumer refer to a producer that appears later among the children.
                            List<KeyValuePair<IDeviceObject, HeartbeatConsumingParameter>> liDeferredConsumers = new List<KeyValuePair<IDeviceObject, HeartbeatConsumingParameter>>();

                            // Visits every child of the manager. Only children whose object is a
                            // device of type REMOTE_DEVICE or SAFE_REMOTE_DEVICE are checked.
                            foreach (Guid subGuid in metaDevice.SubObjectGuids)
                            {
                                IMetaObject metaSlave = null;
                                metaSlave = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, subGuid);

                                // Every child GUID must resolve to a readable object here, because
                                // the result is used without a null test.
                                if (typeof(IDeviceObject).IsAssignableFrom((metaSlave.Object).GetType()))
                                {
                                    bEditor = false;
                                    deviceEditor = null;
                                    IDeviceObject slaveDevice = null;

                                    // Same editor lookup as for the managers: an open device
                                    // editor supplies its in-memory device object.
                                    foreach (IEditor editor in editors)
                                    {
                                        if (editor.ObjectGuid == subGuid)
                                        {
                                            deviceEditor = editor as IDeviceEditorFrame;

                                            if (deviceEditor == null)
                                            {
                                                break;
                                            }

                                            bEditor = true;
                                            break;
                                        }
                                    }

                                    if (!bEditor)
                                    {
                                        slaveDevice = metaSlave.Object as IDeviceObject;
                                    }
                                    else
                                    {
                                        slaveDevice = deviceEditor.GetDeviceObject(false);
                                    }

                                    // Devices of any other type are skipped entirely, including by
                                    // the COB-ID, baud rate and modular checks.
                                    if (slaveDevice.DeviceIdentification.Type == CANConstants.REMOTE_DEVICE || slaveDevice.DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE)
                                    {
                                        // The first remote device at a node ID owns that ID in the
                                        // map. Later devices only set bAlreadyInDictionary, which
                                        // the node-ID check uses to report the clash.
                                        UInt32 uiNodeID = CANConfigurationManager.GetNodeID(slaveDevice);

                                        bool bAlreadyInDictionary = false;

                                        NodeIDInfo slaveNodeIDInfo = new NodeIDInfo();
                                        slaveNodeIDInfo.eDeviceType = CANopenDeviceType.CANOPEN_REMOTEDEVICE;
                                        slaveNodeIDInfo.uiNodeID = uiNodeID;
                                        slaveNodeIDInfo.metadevice = metaSlave;

                                        if (!_dtNodeIDInfo.ContainsKey(uiNodeID))
                                        {
                                            _dtNodeIDInfo.Add(uiNodeID, slaveNodeIDInfo);
                                        }
                                        else
                                        {
                                            bAlreadyInDictionary = true;
                                        }

                                        // The COB-ID maps live for the whole run, so clashes
                                        // between PDOs of devices under different managers are
                                        // reported too.
                                        if (checks.bCOBIDCheck)
                                        {
                                            List<PDO> pdos;

                                            pdos = CobIDHelper.GetAllCobIDFromDevice(slaveDevice);
                                            // For each PDO, the mask clears bit 30 and keeps bit
                                            // 31. So 0x40000181 becomes 0x181 and is checked,
                                            // while 0x80000181 keeps bit 31 and is skipped as
                                            // disabled.
                                            foreach (PDO thisPDO in pdos)
                                            {
                                                PDO doublecobidpdo = new PDO();
                                                bool bAlreadyFound = false;

                                                // get rid of the unwanted bits. Bit 31 : occupied, Bit 30 : 11-Bit-Indentifier
                                                UInt32 uiCobID = thisPDO.pdodata.uiCobID & 0xBFFFFFFF;

                                                // Bit 31 equals 1 -> PDO is turned off
                                                if ((uiCobID & 0x80000000) == 0)
                                                {
                                                    // Reserved COBIDs
                                                    if (!CobIDHelper.CheckPDOCobID(uiCobID))
                                                    {
                                                        // Reserved COB-IDs are recorded with a new error
                                                        // object as the key, naming the manager's GUID as
                                                        // source. Whether ContainsKey ever finds a match
                                                        // depends on how that error type defines equality.
                                                        PDOCOBIDError tempCobIDError = new PDOCOBIDError(PDOCOBIDError.PDOCOBIDErrorType.INVALID_COBID, guid);
                                                        tempCobIDError.lAffectedPDOs.Add(thisPDO);
                                                        if (!_htWrongCobID.ContainsKey(tempCobIDError))
                                                        {
                                                            _htWrongCobID.Add(tempCobIDError, uiCobID);
                                                        }
                                                    }


                                                    // A COB-ID is a duplicate when any earlier enabled
                                                    // PDO holds it, whether a TPDO or an RPDO. The first
                                                    // PDO claims the map entry, and only later PDOs are
                                                    // reported.
                                                    if (thisPDO.Type == PDOType.TPDO)
                                                    {
                                                        if (!_dtTPDOByCOBID.ContainsKey(uiCobID))
                                                        {
                                                            _dtTPDOByCOBID[uiCobID] = thisPDO;
                                                            if (_dtRPDOByCOBID.ContainsKey(uiCobID))
                                                            {
                                                                bAlreadyFound = true;
                                                                doublecobidpdo = _dtRPDOByCOBID[uiCobID];
                                                            }
                                                        }
                                                        else
                                                        {
                                                            bAlreadyFound = true;
                                                            doublecobidpdo = _dtTPDOByCOBID[uiCobID];
                                                        }
                                                    }
                                                    else if (!_dtRPDOByCOBID.ContainsKey(uiCobID))
                                                    {
                                                        _dtRPDOByCOBID[uiCobID] = thisPDO;
                                                        if (_dtTPDOByCOBID.ContainsKey(uiCobID))
                                                        {
                                                            bAlreadyFound = true;
                                                            doublecobidpdo = _dtTPDOByCOBID[uiCobID];
                                                        }
                                                    }
                                                    else
                                                    {
                                                        bAlreadyFound = true;
                                                        doublecobidpdo = _dtRPDOByCOBID[uiCobID];
                                                    }

                                                    // One DUPLICATE_COBID error is created per COB-ID at
                                                    // the first clash, and every later clashing PDO is
                                                    // added to its affected list.
                                                    if (bAlreadyFound)
                                                    {
                                                        if (!_htDoubleCobID.ContainsKey(uiCobID))
                                                        {
                                                            PDOCOBIDError cobidError = new PDOCOBIDError(PDOCOBIDError.PDOCOBIDErrorType.DUPLICATE_COBID, guid);
                                                            _htDoubleCobID.Add(uiCobID, cobidError);
                                                        }
                                                        (_htDoubleCobID[uiCobID] as PDOCOBIDError).lAffectedPDOs.Add(thisPDO);
                                                    }

                                                    // Transmission types below 253 mark the bus as using
                                                    // synchronous PDOs, and 253 and above as using
                                                    // asynchronous ones. Only enabled PDOs count.
                                                    if (thisPDO.pdodata.usTransmissionType < 253)
                                                    {
                                                        _features.bSyncPDOs = true;
                                                    }
                                                    else
                                                    {
                                                        _features.bAsyncPDOs = true;
                                                    }
                                                }
                                            }
                                        }

                                        // check CANopen features for baudrates
                                        SupportedFunctions suppFunctions;
                                        // Read for every remote device whatever checks are
                                        // selected. Its baud rate table feeds the rate check, and
                                        // its heartbeat producing flag gates the heartbeat read
                                        // below.
                                        suppFunctions = CANHelper.GetSupportedFunctions(slaveDevice);

                                        foreach (KeyValuePair<uint, bool> pair in suppFunctions.dtBaudrateSupported)
                                        {
                                            if (!pair.Value)
                                            {
                                                // Builds a comma list for each rate. For example,
                                                // devices A and then B that both lack rate 800 give
                                                // "A, B".
                                                if (!string.IsNullOrEmpty(_htBaudrates[pair.Key] as string)) 
                                                {
                                                    _htBaudrates[pair.Key] = _htBaudrates[pair.Key] + ", ";
                                                }
                                                _htBaudrates[pair.Key] = _htBaudrates[pair.Key] + metaSlave.Name;
                                            }
                                        }

                                        IConnector remoteDeviceConnector;
                                        // All further checks on this device need the remote device
                                        // connector. Without it, only the COB-ID, baud rate
                                        // support and modular device steps apply.
                                        remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(slaveDevice);
                                        if (remoteDeviceConnector != null)
                                        {
                                            SyncParameter slaveSyncParam;
                                            if (configManager.ReadSyncParameter(slaveDevice, out slaveSyncParam))
                                            {
                                                // stLanguageModel is shared across all managers of
                                                // the run and holds the first sync producer's name.
                                                // The second producer anywhere in the run therefore
                                                // creates the MULTIPLE_SYNCCONSUMER error.
                                                if (slaveSyncParam.eSyncType == SyncType.SYNC_PRODUCING)
                                                {
                                                    _bSyncProducerAvailable = true;

                                                    if (stLanguageModel != string.Empty)
                                                    {
                                                        if (_htMultipleConsumers.Count == 0)
                                                        {
                                                            CANErrors errorMessage = new CANErrors(CANErrors.CANErrorType.MULTIPLE_SYNCCONSUMER, metaSlave.ObjectGuid, new string[] { stLanguageModel });
                                                            _htMultipleConsumers.Add(true, errorMessage);
                                                        }

                                                        string[] astDeviceNames;
                                                        astDeviceNames = (_htMultipleConsumers[true] as CANErrors).Params;
                                                        // Example: manager M produces sync, then slaves S1
                                                        // and S2 also do. The error starts as "M", becomes
                                                        // "M, S1" and then "M, S1, S2". Without a producing
                                                        // manager, the first slave takes M's place.
                                                        astDeviceNames[0] = astDeviceNames[0] + ", " + metaSlave.Name;
                                                    }
                                                    else
                                                    {
                                                        stLanguageModel = metaSlave.Name;
                                                    }

                                                }
                                            }

                                            // check for double slave ids
                                            if (checks.bNodeIDCheck)
                                            {
                                                try
                                                {
                                                    // Exceptions in this block, such as SortedList.Add
                                                    // meeting a name already present, are discarded, and
                                                    // the SDO channel check below still runs.
                                                    if (bAlreadyInDictionary)
                                                    {
                                                        if (!_htDoubledID.ContainsKey(uiNodeID))
                                                        {
                                                            // The first clash on an ID creates the error from
                                                            // the ID and the first holder's identifier text, and
                                                            // adds that identifier to the name list.
                                                            string st = _dtNodeIDInfo[uiNodeID].GetNodeIDIdentifier(uiNodeID);
                                                            CANErrors errorMessage = new CANErrors(CANErrors.CANErrorType.NODEID, metaDevice.ObjectGuid, new string[] { uiNodeID.ToString(), st });
                                                            _htDoubledID.Add(uiNodeID, errorMessage);
                                                            _lAllDoubleId.Add(st, uiNodeID);
                                                        }

                                                        string[] astDeviceNames;
                                                        astDeviceNames = (_htDoubledID[uiNodeID] as CANErrors).Params;
                                                        // Example: A, B and C all at node 5 give one error
                                                        // whose second parameter reads A's identifier
                                                        // followed by ", B, C", plus three entries in the
                                                        // name list.
                                                        astDeviceNames[1] = astDeviceNames[1] + ", " + metaSlave.Name;
                                                        _lAllDoubleId.Add(metaSlave.Name, uiNodeID);
                                                    }

                                                }
                                                catch
                                                { }


                                                // check if sdo channels are double specified
                                                if (remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH))
                                                {
                                                    int iConfigLength = 0;
                                                    byte[] byAdditionalNodeIds = null;
                                                    string stValue = (remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH) as IDataElement).Value;
                                                    // The channel count is parsed as an IEC integer. A
                                                    // count of 0 or less skips the channel list.
                                                    iConverter.GetInteger(stValue, ref objValue, ref iConstType);

                                                    iConfigLength = Convert.ToInt32(objValue);
                                                    if (iConfigLength > 0 && remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
                                                    {
                                                        stValue = (remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIG) as IDataElement).Value;
                                                        // Turns the configured value into iConfigLength
                                                        // bytes, one extra node ID per SDO channel. A null
                                                        // result skips the list.
                                                        byAdditionalNodeIds = ConvertHelper.ConvertStringToArray(stValue, iConfigLength);
                                                        if (byAdditionalNodeIds != null)
                                                        {
                                                            // Channel numbering starts at 2 and advances for
                                                            // every byte, including skipped ones. For example,
                                                            // bytes 0, 20 and 200 check only node 20, as channel
                                                            // 3, because 0 and 200 lie outside 1 to 127.
                                                            int iChannelIndex = 2;
                                                            foreach (byte nodeid in byAdditionalNodeIds)
                                                            {
                                                                if (nodeid > 0 && nodeid < 128)
                                                                {
                                                                    NodeIDInfo idInfo;
                                                                    if (!_dtNodeIDInfo.TryGetValue(nodeid, out idInfo))
                                                                    {
                                                                        // A free ID is claimed for this device. Its channel
                                                                        // map records the ID and the channel number, and the
                                                                        // node-ID map points the ID at the device's info.
                                                                        slaveNodeIDInfo.dtSDOChannelsByNodeID.Add(nodeid, (uint)iChannelIndex);
                                                                        _dtNodeIDInfo.Add(nodeid, slaveNodeIDInfo);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (!_htDoubledID.ContainsKey((uint)nodeid))
                                                                        {
                                                                            string st = _dtNodeIDInfo[nodeid].GetNodeIDIdentifier(nodeid);
                                                                            CANErrors errorMessage = new CANErrors(CANErrors.CANErrorType.NODEID, metaDevice.ObjectGuid, new string[] { nodeid.ToString(), st });
                                                                            _htDoubledID.Add((uint)nodeid, errorMessage);
                                                                            _lAllDoubleId.Add(st, (uint)nodeid);
                                                                        }

                                                                        string[] astDeviceNames = (_htDoubledID[(uint)nodeid] as CANErrors).Params;
                                                                        // A clashing channel is listed as the device name
                                                                        // with an SDO channel suffix, both in the error text
                                                                        // and in the name list.
                                                                        astDeviceNames[1] = astDeviceNames[1] + ", " + metaSlave.Name + " (" + Strings.SDOChannel + " " + iChannelIndex + ")";
                                                                        _lAllDoubleId.Add(metaSlave.Name + " (" + Strings.SDOChannel + " " + iChannelIndex + ")", (uint)nodeid);
                                                                    }
                                                                }
                                                                ++iChannelIndex;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Heartbeat producers are gathered in node-ID-only
                                            // runs too, because consumer matching later reads the
                                            // producer map.
                                            if (checks.bTimingCheck || checks.bNodeIDCheck)
                                            {
                                                // Check the Heartbeats
                                                if (suppFunctions.bHeartbeatProducing && remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
                                                {
                                                    HeartbeatProducingParameter slaveProducerParameter = new HeartbeatProducingParameter();

                                                    slaveProducerParameter.uiNodeID = uiNodeID;


                                                    IParameter parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME);
                                                    // An empty value skips the device. An unparsable
                                                    // value leaves the producer time at 0, which also
                                                    // skips registration.
                                                    if (!String.IsNullOrEmpty(parameter.Value))
                                                    {
                                                        uint.TryParse(parameter.Value, out slaveProducerParameter.uiProducerTime);

                                                        // check for timing errors
                                                        if (checks.bTimingCheck && _lCycleTime != 0)
                                                        {
                                                            // A uint multiplied by an int is computed as long,
                                                            // so large producer times do not wrap. A time of
                                                            // zero is not compared.
                                                            long lError = slaveProducerParameter.uiProducerTime * 1000;
                                                            if (lError != 0)
                                                            {
                                                                if (lError % _lCycleTime != 0 || _lCycleTime > lError)
                                                                {
                                                                    _liTimingErrors.Add(new TimingError(TimingError.TimingErrorType.HEARTBEAT_PRODUCING_TIME, slaveDevice.MetaObject.ObjectGuid, slaveDevice.MetaObject.Name, (slaveProducerParameter.uiProducerTime).ToString(), (_lCycleTime / 1000).ToString()));
                                                                }
                                                            }
                                                        }

                                                        if (slaveProducerParameter.uiProducerTime != 0)
                                                        {
                                                            _features.bHeartbeat = true;

                                                            // The producer is registered once per node ID, so a
                                                            // manager entry or an earlier device with the same
                                                            // ID keeps its place.
                                                            if (!_dtHeartbeatProducer.ContainsKey(uiNodeID))
                                                            {
                                                                _dtHeartbeatProducer.Add(uiNodeID, slaveProducerParameter);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (checks.bTimingCheck || checks.bNodeIDCheck)
                                            {
                                                // Check the Heartbeat Consumers
                                                List<HeartbeatConsumingParameter> liSlaveConsumerParameter;
                                                // Each consumer entry with a nonzero node ID is
                                                // either rejected because it watches the device
                                                // itself, or queued for matching after the child
                                                // loop.
                                                if (configManager.ReadHeartbeatConsumingParameter(slaveDevice, out liSlaveConsumerParameter))
                                                {
                                                    foreach (HeartbeatConsumingParameter slaveConsumerParameter in liSlaveConsumerParameter)
                                                    {
                                                        if (slaveConsumerParameter.uiNodeID != 0)
                                                        {
                                                            if (slaveConsumerParameter.uiNodeID == uiNodeID)
                                                            {
                                                                _liGenericErrors.Add(new CANErrors(CANErrors.CANErrorType.HEARTBEAT_CONSUMER_TO_ITSELF, slaveDevice.MetaObject.ObjectGuid, new string[] { slaveDevice.MetaObject.Name, uiNodeID.ToString() }));
                                                            }
                                                            else
                                                            {
                                                                liDeferredConsumers.Add(new KeyValuePair<IDeviceObject, HeartbeatConsumingParameter>(slaveDevice, slaveConsumerParameter));
                                                            }
                                                        }
                                                    }
                                                }

                                            }

                                            // check for wrong baudrate
                                            if (checks.bBaudrateCheck)
                                            {
                                                if (remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_CONFIGURED_BAUDRATE))
                                                {
                                                    IParameter parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CONFIGURED_BAUDRATE);
                                                    if (!String.IsNullOrEmpty(parameter.Value))
                                                    {
                                                        uint uiConfiguredBaudrate;
                                                        uiConfiguredBaudrate = 0;
                                                        uint.TryParse(parameter.Value, out uiConfiguredBaudrate);

                                                        if (uiConfiguredBaudrate != 0) // hack, this field was added later -> value 0
                                                        {


                                                            // Example: a master at 500 and a device configured
                                                            // for 250 give a WRONG_BAUDRATE error with 250 and
                                                            // 500.
                                                            if (_uiBaudrate != uiConfiguredBaudrate)
                                                            {
                                                                _liGenericErrors.Add(new CANErrors(CANErrors.CANErrorType.WRONG_BAUDRATE, slaveDevice.MetaObject.ObjectGuid, new string[] { slaveDevice.MetaObject.Name, uiConfiguredBaudrate.ToString(), _uiBaudrate.ToString() }));
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Check cycle time
                                            if (checks.bTimingCheck)
                                            {
                                                NodeguardingParameter nodeguardingParam;
                                                if (configManager.ReadNodeguardingParameter(slaveDevice, out nodeguardingParam))
                                                {
                                                    // Node guarding counts as configured only when both
                                                    // the guard time and the life time factor are
                                                    // positive. The feature flag is then set even if the
                                                    // timing comparison fails.
                                                    if (nodeguardingParam.uiGuardTime > 0 && nodeguardingParam.byLifeTimeFactor > 0)
                                                    {
                                                        if (_lCycleTime != 0)
                                                        {
                                                            // Example: a guard time of 150 becomes 150000.
                                                            // Against a cycle of 20000 it leaves remainder
                                                            // 10000, and a GUARD_TIME error showing 150 and 20
                                                            // is added.
                                                            long lError = nodeguardingParam.uiGuardTime * 1000; // Guard Time is given in ms not in us.

                                                            if (lError % _lCycleTime != 0 || _lCycleTime > lError)
                                                            {
                                                                _liTimingErrors.Add(new TimingError(TimingError.TimingErrorType.GUARD_TIME, slaveDevice.MetaObject.ObjectGuid, slaveDevice.MetaObject.Name, (lError / 1000).ToString(), (_lCycleTime / 1000).ToString()));
                                                            }
                                                        }
                                                        _features.bNodeguarding = true;
                                                    }
                                                }
                                            }
                                        }


                                        // Check if slave device is a modular device
                                        if (!_features.bModularDevices)
                                        {
                                            // Once one device qualifies, the modular-device search
                                            // stops for the rest of the run. A device qualifies
                                            // through a parent connector of module type 257 whose
                                            // interface begins with canopen.module in any letter
                                            // case and which has a variable adapter.
                                            foreach (IConnector slaveConnector in slaveDevice.Connectors)
                                            {
                                                if (slaveConnector.ModuleType == 257 && slaveConnector.ConnectorRole == ConnectorRole.Parent)
                                                {
                                                    if (slaveConnector.Interface.ToLowerInvariant().StartsWith("canopen.module"))
                                                    {
                                                        foreach (IAdapter adapter in slaveConnector.Adapters)
                                                        {
                                                            if (adapter is IVarAdapter)
                                                            {
                                                                _features.bModularDevices = true;
                                                                break; // leave the loop
                                                            }
                                                        }
                                                    }

                                                    if (_features.bModularDevices)
                                                    {
                                                        break; // leave the loop
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Consumers are checked once all producers of this manager are registered.
                            foreach (KeyValuePair<IDeviceObject, HeartbeatConsumingParameter> deferredConsumer in liDeferredConsumers)
                            {
                                // Runs after all children of this manager. Each queued consumer is
                                // matched against the producer map, which also holds producers
                                // from managers walked earlier in the run.
                                IDeviceObject slaveDevice = deferredConsumer.Key;
                                HeartbeatConsumingParameter slaveConsumerParameter = deferredConsumer.Value;
                                HeartbeatProducingParameter producer;
                                if (!_dtHeartbeatProducer.TryGetValue(slaveConsumerParameter.uiNodeID, out producer))
                                {
                                    // The node text becomes, for example, "12 (Drive)" when node
                                    // 12 is known, and otherwise the ID followed by the
                                    // unknown-device string.
                                    string stBuf = slaveConsumerParameter.uiNodeID.ToString() + " ({0})";
                                    NodeIDInfo nodeIDInfo;
                                    if (_dtNodeIDInfo.TryGetValue(slaveConsumerParameter.uiNodeID, out nodeIDInfo))
                                    {
                                        stBuf = string.Format(stBuf, nodeIDInfo.metadevice.Name);
                                    }
                                    else
                                    {
                                        string stBuf2 = Strings.UnknownDevice;
                                        stBuf = string.Format(stBuf, stBuf2);
                                    }

                                    _liGenericErrors.Add(new CANErrors(CANErrors.CANErrorType.HEARTBEAT_CONSUMER_WITHOUT_PRODUCER, slaveDevice.MetaObject.ObjectGuid, new string[] { slaveDevice.MetaObject.Name, stBuf }));
                                }
                                else // consumer time not greater than producer time -> show warning
                                {
                                    // A consumer time at or below the producer time is reported.
                                    // With a producer time of 100, a consumer time of 100 warns
                                    // and 150 does not. The producer's node ID must be present in
                                    // the node-ID map.
                                    if (slaveConsumerParameter.uiConsumingTime <= producer.uiProducerTime)
                                    {
                                        NodeIDInfo prodNodeIDInfo;
                                        prodNodeIDInfo = _dtNodeIDInfo[producer.uiNodeID];
                                        _liTimingErrors.Add(new TimingError(TimingError.TimingErrorType.HEARTBEAT_CONSUMING_TIME, slaveDevice.MetaObject.ObjectGuid, new string[] { slaveDevice.MetaObject.Name, slaveConsumerParameter.uiConsumingTime.ToString(), prodNodeIDInfo.metadevice.Name, producer.uiProducerTime.ToString() }));
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs once after the whole walk. The master rate is rejected when it is not one
                // of the seeded rates, or when at least one device listed it as unsupported, and
                // the error carries those device names.
                if (_htBaudrates.Count != 0 && _uiBaudrate != 0)
                {
                    if (!_htBaudrates.ContainsKey(_uiBaudrate) || (string)_htBaudrates[_uiBaudrate] != string.Empty)
                    {
                        try
                        {
                            // The error names the master's parent object. If that object cannot be
                            // read, the error is dropped.
                            IMetaObjectStub metaCanDevice = SystemInstances.ObjectMgr.GetMetaObjectStub(masterdevice.MetaObject.ProjectHandle, masterdevice.MetaObject.ParentObjectGuid);
                            _liGenericErrors.Add(new CANErrors(CANErrors.CANErrorType.NOT_ALLOWED_BAUDRATE, masterdevice.MetaObject.ParentObjectGuid, new string[] { metaCanDevice.Name, _uiBaudrate.ToString(), (string)_htBaudrates[_uiBaudrate] }));
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Publishes the findings in a fixed order: node-ID clashes, duplicate COB-IDs, reserved
        /// COB-IDs, multiple sync producers, timing errors followed by one summary message, and
        /// then generic errors. Each item goes to the CANbus message category and its
        /// language-model text is concatenated. That text is added to _stError only when
        /// bCreateLanguageModel is set.
        /// </summary>
        private void ShowErrors(IDeviceObject masterdevice, bool bCreateLanguageModel)
        {
            string stMessage = string.Empty;

            if (_htDoubledID.Count > 0)
            {
                foreach (DictionaryEntry objItem in _htDoubledID)
                {
                    // Each item has its own try block, so one failing entry does not stop the
                    // others.
                    try
                    {
                        CANErrors objData = objItem.Value as CANErrors;
                        CANbusMessage message = new CANbusMessage(objData);

                        SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, message);

                        stMessage += objData.LanguageModel;

                    }
                    catch
                    {
                    }
                }
            }

            if (_htDoubleCobID.Count > 0)
            {
                foreach (DictionaryEntry objItem in _htDoubleCobID)
                {
                    try
                    {
                        CANErrors objData = objItem.Value as CANErrors;
                        CANbusMessage message = new CANbusMessage(objData);

                        SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, message);

                        stMessage += objData.LanguageModel;
                    }
                    catch
                    {
                    }
                }
            }

            if (_htWrongCobID.Count > 0)
            {
                foreach (DictionaryEntry objItem in _htWrongCobID)
                {
                    try
                    {
                        // Here the error object is read from the key, because _htWrongCobID stores
                        // errors as keys and COB-IDs as values.
                        CANErrors objData = objItem.Key as CANErrors;
                        CANbusMessage message = new CANbusMessage(objData);

                        SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, message);

                        stMessage += objData.LanguageModel;
                    }
                    catch
                    {
                    }
                }
            }

            if (_htMultipleConsumers.Count > 0)
            {
                foreach (DictionaryEntry objItem in _htMultipleConsumers)
                {
                    try
                    {
                        CANErrors objData = objItem.Value as CANErrors;
                        CANbusMessage message = new CANbusMessage(objData);

                        SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, message);

                        stMessage += objData.LanguageModel;
                    }
                    catch
                    {
                    }
                }
            }


            if (_liTimingErrors.Count > 0)
            {
                foreach (CANErrors objData in _liTimingErrors)
                {
                    try
                    {
                        CANbusMessage message = new CANbusMessage(objData);
                        SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, message);

                        stMessage += objData.LanguageModel;
                    }
                    catch
                    {
                    }
                }
                // The summary timing message names the master and is added once, only when at
                // least one timing error exists.
                try
                {
                    CANErrors objItem = new CANErrors(CANErrors.CANErrorType.TIMING_GENERIC_MESSAGE, masterdevice.MetaObject.ObjectGuid, new string[] { masterdevice.MetaObject.Name });

                    CANbusMessage message = new CANbusMessage(objItem);
                    SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, message);

                    stMessage += objItem.LanguageModel;
                }
                catch
                { }
            }

            if (_liGenericErrors.Count > 0)
            {
                foreach (CANErrors objData in _liGenericErrors)
                {
                    try
                    {
                        CANbusMessage message = new CANbusMessage(objData);
                        SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, message);

                        stMessage += objData.LanguageModel;
                    }
                    catch
                    {
                    }
                }
            }

            // Text from managers whose PLC does not run the active application is dropped here,
            // although their messages have already been posted.
            if (bCreateLanguageModel)
            {
                _stError += stMessage;
            }
        }

        /// <summary>
        /// Returns the language-model text gathered since CheckData last reset it, across all
        /// counted managers.
        /// </summary>
        public string GetErrors()
        {
            return _stError;
        }

        public void CheckData()
        {
            // Same as CheckData(false): it also pushes the error text to the language model.
            CheckData(false);
        }

        /// <summary>
        /// Checks every CANopen manager in the primary project and posts messages for each one.
        /// Features and error text are kept only for managers whose PLC runs the active
        /// application, and their merged features replace _features at the end.
        /// </summary>
        public void CheckData(bool bNoLanguageModelUpdate)
        {
            CANFeatures currentCANFeatures = new CANFeatures();
            // Conditional compile starts enabled and is switched off if any step of the run
            // throws.
            currentCANFeatures.bConditionalCompile = true;

            try
            {
                // The error text and all CANbus messages are reset first, so each run starts from
                // an empty message list.
                _stError = string.Empty;

                SystemInstances.MessageStorage.ClearMessages(CANbusMessageCategory.Instance);

                int iProjectHandle = 0;
                Guid mainApplication = Guid.Empty;

                if (SystemInstances.Engine.Projects.PrimaryProject != null)
                {
                    iProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                    mainApplication = SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication;
                }
                else
                {
                    // Without a primary project the method returns at once, leaving the messages
                    // cleared and _features unchanged.
                    return;
                }

                if (iProjectHandle >= 0)
                {
                    // first search for all CANopen Manager
                    Guid[] guidkinder = SystemInstances.ObjectMgr.GetAllObjects(iProjectHandle);

                    foreach (Guid guid in guidkinder)
                    {
                        // Stubs are tested by type first so that only non-hidden device objects
                        // are loaded. CheckDeviceProperties then narrows them to CANopen managers.
                        IMetaObjectStub meta = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, guid);

                        // Do an early typeof(IDeviceObject) check, otherwise each metadata object will be analyzed.
                        if (typeof(IDeviceObject).IsAssignableFrom(meta.ObjectType) && !typeof(IHiddenObject).IsAssignableFrom(meta.ObjectType))
                        {
                            bool bFound = true;
                            CANHelper.CheckDeviceProperties(meta, ref bFound, CANConstants.CANOPEN_MANAGER);
                            if (bFound)
                            {
                                IMetaObject metadevice = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, guid);

                                if (metadevice != null)
                                {
                                    IDeviceObject canOpenManager = metadevice.Object as IDeviceObject;
                                    // The loaded object's type is checked again before any work is
                                    // done on it.
                                    if (canOpenManager.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
                                    {
                                        IDeviceObject plc = CANHelper.GetPLCDevice(canOpenManager);
                                        Guid ioGuid = CANHelper.GetIoApplicationGuid(plc);

                                        // A manager is fully counted only when the IO application
                                        // of its PLC is the project's active application.
                                        bool bCheck = (mainApplication == ioGuid);

                                        CheckAndShowErrors(canOpenManager, bCheck);

                                        if (bCheck)
                                        {
                                            // Each counted manager's features are merged in.
                                            // CheckAndShowErrors replaced _features just before,
                                            // so only that manager's flags are added.
                                            currentCANFeatures.Merge(_features);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (!bNoLanguageModelUpdate)
                    {
                        // Skipped when bNoLanguageModelUpdate is set, but the messages and
                        // features are still updated.
                        CANNotification.Instance.UpdateLanguageModel(iProjectHandle, mainApplication, GetErrors());
                    }
                }
            }
            catch
            {
                // Any exception ends the walk. Managers already merged keep their flags, and
                // conditional compile is switched off.
                currentCANFeatures.bConditionalCompile = false;
            }

            // From here on, _features holds the merge and no longer the result of the last
            // CheckErrors run.
            _features = currentCANFeatures;
        }

        /// <summary>
        /// Returns the slave's configured node ID, or the lowest free ID from 1 to 127 if the
        /// configured one is doubled. Example: the slave is set to 5, IDs 1 to 5 are taken and 5 is
        /// doubled, so it returns 6. If all 127 IDs are taken it returns 0.
        /// </summary>
        public byte GetUnusedNodeId(IDeviceObject slavedevice)
        {
            byte uiGeneratedNodeID = 0;

            try
            {
                object constValue = null;
                TypeClass constType = default(TypeClass);
                IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                // The node-ID-only check reruns only when the slave's manager is found. Otherwise
                // the results of the previous check are used.
                IDeviceObject masterdevice = CANHelper.GetCanOpenManagerDevice(slavedevice);
                if (masterdevice != null)
                {
                    CheckSpecification checks = new CheckSpecification();
                    checks.bNodeIDCheck = true;
                    CheckErrors(masterdevice, checks);
                }

                IConnector remoteDevConnector = CANHelper.GetRemoteDeviceConnector(slavedevice);
                // Reads the slave's own node ID parameter as an IEC integer. Without that
                // parameter, constValue stays null.
                if (remoteDevConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                {
                    string stNodeId = (remoteDevConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID) as IDataElement).Value;
                    converter.GetInteger(stNodeId, ref constValue, ref constType);
                }

                // Convert.ToByte(null) yields 0, and any failure in this block also leaves the ID
                // at 0.
                uiGeneratedNodeID = Convert.ToByte(constValue);
            }
            catch
            {
            }

            // Only an ID recorded as doubled is replaced. A unique ID is returned as read.
            if (_htDoubledID.Count > 0)
            {
                if (_htDoubledID.ContainsKey((uint)uiGeneratedNodeID))
                {
                    // An ID is free when it is absent from the node-ID map, which also marks
                    // manager heartbeat IDs and extra SDO channel IDs as taken.
                    for (uint uiNewNodeID = 1; uiNewNodeID <= 127; uiNewNodeID++)
                    {
                        if (!_dtNodeIDInfo.ContainsKey(uiNewNodeID))
                        {
                            return (byte)uiNewNodeID;
                        }
                    }
                    return 0;
                }
            }
            return uiGeneratedNodeID;
        }

        /// <summary>
        /// Lists the node IDs from 1 to 127 that are not taken under masterdevice, after a
        /// node-ID-only check. Manager IDs, remote device IDs, manager heartbeat IDs and SDO
        /// channel IDs all count as taken.
        /// </summary>
        public List<byte> GetFreeNodeIDs(IDeviceObject masterdevice)
        {
            List<byte> liFreeNodeIDs = new List<byte>();

            CheckSpecification checks = new CheckSpecification();
            checks.bNodeIDCheck = true;
            CheckErrors(masterdevice, checks);

            // The byte counter stops below 128, so it never wraps.
            for (byte byNodeID = 1; byNodeID < 128; byNodeID++)
            {
                if (!_dtNodeIDInfo.ContainsKey(byNodeID))
                {
                    liFreeNodeIDs.Add(byNodeID);
                }
            }
            return liFreeNodeIDs;
        }

        public void SetDefaultSettings(IMetaObject slavemeta, bool bDCF, Version ConfigVersion)
        {
            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            IConverterToIEC2 converterIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Internal) as IConverterToIEC2;

            //Default-Values
            bool bOptional = false;
            // Fallback values used when the manager connector lacks the matching default
            // parameter.
            bool bResetNode = true;
            UInt32 uiSDOTimeout = 1000;           
            bool bHeartbeatProducer = false;      
            bool bEmergency = true;               
            bool bExpertSettings = false;         
            bool bDeactivatePDOs = false;
            SupervisingMechanism eSupervisingMechanism = SupervisingMechanism.AUTO;
            byte uiHeartbeatConsumerNodeID = 1;
            ushort uiHeartbeatTime = CANConstants.CAN_HEARTBEATTIME_DEFAULT;
            ushort uiProdToConsRatio = CANConstants.CAN_HEARTBEATRATIO_DEFAULT;
            //end default

            IMetaObject editedSlave = null;
            IDeviceObject slaveDevice = null;
            IDeviceObject masterDevice =  null;
            IConnector rdevConnector = null;
            string stValue;
            long lCycleTime = 0;
            IStringTable stringTable = null;
            IParameterSet2 parameterSet = null;

            // When an EDS file is present, the helper supplies device values for heartbeat time,
            // guard time, life time factor and the reset object.
            EDSFileHelper helper = new EDSFileHelper(slavemeta);
            try
            {
                // Opens the slave for editing. Every exit after this point must hand it back
                // through SetObject.
                editedSlave = SystemInstances.ObjectMgr.GetObjectToModify(slavemeta.ProjectHandle, slavemeta.ObjectGuid);
                rdevConnector = null;

                if (editedSlave != null && editedSlave.Object is IDeviceObject)
                {
                    slaveDevice = editedSlave.Object as IDeviceObject;
                    rdevConnector = CANHelper.GetRemoteDeviceConnector(slaveDevice);
                }

                if (rdevConnector == null)
                {
                    // Without a remote device connector there is nothing to configure, so the
                    // object is handed back with false and the method ends.
                    if (editedSlave != null && editedSlave.IsToModify)
                    {
                        SystemInstances.ObjectMgr.SetObject(editedSlave, false, null);
                    }
                    return;
                }

                parameterSet = rdevConnector.HostParameterSet as IParameterSet2;
                stringTable = parameterSet.StringTable;
            }
            catch
            {
                // If opening fails, the object is handed back with false when it is still open for
                // modification.
                if (editedSlave != null)
                {
                    if (editedSlave.IsToModify)
                    {
                        SystemInstances.ObjectMgr.SetObject(editedSlave, false, null);
                    }
                }
                return;
            }

            // The manager is looked up from the slave, and its bus cycle sets the rounding grid
            // for every time written below.
            masterDevice = CANHelper.GetCanOpenManagerDevice(slaveDevice);
            // Integer division: a bus cycle of 4000 gives 4, while 500 gives 0, and 0 turns off
            // every rounding step below.
            lCycleTime = CANHelper.GetBusTaskCycleTime(masterDevice as IDeviceObject2) / 1000; // CANopen is microsecond and HostParameter is millisecond. We need to devide here.
            

            if (masterDevice != null)
            {
                IConnector managerConnector = CANHelper.GetCANManagerConnector(masterDevice);
                // Defaults are read only from a CAN-type manager connector that has host
                // parameters. Otherwise the fallbacks above apply.
                if (managerConnector != null && managerConnector.ModuleType == CANConstants.CAN_TYPE && managerConnector.HostParameterSet.Count > 0)
                {
                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_OPTIONAL_DEVICE_DEFAULT))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_OPTIONAL_DEVICE_DEFAULT) as IDataElement).Value;
                        if (!String.IsNullOrEmpty(stValue))
                        {
                            bOptional = converter.GetBoolean(stValue);
                        }
                    }

                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_SDOTIMEOUT_DEFAULT))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SDOTIMEOUT_DEFAULT) as IDataElement).Value;
                        if (!String.IsNullOrEmpty(stValue))
                        {
                            // A value that fails to parse, or that reads 0, falls back to 1000.
                            uint.TryParse(stValue, out uiSDOTimeout);
                            if (uiSDOTimeout == 0)
                            {
                                uiSDOTimeout = 1000;
                            }
                        }
                    }

                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_RESETNODE_DEFAULT))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_RESETNODE_DEFAULT) as IDataElement).Value;
                        if (!String.IsNullOrEmpty(stValue))
                        {
                            bResetNode = converter.GetBoolean(stValue);
                        }
                    }
            
                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_HEARTBEATENABLE))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARTBEATENABLE) as IDataElement).Value;
                        if (stValue != null && stValue != "")
                        {
                            bHeartbeatProducer = converter.GetBoolean(stValue);
                        }
                    }

                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATNODEID))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATNODEID) as IDataElement).Value;
                        if (stValue != null && stValue != "")
                        {
                            // A failed parse sets the consumer node ID to 0, not to the default 1.
                            // The same holds for the heartbeat time and ratio below, which drop to
                            // 0.
                            byte.TryParse(stValue, out uiHeartbeatConsumerNodeID);
                        }
                    }

                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME) as IDataElement).Value;
                        if (stValue != null && stValue != "")
                        {
                            ushort.TryParse(stValue, out uiHeartbeatTime);
                        }
                    }

                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATRATIO))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATRATIO) as IDataElement).Value;
                        if (stValue != null && stValue != "")
                        {
                            ushort.TryParse(stValue, out uiProdToConsRatio);
                        }
                    }

                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_PREFERRED_SUPERVISING_MECHANISM))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_PREFERRED_SUPERVISING_MECHANISM) as IDataElement).Value;
                        if (stValue != null && stValue != "")
                        {
                            byte byValue = 1;
                            // On failure, TryParse overwrites the initial 1 with 0, so an
                            // unparsable value casts 0 to the mechanism enum.
                            Byte.TryParse(stValue, out byValue);
                            eSupervisingMechanism = (SupervisingMechanism)byValue;
                        }
                    }

                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_EMCY_DEFAULT))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_EMCY_DEFAULT) as IDataElement).Value;
                        if (stValue != null && stValue != "")
                        {
                            bEmergency = converter.GetBoolean(stValue);
                        }
                    }

                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_EXPERTSETTINGS_DEFAULT))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_EXPERTSETTINGS_DEFAULT) as IDataElement).Value;

                        if (stValue != null && stValue != "")
                        {
                            bExpertSettings = converter.GetBoolean(stValue);
                        }
                    }

                    if (managerConnector.HostParameterSet.Contains(CANConstants.CAN_EXPLICITDEACTIVATINGPDOS_DEFAULT))
                    {
                        stValue = (managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_EXPLICITDEACTIVATINGPDOS_DEFAULT) as IDataElement).Value;

                        if (stValue != null && stValue != "")
                        {
                            bDeactivatePDOs = converter.GetBoolean(stValue);
                        }
                    }
                }
            }
            #region Write Default Values in HostParameter

            try
            {
                // Parameters missing from the device configuration are added here, and most are
                // given SetDownload(false).
                IParameterSection2 parameterSection;
                // SDO - Timeout
                if (!parameterSet.Contains(CANConstants.CAN_DEVICE_SDOTIMEOUT))
                {
                    // nicht vorhandenen SDO Timeout-Parameter nachtragen
                    parameterSection = ParameterHelper.GetOrCreateSection(parameterSet, null, "SDOs");
                    if (parameterSection != null)
                    {
                        IStringRef labelText = stringTable.CreateStringRef(string.Empty, string.Empty, string.Empty);
                        IStringRef name = stringTable.CreateStringRef(string.Empty, "SDO_Timeout", CANConstants.CAN_PARAMETER_SDOTIMEOUT);
                        IParameter tempParameter = parameterSet.AddParameter(CANConstants.CAN_DEVICE_SDOTIMEOUT, name, labelText, AccessRight.read, AccessRight.readWrite, ChannelType.undefined, "std:UDINT", parameterSection);
                        if (tempParameter != null)
                        {
                            // The SDO timeout default is multiplied by 1000 when written, so 1000
                            // becomes "1000000". It is written only when the parameter is created.
                            tempParameter.Value = (uiSDOTimeout * 1000).ToString();
                            if (tempParameter is IParameter4)
                            {
                                (tempParameter as IParameter4).SetDownload(false);
                            }
                        }
                    }
                }


                // Expert Setting
                IParameter tempParam = null;
                if (!parameterSet.Contains(CANConstants.CAN_DEVICE_EXPERTSETTINGS)) // Fileversion 3.5.1
                {
                    // The entry expert settings is new. The Expert settings are by default disabled.
                    tempParam = parameterSet.AddParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS, CANConstants.CAN_PARAMETER_EXPERTSETTINGS, AccessRight.noAccess, AccessRight.noAccess, ChannelType.undefined, "std:BOOL") as IParameter4;
                    if (tempParam != null && tempParam is IParameter4)
                    {
                        (tempParam as IParameter4).SetDownload(false);
                    }
                }
                else
                {
                    tempParam = parameterSet.GetParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS);
                }

                if (tempParam != null)
                {
                    // The expert flag is written every time, whether the parameter is new or
                    // existing, from the manager default or false.
                    tempParam.Value = converterIEC.GetBoolean(bExpertSettings);
                }

                // The optional flag is only ever set to TRUE here. A false default leaves an
                // existing TRUE as it is.
                if (bOptional == true)
                {
                    if (parameterSet.Contains(CANConstants.CAN_DEVICE_GENERALOPTIONS))
                    {
                        IParameter parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                        if (parameter != null)
                        {
                            if (parameter.SubElements.Contains(CANConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL))
                            {
                                parameter.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL].Value = "TRUE";
                            }
                        }
                    }
                }

                // Deactivate PDOs
                IParameter parameterExplicitDeactivatePDOs = null;

                // Created in the CAN-Parameter section when missing. A failure there leaves the
                // parameter null, and no value is written.
                if (!parameterSet.Contains(CANConstants.CAN_DEVICE_EXPLICITDEACTIVATEPDO))
                {
                    try
                    {
                        parameterSection = ParameterHelper.GetOrCreateSection(parameterSet, null, "CAN-Parameter");
                        if (parameterSection != null)
                        {
                            IStringRef labelText = stringTable.CreateStringRef(string.Empty, string.Empty, string.Empty);
                            IStringRef name = stringTable.CreateStringRef(string.Empty, CANConstants.CAN_PARAMETER_EXPLICITDEACTIVATEPDO, "Explicit Deactivate PDOs");
                            parameterExplicitDeactivatePDOs = parameterSet.AddParameter(CANConstants.CAN_DEVICE_EXPLICITDEACTIVATEPDO, name, labelText, AccessRight.read, AccessRight.readWrite, ChannelType.undefined, "std:BOOL", parameterSection);
                            if (parameterExplicitDeactivatePDOs is IParameter4)
                            {
                                (parameterExplicitDeactivatePDOs as IParameter4).SetDownload(false);
                            }
                        }
                    }
                    catch
                    { }
                }
                else
                {
                    parameterExplicitDeactivatePDOs = parameterSet.GetParameter(CANConstants.CAN_DEVICE_EXPLICITDEACTIVATEPDO);
                }

                if (parameterExplicitDeactivatePDOs != null)
                {
                    // Devices configured from a DCF always get explicit PDO deactivation, whatever
                    // the manager default says.
                    if (bDCF)
                    {
                        bDeactivatePDOs = true;
                    }
                    parameterExplicitDeactivatePDOs.Value = converterIEC.GetBoolean(bDeactivatePDOs);
                }

                if (!bDCF) // These values cannot be specified in the DCF
                {
                    // ResetNode
                    IParameter parameter = null;
                    // The device's supported functions decide the EMCY setting and the supervision
                    // choice below.
                    SupportedFunctions suppFunctions = CANHelper.GetSupportedFunctions(slaveDevice);

                    bool bResetNodeActivated = false;
                    AccessRight eResetNodeRight = AccessRight.read | AccessRight.readWrite;
                    parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                    if (parameter != null)
                    {
                        IDataElement6 element = parameter.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE] as IDataElement6;
                        if (element != null)
                        {
                            bResetNodeActivated = String.Compare(element.Value, "TRUE", StringComparison.OrdinalIgnoreCase) == 0;
                            eResetNodeRight = element.GetAccessRight(false);
                        }
                    }

                    // The reset-node flag changes only when it differs from the default, the
                    // element grants write access and the reset subindex parameter exists.
                    if (bResetNodeActivated != bResetNode)
                    {
                        if ((eResetNodeRight & AccessRight.write) == AccessRight.write && parameterSet.Contains(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX))
                        {
                            parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                            if (parameter != null)
                            {
                                // Written as TRUE or FALSE, from bool.ToString converted to upper
                                // case.
                                parameter.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE].Value = bResetNode.ToString().ToUpperInvariant();
                            }
                        }
                    }

                    if (parameterSet.Contains(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX))
                    {
                        parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX);
                        if (parameter != null)
                        {
                            byte reset = 0;
                            // A value other than 2, including an unparsable one, is set to 2, but
                            // only when the EDS has object 0x1011 sub-index 2.
                            byte.TryParse(parameter.Value, out reset);
                            if (reset != 2)
                            {
                                if (helper.EDSFile != null && helper.EDSFile.HasObject(0x1011, 0x02))
                                {
                                    parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX);
                                    if (parameter != null)
                                    {
                                        reset = 2;
                                        parameter.Value = reset.ToString();
                                    }
                                }
                            }
                        }
                   }

                    // EMCY  -> only if supported
                    // No check for EDS file, because the EMCY can be supported without to have an EDS file.
                    // The real check is, if emcy is already specified. If so, then emcy is supported.
                    if (suppFunctions.bEMCY && parameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
                    {
                        parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
                        parameter.SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value = converterIEC.GetBoolean(bEmergency);
                    }

                    // Set Heartbeat vs. Nodeguarding
                    bool bNodeGuarding = false;
                    bool bHeartbeat = false;

                    // AUTO prefers heartbeat when the manager enables it and the device produces
                    // heartbeats, then node guarding, then heartbeat anyway. HEARTBEAT and
                    // NODEGUARDING each prefer their own mechanism and fall back to the other. Any
                    // other value selects neither.
                    if (eSupervisingMechanism == SupervisingMechanism.AUTO)
                    {
                        if (bHeartbeatProducer && suppFunctions.bHeartbeatProducing) // Heartbeat enabled and supported by the device
                        {
                            bHeartbeat = true;
                        }
                        else if (suppFunctions.bNodeguarding) // Heartbeat not enabled or not supported, but the device supports nodeguarding -> set Parameters for nodeguarding
                        {
                            bNodeGuarding = true;
                        }
                        else if (suppFunctions.bHeartbeatProducing) // Fallback, if available set Heartbeat Producing Time at least
                        {
                            bHeartbeat = true;
                        }
                    }
                    else if (eSupervisingMechanism == SupervisingMechanism.HEARTBEAT)
                    {
                        if (suppFunctions.bHeartbeatProducing)
                        {
                            bHeartbeat = true;
                        }
                        else if (suppFunctions.bNodeguarding)
                        {
                            bNodeGuarding = true;
                        }
                    }
                    else if (eSupervisingMechanism == SupervisingMechanism.NODEGUARDING)
                    {
                        if (suppFunctions.bNodeguarding)
                        {
                            bNodeGuarding = true;
                        }
                        else if (suppFunctions.bHeartbeatProducing)
                        {
                            bHeartbeat = true;
                        }
                    }

                    if (bHeartbeat)
                    {
                        // Heartbeat
                        if (parameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
                        {
                            // A nonzero EDS value at 0x1017 replaces the manager's default
                            // heartbeat time.
                            if (helper.EDSFile != null)
                            {
                                ushort heartbeattime = 0;
                                heartbeattime = (ushort)helper.EDSFile.ReadIntValue(0x1017, -1, "0");

                                if (heartbeattime != 0)
                                {
                                    uiHeartbeatTime = heartbeattime;
                                }
                            }

                            if (lCycleTime != 0)
                            {
                                // Rounds to the nearest multiple of the cycle. A time of 250 with
                                // a cycle of 20 gives (250 + 10) / 20 = 13, so 260. A time of 240
                                // is already a multiple and stays.
                                if (uiHeartbeatTime % lCycleTime != 0)
                                {
                                    uiHeartbeatTime = (ushort)(((uiHeartbeatTime + lCycleTime / 2) / lCycleTime) * lCycleTime);
                                }
                            }

                            parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME);
                            parameter.Value = uiHeartbeatTime.ToString();

                            if (ConfigVersion >= new Version(3,5,1,0))
                            {
                                if (parameter is IParameter4)
                                {
                                    (parameter as IParameter4).SetDownload(uiHeartbeatTime == 0 ? false : true);
                                }
                            }
                        }
                        else if (suppFunctions.bNodeguarding)
                        {
                            // With no heartbeat parameter but node guarding support, the method
                            // falls back to node guarding. The consumer and guard-clearing steps
                            // below are then skipped, and the node guarding block runs.
                            bNodeGuarding = true;
                        }

                        // Heartbeat consumer
                        if (suppFunctions.bHeartbeatConsuming)
                        {
                            // A consumer entry is written only when the manager enables heartbeat
                            // and node guarding was not chosen. Only consumer index 0 is filled,
                            // and consumer parameter IDs are spaced 16 apart.
                            if (bHeartbeatProducer && !bNodeGuarding)
                            {
                                int iConsumerIndex = 0;
                                if (parameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + iConsumerIndex * 16))
                                {
                                    IParameter parameterHeartbeatConsumer = parameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + iConsumerIndex * 16);
                                    if (parameterHeartbeatConsumer != null)
                                    {
                                        if (parameterHeartbeatConsumer.SubElements.Contains(CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID))
                                        {
                                            parameterHeartbeatConsumer.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID].Value = uiHeartbeatConsumerNodeID.ToString();
                                        }

                                        if (parameterHeartbeatConsumer.SubElements.Contains(CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME))
                                        {
                                            // The consumer time is the producer time scaled by the
                                            // ratio in percent: 200 at a ratio of 150 gives 300.
                                            int iConsumerTime = (uiHeartbeatTime * uiProdToConsRatio) / 100;
                                            if (lCycleTime != 0)
                                            {
                                                if (iConsumerTime % lCycleTime != 0)
                                                {
                                                    // A time off the cycle grid is rounded to the
                                                    // nearest multiple and then gets one more cycle
                                                    // added. With a cycle of 40, 300 gives (300 + 20) /
                                                    // 40 = 8, so 320, plus 40 = 360. An exact multiple
                                                    // is left unchanged.
                                                    iConsumerTime = (int)(((iConsumerTime + lCycleTime / 2) / lCycleTime) * lCycleTime + lCycleTime);
                                                }
                                            }
                                            parameterHeartbeatConsumer.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME].Value = iConsumerTime.ToString();
                                        }
                                    }
                                }
                            }
                        }

                        if (!bNodeGuarding)
                        {
                            // Nodeguarding is deactivated
                            if (parameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
                            {
                                parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                                if (parameter != null)
                                {
                                    if (parameter.SubElements.Contains(CANConstants.CAN_NODEGUARDING_GUARDTIME))
                                    {
                                        // Heartbeat supervision clears node guarding by setting
                                        // the guard time and life time factor to zero.
                                        parameter.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value = "0";
                                    }

                                    if (parameter.SubElements.Contains(CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR))
                                    {
                                        parameter.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value = "0";
                                    }

                                    if (ConfigVersion >= new Version(3, 5, 1, 0))
                                    {
                                        if (parameter is IParameter4)
                                        {
                                            (parameter as IParameter4).SetDownload(false);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (bNodeGuarding)
                    {
                        bool bNodeguardingSupported = false;
                        // check if Nodeguarding SDOs are already specified (not only supported via flag)
                        if (parameterSet.Contains(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS))
                        {
                            parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS);
                            if (parameter != null)
                            {
                                stValue = parameter.SubElements[CANConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED].Value;

                                if (stValue != null && stValue != "")
                                {
                                    // Matches "TRUE" in any letter case. A missing value or any
                                    // other value leaves node guarding unwritten.
                                    bNodeguardingSupported = (stValue.ToUpperInvariant() == true.ToString().ToUpperInvariant()) ? true : false;
                                }
                            }
                        }

                        if (bNodeguardingSupported)
                        {
                            // Nodeguarding
                            if (parameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
                            {
                                parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                                if (parameter != null)
                                {
                                    int iGuardTimeValue = 0;

                                    int iLifeTimeFactorValue = 0;

                                    if (helper.EDSFile != null)
                                    {
                                        // The EDS values at 0x100C and 0x100D are used when
                                        // present. A value of 0, or a missing EDS, falls back to
                                        // the constants.
                                        iGuardTimeValue = helper.EDSFile.ReadIntValue(0x100C, -1, "0");
                                        iLifeTimeFactorValue = helper.EDSFile.ReadIntValue(0x100D, -1, "0");
                                    }

                                    if (iGuardTimeValue == 0)
                                    {
                                        iGuardTimeValue = CANConstants.CAN_NODEGUARDING_GUARDTIME_DEFAULT;
                                    }

                                    if (iLifeTimeFactorValue == 0)
                                    {
                                        iLifeTimeFactorValue = CANConstants.CAN_NODEGUARDING_LIFETIME_DEFAULT;

                                    }

                                    if (lCycleTime != 0)
                                    {
                                        if (iGuardTimeValue % lCycleTime != 0)
                                        {
                                            // Rounded like the heartbeat time: a guard time of
                                            // 1000 with a cycle of 300 gives (1000 + 150) / 300 =
                                            // 3, so 900.
                                            iGuardTimeValue = (int)(((iGuardTimeValue + lCycleTime / 2) / lCycleTime) * lCycleTime);
                                        }
                                    }

                                    parameter.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value = iGuardTimeValue.ToString();
                                    parameter.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value = iLifeTimeFactorValue.ToString();

                                    // Download is enabled only when both values are nonzero.
                                    if (ConfigVersion >= new Version(3,5,1,0))
                                    {
                                        if (parameter is IParameter4)
                                        {
                                            (parameter as IParameter4).SetDownload(!(iGuardTimeValue == 0 || iLifeTimeFactorValue == 0));
                                        }
                                    }

                                    // set the heartbeat to 0
                                    if (parameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
                                    {
                                        parameter = parameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME);
                                        // A producer time of 0 leaves node guarding as the only
                                        // supervision written for this device.
                                        parameter.Value = "0";
                                        if (ConfigVersion >= new Version(3, 5, 1, 0))
                                        {
                                            if (parameter is IParameter4)
                                            {
                                                (parameter as IParameter4).SetDownload(false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Hands the edited slave back with true on every path through the writing block,
                // including exceptions, whenever it is still open for modification.
                if (editedSlave != null)
                {
                    if (editedSlave.IsToModify)
                    {
                        SystemInstances.ObjectMgr.SetObject(editedSlave, true, null);
                    }
                }
            }
            #endregion
        }
    }
}
