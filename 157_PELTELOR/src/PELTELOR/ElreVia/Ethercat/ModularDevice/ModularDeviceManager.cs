using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.EthercatModularDevice;

namespace PELTELOR.ElreVia.Ethercat.ModularDevice
{
    /// <summary>
    /// Tracks modular slave devices through a device buffer and marks a device dirty when a child
    /// is created or moved beneath it. The device's SDO and PDO lists are rebuilt from its profile
    /// on save, on compile, or when its editor opens.
    /// </summary>
    internal class ModularDeviceManager
    {
        private IDeviceManager deviceManager;
        private IDeviceManagerBuffer modularDevices;

        private List<Guid> dirtyDevices = new List<Guid>();

        internal static ModularDeviceManager Instance { get; private set; }

        /// <summary>
        /// This constructor neither subscribes to events nor sets Instance.
        /// </summary>
        internal ModularDeviceManager()
        { }

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="deviceManager"></param>
        internal ModularDeviceManager(IDeviceManager deviceManager)
        {
            this.deviceManager = deviceManager;
            // The buffer is filtered by CheckModularDevice, so only devices whose host connector
            // resolves to a profile factory are tracked.
            modularDevices = deviceManager.CreateDeviceBuffer(CheckModularDevice);

            InitEvents();

            // Only one instance may exist. AddEditor reaches the manager through Instance.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                throw new Exception("Duplicate Instance of MDP");
            }
        }

        /// <summary>
        /// Check if the passed device's profile ID can be resolved to an IModularDeviceProfileFactory
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        internal bool CheckModularDevice(IDeviceObject device)
        {
            return CheckModularDevice(deviceManager.CreateInfo(device));
        }

        /// <summary>
        /// Check if the passed device's profile ID can be resolved to an IModularDeviceProfileFactory
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        internal bool CheckModularDevice(IDeviceManagerInfo info)
        {
            // Any exception while resolving the factory counts as "not modular", so an unparsable
            // factory parameter excludes the device instead of failing the buffer.
            try
            {
                IModularDeviceProfileFactory factory = GetModularDeviceProfileFactory(info);
                return factory != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieve the factory instance from the passed device
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        internal IModularDeviceProfileFactory GetModularDeviceProfileFactory(IDeviceManagerInfo info)
        {
            // The first host connector that carries parameter 1000 decides the result, and later
            // connectors are not examined. The result is null if the created component is not a
            // profile factory.
            IList<IConnector> availConns = info.FindConnectors(ETCConstants.SLAVE_TYPE, ConnectorRole.Host);

            Guid factoryGuid;
            IModularDeviceProfileFactory returned;
            foreach (IConnector availCon in availConns)
            {
                IParameter paramFactoryGuid = availCon.HostParameterSet.GetParameter(1000L);
                if (paramFactoryGuid != null)
                {
                    factoryGuid = new Guid(paramFactoryGuid.Value);
                    returned = ComponentManager.Singleton.CreateInstance(factoryGuid) as IModularDeviceProfileFactory;
                    return returned;
                }
            }
            return null;
        }

        /// <summary>
        /// Initialise events for project changed, project saving and before compile
        /// </summary>
        private void InitEvents()
        {
            IObjectManager5 om = (IObjectManager5)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IObjectManager).FullName);
            // Project structure changes are subscribed per project in OnPrimaryProjectSwitched,
            // because the structure object belongs to the primary project.
            SystemInstances.Engine.Projects.AfterPrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
            SystemInstances.LanguageModelMgr.BeforeCompile += new CompileEventHandler(OnBeforeCompile);
            om.ProjectSaving += new ProjectSavingEventHandler(OnProjectSaving);
        }

