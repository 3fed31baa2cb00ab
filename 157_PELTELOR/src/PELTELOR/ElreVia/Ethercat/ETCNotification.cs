using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Ethercat {

    /// <summary>
    /// Watches project object events and keeps EtherCAT master, slave, modular and safety device data consistent.
    /// </summary>
    [TypeGuid("{F23B563B-A52C-4a43-96AC-16A42CD97D58}")]
    [SystemInterface("PELTELOR.ElreVia.Ethercat.IETCNotification")]
    public class ETCNotification : IETCNotification
    {
        /// <summary>
        /// Same value as the class's TypeGuid attribute. AddMessage and ClearMessages both pass it
        /// as the owner key to the device manager's message storage, so the two calls address the
        /// same group of messages for a given application and host.
        /// </summary>
        private static Guid TypeGuid = new Guid("{F23B563B-A52C-4A43-96AC-16A42CD97D58}");

        /// <summary>
        /// Set at the start of Init, so a second Init call arriving through the constructor path or
        /// the SystemInstanceCreated path cannot subscribe the event handlers twice.
        /// </summary>
        private bool _bInitialized;
        /// <summary>
        /// Static and shared by every instance; assigned in Init. The static helpers AddMessage and
        /// ClearMessages test it with 'is', which is false while it is still null, so before Init
        /// they fall back to the general message storage.
        /// </summary>
        private static DeviceObject.IDeviceManager _deviceManager;
        /// <summary>
        /// Built from the device manager inside Init and null until then.
        /// </summary>
        private ModularDevice.ModularDeviceManager _modularDeviceManager = null;

        /// <summary>
        /// Filtered device lists created in Init from the IsMaster, IsSlave and IsLogicalDevice
        /// predicates; all three stay null until Init has run. CheckAliasFSoEAddress tests the
        /// slave buffer and CalcSafetyNode tests the logical buffer, and each does nothing while
        /// its buffer is null.
        /// </summary>
        private static DeviceObject.IDeviceManagerBuffer _EtcMasterBuffer;
        private static DeviceObject.IDeviceManagerBuffer _EtcSlaveBuffer;
        private static DeviceObject.IDeviceManagerBuffer _logicalDeviceBuffer;
        /// <summary>
        /// Undo manager of the project last passed to SetEndCompound. It is overwritten on every
        /// call, and EndActions detaches the undo handlers from whatever manager this field holds
        /// when it runs.
        /// </summary>
        private Core.Objects.IUndoManager2 _undoMgr;
        /// <summary>
        /// True while queued work waits for an undo event or while EndActions is running. It keeps
        /// SetEndCompound from attaching the undo handlers twice and from starting a nested
        /// EndActions; EndActions sets it back to false when it finishes.
        /// </summary>
        private bool _bUndoActive;
        /// <summary>
        /// Project of the queued objects; -1 means nothing is pending. Only one handle is kept, so
        /// every queued guid is looked up in the project of the most recent SetEndCompound call.
        /// EndActions does nothing while the handle is -1 and resets it to -1 when it ends with
        /// _bUndoActive set.
        /// </summary>
        private int _iProjectHandle = -1;
        /// <summary>
        /// Queue of objects awaiting recalculation, keyed by object guid, with the kind of
        /// recalculation to run. A guid is stored only once: the first EndCompoundType registered
        /// for it is kept, and later requests for the same guid are ignored until the queue is
        /// drained.
        /// </summary>
        private Dictionary<Guid, EndCompoundType> _dictObjects = new Dictionary<Guid, EndCompoundType>();
        /// <summary>
        /// Mapping target remembered during an ObjectModificationRequested event. The later
        /// ObjectModified call for the same change reads it when the mapping has been cleared by
        /// then and no longer names its target.
        /// </summary>
        private Guid _guidLastRequest = Guid.Empty;

        /// <summary>
        /// Constructs and initializes the notification handler.
        /// Waits for the required system instances if they are not yet available.
        /// </summary>
        public ETCNotification()
        {
            // All four system instances must exist before Init runs, because Init subscribes to
            // object manager and language model events and reads the device manager, and the
            // handlers reach the engine's projects and editors.
            if (CheckForObjectManager() && CheckForLanguageModelManager() && CheckForDeviceManager() && CheckForIEngine())
            {
                Init();
            }
            else
            {
                // Otherwise initialization is deferred: every newly created system instance
                // triggers OnSystemInstanceCreated, which repeats the same four checks.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
            }
        }

        /// <summary>
        /// Called when a system instance is created. Once all required managers are found, initializes the handler.
        /// </summary>
        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            // The checks are repeated for each created instance because the four instances can
            // appear in any order; Init runs only once the last one exists.
            if (CheckForObjectManager() && CheckForLanguageModelManager() && CheckForDeviceManager() && CheckForIEngine())
            {
                Init();
                // Detached after a successful Init so that later instance creations no longer
                // re-run the checks; the _bInitialized guard would make a repeated Init return at
                // once anyway.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
            }
        }

        // Helpers to check for required instances...
        private bool CheckForIEngine()
        {
            // Availability is tested by the interface's full type name, the same key Init later
            // passes to GetSystemInstance for the device manager.
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(Core.IEngine).FullName);
        }
        private bool CheckForObjectManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(Core.Objects.IObjectManager).FullName);
        }
        private bool CheckForLanguageModelManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(Core.LanguageModel.ILanguageModelManager).FullName);
        }
        private bool CheckForDeviceManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(DeviceObject.IDeviceManager).FullName);
        }

        /// <summary>
        /// Initializes event handlers and device managers.
        /// Only runs once.
        /// </summary>
        private void Init()
        {
            if (_bInitialized)
                return;
            // The flag is set before the subscriptions below, so a reentrant call that arrives
            // while they are being made returns at once instead of adding a second set of
            // handlers.
            _bInitialized = true;

            // Object Manager events
            Core.SystemInstances.ObjectMgr.ObjectModificationRequested += new Core.Objects.ObjectCancelEventHandler(ObjectMgr_ObjectModificationRequested);
            // ObjectModificationRequested runs before a change; its handler passes bRequest true,
            // so the safety check only remembers mapping targets. ObjectModified runs after the
            // change; it re-checks master messages, slave data and safety mappings, and it may
            // queue recalculations.
            Core.SystemInstances.ObjectMgr.ObjectModified += new Core.Objects.ObjectModifiedEventHandler(OnObjectModified);
            // ObjectAdded gets two handlers. ObjectMgr_ObjectAdded deals with task configurations,
            // module changes and manual configuration; OnObjectAdded, subscribed below, queues
            // masters and checks slave data.
            Core.SystemInstances.ObjectMgr.ObjectAdded += new Core.Objects.ObjectEventHandler(ObjectMgr_ObjectAdded);
            // The removing handler calls the same module, manual configuration and safety checks
            // as the add and modify paths; each of them first tests ExistsObject, so they act only
            // while the object can still be found.
            Core.SystemInstances.ObjectMgr.ObjectRemoving += new Core.Objects.ObjectCancelEventHandler(ObjectMgr_ObjectRemoving);
            // ObjectAdding passes the new object itself in its arguments, and
            // ObjectMgr_ObjectAdding changes it directly instead of going through
            // GetObjectToModify.
            Core.SystemInstances.ObjectMgr.ObjectAdding += new Core.Objects.ObjectAddingEventHandler(ObjectMgr_ObjectAdding);
            Core.SystemInstances.ObjectMgr.ObjectAdded += new Core.Objects.ObjectEventHandler(OnObjectAdded);
            // Renames also go through the module check, so a renamed module queues its coupler for
            // a rebuild; the rebuild puts the module name in front of each PDO entry name.
            Core.SystemInstances.ObjectMgr.ObjectRenamed += new Core.Objects.ObjectRenamedEventHandler(ObjectMgr_ObjectRenamed);
            // BeforeCompile lets OnCompile put the EtherCAT global variable list of the
            // application into the language model before each compile.
            Core.SystemInstances.LanguageModelMgr.BeforeCompile += new Core.LanguageModel.CompileEventHandler(OnCompile);

            // ProjectLoadFinished exists only on IObjectManager6; without that interface, no full
            // CheckData runs after a project load.
            if (Core.SystemInstances.ObjectMgr is Core.Objects.IObjectManager6)
            {
                ((Core.SystemInstances.ObjectMgr as Core.Objects.IObjectManager6)).ProjectLoadFinished += new Core.Objects.ProjectLoadFinishedEventHandler(ETCNotification_ProjectLoadFinished);
            }

            // The device manager is fetched only after CheckForDeviceManager has confirmed it is
            // available, so the lookup here finds it.
            _deviceManager = (DeviceObject.IDeviceManager)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(DeviceObject.IDeviceManager).FullName);
            _modularDeviceManager = new ModularDevice.ModularDeviceManager(_deviceManager);

            // Each buffer keeps the devices for which its predicate returns true. The predicates
            // run against IDeviceManagerInfo entries, and IsLogicalDevice also loads the object
            // itself.
            _EtcMasterBuffer = _deviceManager.CreateDeviceBuffer(new Predicate<DeviceObject.IDeviceManagerInfo>(IsMaster));
            _EtcSlaveBuffer = _deviceManager.CreateDeviceBuffer(new Predicate<DeviceObject.IDeviceManagerInfo>(IsSlave));
            _logicalDeviceBuffer = _deviceManager.CreateDeviceBuffer(new Predicate<DeviceObject.IDeviceManagerInfo>(IsLogicalDevice));
        }

        /// <summary>
        /// Buffer for all master objects in the project.
        /// </summary>
        internal static DeviceObject.IDeviceManagerBuffer MasterBuffer
        {
            get { return _EtcMasterBuffer; }
        }

        /// <summary>
        /// Predicate to test if a device is an EtherCAT master.
        /// </summary>
        private bool IsMaster(DeviceObject.IDeviceManagerInfo deviceInfo)
        {
            // A device counts as a master when it has at least one connector of MASTER_TYPE in the
            // parent role.
            return deviceInfo.FindConnectors(ETCConstants.MASTER_TYPE, DeviceObject.ConnectorRole.Parent).Count > 0;
        }

        /// <summary>
        /// Buffer for all slave objects in the project.
        /// </summary>
        internal static DeviceObject.IDeviceManagerBuffer SlaveBuffer
        {
            get { return _EtcSlaveBuffer; }
        }

        /// <summary>
        /// Predicate to test if a device is an EtherCAT slave.
        /// </summary>
        private bool IsSlave(DeviceObject.IDeviceManagerInfo deviceInfo)
        {
            // Unlike IsMaster, a SLAVE_TYPE connector in either the parent role or the child role
            // is enough.
            return deviceInfo.FindConnectors(ETCConstants.SLAVE_TYPE, DeviceObject.ConnectorRole.Parent).Count > 0 ||
                   deviceInfo.FindConnectors(ETCConstants.SLAVE_TYPE, DeviceObject.ConnectorRole.Child).Count > 0;
        }

        /// <summary>
        /// Buffer for all logical devices.
        /// </summary>
        internal static DeviceObject.IDeviceManagerBuffer LogicalDevices
        {
            get { return _logicalDeviceBuffer; }
        }

        /// <summary>
        /// Predicate to test if a device is a logical device.
        /// </summary>
        private bool IsLogicalDevice(DeviceObject.IDeviceManagerInfo deviceInfo)
        {
            // The object is loaded for reading to reach ILogicalDevice. A device that implements
            // the interface but reports IsLogical as false is not buffered.
            Core.Objects.IMetaObject moLogical = Core.SystemInstances.ObjectMgr.GetObjectToRead(deviceInfo.ProjectHandle, deviceInfo.ObjectGuid);
            if (moLogical.Object is DeviceObject.ILogicalDevice)
            {
                DeviceObject.ILogicalDevice logicalDevice = (moLogical.Object as DeviceObject.ILogicalDevice);
                if (logicalDevice.IsLogical)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Registers an object for postponed recalculation and runs it once no undo action is in progress.
        /// </summary>
        private void SetEndCompound(int iProjectHandle, Guid ObjectGuid, EndCompoundType compoundType)
        {
            // The undo manager and the project handle are fetched again on each call and replace
            // the previous ones, so the pending state always follows the project of the latest
            // request.
            _undoMgr = Core.SystemInstances.ObjectMgr.GetUndoManager(iProjectHandle) as Core.Objects.IUndoManager2;
            _iProjectHandle = iProjectHandle;
            // Duplicate requests collapse: if the guid is already queued, its earlier
            // EndCompoundType stays. Example: a master queued first as MasterChange and then as
            // LogicalDeviceChange is processed only as MasterChange.
            if (!_dictObjects.ContainsKey(ObjectGuid))
            {
                _dictObjects.Add(ObjectGuid, compoundType);
            }
            // A project whose undo manager is not an IUndoManager2 falls through to the immediate
            // run below.
            if (_undoMgr != null)
            {
                // If in a compound action, undo, or redo, connect to their events and postpone updates.
                if (_undoMgr.InCompoundAction || _undoMgr.InRedo || _undoMgr.InUndo)
                {
                    // Handlers are attached only on the first deferral. _bUndoActive then stays
                    // true until EndActions detaches them, so later calls made during the same
                    // action do not attach duplicates.
                    if (!_bUndoActive)
                    {
                        _undoMgr.AfterEndCompoundAction += new EventHandler(_undoMgr_AfterEndCompoundAction);
                        _undoMgr.ActionUndone += new Core.Objects.UndoEventHandler(_undoMgr_ActionUndone);
                        _undoMgr.ActionRedone += new Core.Objects.UndoEventHandler(_undoMgr_ActionRedone);
                    }
                    // The guid stays in the queue; EndActions runs when one of the three undo
                    // events fires.
                    _bUndoActive = true;
                    return;
                }
            }
            // Outside undo activity the queue is drained at once. If _bUndoActive is already true,
            // either a deferred run is pending or EndActions is already executing further up the
            // stack, and the new guid waits in the queue for the next run.
            if (!_bUndoActive)
            {
                // Setting the flag first means any SetEndCompound triggered by the recalculation
                // itself only queues and does not recurse into EndActions; the finally block
                // clears the flag even if EndActions throws.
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
        /// Handles notifications after project load, triggering data check if primary project just loaded.
        /// </summary>
        private void ETCNotification_ProjectLoadFinished(object sender, Core.Objects.ProjectLoadFinishedEventArgs e)
        {
            // Only the primary project triggers the full check; loads of other projects are
            // ignored.
            if (Core.SystemInstances.Engine.Projects.PrimaryProject != null &&
                e.ProjectHandle == Core.SystemInstances.Engine.Projects.PrimaryProject.Handle)
            {
                this.CheckData();
            }
        }

        /// <summary>
        /// Runs the postponed actions after a compound action has ended.
        /// </summary>
        private void _undoMgr_AfterEndCompoundAction(object sender, EventArgs e)
        {
            // Any of the three undo events drains the queue. EndActions detaches all three, so for
            // one deferral only the first event to fire does the work.
            EndActions();
        }

        /// <summary>
        /// After-undo event handler for project change handling.
        /// </summary>
        private void _undoMgr_ActionUndone(object sender, Core.Objects.UndoEventArgs e)
        {
            // Drains guids that were queued while InUndo was true.
            EndActions();
        }

        /// <summary>
        /// After-redo event handler for project change handling.
        /// </summary>
        private void _undoMgr_ActionRedone(object sender, Core.Objects.UndoEventArgs e)
        {
            // Drains guids that were queued while InRedo was true.
            EndActions();
        }

        /// <summary>
        /// Performs all postponed recalculations after operations are finished.
        /// </summary>
        private void EndActions()
        {
            try
            {
                // Nothing runs without a project handle or without queued guids; a handle of -1
                // means an earlier run has already consumed the pending state.
                if (_iProjectHandle != -1 && _dictObjects.Count > 0)
                {
                    // The queue is copied and cleared before processing because the modifications
                    // below raise object events whose handlers call SetEndCompound and add to
                    // _dictObjects. Iterating the copy keeps that enumeration valid, and guids
                    // added during the run stay queued for a later run.
                    Dictionary<Guid, EndCompoundType> dictObjects = new Dictionary<Guid, EndCompoundType>();
                    foreach (var keyValuePair in _dictObjects)
                    {
                        dictObjects.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                    _dictObjects.Clear();
                    foreach (var keyValuePair in dictObjects)
                    {
                        Guid ObjectGuid = keyValuePair.Key;
                        // Objects deleted between queuing and draining are skipped, and so are
                        // objects whose content does not implement IDeviceObject.
                        if (Core.SystemInstances.ObjectMgr.ExistsObject(_iProjectHandle, ObjectGuid))
                        {
                            Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(_iProjectHandle, ObjectGuid);
                            if (mo != null && typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mo.Object.GetType()))
                            {
                                switch (keyValuePair.Value)
                                {
                                    case EndCompoundType.MasterChange:
                                        DeviceObject.IDeviceObject masterDevice = (DeviceObject.IDeviceObject)mo.Object;
                                        // Only a device whose identification type is MASTER_TYPE
                                        // is processed under MasterChange.
                                        if (masterDevice.DeviceIdentification.Type == ETCConstants.MASTER_TYPE)
                                        {
                                            ETCGlobalVariable glob = new ETCGlobalVariable();
                                            // The task configuration is checked for this master
                                            // first; after that, manual configuration is
                                            // recalculated for each connector.
                                            glob.CheckTaskconfig(true, mo.ObjectGuid);
                                            foreach (DeviceObject.IConnector con in masterDevice.Connectors)
                                            {
                                                // Bit 0 of the autoconfig value selects the mode,
                                                // and manual configuration is recalculated only when
                                                // that bit is clear. Example: "0" or "2" gives
                                                // iaChange & 1 == 0 and recalculates, while "1" or
                                                // "3" skips. Unparsable text leaves iaChange at 0
                                                // and also recalculates; a connector without the
                                                // parameter is skipped.
                                                DeviceObject.IParameter parAutoconfig = con.HostParameterSet.GetParameter((long)ETCConstants.ETC_AUTOCONFIG);
                                                if (parAutoconfig != null)
                                                {
                                                    int.TryParse(parAutoconfig.Value, out int iaChange);
                                                    if ((iaChange & 0x0001) == 0)
                                                        ETCHelper.CalcManualConfig(masterDevice.MetaObject, true);
                                                }
                                            }
                                        }
                                        break;

                                    case EndCompoundType.LogicalDeviceChange:
                                        // Safety devices are rebuilt by CalcSafetyNode, which
                                        // opens the object for modification itself.
                                        CalcSafetyNode(_iProjectHandle, ObjectGuid);
                                        break;

                                    case EndCompoundType.ModularChange:
                                        Core.Objects.IMetaObject mo2 = null;
                                        bool bFinished = true;
                                        try
                                        {
                                            // The coupler is opened for modification here because
                                            // UpdateModularDeviceData writes PDOs and SDOs
                                            // directly into the parameter sets of its connectors.
                                            mo2 = Core.SystemInstances.ObjectMgr.GetObjectToModify(_iProjectHandle, ObjectGuid);
                                            if (mo2 != null)
                                            {
                                                UpdateModularDeviceData(mo2.Object as DeviceObject.IDeviceObject);
                                            }
                                        }
                                        catch
                                        {
                                            // An exception during the rebuild is swallowed but
                                            // marks the modification as unfinished, and that
                                            // result is passed to SetObject below.
                                            bFinished = false;
                                        }
                                        finally
                                        {
                                            // The object is handed back whenever it was opened for
                                            // modification, so the modification begun by
                                            // GetObjectToModify is always closed; the second
                                            // argument reports whether the rebuild completed.
                                            if (mo2 != null && mo2.IsToModify)
                                            {
                                                Core.SystemInstances.ObjectMgr.SetObject(mo2, bFinished, null);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            // Every exception raised while draining is swallowed by the catch above, so this reset
            // and the handler detachment always run. Clearing the handle marks the queue as
            // consumed, and with _bUndoActive false again the next SetEndCompound may attach
            // handlers or run the queue immediately.
            if (_bUndoActive)
            {
                _iProjectHandle = -1;
                _bUndoActive = false;
            }

            // Detaching uses new delegate instances; under standard delegate equality they match
            // the earlier ones by target and method. Under the same rules, removing a handler that
            // was never attached, as after an immediate run, has no effect.
            if (_undoMgr != null)
            {
                _undoMgr.AfterEndCompoundAction -= new EventHandler(_undoMgr_AfterEndCompoundAction);
                _undoMgr.ActionUndone -= new Core.Objects.UndoEventHandler(_undoMgr_ActionUndone);
                _undoMgr.ActionRedone -= new Core.Objects.UndoEventHandler(_undoMgr_ActionRedone);
            }
        }

        /// <summary>
        /// Handles rename events. May trigger module recheck.
        /// </summary>
        private void ObjectMgr_ObjectRenamed(object sender, Core.Objects.ObjectRenamedEventArgs e)
        {
            // A rename runs only the module check; it triggers neither manual configuration nor a
            // safety recalculation.
            CheckModuleChange(e.ProjectHandle, e.ObjectGuid);
        }

        /// <summary>
        /// Checks if a module/device change happened to a device object, and triggers a rebuild if needed.
        /// </summary>
        private void CheckModuleChange(int nProjectHandle, Guid ObjectGuid)
        {
            // Nothing happens for guids that no longer exist or whose stub type is not a device.
            if (Core.SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
            {
                Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
                if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType))
                {
                    // A slot device is judged by the device placed in its slot: if that device is
                    // of MODULE_TYPE, the parent of the slot object is queued as ModularChange.
                    if (typeof(DeviceObject.ISlotDeviceObject).IsAssignableFrom(stub.ObjectType))
                    {
                        Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, ObjectGuid);
                        DeviceObject.IDeviceObject device = (mo.Object as DeviceObject.ISlotDeviceObject).GetDeviceObject();
                        if (device != null && device.DeviceIdentification.Type == ETCConstants.MODULE_TYPE)
                        {
                            SetEndCompound(nProjectHandle, mo.ParentObjectGuid, EndCompoundType.ModularChange);
                        }
                    }
                    // bCheck starts true and ETCHelper.CheckDeviceProperties may clear it; the
                    // object is loaded only when it stays true. This second route can name the
                    // same parent as the slot route above, and the queue then keeps a single
                    // entry.
                    bool bCheck = true;
                    ETCHelper.CheckDeviceProperties(stub, ref bCheck, ETCConstants.MODULE_TYPE);
                    if (bCheck)
                    {
                        Core.Objects.IMetaObject mo1 = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, ObjectGuid);
                        if (mo1 != null && typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mo1.Object.GetType()))
                        {
                            DeviceObject.IDeviceObject device = (DeviceObject.IDeviceObject)mo1.Object;
                            // For a MODULE_TYPE device the parent is queued, not the module,
                            // because EndActions hands the queued object to
                            // UpdateModularDeviceData as the coupler that holds the modules.
                            if (device.DeviceIdentification.Type == ETCConstants.MODULE_TYPE)
                            {
                                SetEndCompound(nProjectHandle, mo1.ParentObjectGuid, EndCompoundType.ModularChange);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if a slave changed, and triggers manual config for its master if needed.
        /// </summary>
        private void CheckManualConfig(int nProjectHandle, Guid ObjectGuid)
        {
            // Same existence and device-type screening as CheckModuleChange, but
            // CheckDeviceProperties is called with SLAVE_TYPE instead of MODULE_TYPE.
            if (Core.SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
            {
                Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
                if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType))
                {
                    bool bCheck = true;
                    ETCHelper.CheckDeviceProperties(stub, ref bCheck, ETCConstants.SLAVE_TYPE);
                    if (bCheck)
                    {
                        // The slave's master connector is looked up. Only a connector of
                        // MASTER_TYPE whose autoconfig value has bit 0 clear causes the device
                        // that owns that connector to be queued as MasterChange; an autoconfig
                        // value of "1" queues nothing.
                        DeviceObject.IConnector HostConnector = ETCHelper.GetConnectorMaster(ObjectGuid, nProjectHandle);
                        if (HostConnector != null && HostConnector.ModuleType == ETCConstants.MASTER_TYPE)
                        {
                            DeviceObject.IParameter parAutoconfig = HostConnector.HostParameterSet.GetParameter((long)ETCConstants.ETC_AUTOCONFIG);
                            if (parAutoconfig != null)
                            {
                                int.TryParse(parAutoconfig.Value, out int iaChange);
                                if ((iaChange & 0x0001) == 0)
                                {
                                    SetEndCompound(nProjectHandle, HostConnector.GetDeviceObject().MetaObject.ObjectGuid, EndCompoundType.MasterChange);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles ObjectAdding event for logical device physical type.
        /// </summary>
        private void ObjectMgr_ObjectAdding(object sender, Core.Objects.ObjectAddingEventArgs e)
        {
            // Only ILogicalDevice2 objects are considered; the same object is read as
            // IDeviceObject2 to get its identification type.
            if (e.Object is DeviceObject.ILogicalDevice2)
            {
                DeviceObject.ILogicalDevice2 logDevice = (e.Object as DeviceObject.ILogicalDevice2);
                DeviceObject.IDeviceObject2 device = logDevice as DeviceObject.IDeviceObject2;
                // A physical SLAVE_TYPE device that arrives with mapped devices but with
                // MappingPossible false gets the flag switched on. Objects that already allow
                // mapping are left untouched.
                if (device.DeviceIdentification.Type == ETCConstants.SLAVE_TYPE && logDevice.IsPhysical && logDevice.MappedDevices.Count > 0 && !logDevice.MappingPossible)
                {
                    logDevice.MappingPossible = true;
                }
            }
        }

        /// <summary>
        /// Handles ObjectAdded event, to (re)check task configuration, modules and manual configuration.
        /// </summary>
        private void ObjectMgr_ObjectAdded(object sender, Core.Objects.ObjectEventArgs e)
        {
            Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            Core.Objects.IUndoManager undoMgr = Core.SystemInstances.ObjectMgr.GetUndoManager(e.ProjectHandle);
            // A task configuration that Undo or Redo puts back comes with the bus task of its step.
            if (typeof(TaskConfig.ITaskConfigObject).IsAssignableFrom(stub.ObjectType) && !undoMgr.InUndo && !undoMgr.InRedo)
            {
                ETCGlobalVariable glob = new ETCGlobalVariable();
                glob.CheckTaskconfig(true, e.ObjectGuid);
            }
            // The module and manual configuration checks run for every added object, including
            // objects restored by undo or redo; each check filters by type itself.
            CheckModuleChange(e.ProjectHandle, e.ObjectGuid);
            CheckManualConfig(e.ProjectHandle, e.ObjectGuid);
        }

        /// <summary>
        /// Handles ObjectRemoving event, to (re)check modules and safety config.
        /// </summary>
        private void ObjectMgr_ObjectRemoving(object sender, Core.Objects.ObjectCancelEventArgs e)
        {
            // The three checks run in this order on removal. The safety check passes bRequest
            // false, so it queues safety recalculations instead of only remembering a target.
            CheckModuleChange(e.ProjectHandle, e.ObjectGuid);
            CheckManualConfig(e.ProjectHandle, e.ObjectGuid);
            CheckSafetyChange(e.ProjectHandle, e.ObjectGuid, false);
        }

        /// <summary>
        /// Aligns byte boundaries in PDO mapping for a module.
        /// </summary>
        private void DoAlignmentType(PDOTYPE type, ArrayList arModulePdoItems, ModulePdoGroup pdoGroup)
        {
            // uiPdoBitLength sums the bit sizes of every entry of every item of the given type
            // already in the list, across all groups added so far; iSM keeps the sync manager of
            // the last such item.
            uint uiPdoBitLength = 0;
            int iSM = -1;
            foreach (PDOITEM pdoItem in arModulePdoItems)
            {
                if (pdoItem.Type == type)
                {
                    iSM = pdoItem.iSm;
                    foreach (PDOITEMENTRY pdoEntry in pdoItem.Entry)
                    {
                        uiPdoBitLength += pdoEntry.uiSize;
                    }
                }
            }

            // Padding is added only when the group's alignment, counted in bytes, is non-zero and
            // the summed length is not a multiple of it. Example: alignment 2 means 16 bits; a
            // total of 20 bits leaves 20 % 16 = 4, so a 12-bit padding entry is appended and the
            // total becomes 32. With no item of this type the total is 0 and nothing is added.
            uint uiAlignment = pdoGroup.uiAlignment;
            if (uiAlignment != 0 && (uiPdoBitLength % (uiAlignment * 8)) != 0)
            {
                PDOITEM pdoItem = new PDOITEM();
                pdoItem.Type = type;
                // The padding item takes the group's RX or TX PDO index and the sync manager of
                // the last matching item, or -1 if there was none. It is marked fixed and carries
                // a single entry with no name and no data type.
                pdoItem.uiIndex = (type == PDOTYPE.RX) ? pdoGroup.usRxPdo : pdoGroup.usTxPdo;

                PDOITEMENTRY pdoEntry = new PDOITEMENTRY();
                pdoEntry.uiSize = (uiAlignment * 8) - (uiPdoBitLength % (uiAlignment * 8));
                pdoEntry.sName = string.Empty;
                pdoEntry.sDataType = string.Empty;

                pdoItem.Entry.Add(pdoEntry);
                pdoItem.iSm = iSM;
                pdoItem.iExpectedSm = iSM;
                pdoItem.bFixed = true;
                pdoItem.sName = string.Empty;
                pdoItem.iPdoEntryCount = 1;

                arModulePdoItems.Add(pdoItem);
            }
        }

        /// <summary>
        /// Aligns both RX and TX PDO groups.
        /// </summary>
        private void DoGroupAligment(ModulePdoGroup pdoGroup, ArrayList arModulePdoItems)
        {
            // RX is aligned before TX, and each type is padded on its own, so one group can
            // receive a padding item for each type.
            DoAlignmentType(PDOTYPE.RX, arModulePdoItems, pdoGroup);
            DoAlignmentType(PDOTYPE.TX, arModulePdoItems, pdoGroup);
        }

        /// <summary>
        /// Rebuilds the PDO and SDO configuration of a modular EtherCAT coupler from its modules,
        /// adjusting slot dependent indices and taking over existing mapping variables.
        /// </summary>
        private void UpdateModularDeviceData(DeviceObject.IDeviceObject couplerdevice)
        {
            // A null coupler is ignored. The coupler's XML description supplies the optional
            // module PDO groups, used here only for alignment, and the default slot increments.
            if (couplerdevice == null)
                return;
            XMLFileHelper xmlHelper = new XMLFileHelper(couplerdevice);
            List<ModulePdoGroup> pdoGroup = null;
            if (xmlHelper.HasModulePdoGroup())
                pdoGroup = xmlHelper.ModulePdoGroup;
            LoadSavePDOData process = new LoadSavePDOData();
            ArrayList arModulePdoItems = new ArrayList();
            LList<SDOITEM> lSDOItems = new LList<SDOITEM>();
            SortedList<int, ArrayList> slModulePdoItems = new SortedList<int, ArrayList>();

            DeviceObject.IConnector hostConnector = null;
            uint uiSlot = 0;
            uint uiTotSlots = 0;
            // These defaults from SlotsData apply until a per-slot SlotData entry overrides them.
            // Overrides are never reset, so a slot without its own entry keeps the increments of
            // the last slot that had one.
            uint uiConnectorSlotPdoIncrement = xmlHelper.SlotsData.uiSlotPdoIncrement;
            uint uiConnectorSlotGroupPdoIncrement = xmlHelper.SlotsData.uiSlotGroupPdoIncrement;
            uint uiConnectorSlotIndexIncrement = xmlHelper.SlotsData.uiSlotIndexIncrement;
            uint uiConnectorSlotGroupIndexIncrement = xmlHelper.SlotsData.uiSlotGroupIndexIncrement;
            // uiSlotGroup is the group of the current slot; uiMaxSlotGroup only sizes the
            // per-group module counters.
            uint uiSlotGroup = 0;
            uint uiMaxSlotGroup = 0;
            // The highest slot group number sizes uiaTotSlotGroups. Entries equal to 0xFFFFFFFF
            // are skipped here and never change uiSlotGroup below. Example: groups 0, 2 and
            // 0xFFFFFFFF give a maximum of 2 and an array of three counters.
            foreach (SlotData slotData in xmlHelper.SlotData)
            {
                if (slotData.uiSlotGroup > uiMaxSlotGroup && (slotData.uiSlotGroup != 0xFFFFFFFF))
                    uiMaxSlotGroup = slotData.uiSlotGroup;
            }

            uint[] uiaTotSlotGroups = new uint[(int)uiMaxSlotGroup + 1];
            bool bSlotGroup = false;

            // One pass over the coupler's connectors does two jobs. A connector with host
            // parameters supplies the current PDO list and becomes hostConnector, with the last
            // such connector winning; each parent-role connector is treated as the next slot.
            foreach (DeviceObject.IConnector connector in couplerdevice.Connectors)
            {
                if (connector.HostParameterSet.Count > 0)
                {
                    hostConnector = connector;
                    process.LoadDataFromConfig(arModulePdoItems, connector);
                }
                if (connector.ConnectorRole == DeviceObject.ConnectorRole.Parent)
                {
                    ushort usSlotRxPdo = 0;
                    ushort usSlotTxPdo = 0;
                    // uiSlot counts parent connectors, including slots without modules, and
                    // indexes SlotData; a slot past the end of SlotData keeps the previous
                    // increments.
                    if (xmlHelper.SlotData.Count > uiSlot)
                    {
                        uiConnectorSlotPdoIncrement = xmlHelper.SlotData[(int)uiSlot].uiSlotPdoIncrement;
                        uiConnectorSlotGroupPdoIncrement = xmlHelper.SlotData[(int)uiSlot].uiSlotGroupPdoIncrement;
                        uiConnectorSlotIndexIncrement = xmlHelper.SlotData[(int)uiSlot].uiSlotIndexIncrement;
                        uiConnectorSlotGroupIndexIncrement = xmlHelper.SlotData[(int)uiSlot].uiSlotGroupIndexIncrement;
                        // Once any slot names a group, bSlotGroup stays true for all later slots,
                        // and uiSlotGroup keeps the last named group for slots that do not name
                        // one.
                        if ((xmlHelper.SlotData[(int)uiSlot].uiSlotGroup != 0xFFFFFFFF))
                        {
                            uiSlotGroup = xmlHelper.SlotData[(int)uiSlot].uiSlotGroup;
                            bSlotGroup = true;
                        }
                        // A per-slot PDO increment of 0 read from the XML is replaced by 1.
                        if (uiConnectorSlotPdoIncrement == 0) uiConnectorSlotPdoIncrement = 1;
                    }
                    uiSlot++;

                    foreach (DeviceObject.IAdapter adapter in connector.Adapters)
                    {
                        foreach (Guid guidModule in adapter.Modules)
                        {
                            // uiTotSlots is a running 1-based count of modules over all slots, and
                            // uiaTotSlotGroups counts modules per group. Both are incremented
                            // before use, so the first module sees 1 and the offsets below
                            // subtract 1.
                            uiTotSlots++;
                            uiaTotSlotGroups[uiSlotGroup]++;
                            Core.Objects.IMetaObject moModule = Core.SystemInstances.ObjectMgr.GetObjectToRead(((Core.Objects.IObject)couplerdevice).MetaObject.ProjectHandle, guidModule);
                            if (moModule != null && moModule.Object is DeviceObject.IDeviceObject)
                            {
                                DeviceObject.IDeviceObject module = moModule.Object as DeviceObject.IDeviceObject;
                                XMLFileHelper xmlModuleHelper = new XMLFileHelper(module);
                                xmlModuleHelper.LoadSDOFromConfig();

                                foreach (SDOITEM sdoItem in xmlModuleHelper.GetSDOList)
                                {
                                    // Slot-dependent SDO indices are shifted by the module's
                                    // position. Without groups: index += (uiTotSlots - 1) * index
                                    // increment, so the third module with increment 0x10 adds
                                    // 0x20. With groups: index += group * increment + modules in
                                    // group - 1, using the group index increment for
                                    // group-dependent items; for group 2, increment 0x100 and the
                                    // second module of the group this adds 0x201.
                                    if (sdoItem.bDependsOnSlot || sdoItem.bDependsOnSlotGroup)
                                    {
                                        if (bSlotGroup)
                                        {
                                            if (sdoItem.bDependsOnSlotGroup)
                                                sdoItem.uiIndex += uiSlotGroup * uiConnectorSlotGroupIndexIncrement + uiaTotSlotGroups[uiSlotGroup] - 1;
                                            else
                                                sdoItem.uiIndex += uiSlotGroup * uiConnectorSlotIndexIncrement + uiaTotSlotGroups[uiSlotGroup] - 1;
                                        }
                                        else
                                        {
                                            sdoItem.uiIndex += (uiTotSlots - 1) * uiConnectorSlotIndexIncrement;
                                        }
                                    }
                                    // Module SDOs are flagged read-only before they are collected.
                                    // When the coupler's SDO list is saved, the read-only entries
                                    // are the ones discarded and replaced, so module SDOs from an
                                    // earlier rebuild do not pile up.
                                    sdoItem.bReadOnly = true;
                                    lSDOItems.Add(sdoItem);
                                }

                                foreach (DeviceObject.IConnector connectorModule in module.Connectors)
                                {
                                    int iModuleChannelInfoID = 0;
                                    // Only MODULE_TYPE connectors of the module contribute PDOs.
                                    // Their module PDO group parameter selects the group id, which
                                    // is 0 when the parameter is absent, empty or unparsable.
                                    if (connectorModule.ModuleType == ETCConstants.MODULE_TYPE)
                                    {
                                        if (connectorModule.HostParameterSet.Contains((long)ETCConstants.ETC_MODULE_MODULEPDOGROUP))
                                        {
                                            DeviceObject.IParameter par = connectorModule.HostParameterSet.GetParameter((long)ETCConstants.ETC_MODULE_MODULEPDOGROUP);
                                            if (!string.IsNullOrEmpty(par.Value))
                                                int.TryParse(par.Value, out iModuleChannelInfoID);
                                        }

                                        // The PDOs of each module connector are loaded into their
                                        // own list, which later becomes one value of
                                        // slModulePdoItems.
                                        LoadSavePDOData processModule = new LoadSavePDOData();
                                        ArrayList arModulePdoItemsModule = new ArrayList();

                                        processModule.LoadDataFromConfig(arModulePdoItemsModule, connectorModule);
                                        foreach (PDOITEM pdoItemModule in arModulePdoItemsModule)
                                        {
                                            // Slot-dependent PDO indices follow the same formulas
                                            // as the SDOs but use the PDO increments; without
                                            // groups, the fourth module with a PDO increment of 1
                                            // moves 0x1600 to 0x1603.
                                            if (pdoItemModule.bDependOnSlot || pdoItemModule.bDependOnSlotGroup)
                                            {
                                                if (pdoItemModule.Type == PDOTYPE.RX)
                                                    usSlotRxPdo++;
                                                else
                                                    usSlotTxPdo++;
                                                if (bSlotGroup)
                                                {
                                                    if (pdoItemModule.bDependOnSlotGroup)
                                                        pdoItemModule.uiIndex += uiSlotGroup * uiConnectorSlotGroupPdoIncrement + uiaTotSlotGroups[uiSlotGroup] - 1;
                                                    else
                                                        pdoItemModule.uiIndex += uiSlotGroup * uiConnectorSlotPdoIncrement + uiaTotSlotGroups[uiSlotGroup] - 1;
                                                }
                                                else
                                                {
                                                    pdoItemModule.uiIndex += (uiTotSlots - 1) * uiConnectorSlotPdoIncrement;
                                                }
                                            }
                                            foreach (PDOITEMENTRY pdoEntry in pdoItemModule.Entry)
                                            {
                                                // Entry indices of 0 are left alone; other
                                                // slot-dependent entries are shifted with the index
                                                // increments, not the PDO increments.
                                                if (pdoEntry.uiIndex != 0)
                                                {
                                                    if (pdoEntry.bDependOnSlot || pdoEntry.bDependOnSlotGroup)
                                                    {
                                                        if (bSlotGroup)
                                                        {
                                                            if (pdoEntry.bDependOnSlotGroup)
                                                                pdoEntry.uiIndex += uiSlotGroup * uiConnectorSlotGroupIndexIncrement + uiaTotSlotGroups[uiSlotGroup] - 1;
                                                            else
                                                                pdoEntry.uiIndex += uiSlotGroup * uiConnectorSlotIndexIncrement + uiaTotSlotGroups[uiSlotGroup] - 1;
                                                        }
                                                        else
                                                        {
                                                            pdoEntry.uiIndex += (uiTotSlots - 1) * uiConnectorSlotIndexIncrement;
                                                        }
                                                    }
                                                }
                                                // A named entry gets the module name in front, so
                                                // entry "Input 1" of module "Term3" becomes "Term3
                                                // Input 1"; an unnamed entry with index and subindex
                                                // 0 is named "---". These names later drive the
                                                // transfer of mapping variables.
                                                if (pdoEntry.sName != string.Empty)
                                                    pdoEntry.sName = moModule.Name + " " + pdoEntry.sName;
                                                else if (pdoEntry.uiIndex == 0 && pdoEntry.usSubIndex == 0)
                                                    pdoEntry.sName = "---";
                                            }
                                        }
                                        // The sort key puts the PDO group id in the upper 16 bits
                                        // and the module count in the lower bits, so
                                        // slModulePdoItems orders by group first and by module
                                        // position second. Example: group 1 with the fourth module
                                        // gives (1 << 16) + 4 = 65540, which sorts after every
                                        // group 0 key.
                                        int iKey = (iModuleChannelInfoID << 16) + (int)uiTotSlots;
                                        slModulePdoItems.Add(iKey, arModulePdoItemsModule);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The module lists are joined in key order into arModulePdoItemsUnsorted, with
            // alignment padding inserted at group boundaries.
            ArrayList arModulePdoItemsUnsorted = new ArrayList();
            int iLastModuleInfoID = 0;
            for (uint i = 0; i < slModulePdoItems.Count; i++)
            {
                int iKey = slModulePdoItems.Keys[(int)i];
                int iModuleChannelInfoID = iKey >> 16;
                // When the group id changes, the list built so far is padded to the alignment of
                // the new group before that group's items are added. iLastModuleInfoID starts at
                // 0, so a first group 0 gets no leading padding; a first group 1 is padded to
                // group 1's alignment, which changes nothing on the still empty list.
                if (iLastModuleInfoID != iModuleChannelInfoID)
                {
                    // Group ids without a matching entry in the XML group list are not aligned.
                    if (pdoGroup != null && pdoGroup.Count > iModuleChannelInfoID)
                    {
                        DoGroupAligment(pdoGroup[iModuleChannelInfoID], arModulePdoItemsUnsorted);
                    }
                }
                iLastModuleInfoID = iModuleChannelInfoID;

                ArrayList arList = slModulePdoItems.Values[(int)i];
                foreach (PDOITEM pdoItem in arList)
                {
                    // Each item is passed to Clone on a new PDOITEM, and bNoChannels is cleared on
                    // that new item; the rest of the method changes and saves these new items.
                    PDOITEM pdoItemMap = new PDOITEM();
                    pdoItemMap.Clone(pdoItem);
                    pdoItemMap.bNoChannels = false;
                    arModulePdoItemsUnsorted.Add(pdoItemMap);
                }
            }
            // The end of the list is padded to the alignment of the last group seen.
            if (pdoGroup != null && pdoGroup.Count > iLastModuleInfoID)
            {
                DoGroupAligment(pdoGroup[iLastModuleInfoID], arModulePdoItemsUnsorted);
            }
            // Without a connector holding host parameters there is nowhere to write, and the
            // method ends without changes.
            if (hostConnector != null)
            {
                int iUnmapPosRxPdo = 0;
                int iUnmapPosTxPdo = 0;
                // The allowed numbers of existing RX and TX PDOs come from the parameters' default
                // values; a missing parameter or unparsable text gives 0.
                int iNoRxPdo = 0;
                int iNoTxPdo = 0;
                if (hostConnector.HostParameterSet.Contains((long)ETCConstants.ETC_NORXPDO))
                {
                    int.TryParse(hostConnector.HostParameterSet.GetParameter((long)ETCConstants.ETC_NORXPDO).DefaultValue, out iNoRxPdo);
                }
                if (hostConnector.HostParameterSet.Contains((long)ETCConstants.ETC_NOTXPDO))
                {
                    int.TryParse(hostConnector.HostParameterSet.GetParameter((long)ETCConstants.ETC_NOTXPDO).DefaultValue, out iNoTxPdo);
                }
                ArrayList arUnmapEntries = new ArrayList();
                // Existing PDOs that survive the filters below are numbered first; everything else
                // comes from the modules.
                foreach (PDOITEM pdoItem in arModulePdoItems)
                {
                    bool bUnmap = false;
                    // An existing item in the 0x1600-0x16FE or 0x1A00-0x1AFE index ranges is
                    // dropped if it has no entries, or if any of its entries has index 0 or an
                    // index in 0x6000-0x7FFF.
                    if ((pdoItem.uiIndex >= 0x1600 && pdoItem.uiIndex < 0x16FF) || (pdoItem.uiIndex >= 0x1A00 && pdoItem.uiIndex < 0x1AFF))
                    {
                        if (pdoItem.Entry.Count == 0)
                            bUnmap = true;
                        foreach (PDOITEMENTRY pdoEntry in pdoItem.Entry)
                        {
                            if ((pdoEntry.uiIndex >= 0x6000 && pdoEntry.uiIndex < 0x8000) || pdoEntry.uiIndex == 0)
                            {
                                bUnmap = true;
                                break;
                            }
                        }
                    }
                    // Surviving items are also capped by count per type. Example: with iNoRxPdo 2,
                    // the first two RX items keep config indices 0 and 1 and the third is dropped;
                    // with the parameter absent, iNoRxPdo is 0 and every RX item is dropped.
                    if (!bUnmap)
                    {
                        if (pdoItem.Type == PDOTYPE.RX && iNoRxPdo <= iUnmapPosRxPdo)
                            bUnmap = true;
                        if (pdoItem.Type == PDOTYPE.TX && iNoTxPdo <= iUnmapPosTxPdo)
                            bUnmap = true;
                    }
                    if (bUnmap)
                        continue;
                    if (pdoItem.Type == PDOTYPE.RX)
                        pdoItem.iConfigIndex = iUnmapPosRxPdo++;
                    else
                        pdoItem.iConfigIndex = iUnmapPosTxPdo++;
                    arUnmapEntries.Add(pdoItem);
                }
                // iNoSortRxPdo holds the number of kept existing items of both types; it is used
                // only in the mapping comparison below.
                int iNoSortRxPdo = arUnmapEntries.Count;
                // Module items continue the per-type config index numbering after the kept items.
                // Example: two kept RX items followed by three module RX items give RX indices 0
                // to 4.
                foreach (PDOITEM pdoItem in arModulePdoItemsUnsorted)
                {
                    if (pdoItem.Type == PDOTYPE.RX)
                        pdoItem.iConfigIndex = iUnmapPosRxPdo++;
                    else
                        pdoItem.iConfigIndex = iUnmapPosTxPdo++;
                    foreach (PDOITEMENTRY pdoEntry in pdoItem.Entry)
                    {
                        foreach (PDOITEM pdoItemMap in arModulePdoItems)
                        {
                            foreach (PDOITEMENTRY pdoEntryMap in pdoItemMap.Entry)
                            {
                                // Mapping variables are carried over from the old list. An entry
                                // takes the variable of any old entry with the same name, or, when
                                // the module items plus the kept items equal the old item count,
                                // of any old entry with the same index and subindex. Only
                                // non-empty variables are copied, and a later match overwrites an
                                // earlier one.
                                if (pdoEntryMap.sName == pdoEntry.sName || (arModulePdoItemsUnsorted.Count + iNoSortRxPdo == arModulePdoItems.Count &&
                                    pdoEntryMap.uiIndex == pdoEntry.uiIndex && pdoEntryMap.usSubIndex == pdoEntry.usSubIndex))
                                {
                                    if (!string.IsNullOrEmpty(pdoEntryMap.stMappingVariable))
                                        pdoEntry.stMappingVariable = pdoEntryMap.stMappingVariable;
                                }
                            }
                        }
                    }
                    arUnmapEntries.Add(pdoItem);
                }
                bool bChanged = false;
                // Equal item counts lead to a pairwise comparison after both lists are sorted by
                // PDO index; different counts count as a change outright. Items that share an
                // index overwrite each other in the sorted list, leaving the last one.
                if (arUnmapEntries.Count == arModulePdoItems.Count)
                {
                    SortedList<uint, PDOITEM> sortList = new SortedList<uint, PDOITEM>();
                    SortedList<uint, PDOITEM> sortList2 = new SortedList<uint, PDOITEM>();
                    foreach (PDOITEM pdoItem in arModulePdoItems)
                    {
                        sortList[pdoItem.uiIndex] = pdoItem;
                    }
                    foreach (PDOITEM pdoItem in arUnmapEntries)
                    {
                        sortList2[pdoItem.uiIndex] = pdoItem;
                    }
                    for (int i = 0; i < sortList.Count && i < sortList2.Count; i++)
                    {
                        if (!sortList.Values[i].IsEqual(sortList2.Values[i]))
                        {
                            bChanged = true;
                        }
                    }
                }
                else
                {
                    bChanged = true;
                }
                // The connector's PDOs are replaced and the SDO list rewritten only on a change,
                // so an unchanged coupler is not written to.
                if (bChanged)
                {
                    process.DeleteAllPdos(hostConnector, arModulePdoItems);
                    foreach (PDOITEM pdoItem in arUnmapEntries)
                    {
                        process.AddPDOItem(arUnmapEntries, pdoItem, hostConnector);
                    }
                    // The coupler's current SDOs are reloaded; entries not flagged read-only are
                    // kept in front, and the newly computed module SDOs are appended after them
                    // before saving.
                    xmlHelper.LoadSDOFromConfig();
                    // Nothing is saved when both the module SDOs and the coupler's existing SDOs
                    // are empty.
                    if (lSDOItems.Count > 0 || xmlHelper.GetSDOList.Count > 0)
                    {
                        ArrayList sdoItems = new ArrayList();
                        foreach (SDOITEM sdoItems1 in xmlHelper.GetSDOList)
                        {
                            if (!sdoItems1.bReadOnly)
                                sdoItems.Add(sdoItems1);
                        }
                        xmlHelper.GetSDOList.Clear();
                        xmlHelper.GetSDOList.AddRange(sdoItems);
                        xmlHelper.GetSDOList.AddRange(lSDOItems);
                        xmlHelper.SaveSDOToConfig();
                    }
                }
            }
        }

        /// <summary>
        /// Re-checks the data of an EtherCAT slave if no editor is open for it.
        /// </summary>
        private void CheckData(int iProjectHandle, Guid ObjectGuid)
        {
            // Called for any object guid; the stub type and CheckDeviceProperties narrow it down
            // to SLAVE_TYPE devices.
            Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, ObjectGuid);
            if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType))
            {
                bool bCheck = true;
                ETCHelper.CheckDeviceProperties(stub, ref bCheck, ETCConstants.SLAVE_TYPE);
                if (bCheck)
                {
                    Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, ObjectGuid);
                    if (mo != null && typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mo.Object.GetType()))
                    {
                        DeviceObject.IDeviceObject slaveDevice = (DeviceObject.IDeviceObject)mo.Object;
                        if (slaveDevice.DeviceIdentification.Type == ETCConstants.SLAVE_TYPE)
                        {
                            // The check is skipped while any open editor shows this object; the
                            // whole editor list is scanned.
                            bool bFound = false;
                            Core.Objects.IEditor[] allEditors = Core.SystemInstances.Engine.EditorManager.GetEditors();
                            foreach (Core.Objects.IEditor editor in allEditors)
                            {
                                if (editor.ObjectGuid == ObjectGuid)
                                    bFound = true;
                            }
                            if (!bFound)
                            {
                                // A freshly created EthercatSlaveEditorPage runs the check on the
                                // object, identified by guid and project handle.
                                EthercatSlaveEditorPage esEPage = new EthercatSlaveEditorPage();
                                esEPage.CheckData(ObjectGuid, iProjectHandle);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles notification of project compilation, injecting or updating the EtherCAT global variable list.
        /// </summary>
        private void OnCompile(object sender, Core.LanguageModel.CompileEventArgs e)
        {
            // On every BeforeCompile, a new ETCGlobalVariable is built for the application being
            // compiled and put into the language model with the flag set to true.
            Core.SystemInstances.LanguageModelMgr.PutLanguageModel(new ETCGlobalVariable(e.ApplicationGuid), true);
        }

        /// <summary>
        /// Handles ObjectAdded event, to (re)check masters and slaves.
        /// </summary>
        private void OnObjectAdded(object sender, Core.Objects.ObjectEventArgs e)
        {
            Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType))
            {
                bool bCheck = true;
                // Added master devices are queued as MasterChange, so task and manual
                // configuration run once any compound action around the add has ended.
                ETCHelper.CheckDeviceProperties(stub, ref bCheck, ETCConstants.MASTER_TYPE);
                if (bCheck)
                {
                    Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
                    if (mo != null && typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mo.Object.GetType()))
                    {
                        DeviceObject.IDeviceObject masterDevice = (DeviceObject.IDeviceObject)mo.Object;
                        if (masterDevice.DeviceIdentification.Type == ETCConstants.MASTER_TYPE)
                        {
                            SetEndCompound(e.ProjectHandle, e.ObjectGuid, EndCompoundType.MasterChange);
                        }
                    }
                }
            }

            // The slave data check runs for every added object, master or not; CheckData(int,
            // Guid) does its own type filtering.
            this.CheckData(e.ProjectHandle, e.ObjectGuid);
        }

        /// <summary>
        /// Checks the network adapter settings of a master and reports missing source addresses
        /// as well as duplicate alias/FSoE addresses of its slaves.
        /// </summary>
        public static void CheckData(DeviceObject.IDeviceObject masterdevice)
        {
            // Null and non-master devices are ignored. Most parameters are read only from
            // MASTER_TYPE connectors that have host parameters, but the second-adapter settings
            // are read from any connector; when several connectors hold a value, the last one read
            // wins.
            if (masterdevice != null && masterdevice.DeviceIdentification.Type == ETCConstants.MASTER_TYPE)
            {
                uint uiMacAdr1 = 0;
                uint uiMacAdr2 = 0;
                bool bSelectNetworkByName1 = false;
                string strMasterNetworkName1 = string.Empty;
                bool bEnableSecondAdapter = false;
                bool bSelectNetworkByName2 = false;
                bool bAutotConfig = false;
                string strMasterNetworkName2 = string.Empty;
                MacAddress macAddress = new MacAddress();

                foreach (DeviceObject.IConnector connector in masterdevice.Connectors)
                {
                    if (connector.ModuleType == ETCConstants.MASTER_TYPE && connector.HostParameterSet.Count > 0)
                    {
                        // Autoconfig counts as on for any non-zero integer; text that does not
                        // parse counts as 0, which is off.
                        if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_AUTOCONFIG))
                        {
                            string strAutoConfig = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_AUTOCONFIG).Value;
                            if (!string.IsNullOrEmpty(strAutoConfig))
                            {
                                int.TryParse(strAutoConfig, out int iAuto);
                                bAutotConfig = iAuto != 0;
                            }
                        }
                        // The MAC parameters are parsed as unsigned integers. Only whether they
                        // are zero matters below, and unparsable text leaves 0.
                        if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_MACADR1))
                        {
                            string strMacAdr1 = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_MACADR1).Value;
                            if (!string.IsNullOrEmpty(strMacAdr1))
                                uint.TryParse(strMacAdr1, out uiMacAdr1);
                        }
                        if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_MACADR2))
                        {
                            string strMacAdr2 = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_MACADR2).Value;
                            if (!string.IsNullOrEmpty(strMacAdr2))
                                uint.TryParse(strMacAdr2, out uiMacAdr2);
                        }
                        if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_MASTER_NETWORKNAME))
                        {
                            string strName = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_MASTER_NETWORKNAME).Value;
                            // Single quotes are stripped from the network name, so a name made
                            // only of quotes counts as empty in the check below.
                            if (!string.IsNullOrEmpty(strName))
                                strMasterNetworkName1 = strName.Replace("'", "");
                        }
                        if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_MASTER_SELECTNETWORKBYNAME))
                        {
                            string str = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_MASTER_SELECTNETWORKBYNAME).Value;
                            if (!string.IsNullOrEmpty(str))
                                bool.TryParse(str, out bSelectNetworkByName1);
                        }
                    }
                    if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_ENABLESECONDADAPTER))
                    {
                        // bool.TryParse accepts only "True" or "False", ignoring case; any other
                        // text leaves the second adapter disabled.
                        bool.TryParse(connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_ENABLESECONDADAPTER).Value, out bEnableSecondAdapter);
                        if (bEnableSecondAdapter)
                        {
                            if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_SECONDMACADR))
                            {
                                // The second MAC is converted to a 6-byte array and stored in
                                // MacAddress; its FirstDWord and SecondDWord are tested for zero
                                // below.
                                string strMacAdr = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_SECONDMACADR).Value;
                                if (!string.IsNullOrEmpty(strMacAdr))
                                    macAddress.SetMacAddress(PrmDataUtil.ConvertStringToArray(strMacAdr, 6));
                            }
                            if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_MASTER_SECONDSELECTNETWORKBYNAME))
                            {
                                string str = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_MASTER_SECONDSELECTNETWORKBYNAME).Value;
                                if (!string.IsNullOrEmpty(str))
                                    bool.TryParse(str, out bSelectNetworkByName2);
                            }
                            if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_MASTER_SECONDNETWORKNAME))
                            {
                                string strName = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_MASTER_SECONDNETWORKNAME).Value;
                                if (!string.IsNullOrEmpty(strName))
                                    strMasterNetworkName2 = strName.Replace("'", "");
                            }
                        }
                    }
                }
                // Old messages of this master are cleared before any new ones are added, so each
                // run replaces the previous results; the alias and FSoE check that follows adds
                // its own messages under the same host.
                ClearMessages(masterdevice.MetaObject.ObjectGuid);
                CheckAliasFSoEAddress(masterdevice.MetaObject.ProjectHandle, masterdevice.MetaObject.ObjectGuid, bAutotConfig);
                // An error is reported when no source is configured: both MACs are zero without
                // select-by-name, or select-by-name is set with an empty name. Example: MAC1 "0",
                // MAC2 empty and select-by-name false give the error; select-by-name true with a
                // non-empty name does not, whatever the MACs are.
                if ((uiMacAdr1 == 0 && uiMacAdr2 == 0 && !bSelectNetworkByName1) || (bSelectNetworkByName1 && String.IsNullOrEmpty(strMasterNetworkName1)))
                {
                    string strErrorMessage = Strings.ErrorSetSourceMacID;
                    strErrorMessage = masterdevice.DeviceInfo.Name + " : " + strErrorMessage;
                    EtherCATMessage mes = new EtherCATMessage(strErrorMessage, Core.Messages.Severity.Error, masterdevice.MetaObject.ObjectGuid, 0L);
                    AddMessage(masterdevice.MetaObject.ObjectGuid, mes);
                }
                // The second adapter is tested the same way, but only when it is enabled, and it
                // uses the 6-byte MAC instead of the integer values.
                if (bEnableSecondAdapter)
                {
                    if ((macAddress.FirstDWord == 0 && macAddress.SecondDWord == 0 && !bSelectNetworkByName2) || (bSelectNetworkByName2 && String.IsNullOrEmpty(strMasterNetworkName2)))
                    {
                        string strErrorMessage = Strings.ErrorSetSourceMacID;
                        strErrorMessage = masterdevice.DeviceInfo.Name + " : " + strErrorMessage;
                        EtherCATMessage mes = new EtherCATMessage(strErrorMessage, Core.Messages.Severity.Error, masterdevice.MetaObject.ObjectGuid, 0L);
                        AddMessage(masterdevice.MetaObject.ObjectGuid, mes);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the io application of the host device.
        /// </summary>
        internal static Guid GetIoApplication(Guid hostGuid)
        {
            // The lookup always uses the primary project, not the project of the device; the host
            // is the topmost ancestor of hostGuid.
            if (Core.SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                int projHandle = Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
                Core.Objects.IMetaObjectStub host = GetHostStub(projHandle, hostGuid);
                if (host != null)
                {
                    Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(host.ProjectHandle, host.ObjectGuid);
                    if (mo != null && mo.Object is DeviceObject.IDeviceObject2)
                    {
                        // Guid.Empty is returned when there is no primary project, when the guid
                        // cannot be found, or when the host's driver info does not implement
                        // IDriverInfo5.
                        DeviceObject.IDriverInfo5 driverInfo = (mo.Object as DeviceObject.IDeviceObject2).DriverInfo as DeviceObject.IDriverInfo5;
                        if (driverInfo != null)
                            return driverInfo.IoApplication;
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Handles events for ObjectModificationRequested, checking modules and safety devices.
        /// </summary>
        private void ObjectMgr_ObjectModificationRequested(object sender, Core.Objects.ObjectCancelEventArgs e)
        {
            // Runs before a change is applied. The module check may queue the coupler, and the
            // safety check with bRequest true stores the current mapping target in
            // _guidLastRequest for the matching ObjectModified call.
            CheckModuleChange(e.ProjectHandle, e.ObjectGuid);
            CheckSafetyChange(e.ProjectHandle, e.ObjectGuid, true);
        }

        /// <summary>
        /// Handles ObjectModified event for masters and slaves, recalculates data accordingly.
        /// </summary>
        private void OnObjectModified(object sender, Core.Objects.ObjectModifiedEventArgs e)
        {
            if (Core.SystemInstances.ObjectMgr.ExistsObject(e.ProjectHandle, e.ObjectGuid))
            {
                Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
                if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType))
                {
                    // For any device object, the nearest MASTER_TYPE ancestor, or the object
                    // itself, is found and its messages are recomputed.
                    Core.Objects.IMetaObject masterMO = GetMaster(e.ProjectHandle, e.ObjectGuid);
                    if (masterMO != null)
                    {
                        CheckData(masterMO.Object as DeviceObject.IDeviceObject);
                    }
                }
                // The slave data and safety checks run for every existing object, whatever its
                // type, and each filters on its own. The safety check uses bRequest false, so here
                // it queues recalculations, possibly using the target remembered during the
                // request.
                this.CheckData(e.ProjectHandle, e.ObjectGuid);
                CheckSafetyChange(e.ProjectHandle, e.ObjectGuid, false);
            }
        }

        /// <summary>
        /// Recalculates FSoE safety node data for EL69xx logical devices.
        /// </summary>
        internal void CalcSafetyNode(int nProjectHandle, Guid objectGuid)
        {
            // Only a device stub is processed, and only after Init has created the logical device
            // buffer.
            Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType) && stub != null && _logicalDeviceBuffer != null)
            {
                uint uiModuleAddress = 0;
                uint uiInstance = 0;
                List<CopyFSoEData> liCopyData = new List<CopyFSoEData>();
                ArrayList arPdoItems = new ArrayList();
                uint uiStandardInVars = 0;
                uint uiStandardOutVars = 0;
                uint uiDstBitOffset = 0;
                uint uiSrcBitOffset = 0;
                Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
                // The safety device's module address and instance come from its first connector
                // that reports a non-zero module address; if none does, both keep the values
                // reported by the last connector.
                foreach (DeviceObject.IConnector connector in (mo.Object as DeviceObject.IDeviceObject).Connectors)
                {
                    (connector as DeviceObject.IIoProvider).GetModuleAddress(out uiModuleAddress, out uiInstance);
                    if (uiModuleAddress != 0)
                        break;
                }

                // dictMappedDevices maps each logical IO or logical device guid to the guid of the
                // device it is mapped to; these pairs define the FSoE connections built below.
                Dictionary<Guid, Guid> dictMappedDevices = new Dictionary<Guid, Guid>();
                bool bSafetyApplication = false;
                // First source: safety applications below a PLC logic child of this device. Their
                // logical IOs that are mapped to device objects become connections; logical IOs
                // mapped to a logical GVL object only add to the standard variable counts.
                foreach (Guid guidChild in mo.SubObjectGuids)
                {
                    Core.Objects.IMetaObjectStub stubChild = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidChild);
                    if (typeof(PlcLogicObject.IPlcLogicObject).IsAssignableFrom(stubChild.ObjectType))
                    {
                        foreach (Guid guidApplication in stubChild.SubObjectGuids)
                        {
                            Core.Objects.IMetaObjectStub stubApplication = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidApplication);
                            if (typeof(EthercatModularDevice.IEtherCATSafetyApplication).IsAssignableFrom(stubApplication.ObjectType))
                            {
                                bSafetyApplication = true;
                                Core.Objects.IMetaObject moApplication = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidApplication);
                                Guid[] aguidLogicalIOs = (moApplication.Object as EthercatModularDevice.IEtherCATSafetyApplication).GetLogicalIOs();
                                if (aguidLogicalIOs != null && aguidLogicalIOs.Length > 0)
                                {
                                    foreach (Guid guidLogicalIO in aguidLogicalIOs)
                                    {
                                        Core.Objects.IMetaObject moLogicalIO = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidLogicalIO);
                                        if (moLogicalIO.Object is DeviceObject.ILogicalDevice)
                                        {
                                            DeviceObject.ILogicalDevice logicalIO = moLogicalIO.Object as DeviceObject.ILogicalDevice;
                                            if (logicalIO.MappedDevices != null)
                                            {
                                                foreach (DeviceObject.IMappedDevice mappedDevice in logicalIO.MappedDevices)
                                                {
                                                    if (mappedDevice.IsMapped)
                                                    {
                                                        Core.Objects.IMetaObject moMapped = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, mappedDevice.GetMappedDevice);
                                                        if (moMapped.Object is DeviceObject.IDeviceObject)
                                                        {
                                                            dictMappedDevices.Add(guidLogicalIO, moMapped.ObjectGuid);
                                                        }
                                                        if (moMapped.Object is DeviceObject.ILogicalGVLObject)
                                                        {
                                                            DeviceObject.IDeviceObject logicalIODevice = moLogicalIO.Object as DeviceObject.IDeviceObject;
                                                            foreach (DeviceObject.IConnector connectorIO in logicalIODevice.Connectors)
                                                            {
                                                                foreach (DeviceObject.IParameter parameter in connectorIO.HostParameterSet)
                                                                {
                                                                    // Directions are crossed: an Input parameter of the
                                                                    // logical IO counts as a standard out variable, and
                                                                    // Output or OutputReadOnly counts as a standard in
                                                                    // variable. Example: 3 Input and 2 Output parameters
                                                                    // give uiStandardOutVars 3 and uiStandardInVars 2.
                                                                    if (parameter.ChannelType == DeviceObject.ChannelType.Input)
                                                                        uiStandardOutVars++;
                                                                    if (parameter.ChannelType == DeviceObject.ChannelType.Output || parameter.ChannelType == DeviceObject.ChannelType.OutputReadOnly)
                                                                        uiStandardInVars++;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Second source, used only when there is no safety application: every buffered
                // logical device whose safety host, as found by GetMosEL6900, is this device. A
                // mapped device object with a child-role connector becomes a connection, and GVL
                // mappings again feed the standard variable counts.
                if (!bSafetyApplication)
                {
                    foreach (Guid guidLogical in _logicalDeviceBuffer.DeviceGuids)
                    {
                        Core.Objects.IMetaObjectStub mosSafety = GetMosEL6900(nProjectHandle, guidLogical);
                        if (mosSafety != null && mosSafety.ObjectGuid == stub.ObjectGuid)
                        {
                            Core.Objects.IMetaObject moLogical = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidLogical);
                            if (moLogical.Object is DeviceObject.ILogicalDevice)
                            {
                                DeviceObject.ILogicalDevice logicalDevice = moLogical.Object as DeviceObject.ILogicalDevice;
                                if (logicalDevice.MappedDevices != null)
                                {
                                    foreach (DeviceObject.IMappedDevice mappedDevice in logicalDevice.MappedDevices)
                                    {
                                        if (mappedDevice.IsMapped)
                                        {
                                            Core.Objects.IMetaObject moMapped = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, mappedDevice.GetMappedDevice);
                                            if (moMapped.Object is DeviceObject.IDeviceObject)
                                            {
                                                foreach (DeviceObject.IConnector connectorMapped in (moMapped.Object as DeviceObject.IDeviceObject).Connectors)
                                                {
                                                    if (connectorMapped.ConnectorRole == DeviceObject.ConnectorRole.Child)
                                                        dictMappedDevices.Add(guidLogical, moMapped.ObjectGuid);
                                                }
                                            }
                                            if (moMapped.Object is DeviceObject.ILogicalGVLObject)
                                            {
                                                DeviceObject.IDeviceObject logicalIODevice = moLogical.Object as DeviceObject.IDeviceObject;
                                                foreach (DeviceObject.IConnector connectorIO in logicalIODevice.Connectors)
                                                {
                                                    foreach (DeviceObject.IParameter parameter in connectorIO.HostParameterSet)
                                                    {
                                                        if (parameter.ChannelType == DeviceObject.ChannelType.Input)
                                                            uiStandardOutVars++;
                                                        if (parameter.ChannelType == DeviceObject.ChannelType.Output || parameter.ChannelType == DeviceObject.ChannelType.OutputReadOnly)
                                                            uiStandardInVars++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (dictMappedDevices.Count > 0)
                {
                    // The connection counters and the source and destination bit offsets run
                    // across all mapped devices, so each FSoE connection gets the next connection
                    // number and the next position in the safety device's process data.
                    uint uiRxConnection = 0;
                    uint uiTxConnection = 0;
                    uint uiSlaveModuleAddress = 0;
                    uint uiSlaveInstance = 0;
                    foreach (KeyValuePair<Guid, Guid> kvMapped in dictMappedDevices)
                    {
                        Core.Objects.IMetaObject moSlave = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, kvMapped.Value);
                        // Only mapped targets that are logical devices contribute. uiMappedIndex
                        // is the position of the logical IO in the target's own mapped device
                        // list, or 0 if it is not found there.
                        if (moSlave.Object is DeviceObject.ILogicalDevice)
                        {
                            uint uiMappedIndex = 0;
                            DeviceObject.ILogicalDevice slaveLogical = moSlave.Object as DeviceObject.ILogicalDevice;
                            for (uint i = 0; i < slaveLogical.MappedDevices.Count; i++)
                            {
                                if (((DeviceObject.IMappedDevice)slaveLogical.MappedDevices[(int)i]).GetMappedDevice == kvMapped.Key)
                                {
                                    uiMappedIndex = i;
                                    break;
                                }
                            }
                            // For each connector of the target, the RX and TX bit lengths and PDO
                            // counts restart at 0; they give the position of each PDO within that
                            // connector.
                            foreach (DeviceObject.IConnector connectorSlave in (moSlave.Object as DeviceObject.IDeviceObject).Connectors)
                            {
                                uint uiTxBitLength = 0;
                                uint uiRxBitLength = 0;
                                uint uiRxPdoCount = 0;
                                uint uiTxPdoCount = 0;
                                (connectorSlave as DeviceObject.IIoProvider).GetModuleAddress(out uiSlaveModuleAddress, out uiSlaveInstance);
                                LoadSavePDOData processSlave = new LoadSavePDOData();
                                ArrayList arSlavePdoItems = new ArrayList();
                                processSlave.LoadDataFromConfig(arSlavePdoItems, connectorSlave);
                                foreach (PDOITEM pdoItem in arSlavePdoItems)
                                {
                                    // Only PDOs whose name contains "fsoe", ignoring case, are
                                    // used.
                                    if (pdoItem.sName.ToLowerInvariant().Contains("fsoe"))
                                    {
                                        uint uiBitLength = 0;
                                        foreach (PDOITEMENTRY pdoEntry in pdoItem.Entry)
                                        {
                                            if (pdoEntry.uiIndex != 0)
                                            {
                                                // Each non-zero entry index is rebased: the low 9
                                                // bits are cleared, a leading 6 becomes 7 and any
                                                // other leading hex digit becomes 6, and 16 times
                                                // the connection number is added. Example: 0x6001 on
                                                // the second RX connection becomes 0x6000, then
                                                // 0x7000, then 0x7010.
                                                pdoEntry.uiIndex = pdoEntry.uiIndex & 0xFE00;
                                                if ((pdoEntry.uiIndex & 0xF000) == 0x6000)
                                                    pdoEntry.uiIndex = (pdoEntry.uiIndex & 0x0FFF) | 0x7000;
                                                else
                                                    pdoEntry.uiIndex = (pdoEntry.uiIndex & 0x0FFF) | 0x6000;
                                                if (pdoItem.Type == PDOTYPE.RX)
                                                    pdoEntry.uiIndex += uiRxConnection * 16;
                                                else
                                                    pdoEntry.uiIndex += uiTxConnection * 16;
                                            }
                                            uiBitLength += pdoEntry.uiSize;
                                        }
                                        // Every FSoE PDO is marked fixed and mandatory, but only
                                        // those picked by the tests below are added to the new
                                        // layout.
                                        pdoItem.bFixed = true;
                                        pdoItem.bMandatory = true;
                                        // The RX PDO is picked by position: its base index plus
                                        // the number of RX PDOs seen before it on this connector
                                        // must equal 0x1600 + uiMappedIndex. Example: with
                                        // uiMappedIndex 1, a second RX PDO at 0x1600 gives 0x1600
                                        // + 1 and is picked, while the first one (0x1600 + 0) is
                                        // not.
                                        if ((pdoItem.uiIndex & 0xFE00) + uiRxPdoCount == 0x1600 + uiMappedIndex)
                                        {
                                            pdoItem.sName = string.Format("FSoE Connection {0} RxPDO", (uiRxConnection + 1).ToString());
                                            pdoItem.uiIndex = (pdoItem.uiIndex & 0xFE00) | uiRxConnection;
                                            arPdoItems.Add(pdoItem);
                                            // The copy record moves this connection's RX data from
                                            // the safety device to the target. The source is the
                                            // safety instance at the byte offset reached so far,
                                            // and the destination is the target instance at the
                                            // byte offset of the RX data before this PDO. Bit
                                            // counts round up to bytes: 43 bits give (43 + 7) / 8
                                            // = 6 bytes.
                                            CopyFSoEData copyRx = new CopyFSoEData();
                                            copyRx.uiSrcInstance = uiInstance;
                                            copyRx.uiSrcOffset = (uiSrcBitOffset + 7) / 8;
                                            copyRx.uiDstOffset = (uiRxBitLength + 7) / 8;
                                            copyRx.uiDstInstance = uiSlaveInstance;
                                            copyRx.uiByteLength = (uiBitLength + 7) / 8;
                                            liCopyData.Add(copyRx);
                                            uiSrcBitOffset += uiBitLength;
                                            uiRxConnection++;
                                        }
                                        // The TX PDO is picked the same way against 0x1A00, and
                                        // its copy record runs in the opposite direction, from the
                                        // target instance into the safety device's destination
                                        // area.
                                        if ((pdoItem.uiIndex & 0xFE00) + uiTxPdoCount == 0x1A00 + uiMappedIndex)
                                        {
                                            pdoItem.sName = string.Format("FSoE Connection {0} TxPDO", (uiTxConnection + 1).ToString());
                                            pdoItem.uiIndex = (pdoItem.uiIndex & 0xFE00) | uiTxConnection;
                                            arPdoItems.Add(pdoItem);
                                            CopyFSoEData copyTx = new CopyFSoEData();
                                            copyTx.uiSrcInstance = uiSlaveInstance;
                                            copyTx.uiSrcOffset = (uiTxBitLength + 7) / 8;
                                            copyTx.uiDstOffset = (uiDstBitOffset + 7) / 8;
                                            copyTx.uiDstInstance = uiInstance;
                                            copyTx.uiByteLength = (uiBitLength + 7) / 8;
                                            liCopyData.Add(copyTx);
                                            uiDstBitOffset += uiBitLength;
                                            uiTxConnection++;
                                        }
                                        // These running totals are updated for every FSoE PDO of
                                        // the connector, picked or not, so the offsets of later
                                        // PDOs account for all earlier ones.
                                        if ((pdoItem.uiIndex & 0xFE00) == 0x1600)
                                        {
                                            uiRxBitLength += uiBitLength;
                                            uiRxPdoCount++;
                                        }
                                        if ((pdoItem.uiIndex & 0xFE00) == 0x1A00)
                                        {
                                            uiTxBitLength += uiBitLength;
                                            uiTxPdoCount++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                PDOITEM pdoNew;
                PDOITEMENTRY entryNew;
                // The standard out TX PDO gets one 1-bit BOOL entry per counted variable and is
                // padded to a whole byte. Example: 5 variables give subindices 0 to 4 plus a 3-bit
                // padding entry named "---"; 8 variables need no padding.
                if (uiStandardOutVars > 0)
                {
                    pdoNew = new PDOITEM();
                    pdoNew.uiIndex = 0x1BF0;
                    pdoNew.bFixed = true;
                    pdoNew.bMandatory = true;
                    pdoNew.sName = "Standard Out Vars TxPDO";
                    pdoNew.iSm = 3;
                    pdoNew.Type = PDOTYPE.TX;
                    for (uint i = 0; i < uiStandardOutVars; i++)
                    {
                        entryNew = new PDOITEMENTRY();
                        entryNew.uiIndex = 0xF101;
                        entryNew.usSubIndex = (ushort)i;
                        entryNew.uiSize = 1;
                        entryNew.sDataType = "BOOL";
                        entryNew.sName = string.Format("Standard Out Var {0}", i + 1);
                        pdoNew.Entry.Add(entryNew);
                    }
                    if (uiStandardOutVars % 8 != 0)
                    {
                        entryNew = new PDOITEMENTRY();
                        entryNew.uiIndex = 0;
                        entryNew.usSubIndex = 0;
                        entryNew.uiSize = 8 - uiStandardOutVars % 8;
                        entryNew.sDataType = "";
                        entryNew.sName = "---";
                        pdoNew.Entry.Add(entryNew);
                    }
                    pdoNew.iPdoEntryCount = pdoNew.Entry.Count;
                    arPdoItems.Add(pdoNew);
                }
                // The standard in RX PDO is built the same way from uiStandardInVars.
                if (uiStandardInVars > 0)
                {
                    pdoNew = new PDOITEM();
                    pdoNew.uiIndex = 0x17F0;
                    pdoNew.bFixed = true;
                    pdoNew.bMandatory = true;
                    pdoNew.sName = "Standard In Vars RxPDO";
                    pdoNew.iSm = 2;
                    pdoNew.Type = PDOTYPE.RX;
                    for (uint i = 0; i < uiStandardInVars; i++)
                    {
                        entryNew = new PDOITEMENTRY();
                        entryNew.uiIndex = 0xF201;
                        entryNew.usSubIndex = (ushort)i;
                        entryNew.uiSize = 1;
                        entryNew.sDataType = "BOOL";
                        entryNew.sName = string.Format("Standard In Var {0}", i);
                        pdoNew.Entry.Add(entryNew);
                    }
                    if (uiStandardInVars % 8 != 0)
                    {
                        entryNew = new PDOITEMENTRY();
                        entryNew.uiIndex = 0;
                        entryNew.usSubIndex = 0;
                        entryNew.uiSize = 8 - uiStandardInVars % 8;
                        entryNew.sDataType = "";
                        entryNew.sName = "---";
                        pdoNew.Entry.Add(entryNew);
                    }
                    pdoNew.iPdoEntryCount = pdoNew.Entry.Count;
                    arPdoItems.Add(pdoNew);
                }

                // The two device PDOs are always added, so the new layout has at least two items
                // even without connections. The entries of the input PDO add up to 3 + 4 + 1 + 1 +
                // 1 + 4 + 1 + 1 = 16 bits.
                pdoNew = new PDOITEM();
                pdoNew.uiIndex = 0x17FF;
                pdoNew.bFixed = true;
                pdoNew.bMandatory = true;
                pdoNew.sName = "DEVICE Outputs";
                pdoNew.iSm = 2;
                pdoNew.Type = PDOTYPE.RX;
                entryNew = new PDOITEMENTRY();
                entryNew.uiIndex = 0xF201;
                entryNew.usSubIndex = 1;
                entryNew.uiSize = 16;
                entryNew.sDataType = "UINT";
                entryNew.sName = "Control";
                pdoNew.Entry.Add(entryNew);
                pdoNew.iPdoEntryCount = pdoNew.Entry.Count;
                arPdoItems.Add(pdoNew);

                pdoNew = new PDOITEM();
                pdoNew.uiIndex = 0x1BFF;
                pdoNew.bFixed = true;
                pdoNew.bMandatory = true;
                pdoNew.sName = "DEVICE Inputs";
                pdoNew.iSm = 3;
                pdoNew.Type = PDOTYPE.TX;
                entryNew = new PDOITEMENTRY();
                entryNew.uiIndex = 0xF100;
                entryNew.usSubIndex = 1;
                entryNew.uiSize = 3;
                entryNew.sDataType = "BOOL";
                entryNew.sName = "Safety Project State";
                pdoNew.Entry.Add(entryNew);
                entryNew = new PDOITEMENTRY();
                entryNew.uiIndex = 0;
                entryNew.usSubIndex = 0;
                entryNew.uiSize = 4;
                entryNew.sDataType = "";
                entryNew.sName = "---";
                pdoNew.Entry.Add(entryNew);
                entryNew = new PDOITEMENTRY();
                entryNew.uiIndex = 0xF100;
                entryNew.usSubIndex = 8;
                entryNew.uiSize = 1;
                entryNew.sDataType = "BOOL";
                entryNew.sName = "Login State";
                pdoNew.Entry.Add(entryNew);
                entryNew = new PDOITEMENTRY();
                entryNew.uiIndex = 0xF100;
                entryNew.usSubIndex = 9;
                entryNew.uiSize = 1;
                entryNew.sDataType = "BOOL";
                entryNew.sName = "Input Size Mismatch";
                pdoNew.Entry.Add(entryNew);
                entryNew = new PDOITEMENTRY();
                entryNew.uiIndex = 0xF100;
                entryNew.usSubIndex = 10;
                entryNew.uiSize = 1;
                entryNew.sDataType = "BOOL";
                entryNew.sName = "Output Size Mismatch";
                pdoNew.Entry.Add(entryNew);
                entryNew = new PDOITEMENTRY();
                entryNew.uiIndex = 0;
                entryNew.usSubIndex = 0;
                entryNew.uiSize = 4;
                entryNew.sDataType = "";
                entryNew.sName = "---";
                pdoNew.Entry.Add(entryNew);
                entryNew = new PDOITEMENTRY();
                entryNew.uiIndex = 0x1800;
                entryNew.usSubIndex = 7;
                entryNew.uiSize = 1;
                entryNew.sDataType = "BOOL";
                entryNew.sName = "TxPDO Toggle";
                pdoNew.Entry.Add(entryNew);
                entryNew = new PDOITEMENTRY();
                entryNew.uiIndex = 0x1800;
                entryNew.usSubIndex = 9;
                entryNew.uiSize = 1;
                entryNew.sDataType = "BOOL";
                entryNew.sName = "TxPDO State";
                pdoNew.Entry.Add(entryNew);
                pdoNew.iPdoEntryCount = pdoNew.Entry.Count;
                arPdoItems.Add(pdoNew);

                LoadSavePDOData process = new LoadSavePDOData();
                ArrayList arExistingPdoItems = new ArrayList();
                // The current layout is read from the first connector that yields any PDOs.
                foreach (DeviceObject.IConnector connector in (mo.Object as DeviceObject.IDeviceObject).Connectors)
                {
                    process.LoadDataFromConfig(arExistingPdoItems, connector);
                    if (arExistingPdoItems.Count > 0)
                        break;
                }
                bool bChanged = false;
                // Change detection works as in UpdateModularDeviceData: different counts mean a
                // change, and equal counts are compared pairwise after sorting by index.
                // iConfigIndex is set to 0 on both sides first, so both carry the same value when
                // IsEqual compares them.
                if (arExistingPdoItems.Count == arPdoItems.Count)
                {
                    SortedList<uint, PDOITEM> sortList = new SortedList<uint, PDOITEM>();
                    SortedList<uint, PDOITEM> sortList2 = new SortedList<uint, PDOITEM>();
                    foreach (PDOITEM pdoItem in arExistingPdoItems)
                    {
                        sortList[pdoItem.uiIndex] = pdoItem;
                        pdoItem.iConfigIndex = 0;
                    }
                    foreach (PDOITEM pdoItem in arPdoItems)
                    {
                        sortList2[pdoItem.uiIndex] = pdoItem;
                        pdoItem.iConfigIndex = 0;
                    }
                    for (int i = 0; i < sortList.Count && i < sortList2.Count; i++)
                    {
                        if (!sortList.Values[i].IsEqual(sortList2.Values[i]))
                        {
                            bChanged = true;
                        }
                    }
                }
                else
                {
                    bChanged = true;
                }
                // Nothing is written when the layout is unchanged. Otherwise the device is opened
                // for modification and every connector with host parameters is rewritten.
                if (bChanged)
                {
                    Core.Objects.IMetaObject moModify = null;
                    try
                    {
                        moModify = Core.SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, stub.ObjectGuid);
                        if (moModify != null)
                        {
                            DeviceObject.IDeviceObject device = moModify.Object as DeviceObject.IDeviceObject;
                            foreach (DeviceObject.IConnector connector in device.Connectors)
                            {
                                if (connector.HostParameterSet.Count > 0)
                                {
                                    // The old copy table parameter is removed first, so a device
                                    // without connections ends up with no table at all.
                                    if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_FSOE_COPYDATA))
                                    {
                                        connector.HostParameterSet.RemoveParameter((long)ETCConstants.ETC_FSOE_COPYDATA);
                                    }
                                    try
                                    {
                                        if (liCopyData.Count > 0)
                                        {
                                            DeviceObject.IParameterSection2 section = null;
                                            DeviceObject.IParameterSet2 parameterSet = null;
                                            DeviceObject.IStringTable stringTable = null;
                                            try
                                            {
                                                parameterSet = (DeviceObject.IParameterSet2)connector.HostParameterSet;
                                                stringTable = parameterSet.StringTable;
                                            }
                                            catch
                                            {
                                            }
                                            // The copy table lives in a section named "FSoE",
                                            // created when missing, as an array parameter sized to
                                            // the number of records. Example: three records give
                                            // the type "localTypes:ARRAY[0..2] OF CopyData" with
                                            // sub elements 0 to 2.
                                            section = SectionHelper.GetOrCreateSection(parameterSet, null, "FSoE");
                                            if (section != null)
                                            {
                                                DeviceObject.IStringRef descriptionRef = stringTable.CreateStringRef("", "", "");
                                                DeviceObject.IStringRef nameRef = stringTable.CreateStringRef("", "", "CopyData");
                                                string strType = string.Format("localTypes:ARRAY[0..{0}] OF CopyData", liCopyData.Count - 1);
                                                DeviceObject.IParameter parCopyData = parameterSet.AddParameter((long)ETCConstants.ETC_FSOE_COPYDATA, nameRef, descriptionRef, DeviceObject.AccessRight.Read, DeviceObject.AccessRight.Read, DeviceObject.ChannelType.None, strType, section);
                                                if (parCopyData != null)
                                                {
                                                    // Each record fills the named fields SrcInstance,
                                                    // DstInstance, SrcOffset, DstOffset and Length of
                                                    // its array element as decimal text.
                                                    for (int i = 0; i < liCopyData.Count; i++)
                                                    {
                                                        CopyFSoEData copyData = liCopyData[i];
                                                        DeviceObject.IDataElement element = parCopyData.SubElements[i];
                                                        element.SubElements["SrcInstance"].Value = copyData.uiSrcInstance.ToString();
                                                        element.SubElements["DstInstance"].Value = copyData.uiDstInstance.ToString();
                                                        element.SubElements["SrcOffset"].Value = copyData.uiSrcOffset.ToString();
                                                        element.SubElements["DstOffset"].Value = copyData.uiDstOffset.ToString();
                                                        element.SubElements["Length"].Value = copyData.uiByteLength.ToString();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // Failures while building the copy table are swallowed above,
                                    // so the PDO list is still replaced: all PDOs are deleted,
                                    // then each new item is added.
                                    process.DeleteAllPdos(connector, arPdoItems);
                                    foreach (PDOITEM pdoItem in arPdoItems)
                                    {
                                        process.AddPDOItem(arPdoItems, pdoItem, connector);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // SetObject always reports success here; any exception from the
                        // modification has already been swallowed by the catch above.
                        if (moModify != null && moModify.IsToModify)
                        {
                            Core.SystemInstances.ObjectMgr.SetObject(moModify, true, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Triggers safety-related recalc on object change or request.
        /// </summary>
        private void CheckSafetyChange(int nProjectHandle, Guid ObjectGuid, bool bRequest)
        {
            // The method has two parts. The first finds the safety device affected by a logical
            // GVL object or by any object below a safety device; the second handles physical and
            // logical devices through their mappings. With bRequest true, mapping targets are only
            // remembered; with false, safety recalculations are queued.
            if (Core.SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
            {
                Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
                // An object that is both a logical GVL object and a logical device is followed
                // through its first mapped device.
                if (typeof(DeviceObject.ILogicalGVLObject).IsAssignableFrom(stub.ObjectType) && typeof(DeviceObject.ILogicalDevice).IsAssignableFrom(stub.ObjectType))
                {
                    Core.Objects.IMetaObject moLogical = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, ObjectGuid);
                    DeviceObject.ILogicalDevice logicalGVL = moLogical.Object as DeviceObject.ILogicalDevice;
                    if (logicalGVL != null && logicalGVL.MappedDevices.Count > 0)
                    {
                        Guid guidMapped = ((DeviceObject.IMappedDevice)logicalGVL.MappedDevices[0]).GetMappedDevice;
                        if (!bRequest)
                        {
                            // After a modification that cleared the mapping the guid is empty, so
                            // the target remembered by the request event is used to find the
                            // safety device that lost the mapping.
                            if (Guid.Empty == guidMapped)
                                guidMapped = _guidLastRequest;
                            Core.Objects.IMetaObjectStub mosMapped = GetMosEL6900(nProjectHandle, guidMapped);
                            if (mosMapped != null)
                                SetEndCompound(nProjectHandle, mosMapped.ObjectGuid, EndCompoundType.LogicalDeviceChange);
                        }
                        else
                        {
                            _guidLastRequest = guidMapped;
                        }
                    }
                }
                else
                {
                    // Any other object queues the safety device among its ancestors, if there is
                    // one, so edits below a safety device recalculate it.
                    Core.Objects.IMetaObjectStub mosSafety = GetMosEL6900(nProjectHandle, ObjectGuid);
                    if (mosSafety != null)
                        SetEndCompound(nProjectHandle, mosSafety.ObjectGuid, EndCompoundType.LogicalDeviceChange);
                }
                if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType))
                {
                    bool bCheck = true;
                    // The property check tries SLAVE_TYPE first, then LOGICAL_TYPE, 151 and 152,
                    // and stops as soon as a call leaves bCheck true.
                    ETCHelper.CheckDeviceProperties(stub, ref bCheck, ETCConstants.SLAVE_TYPE);
                    if (!bCheck)
                        ETCHelper.CheckDeviceProperties(stub, ref bCheck, ETCConstants.LOGICAL_TYPE);
                    if (!bCheck)
                        ETCHelper.CheckDeviceProperties(stub, ref bCheck, 151);
                    if (!bCheck)
                        ETCHelper.CheckDeviceProperties(stub, ref bCheck, 152);
                    if (bCheck)
                    {
                        Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, ObjectGuid);
                        if (mo != null && typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mo.Object.GetType()))
                        {
                            DeviceObject.IDeviceObject device = (DeviceObject.IDeviceObject)mo.Object;
                            // The type test then admits SLAVE_TYPE and the literal types 150, 151
                            // and 152.
                            if (device.DeviceIdentification.Type == ETCConstants.SLAVE_TYPE || device.DeviceIdentification.Type == 150 ||
                                device.DeviceIdentification.Type == 151 || device.DeviceIdentification.Type == 152)
                            {
                                DeviceObject.ILogicalDevice logicalDevice = device as DeviceObject.ILogicalDevice;
                                if (logicalDevice != null)
                                {
                                    // For a physical device with mapping entries, the safety host
                                    // of each mapped entry is either remembered (during a request)
                                    // or queued (after the change); when several entries are
                                    // mapped during a request, the last one found is remembered.
                                    if (logicalDevice.MappedDevices.Count > 0 && logicalDevice.IsPhysical)
                                    {
                                        bool bMapped = false;
                                        foreach (DeviceObject.IMappedDevice mappedDevice in logicalDevice.MappedDevices)
                                        {
                                            if (mappedDevice.IsMapped)
                                            {
                                                bMapped = true;
                                                Core.Objects.IMetaObjectStub mosMapped = GetMosEL6900(nProjectHandle, mappedDevice.GetMappedDevice);
                                                if (mosMapped != null)
                                                {
                                                    if (bRequest)
                                                        _guidLastRequest = mosMapped.ObjectGuid;
                                                    else
                                                        SetEndCompound(nProjectHandle, mosMapped.ObjectGuid, EndCompoundType.LogicalDeviceChange);
                                                }
                                            }
                                        }
                                        // If no entry is mapped any more but a safety host was
                                        // remembered, that host is queued and the memory cleared.
                                        // Example: unmapping the only entry stores host H during
                                        // the request, while the entry is still mapped; the
                                        // modified call then finds nothing mapped and queues H.
                                        if (!bMapped && _guidLastRequest != Guid.Empty)
                                        {
                                            SetEndCompound(nProjectHandle, _guidLastRequest, EndCompoundType.LogicalDeviceChange);
                                            _guidLastRequest = Guid.Empty;
                                        }
                                    }
                                    // After a change, a logical device queues the safety host
                                    // among its own ancestors.
                                    if (logicalDevice.IsLogical && !bRequest)
                                    {
                                        Core.Objects.IMetaObjectStub mosLogical = GetMosEL6900(nProjectHandle, ObjectGuid);
                                        if (mosLogical != null)
                                            SetEndCompound(nProjectHandle, mosLogical.ObjectGuid, EndCompoundType.LogicalDeviceChange);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets MetaObjectStub for EL6900.
        /// </summary>
        internal static Core.Objects.IMetaObjectStub GetMosEL6900(int nProjectHandle, Guid objectGuid)
        {
            // The walk starts at the object itself and moves up through its parents. It returns
            // the first device whose DeviceIdentificationNoSimulation type is 65 and which has a
            // PLC logic child; it returns null for a missing object or when the root is passed
            // without a match.
            if (Core.SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
            {
                Core.Objects.IMetaObjectStub mos = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                while (mos != null)
                {
                    if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mos.ObjectType))
                    {
                        Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, mos.ObjectGuid);
                        if (mo != null)
                        {
                            DeviceObject.IDeviceObject5 device = mo.Object as DeviceObject.IDeviceObject5;
                            if (device != null && device.DeviceIdentificationNoSimulation.Type == 65)
                            {
                                foreach (Guid guid in mos.SubObjectGuids)
                                {
                                    Core.Objects.IMetaObjectStub child = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                                    if (typeof(PlcLogicObject.IPlcLogicObject).IsAssignableFrom(child.ObjectType))
                                        return mos;
                                }
                            }
                        }
                    }
                    // The loop ends at the root, whose parent guid is empty.
                    if (mos.ParentObjectGuid != Guid.Empty)
                        mos = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
                    else
                        mos = null;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets host stub for project object.
        /// </summary>
        internal static Core.Objects.IMetaObjectStub GetHostStub(int nProjectHandle, Guid ObjectGuid)
        {
            // Climbs from the object to the root and returns the root's stub, which is the
            // object's own stub when it has no parent; an empty or unknown guid gives null.
            if (ObjectGuid != Guid.Empty && Core.SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
            {
                Core.Objects.IMetaObjectStub mos = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
                while (mos.ParentObjectGuid != Guid.Empty)
                {
                    mos = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
                }
                return mos;
            }
            return null;
        }

        /// <summary>
        /// Gets master metaobject for project object.
        /// </summary>
        internal static Core.Objects.IMetaObject GetMaster(int nProjectHandle, Guid ObjectGuid)
        {
            // Same climb as GetHostStub, but it stops at the first MASTER_TYPE device, the object
            // itself included. Example: a module under a slave under a master returns the master;
            // an object with no master ancestor returns null.
            if (ObjectGuid != Guid.Empty && Core.SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
            {
                Guid tmpGuid = ObjectGuid;
                do
                {
                    Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, tmpGuid);
                    if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mo.Object.GetType()))
                    {
                        DeviceObject.IDeviceObject deviceObject = (DeviceObject.IDeviceObject)mo.Object;
                        if (deviceObject.DeviceIdentification.Type == ETCConstants.MASTER_TYPE)
                            return mo;
                    }
                    tmpGuid = mo.ParentObjectGuid;
                }
                while (tmpGuid != Guid.Empty);
            }
            return null;
        }

        /// <summary>
        /// Checks and reports duplicate alias/FSoE addresses in project.
        /// </summary>
        internal static void CheckAliasFSoEAddress(int nProjectHandle, Guid hostGuid, bool bAutoConfig)
        {
            // Without the slave buffer, as before Init, nothing is checked or reported.
            if (_EtcSlaveBuffer == null) return;
            ICollection<Guid> slaves = _EtcSlaveBuffer.DeviceGuids;
            Hashtable htAliasAddresses = new Hashtable();
            Hashtable htDoubleAliasAddresses = new Hashtable();
            Hashtable htLastObjectAlias = new Hashtable();
            Hashtable htFSoEAddresses = new Hashtable();
            Hashtable htDoubleFSoEAddresses = new Hashtable();
            Hashtable htLastObjectFSoE = new Hashtable();
            foreach (Guid slaveGuid in slaves)
            {
                // A non-empty hostGuid limits the check to slaves whose nearest master is that
                // host; an empty hostGuid checks all buffered slaves.
                if (hostGuid != Guid.Empty)
                {
                    Core.Objects.IMetaObject mo = GetMaster(nProjectHandle, slaveGuid);
                    if (mo == null || mo.ObjectGuid != hostGuid)
                        continue;
                }
                Core.Objects.IMetaObject slave = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, slaveGuid);
                if (slave != null && slave.Object is DeviceObject.IDeviceObject)
                {
                    foreach (DeviceObject.IConnector connector in (slave.Object as DeviceObject.IDeviceObject).Connectors)
                    {
                        // An alias counts only when it is marked for download, parses as a value
                        // from 0 to 65535 and is greater than 0; 0 and unparsable text are
                        // ignored.
                        if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_STATIONALIAS))
                        {
                            DeviceObject.IParameter4 parStationAlias = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_STATIONALIAS) as DeviceObject.IParameter4;
                            if (parStationAlias != null && parStationAlias.Download && !string.IsNullOrEmpty(parStationAlias.Value))
                            {
                                if (ushort.TryParse(parStationAlias.Value, out ushort usStationAlias))
                                {
                                    if (usStationAlias > 0)
                                    {
                                        // The first slave with an alias stores its name. The first
                                        // repeat creates a duplicate entry holding that first name
                                        // and records the repeating slave as the message target,
                                        // and every repeat then appends its name. Example: A, B
                                        // and C with alias 5 give "A, B, C", reported on B.
                                        if (!htAliasAddresses.Contains(usStationAlias))
                                        {
                                            htAliasAddresses.Add(usStationAlias, slave.Name);
                                        }
                                        else
                                        {
                                            // The first table is keyed by boxed ushort and the
                                            // duplicate tables by boxed uint. A boxed ushort and a
                                            // boxed uint with the same value are different
                                            // Hashtable keys, so each table must keep its own key
                                            // type.
                                            if (!htDoubleAliasAddresses.ContainsKey((uint)usStationAlias))
                                            {
                                                htDoubleAliasAddresses.Add((uint)usStationAlias, htAliasAddresses[usStationAlias]);
                                                htLastObjectAlias.Add((uint)usStationAlias, slave.ObjectGuid);
                                            }
                                            htDoubleAliasAddresses[(uint)usStationAlias] += ", " + slave.Name;
                                        }
                                    }
                                }
                            }
                        }
                        // FSoE addresses follow the same rules in their own set of tables, kept
                        // apart from the aliases.
                        if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_FSOE_ADDRESS))
                        {
                            DeviceObject.IParameter4 parFSoE = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_FSOE_ADDRESS) as DeviceObject.IParameter4;
                            if (parFSoE != null && parFSoE.Download && !string.IsNullOrEmpty(parFSoE.Value))
                            {
                                if (ushort.TryParse(parFSoE.Value, out ushort usFSoE))
                                {
                                    if (usFSoE > 0)
                                    {
                                        if (!htFSoEAddresses.Contains(usFSoE))
                                        {
                                            htFSoEAddresses.Add(usFSoE, slave.Name);
                                        }
                                        else
                                        {
                                            if (!htDoubleFSoEAddresses.ContainsKey((uint)usFSoE))
                                            {
                                                htDoubleFSoEAddresses.Add((uint)usFSoE, htFSoEAddresses[usFSoE]);
                                                htLastObjectFSoE.Add((uint)usFSoE, slave.ObjectGuid);
                                            }
                                            htDoubleFSoEAddresses[(uint)usFSoE] += ", " + slave.Name;
                                        }
                                    }
                                }
                            }
                        }
                        // With auto configuration off, every slave flagged as optional (download
                        // on, text parsing as true) is reported as an error under the host.
                        if (!bAutoConfig)
                        {
                            if (connector.HostParameterSet.Contains((long)ETCConstants.ETC_OPTIONAL))
                            {
                                DeviceObject.IParameter4 parOptional = connector.HostParameterSet.GetParameter((long)ETCConstants.ETC_OPTIONAL) as DeviceObject.IParameter4;
                                if (parOptional != null && parOptional.Download && !string.IsNullOrEmpty(parOptional.Value))
                                {
                                    bool.TryParse(parOptional.Value, out bool bOptional);
                                    if (bOptional)
                                    {
                                        string strErrorMessage = string.Format(Strings.ErrorOptionalDevice, slave.Name);
                                        EtherCATMessage mes = new EtherCATMessage(strErrorMessage, Core.Messages.Severity.Error, slave.ObjectGuid, 0L);
                                        AddMessage(hostGuid, mes);
                                    }
                                }
                            }
                        }
                        // For a slave that is a logical device, the FSoE addresses of its mapped
                        // devices are counted too, under the slave's own name, so they can clash
                        // with the addresses of other slaves.
                        if (slave.Object is DeviceObject.ILogicalDevice)
                        {
                            DeviceObject.ILogicalDevice logicalDevice = (slave.Object as DeviceObject.ILogicalDevice);
                            if (logicalDevice.MappedDevices != null)
                            {
                                foreach (DeviceObject.IMappedDevice mappedDevice in logicalDevice.MappedDevices)
                                {
                                    Guid g = mappedDevice.GetMappedDevice;
                                    if (Guid.Empty != g)
                                    {
                                        Core.Objects.IMetaObject moMapped = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, g);
                                        if (moMapped != null && moMapped.Object is DeviceObject.IDeviceObject)
                                        {
                                            DeviceObject.IDeviceObject dMapped = moMapped.Object as DeviceObject.IDeviceObject;
                                            foreach (DeviceObject.IConnector connectorMapped in dMapped.Connectors)
                                            {
                                                if (connectorMapped.HostParameterSet.Contains((long)ETCConstants.ETC_FSOE_ADDRESS))
                                                {
                                                    DeviceObject.IParameter4 parMappedFSoE = connectorMapped.HostParameterSet.GetParameter((long)ETCConstants.ETC_FSOE_ADDRESS) as DeviceObject.IParameter4;
                                                    if (parMappedFSoE != null && parMappedFSoE.Download && !string.IsNullOrEmpty(parMappedFSoE.Value))
                                                    {
                                                        if (ushort.TryParse(parMappedFSoE.Value, out ushort usMappedFSoE))
                                                        {
                                                            if (usMappedFSoE > 0)
                                                            {
                                                                if (!htFSoEAddresses.Contains(usMappedFSoE))
                                                                {
                                                                    htFSoEAddresses.Add(usMappedFSoE, slave.Name);
                                                                }
                                                                else
                                                                {
                                                                    if (!htDoubleFSoEAddresses.ContainsKey((uint)usMappedFSoE))
                                                                    {
                                                                        htDoubleFSoEAddresses.Add((uint)usMappedFSoE, htFSoEAddresses[usMappedFSoE]);
                                                                        htLastObjectFSoE.Add((uint)usMappedFSoE, slave.ObjectGuid);
                                                                    }
                                                                    htDoubleFSoEAddresses[(uint)usMappedFSoE] += ", " + slave.Name;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Each duplicate becomes one warning that lists all the names; the message points at
            // the first repeating slave.
            if (htDoubleAliasAddresses.Count > 0)
            {
                foreach (DictionaryEntry de in htDoubleAliasAddresses)
                {
                    try
                    {
                        string strErrorMessage = string.Format(Strings.ErrorAliasAddressDouble, (uint)de.Key);
                        strErrorMessage += " : " + de.Value;
                        EtherCATMessage mes = new EtherCATMessage(strErrorMessage, Core.Messages.Severity.Warning, (Guid)htLastObjectAlias[(uint)de.Key], 0);
                        AddMessage(hostGuid, mes);
                    }
                    catch
                    {
                    }
                }
            }
            // FSoE warnings carry SAFETYPOSITIONID as their position instead of 0.
            if (htDoubleFSoEAddresses.Count > 0)
            {
                foreach (DictionaryEntry de in htDoubleFSoEAddresses)
                {
                    try
                    {
                        string strErrorMessage = string.Format(Strings.ErrorFSoEAddressDouble, (uint)de.Key);
                        strErrorMessage += " : " + de.Value;
                        EtherCATMessage mes = new EtherCATMessage(strErrorMessage, Core.Messages.Severity.Warning, (Guid)htLastObjectFSoE[(uint)de.Key], ETCConstants.SAFETYPOSITIONID);
                        AddMessage(hostGuid, mes);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Adds a message to the device manager's message storage, or to the general message storage.
        /// </summary>
        internal static void AddMessage(Guid hostGuid, Core.Messages.IMessage message)
        {
            // With a device manager message storage, messages are filed under the host's IO
            // application, the host and this class's TypeGuid; otherwise they go to the general
            // storage under the EtherCAT category, without a host.
            if (_deviceManager is DeviceObject.IDeviceManagerMessageStorage)
            {
                DeviceObject.IDeviceManagerMessageStorage storage = _deviceManager as DeviceObject.IDeviceManagerMessageStorage;
                storage.AddMessage(GetIoApplication(hostGuid), hostGuid, TypeGuid, message);
            }
            else
            {
                Core.SystemInstances.MessageStorage.AddMessage(EtherCATMessageCategory.Instance, message);
            }
        }

        /// <summary>
        /// Clears the messages in the device manager's message storage, or in the general message storage.
        /// </summary>
        internal static void ClearMessages(Guid hostGuid)
        {
            // The fallback clears the whole EtherCAT category at once, not only the given host's
            // messages.
            if (_deviceManager is DeviceObject.IDeviceManagerMessageStorage)
            {
                DeviceObject.IDeviceManagerMessageStorage storage = _deviceManager as DeviceObject.IDeviceManagerMessageStorage;
                storage.ClearMessages(GetIoApplication(hostGuid), hostGuid, TypeGuid);
            }
            else
            {
                Core.SystemInstances.MessageStorage.ClearMessages(EtherCATMessageCategory.Instance);
            }
        }

        /// <summary>
        /// Re-checks EtherCAT config for all masters of the active application.
        /// </summary>
        public void CheckData()
        {
            // Only the primary project is checked, and only objects whose root matches the root of
            // the active application.
            int iPrimaryProject = -1;
            if (Core.SystemInstances.Engine.Projects.PrimaryProject != null)
                iPrimaryProject = Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
            if (iPrimaryProject >= 0)
            {
                Core.Objects.IMetaObjectStub activeApplication = GetHostStub(iPrimaryProject, Core.SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication);
                if (activeApplication == null)
                    return;

                Guid[] aguidAll = Core.SystemInstances.ObjectMgr.GetAllObjects(iPrimaryProject);
                foreach (Guid ObjectGuid in aguidAll)
                {
                    // Each object's root is computed on its own, and objects in other top-level
                    // trees are skipped.
                    Core.Objects.IMetaObjectStub hostId = GetHostStub(iPrimaryProject, ObjectGuid);
                    if (activeApplication.ObjectGuid != hostId.ObjectGuid)
                        continue;
                    Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(iPrimaryProject, ObjectGuid);
                    // Hidden objects and non-devices are skipped; the remaining devices that pass
                    // the MASTER_TYPE property check are handed to the static CheckData, which
                    // again ignores non-masters.
                    if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType) && !typeof(Core.Objects.IHiddenObject).IsAssignableFrom(stub.ObjectType))
                    {
                        bool bCheck = true;
                        ETCHelper.CheckDeviceProperties(stub, ref bCheck, ETCConstants.MASTER_TYPE);
                        if (bCheck)
                        {
                            Core.Objects.IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(iPrimaryProject, ObjectGuid);
                            if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mo.Object.GetType()))
                            {
                                DeviceObject.IDeviceObject masterDevice = (DeviceObject.IDeviceObject)mo.Object;
                                CheckData(masterDevice);
                            }
                        }
                    }
                }
            }
        }
    }
}
