/*
 * Keeps the receive or transmit PDO set of one CANopen remote device in step with the device's
 * connector parameters and with the IO channels of the device and its modules. LoadPDOFromConfig
 * reads the stored parameters into _pdoParameter, SaveToConfig writes that list back, and
 * CreateIOMapping derives IO channels from it, so the list must be loaded or built before saving
 * or mapping. CreateAutoConfig builds a list from the EDS object dictionary and runs save, IO
 * mapping and SDO generation on a modifiable device object. The static ConvertTo methods rebuild a
 * stored configuration in a newer layout and carry existing variable mappings over to the
 * regenerated channels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Each instance handles one direction only, chosen by the bReceivePDO constructor argument,
    /// and holds the PDO list it loads or builds; the static members work on device objects
    /// directly and create their own instances when they need a loaded list.
    /// </summary>
    public class PDOHelper
    {
        /// <summary>
        /// Bit 31 of a COB-ID. When it is set the PDO is skipped by UpdateMappings,
        /// UpdateModuleMappings and the CreateIOMapping pre-check, its communication parameter is
        /// written with download off, and DeleteOrphanedMappings removes its IO channels.
        /// </summary>
        private const uint COBID_INVALID_FLAG = 0x80000000u;
        /// <summary>
        /// Parameter-id bases on a module connector: receive PDO data appears as module outputs
        /// from 0 and transmit PDO data as module inputs from 0x10000000. The base id holds the
        /// channel count, and zero-based channel n uses base + MODULE_CHANNEL_OFFSET + 2n for its
        /// index/subindex/bit-range parameter and the next id for the IO channel. Example: input
        /// channel 2 uses 0x10000104 and 0x10000105.
        /// </summary>
        private const long MODULE_OUTPUTS = 0x0L;
        private const long MODULE_INPUTS = 0x10000000L;
        private const long MODULE_CHANNEL_OFFSET = 0x100L;
        /// <summary>
        /// Config versions at or above this one get DriverSpecific bit positions on IO channels and
        /// communication parameters, typed splitting of module objects 0x6000 to 0x63FF, and
        /// mapping parameters written with download off.
        /// </summary>
        private static readonly System.Version VERSION_3_5_1_0 = new System.Version(3, 5, 1, 0);

        IDeviceObject _device = null;
        public IDeviceObject Device
        {
            get
            {
                return _device;
            }
        }

        /// <summary>
        /// Set by LoadPDOFromConfig from the auto-config connector parameter; CreateAutoConfig
        /// returns early while this is false unless it is forced.
        /// </summary>
        bool _bAutoConfig = false;
        /// <summary>
        /// Filled by LoadPDOFromConfig from the connector's supported-number parameter, or from the
        /// EDS RX or TX count when that parameter is absent, unparsable or 0; it stays 0 until a
        /// load runs.
        /// </summary>
        int _iMaxNumberOfPDO = 0;
        /// <summary>
        /// True selects the receive parameter ranges, the 0x1400 communication base, module outputs
        /// and ChannelType.Output; false selects the transmit counterparts, 0x1800, module inputs
        /// and ChannelType.Input.
        /// </summary>
        protected bool _bReceivePDO = true;
        /// <summary>
        /// May be null; then no object dictionary is built, and the EDS defaults, access types,
        /// limits and module handling are all skipped.
        /// </summary>
        EDSFileHelper _helper = null;
        /// <summary>
        /// After LoadPDOFromConfig the entries are in ascending slot order; SaveToConfig,
        /// CreateIOMapping and the comparison in CreateAutoConfig all read this list.
        /// </summary>
        protected List<PDO> _pdoParameter = new List<PDO>();

        /// <summary>
        /// Starts with an empty list; call LoadPDOFromConfig or CreateAutoConfig before
        /// SaveToConfig or CreateIOMapping, or those write an empty configuration.
        /// </summary>
        public PDOHelper(bool bReceivePDO, IDeviceObject device, EDSFileHelper helper)
        {
            _device = device;
            _bReceivePDO = bReceivePDO;
            _helper = helper;
        }

        /// <summary>
        /// Stores the caller's list instance itself, so LoadPDOFromConfig's Clear and any later
        /// edits act on the caller's list until CreateAutoConfig replaces the reference with a new
        /// list.
        /// </summary>
        public PDOHelper(bool bReceivePDO, IDeviceObject device, List<PDO> pdoParameter, EDSFileHelper helper)
        {
            _device = device;
            _bReceivePDO = bReceivePDO;
            _pdoParameter = pdoParameter;
            _helper = helper;
        }

        public int GetMaxNumberOfPDO
        {
            get { return _iMaxNumberOfPDO; }
        }

        /// <summary>
        /// Counts only PDOs that loaded completely, so it can be lower than GetMaxNumberOfPDO when
        /// slots are unused or fail to parse.
        /// </summary>
        public int GetActNumberOfPDO
        {
            get { return _pdoParameter.Count; }
        }

        public List<PDO> GetPDOParameter
        {
            get { return _pdoParameter; }
        }

        /// <summary>
        /// Rebuilds _pdoParameter from the remote connector: reads the auto-config flag and the PDO
        /// maximum, then for each of up to that many PDOs finds the next slot that has a generic
        /// COB-ID parameter and reads its communication settings and mapping entries. An exception
        /// while parsing a slot's communication parameter drops that PDO without stopping the scan.
        /// With no remote connector it returns before clearing, leaving the previous list in place.
        /// </summary>
        public void LoadPDOFromConfig()
        {
            ObjectDictionary OD = null;
            String stTemp;
            object objValue = null;
            TypeClass isType = default(TypeClass);
            ICanEdsFile EDSFile = null;

            // Turns IEC literal strings from parameter values into numbers or booleans; it is
            // shared by every parse below together with objValue and isType.
            IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            IConnector remConnector = CANHelper.GetRemoteDeviceConnector(_device);
            if (remConnector == null)
            {
                return;
            }

            // Without a helper both EDSFile and OD stay null, and every EDS-based default and
            // lookup below is skipped.
            if (_helper != null)
            {
                EDSFile = _helper.EDSFile;
                OD = _helper.CreateObjectDirectory();
            }

            _bAutoConfig = false;

            //get the cocab-config if available
            if (remConnector.HostParameterSet.Contains(CANConstants.CAN_PDO_AUTOCONFIG))
            {
                stTemp = ((IDataElement)remConnector.HostParameterSet.GetParameter(CANConstants.CAN_PDO_AUTOCONFIG)).Value;
                if ((stTemp != null) && (stTemp != ""))
                {
                    _bAutoConfig = converterFromIEC.GetBoolean(stTemp);
                }
            }
            else
            {
                // A missing auto-config parameter enables auto-configuration; a parameter that is
                // present but empty leaves it disabled.
                _bAutoConfig = true;
            }

            if (_pdoParameter.Count > 0)
            {
                _pdoParameter.Clear();
            }

            // lAddress is the supported-count parameter, lAddress2 the first
            // communication-parameter id and lAddress3 the first mapping-parameter id of the
            // chosen direction.
            long lAddress, lAddress2, lAddress3;
            if (_bReceivePDO)
            {
                lAddress = CANConstants.CAN_PDORECEIVE_NUMBER_SUPPORTED;
                lAddress2 = CANConstants.CAN_PDORECEIVE_START_ADDRESS;
                lAddress3 = CANConstants.CAN_PDORECEIVE_MAPPING_START_ADDRESS;
            }
            else
            {
                lAddress = CANConstants.CAN_PDOTRANSMIT_NUMBER_SUPPORTED;
                lAddress2 = CANConstants.CAN_PDOTRANSMIT_START_ADDRESS;
                lAddress3 = CANConstants.CAN_PDOTRANSMIT_MAPPING_START_ADDRESS;
            }

            // Reset first because TryParse yields 0 on failure, which then falls through to the
            // EDS count below.
            _iMaxNumberOfPDO = 0;
            if (remConnector.HostParameterSet.Contains(lAddress))
            {
                stTemp = ((IDataElement)remConnector.HostParameterSet.GetParameter(lAddress)).Value;
                Int32.TryParse(stTemp, out _iMaxNumberOfPDO);
            }

            // no parameter found? use the eds value
            if ((_iMaxNumberOfPDO == 0) && (EDSFile != null))
            {
                if (_bReceivePDO)
                {
                    _iMaxNumberOfPDO = (int)EDSFile.GetNrOfRXPDO();
                }
                else
                {
                    _iMaxNumberOfPDO = (int)EDSFile.GetNrOfTXPDO();
                }
            }

            int iActpdo = 0;
            // i counts PDOs, iActpdo counts slots. The while loop skips slots without a generic
            // COB-ID parameter at lTemp + 1. Example: maximum 2 with slots 0 and 3 in use: i = 0
            // takes slot 0, i = 1 steps over slots 1 and 2 and takes slot 3.
            for (int i = 0; i < _iMaxNumberOfPDO; i++)
            {
                PDO pdo = new PDO();
                pdo.pdodata = new PDOData();

                long lTemp = lAddress2 + iActpdo * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;

                // The scan stops at slot 512; a slot reached that way without parameters adds
                // nothing for this i.
                while (!remConnector.HostParameterSet.Contains(lTemp + 1) && (iActpdo < 512))
                {
                    iActpdo++;
                    lTemp = lAddress2 + iActpdo * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
                }
                // Integer division by 4096 (0x1000, the per-PDO stride SetPDOMappingDownloadFlag
                // also uses) turns the parameter id back into the communication object index
                // stored in uiPDOIndex.
                pdo.uiPDOIndex = (uint)(lTemp / 4096);

                if (remConnector.HostParameterSet.Contains(lTemp + 1))
                {
                    pdo.stGenericCobID = ((IDataElement)remConnector.HostParameterSet.GetParameter(lTemp + 1)).Value;
                    // Normalises the stored text to the IEC hex form. Example: "'0x180'" becomes
                    // "'0X180'", then "0X180" once the quotes are removed, then "16#180".
                    pdo.stGenericCobID = pdo.stGenericCobID.ToUpperInvariant();
                    pdo.stGenericCobID = pdo.stGenericCobID.Replace("'", "");
                    if (pdo.stGenericCobID.Contains("0X"))
                    {
                        pdo.stGenericCobID = pdo.stGenericCobID.Replace("0X", "16#");
                    }
                }
                // Only subindex 1's EDS default is kept here; a failing lookup leaves
                // stEDSCOBIDDefault unset.
                if (EDSFile != null)
                {
                    try
                    {
                        SDO sdo = OD.GetObject((int)pdo.uiPDOIndex, 0x01);
                        if (sdo != null)
                        {
                            pdo.stEDSCOBIDDefault = sdo.sDefault;
                        }
                    }
                    catch
                    {
                    }
                }

                // The communication parameter at lTemp itself must exist for the PDO to be added,
                // even when the generic COB-ID parameter was found.
                if (remConnector.HostParameterSet.Contains(lTemp))
                {
                    IParameter param = remConnector.HostParameterSet.GetParameter(lTemp);
                    if (param != null)
                    {
                        if (EDSFile != null)
                        {
                            // Access types from the EDS: a read-only or constant subindex 1 marks
                            // the PDO read-only, and the same on subindex 0 of the object 512
                            // above the communication index marks its mapping read-only.
                            AccessType actype = (AccessType)EDSFile.GetAccessType((int)pdo.uiPDOIndex, 0x01);
                            if ((actype == AccessType.READ) || (actype == AccessType.CONST))
                            {
                                pdo.bReadOnly = true;
                            }
                            actype = (AccessType)EDSFile.GetAccessType((int)pdo.uiPDOIndex + 512, 0x00);
                            if ((actype == AccessType.READ) || (actype == AccessType.CONST))
                            {
                                pdo.bMappingReadOnly = true;
                            }
                        }

                        // A read-only connector parameter also locks the mapping, whatever the EDS
                        // says.
                        if (param.GetAccessRight(false) == AccessRight.Read)
                        {
                            pdo.bMappingReadOnly = true;
                        }

                        try
                        {
                            // Each sub-element is converted only when it holds text; an empty
                            // field keeps the PDOData default, and a conversion failure leaves the
                            // try and drops the whole PDO.
                            stTemp = ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_COBID].Value;
                            if ((stTemp != null) && (stTemp != ""))
                            {
                                converterFromIEC.GetInteger(stTemp, ref objValue, ref isType);
                                pdo.pdodata.uiCobID = Convert.ToUInt32(objValue);
                            }

                            stTemp = ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_TRANSMISSIONTYPE].Value;
                            if ((stTemp != null) && (stTemp != ""))
                            {
                                converterFromIEC.GetInteger(stTemp, ref objValue, ref isType);
                                pdo.pdodata.usTransmissionType = Convert.ToUInt16(objValue);
                            }

                            stTemp = ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_EVENTTIME].Value;
                            if ((stTemp != null) && (stTemp != ""))
                            {
                                converterFromIEC.GetInteger(stTemp, ref objValue, ref isType);
                                pdo.pdodata.uiEventTimer = Convert.ToUInt32(objValue);
                            }

                            stTemp = ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_INHIBITTIME].Value;
                            if ((stTemp != null) && (stTemp != ""))
                            {
                                converterFromIEC.GetInteger(stTemp, ref objValue, ref isType);
                                pdo.pdodata.uiInhibitTime = Convert.ToUInt32(objValue);
                            }

                            // The availability flags are read only when the struct defines that
                            // nested element, so older parameter layouts keep the PDOData
                            // defaults.
                            if (((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE].HasSubElements)
                            {
                                stTemp = ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE].SubElements[CANConstants.CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE].Value;
                                pdo.pdodata.bPDOInhibitTimeAvailable = converterFromIEC.GetBoolean(stTemp);

                                stTemp = ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE].SubElements[CANConstants.CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE].Value;
                                pdo.pdodata.bPDOEventTimerAvailable = converterFromIEC.GetBoolean(stTemp);
                            }

                            // The transmission-type range defaults to 0 through 255 and is
                            // narrowed by the EDS low and high limits of subindex 2; -1 is passed
                            // as the value that means no limit is defined.
                            pdo.pdodata.uiTransmissionMinValue = 0x00;
                            pdo.pdodata.uiTransmissionMaxValue = 0xFF;
                            if (EDSFile != null)
                            {
                                try
                                {
                                    SDO sdo = OD.GetObject((int)pdo.uiPDOIndex, 0x02);
                                    if (sdo != null)
                                    {
                                        int temp = sdo.GetIntLowLimit(-1);
                                        if (temp != -1)
                                        {
                                            pdo.pdodata.uiTransmissionMinValue = (uint)temp;
                                        }
                                        temp = sdo.GetIntHighLimit(-1);
                                        if (temp != -1)
                                        {
                                            pdo.pdodata.uiTransmissionMaxValue = (uint)temp;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // Reads up to 255 mapping entries and stops at the first missing id,
                            // so the entries must be stored contiguously from offset 0.
                            for (int ii = 0; ii < 0xFF; ii++)
                            {
                                lTemp = lAddress3 + iActpdo * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO + ii * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PARAM;

                                if (!remConnector.HostParameterSet.Contains(lTemp))
                                {
                                    break;
                                }

                                IParameter mappingParam = remConnector.HostParameterSet.GetParameter(lTemp);
                                if (mappingParam != null)
                                {
                                    PDOMapping pdomap = new PDOMapping();

                                    try
                                    {
                                        pdomap.stName = ((IDataElement)mappingParam).VisibleName;

                                        stTemp = ((IDataElement)mappingParam).SubElements[CANConstants.CAN_PARAMETER_PDO_MAPPING_INDEX].Value;
                                        if ((stTemp != null) && (stTemp != ""))
                                        {
                                            converterFromIEC.GetInteger(stTemp, ref objValue, ref isType);
                                            pdomap.uiIndex = Convert.ToUInt32(objValue);
                                        }

                                        stTemp = ((IDataElement)mappingParam).SubElements[CANConstants.CAN_PARAMETER_PDO_MAPPING_SUBINDEX].Value;
                                        if ((stTemp != null) && (stTemp != ""))
                                        {
                                            converterFromIEC.GetInteger(stTemp, ref objValue, ref isType);
                                            pdomap.usSubIndex = Convert.ToUInt16(objValue);
                                        }

                                        stTemp = ((IDataElement)mappingParam).SubElements[CANConstants.CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH].Value;
                                        if ((stTemp != null) && (stTemp != ""))
                                        {
                                            converterFromIEC.GetInteger(stTemp, ref objValue, ref isType);
                                            pdomap.uiLength = Convert.ToUInt32(objValue);
                                        }

                                        // For modular devices the displayed name comes from the
                                        // dictionary object the entry points to, or "N/A" when
                                        // that object is unknown; otherwise the parameter's
                                        // visible name is kept.
                                        if ((OD != null) && (_helper != null) && (_helper.HasModules()))
                                        {
                                            SDO sdo = OD.GetObject((int)pdomap.uiIndex, (byte)pdomap.usSubIndex);
                                            if (sdo != null)
                                            {
                                                pdomap.stName = sdo.sName;
                                            }
                                            else
                                            {
                                                pdomap.stName = "N/A";
                                            }
                                        }
                                        // A mapping entry that fails to convert is dropped on its
                                        // own while the rest of the PDO still loads.
                                        pdo.pdomapping.Add(pdomap);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            // Added only after every field above parsed, so the list holds only
                            // fully read PDOs.
                            _pdoParameter.Add(pdo);
                        }
                        catch
                        {
                        }
                    }
                }

                // Moves past the slot just used so the next i starts its search at the following
                // slot.
                iActpdo++;
            }
        }

        /// <summary>
        /// Stores iNewNumber as the module's channel count at the direction's base id and, when the
        /// count shrank, removes the channel parameter pairs beyond it. Example: old 5, new 3
        /// removes ids base+0x106/0x107 and base+0x108/0x109. Exceptions end the cleanup quietly.
        /// </summary>
        private void DeleteOrphanedModuleMapping(IConnector con, int iNewNumber, System.Version ConfigVersion)
        {
            if (con == null)
            {
                return;
            }

            int iOldNumber = 0;

            try
            {
                long lId;
                if (_bReceivePDO)
                {
                    lId = MODULE_OUTPUTS;
                }
                else
                {
                    lId = MODULE_INPUTS;
                }

                if (con.HostParameterSet.Contains(lId))
                {
                    string stTemp = ((IDataElement)con.HostParameterSet.GetParameter(lId)).Value;
                    if ((stTemp != null) && (stTemp != ""))
                    {
                        Int32.TryParse(stTemp, out iOldNumber);
                    }
                    if (iNewNumber != iOldNumber)
                    {
                        ((IDataElement)con.HostParameterSet.GetParameter(lId)).Value = iNewNumber.ToString();
                    }
                }
                else
                {
                    // A newly created count parameter means iOldNumber stays 0, so the shrink
                    // check below returns at once.
                    IParameter param = con.HostParameterSet.AddParameter(lId, CANConstants.CAN_PARAMETER_PDO_NUMBER, AccessRight.Read, AccessRight.ReadWrite, ChannelType.None, "std:UINT");
                    if (param != null)
                    {
                        ((IDataElement)param).Value = iNewNumber.ToString();
                        if (ConfigVersion >= VERSION_3_5_1_0)
                        {
                            (param as IParameter4).SetDownload(false);
                        }
                    }
                }

                // Growing or equal counts need no removal; the new channels were already written
                // by UpdateModuleMappings.
                if (iNewNumber >= iOldNumber)
                {
                    return;
                }

                long lId2;
                for (int i = iNewNumber; i < iOldNumber; i++)
                {
                    lId2 = lId + MODULE_CHANNEL_OFFSET + i * 2;
                    if (con.HostParameterSet.Contains(lId2))
                    {
                        con.HostParameterSet.RemoveParameter(lId2);
                    }

                    if (con.HostParameterSet.Contains(lId2 + 1))
                    {
                        con.HostParameterSet.RemoveParameter(lId2 + 1);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true as soon as any stored channel parameter of the module differs from what
        /// UpdateModuleMappings would write for this PDO, or is absent. iChannels is passed by ref
        /// so channel numbering continues across the PDOs the caller checks, matching
        /// UpdateModuleMappings' numbering and the channel-count comparison the caller does
        /// afterwards.
        /// </summary>
        private bool CheckMappingModuleParameter(RemoteModules module, IConnector con, PDO pdo, ObjectDictionary OD, System.Version ConfigVersion, ref int iChannels)
        {
            long lStart = MODULE_OUTPUTS;
            if (!_bReceivePDO)
            {
                lStart = MODULE_INPUTS;
            }

            if ((con == null) || (pdo == null))
            {
                return false;
            }

            for (int i = 0; i < pdo.uiNumberOfPdoMapping; i++)
            {
                PDOMapping pdoMapping = pdo.pdomapping[i];

                // ModuleCheck also writes the module's name and bit range into pdoMapping, so the
                // channel list and bit values below are module-specific.
                if (ModuleCheck(OD, pdoMapping, module.uiModuleNumber))
                {
                    var mappingInfo = GenerateIoChannelListForModule(pdoMapping, ConfigVersion);
                    try
                    {
                        uint uiBitsum = pdoMapping.usStartbit;

                        //do the mapping parameters fit to this io-channel-list?

                        foreach (var io in mappingInfo)
                        {
                            iChannels++;

                            // Same id scheme as UpdateModuleMappings: zero-based channel n is at
                            // lStart + MODULE_CHANNEL_OFFSET + 2n.
                            long mappingParamId = lStart + MODULE_CHANNEL_OFFSET + (iChannels - 1) * 2;

                            IParameter modIo = null;
                            if (con.HostParameterSet.Contains(mappingParamId))
                            {
                                modIo = con.HostParameterSet.GetParameter(mappingParamId);
                                // A changed object name means the module layout changed, so the
                                // whole module is rewritten.
                                if (((IDataElement)modIo).VisibleName != pdoMapping.stName)
                                {
                                    return true;
                                }
                            }

                            if (modIo == null)
                            {
                                return true;
                            }

                            //compare index, subindex and startbit/endbit
                            if ((modIo != null) && (((IDataElement)modIo).HasSubElements))
                            {
                                // Values are compared as text, so this must use the same converter
                                // settings UpdateModuleMappings uses when writing, or every check
                                // would differ.
                                var newstype = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
                                string Value = newstype.GetInteger(pdoMapping.uiIndex, TypeClass.UInt);

                                if (((IDataElement)modIo).SubElements[CANConstants.CAN_PARAMETER_PDO_INDEX].Value != Value)
                                {
                                    return true;
                                }

                                Value = newstype.GetInteger(pdoMapping.usSubIndex, TypeClass.USInt);

                                if (((IDataElement)modIo).SubElements[CANConstants.CAN_PARAMETER_PDO_SUBINDEX].Value != Value)
                                {
                                    return true;
                                }

                                // The bit range is checked as decimal text. Example: a channel of
                                // 4 bits at uiBitsum 8 must hold start "8" and end "11".
                                if (((IDataElement)modIo).SubElements[CANConstants.CAN_PARAMETER_PDO_STARTBIT].Value != uiBitsum.ToString())
                                {
                                    return true;
                                }

                                if (((IDataElement)modIo).SubElements[CANConstants.CAN_PARAMETER_PDO_ENDBIT].Value != (uiBitsum + io.uiBitLength - 1).ToString())
                                {
                                    return true;
                                }
                            }

                            if (ConfigVersion != null && ConfigVersion >= VERSION_3_5_1_0)
                            {
                                if (con.HostParameterSet.Contains(mappingParamId + 1))
                                {
                                    modIo = con.HostParameterSet.GetParameter(mappingParamId + 1);
                                    if (!DwDriverSpecificCheck(pdo, modIo))
                                    {
                                        return true;
                                    }
                                }
                            }

                            // Channels of one mapping sit back to back, so the next channel starts
                            // right after this one's bits.
                            uiBitsum += io.uiBitLength;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Reached when nothing differed, including when an exception during a mapping's
            // comparison was swallowed.
            return false;
        }

        /// <summary>
        /// Returns false only when the IO channel's DriverSpecific is empty or its upper 16 bits
        /// differ from this PDO's zero-based number; it returns true for parameters without
        /// IParameter13 and on any parse exception. Example: DriverSpecific 0x00020F08 gives 2,
        /// matching receive PDO 0x1402.
        /// </summary>
        private bool DwDriverSpecificCheck(PDO pdo, IParameter IoChannelParam)
        {
            var converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            if (IoChannelParam is IParameter13)
            {
                try
                {
                    uint iStartPDO = 0;
                    uint iPdoIndex = 0;

                    if (_bReceivePDO)
                    {
                        // Subtracting the direction's base turns the communication index into the
                        // zero-based PDO number CalculateDriverSpecific stores, e.g. 0x1803 to 3.
                        iPdoIndex = pdo.uiPDOIndex - 0x1400u;
                    }
                    else
                    {
                        iPdoIndex = pdo.uiPDOIndex - 0x1800u;
                    }

                    var strDriverSpecific = (IoChannelParam as IParameter13).DriverSpecific;

                    if (string.IsNullOrEmpty(strDriverSpecific))
                    {
                        return false;
                    }

                    Object DriverSpecific = null;
                    TypeClass targetType = default(TypeClass);

                    converterFromIEC.GetInteger(strDriverSpecific, ref DriverSpecific, ref targetType);
                    uint uiDriverSpecific = Convert.ToUInt32(DriverSpecific);

                    // The cast to ushort keeps bits 16 to 31, where CalculateDriverSpecific placed
                    // the PDO number.
                    iStartPDO = (uint) (ushort) (uiDriverSpecific >> 16);

                    if (iStartPDO != iPdoIndex)
                    {
                        return false;
                    }
                    return true;
                }
                catch
                {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the module connector's channel parameters for every valid PDO entry that
        /// ModuleCheck assigns to this module: for each channel from GenerateIoChannelListForModule
        /// a mapping parameter with index, subindex and bit range, then the IO channel after it.
        /// Existing parameters are reused when name, access right and type still fit, otherwise
        /// recreated, which drops their settings. Finally the channel count is stored and surplus
        /// channels removed.
        /// </summary>
        private void UpdateModuleMappings(RemoteModules module, IConnector conToModify, ObjectDictionary OD, System.Version ConfigVersion)
        {
            int iChannels = 0;

            var cvt = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

            if (conToModify == null)
            {
                return;
            }

            ChannelType chanType;
            if (_bReceivePDO)
            {
                chanType = ChannelType.Output;
            }
            else
            {
                chanType = ChannelType.Input;
            }

            long lStart;
            if (_bReceivePDO)
            {
                lStart = MODULE_OUTPUTS;
            }
            else
            {
                lStart = MODULE_INPUTS;
            }

            uint uiPdoIndex = 0;

            foreach (var pdo in _pdoParameter)
            {
                // Invalid PDOs produce no channels, so their module objects lose their channels at
                // the count cleanup below.
                if ((pdo.pdodata.uiCobID & COBID_INVALID_FLAG) == 0)
                {
                    // Bit offset of the current mapping within the PDO, summed from the lengths of
                    // all earlier entries, including those of other modules.
                    uint uiBitSumTotal = 0;
                    if (_bReceivePDO)
                    {
                        uiPdoIndex = pdo.uiPDOIndex - 0x1400u;
                    }
                    else
                    {
                        uiPdoIndex = pdo.uiPDOIndex - 0x1800u;
                    }

                    foreach (PDOMapping pdoMapping in pdo.pdomapping)
                    {
                        // Entries of other modules or the device still occupy PDO bits, so their
                        // length is added before skipping them.
                        if (!ModuleCheck(OD, pdoMapping, module.uiModuleNumber))
                        {
                            uiBitSumTotal += pdoMapping.uiLength;
                            continue;
                        }

                        var mappingInfo = GenerateIoChannelListForModule(pdoMapping, ConfigVersion);
                        uint uiBitsum = pdoMapping.usStartbit;

                        foreach (var io in mappingInfo)
                        {
                            iChannels++;

                            // Example for a transmit PDO: the third channel (iChannels 3) uses
                            // 0x10000104 for the mapping parameter and 0x10000105 for the IO
                            // channel.
                            long mappingParamId = lStart + MODULE_CHANNEL_OFFSET + (iChannels - 1) * 2;
                            uint uiStartBit = uiBitsum;
                            uint uiEndBit = uiBitsum + io.uiBitLength - 1;

                            //the mapping parameter: index, subindex, startbit and endbit
                            IParameter par = null;
                            if (conToModify.HostParameterSet.Contains(mappingParamId))
                            {
                                par = conToModify.HostParameterSet.GetParameter(mappingParamId);
                                // A parameter with another name or a non-Read access right is
                                // replaced, so old layouts do not keep stale structs.
                                if ((((IDataElement)par).VisibleName != pdoMapping.stName) || (par.GetAccessRight(true) != AccessRight.Read))
                                {
                                    conToModify.HostParameterSet.RemoveParameter(mappingParamId);
                                    par = null;
                                }
                            }

                            if (par == null)
                            {
                                par = conToModify.HostParameterSet.AddParameter(mappingParamId, pdoMapping.stName, AccessRight.Read, AccessRight.ReadWrite, ChannelType.None, "localTypes:Struct_PDOParameters");
                            }

                            if ((par != null) && ((IDataElement)par).HasSubElements)
                            {
                                string Value = cvt.GetInteger(pdoMapping.uiIndex, TypeClass.UInt);
                                ((IDataElement)par).SubElements[CANConstants.CAN_PARAMETER_PDO_INDEX].Value = Value;
                                Value = cvt.GetInteger(pdoMapping.usSubIndex, TypeClass.USInt);
                                ((IDataElement)par).SubElements[CANConstants.CAN_PARAMETER_PDO_SUBINDEX].Value = Value;
                                ((IDataElement)par).SubElements[CANConstants.CAN_PARAMETER_PDO_STARTBIT].Value = uiStartBit.ToString();
                                ((IDataElement)par).SubElements[CANConstants.CAN_PARAMETER_PDO_ENDBIT].Value = uiEndBit.ToString();

                                if (ConfigVersion >= VERSION_3_5_1_0)
                                {
                                    (par as IParameter4).SetDownload(false);
                                }
                            }

                            //the io-channel itself
                            par = null;
                            if (conToModify.HostParameterSet.Contains(mappingParamId + 1))
                            {
                                par = conToModify.HostParameterSet.GetParameter(mappingParamId + 1);
                                // An IO channel is kept only when its name, base type and access
                                // right still match; otherwise it is recreated, losing any
                                // variable mapping on it.
                                if ((((IDataElement)par).VisibleName != pdoMapping.stName) ||
                                    (((IDataElement)par).BaseType != io.stDataType) ||
                                    (par.GetAccessRight(true) != AccessRight.Read))
                                {
                                    conToModify.HostParameterSet.RemoveParameter(mappingParamId + 1);
                                    par = null;
                                }
                            }

                            if (par == null)
                            {
                                par = conToModify.HostParameterSet.AddParameter(mappingParamId + 1, pdoMapping.stName, AccessRight.Read, AccessRight.ReadWrite, chanType, "std:" + io.stDataType);
                            }

                            //mark the mappings, for which we generate IO-channels with additional information
                            if ((par != null) && (par is IParameter13) && (ConfigVersion >= VERSION_3_5_1_0))
                            {
                                // Bit positions here are relative to the whole PDO. Example: an
                                // earlier 16-bit entry plus module bits 0 to 7 give start 16 and
                                // end 23.
                                uint iDriverSpecific = CalculateDriverSpecific(uiPdoIndex, (ushort)(uiStartBit + uiBitSumTotal), (ushort)(uiEndBit + uiBitSumTotal));
                                (par as IParameter13).DriverSpecific = cvt.GetInteger(iDriverSpecific, TypeClass.DWord);
                            }

                            // Only the first uiBitLength sub-elements stay usable: they get
                            // ReadWrite for the false flag and Read for the true flag, and the
                            // remaining ones get None on both, so a BYTE channel holding 5 bits
                            // exposes 5 bit elements.
                            if (((IDataElement)par).HasSubElements)
                            {
                                int iSubElement = 0;
                                foreach (IDataElement subElem in (IEnumerable)((IDataElement)par).SubElements)
                                {
                                    if (subElem is IDataElement8)
                                    {
                                        if (iSubElement < io.uiBitLength)
                                        {
                                            (subElem as IDataElement8).SetAccessRight(false, AccessRight.ReadWrite);
                                            (subElem as IDataElement8).SetAccessRight(true, AccessRight.Read);
                                        }
                                        else
                                        {
                                            (subElem as IDataElement8).SetAccessRight(false, AccessRight.None);
                                            (subElem as IDataElement8).SetAccessRight(true, AccessRight.None);
                                        }
                                    }
                                    iSubElement++;
                                }
                            }

                            uiBitsum += io.uiBitLength;
                        }

                        uiBitSumTotal += pdoMapping.uiLength;
                    }
                }
            }

            // iChannels now holds every channel written for this module across all PDOs, which
            // becomes the stored count.
            DeleteOrphanedModuleMapping(conToModify, iChannels, ConfigVersion);
        }

        /// <summary>
        /// Packs the low 8 bits of the start bit into bits 0 to 7, the low 8 bits of the stop bit
        /// into bits 8 to 15 and the PDO number from bit 16 up. Example: PDO 2, bits 8 to 15 give 8
        /// + 15·256 + 2·65536 = 0x00020F08. Bit positions above 255 lose their upper bits.
        /// </summary>
        private uint CalculateDriverSpecific(uint uiPDOIndex, ushort usStartBitInPDO, ushort usStopBitInPdo)
        {
            uint uiDriverSpecific = (usStartBitInPDO & 0xFFu);
            uiDriverSpecific = uiDriverSpecific + ((usStopBitInPdo & 0xFFu) << 8);
            uiDriverSpecific = uiDriverSpecific + (uiPDOIndex << 16);

            return uiDriverSpecific;
        }

        /// <summary>
        /// Cleans the device connector's IO channel parameters for every slot from 0 to 0x1FE:
        /// invalid PDOs lose the channels of their listed mappings, and in every slot the mapping
        /// and channel ids from the PDO's mapping count up to 254 are removed until an offset where
        /// neither exists. Slots without a PDO therefore lose everything from offset 0. Exceptions
        /// end the cleanup quietly.
        /// </summary>
        private void DeleteOrphanedMappings(IConnector conToModify)
        {
            if (conToModify == null)
            {
                return;
            }

            try
            {
                long lStart = 0;
                if (_bReceivePDO)
                {
                    lStart = CANConstants.CAN_PDORECEIVE_MAPPING_START_ADDRESS;
                }
                else
                {
                    lStart = CANConstants.CAN_PDOTRANSMIT_MAPPING_START_ADDRESS;
                }

                uint iCountPDOs = 0;

                var helper = new System.Collections.Generic.Dictionary<uint, PDO>();

                uint uiMaxpdo = 0;

                foreach (var pdo in _pdoParameter)
                {
                    try
                    {
                        // The low 9 bits of the communication index give the slot, e.g. 0x1805
                        // gives 5; a second PDO with the same slot throws in Add, is caught, and
                        // the first one stays in the map.
                        var pdodummy = pdo.uiPDOIndex & 0x1FF;

                        uiMaxpdo = Math.Max(pdodummy, uiMaxpdo);

                        helper.Add(pdodummy, pdo);
                    }
                    catch
                    {
                    }
                }

                for (uint iLoop1 = 0; iLoop1 < 0x1ff; iLoop1++)
                {
                    int iNumberOfPdoMapping = 0;
                    iCountPDOs = iLoop1;

                    var isNotDummy = false;
                    try
                    {
                        PDO pdo;
                        if (helper.TryGetValue(iLoop1, out pdo) && pdo != null)
                        {
                            iNumberOfPdoMapping = (int)pdo.uiNumberOfPdoMapping;
                            if ((pdo.pdodata.uiCobID & COBID_INVALID_FLAG) != 0)
                            {
                                isNotDummy = true;
                            }
                        }
                    }
                    catch
                    {
                    }

                    // For an invalid PDO the IO channels at id + 1 are removed for its mapping
                    // entries, stopping at the first one that is already gone.
                    if (isNotDummy)
                    {
                        for (int iLoop2 = 0; iLoop2 < iNumberOfPdoMapping; iLoop2++)
                        {
                            long mappingParamId = lStart + iCountPDOs * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO + iLoop2 * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PARAM;

                            if (!conToModify.HostParameterSet.Contains(mappingParamId + 1))
                            {
                                break;
                            }

                            conToModify.HostParameterSet.RemoveParameter(mappingParamId + 1);
                        }
                    }

                    // Removal stops at the first offset where neither id existed, so trailing
                    // entries must be contiguous to be reached.
                    for (int iLoop2 = iNumberOfPdoMapping; iLoop2 < 255; iLoop2++)
                    {
                        long mappingParamId = lStart + iCountPDOs * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO + iLoop2 * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PARAM;

                        var bRemoved = false;
                        if (conToModify.HostParameterSet.Contains(mappingParamId))
                        {
                            bRemoved = true;
                            conToModify.HostParameterSet.RemoveParameter(mappingParamId);
                        }

                        if (conToModify.HostParameterSet.Contains(mappingParamId + 1))
                        {
                            bRemoved = true;
                            conToModify.HostParameterSet.RemoveParameter(mappingParamId + 1);
                        }

                        if (!bRemoved)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void UpdateMappings(IConnector conToModify, ObjectDictionary OD, bool bNoDelete, System.Version ConfigVersion)
        {
            var cvt = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

            if (conToModify == null)
            {
                return;
            }

            // DTM devices keep user-renamed channels: a different visible name alone does not
            // force recreation for them.
            var isDTMDevice = CANHelper.IsDTMDevice(conToModify.GetDeviceObject());

            long lStart = 0;
            if (_bReceivePDO)
            {
                lStart = CANConstants.CAN_PDORECEIVE_MAPPING_START_ADDRESS;
            }
            else
            {
                lStart = CANConstants.CAN_PDOTRANSMIT_MAPPING_START_ADDRESS;
            }

            uint uiPdoIndex = 0;

            ChannelType chanType;
            if (_bReceivePDO)
            {
                chanType = ChannelType.Output;
            }
            else
            {
                chanType = ChannelType.Input;
            }

            foreach (PDO pdo in _pdoParameter)
            {
                //do not save invalid pdos
                if ((pdo.pdodata.uiCobID & COBID_INVALID_FLAG) == 0)
                {
                    if (_bReceivePDO)
                    {
                        uiPdoIndex = pdo.uiPDOIndex - 0x1400u;
                    }
                    else
                    {
                        uiPdoIndex = pdo.uiPDOIndex - 0x1800u;
                    }

                    // The channel ids use the slot taken from the low 9 bits, while uiPdoIndex
                    // above is the number written into DriverSpecific.
                    var iPDOIndex = (int)pdo.uiPDOIndex & 0x1FF;

                    uint uiMappingOffset = 0;
                    uint uiBitSumTotal = 0;
                    foreach (PDOMapping pdoMapping in pdo.pdomapping)
                    {
                        // On modular devices entries whose object is unknown or an extended module
                        // object are left to UpdateModuleMappings; they still take PDO bits, so
                        // their length is added to the offset.
                        if (OD != null && OD.EDSFile.HasModules)
                        {
                            var sdo = OD.GetObject((int)pdoMapping.uiIndex, (byte)pdoMapping.usSubIndex);
                            if (sdo == null || sdo.IsExtendedObject)
                            {
                                uiBitSumTotal += pdoMapping.uiLength;
                                continue;
                            }
                        }

                        // uiMappingOffset counts only entries that get a channel here, so channel
                        // ids stay contiguous after skipped module entries.
                        long mappingParamId = lStart + iPDOIndex * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO +
                                  uiMappingOffset * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PARAM;

                        // A device-level entry always covers its whole object, so its bits are
                        // reset to 0 through length − 1, overwriting anything ModuleCheck set.
                        pdoMapping.usStartbit = 0;
                        pdoMapping.usEndbit = (ushort)(pdoMapping.uiLength - 1);

                        var ioChannelDesc = GenerateIoChannelList(OD, pdoMapping);

                        IParameter par = null;
                        if (conToModify.HostParameterSet.Contains(mappingParamId + 1))
                        {
                            bool bModify = false;
                            par = conToModify.HostParameterSet.GetParameter(mappingParamId + 1);

                            // The stored type text comes from ParamType when the parameter offers
                            // it, otherwise from "std:" plus the base type, so it can be compared
                            // with the generated "std:..." type.
                            var valasistring = String.Empty;

                            try
                            {
                                valasistring = (par as IParameter10).ParamType;
                            }
                            catch
                            {
                            }

                            try
                            {
                                if (String.IsNullOrEmpty(valasistring))
                                {
                                    valasistring = "std:" + ((IDataElement)par).BaseType;
                                }
                            }
                            catch
                            {
                            }

                            // Without stored channel info a channel is recreated on a type change,
                            // or for non-DTM devices also on a name change. With channel info,
                            // non-DTM devices always recreate it, and DTM devices recreate it on a
                            // type or comment change and otherwise refresh it in place.
                            if (pdoMapping.IoChannel == null)
                            {
                                if (isDTMDevice)
                                {
                                    if (valasistring != String.Empty && valasistring != ioChannelDesc.stDataType)
                                    {
                                        bModify = true;
                                    }
                                }
                                else
                                {
                                    if (((IDataElement)par).VisibleName != pdoMapping.stName || valasistring != String.Empty && valasistring != ioChannelDesc.stDataType)
                                    {
                                        bModify = true;
                                    }
                                }
                            }
                            else
                            {
                                if (isDTMDevice)
                                {
                                    if ((valasistring != ioChannelDesc.stDataType) ||
                                        (((IDataElement)par).UserComment != pdoMapping.IoChannel.stUserComment))
                                    {
                                        bModify = true;
                                    }
                                    else
                                    {
                                        IParameterSet2 paramSet;
                                        IStringTable strTable = null;

                                        try
                                        {
                                            paramSet = conToModify.HostParameterSet as IParameterSet2;
                                            strTable = paramSet.StringTable;
                                        }
                                        catch
                                        {
                                        }

                                        // Merge mode keeps the variable mappings already on the
                                        // channel and adds only those not yet present.
                                        UpdateIOChannelInfo(par, pdoMapping.IoChannel, strTable, true);
                                    }
                                }
                                else
                                {
                                    bModify = true;
                                }
                            }

                            if (bModify)
                            {
                                conToModify.HostParameterSet.RemoveParameter(mappingParamId + 1);
                                par = null;
                            }
                        }

                        if (par == null)
                        {
                            try
                            {
                                if (pdoMapping.IoChannel == null)
                                {
                                    par = conToModify.HostParameterSet.AddParameter(mappingParamId + 1, pdoMapping.stName, AccessRight.Read, AccessRight.ReadWrite, chanType, ioChannelDesc.stDataType);
                                }
                                else
                                {
                                    IParameterSet2 paramSet;
                                    IStringTable strTable = null;

                                    try
                                    {
                                        paramSet = conToModify.HostParameterSet as IParameterSet2;
                                        strTable = paramSet.StringTable;
                                    }
                                    catch
                                    {
                                    }

                                    // A new channel is named after the saved channel description
                                    // and gets its comment, texts and variables from it.
                                    par = conToModify.HostParameterSet.AddParameter(mappingParamId + 1, pdoMapping.IoChannel.stName, AccessRight.Read, AccessRight.ReadWrite, chanType, ioChannelDesc.stDataType) as IParameter3;
                                    UpdateIOChannelInfo(par, pdoMapping.IoChannel, strTable, false);
                                }
                            }
                            catch
                            {
                            }
                        }


                        // Example: transmit PDO 0x1801 whose earlier entries total 16 bits,
                        // current entry 8 bits long: start 16, end 23, giving DriverSpecific
                        // 0x00011710.
                        if ((par != null) && (par is IParameter13) && (ConfigVersion >= VERSION_3_5_1_0))
                        {
                            uint iDriverSpecific = CalculateDriverSpecific(uiPdoIndex, (ushort)(uiBitSumTotal + pdoMapping.usStartbit), (ushort)(uiBitSumTotal + pdoMapping.usEndbit));
                            (par as IParameter13).DriverSpecific = cvt.GetInteger(iDriverSpecific, TypeClass.DWord);
                        }

                        uiMappingOffset++;
                        uiBitSumTotal += pdoMapping.uiLength;
                    }
                }
            }

            // With bNoDelete set, channels of removed or invalid PDOs stay in place.
            if (!bNoDelete)
            {
                DeleteOrphanedMappings(conToModify);
            }
        }

        /// <summary>
        /// Copies a saved channel description onto an IO channel: user comment, then, when a string
        /// table is given, name, description, unit and per-position sub-element texts, and finally
        /// variable mappings on sub-elements and on the channel. With bMergeVariables, output
        /// channels that already have a variable keep it and get no sub-element variables, and
        /// sub-elements with a variable are left alone.
        /// </summary>
        private static void UpdateIOChannelInfo(IParameter param, IOChannelDescription channeldesc, IStringTable strings, bool bMergeVariables)
        {
            bool bUsesIoVarsOnSubelements = false;
            bool bMapElementVars = true;

            ((IDataElement)param).UserComment = channeldesc.stUserComment;

            if (bMergeVariables)
            {
                if (param.ChannelType == ChannelType.Output || param.ChannelType == ChannelType.OutputReadOnly)
                {
                    if ((((ICollection)((IDataElement)param).IoMapping.VariableMappings).Count > 0))
                    {
                        bMapElementVars = false;
                    }
                }
            }


            // Name, description, unit and sub-element texts need string references, so without a
            // string table only the comment and the channel-level variable are applied.
            if (strings != null)
            {
                if ((param is IParameter3) && (!string.IsNullOrEmpty(channeldesc.stName)))
                {
                    (param as IParameter3).SetName(strings.CreateStringRef(String.Empty, String.Empty, channeldesc.stName));
                }

                if ((param is IParameter3) && (channeldesc.stDescription != null))
                {
                    (param as IParameter3).SetDescription(strings.CreateStringRef(String.Empty, String.Empty, channeldesc.stDescription));
                }

                if ((param is IParameter12) && (channeldesc.stUnit != null))
                {
                    (param as IParameter12).SetUnit(strings.CreateStringRef(String.Empty, String.Empty, channeldesc.stUnit));
                }

                if ((((IDataElement)param).HasSubElements) && (channeldesc.SubElements != null) && (channeldesc.SubElements.HasElements))
                {
                    int iControl = 0;
                    foreach (IDataElement dataElem in (IEnumerable)((IDataElement)param).SubElements)
                    {
                        // Sub-element descriptions are matched by position, so they apply only
                        // while the channel's sub-element order matches the saved order.
                        SubElementsDescription subElemDesc = channeldesc.SubElements.GetSubElement(iControl);

                        if (subElemDesc != null)
                        {
                            if (dataElem is IDataElement4)
                            {
                                IDataElement4 dataElem4 = dataElem as IDataElement4;

                                if (!String.IsNullOrWhiteSpace(subElemDesc.stName))
                                {
                                    dataElem4.SetName(strings.CreateStringRef(String.Empty, String.Empty, subElemDesc.stName));
                                }

                                if (subElemDesc.stDescription != null)
                                {
                                    dataElem4.SetDescription(strings.CreateStringRef(String.Empty, String.Empty, subElemDesc.stDescription));
                                }
                            }

                            if (bMapElementVars && channeldesc.bContainsChannelVariables)
                            {
                                var mapVar = true;

                                if (bMergeVariables)
                                {
                                    if ((((ICollection)dataElem.IoMapping.VariableMappings).Count > 0))
                                    {
                                        bUsesIoVarsOnSubelements = true;
                                        mapVar = false;
                                    }
                                }

                                if (mapVar)
                                {
                                    if (!string.IsNullOrWhiteSpace(subElemDesc.stVariableName))
                                    {
                                        bUsesIoVarsOnSubelements = true;
                                        dataElem.IoMapping.VariableMappings.AddMapping(subElemDesc.stVariableName, true);
                                    }
                                }
                            }
                        }

                        iControl++;
                    }
                }
            }

            // A channel-level variable is added for inputs, or when no sub-element received a
            // variable, so an output channel does not get both.
            if (bMapElementVars)
            {
                if ((param.ChannelType == ChannelType.Input || bUsesIoVarsOnSubelements == false) && (channeldesc.bContainsChannelVariables))
                {
                    if (!string.IsNullOrWhiteSpace(channeldesc.stVariableName))
                    {
                        ((IDataElement)param).IoMapping.VariableMappings.AddMapping(channeldesc.stVariableName, true);
                    }
                }
            }
        }

        /// <summary>
        /// One IO channel to create: its IEC type name and how many PDO bits it covers.
        /// </summary>
        private struct MappingInfo
        {
            public String stDataType;
            public uint uiBitLength;
        }

        /// <summary>
        /// Chooses the IO channel type for a device-level mapping entry: the dictionary object's
        /// data type and bit size when known, otherwise the saved channel's type and the entry
        /// length when there is no dictionary, otherwise a generic type fitted around the entry
        /// length.
        /// </summary>
        private MappingInfo GenerateIoChannelList(ObjectDictionary OD, PDOMapping pdoMapping)
        {
            MappingInfo ioChannelDesc = new MappingInfo();

            var sDataType = String.Empty;
            uint uiLength = 0;

            if (OD != null)
            {
                SDO sdo = OD.GetObject((int)pdoMapping.uiIndex, (byte)pdoMapping.usSubIndex);
                if (sdo != null)
                {
                    if (!String.IsNullOrWhiteSpace(sdo.sDataType))
                    {
                        sDataType = "std:" + sdo.sDataType;
                        uiLength = sdo.uiBitSize;
                    }
                }
            }
            else if (pdoMapping.IoChannel != null)
            {
                sDataType = pdoMapping.IoChannel.stDataType;
                uiLength = pdoMapping.uiLength;
            }

            //generic datatype

            if (String.IsNullOrEmpty(sDataType))
            {
                //fit the iec-type (BIT, BYTE, WORD, DWORD, LWORD) around this mapping
                uint uiRoundedBitLength = (pdoMapping.uiLength + 7) / 8 * 8;
                // The length is rounded up to whole bytes first. Examples: 12 bits give 16 and
                // WORD; 40 bits give 40 and fall to LWORD with the length set to 64.
                switch (uiRoundedBitLength)
                {
                    case 1:
                        sDataType = "std:BIT";
                        break;
                    case 8:
                        sDataType = "std:BYTE";
                        break;
                    case 16:
                        sDataType = "std:WORD";
                        break;
                    case 32:
                        sDataType = "std:DWORD";
                        break;
                    case 64:
                        sDataType = "std:LWORD";
                        break;
                    default:
                        sDataType = "std:LWORD";
                        uiLength = 64;
                        break;
                }
            }

            ioChannelDesc.stDataType = sDataType;
            ioChannelDesc.uiBitLength = uiLength;

            return ioChannelDesc;
        }

        private List<MappingInfo> GenerateIoChannelListForModule(PDOMapping pdoMapping, System.Version ConfigVersion)
        {
            List<MappingInfo> mappings = new List<MappingInfo>();
            
            String stIECType = String.Empty;
            uint uiChannelCount = 1;

            System.Diagnostics.Debug.Assert(pdoMapping.usStartbit < pdoMapping.usEndbit, "PDO Mapping Startbit is greater than Endbit");

            // if startbit is greater than endbit something is probably wrong
            if (pdoMapping.usEndbit < pdoMapping.usStartbit)
            {
                // A reversed range yields no channels, so no channel ids are used for this
                // mapping.
                return mappings;
            }

            // The range is inclusive. Example: start 8, end 15 gives 8 bits.
            uint uiBitLength = (uint)pdoMapping.usEndbit - pdoMapping.usStartbit + 1;

            if (ConfigVersion >= VERSION_3_5_1_0)
            {
                // Octet counts come from the bit length rounded up. Example: 20 bits give 3
                // octets, split into a WORD covering 16 bits and a BYTE covering the remaining 4.
                if (pdoMapping.uiIndex >= 0x6000 && pdoMapping.uiIndex < 0x6400)
                {
                    var uiByteLength = (uiBitLength + 7) / 8;

                    switch (uiByteLength)
                    {
                        case 1:
                            MappingInfo c1 = new MappingInfo(); // OctetString1
                            c1.stDataType = "BYTE";
                            c1.uiBitLength = uiBitLength;
                            mappings.Add(c1);
                            break;

                        case 2:
                            MappingInfo c2 = new MappingInfo();
                            c2.stDataType = "WORD"; // OctetString2
                            c2.uiBitLength = uiBitLength;
                            mappings.Add(c2);
                            break;

                        case 3:
                            MappingInfo c3 = new MappingInfo(); 
                            c3.stDataType = "WORD"; // OctetString3
                            c3.uiBitLength = 16;
                            mappings.Add(c3);
                            c3.stDataType = "BYTE";
                            c3.uiBitLength = uiBitLength - 16;
                            mappings.Add(c3);
                            break;
                        case 4:
                            MappingInfo c4 = new MappingInfo();
                            c4.stDataType = "DWORD"; // OctetString4
                            c4.uiBitLength = uiBitLength;
                            mappings.Add(c4);
                            break;

                        case 5:
                            MappingInfo c5 = new MappingInfo(); // OctetString5
                            c5.stDataType = "DWORD";
                            c5.uiBitLength = 32;
                            mappings.Add(c5);
                            c5.stDataType = "BYTE";
                            c5.uiBitLength = uiBitLength - 32;
                            mappings.Add(c5);
                            break;

                        case 6:
                            MappingInfo c6 = new MappingInfo(); // OctetString6 
                            c6.stDataType = "DWORD";
                            c6.uiBitLength = 32;
                            mappings.Add(c6);

                            c6.stDataType = "WORD";
                            c6.uiBitLength = uiBitLength - 32;
                            mappings.Add(c6);
                            break;
                        case 7:
                            MappingInfo c7 = new MappingInfo();
                            c7.stDataType = "DWORD"; // OctetString7
                            c7.uiBitLength = 32;
                            mappings.Add(c7);

                            c7.stDataType = "WORD";
                            c7.uiBitLength = 16;
                            mappings.Add(c7);

                            c7.stDataType = "BYTE";
                            c7.uiBitLength = uiBitLength - 48;
                            mappings.Add(c7);
                            break;

                        case 8:
                            MappingInfo c8 = new MappingInfo(); // OctetString8
                            c8.stDataType = "LWORD";
                            c8.uiBitLength = uiBitLength;
                            mappings.Add(c8);
                            break;

                        default:
                            break;
                    }

                    return mappings;
                }

                // bitlength beruecksichtigen.
                switch (uiBitLength)
                {
                    case 1:
                        stIECType = "BIT";
                        break;
                    case 8:
                        stIECType = "BYTE";
                        break;
                    case 16:
                        stIECType = "WORD";
                        break;
                    case 32:
                        stIECType = "DWORD";
                        break;
                    case 64:
                        stIECType = "LWORD";
                        break;
                    default:
                        {
                            uiChannelCount = uiBitLength;
                            uiBitLength = 1;
                            stIECType = "BIT";
                        }
                        break;
                }
            }
            else
            {
                if (pdoMapping.uiIndex >= 0x6000 && pdoMapping.uiIndex < 0x6400)
                {
                    uiChannelCount = uiBitLength;
                    uiBitLength = 1;
                    stIECType = "BIT";
                }
                else
                {
                    //bitlength beruecksichtigen.
                    switch (uiBitLength)
                    {
                        case 1:
                            {
                                stIECType = "BIT";
                            }
                            break;

                        case 8:
                            {
                                stIECType = "BYTE";
                            }
                            break;

                        case 16:
                            {
                                stIECType = "WORD";
                            }
                            break;

                        case 32:
                            {
                                stIECType = "DWORD";
                            }
                            break;

                        case 64:
                            {
                                stIECType = "LWORD";
                            }
                            break;

                        default:
                            {
                                uiChannelCount = uiBitLength;
                                uiBitLength = 1;
                                stIECType = "BIT";
                            }
                            break;
                    }
                }
            }

            // Every channel of one mapping gets the same type and width, as set by the branch
            // above.
            for (int ii = 0; ii < uiChannelCount; ii++)
            {
                MappingInfo mappingInfo;
                mappingInfo.stDataType = stIECType;
                mappingInfo.uiBitLength = uiBitLength;
                mappings.Add(mappingInfo);
            }

            return mappings;
        }

        /// <summary>
        /// Uses the default flow: no modules passed in, no forced recreation, orphan cleanup on,
        /// and the config version read from the device.
        /// </summary>
        public void CreateIOMapping(IConnector conToModify)
        {
            CreateIOMapping(conToModify, null, false, false, null);
        }

        /// <summary>
        /// Regenerates IO channels from _pdoParameter. For modular EDS files each submodule is
        /// checked and, when its stored channels differ or bForceRecreation is set, rewritten
        /// through a modifiable module object. The module comes from lModulesToModify, where the
        /// caller keeps ownership and saving, or from an open editor, which is saved, or from the
        /// object manager, which is committed afterwards. The device connector's channels are
        /// updated last.
        /// </summary>
        public void CreateIOMapping(IConnector conToModify, List<IDeviceObject> lModulesToModify, bool bForceRecreation, bool bNoDelete, System.Version ConfigVersion)
        {
            // A disabling parameter on the connector turns off all generation for the device and
            // its modules.
            if (conToModify == null || IsGenerateIoMappingEnabled(conToModify) == false)
            {
                return;
            }

            if (ConfigVersion == null)
            {
                ConfigVersion = CANConfigVersionManager.GetConfigVersion(conToModify.GetDeviceObject());    
            }

            ObjectDictionary OD = null;
            if (_helper != null)
            {
                OD = _helper.CreateObjectDirectory();
            }

            if ((_helper != null) && (_helper.EDSFile != null) && (_helper.EDSFile.HasModules) && (_helper.EDSFile.Modules.Count >0))
            {
                IDeviceObject module = null;
                IConnector connectorMod = null;

                // Open editors are listed once; a module whose editor is open is changed through
                // that editor instead of the object manager.
                IEditor[] allEditorsResult = SystemInstances.Engine.EditorManager.GetEditors();

                for (int ii = 0; ii < _helper.GetSubModuleCount; ii++)
                {
                    RemoteModules modules = _helper.GetSubModule(ii);
                    bool bModify = false;
                    var metaObj = default(IMetaObject);
                    bool bIsOpen = false;
                    IEditor editor = null;

                    // Without forcing, the module is first opened read-only and compared, so
                    // unchanged modules are not modified or saved.
                    if (!bForceRecreation)
                    {
                        metaObj = SystemInstances.ObjectMgr.GetObjectToRead(modules.iProjectHandle, modules.guidObject);
                        if (metaObj != null)
                        {
                            module = metaObj.Object as IDeviceObject;

                            connectorMod = CANHelper.GetCANModuleConnector(module);
                            if (connectorMod != null)
                            {
                                int iChannels = 0;
                                long lStart = MODULE_OUTPUTS;
                                if (!_bReceivePDO)
                                {
                                    lStart = MODULE_INPUTS;
                                }

                                for (int nn = 0; nn < _pdoParameter.Count; nn++)
                                {
                                    PDO pdo = _pdoParameter[nn];

                                    if ((pdo.pdodata.uiCobID & COBID_INVALID_FLAG) == 0)
                                    {
                                        bModify = CheckMappingModuleParameter(modules, connectorMod, pdo, OD, ConfigVersion, ref iChannels);
                                        if (bModify)
                                        {
                                            break;
                                        }
                                    }
                                }

                                //number of channels compers to the total saved number of io-channel

                                if (!bModify)
                                {
                                    // A stored channel count differing from the number of channels
                                    // just checked also forces a rewrite, which catches channels
                                    // that should be removed.
                                    int iChannels2 = 0;
                                    if (connectorMod.HostParameterSet.Contains(lStart))
                                    {
                                        string stTemp = ((IDataElement)connectorMod.HostParameterSet.GetParameter(lStart)).Value;
                                        if ((stTemp != null) && (stTemp != ""))
                                        {
                                            Int32.TryParse(stTemp, out iChannels2);
                                        }
                                    }
                                    if (iChannels != iChannels2)
                                    {
                                        bModify = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        bModify = true;
                    }

                    //if module has already been modified, do not alter again...

                    if (bModify)
                    {
                        //find out if module has already been marked as to modify
                        connectorMod = null;
                        // Modules passed in by the caller are edited directly and not saved here;
                        // the caller owns them.
                        bool bMarked = false;
                        if (lModulesToModify != null)
                        {
                            foreach (IDeviceObject mod in lModulesToModify)
                            {
                                if (mod.MetaObject.ObjectGuid == modules.guidObject)
                                {
                                    module = mod;
                                    connectorMod = CANHelper.GetCANModuleConnector(module);
                                    bMarked = true;
                                }
                            }
                        }

                        if (!bMarked)
                        {
                            foreach (IEditor edit in allEditorsResult)
                            {
                                if (edit.ObjectGuid == modules.guidObject)
                                {
                                    bIsOpen = true;
                                    editor = edit;
                                }
                            }

                            if (!bIsOpen)
                            {
                                try
                                {
                                    metaObj = SystemInstances.ObjectMgr.GetObjectToModify(modules.iProjectHandle, modules.guidObject);
                                    if (metaObj != null)
                                    {
                                        module = metaObj.Object as IDeviceObject;
                                        connectorMod = CANHelper.GetCANModuleConnector(module);
                                    }
                                }
                                catch
                                {
                                    // When fetching for modification fails, an object already held
                                    // for modification is handed back through SetObject with
                                    // false.
                                    if (metaObj != null && metaObj.IsToModify)
                                    {
                                        SystemInstances.ObjectMgr.SetObject(metaObj, false, null);
                                    }
                                }
                            }
                            else
                            {
                                //module already opened, so:
                                if (editor != null)
                                {
                                    metaObj = editor.GetObjectToModify();
                                    if (metaObj != null)
                                    {
                                        module = metaObj.Object as IDeviceObject;
                                        connectorMod = CANHelper.GetCANModuleConnector(module);
                                    }
                                }
                            }
                        }

                        //write the mappings

                        if (connectorMod != null)
                        {
                            try
                            {
                                UpdateModuleMappings(modules, connectorMod, OD, ConfigVersion);
                            }
                            catch
                            {
                            }
                        }

                        // Only modules obtained here are committed, either through the object
                        // manager or by saving their open editor.
                        if (!bMarked)
                        {
                            if (!bIsOpen)
                            {
                                if (metaObj != null)
                                {
                                    SystemInstances.ObjectMgr.SetObject(metaObj, true, null);
                                }
                            }
                            else if (editor != null)
                            {
                                editor.Save(true);
                            }
                        }
                    }
                }
            }

            try
            {
                // Device-level channels are updated even when module handling failed, since module
                // failures are swallowed above.
                UpdateMappings(conToModify, OD, bNoDelete, ConfigVersion);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Generation is disabled only when the flag parameter exists and holds the text "1"; any
        /// other value keeps it enabled.
        /// </summary>
        private bool IsGenerateIoMappingEnabled(IConnector con)
        {
            if (con.HostParameterSet.Contains(CANConstants.DISABLEGENERATEIOMAPPING_ID))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstants.DISABLEGENERATEIOMAPPING_ID);
                if (((IDataElement)param).Value == "1")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when the mapping's dictionary object has extended module info for the given
        /// module number whose start bit lies within the mapping length, and then writes the
        /// object's name and the module's bit range into the mapping. The end bit is clamped to
        /// length − 1. Example: length 16, module bits 8 to 23 give start 8 and end 15.
        /// </summary>
        private bool ModuleCheck(ObjectDictionary OD, PDOMapping pdomapping, uint uiModuleNumber)
        {
            SDO sdo = OD.GetObject((int)pdomapping.uiIndex, (byte)pdomapping.usSubIndex);
            if ((sdo != null) && (sdo.ExtendedObjectInfo != null))
            {
                ExtendedObject ext = sdo.ExtendedObjectInfo;
                foreach (ModuleMappingInfo modinfo in ext.ModuleInfo)
                {
                    if ((modinfo.module.uiModuleNumber == uiModuleNumber) && (pdomapping.uiLength >= modinfo.uiStartBit))
                    {
                        pdomapping.stName = sdo.sName;
                        pdomapping.usStartbit = (ushort)modinfo.uiStartBit;
                        if (pdomapping.uiLength > modinfo.uiEndBit)
                        {
                            pdomapping.usEndbit = (ushort)modinfo.uiEndBit;
                        }
                        else
                        {
                            pdomapping.usEndbit = (ushort)(pdomapping.uiLength - 1);
                        }
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes _pdoParameter to the connector. Unless bNoDelete, slots without a PDO first lose
        /// their communication, COB-ID and mapping parameters. Then the section tree and the PDO
        /// count parameter are ensured, and each PDO gets its generic COB-ID string, its
        /// communication struct and its mapping parameters, with trailing mappings removed. Any
        /// exception ends the save quietly, leaving the parameters partly written.
        /// </summary>
        public void SaveToConfig(IConnector con, bool bNoDelete, System.Version ConfigVersion)
        {
            if (con == null)
            {
                return;
            }

            if (ConfigVersion == null)
            {
                ConfigVersion = CANConfigVersionManager.GetConfigVersion(con.GetDeviceObject());
            }

            var cvt = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

            try
            {
                long lAddress, lAddress2, lAddress3;
                if (_bReceivePDO)
                {
                    lAddress = CANConstants.CAN_PDORECEIVE_NUMBER_SUPPORTED;
                    lAddress2 = CANConstants.CAN_PDORECEIVE_START_ADDRESS;
                    lAddress3 = CANConstants.CAN_PDORECEIVE_MAPPING_START_ADDRESS;
                }
                else
                {
                    lAddress = CANConstants.CAN_PDOTRANSMIT_NUMBER_SUPPORTED;
                    lAddress2 = CANConstants.CAN_PDOTRANSMIT_START_ADDRESS;
                    lAddress3 = CANConstants.CAN_PDOTRANSMIT_MAPPING_START_ADDRESS;
                }

                uint uiCountPDOs2 = 0;

                if (!bNoDelete)
                {

                    //delete orphaned pdos

                    var helper = new System.Collections.Generic.HashSet<uint>();

                    // Slots are the low 9 bits of the communication index, so 0x1402 and 0x1802
                    // both use slot 2 in their own direction's range.
                    uint uiMaxpdo = 0;

                    foreach (var pdo in _pdoParameter)
                    {
                        try
                        {
                            var pdodummy = pdo.uiPDOIndex & 0x1FF;

                            uiMaxpdo = Math.Max(pdodummy, uiMaxpdo);

                            helper.Add(pdodummy);
                        }
                        catch
                        {
                        }
                    }

                    for (uint iLoop1 = 0; iLoop1 < 0x1ff; iLoop1++)
                    {
                        uiCountPDOs2 = iLoop1;

                        if (iLoop1 > uiMaxpdo || !helper.Contains(iLoop1))
                        {

                            long l1 = lAddress2 + iLoop1 * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
                            if (con.HostParameterSet.Contains(l1 + 1))
                            {
                                con.HostParameterSet.RemoveParameter(l1 + 1);
                            }
                            if (con.HostParameterSet.Contains(l1))
                            {
                                con.HostParameterSet.RemoveParameter(l1);
                            }

                            //delete orphaned pdo mappings
                            for (int iLoop2 = 0; iLoop2 < 0xff; iLoop2++)
                            {
                                // Mapping parameters of an unused slot are removed from offset 0
                                // until the first missing id.
                                long mappingParamId = lAddress3 + iLoop1 * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO + iLoop2 * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PARAM;

                                if (!con.HostParameterSet.Contains(mappingParamId))
                                {
                                    break;
                                }
                                con.HostParameterSet.RemoveParameter(mappingParamId);
                            }
                        }
                    }
                }

                IParameterSet2 paramSet = null;
                IStringTable strTable = null;
                try
                {
                    paramSet = con.HostParameterSet as IParameterSet2;
                    strTable = paramSet.StringTable;
                }
                catch
                {
                }

                // Parameters are grouped in sections "PDOs", then "RxPDOs" or "TxPDOs", then
                // "available ..." and "...-Mappings", then one section per PDO named by its index;
                // the last two levels are created only when there are PDOs.
                IParameterSection2 pdosection = null;

                //create the sections
                if (paramSet != null)
                {
                    IParameterSection2 pdospecificsection = null;
                    IParameterSection2 mappingsection = null;
                    IParameterSection2 parentsection = null;

                    try
                    {
                        pdosection = ParameterHelper.GetOrCreateSection(paramSet, null, "PDOs");

                        if (pdosection != null)
                        {
                            if (_bReceivePDO)
                            {
                                parentsection = ParameterHelper.GetOrCreateSection(paramSet, pdosection, "RxPDOs");

                                if (parentsection != null)
                                {
                                    if (_pdoParameter.Count > 0)
                                    {
                                        pdospecificsection = ParameterHelper.GetOrCreateSection(paramSet, parentsection,
                                            "available RxPDOs");
                                        mappingsection = ParameterHelper.GetOrCreateSection(paramSet, parentsection,
                                            "RxPDO-Mappings");
                                    }
                                }
                            }
                            else
                            {
                                parentsection = ParameterHelper.GetOrCreateSection(paramSet, pdosection, "TxPDOs");

                                if (parentsection != null)
                                {
                                    if (_pdoParameter.Count > 0)
                                    {
                                        pdospecificsection = ParameterHelper.GetOrCreateSection(paramSet, parentsection,
                                            "available TxPDOs");
                                        mappingsection = ParameterHelper.GetOrCreateSection(paramSet, parentsection,
                                            "TxPDO-Mappings");
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    // Shared empty description for every parameter created below.
                    var strempty = strTable.CreateStringRef(String.Empty, String.Empty, String.Empty);

                    IParameter param = null;

                    //create the number of available pdos parameter
                    if (!con.HostParameterSet.Contains(lAddress))
                    {
                        // The count parameter is created once with the current count; afterwards
                        // only DTM devices get their count updated.
                        IStringRef strRef;
                        if (_bReceivePDO)
                        {
                            strRef = strTable.CreateStringRef(String.Empty, String.Empty, "NrOfRXPDO");
                        }
                        else
                        {
                            strRef = strTable.CreateStringRef(String.Empty, String.Empty, "NrOfTXPDO");
                        }

                        param = paramSet.AddParameter(lAddress, strRef, strempty, AccessRight.Read, AccessRight.Read,
                            ChannelType.None, "std:UINT", parentsection);

                        if (param != null)
                        {
                            ((IDataElement)param).Value = _pdoParameter.Count.ToString();
                        }
                    }
                    else
                    {
                        param = con.HostParameterSet.GetParameter(lAddress);
                    }

                    if (param != null)
                    {
                        if (CANHelper.IsDTMDevice(con.GetDeviceObject()))
                        {
                            ((IDataElement) param).Value = _pdoParameter.Count.ToString();
                        }

                        // The count is bookkeeping only and is never downloaded.
                        if ((param as IParameter4) != null)
                        {
                            (param as IParameter4).SetDownload(false);
                        }
                    }

                    uint uiPDOIndex = 0;

                    for (int i = 0; i < _pdoParameter.Count; i++)
                    {
                        var pdo = _pdoParameter[i];

                        // Slot from the low 9 bits, e.g. 0x1805 gives 5, which places the PDO's
                        // parameters at the same ids LoadPDOFromConfig scans.
                        uiPDOIndex = pdo.uiPDOIndex & 0x1FF;

                        long lTemp = lAddress2 + uiPDOIndex * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;

                        //parameter commentsection text must be generated like this "'0x1400'" else the parameter request from slave will not start
                        String stCobIdValue = "'" + pdo.stGenericCobID + "'";

                        // The section title is "PDO " followed by the hex-formatted communication
                        // index; the same title is used under both the communication and the
                        // mapping section.
                        String Value = cvt.GetInteger(pdo.uiPDOIndex, TypeClass.UInt);
                        Value = "PDO " + Value;

                        var pdospecificsection2 = ParameterHelper.GetOrCreateSection(paramSet, pdospecificsection, Value);
                        var mappingsection2 = ParameterHelper.GetOrCreateSection(paramSet, mappingsection, Value);

                        // The generic COB-ID text parameter is created once with download off and
                        // gets the quoted text on every save.
                        if (!paramSet.Contains(lTemp + 1))
                        {
                            var strRef = strTable.CreateStringRef(String.Empty, String.Empty, CANConstants.CAN_NAME_GENERIC_COBID);
                            param = paramSet.AddParameter(lTemp + 1, strRef, strempty, AccessRight.Read, AccessRight.Read, ChannelType.None, "std:STRING", pdospecificsection2);

                            if (param is IParameter4)
                            {
                                var iParameter4 = param as IParameter4;
                                if (iParameter4 != null)
                                {
                                    iParameter4.SetDownload(false);
                                }
                            }
                        }
                        else
                        {
                            param = paramSet.GetParameter(lTemp + 1);
                        }
                        if (param != null)
                        {
                            ((IDataElement)param).Value = stCobIdValue;
                        }

                        //generate pdo
                        if (!paramSet.Contains(lTemp))
                        {

                            // The communication struct is reused when present; only its
                            // sub-element values are rewritten.
                            var strRef = strTable.CreateStringRef(String.Empty, String.Empty, CANConstants.CAN_NAME_SETTINGS);
                            param = paramSet.AddParameter(lTemp, strRef, strempty, AccessRight.Read, AccessRight.ReadWrite, ChannelType.None, "localTypes:" + CANConstants.CAN_STRUCT_PDO_COMMUNICATION_PARAMETER, pdospecificsection2);

                        }
                        else
                        {
                            param = paramSet.GetParameter(lTemp);
                        }

                        if (param != null)
                        {
                            Value = cvt.GetInteger(pdo.pdodata.uiCobID, TypeClass.DWord);

                            if (param is IParameter4)
                            {
                                var iParameter4 = param as IParameter4;
                                if (iParameter4 != null)
                                {
                                    // Invalid PDOs keep their communication settings stored but
                                    // are not downloaded.
                                    var download = (pdo.pdodata.uiCobID & COBID_INVALID_FLAG) == 0;
                                    iParameter4.SetDownload(download);
                                }
                            }

                            ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_COBID].Value = Value;

                            Value = cvt.GetInteger(pdo.pdodata.usTransmissionType, TypeClass.USInt);
                            ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_TRANSMISSIONTYPE].Value = Value;
                            ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_EVENTTIME].Value = pdo.pdodata.uiEventTimer.ToString();
                            ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_INHIBITTIME].Value = pdo.pdodata.uiInhibitTime.ToString();

                            if (((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE].HasSubElements)
                            {
                                ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE].SubElements[CANConstants.CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE].Value = pdo.pdodata.bPDOInhibitTimeAvailable.ToString().ToUpperInvariant();
                                ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE].SubElements[CANConstants.CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE].Value = pdo.pdodata.bPDOEventTimerAvailable.ToString().ToUpperInvariant();
                            }

                            if ((param is IParameter13) && (ConfigVersion >= VERSION_3_5_1_0))
                            {
                                (param as IParameter13).DriverSpecific = cvt.GetInteger(pdo.PDOLength, TypeClass.DWord);
                            }
                        }

                        // A mapping parameter with a changed name or a non-Read access right is
                        // replaced instead of edited.
                        for (int ii = 0; ii < pdo.uiNumberOfPdoMapping; ii++)
                        {
                            long lTemp2 = lAddress3 + uiPDOIndex * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO + ii * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PARAM;
                            PDOMapping newpdomapping = pdo.pdomapping[ii];

                            try
                            {
                                param = null;
                                if (paramSet.Contains(lTemp2))
                                {
                                    param = paramSet.GetParameter(lTemp2);
                                    if (((IDataElement)param).VisibleName != newpdomapping.stName ||
                                        param.GetAccessRight(true) != AccessRight.Read)
                                    {
                                        paramSet.RemoveParameter(lTemp2);
                                        param = null;
                                    }
                                }

                                if (param == null)
                                {
                                    var strRef = strTable.CreateStringRef(String.Empty, String.Empty,
                                        newpdomapping.stName);
                                    param = paramSet.AddParameter(lTemp2, strRef, strempty,
                                        AccessRight.Read, AccessRight.ReadWrite, ChannelType.None,
                                        "localTypes:" + CANConstants.CAN_STRUCT_PDO_MAPPING, mappingsection2);
                                }

                                if (param != null)
                                {
                                    if (param is IParameter4)
                                    {
                                        var iParameter4 = param as IParameter4;
                                        if (iParameter4 != null)
                                        {
                                            var download = (pdo.pdodata.uiCobID & COBID_INVALID_FLAG) == 0;
                                            if (ConfigVersion >= VERSION_3_5_1_0)
                                            {
                                                download = false;
                                            }
                                            iParameter4.SetDownload(download);
                                        }
                                    }
                                    Value = cvt.GetInteger(newpdomapping.uiIndex, TypeClass.UInt);
                                    ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_MAPPING_INDEX].Value = Value;
                                    Value = cvt.GetInteger(newpdomapping.usSubIndex, TypeClass.USInt);
                                    ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_MAPPING_SUBINDEX].Value = Value;
                                    ((IDataElement)param).SubElements[CANConstants.CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH].Value = newpdomapping.uiLength.ToString();
                                }
                            }
                            catch
                            {
                            }
                        }

                        //remove mappings beyond the current number of pdo mappings

                        for (int ii = (int)pdo.uiNumberOfPdoMapping; ii < 0xff; ii++)
                        {
                            // Removes leftover entries after the current mapping count until the
                            // first missing id, so shrinking a PDO does not leave stale entries.
                            long lTemp2 = lAddress3 + uiPDOIndex * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO + ii * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PARAM;

                            if (!con.HostParameterSet.Contains(lTemp2))
                            {
                                break;
                            }

                            con.HostParameterSet.RemoveParameter(lTemp2);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void SaveToConfig(IConnector con)
        {
            SaveToConfig(con, false, null);
        }

        /// <summary>
        /// Collects the io channel information of the given modules
        /// </summary>
        /// <param name="lModuleList"></param>
        /// <returns></returns>
        public static List<IOChannelModuleDescription> ReadModuleIoChannelInfo(List<IDeviceObject> lModuleList)
        {
            var moduleIoChannelList = new List<IOChannelModuleDescription>();

            // Reads each module's IO channels into descriptions: one pass over outputs and one
            // over inputs, walking channel ids from base + MODULE_CHANNEL_OFFSET + 1 in steps of 2
            // until one is missing. The returned list is index-aligned with lModuleList, which the
            // ConvertTo methods rely on.
            long lPDORx = MODULE_OUTPUTS + MODULE_CHANNEL_OFFSET + 1;

            var cvt = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            object objValue = null;
            TypeClass typeClass = default(TypeClass);

            for (int kk = 0; kk < 2; kk++)
            {
                if (kk == 1)
                {
                    lPDORx = MODULE_INPUTS + MODULE_CHANNEL_OFFSET + 1;
                }

                for (int ll = 0; ll < lModuleList.Count; ll++)
                {
                    IDeviceObject mod = lModuleList[ll];

                    IOChannelModuleDescription ioChannelModuleDescription = null;
                    if (kk == 0)
                    {
                        ioChannelModuleDescription = new IOChannelModuleDescription();
                    }
                    else
                    {
                        // The input pass reuses the description created for the same list position
                        // in the output pass.
                        ioChannelModuleDescription = moduleIoChannelList[ll];
                    }

                    long lTemp = lPDORx;
                    for (IConnector module = CANHelper.GetCANModuleConnector(mod); module.HostParameterSet.Contains(lTemp); lTemp += 2)
                    {
                        var ioChanDescription = new ExtendedIOChannelDescription();
                        IDataElement par = (IDataElement)module.HostParameterSet.GetParameter(lTemp);

                        uint uiBitSize = 0;

                        try
                        {
                            // The bit size comes from the preceding mapping parameter's start and
                            // end bits; a parse failure leaves it 0.
                            IDataElement par2 = (IDataElement)module.HostParameterSet.GetParameter(lTemp - 1);
                            cvt.GetLiteralValue(par2.SubElements[CANConstants.CAN_PARAMETER_PDO_STARTBIT].Value, ref objValue, ref typeClass);
                            uint start = Convert.ToUInt32(objValue);
                            cvt.GetLiteralValue(par2.SubElements[CANConstants.CAN_PARAMETER_PDO_ENDBIT].Value, ref objValue, ref typeClass);
                            uint end = Convert.ToUInt32(objValue);
                            uiBitSize = end - start + 1;
                        }
                        catch
                        {
                        }

                        ioChanDescription.uiBitSize = uiBitSize;
                        ioChanDescription.stName = par.VisibleName;
                        ioChanDescription.stDescription = par.Description;

                        try
                        {
                            ioChanDescription.stDataType = par.BaseType;
                        }
                        catch
                        {
                        }

                        ioChanDescription.stUserComment = par.UserComment;
                        // Only the first variable mapping of the channel is kept.
                        if (((ICollection)par.IoMapping.VariableMappings).Count > 0)
                        {
                            ioChanDescription.stVariableName = par.IoMapping.VariableMappings[0].Variable;
                            ioChanDescription.bMapToExistingVariable = !par.IoMapping.VariableMappings[0].CreateVariable;
                            ioChanDescription.bContainsChannelVariables = true;
                        }
                        ioChanDescription.SubElements = new SubElementsList();

                        if (par.HasSubElements)
                        {
                            int iCounter = 0;
                            foreach (IDataElement dataElem in (IEnumerable)par.SubElements)
                            {
                                var subElemDesc = new SubElementsDescription();

                                subElemDesc.stName = dataElem.VisibleName;
                                subElemDesc.stDescription = dataElem.UserComment;

                                try
                                {
                                    subElemDesc.stDatatype = dataElem.BaseType;
                                }
                                catch
                                {
                                }

                                // Only sub-elements with a variable are stored, at their position,
                                // so GetSubElement returns null for the others.
                                if (((ICollection)dataElem.IoMapping.VariableMappings).Count > 0)
                                {
                                    ioChanDescription.bContainsChannelVariables = true;
                                    subElemDesc.stVariableName = dataElem.IoMapping.VariableMappings[0].Variable;
                                    subElemDesc.bMapToExistingVariable = !dataElem.IoMapping.VariableMappings[0].CreateVariable;

                                    // set the Subelement only if necessary
                                    ioChanDescription.SubElements.SetSubElement(iCounter, subElemDesc);
                                }

                                iCounter++;
                            }
                        }

                        if (kk == 0)
                        {
                            ioChannelModuleDescription.lOutputs.Add(ioChanDescription);
                        }
                        else
                        {
                            ioChannelModuleDescription.lInputs.Add(ioChanDescription);
                        }
                    }

                    if (kk == 0)
                    {
                        moduleIoChannelList.Add(ioChannelModuleDescription);
                    }
                }
            }
            return moduleIoChannelList;
        }

        /// <summary>
        /// Shared signature of the two auto-mapping builders so GetAutoPDOMapping can choose one
        /// and call it twice.
        /// </summary>
        private delegate List<PDO> AutoMappingFunction(IConnector con, ObjectDictionary OD, bool bReceivePDO, int iMaxPDOCount);

        /// <summary>
        /// Reloads the stored PDOs and, when auto-configuration is enabled or bForce is set, builds
        /// a new set from the EDS. If the new set differs in indices, COB-IDs or mappings, the
        /// stored communication data is merged in, the new list replaces _pdoParameter, and the
        /// device is saved with SaveToConfig, CreateIOMapping and SDO generation before the object
        /// is committed.
        /// </summary>
        public void CreateAutoConfig(bool bForce)
        {
            List<PDO> newPDOs = null;

            var helper = new EDSFileHelper(Device.MetaObject);

            // Loading first also refreshes _bAutoConfig and the PDO maximum that the auto-mapping
            // builders use.
            LoadPDOFromConfig();

            if (!bForce && !_bAutoConfig)
            {
                return;
            }

            newPDOs = GetAutoPDOMapping(helper);

            if (newPDOs != null)
            {
                // An unchanged set leaves the device untouched, so repeated calls do not modify
                // the object.
                if (!ComparePDOConfig(newPDOs, _pdoParameter))
                {
                    //copy pdodata - we dont want to change them here -> just merge
                    MergePdoConfig(newPDOs, _pdoParameter);
                    _pdoParameter = newPDOs; // copy the new settings

                    IMetaObject metaObj = null;

                    bool bShouldSet = false;

                    try
                    {
                        // A device already held for modification is used as is; otherwise it is
                        // fetched for modification here, and bShouldSet records that this method
                        // did so.
                        if (Device.MetaObject != null && Device.MetaObject.IsToModify)
                        {
                            metaObj = Device.MetaObject;
                            bShouldSet = false;
                        }
                        else
                        {
                            metaObj = SystemInstances.ObjectMgr.GetObjectToModify(Device.MetaObject.ProjectHandle, Device.MetaObject.ObjectGuid);
                            bShouldSet = true;
                        }

                        if (metaObj != null)
                        {
                            IDeviceObject toModify = metaObj.Object as IDeviceObject;

                            IConnector con = CANHelper.GetRemoteDeviceConnector(toModify);

                            if (con != null)
                            {
                                SaveToConfig(con);
                                CreateIOMapping(con);
                            }

                            //create dynamic sdos
                            SDOHelper sdoHelper = new SDOHelper(toModify, false, helper);
                            sdoHelper.GenerateAndSaveSDOs();
                            //save changes

                            SystemInstances.ObjectMgr.SetObject(metaObj, bShouldSet, null);
                        }
                    }
                    catch
                    {
                        // When an exception occurs, an object fetched here is handed back through
                        // SetObject with false instead of being committed.
                        if (metaObj != null && metaObj.IsToModify)
                        {
                            if (bShouldSet)
                            {
                                SystemInstances.ObjectMgr.SetObject(metaObj, false, null);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds an automatic PDO list for modular EDS files only, using either the profile-based
        /// or the mapping-object-based builder, then assigns COB-IDs through SetAutomaticCOBIDs.
        /// Returns null when the device, EDS or dictionary is unavailable or the builder returns
        /// null.
        /// </summary>
        private List<PDO> GetAutoPDOMapping(EDSFileHelper edshelper)
        {
            List<PDO> newPDOs = null;
            IConnector con = CANHelper.GetRemoteDeviceConnector(Device);
 
            if (con == null || edshelper == null || edshelper.EDSFile == null || edshelper.EDSFile.HasModules == false)
            {
                return null;
            }

            ObjectDictionary OD = edshelper.CreateObjectDirectory();

            bool bUseProfile = CANopenCustomization.ProfileBasedAutoPDOMapping;

            AutoMappingFunction AutoMapDelegate = null;

            if (OD == null)
            {
                return null;
            }

            if (bUseProfile)
            {
                AutoMapDelegate = CreateAutoPDOMappingWithProfile;

                // With profile mapping enabled, a device whose object 0x1000 value has 0 in its
                // low 16 bits falls back to the mapping-object builder.
                SDO sdo = OD.GetObject(0x1000, 0);
                if (sdo != null)
                {
                    String strTemp = sdo.sValue;
                    if (!String.IsNullOrWhiteSpace(strTemp))
                    {
                        IConverterFromIEC cvt = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                        object objVal = null;
                        TypeClass tpCls = default(TypeClass);
                        cvt.GetInteger(strTemp, ref objVal, ref tpCls);

                        try
                        {
                            uint uiDeviceProfile = Convert.ToUInt32(objVal);

                            uiDeviceProfile = (ushort)uiDeviceProfile;
                            if (uiDeviceProfile == 0)
                            {
                                AutoMapDelegate = CreateAutoPDOMapping;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            else
            {
                AutoMapDelegate = CreateAutoPDOMapping;
            }

            newPDOs = AutoMapDelegate(con, OD, _bReceivePDO, GetMaxNumberOfPDO);
            if (newPDOs == null)
            {
                return null;
            }

            if (_bReceivePDO)
            {
                SetAutomaticCOBIDs(Device, newPDOs);
            }
            else
            {
                List<PDO> extraPDOs = null;
                List<PDO> unionist = new List<PDO>();

                foreach (var item in newPDOs)
                {
                    // When any new transmit PDO fails CobIDHelper.CheckPDOCobID, the builder runs
                    // a second time and SetAutomaticCOBIDs runs on that list and on the union of
                    // both lists; the loop stops after the first such PDO.
                    if (!CobIDHelper.CheckPDOCobID(item.pdodata.uiCobID))
                    {
                        extraPDOs = AutoMapDelegate(con, OD, false, GetMaxNumberOfPDO);
                        SetAutomaticCOBIDs(Device, extraPDOs);

                        unionist.AddRange(extraPDOs);
                        unionist.AddRange(newPDOs);

                        SetAutomaticCOBIDs(Device, unionist);
                        break;
                    }
                }
            }

            return newPDOs;
        }

        /// <summary>
        /// Gives every PDO that fails CobIDHelper.CheckPDOCobID a suggested COB-ID. The comparison
        /// list is built once, on the first failing PDO: all COB-IDs known to the CANopen manager
        /// plus the new PDOs, minus entries named after this device. Example: a suggestion of 0x1AB
        /// becomes uiCobID 0x1AB and the text "16#1ab".
        /// </summary>
        private static void SetAutomaticCOBIDs(IDeviceObject device, List<PDO> pdos)
        {
            List<PDO> pdoList = null;

            foreach (var item in pdos)
            {
                if (!CobIDHelper.CheckPDOCobID(item.pdodata.uiCobID))
                {
                    if (pdoList == null)
                    {
                        pdoList = CobIDHelper.GetAllCobID(CANHelper.GetCanOpenManagerDevice(device));
                        pdoList.AddRange(pdos);
                        for (int iCounter = 0; iCounter < pdoList.Count; iCounter++)
                        {
                            if (pdoList[iCounter].stDeviceName == device.MetaObject.Name)
                            {
                                pdoList.RemoveAt(iCounter);
                                iCounter--;
                            }
                        }
                    }
                    if (pdoList != null)
                    {
                        CobIDHelper.FindSuggestedCobId(item, pdoList);
                        item.pdodata.uiCobID = item.uiSuggestedCobID;
                        item.stGenericCobID = "16#" + item.uiSuggestedCobID.ToString("x");
                    }
                }
            }
        }

        /// <summary>
        /// Creates a PDO for zero-based number iPDOIdx with communication index 0x1400 + n or
        /// 0x1800 + n and fills it from the dictionary; returns null when the number reaches
        /// iMaxNumberOfPDO, which limits the auto-mapping builders. Example: receive number 2 gives
        /// 0x1402.
        /// </summary>
        public static PDO CreateNewPdo(IConnector con, ObjectDictionary OD, int iPDOIdx, int iMaxNumberOfPDO, bool bReceivePDO)
        {
            if (con == null)
            {
                return null;
            }

            PDO newPDO = null;

            if (iPDOIdx < iMaxNumberOfPDO)
            {
                newPDO = new PDO();
                newPDO.pdodata = new PDOData();
                int iCommunicationObjectIdx;

                if (bReceivePDO)
                {
                    iCommunicationObjectIdx = 0x1400 + iPDOIdx;
                }
                else
                {
                    iCommunicationObjectIdx = 0x1800 + iPDOIdx;
                }

                newPDO.uiPDOIndex = (uint)iCommunicationObjectIdx;
                FillPDOData(con, OD, newPDO);
            }
            return newPDO;
        }

        /// <summary>
        /// Fills a new PDO's communication data from the dictionary: the generic COB-ID from
        /// subindex 1's default, inhibit and event availability from the highest subindex in
        /// subindex 0, the values from subindices 3 and 5, the transmission type and its limits
        /// from subindex 2, then the COB-ID through CobIDHelper. Returns false, leaving the PDO
        /// partly filled, when any required lookup throws.
        /// </summary>
        private static bool FillPDOData(IConnector con, ObjectDictionary OD, PDO pdo)
        {
            if (con == null || OD == null)
            {
                return false;
            }

            var cvt = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            var cvt2 = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

            object objValue = null;
            TypeClass isType = default(TypeClass);

            try
            {
                string Value;

                int iCommunicationObjectIdx = (int)pdo.uiPDOIndex;

                //SubIndex 1 => CobId
                //Not every EDS-file has a default-cob-id defined in the subindex 1
                //if the defaultcob-id is undefined we double-check all GENERIC-COBID-DEFAULT nodes in the xml
                //subject to the defined node, the cob-id is created for the pdo
                SDO sdo;

                // A null result here makes the dereference throw, which the outer catch turns into
                // false.
                sdo = OD.GetObject(iCommunicationObjectIdx, 0x01);
                Value = sdo.sDefault.ToUpperInvariant();

                if (!String.IsNullOrWhiteSpace(Value))
                {
                    pdo.stGenericCobID = String.Empty;
                    // Only the low 16 bits of the calculated value are kept; a nonzero result
                    // becomes "$NODEID+" followed by its hex text, and zero leaves the generic
                    // COB-ID empty.
                    uint uiCobID = CobIDHelper.CalcCobID(Value);
                    uiCobID = uiCobID & 0xFFFF;
                    if (uiCobID != 0)
                    {
                        Value = cvt2.GetInteger(uiCobID, TypeClass.UInt);
                        pdo.stGenericCobID = "$NODEID+";
                        pdo.stGenericCobID += Value;
                    }
                }

                sdo = OD.GetObject(iCommunicationObjectIdx, 0x00);

                cvt.GetInteger(sdo.sDefault, ref objValue, ref isType);

                // Example: a highest subindex of 5 enables both inhibit time and event timer, 3 or
                // 4 only inhibit time, 2 neither.
                int iHighestSubIndex = Convert.ToInt32(objValue);
                if (iHighestSubIndex > 2)
                {
                    pdo.pdodata.bPDOInhibitTimeAvailable = true;

                    //Subindex 3 => Inhibit Time
                    sdo = OD.GetObject(iCommunicationObjectIdx, 0x03);
                    if (sdo != null)
                    {
                        try
                        {
                            cvt.GetInteger(sdo.sValue, ref objValue, ref isType);
                            pdo.pdodata.uiInhibitTime = Convert.ToUInt32(objValue);
                        }
                        catch
                        {
                        }
                    }
                }

                if (iHighestSubIndex == 5)
                {
                    pdo.pdodata.bPDOEventTimerAvailable = true;

                    //Subindex 5 => Event Time
                    sdo = OD.GetObject(iCommunicationObjectIdx, 0x05);
                    if (sdo != null)
                    {
                        try
                        {
                            cvt.GetInteger(sdo.sValue, ref objValue, ref isType);
                            pdo.pdodata.uiEventTimer = Convert.ToUInt32(objValue);
                        }
                        catch
                        {
                        }
                    }
                }

                //Subindex 2 => transmission type
                sdo = OD.GetObject(iCommunicationObjectIdx, 0x02);
                if (sdo != null)
                {
                    try
                    {
                        cvt.GetInteger(sdo.sValue, ref objValue, ref isType);
                        pdo.pdodata.usTransmissionType = Convert.ToUInt16(objValue);
                    }
                    catch
                    {
                        // 0xFF is the fallback transmission type both when subindex 2 is missing
                        // and when its value does not convert.
                        pdo.pdodata.usTransmissionType = 0xFF;
                    }

                    try
                    {
                        if (!String.IsNullOrEmpty(sdo.sLowLimit))
                        {
                            cvt.GetInteger(sdo.sLowLimit, ref objValue, ref isType);
                            pdo.pdodata.uiTransmissionMinValue = Convert.ToUInt32(objValue);
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        if (!String.IsNullOrEmpty(sdo.sHighLimit))
                        {
                            cvt.GetInteger(sdo.sHighLimit, ref objValue, ref isType);
                            pdo.pdodata.uiTransmissionMaxValue = Convert.ToUInt32(objValue);
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    pdo.pdodata.usTransmissionType = 0xFF;
                }

                // Computes the numeric COB-ID from the connector after the generic text is set
                // above.
                CobIDHelper.CalcCobID(con, pdo);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// For each device profile entry of the direction, takes the first listed object present in
        /// the dictionary and packs its mappable subindices (except 0) into PDOs of at most 64
        /// bits, starting a new PDO when the next object would overflow. Once CreateNewPdo returns
        /// null because the maximum is reached, further objects are dropped. Returns null for
        /// non-modular EDS files.
        /// </summary>
        private static List<PDO> CreateAutoPDOMappingWithProfile(IConnector con, ObjectDictionary OD, bool bReceivePDO, int iMaxPDOCount)
        {
            List<PDO> newPDOs = null;

            if (OD.EDSFile != null && OD.EDSFile.HasModules && OD.EDSFile.Modules.Count > 0)
            {
                newPDOs = new List<PDO>();

                List<DeviceProfile.DeviceProfileEntry> profiles;

                if (bReceivePDO)
                {
                    profiles = DeviceProfile.lOutputDeviceProfiles;
                }
                else
                {
                    profiles = DeviceProfile.lInputDeviceProfiles;
                }

                foreach (var item in profiles)
                {
                    ArrayList listObj = null;

                    foreach (int iByte in item.lObjectList)
                    {
                        listObj = OD.GetObject(iByte);
                        if (listObj != null && listObj.Count > 0)
                        {
                            break;
                        }
                        listObj = null;
                    }

                    if (listObj != null)
                    {
                        PDO pdo = CreateNewPdo(con, OD, newPDOs.Count, iMaxPDOCount, bReceivePDO);

                        foreach (SDO sdo in listObj)
                        {
                            if (sdo.usSubIndex != 0x00)
                            {
                                uint uiNoOfBits = 0;

                                if (sdo.ExtendedObjectInfo != null)
                                {
                                    // Extended module objects use their current bit size, which
                                    // can differ from the dictionary size.
                                    uiNoOfBits = sdo.ExtendedObjectInfo.uiCurrentBitSize;
                                }
                                else
                                {
                                    uiNoOfBits = sdo.uiBitSize;
                                }

                                if (sdo.bIsMappable && uiNoOfBits > 0)
                                {
                                    // Example: objects of 32, 16 and 32 bits give a first PDO of
                                    // 48 bits; the third would make 80, so it starts the next PDO.
                                    if (pdo != null && pdo.PDOBitLength + uiNoOfBits > 64)
                                    {
                                        if (pdo != null)
                                        {
                                            newPDOs.Add(pdo);
                                        }

                                        pdo = CreateNewPdo(con, OD, newPDOs.Count, iMaxPDOCount, bReceivePDO);
                                    }

                                    var pdomapping = new PDOMapping();
                                    pdomapping.uiIndex = sdo.uiIndex;
                                    pdomapping.usSubIndex = sdo.usSubIndex;
                                    pdomapping.stName = sdo.sName;
                                    pdomapping.uiLength = uiNoOfBits;
                                    pdomapping.usStartbit = 0;
                                    pdomapping.usEndbit = (ushort)(uiNoOfBits - 1);

                                    if (pdo != null)
                                    {
                                        pdo.pdomapping.Add(pdomapping);
                                    }
                                }
                            }
                        }

                        // The last PDO of each profile entry is added even when partly filled, so
                        // each entry starts a fresh PDO.
                        if (pdo != null)
                        {
                            newPDOs.Add(pdo);
                        }
                    }
                }
            }
            return newPDOs;
        }

        /// <summary>
        /// Reads the EDS mapping objects of the direction, 0x1600 to 0x17FF or 0x1A00 to 0x1BFF,
        /// from the sorted object list. Each subindex value is decoded into index, subindex and
        /// length, mappable targets become mapping entries, and every object with at least one
        /// entry becomes a PDO whose number is its offset from the base.
        /// </summary>
        private List<PDO> CreateAutoPDOMapping(IConnector con, ObjectDictionary OD, bool bReceivePDO, int iMaxPDOCount)
        {
            IConverterFromIEC cvt = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            List<PDO> newPDOs = new List<PDO>();

            if (OD.EDSFile != null && OD.EDSFile.HasModules && OD.EDSFile.Modules.Count > 0)
            {
                int iPDOIndex;

                if (_bReceivePDO)
                {
                    iPDOIndex = 0x1600;
                }
                else
                {
                    iPDOIndex = 0x1A00;
                }

                foreach (ArrayList listObj in OD.SortedObjectList)
                {
                    if (listObj.Count == 0)
                    {
                        continue;
                    }

                    // The object list is sorted, so the walk ends after the last mapping object of
                    // the range.
                    if ((long)((SDO)listObj[0]).uiIndex > iPDOIndex + 511)
                    {
                        break;
                    }

                    if ((long)((SDO)listObj[0]).uiIndex >= iPDOIndex)
                    {
                        int iCobId = (int)((SDO)listObj[0]).uiIndex;

                        var pdomapping = new List<PDOMapping>();

                        foreach (SDO sdo in listObj)
                        {
                            uint uiNoOfBits = 0;
                            int tempIdx = 0;
                            byte tempSubIdx = 0;
                            byte tempLen = 0;

                            if (sdo.usSubIndex != 0x00)
                            {
                                // The first empty or zero entry ends the object's mapping list, as
                                // later subindices are treated as unused.
                                if (String.IsNullOrWhiteSpace(sdo.sValue))
                                {
                                    break;
                                }

                                object objValue = null;
                                TypeClass isType = default(TypeClass);

                                cvt.GetInteger(sdo.sValue, ref objValue, ref isType);
                                uiNoOfBits = Convert.ToUInt32(objValue);

                                if (uiNoOfBits == 0)
                                {
                                    break;
                                }

                                // Entry layout: bits 0 to 7 length, 8 to 15 subindex, 16 to 31
                                // index. Example: 0x60000108 gives index 0x6000, subindex 1,
                                // length 8.
                                tempLen = (byte)uiNoOfBits;
                                tempSubIdx = (byte)(uiNoOfBits >> 8);
                                tempIdx = (int)(uiNoOfBits >> 16);

                                SDO sdo2 = OD.GetObject(tempIdx, tempSubIdx);

                                if (sdo2 != null && sdo2.bIsMappable && tempLen > 0)
                                {
                                    var pdomap = new PDOMapping();
                                    pdomap.uiIndex = (uint)tempIdx;
                                    pdomap.usSubIndex = tempSubIdx;
                                    pdomap.stName = sdo2.sName;
                                    pdomap.uiLength = tempLen;
                                    pdomap.usStartbit = 0;
                                    pdomap.usEndbit = (ushort)(tempLen - 1);
                                    pdomapping.Add(pdomap);
                                }
                            }
                        }

                        if (pdomapping.Count > 0)
                        {
                            // Example: mapping object 0x1A02 gives PDO number 2, so communication
                            // index 0x1802.
                            PDO newPdo = CreateNewPdo(con, OD, iCobId - iPDOIndex, GetMaxNumberOfPDO, _bReceivePDO);
                            if (newPdo != null)
                            {
                                newPdo.pdomapping.AddRange(pdomapping);

                                newPDOs.Add(newPdo);
                            }
                        }
                    }
                }
            }
            return newPDOs;
        }

        /// <summary>
        /// Returns true only when both lists have the same count and, position by position, the
        /// same index, generic COB-ID, numeric COB-ID, mapping count and mapping index, subindex
        /// and length; order differences count as changes, and other communication settings are
        /// ignored.
        /// </summary>
        private bool ComparePDOConfig(List<PDO> pdo1, List<PDO> pdo2)
        {
            if (pdo1.Count != pdo2.Count)
            {
                return false;
            }

            for (int i = 0; i < pdo1.Count; i++)
            {
                PDO pdoindex1;
                PDO pdoindex2;
                try
                {
                    pdoindex1 = pdo1[i];
                    pdoindex2 = pdo2[i];
                }
                catch
                {
                    return false;
                }

                if (pdoindex1.uiPDOIndex != pdoindex2.uiPDOIndex)
                {
                    return false;
                }
                if (pdoindex1.stGenericCobID != pdoindex2.stGenericCobID)
                {
                    return false;
                }
                if (pdoindex1.pdodata.uiCobID != pdoindex2.pdodata.uiCobID)
                {
                    return false;
                }
                if (pdoindex1.uiNumberOfPdoMapping != pdoindex2.uiNumberOfPdoMapping)
                {
                    return false;
                }

                for (int ii = 0; ii < pdoindex1.pdomapping.Count; ii++)
                {
                    PDOMapping map1, map2;
                    try
                    {
                        map1 = pdoindex1.pdomapping[ii];
                        map2 = pdoindex2.pdomapping[ii];
                    }
                    catch
                    {
                        return false;
                    }

                    if (map1.uiIndex != map2.uiIndex)
                    {
                        return false;
                    }
                    if (map1.usSubIndex != map2.usSubIndex)
                    {
                        return false;
                    }
                    if (map1.uiLength != map2.uiLength)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For each new PDO with a matching index in the stored list, takes over the stored
        /// communication data so auto-configuration keeps user settings, then clears the invalid
        /// bit so the PDO is treated as valid.
        /// </summary>
        private void MergePdoConfig(List<PDO> pdo1, List<PDO> pdo2)
        {
            foreach (PDO pdonew in pdo1)
            {
                foreach (PDO pdooriginal in pdo2)
                {
                    if (pdooriginal.uiPDOIndex == pdonew.uiPDOIndex)
                    {
                        pdonew.pdodata = pdooriginal.pdodata;
                        pdonew.pdodata.uiCobID &= (pdonew.pdodata.uiCobID & ~COBID_INVALID_FLAG);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the download flag on the device's mapping parameters of both directions, PDO by
        /// PDO, and on each given module's channel count and mapping parameters. When enabling,
        /// PDOs whose COB-ID has the invalid bit keep their mappings non-downloaded. Slots lie
        /// 0x1000 apart and mapping entries 0x10 apart.
        /// </summary>
        private static void SetPDOMappingDownloadFlag(IDeviceObject deviceToModify, List<IDeviceObject> lModulesToModify, bool bDownload)
        {
            var cvt = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            IConnector conductor = null;
            IDeviceObject deviceToWorkWith = deviceToModify;
            conductor = CANHelper.GetRemoteDeviceConnector(deviceToWorkWith);

            const int c_iTX = 0;

            //Loop the PDOs and set the download flag for all available mappings
            for (int i = 0; i < 2; i++)
            {
                long lStart;
                long lStartMapping;

                if (i == c_iTX)
                {
                    lStart = CANConstants.CAN_PDOTRANSMIT_START_ADDRESS;
                    lStartMapping = CANConstants.CAN_PDOTRANSMIT_MAPPING_START_ADDRESS;
                }
                else
                {
                    lStart = CANConstants.CAN_PDORECEIVE_START_ADDRESS;
                    lStartMapping = CANConstants.CAN_PDORECEIVE_MAPPING_START_ADDRESS;
                }

                //Get all PDO
                for (int ii = 0; ii < 0x1ff; ii++)
                {
                    var l1 = lStart + 0x1000 * ii;
                    if (conductor.HostParameterSet.Contains(l1))
                    {
                        bool bValid = true;

                        bool bLoopDownloadMapping = bDownload;

                        try
                        {
                            var pdoParam = (IDataElement)conductor.HostParameterSet.GetParameter(l1);

                            if (pdoParam.SubElements.Contains(CANConstants.CAN_PARAMETER_PDO_COBID))
                            {
                                var stTemp = pdoParam.SubElements[CANConstants.CAN_PARAMETER_PDO_COBID].Value;

                                if (!String.IsNullOrWhiteSpace(stTemp))
                                {
                                    uint pdoCobId = 0;
                                    object objValue = null;
                                    TypeClass isType = default(TypeClass);

                                    cvt.GetInteger(stTemp, ref objValue, ref isType);
                                    pdoCobId = Convert.ToUInt32(objValue);
                                    bValid = (pdoCobId & COBID_INVALID_FLAG) == 0;
                                }
                            }
                        }
                        catch
                        {

                        }

                        // A COB-ID that is missing or fails to parse leaves the PDO treated as
                        // valid.
                        if (!bValid)
                        {
                            if (bDownload)
                            {
                                bLoopDownloadMapping = false;
                            }
                        }

                        //Now Loop all mapping for this PDO
                        int iMappingLoop = 0;
                        // The loop ends at the first missing mapping id.
                        while (ii < 0x1ff)
                        {
                            var mappingParamId = lStartMapping + 0x1000 * ii + 0x10 * iMappingLoop;

                            if (!conductor.HostParameterSet.Contains(mappingParamId))
                            {
                                break;
                            }

                            var param = conductor.HostParameterSet.GetParameter(mappingParamId) as IParameter4;
                            param.SetDownload(bLoopDownloadMapping);

                            iMappingLoop++;
                        }
                    }

                }
            }

            if (lModulesToModify == null)
            {
                return;
            }

            //Now for each module loop
            foreach (var item in lModulesToModify)
            {
                var moduleConductor = CANHelper.GetCANModuleConnector(item);

                for (int i = 0; i < 2; i++)
                {
                    long lStart;

                    if (i == c_iTX)
                    {
                        if (moduleConductor.HostParameterSet.Contains(MODULE_OUTPUTS))
                        {
                            var param = moduleConductor.HostParameterSet.GetParameter(MODULE_OUTPUTS) as IParameter4;
                            param.SetDownload(bDownload);
                        }
                        lStart = MODULE_OUTPUTS + MODULE_CHANNEL_OFFSET;
                    }
                    else
                    {
                        if (moduleConductor.HostParameterSet.Contains(MODULE_INPUTS))
                        {
                            var param = moduleConductor.HostParameterSet.GetParameter(MODULE_INPUTS) as IParameter4;
                            param.SetDownload(bDownload);
                        }
                        lStart = MODULE_INPUTS + MODULE_CHANNEL_OFFSET;
                    }

                    //Get all PDO-Mappings
                    long lTemp = lStart;
                    // Walks only the even ids from base + MODULE_CHANNEL_OFFSET, which are the
                    // per-channel mapping parameters, until one is missing.
                    while (moduleConductor.HostParameterSet.Contains(lTemp))
                    {
                        var param = moduleConductor.HostParameterSet.GetParameter(lTemp) as IParameter4;
                        param.SetDownload(bDownload);

                        lTemp += 2;
                    }
                }
            }
        }

        public static void ConvertTo03050000(IDeviceObject deviceToModify, List<IDeviceObject> lModulesToModify)
        {
            var newCanFileVersion = new System.Version("3.5.0.0");
            var helper = new EDSFileHelper(deviceToModify.MetaObject);
            IConnector conductor = CANHelper.GetRemoteDeviceConnector(deviceToModify);

            SetPDOMappingDownloadFlag(deviceToModify, lModulesToModify, true);

            //01.02.2012: Information about the channels of the modules is required, because they contain bit-mappings
            //Thats why we remember this information before launching the convertion-process
            //And reenter the information into the re-created bit-mappings..
            //The mappings will be re-created as bit-wide-mappings because the required information is not created by the coco-files
            if (lModulesToModify != null)
            {
                List<IOChannelModuleDescription> moduleIoChannelList = null;

                moduleIoChannelList = ReadModuleIoChannelInfo(lModulesToModify);

                //recalculate the config:

                //PDOList
                var pdoHelper = new PDOHelper(true, deviceToModify, helper);
                pdoHelper.LoadPDOFromConfig();
                pdoHelper.SaveToConfig(conductor, true, newCanFileVersion);

                //Save Modules
                pdoHelper.CreateIOMapping(conductor, lModulesToModify, true, true, newCanFileVersion);


                //PDOList
                var pdoHelper2 = new PDOHelper(false, deviceToModify, helper);
                pdoHelper2.LoadPDOFromConfig();
                pdoHelper2.SaveToConfig(conductor, true, newCanFileVersion);

                pdoHelper2.CreateIOMapping(conductor, lModulesToModify, true, true, newCanFileVersion);

                if (moduleIoChannelList != null)
                {
                    for (int ii = 0; ii < lModulesToModify.Count; ii++)
                    {
                        IDeviceObject modObj = lModulesToModify[ii];
                        IOChannelModuleDescription ioChannelModuleDesc = moduleIoChannelList[ii];
                        // Inputs are restored before outputs, each starting at its first IO
                        // channel id.
                        for (int mm = 0; mm < 2; mm++)
                        {
                            long lInstanceId = 0;
                            List<ExtendedIOChannelDescription> inputOrOutput = null;

                            //display sequence is like: DEVICE_INPUTS, DEVICE_OUTPUTS
                            if (mm == 0)
                            {
                                if (ioChannelModuleDesc.lInputs.Count > 0)
                                {
                                    lInstanceId = MODULE_INPUTS + MODULE_CHANNEL_OFFSET + 1;
                                    inputOrOutput = ioChannelModuleDesc.lInputs;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (ioChannelModuleDesc.lOutputs.Count > 0)
                                {
                                    lInstanceId = MODULE_OUTPUTS + MODULE_CHANNEL_OFFSET + 1;
                                    inputOrOutput = ioChannelModuleDesc.lOutputs;
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            ExtendedIOChannelDescription dsc = null;
                            for (int iChannelNo = 0; iChannelNo < inputOrOutput.Count; iChannelNo++)
                            {
                                bool bAbort = false;
                                IConnector moduleConnector = CANHelper.GetCANModuleConnector(modObj);
                                IParameter param = moduleConnector.HostParameterSet.GetParameter(lInstanceId);
                                dsc = inputOrOutput[iChannelNo];

                                if (param == null)
                                {
                                    break;
                                }

                                string stTargetType = String.Empty;
                                try
                                {
                                    stTargetType = (param as IDataElement).BaseType.ToUpperInvariant();
                                }
                                catch
                                {

                                }

                                //a former multi-bit channel is now split into single bit channels
                                if (stTargetType.ToUpperInvariant().Equals("BIT") && !dsc.stDataType.ToUpperInvariant().Equals("BIT"))
                                {
                                    for (int iBit = 0; iBit < dsc.uiBitSize; iBit++)
                                    {
                                        SubElementsDescription subElemDesc = dsc.SubElements.GetSubElement(iBit);

                                        if (param == null)
                                        {
                                            param = moduleConnector.HostParameterSet.GetParameter(lInstanceId);
                                            if (param == null)
                                            {
                                                bAbort = true;
                                                break;
                                            }

                                            try
                                            {
                                                stTargetType = (param as IDataElement).BaseType.ToUpperInvariant();
                                            }
                                            catch
                                            {
                                            }

                                            if (!stTargetType.ToUpperInvariant().Equals("BIT"))
                                            {
                                                break;
                                            }
                                        }

                                        if (subElemDesc != null && !String.IsNullOrEmpty(subElemDesc.stVariableName))
                                        {
                                            (param as IDataElement).IoMapping.VariableMappings.AddMapping(subElemDesc.stVariableName, !subElemDesc.bMapToExistingVariable);
                                        }

                                        param = null;
                                        lInstanceId = lInstanceId + 2;
                                    }
                                }
                                else
                                {
                                    // Channels whose shape did not change keep their regenerated
                                    // mappings and are only skipped.
                                    lInstanceId = lInstanceId + 2;
                                }

                                if (bAbort)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void ConvertTo03050100(IDeviceObject deviceToModify, List<IDeviceObject> lModulesToModify)
        {
            System.Version FILE_VERSION_3_05_01_00 = new System.Version("3.5.1.0");
            List<IOChannelModuleDescription> moduleIoChannelList = null;
            IConnector conductor = CANHelper.GetRemoteDeviceConnector(deviceToModify);

            //1. set all PDO Mappings to non download.. since they will be re-written
            SetPDOMappingDownloadFlag(deviceToModify, lModulesToModify, false);

            //2. if canopen device enable flag for bit-channels 
            var canMgrDevice = CANHelper.GetCanOpenManagerDevice(deviceToModify) as IDeviceObject11;

            // Bit channels are enabled on the device only when the CANopen manager has them
            // enabled, while modules always get them.
            if ((canMgrDevice != null) && (canMgrDevice.CreateBitChannels))
            {
                if (deviceToModify is IDeviceObject11)
                {
                    (deviceToModify as IDeviceObject11).CreateBitChannels = true;
                }
            }

            if (lModulesToModify != null)
            {
                try
                {
                    foreach (IDeviceObject objMod in lModulesToModify)
                    {
                        if (objMod is IDeviceObject11)
                        {
                            (objMod as IDeviceObject11).CreateBitChannels = true;
                        }

                    }
                }
                catch
                {
                }

                if (lModulesToModify.Count > 0)
                {
                    moduleIoChannelList = ReadModuleIoChannelInfo(lModulesToModify);
                }
            }

            object objValueRead = null;
            TypeClass tpClsRead = default(TypeClass);

            var helper = new EDSFileHelper(deviceToModify.MetaObject);

            //OK now we recalculate the config for the host.. do it for PDO-RX
            PDOHelper recalcPDORECPDOHelper = new PDOHelper(true, deviceToModify, helper);
            recalcPDORECPDOHelper.LoadPDOFromConfig();
            recalcPDORECPDOHelper.SaveToConfig(conductor, true, FILE_VERSION_3_05_01_00);
            recalcPDORECPDOHelper.CreateIOMapping(conductor, lModulesToModify, true, true, FILE_VERSION_3_05_01_00);

            // do it for PDO-TX
            PDOHelper recalcPDOTXPDOHelper = new PDOHelper(false, deviceToModify, helper);
            recalcPDOTXPDOHelper.LoadPDOFromConfig();
            recalcPDOTXPDOHelper.SaveToConfig(conductor, true, FILE_VERSION_3_05_01_00);
            recalcPDOTXPDOHelper.CreateIOMapping(conductor, lModulesToModify, true, true, FILE_VERSION_3_05_01_00);


            //Now the info which bits to which variables/elements/iochannels were mapped is transmitted into new io-channels

            if (moduleIoChannelList != null)
            {
                IConverterFromIEC cvt = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                for (int ii = 0; ii < lModulesToModify.Count; ii++)
                {
                    IDeviceObject modObj = lModulesToModify[ii];
                    IConnector module = CANHelper.GetCANModuleConnector(modObj);
                    var ioChannelModuleDesc = moduleIoChannelList[ii];
                    for (int mm = 0; mm < 2; mm++)
                    {
                        long lInstanceId = 0;
                        List<ExtendedIOChannelDescription> inputOrOutput = null;

                        //display sequence is like: DEVICE_INPUTS, DEVICE_OUTPUTS
                        if (mm == 0)
                        {
                            if (ioChannelModuleDesc.lInputs.Count > 0)
                            {
                                lInstanceId = MODULE_INPUTS + MODULE_CHANNEL_OFFSET + 1; //instanceSpecificIndex0(in)
                                inputOrOutput = ioChannelModuleDesc.lInputs;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (ioChannelModuleDesc.lOutputs.Count > 0)
                            {
                                lInstanceId = MODULE_OUTPUTS + MODULE_CHANNEL_OFFSET + 1; //instanceSpecificIndex0(out)                            
                                inputOrOutput = ioChannelModuleDesc.lOutputs;
                            }
                            else
                            {
                                break;
                            }
                        }

                        uint iChannelNo = 0;
                        // iChannelNo walks the saved descriptions while lInstanceId walks the new
                        // IO channels, so several old BIT descriptions can be consumed by one new
                        // channel.
                        while (module.HostParameterSet.Contains(lInstanceId))
                        {
                            if (iChannelNo >= inputOrOutput.Count)
                            {
                                break;
                            }

                            IParameter param = module.HostParameterSet.GetParameter(lInstanceId);

                            ExtendedIOChannelDescription dsc = inputOrOutput[(int)iChannelNo];

                            String stTargetType = String.Empty;
                            try
                            {
                                stTargetType = (param as IDataElement).BaseType.ToUpperInvariant();
                            }
                            catch
                            {

                            }

                            if (dsc.stDataType.ToUpperInvariant().Equals("BIT") && !stTargetType.Equals("BIT"))
                            {
                                UInt64 uiDriverSpecificRead = 0;
                                uint bitLength = 0;

                                if (param is IParameter13)
                                {
                                    var strDriver = (param as IParameter13).DriverSpecific;
                                    if (!String.IsNullOrEmpty(strDriver))
                                    {
                                        cvt.GetInteger(strDriver, ref objValueRead, ref tpClsRead);
                                        try
                                        {
                                            uiDriverSpecificRead = Convert.ToUInt64(objValueRead);
                                        }
                                        catch
                                        {
                                        }

                                        if (uiDriverSpecificRead != 0)
                                        {
                                            // The bit count comes from the DriverSpecific start
                                            // and end bytes. Example: 0x00020F08 gives 15 − 8 + 1
                                            // = 8 bits.
                                            bitLength = (uint)(((uiDriverSpecificRead & 0xFF00) >> 8) - (uiDriverSpecificRead & 0xFF) + 1);
                                        }
                                    }
                                }

                                if ((param as IDataElement).HasSubElements)
                                {
                                    // Sub-element k receives the variable of old bit channel
                                    // iChannelNo + k, stopping at the end of either list.
                                    for (int iSubElemLoop = 0; iSubElemLoop < bitLength; iSubElemLoop++)
                                    {
                                        if ((iSubElemLoop + iChannelNo) >= inputOrOutput.Count || iSubElemLoop >= ((ICollection)(param as IDataElement).SubElements).Count)
                                        {
                                            break;
                                        }

                                        dsc = inputOrOutput[(int)(iSubElemLoop + iChannelNo)];

                                        if (dsc.bContainsChannelVariables && !String.IsNullOrEmpty(dsc.stVariableName))
                                        {
                                            (param as IDataElement).SubElements[iSubElemLoop].IoMapping.VariableMappings.AddMapping(dsc.stVariableName, !dsc.bMapToExistingVariable);
                                        }
                                    }
                                }

                                // Skips past all old bit descriptions merged into this channel;
                                // when no DriverSpecific was read, bitLength is 0 and the
                                // description index does not advance.
                                iChannelNo = (uint)(iChannelNo + bitLength);
                            }
                            else
                            {
                                // Unchanged channels get the saved channel and sub-element
                                // variables only where none are mapped yet, so mappings kept by
                                // the rebuild win.
                                if (dsc.bContainsChannelVariables)
                                {
                                    if (((ICollection)(param as IDataElement).IoMapping.VariableMappings).Count == 0 && !String.IsNullOrEmpty(dsc.stVariableName))
                                    {
                                        (param as IDataElement).IoMapping.VariableMappings.AddMapping(dsc.stVariableName, !dsc.bMapToExistingVariable);
                                    }
                                    if ((param as IDataElement).HasSubElements && dsc.SubElements.HasElements)
                                    {
                                        for (int ij = 0; ij < ((ICollection)(param as IDataElement).SubElements).Count; ij++)
                                        {
                                            if (((ICollection)(param as IDataElement).SubElements[ij].IoMapping.VariableMappings).Count == 0)
                                            {
                                                var ioDesc = dsc.SubElements.GetSubElement(ij);
                                                if (ioDesc != null && !String.IsNullOrEmpty(ioDesc.stVariableName))
                                                {
                                                    (param as IDataElement).SubElements[ij].IoMapping.VariableMappings.AddMapping(ioDesc.stVariableName, !ioDesc.bMapToExistingVariable);
                                                }
                                            }
                                        }
                                    }
                                }
                                iChannelNo++;
                            }

                            lInstanceId = lInstanceId + 2;
                        }
                    }
                }
            }
        }
    }
}
