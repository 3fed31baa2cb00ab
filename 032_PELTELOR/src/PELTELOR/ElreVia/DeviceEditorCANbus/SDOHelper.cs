/*
 * Builds, loads, stores and erases the CANopen SDO entries that a remote CAN device receives,
 * keeping them in its connector's host parameter set. Each public entry point reads the
 * configuration version and routes to one of two layouts. In the 3.5.0 layout each SDO is its own
 * parameter at CAN_SDO_START_ADDRESS plus its position, with a separate count parameter. In the
 * 3.5.1 layout all SDOs are elements of one array parameter at that address. GenerateAndSaveSDOs
 * derives implicit entries from device settings and puts them before the user entries. _lSdoList
 * is the shared state: loaders replace it, savers write it, and the static ConvertTo methods chain
 * load, erase and save.
 */
using PELTELOR.ElreVia.Core.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.FdtIntegration;
using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Helper class for SDO handling
    /// </summary>
    public class SDOHelper
    {
        /// <summary>
        /// List of SDOs
        /// </summary>
        public List<SDO> SDOList
        {
            get { return _lSdoList; }
            set { _lSdoList = value; }
        }
        /// <summary>
        /// Working list of SDOs. The loaders assign a new list instance instead of filling this
        /// one, so a reference taken from SDOList before a load does not see the entries loaded
        /// afterwards.
        /// </summary>
        private List<SDO> _lSdoList = new List<SDO>();

        /// <summary>
        /// Set by Init, which every constructor calls. Every connector lookup in this class starts
        /// from this device, so the methods read and write the parameters of the device given most
        /// recently.
        /// </summary>
        private IDeviceObject _device;
        /// <summary>
        /// May be null when the caller passes none. CreateGeneralParams then creates one from the
        /// device's meta object during sync handling and keeps it here, and the PDOHelper instances
        /// in CreateMappingParams receive whatever value is current.
        /// </summary>
        private EDSFileHelper _helper;
        /// <summary>
        /// Written by CreateMappingParams and read by BuildPDOMapping, so mapping entries must be
        /// built after this flag is decided for the current device. When true, every writable PDO
        /// gets an explicit disable entry before it is reconfigured.
        /// </summary>
        private bool _bExplicitDeactivatePDOs;
        /// <summary>
        /// Starts true and is changed only by UpdateDownloadSDOVariable. The savers pass it to
        /// SetDownload on each SDO parameter they write, so it decides whether the saved entries
        /// are marked for download.
        /// </summary>
        private bool _bDownloadSDOs = true;

        /// <summary>
        /// Basic constructor. The SDO list is loaded from the device.
        /// </summary>
        /// <param name="device">Device on which the SDO handling is based.</param>
        /// <param name="edsHelper">EDS file helper to be passed in</param>
        public SDOHelper(IDeviceObject device, EDSFileHelper edsHelper)
        {
            // Loads the list at once, without implicit entries and without the consistency scan.
            // Afterwards the list holds only user, send-before and create-all entries.
            _helper = edsHelper;
            Init(device, true, false);
        }

        /// <summary>
        /// Constructor, that initializes the SDO Helper to work with a device instance.
        /// </summary>
        /// <param name="device">Device on which the SDO handling is based.</param>
        /// <param name="bLoadSDOConfig">If true, the SDO list is loaded from the underlying device</param>
        /// <param name="edsHelper">EDS file helper to be passed in</param>
        public SDOHelper(IDeviceObject device, bool bLoadSDOConfig, EDSFileHelper edsHelper)
        {
            _helper = edsHelper;
            // With bLoadSDOConfig false the list stays empty until a load or generate call fills
            // it. Consistency checking and implicit entries are both off here.
            Init(device, bLoadSDOConfig, false);
        }

        /// <summary>
        /// Constructor, that initializes the SDO Helper to work with a device instance.
        /// </summary>
        /// <param name="device">Device on which the SDO handling is based.</param>
        /// <param name="bLoadSDOConfig">If true, the SDO list is loaded from the underlying device</param>
        /// <param name="bIncludeImplicitSDOs">Creates full SDO list including implicit SDOs generated at the transition of the device to OPERATIONAL.</param>
        /// <param name="edsHelper">EDS file helper to be passed in</param>
        public SDOHelper(IDeviceObject device, bool bLoadSDOConfig, bool bIncludeImplicitSDOs, EDSFileHelper edsHelper)
        {
            _helper = edsHelper;
            Init(device, bLoadSDOConfig, bIncludeImplicitSDOs);
        }

        /// <summary>
        /// Constructor, that initializes the SDO Helper to work with a device instance.
        /// </summary>
        /// <param name="device">Device on which the SDO handling is based.</param>
        /// <param name="bLoadSDOConfig">If true, the SDO list is loaded from the underlying device</param>
        /// <param name="bIncludeImplicitSDOs">Creates full SDO list including implicit SDOs generated at the transition of the device to OPERATIONAL</param>
        /// <param name="bCheckConsistence">If true all parameters starting with the SDO configuration start address are searched.</param>
        /// <param name="edsHelper">EDS file helper to be passed in</param>
        public SDOHelper(IDeviceObject device, bool bLoadSDOConfig, bool bIncludeImplicitSDOs, bool bCheckConsistence, EDSFileHelper edsHelper)
        {
            _helper = edsHelper;
            // bCheckConsistence only affects the 3.5.0 loader. That loader then also counts the
            // consecutive SDO parameters present and uses this count when it is larger than the
            // stored one.
            Init(device, bLoadSDOConfig, bIncludeImplicitSDOs, bCheckConsistence);
        }
		
		#region Data element communication layer version handling

        /// <summary>
        /// Inits the SDOHelper for a device.
        /// </summary>
        /// <param name="device">Device the SDOHelper should be used for.</param>
        /// <param name="bLoadSDOConfig">If true, the SDO list is loaded from the underlying device</param>
        /// <param name="bIncludeImplicitSDOs">Creates full SDO list including implicit SDOs generated at the transition of the device to OPERATIONAL</param>
        public void Init(IDeviceObject device, bool bLoadSDOConfig, bool bIncludeImplicitSDOs)
        {
            Init(device, bLoadSDOConfig, bIncludeImplicitSDOs, false);
        }

        /// <summary>
        /// Inits the SDOHelper for a device.
        /// </summary>
        /// <param name="device">Device the SDOHelper should be used for.</param>
        /// <param name="bLoadSDOConfig">If true, the SDO list is loaded from the underlying device</param>
        /// <param name="bIncludeImplicitSDOs">Creates full SDO list including implicit SDOs generated at the transition of the device to OPERATIONAL</param>
        /// <param name="bCheckConsistence">If true all parameters starting with the SDO configuration start address are searched.</param>
        public void Init(IDeviceObject device, bool bLoadSDOConfig, bool bIncludeImplicitSDOs, bool bCheckConsistence)
        {
            // Init only stores the device. _helper and the download flag keep their earlier
            // values, so re-initialising with another device keeps the EDS helper of the previous
            // one.
            _device = device;

            // Without a load, _lSdoList keeps its previous content, which is empty for a newly
            // built helper.
            if (bLoadSDOConfig)
            {
                LoadSDOFromConfig(bIncludeImplicitSDOs, bCheckConsistence);
            }
        }

        /// <summary>
        /// Disposes the sdo helper.
        /// </summary>
        public void Dispose()
        {            
            // Only the list is cleared. The device and helper references remain, so later calls on
            // this instance still reach the same device.
            _lSdoList.Clear();
        }

        /// <summary>
        /// Erases the SD os.
        /// </summary>
        /// <param name="bOnlyUserSDOs">if set to <c>true</c> [erase only user SD os].</param>
        /// <param name="ConfigVersion">The config version.</param>
        public void EraseSDOs(bool bOnlyUserSDOs, Version ConfigVersion)
        {
            // A device without a remote connector has no SDO parameters to work on, so the method
            // returns and nothing is erased.
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            if (con == null)
                return;

            // A null version means the one stored for the device. The ConvertTo methods pass the
            // previous version instead, so the data is erased in the layout it was actually
            // written in.
            if (ConfigVersion == null)
                ConfigVersion = CANConfigVersionManager.GetConfigVersion(_device);
            if (ConfigVersion < new Version(3, 5, 1, 0))
                EraseSDOs03050000(bOnlyUserSDOs);
            else
                EraseSDOs03050100(bOnlyUserSDOs);
        }

        /// <summary>
        /// Loads the SDO from config.
        /// </summary>
        /// <param name="bIncludeImplicitSDOs">if set to <c>true</c> [include implicit SD os].</param>
        /// <param name="bCheckConsistency">if set to <c>true</c> [b check consistency].</param>
        public void LoadSDOFromConfig(bool bIncludeImplicitSDOs, bool bCheckConsistency)
        {
            LoadSDOFromConfig(bIncludeImplicitSDOs, bCheckConsistency, null);
        }

        /// <summary>
        /// Private overload that lets the migration code force the layout to read from. The public
        /// overload passes null, which falls back to the stored configuration version.
        /// </summary>
        private void LoadSDOFromConfig(bool bIncludeImplicitSDOs, bool bCheckConsistency, Version ConfigVersion)
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            if (con == null)
                return;

            if (ConfigVersion == null)
                ConfigVersion = CANConfigVersionManager.GetConfigVersion(_device);
            if (ConfigVersion < new Version(3, 5, 1, 0))
                LoadSDOFromConfig03050000(bIncludeImplicitSDOs, bCheckConsistency);
            else
                LoadSDOFromConfig03050100(bIncludeImplicitSDOs, bCheckConsistency);
        }

        private void BuildPDOMapping(PDO pdo, ref List<SDO> lSDOList)
        {
            // One hex-mode converter formats every value written by this method, so all generated
            // PDO entries share the same display format.
            IConverterToIEC conv = Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, PELTELOR.ElreVia.Core.LanguageModel.DisplayMode.HEX_FLOAT);
            SDO tmpSDO = new SDO();

            // Read-only PDOs are left as configured, and no entry at all is produced for them.
            if (!pdo.bReadOnly)
            {
                // implicit disable pdo if neccessary
                bool bDisablePdo = true;
                if (_bExplicitDeactivatePDOs)
                    bDisablePdo = true;
                else if(!string.IsNullOrEmpty(pdo.stEDSCOBIDDefault))
                {
                    uint uiDefaultCobID = CobIDHelper.CalcCobID(pdo.stEDSCOBIDDefault);
                    if ((uiDefaultCobID & 0x80000000) != 0)
                        bDisablePdo = false;
                }

                if (bDisablePdo)
                {
                    tmpSDO = new SDO();
                    tmpSDO.eAccessRights = AccessType.Read;
                    tmpSDO.uiIndex = pdo.uiPDOIndex;        // 0x14xx / 0x18xx -> CobID
                    tmpSDO.usSubIndex = 1;
                    tmpSDO.uiBitSize = 32;
                    tmpSDO.sName = "Disable PDO";
                    // Bit 31 is forced on the configured COB-ID, so the PDO is switched off while
                    // its parameters change. Example: a COB-ID of 0x181 is written as 0x80000181.
                    tmpSDO.sValue = conv.GetInteger(pdo.pdodata.uiCobID | 0x80000000, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                    tmpSDO.uiLine = 0;
                    tmpSDO.eSDOType = SDOType.ImplicitSDO;
                    lSDOList.Add(tmpSDO);
                }


                // The remaining steps run only for a PDO whose configured COB-ID has bit 31 clear.
                // A PDO configured as disabled gets at most the disable entry above.
                if ((pdo.pdodata.uiCobID & 0x80000000) == 0)
                {
                    // Trasmission Type
                    tmpSDO = new SDO();
                    tmpSDO.eAccessRights = AccessType.Read;
                    // Sub-index 2 of the communication object holds the 8-bit transmission type,
                    // taken directly from the PDO data.
                    tmpSDO.uiIndex = pdo.uiPDOIndex;        // 0x14xx / 0x18xx -> Trasmission Type
                    tmpSDO.usSubIndex = 2;
                    tmpSDO.uiBitSize = 8;
                    tmpSDO.sName = "Set transmission type";
                    tmpSDO.sValue = conv.GetInteger(pdo.pdodata.usTransmissionType, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.USINT);
                    tmpSDO.uiLine = 0;
                    tmpSDO.eSDOType = SDOType.ImplicitSDO;
                    lSDOList.Add(tmpSDO);

                    // InhibitTime
                    if (pdo.pdodata.bPDOInhibitTimeAvailable)
                    {
                        tmpSDO = new SDO();
                        tmpSDO.eAccessRights = AccessType.Read;
                        tmpSDO.uiIndex = pdo.uiPDOIndex;        // 0x14xx / 0x18xx -> InhibitTime
                        tmpSDO.usSubIndex = 3;
                        tmpSDO.uiBitSize = 16;
                        tmpSDO.sName = "Set inhibit time";
                        tmpSDO.sValue = conv.GetInteger(pdo.pdodata.uiInhibitTime, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UINT);
                        tmpSDO.uiLine = 0;
                        tmpSDO.eSDOType = SDOType.ImplicitSDO;
                        lSDOList.Add(tmpSDO);
                    }

                    // EventTimer
                    if (pdo.pdodata.bPDOEventTimerAvailable)
                    {
                        tmpSDO = new SDO();
                        tmpSDO.eAccessRights = AccessType.Read;
                        tmpSDO.uiIndex = pdo.uiPDOIndex;        // 0x14xx / 0x18xx -> EventTimer
                        tmpSDO.usSubIndex = 5;
                        tmpSDO.uiBitSize = 16;
                        tmpSDO.sName = "Set event time";
                        tmpSDO.sValue = conv.GetInteger(pdo.pdodata.uiEventTimer, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UINT);
                        tmpSDO.uiLine = 0;
                        tmpSDO.eSDOType = SDOType.ImplicitSDO;
                        lSDOList.Add(tmpSDO);
                    }

                    // The mapping object lies 0x200 above the communication object and is
                    // rewritten in three steps: sub-index 0 is set to zero, each entry is written,
                    // and then sub-index 0 is set to the entry count. Example: PDO index 0x1800
                    // gives mapping index 0x1A00. A read-only mapping skips all three steps.
                    if (!pdo.bMappingReadOnly)
                    {
                        // Clear Mapping
                        tmpSDO = new SDO();
                        tmpSDO.eAccessRights = AccessType.Read;
                        tmpSDO.uiIndex = (uint)(pdo.uiPDOIndex + 0x200);     // 0x16xx / 0x1Axx -> Mapping
                        tmpSDO.usSubIndex = 0;
                        tmpSDO.uiBitSize = 8;
                        tmpSDO.sName = "Clear pdo mapping";
                        tmpSDO.sValue = "16#0";
                        tmpSDO.uiLine = 0;
                        tmpSDO.eSDOType = SDOType.ImplicitSDO;
                        lSDOList.Add(tmpSDO);

                        // Runs over uiNumberOfPdoMapping entries of pdomapping. If that array is
                        // shorter, the indexing throws, CreateMappingParams catches it for this
                        // PDO, and the entries added so far remain in the list.
                        for (int i = 0; i < pdo.uiNumberOfPdoMapping; i++)
                        {
                            PDOMapping mapping = pdo.pdomapping[i];

                            // Set Mapping
                            tmpSDO = new SDO();
                            tmpSDO.eAccessRights = AccessType.Read;
                            tmpSDO.uiIndex = (uint)(pdo.uiPDOIndex + 0x200);     // 0x16xx / 0x1Axx -> Mapping
                            // Mapping entries start at sub-index 1 because sub-index 0 holds the
                            // count, so entry i goes to sub-index i + 1.
                            tmpSDO.usSubIndex = (UInt16)(i + 1);
                            tmpSDO.uiBitSize = 32;
                            tmpSDO.uiLine = 0;
                            tmpSDO.sName = "Set Mapping";

                            // Packs the mapped object index into bits 16-31, the sub-index into
                            // bits 8-15 and the bit length into bits 0-7, each masked to its field
                            // width. Example: index 0x6000, sub-index 1 and length 8 give
                            // 0x60000108.
                            ulong ui64Entry = (0xFFFF & mapping.uiIndex) << 16;
                            ui64Entry |= ((ulong)(0xFF & mapping.usSubIndex)) << 8;
                            ui64Entry |= (0xFF & mapping.uiLength);

                            tmpSDO.sValue = conv.GetInteger(ui64Entry, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                            tmpSDO.eSDOType = SDOType.ImplicitSDO;
                            lSDOList.Add(tmpSDO);
                        }

                        // Set number of mapping parameters
                        tmpSDO = new SDO();
                        tmpSDO.eAccessRights = AccessType.Read;
                        tmpSDO.uiIndex = (uint)(pdo.uiPDOIndex + 0x200);     // 0x16xx / 0x1Axx -> Number of Mapping Parameters
                        tmpSDO.usSubIndex = 0;
                        tmpSDO.uiBitSize = 8;
                        tmpSDO.sName = "Set number of pdos";
                        // This count write comes after all entries, so the device sees the new
                        // mapping count only once every entry is in place.
                        tmpSDO.sValue = conv.GetInteger(pdo.uiNumberOfPdoMapping, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.USINT);
                        tmpSDO.uiLine = 0;
                        tmpSDO.eSDOType = SDOType.ImplicitSDO;
                        lSDOList.Add(tmpSDO);
                    }


                    // Enable PDO
                    tmpSDO = new SDO();
                    tmpSDO.eAccessRights = AccessType.Read;
                    tmpSDO.uiIndex = pdo.uiPDOIndex;        // 0x14xx / 0x18xx -> CobID
                    tmpSDO.usSubIndex = 1;
                    tmpSDO.uiBitSize = 32;
                    tmpSDO.sName = "Set and enable COB-ID";
                    // Clearing bit 31 makes this the enabling write that follows the disable
                    // entry. Example: the configured COB-ID 0x181 is written unchanged as 0x181.
                    tmpSDO.sValue = conv.GetInteger(pdo.pdodata.uiCobID & ~0x80000000, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                    tmpSDO.uiLine = 0;
                    tmpSDO.eSDOType = SDOType.ImplicitSDO;
                    lSDOList.Add(tmpSDO);
                }
            }
        }

        /// <summary>
        /// Appends implicit SDOs for the device-wide communication objects in a fixed order: sync,
        /// time stamp, node guarding, emergency, heartbeat consumers, heartbeat producer and extra
        /// SDO server channels. Each group runs only when the device's supported-function flags and
        /// the related host parameter allow it. Most groups swallow their own exceptions, so a bad
        /// value drops only that group. The sync group can also write computed values back into the
        /// device parameters when the meta object is marked for modification.
        /// </summary>
        private void CreateGeneralParams(ref List<SDO> lSDOList)
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            ObjectDictionary odDictionary = null;

            // The object dictionary is built before the connector check and only from an EDS
            // helper that already exists. It is used later to detect sync support through object
            // 0x1005 and to read the EDS sync COB-ID.
            if (_helper != null)
                odDictionary = _helper.CreateObjectDirectory();

            if (con == null)
                return;

            // convIn parses the IEC literal texts stored in the parameters into numbers, and
            // convOut formats the computed numbers back into hex text for the SDO values.
            IConverterFromIEC convIn = Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            IConverterToIEC convOut = Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, PELTELOR.ElreVia.Core.LanguageModel.DisplayMode.HEX_FLOAT);

            PELTELOR.ElreVia.Core.LanguageModel.TypeClass resultTypeClass;
            object objValue;
            string value;
            bool bNodeGuard = false;
            bool bEmergency = false;
            bool bSync = false;
            bool bSyncByName = false;
            bool bHeartbeatProducing = false;
            bool bHeartbeatConsuming = false;
            bool bTimeProducing = false;
            int iConfigLength = 0;

            // FunctionalitySupported
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS))
            {
                // Each supported-function sub-element counts as true only when its text equals
                // "TRUE", ignoring case. A missing, empty or other value leaves the flag false,
                // and the group that depends on it is then skipped.
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS);

                if (param != null)
                {
                    value = param.SubElements[CANConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED].Value;
                    if (value != null && value != "" && value.ToUpperInvariant() == bool.TrueString.ToUpperInvariant())
                        bNodeGuard = true;
                    value = param.SubElements[CANConstants.CAN_SUPPORTED_EMCY_SUPPORTED].Value;
                    if (value != null && value != "" && value.ToUpperInvariant() == bool.TrueString.ToUpperInvariant())
                        bEmergency = true;
                    value = param.SubElements[CANConstants.CAN_SUPPORTED_SYNC_SUPPORTED].Value;
                    if (value != null && value != "" && value.ToUpperInvariant() == bool.TrueString.ToUpperInvariant())
                        bSync = true;
                    value = param.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED].Value;
                    if (value != null && value != "" && value.ToUpperInvariant() == bool.TrueString.ToUpperInvariant())
                        bHeartbeatProducing = true;
                    value = param.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED].Value;
                    if (value != null && value != "" && value.ToUpperInvariant() == bool.TrueString.ToUpperInvariant())
                        bHeartbeatConsuming = true;
                    value = param.SubElements[CANConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED].Value;
                    if (value != null && value != "" && value.ToUpperInvariant() == bool.TrueString.ToUpperInvariant())
                        bTimeProducing = true;
                }
            }
            // The SDO channel config length is read only when both the length and the config
            // parameter exist. Otherwise iConfigLength stays 0, and the channel section at the end
            // of this method is skipped.
            if (con.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH) && 
                con.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH);
                if (param != null)
                {
                    convIn.GetInteger(param.Value, out objValue, out resultTypeClass);
                    iConfigLength = Convert.ToInt32(objValue);
                }
            }
     
            // When the device does not declare sync support, the presence of object 0x1005
            // sub-index 0 in the EDS dictionary counts as support. Lookup errors are ignored and
            // leave that flag false. Only declared support also enables the cycle period entry
            // further down.
            if (!bSync && odDictionary != null)
            {
                try
                {
                    bSyncByName = odDictionary.GetObject(0x1005, 0) != null;
                }
                catch
                {
                }
            }
            // Sync SDOs
            if (bSync || bSyncByName)
            {
                bool bSyncConsuming;
                uint uiSyncCobId;
                uint uiSyncCycleTime;
                bool bSkipCommCyclePeriod;
                uint uiSyncWindowLength;

                // The sync settings come from the CANopen manager device found for _device.
                // Nothing is produced for sync unless that manager reports bSyncConsuming.
                IDeviceObject canOpenDevice = CANHelper.GetCanOpenManagerDevice(_device);
                CANHelper.GetCANManagerSyncParameters(canOpenDevice, out bSyncConsuming, out uiSyncCobId, out uiSyncCycleTime, out bSkipCommCyclePeriod, out uiSyncWindowLength);
                if (bSyncConsuming)
                {
                    try
                    {
                        uint uiCommEditDataSyncCobId = 0;
                        uint uiEdsDataSyncCobId = 0;

                        // If no helper was passed in, one is created here and kept in _helper, so
                        // later calls on this instance reuse it.
                        if (_helper == null)
                            _helper = new EDSFileHelper(_device.MetaObject);

                        if (_helper != null && _helper.EDSFile != null)
                        {
                            // retrieve eds file data sync cob id
                            if (odDictionary == null)
                                odDictionary = _helper.CreateObjectDirectory();
                            // Only bit 31 of the EDS default for object 0x1005 is used below. A
                            // missing object leaves uiEdsDataSyncCobId at 0.
                            SDO sdo = odDictionary != null ? odDictionary.GetObject(0x1005, 0) : null;
                            if (sdo != null)
                                uiEdsDataSyncCobId = CobIDHelper.CalcCobID(sdo.sValue);
                        }

                        // If the device has its own sync parameter, the COB-ID is read from there.
                        // A parse failure is ignored and leaves the value at 0.
                        if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SYNC))
                        {
                            IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SYNC);
                            if (param != null)
                            {
                                try
                                {
                                    // get communication edit data sync cob id
                                    convIn.GetInteger(param.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value, out objValue, out resultTypeClass);
                                    uiCommEditDataSyncCobId = Convert.ToUInt32(objValue);
                                }
                                catch
                                {
                                }
                            }
                            // When the device may be modified, the COB-ID is rebuilt from three
                            // parts: the stored bit 30, bit 31 of the EDS default and the
                            // manager's COB-ID. The result and the cycle time are then written
                            // back into the device's sync parameter. Example: stored 0x40000080,
                            // EDS default 0x80 and manager 0x80 give 0x40000080.
                            if (_device.MetaObject.IsToModify)
                            {
                                // keep only the producer bit of the configured COB-ID
                                uiCommEditDataSyncCobId &= 0x40000000;

                                // make sure if eds file-sync cobid is disabled, then update it with communication editor
                                uiCommEditDataSyncCobId |= uiEdsDataSyncCobId & 0x80000000;

                                uiCommEditDataSyncCobId |= uiSyncCobId;

                                param.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value = convOut.GetInteger(uiCommEditDataSyncCobId, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                                param.SubElements[CANConstants.CAN_SYNC_COMMCYCLEPERIOD].Value = convOut.GetInteger(uiSyncCycleTime, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                            }
                        }
                        else
                        {
                            // take communication data sync cob id from can-open manager
                            uiCommEditDataSyncCobId = uiSyncCobId;

                            // and from hidden eds file-sync cobid configuration
                            uiCommEditDataSyncCobId |= uiEdsDataSyncCobId & 0x80000000;
                        }

                        // The COB-ID entry needs a nonzero manager COB-ID. The cycle period entry
                        // needs declared sync support, a nonzero cycle time and no request to skip
                        // it. The window entry needs a nonzero length and the device parameter,
                        // and that parameter is also updated when the device is modifiable.
                        if (uiSyncCobId > 0)
                        {
                            SDO tmpSDO = new SDO();
                            tmpSDO.eAccessRights = AccessType.Read;
                            tmpSDO.uiIndex = 0x1005;
                            tmpSDO.usSubIndex = 0;
                            tmpSDO.uiBitSize = 32;
                            tmpSDO.sName = "Set COB-ID sync";
                            tmpSDO.sValue = convOut.GetInteger(uiCommEditDataSyncCobId, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                            tmpSDO.uiLine = 0;
                            tmpSDO.eSDOType = SDOType.ImplicitSDO;
                            lSDOList.Add(tmpSDO);
                        }
                        if (bSync && uiSyncCycleTime > 0 && !bSkipCommCyclePeriod)
                        {
                            SDO tmpSDO = new SDO();
                            tmpSDO.eAccessRights = AccessType.Read;
                            tmpSDO.uiIndex = 0x1006;
                            tmpSDO.usSubIndex = 0;
                            tmpSDO.uiBitSize = 32;
                            tmpSDO.sName = "Set communication cycle period";
                            tmpSDO.sValue = convOut.GetInteger(uiSyncCycleTime, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                            tmpSDO.uiLine = 0;
                            tmpSDO.eSDOType = SDOType.ImplicitSDO;
                            lSDOList.Add(tmpSDO);
                        }
                        if (uiSyncWindowLength > 0 && con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SYNCWINDOWLENGTH))
                        {
                            if (_device.MetaObject.IsToModify)
                                con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SYNCWINDOWLENGTH).Value = convOut.GetInteger(uiSyncWindowLength, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);

                            SDO tmpSDO = new SDO();
                            tmpSDO.eAccessRights = AccessType.Read;
                            tmpSDO.uiIndex = 0x1007;
                            tmpSDO.usSubIndex = 0;
                            tmpSDO.uiBitSize = 32;
                            tmpSDO.sName = "Set synchronous window length";
                            tmpSDO.sValue = convOut.GetInteger(uiSyncWindowLength, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                            tmpSDO.uiLine = 0;
                            tmpSDO.eSDOType = SDOType.ImplicitSDO;
                            lSDOList.Add(tmpSDO);
                        }
                    }
                    catch
                    {
                        // A failure in the sync group is reported through the message service,
                        // while the other groups fail silently. Entries added before the failure
                        // stay in the list.
                        Core.SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    }
                }
            }
            // TimeStamp SDOs
            if (bTimeProducing && con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_TIMESTAMP))
            {
                // Default values
                bool bTimeProducerEnabled = false;
                bool bTimeConsumerEnabled = false;
                // The TIME COB-ID defaults to 0x100 when the device parameter has no producing
                // COB-ID sub-element. Both enable flags default to off.
                uint uiTimeStampCobid = 0x100;
                uint uiTimeStampEmergencyCobId = 0;

                try
                {
                    IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_TIMESTAMP);
                    if (param.SubElements.Contains(CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_ENABLE))
                        bTimeProducerEnabled = convIn.GetBoolean(param.SubElements[CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_ENABLE].Value);

                    if (param.SubElements.Contains(CANConstants.CAN_TIMESTAMP_TIME_CONSUMING_ENABLE))
                        bTimeConsumerEnabled = convIn.GetBoolean(param.SubElements[CANConstants.CAN_TIMESTAMP_TIME_CONSUMING_ENABLE].Value);

                    if (param.SubElements.Contains(CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_COBID))
                    {
                        convIn.GetInteger(param.SubElements[CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_COBID].Value, out objValue, out resultTypeClass);
                        uiTimeStampCobid = Convert.ToUInt32(objValue);
                    }

                    // Clearing the top three bits gives a COB-ID with producing and consuming both
                    // off, and that value is written first as the disable step. Example:
                    // 0x40000100 becomes 0x100.
                    uiTimeStampEmergencyCobId = uiTimeStampCobid & ~0xE0000000;

                    SDO tmpSDO = new SDO();
                    tmpSDO.eAccessRights = AccessType.Read;
                    tmpSDO.uiIndex = 0x1012;
                    tmpSDO.usSubIndex = 0;
                    tmpSDO.uiBitSize = 32;
                    tmpSDO.sName = "Disable TIME";
                    tmpSDO.sValue = convOut.GetInteger(uiTimeStampEmergencyCobId, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                    tmpSDO.uiLine = 0;
                    tmpSDO.eSDOType = SDOType.ImplicitSDO;
                    lSDOList.Add(tmpSDO);

                    // An enabling entry follows only when exactly one of producing and consuming
                    // is on. Producing sets bit 30 and consuming sets bit 31, and the entry name
                    // reflects the side chosen. Example: producer only on 0x100 gives 0x40000100.
                    if (bTimeProducerEnabled || bTimeConsumerEnabled)
                    {
                        if (!bTimeProducerEnabled || !bTimeConsumerEnabled)
                        {
                            if (bTimeProducerEnabled)
                                uiTimeStampEmergencyCobId |= 0x40000000;
                            if (bTimeConsumerEnabled)
                                uiTimeStampEmergencyCobId |= 0x80000000;

                            tmpSDO = new SDO();
                            tmpSDO.eAccessRights = AccessType.Read;
                            tmpSDO.uiIndex = 0x1012;
                            tmpSDO.usSubIndex = 0;
                            tmpSDO.uiBitSize = 32;
                            tmpSDO.sName = "Enable TIME " + (bTimeProducerEnabled ? "Producing" : "Consuming");
                            tmpSDO.sValue = convOut.GetInteger(uiTimeStampEmergencyCobId, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                            tmpSDO.uiLine = 0;
                            tmpSDO.eSDOType = SDOType.ImplicitSDO;
                            lSDOList.Add(tmpSDO);
                        }
                    }

                }
                catch
                {
                }
            }
            // Node Guarding SDOs
            if (bNodeGuard && con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
            {
                // Guard time is written as a 16-bit value to 0x100C and the life time factor as an
                // 8-bit value to 0x100D, each only when its sub-element has text. A parse error
                // ends the group, so a bad guard time also drops the life time factor.
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                if (param != null)
                {
                    try
                    {
                        // guard time
                        value = param.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value;
                        if (value != null && value != "")
                        {
                            convIn.GetInteger(value, out objValue, out resultTypeClass);
                            SDO sdo;
                            sdo = new SDO();
                            sdo.eAccessRights = AccessType.Read;
                            sdo.uiIndex = 0x100C;
                            sdo.usSubIndex = 0;
                            sdo.uiBitSize = 16;
                            sdo.sName = "Set Guardtime";
                            sdo.sValue = convOut.GetInteger(Convert.ToUInt32(objValue), PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                            sdo.uiLine = 0;
                            sdo.eSDOType = SDOType.ImplicitSDO;
                            lSDOList.Add(sdo);
                        }

                        // life time factor
                        value = param.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value;
                        if (value != null && value != "")
                        {
                            convIn.GetInteger(value, out objValue, out resultTypeClass);
                            SDO sdo;
                            sdo = new SDO();
                            sdo.eAccessRights = AccessType.Read;
                            sdo.uiIndex = 0x100D;
                            sdo.usSubIndex = 0;
                            sdo.uiBitSize = 8;
                            sdo.sName = "Set Lifetime";
                            sdo.sValue = convOut.GetInteger(Convert.ToUInt16(objValue), PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                            sdo.uiLine = 0;
                            sdo.eSDOType = SDOType.ImplicitSDO;
                            lSDOList.Add(sdo);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // EMCY SDOs
            if (bEmergency && con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
                // Emergency entries are made only when GetAccessRight(false) reports ReadWrite for
                // the device's emergency parameter. Otherwise the group produces nothing, even
                // when emergency is supported.
                if (param != null && param.GetAccessRight(false) == AccessRight.ReadWrite)
                {
                    try
                    {
                        // enable
                        value = param.SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value;
                        if (value != null && value != "")
                        {
                            // From here on the enable sub-element replaces the supported flag. An
                            // empty value keeps the flag true, because the group only runs when
                            // emergency is supported.
                            bEmergency = value.ToUpperInvariant() == bool.TrueString.ToUpperInvariant();
                        }

                        // cob id
                        value = param.SubElements[CANConstants.CAN_EMERGENCY_EMCYCOBID].Value;
                        if (value != null && value != "")
                        {
                            convIn.GetInteger(value, out objValue, out resultTypeClass);
                            uint uiCobId = Convert.ToUInt32(objValue);
                            SDO sdo;
                            // When enabled, two entries are written: a disable write with bit 31
                            // set, then the COB-ID with bit 31 cleared. When disabled, a single
                            // write with bit 31 set is made. Example: 0x85 enabled gives
                            // 0x80000085 followed by 0x85.
                            if (bEmergency)
                            {
                                sdo = new SDO();
                                sdo.eAccessRights = AccessType.Read;
                                sdo.uiIndex = 0x1014;
                                sdo.usSubIndex = 0;
                                sdo.uiBitSize = 32;
                                sdo.sName = "Disable Emcy CobID";
                                sdo.sValue = convOut.GetInteger(uiCobId | ((uint)0x80000000), PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                                sdo.uiLine = 0;
                                sdo.eSDOType = SDOType.ImplicitSDO;
                                lSDOList.Add(sdo);

                                uiCobId &= ~(uint)0x80000000;
                            }
                            else
                                uiCobId |= 0x80000000;

                            sdo = new SDO();
                            sdo.eAccessRights = AccessType.Read;
                            sdo.uiIndex = 0x1014;
                            sdo.usSubIndex = 0;
                            sdo.uiBitSize = 32;
                            sdo.sName = "Set Emcy CobID";
                            sdo.sValue = convOut.GetInteger(uiCobId, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                            sdo.uiLine = 0;
                            sdo.eSDOType = SDOType.ImplicitSDO;
                            lSDOList.Add(sdo);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Heartbeat Consumer SDOs
            for (int i = 0; bHeartbeatConsuming && con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + (i * 16)); i++)
            {
                // Consumer parameters are read at the IDs CAN_DEVICE_HEARTBEATCONSUMER1 + 16 * i
                // until one is missing, and entry i goes to 0x1016 sub-index i + 1. A gap
                // therefore ends the scan, and later consumers are not read.
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + (i * 16));
                if (param != null)
                {
                    try
                    {
                        // nodeId / heartbeatTime
                        value = param.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID].Value;
                        uint uiNodeId = 0, uiHeartbeatTime = 0, uiValue;
                        if (value != null && value != "")
                        {
                            convIn.GetInteger(value, out objValue, out resultTypeClass);
                            uiNodeId = Convert.ToUInt32(objValue);
                        }

                        value = param.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME].Value;
                        if (value != null && value != "")
                        {
                            convIn.GetInteger(value, out objValue, out resultTypeClass);
                            uiHeartbeatTime = Convert.ToUInt32(objValue);
                        }
                        SDO sdo;
                        sdo = new SDO();
                        sdo.eAccessRights = AccessType.Read;
                        sdo.uiIndex = 0x1016;
                        sdo.usSubIndex = (ushort)(1 + i);
                        sdo.uiBitSize = 32;
                        sdo.sName = "Set Heartbeat Consumer";
                        // Packs the node ID into bits 16-31 and the time into bits 0-15, each
                        // truncated to 16 bits. If either value is 0, the entry is written as "0"
                        // instead. Example: node 5 with time 1000 gives 0x000503E8.
                        if (uiNodeId != 0 && uiHeartbeatTime != 0)
                        {
                            uiValue = ((uiNodeId & 0xFFFF) << 16) | (uiHeartbeatTime & 0xFFFF);
                            sdo.sValue = convOut.GetInteger(uiValue, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                        }
                        else
                            sdo.sValue = "0";
                        sdo.uiLine = 0;
                        sdo.eSDOType = SDOType.ImplicitSDO;
                        lSDOList.Add(sdo);

                    }
                    catch
                    {
                    }
                }
            }

            // Heartbeat Producer SDOs
            if (bHeartbeatProducing && con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
            {
                // The producer time is written to 0x1017 as a 16-bit value. A value above 65535
                // makes Convert.ToUInt16 throw, the catch swallows it, and no producer entry is
                // written.
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME);
                if (param != null)
                {
                    value = param.Value;
                    if (value != null && value != "")
                    {
                        try
                        {
                            convIn.GetInteger(value, out objValue, out resultTypeClass);
                            SDO sdo = new SDO()
                                      {
                                          eAccessRights = AccessType.Read,
                                          uiIndex = 0x1017,
                                          usSubIndex = 0,
                                          uiBitSize = 16,
                                          sName = "Set Heartbeat Producer",
                                          sValue = convOut.GetInteger(Convert.ToUInt16(objValue), PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT),
                                          uiLine = 0,
                                          eSDOType = SDOType.ImplicitSDO
                                      };

                            lSDOList.Add(sdo);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Each nonzero byte at position i of the configuration array describes SDO channel i +
            // 2 at index 0x1201 + i. Each such byte yields four entries in order: disable and
            // enable client-to-server on sub-index 1, then disable and enable server-to-client on
            // sub-index 2. A zero byte skips that position.
            if (iConfigLength > 0)
            {
                byte[] bConfigArray = null;
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
                if (param != null)
                {
                    // possibly corrects configuration oversize
                    bConfigArray = ConvertHelper.ConvertStringToArray(param.Value, iConfigLength);

                    if (bConfigArray != null)
                    {
                        for (int i = 0; i < bConfigArray.Length; i++)
                        {
                            byte bConfigValue = bConfigArray[i];
                            if (bConfigValue != 0)
                            {
                                SDO sdo;

                                // Disable Client->Server
                                sdo = new SDO();
                                sdo.eAccessRights = AccessType.Read;
                                sdo.uiIndex = (uint)(0x1201 + i);
                                sdo.usSubIndex = 1;
                                sdo.uiBitSize = 32;
                                sdo.sName = "Disable Client->Server COBID for SDO Channel " + (i + 2).ToString();
                                // Each disable value adds the byte to a negative constant and
                                // prints it with Convert.ToString(value, 16). For a negative
                                // Int32, that call outputs the 32-bit two's complement hex digits.
                                sdo.sValue = "16#" + Convert.ToString(-2147482112 + bConfigValue, 16);
                                sdo.uiLine = 0;
                                sdo.eSDOType = SDOType.ImplicitSDO;
                                lSDOList.Add(sdo);

                                // Enable Client->Server
                                sdo = new SDO();
                                sdo.eAccessRights = AccessType.Read;
                                sdo.uiIndex = (uint)(0x1201 + i);
                                sdo.usSubIndex = 1;
                                sdo.uiBitSize = 32;
                                sdo.sName = "Enable Client->Server COBID for SDO Channel " + (i + 2).ToString();
                                // The enable values are 0x600 plus the byte on sub-index 1 and
                                // 0x580 plus the byte on sub-index 2. Example: byte 0x05 at
                                // position 0 gives 16#605 and 16#585 on index 0x1201.
                                sdo.sValue = "16#" + Convert.ToString(0x600 + bConfigValue, 16);
                                sdo.uiLine = 0;
                                sdo.eSDOType = SDOType.ImplicitSDO;
                                lSDOList.Add(sdo);

                                // Disable Server->Client
                                sdo = new SDO();
                                sdo.eAccessRights = AccessType.Read;
                                sdo.uiIndex = (uint)(0x1201 + i);
                                sdo.usSubIndex = 2;
                                sdo.uiBitSize = 32;
                                sdo.sName = "Disable Server->Client COBID for SDO Channel " + (i + 2).ToString();
                                sdo.sValue = "16#" + Convert.ToString(-2147482240 + bConfigValue, 16);
                                sdo.uiLine = 0;
                                sdo.eSDOType = SDOType.ImplicitSDO;
                                lSDOList.Add(sdo);

                                // Enable Server->Client
                                sdo = new SDO();
                                sdo.eAccessRights = AccessType.Read;
                                sdo.uiIndex = (uint)(0x1201 + i);
                                sdo.usSubIndex = 2;
                                sdo.uiBitSize = 32;
                                sdo.sName = "Enable Server->Client COBID for SDO Channel " + (i + 2).ToString();
                                sdo.sValue = "16#" + Convert.ToString(0x580 + bConfigValue, 16);
                                sdo.uiLine = 0;
                                sdo.eSDOType = SDOType.ImplicitSDO;
                                lSDOList.Add(sdo);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Decides whether every PDO gets an explicit disable step. It then loads two PDO lists
        /// from the configuration and appends the BuildPDOMapping output for each PDO, the first
        /// list before the second. It must run before BuildPDOMapping uses the flag, and it resets
        /// the flag on every call.
        /// </summary>
        private void CreateMappingParams(ref List<SDO> lSDOList)
        {
            IConverterFromIEC convIn = Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            // Check if explicit deactivated PDOs are neccessary
            _bExplicitDeactivatePDOs = false;

            try
            {
                // A null connector throws on the next access and lands in the catch, which forces
                // explicit deactivation. The PDO loaders below still run in that case.
                IConnector con = CANHelper.GetRemoteDeviceConnector(_device);

                // ResetNode == yes and ResetNode-Value > 2
                bool bResetNode = false;
                // When general options are present, a reset-node flag that is off forces explicit
                // deactivation. When the flag is on, deactivation is explicit only if the
                // reset-node sub-index value exceeds 2. Example: a value of 1 or 2 keeps the flag
                // false, and 3 sets it true.
                if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_GENERALOPTIONS))
                {
                    IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                    if (param.HasSubElements && param.SubElements.Contains(CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE))
                    {
                        bResetNode = convIn.GetBoolean(param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE].Value);
                    }

                    if (bResetNode)
                    {
                        param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX);
                        if (param != null)
                        {
                            object value;
                            PELTELOR.ElreVia.Core.LanguageModel.TypeClass type;
                            convIn.GetInteger(param.Value, out value, out type);
                            int iResetNode = Convert.ToInt32(value);
                            if (iResetNode > 2)
                                _bExplicitDeactivatePDOs = true;
                        }
                    }
                    else
                    {
                        _bExplicitDeactivatePDOs = true;
                    }
                }

                // Explicit flag PDOs
                if (!_bExplicitDeactivatePDOs && con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EXPLICITDEACTIVATEPDO))
                    _bExplicitDeactivatePDOs = convIn.GetBoolean(con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EXPLICITDEACTIVATEPDO).Value);
            }
            catch
            {
                // default to true, if there is any error
                _bExplicitDeactivatePDOs = true;
            }

            // RPDOs
            PDOHelper helper = new PDOHelper(true, _device, _helper);
            // PDOHelper(true, ...) builds the first list and PDOHelper(false, ...) the second.
            // Only the first GetActNumberOfPDO entries of each list are processed.
            helper.LoadPDOFromConfig();
            int iNumPdos = helper.GetActNumberOfPDO;
            List<PDO> lPdoList = helper.GetPDOParameter;

            // TPDOs
            helper = new PDOHelper(false, _device, _helper);
            helper.LoadPDOFromConfig();
            int iNumPdosT = helper.GetActNumberOfPDO;
            List<PDO> lPdoListT = helper.GetPDOParameter;

            // Each PDO is built inside its own try block, so a failing PDO is skipped while the
            // other PDOs still produce their entries.
            for (int i = 0; i < iNumPdos; i++)
            {
                try
                {
                    PDO pdo = lPdoList[i];

                    BuildPDOMapping(pdo, ref lSDOList);
                }
                catch
                {
                }
            }

            for (int i = 0; i < iNumPdosT; i++)
            {
                try
                {
                    PDO pdo = lPdoListT[i];

                    BuildPDOMapping(pdo, ref lSDOList);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Save the SDO list to device
        /// </summary>
        public void SaveSDOToConfig()
        {
            SaveSDOToConfig(null);
        }

        private void SaveSDOToConfig(Version ConfigVersion)
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            if (con == null)
                return;

            if (ConfigVersion == null)
                ConfigVersion = CANConfigVersionManager.GetConfigVersion(_device);
            if (ConfigVersion < new Version(3, 5, 1, 0))
                SaveSDOToConfig03050000();
            else
                SaveSDOToConfig03050100();

        }        
        
        /// <summary>
        /// Generates sdo list from, devices standard parameters and stores them in the parameter set of device or slave using sdo.
        /// </summary>
        public void GenerateAndSaveSDOs()
        {
            GenerateAndSaveSDOs(null);
        }

        private void GenerateAndSaveSDOs(Version ConfigVersion)
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            // The assertion states the precondition in debug builds: a connector must exist and
            // the device must be marked for modification, because generation writes parameters. In
            // release builds a missing connector simply returns.
            System.Diagnostics.Debug.Assert(con != null && con.GetDeviceObject().MetaObject.IsToModify);
            if (con == null)
                return;

            if (ConfigVersion == null)
                ConfigVersion = CANConfigVersionManager.GetConfigVersion(_device);
            if (ConfigVersion < new Version(3, 5, 1, 0))
                GenerateAndSaveSDOs03050000();
            else
                GenerateAndSaveSDOs03050100();

        }
	    
		/// <summary>
        /// Updates the parameter containing information about, if SDOs are not allowed to be transfered loaded to device.
        /// </summary>
        /// <param name="con">Remote Device</param>
        private void UpdateDownloadSDOVariable(IConnector con)
        {
            // A not-initialize flag set to TRUE, ignoring case, turns downloads off, and any other
            // non-empty text turns them on. Empty text or a missing options parameter keeps the
            // previous value. An exception while reading restores true.
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_GENERALOPTIONS))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                if (param != null)
                {
                    try
                    {
                        string value = param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE].Value;
                        if (value != null && value != "")
                            _bDownloadSDOs = value.ToUpperInvariant() == bool.TrueString.ToUpperInvariant() ? false : true;
                    }
                    catch
                    {
                        _bDownloadSDOs = true;
                    }
                }
            }
        }
        #endregion

        #region Data element communication layer version 03050100

        private void EraseSDOs03050100(bool bOnlyUserSDOs)
        {
            if (bOnlyUserSDOs)
            {
                // To remove only the generated entries, the method reloads without implicit
                // entries and saves that list, which replaces the array. It then restores the
                // caller's list, so _lSdoList is unchanged afterwards.
                List<SDO> lSavedSdoList = _lSdoList;
                LoadSDOFromConfig03050100(false, false);
                SaveSDOToConfig03050100();
                _lSdoList = lSavedSdoList;
                return;
            }

            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            IParameter numParam = null;

            // A full erase removes the whole array parameter. It also zeroes the 3.5.0 count
            // parameter if one still exists.
            con.HostParameterSet.RemoveParameter(CANConstants.CAN_SDO_START_ADDRESS);

            // Set number of SDOs to zero
            numParam = con.HostParameterSet.GetParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS);
            if (numParam != null)
                numParam.Value = "0";
        }

        /// <summary>
        /// Rebuilds _lSdoList from the elements of the array parameter, reading type markers from
        /// each element's custom items. The list is replaced before the null check, so a device
        /// without the array ends with an empty list. With bIncludeImplicitSDOs false, implicit
        /// entries are skipped and jump lines are shifted down by the number of earlier
        /// non-send-before entries.
        /// </summary>
        private void LoadSDOFromConfig03050100(bool bIncludeImplicitSDOs, bool bCheckConsistency)
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_SDO_START_ADDRESS);
            IConverterFromIEC conv = Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            IConverterToIEC convOut = Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, PELTELOR.ElreVia.Core.LanguageModel.DisplayMode.HEX_FLOAT);
            PELTELOR.ElreVia.Core.LanguageModel.TypeClass resultTypeClass;
            object objValue;

            _lSdoList = new List<SDO>();

            if (param == null)
                return;

            uint uiMaximumEntriesToSkip = 0;
            uint uiImplicitSdOs = 0;
            uint uiEntryCount = 0;
            bool bImplicitSdosCounted = false;

            foreach (IDataElement element in param.SubElements)
            {
                SDO newSDO = new SDO();
                bool bFoundSigned = false;
                bool bFoundReal = false;

                newSDO.eSDOType = SDOType.UserSDO;
                // uiEntryCount is incremented before an implicit element can be skipped, so it
                // equals the element's 1-based position in the array.
                uiEntryCount++;

                foreach (ICustomItem item in element.CustomItems)
                {
                    string sDescription = item.Name.ToLowerInvariant();
                    // Custom item names are compared in lower case. When several type markers
                    // appear on one element, the last one wins. The real and signed markers only
                    // choose the value format.
                    switch (sDescription)
                    {
                        case "real":
                            bFoundReal = true;
                            break;
                        case "sendbeforeconfig":
                            newSDO.eSDOType = SDOType.SendBeforeConfigSDO;
                            uiImplicitSdOs++;
                            break;
                        case "implicitsdo":
                            newSDO.eSDOType = SDOType.ImplicitSDO;
                            break;
                        case "signed":
                            bFoundSigned = true;
                            break;
                        case "createallsdo":
                            newSDO.eSDOType = SDOType.CreateAllSDO;
                            break;
                    }
                }

                if (!bIncludeImplicitSDOs)
                {
                    if (newSDO.eSDOType == SDOType.ImplicitSDO)
                    {
                        continue;
                    }

                    if (!bImplicitSdosCounted &&
                        (newSDO.eSDOType == SDOType.CreateAllSDO || newSDO.eSDOType == SDOType.UserSDO))
                    {
                        bImplicitSdosCounted = true;
                        // Set once, at the first user or create-all element: the number of
                        // elements before it minus the send-before ones. Example: three implicit
                        // and one send-before element before it give 5 - 1 - 1 = 3.
                        uiMaximumEntriesToSkip = uiEntryCount - uiImplicitSdOs - 1;
                    }
                }

                string sValue;

                newSDO.sName = element.VisibleName;
                newSDO.sComment = element.Description;

                sValue = element.SubElements[CANConstants.CAN_PARAMETER_SDO_INDEX].Value;
                if (!string.IsNullOrEmpty(sValue))
                {
                    conv.GetInteger(sValue, out objValue, out resultTypeClass);
                    newSDO.uiIndex = Convert.ToUInt32(objValue);
                }

                sValue = element.SubElements[CANConstants.CAN_PARAMETER_SDO_SUBINDEX].Value;
                if (!string.IsNullOrEmpty(sValue))
                {
                    conv.GetInteger(sValue, out objValue, out resultTypeClass);
                    newSDO.usSubIndex = Convert.ToUInt16(objValue);
                }

                sValue = element.SubElements[CANConstants.CAN_PARAMETER_SDO_SIZE].Value;
                if (!string.IsNullOrEmpty(sValue))
                {
                    conv.GetInteger(sValue, out objValue, out resultTypeClass);
                    newSDO.uiBitSize = Convert.ToUInt16(objValue);
                }

                sValue = element.SubElements[CANConstants.CAN_PARAMETER_SDO_ABORTIFERROR].Value;
                if (!string.IsNullOrEmpty(sValue))
                {
                    newSDO.bAbortWhenError = conv.GetBoolean(sValue);
                }

                sValue = element.SubElements[CANConstants.CAN_PARAMETER_SDO_JUMPTOLINE].Value;
                if (!string.IsNullOrEmpty(sValue))
                {
                    newSDO.bJumpLineWhenError = conv.GetBoolean(sValue);
                }

                sValue = element.SubElements[CANConstants.CAN_PARAMETER_SDO_LINE].Value;
                if (!string.IsNullOrEmpty(sValue))
                {
                    conv.GetInteger(sValue, out objValue, out resultTypeClass);
                    newSDO.uiJumpLine = Convert.ToUInt16(objValue);

                    if (!bIncludeImplicitSDOs && newSDO.uiJumpLine > 0 && newSDO.uiJumpLine > uiMaximumEntriesToSkip)
                    {
                        newSDO.uiJumpLine -= uiMaximumEntriesToSkip;
                    }
                }

                // Line numbers are 0-based positions in the loaded list, unlike the 3.5.0 loader,
                // which counts from 1.
                newSDO.uiLine = (uint)_lSdoList.Count;

                sValue = element.SubElements[CANConstants.CAN_PARAMETER_SDO_VALUE].Value;
                // Signed values are stored as their unsigned bit pattern. The data type follows
                // the bit size: up to 8 bits SINT, up to 16 INT, up to 32 DINT. The cast to int
                // keeps the low 32 bits, so a stored 0xFFFFFFFF reads back as -1.
                if (bFoundSigned)
                {
                    int iValue = 0;
                    if (newSDO.uiBitSize <= 8)
                        newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.SINT;
                    else if (newSDO.uiBitSize <= 16)
                        newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.INT;
                    else if (newSDO.uiBitSize <= 32)
                        newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.DINT;

                    conv.GetInteger(sValue, out objValue, out resultTypeClass);
                    iValue = (int)Convert.ToUInt64(objValue);

                    sValue = iValue.ToString();
                }
                else if (bFoundReal)
                {
                    int iRawValue = 0;
                    newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.REAL;

                    conv.GetInteger(sValue, out objValue, out resultTypeClass);
                    iRawValue = (int)Convert.ToUInt64(objValue);

                    byte[] abRawValue = BitConverter.GetBytes(iRawValue);
                    float fValue = BitConverter.ToSingle(abRawValue, 0);
                    sValue = convOut.GetReal(fValue, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.REAL);
                }
                else if (newSDO.uiBitSize <= 8)
                    newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.USINT;
                else if (newSDO.uiBitSize <= 16)
                    newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UINT;
                else if (newSDO.uiBitSize <= 32)
                    newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT;

                // Access rights are taken from IDataElement6 when the element supports it.
                // Otherwise eAccessRights keeps the SDO default.
                IDataElement6 element6 = element as IDataElement6;
                if (element6 != null)
                {
                    if (element6.GetAccessRight(false) == AccessRight.ReadWrite)
                        newSDO.eAccessRights = AccessType.Read_And_Write;
                    else
                        newSDO.eAccessRights = AccessType.Read;
                }

                newSDO.sValue = sValue;

                _lSdoList.Add(newSDO);
            }
        }

        /// <summary>
        /// Writes _lSdoList into the single array parameter, recreating the array when its element
        /// count differs from the stored type. Each element gets its name, comment, index,
        /// sub-index, size, error options, jump line and value, plus custom-item markers for real,
        /// signed and SDO type that the loader reads back. If the host parameter set is not
        /// IParameterSet2, the method returns without changes.
        /// </summary>
        private void SaveSDOToConfig03050100()
        {
            IConverterToIEC conv = Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, PELTELOR.ElreVia.Core.LanguageModel.DisplayMode.HEX_FLOAT);
            IConverterFromIEC convFrom = Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            IParameter param = null;
            IStringRef refName, refDescription;
            uint uiNumberOfSDOs = (uint)_lSdoList.Count;

            IParameterSet2 paramset = null;
            IStringTable stringTable = null;
            try
            {
                paramset = (IParameterSet2)con.HostParameterSet;
                stringTable = paramset.StringTable;
            }
            catch
            {
                return;
            }

            IParameterSection2 section = ParameterHelper.GetOrCreateSection(paramset, null, "SDOs");

            // The array type text encodes the size: three SDOs give ARRAY[0..2]. Comparing it with
            // the stored ParamType detects a size change. For an empty list the uint subtraction
            // wraps, so no existing array matches, and the array is erased and not recreated.
            string sParamType = "localTypes:ARRAY[0..{0}] OF " + CANConstants.CAN_STRUCT_SDO;
            sParamType = string.Format(sParamType, uiNumberOfSDOs - 1);

            param = con.HostParameterSet.GetParameter(CANConstants.CAN_SDO_START_ADDRESS);
            if (param != null)
            {
                // recreate the list, when the array size has changed
                bool bRecreate = true;
                IParameter10 param10 = param as IParameter10;
                if (param10 != null && param10.ParamType.Equals(sParamType))
                    bRecreate = false;

                if (bRecreate)
                {
                    // Recreating goes through a full erase, which also zeroes a leftover 3.5.0
                    // count parameter.
                    EraseSDOs03050100(false);
                    param = null;
                }
            }

            if (uiNumberOfSDOs > 0)
            {
                if (param == null)
                {
                    refName = stringTable.CreateStringRef("", "", "SDO List");
                    refDescription = stringTable.CreateStringRef("", "", "");
                    param = paramset.AddParameter(CANConstants.CAN_SDO_START_ADDRESS, refName, refDescription, AccessRight.Read, AccessRight.Read, ChannelType.NoChannel, sParamType, section);
                }

                // The download flag is refreshed only when there are entries to write, right
                // before it is applied to the array parameter.
                UpdateDownloadSDOVariable(con);

                IParameter4 xparam = param as IParameter4;
                if (xparam != null)
                    xparam.SetDownload(_bDownloadSDOs);

                for (int i = 0; i < uiNumberOfSDOs; i++)
                {
                    SDO item = _lSdoList[i];
                    // Elements are addressed by position, which relies on the array having been
                    // created with exactly uiNumberOfSDOs elements.
                    IDataElement4 element = param.SubElements[i] as IDataElement4;
                    ICustomItemList2 customItems = element.CustomItems as ICustomItemList2;

                    refName = stringTable.CreateStringRef("", "", item.sName);
                    element.SetName(refName);
                    refName = stringTable.CreateStringRef("", "", item.sComment);
                    element.SetDescription(refName);

                    // Custom items are cleared first, so markers from the entry previously stored
                    // at this position do not stay attached.
                    customItems.Clear();

                    string value = conv.GetInteger(item.uiIndex, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UINT);
                    element.SubElements[CANConstants.CAN_PARAMETER_SDO_INDEX].Value = value;
                    value = conv.GetInteger(item.usSubIndex, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.USINT);
                    element.SubElements[CANConstants.CAN_PARAMETER_SDO_SUBINDEX].Value = value;
                    element.SubElements[CANConstants.CAN_PARAMETER_SDO_SIZE].Value = item.uiBitSize.ToString();

                    element.SubElements[CANConstants.CAN_PARAMETER_SDO_ABORTIFERROR].Value = item.bAbortWhenError.ToString().ToUpperInvariant();
                    element.SubElements[CANConstants.CAN_PARAMETER_SDO_JUMPTOLINE].Value = item.bJumpLineWhenError.ToString().ToUpperInvariant();
                    element.SubElements[CANConstants.CAN_PARAMETER_SDO_LINE].Value = item.uiJumpLine.ToString();

                    // REAL values are written back as their raw single-precision bits in UDINT
                    // format, the reverse of what the loader does. Example: 1.0 is saved as
                    // 0x3F800000.
                    if (item.eDataType == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.REAL)
                    {
                        object objValue = null;
                        PELTELOR.ElreVia.Core.LanguageModel.TypeClass resultTypeClass;

                        convFrom.GetLiteralValue(item.sValue, out objValue, out resultTypeClass);
                        float fValue = Convert.ToSingle(objValue);
                        byte[] abRawValue = BitConverter.GetBytes(fValue);
                        uint uiRawValue = BitConverter.ToUInt32(abRawValue, 0);

                        value = conv.GetInteger(uiRawValue, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                        customItems.Add("<Real />", -1);
                    }
                    else if (item.IsSignedType)
                    {
                        // Signed values are saved as their two's complement bit pattern: -1
                        // becomes 0xFFFFFFFF. This matches the signed branch of the loader.
                        int iValue = 0;
                        UInt32 uiValue = 0;
                        object objValue = null;
                        PELTELOR.ElreVia.Core.LanguageModel.TypeClass resultTypeClass;

                        convFrom.GetInteger(item.sValue, out objValue, out resultTypeClass);
                        iValue = Convert.ToInt32(objValue);
                        uiValue = (uint)iValue;

                        value = conv.GetInteger(uiValue, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                        customItems.Add("<Signed />", -1);
                    }
                    else
                        value = item.sValue;

                    element.SubElements[CANConstants.CAN_PARAMETER_SDO_VALUE].Value = value;

                    if (item.eSDOType == SDOType.ImplicitSDO)
                        customItems.Add("<ImplicitSDO />", -1);
                    else if (item.eSDOType == SDOType.SendBeforeConfigSDO)
                        customItems.Add("<SendBeforeConfig />", -1);
                    else if (item.eSDOType == SDOType.CreateAllSDO)
                        customItems.Add("<CreateAllSDO />", -1);

                    // Both access-right modes are set from bReadOnly, while the loader reads back
                    // only the false mode.
                    IDataElement8 element8 = element as IDataElement8;
                    if (element8 != null)
                    {
                        element8.SetAccessRight(false, item.bReadOnly ? AccessRight.Read : AccessRight.ReadWrite);
                        element8.SetAccessRight(true, item.bReadOnly ? AccessRight.Read : AccessRight.ReadWrite);
                    }
                }
            }
        }

        /// <summary>
        /// Regenerates all implicit entries and saves the result. Existing send-before entries come
        /// first, then the general and mapping entries, then the user and create-all entries with
        /// their jump lines shifted. Implicit entries in the current list are dropped because they
        /// are rebuilt from the device settings.
        /// </summary>
        private void GenerateAndSaveSDOs03050100()
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            List<SDO> lSendBefore = new List<SDO>();
            List<SDO> lUserSDOs = new List<SDO>();
            int iNumImplicit = 0;
            int iNumSendBefore = 0;

            System.Diagnostics.Debug.Assert(con != null && con.GetDeviceObject().MetaObject.IsToModify);

            if (con == null)
                return;

            // An empty list is loaded without implicit entries. A list already in memory, which
            // may include implicit entries, is used as it is.
            if (_lSdoList.Count == 0)
                LoadSDOFromConfig03050100(false, false);

            // Split the list into send before and user SDOs
            foreach (SDO sdo in _lSdoList)
            {
                if (sdo.eSDOType != SDOType.ImplicitSDO)
                {
                    if (sdo.eSDOType == SDOType.SendBeforeConfigSDO)
                    {
                        lSendBefore.Add(sdo);
                        // iNumImplicit counts every entry that preceded the user entries in the
                        // old list, implicit and send-before alike. Send-before entries are also
                        // counted in lSendBefore, so they cancel out in iJumpDiff.
                        iNumImplicit++;
                    }
                    else
                        lUserSDOs.Add(sdo);
                }
                else
                    iNumImplicit++;
            }

            // Generate SDOs
            CreateGeneralParams(ref lSendBefore);
            // General entries are generated before mapping entries, and both are appended after
            // the kept send-before entries, in that order.
            CreateMappingParams(ref lSendBefore);

            iNumSendBefore = lSendBefore.Count;

            int iJumpDiff = iNumSendBefore - iNumImplicit;
            foreach (SDO sdo in lUserSDOs)
            {
                if (sdo.uiJumpLine > 0)
                {
                    int iNewJumpLine = (int)sdo.uiJumpLine + iJumpDiff;
                    if (iNewJumpLine > 0)
                        sdo.uiJumpLine = (uint)iNewJumpLine;
                    else
                        sdo.uiJumpLine = 0;
                }

                lSendBefore.Add(sdo);
            }

            // The combined list replaces _lSdoList before the save, so afterwards the list matches
            // what was written.
            _lSdoList = lSendBefore;
            SaveSDOToConfig03050100();
        }

        #endregion

        #region Data element communication layer version 03050000

        /// <summary>
        /// Reads the number of SDOs stored in the configuration.
        /// </summary>
        /// <param name="uiNumberofSDO">The number of SDOs.</param>
        /// <returns>True, if the number could be read.</returns>
        public bool GetNumberOfSDOsInConfig03050000(out uint uiNumberofSDO)
        {
            // Returns false with a count of 0 when the device, connector or count parameter is
            // missing or its text is empty. Otherwise it returns the result of uint.TryParse, so a
            // non-numeric count also gives false and 0.
            uiNumberofSDO = 0;

            if (_device == null)
                return false;

            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            if (con == null)
                return false;

            if (con.HostParameterSet.Contains(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS);
                if (!string.IsNullOrEmpty(param.Value))
                    return uint.TryParse(param.Value, out uiNumberofSDO);
            }
            return false;
        }

        #region Erase SDOs 03050000

        /// <summary>
        /// Walks the first count entries of the per-parameter layout. A full erase removes every
        /// SDO parameter with its value parameter and sets the count to 0. With bOnlyUserSDOs,
        /// read-write entries are kept and moved down, with their value parameters, to close gaps.
        /// Example: implicit entries at 0 and 1 and a user entry at 2 leave the user entry at 0 and
        /// a count of 1.
        /// </summary>
        private void EraseSDOs03050000(bool bOnlyUserSDOs)
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            IParameter numParam = null;

            if (con == null)
                return;

            int iNumSDOEntriesBefore = 0;
            numParam = con.HostParameterSet.GetParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS);
            if (numParam != null && !string.IsNullOrWhiteSpace(numParam.Value))
                int.TryParse(numParam.Value, out iNumSDOEntriesBefore);

            uint uiNewIndex = 0;
            
            // Cleanup the SDOs
            for (uint i = 0; i < iNumSDOEntriesBefore; i++)
            {
                long lParamId = CANConstants.CAN_SDO_START_ADDRESS + i;
                IParameter2 param = con.HostParameterSet.GetParameter(lParamId) as IParameter2;
                // A missing position is skipped without advancing uiNewIndex, so the gap it leaves
                // is also closed.
                if (param == null)
                    continue;

                // In this layout read-write access marks a user entry, the same rule the 3.5.0
                // loader uses to tell user entries from implicit ones.
                if (bOnlyUserSDOs && param.GetAccessRight(false) == AccessRight.ReadWrite)
                {
                    if (i != uiNewIndex)
                    {
                        param.SetParameterId(CANConstants.CAN_SDO_START_ADDRESS + uiNewIndex);

                        // if a write param is there, exchange all occurrences accordingly
                        param = con.HostParameterSet.GetParameter(CANConstants.CAN_SDO_VALUE_START_ADDRESS + i) as IParameter2;
                        if (param != null)
                            param.SetParameterId(CANConstants.CAN_SDO_VALUE_START_ADDRESS + uiNewIndex);
                    }
                    uiNewIndex++;
                }
                else
                {
                    // purge it
                    con.HostParameterSet.RemoveParameter(lParamId);

                    // remove write param in any way
                    lParamId = CANConstants.CAN_SDO_VALUE_START_ADDRESS + i;
                    con.HostParameterSet.RemoveParameter(lParamId);
                }
            }

            if (numParam != null)
            {
                if (bOnlyUserSDOs)
                {
                    // Correct the number of SDO parameter
                    numParam.Value = uiNewIndex.ToString();
                }
                else
                {
                    // Set number of SDOs to zero, so no implicit SDO will be written
                    numParam.Value = "0";
                }
            }
        }

        #endregion

        #region Load SDOs 03050000

        /// <summary>
        /// Rebuilds _lSdoList from the per-parameter layout, from position 0 up to the stored
        /// count. The type comes from the access right first, read-write meaning user and anything
        /// else implicit, and custom items can then change it. Each value comes from the separate
        /// value parameter when one exists, otherwise from the value sub-element. An exception
        /// skips only that entry.
        /// </summary>
        private void LoadSDOFromConfig03050000(bool bIncludeImplicitSDOs, bool bCheckConsistency)
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);

            if (con == null)
                return;

            IConverterFromIEC conv = Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            PELTELOR.ElreVia.Core.LanguageModel.TypeClass resultTypeClass;
            object objValue;

            IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
            if (param != null && param.SubElements.Contains(CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS))
            {
                conv.GetBoolean(param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS].Value);
            }

            uint iMaximumSDO = 0;
            _lSdoList = new List<SDO>();

            GetNumberOfSDOsInConfig03050000(out iMaximumSDO);

            // The consistency scan counts consecutive parameters from the start address and uses
            // that count when it is larger than the stored one. Example: a stored count of 3 with
            // parameters at offsets 0 to 4 gives 5.
            if (bCheckConsistency)
            {
                long lParamId = CANConstants.CAN_SDO_START_ADDRESS;
                while (con.HostParameterSet.Contains(lParamId))
                    lParamId++;
                lParamId -= CANConstants.CAN_SDO_START_ADDRESS;

                if (lParamId > iMaximumSDO)
                    iMaximumSDO = (uint)lParamId;
            }

            // Line numbers start at 1 here and advance only for the entries that are kept.
            int uiLineNumber = 1;
            uint uiMaximumEntriesToSkip = 0;
            uint uiImplicitSdOs = 0;
            bool bImplicitSdosCounted = false;


            for (int i = 0; i < iMaximumSDO; i++)
            {
                try
                {
                    long lParamId = CANConstants.CAN_SDO_START_ADDRESS + i;
                    param = con.HostParameterSet.GetParameter(lParamId);
                    if (param == null)
                        continue;

                    SDO newSDO = new SDO();
                    bool bFoundSigned = false;
                    
                    if (param.GetAccessRight(false) == AccessRight.ReadWrite)
                    {
                        newSDO.eAccessRights = AccessType.Read_And_Write;
                        newSDO.eSDOType = SDOType.UserSDO;
                    }
                    else
                    {
                        newSDO.eAccessRights = AccessType.Read;
                        newSDO.eSDOType = SDOType.ImplicitSDO;
                    }

                    if (param.CustomItems != null)
                    {
                        string sDescription;
                        foreach (ICustomItem item in param.CustomItems)
                        {
                            sDescription = item.Name.ToLowerInvariant();
                            switch (sDescription)
                            {
                                case "sendbeforeconfig":
                                    newSDO.eSDOType = SDOType.SendBeforeConfigSDO;
                                    uiImplicitSdOs++;
                                    break;
                                case "implicitsdo":
                                    newSDO.eSDOType = SDOType.ImplicitSDO;
                                    break;
                                case "signed":
                                    bFoundSigned = true;
                                    break;
                                case "createallsdo":
                                    newSDO.eSDOType = SDOType.CreateAllSDO;
                                    break;
                            }
                        }
                    }

                    if (!bIncludeImplicitSDOs)
                    {
                        if (newSDO.eSDOType == SDOType.ImplicitSDO)
                        {
                            continue;
                        }

                        if (!bImplicitSdosCounted &&
                            (newSDO.eSDOType == SDOType.CreateAllSDO || newSDO.eSDOType == SDOType.UserSDO))
                        {
                            bImplicitSdosCounted = true;
                            // lParamId minus the start address is the position i, so the skip
                            // count is the number of earlier positions minus the send-before
                            // entries. Example: the first user entry at position 4, after one
                            // send-before entry, gives 3.
                            uiMaximumEntriesToSkip = (uint)(lParamId - CANConstants.CAN_SDO_START_ADDRESS - uiImplicitSdOs);
                        }
                    }

                    string sValue;

                    newSDO.sName = param.VisibleName;
                    newSDO.sComment = param.Description;

                    sValue = param.SubElements[CANConstants.CAN_PARAMETER_SDO_INDEX].Value;
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        conv.GetInteger(sValue, out objValue, out resultTypeClass);
                        newSDO.uiIndex = Convert.ToUInt32(objValue);
                    }

                    sValue = param.SubElements[CANConstants.CAN_PARAMETER_SDO_SUBINDEX].Value;
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        conv.GetInteger(sValue, out objValue, out resultTypeClass);
                        newSDO.usSubIndex = Convert.ToUInt16(objValue);
                    }

                    sValue = param.SubElements[CANConstants.CAN_PARAMETER_SDO_SIZE].Value;
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        conv.GetInteger(sValue, out objValue, out resultTypeClass);
                        newSDO.uiBitSize = Convert.ToUInt16(objValue);
                    }

                    // A value parameter at the value start address plus i takes precedence. It
                    // supplies both the value text and sDataType, taken from its base type.
                    IParameter paramValue = con.HostParameterSet.GetParameter(CANConstants.CAN_SDO_VALUE_START_ADDRESS + i);
                    if (paramValue != null)
                    {
                        newSDO.sValue = paramValue.Value;
                        newSDO.sDataType = paramValue.BaseType;
                    }
                    else
                    {
                        if (bFoundSigned)
                        {
                            int iValue = 0;
                            if (newSDO.uiBitSize <= 8)
                                newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.SINT;
                            else if (newSDO.uiBitSize <= 16)
                                newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.INT;
                            else if (newSDO.uiBitSize <= 32)
                                newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.DINT;

                            conv.GetInteger(param.SubElements[CANConstants.CAN_PARAMETER_SDO_VALUE].Value, out objValue, out resultTypeClass);
                            iValue = (int)Convert.ToUInt64(objValue);

                            sValue = iValue.ToString();
                        }
                        else
                        {
                            sValue = param.SubElements[CANConstants.CAN_PARAMETER_SDO_VALUE].Value;

                            if (newSDO.uiBitSize <= 8)
                                newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.USINT;
                            else if (newSDO.uiBitSize <= 16)
                                newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UINT;
                            else if (newSDO.uiBitSize <= 32)
                                newSDO.eDataType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT;
                        }

                        // An empty value text leaves sValue at the SDO default.
                        if (!string.IsNullOrEmpty(sValue))
                            newSDO.sValue = sValue;
                    }

                    sValue = param.SubElements[CANConstants.CAN_PARAMETER_SDO_ABORTIFERROR].Value;
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        newSDO.bAbortWhenError = conv.GetBoolean(sValue);
                    }

                    sValue = param.SubElements[CANConstants.CAN_PARAMETER_SDO_JUMPTOLINE].Value;
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        newSDO.bJumpLineWhenError = conv.GetBoolean(sValue);
                    }

                    sValue = param.SubElements[CANConstants.CAN_PARAMETER_SDO_LINE].Value;
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        conv.GetInteger(sValue, out objValue, out resultTypeClass);
                        newSDO.uiJumpLine = Convert.ToUInt16(objValue);

                        if (!bIncludeImplicitSDOs && newSDO.uiJumpLine > 0 && newSDO.uiJumpLine > uiMaximumEntriesToSkip)
                        {
                            newSDO.uiJumpLine -= uiMaximumEntriesToSkip;
                        }
                    }

                    newSDO.uiLine = (uint)uiLineNumber++;

                    _lSdoList.Add(newSDO);
                }
                catch
                {
                }
            }
        }

        #endregion

        #region Save SDOs 03050000

        /// <summary>
        /// Writes one SDO to the parameter at the start address plus uiSDOIndex. REAL values go to
        /// a separate std:REAL parameter at the value start address plus uiSDOIndex, and the main
        /// value is set to "0". Other types remove that value parameter and write the value into
        /// the main parameter, signed ones as their unsigned bit pattern. An exception silently
        /// skips the remaining writes for this item.
        /// </summary>
        private void SaveSDOItem03050000(SDO item, uint uiSDOIndex, IParameterSet2 paramset, IParameterSection2 section, bool bReuseSections)
        {
            IConverterToIEC conv = Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, PELTELOR.ElreVia.Core.LanguageModel.DisplayMode.HEX_FLOAT);
            IConverterFromIEC convFrom = Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            IStringRef refName, refDescription;
            IStringTable stringTable = paramset.StringTable;
            string name = item.sName;
            // An unnamed SDO gets its index and sub-index as its name, both formatted by the hex
            // converter and joined with a colon.
            if (name == "")
            {
                string index = conv.GetInteger(item.uiIndex, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UINT);
                string subIndex = conv.GetInteger(item.usSubIndex, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.USINT);
                name = index + ":" + subIndex;
            }
            long lParamId = CANConstants.CAN_SDO_START_ADDRESS + uiSDOIndex;
            long lSDOWriteValueID = CANConstants.CAN_SDO_VALUE_START_ADDRESS + uiSDOIndex;

            refDescription = stringTable.CreateStringRef("", "", name);
            refName = stringTable.CreateStringRef("", "", item.sComment);

            try
            {
                AccessRight accessRight = AccessRight.ReadWrite;
                if (item.bReadOnly)
                    accessRight = AccessRight.Read;
                IParameter param = null;
                IParameter4 xparam = null;
                IParameter paramvalue = null;

                if (paramset.Contains(lParamId))
                {
                    param = paramset.GetParameter(lParamId);
                    // An existing parameter is reused only when its visible name, description and
                    // both access rights still match. Otherwise it is recreated, in its
                    // old section when bReuseSections is set.
                    if (param.VisibleName != name || param.Description != item.sComment || param.GetAccessRight(true) != AccessRight.Read || param.GetAccessRight(false) != accessRight)
                    {
                        if (bReuseSections)
                            section = param.Section as IParameterSection2;
                        paramset.RemoveParameter(lParamId);
                        param = null;
                    }
                }
                if (param == null)
                {
                    // add variable
                    param = paramset.AddParameter(lParamId, refDescription, refName, AccessRight.Read, accessRight, ChannelType.NoChannel, "localTypes:" + CANConstants.CAN_STRUCT_SDO, section);
                }
                xparam = param as IParameter4;
                if (xparam != null)
                    xparam.SetDownload(_bDownloadSDOs);

                // Custom items are cleared before markers are added, so a changed type leaves no
                // stale marker behind.
                ICustomItemList2 item2 = param.CustomItems as ICustomItemList2;
                item2.Clear();
                if (item.eDataType == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.REAL)
                {
                    if (paramset.Contains(lSDOWriteValueID))
                    {
                        paramvalue = paramset.GetParameter(lSDOWriteValueID);
                        // The value parameter is recreated when its base type is not real or when
                        // its name or comment has changed.
                        if (!paramvalue.BaseType.ToLowerInvariant().Equals("real") || paramvalue.VisibleName != name || paramvalue.Description != item.sComment)
                        {
                            paramset.RemoveParameter(lSDOWriteValueID);
                            paramvalue = null;
                        }
                    }
                    if (paramvalue == null)
                    {
                        refDescription = stringTable.CreateStringRef("", "", name);
                        refName = stringTable.CreateStringRef("", "", item.sComment);
                        paramvalue = paramset.AddParameter(lSDOWriteValueID, refDescription, refName, AccessRight.Read, accessRight, ChannelType.NoChannel, "std:REAL", section);
                    }

                    paramvalue.Value = item.sValue;
                    param.SubElements[CANConstants.CAN_PARAMETER_SDO_VALUE].Value = "0";

                    xparam = paramvalue as IParameter4;
                    if (xparam != null)
                        xparam.SetDownload(_bDownloadSDOs);
                }
                else
                {
                    // Non-REAL items remove any leftover value parameter. Otherwise the 3.5.0
                    // loader would take the value from that parameter instead of from the main
                    // one.
                    if (paramset.Contains(lSDOWriteValueID))
                    {
                        paramset.RemoveParameter(lSDOWriteValueID);
                        paramvalue = null;
                    }
                    if (item.IsSignedType)
                    {
                        int iValue = 0;
                        UInt32 uiValue;
                        object objValue;
                        PELTELOR.ElreVia.Core.LanguageModel.TypeClass resultTypeClass;

                        convFrom.GetInteger(item.sValue, out objValue, out resultTypeClass);
                        iValue = Convert.ToInt32(objValue);
                        uiValue = (uint)iValue;

                        param.SubElements[CANConstants.CAN_PARAMETER_SDO_VALUE].Value = conv.GetInteger(uiValue, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UDINT);
                        item2.Add("<Signed />", -1);
                    }
                    else
                        param.SubElements[CANConstants.CAN_PARAMETER_SDO_VALUE].Value = item.sValue;
                }

                string value = conv.GetInteger(item.uiIndex, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.UINT);
                param.SubElements[CANConstants.CAN_PARAMETER_SDO_INDEX].Value = value;
                value = conv.GetInteger(item.usSubIndex, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.USINT);
                param.SubElements[CANConstants.CAN_PARAMETER_SDO_SUBINDEX].Value = value;
                param.SubElements[CANConstants.CAN_PARAMETER_SDO_SIZE].Value = item.uiBitSize.ToString();

                param.SubElements[CANConstants.CAN_PARAMETER_SDO_ABORTIFERROR].Value = item.bAbortWhenError.ToString().ToUpperInvariant();
                param.SubElements[CANConstants.CAN_PARAMETER_SDO_JUMPTOLINE].Value = item.bJumpLineWhenError.ToString().ToUpperInvariant();
                param.SubElements[CANConstants.CAN_PARAMETER_SDO_LINE].Value = item.uiJumpLine.ToString();

                if (item.eSDOType == SDOType.ImplicitSDO)
                    item2.Add("<ImplicitSDO />", -1);
                if (item.eSDOType == SDOType.SendBeforeConfigSDO)
                    item2.Add("<SendBeforeConfig />", -1);
                if (item.eSDOType == SDOType.CreateAllSDO)
                    item2.Add("<CreateAllSDO />", -1);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes _lSdoList in the per-parameter layout. Entries beyond the new count are removed
        /// first, the count parameter is created if needed and set, and each item is written at
        /// positions 0 onward, keeping the sections of parameters it recreates. If the host
        /// parameter set is not IParameterSet2, only the removal takes place.
        /// </summary>
        private void SaveSDOToConfig03050000()
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            if (con == null)
                return;

            UpdateDownloadSDOVariable(con);

            // Read the number of configured SDOS
            int iNumSDOEntriesBefore = 0;
            if (con.HostParameterSet.Contains(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS))
            {
                string sValue = con.HostParameterSet.GetParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS).Value;
                if (sValue != null && sValue != "")
                    int.TryParse(sValue, out iNumSDOEntriesBefore);
            }

            // Cleanup the SDOs
            for (int i = _lSdoList.Count; i < iNumSDOEntriesBefore; i++)
            {
                // Example: 5 stored entries and a 3-entry list remove positions 3 and 4, both the
                // SDO parameters and the value parameters.
                long lParamId = CANConstants.CAN_SDO_START_ADDRESS + i;
                if (con.HostParameterSet.Contains(lParamId))
                {
                    con.HostParameterSet.RemoveParameter(lParamId);
                }
                lParamId = CANConstants.CAN_SDO_VALUE_START_ADDRESS + i;
                if (con.HostParameterSet.Contains(lParamId))
                {
                    con.HostParameterSet.RemoveParameter(lParamId);
                }
            }

            IParameterSet2 paramset = null;
            IStringTable stringTable = null;
            try
            {
                paramset = (IParameterSet2)con.HostParameterSet;
                stringTable = paramset.StringTable;
            }
            catch
            {
            }
            if (paramset != null)
            {
                IParameterSection2 section = ParameterHelper.GetOrCreateSection(paramset, null, "SDOs");
                if (section != null)
                {
                    IStringRef refDescription;
                    IStringRef refName;
                    uint uiSDOIndex = 0;

                    refDescription = stringTable.CreateStringRef("", "", "");
                    refName = stringTable.CreateStringRef("", "", "Number of SDO");

                    // Set to write the SDO list to the device, if more than 0 entries are present
                    if (!paramset.Contains(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS))
                        paramset.AddParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS, refName, refDescription, AccessRight.Read, AccessRight.ReadWrite, ChannelType.NoChannel, "std:UINT", section);

                    // The count is set to the list length, which is also the number of positions
                    // the loop below writes.
                    con.HostParameterSet.GetParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS).Value = _lSdoList.Count.ToString();

                    // Save the SDOs
                    for (int i = 0; i < _lSdoList.Count; i++)
                    {
                        SDO tmpSDO = _lSdoList[i];

                        SaveSDOItem03050000(tmpSDO, uiSDOIndex, paramset, section, true);

                        uiSDOIndex++;
                    }
                }
            }
        }

        #endregion

        #region Generate SDOs 03050000

        /// <summary>
        /// Regenerates the implicit entries and writes the full list in the per-parameter layout.
        /// The order is: existing send-before entries in the SDOs section, general entries in a
        /// General parameters subsection, mapping entries in a Mapping parameters subsection, then
        /// user and create-all entries back in SDOs with shifted jump lines. Afterwards _lSdoList
        /// holds exactly the written entries.
        /// </summary>
        private void GenerateAndSaveSDOs03050000()
        {
            IConnector con = CANHelper.GetRemoteDeviceConnector(_device);
            List<SDO> lSendBefore = new List<SDO>();
            List<SDO> lSdoAfterSendBefore = new List<SDO>();
            List<SDO> lExportSDOs = new List<SDO>();
            int iNumSendBefore = 0;
            int iNumImplicit = 0;

            System.Diagnostics.Debug.Assert(con != null && con.GetDeviceObject().MetaObject.IsToModify);

            if (con == null)
                return;

            // Generate SDOs
            CreateGeneralParams(ref lSendBefore);
            // Mapping entries go into their own list here, unlike the 3.5.1 path, because they are
            // saved under their own subsection.
            CreateMappingParams(ref lSdoAfterSendBefore);

            if (_lSdoList.Count == 0)
                LoadSDOFromConfig03050000(false, false);

            IParameterSet2 paramset = null;
            IStringTable stringTable = null;

            try
            {
                paramset = (IParameterSet2)con.HostParameterSet;
                stringTable = paramset.StringTable;
            }
            catch
            {
            }

            UpdateDownloadSDOVariable(con);

            uint uiSDOIndex = 0;
            // Upper bound of the entries to write, counted before implicit entries are removed
            // from _lSdoList. It sets the ranges cleaned before and after writing.
            uint uiNumberOfSDOEntries = (uint)(lSendBefore.Count + lSdoAfterSendBefore.Count + _lSdoList.Count);

            // Read the number of configured SDOS
            uint uiNumberOfConfiguredSDOs = 0;
            if (con.HostParameterSet.Contains(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS))
            {
                string sValue = con.HostParameterSet.GetParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS).Value;
                if (sValue != null && sValue != "")
                    uint.TryParse(sValue, out uiNumberOfConfiguredSDOs);
            }

            // Cleanup the SDOs before generation
            for (uint i = uiNumberOfSDOEntries; i < uiNumberOfConfiguredSDOs; i++)
            {
                // Positions from that bound up to the stored count belong to a longer earlier list
                // and are removed now, both the SDO and the value parameters.
                long lParamId = CANConstants.CAN_SDO_START_ADDRESS + i;
                if (con.HostParameterSet.Contains(lParamId))
                {
                    con.HostParameterSet.RemoveParameter(lParamId);
                }
                lParamId = CANConstants.CAN_SDO_VALUE_START_ADDRESS + i;
                if (con.HostParameterSet.Contains(lParamId))
                {
                    con.HostParameterSet.RemoveParameter(lParamId);
                }
            }

            if (paramset != null)
            {
                IParameterSection2 section = ParameterHelper.GetOrCreateSection(paramset, null, "SDOs");

                if (section != null)
                {
                    IStringRef refDescription;

                    refDescription = stringTable.CreateStringRef("", "", "");

                    int iNumCSDOs;

                    // Handle SendBefore
                    for (iNumCSDOs = 0; iNumCSDOs < _lSdoList.Count; )
                    {
                        // The index advances only when nothing is removed, because RemoveAt shifts
                        // the next entry into the current position.
                        SDO tmpSDO = _lSdoList[iNumCSDOs];
                        if (tmpSDO.eSDOType == SDOType.ImplicitSDO)
                        {
                            iNumImplicit++;
                            _lSdoList.RemoveAt(iNumCSDOs);
                        }
                        else
                        {
                            if (tmpSDO.eSDOType == SDOType.SendBeforeConfigSDO)
                            {
                                iNumImplicit++;
                                iNumSendBefore++;

                                // Send-before entries are written first, at consecutive positions,
                                // and are recorded in lExportSDOs in the same order in which they
                                // are written.
                                lExportSDOs.Add(tmpSDO);

                                SaveSDOItem03050000(tmpSDO, uiSDOIndex, paramset, section, false);

                                uiSDOIndex++;
                            }

                            iNumCSDOs++;
                        }
                    }

                    IParameterSection2 subsection;

                    subsection = ParameterHelper.GetOrCreateSection(paramset, section, "General parameters");
                    if (subsection != null)
                    {
                        // The generated entries count toward iNumSendBefore, because they too are
                        // written ahead of the user entries.
                        iNumSendBefore += lSendBefore.Count;
                        for (iNumCSDOs = 0; iNumCSDOs < lSendBefore.Count; iNumCSDOs++)
                        {
                            SDO tmpSDO = lSendBefore[iNumCSDOs];

                            lExportSDOs.Add(tmpSDO);

                            SaveSDOItem03050000(tmpSDO, uiSDOIndex, paramset, subsection, false);

                            uiSDOIndex++;
                        }
                    }

                    subsection = ParameterHelper.GetOrCreateSection(paramset, section, "Mapping parameters");
                    if (subsection != null)
                    {
                        iNumSendBefore += lSdoAfterSendBefore.Count;
                        for (iNumCSDOs = 0; iNumCSDOs < lSdoAfterSendBefore.Count; iNumCSDOs++)
                        {
                            SDO tmpSDO = lSdoAfterSendBefore[iNumCSDOs];

                            lExportSDOs.Add(tmpSDO);

                            SaveSDOItem03050000(tmpSDO, uiSDOIndex, paramset, subsection, false);

                            uiSDOIndex++;
                        }
                    }

                    // iNumSendBefore counts every entry written ahead of the user entries, and
                    // iNumImplicit counts the old leading entries, so the difference is how far
                    // user jump lines move. Example: 1 send-before, 4 general and 3 mapping
                    // entries against 1 send-before and 5 implicit entries before give 8 - 6 = 2.
                    int iJumpDiff = iNumSendBefore - iNumImplicit;
                    for (int i = 0; i < _lSdoList.Count; i++)
                    {
                        SDO tmpSDO = _lSdoList[i];

                        if (tmpSDO.eSDOType != SDOType.SendBeforeConfigSDO)
                        {
                            if (tmpSDO.uiJumpLine > 0)
                            {
                                int iNewJumpLine = (int)tmpSDO.uiJumpLine + iJumpDiff;
                                if (iNewJumpLine > 0)
                                    tmpSDO.uiJumpLine = (uint)iNewJumpLine;
                                else
                                    tmpSDO.uiJumpLine = 0;
                            }

                            lExportSDOs.Add(tmpSDO);

                            SaveSDOItem03050000(tmpSDO, uiSDOIndex, paramset, section, false);

                            uiSDOIndex++;
                        }
                    }

                    // Positions between the last entry written and the earlier bound are removed.
                    // These are positions left over once the implicit entries were dropped.
                    if (uiNumberOfSDOEntries > uiSDOIndex)
                    {
                        // Cleanup the SDOs
                        for (uint i = uiSDOIndex; i < uiNumberOfSDOEntries; i++)
                        {
                            long lParamId = CANConstants.CAN_SDO_START_ADDRESS + i;
                            if (con.HostParameterSet.Contains(lParamId))
                            {
                                con.HostParameterSet.RemoveParameter(lParamId);
                            }
                            lParamId = CANConstants.CAN_SDO_VALUE_START_ADDRESS + i;
                            if (con.HostParameterSet.Contains(lParamId))
                            {
                                con.HostParameterSet.RemoveParameter(lParamId);
                            }
                        }
                    }

                    // Set to write the SDO list to the device
                    IParameter xParam = con.HostParameterSet.GetParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS);
                    // The count parameter is created if it is missing and is then set to the
                    // number of positions actually written.
                    if (xParam == null)
                    {
                        IStringRef refName;
                        refName = stringTable.CreateStringRef("", "", "Number of SDO");
                        if (!paramset.Contains(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS))
                        {
                            xParam = paramset.AddParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS, refName, refDescription, AccessRight.Read, AccessRight.ReadWrite, ChannelType.NoChannel, "std:UINT", section);
                        }
                    }
                    if (xParam != null)
                    {
                        xParam.Value = uiSDOIndex.ToString();
                    }

                    // The exported list replaces the working list, so its order matches the
                    // parameter positions just written.
                    _lSdoList = lExportSDOs;
                }
            }
        }

        #endregion

        #endregion

        #region Convert specific SDO functions

        /// <summary>
        /// 3.5.0 : migrate plc function
        /// </summary>
        /// <param name="deviceToModify"></param>
        public static void ConvertTo03050000(IDeviceObject deviceToModify, Version PreviousVersion)
        {
            SDOHelper helper = new SDOHelper(deviceToModify, false, new EDSFileHelper(deviceToModify.MetaObject));

            helper.LoadSDOFromConfig(true, false, PreviousVersion);
            helper.EraseSDOs(false, PreviousVersion);
            helper.SaveSDOToConfig(new Version(3, 5, 0, 0));
        }

        /// <summary>
        /// 3.5.1 : migrate plc function
        /// </summary>
        /// <param name="deviceToModify"></param>
        public static void ConvertTo03050100(IDeviceObject deviceToModify, Version PreviousVersion)
        {
            SDOHelper helper = new SDOHelper(deviceToModify, false, new EDSFileHelper(deviceToModify.MetaObject));
            IConnector con = CANHelper.GetRemoteDeviceConnector(deviceToModify);

            helper.LoadSDOFromConfig(true, false, PreviousVersion);

            if (PreviousVersion == new Version(3, 5, 0, 0))
            {
                // Activate CreateAllSDOs flag based on potential overwrites for the SDOs
                
                try
                {
                    IConverterFromIEC conv = Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC(); 

                    // Is Create all SDOs activated ?
                    bool bCreateAllSDOsActive = false;
                    IParameter param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                    if (param != null && param.SubElements.Contains(CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS))
                    {
                        bCreateAllSDOsActive = conv.GetBoolean(param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS].Value);
                    }

                    if (bCreateAllSDOsActive)
                    {
                        // Retrieve object directory
                        EDSFileHelper tmpEdsFileHelper = new EDSFileHelper(deviceToModify.MetaObject);
                        ObjectDictionary od = null;
                        bool bForceChangeUserSDOsToCreateAll = false;
                        // If any entry is already create-all, the classification is skipped and
                        // every type stays as loaded.
                        foreach (SDO sdo in helper._lSdoList)
                        {
                            if (sdo.eSDOType == SDOType.CreateAllSDO)
                            {
                                bForceChangeUserSDOsToCreateAll = true;
                                break;
                            }
                        }
                        if (!bForceChangeUserSDOsToCreateAll)
                        {
                            if (tmpEdsFileHelper != null)
                                od = tmpEdsFileHelper.CreateObjectDirectory();

                            // Iterate user sdos and check, if they are overwrite or not
                            foreach (SDO sdo in helper._lSdoList)
                            {
                                if (sdo.eSDOType == SDOType.UserSDO)
                                {
                                    // The returned list is scanned until an entry with another
                                    // index appears. Only the first entry with a matching
                                    // sub-index is compared.
                                    ArrayList parameters = od.GetObject((int)sdo.uiIndex);
                                    if (parameters != null)
                                    {
                                        foreach (SDO objectEntry in parameters)
                                        {
                                            // Break, when Index is different
                                            if (objectEntry.uiIndex != sdo.uiIndex)
                                                break;
                                            // Compare Subindex
                                            if (objectEntry.usSubIndex == sdo.usSubIndex)
                                            {
                                                // A user entry equal to the EDS default becomes
                                                // create-all. The comparison is first by text, then
                                                // by the parsed value as a signed integer, a real or
                                                // an unsigned integer, following the EDS entry's
                                                // type. Example: texts that differ but parse to the
                                                // same unsigned number still match.
                                                if (objectEntry.sDefault == sdo.sValue)
                                                {
                                                    sdo.eSDOType = SDOType.CreateAllSDO;
                                                }
                                                else
                                                {
                                                    object objDefault;
                                                    object objUser;
                                                    PELTELOR.ElreVia.Core.LanguageModel.TypeClass resultTypeClass1;
                                                    PELTELOR.ElreVia.Core.LanguageModel.TypeClass resultTypeClass2;

                                                    try
                                                    {
                                                        conv.GetLiteralValue(objectEntry.sDefault, out objDefault, out resultTypeClass1);
                                                        conv.GetLiteralValue(sdo.sValue, out objUser, out resultTypeClass2);

                                                        if (objectEntry.IsSignedType)
                                                        {
                                                            int iDefault = Convert.ToInt32(objDefault);
                                                            int iUser = Convert.ToInt32(objUser);
                                                            if (iDefault == iUser)
                                                            {
                                                                // Set type to create all
                                                                sdo.eSDOType = SDOType.CreateAllSDO;
                                                            }
                                                        }
                                                        else if (objectEntry.eDataType == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.REAL)
                                                        {
                                                            Single fDefault = Convert.ToSingle(objDefault);
                                                            Single fUser = Convert.ToSingle(objUser);
                                                            if (fDefault == fUser)
                                                            {
                                                                // Set type to create all
                                                                sdo.eSDOType = SDOType.CreateAllSDO;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            UInt32 iDefault = Convert.ToUInt32(objDefault);
                                                            UInt32 iUser = Convert.ToUInt32(objUser);
                                                            if (iDefault == iUser)
                                                            {
                                                                // Set type to create all
                                                                sdo.eSDOType = SDOType.CreateAllSDO;
                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                // The loop breaks after the matching sub-index, so
                                                // each user entry is compared with at most one
                                                // dictionary entry.
                                                break;
                                            }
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
            }

            // The old layout is erased in full using the previous version. The 3.5.0 count
            // parameter is then removed entirely before the array layout is written.
            helper.EraseSDOs(false, PreviousVersion);
            con.HostParameterSet.RemoveParameter(CANConstants.CAN_NUMBER_OF_SDO_ADDRESS);
            helper.SaveSDOToConfig(new Version(3, 5, 1, 0));
        }

        #endregion
    }
}
