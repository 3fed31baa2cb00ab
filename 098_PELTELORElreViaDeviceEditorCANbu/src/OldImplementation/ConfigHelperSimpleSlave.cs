/*
 * Reads a CAN slave's settings from a connector's host parameter set into a CANSlaveParams object
 * and writes some of them back. It also lays out PDOs from the slave's I/O ranges and keeps the
 * SDO mapping parameters in step with an SDO range. ReadConfig must run first: it fills the I/O
 * and SDO range lists and builds the object dictionary, and only then calls ReadVariableMapping,
 * which reads that dictionary. Mapped objects are found in the parameter set by the ID (1 << 28) +
 * index * 4096 + subindex * 16 + 1, so index 0x3000, subindex 1 gives 0x13000011. CreatePDOMapping
 * gives each I/O range its object index, and the generated channel names and descriptions follow
 * the pattern "<range>_<n>" and "16#<index>sub<nnn>".
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Windows.Forms;
using System.Collections;
using DListNs = PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation
{
    /// <summary>
    /// Holds only static methods and no state; every method works on the connector and the
    /// CANSlaveParams passed in.
    /// </summary>
    public class ConfigHelperSimpleSlave
    {
        /// <summary>
        /// Each setting is read only if its parameter exists in the host set, so an absent
        /// parameter leaves the matching field in slaveparams unchanged. The I/O and SDO range
        /// lists are cleared and rebuilt on every call.
        /// </summary>
        public static void ReadConfig(IConnector con, CANSlaveParams slaveparams)
        {
            // Used only to turn the all-PDOs-enabled parameter value into a bool.
            Core.LanguageModel.IConverterFromIEC conv = Core.SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            
            // NodeID
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_NODEID))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_NODEID);
                if (!string.IsNullOrEmpty(param.Value))
                {
                    // If the parse fails, TryParse sets uiNodeID to 0 rather than keeping its old
                    // value. An empty value skips the parse and leaves the old node ID in place.
                    uint.TryParse(param.Value, out slaveparams.uiNodeID);
                }
                // The access right is copied even when the value is empty, so the editor can still
                // lock the field.
                slaveparams.nodeIdAccess = param.GetAccessRight(false);
            }

            // Vendor name
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_VENDORDNAME))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_VENDORDNAME);
                if (!string.IsNullOrEmpty(param.Value))
                {
                    // String parameters are stored with single quotes, as SaveConfig writes them,
                    // and every quote is stripped here. For example, 'ACME' becomes ACME.
                    slaveparams.stVendorName = param.Value.Replace("'", "");
                }
                slaveparams.vendorNameAccess = param.GetAccessRight(false);
            }

            // Product name
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_PRODUCTNAME))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_PRODUCTNAME);
                if (!string.IsNullOrEmpty(param.Value))
                {
                    slaveparams.stProductName = param.Value.Replace("'", "");
                }
                slaveparams.ProductNameAccess = param.GetAccessRight(false);
            }

            // Vendor, product and revision numbers go into this temporary SlaveInfo, not into
            // slaveparams; they reach the object dictionary only through CreateObjectDictionary
            // below. Their access rights, however, are stored in slaveparams.
            SlaveInfo slaveInfo = new SlaveInfo();

            // Vendor ID
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_VENDORDID))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_VENDORDID);
                if (!string.IsNullOrEmpty(param.Value))
                {
                    // A failed parse leaves 0 in the field.
                    uint.TryParse(param.Value, out slaveInfo.uiVendorNumber);
                }
                slaveparams.VendorNumberAccess = param.GetAccessRight(false);
            }

            // Product number
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_PRODUCTNUMBER))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_PRODUCTNUMBER);
                if (!string.IsNullOrEmpty(param.Value))
                {
                    uint.TryParse(param.Value, out slaveInfo.uiProductNumber);
                }
                slaveparams.ProductNumberAccess = param.GetAccessRight(false);
            }

            // Revision number
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_REVISIONNUMBER))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_REVISIONNUMBER);
                if (!string.IsNullOrEmpty(param.Value))
                {
                    uint.TryParse(param.Value, out slaveInfo.uiRevisionNumber);
                }
                slaveparams.RevisionNumberAccess = param.GetAccessRight(false);
            }

            // IO-Ranges
            slaveparams.liIoRange.Clear();
            // Serves as the range count for both the I/O and the SDO loops; it is reset before
            // each loop.
            uint iCount = 0;
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_NUMBER_IO_RANGES))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_NUMBER_IO_RANGES);
                if (!string.IsNullOrEmpty(param.Value))
                {
                    // An unparsable count becomes 0, so no ranges are read.
                    uint.TryParse(param.Value, out iCount);
                    for (uint i = 0; i < iCount; i++)
                    {
                        IParameter paramIO = null;
                        // Range parameters sit at consecutive IDs starting at the start ID. With a
                        // count of 3, the IDs are start, start + 1 and start + 2.
                        long iterParamId = CANConstantsOld.CAN_DEVICE_IORANGESTARTID + i;
                        if (con.HostParameterSet.Contains(iterParamId))
                        {
                            paramIO = (IParameter)con.HostParameterSet.GetParameter(iterParamId);
                        }
                        // A missing range ID is skipped, so the list can hold fewer entries than
                        // the stated count, and later ranges move up a place.
                        if (paramIO != null)
                        {
                            IORange io = new IORange();

                            if (paramIO.SubElements.Contains(CANConstantsOld.STRUCT_IORANGE_RANGENAME))
                            {
                                // Each missing sub-element leaves the default that IORange gives
                                // that field.
                                io.stRangeName = paramIO.SubElements[CANConstantsOld.STRUCT_IORANGE_RANGENAME].Value.Replace("'", "");
                            }
                            if (paramIO.SubElements.Contains(CANConstantsOld.STRUCT_IORANGE_DATATYPE))
                            {
                                io.stDatatype = paramIO.SubElements[CANConstantsOld.STRUCT_IORANGE_DATATYPE].Value.Replace("'", "");
                            }
                            if (paramIO.SubElements.Contains(CANConstantsOld.STRUCT_IORANGE_COUNT))
                            {
                                // A parse failure sets nCount to 0, and CreatePDOMapping then maps
                                // no channels for that range.
                                int.TryParse(paramIO.SubElements[CANConstantsOld.STRUCT_IORANGE_COUNT].Value, out io.nCount);
                            }
                            if (paramIO.SubElements.Contains(CANConstantsOld.STRUCT_IORANGE_IOTYPE))
                            {
                                int iIOType;
                                int.TryParse(paramIO.SubElements[CANConstantsOld.STRUCT_IORANGE_IOTYPE].Value, out iIOType);
                                // The parsed number is cast to the enum without checking its
                                // range. An unparsable value becomes 0.
                                io.IOType = (IORangeEnum)iIOType;
                            }
                            if (paramIO.SubElements.Contains(CANConstantsOld.STRUCT_IORANGE_FORCENEWPDO))
                            {
                                // bool.TryParse accepts only "true" or "false", ignoring case; any
                                // other text gives false.
                                bool.TryParse(paramIO.SubElements[CANConstantsOld.STRUCT_IORANGE_FORCENEWPDO].Value, out io.bForceNewPdo);
                            }

                            // List order matters: CreatePDOMapping gives object indices and PDO
                            // slots in this order.
                            slaveparams.liIoRange.Add(io);
                        }
                    }
                }
            }

            // SDO-Parameters
            slaveparams.liSdoRange.Clear();
            iCount = 0;
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_NUMBER_PARAMRANGES))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_NUMBER_PARAMRANGES);
                if (!string.IsNullOrEmpty(param.Value))
                {
                    uint.TryParse(param.Value, out iCount);
                    for (uint i = 0; i < iCount; i++)
                    {
                        IParameter paramIO = null;
                        // SDO ranges use their own start ID and follow the same scheme as the I/O
                        // ranges, with absent IDs skipped.
                        long iterParamId = CANConstantsOld.CAN_DEVICE_PARAMRANGESTARTID + i;
                        if (con.HostParameterSet.Contains(iterParamId))
                        {
                            paramIO = (IParameter)con.HostParameterSet.GetParameter(iterParamId);
                        }
                        if (paramIO != null)
                        {
                            SDOParameter io = new SDOParameter();

                            if (paramIO.SubElements.Contains(CANConstantsOld.STRUCT_PARAMETERRANGE_RANGENAME))
                            {
                                io.stRangeName = paramIO.SubElements[CANConstantsOld.STRUCT_PARAMETERRANGE_RANGENAME].Value.Replace("'", "");
                            }
                            if (paramIO.SubElements.Contains(CANConstantsOld.STRUCT_PARAMETERRANGE_DATATYPE))
                            {
                                io.stDatatype = paramIO.SubElements[CANConstantsOld.STRUCT_PARAMETERRANGE_DATATYPE].Value.Replace("'", "");
                            }
                            if (paramIO.SubElements.Contains(CANConstantsOld.STRUCT_PARAMETERRANGE_COUNT))
                            {
                                int.TryParse(paramIO.SubElements[CANConstantsOld.STRUCT_PARAMETERRANGE_COUNT].Value, out io.nCount);
                            }
                            if (paramIO.SubElements.Contains(CANConstantsOld.STRUCT_PARAMETERRANGE_ACCESSTYPE))
                            {
                                int iAccessType;
                                int.TryParse(paramIO.SubElements[CANConstantsOld.STRUCT_PARAMETERRANGE_ACCESSTYPE].Value, out iAccessType);
                                // The access type decides the section name and the channel
                                // direction in CreateSdoMappingParameter.
                                io.accessType = (SDOAccessType)iAccessType;
                            }
                            
                            slaveparams.liSdoRange.Add(io);
                        }
                    }
                }
            }

            // Enable dynamic PDOs
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_ALLPDOSENABLED))
            {
                IParameter param = con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_ALLPDOSENABLED);
                // A blank value leaves whatever value SlaveInfo starts with.
                if (!string.IsNullOrWhiteSpace(param.Value))
                {
                    slaveInfo.bAllPDOsEnabled = conv.GetBoolean(param.Value);
                }
            }
            else
            {
                // When the parameter does not exist, all PDOs are enabled.
                slaveInfo.bAllPDOsEnabled = true;
            }

            // Create Object Dictionary from IO-information
            slaveparams.OD = SimpleSlaveODCreator.CreateObjectDictionary(slaveInfo, slaveparams);

            // Mapped variables
            ReadVariableMapping(con, ref slaveparams);
        }

        /// <summary>
        /// Writes node ID, vendor and product name back to the parameters that ReadConfig reads;
        /// parameters that are missing are not created.
        /// </summary>
        public static void SaveConfig(IConnector con, CANSlaveParams slaveparams)
        {
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_NODEID))
                con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_NODEID).Value = slaveparams.uiNodeID.ToString();
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_VENDORDNAME))
                con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_VENDORDNAME).Value = "'" + slaveparams.stVendorName + "'";
            if (con.HostParameterSet.Contains(CANConstantsOld.CAN_DEVICE_PRODUCTNAME))
                con.HostParameterSet.GetParameter(CANConstantsOld.CAN_DEVICE_PRODUCTNAME).Value = "'" + slaveparams.stProductName + "'";
        }

        /// <summary>
        /// Looks up each mapped object's parameter by the ID scheme and attaches its I/O channel
        /// description to the object in slaveparams.OD. Objects whose description comes back null
        /// keep their current one.
        /// </summary>
        public static void ReadVariableMapping(IConnector con, ref CANSlaveParams slaveparams)
        {
            // PDOInfo derives the receive and transmit PDO lists from the object dictionary, so
            // slaveparams.OD must already be set.
            PDOInfo PdoInfo = new PDOInfo(slaveparams.OD);

            // Pass 0 walks the receive PDOs and pass 1 the transmit PDOs; both are handled in the
            // same way.
            for (int i = 0; i < 2; i++)
            {
                SortedList<uint, PDOObject> lTmp;
                if (i == 0)
                    lTmp = PdoInfo.lRxPDOList;
                else
                    lTmp = PdoInfo.lTxPDOList;
                
                foreach (KeyValuePair<uint, PDOObject> pPDO in lTmp)
                {
                    PDOObject pdo = pPDO.Value;
                    foreach (PDOMappingEntry mapping in pdo.lMappings)
                    {
                        // The ID comes from the mapped object's index and subindex, not the PDO's
                        // own index. Index 0x3800, subindex 2 gives 0x10000000 + 0x3800000 + 0x20
                        // + 1 = 0x13800021.
                        long paramId =
                            (mapping.PDOMappingObj.Index << 12) +
                            (mapping.PDOMappingObj.SubIndex << 4) + 1 + (1 << 28);
                        IParameter param = con.HostParameterSet.GetParameter(paramId);

                        IIoChannelDescription ioDesc = IoChannelHelper.ReadChannelDescription(param);
                        if (ioDesc != null)
                        {
                            mapping.MappedObj.IoChannelDescription = ioDesc;
                        }
                    }
                }
            }

            // Uses the uiIndex stored on each SDO range to find its dictionary object.
            foreach (SDOParameter sdoParam in slaveparams.liSdoRange)
            {
                IODObject obj = slaveparams.OD.GetObject(sdoParam.uiIndex);

                // Only structured objects are walked; a missing object or a simple one is skipped.
                if (obj != null && obj is IODStructuredObject)
                {
                    foreach (IODSimpleObject subobj in (obj as IODStructuredObject).SubObjectList)
                    {
                        // Subindex 0 is skipped, so only the data entries get channel
                        // descriptions.
                        if (subobj.SubIndex != 0)
                        {
                            // Same ID layout as the PDO case, written with multiplication instead
                            // of shifts.
                            Int64 paramId =
                                (1 << 28) +
                                (subobj.Index * (1 << 12)) +
                                (subobj.SubIndex * (1 << 4)) + 1;
                            IParameter param = con.HostParameterSet.GetParameter(paramId);

                            IIoChannelDescription ioDesc = IoChannelHelper.ReadChannelDescription(param);
                            if (ioDesc != null)
                            {
                                subobj.IoChannelDescription = ioDesc;
                            }
                            paramId++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Packs the I/O ranges into PDOs of at most 64 bits each. Outputs and inputs are packed
        /// separately, and each PDO is filled in list order. It also gives each range its object
        /// index, so it changes the IORange objects in slaveparams. The finished PDOEntry objects
        /// are returned through the two lists, and the result is always true.
        /// </summary>
        public static bool CreatePDOMapping(bool bEnableAllPDOs, CANSlaveParams slaveparams, out ArrayList arPDOInputs, out ArrayList arPDOOutputs)
        {
            arPDOInputs = new ArrayList();
            arPDOOutputs = new ArrayList();

            // Output ranges take object indices upward from 0x3000 and input ranges upward from
            // 0x3800, one index per range in list order.
            uint uiSlaveObjectIndexOutputs = 0x3000;
            uint uiSlaveObjectIndexInputs = 0x3800;
            // Output PDOs take parameter indices upward from 0x1400 and input PDOs upward from
            // 0x1800.
            uint uiSlavePDOIndexOutputs = 0x1400;
            uint uiSlavePDOIndexInputs = 0x1800;
            uint PDOOutputCount = 0;
            uint PDOInputCount = 0;

            // The PDO being filled in each direction; null means none is open yet.
            PDOEntry PDOOutput = null;
            PDOEntry PDOInput = null;

            foreach (IORange curIORange in slaveparams.liIoRange)
            {
                // A range's force flag can start a new PDO only at its first channel, because the
                // flag is cleared once a PDO is created.
                bool bForceNewPDO = curIORange.bForceNewPdo;
                if (curIORange.IOType == IORangeEnum.Input)
                {
                    // The post-increment means the first input range gets 0x3800 and the next one
                    // 0x3801.
                    curIORange.uiIndex = uiSlaveObjectIndexInputs++;
                }
                else
                {
                    curIORange.uiIndex = uiSlaveObjectIndexOutputs++;
                }

                // One mapping per channel; subindices run from 1 to nCount.
                for (int i = 0; i < curIORange.nCount; i++)
                {
                    PDOMapping tmpMapping = new PDOMapping();
                    tmpMapping.stName = curIORange.stRangeName + "_" + (i + 1).ToString();
                    tmpMapping.stIOMapping = "$(DeviceName)_" + tmpMapping.stName;
                    string subIdx = (i + 1).ToString();
                    // Index 0x3000, channel 1 gives "16#3000sub001".
                    tmpMapping.stDescription = "16#" + curIORange.uiIndex.ToString("X") + 
                        "sub" + subIdx.PadLeft(3, '0');
                    tmpMapping.stDataType = curIORange.stDatatype;
                    tmpMapping.uiIndex = curIORange.uiIndex;
                    tmpMapping.usSubIndex = (UInt16)(i + 1);
                    // GetSizeOfDataType returns bytes, so the result is multiplied by 8 to give
                    // bits.
                    tmpMapping.uiLength = SimpleSlaveODCreator.GetSizeOfDataType(curIORange.stDatatype);
                    tmpMapping.uiLength = tmpMapping.uiLength * 8;
                    uint actualBitSize = 0;
                    //Don't map larger than 64 bits
                    if (curIORange.IOType == IORangeEnum.Output && PDOOutput != null)
                    {
                        actualBitSize = PDOOutput.GetMappingSize;
                    }
                    if (curIORange.IOType == IORangeEnum.Input && PDOInput != null)
                    {
                        actualBitSize = PDOInput.GetMappingSize;
                    }
                    // For example, an open PDO holding 48 bits plus a 32-bit channel gives 80,
                    // which is over 64, so a new PDO is started. A single channel wider than 64
                    // bits still gets a PDO of its own.
                    if (actualBitSize + tmpMapping.uiLength > 64)
                    {
                        bForceNewPDO = true;
                    }

                    // If the newly created PDO-Containers are empty Objects (the first one or after breaking some
                    // 64 Bit limitation) the new need a new PDO, too!
                    if (curIORange.IOType == IORangeEnum.Output && PDOOutput == null)
                    {
                        bForceNewPDO = true;
                    }
                    if (curIORange.IOType == IORangeEnum.Input && PDOInput == null)
                    {
                        bForceNewPDO = true;
                    }

                    //Create new PDO
                    if (bForceNewPDO)
                    {
                        //Finalize current PDO-Entry
                        if (PDOOutput != null && curIORange.IOType == IORangeEnum.Output)
                        {
                            // Only the PDO of the current range's direction is closed; the other
                            // direction's open PDO stays open.
                            PDOOutput.uiNumberOfPdoMapping = (uint)PDOOutput.pdomapping.Count;
                            // Store into PDO-list
                            arPDOOutputs.Add(PDOOutput);
                            PDOOutput = null;
                        }
                        if (PDOInput != null && curIORange.IOType == IORangeEnum.Input)
                        {
                            PDOInput.uiNumberOfPdoMapping = (uint)PDOInput.pdomapping.Count;
                            // Store into PDO-list
                            arPDOInputs.Add(PDOInput);
                            PDOInput = null;
                        }

                        bForceNewPDO = false;
                        //Now create new PDO
                        uint uiCOBID = 0;
                        string stCOBIDGeneric = string.Empty;
                        PDOEntry tmpPDO = new PDOEntry();
                        tmpPDO.pdodata = new PDOData();

                        if (curIORange.IOType == IORangeEnum.Output)
                        {
                            PDOOutputCount++;
                            // The first four output PDOs get the CANopen default receive-PDO
                            // COB-IDs for the node. With node ID 5, they are 0x205, 0x305, 0x405
                            // and 0x505. The generic string keeps the node ID symbolic.
                            switch (PDOOutputCount)
                            {
                                case 1:
                                    uiCOBID = 0x200 + slaveparams.uiNodeID;
                                    stCOBIDGeneric = "$NODEID+16#200";
                                    break;
                                case 2:
                                    uiCOBID = 0x300 + slaveparams.uiNodeID;
                                    stCOBIDGeneric = "$NODEID+16#300";
                                    break;
                                case 3:
                                    uiCOBID = 0x400 + slaveparams.uiNodeID;
                                    stCOBIDGeneric = "$NODEID+16#400";
                                    break;
                                case 4:
                                    uiCOBID = 0x500 + slaveparams.uiNodeID;
                                    stCOBIDGeneric = "$NODEID+16#500";
                                    break;
                                // From the fifth PDO on, both counters count toward the COB-ID.
                                // With 5 outputs and 2 inputs, the ID is 0x680 + 1 = 0x681, or
                                // 0x80000681 when all PDOs are not enabled. The output and input
                                // branches add the same counters, so an output PDO and an input
                                // PDO can end up with the same ID.
                                default:
                                    {
                                        if (bEnableAllPDOs)
                                        {
                                            uiCOBID = 0x680;
                                        }
                                        else
                                        {
                                            // For easy compatibility set PDO deactivated flag.
                                            uiCOBID = 0x80000680;
                                        }
                                        if (PDOOutputCount > 4)
                                        {
                                            uiCOBID += (PDOOutputCount - 4);
                                        }
                                        if (PDOInputCount > 4)
                                        {
                                            uiCOBID += (PDOInputCount - 4);
                                        }
                                        // No node ID is added from the fifth PDO on, so the
                                        // generic string holds the plain hex value.
                                        stCOBIDGeneric = "16#" + uiCOBID.ToString("X");
                                        break;
                                    }
                            }
                            tmpPDO.uiPDOIndex = uiSlavePDOIndexOutputs++;
                        }
                        else
                        {
                            PDOInputCount++;
                            // The first four input PDOs get the default transmit-PDO COB-IDs,
                            // starting at 0x180 + node ID.
                            switch (PDOInputCount)
                            {
                                case 1:
                                    uiCOBID = 0x180 + slaveparams.uiNodeID;
                                    stCOBIDGeneric = "$NODEID+16#180";
                                    break;
                                case 2:
                                    uiCOBID = 0x280 + slaveparams.uiNodeID;
                                    stCOBIDGeneric = "$NODEID+16#280";
                                    break;
                                case 3:
                                    uiCOBID = 0x380 + slaveparams.uiNodeID;
                                    stCOBIDGeneric = "$NODEID+16#380";
                                    break;
                                case 4:
                                    uiCOBID = 0x480 + slaveparams.uiNodeID;
                                    stCOBIDGeneric = "$NODEID+16#480";
                                    break;
                                default:
                                    {
                                        if (bEnableAllPDOs)
                                        {
                                            uiCOBID = 0x680;
                                        }
                                        else
                                        {
                                            // For easy compatibility set PDO deactivated flag.
                                            uiCOBID = 0x80000680;
                                        }
                                        if (PDOOutputCount > 4)
                                        {
                                            uiCOBID += (PDOOutputCount - 4);
                                        }
                                        if (PDOInputCount > 4)
                                        {
                                            uiCOBID += (PDOInputCount - 4);
                                        }
                                        stCOBIDGeneric = "16#" + uiCOBID.ToString("X");
                                        break;
                                    }
                            }
                            tmpPDO.uiPDOIndex = uiSlavePDOIndexInputs++;
                        }

                        tmpPDO.stDeviceName = slaveparams.stProductName;
                        // Every PDO gets transmission type 254.
                        tmpPDO.pdodata.usTransmissionType = 254;
                        tmpPDO.pdodata.uiCobID = uiCOBID;
                        // The generic COB-ID is stored in single quotes, like the other string
                        // parameters.
                        tmpPDO.stGenericCobID = "'" + stCOBIDGeneric + "'";

                        if (curIORange.IOType == IORangeEnum.Output)
                        {
                            PDOOutput = tmpPDO;
                        }
                        else
                        {
                            PDOInput = tmpPDO;
                        }
                    }

                    // At this point the PDO for the current direction is never null, because a
                    // null one always forces a PDO to be created above.
                    if (curIORange.IOType == IORangeEnum.Output)
                    {
                        PDOOutput.pdomapping.Add(tmpMapping);
                    }
                    else
                    {
                        PDOInput.pdomapping.Add(tmpMapping);
                    }
                }
            }

            //Finalize last PDO-Entries
            if (PDOOutput != null)
            {
                PDOOutput.uiNumberOfPdoMapping = (uint)PDOOutput.pdomapping.Count;
                arPDOOutputs.Add(PDOOutput);
            }
            if (PDOInput != null)
            {
                PDOInput.uiNumberOfPdoMapping = (uint)PDOInput.pdomapping.Count;
                arPDOInputs.Add(PDOInput);
            }

            return true;
        }

        /// <summary>
        /// Makes sure that subindices 1 to nCount of an SDO range each have a parameter with the
        /// expected name and base type, and removes any parameter for a higher subindex up to 256.
        /// Every failure while reading the type or creating a parameter is swallowed, and that
        /// subindex is skipped.
        /// </summary>
        private static void CreateSdoMappingParameter(IConnector con, SDOParameter sdoParam)
        {
            if (con == null) return;

            IParameterSet2 paramSet = null;
            IStringTable stringTable = null;
            IParameter param = null;
            try
            {
                // If the cast fails, paramSet and stringTable stay null and the error is
                // swallowed.
                paramSet = (IParameterSet2)con.HostParameterSet;
                stringTable = paramSet.StringTable;
            }
            catch
            {
            }

            // Create or get parameter section
            string sectionName = string.Empty;
            if (sdoParam.accessType == SDOAccessType.Read)
            {
                sectionName = "SDORead ";
            }
            else
            {
                sectionName = "SDOWrite ";
            }
            // For example, a read range at 0x2000 goes into the section "SDORead 16#2000".
            sectionName += "16#" + sdoParam.uiIndex.ToString("X");
            IParameterSection sec = ConfigHelper.GetOrCreateSection(paramSet, null, sectionName);
            ChannelType ioChannelType;
            if (sdoParam.accessType == SDOAccessType.Read)
            {
                ioChannelType = ChannelType.Output; //Input from the SDO-point of view == Output from this devices point of view!
            }
            else
            {
                ioChannelType = ChannelType.Input;
            }
            // This base type is compared with each existing parameter's type, after that type also
            // gets the prefix.
            string baseType = "std:" + sdoParam.stDatatype;
            int i;    // must survive into next the loop
            for (i = 0; i < sdoParam.nCount; i++)
            {
                // The base ID before the +1 offset; channel i uses subindex i + 1. For index
                // 0x2000, channel 0 gives 0x12000010, and the parameter itself is at 0x12000011.
                long paramId = (1 << 28) + sdoParam.uiIndex * (1 << 12) + (i + 1) * 16;
                param = null;
                if (con.HostParameterSet.Contains(paramId + 1))
                {
                    param = (IParameter)con.HostParameterSet.GetParameter(paramId + 1);
                    string type = string.Empty;
                    try
                    {
                        // If reading BaseType throws, type stays empty and only the name is
                        // compared.
                        type = param.BaseType;
                        type = "std:" + type;
                    }
                    catch
                    {
                    }
                    // An existing parameter is kept only if its visible name is "<range>_<n>" and
                    // its base type, when known, matches. Otherwise it is removed and created
                    // again below.
                    if (param.VisibleName != sdoParam.stRangeName + "_" + (i + 1).ToString() || 
                        (type != string.Empty && type != baseType))
                    {
                        //From an older version -> Fix!
                        con.HostParameterSet.RemoveParameter(paramId + 1);
                        param = null;
                    }
                }
                if (param == null)
                {
                    try
                    {
                        string stName = sdoParam.stRangeName + "_" + (i + 1).ToString();
                        string stIOMapping = "$(DeviceName)_" + stName;
                        string subIdx = (i + 1).ToString();
                        string devDescr = "16#" + sdoParam.uiIndex.ToString("X") + 
                            "sub" + subIdx.PadLeft(3, '0');
                        // The description and name become string-table entries with empty first
                        // two arguments; a null string table throws here, and the catch skips this
                        // channel.
                        IStringRef descRef = stringTable.CreateStringRef(string.Empty, string.Empty, devDescr);
                        IStringRef nameRef = stringTable.CreateStringRef(string.Empty, string.Empty, stName);

                        // The parameter is created read-only on one side and read-write on the
                        // other, in the channel direction chosen above and inside the range's
                        // section.
                        param = paramSet.AddParameter(paramId + 1, nameRef, descRef, AccessRight.Read, AccessRight.ReadWrite, ioChannelType, baseType, sec);
                        if (param != null)
                        {
                            // Binds the channel to a variable named after the device, for example
                            // "$(DeviceName)_Speed_1".
                            param.IoMapping.VariableMappings.AddMapping(stIOMapping, true);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Starts at the first subindex past the range. With nCount 3, it removes the
            // parameters for subindices 4 to 256, where they exist.
            for (; i <= 255; i++)
            {
                long paramId = (1 << 28) + sdoParam.uiIndex * (1 << 12) + (i + 1) * 16 + 1;
                if (paramSet.Contains(paramId))
                {
                    paramSet.RemoveParameter(paramId);
                }
            }
        }
    }
}
