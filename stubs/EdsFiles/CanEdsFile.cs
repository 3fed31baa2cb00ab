// Part of the stand-in for the platform: the platform's reader of CANopen EDS/DCF files (CiA 306),
// sections of "key=value" entries per object ("1018", "1018sub1"), device info, DCF commissioning, modules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.IniFiles;

namespace PELTELOR.ElreVia.EdsFiles
{
    [Flags]
    public enum CANOpen_SupportedModes
    {
        None = 0,
        SDO = 0x1,
        NodeGuarding = 0x2,
        HeartbeatProducing = 0x4,
        HeartbeatConsuming = 0x8,
        Sync = 0x10,
        SyncWindowLength = 0x20,
        TimeStamp = 0x40,
        TimeStampCOBID = 0x80,
        HighResolutionTimeStamp = 0x100,
        Emergency = 0x200,
        EmergencyCOBID = 0x400,
        InhibitTime = 0x800,
        RxPDOs = 0x1000,
        TxPDOs = 0x2000,
        RxPDOMapping = 0x4000,
        TxPDOMapping = 0x8000,
        DynamicChannels = 0x10000,
        Grouping = 0x20000,
        SimpleBootUpMaster = 0x40000,
        SimpleBootUpSlave = 0x80000,
        /// <summary>Client SDO channels besides the default one (objects 16#1280 and on).</summary>
        MultipleSDOChannels = 0x100000
    }

    /// <summary>Object index ranges of the CANopen object dictionary.</summary>
    public enum eObject_Dictionary : uint
    {
        ObjID_ManufSpecific_Start = 0x2000,
        ObjID_ProfileSpecific_Start = 0x6000
    }

    /// <summary>The data types of the CANopen object dictionary (CiA 301), by their index.</summary>
    public enum eDatatype_ASN1
    {
        ObjType_Boolean = 0x1,
        ObjType_Integer8 = 0x2,
        ObjType_Integer16 = 0x3,
        ObjType_Integer32 = 0x4,
        ObjType_Unsigned8 = 0x5,
        ObjType_Unsigned16 = 0x6,
        ObjType_Unsigned32 = 0x7,
        ObjType_FloatingPoint4 = 0x8,
        ObjType_VisibleString = 0x9,
        ObjType_OCTETSTRING = 0xA,
        ObjType_UNICODESTRING = 0xB,
        ObjType_TimeOfDay = 0xC,
        ObjType_TimeDifference = 0xD,
        ObjType_TimeValue = 0xE,
        ObjType_Domain = 0xF,
        ObjType_Integer24 = 0x10,
        ObjType_FloatingPoint8 = 0x11,
        ObjType_Integer40 = 0x12,
        ObjType_Integer48 = 0x13,
        ObjType_Integer56 = 0x14,
        ObjType_Integer64 = 0x15,
        ObjType_Unsigned24 = 0x16,
        ObjType_Unsigned40 = 0x18,
        ObjType_Unsigned48 = 0x19,
        ObjType_Unsigned56 = 0x1A,
        ObjType_Unsigned64 = 0x1B
    }

    public class CanEdsFile
    {
        private readonly IniFile _ini = new IniFile();
        private readonly List<string> _sectionNames = new List<string>();
        private readonly string _stFileName;

        public CanEdsFile(Stream stream, string stStreamName)
        {
            _stFileName = stStreamName ?? string.Empty;
            string stText = new StreamReader(stream).ReadToEnd();
            _ini.Load(new StringReader(stText));
            foreach (string stLine in stText.Split('\n'))
            {
                string st = stLine.Trim();
                if (st.StartsWith("[") && st.EndsWith("]"))
                    _sectionNames.Add(st.Substring(1, st.Length - 2).Trim());
            }
            Modules = new List<string>();
            for (int i = 1; i <= GetNrOfSupportedModules(); i++)
                Modules.Add(GetProductNameOfModule(i));
        }

        /// <summary>The EDS file of the path.</summary>
        public CanEdsFile(string stFilePath)
            : this(new MemoryStream(File.ReadAllBytes(stFilePath)), stFilePath)
        {
        }

