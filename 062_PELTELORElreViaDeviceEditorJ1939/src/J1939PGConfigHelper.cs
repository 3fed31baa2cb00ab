/*
 * Moves J1939 parameter-group settings between a device connector's host parameter set and an
 * in-memory list of ConfigParameterGroup objects, for the transmit or the receive direction chosen
 * at construction. Each group occupies a block of parameter IDs starting at a fixed first ID and
 * stepping by PG_OFFSET: offline data sits at the base ID, online data at +1, and transmission
 * settings at +2 for transmit groups. Signal blocks follow from +PGSIGNAL_OFFSET, stepping by
 * SIGNAL_OFFSET, each with offline, online, conversion and IO-channel parameters at +0 to +3.
 * LoadPGsFromConfig fills PgList from these blocks, the list is edited in memory, and
 * SavePGsToConfig first prunes or renames stale parameters and then writes PgList back slot by
 * slot. Transmit scaling factors on local devices are stored as reciprocals, and
 * OnLocalDeviceChanged flips them when that status changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;
using static PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer.Signal;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// Holds one direction's group list and the code that loads, saves and rescales it; PgList is
    /// shared by load, editing and save, and its order decides which ID block each group is written
    /// to.
    /// </summary>
    public class J1939PGConfigHelper
    {
        /// <summary>
        /// True for transmit groups and false for receive groups; it picks the ID range, whether
        /// transmission settings at +2 are read or written, and which online-data layout is used.
        /// </summary>
        private bool _bTxPGs;
        
        /// <summary>
        /// Groups in slot order: index n corresponds to the block at the first offline ID plus n
        /// times PG_OFFSET. LoadPGsFromConfig clears and refills it, and SavePGsToConfig reads it.
        /// </summary>
        public List<ConfigParameterGroup> PgList = new List<ConfigParameterGroup>();

        /// <summary>
        /// The direction is set only here and never changes afterwards, so each direction needs its
        /// own helper.
        /// </summary>
        public J1939PGConfigHelper(bool bTxPGs)
        {
            _bTxPGs = bTxPGs;
        }

        /// <summary>
        /// Rebuilds PgList from the connector's parameters. Group blocks are read in ID order, and
        /// the scan stops at the first missing group block, so only groups stored contiguously from
        /// the first ID are loaded; signals within a group stop the same way. When the host
        /// parameter set is not an IParameterSet2, PgList is left empty.
        /// </summary>
        public void LoadPGsFromConfig(IConnector con)
        {
            IConverterFromIEC iecFrom = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            IParameterSet2 par2 = con.HostParameterSet as IParameterSet2;

            IDeviceObject deviceObj = con.GetDeviceObject();
            // Local-device status decides the receive online layout and whether transmit scaling
            // factors are inverted below.
            bool bLocalDevice = J1939Helper.IsLocalDevice(deviceObj);

            // Cleared before the parameter-set check, so after the call PgList holds only groups
            // read by this call.
            PgList.Clear();
            object value;
            TypeClass tc;

            if (par2 != null)
            {
                long lFirstPG = _bTxPGs ? J1939Constants.FIRST_TXPG_OFFLINE_ID : J1939Constants.FIRST_RXPG_OFFLINE_ID;

                for (long i = lFirstPG; i <= (_bTxPGs ? J1939Constants.LAST_TXPG_OFFLINE_ID : J1939Constants.LAST_RXPG_OFFLINE_ID); i += J1939Constants.PG_OFFSET)
                {
                    // An exception while reading a block drops that group, because PgList.Add is
                    // reached only at the end of the block, and the loop then continues with the
                    // next block ID.
                    try
                    {
                        if (par2.Contains(i))
                        {
                            ConfigParameterGroup pg = new ConfigParameterGroup(_bTxPGs);

                            IParameter par;

                            par = par2.GetParameter(i);
                            // Names and descriptions are stored as IEC double-byte string literals
                            // and are decoded here.
                            pg.sName = iecFrom.GetDoubleByteString(par.SubElements[J1939Constants.PG_OFFLINE_NAME].Value);
                            pg.sDescription = iecFrom.GetDoubleByteString(par.SubElements[J1939Constants.PG_OFFLINE_DESC].Value);
                            ICustomItemList2 il2 = par.CustomItems as ICustomItemList2;
                            // The enabled state is not a value but the presence of an EnablePG
                            // custom item on the offline parameter; SavePGsToConfig adds or
                            // removes that item.
                            pg.bEnabled = il2.FindCustomItems("EnablePG").Length > 0;

                            // Online data is optional; if it is absent, the PGN and length keep
                            // the defaults of a new ConfigParameterGroup, and the signals below
                            // inherit that PGN.
                            par = par2.GetParameter(i + 1L);
                            if (par != null)
                            {
                                // Receive groups on a local device use the P2P online layout,
                                // which also carries the source address; all other cases use the
                                // plain layout with PGN and length only. SavePGsToConfig chooses
                                // the layout by the same test.
                                if (!_bTxPGs && bLocalDevice)
                                {
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.PG_P2PONLINE_PGN].Value, out value, out tc);
                                    pg.uiPGN = Convert.ToUInt32(value);
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.PG_P2PONLINE_LENGTH].Value, out value, out tc);
                                    pg.usLength = Convert.ToUInt16(value);
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.PG_P2PONLINE_SOURCEADDRESS].Value, out value, out tc);
                                    pg.SourceAddress = Convert.ToByte(value);
                                }
                                else
                                {
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.PG_ONLINE_PGN].Value, out value, out tc);
                                    pg.uiPGN = Convert.ToUInt32(value);
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.PG_ONLINE_LENGTH].Value, out value, out tc);
                                    pg.usLength = Convert.ToUInt16(value);
                                }
                            }

                            // Transmission settings exist only for transmit groups.
                            if (_bTxPGs)
                            {
                                par = par2.GetParameter(i + 2L);
                                if (par != null)
                                {
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.PG_TRANSMISSION_PRIORITY].Value, out value, out tc);
                                    pg.byPriority = Convert.ToByte(value);
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.PG_TRANSMISSION_TRANS_MODE].Value, out value, out tc);
                                    // The stored byte is cast straight to TransmissionMode;
                                    // SavePGsToConfig writes the same byte value back.
                                    pg.TxSettings.eMode = (TransmissionMode)Convert.ToByte(value);
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.PG_TRANSMISSION_CYCLETIMEFACTOR].Value, out value, out tc);
                                    pg.TxSettings.uiCycleTimeFactor = Convert.ToUInt32(value);
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.PG_TRANSMISSION_DEST_ADDRESS].Value, out value, out tc);
                                    pg.TxSettings.byDestination = Convert.ToByte(value);
                                }
                            }

                            // Signal blocks lie inside the group's 4096-ID range, from base +
                            // PGSIGNAL_OFFSET up to base + 4095. The first missing signal block
                            // ends the scan, so any signals stored after a gap are not read.
                            for (long j = i + J1939Constants.PGSIGNAL_OFFSET; j <= i + 4095; j += J1939Constants.SIGNAL_OFFSET)
                            {
                                if (par2.Contains(j))
                                {
                                    ConfigSignal sig = new ConfigSignal();

                                    par = par2.GetParameter(j);
                                    iecFrom.GetInteger(par.SubElements[J1939Constants.SIGNAL_OFFLINE_SPN].Value, out value, out tc);
                                    sig.uiSPN = Convert.ToUInt32(value);
                                    sig.sName = iecFrom.GetDoubleByteString(par.SubElements[J1939Constants.SIGNAL_OFFLINE_SPNNAME].Value);
                                    sig.sDescription = iecFrom.GetDoubleByteString(par.SubElements[J1939Constants.SIGNAL_OFFLINE_DESC].Value);
                                    sig.sUnit = iecFrom.GetDoubleByteString(par.SubElements[J1939Constants.SIGNAL_OFFLINE_UNIT].Value);
                                    double d;
                                    // Min and max are decimal strings parsed with the invariant
                                    // culture; a value that fails to parse becomes 0, because
                                    // TryParse sets its out value to 0 on failure.
                                    double.TryParse(par.SubElements[J1939Constants.SIGNAL_OFFLINE_MIN].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d);
                                    sig.dMin = d;
                                    double.TryParse(par.SubElements[J1939Constants.SIGNAL_OFFLINE_MAX].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d);
                                    sig.dMax = d;

                                    par = par2.GetParameter(j + 1L);
                                    if (par != null)
                                    {
                                        iecFrom.GetInteger(par.SubElements[J1939Constants.SIGNAL_ONLINE_BITSIZE].Value, out value, out tc);
                                        sig.usBitSize = Convert.ToUInt16(value);
                                        // The link records the owning group's PGN and the signal's
                                        // bit position, and it is created only when online data
                                        // exists.
                                        sig.Link = new PGLink();
                                        sig.Link.uiPGN = pg.uiPGN;
                                        iecFrom.GetInteger(par.SubElements[J1939Constants.SIGNAL_ONLINE_BITPOS].Value, out value, out tc);
                                        sig.Link.usBitPos = Convert.ToUInt16(value);
                                    }

                                    par = par2.GetParameter(j + 2L);
                                    // Conversion data is accepted only when the parameter at +2
                                    // has the 64-bit conversion type; otherwise the signal keeps
                                    // its default conversion settings.
                                    if (par != null && ((par as IParameter12).ParamType == J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.SIGNAL_CONVERT64_PARAMS_TYPE))
                                    {
                                        // Conversion-enabled is read from the parameter's download
                                        // flag, which SavePGsToConfig sets only when the group is
                                        // effectively enabled and the signal converts.
                                        sig.bEnableConversion = par.Download;
                                        iecFrom.GetInteger(par.SubElements[J1939Constants.SIGNAL_CONVERT_RAWDATATYPE].Value, out value, out tc);
                                        sig.eDatatype = (J1939Datatype)Convert.ToByte(value);
                                        byte by = 0;
                                        // If either of bits 0 and 1 is set, scaling and offset are
                                        // read; bit 2 (value 4) marks big-endian byte order. A
                                        // flags value that fails to parse is 0, so scaling and
                                        // offset are skipped and the order is little-endian.
                                        byte.TryParse(par.SubElements[J1939Constants.SIGNAL_CONVERT_FLAGS].Value, out by);
                                        if ((by & 3) != 0)
                                        {
                                            ulong ul = 0;
                                            // Scaling and offset are stored as the decimal text of
                                            // a double's raw 64-bit IEEE 754 pattern, not as
                                            // number text. For example, 1.0 has the pattern
                                            // 0x3FF0000000000000 and is stored as
                                            // 4607182418800017408.
                                            ulong.TryParse(par.SubElements[J1939Constants.SIGNAL_CONVERT_SCALING].Value, out ul);
                                            double dScaling = BitConverter.Int64BitsToDouble((long)ul);
                                            if (bLocalDevice && _bTxPGs && dScaling != 0)       // convert for local devices only for Txpgs, for Rxpgs dScaling factors are equal
                                            {
                                                // Example: a stored 0.25 on a local device's
                                                // transmit group is loaded as 4.0. A zero factor is
                                                // left at zero, which avoids dividing by zero.
                                                dScaling = 1 / dScaling;
                                            }
                                            sig.dScaling = dScaling;
                                            ulong.TryParse(par.SubElements[J1939Constants.SIGNAL_CONVERT_OFFSET].Value, out ul);
                                            sig.dOffset = BitConverter.Int64BitsToDouble((long)ul);
                                        }
                                        sig.bBigEndian = ((by & 4) == 0 ? false : true);
                                    }

                                    par = par2.GetParameter(j + 3L);
                                    if (par != null)
                                    {
                                        // Only the ID of the IO-channel parameter is remembered;
                                        // when no channel exists, the field keeps its default
                                        // value.
                                        sig.lCurIOChannelID = j + 3L;
                                    }

                                    pg.SignalList.Add(sig);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            PgList.Add(pg);
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Writes PgList back into the connector's parameters in two passes. The first pass walks
        /// the existing group and signal blocks, removes those with no matching list entry, drops
        /// conversion data for signals without conversion, removes IO channels whose mapping target
        /// changed, and renames the sections and channels it keeps. The second pass writes every
        /// group and signal into consecutive blocks, adds any parameters that do not yet exist, and
        /// then updates the activated-groups counter. Nothing is written unless the host parameter
        /// set is an IParameterSet2 with a string table.
        /// </summary>
        public void SavePGsToConfig(IConnector WritableCon)
        {
            IParameterSet2 par2 = WritableCon.HostParameterSet as IParameterSet2;
            IStringTable strTab = par2 != null ? par2.StringTable : null;
            IConverterToIEC3 iecTo = (IConverterToIEC3)SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.DisplayName);
            IParameter12 param = null;
            IStringRef strRef;
            IParameterSection3 par3;
            IDeviceObject deviceObj = WritableCon.GetDeviceObject();
            IDeviceObject plcDeviceObj = J1939Helper.GetPLCDevice(deviceObj);
            int ProjectHandle = (deviceObj as IObject).MetaObject.ProjectHandle;
            bool bLocalDevice = J1939Helper.IsLocalDevice(deviceObj);

            if (par2 != null && strTab != null)
            {
                // Each signal reads its current mapping before the cleanup pass below removes or
                // changes any channel parameters, so it sees the channels as they were before this
                // save.
                foreach (ConfigParameterGroup pg in PgList)
                {
                    foreach (ConfigSignal sig in pg.SignalList)
                    {
                        sig.ReadCurrentMapping(WritableCon);
                    }
                }

                // Cleanup pass: uiPG counts blocks, so stored block n is compared with PgList[n].
                long lPGID = _bTxPGs ? J1939Constants.FIRST_TXPG_OFFLINE_ID : J1939Constants.FIRST_RXPG_OFFLINE_ID;
                uint uiPG = 0;
                for (long i = lPGID; i <= (_bTxPGs ? J1939Constants.LAST_TXPG_OFFLINE_ID : J1939Constants.LAST_RXPG_OFFLINE_ID); i += J1939Constants.PG_OFFSET)
                {
                    ConfigParameterGroup pg = null;
                    ChannelType iotype = ChannelType.Undefined;
                    uint uiSig = 0;

                    // The existing blocks end at the first missing offline parameter; blocks
                    // beyond that are added later by the second pass, not here.
                    if (!par2.Contains(i))
                    {
                        break;
                    }
                    // Equivalent to uiPG < PgList.Count. Example: with three stored blocks and two
                    // groups in PgList, the third block gets pg == null and is removed.
                    if ((uiPG + 1) <= PgList.Count)
                    {
                        pg = PgList[(int)uiPG];
                    }

                    if (pg != null)
                    {
                        param = par2.GetParameter(i) as IParameter12;
                        par3 = param.Section as IParameterSection3;
                        if (par3 != null)
                        {
                            // The group's section is renamed to "PGN <number>" only when its name
                            // differs, so an edited PGN updates the label without recreating
                            // parameters.
                            if (!par3.Name.Equals("PGN " + pg.uiPGN.ToString()))
                            {
                                strRef = strTab.CreateStringRef("", "", "PGN " + pg.uiPGN.ToString());
                                par3.SetName(strRef);
                            }
                        }
                        // iotype stays Undefined for blocks without a group, so every IO channel
                        // in such a block is removed below.
                        iotype = pg.IoChannelType(bLocalDevice, _bTxPGs);
                    }

                    // Only the group's own parameters at +0 to +2 are removed here; its signal
                    // blocks are removed by the signal loop, where sig stays null because pg is
                    // null.
                    if (pg == null)
                    {
                        par2.RemoveParameter(i);
                        if (par2.Contains(i + 1L))
                        {
                            par2.RemoveParameter(i + 1L);
                        }
                        if (par2.Contains(i + 2L))
                        {
                            par2.RemoveParameter(i + 2L);
                        }
                    }

                    // Signals are matched by position too: stored signal block k of this group is
                    // compared with SignalList[k], and extra stored blocks are removed.
                    for (long j = i + J1939Constants.PGSIGNAL_OFFSET; j <= i + 4095; j += J1939Constants.SIGNAL_OFFSET)
                    {
                        ConfigSignal sig = null;

                        if (!par2.Contains(j))
                        {
                            break;
                        }
                        if (pg != null && (uiSig + 1) <= pg.SignalList.Count)
                        {
                            sig = pg.SignalList[(int)uiSig];
                        }                        

                        // A signal block without a matching signal loses its offline and online
                        // data here; its conversion data and IO channel are handled by the checks
                        // that follow, which also cover signals that remain.
                        if (sig == null)
                        {
                            par2.RemoveParameter(j);
                            if (par2.Contains(j + 1L))
                            {
                                par2.RemoveParameter(j + 1L);
                            }
                        }
                        else
                        {
                            param = par2.GetParameter(j) as IParameter12;
                            par3 = param.Section as IParameterSection3;
                            if (par3 != null)
                            {
                                if (!par3.Name.Equals("SPN " + sig.uiSPN.ToString()))
                                {
                                    strRef = strTab.CreateStringRef("", "", "SPN " + sig.uiSPN.ToString());
                                    par3.SetName(strRef);
                                }
                            }
                        }

                        // Conversion data is removed for missing signals and for signals with
                        // conversion disabled; the second pass adds a conversion parameter again
                        // for every remaining signal.
                        if (sig == null || !sig.bEnableConversion)
                        {
                            if (par2.Contains(j + 2L))
                            {
                                par2.RemoveParameter(j + 2L);
                            }
                        }

                        // An existing IO channel is kept only when the group still maps to a
                        // channel type, the signal still exists, and both the channel type and the
                        // parameter data type still match the signal; otherwise it is removed, and
                        // the second pass adds it again with the new type.
                        if (par2.Contains(j + 3L))
                        {
                            bool bRemove = false;

                            if (iotype == ChannelType.Undefined)
                            {
                                bRemove = true;
                            }
                            else
                            {
                                if (sig == null)
                                {
                                    bRemove = true;
                                }
                                else
                                {
                                    param = par2.GetParameter(j + 3L) as IParameter12;
                                    if (param.ChannelType != iotype)
                                    {
                                        // maps has changed
                                        bRemove = true;
                                    }
                                    else if (!param.ParamType.Equals(sig.IOChannelDataType))
                                    {
                                        // maps has changed
                                        bRemove = true;
                                    }
                                    // A kept channel is renamed after the signal, and its section
                                    // after the group, each only when the name differs.
                                    if (!bRemove)
                                    {
                                        // rename signal
                                        if (!param.VisibleName.Equals(sig.sName))
                                        {
                                            strRef = strTab.CreateStringRef("", "", sig.sName);
                                            param.SetName(strRef);
                                        }
                                        // rename section
                                        if (param.Section != null && param.Section.Name != pg.sName.ToString())
                                        {
                                            strRef = strTab.CreateStringRef("", "", pg.sName);
                                            (param.Section as IParameterSection3).SetName(strRef);
                                        }
                                    }
                                }
                            }

                            if (bRemove)
                            {
                                par2.RemoveParameter(j + 3L);
                            }
                        }

                        // The counters advance for every visited block, including removed ones, so
                        // positions stay aligned with the list indices.
                        uiSig++;
                    }
                    uiPG++;
                }

                // Write pass: every group goes under the top-level "Tx PGs" or "Rx PGs" section,
                // in a subsection named "PGN <number>".
                IParameterSection2 parSection = ParameterHelper.GetOrCreateSection(par2, null, _bTxPGs ? "Tx PGs" : "Rx PGs");
                // One empty string reference is shared as the description of every parameter this
                // pass adds.
                IStringRef emptyStrRef = strTab.CreateStringRef("", "", "");
                // Counts groups that stay enabled after the rules below, not groups the user
                // marked enabled.
                int iActivatedPGs = 0;
                // Block IDs restart at the first ID and advance by PG_OFFSET per group, the same
                // order the cleanup pass used.
                lPGID = _bTxPGs ? J1939Constants.FIRST_TXPG_OFFLINE_ID : J1939Constants.FIRST_RXPG_OFFLINE_ID;
                foreach (ConfigParameterGroup pg in PgList)
                {
                    bool bEnabled = pg.bEnabled;

                    // handling unused PGNs
                    if (bEnabled && !bLocalDevice)
                    {
                        // On a device that is not local, point-to-point transmit groups and all
                        // receive groups are not downloaded, even when the user enabled them.
                        if (_bTxPGs && (pg.Type == ParameterGroup.PGType.P2P))
                        {
                            bEnabled = false;
                        }
                        if (!_bTxPGs)
                        {
                            bEnabled = false;
                        }
                    }
                    if (bEnabled)
                    {
                        iActivatedPGs++;
                    }

                    ChannelType iotype = pg.IoChannelType(bLocalDevice, _bTxPGs);
                    IParameterSection2 newPGSection = ParameterHelper.GetOrCreateSection(par2, parSection, "PGN " + pg.uiPGN.ToString());

                    string strType = string.Empty;
                    
                    // Each parameter of a block follows the same pattern: reuse the stored one,
                    // otherwise add it with the matching type into the group's section, then
                    // overwrite its values.
                    if (par2.Contains(lPGID))
                    {
                        param = par2.GetParameter(lPGID) as IParameter12;
                    }
                    else
                    {
                        strRef = strTab.CreateStringRef("", "", "PG Offline Data");
                        strType = J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.PG_OFFLINE_PARAMS_TYPE;
                        param = par2.AddParameter(lPGID, strRef, emptyStrRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.Undefined, strType, newPGSection) as IParameter12;
                    }

                    //handle enable/disable PG
                    ICustomItemList2 cil2 = param.CustomItems as ICustomItemList2;
                    // The EnablePG item follows pg.bEnabled, the user's choice, rather than the
                    // effective flag, so a group forced off on a non-local device still loads back
                    // as enabled.
                    int[] iPos = cil2.FindCustomItems("EnablePG");
                    if (iPos.Length > 0 && !pg.bEnabled)
                    {
                        cil2.RemoveAt(iPos[0]);
                    }
                    else if (iPos.Length == 0 && pg.bEnabled)
                    {
                        cil2.Add("<EnablePG />", -1);
                    }
                    // Offline data is kept for the editor and is not downloaded; the download
                    // flags of the other parameters follow the effective enabled state.
                    param.SetDownload(false);

                    param.SubElements[J1939Constants.PG_OFFLINE_NAME].Value = iecTo.GetDoubleByteString(pg.sName, true);
                    param.SubElements[J1939Constants.PG_OFFLINE_DESC].Value = iecTo.GetDoubleByteString(pg.sDescription, true);

                    if (par2.Contains(lPGID + 1L))
                    {
                        param = par2.GetParameter(lPGID + 1L) as IParameter12;
                    }
                    else
                    {
                        strRef = strTab.CreateStringRef("", "", "PG Online Data");
                        // Same layout choice as in LoadPGsFromConfig: P2P online data for receive
                        // groups on a local device, plain online data otherwise.
                        if (!_bTxPGs && bLocalDevice)
                        {
                            strType = J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.PG_P2PONLINE_PARAMS_TYPE;
                        }
                        else
                        {
                            strType = J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.PG_ONLINE_PARAMS_TYPE;
                        }
                        param = par2.AddParameter(lPGID + 1L, strRef, emptyStrRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.Undefined, strType, newPGSection) as IParameter12;
                    }
                    param.SetDownload(bEnabled);
                    
                    if (!_bTxPGs && bLocalDevice)
                    {
                        param.SubElements[J1939Constants.PG_P2PONLINE_PGN].Value = pg.uiPGN.ToString();
                        param.SubElements[J1939Constants.PG_P2PONLINE_LENGTH].Value = pg.usLength.ToString();
                        param.SubElements[J1939Constants.PG_P2PONLINE_SOURCEADDRESS].Value = pg.SourceAddress.ToString();
                    }
                    else
                    {
                        param.SubElements[J1939Constants.PG_ONLINE_PGN].Value = pg.uiPGN.ToString();
                        param.SubElements[J1939Constants.PG_ONLINE_LENGTH].Value = pg.usLength.ToString();
                    }

                    if (_bTxPGs)
                    {
                        if (par2.Contains(lPGID + 2L))
                        {
                            param = par2.GetParameter(lPGID + 2L) as IParameter12;
                        }
                        else
                        {
                            strRef = strTab.CreateStringRef("", "", "PG Transmission Settings");
                            strType = J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.PG_TRANSMISSION_TYPE;
                            param = par2.AddParameter(lPGID + 2L, strRef, emptyStrRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.Undefined, strType, newPGSection) as IParameter12;
                        }
                        // Transmission settings are downloaded only for an enabled group on a
                        // local device.
                        param.SetDownload(bLocalDevice ? bEnabled : false);

                        param.SubElements[J1939Constants.PG_TRANSMISSION_PRIORITY].Value = pg.byPriority.ToString();
                        // The mode is stored as its byte value, which LoadPGsFromConfig casts back
                        // to TransmissionMode.
                        param.SubElements[J1939Constants.PG_TRANSMISSION_TRANS_MODE].Value = ((byte)pg.TxSettings.eMode).ToString();
                        param.SubElements[J1939Constants.PG_TRANSMISSION_CYCLETIMEFACTOR].Value = pg.TxSettings.uiCycleTimeFactor.ToString();
                        param.SubElements[J1939Constants.PG_TRANSMISSION_DEST_ADDRESS].Value = pg.TxSettings.byDestination.ToString();
                    }

                    IParameterSection2 parVarSection = null;

                    if (iotype != ChannelType.Undefined)
                    {
                        // IO channels go into a top-level section named after the group, separate
                        // from the "Tx PGs" or "Rx PGs" tree; this section is created only when
                        // the group maps to a channel type.
                        parVarSection = ParameterHelper.GetOrCreateSection(par2, null, pg.sName.ToString());
                    }

                    // handling signal parameters
                    IParameterSection2 newSigSection = ParameterHelper.GetOrCreateSection(par2, newPGSection, "Signals");
                    // Signal k of the group is written to block base + PGSIGNAL_OFFSET + k ×
                    // SIGNAL_OFFSET, the same position the cleanup pass compared it with.
                    long lSignalID = lPGID + J1939Constants.PGSIGNAL_OFFSET;
                    foreach (ConfigSignal sig in pg.SignalList)
                    {
                        IParameterSection2 newSignalSection = ParameterHelper.GetOrCreateSection(par2, newSigSection, "SPN " + sig.uiSPN.ToString(), "");
                        if (par2.Contains(lSignalID))
                        {
                            param = par2.GetParameter(lSignalID) as IParameter12;
                        }
                        else
                        {
                            strRef = strTab.CreateStringRef("", "", "Signal Offline Data");
                            strType = J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.SIGNAL_OFFLINE_PARAMS_TYPE;
                            param = par2.AddParameter(lSignalID, strRef, emptyStrRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.Undefined, strType, newSignalSection) as IParameter12;
                        }
                        param.SetDownload(false);
                        param.SubElements[J1939Constants.SIGNAL_OFFLINE_SPN].Value = sig.uiSPN.ToString();
                        param.SubElements[J1939Constants.SIGNAL_OFFLINE_SPNNAME].Value = iecTo.GetDoubleByteString(sig.sName, true);
                        param.SubElements[J1939Constants.SIGNAL_OFFLINE_DESC].Value = iecTo.GetDoubleByteString(sig.sDescription, true);
                        param.SubElements[J1939Constants.SIGNAL_OFFLINE_UNIT].Value = iecTo.GetDoubleByteString(sig.sUnit, true);
                        // Min and max use the current culture's ToString, and a decimal comma is
                        // then turned into a point so the invariant-culture parse in
                        // LoadPGsFromConfig reads them back; for example, 1,5 is written as 1.5.
                        param.SubElements[J1939Constants.SIGNAL_OFFLINE_MIN].Value = sig.dMin.ToString().Replace(',', '.');
                        param.SubElements[J1939Constants.SIGNAL_OFFLINE_MAX].Value = sig.dMax.ToString().Replace(',', '.');

                        if (par2.Contains(lSignalID + 1L))
                        {
                            param = par2.GetParameter(lSignalID + 1L) as IParameter12;
                        }
                        else
                        {
                            strRef = strTab.CreateStringRef("", "", "Signal Online Data");
                            strType = J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.SIGNAL_ONLINE_PARAMS_TYPE;
                            param = par2.AddParameter(lSignalID + 1L, strRef, emptyStrRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.Undefined, strType, newSignalSection) as IParameter12;
                        }
                        param.SetDownload(bEnabled);
                        param.SubElements[J1939Constants.SIGNAL_ONLINE_BITSIZE].Value = sig.usBitSize.ToString();
                        param.SubElements[J1939Constants.SIGNAL_ONLINE_BITPOS].Value = sig.Link.usBitPos.ToString();

                        if (par2.Contains(lSignalID + 2L))
                        {
                            param = par2.GetParameter(lSignalID + 2L) as IParameter12;
                        }
                        else
                        {
                            strRef = strTab.CreateStringRef("", "", "Convert Data");
                            strType = J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.SIGNAL_CONVERT64_PARAMS_TYPE;
                            param = par2.AddParameter(lSignalID + 2L, strRef, emptyStrRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.Undefined, strType, newSignalSection) as IParameter12;
                        }
                        // Conversion is downloaded only when the group is effectively enabled and
                        // the signal converts.
                        param.SetDownload(bEnabled && (sig.bEnableConversion == true));

                        // Bits 0 and 1 are always set, so scaling and offset are always read back
                        // on load, and bit 2 is added for big-endian. Example: a big-endian signal
                        // gets flags 7 and a little-endian one gets 3.
                        byte by = 3;
                        if (sig.bBigEndian)
                        {
                            by |= 4;
                        }
                        param.SubElements[J1939Constants.SIGNAL_CONVERT_FLAGS].Value = by.ToString();
                        param.SubElements[J1939Constants.SIGNAL_CONVERT_RAWDATATYPE].Value = ((byte)sig.eDatatype).ToString();
                        // Example: a scaling of 4.0 on a local device's transmit group is stored
                        // as 0.25, which LoadPGsFromConfig turns back into 4.0.
                        double dScaling = sig.dScaling;
                        if (bLocalDevice && _bTxPGs && dScaling != 0)       // convert for local devices only for Txpgs, for Rxpgs dScaling factors are equal
                        {
                            dScaling = 1 / dScaling;
                        }
                        // Written as the decimal text of the double's 64-bit pattern, which
                        // LoadPGsFromConfig reads back with BitConverter.Int64BitsToDouble.
                        param.SubElements[J1939Constants.SIGNAL_CONVERT_SCALING].Value = ((ulong)BitConverter.DoubleToInt64Bits(dScaling)).ToString();
                        param.SubElements[J1939Constants.SIGNAL_CONVERT_OFFSET].Value = ((ulong)BitConverter.DoubleToInt64Bits(sig.dOffset)).ToString();
                        param.SubElements[J1939Constants.SIGNAL_CONVERT_PSIGVALUE].Value = "0";
                        param.SubElements[J1939Constants.SIGNAL_CONVERT_DATATYPE].Value = ((byte)sig.IOChannelTypeClass).ToString();

                        // map signal to an io channel
                        if (iotype != ChannelType.Undefined)
                        {
                            // The channel at +3 is reused if the cleanup pass kept it; otherwise
                            // it is added with the group's channel type and the signal's data
                            // type, named after the signal, in the group's IO section.
                            if (par2.Contains(lSignalID + 3L))
                            {
                                param = par2.GetParameter(lSignalID + 3L) as IParameter12;
                            }
                            else
                            {
                                strRef = strTab.CreateStringRef("", "", sig.sName);
                                param = par2.AddParameter(lSignalID + 3L, strRef, emptyStrRef, AccessRight.Read, AccessRight.ReadWrite, iotype, sig.IOChannelDataType, parVarSection) as IParameter12;
                            }
                            // set IO channel unit
                            string unit = string.Empty;
                            // The channel shows the signal's unit only when conversion is on;
                            // otherwise the unit is cleared. The unit is rewritten only when it
                            // differs from the current one.
                            if (sig.bEnableConversion)
                            {
                                unit = sig.sUnit;
                            }
                            if (!unit.Equals(param.Unit))
                            {
                                if (string.IsNullOrEmpty(unit))
                                {
                                    strRef = emptyStrRef;
                                }
                                else
                                {
                                    strRef = strTab.CreateStringRef("", "", unit);
                                }
                                param.SetUnit(strRef);
                            }

                            if (sig.Mappings == null)
                            {
                                // A default mapping is added only when no mapping was read for the
                                // channel (or for its sub-elements, when it has any) and the
                                // channel has no mappings yet.
                                if ((param.HasSubElements && sig.SubMappings == null) || !param.HasSubElements)
                                {
                                    if (param.IoMapping.VariableMappings.Count == 0)
                                    {
                                        // add default mapping to new created parameter
                                        string strName = J1939Helper.BuildIecIdentifier(sig.sName);
                                        // The signal name is converted to an IEC identifier and
                                        // then checked against the PLC device with
                                        // CreateUniqueIdentifier before the mapping is added with
                                        // new-variable creation on.
                                        strName = J1939Helper.CreateUniqueIdentifier(strName, plcDeviceObj);
                                        param.IoMapping.VariableMappings.AddMapping(strName, true);
                                    }
                                }
                            }
                            if (sig.Mappings != null && sig.Mappings.Count > 0)
                            {
                                // Mappings read earlier are restored only onto a channel without
                                // mappings, so a kept channel does not get them twice.
                                if (param.IoMapping.VariableMappings.Count == 0)
                                {
                                    foreach (VariableMapping map in sig.Mappings)
                                    {
                                        param.IoMapping.VariableMappings.AddMapping(map.sVarName, map.bCreateNewVariable);
                                    }
                                }
                            }
                            else if (param.HasSubElements && sig.SubMappings != null && sig.SubMappings.Count > 0)
                            {
                                // Sub-element mappings are keyed by sub-element index; the loop
                                // stops at the first key that is out of range for this channel.
                                foreach (uint i in sig.SubMappings.Keys)
                                {
                                    if (i >= param.SubElements.Count)
                                    {
                                        break;
                                    }
                                    foreach (VariableMapping map in sig.SubMappings[i])
                                    {
                                        param.SubElements[(int)i].IoMapping.VariableMappings.AddMapping(map.sVarName, map.bCreateNewVariable);
                                    }
                                }
                            }
                        }
                        lSignalID += J1939Constants.SIGNAL_OFFSET;
                    }
                    // Advancing by PG_OFFSET per list entry keeps the written blocks contiguous
                    // from the first ID, as LoadPGsFromConfig expects.
                    lPGID += J1939Constants.PG_OFFSET;
                }

                // count of activated PGNs
                long lCountID = _bTxPGs ? J1939Constants.NUMBER_OF_TXPGs_ID : J1939Constants.NUMBER_OF_RXPGs_ID;
                // The activated-groups counter is a read-only UDINT in the top-level section and
                // is always downloaded, even when it is 0.
                if (par2.Contains(lCountID))
                {
                    param = par2.GetParameter(lCountID) as IParameter12;
                }
                else
                {
                    strRef = strTab.CreateStringRef("", "", "Activated PGs");
                    param = (par2.AddParameter(lCountID, strRef, emptyStrRef, AccessRight.Read, AccessRight.Read, ChannelType.Undefined, "std:UDINT", parSection) as IParameter12);
                }
                param.Value = iActivatedPGs.ToString();
                param.SetDownload(true);

            }
        }

        /// <summary>
        /// Inverts every stored non-zero transmit scaling factor after the device's local status
        /// has changed. It works directly on the stored parameters and leaves PgList unchanged.
        /// </summary>
        public void OnLocalDeviceChanged(IConnector WritableCon)
        {
            // only TxPG PGs must be handled, adapt conversion scaling factor to reciprocal values
            if (!_bTxPGs)
            {
                return;
            }

            IDeviceObject deviceObj = WritableCon.GetDeviceObject();
            bool bLocalDevice = J1939Helper.IsLocalDevice(deviceObj);

            IParameterSet2 par2 = WritableCon.HostParameterSet as IParameterSet2;

            long lPGID = J1939Constants.FIRST_TXPG_OFFLINE_ID;

            if (par2 != null)
            {
                // Uses the same contiguous walk as the loader: it stops at the first missing group
                // block and, inside a group, at the first missing signal block.
                for (long i = lPGID; i <= J1939Constants.LAST_TXPG_OFFLINE_ID; i += J1939Constants.PG_OFFSET)
                {
                    if (par2.Contains(i))
                    {
                        for (long j = i + J1939Constants.PGSIGNAL_OFFSET; j <= i + 4095; j += J1939Constants.SIGNAL_OFFSET)
                        {
                            if (par2.Contains(j))
                            {
                                // Only signals with a parameter at +2 are changed; unlike the
                                // loader, this code does not check that parameter's type.
                                if (par2.Contains(j + 2L))
                                {
                                    IParameter par = par2.GetParameter(j + 2L);
                                    ulong ul = 0;
                                    // A factor that fails to parse reads as 0 and is written back
                                    // as 0, the bit pattern of 0.0.
                                    ulong.TryParse(par.SubElements[J1939Constants.SIGNAL_CONVERT_SCALING].Value, out ul);
                                    double dScaling = BitConverter.Int64BitsToDouble((long)ul);
                                    // Changing the local-device status changes whether Tx factors
                                    // are stored as reciprocals, so every stored non-zero factor
                                    // is inverted in place. For example, 4.0 becomes 0.25. Running
                                    // this twice restores the original values.
                                    if (dScaling != 0)
                                    {
                                        dScaling = 1 / dScaling;
                                    }
                                    par.SubElements[J1939Constants.SIGNAL_CONVERT_SCALING].Value = ((ulong)BitConverter.DoubleToInt64Bits(dScaling)).ToString();
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }
}
