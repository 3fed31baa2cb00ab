/*
 * Builds one exported slave record from a slave device's configuration. GetSlaveSettings first
 * reads the host parameters of the slave's slave-type connectors and lays each input and output
 * parameter out in the process image. It then derives the sync manager, PDO, mailbox, CoE, SoE and
 * EoE settings and the init command list (state machine, EEPROM, identity checks, addresses, DC,
 * sync managers, FMMUs). It also builds the per-task cyclic data groups, adds the finished
 * EthercatSlaveData to _arrSlaveData and moves the shared image offsets on for the next slave. The
 * running input, output and mailbox offsets, the slave counter, the bus task Guid and the task
 * dictionary persist between calls, so the order in which slaves are passed decides their image
 * positions and, with auto configuration, their physical and auto-increment addresses.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using System.Text;
using PELTELOR.ElreVia.Ethercat.EtherCATConfigClass;

namespace PELTELOR.ElreVia.Ethercat
{
	public partial class EtherCATExportXML
	{
        /// <summary>
        /// Produces at most one EthercatSlaveData per call; iLastSlave and iPort are only copied
        /// into the record unchanged. Later stages read local tables (PDO list, sync manager and
        /// FMMU arrays) that the connector loop fills, so the order of the stages inside this
        /// method matters. It returns early without touching any shared state for excluded or
        /// disabled slaves. In auto configuration it also returns early, after undoing the slave
        /// count, when no product code was read. It throws ApplicationException when a namespaced
        /// device description is not installed.
        /// </summary>
        private void GetSlaveSettings(IDeviceObject slave, int iLastSlave, int iPort)
        {
            if (slave.Exclude || slave.Disable)
                return;

            // IsExcludedFromBuild is applied to the slave's meta object. A slave it reports is
            // skipped the same way as an excluded or disabled one, before the slave counter or any
            // offset changes.
            if (IsExcludedFromBuild(((IObject)slave).MetaObject))
                return;

            if (slave != null)
            {
                // The installed-device check runs only when the slave has a non-empty Namespace
                // and a device repository instance exists. Slaves whose Namespace is Guid.Empty,
                // or a missing repository, bypass it. In those cases no exception is thrown even
                // if GetDevice would return null.
                IDeviceRepository repository = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
                if (((IObject)slave).Namespace != Guid.Empty && repository != null && repository.GetDevice(slave.DeviceIdentification) == null)
                    throw new ApplicationException(Strings.ErrorExportNotInstalledDevDesc);

                // The counter is raised before any parsing because auto configuration derives the
                // physical and auto-increment addresses from it at 772. It is lowered again at 769
                // when the slave turns out to have product code 0.
                _iNumerOfSlaves++;


                EthercatSlaveData newSlaveData = new EthercatSlaveData();


                newSlaveData.objectGuid = ((IObject)slave).MetaObject.ObjectGuid;
                newSlaveData.iLastSlavePort = iPort;

                newSlaveData.stName = ((IObject)slave).MetaObject.Name;

                newSlaveData.iLastSlave = iLastSlave;

                // These timeout values are the defaults used only when the matching parameter is
                // absent. int.TryParse writes 0 to its out argument on failure, so a present but
                // unparsable value gives a timeout of 0, not the default shown here.
                string stValue;
                int iSlaveSdoTimeout = 0;
                int iInitPreopTimeout = 10000;
                int iPreopOpTimeout = 3000;
                int iBackToInitTimeout = 5000;
                int iBackToSafeopTimeout = 200;

                // Each Specified flag records only that the parameter exists. A present watchdog
                // value of 0 still emits its register write at 2134 to 2150, and an absent one
                // emits nothing.
                bool bWatchdog100Specified = false;
                int iWatchdog100 = 0;
                bool bWatchdog410Specified = false;
                int iWatchdog410 = 0;
                bool bWatchdog420Specified = false;
                int iWatchdog420 = 0;
                bool bUsePdosAssign = false;
                bool bUsePdosConfig = false;
                bool bUseLrdLwr = false;
                // byRevisionNumberCompareType selects one of the six revision check variants at
                // 1392. bCheckRevisionNumber turns true merely because the parameter exists. If
                // the parameter is present but unparsable, byte.TryParse yields 0, which selects
                // the full 32-bit check.
                byte byRevisionNumberCompareType = 0;
                bool bCheckRevisionNumber = false;
                bool bCheckProductCode = false;
                bool bCheckVendorID = false;

                // arrayList receives the PDOITEM entries loaded from the connector. The same list
                // later drives the sync manager PDO lists, the processdata Items, the CoE assign
                // and mapping commands, and the SoE lists.
                LoadSavePDOData loadPDO = new LoadSavePDOData();
                ArrayList arrayList = new ArrayList();

                // Both tables stay null when the connector reports no sync managers or FMMUs.
                // Every later stage that walks the sync manager table tests for null first.
                ETCStructSyncChannel[] stSMAdr = null;
                ETCStructMMUChannel[] stFMMUAdr = null;

                // Bit cursors local to this slave: iCurBitInSetting counts input bits and
                // iOutCurBitInSetting counts output bits in parameter order. They end as
                // newSlaveData.iInputBitSize and iOutputBitSize.
                int iCurBitInSetting = 0;
                int iOutCurBitInSetting = 0;

                // These hold the values written back into the shared offsets at 2300. They start
                // as the current offsets, so a slave without a slave-type connector leaves the
                // offsets where they were, and they are overwritten at 633 and 758 once parameters
                // were laid out.
                int iInStartOffset = _iInputOffset;
                int iOutStartOffset = _iOutputOffset;

                bool bIsEoeSlave = false;
                MacAddress macAddress = new MacAddress();
                bool bUseIpPort = false;
                byte[] arrIpAddress = null;
                byte[] arrSubnetMask = null;
                // The gateway and DNS server start as four zero bytes, so the all-zero tests in
                // the EoE block skip them when no parameter was given. The IP address and subnet
                // mask stay null when absent, and null skips their copy instead.
                byte[] arrDefaultGateway = new byte[4];
                byte[] arrDnsServer = new byte[4];
                string sDnsName = string.Empty;

                // Only the ConvertHelper calls (vendor ID, product code, serial number, revision,
                // watchdogs) use this converter. Every other numeric or boolean parameter is
                // parsed with the .NET TryParse methods.
                IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                foreach (IConnector conn in slave.Connectors)
                {
                    // Only connectors whose ModuleType equals SLAVE_TYPE and whose host parameter
                    // set is not empty are read. Each matching connector runs the whole block, so
                    // with more than one, values read from a later connector overwrite earlier
                    // ones.
                    if (conn.ModuleType == ETCConstants.SLAVE_TYPE)//is extension slave 
                    {
                        if (conn.HostParameterSet.Count != 0)
                        {
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_VENDORIDSLAVE))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_VENDORIDSLAVE).Value;

                                // The parsed vendor ID goes straight into the record. It is also
                                // the value split into four little-endian bytes for the vendor ID
                                // check at 1374.
                                ConvertHelper.ConvertToUInt32(converter, stValue, out newSlaveData.uiVendorID);
                            }
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_CHECKVENDORID))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_CHECKVENDORID).Value;

                                // bool.TryParse accepts only "True" or "False" in any letter case.
                                // Any other text, including "1", leaves bCheckVendorID false and
                                // no vendor check command is emitted.
                                bool.TryParse(stValue, out bCheckVendorID);
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_PRODUCTCODESLAVE))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_PRODUCTCODESLAVE).Value;
                                ConvertHelper.ConvertToUInt32(converter, stValue, out newSlaveData.uiProductCode);
                            }
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_CHECKPRODUCTID))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_CHECKPRODUCTID).Value;

                                bool.TryParse(stValue, out bCheckProductCode);
                            }

                            // Presence alone enables the revision check. The parameter's value
                            // only picks the compare variant.
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_CHECKREVISIONNBR))
                            {
                                bCheckRevisionNumber = true;
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_CHECKREVISIONNBR).Value;

                                byte.TryParse(stValue, out byRevisionNumberCompareType);
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_SERIALOFSLAVE))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_SERIALOFSLAVE).Value;
                                ConvertHelper.ConvertToUInt32(converter, stValue, out newSlaveData.uiSerialNo);
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_REVNUMBEROFSLAVE))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_REVNUMBEROFSLAVE).Value;
                                ConvertHelper.ConvertToUInt32(converter, stValue, out newSlaveData.uiRevisionNo);
                            }

                            // The value is parsed as uint and cast to int, which wraps in the
                            // default unchecked context. For example, "4294967295" becomes -1,
                            // which 1346 later turns into 0xFFFF for auto-increment addressing. In
                            // auto configuration this value is replaced at 773 anyway.
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_AUTOINCPARAADR))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOINCPARAADR).Value;
                                uint uiAutoIncPara;
                                uint.TryParse(stValue, out uiAutoIncPara);
                                newSlaveData.iAutoIncAddr = (int)uiAutoIncPara;
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_PHYSADRPARAADR))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_PHYSADRPARAADR).Value;
                                // The physical address is used as the node address of every NPWR
                                // and NPRD init command, unless auto configuration replaces it at
                                // 772 with 1000 plus the slave count.
                                int.TryParse(stValue, out newSlaveData.iPhysAddr);
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_USELRDLWR))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_USELRDLWR).Value;
                                bool.TryParse(stValue, out bUseLrdLwr);
                            }

                            // The SDO timeout is passed to every CoE and SoE init command built
                            // below. It stays 0 when absent or unparsable.
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_SDOTIMEOUT))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_SDOTIMEOUT).Value;
                                int.TryParse(stValue, out iSlaveSdoTimeout);
                            }

                            // Both flags only matter when the slave has CoE and a mailbox (1028).
                            // bUsePdosConfig also gates the SoE MDT and AT list commands (1132).
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_PDOASSIGN))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_PDOASSIGN).Value;
                                bool.TryParse(stValue, out bUsePdosAssign);
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_PDOCONFIG))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_PDOCONFIG).Value;
                                bool.TryParse(stValue, out bUsePdosConfig);
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_INITPREOPTIMEOUT))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_INITPREOPTIMEOUT).Value;
                                int.TryParse(stValue, out iInitPreopTimeout);
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_PREOPOPTIMEOUT))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_PREOPOPTIMEOUT).Value;
                                int.TryParse(stValue, out iPreopOpTimeout);
                            }
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_BACKTOINITTIMEOUT))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_BACKTOINITTIMEOUT).Value;
                                int.TryParse(stValue, out iBackToInitTimeout);
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_BACKTOSAFEOPTIMEOUT))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_BACKTOSAFEOPTIMEOUT).Value;
                                int.TryParse(stValue, out iBackToSafeopTimeout);
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_WATCHDOG_REG0400))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_WATCHDOG_REG0400).Value;
                                ConvertHelper.ConvertToInt32(converter, stValue, out iWatchdog100);
                                bWatchdog100Specified = true;
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_WATCHDOG_REG0410))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_WATCHDOG_REG0410).Value;
                                ConvertHelper.ConvertToInt32(converter, stValue, out iWatchdog410);
                                bWatchdog410Specified = true;
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_WATCHDOG_REG0420))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_WATCHDOG_REG0420).Value;
                                ConvertHelper.ConvertToInt32(converter, stValue, out iWatchdog420);
                                bWatchdog420Specified = true;
                            }

                            // Accepts "true" or "false" in any letter case, and "1" as a fallback
                            // for true; any other text means false. Once any slave enables DC, the
                            // class-wide _bDCEnable is set and this method never clears it.
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_DC_ENABLE))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_DC_ENABLE).Value;
                                if (!bool.TryParse(stValue, out newSlaveData.bDCEnable))
                                {
                                    newSlaveData.bDCEnable = stValue == "1";
                                }

                                if (newSlaveData.bDCEnable)
                                    _bDCEnable = true;
                            }
                            // Like DC enable, "1" counts as true when the text is not a .NET
                            // boolean. The two sync flags feed the activation byte at 1535.
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_ENABLE_SYNC0))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLE_SYNC0).Value;

                                if (!bool.TryParse(stValue, out newSlaveData.bSync0Enable))
                                {
                                    newSlaveData.bSync0Enable = stValue == "1";
                                }
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_ENABLE_SYNC1))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLE_SYNC1).Value;
                                if (!bool.TryParse(stValue, out newSlaveData.bSync1Enable))
                                {
                                    newSlaveData.bSync1Enable = stValue == "1";
                                }
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLETIME))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLETIME).Value;
                                int.TryParse(stValue, out newSlaveData.iSync0CycleTime);
                            }

                            // The shift time goes through uint and then int, so a value above
                            // int.MaxValue wraps negative in the default unchecked context. An
                            // unparsable value gives 0.
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0SHIFTTIME))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0SHIFTTIME).Value;
                                uint uiShiftTime;
                                uint.TryParse(stValue, out uiShiftTime);
                                newSlaveData.iSync0ShiftTime = (int)uiShiftTime;

                            }

                            // The Sync1 cycle time is read only when Sync1 is enabled and the
                            // parameter exists. In every other case it copies the Sync0 cycle time
                            // parsed just above, which makes the computed Sync1 cycle at 1502
                            // zero. For example, Sync0 = 1000 and Sync1 disabled gives Sync1 =
                            // 1000, so 1000 / 1000 − 1 = 0.
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLETIME) && newSlaveData.bSync1Enable)
                            {

                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME).Value;
                                int.TryParse(stValue, out newSlaveData.iSync1CycleTime);


                            }
                            else
                            {
                                newSlaveData.iSync1CycleTime = newSlaveData.iSync0CycleTime;
                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1SHIFTTIME))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1SHIFTTIME).Value;
                                uint uiShiftTime;
                                uint.TryParse(stValue, out uiShiftTime);
                                newSlaveData.iSync1ShiftTime = (int)uiShiftTime;

                            }

                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_DC_CYCLICUNITCONTROL))
                            {

                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_DC_CYCLICUNITCONTROL).Value;
                                byte.TryParse(stValue, out newSlaveData.byCyclicUnitControl);


                            }

                            // The bootstrap bytes are used only where at least eight exist, at
                            // 1000 and 2156. Bytes 0 to 3 give the send start and length and bytes
                            // 4 to 7 the receive start and length, each as a little-endian pair.
                            if (conn.HostParameterSet.Contains(ETCConstants.ETC_EEPROMBOOTSTRAP))
                            {
                                stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_EEPROMBOOTSTRAP).Value;
                                newSlaveData.byEEprom = PrmDataUtil.ConvertStringToArray(stValue, 0);
                            }

                            if (!slave.Disable)
                            {
                                // The loaded PDO list is stored by reference in pdoitems. The same
                                // ArrayList is then read by every later PDO stage of this method.
                                loadPDO.LoadDataFromConfig(arrayList, conn);
                                newSlaveData.pdoitems = arrayList;
                                // The sync manager and FMMU tables are fetched only when their
                                // counts are positive, leaving null otherwise. The FMMUs are also
                                // copied into liFMMUS.
                                if (SyncManager.GetNumberofSyncManagers(conn) > 0)
                                {
                                    stSMAdr = SyncManager.GetSyncManagersFromDevice(conn);
                                }
                                if (FMMU.GetNumberofFMMUs(conn) > 0)
                                {
                                    stFMMUAdr = FMMU.GetFMMUsFromDevice(conn);
                                    newSlaveData.liFMMUS.AddRange(stFMMUAdr);
                                }

                                // These counts bound the parameter loops below. Missing or
                                // unparsable counts give 0, so no inputs or outputs are laid out.
                                // Numbers inside the range whose parameter is missing are skipped
                                // without moving the cursor.
                                int iNrOfInputs = 0;
                                int iNrOfOutputs = 0;

                                if (conn.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFINPUTS))
                                {
                                    stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFINPUTS).Value;
                                    int.TryParse(stValue, out iNrOfInputs);
                                }

                                if (conn.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFOUTPUTS))
                                {
                                    stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFOUTPUTS).Value;
                                    int.TryParse(stValue, out iNrOfOutputs);
                                }

                                // Task assignment comes from connector parameters only when cycle
                                // times are both used and stored in parameters. Otherwise the
                                // parameter loops below may take it from _liTasks instead.
                                if (_bCycleTimesInParams && _bUseCycleTimes)
                                {
                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_BUSTASKGUID))
                                    {
                                        stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_BUSTASKGUID).Value;
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(stValue))
                                            {
                                                // Single quotes are stripped before parsing. A
                                                // malformed Guid is swallowed, so the shared
                                                // _guidBusTask keeps whatever an earlier slave set.
                                                // Every FMMU that no task claims is later filed
                                                // under this Guid at 1833.
                                                _guidBusTask = new Guid(stValue.Replace("'", ""));
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }

                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_FMMUTASKLIST))
                                    {
                                        stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_FMMUTASKLIST).Value;
                                        // The list is semicolon-separated entries of the form
                                        // "guid,index" after quotes are removed. Entries without
                                        // exactly two parts are ignored, a bad Guid is swallowed,
                                        // an unparsable index becomes 0, and the first index
                                        // stored for a Guid in the shared _dictTasks is kept.
                                        string[] arrTasks = stValue.Replace("'", "").Split(';');
                                        if (arrTasks.Length > 0)
                                        {
                                            foreach (string stEntries in arrTasks)
                                            {
                                                string[] stInfo = stEntries.Split(',');
                                                if (stInfo.Length == 2)
                                                {
                                                    try
                                                    {
                                                        Guid guidTask = new Guid(stInfo[0]);
                                                        int iTaskIndex;
                                                        int.TryParse(stInfo[1], out iTaskIndex);
                                                        if (!_dictTasks.ContainsKey(guidTask))
                                                        {
                                                            _dictTasks.Add(guidTask, iTaskIndex);
                                                        }

                                                    }
                                                    catch
                                                    {

                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_FMMUTASKUSAGE))
                                    {
                                        stValue = conn.HostParameterSet.GetParameter(ETCConstants.ETC_FMMUTASKUSAGE).Value;
                                        // Entries are "guid,addr[,addr...]". Each address is
                                        // compared with the FMMUs' physical start addresses, and
                                        // every FMMU that matches is filed under that task in
                                        // dictCyclicFmmu. For example, "g,4096,4352" files the
                                        // FMMUs starting at 0x1000 and 0x1100 under task g.
                                        string[] arrTasks = stValue.Replace("'", "").Split(';');
                                        if (arrTasks.Length > 0)
                                        {
                                            foreach (string stEntries in arrTasks)
                                            {
                                                string[] stInfo = stEntries.Split(',');
                                                if (stInfo.Length >= 2)
                                                {
                                                    try
                                                    {
                                                        Guid guidTask = new Guid(stInfo[0]);

                                                        for (int i = 1; i < stInfo.Length; i++)
                                                        {
                                                            uint uiValue;
                                                            uint.TryParse(stInfo[i], out uiValue);

                                                            foreach (ETCStructMMUChannel stMMU in stFMMUAdr)
                                                            {
                                                                if (stMMU.uiPhysStartAdr == uiValue)
                                                                {
                                                                    if (!newSlaveData.dictCyclicFmmu.ContainsKey(guidTask))
                                                                    {
                                                                        newSlaveData.dictCyclicFmmu.Add(guidTask, new List<ETCStructMMUChannel>());
                                                                    }

                                                                    newSlaveData.dictCyclicFmmu[guidTask].Add(stMMU);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // For manual layout, this maps each input FMMU to the number of
                                // bits already given to earlier inputs inside it. The next input
                                // in the same FMMU is placed right after them.
                                Dictionary<ETCStructMMUChannel, uint> dictOffsets = new Dictionary<ETCStructMMUChannel, uint>();

                                #region input parameter collection
                                for (int i = 0; i < iNrOfInputs; i++)
                                {
                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_INP + i + 1))
                                    {
                                        IParameter par = conn.HostParameterSet.GetParameter(ETCConstants.ETC_INP + i + 1);
                                        int iInputBitSize = (int)((IDataElement)par).GetBitSize();

                                        // This branch runs for per-task messages with cycle times
                                        // not stored in parameters. Each task usage whose
                                        // parameter Id matches this input adds to dictCyclicFmmu,
                                        // under every used task, the input FMMU whose bit window
                                        // contains the whole input.
                                        if (_bMessagesPerTask && _bUseCycleTimes && !_bCycleTimesInParams && _liTasks != null)
                                        {
                                            foreach (IIOTaskUsage stTask in _liTasks)
                                            {
                                                if (stTask.Parameter.Id == par.Id)
                                                {
                                                    uint uiOffset = 0;
                                                    // Input FMMUs outside the mailbox status range are
                                                    // stacked end to end in slave-local bit space, and
                                                    // uiOffset carries the end of the previous one.
                                                    // Example: uiLength 2, start bit 0, end bit 7 gives
                                                    // uiStart 0 and uiEnd 0 + 8 + 7 + 1 = 16, so an
                                                    // 8-bit input at bit 8 fits (8 >= 0 and 16 <= 16).
                                                    foreach (ETCStructMMUChannel stMMU in stFMMUAdr)
                                                    {
                                                        if (stMMU.byAccess == 1)
                                                        {
                                                            if (stMMU.uiPhysStartAdr >= 0x900 || stMMU.uiPhysStartAdr < 0x800)//not the mailbox status address
                                                            {
                                                                uint uiStart = uiOffset + (uint)stMMU.byStartBit;
                                                                uint uiEnd = uiStart + ((stMMU.uiLength - 1) * 8) + (uint)(stMMU.byEndBit - stMMU.byStartBit) + 1;
                                                                if (iCurBitInSetting >= uiStart && iCurBitInSetting + iInputBitSize <= uiEnd)
                                                                {
                                                                    foreach (ITaskInfo task in stTask.UsedTasks)
                                                                    {
                                                                        if (!newSlaveData.dictCyclicFmmu.ContainsKey(task.TaskGuid))
                                                                        {
                                                                            newSlaveData.dictCyclicFmmu.Add(task.TaskGuid, new List<ETCStructMMUChannel>());
                                                                        }

                                                                        newSlaveData.dictCyclicFmmu[task.TaskGuid].Add(stMMU);
                                                                    }
                                                                }
                                                                uiOffset = uiEnd;
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        // In auto configuration without LRW, a first input with a
                                        // manual IEC address moves the shared input offset to that
                                        // address's bit position, taken from GetIecBitAdress.
                                        // Later inputs of the slave follow from there.
                                        if (!_bMasterUseLRW && _bAutoConfig && i == 0 && !((IDataElement)par).IoMapping.AutomaticIecAddress && !_bIgnoreManualAdress)
                                        {
                                            _iInputOffset = GetIecBitAdress(((IDataElement)par).IoMapping.IecAddress);
                                        }
                                        // The first input seen by any slave records the image's
                                        // starting bit. FMMU setup at 1718 measures each slave's
                                        // distance from it, and the flag stays set for later
                                        // calls.
                                        if (!_bFirstInputSet && !_bMasterUseLRW)
                                        {
                                            _bFirstInputSet = true;
                                            _iInputStartOffset = _iInputOffset;
                                        }
                                        // Inputs whose size is a whole number of bytes are
                                        // aligned: both the local cursor and the shared offset
                                        // round up to the next multiple of 8. For example, 13
                                        // becomes 16 and 16 stays 16. Bit-sized inputs such as
                                        // 1-bit values are packed without alignment.
                                        if (iInputBitSize % 8 == 0)
                                        {
                                            iCurBitInSetting = ((iCurBitInSetting + 7) / 8) * 8;
                                            _iInputOffset = ((_iInputOffset + 7) / 8) * 8;
                                            // With LRW and no separate LRD/LWR, inputs and outputs
                                            // share one image area. Both shared offsets are
                                            // therefore raised to the larger of the two, e.g.
                                            // input 40 and output 56 both become 56.
                                            if (_bMasterUseLRW && !bUseLrdLwr)
                                            {
                                                if (_iInputOffset > _iOutputOffset)
                                                {
                                                    _iOutputOffset = _iInputOffset;
                                                }
                                                else
                                                {
                                                    _iInputOffset = _iOutputOffset;
                                                }
                                            }
                                        }
                                        // Entries named "---" or empty get no exported entry
                                        // unless fill bits are included. Their bits still advance
                                        // the cursor at 549, so the inputs after them keep their
                                        // positions.
                                        if (_bIncludeFillBitsInENI || (((IDataElement)par).VisibleName != "---" && ((IDataElement)par).VisibleName != ""))
                                        {
                                            EthercatInOutput input = new EthercatInOutput();


                                            input.stName = newSlaveData.stName + "." + ((IDataElement)par).VisibleName;

                                            // The data type is the element's own base type when
                                            // IDataElement2 reports one. Otherwise it is an array
                                            // built from the first sub element's base type when
                                            // there are two or more sub elements, e.g. four BOOL
                                            // sub elements give "ARRAY [0..3] OF BOOL". If neither
                                            // applies, stDataType is left unset.
                                            if (par is IDataElement2 && (par as IDataElement2).HasBaseType)
                                            {
                                                input.stDataType = ((IDataElement)par).BaseType;
                                            }
                                            else if (((IDataElement)par).HasSubElements && ((IDataElement)par).SubElements.Count > 1 && ((IDataElement)par).SubElements[0] is IDataElement2 && (((IDataElement)par).SubElements[0] as IDataElement2).HasBaseType)
                                            {
                                                input.stDataType = string.Format("ARRAY [0..{0}] OF {1}", ((IDataElement)par).SubElements.Count - 1, ((IDataElement)par).SubElements[0].BaseType);

                                            }

                                            input.iBitSize = iInputBitSize;
                                            // In manual configuration the offset comes from the
                                            // FMMU that contains the input. It is the FMMU's byte
                                            // distance from the image start times 8, plus its
                                            // start bit, plus the bits already given out in that
                                            // FMMU. Example: global 0x1004, image start 0x1000,
                                            // start bit 0, 8 bits used gives 4 * 8 + 0 + 8 = 40.
                                            // In LRW mode the output image start is the base.
                                            if (!_bAutoConfig)
                                            {
                                                uint uiTestOffset = 0;
                                                foreach (ETCStructMMUChannel stMMU in stFMMUAdr)
                                                {
                                                    if (stMMU.byAccess == 1)
                                                    {
                                                        uint uiStart = uiTestOffset + (uint)stMMU.byStartBit;
                                                        uint uiEnd = uiStart + ((stMMU.uiLength - 1) * 8) + (uint)(stMMU.byEndBit - stMMU.byStartBit) + 1;
                                                        if (iCurBitInSetting >= uiStart && iCurBitInSetting + iInputBitSize <= uiEnd)
                                                        {
                                                            uint uiOffsetAdded = 0;
                                                            dictOffsets.TryGetValue(stMMU, out uiOffsetAdded);

                                                            if (!_bMasterUseLRW)
                                                            {
                                                                input.iBitOffs = (int)(stMMU.dwGlobStartAdr - _uiImageInStartAddress) * 8 + stMMU.byStartBit + (int)uiOffsetAdded;
                                                            }
                                                            else
                                                            {
                                                                input.iBitOffs = (int)(stMMU.dwGlobStartAdr - _uiImageOutStartAddress) * 8 + stMMU.byStartBit + (int)uiOffsetAdded;
                                                            }
                                                            dictOffsets[stMMU] = (uint)(uiOffsetAdded + iInputBitSize);
                                                        }
                                                        uiTestOffset = uiEnd;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // In auto configuration the input sits at the shared
                                                // offset plus the slave-local cursor. For example,
                                                // shared 64 and cursor 8 give bit 72.
                                                input.iBitOffs = _iInputOffset + iCurBitInSetting;
                                            }
                                            iCurBitInSetting += iInputBitSize;
                                            newSlaveData.Inputs.Add(input); //list for xml export
                                        }
                                        else
                                        {
                                            iCurBitInSetting += iInputBitSize;
                                        }
                                    }
                                }
                                #endregion


                                IParameter par2 = null;
                                if (conn.HostParameterSet.Contains(ETCConstants.ETC_EOE_ENABLED))
                                {
                                    par2 = conn.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_ENABLED);
                                    if (!string.IsNullOrEmpty(((IDataElement)par2).Value))
                                    {
                                        // bool.TryParse is used, so only "true" or "false" in any
                                        // letter case enables EoE. All other EoE parameters below
                                        // are read only when it is enabled.
                                        bool.TryParse(((IDataElement)par2).Value, out bIsEoeSlave);
                                    }
                                }

                                if (bIsEoeSlave)
                                {
                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_EOE_VIRTUALMACID))
                                    {
                                        par2 = conn.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_VIRTUALMACID);
                                        if (!string.IsNullOrEmpty(((IDataElement)par2).Value))
                                        {
                                            // The MAC parameter is converted with a requested
                                            // length of 6 and the address parameters below with 4.
                                            // The results are copied into the EoE init command at
                                            // 1264 to 1284.
                                            macAddress.SetMacAddress(PrmDataUtil.ConvertStringToArray(((IDataElement)par2).Value, 6));
                                        }
                                    }

                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_EOE_IPPORTENABLED))
                                    {
                                        par2 = conn.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_IPPORTENABLED);
                                        if (!string.IsNullOrEmpty(((IDataElement)par2).Value))
                                        {
                                            bool.TryParse(((IDataElement)par2).Value, out bUseIpPort);
                                        }
                                    }

                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_EOE_IPADDRESS))
                                    {
                                        par2 = conn.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_IPADDRESS);
                                        if (!string.IsNullOrEmpty(((IDataElement)par2).Value))
                                        {
                                            arrIpAddress = PrmDataUtil.ConvertStringToArray(((IDataElement)par2).Value, 4);
                                        }
                                    }

                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_EOE_SUBNETMASK))
                                    {
                                        par2 = conn.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_SUBNETMASK);
                                        if (!string.IsNullOrEmpty(((IDataElement)par2).Value))
                                        {
                                            arrSubnetMask = PrmDataUtil.ConvertStringToArray(((IDataElement)par2).Value, 4);
                                        }
                                    }

                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_EOE_DEFAULTGATEWAY))
                                    {
                                        par2 = conn.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_DEFAULTGATEWAY);
                                        if (!string.IsNullOrEmpty(((IDataElement)par2).Value))
                                        {
                                            arrDefaultGateway = PrmDataUtil.ConvertStringToArray(((IDataElement)par2).Value, 4);
                                        }
                                    }

                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_EOE_DNSSERVER))
                                    {
                                        par2 = conn.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_DNSSERVER);
                                        if (!string.IsNullOrEmpty(((IDataElement)par2).Value))
                                        {
                                            arrDnsServer = PrmDataUtil.ConvertStringToArray(((IDataElement)par2).Value, 4);
                                        }
                                    }

                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_EOE_DNSNAME))
                                    {
                                        par2 = conn.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_DNSNAME);
                                        if (!string.IsNullOrEmpty(((IDataElement)par2).Value))
                                        {
                                            sDnsName = ((IDataElement)par2).Value.Replace("'", "");
                                        }
                                    }
                                }

                                // The slave's total input bits are stored. iInStartOffset becomes
                                // the shared offset after this slave's inputs, which 2300
                                // restores, so the next slave starts there; e.g. shared 64 plus 20
                                // bits gives 84.
                                newSlaveData.iInputBitSize = iCurBitInSetting;
                                iInStartOffset = _iInputOffset + iCurBitInSetting;
                                iOutCurBitInSetting = 0;
                                // Counts bits already given to outputs per output FMMU, as
                                // dictOffsets does for inputs.
                                Dictionary<ETCStructMMUChannel, uint> dictOutputOffset = new Dictionary<ETCStructMMUChannel, uint>();
                                #region output parameter collection
                                for (int i = 0; i < iNrOfOutputs; i++)
                                {
                                    if (conn.HostParameterSet.Contains(ETCConstants.ETC_OUT + i + 1))
                                    {
                                        IParameter par = conn.HostParameterSet.GetParameter(ETCConstants.ETC_OUT + (i + 1));
                                        int iOutputBitSize = (int)((IDataElement)par).GetBitSize();

                                        // Same task mapping as for inputs, but over output FMMUs,
                                        // using the output cursor. Unlike the input variant, this
                                        // loop has no mailbox status address filter.
                                        if (_bMessagesPerTask && _bUseCycleTimes && !_bCycleTimesInParams && _liTasks != null)
                                        {
                                            foreach (IIOTaskUsage stTask in _liTasks)
                                            {
                                                if (stTask.Parameter.Id == par.Id)
                                                {
                                                    uint uiOffset = 0;
                                                    foreach (ETCStructMMUChannel stMMU in stFMMUAdr)
                                                    {
                                                        if (stMMU.byAccess == 2)
                                                        {
                                                            uint uiStart = uiOffset + (uint)stMMU.byStartBit;
                                                            uint uiEnd = uiStart + ((stMMU.uiLength - 1) * 8) + (uint)(stMMU.byEndBit - stMMU.byStartBit) + 1;
                                                            if (iOutCurBitInSetting >= uiStart && iOutCurBitInSetting + iOutputBitSize <= uiEnd)
                                                            {
                                                                foreach (ITaskInfo task in stTask.UsedTasks)
                                                                {
                                                                    if (!newSlaveData.dictCyclicFmmu.ContainsKey(task.TaskGuid))
                                                                    {
                                                                        newSlaveData.dictCyclicFmmu.Add(task.TaskGuid, new List<ETCStructMMUChannel>());
                                                                    }

                                                                    newSlaveData.dictCyclicFmmu[task.TaskGuid].Add(stMMU);
                                                                }
                                                            }
                                                            uiOffset = uiEnd;
                                                        }

                                                    }

                                                }
                                            }
                                        }

                                        // As for inputs: in auto configuration without LRW, a
                                        // manual IEC address on the first output moves the shared
                                        // output offset.
                                        if (!_bMasterUseLRW && _bAutoConfig && i == 0 && !((IDataElement)par).IoMapping.AutomaticIecAddress && !_bIgnoreManualAdress)
                                        {
                                            _iOutputOffset = GetIecBitAdress(((IDataElement)par).IoMapping.IecAddress);
                                        }

                                        if (!_bFirstOutputSet && !_bMasterUseLRW)
                                        {
                                            _bFirstOutputSet = true;
                                            _iOutputStartOffset = _iOutputOffset;
                                        }
                                        // Byte-sized outputs are aligned to 8 bits exactly as
                                        // inputs are, and in shared-image LRW mode both offsets
                                        // are then equalised to the larger.
                                        if (iOutputBitSize % 8 == 0)
                                        {
                                            iOutCurBitInSetting = ((iOutCurBitInSetting + 7) / 8) * 8;
                                            _iOutputOffset = ((_iOutputOffset + 7) / 8) * 8;
                                            if (_bMasterUseLRW && !bUseLrdLwr)
                                            {
                                                if (_iInputOffset > _iOutputOffset)
                                                {
                                                    _iOutputOffset = _iInputOffset;
                                                }
                                                else
                                                {
                                                    _iInputOffset = _iOutputOffset;
                                                }
                                            }
                                        }
                                        if (_bIncludeFillBitsInENI || (((IDataElement)par).VisibleName != "---" && ((IDataElement)par).VisibleName != ""))
                                        {
                                            EthercatInOutput output = new EthercatInOutput();

                                            output.stName = newSlaveData.stName + "." + ((IDataElement)par).VisibleName;

                                            if (par is IDataElement2 && (par as IDataElement2).HasBaseType)
                                            {
                                                output.stDataType = ((IDataElement)par).BaseType;
                                            }
                                            else if (((IDataElement)par).HasSubElements && ((IDataElement)par).SubElements.Count > 1 && ((IDataElement)par).SubElements[0] is IDataElement2 && (((IDataElement)par).SubElements[0] as IDataElement2).HasBaseType)
                                            {
                                                output.stDataType = string.Format("ARRAY [0..{0}] OF {1}", ((IDataElement)par).SubElements.Count - 1, ((IDataElement)par).SubElements[0].BaseType);

                                            }

                                            output.iBitSize = iOutputBitSize;
                                            // In manual configuration the output offset comes from
                                            // the containing output FMMU relative to the output
                                            // image start. Unlike inputs, this uses the output
                                            // image start also in LRW mode.
                                            if (!_bAutoConfig)
                                            {
                                                uint uiTestOffset = 0;
                                                foreach (ETCStructMMUChannel stMMU in stFMMUAdr)
                                                {
                                                    if (stMMU.byAccess == 2)
                                                    {
                                                        uint uiStart = uiTestOffset + (uint)stMMU.byStartBit;
                                                        uint uiEnd = uiStart + ((stMMU.uiLength - 1) * 8) + (uint)(stMMU.byEndBit - stMMU.byStartBit) + 1;
                                                        if (iOutCurBitInSetting >= uiStart && iOutCurBitInSetting + iOutputBitSize <= uiEnd)
                                                        {
                                                            uint uiOffsetAdded = 0;
                                                            dictOutputOffset.TryGetValue(stMMU, out uiOffsetAdded);
                                                            output.iBitOffs = (int)(stMMU.dwGlobStartAdr - _uiImageOutStartAddress) * 8 + stMMU.byStartBit + (int)uiOffsetAdded;
                                                            dictOutputOffset[stMMU] = (uint)(uiOffsetAdded + iOutputBitSize);
                                                        }
                                                        uiTestOffset = uiEnd;
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                output.iBitOffs = _iOutputOffset + iOutCurBitInSetting;
                                            }
                                            iOutCurBitInSetting += iOutputBitSize;

                                            newSlaveData.Outputs.Add(output);
                                        }
                                        else
                                        {
                                            iOutCurBitInSetting += iOutputBitSize;
                                        }
                                    }
                                }
                                #endregion

                                // The shared output offset after this slave's outputs becomes the
                                // value restored at 2301, so the next slave's outputs start there.
                                iOutStartOffset = _iOutputOffset + iOutCurBitInSetting;
                                newSlaveData.iOutputBitSize = iOutCurBitInSetting;
                            }
                        }
                    }
                }

                // In auto configuration a slave with product code 0 is dropped: the counter is
                // undone and nothing is added to _arrSlaveData. Otherwise addresses come from the
                // count, e.g. the third slave gets physical address 1003 and auto-increment
                // address −2.
                if (_bAutoConfig)
                {
                    if (newSlaveData.uiProductCode == 0)
                    {
                        _iNumerOfSlaves--;
                        return;
                    }
                    newSlaveData.iPhysAddr = 1000 + _iNumerOfSlaves;
                    newSlaveData.iAutoIncAddr = -(_iNumerOfSlaves - 1);
                }

                if (slave.Disable)
                {
                    _arrSlaveData.Add(newSlaveData);
                    return;
                }

                // RX PDOs mark outputs and TX PDOs mark inputs. The processdata object exists only
                // if there is at least one of either, and every processdata write below is guarded
                // by that.
                bool bHasOutputs = false;
                bool bHasInputs = false;
                foreach (PDOITEM stItem in arrayList)
                {
                    if (stItem.Type == PDOTYPE.RX)
                        bHasOutputs = true;
                    if (stItem.Type == PDOTYPE.TX)
                        bHasInputs = true;
                }

                if (bHasOutputs || bHasInputs)
                    newSlaveData.processdata = new EtherCATConfigConfigSlaveProcessData();

                // iChannel is the sync manager's position in the table and serves as its number.
                // It is advanced for every entry, including those that produce nothing.
                int iChannel = 0;

                if (stSMAdr != null)
                {
                    foreach (ETCStructSyncChannel stSM in stSMAdr)
                    {
                        bool bGenerate = false;
                        SyncManagerSettings sm = new SyncManagerSettings();

                        // Settings are produced only for sync managers with a non-zero control
                        // byte and type 0 (inputs) or 1 (outputs). Mailbox types are counted but
                        // get no process data entry.
                        if (stSM.byFlagCtrl > 0)
                        {
                            if (stSM.byType == 0)
                            {
                                bGenerate = true;
                                sm.Type = SyncManagerSettingsType.Inputs;
                            }

                            if (stSM.byType == 1)
                            {
                                bGenerate = true;
                                sm.Type = SyncManagerSettingsType.Outputs;
                            }

                        }

                        if (bGenerate)
                        {

                            sm.Enable = true;
                            ArrayList liPDOs = new ArrayList();

                            // The PDO list for a sync manager holds the index of every PDO whose
                            // iSm equals this channel, in list order.
                            foreach (PDOITEM stPdo in arrayList)
                            {
                                if (stPdo.iSm == iChannel)
                                {
                                    liPDOs.Add((int)stPdo.uiIndex);
                                }
                            }

                            int[] arrPDOs = new int[liPDOs.Count];
                            for (int i = 0; i < liPDOs.Count; i++)
                            {
                                arrPDOs[i] = (int)liPDOs[i];
                            }
                            sm.Pdo = arrPDOs;
                            sm.StartAddress = (int)stSM.uiPhysStartAdr;
                            sm.ControlByte = stSM.byFlagTypeDir;
                            sm.VirtualSpecified = stSM.byVirtual == 1;
                            sm.Virtual = stSM.byVirtual == 1 ;
                            if (stSM.uiLength > 0)
                            {
                                sm.DefaultSize = (int)stSM.uiLength;
                                sm.DefaultSizeSpecified = true;
                            }

                            if (newSlaveData.processdata != null)
                            {


                                // Only channels 0 to 3 have a slot. Settings built for a higher
                                // channel number are dropped.
                                switch (iChannel)
                                {
                                    case 0:
                                        newSlaveData.processdata.Sm0 = sm;
                                        break;
                                    case 1:
                                        newSlaveData.processdata.Sm1 = sm;
                                        break;
                                    case 2:
                                        newSlaveData.processdata.Sm2 = sm;
                                        break;
                                    case 3:
                                        newSlaveData.processdata.Sm3 = sm;
                                        break;
                                }
                            }
                        }
                        iChannel++;
                    }
                }

                if (newSlaveData.processdata != null)
                {
                    // The arrays are sized to all PDOs, but PDOs with iSm −1 are skipped without
                    // advancing iIndex. Those unassigned PDOs leave the trailing slots null.
                    newSlaveData.processdata.Items = new PdoType[arrayList.Count];
                    newSlaveData.processdata.ItemsElementName = new ItemsChoiceType1[arrayList.Count];

                    NameType[] arrPDONames = new NameType[arrayList.Count];

                    int iIndex = 0;
                    foreach (PDOITEM stPdo in arrayList)
                    {
                        if (stPdo.iSm != -1)
                        {
                            PdoType pdo = new PdoType();
                            newSlaveData.processdata.Items[iIndex] = pdo;
                            // RxPdo is the preset, so a PDO of neither RX nor TX type is exported
                            // as RxPdo.
                            newSlaveData.processdata.ItemsElementName[iIndex] = ItemsChoiceType1.RxPdo;
                            if (stPdo.Type == PDOTYPE.RX)
                            {
                                newSlaveData.processdata.ItemsElementName[iIndex] = ItemsChoiceType1.RxPdo;
                            }
                            if (stPdo.Type == PDOTYPE.TX)
                            {
                                newSlaveData.processdata.ItemsElementName[iIndex] = ItemsChoiceType1.TxPdo;
                            }

                            arrPDONames[iIndex] = new NameType();
                            arrPDONames[iIndex].Value = stPdo.sName;
                            pdo.Name = new NameType[] { arrPDONames[iIndex] };
                            PdoTypeIndex index = new PdoTypeIndex();
                            // The index is written as lower-case hex after "#x", e.g. 0x1A00
                            // becomes "#x1a00".
                            index.Value = "#x" + stPdo.uiIndex.ToString("x");
                            pdo.Index = index;
                            pdo.Fixed = stPdo.bFixed;
                            // Each Specified flag equals its value, so the XML serializer emits
                            // these attributes only when true.
                            pdo.FixedSpecified = stPdo.bFixed;
                            pdo.Mandatory = stPdo.bMandatory;
                            pdo.MandatorySpecified = stPdo.bMandatory;
                            pdo.Virtual = stPdo.bVirtual;
                            pdo.VirtualSpecified = stPdo.bVirtual;
                            pdo.Sm = stPdo.iSm;
                            pdo.SmSpecified = true;
                            // Excluded PDO indices are written in decimal by uint.ToString(),
                            // unlike the hex index above.
                            if (stPdo.Exclude.Count > 0)
                            {
                                pdo.Exclude = new PdoTypeExclude[stPdo.Exclude.Count];
                                int iExclIndex = 0;

                                foreach (uint uiExcl in stPdo.Exclude)
                                {
                                    pdo.Exclude[iExclIndex] = new PdoTypeExclude();
                                    pdo.Exclude[iExclIndex].Value = uiExcl.ToString();
                                    iExclIndex++;
                                }
                            }

                            int iEntryIndex = 0;
                            pdo.Entry = new PdoTypeEntry[stPdo.Entry.Count];
                            NameType[] cNames = new NameType[stPdo.Entry.Count];
                            // Entry names, bit lengths and data types are copied as stored. The
                            // entry index uses the same "#x" hex form and the subindex is decimal.
                            foreach (PDOITEMENTRY stEntry in stPdo.Entry)
                            {
                                PdoTypeEntry entry = new PdoTypeEntry();
                                pdo.Entry[iEntryIndex] = entry;
                                cNames[iEntryIndex] = new NameType();
                                cNames[iEntryIndex].Value = stEntry.sName;
                                EntryTypeDataType dataType = new EntryTypeDataType();
                                dataType.Value = stEntry.sDataType;
                                entry.Name = new NameType[] { cNames[iEntryIndex] };
                                entry.BitLen = (int)stEntry.uiSize;
                                entry.Index = new EntryTypeIndex();
                                entry.Index.Value = "#x" + stEntry.uiIndex.ToString("x");
                                entry.SubIndex = stEntry.usSubIndex.ToString();
                                entry.DataType = dataType;
                                iEntryIndex++;
                            }
                            iIndex++;
                        }
                    }
                }

                // bMailbox becomes true if any FMMU starts inside 0x800 to 0x8FF, which the code
                // treats as the mailbox status address. It decides below between polling and a
                // status bit.
                bool bMailbox = false;
                if (stFMMUAdr != null)
                {
                    foreach (ETCStructMMUChannel stMMU in stFMMUAdr)
                    {
                        if (stMMU.uiPhysStartAdr >= 0x800 && stMMU.uiPhysStartAdr < 0x900)//mailbox status address
                        {
                            bMailbox = true;
                        }
                    }
                }
                iChannel = 0;
                if (stSMAdr != null)
                {
                    foreach (ETCStructSyncChannel stSM in stSMAdr)
                    {
                        // Type 2 sync managers become the receive mailbox and type 3 the send
                        // mailbox. The mailbox object is created on first need, and a later sync
                        // manager of the same type overwrites the earlier one.
                        if (stSM.byType == 2)
                        {
                            if (newSlaveData.mailbox == null)
                            {
                                newSlaveData.mailbox = new EtherCATConfigConfigSlaveMailbox();
                            }

                            newSlaveData.mailbox.Recv = new MailboxRecvInfoType();
                            newSlaveData.mailbox.Recv.Length = (int)stSM.uiLength;
                            newSlaveData.mailbox.Recv.Start = (int)stSM.uiPhysStartAdr;
                            // Without a mailbox status FMMU, the receive mailbox is polled with a
                            // PollTime of 50. With one, it gets the current shared mailbox bit
                            // offset, which is the same bit the FMMU loop at 1746 assigns to this
                            // slave, because that loop runs later and only then advances the
                            // offset.
                            if (!bMailbox)
                            {
                                newSlaveData.mailbox.Recv.PollTime = 50;
                                newSlaveData.mailbox.Recv.PollTimeSpecified = true;
                            }
                            else
                            {
                                newSlaveData.mailbox.Recv.StatusBitAddr = _iMailboxOffset;
                                newSlaveData.mailbox.Recv.StatusBitAddrSpecified = true;
                            }
                        }
                        if (stSM.byType == 3)
                        {
                            if (newSlaveData.mailbox == null)
                            {
                                newSlaveData.mailbox = new EtherCATConfigConfigSlaveMailbox();
                            }

                            newSlaveData.mailbox.Send = new MailboxSendInfoType();
                            newSlaveData.mailbox.Send.Length = (int)stSM.uiLength;
                            newSlaveData.mailbox.Send.Start = (int)stSM.uiPhysStartAdr; 
                        }
                    }
                }
                // Each bootstrap value is a little-endian pair from the EEPROM bytes. For example,
                // bytes 00 10 00 01 give send start 0x1000 and length 0x0100.
                if (newSlaveData.mailbox != null && newSlaveData.byEEprom != null && newSlaveData.byEEprom.Length >= 8)
                {
                    newSlaveData.mailbox.BootStrap = new EtherCATConfigConfigSlaveMailboxBootStrap();
                    newSlaveData.mailbox.BootStrap.Send = new MailboxSendInfoType();
                    newSlaveData.mailbox.BootStrap.Send.Start = newSlaveData.byEEprom[0] + (newSlaveData.byEEprom[1] << 8);
                    newSlaveData.mailbox.BootStrap.Send.Length = newSlaveData.byEEprom[2] + (newSlaveData.byEEprom[3] << 8);
                    newSlaveData.mailbox.BootStrap.Recv = new MailboxRecvInfoType();
                    newSlaveData.mailbox.BootStrap.Recv.Start = newSlaveData.byEEprom[4] + (newSlaveData.byEEprom[5] << 8);
                    newSlaveData.mailbox.BootStrap.Recv.Length = newSlaveData.byEEprom[6] + (newSlaveData.byEEprom[7] << 8);
                }




                XMLFileHelper helper = new XMLFileHelper(slave);
                if (helper != null)
                {
                    string stElement = helper.DevicePhysics;
                    newSlaveData.stPhysics = stElement;
                }

                #region can
                // CoE init commands need CoE support and a mailbox. The generated PDO assign and
                // mapping commands come first, then the SDOs from the device configuration.
                if (helper.HasCanOpen() && newSlaveData.mailbox != null)
                {
                    helper.LoadSDOFromConfig();
                    ArrayList sdoItems = helper.GetSDOList;
                    ArrayList sdoItems2 = new ArrayList();
                    iChannel = 0;
                    if (bUsePdosAssign || bUsePdosConfig)
                    {
                        if (stSMAdr != null)
                        {
                            foreach (ETCStructSyncChannel stSM in stSMAdr)
                            {
                                bool bGenerate = false;
                                PDOTYPE type = PDOTYPE.RX;
                                // Input sync managers carry TX PDOs and output sync managers carry
                                // RX PDOs. A zero-length sync manager gets no commands, but
                                // iChannel still advances.
                                if (stSM.byType == 0 && stSM.uiLength > 0)
                                {
                                    bGenerate = true;
                                    type = PDOTYPE.TX;
                                }
                                if (stSM.byType == 1 && stSM.uiLength > 0)
                                {
                                    bGenerate = true;
                                    type = PDOTYPE.RX;
                                }
                                if (bGenerate)
                                {
                                    string stInfo = string.Empty;
                                    // The assign object index is 0x1C10 plus the channel, e.g.
                                    // channel 2 gives 0x1C12. The sequence is: subindex 0 set to
                                    // 0, then for each matching PDO its index at subindex 1, 2 and
                                    // so on, then subindex 0 set to the count. For example, two
                                    // PDOs end with count 2.
                                    int assignPdoIndex = 0x1C10 + iChannel;
                                    if (bUsePdosAssign)
                                    {
                                        stInfo = string.Format("clear sm pdos (0x{0})", assignPdoIndex.ToString("x"));
                                        EtherCATConfigConfigSlaveMailboxCoEInitCmd sdo = AddSDOCmd(assignPdoIndex, 0, 8, stInfo, "0", "USINT", iSlaveSdoTimeout, string.Empty, false);
                                        sdoItems2.Add(sdo);
                                    }
                                    int iCount = 0;
                                    foreach (PDOITEM stPdo in arrayList)
                                    {
                                        if (type == stPdo.Type && stPdo.iSm > -1 && iChannel == stPdo.iSm)
                                        {
                                            iCount++;
                                            // Fixed PDOs keep their mapping. For the others,
                                            // mapping config clears the count, writes each entry
                                            // at subindex 1..n and then writes n at subindex 0.
                                            if (!stPdo.bFixed)
                                            {
                                                if (bUsePdosConfig)
                                                {
                                                    stInfo = string.Format("clear pdo mapping (0x{0})", stPdo.uiIndex.ToString("x"));
                                                    EtherCATConfigConfigSlaveMailboxCoEInitCmd sdo = AddSDOCmd((int)stPdo.uiIndex, 0, 8, stInfo, "0", "USINT", iSlaveSdoTimeout, string.Empty, false);
                                                    sdoItems2.Add(sdo);

                                                    int iEntryCount = 0;
                                                    foreach (PDOITEMENTRY stPdoEntry in stPdo.Entry)
                                                    {
                                                        iEntryCount++;
                                                        stInfo = string.Format("download pdo mapping 0x{0}:{1}", stPdo.uiIndex.ToString("x"), iEntryCount);
                                                        // Each entry is packed as index, subindex and bit
                                                        // size in one 32-bit value. Example: index 0x6000,
                                                        // subindex 1, size 16 gives 0x60000110, which is
                                                        // sent as the decimal string "1610613008".
                                                        uint uiData = stPdoEntry.uiIndex << 16 | (uint)(stPdoEntry.usSubIndex << 8) | stPdoEntry.uiSize;
                                                        sdo = AddSDOCmd((int)stPdo.uiIndex, iEntryCount, 32, stInfo, uiData.ToString(), "UDINT", iSlaveSdoTimeout, string.Empty, false);
                                                        sdoItems2.Add(sdo);
                                                    }
                                                    stInfo = string.Format("download pdo mapping 0x{0} count", stPdo.uiIndex.ToString("x"));
                                                    sdo = AddSDOCmd((int)stPdo.uiIndex, 0, 8, stInfo, iEntryCount.ToString(), "USINT", iSlaveSdoTimeout, string.Empty, false);
                                                    sdoItems2.Add(sdo);
                                                }
                                            }
                                            if (bUsePdosAssign)
                                            {
                                                stInfo = string.Format("download pdo 0x{0}:{1} index", assignPdoIndex.ToString("x"), iCount);
                                                // The PDO index value is written in decimal, e.g.
                                                // 0x1A00 becomes "6656". iCount supplies the
                                                // subindex, so the PDOs keep their list order.
                                                EtherCATConfigConfigSlaveMailboxCoEInitCmd sdo = AddSDOCmd(assignPdoIndex, (int)iCount, 16, stInfo, stPdo.uiIndex.ToString(), "UINT", iSlaveSdoTimeout, string.Empty, false);
                                                sdoItems2.Add(sdo);
                                            }
                                        }
                                    }
                                    if (bUsePdosAssign)
                                    {
                                        stInfo = string.Format("download pdo 0x{0} count", assignPdoIndex.ToString("x"));
                                        EtherCATConfigConfigSlaveMailboxCoEInitCmd sdo = AddSDOCmd(assignPdoIndex, 0, 8, stInfo, iCount.ToString(), "USINT", iSlaveSdoTimeout, string.Empty, false);
                                        sdoItems2.Add(sdo);
                                    }
                                }
                                iChannel++;
                            }
                        }
                    }
                    // Configured SDOs are appended after the generated ones. They keep their own
                    // transition text and complete-access flag, but all use the slave's SDO
                    // timeout.
                    for (int i = 0; i < sdoItems.Count; i++)
                    {
                        SDOITEM item = (SDOITEM)sdoItems[i];
                        EtherCATConfigConfigSlaveMailboxCoEInitCmd sdo = AddSDOCmd((int)item.uiIndex, item.usSubIndex, (int)item.uiSize, item.sName, item.sValue, item.sDataType, iSlaveSdoTimeout, item.sTransition, item.bCompleteAccess);
                        sdoItems2.Add(sdo);
                    }
                    // CoE is listed as a protocol even when no init commands result; the CoE
                    // element is created only if there is at least one command.
                    newSlaveData.liProtocols.Add(EtherCATConfigConfigSlaveMailboxProtocol.CoE);
                    if (sdoItems2.Count > 0)
                    {
                        EtherCATConfigConfigSlaveMailboxCoE coe = new EtherCATConfigConfigSlaveMailboxCoE();
                        newSlaveData.mailbox.CoE = coe;
                        coe.InitCmds = new EtherCATConfigConfigSlaveMailboxCoEInitCmd[sdoItems2.Count];
                        for (int i = 0; i < sdoItems2.Count; i++)
                        {
                            coe.InitCmds[i] = (EtherCATConfigConfigSlaveMailboxCoEInitCmd)sdoItems2[i];
                        }
                    }
                }
                #endregion

                #region sercos
                if (helper.HasSercos() && newSlaveData.mailbox != null)
                {
                    
                    helper.LoadIDNFromConfig();
                    ArrayList idnItems = helper.GetIDNList;
                    ArrayList idnItems2 = new ArrayList();
                    iChannel = 0;
                    // Marks which of the eight parameter sets have already received their
                    // "Telegram type" command, so each set gets it only once, before its first
                    // list.
                    bool[] arrParamSet = new bool[8];
                    if (bUsePdosConfig)
                    {
                        if (stSMAdr != null)
                        {
                            foreach (ETCStructSyncChannel stSM in stSMAdr)
                            {
                                bool bGenerate = false;
                                PDOTYPE type = PDOTYPE.RX;
                                if (stSM.byType == 0 && stSM.uiLength > 0)
                                {
                                    bGenerate = true;
                                    type = PDOTYPE.TX;
                                }
                                if (stSM.byType == 1 && stSM.uiLength > 0)
                                {
                                    bGenerate = true;
                                    type = PDOTYPE.RX;
                                }
                                if (bGenerate)
                                {
                                    string stInfo = string.Empty;
                                    // For every PDO of the sync manager's direction that has a
                                    // sync manager, the entry indices are collected except 134 and
                                    // 135, which the code skips as Sercos-specific. Each index is
                                    // written as its low and then high byte in decimal.
                                    foreach (PDOITEM stPdo in arrayList)
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        int iCount = 0;
                                        if (type == stPdo.Type && stPdo.iSm > -1)
                                        {
                                            foreach (PDOITEMENTRY stPdoEntry in stPdo.Entry)
                                            {
                                                if (stPdoEntry.uiIndex != 135 && stPdoEntry.uiIndex != 134)//skip sercos specific entries
                                                {
                                                    iCount++;
                                                    if (sb.Length > 0)
                                                    {
                                                        sb.Append(",");
                                                    }
                                                    sb.Append(System.Convert.ToString(stPdoEntry.uiIndex & 0xFF));
                                                    sb.Append(",");
                                                    sb.Append(System.Convert.ToString((stPdoEntry.uiIndex >> 8) & 0xFF));
                                                }
                                            }

                                        }

                                        if (sb.Length > 0)
                                        {
                                            // The value string begins with the byte count (two per
                                            // entry) as low and high byte, written twice, then the
                                            // index bytes. Example: three entries, the first
                                            // 0x0102, give "6,0,6,0,2,1,..." with a bit length of
                                            // (4 + 3 * 2) * 8 = 80.
                                            byte byNumberOfBytes = (byte)((iCount * 2) & 0xFF);
                                            byte byMostSignificantBytes = (byte)(((iCount * 2) >> 8) & 0xFF);
                                            string str = String.Format("{0},{1},{2},{3},{4}", byNumberOfBytes, byMostSignificantBytes, byNumberOfBytes, byMostSignificantBytes, sb.ToString());
                                            IDN idn = new IDN();
                                            // The PDO index is loaded into an IDN, whose
                                            // usParamSet and uiIDN properties supply the parameter
                                            // set and IDN for the commands below.
                                            idn.Bin = (ushort)stPdo.uiIndex;

                                            if (!arrParamSet[idn.usParamSet])
                                            {
                                                arrParamSet[idn.usParamSet] = true;

                                                EtherCATConfigConfigSlaveMailboxSoEInitCmd idnCmd = AddIdnCmd(15, idn.usParamSet, 16, "Telegram type", "7", iSlaveSdoTimeout, string.Empty, false);
                                                idnItems2.Add(idnCmd);
                                            }
                                            // RX PDOs produce the list labelled "MDT list" and TX
                                            // PDOs the list labelled "AT list". These lists are
                                            // sent with the complete-access argument true, unlike
                                            // the configured IDNs.
                                            if (type == PDOTYPE.RX)
                                            {
                                                stInfo = "MDT list";
                                            }
                                            if (type == PDOTYPE.TX)
                                            {
                                                stInfo = "AT list";
                                            }
                                            int iBitLen = (4 + iCount * 2) * 8;
                                            EtherCATConfigConfigSlaveMailboxSoEInitCmd cmd2 = AddIdnCmd(idn.uiIDN, idn.usParamSet, iBitLen, stInfo, str, iSlaveSdoTimeout, string.Empty, true);
                                            idnItems2.Add(cmd2);
                                        }
                                    }
                                }
                                iChannel++;
                            }

                        }
                    }
                    // Configured IDNs are appended after the generated lists. The item's
                    // iSercosChannel takes the place of the parameter set argument.
                    for (int i = 0; i < idnItems.Count; i++)
                    {
                        SDOITEM item = (SDOITEM)idnItems[i];
                        EtherCATConfigConfigSlaveMailboxSoEInitCmd idn = AddIdnCmd((int)item.uiIndex, item.iSercosChannel, (int)item.uiSize, item.sName, item.sValue, iSlaveSdoTimeout, item.sTransition, false);
                        idnItems2.Add(idn);
                    }
                    newSlaveData.liProtocols.Add(EtherCATConfigConfigSlaveMailboxProtocol.SoE);
                    if (idnItems2.Count > 0)
                    {
                        EtherCATConfigConfigSlaveMailboxSoE soe = new EtherCATConfigConfigSlaveMailboxSoE();
                        newSlaveData.mailbox.SoE = soe;
                        soe.InitCmds = new EtherCATConfigConfigSlaveMailboxSoEInitCmd[idnItems2.Count];
                        for (int i = 0; i < idnItems2.Count; i++)
                        {
                            soe.InitCmds[i] = (EtherCATConfigConfigSlaveMailboxSoEInitCmd)idnItems2[i];
                        }
                    }
                }
                #endregion

                #region foe
                // FoE only adds a protocol entry; no init commands are produced for it.
                if (helper.HasFoE())
                {
                    newSlaveData.liProtocols.Add(EtherCATConfigConfigSlaveMailboxProtocol.FoE);
                }

                #endregion

                #region eoe
                if (helper.HasEoE())
                {

                    // With the IP port enabled, one fixed 62-byte init command is built for the IP
                    // and PS transitions with timeout 0. Offsets: 0 and 4 are set below, 8 to 13
                    // hold the MAC, then IP 14, subnet 18, gateway 22, DNS server 26 and the DNS
                    // name from 30.
                    if (bUseIpPort)
                    {
                        EtherCATConfigConfigSlaveMailboxEoE eoeVisible = new EtherCATConfigConfigSlaveMailboxEoE();
                        newSlaveData.mailbox.EoE = eoeVisible;
                        eoeVisible.InitCmds = new MailboxCmdType[1];
                        eoeVisible.InitCmds[0] = new MailboxCmdType();
                        eoeVisible.InitCmds[0].Fixed = true;
                        eoeVisible.InitCmds[0].Transition = new TransitionType[2];
                        eoeVisible.InitCmds[0].Transition[0] = TransitionType.IP;
                        eoeVisible.InitCmds[0].Transition[1] = TransitionType.PS;
                        eoeVisible.InitCmds[0].Comment = "eoe init";
                        eoeVisible.InitCmds[0].Timeout = 0;
                        eoeVisible.InitCmds[0].Data = new Byte[62];
                        eoeVisible.InitCmds[0].Data[0] = 0x02;
                        // The flag byte starts at 0x07 and adds 0x08 for a non-zero gateway, 0x10
                        // for a non-zero DNS server and 0x20 for a DNS name. For example, a
                        // gateway with no DNS data gives 0x0F.
                        byte byFlags = 0x07;
                        if(arrDefaultGateway[0] != 0 || arrDefaultGateway[1] != 0 || arrDefaultGateway[2] != 0 || arrDefaultGateway[3] != 0)
                            byFlags |= 0x08;
                        if(arrDnsServer[0] != 0 || arrDnsServer[1] != 0 || arrDnsServer[2] != 0 || arrDnsServer[3] != 0)
                            byFlags |= 0x10;
                        if (!string.IsNullOrEmpty(sDnsName))
                            byFlags |= 0x20;
                        eoeVisible.InitCmds[0].Data[4] = byFlags;
                        macAddress.GetMacAddressArray.CopyTo(eoeVisible.InitCmds[0].Data, 8);
                        if (arrIpAddress != null)
                        {
                            // Array.Reverse works in place, so the bytes a, b, c, d go into the
                            // command as d, c, b, a. The same reversal applies to the subnet mask,
                            // gateway and DNS server.
                            Array.Reverse(arrIpAddress);
                            arrIpAddress.CopyTo(eoeVisible.InitCmds[0].Data, 14);//14..17
                        }
                        if (arrSubnetMask != null)
                        {
                            Array.Reverse(arrSubnetMask);
                            arrSubnetMask.CopyTo(eoeVisible.InitCmds[0].Data, 18);//18..21
                        }
                        if (arrDefaultGateway[0] != 0 || arrDefaultGateway[1] != 0 || arrDefaultGateway[2] != 0 || arrDefaultGateway[3] != 0)
                        {
                            Array.Reverse(arrDefaultGateway);
                            arrDefaultGateway.CopyTo(eoeVisible.InitCmds[0].Data, 22);//22..25
                        }

                        if (arrDnsServer[0] != 0 || arrDnsServer[1] != 0 || arrDnsServer[2] != 0 || arrDnsServer[3] != 0)
                        {
                            Array.Reverse(arrDnsServer);
                            arrDnsServer.CopyTo(eoeVisible.InitCmds[0].Data, 26);//26..29
                        }

                        if (!string.IsNullOrEmpty(sDnsName))
                        {
                            // The trimmed name is written one byte per character from offset 30 up
                            // to the end of the 62-byte buffer, so at most 32 characters fit. Each
                            // char is cast to byte, keeping only its low 8 bits.
                            char[] arrAscii = sDnsName.Trim().ToCharArray();
                            int iStart = 30;
                            foreach (char c in arrAscii)
                            {
                                if (iStart >= eoeVisible.InitCmds[0].Data.Length)
                                    break;
                                eoeVisible.InitCmds[0].Data[iStart++] = (byte)c;
                            }
                        }
                    }


                    newSlaveData.liProtocols.Add(EtherCATConfigConfigSlaveMailboxProtocol.EoE);
                    // The EoE count grows only when the device supports EoE and its EoE-enabled
                    // parameter was true.
                    if (bIsEoeSlave)
                        _uiEoeCount++;
                }
                #endregion

                // The mailbox protocol array is copied from liProtocols in the order CoE, SoE,
                // FoE, EoE, as far as each was added.
                if (newSlaveData.liProtocols.Count > 0)
                {
                    newSlaveData.mailbox.Protocol = new EtherCATConfigConfigSlaveMailboxProtocol[newSlaveData.liProtocols.Count];
                    newSlaveData.liProtocols.CopyTo(newSlaveData.mailbox.Protocol);
                }
                
                // These transition lists are reused by many commands below. Their contents, not
                // their names, decide in which transitions a command runs; for example,
                // liPreopSafeopHard (1479) holds only PS.
                List<TransitionType> liPReopSafeop = new List<TransitionType>();
                liPReopSafeop.Add(TransitionType.PI);
                liPReopSafeop.Add(TransitionType.BI);
                liPReopSafeop.Add(TransitionType.SI);
                liPReopSafeop.Add(TransitionType.OI);
                List<TransitionType> liPreopSafeop = new List<TransitionType>();
                liPreopSafeop.Add(TransitionType.PI);
                liPreopSafeop.Add(TransitionType.SI);
                liPreopSafeop.Add(TransitionType.OI);
                List<TransitionType> liReset = new List<TransitionType>();
                liReset.Add(TransitionType.IP);
                liReset.Add(TransitionType.IB);
                liReset.Add(TransitionType.PI);
                liReset.Add(TransitionType.SI);
                liReset.Add(TransitionType.OI);
                List<TransitionType> liBootOnly = new List<TransitionType>();
                liBootOnly.Add(TransitionType.BI);
                List<TransitionType> liInitBoot = new List<TransitionType>();
                liInitBoot.Add(TransitionType.IP);
                liInitBoot.Add(TransitionType.IB);
                List<TransitionType> liInitOnly = new List<TransitionType>();
                liInitOnly.Add(TransitionType.IP);


                // The init command list is rebuilt from scratch, and the order of the Add calls
                // below is the order in the list.
                newSlaveData.initcommands.Clear();
                ECatCmdType cmd;
                int iRetries = 3;
                byte[] arrData;
                byte[] arrFlags;
                byte[] arrMask;
                #region "init commands"
                arrData = new byte[] { 0x11, 0x00 };//state machine change to init
                // Auto-increment addressing uses a 16-bit two's complement form, so a negative
                // address is folded into 0..0xFFFF. For example, −2 becomes 0x10000 − 2 = 0xFFFE,
                // and 0 stays 0.
                int iConfAddress = newSlaveData.iAutoIncAddr;
                if (iConfAddress < 0)
                    iConfAddress = (0x10000 + iConfAddress);
                cmd = FillEcatCmd(liPReopSafeop, ECatCommands.CMD_APWR, iConfAddress, 0x120, arrData, "set device state to INIT", ECatCmdTypeRequires.cycle, false, iRetries);
                newSlaveData.initcommands.Add(cmd);
                arrData = new byte[] { 0x00, 0x00 };
                arrFlags = new byte[] { 0x1, 0x00 };
                arrMask = new byte[] { 0x0F, 0x00 };
                // The INIT check reads the register and compares it under the given flags and
                // mask. The BI transition gets its own copy with twice the back-to-init timeout,
                // e.g. 5000 becomes 10000.
                cmd = FillEcatCmd(liPreopSafeop, ECatCommands.CMD_APRD, iConfAddress, 0x130, arrData, arrFlags, arrMask, iBackToInitTimeout, "check device state for INIT", ECatCmdTypeRequires.cycle, false, iRetries);
                newSlaveData.initcommands.Add(cmd);
                cmd = FillEcatCmd(liBootOnly, ECatCommands.CMD_APRD, iConfAddress, 0x130, arrData, arrFlags, arrMask, iBackToInitTimeout * 2, "check device state for INIT", ECatCmdTypeRequires.cycle, false, iRetries);
                newSlaveData.initcommands.Add(cmd);


                arrData = new byte[] { 0x11, 0x00 };
                cmd = FillEcatCmd(liInitBoot, ECatCommands.CMD_APWR, iConfAddress, 0x120, arrData, "set device state to INIT", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);
                arrData = new byte[] { 0x00, 0x00 };
                cmd = FillEcatCmd(liInitBoot, ECatCommands.CMD_APRD, iConfAddress, 0x130, arrData, arrFlags, arrMask, iInitPreopTimeout, "check device state for INIT", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);
                arrData = new byte[] { 0x00 };
                // The EEPROM is handed to ECAT in IP before the identity checks, which go through
                // the same register block at 0x502 and 0x508.
                cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x500, arrData, "assign EEPROM to ECAT", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);
                if (bCheckVendorID)
                {
                    // Each identity check writes a six-byte command to 0x502 and then reads back
                    // at 0x508, comparing against the expected value in little-endian order. The
                    // third command byte differs per check: 0x08 vendor, 0x0A product, 0x0C
                    // revision low part, 0x0D revision high word.
                    arrData = new byte[] { 0x00, 0x01, 0x08, 0x00, 0x00, 0x00 };
                    cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check vendor id", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                    arrData = new byte[] { 0x00, 0x00, 0x00, 0x00 };
                    // The expected vendor ID is split low byte first, e.g. 0x00000002 becomes 02
                    // 00 00 00. The product code and revision below use the same split.
                    byte[] arrTest = new byte[] { (byte)(newSlaveData.uiVendorID & 0xFF), (byte)((newSlaveData.uiVendorID >> 8) & 0xFF), (byte)((newSlaveData.uiVendorID >> 16) & 0xFF), (byte)((newSlaveData.uiVendorID >> 24) & 0xFF) };
                    byte[] arrTestFlags = null;
                    cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest, arrTestFlags, 100, "check vendor id", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                }
                if (bCheckProductCode)
                {
                    arrData = new byte[] { 0x00, 0x01, 0x0A, 0x00, 0x00, 0x00 };
                    cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check product code", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                    arrData = new byte[] { 0x00, 0x00, 0x00, 0x00 };
                    byte[] arrTest = new byte[] { (byte)(newSlaveData.uiProductCode & 0xFF), (byte)((newSlaveData.uiProductCode >> 8) & 0xFF), (byte)((newSlaveData.uiProductCode >> 16) & 0xFF), (byte)((newSlaveData.uiProductCode >> 24) & 0xFF) };
                    byte[] arrTestFlags = null;
                    cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest, arrTestFlags, 100, "check product id", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                }
                if (bCheckRevisionNumber)
                {
                    // Compare types, as the labels name them: 0 checks all 32 bits; 1 checks all
                    // 32 bits labelled ">="; 2 checks the low word only; 3 checks the low word,
                    // then the high word labelled ">="; 4 checks the high word only; 5 checks the
                    // low word labelled ">=", then the high word. Any other value emits no
                    // revision check.
                    switch (byRevisionNumberCompareType)
                    {
                        case 0:
                            arrData = new byte[] { 0x00, 0x01, 0x0C, 0x00, 0x00, 0x00 };
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check revision number", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x00, 0x00, 0x00 };
                            byte[] arrTest = new byte[] { (byte)(newSlaveData.uiRevisionNo & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 8) & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 16) & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 24) & 0xFF) };
                            byte[] arrTestFlags = null;
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest, arrTestFlags, 100, "check revision number", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            break;
                        case 1:
                            arrData = new byte[] { 0x00, 0x01, 0x0C, 0x00, 0x00, 0x00 };
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check revision number (>=)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x00, 0x00, 0x00 };
                            byte[] arrTest2 = new byte[] { (byte)(newSlaveData.uiRevisionNo & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 8) & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 16) & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 24) & 0xFF) };
                            byte[] arrTestFlags2 = null;
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest2, arrTestFlags2, 100, "check revision number (>=)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            break;
                        case 2:
                            arrData = new byte[] { 0x00, 0x01, 0x0C, 0x00, 0x00, 0x00 };
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check revision number (lo word)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x00 };
                            byte[] arrTest3 = new byte[] { (byte)(newSlaveData.uiRevisionNo & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 8) & 0xFF) };
                            byte[] arrTestFlags3 = null;
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest3, arrTestFlags3, 100, "check revision number (lo word)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            break;
                        case 3:
                            arrData = new byte[] { 0x00, 0x01, 0x0C, 0x00, 0x00, 0x00 };
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check revision number (lo word)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x00 };
                            byte[] arrTest4 = new byte[] { (byte)(newSlaveData.uiRevisionNo & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 8) & 0xFF) };
                            byte[] arrTestFlags4 = null;
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest4, arrTestFlags4, 100, "check revision number (lo word)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x01, 0x0D, 0x00, 0x00, 0x00 };
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check revision number (high word >=)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x00 };
                            byte[] arrTest5 = new byte[] { (byte)((newSlaveData.uiRevisionNo >> 16) & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 24) & 0xFF) };
                            byte[] arrTestFlags5 = null;
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest5, arrTestFlags5, 100, "check revision number (high word >=)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            break;
                        case 4:
                            arrData = new byte[] { 0x00, 0x01, 0x0D, 0x00, 0x00, 0x00 };
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check revision number (high word)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x00 };
                            byte[] arrTest6 = new byte[] { (byte)((newSlaveData.uiRevisionNo >> 16) & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 24) & 0xFF) };
                            byte[] arrTestFlags6 = null;
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest6, arrTestFlags6, 100, "check revision number (high word)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            break;
                        case 5:
                            arrData = new byte[] { 0x00, 0x01, 0x0C, 0x00, 0x00, 0x00 };
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check revision number (lo word >=)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x00 };
                            byte[] arrTest7 = new byte[] { (byte)(newSlaveData.uiRevisionNo & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 8) & 0xFF) };
                            byte[] arrTestFlags7 = null;
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest7, arrTestFlags7, 100, "check revision number (lo word >=)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x01, 0x0D, 0x00, 0x00, 0x00 };
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APWR, iConfAddress, 0x502, arrData, "check revision number (high word)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            arrData = new byte[] { 0x00, 0x00 };
                            byte[] arrTest8 = new byte[] { (byte)((newSlaveData.uiRevisionNo >> 16) & 0xFF), (byte)((newSlaveData.uiRevisionNo >> 24) & 0xFF) };
                            byte[] arrTestFlags8 = null;
                            cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_APRD, iConfAddress, 0x508, arrData, arrTest8, arrTestFlags8, 100, "check revision number (high word)", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            break;
                        default:
                            break;
                    }
                }

                // The physical address is written as two bytes, low byte first, through the
                // auto-increment address in IP and IB. For example, 1003 (0x03EB) becomes EB 03.
                // All later node-addressed commands depend on it.
                arrData = new byte[] { (byte)(newSlaveData.iPhysAddr & 0xFF), (byte)((newSlaveData.iPhysAddr >> 8) & 0xFF) };
                cmd = FillEcatCmd(liInitBoot, ECatCommands.CMD_APWR, iConfAddress, 0x10, arrData, "set physical address", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);
                #region DC setup
                List<TransitionType> liPreopSafeopHard = new List<TransitionType>();
                liPreopSafeopHard.Add(TransitionType.PS);
                List<TransitionType> liPreopOpSafeop = new List<TransitionType>();
                liPreopOpSafeop.Add(TransitionType.SP);
                liPreopOpSafeop.Add(TransitionType.OP);
                // DC commands exist only for DC-enabled slaves. Activation is cleared in SI and OI
                // through the auto-increment address and in SP and OP through the physical
                // address; cycle times, start time, activation and latch configuration are then
                // written in PS.
                if (newSlaveData.bDCEnable)
                {
                    List<TransitionType> liSafeopOpSafeop = new List<TransitionType>();
                    liSafeopOpSafeop.Add(TransitionType.SI);
                    liSafeopOpSafeop.Add(TransitionType.OI);
                    arrData = new byte[] { 0x00, 0x00 };
                    cmd = FillEcatCmd(liSafeopOpSafeop, ECatCommands.CMD_APWR, iConfAddress, 0x980, arrData, "clear DC activation", ECatCmdTypeRequires.cycle, false, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                    cmd = FillEcatCmd(liPreopOpSafeop, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x980, arrData, "clear DC activation", ECatCmdTypeRequires.cycle, false, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                    
                    UInt32 uiSync0CycleTimeNs = 0;
                    UInt32 uiSync1CycleTimeNs = 0;
                    try
                    {
                        // Cycle times are multiplied by 1000 into the Ns variables. Sync1 gets
                        // (Sync1 / Sync0 − 1) whole Sync0 cycles plus the Sync1 shift modulo one
                        // Sync0 cycle. Example: Sync0 1000, Sync1 3000, shift 250 gives 1,000,000
                        // and 2 * 1,000,000 + 250,000 = 2,250,000. Integer division truncates, so
                        // Sync1 2500 counts as 2 cycles.
                        uiSync0CycleTimeNs = (UInt32) (newSlaveData.iSync0CycleTime*1000);
                        // A zero Sync0 cycle skips the division, which leaves Sync1 at 0. Any
                        // exception in this block is swallowed, and the values computed so far are
                        // kept.
                        if (newSlaveData.iSync0CycleTime != 0)
                        {
                            uiSync1CycleTimeNs = (UInt32)((newSlaveData.iSync1CycleTime / newSlaveData.iSync0CycleTime - 1) * uiSync0CycleTimeNs);
                            uiSync1CycleTimeNs += (UInt32)((newSlaveData.iSync1ShiftTime * 1000) % uiSync0CycleTimeNs);
                        }
                        newSlaveData.iCalculatedSync1CycleTime = (int)uiSync1CycleTimeNs;
                    }
                    catch
                    {
                        
                    }
                    // The cycle time command writes eight bytes: Sync0 cycle and then Sync1 cycle,
                    // each little-endian.
                    arrData = new byte[] {
                        (byte)((uiSync0CycleTimeNs ) & 0xFF),
                        (byte)((uiSync0CycleTimeNs >> 8) & 0xFF),
                        (byte)((uiSync0CycleTimeNs >> 16) & 0xFF),
                        (byte)((uiSync0CycleTimeNs >> 24) & 0xFF),
                        (byte)((uiSync1CycleTimeNs ) & 0xFF),
                        (byte)((uiSync1CycleTimeNs >> 8) & 0xFF),
                        (byte)((uiSync1CycleTimeNs >> 16) & 0xFF),
                        (byte)((uiSync1CycleTimeNs >> 24) & 0xFF),   
    
                    };
                    cmd = FillEcatCmd(liPreopSafeopHard, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x9A0, arrData, "set DC cycle time", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                    arrData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
                    // Only the Sync0 shift is placed in the start time, scaled by 1000 into the
                    // low four bytes; the upper four stay zero. Example: shift 100 gives 100,000 =
                    // 0x186A0, i.e. A0 86 01 00 00 00 00 00.
                    UInt32 uiSyncStartFT = (UInt32)(newSlaveData.iSync0ShiftTime * 1000);
                    arrData[0] = (byte)((uiSyncStartFT) & 0xFF);
                    arrData[1] = (byte)((uiSyncStartFT >> 8) & 0xFF);
                    arrData[2] = (byte)((uiSyncStartFT >> 16) & 0xFF);
                    arrData[3] = (byte)((uiSyncStartFT >> 24) & 0xFF);
                    cmd = FillEcatCmd(liPreopSafeopHard, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x990, arrData, "set DC start time", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                    arrData = new byte[] { 0x00, 0x00 };
                    // Byte 0 holds the cyclic unit control value. Byte 1 starts at 0x01 and adds
                    // 0x02 for Sync0 and 0x04 for Sync1, so with both enabled it is 0x07.
                    arrData[1] = 0x01;
                    arrData[0] = newSlaveData.byCyclicUnitControl;
                    if (newSlaveData.bSync0Enable)
                        arrData[1] |= 0x02;
                    if (newSlaveData.bSync1Enable)
                        arrData[1] |= 0x04;
                    cmd = FillEcatCmd(liPreopSafeopHard, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x980, arrData, "set DC activation", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                    arrData = new byte[] { 0x00, 0x00 };
                    cmd = FillEcatCmd(liPreopSafeopHard, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x9A8, arrData, "set DC latch cfg", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                }
                #endregion
                arrData = new byte[] { 0x02, 0x00 };
                cmd = FillEcatCmd(liPreopOpSafeop, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x120, arrData, "set device state to preop", ECatCmdTypeRequires.cycle, false, 300);
                newSlaveData.initcommands.Add(cmd);
                // For each sync manager, in table order, the register is 0x800 + 8 * channel, e.g.
                // channel 2 gives 0x810. Mailbox sync managers are cleared in the reset
                // transitions and in BI, and are set in IP. Other types, including unknown ones,
                // are cleared in IP, SP, SI, OP and OI and set in PS.
                if (stSMAdr != null)
                {
                    iChannel = 0;
                    List<TransitionType> target = null;
                    foreach (ETCStructSyncChannel stSM in stSMAdr)
                    {
                        bool bGenerate = false;
                        bool bInSetting = false;
                        string stTestInfo = string.Empty;
                        switch (stSM.byType)
                        {
                            case 2:
                                {
                                    bGenerate = true;
                                    bInSetting = true;
                                    stTestInfo = "mailbox in";
                                    target = liInitOnly;
                                }
                                break;
                            case 3:
                                {
                                    bGenerate = true;
                                    bInSetting = true;
                                    stTestInfo = "mailbox out";
                                    target = liInitOnly;
                                }
                                break;
                            case 0:
                                {
                                    bGenerate = true;
                                    stTestInfo = "inputs";
                                    target = liPreopSafeopHard;
                                }
                                break;
                            case 1:
                                {
                                    bGenerate = true;
                                    stTestInfo = "outputs";
                                    target = liPreopSafeopHard;
                                }
                                break;
                            default:
                                {
                                    bGenerate = true;
                                    stTestInfo = "unknown";
                                    target = liPreopSafeopHard;
                                }
                                break;
                        }
                        // Mailbox sync managers are cleared whether or not they are virtual. A
                        // process sync manager marked virtual is neither cleared nor set.
                        if (bInSetting)
                        {
                            arrData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                            string stTest = string.Format("clear sm {0} ({1})", iChannel, stTestInfo);
                            cmd = FillEcatCmd(liReset, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x800 + iChannel * 8, arrData, stTest, ECatCmdTypeRequires.cycle, false, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                            cmd = FillEcatCmd(liBootOnly, ECatCommands.CMD_APWR, iConfAddress, 0x800 + iChannel * 8, arrData, stTest, ECatCmdTypeRequires.cycle, false, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                        }
                        else if (stSM.byVirtual == 0)
                        {
                            List<TransitionType> linitPreopSafeopOpFixed = new List<TransitionType>();
                            linitPreopSafeopOpFixed.Add(TransitionType.IP);
                            linitPreopSafeopOpFixed.Add(TransitionType.SP);
                            linitPreopSafeopOpFixed.Add(TransitionType.SI);
                            linitPreopSafeopOpFixed.Add(TransitionType.OP);
                            linitPreopSafeopOpFixed.Add(TransitionType.OI);

                            arrData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                            string stTest = string.Format("clear sm {0} ({1})", iChannel, stTestInfo);
                            cmd = FillEcatCmd(linitPreopSafeopOpFixed, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x800 + iChannel * 8, arrData, stTest, ECatCmdTypeRequires.cycle, false, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                        }
                        if (bGenerate && stSM.byVirtual == 0)
                        {
                            // The eight bytes are the physical start, the length (both
                            // little-endian), the control and event flags, and an activate byte
                            // that is forced to 0 for a zero-length sync manager.
                            arrData = new byte[] {
                                (byte)((stSM.uiPhysStartAdr) & 0xFF),
                                (byte)((stSM.uiPhysStartAdr >> 8) & 0xFF),
                                (byte)(( stSM.uiLength ) & 0xFF),
                                (byte)(( stSM.uiLength  >> 8) & 0xFF),
                                stSM.byFlagTypeDir,
                                stSM.byFlagEvent,
                                (stSM.uiLength > 0 ? stSM.byFlagCtrl : (byte)0),
                                0x00
                            };
                            string stTest = string.Format("set sm {0} ({1})", iChannel, stTestInfo);
                            cmd = FillEcatCmd(target, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x800 + iChannel * 8, arrData, stTest, false, 1, iRetries);
                            newSlaveData.initcommands.Add(cmd);
                        }
                        iChannel++;
                    }
                }
                bool bHasCyclicInputs = false;
                bool bHasCyclicOutputs = false;
                if (stFMMUAdr != null)
                {
                    // The counts of output and input FMMUs decide the sizing below. With exactly
                    // one FMMU in a direction, auto configuration sizes it from the slave's own
                    // bit total; with several, each uses its own mask length.
                    int iFmmuIndex = 0;
                    uint uiNumberOfOutputs = 0;
                    uint uiNumberOfInputs = 0;

                    foreach (ETCStructMMUChannel stMMU in stFMMUAdr)
                    {

                        if (stMMU.byAccess == 2)
                        {
                            uiNumberOfOutputs++;
                        }
                        if (stMMU.byAccess == 1)
                        {
                            uiNumberOfInputs++;
                        }
                    }

                    foreach (ETCStructMMUChannel stMMU in stFMMUAdr)
                    {

                        string stTest = string.Empty;
                        bool bWriteFmmu = false;
                        uint uiFmmuAdrAdd = 0;

                        // Local copies of the FMMU's logical placement, so that auto configuration
                        // can move it in the image without changing the FMMU table entry.
                        uint uiGlobStartAdr = stMMU.dwGlobStartAdr;
                        byte byStartBit = stMMU.byStartBit;
                        byte byEndBit = stMMU.byEndBit;
                        uint uiLength = stMMU.uiLength;


                        List<TransitionType> liTarget = null;

                        int iStartOffset = 0;
                        int iLastImageOffset = 0;
                        if (stMMU.uiPhysStartAdr >= 0x900 || stMMU.uiPhysStartAdr < 0x800)//not the mailbox status address
                        {
                            // This is the FMMU's span in bits. For example, length 2 with bits 0
                            // to 7 gives 8 + 7 + 1 = 16.
                            uint uiMaskLength = (uint)((stMMU.uiLength - 1) * 8) + (uint)(stMMU.byEndBit - stMMU.byStartBit) + 1;
                            if (stMMU.byAccess == 2)
                            {
                                bHasCyclicOutputs = true;
                                stTest = string.Format("set fmmu {0 }(outputs)", iFmmuIndex);
                                // The byte offset from the first output bit of the image to this
                                // slave's current output bit. For example, offset 100 and start 64
                                // give 36 bits, i.e. byte 4, and start bit 36 mod 8 = 4.
                                uiFmmuAdrAdd = (uint)(_iOutputOffset - _iOutputStartOffset) / 8;
                                bWriteFmmu = true;

                                if (_bAutoConfig)
                                {
                                    // In shared-image LRW mode, outputs are placed relative to the
                                    // input image start. Otherwise they use the output image
                                    // start.
                                    if (_bMasterUseLRW && !bUseLrdLwr)
                                        uiGlobStartAdr = _uiImageInStartAddress;
                                    else
                                        uiGlobStartAdr = _uiImageOutStartAddress;
                                    byStartBit = (byte)((_iOutputOffset - _iOutputStartOffset) % 8);
                                    if (uiNumberOfOutputs == 1)
                                    {
                                        byEndBit = (byte)((_iOutputOffset - _iOutputStartOffset + iOutCurBitInSetting - 1) % 8);
                                        uiLength = (uint)(iOutCurBitInSetting + 7) / 8;
                                    }
                                    else
                                        byEndBit = (byte)((_iOutputOffset - _iOutputStartOffset + (long)uiMaskLength - 1) % 8);

                                    // A start bit greater than the end bit means the data crosses
                                    // one more byte. For example, start bit 4 with 6 bits ends at
                                    // bit (4 + 6 − 1) mod 8 = 1, so a one-byte length grows to 2.
                                    if (byStartBit > byEndBit)
                                        uiLength++;
                                }
                                liTarget = liPreopSafeopHard;
                                // iStartOffset keeps the bit position before this FMMU and
                                // iLastImageOffset the position after it. They become the start
                                // and end of the cyclic data group at 1919 and 2012. The shared
                                // offset advances here, but 2301 resets it to the value computed
                                // after the parameter loop.
                                iStartOffset = _iOutputOffset;
                                if (uiNumberOfOutputs == 1)
                                    _iOutputOffset += iOutCurBitInSetting;
                                else
                                    _iOutputOffset += (int)uiMaskLength;
                                iLastImageOffset = _iOutputOffset;
                            }
                            if (stMMU.byAccess == 1)
                            {
                                bHasCyclicInputs = true;
                                stTest = string.Format("set fmmu {0 }(inputs)", iFmmuIndex);
                                // Inputs use the same placement rules as outputs, always relative
                                // to the input image start, with the slave's input bit total for a
                                // single input FMMU.
                                uiFmmuAdrAdd = (uint)(_iInputOffset - _iInputStartOffset) / 8;
                                bWriteFmmu = true;
                                if (_bAutoConfig)
                                {
                                    uiGlobStartAdr = _uiImageInStartAddress;
                                    byStartBit = (byte)((_iInputOffset - _iInputStartOffset) % 8);
                                    if (uiNumberOfInputs == 1)
                                    {
                                        byEndBit = (byte)((_iInputOffset - _iInputStartOffset + iCurBitInSetting - 1) % 8);
                                        uiLength = (uint)(iCurBitInSetting + 7) / 8;
                                    }
                                    else
                                        byEndBit = (byte)((_iInputOffset - _iInputStartOffset + (long)uiMaskLength - 1) % 8);

                                    if (byStartBit > byEndBit)
                                        uiLength++;
                                }
                                liTarget = liPreopSafeopHard;
                                iStartOffset = _iInputOffset;
                                if (uiNumberOfInputs == 1)
                                    _iInputOffset += iCurBitInSetting;
                                else
                                    _iInputOffset += (int)uiMaskLength;
                                iLastImageOffset = _iInputOffset;
                            }
                        }
                        else
                        {
                            // Mailbox status FMMUs get a command only if they are input-direction.
                            // Their position is the shared mailbox bit offset: its byte is offset
                            // / 8, and both start and end bit are offset mod 8. For example,
                            // offset 10 gives byte 1, bit 2. The offset then advances by the
                            // FMMU's bit span.
                            if (stMMU.byAccess == 1)
                            {
                                stTest = string.Format("set fmmu {0 }(mailbox state)", iFmmuIndex);
                                uiFmmuAdrAdd = (uint)_iMailboxOffset;
                                uiFmmuAdrAdd /= 8;
                                bWriteFmmu = true;
                                if (_bAutoConfig)
                                    uiGlobStartAdr = _uiImageMailboxStartAddress;
                                else
                                {
                                    // In manual configuration the first slave with a mailbox
                                    // status FMMU sets the mailbox image start from its own global
                                    // address. In auto configuration every slave is placed
                                    // relative to that start.
                                    if (_iNumberMailboxFMMUSlaves == 0)
                                        _uiImageMailboxStartAddress = stMMU.dwGlobStartAdr;
                                }
                                byStartBit = (byte)(_iMailboxOffset % 8);
                                byEndBit = (byte)(_iMailboxOffset % 8);
                                _iMailboxOffset += (stMMU.byEndBit - stMMU.byStartBit + 1);
                                _iNumberMailboxFMMUSlaves++;
                                liTarget = liInitBoot;
                            }
                        }
                        if (bWriteFmmu)
                        {
                            if (liTarget != null)
                            {
                                // The FMMU is written to 0x600 + 16 * index. The index counts
                                // every FMMU in the table, including those that produce no
                                // command, so the register matches the FMMU's position.
                                arrData = new byte[] 
                                {
                                    0x00, 0x00, 0x00, 0x00,//4 bytes logical start address
                                    0x00, 0x00, //2 bytes length
                                    0x00, //logical start bit
                                    0x00, //logical end bit
                                    0x00, 0x00,//2 bytes phys address
                                    0x00,//physical start bit
                                    0x00,//type
                                    0x00, 0x00, 0x00, 0x00 //4 bytes flags
                                };
                                // In auto configuration the byte offset from 1685, 1718 or 1749 is
                                // added to the image start. In manual configuration the FMMU's own
                                // global address is kept.
                                if (_bAutoConfig)
                                    uiGlobStartAdr += uiFmmuAdrAdd;
                                arrData[0] = (byte)((uiGlobStartAdr) & 0xFF);
                                arrData[1] = (byte)((uiGlobStartAdr >> 8) & 0xFF);
                                arrData[2] = (byte)((uiGlobStartAdr >> 16) & 0xFF);
                                arrData[3] = (byte)((uiGlobStartAdr >> 24) & 0xFF);

                                arrData[4] = (byte)((uiLength) & 0xFF);
                                arrData[5] = (byte)((uiLength >> 8) & 0xFF);
                                arrData[6] = (byte)byStartBit;
                                arrData[7] = (byte)byEndBit;
                                arrData[8] = (byte)((stMMU.uiPhysStartAdr) & 0xFF);
                                arrData[9] = (byte)((stMMU.uiPhysStartAdr >> 8) & 0xFF);
                                arrData[10] = (byte)stMMU.byLogicalStartBit;
                                arrData[11] = stMMU.byAccess;
                                arrData[12] = (byte)((stMMU.dwFlags) & 0xFF);
                                arrData[13] = (byte)((stMMU.dwFlags >> 8) & 0xFF);
                                arrData[14] = (byte)((stMMU.dwFlags >> 16) & 0xFF);
                                arrData[15] = (byte)((stMMU.dwFlags >> 24) & 0xFF);


                                cmd = FillEcatCmd(liTarget, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x600 + iFmmuIndex * 16, arrData, stTest, false, 1, iRetries);
                                newSlaveData.initcommands.Add(cmd);

                                if(stMMU.uiPhysStartAdr >= 0x900 || stMMU.uiPhysStartAdr < 0x800)//not the mailbox status address
                                {
                                    if (stMMU.uiLength > 0)
                                    {
                                        CyclicDataCmdType btType;
                                        // Outputs use LWR and inputs LRD. The exception is the
                                        // shared-image LRW mode without separate LRD/LWR, where
                                        // both directions use LRW.
                                        if (!_bMasterUseLRW || bUseLrdLwr)
                                        {
                                            if (stMMU.byAccess == 2)
                                                btType = CyclicDataCmdType.CmdTypeLWR;
                                            else
                                                btType = CyclicDataCmdType.CmdTypeLRD;
                                        }
                                        else
                                            btType = CyclicDataCmdType.CmdTypeLRW;
                                        // An FMMU that no task claimed through its physical start
                                        // address is filed under the shared bus task Guid, so
                                        // every non-empty cyclic FMMU belongs to at least one
                                        // task.
                                        bool bOriginalTask = false;
                                        foreach (KeyValuePair<Guid, List<ETCStructMMUChannel>> cyclicFmmu in newSlaveData.dictCyclicFmmu)
                                        {
                                            foreach (ETCStructMMUChannel stOriginalMMU in cyclicFmmu.Value)
                                            {
                                                if(stOriginalMMU.uiPhysStartAdr == stMMU.uiPhysStartAdr)
                                                {
                                                    bOriginalTask = true;
                                                }
                                            }
                                        }

                                        if(!bOriginalTask)
                                        {
                                            if (!newSlaveData.dictCyclicFmmu.ContainsKey(_guidBusTask))
                                            {
                                                newSlaveData.dictCyclicFmmu.Add(_guidBusTask, new List<ETCStructMMUChannel>());
                                            }

                                            newSlaveData.dictCyclicFmmu[_guidBusTask].Add(stMMU);
                                        }

                                        // For every task whose list contains this FMMU (matched by
                                        // physical start address), the FMMU is merged into one of
                                        // that task's cyclic data groups of the same command type.
                                        foreach (KeyValuePair<Guid, List<ETCStructMMUChannel>> taskFmmu in newSlaveData.dictCyclicFmmu)
                                        {
                                            bool bForTask = false;
                                            Guid taskGuid = taskFmmu.Key;
                                            foreach (ETCStructMMUChannel stTaskMMU in taskFmmu.Value)
                                            {
                                                if (stTaskMMU.uiPhysStartAdr == stMMU.uiPhysStartAdr)
                                                {
                                                    bForTask = true;
                                                    break;
                                                }
                                            }

                                            if(bForTask)
                                            {
                                                EthercatCyclicData data = null;

                                                // ulCurBit is the FMMU's bit position relative to
                                                // the image start that the command type uses. For
                                                // example, global 0x1004, start 0x1000 and start bit
                                                // 3 give 35.
                                                ulong ulCurBit = 0;
                                                if(stMMU.byAccess == 2)
                                                {
                                                    if (_bMasterUseLRW && !bUseLrdLwr)
                                                    {
                                                        ulCurBit = (uint)(uiGlobStartAdr - _uiImageInStartAddress) * 8 + byStartBit;
                                                    }
                                                    else
                                                    {
                                                        ulCurBit = (uint)(uiGlobStartAdr - _uiImageOutStartAddress) * 8 + byStartBit;
                                                    }
                                                }
                                                if (stMMU.byAccess == 1)
                                                {
                                                    ulCurBit = (uint)(uiGlobStartAdr - _uiImageInStartAddress) * 8 + byStartBit;
                                                }


                                                // Reuses the first group of the same task and
                                                // command type whose send or receive range ends at
                                                // or after this FMMU's bit. Otherwise a new group is
                                                // created below.
                                                foreach (KeyValuePair<Guid, List<EthercatCyclicData>> bus in newSlaveData.dictCyclicCmds)
                                                {
                                            
                                                    foreach (EthercatCyclicData item in bus.Value)
                                                    {
                                                        if(bus.Key != taskGuid)
                                                            continue;

                                                        if(item.cmdType == btType && item.ulSendBitStartAddress+item.ulSendBitLength >= ulCurBit)
                                                        {
                                                            data = item;
                                                            break;
                                                        }
                                                        else if(item.cmdType == btType && item.ulRecvBitStartAddress+item.ulRecvBitLength >= ulCurBit)
                                                        {
                                                            data = item;
                                                            break;
                                                        }
                                                    }
                                                }
                                                if(data == null)
                                                {                                                    
                                                    // A new group's start offset is the FMMU's byte
                                                    // distance from the image start (manual
                                                    // configuration) or the saved bit offset divided by
                                                    // 8 (auto configuration), e.g. 36 gives 4.
                                                    data = new EthercatCyclicData();
                                                    data.cmdType = btType;
                                                    if (!_bAutoConfig)
                                                    {
                                                        if (stMMU.byAccess == 2)
                                                        {
                                                            if (_bMasterUseLRW && !bUseLrdLwr)
                                                            {
                                                                data.uiStartOffset = stMMU.dwGlobStartAdr - _uiImageInStartAddress;
                                                            }
                                                            else
                                                            {
                                                                data.uiStartOffset = stMMU.dwGlobStartAdr - _uiImageOutStartAddress;
                                                            }
                                                        }
                                                        if (stMMU.byAccess == 1)
                                                        {
                                                            data.uiStartOffset = stMMU.dwGlobStartAdr - _uiImageInStartAddress;
                                                        }
                                                    }
                                                    else
                                                        data.uiStartOffset = (uint)iStartOffset/8;
                                                    data.uiStartAddress = uiGlobStartAdr;
                                                    data.uiStartBit = byStartBit;

                                                    if(!newSlaveData.dictCyclicCmds.ContainsKey(taskGuid))
                                                    {
                                                        newSlaveData.dictCyclicCmds.Add(taskGuid, new List<EthercatCyclicData>());
                                                    }

                                                    newSlaveData.dictCyclicCmds[taskGuid].Add(data);
                                                }

                                        

                                                // The group's start bit for each direction is the
                                                // smallest FMMU bit seen so far; the first FMMU sets
                                                // it unconditionally.
                                                if(stMMU.byAccess == 1)
                                                {
                                                    if (!data.bRecvBitStartSet || ulCurBit < data.ulRecvBitStartAddress)
                                                    {
                                                        data.bRecvBitStartSet = true;
                                                        data.ulRecvBitStartAddress = ulCurBit;
                                                    }
                                                }
                                                if (stMMU.byAccess == 2)
                                                {
                                                    if (!data.bSendBitStartSet || ulCurBit < data.ulSendBitStartAddress )
                                                    {
                                                        data.bSendBitStartSet = true;
                                                        data.ulSendBitStartAddress = ulCurBit;
                                                    }
                                                }
                                                // If the FMMU begins inside the group's current
                                                // range, the length only grows to cover the FMMU's
                                                // end measured from the group start. Otherwise its
                                                // full span is appended. Example: start 0x1000,
                                                // length 16, FMMU at 0x1001 with one byte gives 8 +
                                                // 0 + 7 + 1 = 16, so the length is unchanged.
                                                if(stMMU.byAccess == 1)
                                                {
                                                    if(stMMU.dwGlobStartAdr * 8 < data.uiStartAddress * 8 + data.ulRecvBitLength)
                                                    {
                                                        ulong seek = (stMMU.dwGlobStartAdr - data.uiStartAddress) * 8 + (uiLength - 1) * 8 + byEndBit - byStartBit + 1;
                                                        if (seek > data.ulRecvBitLength)
                                                        {
                                                            data.ulRecvBitLength = seek;
                                                        }
                                                    }
                                                    else
                                                    data.ulRecvBitLength += (uiLength - 1) * 8 + byEndBit - byStartBit + 1;
                                                }
                                                if (stMMU.byAccess == 2)
                                                {
                                                    if (stMMU.dwGlobStartAdr * 8 < data.uiStartAddress * 8 + data.ulSendBitLength)
                                                    {
                                                        ulong seek = (stMMU.dwGlobStartAdr - data.uiStartAddress) * 8 + (uiLength - 1) * 8 + byEndBit - byStartBit + 1;
                                                        if (seek > data.ulSendBitLength)
                                                        {
                                                            data.ulSendBitLength = seek;
                                                        }
                                                    }
                                                    else
                                                    data.ulSendBitLength += (uiLength - 1) * 8 + byEndBit - byStartBit + 1;
                                                }

                                                // An FMMU whose physical address matches a sync
                                                // manager of type 5 still joins the group, but sets
                                                // neither the end offset nor the input or output
                                                // flag.
                                                bool bHasSync = false;
                                                if (stSMAdr != null)
                                                {
                                                    foreach (ETCStructSyncChannel stSMChannel in stSMAdr)
                                                    {
                                                        if (stSMChannel.uiPhysStartAdr == stMMU.uiPhysStartAdr && stSMChannel.byType == 5)
                                                        {
                                                            bHasSync = true;
                                                        }
                                                    }
                                                }

                                                if(!bHasSync)
                                                {
                                                    // The group's end offset is the furthest FMMU end in
                                                    // bytes (manual configuration) or the bit offset
                                                    // after this FMMU rounded up to whole bytes (auto
                                                    // configuration), e.g. 100 gives 13.
                                                    if (!_bAutoConfig)
                                                    {
                                                        uint uiTarget = 0;
                                                        if (stMMU.byAccess == 2)
                                                        {
                                                            if (_bMasterUseLRW && !bUseLrdLwr)
                                                            {
                                                                uiTarget = (stMMU.dwGlobStartAdr - _uiImageInStartAddress + stMMU.uiLength);
                                                            }
                                                            else
                                                            {
                                                                uiTarget = (stMMU.dwGlobStartAdr - _uiImageOutStartAddress + stMMU.uiLength);
                                                            }
                                                        }
                                                        if (stMMU.byAccess == 1)
                                                        {
                                                            uiTarget = (stMMU.dwGlobStartAdr - _uiImageInStartAddress + stMMU.uiLength);
                                                        }
                                                        if (uiTarget > data.uiOffset)
                                                            data.uiOffset = uiTarget;
                                                    }
                                                    else
                                                        data.uiOffset = (uint)(iLastImageOffset+7)/8;

                                                    if(stMMU.byAccess == 2)
                                                    {
                                                        data.bHasOutputs = true;
                                                    }
                                                    else
                                                    {
                                                        data.bHasInputs = true;
                                                    }
                                                }
                                            }
                                        }

                                        
                                    }
                                }
                            }
                        }
                        iFmmuIndex++;
                    }
                }


             

                // This fallback covers sync managers that have length but no cyclic FMMU in their
                // direction. Each gets a direct NPRD or NPWR command on its physical address for
                // OP and SAFEOP, placed at the current shared offset in bytes, which advances by
                // the sync manager's length, e.g. 96 gives byte 12 and a length of 4 moves on to
                // 128.
                if (stSMAdr != null)
                {
                    int iIndex1 = _iInputOffset;
                    int iIndex2 = _iOutputOffset;

                    foreach (ETCStructSyncChannel stSM in stSMAdr)
                    {
                        if (stSM.byType == 0 && !bHasCyclicInputs && stSM.uiLength > 0)//Input sm
                        {
                            List<EtherCATConfigConfigCyclicFrameCmdState> liRecvStates = new List<EtherCATConfigConfigCyclicFrameCmdState>();
                            liRecvStates.Add(EtherCATConfigConfigCyclicFrameCmdState.OP);
                            liRecvStates.Add(EtherCATConfigConfigCyclicFrameCmdState.SAFEOP);
                            int iOffset = iIndex1 / 8;
                            iIndex1 += (int)stSM.uiLength*8;

                            EtherCATConfigConfigCyclicFrameCmd cycleRecv = FillCycleFrameCmd(liRecvStates, ECatCommands.CMD_NPRD, newSlaveData.iPhysAddr, (int)stSM.uiPhysStartAdr,  (int)stSM.uiLength, "cyclic cmd", 1, iOffset, iOffset);
                            newSlaveData.liAdditionalCyclicCmds.Add(cycleRecv);
                        }
                        if (stSM.byType == 1 && !bHasCyclicOutputs && stSM.uiLength > 0)//Output sm
                        {
                            List<EtherCATConfigConfigCyclicFrameCmdState> liSendStates = new List<EtherCATConfigConfigCyclicFrameCmdState>();
                            liSendStates.Add(EtherCATConfigConfigCyclicFrameCmdState.OP);
                            liSendStates.Add(EtherCATConfigConfigCyclicFrameCmdState.SAFEOP);
                            int iOffset = iIndex2 / 8; 
                            iIndex2 += (int)stSM.uiLength * 8;


                            EtherCATConfigConfigCyclicFrameCmd cycleSend = FillCycleFrameCmd(liSendStates, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, (int)stSM.uiPhysStartAdr, (int)stSM.uiLength, "cyclic cmd", 1, iOffset, iOffset);
                            newSlaveData.liAdditionalCyclicCmds.Add(cycleSend);
                        }
                    }
                }


                // Send ranges are counted and then filled with the same filter (outputs present,
                // end offset greater than 0), across all tasks in dictionary order. The array
                // therefore has no empty slots, and the receive ranges below work the same way.
                if (bHasOutputs)
                {
                    int iCount = 0;
                    foreach(List<EthercatCyclicData> outputs in newSlaveData.dictCyclicCmds.Values)
                    {
                        foreach (EthercatCyclicData cycle in outputs)
                        {
                            if (cycle.bHasOutputs && cycle.uiOffset > 0)
                            {
                                iCount++;
                            }
                        }
                    }

                    newSlaveData.processdata.Send = new EtherCATConfigConfigSlaveProcessDataSend[iCount];
                    int iSendIndex = 0;
                    foreach(List<EthercatCyclicData> outputs in newSlaveData.dictCyclicCmds.Values)
                    {
                        foreach (EthercatCyclicData cycle in outputs)
                        {
                            if (cycle.bHasOutputs && cycle.uiOffset > 0)
                            {
                                newSlaveData.processdata.Send[iSendIndex] = new EtherCATConfigConfigSlaveProcessDataSend();
                                newSlaveData.processdata.Send[iSendIndex].BitLength = (int)cycle.ulSendBitLength;
                                newSlaveData.processdata.Send[iSendIndex].BitStart = (int)cycle.ulSendBitStartAddress;
                                iSendIndex++;
                            }
                        }
                    }
                }
                if (bHasInputs)
                {
                    int iCount = 0;
                    foreach (List<EthercatCyclicData> inputs in newSlaveData.dictCyclicCmds.Values)
                    {
                        foreach (EthercatCyclicData cycle in inputs)
                        {
                            if (cycle.bHasInputs && cycle.uiOffset > 0)
                            {
                                iCount++;
                            }
                        }
                    }

                    newSlaveData.processdata.Recv = new EtherCATConfigConfigSlaveProcessDataRecv[iCount];
                    int iRecvIndex = 0;
                    foreach (List<EthercatCyclicData> inputs in newSlaveData.dictCyclicCmds.Values)
                    {
                        foreach (EthercatCyclicData cycle in inputs)
                        {
                            if (cycle.bHasInputs && cycle.uiOffset > 0)
                            {
                                newSlaveData.processdata.Recv[iRecvIndex] = new EtherCATConfigConfigSlaveProcessDataRecv();
                                newSlaveData.processdata.Recv[iRecvIndex].BitLength = (int)cycle.ulRecvBitLength;
                                newSlaveData.processdata.Recv[iRecvIndex].BitStart = (int)cycle.ulRecvBitStartAddress;
                                iRecvIndex++;
                            }
                        }
                    }

                }

                // Each configured watchdog register is written as two bytes, low first, in IP
                // only. The labels name 0x400 the PDI divider, 0x410 the PDI watchdog and 0x420
                // the SM watchdog.
                if (bWatchdog100Specified)
                {
                    arrData = new byte[] { (byte)(iWatchdog100 & 0xFF), (byte)((iWatchdog100 >> 8) & 0xFF) };
                    cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_NPWR,  newSlaveData.iPhysAddr, 0x400, arrData,"set PDI divider", false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                }
                if (bWatchdog410Specified)
                {
                    arrData = new byte[] { (byte)(iWatchdog410 & 0xFF), (byte)((iWatchdog410 >> 8) & 0xFF) };
                    cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_NPWR,  newSlaveData.iPhysAddr, 0x410, arrData, "set PDI watchdog", false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                }
                if (bWatchdog420Specified)
                {
                    arrData = new byte[] { (byte)(iWatchdog420 & 0xFF), (byte)((iWatchdog420 >> 8) & 0xFF) };
                    cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_NPWR,  newSlaveData.iPhysAddr, 0x420, arrData, "set SM watchdog", false, 1, iRetries);
                    newSlaveData.initcommands.Add(cmd);
                }
                #endregion


                #region "helper stuff"
                // Bootstrap sync managers are set in IB from the EEPROM pairs: the receive mailbox
                // (type 2) uses bytes 4 to 7 and the send mailbox (type 3) bytes 0 to 3. These
                // match the bootstrap mailbox built at 1002.
                if (newSlaveData.mailbox != null && newSlaveData.byEEprom != null && newSlaveData.byEEprom.Length >= 8)
                {
                    List<TransitionType> liInitBootAny = new List<TransitionType>();
                    liInitBootAny.Add(TransitionType.IB);
                    string stTestInfo = string.Empty;
                    if (stSMAdr != null)
                    {
                        iChannel = 0;
                        foreach (ETCStructSyncChannel stSM in stSMAdr)
                        {
                            bool bGenerate = false;
                            switch (stSM.byType)
                            {
                                case 2:
                                    {
                                        bGenerate = true;
                                        stTestInfo = string.Format("set sm {0} (bootstrap in)", iChannel);
                                        arrData = new byte[] {
                                            newSlaveData.byEEprom[4],
                                            newSlaveData.byEEprom[5],
                                            newSlaveData.byEEprom[6],
                                            newSlaveData.byEEprom[7],
                                            stSM.byFlagTypeDir,
                                            stSM.byFlagEvent,
                                            (stSM.uiLength>0 ? stSM.byFlagCtrl : (byte) 0),
                                            0x00
                                        };
                                    }
                                    break;
                                case 3:
                                    {
                                        bGenerate = true;
                                        stTestInfo = string.Format("set sm {0} (bootstrap out)", iChannel);
                                        arrData = new byte[] {
                                            newSlaveData.byEEprom[0],
                                            newSlaveData.byEEprom[1],
                                            newSlaveData.byEEprom[2],
                                            newSlaveData.byEEprom[3],
                                            stSM.byFlagTypeDir,
                                            stSM.byFlagEvent,
                                            (stSM.uiLength>0 ? stSM.byFlagCtrl : (byte) 0),
                                            0x00
                                        };
                                    }
                                    break;
                            }
                            if (bGenerate)
                            {
                                cmd = FillEcatCmd(liInitBootAny, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x800 + iChannel * 8, arrData, stTestInfo, false, 1, iRetries);
                                newSlaveData.initcommands.Add(cmd);
                             }
                            iChannel++;
                        }
                    }
                }


                // The EEPROM goes to the PDI in IP and IB. Whether it comes back to ECAT in PI, SI
                // and OI, or in IP and BI through the auto-increment address at 2254, depends on
                // helper.AssignToPdi. II always hands it back.
                arrData = new byte[] { 0x01 };
                cmd = FillEcatCmd(liInitBoot, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x500, arrData, "assign EEProm to PDI", ECatCmdTypeRequires.cycle, false, 1, 3);
                newSlaveData.initcommands.Add(cmd);
                if (helper.AssignToPdi())
                {
                    List<TransitionType> liPseso = new List<TransitionType>();
                    liPseso.Add(TransitionType.PI);
                    liPseso.Add(TransitionType.SI);
                    liPseso.Add(TransitionType.OI);
                    arrData = new byte[] { 0x00 };
                    cmd = FillEcatCmd(liPseso, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x500, arrData, "assign EEPROM back to ECAT", ECatCmdTypeRequires.cycle, false, 1, 3);
                    newSlaveData.initcommands.Add(cmd);
                }
                arrData = new byte[] { 0x00 };
                List<TransitionType> liInitInit = new List<TransitionType>();
                liInitInit.Add(TransitionType.II);
                cmd = FillEcatCmd(liInitInit, ECatCommands.CMD_APWR, newSlaveData.iAutoIncAddr, 0x500, arrData, "assign EEPROM back to ECAT", ECatCmdTypeRequires.cycle, false, 3);
                newSlaveData.initcommands.Add(cmd);

                arrData = new byte[] { 0x02, 0x00 };
                cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x120, arrData, "set device state to preop", ECatCmdTypeRequires.cycle, false, 1, 300);
                newSlaveData.initcommands.Add(cmd);

                // The PREOP check uses the mask 0x0F in SP and OP and the wider mask 0x1F in IP,
                // both expecting 0x02 and using the init-to-preop timeout.
                arrData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                arrFlags = new byte[] { 0x02, 0x00, 0x00, 0x00, 0x00, 0x00 };
                arrMask = new byte[] { 0x0F, 0x00, 0x00, 0x00, 0x00, 0x00 };
                cmd = FillEcatCmd(liPreopOpSafeop, ECatCommands.CMD_NPRD, newSlaveData.iPhysAddr, 0x130, arrData, arrFlags, arrMask, iInitPreopTimeout, "check device state for preop", ECatCmdTypeRequires.cycle, false, iRetries);
                newSlaveData.initcommands.Add(cmd);

                arrMask = new byte[] { 0x1F, 0x00, 0x00, 0x00, 0x00, 0x00 };
                cmd = FillEcatCmd(liInitOnly, ECatCommands.CMD_NPRD, newSlaveData.iPhysAddr, 0x130, arrData, arrFlags, arrMask, iInitPreopTimeout, "check device state for preop", ECatCmdTypeRequires.cycle,  false, iRetries);
                newSlaveData.initcommands.Add(cmd);



                if (!helper.AssignToPdi())
                {
                    arrData = new byte[] { 0x00 };
                    List<TransitionType> liInitPreop = new List<TransitionType>();
                    liInitPreop.Add(TransitionType.IP);
                    liInitPreop.Add(TransitionType.BI);
                    cmd = FillEcatCmd(liInitPreop, ECatCommands.CMD_APWR, newSlaveData.iAutoIncAddr, 0x500, arrData, "assign EEPROM back to ECAT", ECatCmdTypeRequires.cycle, false, 3);
                    newSlaveData.initcommands.Add(cmd);
                }

                List<TransitionType> liBootRequest = new List<TransitionType>();
                liBootRequest.Add(TransitionType.IB);
                // The boot request and its check run only in IB, and the check expects 0x03 under
                // the mask 0x1F.
                arrData = new byte[] { 0x13, 0x00 };//0x13 request boot mode
                cmd = FillEcatCmd(liBootRequest, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x120, arrData, "set device state to BOOT", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);
                arrData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                arrFlags = new byte[] { 0x03, 0x00, 0x00, 0x00, 0x00, 0x00 };
                arrMask = new byte[] { 0x1F, 0x00, 0x00, 0x00, 0x00, 0x00 };
                cmd = FillEcatCmd(liBootRequest, ECatCommands.CMD_NPRD, newSlaveData.iPhysAddr, 0x130, arrData, arrFlags, arrMask, iInitPreopTimeout, "check device state to BOOT", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);

                
                List<TransitionType> liSafeopOnly = new List<TransitionType>();
                liSafeopOnly.Add(TransitionType.OS);
                arrData = new byte[] { 0x04, 0x00 };
                // SAFEOP is requested in OS and PS. The PS check waits with the preop-to-op
                // timeout and the OS check with the back-to-safeop timeout.
                cmd = FillEcatCmd(liSafeopOnly, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x120, arrData, "set device state to SAFEOP", ECatCmdTypeRequires.cycle, false, iRetries);
                newSlaveData.initcommands.Add(cmd);
                cmd = FillEcatCmd(liPreopSafeopHard, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x120, arrData, "set device state to SAFEOP", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);
                
                arrData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                arrFlags = new byte[] { 0x04, 0x00, 0x00, 0x00, 0x00, 0x00 };
                arrMask = new byte[] { 0x1F, 0x00, 0x00, 0x00, 0x00, 0x00 };
                cmd = FillEcatCmd(liPreopSafeopHard, ECatCommands.CMD_NPRD, newSlaveData.iPhysAddr, 0x130, arrData, arrFlags, arrMask, iPreopOpTimeout, "check device state for SAFEOP", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);
                cmd = FillEcatCmd(liSafeopOnly, ECatCommands.CMD_NPRD, newSlaveData.iPhysAddr, 0x130, arrData, arrFlags, arrMask, iBackToSafeopTimeout, "check device state for SAFEOP", ECatCmdTypeRequires.cycle, false, iRetries);
                newSlaveData.initcommands.Add(cmd);
               

                List<TransitionType> liSafeopOp = new List<TransitionType>();
                liSafeopOp.Add(TransitionType.SO);
                // OP is requested and checked only in SO, expecting 0x08 under the mask 0x1F.
                arrData = new byte[] { 0x08, 0x00 };
                cmd = FillEcatCmd(liSafeopOp, ECatCommands.CMD_NPWR, newSlaveData.iPhysAddr, 0x120, arrData, "set device state to OP", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);
                arrData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                arrFlags = new byte[] { 0x08, 0x00, 0x00, 0x00, 0x00, 0x00 };
                arrMask = new byte[] { 0x1F, 0x00, 0x00, 0x00, 0x00, 0x00 };
                cmd = FillEcatCmd(liSafeopOp, ECatCommands.CMD_NPRD, newSlaveData.iPhysAddr, 0x130, arrData, arrFlags, arrMask, iPreopOpTimeout, "check device state to OP", ECatCmdTypeRequires.cycle, false, 1, iRetries);
                newSlaveData.initcommands.Add(cmd);
                #endregion

                #region restore offsets
                // The shared offsets are reset to the positions just after this slave's laid-out
                // inputs and outputs, undoing the FMMU and fallback advances above. In auto
                // configuration with a shared LRW image, both are then raised to the larger, e.g.
                // 84 and 96 both become 96. The record is added last, so a slave is listed only
                // after all its commands exist.
                _iInputOffset = iInStartOffset;
                _iOutputOffset = iOutStartOffset;

                if(_bAutoConfig && _bMasterUseLRW && !bUseLrdLwr)
                {
                    if (_iInputOffset > _iOutputOffset)
                    {
                        _iOutputOffset = _iInputOffset;
                    }
                    else
                    {
                        _iInputOffset = _iOutputOffset;
                    }
                }

                _arrSlaveData.Add(newSlaveData);
                #endregion
            }
        }
    }
}
