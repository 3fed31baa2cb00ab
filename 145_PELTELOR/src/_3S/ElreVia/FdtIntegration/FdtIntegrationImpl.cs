/*
 * Backs the FDT container's catalog and project database interfaces with ElreVia storage.
 * DTMCatalogRecord reads and writes the catalog XML held by FdtHelper. ProjectRecord builds DTM
 * and topology tables for one top-level device object. It builds them either from the stored
 * project topology property or, for older projects, from device objects matched against auxiliary
 * file entries. ProjectRecord also loads and saves project custom attributes and engineering data
 * on that device object. Both tables derive from AbstractTable, which resolves each id to a device
 * meta object through FdtIntegration. Writes go through GetDeviceObject(true), which caches a
 * modifiable meta object until Save commits it to the object manager and clears the cache.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using PELTELOR.ElreVia.Core.Components;
using OEMFDTContainer.Runtime.Interface;
using System.Windows.Forms;

#endregion Using Directives

namespace PELTELOR.ElreVia.FdtIntegration
{
    #region DTM Catalog

    /// <summary>
    /// The catalog has no locking of its own: IsLocked is always false, Lock always succeeds, and
    /// the user given to Lock is kept only so data-change events can report it.
    /// </summary>
    class DTMCatalogRecord : IDTMCatalogRecord
    {
        #region IDBRecord Members

        public string Load()
        {
            return FdtHelper.DTMCatalog;
        }

        public void Save(string xmlDTMCatalog)
        {
            FdtHelper.DTMCatalog = xmlDTMCatalog;
        }


        private DBRecordEvents _dbRecordEvents = new DBRecordEvents();

        public DBRecordEvents Events
        {
            get { return _dbRecordEvents; }
        }

        public bool IsLocked
        {
            get { return false; }
        }

        UserInformation _userInformation;
        public bool Lock(UserInformation userInformation, out UserInformation lockedByUser)
        {
            _userInformation = userInformation;
            lockedByUser = null;

            // Dtm catalog is saved any time we get changes by the FDT2010Applications
            // Catalog of ElreVia always stores the dtms
            return true;
        }

        /// <summary>
        /// Reports the user from the last Lock call, or null if there was none or Unlock has run
        /// since.
        /// </summary>
        public void TriggerDataChangedEvent(String changedData, String changeInfo)
        {
            _dbRecordEvents.OnDataChanged(this, _userInformation, changedData, changeInfo);
        }

        public void Unlock()
        {
            _userInformation = null;
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }

    #endregion DTM Catalog

    #region Project Database

    /// <summary>
    /// Wraps one project's FDT data stored on its top-level device object; _metaObject is the
    /// shared cache that the load, save and lock members work through.
    /// </summary>
    class ProjectRecord : IProjectRecord, IDisposable
    {
        #region Members

        string _stProjectName;
        string _stProjectId;
        int _nProjectHandle;

        Guid _topLevelObjectGuid = Guid.Empty;

        DTMTable _dtmTable;
        TopologyTable _topologyTable;
        #endregion Members

        #region Construction
        /// <summary>
        /// Tables are filled from the project topology property when it exists, otherwise from the
        /// legacy project layout; either way, ids that cannot be resolved to a device object are
        /// silently dropped by AbstractTable.Add.
        /// </summary>
        internal ProjectRecord(string stProjectName, string stProjectId, int nProjectHandle, Guid topLevelObjectGuid)
        {
            _stProjectName = stProjectName;
            _stProjectId = stProjectId;
            _nProjectHandle = nProjectHandle;
            _topLevelObjectGuid = topLevelObjectGuid;

            _dtmTable = new DTMTable(nProjectHandle);
            _topologyTable = new TopologyTable(nProjectHandle);

            // fill corresponding tables
            IMetaObjectStub moStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, topLevelObjectGuid);
            ProjectTopologyProperty topologyProperty = moStub.GetProperty(FdtConstants.GUID_PROJECT_TOPOLOGY_PROPERTY) as ProjectTopologyProperty;
            if (topologyProperty != null)
            {
                // check first if may added invalid topology records before (DTM_567)
                if(topologyProperty.ProjectTopologyDictionary==null)
                {
                    FdtHelper.RemoveProjectTopologyProperty(topLevelObjectGuid, nProjectHandle);
                    return;
                }

                foreach (string key in topologyProperty.ProjectTopologyDictionary.Keys)
                {
                    // Every key must start with this project's id; at the first key that does not,
                    // the whole property is removed and construction stops, while the entries
                    // added from earlier keys stay in the tables.
                    if(key.Substring(0, key.IndexOf(".")) != stProjectId)
                    {
                        FdtHelper.RemoveProjectTopologyProperty(topLevelObjectGuid, nProjectHandle);
                        return;
                    }

                    try
                    {
                        // For key "P1.D7.X9": start = 3, end = 6, device id = "X9", middle part =
                        // Substring(3, 2) = "D7"; since these differ, X9 is also entered in the
                        // DTM table. A key such as "P1.D7" gives a length of -1, and the resulting
                        // exception is caught, so that key is skipped.
                        int nStartIndex = key.IndexOf(".") + 1;
                        int nEndIndex = key.LastIndexOf(".")+1;
                        string stDeviceId = key.Substring(key.LastIndexOf(".") + 1);
                        string devIDIndexedString = key.Substring(nStartIndex, nEndIndex - nStartIndex-1);
                        if (stDeviceId != devIDIndexedString)
                        {
                            _dtmTable.Add(stDeviceId);
                        }
                        _topologyTable.Add(stDeviceId);
                    }
                    catch(Exception e)                    
                    {
                        Debug.WriteLine(e.Message);
                    }
                }
            }
            else
            {
                // The following code is needed for old projects created with a version before 2.7 where project topology was not correctly stored as meta object property!
                //  - fill Topology-/DeviceTable with entries located in project compare file

                // Devices are no longer stored in the project compare file. Instead, the devices (initialization data), the device topology as well as a list containing all devices per 
                // project are stored as meta object properties (not compared) thereby persevering them when reloading the project.
                // If an outdated project is loaded, which had no existing project topology, we evaluate the project compare file and convert the project topology (DTM_520)

                Guid[] objects = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
                // Auxiliary file entries are compared with the topology link built for each
                // device, and only a device whose link appears among them is added to the topology
                // table.
                string[] files = SystemInstances.ObjectMgr.GetAuxiliaryFileEntries(nProjectHandle);

                // check all available devices in this project, if connected to this DTM  
                foreach (Guid g in objects)
                {
                    // Only objects whose type implements IDeviceObject are considered.
                    IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, g);
                    if (stub != null && typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
                    {
                        string link = string.Empty;
                        DTMObjectProperty property = stub.GetProperty(FdtConstants.GUID_DTMOBJECTPROPERTY) as DTMObjectProperty;
                        if (property == null)
                        {
                            if (FdtHelper.GetTopLevelDeviceObjectGuid(nProjectHandle, g) == topLevelObjectGuid)
                            {
                                // device connected to DeviceDTM an in topology
                                link = FdtConstants.IDSTR_TOPOLOGYRECORD + topLevelObjectGuid.ToString() + "." + g.ToString();
                            }  
                            //else this device is not in topology
                        }
                        else if (property.ProjectID == topLevelObjectGuid.ToString())
                        {
                            // gateway DTM sets dtm property point to device object which is in topology
                            //   - add DTMID in DTM catalog to ensure loadability of device objects which are encapsulated by gateways where workspace was closed uncorrectly by crash. 
                            //      The DTMIDs of Engineering Data (DTM_571) and Device Database objects (IDevice) of proprietary devices may differ (CP_213) if RAO/PTM target has been allocated   
                            try
                            {
                                _dtmTable.Add(property.DtmID);

                                // connected to gateway and in topology
                                link = FdtConstants.IDSTR_TOPOLOGYRECORD + topLevelObjectGuid.ToString() + "." + property.DtmID;
                            }
                            catch
                            {
                                // no db entry for this device (RLC-8156)
                            }
                        }

                        // The upgrade warning is shown at most once per session, because the flag
                        // in FdtHelper is cleared before the message is shown.
                        foreach (string file in files)
                        {
                            if (file.Equals(link))
                            {
                                // Warn user that he should do a project upgrade (topology is incompatible to be used with previous version (<2.8.0.20))
                                if (FdtHelper.WarnUserOfIncompatibleTopology)
                                {
                                    // only warn user once per session!
                                    FdtHelper.WarnUserOfIncompatibleTopology = false;

                                    // use special message service to create miniHelp file (if Strings.resx exists) - just warn once if possible (DTM_583)
                                    string warning = string.Format(Strings.WarningUpgradingTopologyFormat, ComponentManager.Singleton.ActiveProfileName);
                                    if (SystemInstances.Engine.MessageService is IMessageService3)
                                    {
                                        ((IMessageService3)SystemInstances.Engine.MessageService).Warning(warning, "WarningUpgradingTopologyFormat");
                                    }
                                    else
                                    {
                                        SystemInstances.Engine.MessageService.Warning(warning);
                                    }
                                }

                                // The part after the last dot is the device object GUID or the
                                // DtmID, depending on which branch built the link.
                                _topologyTable.Add(link.Substring(link.LastIndexOf(".") + 1));
                            }
                        }
                    }
                }
            }
        }

        #endregion Construction

        #region Implementation of IProjectRecord

        public IDTMTable DTMTable
        {
            get { return _dtmTable; }
        }

        /// <summary>
        /// The edits stay in the cached modifiable meta object and are committed only by a later
        /// Save, for example through Unlock; any failure, including a missing device object, is
        /// only logged.
        /// </summary>
        public void DeleteProjectRecord(string projectID)
        {
            _nProjectHandle = FdtHelper.GetFdtProjectHandle();

            try
            {
                IDeviceObject devObj = GetDeviceObject(true);
                if (devObj.DeviceParameterSet.Contains(FdtConstants.PARAM_ID_PROJECTATTRIBUTES))
                {
                    devObj.DeviceParameterSet.RemoveParameter(FdtConstants.PARAM_ID_PROJECTATTRIBUTES);
                }
                // remove remaining engineering data meta object property to support deletion of project attributes
                if (devObj.MetaObject.GetProperty(FdtConstants.GUID_PROJECT_DATA_PROPERTY) != null)
                {
                    devObj.MetaObject.RemoveProperty(FdtConstants.GUID_PROJECT_DATA_PROPERTY);
                }
            }
            catch
            {
                FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, this.ToString(), Strings.ErrorDeletingFdtProjectData);
            }
        }

        /// <summary>
        /// Returns null both when the attribute parameter is absent and when loading fails; it
        /// reuses any cached meta object, read-only or modifiable.
        /// </summary>
        public string LoadCustomAttributes(string projectID)
        {
            _nProjectHandle = FdtHelper.GetFdtProjectHandle();

            try
            {
                IDeviceObject devObj = GetDeviceObject(false);
                if (devObj.DeviceParameterSet.Contains(FdtConstants.PARAM_ID_PROJECTATTRIBUTES))
                {
                    return ((IDataElement)devObj.DeviceParameterSet.GetParameter(FdtConstants.PARAM_ID_PROJECTATTRIBUTES)).Value;
                }
            }
            catch
            {
                FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, this.ToString(), Strings.ErrorLoadingFdtProjectData);
            }

            return null;
        }

        public byte[] LoadEngineeringData(string projectID)
        {
            _nProjectHandle = FdtHelper.GetFdtProjectHandle();
            try
            {
                // load meta object stub and project attributes from PLC target parameters to avoid distortion of comparison at import
                IDeviceObject devObj = GetDeviceObject(false);
                // The deprecated parameter holds the data as Base64 text and takes precedence over
                // the meta object property when both exist.
                if (devObj.DeviceParameterSet.Contains(FdtConstants.PARAM_ID_PROJECTENGINEERINGDATA))
                {
                    // converting is neccesary since the compare file itself contains xml structures
                    string stData = ((IDataElement)devObj.DeviceParameterSet.GetParameter(FdtConstants.PARAM_ID_PROJECTENGINEERINGDATA)).Value;
                    return Convert.FromBase64String(stData);
                }
                else
                {
                    DTMProjectDataProperty property = devObj.MetaObject.GetProperty(FdtConstants.GUID_PROJECT_DATA_PROPERTY) as DTMProjectDataProperty;
                    if (property != null)
                    {
                        return property.ProjectData;
                    }
                }
            }
            catch
            {
                FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, this.ToString(), Strings.ErrorLoadingFdtProjectData);
            }

            return null;
        }

        public string ProjectID
        {
            get { return _stProjectId; }
        }

        public string ProjectName
        {
            get { return _stProjectName; }
        }

        /// <summary>
        /// LoadCustomAttributes runs first and also refreshes the project handle used by
        /// GetDeviceObject below.
        /// </summary>
        public void SaveCustomAttributes(string projectID, string xmlCustomAttributes)
        {
            // save meta object stub and project attributes in PLC target parameters to avoid distortion of comparison at export (DTM_463)
            string data = LoadCustomAttributes(projectID);
            // Writing nothing when the value is unchanged avoids marking the object modified; two
            // nulls also count as equal.
            if(data == xmlCustomAttributes)
            {
                return;
            }

            try
            {
                IDeviceObject devObj = GetDeviceObject(true);
                // A null or empty value removes the parameter rather than storing an empty string.
                if (xmlCustomAttributes!=null && xmlCustomAttributes.Length > 0)
                {
                    if (!(devObj.DeviceParameterSet.Contains(FdtConstants.PARAM_ID_PROJECTATTRIBUTES)))
                    {
                        // change to checksum messdaging (not transferable over serial connection)
                        IParameter5 param = devObj.DeviceParameterSet.AddParameter(FdtConstants.PARAM_ID_PROJECTATTRIBUTES,
                                             FdtConstants.PARAM_NAME_PROJECTATTRIBUTES, AccessRight.ReadWrite, AccessRight.NoRights, ChannelType.NoChannel, "std:STRING") as IParameter5;
                        if (param != null)
                        {
                            // The new parameter is marked as not downloaded.
                            param.SetDownload(false);
                        }
                    }
                    ((IDataElement)devObj.DeviceParameterSet.GetParameter(FdtConstants.PARAM_ID_PROJECTATTRIBUTES)).Value = xmlCustomAttributes;
                }
                else
                {
                    devObj.DeviceParameterSet.RemoveParameter(FdtConstants.PARAM_ID_PROJECTATTRIBUTES);
                }

                Save();
            }
            catch
            {
               FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, this.ToString(), Strings.ErrorSavingFdtProjectData);
            }
        }

        public void SaveEngineeringData(string projectID, byte[] projectData)
        {
            _nProjectHandle = FdtHelper.GetFdtProjectHandle();

            IDeviceObject devObj = GetDeviceObject(false);
            if (devObj != null && devObj.MetaObject != null)
            {
                // Skips the write when the stored property already holds byte-for-byte the same
                // data.
                if (devObj.MetaObject.GetProperty(FdtConstants.GUID_PROJECT_DATA_PROPERTY) != null && FdtHelper.ArrayEquals(LoadEngineeringData(projectID), projectData))
                {
                    return;
                }
            }

            try
            {
                // save meta object stub and project engineering data in optional PLC target object property (DTM_463)
                devObj = GetDeviceObject(true);
                // With null project data no property is added, but the deprecated parameter is
                // still removed and Save still runs.
                if (projectData != null && devObj != null && devObj.MetaObject != null)
                {
                    DTMProjectDataProperty dtmProjectDataProperty = new DTMProjectDataProperty(projectData);
                    if (dtmProjectDataProperty != null)
                    {
                        devObj.MetaObject.AddProperty(dtmProjectDataProperty);
                    }
                }

                // remove deprecated param objects from device object (added by DeviceDTMs (was shown in device object properties))
                if (devObj.DeviceParameterSet.Contains(FdtConstants.PARAM_ID_PROJECTENGINEERINGDATA))
                {
                     devObj.DeviceParameterSet.RemoveParameter(FdtConstants.PARAM_ID_PROJECTENGINEERINGDATA);

                }

                Save();
            }
            catch
            {
                FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, this.ToString(), Strings.ErrorSavingFdtProjectData);
            }
        }

        public ITopologyTable TopologyTable
        {
            get { return _topologyTable; }
        }
        #endregion Implementation of IProjectRecord
        #region Implementation of IDBRecord

        private DBRecordEvents _dbRecordEvents = new DBRecordEvents();

        public DBRecordEvents Events
        {
            get { return _dbRecordEvents; }
        }

        /// <summary>
        /// True while a modifiable meta object has been checked out and not yet committed by Save.
        /// </summary>
        public bool IsLocked
        {
            get { return _metaObject != null && _metaObject.IsToModify; }
        }

        private UserInformation _userInformation;
        /// <summary>
        /// Always grants the lock and never reports another holder; the user is kept for
        /// data-change events.
        /// </summary>
        public bool Lock(UserInformation userInformation, out UserInformation lockedByUser)
        {
            _userInformation = userInformation;
            lockedByUser = null;

            // Project DB of ElreVia is always ready for locking
            return true;
        }

        public void TriggerDataChangedEvent(String changedData, String changeInfo)
        {
            _dbRecordEvents.OnDataChanged(this, _userInformation, changedData, changeInfo);
        }

        /// <summary>
        /// Commits any pending edits before forgetting the user.
        /// </summary>
        public void Unlock()
        {
            Save();
            _userInformation = null;
        }

        /// <summary>
        /// The object is committed only when it is modifiable, passing along any editor open on the
        /// same object; the cache is cleared in every case, so the next access reloads from the
        /// object manager.
        /// </summary>
        private void Save()
        {
            if (_metaObject!=null && _metaObject.IsToModify)
            {
                IEditor oEditorforDevice = null;
                foreach (IEditor oEditor in SystemInstances.Engine.EditorManager.GetEditors())
                {
                    if (oEditor.ObjectGuid == _metaObject.ObjectGuid)
                    {
                        oEditorforDevice = oEditor;
                        break;
                    }
                }
                SystemInstances.ObjectMgr.SetObject(_metaObject, true, oEditorforDevice);
            }
            _metaObject = null;
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
        }

        /// <summary>
        /// Either a read-only or a modifiable meta object, whichever GetDeviceObject fetched last;
        /// Save resets it to null.
        /// </summary>
        IMetaObject _metaObject;
        /*! Loads the project data from meta object (read only) or creates a meta object (writable)*/
        private IDeviceObject GetDeviceObject(bool bToModify)
        {
            // A cached read-only object is replaced by a modifiable one when a write needs it, but
            // a read reuses whatever is cached, including a modifiable one.
            IMetaObject metaObject = null;
            if (bToModify)
            {
                if (_metaObject!=null && _metaObject.IsToModify)
                {
                    metaObject = _metaObject;
                }
                else
                {
                    try
                    {
                        // Failure to check the object out for modification yields a null device
                        // object instead of an exception.
                        _metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _topLevelObjectGuid); ;
                        metaObject = _metaObject;
                    }
                    catch
                    {
                        metaObject = null;
                    }
                }
            }
            else
            {
                if (_metaObject != null)
                {
                    metaObject = _metaObject;
                }
                else
                {
                    // Unlike the modify branch, errors here are not caught and reach the caller's
                    // own handler.
                    _metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _topLevelObjectGuid);
                    metaObject = _metaObject;
                }
            }

            if (metaObject != null)
            {
                return metaObject.Object as IDeviceObject;
            }

            return null;
        }
        #endregion IDisposable Members
    }
    #region Abstract Table

    /// <summary>
    /// Keeps records in insertion order in a list and matches them by the id the subclass extracts;
    /// duplicate ids are not prevented.
    /// </summary>
    abstract class AbstractTable<T>
    {
        #region Members

        private int _nProjectHandle;

        List<T> _records = new List<T>();

        #endregion Members

        #region Construction
        internal AbstractTable(int nProjectHandle)
        {
            _nProjectHandle = nProjectHandle;
        }

        #endregion Construction

        #region Abstract Methods

        protected abstract T CreateT(string id, int nProjectHandle, Guid objectGuid);

        protected abstract string GetId(T obj);

        #endregion Abstract Methods

        #region Implementation of IAbstractTable

        public T Add(string id)
        {
            // The handle passed to the constructor is replaced on every Add by the current FDT
            // project handle.
            _nProjectHandle = FdtHelper.GetFdtProjectHandle();
            IMetaObjectStub metaobjectstub = GetDeviceMetaObjectStub(id);
            if (metaobjectstub!=null)
            {
                T newObject = CreateT(id, metaobjectstub.ProjectHandle, metaobjectstub.ObjectGuid);
                _records.Add(newObject);
                return newObject;
            }
            // When the id resolves to no device object, nothing is stored and the default value,
            // null for the interface record types, is returned.
            return default(T); ;
        }

        public int Count()
        {
            return _records.Count;
        }

        public void Remove(string id)
        {

            // Iterating backwards lets RemoveAt delete every record with a matching id without
            // skipping the element that shifts into the removed slot.
            for (int i = _records.Count - 1; i >= 0; --i)
            {
                if (GetId(_records[i]) == id)
                {
                    _records.RemoveAt(i);
                }
            }
        }

        public T this[int index]
        {
            get { return _records[index]; }
        }

        /// <summary>
        /// Returns the first record whose id matches, or the default value when none does.
        /// </summary>
        public T this[string id]
        {
            get
            {
                foreach (T record in _records)
                {
                    if (GetId(record) == id)
                        return record;
                }
                return default(T);
            }
        }

        #endregion Implementation of IAbstractTable

        #region Helpers

        /// <summary>
        /// Resolves the id through the FdtIntegration system instance; an empty GUID means no
        /// device object exists for it, and null is returned.
        /// </summary>
        private IMetaObjectStub GetDeviceMetaObjectStub(string dtmID)
        {
            FdtIntegration frame = (FdtIntegration)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFdtIntegration).FullName);
            Guid devObj = frame.GetDeviceObjectGuid(dtmID);
            if (devObj != Guid.Empty)
            {
                return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, devObj);
            }

            return null;
        }

        #endregion Helpers
    }

    #endregion Abstract Table

    #region DTM Table

    /// <summary>
    /// Records are keyed by DTMID.
    /// </summary>
    class DTMTable : AbstractTable<IDTMRecord>, IDTMTable
    {
        #region Construction
        internal DTMTable(int nProjectHandle) : base(nProjectHandle)
        {
        }

        #endregion Construction

        #region Implementation of AbstractTable

        protected override IDTMRecord CreateT(string id, int nProjectHandle, Guid objectGuid)
        {
            return new DTMRecord(id, nProjectHandle, objectGuid);
        }

        protected override string GetId(IDTMRecord obj)
        {
            return obj.DTMID;
        }

        #endregion Implementation of AbstractTable
        #region Implementation of IDTMTable

        public void RemoveDTM(string dtmID)
        {
            Remove(dtmID);
        }

        #endregion Implementation of IDTMTable
    }

    #endregion DTM Table

    #region Topology Table

    /// <summary>
    /// Records are keyed by NodeID.
    /// </summary>
    class TopologyTable : AbstractTable<ITopologyRecord>, ITopologyTable
    {
        #region Construction
        internal TopologyTable(int nProjectHandle) : base(nProjectHandle)
        {
        }

        #endregion Construction

        #region Implementation of AbstractTable

        protected override ITopologyRecord CreateT(string id, int nProjectHandle, Guid objectGuid)
        {
            return new ProjectTopologyRecord(id, nProjectHandle, objectGuid);
        }

        protected override string GetId(ITopologyRecord obj)
        {
            return obj.NodeID;
        }

        #endregion Implementation of AbstractTable

    }

    #endregion Topology Table

    #endregion Project Database
}
