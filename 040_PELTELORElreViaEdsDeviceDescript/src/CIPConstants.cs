/*
 * Holds constants shared by the DeviceNet and EtherNet/IP parts of the converter: language codes,
 * device type numbers, numeric parameter ids, file key parts, and names of structure members and
 * parameter sections. Parameter ids are grouped by offset blocks, 256 + n, 512 + n, and blocks
 * whose top byte is 0x10 or 0x20, with the offset telling the groups apart. The class is abstract
 * and has only const members, so it is never instantiated and the values are compiled into the
 * code that reads them.
 */
using System;
using System.IO;
//---------------------------------------------------------------------------//

#region CodDeSys Namespaces
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
#endregion
//---------------------------------------------------------------------------//

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    public abstract class CIPConstants
    {
        /////////////////////////////////////////////////
        // Languages
        /////////////////////////////////////////////////
        public const string LANG_DE = "de-de";
        public const string LANG_EN = "en-en";

        /////////////////////////////////////////////////
        // Devicetypes
        /////////////////////////////////////////////////
        public const int DEVICENETCANBUS_TYPE = 47;
        /// <summary>
        /// The DeviceNet device types are the consecutive numbers 47 to 49, and the EtherNet/IP
        /// types below are 100 to 102.
        /// </summary>
        public const int DEVICENETSCANNER_TYPE = 48;
        public const int DEVICENETTARGET_TYPE = 49;

        /// <summary>
        /// These give DeviceNet parameter ids 256, 261, 262 and 263, while DEVICENET_CONFIGDATA
        /// sits apart at 0x2000 (8192).
        /// </summary>
        public const int DEVICENET_NODEADDRESS = (256 + 0);
        public const int DEVICENET_UCMM_SUPPORT = (256 + 5);
        public const int DEVICENET_UCMM_GROUP = (256 + 6);
        public const int DEVICENET_FRAG_TIMEOUT = (256 + 7);
        public const int DEVICENET_CONFIGDATA = 0x2000;

        public const int ETHERNETIPSCANNER_TYPE = 100;
        public const int ETHERNETIPTARGET_TYPE = 101;
        public const int ETHERNETIPMODUL_TYPE = 102;


        /////////////////////////////////////////////////
        // for the device keys
        /////////////////////////////////////////////////
        public const string PREFIX_COMMON = "Common";
        public const string INTERFACE_EDS = "EDS";
        public const string FILEID_NATIVEDESCRIPTION = "NativeDescription";
        /// <summary>
        /// This key is PREFIX_COMMON, "File", INTERFACE_EDS and FILEID_NATIVEDESCRIPTION joined by
        /// dots, but written as a literal, so changing any of those constants does not change it.
        /// </summary>
        public const string FILEKEY_COMMON_EDS = "Common.File.EDS.NativeDescription";

        #region Parametertypes
        /// <summary>
        /// These are ids 256, 257, 258 and 272. ETHERNETIPSCANNER_IPADDRESS, ETHERNETIP_IPADDRESS
        /// and DEVICENET_NODEADDRESS all equal 256, so the value alone doesn't tell them apart.
        /// </summary>
        public const int ETHERNETIPSCANNER_IPADDRESS = (256 + 0);
        public const int ETHERNETIPSCANNER_SUBNETMASK = (256 + 1);
        public const int ETHERNETIPSCANNER_GATEWAYADDRESS = (256 + 2);
        public const int ETHERNETIPSCANNER_CONFIGURATION = (256 + 16);
        #endregion Parametertypes

        #region EtherNet/IP
        public const int ETHERNETIP_DUMMY = 1;
        public const int ETHERNETIP_DIAGSTRING = 80;
        public const int ETHERNETIP_DIAGACK = 81;
        public const int ETHERNETIP_IPADDRESS = (256 + 0);
        public const int ETHERNETIP_MACADDRESS = (256 + 1);
        /// <summary>
        /// The 512 block runs from 512 to 518, then BOOTP and StoreIP follow at 544 and 545.
        /// </summary>
        public const int ETHERNETIP_VENDCODE = (512 + 0);
        public const int ETHERNETIP_PRODTYPE = (512 + 1);
        public const int ETHERNETIP_PRODCODE = (512 + 2);
        public const int ETHERNETIP_MAJREV = (512 + 3);
        public const int ETHERNETIP_MINREV = (512 + 4);
        public const int ETHERNETIP_KEYING = (512 + 5);
        public const int ETHERNETIP_VENDORNAME = (512 + 6);
        public const int ETHERNETIP_BOOTP = (512 + 32);
        public const int ETHERNETIP_STOREIP = (512 + 33);

        /// <summary>
        /// 256*256*256*0x10 is 0x10000000. The ids below add offsets: first connection 0x10000001,
        /// its config data 0x10001001, its path 0x10002001, first input channel 0x10010000, and
        /// first output channel 0x10020000.
        /// </summary>
        public const int ETHERNETIP_NUMBEROFCONNECTIONS = (256 * 256 * 256 * 0x10);
        public const int ETHERNETIP_FIRSTCONNECTION = (256 * 256 * 256 * 0x10 + 0x1);
        public const int ETHERNETIP_FIRSTCONNECTIONCONFIGDATA = (256 * 256 * 256 * 0x10 + 0x1001);
        public const int ETHERNETIP_FIRSTCONNECTIONPATH = (256 * 256 * 256 * 0x10 + 0x2001);
        public const int ETHERNETIP_FIRSTINPUTCHANNEL = (256 * 256 * 256 * 0x10 + 0x10000);
        public const int ETHERNETIP_FIRSTOUTPUTCHANNEL = (256 * 256 * 256 * 0x10 + 0x20000);
        /// <summary>
        /// The parameter block starts at 0x20000000 with the same offsets 0x01, 0x1001 and 0x2001.
        /// The top byte must stay below 0x80 for these int constants, since 0x80 would overflow and
        /// fail to compile.
        /// </summary>
        public const int ETHERNETIP_NUMBEROFPARAMETERS = (256 * 256 * 256 * 0x20);
        public const int ETHERNETIP_FIRSTPARAMETER = (256 * 256 * 256 * 0x20 + 0x01);
        public const int ETHERNETIP_FIRSTPARAMETERPATH = (256 * 256 * 256 * 0x20 + 0x1001);
        public const int ETHERNETIP_FIRSTPARAMETERVALUE = (256 * 256 * 256 * 0x20 + 0x2001);
        #endregion EtherNet/IP 

        #region DeviceNet
        /// <summary>
        /// Reference to device - parameter RangeType
        /// </summary>
        public const string DEVICENET_RANGETYPE_ADDRESS = "RangeAddress";
        #endregion

        #region Generell
        /// <summary>
        /// CIP ID for keying to be used for identifying an device for the boot process
        /// Identifier for the PrgRef-Object
        /// The value of the keying is a bitmask and corresponding to the following constants
        /// </summary>
        public const string KEYINGBITFIELD = "Keying";

        public const string KEYING_DEVICETYPE = "CheckDeviceType";
        public const string KEYING_VENDORCODE = "CheckVendorCode";
        public const string KEYING_PRODUCTCODE = "CheckProductCode";
        public const string KEYING_MAJORREV = "CheckMajorRevision";
        public const string KEYING_MINORREV = "CheckMinorRevision";
        #endregion Generell

        #region References to structure - CIPParameter
        /// <summary>
        /// Member names are plain strings scoped by the structure name above them. "Size" and
        /// "PathSize" occur in more than one structure and "RPI" in both connection structures, so
        /// the structure name is needed to tell them apart.
        /// </summary>
        public const string STRUCTCIPPARAMETER = "StructCIPParameter";
        public const string CIP_PARAMETER_SIZE = "Size";
        public const string CIP_PARAMETER_PATHSIZE = "PathSize";
        public const string CIP_PARAMETER_ABORTIFERROR = "AbortIfError";
        public const string CIP_PARAMETER_JUMPTOLINE = "JumpToLine";
        public const string CIP_PARAMETER_LINE = "Line";
        #endregion

        #region References to structure - EthernetIPConnection
        public const string STRUCTETHERNETIPCONNECTION = "StructEthernetIPConnection";
        public const string ETHERNETIP_CONNECTION_CONNECTIONNUMBER = "ConnectionNumber";
        public const string ETHERNETIP_CONNECTION_RPI = "RPI";
        public const string ETHERNETIP_CONNECTION_TIMEOUTMULTIPLIER = "TimeoutMultiplier";
        public const string ETHERNETIP_CONNECTION_OTCONNECTIONPARAMS = "OTConnectionParams";
        public const string ETHERNETIP_CONNECTION_TOCONNECTIONPARAMS = "TOConnectionParams";
        public const string ETHERNETIP_CONNECTION_TRANSPORTTYPE = "TransportType";
        public const string ETHERNETIP_CONNECTION_TRANSMISSIONINHIBITSCANNER = "TransmissionInhibitTimeScanner";
        public const string ETHERNETIP_CONNECTION_TRANSMISSIONINHIBITTARGET = "TransmissionInhibitTimeTarget";
        public const string ETHERNETIP_CONNECTION_FLAGS = "ConnectionFlags";
        public const string ETHERNETIP_CONNECTION_CONNECTIONPATHSIZE = "ConnectionPathSize";
        public const string ETHERNETIP_CONNECTION_CONFIG1SIZE = "Config1Size";
        public const string ETHERNETIP_CONNECTION_CONFIG2SIZE = "Config2Size";
        #endregion

        #region References to structure - DeviceNetConnection
        public const string STRUCTDEVICENETCONNECTION = "StructDeviceNetConnection";
        public const string DEVICENET_CONNECTION_RPI = "RPI";
        public const string DEVICENET_CONNECTION_PROD_INHIBITTIME = "ProductionInhibitTime";
        public const string DEVICENET_CONNECTION_ACK_TIMER = "AcknowledgeTimer";
        public const string DEVICENET_CONNECTION_CONNECTIONTYPE = "ConnectionType";
        public const string DEVICENET_CONNECTION_WATCHDOG_TIMEOUTACTION = "WatchdogTimeoutAction";
        public const string DEVICENET_CONNECTION_USE_OUTPUTBIT = "UseOutputBit";
        #endregion

        #region References to structure - DeviceNetConnectionEntry
        public const string STRUCTDEVICENETCONNECTIONENTRY = "StructDeviceNetConnectionEntry";
        public const string DEVICENET_CONNECTIONENTRY_ENABLE = "Enable";
        public const string DEVICENET_CONNECTIONENTRY_PATHSIZE = "PathSize";
        public const string DEVICENET_CONNECTIONENTRY_SIZE = "Size";
        #endregion

        #region References to structure - DeviceNetConfigInfo
        /// <summary>
        /// The value reads "StructDeviceNetConfigAssemblyInfo", unlike the constant's name, and
        /// lookups use the value.
        /// </summary>
        public const string STRUCTDEVICENETCONFIGINFO = "StructDeviceNetConfigAssemblyInfo";
        public const string DEVICENET_CONFIGINFO_PATHSIZE = "ConfigPathSize";
        public const string DEVICENET_CONFIGINFO_SIZE = "ConfigSize";
        #endregion

        #region Parameter- & Connection Sections
        /// <summary>
        /// Section identifiers paired with their display texts, which are English literals rather
        /// than strings loaded through Strings.
        /// </summary>
        public const string ETHERNETIP_PARAMETER_SECTION = "ParameterSection";
        public const string ETHERNETIP_PARAMETER_SECTION_DESCRIPTION = "Device parameters";
        public const string ETHERNETIP_CONNECTION_SECTION = "Connections";
        public const string ETHERNETIP_CONNECTION_SECTION_DESCRIPTION = "Device connections";
        #endregion Parameter- & Connection Sections

        #region Images
        public const string CIP_PARAMETER_PATH = "ParameterPath";
        public const string ETHERNETIP_CONNECTION_PATH = "ConnectionPath";
        #endregion Images
    }
}
