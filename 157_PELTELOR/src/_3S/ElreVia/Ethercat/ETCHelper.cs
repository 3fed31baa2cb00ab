/*
 * Computes EtherCAT slave settings for the device tree. It finds a slave's auto-increment position
 * by walking the modules under the master connector, and from that position it derives the slave's
 * auto-increment and physical addresses. It places each FMMU's bits in the input, output or
 * mailbox area. It also derives the distributed-clock cycle and shift times from factor strings,
 * and patches chosen SDO and IDN entries with the master cycle time. CalcManualConfig reads the
 * master's start addresses and passes a set of running bit addresses by ref. CalcSlaveData takes
 * that same set by ref and advances it as it places a slave's FMMUs, so the order in which slaves
 * are handled decides their addresses. UpdateSlaveData runs CalcSyncSettings in write mode before
 * its SDO and IDN passes.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;


namespace PELTELOR.ElreVia.Ethercat
{
#region --------------------------------- ETCHelper -----------------------------

    public static partial class ETCHelper
    {
        #region --------------------------- internal ----------------------------

        /// <summary>
        /// Returns the zero-based position of the device among the qualifying slaves, visited
        /// depth-first below the master connector. A qualifying slave has the slave module type,
        /// the Child role, and is not matched by IsEL9010. For example, the third qualifying slave
        /// met gets 2. The result is 0 when the device cannot be read or no master connector is
        /// found. When the walk never meets the device, the result is the total count of qualifying
        /// slaves.
        /// </summary>
        internal static int CalculateAutoAddress(Guid guidObject, int nProjectHandle)
        {
            int nAutoAddress = 0;
            IMetaObject deviceOnline = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidObject);

            if (deviceOnline == null)
            {
                return nAutoAddress;
            }
            IConnector cConnMaster = GetConnectorMaster(guidObject, nProjectHandle);
            if (cConnMaster != null)
            {
                IIoModuleIterator iioit = (cConnMaster as IConnector5).CreateModuleIterator();
                if (iioit.MoveToFirstChild())
                {
                    // Depth of the iterator below the master, counting the first child level as 1;
                    // the walk ends when climbing brings it back to 0.
                    int nRecursionCounter = 1;
                    do
                    {

                        if (iioit.Current.IsConnector)
                        {

                            IIoModuleEditorHelper iEditorHelper = iioit.Current.CreateEditorHelper();
                            IConnector sconMod = iEditorHelper.GetConnector(false);
                            // Other modules, and slaves for which IsEL9010 is true, are still
                            // walked through but do not take an address, so they do not shift the
                            // numbering of later slaves.
                            if (sconMod.ModuleType == ETCConstants.SLAVE_TYPE && sconMod.ConnectorRole == ConnectorRole.Child && !IsEL9010(sconMod))
                            {
                                if (iEditorHelper.ObjectGuid == guidObject)
                                {
                                    return nAutoAddress;
                                }
                                else
                                {
                                    nAutoAddress++;
                                }
                            }
                        }

                        // Pre-order walk: descend whenever the current module has children;
                        // otherwise climb out of every exhausted level until a next sibling exists
                        // or the depth reaches 0.
                        if (iioit.MoveToFirstChild())
                        {
                            nRecursionCounter++;
                            continue;
                        }
                        while (!iioit.MoveToNextSibling() && nRecursionCounter > 0)
                        {
                            iioit.MoveToParent();
                            nRecursionCounter--;
                        }
                    } while (nRecursionCounter > 0);

                }


            }

            return nAutoAddress;
        }
        #endregion------------------------- internal ----------------------------
        #region --------------------------- private -----------------------------

        /// <summary>
        /// Decides whether a stub has the given type, from the first property that carries
        /// identification. An IDeviceProperty with a DeviceIdentification compares its Type; an
        /// IExplicitConProperty compares its ModuleType. The method returns true once it finds such
        /// a property, and false with bIsType untouched when none exists. An IDeviceProperty whose
        /// identification is null is also tested as an IExplicitConProperty before the loop moves
        /// on.
        /// </summary>
        public static bool CheckDeviceProperties(IMetaObjectStub mos, ref bool bIsType, int iType)
        {
            foreach (IObjectProperty objProp in mos.Properties)
            {
                IDeviceProperty iDeviceProp = objProp as IDeviceProperty;
                if (iDeviceProp != null)
                {
                    if (iDeviceProp.DeviceIdentification != null)
                    {
                        bIsType = iDeviceProp.DeviceIdentification.Type == iType ? true : false;
                        return true;
                    }
                }
                IExplicitConProperty iExplicitProp = objProp as IExplicitConProperty;
                if (iExplicitProp != null)
                {
                    bIsType = iExplicitProp.ModuleType == iType ? true : false;
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Sets up the running bit addresses for a manual configuration from the master's connector
        /// parameters, then passes them to the overload that takes them by ref. Without a master
        /// device that has sub-objects, the defaults below are used and LRW stays off.
        /// </summary>
        internal static void CalcManualConfig(IMetaObject master, bool bForceRecalc)
        {
            // Default bit addresses, each eight times a byte address; for example, 524288 bits is
            // byte 65536.
            uint uiInBitAddress = 540672;
            uint uiOutBitAddress = 524288;
            uint uiMailboxBitAddress = 4194304;

            // The last-address pair takes the defaults before the master parameters are read, so
            // it does not follow overridden image addresses.
            uint uiLastInAddress = uiInBitAddress;
            uint uiLastOutAddress = uiOutBitAddress;
            bool bUseLRW = false;

            if (master != null && master.Object is IDeviceObject && master.SubObjectGuids.Length > 0)
            {
                string strValue;
                // Every connector is checked, so a parameter found on a later connector overwrites
                // the value taken from an earlier one.
                foreach (IConnector connMaster in (master.Object as IDeviceObject).Connectors)
                {
                    if (connMaster.HostParameterSet.Contains(ETCConstants.ETC_PIMAGEOUTADR))
                    {
                        strValue = ((IDataElement)connMaster.HostParameterSet.GetParameter(ETCConstants.ETC_PIMAGEOUTADR)).Value;
                        // The parameter holds a byte address and is scaled to bits; "4096" becomes
                        // 32768. If parsing fails, TryParse leaves 0 rather than the default.
                        uint.TryParse(strValue, out uiOutBitAddress);
                        uiOutBitAddress = uiOutBitAddress * 8;
                    }
                    if (connMaster.HostParameterSet.Contains(ETCConstants.ETC_PIMAGEINADR))
                    {
                        strValue = ((IDataElement)connMaster.HostParameterSet.GetParameter(ETCConstants.ETC_PIMAGEINADR)).Value;
                        uint.TryParse(strValue, out uiInBitAddress);
                        uiInBitAddress = uiInBitAddress * 8;
                    }
                    if (connMaster.HostParameterSet.Contains(ETCConstants.ETC_MASTER_USELRW))
                    {
                        // An unparsable value leaves bUseLRW false.
                        bool.TryParse(((IDataElement)connMaster.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_USELRW)).Value, out bUseLRW);
                    }
                }
            }


            CalcManualConfig(master, bForceRecalc, ref uiInBitAddress, ref uiOutBitAddress, ref uiMailboxBitAddress, bUseLRW, ref uiLastInAddress, ref uiLastOutAddress);

        }
        /// <summary>
        /// Recalculates one slave's addresses and FMMU placement, and advances the shared running
        /// bit addresses by ref. The work runs only when forced or when some connector's physical
        /// address is still "0". The changes are made on an object opened for modification and are
        /// written back in the finally block. Any exception inside is swallowed, and whatever was
        /// changed before it is still saved.
        /// </summary>
        private static void CalcSlaveData(IDeviceObject device, bool bForceRecalc, ref uint uiInBitAddress, ref uint uiOutBitAddress, ref uint uiMailboxBitAddress, bool bUseLRW, ref uint uiLastInAddress, ref uint uiLastOutAddress)
        {
            // Entry snapshots: type-5 FMMUs map to the last input address as it stood at entry.
            // When no type-5 FMMU is used, the pair handed back for the next call becomes this
            // call's starting input and output addresses.
            uint uiLastIn2Address = uiLastInAddress;
            uint uiInBitAddress2 = uiInBitAddress;
            uint uiOutBitAddress2 = uiOutBitAddress;

            bool bLRWUsed = false;

            bool bRecalc = bForceRecalc;
            if (!bForceRecalc)
            {
                foreach (IConnector conDev in device.Connectors)
                {
                    if (conDev.HostParameterSet.Contains(ETCConstants.ETC_PHYSADRPARAADR)
                        && ((IDataElement)conDev.HostParameterSet.GetParameter(ETCConstants.ETC_PHYSADRPARAADR)).Value == "0")
                    {
                        bRecalc = true;
                    }

                }
            }
            if (bRecalc)
            {
                IMetaObject deviceOnline = null;

                try
                {
                    deviceOnline = SystemInstances.ObjectMgr.GetObjectToModify(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid);
                    if (deviceOnline != null)
                    {
                        if (deviceOnline.Object is IDeviceObject)
                        {
                            int index = ETCHelper.CalculateAutoAddress(deviceOnline.ObjectGuid, deviceOnline.ProjectHandle);

                            foreach (IConnector cons in (deviceOnline.Object as IDeviceObject).Connectors)
                            {
                                if (cons.HostParameterSet.Contains(ETCConstants.ETC_AUTOINCPARAADR))
                                {
                                    // The auto-increment address is the negated position stored as
                                    // unsigned: position 0 gives 0, and position 3 gives
                                    // 4294967293.
                                    uint res = (uint)(-index);
                                    ((IDataElement)cons.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOINCPARAADR)).Value = res.ToString();
                                }
                                // The physical address is the position plus 1001, so position 3
                                // gives "1004".
                                if (cons.HostParameterSet.Contains(ETCConstants.ETC_PHYSADRPARAADR))
                                {
                                    ((IDataElement)cons.HostParameterSet.GetParameter(ETCConstants.ETC_PHYSADRPARAADR)).Value = (index + 1001).ToString();
                                }

                                if (FMMU.GetNumberofFMMUs(cons) > 0)
                                {
                                    ETCStructMMUChannel[] arStructMMUs = FMMU.GetFMMUsFromDevice(cons);
                                    ETCStructSyncChannel[] arSyncs = SyncManager.GetSyncManagersFromDevice(cons);


                                    int nMapNumberofInputs = 0;
                                    int nMapNumberofOutputs = 0;
                                    uint uLengthInKBytes = 0;
                                    uint uLengthOutKBytes = 0;

                                    if (cons.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFINPUTS))
                                    {
                                        string sValue = ((IDataElement)cons.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFINPUTS)).Value;
                                        int.TryParse(sValue, out nMapNumberofInputs);
                                    }
                                    if (cons.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFOUTPUTS))
                                    {
                                        string sValue = ((IDataElement)cons.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFOUTPUTS)).Value;
                                        int.TryParse(sValue, out nMapNumberofOutputs);
                                    }

                                    // Sums the bit sizes of the mapped input entries, despite the
                                    // "KBytes" name. Any entry whose size is a whole number of
                                    // bytes rounds the input address up to a byte boundary, and
                                    // with LRW the output address too. The addresses do not
                                    // advance inside this loop, so the rounding happens at most
                                    // once per address.
                                    for (int i = 0; i < nMapNumberofInputs; i++)
                                    {
                                        if (cons.HostParameterSet.Contains(ETCConstants.ETC_INP + i + 1))
                                        {
                                            IParameter pElem = cons.HostParameterSet.GetParameter(ETCConstants.ETC_INP + i + 1);
                                            int byteSizeG = (int)((IDataElement)pElem).GetBitSize();

                                            if (byteSizeG % 8 == 0)
                                            {
                                                // Rounds up to a multiple of 8; for example, 540675
                                                // becomes 540680, and 540680 stays as it is.
                                                uiInBitAddress = ((uiInBitAddress + 7) / 8) * 8;

                                                if (bUseLRW)
                                                    uiOutBitAddress = ((uiOutBitAddress + 7) / 8) * 8;
                                            }
                                            uLengthInKBytes += (uint)byteSizeG;
                                        }

                                    }
                                    for (int i = 0; i < nMapNumberofOutputs; i++)
                                    {
                                        if (cons.HostParameterSet.Contains(ETCConstants.ETC_OUT + i + 1))
                                        {
                                            IParameter pElem = cons.HostParameterSet.GetParameter(ETCConstants.ETC_OUT + i + 1);
                                            int byteSizeG = (int)((IDataElement)pElem).GetBitSize();

                                            if (byteSizeG % 8 == 0)
                                            {
                                                uiOutBitAddress = ((uiOutBitAddress + 7) / 8) * 8;
                                            }
                                            uLengthOutKBytes += (uint)byteSizeG;
                                        }

                                    }
                                    // With LRW, input and output start from the larger of the two
                                    // addresses, so both areas begin at the same bit.
                                    if (bUseLRW)
                                    {
                                        if (uiInBitAddress > uiOutBitAddress)
                                        {
                                            uiOutBitAddress = uiInBitAddress;
                                        }
                                        else
                                        {
                                            uiInBitAddress = uiOutBitAddress;
                                        }
                                    }
                                    // Counts input FMMUs (access 1) and output FMMUs (access 2).
                                    // When exactly one exists, it receives the whole mapped length
                                    // instead of its own size.
                                    uint uCountInput = 0;
                                    uint uCountOutput = 0;
                                    for (int nFmmu = 0; nFmmu < arStructMMUs.Length; nFmmu++)
                                    {
                                        ETCStructMMUChannel structMMUs = arStructMMUs[nFmmu];

                                        if (structMMUs.byAccess == 2)
                                            uCountOutput++;
                                        if (structMMUs.byAccess == 1)
                                            uCountInput++;
                                    }
                                    for (int nFmmu = 0; nFmmu < arStructMMUs.Length; nFmmu++)
                                    {
                                        ETCStructMMUChannel structMMUs = arStructMMUs[nFmmu];

                                        // A sync manager counts for this FMMU only if it has the
                                        // same physical start address. When none matches, the type
                                        // stays 255 and the length stays 0, so neither
                                        // process-data branch is taken.
                                        byte bySyncType = Byte.MaxValue;
                                        uint uSyncLength = 0;
                                        if (arSyncs != null)
                                        {
                                            foreach (ETCStructSyncChannel structSync in arSyncs)
                                            {
                                                if (structSync.uiPhysStartAdr == structMMUs.uiPhysStartAdr)
                                                {
                                                    bySyncType = structSync.byType;
                                                    uSyncLength = structSync.uiLength;
                                                    break;
                                                }
                                            }

                                        }

                                        // The FMMU's own bit length: with uiLength 2, start bit 0
                                        // and end bit 7, it is 1 * 8 + 8 = 16 bits.
                                        uint uiValue = (uint)((structMMUs.uiLength - 1) * 8 + (structMMUs.byEndBit - structMMUs.byStartBit + 1));
                                        uint uiAddress = 0;
                                        // Physical starts from 0x800 to 0x8FF go to the mailbox
                                        // area; all others are treated as process data.
                                        if (structMMUs.uiPhysStartAdr >= 0x900 || structMMUs.uiPhysStartAdr < 0x800)
                                        {
                                            if (structMMUs.byAccess == 2)
                                            {
                                                if (bySyncType == 1)
                                                {
                                                    uiAddress = uiOutBitAddress;

                                                    // With a single output FMMU, it takes the summed
                                                    // mapped output bits. When that sum is 0, it takes
                                                    // the sync manager's length in bytes times 8.
                                                    if (uCountOutput == 1)
                                                    {
                                                        uiValue = uLengthOutKBytes;
                                                        if (uiValue == 0)
                                                            uiValue = (uint)(uSyncLength * 8);
                                                    }

                                                    uiOutBitAddress += uiValue;
                                                }
                                                // A type-5 output FMMU reuses the entry snapshot of
                                                // the last input address and does not advance the
                                                // output address. Setting bLRWUsed keeps the
                                                // caller's last-address pair unchanged.
                                                if (bySyncType == 5)
                                                {
                                                    bLRWUsed = true;
                                                    uiAddress = uiLastIn2Address;
                                                }
                                            }
                                            if (structMMUs.byAccess == 1 && bySyncType == 0)
                                            {
                                                uiAddress = uiInBitAddress;

                                                if (uCountInput == 1)
                                                {
                                                    uiValue = uLengthInKBytes;
                                                    if (uiValue == 0)
                                                        uiValue = (uint)(uSyncLength * 8);
                                                }

                                                uiInBitAddress += uiValue;
                                            }
                                        }
                                        else
                                        {
                                            // Each mailbox FMMU takes the next single bit, and
                                            // uiValue keeps the FMMU's own computed length.
                                            uiAddress = uiMailboxBitAddress;
                                            uiMailboxBitAddress += 1;
                                        }
                                        // An address of 0 means the FMMU was not placed, so it is
                                        // left as it was; this includes a process-data address
                                        // that works out to 0.
                                        if (uiAddress != 0)
                                        {
                                            structMMUs.dwGlobStartAdr = uiAddress / 8;
                                            structMMUs.byStartBit = (byte)(uiAddress % 8);
                                            // Converts a bit address and length to byte start,
                                            // start bit, end bit and byte count. For address
                                            // 540676 with 8 bits: byte 67584, start bit 4, end bit
                                            // 540683 % 8 = 3, length 1. Because 4 > 3 the range
                                            // crosses a byte boundary, so the length becomes 2.
                                            structMMUs.byEndBit = (byte)((uiAddress + uiValue - 1) % 8);
                                            uint length = (uiValue + 7) / 8;
                                            if (structMMUs.byStartBit > structMMUs.byEndBit)
                                                length++;
                                            structMMUs.uiLength = length;
                                            FMMU.EditFMMUInDevice(structMMUs, nFmmu, cons);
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
                    // Saves the modified object even after a swallowed exception, so partial
                    // changes are kept.
                    if (deviceOnline != null && deviceOnline.IsToModify == true)
                    {
                        SystemInstances.ObjectMgr.SetObject(deviceOnline, true, null);
                    }
                }

            }
            // This also runs when no recalculation happened. The next slave then sees this slave's
            // starting addresses as the last addresses.
            if (!bLRWUsed)
            {
                uiLastInAddress = uiInBitAddress2;
                uiLastOutAddress = uiOutBitAddress2;
            }
        }

        /// <summary>
        /// Derives the Sync0 and Sync1 cycle times and shift times from factor strings of the form
        /// "x N" (multiply) or any other first word followed by N (divide). With bCheckOnly false,
        /// the results are written. With bCheckOnly true, it returns false at the first stored
        /// value that differs from the derived text. Later steps use the derived times even in
        /// check mode.
        /// </summary>
        internal static bool CalcSyncSettings(IConnector con, int iMasterCycleTime, bool bCheckOnly)
        {
            int iSlaveCycleTime0 = 0;
            int iSlaveCycleTime1 = 0;

            if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLETIME))
            {
                string strSync0CyCle = iMasterCycleTime.ToString();
                string strSync0CyCleFactor = String.Empty;

                if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLEFACTOR))
                {
                    strSync0CyCleFactor = ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLEFACTOR)).Value.Replace("'", "");
                }
                else
                {
                    // A missing factor parameter counts as "x 1", so Sync0 equals the master cycle
                    // time.
                    strSync0CyCleFactor = "x 1";
                }
                if (strSync0CyCleFactor != "")
                {
                    char[] delimiterChars = { ' ' };
                    string[] words = null;

                    // Splits at the first space only, so "x 2" gives the words "x" and "2". The
                    // apostrophes were removed first.
                    words = strSync0CyCleFactor.Split(delimiterChars, 2);
                    if (words != null)
                    {
                        int iSync0Factor = 0;
                        int.TryParse(words[1], out iSync0Factor);

                        // With master 1000, "x 2" gives 2000 and "/ 4" gives 250. A divisor of 0
                        // or an unparsable divisor leaves the master cycle time. An unparsable
                        // multiplier gives 0.
                        if (words[0] == "x")
                        {
                            int convertTime = iMasterCycleTime * iSync0Factor;
                            strSync0CyCle = convertTime.ToString();
                        }
                        else
                        {
                            if (iSync0Factor != 0)
                            {
                                int convertTime = iMasterCycleTime / iSync0Factor;
                                strSync0CyCle = convertTime.ToString();
                            }
                        }
                    }
                    int.TryParse(strSync0CyCle, out iSlaveCycleTime0);
                    if (bCheckOnly)
                    {
                        // Compares as text, so a stored value that differs only in formatting also
                        // counts as a mismatch.
                        if (((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLETIME)).Value != strSync0CyCle)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLETIME)).Value = strSync0CyCle;
                    }
                }
                else if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLETIME))
                {
                    // An empty factor keeps the stored Sync0 time and only reads it, for use by
                    // the Sync1 and shift steps.
                    string syncCycle0 = ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLETIME)).Value;
                    if (!String.IsNullOrEmpty(syncCycle0))
                    {
                        int.TryParse(syncCycle0, out iSlaveCycleTime0);
                    }
                }
            }
            if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLETIME))
            {

                // Sync1 starts from the Sync0 time derived above. With no factor parameter, "x 1"
                // makes it equal to Sync0.
                string strSync1CyCle = iSlaveCycleTime0.ToString();
                string strSync1CyCleFactor = string.Empty;

                if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLEFACTOR))
                {
                    strSync1CyCleFactor = ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLEFACTOR)).Value.Replace("'", "");
                }
                else
                {
                    strSync1CyCleFactor = "x 1";
                }
                if (strSync1CyCleFactor != "")
                {
                    char[] delimiterChars = { ' ' };
                    string[] words = null;

                    words = strSync1CyCleFactor.Split(delimiterChars, 2);
                    if (words != null)
                    {
                        int iSync1Factor = 0;
                        int.TryParse(words[1], out iSync1Factor);

                        if (words[0] == "x")
                        {
                            int convertTime = iSlaveCycleTime0 * iSync1Factor;
                            strSync1CyCle = convertTime.ToString();
                        }
                        else
                        {
                            // The divide form uses the master cycle time, while "x" multiplies the
                            // Sync0 time. With Sync0 2000 and master 1000, "x 2" gives 4000 and "/
                            // 2" gives 500.
                            if (iSync1Factor != 0)
                            {
                                int convertTime = iMasterCycleTime / iSync1Factor;
                                strSync1CyCle = convertTime.ToString();
                            }
                        }
                    }
                    int.TryParse(strSync1CyCle, out iSlaveCycleTime1);
                    if (bCheckOnly)
                    {
                        if (((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME)).Value != strSync1CyCle)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME)).Value = strSync1CyCle;
                    }
                }
                else
                {
                    string syncCycle1 = ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME)).Value;
                    if (!String.IsNullOrEmpty(syncCycle1))
                    {
                        int.TryParse(syncCycle1, out iSlaveCycleTime1);
                    }
                }
            }
            // Shift times are handled only when both the time parameter and the factor parameter
            // exist. The Sync0 shift derives from the Sync0 cycle time.
            if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0SHIFTTIME) && con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0SHIFTFACTOR))
            {
                string strSync0Shift = string.Empty;

                string strSync0ShiftFactor = ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0SHIFTFACTOR)).Value.Replace("'", "");
                if (strSync0ShiftFactor != "")
                {
                    char[] delimiterChars = { ' ' };
                    string[] words = null;

                    words = strSync0ShiftFactor.Split(delimiterChars, 2);
                    if (words != null)
                    {

                        int iSync2Factor = 0;
                        int.TryParse(words[1], out iSync2Factor);

                        if (words[0] == "x")
                        {
                            int convertTime = iSlaveCycleTime0 * iSync2Factor;
                            strSync0Shift = convertTime.ToString();
                        }
                        else
                        {
                            // With a divisor of 0 or an unparsable divisor, strSync0Shift stays
                            // empty. The empty text is then written, or compared in check mode.
                            if (iSync2Factor != 0)
                            {
                                int convertTime = iSlaveCycleTime0 / iSync2Factor;
                                strSync0Shift = convertTime.ToString();
                            }
                        }
                    }
                    if (bCheckOnly)
                    {
                        if (((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0SHIFTTIME)).Value != strSync0Shift)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0SHIFTTIME)).Value = strSync0Shift;
                    }
                }
                else if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLETIME))
                {
                    // An empty Sync0 shift factor instead reloads the stored Sync1 time, which the
                    // Sync1 shift step uses.
                    string syncCycle1 = ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME)).Value;
                    if (!String.IsNullOrEmpty(syncCycle1))
                    {
                        int.TryParse(syncCycle1, out iSlaveCycleTime1);
                    }
                }
            }
            if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1SHIFTTIME) && con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1SHIFTFACTOR))
            {
                string strSync1Shift = string.Empty;

                string strSync1ShiftFactor = ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1SHIFTFACTOR)).Value.Replace("'", "");
                if (strSync1ShiftFactor != "")
                {
                    char[] delimiterChars = { ' ' };
                    string[] words = null;

                    words = strSync1ShiftFactor.Split(delimiterChars, 2);
                    if (words != null)
                    {

                        int iSync2Factor = 0;
                        int.TryParse(words[1], out iSync2Factor);

                        // The Sync1 shift derives from the Sync1 cycle time, for example Sync1
                        // 4000 with "/ 4" gives 1000. An empty factor leaves the stored shift
                        // untouched.
                        if (words[0] == "x")
                        {
                            int convertTime = iSlaveCycleTime1 * iSync2Factor;
                            strSync1Shift = convertTime.ToString();
                        }
                        else
                        {
                            if (iSync2Factor != 0)
                            {
                                int convertTime = iSlaveCycleTime1 / iSync2Factor;
                                strSync1Shift = convertTime.ToString();
                            }
                        }
                    }
                    if (bCheckOnly)
                    {
                        if (((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1SHIFTTIME)).Value != strSync1Shift)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1SHIFTTIME)).Value = strSync1Shift;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the derived sync settings for a slave connector, then sets chosen SDO and IDN
        /// entries from the master cycle time. A null connector does nothing.
        /// </summary>
        internal static void UpdateSlaveData(IConnector con, int iMasterCycleTime)
        {
            int nNumberofSdos = 0;
            int numberOfIDNs = 0;
            IConverterFromIEC FromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            if (con == null)
            {
                return;
            }

            // Runs in write mode, so the result is always true and is not used.
            CalcSyncSettings(con, iMasterCycleTime, false);

            string strValue;
            if (con.HostParameterSet.Contains(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS))
            {
                strValue = ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS)).Value;
                if (strValue != null && strValue != "")
                {
                    int.TryParse(strValue, out nNumberofSdos);
                }
            }
            // Remembers the SDO entry with index 0x60C2, subindex 1, so that a later subindex-2
            // entry can set its value.
            IParameter sdoCommunicationPeriod = null;
            for (int i = 0; i < nNumberofSdos; i++)
            {
                IParameter parameter;
                // SDO entries sit at consecutive parameter addresses from ETC_SDO_START_ADDRESS,
                // one for each counted SDO. A missing one is skipped.
                long adr = ETCConstants.ETC_SDO_START_ADDRESS + i;
                parameter = con.HostParameterSet.GetParameter(adr);
                // A failure while reading or writing one entry is swallowed, and the loop moves on
                // to the next entry.
                try
                {
                    if (parameter != null)
                    {
                        // Reset for every entry, so an empty index or subindex string counts as 0.
                        UInt32 uIndex = 0;
                        UInt16 uSubIndex = 0;

                        strValue = ((IDataElement)parameter).SubElements[ETCConstants.CAN_PARAMETER_SDO_INDEX].Value;
                        if (strValue != null && strValue != "")
                        {
                            ConvertHelper.ConvertToUInt32(FromIEC, strValue, out uIndex);
                        }
                        strValue = ((IDataElement)parameter).SubElements[ETCConstants.CAN_PARAMETER_SDO_SUBINDEX].Value;
                        if (strValue != null && strValue != "")
                        {
                            ConvertHelper.ConvertToUInt16(FromIEC, strValue, out uSubIndex);
                        }
                        if (uIndex == 0x60C2 && uSubIndex == 1)
                        {
                            sdoCommunicationPeriod = parameter;
                        }
                        // The rewrite happens only when the subindex-1 entry came earlier in the
                        // list and the subindex-2 value is exactly the text "253".
                        if (uIndex == 0x60C2 && uSubIndex == 2 && sdoCommunicationPeriod != null)
                        {
                            if (((IDataElement)parameter).SubElements[ETCConstants.CAN_PARAMETER_SDO_VALUE].Value == "253")
                            {
                                // Integer division by 1000: a master cycle time of 4000 writes
                                // "4", and values below 1000 write "0".
                                int _time = iMasterCycleTime / 1000;
                                ((IDataElement)sdoCommunicationPeriod).SubElements[ETCConstants.CAN_PARAMETER_SDO_VALUE].Value = _time.ToString();
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            if (con.HostParameterSet.Contains(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS))
            {
                string idns = ((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS)).Value;
                if (!String.IsNullOrEmpty(idns))
                {
                    int.TryParse(idns, out numberOfIDNs);
                }
            }
            // IDN entries sit at consecutive addresses from ETC_IDN_START_ADDRESS. Each entry
            // whose IDN converts to 1 or 2 gets the master cycle time as its value, and a failing
            // entry is skipped.
            for (int i = 0; i < numberOfIDNs; i++)
            {
                IParameter idn;
                long adr = ETCConstants.ETC_IDN_START_ADDRESS + i;
                idn = con.HostParameterSet.GetParameter(adr);
                try
                {
                    if (idn != null)
                    {
                        UInt32 ixIDN = 0;
                        string sIDN = ((IDataElement)idn).SubElements[ETCConstants.SERCOS_PARAMETER_SOE_IDN].Value;
                        if (!String.IsNullOrEmpty(sIDN))
                        {
                            ConvertHelper.ConvertToUInt32(FromIEC, sIDN, out ixIDN);
                            if (ixIDN == 1 || ixIDN == 2)
                            {
                                ((IDataElement)idn).SubElements[ETCConstants.SERCOS_PARAMETER_SOE_VALUE].Value = iMasterCycleTime.ToString(); 
                            }
                        }
                    }
                }

                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads the "supportmicroseconds" target setting of the topmost device above the master.
        /// The result is false when no device is found, the top object is not an IDeviceObject5, no
        /// target settings exist, or the setting is absent (as the task configuration reads it).
        /// </summary>
        internal static bool SupportsMicroSeconds(IDeviceObject masterDevice)
        {
            bool common = false;
            IMetaObjectStub dev = SystemInstances.ObjectMgr.GetMetaObjectStub(masterDevice.MetaObject.ProjectHandle, masterDevice.MetaObject.ParentObjectGuid);


            // Climbs from the master's parent until it reaches a stub whose ParentObjectGuid is
            // Guid.Empty, which is the top of the tree.
            while (dev != null && dev.ParentObjectGuid != Guid.Empty)
            {
                dev = SystemInstances.ObjectMgr.GetMetaObjectStub(dev.ProjectHandle, dev.ParentObjectGuid);
            }
            if (dev != null)
            {
                IMetaObject mob = SystemInstances.ObjectMgr.GetObjectToRead(dev.ProjectHandle, dev.ObjectGuid);
                if (mob.Object is IDeviceObject5)
                {

                    // The target settings are looked up by the identification without simulation.
                    IDeviceIdentification di = (mob.Object as IDeviceObject5).DeviceIdentificationNoSimulation;
                    ITargetSettings settings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(di);

                    if (settings != null)
                    {
                        common = settings.GetBoolValue("taskconfiguration\\supportmicroseconds", false);
                    }
                }
            }
            return common;
        }
        /// <summary>
        /// Returns true only when both identity parameters exist, the product code parses to 0, and
        /// the vendor id parses to 2. An unparsable product code also parses to 0 and counts.
        /// </summary>
        internal static bool IsEL9010(IConnector con)
        {
            if (con.HostParameterSet.Contains(ETCConstants.ETC_PRODUCTCODESLAVE)
                && con.HostParameterSet.Contains(ETCConstants.ETC_VENDORIDSLAVE))
            {
                int productcode;
                int vendorid;
                int.TryParse(((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_PRODUCTCODESLAVE)).Value, out productcode);
                int.TryParse(((IDataElement)con.HostParameterSet.GetParameter(ETCConstants.ETC_VENDORIDSLAVE)).Value, out vendorid);
                if (productcode == 0 && vendorid == 2)
                    return true;
            }
            return false;
        }

        #endregion ----------------------- privat ------------------------------
    }
#endregion
}