        /// <summary>
        /// Add event handler for when a new project is opened or using Projects->Switch to
        /// </summary>
        /// <param name="oldProject"></param>
        /// <param name="newProject"></param>
        private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            if (newProject != null)
            {
                // Detach from the previous project's structure first. Otherwise its changes would
                // still arrive and the handler could be attached twice.
                if (ps != null)
                {
                    ps.Changed -= new EventHandler<PSChangedEventArgs>(ProjectChanged);
                }
                IObjectManager8 om = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IObjectManager).FullName) as IObjectManager8;
                if (om != null)
                {
                    // The handle is taken from PrimaryProject, not from the newProject argument.
                    if (SystemInstances.Engine.Projects.PrimaryProject != null)
                    {
                        int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                        ps = om.GetProjectStructure(projectHandle);
                        ps.Changed += new EventHandler<PSChangedEventArgs>(ProjectChanged);
                    }
                }
            }
        }

        IProjectStructure ps;

        /// <summary>
        /// Event handler called when a change occurs to the project structure
        /// Check for changes related to Ethercat slave device additions/removals/update
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectChanged(object sender, PSChangedEventArgs e)
        {
            try
            {
                if (modularDevices != null)
                {
                    // With no tracked modular devices, no change can concern one.
                    if (modularDevices.DeviceGuids.Length > 0)
                    {
                        // Filter list to find Creation or Moved events
                        IPSChange[] changes =
                            Array.FindAll(e.Changes,
                            delegate(IPSChange match)
                            {
                                // Only creations and moves of devices or explicit connectors are
                                // kept. Deletions and other actions never mark a device dirty.
                                return
                                    ((match.Action == PSChangeAction.Moved || match.Action == PSChangeAction.Created)
                                    && (
                                        typeof(IDeviceObject).IsAssignableFrom(match.AffectedNode.ObjectType) ||
                                        typeof(IExplicitConnector).IsAssignableFrom(match.AffectedNode.ObjectType)
                                    ));
                            }
                            );

                        IPSChange[] changes2 =
                           Array.FindAll(changes,
                           delegate(IPSChange match2)
                           {
                               // A change is kept only when FindChanges with the Old flag reports
                               // no index for the same node and action.
                               int[] indexes = e.FindChanges(match2.AffectedNode, FindChangesFlags.Old, match2.Action);

                               return indexes.Length == 0;
                           });

                        // This only marks devices dirty or hands the update to an open editor. The
                        // rebuild itself happens later.
                        ProcessChanges(changes2);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported to the message service and never propagate out of the
                // structure-changed event.
                SystemInstances.Engine.MessageService.Error("Error adjusting MDP Config: " + ex.Message);
            }
        }

        /// <summary>
        /// Go through the list of modular devices and compare their guid with the affected change
        /// Also if the device doesnt exist in the editorRefs, perform pending update (cannot update if
        /// editor is open, editor will catch this on close)
        /// </summary>
        /// <param name="changes"></param>
        private void ProcessChanges(IPSChange[] changes)
        {
            List<Guid> tempModularDevices = new List<Guid>();

            // copy list for editor removes
            tempModularDevices.AddRange(modularDevices.DeviceGuids);

            // compare modular and guids to see which ones have been affected
            IProject proj = SystemInstances.Engine.Projects.PrimaryProject;
            foreach (Guid mdpGuid in tempModularDevices)
            {
                foreach (IPSChange change in changes)
                {
                    // global objects errors
                    if (change.AffectedNode != null && proj != null && change.AffectedNode.ProjectHandle == proj.Handle)
                    {
                        // Changes from projects other than the primary one were already skipped
                        // above.
                        Guid guid = change.AffectedNode.ObjectGuid;

                        // child of mdp
                        if (CheckChild(mdpGuid, guid))
                        {
                            // avoid multiple operations
                            if (dirtyDevices.Contains(mdpGuid))
                            {
                                // The device is already dirty, so further changes need not be
                                // examined for it.
                                break;
                            }

                            dirtyDevices.Add(mdpGuid);

                            // perform update if it exists
                            EthercatSlaveConnectorEditor value;
                            // An open editor applies the update itself. Without one, the device
                            // waits for save, compile or AddEditor.
                            if (editorRefs.TryGetValue(mdpGuid, out value))
                            {
                                value.PerformPendingUpdate();
                            }
                            // One matching change is enough to mark this device.
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Called when about to compile or save project
        /// </summary>
        private void RebuildProfiles()
        {
            // coy list for editor removes
            List<Guid> tempModularDevices = new List<Guid>();
            tempModularDevices.AddRange(modularDevices.DeviceGuids);

            foreach (Guid mdpGuid in tempModularDevices)
            {
                // Devices that are not dirty are left untouched.
                if (dirtyDevices.Contains(mdpGuid))
                {
                    EthercatSlaveConnectorEditor editor = null;
                    // With an editor open, the device object is taken from the editor frame.
                    // Otherwise UpdateObject locks the object in the object manager.
                    if (editorRefs.TryGetValue(mdpGuid, out editor))
                    {
                        IDeviceObject device = editor.ConnectorEditorFrame.GetAssociatedDeviceObject(true);
                        UpdateDevice(device);
                    }
                    else
                    {
                        UpdateObject(mdpGuid);
                    }
                    // The dirty mark is cleared whatever the update returned.
                    // PerformPendingUpdate, by contrast, keeps the mark when the update fails.
                    dirtyDevices.Remove(mdpGuid);
                }
            }
        }

        /// <summary>
        /// Event handler called when project is about to be saved
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProjectSaving(object sender, ProjectSavingEventArgs e)
        {
            RebuildProfiles();
        }

        /// <summary>
        /// Event handler called when project is about to be compiled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBeforeCompile(object sender, CompileEventArgs e)
        {
            RebuildProfiles();
        }

        /// <summary>
        /// Check if guid is a child of the mdpGuid
        /// </summary>
        /// <param name="mdpGuid"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        internal bool CheckChild(Guid mdpGuid, Guid guid)
        {
            // Walks up the ancestor chain in the primary project, which must be open.
            int projHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

            IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projHandle, guid);

            Guid parent = metaStub.ParentObjectGuid;
            
            // An empty parent means the root was reached. For a module under a slot under the
            // device, the loop runs two steps before matching. The device itself is never its own
            // child.
            while (parent != Guid.Empty)
            {
                if (parent == mdpGuid)
                {
                    return true;
                }
                else
                {
                    metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projHandle, parent);
                    parent = metaStub.ParentObjectGuid;
                }
            }
            return false;
        }

        /// <summary>
        /// Holds the guid currently being updated, so a nested PerformPendingUpdate for the same
        /// guid returns false instead of updating twice. It is reset in finally.
        /// </summary>
        Guid currentUpdateGuid = Guid.Empty;

        /// <summary>
        /// Perform an update if there is one pending
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        internal bool PerformPendingUpdate(IDeviceObject device)
        {
            Guid guid = device.MetaObject.ObjectGuid;

            if (guid != currentUpdateGuid)
            {
                // Returns true whenever an update was attempted for a dirty device, even if it did
                // not succeed.
                if (dirtyDevices.Contains(guid))
                {
                    currentUpdateGuid = guid;
                    try
                    {
                        bool result = UpdateDevice(device);

                        if (result)
                        {
                            // On a false result the device stays dirty and is retried later.
                            dirtyDevices.Remove(guid);
                        }
                    }
                    finally
                    {
                        currentUpdateGuid = Guid.Empty;
                        
                    }

                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Perform a deferred update if editor is not availabe and guid is in the dirty list
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        internal bool PerformPendingUpdate(Guid guid)
        {
            if (guid != currentUpdateGuid)
            {
                if (dirtyDevices.Contains(guid))
                {
                    currentUpdateGuid = guid;
                    try
                    {
                        // UpdateObject returns false on any caught error, which leaves the guid
                        // dirty.
                        bool result = UpdateObject(guid);

                        if (result)
                        {
                            dirtyDevices.Remove(guid);
                        }
                    }
                    finally
                    {
                        currentUpdateGuid = Guid.Empty;
                    }

                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Updates the MDP device
        /// This will populate the device's SDO and PDO list
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private bool UpdateDevice(IDeviceObject device)
        {
            // A device whose factory cannot be resolved is reported as updated.
            IDeviceManagerInfo info = deviceManager.CreateInfo(device);

            IModularDeviceProfileFactory factory = GetModularDeviceProfileFactory(info);

            if (factory != null)
            {
                IModularDeviceProfile profile = factory.CreateProfile(device);

                // create and update sdo and pdo
                UpdateDevice(device, profile);
                
                return true;
            }
            return true;
        }

        /// <summary>
        /// Update an IObject MDP
        /// This will lock the object and make changes to it
        /// </summary>
        /// <param name="mdpGuid"></param>
        /// <returns></returns>
        internal bool UpdateObject(Guid mdpGuid)
        {
            try
            {
                // Requires an open primary project. Any exception, including an unknown data type
                // from the profile, is reported and yields false.
                int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                IDeviceManagerInfo info = deviceManager.CreateInfo(nProjectHandle, mdpGuid);

                IModularDeviceProfileFactory factory = GetModularDeviceProfileFactory(info);
                if (factory != null)
                {
                    IDeviceObject device = info.Object as IDeviceObject;
                    IModularDeviceProfile profile = factory.CreateProfile(device);

                    UpdateObject(nProjectHandle, mdpGuid, profile, null);
                    return true;
                }
            }
            catch(Exception)
            {
                SystemInstances.Engine.MessageService.Error("error updateing MDP");
            }
            return false;
        }

        /// <summary>
        /// Update the MDP object and lock it to do so
        /// </summary>
        /// <param name="nProjectHandle"></param>
        /// <param name="objectGuid"></param>
        /// <param name="editor"></param>
        internal void UpdateObject(int nProjectHandle, Guid objectGuid, IModularDeviceProfile profile, PELTELOR.ElreVia.Core.Objects.IEditor editor)
        {
            IMetaObject wrapper = null;
            try
            {
                wrapper = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, objectGuid);
                // The device is changed only if the object could be opened for modification.
                if (wrapper != null && wrapper.IsToModify)
                {
                    IDeviceObject device = wrapper.Object as IDeviceObject;
                    UpdateDevice(device, profile);
                }
            }
            finally
            {
                // SetObject runs in finally, so the modification is committed and the lock
                // released even when UpdateDevice throws.
                if (wrapper != null && wrapper.IsToModify)
                {
                    SystemInstances.ObjectMgr.SetObject(wrapper, true, editor);
                }
            }
        }

        /// <summary>
        /// Update the device using the profile
        /// </summary>
        /// <param name="device"></param>
        /// <param name="profile"></param>
        private void UpdateDevice(
            IDeviceObject device, IModularDeviceProfile profile)
        {
            // Data types are converted before the config is touched, so an unsupported type throws
            // before anything is cleared.
            List<SDOITEM> genSDOs = GenerateSDOList(profile.SDOList);

            XMLFileHelper xmlHelper = new XMLFileHelper(device);
            xmlHelper.LoadSDOFromConfig();

            System.Collections.ArrayList updatedSDOList = new System.Collections.ArrayList();

            foreach (SDOITEM item in genSDOs)
            {
                updatedSDOList.Add(item);
            }

            // The loaded SDO list is replaced entirely by the generated items, so earlier entries
            // are not kept on save.
            xmlHelper.GetSDOList.Clear();
            xmlHelper.GetSDOList.AddRange(updatedSDOList);

            xmlHelper.SaveSDOToConfig();
            {
                List<PDOITEM> pdoList = GeneratePDOList(profile.PDOList);
                {
                    LoadSavePDOData pdoData = new LoadSavePDOData();
                    {
                        IConnector ethercatCon = GetEthercatModuleConnector(device);
                        {
                            System.Collections.ArrayList updatedPdoList = new System.Collections.ArrayList();
                            // The existing PDOs are loaded only so that DeleteAllPdos can remove
                            // them before the profile's PDOs are added.
                            pdoData.LoadDataFromConfig(updatedPdoList, ethercatCon);


                            // delete all PDO Counted Entries
                            pdoData.DeleteAllPdos(ethercatCon, updatedPdoList);

                            System.Collections.ArrayList addedList = new System.Collections.ArrayList();

                            PDOMappingData newPdoMap = new PDOMappingData();

                            foreach(PDOITEM item in pdoList)
                            {
                                // Each item joins addedList before AddPDOItem, so every call sees
                                // the item itself and all items added before it.
                                addedList.Add(item);

                                pdoData.AddPDOItem(addedList, item, ethercatCon);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create the PDOs from the generated pdo list
        /// </summary>
        /// <param name="generatedPDOs"></param>
        /// <param name="pdoData"></param>
        /// <param name="ethercatCon"></param>
        private static void createPDOs(List<PDOITEM> generatedPDOs, LoadSavePDOData pdoData, IConnector ethercatCon)
        {
            System.Collections.ArrayList updatedList = new System.Collections.ArrayList();
            PDOMappingData newPdoMap = new PDOMappingData();

            // in order to get counted entries
            foreach (PDOITEM item in generatedPDOs)
            {
                pdoData.AddPDOItem(updatedList, item, ethercatCon);

                pdoData.SaveMappingToConfig(updatedList, item, ethercatCon);

                pdoData.AddAndUpdateEntries(updatedList, item, ethercatCon);

                updatedList.Add(item);
            }
        }

        /// <summary>
        /// Generate the PDO list from the list of IPDOs
        /// </summary>
        /// <param name="pdos"></param>
        /// <returns></returns>
        private List<PDOITEM> GeneratePDOList(List<IPDO> pdos)
        {
            List<PDOITEM> pdoList = new List<PDOITEM>();

            PDOITEM pdoItem;
            foreach(IPDO pdo in pdos)
            {
               pdoItem = CreatePDO(pdo);
               pdoList.Add(pdoItem);
            }
            return pdoList;          
        }

        /// <summary>
        /// Create the PDOITEMS from the IPDO
        /// </summary>
        /// <param name="pdo"></param>
        /// <returns></returns>
        private PDOITEM CreatePDO(IPDO pdo)
        {
            PDOITEM pdoItem = new PDOITEM();
            pdoItem.iConfigIndex = -1;
            // Input PDOs go to sync manager 2 as RxPDO, and all other types go to sync manager 3
            // as TxPDO. Both conditionals must stay consistent.
            pdoItem.iSm = pdo.IOType == EthercatPDOType.Input ? 2 : 3;
            pdoItem.iSyncUnit = 0;
            pdoItem.sName = pdo.Name;

            pdoItem.Type = pdo.IOType == EthercatPDOType.Input ? PDOTYPE.RxPDO : PDOTYPE.TxPDO;
            pdoItem.uiIndex = pdo.Index;

            PDOITEMENTRY entry;

            foreach (IDictionaryObject item in pdo.Entries)
            {
                entry = new PDOITEMENTRY();
                entry.sName = item.Name;
                entry.uiIndex = item.Index;
                entry.usSubIndex = item.SubIndex;
                entry.uiSize = item.BitSize;
                entry.sDataType = GetDataTypeString(item.Type);

                pdoItem.Entry.Add(entry);
            }

            // Profiles that do not implement IPDO2 produce PDOs that are both fixed and mandatory.
            if (pdo is IPDO2)
            {
                pdoItem.bFixed = (pdo as IPDO2).IsFixed;
                pdoItem.bMandatory = (pdo as IPDO2).IsMandatory;
            }
            else
            {
                pdoItem.bFixed = true;
                pdoItem.bMandatory = true;
            }
            // Set after all entries are added, so it matches Entry.Count.
            pdoItem.iPdoEntryCount = pdoItem.Entry.Count;
            return pdoItem;
        }

        /// <summary>
        /// Generate a list of SDO items from the the given list of IDictionaryObjects
        /// </summary>
        /// <param name="sdos"></param>
        /// <returns></returns>
        private List<SDOITEM> GenerateSDOList(List<ISDO> sdos)
        {
            List<SDOITEM> sdoList = new List<SDOITEM>();

            SDOITEM sdoItem;
            foreach (ISDO sdo in sdos)
            {
                sdoItem = CreateSDO(sdo);
                sdoList.Add(sdoItem);
            }
            return sdoList;
        }

        /// <summary>
        /// Create an SDO item based on the Given IDictionaryObject
        /// </summary>
        /// <param name="sdo"></param>
        /// <returns></returns>
        private SDOITEM CreateSDO(ISDO sdo)
        {
            return new SDOITEM()
            {
                uiIndex = sdo.Index,
                usSubIndex = sdo.SubIndex,
                sName = sdo.Name,
                bCompleteAccess = sdo.IsCompleteAccess,
                sDataType = GetDataTypeString(sdo.Type),
                uiSize = sdo.BitSize,
                sValue = GetValueString(sdo),
                bReadOnly = true, // always ready only for generated slave profiles
                bIsWritable = false // always not writable for generates slave profiles since the master is the slave
            };
        }

        /// <summary>
        /// Create the value string based on the SDO object
        /// </summary>
        /// <param name="sdo"></param>
        /// <returns></returns>
        private string GetValueString(ISDO sdo)
        {
            if (sdo.Type == EthercatType.OctetString)
            {
                // Octet strings are written as decimal bytes; for example {1, 16, 255} gives
                // "1,16,255".
                return CreateCommaSeparatedString(sdo.Data as byte[]);
            }
            else
            {
                // A null Data value throws a NullReferenceException here.
                return sdo.Data.ToString();
            }
        }

        /// <summary>
        /// Get the datatype string repesentation for the given IDictionaryObjectEthercatType
        /// </summary>
        /// <param name="ethercatType"></param>
        /// <returns></returns>
        private string GetDataTypeString(EthercatType ethercatType)
        {
            // Profile types map to unsigned IEC types: Byte to USINT (8 bit), Short to UINT (16
            // bit), Int to UDINT (32 bit). An octet string gets an empty type name, and any other
            // type throws.
            switch (ethercatType)
            {
                case EthercatType.Bit:
                    return "BIT";
                case EthercatType.Bool:
                    return "BOOL";
                case EthercatType.Byte:
                    return "USINT";
                case EthercatType.Short:
                    return "UINT";
                case EthercatType.Int:
                    return "UDINT";
                case EthercatType.OctetString:
                    return string.Empty;
                default:
                    throw new Exception("Unkomw dataytew");
            }
        }

        /// <summary>
        /// Create a comma separated string from the passed byte array
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private string CreateCommaSeparatedString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            // The separator is emitted before every byte except the first, so an empty array gives
            // an empty string and one byte gives no comma.
            string comma = string.Empty;

            string sep=",";
            foreach (byte b in bytes)
            {
                sb.Append(comma);
                sb.Append(b);
                comma = sep;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Find the ethercat module device connector
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private IConnector GetEthercatModuleConnector(IDeviceObject device)
        {
            foreach (IConnector conn in device.Connectors) //ConnectorCollection
            {
                // Returns the first host connector with module type 65, or null if the device has
                // none.
                if (conn.ModuleType == 65 && conn.ConnectorRole == ConnectorRole.Host)
                {
                    return conn;
                }
            }
            return null;
        }

        /// <summary>
        /// Check if this is an SDO generated for EoE and other types. This function is to handle hacks
        /// where these SDOs cannot be added or edited
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal bool CheckGeneratedSDO(SDOITEM item)
        {
            // Only index 0xF800 is treated as generated.
            return item.uiIndex == 0xF800u;
        }

        /// <summary>
        /// list of editors
        /// </summary>
        private static Dictionary<Guid, EthercatSlaveConnectorEditor> editorRefs = new Dictionary<Guid, EthercatSlaveConnectorEditor>();

        /// <summary>
        /// Add the device to the list of available editors. perform an update if an update is pending
        /// </summary>
        /// <param name="deviceGuid"></param>
        /// <param name="editor"></param>
        internal static void AddEditor(Guid deviceGuid, EthercatSlaveConnectorEditor editor)
        {
            // Replaces any editor already registered for this device.
            editorRefs[deviceGuid] = editor;

            // Instance must already exist. An editor opened on a dirty device triggers the pending
            // update straight away.
            if (Instance.dirtyDevices.Contains(deviceGuid))
            {
                Instance.PerformPendingUpdate(deviceGuid);
            }
        }

        /// <summary>
        /// Remove the device from the list of available editors
        /// </summary>
        /// <param name="deviceGuid"></param>
        internal static void RemoveEditor(Guid deviceGuid)
        {
            editorRefs.Remove(deviceGuid);
        }
    }



}
