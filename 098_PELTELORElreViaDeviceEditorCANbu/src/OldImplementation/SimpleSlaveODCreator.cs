/*
 * Builds an object dictionary for a simple CAN slave from the old editor's SlaveInfo and
 * CANSlaveParams data, and works out the size of its process data. CreateObjectDictionary first
 * adds fixed communication entries. It then gets receive and transmit PDO lists from
 * ConfigHelperSimpleSlave and hands each list to CreateMapping, which adds communication and
 * mapping records plus the mapped process objects. Last, it turns every SDO range into a record of
 * its own. Data type names become dictionary types and sizes by being parsed with the language
 * model manager in GetClassDataType and GetSizeOfDataType. The PDO byte totals live in two static
 * fields that CalcNumberBytesTxRxPdos fills and the public getters read back right after.
 */
#region Using directives

using System;

using System.Collections.Generic;
using System.Linq;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using System.Collections;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
#endregion


namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation
{
    /// <summary>
    /// Creates an object dictionary from data contained inn SlaveInfo and CANSlaveParams as produced by the old
    /// (pre v3.0) CANbus device editor
    /// 
    /// This class creates and object dictionary for a simple slave.
    /// it creates entries 1000, 1001, 1003, 1005, 1006, 1008-1009, 1014, 1016-1018, 1200,
    /// the PDO communication and mapping parameters, the mapped process objects
    /// and the SDO ranges starting at 5000 and 5800
    /// 
    /// </summary>
    public class SimpleSlaveODCreator
    {

        /// <summary>
        /// Contains the number of bytes needed by txpdo based on range array
        /// </summary>
        private static uint _uiNumberBytesTxPdos = 0;

        /// <summary>
        /// Contains the number of bytes needed by rxpdo based on range array
        /// </summary>
        private static uint _uiNumberBytesRxPdos = 0;

        #region static helper functions

        /// <summary>
        /// Creates an object dictionary for a simple slave
        /// </summary>
        /// <param name="info">Slave info parameters containing information like device type etc.</param>
        /// <param name="slaveparams">Slave parameter containing mapping and general data</param>
        /// <returns>The slaves object dictionary</returns>
        public static CANObjectDictionary CreateObjectDictionary(
            SlaveInfo info,
            CANSlaveParams slaveparams)
        {
            
            #region Mandatory entries

            // Indices below are passed as decimal numbers; each equals the hex index named in the
            // comment above it, e.g. 4096 is 0x1000 and 4099 is 0x1003.
            CANObjectDictionary od = new CANObjectDictionary();

            //mandatory entries
            //1000 Device Type
            IODSimpleObject simpleObj = od.AddSimpleObject(
                "Device Type",
                4096, 
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED32, 
                AccessTypes.ACCESS_CONST, 
                ObjectOwner.EDS);
            // The device type comes from slaveparams, while the identity values further down come
            // from info, so both arguments must be filled before the call.
            simpleObj.DefaultValue = EDSHelper.ConvertStringAsHex(slaveparams.uiDeviceType, 4);

            //1001 - Error Register
            simpleObj = od.AddSimpleObject(
                "Error Register",
                4097,
                ObjectTypes.VAR,
                DataTypes.UNSIGNED8,
                AccessTypes.ACCESS_RO, 
                ObjectOwner.EDS);
            simpleObj.DefaultValue = "0x0";

            //1003 - Prefined Err Field
            IODStructuredObject structObj  = od.AddStructuredObject(
                "Predefined Error Field",
                4099, 
                ObjectTypes.ARRAY, 
                ObjectOwner.EDS);
            //subitems
            IODSimpleObject subObj  = structObj.SubObjectList.AddSubObject(
                0, 
                "Number of Errors",
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED8, 
                AccessTypes.ACCESS_RW);
            // Sub-index 0 may count up to three errors, matching the three error field entries
            // added below; it starts at 0, so no error is listed by default.
            subObj.ObjectRange = new ObjectLimits("0", "3");
            subObj.DefaultValue = "0";

            subObj  = structObj.SubObjectList.AddSubObject(
                1,
                String.Format("Standard Error Field {0}", string.Empty),
                ObjectTypes.VAR,
                DataTypes.UNSIGNED32,
                AccessTypes.ACCESS_RO);
            subObj.DefaultValue = "0";

            subObj  = structObj.SubObjectList.AddSubObject(
                2,
                String.Format("Standard Error Field {0}" , "2"),
                ObjectTypes.VAR,
                DataTypes.UNSIGNED32,
                AccessTypes.ACCESS_RO);
            subObj.DefaultValue = "0";

            subObj  = structObj.SubObjectList.AddSubObject(
                3,
                String.Format("Standard Error Field {0}", "3"),
                ObjectTypes.VAR,
                DataTypes.UNSIGNED32,
                AccessTypes.ACCESS_RO);
            subObj.DefaultValue = "0";

            //1005 - COB-ID SYNC
            simpleObj = od.AddSimpleObject(
                "Sync COB-ID",
                4101,
                ObjectTypes.VAR,
                DataTypes.UNSIGNED32, AccessTypes.ACCESS_RW, 
                ObjectOwner.EDS);
            // Fixed SYNC COB-ID default of 0x80 for every slave built here; unlike the EMCY and
            // SDO entries below, it carries no node id expression.
            simpleObj.DefaultValue = "0x80";

            //1006 - Comm Cycle Period
            simpleObj = od.AddSimpleObject(
                "Communication Cycle Period",
                4102,
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED32, 
                AccessTypes.ACCESS_RW, 
                ObjectOwner.EDS);
            simpleObj.DefaultValue = "0x0";

            //1018 - Identity Object

            structObj  = od.AddStructuredObject(
                "Identity Object", 
                4120, 
                ObjectTypes.RECORD, 
                ObjectOwner.EDS);
            // Identity record at 4120 (0x1018): sub-index 0 allows 1 to 3 and defaults to 3, so
            // all three identity values below count as present.
            subObj  = structObj.SubObjectList.AddSubObject(
                0, 
                "Number of Entries", 
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED8, 
                AccessTypes.ACCESS_RO);
            subObj.ObjectRange = new ObjectLimits("1","3");
            subObj.DefaultValue = "3";

            subObj  = structObj.SubObjectList.AddSubObject(
                1, 
                "Vendor Id", 
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED32, 
                AccessTypes.ACCESS_RO);
            // Vendor, product and revision numbers are taken from info and each is written as a
            // hex string through EDSHelper.
            subObj.DefaultValue = EDSHelper.ConvertStringAsHex(info.uiVendorNumber, 4);

            subObj  = structObj.SubObjectList.AddSubObject(
                2,
                "Product Code",
                ObjectTypes.VAR,
                DataTypes.UNSIGNED32,
                AccessTypes.ACCESS_RO);
            subObj.DefaultValue = EDSHelper.ConvertStringAsHex(info.uiProductNumber,4);

            subObj  = structObj.SubObjectList.AddSubObject(
                3,
                "Revision Number",
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED32, 
                AccessTypes.ACCESS_RO);
            subObj.DefaultValue = EDSHelper.ConvertStringAsHex(info.uiRevisionNumber,4);

            //1008 - Guard Buard Time
            simpleObj  = od.AddSimpleObject(
                "Guard Time", 
                4108, 
                ObjectTypes.VAR, DataTypes.UNSIGNED16, 
                AccessTypes.ACCESS_RW, 
                ObjectOwner.EDS);
            simpleObj.DefaultValue = "0x0";
            //1009 - Life Time Factor
            simpleObj  = od.AddSimpleObject(
                "Life Time Factor", 
                4109, 
                ObjectTypes.VAR,
                DataTypes.UNSIGNED8, 
                AccessTypes.ACCESS_RW, 
                ObjectOwner.EDS);
            simpleObj.DefaultValue = "0";

            // 4116 is 0x1014, the emergency COB-ID. Its default is stored as the text
            // "$NODEID+0x80", an expression on the node id rather than a fixed number, so the
            // resulting identifier is not fixed here.
            simpleObj  = od.AddSimpleObject(
                "COB-ID EMCY",
                4116,
                ObjectTypes.VAR,
                DataTypes.UNSIGNED32,
                AccessTypes.ACCESS_RW,
                ObjectOwner.EDS);
            simpleObj.DefaultValue = "$NODEID+0x80";


            // 4118 (0x1016) holds one consumer heartbeat entry; sub-index 0 is pinned to exactly 1
            // by the range 1..1.
            structObj  = od.AddStructuredObject(
                "Consumer Heartbeat Time", 
                4118, 
                ObjectTypes.ARRAY,
                ObjectOwner.EDS);
            subObj  = structObj.SubObjectList.AddSubObject(
                0,
                "Number of Entries", 
                ObjectTypes.VAR,
                DataTypes.UNSIGNED8,
                AccessTypes.ACCESS_RO);
            subObj.ObjectRange = new ObjectLimits("1", "1");
            subObj.DefaultValue = "0x1";
            subObj = structObj.SubObjectList.AddSubObject(
                1, 
                "Consumer Heartbeat Time", 
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED32, 
                AccessTypes.ACCESS_RW);
            subObj.DefaultValue = "0x0";

            // 4119 is 0x1017; the producer heartbeat time defaults to 0.
            simpleObj = od.AddSimpleObject(
                "Producer Heartbeat Time",
                4119,
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED16, 
                AccessTypes.ACCESS_RW, 
                ObjectOwner.EDS);
            simpleObj.DefaultValue = "0x0";


           // 4608 (0x1200) is the server SDO parameter record with exactly two read-only COB-ID
           // entries, whose defaults are node id expressions 0x600 and 0x580 above the node id.
           structObj  =od.AddStructuredObject(
                "ServerSdoParameter", 
                4608, 
                ObjectTypes.RECORD, 
                ObjectOwner.EDS);
            subObj  = structObj.SubObjectList.AddSubObject(
                0, 
                "Number of Entries",
                ObjectTypes.VAR,
                DataTypes.UNSIGNED8,
                AccessTypes.ACCESS_RO);
            subObj.DefaultValue = "0x2";
            subObj.ObjectRange = new ObjectLimits("2", "2");
            subObj  = structObj.SubObjectList.AddSubObject(
                1, 
                "COB-ID Client->Server", 
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED32,
                AccessTypes.ACCESS_RO);
            subObj.DefaultValue = "$NodeId+0x600";
            subObj  = structObj.SubObjectList.AddSubObject(
                2, 
                "COB-ID Server->Client", 
                ObjectTypes.VAR, 
                DataTypes.UNSIGNED32,
                AccessTypes.ACCESS_RO);
            subObj.DefaultValue = "$NodeId+0x580";

            #endregion 
     
            #region process object entries
            //generate a pdo mapping
            ArrayList arRxPdo;
            ArrayList arTxPdo;
            // The helper builds both lists from slaveparams, with info.bAllPDOsEnabled passed as
            // its first argument; the lists it returns hold PDOEntry items that CreateMapping
            // casts.
            ConfigHelperSimpleSlave.CreatePDOMapping(info.bAllPDOsEnabled, slaveparams, out arRxPdo, out arTxPdo);
            // The receive list goes first. Process objects are looked up by index inside
            // CreateMapping, so an index mapped by both lists ends up as one record that both
            // calls add sub-objects to.
            CreateMapping(od, arRxPdo);
            CreateMapping(od, arTxPdo);      
            #endregion 

            #region SDO Range
            // SDO ranges get consecutive indices from two counters: read-only ranges from 0x5800,
            // all others from 0x5000. For ranges in the order read-only, writable, read-only, the
            // indices are 0x5800, 0x5000 and 0x5801.
            uint uiTxObjIndex = 0x5000;
            uint uiRxObjIndex = 0x5800;

            foreach (SDOParameter sdoope in slaveparams.liSdoRange)
            {
                if (sdoope.accessType == SDOAccessType.ReadOnly)
                {
                    // The index is written back into the SDOParameter held in
                    // slaveparams.liSdoRange, so the caller's list keeps the assigned index after
                    // this method returns.
                    sdoope.uiIndex = uiRxObjIndex++;
                }
                else
                {
                    sdoope.uiIndex = uiTxObjIndex++;
                }
                structObj  = od.AddStructuredObject(
                    sdoope.stRangeName,
                    sdoope.uiIndex,
                    ObjectTypes.RECORD,
                    ObjectOwner.SDORange);
                subObj  = structObj.SubObjectList.AddSubObject(
                    0,
                    "Number of Entries",
                    ObjectTypes.VAR,
                    DataTypes.UNSIGNED8,
                    AccessTypes.ACCESS_RO);
                // Sub-index 0 holds the element count both as its default and as its only allowed
                // value, since the range minimum and maximum are the same string.
                subObj.DefaultValue = EDSHelper.ConvertStringAsHex((uint)sdoope.nCount, 2);
                subObj.ObjectRange = new ObjectLimits(sdoope.nCount.ToString(), sdoope.nCount.ToString());

                DataTypes iodatatype;
                ulong ulMinimum, ulMaximum;
                // Every element of one range shares the one data type parsed from stDatatype; a
                // name that parses to no listed class falls back to INTEGER16.
                GetDataType(sdoope.stDatatype, out iodatatype, out ulMinimum, out ulMaximum);
                // Sub-indices run 1..nCount and names get a 1-based suffix, e.g. range "Speed"
                // with nCount 2 gives Speed_1 and Speed_2; with nCount 0 only sub-index 0 is
                // added.
                for (int i = 0; i < sdoope.nCount; i++)
                {
                    subObj = structObj.SubObjectList.AddSubObject(
                        (uint)(i+1),
                        sdoope.stRangeName  + "_" + (i+1).ToString(),
                        ObjectTypes.VAR,
                        iodatatype,
                        sdoope.accessType == SDOAccessType.ReadOnly ? AccessTypes.ACCESS_RO : AccessTypes.ACCESS_RW);

                    // Read-only ranges become process outputs and writable ones process inputs, in
                    // step with the RO or RW access given to the sub-object just above.
                    subObj.IoChannelDescription.IOChannelType = sdoope.accessType == SDOAccessType.ReadOnly ? ChannelType.ProcessOutput : ChannelType.ProcessInput;
                    subObj.IoChannelDescription.stName = subObj.ParameterName;
                    // The description joins the hex index with a three-digit decimal sub-index,
                    // e.g. index 0x5800 and sub-index 2 give "16#5800sub002".
                    subObj.IoChannelDescription.stDescription = "16#" + subObj.Index.ToString("X") + "sub" + subObj.SubIndex.ToString().PadLeft(3, '0');
                    subObj.IoChannelDescription.stDataType = "std:"+ sdoope.stDatatype;
                    IoChannelSection section = new IoChannelSection();
                    if (sdoope.accessType == SDOAccessType.ReadOnly)
                        section.Name = "SDORead 16#";
                    else
                        section.Name = "SDOWrite 16#";

                    // Section names group the channels by range, e.g. "SDORead 16#5800" or
                    // "SDOWrite 16#5000"; a new section object is made for each channel.
                    section.Name += sdoope.uiIndex.ToString("X");
                    subObj.IoChannelDescription.Section = section;
                }
            }
            #endregion
            return od;
        }

        /// <summary>
        /// For each PDOEntry in arPdo, adds a communication record at uiPDOIndex, a mapping record
        /// at uiPDOIndex + 0x200, and a sub-object in the process object that each mapping names.
        /// The list must hold only PDOEntry items, and each entry's pdomapping must hold at least
        /// uiNumberOfPdoMapping PDOMapping items, because both are cast and indexed without checks.
        /// </summary>
        internal static void CreateMapping(CANObjectDictionary OD, ArrayList arPdo)
        {
            for (int i = 0; i < arPdo.Count; i++)
            {
                bool bTxPDO = false;
                //copy
                PDOEntry pdotmp = (PDOEntry)arPdo[i];
                IODStructuredObject structObj;
                IODSimpleObject subObj;
                // The number in the record names counts positions in the list handed in, starting
                // at 1; it is not derived from the PDO index.
                string stIndex = (i + 1).ToString();

                //receive PDO communication parameter range
                if (pdotmp.uiPDOIndex >= 0x1400 && pdotmp.uiPDOIndex < 0x1600)
                {
                    // bTxPDO is true only for indices 0x1400 through 0x15FF. Every branch that
                    // tests it below names the records "Receive", uses RxPDO sections and marks
                    // process values as inputs, while any other index, such as 0x1800, takes the
                    // "Transmit" branches.
                    bTxPDO = true;
                }

                if (bTxPDO)
                {
                    structObj = OD.AddStructuredObject(
                        String.Format("Receive PDO Communication Parameter {0}", stIndex),
                        pdotmp.uiPDOIndex,
                        ObjectTypes.RECORD,
                        ObjectOwner.IORange);
                }
                else
                {
                    structObj = OD.AddStructuredObject(
                        String.Format("Transmit PDO Communication Parameter {0}", stIndex),
                        pdotmp.uiPDOIndex,
                        ObjectTypes.RECORD,
                        ObjectOwner.IORange);
                }
                subObj = structObj.SubObjectList.AddSubObject(
                    0,
                    "Number of Entries",
                    ObjectTypes.VAR,
                    DataTypes.UNSIGNED8,
                    AccessTypes.ACCESS_RO);
                // A bTxPDO record gets sub-indices 0..2 and a count of 2. The other kind also gets
                // inhibit time, reserved and event timer at 3..5, so its count defaults to 5 with
                // an allowed range of 2..5.
                subObj.DefaultValue = bTxPDO ? "0x2" : "0x5";
                subObj.ObjectRange = new ObjectLimits("2", bTxPDO ? "2" : "5");

                //object 1400 COB-ID used by PDO
                string stTmp = pdotmp.stGenericCobID.Replace("'", "").Replace("16#", "0x");
                subObj = structObj.SubObjectList.AddSubObject(
                    1,
                    "COB-ID",
                    ObjectTypes.VAR,
                    DataTypes.UNSIGNED32,
                    AccessTypes.ACCESS_RW);
                // The COB-ID text is turned from 16# notation into 0x after apostrophes are
                // stripped, e.g. "'16#180'" becomes "0x180"; it is stored as text and not parsed.
                subObj.DefaultValue = stTmp;
                subObj.ObjectRange = new ObjectLimits("0x1", "0xffffffff");

                // transmission type 
                subObj = structObj.SubObjectList.AddSubObject(
                       2,
                       "Transmission Type",
                       ObjectTypes.VAR,
                       DataTypes.UNSIGNED8,
                       AccessTypes.ACCESS_RW);
                // The transmission type comes from the entry's pdodata and may be any byte value
                // 0x0..0xff.
                subObj.DefaultValue = EDSHelper.ConvertStringAsHex(pdotmp.pdodata.usTransmissionType,2);
                subObj.ObjectRange = new ObjectLimits("0x0", "0xff");
                if (!bTxPDO)
                {
                    // 3 Inhibit TIme
                    subObj = structObj.SubObjectList.AddSubObject(
                        3,
                        "Inhibit Time",
                        ObjectTypes.VAR,
                        DataTypes.UNSIGNED16,
                        AccessTypes.ACCESS_RW);
                    subObj.DefaultValue = "0x0";

                    // 4 Compatibility Entry
                    subObj = structObj.SubObjectList.AddSubObject(
                        4,
                        "Reserved",
                        ObjectTypes.VAR,
                        DataTypes.UNSIGNED8,
                        AccessTypes.ACCESS_RW);

                    // 5 Event Time 
                    subObj = structObj.SubObjectList.AddSubObject(
                        5,
                        "Event Timer",
                        ObjectTypes.VAR,
                        DataTypes.UNSIGNED16,
                        AccessTypes.ACCESS_RW);
                    subObj.DefaultValue = "0x0";
                }
                // process io mapping, in the standard slave this is a struct contianing all process objects.
                // this makes it much more easy to see the process objects

                if (bTxPDO)
                {
                    // The mapping record sits 0x200 above the communication record, e.g. 0x1400
                    // gives 0x1600 and 0x1800 gives 0x1A00.
                    structObj = OD.AddStructuredObject(
                        String.Format("Receive PDO Mapping Parameter {0}", stIndex),
                        (uint)pdotmp.uiPDOIndex + 0x200,
                        ObjectTypes.RECORD,
                        ObjectOwner.IORange);
                }
                else
                {
                    structObj = OD.AddStructuredObject(
                               String.Format("Transmit PDO Mapping Parameter {0}", stIndex),
                               (uint)pdotmp.uiPDOIndex + 0x200,
                               ObjectTypes.RECORD,
                               ObjectOwner.IORange);
                }
                subObj = structObj.SubObjectList.AddSubObject(
                    0,
                    "Number of Entries",
                    ObjectTypes.VAR,
                    DataTypes.UNSIGNED8,
                    AccessTypes.ACCESS_CONST);
                // The number of mapping entries is taken from uiNumberOfPdoMapping and may be
                // 0..0x40, i.e. up to 64 entries.
                subObj.DefaultValue = EDSHelper.ConvertStringAsHex(pdotmp.uiNumberOfPdoMapping, 2);
                subObj.ObjectRange = new ObjectLimits("0x0", "0x40");
                for (int j = 0; j < (long)pdotmp.uiNumberOfPdoMapping; j++)
                {
                    PDOMapping pomap = (PDOMapping)pdotmp.pdomapping[j];
                    uint uiMapping = 0;
                    // Each mapping entry packs index, sub-index and length into 32 bits: the index
                    // in the top 16 bits, the sub-index in the next 8 and the length in the low 8.
                    // For index 0x6000, sub-index 1 and length 8, the value is 0x60000108.
                    uiMapping = (pomap.uiIndex << 16) | (((uint)pomap.usSubIndex) << 8) | pomap.uiLength;

                    subObj = structObj.SubObjectList.AddSubObject(
                        (uint)(j + 1),
                        "Mapping Entry",
                        ObjectTypes.VAR,
                        DataTypes.UNSIGNED32,
                        AccessTypes.ACCESS_CONST);
                    // Written as hex text; the allowed range is the full 32-bit span.
                    subObj.DefaultValue = EDSHelper.ConvertStringAsHex(uiMapping, 8);
                    subObj.ObjectRange = new ObjectLimits("0x0", "0xffffffff");
                    // now create two objects, in windows this is a structured object containing all process input values.
                    //object id
                    IODStructuredObject objMapping = OD.GetObject(pomap.uiIndex) as IODStructuredObject;
                    // The process object is created on first use and reused when another mapping,
                    // in this PDO or a later one, names the same index; its sub-index 0 starts at
                    // zero and is counted up at the end of each pass.
                    if (objMapping == null)
                    {
                        objMapping = OD.AddStructuredObject(
                            pomap.stName,
                            pomap.uiIndex,
                            ObjectTypes.RECORD,
                            ObjectOwner.IORange);
                        // Both the record and its count entry refuse reads and writes, like every
                        // process value added below.
                        objMapping.ObjFlags = ObjectFlags.REFUSE_READ | ObjectFlags.REFUSE_WRITE;
                        subObj = objMapping.SubObjectList.AddSubObject(
                             0,
                             "Number of Entries",
                             ObjectTypes.VAR,
                             DataTypes.UNSIGNED8, AccessTypes.ACCESS_CONST);
                        subObj.DefaultValue = EDSHelper.ConvertStringAsHex(0ul, 2);
                        subObj.ObjFlags = ObjectFlags.REFUSE_READ | ObjectFlags.REFUSE_WRITE;
                    }
                    DataTypes iodatatype;
                    ulong ulMinimum, ulMaximum;

                    // Only the data type is used here; the parse falls back to INTEGER16 for names
                    // that map to no basic class.
                    GetDataType(pomap.stDataType, out iodatatype, out ulMinimum, out ulMaximum);

                    // The sub-index comes from the mapping itself, not from j, so the process
                    // record mirrors the mapped sub-indices. Values in bTxPDO PDOs are write-only;
                    // others are read-only.
                    subObj = objMapping.SubObjectList.AddSubObject(
                        pomap.usSubIndex,
                        pomap.stName,
                        ObjectTypes.VAR,
                        iodatatype,
                        bTxPDO ? AccessTypes.ACCESS_WO : AccessTypes.ACCESS_RO);
                    subObj.IoChannelDescription.IOChannelType = bTxPDO ?  ChannelType.ProcessInput : ChannelType.ProcessOutput;

                    subObj.IoChannelDescription.stDataType = "std:" + pomap.stDataType;
                    subObj.IoChannelDescription.stDescription = pomap.stDescription;
                    subObj.IoChannelDescription.stName = pomap.stName;

                    IoChannelSection section = new IoChannelSection();
                    if (bTxPDO)
                        section.Name = "RxPDO 16#";
                    else
                        section.Name = "TxPDO 16#";

                    // The section name ties the channel to its PDO, e.g. "RxPDO 16#1400" or "TxPDO
                    // 16#1800".
                    section.Name += pdotmp.uiPDOIndex.ToString("X");
                    subObj.IoChannelDescription.Section = section;
                    subObj.ObjFlags = ObjectFlags.REFUSE_READ | ObjectFlags.REFUSE_WRITE;
                    // Marks the sub-object as mapped into a PDO, unlike the SDO range entries
                    // built in CreateObjectDictionary.
                    subObj.PDOMapping = true;
                    // Um die subindex 0 upzudaten
                    subObj = objMapping.SubObjectList.GetSubObject(0);
                    uint u;

                    // Sub-index 0 is kept as a running count of the sub-objects added here. If its
                    // current text does not parse as a decimal uint, TryParse leaves u at 0 and
                    // the count becomes 1. The new value is written in decimal, so the next pass
                    // parses it, e.g. "1" becomes "2".
                    uint.TryParse(subObj.DefaultValue, out u);
                    subObj.DefaultValue = (++u).ToString();
                }
            }
        }

        /// <summary>
        /// Gets the data type for a given text string like INT, DINT or USINT. The data has to map to 
        /// one of the types given in iodatatypes
        /// </summary>
        /// <param name="stDatatype">Datatype as string</param>
        /// <param name="typeClass">[out] typeclass as enumeration for internal datatype.</param>
        /// <param name="ulMinimum">[out] Min value as long</param>
        /// <param name="ulMaximum">[out] Max value as long</param>
        internal static void GetDataType(string stDatatype, out DataTypes typeClass,
            out ulong ulMinimum, out ulong ulMaximum)
        {
            // This starting value stays in place for any class the switch does not handle,
            // including TypeClass.None from an empty name.
            typeClass = DataTypes.INTEGER16;
            TypeClass tcType = GetClassDataType(stDatatype);
            ulMaximum = 0;
            ulMinimum = 0;
            switch (tcType)
            {
                // signed int types
                case TypeClass.Int:
                    typeClass = DataTypes.INTEGER16;
                    {
                        long i = (long)Int16.MinValue;
                        // The minimum is stored as its two's complement bit pattern within the
                        // type's width: Int16.MinValue (-32768) masked with 0xFFFF gives 0x8000,
                        // i.e. 32768.
                        ulMinimum = (uint)(i & 0xFFFF);
                    }
                    ulMaximum = (ulong)Int16.MaxValue;
                    break;
                case TypeClass.UInt:
                    typeClass = DataTypes.UNSIGNED16;
                    ulMinimum = uint.MinValue;
                    ulMaximum = UInt16.MaxValue;
                    break;
                case TypeClass.SInt:
                    typeClass = DataTypes.INTEGER8;
                    {
                        long i = (long)SByte.MinValue;
                        // Same as for INT but within 8 bits: -128 masked with 0xFF gives 0x80,
                        // i.e. 128.
                        ulMinimum = (uint)(i & 0xFF);
                    }
                    ulMaximum = (ulong)SByte.MaxValue;
                    break;
                case TypeClass.USInt:
                    typeClass = DataTypes.UNSIGNED8;
                    ulMinimum = uint.MinValue;
                    ulMaximum = Byte.MaxValue;
                    break;
                case TypeClass.DInt:
                    typeClass = DataTypes.INTEGER32;
                    {
                        long i = (long)Int32.MinValue;
                        // No mask is applied here, so the sign is extended to 64 bits:
                        // Int32.MinValue becomes 0xFFFFFFFF80000000.
                        ulMinimum = (ulong)i;
                    }
                    ulMaximum = Int32.MaxValue;
                    break;
                case TypeClass.UDInt:
                    typeClass = DataTypes.UNSIGNED32;
                    ulMinimum = uint.MinValue;
                    ulMaximum = UInt32.MaxValue;
                    break;
                case TypeClass.LInt:
                    typeClass = DataTypes.INTEGER64;
                    {
                        long i = (long)long.MinValue;
                        // long.MinValue reinterpreted as ulong is 0x8000000000000000.
                        ulMinimum = (ulong)i;
                    }
                    ulMaximum = (ulong)long.MaxValue;
                    break;
                case TypeClass.ULInt:
                    typeClass = DataTypes.UNSIGNED64;
                    ulMinimum = 0;
                    ulMaximum = UInt64.MaxValue;
                    break;
                //float and double creates 32 and 64 bit floats
                case TypeClass.Real:
                    typeClass = DataTypes.REAL32;
                    {
                        long i = (long)Int32.MinValue;
                        ulMinimum = (ulong)i;
                    }
                    ulMaximum = Int32.MaxValue;
                    break;
                case TypeClass.LReal:
                    typeClass = DataTypes.REAL64;
                    {
                        long i = (long)long.MinValue;
                        ulMinimum = (ulong)i;
                    }
                    ulMaximum = (ulong)long.MaxValue;
                    break;
                // else it is a composite type.
                default:
                    // Composite or unknown classes keep INTEGER16, with minimum and maximum both
                    // 0.
                    break;

            }
        }




        /// <summary>
        /// Returns number of bytes of all selected process input mappings based on range array
        /// </summary>
        public static uint GetNumberBytesTxPdos(List<IORange> liIoRange)
        {
            // The calculation resets and fills both totals in one pass; only the transmit total is
            // returned here.
            _uiNumberBytesTxPdos = 0;
            CalcNumberBytesTxRxPdos(liIoRange);
            return _uiNumberBytesTxPdos;
        }

        /// <summary>
        /// Returns number of bytes of all selected process output mappings based on range array
        /// </summary>
        public static uint GetNumberBytesRxPdos(List<IORange> liIoRange)
        {
            // Runs the same pass as GetNumberBytesTxPdos; here the receive total is the one
            // returned.
            _uiNumberBytesRxPdos = 0;
            CalcNumberBytesTxRxPdos(liIoRange);
            return _uiNumberBytesRxPdos;
        }

        /// <summary>
        /// Returns the number of bytes that are needed for ioRange.
        /// </summary>
        /// <param name="ioRange">IORange</param>
        /// <returns>Number of bytes</returns>
        public static uint CalcNumberIoRange(IORange ioRange)
        {
            // The size of one element times the count, e.g. a type of size 2 with nCount 4 gives
            // 8; an empty type name has size 0, so the result is 0.
            return (uint)(GetSizeOfDataType(ioRange.stDatatype) * ioRange.nCount);
        }

        public static uint GetSizeOfDataType(string stDataType)
        {
            // A null or empty name returns 0 without touching the language model.
            if (string.IsNullOrEmpty(stDataType) == false)
            {
                // The type name is parsed as a type declaration, and the result is whatever the
                // compiled type's Size reports, cast to uint.
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDataType, false, false, false, false);
                IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
                ICompiledType item = parser.ParseTypeDeclaration();
                int iSize = item.Size(null);
                return (uint)iSize;
            }
            return 0;
        }

        public static TypeClass GetClassDataType(string stDataType)
        {
            if (string.IsNullOrEmpty(stDataType) == false)
            {
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDataType, false, false, false, false);
                IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
                ICompiledType item = parser.ParseTypeDeclaration();
                // The class is read from the parsed type's BaseType rather than from the parsed
                // type itself.
                IType baseType = (IType)item.BaseType;
                return baseType.Class;
            }
            return TypeClass.None;
        }
        /// <summary>
        /// Calculates the number of bytes needed by the rx and tx pdos
        /// </summary>
        private static void CalcNumberBytesTxRxPdos(List<IORange> liIoRange)
        {
            // Both totals start from zero, so each call counts the given list afresh.
            _uiNumberBytesRxPdos = 0;
            _uiNumberBytesTxPdos = 0;
            foreach (IORange ioRange in liIoRange)
            {

                // Output ranges add to the receive total; ranges of any other IOType add to the
                // transmit total.
                if (ioRange.IOType == PELTELOR.ElreVia.DeviceEditorCANbusDevice.IORangeEnum.Output)
                {
                    // The remainder modulo 8 tells how far the total already reaches into the
                    // current block of 8.
                    uint nBitOffset = _uiNumberBytesRxPdos % 8;
                    if (ioRange.bForceNewPdo)
                    {
                        if (nBitOffset != 0)
                        {
                            // bForceNewPdo moves the total to the next multiple of 8 before the
                            // range starts, e.g. 13 becomes 16; a total already on a multiple of 8
                            // is left as is.
                            _uiNumberBytesRxPdos = ((_uiNumberBytesRxPdos + 7) / 8) * 8;
                            nBitOffset = 0;
                        }
                    }
                    // id range
                    // get size of type
                    uint uiSize = SimpleSlaveODCreator.GetSizeOfDataType(ioRange.stDatatype);

                    // find next free spot
                    for (int i = 0; i < ioRange.nCount; i++)
                    {
                        // The total is rounded up to a multiple of 8 before adding an item only
                        // when the offset plus the item size would pass 8. nBitOffset is updated
                        // after each item inside this loop.
                        if ((nBitOffset + uiSize) > 8)
                        {
                            // next gap,
                            _uiNumberBytesRxPdos = ((_uiNumberBytesRxPdos + 7) / 8) * 8;
                        }
                        // Trace for uiSize 1 and nCount 3 starting from 0: the totals are 1, 2 and
                        // 3. A following range with size 8 then has offset 3; since 3+8 exceeds 8,
                        // the total rounds up to 8 and becomes 16. With size 16 and a total of 0,
                        // 0+16 also exceeds 8, but rounding 0 leaves 0, so the total becomes 16.
                        _uiNumberBytesRxPdos += uiSize;
                        nBitOffset = _uiNumberBytesRxPdos % 8;


                    }

                }
                else
                {
                    // same procedure as above
                    uint nBitOffset = _uiNumberBytesTxPdos % 8;
                    // Same steps as the output branch, applied to the transmit total.
                    if (ioRange.bForceNewPdo)
                    {
                        if (nBitOffset != 0)
                        {
                            _uiNumberBytesTxPdos = ((_uiNumberBytesTxPdos + 7) / 8) * 8;
                            nBitOffset = 0;
                        }
                    }

                    // id range
                    // get size of type
                    uint uiSize = SimpleSlaveODCreator.GetSizeOfDataType(ioRange.stDatatype);

                    // find next free spot
                    for (int i = 0; i < ioRange.nCount; i++)
                    {
                        if ((nBitOffset + uiSize) > 8)
                        {
                            // next gap,
                            _uiNumberBytesTxPdos = ((_uiNumberBytesTxPdos + 7) / 8) * 8;
                        }
                        _uiNumberBytesTxPdos += uiSize;
                        nBitOffset = _uiNumberBytesTxPdos % 8;
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Counts SDO parameters with ReadOnly access; these are the ranges that
        /// CreateObjectDictionary places at 0x5800 and up.
        /// </summary>
        public static uint GetNumberSDOInput(List<SDOParameter> liSDORange)
        {
            uint iRet = 0;
            foreach (SDOParameter param in liSDORange)
            {
                if (param.accessType == SDOAccessType.ReadOnly)
                    iRet++;
            }
            return iRet;
        }

        /// <summary>
        /// Counts only Writeable parameters, whereas CreateObjectDictionary places every
        /// non-ReadOnly range at 0x5000 and up; parameters with any other access type count in
        /// neither method.
        /// </summary>
        public static uint GetNumberSDOOutput(List<SDOParameter> liSDORange)
        {
            uint iRet = 0;
            foreach (SDOParameter param in liSDORange)
            {
                if (param.accessType == SDOAccessType.Writeable)
                    iRet++;
            }
            return iRet;
        }
    }
}
