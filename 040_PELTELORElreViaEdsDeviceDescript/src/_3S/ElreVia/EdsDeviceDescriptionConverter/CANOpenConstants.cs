/*
 * Holds the fixed names and numbers that the EDS device description converter uses for CANopen
 * parameters, structures, bit-field flags, file keys and library references. Every member is a
 * public static readonly field, so callers read values straight off the type. Most are plain
 * string literals. A few are built by joining earlier fields, and static initializers run in the
 * order they are written, so those earlier fields are already set. Because the fields are readonly
 * rather than const, their values are read when the program runs, and they cannot be used as
 * switch case labels or attribute arguments.
 */
using System;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
	/// <summary>
	/// The class is abstract and has only static members, so nothing creates an instance of it.
	/// Code uses it purely as a place to look up names.
	/// </summary>
	public abstract class CANOpenConstants
	{
		/// <summary>
		/// These three integers are distinct from one another, so a caller can tell the three kinds
		/// apart by comparing for equality.
		/// </summary>
		public static readonly int LOCAL_DEVICE = 17;
		public static readonly int REMOTE_DEVICE = 18;
		public static readonly int CAN_MODULE = 19;

		/// <summary>
		/// These are range-type names. They are matched as exact strings, so changing the text
		/// breaks any lookup that uses the old spelling.
		/// </summary>
		public static readonly String CAN_RANGETYPE_NODEID = "RangeNodeID";
		public static readonly String CAN_RANGETYPE_NO_OF_ENTRIES = "RangeNumberOfEntries";
		public static readonly String CAN_RANGETYPE_GRANULARITY = "RangeGranularity";

		/// <summary>
		/// This is the name of the options bit field, followed by the names of its individual
		/// flags.
		/// </summary>
		public static readonly String CAN_BITFIELD_FLAGS_Options = "FLAGS_Options";
		public static readonly String CAN_GENERALOPTIONS_FLAG_DCF_WRITE = "FLAG_DCF_Write";
		public static readonly String CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS = "FLAG_CreateAllSDOs";
		public static readonly String CAN_GENERALOPTIONS_FLAG_OPTIONAL = "FLAG_Optional";
		public static readonly String CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE = "FLAG_NotInitialize";
		public static readonly String CAN_GENERALOPTIONS_FLAG_RESETNODE = "FLAG_ResetNode";

		/// <summary>
		/// This is the name of the supported-functions bit field. The entries below it, through the
		/// multiple-SDO-channels flag, are its flag names, including one baud-rate flag for each
		/// listed rate.
		/// </summary>
		public static readonly String CAN_BITFIELD_SUPPORTED_FUNCTIONS = "FLAGS_SupportedFunctions";
		public static readonly String CAN_SUPPORTED_NODEGUARDING_SUPPORTED = "Nodeguarding_Supported";
		public static readonly String CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED = "HeartbeatConsuming_Supported";
		public static readonly String CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED = "HeartbeatProducing_Supported";
		public static readonly String CAN_SUPPORTED_TIMESTAMP_SUPPORTED = "TimeStamp_Supported";
		public static readonly String CAN_SUPPORTED_TIME29BITCOBID = "Time29BitCOBID";
		public static readonly String CAN_SUPPORTED_TIMEHIGHRESOLUTION = "TimeHighResolution";
		public static readonly String CAN_SUPPORTED_SYNC_SUPPORTED = "Sync_Supported";
		public static readonly String CAN_SUPPORTED_SYNC29BITCOBID = "Sync29BitCOBID";
		public static readonly String CAN_SUPPORTED_SYNCWINDOWLENGTHAVAILABLE = "SyncWindowLengthAvailable";
		public static readonly String CAN_SUPPORTED_EMCY_SUPPORTED = "EMCY_Supported";
		public static readonly String CAN_SUPPORTED_EMCY29BITCOBID = "EMCY29BitCOBID";
		public static readonly String CAN_SUPPORTED_INHIBITTIME_AVAILABLE = "InhibitTimeAvailable";
		/// <summary>
		/// The number at the end of each baud-rate name is part of the text itself, such as
		/// "Baudrate_125". Nothing here turns that number into a numeric value.
		/// </summary>
		public static readonly String CAN_SUPPORTED_BAUDRATE_10 = "Baudrate_10";
		public static readonly String CAN_SUPPORTED_BAUDRATE_20 = "Baudrate_20";
		public static readonly String CAN_SUPPORTED_BAUDRATE_50 = "Baudrate_50";
		public static readonly String CAN_SUPPORTED_BAUDRATE_100 = "Baudrate_100";
		public static readonly String CAN_SUPPORTED_BAUDRATE_125 = "Baudrate_125";
		public static readonly String CAN_SUPPORTED_BAUDRATE_250 = "Baudrate_250";
		public static readonly String CAN_SUPPORTED_BAUDRATE_500 = "Baudrate_500";
		public static readonly String CAN_SUPPORTED_BAUDRATE_800 = "Baudrate_800";
		public static readonly String CAN_SUPPORTED_BAUDRATE_1000 = "Baudrate_1000";
		public static readonly String CAN_SUPPORTED_SIMPLEBOOTUPMASTER = "SimpleBootupMaster";
		public static readonly String CAN_SUPPORTED_SIMPLEBOOTUPSLAVE = "SimpleBootupSlave";
		public static readonly String CAN_SUPPORTED_RXPDOS = "RXPDOs";
		public static readonly String CAN_SUPPORTED_TXPDOS = "TXPDOs";
		public static readonly String CAN_SUPPORTED_RXPDOMAPPING = "RXPDOMapping";
		public static readonly String CAN_SUPPORTED_TXPDOMAPPING = "TXPDOMapping";
		public static readonly String CAN_SUPPORTED_DYNAMICCHANNELSSUPPORTED = "DynamicChannelsSupported";
		public static readonly String CAN_SUPPORTED_GROUPMESSAGINGSUPPORTED = "GroupMessagingSupported";
		public static readonly String CAN_SUPPORTED_MULTIPLESDOCHANNELS = "MultipleSDOChannelsSupported";

		
		// NodeGuarding Struct
		public static readonly String CAN_STRUCT_NODEGUARDING = "Struct_NodeGuardingParameters";
		/// <summary>
		/// These are the member names inside the node-guarding structure named just above.
		/// </summary>
		public static readonly String CAN_NODEGUARDING_GUARDTIME = "GuardTime";
		public static readonly String CAN_NODEGUARDING_LIFETIMEFACTOR = "LifeTimeFactor";

		// EMERGENCY Struct
		public static readonly String CAN_STRUCT_EMERGENCY = "Struct_EMCYParameters";
		/// <summary>
		/// These are the member names inside the emergency structure.
		/// </summary>
		public static readonly String CAN_EMERGENCY_ENABLE = "EMCYEnable";
		public static readonly String CAN_EMERGENCY_GENERICEMCYCOBID = "GenericEMCYCOBID";
		public static readonly String CAN_EMERGENCY_EMCYCOBID = "EMCYCOBID";

		// Heartbeat
		public static readonly String CAN_HEARTBEAT_CONSUMING_NODE_ID = "HeartbeatConsumingNodeID";
		public static readonly String CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME = "HeartbeatTime";
		public static readonly String CAN_STRUCT_HEARTBEAT = "Struct_HeartbeatConsumingParameters";
		public static readonly String CAN_STRUCT_HEARTBEAT_NODEID_DESC = "HeartBeatNodeIDDescription";

		// Explicit Deactive PDOs
		public static readonly UInt32 CAN_DEVICE_EXPLICITDEACTIVATEPDO = 0x00000013;
		public static readonly String CAN_PARAMETER_EXPLICITDEACTIVATEPDO = "ExplicitDeactivatePDOs";

		// Time Stamp
		public static readonly String CAN_STRUCT_TIMESTAMP = "Struct_TimeStampParameters";
		/// <summary>
		/// These are the member names of the time-stamp structure.
		/// </summary>
		public static readonly String CAN_PARAMETER_TIMESTAMP_TIME_CONSUMING_ENABLE = "TimeConsumingEnable";
		public static readonly String CAN_PARAMETER_TIMESTAMP_TIME_PRODUCING_ENABLE = "TimeProducingEnable";
		public static readonly String CAN_PARAMETER_TIMESTAMP_TIME_PRODUCING_COBID = "TimeProducingCOBID";

		// Sync
		public static readonly String CAN_SYNC_SYNCCOBID = "SyncCOBID";
		public static readonly String CAN_SYNC_COMMCYCLEPERIOD = "CommCyclePeriod";
		public static readonly String CAN_STRUCT_SYNC = "Struct_SyncParameters";


		// PDO
		// PDO Communication Parameter Struct
		public static readonly String CAN_STRUCT_PDO_COMMUNICATION_PARAMETER = "Struct_PDOCommunicationParameter";
		public static readonly String CAN_STRUCT_PDO_PARAMETER = "Struct_PDOParameters";
		public static readonly String CAN_STRUCT_PDO_MAPPING = "Struct_PDOMappingEntry";

		// SDO
		public static readonly String CAN_STRUCT_SDO = "Struct_SDOParameters";
		/// <summary>
		/// The names come in signed and unsigned pairs for 24, 40, 48 and 56 bits. Each one is a
		/// separate structure name.
		/// </summary>
		public static readonly String CAN_STRUCT_SIGNED24 = "Struct_Signed24";
		public static readonly String CAN_STRUCT_UNSIGNED24 = "Struct_Unsigned24";
		public static readonly String CAN_STRUCT_SIGNED40 = "Struct_Signed40";
		public static readonly String CAN_STRUCT_UNSIGNED40 = "Struct_Unsigned40";
		public static readonly String CAN_STRUCT_SIGNED48 = "Struct_Signed48";
		public static readonly String CAN_STRUCT_UNSIGNED48 = "Struct_Unsigned48";
		public static readonly String CAN_STRUCT_SIGNED56 = "Struct_Signed56";
		public static readonly String CAN_STRUCT_UNSIGNED56 = "Struct_Unsigned56";
		
		/// <summary>
		/// Both the SDO and PDO index names are "Index". That means a lookup by string cannot tell
		/// which group the name came from.
		/// </summary>
		public static readonly String CAN_PARAMETER_SDO_INDEX = "Index";
		/// <summary>
		/// This is "Subindex" with a lowercase i. The PDO mapping sub-index below is "SubIndex", so
		/// the two only match under a case-insensitive comparison.
		/// </summary>
		public static readonly String CAN_PARAMETER_SDO_SUBINDEX = "Subindex";
		public static readonly String CAN_PARAMETER_SDO_VALUE = "Value";
		public static readonly String CAN_PARAMETER_SDO_SIZE = "Size";
		public static readonly String CAN_PARAMETER_SDO_ABORTIFERROR = "AbortIfError";
		public static readonly String CAN_PARAMETER_SDO_JUMPTOLINE = "JumpToLine";
		public static readonly String CAN_PARAMETER_SDO_LINE = "Line";
		/// <summary>
		/// This name contains a space, unlike the other parameter names, so any code that splits or
		/// checks names must allow for it.
		/// </summary>
		public static readonly String CAN_PARAMETER_SDOTIMEOUT = "SDO Timeout";


		/// <summary>
		/// These PDO names repeat some SDO names: "Index" and "Subindex" are the same strings.
		/// </summary>
		public static readonly String CAN_PARAMETER_PDO_INDEX = "Index";
		public static readonly String CAN_PARAMETER_PDO_SUBINDEX = "Subindex";
		public static readonly String CAN_PARAMETER_PDO_STARTBIT = "Startbit";
		public static readonly String CAN_PARAMETER_PDO_ENDBIT = "Endbit";
		public static readonly String CAN_PARAMETER_PDO_COBID = "COBID";
		public static readonly String CAN_PARAMETER_PDO_TRANSMISSIONTYPE = "TransmissionType";
		public static readonly String CAN_PARAMETER_PDO_INHIBITTIME = "InhibitTime";
		public static readonly String CAN_PARAMETER_PDO_EVENTTIME = "EventTimer";
		/// <summary>
		/// This is the PDO parameter bit-field name, next to the two CANopen diagnostic type names.
		/// </summary>
		public static readonly String CAN_BITFIELD_PDO_PARAMETER = "FLAGS_PDOParameters";
		public static readonly String CAN_DIAG_STRING_TYPE = "CANopenDiagString";
		public static readonly String CAN_DIAG_CONFIRMATION_TYPE = "CANopenDiagConfirmation";
		/// <summary>
		/// These three availability names each end in "Available". They mark optional PDO
		/// parameters.
		/// </summary>
		public static readonly String CAN_PARAMETER_PDO_PARAMETERAVAILABLE = "PDOParameterAvailable";
		public static readonly String CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE = "PDOInhibitTimeAvailable";
		public static readonly String CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE = "PDOEventTimerAvailable";
		/// <summary>
		/// This is "Index" again, the same string as the SDO and PDO index names.
		/// </summary>
		public static readonly String CAN_PARAMETER_PDO_MAPPING_INDEX = "Index";
		public static readonly String CAN_PARAMETER_PDO_MAPPING_SUBINDEX = "SubIndex";
		public static readonly String CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH = "ObjectLength";

		public static readonly String PREFIX_COMMON = "Common";
		public static readonly String INTERFACE_CANOPEN = "CANopen";
		/// <summary>
		/// This evaluates to "Common" + "." + "CANopen", which gives "Common.CANopen". It depends
		/// on PREFIX_COMMON and INTERFACE_CANOPEN being set first. If this field were moved above
		/// them, both would still be null, and the concatenation would treat null as empty and give
		/// just ".".
		/// </summary>
		public static readonly String INTERFACE_COMMON_CANOPEN = PREFIX_COMMON + "." + INTERFACE_CANOPEN;
		public static readonly String INTERFACE_EDS = "EDS";
		public static readonly String FILEID_NATIVEDESCRIPTION = "NativeDescription";
		/// <summary>
		/// This is built the same way and gives "Common.File.EDS.NativeDescription". It depends on
		/// PREFIX_COMMON, INTERFACE_EDS and FILEID_NATIVEDESCRIPTION being declared above it.
		/// </summary>
		public static readonly String FILEKEY_COMMON_EDS = PREFIX_COMMON + ".File." + INTERFACE_EDS + "." + FILEID_NATIVEDESCRIPTION;
		/// <summary>
		/// These two file IDs are plain names. Unlike the native description, they are not combined
		/// into a full file key here.
		/// </summary>
		public static readonly String FILEID_DEVICEICON = "DeviceIcon";
		public static readonly String FILEID_DEVICEIMAGE = "DeviceImage";

		/// <summary>
		/// These three values identify a required library by name, version and vendor. They are
		/// plain strings, and nothing in this class parses or compares the version.
		/// </summary>
		public static readonly String REQUIREDLIB_CANCONFIG = "CanConfig";
		public static readonly String REQUIREDLIB_CANCONFIG_VERSION = "3.0.0.1";
		public static readonly String REQUIREDLIB_CANCONFIG_VENDOR = "PELTELOR - Smart Software Solutions GmbH";

		public static readonly String REMOTEDEVICE_FB_NAME = "CANRemoteDevice";
		/// <summary>
		/// The "$(DeviceName)" text is stored literally. Nothing in this class replaces it with an
		/// actual device name.
		/// </summary>
		public static readonly String REMOTEDEVICE_FB_BASENAME = "$(DeviceName)";
		public static readonly String REMOTEDEVICE_FB_INITIALIZE_METHOD = "Initialize";

		/// <summary>
		/// All three flags are true. Code that passes them keeps the same value everywhere unless
		/// these initializers change.
		/// </summary>
		public static readonly bool Download = true;
		public static readonly bool Functional = true;
		public static readonly bool Explicit = true;

		/// <summary>
		/// There are seven item names, numbered 1 through 7. Code that builds byte-wise structure
		/// members by index must stay within that range.
		/// </summary>
		public static readonly String CAN_STRUCT_BYTE1 = "Item1";
		public static readonly String CAN_STRUCT_BYTE2 = "Item2";
		public static readonly String CAN_STRUCT_BYTE3 = "Item3";
		public static readonly String CAN_STRUCT_BYTE4 = "Item4";
		public static readonly String CAN_STRUCT_BYTE5 = "Item5";
		public static readonly String CAN_STRUCT_BYTE6 = "Item6";
		public static readonly String CAN_STRUCT_BYTE7 = "Item7";



	}
}
