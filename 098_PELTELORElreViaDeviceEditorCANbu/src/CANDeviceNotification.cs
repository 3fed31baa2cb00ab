/*
 * Keeps CAN-bus device objects consistent as projects change, by reacting to object-manager and
 * device-manager events. The constructor runs Init at once when the object, language-model and
 * device managers all exist; otherwise it waits for SystemInstanceCreated. Init subscribes the
 * handlers and creates a static buffer of devices that have a child connector of the local CAN
 * module type. During a device update, OnDeviceUpdating must run before OnDeviceUpdated: it stores
 * the old configuration in instance fields and sets _bConfigUpgrade, and OnDeviceUpdated writes
 * that configuration into the updated device and clears the flag. OnObjectModified keeps the
 * UpdateIoWhileInStop host parameter in step with the root device's driver setting, and
 * OnObjectAdded fills newly added local CAN devices from their EDS import.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;

using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    /// <summary>
    /// The whole configuration-upgrade state lives on one instance, so two overlapping device
    /// updates would share _bConfigUpgrade and the stored old parameters.
    /// </summary>
    [TypeGuidAttribute("{91676DF9-EECF-4d6c-87E3-7DC6D29052DC}")]
    [SystemInterfaceAttribute("PELTELOR.ElreVia.DeviceEditorCANbusDevice.ICANDeviceNotification")]
    public class CANDeviceNotification : ICANDeviceNotification
    {
        #region Variables

        /// <summary>
        /// Guards Init so the event handlers are attached only once, even if both the constructor
        /// and OnSystemInstanceCreated reach it.
        /// </summary>
        private bool _bInitialized = false;

        private IDeviceManager deviceManager = null;
        /// <summary>
        /// Static so CANDeviceBuffer can be read without an instance; it stays null until some
        /// instance runs Init, and each instance's Init assigns it anew.
        /// </summary>
        private static IDeviceManagerBuffer _CANDeviceBuffer = null;
        internal static IDeviceManagerBuffer CANDeviceBuffer
        {
            get
            {
                return _CANDeviceBuffer;
            }
        }

        private bool _bConfigUpgrade = false;
        /// <summary>
        /// Old configuration read in OnDeviceUpdating and written into the updated device in
        /// OnDeviceUpdated.
        /// </summary>
        private CANSlaveParams _slaveparamsOldDevice = null;
        private IMetaObject _metaOldDevice = null;
        private IDeviceObject _oldDevice = null;
        #endregion

        #region Methods

        private void Init()
        {
            if (_bInitialized)
            {
                return;
            }
            _bInitialized = true;

            SystemInstances.ObjectMgr.ObjectModified
                += new ObjectModifiedEventHandler(OnObjectModified);
            SystemInstances.ObjectMgr.ObjectAdded
                += new ObjectEventHandler(OnObjectAdded);

            // The device manager is looked up by the full name of its interface; the constructor
            // has already checked that it is available.
            deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);

            // The filter keeps only devices for which IsCANDevice finds a child connector of the
            // local CAN module type; OnObjectModified iterates the resulting GUIDs.
            _CANDeviceBuffer = deviceManager.CreateDeviceBuffer(
                delegate(IDeviceManagerInfo deviceInfo)
                {
                    return IsCANDevice(deviceInfo);
                }
                );

            deviceManager.DeviceUpdating
                += new DeviceCancelEventHandler(OnDeviceUpdating);
            deviceManager.DeviceUpdated
                += new DeviceEventHandler(OnDeviceUpdated);

        }

        /// <summary>
        /// Second half of the upgrade: runs after the device has been replaced and carries the old
        /// configuration into the new device object.
        /// </summary>
        private void OnDeviceUpdated(Object sender, DeviceEventArgs e)
        {
            if (!_bConfigUpgrade)
            {
                return;
            }

            if (!ConfigHelper.IsCANOpenDevice(e.ProjectHandle, e.ObjectGuid))
            {
                return;
            }

            IMetaObject metaNew = null;
            bool bError = false;
            
            try
            {

                // update config of new device
                metaNew = SystemInstances.ObjectMgr.GetObjectToModify(e.ProjectHandle, e.ObjectGuid);
                if (null != metaNew)
                {
                    IDeviceObject objectNew = (IDeviceObject)metaNew.Object;

                    // write config new
                    IConnector connHostNew = ConfigHelper.GetCANDeviceConnector(objectNew);
                    // The old object dictionary is first matched to the new connector's IO
                    // channels; the SDO ranges and the IO ranges with freshly built PDO mappings
                    // are then saved into it, and SaveConfig writes the result to the new
                    // connector.
                    _slaveparamsOldDevice.OD.UpdateIOChannels(connHostNew);
                    SdoRangeHelper helperSdo = new SdoRangeHelper(_slaveparamsOldDevice.OD, _slaveparamsOldDevice.liSdoRange);
                    helperSdo.SaveToOD();
                    IoRangeHelper helperIo = new IoRangeHelper(_slaveparamsOldDevice.OD, _slaveparamsOldDevice.liIoRange);
                    helperIo.CreatePDOMappings();
                    helperIo.SaveToOD();
                    ConfigHelper.SaveConfig(connHostNew, _slaveparamsOldDevice);
                }
            }
            catch
            {
                // Any failure is swallowed here; bError makes the finally block pass false to
                // SetObject instead of true.
                bError = true;
            }
            finally
            {
                // The object is committed only if writing the configuration succeeded.
                if (null != metaNew)
                {
                    if (metaNew.IsToModify)
                    {
                        SystemInstances.ObjectMgr.SetObject(metaNew, (!bError));
                    }
                }
                // Cleared in the finally block, so a failed write does not leave a later update
                // thinking an upgrade is still pending.
                _bConfigUpgrade = false;
            }
        }

        /// <summary>
        /// First half of the upgrade: decides from the config versions of the old and new device
        /// whether to convert, refuse or do nothing.
        /// </summary>
        private void OnDeviceUpdating(Object sender, DeviceCancelEventArgs e)
        {
            // Reset first so a flag left from an earlier update cannot leak into this one.
            _bConfigUpgrade = false;
            if (!ConfigHelper.IsCANOpenDevice(e.ProjectHandle, e.ObjectGuid))
            {
                return;
            }
            Guid DeviceTypeGuid = new Guid("{84d12aa5-3225-473b-9df6-18af40889bdf}");
            // A temporary device object with the target identification is built only to read its
            // config version; it is not added to the project.
            var objectFactory = ComponentManager.Singleton.CreateInstance(DeviceTypeGuid) as IObjectFactory;
            IDeviceObject objectNew = (IDeviceObject)objectFactory.Create(new string[]{ 
                            e.DeviceIdentification.Type.ToString(),
                            e.DeviceIdentification.Id,
                            e.DeviceIdentification.Version,
                            "",
                            "0",
                            e.ProjectHandle.ToString(), Guid.Empty.ToString()           
                        });

            // versionNew may be null; the downgrade branch below relies on that case.
            Version versionNew = ConfigVersionManager.GetConfigVersion(objectNew);

            try
            {
                // get old device
                _metaOldDevice = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
                if (null != _metaOldDevice)
                {
                    _oldDevice = (IDeviceObject)_metaOldDevice.Object;
                    Version versionOld = ConfigVersionManager.GetConfigVersion(_oldDevice);

                    // if old version is valid for upgrade: read config of old device
                    if (null == versionOld && versionNew >= new Version("3.5.4.0"))
                    {
                        // Set before reading, so an exception in ReadConfig reaches the outer
                        // catch with the flag on and cancels the update.
                        _bConfigUpgrade = true;
                        IConnector connHostOld = ConfigHelper.GetCANDeviceConnector(_oldDevice);

                        _slaveparamsOldDevice = new CANSlaveParams();
                        // The old configuration is read before the parameters are removed below,
                        // because both calls work on the same object GUID.
                        ConfigHelperSimpleSlave.ReadConfig(connHostOld, _slaveparamsOldDevice);

                        IMetaObject metaNew = null;
                        bool bError = false;
                        try
                        {
                            // delete default parameters
                            metaNew = SystemInstances.ObjectMgr.GetObjectToModify(e.ProjectHandle, e.ObjectGuid);
                            IDeviceObject objNew = metaNew.Object as IDeviceObject;
                            IConnector connHostNew = ConfigHelper.GetCANDeviceConnector(objNew);
                            int iCount = connHostNew.HostParameterSet.Count;
                            // Removes every IParameter from the host parameter set and leaves
                            // other data elements. After a removal, i and iCount both step back so
                            // the element that slid into slot i is checked next; with three
                            // parameters, slot 0 is removed three times and the loop ends with
                            // iCount 0.
                            for (int i = 0; i < iCount; i++)
                            {
                                IDataElement iParam = connHostNew.HostParameterSet[i];
                                if (null != iParam as IParameter)
                                {
                                    connHostNew.HostParameterSet.RemoveParameter((iParam as IParameter).Id);
                                    i--;
                                    iCount--;
                                }
                            }
                        }
                        catch
                        {
                            bError = true;
                            // A failed removal cancels the whole update; bError makes SetObject
                            // discard the change.
                            e.Cancel(new Exception(Strings.ConfigConversionError));
                        }
                        finally
                        {
                            if (null != metaNew)
                            {
                                if (metaNew.IsToModify)
                                {
                                    SystemInstances.ObjectMgr.SetObject(metaNew, (!bError));
                                }
                            }
                        }
                    }
                    // if no new config is available but the device contains an upgraded version: cancel the update
                    else if (null == versionNew && null != versionOld)
                    {
                        e.Cancel(new Exception(Strings.ConfigDowngrade));
                    }
                }

            }
            catch
            {
                // Exceptions outside a started conversion are ignored and the update goes ahead;
                // only a failed conversion cancels it.
                if (_bConfigUpgrade)
                {
                    _bConfigUpgrade = false;
                    e.Cancel(new Exception(Strings.ConfigConversionError));
                }
            }
        }

        private void OnObjectAdded(object sender, ObjectEventArgs e)
        {
            try
            {
                // If the arguments are not ObjectAddedEventArgs, args is null and the resulting
                // exception is swallowed by the empty outer catch.
                ObjectAddedEventArgs args = e as ObjectAddedEventArgs;
                if (null != args.PastedObject)
                {
                    return;
                }
                int id = GetDeviceType(e.ProjectHandle, e.ObjectGuid);
                if (id == CANConstants.CAN_LOCALDEVICE_MODULETYPE)
                {
                    IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(args.ProjectHandle, args.ObjectGuid);
                    if (null != meta)
                    {
                        var obj = (IDeviceObject)meta.Object;
                        var cfgVersion = ConfigVersionManager.GetConfigVersion(obj);
                        if (cfgVersion != null && cfgVersion >= new Version(3, 5, 4, 0))
                        {
                            bool bSaved = false;
                            try
                            {
                                // From here obj is the modifiable copy, and the finally block
                                // commits through its MetaObject.
                                obj = SystemInstances.ObjectMgr.GetObjectToModify(meta).Object as IDeviceObject;
                                var eds = new EDSImport(obj);
                                List<string> notUsedParts;
                                CANObjectDictionary od = eds.GetObjectDictionary(out notUsedParts);
                                od.SaveToConfig(ConfigHelper.GetCANDeviceConnector(obj));
                                bSaved = true;
                            }
                            finally
                            {
                                // Committed only when the dictionary was saved whole. An exception
                                // of the import or the save ends in the outer catch.
                                if(null != obj.MetaObject && obj.MetaObject.IsToModify)
                                {
                                    SystemInstances.ObjectMgr.SetObject(obj.MetaObject, bSaved);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the Type of the first device property that has an identification, or the
        /// ModuleType of the first explicit-connector property, whichever comes first in property
        /// order. Returns -1 for non-devices, for no matching property and for any exception.
        /// </summary>
        private int GetDeviceType(int iProjectHandle, Guid ObjectGuid)
        {
            try
            {
                IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, ObjectGuid);
                if (typeof(IDeviceObject).IsAssignableFrom(metaStub.ObjectType))
                {
                    foreach (IObjectProperty property in metaStub.Properties)
                    {
                        if (property is IDeviceProperty)
                        {
                            IDeviceProperty dp = property as IDeviceProperty;
                            if (null != dp.DeviceIdentification)
                            {
                                IDeviceIdentification di = dp.DeviceIdentification;
                                return di.Type;
                            }
                        }
                        if (property is IExplicitConProperty)
                        {
                            IExplicitConProperty ec = property as IExplicitConProperty;
                            return ec.ModuleType;
                        }
                    }
                }
            }
            catch { }
            // -1 never equals the local CAN module type in OnObjectAdded, so failures simply skip
            // that object.
            return -1;
        }

        #endregion

        #region Constructor

        public CANDeviceNotification()
        {
            // All three managers are needed by Init; if any is missing, construction defers Init
            // to OnSystemInstanceCreated.
            if (this.CheckForObjectManager() && this.CheckForLanguageModelManager() && this.CheckForDeviceManager())
            {
                this.Init();
            }
            else
            {
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated
                    += new EventHandler(this.OnSystemInstanceCreated);
            }
        }

        private bool CheckForObjectManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName);
        }

        private bool CheckForLanguageModelManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(
                typeof(ILanguageModelManager).FullName);
        }

        private bool CheckForDeviceManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(
                typeof(IDeviceManager).FullName);
        }

        private bool IsCANDevice(IDeviceManagerInfo deviceInfo)
        {
            // A device counts as CAN when it has at least one child connector of the local CAN
            // module type.
            return deviceInfo.FindConnectors(CANConstants.CAN_LOCALDEVICE_MODULETYPE, ConnectorRole.Child).Count > 0;
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// When a root object of the primary project changes, every buffered CAN device below that
        /// root gets its first connector's UpdateIoWhileInStop host parameter set to the root
        /// driver's UpdateIOsInStop. The parameter is added when missing and rewritten when it
        /// differs.
        /// </summary>
        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            IMetaObject metaMaster = null; 
            try
            {
                // Only the primary project is handled; without one the handler returns at once.
                int prjHandle = 0;
                if (null != SystemInstances.Engine.Projects.PrimaryProject)
                {
                    prjHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                }
                else
                {
                    return;
                }
                if (null != deviceManager && prjHandle == e.ProjectHandle)
                {
                    ICollection<Guid> guids = CANDeviceBuffer.DeviceGuids;

                    if (guids.Count > 0)
                    {
                        IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(
                        prjHandle, e.ObjectGuid);
                        if (stub != null)
                        {
                            Guid parentGuid = stub.ParentObjectGuid;
                            // Only root objects are of interest, since their driver settings are
                            // what the buffered devices are compared against.
                            if (!parentGuid.Equals(Guid.Empty))
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                        bool bActivatedUpdateIoWhileInStop = false;
                        // The enumerator is advanced once per pass of the counted loop, so each
                        // GUID is visited exactly once.
                        IEnumerator<Guid> gIter = guids.GetEnumerator();
                        for (int i = 0; i < guids.Count; i++)
                        {
                            IDeviceObject4 dev = null;
                            IDeviceObject dev4 = null;
                            IParameterSet hostParSet = null;
                            IParameter4 par = null;
                            bool debugModeActivated = false;
                            bActivatedUpdateIoWhileInStop = false;
                            gIter.MoveNext();
                            stub = SystemInstances.ObjectMgr.GetMetaObjectStub(prjHandle, gIter.Current);
                            // Walks up the parent chain to the root of the buffered device.
                            while (!stub.ParentObjectGuid.Equals(Guid.Empty))
                            {
                                stub = SystemInstances.ObjectMgr.GetMetaObjectStub(prjHandle, stub.ParentObjectGuid);
                            }
                            if (stub.ObjectGuid.Equals(e.ObjectGuid))
                            {
                                IMetaObject metaRoot = SystemInstances.ObjectMgr.GetObjectToRead(prjHandle, stub.ObjectGuid);
                                if (null != metaRoot)
                                {
                                    dev = metaRoot.Object as IDeviceObject4;
                                }
                                if (null != dev)
                                {
                                    IDriverInfo4 driverInfo = dev.DriverInfo as IDriverInfo4;
                                    if (null != driverInfo)
                                    {
                                        // debugModeActivated stays false if the root is not an
                                        // IDeviceObject4 or its driver info is not IDriverInfo4.
                                        debugModeActivated = driverInfo.UpdateIOsInStop;
                                    }
                                }

                                metaMaster = SystemInstances.ObjectMgr.GetObjectToRead(prjHandle, gIter.Current);
                                if (null != metaMaster)
                                {
                                    dev4 = metaMaster.Object as IDeviceObject;
                                    if (null != dev4)
                                    {
                                        // Only the first connector's host parameter set is read or
                                        // changed.
                                        hostParSet = dev4.Connectors[0].HostParameterSet;
                                    }
                                }
                                else
                                {
                                    // A device that cannot be read is skipped and the loop moves
                                    // to the next GUID.
                                    continue;
                                }
                                if (null != hostParSet)
                                {
                                    if (hostParSet.Contains(CANConstants.CAN_DEVICE_UPDATEIOWHILEINSTOP))
                                    {
                                        par = hostParSet.GetParameter(CANConstants.CAN_DEVICE_UPDATEIOWHILEINSTOP) as IParameter4;
                                        if (null != par)
                                        {
                                            // Compared case-insensitively: "TRUE" and "True" both
                                            // count as true, any other text as false.
                                            bool bParameterActivated = par.Value.ToLowerInvariant().Equals("true");
                                            if (bParameterActivated != debugModeActivated)
                                            {
                                                bActivatedUpdateIoWhileInStop = true;
                                                // The object is opened for modification only when a
                                                // change is needed, and the parameter is fetched
                                                // again from the modifiable copy.
                                                metaMaster = SystemInstances.ObjectMgr.GetObjectToModify(prjHandle, gIter.Current);
                                                hostParSet = (metaMaster.Object as IDeviceObject).Connectors[0].HostParameterSet;
                                                par = hostParSet.GetParameter(CANConstants.CAN_DEVICE_UPDATEIOWHILEINSTOP) as IParameter4;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        metaMaster = SystemInstances.ObjectMgr.GetObjectToModify(prjHandle, gIter.Current);
                                        hostParSet = (metaMaster.Object as IDeviceObject).Connectors[0].HostParameterSet;
                                        par = hostParSet.AddParameter(CANConstants.CAN_DEVICE_UPDATEIOWHILEINSTOP, "UpdateIoWhileInStop", AccessRight.None, AccessRight.None, ChannelType.None, "std:BOOL") as IParameter4;
                                        // The new parameter is marked for download and is then
                                        // written with the driver setting below.
                                        par.SetDownload(true);
                                        bActivatedUpdateIoWhileInStop = true;
                                    }
                                    if (bActivatedUpdateIoWhileInStop && null != par)
                                    {
                                        // Stored as upper-case "TRUE" or "FALSE".
                                        par.Value = (debugModeActivated) ? "TRUE" : "FALSE";
                                    }
                                    // When nothing changed, metaMaster is the read-only object, so
                                    // no commit happens. After a commit it is cleared so the
                                    // finally block does not commit it again.
                                    if (metaMaster.IsToModify)
                                    {
                                        SystemInstances.ObjectMgr.SetObject(metaMaster, true);
                                        metaMaster = null;
                                    }
                                }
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
                // Reached when an exception hits between opening the object and the commit in the
                // loop.
                if (null != metaMaster)
                {
                    if (metaMaster.IsToModify)
                    {
                        // Commits an object still open for modification.
                        SystemInstances.ObjectMgr.SetObject(metaMaster, true);
                    }
                }
            }
        }

        /// <summary>
        /// Once all three managers exist, Init runs and the handler unsubscribes itself, so later
        /// instance creations no longer trigger the checks.
        /// </summary>
        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (
                this.CheckForObjectManager()
                && this.CheckForLanguageModelManager()
                && this.CheckForDeviceManager()
                )
            {
                this.Init();

                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated
                    -= new EventHandler(this.OnSystemInstanceCreated);
            }
        }

        #endregion
    }

    /// <summary>
    /// One mapped object of a PDO; uiLength is what PDOEntry.GetMappingSize adds up.
    /// </summary>
    public class PDOMapping
    {
        public uint uiIndex;
        public ushort usSubIndex;
        public uint uiLength;
        public string stName;
        public string stDataType;
        public string stDescription;
        public string stIOMapping;
    }

    public class PDOEntry
    {
        public PDOData pdodata;
        public string stGenericCobID;
        public uint uiPDOIndex;
        public uint uiNumberOfPdoMapping;
        public string stDeviceName;
        /// <summary>
        /// Sums uiLength over all mappings; empty gives 0, and lengths 8 and 16 give 24. The
        /// foreach casts each ArrayList item to PDOMapping, so an item of another type throws.
        /// </summary>
        public uint GetMappingSize
        {
            get
            {
                uint s = 0;
                foreach (PDOMapping pm in pdomapping)
                {
                    s += pm.uiLength;
                }
                return s;
            }
        }
        /// <summary>
        /// Untyped list; GetMappingSize expects it to hold only PDOMapping items.
        /// </summary>
        public ArrayList pdomapping = new ArrayList();
    };

    public class PDOData
    {
        public uint uiCobID;
        public ushort usTransmissionType;
        public uint uiInhibitTime;
        public uint uiEventTimer;
        public uint uiTransmissionMinValue;
        public uint uiTransmissionMaxValue;
    };
}