        /// <summary>The object's ObjectType entry (iSubIndex -1: the object itself), -1 where it has none.</summary>
        public int GetObjectType(int iIndex, int iSubIndex) { return (int)ParseOr(ReadObject(iIndex, iSubIndex, "ObjectType"), -1); }

        private string Read(string stSection, string stKey)
        {
            IniSection section = _ini.ReadSection(stSection);
            IniSectionEntry entry = section != null ? section.GetSectionEntry(stKey) : null;
            return entry != null ? entry.GetValue() : null;
        }

        private static string ObjectSection(int iIndex, int iSubIndex)
        {
            return iSubIndex < 0 ? iIndex.ToString("X4") : iIndex.ToString("X4") + "sub" + iSubIndex.ToString("X");
        }

        private string ReadObject(int iIndex, int iSubIndex, string stKey)
        {
            return Read(ObjectSection(iIndex, iSubIndex), stKey);
        }

        /// <summary>The base of a number written in the EDS ("0x" hex, leading 0 octal); strips the prefix.</summary>
        public static int GetBase(ref string stValue)
        {
            stValue = stValue.Trim();
            if (stValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                stValue = stValue.Substring(2);
                return 16;
            }
            if (stValue.Length > 1 && stValue[0] == '0')
                return 8;
            return 10;
        }

