/*
 * Converts an EDS device description, read from a stream as an INI file, into a device description
 * for the DeviceNet and EtherNet/IP device types (0x31 and 0x65). Import finds the EDS type and
 * reads identity keys from the Device section into a CIPDevice. Unless the file is modular or of
 * an unknown type, it passes the device to CreateCIPTargetDevice, which fills a new builder with
 * data types, identification, device info, a connector with its parameters and a reference to the
 * EDS file. The builder field is the shared state: it is non-null only after a successful import,
 * and DeviceDescriptionCount and GetDeviceDescription read it to serialise the result. Every
 * failure sets it to null, and error messages collect in a list the host reads through Messages.
 * CheckUpdateImportFile and GetImportPluginVersion compare against, or return, the per-type import
 * versions held in two fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IniFiles;
using System.Drawing;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    /// <summary>
    /// One instance holds the state of its latest import: the builder, the product name that
    /// GetDeviceDescription returns and the detected EDS type. Imports on the same instance
    /// therefore must not overlap.
    /// </summary>
    public class CIPImporter : IDeviceDescriptionConverter3, IDeviceDescriptionConverter2, IDeviceDescriptionConverter, IDeviceDescriptionConverterMessages
    {
        /// <summary>
        /// Holds the description being built. Null means there is no usable result, so
        /// DeviceDescriptionCount reports 0 and GetDeviceDescription writes nothing.
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilder2 _builder;
        /// <summary>
        /// Product name from the EDS Device section, after quotes and slashes are stripped;
        /// GetDeviceDescription returns it as the description name.
        /// </summary>
        private string _stSlaveDescriptionName;
        /// <summary>
        /// EDS type from the latest Import; set to UNKNOWN when the file is neither EtherNet/IP nor
        /// DeviceNet.
        /// </summary>
        private EDSType CurrentEDSType;

        /// <summary>
        /// Section names of the EDS INI layout, kept public for shared use; within this class only
        /// DEVICE_SECTION is read directly.
        /// </summary>
        public static readonly string FILE_SECTION = "File";
        public static readonly string DEVICE_SECTION = "Device";
        public static readonly string DEVICECLASSIFICATION_SECTION = "Device Classification";
        public static readonly string PARAMCLASS_SECTION = "ParamClass";
        public static readonly string PARAMS_SECTION = "Params";
        public static readonly string GROUPS_SECTION = "Groups";
        public static readonly string ASSEMBLY_SECTION = "Assembly";
        public static readonly string CONNECTIONMANAGER_SECTION = "Connection Manager";
        public static readonly string PORT_SECTION = "Port";
        public static readonly string CAPACITY_SECTION = "Capacity";
        public static readonly string MODULAR_SECTION = "Modular";
        public static readonly string IOINFO_SECTION = "IO_Info";

        // eigene namespace fuer Typen

        private static readonly string PREFIX_STD = "std";
        /// <summary>
        /// Qualified type names built from the std prefix, e.g. PREFIX_STD + ":WORD" gives
        /// "std:WORD". They are the type strings passed to CreateValueType, AddComponent and
        /// AddParameter.
        /// </summary>
        public static readonly string PREFIX_STD_BIT = PREFIX_STD + ":BIT";
        public static readonly string PREFIX_STD_BOOL = PREFIX_STD + ":BOOL";
        public static readonly string PREFIX_STD_INT = PREFIX_STD + ":INT";
        public static readonly string PREFIX_STD_SINT = PREFIX_STD + ":SINT";
        public static readonly string PREFIX_STD_DINT = PREFIX_STD + ":DINT";
        public static readonly string PREFIX_STD_UDINT = PREFIX_STD + ":UDINT";
        public static readonly string PREFIX_STD_UINT = PREFIX_STD + ":UINT";
        public static readonly string PREFIX_STD_USINT = PREFIX_STD + ":USINT";
        public static readonly string PREFIX_STD_BYTE = PREFIX_STD +":BYTE";
        public static readonly string PREFIX_STD_WORD = PREFIX_STD +":WORD";
        public static readonly string PREFIX_STD_DWORD = PREFIX_STD +":DWORD";
        public static readonly string PREFIX_STD_LWORD = PREFIX_STD +":LWORD";
        public static readonly string PREFIX_STD_STRING = PREFIX_STD +":STRING";
        public static readonly string PREFIX_STD_STRING10 = PREFIX_STD + ":STRING(10)";
        /// <summary>
        /// Type of the diagnostic string parameter that is added to the connector.
        /// </summary>
        public static readonly string PREFIX_STD_STRING255 = PREFIX_STD +":STRING(255)";
        public static readonly string PREFIX_STD_REAL = PREFIX_STD + ":REAL";
        public static readonly string PREFIX_STD_LREAL = PREFIX_STD + ":LREAL";

        /// <summary>
        /// Combined further down into the module interface name "Common.EthernetIP.Module".
        /// </summary>
        public static readonly string INTERFACE_ETHERNETIP = "EthernetIP";
        
        // diverse Common
        public static readonly string PREFIX_COMMON = "Common";

        /// <summary>
        /// PREFIX_LOCAL is the namespace for strings and files, and the namespace argument of every
        /// AddFileRef call here. Types get their own namespace from PREFIX_LOCAL_TYPES.
        /// </summary>
        public static readonly string PREFIX_LOCAL = "local";
        public static readonly string PREFIX_LOCAL_TYPES = "localTypes";

        public static readonly string INTERFACE_EDS = "EDS";
        public static readonly string FILEID_NATIVEDESCRIPTION = "NativeDescription";
        /// <summary>
        /// Evaluates to "Common.File.EDS.NativeDescription", the key under which the device info
        /// stores the reference to the imported EDS file.
        /// </summary>
        public static readonly string FILEKEY_COMMON_EDS = PREFIX_COMMON + ".File." + INTERFACE_EDS + "." + FILEID_NATIVEDESCRIPTION;

        /// <summary>
        /// The scanner name, "Common.EthernetIPScanner", is the interface of the EtherNet/IP
        /// connector created for a target; the DeviceNet connector uses INTERFACE_COMMON_DEVICENET
        /// instead.
        /// </summary>
        public static readonly string INTERFACE_COMMON_ETHERNETIP_SCANNER = PREFIX_COMMON + ".EthernetIPScanner";
        public static readonly string INTERFACE_COMMON_ETHERNETIP_TARGET = PREFIX_COMMON + ".EthernetIPTarget";
        public static readonly string INTERFACE_COMMON_ETHERNETIP_MODULE = PREFIX_COMMON + "." + INTERFACE_ETHERNETIP + ".Module";

        public static readonly string INTERFACE_COMMON_DEVICENET = PREFIX_COMMON + ".DeviceNet";
        public static readonly string INTERFACE_COMMON_DEVICENET_TARGET = PREFIX_COMMON + ".DeviceNetTarget";


        /// <summary>
        /// File identifiers for the icon and photo file references. Each one is added at most once
        /// per import, because the sibling-file search only fills an empty slot.
        /// </summary>
        public static readonly string FILEID_DEVICEICON = "DeviceIcon";
        public static readonly string FILEID_DEVICEIMAGE = "DeviceImage";

        // zur Identifikation der Interfaces - Sections
        public static readonly string ETHERNETIP_NAME_SIZE = "Size in Bytes";
        /// <summary>
        /// Together with ETHERNETIP_NAME_SIZE above, these are the display texts of the
        /// StructCIPParameter components. Each one is paired with a CIP_PREFX_* key below when its
        /// string reference is added.
        /// </summary>
        public static readonly string ETHERNETIP_NAME_PATHSIZE = "Linkpath Size";
        public static readonly string ETHERNETIP_NAME_CLASS = "EthernetIP Class";
        public static readonly string ETHERNETIP_NAME_INSTANCE = "EthernetIP Instance";
        public static readonly string ETHERNETIP_NAME_ATTRIBUTE = "EthernetIP Attribute";
        public static readonly string ETHERNETIP_NAME_ABORTIFERROR = "Abort if error";
        public static readonly string ETHERNETIP_NAME_JUMPTOLINE = "Jump to line if error";
        public static readonly string ETHERNETIP_NAME_LINE = "Line";

        public static readonly string ETHERNETIP_PARAMETER_PATH = "Parameter Path";

        public static readonly string PREFIX_STRUCTCIPPARAMETER = "CIPParameter";

        /// <summary>
        /// String-reference keys built from the struct prefix, e.g. "CIPParameter_Size", each
        /// paired with the matching display text above.
        /// </summary>
        public static readonly string CIP_PREFX_PARAMETER_SIZE = PREFIX_STRUCTCIPPARAMETER+"_Size";
        public static readonly string CIP_PREFX_PARAMETER_PATHSIZE = PREFIX_STRUCTCIPPARAMETER + "_PathSize";
        public static readonly string CIP_PREFX_PARAMETER_ABORTIFERROR = PREFIX_STRUCTCIPPARAMETER + "_AbortIfError";
        public static readonly string CIP_PREFX_PARAMETER_JUMPTOLINE = PREFIX_STRUCTCIPPARAMETER + "_JumpToLine";
        public static readonly string CIP_PREFX_PARAMETER_LINE = PREFIX_STRUCTCIPPARAMETER + "_Line";
        public static readonly string CIP_PREFX_PARAMETER_PATH = PREFIX_STRUCTCIPPARAMETER + "_ParameterPath";

        /// <summary>
        /// Display texts for the StructEthernetIPConnection components. The RPI text, which gives
        /// microseconds as the unit, is also used for the RPI of the DeviceNet connection struct.
        /// </summary>
        public static readonly string ETHERNETIP_NAME_CONNECTIONNUMBER = "Connection Number";
        public static readonly string ETHERNETIP_NAME_RPI = "Requested packet intervall (µs)";
        public static readonly string ETHERNETIP_NAME_TIMEOUTMULTIPLIER = "Connection Timeout Multiplier";
        public static readonly string ETHERNETIP_NAME_OTCONNECTIONPARAMS = "OT Connection Parameters";
        public static readonly string ETHERNETIP_NAME_TOCONNECTIONPARAMS = "TO Connection Parameters";
        public static readonly string ETHERNETIP_NAME_TRANSPORTTYPE = "Transport Type";
        public static readonly string ETHERNETIP_NAME_TRANSMISSIONINHIBITSCANNER = "Transmission inhibit time Scanner (ms)";
        public static readonly string ETHERNETIP_NAME_TRANSMISSIONINHIBITTARGET = "Transmission inhibit time Target (ms)";
        public static readonly string ETHERNETIP_NAME_CONNECTIONFLAGS = "Connection Flags";
        public static readonly string ETHERNETIP_NAME_CONNECTIONPATHSIZE = "Connection Path Size";
        public static readonly string ETHERNETIP_NAME_CONFIG1SIZE = "Config#1 Size";
        public static readonly string ETHERNETIP_NAME_CONFIG2SIZE = "Config#2 Size";

        /// <summary>
        /// Display texts for the three DeviceNet struct types built in CreateDeviceNetTypes.
        /// </summary>
        public static readonly string DEVICENET_NAME_INHIBITTIME = "Production Inhibit Time (ms)";
        public static readonly string DEVICENET_NAME_ACKTIMER = "Acknowledge Timer (ms)";
        public static readonly string DEVICENET_NAME_CONNECTIONTYPE = "Connection Type";
        public static readonly string DEVICENET_NAME_TIMEOUTACTION = "Watchdog Timeout Action";
        public static readonly string DEVICENET_NAME_USEOUTPUTBIT = "Use Output Bit";
        public static readonly string DEVICENET_NAME_ENABLE = "Enable";
        public static readonly string DEVICENET_NAME_PATHSIZE = "Connection Path Size (bytes)";
        public static readonly string DEVICENET_NAME_SIZE = "Size (Bytes)";
        public static readonly string DEVICENET_NAME_CONFIGSIZE = "Configuration Size";
        public static readonly string DEVICENET_NAME_CONFIGPATHSIZE = "Config Path Size";

        public static readonly string ETHERNETIP_CONNECTION_PATH = "Connection Path";

        public static readonly string PREFIX_STRUCTCONNECTIONS      = "StructConnections";

        /// <summary>
        /// Keys such as "StructConnections_RPI" for the EtherNet/IP connection struct components.
        /// </summary>
        public static readonly string ETHERNETIP_PREFX_PARAMETER_CONNECTIONNUMBER = PREFIX_STRUCTCONNECTIONS+"_ConnectionNumber";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_RPI = PREFIX_STRUCTCONNECTIONS + "_RPI";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_TIMEOUTMULTIPLIER = PREFIX_STRUCTCONNECTIONS + "_TimeoutMultiplier";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_OTCONNECTIONPARAMS = PREFIX_STRUCTCONNECTIONS + "_OTConnectionParams";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_TOCONNECTIONPARAMS = PREFIX_STRUCTCONNECTIONS + "_TOConnectionParams";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_TRANSPORTTYPE = PREFIX_STRUCTCONNECTIONS + "_TransportType";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_TRANSMISSIONINHIBITSCANNER = PREFIX_STRUCTCONNECTIONS + "_TransmissionInhibitTimeScanner";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_TRANSMISSIONINHIBITTARGET = PREFIX_STRUCTCONNECTIONS + "_TransmissionInhibitTimeTarget";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_CONNECTIONFLAGS = PREFIX_STRUCTCONNECTIONS + "_ConnectionFlags";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_CONNECTIONPATHSIZE = PREFIX_STRUCTCONNECTIONS + "_ConnectionPathSize";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_CONFIG1SIZE = PREFIX_STRUCTCONNECTIONS + "_Config1Size";
        public static readonly string ETHERNETIP_PREFX_PARAMETER_CONFIG2SIZE = PREFIX_STRUCTCONNECTIONS + "_Config2Size";

        /// <summary>
        /// Evaluates to the same key as ETHERNETIP_PREFX_PARAMETER_RPI. An import builds either the
        /// EtherNet/IP or the DeviceNet struct types, never both, so this key is added only once
        /// per builder.
        /// </summary>
        public static readonly string DEVICENET_PREFX_CONNECTION_RPI = PREFIX_STRUCTCONNECTIONS + "_RPI";
        public static readonly string DEVICENET_PREFX_CONNECTION_INHIBITTIME = PREFIX_STRUCTCONNECTIONS + "_ProductionInhibitTime";
        public static readonly string DEVICENET_PREFX_CONNECTION_ACKTIMER = PREFIX_STRUCTCONNECTIONS + "_AcknowledgeTimer";
        public static readonly string DEVICENET_PREFX_CONNECTION_CONNECTIONTYPE = PREFIX_STRUCTCONNECTIONS + "_ConnectionType";
        public static readonly string DEVICENET_PREFX_CONNECTION_TIMEOUTACTION = PREFIX_STRUCTCONNECTIONS + "_WatchdogTimeoutAction";
        public static readonly string DEVICENET_PREFX_CONNECTION_USE_OUTPUTBIT = PREFIX_STRUCTCONNECTIONS + "_UseOutputBit";

        /// <summary>
        /// Keys for the StructDeviceNetConnectionEntry components, e.g.
        /// "StructConnectionEntry_Enable".
        /// </summary>
        public static readonly string DEVICENET_PREFX_STRUCTCONNECTIONENTRY = "StructConnectionEntry";
        public static readonly string DEVICENET_PREFX_CONNECTIONENTRY_ENABLE = DEVICENET_PREFX_STRUCTCONNECTIONENTRY + "_Enable";
        public static readonly string DEVICENET_PREFX_CONNECTIONENTRY_PATHSIZE = DEVICENET_PREFX_STRUCTCONNECTIONENTRY + "_PathSize";
        public static readonly string DEVICENET_PREFX_CONNECTIONENTRY_SIZE = DEVICENET_PREFX_STRUCTCONNECTIONENTRY + "_Size";

        /// <summary>
        /// Equal to the name of the config assembly struct type itself, and the stem of its two
        /// component keys.
        /// </summary>
        public static readonly string DEVICENET_PREFX_STRUCTCONFIGINFO = "StructDeviceNetConfigAssemblyInfo";
        public static readonly string DEVICENET_PREFX_CONFIGINFO_CONFIGSIZE = DEVICENET_PREFX_STRUCTCONFIGINFO + "_ConfigSize";
        public static readonly string DEVICENET_PREFX_CONFIGINFO_PATHSIZE = DEVICENET_PREFX_STRUCTCONFIGINFO + "_ConfigPathSize";

        /// <summary>
        /// Names of the bitfield types over BYTE, WORD and DWORD that CreateCIPTargetDevice adds
        /// with 8, 16 and 32 BOOL bits.
        /// </summary>
        public static readonly string BITFIELDBYTE = "TBitFieldByte";
        public static readonly string BITFIELDWORD = "TBitFieldWord";
        public static readonly string BITFIELDDWORD = "TBitFieldDWord";
        
        /// <summary>
        /// Public values naming a required library, its version, its vendor and its function-block
        /// entry.
        /// </summary>
        public static readonly string REQUIREDLIB_ETHERNETIPLOWLEVEL = "EthernetIPLowLevel";
        public static readonly string REQUIREDLIB_ETHERNETIPLOWLEVEL_VERSION = "3.3.0.0";
        public static readonly string REQUIREDLIB_ETHERNETIPLOWLEVEL_VENDOR = "PELTELOR - Smart Software Solutions GmbH";
        public static readonly string REQUIREDLIB_ETHERNETIPLOWLEVEL_FBBASE = "$(DeviceName)";
        public static readonly string REQUIREDLIB_ETHERNETIPLOWLEVEL_FBNAME = "ENIP_Device";
        public static readonly string REQUIREDLIB_ETHERNETIPLOWLEVEL_INITIALIZEMETHOD = "Initialize";

        /// <summary>
        /// Import versions per device type. They are stamped into the builder through IBuilder5,
        /// returned by GetImportPluginVersion and compared against the installed version in
        /// CheckUpdateImportFile.
        /// </summary>
        private System.Version EthernetIPImportVersion = new System.Version(3,5,4,0);
        private System.Version DeviceNetImportVersion = new System.Version(3,4,3,0);
        /// <summary>
        /// Messages collect here across all Import calls on this instance; nothing in the class
        /// clears the list.
        /// </summary>
        private List<ConverterMessage> _lConverterMessage = new List<ConverterMessage>();

        #region IDeviceDescriptionConverter Members
        /// <summary>
        /// Returns true only when a description was built. On false the builder is null; a modular
        /// file or an exception also adds an error message, while an unknown EDS type returns false
        /// with no message. The stream must be seekable because it is read twice from the start.
        /// </summary>
        public bool Import(Stream stream, string stStreamName)
        {
            // First builder instance. On the success path CreateCIPTargetDevice replaces it with a
            // new one, and every failure path sets it to null.
            _builder = (IBuilder2)ComponentManager.Singleton.CreateInstance(new Guid("{7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}"));
            try
            {
                // GetEDSType reads from the stream, so the position is reset before the INI loader
                // reads it again from the start.
                CurrentEDSType = Helper.GetEDSType(stream);
                stream.Position = 0;
            
                // The loaded INI object answers the section and key reads below.
                PELTELOR.ElreVia.IniFiles.IniFile CIPeds = ENIPHelper.LoadCIPEDS(new StreamReader(stream));
                // Leaves the stream at its start again after loading.
                stream.Position = 0;


                CIPDevice dev = new CIPDevice();

                dev.stFilename = stStreamName;

                // Missing keys fall back to 0 or the empty string. Quotes are stripped from text
                // values, and slashes too from the product type, name and catalog; e.g. a quoted
                // ProdName of A/B becomes AB.
                dev.uiVendCode = (UInt32)CIPeds.ReadInt(DEVICE_SECTION, "VendCode", 0);
                dev.stVendName = CIPeds.ReadString(DEVICE_SECTION, "VendName", "").Replace("\"","");
                dev.uiProdType = (UInt32)CIPeds.ReadInt(DEVICE_SECTION, "ProdType", 0);
                dev.stProdType = CIPeds.ReadString(DEVICE_SECTION, "ProdTypeStr", "").Replace("\"", "").Replace("/", "");
                dev.uiProdCode = (UInt32)CIPeds.ReadInt(DEVICE_SECTION, "ProdCode", 0);
                dev.uiMajRev = (UInt32)CIPeds.ReadInt(DEVICE_SECTION, "MajRev", 0);
                dev.uiMinRev = (UInt32)CIPeds.ReadInt(DEVICE_SECTION, "MinRev", 0);
                dev.stProdName = CIPeds.ReadString(DEVICE_SECTION, "ProdName", "").Replace("\"", "").Replace("/", "");
                dev.stCatalog = CIPeds.ReadString(DEVICE_SECTION, "Catalog", "").Replace("\"", "").Replace("/", "");

                //modular

                if (dev.Modular.ReadModularSection(CIPeds))
                {
                    // A modular EDS is rejected: ReadModularSection returning true ends the import
                    // with an error message and no description.
                    ConverterMessage m = new ConverterMessage(DeviceDescriptionMessageSeverity.Error, GenericStrings.EthernetIPModularNotSupported, string.Empty);
                    _lConverterMessage.Add(m);

                    _builder = null; // import abgebrochen - keine Ausgabe von Fehlern - OK
                    return false;
                }

                // Icon path as written in the EDS; CreateCIPTargetDevice resolves it later against
                // the EDS file's directory.
                dev.stIconFile = CIPeds.ReadString(DEVICE_SECTION, "Icon", "").Replace("\"", ""); // icon-path 

                // Stored before the type switch, so GetDeviceDescription returns this product name
                // for either supported type.
                _stSlaveDescriptionName = dev.stProdName;

                // Both supported types share CreateCIPTargetDevice; eType selects the
                // protocol-specific types, identification type and connector inside it.
                switch (CurrentEDSType)  //Target Gerät; native Accesstree EIP Sensor/Aktor 
                {
                    case EDSType.ETHERNETIP:									// enip datei // <=> ENIP_Device#1 in device description
                        // in fb Data die bekannten comps verarbeiten
                        dev.eType = EDSType.ETHERNETIP;
                        CreateCIPTargetDevice(dev);

                        break;
                    case EDSType.DEVICENET:										// cip datei
                        dev.eType = EDSType.DEVICENET;
                        CreateCIPTargetDevice(dev);
                        break;
                    default:
                        // Any other type gives no description and adds no message.
                        CurrentEDSType = EDSType.UNKNOWN;
                        _builder = null;
                        return false;
                    }
                return true;
                }
            catch
            {
                // Catches failures of every step above, including exceptions thrown inside
                // CreateCIPTargetDevice, and reports them all as one generic EDS read error.
                ConverterMessage m = new ConverterMessage(DeviceDescriptionMessageSeverity.Error, GenericStrings.ErrorReadingCIPEDS, string.Empty);
                _lConverterMessage.Add(m);

                _builder = null; // import abgebrochen - keine Ausgabe von Fehlern - OK
                return false;
            }  
        }

        /// <summary>
        /// At most one description per import: 1 while the builder is set, 0 after a failure or
        /// before any import.
        /// </summary>
        public int DeviceDescriptionCount 
        { 
            get 
            {
                if (_builder != null)
                {
                  return 1;
                }
                else return 0;
            }
        }

        public string GetDeviceDescription(int nIndex, Stream stream)
        {
            // Index 1 passes this check but, like a null builder, yields an empty name and writes
            // nothing. Only index 0 with a set builder produces output.
            if (nIndex < 0 || nIndex > 1) 
                throw new ArgumentOutOfRangeException("nIndex", nIndex, "Index out of range");
            if (_builder != null && nIndex == 0)							// device description aus 'builder' fuellen	,hier ist device in builder
            {
                // Serialises the builder's content into the caller's stream; the name returned is
                // the product name from the latest import.
                _builder.BuildDeviceDescription(stream);
                return _stSlaveDescriptionName;
            }

            return "";
        }

        public bool Import(Stream stream, string stStreamName, DeviceConverterNotificationHandler handler)
        {
            // Runs the same import as the two-argument overload; results and errors are read
            // through DeviceDescriptionCount and Messages.
            return Import(stream,stStreamName);
        }

     
        public void CleanUp()
        {
        }
        #endregion //IDeviceDescriptionConverter Members

        #region IDeviceDescriptionConverter2 Members
        /// <summary>
        /// Device type identifiers this converter handles: 0x31 (49) for DeviceNet and 0x65 (101)
        /// for EtherNet/IP. They match the types passed to CreateDeviceIdentification and
        /// AddConnector.
        /// </summary>
        public uint[] ResponsibleDeviceTypes
        {
            get 
            {
                // A new array on each read, so a caller that changes it does not affect later
                // reads.
                uint[] rtn = new uint[2];
                rtn[0] = 0x31;// DeviceNet
                rtn[1] = 0x65;// EtherNet/IP
                return rtn;
            }
        }
        #endregion //IDeviceDesriptionConverter2 Members

        #region IDeviceDescritionConverter3 members

        public bool CheckUpdateImportFile(Version PluginVersionInstalled, IDeviceDescription devdesc)
        {
            Version version;
            bool retVal = false;

            // A parseable version string skips the comparison entirely and leaves the result
            // false.
            if (!Version.TryParse(devdesc.DeviceIdentification.Version, out version))//EDS definiert im Element "Version" keine Versionsangabe => Vergleich DatentypID
            {
                if (devdesc.DeviceIdentification.Type == 0x31)//DeviceNet Devices DataTypeID 49
                {
                    // Strictly less than: an installed version equal to the current DeviceNet
                    // version gives false.
                    if (PluginVersionInstalled < DeviceNetImportVersion)
                    {
                        retVal = true;
                    }
                }
                else if (devdesc.DeviceIdentification.Type == 0x65)//ETHERNETIP
                {
                    if (PluginVersionInstalled < EthernetIPImportVersion)
                    {
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        public void StartReImport()
        {
           
        }

        public void EndReImport()
        {
            
        }

        /// <summary>
        /// Returns the current import version for DeviceNet (0x31) or EtherNet/IP (0x65), and null
        /// for any other type, so callers must handle null.
        /// </summary>
        public Version GetImportPluginVersion(IDeviceDescription devdesc)
        {
            if (devdesc.DeviceIdentification.Type == 0x31)
            {
                return DeviceNetImportVersion;
            }
            else if (devdesc.DeviceIdentification.Type == 0x65)
            {
                return EthernetIPImportVersion;
            }
            else
            {
                return null;
            }
        }

        public bool ReImport(Stream stream, string stStreamName, IDeviceDescription devdesc)
        {
            // Re-import runs a full Import on the given stream and replaces the builder state.
            return this.Import(stream, stStreamName);
        }

        #endregion

        #region IDeviceDescriptionConverterMessages Members
        /// <summary>
        /// Returns the live list, not a copy, so the host sees the messages from every import on
        /// this instance.
        /// </summary>
        public List<ConverterMessage> Messages
        {
            get
            {
                return _lConverterMessage;
            }
        }
        #endregion

        #region CIP Target Device language elements
        /// <summary>
        /// Fills a new builder for one EtherNet/IP or DeviceNet target. Types are added before the
        /// values that name them; e.g. the Keying parameter near the end uses the Keying bitfield
        /// defined at the start. Then come identification, device info, the device, its connector
        /// and parameters, and last the EDS file reference. For an eType other than the two
        /// supported ones it returns after adding the types, without creating a device.
        /// </summary>
        public void CreateCIPTargetDevice(CIPDevice dev)
        {
            // Creates an instance separate from the one made in Import; all content below goes
            // into this one.
            _builder = (IBuilder2)ComponentManager.Singleton.CreateInstance(new Guid("{7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}"));	// muss da nochmals instanziert werden
            // Strings and files share the local namespace, and types get their own.
            _builder.SetStringsNamespace(PREFIX_LOCAL);                                // in PLCOpen Namespaces fuer lokal und ref- eintragen
            _builder.SetTypesNamespace(PREFIX_LOCAL_TYPES);
            _builder.SetFilesNamespace(PREFIX_LOCAL);
            // The EDS file reference stores only the file name; the directory is where icon and
            // image files are looked up.
            string fileName = Path.GetFileName(dev.stFilename);
            string directoryName = Path.GetDirectoryName(dev.stFilename);

            // add additional types
            // bit wider...

            // cip source
            IBuilderBitfieldType t_bf_byte = _builder.AddBitfieldType(BITFIELDBYTE, PREFIX_STD_BYTE);

            // Adds Bit0 to Bit7 as BOOL components defaulting to FALSE; the WORD and DWORD
            // bitfields below repeat this with 16 and 32 bits.
            for (int i = 0; i < 8; i++)
            {
                // {0:d} formats the index as plain decimal, e.g. i = 12 gives "Bit12".
                string stbitfld =String.Format("Bit{0:d}", i);
                // The bit name serves as both key and display text of its string reference. The
                // same keys are added again for the wider bitfields.
                IBuilderStringRef strRefbit = _builder.AddStringRef("en-en", stbitfld, stbitfld);
                IBuilderValueType bgrp1val = _builder.CreateValueType(PREFIX_STD_BOOL);
                bgrp1val.SetDefaultValue("FALSE");
                t_bf_byte.AddComponent(stbitfld, PREFIX_STD_BOOL, bgrp1val, strRefbit);
            }

            IBuilderBitfieldType t_bf_word = _builder.AddBitfieldType(BITFIELDWORD, PREFIX_STD_WORD);

            for (int i = 0; i < 16; i++)
            {
                string stbitfld = String.Format("Bit{0:d}", i);
                IBuilderStringRef strRefbit = _builder.AddStringRef("en-en", stbitfld, stbitfld);
                IBuilderValueType bgrp1val = _builder.CreateValueType(PREFIX_STD_BOOL);
                bgrp1val.SetDefaultValue("FALSE");
                t_bf_word.AddComponent(stbitfld, PREFIX_STD_BOOL, bgrp1val, strRefbit);
            }

            IBuilderBitfieldType t_bf_dword = _builder.AddBitfieldType(BITFIELDDWORD, PREFIX_STD_DWORD);

            for (int i = 0; i < 32; i++)
            {
                string stbitfld = String.Format("Bit{0:d}", i);
                IBuilderStringRef strRefbit = _builder.AddStringRef("en-en", stbitfld, stbitfld);
                IBuilderValueType bgrp1val = _builder.CreateValueType(PREFIX_STD_BOOL);
                bgrp1val.SetDefaultValue("FALSE");
                t_bf_dword.AddComponent(stbitfld, PREFIX_STD_BOOL, bgrp1val, strRefbit);
            }

            // keying struct
            //--CheckDeviceType
            IBuilderBitfieldType t_bf_key = _builder.AddBitfieldType("Keying", PREFIX_STD_BYTE);
            // Keying is a BYTE bitfield with five BOOL flags: device type, vendor code, product
            // code and both revisions. Its components get no value type here; their values are set
            // by the Keying parameter further down.
            IBuilderStringRef strKeying_1 = _builder.AddStringRef(null, "CheckDeviceType", "Check Device Type");
            t_bf_key.AddComponent("CheckDeviceType", PREFIX_STD_BOOL, null, strKeying_1);

            //--CheckVendorCode
            strKeying_1 = _builder.AddStringRef(null, "CheckVendorCode", "Check Vendor Code");
            t_bf_key.AddComponent("CheckVendorCode", PREFIX_STD_BOOL, null, strKeying_1);
            //--ProdCode
            strKeying_1 = _builder.AddStringRef(null, "CheckProductCode", "Check Product Code");
            t_bf_key.AddComponent("CheckProductCode", PREFIX_STD_BOOL, null, strKeying_1);
            //--MajRev
            strKeying_1 = _builder.AddStringRef(null, "CheckMajorRevision", "Check Major Revision");
            t_bf_key.AddComponent("CheckMajorRevision", PREFIX_STD_BOOL, null, strKeying_1);
            //--MinRev
            strKeying_1 = _builder.AddStringRef(null, "CheckMinorRevision", "Check Minor Revision");
            t_bf_key.AddComponent("CheckMinorRevision", PREFIX_STD_BOOL, null, strKeying_1);

            // Adds the protocol's connection struct types, then stamps the matching import
            // version, which is the same one GetImportPluginVersion reports.
            if (dev.eType == EDSType.ETHERNETIP)
            {
                CreateEthernetIPTypes();
                // The version is stamped only when the builder also implements IBuilder5;
                // otherwise none is set.
                if (_builder is IBuilder5)
                {
                    (_builder as IBuilder5).SetImportPluginVersion((System.Version)EthernetIPImportVersion);
                }
            }
            else if (dev.eType == EDSType.DEVICENET)
            {
                CreateDeviceNetTypes();
                if (_builder is IBuilder5)
                {
                    (_builder as IBuilder5).SetImportPluginVersion((System.Version)DeviceNetImportVersion);
                }
                    
            }
            // StructCIPParameter is added for both protocols: two WORD sizes, two BOOL error flags
            // and a UINT line number, each defaulting to 0 or FALSE.
            IBuilderStructType t_CIPParameter = _builder.AddStructType("StructCIPParameter");
            //--Size
            IBuilderStringRef strParam_1 = _builder.AddStringRef("en-en", CIP_PREFX_PARAMETER_SIZE, ETHERNETIP_NAME_SIZE);
            IBuilderValueType gtVal = _builder.CreateValueType(PREFIX_STD_WORD);
            // Default values are given as literal strings in the target type, e.g. "0" for WORD
            // and "FALSE" for BOOL.
            gtVal.SetDefaultValue("0");
            t_CIPParameter.AddComponent("Size", PREFIX_STD_WORD, gtVal, strParam_1);
            //--PathSize
            strParam_1 = _builder.AddStringRef("en-en", CIP_PREFX_PARAMETER_PATHSIZE, ETHERNETIP_NAME_PATHSIZE);
            gtVal = _builder.CreateValueType(PREFIX_STD_WORD);
            gtVal.SetDefaultValue("0");
            t_CIPParameter.AddComponent("PathSize", PREFIX_STD_WORD, gtVal, strParam_1);
            //--Abort if Error
            strParam_1 = _builder.AddStringRef("en-en", CIP_PREFX_PARAMETER_ABORTIFERROR, ETHERNETIP_NAME_ABORTIFERROR);
            gtVal = _builder.CreateValueType(PREFIX_STD_BOOL);
            gtVal.SetDefaultValue("FALSE");
            t_CIPParameter.AddComponent("AbortIfError", PREFIX_STD_BOOL, gtVal, strParam_1);
            //--Jump to Line if Error
            strParam_1 = _builder.AddStringRef("en-en", CIP_PREFX_PARAMETER_JUMPTOLINE, ETHERNETIP_NAME_JUMPTOLINE);
            gtVal = _builder.CreateValueType(PREFIX_STD_BOOL);
            gtVal.SetDefaultValue("FALSE");
            t_CIPParameter.AddComponent("JumpToLine", PREFIX_STD_BOOL, gtVal, strParam_1);
            //--Line
            strParam_1 = _builder.AddStringRef("en-en", CIP_PREFX_PARAMETER_LINE, ETHERNETIP_NAME_LINE);
            gtVal = _builder.CreateValueType(PREFIX_STD_UINT);
            gtVal.SetDefaultValue("0");
            t_CIPParameter.AddComponent("Line", PREFIX_STD_UINT, gtVal, strParam_1);

            //device infoss
            // deviceIdentification
            string majorMinorRevision = "Major Revision=16#" + dev.uiMajRev.ToString("x") + ", Minor Revision = 16#" + dev.uiMinRev.ToString("x");
            // The revision text written just above uses hex, e.g. MajRev 10 and MinRev 3 give
            // "Major Revision=16#a, Minor Revision = 16#3".
            IBuilderDeviceIdentification deviceIdentification = null;
            string id2keep;
            // The identification type follows the EDS type. Any other type returns here, before
            // device info or a connector are created.
            if (dev.eType == EDSType.ETHERNETIP)
            {
                deviceIdentification = _builder.CreateDeviceIdentification(0x65, dev.GetDeviceIdString(), majorMinorRevision);
                id2keep = "Ethernet/IP Target imported from EDS File: ";
            }
            else if (dev.eType == EDSType.DEVICENET)
            {
                deviceIdentification = _builder.CreateDeviceIdentification(0x31, dev.GetDeviceIdString(), majorMinorRevision);
                id2keep = "DeviceNet Target imported from EDS File: ";
            }
            else
            { return; }


            // deviceInfo
            IBuilderStringRef deviceName = _builder.AddStringRef("en-en", "devicename", dev.stProdName);
            // The type description becomes, e.g., "DeviceNet Target imported from EDS File: x.eds
            // Device: MyProduct".
            id2keep += Path.GetFileName(dev.stFilename); 
            id2keep += " Device: ";
            id2keep += dev.stProdName; 
            IBuilderStringRef typedevicedescription = _builder.AddStringRef("en-en", "typedevicedescription", id2keep); 
            // Builds a key from the vendor name: spaces are removed, then each remaining character
            // outside a-z, A-Z and 0-9 becomes 'a'. Example: "Foo & Bar, Inc." gives
            // "FooaBaraInca", while the display text keeps the original name.
            string devVendName = dev.stVendName.Replace(" ", "");
            devVendName = System.Text.RegularExpressions.Regex.Replace(devVendName, "[^a-zA-Z0-9]", "a");

            IBuilderStringRef vendorname = _builder.AddStringRef("en-en", devVendName, dev.stVendName); 
            IBuilderFileRef devicephoto_File = null;
            IBuilderFileRef deviceIcon_File = null;
            IEnumerable<string> fileresult = null;
            
            //main bitmap and icon
            if (dev.stIconFile != String.Empty)            // FILE
            {
                // A relative Icon entry is resolved against the EDS file's directory.
                // BuildDeviceIcon returns null when that file does not exist, which leaves the
                // search below to supply an icon.
                string fullpath = Path.Combine(directoryName, dev.stIconFile);
                deviceIcon_File = BuildDeviceIcon(_builder, fullpath, false, false);
            }
            //search for files named like the eds file in its directory
            string searchpattern2 = Path.GetFileNameWithoutExtension(dev.stFilename) + ".*";
            // Looks for files next to the EDS with the same base name and any extension, in the
            // top directory only; e.g. dev.eds finds dev.ico and dev.bmp. A stream name without a
            // directory gives an empty path, which makes EnumerateFiles throw, and Import's catch
            // turns that into the read error.
            fileresult = Directory.EnumerateFiles(Path.GetDirectoryName(dev.stFilename), searchpattern2, SearchOption.TopDirectoryOnly);

                // The file system sets the enumeration order, so when several images match, which
                // one is taken is not fixed.
                foreach (string file in fileresult)
                {
                    string ext = Path.GetExtension(file);
                // The comparison is case-insensitive, so the EDS itself is skipped whatever the
                // case of its extension.
                if (ext.ToUpperInvariant().Equals(".EDS"))
                {
                    continue;
                }
                // Files that are not images are ignored. An .ICO fills the icon slot only if the
                // Icon entry did not already fill it; any other image fills the photo slot once.
                if (Helper.IsImage(file))
                    {
                        if (ext.ToUpperInvariant().Equals(".ICO"))
                        {
                            if (deviceIcon_File == null)
                                deviceIcon_File = _builder.AddFileRef(null, PREFIX_LOCAL, FILEID_DEVICEICON, Path.GetFileName(file));
                        }
                        else
                        {
                            if (devicephoto_File == null)
                                devicephoto_File = _builder.AddFileRef(null, PREFIX_LOCAL, FILEID_DEVICEIMAGE, Path.GetFileName(file));
                        }
                    }
                    // Stops as soon as both slots are filled.
                    if (deviceIcon_File != null && devicephoto_File != null)
                        break;
                }

                   // Without a separate image the icon also serves as the photo; both may still be
                   // null.
                   if (devicephoto_File == null)
                      devicephoto_File = deviceIcon_File;


            // The catalog is passed as a plain string; the photo and icon refs may be null.
            IBuilderDeviceInfo deviceInfo = _builder.CreateDeviceInfo(deviceName, typedevicedescription, vendorname, dev.stCatalog, devicephoto_File, deviceIcon_File);

            // device
            IBuilderDevice2 device = _builder.CreateDevice2(false, deviceIdentification, deviceInfo);

                // Interface connector def 
                IBuilderSlotAdapter adapter = null;
                // Connector stays null when the device is a chassis; the parameter block below
                // uses the same condition.
                IBuilderConnector2 Connector = null;
                IBuilderStringRef strConnectorName;
                if (!dev.Modular.IsChassis)
                {
                    adapter = device.CreateSlotAdapter(1, false);
                    
                    if (dev.eType == EDSType.ETHERNETIP)
                    {
                        // The connector type uses the same identifiers as the device
                        // identification, 0x65 or 0x31, and its interface name is shown as
                        // "EtherNet/IP" or "DeviceNet".
                        Connector = (IBuilderConnector2)device.AddConnector(0x65, INTERFACE_COMMON_ETHERNETIP_SCANNER, adapter);
                        strConnectorName = _builder.AddStringRef("en-en", "EtherNetIP", "EtherNet/IP");
                        Connector.SetInterfaceName(strConnectorName);
                    }
                    else if (dev.eType == EDSType.DEVICENET)
                    {
                        Connector = (IBuilderConnector2)device.AddConnector(0x31, INTERFACE_COMMON_DEVICENET, adapter);
                        strConnectorName = _builder.AddStringRef("en-en", "DeviceNet", "DeviceNet");
                        Connector.SetInterfaceName(strConnectorName);
                    }
                    // Both protocols get the same connector setup: child role, not explicit, host
                    // path -1 and connector id 0.
                    Connector.SetConnectorRole(ConnectorRole.Child);
                    Connector.SetExplicit(false);
                    Connector.SetHostPath(-1);
                    Connector.SetConnectorId(0);
                    IBuilderExtendedDriverInfo3 driverInfo = (IBuilderExtendedDriverInfo3)Connector.SetExtendedDriverInfo(false);
                }

                //Diag counter
                IBuilderParameter2 diag;
                IBuilderStringRef strDescr;
                IBuilderValueType valuetype;
                // Everything from here up to the EDS file reference is added to the connector, so
                // it runs only when the connector was created above.
                if (!dev.Modular.IsChassis)
                {

                    // Parameter 1 is a DWORD defaulting to 0 with no offline access.
                    strDescr = _builder.AddStringRef("en-en", "Dummy1", "Dummy Parameter");
                    valuetype = _builder.CreateValueType(PREFIX_STD_DWORD);
                    valuetype.SetDefaultValue("0");
                    // AddParameter takes the id, type name, name reference and value type. The
                    // result is cast to IBuilderParameter2 to reach the attribute setters used
                    // after each call.
                    diag = (IBuilderParameter2)Connector.AddParameter(1, PREFIX_STD_DWORD, strDescr, valuetype);
                    diag.SetAttributeOfflineAccess(AccessRight.NoAccess);
                    diag.SetAttributeDownload(true);
                    diag.SetAttributeFunctional(false);
                    diag.SetDescription(strDescr);

                    // diag der explicit msg 

                    strDescr = _builder.AddStringRef("en-en", "DiagString", "Diag String:");
                    valuetype = _builder.CreateValueType(PREFIX_STD_STRING255);
                    valuetype.SetDefaultValue("");
                    // Parameter 80 holds a diagnostic string of up to 255 characters. It is
                    // read-only online and marked as the string diagnosis.
                    diag = (IBuilderParameter2)Connector.AddParameter(80, PREFIX_STD_STRING255, strDescr, valuetype);
                    diag.SetAttributeOfflineAccess(AccessRight.NoAccess);
                    diag.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                    diag.SetAttributeDownload(true);
                    diag.SetAttributeFunctional(false);
                    diag.AddCustomType("");
                    diag.SetAttributeDiag(DiagType.StringDiag);

                    strDescr = _builder.AddStringRef(null, "DiagAck", "Diag Acknowledge");
                    valuetype = _builder.CreateValueType(PREFIX_STD_BOOL);
                    valuetype.SetDefaultValue("FALSE");
                    // Parameter 81 is hidden offline and online and is marked as the generic
                    // diagnosis acknowledge.
                    diag = (IBuilderParameter2)Connector.AddParameter(81, PREFIX_STD_BOOL, strDescr, valuetype);
                    diag.SetAttributeOfflineAccess(AccessRight.NoAccess);
                    diag.SetAttributeOnlineAccess(AccessRight.NoAccess);
                    diag.SetAttributeDownload(true);
                    diag.SetAttributeFunctional(false);
                    diag.AddCustomType("");
                    diag.SetAttributeDiag(DiagType.GenericAck);
                    diag.SetDescription(strDescr);

                // device Parameters
                IBuilderStringRef strDevParams = _builder.AddStringRef("en-en", "DeviceParameters", "Generic Device Parameters");
                // First of three parameter sections; it holds ids from 256 upward. The connection
                // and parameter sections that follow each hold one counter with its own id.
                IBuilderParameterSection deviceParameters = Connector.AddParameterSection(strDevParams);
                if (dev.eType == EDSType.ETHERNETIP)
                {
                    strDescr = _builder.AddStringRef("en-en", "IPAddress", "IP address of Target");
                    // EtherNet/IP target: parameter 256 is a four-byte IP address array with a
                    // fixed default, and 257 is a six-byte MAC address array defaulting to all
                    // zeros. Both are editable offline.
                    string strValuetype = "std:ARRAY[0..3] OF BYTE";
                    valuetype = _builder.CreateValueType(strValuetype);
                    valuetype.SetDefaultValue("[192,168,0,2]");
                    diag = (IBuilderParameter2)deviceParameters.AddParameter(256, strValuetype, strDescr, valuetype);
                    diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                    diag.SetAttributeDownload(true);
                    diag.SetAttributeFunctional(false);
                    diag.SetDescription(strDescr);

                    IBuilderStringRef strMAC = _builder.AddStringRef("en-en", "MACAddress", "MAC address of Target");
                    strValuetype = "std:ARRAY[0..5] OF BYTE";
                    IBuilderValueType MACdefVal = _builder.CreateValueType(strValuetype);
                    MACdefVal.SetDefaultValue("[00,00,00,00,00,00]");
                    IBuilderParameter2 macparam = (IBuilderParameter2)deviceParameters.AddParameter(257, strValuetype, strMAC, MACdefVal);
                    macparam.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                    macparam.SetAttributeDownload(true);
                    macparam.SetAttributeFunctional(false);
                    macparam.SetDescription(strMAC);
                }
                else if (dev.eType == EDSType.DEVICENET)
                {
                    // DeviceNet target: parameter 256 is a MAC ID of the range type RangeAddress,
                    // a USINT bounded by 0 and 63, and defaults to 1.
                    _builder.AddRangeType("RangeAddress", PREFIX_STD_USINT, "0", "63", "0");
                    IBuilderStringRef strMAC = _builder.AddStringRef("en-en", "MACAddress", "MAC Address");
                    valuetype = _builder.CreateValueType("RangeAddress");
                    valuetype.SetDefaultValue("1");
                    diag = (IBuilderParameter2)deviceParameters.AddParameter(256, "RangeAddress", strMAC, valuetype);// MAC Address
                    diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                    diag.SetAttributeDownload(true);
                    diag.SetAttributeFunctional(false);
                    diag.SetDescription(strMAC);

                    // Parameters 261 to 263 exist only for DeviceNet: UCMM support defaulting to
                    // TRUE, the UCMM message group as a BYTE defaulting to 3, and a fragmentation
                    // timeout WORD defaulting to 1600 ms as its label states.
                    IBuilderStringRef strUCMM_Support = _builder.AddStringRef("en-en", "UCMM_Support", "UCMM Support");
                    valuetype = _builder.CreateValueType(PREFIX_STD_BOOL);
                    valuetype.SetDefaultValue("TRUE");
                    diag = (IBuilderParameter2)deviceParameters.AddParameter(261, PREFIX_STD_BOOL, strUCMM_Support, valuetype);
                    diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                    diag.SetAttributeDownload(true);
                    diag.SetAttributeFunctional(false);
                    diag.SetDescription(strUCMM_Support);

                    IBuilderStringRef strUCMM_MessageGroup= _builder.AddStringRef("en-en", "UCMM_MessageGroup", "UCMM Message Group");
                    valuetype = _builder.CreateValueType(PREFIX_STD_BYTE);
                    valuetype.SetDefaultValue("3");
                    diag = (IBuilderParameter2)deviceParameters.AddParameter(262, PREFIX_STD_BYTE, strUCMM_MessageGroup, valuetype);
                    diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                    diag.SetAttributeDownload(true);
                    diag.SetAttributeFunctional(false);
                    diag.SetDescription(strUCMM_MessageGroup);

                    IBuilderStringRef strFragment_Timeout = _builder.AddStringRef("en-en", "Fragmentation_Timeout", "Fragmentation Timeout (ms)");
                    valuetype = _builder.CreateValueType(PREFIX_STD_WORD);
                    valuetype.SetDefaultValue("1600");
                    diag = (IBuilderParameter2)deviceParameters.AddParameter(263, PREFIX_STD_WORD, strFragment_Timeout, valuetype);
                    diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                    diag.SetAttributeDownload(true);
                    diag.SetAttributeFunctional(false);
                    diag.SetDescription(strFragment_Timeout);
                }

                IBuilderStringRef strKeying = _builder.AddStringRef("en-en", "Keying", "Keying");
                // A value of the Keying bitfield with all five flags set to TRUE, so every flag
                // starts enabled.
                valuetype = _builder.CreateValueType("Keying");
                valuetype.AddElementValue("CheckDeviceType", "TRUE");
                valuetype.AddElementValue("CheckVendorCode", "TRUE");
                valuetype.AddElementValue("CheckProductCode", "TRUE");
                valuetype.AddElementValue("CheckMajorRevision", "TRUE");
                valuetype.AddElementValue("CheckMinorRevision", "TRUE");
                // Parameter 517 is editable offline and read-only online.
                diag = (IBuilderParameter2)deviceParameters.AddParameter(517, "Keying", strKeying, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                diag.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strKeying);

                // Device Infos
                IBuilderStringRef strVendorName = _builder.AddStringRef("en-en", "VendorName", "Vendor Name");
                valuetype = _builder.CreateValueType(PREFIX_STD_STRING);
                // Writes the vendor name as a quoted string literal: $ is doubled first, then '
                // becomes $'; e.g. Joe's $Shop gives 'Joe$'s $$Shop'. The order matters, because
                // doubling $ after escaping the quotes would turn each $' into $$'.
                valuetype.SetDefaultValue("'" + dev.stVendName.ToString().Replace("$", "$$").Replace("'", "$'") + "'");
                // Id 518 follows the keying parameter at 517, while the numeric identity fields
                // below use 512 to 516.
                diag = (IBuilderParameter2)deviceParameters.AddParameter(518, PREFIX_STD_STRING, strVendorName, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strVendorName);

                IBuilderStringRef strVendorCode = _builder.AddStringRef("en-en", "VendorCode", "Vendor Code");
                valuetype = _builder.CreateValueType(PREFIX_STD_DWORD);
                // Parameters 512 to 516 store vendor code, product type, product code and both
                // revisions as decimal DWORD defaults; e.g. MajRev 10 gives "10", unlike the hex
                // text in the identification.
                valuetype.SetDefaultValue(dev.uiVendCode.ToString());
                diag = (IBuilderParameter2)deviceParameters.AddParameter(512, PREFIX_STD_DWORD, strVendorCode, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strVendorCode);

                IBuilderStringRef strProductType = _builder.AddStringRef("en-en", "ProductType", "Product Type");
                valuetype = _builder.CreateValueType(PREFIX_STD_DWORD);
                valuetype.SetDefaultValue(dev.uiProdType.ToString());
                diag = (IBuilderParameter2)deviceParameters.AddParameter(513, PREFIX_STD_DWORD, strProductType, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strProductType);

                IBuilderStringRef strProductCode = _builder.AddStringRef("en-en", "ProductCode", "Product Code");
                valuetype = _builder.CreateValueType(PREFIX_STD_DWORD);
                valuetype.SetDefaultValue(dev.uiProdCode.ToString());
                diag = (IBuilderParameter2)deviceParameters.AddParameter(514, PREFIX_STD_DWORD, strProductCode, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strProductCode);

                IBuilderStringRef strMajRev = _builder.AddStringRef("en-en", "MajorRevision", "Major Revision");
                valuetype = _builder.CreateValueType(PREFIX_STD_DWORD);
                valuetype.SetDefaultValue(dev.uiMajRev.ToString());
                diag = (IBuilderParameter2)deviceParameters.AddParameter(515, PREFIX_STD_DWORD, strMajRev, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strMajRev);

                IBuilderStringRef strMinRev = _builder.AddStringRef("en-en", "MinorRevision", "Minor Revision");
                valuetype = _builder.CreateValueType(PREFIX_STD_DWORD);
                valuetype.SetDefaultValue(dev.uiMinRev.ToString());
                diag = (IBuilderParameter2)deviceParameters.AddParameter(516, PREFIX_STD_DWORD, strMinRev, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strMinRev);

                //Device Connections
                IBuilderStringRef strBootP = _builder.AddStringRef("en-en", "BootP", "BootP");
                // Parameters 544 (BootP) and 545 (StoreIP) are added for both protocols with
                // default FALSE.
                valuetype = _builder.CreateValueType(PREFIX_STD_BOOL);
                valuetype.SetDefaultValue("FALSE");
                diag = (IBuilderParameter2)deviceParameters.AddParameter(544, PREFIX_STD_BOOL, strBootP, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strBootP);


                IBuilderStringRef strStoreIP = _builder.AddStringRef("en-en", "StoreIP", "StoreIP");
                valuetype = _builder.CreateValueType(PREFIX_STD_BOOL);
                valuetype.SetDefaultValue("FALSE");
                diag = (IBuilderParameter2)deviceParameters.AddParameter(545, PREFIX_STD_BOOL, strStoreIP, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strStoreIP);

                IBuilderStringRef strConnections = _builder.AddStringRef("en-en", "Connections", "Device connections");
                // Second section; its single parameter, 0x10000000, counts connections and is
                // read-only offline with default 0.
                IBuilderParameterSection deviceConnections = Connector.AddParameterSection(strConnections);
                IBuilderStringRef strNumConn = _builder.AddStringRef("en-en", "NumberOfConnections", "Number of Connections");
                valuetype = _builder.CreateValueType(PREFIX_STD_DWORD);
                valuetype.SetDefaultValue("0");
                diag = (IBuilderParameter2)deviceConnections.AddParameter(0x10000000, PREFIX_STD_DWORD, strNumConn, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadOnly);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strNumConn);

                IBuilderStringRef strParams = _builder.AddStringRef("en-en", "ParameterSection", "Device parameters");
                // Third section, whose parameter 0x20000000 counts parameters; it is likewise
                // read-only offline with default 0.
                IBuilderParameterSection deviceParams = Connector.AddParameterSection(strParams);
                IBuilderStringRef strNumParams = _builder.AddStringRef("en-en", "NumberOfParameters", "Number of Parameters");
                valuetype = _builder.CreateValueType(PREFIX_STD_DWORD);
                valuetype.SetDefaultValue("0");
                diag = (IBuilderParameter2)deviceParams.AddParameter(0x20000000, PREFIX_STD_DWORD, strNumParams, valuetype);
                diag.SetAttributeOfflineAccess(AccessRight.ReadOnly);
                diag.SetAttributeDownload(true);
                diag.SetAttributeFunctional(false);
                diag.SetDescription(strNumParams);
                }

            // eds file as addintional file in LowLevelDeviceData
            IBuilderFileRef EDSFile_File = _builder.AddFileRef(null, PREFIX_LOCAL, "EDSFile", fileName);
            // Registers the EDS file by name under the Common EDS key on the device info. This
            // runs for chassis devices too, because it sits outside the connector block.
            deviceInfo.AddFileRef(FILEKEY_COMMON_EDS, EDSFile_File);
        }
#endregion // CIP Targtes language elements

        #region Ethernet/IP Target language elements
        /// <summary>
        /// Adds the StructEthernetIPConnection type. CreateCIPTargetDevice calls it on its own
        /// builder after the bitfield types, so the builder field must already be set.
        /// </summary>
        private void CreateEthernetIPTypes()
        {
            // Each component pairs a std type, a default value and a string reference whose key
            // comes from ETHERNETIP_PREFX_* and whose text comes from ETHERNETIP_NAME_*.
            IBuilderStructType t_CIPConnection = _builder.AddStructType("StructEthernetIPConnection");
            //--ConnectionNumber
            IBuilderStringRef strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_CONNECTIONNUMBER, ETHERNETIP_NAME_CONNECTIONNUMBER);
            IBuilderValueType gtVal = _builder.CreateValueType(PREFIX_STD_WORD);
            gtVal.SetDefaultValue("0");
            t_CIPConnection.AddComponent("ConnectionNumber", PREFIX_STD_WORD, gtVal, strConnection_1);
            //--RPI
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_RPI, ETHERNETIP_NAME_RPI);
            gtVal = _builder.CreateValueType(PREFIX_STD_DWORD);
            // RPI defaults to 100 as a DWORD; its label gives the unit as microseconds.
            gtVal.SetDefaultValue("100");
            t_CIPConnection.AddComponent("RPI", PREFIX_STD_DWORD, gtVal, strConnection_1);
            //--ConnectionTimeoutMultiplier
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_TIMEOUTMULTIPLIER, ETHERNETIP_NAME_TIMEOUTMULTIPLIER);
            // The timeout multiplier is a BYTE defaulting to 0, and the transport type further on
            // is a BYTE defaulting to 1.
            gtVal = _builder.CreateValueType(PREFIX_STD_BYTE);
            gtVal.SetDefaultValue("0");
            t_CIPConnection.AddComponent("TimeoutMultiplier", PREFIX_STD_BYTE, gtVal, strConnection_1);
            //--OTConnection Parameter
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_OTCONNECTIONPARAMS, ETHERNETIP_NAME_OTCONNECTIONPARAMS);
            gtVal = _builder.CreateValueType(PREFIX_STD_WORD);
            // The O-T and T-O connection parameter words share the default 18432; the flags word
            // further on defaults to 1024.
            gtVal.SetDefaultValue("18432");
            t_CIPConnection.AddComponent("OTConnectionParams", PREFIX_STD_WORD, gtVal, strConnection_1);
            //--TOConnectionParameter
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_TOCONNECTIONPARAMS, ETHERNETIP_NAME_TOCONNECTIONPARAMS);
            gtVal = _builder.CreateValueType(PREFIX_STD_WORD);
            gtVal.SetDefaultValue("18432");
            t_CIPConnection.AddComponent("TOConnectionParams", PREFIX_STD_WORD, gtVal, strConnection_1);
            //--Transport Type
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_TRANSPORTTYPE, ETHERNETIP_NAME_TRANSPORTTYPE);
            gtVal = _builder.CreateValueType(PREFIX_STD_BYTE);
            gtVal.SetDefaultValue("1");
            t_CIPConnection.AddComponent("TransportType", PREFIX_STD_BYTE, gtVal, strConnection_1);

            //--Transmission Inhibit Time Scanner
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_TRANSMISSIONINHIBITSCANNER, ETHERNETIP_NAME_TRANSMISSIONINHIBITSCANNER);
            // The scanner inhibit time is a DWORD while the target inhibit time below is a BYTE;
            // both default to 0.
            gtVal = _builder.CreateValueType(PREFIX_STD_DWORD);
            gtVal.SetDefaultValue("0");
            t_CIPConnection.AddComponent("TransmissionInhibitTimeScanner", PREFIX_STD_DWORD, gtVal, strConnection_1);
            //--Transmission Inhibit Time Target
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_TRANSMISSIONINHIBITTARGET, ETHERNETIP_NAME_TRANSMISSIONINHIBITTARGET);
            gtVal = _builder.CreateValueType(PREFIX_STD_BYTE);
            gtVal.SetDefaultValue("0");
            t_CIPConnection.AddComponent("TransmissionInhibitTimeTarget", PREFIX_STD_BYTE, gtVal, strConnection_1);
            //--Connection Flags
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_CONNECTIONFLAGS, ETHERNETIP_NAME_CONNECTIONFLAGS);
            gtVal = _builder.CreateValueType(PREFIX_STD_WORD);
            gtVal.SetDefaultValue("1024");
            t_CIPConnection.AddComponent("ConnectionFlags", PREFIX_STD_WORD, gtVal, strConnection_1);
            //--Connection Path Size
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_CONNECTIONPATHSIZE, ETHERNETIP_NAME_CONNECTIONPATHSIZE);
            gtVal = _builder.CreateValueType(PREFIX_STD_WORD);
            gtVal.SetDefaultValue("0");
            t_CIPConnection.AddComponent("ConnectionPathSize", PREFIX_STD_WORD, gtVal, strConnection_1);

            //--Config1 Size
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_CONFIG1SIZE, ETHERNETIP_NAME_CONFIG1SIZE);
            // The two config sizes are WORDs defaulting to 0, like the connection path size above.
            gtVal = _builder.CreateValueType(PREFIX_STD_WORD);
            gtVal.SetDefaultValue("0");
            t_CIPConnection.AddComponent("Config1Size", PREFIX_STD_WORD, gtVal, strConnection_1);

            //--Config2 Size
            strConnection_1 = _builder.AddStringRef("en-en", ETHERNETIP_PREFX_PARAMETER_CONFIG2SIZE, ETHERNETIP_NAME_CONFIG2SIZE);
            gtVal = _builder.CreateValueType(PREFIX_STD_WORD);
            gtVal.SetDefaultValue("0");
            t_CIPConnection.AddComponent("Config2Size", PREFIX_STD_WORD, gtVal, strConnection_1);
        }
        #endregion

        #region DEVICENET DEV

        /// <summary>
        /// Adds the three DeviceNet struct types, for connection, connection entry and config
        /// assembly info, reusing one variable for each struct in turn.
        /// </summary>
        private void CreateDeviceNetTypes()
        {
            IBuilderStructType t_StructDeviceNetConnection = _builder.AddStructType("StructDeviceNetConnection");
            //--RPI
            IBuilderStringRef structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONNECTION_RPI, ETHERNETIP_NAME_RPI);
            IBuilderValueType structDeviceNetConnection_RPI = _builder.CreateValueType(PREFIX_STD_UDINT);
            // RPI is a UDINT defaulting to 75000; with the shared microsecond label that is 75 ms.
            structDeviceNetConnection_RPI.SetDefaultValue("75000");
            t_StructDeviceNetConnection.AddComponent("RPI", PREFIX_STD_UDINT, structDeviceNetConnection_RPI,structDeviceNetConnection_strName );

            //--ProductionInhibitTime
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONNECTION_INHIBITTIME, DEVICENET_NAME_INHIBITTIME);
            IBuilderValueType structDeviceNetConnection_ProdInhibitTime = _builder.CreateValueType(PREFIX_STD_UINT);
            structDeviceNetConnection_ProdInhibitTime.SetDefaultValue("0");
            t_StructDeviceNetConnection.AddComponent("ProductionInhibitTime", PREFIX_STD_UINT, structDeviceNetConnection_ProdInhibitTime, structDeviceNetConnection_strName);
            //--AcknowledgeTimer
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONNECTION_ACKTIMER, DEVICENET_NAME_ACKTIMER);
            IBuilderValueType structDeviceNetConnection_AcknowledgeTimer = _builder.CreateValueType(PREFIX_STD_UINT);
            // The acknowledge timer defaults to 1, the connection type byte to 32, and the
            // watchdog action and output bit to 0 and FALSE.
            structDeviceNetConnection_AcknowledgeTimer.SetDefaultValue("1");
            t_StructDeviceNetConnection.AddComponent("AcknowledgeTimer", PREFIX_STD_UINT, structDeviceNetConnection_AcknowledgeTimer, structDeviceNetConnection_strName);
            //--ConnectionType
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONNECTION_CONNECTIONTYPE, DEVICENET_NAME_CONNECTIONTYPE);
            IBuilderValueType structDeviceNetConnection_ConnectionType = _builder.CreateValueType(PREFIX_STD_BYTE);
            structDeviceNetConnection_ConnectionType.SetDefaultValue("32");
            t_StructDeviceNetConnection.AddComponent("ConnectionType", PREFIX_STD_BYTE, structDeviceNetConnection_ConnectionType, structDeviceNetConnection_strName);
            //--Watchdog Timeout Action
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONNECTION_TIMEOUTACTION, DEVICENET_NAME_TIMEOUTACTION);
            IBuilderValueType structDeviceNetConnection_WatchdogTimeoutAction = _builder.CreateValueType(PREFIX_STD_USINT);
            structDeviceNetConnection_WatchdogTimeoutAction.SetDefaultValue("0");
            t_StructDeviceNetConnection.AddComponent("WatchdogTimeoutAction", PREFIX_STD_USINT, structDeviceNetConnection_WatchdogTimeoutAction, structDeviceNetConnection_strName);
            //--Use Output Bit
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONNECTION_USE_OUTPUTBIT, DEVICENET_NAME_USEOUTPUTBIT);
            IBuilderValueType structDeviceNetConnection_UseOutputBit = _builder.CreateValueType(PREFIX_STD_BOOL);
            structDeviceNetConnection_UseOutputBit.SetDefaultValue("FALSE");
            t_StructDeviceNetConnection.AddComponent("UseOutputBit", PREFIX_STD_BOOL, structDeviceNetConnection_UseOutputBit, structDeviceNetConnection_strName);

            // From here the variable refers to the entry struct: one BOOL Enable and two UINT
            // sizes, all FALSE or zero.
            t_StructDeviceNetConnection = _builder.AddStructType("StructDeviceNetConnectionEntry");
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONNECTIONENTRY_ENABLE, DEVICENET_NAME_ENABLE);
            IBuilderValueType structDeviceNetConnection_ConnectionEntry_Enable = _builder.CreateValueType(PREFIX_STD_BOOL);
            structDeviceNetConnection_ConnectionEntry_Enable.SetDefaultValue("FALSE");
            t_StructDeviceNetConnection.AddComponent("Enable", PREFIX_STD_BOOL, structDeviceNetConnection_ConnectionEntry_Enable, structDeviceNetConnection_strName);
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONNECTIONENTRY_PATHSIZE, DEVICENET_NAME_PATHSIZE);
            IBuilderValueType structDeviceNetConnection_ConnectionEntry_PathSize = _builder.CreateValueType(PREFIX_STD_UINT);
            structDeviceNetConnection_ConnectionEntry_PathSize.SetDefaultValue("0");
            t_StructDeviceNetConnection.AddComponent("PathSize", PREFIX_STD_UINT, structDeviceNetConnection_ConnectionEntry_PathSize, structDeviceNetConnection_strName);
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONNECTIONENTRY_SIZE, DEVICENET_NAME_SIZE);
            IBuilderValueType structDeviceNetConnection_ConnectionEntry_Size = _builder.CreateValueType(PREFIX_STD_UINT);
            structDeviceNetConnection_ConnectionEntry_Size.SetDefaultValue("0");
            t_StructDeviceNetConnection.AddComponent("Size", PREFIX_STD_UINT, structDeviceNetConnection_ConnectionEntry_Size, structDeviceNetConnection_strName);
            
            // The struct name matches DEVICENET_PREFX_STRUCTCONFIGINFO; both of its components are
            // UINT sizes defaulting to 0.
            t_StructDeviceNetConnection = _builder.AddStructType("StructDeviceNetConfigAssemblyInfo");
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONFIGINFO_CONFIGSIZE, DEVICENET_NAME_CONFIGSIZE);
            IBuilderValueType structDeviceNetConnection_ConfigSize = _builder.CreateValueType(PREFIX_STD_UINT);
            structDeviceNetConnection_ConfigSize.SetDefaultValue("0");
            t_StructDeviceNetConnection.AddComponent("ConfigSize", PREFIX_STD_UINT, structDeviceNetConnection_ConfigSize, structDeviceNetConnection_strName);
            structDeviceNetConnection_strName = _builder.AddStringRef("en-en", DEVICENET_PREFX_CONFIGINFO_PATHSIZE, DEVICENET_NAME_CONFIGPATHSIZE);
            IBuilderValueType structDeviceNetConnection_ConfigPathSize = _builder.CreateValueType(PREFIX_STD_UINT);
            structDeviceNetConnection_ConfigPathSize.SetDefaultValue("0");
            t_StructDeviceNetConnection.AddComponent("ConfigPathSize", PREFIX_STD_UINT, structDeviceNetConnection_ConfigPathSize, structDeviceNetConnection_strName);
        }
        #endregion

        #region Common  language elements
        // create icons
        private IBuilderFileRef BuildDeviceIcon(PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilder _builder, string stFile, bool bModule, bool bSaftey)
        {
            IBuilderFileRef DeviceIcon_File = null; ;
            // Returns null for a null path or a path to a missing file, so the caller falls back
            // to the sibling-file search for an icon.
            if (stFile != null && File.Exists(stFile))
            {
                string strFileId = FILEID_DEVICEICON;
                string stStreamFileName = Path.GetFileName(stFile);
                // Records only the file name, under the icon file id in the local namespace; the
                // builder used here is the parameter passed in, not the field.
                DeviceIcon_File = _builder.AddFileRef("", PREFIX_LOCAL, strFileId, stStreamFileName);// ueber den builder kann das vorhandene File ausgelesen werden, hier jetzt nochmal ins device ueber den builder schreiben
            }
            return DeviceIcon_File;
        }
        #endregion


        }
    }
