/*
 * Collects the numeric parameter ids, device type codes and string names shared by the CIP device
 * editor, all as compile-time constants in one abstract class. The integer constants serve as
 * parameter ids in a device connector's host parameter set. The string constants name sections,
 * struct types and struct members there. CIPDeviceBase builds the ids for each user parameter by
 * adding a zero-based index to the ETHERNETIP_FIRSTPARAMETER, ETHERNETIP_FIRSTPARAMETERPATH and
 * ETHERNETIP_FIRSTPARAMETERVALUE bases, and stores the count under ETHERNETIP_NUMBEROFPARAMETERS.
 */
namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	#region PlugIn tool constants and methods
	
  /// <summary>
  /// Being abstract, the class can't be instantiated, so every member is reached as
  /// CIPConstants.NAME. C# inlines const values into the assemblies that use them, so changing a
  /// value here needs a rebuild of every assembly that reads it.
  /// </summary>
  public abstract class CIPConstants
  {
  // ids of all known languages
   public const string LANG_DE = "de-de"; // German
   public const string LANG_EN = "en-en"; // English
	
   // Device Type
   public const int CANBUS_TYPE = 15;
   
   // CAN Device Type
   public const int DEVICENETSCANNER_TYPE = 48;
   public const int DEVICENETTARGET_TYPE = 49;
   
   // DeviceNet parameter
   public const int DEVICENET_NODEID = 256;
   /// <summary>
   /// DEVICENET_NODEID above is written in decimal: 256 is 0x100. The DeviceNet parameter ids
   /// therefore run 0x100 and then 0x105 to 0x107.
   /// </summary>
   public const int DEVICENET_UCMM_SUPPORT = 0x105;
   public const int DEVICENET_UCMM_GROUP = 0x106;
   public const int DEVICENET_FRAG_TIMEOUT = 0x107;
	
   // Ethernet Device Type
   public const int ETHERNETIPSCANNER_TYPE = 100;
   public const int ETHERNETIPTARGET_TYPE = 101;
   public const int ETHERNETIPMODUL_TYPE = 102;
   public const int DEVICENET_CONFIGDATAINFO = 0x2000;
   public const int DEVICENET_CONFIGDATAPATH = 0x2001;
   public const int DEVICENET_CONFIGDATA = 0x2002;
	
   // File interface
   public const string PREFIX_COMMON = "Common";
   public const string INTERFACE_EDS = "EDS";
   public const string FILEID_NATIVEDESCRIPTION = "NativeDescription";
	
   /// <summary>
   /// Concatenated at compile time to "Common.File.EDS.NativeDescription". Because every part is
   /// const, the result is also a const and can appear in switch cases or attribute arguments.
   /// </summary>
   public const string FILEKEY_COMMON_EDS = PREFIX_COMMON + ".File." + INTERFACE_EDS
                                            + "." + FILEID_NATIVEDESCRIPTION;
	
   // CIPTarget
   public const int CIPTARGET_INITIALIZED = 16; // refers to iChannel in IOConfiguration.AddChannel unused in ElreVia start
   public const string CIPTARGET_INITIALIZED_NAME = "INITIALIZED"; // name used to create channels describing device general params

   // EthernetIP parameter 
   public const int ETHERNETIPSCANNER_SUPPORTED_FUNCTIONS = 0x0000;
   public const int ETHERNETIPSCANNER_IPADDRESS = 0x0100;
   public const int ETHERNETIPSCANNER_SUBNETMASK = 0x0101;
   public const int ETHERNETIPSCANNER_GATEWAYADDRESS = 0x0102;
   public const int ETHERNETIPSCANNER_CONFIGURATION_DEPRECATED = 0x0110;
   public const int ETHERNETIPSCANNER_TCPFLAGS = 0x0111;
   public const int ETHERNETIPSCANNER_REMOTEADAPTERINSTANCE = 0x07D7;
   public const int ETHERNETIPSCANNER_OPTIONS = 0x07D8;
   public const int ETHERNETIPSCANNER_TOTALCNTINPUTS = 0x07D9;
   public const int ETHERNETIPSCANNER_TOTALCNTOUTPUTS = 0x07DA;

   public const int ETHERNETIP_DUMMY = 0x0001;
   public const int ETHERNETIP_IPADDRESS = 0x0100;
   public const int ETHERNETIP_MACADDRESS = 0x0101;
   public const int ETHERNETIP_VENDCODE = 0x0200;
   public const int ETHERNETIP_PRODTYPE = 0x0201;
   public const int ETHERNETIP_PRODCODE = 0x0202;
   public const int ETHERNETIP_MAJREV = 0x0203;
   public const int ETHERNETIP_MINREV = 0x0204;
   public const int ETHERNETIP_KEYING = 0x0205;
   public const int ETHERNETIP_VENDORNAME = 0x0206;
   public const int ETHERNETIP_BOOTP = 0x0220;
   public const int ETHERNETIP_STOREIP = 0x0221;

	// Connection parameters 
	public const int CIP_NUMBEROFCONNECTIONS = 0x10000000;
	/// <summary>
	/// These bases start one above CIP_NUMBEROFCONNECTIONS and lie 0x1000 apart, so an offset below
	/// 0x1000 added to one base stays clear of the next base.
	/// </summary>
	public const int ETHERNETIP_FIRSTCONNECTION = 0x10000001;
	public const int ETHERNETIP_FIRSTCONNECTIONCONFIGDATA = 0x10001001;
	public const int ETHERNETIP_FIRSTCONNECTIONPATH = 0x10002001;	

	public const int DEVICENET_FIRSTCONNECTION = 0x10010000;
	public const int DEVICENET_CONNECTIONINCREMENT = 0x01000000;	
	// make space between config connections and I/O connections
	public const int DEVICENET_FIRSTINPUTCONNECTIONENTRY = 0x10020000;
	/// <summary>
	/// The DeviceNet connection-entry and connection-path bases lie 0x10000 apart, which leaves
	/// 65536 ids in each block.
	/// </summary>
	public const int DEVICENET_FIRSTINPUTCONNECTIONPATH = 0x10030000;
	public const int DEVICENET_FIRSTOUTPUTCONNECTIONENTRY = 0x10040000;
	public const int DEVICENET_FIRSTOUTPUTCONNECTIONPATH = 0x10050000;

	public const int DEVICENET_FIRSTINPUTCHANNEL = 0x10060000;
	public const int DEVICENET_INPUTCHANNELINCREMENT = 0x00000001;
	public const int DEVICENET_FIRSTOUTPUTCHANNEL = 0x10070000;
	public const int DEVICENET_OUTPUTCHANNELINCREMENT = 0x00000001;

	public const int ETHERNETIP_FIRSTINPUTCHANNEL = 0x10010000;
	public const int ETHERNETIP_FIRSTOUTPUTCHANNEL = 0x10020000;
	public const int ETHERNETIP_FIRSTINPUTPARAM = 0x10030000;
	public const int ETHERNETIP_FIRSTOUTPUTPARAM = 0x10040000;

	/// <summary>
	/// Holds, as a decimal string, how many user parameters exist. ReadAllUserParameterFromConfig
	/// loops that many times, and SaveAllUserParameterToConfig replaces the value with the new list
	/// count.
	/// </summary>
	public const int ETHERNETIP_NUMBEROFPARAMETERS = 0x20000000;
	/// <summary>
	/// Base for the StructCIPParameter settings of user parameter i. Together with the path and
	/// value bases, each user parameter takes three ids; for example, i = 2 gives 0x20000003,
	/// 0x20001003 and 0x20002003.
	/// </summary>
	public const int ETHERNETIP_FIRSTPARAMETER = 0x20000001;
	/// <summary>
	/// The three parameter bases lie 0x1000 apart, so only indexes 0 to 4095 keep a parameter's ids
	/// inside their own block. Index 4096 added to ETHERNETIP_FIRSTPARAMETER already equals
	/// ETHERNETIP_FIRSTPARAMETERPATH.
	/// </summary>
	public const int ETHERNETIP_FIRSTPARAMETERPATH = 0x20001001;
	public const int ETHERNETIP_FIRSTPARAMETERVALUE = 0x20002001;

   // keying
   public const string KEYINGBITFIELD = "Keying";
   public const string KEYING_DEVICETYPE = "CheckDeviceType";
   public const string KEYING_VENDORCODE = "CheckVendorCode";
   public const string KEYING_PRODUCTCODE = "CheckProductCode";
   public const string KEYING_MAJORREV = "CheckMajorRevision";
   public const string KEYING_MINORREV = "CheckMinorRevision";

   // Structs and Enums
   public const string STRUCTCIPPARAMETER = "StructCIPParameter";
   /// <summary>
   /// These names are the members of the settings struct, which is typed
   /// "localTypes:StructCIPParameter". The reader takes Size, JumpToLine, AbortIfError and Line;
   /// the writer also sets PathSize. Both look members up by name and skip any name missing from
   /// the struct, so a mismatch is silently ignored.
   /// </summary>
   public const string CIP_PARAMETER_SIZE = "Size";
   public const string CIP_PARAMETER_PATHSIZE = "PathSize";
   public const string CIP_PARAMETER_ABORTIFERROR = "AbortIfError";
   public const string CIP_PARAMETER_JUMPTOLINE = "JumpToLine";
   public const string CIP_PARAMETER_LINE = "Line";
   
   // Type and Name of Enums / Structs as they have to be created in ElreVia
   public const string STRUCTETHERNETIPCONNECTION = "StructEthernetIPConnection";
   public const string ETHERNETIP_CONNECTION_CONNECTIONNUMBER = "ConnectionNumber";
   public const string ETHERNETIP_CONNECTION_RPI = "RPI";
   public const string ETHERNETIP_CONNECTION_TIMEOUTMULTIPLIER = "TimeoutMultiplier";
   public const string ETHERNETIP_CONNECTION_OTCONNECTIONPARAMS = "OTConnectionParams";
   public const string ETHERNETIP_CONNECTION_TOCONNECTIONPARAMS = "TOConnectionParams";
   public const string ETHERNETIP_CONNECTION_TRANSPORTTYPE = "TransportType";
   public const string ETHERNETIP_CONNECTION_TRANSMISSIONINHIBITSCANNER = "TransmissionInhibitTimeScanner";
   public const string ETHERNETIP_CONNECTION_TRANSMISSIONINHIBITTARGET = "TransmissionInhibitTimeTarget";
   public const string ETHERNETIP_CONNECTION_CONNECTIONFLAGS = "ConnectionFlags";
   public const string ETHERNETIP_CONNECTION_CONNECTIONPATHSIZE = "ConnectionPathSize";
   public const string ETHERNETIP_CONNECTION_CONFIG1SIZE = "Config1Size";
   public const string ETHERNETIP_CONNECTION_CONFIG2SIZE = "Config2Size";

   public const string STRUCTDEVICENETCONNECTION = "StructDeviceNetConnection";
   public const string DEVICENET_CONNECTION_RPI = "RPI";
   public const string DEVICENET_CONNECTION_PROD_INHIBITTIME = "ProductionInhibitTime";
   public const string DEVICENET_CONNECTION_ACK_TIMER = "AcknowledgeTimer";
   public const string DEVICENET_CONNECTION_CONNECTIONTYPE = "ConnectionType";
   public const string DEVICENET_CONNECTION_WATCHDOG_TIMEOUTACTION = "WatchdogTimeoutAction";
   public const string DEVICENET_CONNECTION_USE_OUTPUTBIT = "UseOutputBit";

   public const string STRUCTDEVICENETCONNECTIONENTRY = "StructDeviceNetConnectionEntry";
   public const string DEVICENET_CONNECTIONENTRY_ENABLE = "Enable";
   public const string DEVICENET_CONNECTIONENTRY_PATHSIZE = "PathSize";
   public const string DEVICENET_CONNECTIONENTRY_SIZE = "Size";

   public const string STRUCTDEVICENETCONFIGINFO = "StructDeviceNetConfigAssemblyInfo";
   public const string DEVICENET_CONFIGINFO_PATHSIZE = "ConfigPathSize";
   public const string DEVICENET_CONFIGINFO_SIZE = "ConfigSize";

   public const string ETHERNETIP_PARAMETER_SECTION = "ParameterSection";
   /// <summary>
   /// SaveAllUserParameterToConfig passes this text to GetOrCreateSection as the section name, with
   /// an empty description. The top-level user parameter section is therefore found and created
   /// under the name "Device parameters".
   /// </summary>
   public const string ETHERNETIP_PARAMETER_SECTION_DESCRIPTION = "Device parameters";
   public const string CIP_CONNECTION_SECTION = "Connections";
   public const string CIP_CONNECTION_SECTION_DESCRIPTION = "Device connections";
   public const string DEVICENET_CONFIG_SECTION = "Configuration";
   public const string DEVICENET_INPUT_SECTION = "Input";
   public const string DEVICENET_OUTPUT_SECTION = "Output";
   public const string ETHERNETIP_PARAMETER_PATH = "ParameterPath";
   public const string ETHERNETIP_CONNECTION_PATH = "ConnectionPath";

	// Default device name
   public const string DEFAULT_DEVICENAME = "$(DeviceName)";
  }
	#endregion
}