        private static bool TryParse(string stValue, byte nodeId, out long lValue)
        {
            lValue = 0;
            if (string.IsNullOrEmpty(stValue))
                return false;
            string st = stValue.Trim();
            long lNode = 0;
            if (st.StartsWith("$NODEID", StringComparison.OrdinalIgnoreCase))
            {
                lNode = nodeId;
                st = st.Substring(7).Trim().TrimStart('+').Trim();
                if (st.Length == 0)
                {
                    lValue = lNode;
                    return true;
                }
            }
            int iBase = GetBase(ref st);
            try
            {
                lValue = lNode + Convert.ToInt64(st, iBase);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private long ParseOr(string stValue, long lDefault)
        {
            long l;
            return TryParse(stValue, DCFGetNodeId(), out l) ? l : lDefault;
        }

        public uint CalcCobID(string stValue, byte nodeId)
        {
            long l;
            return TryParse(stValue, nodeId, out l) ? (uint)l : 0;
        }

        /// <summary>The COB-ID without the node ID ("$NODEID+0x180" gives 0x180).</summary>
        public uint CalcCobID(string stValue)
        {
            return CalcCobID(stValue, 0);
        }

        // Device info
        public bool VendorNumberMissing { get { return Read("DeviceInfo", "VendorNumber") == null; } }

        public bool ProductCodeMissing { get { return Read("DeviceInfo", "ProductNumber") == null; } }

        public uint VendorNumber { get { return (uint)ParseOr(Read("DeviceInfo", "VendorNumber"), 0); } }

        public uint ProductNumber { get { return (uint)ParseOr(Read("DeviceInfo", "ProductNumber"), 0); } }

        public bool GetVendorNumber(out uint uiValue)
        {
            uiValue = VendorNumber;
            return !VendorNumberMissing;
        }

        public bool GetProductNumber(out uint uiValue)
        {
            uiValue = ProductNumber;
            return !ProductCodeMissing;
        }

        public bool GetProductRevision(out uint uiValue)
        {
            string st = Read("DeviceInfo", "RevisionNumber");
            uiValue = (uint)ParseOr(st, 0);
            return st != null;
        }

        public string GetVendorName() { return Read("DeviceInfo", "VendorName") ?? string.Empty; }

        public string GetProductName() { return Read("DeviceInfo", "ProductName") ?? string.Empty; }

        public string GetOrderCode() { return Read("DeviceInfo", "OrderCode") ?? string.Empty; }

        public uint GetGranularity() { return (uint)ParseOr(Read("DeviceInfo", "Granularity"), 0); }

        /// <summary>The device's identification in the repository: vendor and product number.</summary>
        public string DeviceID { get { return VendorNumber.ToString("X8") + "_" + ProductNumber.ToString("X8"); } }

        public string DeviceVersion
        {
            get
            {
                uint uiRevision;
                GetProductRevision(out uiRevision);
                return uiRevision.ToString("X8");
            }
        }

        public string DeviceVersionWithFileName { get { return DeviceVersion + "_" + GetFileNameWithoutSuffix(); } }

        public string GetFileName() { return Path.GetFileName(_stFileName); }

        public string GetFileNameWithoutSuffix() { return Path.GetFileNameWithoutExtension(_stFileName); }

        public string GetLastEDS() { return Read("FileInfo", "LastEDS") ?? string.Empty; }

        public bool IsCANopenEDS { get { return _ini.ReadSection("DeviceInfo") != null; } }

        public bool IsCANopenDCF { get { return IsCANopenEDS && _ini.ReadSection("DeviceComissioning") != null; } }

        public ArrayList GetSupportedBaudrates()
        {
            ArrayList list = new ArrayList();
            foreach (int iKbit in new int[] { 10, 20, 50, 125, 250, 500, 800, 1000 })
            {
                if (ParseOr(Read("DeviceInfo", "BaudRate_" + iKbit), 0) != 0)
                    list.Add(iKbit * 1000);
            }
            return list;
        }

        public CANOpen_SupportedModes SupportedFunctions
        {
            get
            {
                CANOpen_SupportedModes modes = CANOpen_SupportedModes.SDO;
                if (HasObject(0x100C, -1) && HasObject(0x100D, -1)) modes |= CANOpen_SupportedModes.NodeGuarding;
                if (HasObject(0x1017, -1)) modes |= CANOpen_SupportedModes.HeartbeatProducing;
                if (HasObject(0x1016, -1)) modes |= CANOpen_SupportedModes.HeartbeatConsuming;
                if (HasObject(0x1005, -1)) modes |= CANOpen_SupportedModes.Sync;
                if (HasObject(0x1007, -1)) modes |= CANOpen_SupportedModes.SyncWindowLength;
                if (HasObject(0x1012, -1)) modes |= CANOpen_SupportedModes.TimeStamp | CANOpen_SupportedModes.TimeStampCOBID;
                if (HasObject(0x1013, -1)) modes |= CANOpen_SupportedModes.HighResolutionTimeStamp;
                if (HasObject(0x1014, -1)) modes |= CANOpen_SupportedModes.Emergency | CANOpen_SupportedModes.EmergencyCOBID;
                if (HasObject(0x1015, -1)) modes |= CANOpen_SupportedModes.InhibitTime;
                if (ParseOr(Read("DeviceInfo", "NrOfRXPDO"), 0) > 0) modes |= CANOpen_SupportedModes.RxPDOs;
                if (ParseOr(Read("DeviceInfo", "NrOfTXPDO"), 0) > 0) modes |= CANOpen_SupportedModes.TxPDOs;
                if (HasObject(0x1600, -1)) modes |= CANOpen_SupportedModes.RxPDOMapping;
                if (HasObject(0x1A00, -1)) modes |= CANOpen_SupportedModes.TxPDOMapping;
                if (ParseOr(Read("DeviceInfo", "DynamicChannelsSupported"), 0) != 0) modes |= CANOpen_SupportedModes.DynamicChannels;
                if (ParseOr(Read("DeviceInfo", "GroupMessaging"), 0) != 0) modes |= CANOpen_SupportedModes.Grouping;
                if (ParseOr(Read("DeviceInfo", "SimpleBootUpMaster"), 0) != 0) modes |= CANOpen_SupportedModes.SimpleBootUpMaster;
                if (ParseOr(Read("DeviceInfo", "SimpleBootUpSlave"), 0) != 0) modes |= CANOpen_SupportedModes.SimpleBootUpSlave;
                if (HasObject(0x1280, -1)) modes |= CANOpen_SupportedModes.MultipleSDOChannels;
                return modes;
            }
        }

        // Objects
        public bool HasObject(int iIndex, int iSubIndex)
        {
            return _ini.ReadSection(ObjectSection(iIndex, iSubIndex)) != null;
        }

        public string GetObjectName(int iIndex, int iSubIndex) { return ReadObject(iIndex, iSubIndex, "ParameterName") ?? string.Empty; }

        public int GetDataTypeIndex(int iIndex, int iSubIndex) { return (int)ParseOr(ReadObject(iIndex, iSubIndex, "DataType"), 0); }

        public AccessType GetAccessType(int iIndex, int iSubIndex)
        {
            string st = ReadObject(iIndex, iSubIndex, "AccessType");
            switch ((st ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "ro": return AccessType.ReadOnly;
                case "const": return AccessType.Const;
                case "wo": return AccessType.Write;
                case "rw":
                case "rwr":
                case "rww": return AccessType.ReadAndWrite;
                default: return AccessType.None;
            }
        }

        /// <summary>The number of sub-objects: the SubNumber entry (true) or the highest sub-index + 1 (false).</summary>
        public int GetSubNumber(int iIndex, bool bSubNumberEntry)
        {
            string st = ReadObject(iIndex, -1, "SubNumber");
            if (bSubNumberEntry && st != null)
                return (int)ParseOr(st, 0);
            int iHighest = -1;
            for (int i = 0; i <= 0xFE; i++)
                if (HasObject(iIndex, i)) iHighest = i;
            return iHighest + 1;
        }

        public string GetDefaultValue(int iIndex, int iSubIndex) { return ReadObject(iIndex, iSubIndex, "DefaultValue") ?? string.Empty; }

        public string GetParameterValue(int iIndex, int iSubIndex) { return ReadObject(iIndex, iSubIndex, "ParameterValue") ?? string.Empty; }

        /// <summary>The DCF's parameter value where there is one, else the default value.</summary>
        public string GetValue(int iIndex, int iSubIndex)
        {
            return ReadObject(iIndex, iSubIndex, "ParameterValue") ?? GetDefaultValue(iIndex, iSubIndex);
        }

        public int GetDefaultIntValue(int iIndex, int iSubIndex) { return (int)ParseOr(GetDefaultValue(iIndex, iSubIndex), 0); }

        public uint GetDefaultUIntValue(int iIndex, int iSubIndex) { return (uint)ParseOr(GetDefaultValue(iIndex, iSubIndex), 0); }

        public int GetParameterIntValue(int iIndex, int iSubIndex) { return (int)ParseOr(GetParameterValue(iIndex, iSubIndex), 0); }

        public uint GetParameterUIntValue(int iIndex, int iSubIndex) { return (uint)ParseOr(GetParameterValue(iIndex, iSubIndex), 0); }

        public int ReadIntValue(int iIndex, int iSubIndex, string stDefault)
        {
            return (int)ParseOr(GetValue(iIndex, iSubIndex), ParseOr(stDefault, 0));
        }

        public int ReadIntDefaultValue(int iIndex, int iSubIndex, string stDefault)
        {
            return (int)ParseOr(GetDefaultValue(iIndex, iSubIndex), ParseOr(stDefault, 0));
        }

        private static bool SplitMapping(string stValue, out uint uiIndex, out uint uiSubIndex, out uint uiSize)
        {
            long l;
            uiIndex = uiSubIndex = uiSize = 0;
            if (!TryParse(stValue, 0, out l))
                return false;
            uiIndex = (uint)(l >> 16) & 0xFFFF;
            uiSubIndex = (uint)(l >> 8) & 0xFF;
            uiSize = (uint)l & 0xFF;
            return true;
        }

        /// <summary>The object a PDO mapping entry maps (value 0xIIIISSLL).</summary>
        public bool GetMapping(int iIndex, int iSubIndex, out uint uiIndex, out uint uiSubIndex, out uint uiSize)
        {
            return SplitMapping(GetValue(iIndex, iSubIndex), out uiIndex, out uiSubIndex, out uiSize);
        }

        public bool GetDefaultMapping(int iIndex, int iSubIndex, out uint uiIndex, out uint uiSubIndex, out uint uiSize)
        {
            return SplitMapping(GetDefaultValue(iIndex, iSubIndex), out uiIndex, out uiSubIndex, out uiSize);
        }

        private List<uint> ObjectsInRange(uint uiFrom, uint uiTo)
        {
            List<uint> list = new List<uint>();
            foreach (string st in _sectionNames)
            {
                uint ui;
                if (st.Length == 4 && uint.TryParse(st, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ui) && ui >= uiFrom && ui <= uiTo && !list.Contains(ui))
                    list.Add(ui);
            }
            list.Sort();
            return list;
        }

        public uint GetNumOfObjectsInRange(uint uiFrom, uint uiTo) { return (uint)ObjectsInRange(uiFrom, uiTo).Count; }

        /// <summary>The index of the object at the 1-based position among the objects of the range.</summary>
        public uint GetObjectIndexInRange(uint uiFrom, uint uiTo, int iPosition)
        {
            List<uint> list = ObjectsInRange(uiFrom, uiTo);
            return iPosition >= 1 && iPosition <= list.Count ? list[iPosition - 1] : 0;
        }

        // Communication objects
        public uint GetDeviceType() { return (uint)ParseOr(GetValue(0x1000, -1), 0); }

        public uint GetSyncCOBID() { return (uint)ParseOr(GetValue(0x1005, -1), 0); }

        public uint GetCommCyclePeriod() { return (uint)ParseOr(GetValue(0x1006, -1), 0); }

        public uint GetSyncWindowLength() { return (uint)ParseOr(GetValue(0x1007, -1), 0); }

        public uint GetGuardTime() { return (uint)ParseOr(GetValue(0x100C, -1), 0); }

        public uint GetLifeTimeFactor() { return (uint)ParseOr(GetValue(0x100D, -1), 0); }

        public uint GetTimeCOBID() { return (uint)ParseOr(GetValue(0x1012, -1), 0); }

        public string GetEmergencyCOBID() { return GetValue(0x1014, -1); }

        public uint GetInhibitTime() { return (uint)ParseOr(GetValue(0x1015, -1), 0); }

        public uint GetHeartbeatProducerTime() { return (uint)ParseOr(GetValue(0x1017, -1), 0); }

        // DCF commissioning
        public byte DCFGetNodeId() { return (byte)ParseOrPlain(Read("DeviceComissioning", "NodeID"), 1); }

        public ushort DCFGetBaudrate() { return (ushort)ParseOrPlain(Read("DeviceComissioning", "Baudrate"), 0); }

        public bool DCFIsCANopenManager() { return ParseOrPlain(Read("DeviceComissioning", "CANopenManager"), 0) != 0; }

        private static long ParseOrPlain(string stValue, long lDefault)
        {
            long l;
            return TryParse(stValue, 0, out l) ? l : lDefault;
        }

        // Modules
        public List<string> Modules { get; private set; }

        public bool bHasModules { get { return _ini.ReadSection("SupportedModules") != null; } }

        public int GetNrOfSupportedModules() { return (int)ParseOrPlain(Read("SupportedModules", "NrOfEntries"), 0); }

        public string GetProductNameOfModule(int iModule) { return Read("M" + iModule + "ModuleInfo", "ProductName") ?? string.Empty; }

        public string GetOrderCodeFromModule(int iModule) { return Read("M" + iModule + "ModuleInfo", "OrderCode") ?? string.Empty; }

        public int GetNrOfFixedObjects(ushort ushModule) { return (int)ParseOrPlain(Read("M" + ushModule + "FixedObjects", "NrOfEntries"), 0); }

        public int GetFixedObjectModule(ushort ushModule, int iEntry) { return (int)ParseOrPlain(Read("M" + ushModule + "FixedObjects", iEntry.ToString()), 0); }

        public bool DCFHasModuleList() { return _ini.ReadSection("ConnectedModules") != null; }

        public List<ushort> DCFGetModuleList()
        {
            List<ushort> list = new List<ushort>();
            int iCount = (int)ParseOrPlain(Read("ConnectedModules", "NrOfEntries"), 0);
            for (int i = 1; i <= iCount; i++)
                list.Add((ushort)ParseOrPlain(Read("ConnectedModules", i.ToString()), 0));
            return list;
        }

        // The members read through the ICanEdsFile interfaces of part 032 (its DefaultCanEdsFile forwards them here)
        public int nSupportedObjects
        {
            get
            {
                int iCount = 0;
                foreach (string stList in new string[] { "MandatoryObjects", "OptionalObjects", "ManufacturerObjects" })
                    iCount += (int)ParseOrPlain(Read(stList, "SupportedObjects"), 0);
                return iCount;
            }
        }

        public string GetAccessTypeString(int iIndex, int iSubIndex) { return ReadObject(iIndex, iSubIndex, "AccessType") ?? string.Empty; }

        public eDatatype_ASN1 GetDataType(int iIndex, int iSubIndex) { return (eDatatype_ASN1)GetDataTypeIndex(iIndex, iSubIndex); }

        public int GetHighLimit(int iIndex, int iSubIndex) { return (int)ParseOr(ReadObject(iIndex, iSubIndex, "HighLimit"), 0); }

        public int GetLowLimit(int iIndex, int iSubIndex) { return (int)ParseOr(ReadObject(iIndex, iSubIndex, "LowLimit"), 0); }

        public uint GetNrOfRXPDO() { return (uint)ParseOrPlain(Read("DeviceInfo", "NrOfRXPDO"), 0); }

        public uint GetNrOfTXPDO() { return (uint)ParseOrPlain(Read("DeviceInfo", "NrOfTXPDO"), 0); }

        public uint GetObjectIndexInRange(int iFrom, int iTo, int iPosition) { return GetObjectIndexInRange((uint)iFrom, (uint)iTo, iPosition); }

        public string GetParameterName(int iIndex, int iSubIndex) { return GetObjectName(iIndex, iSubIndex); }

        public bool GetPDOMapping(int iIndex, int iSubIndex) { return ParseOrPlain(ReadObject(iIndex, iSubIndex, "PDOMapping"), 0) != 0; }

        public string DCFGetNodeName() { return Read("DeviceComissioning", "NodeName") ?? string.Empty; }

        public int GetNrOfFixedObjects(int iModule) { return GetNrOfFixedObjects((ushort)iModule); }

        public int GetFixedObjectModule(int iModule, int iEntry) { return GetFixedObjectModule((ushort)iModule, iEntry); }

        /// <summary>The number of extended objects of a module ([MxSubExtends]).</summary>
        public int GetNrOfSupportedObjects(int iModule) { return (int)ParseOrPlain(Read("M" + iModule + "SubExtends", "NrOfEntries"), 0); }

        public int GetObjectIndexModule(int iModule, int iEntry) { return (int)ParseOrPlain(Read("M" + iModule + "SubExtends", iEntry.ToString()), 0); }

        /// <summary>How many sub-indexes one module adds to an extended object ([MxSubExtyyyy] Count); bDataInBit where the count is in bits (BitSize entry).</summary>
        public int GetObjectModuleCount(int iModule, int iIndex, out bool bDataInBit)
        {
            string stSection = "M" + iModule + "SubExt" + iIndex.ToString("X4");
            string stBits = Read(stSection, "BitSize");
            bDataInBit = stBits != null;
            return (int)ParseOrPlain(stBits ?? Read(stSection, "Count"), 0);
        }

        /// <summary>The module whose [MxModuleInfo] ProductNumber is the ident number read from the device; -1 if none.</summary>
        public int GetModuleIdByIdentNr(ushort uiIdentNumber)
        {
            for (int i = 1; i <= GetNrOfSupportedModules(); i++)
                if (ParseOrPlain(Read("M" + i + "ModuleInfo", "ProductNumber"), -1) == uiIdentNumber)
                    return i;
            return -1;
        }

        /// <summary>The access of the server SDO channels (0x1200...0x127F, sub-index 1), as the numbers of the CANopen access type.</summary>
        public List<PELTELOR.ElreVia.CanEds.AccessType> GetSDOServerChannelAccessRights()
        {
            List<PELTELOR.ElreVia.CanEds.AccessType> list = new List<PELTELOR.ElreVia.CanEds.AccessType>();
            for (int iIndex = 0x1200; iIndex <= 0x127F; iIndex++)
                if (HasObject(iIndex, -1))
                    list.Add((PELTELOR.ElreVia.CanEds.AccessType)(int)GetAccessType(iIndex, 1));
            return list;
        }

        private static string ModuleObjectSection(int iIndex, int iSubIndex, int iModule, bool bSubExtends)
        {
            if (iModule < 0)
                return ObjectSection(iIndex, iSubIndex);
            string st = "M" + iModule + (bSubExtends ? "SubExt" : "Fixed") + iIndex.ToString("X4");
            return iSubIndex < 0 ? st : st + "sub" + iSubIndex.ToString("X");
        }

        private string ReadModuleObject(int iIndex, int iSubIndex, int iModule, bool bSubExtends, string stKey)
        {
            return Read(ModuleObjectSection(iIndex, iSubIndex, iModule, bSubExtends), stKey);
        }

        public bool HasObject(int iIndex, int iSubIndex, int iModule, bool bSubExtends)
        {
            return _ini.ReadSection(ModuleObjectSection(iIndex, iSubIndex, iModule, bSubExtends)) != null;
        }

        public string GetObjectName(int iIndex, int iSubIndex, int iModule, bool bSubExtends) { return ReadModuleObject(iIndex, iSubIndex, iModule, bSubExtends, "ParameterName") ?? string.Empty; }

        public string GetParameterName(int iIndex, int iSubIndex, int iModule, bool bSubExtends) { return GetObjectName(iIndex, iSubIndex, iModule, bSubExtends); }

        public int GetDataTypeIndex(int iIndex, int iSubIndex, int iModule, bool bSubExtends) { return (int)ParseOr(ReadModuleObject(iIndex, iSubIndex, iModule, bSubExtends, "DataType"), 0); }

        public string GetDefaultValue(int iIndex, int iSubIndex, int iModule, bool bSubExtends) { return ReadModuleObject(iIndex, iSubIndex, iModule, bSubExtends, "DefaultValue") ?? string.Empty; }

        public string GetValue(int iIndex, int iSubIndex, int iModule, bool bSubExtends)
        {
            return ReadModuleObject(iIndex, iSubIndex, iModule, bSubExtends, "ParameterValue") ?? GetDefaultValue(iIndex, iSubIndex, iModule, bSubExtends);
        }

        public bool GetPDOMapping(int iIndex, int iSubIndex, int iModule, bool bSubExtends) { return ParseOrPlain(ReadModuleObject(iIndex, iSubIndex, iModule, bSubExtends, "PDOMapping"), 0) != 0; }

        public string GetHighLimitString(int iIndex, int iSubIndex, int iModule, bool bSubExtends) { return ReadModuleObject(iIndex, iSubIndex, iModule, bSubExtends, "HighLimit") ?? string.Empty; }

        public string GetLowLimitString(int iIndex, int iSubIndex, int iModule, bool bSubExtends) { return ReadModuleObject(iIndex, iSubIndex, iModule, bSubExtends, "LowLimit") ?? string.Empty; }

        public AccessType GetAccessType(int iIndex, int iSubIndex, int iModule, bool bSubExtends)
        {
            if (iModule < 0)
                return GetAccessType(iIndex, iSubIndex);
            switch ((ReadModuleObject(iIndex, iSubIndex, iModule, bSubExtends, "AccessType") ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "ro": return AccessType.ReadOnly;
                case "const": return AccessType.Const;
                case "wo": return AccessType.Write;
                case "rw":
                case "rwr":
                case "rww": return AccessType.ReadAndWrite;
                default: return AccessType.None;
            }
        }

        public int GetSubNumber(int iIndex, int iModule, bool bSubNumberEntry)
        {
            if (iModule < 0)
                return GetSubNumber(iIndex, bSubNumberEntry);
            string st = ReadModuleObject(iIndex, -1, iModule, false, "SubNumber");
            if (bSubNumberEntry && st != null)
                return (int)ParseOr(st, 0);
            int iHighest = -1;
            for (int i = 0; i <= 0xFE; i++)
                if (HasObject(iIndex, i, iModule, false)) iHighest = i;
            return iHighest + 1;
        }
    }
}
