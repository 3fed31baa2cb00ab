using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public class CANConfigVersionManager
    {
        public static readonly Version LATEST_CONFIG_VERSION = new Version(3, 5, 1, 0);

        /// <summary>
        /// Holds a slave and its CANopen module sub-objects opened for modification by
        /// GetSlaveToModify; whoever receives it must hand every opened object back through
        /// SetObject.
        /// </summary>
        private class DeviceContainer {
            /// <summary>
            /// Stays null when the stub is not a CANopen slave, which ConvertConfigOfSlave reads as
            /// nothing to convert.
            /// </summary>
            public IMetaObject MetaDevice = null;
            public List<IMetaObject> lMetaModuleList = new List<IMetaObject>();
        }

        #region Profil
        /// <summary>
        /// Returns true only when the primary project's profile pins this dependency to the newest
        /// version, or to an exact version at least MinimalVersion. No primary project, no
        /// IObjectManager7, no profile or any other constraint type gives false.
        /// </summary>
        public static bool CheckVersionProfile(Version MinimalVersion) {
            Profile profile;
            string name;
            int projectHandle = 0;

            IObjectManager objectManager = SystemInstances.ObjectMgr;

            if (SystemInstances.Engine.Projects.PrimaryProject != null) projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            else return false;

            if (objectManager != null && objectManager is IObjectManager7 && (objectManager as IObjectManager7).GetProfile(projectHandle, out profile, out name)) {
                if (profile != null) {
                    VersionConstraint constraint = profile.GetVersionConstraint(new Guid("2A785A6D-F546-47d1-9107-6BCAA0F232CF")); //ID (Profile Dependency)
                    ExactVersionConstraint exactConstraint = constraint as ExactVersionConstraint;

                    if ( (constraint is NewestVersionConstraint) || ((exactConstraint != null) && ((Version)exactConstraint.Version >= MinimalVersion)))
                        return true;
                    else return false;
                }
            }

            return false;
        }
        #endregion
        
        #region Versionsermittlung
        /// <summary>
        /// Liest die Konfigurationsversion aus der Konfiguration aus
        /// </summary>
        public static Version GetConfigVersion(Guid deviceguid) {
            Version version = null;
            int projectHandle = 0;

            // Without a primary project the lookup still runs with handle 0. An empty GUID, or an
            // object that is not an IDeviceObject, gives null.
            if (SystemInstances.Engine.Projects.PrimaryProject != null) projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

            if (deviceguid != Guid.Empty) {
                // Unlike the GetObjectToModify calls further down, this read object is not handed
                // back with SetObject.
                IMetaObject deviceobject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, deviceguid);

                if (deviceobject != null && deviceobject.Object != null && deviceobject.Object is IDeviceObject) {
                   version = GetConfigVersion(deviceobject.Object as IDeviceObject);
                }
            }
            return version;
        }

        /// <summary>
        /// Resolves the manager GUID the same way as GetConfigVersion(Guid); an empty GUID or a
        /// non-device object yields null.
        /// </summary>
        public static Version GetRequiredConfigVersion(Guid managerguid) {
            Version version = null;
            int projectHandle = 0;

            if (SystemInstances.Engine.Projects.PrimaryProject != null) projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

            if (managerguid != Guid.Empty)
            {
                IMetaObject deviceobject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, managerguid);

                if (deviceobject != null && deviceobject.Object != null && deviceobject.Object is IDeviceObject)
                {
                    version = GetRequiredConfigVersion(deviceobject.Object as IDeviceObject);
                }
            }
            return version;
        }

        public static Version GetRequiredConfigVersion(IDeviceObject manager) {
            return ReadVersionParam(manager , CANConstants.CAN_REQUIREDCONFIG_VERSION); 
        }

        public static Version GetConfigVersion(IDeviceObject device) {
            return ReadVersionParam(device, CANConstants.CAN_CONFIG_VERSION);
        }

        private static Version ReadVersionParam(IDeviceObject device , long lParamId) {
            object intvalue;
            TypeClass typeclass;
            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
           
             if ((device != null) && (device.Connectors != null) && (converter != null)) {
                foreach (IConnector connector in device.Connectors) {
                    if ((connector.HostParameterSet != null)) {
                        if ((connector.ModuleType == CANConstants.CAN_TYPE) || (connector.ModuleType == CANConstants.REMOTE_DEVICE)) {
                            if (connector.HostParameterSet.Contains(lParamId)) {
                                //Parameter ermitteln
                               IParameter p = connector.HostParameterSet.GetParameter(lParamId);
                               // Versionsparameterwert aus dem Parameter holen
                                converter.GetInteger((p as IDataElement).Value, out intvalue, out typeclass);
                                // The IEC literal is first turned into an integer object and then
                                // narrowed to UInt32. A negative or too large value throws, and
                                // the connector is skipped.
                                uint newInt = 0;
                                try {
                                        newInt = Convert.ToUInt32(intvalue);
                            
                                    } catch { continue; 
                                    }
                                    // On little-endian hosts BitConverter puts the least
                                    // significant byte first, so bytes[3] becomes Major. Example:
                                    // 0x03050100 gives bytes 00 01 05 03 and Version(3, 5, 1, 0),
                                    // the inverse of the packing in SetVersion.
                                    byte[] bytes = BitConverter.GetBytes(newInt);
                                if (bytes.Length != 4) 
                                    break;
                                    
                                Version version = new Version(bytes[3], bytes[2],bytes[1],bytes[0]);
                                return version;
                            }
                            else { 
                                //wenn kein versionsparameter gefunden wurde, handelt es sich bei 3.4 Konfigurationen um eine 3.4 Konfiguration
                                //wenn kein SDO drin steht, ist es eine 3.5 Konfiguration
                                bool bSDOempty = false;
                                try {
                                    if ((connector.ModuleType == CANConstants.REMOTE_DEVICE) && (!connector.HostParameterSet.Contains(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS))) 
                                        if (connector.HostParameterSet.Contains(CANConstants.CAN_SDO_START_ADDRESS)) {
                                            IParameter10 parameter = connector.HostParameterSet.GetParameter(CANConstants.CAN_SDO_START_ADDRESS) as IParameter10;
                                            if (parameter != null) {
                                                string paramType = parameter.ParamType.ToLowerInvariant().Trim();

                                                // ParamType is lower-cased and trimmed first, so any
                                                // casing or surrounding blanks still match.
                                                if (paramType.StartsWith("localtypes:array")) 
                                                    bSDOempty = true;

                                            }
                                            else bSDOempty = true;

                                        }
                                        else bSDOempty = true;
                                } catch { }

                                if (bSDOempty)
                                    return new Version(3, 5, 1, 0);
                                else 
                                    return new Version(3, 5, 0, 0);
                            }
                        }
                    }
                    
                } 
                // Reached when no connector is a CAN or remote-device connector with a host
                // parameter set, or when every such value failed conversion.
                return new Version(3, 5, 0, 0);
                }
            return null;
        }

        /// <summary>
        /// prüft, ob ein bestimmter stackversion mit der konfigurationsversion kompatibel ist
        /// </summary>
        public static bool IsCompatible(Version ConfigVersion, Version StackVersion) { 
            if (((ConfigVersion >= new Version(3,5,1,0)) && (StackVersion < new Version(3,5,1,0))) ||
                ((ConfigVersion < new Version(3,5,1,0)) && (StackVersion >= new Version(3,5,1,0)))) {
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Checks the CAN master's configuration version against every referenced stack library of
        /// the IO application and returns false at the first incompatible one. It returns true when
        /// the configuration version is null, when no library is referenced, or when any exception
        /// occurs. StackVersion ends up holding the raw version of the last library examined, not
        /// the rewritten one.
        /// </summary>
        public static bool CheckVersion(Guid canMasterGuid , int nProjectHandle, Guid IoApplication , out Version ConfigVersion , out Version StackVersion) {
            string name;
            string version;
            string vendor;

            ConfigVersion = null;
            StackVersion = null;

            try {
                ILibraryLoader10 libraryLoader = null;

                ConfigVersion = GetConfigVersion(canMasterGuid);
                StackVersion = null;

                libraryLoader = (ILibraryLoader10)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);

                string[] libraries = libraryLoader.GetReferencedLibraries(nProjectHandle, IoApplication, "PELTELOR CANopenStack", "PELTELOR - Smart Software Solutions GmbH", true, true);

                foreach (string strLibName in libraries) {
                    libraryLoader.ParseDisplayName(strLibName, out name, out version, out vendor);
                    // new Version(string) throws on a malformed version string, and the outer
                    // catch then turns the result into true.
                    StackVersion = new Version(version);
                    Version realVersion = StackVersion;
                    // 3.5.0.18 inkompatibilität entschärfend umschreiben; ab hier 3.5.0.18 wird der master stack fortlaufend nummeriert. die browserdaemon stacks bekommen "3" vorangestellt
                    if (ConfigVersion != null && StackVersion != null) {
                        if (StackVersion.Major == 0) {
                            string StringVersion = StackVersion.Minor.ToString();
                            if (StringVersion.StartsWith("3")) {
                                StringVersion = StringVersion.Remove(0, 1);
                                if (!String.IsNullOrWhiteSpace(StringVersion))
                                    realVersion = new Version(3, int.Parse(StringVersion), StackVersion.Build, StackVersion.Revision);
                            }
                        }

                        if (!IsCompatible(ConfigVersion, realVersion))
                            return false;
                    }
                }
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Unlike ReadVersionParam, which infers a version when the parameter is absent, this scans
        /// every CAN and remote-device connector. It returns true only if one of them actually
        /// carries CAN_CONFIG_VERSION.
        /// </summary>
        public static bool CheckConfigVersionParam(IDeviceObject device) {
            if (device == null) return false;
            foreach (IConnector connector in device.Connectors) {
                if ((connector.HostParameterSet != null)) {
                    if ((connector.ModuleType == CANConstants.CAN_TYPE) || (connector.ModuleType == CANConstants.REMOTE_DEVICE)) {
                        if (connector.HostParameterSet.Contains(CANConstants.CAN_CONFIG_VERSION))
                            return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Downgrade/Upgrade
        /// <summary>
        /// Setzt die angegebene Version als required Konfigurationsversion in den Manager
        /// Diese Funktion nimmt ein Create / Open / Set auf dem Geraetezustand vor
        /// </summary>
        /// <returns>true , wenn die Version am Device gesetzt werden konnte, false wenn eine Exception entsteht, die Version nicht gesetzt wird oder kein Manager vorhanden ist</returns>
        public static bool SetRequiredVersion(Guid managerGuid, Version Version, int nProjectHandle)
        {
            IMetaObject managerToModify = null;
            bool bOk = false;
            try
            {
                // If GetObjectToModify returns null, the next line throws, the exception is
                // swallowed and the result is false. The finally block hands an opened object back
                // with true even when the overload returned false.
                managerToModify = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, managerGuid);
                IDeviceObject manager = managerToModify.Object as IDeviceObject;
                bOk = SetRequiredVersion(manager, Version);
            }
            catch
            { }
            finally
            {
                if (managerToModify != null && managerToModify.IsToModify)
                    SystemInstances.ObjectMgr.SetObject(managerToModify, true);
            }
            return bOk;
        }

        /// <summary>
        /// Setzt die angegebene Version als required Konfigurationsversion in den Manager
        /// Diese Funktion wird nur auf dem zustand angewendet, mit dem sie uebergeben wird.
        /// fuer persistentpersistenz => SetRequiredVersion(Version , GUID , iProjectHandle)
        /// </summary>
        /// <returns>true , wenn die Version am Device gesetzt werden konnte, false wenn eine Exception entsteht, die Version nicht gesetzt wird oder kein Manager vorhanden ist</returns>
        public static bool SetRequiredVersion(IDeviceObject managerToModify , Version Version) {
            // Writes only to the first CAN_TYPE connector; remote-device connectors are ignored.
            // Returns false when there is no such connector, when the parameter cannot be created,
            // or on any exception.
            bool ret = false;
            try {
                foreach (IConnector connector in managerToModify.Connectors) {
                    if (connector.ModuleType == CANConstants.CAN_TYPE) {
                        uint versionValue = (uint)Version.Revision;
                        versionValue += (uint)(Version.Build << 8);
                        versionValue += (uint)(Version.Minor << 16);
                        versionValue += (uint)(Version.Major << 24);
                      
                        IParameter versionParam = connector.HostParameterSet.GetParameter(CANConstants.CAN_REQUIREDCONFIG_VERSION);
                        if (versionParam == null) {
                            // A missing parameter is created as a read-write UDINT, which holds
                            // the packed 32-bit value.
                            versionParam = connector.HostParameterSet.AddParameter(CANConstants.CAN_REQUIREDCONFIG_VERSION, "RequiredConfigVersion", AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:UDINT");
                        }

                        if (versionParam == null)
                            break;

                        versionParam.Value = versionValue.ToString();
                        ret = true;
                        break;
                    }
                }
            }
            catch { }

            return ret;
        }

        /// <summary>
        /// Legt die Version im Device ab, das angegeben wird
        /// Diese Funktion nimmt ein Create / Open / Set auf dem Geraetezustand vor
        /// </summary>
        /// <returns>true , wenn die Version am Device gesetzt werden konnte, false wenn eine Exception entsteht, die Version nicht gesetzt wird oder kein Manager vorhanden ist</returns>
        public static bool SetVersion(Guid deviceGuid, Version Version, int nProjectHandle)
        {
            IMetaObject deviceToModify = null;
            bool bOk = false;
            try
            {
                // Same open-and-release pattern as SetRequiredVersion(Guid), with the opened
                // device always handed back with true.
                deviceToModify = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, deviceGuid);
                IDeviceObject device = deviceToModify.Object as IDeviceObject;
                bOk = SetVersion(device, Version);
            }
            catch
            { }
            finally
            {
                if (deviceToModify != null && deviceToModify.IsToModify)
                    SystemInstances.ObjectMgr.SetObject(deviceToModify, true);
            }
            return bOk;
        }

        /// <summary>
        /// Legt die Version im Device ab, das angegeben wird
        /// Diese Funktion wird nur auf dem zustand angewendet, mit dem sie uebergeben wird.
        /// fuer persistentpersistenz => SetVersion(Version , GUID , iProjectHandle)
        /// </summary>
        /// <returns>true , wenn die Version am Device gesetzt werden konnte, false wenn eine Exception entsteht, die Version nicht gesetzt wird oder kein Manager vorhanden ist</returns>
        public static bool SetVersion(IDeviceObject deviceToModify, Version Version) {
            // Uses the same byte packing as SetRequiredVersion, but writes CAN_CONFIG_VERSION on
            // the first connector that is either a manager or a remote device.
            bool ret = false;
            try {
                foreach (IConnector connector in deviceToModify.Connectors) {
                    if ((connector.ModuleType == CANConstants.CAN_TYPE) || (connector.ModuleType == CANConstants.REMOTE_DEVICE)) {
                        uint versionValue = (uint)Version.Revision;
                        versionValue += (uint)(Version.Build << 8);
                        versionValue += (uint)(Version.Minor << 16);
                        versionValue += (uint)(Version.Major << 24);


                        IParameter versionParam = connector.HostParameterSet.GetParameter(CANConstants.CAN_CONFIG_VERSION);
                        if (versionParam == null) {
                            versionParam = connector.HostParameterSet.AddParameter(CANConstants.CAN_CONFIG_VERSION, "ConfigVersion", AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:UDINT");
                        }

                        if (versionParam == null)
                            break;

                        // The download flag becomes true on a manager connector and false on a
                        // remote-device connector. A parameter that is not an IParameter4 keeps
                        // whatever flag it had.
                        bool download = (connector.ModuleType == CANConstants.CAN_TYPE); //nur dann auf download true, wenn es der Manager ist
                        if (versionParam is IParameter4) 
                            (versionParam as IParameter4).SetDownload(download);

                        versionParam.Value = versionValue.ToString();
                        ret = true;
                        break;
                    }
                }
            }
            catch { }

            return ret;
        }

        /// <summary>
        /// Holt alle Slaves die in der Konfiguration verändert werden sollen heraus
        /// und gibt diese als IMetaObjects zurück.
        /// </summary>
        private static DeviceContainer GetSlaveToModify(Guid slaveguid , out bool bDevdescMissing) {
            // Returns an empty container for a non-CANopen stub and null on any failure. Otherwise
            // it returns a container whose device and CANopen modules are all still opened for
            // modification, and the caller must release them.
            int nCurrentProject = 0;
            bool isCanopenDevice = false;
            
            IDeviceObject slave = null;
            IDeviceDescription slavedescription = null;

            DeviceContainer devContainer = new DeviceContainer();
            IDeviceRepository repo;
            repo = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);

            bDevdescMissing = false;

            IMetaObject metaDev = null;
            try {
                if (SystemInstances.Engine.Projects.PrimaryProject != null) nCurrentProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;

                IMetaObjectStub devStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nCurrentProject, slaveguid);

                isCanopenDevice = CANHelper.IsCANopenSlave(devStub);

                // MetaDevice stays null here, so ConvertConfigOfSlave converts nothing and reports
                // false.
                if (!isCanopenDevice) return devContainer;  //kein Slave => nichts kann sich geändert haben?

                metaDev = SystemInstances.ObjectMgr.GetObjectToModify(nCurrentProject, slaveguid);
                
                if (metaDev == null) return null;

                devContainer.MetaDevice = metaDev;

                if (metaDev.Object != null) {
                                        
                    slave = metaDev.Object as IDeviceObject;
                    slavedescription = repo.GetDevice(slave.DeviceIdentification);

                    // A missing device description sets bDevdescMissing and falls through to
                    // BreakOut, which releases the slave unchanged and returns null. A slave whose
                    // Object is null takes the same path.
                    if (slavedescription == null) { 
                        bDevdescMissing = true;
                    }
                    else {
                        // For a modular device each CANopen sub-object is opened too. If one
                        // cannot be opened or has no Object, everything opened so far is released
                        // unchanged at BreakOut.
                        if (CANHelper.IsModularCANDevice(slave)) {
                            //Module anhand der SubObjects herausholen
                            foreach (Guid gd in slave.MetaObject.SubObjectGuids) {
                                IMetaObjectStub ModuleStub;
                                ModuleStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nCurrentProject, gd);
                                bool isCanopenModule = false;
                                isCanopenModule = CANHelper.IsCANopenSlave(ModuleStub);
                                if (isCanopenModule) {
                                    IMetaObject metaModule = SystemInstances.ObjectMgr.GetObjectToModify(nCurrentProject, gd);
                                    // A null module is never added to the list, so the release
                                    // loops only see objects that were actually opened.
                                    if (metaModule == null) goto BreakOut;
                                    devContainer.lMetaModuleList.Add(metaModule);
                                    if (metaModule.Object == null) goto BreakOut;
                                }
                            }
                        }
                        return devContainer;
                    }
                }

            // Releasing with false discards the modifications; the method then returns null.
            BreakOut:
                if (metaDev != null && metaDev.IsToModify)
                    SystemInstances.ObjectMgr.SetObject(metaDev, false);

                foreach (IMetaObject metaMod in devContainer.lMetaModuleList) {
                    if (metaMod.IsToModify) 
                        SystemInstances.ObjectMgr.SetObject(metaMod, false);
                }
            }
            catch {
                // Does the same release as BreakOut, but for exceptions thrown by the object
                // manager, the repository or the CANopen checks.
                if (metaDev != null && metaDev.IsToModify)
                    SystemInstances.ObjectMgr.SetObject(metaDev, false);
                foreach (IMetaObject metaMod in devContainer.lMetaModuleList) {
                    if (metaMod != null && metaMod.IsToModify)
                        SystemInstances.ObjectMgr.SetObject(metaMod, false);
                }
                return null;
            }

            return null;
        } 

        /// <summary>
        /// Die Konfiguration wird zwischen Version 003.005.000.000 und 003.005.001.000 konvertiert
        /// </summary>
        public static bool ConvertConfigOfSlave(Guid slaveguid, Version CurrentVersion , Version DestinationVersion, bool bForce) { 
            bool bOk = false;
            bool devdescMissing;

            DeviceContainer devContainer = null;

            try {
                devContainer = GetSlaveToModify(slaveguid , out devdescMissing); 

                if (devContainer != null && devContainer.MetaDevice != null) 
                    bOk = ConvertConfigOfSlave(devContainer.MetaDevice, devContainer.lMetaModuleList , CurrentVersion, DestinationVersion, bForce);

            }
            finally {
                // Each opened object is handed back with the conversion result, so changes are
                // kept only when bOk is true. This also holds when an exception escapes the
                // conversion.
                if (devContainer != null) { 
                    if (devContainer.MetaDevice != null && devContainer.MetaDevice.IsToModify)
                        SystemInstances.ObjectMgr.SetObject(devContainer.MetaDevice, bOk);

                    if (devContainer.lMetaModuleList != null) {
                        foreach (IMetaObject metaModule in devContainer.lMetaModuleList) {
                            if ((metaModule != null) && (metaModule.IsToModify)) {
                                SystemInstances.ObjectMgr.SetObject(metaModule, bOk);
                            }
                        }
                    }
                }
            }

            return bOk;
        }
        public static bool ConvertConfigOfSlave(IMetaObject deviceToModify, List<IMetaObject> lModuleToModify, Version CurrentVersion, Version DestinationVersion, bool bForce) { 
            IDeviceObject device = deviceToModify.Object as IDeviceObject;
            List<IDeviceObject> lModulesToModify = new List<IDeviceObject>(); 
            bool bOk = true;

            if (lModuleToModify != null) { 
                foreach (IMetaObject metaModule in lModuleToModify) {
                    lModulesToModify.Add(metaModule.Object as IDeviceObject);
                }
            }

            // Equal versions return true before any change, so no version stamp is written either.
            if (CurrentVersion == DestinationVersion)
                return true;

            if (CurrentVersion < DestinationVersion) { 
                if (CurrentVersion <= new Version(3, 5, 1, 0)) 
                    bOk = UpgradeTo03050100(device, lModulesToModify , bForce);
            }
            else if (CurrentVersion > DestinationVersion) { 
                if (CurrentVersion == new Version(3, 5, 1, 0))
                    bOk = DowngradeTo03050000(device, lModulesToModify, bForce);
            }

            // The version is stamped only on the slave device, not on its modules, and
            // SetVersion's own result is ignored.
            if (bOk)
                SetVersion(device, DestinationVersion);

            return bOk;
        }

        /// <summary>
        /// Setzt die Konfiguration von dem übergebenen Slave auf den neuesten Stand
        /// Die Funktion wird aufgerufen, wenn der Master bereits konvertiert wurde, der Slave aber noch konvertiert werden muss
        /// </summary>
        public static void UpdateSlaveConfig(IDeviceObject deviceToModify) { 
            try {
                IDeviceObject manager = CANHelper.GetCanOpenManagerDevice(deviceToModify);
                if (manager == null) return;

                Version configversion = GetConfigVersion(manager);
                if (configversion > new Version(3, 5, 0, 0)) { 
                    UpdateDeviceConvert03050100(deviceToModify);
                }
            }
            catch { }
        }

        /// <summary>
        /// Konvertiert 3.5.0.0 -> 3.5.1.0 (mit Code umgesetzt)
        /// - Konvertierung von PDO
        /// - Optimierung der Konfiguration (SDOs ohne Parameter etc.)
        /// - Nicht mehr download
        ///   - Nodeguardtime wurde gesetzt und LifetimeFactor = 0
        ///   - Heartbeattime auf 0 gesetzt
        ///   Die Parameter werden als Nicht-Downloadable markiert.
        /// </summary>
        private static bool UpgradeTo03050100(IDeviceObject deviceToModify , List<IDeviceObject> lModulesToModify , bool bForce) {
            bool bOk = false;

            try {
                IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                
                // Without a remote-device connector this stays null, and the later parameter
                // lookup throws. The catch then returns false, after the PDO and SDO conversions
                // have already changed the in-memory device.
                IConnector remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(deviceToModify);

                Version configversion = GetConfigVersion(deviceToModify);
                if ((configversion == new Version(3, 5, 1, 0)) && (!bForce))
                    return false;

                PDOHelper.ConvertTo03050100(deviceToModify, lModulesToModify);
                SDOHelper.ConvertTo03050100(deviceToModify, new Version(3, 5, 0, 0));

                CANHelper.OptimizeConfig(deviceToModify);

                object intvalue;
                TypeClass typeclass;

                //NodeGuard
                IParameter4 parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING) as IParameter4;
                // In CANopen a guard time or lifetime factor of 0 disables life guarding, so the
                // parameter is left out of the download. If either subelement is missing, the flag
                // stays unchanged.
                if ((parameter != null) 
                    && ((parameter as IDataElement).SubElements.Contains(CANConstants.CAN_NODEGUARDING_GUARDTIME) 
                    && ((parameter as IDataElement).SubElements.Contains(CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR)))) 
                {
                    converter.GetInteger((parameter as IDataElement).SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value ,out intvalue , out typeclass);
                    uint GuardTime = Convert.ToUInt32(intvalue);
                    converter.GetInteger((parameter as IDataElement).SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value, out intvalue, out typeclass);
                    ushort LifeTimeFactor = Convert.ToUInt16(intvalue);
                    if ((GuardTime == 0) || (LifeTimeFactor==0))
                        parameter.SetDownload(false);
                }
                // A heartbeat producer time of 0 means no heartbeat is produced, so the parameter
                // is not downloaded. A value above 65535 makes Convert.ToUInt16 throw, and the
                // result becomes false.
                parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME) as IParameter4;
                if (parameter != null) {
                    converter.GetInteger(parameter.Value, out intvalue, out typeclass);
                    uint heartbeattime = Convert.ToUInt16(intvalue);
                    if (heartbeattime == 0)
                    parameter.SetDownload(false);
                }
                
                bOk = true;
            }
            catch {
            }

            return bOk;
        }

        private static bool DowngradeTo03050000(IDeviceObject deviceToModify, List<IDeviceObject> lModulesToModify , bool bForce) {
            bool bOk = false;
            try {
                IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

                Version configversion = GetConfigVersion(deviceToModify);
                if ((configversion == new Version(3, 5, 0, 0)) && (!bForce))
                    return false;

                PDOHelper.ConvertTo03050000(deviceToModify, lModulesToModify);
                SDOHelper.ConvertTo03050000(deviceToModify, new Version(3, 5, 1, 0));

                IConnector remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(deviceToModify);

                //NodeGuard
                IParameter4 parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING) as IParameter4;
                if (parameter != null) {
                        parameter.SetDownload(true);
                }
                parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME) as IParameter4;
                if (parameter != null) {
                    parameter.SetDownload(true);
                }
               
                bOk = true;
            }
            catch {
            }

            return bOk;
        }

        /// <summary>
        /// Applies the upgrade's SDO conversion, optimization and download-flag rules without the
        /// PDO step and without the version check, ignoring every exception.
        /// </summary>
        private static void UpdateDeviceConvert03050100(IDeviceObject deviceToModify) { 
            try {
                IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

                IConnector remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(deviceToModify);
                
                SDOHelper.ConvertTo03050100(deviceToModify, new Version(3, 5, 0, 0));

                CANHelper.OptimizeConfig(deviceToModify);

                object intvalue;
                TypeClass typeclass;

                //NodeGuard
                IParameter4 parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING) as IParameter4;
                if ((parameter != null) && ((parameter as IDataElement).SubElements.Contains(CANConstants.CAN_NODEGUARDING_GUARDTIME) && ((parameter as IDataElement).SubElements.Contains(CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR)))) {
                    converter.GetInteger((parameter as IDataElement).SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value, out intvalue, out typeclass);
                    uint GuardTime = Convert.ToUInt32(intvalue);
                    converter.GetInteger((parameter as IDataElement).SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value, out intvalue, out typeclass);
                    ushort LifeTimeFactor = Convert.ToUInt16(intvalue);
                    if ((GuardTime == 0) || (LifeTimeFactor == 0))
                        parameter.SetDownload(false);
                }
                //Heartbeat
                parameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME) as IParameter4;
                // Follows the same zero rule as in UpgradeTo03050100: a heartbeat time of 0 is not
                // downloaded.
                if (parameter != null) {
                    converter.GetInteger(parameter.Value, out intvalue, out typeclass);
                    uint heartbeattime = Convert.ToUInt16(intvalue);
                    if (heartbeattime == 0)
                        parameter.SetDownload(false);
                }

            }
            catch {
            }
        }
        #endregion

    }
}
