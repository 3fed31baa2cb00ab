/*
 * Gathers the fixed keys, names and defaults used by the CANbus device editor into one place, as
 * static readonly fields on a class that has no methods. Numeric keys are grouped by what they
 * address: object types, bus-level settings, per-device settings, and address ranges for SDO and
 * PDO entries. String keys name parameter structures, bitfields and their members. Every field is
 * set once, during type initialization and in declaration order, and being readonly it cannot be
 * reassigned afterwards. The only order that matters is that an initializer built from other
 * fields must stay below those fields.
 */
using System;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Being abstract, the class cannot be created with new, and its members are reached through
    /// the class name. Because the fields are static readonly rather than const, callers read them
    /// at run time. A changed value therefore takes effect without recompiling dependent
    /// assemblies. For the same reason, none of these values can serve as a switch case label or an
    /// attribute argument.
    /// </summary>
    public abstract class CANConstants
    {
        #region object_types and object_keys

        /// <summary>
        /// The six object type numbers are distinct, running 15 to 19 and then 21, so a type number
        /// matches at most one of them.
        /// </summary>
        public static readonly int CAN_TYPE = 15;
		public static readonly int CANOPEN_MANAGER = 16;
		public static readonly int LOCAL_DEVICE = 17;
		public static readonly int REMOTE_DEVICE = 18;
		public static readonly int CAN_MODULE = 19;
		public static readonly int SAFE_REMOTE_DEVICE = 21;
		/// <summary>The highest node ID of a CANopen network.</summary>
		public static readonly uint MAX_NODE_ID = 127;

		/// <summary>
		/// This int holds 0x101, the same number as the uint CAN_SYNCENABLE below, so the number
		/// alone does not tell which of the two a value came from.
		/// </summary>
		public static readonly int CAN_DEVICE_MODULE_CONTYPE = 0x00000101;
        public static readonly string CANMODULE_INTERFACE_NAME = "CANopen-Module";
        /// <summary>
        /// Bus-level keys start at 0 here, and the numbers 0, 1 and 2 reappear among the per-device
        /// keys further down. A bare number therefore does not say which group it belongs to.
        /// </summary>
        public static readonly uint CAN_CANBUS_BAUDRATE = 0x00000000;
        public static readonly uint CAN_CANBUS_NETID = 0x00000002;
	    /// <summary>
	    /// The value 0x1000 is also held by CAN_DISABLE_CONDITIONALCOMPILE below, so a search by
	    /// value finds both fields.
	    /// </summary>
	    public static readonly uint CAN_CANBUS_FDTBLOCKACCESS = 0x00001000;
        public static readonly uint CAN_SUPPRESS1006H = 0x000000FF;
        /// <summary>
        /// The sync and heartbeat keys count upward in hex from 0x100, so 0x109 is followed by
        /// 0x110 rather than 0x10A, and 0x10A to 0x10F are not assigned in this run.
        /// </summary>
        public static readonly uint CAN_SYNCPERIOD = 0x00000100;
        public static readonly uint CAN_SYNCENABLE = 0x00000101;
        public static readonly uint CAN_SYNCCOBID = 0x00000102;
        public static readonly uint CAN_SYNCWINDOWLENGTH = 0x00000103;
        public static readonly uint CAN_SYNCENABLECONSUMER = 0x00000104;
        public static readonly uint CAN_AUTOSTART = 0x00000105;
        public static readonly uint CAN_START_SLAVES = 0x00000106;
        public static readonly uint CAN_NMT_START_ALL = 0x00000107;
        public static readonly uint CAN_OPTIONAL_SLAVE_POLLING = 0x00000108;
        public static readonly uint CAN_NMT_ERROR_BEHAVIOUR = 0x00000109;
        public static readonly uint CAN_HEARRTBEATTIME = 0x00000110;
        public static readonly uint CAN_HEARTBEATENABLE = 0x00000111;
        public static readonly uint CAN_HEARRTBEATNODEID = 0x00000112;
        public static readonly uint CAN_HEARRTBEATRATIO = 0x00000113;
        public static readonly uint CAN_OPTIONAL_DEVICE_DEFAULT = 0x00000114;
        public static readonly uint CAN_SDOTIMEOUT_DEFAULT = 0x00000115;
        public static readonly uint CAN_RESETNODE_DEFAULT = 0x00000116;
        public static readonly uint CAN_PREFERRED_SUPERVISING_MECHANISM = 0x00000117;
        public static readonly uint CAN_EMCY_DEFAULT = 0x00000118;
        public static readonly uint CAN_EXPERTSETTINGS_DEFAULT = 0x00000119;
        public static readonly uint CAN_SUPPORTDEVICESCAN = 0x0000011A;
        public static readonly uint CAN_EXPLICITDEACTIVATINGPDOS_DEFAULT = 0x0000011B;
        public static readonly uint CAN_TIMEPRODUCERCOBID = 0x00000122;
        public static readonly uint CAN_TIMEPRODUCERINTERVALL = 0x00000123;
        public static readonly uint CAN_DISABLE_CONDITIONALCOMPILE = 0x00001000;
		public static readonly uint CAN_DISABLE_DIAGSTRINGS = 0x00001001;
        /// <summary>
        /// Values are not sorted in text order: 0x120 appears after 0x122, 0x123 and 0x1000. Before
        /// adding a key, check the whole list for a collision; 0x121 is not used here.
        /// </summary>
        public static readonly uint CAN_CANMANAGERNODEID = 0x00000120;

		/// <summary>
		/// The required config version is 0, the same number as the baud-rate key above.
		/// CAN_CONFIG_VERSION is kept as a raw uint and is not parsed into a version object, unlike
		/// the driver version further down.
		/// </summary>
		public static readonly uint CAN_REQUIREDCONFIG_VERSION = 0x00000000;
		public static readonly uint CAN_CONFIG_VERSION = 0x70001000;

        /// <summary>
        /// Per-device keys restart at 0. The RX and TX PDO count keys, 0x04 and 0x05, equal
        /// CAN_PDORECEIVE_NUMBER_SUPPORTED and CAN_PDOTRANSMIT_NUMBER_SUPPORTED below.
        /// </summary>
        public static readonly uint CAN_DEVICE_SUPPORTEDFUNCTIONS = 0x00000000;
        public static readonly uint CAN_DEVICE_NODEID = 0x00000001;
        public static readonly uint CAN_DEVICE_GENERALOPTIONS = 0x00000002;
        public static readonly uint CAN_DEVICE_GRANULARITY = 0x00000003;
        public static readonly uint CAN_DEVICE_NROFRXPDO = 0x00000004;
        public static readonly uint CAN_DEVICE_NROFTXPDO = 0x00000005;
        /// <summary>
        /// Several settings come as a uint key plus a string name: 0x10 with "NODEIDSAVED", or 0x11
        /// with "SDO Timeout". The strings differ in spacing and case from the field names, so they
        /// cannot be derived from them.
        /// </summary>
        public static readonly uint CAN_DEVICE_NODEIDSAVED = 0x00000010;
        public static readonly string CAN_PARAMETER_NODEIDSAVED = "NODEIDSAVED";
        public static readonly uint CAN_DEVICE_SDOTIMEOUT = 0x00000011;
        public static readonly uint CAN_DEVICE_CONFIGURED_BAUDRATE = 0x00000012;
        public static readonly string CAN_PARAMETER_SDOTIMEOUT = "SDO Timeout";
        public static readonly uint CAN_DEVICE_EXPLICITDEACTIVATEPDO = 0x00000013;
        public static readonly string CAN_PARAMETER_UPDATE_ID_MISMATCH = "DeviceUpdateIDMismatch";
        /// <summary>
        /// In this group, 0x14 to 0x18 and 0x1A to 0x1F are unassigned between UPDATE_ID_MISMATCH
        /// at 0x19 and DISABLEGENERATEIOMAPPING_ID at 0x20.
        /// </summary>
        public static readonly uint CAN_DEVICE_UPDATE_ID_MISMATCH = 0x00000019;
		public static readonly string CAN_PARAMETER_EXPLICITDEACTIVATEPDO = "ExplicitDeactivatePDOs";
		public static readonly uint DISABLEGENERATEIOMAPPING_ID = 0x00000020;
        public static readonly uint CAN_DEVICE_EXPERTSETTINGS = 0x00000200;
        public static readonly string CAN_PARAMETER_EXPERTSETTINGS = "EXPERTSETTINGS";

        /// <summary>
        /// 0x100 here is the same number as CAN_SYNCPERIOD above.
        /// </summary>
        public static readonly uint CAN_PDO_AUTOCONFIG = 0x00000100;

        public static readonly uint CAN_DEVICE_DEVICETYPE = 0x01000000;
        public static readonly uint CAN_DEVICE_SYNC = 0x01005000;
        public static readonly uint CAN_DEVICE_SYNCWINDOWLENGTH = 0x01007000;
        public static readonly uint CAN_DEVICE_NODEGUARDING = 0x0100C000;
        public static readonly uint CAN_DEVICE_EMERGENCY = 0x01014000;
        public static readonly uint CAN_DEVICE_GENERICEMCYCOBID = 0x01014001;
        public static readonly uint CAN_DEVICE_EMCYINHIBITTIME = 0x01015000;
        public static readonly uint CAN_DEVICE_HEARTBEATPRODUCERTIME = 0x01017000;
        public static readonly uint CAN_DEVICE_RESETNODE_SUBINDEX = 0x01011000;
        public static readonly uint CAN_DEVICE_TIMESTAMP = 0x01012000;
        /// <summary>
        /// The first and last heartbeat consumer keys differ by 0x110167F0 - 0x11016010 = 0x7E0,
        /// which is 126 steps of 0x10. Equal spacing of 0x10 from first to last gives 127 keys, the
        /// same count as MAX_NODE_ID.
        /// </summary>
        public static readonly uint CAN_DEVICE_HEARTBEATCONSUMER1 = 0x11016010;
        public static readonly uint CAN_DEVICE_HEARTBEATCONSUMER127 = 0x110167F0;
        public static readonly uint CAN_DEVICE_CHECKVENDORDID = 0x11018010;
        public static readonly uint CAN_DEVICE_CHECKPRODUCTNUMBER = 0x11018020;
        public static readonly uint CAN_DEVICE_CHECKREVISIONNUMBER = 0x11018030;


        /// <summary>
        /// The SDO channel length and config keys differ only in their lowest bit.
        /// </summary>
        public static readonly uint CAN_SDOCHANNEL_CONFIGLENGTH = 0x01200000;
        public static readonly uint CAN_SDOCHANNEL_CONFIG = 0x01200001;

        public static readonly uint CAN_PDORECEIVE_NUMBER_SUPPORTED = 0x00000004;
        public static readonly uint CAN_PDORECEIVE_START_ADDRESS = 0x01400000;
        public static readonly uint CAN_PDORECEIVE_END_ADDRESS = 0x015FF001;
        /// <summary>
        /// With the receive mapping start 0x11600010, one per-parameter step gives 0x11600020 and
        /// one per-PDO step gives 0x11601010. Since 0x1000 / 0x10 = 0x100, 256 parameter steps
        /// equal one PDO step.
        /// </summary>
        public static readonly uint CAN_PDORECEIVE_MAPPING_START_ADDRESS = 0x11600010;
        public static readonly uint CAN_PDORECEIVE_MAPPING_END_ADDRESS = 0x117FFFF1;
        public static readonly uint CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PARAM = 0x00000010;
        public static readonly uint CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO = 0x00001000;

        /// <summary>
        /// Only the receive side has increment constants here. Both ranges have the same spans,
        /// however: receive and transmit communication ranges each span 0x1FF001, and both mapping
        /// ranges span 0x1FFFE1. The same increments therefore land on matching positions in the
        /// transmit ranges.
        /// </summary>
        public static readonly uint CAN_PDOTRANSMIT_NUMBER_SUPPORTED = 0x00000005;
        public static readonly uint CAN_PDOTRANSMIT_START_ADDRESS = 0x01800000;
        public static readonly uint CAN_PDOTRANSMIT_END_ADDRESS = 0x019FF001;
        public static readonly uint CAN_PDOTRANSMIT_MAPPING_START_ADDRESS = 0x11A00010;
        public static readonly uint CAN_PDOTRANSMIT_MAPPING_END_ADDRESS = 0x11BFFFF1;

        /// <summary>
        /// CAN_SDO_START_ADDRESS is 0x1000 above CAN_NUMBER_OF_SDO_ADDRESS, and
        /// CAN_SDO_VALUE_START_ADDRESS is a further 0x10000 above it.
        /// </summary>
        public static readonly uint CAN_NUMBER_OF_SDO_ADDRESS = 0x20000000;
        public static readonly uint CAN_SDO_START_ADDRESS = 0x20001000;
        public static readonly uint CAN_SDO_VALUE_START_ADDRESS = 0x20011000;

		/// <summary>
		/// These and the following string keys are ordinary strings. Comparing them with == or with
		/// string.Equals without a comparer is ordinal and case-sensitive, so spelling and case
		/// must match exactly.
		/// </summary>
		public static readonly string CAN_BITFIELD_FLAGS_Options = "FLAGS_Options";
		public static readonly string CAN_GENERALOPTIONS_FLAG_DCF_WRITE = "FLAG_DCF_Write";
		public static readonly string CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS = "FLAG_CreateAllSDOs";
		public static readonly string CAN_GENERALOPTIONS_FLAG_OPTIONAL = "FLAG_Optional";
		public static readonly string CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE = "FLAG_NotInitialize";
		public static readonly string CAN_GENERALOPTIONS_FLAG_RESETNODE = "FLAG_ResetNode";

		public static readonly string CAN_BITFIELD_SUPPORTED_FUNCTIONS = "FLAGS_SupportedFunctions";
		public static readonly string CAN_SUPPORTED_NODEGUARDING_SUPPORTED = "Nodeguarding_Supported";
		public static readonly string CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED = "HeartbeatConsuming_Supported";
		public static readonly string CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED = "HeartbeatProducing_Supported";
		public static readonly string CAN_SUPPORTED_TIMESTAMP_SUPPORTED = "TimeStamp_Supported";
		public static readonly string CAN_SUPPORTED_TIME29BITCOBID = "Time29BitCOBID";
		public static readonly string CAN_SUPPORTED_TIMEHIGHRESOLUTION = "TimeHighResolution";
		public static readonly string CAN_SUPPORTED_SYNC_SUPPORTED = "Sync_Supported";
		public static readonly string CAN_SUPPORTED_SYNC29BITCOBID = "Sync29BitCOBID";
		public static readonly string CAN_SUPPORTED_SYNCWINDOWLENGTHAVAILABLE = "SyncWindowLengthAvailable";
		public static readonly string CAN_SUPPORTED_EMCY_SUPPORTED = "EMCY_Supported";
		public static readonly string CAN_SUPPORTED_EMCY29BITCOBID = "EMCY29BitCOBID";
		public static readonly string CAN_SUPPORTED_BAUDRATE_10 = "Baudrate_10";
		public static readonly string CAN_SUPPORTED_BAUDRATE_20 = "Baudrate_20";
		public static readonly string CAN_SUPPORTED_BAUDRATE_50 = "Baudrate_50";
		public static readonly string CAN_SUPPORTED_BAUDRATE_100 = "Baudrate_100";
		public static readonly string CAN_SUPPORTED_BAUDRATE_125 = "Baudrate_125";
		public static readonly string CAN_SUPPORTED_BAUDRATE_250 = "Baudrate_250";
		public static readonly string CAN_SUPPORTED_BAUDRATE_500 = "Baudrate_500";
		public static readonly string CAN_SUPPORTED_BAUDRATE_800 = "Baudrate_800";
		public static readonly string CAN_SUPPORTED_BAUDRATE_1000 = "Baudrate_1000";
		public static readonly string CAN_SUPPORTED_SIMPLEBOOTUPMASTER = "SimpleBootupMaster";
		public static readonly string CAN_SUPPORTED_SIMPLEBOOTUPSLAVE = "SimpleBootupSlave";
		public static readonly string CAN_SUPPORTED_RXPDOS = "RXPDOs";
		public static readonly string CAN_SUPPORTED_TXPDOS = "TXPDOs";
		public static readonly string CAN_SUPPORTED_RXPDOMAPPING = "RXPDOMapping";
		public static readonly string CAN_SUPPORTED_TXPDOMAPPING = "TXPDOMapping";
		public static readonly string CAN_SUPPORTED_DYNAMICCHANNELSSUPPORTED = "DynamicChannelsSupported";
		public static readonly string CAN_SUPPORTED_GROUPMESSAGINGSUPPORTED = "GroupMessagingSupported";
		public static readonly string CAN_SUPPORTED_MULTIPLESDOCHANNELS = "MultipleSDOChannelsSupported";
		public static readonly string CAN_SUPPORTED_INHIBITTIME_AVAILABLE = "InhibitTimeAvailable";

		public static readonly string CAN_STRUCT_TIMESTAMP = "Struct_TimeStampParameters";
		public static readonly string CAN_TIMESTAMP_TIME_CONSUMING_ENABLE = "TimeConsumingEnable";
		public static readonly string CAN_TIMESTAMP_TIME_PRODUCING_ENABLE = "TimeProducingEnable";
		public static readonly string CAN_TIMESTAMP_TIME_PRODUCING_COBID = "TimeProducingCOBID";

		public static readonly string CAN_STRUCT_NODEGUARDING = "Struct_NodeGuardingParameters";
		/// <summary>
		/// The node guarding defaults are int, while the heartbeat defaults below are ushort.
		/// Assigning an int default to a ushort needs an explicit cast.
		/// </summary>
		public static readonly int CAN_NODEGUARDING_LIFETIME_DEFAULT = 2;
		public static readonly int CAN_NODEGUARDING_GUARDTIME_DEFAULT = 200;
		public static readonly string CAN_NODEGUARDING_GUARDTIME = "GuardTime";
		public static readonly string CAN_NODEGUARDING_LIFETIMEFACTOR = "LifeTimeFactor";

		public static readonly string CAN_STRUCT_EMERGENCY = "Struct_EMCYParameters";
		public static readonly string CAN_EMERGENCY_ENABLE = "EMCYEnable";
		public static readonly string CAN_EMERGENCY_GENERICEMCYCOBID = "GenericEMCYCOBID";
		public static readonly string CAN_EMERGENCY_EMCYCOBID = "EMCYCOBID";
		
		public static readonly string CAN_HEARTBEAT_CONSUMING_NODE_ID = "HeartbeatConsumingNodeID";
		public static readonly string CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME = "HeartbeatTime";
		public static readonly string CAN_STRUCT_HEARTBEAT = "Struct_HeartbeatConsumingParameters";
		/// <summary>
		/// A ushort holds 0 to 65535, so 200 and 150 both fit. C# promotes ushort arithmetic to
		/// int, though, so a computed result needs a cast to be stored back in a ushort.
		/// </summary>
		public static readonly ushort CAN_HEARTBEATTIME_DEFAULT = 200;
		public static readonly ushort CAN_HEARTBEATRATIO_DEFAULT = 150;

		public static readonly string CAN_STRUCT_SYNC = "Struct_SyncParameters";
		public static readonly string CAN_SYNC_SYNCCOBID = "SyncCOBID";
		public static readonly string CAN_SYNC_COMMCYCLEPERIOD = "CommCyclePeriod";

		public static readonly string CAN_NAME_GENERIC_COBID = "Generic COBID";
		public static readonly string CAN_NAME_SETTINGS = "Settings";

		public static readonly string CAN_STRUCT_PDO_COMMUNICATION_PARAMETER = "Struct_PDOCommunicationParameter";
		public static readonly string CAN_STRUCT_PDO_PARAMETER = "Struct_PDOParameters";
		public static readonly string CAN_STRUCT_PDO_MAPPING = "Struct_PDOMappingEntry";
		public static readonly string CAN_STRUCT_SDO = "Struct_SDOParameters";
		/// <summary>
		/// "Index" is the value of the SDO index, PDO index and PDO mapping index names, so a
		/// lookup by that string alone cannot tell which group is meant.
		/// </summary>
		public static readonly string CAN_PARAMETER_SDO_INDEX = "Index";
		public static readonly string CAN_PARAMETER_SDO_SUBINDEX = "Subindex";
		public static readonly string CAN_PARAMETER_SDO_VALUE = "Value";
		public static readonly string CAN_PARAMETER_SDO_SIZE = "Size";
		public static readonly string CAN_PARAMETER_SDO_ABORTIFERROR = "AbortIfError";
		public static readonly string CAN_PARAMETER_SDO_JUMPTOLINE = "JumpToLine";
		public static readonly string CAN_PARAMETER_SDO_LINE = "Line";

		/// <summary>
		/// This name contains spaces, unlike the other PDO parameter names.
		/// </summary>
		public static readonly string CAN_PARAMETER_PDO_NUMBER = "Number of Params";
		public static readonly string CAN_PARAMETER_PDO_INDEX = "Index";
		public static readonly string CAN_PARAMETER_PDO_SUBINDEX = "Subindex";
		public static readonly string CAN_PARAMETER_PDO_STARTBIT = "Startbit";
		public static readonly string CAN_PARAMETER_PDO_ENDBIT = "Endbit";
		public static readonly string CAN_BITFIELD_PDO_PARAMETER = "FLAGS_PDOParameters";
		public static readonly string CAN_PARAMETER_PDO_COBID = "COBID";
		public static readonly string CAN_PARAMETER_PDO_TRANSMISSIONTYPE = "TransmissionType";
		public static readonly string CAN_PARAMETER_PDO_INHIBITTIME = "InhibitTime";
		public static readonly string CAN_PARAMETER_PDO_EVENTTIME = "EventTimer";
		public static readonly string CAN_PARAMETER_PDO_PARAMETERAVAILABLE = "PDOParameterAvailable";
		public static readonly string CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE = "PDOInhibitTimeAvailable";
		public static readonly string CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE = "PDOEventTimerAvailable";
		public static readonly string CAN_PARAMETER_PDO_MAPPING_INDEX = "Index";
		/// <summary>
		/// The PDO subindex name is "Subindex" but this one is "SubIndex". With case-sensitive
		/// comparison, the two are different keys.
		/// </summary>
		public static readonly string CAN_PARAMETER_PDO_MAPPING_SUBINDEX = "SubIndex";
		public static readonly string CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH = "ObjectLength";

		public static readonly string PREFIX_COMMON = "Common";
        public static readonly string INTERFACE_EDS = "EDS";
        public static readonly string FILEID_NATIVEDESCRIPTION = "NativeDescription";
        /// <summary>
        /// Built by concatenation during type initialization, giving
        /// "Common.File.EDS.NativeDescription". Static initializers run in textual order, so the
        /// three parts must stay declared above this line. If one moved below, it would still be
        /// null here, and concatenation would silently drop it; without the prefix, for example,
        /// the key would be ".File.EDS.NativeDescription".
        /// </summary>
        public static readonly string FILEKEY_COMMON_EDS = PREFIX_COMMON + ".File." + INTERFACE_EDS + "." + FILEID_NATIVEDESCRIPTION;

		public static readonly string CAN_STRUCT_SIGNED24 = "Struct_Signed24";
		public static readonly string CAN_STRUCT_UNSIGNED24 = "Struct_Unsigned24";
		public static readonly string CAN_STRUCT_SIGNED40 = "Struct_Signed40";
		public static readonly string CAN_STRUCT_UNSIGNED40 = "Struct_Unsigned40";
		public static readonly string CAN_STRUCT_SIGNED48 = "Struct_Signed48";
		public static readonly string CAN_STRUCT_UNSIGNED48 = "Struct_Unsigned48";
		public static readonly string CAN_STRUCT_SIGNED56 = "Struct_Signed56";
		public static readonly string CAN_STRUCT_UNSIGNED56 = "Struct_Unsigned56";

		public static readonly string REQUIREDLIB_CANCONFIG = "CanConfig";
		public static readonly string REQUIREDLIB_CANCONFIG_VERSION = "3.0.0.1";

		public static readonly string REQUIREDLIB_VENDOR_3S = "PELTELOR - Smart Software Solutions GmbH";
		
		public static readonly string REQUIREDLIB_FDT_CANOPEN_DRIVER = "FDT_CANOpenDriver";
		public static readonly Version REQUIREDLIB_FDT_CANOPEN_DRIVER_VERSION = new Version("3.4.1.20");

		public static readonly string REMOTEDEVICE_FB_NAME = "CANRemoteDevice";
		/// <summary>
		/// The dollar-and-parentheses text is stored literally, and nothing in this class replaces
		/// it.
		/// </summary>
		public static readonly string REMOTEDEVICE_FB_BASENAME = "$(DeviceName)";
		public static readonly string REMOTEDEVICE_FB_INITIALIZE_METHOD = "Initialize"; 

		/// <summary>
		/// Names of range types for node ID, number of entries and granularity. The node ID bound
		/// is given by MAX_NODE_ID above as 127.
		/// </summary>
		public static readonly string CAN_RANGETYPE_NODEID = "RangeNodeID";
		public static readonly string CAN_RANGETYPE_NO_OF_ENTRIES = "RangeNumberOfEntries";
		public static readonly string CAN_RANGETYPE_GRANULARITY = "RangeGranularity";

		/// <summary>
		/// The names BYTE1 to BYTE7 hold "Item1" to "Item7", so the digit in each field name
		/// matches the digit in its string one to one.
		/// </summary>
		public static readonly string CAN_STRUCT_BYTE1 = "Item1";
		public static readonly string CAN_STRUCT_BYTE2 = "Item2";
		public static readonly string CAN_STRUCT_BYTE3 = "Item3";
		public static readonly string CAN_STRUCT_BYTE4 = "Item4";
		public static readonly string CAN_STRUCT_BYTE5 = "Item5";
		public static readonly string CAN_STRUCT_BYTE6 = "Item6";
		public static readonly string CAN_STRUCT_BYTE7 = "Item7";

        #endregion
    }
}
